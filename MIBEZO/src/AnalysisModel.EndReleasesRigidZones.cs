/*
 * Post-processes frame station results and builds rigid-link data for frames with end releases and
 * end offsets. RLComputePartArms spreads each frame's offsets over its sub-elements and stores one
 * record per element in RLElem, keyed by 1-based element number. RLSetElementOffsets, RLArms,
 * RLHinge, RLStnOff, RLFace and RLEnsureChain then read those records, so RLElem must be filled
 * first. RLGapChainK can replace an element's local stiffness and release matrix with a gap-chain
 * version. Once results sit in StructuralModelAnalysisBridge.FrameResults, ZeroHingedEnds,
 * LegacyOffsetStubs and RLZoneFill rewrite one frame and one load case in place, extending values
 * into offset zones and zeroing released or freely hinged components.
 */
using MIBEZO.Analysis;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MIBEZO
{
    partial class AnalysisModel
    {
        // 杆端释放/铰接: 将杆端(end 0 = I 端, 1 = J 端)被释放的内力分量置零
        private void ZeroHingedEnds(int i, int jj, int SH)
        {
            // Any exception, such as an index outside the result arrays, is swallowed, so the
            // frame keeps whatever station values were already written.
            try
            {
                // np is the number of sub-elements in the frame, and FrameParts[i, 1] and
                // FrameParts[i, np] are its 1-based end elements. SH is the last station index, so
                // stations run from 0 to SH, and nothing is done without parts or with a negative
                // SH.
                int np = FramePartsN[i];
                if (np < 1 || SH < 0) return;
                FrameAnalysisResultsCache rc = StructuralModelAnalysisBridge.FrameResults;
                double FL = StructuralModelAnalysisBridge.GetFrameLength(i);
                for (int end = 0; end < 2; end++)
                {
                    // A release code of 0 marks a released component (true). Indices follow the
                    // result arrays: 0 axial to ResultValue1, 1 shear 2 to ResultValue2, 2 moment
                    // 33 to ResultValue3, 3 shear 3 to ResultValue4, 4 moment 22 to ResultValue5
                    // and 5 torsion to ResultValue6.
                    bool[] rel = new bool[6];
                    if (end == 0)
                    {
                        rel[0] = (StructuralModelAnalysisBridge.GetFrameReleaseAxialI(i) == 0);
                        rel[1] = (StructuralModelAnalysisBridge.GetFrameReleaseShear2I(i) == 0);
                        rel[3] = (StructuralModelAnalysisBridge.GetFrameReleaseShear3I(i) == 0);
                        rel[5] = (StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(i) == 0);
                        rel[4] = (StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(i) == 0);
                        rel[2] = (StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(i) == 0);
                    }
                    else
                    {
                        rel[0] = (StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(i) == 0);
                        rel[1] = (StructuralModelAnalysisBridge.GetFrameReleaseShear2J(i) == 0);
                        rel[3] = (StructuralModelAnalysisBridge.GetFrameReleaseShear3J(i) == 0);
                        rel[5] = (StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(i) == 0);
                        rel[4] = (StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(i) == 0);
                        rel[2] = (StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(i) == 0);
                    }
                    // keepR is the distance from the frame end to the rigid-link station. When it
                    // is positive, the zeroing moves from the frame end to that station.
                    double keepR = 0;
                    if (RigidLinkMode)
                    {
                        // Converts the end sub-element's 1-based number to the 0-based index that
                        // RLArms and RLStnOff expect.
                        int k0r = (end == 0 ? FrameParts[i, 1] : FrameParts[i, np]) - 1;
                        double fa, fb;
                        if (k0r >= 0 && RLArms(k0r, out fa, out fb))
                        {
                            // RLStnOff uses the stored station offset when it is positive and
                            // otherwise falls back to the arm. For example, an arm of 0.2 with no
                            // stored station gives a keepR of 0.2.
                            keepR = RLStnOff(k0r, end, end == 0 ? fa : fb);
                        }
                    }
                    if (keepR > 0)
                    {
                        // Released components are zeroed at the arm station and hinged rotations
                        // at the frame end, and the plain end-station zeroing below is skipped for
                        // this end.
                        RLZeroHinge(i, jj, SH, end, keepR, FL, rel, HingedRotComps(i, end, jj));
                        continue;
                    }
                    // Released offset ends with partial stiffness are zeroed at the offset tip by
                    // LegacyOffsetStubs, so their end-station release flags are cleared here. Only
                    // hinged rotations can still be zeroed.
                    if (LegacyStubEnd(i, end))
                        for (int q = 0; q < 6; q++) rel[q] = false;
                    bool[] hr = HingedRotComps(i, end, jj);
                    // Node rotations about local x, y and z map onto torsion, moment 22 and moment
                    // 33.
                    if (hr != null) { rel[5] |= hr[0]; rel[4] |= hr[1]; rel[2] |= hr[2]; }
                    bool anyRel = false;
                    for (int q = 0; q < 6; q++) if (rel[q]) { anyRel = true; break; }
                    // An end with no release and no hinged rotation is left untouched.
                    if (!anyRel) continue;
                    for (int jm = 0; jm <= SH; jm++)
                    {
                        double cur = rc.ResultL[i, jm];
                        // A station counts as an end station by index or by position within 1e-6,
                        // so duplicate stations at the end coordinate are all zeroed.
                        bool atEnd = (end == 0) ? (jm == 0 || Math.Abs(cur) < 1e-6) : (jm == SH || Math.Abs(cur - FL) < 1e-6);
                        if (!atEnd) continue;
                        if (rel[0]) rc.ResultValue1[i, jj, jm] = 0;
                        if (rel[1]) rc.ResultValue2[i, jj, jm] = 0;
                        if (rel[2]) rc.ResultValue3[i, jj, jm] = 0;
                        if (rel[3]) rc.ResultValue4[i, jj, jm] = 0;
                        if (rel[4]) rc.ResultValue5[i, jj, jm] = 0;
                        if (rel[5]) rc.ResultValue6[i, jj, jm] = 0;
                    }
                }
            }
            catch { }
        }
        // 杆端节点是否为仅连接本杆的自由转动节点: 是则返回 {绕x, 绕y, 绕z} 可置零的转动分量, 否则 null
        private bool[] HingedRotComps(int i, int end, int jj)
        {
            // Returns null as soon as the end node is shown to be restrained, sprung, shared or
            // loaded. Otherwise hr[q] is true when local axis q lies only in free global rotation
            // directions.
            int np = FramePartsN[i];
            int k0 = (end == 0 ? FrameParts[i, 1] : FrameParts[i, np]) - 1;
            if (k0 < 0) return null;
            // Element node numbers are 1-based, and n0 indexes the node restraint arrays.
            int node = end == 0 ? ElementInode[k0] : ElementJnode[k0];
            int n0 = node - 1;
            if (n0 < 0 || NodeFixRX == null || n0 >= NodeFixRX.Length) return null;
            // A rotation fix value of 0 means that global rotation is free.
            bool[] free = new bool[] { NodeFixRX[n0] == 0, NodeFixRY[n0] == 0, NodeFixRZ[n0] == 0 };
            if (!(free[0] || free[1] || free[2])) return null;
            // A node spring can carry moment, so no component is zeroed.
            if (NodeSpring != null && n0 < NodeSpring.Length && NodeSpring[n0] != 0) return null;
            // A diaphragm ties rotation about global Z, so that direction is no longer treated as
            // free.
            if (NodeDiaphindex != null && n0 < NodeDiaphindex.Length && NodeDiaphindex[n0] != 0) free[2] = false;
            bool allFree = free[0] && free[1] && free[2];
            // When only some rotations are free, nodes with a nonzero local-axes mode are
            // rejected, because the test below compares against global directions only.
            if (!allFree && NodeLocalAxesMode != null && n0 < NodeLocalAxesMode.Length && NodeLocalAxesMode[n0] != 0) return null;
            bool[] hr = new bool[3];
            for (int q = 0; q < 3; q++)
            {
                bool ok = true;
                // Local axis q qualifies only if its TLineElement row has no component above 1e-6
                // along any restrained global rotation. For example, with only RZ fixed, a row
                // (0.6, 0.8, 0) passes and a row (0, 0.6, 0.8) fails.
                for (int s = 0; s < 3; s++) if (!free[s] && Math.Abs(TLineElement[k0, q, s]) > 1e-6) ok = false;
                hr[q] = ok;
            }
            if (!(hr[0] || hr[1] || hr[2])) return null;
            // Any other element sharing the node lets it transfer moment, so nothing is zeroed.
            for (int x = 0; x < ElementNumberALL; x++)
            {
                if (x != k0 && (ElementInode[x] == node || ElementJnode[x] == node)) return null;
            }
            // jn is the joint index whose JointOrder entry equals the node, and it indexes the
            // joint moment arrays below.
            int jn = -1;
            for (int t = 1; t <= JointNumber && t < JointOrder.Length; t++)
                if (JointOrder[t] == node) { jn = t; break; }
            if (jn < 0) return null;
            // Rows are clamped to both PSNumber and the array bounds. Any referenced joint that
            // maps to this node rejects it.
            if (ElementJoint != null)
            {
                int pmax = Math.Min(PSNumber, ElementJoint.GetLength(0) - 1);
                for (int p = 1; p <= pmax; p++)
                {
                    for (int c = 1; c < ElementJoint.GetLength(1); c++)
                    {
                        int jp = ElementJoint[p, c];
                        if (jp > 0 && jp < JointOrder.Length && JointOrder[jp] == node) return null;
                    }
                }
            }
            // Shells and their corner points are numbered from 1, and a shell attached to the node
            // also rejects it.
            int shells = StructuralModelAnalysisBridge.GetShellCount();
            for (int sh = 1; sh <= shells; sh++)
            {
                int pts = StructuralModelAnalysisBridge.GetShellPointNumbers(sh);
                for (int p = 1; p <= pts; p++)
                {
                    int sj = StructuralModelAnalysisBridge.GetShellJointNo(sh, p);
                    if (sj > 0 && sj < JointOrder.Length && JointOrder[sj] == node) return null;
                }
            }
            // An applied joint moment in load case jj means the rotation is loaded, so nothing is
            // zeroed. Out-of-range indices are treated the same way.
            if (jn >= JointMomentXX.GetLength(0) || jj < 0 || jj >= JointMomentXX.GetLength(1)) return null;
            if (JointMomentXX[jn, jj] != 0 || JointMomentYY[jn, jj] != 0 || JointMomentZZ[jn, jj] != 0) return null;
            return hr;
        }
        // 刚性连接模型是否生效
        public static bool RigidLinkMode
        {
            // True only when rigid links were requested and the legacy path is not forced. Because
            // the property is static, it applies to every AnalysisModel instance.
            get { return RigidLinkRequested && !RLLegacyForced; }
        }
        private bool RLActiveFrame(int i)
        {
            // A frame uses rigid links only with a positive rigid-zone factor and a positive
            // offset at one end or both.
            if (!RigidLinkMode) return false;
            if (StructuralModelAnalysisBridge.GetFrameRigidzonefactor(i) <= 0) return false;
            double offI = StructuralModelAnalysisBridge.GetFrameEndOffsetI(i);
            double offJ = StructuralModelAnalysisBridge.GetFrameEndOffsetJ(i);
            if (offI <= 0 && offJ <= 0) return false;
            // 部分刚度(s<1) + 端释放, 且未启用间隙铰时不按刚性连接处理
            if (StructuralModelAnalysisBridge.GetFrameRigidzonefactor(i) < 1 &&
                ((offI > 0 && RLHasReleaseI(i)) || (offJ > 0 && RLHasReleaseJ(i))) && !RLGapOn())
                return false;
            return true;
        }
        // 部分刚度(0<s<1)且带偏置的释放端
        private bool LegacyStubEnd(int i, int end)
        {
            // True only for 0 < s < 1 with both an offset and at least one release at that end. A
            // factor of 0 or 1 never gives a stub end.
            double s = StructuralModelAnalysisBridge.GetFrameRigidzonefactor(i);
            if (s <= 0 || s >= 1) return false;
            if (end == 0) return StructuralModelAnalysisBridge.GetFrameEndOffsetI(i) > 0 && RLHasReleaseI(i);
            return StructuralModelAnalysisBridge.GetFrameEndOffsetJ(i) > 0 && RLHasReleaseJ(i);
        }
        // 偏置段内力按偏置点处的值延伸
        private void LegacyOffsetStubs(int i, int jj, int SH)
        {
            // Frames active under rigid links are left to the rigid-link code.
            if (RigidLinkMode && RLActiveFrame(i)) return;
            try
            {
                if (!LegacyStubEnd(i, 0) && !LegacyStubEnd(i, 1)) return;
                FrameAnalysisResultsCache rc = StructuralModelAnalysisBridge.FrameResults;
                double FL = StructuralModelAnalysisBridge.GetFrameLength(i);
                bool withLd = (StructuralModelAnalysisBridge.GetFrameType(i) == 1);
                for (int end = 0; end < 2; end++)
                {
                    // Offsets are divided by 1000 before being compared with the station positions
                    // in ResultL.
                    double a = (end == 0 ? StructuralModelAnalysisBridge.GetFrameEndOffsetI(i) : StructuralModelAnalysisBridge.GetFrameEndOffsetJ(i)) / 1000.0;
                    if (a <= 0) continue;
                    double tipDist = (end == 0) ? a : FL - a;
                    int tip = -1;
                    for (int jm = 0; jm <= SH; jm++) if (Math.Abs(rc.ResultL[i, jm] - tipDist) < 1e-6) { tip = jm; if (end == 1) break; }
                    if (tip < 0) continue;
                    // The index order matches the result arrays: axial, V2, M33, V3, M22, torsion.
                    bool[] atStub = new bool[6];
                    if (LegacyStubEnd(i, end))
                    {
                        if (end == 0)
                        {
                            atStub[0] = (StructuralModelAnalysisBridge.GetFrameReleaseAxialI(i) == 0);
                            atStub[1] = (StructuralModelAnalysisBridge.GetFrameReleaseShear2I(i) == 0);
                            atStub[2] = (StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(i) == 0);
                            atStub[3] = (StructuralModelAnalysisBridge.GetFrameReleaseShear3I(i) == 0);
                            atStub[4] = (StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(i) == 0);
                            atStub[5] = (StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(i) == 0);
                        }
                        else
                        {
                            atStub[0] = (StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(i) == 0);
                            atStub[1] = (StructuralModelAnalysisBridge.GetFrameReleaseShear2J(i) == 0);
                            atStub[2] = (StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(i) == 0);
                            atStub[3] = (StructuralModelAnalysisBridge.GetFrameReleaseShear3J(i) == 0);
                            atStub[4] = (StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(i) == 0);
                            atStub[5] = (StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(i) == 0);
                        }
                        // Released components are zeroed at the tip first, so the copy below
                        // spreads those zeros over the stub.
                        if (atStub[0]) rc.ResultValue1[i, jj, tip] = 0;
                        if (atStub[1]) rc.ResultValue2[i, jj, tip] = 0;
                        if (atStub[2]) rc.ResultValue3[i, jj, tip] = 0;
                        if (atStub[3]) rc.ResultValue4[i, jj, tip] = 0;
                        if (atStub[4]) rc.ResultValue5[i, jj, tip] = 0;
                        if (atStub[5]) rc.ResultValue6[i, jj, tip] = 0;
                    }
                    double V40 = rc.ResultValue2[i, jj, tip];
                    double M30 = rc.ResultValue3[i, jj, tip];
                    double fave = 0;
                    // For frame type 1, fave sums the uniform loads with direction code 5 on the
                    // end sub-element. np is reused here as that element's number.
                    if (withLd) { for (int np = FrameParts[i, (end == 0) ? 1 : FramePartsN[i]], h = 1; h <= LoadDNumber[np]; h++) if (LoadDDirection[np, h] == 5) fave += LoadDUniform[np, h]; }
                    // lo..hi covers the stations between the frame end and the tip, excluding the
                    // tip itself.
                    int lo = (end == 0) ? 0 : tip + 1, hi = (end == 0) ? tip - 1 : SH;
                    bool release = LegacyStubEnd(i, end);
                    double probe = 0;
                    if (release) fave = 0;
                    for (int jm = lo; jm <= hi; jm++)
                    {
                        double dist = Math.Abs(rc.ResultL[i, jm] - tipDist);
                        // For a released end, fave has been reset to 0 and d is capped at probe,
                        // which is 0. For other ends d is 0, so shear and moment take their tip
                        // values.
                        double d = release ? dist : 0;
                        if (release && dist > probe + 1e-9) d = probe;
                        rc.ResultValue1[i, jj, jm] = rc.ResultValue1[i, jj, tip];
                        rc.ResultValue4[i, jj, jm] = rc.ResultValue4[i, jj, tip];
                        rc.ResultValue5[i, jj, jm] = rc.ResultValue5[i, jj, tip];
                        rc.ResultValue6[i, jj, jm] = rc.ResultValue6[i, jj, tip];
                        // The I-end and J-end formulas differ in sign because the stations lie on
                        // opposite sides of the tip.
                        if (end == 0) { rc.ResultValue2[i, jj, jm] = V40 - fave * d; rc.ResultValue3[i, jj, jm] = M30 + V40 * d - fave * d * d / 2; }
                        else { rc.ResultValue2[i, jj, jm] = V40 + fave * d; rc.ResultValue3[i, jj, jm] = M30 - V40 * d - fave * d * d / 2; }
                        // Released shear or moment is forced back to zero after the extension.
                        if (release && atStub[2]) rc.ResultValue3[i, jj, jm] = 0;
                        if (release && atStub[1]) rc.ResultValue2[i, jj, jm] = 0;
                    }
                }
            }
            catch { }
        }
        private static bool RLHasReleaseI(int i)
        {
            // A code of -1 means a component is fixed. Any other code on any of the six components
            // counts as a release.
            return !(StructuralModelAnalysisBridge.GetFrameReleaseAxialI(i) == -1
                && StructuralModelAnalysisBridge.GetFrameReleaseShear2I(i) == -1
                && StructuralModelAnalysisBridge.GetFrameReleaseShear3I(i) == -1
                && StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(i) == -1
                && StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(i) == -1
                && StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(i) == -1);
        }
        /// <summary>
        /// Same test as RLHasReleaseI, applied to the J-end codes.
        /// </summary>
        private static bool RLHasReleaseJ(int i)
        {
            return !(StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(i) == -1
                && StructuralModelAnalysisBridge.GetFrameReleaseShear2J(i) == -1
                && StructuralModelAnalysisBridge.GetFrameReleaseShear3J(i) == -1
                && StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(i) == -1
                && StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(i) == -1
                && StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(i) == -1);
        }
        // 刚臂端: 节点处置零铰接转动分量, 刚臂端点处置零释放分量
        private void RLZeroHinge(int i, int jj, int SH, int end, double arm, double fl, bool[] z, bool[] zb)
        {
            // z holds the released components in result-array order. zb holds the hinged rotations
            // about x, y and z from HingedRotComps, or null.
            FrameAnalysisResultsCache rc = StructuralModelAnalysisBridge.FrameResults;
            for (int jm = 0; jm <= SH; jm++)
            {
                double cur = rc.ResultL[i, jm];
                // End stations are found by index or by position, as in ZeroHingedEnds.
                bool atEnd = end == 0 ? (jm == 0 || Math.Abs(cur) < 1e-6) : (jm == SH || Math.Abs(cur - fl) < 1e-6);
                // The arm station lies arm away from the end, and an end station never counts as
                // one. For example, fl 4 with an arm of 0.3 at the J end gives 3.7.
                bool atArm = !atEnd && Math.Abs(cur - (end == 0 ? arm : fl - arm)) < 1e-6;
                if (atEnd && zb != null)
                {
                    if (zb[0]) rc.ResultValue6[i, jj, jm] = 0;
                    if (zb[1]) rc.ResultValue5[i, jj, jm] = 0;
                    if (zb[2]) rc.ResultValue3[i, jj, jm] = 0;
                }
                if (atArm)
                {
                    if (z[0]) rc.ResultValue1[i, jj, jm] = 0;
                    if (z[1]) rc.ResultValue2[i, jj, jm] = 0;
                    if (z[2]) rc.ResultValue3[i, jj, jm] = 0;
                    if (z[3]) rc.ResultValue4[i, jj, jm] = 0;
                    if (z[4]) rc.ResultValue5[i, jj, jm] = 0;
                    if (z[5]) rc.ResultValue6[i, jj, jm] = 0;
                }
            }
        }
        private bool RLArms(int k0, out double aI, out double aJ)
        {
            aI = 0;
            aJ = 0;
            // RLElem is keyed by 1-based element number, hence k0 + 1. Returns false when there is
            // no record or both arms are zero, though the stored arms are still written to the out
            // values in the second case.
            if (RLElem.Count == 0) return false;
            double[] e;
            if (!RLElem.TryGetValue(k0 + 1, out e)) return false;
            aI = e[0];
            aJ = e[1];
            return aI > 0 || aJ > 0;
        }
        private bool RLGapOn()
        {
            // The gap hinge applies only when it is enabled and the analysis is either
            // static-linear only or runs without P-delta and without pushover mode 1.
            return RigidLinkGapHinge && (StaticLinearOnly || (Pdelta.Do == 0 && PushOver.Do != 1));
        }
        private double RLStnOff(int k0, int end, double dflt)
        {
            double[] e;
            // Station offsets are stored at entries 8 and 9. Shorter records and non-positive
            // stations fall back to dflt.
            if (RigidLinkMode && RLElem.Count > 0 && RLElem.TryGetValue(k0 + 1, out e) && e.Length > 9)
            {
                double stn = end == 0 ? e[8] : e[9];
                if (stn > 0) return stn;
            }
            return dflt;
        }
        private int RLFace(int k0, int end)
        {
            double[] e;
            if (!RigidLinkMode || RLElem.Count == 0 || !RLElem.TryGetValue(k0 + 1, out e) || e.Length < 10) return 0;
            bool face = end == 0 ? (e[8] > e[0] + 1e-9 && e[0] > 0) : (e[9] > e[1] + 1e-9 && e[1] > 0);
            if (!face) return 0;
            // e[5] is the frame number stored by RLComputePartArms.
            int fr = (int)e[5];
            if (fr <= 0) return 0;
            return (end == 0 ? RLHasReleaseI(fr) : RLHasReleaseJ(fr)) ? 1 : 0;
        }
        private double RLArmOf(int k0, int end)
        {
            double aI, aJ;
            return RLArms(k0, out aI, out aJ) ? (end == 0 ? aI : aJ) : 0;
        }
        // 位置所在区段: -1/1 刚臂, -2/2 间隙, 0 弹性段
        private static int RLZone2(double x, double Lp, double aI, double aJ, double hI, double hJ)
        {
            // Boundaries use a 1e-7 tolerance, so a point exactly on a boundary falls in the inner
            // zone. For example, with Lp 3, aI 0.2, hI 0.5 and no J arm, x 0.1 gives -1, x 0.2 and
            // 0.3 give -2, and x 1.5 gives 0.
            if (aI > 0 && x < aI - 1e-7) return -1;
            if (aJ > 0 && x > Lp - aJ + 1e-7) return 1;
            if (hI > aI && x < hI - 1e-7) return -2;
            if (hJ > aJ && x > Lp - hJ + 1e-7) return 2;
            return 0;
        }
        private double[] RLRelVec(int k)
        {
            // Holds twelve release codes in I-then-J order: axial, shear 2, shear 3, torsion,
            // moment 22, moment 33. The release arrays are 1-based, hence k + 1, and this order
            // differs from the result-array order used above.
            double[] r = new double[12];
            r[0] = ReleaseAxialI[k + 1];
            r[1] = ReleaseShear2I[k + 1];
            r[2] = ReleaseShear3I[k + 1];
            r[3] = ReleaseTorsionI[k + 1];
            r[4] = ReleaseMoment22I[k + 1];
            r[5] = ReleaseMoment33I[k + 1];
            r[6] = ReleaseAxialJ[k + 1];
            r[7] = ReleaseShear2J[k + 1];
            r[8] = ReleaseShear3J[k + 1];
            r[9] = ReleaseTorsionJ[k + 1];
            r[10] = ReleaseMoment22J[k + 1];
            r[11] = ReleaseMoment33J[k + 1];
            return r;
        }
        private FrameLocalStiffness.GapChain RLEnsureChain(int k, bool rebuild)
        {
            FrameLocalStiffness.GapChain chain;
            // Chains are cached per 0-based element in RLChain, and rebuild discards the cached
            // entry first.
            if (!rebuild && RLChain.TryGetValue(k, out chain)) return chain;
            RLChain.Remove(k);
            double aI, aJ;
            if (!RLArms(k, out aI, out aJ)) return null;
            double hI, hJ;
            RLHinge(k, out hI, out hJ);
            // No chain is built when neither hinge lies beyond its arm by more than CbPdTol,
            // because the element then has no gap segment.
            if (hI <= aI + CbPdTol && hJ <= aJ + CbPdTol) return null;
            // K0 copies the element's 12x12 local stiffness from KLineElement_L0. It is passed on
            // together with the section properties, length, arms, hinge positions and release
            // codes.
            double[,] K0 = new double[12, 12];
            for (int j = 0; j < 12; j++)
                for (int l = 0; l < 12; l++) K0[j, l] = KLineElement_L0[k, j, l];
            chain = FrameLocalStiffness.BuildGapChain(ElementE[k], ElementA[k], ElementG[k], ElementJ[k], ElementI22[k], ElementI33[k],
                ElementAS22[k], ElementAS33[k], ElementL[k], aI, aJ, hI, hJ, K0, RLRelVec(k));
            // Only non-null chains are cached, so a null result is recomputed on the next call.
            if (chain != null) RLChain[k] = chain;
            return chain;
        }
        private bool RLGapChainK(int k, double[,] KL, double[,] ReleaseMatrix)
        {
            // The chain is always rebuilt. When one exists, KL and ReleaseMatrix are overwritten
            // with its Kab and Conm, and KL then has the rigid arms applied in place; a false
            // return leaves both matrices untouched.
            if (!RigidLinkMode) return false;
            FrameLocalStiffness.GapChain chain = RLEnsureChain(k, true);
            if (chain == null) return false;
            for (int j = 0; j < 12; j++)
            {
                for (int l = 0; l < 12; l++)
                {
                    KL[j, l] = chain.Kab[j, l];
                    ReleaseMatrix[j, l] = chain.Conm[j, l];
                }
            }
            FrameLocalStiffness.ApplyRigidArms(KL, chain.AI, chain.AJ);
            return true;
        }
        private double RLGapKeep(int frame, int end)
        {
            // Returns the offset at that end, divided by TcProbeRatio, only for an active
            // rigid-link frame with the gap hinge on and 0 < s < 1. Otherwise it returns 0.
            if (!RLActiveFrame(frame) || !RLGapOn()) return 0;
            double s = StructuralModelAnalysisBridge.GetFrameRigidzonefactor(frame);
            double off = (end == 0 ? StructuralModelAnalysisBridge.GetFrameEndOffsetI(frame) : StructuralModelAnalysisBridge.GetFrameEndOffsetJ(frame)) / TcProbeRatio;
            if (off <= 0 || s <= 0 || s >= 1) return 0;
            return off;
        }
        private bool RLHinge(int k0, out double hI, out double hJ)
        {
            hI = 0;
            hJ = 0;
            double[] e;
            if (RLElem.Count == 0 || !RLElem.TryGetValue(k0 + 1, out e)) return false;
            // Records with more than seven entries carry hinge positions at entries 6 and 7, and
            // shorter records use the arms. Returns false with zeros when the element has no
            // record.
            hI = e.Length > 7 ? e[6] : e[0];
            hJ = e.Length > 7 ? e[7] : e[1];
            return true;
        }
        // 刚臂区内力按测点处的值延伸
        private void RLZoneFill(int i, int jj, int SH)
        {
            // Exceptions are swallowed, so stations already rewritten stay as they are.
            try
            {
                FrameAnalysisResultsCache rc = StructuralModelAnalysisBridge.FrameResults;
                double FL = StructuralModelAnalysisBridge.GetFrameLength(i);
                int np = FramePartsN[i];
                for (int end = 0; end < 2; end++)
                {
                    int k0 = (end == 0 ? FrameParts[i, 1] : FrameParts[i, np]) - 1;
                    double aI, aJ;
                    if (k0 < 0 || !RLArms(k0, out aI, out aJ)) continue;
                    double arm = end == 0 ? aI : aJ;
                    if (arm <= 0) continue;
                    double hI, hJ;
                    RLHinge(k0, out hI, out hJ);
                    // The tip is the station stn away from the end, defaulting to the hinge
                    // position. gap is how far the tip lies beyond the arm; for example, arm 0.3
                    // with stn 0.5 gives a gap of 0.2.
                    double stn = RLStnOff(k0, end, end == 0 ? hI : hJ);
                    double gap = Math.Max(0, stn - arm);
                    double tipDist = end == 0 ? stn : FL - stn;
                    int tip = -1;
                    for (int jm = 0; jm <= SH; jm++) if (Math.Abs(rc.ResultL[i, jm] - tipDist) < 1e-6) { tip = jm; if (end == 1) break; }
                    if (tip < 0) continue;
                    bool[] rel = new bool[6];
                    if (end == 0)
                    {
                        rel[0] = (StructuralModelAnalysisBridge.GetFrameReleaseAxialI(i) == 0);
                        rel[1] = (StructuralModelAnalysisBridge.GetFrameReleaseShear2I(i) == 0);
                        rel[2] = (StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(i) == 0);
                        rel[3] = (StructuralModelAnalysisBridge.GetFrameReleaseShear3I(i) == 0);
                        rel[4] = (StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(i) == 0);
                        rel[5] = (StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(i) == 0);
                    }
                    else
                    {
                        rel[0] = (StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(i) == 0);
                        rel[1] = (StructuralModelAnalysisBridge.GetFrameReleaseShear2J(i) == 0);
                        rel[2] = (StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(i) == 0);
                        rel[3] = (StructuralModelAnalysisBridge.GetFrameReleaseShear3J(i) == 0);
                        rel[4] = (StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(i) == 0);
                        rel[5] = (StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(i) == 0);
                    }
                    // carry is true when any component is released here or any release code at
                    // this end differs from -1. Only then does moment vary across the zone.
                    bool carry = rel[0] || rel[1] || rel[2] || rel[3] || rel[4] || rel[5] || (end == 0 ? RLHasReleaseI(i) : RLHasReleaseJ(i));
                    double V0 = rc.ResultValue2[i, jj, tip];
                    double M0 = rc.ResultValue3[i, jj, tip];
                    int lo = end == 0 ? 0 : tip + 1, hi = end == 0 ? tip - 1 : SH;
                    for (int jm = lo; jm <= hi; jm++)
                    {
                        double dist = Math.Abs(rc.ResultL[i, jm] - tipDist);
                        double d = carry ? Math.Min(dist, gap) : 0;
                        rc.ResultValue1[i, jj, jm] = rc.ResultValue1[i, jj, tip];
                        rc.ResultValue4[i, jj, jm] = rc.ResultValue4[i, jj, tip];
                        rc.ResultValue5[i, jj, jm] = rc.ResultValue5[i, jj, tip];
                        rc.ResultValue6[i, jj, jm] = rc.ResultValue6[i, jj, tip];
                        // Shear stays at its tip value, while axial, V3, M2 and torsion are copied
                        // from the tip.
                        rc.ResultValue2[i, jj, jm] = V0;
                        rc.ResultValue3[i, jj, jm] = end == 0 ? M0 + V0 * d : M0 - V0 * d;
                        // Released components are zeroed after the fill, which overrides the
                        // copied values.
                        if (rel[0]) rc.ResultValue1[i, jj, jm] = 0;
                        if (rel[1]) rc.ResultValue2[i, jj, jm] = 0;
                        if (rel[2]) rc.ResultValue3[i, jj, jm] = 0;
                        if (rel[3]) rc.ResultValue4[i, jj, jm] = 0;
                        if (rel[4]) rc.ResultValue5[i, jj, jm] = 0;
                        if (rel[5]) rc.ResultValue6[i, jj, jm] = 0;
                    }
                    // Freely hinged rotations are zeroed only at the frame end station, index 0 or
                    // SH.
                    bool[] hr = HingedRotComps(i, end, jj);
                    if (hr != null)
                    {
                        int at = end == 0 ? 0 : SH;
                        if (hr[0]) rc.ResultValue6[i, jj, at] = 0;
                        if (hr[1]) rc.ResultValue5[i, jj, at] = 0;
                        if (hr[2]) rc.ResultValue3[i, jj, at] = 0;
                    }
                }
            }
            catch { }
        }
        private double RLClearL(int k0)
        {
            double aI, aJ;
            // Without arms the full element length is returned. For example, a length of 1.0 with
            // arms 0.2 and 0 gives 0.8.
            if (!RLArms(k0, out aI, out aJ)) return ElementL[k0];
            return ElementL[k0] - aI - aJ;
        }
        // RLElem[单元号] = {aI, aJ, 净段起点, 净段终点, 全刚标志, 框架号, hI, hJ, 测点I, 测点J}
        private void RLComputePartArms(int frame, int parts, double[] partLength, int firstElem)
        {
            // partLength is 1-based over the parts and is compared directly with FL. Elements
            // firstElem through firstElem + parts - 1 each receive one record.
            double FL = StructuralModelAnalysisBridge.GetFrameLength(frame);
            // Offsets are divided by TcProbeRatio to match the frame length, and the arms are
            // those offsets scaled by the rigid-zone factor.
            double offI = StructuralModelAnalysisBridge.GetFrameEndOffsetI(frame) / TcProbeRatio;
            double offJ = StructuralModelAnalysisBridge.GetFrameEndOffsetJ(frame) / TcProbeRatio;
            double s = StructuralModelAnalysisBridge.GetFrameRigidzonefactor(frame);
            double armI = offI * s;
            double armJ = offJ * s;
            // With RigidLinkRigidGap, a released end uses the full offset as its arm instead of
            // the scaled one.
            if (RigidLinkRigidGap)
            {
                if (armI > 0 && RLHasReleaseI(frame)) armI = offI;
                if (armJ > 0 && RLHasReleaseJ(frame)) armJ = offJ;
            }
            // When the arms cover at least 99.99% of the frame, every part becomes a stub.
            bool allRigid = armI + armJ >= FL * 0.9999;
            double x0 = 0;
            for (int l = 1; l <= parts; l++)
            {
                double len = partLength[l];
                double xs = x0;
                double xe = x0 + len;
                x0 = xe;
                double aI = 0;
                double aJ = 0;
                bool stub = false;
                if (allRigid) stub = true;
                else
                {
                    if (armI > 0)
                    {
                        // A part lying wholly inside an arm is a stub, and a part straddling the
                        // arm boundary takes the overlap as its arm. For example, with FL 3, armI
                        // 0.2 and parts of 1.0, part 1 gets aI 0.2 and parts 2 and 3 get 0.
                        if (xe <= armI + 1e-6) stub = true;
                        else if (xs < armI - 1e-6) aI = armI - xs;
                    }
                    if (armJ > 0)
                    {
                        if (xs >= FL - armJ - 1e-6) stub = true;
                        else if (xe > FL - armJ + 1e-6) aJ = xe - (FL - armJ);
                    }
                    // A part left with no more than 0.01% clear length also becomes a stub. Stubs
                    // carry no arms and are flagged in entry 4.
                    if (!stub && len - aI - aJ <= len * 0.0001) stub = true;
                }
                if (stub)
                {
                    aI = 0;
                    aJ = 0;
                }
                // The clear segment is the part's overlap with offI..FL-offJ, stored relative to
                // xs, and no overlap stores 0 and 0. For example, offI 0.4 with a part spanning 0
                // to 1.0 gives 0.4 and 1.0.
                double cs = Math.Max(xs, offI);
                double ce = Math.Min(xe, FL - offJ);
                double clearS = 0;
                double clearE = 0;
                if (ce > cs)
                {
                    clearS = cs - xs;
                    clearE = ce - xs;
                }
                double hI = aI;
                double hJ = aJ;
                double stnI = aI;
                double stnJ = aJ;
                if (!stub)
                {
                    // Only the first and last parts get a station at the full offset, and only
                    // when it lies beyond the arm and inside the part. For example, offI 0.4, aI
                    // 0.2 and len 1.0 give stnI 0.4.
                    if (xs <= 1e-6 && aI > 0 && offI > aI + 1e-9 && offI < len - 1e-9) stnI = offI;
                    if (xe >= FL - 1e-6 && aJ > 0 && offJ > aJ + 1e-9 && offJ < len - 1e-9) stnJ = offJ;
                    if (RLGapOn())
                    {
                        // With the gap hinge on, the hinge moves to the station when nodes are
                        // placed at the offset or the end is released. It reverts to the arms when
                        // too little length would remain between the hinges.
                        if (stnI > aI + 1e-9 && (RigidLinkNodeAtOffset || RLHasReleaseI(frame))) hI = stnI;
                        if (stnJ > aJ + 1e-9 && (RigidLinkNodeAtOffset || RLHasReleaseJ(frame))) hJ = stnJ;
                        if (len - hI - hJ < Math.Max(TcAbsFloorN, len * TcAbsFloorN))
                        {
                            hI = aI;
                            hJ = aJ;
                        }
                    }
                    // If the stations leave no length between them, stations and hinges all revert
                    // to the arms.
                    if (len - stnI - stnJ <= 1e-6)
                    {
                        stnI = aI;
                        stnJ = aJ;
                        hI = aI;
                        hJ = aJ;
                    }
                }
                // firstElem + l - 1 is the 1-based element number for part l.
                RLElem[firstElem + l - 1] = new double[] { aI, aJ, clearS, clearE, stub ? 1 : 0, frame, hI, hJ, stnI, stnJ };
            }
        }
        private void RLSetElementOffsets(int j)
        {
            double[] e;
            // j is the 1-based element number used as the RLElem key. Arms are multiplied back by
            // TcProbeRatio and the factor is set to 1, because the arms already include the
            // rigid-zone factor.
            if (!RLElem.TryGetValue(j, out e)) return;
            FrameElement[j].EndOffsetI = e[0] * TcProbeRatio;
            FrameElement[j].EndOffsetJ = e[1] * TcProbeRatio;
            FrameElement[j].Rigidzonefactor = 1;
            // Stub parts get their shear and bending modifiers multiplied by 1e6, making them far
            // stiffer than the adjacent parts. Axial and torsion modifiers are left unchanged.
            if (e[4] == 1)
            {
                FrameElement[j].ModifiersShear2 *= 1e6;
                FrameElement[j].ModifiersShear3 *= 1e6;
                FrameElement[j].ModifiersI2 *= 1e6;
                FrameElement[j].ModifiersI3 *= 1e6;
            }
        }
    }
}
