/*
 * Maps pushover plastic hinges onto drawable stations along frames and keeps their per-step state
 * in shared Globals arrays. BuildPushHingeStationMaps clears and rebuilds the station lists and
 * the analysis-element-to-frame map. When subdividing at hinges, it also builds the per-end soft
 * hinge tables that PushFrameEndAllowsSoftHinge and PushFindFrameEndHinge read. During the run
 * CapturePushHingeStationDisplacements records six displacement components per station and step,
 * falling back to InterpolatePushHingeStationU. ApplyPushHingeLevelsForStep and
 * ApplyPushHingeStationUForStep later copy one step's levels and displacements into the current
 * arrays. GetFirstValues derives the starting load factor from end moments and plastic capacities,
 * and FinalizePushOverAsce41Performance counts hinge levels and builds a performance summary.
 */
using MIBEZO.Core.Model;
using CsvHelper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;


namespace MIBEZO
{
    partial class AnalysisModel
    {
        /// <summary>Seçilen pushover adımı için mafsal seviyelerini ve yay u değerlerini uygular.</summary>
        public static void ApplyPushHingeLevelsForStep(int step)
        {
            if (Globals.PushHingeLevelIByStep == null || Globals.PushHingeLevelJByStep == null) return;
            int elements = Globals.PushHingeLevelIByStep.GetLength(0);
            int steps = Globals.PushHingeLevelIByStep.GetLength(1);
            if (elements < 1 || steps < 1) return;
            // Out-of-range steps are clamped instead of rejected: with 10 recorded steps, step 15
            // becomes 9 and step -3 becomes 0. The clamped value is also what
            // ApplyPushHingeStationUForStep receives.
            if (step < 0) step = 0;
            if (step >= steps) step = steps - 1;

            // The current-level arrays are reallocated only when missing or of a different length;
            // otherwise they are overwritten in place.
            if (Globals.PushHingeLevelI == null || Globals.PushHingeLevelI.Length != elements)
                Globals.PushHingeLevelI = new int[elements];
            if (Globals.PushHingeLevelJ == null || Globals.PushHingeLevelJ.Length != elements)
                Globals.PushHingeLevelJ = new int[elements];

            for (int e = 0; e < elements; e++)
            {
                Globals.PushHingeLevelI[e] = Globals.PushHingeLevelIByStep[e, step];
                Globals.PushHingeLevelJ[e] = Globals.PushHingeLevelJByStep[e, step];
            }

            int sc = Globals.PushHingeStationCount;
            // Station levels are copied only when stations exist and the requested step is a
            // column of the station table; otherwise PushHingeStationLevel keeps its previous
            // contents. Rows are limited to the smaller of the station count and the table's row
            // count.
            if (sc > 0 && Globals.PushHingeStationLevelByStep != null && step < Globals.PushHingeStationLevelByStep.GetLength(1))
            {
                if (Globals.PushHingeStationLevel == null || Globals.PushHingeStationLevel.Length != sc)
                    Globals.PushHingeStationLevel = new int[sc];
                int rows = Math.Min(sc, Globals.PushHingeStationLevelByStep.GetLength(0));
                for (int s = 0; s < rows; s++)
                    Globals.PushHingeStationLevel[s] = Globals.PushHingeStationLevelByStep[s, step];
            }
            ApplyPushHingeStationUForStep(step);
        }

