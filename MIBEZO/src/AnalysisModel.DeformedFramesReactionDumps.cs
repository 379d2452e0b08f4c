/*
 * Builds deformed frame shapes for drawing and writes diagnostic text about support reactions.
 * TryDeformedFrameWorld combines a frame's end-joint coordinates, the station results in the
 * bridge's FrameResults cache and the joint translations in Globals.UDispAll into scaled world
 * points. When station results are not usable, it falls back to a two-point line from joint
 * displacements alone. TryCsiLocal23 builds an orthonormal local axis triad for a member. The
 * three dump methods do nothing unless the AMS_REACT_DUMP environment variable names a file. The
 * equilibrium dump replaces that file while the other two append to it, so it must run first for
 * their output to survive.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using System.Text;

using MIBEZO.Core.Model;
namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        // Local axes of a frame member: 1 along the member, 2 from a global
        // reference (X for columns, Z otherwise) rotated by rotateDeg, 3 = 1 x 2.
        private static bool TryCsiLocal23(double xI, double yI, double zI, double xJ, double yJ, double zJ, bool isColumn, double rotateDeg,
            out double e1x, out double e1y, out double e1z, out double e2x, out double e2y, out double e2z, out double e3x, out double e3y, out double e3z) {
            // Outputs start at zero so that every early false return leaves defined values. A
            // false result means the member has near-zero length or has no usable perpendicular
            // axis, judged against MechPivotTol.
            e2x = 0; e2y = 0; e2z = 0;
            e3x = 0; e3y = 0; e3z = 0;
            e1x = xJ - xI; e1y = yJ - yI; e1z = zJ - zI;
            double len = Math.Sqrt(e1x * e1x + e1y * e1y + e1z * e1z);
            if (len < MechPivotTol) return false;
            e1x /= len; e1y /= len; e1z /= len;
            if (isColumn) { e2x = 1; e2y = 0; e2z = 0; } else { e2x = 0; e2y = 0; e2z = 1; }
            // Gram-Schmidt step: removing the reference's component along e1 leaves a vector
            // perpendicular to the member. Example: a beam from (0,0,0) to (2,0,0) gives
            // e1=(1,0,0); reference Z has dot 0, so e2=(0,0,1).
            double dot = e2x * e1x + e2y * e1y + e2z * e1z;
            e2x -= dot * e1x; e2y -= dot * e1y; e2z -= dot * e1z;
            double len2 = Math.Sqrt(e2x * e2x + e2y * e2y + e2z * e2z);
            // A vertical non-column, with e1=(0,0,1), leaves Z with zero length after projection,
            // so this branch switches to X.
            if (len2 < MechPivotTol) {
                // reference parallel to the member: fall back to global Y for columns, global X otherwise
                if (isColumn) { e2x = 0; e2y = 1; e2z = 0; } else { e2x = 1; e2y = 0; e2z = 0; }
                dot = e2x * e1x + e2y * e1y + e2z * e1z;
                e2x -= dot * e1x; e2y -= dot * e1y; e2z -= dot * e1z;
                len2 = Math.Sqrt(e2x * e2x + e2y * e2y + e2z * e2z);
                if (len2 < MechPivotTol) return false;
            }
            e2x /= len2; e2y /= len2; e2z /= len2;
            // Makes the reference-axis component of e2 (X for columns, Z otherwise) non-negative;
            // a negative value reverses the whole vector.
            bool flip = isColumn ? e2x < 0 : e2z < 0;
            if (flip) { e2x = -e2x; e2y = -e2y; e2z = -e2z; }
            double angle = rotateDeg * Math.PI / 180.0;
            // Rotates e2 about e1 by rotateDeg. Because e2 is a unit vector perpendicular to e1,
            // cos*e2 + sin*(e1 x e2) stays perpendicular and of unit length. Angles within 1e-15
            // rad skip the rotation. Example: e1=(1,0,0), e2=(0,0,1) and 90 degrees give e1 x
            // e2=(0,-1,0), so e2 becomes (0,-1,0).
            if (Math.Abs(angle) > 1e-15) {
                double cos = Math.Cos(angle), sin = Math.Sin(angle);
                double cx = e1y * e2z - e1z * e2y;
                double cy = e1z * e2x - e1x * e2z;
                double cz = e1x * e2y - e1y * e2x;
                double rx = cos * e2x + sin * cx;
                double ry = cos * e2y + sin * cy;
                double rz = cos * e2z + sin * cz;
                e2x = rx; e2y = ry; e2z = rz;
                // Renormalising absorbs rounding drift from the trigonometric terms.
                len2 = Math.Sqrt(e2x * e2x + e2y * e2y + e2z * e2z);
                if (len2 < MechPivotTol) return false;
                e2x /= len2; e2y /= len2; e2z /= len2;
            }
            // e3 = e1 x e2 completes a right-handed triad. With e1=(1,0,0) and e2=(0,-1,0) it is
            // (0,0,-1).
            e3x = e1y * e2z - e1z * e2y;
            e3y = e1z * e2x - e1x * e2z;
            e3z = e1x * e2y - e1y * e2x;
            double len3 = Math.Sqrt(e3x * e3x + e3y * e3y + e3z * e3z);
            if (len3 < MechPivotTol) return false;
            e3x /= len3; e3y /= len3; e3z /= len3;
            return true;
        }
        internal void SpanLoadStationDeflectionFix(int k, int nsh, double[] spnXe, double[] spnX2, bool[] spnOK, double spnLe, double[] ul, double n2x, double n2y, double n2z, double n3x, double n3y, double n3z) {
        }
        /// <summary>
        /// Produces sec+1 station points when station results exist, otherwise the two end joints.
        /// powerScale multiplies only the displacements, never the undeformed geometry.
        /// </summary>
        public static bool TryDeformedFrameWorld(int frameIndex, double powerScale, out double[] xs, out double[] ys, out double[] zs) {
            xs = null; ys = null; zs = null;
            int jointI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int jointJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            // Joint numbers from the bridge are 1-based. A zero or negative number means the frame
            // has no valid end, so no points are produced.
            if (jointI <= 0 || jointJ <= 0) return false;
            double xI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jointI);
            double yI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jointI);
            double zI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jointI);
            double xJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jointJ);
            double yJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jointJ);
            double zJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jointJ);
            double length = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(frameIndex);
            MIBEZO.Core.Model.FrameAnalysisResultsCache res = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults;
            int sec = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frameIndex);
            // Station data is used only if every result array is present and wide enough for row
            // frameIndex and column sec, so the loop can read columns 0..sec within bounds. Any
            // gap, or a frame no longer than 1e-09, drops to the two-point path.
            bool hasStations = sec >= 1 && length > 1e-09 && res != null
                && res.ResultValue7D != null && res.ResultValue8D != null && res.ResultValue9D != null
                && res.ResultValue7D.GetLength(0) > frameIndex && res.ResultValue8D.GetLength(0) > frameIndex && res.ResultValue9D.GetLength(0) > frameIndex
                && res.ResultValue7D.GetLength(1) > sec && res.ResultValue8D.GetLength(1) > sec && res.ResultValue9D.GetLength(1) > sec
                && res.ResultL != null && res.ResultL.GetLength(0) > frameIndex && res.ResultL.GetLength(1) > sec;
            if (hasStations) {
                int count = sec + 1;
                xs = new double[count]; ys = new double[count]; zs = new double[count];
                // The end-station values define a chord. Subtracting it below keeps only the
                // bending shape between the ends.
                double sx0 = res.ResultValue7D[frameIndex, 0], sy0 = res.ResultValue8D[frameIndex, 0], sz0 = res.ResultValue9D[frameIndex, 0];
                double sxN = res.ResultValue7D[frameIndex, sec], syN = res.ResultValue8D[frameIndex, sec], szN = res.ResultValue9D[frameIndex, sec];
                double uxI, uyI, uzI;
                // At the ends, joint translations take the place of the end-station values. If
                // UDispAll lacks the joint, JointTranslation hands back these same end-station
                // values.
                JointTranslation(jointI, out uxI, out uyI, out uzI, sx0, sy0, sz0);
                double uxJ, uyJ, uzJ;
                JointTranslation(jointJ, out uxJ, out uyJ, out uzJ, sxN, syN, szN);
                for (int st = 0; st <= sec; st++) {
                    // t is the station's fraction of the frame length. It is forced to exactly 0
                    // and 1 at the ends and clamped into [0,1], so round-off in ResultL cannot
                    // push points past the ends.
                    double t = res.ResultL[frameIndex, st] / length;
                    if (st == 0) t = 0;
                    if (st == sec) t = 1;
                    if (t < 0) t = 0;
                    if (t > 1) t = 1;
                    // station deflection relative to the chord between the end stations
                    double dx = res.ResultValue7D[frameIndex, st] - ((1 - t) * sx0 + t * sxN);
                    double dy = res.ResultValue8D[frameIndex, st] - ((1 - t) * sy0 + t * syN);
                    double dz = res.ResultValue9D[frameIndex, st] - ((1 - t) * sz0 + t * szN);
                    // The offset is the joint translation interpolated along the frame plus the
                    // station's deflection from the chord; dx is zero at both ends, so the curve
                    // meets the joints exactly. Example: stations 0.001, 0.004, 0.003 at t=0, 0.5,
                    // 1 give chord 0.002 and dx=0.002 at mid; with joint ux 0.001 and 0.003,
                    // ox=0.002+0.002=0.004.
                    double ox = (1 - t) * uxI + t * uxJ + dx;
                    double oy = (1 - t) * uyI + t * uyJ + dy;
                    double oz = (1 - t) * uzI + t * uzJ + dz;
                    // Only the offset is scaled, so at powerScale 0 the points lie on the straight
                    // undeformed member.
                    xs[st] = xI + t * (xJ - xI) + ox * powerScale;
                    ys[st] = yI + t * (yJ - yI) + oy * powerScale;
                    zs[st] = zI + t * (zJ - zI) + oz * powerScale;
                }
                return true;
            }
            // Fallback: a straight two-point line between the displaced end joints.
            xs = new double[2]; ys = new double[2]; zs = new double[2];
            xs[0] = xI; ys[0] = yI; zs[0] = zI;
            xs[1] = xJ; ys[1] = yJ; zs[1] = zJ;
            ApplyJointDeformationWorld(ref xs[0], ref ys[0], ref zs[0], jointI, powerScale);
            ApplyJointDeformationWorld(ref xs[1], ref ys[1], ref zs[1], jointJ, powerScale);
            return true;
        }
        /// <summary>
        /// Reads a joint's translation from rows 0-2 of Globals.UDispAll, column jointIndex-1. When
        /// the array is missing, has fewer than three rows or lacks that column, the caller's
        /// fallback values are returned unchanged.
        /// </summary>
        private static void JointTranslation(int jointIndex, out double ux, out double uy, out double uz, double fallbackX, double fallbackY, double fallbackZ) {
            ux = fallbackX; uy = fallbackY; uz = fallbackZ;
            if (Globals.UDispAll == null || Globals.UDispAll.GetLength(0) < 3) return;
            int n = jointIndex - 1;
            if (n < 0 || n >= Globals.UDispAll.GetLength(1)) return;
            ux = Globals.UDispAll[0, n];
            uy = Globals.UDispAll[1, n];
            uz = Globals.UDispAll[2, n];
        }
        private static void ApplyJointDeformationWorld(ref double x, ref double y, ref double z, int jointIndex, double scale) {
            // Requires at least jointIndex columns because joint numbers are 1-based; otherwise
            // the point is left undisplaced. The world offset comes from ScaleDeformedOffset,
            // applied to the joint's three translations with the given scale.
            if (Globals.UDispAll == null || Globals.UDispAll.GetLength(0) < 3 || Globals.UDispAll.GetLength(1) < jointIndex) return;
            int n = jointIndex - 1;
            double dx, dy, dz;
            ScaleDeformedOffset(Globals.UDispAll[0, n], Globals.UDispAll[1, n], Globals.UDispAll[2, n], scale, out dx, out dy, out dz);
            x += dx;
            y += dy;
            z += dz;
        }
        /// <summary>
        /// Writes an equilibrium check for the current solution. It lists reactions at each
        /// restrained joint, then the totals of applied load and support force with their moments
        /// about the global origin, and their sums as residuals. Values near zero mean the
        /// reactions balance the load. The file is overwritten, not appended.
        /// </summary>
        void DumpReactionEquilibrium(double[,] R) {
            string path = Environment.GetEnvironmentVariable("AMS_REACT_DUMP");
            if (string.IsNullOrEmpty(path)) return;
            // Any failure writes the exception text in place of the report; a failure of that
            // write is ignored.
            try {
                var ic = System.Globalization.CultureInfo.InvariantCulture;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine("REACTDUMP JointNumber=" + JointNumber + " raw units N, N.m; printed kN, kN.m; ShellDrillingPenalty=" + Myglobals.ShellDrillingPenalty.ToString(ic));
                double[] supF = new double[3], appF = new double[3], supM = new double[3], appM = new double[3];
                double[] supMnode = new double[3];     // restrained nodal reaction moments, stored values minus physical load
                double[] supMnodePhys = new double[3]; // restrained nodal reaction moments, physical values minus physical load
                double[] appMnode = new double[3];     // applied nodal moments, physical
                double[] railAB = new double[3];       // support forces at joints (0,0,0) and (4,0,0)
                double[] railABM = new double[3];      // stored reaction moments at the same joints
                int ncount = 0;
                // Every joint contributes applied load. Only joints with at least one restraint
                // flag equal to 1 contribute support terms.
                for (int n = 0; n < JointNumber; n++) {
                    double xx = NodeX[n], yy = NodeY[n], zz = NodeZ[n];
                    double[] p = new double[6]; for (int i = 0; i < 6; i++) p[i] = PNode[i, n];
                    // The clone keeps p as read from PNode, whatever PackedNodalDispToPhys6 writes
                    // into its argument. The joint number passed is 1-based (n+1).
                    double[] pphys = (double[])p.Clone(); MIBEZO.Analysis.ShellFrameRotationPack.PackedNodalDispToPhys6(pphys, n + 1);
                    // The moment of a nodal force about the origin is r x F, with r the joint
                    // coordinates. Example: Fz=-10 kN at (4,0,0) gives My = z*Fx - x*Fz = 40 kNm.
                    appM[0] += yy * p[2] - zz * p[1]; appM[1] += zz * p[0] - xx * p[2]; appM[2] += xx * p[1] - yy * p[0];
                    for (int k = 0; k < 3; k++) { appF[k] += p[k]; appMnode[k] += pphys[3 + k]; }
                    int[] fx = new int[]{NodeFixX[n], NodeFixY[n], NodeFixZ[n], NodeFixRX[n], NodeFixRY[n], NodeFixRZ[n]};
                    bool restrained = fx[0] == 1 || fx[1] == 1 || fx[2] == 1 || fx[3] == 1 || fx[4] == 1 || fx[5] == 1;
                    if (!restrained) continue; ncount++;
                    double[] r = new double[6]; for (int k = 0; k < 6; k++) r[k] = R[k, n];
                    double[] rphys = (double[])r.Clone(); MIBEZO.Analysis.ShellFrameRotationPack.PackedNodalDispToPhys6(rphys, n + 1);
                    // On a restrained translation, the support force is the stored reaction R
                    // minus the nodal load at that DOF. Free DOFs contribute zero even at a
                    // restrained joint.
                    double[] sup = new double[3]; for (int k = 0; k < 3; k++) sup[k] = fx[k] == 1 ? r[k] - p[k] : 0;
                    for (int k = 0; k < 3; k++) supF[k] += sup[k];
                    supM[0] += yy * sup[2] - zz * sup[1]; supM[1] += zz * sup[0] - xx * sup[2]; supM[2] += xx * sup[1] - yy * sup[0];
                    // The two moment sums differ only in whether R's rotation terms are taken as
                    // stored or after PackedNodalDispToPhys6, so the two residual lines below can
                    // be compared.
                    for (int k = 0; k < 3; k++) { supMnode[k] += fx[3 + k] == 1 ? r[3 + k] - pphys[3 + k] : 0; supMnodePhys[k] += fx[3 + k] == 1 ? rphys[3 + k] - pphys[3 + k] : 0; }
                    // Coordinate tests use a 1e-6 tolerance. A joint matching neither position
                    // appears only in the totals.
                    bool onA = Math.Abs(zz) < 1e-6 && Math.Abs(yy) < 1e-6 && Math.Abs(xx) < 1e-6;
                    bool onB = Math.Abs(zz) < 1e-6 && Math.Abs(yy) < 1e-6 && Math.Abs(xx - 4.0) < 1e-6;
                    if (onA || onB) { for (int k = 0; k < 3; k++) { railAB[k] += sup[k]; railABM[k] += r[3 + k]; } }
                    // Forces and moments are divided by 1e3 to print kN and kN.m from N and N.m.
                    sb.AppendLine(string.Format(ic, "RESTRAINED i={0} xyz=({1:0.###},{2:0.###},{3:0.###}) fix={4}{5}{6}{7}{8}{9} F(kN)=({10:G6},{11:G6},{12:G6}) M stored-now(phys)=({13:G6},{14:G6},{15:G6}) M pre-fix(packed)=({16:G6},{17:G6},{18:G6}) kNm", n, xx, yy, zz, fx[0], fx[1], fx[2], fx[3], fx[4], fx[5], r[0]/1e3, r[1]/1e3, r[2]/1e3, r[3]/1e3, r[4]/1e3, r[5]/1e3, rphys[3]/1e3, rphys[4]/1e3, rphys[5]/1e3));
                }
                sb.AppendLine("nRestrainedJoints=" + ncount);
                sb.AppendLine(string.Format(ic, "APPLIED LOAD: F=({0:G8},{1:G8},{2:G8}) kN; nodal moments physical=({3:G6},{4:G6},{5:G6}) kNm; r x F about origin=({6:G8},{7:G8},{8:G8}) kNm",
                    appF[0] / 1e3, appF[1] / 1e3, appF[2] / 1e3,
                    appMnode[0] / 1e3, appMnode[1] / 1e3, appMnode[2] / 1e3,
                    appM[0] / 1e3, appM[1] / 1e3, appM[2] / 1e3));
                sb.AppendLine(string.Format(ic, "SUPPORT F total (all restrained, kN)=({0:G8},{1:G8},{2:G8}); of which joints A+B only=({3:G8},{4:G8},{5:G8}); r x S=({6:G8},{7:G8},{8:G8}) kNm",
                    supF[0] / 1e3, supF[1] / 1e3, supF[2] / 1e3, railAB[0] / 1e3, railAB[1] / 1e3, railAB[2] / 1e3,
                    supM[0] / 1e3, supM[1] / 1e3, supM[2] / 1e3));
                // The force residual is support plus applied force. When every load is carried by
                // restraints, it is zero in each component.
                sb.AppendLine(string.Format(ic, "RESIDUAL FORCES  sum(S)+sum(P) kN = ({0:G6},{1:G6},{2:G6})", (supF[0] + appF[0]) / 1e3, (supF[1] + appF[1]) / 1e3, (supF[2] + appF[2]) / 1e3));
                // The moment residual combines r x support force, nodal reaction moments, r x
                // applied force and applied nodal moments. The two lines differ only in using
                // supMnode or supMnodePhys.
                sb.AppendLine(string.Format(ic, "RESIDUAL MOMENTS about origin AFTER fix (stored physical)  kNm = ({0:G6},{1:G6},{2:G6})",
                    (supM[0] + supMnode[0] + appM[0] + appMnode[0]) / 1e3,
                    (supM[1] + supMnode[1] + appM[1] + appMnode[1]) / 1e3,
                    (supM[2] + supMnode[2] + appM[2] + appMnode[2]) / 1e3));
                sb.AppendLine(string.Format(ic, "RESIDUAL MOMENTS about origin BEFORE fix (stored packed) kNm = ({0:G6},{1:G6},{2:G6})",
                    (supM[0] + supMnodePhys[0] + appM[0] + appMnode[0]) / 1e3,
                    (supM[1] + supMnodePhys[1] + appM[1] + appMnode[1]) / 1e3,
                    (supM[2] + supMnodePhys[2] + appM[2] + appMnode[2]) / 1e3));
                sb.AppendLine(string.Format(ic, "STORED-ONLY-A+B moments (kNm)=({0:G6},{1:G6},{2:G6})", railABM[0] / 1e3, railABM[1] / 1e3, railABM[2] / 1e3));
                int loadedE = -1;
                // Keeps the last joint whose translational load is nonzero. It stays -1 when no
                // joint carries a force, and the line is then omitted.
                for (int n = 0; n < JointNumber; n++) { double q = 0; for (int k = 0; k < 3; k++) q += Math.Abs(PNode[k, n]); if (q > 0) loadedE = n; }
                // Translations are multiplied by 1e3 to print millimetres; rotations stay in
                // radians.
                if (loadedE >= 0) sb.AppendLine(string.Format(ic, "LOADED JOINT i={0} xyz=({1:0.###},{2:0.###},{3:0.###}) U(mm)=({4:G6},{5:G6},{6:G6}) R(rad)=({7:G6},{8:G6},{9:G6})",
                    loadedE, NodeX[loadedE], NodeY[loadedE], NodeZ[loadedE],
                    UDispAll[0, loadedE] * 1e3, UDispAll[1, loadedE] * 1e3, UDispAll[2, loadedE] * 1e3,
                    UDispAll[3, loadedE], UDispAll[4, loadedE], UDispAll[5, loadedE]));
                System.IO.File.WriteAllText(path, sb.ToString());
            } catch (Exception ex) { try { System.IO.File.WriteAllText(path, "REACTDUMP EXC " + ex); } catch { } }
        }
        void DumpStoredReactions_unused() {
            // Appends a check of the reactions stored in Globals.PNodeReactions for
            // selectedLoadDPattern. It reports sums over restrained joints, the same sums
            // restricted to joints A and B, residuals against the applied load, and displacements
            // along two lines of joints.
            string path = Environment.GetEnvironmentVariable("AMS_REACT_DUMP");
            if (string.IsNullOrEmpty(path)) return;
            try {
                var ic = System.Globalization.CultureInfo.InvariantCulture;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                double[] fRaw = new double[6], mOrig = new double[3], appRaw = new double[6];
                double[] abRaw = new double[6];
                int jc = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
                for (int t = 1; t <= jc; t++) {
                    // t walks the bridge's 1-based joint numbering. JointOrder maps t to the node
                    // index n, while PNodeReactions is indexed by t-1, so node data and stored
                    // reactions are matched through this mapping.
                    int n = JointOrder[t] - 1;
                    bool EDGE = NodeFixX[n] == 1 || NodeFixY[n] == 1 || NodeFixZ[n] == 1 || NodeFixRX[n] == 1 || NodeFixRY[n] == 1 || NodeFixRZ[n] == 1;
                    if (!EDGE) continue;
                    double[] v = new double[6];
                    for (int i = 0; i < 6; i++) v[i] = Globals.PNodeReactions[i, selectedLoadDPattern, t - 1];
                    double xx = NodeX[n], yy = NodeY[n], zz = NodeZ[n];
                    bool onRail = Math.Abs(zz) < 1e-6 && Math.Abs(yy) < 1e-6 && (Math.Abs(xx) < 1e-6 || Math.Abs(xx - 4.0) < 1e-6);
                    // fRaw sums all six components, so entries 3-5 hold nodal reaction moments.
                    // These are added to the r x F moments only in the residual lines.
                    for (int i = 0; i < 6; i++) { fRaw[i] += v[i]; if (onRail) abRaw[i] += v[i]; }
                    mOrig[0] += yy * v[2] - zz * v[1]; mOrig[1] += zz * v[0] - xx * v[2]; mOrig[2] += xx * v[1] - yy * v[0];
                    // Stored values are divided by TcProbeRatio for the kN and kNm printout.
                    if (onRail) sb.AppendLine(string.Format(ic, "STORED {0} xyz=({1:0.###},{2:0.###},{3:0.###}) Fx={4:G7} Fy={5:G7} Fz={6:G7} Mx={7:G7} My={8:G7} Mz={9:G7} (kN,kNm)", Math.Abs(xx) < 1e-6 ? "A" : "B", xx, yy, zz, v[0] / TcProbeRatio, v[1] / TcProbeRatio, v[2] / TcProbeRatio, v[3] / TcProbeRatio, v[4] / TcProbeRatio, v[5] / TcProbeRatio));
                }
                double[] appM = new double[3], appRaw2 = new double[6];
                for (int n = 0; n < JointNumber; n++) {
                    double[] p = new double[6];
                    for (int i = 0; i < 6; i++) p[i] = PNode[i, n];
                    // appRaw2 sums the load after PackedNodalDispToPhys6, while appRaw sums it as
                    // stored. The two residual lines below differ only in which of these supplies
                    // the nodal moment terms.
                    double[] pphys = (double[])p.Clone(); MIBEZO.Analysis.ShellFrameRotationPack.PackedNodalDispToPhys6(pphys, n + 1);
                    for (int i = 0; i < 6; i++) appRaw2[i] += pphys[i];
                    // Only joints carrying a nonzero nodal moment load are listed.
                    bool ld = Math.Abs(PNode[3, n]) + Math.Abs(PNode[4, n]) + Math.Abs(PNode[5, n]) > 1e-9;
                    if (ld) sb.AppendLine(string.Format(ic, "LOADMOM n={0} xyz=({1:0.###},{2:0.###},{3:0.###}) PNode packed M=({4:G6},{5:G6},{6:G6}) physical=({7:G6},{8:G6},{9:G6}) kNm", n, NodeX[n], NodeY[n], NodeZ[n], PNode[3, n] / TcProbeRatio, PNode[4, n] / TcProbeRatio, PNode[5, n] / TcProbeRatio, pphys[3] / TcProbeRatio, pphys[4] / TcProbeRatio, pphys[5] / TcProbeRatio));
                    for (int i = 0; i < 6; i++) appRaw[i] += PNode[i, n];
                    appM[0] += NodeY[n] * PNode[2, n] - NodeZ[n] * PNode[1, n];
                    appM[1] += NodeZ[n] * PNode[0, n] - NodeX[n] * PNode[2, n];
                    appM[2] += NodeX[n] * PNode[1, n] - NodeY[n] * PNode[0, n];
                }
                sb.AppendLine(string.Format(ic, "STORED sum A+B: F=({0:G7},{1:G7},{2:G7}) M=({3:G7},{4:G7},{5:G7})", abRaw[0] / TcProbeRatio, abRaw[1] / TcProbeRatio, abRaw[2] / TcProbeRatio, abRaw[3] / TcProbeRatio, abRaw[4] / TcProbeRatio, abRaw[5] / TcProbeRatio));
                sb.AppendLine(string.Format(ic, "STORED sum all restrained: F=({0:G7},{1:G7},{2:G7}) Mnode=({3:G7},{4:G7},{5:G7})", fRaw[0] / TcProbeRatio, fRaw[1] / TcProbeRatio, fRaw[2] / TcProbeRatio, fRaw[3] / TcProbeRatio, fRaw[4] / TcProbeRatio, fRaw[5] / TcProbeRatio));
                sb.AppendLine(string.Format(ic, "STORED EQUILIBRIUM RESIDUAL (stored reactions + applied load), forces kN: ({0:G6},{1:G6},{2:G6}); moments about origin kNm: ({3:G6},{4:G6},{5:G6})",
                    (fRaw[0] + appRaw[0]) / TcProbeRatio, (fRaw[1] + appRaw[1]) / TcProbeRatio, (fRaw[2] + appRaw[2]) / TcProbeRatio,
                    (mOrig[0] + fRaw[3] + appM[0] + appRaw[3]) / TcProbeRatio, (mOrig[1] + fRaw[4] + appM[1] + appRaw[4]) / TcProbeRatio, (mOrig[2] + fRaw[5] + appM[2] + appRaw[5]) / TcProbeRatio));
                sb.AppendLine(string.Format(ic, "STORED EQUILIBRIUM RESIDUAL using PHYSICAL load moments: Mx,My,Mz about origin kNm = ({0:G6},{1:G6},{2:G6})", (mOrig[0] + fRaw[3] + appM[0] + appRaw2[3]) / TcProbeRatio, (mOrig[1] + fRaw[4] + appM[1] + appRaw2[4]) / TcProbeRatio, (mOrig[2] + fRaw[5] + appM[2] + appRaw2[5]) / TcProbeRatio));
                sb.AppendLine("EDGE x=4 (Ux,Uz mm) by z, and z=3 by x:");
                for (int n = 0; n < JointNumber; n++) {
                    // Lists joints on y=0 that have x=4 with z above 2, or z=3 with x above 3. For
                    // each it prints Ux and Uz scaled by TcProbeRatio, and the rotation Ry.
                    bool xe = Math.Abs(NodeX[n] - 4.0) < 1e-6 && Math.Abs(NodeY[n]) < 1e-6 && NodeZ[n] > 2.0;
                    bool ze = Math.Abs(NodeZ[n] - 3.0) < 1e-6 && Math.Abs(NodeY[n]) < 1e-6 && NodeX[n] > 3.0;
                    if (xe || ze) sb.AppendLine(string.Format(ic, "EDGE x={0:0.###} z={1:0.###} Ux={2:G8} Uz={3:G8} Ry={4:G6}", NodeX[n], NodeZ[n], UDispAll[0, n] * TcProbeRatio, UDispAll[2, n] * TcProbeRatio, UDispAll[4, n]));
                }
                // Appends, so this adds to whatever an earlier dump wrote.
                System.IO.File.AppendAllText(path, sb.ToString());
            } catch (Exception ex) { try { System.IO.File.AppendAllText(path, "STORED EXC " + ex); } catch { } }
        }
        void DumpReactionDisplayPaths() {
            // Traces the My reaction at joints A and B through each place it is shown. The steps
            // are the stored table value, a recomputation for load pattern 0, recomputations for
            // up to six combinations at maxMin 1 and 2, then a reload of stored results.
            // Recomputing changes Myglobals selection fields, which are saved first and written
            // back afterwards.
            string path = System.Environment.GetEnvironmentVariable("AMS_REACT_DUMP");
            if (string.IsNullOrEmpty(path)) return;
            System.Globalization.CultureInfo ic = System.Globalization.CultureInfo.InvariantCulture;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            try {
                int jc = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
                // An index stays -1 when no joint lies at that position. The array reads below
                // then throw, and the catch records DISPLAY PATHS EXC instead.
                int ia = -1, ib = -1;
                // Bridge joint numbers are 1-based; ia and ib are stored 0-based to index the
                // reaction arrays.
                for (int t = 1; t <= jc; t++) {
                    double xx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(t), yy = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(t), zz = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(t);
                    if (Math.Abs(zz) < 1e-6 && Math.Abs(yy) < 1e-6 && Math.Abs(xx) < 1e-6) ia = t - 1;
                    if (Math.Abs(zz) < 1e-6 && Math.Abs(yy) < 1e-6 && Math.Abs(xx - 4.0) < 1e-6) ib = t - 1;
                }
                sb.AppendLine("DISPLAY PATHS (AMS joint idx A=" + ia + " B=" + ib + "), My in kN.m, rounded as displayed (RoundingP=" + Myglobals.RoundingP + ")");
                Func<string, double, string> show = (string tag, double v) => string.Format(ic, "{0}: A My={1}  B My={2}", tag, Math.Round(Globals.PNodeReactions[4, 0, ia] / TcProbeRatio, 4), Math.Round(Globals.PNodeReactions[4, 0, ib] / TcProbeRatio, 4));
                sb.AppendLine(string.Format(ic, "1 Globals.PNodeReactions[4,case0,*] (source of Joint Reactions table ResultsTablesForm.Joint_Reactions and of the TESTxResults cache): A={0:G7} B={1:G7}", Globals.PNodeReactions[4, 0, ia] / TcProbeRatio, Globals.PNodeReactions[4, 0, ib] / TcProbeRatio));
                // The selection fields are overwritten below, so their values are kept for
                // restoring.
                int savedPat = Myglobals.PatternOrCompinationR, savedPatSel = Myglobals.SelectedLoadPatternR, savedCompSel = Myglobals.SelectedLoadCompinationR;
                // The values 1 and pattern 0 set here, and 2 with a combination index in the loop,
                // precede each CalculateReactions call. Its results are then read from
                // Globals.PNodeReactionsD.
                Myglobals.PatternOrCompinationR = 1; Myglobals.SelectedLoadPatternR = 0;
                CalculateReactions(1, 1);
                sb.AppendLine(string.Format(ic, "2 CalculateReactions (load case 0) -> Globals.PNodeReactionsD[4] used by OpenGL labels (GlAnalysisDiagramOverlay.AppendReactionLine) and GDI labels (DrawReactions, 4 draw routines): A={0:G7} (shown {1}) B={2:G7} (shown {3})", Globals.PNodeReactionsD[4, ia] / TcProbeRatio, Math.Round(Globals.PNodeReactionsD[4, ia] / TcProbeRatio, Myglobals.RoundingP), Globals.PNodeReactionsD[4, ib] / TcProbeRatio, Math.Round(Globals.PNodeReactionsD[4, ib] / TcProbeRatio, Myglobals.RoundingP)));
                int nCombos = LoadsCombination.Number;
                sb.AppendLine("combinations defined in file: " + nCombos);
                // At most six combinations are tried, each computed with maxMin 1 and 2. Names
                // come from EnsureLoadCombination with the 1-based index k+1.
                for (int k = 0; k < nCombos && k < 6; k++) {
                    Myglobals.PatternOrCompinationR = 2; Myglobals.SelectedLoadCompinationR = k;
                    foreach (int maxMin in new int[] { 1, 2 }) {
                        CalculateReactions(1, maxMin);
                        sb.AppendLine(string.Format(ic, "3 CalculateReactions combination '{0}' maxmin={1}: A My={2:G7} B My={3:G7}", MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(k + 1).Name, maxMin, Globals.PNodeReactionsD[4, ia] / TcProbeRatio, Globals.PNodeReactionsD[4, ib] / TcProbeRatio));
                    }
                }
                // Restores the selection first, then LoadResaults refills PNodeReactions so that
                // step 4 can be compared with step 1.
                Myglobals.PatternOrCompinationR = savedPat; Myglobals.SelectedLoadPatternR = savedPatSel; Myglobals.SelectedLoadCompinationR = savedCompSel;
                LoadResaults();
                sb.AppendLine(string.Format(ic, "4 after LoadResaults() (reads TESTxResults, no recompute): Globals.PNodeReactions[4,case0] A={0:G7} B={1:G7}", Globals.PNodeReactions[4, 0, ia] / TcProbeRatio, Globals.PNodeReactions[4, 0, ib] / TcProbeRatio));
            } catch (Exception exd) { sb.AppendLine("DISPLAY PATHS EXC " + exd); }
            // The collected text is appended even when an exception cut the trace short; a failed
            // write is ignored.
            try { System.IO.File.AppendAllText(path, sb.ToString()); } catch { }
        }
    }
}
