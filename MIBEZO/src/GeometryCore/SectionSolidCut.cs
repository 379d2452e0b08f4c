/*
 * Cuts a triangle mesh with a plane perpendicular to the X, Y or Z axis and returns the solid's
 * filled cross-section as closed 2D loops in that plane's UV coordinates. CollectHits sorts each
 * triangle's vertices against the plane: crossing triangles and edges lying in the plane give
 * chords, and triangles lying wholly in the plane become skins. BuildClosedLoops snaps chord ends
 * to a grid, joins near gaps and walks the chord graph into loops. Cut then subtracts the skins,
 * merges touching outers, clips to a UV rectangle, drops collinear points and discards degenerate
 * loops. CutKeep wraps Cut for one side of the plane: it filters loops by thickness and, when
 * nothing fills, re-cuts at small offsets toward the kept side before treating in-plane faces as
 * fill. All methods are static and share no state between calls.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.GeometryCore
{
    /// <summary>
    /// Triangle-mesh plane cut: the solid material in the plane as closed 2D
    /// outlines (like cutting a real prism with a plane).
    ///
    /// Plane-straddling triangles give per-triangle 2D hit chords, which are
    /// joined by keyed edge adjacency and walked once with a left-turn rule to
    /// form closed loops.
    ///
    /// Triangles lying in the plane contribute no chords; they are collected as
    /// skins and SUBTRACTED from the loops as filled area (Boolean A-B).
    /// </summary>
    internal static class SectionSolidCut
    {
        /// <summary>
        /// A vertex whose axis coordinate lies within this distance of the plane counts as on it:
        /// CollectHits sets its distance to exactly 0, and Side counts it as neither above nor
        /// below.
        /// </summary>
        internal const float OnPlane = 0.0001f;
        /// <summary>
        /// Grid step used by Key to turn float UV points into graph nodes; for example u=0.0031
        /// gives 0.0031/0.002=1.55, which rounds to cell 2, and u=0.0029 gives 1.45, which rounds
        /// to cell 1. BridgeDegree1Ends also joins loose ends closer than twice this step.
        /// </summary>
        internal const float Snap = 0.002f;
        /// <summary>
        /// Serves as an area floor for loops and triangles and also as a squared-distance floor:
        /// AddHit merges points closer than sqrt(1e-6)=0.001, and TryAddLongest drops chords
        /// shorter than sqrt(4e-6)=0.002.
        /// </summary>
        internal const float MinArea = 1e-06f;

        /// <summary>
        /// Distance from the plane within which a solid that does not straddle
        /// the plane is still probed at nearby stations.
        /// </summary>
        internal const float KeepBand = 0.006f;

        /// <summary>
        /// One chord in UV space, from (U0,V0) to (U1,V1), stored at float precision.
        /// </summary>
        internal struct Seg2
        {
            internal float U0, V0, U1, V1;
        }

        /// <summary>Raw plane/mesh hit-chord set.</summary>
        internal static List<Seg2> IntersectSegments(
            IList<GeometryTriangle> triangles, int axis, double plane)
        {
            List<UvTri> skins;
            // Skins are collected but thrown away here, so callers get chords only, with no loop
            // building, skin subtraction or clipping.
            return CollectHits(triangles, axis, plane, out skins);
        }

        /// <summary>
        /// Closed FILLED outline(s) = material cross-section minus coplanar
        /// planar-face skins.
        /// </summary>
        internal static List<List<GeometryPoint2>> Cut(
            IList<GeometryTriangle> triangles, int axis, double plane,
            double umin, double umax, double vmin, double vmax)
        {
            List<UvTri> skins;
            // Order of the pipeline: chords become loops, each loop loses the in-plane skin area,
            // the remaining pieces are merged and re-holed, and only then clipped to the
            // rectangle.
            List<Seg2> segs = CollectHits(triangles, axis, plane, out skins);
            List<List<GeometryPoint2>> loops = BuildClosedLoops(segs);

            // Subtraction works on each loop on its own, so the pieces left after removing skins
            // are what the union step merges.
            loops = SubtractCoplanarSkins(loops, skins);
            // Overlapping outers are merged here, and each hole found inside a merged outer is
            // subtracted from it again.
            loops = UnionTouchingOuters(loops);
            // When every point already lies inside the rectangle, ClipLoopsToRect only repeats the
            // union and does no clipping.
            loops = ClipLoopsToRect(loops, umin, umax, vmin, vmax);

            var result = new List<List<GeometryPoint2>>(loops.Count);
            for (int i = 0; i < loops.Count; i++)
                loops[i] = SimplifyCollinear(loops[i]);
            foreach (var g in loops)
            {
                if (g == null || g.Count < 3) continue;
                // The test uses the absolute area, so loops of either winding pass as long as they
                // enclose at least MinArea.
                if (System.Math.Abs(SignedArea(g)) < MinArea) continue;
                result.Add(g);
            }

            return result;
        }

        /// <summary>
        /// Cut filtered to loops with real thickness; when the plane itself
        /// yields no fill, nearby stations on the kept side are tried.
        /// </summary>
        internal static List<List<GeometryPoint2>> CutKeep(
            IList<GeometryTriangle> triangles, int axis, double plane,
            bool keepPositive, double umin, double umax, double vmin, double vmax)
        {
            // For axis 1 the plain cut is returned at once: no thickness filtering, no offset
            // probing, and keepPositive has no effect.
            if (axis == 1) return Cut(triangles, axis, plane, umin, umax, vmin, vmax);

            List<List<GeometryPoint2>> loops = Cut(
                triangles, axis, plane, umin, umax, vmin, vmax);
            // A first cut at the plane itself wins if, after thickness filtering, its net area
            // reaches MinArea.
            loops = KeepThicknessLoops(loops);
            if (HasFill(loops)) return loops;

            // Straddling is judged before the range, because a solid with vertices on both sides
            // gets only the offset probes below.
            bool strad = SolidStraddles(triangles, axis, plane);
            // AxisRange fails only for a null or empty triangle list, because any vertex pulls min
            // and max onto a real coordinate.
            if (!AxisRange(triangles, axis, out double amin, out double amax))
                return new List<List<GeometryPoint2>>();

            // The sign moves every probe toward the kept side of the plane.
            double keep = keepPositive ? 1.0 : -1.0;
            // Offsets are tried from smallest to largest; for plane=1.0 with keepPositive false
            // the stations are 0.999, 0.998, 0.997, 0.995, 0.992 and 0.988.
            double[] eps = new[] { 0.001, 0.002, 0.003, 0.005, 0.008, 0.012 };

            // A straddling solid gets at most six re-cuts at plane±offset; if none fills, the
            // result is empty, with no end-of-range probes and no coplanar fallback.
            if (strad)
            {
                for (int i = 0; i < eps.Length; i++)
                {
                    loops = KeepThicknessLoops(
                        TryCutAt(triangles, axis, plane + keep * eps[i],
                                 amin, amax, umin, umax, vmin, vmax, false));
                    if (HasFill(loops)) return loops;
                }
                return new List<List<GeometryPoint2>>();
            }

            /// A one-sided solid is only probed when it lies within the band
            /// around the plane and reaches the kept side.
            if (amax < plane - KeepBand || amin > plane + KeepBand)
                return new List<List<GeometryPoint2>>();
            // A solid inside the band that still lies wholly below the plane yields nothing for
            // the positive side; for example plane=2.0 and amax=1.997 pass the band test, but
            // 1.997 < 1.9999 returns empty.
            if (keepPositive && amax < plane - OnPlane)
                return new List<List<GeometryPoint2>>();
            if (!keepPositive && amin > plane + OnPlane)
                return new List<List<GeometryPoint2>>();

            // For each offset up to three stations are tried in turn: just off the plane, just
            // inside the solid's lower end, and just inside its upper end.
            for (int i = 0; i < eps.Length; i++)
            {
                loops = KeepThicknessLoops(
                    TryCutAt(triangles, axis, plane + keep * eps[i],
                             amin, amax, umin, umax, vmin, vmax, false));
                if (HasFill(loops)) return loops;

                // When the plane sits no more than KeepBand above the solid's lowest coordinate,
                // or anywhere below it, the solid is also cut just above amin; for example amin=0
                // and plane=0.004 also try 0.001, 0.002 and so on.
                if (plane <= amin + KeepBand)
                {
                    loops = KeepThicknessLoops(
                        TryCutAt(triangles, axis, amin + eps[i],
                                 amin, amax, umin, umax, vmin, vmax, false));
                    if (HasFill(loops)) return loops;
                }
                // Mirror of the lower-end probe: a plane at or above amax-KeepBand also tries
                // stations just below the solid's top.
                if (plane >= amax - KeepBand)
                {
                    loops = KeepThicknessLoops(
                        TryCutAt(triangles, axis, amax - eps[i],
                                 amin, amax, umin, umax, vmin, vmax, false));
                    if (HasFill(loops)) return loops;
                }
            }

            // Last resort at the plane itself: in-plane face triangles are added as fill instead
            // of being subtracted, so a face lying exactly in the plane can still produce a
            // section.
            loops = KeepThicknessLoops(CutCoplanarAsFill(
                triangles, axis, plane, umin, umax, vmin, vmax));
            if (HasFill(loops)) return loops;

            return new List<List<GeometryPoint2>>();
        }

        /// <summary>
        /// Re-cuts at one station, and returns empty without cutting when the station falls outside
        /// the solid's [amin, amax] range, as with amax=0.005 and a station of 0.008.
        /// </summary>
        private static List<List<GeometryPoint2>> TryCutAt(
            IList<GeometryTriangle> triangles, int axis, double station,
            double amin, double amax,
            double umin, double umax, double vmin, double vmax, bool coplanarFill)
        {
            if (station < amin || station > amax)
                return new List<List<GeometryPoint2>>();
            List<List<GeometryPoint2>> loops = Cut(
                triangles, axis, station, umin, umax, vmin, vmax);
            if (HasFill(loops)) return loops;
            if (!coplanarFill) return loops;
            // Reached only when the plain cut had no fill and coplanar fill was requested.
            return CutCoplanarAsFill(triangles, axis, station, umin, umax, vmin, vmax);
        }

        /// <summary>
        /// Coplanar planar-face triangles are added as filled area to the
        /// cut loops, so the face itself becomes the section.
        /// </summary>
        private static List<List<GeometryPoint2>> CutCoplanarAsFill(
            IList<GeometryTriangle> triangles, int axis, double plane,
            double umin, double umax, double vmin, double vmax)
        {
            List<UvTri> skins;
            // Same chord and loop building as Cut; the difference is the handling of skins below.
            List<Seg2> segs = CollectHits(triangles, axis, plane, out skins);
            List<List<GeometryPoint2>> loops = BuildClosedLoops(segs);

            if (skins != null)
            {
                for (int i = 0; i < skins.Count; i++)
                {
                    UvTri st = skins[i];
                    var tri = new List<GeometryPoint2> { st.A, st.B, st.C };
                    if (System.Math.Abs(SignedArea(tri)) < MinArea) continue;
                    // Each skin triangle is added as its own filled loop next to the chord loops.
                    loops.Add(tri);
                }
            }

            // The union merges neighbouring skin triangles with each other and with any chord
            // loops they touch, so a face made of many triangles comes out as one outline.
            loops = UnionTouchingOuters(loops);
            loops = ClipLoopsToRect(loops, umin, umax, vmin, vmax);
            for (int i = 0; i < loops.Count; i++)
                loops[i] = SimplifyCollinear(loops[i]);
            var result = new List<List<GeometryPoint2>>(loops.Count);
            foreach (var g in loops)
            {
                if (g == null || g.Count < 3) continue;
                if (System.Math.Abs(SignedArea(g)) < MinArea) continue;
                result.Add(g);
            }
            return result;
        }

        private static bool HasFill(IList<List<GeometryPoint2>> loops)
        {
            // NetArea adds signed areas, so oppositely wound loops cancel: an outer of +4 and a
            // hole wound at -1 give a fill of 3.
            return System.Math.Abs(NetArea(loops)) >= MinArea;
        }

        /// <summary>
        /// Filters loops by the short side of their overall UV extent: too thin
        /// drops everything, a moderate extent keeps all non-degenerate loops,
        /// a large extent keeps only the loops that pass IsThicknessRibbon.
        /// </summary>
        private static List<List<GeometryPoint2>> KeepThicknessLoops(
            IList<List<GeometryPoint2>> loops)
        {
            // A null list, or loops with no points at all, gives an empty result.
            var kept = new List<List<GeometryPoint2>>();
            if (loops == null) return kept;
            if (!LoopUvRange(loops, out double umin, out double umax,
                             out double vmin, out double vmax))
                return kept;

            // The short side is taken from the box around all loops together, so a small loop next
            // to a large one is judged by the combined extent.
            double min = System.Math.Min(umax - umin, vmax - vmin);
            
            // For example, loops spanning 10 by 0.005 have a short side of 0.005 and are all
            // dropped.
            if (min < 0.008)
                return kept;
            if (min <= 2.5)
            {
                foreach (List<GeometryPoint2> g in loops)
                {
                    if (g == null || g.Count < 3) continue;
                    if (System.Math.Abs(SignedArea(g)) < MinArea) continue;
                    kept.Add(g);
                }
                return kept;
            }

            // Above a short side of 2.5, each loop must pass IsThicknessRibbon on its own.
            foreach (List<GeometryPoint2> g in loops)
            {
                if (g == null || g.Count < 3) continue;
                if (IsThicknessRibbon(g)) kept.Add(g);
            }
            return kept;
        }

        /// <summary>
        /// Classifies a single loop by its bounding box: too thin is rejected,
        /// a moderate short side is accepted, and a large box is accepted only
        /// when the loop fills little of it.
        /// </summary>
        private static bool IsThicknessRibbon(List<GeometryPoint2> loop)
        {
            // Loops enclosing less than MinArea are never accepted, whatever their box.
            double a = System.Math.Abs(SignedArea(loop));
            if (a < MinArea) return false;
            double umin = loop[0].X, umax = loop[0].X;
            double vmin = loop[0].Y, vmax = loop[0].Y;
            for (int i = 1; i < loop.Count; i++)
            {
                GeometryPoint2 p = loop[i];
                if (p.X < umin) umin = p.X;
                if (p.X > umax) umax = p.X;
                if (p.Y < vmin) vmin = p.Y;
                if (p.Y > vmax) vmax = p.Y;
            }
            double du = umax - umin, dv = vmax - vmin;
            
            double thin = System.Math.Min(du, dv);
            double boxArea = System.Math.Max(0.0, du) * System.Math.Max(0.0, dv);
            
            // Same thresholds as KeepThicknessLoops, but applied to this single loop's own box.
            if (thin < 0.008) return false;
            
            if (thin <= 2.5) return true;

            if (boxArea < MinArea) return true;
            
            // A large box is accepted only when the loop covers under a fifth of it: a filled 10
            // by 10 square (area 100 against 20) is rejected, while a thin frame of area 15 in the
            // same box is accepted.
            return a < 0.2 * boxArea;
        }

        private static bool LoopUvRange(IList<List<GeometryPoint2>> loops,
            out double umin, out double umax, out double vmin, out double vmax)
        {
            // The start values are sentinels; the method returns false when no loop holds a point,
            // leaving them in place.
            vmin = umin = double.MaxValue;
            vmax = umax = double.MinValue;
            if (loops == null) return false;
            bool any = false;
            foreach (List<GeometryPoint2> g in loops)
            {
                if (g == null) continue;
                for (int i = 0; i < g.Count; i++)
                {
                    GeometryPoint2 p = g[i];
                    if (p.X < umin) umin = p.X;
                    if (p.X > umax) umax = p.X;
                    if (p.Y < vmin) vmin = p.Y;
                    if (p.Y > vmax) vmax = p.Y;
                    any = true;
                }
            }
            return any && umin <= umax && vmin <= vmax;
        }

        /// <summary>
        /// True once any vertex lies more than OnPlane above the plane and any vertex more than
        /// OnPlane below, possibly on different triangles; the scan stops at the first vertex that
        /// completes the pair.
        /// </summary>
        private static bool SolidStraddles(IList<GeometryTriangle> triangles,
            int axis, double plane)
        {
            if (triangles == null) return false;
            bool pos = false, neg = false;
            foreach (GeometryTriangle tri in triangles)
            {
                if (Side(tri.A, axis, plane, ref pos, ref neg)) return true;
                if (Side(tri.B, axis, plane, ref pos, ref neg)) return true;
                if (Side(tri.C, axis, plane, ref pos, ref neg)) return true;
            }
            return pos && neg;
        }

        private static bool Side(GeometryPoint3 p, int axis, double plane,
            ref bool pos, ref bool neg)
        {
            // Vertices within OnPlane of the plane set neither flag.
            double d = Coord(p, axis) - plane;
            if (d > OnPlane) pos = true;
            else if (d < -OnPlane) neg = true;
            // Returns true only once both sides have been seen, which lets SolidStraddles stop
            // early.
            return pos && neg;
        }

        /// <summary>
        /// Lowest and highest coordinate along the axis over all vertices of all triangles.
        /// </summary>
        private static bool AxisRange(IList<GeometryTriangle> triangles, int axis,
            out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;
            if (triangles == null) return false;
            foreach (GeometryTriangle tri in triangles)
            {
                double a = Coord(tri.A, axis);
                double b = Coord(tri.B, axis);
                double c = Coord(tri.C, axis);
                if (a < min) min = a;
                if (a > max) max = a;
                if (b < min) min = b;
                if (b > max) max = b;
                if (c < min) min = c;
                if (c > max) max = c;
            }
            return min <= max;
        }

        /// <summary>
        /// Each triangle is classified by the signed distances of its three vertices: all on the
        /// plane makes a skin, vertices on both sides make a crossing chord, exactly two on the
        /// plane make an edge chord, and any other case adds nothing.
        /// </summary>
        private static List<Seg2> CollectHits(IList<GeometryTriangle> triangles,
            int axis, double plane, out List<UvTri> skins)
        {
            var segs = new List<Seg2>();
            skins = new List<UvTri>();
            if (triangles == null) return segs;
            // Holds snapped-endpoint edge ids, so a chord produced by two neighbouring triangles,
            // such as an in-plane edge they share, is added only once.
            var seenEdge = new HashSet<long>();

            foreach (GeometryTriangle tri in triangles)
            {
                var p = new[] { tri.A, tri.B, tri.C };
                var d = new double[3];
                var sg = new int[3];
                int pos = 0, neg = 0, onp = 0;
                for (int i = 0; i < 3; i++)
                {
                    d[i] = Coord(p[i], axis) - plane;
                    // Setting d to exactly 0 keeps on-plane vertices out of the edge-crossing math
                    // in TryAddStraddle, which handles them as vertex hits instead.
                    if (Math.Abs(d[i]) <= OnPlane) { d[i] = 0; sg[i] = 0; onp++; }
                    else if (d[i] > 0) { sg[i] = 1; pos++; }
                    else { sg[i] = -1; neg++; }
                }

                // A triangle lying wholly in the plane gives no chord; its UV copy is kept as a
                // skin.
                if (onp == 3)
                {
                    /// Triangles lying in the plane are collected as skins.
                    ToUV(p[0], axis, out float u0, out float v0);
                    ToUV(p[1], axis, out float u1, out float v1);
                    ToUV(p[2], axis, out float u2, out float v2);
                    var st = new UvTri
                    {
                        A = new GeometryPoint2(u0, v0),
                        B = new GeometryPoint2(u1, v1),
                        C = new GeometryPoint2(u2, v2)
                    };
                    /// Drop degenerates up front so a sub-MinArea sliver does not
                    /// become a skin.
                    if (Math.Abs(SignedArea(new[] { st.A, st.B, st.C })) >= MinArea)
                        skins.Add(st);
                    // Skins never add chords, so their outline reaches the loops only through
                    // other triangles.
                    continue;
                }

                // Both signs present covers two vertices on one side with one on the other, and
                // one vertex on each side with the third on the plane.
                if (pos > 0 && neg > 0)
                {
                    // Only crossing triangles and those with exactly two on-plane vertices add
                    // chords; a triangle touching the plane at one vertex adds none.
                    TryAddStraddle(segs, seenEdge, p, d, sg, axis);
                }
                else if (onp == 2)
                {
                    /// A triangle with exactly two vertices on the plane
                    /// contributes that edge as a chord.
                    TryAddOnPlaneEdge(segs, seenEdge, p, sg, axis);
                }
            }
            return segs;
        }

        /// <summary>
        /// Gathers every point where the triangle meets the plane: first its on-plane vertices,
        /// then a crossing point on each edge whose ends have opposite signs. TryAddLongest then
        /// keeps the two farthest-apart points as the chord.
        /// </summary>
        private static void TryAddStraddle(List<Seg2> segs, HashSet<long> seen,
            GeometryPoint3[] p, double[] d, int[] s, int axis)
        {
            var hu = new List<float>(4);
            var hv = new List<float>(4);
            for (int i = 0; i < 3; i++)
            {
                if (s[i] != 0) continue;
                ToUV(p[i], axis, out float u, out float v);
                AddHit(hu, hv, u, v);
            }
            for (int i = 0; i < 3; i++)
            {
                int j = (i + 1) % 3;
                // Edges with an on-plane end are skipped because that vertex was already added as
                // a hit, and edges with both ends on one side never cross.
                if (s[i] == 0 || s[j] == 0 || s[i] == s[j]) continue;
                double den = d[j] - d[i];
                // Linear interpolation to the zero of d along the edge: d[i]=-1 and d[j]=3 give
                // t=1/4. Clamping keeps the point on the edge.
                double t = Math.Abs(den) < 1e-18 ? 0.0 : (-d[i]) / den;
                if (t < 0) t = 0; if (t > 1) t = 1;
                var ip = new GeometryPoint3(
                    p[i].X + (p[j].X - p[i].X) * t,
                    p[i].Y + (p[j].Y - p[i].Y) * t,
                    p[i].Z + (p[j].Z - p[i].Z) * t);
                // The crossing point is built in 3D and then projected, so the same UV mapping is
                // used for vertices and crossings.
                ToUV(ip, axis, out float u, out float v);
                AddHit(hu, hv, u, v);
            }
            TryAddLongest(segs, seen, hu, hv);
        }

        /// <summary>
        /// Coplanar planar member edge (two collinear on-plane vertices).
        /// </summary>
        private static void TryAddOnPlaneEdge(List<Seg2> segs, HashSet<long> seen,
            GeometryPoint3[] p, int[] s, int axis)
        {
            // Gets the two on-plane vertices; if they lie within 0.001 of each other AddHit keeps
            // only one, and TryAddLongest then adds nothing.
            var hu = new List<float>(2);
            var hv = new List<float>(2);
            for (int i = 0; i < 3; i++)
            {
                if (s[i] != 0) continue;
                ToUV(p[i], axis, out float u, out float v);
                AddHit(hu, hv, u, v);
            }
            TryAddLongest(segs, seen, hu, hv);
        }

        /// <summary>
        /// Keeps the farthest-apart pair of hits as the chord, then rejects it if it is too short,
        /// if both ends snap to the same grid cell, or if the same snapped edge was added before.
        /// </summary>
        private static void TryAddLongest(List<Seg2> segs, HashSet<long> seen,
            List<float> hu, List<float> hv)
        {
            if (hu.Count < 2) return;
            int ia = 0, ib = 1;
            float best = -1f;
            for (int i = 0; i < hu.Count; i++)
            {
                for (int j = i + 1; j < hu.Count; j++)
                {
                    float du = hu[j] - hu[i], dv = hv[j] - hv[i];
                    float d2 = du * du + dv * dv;
                    if (d2 > best) { best = d2; ia = i; ib = j; }
                }
            }
            // best is a squared length, so a chord 0.0015 long (2.25e-6) falls below 4e-6 and is
            // dropped.
            if (best < MinArea * 4) return;
            long a = Key(hu[ia], hv[ia]);
            long b = Key(hu[ib], hv[ib]);
            if (a == b) return;
            // HashSet.Add returns false for an edge already seen, so each snapped edge is added
            // once.
            if (!seen.Add(EdgeId(a, b))) return;
            segs.Add(new Seg2 { U0 = hu[ia], V0 = hv[ia], U1 = hu[ib], V1 = hv[ib] });
        }

        /// <summary>
        /// Subtract coplanar planar-face triangles from loops.
        /// </summary>
        private static List<List<GeometryPoint2>> SubtractCoplanarSkins(
            List<List<GeometryPoint2>> loops, List<UvTri> skins)
        {
            // No loops gives a new empty list; loops with no skins are returned as the same list
            // object.
            if (loops == null || loops.Count == 0)
                return new List<List<GeometryPoint2>>();
            if (skins == null || skins.Count == 0) return loops;

            var skinPolys = new List<IList<GeometryPoint2>>(skins.Count);
            for (int i = 0; i < skins.Count; i++)
            {
                UvTri st = skins[i];
                var g = new List<GeometryPoint2> { st.A, st.B, st.C };
                if (Math.Abs(SignedArea(g)) < MinArea) continue;
                // Skin triangles are wound counterclockwise, with positive signed area, before
                // being passed to Difference.
                if (SignedArea(g) < 0) g.Reverse();
                skinPolys.Add(g);
            }
            if (skinPolys.Count == 0) return loops;

            var result = new List<List<GeometryPoint2>>();
            foreach (List<GeometryPoint2> loop in loops)
            {
                if (loop == null || loop.Count < 3) continue;
                var A = new List<GeometryPoint2>(loop);
                // The loop is copied before reversal, so the caller's loop keeps its own winding.
                if (SignedArea(A) < 0) A.Reverse();
                // All skins are subtracted from one loop in a single call, and every resulting
                // piece above MinArea is kept.
                List<List<GeometryPoint2>> pieces = PolygonBoolean.Difference(A, skinPolys);
                foreach (List<GeometryPoint2> g in pieces)
                {
                    if (g == null || g.Count < 3) continue;
                    if (Math.Abs(SignedArea(g)) < MinArea) continue;
                    result.Add(g);
                }
            }
            return result;
        }

        internal static double NetArea(IList<List<GeometryPoint2>> loops)
        {
            double sum = 0;
            if (loops == null) return 0;
            // Null or short loops add 0, because SignedArea returns 0 for them.
            foreach (List<GeometryPoint2> g in loops) sum += SignedArea(g);
            return sum;
        }

        /// Merges outers whose interiors touch. Nested holes stay apart.
        internal static List<List<GeometryPoint2>> UnionTouchingOuters(
            List<List<GeometryPoint2>> loops)
        {
            if (loops == null || loops.Count == 0)
                return new List<List<GeometryPoint2>>();
            // A single loop comes back in a new list without reorientation or hole processing.
            if (loops.Count == 1)
                return new List<List<GeometryPoint2>>(loops);

            /// Nesting by area: sort indices descending, nearest larger container per loop.
            int[] order = new int[loops.Count];
            double[] area = new double[loops.Count];
            for (int i = 0; i < loops.Count; i++)
            {
                order[i] = i;
                area[i] = Math.Abs(SignedArea(loops[i]));
            }
            // Sorting by area, largest first, puts every possible container before what it holds;
            // scanning backwards from a loop finds the smallest larger loop containing its probe
            // point.
            Array.Sort(order, (a, b) => area[b].CompareTo(area[a]));
            var parent = new int[loops.Count];
            var depth = new int[loops.Count];
            for (int i = 0; i < parent.Length; i++) parent[i] = -1;
            for (int ai = 0; ai < order.Length; ai++)
            {
                int child = order[ai];
                if (loops[child] == null || loops[child].Count < 3) continue;
                // Only the first vertex is tested, so a loop counts as inside a container when
                // that one point is.
                GeometryPoint2 probe = loops[child][0];
                for (int bi = ai - 1; bi >= 0; bi--)
                {
                    int cand = order[bi];
                    // The nearest container decides the role: inside an outer the loop is a
                    // hole, inside a hole it counts as an outer again.
                    if (!PointIn(probe, loops[cand])) continue;
                    depth[child] = depth[cand] + 1;
                    if (depth[cand] % 2 == 0) parent[child] = cand;
                    break;
                }
            }

            /// Top-level outers are parentless; loops lying inside a hole are handled on their own.
            var outers = new List<IList<GeometryPoint2>>();
            var nested = new List<List<GeometryPoint2>>();
            for (int i = 0; i < loops.Count; i++)
            {
                // Loops at depth 2 or more are set aside and processed by the recursive call at
                // the end.
                if (depth[i] >= 2) nested.Add(loops[i]);
                // Only depth-0 loops with no container take part in the union.
                if (parent[i] != -1 || depth[i] != 0) continue;
                if (loops[i] == null || loops[i].Count < 3) continue;
                // Outers are turned counterclockwise in place, so the loop objects in the caller's
                // list are reoriented too.
                if (SignedArea(loops[i]) < 0) loops[i].Reverse();
                outers.Add(loops[i]);
            }
            if (outers.Count == 0) return new List<List<GeometryPoint2>>();

            // Touching or overlapping outers may merge into fewer polygons here.
            List<List<GeometryPoint2>> merged = PolygonBoolean.Union(outers);

            /// Subtract the holes lying inside each merged outer.
            var result = new List<List<GeometryPoint2>>();
            foreach (List<GeometryPoint2> outerGroup in merged)
            {
                if (outerGroup == null || outerGroup.Count < 3) continue;
                var subtract = new List<IList<GeometryPoint2>>();
                for (int i = 0; i < loops.Count; i++)
                {
                    // Only depth-1 loops, the holes of top-level outers, are subtracted; each goes
                    // to the merged outer that contains its first vertex.
                    if (depth[i] != 1) continue;
                    if (loops[i] == null || loops[i].Count < 3) continue;
                    if (PointIn(loops[i][0], outerGroup)) subtract.Add(loops[i]);
                }
                List<List<GeometryPoint2>> pieces = subtract.Count == 0
                    ? new List<List<GeometryPoint2>> { outerGroup }
                    : PolygonBoolean.Difference(outerGroup, subtract);
                foreach (List<GeometryPoint2> g in pieces)
                {
                    if (g == null || g.Count < 3) continue;
                    if (Math.Abs(SignedArea(g)) < MinArea) continue;
                    result.Add(g);
                }
            }
            // Nested loops are renested among themselves, so an island at depth 2 becomes a
            // top-level outer there and a depth-3 loop becomes its hole.
            if (nested.Count > 0) result.AddRange(UnionTouchingOuters(nested));
            return result;
        }

        /// <summary>
        /// A hit closer than 0.001 to one already stored is ignored, so a crossing at a shared
        /// vertex is not counted twice.
        /// </summary>
        private static void AddHit(List<float> hu, List<float> hv, float u, float v)
        {
            for (int i = 0; i < hu.Count; i++)
            {
                float du = hu[i] - u, dv = hv[i] - v;
                if (du * du + dv * dv < MinArea) return;
            }
            hu.Add(u); hv.Add(v);
        }

        private static double Coord(GeometryPoint3 p, int axis)
        {
            // Axis 0 reads X and axis 1 reads Y; any other value reads Z.
            return axis == 0 ? p.X : (axis == 1 ? p.Y : p.Z);
        }

        private static void ToUV(GeometryPoint3 p, int axis, out float u, out float v)
        {
            // The cut axis is dropped: axis 0 maps to (Y,Z), axis 1 to (X,Z) and any other axis to
            // (X,Y), each narrowed to float.
            if (axis == 0) { u = (float)p.Y; v = (float)p.Z; }
            else if (axis == 1) { u = (float)p.X; v = (float)p.Z; }
            else { u = (float)p.X; v = (float)p.Y; }
        }

        private static long Key(float u, float v)
        {
            int qu = (int)Math.Round(u / Snap);
            int qv = (int)Math.Round(v / Snap);
            // The U cell fills the high 32 bits and the V cell the low 32; casting V to uint keeps
            // a negative cell such as -2 from setting the high bits. For example u=0.0101 and
            // v=-0.004 give cells 5 and -2.
            return ((long)qu << 32) ^ (uint)qv;
        }

        private static List<List<GeometryPoint2>> BuildClosedLoops(List<Seg2> segs)
        {
            var result = new List<List<GeometryPoint2>>();
            if (segs == null || segs.Count == 0) return result;

            // pos holds one averaged UV point per grid node, and adj holds undirected neighbours
            // without duplicates.
            var pos = new Dictionary<long, GeometryPoint2>();
            var adj = new Dictionary<long, List<long>>();
            foreach (Seg2 s in segs)
            {
                long a = Key(s.U0, s.V0);
                long b = Key(s.U1, s.V1);
                // A chord whose ends snap to the same cell would be a self-loop, so it is skipped.
                if (a == b) continue;
                Accumulate(pos, a, s.U0, s.V0);
                Accumulate(pos, b, s.U1, s.V1);
                AddAdj(adj, a, b);
                AddAdj(adj, b, a);
            }

            // Bridging runs before the walk so nearly-touching open ends can close into loops.
            BridgeDegree1Ends(adj, pos);

            // Stores undirected edge ids, so each edge is walked at most once, in either
            // direction.
            var used = new HashSet<long>();
            foreach (var kv in adj)
            {
                long key = kv.Key;
                List<long> outs = kv.Value;
                if (outs == null) continue;
                for (int oi = 0; oi < outs.Count; oi++)
                {
                    long start = key;
                    long next = outs[oi];
                    long edgeKey = EdgeId(start, next);
                    if (used.Contains(edgeKey)) continue;

                    var path = new List<long>();
                    long prev = start;
                    long cur = next;
                    used.Add(edgeKey);
                    path.Add(start);

                    bool closed = false;
                    // A walk is cut off after 8000 steps and is then left unclosed.
                    for (int step = 0; step++ < 8000;)
                    {
                        path.Add(cur);
                        // The loop closes only when the walk comes back to its starting node, not
                        // on reaching any other node it passed through.
                        if (cur == start) { closed = true; break; }
                        List<long> nbrs;
                        if (!adj.TryGetValue(cur, out nbrs) || nbrs.Count == 0) break;
                        long chosen;
                        // The walk ends when no unused edge leaves the node other than the one
                        // just arrived on.
                        if (!TryLeftTurn(prev, cur, nbrs, pos, used, out chosen)) break;
                        used.Add(EdgeId(cur, chosen));
                        prev = cur;
                        cur = chosen;
                    }

                    // path holds the start node twice, so fewer than 4 entries means fewer than
                    // three distinct nodes.
                    if (!closed || path.Count < 4) continue;

                    var loop = new List<GeometryPoint2>(path.Count - 1);
                    // The last path entry repeats the start, so it is left out of the loop.
                    for (int i = 0; i < path.Count - 1; i++)
                    {
                        GeometryPoint2 gp;
                        if (!pos.TryGetValue(path[i], out gp)) continue;
                        loop.Add(gp);
                    }
                    if (loop.Count < 3) continue;
                    if (Math.Abs(SignedArea(loop)) < MinArea) continue;
                    result.Add(loop);
                }
            }
            return result;
        }

        /// Joins each degree-1 terminal to its nearest unmatched degree-1 peer
        /// within a small tolerance, so that small gaps in the chord graph do
        /// not keep a loop from closing.
        private static void BridgeDegree1Ends(Dictionary<long, List<long>> adj,
            Dictionary<long, GeometryPoint2> pos)
        {
            // Pairs are chosen greedily in the order ends are listed; each end is joined at most
            // once, and only to a later end strictly closer than 0.004.
            var ends = new List<long>();
            foreach (var kv in adj)
            {
                if (kv.Value != null && kv.Value.Count == 1) ends.Add(kv.Key);
            }
            if (ends.Count < 2) return;

            float tol = 2f * Snap;
            float tol2 = tol * tol;
            var used = new bool[ends.Count];
            for (int i = 0; i < ends.Count; i++)
            {
                if (used[i]) continue;
                GeometryPoint2 pi;
                if (!pos.TryGetValue(ends[i], out pi)) continue;

                int best = -1;
                float bd = tol2;
                for (int j = i + 1; j < ends.Count; j++)
                {
                    if (used[j]) continue;
                    GeometryPoint2 pj;
                    if (!pos.TryGetValue(ends[j], out pj)) continue;
                    float du = (float)(pi.X - pj.X), dv = (float)(pi.Y - pj.Y);
                    float d2 = du * du + dv * dv;
                    if (d2 >= bd) continue;
                    bd = d2; best = j;
                }
                if (best < 0) continue;

                used[i] = used[best] = true;
                long a = ends[i], b = ends[best];
                if (a == b) continue;
                AddAdj(adj, a, b); AddAdj(adj, b, a);
            }
        }

        /// <summary>
        /// Keeps the midpoint of the stored point and the new one: stored (0,0) and new (0.001,0)
        /// give (0.0005,0), so later points weigh more than earlier ones.
        /// </summary>
        private static void Accumulate(Dictionary<long, GeometryPoint2> pos,
            long key, float u, float v)
        {
            GeometryPoint2 gp;
            if (pos.TryGetValue(key, out gp))
                pos[key] = new GeometryPoint2(0.5 * (gp.X + u), 0.5 * (gp.Y + v));
            else
                pos[key] = new GeometryPoint2(u, v);
        }

        private static void AddAdj(Dictionary<long, List<long>> adj, long a, long b)
        {
            List<long> list;
            if (!adj.TryGetValue(a, out list))
            {
                list = new List<long>(2);
                adj[a] = list;
            }
            // Duplicate neighbours are skipped, so two chords between the same nodes make one
            // edge.
            if (!list.Contains(b)) list.Add(b);
        }

        private static long EdgeId(long a, long b)
        {
            // The id does not depend on direction: (5,2) and (2,5) both give 2*31+5=67.
            long lo = a < b ? a : b;
            long hi = a < b ? b : a;
            return lo * 31L + hi;
        }

        /// <summary>
        /// Sharpest left turn (CCW interior in UV) among the unused edges
        /// leaving the current node.
        /// </summary>
        private static bool TryLeftTurn(long prev, long cur, List<long> nbrs,
            Dictionary<long, GeometryPoint2> pos, HashSet<long> used, out long chosen)
        {
            chosen = 0;
            GeometryPoint2 p0, p1;
            if (!pos.TryGetValue(prev, out p0) || !pos.TryGetValue(cur, out p1))
                return false;
            // The angle is measured from the back vector, which points at prev, to each candidate
            // edge.
            double inX = p1.X - p0.X, inY = p1.Y - p0.Y;
            double backX = -inX, backY = -inY;
            double bestTurn = double.MaxValue;
            bool found = false;
            for (int i = 0; i < nbrs.Count; i++)
            {
                long n = nbrs[i];
                // Going straight back to prev is never allowed.
                if (n == prev) continue;
                if (used.Contains(EdgeId(cur, n))) continue;
                GeometryPoint2 p2;
                if (!pos.TryGetValue(n, out p2)) continue;
                double outX = p2.X - p1.X, outY = p2.Y - p1.Y;
                double len2 = outX * outX + outY * outY;
                if (len2 < 1e-16) continue;
                double turn = SignedAngle(backX, backY, outX, outY);
                // Atan2 yields values in (-π, π]; non-positive ones are moved up by 2π, so the
                // range becomes (0, 2π] and an edge lying along the back direction ranks last.
                if (turn <= 1e-12) turn += 2 * Math.PI;
                // The smallest counterclockwise angle from the back vector wins. Heading +U with
                // edges to +V, +U and -V, the -V edge gets π/2, straight ahead gets π and +V gets
                // 3π/2, so -V is chosen.
                if (turn < bestTurn) { bestTurn = turn; chosen = n; found = true; }
            }
            return found;
        }

        private static double SignedAngle(double ax, double ay, double bx, double by)
        {
            // cross and dot are |a||b| times the sine and cosine of the angle, so Atan2 gives the
            // angle from a to b, positive when counterclockwise.
            double cross = ax * by - ay * bx;
            double dot = ax * bx + ay * by;
            return Math.Atan2(cross, dot);
        }

        /// Test/debug alias.
        internal static List<List<GeometryPoint2>> ClipToRect(
            List<List<GeometryPoint2>> loops,
            double umin, double umax, double vmin, double vmax)
        {
            return ClipLoopsToRect(loops, umin, umax, vmin, vmax);
        }


        private static List<List<GeometryPoint2>> ClipLoopsToRect(
            List<List<GeometryPoint2>> loops,
            double umin, double umax, double vmin, double vmax)
        {
            var result = new List<List<GeometryPoint2>>();
            if (loops == null || loops.Count == 0) return result;

            // The slack of 1e-6 lets points lying on the rectangle's edges count as inside.
            bool contained = true;
            for (int i = 0; i < loops.Count && contained; i++)
            {
                List<GeometryPoint2> g = loops[i];
                for (int j = 0; j < g.Count; j++)
                {
                    GeometryPoint2 p = g[j];
                    if (p.X < umin - 1e-6 || p.X > umax + 1e-6 ||
                        p.Y < vmin - 1e-6 || p.Y > vmax + 1e-6)
                    {
                        contained = false;
                        break;
                    }
                }
            }
            if (contained)
                return UnionTouchingOuters(
                    new List<List<GeometryPoint2>>(loops));

            // Rectangle corners are listed counterclockwise.
            var rect = new List<GeometryPoint2>(4)
            {
                new GeometryPoint2(umin, vmin),
                new GeometryPoint2(umax, vmin),
                new GeometryPoint2(umax, vmax),
                new GeometryPoint2(umin, vmax),
            };
            int[] order = new int[loops.Count];
            double[] area = new double[loops.Count];
            for (int i = 0; i < loops.Count; i++)
            {
                order[i] = i;
                area[i] = Math.Abs(SignedArea(loops[i]));
            }
            // Same nesting rule as in UnionTouchingOuters: largest first, with the nearest
            // containing loop taken as the container.
            Array.Sort(order, (a, b) => area[b].CompareTo(area[a]));
            var parent = new int[loops.Count];
            var depth = new int[loops.Count];
            for (int i = 0; i < parent.Length; i++) parent[i] = -1;
            for (int ai = 0; ai < order.Length; ai++)
            {
                int child = order[ai];
                // The first vertex stands for the whole loop in the containment test. A loop
                // inside a hole is an outer again.
                GeometryPoint2 probe = loops[child][0];
                for (int bi = ai - 1; bi >= 0; bi--)
                {
                    int cand = order[bi];
                    if (!PointIn(probe, loops[cand])) continue;
                    depth[child] = depth[cand] + 1;
                    if (depth[cand] % 2 == 0) parent[child] = cand;
                    break;
                }
            }

            for (int g = 0; g < loops.Count; g++)
            {
                // Loops without a parent are depth-0 outers and islands at even depth; every other
                // loop is a hole of its direct container.
                if (parent[g] != -1) continue;
                var subtract = new List<IList<GeometryPoint2>>();
                for (int h = 0; h < loops.Count; h++)
                    if (parent[h] == g) subtract.Add(loops[h]);
                List<List<GeometryPoint2>> membrane = subtract.Count == 0
                    ? new List<List<GeometryPoint2>> { new List<GeometryPoint2>(loops[g]) }
                    : PolygonBoolean.Difference(loops[g], subtract);
                foreach (List<GeometryPoint2> m in membrane)
                {
                    if (m == null || m.Count < 3) continue;
                    // Each piece is turned counterclockwise before it is intersected with the
                    // rectangle.
                    if (SignedArea(m) < 0) m.Reverse();
                    List<List<GeometryPoint2>> clipped = PolygonBoolean.Intersection(m, rect);
                    foreach (List<GeometryPoint2> cp in clipped)
                    {
                        if (cp == null || cp.Count < 3) continue;
                        if (Math.Abs(SignedArea(cp)) < MinArea) continue;
                        result.Add(cp);
                    }
                }
            }
            return result;
        }

        private static bool PointIn(GeometryPoint2 p, List<GeometryPoint2> loop)
        {
            // Counts how many loop edges cross a ray from p toward +U; an odd count means inside.
            if (loop == null || loop.Count < 3) return false;
            bool inside = false;
            int n = loop.Count;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                GeometryPoint2 a = loop[i];
                GeometryPoint2 b = loop[j];
                // The edge must cross p's V level, and the crossing must lie to the right of p.
                if ((a.Y > p.Y) != (b.Y > p.Y) &&
                    p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y + 1e-30) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        /// Drop duplicate and collinear samples that the walk can leave on an
        /// outline. Conservative: only removes points whose neighbor angle is
        /// effectively zero (keeps a real rectangle corner).
        private static List<GeometryPoint2> SimplifyCollinear(
            List<GeometryPoint2> loop)
        {
            // Loops with fewer than three points are returned as they are.
            if (loop == null || loop.Count < 3) return loop;
            var outPts = new List<GeometryPoint2>(loop.Count);
            for (int i = 0; i < loop.Count; i++)
            {
                GeometryPoint2 p = loop[i];
                if (outPts.Count > 0)
                {
                    GeometryPoint2 last = outPts[outPts.Count - 1];
                    // Consecutive points within 1e-3 on both U and V collapse to the first of
                    // them.
                    if (Math.Abs(p.X - last.X) < 1e-3 && Math.Abs(p.Y - last.Y) < 1e-3)
                        continue;
                }
                outPts.Add(p);
            }
            if (outPts.Count >= 2)
            {
                GeometryPoint2 first = outPts[0];
                GeometryPoint2 lastP = outPts[outPts.Count - 1];
                // A last point repeating the first is removed so the loop is not closed twice.
                if (Math.Abs(first.X - lastP.X) < 1e-3 &&
                    Math.Abs(first.Y - lastP.Y) < 1e-3)
                    outPts.RemoveAt(outPts.Count - 1);
            }
            if (outPts.Count < 3) return outPts;

            bool changed = true;
            int guard = 0;
            // Each pass removes one point and rescans from the start; it stops at three points,
            // after a pass with no change, or after 400 passes.
            while (changed && outPts.Count > 3 && guard++ < 400)
            {
                changed = false;
                for (int i = 0; i < outPts.Count; i++)
                {
                    int n = outPts.Count;
                    GeometryPoint2 prev = outPts[(i + n - 1) % n];
                    GeometryPoint2 cur = outPts[i];
                    GeometryPoint2 next = outPts[(i + 1) % n];
                    // Cross product of prev→cur and prev→next, compared with a tolerance scaled by
                    // the segment lengths. (0,0),(1,0),(2,0) gives 0 and cur is removed;
                    // (0,0),(1,0),(1,1) gives 1 against a tolerance of about 2e-8, so the corner
                    // stays. A back-tracking spike, such as (0,0),(1,0),(0.5,0), also gives 0 and
                    // is removed.
                    double cross = (cur.X - prev.X) * (next.Y - prev.Y) -
                                   (cur.Y - prev.Y) * (next.X - prev.X);
                    double m = Math.Abs(cur.X - prev.X) + Math.Abs(cur.Y - prev.Y) +
                               Math.Abs(next.X - cur.X) + Math.Abs(next.Y - cur.Y);
                    if (Math.Abs(cross) > 1e-8 * (m + 1e-12)) continue;
                    outPts.RemoveAt(i);
                    changed = true;
                    break;
                }
            }
            return outPts;
        }

        internal static double SignedArea(IList<GeometryPoint2> loop)
        {
            // Shoelace formula: positive for counterclockwise winding. The unit square
            // (0,0),(1,0),(1,1),(0,1) gives +1; the same points in reverse order give -1.
            if (loop == null || loop.Count < 3) return 0;
            double a = 0;
            for (int i = 0; i < loop.Count; i++)
            {
                GeometryPoint2 p = loop[i];
                GeometryPoint2 q = loop[(i + 1) % loop.Count];
                a += (p.X * q.Y - q.X * p.Y);
            }
            return 0.5 * a;
        }

        /// <summary>
        /// A skin triangle already projected into the plane's UV coordinates.
        /// </summary>
        private struct UvTri
        {
            internal GeometryPoint2 A, B, C;
        }
    }
}
