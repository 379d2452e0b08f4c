/*
 * Frame loads and results are moved between a member's full length and the clear span between its
 * rigid end zones, and per-case wall-mesh joint reactions are stored. RLBeginClearLoads saves each
 * rigid-linked member's load tables in an RLFefData entry, rewrites them and ElementL to the clear
 * span, and lumps the arm and gap parts into end-force arrays. RLEndClearLoads puts the saved
 * tables and lengths back. RLFefToJointTotal and RLFefToJointResults fold the lumped forces and
 * gap chains into the end forces. AnalysisResultsPDelta uses them and RLClearVectors when it
 * builds local displacements. The mesh-reaction arrays are static and tagged with the model file
 * name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MIBEZO.Analysis;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Returns the three local components of a load of size w for element k. For directions 0
        /// to 2 w goes straight into that component. For 3, 4 and 5 the components are w times
        /// column 0, 1 or 2 of rows 0 to 2 of the element's TLineElement. Direction 5 is negated,
        /// so with a column of (0, 0, 1) it gives (0, 0, -w). Any other direction returns all
        /// zeros, and the arm helpers then skip the load, because they ignore zero components.
        /// </summary>
        private double[] RLDistComps(int k, int dir, double w)
        {
            double[] comps = new double[3];
            if (dir >= 0 && dir <= 2)
                comps[dir] = w;
            else if (dir == 3)
            {
                comps[0] = w * TLineElement[k, 0, 0];
                comps[1] = w * TLineElement[k, 1, 0];
                comps[2] = w * TLineElement[k, 2, 0];
            }
            else if (dir == 4)
            {
                comps[0] = w * TLineElement[k, 0, 1];
                comps[1] = w * TLineElement[k, 1, 1];
                comps[2] = w * TLineElement[k, 2, 1];
            }
            else if (dir == 5)
            {
                // Only the direction-5 branch flips the sign. Directions 3 and 4 keep the sign of
                // the column.
                comps[0] = -w * TLineElement[k, 0, 2];
                comps[1] = -w * TLineElement[k, 1, 2];
                comps[2] = -w * TLineElement[k, 2, 2];
            }
            return comps;
        }

        /// <summary>
        /// Lumps a trapezoid load from xa to xb onto one member end: end 0 writes slots 0 to 5 of
        /// f, and end 1 writes slots 6 to 11. A span of zero or less adds nothing.
        /// </summary>
        private static void RLAddArm(double[] f, int end, double Lp, int type, double[] comps, double xa, double xb, double qa, double qb)
        {
            double span = xb - xa;
            if (span <= 0d)
                return;
            double resultant = (qa + qb) * 0.5 * span;
            double offset = xa - (end == 0 ? 0d : Lp);
            // First moment of the trapezoid about the member end that receives it. At end J the
            // offset is negative, so the moment sign flips. Example: uniform q=2 over xa=0..xb=1
            // at end 0 gives resultant 2 and moment 0.5·2·1 = 1.
            double moment = offset * qa * span + offset * (qb - qa) * span * 0.5 + qa * span * span * 0.5 + (qb - qa) * span * span / 3d;
            // With type 1 each nonzero component adds its force. A force along axis 1 also adds
            // +moment to slot 5, and one along axis 2 adds −moment to slot 4, so the end carries
            // the lever effect. Any other type adds only the resultant to moment slot 3 + axis,
            // with no lever term.
            int baseIndex = end == 0 ? 0 : 6;
            for (int axis = 0; axis < 3; axis++)
            {
                double comp = comps[axis];
                if (comp == 0d)
                    continue;
                if (type == 1)
                {
                    f[baseIndex + axis] += comp * resultant;
                    if (axis == 1)
                        f[baseIndex + 5] += comp * moment;
                    else if (axis == 2)
                        f[baseIndex + 4] -= comp * moment;
                }
                else
                    f[baseIndex + 3 + axis] += comp * resultant;
            }
        }

        /// <summary>
        /// Point version of RLAddArm, using a lever arm measured from the receiving end. Example: P
        /// = 10 at a = 0.5 on end 0, type 1, comps (0, 1, 0) adds 10 to f[1] and 10 · 0.5 = 5 to
        /// f[5]. At end 1 the offset a − Lp is negative, so the moment term changes sign.
        /// </summary>
        private static void RLAddArmPoint(double[] f, int end, double Lp, int type, double[] comps, double a, double P)
        {
            double offset = a - (end == 0 ? 0d : Lp);
            int baseIndex = end == 0 ? 0 : 6;
            for (int axis = 0; axis < 3; axis++)
            {
                double comp = comps[axis];
                if (comp == 0d)
                    continue;
                if (type == 1)
                {
                    f[baseIndex + axis] += comp * P;
                    if (axis == 1)
                        f[baseIndex + 5] += comp * P * offset;
                    else if (axis == 2)
                        f[baseIndex + 4] -= comp * P * offset;
                }
                else
                    f[baseIndex + 3 + axis] += comp * P;
            }
        }

        private static double RLInterp(double x, double x3, double x4, double v3, double v4)
        {
            // Linear value at x between (x3,v3) and (x4,v4). The caller must make sure x4 > x3, or
            // this divides by zero.
            return v3 + (v4 - v3) * (x - x3) / (x4 - x3);
        }

        /// <summary>
        /// Sends one piece of a load lying in a flexible gap to the right place. A type-1 load goes
        /// to the gap's own 12-term array through FrameLocalStiffness.GapDistLoad, with positions
        /// made relative to the gap start x0g. Any other type is lumped onto the arm end in f, as
        /// if the gap were rigid. fg is passed by ref, so a null array is allocated on first use
        /// and the caller sees it.
        /// </summary>
        private void RLGapAdd(double[] f, ref double[] fg, int end, double Lp, int type, double[] comps, double xa, double xb, double qa, double qb, double x0g, double Lg, double fy, double fz)
        {
            if (xb <= xa)
                return;
            if (type == 1)
            {
                if (fg == null)
                    fg = new double[12];
                FrameLocalStiffness.GapDistLoad(fg, Lg, fy, fz, comps, xa - x0g, xb - x0g, qa, qb);
            }
            else
                RLAddArm(f, end, Lp, type, comps, xa, xb, qa, qb);
        }

        /// <summary>
        /// Rewrites the loads of every rigid-linked member so the solver sees only its clear span.
        /// ElementL and the LoadD/LoadP tables stay in this rewritten state until RLEndClearLoads
        /// restores them from RLFef.
        /// </summary>
        private void RLBeginClearLoads()
        {
            // RLFef is cleared before the early return. With rigid-link mode off, or no links, it
            // stays empty, and the RLFefTo* methods then return at once.
            RLFef.Clear();
            if (!(RigidLinkMode && RLElem.Count != 0) || LoadDNumber == null)
                return;

            foreach (KeyValuePair<int, double[]> link in RLElem)
            {
                double armI = link.Value[0];
                double armJ = link.Value[1];
                // Entries 6 and 7, when present, hold the face distances. The face may lie past
                // the rigid arm, and the stretch in between is a flexible gap. Without them the
                // face is the arm end.
                double faceI = link.Value.Length > 7 ? link.Value[6] : armI;
                double faceJ = link.Value.Length > 7 ? link.Value[7] : armJ;
                if (armI <= 0d && armJ <= 0d)
                    continue;

                // The key is the 1-based element number, which indexes the load tables. The
                // 0-based element indexes ElementL, TLineElement and RLFef.
                int elementNumber = link.Key;
                int element = elementNumber - 1;
                if (element >= ElementNumberALL || elementNumber >= LoadDNumber.Length)
                    continue;

                double length = ElementL[element];
                FrameLocalStiffness.GapChain chain = null;
                // A gap counts only when the face lies more than CbPdTol beyond the arm, so a face
                // equal to the arm within tolerance gives no gap.
                bool gapI = faceI > armI + CbPdTol;
                bool gapJ = faceJ > armJ + CbPdTol;
                if (gapI || gapJ)
                {
                    // When no gap chain can be had, both gaps are dropped and the faces fall back
                    // to the arm ends. The span between the arms is then treated as clear.
                    chain = RLEnsureChain(element, false);
                    if (chain == null)
                    {
                        gapI = false;
                        gapJ = false;
                        faceI = armI;
                        faceJ = armJ;
                    }
                }

                double clearLength = length - faceI - faceJ;
                // A member whose faces overlap or meet has no clear span. It is left unchanged,
                // with no RLFef entry and no restore.
                if (clearLength <= 0d)
                    continue;

                // The gap lengths and chain factors are used only in the gap branches below, which
                // need a chain. The zero fallbacks are never passed on while gapI or gapJ is true.
                double gapLengthI = faceI - armI;
                double gapLengthJ = faceJ - armJ;
                double gapFy1 = chain != null ? chain.FaiYg1 : 0d;
                double gapFz1 = chain != null ? chain.FaiZg1 : 0d;
                double gapFy2 = chain != null ? chain.FaiYg2 : 0d;
                double gapFz2 = chain != null ? chain.FaiZg2 : 0d;

                RLFefData fef = new RLFefData();
                // The original tables are copied before they are rewritten, and RLEndClearLoads
                // restores from this copy.
                fef.Lp = length;
                // Load entries are numbered from 1, so each saved array has count + 1 slots and
                // slot 0 is unused.
                int distCount = LoadDNumber[elementNumber];
                int pointCount = LoadPNumber[elementNumber];
                fef.D1 = new double[distCount + 1];
                fef.D2 = new double[distCount + 1];
                fef.V1 = new double[distCount + 1];
                fef.V2 = new double[distCount + 1];
                fef.D3 = new double[distCount + 1];
                fef.D4 = new double[distCount + 1];
                fef.V3 = new double[distCount + 1];
                fef.V4 = new double[distCount + 1];
                fef.PD = new double[pointCount + 1];
                fef.PV = new double[pointCount + 1];
                fef.AxDI = new double[distCount + 1];
                fef.AxDJ = new double[distCount + 1];
                fef.AxPI = new double[pointCount + 1];
                fef.AxPJ = new double[pointCount + 1];
                int frameId = (int)link.Value[5];
                // The axial override is only used when the frame has both axial end releases at
                // −1. Any other value leaves the solver's axial end forces as they are.
                fef.AxOk = frameId > 0 &&
                    StructuralModelAnalysisBridge.GetFrameReleaseAxialI(frameId) == -1d &&
                    StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(frameId) == -1d;

                // Entries past PreCheckMaxCases are neither saved nor rewritten, so their table
                // values stay over the full length.
                for (int nLoad = 1; nLoad <= distCount && nLoad <= PreCheckMaxCases; nLoad++)
                {
                    fef.D1[nLoad] = LoadDDistance1[elementNumber, nLoad];
                    fef.D2[nLoad] = LoadDDistance2[elementNumber, nLoad];
                    fef.V1[nLoad] = LoadDValue1[elementNumber, nLoad];
                    fef.V2[nLoad] = LoadDValue2[elementNumber, nLoad];
                    fef.D3[nLoad] = LoadDDistance3[elementNumber, nLoad];
                    fef.D4[nLoad] = LoadDDistance4[elementNumber, nLoad];
                    fef.V3[nLoad] = LoadDValue3[elementNumber, nLoad];
                    fef.V4[nLoad] = LoadDValue4[elementNumber, nLoad];
                    int direction = LoadDDirection[elementNumber, nLoad];
                    int loadType = LoadDType[elementNumber, nLoad];
                    // Components are found with w = 1, so each arm helper scales by the load value
                    // itself.
                    double[] comps = RLDistComps(element, direction, 1d);
                    // A fresh zero array per load case collects the arm end forces. The gap arrays
                    // stay null unless a type-1 piece actually falls in a gap.
                    double[] armForces = new double[12];
                    double[] gapForces1 = null;
                    double[] gapForces2 = null;

                    double uniform = LoadDUniform[elementNumber, nLoad];
                    // The uniform part is taken out only on the arms and gaps. Its clear-span part
                    // stays in LoadDUniform unchanged, since uniform does not depend on position.
                    if (uniform != 0d)
                    {
                        if (armI > 0d)
                            RLAddArm(armForces, 0, length, loadType, comps, 0d, armI, uniform, uniform);
                        if (armJ > 0d)
                            RLAddArm(armForces, 1, length, loadType, comps, length - armJ, length, uniform, uniform);
                        if (gapI)
                            RLGapAdd(armForces, ref gapForces1, 0, length, loadType, comps, armI, faceI, uniform, uniform, armI, gapLengthI, gapFy1, gapFz1);
                        if (gapJ)
                            RLGapAdd(armForces, ref gapForces2, 1, length, loadType, comps, length - faceJ, length - armJ, uniform, uniform, length - faceJ, gapLengthJ, gapFy2, gapFz2);
                    }

                    // The second (3/4) trapezoid is cut into arm, gap and clear parts. The clear
                    // part is re-expressed over the clear length, measured from face I. Example:
                    // length 10, faceI 1, faceJ 1, and a load from 0 to 10 becomes 0..1 over a
                    // clear length of 8.
                    double value3 = LoadDValue3[elementNumber, nLoad];
                    double value4 = LoadDValue4[elementNumber, nLoad];
                    if (value3 != 0d || value4 != 0d)
                    {
                        // Table distances are fractions of the member length. Example: D3 = 0.2 on
                        // length 10 puts start3 at 2.
                        double start3 = LoadDDistance3[elementNumber, nLoad] * length;
                        double end3 = LoadDDistance4[elementNumber, nLoad] * length;
                        if (end3 > start3)
                        {
                            // Each piece that overlaps an arm or gap is cut at the zone edge. The
                            // load value at the cut is taken with RLInterp on the original
                            // trapezoid, so the pieces join without a jump.
                            if (armI > 0d && start3 < armI)
                            {
                                double upTo = Math.Min(end3, armI);
                                RLAddArm(armForces, 0, length, loadType, comps, start3, upTo, value3, RLInterp(upTo, start3, end3, value3, value4));
                            }
                            if (armJ > 0d && end3 > length - armJ)
                            {
                                double from = Math.Max(start3, length - armJ);
                                RLAddArm(armForces, 1, length, loadType, comps, from, end3, RLInterp(from, start3, end3, value3, value4), value4);
                            }
                            if (gapI && end3 > armI && start3 < faceI)
                            {
                                double from = Math.Max(start3, armI);
                                double upTo = Math.Min(end3, faceI);
                                RLGapAdd(armForces, ref gapForces1, 0, length, loadType, comps, from, upTo, RLInterp(from, start3, end3, value3, value4), RLInterp(upTo, start3, end3, value3, value4), armI, gapLengthI, gapFy1, gapFz1);
                            }
                            if (gapJ && end3 > length - faceJ && start3 < length - armJ)
                            {
                                double from = Math.Max(start3, length - faceJ);
                                double upTo = Math.Min(end3, length - armJ);
                                RLGapAdd(armForces, ref gapForces2, 1, length, loadType, comps, from, upTo, RLInterp(from, start3, end3, value3, value4), RLInterp(upTo, start3, end3, value3, value4), length - faceJ, gapLengthJ, gapFy2, gapFz2);
                            }
                            double clearFrom = Math.Max(start3, faceI);
                            double clearTo = Math.Min(end3, length - faceJ);
                            if (clearTo - clearFrom > CbPdTol)
                            {
                                // Example: length 10, faces 1 and 1, and a load rising from 0 at x
                                // 0 to 10 at x 10. The clear piece runs from 1 to 9, with values 1
                                // and 9, and is stored at clear-span distances 0 and 1.
                                LoadDValue3[elementNumber, nLoad] = RLInterp(clearFrom, start3, end3, value3, value4);
                                LoadDValue4[elementNumber, nLoad] = RLInterp(clearTo, start3, end3, value3, value4);
                                LoadDDistance3[elementNumber, nLoad] = (clearFrom - faceI) / clearLength;
                                LoadDDistance4[elementNumber, nLoad] = (clearTo - faceI) / clearLength;
                            }
                            else
                            {
                                // A clear piece shorter than CbPdTol drops its values to zero. Its
                                // distances are left as they were, since the zero values already
                                // remove it.
                                LoadDValue3[elementNumber, nLoad] = 0d;
                                LoadDValue4[elementNumber, nLoad] = 0d;
                            }
                        }
                    }

                    // The 1/2 trapezoid is cut the same way. Both pairs were read into locals
                    // before being rewritten, so the cuts use the original values.
                    double value1 = LoadDValue1[elementNumber, nLoad];
                    double value2 = LoadDValue2[elementNumber, nLoad];
                    if (value1 != 0d || value2 != 0d)
                    {
                        double start1 = LoadDDistance1[elementNumber, nLoad] * length;
                        double end1 = LoadDDistance2[elementNumber, nLoad] * length;
                        if (end1 > start1)
                        {
                            if (armI > 0d && start1 < armI)
                            {
                                double upTo = Math.Min(end1, armI);
                                RLAddArm(armForces, 0, length, loadType, comps, start1, upTo, value1, RLInterp(upTo, start1, end1, value1, value2));
                            }
                            if (armJ > 0d && end1 > length - armJ)
                            {
                                double from = Math.Max(start1, length - armJ);
                                RLAddArm(armForces, 1, length, loadType, comps, from, end1, RLInterp(from, start1, end1, value1, value2), value2);
                            }
                            if (gapI && end1 > armI && start1 < faceI)
                            {
                                double from = Math.Max(start1, armI);
                                double upTo = Math.Min(end1, faceI);
                                RLGapAdd(armForces, ref gapForces1, 0, length, loadType, comps, from, upTo, RLInterp(from, start1, end1, value1, value2), RLInterp(upTo, start1, end1, value1, value2), armI, gapLengthI, gapFy1, gapFz1);
                            }
                            if (gapJ && end1 > length - faceJ && start1 < length - armJ)
                            {
                                double from = Math.Max(start1, length - faceJ);
                                double upTo = Math.Min(end1, length - armJ);
                                RLGapAdd(armForces, ref gapForces2, 1, length, loadType, comps, from, upTo, RLInterp(from, start1, end1, value1, value2), RLInterp(upTo, start1, end1, value1, value2), length - faceJ, gapLengthJ, gapFy2, gapFz2);
                            }
                            double clearFrom = Math.Max(start1, faceI);
                            double clearTo = Math.Min(end1, length - faceJ);
                            if (clearTo - clearFrom > CbPdTol)
                            {
                                LoadDValue1[elementNumber, nLoad] = RLInterp(clearFrom, start1, end1, value1, value2);
                                LoadDValue2[elementNumber, nLoad] = RLInterp(clearTo, start1, end1, value1, value2);
                                LoadDDistance1[elementNumber, nLoad] = (clearFrom - faceI) / clearLength;
                                LoadDDistance2[elementNumber, nLoad] = (clearTo - faceI) / clearLength;
                            }
                            else
                            {
                                LoadDValue1[elementNumber, nLoad] = 0d;
                                LoadDValue2[elementNumber, nLoad] = 0d;
                            }
                        }
                    }

                    // The full-length axial shares are worked out from the saved fef copies,
                    // because the live 1/2 and 3/4 tables were rewritten above. value3 and value4
                    // still hold the originals. Each load is split between the two ends like a
                    // simply supported bar over the full length. The uniform part gives half to
                    // each end.
                    if (loadType == 1 && comps[0] != 0d)
                    {
                        double axialI = 0d;
                        double axialJ = 0d;
                        if (uniform != 0d)
                        {
                            axialI += uniform * length * 0.5;
                            axialJ += uniform * length * 0.5;
                        }
                        double trapFrom = fef.D3[nLoad] * length;
                        double trapTo = fef.D4[nLoad] * length;
                        if ((value3 != 0d || value4 != 0d) && trapTo > trapFrom)
                        {
                            double span = trapTo - trapFrom;
                            double resultant = (value3 + value4) * 0.5 * span;
                            double firstMoment = span * (trapFrom * (2d * value3 + value4) + trapTo * (value3 + 2d * value4)) / 6d;
                            axialJ += firstMoment / length;
                            axialI += resultant - firstMoment / length;
                        }
                        double linFrom = fef.D1[nLoad] * length;
                        double linTo = fef.D2[nLoad] * length;
                        double linValue1 = fef.V1[nLoad];
                        double linValue2 = fef.V2[nLoad];
                        if ((linValue1 != 0d || linValue2 != 0d) && linTo > linFrom)
                        {
                            double span = linTo - linFrom;
                            double resultant = (linValue1 + linValue2) * 0.5 * span;
                            double firstMoment = span * (linFrom * (2d * linValue1 + linValue2) + linTo * (linValue1 + 2d * linValue2)) / 6d;
                            axialJ += firstMoment / length;
                            axialI += resultant - firstMoment / length;
                        }
                        // The shares were found for a unit axial component, so they are scaled
                        // here by the actual axial component of the direction.
                        fef.AxDI[nLoad] = comps[0] * axialI;
                        fef.AxDJ[nLoad] = comps[0] * axialJ;
                    }

                    // Arm and gap forces are kept per case for RLFefToJointResults. They are also
                    // added into Tot, G1Tot and G2Tot over all cases, which RLFefToJointTotal
                    // uses.
                    fef.FD[nLoad] = armForces;
                    fef.FG1[nLoad] = gapForces1;
                    fef.FG2[nLoad] = gapForces2;
                    for (int n = 0; n < 12; n++)
                    {
                        fef.Tot[n] += armForces[n];
                        if (gapForces1 != null)
                            fef.G1Tot[n] += gapForces1[n];
                        if (gapForces2 != null)
                            fef.G2Tot[n] += gapForces2[n];
                    }
                }

                for (int nPoint = 1; nPoint <= pointCount && nPoint <= PreCheckMaxCases; nPoint++)
                {
                    fef.PD[nPoint] = LoadPDistance[elementNumber, nPoint];
                    fef.PV[nPoint] = LoadPValue[elementNumber, nPoint];
                    double pointValue = LoadPValue[elementNumber, nPoint];
                    double[] pointArm = new double[12];
                    double[] pointGap1 = null;
                    double[] pointGap2 = null;
                    if (pointValue != 0d)
                    {
                        // A point in the clear span keeps its value and is re-measured from face
                        // I. Example: length 10, faceI 1, clear length 8 and a point at 5 gives (5
                        // − 1) / 8 = 0.5. The ratio is clamped to 0..1.
                        double position = LoadPDistance[elementNumber, nPoint] * length;
                        int pointDirection = LoadPDirection[elementNumber, nPoint];
                        int pointType = LoadPType[elementNumber, nPoint];
                        double[] pointComps = RLDistComps(element, pointDirection, 1d);
                        // A 1e-9 band keeps a point load sitting exactly on an arm end or face in
                        // the clear span, rather than lumping it.
                        if (armI > 0d && position < armI - 1e-09)
                        {
                            RLAddArmPoint(pointArm, 0, length, pointType, pointComps, position, pointValue);
                            // Zeroing the table value removes the point from the clear-span solve.
                            // The arm end force in pointArm carries it instead, and
                            // RLEndClearLoads restores the value later.
                            LoadPValue[elementNumber, nPoint] = 0d;
                        }
                        else if (armJ > 0d && position > length - armJ + 1e-09)
                        {
                            RLAddArmPoint(pointArm, 1, length, pointType, pointComps, position, pointValue);
                            LoadPValue[elementNumber, nPoint] = 0d;
                        }
                        else if (gapI && position < faceI - 1e-09)
                        {
                            // A type-1 point in a gap goes to the gap chain's point-load array, at
                            // a position measured from the gap start. Other types are lumped on
                            // the arm end as if the gap were rigid.
                            if (pointType == 1)
                            {
                                pointGap1 = new double[12];
                                FrameLocalStiffness.GapPointLoad(pointGap1, gapLengthI, gapFy1, gapFz1, pointComps, position - armI, pointValue);
                            }
                            else
                                RLAddArmPoint(pointArm, 0, length, pointType, pointComps, position, pointValue);
                            LoadPValue[elementNumber, nPoint] = 0d;
                        }
                        else if (gapJ && position > length - faceJ + 1e-09)
                        {
                            if (pointType == 1)
                            {
                                pointGap2 = new double[12];
                                FrameLocalStiffness.GapPointLoad(pointGap2, gapLengthJ, gapFy2, gapFz2, pointComps, position - (length - faceJ), pointValue);
                            }
                            else
                                RLAddArmPoint(pointArm, 1, length, pointType, pointComps, position, pointValue);
                            LoadPValue[elementNumber, nPoint] = 0d;
                        }
                        else
                            LoadPDistance[elementNumber, nPoint] = Math.Min(1d, Math.Max(0d, (position - faceI) / clearLength));
                    }
                    // Axial shares use the original ratio in PD, so they split the load over the
                    // full member length. This holds even when the point was lumped.
                    if (pointValue != 0d)
                    {
                        int axialDirection = LoadPDirection[elementNumber, nPoint];
                        int axialType = LoadPType[elementNumber, nPoint];
                        double[] axialComps = RLDistComps(element, axialDirection, 1d);
                        if (axialType == 1 && axialComps[0] != 0d)
                        {
                            double ratio = fef.PD[nPoint];
                            fef.AxPI[nPoint] = axialComps[0] * pointValue * (1d - ratio);
                            fef.AxPJ[nPoint] = axialComps[0] * pointValue * ratio;
                        }
                    }

                    fef.FP[nPoint] = pointArm;
                    fef.PG1[nPoint] = pointGap1;
                    fef.PG2[nPoint] = pointGap2;
                    for (int n = 0; n < 12; n++)
                    {
                        fef.Tot[n] += pointArm[n];
                        if (pointGap1 != null)
                            fef.G1Tot[n] += pointGap1[n];
                        if (pointGap2 != null)
                            fef.G2Tot[n] += pointGap2[n];
                    }
                }

                // ElementL is overwritten with the clear length. The original is kept in fef.Lp
                // and put back by RLEndClearLoads.
                ElementL[element] = clearLength;
                // The entry is keyed by the 0-based element, the same key RLFefToJointTotal,
                // RLFefToJointResults and RLClearVectors look up.
                RLFef[element] = fef;
            }
        }

        /// <summary>
        /// Puts back the member lengths and the LoadD/LoadP tables saved by RLBeginClearLoads,
        /// which undoes the rewriting and the zeroed lumped point values. RLFef itself is not
        /// cleared, so its lumped forces stay available to the RLFefTo* methods until the next
        /// RLBeginClearLoads.
        /// </summary>
        private void RLEndClearLoads()
        {
            foreach (KeyValuePair<int, RLFefData> entry in RLFef)
            {
                int element = entry.Key;
                int elementNumber = element + 1;
                RLFefData fef = entry.Value;
                ElementL[element] = fef.Lp;
                // The loop bound comes from the saved array length, so exactly the entries
                // captured at begin time are restored, whatever LoadDNumber now holds.
                for (int nLoad = 1; nLoad < fef.D3.Length && nLoad <= PreCheckMaxCases; nLoad++)
                {
                    if (fef.D1 != null)
                    {
                        LoadDDistance1[elementNumber, nLoad] = fef.D1[nLoad];
                        LoadDDistance2[elementNumber, nLoad] = fef.D2[nLoad];
                        LoadDValue1[elementNumber, nLoad] = fef.V1[nLoad];
                        LoadDValue2[elementNumber, nLoad] = fef.V2[nLoad];
                    }
                    LoadDDistance3[elementNumber, nLoad] = fef.D3[nLoad];
                    LoadDDistance4[elementNumber, nLoad] = fef.D4[nLoad];
                    LoadDValue3[elementNumber, nLoad] = fef.V3[nLoad];
                    LoadDValue4[elementNumber, nLoad] = fef.V4[nLoad];
                }
                for (int nPoint = 1; nPoint < fef.PD.Length && nPoint <= PreCheckMaxCases; nPoint++)
                {
                    LoadPDistance[elementNumber, nPoint] = fef.PD[nPoint];
                    LoadPValue[elementNumber, nPoint] = fef.PV[nPoint];
                }
            }
        }

        /// <summary>
        /// Converts element k's total end forces from the clear-span solve into joint end forces.
        /// It folds in the gap chain and the rigid arms, then adds the lumped arm totals.
        /// TotApplied makes a second call for the same entry do nothing, so the forces are never
        /// added twice.
        /// </summary>
        private void RLFefToJointTotal(int k)
        {
            RLFefData fef;
            if (!RigidLinkMode || RLFef.Count == 0 || !RLFef.TryGetValue(k, out fef) || fef.TotApplied)
                return;
            fef.TotApplied = true;

            double armI, armJ;
            // Only the arm lengths are used here. The boolean result of RLArms is ignored, because
            // an RLFef entry already implies a rigid link.
            RLArms(k, out armI, out armJ);
            double[] forces = new double[12];
            for (int n = 0; n < 12; n++)
                forces[n] = ELforceEX[k, n];
            FrameLocalStiffness.GapChain chain;
            bool hasChain = RLChain.TryGetValue(k, out chain);
            if (hasChain)
                forces = chain.CombineLoads(forces, chain.CondGap1(fef.G1Tot), chain.CondGap2(fef.G2Tot), fef.UILoad = new double[chain.Int.Length]);
            FrameLocalStiffness.TransformLoadThroughRigidArms(forces, armI, armJ);
            for (int n = 0; n < 12; n++)
                ELforceEX[k, n] = forces[n] + fef.Tot[n];

            if (fef.AxOk)
            {
                int distCount = LoadDNumber[k + 1];
                int pointCount = LoadPNumber[k + 1];
                double correctionI = 0d;
                double correctionJ = 0d;
                if (hasChain)
                {
                    double axialI = 0d;
                    double axialJ = 0d;
                    for (int nLoad = 1; nLoad <= distCount && nLoad <= PreCheckMaxCases; nLoad++)
                    {
                        axialI += fef.AxDI[nLoad];
                        axialJ += fef.AxDJ[nLoad];
                    }
                    // Point entries are also capped by ELforceEXP's second dimension, so a point
                    // count larger than that array is cut short.
                    for (int nPoint = 1; nPoint <= pointCount && nPoint < ELforceEXP.GetLength(1) && nPoint <= PreCheckMaxCases; nPoint++)
                    {
                        axialI += fef.AxPI[nPoint];
                        axialJ += fef.AxPJ[nPoint];
                    }
                    // With a gap chain, the axial end terms are replaced outright by the
                    // full-length axial shares.
                    ELforceEX[k, 0] = axialI;
                    ELforceEX[k, 6] = axialJ;
                }
                else
                {
                    for (int nLoad = 1; nLoad <= distCount && nLoad <= PreCheckMaxCases; nLoad++)
                    {
                        // Without a chain, each case is corrected by the difference between its
                        // full-length axial share and the solver's clear-span axial plus its
                        // lumped arm axial. This is done so that only the axial part changes.
                        correctionI += fef.AxDI[nLoad] - ELforceEXD[k, nLoad, 0] - (fef.FD[nLoad] != null ? fef.FD[nLoad][0] : 0d);
                        correctionJ += fef.AxDJ[nLoad] - ELforceEXD[k, nLoad, 6] - (fef.FD[nLoad] != null ? fef.FD[nLoad][6] : 0d);
                    }
                    for (int nPoint = 1; nPoint <= pointCount && nPoint < ELforceEXP.GetLength(1) && nPoint <= PreCheckMaxCases; nPoint++)
                    {
                        correctionI += fef.AxPI[nPoint] - ELforceEXP[k, nPoint, 0] - (fef.FP[nPoint] != null ? fef.FP[nPoint][0] : 0d);
                        correctionJ += fef.AxPJ[nPoint] - ELforceEXP[k, nPoint, 6] - (fef.FP[nPoint] != null ? fef.FP[nPoint][6] : 0d);
                    }
                    ELforceEX[k, 0] += correctionI;
                    ELforceEX[k, 6] += correctionJ;
                }
            }
        }

        /// <summary>
        /// Per-case version of RLFefToJointTotal for the distributed and point end-force arrays.
        /// Each case combines only its own gap loads, and no UILoad is passed. ResApplied guards
        /// against a second pass on the same entry.
        /// </summary>
        private void RLFefToJointResults(int k)
        {
            RLFefData fef;
            if (!RigidLinkMode || RLFef.Count == 0 || !RLFef.TryGetValue(k, out fef) || fef.ResApplied)
                return;
            fef.ResApplied = true;

            double armI, armJ;
            RLArms(k, out armI, out armJ);
            int distCount = LoadDNumber[k + 1];
            int pointCount = LoadPNumber[k + 1];
            double[] forces = new double[12];
            FrameLocalStiffness.GapChain chain;
            bool hasChain = RLChain.TryGetValue(k, out chain);

            for (int nLoad = 1; nLoad <= distCount && nLoad <= PreCheckMaxCases; nLoad++)
            {
                for (int n = 0; n < 12; n++)
                    forces[n] = ELforceEXD[k, nLoad, n];
                if (hasChain)
                    forces = chain.CombineLoads(forces,
                        chain.CondGap1(nLoad < fef.FG1.Length ? fef.FG1[nLoad] : null),
                        chain.CondGap2(nLoad < fef.FG2.Length ? fef.FG2[nLoad] : null));
                FrameLocalStiffness.TransformLoadThroughRigidArms(forces, armI, armJ);
                for (int n = 0; n < 12; n++)
                    ELforceEXD[k, nLoad, n] = forces[n] + (nLoad < fef.FD.Length && fef.FD[nLoad] != null ? fef.FD[nLoad][n] : 0d);
                // Here the axial end terms of each case are replaced outright, with or without a
                // gap chain. The totals method instead applies a correction when there is no
                // chain.
                if (fef.AxOk)
                {
                    ELforceEXD[k, nLoad, 0] = fef.AxDI[nLoad];
                    ELforceEXD[k, nLoad, 6] = fef.AxDJ[nLoad];
                }
                // A fresh buffer is needed because CombineLoads may return a new array that
                // replaced forces.
                forces = new double[12];
            }

            for (int nPoint = 1; nPoint <= pointCount && nPoint < ELforceEXP.GetLength(1) && nPoint <= PreCheckMaxCases; nPoint++)
            {
                for (int n = 0; n < 12; n++)
                    forces[n] = ELforceEXP[k, nPoint, n];
                if (hasChain)
                    forces = chain.CombineLoads(forces,
                        chain.CondGap1(nPoint < fef.PG1.Length ? fef.PG1[nPoint] : null),
                        chain.CondGap2(nPoint < fef.PG2.Length ? fef.PG2[nPoint] : null));
                FrameLocalStiffness.TransformLoadThroughRigidArms(forces, armI, armJ);
                for (int n = 0; n < 12; n++)
                    ELforceEXP[k, nPoint, n] = forces[n] + (nPoint < fef.FP.Length && fef.FP[nPoint] != null ? fef.FP[nPoint][n] : 0d);
                if (fef.AxOk)
                {
                    ELforceEXP[k, nPoint, 0] = fef.AxPI[nPoint];
                    ELforceEXP[k, nPoint, 6] = fef.AxPJ[nPoint];
                }
                forces = new double[12];
            }
        }

        /// <summary>
        /// Builds element k's local displacements at the joints (ujOut) and on the clear span
        /// (ucOut). Both arrays are supplied by the caller and must hold 12 entries. The gap and
        /// face results are also left in rlGapU1, rlGapU2 and rlFaceU.
        /// </summary>
        private void RLClearVectors(int k, int iscolumn, int n1, int n2, double aI, double aJ, double[] ujOut, double[] ucOut)
        {
            double[] globalDisp = new double[12];
            for (int dof = 0; dof < 6; dof++)
            {
                // Node indices n1 and n2 are 0-based columns of UDispAll. The twelve global values
                // are turned into local ones through TLineElement.
                globalDisp[dof] = UDispAll[dof, n1];
                globalDisp[dof + 6] = UDispAll[dof, n2];
            }
            for (int row = 0; row < 12; row++)
            {
                double sum = 0d;
                for (int col = 0; col < 12; col++)
                    sum += TLineElement[k, row, col] * globalDisp[col];
                ujOut[row] = sum;
            }

            double[] faceDisp = (double[])ujOut.Clone();
            faceDisp[1] += aI * ujOut[5];
            faceDisp[2] -= aI * ujOut[4];
            faceDisp[7] -= aJ * ujOut[11];
            faceDisp[8] += aJ * ujOut[10];
            // The gap displacements are reset on every call, so a member without a chain does not
            // inherit the previous member's gap values.
            rlGapU1 = null;
            rlGapU2 = null;
            rlFaceU = faceDisp;

            FrameLocalStiffness.GapChain chain;
            if (RLChain.TryGetValue(k, out chain))
            {
                double[] clearDisp, gapDisp1, gapDisp2;
                RLFefData fef;
                RLFef.TryGetValue(k, out fef);
                // fef.UILoad is null when RLFef has no entry for k, or when RLFefToJointTotal has
                // not yet run for it.
                chain.Expand(faceDisp, fef != null ? fef.UILoad : null, out clearDisp, out gapDisp1, out gapDisp2);
                for (int n = 0; n < 12; n++)
                    ucOut[n] = Math.Round(clearDisp[n], 15);
                rlGapU1 = gapDisp1;
                rlGapU2 = gapDisp2;
            }
            else
            {
                // Without a chain the face displacements are mapped to the clear span through the
                // element's ConectivityMatrix, and both gap outputs stay null.
                for (int row = 0; row < 12; row++)
                {
                    double sum = 0d;
                    for (int col = 0; col < 12; col++)
                        sum += ConectivityMatrix[k, row, col] * faceDisp[col];
                    ucOut[row] = Math.Round(sum, 15);
                }
            }
        }

        /// <summary>
        /// Returns −1 for a point on arm I, 1 for one on arm J, and 0 on the span between them. The
        /// 1e-7 band keeps points at an arm end in zone 0. Example: Lp 10, aI 0.5: x 0.4 gives −1,
        /// and x 0.5 gives 0.
        /// </summary>
        private static int RLZone(double x, double Lp, double aI, double aJ)
        {
            if (aI > 0d && x < aI - 1e-07)
                return -1;
            else if (aJ > 0d && x > Lp - aJ + 1e-07)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// For every element, it turns the per-case, self-weight and point end forces with the
        /// transpose of ConectivityMatrix. It then builds FrameDisplacementL from the joint
        /// displacements. Rigid-linked elements get their arm and gap forces folded in, and their
        /// displacements taken at the clear span.
        /// </summary>
        public void AnalysisResultsPDelta()
        {
            FrameDisplacementL = new double[ElementNumberALL, 12];
            for (int element = 0; element < ElementNumberALL; element++)
            {
                int isColumn = 0;
                // The single & evaluates both sides, so FrameElement[element + 1] is read even
                // when itIsBeamAnalysis is 1.
                if (itIsBeamAnalysis != 1 & FrameElement[element + 1].LegacyType == 2)
                    isColumn = 1;
                int nodeI = ElementInode[element] - 1;
                int nodeJ = ElementJnode[element] - 1;
                double[,] connectivityT = new double[12, 12];
                double[,] connectivity = new double[12, 12];
                double[,] vector = new double[12, 1];

                // connectivityT receives the transpose of the element's ConectivityMatrix, while
                // connectivity receives it unchanged, since both sides use the same index order.
                for (int col = 0; col < 12; col++)
                {
                    for (int row = 0; row < 12; row++)
                    {
                        connectivityT[row, col] = ConectivityMatrix[element, col, row];
                        connectivity[col, row] = ConectivityMatrix[element, col, row];
                    }
                }

                for (int nLoad = 1; nLoad <= LoadDNumber[element + 1]; nLoad++)
                {
                    for (int n = 0; n < 12; n++)
                        vector[n, 0] = ELforceEXD[element, nLoad, n];
                    // MatrixMultiplication leaves its result in the shared MultiplyMatrix. Each
                    // result is copied out before the next call would overwrite it.
                    MatrixMultiplication(12, 12, 12, 1, connectivityT, vector);
                    for (int n = 0; n < 12; n++)
                        ELforceEXD[element, nLoad, n] = MultiplyMatrix[n, 0];
                }

                // The self-weight end forces are a single vector per element, not per case, so
                // they are transformed once.
                for (int n = 0; n < 12; n++)
                    vector[n, 0] = ELforceEXDself[element, n];
                MatrixMultiplication(12, 12, 12, 1, connectivityT, vector);
                for (int n = 0; n < 12; n++)
                    ELforceEXDself[element, n] = MultiplyMatrix[n, 0];

                for (int nPoint = 1; nPoint <= LoadPNumber[element + 1]; nPoint++)
                {
                    for (int n = 0; n < 12; n++)
                        vector[n, 0] = ELforceEXP[element, nPoint, n];
                    MatrixMultiplication(12, 12, 12, 1, connectivityT, vector);
                    for (int n = 0; n < 12; n++)
                        ELforceEXP[element, nPoint, n] = MultiplyMatrix[n, 0];
                }

                double armI, armJ;
                // RLFefToJointResults runs after the transpose step, so its arm transform and
                // lumped forces act on the already transformed end forces.
                if (RigidLinkMode && RLArms(element, out armI, out armJ))
                    RLFefToJointResults(element);

                double[] localDisp = new double[12];
                double[,] transformation = new double[12, 12];
                double[,] nodeDisp = new double[12, 1];
                for (int row = 0; row < 12; row++)
                {
                    for (int col = 0; col < 12; col++)
                        transformation[row, col] = TLineElement[element, row, col];
                }
                for (int dof = 0; dof < 6; dof++)
                {
                    nodeDisp[dof, 0] = UDispAll[dof, nodeI];
                    nodeDisp[dof + 6, 0] = UDispAll[dof, nodeJ];
                }
                MatrixMultiplication(12, 12, 12, 1, transformation, nodeDisp);
                for (int n = 0; n < 12; n++)
                    localDisp[n] = MultiplyMatrix[n, 0];
                for (int n = 0; n < 12; n++)
                    vector[n, 0] = localDisp[n];
                // The local joint displacements go through ConectivityMatrix to give
                // FrameDisplacementL for members without rigid links.
                MatrixMultiplication(12, 12, 12, 1, connectivity, vector);
                for (int n = 0; n < 12; n++)
                    FrameDisplacementL[element, n] = MultiplyMatrix[n, 0];

                double faceArmI, faceArmJ;
                // For rigid-linked members the value just computed is replaced by the clear-span
                // displacements from RLClearVectors.
                if (RigidLinkMode && RLArms(element, out faceArmI, out faceArmJ))
                {
                    double[] jointLocal = new double[12];
                    double[] clearLocal = new double[12];
                    RLClearVectors(element, isColumn, nodeI, nodeJ, faceArmI, faceArmJ, jointLocal, clearLocal);
                    for (int n = 0; n < 12; n++)
                        FrameDisplacementL[element, n] = clearLocal[n];
                }
            }
        }

        /// <summary>
        /// Drops all mesh-reaction data together, so MeshReactAvailable reports false until new
        /// data is stored or loaded.
        /// </summary>
        public static void ClearMeshReact()
        {
            MeshReactJoint = null;
            MeshReactXYZ = null;
            MeshReact = null;
            MeshReactCaseFilled = null;
            MeshReactModelFile = null;
        }

        /// <summary>
        /// Data tagged with a different model file name, compared ignoring case, counts as
        /// unavailable. So reactions left from another model are never used.
        /// </summary>
        public static bool MeshReactAvailable()
        {
            return MeshReactJoint != null && MeshReactXYZ != null && MeshReact != null && MeshReactCaseFilled != null &&
                MeshReactJoint.Length != 0 &&
                string.Equals(MeshReactModelFile, Myglobals.TheFileName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Stores one load case of base reactions for wall-mesh joints, taken from pr indexed [dof,
        /// solver order]. It also writes a diagnostic line comparing mesh and model reaction sums.
        /// </summary>
        private void StoreMeshJointReactions(double[,] pr)
        {
            int jointCount = StructuralModelAnalysisBridge.GetJointCount();
            List<int> meshJoints = new List<int>();
            HashSet<int> seenJoints = new HashSet<int>();

            if (JointMesh_G != null && JointOrder != null && NodeFixX != null && NodeFixRX != null)
            {
                for (int n = 1; n <= JointMesh.Number && n < JointMesh_G.Length; n++)
                {
                    int joint = JointMesh_G[n];
                    // Only joint numbers above the model's joint count, and inside JointOrder, are
                    // kept. A duplicate mesh entry is skipped by the HashSet.
                    if (!(joint > jointCount && joint < JointOrder.Length) || !seenJoints.Add(joint))
                        continue;
                    int order = JointOrder[joint] - 1;
                    if (order < 0 || order >= JointNumber || order >= NodeFixX.Length)
                        continue;
                    // A mesh joint is kept only when at least one of its six DOFs reports a
                    // reaction. Joints with no restraint get no row.
                    if (JointReportsReaction(order, 0) || JointReportsReaction(order, 1) || JointReportsReaction(order, 2) ||
                        JointReportsReaction(order, 3) || JointReportsReaction(order, 4) || JointReportsReaction(order, 5))
                        meshJoints.Add(joint);
                }
            }

            // The case dimension is at least PreCheckMaxCases and grows with the PNodeReactions
            // case count.
            int caseCapacity = Math.Max(PreCheckMaxCases, Globals.PNodeReactions != null ? Globals.PNodeReactions.GetLength(1) : 0);
            // Arrays are kept across calls while the joint list and case capacity stay the same,
            // so results of earlier cases survive. Any change reallocates them and clears all
            // earlier cases.
            bool sameLayout = MeshReactJoint != null && MeshReact != null && MeshReactCaseFilled != null &&
                MeshReactJoint.Length == meshJoints.Count && MeshReact.GetLength(1) == caseCapacity;
            if (sameLayout)
            {
                // The joint list must match in order as well as count. Any difference reallocates,
                // which also discards the stored coordinates.
                for (int row = 0; row < meshJoints.Count; row++)
                {
                    if (MeshReactJoint[row] != meshJoints[row])
                    {
                        sameLayout = false;
                        break;
                    }
                }
            }
            if (!sameLayout)
            {
                MeshReactJoint = meshJoints.ToArray();
                MeshReactXYZ = new double[meshJoints.Count, 3];
                MeshReact = new double[6, caseCapacity, meshJoints.Count];
                MeshReactCaseFilled = new bool[caseCapacity];
                for (int row = 0; row < meshJoints.Count; row++)
                {
                    // Coordinates are written only when the arrays are reallocated. Joint
                    // positions are treated as fixed for an unchanged layout.
                    MeshReactXYZ[row, 0] = JointXReal[meshJoints[row]];
                    MeshReactXYZ[row, 1] = JointYReal[meshJoints[row]];
                    MeshReactXYZ[row, 2] = JointZReal[meshJoints[row]];
                }
            }
            MeshReactModelFile = Myglobals.TheFileName;

            // The case stored is the currently selected distributed-load pattern.
            int loadCase = selectedLoadDPattern;
            // A pattern outside the case capacity stores nothing. The layout and file name have
            // already been updated by this point.
            if (loadCase < 0 || loadCase >= caseCapacity)
                return;

            double meshFx = 0d;
            double meshFy = 0d;
            double meshFz = 0d;
            for (int row = 0; row < meshJoints.Count; row++)
            {
                int order = JointOrder[meshJoints[row]] - 1;
                // A DOF that does not report a reaction is stored as zero, so its value never
                // enters the sums.
                MeshReact[0, loadCase, row] = JointReportsReaction(order, 0) ? pr[0, order] : 0d;
                MeshReact[1, loadCase, row] = JointReportsReaction(order, 1) ? pr[1, order] : 0d;
                MeshReact[2, loadCase, row] = JointReportsReaction(order, 2) ? pr[2, order] : 0d;
                MeshReact[3, loadCase, row] = JointReportsReaction(order, 3) ? pr[3, order] : 0d;
                MeshReact[4, loadCase, row] = JointReportsReaction(order, 4) ? pr[4, order] : 0d;
                MeshReact[5, loadCase, row] = JointReportsReaction(order, 5) ? pr[5, order] : 0d;
                meshFx += MeshReact[0, loadCase, row];
                meshFy += MeshReact[1, loadCase, row];
                meshFz += MeshReact[2, loadCase, row];
            }
            MeshReactCaseFilled[loadCase] = true;

            // The model sum covers joints 1 to the model count, which excludes the mesh joints, so
            // the logged total adds the two sums.
            double modelFx = 0d;
            double modelFy = 0d;
            double modelFz = 0d;
            for (int joint = 1; joint <= jointCount && joint < JointOrder.Length; joint++)
            {
                int order = JointOrder[joint] - 1;
                if (order < 0 || order >= JointNumber)
                    continue;
                if (JointReportsReaction(order, 0))
                    modelFx += pr[0, order];
                if (JointReportsReaction(order, 1))
                    modelFy += pr[1, order];
                if (JointReportsReaction(order, 2))
                    modelFz += pr[2, order];
            }

            // All sums are divided by TcProbeRatio before logging and are written with the
            // invariant culture.
            DiagLog(string.Format(CultureInfo.InvariantCulture,
                "MESHREACT case={0} meshRows={1} meshSumF=({2:G6},{3:G6},{4:G6}) modelJointSumF=({5:G6},{6:G6},{7:G6}) total=({8:G6},{9:G6},{10:G6}) kN",
                loadCase, meshJoints.Count,
                meshFx / TcProbeRatio, meshFy / TcProbeRatio, meshFz / TcProbeRatio,
                modelFx / TcProbeRatio, modelFy / TcProbeRatio, modelFz / TcProbeRatio,
                (meshFx + modelFx) / TcProbeRatio, (meshFy + modelFy) / TcProbeRatio, (meshFz + modelFz) / TcProbeRatio));

            // A failure while writing the equilibrium check is swallowed. The reactions stored
            // above stay in place.
            try
            {
                WriteWallBaseReactionEquilibrium(pr, loadCase);
            }
            catch
            {
            }
        }
    }
}