        /// <summary>
        /// Counts hinges by level from the current I/J levels and reads the fundamental period. It
        /// then computes the target displacement and, when the capacity curve reaches it, the
        /// performance point, and writes a one-line summary into Globals.PushPerfSummary.
        /// </summary>
        private void FinalizePushOverAsce41Performance()
        {
            // Counters are reset first so repeated calls do not accumulate.
            Globals.PushHingeCountIO = 0;
            Globals.PushHingeCountLS = 0;
            Globals.PushHingeCountCP = 0;
            Globals.PushHingeCountCollapse = 0;
            if (Globals.PushHingeLevelI != null)
            {
                for (int e = 1; e < Globals.PushHingeLevelI.Length; e++)
                {
                    int a = Globals.PushHingeLevelI[e];
                    int b = (Globals.PushHingeLevelJ != null && e < Globals.PushHingeLevelJ.Length)
                        ? Globals.PushHingeLevelJ[e]
                        : 0;
                    int t = a > b ? a : b;
                    // Levels 1, 2 and 3 go to IO, LS and CP, and every level of 4 or more goes to
                    // Collapse.
                    if (t == 1) Globals.PushHingeCountIO++;
                    else if (t == 2) Globals.PushHingeCountLS++;
                    else if (t == 3) Globals.PushHingeCountCP++;
                    else if (t >= 4) Globals.PushHingeCountCollapse++;
                }
            }

            double te = 0d;
            // Any exception while reading the modal period table is swallowed and leaves te at 0,
            // which later selects the summary that asks for a modal analysis.
            try
            {
                if (Modals.NumberAll > 0 && Modals.Tsec != null && Modals.Tsec.GetLength(0) > 0 && Modals.Tsec.GetLength(1) > 0)
                    te = Modals.Tsec[0, 0];
            }
            catch
            {
                te = 0d;
            }
            Globals.PushFundamentalTe = te;

            double sa = PushOver.TargetSa;
            // A non-positive target Sa is replaced by 0.25 before use, and the replaced value is
            // what the summary prints.
            if (sa <= 0d) sa = 0.25;
            // The coefficients only feed the target displacement. When te is not positive, the
            // call still runs with 0.5, but targetDisp is set to 0 on the next line.
            PushOverAsce41.DefaultCoefficients(te > 0d ? te : 0.5, out double c0, out double c1, out double c2);
            double targetDisp = te > 0d ? PushOverAsce41.TargetDisplacementMm(te, sa, c0, c1, c2) : 0d;
            Globals.PushTargetDispMm = targetDisp;

            // Outputs are reset before the search, so a failed interpolation leaves PushPerfOk
            // false and both values at zero.
            Globals.PushPerfOk = false;
            Globals.PushPerfDispMm = 0d;
            Globals.PushPerfForce = 0d;
            if (targetDisp > 0d && Globals.ForcePush != null && Globals.DispalcementPush != null && PushOver.Steps > 0)
            {
                // Searches the first PushOver.Steps points of the displacement and force curves
                // for the target displacement. On success, the returned force and displacement
                // become the performance point.
                if (PushOverAsce41.TryInterpolateCapacity(
                        Globals.DispalcementPush,
                        Globals.ForcePush,
                        PushOver.Steps,
                        targetDisp,
                        out double pv,
                        out double pd))
                {
                    Globals.PushPerfForce = pv;
                    Globals.PushPerfDispMm = pd;
                    Globals.PushPerfOk = true;
                }
            }

            string hinges = string.Format(
                "Hinges IO={0} LS={1} CP={2} Collapse={3}",
                Globals.PushHingeCountIO,
                Globals.PushHingeCountLS,
                Globals.PushHingeCountCP,
                Globals.PushHingeCountCollapse);

            // There are three summary forms, and all of them include the hinge counts. The first
            // is the full form with period, Sa, target and performance point. The second is a hint
            // to run modal analysis when te is 0. Otherwise, the summary gives the target
            // displacement with a note that the capacity curve did not reach it.
            if (Globals.PushPerfOk)
                Globals.PushPerfSummary = string.Format(
                    "Te={0:0.###}s Sa={1:0.###}g  δt={2:0.#}mm  PP: V={3:0.###} @ {4:0.#}mm | {5}",
                    te,
                    sa,
                    targetDisp,
                    Globals.PushPerfForce,
                    Globals.PushPerfDispMm,
                    hinges);
            else if (te <= 0d)
                Globals.PushPerfSummary = hinges + " | Performance point: run modal analysis for Te (or check Target Sa).";
            else
                Globals.PushPerfSummary = hinges + string.Format(" | Target δt={0:0.#}mm (no capacity intersection).", targetDisp);
        }

