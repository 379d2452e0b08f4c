/*
 * Turns the output of a wavefront (straight-skeleton) simulation into roof faces; a node's T is
 * its wavefront time and equals its signed offset from each edge line it lies on. The two-cycle
 * routines finish loops that have shrunk to one or two live vertices by adding their final
 * segments to segs and recording ridge nodes in a dictionary keyed by edge pair. The stitching
 * routines build an undirected graph from the segments bordering one face, or one coplanar group,
 * and walk it from an eave node (T near 0) back to itself. TryBuildOrthogonalHip is a separate
 * route for a footprint with one uniform slope: it collects skeleton nodes directly, builds one
 * face per eave edge, and keeps the result only when the face areas add up to the footprint area.
 * State is shared only through the lists and dictionaries the callers pass in.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    public static partial class RoofFootprintSolver
    {
        // ==================================================================
        // TWO-CYCLE TOPOLOGY
        // ==================================================================

        /// <summary>
        /// Finish the wavefront loops that have shrunk to one or two vertices.
        /// A single vertex gets its death arc. A pair gets the death arcs of both
        /// vertices, and ridge nodes are recorded for their opposite-normal edges.
        /// </summary>
        private static void TryFinishTwoCycle(List<SkVert> all, SkEdge[] edges,
                                              List<SkSeg> segs,
                                              Dictionary<long, List<SkNode>> ridges,
                                              double t)
        {
            // Marks every vertex already placed in a loop, so each loop is handled once rather
            // than once per member.
            HashSet<SkVert> seen = new HashSet<SkVert>();
            foreach (SkVert v in all)
            {
                if (!v.Alive || seen.Contains(v)) continue;
                List<SkVert> cyc = new List<SkVert>();
                // g caps the walk at all.Count + 2 steps, so a Next chain that never returns to v
                // still ends.
                SkVert w = v; int g = 0;
                do { cyc.Add(w); seen.Add(w); w = w.Next; }
                while (w != null && !Object.ReferenceEquals(w, v) && g++ < all.Count + 2);
                // A loop of one vertex, e.g. one whose Next is itself or null.
                if (cyc.Count == 1)
                {
                    SkVert lone = cyc[0];
                    double x1, y1;
                    // If no position at time t is found, the birth point is used; DeathArc then
                    // adds nothing because the two points coincide, and the vertex just dies.
                    if (!TryPos(edges, lone, t, out x1, out y1)) { x1 = lone.BirthX; y1 = lone.BirthY; }
                    DeathArc(segs, lone, x1, y1, t);
                    lone.Alive = false;
                    continue;
                }
                // Loops of three or more vertices stay alive here.
                if (cyc.Count != 2) continue;
                TryFinishTwoCycleVerts(cyc[0], cyc[1], edges, segs, ridges, t);
            }
        }

        private static void TryFinishTwoCycleVerts(SkVert a, SkVert b,
                                                   SkEdge[] edges,
                                                   List<SkSeg> segs,
                                                   Dictionary<long, List<SkNode>> ridges,
                                                   double t)
        {
            double xa, ya, xb, yb;
            if (!TryPos(edges, a, t, out xa, out ya)) { xa = a.BirthX; ya = a.BirthY; }
            if (!TryPos(edges, b, t, out xb, out yb)) { xb = b.BirthX; yb = b.BirthY; }
            // Each arc ends no earlier than its own vertex's birth time, so a segment never runs
            // backwards in time.
            double ta = Math.Max(t, a.BirthT), tb = Math.Max(t, b.BirthT);
            DeathArc(segs, a, xa, ya, ta);
            DeathArc(segs, b, xb, yb, tb);
            // Both end points are tried as ridge nodes; NoteRidge keeps only those that lie on
            // both edge planes at time t.
            NoteOppositePairs(ridges, a.Left, a.Right, b.Left, b.Right, xa, ya, t, edges);
            NoteOppositePairs(ridges, a.Left, a.Right, b.Left, b.Right, xb, yb, t, edges);
            // Also record each vertex's own edge pair at its end point; NoteRidge
            // keeps it only when the point lies on both edge planes.
            NoteRidge(ridges, a.Left,  a.Right, new SkNode(xa, ya, t), edges);
            NoteRidge(ridges, b.Left,  b.Right, new SkNode(xb, yb, t), edges);
            // Both vertices are retired, so the loop is gone from later passes over all.
            a.Alive = false;
            b.Alive = false;
        }

        /// <summary>One death arc from the vertex's birth point to (x, y, t);
        /// skipped when both points coincide.</summary>
        private static void DeathArc(List<SkSeg> segs, SkVert v, double x, double y, double t)
        {
            double dx = v.BirthX - x, dy = v.BirthY - y;
            // A squared distance below 1e-16 means the two points are within 1e-8 of each other.
            if (dx * dx + dy * dy < 1e-16) return;
            // The vertex's left and right edge indices become the segment's two faces, and the
            // stitching routines later select segments by these.
            segs.Add(new SkSeg(v.BirthX, v.BirthY, v.BirthT, x, y, t, v.Left, v.Right));
        }

        /// <summary>Opposite footprint normals (n_i = -n_j) = RIDGE.</summary>
        private static bool Opposite(SkEdge[] e, int i, int k)
        {
            // Negative indices mean no edge, and an edge never pairs with itself.
            if (i < 0 || k < 0 || i == k) return false;
            // A dot product below -0.999 means the normals are within about 2.6 degrees of
            // pointing in exactly opposite directions.
            return e[i].Nx * e[k].Nx + e[i].Ny * e[k].Ny < -0.999;
        }

        private static void NoteOppositePairs(Dictionary<long, List<SkNode>> ridges,
                                              int aL, int aR, int bL, int bR,
                                              double x, double y, double t,
                                              SkEdge[] edges)
        {
            // All six pairs of the four indices are tested; e.g. if aL and bR are opposite, a node
            // at (x, y, t) is filed under PairKey(aL, bR).
            int[] g = { aL, aR, bL, bR };
            for (int p = 0; p < 4; p++)
                for (int q = p + 1; q < 4; q++)
                    if (Opposite(edges, g[p], g[q]))
                        NoteRidge(ridges, g[p], g[q], new SkNode(x, y, t), edges);
        }

        // Records a ridge node for the edge pair (i, k), without duplicates.
        private static void NoteRidge(Dictionary<long, List<SkNode>> ridges,
                                      int i, int k, SkNode p, SkEdge[] edges)
        {
            if (i < 0 || k < 0 || i == k) return;
            // Only record a ridge node that lies ON both edge planes, so a valley's
            // collision node does not bleed into the ridge.
            if (edges != null)
            {
                // di and dk are the node's signed offsets from each edge line; a node on both
                // moving fronts at time T has di = dk = T, and this is checked to within 1e-3.
                double di = edges[i].Nx * p.X + edges[i].Ny * p.Y - edges[i].C;
                double dk = edges[k].Nx * p.X + edges[k].Ny * p.Y - edges[k].C;
                if (Math.Abs(di - p.T) > 1e-3 || Math.Abs(dk - p.T) > 1e-3) return;
            }
            // The key does not depend on order, so (i, k) and (k, i) share one list.
            long key = PairKey(i, k);
            List<SkNode> l;
            if (!ridges.TryGetValue(key, out l)) { l = new List<SkNode>(); ridges[key] = l; }
            // Duplicates are judged by x and y alone, within 1e-8; time is not compared.
            for (int j = 0; j < l.Count; j++)
            {
                double dx = l[j].X - p.X, dy = l[j].Y - p.Y;
                if (dx * dx + dy * dy < 1e-16) return;
            }
            l.Add(p);
        }

        private static long PairKey(int i, int k)
        {
            // The smaller index goes first, so (7, 3) and (3, 7) give the same key.
            if (i > k) { int tmp = i; i = k; k = tmp; }
            // The smaller index fills the high 32 bits and the larger the low 32; the uint cast
            // stops sign extension. E.g. (3, 7) gives 3 * 2^32 + 7 = 12884901895.
            return ((long)i << 32) | (uint)k;
        }

        private static void DecodePair(long key, out int a, out int b)
        {
            // Undoes PairKey for non-negative indices; a receives the smaller one.
            a = (int)(key >> 32); b = (int)(key & 0xffffffff);
        }

        // ==================================================================
        // ROOF-FACE STITCHING (per-face closed ring walking)
        // ==================================================================

        /// <summary>
        /// Live wavefront vertices whose right edge is k and whose next vertex
        /// is live with left edge k, i.e. the ends of edge k's current front.
        /// </summary>
        private static IEnumerable<SkVert> BoundsOf(List<SkVert> all, int k)
        {
            // Yields v, the vertex on the left end of edge k's front; if edge k has front pieces
            // in more than one loop, more than one vertex is yielded.
            foreach (SkVert v in all)
                if (v.Alive && v.Right == k && v.Next != null && v.Next.Alive
                    && v.Next.Left == k)
                    yield return v;
        }

        private static List<SkNode> UniqueSort(List<SkNode> pts)
        {
            // Points within 1e-8 of an earlier point are dropped, keeping the first; the check is
            // quadratic in the point count.
            List<SkNode> u = new List<SkNode>();
            foreach (SkNode p in pts)
            {
                bool dup = false;
                for (int i = 0; i < u.Count && !dup; i++)
                {
                    double dx = u[i].X - p.X, dy = u[i].Y - p.Y;
                    if (dx * dx + dy * dy < 1e-16) dup = true;
                }
                if (!dup) u.Add(p);
            }
            // Sorted by X, with ties broken by Y.
            u.Sort((p, q) => { int c = p.X.CompareTo(q.X); return c != 0 ? c : p.Y.CompareTo(q.Y); });
            return u;
        }

        // Two edge-planes denote the SAME infinite plane only when their normals
        // are parallel AND their offsets match.
        private static bool SameSkPlane(SkEdge a, SkEdge b)
        {
            // A dot product of at least 0.999999 allows the normals to differ by about 0.08
            // degrees.
            if (a.Nx * b.Nx + a.Ny * b.Ny < 0.999999) return false;
            // The offsets C must also agree, so parallel edges that lie on different lines do not
            // count as the same plane.
            return Math.Abs(a.C - b.C) < 1e-6;
        }

        private static bool SegOnEaves(SkSeg s, List<int> group)
        {
            for (int i = 0; i < group.Count; i++)
            {
                int k = group[i];
                // A segment belongs to the group if either of its two faces is any edge in the
                // group.
                if (s.Fa == k || s.Fb == k) return true;
            }
            return false;
        }

        /// <summary>
        /// Angle-sorted walk over every segment whose Fa OR Fb is in the
        /// coplanar eave group, starting from an eave node, returning the closed
        /// ring or an empty list.
        /// </summary>
        private static List<SkNode> StitchFaceGroup(List<SkSeg> segs, List<int> group)
        {
            // Endpoints get their keys from AddNode; a segment whose two ends get the same key is
            // skipped, so the graph has no self-loops. Links are added in both directions, so the
            // adjacency is undirected.
            Dictionary<long, SkNode> nodes = new Dictionary<long, SkNode>();
            Dictionary<long, List<long>> adj = new Dictionary<long, List<long>>();
            for (int k = 0; k < segs.Count; k++)
            {
                SkSeg s = segs[k];
                if (!SegOnEaves(s, group)) continue;
                long ka = AddNode(nodes, s.Ax, s.Ay, s.At);
                long kb = AddNode(nodes, s.Bx, s.By, s.Bt);
                if (ka == kb) continue;
                Link(adj, ka, kb);
                Link(adj, kb, ka);
            }
            // Fewer than three nodes cannot bound a face.
            if (nodes.Count < 3) return new List<SkNode>();
            // OUTER boundary only: start from a node with eave elevation ~0, and
            // prefer a neighbour that is also on the eave.
            long start = -1, second = -1;
            foreach (KeyValuePair<long, SkNode> kv in nodes)
            {
                if (kv.Value.T > 1e-9) continue; // eave seeds always have T == 0
                List<long> nb; if (!adj.TryGetValue(kv.Key, out nb) || nb.Count == 0) continue;
                start = kv.Key;
                // An eave neighbour is preferred, so the first step runs along the eave line.
                for (int i = 0; i < nb.Count; i++)
                {
                    SkNode p; if (!nodes.TryGetValue(nb[i], out p)) continue;
                    if (p.T < 1e-9) { second = nb[i]; break; }
                }
                if (second < 0) second = nb[0];
                break;
            }
            // With no usable eave node, the walk starts at the first node in the dictionary; if
            // that node has no neighbours, second stays -1 and the result is empty.
            if (start < 0)
                foreach (KeyValuePair<long, SkNode> kv in nodes)
                { start = kv.Key; { List<long> nb; if (adj.TryGetValue(start, out nb) && nb.Count > 0) second = nb[0]; } break; }
            if (start < 0 || second < 0) return new List<SkNode>();
            List<SkNode> ring = new List<SkNode>();
            HashSet<long> used = new HashSet<long>();
            long prev = start, cur = second;
            ring.Add(nodes[start]);
            // Marking the first edge as used stops the walk from coming straight back along it.
            used.Add(EdgeId(start, second));
            // The walk takes at most nodes.Count + 4 steps, which is enough for a simple ring
            // through every node.
            int guard = nodes.Count + 4;
            while (guard-- > 0)
            {
                ring.Add(nodes[cur]);
                // Count > 3 means at least start, two other nodes and start again (a triangle);
                // the repeated start is then dropped.
                if (cur == start && ring.Count > 3)
                {
                    ring.RemoveAt(ring.Count - 1);
                    return ring;
                }
                long next = PickLeftSk(nodes, adj, prev, cur, used);
                if (next < 0) break;
                used.Add(EdgeId(cur, next));
                prev = cur; cur = next;
            }
            // A dead end or running out of steps gives an empty list, unless the walk happens to
            // stand on start.
            return ring.Count >= 3 && cur == start ? ring : new List<SkNode>();
        }

        /// <summary>Picks the unused neighbour with the smallest turn angle in
        /// (0, 2 pi]; going straight on counts as a full turn.</summary>
        private static long PickLeftSk(Dictionary<long, SkNode> nodes,
                                       Dictionary<long, List<long>> adj,
                                       long prev, long cur, HashSet<long> used)
        {
            SkNode a = nodes[prev];
            SkNode b = nodes[cur];
            // Unit vector of the incoming step; if prev and cur coincide, +x is used as the
            // heading.
            double ux = b.X - a.X, uy = b.Y - a.Y;
            double ul = Math.Sqrt(ux * ux + uy * uy);
            if (ul < 1e-15) { ux = 1; uy = 0; ul = 1; }
            ux /= ul; uy /= ul;
            List<long> nbrs;
            if (!adj.TryGetValue(cur, out nbrs)) return -1;
            long best = -1;
            double bestAng = 1e100;
            for (int i = 0; i < nbrs.Count; i++)
            {
                long nb = nbrs[i];
                if (nb == prev && nbrs.Count > 1) continue;          // avoid U-turn
                long eid = EdgeId(cur, nb);
                if (used.Contains(eid)) continue;
                SkNode c = nodes[nb];
                double vx = c.X - b.X, vy = c.Y - b.Y;
                double vl = Math.Sqrt(vx * vx + vy * vy);
                // Neighbours at the same spot as cur give no direction and are skipped.
                if (vl < 1e-15) continue;
                vx /= vl; vy /= vl;
                // The turn is measured counterclockwise from the heading and mapped to [0, 2 pi);
                // e.g. with a +x heading, a neighbour straight up gives pi/2 and one straight down
                // gives 3 pi/2, so the sharpest left turn wins.
                double crs = ux * vy - uy * vx;
                double dot = ux * vx + uy * vy;
                double ang = Math.Atan2(crs, dot);
                if (ang < 0) ang += 2 * Math.PI;
                if (ang < 1e-12) ang = 2 * Math.PI;                  // continuing the incoming line
                if (ang < bestAng) { bestAng = ang; best = nb; }
            }
            // Returns -1 when every neighbour is used, is a U-turn, or has zero length.
            return best;
        }

        /// <summary>Walks the segments bordering one face, starting from an eave
        /// node and taking the first unused, non-returning neighbour each step;
        /// returns the ring only if it closes.</summary>
        private static List<SkNode> StitchFace(List<SkSeg> segs, int face)
        {
            // Builds the same undirected graph as StitchFaceGroup, but only from the segments on
            // one face index.
            Dictionary<long, SkNode> nodes = new Dictionary<long, SkNode>();
            Dictionary<long, List<long>> adj = new Dictionary<long, List<long>>();
            foreach (SkSeg s in segs)
            {
                if (s.Fa != face && s.Fb != face) continue;
                long ka = AddNode(nodes, s.Ax, s.Ay, s.At);
                long kb = AddNode(nodes, s.Bx, s.By, s.Bt);
                if (ka == kb) continue;
                Link(adj, ka, kb);
                Link(adj, kb, ka);
            }
            if (nodes.Count < 3) return new List<SkNode>();
            long start = -1;
            foreach (KeyValuePair<long, SkNode> kv in nodes)
            {
                if (kv.Value.T > 1e-9) continue;
                List<long> nb;
                if (adj.TryGetValue(kv.Key, out nb) && nb.Count > 0) { start = kv.Key; break; }
            }
            // If no eave node has neighbours, the first node in the dictionary is used.
            if (start < 0)
                foreach (KeyValuePair<long, SkNode> kv in nodes) { start = kv.Key; break; }
            List<SkNode> ring = new List<SkNode>();
            HashSet<long> used = new HashSet<long>();
            // prev starts at -1, so the first step may take any neighbour.
            long cur = start, prev = -1;
            for (int guard = 0; guard < nodes.Count + 2; guard++)
            {
                ring.Add(nodes[cur]);
                List<long> nbrs;
                if (!adj.TryGetValue(cur, out nbrs) || nbrs.Count == 0) break;
                long next = -1;
                // The first usable neighbour in adjacency order is taken, not the one with the
                // sharpest turn, so at a branching node the ring depends on the order in which
                // links were added.
                foreach (long nb in nbrs)
                {
                    if (nb == prev) continue;
                    long eid = EdgeId(cur, nb);
                    if (used.Contains(eid)) continue;
                    next = nb;
                    used.Add(eid);
                    break;
                }
                if (next < 0) break;
                prev = cur; cur = next;
                // The walk stops on reaching start without adding it again, so each ring node
                // appears once.
                if (cur == start) break;
            }
            // nodes.Count + 2 steps bound the walk; an open path gives an empty list.
            return ring.Count >= 3 && cur == start ? ring : new List<SkNode>();
        }

        // ==================================================================
        // SETUP + MOTION INIT
        // ==================================================================

        /// <summary>Adjacent edges with parallel normals have no finite bisector
        /// velocity: the vertex is marked free and moves along the left normal,
        /// or stays put when the normals are opposite.</summary>
        private static void InitSkMotion(SkVert nv, SkEdge[] edges)
        {
            // A vertex without both a left and a right edge is left as it is.
            if (nv.Left < 0 || nv.Right < 0) return;
            double cross = edges[nv.Left].Nx * edges[nv.Right].Ny - edges[nv.Left].Ny * edges[nv.Right].Nx;
            double dot = edges[nv.Left].Nx * edges[nv.Right].Nx + edges[nv.Left].Ny * edges[nv.Right].Ny;
            // Non-parallel normals give a finite bisector velocity, which is set outside this
            // method.
            if (Math.Abs(cross) >= 1e-12) return;
            nv.FreeVel = true;
            // Opposite normals: the vertex stays put. Parallel normals in the same direction
            // (collinear edges): it moves at unit speed along the shared normal, in step with both
            // fronts.
            if (dot < -0.999) { nv.Vx = 0; nv.Vy = 0; }
            else { nv.Vx = edges[nv.Left].Nx; nv.Vy = edges[nv.Left].Ny; }
        }

        private static bool TryBuildOrthogonalHip(double[] px, double[] py, int n,
                                                  bool[] has, double[] tan,
                                                  SkEdge[] edges, double baseZ,
                                                  List<Face> faces)
        {
            // At least four sides are needed, and exactly one SkEdge per side.
            if (n < 4 || edges == null || edges.Length != n) return false;
            for (int i = 0; i < n; i++)
            {
                // Every side must have a slope, and all slopes must equal the first to within
                // 1e-8; otherwise this route returns false.
                if (!has[i]) return false;
                if (Math.Abs(tan[i] - tan[0]) > 1e-8) return false;
            }

            double maxT = 0;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                double sdx = px[j] - px[i], sdy = py[j] - py[i];
                maxT += Math.Sqrt(sdx * sdx + sdy * sdy);
            }
            // Half the perimeter is a generous upper bound on skeleton time; e.g. a 10 by 4
            // rectangle gives maxT 14, while its real peak is at time 2.
            maxT *= 0.5;

            List<SkNode> skel = new List<SkNode>();
            // add keeps only points inside the footprint with time in [-1e-8, maxT]. Its
            // generators are the seed plus every edge plane that strictly passes through the
            // point, and interior points need at least three. A point within 1e-7 of a kept node
            // is merged into it: the generators are combined and the first position and time are
            // kept.
            var add = new Action<double, double, double, int[]>((x, y, t, seed) =>
            {
                if (t < -1e-8 || t > maxT) return;
                if (!PointInPoly(x, y, px, py, n)) return;
                int[] inf = UnionGens(seed, CollectGensStrict(edges, n, x, y, t));
                if (t > 1e-8 && (inf == null || inf.Length < 3)) return;
                for (int i = 0; i < skel.Count; i++)
                {
                    double dx = skel[i].X - x, dy = skel[i].Y - y;
                    if (dx * dx + dy * dy < 1e-14)
                    {
                        skel[i] = new SkNode(skel[i].X, skel[i].Y, skel[i].T,
                            UnionGens(skel[i].G, inf));
                        return;
                    }
                }
                skel.Add(new SkNode(x, y, t, inf));
            });

            // Each corner is seeded at time 0 with its two adjacent edges, e.g. corner 0 gets
            // {n-1, 0}; time 0 skips the three-generator rule.
            for (int i = 0; i < n; i++) add(px[i], py[i], 0, new[] { (i - 1 + n) % n, i });

            for (int i = 0; i < n; i++)
            {
                double x, y, t; int j;
                // Where VertexFirstHit finds one, the hit point is added with the corner's two
                // edges and the hit edge j.
                if (!VertexFirstHit(edges, n, px, py, i,
                        out x, out y, out t, out j)) continue;
                int p = (i - 1 + n) % n;
                add(x, y, t, new[] { p, i, j });
            }

            // Every triple of edges is tried, and each test calls CloserOther, so the cost grows
            // as the fourth power of n.
            for (int a = 0; a < n; a++)
                for (int b = a + 1; b < n; b++)
                    for (int c = b + 1; c < n; c++)
                    {
                        double mx, my, mt;
                        if (!TryMeet3(edges, a, b, c, out mx, out my, out mt)) continue;
                        if (mt < 1e-8 || mt > maxT) continue;
                        if (!PointInPoly(mx, my, px, py, n)) continue;
                        if (!OnEdgePlane(edges[a], mx, my, mt)
                            || !OnEdgePlane(edges[b], mx, my, mt)
                            || !OnEdgePlane(edges[c], mx, my, mt)) continue;
                        // Collinear edges are folded to the one nearest the point; a triple that
                        // folds onto fewer than three distinct edges is dropped.
                        int ca = CanonicalEdge(edges, n, a, mx, my, mt);
                        int cb = CanonicalEdge(edges, n, b, mx, my, mt);
                        int cc = CanonicalEdge(edges, n, c, mx, my, mt);
                        if (ca == cb || cb == cc || ca == cc) continue;
                        if (!StrictFront(edges[ca], mx, my)
                            || !StrictFront(edges[cb], mx, my)
                            || !StrictFront(edges[cc], mx, my)) continue;
                        // The point is rejected if another edge's front would reach it first,
                        // because it then does not lie on the skeleton.
                        if (CloserOther(edges, n, mx, my, mt, ca, cb, cc)) continue;
                        add(mx, my, mt, new[] { ca, cb, cc });
                    }

            // Runs after every triple has been tried and feeds its points through the same add
            // filter.
            ShootCollinearMerges(skel, edges, n, px, py, maxT, add);

            // One candidate face per eave edge i: the eave's two corners plus every interior
            // skeleton node for which OnFace(i) holds.
            List<Face> cand = new List<Face>();
            for (int i = 0; i < n; i++)
            {
                int j2 = (i + 1) % n;
                List<SkNode> ring = new List<SkNode>();
                ring.Add(new SkNode(px[i], py[i], 0));
                ring.Add(new SkNode(px[j2], py[j2], 0));
                foreach (SkNode q in skel)
                {
                    if (q.T < 1e-8) continue;
                    if (!q.OnFace(i)) continue;
                    ring.Add(q);
                }
                ring = UniqueNodes(ring);
                ring = OrderAlongEave(ring, px[i], py[i], px[j2], py[j2]);
                ring = DropColinearRing(ring);
                ring = EnsureRingInside(ring, px, py, n);
                // One degenerate face makes the whole build fail.
                if (ring.Count < 3) return false;
                // Rings with negative NodeArea are reversed, so all faces share one winding.
                if (NodeArea(ring) < 0) ring.Reverse();
                if (FaceWebsOutside(ring, px, py, n)) return false;

                var pts = new List<Vec3>(ring.Count);
                for (int k = 0; k < ring.Count; k++)
                {
                    // Height is baseZ plus the slope times the distance from the eave line,
                    // clamped at baseZ; e.g. tan 0.5 and distance 3 give baseZ + 1.5.
                    double di = edges[i].Nx * ring[k].X
                              + edges[i].Ny * ring[k].Y - edges[i].C;
                    if (di < 0) di = 0;
                    double z = baseZ + tan[i] * di;
                    if (z < baseZ) z = baseZ;
                    pts.Add(new Vec3(ring[k].X, ring[k].Y, z));
                }
                AddFacePolygon(cand, pts);
            }
            // The build fails unless one face per side reached cand.
            if (cand.Count != n) return false;
            double candArea = 0;
            for (int i = 0; i < cand.Count; i++)
                candArea += Math.Abs(FaceXyArea(cand[i]));
            double fpArea = Math.Abs(PolygonArea(px, py, n));
            // The total face area must be within 4% plus 0.25 of the footprint area; e.g. a
            // footprint of 100 accepts totals from 95.75 to 104.25.
            if (candArea > fpArea * 1.04 + 0.25) return false;
            if (candArea < fpArea * 0.96 - 0.25) return false;
            // faces is changed only once every check has passed.
            for (int i = 0; i < cand.Count; i++) faces.Add(cand[i]);
            return true;
        }

        private static double FaceXyArea(Face f)
        {
            if (f.Points == null || f.Points.Count < 3) return 0;
            // Shoelace sum in the XY plane with signed result; e.g. a counterclockwise unit square
            // gives 1.
            double s = 0;
            for (int i = 0; i < f.Points.Count; i++)
            {
                int j = (i + 1) % f.Points.Count;
                s += f.Points[i].X * f.Points[j].Y
                   - f.Points[j].X * f.Points[i].Y;
            }
            return 0.5 * s;
        }

        /// <summary>Edges whose plane passes through (x,y,t) and whose segment
        /// strictly fronts the point, each folded to its canonical collinear
        /// edge, without duplicates.</summary>
        private static int[] CollectGensStrict(SkEdge[] e, int n, double x, double y, double t)
        {
            List<int> list = new List<int>();
            for (int k = 0; k < n; k++)
            {
                if (!OnEdgePlane(e[k], x, y, t)) continue;
                int kk = CanonicalEdge(e, n, k, x, y, t);
                // A negative canonical index is skipped.
                if (kk < 0) continue;
                // The strict front test runs on the canonical edge, not on the edge whose plane
                // matched.
                if (!StrictFront(e[kk], x, y)) continue;
                bool dup = false;
                for (int i = 0; i < list.Count; i++) if (list[i] == kk) { dup = true; break; }
                if (!dup) list.Add(kk);
            }
            return list.ToArray();
        }

        /// <summary>Union of two generator lists, skipping negative indices and
        /// duplicates.</summary>
        private static int[] UnionGens(int[] a, int[] b)
        {
            // Order is kept: a's entries first, then b's new ones. Negatives and repeats are
            // dropped using a linear Contains check.
            List<int> list = new List<int>();
            if (a != null)
                for (int i = 0; i < a.Length; i++)
                    if (a[i] >= 0 && !list.Contains(a[i])) list.Add(a[i]);
            if (b != null)
                for (int i = 0; i < b.Length; i++)
                    if (b[i] >= 0 && !list.Contains(b[i])) list.Add(b[i]);
            return list.ToArray();
        }

        private static bool StrictFront(SkEdge e, double x, double y)
        {
            // Uses the influence test with the fixed value 1e-4 in place of a time.
            return InEdgeInfluence(e, x, y, 1e-4);
        }

        // Collinear pair: two generators of a skeleton node with IDENTICAL normals
        // and offsets share one plane. Shoot a ray from the node along the shared
        // normal and add the first point where it meets another edge's plane.
        private static void ShootCollinearMerges(List<SkNode> skel, SkEdge[] edges,
                                                int n, double[] px, double[] py,
                                                double maxT,
                                                Action<double, double, double, int[]> add)
        {
            // Snapshot of the count, so nodes that add appends during the loop are not shot from
            // in turn.
            int prior = skel.Count;
            for (int si = 0; si < prior; si++)
            {
                SkNode P = skel[si];
                if (P.G == null || P.G.Length < 3) continue;
                if (P.T < 1e-8) continue;
                for (int u = 0; u < P.G.Length; u++)
                    for (int v = u + 1; v < P.G.Length; v++)
                    {
                        int a = P.G[u], b = P.G[v];
                        // Only generator pairs with normals within 0.999 and offsets within 1e-3,
                        // i.e. sharing one plane, produce a ray.
                        double dt = edges[a].Nx * edges[b].Nx + edges[a].Ny * edges[b].Ny;
                        if (dt < 0.999) continue;
                        if (Math.Abs(edges[a].C - edges[b].C) > 1e-3) continue;
                        // Ray direction: the shared normal.
                        double dx = edges[a].Nx, dy = edges[a].Ny;
                        double bestInc = 1e100;
                        int bestE = -1;
                        double bestX = 0, bestY = 0, bestT = 0;
                        for (int e = 0; e < n; e++)
                        {
                            if (e == a || e == b) continue;
                            bool contains = false;
                            for (int q = 0; q < P.G.Length; q++)
                                if (P.G[q] == e) { contains = true; break; }
                            if (contains) continue;
                            // Along the ray, M = P + s*d at time P.T + s. Edge e's plane needs rP
                            // + s*nd = P.T + s, so s = (P.T - rP) / (nd - 1); e.g. nd = -1, rP = 5
                            // and P.T = 3 give s = 1, meeting at time 4.
                            double nd = edges[e].Nx * dx + edges[e].Ny * dy;
                            double den = nd - 1.0;              // slope 1
                            // When nd is 1, edge e's front moves with the ray and is never met.
                            if (Math.Abs(den) < 1e-12) continue;
                            double rP = edges[e].Nx * P.X + edges[e].Ny * P.Y - edges[e].C;
                            double inc = (P.T - rP) / den;
                            // Only the nearest crossing past 1e-6 is kept.
                            if (inc < 1e-6 || inc >= bestInc) continue;
                            double mx = P.X + inc * dx, my = P.Y + inc * dy;
                            double mt = P.T + inc;
                            if (mt > maxT) continue;
                            if (!PointInPoly(mx, my, px, py, n)) continue;
                            if (!OnEdgePlane(edges[a], mx, my, mt) || !OnEdgePlane(edges[e], mx, my, mt)) continue;
                            int ec = CanonicalEdge(edges, n, e, mx, my, mt);
                            // A collinear alias of a or b would just repeat the shared plane.
                            if (ec == a || ec == b) continue;
                            if (!InEdgeInfluence(edges[ec], mx, my, mt)) continue;
                            if (CloserOther(edges, n, mx, my, mt, a, b, ec)) continue;
                            bestInc = inc;
                            bestE = ec;
                            bestX = mx; bestY = my; bestT = mt;
                        }
                        if (bestE < 0) continue;
                        add(bestX, bestY, bestT, new[] { a, b, bestE });
                    }
            }
        }

        private static int CanonicalEdge(SkEdge[] e, int n, int cand,
                                          double x, double y, double t)
        {
            // Indices outside 0..n-1, negatives included, are returned unchanged.
            if (cand < 0 || cand >= n) return cand;
            int best = cand;
            double bestD = DistToSegment(e[cand], x, y);
            for (int k = 0; k < n; k++)
            {
                if (k == cand) continue;
                double dt = e[cand].Nx * e[k].Nx + e[cand].Ny * e[k].Ny;
                if (dt < 0.999) continue;
                // Edge k counts as collinear when its normal is within 0.999 of cand's and its
                // line passes within 1e-3 of cand's start point.
                double coff = Math.Abs(e[k].Nx * e[cand].Ax + e[k].Ny * e[cand].Ay - e[k].C);
                if (coff > 1e-3) continue;
                double dk = DistToSegment(e[k], x, y);
                // A rival must be closer by more than 1e-8, so cand wins ties.
                if (dk < bestD - 1e-8) { bestD = dk; best = k; }
            }
            return best;
        }

        private static double DistToSegment(SkEdge e, double x, double y)
        {
            double dx = e.Bx - e.Ax, dy = e.By - e.Ay;
            double len2 = dx * dx + dy * dy;
            // A zero-length edge is measured as distance to its start point.
            if (len2 < 1e-20)
            {
                double dxx = x - e.Ax, dyy = y - e.Ay;
                return Math.Sqrt(dxx * dxx + dyy * dyy);
            }
            // The projection parameter is clamped to [0, 1]; e.g. segment (0,0)-(10,0) and point
            // (12,3) give u = 1 and distance sqrt(13), about 3.61.
            double u = ((x - e.Ax) * dx + (y - e.Ay) * dy) / len2;
            if (u < 0) u = 0; if (u > 1) u = 1;
            double px = e.Ax + u * dx - x, py = e.Ay + u * dy - y;
            return Math.Sqrt(px * px + py * py);
        }

        private static bool CloserOther(SkEdge[] e, int n,
                                        double x, double y, double t, int a, int b, int c)
        {
            for (int d = 0; d < n; d++)
            {
                if (d == a || d == b || d == c) continue;
                double di = e[d].Nx * x + e[d].Ny * y - e[d].C;
                // Edges at or beyond time t (within 1e-4) do not reach the point earlier.
                if (di >= t - 1e-4) continue;
                // Edges with the point behind their line are ignored.
                if (di < -1e-6) continue;
                int k = CanonicalEdge(e, n, d, x, y, t);
                if (k == a || k == b || k == c) continue;
                // An edge whose front reaches the point sooner, at distance di, and whose segment
                // covers it, makes the point invalid.
                if (InEdgeInfluence(e[k], x, y, Math.Max(di, 0))) return true;
            }
            return false;
        }

        private static List<SkNode> EnsureRingInside(List<SkNode> ring, double[] px, double[] py, int n)
        {
            int guard = 0;
            // Keeps at least three nodes and removes at most 48.
            while (ring.Count > 3 && guard++ < 48)
            {
                int drop = -1;
                double dropT = -1;
                for (int i = 0; i < ring.Count; i++)
                {
                    int j = (i + 1) % ring.Count;
                    if (SegmentInsidePoly(ring[i].X, ring[i].Y,
                                          ring[j].X, ring[j].Y, px, py, n))
                        continue;
                    // An outside segment is blamed on its higher-time endpoint, never on an eave
                    // node (T near 0); a segment between two eave nodes is left alone.
                    int cand = ring[i].T >= ring[j].T ? i : j;
                    if (ring[cand].T < 1e-8)
                        cand = ring[i].T < 1e-8 ? j : i;
                    if (ring[cand].T < 1e-8) continue;
                    // Each pass drops only the highest node across all outside segments, then
                    // checks again.
                    if (ring[cand].T > dropT) { dropT = ring[cand].T; drop = cand; }
                }
                if (drop < 0) break;
                ring.RemoveAt(drop);
            }
            return ring;
        }

        private static bool FaceWebsOutside(List<SkNode> ring, double[] px, double[] py, int n)
        {
            for (int i = 0; i < ring.Count; i++)
            {
                int j = (i + 1) % ring.Count;
                // Called after EnsureRingInside, so any segment still outside rejects the face.
                if (!SegmentInsidePoly(ring[i].X, ring[i].Y,
                                       ring[j].X, ring[j].Y, px, py, n))
                    return true;
            }
            return false;
        }

        private static bool SegmentInsidePoly(double x0, double y0, double x1, double y1,
                                       double[] px, double[] py, int n)
        {
            // Only the four interior points at 0.2, 0.4, 0.6 and 0.8 are sampled; the endpoints
            // are not tested, so corners lying on the outline do not fail.
            for (int f = 1; f <= 4; f++)
            {
                double u = f / 5.0;
                double x = x0 + u * (x1 - x0);
                double y = y0 + u * (y1 - y0);
                if (!PointInPoly(x, y, px, py, n)) return false;
            }
            return true;
        }

        private static bool VertexVel(SkEdge[] e, int L, int R, out double vx, out double vy)
        {
            vx = vy = 0;
            double cross = e[L].Nx * e[R].Ny - e[L].Ny * e[R].Nx;
            if (Math.Abs(cross) < 1e-12) return false;
            // Solves v . N_L = 1 and v . N_R = 1, so the vertex stays on both fronts as they move
            // at unit speed; e.g. normals (1,0) and (0,1) give v = (1,1).
            vx = ((e[R].Ny - e[L].Ny) / cross);
            vy = ((e[L].Nx - e[R].Nx) / cross);
            // False for parallel normals or a near-zero velocity.
            return (Math.Abs(vx) + Math.Abs(vy)) > 1e-10;
        }
    }
}
