/*
 * Writes a diagnostic report of support reactions at the lowest supported level for one load case.
 * The base elevation comes from joints with a translational fix. The reactions of fixed joints at
 * that elevation are summed, and the joints with the smallest and largest X are tracked. The
 * overturning couple of the vertical reactions is taken about the origin and about the midpoint of
 * the X range. Every value is divided by TcProbeRatio, written to a temp file and summarised
 * through DiagLog.
 */
using System;
using System.IO;
using System.Text;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// pr is indexed [dof, joint], with rows 0 to 2 holding forces and row 4 holding the moment
        /// about Y; caseIdx only labels the report.
        /// </summary>
        void WriteWallBaseReactionEquilibrium(double[,] pr, int caseIdx) {
            if (pr == null || NodeX == null || NodeFixX == null || JointOrder == null) return;
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            // zMin stays infinite when no joint has a translational fix, and the method then
            // returns without writing anything.
            double zMin = double.PositiveInfinity;
            for (int n = 0; n < JointNumber && n < NodeZ.Length; n++) {
                bool fixed_ = NodeFixX[n] == 1 || NodeFixY[n] == 1 || NodeFixZ[n] == 1;
                if (!fixed_) continue;
                if (NodeZ[n] < zMin) zMin = NodeZ[n];
            }
            if (double.IsInfinity(zMin)) return;
            double sumFx = 0, sumFy = 0, sumFz = 0, mCouple = 0;
            double xLo = 1e99, xHi = -1e99, fzLo = 0, fzHi = 0, mLo = 0, mHi = 0, fxLo = 0, fxHi = 0;
            int nBase = 0, iL = -1, iH = -1;
            var rep = new StringBuilder();
            rep.AppendLine("AMS_WALL_BASE_REACT " + DateTime.UtcNow.ToString("o", inv) + " case=" + caseIdx.ToString() + " zBase=" + zMin.ToString("G6", inv));
            for (int n = 0; n < JointNumber && n < NodeX.Length; n++) {
                // Joints within 1e-6 of zMin count as base joints, so a joint fixed only in
                // rotation qualifies here even though it did not set zMin.
                if (Math.Abs(NodeZ[n] - zMin) > 1e-6) continue;
                bool fixed_ = NodeFixX[n] == 1 || NodeFixY[n] == 1 || NodeFixZ[n] == 1 ||
                              NodeFixRX[n] == 1 || NodeFixRY[n] == 1 || NodeFixRZ[n] == 1;
                if (!fixed_) continue;
                // A reaction component is taken only for a fixed direction, so a free direction
                // contributes zero even if pr holds a value there.
                double fx = NodeFixX[n] == 1 ? pr[0, n] : 0.0;
                double fy = NodeFixY[n] == 1 ? pr[1, n] : 0.0;
                double fz = NodeFixZ[n] == 1 ? pr[2, n] : 0.0;
                double my = NodeFixRY[n] == 1 ? pr[4, n] : 0.0;
                sumFx += fx;
                sumFy += fy;
                sumFz += fz;
                mCouple += fz * NodeX[n];
                nBase++;
                rep.AppendLine(string.Format(inv,
                    "BASE n={0} xyz=({1:G6},{2:G6},{3:G6}) Fx={4:G7} Fy={5:G7} Fz={6:G7} My={7:G7} kN/kNm",
                    n, NodeX[n], NodeY[n], NodeZ[n],
                    fx / TcProbeRatio, fy / TcProbeRatio, fz / TcProbeRatio, my / TcProbeRatio));
                // The strict comparisons keep the first joint seen at a tied extreme X; with no
                // base joints, xLo stays 1e99 and iL stays -1.
                if (NodeX[n] < xLo) {
                    xLo = NodeX[n]; iL = n; fxLo = fx; fzLo = fz; mLo = my;
                }
                if (NodeX[n] > xHi) {
                    xHi = NodeX[n]; iH = n; fxHi = fx; fzHi = fz; mHi = my;
                }
            }
            // Measuring about the midpoint drops the effect of a net vertical force. For example,
            // Fz of -10 at x=0 and +10 at x=4 gives 40 either way, but adding +5 at both joints
            // raises ΣFz*x by 20 and leaves the midpoint couple unchanged.
            double xMid = 0.5 * (xLo + xHi);
            double mOffsetCouple = 0;
            for (int n = 0; n < JointNumber && n < NodeX.Length; n++) {
                if (Math.Abs(NodeZ[n] - zMin) > 1e-6) continue;
                if (NodeFixZ[n] != 1) continue;
                mOffsetCouple += pr[2, n] * (NodeX[n] - xMid);
            }
            rep.AppendLine(string.Format(inv,
                "SUM nBase={0} ΣFx={1:G8} ΣFy={2:G8} ΣFz={3:G8} kN  " +
                "coupleΣFz*(x-xMid)={4:G8} kNm  coupleΣFz*x={5:G8} kNm",
                nBase, sumFx / TcProbeRatio, sumFy / TcProbeRatio, sumFz / TcProbeRatio,
                mOffsetCouple / TcProbeRatio, mCouple / TcProbeRatio));
            rep.AppendLine(string.Format(inv,
                "CORNERS xMin={0:G6} Fx,Fz,My=({1:G7},{2:G7},{3:G7})  xMax={4:G6} Fx,Fz,My=({5:G7},{6:G7},{7:G7})",
                xLo, fxLo / TcProbeRatio, fzLo / TcProbeRatio, mLo / TcProbeRatio,
                xHi, fxHi / TcProbeRatio, fzHi / TcProbeRatio, mHi / TcProbeRatio));
            // These are fixed reference corner reactions; the next line divides the scaled corner
            // values by them, so a ratio near 1 means agreement.
            rep.AppendLine("ETABS_REF_Fx tip Ux=1.530 Uz=-0.747 Ry=0.002920 | base L Fx,Fz,My=(-74.1191,-267.227,-1.3622) R=(-64.6165,292.3849,-1.1255)");
            rep.AppendLine(string.Format(inv,
                "RATIO_AMS_ETABS_corners FzL={0:G4} FzR={1:G4} FxL={2:G4} FxR={3:G4}",
                fzLo / TcProbeRatio / -267.227, fzHi / TcProbeRatio / 292.3849,
                fxLo / TcProbeRatio / -74.1191, fxHi / TcProbeRatio / -64.6165));
            // The file name is constant, so each call overwrites the previous report.
            string path = Path.Combine(Path.GetTempPath(), "AMS_wall_base_react.txt");
            File.WriteAllText(path, rep.ToString());
            DiagLog(string.Format(inv,
                "WALL_BASE_REACT n={0} ΣFx={1:G6} ΣFz={2:G6} coupleMid={3:G6} kNm cornersFz=({4:G6},{5:G6})",
                nBase, sumFx / TcProbeRatio, sumFz / TcProbeRatio, mOffsetCouple / TcProbeRatio,
                fzLo / TcProbeRatio, fzHi / TcProbeRatio));
        }
    }
}