        /// <summary>
        /// Computes startvalue, the smallest load factor at which a frame end reaches its plastic
        /// moment, from end moments of one or two analysis passes. The moment arrays use zero-based
        /// index i for element i + 1, while the case arrays are sized ElementNumberALL + 1.
        /// </summary>
        private void GetFirstValues()
        {
            selectedLoadDPattern = PushOver.Steps;
            MomentI = new double[ElementNumberALL];
            MomentJ = new double[ElementNumberALL];
            MomentIc = new double[ElementNumberALL];
            MomentJc = new double[ElementNumberALL];

            //for values
            MomentICase = new int[ElementNumberALL + 1];
            MomentJCase = new int[ElementNumberALL + 1];

            Moment22ICase = new int[ElementNumberALL + 1];
            Moment22JCase = new int[ElementNumberALL + 1];

            CalculateEveryThing(1);

            double value;

            for (int i = 0; i < ElementNumberALL; i++)
            {
                MomentI[i] = -FrameNodeReactionsL[i, 5];
                MomentJ[i] = FrameNodeReactionsL[i, 11];
            }

            // The second pass runs only when PushOver.NumberRow is positive. Otherwise the second
            // moment set is zero, and each ratio below reduces to capacity over first-pass moment.
            if (PushOver.NumberRow > 0)
            {
                CalculateEveryThing(2);
                for (int i = 0; i < ElementNumberALL; i++)
                {
                    MomentIc[i] = -FrameNodeReactionsL[i, 5];
                    MomentJc[i] = FrameNodeReactionsL[i, 11];
                }
            }
            else
            {
                for (int i = 0; i < ElementNumberALL; i++)
                {
                    MomentIc[i] = 0;
                    MomentJc[i] = 0;
                }
            }

            EnsurePushOverMpCaches();

            // The minimum search starts at the 1E+8 sentinel, and only elements of legacy type 1
            // or 2 take part.
            value = 1E+8;
            for (int i = 0; i < ElementNumberALL; i++)
            {
                int lt = FrameElement[i + 1].LegacyType;
                if (lt != 1 && lt != 2)
                    continue;

                int analysisElem1 = i + 1;
                double pPos = pushElemMp33Pos[analysisElem1];
                double pNeg = pushElemMp33Neg[analysisElem1];
                // When both stored capacities are below CbPdTol, a plastic moment estimated from
                // the element's section is used for both signs. If the result is still below
                // tolerance, the element is skipped.
                if (pPos < AnalysisModel.CbPdTol && pNeg < AnalysisModel.CbPdTol)
                {
                    Classes.StructuralSection sec;
                    if (SectionStoreAccess.TryGetSection(FrameElement[analysisElem1].Section, out sec) && sec != null)
                    {
                        double estMp = EstimateSectionPlasticMomentNm(sec);
                        pPos = pNeg = estMp;
                    }
                }
                if (pPos < AnalysisModel.CbPdTol && pNeg < AnalysisModel.CbPdTol)
                    continue;

                double pEq;

                // Ends whose first-pass moment is within CbPdTol of zero are skipped, which keeps
                // the division away from zero. The capacity takes the sign of the moment, so
                // negative moments use -pNeg. Example: pPos 200, MomentIc 50 and MomentI 30 give
                // |(200 - 50) / 30| = 5.
                if (System.Math.Abs(MomentI[i]) > AnalysisModel.CbPdTol)
                {
                    pEq = MomentI[i] < 0 ? -pNeg : pPos;
                    double ratio = Math.Abs((pEq - MomentIc[i]) / MomentI[i]);
                    // Zero ratios are ignored, so an end already at capacity does not pull the
                    // minimum to 0.
                    if (ratio > 0 && value > ratio) value = ratio;
                }

                if (System.Math.Abs(MomentJ[i]) > AnalysisModel.CbPdTol)
                {
                    pEq = MomentJ[i] < 0 ? -pNeg : pPos;
                    double ratio = Math.Abs((pEq - MomentJc[i]) / MomentJ[i]);
                    if (ratio > 0 && value > ratio) value = ratio;
                }
            }

            // If no end produced a ratio, the sentinel is replaced by 1.
            if (value >= 1E+8)
                value = 1;

            // The minimum is reduced by 2% and never drops below 1: a ratio of 5 gives 4.9, and a
            // ratio of 0.5 gives 1.
            startvalue = Math.Max(1d, value * 0.98);

        }

        /// <summary>
        /// Resets the instance maps and every shared station array, and sets the station count to
        /// 0. BuildPushHingeStationMaps calls this first, so no station state from an earlier build
        /// remains.
        /// </summary>
        private void ClearPushHingeStationMaps()
        {
            pushHingeSubdivided = false;
            pushElemStoreFrame = null;
            pushSoftAllowM33 = null;
            pushSoftAllowM22 = null;
            pushSoftAssignM33 = null;
            pushSoftAssignM22 = null;
            Globals.PushHingeStationCount = 0;
            Globals.PushHingeStationStoreFrame = null;
            Globals.PushHingeStationRelS = null;
            Globals.PushHingeStationJoint = null;
            Globals.PushHingeStationLevel = null;
            Globals.PushHingeStationLevelByStep = null;
            Globals.PushHingeStationU = null;
            Globals.PushHingeStationUByStep = null;
        }

        /// <summary>Analiz takma numarasından ETABS çubuk etiketine (yoksa analiz takma numarası).</summary>
        private int ResolveAnalysisElemStoreFrame(int analysisElem1)
        {
            // Uses the map built by BuildPushHingeStationMaps when it holds a positive entry for
            // the element; an entry of 0 means the element is not mapped.
            if (pushElemStoreFrame != null && analysisElem1 > 0 && analysisElem1 < pushElemStoreFrame.Length
                && pushElemStoreFrame[analysisElem1] > 0)
            {
                return pushElemStoreFrame[analysisElem1];
            }

            // Otherwise it scans FrameParts frame by frame and returns the first frame whose part
            // list contains the element. With no part tables or no match, it returns the analysis
            // element number itself.
            int n = StructuralModelAnalysisBridge.GetFrameCount();
            if (FramePartsN == null || FrameParts == null)
                return analysisElem1;
            for (int sf = 1; sf <= n; sf++)
            {
                int nP = FramePartsN[sf];
                for (int k = 1; k <= nP; k++)
                {
                    if (FrameParts[sf, k] == analysisElem1)
                        return sf;
                }
            }

            return analysisElem1;
        }

