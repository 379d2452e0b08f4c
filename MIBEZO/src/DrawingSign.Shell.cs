/*
 * Splits a closed outline polygon into face rings along cut lines and cleans up the resulting
 * geometry. The outline comes from joint coordinates (BuildShellPolygonLoose), and cuts are
 * trimmed to the outline and split where other cuts' endpoints lie on them. Each cut is then noded
 * together with the outline boundary and fed to the NetTopologySuite Polygonizer. Each polygonized
 * face is clipped back to the outline and kept as a coordinate ring only if it passes finiteness,
 * bounds, area, width and self-crossing tests. Several entry points (PolygonizeDrowStyle,
 * PolygonizeShellWithCuts, BuildArrangementFaces) are alternative pipelines over the same helpers,
 * and smaller helpers merge pieces, flatten multipolygons and measure how much of the outline the
 * faces cover.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using NetTopologySuite.Operation;
using NetTopologySuite.Operation.Polygonize;
using NetTopologySuite.Operation.Union;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AmsDraw
    {        static List<Coordinate> DedupConsecutiveCoords(List<Coordinate> pts, double tol)
        {
            // Each point is compared with the last point kept, not the previous input, so a run of
            // small steps collapses until the drift passes tol; with tol 0.01,
            // (0,0),(0.006,0),(0.012,0) keeps (0,0) and (0.012,0).
            var o = new List<Coordinate>();
            if (pts == null) return o;
            foreach (var p in pts)
            {
                // Null entries are dropped silently rather than breaking the sequence.
                if (p == null) continue;
                if (o.Count > 0 && o[o.Count - 1].Distance(p) <= tol) continue;
                o.Add(p);
            }
            return o;
        }


        static void AppendSimplePolygons(Geometry g, List<Polygon> dest)
        {
            // Recursively flattens nested polygon collections into dest; lines, points and empty
            // parts add nothing.
            if (g == null || g.IsEmpty) return;
            var poly = g as Polygon;
            if (poly != null) { dest.Add(poly); return; }
            if (g is MultiPolygon || g is GeometryCollection)
                for (int i = 0; i < g.NumGeometries; i++) AppendSimplePolygons(g.GetGeometryN(i), dest);
        }

        /// <summary>تجمیع قطعات هم‌سطح (بعد از طبقه‌بندی) در یک چندضلعی سادهٔ پوستهٔ خالی.</summary>
        static Polygon UnionShellPieces(List<Polygon> pieces, GeometryFactory gf)
        {
            // A single piece is returned unchanged; for several pieces only a single Polygon union
            // is returned, so disjoint pieces that union into a MultiPolygon give null.
            if (pieces == null || pieces.Count < 1) return null;
            try
            {
                if (pieces.Count == 1) return pieces[0];
                Geometry u = BuildShellUnionGeometry(pieces);
                return u as Polygon;
            }
            catch { return pieces[0]; }
        }

        static Geometry BuildShellUnionGeometry(List<Polygon> pieces)
        {
            if (pieces == null || pieces.Count < 1) return null;
            try
            {
                // Unions are folded left to right; a union that throws is skipped, so that piece
                // is simply missing from the result instead of aborting the merge.
                Geometry u = pieces[0];
                for (int i = 1; i < pieces.Count; i++)
                {
                    try { u = u.Union(pieces[i]); }
                    catch { }
                }
                // Buffer(0) repairs self-touching or slightly invalid union output; if it throws,
                // the unbuffered union is kept.
                try { u = u.Buffer(0); } catch { }
                return u;
            }
            catch
            {
                return pieces[0];
            }
        }

        static double CoverageOf(List<Coordinate[]> faces, double shellArea)
        {
            // Ratio of summed face areas to outline area, e.g. faces of 30 and 45 on an outline of
            // 100 give 0.75; overlapping faces can push it above 1, and a near-zero outline area
            // yields 0 instead of dividing.
            if (faces == null || faces.Count < 1 || shellArea <= 1e-12) return 0;
            return faces.Sum(BeamRingArea) / shellArea;
        }

        static void CollectSoftRingsFromGeometry(Geometry g, Envelope shellEnv, List<Coordinate[]> rings, double tol)
        {
            if (g == null || g.IsEmpty) return;
            var poly = g as Polygon;
            if (poly != null)
            {
                // Slivers below 1e-6 area are discarded before any repair work.
                if (poly.Area < 1e-6) return;
                try
                {
                    if (!poly.IsValid || !poly.IsSimple)
                    {
                        // Invalid or non-simple polygons are repaired with Buffer(0); if that
                        // splits them into several parts, each part is collected through the same
                        // checks by recursion.
                        Geometry b = poly.Buffer(0);
                        if (b == null || b.IsEmpty) return;
                        if (!(b is Polygon))
                        {
                            CollectSoftRingsFromGeometry(b, shellEnv, rings, tol);
                            return;
                        }
                        poly = (Polygon)b;
                    }
                }
                catch { return; }
                if (poly == null || poly.IsEmpty || poly.Area < 1e-6) return;
                if (!poly.IsSimple) return;
                // The exterior ring is cleaned with a fixed 0.01 tolerance; holes are never
                // collected, only outer boundaries.
                var c = CleanRingCoords(poly.ExteriorRing.Coordinates, 0.01);
                if (c == null || c.Length < 3) return;
                for (int i = 0; i < c.Length; i++)
                {
                    if (!Finite(c[i].X, c[i].Y)) return;
                    // Any vertex more than one unit outside the outline envelope rejects the whole
                    // ring, which screens out faces produced by stray far-away linework.
                    if (c[i].X < shellEnv.MinX - 1 || c[i].X > shellEnv.MaxX + 1) return;
                    if (c[i].Y < shellEnv.MinY - 1 || c[i].Y > shellEnv.MaxY + 1) return;
                }
                // Rings thinner than 0.002 or with two edges crossing each other are rejected even
                // if their area passed.
                if (RingCharacteristicWidth(c) < 0.002) return;
                if (RingHasProperEdgeCrossing(c)) return;
                rings.Add(c);
                return;
            }
            if (g is MultiPolygon || g is GeometryCollection)
                for (int i = 0; i < g.NumGeometries; i++)
                    CollectSoftRingsFromGeometry(g.GetGeometryN(i), shellEnv, rings, tol);
        }

        static List<Coordinate[]> FilterDustRings(List<Coordinate[]> faces)
        {
            if (faces == null) return new List<Coordinate[]>();
            // Keeps rings with at least 3 points, area of at least 1e-5 and characteristic width
            // of at least 0.002; a null list becomes an empty one.
            return faces.Where(r => r != null && r.Length >= 3 && BeamRingArea(r) >= 1e-5 &&
                RingCharacteristicWidth(r) >= 0.002).ToList();
        }

        static List<LineString> ExtendCutsCollinearNearby(List<LineString> cuts, GeometryFactory gf, double tolerance)
        {
            if (cuts == null || cuts.Count == 0) return cuts ?? new List<LineString>();
            var segs = new List<Coordinate[]>();
            foreach (var g in cuts)
            {
                if (g == null || g.NumPoints < 2) continue;
                // Each cut is reduced to the straight chord between its first and last point, so
                // interior vertices of a polyline cut are not carried forward.
                segs.Add(new[] { new Coordinate(g.GetCoordinateN(0)), new Coordinate(g.GetCoordinateN(g.NumPoints - 1)) });
            }
            if (segs.Count == 0) return cuts;
            var endPts = new List<Coordinate>();
            foreach (var s in segs) { endPts.Add(s[0]); endPts.Add(s[1]); }
            var result = new List<LineString>();
            foreach (var s in segs)
            {
                Coordinate start = s[0], end = s[1];
                if (start.Distance(end) <= tolerance) continue;
                var collinearPts = new List<Coordinate>();
                foreach (var ep in endPts)
                {
                    // Endpoints that coincide with this segment's own ends are skipped so a
                    // segment never splits at itself.
                    if (ep.Distance(start) < tolerance || ep.Distance(end) < tolerance) continue;
                    if (IsPointOnSegmentExtension(ep, start, end, tolerance))
                        collinearPts.Add(ep);
                }
                // A segment with no other endpoint lying on it passes through as one line.
                if (collinearPts.Count == 0) { result.Add(gf.CreateLineString(new[] { start, end })); continue; }
                var pts = new List<Coordinate> { start };
                // Interior hit points are sorted by distance from start so the pieces run in
                // order; e.g. start (0,0), end (10,0) with a hit at (4,0.001) and tolerance 0.01
                // yields (0,0)-(4,0.001) and (4,0.001)-(10,0).
                pts.AddRange(collinearPts.OrderBy(p => p.Distance(start)));
                pts.Add(end);
                for (int i = 0; i < pts.Count - 1; i++)
                {
                    // Pieces no longer than the tolerance, from hits close together, are dropped.
                    if (pts[i].Distance(pts[i + 1]) <= tolerance) continue;
                    result.Add(gf.CreateLineString(new[] { new Coordinate(pts[i]), new Coordinate(pts[i + 1]) }));
                }
            }
            return DedupLineStrings(result, tolerance);
        }

        static bool IsPointOnSegmentExtension(Coordinate point, Coordinate lineStart, Coordinate lineEnd, double tolerance)
        {
            // First the point must be within tolerance of the infinite line through the segment.
            double dist = DistancePointToInfiniteLine(point, lineStart, lineEnd);
            if (dist > tolerance) return false;
            double dx = lineEnd.X - lineStart.X, dy = lineEnd.Y - lineStart.Y;
            double lenSq = dx * dx + dy * dy;
            if (lenSq < 1e-18) return false;
            // t1 and t2 are dot products of the point offset from each end with the direction; t1
            // >= 0 and t2 <= 0 place the projection between start and end, and absTol scales the
            // tolerance by the length because the dot products are not normalised. In the
            // (0,0)-(10,0) example with point (4,0.001): t1 = 40, t2 = -60, absTol = 0.1, so it
            // passes.
            double t1 = (point.X - lineStart.X) * dx + (point.Y - lineStart.Y) * dy;
            double t2 = (point.X - lineEnd.X) * dx + (point.Y - lineEnd.Y) * dy;
            double absTol = tolerance * Math.Sqrt(lenSq);
            return t1 >= -absTol && t2 <= absTol;
        }

        static double DistancePointToInfiniteLine(Coordinate point, Coordinate lineStart, Coordinate lineEnd)
        {
            double dx = lineEnd.X - lineStart.X, dy = lineEnd.Y - lineStart.Y;
            // Despite its name, lenSq here holds the segment length, which is the divisor the
            // cross product needs to give a perpendicular distance.
            double lenSq = Math.Sqrt(dx * dx + dy * dy);
            // A degenerate segment falls back to the distance to its start point.
            if (lenSq < 1e-12) return point.Distance(lineStart);
            return Math.Abs(dx * (lineStart.Y - point.Y) - dy * (lineStart.X - point.X)) / lenSq;
        }

        static Polygon BuildShellPolygonLoose(int ioh, int N)
        {
            try
            {
                // One extra slot holds the repeated first point that closes the ring.
                var shell = new Coordinate[N + 1];

                for (int k = 1; k <= N; k++)
                {
                    int jn = StructuralModelAnalysisBridge.GetShellJointNo(ioh, k);

                    // Coordinates are rounded to AmsDraw.rounding so nearby joints snap to
                    // identical values; a non-finite coordinate aborts with null.
                    double x = Math.Round(StructuralModelAnalysisBridge.GetX(jn), AmsDraw.rounding);
                    double y = Math.Round(StructuralModelAnalysisBridge.GetY(jn), AmsDraw.rounding);

                    if (!Finite(x, y)) return null;

                    shell[k - 1] = new Coordinate(x, y);
                }

                shell[N] = new Coordinate(shell[0].X, shell[0].Y);

                if (!Orientation.IsCCW(shell))
                {
                    // Only the first N points are reversed and the closing point rewritten, so the
                    // ring becomes counter-clockwise and stays closed.
                    Array.Reverse(shell, 0, N);
                    shell[N] = new Coordinate(shell[0].X, shell[0].Y);
                }

                var gf = GeometryFactory.Default;
                Polygon p = gf.CreatePolygon(gf.CreateLinearRing(shell));

                // Degenerate outlines below 1e-6 area yield null.
                if (p == null || p.IsEmpty || p.Area < 1e-6) return null;
                if (!p.IsValid)
                {
                    Geometry b = p.Buffer(0);
                    // If Buffer(0) repair produces a MultiPolygon or empty result, the cast gives
                    // null; any exception during construction also ends as null.
                    p = b as Polygon;
                }

                return p;
            }
            catch { return null; }
        }

        static List<LineString> KeepCutsIntersectingShell(List<LineString> cuts, Polygon shell, GeometryFactory gf, double tol)
        {
            var o = new List<LineString>();
            if (cuts == null) return o;

            foreach (var c in cuts)
            {
                if (c == null || c.NumPoints < 2 || c.Length <= tol) continue;

                var p0 = c.GetCoordinateN(0);
                var p1 = c.GetCoordinateN(c.NumPoints - 1);
                // The test uses the midpoint of the chord between the endpoints, then falls back
                // to a full intersection test, so a cut that only touches the outline still
                // counts.
                var mid = new Coordinate((p0.X + p1.X) * 0.5, (p0.Y + p1.Y) * 0.5);

                bool keep = false;
                try
                {
                    // A cut whose spatial test throws is dropped rather than kept.
                    keep = shell.Covers(gf.CreatePoint(mid)) || shell.Intersects(c);
                }
                catch { }

                if (keep) o.Add(c);
            }

            return DedupLineStrings(o, tol);
        }

        static List<Coordinate[]> PolygonizeDrowStyle(Polygon shell, List<LineString> cuts, GeometryFactory gf, double tol)
        {
            var o = new List<Coordinate[]>();
            // With no cuts there is nothing to split, so no faces are returned even though the
            // outline itself is a face.
            if (shell == null || cuts == null || cuts.Count < 1) return o;

            try
            {
                var lines = new List<Geometry>();
                if (shell.Boundary != null && !shell.Boundary.IsEmpty)
                    lines.Add(shell.Boundary);

                foreach (var c in cuts)
                {
                    if (c == null || c.IsEmpty || c.Length <= tol) continue;
                    lines.Add(c);
                }

                if (lines.Count < 2) return o;

                // The outline boundary and cuts are unioned one at a time, which nodes lines at
                // their crossings so the Polygonizer sees edges that meet at shared vertices; a
                // union that throws leaves that line out.
                Geometry noded = lines[0];

                for (int i = 1; i < lines.Count; i++)
                {
                    try { noded = noded.Union(lines[i]); }
                    catch { }
                }

                if (noded == null || noded.IsEmpty) return o;

                var linework = new List<Geometry>();
                // FlattenLines breaks the noded result into individual line parts with tol as its
                // threshold.
                FlattenLines(noded, linework, tol);
                if (linework.Count < 1) return o;

                var pz = new Polygonizer();

                foreach (var g in linework)
                {
                    var ls = g as LineString;
                    if (ls != null && ls.Length > tol)
                        pz.Add(ls);
                }

                var shellEnv = shell.EnvelopeInternal;

                foreach (var z in pz.GetPolygons())
                {
                    var poly = z as Polygon;
                    if (poly == null || poly.IsEmpty || poly.Area < 1e-6) continue;

                    Point ip = null;
                    try { ip = poly.InteriorPoint; } catch { }
                    if (ip == null) continue;

                    // A face is kept if its interior point is inside the outline or within three
                    // tolerances of it, which allows small numeric gaps along the boundary.
                    if (!shell.Covers(ip) && shell.Distance(ip) > tol * 3) continue;

                    Geometry inter;
                    // Clipping each face to the outline trims any part that spilled outside before
                    // the ring checks run.
                    try { inter = shell.Intersection(poly); }
                    catch { continue; }

                    if (inter == null || inter.IsEmpty) continue;

                    CollectSoftRingsFromGeometry(inter, shellEnv, o, tol);
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged to the debug output, and the faces gathered so far
                // are still returned.
                Debug.WriteLine("PolygonizeDrowStyle: " + ex.Message);
            }

            return o;
        }

        static List<Coordinate[]> PolygonizeShellWithCuts(Polygon shell, List<LineString> cuts, GeometryFactory gf, double tol)
        {
            var o = new List<Coordinate[]>();
            // A null shell is not checked here; it throws inside the try and ends as an empty or
            // partial list.
            if (cuts == null || cuts.Count < 1) return o;

            try
            {
                var lines = new List<Geometry>();
                if (shell.Boundary != null && !shell.Boundary.IsEmpty)
                    lines.Add(shell.Boundary);
                foreach (var c in cuts)
                {
                    if (c == null || c.IsEmpty || c.Length <= tol) continue;
                    lines.Add(c);
                }
                if (lines.Count < 2) return o;

                // Unlike PolygonizeDrowStyle, all lines are unioned in one UnaryUnionOp call and
                // then re-noded with NodeGeneralLinework before polygonizing.
                var all = UnaryUnionOp.Union(lines);
                var linework = new List<Geometry>();
                FlattenLines(all, linework, tol);
                if (linework.Count < 1) return o;

                var edges = new List<LineString>();
                foreach (var g in linework)
                {
                    var ls = g as LineString;
                    if (ls != null) edges.Add(ls);
                }
                edges = NodeGeneralLinework(edges, gf, tol);

                var pz = new Polygonizer();
                foreach (var e in edges)
                    if (e != null && e.Length > tol) pz.Add(e);

                var shellEnv = shell.EnvelopeInternal;

                foreach (var z in pz.GetPolygons())
                {
                    var poly = z as Polygon;
                    if (poly == null || poly.IsEmpty || poly.Area < 1e-6) continue;

                    Point ip = null;
                    try { ip = poly.InteriorPoint; } catch { }
                    if (ip == null) continue;
                    if (!shell.Covers(ip) && shell.Distance(ip) > tol * 3) continue;

                    Geometry inter;
                    try { inter = shell.Intersection(poly); }
                    catch { continue; }
                    if (inter == null || inter.IsEmpty) continue;

                    CollectSoftRingsFromGeometry(inter, shellEnv, o, tol);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("PolygonizeShellWithCuts: " + ex.Message);
            }

            return o;
        }

        static List<Coordinate[]> KeepSimpleValidRings(List<Coordinate[]> faces, GeometryFactory gf)
        {
            var o = new List<Coordinate[]>();
            if (faces == null) return o;
            foreach (var r in faces)
            {
                Coordinate[] clean;
                if (TryNormalizeSimpleRing(r, gf, out clean))
                    o.Add(clean);
            }
            return o;
        }

        static bool IsSimpleValidRing(Coordinate[] ring, GeometryFactory gf)
        {
            Coordinate[] clean;
            // Runs the full normalisation and discards the cleaned ring, so it costs the same as
            // KeepSimpleValidRings per ring.
            return TryNormalizeSimpleRing(ring, gf, out clean);
        }

        static bool TryNormalizeSimpleRing(Coordinate[] ring, GeometryFactory gf, out Coordinate[] simple)
        {
            simple = null;
            if (ring == null || ring.Length < 3 || gf == null) return false;
            // The crossing test runs both before and after cleaning, because removing close
            // vertices can itself create a crossing.
            if (RingHasProperEdgeCrossing(ring)) return false;
            try
            {
                var p = TryRingToPolygon(ring, gf);
                if (p == null || p.IsEmpty) return false;
                if (!p.IsSimple) return false;
                if (!p.IsValid)
                {
                    // A Buffer(0) repair is accepted only if it is still one polygon that is
                    // simple and valid.
                    var b = p.Buffer(0) as Polygon;
                    if (b == null || b.IsEmpty || !b.IsSimple || !b.IsValid) return false;
                    p = b;
                }
                var coords = CleanRingCoords(p.ExteriorRing.Coordinates, 0.01);
                if (coords == null || coords.Length < 3) return false;
                if (RingHasProperEdgeCrossing(coords)) return false;
                // The final area floor of 1e-5 is stricter than the 1e-6 sliver test used during
                // collection.
                if (BeamRingArea(coords) < 1e-5) return false;
                simple = coords;
                return true;
            }
            catch { return false; }
        }

        static bool RingHasProperEdgeCrossing(Coordinate[] ring)
        { 
            // Rings shorter than 4 points cannot have two non-adjacent edges, so they never report
            // a crossing.
            if (ring == null || ring.Length < 4) return false;
            int n = ring.Length;
            for (int i = 0; i < n; i++)
            {
                var a0 = ring[i];
                var a1 = ring[(i + 1) % n];
                for (int j = i + 1; j < n; j++)
                {
                    // Adjacent edges share a vertex and are skipped; the pair of edge 0 and the
                    // last edge, which wraps to index 0, is skipped for the same reason.
                    if (j == i + 1) continue;
                    if (i == 0 && j == n - 1) continue;
                    var b0 = ring[j];
                    var b1 = ring[(j + 1) % n];
                    if (SegmentsProperlyIntersect(a0, a1, b0, b1)) return true;
                }
            }
            return false;
        }

        static bool SegmentsProperlyIntersect(Coordinate a, Coordinate b, Coordinate c, Coordinate d)
        {
            double o1 = Orient(a, b, c), o2 = Orient(a, b, d);
            double o3 = Orient(c, d, a), o4 = Orient(c, d, b);
            const double eps = 1e-12;
            // Any zero orientation, meaning touching or collinear segments, is not a proper
            // crossing; only strict sign changes on both segments count. For (0,0)-(2,2) against
            // (0,2)-(2,0), o1 = 4, o2 = -4, o3 = -4, o4 = 4, so they cross.
            if (Math.Abs(o1) <= eps || Math.Abs(o2) <= eps || Math.Abs(o3) <= eps || Math.Abs(o4) <= eps)
                return false;
            return (o1 > 0) != (o2 > 0) && (o3 > 0) != (o4 > 0);
        }

        static double Orient(Coordinate a, Coordinate b, Coordinate c)
        {
            // Twice the signed area of triangle a, b, c: positive when c lies to the left of
            // a-to-b, negative to the right, zero when collinear.
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        static List<Coordinate[]> BuildArrangementFaces(Polygon shell, List<LineString> cuts, GeometryFactory gf, bool closeDangling, bool recoverMissing)
        {
            var faces = new List<Coordinate[]>();
            if (cuts == null || cuts.Count < 1) return faces;

            var effectiveCuts = cuts;
            // Dangling-end closing works on a copy of the list, so the caller's list is left as it
            // was.
            if (closeDangling) effectiveCuts = CloseDanglingCutEnds(new List<LineString>(cuts), shell, gf, 0.005);

            const double TCut = 0.005;
            var lines = new List<LineString>();
            AppendBoundaryEdges(shell, gf, lines);
            lines.AddRange(effectiveCuts);
            lines = SealNearMisses(lines, shell, gf, TCut);

            // With these constants the noding tolerance is 0.005, the larger of the two values.
            double nodingTol = Math.Max(TCut, 0.0025);
            var noded = NodeGeneralLinework(lines, gf, nodingTol);
            // Fewer than three noded edges cannot bound a face.
            if (noded.Count < 3) return faces;

            faces = ExtractFacesPolygonizer(noded, shell, gf, TCut);
            // The half-edge walk is only tried when the Polygonizer found fewer than two faces and
            // the edge count is under 400, keeping the fallback bounded in size.
            if (faces.Count < 2 && noded.Count < 400)
                faces = ExtractFacesHalfEdge(noded, shell, TCut);

            faces = ClipFacesToShell(faces, shell, TCut);
            if (recoverMissing)
                faces = RecoverMissingArea(shell, faces, TCut);
            return faces;
        }
    }
}
