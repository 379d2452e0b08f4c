using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Polygonize;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Operation.Union;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        // --- Split the shell by subtracting a thin buffer around each interior cut line ---
        private static List<Coordinate[]> SplitShellByInteriorCutBlades(Polygon shell, List<LineString> cuts, GeometryFactory gf, double tol)
        {
            // Inputs:
            //  - shell: boundary polygon (after any buffer(0) heal)
            //  - cuts: all beam-line segments (auto-generated + user lines) already clipped to shell
            //  - gf: factory used to build the midpoint test points
            //  - tol: minimum length tolerance
            // Output: the separated pieces of the shell, or an empty list when fewer than two remain.

            var rings = new List<Coordinate[]>();
            // Returns an empty list rather than null on missing input, so callers can test Count
            // without a null check.
            if (shell == null || cuts == null || cuts.Count < 1) return rings;

            try
            {
                // The blade half-width is fixed at 1.5 mm, so each cut removes a strip about 3 mm
                // wide from the shell.
                double bufDist = Math.Max(0.00075, 0.0015);
                var cap = new NetTopologySuite.Operation.Buffer.BufferParameters();
                // Flat caps stop the strip at the cut's own ends. A dangling cut then does not cut
                // further into the slab than the line itself.
                cap.EndCapStyle = NetTopologySuite.Operation.Buffer.EndCapStyle.Flat;
                cap.JoinStyle = NetTopologySuite.Operation.Buffer.JoinStyle.Mitre;

                // Build the union of the beam line neighborhoods (the beam lines act as HARD blades).
                var blocks = new List<Geometry>();
                foreach (var cut in cuts)
                {
                    // Cuts shorter than tol are skipped, because they cannot separate anything and
                    // would only leave slivers.
                    if (cut == null || cut.IsEmpty || cut.Length < tol) continue;
                    var c0 = cut.GetCoordinateN(0);
                    var c1 = cut.GetCoordinateN(cut.NumPoints - 1);
                    var mid = new Coordinate(0.5 * (c0.X + c1.X), 0.5 * (c0.Y + c1.Y));
                    // The beam midpoint must be strictly inside the shell (not just touching its
                    // boundary). Otherwise the buffer would shave the shell boundary itself.
                    try
                    {
                        var midPt = gf.CreatePoint(mid);
                        // The midpoint counts as inside when the shell contains it, or when it is
                        // covered and still at least max(3·tol, 3 mm) from the boundary. With tol
                        // = 0.001 the margin is 3 mm.
                        bool strictlyInside = shell.Contains(midPt) || (shell.Covers(midPt) && shell.Boundary != null && shell.Boundary.Distance(midPt) > Math.Max(tol * 3.0, 3e-3));
                        if (!strictlyInside) continue;
                    }
                    catch
                    {
                        // If the containment test throws, that cut is dropped and the rest are
                        // still processed.
                        continue;
                    }
                    try
                    {
                        Geometry b = cut.Buffer(bufDist, cap);
                        if (b != null && !b.IsEmpty) blocks.Add(b);
                    }
                    catch
                    {
                        // A mitre/flat buffer can fail on degenerate input. The default round
                        // buffer is tried as a fallback, and a cut that still fails adds no blade.
                        try
                        {
                            Geometry b = cut.Buffer(bufDist);
                            if (b != null && !b.IsEmpty) blocks.Add(b);
                        }
                        catch { }
                    }
                }
                // No usable blades means there is nothing to split, so the shell is not returned
                // as a single piece.
                if (blocks.Count < 1) return rings;

                // Unioning overlapping strips first means a single difference subtracts the
                // crossings at beam intersections.
                Geometry union = blocks.Count == 1 ? blocks[0] : UnaryUnionOp.Union(blocks);
                if (union == null || union.IsEmpty) return rings;

                // The non-beam area = shell minus the union of all beam-line neighborhoods.
                Geometry nonBeamArea = shell.Difference(union);
                if (nonBeamArea == null || nonBeamArea.IsEmpty) return rings;
                // A buffer(0) heals self-touching output from the difference. On failure the
                // unhealed geometry is kept.
                try { nonBeamArea = nonBeamArea.Buffer(0.0); } catch { }

                // Collect individual surface pieces (one per split-off sub-area).
                var pieces = new List<Coordinate[]>();
                CollectSoftRingsFromGeometry(nonBeamArea, shell.EnvelopeInternal, pieces, tol);

                // Keep only pieces with at least 2% of the shell area and a minimum width.
                double minArea = Math.Max(1e-6, shell.Area * 0.02);
                const double minSinglePieceDia = 0.002; // 2 mm characteristic width needed

                var kept = new List<Coordinate[]>();
                foreach (var piece in pieces)
                {
                    if (piece == null || piece.Length < 3) continue;
                    if (BeamRingArea(piece) < minArea) continue;
                    if (RingCharacteristicWidth(piece) < minSinglePieceDia) continue;
                    kept.Add(piece);
                }
                // A split only counts if at least two pieces survive. One piece means the cuts did
                // not divide the shell, and an empty list is returned.
                return (kept.Count >= 2) ? kept : rings;
            }
            catch
            {
                // Any geometry exception is reported as "no split" rather than passed up to the
                // caller.
                return rings;
            }
        }

        // ---------------------------------------------------------------
        // V26.9.4: PRE-CHECK — does at least one beam cut INTERIOR strictly
        // cross (midpoint inside) the shell?
        // ---------------------------------------------------------------
        private static bool HasStrictInteriorCut(List<LineString> cuts, Polygon shell, GeometryFactory gf, double tol)
        {
            if (cuts == null || shell == null) return false;
            // The same boundary margin is used as in the split: max(3·tol, 3 mm).
            double midTol = Math.Max(tol * 3.0, 3e-3);
            foreach (var c in cuts)
            {
                // A cut with fewer than two points or length ≤ tol never qualifies.
                if (c == null || c.NumPoints < 2 || c.Length <= tol) continue;
                var p0 = c.GetCoordinateN(0);
                var p1 = c.GetCoordinateN(c.NumPoints - 1);
                var mid = new Coordinate(0.5 * (p0.X + p1.X), 0.5 * (p0.Y + p1.Y));
                try
                {
                    var mp = gf.CreatePoint(mid);
                    // The midpoint must be covered and also farther than midTol from the boundary.
                    // This keeps cuts that run along an edge from counting as interior.
                    bool inside = shell.Covers(mp) || shell.Contains(mp);
                    if (!inside) continue;
                    if (shell.Boundary != null && shell.Boundary.Distance(mp) <= midTol) continue;
                    return true;
                }
                catch { }
            }
            return false;
        }

        // ---------------------------------------------------------------
        // V26.9.4: EXTEND INTERIOR CUTS — each cut whose midpoint lies
        // strictly inside the shell is replaced by the chord of the shell
        // through its midpoint along the cut's own direction. Cuts whose midpoint is not
        // inside the shell are left alone.
        // Returns a new list; original cuts list is not modified.
        // ---------------------------------------------------------------
        private static List<LineString> ExtendInteriorCutsToShellChord(List<LineString> cuts, Polygon shell, GeometryFactory gf, double tol)
        {
            var outList = new List<LineString>();
            if (cuts == null) return outList;
            double midTol = Math.Max(tol * 3.0, 3e-3);

            foreach (var cut in cuts)
            {
                // Null and degenerate cuts are passed through unchanged, so the output keeps one
                // entry per input before dedup.
                if (cut == null || cut.NumPoints < 2)
                {
                    outList.Add(cut);
                    continue;
                }
                var c0 = cut.GetCoordinateN(0);
                var c1 = cut.GetCoordinateN(cut.NumPoints - 1);
                var mid = new Coordinate(0.5 * (c0.X + c1.X), 0.5 * (c0.Y + c1.Y));

                bool midInside = false;
                try
                {
                    var mp = gf.CreatePoint(mid);
                    midInside = shell.Contains(mp) || (shell.Covers(mp) && shell.Boundary != null && shell.Boundary.Distance(mp) > midTol);
                }
                catch { }
                // Cuts lying on or outside the boundary are passed through unextended.
                if (!midInside)
                {
                    outList.Add(cut);
                    continue;
                }

                // Direct direction of the cut (normalised)
                double dx = c1.X - c0.X, dy = c1.Y - c0.Y;
                double d = Math.Sqrt(dx * dx + dy * dy);
                // When the endpoints nearly coincide the direction is undefined, so the original
                // cut is kept.
                if (d <= tol) { outList.Add(cut); continue; }
                dx /= d; dy /= d;

                // Extend a long ray centred on the cut midpoint and intersect against
                // the shell. The resulting chord (if not trivially short) replaces the
                // user's cut so the blade physically reaches the real boundary.
                double far = Math.Max(1.0, shell.EnvelopeInternal.Diameter) * 3.0;
                var a = new Coordinate(mid.X - dx * far, mid.Y - dy * far);
                var b = new Coordinate(mid.X + dx * far, mid.Y + dy * far);
                var ray = gf.CreateLineString(new[] { a, b });
                Geometry raySh;
                try { raySh = shell.Intersection(ray); } catch { outList.Add(cut); continue; }
                var best = ChordNearestPoint(raySh, gf.CreatePoint(mid), tol);
                // For a concave shell the ray may cross it in several pieces. The chord nearest
                // the cut midpoint is used, so the chosen span is the one holding the original cut.
                if (best != null && best.Length > tol) outList.Add(best);
                else outList.Add(cut);
            }
            // Extending nearly collinear cuts can yield the same chord, so duplicates are removed
            // here.
            return DedupLineStrings(outList, tol);
        }

        // ---------------------------------------------------------------
        // V26.11.2: DANGLING-END SNAP — given a set of cut lines, detect
        // endpoints that do NOT lie on the shell boundary nor touch any
        // other cut's endpoint. For such "dangling" endpoints, extend the
        // cut along its own direction until it hits either the shell
        // boundary or another cut's body; freeze that new endpoint.
        // ---------------------------------------------------------------
        private static List<LineString> CloseDanglingCutEnds(
            List<LineString> cuts, Polygon shell, GeometryFactory gf, double tol)
        {
            // Both seal limits default to 5 mm, so only tiny gaps are closed.
            return CloseDanglingCutEnds(cuts, shell, gf, tol, 0.005, 0.005);
        }

        // ---------------------------------------------------------------
        // V26.89.5: caps on extension distance.
        //   maxCutSeal  = max distance to reach another cut's body          (default 5 mm)
        //   maxBoundSeal= max distance to reach the shell boundary instead  (default 5 mm)
        // If the closest hit exceeds the limit, we accept the residual gap.
        // ---------------------------------------------------------------
        private static List<LineString> CloseDanglingCutEnds(
            List<LineString> cuts, Polygon shell, GeometryFactory gf, double tol,
            double maxCutSeal, double maxBoundSeal)
        {
            // Null input becomes an empty list. An empty list is returned as it is.
            if (cuts == null || cuts.Count == 0) return cuts ?? new List<LineString>();

            // Convert cuts to coord-pair list for mutation.
            var segs = new List<Coordinate[]>();
            foreach (var c in cuts)
            {
                if (c == null || c.NumPoints < 2) continue;
                segs.Add(new[] { new Coordinate(c.GetCoordinateN(0)), new Coordinate(c.GetCoordinateN(c.NumPoints - 1)) });
            }

            // The boundary tolerance is always 10 mm and the join tolerance always 5 mm, whatever
            // tol is.
            double boundaryTol = Math.Max(0.005, 0.01);
            double cutJoinTol = Math.Max(0.005, 0.005);
            // The limits are raised to tol so that a seal is never ruled out by its own
            // minimum-distance test.
            if (maxCutSeal < tol) maxCutSeal = tol;
            if (maxBoundSeal < tol) maxBoundSeal = tol;

            for (int i = 0; i < segs.Count; i++)
            {
                for (int end = 0; end < 2; end++)
                {
                    var p = segs[i][end];
                    var other = segs[i][1 - end];

                    // An end within 10 mm of the wall already closes against it.
                    if (PointOnShellBoundary(p, shell, gf, boundaryTol)) continue;
                    if (EndpointTouchesOther(p, segs, i, cutJoinTol)) continue;

                    Coordinate cutHit, boundHit;
                    double dCut, dBound;
                    if (!TryRayHitCutAndBoundary(p, other, shell, gf, segs, i, tol, out cutHit, out dCut, out boundHit, out dBound)) continue;
                    // A cut hit is preferred even when the boundary is nearer, as long as it lies
                    // within maxCutSeal. The boundary hit is used only as a fallback. Ends are
                    // changed in place, so later segments see the earlier seals.
                    if (cutHit != null && dCut > tol && dCut <= maxCutSeal) segs[i][end] = cutHit;
                    else if (boundHit != null && dBound > tol && dBound <= maxBoundSeal) segs[i][end] = boundHit;
                }
            }

            var outList = new List<LineString>();
            foreach (var seg in segs)
            {
                // Segments that have collapsed to ≤ tol are dropped.
                if (seg[0].Distance(seg[1]) <= tol) continue;
                var seg0 = gf.CreateLineString(new[] { seg[0], seg[1] });
                Geometry sh;
                try
                {
                    // The resealed segment is clipped back to the shell, so a seal cannot go
                    // outside it. If clipping throws, the unclipped segment is kept.
                    sh = shell.Intersection(seg0);
                }
                catch 
                {
                    outList.Add(seg0);
                    continue;
                }
                var best = LongestLineString(sh, gf, tol);
                outList.Add(best != null && best.Length > tol ? best : seg0);
            }
            return DedupLineStrings(outList, tol);
        }

        // Point lies ON the shell ring (within tol).
        private static bool PointOnShellBoundary(Coordinate p, Polygon shell, GeometryFactory gf, double tol)
        {
            try
            {
                var pt = gf.CreatePoint(p);
                return shell.Boundary.Distance(pt) <= tol;
            }
            catch 
            {
                // This fallback checks the exterior ring only, so holes are ignored.
                var ring = shell.ExteriorRing.Coordinates;
                for (int i = 0; i < ring.Length - 1; i++) if (DistancePointToSeg(p, ring[i], ring[i + 1]) <= tol) return true;
                return false;
            }
        }

        // Shoots a ray from `p` in the direction away from `other` and returns
        // either the first shell-boundary intersection OR another cut's body.
        private static Coordinate RayHitBoundaryOrCut(
            Coordinate p, Coordinate other, Polygon shell, GeometryFactory gf,
            List<Coordinate[]> segs, int selfIdx, double tol)
        {
            // Backwards-compat: returns the best hit (cut preferred unless it is farther than the boundary hit).
            Coordinate cutHit, boundHit;
            double dCut, dBound;
            if (!TryRayHitCutAndBoundary(p, other, shell, gf, segs, selfIdx, tol, out cutHit, out dCut, out boundHit, out dBound))
                return null;
            if (cutHit != null && boundHit != null)
                return dCut <= dBound + tol ? cutHit : boundHit;
            return cutHit ?? boundHit;
        }

        // Returns cutHit (body-to-body) and boundHit (shell ring) separately so the
        // caller can apply separate limits for cut and wall seals.
        private static bool TryRayHitCutAndBoundary(
            Coordinate p, Coordinate other, Polygon shell, GeometryFactory gf,
            List<Coordinate[]> segs, int selfIdx, double tol,
            out Coordinate cutHit, out double cutD, out Coordinate boundHit, out double boundD)
        {
            cutHit = null; cutD = double.MaxValue;
            boundHit = null; boundD = double.MaxValue;
            // The direction runs from `other` through `p`, so the ray extends the cut past its
            // free end.
            double dx = p.X - other.X, dy = p.Y - other.Y;
            double d = Math.Sqrt(dx * dx + dy * dy);
            if (d <= tol) return false;
            dx /= d; dy /= d;
            double far = Math.Max(1.0, shell.EnvelopeInternal.Diameter) * 3.0;
            var ray = new Coordinate(p.X + dx * far, p.Y + dy * far);

            // 1) other cuts (body-to-body seal)
            for (int j = 0; j < segs.Count; j++)
            {
                if (j == selfIdx) continue;
                Coordinate hit;
                if (!TrySegmentIntersectionGeneral(p, ray, segs[j][0], segs[j][1], tol, out hit)) continue;
                double hd = p.Distance(hit);
                // The nearest hit beyond tol is kept. Hits at p itself come from the joint and are
                // ignored.
                if (hd <= tol || hd >= cutD) continue;
                // Only a body-hit that's "in front" of p counts; reject hits behind.
                double proj = (hit.X - p.X) * dx + (hit.Y - p.Y) * dy;
                if (proj < -tol) continue;
                cutD = hd; cutHit = hit;
            }
            // 2) shell boundary (wall seal)
            try
            {
                // The line runs through `other` in both directions, so the shell chord containing
                // the segment is found. The endpoint farthest along the direction is then taken as
                // the wall.
                var extRay = new Coordinate(other.X - dx * far, other.Y - dy * far);
                var extRay2 = new Coordinate(other.X + dx * far, other.Y + dy * far);
                var seg = gf.CreateLineString(new[] { extRay, extRay2 });
                var sh = shell.Intersection(seg);
                var ls = LongestLineString(sh, gf, tol);
                if (ls != null && ls.NumPoints >= 2)
                {
                    var a = ls.GetCoordinateN(0);
                    var b = ls.GetCoordinateN(ls.NumPoints - 1);
                    double ta = (a.X - other.X) * dx + (a.Y - other.Y) * dy;
                    double tb = (b.X - other.X) * dx + (b.Y - other.Y) * dy;
                    double tp = (p.X - other.X) * dx + (p.Y - other.Y) * dy;
                    var best = (ta >= tb) ? a : b;
                    double td = Math.Max(ta, tb);
                    // A wall point behind p (more than tol back) means p already sits outside that
                    // chord, so it is not used.
                    if (td >= tp - tol)
                    {
                        boundHit = best;
                        boundD = p.Distance(best);
                    }
                }
            }
            catch { }
            return cutHit != null || boundHit != null;
        }



        // Snap the shell to a 5 mm precision model BEFORE polygonize so the
        // planar graph used for face tracing has shared nodes at every
        // intersection, then polygonize the shell with all cut lines.
        private static bool TryPolygonizeDenseWithMmSnap(
            Polygon shellRaw, double Z, int hala,
            out List<Coordinate[]> faces, out List<LineString> cutsOut)
        {
            faces = null; cutsOut = null;
            try
            {
                if (shellRaw == null) return false;

                // 0.005 m = 5 mm.
                const double SNAP_DIST = 0.005;
                // The scale is 1/0.005 = 200, so coordinates round to multiples of 5 mm. For
                // example, 1.2374 becomes 1.235.
                var pmMM = new PrecisionModel(1.0 / SNAP_DIST);
                var gf = new GeometryFactory(pmMM);

                // Snap the shell ring once so the cut-network lines align on shared node locations.
                var shell0 = gf.CreatePolygon(
                    gf.CreateLinearRing(SnapCoords(shellRaw.ExteriorRing.Coordinates, pmMM)));
                if (!shell0.IsValid)
                {
                    // Snapping can make the ring invalid, for example through collapsed spikes. A
                    // buffer(0) repair is attempted.
                    try { shell0 = (Polygon)shell0.Buffer(0.0); } catch { }
                }
                // Shells under 1e-6 m² after snapping are not worth splitting.
                if (shell0 == null || shell0.IsEmpty || shell0.Area < 1e-6) return false;

                // Build all raw cut lines (auto + user lines).
                var cuts = CollectGeneralBeamCuts(Z, hala, shell0, gf);
                cuts = KeepCutsIntersectingShell(cuts, shell0, gf, SNAP_DIST);
                if (cuts.Count < 1) return false;

                // Extend cut ends, bridge beam ends to nearby nodes and snap ends onto the boundary.
                cuts = ExtendCutEndsBy(cuts, shell0, gf, SNAP_DIST, 0.005);
                cuts = BridgeBeamEndsToNearbyNodes(cuts, shell0, gf, SNAP_DIST);
                cuts = SnapCutEndsOntoBoundary(cuts, shell0, gf, SNAP_DIST);

                // Polygonize with all cut lines + shell ring.
                faces = PolygonizeShellWithCuts(shell0, cuts, gf, SNAP_DIST);
                // If polygonize returned too few rings or covers too little of the shell,
                // retry with CloseDanglingCutEnds using a much larger cut-seal distance
                // and keep whichever result is better.
                if (faces.Count < 2
                    || faces.Sum(BeamRingArea) / Math.Max(shell0.Area, 1e-12) < 0.85)
                {
                    // The retry allows cut seals up to 150 mm while wall seals stay at 5 mm. It
                    // works on a copy so that `cuts` is untouched unless the retry wins.
                    var healed2 = CloseDanglingCutEnds(
                        new List<LineString>(cuts), shell0, gf, SNAP_DIST, 0.15, 0.005);
                    var f2 = PolygonizeShellWithCuts(shell0, healed2, gf, SNAP_DIST);
                    double cov1 = faces.Count < 1 ? 0 : faces.Sum(BeamRingArea) / Math.Max(shell0.Area, 1e-12);
                    double cov2 = f2.Count < 1 ? 0 : f2.Sum(BeamRingArea) / Math.Max(shell0.Area, 1e-12);
                    // The retry result is taken if it gives more faces, or at least 2 percentage
                    // points more coverage.
                    if (f2.Count > faces.Count || cov2 > cov1 + 0.02) { faces = f2; cuts = healed2; }
                }
                
                faces = DedupBeamRings(faces);
                faces = KeepSimpleValidRings(faces, gf);
                faces = faces
                    .Where(r => r != null && r.Length >= 3 && BeamRingArea(r) >= 1e-5 && RingCharacteristicWidth(r) >= 0.002)
                    .ToList();

                // Recovered area can duplicate existing faces or make them invalid, so dedup and
                // validity checks are repeated afterwards.
                faces = RecoverMissingArea(shell0, faces, SNAP_DIST);

                faces = DedupBeamRings(faces);
                faces = KeepSimpleValidRings(faces, gf);
                cutsOut = cuts;
                // Fewer than two faces means the shell was not split, and this is reported as
                // failure.
                return faces != null && faces.Count >= 2;
            }
            catch { faces = null; cutsOut = null; return false; }
        }

        // Return the line part of a geometry (at least tol long) nearest the given point.
        private static LineString ChordNearestPoint(Geometry g, Point p, double tol)
        {
            if (g == null || g.IsEmpty) return null;
            LineString best = null;
            double bestD = double.MaxValue;
            for (int i = 0; i < g.NumGeometries; i++)
            {
                if (g.GetGeometryN(i) is LineString ls && ls.Length >= tol)
                {
                    double dd = ls.Distance(p);
                    if (dd < bestD) { bestD = dd; best = ls; }
                }
            }
            return best;
        }

        // Return the LongestLineString inside any geometry (handles MultiLineString and GeometryCollection).
        private static LineString LongestLineString(Geometry g, GeometryFactory gf, double tol)
        {
            if (g == null || g.IsEmpty) return null;
            LineString best = null;
            double bestLen = 0;
            Visit(g);
            return best;
            void Visit(Geometry geom)
            {
                if (geom == null || geom.IsEmpty) return;
                // Parts shorter than tol are neither chosen nor descended into. The method returns
                // null if every part is short.
                if (geom is LineString ls && ls.Length >= tol)
                {
                    if (ls.Length > bestLen) { bestLen = ls.Length; best = ls; }
                    return;
                }
                if (geom is MultiLineString mls)
                {
                    for (int i = 0; i < mls.NumGeometries; i++) Visit(mls.GetGeometryN(i));
                    return;
                }
                if (geom is GeometryCollection gc)
                {
                    for (int i = 0; i < gc.NumGeometries; i++) Visit(gc.GetGeometryN(i));
                    return;
                }
            }
        }

        // Collapse near-parallel cut lines so only a single line per "effective cut window" remains.
        // The shorter of two overlapping near-parallel cuts is dropped — keeping the polygonize face count tight.
        private static List<LineString> CollapseNearParallelCuts(List<LineString> cuts, GeometryFactory gf, double distTol)
        {
            if (cuts == null || cuts.Count < 2) return cuts ?? new List<LineString>();
            bool[] alive = new bool[cuts.Count];
            for (int i = 0; i < cuts.Count; i++) alive[i] = true;

            for (int i = 0; i < cuts.Count; i++)
            {
                if (!alive[i] || cuts[i] == null || cuts[i].NumPoints < 2) continue;
                var a0 = cuts[i].GetCoordinateN(0);
                var a1 = cuts[i].GetCoordinateN(cuts[i].NumPoints - 1);
                double alen = a0.Distance(a1);
                // Cuts shorter than 5 mm are removed outright, even if they have no parallel
                // partner.
                if (alen < 0.005) { alive[i] = false; continue; }
                double ldx = (a1.X - a0.X) / alen;
                double ldy = (a1.Y - a0.Y) / alen;

                for (int j = i + 1; j < cuts.Count; j++)
                {
                    if (!alive[j] || cuts[j] == null || cuts[j].NumPoints < 2) continue;
                    var b0 = cuts[j].GetCoordinateN(0);
                    var b1 = cuts[j].GetCoordinateN(cuts[j].NumPoints - 1);
                    double blen = b0.Distance(b1);
                    if (blen < 0.005) { alive[j] = false; continue; }
                    double bdx = (b1.X - b0.X) / blen;
                    double bdy = (b1.Y - b0.Y) / blen;

                    // Angle near 0 deg or 180 deg
                    double dot = Math.Abs(ldx * bdx + ldy * bdy);
                    // A dot product of 0.995 allows about 5.7° from parallel or antiparallel.
                    if (dot < 0.995) continue;

                    // Smallest endpoint-to-segment distance between the two cuts
                    double midDist = DistancePointToSeg(b0, a0, a1);
                    double midDist2 = DistancePointToSeg(b1, a0, a1);
                    double minM = Math.Min(Math.Min(midDist, midDist2),
                                           Math.Min(DistancePointToSeg(a0, b0, b1),
                                           DistancePointToSeg(a1, b0, b1)));
                    if (minM > distTol) continue;

                    // Also require overlap (not a long-range pair of crossing cuts)
                    double tA0 = (b0.X - a0.X) * ldx + (b0.Y - a0.Y) * ldy;
                    double tA1 = (b1.X - a0.X) * ldx + (b1.Y - a0.Y) * ldy;
                    double tMin = Math.Min(tA0, tA1);
                    double tMax = Math.Max(tA0, tA1);
                    // The projections of j's ends onto i must overlap i's span [0, alen] within
                    // distTol. Collinear cuts that are apart along the line both survive.
                    if (tMax < -distTol || tMin > alen + distTol) continue;

                    // Keep longer of the two
                    if (alen >= blen) alive[j] = false;
                    else { alive[i] = false; break; }
                }
            }

            var outList = new List<LineString>();
            for (int i = 0; i < cuts.Count; i++) if (alive[i]) outList.Add(cuts[i]);
            return outList;
        }

        // Append every shell edge longer than 5 mm to `dest` as its own line string.
        private static void AppendBoundaryEdges(Polygon shell, GeometryFactory gf, List<LineString> dest)
        {
            var coords = shell.ExteriorRing.Coordinates;
            // Edges of 5 mm or less are left out, matching the snap grid where such edges are
            // near-degenerate.
            for (int i = 0; i < coords.Length - 1; i++)
            {
                var c0 = coords[i];
                var c1 = coords[i + 1];
                if (c0.Distance(c1) <= 0.005) continue;
                dest.Add(gf.CreateLineString(new[] {
                    new Coordinate(c0),
                    new Coordinate(c1)
                }));
            }
        }
    }
}