        /// <summary>
        /// Rebuilds the station lists from the model's frame hinges. When
        /// PushOver.SubdivideAtHinges is set, it also rebuilds the soft hinge tables, keyed by
        /// analysis element and end slot (0 for the first-joint end, 1 for the second).
        /// </summary>
        private void BuildPushHingeStationMaps()
        {
            ClearPushHingeStationMaps();
            int maxE = ElementNumberALL + 1;
            int nFrames = StructuralModelAnalysisBridge.GetFrameCount();
            // Every element listed in FrameParts is mapped to its frame. Elements outside
            // 1..ElementNumberALL are ignored, and a later frame overwrites an earlier one for the
            // same element.
            pushElemStoreFrame = new int[maxE];
            for (int sf = 1; sf <= nFrames; sf++)
            {
                int n = (FramePartsN != null && sf < FramePartsN.Length) ? FramePartsN[sf] : 0;
                for (int k = 1; k <= n; k++)
                {
                    int e = FrameParts[sf, k];
                    if (e > 0 && e < maxE)
                        pushElemStoreFrame[e] = sf;
                }
            }

            pushHingeSubdivided = PushOver.SubdivideAtHinges != 0;
            if (pushHingeSubdivided)
            {
                // The soft hinge tables exist only in subdivided mode; the two lookup methods at
                // the end check for them and otherwise defer to the bridge.
                pushSoftAllowM33 = new bool[maxE, 2];
                pushSoftAllowM22 = new bool[maxE, 2];
                pushSoftAssignM33 = new Classes.StructuralFrameHingeAssignment[maxE, 2];
                pushSoftAssignM22 = new Classes.StructuralFrameHingeAssignment[maxE, 2];
            }

            List<int> hostsL = new List<int>();
            List<double> relsL = new List<double>();
            List<int> jointsL = new List<int>();

            for (int sf = 1; sf <= nFrames; sf++)
            {
                int nHinge = StructuralModelAnalysisBridge.GetFrameHingeCount(sf);
                // Frames without hinges are skipped unless subdividing, and frames shorter than
                // 1e-9 are always skipped.
                if (nHinge <= 0 && !pushHingeSubdivided)
                    continue;

                double frameLen = StructuralModelAnalysisBridge.GetFrameLength(sf);
                if (frameLen < 1e-9)
                    continue;

                // Hinge length uses the section depth, or the height when the depth is near zero.
                // Values above 2.0 are multiplied by 1e-3, so 500 becomes 0.5 while 0.5 stays 0.5.
                // With no section, the depth passed is 0.
                double hostDepthN = 0d;
                int secLbl = StructuralModelAnalysisBridge.GetFrameSection(sf);
                if (SectionStoreAccess.TryGetSection(secLbl, out var hostSec) && hostSec != null)
                {
                    hostDepthN = hostSec.Depth;
                    if (hostDepthN < 1e-9) hostDepthN = hostSec.Height;
                    if (hostDepthN > 2.0) hostDepthN *= 1e-3;
                }

                double lpHinge = PushOverHingeLengthM(frameLen, hostDepthN);

                int jI = StructuralModelAnalysisBridge.GetFrameFirstJoint(sf);
                int jJ = StructuralModelAnalysisBridge.GetFrameSecondJoint(sf);
                double x0 = StructuralModelAnalysisBridge.GetX(jI);
                double y0 = StructuralModelAnalysisBridge.GetY(jI);
                double z0 = StructuralModelAnalysisBridge.GetZ(jI);
                double x1 = StructuralModelAnalysisBridge.GetX(jJ);
                double y1 = StructuralModelAnalysisBridge.GetY(jJ);
                double z1 = StructuralModelAnalysisBridge.GetZ(jJ);

                int nMembers = (FramePartsN != null && sf < FramePartsN.Length) ? FramePartsN[sf] : 0;

                for (int hi = 0; hi < nHinge; hi++)
                {
                    var h = StructuralModelAnalysisBridge.GetFrameHinge(sf, hi);
                    if (h == null) continue;
                    // In subdivided mode, the station fraction comes from
                    // PushOverHingeStationFraction. Otherwise the relative distance is clamped
                    // into 0.08..0.92: 0.0 becomes 0.08, 0.97 becomes 0.92, and 0.5 stays 0.5.
                    double relH = pushHingeSubdivided
                        ? PushOverHingeStationFraction(h.RelativeDistance, frameLen, lpHinge)
                        : h.RelativeDistance <= 0.05 ? 0.08 : h.RelativeDistance >= 0.95 ? 0.92 : h.RelativeDistance;
                    // The fallback joint is the frame's first joint for relative distances up to
                    // 0.5, and the second joint beyond that.
                    int hingeEndJ = h.RelativeDistance <= 0.5 ? jI : jJ;
                    int attachJ = hingeEndJ;

                    // Places the hinge point on the straight line between the frame's end joints,
                    // then picks the nearest end joint among the frame's sub-members; ties go to
                    // the first one found. If no candidate is valid, the end joint chosen above is
                    // used.
                    if (pushHingeSubdivided)
                    {
                        double px = x0 + relH * (x1 - x0);
                        double py = y0 + relH * (y1 - y0);
                        double pz = z0 + relH * (z1 - z0);
                        attachJ = 0;
                        double best = 1e30;
                        for (int pi = 1; pi <= nMembers; pi++)
                        {
                            int e = FrameParts[sf, pi];
                            if (e < 1 || e > FrameNumber || FrameElement[e] == null)
                                continue;
                            int i0 = FrameElement[e].FirstJoint;
                            int i1 = FrameElement[e].SecondJoint;
                            for (int ji = 0; ji < 2; ji++)
                            {
                                int cand = ji == 0 ? i0 : i1;
                                if (cand < 1 || cand > JointNumber)
                                    continue;
                                double dist = AmsDraw.Length3D(JointXReal[cand], JointYReal[cand], JointZReal[cand], px, py, pz);
                                if (dist < best)
                                {
                                    best = dist;
                                    attachJ = cand;
                                }
                            }
                        }
                        if (attachJ < 1) attachJ = hingeEndJ;
                    }

                    // Every hinge reaching this point adds one station, with host frame, fraction
                    // and attach joint kept at matching positions of the three lists.
                    if (attachJ < 1) continue;
                    hostsL.Add(sf);
                    relsL.Add(relH);
                    jointsL.Add(attachJ);

                    if (!pushHingeSubdivided) continue;
                    // The hosting member is the first sub-member ending at the attach joint,
                    // giving slot 1. Only if none ends there is a sub-member starting at it used,
                    // with slot 0. A hinge with no hosting member still keeps its station.
                    int memberHosting = 0;
                    int endSlot = 1;
                    for (int pi = 1; pi <= nMembers; pi++)
                    {
                        int e = FrameParts[sf, pi];
                        if (e < 1 || e > FrameNumber || FrameElement[e] == null)
                            continue;
                        if (FrameElement[e].SecondJoint == attachJ)
                        {
                            memberHosting = e;
                            break;
                        }
                    }

                    if (memberHosting < 1)
                    {
                        endSlot = 0;
                        for (int pi = 1; pi <= nMembers; pi++)
                        {
                            int e = FrameParts[sf, pi];
                            if (e < 1 || e > FrameNumber || FrameElement[e] == null)
                                continue;
                            if (FrameElement[e].FirstJoint == attachJ)
                            {
                                memberHosting = e;
                                break;
                            }
                        }
                    }

                    if (memberHosting <= 0)
                        continue;

                    // A hinge marked both M3 and M2 is written to both tables, and a later hinge
                    // on the same member end replaces an earlier one.
                    if (h.IsM3)
                    {
                        pushSoftAllowM33[memberHosting, endSlot] = true;
                        pushSoftAssignM33[memberHosting, endSlot] = h;
                    }
                    if (h.IsM2)
                    {
                        pushSoftAllowM22[memberHosting, endSlot] = true;
                        pushSoftAssignM22[memberHosting, endSlot] = h;
                    }
                }
            }

            // With automatic soft hinges, both ends of every legacy type 1 or 2 element are
            // allowed on both axes. The assignment tables keep only what the hinges above filled.
            if (pushHingeSubdivided && PushOver.AutoSoftHinges != 0)
            {
                for (int e = 1; e < maxE && e <= ElementNumberALL; e++)
                {
                    var fr = FrameElement[e];
                    int lt = fr != null ? fr.LegacyType : 0;
                    if (lt != 1 && lt != 2)
                        continue;
                    pushSoftAllowM33[e, 0] = pushSoftAllowM33[e, 1] = true;
                    pushSoftAllowM22[e, 0] = pushSoftAllowM22[e, 1] = true;
                }
            }

            // Publishes the stations with levels and current displacements at zero. Both per-step
            // tables stay null until the run fills them.
            int count = hostsL.Count;
            Globals.PushHingeStationCount = count;
            Globals.PushHingeStationStoreFrame = hostsL.ToArray();
            Globals.PushHingeStationRelS = relsL.ToArray();
            Globals.PushHingeStationJoint = jointsL.ToArray();
            Globals.PushHingeStationLevel = new int[count];
            Globals.PushHingeStationLevelByStep = null;
            Globals.PushHingeStationU = new double[count, 6];
            Globals.PushHingeStationUByStep = null;
        }

