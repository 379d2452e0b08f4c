/*
 * Reads the linear results text file, stored one value per line beside the model file, into the
 * shared frame, joint, mesh, diaphragm, story and mesh-reaction arrays. It also writes the
 * pushover results file in the same line-per-value style. Neither file has field delimiters, so a
 * reader must consume lines in exactly the order the writer produced them. ResultsBuffersKind (0
 * linear, 1 pushover) and Myglobals.ItIsPushOverResaults record which data set the shared arrays
 * hold, and the Enter… methods switch between the two. FillPushOverWorkingBuffers copies one
 * pushover step out of those arrays into the two-dimensional display buffers.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.IO;
using ETABSv1;
using MIBEZO.Core.Model;
using Engine = MIBEZO.Core.Model.StructuralModelAnalysisBridge;
namespace MIBEZO
{
	internal partial class AnalysisModel
	{
		public static void LoadResaults()
		{
			Form mainForm = MainForm.TryGetMainForm();
			string filename = Myglobals.TheFileName;
			// The model path must contain a dot. With no dot, LastIndexOf returns -1 and Substring
			// throws. For "Plant.ddd" the extension is ".ddd" and the results path becomes
			// "PlantResults".
			int extensionStart = filename.LastIndexOf(".");
			string dottedExtension = filename.Substring(extensionStart, filename.Length - extensionStart);
			string resultsSuffix = "Results";
			string resultsFilePath = filename.Replace(dottedExtension, resultsSuffix);
			if (System.IO.File.Exists(resultsFilePath))
			{
				// Runs before anything is read, because the mesh block below compares its count
				// with JointMesh.Number and writes into JointMesh.InGlobal.
				EnsureWallMeshExistsStatic();
                // The push-back reader lets the optional tagged headers below be peeked at and
                // returned to the stream when they are absent.
                PushBackLineReader h = new PushBackLineReader(new StreamReader(resultsFilePath));
				// The first two lines hold the case count and the pattern count. Only the case
				// count sizes the arrays read here.
				Globals.CasesNumberAll = Convert.ToInt32(h.ReadLine());
				Globals.PatternsNumberAll = Convert.ToInt32(h.ReadLine());
				// The arrays must be allocated for the case count before any value is stored in
				// them.
				AllocateGlobalsResultArrays(Globals.CasesNumberAll);
				// Frames are 1-based. Each frame record has one station-count line, lastStation +
				// 1 ResultL lines, then cases × stations × 12 values. With lastStation = 4 and 3
				// cases, that is 1 + 5 + 180 = 186 lines.
				for (int i = 1; i <= Engine.GetFrameCount(); i++)
				{
					int lastStation = Convert.ToInt32(h.ReadLine());
					Engine.SetFrameAnalisesSecNumbers(i, lastStation);
					// Stations run from 0 to lastStation inclusive, so each frame holds lastStation + 1 values
					// per series.
					for (int j = 0; j <= lastStation; j++)
					{
						Engine.FrameResults.ResultL[i, j] = Convert.ToDouble(h.ReadLine());
					}
					for (int k = 0; k < Globals.CasesNumberAll; k++)
					{
						for (int l = 0; l <= lastStation; l++)
						{
							// These twelve reads per station define the record layout. Reordering
							// them shifts every value that follows in the file.
							Engine.FrameResults.ResultValue1[i, k, l] = Convert.ToDouble(h.ReadLine());
							Engine.FrameResults.ResultValue2[i, k, l] = Convert.ToDouble(h.ReadLine());
							Engine.FrameResults.ResultValue3[i, k, l] = Convert.ToDouble(h.ReadLine());
							Engine.FrameResults.ResultValue4[i, k, l] = Convert.ToDouble(h.ReadLine());
							Engine.FrameResults.ResultValue5[i, k, l] = Convert.ToDouble(h.ReadLine());
							Engine.FrameResults.ResultValue6[i, k, l] = Convert.ToDouble(h.ReadLine());
							Engine.FrameResults.ResultValue7[i, k, l] = Convert.ToDouble(h.ReadLine());
							Engine.FrameResults.ResultValue8[i, k, l] = Convert.ToDouble(h.ReadLine());
							Engine.FrameResults.ResultValue9[i, k, l] = Convert.ToDouble(h.ReadLine());
							Engine.FrameResults.ResultValue7L[i, k, l] = Convert.ToDouble(h.ReadLine());
							Engine.FrameResults.ResultValue8L[i, k, l] = Convert.ToDouble(h.ReadLine());
							Engine.FrameResults.ResultValue9L[i, k, l] = Convert.ToDouble(h.ReadLine());
						}
					}
				}
				// Joints are 0-based here. Each joint has 14 lines per case (two drifts, then six
				// displacement/reaction pairs) followed by three mass lines, so 3 cases give 45
				// lines per joint.
				for (int m = 0; m < Engine.GetJointCount(); m++)
				{
					for (int n = 0; n < Globals.CasesNumberAll; n++)
					{
						Globals.UDriftAllPattern[0, n, m] = Convert.ToDouble(h.ReadLine());
						Globals.UDriftAllPattern[1, n, m] = Convert.ToDouble(h.ReadLine());
						for (int dispComponent = 0; dispComponent < 6; dispComponent++)
						{
							Globals.UDispAllPattern[dispComponent, n, m] = Convert.ToDouble(h.ReadLine());
							Globals.PNodeReactions[dispComponent, n, m] = Convert.ToDouble(h.ReadLine());
						}
					}
					// SetMassNodeR takes a 1-based joint number, hence m + 1. The second argument
					// selects one of three mass components.
					Engine.SetMassNodeR(m + 1, 0, Convert.ToDouble(h.ReadLine()));
					Engine.SetMassNodeR(m + 1, 1, Convert.ToDouble(h.ReadLine()));
					Engine.SetMassNodeR(m + 1, 2, Convert.ToDouble(h.ReadLine()));
				}
				int meshJointCount;
				// The mesh count header is optional. If the line does not start with MeshBlockTag,
				// it is pushed back so it can be read as the first mesh joint index, and the
				// current JointMesh.Number is used as the count.
				string line = h.ReadLine();
				if (line != null && line.StartsWith(MeshBlockTag, StringComparison.Ordinal))
				meshJointCount = Convert.ToInt32(line.Substring(MeshBlockTag.Length).Trim());
                else { h.PushBack(line); meshJointCount = JointMesh.Number; }
                // When the file has more mesh joints than the model, storage is grown first. The
                // shell displacement array is replaced by a fresh one with at least CasesNumberAll
                // + 1 case slots and meshJointCount + 1 joint slots.
                if (meshJointCount > JointMesh.Number) {
                    MIBEZO.Core.Model.LegacyJointMeshAllocator.EnsureCapacity(meshJointCount, true);
                    Globals.UDispAllPattern_Shell = new double[6, Math.Max(Globals.UDispAllPattern_Shell.GetLength(1), Globals.CasesNumberAll + 1), meshJointCount + 1];
                }
                // Each mesh joint takes one global-index line plus cases × 6 displacement lines.
                // With 3 cases that is 19 lines per joint.
                for (int i2 = 0; i2 < meshJointCount; i2++)
				{
					int globalJointIndex = Convert.ToInt32(h.ReadLine());
					// InGlobal is 1-based and is only written for joints the current mesh has.
					// Extra joints still have their lines consumed.
					if (i2 + 1 <= JointMesh.Number)
					JointMesh.InGlobal[i2 + 1] = globalJointIndex;
					for (int n2 = 0; n2 < Globals.CasesNumberAll; n2++)
						for (int shellDispComponent = 0; shellDispComponent < 6; shellDispComponent++)
						{
							// The value is always read so the stream stays aligned, but it is
							// stored only when it falls inside the array bounds.
							double shellValue = Convert.ToDouble(h.ReadLine());
							if (i2 < Globals.UDispAllPattern_Shell.GetLength(2) && n2 < Globals.UDispAllPattern_Shell.GetLength(1))
								Globals.UDispAllPattern_Shell[shellDispComponent, n2, i2] = shellValue;
						}
				}

				int diaphragmCount;
				line = h.ReadLine();
				// Same optional-header pattern as the mesh block. A missing DiaphBlockTag line
				// falls back to the current diaphragm count.
				if (line != null && line.StartsWith(DiaphBlockTag, StringComparison.Ordinal))
					diaphragmCount = Convert.ToInt32(line.Substring(DiaphBlockTag.Length).Trim());
				else { h.PushBack(line); diaphragmCount = Diaphragms.Number; }
				// Diaphragms are 1-based, with twelve lines each in this fixed order.
				for (int i3 = 1; i3 <= diaphragmCount; i3++)
				{
					if (i3 <= Diaphragms.Number)
					{
						Diaphragms.Assigned[i3] = Convert.ToInt32(h.ReadLine());
						Diaphragms.Joint[i3] = Convert.ToInt32(h.ReadLine());
						Diaphragms.X[i3] = Convert.ToDouble(h.ReadLine());
						Diaphragms.Y[i3] = Convert.ToDouble(h.ReadLine());
						Diaphragms.Z[i3] = Convert.ToDouble(h.ReadLine());
						Diaphragms.DX[i3] = Convert.ToDouble(h.ReadLine());
						Diaphragms.DY[i3] = Convert.ToDouble(h.ReadLine());
						Diaphragms.RZ[i3] = Convert.ToDouble(h.ReadLine());
						Diaphragms.CrX[i3] = Convert.ToDouble(h.ReadLine());
						Diaphragms.CrY[i3] = Convert.ToDouble(h.ReadLine());
						Diaphragms.MassX[i3] = Convert.ToDouble(h.ReadLine());
						Diaphragms.MassY[i3] = Convert.ToDouble(h.ReadLine());
					}
					else
					{
						// Diaphragms beyond the model's count are skipped by reading and dropping
						// their twelve lines, which keeps the later blocks aligned.
						for (int discard = 0; discard < 12; discard++) h.ReadLine();
					}
				}
				// Stories run from 1 to GetStoryNumbers(). Each case has twelve lines: the six …T
				// series, then the six …B series.
				for (int j2 = 1; j2 <= Engine.GetStoryNumbers(); j2++)
				{
					for (int n3 = 0; n3 < Globals.CasesNumberAll; n3++)
					{
						Globals.PStoryForcesT[n3, j2] = Convert.ToDouble(h.ReadLine());
						Globals.VxStoryForcesT[n3, j2] = Convert.ToDouble(h.ReadLine());
						Globals.VyStoryForcesT[n3, j2] = Convert.ToDouble(h.ReadLine());
						Globals.TStoryForcesT[n3, j2] = Convert.ToDouble(h.ReadLine());
						Globals.MxStoryForcesT[n3, j2] = Convert.ToDouble(h.ReadLine());
						Globals.MyStoryForcesT[n3, j2] = Convert.ToDouble(h.ReadLine());
						Globals.PStoryForcesB[n3, j2] = Convert.ToDouble(h.ReadLine());
						Globals.VxStoryForcesB[n3, j2] = Convert.ToDouble(h.ReadLine());
						Globals.VyStoryForcesB[n3, j2] = Convert.ToDouble(h.ReadLine());
						Globals.TStoryForcesB[n3, j2] = Convert.ToDouble(h.ReadLine());
						Globals.MxStoryForcesB[n3, j2] = Convert.ToDouble(h.ReadLine());
						Globals.MyStoryForcesB[n3, j2] = Convert.ToDouble(h.ReadLine());
					}
				}
				// This loop starts at story 0 and includes GetStoryNumbers(), so it reads one more
				// story row than the force block. Each case takes 6 + 6 × 3 = 24 lines.
				for (int j3 = 0; j3 <= Engine.GetStoryNumbers(); j3++)
				{
					for (int n4 = 0; n4 < Globals.CasesNumberAll; n4++)
					{
						// The …N entries are parsed as integers, so these lines must hold
						// whole-number text or Convert.ToInt32 throws.
						Globals.StoryDriftN[n4, j3, 0] = Convert.ToInt32(h.ReadLine());
						Globals.StoryDrift[n4, j3, 0] = Convert.ToDouble(h.ReadLine());
						Globals.StoryDriftN[n4, j3, 1] = Convert.ToInt32(h.ReadLine());
						Globals.StoryDrift[n4, j3, 1] = Convert.ToDouble(h.ReadLine());
						Globals.StoryAvgDrift[n4, j3, 0] = Convert.ToDouble(h.ReadLine());
						Globals.StoryAvgDrift[n4, j3, 1] = Convert.ToDouble(h.ReadLine());
						for (int storyDispComponent = 0; storyDispComponent < 6; storyDispComponent++)
						{
							Globals.StoryMaxDisN[n4, j3, storyDispComponent] = Convert.ToInt32(h.ReadLine());
							Globals.StoryMaxDis[n4, j3, storyDispComponent] = Convert.ToDouble(h.ReadLine());
							Globals.StoryAvgDis[n4, j3, storyDispComponent] = Convert.ToDouble(h.ReadLine());
						}
					}
				}
				// Optional MESHREACT_V1 block (wall-joint base reactions) — after all legacy blocks
				ClearMeshReact();
				// Any exception inside this optional block clears the mesh reactions instead of
				// aborting the load. A failure in the earlier blocks still propagates to the
				// caller.
				try {
					string reactLine = h.ReadLine();
					if (reactLine != null && reactLine.StartsWith(MeshReactBlockTag, System.StringComparison.Ordinal))
						{
						// The header is the tag followed by the joint count and the case count,
						// separated by one space.
						string[] parts = reactLine.Substring(MeshReactBlockTag.Length).Trim().Split(' ');
						int rJoints = System.Convert.ToInt32(parts[0]);
						int rCases  = System.Convert.ToInt32(parts[1]);
						// The case dimension gets max(PreCheckMaxCases, rCases) slots. Slots past
						// rCases stay zero and their filled flag stays false.
						int rPreCheck = System.Math.Max(PreCheckMaxCases, rCases);
						var arJ = new int[rJoints];
						var arXYZ = new double[rJoints, 3];
						var arR = new double[6, rPreCheck, rJoints];
						var cf = new bool[rPreCheck];
						// All joint ids and coordinates come first, four lines per joint, before
						// any reaction values.
						for (int rj = 0; rj < rJoints; rj++)
						{
							arJ[rj] = System.Convert.ToInt32(h.ReadLine());
							arXYZ[rj, 0] = System.Convert.ToDouble(h.ReadLine());
							arXYZ[rj, 1] = System.Convert.ToDouble(h.ReadLine());
							arXYZ[rj, 2] = System.Convert.ToDouble(h.ReadLine());
						}
						for (int rc = 0; rc < rCases; rc++)
						{
							// Each case begins with a flag line. A value of 1 means 6 × rJoints
							// values follow (60 lines for 10 joints). Any other value means no
							// values follow for that case and its slots stay zero.
							cf[rc] = System.Convert.ToInt32(h.ReadLine()) == 1;
							if (!cf[rc]) continue;
							for (int rj = 0; rj < rJoints; rj++)
								for (int k = 0; k < 6; k++) arR[k, rc, rj] = System.Convert.ToDouble(h.ReadLine());
						}
						// The static fields are assigned only after the whole block parsed, so a
						// failure partway never leaves a partially filled set published.
						// MeshReactModelFile records which model the reactions belong to.
						MeshReactJoint      = arJ;
						MeshReactXYZ        = arXYZ;
						MeshReact           = arR;
						MeshReactCaseFilled = cf;
						MeshReactModelFile  = Myglobals.TheFileName;
					}
				} catch { ClearMeshReact(); }
				h.Close();
				// Legacy Results file is always linear/default.
				ResultsBuffersKind = 0;
				// The cable companion file is loaded from the same model path. A failure there
				// clears the cable results instead of failing the load.
				try { CableResults.LoadCompanion(filename); } catch { CableResults.Clear(); }
			}
			else
			{
				// When there is no results file, the analysis and design flags are reset and cable
				// results are cleared. The shared result arrays are left as they were.
				Myglobals.IfAnalysis = 0;
				Myglobals.IfDesign = 0;
				try { CableResults.Clear(); } catch { }
			}
		}

		/// <summary>
		/// Legacy ETABS PushOver results file path: Results → ResultsPushOver (same folder as .ddd).
		/// </summary>
		public static string GetPushOverResultsPath()
		{
			string fn = Myglobals.TheFileName ?? "";
			int lastDotIndex = fn.LastIndexOf(".");
			if (lastDotIndex < 0 || string.IsNullOrEmpty(fn)) return "";
			string modelExtension = fn.Substring(lastDotIndex, fn.Length - lastDotIndex);
			// For "Plant.ddd" this returns "PlantResultsPushOver".
			return fn.Replace(modelExtension, "ResultsPushOver");
		}

		/// <summary>
		/// Loads ResultsPushOver once when ResultsBuffersKind≠1, then switches display buffers.
		/// No AMS / ETABS re-run.
		/// </summary>
		public static bool EnterPushOverResultsDisplay()
		{
			// Fast path: the buffers already hold pushover data and their step dimension covers
			// PushOver.Steps, so only the display flag is set and nothing is reloaded.
			if (ResultsBuffersKind == 1
			    && PushOver.Steps > 0
			    && Globals.UDispAllPattern != null
			    && Globals.UDispAllPattern.GetLength(1) >= PushOver.Steps
			    && Engine.FrameResults.ResultValue1 != null
			    && Engine.FrameResults.ResultValue1.GetLength(1) >= PushOver.Steps)
			{
				Myglobals.ItIsPushOverResaults = 1;
				return true;
			}

			// Otherwise the file is loaded. On failure ResultsBuffersKind stays unchanged and
			// false is returned. On success, cached diagram buffers are invalidated so they
			// rebuild from the new data.
			bool ok = LoadResaultsPushOver();
			if (ok)
			{
				ResultsBuffersKind = 1;
				Myglobals.ItIsPushOverResaults = 1;
				try { Classes.ViewHosting.DocumentViewService.InvalidateDiagramWorkingBuffers(); } catch { }
			}
			return ok;
		}

		/// <summary>Switches back to the linear Results buffers, reloading them if needed.</summary>
		public static void EnterLinearResultsDisplay()
		{
			// A reload happens only when pushover data is loaded. Exceptions from the reload are
			// swallowed, and the kind is set back to 0 regardless.
			if (ResultsBuffersKind != 0)
			{
				try { LoadResaults(); } catch { }
				ResultsBuffersKind = 0;
				try { Classes.ViewHosting.DocumentViewService.InvalidateDiagramWorkingBuffers(); } catch { }
			}
			Myglobals.ItIsPushOverResaults = 0;
		}

		/// <summary>Alias kept for callers: ensures PushOver buffers are loaded.</summary>
		public static bool EnsurePushOverResultsLoaded()
		{
			return EnterPushOverResultsDisplay();
		}

		/// <summary>
		/// Σύγχρονο fill: συμπληρώνει <see cref="Globals.UDispAll"/> από <see cref="Globals.UDispAllPattern"/>
		/// και τα <c>ResultValue*D</c> / <c>ResultValue7D</c>... από τα full-step ResultValue*
		/// χωρίς καθυστερημένο scheduling κατά την αλλαγή view/pattern.
		/// </summary>
		public static bool FillPushOverWorkingBuffers(int diagram, int step)
		{
			// Switches to pushover data first if it is not already loaded. Returns false when that
			// load fails.
			if (ResultsBuffersKind != 1 && !EnterPushOverResultsDisplay())
				return false;
			int pushOverSteps = PushOver.Steps;
			if (pushOverSteps < 1)
				return false;
			// The step is clamped into range. With 10 steps, a step of 15 becomes 9 and a step of
			// -2 becomes 0.
			if (step < 0) step = 0;
			if (step >= pushOverSteps) step = pushOverSteps - 1;
			int frameCount = Engine.GetFrameCount();
			int jointCount = Engine.GetJointCount();
			// Diagram 3 fills the 7/8/9 series, joint and shell displacements and hinge state.
			// Every other diagram value fills series 1 to 6.
			if (diagram == 3)
			{
				Myglobals.SelectedLoadPatternDPush = step;
				// The display buffers are reallocated before the bounds check below, so a false
				// return leaves them zeroed. Their width comes from Frame.AnalisesSecNumbers,
				// while the copy loop uses each frame's own station count.
				Engine.FrameResults.ResultValue7D = new double[frameCount + 1, Frame.AnalisesSecNumbers + 1];
				Engine.FrameResults.ResultValue8D = new double[frameCount + 1, Frame.AnalisesSecNumbers + 1];
				Engine.FrameResults.ResultValue9D = new double[frameCount + 1, Frame.AnalisesSecNumbers + 1];
				Globals.UDispAll = new double[6, jointCount];
				if (Globals.UDispAllPattern == null || step >= Globals.UDispAllPattern.GetLength(1) ||
				    Engine.FrameResults.ResultValue7 == null || step >= Engine.FrameResults.ResultValue7.GetLength(1))
					return false;
				for (int ff = 1; ff <= frameCount; ff++)
				{
					for (int sec = 0; sec <= Engine.GetFrameAnalisesSecNumbers(ff); sec++)
					{
						// In pushover data the middle index holds the step, so this takes one
						// step's slice for every frame and station.
						Engine.FrameResults.ResultValue7D[ff, sec] = Engine.FrameResults.ResultValue7[ff, step, sec];
						Engine.FrameResults.ResultValue8D[ff, sec] = Engine.FrameResults.ResultValue8[ff, step, sec];
						Engine.FrameResults.ResultValue9D[ff, sec] = Engine.FrameResults.ResultValue9[ff, step, sec];
					}
				}
				for (int jo = 0; jo < jointCount; jo++)
				{
					for (int k = 0; k < 6; k++)
						Globals.UDispAll[k, jo] = Globals.UDispAllPattern[k, step, jo];
				}
				{
					// The shell buffer always gets at least one column, even when the mesh has no
					// joints.
					int nJ = Math.Max(0, JointMesh.Number);
					Globals.UDispAll_Shell = new double[6, Math.Max(1, nJ)];
				}
				if (Globals.UDispAllPattern_Shell != null && step < Globals.UDispAllPattern_Shell.GetLength(1))
				{
					// Only columns present in both the mesh and the stored shell array are copied.
					int jEB = Math.Min(JointMesh.Number, Globals.UDispAllPattern_Shell.GetLength(2));
					for (int se = 0; se < jEB; se++)
						for (int k = 0; k < 6; k++)
							Globals.UDispAll_Shell[k, se] = Globals.UDispAllPattern_Shell[k, step, se];
				}
				// These hinge updates run after the displacement buffers are filled, using the
				// same clamped step.
				ApplyPushHingeLevelsForStep(step);
				ApplyPushHingeStationUForStep(step);
				EnsurePushHingeHoverStations();
			}
			else
			{
				Myglobals.SelectedLoadPatternPush = step;
				Engine.FrameResults.ResultValue1D = new double[frameCount + 1, Frame.AnalisesSecNumbers + 1];
				Engine.FrameResults.ResultValue2D = new double[frameCount + 1, Frame.AnalisesSecNumbers + 1];
				Engine.FrameResults.ResultValue3D = new double[frameCount + 1, Frame.AnalisesSecNumbers + 1];
				Engine.FrameResults.ResultValue4D = new double[frameCount + 1, Frame.AnalisesSecNumbers + 1];
				Engine.FrameResults.ResultValue5D = new double[frameCount + 1, Frame.AnalisesSecNumbers + 1];
				Engine.FrameResults.ResultValue6D = new double[frameCount + 1, Frame.AnalisesSecNumbers + 1];
				if (Engine.FrameResults.ResultValue1 == null || step >= Engine.FrameResults.ResultValue1.GetLength(1))
					return false;
				for (int ff = 1; ff <= frameCount; ff++)
				{
					for (int sec = 0; sec <= Engine.GetFrameAnalisesSecNumbers(ff); sec++)
					{
						Engine.FrameResults.ResultValue1D[ff, sec] = Engine.FrameResults.ResultValue1[ff, step, sec];
						Engine.FrameResults.ResultValue2D[ff, sec] = Engine.FrameResults.ResultValue2[ff, step, sec];
						Engine.FrameResults.ResultValue3D[ff, sec] = Engine.FrameResults.ResultValue3[ff, step, sec];
						Engine.FrameResults.ResultValue4D[ff, sec] = Engine.FrameResults.ResultValue4[ff, step, sec];
						Engine.FrameResults.ResultValue5D[ff, sec] = Engine.FrameResults.ResultValue5[ff, step, sec];
						Engine.FrameResults.ResultValue6D[ff, sec] = Engine.FrameResults.ResultValue6[ff, step, sec];
					}
				}
			}
			// Set on both branches once a step has been copied.
			Myglobals.ItIsPushOverResaults = 1;
			return true;
		}

		/// <summary>
		/// Writes the pushover file as one value per line. Each frame stores its own step count
		/// after its stations. Joints store six displacement/reaction pairs per step, without drift
		/// or mass lines. Tagged sections follow, with the last two being optional.
		/// </summary>
		private void SaveResaultsPushOver()
		{
			string filename = Myglobals.TheFileName;
			int dotIndex = filename.LastIndexOf(".");
			string fileExtension = filename.Substring(dotIndex, filename.Length - dotIndex);
			string pushOverSuffix = "ResultsPushOver";
			string pushOverFilePath = filename.Replace(fileExtension, pushOverSuffix);
			StreamWriter streamWriter = new StreamWriter(pushOverFilePath);
			for (int i = 1; i <= Engine.GetFrameCount(); i++)
			{
				streamWriter.WriteLine(Engine.GetFrameAnalisesSecNumbers(i));
				for (int j = 0; j <= Engine.GetFrameAnalisesSecNumbers(i); j++)
				{
					streamWriter.WriteLine(Engine.FrameResults.ResultL[i, j]);
				}
				// The step count is repeated inside every frame record, ahead of that frame's step
				// values.
				streamWriter.WriteLine(PushOver.Steps);
				for (int k = 0; k < PushOver.Steps; k++)
				{
					for (int l = 0; l <= Engine.GetFrameAnalisesSecNumbers(i); l++)
					{
						streamWriter.WriteLine(Engine.FrameResults.ResultValue1[i, k, l]);
						streamWriter.WriteLine(Engine.FrameResults.ResultValue2[i, k, l]);
						streamWriter.WriteLine(Engine.FrameResults.ResultValue3[i, k, l]);
						streamWriter.WriteLine(Engine.FrameResults.ResultValue4[i, k, l]);
						streamWriter.WriteLine(Engine.FrameResults.ResultValue5[i, k, l]);
						streamWriter.WriteLine(Engine.FrameResults.ResultValue6[i, k, l]);
						streamWriter.WriteLine(Engine.FrameResults.ResultValue7[i, k, l]);
						streamWriter.WriteLine(Engine.FrameResults.ResultValue8[i, k, l]);
						streamWriter.WriteLine(Engine.FrameResults.ResultValue9[i, k, l]);
						streamWriter.WriteLine(Engine.FrameResults.ResultValue7L[i, k, l]);
						streamWriter.WriteLine(Engine.FrameResults.ResultValue8L[i, k, l]);
						streamWriter.WriteLine(Engine.FrameResults.ResultValue9L[i, k, l]);
					}
				}
			}
			for (int m = 0; m < Engine.GetJointCount(); m++)
			{
				for (int n = 0; n < PushOver.Steps; n++)
				{
					for (int pushDispComponent = 0; pushDispComponent < 6; pushDispComponent++)
					{
						streamWriter.WriteLine(Globals.UDispAllPattern[pushDispComponent, n, m]);
						streamWriter.WriteLine(Globals.PNodeReactions[pushDispComponent, n, m]);
					}
				}
			}
			// Two lines per step: the force value, then the displacement value.
			for (int forceStep = 0; forceStep < PushOver.Steps; forceStep++)
			{
                streamWriter.WriteLine(Globals.ForcePush[forceStep]);
				streamWriter.WriteLine(Globals.DispalcementPush[forceStep]);
			}
			// The tag line lets a reader find the start of the load-factor section.
			streamWriter.WriteLine("LFPUSH");
			for (int loadFactorStep = 0; loadFactorStep < PushOver.Steps; loadFactorStep++)
			{
				// A missing or short load-factor array is padded with 0.0, so exactly
				// PushOver.Steps lines are always written.
				double lf = (Globals.LoadFactorPush != null && loadFactorStep < Globals.LoadFactorPush.Length) ? Globals.LoadFactorPush[loadFactorStep] : 0.0;
				streamWriter.WriteLine(lf);
			}
			streamWriter.WriteLine("ASPERF");
			streamWriter.WriteLine(Globals.PushHingeCountIO);
			streamWriter.WriteLine(Globals.PushHingeCountLS);
			streamWriter.WriteLine(Globals.PushHingeCountCP);
			streamWriter.WriteLine(Globals.PushHingeCountCollapse);
			int nh = Globals.PushHingeLevelI != null ? Globals.PushHingeLevelI.Length : 0;
			streamWriter.WriteLine(nh);
			for (int q = 0; q < nh; q++)
			{
				streamWriter.WriteLine(Globals.PushHingeLevelI[q]);
				int lj = (Globals.PushHingeLevelJ != null && q < Globals.PushHingeLevelJ.Length) ? Globals.PushHingeLevelJ[q] : 0;
				streamWriter.WriteLine(lj);
			}
			streamWriter.WriteLine(Globals.PushPerfOk ? 1 : 0);
			streamWriter.WriteLine(Globals.PushPerfDispMm);
			streamWriter.WriteLine(Globals.PushPerfForce);
			streamWriter.WriteLine(Globals.PushTargetDispMm);
			streamWriter.WriteLine(Globals.PushFundamentalTe);
			streamWriter.WriteLine(Globals.PushPerfSummary ?? "");
			// Per-step hinge levels block (optional for back-compat).
			if (Globals.PushHingeLevelIByStep != null && Globals.PushHingeLevelJByStep != null && PushOver.Steps > 0)
			{
				int nf = System.Math.Min(Globals.PushHingeLevelIByStep.GetLength(0),
				                         Globals.PushHingeLevelJByStep.GetLength(0));
				int totalSteps = System.Math.Min(PushOver.Steps,
				                                 System.Math.Min(Globals.PushHingeLevelIByStep.GetLength(1),
				                                                 Globals.PushHingeLevelJByStep.GetLength(1)));
				streamWriter.WriteLine("ASHSTEP");
				streamWriter.WriteLine(nf);
				streamWriter.WriteLine(totalSteps);
				for (int st = 0; st < totalSteps; st++)
				{
					for (int f = 0; f < nf; f++)
					{
						streamWriter.WriteLine(Globals.PushHingeLevelIByStep[f, st]);
						streamWriter.WriteLine(Globals.PushHingeLevelJByStep[f, st]);
					}
				}
			}
			// Per-station per-step displacement block for hinge hover.
			if (Globals.PushHingeStationCount > 0 && Globals.PushHingeStationStoreFrame != null
			    && Globals.PushHingeStationRelS != null && Globals.PushHingeStationUByStep != null
			    && PushOver.Steps > 0)
			{
				int nS = Globals.PushHingeStationCount;
				// The station and step counts are clamped to the UByStep array, and the clamped
				// values are written as the section header.
				int nodeSteps = System.Math.Min(PushOver.Steps, Globals.PushHingeStationUByStep.GetLength(1));
				nS = System.Math.Min(nS, Globals.PushHingeStationUByStep.GetLength(0));
				streamWriter.WriteLine("ASHDU");
				streamWriter.WriteLine(nS);
				streamWriter.WriteLine(nodeSteps);
				// Static per-station layout
				for (int k = 0; k < nS; k++)
				{
					streamWriter.WriteLine(Globals.PushHingeStationStoreFrame[k]);
					streamWriter.WriteLine(Globals.PushHingeStationRelS[k]);
				}
				// Per-step per-station state (UV 6 + level 1)
				for (int st = 0; st < nodeSteps; st++)
				{
					for (int k = 0; k < nS; k++)
					{
						for (int dij = 0; dij < 6; dij++)
							streamWriter.WriteLine(Globals.PushHingeStationUByStep[k, st, dij]);
						// A missing or short level array writes 0. Each station therefore takes
						// seven lines per step: six displacements and one level.
						int lv = (Globals.PushHingeStationLevelByStep != null
						          && k < Globals.PushHingeStationLevelByStep.GetLength(0)
						          && st < Globals.PushHingeStationLevelByStep.GetLength(1))
						         ? Globals.PushHingeStationLevelByStep[k, st] : 0;
						streamWriter.WriteLine(lv);
					}
				}
			}
			// Closing the writer flushes the buffered lines to disk.
			streamWriter.Close();
		}

    }
}
