/*
 * Builds a thickened wall solid in a mesh from a 2D elevation profile given in station (s) and
 * height (z). The outer contour minus the opening contours is tessellated once and emitted as two
 * opposite-facing sides. Each authored boundary segment is extruded between the sides as a quad,
 * and top and base cap slabs run along the profile. Every vertex id comes through the caller's
 * vertex callback, which Build wraps so each id it returns is recorded with its (s, z) position.
 * After the geometry is emitted, a fixed sequence of mark and suppress calls decides which edges
 * show as outline: profile creases, opening jambs and seam-interval ends turn edges on, while
 * seams running inside the face are turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIBEZO.GeometryCore;

namespace MIBEZO.OpenGL.Enhanced
{
    internal static class EnhancedWallSolidBuilder
    {
        /// <summary>
        /// Station tolerance for wall-end cap detection, seam-interval break points, interval
        /// overlap tests and the station-range test in SampleOuterY.
        /// </summary>
        const double Eps = 1e-7;

        /// <summary>
        /// Returns false when no vertex callback is given or the difference leaves no polygon;
        /// otherwise it emits the whole solid and returns true. length is the station of the end
        /// cap. skipStartCap and skipEndCap drop segments lying entirely at station 0 or at length.
        /// The seam intervals are station ranges on the top and base bands whose horizontal outline
        /// is split and hidden.
        /// </summary>
        internal static bool Build(EnhancedArchMesh mesh, int owner, double length, IList<GeometryPoint2> outer, IList<IList<GeometryPoint2>> openings,
            bool skipStartCap, bool skipEndCap, EnhancedWallVertex vertex,
            IList<(double S0, double S1)> topSeamIntervals = null, IList<(double S0, double S1)> baseSeamIntervals = null)
        {
            if (vertex == null) return false;
            // Same-skin marks must key by *shared* stroke endpoints, not per–side/band vertex ids
            // (crease creation would otherwise defeat suppress-&-create). Record once; keep all mesh creation.
            var szAt = new Dictionary<int, GeometryPoint2>();
            var recorded = vertex;
            // The wrapper has to be installed before any vertex request, because the last two edge
            // filters look up positions in szAt and treat ids missing from it differently. A
            // repeated id simply overwrites its recorded position.
            vertex = (double s, double z, bool left) =>
            {
                int v = recorded(s, z, left);
                szAt[v] = new GeometryPoint2(s, z);
                return v;
            };
            var pieces = PolygonBoolean.Difference(outer, openings);
            if (pieces.Count == 0) return false;
            // Pieces are ordered by absolute area, largest first. pieces[0] then serves as the
            // tessellation outline and every smaller piece as a hole, whatever each contour's
            // winding.
            pieces.Sort((left, right) => Math.Abs(SignedArea(right)).CompareTo(Math.Abs(SignedArea(left))));

            // Vertical extent of the raw outer profile. If outer is null the values stay at
            // MaxValue and MinValue, so zMax > zMin is false and the band fallback below is
            // skipped.
            double zMin = double.MaxValue, zMax = double.MinValue;
            if (outer != null)
                for (int k = 0; k < outer.Count; k++)
                {
                    double y = outer[k].Y;
                    if (y < zMin) zMin = y;
                    if (y > zMax) zMax = y;
                }

            var outerDraw = To3(pieces[0]);
            var holes = new List<IList<GeometryPoint3>>();
            for (int i = 1; i < pieces.Count; i++)
                holes.Add(To3(pieces[i]));

            var leftFaceVerts = new HashSet<int>();
            var rightFaceVerts = new HashSet<int>();
            // Each tessellated triangle is emitted twice at the same (s, z) positions. The left
            // copy is wound a, b, c and the right copy d, f, e, so the two faces point away from
            // each other. Their internal edges are registered as tessellation triangles to
            // suppress, and the id sets feed the same-skin filters at the end.
            foreach (var triangle in PlanarTessellator.Tessellate(outerDraw, holes))
            {
                var left0 = new GeometryPoint2(triangle.A.X, triangle.A.Y);
                var left1 = new GeometryPoint2(triangle.B.X, triangle.B.Y);
                var left2 = new GeometryPoint2(triangle.C.X, triangle.C.Y);
                int a = vertex(left0.X, left0.Y, true), b = vertex(left1.X, left1.Y, true), c = vertex(left2.X, left2.Y, true);
                mesh.Triangle(EnhancedArchMaterial.Wall, a, b, c, owner);
                mesh.SuppressTessellationTriangle(a, b, c);
                leftFaceVerts.Add(a); leftFaceVerts.Add(b); leftFaceVerts.Add(c);

                var right0 = new GeometryPoint2(triangle.A.X, triangle.A.Y);
                var right1 = new GeometryPoint2(triangle.B.X, triangle.B.Y);
                var right2 = new GeometryPoint2(triangle.C.X, triangle.C.Y);
                int d = vertex(right0.X, right0.Y, false), e = vertex(right1.X, right1.Y, false), f = vertex(right2.X, right2.Y, false);
                mesh.Triangle(EnhancedArchMaterial.Wall, d, f, e, owner);
                mesh.SuppressTessellationTriangle(d, f, e);
                rightFaceVerts.Add(d); rightFaceVerts.Add(e); rightFaceVerts.Add(f);
            }

            // Every contour edge of every piece becomes a thickness quad joining the two sides.
            // The exceptions are edges lying off the authored outer or opening boundary by more
            // than 0.002, and wall-end caps the caller asked to skip.
            for (int pieceIdx = 0; pieceIdx < pieces.Count; pieceIdx++)
            {
                var contour = pieces[pieceIdx];
                // True for every piece except the largest.
                bool pieceHasRecess = pieceIdx > 0;
                for (int i = 0; i < contour.Count; i++)
                {
                    var p0 = contour[i];
                    var p1 = contour[(i + 1) % contour.Count];
                    if (!WallFaceBoundary.SegmentOnAuthored(outer, openings, p0, p1, 0.002))
                        continue; // interior cut seams (and their side walls) are suppressed, never drawn

                    // A cap segment has both ends within Eps of station 0 (start) or of length
                    // (end).
                    bool startCap = Math.Abs(p0.X) <= Eps && Math.Abs(p1.X) <= Eps;
                    bool endCap = Math.Abs(p0.X - length) <= Eps && Math.Abs(p1.X - length) <= Eps;
                    if ((skipStartCap && startCap) || (skipEndCap && endCap))
                        continue;

                    bool topBand = OnProfileBand(outer, p0, p1, top: true, tol: 0.0015);
                    bool baseBand = OnProfileBand(outer, p0, p1, top: false, tol: 0.0015);
                    // ETABS z can sit slightly off the raw bbox; still treat a span as top/base band
                    // when both ends ride within seam tolerance of the wall's vertical extent.
                    if (!topBand && !baseBand && zMax > zMin)
                    {
                        topBand = Math.Abs(p0.Y - zMax) <= 0.005 && Math.Abs(p1.Y - zMax) <= 0.005;
                        baseBand = Math.Abs(p0.Y - zMin) <= 0.005 && Math.Abs(p1.Y - zMin) <= 0.005;
                    }

                    // Split top/base bands by opening x-intervals so outlines close over each opening.
                    // Treat BOTH top and base opening intervals as "cut" stations so panel seams that
                    // ride into an opening on either band are dropped instead of lighting the whole
                    // sill/head region.
                    double mid = 0.5 * (p0.X + p1.X);
                    IList<(double S0, double S1)> intervals =
                        topBand ? topSeamIntervals :
                        (baseBand ? baseSeamIntervals : null);
                    // A nearly horizontal segment (rise at most 0.002) of a smaller piece that
                    // lies at zMax or zMin emits no quad when its midpoint falls in that band's
                    // seam intervals. Example: with top intervals [(2, 3)] and zMax 3, the segment
                    // from (2.1, 3) to (2.9, 3) has mid 2.5 and is skipped.
                    if (pieceHasRecess && Math.Abs(p0.Y - p1.Y) <= 0.002)
                    {
                        double bandY = 0.5 * (p0.Y + p1.Y);
                        bool inTopCut = topSeamIntervals != null && topSeamIntervals.Count > 0 &&
                            Math.Abs(bandY - zMax) <= 0.002 && StationInIntervals(topSeamIntervals, mid);
                        bool inBaseCut = baseSeamIntervals != null && baseSeamIntervals.Count > 0 &&
                            Math.Abs(bandY - zMin) <= 0.002 && StationInIntervals(baseSeamIntervals, mid);
                        if (inTopCut || inBaseCut) continue;
                    }

                    // Quad corners: a and b1 are on the left side at p0 and p1, and c1 and d1 on
                    // the right at p1 and p0. So a-b1 and d1-c1 run along the segment, while a-d1
                    // and b1-c1 cross the thickness.
                    int a = vertex(p0.X, p0.Y, true), b1 = vertex(p1.X, p1.Y, true);
                    int c1 = vertex(p1.X, p1.Y, false), d1 = vertex(p0.X, p0.Y, false);
                    mesh.Triangle(EnhancedArchMaterial.Wall, a, b1, c1, owner);
                    mesh.Triangle(EnhancedArchMaterial.Wall, a, c1, d1, owner);

                    // Interior seams are never converted into synthetic visible edges. Unsplit bands
                    // keep their full horizontal edges.
                    if (intervals != null && intervals.Count > 0 && (topBand || baseBand))
                    {
                        // On a band that has seam intervals, the whole quad outline is first
                        // hidden. ApplySplitHorizontalOutline then redraws it piecewise, marking
                        // only the sub-spans outside the intervals.
                        mesh.SuppressFeatureEdge(a, b1);
                        mesh.SuppressFeatureEdge(d1, c1);
                        mesh.SuppressFeatureEdge(a, d1);
                        mesh.SuppressFeatureEdge(b1, c1);
                        ApplySplitHorizontalOutline(mesh, vertex, p0.X, p1.X, p0.Y, p1.Y, intervals);
                    }
                    else
                    {
                        // Otherwise both lengthwise edges are outline, and the thickness edges are
                        // left to the rules below.
                        mesh.MarkFeatureEdge(a, b1);
                        mesh.MarkFeatureEdge(d1, c1);
                    }

                    // Vertical corners for top/base bands are drawn only at profile creases.
                    // Interior (non-outer) boundaries are never drawn as synthetic flat-span outline creases.
                    bool boundaryBand = topBand || baseBand;
                    // On the largest piece, band segments get a thickness edge only where
                    // IsProfileCreaseStation finds a turn, so a straight run split into several
                    // segments shows no cross edges. Smaller pieces have their thickness edges
                    // hidden unless the segment midpoint lies in the chosen seam intervals.
                    // Off-band segments of the largest piece are left untouched here.
                    if (boundaryBand && !pieceHasRecess)
                    {
                        if (IsProfileCreaseStation(outer, p0.X, topBand))
                            mesh.MarkFeatureEdge(a, d1); else mesh.SuppressFeatureEdge(a, d1);
                        if (IsProfileCreaseStation(outer, p1.X, topBand))
                            mesh.MarkFeatureEdge(b1, c1); else mesh.SuppressFeatureEdge(b1, c1);
                    }
                    else if (pieceHasRecess && (intervals == null || !StationInIntervals(intervals, mid)))
                    {
                        mesh.SuppressFeatureEdge(a, d1);
                        mesh.SuppressFeatureEdge(b1, c1);
                    }
                }
            }

            // Caps and seam suppression run after all quads exist. The second
            // SuppressOpeningToOuterFaceSeams call repeats the pass with the smaller pieces
            // standing in for openings and the largest piece for the outer profile.
            EmitAuthoredBandCaps(mesh, owner, outer, openings, vertex, top: true, topSeamIntervals);
            EmitAuthoredBandCaps(mesh, owner, outer, openings, vertex, top: false, baseSeamIntervals);
            SuppressOpeningToOuterFaceSeams(mesh, vertex, outer, openings);
            // Dissolve buried-face seams from the painted tessellator footprint (recess fans can
            // outrun polygon-only interior classification on split bands).
            if (pieces.Count > 1)
            {
                var recessOnly = new List<IList<GeometryPoint2>>(pieces.Count - 1);
                for (int oi = 1; oi < pieces.Count; oi++)
                    recessOnly.Add(pieces[oi]);
                SuppressOpeningToOuterFaceSeams(mesh, vertex, pieces[0], recessOnly);
            }
            // The same-skin filters run after every mark and suppress above. The crease thickness
            // marks come after SuppressUnmarkedSameSkinInterior.
            mesh.SuppressUnmarkedSameSkinInterior(leftFaceVerts, rightFaceVerts);
            MarkProfileCreaseThickness(mesh, vertex, outer, top: true);
            MarkProfileCreaseThickness(mesh, vertex, outer, top: false);
            mesh.DropExplicitSameSkinUnless(leftFaceVerts, rightFaceVerts, (ia, ib) =>
            {
                // The predicate returns true when either id has no recorded position, or when the
                // stroke between the two recorded positions is not an interior face stroke at
                // tolerance 0.015.
                if (!szAt.TryGetValue(ia, out var a) || !szAt.TryGetValue(ib, out var b)) return true;
                return !WallFaceBoundary.IsInteriorFaceStroke(outer, openings, a, b, 0.015);
            });
            mesh.SuppressEdgesIf((ia, ib) =>
            {
                // An edge joining a left-side id to a right-side id is never hidden by this sweep,
                // and neither is one with an unrecorded end. Any other edge is hidden when its
                // stroke is an interior face stroke at 0.015.
                bool both = leftFaceVerts.Contains(ia) && rightFaceVerts.Contains(ib) || rightFaceVerts.Contains(ia) && leftFaceVerts.Contains(ib);
                if (both) return false;
                if (!szAt.TryGetValue(ia, out var a) || !szAt.TryGetValue(ib, out var b)) return false;
                return WallFaceBoundary.IsInteriorFaceStroke(outer, openings, a, b, 0.015);
            });
            return true;
        }

        /// <summary>
        /// Top/base cap slabs along the outer profile, leaving out the stations covered by
        /// openings that reach the band or by the given seam intervals.
        /// </summary>
        static void EmitAuthoredBandCaps(EnhancedArchMesh mesh, int owner, IList<GeometryPoint2> outer, IList<IList<GeometryPoint2>> openings,
            EnhancedWallVertex vertex, bool top, IList<(double S0, double S1)> seamIntervals)
        {
            // Covers combine the x-extents of openings that reach this band with the caller's seam
            // intervals. Each band segment of the outer profile keeps only its station range
            // outside the covers. Example: the segment (0, 3) to (4, 3.4) with cover (1, 2) keeps
            // [0, 1] and [2, 4]. For [2, 4], t0 = 0.5, which gives Z0 = 3.2.
            if (mesh == null || vertex == null || outer == null || outer.Count < 2) return;
            var covers = new List<(double S0, double S1)>();
            CollectBandCoverIntervals(openings, outer, top, covers);
            if (seamIntervals != null)
                for (int i = 0; i < seamIntervals.Count; i++)
                    covers.Add(seamIntervals[i]);

            var pieces = new List<BandSpan>(8);
            for (int i = 0; i < outer.Count; i++)
            {
                var p0 = outer[i];
                var p1 = outer[(i + 1) % outer.Count];
                if (!OnProfileBand(outer, p0, p1, top)) continue;
                double s0 = p0.X, s1 = p1.X;
                // Vertical profile edges have no station length and produce no cap.
                if (Math.Abs(s1 - s0) < Eps) continue;
                var keep = new List<(double S0, double S1)> { (Math.Min(s0, s1), Math.Max(s0, s1)) };
                SubtractIntervals(keep, covers);
                for (int k = 0; k < keep.Count; k++)
                {
                    double a0 = keep[k].S0, a1 = keep[k].S1;
                    if (a1 - a0 < 1e-4) continue;
                    // t is measured from p0 along the edge, so the interpolated heights are
                    // correct whichever way the edge runs.
                    double t0 = (a0 - s0) / (s1 - s0), t1 = (a1 - s0) / (s1 - s0);
                    pieces.Add(new BandSpan
                    {
                        S0 = a0, S1 = a1,
                        Z0 = p0.Y + (p1.Y - p0.Y) * t0,
                        Z1 = p0.Y + (p1.Y - p0.Y) * t1
                    });
                }
            }

            // Merge collinear split-band fragments so the viewer outline does not gain jog edges
            // at every station where a slab was split.
            MergeCollinearBandSpans(pieces);

            // The station extent of the outer profile locates the wall ends for the silhouette
            // test.
            double sMin = double.MaxValue, sMax = double.MinValue;
            for (int i = 0; i < outer.Count; i++)
            {
                double x = outer[i].X;
                if (x < sMin) sMin = x;
                if (x > sMax) sMax = x;
            }

            for (int pi = 0; pi < pieces.Count; pi++)
            {
                // Each span becomes a quad across the thickness, with vTL and vTR on the left side
                // and vBR and vBL on the right. Both lengthwise edges are always outline, and each
                // end gets a thickness edge only at a silhouette station.
                var s = pieces[pi];
                int vTL = vertex(s.S0, s.Z0, true);
                int vTR = vertex(s.S1, s.Z1, true);
                int vBR = vertex(s.S1, s.Z1, false);
                int vBL = vertex(s.S0, s.Z0, false);
                mesh.Triangle(EnhancedArchMaterial.Wall, vTL, vTR, vBR, owner);
                mesh.Triangle(EnhancedArchMaterial.Wall, vTL, vBR, vBL, owner);
                mesh.MarkFeatureEdge(vTL, vTR);
                mesh.MarkFeatureEdge(vBL, vBR);
                // Split cap pieces are cap-only near cover jambs (see IsBandSilhouetteStation).
                if (IsBandSilhouetteStation(s.S0, sMin, sMax, covers, outer, top))
                    mesh.MarkFeatureEdge(vTL, vBL); else mesh.SuppressFeatureEdge(vTL, vBL);
                if (IsBandSilhouetteStation(s.S1, sMin, sMax, covers, outer, top))
                    mesh.MarkFeatureEdge(vTR, vBR); else mesh.SuppressFeatureEdge(vTR, vBR);
            }

            // Interior opening roof/base runs never join the wall silhouette.
            SuppressInteriorOpeningBandSeams(mesh, outer, openings, vertex, top, covers, sMin, sMax);
        }

        /// <summary>
        /// Draw the vertical jamb corners on a split cap piece only at the opening cover ends
        /// (door legal on top / window sill on base), exterior overhang tips, or an external
        /// recess profile corner. Ends flush against another opening stay edge-free so the
        /// viewer dash system can join the merged silhouette.
        /// </summary>
        static bool IsBandSilhouetteStation(double s, double sMin, double sMax,
            List<(double S0, double S1)> covers, IList<GeometryPoint2> outer, bool top)
        {
            // Every test uses 0.001. A station matches when it is near either wall end, at a
            // profile crease on this band, or at either end of any cover. With covers null, only
            // the first two tests apply.
            if (s <= sMin + 0.001 || s >= sMax - 0.001) return true;
            if (IsProfileCreaseStation(outer, s, top)) return true;
            if (covers == null) return false;
            for (int i = 0; i < covers.Count; i++)
            {
                if (Math.Abs(s - covers[i].S0) <= 0.001 || Math.Abs(s - covers[i].S1) <= 0.001)
                    return true;
            }
            return false;
        }

        /// <summary>Suppresses the band thickness edges at opening jamb stations that are neither
        /// silhouette stations nor at the wall's outer ends.</summary>
        static void SuppressInteriorOpeningBandSeams(EnhancedArchMesh mesh, IList<GeometryPoint2> outer,
            IList<IList<GeometryPoint2>> openings, EnhancedWallVertex vertex, bool top,
            List<(double S0, double S1)> covers, double sMin, double sMax)
        {
            // Openings whose x-extent went into covers have their ends matching cover ends in
            // IsBandSilhouetteStation, so they are left alone. At the ends of any other opening,
            // the thickness edge at the sampled band height is hidden, provided the end lies
            // strictly inside the wall's station extent.
            if (mesh == null || vertex == null || openings == null) return;
            for (int oi = 0; oi < openings.Count; oi++)
            {
                var o = openings[oi];
                if (o == null || o.Count < 3) continue;
                double xMin = double.MaxValue, xMax = double.MinValue;
                for (int k = 0; k < o.Count; k++)
                {
                    if (o[k].X < xMin) xMin = o[k].X;
                    if (o[k].X > xMax) xMax = o[k].X;
                }
                double zL = SampleOuterY(outer, xMin, top), zR = SampleOuterY(outer, xMax, top);
                // If the band cannot be sampled at xMin, the opening's middle station is tried
                // instead, and a failed xMax takes xMin's height. An opening with no band height
                // at all is skipped.
                if (double.IsNaN(zL)) zL = SampleOuterY(outer, 0.5 * (xMin + xMax), top);
                if (double.IsNaN(zR)) zR = zL;
                if (double.IsNaN(zL) || double.IsNaN(zR)) continue;
                if (!IsBandSilhouetteStation(xMin, sMin, sMax, covers, outer, top) && xMin > sMin + 0.001 && xMin < sMax - 0.001)
                    mesh.SuppressFeatureEdge(vertex(xMin, zL, true), vertex(xMin, zL, false));
                if (!IsBandSilhouetteStation(xMax, sMin, sMax, covers, outer, top) && xMax > sMin + 0.001 && xMax < sMax - 0.001)
                    mesh.SuppressFeatureEdge(vertex(xMax, zR, true), vertex(xMax, zR, false));
            }
        }

        /// <summary>
        /// Suppresses same-face edges that run from opening corners lying off the outer band
        /// to the vertices of the outer profile.
        /// </summary>
        static void SuppressOpeningToOuterFaceSeams(EnhancedArchMesh mesh, EnhancedWallVertex vertex,
            IList<GeometryPoint2> outer, IList<IList<GeometryPoint2>> openings)
        {
            // Every opening vertex not lying on the top or base band (within 0.002) has its edges
            // to each outer vertex hidden, on both sides. This costs opening vertices times outer
            // vertices suppress calls.
            if (mesh == null || vertex == null || outer == null || openings == null) return;
            for (int oi = 0; oi < openings.Count; oi++)
            {
                var o = openings[oi];
                if (o == null) continue;
                for (int k = 0; k < o.Count; k++)
                {
                    var p = o[k];
                    if (PointOnOuterBand(outer, p))
                        continue;
                    for (int oj = 0; oj < outer.Count; oj++)
                    {
                        var q = outer[oj];
                        mesh.SuppressFeatureEdge(vertex(p.X, p.Y, true), vertex(q.X, q.Y, true));
                        mesh.SuppressFeatureEdge(vertex(p.X, p.Y, false), vertex(q.X, q.Y, false));
                    }
                }
            }
        }

        /// <summary>
        /// True when p lies within tol of the top or base band height at its station. A station
        /// outside the profile samples NaN for both bands and gives false.
        /// </summary>
        static bool PointOnOuterBand(IList<GeometryPoint2> outer, GeometryPoint2 p, double tol = 0.002)
        {
            if (outer == null) return false;
            double zt = SampleOuterY(outer, p.X, true);
            if (!double.IsNaN(zt) && Math.Abs(p.Y - zt) <= tol) return true;
            double zb = SampleOuterY(outer, p.X, false);
            return !double.IsNaN(zb) && Math.Abs(p.Y - zb) <= tol;
        }

        /// <summary>Horizontal drawn only where the profile actually TURNS (corner).
        /// Near-collinear steps are a joint: no seam, both verticals fused.</summary>
        static bool IsProfileCreaseStation(IList<GeometryPoint2> outer, double s, bool top, double ang = 0.05)
        {
            // Only outer vertices within 0.005 of this band count. They are sorted by station, and
            // near-duplicates within 0.001 are collapsed, keeping the first.
            var pts = new List<GeometryPoint2>(outer == null ? 0 : outer.Count);
            if (outer == null) return false;
            for (int i = 0; i < outer.Count; i++)
            {
                var v = outer[i];
                double yb = SampleOuterY(outer, v.X, top);
                if (double.IsNaN(yb) || Math.Abs(v.Y - yb) > 0.005) continue;
                pts.Add(v);
            }
            if (pts.Count < 3) return false;
            pts.Sort((left, right) => left.X.CompareTo(right.X));
            for (int i = pts.Count - 1; i > 0; i--)
                if (Math.Abs(pts[i].X - pts[i - 1].X) <= 0.001) pts.RemoveAt(i);
            if (pts.Count < 3) return false;

            // The band vertex nearest s must be within 0.002 of it and have neighbours on both
            // sides, so the first and last band vertices are never creases.
            int pivot = -1;
            double best = 1e9;
            for (int i = 0; i < pts.Count; i++)
            {
                double d = Math.Abs(pts[i].X - s);
                if (d < best) { best = d; pivot = i; }
            }
            if (pivot <= 0 || pivot >= pts.Count - 1 || best > 0.002) return false;
            var prev = pts[pivot - 1];
            var mid = pts[pivot];
            var next = pts[pivot + 1];

            // |cross| / (m0 m1) is the sine of the turning angle, so the default ang of 0.05 needs
            // a turn of about 2.9 degrees. Example: prev (0, 3), mid (2, 3), next (4, 3.5) gives
            // cross = 1, m0 = 2 and m1 ≈ 2.06. The threshold is ≈ 0.206, so this is a crease.
            double cross = (mid.X - prev.X) * (next.Y - mid.Y) - (mid.Y - prev.Y) * (next.X - mid.X);
            double l0 = mid.X - prev.X, l1 = mid.Y - prev.Y;
            double r0 = next.X - mid.X, r1 = next.Y - mid.Y;
            double m0 = Math.Sqrt(l0 * l0 + l1 * l1), m1 = Math.Sqrt(r0 * r0 + r1 * r1);
            return Math.Abs(cross) > ang * (m0 * m1 + 1e-12);
        }

        /// <summary>Vertical thickness at crease stations only (one edge, never the span).</summary>
        static void MarkProfileCreaseThickness(EnhancedArchMesh mesh, EnhancedWallVertex vertex, IList<GeometryPoint2> outer, bool top)
        {
            // Walks the same deduplicated band vertices as IsProfileCreaseStation and marks one
            // thickness edge at each interior crease. The edge sits at the sampled band height, or
            // at the vertex's own height if sampling fails.
            if (mesh == null || vertex == null || outer == null) return;
            var pts = new List<GeometryPoint2>(outer.Count);
            for (int i = 0; i < outer.Count; i++)
            {
                var v = outer[i];
                double yb = SampleOuterY(outer, v.X, top);
                if (double.IsNaN(yb) || Math.Abs(v.Y - yb) > 0.005) continue;
                pts.Add(v);
            }
            if (pts.Count < 3) return;
            pts.Sort((left, right) => left.X.CompareTo(right.X));
            for (int i = pts.Count - 1; i > 0; i--)
                if (Math.Abs(pts[i].X - pts[i - 1].X) <= 0.001) pts.RemoveAt(i);
            for (int i = 1; i < pts.Count - 1; i++)
            {
                if (!IsProfileCreaseStation(outer, pts[i].X, top)) continue;
                double yc = SampleOuterY(outer, pts[i].X, top);
                if (double.IsNaN(yc)) yc = pts[i].Y;
                mesh.MarkFeatureEdge(vertex(pts[i].X, yc, true), vertex(pts[i].X, yc, false));
            }
        }

        /// <summary>Fuse adjacent pieces when they lie on one straight 3D segment.</summary>
        static void MergeCollinearBandSpans(List<BandSpan> pieces)
        {
            // After sorting by start, each pass merges the first neighbouring pair that touches or
            // overlaps within 1e-4 and lies on one line, then starts over. Passes stop when
            // nothing merges or after 400. The merged start height comes from the piece that
            // starts first, the end height from the piece that ends last.
            if (pieces == null || pieces.Count < 2) return;
            pieces.Sort((left, right) => left.S0.CompareTo(right.S0));
            bool progressed = true;
            int guard = 0;
            while (progressed && guard++ < 400)
            {
                progressed = false;
                for (int i = 0; i < pieces.Count - 1; i++)
                {
                    BandSpan a = pieces[i], b = pieces[i + 1];
                    if (b.S0 > a.S1 + 1e-4)
                        continue;
                    if (!CollinearBand(a, b)) continue;
                    double s0 = Math.Min(a.S0, b.S0), s1 = Math.Max(a.S1, b.S1);
                    pieces[i] = new BandSpan
                    {
                        S0 = s0, S1 = s1,
                        Z0 = a.S0 <= b.S0 ? BandZ(a, s0) : BandZ(b, s0),
                        Z1 = a.S1 >= b.S1 ? BandZ(a, s1) : BandZ(b, s1)
                    };
                    pieces.RemoveAt(i + 1);
                    progressed = true;
                    break;
                }
            }
        }

        static bool CollinearBand(BandSpan a, BandSpan b)
        {
            // Both ends of b must lie within 0.005, perpendicular, of the line through a's start
            // along a's direction. A degenerate a borrows b's direction, and two degenerate spans
            // compare only their start heights.
            double ax = a.S1 - a.S0, az = a.Z1 - a.Z0;
            double len = Math.Sqrt(ax * ax + az * az);
            if (len < 1e-9)
            {
                ax = b.S1 - b.S0;
                az = b.Z1 - b.Z0;
                len = Math.Sqrt(ax * ax + az * az);
                if (len < 1e-9) return Math.Abs(a.Z0 - b.Z0) <= 0.005;
            }
            ax /= len;
            az /= len;
            double d0 = Math.Abs((b.S0 - a.S0) * (-az) + (b.Z0 - a.Z0) * ax);
            double d1 = Math.Abs((b.S1 - a.S0) * (-az) + (b.Z1 - a.Z0) * ax);
            return d0 <= 0.005 && d1 <= 0.005;
        }

        static double BandZ(BandSpan a, double s)
        {
            // Height at s by linear interpolation along the span, clamped to its ends. A
            // zero-length span returns Z0.
            double ds = a.S1 - a.S0;
            if (Math.Abs(ds) < 1e-12) return a.Z0;
            double t = (s - a.S0) / ds;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            return a.Z0 + (a.Z1 - a.Z0) * t;
        }

        /// <summary>Station [s0,s1] pairs where the wall top/base band runs under an opening.</summary>
        static void CollectBandCoverIntervals(IList<IList<GeometryPoint2>> openings, IList<GeometryPoint2> outer, bool top,
            List<(double S0, double S1)> covers)
        {
            // For the top band, an opening counts when its highest point is no more than 0.005
            // below the band height at its middle station. For the base band, it counts when its
            // lowest point is no more than 0.005 above it. Openings with fewer than three points,
            // or whose middle station samples no band height, are skipped.
            if (openings == null) return;
            for (int i = 0; i < openings.Count; i++)
            {
                var o = openings[i];
                if (o == null || o.Count < 3) continue;
                double xMin = double.MaxValue, xMax = double.MinValue, zMin = double.MaxValue, zMax = double.MinValue;
                for (int k = 0; k < o.Count; k++)
                {
                    var p = o[k];
                    if (p.X < xMin) xMin = p.X;
                    if (p.X > xMax) xMax = p.X;
                    if (p.Y < zMin) zMin = p.Y;
                    if (p.Y > zMax) zMax = p.Y;
                }
                double sMid = 0.5 * (xMin + xMax);
                double profileY = top ? SampleOuterY(outer, sMid, top: true) : SampleOuterY(outer, sMid, top: false);
                if (double.IsNaN(profileY)) continue;
                bool touchesBand = top ? zMax >= profileY - 0.005 : zMin <= profileY + 0.005;
                if (touchesBand) covers.Add((xMin, xMax));
            }
        }

        static void SubtractIntervals(List<(double S0, double S1)> keep, List<(double S0, double S1)> cuts)
        {
            // Each cut removes its overlap from every keep interval and re-adds the left and right
            // remainders when longer than 1e-4. Overlaps under Eps are ignored. Example: keep (0,
            // 4) with cut (1, 2) gives (0, 1) and (2, 4). Remainders are appended, so the result
            // is unsorted.
            if (keep == null || cuts == null || cuts.Count == 0) return;
            for (int c = 0; c < cuts.Count; c++)
            {
                double c0 = Math.Min(cuts[c].S0, cuts[c].S1), c1 = Math.Max(cuts[c].S0, cuts[c].S1);
                // Walking backward lets RemoveAt run without skipping entries. Remainders appended
                // past i sit outside the current cut, so they need no revisit in this pass.
                for (int i = keep.Count - 1; i >= 0; i--)
                {
                    double k0 = keep[i].S0, k1 = keep[i].S1;
                    if (c1 <= k0 + Eps || c0 >= k1 - Eps) continue;
                    keep.RemoveAt(i);
                    if (c0 > k0 + 1e-4) keep.Add((k0, Math.Min(c0, k1)));
                    if (c1 < k1 - 1e-4) keep.Add((Math.Max(c1, k0), k1));
                }
            }
        }

        static void ApplySplitHorizontalOutline(EnhancedArchMesh mesh, EnhancedWallVertex vertex,
            double x0, double x1, double y0, double y1,
            IList<(double S0, double S1)> seamIntervals)
        {
            if (mesh == null || vertex == null) return;
            // Break stations are the span's ends plus every interval end strictly inside it,
            // sorted and deduplicated within Eps. A sub-span whose midpoint lies in an interval
            // gets all four quad edges hidden; any other sub-span gets all four marked. Example:
            // span 0 to 6 with interval (2, 3) draws [0, 2] and [3, 6] and hides [2, 3].
            double lo = Math.Min(x0, x1), hi = Math.Max(x0, x1);
            var xs = new List<double>(6) { lo, hi };
            for (int i = 0; i < seamIntervals.Count; i++)
            {
                double a = seamIntervals[i].S0, b = seamIntervals[i].S1;
                if (b < a) { var t = a; a = b; b = t; }
                if (a > lo + Eps && a < hi - Eps) xs.Add(a);
                if (b > lo + Eps && b < hi - Eps) xs.Add(b);
            }
            xs.Sort();
            for (int k = xs.Count - 1; k > 0; k--)
                if (Math.Abs(xs[k] - xs[k - 1]) <= Eps) xs.RemoveAt(k);
            double sp = x1 - x0;
            for (int i = 0; i < xs.Count - 1; i++)
            {
                double a0 = xs[i], a1 = xs[i + 1];
                if (a1 - a0 < Eps) continue;
                // Heights are interpolated from x0 toward x1 even when x1 < x0. A zero-length span
                // uses its two end heights directly.
                double t0 = Math.Abs(sp) < Eps ? 0 : (a0 - x0) / sp;
                double t1 = Math.Abs(sp) < Eps ? 1 : (a1 - x0) / sp;
                double za0 = y0 + (y1 - y0) * t0, za1 = y0 + (y1 - y0) * t1;
                int a = vertex(a0, za0, true), b0 = vertex(a1, za1, true);
                int c1 = vertex(a0, za0, false), d1 = vertex(a1, za1, false);
                if (StationInIntervals(seamIntervals, 0.5 * (a0 + a1)))
                {
                    mesh.SuppressFeatureEdge(a, b0);
                    mesh.SuppressFeatureEdge(c1, d1);
                    mesh.SuppressFeatureEdge(a, c1);
                    mesh.SuppressFeatureEdge(b0, d1);
                }
                else
                {
                    mesh.MarkFeatureEdge(a, b0);
                    mesh.MarkFeatureEdge(c1, d1);
                    mesh.MarkFeatureEdge(a, c1);
                    mesh.MarkFeatureEdge(b0, d1);
                }
            }
        }

        static bool OnProfileBand(IList<GeometryPoint2> outer, GeometryPoint2 a, GeometryPoint2 b, bool top, double tol = 0.005)
        {
            // True when both endpoints lie within tol of the band height sampled at their own
            // stations. A segment following the band's slope qualifies; one rising off it does
            // not.
            if (outer == null || outer.Count < 2) return false;
            double ya = SampleOuterY(outer, a.X, top);
            double yb = SampleOuterY(outer, b.X, top);
            if (double.IsNaN(ya) || double.IsNaN(yb)) return false;
            return Math.Abs(a.Y - ya) <= tol && Math.Abs(b.Y - yb) <= tol;
        }

        static double SampleOuterY(IList<GeometryPoint2> outer, double s, bool top)
        {
            // Among all outer edges whose station range contains s (within Eps), takes the highest
            // height for the top band or the lowest for the base. A vertical edge contributes its
            // mean height. Example: a rectangle 0..4 by 0..3 at s = 2 gives 3 for top and 0 for
            // base. NaN means no edge spans s.
            double best = double.NaN;
            for (int i = 0; i < outer.Count; i++)
            {
                var a = outer[i];
                var b = outer[(i + 1) % outer.Count];
                double lo = Math.Min(a.X, b.X), hi = Math.Max(a.X, b.X);
                if (s < lo - Eps || s > hi + Eps) continue;
                double y;
                if (Math.Abs(b.X - a.X) <= 1e-9)
                    y = 0.5 * (a.Y + b.Y);
                else
                    y = a.Y + (b.Y - a.Y) * ((s - a.X) / (b.X - a.X));
                if (double.IsNaN(best)) best = y;
                else if (top) best = Math.Max(best, y);
                else best = Math.Min(best, y);
            }
            return best;
        }

        static bool StationInIntervals(IList<(double S0, double S1)> intervals, double s)
        {
            // Inclusive test with 1e-6 slack; the interval ends may come in either order.
            if (intervals == null || intervals.Count == 0) return false;
            for (int i = 0; i < intervals.Count; i++)
            {
                double lo = intervals[i].S0, hi = intervals[i].S1;
                if (hi < lo) { var t = lo; lo = hi; hi = t; }
                if (s >= lo - 1e-6 && s <= hi + 1e-6) return true;
            }
            return false;
        }

        static List<GeometryPoint3> To3(IList<GeometryPoint2> contour)
        {
            // Lifts the contour to z = 0 for the planar tessellator.
            var result = new List<GeometryPoint3>(contour.Count);
            foreach (var point in contour)
                result.Add(new GeometryPoint3(point.X, point.Y, 0));
            return result;
        }

        static double SignedArea(IList<GeometryPoint2> contour)
        {
            // Shoelace sum. Its sign follows the winding, which is why the sort in Build compares
            // absolute values.
            double area = 0;
            for (int i = 0; i < contour.Count; i++)
            {
                var a = contour[i];
                var b = contour[(i + 1) % contour.Count];
                area += a.X * b.Y - b.X * a.Y;
            }
            return area * 0.5;
        }

        /// <summary>
        /// One cap span: station range S0 to S1, with band height Z0 at S0 and Z1 at S1.
        /// </summary>
        struct BandSpan
        {
            internal double S0, S1, Z0, Z1;
        }
    }
}