        /// <summary>ETABS (<c>FrameHinge</c>) yerleştirimi resme ve hover verisine hazırlanır (pushover sonrası da çağrılabilir).</summary>
        public static void EnsurePushHingeHoverStations()
        {
            // Returns without change when the model has no frames. Existing stations are kept and
            // rebuilt only when the count, host frame array or fraction array is missing.
            int nFrames = StructuralModelAnalysisBridge.GetFrameCount();
            if (nFrames < 1)
                return;

            if (!(Globals.PushHingeStationCount > 0 && Globals.PushHingeStationStoreFrame != null) || Globals.PushHingeStationRelS == null)
            {
                // The rebuild needs both level arrays and treats level index sf as frame number
                // sf. It adds a station at 0.08 for a first-end level of 1 or more and at 0.92 for
                // a second-end level of 1 or more, so levels 0 and 2 give one station at 0.92.
                if (Globals.PushHingeLevelI == null || Globals.PushHingeLevelJ == null)
                    return;
                List<int> hostsL = new List<int>();
                List<double> relsL = new List<double>();
                List<int> jointsL = new List<int>();
                List<int> levels = new List<int>();
                int lim = Math.Min(Globals.PushHingeLevelI.Length, Globals.PushHingeLevelJ.Length);
                // sf stays below the length of the shorter level array, so frames beyond it get no
                // stations.
                for (int sf = 1; sf <= nFrames && sf < lim; sf++)
                {
                    int li = Globals.PushHingeLevelI[sf];
                    int lj = Globals.PushHingeLevelJ[sf];
                    int jFi = StructuralModelAnalysisBridge.GetFrameFirstJoint(sf);
                    int jFj = StructuralModelAnalysisBridge.GetFrameSecondJoint(sf);
                    if (li >= 1)
                    {
                        hostsL.Add(sf);
                        relsL.Add(0.08);
                        jointsL.Add(jFi);
                        levels.Add(li);
                    }
                    if (lj >= 1)
                    {
                        hostsL.Add(sf);
                        relsL.Add(0.92);
                        jointsL.Add(jFj);
                        levels.Add(lj);
                    }
                }
                int cnt = hostsL.Count;
                Globals.PushHingeStationCount = cnt;
                Globals.PushHingeStationStoreFrame = hostsL.ToArray();
                Globals.PushHingeStationRelS = relsL.ToArray();
                Globals.PushHingeStationJoint = jointsL.ToArray();
                Globals.PushHingeStationLevel = levels.ToArray();
                Globals.PushHingeStationU = new double[cnt, 6];
            }

            FillPushHingeStationUFromUDispAll();
        }

