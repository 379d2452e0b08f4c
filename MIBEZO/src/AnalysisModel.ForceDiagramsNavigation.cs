/*
 * Turns the stored analysis results into what the diagram views show, and steps those views
 * through load cases, steps and push-over steps. CalculateInternalForces and CalculateReactions
 * pick one slot of the result arrays, or build a factored sum for a load combination, and write
 * the working buffers (the ResultValue*D arrays and Globals.PNodeReactionsD). The Draw methods
 * then redraw the active views from those buffers. GetNextDiaphram handles stepping: push-over
 * navigation goes first, then the load-case stepper. The load-case stepper reads the current
 * selection from Myglobals, advances it, writes it back, recalculates, redraws and updates the
 * matching open dialog. The whole path is driven by the shared Myglobals and Globals state.
 */
using System;
using System.Windows.Forms;

using MIBEZO.Classes;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using MIBEZO.Analysis;

namespace MIBEZO
{
	internal partial class AnalysisModel
	{
		/// <summary>
		/// Fills the six per-frame display buffers for the selected load case or combination.
		/// textBox1 is the 1-based mode or step number. maxmin controls the sign flip of Type 2
		/// terms in a combination. The selection is read from Myglobals.SelectedLoadPattern and
		/// Myglobals.SelectedLoadCompination, which are 0-based, so 1 is added before every store
		/// lookup.
		/// </summary>
		public static void CalculateInternalForces(int textBox1, int maxmin)
		{
			Form mainForm = MainForm.TryGetMainForm();
			EnterLinearResultsDisplay();
			Myglobals.AfterAnalyze = 1;
			// The buffers are reallocated on every call, so the combination branch can add terms
			// with += starting from zero. Rows are frames, 1-based up to GetFrameCount(). Columns
			// are sections 0 through Frame.AnalisesSecNumbers inclusive, so no frame may report
			// more sections than that global.
			StructuralModelAnalysisBridge.FrameResults.ResultValue1D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1, Frame.AnalisesSecNumbers + 1];
			StructuralModelAnalysisBridge.FrameResults.ResultValue2D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1, Frame.AnalisesSecNumbers + 1];
			StructuralModelAnalysisBridge.FrameResults.ResultValue3D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1, Frame.AnalisesSecNumbers + 1];
			StructuralModelAnalysisBridge.FrameResults.ResultValue4D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1, Frame.AnalisesSecNumbers + 1];
			StructuralModelAnalysisBridge.FrameResults.ResultValue5D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1, Frame.AnalisesSecNumbers + 1];
			StructuralModelAnalysisBridge.FrameResults.ResultValue6D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1, Frame.AnalisesSecNumbers + 1];
			// This is the default 0-based slot in the result arrays for a plain pattern. The Type
			// 1, Type 2 and Type 0 branches below replace it in that order, and the later branches
			// win.
			int patternIndex = Myglobals.SelectedLoadPattern;
			// ItIsModalResaults records which result set was loaded last: 1 after
			// LoadResaultsModal and 0 after LoadResaults. The set is reloaded only when the
			// request needs the other one, either a combination or a Type 0/2 case while the modal
			// set is loaded, or a Type 1 case while it is not.
			if (Myglobals.ItIsModalResaults == 1 && Myglobals.PatternOrCompination == 2)
			{
				LoadResaults();
				Myglobals.ItIsModalResaults = 0;
			}
			else if ((LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).Type == 0 || LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).Type == 2) && Myglobals.ItIsModalResaults == 1 && Myglobals.PatternOrCompination == 1)
			{
				LoadResaults();
				Myglobals.ItIsModalResaults = 0;
			}
			else
			{
				if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).Type == 1 && Myglobals.ItIsModalResaults == 0 && Myglobals.PatternOrCompination == 1)
				{
					LoadResaultsModal();
					Myglobals.ItIsModalResaults = 1;
				}
				// Modal slots are laid out case after case, each case taking Modals.ModesN
				// entries. Example: ModesN = {4, 6}, IsAnyModal = 1, mode 3 gives 4 + 3 − 1 = 6.
				// The mode is raised to at least 1 but has no upper clamp.
				if (Myglobals.ItIsModalResaults == 1)
				{
					int modalIndex = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).IsAnyModal;
					int mode = textBox1;
					if (mode < 1)
					{
						mode = 1;
					}
					patternIndex = 0;
					for (int i = 0; i < modalIndex; i++)
					{
						patternIndex += Modals.ModesN[i];
					}
					patternIndex = patternIndex + mode - 1;
				}
			}
			// Type 2 results sit after all PatternsNumberAll pattern slots, at offset
			// IsAnyResponse.
			if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).Type == 2)
			{
				int responseIndex = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).IsAnyResponse;
				patternIndex = Globals.PatternsNumberAll + responseIndex;
			}
			// For Type 0 cases the layout puts every non-seismic pattern first, one slot each in
			// pattern order, followed by every seismic pattern's steps in pattern order.
			if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).Type == 0)
			{
				int loadPattern = 1;
				int nonSeismicCount = 0;
				// This pass finds the pattern named by the case (an exact string match, where the
				// last match wins and the default is pattern 1) and counts all non-seismic
				// patterns.
				for (int j = 1; j <= Loads.Number; j++)
				{
					if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPattern + 1).AnyLoadPattern == LoadsStoreAccess.EnsureLoadPattern(j).Name)
					{
						loadPattern = j;
					}
					if (LoadsStoreAccess.EnsureLoadPattern(j).Type != "Seismic")
					{
						nonSeismicCount++;
					}
				}
				// The step is clamped to 1..SeismicStepCount(pattern). A pattern whose Asce is
				// null therefore always uses step 1.
				int step = textBox1;
				if (step < 1)
				{
					step = 1;
				}
				int stepCount = SeismicStepCount(loadPattern);
				if (step > stepCount)
				{
					step = stepCount;
				}
				// Example: P1 non-seismic, P2 seismic with 3 steps, P3 non-seismic, P4 seismic
				// with 2 steps. For P3, the offset is 1 (P1 is before it), so its slot is 1. For
				// P4 at step 2, the offset is 2 non-seismic + 3 steps of P2 = 5, so its slot is 5
				// + 2 − 1 = 6.
				int offset = 0;
				if (LoadsStoreAccess.EnsureLoadPattern(loadPattern).Type != "Seismic")
				{
					for (int k = 1; k < loadPattern; k++)
					{
						if (LoadsStoreAccess.EnsureLoadPattern(k).Type != "Seismic")
						{
							offset++;
						}
					}
				}
				if (LoadsStoreAccess.EnsureLoadPattern(loadPattern).Type == "Seismic")
				{
					offset = nonSeismicCount;
					for (int l = 1; l < loadPattern; l++)
					{
						if (LoadsStoreAccess.EnsureLoadPattern(l).Type == "Seismic")
						{
							offset += SeismicStepCount(l);
						}
					}
				}
				patternIndex = offset + step - 1;
			}
			// In pattern mode, one slot is copied for every frame and section. Otherwise the
			// combination is summed term by term.
			if (Myglobals.PatternOrCompination == 1)
			{
				for (int frame = 1; frame <= StructuralModelAnalysisBridge.GetFrameCount(); frame++)
				{
					for (int section = 0; section <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame); section++)
					{
						StructuralModelAnalysisBridge.FrameResults.ResultValue1D[frame, section] = StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame, patternIndex, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue2D[frame, section] = StructuralModelAnalysisBridge.FrameResults.ResultValue2[frame, patternIndex, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue3D[frame, section] = StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame, patternIndex, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue4D[frame, section] = StructuralModelAnalysisBridge.FrameResults.ResultValue4[frame, patternIndex, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue5D[frame, section] = StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame, patternIndex, section];
						StructuralModelAnalysisBridge.FrameResults.ResultValue6D[frame, section] = StructuralModelAnalysisBridge.FrameResults.ResultValue6[frame, patternIndex, section];
					}
				}
			}
			else
			{
				// Terms are stored from index 1 upward, so the arrays hold at most CbMaxIt − 1
				// terms.
				int termCount = 0;
				int[] caseIndices = new int[CbMaxIt];
				double[] factors = new double[CbMaxIt];
				int numberRow = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompination + 1).NumberRow;
				// Each combination row is matched against every load case by name. A name that
				// matches no case adds no term, and a name that matches several cases adds one
				// term for each match.
				for (int row = 1; row <= numberRow; row++)
				{
					int modalCount = 0;
					for (int caseIndex = 1; caseIndex <= LoadsCase.Number; caseIndex++)
					{
						if (LoadsStoreAccess.EnsureLoadCase(caseIndex).Type == 1)
						{
							modalCount++;
						}
						// modalCount includes Type 1 cases up to and including the current one.
						// caseIndex − modalCount is therefore the 1-based result slot once modal
						// cases are skipped. Example: cases 1 (static), 2 (Type 1), 3 (static) map
						// case 3 to 3 − 1 = 2, and that is read as slot 1 below.
						if (LoadsStoreAccess.EnsureLoadCase(caseIndex).Name == LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompination + 1).LoadName[row])
						{
							termCount++;
							caseIndices[termCount] = caseIndex - modalCount;
							factors[termCount] = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompination + 1).ScaleFactor[row];
							// With maxmin == 1, Type 2 terms enter the sum with the opposite sign.
							if (LoadsStoreAccess.EnsureLoadCase(caseIndex).Type == 2 && maxmin == 1)
							{
								factors[termCount] *= -1.0;
							}
						}
					}
				}
				// termCount and the arrays are handed over before summing. termCount is passed by
				// ref, so the loop below uses whatever count comes back.
				TcGuiRedirect(Myglobals.SelectedLoadCompination + 1, 0, maxmin, ref termCount, caseIndices, null, factors);
				for (int frame = 1; frame <= StructuralModelAnalysisBridge.GetFrameCount(); frame++)
				{
					int sectionCount = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame);
					for (int section = 0; section <= sectionCount; section++)
					{
						for (int term = 1; term <= termCount; term++)
						{
							// The stored 1-based term index becomes a 0-based slot in the
							// ResultValue arrays.
							int resultIndex = caseIndices[term] - 1;
							StructuralModelAnalysisBridge.FrameResults.ResultValue1D[frame, section] += FrameLinearCombination.Term(factors[term], StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame, resultIndex, section]);
							StructuralModelAnalysisBridge.FrameResults.ResultValue2D[frame, section] += FrameLinearCombination.Term(factors[term], StructuralModelAnalysisBridge.FrameResults.ResultValue2[frame, resultIndex, section]);
							StructuralModelAnalysisBridge.FrameResults.ResultValue3D[frame, section] += FrameLinearCombination.Term(factors[term], StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame, resultIndex, section]);
							StructuralModelAnalysisBridge.FrameResults.ResultValue4D[frame, section] += FrameLinearCombination.Term(factors[term], StructuralModelAnalysisBridge.FrameResults.ResultValue4[frame, resultIndex, section]);
							StructuralModelAnalysisBridge.FrameResults.ResultValue5D[frame, section] += FrameLinearCombination.Term(factors[term], StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame, resultIndex, section]);
							StructuralModelAnalysisBridge.FrameResults.ResultValue6D[frame, section] += FrameLinearCombination.Term(factors[term], StructuralModelAnalysisBridge.FrameResults.ResultValue6[frame, resultIndex, section]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Nothing is computed here. The diagram state is pushed to the active sessions first and
		/// the views are then redrawn, so the redraw sees the committed state.
		/// </summary>
		public static void DrawInternalForces()
		{
			DocumentViewService.CommitDiagramStateToActiveSessions();
			DocumentViewService.RedrawActiveViewsForDiagram();
		}

		/// <summary>
		/// This is the reactions counterpart of CalculateInternalForces and uses the same slot
		/// layout. It reads the R-suffixed selection globals and writes Globals.PNodeReactionsD,
		/// indexed [dof 0..5, joint 0-based].
		/// </summary>
		public static void CalculateReactions(int textBox1, int maxmin)
		{
			Form mainForm = MainForm.TryGetMainForm();
			EnterLinearResultsDisplay();
			int resultIndex = 0;
			Myglobals.AfterAnalyzeR = 1;
			// The buffer is reallocated on each call. In combination mode each entry is assigned
			// once rather than accumulated.
			Globals.PNodeReactionsD = new double[6, StructuralModelAnalysisBridge.GetJointCount()];
			resultIndex = Myglobals.SelectedLoadPatternR;
			// This uses the same reload rule as for internal forces, but tested against
			// PatternOrCompinationR. ItIsModalResaults is shared, so a reload here also changes
			// which set the frame forces read.
			if (Myglobals.ItIsModalResaults == 1 && Myglobals.PatternOrCompinationR == 2)
			{
				LoadResaults();
				Myglobals.ItIsModalResaults = 0;
			}
			else if ((LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).Type == 0 || LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).Type == 2) && Myglobals.ItIsModalResaults == 1 && Myglobals.PatternOrCompinationR == 1)
			{
				LoadResaults();
				Myglobals.ItIsModalResaults = 0;
			}
			else
			{
				if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).Type == 1 && Myglobals.ItIsModalResaults == 0 && Myglobals.PatternOrCompinationR == 1)
				{
					LoadResaultsModal();
					Myglobals.ItIsModalResaults = 1;
				}
				if (Myglobals.ItIsModalResaults == 1)
				{
					int modalIndex = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).IsAnyModal;
					int mode = textBox1;
					if (mode < 1)
					{
						mode = 1;
					}
					resultIndex = 0;
					for (int i = 0; i < modalIndex; i++)
					{
						resultIndex += Modals.ModesN[i];
					}
					resultIndex = resultIndex + mode - 1;
				}
			}
			if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).Type == 2)
			{
				int responseIndex = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).IsAnyResponse;
				resultIndex = Globals.PatternsNumberAll + responseIndex;
			}
			if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).Type == 0)
			{
				int loadPattern = 1;
				int nonSeismicCount = 0;
				for (int j = 1; j <= Loads.Number; j++)
				{
					if (LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternR + 1).AnyLoadPattern == LoadsStoreAccess.EnsureLoadPattern(j).Name)
					{
						loadPattern = j;
					}
					if (LoadsStoreAccess.EnsureLoadPattern(j).Type != "Seismic")
					{
						nonSeismicCount++;
					}
				}
				int step = textBox1;
				if (step < 1)
				{
					step = 1;
				}
				int stepCount = SeismicStepCount(loadPattern);
				if (step > stepCount)
				{
					step = stepCount;
				}
				int offset = 0;
				if (LoadsStoreAccess.EnsureLoadPattern(loadPattern).Type != "Seismic")
				{
					for (int k = 1; k < loadPattern; k++)
					{
						if (LoadsStoreAccess.EnsureLoadPattern(k).Type != "Seismic")
						{
							offset++;
						}
					}
				}
				if (LoadsStoreAccess.EnsureLoadPattern(loadPattern).Type == "Seismic")
				{
					offset = nonSeismicCount;
					for (int l = 1; l < loadPattern; l++)
					{
						if (LoadsStoreAccess.EnsureLoadPattern(l).Type == "Seismic")
						{
							offset += SeismicStepCount(l);
						}
					}
				}
				resultIndex = offset + step - 1;
			}
			// In pattern mode, all six reaction components are copied from the chosen slot for
			// each joint.
			if (Myglobals.PatternOrCompinationR == 1)
			{
				for (int joint = 0; joint < StructuralModelAnalysisBridge.GetJointCount(); joint++)
				{
					for (int dof = 0; dof < 6; dof++)
					{
						Globals.PNodeReactionsD[dof, joint] = Globals.PNodeReactions[dof, resultIndex, joint];
					}
				}
			}
			else
			{
				// resultIndices hold result slots (modal cases skipped), while caseIndices keep
				// the 1-based load-case number, so the summing loop can still test each term's
				// case Type.
				int termCount = 0;
				int[] resultIndices = new int[CbMaxIt];
				int[] caseIndices = new int[CbMaxIt];
				double[] factors = new double[CbMaxIt];
				double combined = 0.0;
				double opposite = 0.0;
				int numberRow = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationR + 1).NumberRow;
				for (int row = 1; row <= numberRow; row++)
				{
					int modalCount = 0;
					for (int caseIndex = 1; caseIndex <= LoadsCase.Number; caseIndex++)
					{
						if (LoadsStoreAccess.EnsureLoadCase(caseIndex).Type == 1)
						{
							modalCount++;
						}
						if (LoadsStoreAccess.EnsureLoadCase(caseIndex).Name == LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationR + 1).LoadName[row])
						{
							termCount++;
							resultIndices[termCount] = caseIndex - modalCount;
							caseIndices[termCount] = caseIndex;
							factors[termCount] = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationR + 1).ScaleFactor[row];
							// Here the pre-flip of Type 2 factors happens for maxmin == 2, not for
							// 1 as in CalculateInternalForces.
							if (LoadsStoreAccess.EnsureLoadCase(caseIndex).Type == 2 && maxmin == 2)
							{
								factors[termCount] *= -1.0;
							}
						}
					}
				}
				// The second argument is 1 here and 0 for frame forces, and caseIndices is
				// supplied alongside resultIndices.
				TcGuiRedirect(Myglobals.SelectedLoadCompinationR + 1, 1, maxmin, ref termCount, resultIndices, caseIndices, factors);
				// The flag is not reset per joint. Every joint uses the same terms, so once it is
				// set on the first pass it holds for the rest.
				int hasSpectrumTerm = 0;
				for (int joint = 0; joint < StructuralModelAnalysisBridge.GetJointCount(); joint++)
				{
					for (int dof = 0; dof < 6; dof++)
					{
						// combined is the plain factored sum. opposite is the same sum with Type 2
						// terms subtracted, which happens only when maxmin == 0.
						combined = 0.0;
						opposite = 0.0;
						for (int term = 1; term <= termCount; term++)
						{
							int termResult = resultIndices[term] - 1;
							combined += factors[term] * Globals.PNodeReactions[dof, termResult, joint];
							if (LoadsStoreAccess.EnsureLoadCase(caseIndices[term]).Type == 2 && maxmin == 0)
							{
								opposite -= factors[term] * Globals.PNodeReactions[dof, termResult, joint];
								hasSpectrumTerm = 1;
								continue;
							}
							opposite += factors[term] * Globals.PNodeReactions[dof, termResult, joint];
						}
						// The sum with the larger magnitude is kept. Example: a static term of −10
						// and a Type 2 term of 4 give combined −6 and opposite −14, so −14 is
						// stored. With +10 instead, 14 beats 6 and combined stays.
						if (Math.Abs(opposite) > Math.Abs(combined) && hasSpectrumTerm == 1)
						{
							combined = opposite;
						}
						Globals.PNodeReactionsD[dof, joint] = combined;
					}
				}
			}
		}

		public static void DrawReactions()
		{
			DocumentViewService.CommitDiagramStateToActiveSessions();
			DocumentViewService.RedrawActiveViewsForDiagram();
		}

        /// <summary>
        /// Returns how many result steps a pattern occupies, at least 1. The pattern number is
        /// 1-based. A null pattern or a missing Asce counts as 1.
        /// </summary>
        public static int SeismicStepCount(int pattern1Based)
        {
            StructuralLoadPattern pat = LoadsStoreAccess.EnsureLoadPattern(pattern1Based);
            if (pat == null || pat.Asce == null) return 1;
            // Non-seismic patterns, and seismic ones with ReqCode 4, take their count straight
            // from DirNum.
            if (pat.Type != "Seismic" || pat.Asce.ReqCode == 4)
            {
                return Math.Max(1, pat.Asce.DirNum);
            }
            // Otherwise each of the first six Dir flags equal to 1 counts as a step. If none is
            // set, DirNum is used, and the result still never drops below 1.
            int count = 0;
            if (pat.Asce.Dir != null)
            {
                for (int d = 0; d <= 5 && d < pat.Asce.Dir.Length; d++)
                    if (pat.Asce.Dir[d] == 1) count++;
            }
            if (count < 1) count = pat.Asce.DirNum;
            return Math.Max(1, count);
        }

        /// <summary>
        /// Takes a 0-based case index. Returns the step count of the seismic pattern the case
        /// refers to, or 0 when the index is negative, the case is missing, the case is not Type 0,
        /// or no seismic pattern matches.
        /// </summary>
        public static int SeismicDirectionCount(int loadCaseIndex0)
        {
            if (loadCaseIndex0 < 0) return 0;
            StructuralLoadCase lca = LoadsStoreAccess.EnsureLoadCase(loadCaseIndex0 + 1);
            if (lca == null || lca.Type != 0) return 0;
            for (int p = 1; p <= Loads.Number; p++)
            {
                StructuralLoadPattern pat = LoadsStoreAccess.EnsureLoadPattern(p);
                if (pat == null || pat.Type != "Seismic") continue;
                // The first seismic pattern whose name matches AnyLoadPattern decides the result.
                // Names are compared ignoring case, and null is treated as empty.
                if (!string.Equals(lca.AnyLoadPattern ?? "", pat.Name ?? "", StringComparison.OrdinalIgnoreCase)) continue;
                // ReqCode 4 yields 1 here without consulting DirNum.
                if (pat.Asce != null && pat.Asce.ReqCode == 4) return 1;
                return SeismicStepCount(p);
            }
            return 0;
        }

        /// <summary>
        /// Gives the number of navigation steps inside one case (0-based index): the mode count for
        /// Type 1 cases, the seismic direction count for Type 0 cases, and 1 for everything else.
        /// </summary>
        private static int CaseSubstepCount(int caseIndex0)
        {
            // Out-of-range indexes, missing data and any exception all fall back to 1, so
            // navigation always has at least one step to land on.
            if (caseIndex0 < 0 || caseIndex0 >= LoadsCase.Number) return 1;
            try
            {
                StructuralLoadCase cas = LoadsStoreAccess.EnsureLoadCase(caseIndex0 + 1);
                if (cas == null) return 1;
                if (cas.Type == 1)
                {
                    if (Modals.ModesN == null) return 1;
                    int modalIndex = cas.IsAnyModal;
                    if (modalIndex < 0 || modalIndex >= Modals.ModesN.Length) return 1;
                    int n = Modals.ModesN[modalIndex];
                    return n < 1 ? 1 : n;
                }
                if (cas.Type == 0)
                {
                    int dirs = SeismicDirectionCount(caseIndex0);
                    return dirs < 1 ? 1 : dirs;
                }
            }
            catch { }
            return 1;
        }

        /// <summary>
        /// Reads the stored case and step for one diagram kind: 1 for frame forces, 2 for
        /// reactions, 3 for deformed shape, 20 for shell forces.
        /// </summary>
        private static void ReadDiagramCase(int diagram, out int caseIndex0, out int step)
        {
            caseIndex0 = 0;
            step = 1;
            // When a combination is selected, caseIndex0 stays 0, so stepping starts from the
            // first load case. The step comes from the globals with a trailing 1.
            if (diagram == 1) {
                if (Myglobals.PatternOrCompination == 1) caseIndex0 = Myglobals.SelectedLoadPattern;
                step = Myglobals.SelectedLoadPattern1;
            }
            else if (diagram == 2) {
                if (Myglobals.PatternOrCompinationR == 1) caseIndex0 = Myglobals.SelectedLoadPatternR;
                step = Myglobals.SelectedLoadPatternR1;
            }
            else if (diagram == 3) {
                if (Myglobals.PatternOrCompinationD == 1) caseIndex0 = Myglobals.SelectedLoadPatternD;
                step = Myglobals.SelectedLoadPatternD1;
            }
            else if (diagram == 20) {
                if (Myglobals.PatternOrCompinationS == 1) caseIndex0 = Myglobals.SelectedLoadPatternS;
                step = Myglobals.SelectedLoadPatternS1;
            }
            // Both outputs are brought back into range: the case to 0..LoadsCase.Number − 1 and
            // the step to at least 1.
            if (caseIndex0 < 0 || caseIndex0 >= LoadsCase.Number) caseIndex0 = 0;
            if (step < 1) step = 1;
        }

        /// <summary>
        /// Writes the case and step back into the diagram's globals and forces pattern mode. It
        /// then recalculates and redraws, and mirrors the result into any open dialog. Any diagram
        /// value other than 1, 2 or 3 is handled as shell forces.
        /// </summary>
        private static void ShowDiagramCase(int diagram, int caseIndex0, int step)
        {
            if (diagram == 1)
            {
                // The globals must be set before the Calculate call, because
                // CalculateInternalForces reads its selection from them rather than from its
                // parameters.
                Myglobals.PatternOrCompination = 1;
                Myglobals.SelectedLoadPattern = caseIndex0;
                Myglobals.SelectedLoadPattern1 = step;
                CalculateInternalForces(step, 0);
                // When piers are shown, mirror the same case/step into the shell forces
                // selection and recompute them.
                if (Myglobals.DiagramIncludePiers != 0)
                {
                    Myglobals.PatternOrCompinationS = 1;
                    Myglobals.SelectedLoadPatternS = caseIndex0;
                    Myglobals.SelectedLoadPatternS1 = step;
                    // The shell result selection index is reset to 0 before the shell forces are
                    // recalculated.
                    Myglobals.SelectedLoadCompinationSRES = 0;

                    // A failure in the shell calculation is swallowed, so the frame diagram is
                    // still drawn.
                    try { CalculateShellForces(step, 0); } catch { }
                }
                DrawInternalForces();
            }
            else if (diagram == 2)
            {
                Myglobals.PatternOrCompinationR = 1;
                Myglobals.SelectedLoadPatternR = caseIndex0;
                Myglobals.SelectedLoadPatternR1 = step;
                CalculateReactions(step, 0);
                DrawReactions();
            }
            else if (diagram == 3)
            {
                Myglobals.PatternOrCompinationD = 1;
                Myglobals.SelectedLoadPatternD = caseIndex0;
                Myglobals.SelectedLoadPatternD1 = step;
                CalculateDeformedShape(step, 0);
                GETDeformationScale();
                DrawDeformedShape();
            }
            else
            {
                Myglobals.PatternOrCompinationS = 1;
                Myglobals.SelectedLoadPatternS = caseIndex0;
                Myglobals.SelectedLoadPatternS1 = step;
                // Shell force errors are swallowed here too, and DrawShellForces runs regardless.
                try { CalculateShellForces(step, 0); } catch { }
                DrawShellForces();
            }
            // Open dialogs are synced only after drawing, and the navigation buttons are shown
            // again.
            SyncOpenDiagramCaseControls(diagram, caseIndex0, step);
            SetMainFormDiagramNavButtonsVisible(true);
        }

        /// <summary>
        /// Keeps the visible controls of an already-open diagram form in step
        /// with the case and step being shown.
        /// </summary>
        private static void SyncOpenDiagramCaseControls(int diagram, int caseIndex0, int step)
        {
            // Each matching open form gets its case radio checked, its case combo set to the
            // 0-based case, and its step field set to the 1-based step. All exceptions are
            // ignored.
            try
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form == null || form.IsDisposed) continue;
                    if (diagram == 1 && form.Name == "FramesDiagramChoiceForm")
                    {
                        SetCaseRadio(form, "radioButton7");
                        SetComboIndex(form, "comboBox1", caseIndex0);
                        SetBoxText(form, "textBox1", step.ToString());
                    }
                    else if (diagram == 2 && form.Name == "ReactionsForm")
                    {
                        SetCaseRadio(form, "radioButton7");
                        SetComboIndex(form, "comboBox1", caseIndex0);
                        SetBoxText(form, "textBox1", step.ToString());
                    }
                    else if (diagram == 3 && form.Name == "ShowDeformedShapeForm")
                    {
                        SetCaseRadio(form, "radioButton7");
                        SetComboIndex(form, "comboBox1", caseIndex0);
                        SetBoxText(form, "textBox2", step.ToString());
                    }
                    else if (diagram == 20 && form.Name == "ShellForcesForm")
                    {
                        SetCaseRadio(form, "rbCase");
                        SetComboIndex(form, "cbCase", caseIndex0);
                        // Shell forces use a NumericUpDown. The step is clamped to its Minimum and
                        // Maximum, because assigning an out-of-range Value throws.
                        Control modeCtl = FindNamedControl(form, "nudMode");
                        if (modeCtl is NumericUpDown nud)
                        {
                            decimal v = step;
                            if (v < nud.Minimum) v = nud.Minimum;
                            if (v > nud.Maximum) v = nud.Maximum;
                            nud.Value = v;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The radio button is written only when it is not already checked.
        /// </summary>
        private static void SetCaseRadio(Control root, string name)
        {
            if (FindNamedControl(root, name) is RadioButton rb && !rb.Checked) rb.Checked = true;
        }

        /// <summary>
        /// Out-of-range indexes are skipped instead of letting ComboBox throw. An index that is
        /// already selected is left alone.
        /// </summary>
        private static void SetComboIndex(Control root, string name, int index)
        {
            if (FindNamedControl(root, name) is ComboBox combo && index >= 0 && index < combo.Items.Count &&
                combo.SelectedIndex != index)
            {
                combo.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Text is assigned only when it differs. A missing control is ignored.
        /// </summary>
        private static void SetBoxText(Control root, string name, string text)
        {
            Control ctl = FindNamedControl(root, name);
            if (ctl != null && ctl.Text != text) ctl.Text = text;
        }

        /// <summary>
        /// Moves one step forward (what &gt; 0) or backward (what &lt;= 0). Within a case it moves
        /// through substeps, and otherwise it moves to the neighbouring case with wrap-around. It
        /// returns false without changing anything when push-over results are shown, there are no
        /// cases, or the active diagram is not 1, 2, 3 or 20.
        /// </summary>
        private static bool TryStepLoadCaseDiagrams(int what)
        {
            if (Myglobals.ItIsPushOverResaults == 1) return false;
            if (LoadsCase.Number < 1) return false;
            int diagram = Myglobals.DrawDiagram;
            if (diagram != 1 && diagram != 2 && diagram != 3 && diagram != 20) return false;
            ReadDiagramCase(diagram, out int caseIndex0, out int step);
            // A stored step larger than the case's current substep count is pulled down first, so
            // stepping continues from a valid position.
            int substeps = CaseSubstepCount(caseIndex0);
            if (step > substeps) step = substeps;
            // Example: 3 cases, with case 1 having 4 modes. Forward from case 1 step 4 gives case
            // 2 step 1. Forward from case 2 step 1 gives case 0 step 1, because case 2 has one
            // step.
            if (what > 0)
            {
                if (step < substeps) step++;
                else
                {
                    caseIndex0++;
                    if (caseIndex0 >= LoadsCase.Number) caseIndex0 = 0;
                    step = 1;
                }
            }
            else
            {
                // Going back from step 1 wraps to the previous case (the last case after case 0)
                // and lands on that case's final substep.
                if (step > 1) step--;
                else
                {
                    caseIndex0--;
                    if (caseIndex0 < 0) caseIndex0 = LoadsCase.Number - 1;
                    step = CaseSubstepCount(caseIndex0);
                }
            }
            ShowDiagramCase(diagram, caseIndex0, step);
            return true;
        }

		/// <summary>
		/// Push-over navigation takes precedence. The load-case stepper runs only when push-over
		/// stepping returns false.
		/// </summary>
		public static void GetNextDiaphram(int what)
		{
            if (TryNavigatePushOverDiagramStep(what))
            {
                return;
            }

            TryStepLoadCaseDiagrams(what);
		}

        /// <summary>
        /// Moves the push-over forces or deformed-shape diagram to the next or
        /// previous step, wrapping around at both ends.
        /// </summary>
        public static bool TryNavigatePushOverDiagramStep(int what)
        {
            // This path runs only for push-over results on the forces (1) or deformed-shape (3)
            // diagram, and only when at least one step exists.
            if (Myglobals.ItIsPushOverResaults != 1) return false;
            if (Myglobals.DrawDiagram != 1 && Myglobals.DrawDiagram != 3) return false;
            if (PushOver.Steps < 1) return false;

            bool deformed = Myglobals.DrawDiagram == 3;
            int step = deformed ? Myglobals.SelectedLoadPatternDPush : Myglobals.SelectedLoadPatternPush;
            // A negative stored step means nothing has been chosen yet, so the preferred display
            // step is used as the starting point.
            if (step < 0) step = GetPreferredPushOverDisplayStep();
            // Steps are 0-based and wrap at both ends. With Steps = 5, step 4 plus 1 gives 0, and
            // step 0 minus 1 gives 4. A jump past either end lands on 0 or on Steps − 1, with no
            // modulo arithmetic.
            step += what;
            if (step >= PushOver.Steps) step = 0;
            if (step < 0) step = PushOver.Steps - 1;

            // If the buffers cannot be filled for this step, the method returns false before
            // drawing or touching any dialog.
            if (!FillPushOverWorkingBuffers(deformed ? 3 : 1, step)) return false;

            if (deformed)
            {
                DrawDeformedShape();
            }
            else
            {
                DrawInternalForces();
            }

            // The zero-based step that was just loaded is also written to the open dialog.
            SyncOpenPushOverStepControls(step, deformed);
            SetMainFormDiagramNavButtonsVisible(true);
            return true;
        }

        /// <summary>Writes the step into textBox2 of the open push-over dialog.</summary>
        private static void SyncOpenPushOverStepControls(int step, bool deformed)
        {
            // For the deformed shape, both spellings of the dialog's form name are accepted.
            // Exceptions are ignored.
            try
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form == null || form.IsDisposed) continue;
                    bool forceForm = form.Name == "PushOverForcesForm";
                    bool defFormTypo = form.Name == "PushOverDeformedShapeForm";
                    bool defFormLegacy = form.Name == "PushOverDiformedShapeForm";
                    bool wantThis = deformed ? (defFormTypo || defFormLegacy) : forceForm;
                    if (!wantThis) continue;
                    Control tb = FindNamedControl(form, "textBox2");
                    if (tb != null) tb.Text = step.ToString();
                }
            }
            catch { }
        }

        /// <summary>
        /// Searches the control tree depth-first, checking the root itself before its children, and
        /// returns the first control whose Name matches. It returns null for a null root or when
        /// nothing matches.
        /// </summary>
        private static Control FindNamedControl(Control root, string name)
        {
            if (root == null) return null;
            if (root.Name == name) return root;
            foreach (Control child in root.Controls)
            {
                Control found = FindNamedControl(child, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Shows or hides the main form's diagram navigation buttons.
        /// </summary>
        public static void SetMainFormDiagramNavButtonsVisible(bool visible)
        {
            // The cast to MainForm and the button access sit inside the try block, so a main form
            // of another type, or one that is missing or disposed, leaves the buttons unchanged.
            try
            {
                Form mf = MainForm.TryGetMainForm();
                if (mf == null || mf.IsDisposed) return;
                MainForm m = (MainForm)mf;
                m.button21.Visible = visible;
                m.button22.Visible = visible;
            }
            catch { }
        }
	}
}
