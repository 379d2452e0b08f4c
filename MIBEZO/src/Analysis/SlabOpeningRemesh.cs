/*
 * Rebuilds a thin slab shell's mesh lines so that stations fall on opening edges, and drops
 * generated mesh elements whose centre lies inside an opening. The existing line counts become
 * uniform U/V stations. Opening edges are added to these, the list is thinned, and lines are
 * written between points interpolated along the corner edges. Inside tests map a point to (U,V)
 * through SlabOpeningGeometry and ask SlabOpeningStore.ContainsUv.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;
using ETABSv1;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// خطوط مش مستطیل با ایستگاه‌های یکنواخت در U/V و حذف مش زیر بازشو.
    /// </summary>
    public static class SlabOpeningRemesh
    {
        /// <summary>
        /// Stations this close count as one in Dedup and as protected in TrimStations. AddUnique
        /// uses the tighter InsideEps.
        /// </summary>
        private const double Tol = 1e-6;
        private const double InsideEps = 1e-9;

        /// <summary>
        /// خطوط مش روی ایستگاه‌های یکنواخت U/V به‌همراه لبه‌های بازشو بازسازی می‌شوند.
        /// </summary>
        public static void RefineSlabMeshLinesAfterBuild(int shellIndex)
        {
            if (!SlabOpeningStore.HasAnyForShell(shellIndex)) return;
            if (StructuralModelAnalysisBridge.GetShellType(shellIndex) != (int)eShellType.ShellThin)
                return;

            // The current line counts set how many uniform stations there are. For example, 5
            // lines give 0, 0.25, 0.5, 0.75 and 1 before any opening edges are added.
            int nx = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(shellIndex);
            int ny = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(shellIndex);
            if (nx < 2 || ny < 2) return;

            if (!TryBuildStationAxes(nx, ny,
                    SlabOpeningStore.ForShell(shellIndex),
                    out List<double> sU, out List<double> tV))
                return;

            int j1 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 1);
            int j2 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 2);
            int j3 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 3);
            int j4 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 4);
            if (j1 < 1 || j2 < 1 || j3 < 1 || j4 < 1) return;

            P p1 = Pt(j1), p2 = Pt(j2), p3 = Pt(j3), p4 = Pt(j4);
            int newNx = sU.Count;
            int newNy = tV.Count;

            StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesX(shellIndex, newNx);
            StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesY(shellIndex, newNy);

            // Each X line joins fraction u along edge 1→2 to fraction u along edge 4→3, so it
            // spans the shell even when the quad is not a rectangle.
            for (int j = 0; j < newNx; j++)
            {
                double u = sU[j];
                P pb = Lerp(p1, p2, u);
                P pt = Lerp(p4, p3, u);
                int m = j + 1;
                StructuralModelAnalysisBridge.SetShellMeshLineXx1(shellIndex, m, pb.X);
                StructuralModelAnalysisBridge.SetShellMeshLineXy1(shellIndex, m, pb.Y);
                StructuralModelAnalysisBridge.SetShellMeshLineXz1(shellIndex, m, pb.Z);
                StructuralModelAnalysisBridge.SetShellMeshLineXx2(shellIndex, m, pt.X);
                StructuralModelAnalysisBridge.SetShellMeshLineXy2(shellIndex, m, pt.Y);
                StructuralModelAnalysisBridge.SetShellMeshLineXz2(shellIndex, m, pt.Z);
            }

            // Each Y line joins fraction v along edge 1→4 to fraction v along edge 2→3.
            for (int k = 0; k < newNy; k++)
            {
                double v = tV[k];
                P pl = Lerp(p1, p4, v);
                P pr = Lerp(p2, p3, v);
                int m = k + 1;
                StructuralModelAnalysisBridge.SetShellMeshLineYx1(shellIndex, m, pl.X);
                StructuralModelAnalysisBridge.SetShellMeshLineYy1(shellIndex, m, pl.Y);
                StructuralModelAnalysisBridge.SetShellMeshLineYz1(shellIndex, m, pl.Z);
                StructuralModelAnalysisBridge.SetShellMeshLineYx2(shellIndex, m, pr.X);
                StructuralModelAnalysisBridge.SetShellMeshLineYy2(shellIndex, m, pr.Y);
                StructuralModelAnalysisBridge.SetShellMeshLineYz2(shellIndex, m, pr.Z);
            }
        }

        /// <summary>مرکز چشم بین خط j و j+1 (1-based) در داخل بازشو؟</summary>
        public static bool QuadInsideOpening(int shellIndex, int jLine, int kLine, int nxStored, int nyStored)
        {
            // Tests the cell between lines jLine/jLine+1 and kLine/kLine+1, so both indices must
            // be below the stored counts. Any failure to read or project a line counts as not
            // inside.
            if (!SlabOpeningStore.HasAnyForShell(shellIndex)) return false;
            if (nxStored < 2 || nyStored < 2) return false;
            if (jLine < 1 || kLine < 1 || jLine >= nxStored || kLine >= nyStored) return false;

            if (!TryMeshLineUv(shellIndex, jLine, true, out double u0, out _)) return false;
            if (!TryMeshLineUv(shellIndex, jLine + 1, true, out double u1, out _)) return false;
            if (!TryMeshLineUv(shellIndex, kLine, false, out _, out double v0)) return false;
            if (!TryMeshLineUv(shellIndex, kLine + 1, false, out _, out double v1)) return false;
            return CenterInside(shellIndex, 0.5 * (u0 + u1), 0.5 * (v0 + v1));
        }

        /// <summary>
        /// حذف المنت‌های شِل که مرکز وزنی‌شان داخل یک بازشو است (بیلینر).
        /// </summary>
        public static void DropShellMeshInsideOpenings(int shellIndex)
        {
            if (!SlabOpeningStore.HasAnyForShell(shellIndex)) return;
            if (StructuralModelAnalysisBridge.GetShellType(shellIndex) != (int)eShellType.ShellThin)
                return;
            if (ShellMesh.Number < 1) return;

            // w is the write slot: kept elements slide down, order is preserved, and dropped ones
            // are skipped. For example, dropping element 2 of 4 moves 3 to 2 and 4 to 3, and
            // Number becomes 3.
            int w = 0;
            for (int i = 1; i <= ShellMesh.Number; i++)
            {
                if (ShellMesh.InShell[i] != shellIndex)
                {
                    w++;
                    if (w != i) CopyMeshElem(i, w);
                    continue;
                }

                int np = ShellMesh.PointNumbers[i];
                if (np < 3)
                {
                    w++;
                    if (w != i) CopyMeshElem(i, w);
                    continue;
                }

                // The centre is the average of the joint coordinates whose numbers lie in
                // 1..JointMesh.Number.
                double cx = 0, cy = 0, cz = 0;
                int cnt = 0;
                for (int k = 1; k <= np; k++)
                {
                    int j = ShellMesh.JointNo[i, k];
                    if (j < 1 || j > JointMesh.Number) continue;
                    cx += JointMesh.XReal[j];
                    cy += JointMesh.YReal[j];
                    cz += JointMesh.ZReal[j];
                    cnt++;
                }
                if (cnt < 1)
                {
                    w++;
                    if (w != i) CopyMeshElem(i, w);
                    continue;
                }

                cx /= cnt;
                cy /= cnt;
                cz /= cnt;
                // An element is dropped only when its centre projects and lands in an opening. A
                // failed projection keeps it, and the projection distance is not checked here.
                if (SlabOpeningGeometry.TryProjectAmsToUv(shellIndex, cx, cy, cz,
                        out double u, out double v, out _)
                    && SlabOpeningStore.ContainsUv(shellIndex, u, v))
                    continue; // داخل بازشو — بندازیم

                w++;
                if (w != i) CopyMeshElem(i, w);
            }

            // Only the element count shrinks. JointMesh entries used solely by dropped elements
            // remain.
            ShellMesh.Number = w;
        }

        /// <summary>
        /// Copies the point count, the owning shell and joints 1..np. Target joint slots past np
        /// keep their old values.
        /// </summary>
        private static void CopyMeshElem(int from, int to)
        {
            ShellMesh.PointNumbers[to] = ShellMesh.PointNumbers[from];
            ShellMesh.InShell[to] = ShellMesh.InShell[from];
            int np = ShellMesh.PointNumbers[from];
            for (int k = 1; k <= np; k++)
                ShellMesh.JointNo[to, k] = ShellMesh.JointNo[from, k];
        }

        /// <summary>
        /// Builds sorted 0–1 station lists. The uniform stations are extended with every polygon
        /// vertex or rectangle edge of the shell's openings, each clamped and recorded as
        /// protected. Sort, Dedup, CollapseSlivers and TrimStations then run in that order.
        /// Protection only matters in TrimStations, so a protected edge can still be removed as a
        /// sliver.
        /// </summary>
        private static bool TryBuildStationAxes(int lineCountX, int lineCountY,
            IEnumerable<SlabOpeningStore.SlabOpening> openings,
            out List<double> sU, out List<double> tV)
        {
            sU = null;
            tV = null;

            // Forcing at least 2 keeps both 0 and 1 and makes nx-1 nonzero.
            int nx = System.Math.Max(2, lineCountX);
            int ny = System.Math.Max(2, lineCountY);
            var us = new List<double>(nx);
            var vs = new List<double>(ny);
            for (int i = 0; i < nx; i++) us.Add(i / (double)(nx - 1));
            for (int j = 0; j < ny; j++) vs.Add(j / (double)(ny - 1));

            var protectU = new List<double>();
            var protectV = new List<double>();

            if (openings != null)
            {
                foreach (var op in openings)
                {
                    if (op == null) continue;
                    if (op.HasPolygon)
                    {
                        for (int k = 0; k < op.PolyU.Length; k++)
                        {
                            AddUnique(us, op.PolyU[k]);
                            AddUnique(vs, op.PolyV[k]);
                            protectU.Add(Clamp01(op.PolyU[k]));
                            protectV.Add(Clamp01(op.PolyV[k]));
                        }
                        continue;
                    }

                    AddUnique(us, op.U0);
                    AddUnique(us, op.U1);
                    AddUnique(vs, op.V0);
                    AddUnique(vs, op.V1);
                    protectU.Add(Clamp01(op.U0));
                    protectU.Add(Clamp01(op.U1));
                    protectV.Add(Clamp01(op.V0));
                    protectV.Add(Clamp01(op.V1));
                }
            }

            // Dedup compares neighbours, so it must follow the sort. Values between 1e-9 and 1e-6
            // apart pass AddUnique and are merged there.
            us.Sort();
            vs.Sort();
            Dedup(us);
            Dedup(vs);

            // حذف ایستگاه‌های خیلی نزدیک به هم که هندسه را می‌بلعند
            CollapseSlivers(us);
            CollapseSlivers(vs);

            // سقف مش
            TrimStations(us, protectU);
            TrimStations(vs, protectV);

            if (us.Count < 2 || vs.Count < 2)
                return false;

            sU = us;
            tV = vs;
            return true;
        }

        private static bool CenterInside(int shellIndex, double u, double v)
        {
            return SlabOpeningStore.ContainsUv(shellIndex, u, v);
        }

        /// <summary>
        /// Projects the first end point of an X line (verticalX true) or a Y line to (u,v). The
        /// line is rejected when that point lies 0.08 model units or more from the slab.
        /// </summary>
        private static bool TryMeshLineUv(int shell, int line, bool verticalX, out double u, out double v)
        {
            u = v = 0;
            double ax, ay, az;
            if (verticalX)
            {
                ax = StructuralModelAnalysisBridge.GetShellMeshLineXx1(shell, line);
                ay = StructuralModelAnalysisBridge.GetShellMeshLineXy1(shell, line);
                az = StructuralModelAnalysisBridge.GetShellMeshLineXz1(shell, line);
            }
            else
            {
                ax = StructuralModelAnalysisBridge.GetShellMeshLineYx1(shell, line);
                ay = StructuralModelAnalysisBridge.GetShellMeshLineYy1(shell, line);
                az = StructuralModelAnalysisBridge.GetShellMeshLineYz1(shell, line);
            }
            if (!SlabOpeningGeometry.TryProjectAmsToUv(shell, ax, ay, az, out u, out v, out double d))
                return false;
            return d < 0.08; // خط باید روی مشبندی واقعی شل باشد
        }

        /// <summary>
        /// Clamps s to 0–1 and appends it unless an entry already lies within 1e-9. It does not
        /// keep the list sorted.
        /// </summary>
        private static void AddUnique(List<double> list, double s)
        {
            s = Clamp01(s);
            for (int i = 0; i < list.Count; i++)
                if (System.Math.Abs(list[i] - s) <= InsideEps)
                    return;
            list.Add(s);
        }

        /// <summary>
        /// Walks the sorted list backwards and removes any station within Tol of its predecessor,
        /// so the lower value of a close pair survives.
        /// </summary>
        private static void Dedup(List<double> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
                if (System.Math.Abs(list[i] - list[i - 1]) <= Tol)
                    list.RemoveAt(i);
        }

        /// <summary>
        /// Removes stations that leave gaps under 0.015, working from the end and favouring the
        /// first and last stations. For example, [0, 0.01, 0.5, 0.99, 1] loses 0.99, then 0.01,
        /// leaving [0, 0.5, 1].
        /// </summary>
        private static void CollapseSlivers(List<double> list)
        {
            // خرده‌چشم کمتر از ~1.5٪ بازه کلی حذف تا روی بازشو مثلث‌های لب له نشوند
            for (int i = list.Count - 1; i > 0; i--)
            {
                double gap = list[i] - list[i - 1];
                if (gap >= 0.015) continue;
                // ایستگاه‌های ابتدا و انتها حفظ می‌شوند
                if (i == 1)
                    list.RemoveAt(i);
                else if (i == list.Count - 1)
                    list.RemoveAt(i - 1);
                else
                    list.RemoveAt(i);
            }
        }

        /// <summary>
        /// Caps the list at 48 by repeatedly removing the unprotected interior station whose
        /// neighbours are closest together. End stations are never candidates. If every interior
        /// station is protected, the loop stops and the list may stay above 48.
        /// </summary>
        private static void TrimStations(List<double> list, List<double> protect)
        {
            while (list.Count > 48)
            {
                int worst = -1;
                double worstGap = 0;
                for (int i = 1; i < list.Count - 1; i++)
                {
                    bool protected_ = false;
                    if (protect != null)
                    {
                        for (int p = 0; p < protect.Count; p++)
                            if (System.Math.Abs(list[i] - protect[p]) <= Tol) { protected_ = true; break; }
                    }
                    if (protected_) continue;
                    // The span list[i+1] - list[i-1] measures how crowded station i is. Removing
                    // the smallest span loses the least coverage.
                    double gap = list[i + 1] - list[i - 1];
                    if (worst < 0 || gap < worstGap)
                    {
                        worstGap = gap;
                        worst = i;
                    }
                }
                if (worst < 0) return;
                list.RemoveAt(worst);
            }
        }

        private static double Clamp01(double x)
        {
            return x < 0 ? 0 : (x > 1 ? 1 : x);
        }

        private struct P { public double X, Y, Z; }

        private static P Pt(int j)
        {
            return new P
            {
                X = StructuralModelAnalysisBridge.GetX(j),
                Y = StructuralModelAnalysisBridge.GetY(j),
                Z = StructuralModelAnalysisBridge.GetZ(j)
            };
        }

        /// <summary>
        /// Linear interpolation: t=0 gives a and t=1 gives b.
        /// </summary>
        private static P Lerp(P a, P b, double t)
        {
            return new P
            {
                X = a.X + (b.X - a.X) * t,
                Y = a.Y + (b.Y - a.Y) * t,
                Z = a.Z + (b.Z - a.Z) * t
            };
        }
    }
}
