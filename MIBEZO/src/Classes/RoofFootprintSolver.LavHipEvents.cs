/*
 * Handles wavefront events of a straight skeleton and turns the resulting skeleton segments into
 * roof-face outlines. An active vertex either sits where the offset lines of its two edges cross,
 * each line being Nx·x + Ny·y = C + Sp·t, or moves freely from (X0,Y0) at time T0 with its own
 * velocity. Pos, Vel, Meet and Meet3 evaluate these positions and meeting times. The event methods
 * rewire the Prev/Next rings, mark vertices dead, add finished vertex paths to segs through Arc
 * and record points for edge pairs in the ridges dictionary. The face builders weld segment ends
 * into a graph and walk it by turn order to get each face outline.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIBEZO.Classes
{
    public static partial class RoofFootprintSolver
    {
        private static partial class LavHip
        {
            #region Straight skeleton with collinear-bisector splits

            /// <summary>
            /// Moves each live reflex vertex that rides on edge replace, and not yet on keep, over
            /// to edge keep at time t. This happens only when its current position also lies on
            /// keep's offset line and inside the polygon. The path so far is closed with Arc and
            /// the point is recorded for the edge pair. The vertex then restarts from that point
            /// with new edges and a recomputed reflex flag. The keep-line test compares the
            /// distance from keep's base line with t; the tolerance is the larger of 0.08 and 5% of
            /// t, so t = 4 allows 0.2.
            /// </summary>
            private static void AbsorbRidge(
                List<Kv> all, Ed[] e, List<Seg> segs,
                Dictionary<long, List<V>> ridges,
                int replace, int keep, double t, double[] px, double[] py, int n)
            {
                foreach (Kv v in all)
                {
                    if (!v.Alive || !v.Reflex) continue;
                    bool uses = v.L == replace || v.R == replace;
                    bool usesKeep = v.L == keep || v.R == keep;
                    if (!uses || usesKeep) continue; // untouched, or already on the kept ridge
                    double x, y;
                    // Pos fails for a non-free vertex whose edges are parallel, so such vertices
                    // are skipped.
                    if (!Pos(e, v, t, out x, out y)) continue;
                    // The vertex must also lie on the kept ridge at this time.
                    double onKeep = e[keep].Nx * x + e[keep].Ny * y - e[keep].C;
                    if (System.Math.Abs(onKeep - t) > System.Math.Max(0.08, 0.05 * System.Math.Abs(t))) continue;
                    if (!InPoly(x, y, px, py, n)) continue;
                    Arc(segs, v, x, y, t);
                    NoteRidge(e, ridges, replace, keep, x, y, t);
                    // When replace is on both sides, only L is changed.
                    if (v.L == replace) v.L = keep; else v.R = keep;
                    v.X0 = x; v.Y0 = y; v.T0 = t;
                    v.Reflex = IsReflex(e, v.L, v.R);
                    // A cross product near zero means the new offset lines are parallel and can no
                    // longer be intersected, so the vertex switches to free motion.
                    double cr = e[v.L].Nx * e[v.R].Ny - e[v.L].Ny * e[v.R].Nx;
                    double dt = e[v.L].Nx * e[v.R].Nx + e[v.L].Ny * e[v.R].Ny;
                    v.Free = System.Math.Abs(cr) < 1e-12;
                    if (v.Free)
                    {
                        // Opposite normals (dot below -0.999) leave the vertex standing still;
                        // otherwise the vertex moves with L's normal as its velocity.
                        if (dt < -0.999) { v.Vx = 0; v.Vy = 0; }
                        else { v.Vx = e[v.L].Nx; v.Vy = e[v.L].Ny; }
                    }
                }
            }

            /// <summary>
            /// Closes three vertices at one peak point (x,y,t): a, b and a's predecessor. a and b
            /// always get their final arc, and the predecessor gets one only if it is still alive.
            /// The meeting of a's and b's edges is recorded, and all three are marked dead.
            /// </summary>
            private static void Peak(List<Kv> all, Ed[] e, List<Seg> segs,
                Dictionary<long, List<V>> ridges, Kv a, Kv b, double x, double y, double t)
            {
                Kv before = a.Prev;
                Arc(segs, a, x, y, t);
                Arc(segs, b, x, y, t);
                if (before != null && before.Alive) Arc(segs, before, x, y, t);
                NoteOpp(e, ridges, a.L, a.R, b.L, b.R, x, y, t);
                a.Alive = false; b.Alive = false;
                if (before != null) before.Alive = false;
            }

            /// <summary>
            /// Handles a split: reflex vertex v reaches edge k, which lies between u and A =
            /// u.Next. v's arc ends at (x,y,t), and two new vertices start there: v1 on v.L and k,
            /// and v2 on k and v.R. The rewiring gives v.Prev → v1 → A and u → v2 → v.Next, so a
            /// ring holding both v and u becomes two rings. Nothing happens if v, u or A is null or
            /// dead.
            /// </summary>
            private static void SplitAt(List<Kv> all, Ed[] e, List<Seg> segs,
                Dictionary<long, List<V>> ridges, Kv v, Kv u, int k, double x, double y, double t)
            {
                if (v == null || u == null || !v.Alive || !u.Alive) return;
                Kv A = u.Next;
                if (A == null || !A.Alive) return;
                Arc(segs, v, x, y, t);
                NoteOpp(e, ridges, v.L, v.R, k, k, x, y, t);
                Kv v1 = NewVert(e, v.L, k, x, y, t);
                Kv v2 = NewVert(e, k, v.R, x, y, t);
                v1.Prev = v.Prev; v1.Next = A;
                if (v.Prev != null) v.Prev.Next = v1;
                A.Prev = v1;
                v2.Prev = u; v2.Next = v.Next;
                u.Next = v2;
                if (v.Next != null) v.Next.Prev = v2;
                v.Alive = false;
                all.Add(v1); all.Add(v2);
            }

            /// <summary>
            /// Merges near-coincident live vertices at time t. A snapshot is taken first, so
            /// vertices added to all during the loop are not visited, and the Alive checks skip any
            /// vertex marked dead since then. Each ordered pair closer than about 0.077 (squared
            /// distance 0.006) has its edge meeting recorded. Collapse is called only when the
            /// first vertex is directly followed by the second in its ring.
            /// </summary>
            private static void SnapClose(List<Kv> all, Ed[] e, List<Seg> segs,
                Dictionary<long, List<V>> ridges, double t, double[] px, double[] py, int n)
            {
                List<Kv> snapshot = new List<Kv>();
                foreach (Kv v in all) if (v.Alive) snapshot.Add(v);
                for (int i = 0; i < snapshot.Count; i++)
                {
                    if (!snapshot[i].Alive) continue;
                    double ax, ay;
                    if (!Pos(e, snapshot[i], t, out ax, out ay)) continue;
                    for (int j = 0; j < snapshot.Count; j++)
                    {
                        if (i == j || !snapshot[j].Alive) continue;
                        double bx, by;
                        if (!Pos(e, snapshot[j], t, out bx, out by)) continue;
                        double dx = ax - bx, dy = ay - by;
                        if (dx * dx + dy * dy > 0.006) continue;
                        NoteOpp(e, ridges, snapshot[i].L, snapshot[i].R,
                                snapshot[j].L, snapshot[j].R, ax, ay, t);
                        if (snapshot[i].Next == snapshot[j])
                        {
                            Collapse(all, e, segs, ridges, snapshot[i], snapshot[j], ax, ay, t, px, py, n);
                            continue;
                        }
                    }
                }
            }

            /// <summary>
            /// Closes rings at time t that are too small to produce events. Each live ring is
            /// traced once through Next, and seen keeps later vertices of the same ring from
            /// starting another trace. A trace stops at a null link, on return to the start, or
            /// after all.Count + 2 steps. A lone vertex, including one whose Next is null, gets its
            /// final arc and dies. A pair dies only if both positions coincide within 0.001
            /// (squared 1e-6); larger rings are left alive.
            /// </summary>
            private static void FinishLoops(List<Kv> all, Ed[] e, List<Seg> segs,
                Dictionary<long, List<V>> ridges, double t)
            {
                HashSet<Kv> seen = new HashSet<Kv>();
                foreach (Kv v in all)
                {
                    if (!v.Alive || seen.Contains(v)) continue;
                    List<Kv> loop = new List<Kv>();
                    Kv q = v; int guard = 0;
                    do { loop.Add(q); seen.Add(q); q = q.Next; }
                    while (q != null && q != v && guard++ < all.Count + 2);
                    if (loop.Count == 1)
                    {
                        double x, y; if (!Pos(e, loop[0], t, out x, out y)) { x = loop[0].X0; y = loop[0].Y0; }
                        Arc(segs, loop[0], x, y, t);
                        loop[0].Alive = false;
                        continue;
                    }
                    if (loop.Count == 2)
                    {
                        // A two-vertex ring closes only if both rays meet at the
                        // same point.
                        Kv A = loop[0], B = loop[1];
                        double ax, ay, bx2, by2;
                        if (!Pos(e, A, t, out ax, out ay)) { ax = A.X0; ay = A.Y0; }
                        if (!Pos(e, B, t, out bx2, out by2)) { bx2 = B.X0; by2 = B.Y0; }
                        double sx = ax - bx2, sy = ay - by2;
                        if (sx * sx + sy * sy > 1e-6) continue;
                        // Using max(t, T0) keeps an arc from ending before the vertex's own start
                        // time.
                        Arc(segs, A, ax, ay, System.Math.Max(t, A.T0));
                        Arc(segs, B, bx2, by2, System.Math.Max(t, B.T0));
                        NoteOpp(e, ridges, A.L, A.R, B.L, B.R, ax, ay, t);
                        A.Alive = false; B.Alive = false;
                    }
                }
            }
            #endregion

            #region Evaluation
            /// <summary>
            /// For a free vertex the position moves linearly from (X0,Y0) at T0: X0 = 1, Vx = 0.5
            /// and T0 = 2 give x = 2 at t = 4. Otherwise the position is the crossing of its two
            /// edges' offset lines. Returns false only for a non-free vertex with parallel edges.
            /// </summary>
            private static bool Pos(Ed[] e, Kv v, double t, out double x, out double y)
            {
                x = y = 0;
                if (v.Free) { x = v.X0 + v.Vx * (t - v.T0); y = v.Y0 + v.Vy * (t - v.T0); return true; }
                return Off2(e[v.L], e[v.R], t, out x, out y);
            }

            /// <summary>
            /// Solves a.Nx·x + a.Ny·y = a.C + a.Sp·t together with the same equation for b by
            /// Cramer's rule. For example, normals (1,0) and (0,1) with C = 0 and Sp = 1 at t = 2
            /// give det 1 and the point (2,2). Near-parallel normals (det below 1e-14) have no
            /// single crossing and return false.
            /// </summary>
            private static bool Off2(Ed a, Ed b, double t, out double x, out double y)
            {
                x = y = 0;
                double det = a.Nx * b.Ny - a.Ny * b.Nx;
                if (Math.Abs(det) < 1e-14) return false;
                double ca = a.C + a.Sp * t, cb = b.C + b.Sp * t;
                x = (ca * b.Ny - a.Ny * cb) / det;
                y = (a.Nx * cb - ca * b.Nx) / det;
                return true;
            }

            /// <summary>
            /// True when v's position at t is within 0.01 of (x,y) (squared 1e-4). When Pos fails
            /// because v's edges are parallel, it instead tests whether (x,y) lies within 1e-4 of
            /// L's offset line at t.
            /// </summary>
            private static bool Near(Ed[] e, Kv v, double t, double x, double y)
            {
                double ox, oy;
                if (Pos(e, v, t, out ox, out oy))
                {
                    double dx = ox - x, dy = oy - y;
                    return dx * dx + dy * dy < 1e-4;
                }
                double o = e[v.L].Nx * x + e[v.L].Ny * y - (e[v.L].C + e[v.L].Sp * t);
                return Math.Abs(o) < 1e-4;
            }

            /// <summary>
            /// Finds where and when vertices a and b coincide. When neither is free, the offset
            /// lines of a.L, a.R and b.R are solved together and b.L is not used. Otherwise each
            /// vertex moves at constant velocity: its position at T0 is pulled back to time 0, and
            /// t comes from the offset between the two start points projected on their velocity
            /// difference. The result counts only if both positions at t agree within 0.001.
            /// </summary>
            private static bool Meet(Ed[] e, Kv a, Kv b, out double x, out double y, out double t)
            {
                x = y = t = 0;
                if (!a.Free && !b.Free) return Meet3(e, a.L, a.R, b.R, out x, out y, out t);
                double ax, ay, bx, by;
                if (!Pos(e, a, a.T0, out ax, out ay)) return false;
                if (!Pos(e, b, b.T0, out bx, out by)) return false;
                double va_x, va_y, vb_x, vb_y;
                Vel(e, a, out va_x, out va_y);
                Vel(e, b, out vb_x, out vb_y);
                ax -= va_x * a.T0; ay -= va_y * a.T0;
                bx -= vb_x * b.T0; by -= vb_y * b.T0;
                double dx = ax - bx, dy = ay - by;
                double dvx = vb_x - va_x, dvy = vb_y - va_y;
                double dd = dvx * dvx + dvy * dvy;
                // Equal velocities give no single meeting time.
                if (dd < 1e-18) return false;
                t = -(dx * dvx + dy * dvy) / dd;
                x = ax + va_x * t; y = ay + va_y * t;
                double rdx = x - (bx + vb_x * t), rdy = y - (by + vb_y * t);
                return rdx * rdx + rdy * rdy < 1e-6;
            }

            /// <summary>
            /// A free vertex returns its stored vector. Otherwise this is the time derivative of
            /// Off2's solution, which is Cramer's rule with C replaced by Sp, and parallel edges
            /// give zero. Normals (1,0) and (0,1), both at speed 1, give velocity (1,1).
            /// </summary>
            private static void Vel(Ed[] e, Kv v, out double vx, out double vy)
            {
                vx = vy = 0;
                if (v.Free) { vx = v.Vx; vy = v.Vy; return; }
                double det = e[v.L].Nx * e[v.R].Ny - e[v.L].Ny * e[v.R].Nx;
                if (Math.Abs(det) < 1e-14) return;
                vx = (e[v.L].Sp * e[v.R].Ny - e[v.L].Ny * e[v.R].Sp) / det;
                vy = (e[v.L].Nx * e[v.R].Sp - e[v.L].Sp * e[v.R].Nx) / det;
            }

            /// <summary>
            /// Solves Nx·x + Ny·y − Sp·t = C for three edges at once by Cramer's rule. The result
            /// is the point and time where all three offset lines pass through one spot. A
            /// determinant below 1e-14 returns false.
            /// </summary>
            private static bool Meet3(Ed[] e, int i, int j, int k, out double x, out double y, out double t)
            {
                t = y = x = 0;
                double det = Det3(e[i].Nx, e[i].Ny, -e[i].Sp,
                                  e[j].Nx, e[j].Ny, -e[j].Sp,
                                  e[k].Nx, e[k].Ny, -e[k].Sp);
                if (Math.Abs(det) < 1e-14) return false;
                x = Det3(e[i].C, e[i].Ny, -e[i].Sp, e[j].C, e[j].Ny, -e[j].Sp, e[k].C, e[k].Ny, -e[k].Sp) / det;
                y = Det3(e[i].Nx, e[i].C, -e[i].Sp, e[j].Nx, e[j].C, -e[j].Sp, e[k].Nx, e[k].C, -e[k].Sp) / det;
                t = Det3(e[i].Nx, e[i].Ny, e[i].C, e[j].Nx, e[j].Ny, e[j].C, e[k].Nx, e[k].Ny, e[k].C) / det;
                return true;
            }

            /// <summary>
            /// Determinant of the 3×3 matrix with rows (a,b,c), (d,e,f) and (g,h,i), expanded along
            /// the first row.
            /// </summary>
            private static double Det3(double a, double b, double c, double d, double e, double f,
                                       double g, double h, double i)
            {
                return a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
            }
            #endregion

            #region Recovery + ring building
            private static void EmitStoredRidges(
    Dictionary<long, List<V>> ridges,
    List<Seg> segs,
    Ed[] e,
    double[] px,
    double[] py,
    int n)
            {
                // Emits a segment between each pair of consecutive points stored
                // for a ridge pair by NoteRidge.
                foreach (KeyValuePair<long, List<V>> kv in ridges)
                {
                    double tx, ty;
                    // The key holds one edge index in its upper 32 bits and the other in its lower
                    // 32 bits; pairs with an index outside 0..n-1 are skipped.
                    int a = (int)(kv.Key >> 32), b = (int)(kv.Key & 0xFFFFFFFFL);
                    if (a < 0 || b < 0 || a >= n || b >= n) continue;

                    // The copy leaves the stored list's order untouched. Unique removes only
                    // near-duplicates that are adjacent in recording order.
                    List<V> clean = Unique(new List<V>(kv.Value));
                    if (clean.Count < 2) continue;

                    // Points are ordered along edge a's normal turned a quarter-turn
                    // counter-clockwise, with X breaking ties, so consecutive points form the
                    // ridge's pieces.
                    tx = -e[a].Ny;
                    ty = e[a].Nx;
                    clean.Sort((p, q) =>
                    {
                        double pa = p.X * tx + p.Y * ty;
                        double pb = q.X * tx + q.Y * ty;
                        int r = pa.CompareTo(pb);
                        if (r != 0) return r;
                        return p.X.CompareTo(q.X);
                    });

                    for (int i = 0; i + 1 < clean.Count; i++)
                    {
                        V p = clean[i];
                        V q = clean[i + 1];

                        double sx = q.X - p.X, sy = q.Y - p.Y;
                        // Pieces shorter than about 1e-5 are dropped.
                        if (sx * sx + sy * sy < 1e-10) continue;

                        // Both ends and the segment itself must lie inside the polygon.
                        if (!InPoly(p.X, p.Y, px, py, n) || !InPoly(q.X, q.Y, px, py, n)) continue;

                        if (!SegIn(p.X, p.Y, q.X, q.Y, px, py, n)) continue;

                        // The piece is tagged with both edges as its faces, so the face builders
                        // for either edge pick it up.
                        segs.Add(new Seg(
                            p.X, p.Y, p.T,
                            q.X, q.Y, q.T,
                            a, b));
                    }
                }
            }

            /// <summary>
            /// Builds the outline of one eave edge's face from the segments tagged with that face.
            /// Candidates are the eave ends at time 0 and both ends of each tagged segment. The
            /// kept points are ordered, passed through DropCol and trimmed wherever a ring edge
            /// leaves the polygon. A zero-length eave gives an empty ring.
            /// </summary>
            private static List<V> LavFaceRingFromSegs(List<Seg> segs, int face, Ed edge, double[] px, double[] py, int n)
            {
                double elen = Math.Sqrt((edge.Bx - edge.Ax) * (edge.Bx - edge.Ax) + (edge.By - edge.Ay) * (edge.By - edge.Ay));
                if (elen < 1e-12) return new List<V>();
                double txu = (edge.Bx - edge.Ax) / elen, tyu = (edge.By - edge.Ay) / elen;
                var ring = new List<V>();
                Action<double, double, double> add = (x, y, t) =>
                {
                    if (!InPoly(x, y, px, py, n)) return;
                    // cur is the signed offset from the eave's base line; a point behind it is
                    // rejected, and a time differing from cur by more than 0.05 is replaced by
                    // cur.
                    double cur = edge.Nx * x + edge.Ny * y - edge.C;
                    if (cur < -1e-6) return; // behind the eave edge
                    if (Math.Abs(cur - t) > 0.05) t = cur;
                    if (Math.Abs(cur - t) > 0.05) return;
                    double along = (x - edge.Ax) * txu + (y - edge.Ay) * tyu;
                    // A point may overhang each eave end by at most its offset cur: for an eave of
                    // length 10 and cur = 2, along must lie between -2 and 12, with 1e-4 slack.
                    if (along < -cur - 1e-4 || along > elen + cur + 1e-4) return;
                    // Points within 1e-8 of one already in the ring are not added again.
                    for (int i = 0; i < ring.Count; i++)
                    {
                        double dx = ring[i].X - x, dy = ring[i].Y - y;
                        if (dx * dx + dy * dy < 1e-16) return;
                    }
                    ring.Add(new V(x, y, t));
                };
                // The eave ends enter with time 0, which LavOrderAlongEave uses to put them first.
                add(edge.Ax, edge.Ay, 0);
                add(edge.Bx, edge.By, 0);
                foreach (Seg s in segs)
                {
                    if (s.Fa != face && s.Fb != face) continue;
                    add(s.Ax, s.Ay, s.At);
                    add(s.Bx, s.By, s.Bt);
                }
                ring = LavOrderAlongEave(ring, edge.Ax, edge.Ay, edge.Bx, edge.By);
                ring = DropCol(ring);
                ring = LavEnsureRingInside(ring, px, py, n);
                return ring;
            }

            /// <summary>Orders ring points: those on the eave along the eave direction,
            /// then the remaining points by decreasing position along the eave.
            /// </summary>
            private static List<V> LavOrderAlongEave(
                List<V> pts, double ax, double ay, double bx, double by)
            {
                double elen = Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
                if (elen < 1e-12) return pts;
                double tx = (bx - ax) / elen, ty = (by - ay) / elen;

                var at = new List<V>();
                var away = new List<V>();
                foreach (V v in pts)
                {
                    // Points with time below 1e-8, such as the two eave ends, count as on the
                    // eave.
                    if (v.T < 1e-8) at.Add(v);   // on the eave
                    else away.Add(v);
                }

                at.Sort((p, q) => ((p.X - ax) * tx + (p.Y - ay) * ty)
                    .CompareTo((q.X - ax) * tx + (q.Y - ay) * ty));

                // Off the eave: by position along the eave, decreasing. Ties are
                // broken by arrival time, depending on which half of the eave they lie.
                away.Sort((p, q) =>
                {
                    double u = (p.X - ax) * tx + (p.Y - ay) * ty;
                    double v = (q.X - ax) * tx + (q.Y - ay) * ty;
                    if (Math.Abs(u - v) > 1e-8)
                        return v.CompareTo(u);
                    double mid = 0.5 * elen;
                    // For an eave of length 10, two points tied at along 7 lie in the far half and
                    // go in order of rising time, while two tied at along 3 go in order of falling
                    // time. Times therefore rise on the B half and fall on the A half.
                    if (0.5 * (u + v) >= mid)
                        return p.T.CompareTo(q.T);
                    return q.T.CompareTo(p.T);
                });

                var outV = new List<V>(at.Count + away.Count);
                outV.AddRange(at);
                outV.AddRange(away);
                return outV;
            }

            /// <summary>
            /// Repeatedly removes one ring point that makes a ring edge leave the polygon, at most
            /// 48 times and never below three points. For each failing edge, the endpoint with the
            /// larger time is the candidate, and eave points (time below 1e-8) are never chosen.
            /// The highest-time candidate over the whole ring is removed each pass. The list is
            /// changed in place and also returned.
            /// </summary>
            private static List<V> LavEnsureRingInside(List<V> ring, double[] px, double[] py, int n)
            {
                int guard = 0;
                while (ring.Count > 3 && guard++ < 48)
                {
                    int worstI = -1;
                    double worstT = -1;
                    for (int i = 0; i < ring.Count; i++)
                    {
                        int j = (i + 1) % ring.Count;
                        if (LavSegmentInsidePoly(ring[i].X, ring[i].Y, ring[j].X, ring[j].Y, px, py, n))
                            continue;
                        // Times 0 and 2.5 make the 2.5 point the candidate; when both times are
                        // near 0 the edge is skipped.
                        int far = ring[i].T >= ring[j].T ? i : j;
                        if (ring[far].T < 1e-8)
                            far = ring[i].T < 1e-8 ? j : i;
                        if (ring[far].T < 1e-8) continue;
                        if (ring[far].T > worstT)
                        {
                            worstT = ring[far].T;
                            worstI = far;
                        }
                    }
                    if (worstI < 0) break;
                    ring.RemoveAt(worstI);
                }
                return ring;
            }

            /// <summary>
            /// Only the points at 1/5, 2/5, 3/5 and 4/5 of the segment are tested; the endpoints
            /// are not.
            /// </summary>
            private static bool LavSegmentInsidePoly(
                double x0, double y0, double x1, double y1, double[] px, double[] py, int n)
            {
                for (int i = 1; i <= 4; i++)
                {
                    double s = i / 5.0;
                    double x = x0 + s * (x1 - x0);
                    double y = y0 + s * (y1 - y0);
                    if (!InPoly(x, y, px, py, n)) return false;
                }
                return true;
            }

            /// <summary>
            /// Builds the face ring for a group of polygon edges that share one face:
            /// the plain walk from the first edge, or for several edges the largest
            /// valid ring walked from either end of any group edge.
            /// </summary>
            private static List<V> FaceCycleGroup(
                List<Seg> segs, List<int> group, double[] px, double[] py, int n)
            {
                // sg and adj are parallel lists, with adj[i] holding point i's neighbours. Each
                // group edge runs from polygon vertex e to vertex (e+1) mod n, and the first group
                // edge supplies the walk's start and second point.
                var sg = new List<V>();
                var adj = new List<List<int>>();
                int si = -1, sj = -1;
                for (int k = 0; k < group.Count; k++)
                {
                    int e = group[k];
                    int i0 = Weld(sg, adj, px[e], py[e], 0);
                    int i1 = Weld(sg, adj, px[(e + 1) % n], py[(e + 1) % n], 0);
                    Link(adj, i0, i1);
                    if (si < 0) { si = i0; sj = i1; }
                }
                // Segments tagged with any group face are welded in; a segment whose ends weld to
                // one point adds no link.
                foreach (Seg s in segs)
                {
                    bool mine = false;
                    for (int k = 0; k < group.Count; k++)
                        if (s.Fa == group[k] || s.Fb == group[k]) { mine = true; break; }
                    if (!mine) continue;
                    int a = Weld(sg, adj, s.Ax, s.Ay, s.At);
                    int b = Weld(sg, adj, s.Bx, s.By, s.Bt);
                    if (a != b) Link(adj, a, b);
                }
                // Only an empty group leaves si unset.
                if (si < 0) return new List<V>();

                List<V> closedLoop = Walk(sg, adj, si, sj);
                if (group.Count <= 1)
                    return closedLoop.Count >= 3 ? closedLoop : WalkAny(sg, adj, si);

                // The first walk competes without trimming, while the other candidates pass
                // through LavEnsureRingInside first.
                List<V> best = closedLoop.Count >= 3 ? closedLoop : new List<V>();
                double bestArea = best.Count >= 3 ? Math.Abs(AreaV(best)) : 0;

                // Each group edge is walked in both directions, because the turn rule can give a
                // different ring each way; the larger absolute area wins.
                for (int k = 0; k < group.Count; k++)
                {
                    int edge = group[k];
                    int v0 = FindWeld(sg, px[edge], py[edge]);
                    int v1 = FindWeld(sg, px[(edge + 1) % n], py[(edge + 1) % n]);
                    if (v0 < 0 || v1 < 0) continue;
                    TryCandidateRing(sg, adj, px, py, n, v0, v1,
                        ref best, ref bestArea);
                    TryCandidateRing(sg, adj, px, py, n, v1, v0,
                        ref best, ref bestArea);
                }
                if (best.Count >= 3) return best;
                List<V> fallback = WalkAny(sg, adj, si);
                return fallback.Count >= 3 ? fallback
                    : new List<V>(); // no closed face: caller skips it, never invent one
            }

            /// <summary>
            /// Finds an existing welded point within 1e-4 of (x,y) without adding one, returning −1
            /// when none matches.
            /// </summary>
            private static int FindWeld(List<V> pts, double x, double y)
            {
                for (int i = 0; i < pts.Count; i++)
                {
                    double dx = pts[i].X - x, dy = pts[i].Y - y;
                    if (dx * dx + dy * dy <= 1e-8) return i;
                }
                return -1;
            }

            /// <summary>Walks a ring from start to second and keeps it as best if its area is larger.</summary>
            private static void TryCandidateRing(
                List<V> pts, List<List<int>> adj, double[] px, double[] py, int n,
                int start, int second, ref List<V> best, ref double bestArea)
            {
                List<V> ring = Walk(pts, adj, start, second);
                ring = LavEnsureRingInside(ring, px, py, n);
                if (ring.Count < 3) return;
                double a = Math.Abs(AreaV(ring));
                // Only a strictly larger area replaces best, so on a tie the earlier ring is kept.
                if (a <= bestArea) return;
                bestArea = a;
                best = ring;
            }

            /// <summary>
            /// Builds one face's outline from its eave (ax,ay)–(bx,by) and the segments tagged with
            /// that face. The points are welded into a graph and the walk starts along the eave. If
            /// that walk does not close with at least three points, a walk from the start along its
            /// first-listed neighbour is used instead.
            /// </summary>
            private static List<V> FaceCycle(List<Seg> segs, int face,
                double ax, double ay, double bx, double by)
            {
                var pts = new List<V>();
                var adj = new List<List<int>>();
                int start = Weld(pts, adj, ax, ay, 0);
                int second = Weld(pts, adj, bx, by, 0);
                Link(adj, start, second);
                foreach (Seg s in segs)
                {
                    if (s.Fa != face && s.Fb != face) continue;
                    int a = Weld(pts, adj, s.Ax, s.Ay, s.At);
                    int b = Weld(pts, adj, s.Bx, s.By, s.Bt);
                    if (a != b) Link(adj, a, b);
                }
                // Walk as far as the segment geometry allows
                List<V> ring = Walk(pts, adj, start, second);
                return ring.Count >= 3 ? ring : WalkAny(pts, adj, start);
            }

            /// <summary>
            /// Returns the index of the point within 1e-4 (squared 1e-8) of (x,y). When none
            /// matches, it adds a new point with an empty neighbour list, which keeps pts and adj
            /// the same length. A merged point keeps the smaller time, so welding t = 1.5 onto a
            /// stored 2.0 stores 1.5.
            /// </summary>
            private static int Weld(List<V> pts, List<List<int>> adj, double x, double y, double t)
            {
                for (int i = 0; i < pts.Count; i++)
                {
                    double dx = pts[i].X - x, dy = pts[i].Y - y;
                    if (dx * dx + dy * dy <= 1e-8)
                    {
                        if (t < pts[i].T) pts[i] = new V(pts[i].X, pts[i].Y, t);
                        return i;
                    }
                }
                pts.Add(new V(x, y, t));
                adj.Add(new List<int>());
                return pts.Count - 1;
            }

            /// <summary>
            /// Adds an undirected link without creating duplicates.
            /// </summary>
            private static void Link(List<List<int>> adj, int a, int b)
            {
                if (!adj[a].Contains(b)) adj[a].Add(b);
                if (!adj[b].Contains(a)) adj[b].Add(a);
            }

            /// <summary>
            /// Traces a closed path from start through second, choosing each next point with
            /// PickLeft and never reusing an edge in either direction, since EdgeKey ignores order.
            /// The walk succeeds on returning to start after at least two other points: s, a, b,
            /// then s again gives [s, a, b]. It yields an empty list on a dead end.
            /// </summary>
            private static List<V> Walk(List<V> pts, List<List<int>> adj, int start, int second)
            {
                var ring = new List<V>();
                var used = new HashSet<long>();
                int prev = start, cur = second;
                ring.Add(pts[start]);
                used.Add(EdgeKey(start, second));
                for (int guard = 0; guard < pts.Count + 4; guard++)
                {
                    ring.Add(pts[cur]);
                    if (cur == start && ring.Count > 3) { ring.RemoveAt(ring.Count - 1); return Unique(ring); }
                    int next = PickLeft(pts, adj, prev, cur, used);
                    if (next < 0) break;
                    used.Add(EdgeKey(cur, next));
                    prev = cur; cur = next;
                }
                // When the step guard runs out, the ring is kept only if the last point reached is
                // start.
                return ring.Count >= 3 && cur == start ? Unique(ring) : new List<V>();
            }

            /// <summary>
            /// A point with no links gives an empty ring.
            /// </summary>
            private static List<V> WalkAny(List<V> pts, List<List<int>> adj, int start)
            {
                if (adj[start].Count == 0) return new List<V>();
                return Walk(pts, adj, start, adj[start][0]);
            }

            /// <summary>
            /// Picks, among cur's unused links, the one reached first when turning
            /// counter-clockwise from the heading prev→cur. Straight ahead ranks 0, a 90° left turn
            /// ranks π/2 and a 90° right turn ranks 3π/2, so every left turn beats every right
            /// turn. Returns −1 when every link is used or has zero length.
            /// </summary>
            private static int PickLeft(List<V> pts, List<List<int>> adj, int prev, int cur, HashSet<long> used)
            {
                double dx = pts[cur].X - pts[prev].X, dy = pts[cur].Y - pts[prev].Y;
                double lp = Math.Sqrt(dx * dx + dy * dy);
                // Coincident prev and cur give no heading, so +x is used.
                if (lp < 1e-15) { dx = 1; dy = 0; lp = 1; }
                dx /= lp; dy /= lp;
                int best = -1; double bestAng = 1e30;
                foreach (int nxt in adj[cur])
                {
                    // Going back to prev is skipped unless it is cur's only link.
                    if (nxt == prev && adj[cur].Count > 1) continue;
                    long key = EdgeKey(cur, nxt);
                    if (used.Contains(key)) continue;
                    double ex = pts[nxt].X - pts[cur].X, ey = pts[nxt].Y - pts[cur].Y;
                    double le = Math.Sqrt(ex * ex + ey * ey);
                    if (le < 1e-15) continue;
                    ex /= le; ey /= le;
                    double crs = dx * ey - dy * ex, dt = dx * ex + dy * ey;
                    double ang = Math.Atan2(crs, dt);
                    if (ang < 0) ang += 2 * Math.PI;
                    // A reversal back along the same line is ranked last, which avoids taking
                    // it ahead of a real turn.
                    if (Math.Abs(crs) < 1e-12 && dt < 0) ang = 2 * Math.PI; // collinear back-tracking
                    if (ang < bestAng) { bestAng = ang; best = nxt; }
                }
                return best;
            }

            /// <summary>
            /// Packs the smaller index in the upper 32 bits and the larger in the lower, so (3,7)
            /// and (7,3) give the same key.
            /// </summary>
            private static long EdgeKey(int a, int b)
            {
                if (a > b) { int t = a; a = b; b = t; }
                return ((long)a << 32) | (uint)b;
            }

            /// <summary>
            /// Drops each point within 1e-8 of the point kept before it, then drops the last point
            /// if it repeats the first, so a closed ring never lists its start twice.
            /// </summary>
            private static List<V> Unique(List<V> ring)
            {
                var o = new List<V>();
                for (int i = 0; i < ring.Count; i++)
                {
                    if (o.Count > 0)
                    {
                        double dx = o[o.Count - 1].X - ring[i].X, dy = o[o.Count - 1].Y - ring[i].Y;
                        if (dx * dx + dy * dy < 1e-16) continue;
                    }
                    o.Add(ring[i]);
                }
                if (o.Count >= 2)
                {
                    double dx = o[0].X - o[o.Count - 1].X, dy = o[0].Y - o[o.Count - 1].Y;
                    if (dx * dx + dy * dy < 1e-16) o.RemoveAt(o.Count - 1);
                }
                return o;
            }
            #endregion
        }
    }
}