        /// <summary>
        /// Fills each station's current displacement from Globals.UDispAll, whose first dimension
        /// holds the components and whose second holds joints, read at column joint - 1.
        /// </summary>
        public static void FillPushHingeStationUFromUDispAll()
        {
            int cnt = Globals.PushHingeStationCount;
            if (cnt < 1) return;
            if (Globals.PushHingeStationU == null || Globals.PushHingeStationU.GetLength(0) < cnt)
                Globals.PushHingeStationU = new double[cnt, 6];
            if (Globals.PushHingeStationJoint == null || Globals.PushHingeStationJoint.Length < cnt)
                Globals.PushHingeStationJoint = new int[cnt];
            // The arrays are sized before this check, so without a displacement table the stations
            // keep their previous values.
            if (Globals.UDispAll == null || Globals.UDispAll.GetLength(0) < 6)
                return;
            int m = Globals.UDispAll.GetLength(1);
            int jj = Math.Min(6, Globals.UDispAll.GetLength(0));
            for (int s = 0; s < cnt; s++)
            {
                int sf = (Globals.PushHingeStationStoreFrame != null && s < Globals.PushHingeStationStoreFrame.Length)
                    ? Globals.PushHingeStationStoreFrame[s] : 0;
                double relS = (Globals.PushHingeStationRelS != null && s < Globals.PushHingeStationRelS.Length)
                    ? Globals.PushHingeStationRelS[s]
                    : 0d;
                int jFirst = sf > 0 ? StructuralModelAnalysisBridge.GetFrameFirstJoint(sf) : 0;
                int jSecond = sf > 0 ? StructuralModelAnalysisBridge.GetFrameSecondJoint(sf) : 0;

                // Chooses the frame end nearer the fraction, or the stored joint when the frame
                // ends are unknown. If that joint is outside 1..m, the stored joint is tried, and
                // 0 marks no usable joint. The choice is written back to PushHingeStationJoint.
                int j = (jFirst >= 1 && jSecond >= 1) ? (relS <= 0.5 ? jFirst : jSecond) : Globals.PushHingeStationJoint[s];
                if (j < 1 || j > m)
                {
                    j = Globals.PushHingeStationJoint[s];
                    if (j < 1 || j > m)
                        j = 0;
                }
                Globals.PushHingeStationJoint[s] = j;

                // Stations within 0.15 of an end, or on frames with unknown ends, copy the joint's
                // values. The rest are interpolated linearly: relS 0.4 between 10 and 20 gives 14.
                if (j >= 1 && j <= m && (relS <= 0.15 || relS >= 0.85 || jFirst < 1 || jSecond < 1))
                {
                    for (int k = 0; k < jj; k++)
                        Globals.PushHingeStationU[s, k] = Globals.UDispAll[k, j - 1];
                }
                else if (jFirst >= 1 && jSecond >= 1 && jFirst <= m && jSecond <= m)
                {
                    for (int k = 0; k < jj; k++)
                    {
                        double uI = Globals.UDispAll[k, jFirst - 1];
                        double uJ = Globals.UDispAll[k, jSecond - 1];
                        Globals.PushHingeStationU[s, k] = uI * (1.0 - relS) + uJ * relS;
                    }
                }
                else if (j >= 1 && j <= m)
                {
                    for (int k = 0; k < jj; k++)
                        Globals.PushHingeStationU[s, k] = Globals.UDispAll[k, j - 1];
                }
            }
        }

