/*
 * Builds roof faces over a polygon footprint using a straight-skeleton model: each edge is treated
 * as a line that moves inward over time, and each vertex moves along the meeting point of its two
 * edges. The low-level helpers find where lines meet, where a vertex ray first hits another edge's
 * offset line, and whether a point lies in the polygon. Other helpers turn skeleton segments into
 * ordered face rings and build convex hulls. The two builders offset the footprint to its vertex
 * average, call LavHip.Build, and read LavHip.LastPlanes right after that call to pair each
 * returned polygon with an edge. They then lift the polygons to faces and keep them only when
 * their plan areas add up to the footprint area.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIBEZO.Classes
{
    public static partial class RoofFootprintSolver
    {
        // Casts a ray from vertex v along its bisector velocity and returns the nearest
        // admissible hit on another edge's offset plane.
        static bool VertexFirstHit(SkEdge[] e, int n, double[] px, double[] py, int v,
                                             out double x, out double y, out double tHit, out int kHit)
        {
            // Outputs start as "no hit" (kHit -1), so every early return leaves them defined.
            tHit = x = y = 0; kHit = -1;
            // Wraps to the previous edge: for v = 0 and n = 5 the entering edge is 4.
            int left  = (v - 1 + n) % n;   // edge entering V  (= Left)
            int right = v;                  // edge leaving  V  (= Right)

            // Without a bisector velocity no ray can be cast; the method then returns false with
            // tHit still 0.
            if (!VertexVel(e, left, right, out double vLx, out double vLy))
                return false;

            const double eps = 1e-9;
            double bestT = 1e100;
            bool   found = false;
            for (int g = 0; g < n; g++)
            {
                if (g == left || g == right) continue;
                // A point P + vL·t lies on edge g's offset line when N·P − C + t·(N·vL) = t, so t
                // = (N·P − C)/(1 − N·vL). For N·P − C = 4 and N·vL = −1, den = 2 and t = 2.
                double den = 1.0 - (e[g].Nx * vLx + e[g].Ny * vLy);
                if (Math.Abs(den) < 1e-12) continue;          // ray parallel to edge g's line
                double t = (e[g].Nx * px[v] + e[g].Ny * py[v] - e[g].C) / den;
                // A hit must be ahead of the vertex and beat the current best by eps, so of two
                // hits at an equal t the lower edge index wins.
                if (t < 1e-8 || t > bestT - eps) continue;

                double hx = px[v] + vLx * t, hy = py[v] + vLy * t;
                if (!PointInPoly(hx, hy, px, py, n)) continue;
                // The hit may belong to another edge than g. If that edge is one of the vertex's
                // own two edges, the candidate is dropped.
                int m = CanonicalEdge(e, n, g, hx, hy, t);
                if (m == left || m == right) continue;
                if (!InEdgeInfluence(e[m], hx, hy, t)) continue; // must lie within edge span
                if (CloserOther(e, n, hx, hy, t, left, right, m)) continue;

                bestT = t;
                x = hx; y = hy;
                kHit = m;
                found = true;
            }
            // With no hit, tHit ends as 1e100 while x, y stay 0 and kHit stays −1, so callers must
            // check the return value.
            tHit = bestT;
            return found;
        }

        /// <summary>
        /// Backward-compatible wrapper.  Prefer <see cref="VertexFirstHit"/>.
        /// </summary>
        static bool OrthoRayFirstHit(SkEdge[] e, int n, double[] px, double[] py, int v,
                                               out double x, out double y, out double tHit)
        {
            // The hit edge index is discarded.
            return VertexFirstHit(e, n, px, py, v, out x, out y, out tHit, out int k);
        }

        /// <summary>
        /// True when some edge is nearer to (x, y) than distance t, with a tolerance of 1e-4, and
        /// its influence zone holds the point. The edge lying at distance t itself is excluded by
        /// the t − 1e-4 bound.
        /// </summary>
        static bool OrthoCloserEdge(SkEdge[] e, int n, double x, double y, double t)
        {
            for (int g = 0; g < n; g++)
            {
                double du = e[g].Nx * x + e[g].Ny * y - e[g].C;
                // Points slightly behind an edge (du down to −1e-6) still count, with their
                // influence width clamped to 0.
                if (du >= t - 1e-4 || du < -1e-6) continue;
                if (InEdgeInfluence(e[g], x, y, Math.Max(du, 0))) return true;
            }
            return false;
        }

        static bool OnEdgePlane(SkEdge e, double x, double y, double t)
        {
            // Assumes a speed of 1: the point must sit at distance t from e's line, within 1e-4.
            return Math.Abs(e.Nx * x + e.Ny * y - e.C - t) < 1e-4;
        }

        /// <summary>
        /// Projects the point onto the edge and accepts a projection u within the edge span widened
        /// by d at each end plus 1e-4. For a length-10 edge and d = 2, u may range from −2.0001 to
        /// 12.0001. A zero-length edge never accepts.
        /// </summary>
        static bool InEdgeInfluence(SkEdge e, double x, double y, double d)
        {
            double dx = e.Bx - e.Ax, dy = e.By - e.Ay;
            double el = Math.Sqrt(dx * dx + dy * dy);
            if (el < 1e-12) return false;
            double tox = (x - e.Ax) * dx + (y - e.Ay) * dy;
            double u   = tox / el;
            return u >= -d - 1e-4 && u <= el + d + 1e-4;
        }

        // ------------------------------------------------------------------ //
        // Face re-extraction from Segs
        //
        // Collects the eave end points and the end points of every segment bordering
        // the face, keeps those inside the polygon and within the eave's influence,
        // then orders them along the eave and drops collinear nodes.
        // ------------------------------------------------------------------ //
        static List<SkNode> FaceRingFromSegs(List<SkSeg> segs, int face,
                                                          SkEdge e, double[] px, double[] py,
                                                          int n)
        {
            double dx = e.Bx - e.Ax, dy = e.By - e.Ay;
            double elen = Math.Sqrt(dx * dx + dy * dy);
            if (elen < 1e-12) return new List<SkNode>();
            double txu = dx / elen, tyu = dy / elen;

            var ring = new List<SkNode>();
            // Filters each candidate node: it must be inside the footprint, not behind e, and
            // within e's influence wedge. Nodes closer than 1e-8 to one already kept are dropped.
            Action<double, double, double> add = (x, y, t) =>
            {
                if (!PointInPoly(x, y, px, py, n)) return;
                double a = e.Nx * x + e.Ny * y - e.C;  // inward dist from e
                if (a < -1e-6) return;
                // A stored time more than 0.05 away from the real distance is replaced by that
                // distance. For example, t = 1.0 with a = 1.2 becomes 1.2.
                if (Math.Abs(a - t) > 5e-2) t = a;
                double u = (x - e.Ax) * txu + (y - e.Ay) * tyu;
                // This is the same widening wedge as InEdgeInfluence, with the node's own height a
                // as the width.
                if (u < -a - 1e-4 || u > elen + a + 1e-4) return;
                for (int i = 0; i < ring.Count; i++)
                {
                    double ex = ring[i].X - x, ey = ring[i].Y - y;
                    if (ex * ex + ey * ey < 1e-16) return;
                }
                ring.Add(new SkNode(x, y, t));
            };

            // The eave ends go in with t = 0, so OrderAlongEave puts them in its eave group.
            add(e.Ax, e.Ay, 0);
            add(e.Bx, e.By, 0);
            foreach (var s in segs)
            {
                if (s.Fa != face && s.Fb != face) continue;
                add(s.Ax, s.Ay, s.At);
                add(s.Bx, s.By, s.Bt);
            }

            // The nodes must be ordered before DropColinearRing, because that step looks at ring
            // neighbours.
            ring = OrderAlongEave(ring, e.Ax, e.Ay, e.Bx, e.By);
            ring = DropColinearRing(ring);
            ring = EnsureRingInside(ring, px, py, n);
            return ring;
        }

        static List<SkNode> UniqueNodes(List<SkNode> pts)
        {
            // Keeps the first of any points closer than 1e-8 to each other, in input order; the
            // cost is quadratic.
            var out_ = new List<SkNode>();
            foreach (var p in pts)
            {
                bool dup = false;
                for (int i = 0; i < out_.Count; i++)
                {
                    double ex = out_[i].X - p.X, ey = out_[i].Y - p.Y;
                    if (ex * ex + ey * ey < 1e-16) { dup = true; break; }
                }
                if (!dup) out_.Add(p);
            }
            return out_;
        }

        static List<SkNode> OrderAlongEave(List<SkNode> pts,
                                                        double ax, double ay, double bx, double by)
        {
            // A degenerate eave returns the points unsorted.
            double dx = bx - ax, dy = by - ay;
            double elen = Math.Sqrt(dx * dx + dy * dy);
            if (elen < 1e-12) return pts;
            double ux = dx / elen, uy = dy / elen;
            var eave = new List<SkNode>();
            var inner = new List<SkNode>();
            foreach (var p in pts)
            {
                // Nodes with T below 1e-8 are on the eave line; the rest are inner ridge or hip
                // nodes.
                if (p.T < 1e-8) eave.Add(p); else inner.Add(p);
            }
            // Eave nodes run from A toward B, by their projection on the eave direction.
            eave.Sort((p, q) => ((p.X - ax) * ux + (p.Y - ay) * uy)
                .CompareTo((q.X - ax) * ux + (q.Y - ay) * uy));
            // Inner nodes run back from the B side to the A side, which closes the ring. Nodes
            // with equal projection (within 1e-8) sort by rising T in the half nearer B and by
            // falling T in the half nearer A. This way the walk climbs away from B and descends
            // toward A.
            inner.Sort((p, q) =>
            {
                double pu = (p.X - ax) * ux + (p.Y - ay) * uy;
                double qu = (q.X - ax) * ux + (q.Y - ay) * uy;
                if (Math.Abs(pu - qu) > 1e-8) return qu.CompareTo(pu);
                double mid = 0.5 * elen;
                double um = 0.5 * (pu + qu);
                if (um >= mid) return p.T.CompareTo(q.T);
                return q.T.CompareTo(p.T);
            });
            var ordered = new List<SkNode>(eave.Count + inner.Count);
            ordered.AddRange(eave);
            ordered.AddRange(inner);
            return ordered;
        }

        /// <summary>
        /// Works on the list passed in and returns that same list.
        /// </summary>
        static List<SkNode> DropColinearRing(List<SkNode> ring)
        {
            bool changed = true; int guard = 0;
            // Each pass removes at most one node and then restarts. The loop stops when a pass
            // removes nothing, when only 3 nodes are left, or after 32 passes.
            while (changed && ring.Count > 3 && guard++ < 32)
            {
                changed = false;
                for (int i = 0; i < ring.Count; i++)
                {
                    var a = ring[(i - 1 + ring.Count) % ring.Count];
                    var b = ring[i];
                    var c = ring[(i + 1) % ring.Count];
                    double cx = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
                    double la = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
                    double lc = Math.Sqrt((c.X - b.X) * (c.X - b.X) + (c.Y - b.Y) * (c.Y - b.Y));
                    // The collinearity test is relative to the lengths of both neighbouring sides.
                    // A repeated node (la = 0) passes it, and then also passes the dot test, so it
                    // is removed.
                    if (Math.Abs(cx) > 1e-8 * (la * lc + 1e-9)) continue;
                    double dot = (b.X - a.X) * (c.X - b.X) + (b.Y - a.Y) * (c.Y - b.Y);
                    // A node where the path reverses direction (a spike) is kept; only straight
                    // pass-through nodes are removed.
                    if (dot < 0) continue;
                    ring.RemoveAt(i);
                    changed = true;
                    break;
                }
            }
            return ring;
        }

        // Convex hull of the end points of every segment bordering the face.
        static List<SkNode> HullOfFace(List<SkSeg> segs, int face)
        {
            var pts = new List<SkNode>();
            foreach (var s in segs)
            {
                if (s.Fa != face && s.Fb != face) continue;
                pts.Add(new SkNode(s.Ax, s.Ay, s.At));
                pts.Add(new SkNode(s.Bx, s.By, s.Bt));
            }
            return ConvexHullNodes(pts);
        }

        static long AddNode(Dictionary<long, SkNode> nodes, double x, double y, double t)
        {
            // Nodes on the same 0.001 grid cell share a key. The stored node keeps the smallest t
            // seen for that cell.
            long k = XyKey(x, y);
            if (!nodes.TryGetValue(k, out var cur) || t < cur.T)
                nodes[k] = new SkNode(x, y, t);
            return k;
        }

        static void Link(Dictionary<long, List<long>> adj, long a, long b)
        {
            // Adds only the a→b direction, so callers must link both ways to get undirected
            // adjacency. Repeated links are ignored.
            if (!adj.TryGetValue(a, out var la)) { la = new List<long>(); adj[a] = la; }
            if (!la.Contains(b)) la.Add(b);
        }

        static long EdgeId(long a, long b)
        {
            // Orders the pair first, so EdgeId(a, b) == EdgeId(b, a). Because * binds tighter than
            // ^, the product is formed before the XOR.
            return a < b ? a * 1000003L ^ b : b * 1000003L ^ a;
        }

        static long XyKey(double x, double y)
        {
            // Rounds to a 0.001 grid: x = 1.2346 gives 1235.
            long a = (long)Math.Round(x * 1000.0);
            long b = (long)Math.Round(y * 1000.0);
            return a * 73856093L ^ b * 19349663L;
        }

        // True when the turn from the entering edge's direction to the leaving edge's
        // direction is clockwise.
        static bool IsReflex(SkEdge[] e, int left, int right)
        {
            double vLx = e[left].Bx  - e[left].Ax,  vLy = e[left].By  - e[left].Ay;
            double vHx = e[right].Bx - e[right].Ax,  vHy = e[right].By - e[right].Ay;
            // Turns within 1e-12 of straight count as not reflex.
            return vLx * vHy - vLy * vHx < -1e-12;
        }

        static bool NearVert(SkEdge[] e, SkVert v, double t, double x, double y)
        {
            // When the vertex position at time t is known, it must lie within 1e-3 of (x, y)
            // (squared distance 1e-6).
            if (TryPos(e, v, t, out double px, out double py))
            {
                double d = px - x, d2 = py - y;
                return d * d + d2 * d2 < 1e-6;
            }
            // Fallback: checks only that the point lies on the left edge's moved line N·p = C +
            // Sp·t, within 1e-4.
            double r = e[v.Left].Nx * x + e[v.Left].Ny * y
                     - (e[v.Left].C + e[v.Left].Sp * t);
            return Math.Abs(r) < 1e-4;
        }

        static bool TryPos(SkEdge[] e, SkVert v, double t,
                                     out double x, out double y)
        {
            x = y = 0;
            // A free vertex moves in a straight line from its birth point and birth time.
            if (v.FreeVel)
            {
                x = v.BirthX + v.Vx * (t - v.BirthT);
                y = v.BirthY + v.Vy * (t - v.BirthT);
                return true;
            }
            if (!TryMotion(e, v.Left, v.Right, out double p0x, out double p0y, out double vx, out double vy))
                return false;
            x = p0x + vx * t;
            y = p0y + vy * t;
            return true;
        }

        /// <summary>
        /// Finds where two moving vertices meet. Two bound vertices meet where three edge lines
        /// cross; b.Left is not used in that case.
        /// </summary>
        static bool MeetVerts(SkEdge[] e, SkVert a, SkVert b,
                                        out double x, out double y, out double t)
        {
            x = y = t = 0;
            if (!a.FreeVel && !b.FreeVel)
                return TryMeet3(e, a.Left, a.Right, b.Right, out x, out y, out t);

            if (!RayOf(e, a, out double ax0, out double ay0, out double avx, out double avy))
                return false;
            if (!RayOf(e, b, out double bx0, out double by0, out double bvx, out double bvy))
                return false;

            double dx = ax0 - bx0, dy = ay0 - by0;
            double vx2 = avx - bvx, vy2 = avy - bvy;
            double den = vx2 * vx2 + vy2 * vy2;
            if (den < 1e-18) return false;
            // Minimises |d + v·t|² for the relative motion, which gives t = −(d·v)/|v|². For a at
            // (0,0) moving (1,0) and b at (4,0) moving (−1,0): d = (−4,0), v = (2,0), t = 2,
            // meeting at (2,0). A negative t is not rejected.
            t = -(dx * vx2 + dy * vy2) / den;
            x = ax0 + avx * t;
            y = ay0 + avy * t;

            double rx = x - (bx0 + bvx * t), ry = y - (by0 + bvy * t);
            // The closest approach counts as a meeting only when the two positions are within
            // 1e-3.
            return rx * rx + ry * ry < 1e-6;
        }

        static bool RayOf(SkEdge[] e, SkVert v,
                                    out double x0, out double y0,
                                    out double vx, out double vy)
        {
            x0 = y0 = vx = vy = 0;
            if (v.FreeVel)
            {
                // Moves the birth point back to time 0, so both kinds of vertex share the form p0
                // + v·t.
                x0 = v.BirthX - v.Vx * v.BirthT;
                y0 = v.BirthY - v.Vy * v.BirthT;
                vx = v.Vx; vy = v.Vy;
                return true;
            }
            return TryMotion(e, v.Left, v.Right, out x0, out y0, out vx, out vy);
        }

        static bool TryMotion(SkEdge[] e, int i, int j,
                                        out double p0x, out double p0y,
                                        out double vx, out double vy)
        {
            p0x = p0y = vx = vy = 0;
            // Solves N_i·p = C_i + Sp_i·t and N_j·p = C_j + Sp_j·t by Cramer's rule, which gives
            // the crossing as p0 + v·t. Parallel normals give det ≈ 0 and no motion.
            double det = e[i].Nx * e[j].Ny - e[i].Ny * e[j].Nx;
            if (Math.Abs(det) < 1e-14) return false;
            p0x = (e[i].C * e[j].Ny - e[i].Ny * e[j].C) / det;
            p0y = (e[i].Nx * e[j].C - e[i].C * e[j].Nx) / det;
            vx  = (e[i].Sp * e[j].Ny - e[i].Ny * e[j].Sp) / det;
            vy  = (e[i].Nx * e[j].Sp - e[i].Sp * e[j].Nx) / det;
            return true;
        }

        static bool TryMeet3(SkEdge[] e, int i, int j, int k,
                                       out double x, out double y, out double t)
        {
            x = y = t = 0;
            // Solves the 3×3 system Nx·x + Ny·y − Sp·t = C for three edges by Cramer's rule. Each
            // numerator swaps one column for the C values.
            double det = Det3(
                e[i].Nx, e[i].Ny, -e[i].Sp,
                e[j].Nx, e[j].Ny, -e[j].Sp,
                e[k].Nx, e[k].Ny, -e[k].Sp);
            if (Math.Abs(det) < 1e-14) return false;
            x = Det3(e[i].C, e[i].Ny, -e[i].Sp,
                     e[j].C, e[j].Ny, -e[j].Sp,
                     e[k].C, e[k].Ny, -e[k].Sp) / det;
            y = Det3(e[i].Nx, e[i].C, -e[i].Sp,
                     e[j].Nx, e[j].C, -e[j].Sp,
                     e[k].Nx, e[k].C, -e[k].Sp) / det;
            t = Det3(e[i].Nx, e[i].Ny, e[i].C,
                     e[j].Nx, e[j].Ny, e[j].C,
                     e[k].Nx, e[k].Ny, e[k].C) / det;
            return true;
        }

        static double Det3(double a, double b, double c,
                                     double d, double e, double f,
                                     double g, double h, double i)
        {
            // Cofactor expansion along the first row.
            return a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
        }

        static bool OnSegment(double x, double y, double ax, double ay,
                                        double bx, double by, double tol = 1e-6)
        {
            // Returns false when a segment end is NaN.
            if (double.IsNaN(ax) || double.IsNaN(bx)) return false;
            double dx = bx - ax, dy = by - ay;
            double len2 = dx * dx + dy * dy;
            if (len2 < 1e-20)
            {
                double ex = x - ax, ey = y - ay;
                return ex * ex + ey * ey <= tol * tol;
            }
            double cross = (x - ax) * dy - (y - ay) * dx;
            // The allowed side distance is tol plus tol/length, so very short segments get a
            // looser test.
            if (Math.Abs(cross) > tol * Math.Sqrt(len2) + tol) return false;
            double u = ((x - ax) * dx + (y - ay) * dy) / len2;
            // The projection may run 8% past either end. On a length-10 segment, a point 0.5
            // beyond B has u = 1.05 and is accepted.
            return u >= -0.08 && u <= 1.08;
        }

        static bool PointInPoly(double x, double y, double[] px, double[] py, int n)
        {
            // Points on or near the boundary count as inside before the crossing test runs.
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                if (OnSegment(x, y, px[i], py[i], px[j], py[j], 1e-6)) return true;
            }
            bool inside = false;
            // Even-odd rule: a horizontal ray to the right flips the state at each edge it
            // crosses.
            for (int i = 0, k = n - 1; i < n; k = i++)
            {
                if ((py[i] > y) != (py[k] > y) &&
                    x < (px[k] - px[i]) * (y - py[i]) / (py[k] - py[i] + 1e-30) + px[i])
                    inside = !inside;
            }
            return inside;
        }

        // Monotone-chain convex hull of the distinct nodes.
        static List<SkNode> ConvexHullNodes(List<SkNode> pts)
        {
            // Duplicates within 1e-8 are removed first, since a repeated point would give zero
            // crosses in the chains.
            var unique = new List<SkNode>();
            foreach (var p in pts)
            {
                bool dup = false;
                for (int i = 0; i < unique.Count; i++)
                {
                    double dx = unique[i].X - p.X, dy = unique[i].Y - p.Y;
                    if (dx * dx + dy * dy < 1e-16) { dup = true; break; }
                }
                if (!dup) unique.Add(p);
            }
            // Zero or one distinct point is returned as it is.
            if (unique.Count < 2) return unique;

            unique.Sort((a, b) =>
            {
                int cx = a.X.CompareTo(b.X);
                return cx != 0 ? cx : a.Y.CompareTo(b.Y);
            });

            var lower = new List<SkNode>();
            foreach (var p in unique)
            {
                // Pops when the turn is not strictly left, so collinear points are dropped from
                // the hull.
                while (lower.Count >= 2 &&
                       CrossN(lower[lower.Count - 2], lower[lower.Count - 1], p) <= 1e-12)
                    lower.RemoveAt(lower.Count - 1);
                lower.Add(p);
            }

            // Upper-chain pops never reach into the finished lower chain.
            int upperStart = lower.Count + 1;
            for (int i = unique.Count - 2; i >= 0; i--)
            {
                var p = unique[i];
                while (lower.Count >= upperStart &&
                       CrossN(lower[lower.Count - 2], lower[lower.Count - 1], p) <= 1e-12)
                    lower.RemoveAt(lower.Count - 1);
                lower.Add(p);
            }

            // The last point repeats the first and is removed. Two distinct points give [p0, p1].
            if (lower.Count > 1) lower.RemoveAt(lower.Count - 1);
            return lower;
        }

        static double CrossN(SkNode a, SkNode b, SkNode c)
        {
            // Positive when a→b→c turns left.
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        static double NodeArea(List<SkNode> poly)
        {
            double a = 0;
            for (int i = 0; i < poly.Count; i++)
            {
                int j = (i + 1) % poly.Count;
                // Shoelace formula; the sign is positive for counter-clockwise order, and an empty
                // list gives 0.
                a += poly[i].X * poly[j].Y - poly[j].X * poly[i].Y;
            }
            return 0.5 * a;
        }

        /// <summary>
        /// Skeleton hip (<see cref="LavHip"/>) for roofs whose sloped edges all share one pitch.
        /// Kept only when the emitted planes tile the footprint's area.
        /// </summary>        
        static bool TryBuildLavHip(double[] px, double[] py, int n,
                                            bool[] has, double[] tan,
                                            double[] ex, double[] ey, double[] nx, double[] ny,
                                            double baseZ,
                                            List<Face> faces)
        {
            if (n < 3 || has == null || tan == null) return false;
            if (!SlopedEdgesEqualPitch(has, tan, n)) return false;   // even-pitch cases only

            // Uses the plain vertex average, not the area centroid. It keeps LavHip's coordinates
            // near the origin and is added back when faces are emitted.
            double ccx = 0, ccy = 0;
            for (int i = 0; i < n; i++) { ccx += px[i]; ccy += py[i]; }
            ccx /= n; ccy /= n;
            var opx = new double[n]; var opy = new double[n];
            for (int i = 0; i < n; i++) { opx[i] = px[i] - ccx; opy[i] = py[i] - ccy; }
            var hasD = new double[n];
            for (int i = 0; i < n; i++) hasD[i] = has[i] ? 1.0 : 0.0;

            var polys = new List<List<LavHip.V>>();
            if (!LavHip.Build(opx, opy, n, hasD, polys, out string nodes)) return false;
            // The plane list from the Build just above pairs polygon k with its edge index.
            int[] planes = LavHip.LastPlanes;
            if (planes == null || polys.Count < 2) return false;

            int before = faces.Count;
            for (int k = 0; k < polys.Count; k++)
            {
                // A polygon with no plane entry falls back to edge 0 and is kept only if edge 0 is
                // sloped.
                int idge = k < planes.Length ? planes[k] : 0;
                if (idge < 0 || idge >= n || !has[idge]) continue;

                var P = new List<Vec2>(polys[k].Count);
                for (int i = 0; i < polys[k].Count; i++)
                    P.Add(new Vec2(polys[k][i].X + ccx, polys[k][i].Y + ccy));
                if (P.Count < 3) continue;
                EmitLifted(faces, P, idge, tan, ex, ey, nx, ny, baseZ);
            }

            // LavHip's plane areas must tile the footprint, otherwise other paths
            // must produce the shape.
            int emitted = faces.Count - before;
            if (emitted < 2) return false;
            double sumAbs = 0;
            for (int i = before; i < faces.Count; i++) sumAbs += Math.Abs(FaceAreaXy(faces[i]));
            double targetAbs = Math.Abs(PolygonArea(px, py, n));
            // Accepts a total within 4% plus 0.25 of the footprint. A footprint of 100 allows
            // 95.75 to 104.25. On failure the added faces are removed, so faces is left as it was.
            if (sumAbs < targetAbs * 0.96 - 0.25 || sumAbs > targetAbs * 1.04 + 0.25)
            {
                faces.RemoveRange(before, faces.Count - before);
                return false;
            }

            // Runs only after the area check has passed, on the faces added by this call.
            RepairIncompleteHip(faces, before, planes,
                                px, py, n, has, tan, ex, ey, nx, ny, baseZ);
            return true;
        }

        static bool TryBuildUnevenFromSlavTransfer(double[] px, double[] py, int n,
                                      bool[] has, double[] tan,
                                      double[] ex, double[] ey, double[] nx, double[] ny,
                                                   double baseZ,
                                      List<Face> faces)
        {
            // Returns false without touching faces.
            return false;
        }

        static bool TryBuildLavHipUnevenGrow(double[] px, double[] py, int n,
                                              bool[] has, double[] tan,
                                              double[] ex, double[] ey, double[] nx, double[] ny,
                                              double baseZ,
                                              List<Face> faces)
        {
            if (n < 3 || has == null || tan == null) return false;
            if (!SlopedEdgesEqualPitch(has, tan, n)) return false;

            double ccx = 0, ccy = 0;
            for (int i = 0; i < n; i++) { ccx += px[i]; ccy += py[i]; }
            ccx /= n; ccy /= n;
            var opx = new double[n]; var opy = new double[n];
            for (int i = 0; i < n; i++) { opx[i] = px[i] - ccx; opy[i] = py[i] - ccy; }
            var hasD = new double[n];
            for (int i = 0; i < n; i++) hasD[i] = has[i] ? 1.0 : 0.0;

            var polys = new List<List<LavHip.V>>();
            if (!LavHip.Build(opx, opy, n, hasD, polys, out string nodes)) return false;
            int[] planes = LavHip.LastPlanes;
            if (planes == null || polys.Count < 2) return false;

            var perEdge = new List<List<Vec2>>[n];
            for (int e = 0; e < n; e++) perEdge[e] = new List<List<Vec2>>();
            for (int k = 0; k < polys.Count; k++)
            {
                // Unlike TryBuildLavHip, a polygon with no plane entry is skipped here.
                int e = k < planes.Length ? planes[k] : -1;
                if (e < 0 || e >= n || !has[e]) continue;
                var P = new List<Vec2>(polys[k].Count);
                for (int i = 0; i < polys[k].Count; i++)
                    P.Add(new Vec2(polys[k][i].X + ccx, polys[k][i].Y + ccy));
                // Degenerate pieces are dropped, and the rest are turned to positive signed area
                // so later clipping and unions see one orientation.
                P = CleanPoly(P, 1e-8);
                if (P.Count < 3 || Math.Abs(PolyArea2(P)) < 1e-10) continue;
                if (PolyArea2(P) < 0) P.Reverse();
                perEdge[e].Add(P);
            }

            // The lowest eave height among sloped edges; edges at that height keep their pieces
            // unsplit.
            double minZE = double.MaxValue;
            for (int e = 0; e < n; e++)
            {
                if (!has[e]) continue;
                double z = EaveZ(e, baseZ);
                if (z < minZE) minZE = z;
            }

            // For each raised edge, its pieces are split against each sloped edge whose normal
            // roughly opposes it (dot ≤ −0.25). Normals (0,1) and (0,−1) give −1 and are split;
            // (1,0) and (0,1) give 0 and are skipped. The part on the other side of the dividing
            // line moves to e2.
            for (int e = 0; e < n; e++)
            {
                if (!has[e] || perEdge[e].Count == 0) continue;
                if (EaveZ(e, baseZ) <= minZE + 1e-9) continue;
                for (int e2 = 0; e2 < n; e2++)
                {
                    if (!has[e2] || e2 == e) continue;
                    double agree = nx[e] * nx[e2] + ny[e] * ny[e2];
                    if (agree > -0.25) continue;
                    DominanceHalfPlane(e, e2, tan, nx, ny, ex, ey, baseZ,
                                       out double A, out double B, out double C);
                    // All-zero coefficients mean there is no dividing line.
                    if (Math.Abs(A) < 1e-15 && Math.Abs(B) < 1e-15 && Math.Abs(C) < 1e-15) continue;
                    var kept = new List<List<Vec2>>();
                    for (int p = 0; p < perEdge[e].Count; p++)
                    {
                        var inPart = CleanPoly(ClipHalfPlane(perEdge[e][p], A, B, C), 1e-8);
                        var outPart = CleanPoly(ClipHalfPlane(perEdge[e][p], -A, -B, -C), 1e-8);
                        if (inPart.Count >= 3 && Math.Abs(PolyArea2(inPart)) > 1e-10)
                        {
                            if (PolyArea2(inPart) < 0) inPart.Reverse();
                            kept.Add(inPart);
                        }
                        if (outPart.Count >= 3 && Math.Abs(PolyArea2(outPart)) > 1e-10)
                        {
                            if (PolyArea2(outPart) < 0) outPart.Reverse();
                            // A piece moved to an edge already handled in this outer loop is not
                            // split again.
                            perEdge[e2].Add(outPart);
                        }
                    }
                    perEdge[e] = kept;
                    // When nothing is left for e, the remaining opposing edges are skipped.
                    if (perEdge[e].Count == 0) break;
                }
            }

            // Sloped edges on one slope plane (per SameSlopePlane) are grouped under the first
            // such edge, and their pieces are unioned with Clipper. An empty or null union result
            // falls back to the unmerged pieces.
            var didUnion = new bool[n];
            for (int e = 0; e < n; e++)
            {
                if (!has[e] || didUnion[e]) continue;
                var group = new List<List<Vec2>>();
                for (int j = 0; j < n; j++)
                {
                    if (!has[j]) continue;
                    if (j != e && !SameSlopePlane(tan, nx, ny, ex, ey, e, j)) continue;
                    didUnion[j] = true;
                    for (int p = 0; p < perEdge[j].Count; p++) group.Add(perEdge[j][p]);
                    perEdge[j] = new List<List<Vec2>>();
                }
                if (group.Count == 0) continue;
                // A single piece is kept as it is.
                var merged = group.Count == 1 ? group : UnionPiecesClipper(group);
                if (merged == null || merged.Count == 0) merged = group;
                perEdge[e] = merged;
            }

            int before = faces.Count;
            for (int e = 0; e < n; e++)
            {
                if (!has[e]) continue;
                for (int m = 0; m < perEdge[e].Count; m++)
                {
                    var P = DropColinear2(perEdge[e][m], 1e-8);
                    if (P.Count < 3) continue;
                    if (PolyArea2(P) < 0) P.Reverse();
                    EmitLifted(faces, P, e, tan, ex, ey, nx, ny, baseZ);
                }
            }
            // Merges coplanar faces from this call before the counts and areas are checked.
            CoalesceEmittedCoplanarFaces(faces, before, n, has, tan, ex, ey, nx, ny, baseZ);
            if (faces.Count - before < 2) return false;

            double grownArea = 0;
            for (int i = before; i < faces.Count; i++) grownArea += Math.Abs(FaceAreaXy(faces[i]));
            double targetArea = Math.Abs(PolygonArea(px, py, n));
            // The tolerance is wider than in TryBuildLavHip because pieces were moved and merged.
            // A footprint of 100 allows 89.75 to 108.25, and on failure the faces are rolled back.
            if (grownArea < targetArea * 0.90 - 0.25 || grownArea > targetArea * 1.08 + 0.25)
            {
                faces.RemoveRange(before, faces.Count - before);
                return false;
            }
            return true;
        }
    }
}
