/*
 * Builds nodal load vectors for seismic load patterns, and runs response spectrum analysis by
 * scaling stored per-mode unit results. AnalysisEarthQuakePattern walks each "Seismic" pattern and
 * fills PNode with story forces. These come either from user tables or are spread over joints by
 * weight, with diaphragm eccentricity moments added, and each vector goes to ArrangeSingleLoads
 * under a running load slot that continues after the non-seismic patterns.
 * ResponseSpectrumVariables counts response spectrum cases into responseNUM, which
 * ResponseSpectrumProcedure1 needs before it allocates the shared per-mode, per-direction and
 * combined result arrays. ResponseSpectrumProcedure1 then resolves each case's spectra and calls
 * ResponseSpectrumProcedure. That method interpolates spectral values per mode and, for each
 * excited direction, has Response_Modal_Displacements scale the unit modal results before modal
 * and directional combination.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Load slot numbers in j start after the non-seismic ones. A user-table pattern takes one
        /// slot and each flagged direction of any other seismic pattern takes one more, in pattern
        /// order and then direction order. Stiffness factoring is switched per pattern and put back
        /// at the end.
        /// </summary>
        private void AnalysisEarthQuakePattern()
        {
            // Remembered so the stiffness factoring can be restored after the per-pattern P-delta
            // switches below; it is also handed to SeismicPatternUsesPDelta for each pattern.
            bool wasP = PDeltaKgAssembled;
            int i = 0;
            int j = 0;
            // Counts patterns of the five listed non-seismic types into i; the slot counter j is
            // taken from EslNonSeismicCount instead.
            for (int a = 1; a <= Loads.Number; a++)
            {
                if (LoadsStoreAccess.EnsureLoadPattern(a).Type == "Dead" || LoadsStoreAccess.EnsureLoadPattern(a).Type == "Live"
                    || LoadsStoreAccess.EnsureLoadPattern(a).Type == "Reducible Live" || LoadsStoreAccess.EnsureLoadPattern(a).Type == "Wind" || LoadsStoreAccess.EnsureLoadPattern(a).Type == "Settlement") i++;
            }
            // Seismic slots are numbered after this count, so with three non-seismic slots the
            // first seismic load lands in slot 4.
            j = EslNonSeismicCount();
            EslDiagDiaph();
            for (int n = 1; n <= Loads.Number; n++)
            {
                if (LoadsStoreAccess.EnsureLoadPattern(n).Type == "Seismic")
                {
                    // The pattern is looked up by zero-based index n-1 here, while the loop itself
                    // runs from 1.
                    FactorStiffnessForPDelta(SeismicPatternUsesPDelta(n - 1, wasP));
                    // A fresh zeroed vector per pattern: row 0 is X force, row 1 Y force, row 5
                    // the moment about Z, and columns are zero-based joint indices. It is not
                    // cleared between directions below, so each direction overwrites only the
                    // entries it touches.
                    PNode = new double[6, JointNumber];
                    // ReqCode 4 takes story forces directly from the user tables instead of
                    // distributing them by weight.
                    if (LoadsStoreAccess.EnsureLoadPattern(n).Asce.ReqCode == 4)
                    {
                        for (int y = 1; y <= Diaphragms.Number; y++)
                        {
                            if (EslDiaphActive(y))
                            {
                                for (int w = 1; w <= StructuralModelAnalysisBridge.GetStoryNumbers(); w++)
                                {
                                    // Only stories whose table row names this diaphragm load its
                                    // joint; if several stories name the same diaphragm, the later
                                    // story's values overwrite the earlier ones at that joint.
                                    if (LoadsStoreAccess.EnsureLoadPattern(n).UserLoads.FSDiaph[w] == y)
                                    {
                                        // JointOrder is one-based, so subtracting 1 gives the
                                        // PNode column of the diaphragm's representative joint.
                                        int z = JointOrder[AnyJointDiaph[y]] - 1;
                                        double XM = LoadsStoreAccess.EnsureLoadPattern(n).DiaphECCX[y] * LoadsStoreAccess.EnsureLoadPattern(n).UserLoads.FSY[w] * TcProbeRatio;
                                        double YM = LoadsStoreAccess.EnsureLoadPattern(n).DiaphECCY[y] * LoadsStoreAccess.EnsureLoadPattern(n).UserLoads.FSX[w] * TcProbeRatio;
                                        PNode[0, z] = LoadsStoreAccess.EnsureLoadPattern(n).UserLoads.FSX[w] * TcProbeRatio;
                                        PNode[1, z] = LoadsStoreAccess.EnsureLoadPattern(n).UserLoads.FSY[w] * TcProbeRatio;
                                        // Torsion is X eccentricity times Y force, minus Y
                                        // eccentricity times X force, plus the user moment.
                                        // Example with TcProbeRatio 1: ECCX 2, FSY 10, ECCY 1, FSX
                                        // 5, FSMz 3 gives 20 − 5 + 3 = 18.
                                        PNode[5, z] = XM - YM + LoadsStoreAccess.EnsureLoadPattern(n).UserLoads.FSMz[w] * TcProbeRatio;
                                    }
                                }
                            }
                        }
                        // The whole user-table pattern uses one load slot, reported with direction
                        // -1 and arranged with index 1.
                        j++;
                        EslDiagApplied(n, -1, j);
                        ArrangeSingleLoads(j, LoadsStoreAccess.EnsureLoadPattern(n).Name, 1);
                    }
                    else
                    {
                        // Stories from BStory+1 up to TStory inclusive receive load; with BStory 0
                        // and TStory 3, stories 1, 2 and 3 are loaded.
                        int l1 = LoadsStoreAccess.EnsureLoadPattern(n).Asce.TStory;
                        int l2 = LoadsStoreAccess.EnsureLoadPattern(n).Asce.BStory;
                        for (int v = 0; v <= 5; v++)
                        {
                            // Directions 0 to 2 load X and 3 to 5 load Y. Within each trio, one
                            // direction has no eccentricity moment and the other two apply it with
                            // opposite signs. Each flagged direction gets its own load slot.
                            if (LoadsStoreAccess.EnsureLoadPattern(n).Asce.Dir[v] == 1)
                            {
                                j++;
                                for (int k = l2 + 1; k <= l1; k++)
                                {
                                    double GC = GravityF;
                                    double Y = StructuralModelAnalysisBridge.GetStoryLevel(k);
                                    double han = StoryWeight[k];
                                    // Stories with zero or negative weight get no load, which also
                                    // keeps the divisions by han below from dividing by zero.
                                    if (han > 0d)
                                    {
                                        double fxs = 0;
                                        double fys = 0;
                                        double mzs = 0;
                                        double fxe = 0;
                                        double fye = 0;
                                        double nHt = 0;
                                        for (int ii = 0; ii < JointNumber; ii++)
                                        {
                                            // Only massed joints not tied to a diaphragm, at
                                            // exactly the story elevation, take a share here;
                                            // diaphragm joints are handled in the next loop.
                                            if (NodeZ[ii] == Y && NodeMassindex[ii] == 1 && NodeDiaphindex[ii] == 0)
                                            {
                                                if (v == 0 || v == 1 || v == 2)
                                                {
                                                    nHt = NodeMass[ii, 0];
                                                    // The story force is split in proportion to joint
                                                    // mass times gravity over story weight. Example: FS
                                                    // 100, mass 2, GravityF 9.81, story weight 39.24
                                                    // gives 100·2·9.81/39.24 = 50, half the story force.
                                                    fxs = LoadsStoreAccess.EnsureLoadPattern(n).FS[v, k] * nHt * GC / han;
                                                    fys = 0;
                                                }
                                                if (v == 3 || v == 4 || v == 5)
                                                {
                                                    nHt = NodeMass[ii, 1];
                                                    fys = LoadsStoreAccess.EnsureLoadPattern(n).FS[v, k] * nHt * GC / han;
                                                    fxs = 0;
                                                }
                                                PNode[0, ii] = fxs;
                                                PNode[1, ii] = fys;
                                            }
                                        }

                                        // Each active diaphragm whose representative joint lies
                                        // within TcAbsFloorN of the story level takes its weight
                                        // share plus a torsional moment; unlike the joint loop
                                        // above, this test uses a tolerance.
                                        for (int aa = 1; aa <= Diaphragms.Number; aa++)
                                        {
                                            if (EslDiaphActive(aa))
                                            {
                                                int bb = JointOrder[AnyJointDiaph[aa]] - 1;
                                                if (Math.Abs(Y - NodeZ[bb]) <= TcAbsFloorN)
                                                {
                                                    if (v == 0 || v == 1 || v == 2)
                                                    {
                                                        nHt = NodeMass[bb, 0];
                                                        fxs = LoadsStoreAccess.EnsureLoadPattern(n).FS[v, k] * nHt * GC / han;
                                                        fys = 0;
                                                        // X eccentricity moment: zero for v 0, negated for v
                                                        // 1, kept as computed for v 2.
                                                        fxe = LoadsStoreAccess.EnsureLoadPattern(n).DiaphECCX[aa] * fxs;
                                                        fye = 0;
                                                        if (v == 0) fxe = 0;
                                                        if (v == 1) fxe = -fxe;
                                                    }
                                                    if (v == 3 || v == 4 || v == 5)
                                                    {
                                                        nHt = NodeMass[bb, 1];
                                                        fys = LoadsStoreAccess.EnsureLoadPattern(n).FS[v, k] * nHt * GC / han;
                                                        fxs = 0;
                                                        fxe = 0;
                                                        // Y eccentricity moment: zero for v 3, kept as
                                                        // computed for v 4, negated for v 5.
                                                        fye = LoadsStoreAccess.EnsureLoadPattern(n).DiaphECCY[aa] * fys;
                                                        if (v == 3) fye = 0;
                                                        if (v == 5) fye = -fye;
                                                    }
                                                    PNode[0, bb] = fxs;
                                                    PNode[1, bb] = fys;
                                                    // For any one direction only one of fxe and fye can
                                                    // be nonzero, so the sum is that single torsion
                                                    // term.
                                                    PNode[5, bb] = (fxe + fye);
                                                }
                                            }
                                        }
                                    }
                                }
                                EslDiagApplied(n, v, j);
                                // The direction is passed as v+1, so the six directions count 1 to
                                // 6 here while EslDiagApplied receives v itself.
                                ArrangeSingleLoads(j, LoadsStoreAccess.EnsureLoadPattern(n).Name, v + 1);
                            }
                        }
                    }
                }
            }
            // Restores the stiffness factoring that was in effect on entry.
            FactorStiffnessForPDelta(wasP);
        }

        /// <summary>
        /// Counts load cases of Type 2 into responseNUM. It must run before
        /// ResponseSpectrumProcedure1, which allocates the per-mode result arrays only when this
        /// count is positive.
        /// </summary>
        private void ResponseSpectrumVariables()
        {
            int R = 0;
            for (int k = 1; k <= LoadsCase.Number; k++) if (LoadsStoreAccess.EnsureLoadCase(k).Type == 2) R = R + 1;
            responseNUM = R;
        }
        private void ResponseSpectrumProcedure1()
        {
            // Result arrays are sized with the largest mode count over all modal cases. Later, ZT
            // is reset per case from that case's own modal case, which never exceeds this size.
            int ZT = Modals.ModesN[0];
            for (int m = 1; m < Modals.NumberAll; m++) if (Modals.ModesN[m] > ZT) ZT = Modals.ModesN[m];
            // Sized for one modal case, ten response cases per modal case and 200 modes.
            // Response_Modal_Displacements bounds-checks each write, so values outside these
            // limits are not recorded.
            Modals.SaX = new double[1, 10, 200];
            Modals.SaY = new double[1, 10, 200];
            Modals.SaZ = new double[1, 10, 200];
            Modals.AmpX = new double[1, 10, 200];
            Modals.AmpY = new double[1, 10, 200];
            Modals.AmpZ = new double[1, 10, 200];
            if (responseNUM > 0)
            {
                // Per-mode working arrays are indexed by joint or zero-based frame, then mode,
                // then component or section point. Frame arrays hold section points 0 through
                // AnalisesSecNumbers.
                JD = new double[StructuralModelAnalysisBridge.GetJointCount(), ZT, 6];
                JDD = new double[StructuralModelAnalysisBridge.GetJointCount(), ZT, 2];
                JR = new double[StructuralModelAnalysisBridge.GetJointCount(), ZT, 6];
                FD1 = new double[StructuralModelAnalysisBridge.GetFrameCount(), ZT, Frame.AnalisesSecNumbers + 1];
                FD2 = new double[StructuralModelAnalysisBridge.GetFrameCount(), ZT, Frame.AnalisesSecNumbers + 1];
                FD3 = new double[StructuralModelAnalysisBridge.GetFrameCount(), ZT, Frame.AnalisesSecNumbers + 1];
                FD4 = new double[StructuralModelAnalysisBridge.GetFrameCount(), ZT, Frame.AnalisesSecNumbers + 1];
                FD5 = new double[StructuralModelAnalysisBridge.GetFrameCount(), ZT, Frame.AnalisesSecNumbers + 1];
                FD6 = new double[StructuralModelAnalysisBridge.GetFrameCount(), ZT, Frame.AnalisesSecNumbers + 1];
                FD7 = new double[StructuralModelAnalysisBridge.GetFrameCount(), ZT, Frame.AnalisesSecNumbers + 1];
                FD8 = new double[StructuralModelAnalysisBridge.GetFrameCount(), ZT, Frame.AnalisesSecNumbers + 1];
                FD9 = new double[StructuralModelAnalysisBridge.GetFrameCount(), ZT, Frame.AnalisesSecNumbers + 1];
                FD7L = new double[StructuralModelAnalysisBridge.GetFrameCount(), ZT, Frame.AnalisesSecNumbers + 1];
                FD8L = new double[StructuralModelAnalysisBridge.GetFrameCount(), ZT, Frame.AnalisesSecNumbers + 1];
                FD9L = new double[StructuralModelAnalysisBridge.GetFrameCount(), ZT, Frame.AnalisesSecNumbers + 1];
                // The dir arrays keep one result per excitation direction, six in all, in place of
                // the mode index.
                JDdir = new double[StructuralModelAnalysisBridge.GetJointCount(), 6, 6];
                JDDdir = new double[StructuralModelAnalysisBridge.GetJointCount(), 6, 2];
                JRdir = new double[StructuralModelAnalysisBridge.GetJointCount(), 6, 6];
                FD1dir = new double[StructuralModelAnalysisBridge.GetFrameCount(), 6, Frame.AnalisesSecNumbers + 1];
                FD2dir = new double[StructuralModelAnalysisBridge.GetFrameCount(), 6, Frame.AnalisesSecNumbers + 1];
                FD3dir = new double[StructuralModelAnalysisBridge.GetFrameCount(), 6, Frame.AnalisesSecNumbers + 1];
                FD4dir = new double[StructuralModelAnalysisBridge.GetFrameCount(), 6, Frame.AnalisesSecNumbers + 1];
                FD5dir = new double[StructuralModelAnalysisBridge.GetFrameCount(), 6, Frame.AnalisesSecNumbers + 1];
                FD6dir = new double[StructuralModelAnalysisBridge.GetFrameCount(), 6, Frame.AnalisesSecNumbers + 1];
                FD7dir = new double[StructuralModelAnalysisBridge.GetFrameCount(), 6, Frame.AnalisesSecNumbers + 1];
                FD8dir = new double[StructuralModelAnalysisBridge.GetFrameCount(), 6, Frame.AnalisesSecNumbers + 1];
                FD9dir = new double[StructuralModelAnalysisBridge.GetFrameCount(), 6, Frame.AnalisesSecNumbers + 1];
                FD7Ldir = new double[StructuralModelAnalysisBridge.GetFrameCount(), 6, Frame.AnalisesSecNumbers + 1];
                FD8Ldir = new double[StructuralModelAnalysisBridge.GetFrameCount(), 6, Frame.AnalisesSecNumbers + 1];
                FD9Ldir = new double[StructuralModelAnalysisBridge.GetFrameCount(), 6, Frame.AnalisesSecNumbers + 1];
                // These arrays have neither a mode nor a direction index, only one value per joint
                // component, frame section point or story.
                JDa = new double[StructuralModelAnalysisBridge.GetJointCount(), 6];
                JDDa = new double[StructuralModelAnalysisBridge.GetJointCount(), 2];
                JRa = new double[StructuralModelAnalysisBridge.GetJointCount(), 6];
                FD1a = new double[StructuralModelAnalysisBridge.GetFrameCount(), Frame.AnalisesSecNumbers + 1];
                FD2a = new double[StructuralModelAnalysisBridge.GetFrameCount(), Frame.AnalisesSecNumbers + 1];
                FD3a = new double[StructuralModelAnalysisBridge.GetFrameCount(), Frame.AnalisesSecNumbers + 1];
                FD4a = new double[StructuralModelAnalysisBridge.GetFrameCount(), Frame.AnalisesSecNumbers + 1];
                FD5a = new double[StructuralModelAnalysisBridge.GetFrameCount(), Frame.AnalisesSecNumbers + 1];
                FD6a = new double[StructuralModelAnalysisBridge.GetFrameCount(), Frame.AnalisesSecNumbers + 1];
                FD7a = new double[StructuralModelAnalysisBridge.GetFrameCount(), Frame.AnalisesSecNumbers + 1];
                FD8a = new double[StructuralModelAnalysisBridge.GetFrameCount(), Frame.AnalisesSecNumbers + 1];
                FD9a = new double[StructuralModelAnalysisBridge.GetFrameCount(), Frame.AnalisesSecNumbers + 1];
                FD7La = new double[StructuralModelAnalysisBridge.GetFrameCount(), Frame.AnalisesSecNumbers + 1];
                FD8La = new double[StructuralModelAnalysisBridge.GetFrameCount(), Frame.AnalisesSecNumbers + 1];
                FD9La = new double[StructuralModelAnalysisBridge.GetFrameCount(), Frame.AnalisesSecNumbers + 1];
                // Story arrays are sized StoryNumbers+1 so stories can be indexed from 1; index 0
                // is not filled by the loops in this file.
                PTdir = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                PBdir = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                VxTdir = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                VxBdir = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                VyTdir = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                VyBdir = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                TTdir = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                TBdir = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                MxTdir = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                MxBdir = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                MyTdir = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                MyBdir = new double[StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                PStoryForcesT = new double[ZT, StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
                VxStoryForcesT = new double[ZT, StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
                VyStoryForcesT = new double[ZT, StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
                TStoryForcesT = new double[ZT, StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
                MxStoryForcesT = new double[ZT, StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
                MyStoryForcesT = new double[ZT, StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
                PStoryForcesB = new double[ZT, StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
                VxStoryForcesB = new double[ZT, StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
                VyStoryForcesB = new double[ZT, StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
                TStoryForcesB = new double[ZT, StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
                MxStoryForcesB = new double[ZT, StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
                MyStoryForcesB = new double[ZT, StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
            }
            // Counts, per modal case, how many response spectrum cases have used it so far.
            // ResponseSpectrumProcedure reads this as the current case's ordinal before
            // incrementing it.
            responcesInModalN = new int[Modals.NumberAll];
            // Response spectrum results take pattern numbers after all other patterns: the first
            // Type 2 case gets QH, the second QH+1, and so on, with no gaps for other case types.
            int QH = Globals.PatternsNumberAll;
            int ServerStorey = 0;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                int JZ = 0;
                int RB = 0;
                int SR = 0;
                int EL = 0;
                int BS = 0;
                int RV = 0;
                if (LoadsStoreAccess.EnsureLoadCase(i).Type == 2)
                {
                    // Labels are updated and DoEvents lets the form repaint between cases.
                    F.anallyselbl2.Text = ""; BumpAnalysisProgress();
                    F.anallyselbl1.Text = LoadsStoreAccess.EnsureLoadCase(i).Name + "  Response Spectrum Analysis"; Application.DoEvents();
                    int ModalNo = LoadsStoreAccess.EnsureLoadCase(i).ModalCase;
                    // ZT becomes this case's own mode count, which is the number of modes
                    // processed for it.
                    ZT = Modals.ModesN[ModalNo];
                    for (int j = 0; j < LoadsStoreAccess.EnsureLoadCase(i).DofNo; j++)
                    {
                        string acce = LoadsStoreAccess.EnsureLoadCase(i).Spectrum[j];
                        // Spectrum indices are 1-based, so a DOF with no matching spectrum name
                        // leaves its index at 0. If several spectra match, the last match wins.
                        for (int k = 1; k <= Spectrum.Number; k++)
                        {
                            if (Spectrum.Name[k] == acce)
                            {
                                if (LoadsStoreAccess.EnsureLoadCase(i).DOF[j] == "U1") JZ = k;
                                if (LoadsStoreAccess.EnsureLoadCase(i).DOF[j] == "U2") RB = k;
                                if (LoadsStoreAccess.EnsureLoadCase(i).DOF[j] == "U3") SR = k;
                                if (LoadsStoreAccess.EnsureLoadCase(i).DOF[j] == "R1") EL = k;
                                if (LoadsStoreAccess.EnsureLoadCase(i).DOF[j] == "R2") BS = k;
                                if (LoadsStoreAccess.EnsureLoadCase(i).DOF[j] == "R3") RV = k;
                            }
                        }
                    }
                    selectedLoadDPattern = QH + ServerStorey;
                    ResponseSpectrumProcedure(i, ServerStorey, ModalNo, ZT, JZ, RB, SR, EL, BS, RV);
                    ServerStorey++;
                } //end of response spectrum
            }//end of loadcase
        }
        /// <summary>
        /// Handles one response spectrum case. It finds the case's ordinal within its modal case,
        /// picks the modal combination rule, and reads per-DOF scale and angle. It then
        /// interpolates Sa for each mode and direction, scales and combines modes for each
        /// direction with a nonzero scale, and finally combines directions.
        /// </summary>
        private void ResponseSpectrumProcedure(int AnyLCase, int AnyResponse, int ModalNo, int ModeNo, int rx, int ry, int rz, int rxx, int ryy, int rzz)
        {
            // PB is 0 for the first case using this modal case, 1 for the second, and so on; it
            // becomes the second index of the Sa and Amp arrays.
            int PB = responcesInModalN[ModalNo];
            responcesInModalN[ModalNo]++;
            double TZ = 0;
            int CD = 6;
            double[] sax1 = new double[200];
            double[] say1 = new double[200];
            double[] saz1 = new double[200];
            double[] sarx1 = new double[200];
            double[] sary1 = new double[200];
            double[] sarz1 = new double[200];
            double xTone = 0, yTone = 0, zTone = 0, xxTone = 0, yyTone = 0, zzTone = 0;//response scale
            int ComCQC = 0;
            int DirCom = LoadsStoreAccess.EnsureLoadCase(AnyLCase).EqCombinationD;
            string Com = LoadsStoreAccess.EnsureLoadCase(AnyLCase).EqCombination;
            // Rule codes are CQC 0, SRSS 1, Absolute 2, GMC 3, NRC 10 Percent 4 and Double Sum 5;
            // an empty or unrecognised name falls back to SRSS.
            if (Com == "CQC") ComCQC = 0;
            else if (Com == "SRSS" || string.IsNullOrEmpty(Com)) ComCQC = 1;
            else if (Com == "Absolute") ComCQC = 2;
            else if (Com == "GMC") ComCQC = 3;
            else if (Com == "NRC 10 Percent") ComCQC = 4;
            else if (Com == "Double Sum") ComCQC = 5;
            else ComCQC = 1;
            // Called once, before any direction is processed.
            BeginRsCombination(AnyLCase, ModeNo, DirCom);
            int DD = 0;
            DD = LoadsStoreAccess.EnsureLoadCase(AnyLCase).DofNo;
            // A DOF missing from the case keeps a scale of 0, and a zero scale means that
            // direction is skipped below. If a DOF is listed twice, the later scale wins.
            for (int sDOF = 1; sDOF <= DD; sDOF++)
            {
                if (LoadsStoreAccess.EnsureLoadCase(AnyLCase).DOF[sDOF - 1] == "U1") xTone = LoadsStoreAccess.EnsureLoadCase(AnyLCase).Scale[sDOF - 1];
                if (LoadsStoreAccess.EnsureLoadCase(AnyLCase).DOF[sDOF - 1] == "U2") yTone = LoadsStoreAccess.EnsureLoadCase(AnyLCase).Scale[sDOF - 1];
                if (LoadsStoreAccess.EnsureLoadCase(AnyLCase).DOF[sDOF - 1] == "U3") zTone = LoadsStoreAccess.EnsureLoadCase(AnyLCase).Scale[sDOF - 1];
                if (LoadsStoreAccess.EnsureLoadCase(AnyLCase).DOF[sDOF - 1] == "R1") xxTone = LoadsStoreAccess.EnsureLoadCase(AnyLCase).Scale[sDOF - 1];
                if (LoadsStoreAccess.EnsureLoadCase(AnyLCase).DOF[sDOF - 1] == "R2") yyTone = LoadsStoreAccess.EnsureLoadCase(AnyLCase).Scale[sDOF - 1];
                if (LoadsStoreAccess.EnsureLoadCase(AnyLCase).DOF[sDOF - 1] == "R3") zzTone = LoadsStoreAccess.EnsureLoadCase(AnyLCase).Scale[sDOF - 1];
            }

            // Response angles: translational from U1 (else U2), rotational from R1 (else R2).
            double angRF = 0, angXX = 0;
            bool haveU = false, haveR = false;
            {
                var ncEq = LoadsStoreAccess.EnsureLoadCase(AnyLCase);
                for (int kiEq = 1; kiEq <= DD; kiEq++)
                {
                    if (ncEq.DOF[kiEq - 1] == "U1") { angRF = ncEq.AngleDeg[kiEq - 1]; haveU = true; }
                    if (ncEq.DOF[kiEq - 1] == "R1") { angXX = ncEq.AngleDeg[kiEq - 1]; haveR = true; }
                }
                // The fallback pass only fills an angle that U1 or R1 did not supply.
                if (!haveU || !haveR)
                {
                    for (int kiEq = 1; kiEq <= DD; kiEq++)
                    {
                        if (!haveU && ncEq.DOF[kiEq - 1] == "U2") angRF = ncEq.AngleDeg[kiEq - 1];
                        if (!haveR && ncEq.DOF[kiEq - 1] == "R2") angXX = ncEq.AngleDeg[kiEq - 1];
                    }
                }
            }

            for (int mm = 0; mm < ModeNo; mm++)
            {
                // Static correction modes are read from the spectrum at period 0 instead of at
                // their modal period.
                if (ModeIsStaticCorrection(ModalNo, mm))
                    TZ = 0;
                else
                    TZ = Modals.Tsec[ModalNo, mm];
                // For a direction with no assigned spectrum, the index passed here is 0.
                sax1[mm] = InterpolateSpectrumSa(rx, TZ);
                say1[mm] = InterpolateSpectrumSa(ry, TZ);
                saz1[mm] = InterpolateSpectrumSa(rz, TZ);
                sarx1[mm] = InterpolateSpectrumSa(rxx, TZ);
                sary1[mm] = InterpolateSpectrumSa(ryy, TZ);
                sarz1[mm] = InterpolateSpectrumSa(rzz, TZ);
            }
            // Sw records whether direction k was excited in this pass.
            int Sw = 0;
            for (int k = 0; k < 6; k++)
            {
                Sw = 0;
                if (k == 0 & xTone != 0)
                {
                    Sw = 1;
                    // U1 and U2 use the translational angle, R1 and R2 the rotational one, and U3
                    // and R3 use angle 0.
                    Response_Modal_Displacements(ModalNo, ModeNo, xTone, k, sax1, PB, angRF);
                }
                if (k == 1 & yTone != 0)
                {
                    Sw = 1;
                    Response_Modal_Displacements(ModalNo, ModeNo, yTone, k, say1, PB, angRF);
                }
                if (k == 2 & zTone != 0)
                {
                    Sw = 1;
                    Response_Modal_Displacements(ModalNo, ModeNo, zTone, k, saz1, PB, 0);
                }
                if (k == 3 & xxTone != 0)
                {
                    Sw = 1;
                    Response_Modal_Displacements(ModalNo, ModeNo, xxTone, k, sarx1, PB, angXX);
                }
                if (k == 4 & yyTone != 0)
                {
                    Sw = 1;
                    Response_Modal_Displacements(ModalNo, ModeNo, yyTone, k, sary1, PB, angXX);
                }
                if (k == 5 & zzTone != 0)
                {
                    Sw = 1;
                    Response_Modal_Displacements(ModalNo, ModeNo, zzTone, k, sarz1, PB, 0);
                }
                // The per-mode arrays are overwritten by the next excited direction, so
                // ModalCombination has to consume them here, before k advances.
                if (Sw == 1)
                {
                    double dmpUse = ResolveRsDamping(rx, ry, rz, rxx, ryy, rzz);
                    ModalCombination(ModeNo, ComCQC, k, ModalNo, dmpUse);
                }
            }

            // Merges the six directional results using the case's direction combination setting.
            DirectionalCombination(CD, DirCom);
        }
        /// <summary>
        /// For each mode, converts the spectral value to a modal amplitude and multiplies the
        /// stored unit results (JDO, JRO, JDDO, the FD…O arrays and the story force arrays) into
        /// the per-mode working arrays. The frame loop runs from 1 while the arrays are zero-based;
        /// stories run from 1.
        /// </summary>
        private void Response_Modal_Displacements(int ModalNo, int ModeNo, double Scale, int SelectedDOF, double[] sa, int res, double angleDeg)
        {
            double Tone;
            double AmpX;
            int jj = 0;
            while (jj < ModeNo)
            {
                var saAmp = sa[jj] * Scale;                         // spectrum Sa * scale
                double Ain;
                // Static correction modes use Sa·Scale directly, with no division by ω².
                if (ModeIsStaticCorrection(ModalNo, jj))
                    Ain = sa[jj] * Scale;
                else
                {
                    double omg = Modals.Womega[ModalNo, jj];
                    double w2 = omg * omg;
                    // Modes whose ω² is at or below 1e-30, or is NaN, are skipped. Their entries
                    // in the working arrays keep whatever was last written there.
                    if (!(w2 > 1e-30)) { jj++; continue; }
                    // Example: Sa 2, ω 10 rad/s and Scale 1 give 2/100 = 0.02.
                    Ain = sa[jj] / w2 * Scale;            // Sa/Ω² · Scale
                }
                Tone = ResolveRsModalParticipation(ModalNo, jj, SelectedDOF, angleDeg);
                // The participation factor depends on the mode, direction and angle. Example: Tone
                // 1.5, Ain 0.02 and TcProbeRatio 1 give 0.03.
                AmpX = Tone * Ain * TcProbeRatio;
                // Only directions 0 to 2 record Sa and amplitude, and only when every index is
                // inside the array bounds.
                if (SelectedDOF == 0 && ModalNo >= 0 && ModalNo < Modals.AmpX.GetLength(0) && res >= 0 && res < Modals.AmpX.GetLength(1) && jj >= 0 && jj < Modals.AmpX.GetLength(2)) { Modals.AmpX[ModalNo, res, jj] = AmpX; Modals.SaX[ModalNo, res, jj] = saAmp; }
                if (SelectedDOF == 1 && ModalNo >= 0 && ModalNo < Modals.AmpY.GetLength(0) && res >= 0 && res < Modals.AmpY.GetLength(1) && jj >= 0 && jj < Modals.AmpY.GetLength(2)) { Modals.AmpY[ModalNo, res, jj] = AmpX; Modals.SaY[ModalNo, res, jj] = saAmp; }
                if (SelectedDOF == 2 && ModalNo >= 0 && ModalNo < Modals.AmpZ.GetLength(0) && res >= 0 && res < Modals.AmpZ.GetLength(1) && jj >= 0 && jj < Modals.AmpZ.GetLength(2)) { Modals.AmpZ[ModalNo, res, jj] = AmpX; Modals.SaZ[ModalNo, res, jj] = saAmp; }
                int Nhh = 0;
                while (Nhh < StructuralModelAnalysisBridge.GetJointCount())
                {
                    JDD[Nhh, jj, 0] = AmpX * JDDO[Nhh, jj, 0];
                    JDD[Nhh, jj, 1] = AmpX * JDDO[Nhh, jj, 1];
                    int KK = 0;
                    while (KK < 6)
                    {
                        JD[Nhh, jj, KK] = AmpX * JDO[Nhh, jj, KK];
                        JR[Nhh, jj, KK] = AmpX * JRO[Nhh, jj, KK];
                        KK++;
                    }
                    Nhh++;
                }
                int II = 1;
                while (II <= StructuralModelAnalysisBridge.GetFrameCount())
                {
                    int C99 = 0;
                    // Section points run from 0 through the frame's section count inclusive.
                    while (C99 <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(II))
                    {
                        FD1[II - 1, jj, C99] = AmpX * FD1O[II - 1, jj, C99];
                        FD2[II - 1, jj, C99] = AmpX * FD2O[II - 1, jj, C99];
                        FD3[II - 1, jj, C99] = AmpX * FD3O[II - 1, jj, C99];
                        FD4[II - 1, jj, C99] = AmpX * FD4O[II - 1, jj, C99];
                        FD5[II - 1, jj, C99] = AmpX * FD5O[II - 1, jj, C99];
                        FD6[II - 1, jj, C99] = AmpX * FD6O[II - 1, jj, C99];
                        FD7[II - 1, jj, C99] = AmpX * FD7O[II - 1, jj, C99];
                        FD8[II - 1, jj, C99] = AmpX * FD8O[II - 1, jj, C99];
                        FD9[II - 1, jj, C99] = AmpX * FD9O[II - 1, jj, C99];
                        FD7L[II - 1, jj, C99] = AmpX * FD7LO[II - 1, jj, C99];
                        FD8L[II - 1, jj, C99] = AmpX * FD8LO[II - 1, jj, C99];
                        FD9L[II - 1, jj, C99] = AmpX * FD9LO[II - 1, jj, C99];
                        C99++;
                    }
                    II++;
                }
                int PP = 1;
                // Stories run from 1, leaving column 0 untouched.
                while (PP <= StructuralModelAnalysisBridge.GetStoryNumbers())
                {
                    PStoryForcesT[jj, PP] = AmpX * PStoryForcesTO[jj, PP];
                    VxStoryForcesT[jj, PP] = AmpX * VxStoryForcesTO[jj, PP];
                    VyStoryForcesT[jj, PP] = AmpX * VyStoryForcesTO[jj, PP];
                    TStoryForcesT[jj, PP] = AmpX * TStoryForcesTO[jj, PP];
                    MxStoryForcesT[jj, PP] = AmpX * MxStoryForcesTO[jj, PP];
                    MyStoryForcesT[jj, PP] = AmpX * MyStoryForcesTO[jj, PP];
                    PStoryForcesB[jj, PP] = AmpX * PStoryForcesBO[jj, PP];
                    VxStoryForcesB[jj, PP] = AmpX * VxStoryForcesBO[jj, PP];
                    VyStoryForcesB[jj, PP] = AmpX * VyStoryForcesBO[jj, PP];
                    TStoryForcesB[jj, PP] = AmpX * TStoryForcesBO[jj, PP];
                    MxStoryForcesB[jj, PP] = AmpX * MxStoryForcesBO[jj, PP];
                    MyStoryForcesB[jj, PP] = AmpX * MyStoryForcesBO[jj, PP];
                    PP++;
                }
                jj++;
            }
        }
    }
}
