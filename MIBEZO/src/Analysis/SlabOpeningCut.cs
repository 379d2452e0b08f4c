using System;
using System.Collections.Generic;
using MIBEZO.GeometryCore;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// Cuts ring openings out of a quadrilateral solid's outline and turns the
    /// result into simple contours, joining each hole to its containing outer
    /// ring through a zero-width bridge.
    /// </summary>
    internal static class SlabOpeningCut
    {
        public static void Bilinear(
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            double x3, double y3, double z3,
            double x4, double y4, double z4,
            double u, double v,
            out double x, out double y, out double z)
        {
            double u0 = 1.0 - u;
            double v0 = 1.0 - v;
            // Corner 1 lies at (0,0), 2 at (1,0), 3 at (1,1) and 4 at (0,1). At u = v = 0.5 the
            // result is the average of the four corners.
            x = u0 * v0 * x1 + u * v0 * x2 + u * v * x3 + u0 * v * x4;
            y = u0 * v0 * y1 + u * v0 * y2 + u * v * y3 + u0 * v * y4;
            z = u0 * v0 * z1 + u * v0 * z2 + u * v * z3 + u0 * v * z4;
        }

        /// <summary>
        /// Inverse of <see cref="Bilinear"/>: the (u,v) of a point against the
        /// bilinear patch through four corners. The point is projected onto
        /// the quad's plane, flattened by dropping the dominant normal axis and
        /// solved in 2D; the result is accepted only when the patch point at
        /// (u,v) lies close to the projected point.
        /// </summary>
        public static bool TryInverseBilinear(
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            double x3, double y3, double z3,
            double x4, double y4, double z4,
            double x, double y, double z,
            out double u, out double v, out double dist)
        {
            u = v = 0.0;
            dist = double.MaxValue;

            // Plane fit (normal = cross(e1, e3)); drop the dominant axis.
            double ax = x2 - x1, ay = y2 - y1, az = z2 - z1;
            double bx = x4 - x1, by = y4 - y1, bz = z4 - z1;
            // The normal comes from cross(p2 - p1, p4 - p1). A non-planar quad leaves p3 off this
            // plane, and the final check catches any mismatch.
            double nxi = ay * bz - az * by;
            double nyi = az * bx - ax * bz;
            double nzi = ax * by - ay * bx;
            double nl = Math.Sqrt(nxi * nxi + nyi * nyi + nzi * nzi);
            if (nl < 1e-12)
            {
                // p1, p2, p4 collinear: span the plane with p3 instead.
                bx = x3 - x1; by = y3 - y1; bz = z3 - z1;
                nxi = ay * bz - az * by;
                nyi = az * bx - ax * bz;
                nzi = ax * by - ay * bx;
                nl = Math.Sqrt(nxi * nxi + nyi * nyi + nzi * nzi);
                if (nl < 1e-12) return false;
            }
            nxi /= nl; nyi /= nl; nzi /= nl;

            double px = x - x1, py = y - y1, pz = z - z1;
            double d0 = px * nxi + py * nyi + pz * nzi;
            dist = Math.Abs(d0);
            // The point is projected onto the plane before flattening so that its off-plane
            // distance does not leak into the 2D solve.
            double dx = x - d0 * nxi;
            double dy = y - d0 * nyi;
            double dz = z - d0 * nzi;

            // Dropping the axis with the largest normal component gives the least distorted 2D
            // view. A wall with normal along y keeps x and z.
            int drop = 2;
            double axv = Math.Abs(nxi), ayv = Math.Abs(nyi), azv = Math.Abs(nzi);
            if (axv >= ayv && axv >= azv) drop = 0;
            else if (ayv >= axv && ayv >= azv) drop = 1;
            double fx1, fy1;
            double fx2, fy2;
            double fx3, fy3;
            double fx4, fy4;
            double fpx, fpy;
            Flat(x1, y1, z1, drop, out fx1, out fy1);
            Flat(x2, y2, z2, drop, out fx2, out fy2);
            Flat(x3, y3, z3, drop, out fx3, out fy3);
            Flat(x4, y4, z4, drop, out fx4, out fy4);
            Flat(dx, dy, dz, drop, out fpx, out fpy);

            // Bilinear in flat coords: P(u,v) - p1 = u*e1 + v*e3 + u*v*c,
            // with e1 = p2 - p1, e3 = p4 - p1, c = p1 - p2 + p3 - p4.
            double e1x = fx2 - fx1, e1y = fy2 - fy1;
            double e3x = fx4 - fx1, e3y = fy4 - fy1;
            // c is zero for a parallelogram, in which case the equation is linear.
            double cx = fx1 - fx2 + fx3 - fx4, cy = fy1 - fy2 + fy3 - fy4;
            double tx = fpx - fx1, ty = fpy - fy1;

            if (!TrySolveUv(e1x, e1y, e3x, e3y, cx, cy, tx, ty, out u, out v))
                return false;

            double rx, ry, rz;
            Bilinear(x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, u, v,
                out rx, out ry, out rz);
            double ex = rx - dx, ey = ry - dy, ez = rz - dz;
            // The solution is accepted only when the patch point lies within 1e-3 of the projected
            // point (squared distance below 1e-6), which rejects bad roots and warped quads.
            return ex * ex + ey * ey + ez * ez < 1e-6;
        }

        /// <summary>
        /// Solves u*a + v*b + u*v*c = d in 2D. The roots in v come from a
        /// quadratic; for each, u follows from the larger component. Prefers
        /// the smaller residual, and on a tie the root inside the quad.
        /// </summary>
        static bool TrySolveUv(double ax, double ay, double bx, double by,
            double cx, double cy, double dx, double dy,
            out double u, out double v)
        {
            u = v = 0.0;
            // Taking the 2D cross product of the equation with (a + v*c) removes u, which leaves
            // qa*v^2 + qb*v + qc = 0.
            double qa = -(cx * by - cy * bx);
            double qb = -(ax * by - ay * bx) + (cx * dy - cy * dx);
            double qc = ax * dy - ay * dx;

            var roots = new List<double>(2);
            // A vanishing qa leaves a linear equation. When qb also vanishes there is no single v
            // to pick.
            if (Math.Abs(qa) < 1e-14)
            {
                if (Math.Abs(qb) < 1e-14) return false;
                roots.Add(-qc / qb);
            }
            else
            {
                double disc = qb * qb - 4.0 * qa * qc;
                // A slightly negative discriminant from rounding is clamped to a double root.
                // Anything below -1e-8 means there is no real solution.
                if (disc < -1e-8) return false;
                if (disc < 0.0) disc = 0.0;
                double sd = Math.Sqrt(disc);
                roots.Add((-qb + sd) / (2.0 * qa));
                if (sd > 1e-12) roots.Add((-qb - sd) / (2.0 * qa));
            }

            bool any = false;
            double best = double.MaxValue;
            bool insideBest = false;
            for (int i = 0; i < roots.Count; i++)
            {
                double rv = roots[i];
                double ma = ax + rv * cx;
                double mb = ay + rv * cy;
                double rx = dx - rv * bx;
                double ry = dy - rv * by;
                double ru;
                // u is divided by the larger component of (a + v*c) to avoid dividing by a
                // near-zero value.
                if (Math.Abs(ma) >= Math.Abs(mb))
                {
                    if (Math.Abs(ma) < 1e-14) continue;
                    ru = rx / ma;
                }
                else
                {
                    if (Math.Abs(mb) < 1e-14) continue;
                    ru = ry / mb;
                }

                double fx = ru * ax + rv * bx + ru * rv * cx;
                double fy = ru * ay + rv * by + ru * rv * cy;
                double err = (fx - dx) * (fx - dx) + (fy - dy) * (fy - dy);
                // Being inside the quad allows a 0.25 margin, so points slightly beyond an edge
                // still count as inside.
                bool inside = ru >= -0.25 && ru <= 1.25
                    && rv >= -0.25 && rv <= 1.25;
                if (!any || err < best - 1e-15
                         || (Math.Abs(err - best) <= 1e-15 && inside && !insideBest))
                {
                    any = true;
                    best = err;
                    insideBest = inside;
                    u = ru;
                    v = rv;
                }
            }
            // Even the best root is rejected when its 2D residual is not below 1e-8.
            return any && best < 1e-8;
        }

        /// Drop the axis with the largest normal component (0=x,1=y,2=z).
        static void Flat(double x, double y, double z, int drop, out double a, out double b)
        {
            if (drop == 0) { a = y; b = z; }
            else if (drop == 1) { a = x; b = z; }
            else { a = x; b = y; }
        }

        /// <summary>Signed area of a closed ring (+ for CCW in UV).</summary>
        public static double SignedArea(IList<GeometryPoint2> ring)
        {
            // Works with or without a repeated closing vertex, because the closing edge then adds
            // zero.
            if (ring == null || ring.Count < 3) return 0.0;
            double a = 0.0;
            int n = ring.Count;
            for (int i = 0; i < n; i++)
            {
                var p = ring[i];
                var q = ring[(i + 1) % n];
                a += p.X * q.Y - q.X * p.Y;
            }
            return 0.5 * a;
        }

        /// <summary>
        /// Contours of the outer ring minus the holes. Each remaining hole is
        /// bridged into the smallest outer ring that contains it, and every
        /// resulting contour is given the outer ring's winding. Parts that do
        /// not share a ring are returned as separate contours.
        /// </summary>
        public static List<List<GeometryPoint2>> SolidContours(
            IList<GeometryPoint2> outer,
            IList<IList<GeometryPoint2>> holes)
        {
            var contours = new List<List<GeometryPoint2>>();
            if (outer == null || outer.Count < 3) return contours;
            // The outer ring's winding is recorded before the cut so that every output can be
            // restored to it.
            bool outerCounterClockwise = SignedArea(outer) > 0.0;

            List<List<GeometryPoint2>> parts = PolygonBoolean.Difference(outer, holes);

            var outers = new List<List<GeometryPoint2>>();
            var inners = new List<List<GeometryPoint2>>();
            if (parts != null)
            {
                for (int i = 0; i < parts.Count; i++)
                {
                    // Rings are classified by sign after cleaning: positive area is an outer ring
                    // and negative is a hole. Slivers below 1e-8 in area are dropped.
                    var ring = Clean(parts[i]);
                    double a = SignedArea(ring);
                    if (Math.Abs(a) < 1e-8) continue;
                    if (a > 0.0) outers.Add(ring);
                    else inners.Add(ring);
                }
            }

            // An outer ring lying inside a larger outer ring is treated as a hole.
            for (int oi = outers.Count - 1; oi >= 0; oi--)
            {
                var op = outers[oi][0];
                for (int pi = 0; pi < outers.Count; pi++)
                {
                    if (pi == oi) continue;
                    if (Math.Abs(SignedArea(outers[pi])) <= Math.Abs(SignedArea(outers[oi])))
                        continue;
                    if (!PointInPolygon(outers[pi], op.X, op.Y)) continue;
                    inners.Add(outers[oi]);
                    outers.RemoveAt(oi);
                    break;
                }
            }

            // Connect each hole to the smallest outer ring that contains it.
            for (int ii = 0; ii < inners.Count; ii++)
            {
                var r = inners[ii];
                if (r.Count < 3) continue;
                var a = r[0];
                int best = -1;
                double bestArea = double.MaxValue;
                for (int oo = 0; oo < outers.Count; oo++)
                {
                    // Each hole goes to the smallest containing outer ring, so nested islands get
                    // the right hole. A hole that no outer ring contains is silently dropped.
                    if (!PointInPolygon(outers[oo], a.X, a.Y)) continue;
                    var area = Math.Abs(SignedArea(outers[oo]));
                    if (best < 0 || area < bestArea) { best = oo; bestArea = area; }
                }
                if (best < 0) continue;
                // Each bridge is applied to the already bridged ring, so later holes can attach to
                // earlier bridges.
                outers[best] = Clean(Bridge(outers[best], r));
            }

            // Re-orient every remaining outer to the solid's own winding.
            for (int oi = 0; oi < outers.Count; oi++)
            {
                var ring = outers[oi];
                if (ring.Count < 3) continue;
                bool ccw = SignedArea(ring) > 0.0;
                if (ccw != outerCounterClockwise) ring.Reverse();
                // The area is checked again after bridging, since a degenerate result could have
                // near-zero area.
                if (Math.Abs(SignedArea(ring)) < 1e-8) continue;
                contours.Add(ring);
            }

            return contours;
        }

        /// <summary>
        /// Merge a hole ring into an outer ring through a zero-width connector
        /// between the hole vertex closest to the outer boundary and its
        /// nearest boundary point. The hole is walked against the outer ring's
        /// winding, closed back at its start vertex, and the outer walk then
        /// resumes from the connector point.
        /// </summary>
        static List<GeometryPoint2> Bridge(List<GeometryPoint2> outer, List<GeometryPoint2> hole)
        {
            // Closest (outer segment, hole vertex) pair.
            int bestSeg = 0;
            int bestHole = 0;
            double bestD = double.MaxValue;
            double bestT = 0.0;
            // The search is brute force over every outer segment and hole vertex, O(n*m).
            var pinch = new GeometryPoint2(outer[0].X, outer[0].Y);
            for (int i = 0; i < outer.Count; i++)
            {
                var a = outer[i];
                var b = outer[(i + 1) % outer.Count];
                double ex = b.X - a.X, ey = b.Y - a.Y;
                double el2 = ex * ex + ey * ey;
                for (int k = 0; k < hole.Count; k++)
                {
                    double t = 0.0;
                    if (el2 > 1e-18)
                    {
                        // Projects onto the segment with t clamped to 0..1, so the pinch point
                        // always lies on the segment.
                        t = ((hole[k].X - a.X) * ex + (hole[k].Y - a.Y) * ey) / el2;
                        if (t < 0.0) t = 0.0;
                        if (t > 1.0) t = 1.0;
                    }
                    double px = a.X + t * ex, py = a.Y + t * ey;
                    double dx = hole[k].X - px, dy = hole[k].Y - py;
                    double d2 = dx * dx + dy * dy;
                    if (d2 < bestD)
                    {
                        bestD = d2;
                        bestSeg = i;
                        bestHole = k;
                        bestT = t;
                        pinch = new GeometryPoint2(px, py);
                    }
                }
            }

            // Connector vertex on the outer ring; inserted unless it is a segment end.
            var ring = new List<GeometryPoint2>(outer);
            int at;
            // A t within 1e-6 of either end reuses that segment end as the connector instead of
            // inserting a near-duplicate vertex.
            if (bestT <= 1e-6) at = bestSeg;
            else if (bestT >= 0.999999) at = (bestSeg + 1) % ring.Count;
            else
            {
                at = bestSeg + 1;
                ring.Insert(at, pinch);
            }

            // The hole is walked against the outer ring's winding, so the hole's area subtracts
            // from the merged contour.
            bool sameWinding = (SignedArea(ring) > 0.0) == (SignedArea(hole) > 0.0);
            int nh = hole.Count;
            var buf = new List<GeometryPoint2>(ring.Count + nh + 2);
            for (int i = 0; i <= at; i++) buf.Add(ring[i]);
            if (sameWinding)
            {
                for (int k = 0; k < nh; k++) buf.Add(hole[(bestHole - k + nh) % nh]);
            }
            else
            {
                for (int k = 0; k < nh; k++) buf.Add(hole[(bestHole + k) % nh]);
            }
            // The hole's start vertex and the connector vertex ring[at] are repeated, so the
            // bridge is the same edge walked there and back.
            buf.Add(hole[bestHole]);
            for (int i = at; i < ring.Count; i++) buf.Add(ring[i]);
            return buf;
        }

        /// Remove consecutive duplicate vertices and a closing vertex that
        /// repeats the first one.
        static List<GeometryPoint2> Clean(IList<GeometryPoint2> source)
        {
            var r = new List<GeometryPoint2>();
            if (source == null) return r;
            for (int i = 0; i < source.Count; i++)
            {
                var p = source[i];
                if (r.Count > 0)
                {
                    var q = r[r.Count - 1];
                    // Vertices within 1e-8 on both axes count as the same point.
                    if (Math.Abs(q.X - p.X) <= 1e-8 && Math.Abs(q.Y - p.Y) <= 1e-8)
                        continue;
                }
                r.Add(p);
            }
            if (r.Count > 2)
            {
                var f = r[0];
                var l = r[r.Count - 1];
                if (Math.Abs(f.X - l.X) <= 1e-8 && Math.Abs(f.Y - l.Y) <= 1e-8)
                    r.RemoveAt(r.Count - 1);
            }
            return r;
        }

        /// <summary>Ray casting point-in-polygon (the ring is simple).</summary>
        public static bool PointInPolygon(IList<GeometryPoint2> ring, double x, double y)
        {
            if (ring == null || ring.Count < 3) return false;
            bool inside = false;
            int n = ring.Count;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                double yi = ring[i].Y, yj = ring[j].Y;
                double xi = ring[i].X, xj = ring[j].X;
                bool cross = (yi > y) != (yj > y)
                             && x < (xj - xi) * (y - yi) / (yj - yi == 0 ? 1e-30 : yj - yi) + xi;
                if (cross) inside = !inside;
            }
            return inside;
        }

    }
}
