using System;
using System.Runtime;
using System.Security.Principal;
using MIBEZO.Analysis;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.Classes;
using System.Linq;
using System.Security.Policy;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        public static void CalculateDeformedShape(int textBox2, int maxmin)
        {
            Form mainForm = MainForm.TryGetMainForm();
            int num = 0;
            EnterLinearResultsDisplay();
            Myglobals.AfterAnalyzeD = 1;
            // Targets are reallocated on every call, so combination sums start from zero and any
            // caller holding the old arrays keeps the old values.
            Globals.UDispAll = new double[6, StructuralModelAnalysisBridge.GetJointCount()];
            Globals.UDispAll_Shell = new double[6, JointMesh.Number];
            // Frame arrays are 1-based in both dimensions, hence the +1 on frame count and section
            // count.
            StructuralModelAnalysisBridge.FrameResults.ResultValue7D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue8D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue9D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1, Frame.AnalisesSecNumbers + 1];
            num = Myglobals.SelectedLoadPatternD;
            // Switching between modal and static result sets reloads the result store, so
            // ItIsModalResaults records which set is currently loaded. It is flipped only after
            // the matching load call.
            if ((Myglobals.ItIsModalResaults == 1) & (Myglobals.PatternOrCompinationD == 2))
            {
                LoadResaults();
                Myglobals.ItIsModalResaults = 0;
            }
            else if (((LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).Type == 0) | (LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).Type == 2)) & ((Myglobals.ItIsModalResaults == 1) & (Myglobals.PatternOrCompinationD == 1)))
            {
                LoadResaults();
                Myglobals.ItIsModalResaults = 0;
            }
            else
            {
                if ((LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).Type == 1) & (Myglobals.ItIsModalResaults == 0) & (Myglobals.PatternOrCompinationD == 1))
                {
                    LoadResaultsModal();
                    Myglobals.ItIsModalResaults = 1;
                }
                if (Myglobals.ItIsModalResaults == 1)
                {
                    int num2 = LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).IsAnyModal;
                    int num3 = textBox2;
                    if (num3 < 1)
                    {
                        num3 = 1;
                    }
                    num = 0;
                    int num4 = num2 - 1;
                    for (int i = 0; i <= num4; i++)
                    {
                        num += Modals.ModesN[i];
                    }
                    // Modal results for all modal cases are stored one after another, so the slot
                    // is the total mode count of earlier modal cases plus the chosen mode,
                    // 0-based. For example, earlier cases with 3 and 5 modes and mode 2 give slot
                    // 3 + 5 + 2 - 1 = 9.
                    num = (num + num3) - 1;
                }
            }
            if (LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).Type == 2)
            {
                int num5 = LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).IsAnyResponse;
                // Response results come after all pattern slots, so the slot is PatternsNumberAll
                // plus the response index.
                num = Globals.PatternsNumberAll + num5;
            }
            if (LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).Type == 0)
            {
                int num6 = 1;
                int num7 = 0;
                int num8 = Loads.Number;
                for (int i = 1; i <= num8; i++)
                {
                    if (LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).AnyLoadPattern == LoadsStoreAccess.EnsureLoadPattern(i).Name)
                    {
                        num6 = i;
                    }
                    if (LoadsStoreAccess.EnsureLoadPattern(i).Type != "Seismic")
                    {
                        num7++;
                    }
                }
                int num9 = textBox2;
                if (num9 < 1)
                {
                    num9 = 1;
                }
                int num10 = SeismicStepCount(num6);
                if (num9 > num10)
                {
                    num9 = num10;
                }
                int num11 = 0;
                if (LoadsStoreAccess.EnsureLoadPattern(num6).Type != "Seismic")
                {
                    int Caseindex = 1;
                    int num12 = num6 - 1;
                    for (int i = Caseindex; i <= num12; i++)
                    {
                        if (LoadsStoreAccess.EnsureLoadPattern(i).Type != "Seismic")
                        {
                            num11++;
                        }
                    }
                }
                if (LoadsStoreAccess.EnsureLoadPattern(num6).Type == "Seismic")
                {
                    num11 = num7;
                    int num12 = num6 - 1;
                    for (int i = 1; i <= num12; i++)
                    {
                        if (LoadsStoreAccess.EnsureLoadPattern(i).Type == "Seismic")
                        {
                            num11 += SeismicStepCount(i);
                        }
                    }
                }
                // Non-seismic patterns occupy one slot each, counted over earlier non-seismic
                // patterns. Seismic patterns come after all num7 non-seismic patterns, plus the
                // step counts of earlier seismic patterns. The step is clamped to
                // 1..SeismicStepCount.
                num = (num11 + num9) - 1;
            }
            // For a single pattern, the chosen slot is copied directly with no scaling.
            if (Myglobals.PatternOrCompinationD == 1)
            {
                int num13 = StructuralModelAnalysisBridge.GetFrameCount();
                for (int x = 1; x <= num13; x++)
                {
                    int num14 = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(x);
                    for (int i = 0; i <= num14; i++)
                    {
                        StructuralModelAnalysisBridge.FrameResults.ResultValue7D[x, i] = StructuralModelAnalysisBridge.FrameResults.ResultValue7[x, num, i];
                        StructuralModelAnalysisBridge.FrameResults.ResultValue8D[x, i] = StructuralModelAnalysisBridge.FrameResults.ResultValue8[x, num, i];
                        StructuralModelAnalysisBridge.FrameResults.ResultValue9D[x, i] = StructuralModelAnalysisBridge.FrameResults.ResultValue9[x, num, i];
                    }
                }
                int num15 = StructuralModelAnalysisBridge.GetJointCount();
                for (int i = 0; i < num15; i++)
                {
                    for (int y = 0; y < 6; y++)
                    {
                        Globals.UDispAll[y, i] = Globals.UDispAllPattern[y, num, i];
                    }
                }
                int num16 = JointMesh.Number;
                for (int i = 0; i < num16; i++)
                {
                    for (int y = 0; y < 6; y++)
                    {
                        Globals.UDispAll_Shell[y, i] = Globals.UDispAllPattern_Shell[y, num, i];
                    }
                }
            }
            else
            {
                int num17 = 0;
                int[] Indx = new int[40];
                int[] Indx_ = new int[40];
                double[] Coef = new double[40];
                double value = 0;
                double value2 = 0;
                double altX = 0;
                double altY = 0;
                double altZ = 0;
                double value3 = 0;
                double value4 = 0;
                double value5 = 0;
                int flag10 = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationD + 1).NumberRow;
                int num19;
                int num20;
                
                // A case name listed more than once in the combination adds one separate term per
                // row.
                for (int num18 = 1; num18 <= flag10; num18++)
                {
                    num19 = 0;
                    num20 = LoadsCase.Number;
                    for (int i = 1; i <= num20; i++)
                    {
                        if (LoadsStoreAccess.EnsureLoadCase(i).Type == 1)
                        {
                            num19++;
                        }
                        if (LoadsStoreAccess.EnsureLoadCase(i).Name == LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationD + 1).LoadName[num18])
                        {
                            num17++;
                            // Indx counts only non-modal cases (Type 1 cases before i are
                            // subtracted), matching the slot numbering of the per-pattern result
                            // arrays. Indx_ keeps the raw case number so the case type can be
                            // checked again later. Both start at slot 1, and a combination with 40
                            // or more matching rows overruns the arrays.
                            Indx[num17] = i - num19;
                            Indx_[num17] = i;
                            Coef[num17] = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationD + 1).ScaleFactor[num18];
                            if ((LoadsStoreAccess.EnsureLoadCase(i).Type == 2) & (maxmin == 2))
                            {
                                // With maxmin 2 a response case enters the combination with its
                                // sign flipped, giving the opposite envelope side.
                                Coef[num17] *= -1;
                            }
                        }
                    }
                }

                // Hands the collected terms to TcGuiRedirect, which may change the term count
                // through the ref argument.
                TcGuiRedirect(Myglobals.SelectedLoadCompinationD + 1, 1, maxmin, ref num17, Indx, Indx_, Coef);

                num19 = 0;
                num20 = StructuralModelAnalysisBridge.GetJointCount();
                for (int i = 0; i < num20; i++)
                {

                    for (int y = 0; y < 6; y++)
                    {
                        value = 0;
                        value2 = 0;
                        for (int x = 1; x <= num17; x++)
                        {
                            int num21 = Indx[x] - 1;
                            value += Coef[x] * Globals.UDispAllPattern[y, num21, i];

                            if ((LoadsStoreAccess.EnsureLoadCase(Indx_[x]).Type == 2) & (maxmin == 0))
                            {
                                value2 -= Coef[x] * Globals.UDispAllPattern[y, num21, i];
                                num19 = 1;
                            }
                            else
                            {
                                value2 += Coef[x] * Globals.UDispAllPattern[y, num21, i];
                            }
                        }
                        // num19 is set when any response case is combined with maxmin 0. Then the
                        // alternate sum, with that response term subtracted, replaces the plain
                        // sum whenever its magnitude is larger. This keeps the bigger-magnitude
                        // envelope value per degree of freedom.
                        if (Math.Abs(value2) > Math.Abs(value) & num19 == 1)
                        {
                            value = value2;
                        }
                        Globals.UDispAll[y, i] = value;

                    }
                }
                // When a response case took part, the frame station values are linearly
                // interpolated between the two end-joint translations instead of being combined
                // from the per-station results. Station i lies at i * length / sections along the
                // member.
                if (num19 == 1)
                {
                    int num22 = StructuralModelAnalysisBridge.GetFrameCount();
                    for (int x = 1; x <= num22; x++)
                    {
                        int num23 = StructuralModelAnalysisBridge.GetFrameFirstJoint(x);
                        int num24 = StructuralModelAnalysisBridge.GetFrameSecondJoint(x);
                        double REstm = StructuralModelAnalysisBridge.GetFrameLength(x);
                        // A frame with zero analysis sections divides by zero here and gives an
                        // infinite spacing.
                        double num25 = REstm / StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(x);
                        double num26 = Globals.UDispAll[0, num23 - 1];
                        double num27 = Globals.UDispAll[1, num23 - 1];
                        double num28 = Globals.UDispAll[2, num23 - 1];
                        double num29 = Globals.UDispAll[0, num24 - 1];
                        double num30 = Globals.UDispAll[1, num24 - 1];
                        double num31 = Globals.UDispAll[2, num24 - 1];
                        double num32 = (num29 - num26) / REstm;
                        double num33 = (num30 - num27) / REstm;
                        double num34 = (num31 - num28) / REstm;
                        int num35 = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(x);
                        
                        for (int i = 0; i <= num35; i++)
                        {
                            StructuralModelAnalysisBridge.FrameResults.ResultValue7D[x, i] = num26 + num32 * i * num25;
                            StructuralModelAnalysisBridge.FrameResults.ResultValue8D[x, i] = num27 + num33 * i * num25;
                            StructuralModelAnalysisBridge.FrameResults.ResultValue9D[x, i] = num28 + num34 * i * num25;
                        }
                    }
                }
                else
                {
                    int num22 = StructuralModelAnalysisBridge.GetFrameCount();
                    for (int x = 1; x <= num22; x++)
                    {
                        int num35 = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(x);
                        for (int i = 0; i <= num35; i++)
                        {
                           
                            int num36 = 1;
                            // The frame and shell targets start at the zeros from their fresh
                            // allocation and build up term by term. For a response term with
                            // maxmin 0, the sign that gives the larger running magnitude is kept
                            // separately for each component.
                            while (num36 <= num17)
                            {
                                int num37 = Indx[num36] - 1;
                                value3 = StructuralModelAnalysisBridge.FrameResults.ResultValue7D[x, i] + (Coef[num36] * StructuralModelAnalysisBridge.FrameResults.ResultValue7[x, num37, i]);
                                value4 = StructuralModelAnalysisBridge.FrameResults.ResultValue8D[x, i] + (Coef[num36] * StructuralModelAnalysisBridge.FrameResults.ResultValue8[x, num37, i]);
                                value5 = StructuralModelAnalysisBridge.FrameResults.ResultValue9D[x, i] + (Coef[num36] * StructuralModelAnalysisBridge.FrameResults.ResultValue9[x, num37, i]);
                                if ((LoadsStoreAccess.EnsureLoadCase(Indx_[num36]).Type == 2) & (maxmin == 0))
                                {
                                    altX = StructuralModelAnalysisBridge.FrameResults.ResultValue7D[x, i] - (Coef[num36] * StructuralModelAnalysisBridge.FrameResults.ResultValue7[x, num37, i]);
                                    altY = StructuralModelAnalysisBridge.FrameResults.ResultValue8D[x, i] - (Coef[num36] * StructuralModelAnalysisBridge.FrameResults.ResultValue8[x, num37, i]);
                                    altZ = StructuralModelAnalysisBridge.FrameResults.ResultValue9D[x, i] - (Coef[num36] * StructuralModelAnalysisBridge.FrameResults.ResultValue9[x, num37, i]);
                                    if (Math.Abs(altX) > Math.Abs(value3))
                                    {
                                        value3 = altX;
                                    }
                                    if (Math.Abs(altY) > Math.Abs(value4))
                                    {
                                        value4 = altY;
                                    }
                                    if (Math.Abs(altZ) > Math.Abs(value5))
                                    {
                                        value5 = altZ;
                                    }
                                }
                               

                                StructuralModelAnalysisBridge.FrameResults.ResultValue7D[x, i] = value3;
                                StructuralModelAnalysisBridge.FrameResults.ResultValue8D[x, i] = value4;
                                StructuralModelAnalysisBridge.FrameResults.ResultValue9D[x, i] = value5;
                                num36++;
                            }
                        }
                        

                    }
                }
                
                num20 = JointMesh.Number;
                for (int i = 0; i < num20; i++)
                {
                    for (int y = 0; y < 6; y++)
                    {
                        int num36 = 1;
                        while (num36 <= num17)
                        {
                            int num37 = Indx[num36] - 1;
                            value = Globals.UDispAll_Shell[y, i] + (Coef[num36] * Globals.UDispAllPattern_Shell[y, num37, i]);
                            if ((LoadsStoreAccess.EnsureLoadCase(Indx_[num36]).Type == 2) & (maxmin == 0))
                            {
                                value2 = Globals.UDispAll_Shell[y, i] - (Coef[num36] * Globals.UDispAllPattern_Shell[y, num37, i]);
                                if (Math.Abs(value2) > Math.Abs(value))
                                {
                                    value = value2;
                                }
                            }
                            Globals.UDispAll_Shell[y, i] = value;
                            num36++;
                        }
                    }
                }
            }
        }
        

        public static void GETDeformationScale()
        {
            // The scale takes the largest absolute value over frame stations, joint DOFs
            // (rotations included) and shell joint DOFs. Bounds are clamped to the actual array
            // sizes so stale or short arrays cannot be indexed past their ends.
            double maxAbs = 0;
            FrameAnalysisResultsCache fa = StructuralModelAnalysisBridge.FrameResults;
            if (fa != null && fa.ResultValue7D != null && fa.ResultValue8D != null && fa.ResultValue9D != null) {
                int nf0 = Math.Min(StructuralModelAnalysisBridge.GetFrameCount(), fa.ResultValue7D.GetLength(0) - 1);
                int v = Math.Min(fa.ResultValue7D.GetLength(1), fa.ResultValue8D.GetLength(1));
                    v = Math.Min(v, fa.ResultValue9D.GetLength(1)) - 1;
                for (int i = 1; i <= nf0; i++)
                {
                    int num = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i);
                    if (num > v) { num = v; }
                    for (int j = 0; j <= num; j++)
                    {
                        double da1 = fa.ResultValue7D[i, j];
                        if (Math.Abs(da1) > maxAbs) { maxAbs = Math.Abs(da1); }
                        da1 = fa.ResultValue8D[i, j];
                        if (Math.Abs(da1) > maxAbs) { maxAbs = Math.Abs(da1); }
                        da1 = fa.ResultValue9D[i, j];
                        if (Math.Abs(da1) > maxAbs) { maxAbs = Math.Abs(da1); }
                    }
                }
                
            }
            if (Globals.UDispAll != null && Globals.UDispAll.GetLength(0) >= 6)
            {
                int nj = Math.Min(StructuralModelAnalysisBridge.GetJointCount(), Globals.UDispAll.GetLength(1));
                for (int j = 0; j < nj; j++)
                {
                    for (int r = 0; r < 6; r++)
                    {
                        double dj = Globals.UDispAll[r, j];
                        if (Math.Abs(dj) > maxAbs) { maxAbs = Math.Abs(dj); }
                    }
                }
            }
            if (Globals.UDispAll_Shell != null && Globals.UDispAll_Shell.GetLength(0) >= 6 && JointMesh.Number > 0)
            {
                int nsh = Math.Min(JointMesh.Number, Globals.UDispAll_Shell.GetLength(1));
                for (int j = 0; j < nsh; j++)
                {
                    for (int r = 0; r < 6; r++)
                    {
                        double d = Globals.UDispAll_Shell[r, j];
                        if (Math.Abs(d) > maxAbs) { maxAbs = Math.Abs(d); }
                    }
                }
            }
            // Zero means there is no displacement to scale against; the scale then falls back to
            // 1.
            DeformedScaleReference = maxAbs > 0 ? maxAbs : 0;
            double targetOffset = 1.5;
            if (maxAbs <= 0)
            {
                Myglobals.DeformationScale = 1;
            }
            else
            {
                // Rounds to a whole multiplier, so the largest displacement is drawn near 1.5
                // model units: a peak of 0.01 gives 1.5 / 0.01 = 150. A peak above 3 rounds to 0,
                // so the floor of 0.01 keeps the deformed shape from collapsing onto the
                // undeformed one.
                Myglobals.DeformationScale = Math.Round(targetOffset / maxAbs, 0);
                if (Myglobals.DeformationScale == 0)
                {
                    Myglobals.DeformationScale = 0.01;
                }
            }
        }

        public static void ScaleDeformedOffset(double ux, double uy, double uz, double scale, out double dx, out double dy, out double dz)
        {
            dx = ux * scale;
            dy = uy * scale;
            dz = uz * scale;
        }

        public static void DrawDeformedShape()
        {
            Myglobals.DrawDiagram = 3;
            Myglobals.AnyDiagram = 7;
            Classes.ViewHosting.DocumentViewService.CommitDiagramStateToActiveSessions();
            Classes.ViewHosting.DocumentViewService.RedrawActiveViewsForDiagram();
        }


        public static int CalculateShellForces(int stepOrMode, int spec)
        {
            EnsureWallMeshExistsStatic();
            // Returns 0 recovered shells when there is no shell mesh or no per-pattern shell
            // results to combine.
            if (ShellMesh.Number <= 0 || JointMesh.Number <= 0) return 0;
            if (Globals.UDispAllPattern_Shell == null) return 0;

            // CalculateDeformedShape mutates the per-pattern Myglobals.* selection slots.
            // Snapshot them so we never perturb the post-processing UI
            // selection regardless of whether the analysis succeeds.
            int savedP = Myglobals.SelectedLoadPatternD;
            int savedP1 = Myglobals.SelectedLoadPatternD1;
            int savedC = Myglobals.SelectedLoadCompinationD;
            int savedCRES = Myglobals.SelectedLoadCompinationDRES;
            int savedPOC = Myglobals.PatternOrCompinationD;
            int savedAfter = Myglobals.AfterAnalyzeD;
            double[,] savedUAll = Globals.UDispAll;
            double[,] savedUAllSh = Globals.UDispAll_Shell;
            double[,] savedV7 = StructuralModelAnalysisBridge.FrameResults.ResultValue7D;
            double[,] savedV8 = StructuralModelAnalysisBridge.FrameResults.ResultValue8D;
            double[,] savedV9 = StructuralModelAnalysisBridge.FrameResults.ResultValue9D;

            double[,] uDispSh = null;
            try
            {
                // The shell-force selection (S slots) is copied into the deformed-shape slots (D
                // slots) so that CalculateDeformedShape combines the case chosen for shell forces.
                Myglobals.SelectedLoadPatternD = Myglobals.SelectedLoadPatternS;
                Myglobals.SelectedLoadPatternD1 = Myglobals.SelectedLoadPatternS1;
                Myglobals.SelectedLoadCompinationD = Myglobals.SelectedLoadCompinationS;
                Myglobals.SelectedLoadCompinationDRES = Myglobals.SelectedLoadCompinationSRES;
                Myglobals.PatternOrCompinationD = Myglobals.PatternOrCompinationS;
                MIBEZO.AnalysisModel.CalculateDeformedShape(stepOrMode, spec);
                // CalculateDeformedShape reassigns Globals.UDispAll_Shell to a fresh
                // allocation that contains the combined shell displacements. Read the
                // post-call reference here, before the finally block restores the snapshot.
                uDispSh = Globals.UDispAll_Shell;
            }
            catch
            {
                uDispSh = null;
            }
            finally
            {
                Myglobals.SelectedLoadPatternD = savedP;
                Myglobals.SelectedLoadPatternD1 = savedP1;
                Myglobals.SelectedLoadCompinationD = savedC;
                Myglobals.SelectedLoadCompinationDRES = savedCRES;
                Myglobals.PatternOrCompinationD = savedPOC;
                Myglobals.AfterAnalyzeD = savedAfter;
                // Restores the displayed deformed-shape arrays, so shell force recovery leaves the
                // current deformation view unchanged.
                Globals.UDispAll = savedUAll;
                Globals.UDispAll_Shell = savedUAllSh;
                StructuralModelAnalysisBridge.FrameResults.ResultValue7D = savedV7;
                StructuralModelAnalysisBridge.FrameResults.ResultValue8D = savedV8;
                StructuralModelAnalysisBridge.FrameResults.ResultValue9D = savedV9;
            }

            if (uDispSh == null) return 0;

            // Keeps the combined shell displacements that the forces were recovered from. Cached
            // diagrams are then invalidated so they redraw with the new forces.
            Globals.ShellForceDisp = uDispSh;
            int count = MIBEZO.Analysis.ShellForceRecovery.ComputeAll(uDispSh);
            MIBEZO.GlAnalysisDiagram.InvalidateCaches();
            return count;
        }

        public static void DrawShellForces()
        {
            // Switches to the linear results display before selecting diagram 20, the same way
            // CalculateDeformedShape does before building displacements.
            EnterLinearResultsDisplay();
            Myglobals.DrawDiagram = 20;
            Myglobals.AnyDiagram = 0;
            Classes.ViewHosting.DocumentViewService.CommitDiagramStateToActiveSessions();
            Classes.ViewHosting.DocumentViewService.RedrawActiveViewsForDiagram();
        }
    }
}
