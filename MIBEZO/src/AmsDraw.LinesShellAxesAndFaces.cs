using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Polygonize;
using NetTopologySuite.Operation.Union;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Sets INTERSECTION to 1 when (X,Y,Z) lies on the segment from (X1,Y1,Z1) to (X2,Y2,Z2),
        /// ends included, within 0.001; otherwise 0. The trim and extend routines use it to tell a
        /// point on a frame from a point beyond its ends.
        /// </summary>
        public static void CheckIfPointOnLine3dTrim(double X1, double Y1, double Z1, double X2, double Y2, double Z2, double X, double Y, double Z)
        {
            const double tol = 0.001;
            INTERSECTION = 0;
            double dx = X2 - X1, dy = Y2 - Y1, dz = Z2 - Z1;
            double len2 = dx * dx + dy * dy + dz * dz;
            if (len2 <= tol * tol)
            {
                // A segment of no length holds only its own end point.
                if (Length3D(X, Y, Z, X1, Y1, Z1) <= tol) INTERSECTION = 1;
                return;
            }
            double len = Math.Sqrt(len2);
            double t = ((X - X1) * dx + (Y - Y1) * dy + (Z - Z1) * dz) / len2;
            if (t * len < -tol || (t - 1.0) * len > tol) return;
            double cx = X1 + t * dx, cy = Y1 + t * dy, cz = Z1 + t * dz;
            if (Length3D(X, Y, Z, cx, cy, cz) <= tol) INTERSECTION = 1;
        }

        /// <summary>
        /// Meeting point of line (X1,Y1,Z1)-(X2,Y2,Z2) with line (X3,Y3,Z3)-(X4,Y4,Z4), reported
        /// through INTERSECTION (1 = found) and Xdouble, Ydouble, Zdouble. With hala 0 both lines
        /// are taken as infinite; any other hala keeps only a point lying on both segments, ends
        /// included. Parallel lines and skew lines further apart than 0.001 give no point.
        /// </summary>
        public static void TwoLinesIntersection3D(int hala, double X1, double Y1, double Z1, double X2, double Y2, double Z2, double X3, double Y3, double Z3, double X4, double Y4, double Z4)
        {
            const double tol = 0.001;
            INTERSECTION = 0;
            double ux = X2 - X1, uy = Y2 - Y1, uz = Z2 - Z1;
            double vx = X4 - X3, vy = Y4 - Y3, vz = Z4 - Z3;
            double wx = X1 - X3, wy = Y1 - Y3, wz = Z1 - Z3;
            double a = ux * ux + uy * uy + uz * uz;
            double b = ux * vx + uy * vy + uz * vz;
            double c = vx * vx + vy * vy + vz * vz;
            double d = ux * wx + uy * wy + uz * wz;
            double e = vx * wx + vy * wy + vz * wz;
            if (a <= tol * tol || c <= tol * tol) return;
            double den = a * c - b * b;
            // Parallel (or collinear) lines have no single meeting point.
            if (den <= 1e-12 * a * c) return;
            double s = (b * e - c * d) / den;
            double t = (a * e - b * d) / den;
            double px = X1 + s * ux, py = Y1 + s * uy, pz = Z1 + s * uz;
            double qx = X3 + t * vx, qy = Y3 + t * vy, qz = Z3 + t * vz;
            if (Length3D(px, py, pz, qx, qy, qz) > tol) return;
            if (hala != 0)
            {
                double la = Math.Sqrt(a), lc = Math.Sqrt(c);
                if (s * la < -tol || (s - 1.0) * la > tol) return;
                if (t * lc < -tol || (t - 1.0) * lc > tol) return;
            }
            Xdouble = (px + qx) / 2.0;
            Ydouble = (py + qy) / 2.0;
            Zdouble = (pz + qz) / 2.0;
            INTERSECTION = 1;
        }

        /// <summary>
        /// Adds a frame between the two points; see addbeams00, which does the work. hala 0 is
        /// an interactive drawing (duplicate check and splitting of crossed frames); 1 adds the
        /// frame as given. A nonzero AnyBeam is the frame whose loads, releases and assignments
        /// the new frame copies.
        /// </summary>
        public static void addbeams(int hala, int AnyBeam, double FirstX, double FirstY, double FirstZ, double SecondX, double SecondY, double SecondZ, int FrameSection, double FrameRotateAngel, int FrameSecondary)
        {
            addbeams00(hala, AnyBeam, FirstX, FirstY, FirstZ, SecondX, SecondY, SecondZ, FrameSection, FrameRotateAngel, FrameSecondary);
        }

        /// <summary>
        /// Local axes of shell i, stored as the analysis model stores them: axis k runs from the
        /// shell centre to the centre plus its unit vector. Axis 3 is the plane normal (up for
        /// slabs), axis 1 is horizontal in the plane (global X for a horizontal shell), axis 2 =
        /// 3 x 1; axes 1 and 2 are then turned by the shell rotate angle (degrees) about axis 3.
        /// </summary>
        public static void CalculateLocalAxesShell(int i)
        {
            int n = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
            double[] x = new double[Math.Max(n, 0)], y = new double[x.Length], z = new double[x.Length];
            for (int k = 1; k <= n; k++)
            {
                int j = StructuralModelAnalysisBridge.GetShellJointNo(i, k);
                x[k - 1] = StructuralModelAnalysisBridge.GetX(j);
                y[k - 1] = StructuralModelAnalysisBridge.GetY(j);
                z[k - 1] = StructuralModelAnalysisBridge.GetZ(j);
            }
            double[,] dir = ShellAxisDirections(x, y, z, StructuralModelAnalysisBridge.GetShellRotateAngle(i), 1e-12);
            if (dir == null) return;

            double cx = StructuralModelAnalysisBridge.GetShellCenterX(i);
            double cy = StructuralModelAnalysisBridge.GetShellCenterY(i);
            double cz = StructuralModelAnalysisBridge.GetShellCenterZ(i);
            for (int k = 1; k <= 3; k++)
            {
                StructuralModelAnalysisBridge.SetShellAxisX1(i, k, cx);
                StructuralModelAnalysisBridge.SetShellAxisY1(i, k, cy);
                StructuralModelAnalysisBridge.SetShellAxisZ1(i, k, cz);
                StructuralModelAnalysisBridge.SetShellAxisX2(i, k, cx + dir[k, 0]);
                StructuralModelAnalysisBridge.SetShellAxisY2(i, k, cy + dir[k, 1]);
                StructuralModelAnalysisBridge.SetShellAxisZ2(i, k, cz + dir[k, 2]);
            }
        }

        /// <summary>
        /// Unit vectors of a shell's local axes from its corners (0-based), rows 1 to 3 of the
        /// result; null when there are fewer than three corners or the normal is shorter than
        /// tol. Axis 3 is the plane normal by Newell's method (up for a horizontal shell), axis 1
        /// is horizontal in the plane (global X for a horizontal shell), axis 2 = 3 x 1; axes 1
        /// and 2 are then turned by angleDeg about axis 3.
        /// </summary>
        internal static double[,] ShellAxisDirections(double[] x, double[] y, double[] z, double angleDeg, double tol)
        {
            int n = x.Length;
            if (n < 3) return null;
            double nx = 0, ny = 0, nz = 0;
            for (int k = 0; k < n; k++)
            {
                int b = k == n - 1 ? 0 : k + 1;
                nx += (y[k] - y[b]) * (z[k] + z[b]);
                ny += (z[k] - z[b]) * (x[k] + x[b]);
                nz += (x[k] - x[b]) * (y[k] + y[b]);
            }
            double nl = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (nl < tol) return null;
            nx /= nl; ny /= nl; nz /= nl;

            double e1x, e1y, e1z;
            if (Math.Abs(nz) > 1.0 - 1e-6)
            {
                if (nz < 0) { nx = -nx; ny = -ny; nz = -nz; }
                e1x = 1; e1y = 0; e1z = 0;
            }
            else
            {
                // The horizontal line of the plane (Z x n).
                e1x = -ny; e1y = nx; e1z = 0;
                double l1 = Math.Sqrt(e1x * e1x + e1y * e1y);
                e1x /= l1; e1y /= l1;
            }
            double e2x = ny * e1z - nz * e1y;
            double e2y = nz * e1x - nx * e1z;
            double e2z = nx * e1y - ny * e1x;

            double ang = angleDeg * Math.PI / 180.0;
            if (ang != 0.0)
            {
                double co = Math.Cos(ang), si = Math.Sin(ang);
                double r1x = co * e1x + si * e2x, r1y = co * e1y + si * e2y, r1z = co * e1z + si * e2z;
                double r2x = -si * e1x + co * e2x, r2y = -si * e1y + co * e2y, r2z = -si * e1z + co * e2z;
                e1x = r1x; e1y = r1y; e1z = r1z;
                e2x = r2x; e2y = r2y; e2z = r2z;
            }
            return new double[,] { { 0, 0, 0 }, { e1x, e1y, e1z }, { e2x, e2y, e2z }, { nx, ny, nz } };
        }

        /// <summary>Point of segment a-b nearest to p (plan).</summary>
        private static Coordinate ClosestPointOnSeg(Coordinate p, Coordinate a, Coordinate b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double len2 = dx * dx + dy * dy;
            if (len2 <= 0) return new Coordinate(a.X, a.Y);
            double t = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2;
            if (t < 0) t = 0;
            else if (t > 1) t = 1;
            return new Coordinate(a.X + t * dx, a.Y + t * dy);
        }

        /// <summary>Direction angle (radians, -pi..pi) of the vector from -> to.</summary>
        private static double AngleOf(Coordinate from, Coordinate to)
        {
            return Math.Atan2(to.Y - from.Y, to.X - from.X);
        }

        /// <summary>Snaps p to the tol grid, so points in one tol cell become the same point.</summary>
        private static Coordinate Quantize(Coordinate p, double tol)
        {
            if (tol <= 0) return new Coordinate(p.X, p.Y);
            return new Coordinate(Math.Round(p.X / tol) * tol, Math.Round(p.Y / tol) * tol);
        }

        /// <summary>Adds (x, y) to the joint catalog unless a catalog point lies within snap.</summary>
        private static void AddCat(List<Coordinate> cat, double x, double y, double snap)
        {
            if (!Finite(x, y)) return;
            var c = new Coordinate(x, y);
            for (int i = 0; i < cat.Count; i++)
                if (cat[i].Distance(c) <= snap) return;
            cat.Add(c);
        }

        /// <summary>True when every vertex of the ring lies inside the envelope.</summary>
        private static bool RingFullyInEnvelope(Coordinate[] ring, Envelope env)
        {
            if (ring == null || env == null) return false;
            for (int i = 0; i < ring.Length; i++)
                if (ring[i] == null || !env.Contains(ring[i])) return false;
            return true;
        }

        /// <summary>
        /// True when p lies within tol of any cut other than segs[selfIdx], so that end already
        /// joins another cut and needs no seal.
        /// </summary>
        private static bool EndpointTouchesOther(Coordinate p, List<Coordinate[]> segs, int selfIdx, double tol)
        {
            for (int j = 0; j < segs.Count; j++)
            {
                if (j == selfIdx || segs[j] == null || segs[j].Length < 2) continue;
                if (DistancePointToSeg(p, segs[j][0], segs[j][1]) <= tol) return true;
            }
            return false;
        }

        /// <summary>
        /// Intersection of segment p1-p2 with segment q1-q2 in plan, ends widened by tol. Crossing
        /// segments give their crossing point; collinear overlapping ones give the overlap point
        /// nearest to p1.
        /// </summary>
        private static bool TrySegmentIntersectionGeneral(Coordinate p1, Coordinate p2, Coordinate q1, Coordinate q2, double tol, out Coordinate hit)
        {
            hit = null;
            double rx = p2.X - p1.X, ry = p2.Y - p1.Y;
            double sx = q2.X - q1.X, sy = q2.Y - q1.Y;
            double rl = Math.Sqrt(rx * rx + ry * ry), sl = Math.Sqrt(sx * sx + sy * sy);
            if (rl <= tol) return false;
            if (sl <= tol)
            {
                if (DistancePointToSeg(q1, p1, p2) > tol) return false;
                hit = new Coordinate(q1.X, q1.Y);
                return true;
            }
            double den = rx * sy - ry * sx;
            double qpx = q1.X - p1.X, qpy = q1.Y - p1.Y;
            if (Math.Abs(den) <= 1e-12 * rl * sl)
            {
                // Parallel: only collinear segments can share points.
                if (Math.Abs(qpx * ry - qpy * rx) / rl > tol) return false;
                double t0 = (qpx * rx + qpy * ry) / (rl * rl);
                double t1 = ((q2.X - p1.X) * rx + (q2.Y - p1.Y) * ry) / (rl * rl);
                double lo = Math.Max(0.0, Math.Min(t0, t1)), hi = Math.Min(1.0, Math.Max(t0, t1));
                if (lo > hi + tol / rl) return false;
                hit = new Coordinate(p1.X + lo * rx, p1.Y + lo * ry);
                return true;
            }
            double t = (qpx * sy - qpy * sx) / den;
            double u = (qpx * ry - qpy * rx) / den;
            if (t * rl < -tol || (t - 1.0) * rl > tol) return false;
            if (u * sl < -tol || (u - 1.0) * sl > tol) return false;
            hit = new Coordinate(p1.X + t * rx, p1.Y + t * ry);
            return true;
        }

        /// <summary>
        /// Adds as faces the parts of the shell that no face covers (larger than 1e-3 in area), so
        /// the division does not lose slab area where the cuts failed to close a face.
        /// </summary>
        private static List<Coordinate[]> RecoverMissingArea(Polygon shell, List<Coordinate[]> faces, double tol)
        {
            if (shell == null || faces == null) return faces;
            var result = new List<Coordinate[]>(faces);
            try
            {
                GeometryFactory gf = shell.Factory;
                var polys = new List<Geometry>();
                foreach (var r in faces)
                {
                    if (r == null || r.Length < 3) continue;
                    var ring = r.Concat(new[] { r[0] }).Select(c => new Coordinate(c.X, c.Y)).ToArray();
                    try
                    {
                        Geometry pg = gf.CreatePolygon(ring);
                        if (!pg.IsValid) pg = pg.Buffer(0);
                        if (pg != null && !pg.IsEmpty) polys.Add(pg);
                    }
                    catch { }
                }
                Geometry covered = polys.Count > 0 ? UnaryUnionOp.Union(polys) : null;
                Geometry missing = covered == null ? shell : shell.Difference(covered);
                if (missing == null || missing.IsEmpty) return result;
                // Slivers along shared edges are numeric noise, not lost area.
                var pieces = new List<Coordinate[]>();
                CollectSoftRingsFromGeometry(missing, shell.EnvelopeInternal, pieces, tol);
                foreach (var p in pieces)
                    if (BeamRingArea(p) >= 1e-3) result.Add(p);
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Nodes the linework: line ends within tol of another line are first moved onto it, then
        /// everything is unioned so that crossings become vertices, and the result is split into
        /// single segments longer than tol, without repeats.
        /// </summary>
        private static List<LineString> NodeGeneralLinework(List<LineString> lines, GeometryFactory gf, double tol)
        {
            var outL = new List<LineString>();
            if (lines == null || lines.Count < 1) return outL;
            var src = new List<Geometry>();
            foreach (var l in lines)
                if (l != null && !l.IsEmpty && l.Length > tol) src.Add(l);
            if (src.Count < 1) return outL;
            Geometry all;
            try { all = UnaryUnionOp.Union(src); }
            catch { all = gf.BuildGeometry(src); }
            var flat = new List<Geometry>();
            FlattenLines(all, flat, tol);
            var seen = new HashSet<string>();
            foreach (var g in flat)
            {
                var cs = g.Coordinates;
                for (int i = 0; i + 1 < cs.Length; i++)
                {
                    Coordinate a = Quantize(cs[i], tol / 10.0), b = Quantize(cs[i + 1], tol / 10.0);
                    if (a.Distance(b) <= tol) continue;
                    string ka = a.X.ToString("R") + ":" + a.Y.ToString("R");
                    string kb = b.X.ToString("R") + ":" + b.Y.ToString("R");
                    string key = string.CompareOrdinal(ka, kb) < 0 ? ka + "|" + kb : kb + "|" + ka;
                    if (!seen.Add(key)) continue;
                    outL.Add(gf.CreateLineString(new[] { a, b }));
                }
            }
            return outL;
        }

        /// <summary>
        /// Closes near misses: a line end that stops short of (or overshoots) another line or the
        /// shell boundary by no more than tol is moved onto the nearest point of that line.
        /// </summary>
        private static List<LineString> SealNearMisses(List<LineString> lines, Polygon shell, GeometryFactory gf, double tol)
        {
            var outL = new List<LineString>();
            if (lines == null) return outL;
            var boundary = shell != null ? shell.ExteriorRing : null;
            for (int i = 0; i < lines.Count; i++)
            {
                var ls = lines[i];
                if (ls == null || ls.IsEmpty || ls.NumPoints < 2) continue;
                var cs = ls.Coordinates.Select(c => new Coordinate(c.X, c.Y)).ToArray();
                for (int end = 0; end < 2; end++)
                {
                    int idx = end == 0 ? 0 : cs.Length - 1;
                    Coordinate p = cs[idx];
                    Coordinate best = null;
                    double bestD = tol;
                    for (int j = 0; j < lines.Count; j++)
                    {
                        if (j == i || lines[j] == null || lines[j].IsEmpty) continue;
                        var oc = lines[j].Coordinates;
                        for (int k = 0; k + 1 < oc.Length; k++)
                        {
                            var q = ClosestPointOnSeg(p, oc[k], oc[k + 1]);
                            double d = p.Distance(q);
                            if (d <= 0) { best = null; bestD = -1; break; }
                            if (d <= bestD) { bestD = d; best = q; }
                        }
                        if (bestD < 0) break;
                    }
                    if (bestD >= 0 && boundary != null)
                    {
                        var bc = boundary.Coordinates;
                        for (int k = 0; k + 1 < bc.Length; k++)
                        {
                            var q = ClosestPointOnSeg(p, bc[k], bc[k + 1]);
                            double d = p.Distance(q);
                            if (d > 0 && d <= bestD) { bestD = d; best = q; }
                        }
                    }
                    if (best != null && bestD >= 0) cs[idx] = best;
                }
                if (cs[0].Distance(cs[cs.Length - 1]) <= 0 && cs.Length == 2) continue;
                outL.Add(gf.CreateLineString(cs));
            }
            return outL;
        }

        /// <summary>
        /// Faces of the noded linework found by the Polygonizer, keeping those whose interior lies
        /// in the shell (within 3 tol) and returning each as an open ring.
        /// </summary>
        private static List<Coordinate[]> ExtractFacesPolygonizer(List<LineString> noded, Polygon shell, GeometryFactory gf, double tol)
        {
            var faces = new List<Coordinate[]>();
            if (noded == null || noded.Count < 1) return faces;
            try
            {
                var pz = new Polygonizer();
                foreach (var e in noded)
                    if (e != null && e.Length > tol) pz.Add(e);
                var env = shell.EnvelopeInternal;
                foreach (var g in pz.GetPolygons())
                {
                    var poly = g as Polygon;
                    if (poly == null || poly.IsEmpty || poly.Area < 1e-6) continue;
                    Point ip = null;
                    try { ip = poly.InteriorPoint; } catch { }
                    if (ip == null) continue;
                    if (!shell.Covers(ip) && shell.Distance(ip) > tol * 3) continue;
                    CollectSoftRingsFromGeometry(poly, env, faces, tol);
                }
            }
            catch { }
            return faces;
        }

        /// <summary>
        /// Faces of the noded linework traced on a half-edge structure: at each vertex the
        /// outgoing half-edges are sorted by angle, and each face is walked by turning to the
        /// next edge clockwise. Counter-clockwise (bounded) faces whose interior lies in the
        /// shell are returned as open rings.
        /// </summary>
        private static List<Coordinate[]> ExtractFacesHalfEdge(List<LineString> noded, Polygon shell, double tol)
        {
            var faces = new List<Coordinate[]>();
            if (noded == null || noded.Count < 3) return faces;
            var hb = new HalfEdgeBuilder
            {
                tol = tol,
                keyToId = new Dictionary<string, int>(),
                idToCoord = new List<Coordinate>(),
                edgeSeen = new HashSet<long>(),
                half = new List<GenHalf>()
            };
            hb.angleComparison = hb.CompareByAngle;
            foreach (var ls in noded)
            {
                if (ls == null || ls.NumPoints < 2) continue;
                var cs = ls.Coordinates;
                for (int i = 0; i + 1 < cs.Length; i++)
                    hb.AddEdge(hb.VertexId(cs[i]), hb.VertexId(cs[i + 1]));
            }
            // Outgoing half-edges per vertex, sorted by angle.
            var outgoing = new List<int>[hb.idToCoord.Count];
            for (int v = 0; v < outgoing.Length; v++) outgoing[v] = new List<int>();
            for (int h = 0; h < hb.half.Count; h++) outgoing[hb.half[h].From].Add(h);
            foreach (var lst in outgoing) lst.Sort(hb.angleComparison);

            var gf = shell.Factory;
            var env = shell.EnvelopeInternal;
            for (int start = 0; start < hb.half.Count; start++)
            {
                if (hb.half[start].Used) continue;
                var ring = new List<Coordinate>();
                int h = start;
                bool closed = false;
                for (int guard = 0; guard <= hb.half.Count; guard++)
                {
                    var he = hb.half[h];
                    if (he.Used) { closed = h == start; break; }
                    he.Used = true;
                    ring.Add(hb.idToCoord[he.From]);
                    // At the head vertex take the edge just clockwise of the twin, which keeps
                    // the face on the left.
                    var lst = outgoing[he.To];
                    int pos = lst.IndexOf(he.Twin);
                    h = lst[(pos - 1 + lst.Count) % lst.Count];
                }
                if (!closed || ring.Count < 3) continue;
                if (BeamRingArea(ring.ToArray()) < 1e-6) continue;
                double signed = 0;
                for (int i = 0; i < ring.Count; i++)
                {
                    var a = ring[i];
                    var b = ring[(i + 1) % ring.Count];
                    signed += a.X * b.Y - b.X * a.Y;
                }
                if (signed <= 0) continue;
                try
                {
                    var poly = gf.CreatePolygon(ring.Concat(new[] { ring[0] }).ToArray());
                    Point ip = poly.InteriorPoint;
                    if (ip == null || (!shell.Covers(ip) && shell.Distance(ip) > tol * 3)) continue;
                    CollectSoftRingsFromGeometry(poly, env, faces, tol);
                }
                catch { }
            }
            return faces;
        }

        /// <summary>Cuts each face to the shell outline; parts outside the shell are dropped.</summary>
        private static List<Coordinate[]> ClipFacesToShell(List<Coordinate[]> faces, Polygon shell, double tol)
        {
            var outR = new List<Coordinate[]>();
            if (faces == null) return outR;
            var gf = shell.Factory;
            var env = shell.EnvelopeInternal;
            foreach (var r in faces)
            {
                if (r == null || r.Length < 3) continue;
                try
                {
                    Geometry pg = gf.CreatePolygon(r.Concat(new[] { r[0] }).Select(c => new Coordinate(c.X, c.Y)).ToArray());
                    if (!pg.IsValid) pg = pg.Buffer(0);
                    if (shell.Covers(pg)) { CollectSoftRingsFromGeometry(pg, env, outR, tol); continue; }
                    Geometry inter = shell.Intersection(pg);
                    CollectSoftRingsFromGeometry(inter, env, outR, tol);
                }
                catch { }
            }
            return outR;
        }
    }
}