        /// <summary>
        /// Records each station's displacement at the given step in PushHingeStationUByStep and in
        /// the current array.
        /// </summary>
        private void CapturePushHingeStationDisplacements(int step)
        {
            int cnt = Globals.PushHingeStationCount;
            if (cnt < 1 || Globals.PushHingeStationJoint == null) return;
            // The step dimension is the ForcePush length, or step + 1 when that is missing or
            // zero. The table is replaced when either dimension is too small, and the new one is
            // zero for all steps.
            int nSteps = (Globals.ForcePush != null) ? Globals.ForcePush.Length : step + 1;
            if (nSteps < 1) nSteps = step + 1;
            if (Globals.PushHingeStationUByStep == null
                || Globals.PushHingeStationUByStep.GetLength(0) < cnt
                || Globals.PushHingeStationUByStep.GetLength(1) < nSteps)
                Globals.PushHingeStationUByStep = new double[cnt, Math.Max(nSteps, step + 1), 6];
            if (Globals.PushHingeStationU == null || Globals.PushHingeStationU.GetLength(0) < cnt)
                Globals.PushHingeStationU = new double[cnt, 6];

            // A step beyond the table leaves everything unchanged.
            if (step < 0 || step >= Globals.PushHingeStationUByStep.GetLength(1)) return;

            for (int s = 0; s < cnt; s++)
            {
                bool filled = false;
                int j = Globals.PushHingeStationJoint[s];
                // Uses the instance UDispAll, mapping the joint through JointOrder to a one-based
                // column. A JointOrder value of 0, or a column past the table, leaves the station
                // unfilled.
                if (j > 0 && j < JointOrder.Length && UDispAll != null)
                {
                    int matrixIdx = JointOrder[j] - 1;
                    if (matrixIdx >= 0 && matrixIdx < UDispAll.GetLength(1))
                    {
                        for (int k = 0; k < 6; k++)
                        {
                            double val = UDispAll[k, matrixIdx];
                            Globals.PushHingeStationUByStep[s, step, k] = val;
                            Globals.PushHingeStationU[s, k] = val;
                        }
                        filled = true;
                    }
                }

                // Unfilled stations are interpolated from their frame's end joints and written to
                // the same step.
                if (!filled)
                    InterpolatePushHingeStationU(s, step, writeByStep: true);
            }
        }

