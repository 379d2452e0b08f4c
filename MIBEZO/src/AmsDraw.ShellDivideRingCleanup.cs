using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32.SafeHandles;
using System.Linq;
using ETABSv1;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using Point = NetTopologySuite.Geometries.Point;
using MIBEZO.Core;
namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Accepts a face only if every test below passes, and any exception along the way counts
        /// as rejection. The tests are: the interior point lies in or near the shell; the overlap
        /// with the shell covers almost all of the face; every vertex is finite, within ±1e5 and no
        /// more than 1.0 outside shellEnv; and the face's larger envelope side is no more than
        /// BeamDivideMaxSpan.
        /// </summary>
        private static bool FaceBelongsToShell(Polygon face, Polygon shell, Envelope shellEnv, double tol)
        {
            Point interior;
            // A failure while computing the interior point rejects the face instead of
            // propagating.
            try { interior = face.InteriorPoint; }
            catch { return false; }
            if (interior == null) return false;

            // An interior point just outside the shell is still tolerated up to twice tol, so with
            // tol 0.01 a point 0.015 away passes this test and goes on to the area check.
            if (!shell.Covers(interior))
            {
                if (shell.Distance(interior) > tol * 2.0) return false;
            }

            try
            {
                Geometry inter = shell.Intersection(face);
                if (inter == null || inter.IsEmpty) return false;
                // Faces under 0.05 in area use the GenMinCoverage fraction, and larger faces must
                // be at least 98% covered. For example, a face of area 2.0 needs an intersection
                // area of at least 1.96.
                double minCover = face.Area < 0.05 ? GenMinCoverage : 0.98;
                if (inter.Area < face.Area * minCover) return false;
            }
            catch { return false; }

            // 不可用 face.Covers(shell)：小孔殼網格會切到內孔，內殼面積恆大於外殼網格面。

            Coordinate[] ring = face.ExteriorRing.Coordinates;
            int n = ring.Length;
            // The closing vertex duplicates the first, so it is dropped from the count and each
            // corner is checked only once.
            if (n > 1 && ring[0].Distance(ring[n - 1]) <= tol) n--;
            for (int i = 0; i < n; i++)
            {
                Coordinate c = ring[i];
                if (!Finite(c.X, c.Y)) return false;
                if (Math.Abs(c.X) > 1e5 || Math.Abs(c.Y) > 1e5) return false;
                // The shell envelope is widened by a fixed 1.0 on each side, independent of tol.
                if (c.X < shellEnv.MinX - 1.0 || c.X > shellEnv.MaxX + 1.0) return false;
                if (c.Y < shellEnv.MinY - 1.0 || c.Y > shellEnv.MaxY + 1.0) return false;
            }

            Envelope fe = face.EnvelopeInternal;
            if (Math.Max(fe.Width, fe.Height) > BeamDivideMaxSpan) return false;

            return true;
        }

        /// <summary>
        /// Copies each coordinate before rounding it through the precision model, so the caller's
        /// array is left unchanged.
        /// </summary>
        private static Coordinate[] SnapCoords(Coordinate[] coords, PrecisionModel pm)
        {
            Coordinate[] o = new Coordinate[coords.Length];
            for (int i = 0; i < coords.Length; i++)
            {
                o[i] = new Coordinate(coords[i]);
                pm.MakePrecise(o[i]);
            }
            return o;
        }

        /// <summary>
        /// Walks nested collections recursively and adds a fresh copy of every line string longer
        /// than tol, built with gf. Points, polygons and shorter lines are skipped silently.
        /// </summary>
        private static void AppendLineStrings(Geometry g, List<LineString> dest, GeometryFactory gf, double tol)
        {
            if (g == null || g.IsEmpty) return;
            LineString ls = g as LineString;
            if (ls != null)
            {
                if (ls.Length > tol) dest.Add(gf.CreateLineString(ls.Coordinates.Select(c => new Coordinate(c)).ToArray()));
                return;
            }
            if (g is MultiLineString || g is GeometryCollection)
                for (int i = 0; i < g.NumGeometries; i++)
                    AppendLineStrings(g.GetGeometryN(i), dest, gf, tol);
        }

        /// <summary>
        /// Same traversal as AppendLineStrings, but it adds the original line instances rather than
        /// copies.
        /// </summary>
        private static void FlattenLines(Geometry g, List<Geometry> dest, double tol)
        {
            if (g == null || g.IsEmpty) return;
            LineString ls = g as LineString;
            if (ls != null)
            {
                if (ls.Length > tol) dest.Add(ls);
                return;
            }
            if (g is MultiLineString || g is GeometryCollection)
                for (int i = 0; i < g.NumGeometries; i++)
                    FlattenLines(g.GetGeometryN(i), dest, tol);
        }

        /// <summary>
        /// Keeps the first of any group of lines whose two endpoints match within tol, in the same
        /// or reversed direction. Only endpoints are compared, so two different paths between the
        /// same ends count as duplicates. Null lines and lines no longer than tol are dropped, and
        /// the scan is quadratic in the number of kept lines.
        /// </summary>
        private static List<LineString> DedupLineStrings(List<LineString> lines, double tol)
        {
            List<LineString> outL = new List<LineString>();
            foreach (LineString ls in lines)
            {
                if (ls == null || ls.Length <= tol) continue;
                Coordinate p0 = ls.GetCoordinateN(0);
                Coordinate p1 = ls.GetCoordinateN(ls.NumPoints - 1);
                bool dup = false;
                foreach (LineString o in outL)
                {
                    Coordinate q0 = o.GetCoordinateN(0);
                    Coordinate q1 = o.GetCoordinateN(o.NumPoints - 1);
                    if ((p0.Distance(q0) <= tol && p1.Distance(q1) <= tol) ||
                        (p0.Distance(q1) <= tol && p1.Distance(q0) <= tol))
                    {
                        dup = true;
                        break;
                    }
                }
                if (!dup) outL.Add(ls);
            }
            return outL;
        }

        /// <summary>
        /// Needs at least four coordinates, which is a closed triangle. Returns an open ring of at
        /// least three points with consecutive near-duplicates removed, or null if any point is NaN
        /// or infinite or too few points remain.
        /// </summary>
        private static Coordinate[] CleanRingCoords(Coordinate[] coords, double tol)
        {
            if (coords == null || coords.Length < 4) return null;
            int n = coords.Length;
            if (coords[0].Distance(coords[n - 1]) <= tol) n--;
            var list = new List<Coordinate>();
            for (int i = 0; i < n; i++)
            {
                Coordinate c = coords[i];
                if (!Finite(c.X, c.Y)) return null;
                if (list.Count > 0 && list[list.Count - 1].Distance(c) <= tol) continue;
                list.Add(new Coordinate(c.X, c.Y));
            }
            // Dropping consecutive duplicates can leave the last kept point on top of the first,
            // so the wrap-around is checked again here.
            if (list.Count > 1 && list[0].Distance(list[list.Count - 1]) <= tol)
                list.RemoveAt(list.Count - 1);
            return list.Count >= 3 ? list.ToArray() : null;
        }

        /// <summary>
        /// Rings are visited largest first. A ring counts as a duplicate when its area and its
        /// vertex-average centre both lie within 0.05 of an already kept ring. The vertex average
        /// is not the area centroid, so rings with unevenly spaced vertices can differ here even
        /// when their shapes coincide.
        /// </summary>
        private static List<Coordinate[]> DedupBeamRings(List<Coordinate[]> rings)
        {
            // 大塊優先；同一中心、同一面積的重複外環只保留第一個。
            var outR = new List<Coordinate[]>();
            foreach (Coordinate[] r in rings.OrderByDescending(BeamRingArea))
            {
                double cx = r.Average(p => p.X);
                double cy = r.Average(p => p.Y);
                double a = BeamRingArea(r);
                bool dup = false;
                foreach (Coordinate[] k in outR)
                {
                    double kx = k.Average(p => p.X);
                    double ky = k.Average(p => p.Y);
                    if (Math.Abs(BeamRingArea(k) - a) <= 0.05 &&
                        Math.Abs(kx - cx) <= 0.05 &&
                        Math.Abs(ky - cy) <= 0.05) { dup = true; break; }
                }
                if (!dup) outR.Add(r);
            }
            return outR;
        }

        /// <summary>
        /// Shoelace area that works on open rings because the modulo wraps the last vertex back to
        /// the first. A closing duplicate only adds a zero-length edge, and the absolute value
        /// makes the result independent of orientation. Example: (0,0),(2,0),(2,2),(0,2) gives a =
        /// 8 and b = 0, so the area is 4.
        /// </summary>
        private static double BeamRingArea(Coordinate[] r)
        {
            double a = 0;
            double b = 0;
            for (int i = 0; i < r.Length; i++)
            {
                Coordinate p1 = r[i];
                Coordinate p2 = r[(i + 1) % r.Length];
                a += p1.X * p2.Y;
                b += p1.Y * p2.X;
            }
            return 0.5 * Math.Abs(a - b);
        }

        /// <summary>
        /// Fills the shared temporary point arrays from index 1 upward, with every point at height
        /// Z. If cleaning fails, nothing is written, not even the count, so the earlier contents
        /// stay in place. The arrays must hold at least clean.Length + 1 entries.
        /// </summary>
        private static void WriteBeamTempPoints(Coordinate[] ring, double Z)
        {
            Coordinate[] clean = DedupConsecutiveAfterRound(ring);
            if (clean == null || clean.Length < 3) return;
            Myglobals.PointNumbersTemp = clean.Length;
            for (int i = 0; i < clean.Length; i++)
            {
                Myglobals.PointXTemp[i + 1] = clean[i].X;
                Myglobals.PointYTemp[i + 1] = clean[i].Y;
                Myglobals.PointZTemp[i + 1] = Z;
            }
        }

        /// <summary>
        /// Rounds each point to `rounding` decimals and then drops any point within
        /// ShellCreateJointSnap of the previous kept point, using 0.01 when that value is not
        /// positive. For example, with a snap of 0.01 the points (0,0),(0.005,0),(1,0) lose
        /// (0.005,0), because 0.005² ≤ 0.01². Any null or non-finite point, or fewer than three
        /// survivors, gives null.
        /// </summary>
        public static Coordinate[] DedupConsecutiveAfterRound(Coordinate[] ring)
        {
            if (ring == null || ring.Length < 3) return null;
            var outPts = new List<Coordinate>(ring.Length);
            for (int i = 0; i < ring.Length; i++)
            {
                if (ring[i] == null) return null;
                double x = Math.Round(ring[i].X, rounding);
                double y = Math.Round(ring[i].Y, rounding);
                if (!Finite(x, y)) return null;
                double dup = ShellCreateJointSnap;
                if (dup <= 0) dup = 0.01;
                if (outPts.Count > 0)
                {
                    double dx = outPts[outPts.Count - 1].X - x;
                    double dy = outPts[outPts.Count - 1].Y - y;
                    // Squared distances are compared, which avoids a square root per point.
                    if (dx * dx + dy * dy <= dup * dup) continue;
                }
                outPts.Add(new Coordinate(x, y));
            }
            // After the scan the last point may coincide with the first, so it is removed to keep
            // the ring open.
            if (outPts.Count > 1)
            {
                double dup = ShellCreateJointSnap;
                if (dup <= 0) dup = 0.01;
                double dx = outPts[0].X - outPts[outPts.Count - 1].X;
                double dy = outPts[0].Y - outPts[outPts.Count - 1].Y;
                if (dx * dx + dy * dy <= dup * dup)
                    outPts.RemoveAt(outPts.Count - 1);
            }
            return outPts.Count >= 3 ? outPts.ToArray() : null;
        }

        private static bool Finite(double x, double y)
        {
            return !double.IsNaN(x) && !double.IsNaN(y) &&
                   !double.IsInfinity(x) && !double.IsInfinity(y);
        }

        /// <summary>
        /// Appends one line, prefixed with the local time of day, to divide_last.txt in the
        /// application base directory. Every exception is swallowed so that diagnostics can never
        /// interrupt the calling operation.
        /// </summary>
        public static void LogShellDivideDiag(string line)
        {
            try
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                string path = System.IO.Path.Combine(baseDir, "divide_last.txt");
                System.IO.File.AppendAllText(path,
                    DateTime.Now.ToString("HH:mm:ss") + " " + line + Environment.NewLine);
            }
            catch { }
        }

        /// <summary>
        /// 面殼角點含相同端點重複（什字／U 轉角）或外環自我相觸時回傳 true。
        /// </summary>
        public static bool ShellIsRepairableSelfTouch(int ioh)
        {
            try
            {
                // The shell's point numbers are read through the bridge, and fewer than four
                // cannot contain a repeated corner that encloses two pieces.
                int N = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(ioh);
                if (N < 4) return false;
                // Repeated joint numbers are tested first. The geometric test below then catches
                // distinct joints that share a location.
                var jointRings = SplitShellByRepeatedJoints(ioh, N);
                if (jointRings != null && jointRings.Count >= 2) return true;
                Coordinate[] ring = BuildShellRingCoordsDeduped(ioh, N);
                if (ring == null || ring.Length < 4) return false;
                // A fixed tolerance of 0.01 decides when two corners touch.
                var cycles = SplitRingIntoSimpleCycles(ring, 0.01);
                return cycles != null && cycles.Count >= 2;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 通用挖空（多根梁軸、高跨比等）。
        /// </summary>
        public static bool TryDivideShellsByBeamsGeneral(int ioh, int hala,
            out List<Coordinate[]> rings, out double Z, out double shellArea, out string diag)
        {
            // All outputs and the shared diagnostic are reset before any early return, so a caller
            // never sees values left from a previous shell.
            rings = null;
            Z = 0;
            shellArea = 0;
            diag = null;
            LastGeneralBeamDiag = null;
            // Only shells whose type is 1 are divided, and any other type returns false with diag
            // null.
            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(ioh) != 1) return false;
            bool ok = TryDivideByBeamArrangement(ioh, hala, out rings, out Z, out shellArea, out diag);
            // The diagnostic is stored whether or not the division succeeded.
            LastGeneralBeamDiag = diag;
            return ok;
        }

        /// <summary>
        /// 只保留去相鄰重複端點後的多邊形。
        /// 不做 SimplifyNoHoles、SplitRingIntoSimpleCycles、孔殼或寬鬆 IsValid 過濾。
        /// </summary>
        private static Coordinate[] BuildShellRingCoordsDeduped(int ioh, int N)
        {
            try
            {
                var raw = new List<Coordinate>();
                // Shell point numbers run from 1 to N inclusive.
                for (int i = 1; i <= N; i++)
                {
                    int jt = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(ioh, i);
                    double jx = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jt), rounding);
                    double jy = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jt), rounding);
                    if (!Finite(jx, jy)) return null;
                    Coordinate c = new Coordinate(jx, jy);
                    // Uses a fixed 0.01 tolerance, unlike DedupConsecutiveAfterRound, which
                    // follows ShellCreateJointSnap.
                    if (raw.Count > 0 && raw[raw.Count - 1].Distance(c) <= 0.01)
                        continue;
                    raw.Add(c);
                }
                if (raw.Count > 1 && raw[0].Distance(raw[raw.Count - 1]) <= 0.01)
                    raw.RemoveAt(raw.Count - 1);
                return raw.Count >= 3 ? raw.ToArray() : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Always returns a list, possibly empty and never null. A ring that splits at self-touch
        /// points into two or more usable pieces returns those pieces. Otherwise the whole ring
        /// becomes one polygon, repaired with Buffer(0) if it is invalid or not simple, and its
        /// simple parts are kept if their area is at least 0.00001.
        /// </summary>
        private static List<Polygon> NormalizeToSimpleShellPieces(Coordinate[] ring, GeometryFactory gf)
        {
            var result = new List<Polygon>();
            if (ring == null || ring.Length < 3 || gf == null) return result;
            try
            {
                var cycles = SplitRingIntoSimpleCycles(ring, 0.005);
                if (cycles != null && cycles.Count >= 2)
                {
                    foreach (Coordinate[] cy in cycles)
                    {
                        Polygon p = TryBuildSimplePolygon(cy, gf);
                        if (p != null && p.Area >= 0.00001) result.Add(p);
                    }
                    if (result.Count >= 2) return result;
                    // A split that yields fewer than two usable pieces is abandoned, and the whole
                    // ring is used instead.
                    result.Clear();
                }
                Polygon poly = TryBuildSimplePolygon(ring, gf);
                if (poly == null) return result;
                Geometry g = poly;
                if (!poly.IsValid || !poly.IsSimple)
                {
                    try { g = poly.Buffer(0); } catch { return result; }
                }
                if (g == null || g.IsEmpty) return result;
                AppendSimplePolygons(g, result);
                result = result.Where(x => x != null && !x.IsEmpty && x.Area >= 0.00001 && x.IsSimple).ToList();
                return result;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// Expects an open ring. It copies and closes the ring and forces counter-clockwise order.
        /// A polygon that is invalid or not simple is kept only if Buffer(0) turns it into a single
        /// Polygon, so a MultiPolygon result gives null.
        /// </summary>
        private static Polygon TryBuildSimplePolygon(Coordinate[] ring, GeometryFactory gf)
        {
            if (ring == null || ring.Length < 3 || gf == null) return null;
            try
            {
                Coordinate[] work = new Coordinate[ring.Length + 1];
                for (int i = 0; i < ring.Length; i++) work[i] = new Coordinate(ring[i].X, ring[i].Y);
                work[ring.Length] = new Coordinate(work[0]);
                // Orientation.IsCCW works on a closed ring, so the closing point is added before
                // the test.
                if (!Orientation.IsCCW(work))
                {
                    // Only the open part is reversed, and the closing point is then rewritten to
                    // match the new first vertex.
                    Array.Reverse(work, 0, ring.Length);
                    work[ring.Length] = new Coordinate(work[0]);
                }
                Polygon poly = gf.CreatePolygon(gf.CreateLinearRing(work));
                if (poly == null || poly.IsEmpty) return null;
                if (!poly.IsValid || !poly.IsSimple)
                {
                    try
                    {
                        Geometry b = poly.Buffer(0);
                        if (b is Polygon bp && !bp.IsEmpty) return bp;
                    }
                    catch { }
                    return null;
                }
                return poly;
            }
            catch { return null; }
        }

        /// <summary>
        /// Reads the shell's joint numbers, skips non-positive numbers and immediate repeats, and
        /// rounds the coordinates. It then splits the ring wherever the same joint number appears
        /// twice. A non-finite coordinate returns an empty list, and other exceptions return
        /// whatever the list holds at that moment.
        /// </summary>
        private static List<Coordinate[]> SplitShellByRepeatedJoints(int ioh, int N)
        {
            var rings = new List<Coordinate[]>();
            try
            {
                var joints = new List<int>();
                var coords = new List<Coordinate>();
                for (int i = 1; i <= N; i++)
                {
                    int jt = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(ioh, i);
                    if (jt <= 0) continue;
                    if (joints.Count > 0 && joints[joints.Count - 1] == jt) continue;
                    double jx = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jt), rounding);
                    double jy = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jt), rounding);
                    if (!Finite(jx, jy)) return rings;
                    joints.Add(jt);
                    coords.Add(new Coordinate(jx, jy));
                }
                // A closing joint equal to the first is removed so that the wrap pair is not
                // mistaken for a touch.
                if (joints.Count > 1 && joints[0] == joints[joints.Count - 1])
                {
                    joints.RemoveAt(joints.Count - 1);
                    coords.RemoveAt(coords.Count - 1);
                }
                if (joints.Count < 4) return rings;
                SplitJointRingRecursive(joints, coords, rings);
                rings = rings.Where(c => c != null && c.Length >= 3 && BeamRingArea(c) >= 0.00001).ToList();
            }
            catch { }
            return rings;
        }

        /// <summary>
        /// Finds the first pair of positions at least two apart that carry the same joint number
        /// and cuts the ring there into two loops. Both loops are split further when each has at
        /// least three joints and a non-negligible area. Example: joints 1,2,3,4,2,5,6 split at
        /// joint 2 into 2,3,4 and 2,5,6,1. A ring with no such pair is added whole, as a copy.
        /// </summary>
        private static void SplitJointRingRecursive(List<int> joints, List<Coordinate> coords, List<Coordinate[]> dest)
        {
            if (joints == null || coords == null || joints.Count < 3 || joints.Count != coords.Count) return;
            for (int i = 0; i < joints.Count; i++)
            {
                for (int j = i + 2; j < joints.Count; j++)
                {
                    if (i == 0 && j == joints.Count - 1) continue; // outer joint wrap, not an internal two-sided touch
                    if (joints[i] != joints[j]) continue;
                    var ja = new List<int>();
                    var ca = new List<Coordinate>();
                    for (int k = i; k <= j; k++)
                    {
                        ja.Add(joints[k]);
                        ca.Add(new Coordinate(coords[k].X, coords[k].Y));
                    }
                    if (ja.Count > 1 && ja[0] == ja[ja.Count - 1])
                    {
                        ja.RemoveAt(ja.Count - 1);
                        ca.RemoveAt(ca.Count - 1);
                    }
                    var jb = new List<int>();
                    var cb = new List<Coordinate>();
                    for (int k = j; k < joints.Count; k++)
                    {
                        jb.Add(joints[k]);
                        cb.Add(new Coordinate(coords[k].X, coords[k].Y));
                    }
                    for (int k = 0; k <= i; k++)
                    {
                        jb.Add(joints[k]);
                        cb.Add(new Coordinate(coords[k].X, coords[k].Y));
                    }
                    // Joining the tail to the head can put the same joint side by side, so these
                    // repeats are collapsed before testing.
                    DedupConsecutiveJoints(jb, cb);
                    if (jb.Count > 1 && jb[0] == jb[jb.Count - 1])
                    {
                        jb.RemoveAt(jb.Count - 1);
                        cb.RemoveAt(cb.Count - 1);
                    }
                    if (ja.Count >= 3 && jb.Count >= 3 &&
                        BeamRingArea(ca.ToArray()) >= 0.00001 &&
                        BeamRingArea(cb.ToArray()) >= 0.00001)
                    {
                        SplitJointRingRecursive(ja, ca, dest);
                        SplitJointRingRecursive(jb, cb, dest);
                        // Returning here stops the scan, because the two recursive calls have
                        // already added every piece of this ring.
                        return;
                    }
                }
            }
            dest.Add(coords.Select(c => new Coordinate(c.X, c.Y)).ToArray());
        }

        /// <summary>
        /// Compacts both lists in place and keeps coordinates aligned with their joints, for
        /// example 2,5,5,6 becomes 2,5,6. The wrap from last to first is not checked.
        /// </summary>
        private static void DedupConsecutiveJoints(List<int> joints, List<Coordinate> coords)
        {
            int w = 0;
            for (int r = 0; r < joints.Count; r++)
            {
                if (w > 0 && joints[w - 1] == joints[r]) continue;
                joints[w] = joints[r];
                coords[w] = coords[r];
                w++;
            }
            if (w < joints.Count)
            {
                joints.RemoveRange(w, joints.Count - w);
                coords.RemoveRange(w, coords.Count - w);
            }
        }

        /// <summary>
        /// Geometric counterpart of SplitShellByRepeatedJoints: corners count as touching when
        /// their coordinates lie within tol, whatever their joint numbers. Null points are skipped
        /// rather than rejecting the ring, and pieces smaller than 0.00001 in area are filtered
        /// out.
        /// </summary>
        private static List<Coordinate[]> SplitRingIntoSimpleCycles(Coordinate[] ring, double tol)
        {
            var result = new List<Coordinate[]>();
            if (ring == null || ring.Length < 3) return result;
            var pts = new List<Coordinate>();
            for (int i = 0; i < ring.Length; i++)
            {
                if (ring[i] == null) continue;
                if (pts.Count > 0 && pts[pts.Count - 1].Distance(ring[i]) <= tol) continue;
                pts.Add(new Coordinate(ring[i].X, ring[i].Y));
            }
            if (pts.Count > 1 && pts[0].Distance(pts[pts.Count - 1]) <= tol)
                pts.RemoveAt(pts.Count - 1);
            if (pts.Count < 3) return result;
            SplitRingCyclesRecursive(pts, tol, result);
            result = result.Where(c => c != null && c.Length >= 3 && BeamRingArea(c) >= 0.00001).ToList();
            return result;
        }

        /// <summary>
        /// Same cutting scheme as SplitJointRingRecursive, with distance tests in place of joint
        /// equality. Part a drops its repeated end only when it has at least four points, and only
        /// part b has consecutive near-duplicates collapsed.
        /// </summary>
        private static void SplitRingCyclesRecursive(List<Coordinate> ring, double tol, List<Coordinate[]> dest)
        {
            if (ring == null || ring.Count < 3) return;
            for (int i = 0; i < ring.Count; i++)
            {
                for (int j = i + 2; j < ring.Count; j++)
                {
                    if (ring[i].Distance(ring[j]) > tol) continue;
                    if (i == 0 && j == ring.Count - 1) continue;
                    var a = new List<Coordinate>();
                    for (int k = i; k <= j; k++) a.Add(new Coordinate(ring[k].X, ring[k].Y));
                    if (a.Count >= 4 && a[0].Distance(a[a.Count - 1]) <= tol)
                        a.RemoveAt(a.Count - 1);
                    var b = new List<Coordinate>();
                    for (int k = j; k < ring.Count; k++) b.Add(new Coordinate(ring[k].X, ring[k].Y));
                    for (int k = 0; k <= i; k++) b.Add(new Coordinate(ring[k].X, ring[k].Y));
                    b = DedupConsecutiveCoords(b, tol);
                    if (b.Count > 1 && b[0].Distance(b[b.Count - 1]) <= tol)
                        b.RemoveAt(b.Count - 1);
                    if (a.Count >= 3 && b.Count >= 3 && BeamRingArea(a.ToArray()) >= 0.00001 && BeamRingArea(b.ToArray()) >= 0.00001)
                    {
                        SplitRingCyclesRecursive(a, tol, dest);
                        SplitRingCyclesRecursive(b, tol, dest);
                        return;
                    }
                }
            }
            // No usable touch pair was found, so this ring is treated as a simple cycle and stored
            // as a copy.
            dest.Add(ring.Select(c => new Coordinate(c.X, c.Y)).ToArray());
        }
    }
}
