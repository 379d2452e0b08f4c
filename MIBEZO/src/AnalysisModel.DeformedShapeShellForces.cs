/*
 * Turns stored per-pattern analysis results into the displacement arrays used to draw a deformed
 * shape and to recover shell forces. CalculateDeformedShape picks one result slot for a load
 * pattern, modal mode, response case or seismic step, or sums the terms of a load combination. It
 * writes Globals.UDispAll, Globals.UDispAll_Shell and the frame station arrays
 * ResultValue7D/8D/9D. GETDeformationScale then reads those same arrays to pick a drawing scale,
 * and the Draw methods only set Myglobals diagram codes and ask the open views to redraw.
 * CalculateShellForces runs the deformed-shape path with the shell selection, keeps the shell
 * result and puts the shared display state back afterwards.
 */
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
        /// <summary>
        /// Fills the display arrays for the selection held in Myglobals: SelectedLoadPatternD,
        /// SelectedLoadCompinationD, and PatternOrCompinationD, where 1 means pattern and 2 means
        /// combination. textBox2 is the mode or step number, clamped below at 1. maxmin controls
        /// how response-case terms enter a combination: 2 negates them, and 0 keeps whichever sign
        /// gives the larger magnitude.
        /// </summary>
        public static void CalculateDeformedShape(int textBox2, int maxmin)
        {
            Form mainForm = MainForm.TryGetMainForm();
            int resultSlot = 0;
            EnterLinearResultsDisplay();
            Myglobals.AfterAnalyzeD = 1;
            // Fresh zero-filled arrays are made on every call; the combination branch adds into
            // the shell and frame arrays, so it depends on this zero start.
            Globals.UDispAll = new double[6, StructuralModelAnalysisBridge.GetJointCount()];
            Globals.UDispAll_Shell = new double[6, JointMesh.Number];
            // Frame rows are indexed from 1 (row 0 stays unused) and columns hold stations
            // 0..AnalisesSecNumbers inclusive, hence the +1 on both sizes.
            StructuralModelAnalysisBridge.FrameResults.ResultValue7D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue8D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1, Frame.AnalisesSecNumbers + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue9D = new double[StructuralModelAnalysisBridge.GetFrameCount() + 1, Frame.AnalisesSecNumbers + 1];
            // The default slot is the selected pattern index itself; the branches below replace it
            // for modal, response and static cases.
            resultSlot = Myglobals.SelectedLoadPatternD;
            // ItIsModalResaults records that modal results are currently loaded; switching to a
            // combination reloads the non-modal results and clears the flag.
            if ((Myglobals.ItIsModalResaults == 1) & (Myglobals.PatternOrCompinationD == 2))
            {
                LoadResaults();
                Myglobals.ItIsModalResaults = 0;
            }
            else if (((LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).Type == 0) | (LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).Type == 2)) & ((Myglobals.ItIsModalResaults == 1) & (Myglobals.PatternOrCompinationD == 1)))
            {
                // Static (type 0) and response (type 2) cases in pattern mode also need the
                // non-modal results back.
                LoadResaults();
                Myglobals.ItIsModalResaults = 0;
            }
            else
            {
                // A modal case (type 1) loads the modal result set only when the flag is clear;
                // setting the flag keeps later calls from reloading it.
                if ((LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).Type == 1) & (Myglobals.ItIsModalResaults == 0) & (Myglobals.PatternOrCompinationD == 1))
                {
                    LoadResaultsModal();
                    Myglobals.ItIsModalResaults = 1;
                }
                // Modal slots are laid out case after case: the slot is the sum of the first
                // IsAnyModal entries of ModesN plus the mode number minus one. Example: IsAnyModal
                // 2, ModesN starting 6, 4, mode 3 gives 6 + 4 + 3 - 1 = 12.
                if (Myglobals.ItIsModalResaults == 1)
                {
                    int modalCaseNumber = LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).IsAnyModal;
                    int modeNumber = textBox2;
                    if (modeNumber < 1)
                    {
                        modeNumber = 1;
                    }
                    resultSlot = 0;
                    int num4 = modalCaseNumber - 1;
                    for (int i = 0; i <= num4; i++)
                    {
                        resultSlot += Modals.ModesN[i];
                    }
                    resultSlot = (resultSlot + modeNumber) - 1;
                }
            }
            // Response-case results sit after all PatternsNumberAll pattern slots; for example, 5
            // patterns and IsAnyResponse 1 give slot 6.
            if (LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).Type == 2)
            {
                int responseIndex = LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).IsAnyResponse;
                resultSlot = Globals.PatternsNumberAll + responseIndex;
            }
            // Type 0 cases are resolved through their named load pattern, and this result
            // overrides any slot chosen above.
            if (LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).Type == 0)
            {
                int patternNumber = 1;
                int nonSeismicCount = 0;
                int patternCount = Loads.Number;
                for (int i = 1; i <= patternCount; i++)
                {
                    // If no pattern name matches, patternNumber stays 1; if several match, the
                    // last one wins.
                    if (LoadsStoreAccess.EnsureLoadCase(1 + Myglobals.SelectedLoadPatternD).AnyLoadPattern == LoadsStoreAccess.EnsureLoadPattern(i).Name)
                    {
                        patternNumber = i;
                    }
                    // This is counted over every pattern, not only the earlier ones, because
                    // seismic slots start after all non-seismic ones.
                    if (LoadsStoreAccess.EnsureLoadPattern(i).Type != "Seismic")
                    {
                        nonSeismicCount++;
                    }
                }
                int stepNumber = textBox2;
                if (stepNumber < 1)
                {
                    stepNumber = 1;
                }
                int stepCount = SeismicStepCount(patternNumber);
                if (stepNumber > stepCount)
                {
                    stepNumber = stepCount;
                }
                int earlierSlotCount = 0;
                if (LoadsStoreAccess.EnsureLoadPattern(patternNumber).Type != "Seismic")
                {
                    int Caseindex = 1;
                    int num12 = patternNumber - 1;
                    for (int i = Caseindex; i <= num12; i++)
                    {
                        if (LoadsStoreAccess.EnsureLoadPattern(i).Type != "Seismic")
                        {
                            earlierSlotCount++;
                        }
                    }
                }
                // Example: patterns Dead, Quake (seismic, 3 steps per SeismicStepCount), Live,
                // Quake2 (seismic) give nonSeismicCount 2. Quake2 therefore starts at 2 + 3 = 5,
                // so its step 2 maps to slot 6, while Live with step 1 maps to slot 1.
                if (LoadsStoreAccess.EnsureLoadPattern(patternNumber).Type == "Seismic")
                {
                    earlierSlotCount = nonSeismicCount;
                    int num12 = patternNumber - 1;
                    for (int i = 1; i <= num12; i++)
                    {
                        if (LoadsStoreAccess.EnsureLoadPattern(i).Type == "Seismic")
                        {
                            earlierSlotCount += SeismicStepCount(i);
                        }
                    }
                }
                // Non-seismic patterns occupy one slot each, counted over earlier non-seismic
                // patterns. Seismic patterns come after all nonSeismicCount non-seismic patterns, plus the
                // step counts of earlier seismic patterns. The step is clamped to
                // 1..SeismicStepCount.
                resultSlot = (earlierSlotCount + stepNumber) - 1;
            }
            // Pattern mode copies one slot of the per-pattern arrays into the two-dimensional
            // display arrays. Those arrays are laid out as [frame, slot, station] for frames and
            // [dof, slot, joint] for joints and shell joints.
            if (Myglobals.PatternOrCompinationD == 1)
            {
                int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
                for (int x = 1; x <= frameCount; x++)
                {
                    // Each frame's own station count is used, copying stations 0 through that
                    // count inclusive.
                    int sectionCount = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(x);
                    for (int i = 0; i <= sectionCount; i++)
                    {
                        StructuralModelAnalysisBridge.FrameResults.ResultValue7D[x, i] = StructuralModelAnalysisBridge.FrameResults.ResultValue7[x, resultSlot, i];
                        StructuralModelAnalysisBridge.FrameResults.ResultValue8D[x, i] = StructuralModelAnalysisBridge.FrameResults.ResultValue8[x, resultSlot, i];
                        StructuralModelAnalysisBridge.FrameResults.ResultValue9D[x, i] = StructuralModelAnalysisBridge.FrameResults.ResultValue9[x, resultSlot, i];
                    }
                }
                int jointCount = StructuralModelAnalysisBridge.GetJointCount();
                for (int i = 0; i < jointCount; i++)
                {
                    for (int y = 0; y < 6; y++)
                    {
                        Globals.UDispAll[y, i] = Globals.UDispAllPattern[y, resultSlot, i];
                    }
                }
                int shellJointCount = JointMesh.Number;
                for (int i = 0; i < shellJointCount; i++)
                {
                    for (int y = 0; y < 6; y++)
                    {
                        Globals.UDispAll_Shell[y, i] = Globals.UDispAllPattern_Shell[y, resultSlot, i];
                    }
                }
            }
            else
            {
                // Combination mode builds a list of terms (result slot, load case, scale factor)
                // and sums them; terms occupy indexes 1..termCount of these 40-element arrays.
                int termCount = 0;
                int[] Indx = new int[40];
                int[] Indx_ = new int[40];
                double[] Coef = new double[40];
                double value = 0;
                double altValue = 0;
                double altX = 0;
                double altY = 0;
                double altZ = 0;
                double combinedX = 0;
                double combinedY = 0;
                double combinedZ = 0;
                int comboRowCount = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationD + 1).NumberRow;
                int num19;
                int num20;
                
                for (int comboRow = 1; comboRow <= comboRowCount; comboRow++)
                {
                    // num19 counts modal cases up to and including case i, so i - num19 is the
                    // case's 1-based position among non-modal cases, which is how their result
                    // slots are numbered. Example: cases static, modal, static and a row naming
                    // case 3 give Indx 2, i.e. slot 1.
                    num19 = 0;
                    num20 = LoadsCase.Number;
                    for (int i = 1; i <= num20; i++)
                    {
                        if (LoadsStoreAccess.EnsureLoadCase(i).Type == 1)
                        {
                            num19++;
                        }
                        // Each combination row adds one term per case whose name matches it, so
                        // duplicate case names add duplicate terms.
                        if (LoadsStoreAccess.EnsureLoadCase(i).Name == LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationD + 1).LoadName[comboRow])
                        {
                            termCount++;
                            Indx[termCount] = i - num19;
                            Indx_[termCount] = i;
                            Coef[termCount] = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationD + 1).ScaleFactor[comboRow];
                            // With maxmin 2, response terms are entered with the opposite sign.
                            if ((LoadsStoreAccess.EnsureLoadCase(i).Type == 2) & (maxmin == 2))
                            {
                                Coef[termCount] *= -1;
                            }
                        }
                    }
                }

                // termCount is passed by ref together with the arrays, so everything below uses
                // the term list as it stands after this call.
                TcGuiRedirect(Myglobals.SelectedLoadCompinationD + 1, 1, maxmin, ref termCount, Indx, Indx_, Coef);

                // num19 is reused here as a flag: it becomes 1 once any response term is met with
                // maxmin 0 and is never reset, so it also selects the frame branch below.
                num19 = 0;
                num20 = StructuralModelAnalysisBridge.GetJointCount();
                for (int i = 0; i < num20; i++)
                {

                    for (int y = 0; y < 6; y++)
                    {
                        value = 0;
                        altValue = 0;
                        for (int x = 1; x <= termCount; x++)
                        {
                            // Indx values are 1-based slot positions, while the pattern arrays are
                            // 0-based.
                            int jointTermSlot = Indx[x] - 1;
                            value += Coef[x] * Globals.UDispAllPattern[y, jointTermSlot, i];

                            // altValue is the same sum with the response terms subtracted, giving
                            // the other sign of the response.
                            if ((LoadsStoreAccess.EnsureLoadCase(Indx_[x]).Type == 2) & (maxmin == 0))
                            {
                                altValue -= Coef[x] * Globals.UDispAllPattern[y, jointTermSlot, i];
                                num19 = 1;
                            }
                            else
                            {
                                altValue += Coef[x] * Globals.UDispAllPattern[y, jointTermSlot, i];
                            }
                        }
                        // Whichever total has the larger magnitude is kept. Example: dead 1.2 *
                        // -0.01 = -0.012 and response 1.0 * 0.02 give value 0.008 and altValue
                        // -0.032, so -0.032 is stored.
                        if (Math.Abs(altValue) > Math.Abs(value) & num19 == 1)
                        {
                            value = altValue;
                        }
                        Globals.UDispAll[y, i] = value;

                    }
                }
                // When the response sign choice was used, frame stations are not summed from their
                // own results. Instead they are interpolated linearly between the already combined
                // translations (rows 0-2) of the frame's two end joints.
                if (num19 == 1)
                {
                    int num22 = StructuralModelAnalysisBridge.GetFrameCount();
                    for (int x = 1; x <= num22; x++)
                    {
                        int firstJoint = StructuralModelAnalysisBridge.GetFrameFirstJoint(x);
                        int secondJoint = StructuralModelAnalysisBridge.GetFrameSecondJoint(x);
                        double REstm = StructuralModelAnalysisBridge.GetFrameLength(x);
                        // Station spacing is the length divided by the number of sections, so
                        // station i lies at i * spacing along the frame.
                        double stationSpacing = REstm / StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(x);
                        double startUx = Globals.UDispAll[0, firstJoint - 1];
                        double startUy = Globals.UDispAll[1, firstJoint - 1];
                        double startUz = Globals.UDispAll[2, firstJoint - 1];
                        double endUx = Globals.UDispAll[0, secondJoint - 1];
                        double endUy = Globals.UDispAll[1, secondJoint - 1];
                        double endUz = Globals.UDispAll[2, secondJoint - 1];
                        double slopeUx = (endUx - startUx) / REstm;
                        double slopeUy = (endUy - startUy) / REstm;
                        double slopeUz = (endUz - startUz) / REstm;
                        int num35 = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(x);
                        
                        for (int i = 0; i <= num35; i++)
                        {
                            // Example: length 6, 4 sections, start UX 0 and end UX 0.012 give
                            // spacing 1.5 and slope 0.002, so station 2 gets 0.006 and station 4
                            // the end value 0.012.
                            StructuralModelAnalysisBridge.FrameResults.ResultValue7D[x, i] = startUx + slopeUx * i * stationSpacing;
                            StructuralModelAnalysisBridge.FrameResults.ResultValue8D[x, i] = startUy + slopeUy * i * stationSpacing;
                            StructuralModelAnalysisBridge.FrameResults.ResultValue9D[x, i] = startUz + slopeUz * i * stationSpacing;
                        }
                    }
                }
                else
                {
                    // Otherwise each station adds Coef times the stored result of every term into
                    // the zeroed display arrays.
                    int num22 = StructuralModelAnalysisBridge.GetFrameCount();
                    for (int x = 1; x <= num22; x++)
                    {
                        int num35 = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(x);
                        for (int i = 0; i <= num35; i++)
                        {
                           
                            int frameTerm = 1;
                            while (frameTerm <= termCount)
                            {
                                int frameTermSlot = Indx[frameTerm] - 1;
                                combinedX = StructuralModelAnalysisBridge.FrameResults.ResultValue7D[x, i] + (Coef[frameTerm] * StructuralModelAnalysisBridge.FrameResults.ResultValue7[x, frameTermSlot, i]);
                                combinedY = StructuralModelAnalysisBridge.FrameResults.ResultValue8D[x, i] + (Coef[frameTerm] * StructuralModelAnalysisBridge.FrameResults.ResultValue8[x, frameTermSlot, i]);
                                combinedZ = StructuralModelAnalysisBridge.FrameResults.ResultValue9D[x, i] + (Coef[frameTerm] * StructuralModelAnalysisBridge.FrameResults.ResultValue9[x, frameTermSlot, i]);
                                // For response terms with maxmin 0, the sign choice is made term
                                // by term against the running sum and separately for each
                                // component, unlike the joint loop, which compares whole totals.
                                if ((LoadsStoreAccess.EnsureLoadCase(Indx_[frameTerm]).Type == 2) & (maxmin == 0))
                                {
                                    altX = StructuralModelAnalysisBridge.FrameResults.ResultValue7D[x, i] - (Coef[frameTerm] * StructuralModelAnalysisBridge.FrameResults.ResultValue7[x, frameTermSlot, i]);
                                    altY = StructuralModelAnalysisBridge.FrameResults.ResultValue8D[x, i] - (Coef[frameTerm] * StructuralModelAnalysisBridge.FrameResults.ResultValue8[x, frameTermSlot, i]);
                                    altZ = StructuralModelAnalysisBridge.FrameResults.ResultValue9D[x, i] - (Coef[frameTerm] * StructuralModelAnalysisBridge.FrameResults.ResultValue9[x, frameTermSlot, i]);
                                    if (Math.Abs(altX) > Math.Abs(combinedX))
                                    {
                                        combinedX = altX;
                                    }
                                    if (Math.Abs(altY) > Math.Abs(combinedY))
                                    {
                                        combinedY = altY;
                                    }
                                    if (Math.Abs(altZ) > Math.Abs(combinedZ))
                                    {
                                        combinedZ = altZ;
                                    }
                                }
                               

                                StructuralModelAnalysisBridge.FrameResults.ResultValue7D[x, i] = combinedX;
                                StructuralModelAnalysisBridge.FrameResults.ResultValue8D[x, i] = combinedY;
                                StructuralModelAnalysisBridge.FrameResults.ResultValue9D[x, i] = combinedZ;
                                frameTerm++;
                            }
                        }
                        

                    }
                }
                
                // Shell joint displacements are summed the same way into the zeroed
                // UDispAll_Shell, with the per-term sign choice for response terms.
                num20 = JointMesh.Number;
                for (int i = 0; i < num20; i++)
                {
                    for (int y = 0; y < 6; y++)
                    {
                        int shellTerm = 1;
                        while (shellTerm <= termCount)
                        {
                            int shellTermSlot = Indx[shellTerm] - 1;
                            value = Globals.UDispAll_Shell[y, i] + (Coef[shellTerm] * Globals.UDispAllPattern_Shell[y, shellTermSlot, i]);
                            if ((LoadsStoreAccess.EnsureLoadCase(Indx_[shellTerm]).Type == 2) & (maxmin == 0))
                            {
                                altValue = Globals.UDispAll_Shell[y, i] - (Coef[shellTerm] * Globals.UDispAllPattern_Shell[y, shellTermSlot, i]);
                                if (Math.Abs(altValue) > Math.Abs(value))
                                {
                                    value = altValue;
                                }
                            }
                            Globals.UDispAll_Shell[y, i] = value;
                            shellTerm++;
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// Finds the largest absolute value across the frame station displacements, all six rows of
        /// every joint displacement (so rotations count too) and the shell joint displacements. It
        /// then sets Myglobals.DeformationScale so that this largest value is drawn at about 1.5
        /// units. Each loop is bounded by both the model counts and the actual array sizes, and
        /// null arrays are skipped.
        /// </summary>
        public static void GETDeformationScale()
        {
            double maxAbs = 0;
            FrameAnalysisResultsCache fa = StructuralModelAnalysisBridge.FrameResults;
            if (fa != null && fa.ResultValue7D != null && fa.ResultValue8D != null && fa.ResultValue9D != null) {
                // Row 0 of the frame arrays is unused, so the last usable frame is rows - 1; v is
                // the last station column present in all three arrays.
                int nf0 = Math.Min(StructuralModelAnalysisBridge.GetFrameCount(), fa.ResultValue7D.GetLength(0) - 1);
                int v = Math.Min(fa.ResultValue7D.GetLength(1), fa.ResultValue8D.GetLength(1));
                    v = Math.Min(v, fa.ResultValue9D.GetLength(1)) - 1;
                for (int i = 1; i <= nf0; i++)
                {
                    int lastStation = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i);
                    if (lastStation > v) { lastStation = v; }
                    for (int j = 0; j <= lastStation; j++)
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
            // DeformedScaleReference keeps the raw maximum, or 0 when nothing nonzero was found.
            DeformedScaleReference = maxAbs > 0 ? maxAbs : 0;
            double targetOffset = 1.5;
            if (maxAbs <= 0)
            {
                // With no displacement at all, the scale falls back to 1.
                Myglobals.DeformationScale = 1;
            }
            else
            {
                // Math.Round uses round-half-to-even: maxAbs 0.02 gives 75, and 0.6 gives 1.5 /
                // 0.6 = 2.5, which rounds to 2. Anything from 3 up rounds to 0 and becomes 0.01.
                Myglobals.DeformationScale = Math.Round(targetOffset / maxAbs, 0);
                if (Myglobals.DeformationScale == 0)
                {
                    Myglobals.DeformationScale = 0.01;
                }
            }
        }

        /// <summary>
        /// Uniform scaling multiplies each component by scale, so 0.004 at scale 75 becomes a drawn
        /// offset of 0.3.
        /// </summary>
        public static void ScaleDeformedOffset(double ux, double uy, double uz, double scale, out double dx, out double dy, out double dz)
        {
            dx = ux * scale;
            dy = uy * scale;
            dz = uz * scale;
        }

        /// <summary>
        /// Computes nothing; it only sets diagram codes 3 and 7, pushes them to the active sessions
        /// and asks the views to redraw.
        /// </summary>
        public static void DrawDeformedShape()
        {
            Myglobals.DrawDiagram = 3;
            Myglobals.AnyDiagram = 7;
            Classes.ViewHosting.DocumentViewService.CommitDiagramStateToActiveSessions();
            Classes.ViewHosting.DocumentViewService.RedrawActiveViewsForDiagram();
        }


        /// <summary>
        /// Recovers shell forces for the shell-force selection (the *S fields in Myglobals) by
        /// running CalculateDeformedShape with stepOrMode as its step or mode and spec as its
        /// maxmin. Returns the count from ShellForceRecovery.ComputeAll, or 0 when there is no
        /// shell mesh, no per-pattern shell results, or the calculation throws.
        /// </summary>
        public static int CalculateShellForces(int stepOrMode, int spec)
        {
            // The wall mesh is built if needed before the mesh counts are checked.
            EnsureWallMeshExistsStatic();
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
                // The deformed-shape routine reads only the *D selection fields, so the *S shell
                // selection is copied into them for this call.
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
                // Any exception is swallowed; the null result makes the method return 0 after the
                // state is restored.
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
                Globals.UDispAll = savedUAll;
                Globals.UDispAll_Shell = savedUAllSh;
                StructuralModelAnalysisBridge.FrameResults.ResultValue7D = savedV7;
                StructuralModelAnalysisBridge.FrameResults.ResultValue8D = savedV8;
                StructuralModelAnalysisBridge.FrameResults.ResultValue9D = savedV9;
            }

            if (uDispSh == null) return 0;

            // The combined shell displacements are kept in Globals.ShellForceDisp and handed to
            // the force recovery, and diagram caches are invalidated after the recovery.
            Globals.ShellForceDisp = uDispSh;
            int count = MIBEZO.Analysis.ShellForceRecovery.ComputeAll(uDispSh);
            MIBEZO.GlAnalysisDiagram.InvalidateCaches();
            return count;
        }

        /// <summary>
        /// Switches to the linear results display and selects diagram code 20 with AnyDiagram 0
        /// before pushing the state to the sessions and redrawing.
        /// </summary>
        public static void DrawShellForces()
        {
            EnterLinearResultsDisplay();
            Myglobals.DrawDiagram = 20;
            Myglobals.AnyDiagram = 0;
            Classes.ViewHosting.DocumentViewService.CommitDiagramStateToActiveSessions();
            Classes.ViewHosting.DocumentViewService.RedrawActiveViewsForDiagram();
        }
    }
}