        /// <summary>
        /// Interpolates a station's six components linearly between its frame's end joints by its
        /// fraction. It writes the current array, and writes the per-step table when writeByStep is
        /// set and the indexes fit.
        /// </summary>
        private void InterpolatePushHingeStationU(int stationIdx, int step, bool writeByStep)
        {
            if (Globals.PushHingeStationStoreFrame == null || Globals.PushHingeStationRelS == null) return;
            if (stationIdx < 0 || stationIdx >= Globals.PushHingeStationCount) return;
            int sf = Globals.PushHingeStationStoreFrame[stationIdx];
            double relS = Globals.PushHingeStationRelS[stationIdx];
            int jFirst = StructuralModelAnalysisBridge.GetFrameFirstJoint(sf);
            int jSecond = StructuralModelAnalysisBridge.GetFrameSecondJoint(sf);
            if (jFirst < 1 || jSecond < 1) return;

            double[] uI = new double[6];
            double[] uJ = new double[6];
            bool read = false;
            // End displacements come first from the instance UDispAll through JointOrder. Only if
            // that fails is Globals.UDispAllPattern read at this step with zero-based joint
            // indexes, and with neither source the station is left unchanged.
            if (UDispAll != null && JointOrder != null && jFirst < JointOrder.Length && jSecond < JointOrder.Length)
            {
                int iI = JointOrder[jFirst] - 1;
                int iJ = JointOrder[jSecond] - 1;
                if (iI >= 0 && iI < UDispAll.GetLength(1) && iJ >= 0 && iJ < UDispAll.GetLength(1))
                {
                    for (int k = 0; k < 6; k++)
                    {
                        uI[k] = UDispAll[k, iI];
                        uJ[k] = UDispAll[k, iJ];
                    }
                    read = true;
                }
            }

            if (!read && Globals.UDispAllPattern != null
                && step >= 0 && step < Globals.UDispAllPattern.GetLength(1)
                && jFirst - 1 < Globals.UDispAllPattern.GetLength(2)
                && jSecond - 1 < Globals.UDispAllPattern.GetLength(2))
            {
                for (int k = 0; k < 6; k++)
                {
                    uI[k] = Globals.UDispAllPattern[k, step, jFirst - 1];
                    uJ[k] = Globals.UDispAllPattern[k, step, jSecond - 1];
                }
                read = true;
            }
            if (!read) return;

            // The current array is replaced when it is too short for the index, which resets every
            // other station's values to zero.
            if (Globals.PushHingeStationU == null || Globals.PushHingeStationU.GetLength(0) <= stationIdx)
                Globals.PushHingeStationU = new double[Globals.PushHingeStationCount, 6];

            for (int k = 0; k < 6; k++)
            {
                double interp = uI[k] * (1.0 - relS) + uJ[k] * relS;
                Globals.PushHingeStationU[stationIdx, k] = interp;
                if (writeByStep && Globals.PushHingeStationUByStep != null
                    && stationIdx < Globals.PushHingeStationUByStep.GetLength(0)
                    && step >= 0 && step < Globals.PushHingeStationUByStep.GetLength(1))
                    Globals.PushHingeStationUByStep[stationIdx, step, k] = interp;
            }
        }

        /// <summary>Seçilen adıma (pushover döngü indeksi) göre yay u kutusunu günceller.</summary>
        public static void ApplyPushHingeStationUForStep(int step)
        {
            // Copies one step's recorded displacements into the current array. With no per-step
            // table or an out-of-range step, it returns after ensuring the current array exists,
            // so earlier values stay.
            int cnt = Globals.PushHingeStationCount;
            if (cnt < 1) return;
            if (Globals.PushHingeStationU == null || Globals.PushHingeStationU.GetLength(0) < cnt)
                Globals.PushHingeStationU = new double[cnt, 6];
            if (Globals.PushHingeStationUByStep == null || step < 0 || step >= Globals.PushHingeStationUByStep.GetLength(1)) return;

            // Only stations present in both arrays are copied.
            int lim = Math.Min(cnt, Globals.PushHingeStationUByStep.GetLength(0));
            for (int s = 0; s < lim; s++)
            {
                for (int k = 0; k < 6; k++)
                    Globals.PushHingeStationU[s, k] = Globals.PushHingeStationUByStep[s, step, k];
            }
        }

        /// <summary>
        /// Decides whether an element end may form a soft hinge about the given axis. In subdivided
        /// mode the local table decides, and an out-of-range element gives false; otherwise the
        /// element is resolved to its frame and the bridge decides.
        /// </summary>
        private bool PushFrameEndAllowsSoftHinge(int elem1, bool isI, bool isM33)
        {
            if (pushHingeSubdivided && pushSoftAllowM33 != null)
            {
                if (elem1 < 0 || elem1 >= pushSoftAllowM33.GetLength(0))
                    return false;
                int k = isI ? 0 : 1;
                return isM33 ? pushSoftAllowM33[elem1, k] : pushSoftAllowM22[elem1, k];
            }

            int sf = ResolveAnalysisElemStoreFrame(elem1);
            return StructuralModelAnalysisBridge.FrameEndAllowsSoftHinge(sf, isI, isM33);
        }

        /// <summary>
        /// Returns the hinge assignment for an element end by the same two paths: the local table
        /// in subdivided mode, null for an out-of-range element, else the bridge lookup on the
        /// resolved frame. An end allowed by automatic soft hinges can still return null here.
        /// </summary>
        private Classes.StructuralFrameHingeAssignment PushFindFrameEndHinge(int elem1, bool isI, bool isM33)
        {
            if (pushHingeSubdivided && pushSoftAssignM33 != null)
            {
                if (elem1 < 0 || elem1 >= pushSoftAssignM33.GetLength(0))
                    return null;
                int k = isI ? 0 : 1;
                return isM33 ? pushSoftAssignM33[elem1, k] : pushSoftAssignM22[elem1, k];
            }

            int sf = ResolveAnalysisElemStoreFrame(elem1);
            return StructuralModelAnalysisBridge.FindFrameEndHinge(sf, isI, isM33);
        }
    }
}
