/*
 * Spreads each slab (shell) load onto the beams along its edges, or onto the edge joints where no
 * beam lies, and then copies the results back to the structural model and sets frame end offsets.
 * InsertTwoWayCentroidStrips builds a closed 1-based polygon for a shell, computes one strip value
 * per edge, and sends each beam-matched edge to InsertLoadsFromSlabs. That method writes
 * trapezoidal records into the FrameElement load arrays. Every unmatched edge goes to
 * InsertLoadsFromSlabsJoints, which turns the trapezoid into two end reactions added to
 * JointPowerZ and JointPowerZs. SaveTransLoads reads those arrays and the slab-marked frame-part
 * records and maps them onto the whole frames. GetFramesEndOffsets sets the beam and column end
 * offsets on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    // ---------------- Analysis Model Class ----------------
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Splits one shell's load among its edges by centroid strip values. Beam-matched edges
        /// become distributed frame loads and the other edges become joint forces. Shells with
        /// fewer than three points are skipped and add nothing.
        /// </summary>
        private void InsertTwoWayCentroidStrips(int shellIndex)
        {
            int numPts = ShellPointNumbers[shellIndex];
            if (numPts < 3) return;

            // The lists are 1-based: index 0 is padding, indices 1..numPts hold the shell joints,
            // and index numPts+1 repeats point 1. Edge e therefore always runs from e to e+1 with
            // no wrap logic. For example, a 4-point shell gives lists of length 6.
            List<double> px = new List<double>{ 0 };
            List<double> py = new List<double>{ 0 };
            List<int> J = new List<int> { 0 };
            int j1 = ShellJointNo[shellIndex, 1];
            // The slab elevation comes from the first shell joint alone. Every beam below is
            // compared against this single Z.
            double slabElev = JointZReal[j1];
            for (int i = 1; i <= numPts; i++)
            {
                int j = ShellJointNo[shellIndex, i];
                px.Add(JointXReal[j]);
                py.Add(JointYReal[j]);
                J.Add(j);
            }
            px.Add(px[1]);
            py.Add(py[1]);
            J.Add(J[1]);

            double cx, cy;
            SlabLoadTransferEngine.ComputePolygonCentroid(px, py, numPts, out cx, out cy);

            // Both arrays are indexed by edge number 1..numPts. Slot 0 stays unused.
            double[] stripVal = new double[numPts + 1];
            bool[] edgeScheduled = new bool[numPts + 1];
            double grossArea = SlabLoadTransferEngine.ComputeShellPolygonArea(shellIndex);
            // Every strip value is scaled by the ratio of net to gross area. A gross area at or
            // below 1e-12 falls back to a factor of 1, which avoids a division by zero. For
            // example, net 18 and gross 20 give 0.9.
            double netScale = grossArea > 1e-12 ? SlabLoadTransferEngine.ComputeShellNetArea(shellIndex) / grossArea : 1.0;
            for (int e = 1; e <= numPts; e++)
                stripVal[e] = netScale * SlabLoadTransferEngine.CentroidStripVal(cx, cy, px[e], py[e], px[e + 1], py[e + 1]);

            // Only frames with LegacyType 1 and a valid first joint are tried. Only the first
            // joint's Z has to lie within TcAbsFloorN of the slab elevation, so the second joint
            // is not checked.
            for (int fi = 1; fi <= FrameNumber; fi++)
            {
                int ja = FrameElement[fi].FirstJoint;
                if (FrameElement[fi].LegacyType != 1 || ja < 1)
                    continue;
                if (Math.Abs(JointZReal[ja] - slabElev) > TcAbsFloorN)
                    continue;
                int jb = FrameElement[fi].SecondJoint;
                double beamAx = JointXReal[ja], beamAy = JointYReal[ja];
                double beamBx = JointXReal[jb], beamBy = JointYReal[jb];
                double tol = SlabLoadTransferEngine.ResolveFrameLateralTol(fi);

                int matched;
                double dist;
                if (!SlabLoadTransferEngine.TryMatchBeamToClosedPolygon(
                    beamAx, beamAy, beamBx, beamBy, px, py, numPts, tol, out matched, out dist))
                    continue;

                // The claim is recorded before any load is added. The edge is flagged so the joint
                // pass below does not load it a second time.
                SlabLoadTransferEngine.RegisterBeamClaim(fi, shellIndex, matched, dist);
                if (matched >= 1 && matched <= numPts)
                    edgeScheduled[matched] = true;

                double centroidQ = stripVal[matched];
                // An edge whose strip value is effectively zero still counts as scheduled. It is
                // not sent to the joints and contributes no load.
                if (Math.Abs(centroidQ) < 1e-15) continue;

                double d1, d2;
                // The matched edge is projected onto the beam, giving distances d1 and d2 along
                // it. The same strip value is passed at both ends, so the frame receives a uniform
                // load over that span.
                SlabLoadTransferEngine.ProjectEdgeOntoBeam(
                    beamAx, beamAy, beamBx, beamBy,
                    px[matched], py[matched], px[matched + 1], py[matched + 1],
                    out d1, out d2);
                InsertLoadsFromSlabs(shellIndex, fi, d1, d2, centroidQ, centroidQ);
            }

            // Edges no beam claimed send their strip value to the edge's two joints over the full
            // edge, using relative distances 0 to 1. The closing edge ends at J[1]. Edges shorter
            // than 1e-9 are skipped.
            for (int e = 1; e <= numPts; e++)
            {
                if (edgeScheduled[e]) continue;
                double q = stripVal[e];
                if (Math.Abs(q) < 1e-15) continue;
                double length = AmsDraw.Length2D(px[e], py[e], px[e + 1], py[e + 1]);
                if (length < 1e-9) continue;
                InsertLoadsFromSlabsJoints(shellIndex, J[e], J[e == numPts ? 1 : e + 1], length,
                    0.0, 1.0, q, q);
            }
        }

        /// <summary>
        /// Gives the load intensity at two distances along a frame. Type 1 shell loads vary with
        /// position: A*x+B*y+C*z+D is evaluated at the frame points at dis1 and dis2, then passed
        /// through the restriction and ShellUniformIntensity. For example, A=0.1, B=C=0 and D=2 at
        /// x=10 give 3 before those steps. Every other type uses ShellLoadUniform at both ends.
        /// Both outputs start at zero.
        /// </summary>
        private void ResolveAnalysisShellLoadEndIntensities(int shellIndex, int loadIndex, int frameIndex,
            double dis1, double dis2, out double intensity1, out double intensity2)
        {
            intensity1 = 0;
            intensity2 = 0;
            int shellType = ShellLoadType[shellIndex, loadIndex];
            if (shellType == 1)
            {
                double s1X, s1Y, s1Z, s2X, s2Y, s2Z;
                SlabLoadTransferEngine.FramePointAtDistance(frameIndex, dis1, out s1X, out s1Y, out s1Z);
                SlabLoadTransferEngine.FramePointAtDistance(frameIndex, dis2, out s2X, out s2Y, out s2Z);
                double val1 = SlabLoadTransferEngine.ApplyShellLoadRestriction(
                    ShellLoadA[shellIndex, loadIndex] * s1X
                    + ShellLoadB[shellIndex, loadIndex] * s1Y
                    + ShellLoadC[shellIndex, loadIndex] * s1Z
                    + ShellLoadD[shellIndex, loadIndex],
                    ShellLoadRestriction[shellIndex, loadIndex]);
                double val2 = SlabLoadTransferEngine.ApplyShellLoadRestriction(
                    ShellLoadA[shellIndex, loadIndex] * s2X
                    + ShellLoadB[shellIndex, loadIndex] * s2Y
                    + ShellLoadC[shellIndex, loadIndex] * s2Z
                    + ShellLoadD[shellIndex, loadIndex],
                    ShellLoadRestriction[shellIndex, loadIndex]);
                intensity1 = SlabLoadTransferEngine.ShellUniformIntensity(val1);
                intensity2 = SlabLoadTransferEngine.ShellUniformIntensity(val2);
            }
            else
            {
                double uVal = SlabLoadTransferEngine.ShellUniformIntensity(
                    ShellLoadUniform[shellIndex, loadIndex]);
                intensity1 = uVal;
                intensity2 = uVal;
            }
        }

        // overload that deal with frame element ----------------------
        private void InsertLoadsFromSlabs(int i, int j, double Dis1, double Dis2, double Val1, double Val2)
        {
            // Adds the slab's self-weight and shell loads to frame j as trapezoids between Dis1
            // and Dis2, each value scaled by the strip values Val1 and Val2. Spans shorter than
            // CbPdTol and zero-force segments are dropped before anything is written.
            SlabLoadTransferEngine.NormalizeSegment(ref Dis1, ref Dis2, ref Val1, ref Val2);
            if (Math.Abs(Dis2 - Dis1) < CbPdTol) return;
            if (SlabLoadTransferEngine.IsZeroForce(Val1, Val2)) return;
            // When the stored frame length is under CbPdTol, the bridge value is used instead.
            // This length feeds only AccountBeamTrapezoid.
            double length = FrameElement[j].Length;
            if (length < CbPdTol) length = StructuralModelAnalysisBridge.GetFrameLength(j);
            // Self-weight per area is the material WperV times the slab thickness. A missing slab
            // or material leaves w or wSlab at zero. Every self-weight product is then zero, and
            // IsZeroForce skips it.
            int SecStart = ShellSection[i];
            int MatID = 0;
            double wSlab = 0.0;
            double WModifier = 0.0;
            if (SlabStoreAccess.TryGetSlab(SecStart, out MIBEZO.Classes.StructuralSlab sl) && sl != null)
            {
                MatID = sl.MaterialIndex;
                wSlab = sl.Thickness;
                if (sl.Modifiers != null) WModifier = sl.Modifiers.Weight;
            }
            double w = MaterialStoreAccess.TryGetMaterial(MatID, out MIBEZO.Classes.StructuralMaterial ma) && ma != null ? ma.WperV : 0;
            // Two weight modifiers are multiplied: the per-shell ShellModifiersWeight (1 when i is
            // outside the array) and the slab's Modifiers.Weight. A zero in either is treated as
            // 1. For example, 0.9 and 0 give 0.9.
            double sWslab = i >= 0 && i < ShellModifiersWeight.Length ? ShellModifiersWeight[i] : 1.0;
            if (Math.Abs(sWslab) < 1E-15) sWslab = 1.0;
            double modFactor = Math.Abs(WModifier) < 1E-15 ? 1.0 : WModifier;
            double combinedMod = sWslab * modFactor;

            // Patterns are counted from 1 here but stored zero-based in LoadDPattern, hence j2 -
            // 1. Factor1 is SelfWeight times the modifiers, the unit weight, the thickness and
            // TcProbeRatio. For example, 1 × 1 × 25 × 0.2 gives 5 before the ratio.
            for (int j2 = 1; j2 <= Loads.Number; j2++) // at to all load case that make self weight
            {
                double Sw = LoadsStoreAccess.EnsureLoadPattern(j2).SelfWeight;
                if (Math.Abs(Sw) < 1E-15) continue;
                double Factor1 = Sw * combinedMod * w * wSlab * TcProbeRatio;
                if (SlabLoadTransferEngine.IsZeroForce(Val1 * Factor1, Val2 * Factor1)) continue;
                int count = 0;
                // check if there is previous load added
                int HowMuch = FrameElement[j].LoadDNumber;
                // Scans earlier slab-marked records (LoadDStyle > 0) for one with the same pattern
                // and direction 5. Its distances must match within 0.01 and its values within 3. A
                // count of 0 means none was found, because the records start at index 1.
                for (int c = 1; c <= HowMuch; c++)
                {
                    if (FrameElement[j].LoadDStyle[c] > 0)
                    {
                        if (FrameElement[j].LoadDPattern[c] == j2 - 1 & FrameElement[j].LoadDDirection[c] == 5 & Math.Abs(FrameElement[j].LoadDDistance1[c] - Dis1) <= 0.01 & Math.Abs(FrameElement[j].LoadDDistance2[c] - Dis2) <= 0.01 & Math.Abs(FrameElement[j].LoadDValue1[c] - (Val1 * Factor1)) <= 3 & Math.Abs(FrameElement[j].LoadDValue2[c] - (Val2 * Factor1)) <= 3)
                        { //add to the previous load
                            count = c;
                            break;
                        }
                    }
                }
                if (count == 0)
                {
                    // A new record is appended at LoadDNumber+1. LoadDStyle holds the shell index,
                    // which marks the record as slab-derived for SaveTransLoads. Distances 3 and 4
                    // repeat Dis2 and values 3 and 4 are zero, leaving a plain two-point
                    // trapezoid.
                    FrameElement[j].LoadDNumber = FrameElement[j].LoadDNumber + 1; // add new load
                    int k = FrameElement[j].LoadDNumber;
                    FrameElement[j].LoadDStyle[k] = i; // this load from Shell number i
                    FrameElement[j].LoadDType[k] = 1;
                    FrameElement[j].LoadDPattern[k] = j2 - 1; // Selfweight
                    FrameElement[j].LoadDDirection[k] = 5;
                    FrameElement[j].LoadDUniform[k] = 0;
                    FrameElement[j].LoadDValue1[k] = Val1 * Factor1;
                    FrameElement[j].LoadDValue2[k] = Val2 * Factor1;
                    FrameElement[j].LoadDValue3[k] = 0;
                    FrameElement[j].LoadDValue4[k] = 0;
                    FrameElement[j].LoadDDistance1[k] = Dis1;
                    FrameElement[j].LoadDDistance2[k] = Dis2;
                    FrameElement[j].LoadDDistance3[k] = Dis2;
                    FrameElement[j].LoadDDistance4[k] = Dis2;
                }
                else
                {
                    // A matching record keeps its distances and only has the new end values added.
                    FrameElement[j].LoadDValue1[count] = FrameElement[j].LoadDValue1[count] + Val1 * Factor1;
                    FrameElement[j].LoadDValue2[count] = FrameElement[j].LoadDValue2[count] + Val2 * Factor1;
                }
                // This is reported once per pattern, whether the load was merged or appended.
                SlabLoadTransferEngine.AccountBeamTrapezoid(i, length, Dis1, Dis2, Val1, Val2, Factor1);
            }

            // The second pass covers each shell load not marked type -1. The pattern is stored as
            // given, without the -1 shift. The end values are the strip values times the end
            // intensities.
            int NShellLoadI = ShellLoadNumber[i];
            for (int j2 = 1; j2 <= NShellLoadI; j2++)
            {
                if (ShellLoadType[i, j2] == -1) continue; // done
                int pattern = ShellLoadPattern[i, j2];
                int shellDir = ShellLoadDirection[i, j2];
                double val1, val2;
                ResolveAnalysisShellLoadEndIntensities(i, j2, j, Dis1, Dis2, out val1, out val2);
                if (SlabLoadTransferEngine.IsZeroForce(Val1 * val1, Val2 * val2)) continue;

                int count2 = 0;
                int HowMuch2 = FrameElement[j].LoadDNumber;
                for (int c = 1; c <= HowMuch2; c++)
                {
                    if (FrameElement[j].LoadDStyle[c] > 0)
                    {
                        // The match rule is the same as in the self-weight pass, but it compares
                        // this shell load's own pattern and direction.
                        if (FrameElement[j].LoadDPattern[c] == pattern & FrameElement[j].LoadDDirection[c] == shellDir & Math.Abs(FrameElement[j].LoadDDistance1[c] - Dis1) <= 0.01 & Math.Abs(FrameElement[j].LoadDDistance2[c] - Dis2) <= 0.01 & Math.Abs(FrameElement[j].LoadDValue1[c] - (Val1 * val1)) <= 3 & Math.Abs(FrameElement[j].LoadDValue2[c] - (Val2 * val2)) <= 3)
                        { //add to the previous load
                            count2 = c;
                            break;
                        }
                    }
                }
                if (count2 == 0)
                {
                    FrameElement[j].LoadDNumber = FrameElement[j].LoadDNumber + 1; // add new load
                    int k = FrameElement[j].LoadDNumber;
                    FrameElement[j].LoadDStyle[k] = i; // this load from Shell number i
                    FrameElement[j].LoadDPattern[k] = pattern;
                    FrameElement[j].LoadDDirection[k] = shellDir;
                    FrameElement[j].LoadDType[k] = 1;
                    FrameElement[j].LoadDUniform[k] = 0;
                    FrameElement[j].LoadDValue1[k] = Val1 * val1;
                    FrameElement[j].LoadDValue2[k] = Val2 * val2;
                    FrameElement[j].LoadDValue3[k] = 0;
                    FrameElement[j].LoadDValue4[k] = 0;
                    FrameElement[j].LoadDDistance1[k] = Dis1;
                    FrameElement[j].LoadDDistance2[k] = Dis2;
                    FrameElement[j].LoadDDistance3[k] = Dis2;
                    FrameElement[j].LoadDDistance4[k] = Dis2;
                }
                else
                {
                    FrameElement[j].LoadDValue1[count2] = FrameElement[j].LoadDValue1[count2] + Val1 * val1;
                    FrameElement[j].LoadDValue2[count2] = FrameElement[j].LoadDValue2[count2] + Val2 * val2;
                }
                // Only direction 1 or 5 shell loads are reported, using the mean of the two end
                // intensities.
                if (shellDir == 1 || shellDir == 5)
                    SlabLoadTransferEngine.AccountBeamTrapezoid(
                        i, length, Dis1, Dis2, Val1, Val2, 0.5 * (val1 + val2));
            }
        }

        // overload that deal with frame elements as the length --------------------
        private void InsertLoadsFromSlabsJoints(int i, int j1, int j2, double length, double Dis1, double Dis2, double Val1, double Val2)
        {
            // Converts a trapezoidal load along edge j1→j2 into two vertical reactions at its
            // joints, treating the edge as a simply supported span. Dis1 and Dis2 arrive as
            // fractions 0..1. They are swapped together with their values so that Dis1 ≤ Dis2,
            // then scaled to absolute lengths.
            if (Dis2 < Dis1) { double d = Dis1; double v = Val1; Dis1 = Dis2; Val1 = Val2; Dis2 = d; Val2 = v; }
            Dis1 = Dis1 * length;
            Dis2 = Dis2 * length;
            // find the self weight
            int SecStart = ShellSection[i];
            // The self-weight inputs and the zero-modifier fallbacks match the frame overload, so
            // both paths give the same factor for a shell.
            int MatID = 0;
            double wSlab = 0.0;
            double WModifier = 0.0;
            if (SlabStoreAccess.TryGetSlab(SecStart, out MIBEZO.Classes.StructuralSlab sl) && sl != null)
            {
                MatID = sl.MaterialIndex;
                wSlab = sl.Thickness;
                if (sl.Modifiers != null) WModifier = sl.Modifiers.Weight;
            }
            double w = MaterialStoreAccess.TryGetMaterial(MatID, out MIBEZO.Classes.StructuralMaterial ma) && ma != null ? ma.WperV : 0;
            double sWslab = i >= 0 && i < ShellModifiersWeight.Length ? ShellModifiersWeight[i] : 1.0;
            if (Math.Abs(sWslab) < 1E-15) sWslab = 1.0;
            double modFactor = Math.Abs(WModifier) < 1E-15 ? 1.0 : WModifier;
            double combinedMod = sWslab * modFactor;
            for (int j = 1; j <= Loads.Number; j++) // at to all load case that make self weight
            {
                double Sw = LoadsStoreAccess.EnsureLoadPattern(j).SelfWeight;
                if (Sw == 0) continue;
                // The factor is assembled in two steps so that a zero weight or modifier product
                // is skipped before the thickness is applied.
                double Factor1 = Sw * combinedMod * w;
                if (Factor1 == 0) continue;
                Factor1 = Factor1 * wSlab * TcProbeRatio;
                double P1 = 0;
                double P2 = 0;
                // convert the trapizoid load to two point loads
                double q1 = (-Val1) * Factor1;
                double q2 = (-Val2) * Factor1;
                if (q1 == 0 && q2 == 0) continue;
                double Deltaa = Dis2 - Dis1;
                double Fr = ((q1 + q2) * Deltaa) / 2;
                double r = Deltaa / 3 * ((2 * q2 + q1) / (q1 + q2)) + Dis1;
                double q1dist = length - r;
                // When the ends have opposite signs, q1+q2 can be zero, so the single-centroid r
                // above is not used. The load is instead split at its zero crossing into two
                // triangles of lengths |q1|Δ/(|q1|+|q2|) and |q2|Δ/(|q1|+|q2|). For example,
                // q1=−6, q2=3 and Δ=3 give 2 and 1.
                if (q1 * q2 < 0)
                {
                    double q1U = Math.Abs(q1);
                    double q2U = Math.Abs(q2);
                    double DeltaU = (q1U * Deltaa) / (q1U + q2U);
                    double DeltaU2 = (q2U * Deltaa) / (q1U + q2U);
                    double r1U = DeltaU / 3 + Dis1; // start trapz is negative
                    // The first triangle peaks at Dis1, so its centroid lies at a third of its
                    // length. The second triangle peaks at Dis2, so its centroid lies two thirds
                    // into its own length.
                    double r2U = DeltaU + Dis1 + 2 * DeltaU2 / 3;
                    double r1UL = length - r1U;
                    double r2UL = length - r2U;
                    double U1 = q1 * DeltaU * r1UL / (2 * length) + q2 * DeltaU2 * r2UL / (2 * length);
                    double U2 = q1 * DeltaU * r1U / (2 * length) + q2 * DeltaU2 * r2U / (2 * length);
                    // In the self-weight pass, only negative split reactions are added. The
                    // shell-load pass below adds both signs.
                    if (U1 < 0) P1 = P1 + U1;
                    if (U2 < 0) P2 = P2 + U2;
                }
                else
                {
                    P1 = P1 + Fr * q1dist / length;
                    P2 = P2 + Fr * r / length;
                }
                // Reactions are added to both JointPowerZs and JointPowerZ in column j−1, matching
                // the zero-based pattern shift. The ref locals index each cell once.
                ref double sumPowZ1 = ref JointPowerZs[j1, j - 1];
                sumPowZ1 = sumPowZ1 + P1;
                ref double sumPowZ2 = ref JointPowerZs[j2, j - 1];
                sumPowZ2 = sumPowZ2 + P2;
                ref double jointPowZ1 = ref JointPowerZ[j1, j - 1];
                jointPowZ1 = jointPowZ1 + P1;
                ref double jointPowZ2 = ref JointPowerZ[j2, j - 1];
                jointPowZ2 = jointPowZ2 + P2;
                SlabLoadTransferEngine.AccountJointForce(P1, P2);
                
            }
            int NShellLoadI = ShellLoadNumber[i];
            for (int j = 1; j <= NShellLoadI; j++)
            {
                if (ShellLoadType[i, j] == -1) continue; // done
                int j3 = ShellLoadPattern[i, j];
                int shellDir = ShellLoadDirection[i, j];
                double val1, val2;
                // Type 1 loads are evaluated at the two joint positions read from the bridge, not
                // at Dis1 and Dis2. Other types use ShellLoadUniform times TcProbeRatio directly,
                // rather than ShellUniformIntensity as in the frame overload.
                if (ShellLoadType[i, j] == 1)
                {
                    double jx1 = StructuralModelAnalysisBridge.GetX(j1), jy1 = StructuralModelAnalysisBridge.GetY(j1), jz1 = StructuralModelAnalysisBridge.GetZ(j1);
                    double jx2 = StructuralModelAnalysisBridge.GetX(j2), jy2 = StructuralModelAnalysisBridge.GetY(j2), jz2 = StructuralModelAnalysisBridge.GetZ(j2);
                    val1 = SlabLoadTransferEngine.ApplyShellLoadRestriction(
                        ShellLoadA[i, j] * jx1 + ShellLoadB[i, j] * jy1 + ShellLoadC[i, j] * jz1 + ShellLoadD[i, j],
                        ShellLoadRestriction[i, j]);
                    val2 = SlabLoadTransferEngine.ApplyShellLoadRestriction(
                        ShellLoadA[i, j] * jx2 + ShellLoadB[i, j] * jy2 + ShellLoadC[i, j] * jz2 + ShellLoadD[i, j],
                        ShellLoadRestriction[i, j]);
                    val1 = SlabLoadTransferEngine.ShellUniformIntensity(val1);
                    val2 = SlabLoadTransferEngine.ShellUniformIntensity(val2);
                }
                else
                {
                    val1 = val2 = ShellLoadUniform[i, j] * TcProbeRatio;
                }
                
                // Only direction 1 or 5 shell loads become joint forces. Loads in any other
                // direction add nothing in this pass.
                if (shellDir == 1 || shellDir == 5)
                {
                    double P1 = 0;
                    double P2 = 0;
                    double q1 = (-Val1) * val1;
                    double q2 = (-Val2) * val2;
                    if (q1 == 0 && q2 == 0) continue;
                    double Deltaa = Dis2 - Dis1;
                    double Fr = ((q1 + q2) * Deltaa) / 2;
                    double r = Deltaa / 3 * ((2 * q2 + q1) / (q1 + q2)) + Dis1;
                    double q1dist = length - r;
                    if (q1 * q2 < 0)
                    {
                        double q1U = Math.Abs(q1);
                        double q2U = Math.Abs(q2);
                        double DeltaU = (q1U * Deltaa) / (q1U + q2U);
                        double DeltaU2 = (q2U * Deltaa) / (q1U + q2U);
                        double r1U = DeltaU / 3 + Dis1; // start trapz is negative
                        double r2U = DeltaU + Dis1 + 2 * DeltaU2 / 3;
                        double r1UL = length - r1U;
                        double r2UL = length - r2U;
                        double U1 = q1 * DeltaU * r1UL / (2 * length) + q2 * DeltaU2 * r2UL / (2 * length);
                        double U2 = q1 * DeltaU * r1U / (2 * length) + q2 * DeltaU2 * r2U / (2 * length);
                        // Unlike the self-weight pass, both signs of the split reactions are kept
                        // here.
                        P1 = P1 + U1;
                        P2 = P2 + U2;
                    }
                    else
                    {
                        P1 = P1 + Fr * q1dist / length;
                        P2 = P2 + Fr * r / length;
                    }
                    // The column is the shell load's pattern j3 as stored, with no shift.
                    ref double sumPowZ1 = ref JointPowerZs[j1, j3];
                    sumPowZ1 = sumPowZ1 + P1;
                    ref double sumPowZ2 = ref JointPowerZs[j2, j3];
                    sumPowZ2 = sumPowZ2 + P2;
                    ref double jointPowZ1 = ref JointPowerZ[j1, j3];
                    jointPowZ1 = jointPowZ1 + P1;
                    ref double jointPowZ2 = ref JointPowerZ[j2, j3];
                    jointPowZ2 = jointPowZ2 + P2;
                    SlabLoadTransferEngine.AccountJointForce(P1, P2);
                }
            }
        }

        /// <summary>
        /// Writes the slab-derived distributed loads of the split frame parts back onto the
        /// original frames (distances rescaled to the whole frame length), then stores the
        /// accumulated joint powers JointPowerZ/JointPowerZs.
        /// </summary>
        private void SaveTransLoads()
        {
            // ── Per-member distributed loads from frame parts ──
            for (int fi = 1; fi <= StructuralModelAnalysisBridge.GetFrameCount(); fi++)
            {
                // The frame's loads are cleared first. New records are then numbered after
                // whatever count the bridge reports.
                AmsDraw.DeleteAllLoadsFromFrame1(fi);
                int Ndist = StructuralModelAnalysisBridge.GetFrameLoadDNumber(fi);
                double Length = StructuralModelAnalysisBridge.GetFrameLength(fi);
                // A non-positive stored length falls back to the 3D distance between the frame's
                // joints. A frame whose length is still non-positive is skipped.
                if (Length <= 0)
                {
                    int j1f = StructuralModelAnalysisBridge.GetFrameFirstJoint(fi), j2f = StructuralModelAnalysisBridge.GetFrameSecondJoint(fi);
                    if (j1f > 0 && j2f > 0)
                        Length = Math.Sqrt(Math.Pow(StructuralModelAnalysisBridge.GetX(j1f) - StructuralModelAnalysisBridge.GetX(j2f), 2) + Math.Pow(StructuralModelAnalysisBridge.GetY(j1f) - StructuralModelAnalysisBridge.GetY(j2f), 2) + Math.Pow(StructuralModelAnalysisBridge.GetZ(j1f) - StructuralModelAnalysisBridge.GetZ(j2f), 2));
                }
                if (Length <= 0) continue;
                // Parts are walked in FrameParts order, and runningLen is the summed length of
                // earlier parts. A part's relative distance becomes (runningLen +
                // d·partLen)/Length on the whole frame. For example, parts of 3 and 2 (Length 5)
                // with a load at 0..0.5 on the second part map to 0.6..0.8.
                double runningLen = 0;
                for (int r = 1; r <= FramePartsN[fi]; r++)
                {
                    int pid = FrameParts[fi, r];
                    if (FrameElement[pid] == null) continue;
                    double partLen = FrameElement[pid].Length;
                    for (int c = 1; c <= FrameElement[pid].LoadDNumber; c++)
                    {
                        // Only slab-marked records are copied. Records with zero end values and a
                        // near-zero uniform value are skipped, as are spans shorter than CbPdTol
                        // after rescaling.
                        if (FrameElement[pid].LoadDStyle[c] <= 0) continue;
                        if (SlabLoadTransferEngine.IsZeroForce(FrameElement[pid].LoadDValue1[c], FrameElement[pid].LoadDValue2[c])
                            && Math.Abs(FrameElement[pid].LoadDUniform[c]) < 1e-9) continue;
                        double d1f = (runningLen + FrameElement[pid].LoadDDistance1[c] * partLen) / Length;
                        double d2f = (runningLen + FrameElement[pid].LoadDDistance2[c] * partLen) / Length;
                        if (Math.Abs(d2f - d1f) < CbPdTol) continue;
                        Ndist++;
                        StructuralModelAnalysisBridge.SetFrameDistributedLoad(
                            fi, Ndist,
                            FrameElement[pid].LoadDPattern[c],
                            FrameElement[pid].LoadDType[c],
                            FrameElement[pid].LoadDDirection[c],
                            FrameElement[pid].LoadDStyle[c],
                            FrameElement[pid].LoadDUniform[c],
                            FrameElement[pid].LoadDValue1[c], FrameElement[pid].LoadDValue2[c],
                            FrameElement[pid].LoadDValue3[c], FrameElement[pid].LoadDValue4[c],
                            (runningLen + FrameElement[pid].LoadDDistance1[c] * partLen) / Length,
                            (runningLen + FrameElement[pid].LoadDDistance2[c] * partLen) / Length,
                            (runningLen + FrameElement[pid].LoadDDistance3[c] * partLen) / Length,
                            (runningLen + FrameElement[pid].LoadDDistance4[c] * partLen) / Length);
                    }
                    // runningLen grows only after all of a part's loads are mapped, so every load
                    // uses the offset of the parts before it.
                    runningLen += partLen;
                }
                StructuralModelMutationService.CommitFrame(fi);
            }

            // ── Per-joint force powers ──
            EnsureJointLoadScratchCapacity(Math.Max(JointNumber, StructuralModelAnalysisBridge.GetJointCount()), Loads.Number);
            int jLimit = Math.Min(StructuralModelAnalysisBridge.GetJointCount(), JointPowerZ.GetLength(0) - 1);
            int pLimit = Math.Min(Loads.Number, JointPowerZ.GetLength(1) - 1);
            for (int ji = 1; ji <= jLimit; ji++)
                for (int p = 0; p <= pLimit; p++)
                {
                    StructuralModelAnalysisBridge.SetPowerZ(ji, p, JointPowerZ[ji, p]);
                    StructuralModelAnalysisBridge.SetPowerZs(ji, p, JointPowerZs[ji, p]);
                }
        }
        /// <summary>
        /// Computes EndOffset I/J for beams from the columns below their ends, and the top (J) offset
        /// for columns from the beams connected at their top joint.
        /// Frames that already have an offset along their length are only committed.
        /// </summary>
        public void GetFramesEndOffsets()
        {
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                if (!StructuralModelAnalysisBridge.TryGetFrame(i, out MIBEZO.Classes.StructuralFrameElement fr)) continue;
                // A frame with a nonzero along-length offset keeps its existing offsets.
                if (StructuralModelAnalysisBridge.GetFrameEndOffsetAlongLength(i) != 0) { StructuralModelMutationService.CommitFrame(i); continue; }

                StructuralModelAnalysisBridge.SetFrameEndOffsetI(i, 0.0);
                StructuralModelAnalysisBridge.SetFrameEndOffsetJ(i, 0.0);

                int type = StructuralModelAnalysisBridge.GetFrameType(i);
                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);

                double x1 = StructuralModelAnalysisBridge.GetX(j1), y1 = StructuralModelAnalysisBridge.GetY(j1), z1 = StructuralModelAnalysisBridge.GetZ(j1);
                double x2 = StructuralModelAnalysisBridge.GetX(j2), y2 = StructuralModelAnalysisBridge.GetY(j2), z2 = StructuralModelAnalysisBridge.GetZ(j2);

                if (type == 1) // Beam
                {
                    double offI = AutoOffsetBeamEndFromColumnBelow(i, j1, x1, y1, z1, x2, y2, z2);
                    double offJ = AutoOffsetBeamEndFromColumnBelow(i, j2, x2, y2, z2, x1, y1, z1);

                    // Offsets are rounded to one decimal, with halves away from zero. For example,
                    // 150.25 becomes 150.3.
                    StructuralModelAnalysisBridge.SetFrameEndOffsetI(i, Math.Round(offI, 1, MidpointRounding.AwayFromZero));
                    StructuralModelAnalysisBridge.SetFrameEndOffsetJ(i, Math.Round(offJ, 1, MidpointRounding.AwayFromZero));
                }
                else if (type == 2) // Column
                {
                    double offJ = AutoOffsetColumnTopFromBeams(i, j2, x1, y1, z1, x2, y2, z2);
                    StructuralModelAnalysisBridge.SetFrameEndOffsetJ(i, Math.Round(offJ, 1, MidpointRounding.AwayFromZero));
                }
                StructuralModelMutationService.CommitFrame(i);
            }
        }

        /// <summary>
        /// Offset at a beam end from the column below it.
        /// </summary>
        private double AutoOffsetBeamEndFromColumnBelow(int beamFrame, int joint, double jx, double jy, double jz, double otherX, double otherY, double otherZ)
        {
            return FrameConnectivityEndOffsets.BeamEndOffsetFromColumnBelowMm(beamFrame, joint, jx, jy, jz, otherX, otherY, otherZ);
        }

        private double AutoOffsetColumnTopFromBeams(int colFrame, int topJoint, double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // Takes the largest value over the type-1 beams at the top joint, scaled by
            // TcProbeRatio. It returns 0 when the column's local axes cannot be formed or when no
            // beam qualifies.
            double offsetNeg = 0.0;
            double angC = StructuralModelAnalysisBridge.GetFrameRotateAngle(colFrame);
            if (!FrameConnectivityEndOffsets.TryCsiLocal23(x1, y1, z1, x2, y2, z2, true, angC, out double fX, out double fY, out double fZ,
                out double j_ux, out double j_uy, out double j_uz, out double j_vx, out double j_vy, out double j_vz))
                return 0.0;

            int beamCount = StructuralModelAnalysisBridge.GetBeamConnectionCount(topJoint);
            for (int b = 1; b <= beamCount; b++)
            {
                int bm = StructuralModelAnalysisBridge.GetConnectedFrameIndex(topJoint, b);
                if (StructuralModelAnalysisBridge.GetFrameType(bm) != 1) continue;
                if (!FrameConnectivityEndOffsets.TryGetSectionBD(StructuralModelAnalysisBridge.GetFrameSection(bm), out double B, out double D)) continue;
                int bj1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(bm);
                int bj2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(bm);
                double bx1 = StructuralModelAnalysisBridge.GetX(bj1), by1 = StructuralModelAnalysisBridge.GetY(bj1);
                double bx2 = StructuralModelAnalysisBridge.GetX(bj2), by2 = StructuralModelAnalysisBridge.GetY(bj2);

                double dx = bx2 - bx1, dy = by2 - by1;
                double dist = Math.Sqrt(dx * dx + dy * dy);
                // Beams whose plan length is below MechPivotTol, such as vertical members, have no
                // plan direction and are skipped.
                if (dist < MechPivotTol) continue;

                // The beam axis is its plan direction only. Z is zero, so the slope of a beam does
                // not change the result.
                double axX = dx / dist, axY = dy / dist, axZ = 0.0;

                double dotU = axX * j_ux + axY * j_uy + axZ * j_uz;
                double dotV = axX * j_vx + axY * j_vy + axZ * j_vz;
                double n = Math.Sqrt(dotU * dotU + dotV * dotV);
                // After normalization, dotU² + dotV² = 1. The larger square therefore lies between
                // 0.5 and 1.
                if (n > MechPivotTol) { dotU /= n; dotV /= n; }

                double angB = StructuralModelAnalysisBridge.GetFrameRotateAngle(bm);
                double rad = angB * Math.PI / 180.0;
                double cosB = Math.Cos(rad);
                double sinB = Math.Sin(rad);

                double colR = 0.5 * Math.Max(B, 0.0);
                // The beam rotation blends between depth and half width. At 0° the value is D, and
                // at 90° it is B/2. For example, D=600 and B=300 at 90° give 150, multiplied by
                // the projection factor.
                double val = Math.Max(dotU * dotU, dotV * dotV) * (Math.Max(D, 0.0) * cosB * cosB + colR * sinB * sinB);

                if (val > offsetNeg) offsetNeg = val;
            }
            return offsetNeg * TcProbeRatio;
        }

        private static double RayToRectFaceMeters(
            double ux, double uy, double uz,
            double e2x, double e2y, double e2z,
            double e3x, double e3y, double e3z,
            double B, double D)
        {
            // For a unit u, this returns the distance from the rectangle centre to its boundary
            // along u. Half-extents are D/2 along e2 and B/2 along e3. The exit parameter is t =
            // max(|u·e2|/half2, |u·e3|/half3), and the result is 1/t. For example, half2=0.3 and
            // half3=0.15 with u along e2 give 0.3.
            double half2 = Math.Max(D, 0.0) * 0.5;
            double half3 = Math.Max(B, 0.0) * 0.5;
            // If both half-extents are below CbPdTol, the section has no size and the result is
            // zero.
            if (half2 < CbPdTol && half3 < CbPdTol) return 0.0;
            double p2 = Math.Abs(ux * e2x + uy * e2y + uz * e2z);
            double p3 = Math.Abs(ux * e3x + uy * e3y + uz * e3z);
            // An extent below tolerance is ignored by contributing a zero ratio.
            double tt2 = half2 > CbPdTol ? p2 / half2 : 0.0;
            double tt3 = half3 > CbPdTol ? p3 / half3 : 0.0;
            double tMax = Math.Max(tt2, tt3);
            // A direction with almost no component along either axis returns the larger
            // half-extent instead of a huge 1/t.
            if (tMax < MechPivotTol) return Math.Max(half2, half3);
            return 1.0 / tMax;
        }
    }
}
