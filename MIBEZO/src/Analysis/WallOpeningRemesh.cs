/*
 * Fits a wall shell's mesh stations to the edges of its rectangular openings and drops quads whose
 * centres lie inside an opening. TryBuildStationAxes is the shared core. It merges evenly spaced
 * fractions with the clamped opening edges, sorts them, removes near-duplicates and slivers, trims
 * towards 100 stations, then flips them to s = 1 − U and t = 1 − V. RefineWallMeshLinesAfterBuild
 * writes those stations into the shell's stored mesh lines through StructuralModelAnalysisBridge,
 * and TryBuildWithOpenings builds joints and quads from them directly. QuadInsideOpening maps a
 * stored quad back to U/V and tests its centre against WallOpeningStore.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// Opening-aware wall mesh: stations at opening edges exactly; quads filtered by element center
    /// inside opening rect.
    /// </summary>
    public static class WallOpeningRemesh
    {
        /// <summary>
        /// Tol merges coincident stations and matches protected edges; InsideEps is the tighter
        /// match when adding opening edges and the inset that keeps a centre exactly on an opening
        /// border from counting as inside.
        /// </summary>
        private const double Tol = 1e-6;
        private const double InsideEps = 1e-9;

        /// <summary>
        /// Acts only on shells with openings, shell type 2 and at least two stored lines each way;
        /// otherwise, or if the station axes collapse, the shell is left untouched. The stored line
        /// counts only set the base even spacing. The counts are then overwritten and both
        /// endpoints of every line rewritten.
        /// </summary>
        public static void RefineWallMeshLinesAfterBuild(int shellIndex)
        {
            if (!WallOpeningStore.HasAnyForShell(shellIndex))
                return;

            if (StructuralModelAnalysisBridge.GetShellType(shellIndex) != 2)
                return;

            var nx = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(shellIndex);
            var ny = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(shellIndex);
            if (nx < 2 || ny < 2)
                return;

            if (!TryBuildStationAxes(nx, ny, WallOpeningStore.ForShell(shellIndex), out var sProduct, out var tFromTop))
                return;

            var j1 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 1);
            var j2 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 2);
            var j3 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 3);
            var j4 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 4);

            // p1..p4 here are joints 1..4 as stored, not the renamed corners inside
            // ShellWallMesh.TryBuildProductMesh.
            var p1 = Pt(j1);
            var p2 = Pt(j2);
            var p3 = Pt(j3);
            var p4 = Pt(j4);

            var n = sProduct.Count;
            var m = tFromTop.Count;
            StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesX(shellIndex, n);
            StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesY(shellIndex, m);

            // X line i runs at fraction s from the p4→p1 edge to the p3→p2 edge, the pairing
            // ShellWallMesh uses for its divX stations; lines are numbered from 1.
            for (var i = 0; i < n; i++)
            {
                var s = sProduct[i];
                var leftEdge = Lerp(p4, p1, s);
                var rightEdge = Lerp(p3, p2, s);
                var line = i + 1;
                StructuralModelAnalysisBridge.SetShellMeshLineXx1(shellIndex, line, leftEdge.X);
                StructuralModelAnalysisBridge.SetShellMeshLineXy1(shellIndex, line, leftEdge.Y);
                StructuralModelAnalysisBridge.SetShellMeshLineXz1(shellIndex, line, leftEdge.Z);
                StructuralModelAnalysisBridge.SetShellMeshLineXx2(shellIndex, line, rightEdge.X);
                StructuralModelAnalysisBridge.SetShellMeshLineXy2(shellIndex, line, rightEdge.Y);
                StructuralModelAnalysisBridge.SetShellMeshLineXz2(shellIndex, line, rightEdge.Z);
            }

            // Y line i runs at fraction t from the p4→p3 edge to the p1→p2 edge; s and t are both
            // 0 at joint 4.
            for (var i = 0; i < m; i++)
            {
                var t = tFromTop[i];
                var topEdge = Lerp(p4, p3, t);
                var bottomEdge = Lerp(p1, p2, t);
                var line = i + 1;
                StructuralModelAnalysisBridge.SetShellMeshLineYx1(shellIndex, line, topEdge.X);
                StructuralModelAnalysisBridge.SetShellMeshLineYy1(shellIndex, line, topEdge.Y);
                StructuralModelAnalysisBridge.SetShellMeshLineYz1(shellIndex, line, topEdge.Z);
                StructuralModelAnalysisBridge.SetShellMeshLineYx2(shellIndex, line, bottomEdge.X);
                StructuralModelAnalysisBridge.SetShellMeshLineYy2(shellIndex, line, bottomEdge.Y);
                StructuralModelAnalysisBridge.SetShellMeshLineYz2(shellIndex, line, bottomEdge.Z);
            }
        }

        /// <summary>
        /// True when the center of this quad lies inside an opening.
        /// </summary>
        public static bool QuadInsideOpening(int shellIndex, int jLine, int kLine, int nxStored, int nyStored)
        {
            // jLine and kLine are the quad's lower 1-based X and Y line numbers, so each must be
            // below its stored count; shells without openings or out-of-range numbers give false.
            if (!WallOpeningStore.HasAnyForShell(shellIndex))
                return false;

            if (nxStored < 2 || nyStored < 2)
                return false;

            if (jLine < 1 || kLine < 1 || jLine >= nxStored || kLine >= nyStored)
                return false;

            // Only each line's first endpoint is projected; the two X lines give the centre's u
            // and the two Y lines its v, each as a mean of two values, and any projection failure
            // gives false.
            if (!TryMeshLineUv(shellIndex, jLine, verticalX: true, out var uLeft, out var vLeftA))
                return false;
            if (!TryMeshLineUv(shellIndex, jLine + 1, verticalX: true, out var uRight, out var vLeftB))
                return false;
            if (!TryMeshLineUv(shellIndex, kLine, verticalX: false, out var uHBottom, out var vTop))
                return false;
            if (!TryMeshLineUv(shellIndex, kLine + 1, verticalX: false, out var uHTop, out var vBottom))
                return false;

            var uC = 0.5 * (uLeft + uRight);
            var vC = 0.5 * (vTop + vBottom);
            return CenterInside(shellIndex, uC, vC);
        }

        /// <summary>
        /// Build mesh joints/quads on stations, skipping quad centers inside opening rectangles.
        /// Axes in s=1−U cartesian and t=1−V from top (same as <see cref="ShellWallMesh.TryBuildProductMesh"/>).
        /// </summary>
        public static bool TryBuildWithOpenings(
            ShellWallMesh.MeshPoint j1,
            ShellWallMesh.MeshPoint j2,
            ShellWallMesh.MeshPoint j3,
            ShellWallMesh.MeshPoint j4,
            int baseDivX,
            int baseDivY,
            IList<WallOpeningStore.WallOpening> openings,
            out List<ShellWallMesh.MeshPoint> joints,
            out List<int[]> quads,
            out string failReason)
        {
            // Joints come from bilinear interpolation of the corners, not from line intersections
            // as in ShellWallMesh, so the only failure is collapsed station axes. Every station
            // joint is kept, including those inside an opening that no quad uses.
            joints = null;
            quads = null;
            failReason = null;

            // Counts below 1 count as 1; adding 1 turns divisions into the line counts
            // TryBuildStationAxes takes.
            var nx = Math.Max(1, baseDivX) + 1;
            var ny = Math.Max(1, baseDivY) + 1;
            if (!TryBuildStationAxes(nx, ny, openings, out var sProduct, out var tFromTop))
            {
                failReason = "opening stations collapsed";
                return false;
            }

            var iCount = sProduct.Count;
            var jCount = tFromTop.Count;
            var qx = iCount - 1;
            var qy = jCount - 1;

            joints = new List<ShellWallMesh.MeshPoint>(iCount * jCount);
            // Joint (i, j) sits at index i·jCount + j: i walks s along the j4→j1 and j3→j2 edges,
            // j walks t between them.
            for (var i = 0; i < iCount; i++)
            {
                var left = LerpMp(j4, j1, sProduct[i]);
                var right = LerpMp(j3, j2, sProduct[i]);
                for (var j = 0; j < jCount; j++)
                    joints.Add(LerpMp(left, right, tFromTop[j]));
            }

            quads = new List<int[]>();
            for (var ix = 1; ix <= qx; ix++)
            {
                for (var iy = 1; iy <= qy; iy++)
                {
                    // u = 1 − s and v = 1 − t return the centre to the openings' own U/V; s
                    // stations 0.5 and 0.6 give uC = 0.45.
                    var uC = 1.0 - 0.5 * (sProduct[ix - 1] + sProduct[ix]);
                    var vC = 1.0 - 0.5 * (tFromTop[iy - 1] + tFromTop[iy]);
                    if (CenterInsideList(openings, uC, vC))
                        continue;

                    // Corners (ix−1, iy−1), (ix−1, iy), (ix, iy), (ix, iy−1) follow the same
                    // cyclic order as ShellWallMesh; with jCount 3 the first quad is {0, 1, 4, 3}.
                    var n1 = (ix - 1) * jCount + (iy - 1);
                    var n2 = n1 + 1;
                    var n3 = n1 + jCount + 1;
                    var n4 = n1 + jCount;
                    quads.Add(new[] { n1, n2, n3, n4 });
                }
            }

            return true;
        }

        /// <summary>
        /// Example: lineCountX 3 and one opening from U 0.2 to 0.4 give u stations 0, 0.2, 0.4,
        /// 0.5, 1, hence s = 0, 0.5, 0.6, 0.8, 1. Returns false when either axis ends with fewer
        /// than two stations.
        /// </summary>
        private static bool TryBuildStationAxes(
            int lineCountX,
            int lineCountY,
            IEnumerable<WallOpeningStore.WallOpening> openings,
            out List<double> sProduct,
            out List<double> tFromTop)
        {
            sProduct = null;
            tFromTop = null;

            // At least two lines per axis, so the even spacing always includes 0 and 1 and never
            // divides by zero.
            var nx = Math.Max(2, lineCountX);
            var ny = Math.Max(2, lineCountY);

            var uAxis = new List<double>();
            var vAxis = new List<double>();
            var protectU = new List<double>();
            var protectV = new List<double>();

            // Even stations run from 1 down to 0 in U/V terms; the sort below puts them in
            // ascending order.
            for (var i = 0; i < nx; i++)
                uAxis.Add(1.0 - i / (double)(nx - 1));
            for (var j = 0; j < ny; j++)
                vAxis.Add(1.0 - j / (double)(ny - 1));

            if (openings != null)
            {
                foreach (var o in openings)
                {
                    if (o == null)
                        continue;

                    // Opening edges are clamped into 0..1 and added as stations, and the same
                    // clamped values are recorded as protected from trimming.
                    AddUnique(uAxis, o.U0);
                    AddUnique(uAxis, o.U1);
                    AddUnique(vAxis, o.V0);
                    AddUnique(vAxis, o.V1);

                    protectU.Add(Clamp01(o.U0));
                    protectU.Add(Clamp01(o.U1));
                    protectV.Add(Clamp01(o.V0));
                    protectV.Add(Clamp01(o.V1));
                }
            }

            // Dedup and CollapseSlivers compare neighbours and so need sorted lists, and trimming
            // runs last so it counts only surviving stations. The protected values are consulted
            // only by trimming.
            uAxis.Sort();
            vAxis.Sort();
            Dedup(uAxis);
            Dedup(vAxis);
            CollapseSlivers(uAxis);
            CollapseSlivers(vAxis);
            TrimStations(uAxis, protectU);
            TrimStations(vAxis, protectV);

            if (uAxis.Count < 2 || vAxis.Count < 2)
                return false;

            // Flip to s = 1 − u and t = 1 − v, then sort ascending again and drop near-duplicates.
            sProduct = new List<double>(uAxis.Count);
            for (var i = 0; i < uAxis.Count; i++)
                sProduct.Add(1.0 - uAxis[i]);
            sProduct.Sort();
            Dedup(sProduct);

            tFromTop = new List<double>(vAxis.Count);
            for (var j = 0; j < vAxis.Count; j++)
                tFromTop.Add(1.0 - vAxis[j]);
            tFromTop.Sort();
            Dedup(tFromTop);

            return sProduct.Count >= 2 && tFromTop.Count >= 2;
        }

        private static bool CenterInside(int shellIndex, double u, double v)
        {
            return CenterInsideList(WallOpeningStore.ForShell(shellIndex), u, v);
        }

        /// <summary>
        /// Strict test with an InsideEps inset on every side, so a point on an opening border is
        /// outside; an opening with U0 not below U1, or V0 not below V1, never matches. Null lists
        /// and null entries are ignored.
        /// </summary>
        private static bool CenterInsideList(IEnumerable<WallOpeningStore.WallOpening> openings, double u, double v)
        {
            if (openings == null)
                return false;

            foreach (var o in openings)
            {
                if (o == null)
                    continue;
                if (u > o.U0 + InsideEps && u < o.U1 - InsideEps && v > o.V0 + InsideEps && v < o.V1 - InsideEps)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Projects the first endpoint of the given X or Y mesh line onto the wall's U/V through
        /// WallOpeningGeometry, failing when projection fails or its plane value is 0.05 or more. u
        /// and v are zeroed first because out parameters must be set on every path.
        /// </summary>
        private static bool TryMeshLineUv(int shell, int line, bool verticalX, out double u, out double v)
        {
            u = v = 0;
            double x1, y1, z1;
            if (verticalX)
            {
                x1 = StructuralModelAnalysisBridge.GetShellMeshLineXx1(shell, line);
                y1 = StructuralModelAnalysisBridge.GetShellMeshLineXy1(shell, line);
                z1 = StructuralModelAnalysisBridge.GetShellMeshLineXz1(shell, line);
            }
            else
            {
                x1 = StructuralModelAnalysisBridge.GetShellMeshLineYx1(shell, line);
                y1 = StructuralModelAnalysisBridge.GetShellMeshLineYy1(shell, line);
                z1 = StructuralModelAnalysisBridge.GetShellMeshLineYz1(shell, line);
            }

            if (!WallOpeningGeometry.TryProjectAmsToUv(shell, x1, y1, z1, out u, out v, out var plane))
                return false;

            return plane < 0.05;
        }

        /// <summary>
        /// Clamps before comparing, so an edge beyond the wall lands on 0 or 1 and merges with that
        /// boundary station instead of adding a new one.
        /// </summary>
        private static void AddUnique(List<double> list, double s)
        {
            s = Clamp01(s);
            for (var i = 0; i < list.Count; i++)
                if (Math.Abs(list[i] - s) <= InsideEps)
                    return;
            list.Add(s);
        }

        /// <summary>
        /// Needs a sorted list. Walking from the end compares each value with its current
        /// predecessor, so a chain of close values collapses onto its first member even when the
        /// chain spans more than Tol: 0.3, 0.3000005, 0.3000012 becomes 0.3.
        /// </summary>
        private static void Dedup(List<double> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
                if (Math.Abs(list[i] - list[i - 1]) <= Tol)
                    list.RemoveAt(i);
        }

        /// <summary>
        /// Of two sorted neighbours less than 0.008 apart, the upper is removed unless it is 1, in
        /// which case the lower goes, so 0 and 1 both survive: 0, 0.5, 0.505, 1 becomes 0, 0.5, 1,
        /// and 0, 0.995, 1 becomes 0, 1.
        /// </summary>
        private static void CollapseSlivers(List<double> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                if (list[i] - list[i - 1] >= 0.008)
                    continue;
                if (list[i] >= 1.0 - 1e-9)
                    list.RemoveAt(i - 1);
                else
                    list.RemoveAt(i);
            }
        }

        /// <summary>
        /// While over 100 stations remain, removes the unprotected interior station with the
        /// smallest gap to a neighbour, the lowest index winning ties. The first and last stations
        /// are never removed, and it stops early once every interior station is protected.
        /// </summary>
        private static void TrimStations(List<double> list, List<double> protect)
        {
            while (list.Count > 100)
            {
                var removeAt = -1;
                var worst = double.MaxValue;
                for (var i = 1; i < list.Count - 1; i++)
                {
                    if (IsProtected(list[i], protect))
                        continue;
                    var gap = Math.Min(list[i] - list[i - 1], list[i + 1] - list[i]);
                    if (gap < worst)
                    {
                        worst = gap;
                        removeAt = i;
                    }
                }

                if (removeAt < 0)
                    return;
                list.RemoveAt(removeAt);
            }
        }

        /// <summary>
        /// A station counts as protected when it lies within Tol of any recorded opening edge; a
        /// null list protects nothing.
        /// </summary>
        private static bool IsProtected(double s, List<double> protect)
        {
            if (protect == null)
                return false;
            for (var i = 0; i < protect.Count; i++)
                if (Math.Abs(protect[i] - s) <= Tol)
                    return true;
            return false;
        }

        private static double Clamp01(double x)
        {
            if (x < 0) return 0;
            if (x > 1) return 1;
            return x;
        }

        /// <summary>
        /// Private point for the shell's joint coordinates, separate from ShellWallMesh.MeshPoint,
        /// which is why there are two interpolation helpers below.
        /// </summary>
        private struct P
        {
            public double X, Y, Z;
        }

        /// <summary>
        /// Reads a joint's coordinates by joint number through StructuralModelAnalysisBridge.
        /// </summary>
        private static P Pt(int joint)
        {
            return new P
            {
                X = StructuralModelAnalysisBridge.GetX(joint),
                Y = StructuralModelAnalysisBridge.GetY(joint),
                Z = StructuralModelAnalysisBridge.GetZ(joint),
            };
        }

        private static P Lerp(P a, P b, double t)
        {
            return new P
            {
                X = a.X + (b.X - a.X) * t,
                Y = a.Y + (b.Y - a.Y) * t,
                Z = a.Z + (b.Z - a.Z) * t,
            };
        }

        private static ShellWallMesh.MeshPoint LerpMp(ShellWallMesh.MeshPoint a, ShellWallMesh.MeshPoint b, double t)
        {
            return new ShellWallMesh.MeshPoint(
                a.X + (b.X - a.X) * t,
                a.Y + (b.Y - a.Y) * t,
                a.Z + (b.Z - a.Z) * t);
        }
    }
}
