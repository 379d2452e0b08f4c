/*
 * Builds sloped roof faces over a 2D footprint polygon by simulating a straight-skeleton
 * wavefront, then checks and merges the result. LavHip.Build turns each footprint edge into an
 * offset line, keeps the moving corners in a circular linked list, and repeatedly applies the
 * earliest edge-collapse or split event, recording corner paths and ridge points as segments.
 * Those segments are then closed up and walked into one ring per sloped edge. Build only succeeds
 * when the total ring area stays close to the footprint area. The file's other static methods
 * merge coplanar output faces and score candidate face sets, keeping the best in a shared search
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace MIBEZO.Classes
{
    public static partial class RoofFootprintSolver
    {
        private static void CoalesceEmittedCoplanarFaces(List<Face> faces, int start, int n, bool[] has, double[] tan, double[] ex, double[] ey, double[] nx, double[] ny, double baseZ)
        {
            // Nothing to merge unless at least two faces were emitted from start onward and there
            // are three or more planes.
            if (faces == null || faces.Count <= start + 1 || n < 3) return;

            var pieces = new List<List<Vec2>>[n];
            for (int p = 0; p < n; p++) pieces[p] = new List<List<Vec2>>();

            for (int f = start; f < faces.Count; f++)
            {
                var xy = FaceToXy(faces[f]);
                if (xy == null || xy.Count < 3) continue;
                // Each emitted face is filed under the plane index that PlaneOwningFace assigns
                // it; faces with no valid, present owner are left out of the merge.
                int owner = PlaneOwningFace(faces[f], n, has, tan, ex, ey, nx, ny);
                if (owner < 0 || owner >= n || !has[owner]) continue;
                pieces[owner].Add(xy);
            }

            var outFaces = new List<Face>();
            var done = new bool[n];
            for (int p0 = 0; p0 < n; p0++)
            {
                if (!has[p0] || done[p0]) continue;
                var grp = new List<List<Vec2>>();
                int baseSlope = p0;
                // Collects every present plane that SameSlopePlane matches with p0 and marks it
                // done, so later p0 values skip it. baseSlope ends up as the last matching index,
                // and that plane lifts the merged rings.
                for (int p = 0; p < n; p++)
                {
                    if (!has[p]) continue;
                    if (p != p0 && !SameSlopePlane(tan, nx, ny, ex, ey, p0, p)) continue;
                    done[p] = true;
                    for (int k = 0; k < pieces[p].Count; k++) grp.Add(pieces[p][k]);
                    baseSlope = p;
                }
                if (grp.Count == 0) continue;
                // A single piece needs no union; if the union yields nothing, the unmerged pieces
                // are lifted instead.
                var merged = grp.Count == 1 ? grp : UnionPiecesClipper(grp);
                if (merged == null || merged.Count == 0) merged = grp;
                for (int k = 0; k < merged.Count; k++)
                {
                    var ring = DropColinear2(merged[k], 1e-8);
                    if (ring.Count < 3) continue;
                    // Rings are turned to positive signed area before lifting, so every emitted
                    // face has the same winding.
                    if (PolyArea2(ring) < 0) ring.Reverse();
                    EmitLifted(outFaces, ring, baseSlope, tan, ex, ey, nx, ny, baseZ);
                }
            }
            // With fewer than two merged faces the originals are kept and nothing is replaced.
            if (outFaces.Count < 2) return;
            // Replaces only the tail emitted from start onward; faces before start are untouched.
            faces.RemoveRange(start, faces.Count - start);
            for (int i = 0; i < outFaces.Count; i++) faces.Add(outFaces[i]);
        }

        public struct Vec3
        {
            public double X, Y, Z;
            public Vec3(double x, double y, double z) { X = x; Y = y; Z = z; }
        }

        private struct Vec2 { public double X, Y; public Vec2(double x, double y) { X = x; Y = y; } }

        private struct SkNode
        {
            public double X, Y, T;
            public int[] G;
            public SkNode(double x, double y, double t) { X = x; Y = y; T = t; G = null; }
            public SkNode(double x, double y, double t, int[] g) { X = x; Y = y; T = t; G = g; }
            /// <summary>
            /// True when f appears in G; a node with no G array belongs to no face.
            /// </summary>
            public bool OnFace(int f)
            {
                if (G == null) return false;
                for (int i = 0; i < G.Length; i++) if (G[i] == f) return true;
                return false;
            }
        }

        private struct SkSeg
        {
            public double Ax, Ay, At;
            public double Bx, By, Bt;
            public int Fa, Fb;
            public SkSeg(double ax, double ay, double at, double bx, double by, double bt, int fa, int fb)
            { Ax = ax; Ay = ay; At = at; Bx = bx; By = by; Bt = bt; Fa = fa; Fb = fb; }
        }

        private sealed class SkEdge
        {
            public double Nx, Ny, C, Sp;
            public double Ax, Ay, Bx, By;
        }

        private sealed class SkVert
        {
            public int Left, Right;
            public SkVert Prev, Next;
            public double BirthX, BirthY, BirthT;
            public bool Alive = true;
            public bool FreeVel;
            public double Vx, Vy;
        }

        private static partial class LavHip
        {
            /// <summary>
            /// Plane (edge) index of each face from the most recent Build call, in the order the
            /// faces were added.
            /// </summary>
            public static int[] LastPlanes;

            public static bool Build(double[] px, double[] py, int n, double[] sp,
                List<List<V>> faces, out string why)
            {
                why = "";
                // Each edge i runs from vertex i to vertex i+1 and gets its unit left normal, so
                // N·p = C is its line and N·p − C is the signed offset. For a counterclockwise
                // ring that normal points inward. A zero-length edge fails with "deg"; a missing
                // slope defaults to 1.0.
                var e = new Ed[n];
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    double dx = px[j] - px[i], dy = py[j] - py[i];
                    double L = Math.Sqrt(dx * dx + dy * dy);
                    if (L < 1e-9) { why = "deg"; return false; }
                    e[i] = new Ed { Nx = -dy / L, Ny = dx / L, Ax = px[i], Ay = py[i], Bx = px[j], By = py[j],
                        Sp = sp != null && i < sp.Length ? sp[i] : 1.0 };
                    e[i].C = e[i].Nx * px[i] + e[i].Ny * py[i];
                }

                // The footprint edges go in as height-0 segments whose only face is edge i (Fb =
                // −1), so each face ring can start from its own base edge.
                var segs = new List<Seg>();
                var ridges = new Dictionary<long, List<V>>();
                for (int i = 0; i < n; i++)
                    segs.Add(new Seg(px[i], py[i], 0, px[(i + 1) % n], py[(i + 1) % n], 0, i, -1));

                var all = new List<Kv>();
                Kv evHead = null, evTail = null;
                // Corner i lies between edge i−1 (L) and edge i (R); the corners are chained into
                // a circular doubly linked list in input order.
                for (int i = 0; i < n; i++)
                {
                    var v = NewVert(e, (i - 1 + n) % n, i, px[i], py[i], 0);
                    all.Add(v);
                    if (evTail != null) { evTail.Next = v; v.Prev = evTail; }
                    evTail = v;
                    if (evHead == null) evHead = v;
                }
                if (evHead == null || evTail == null) { why = "empty"; return false; }
                evTail.Next = evHead; evHead.Prev = evTail;

                double tNow = 0;
                int splits = 0;
                // Caps the number of events; for example n = 4 allows 96 steps.
                int guard = n * n + 80;
                for (int step = 0; step < guard; step++)
                {
                    if (!AnyAlive(all)) break;
                    double best = 1e100;
                    int bk = -1;
                    Kv ba = null, bb = null;
                    Kv vk = null;
                    int oppL = -1;
                    double bx = 0, by = 0, bt = 0;

                    // Edge events: each live corner and its live successor that share an edge (a.R
                    // == b.L). Meet gives the time when their paths cross. Times before tNow or
                    // above 1e8 are rejected, as are points outside the footprint or not near both
                    // corners. The earliest remaining one is kept.
                    for (int i = 0; i < all.Count; i++)
                    {
                        var a = all[i];
                        if (!a.Alive) continue;
                        var b = a.Next;
                        if (b == null || !b.Alive || b == a) continue;
                        if (a.R != b.L) continue;
                        if (!Meet(e, a, b, out double gx, out double gy, out double gt)) continue;
                        if (gt < tNow - 1e-8 || gt > 1e8) continue;
                        if (!InPoly(gx, gy, px, py, n)) continue;
                        if (!Near(e, a, gt, gx, gy) || !Near(e, b, gt, gx, gy)) continue;
                        if (gt < best - 1e-9)
                        {
                            best = gt; bk = 0; ba = a; bb = b; vk = null;
                            bx = gx; by = gy; bt = gt;
                        }
                    }

                    // Split events: a reflex corner reaching a non-adjacent wavefront edge. Meet3
                    // gives the point and time where that corner's two lines meet the candidate
                    // edge's line. The event only counts if that point falls within 0.003 of the
                    // segment between the edge's two corners at that moment.
                    for (int i = 0; i < all.Count; i++)
                    {
                        var va = all[i];
                        if (!va.Alive || !va.Reflex) continue;
                        for (int j = 0; j < all.Count; j++)
                        {
                            var sa = all[j];
                            if (!sa.Alive) continue;
                            var sb = sa.Next;
                            if (sb == null || !sb.Alive) continue;
                            if (sa.R != sb.L) continue;
                            int cand = sa.R;
                            if (cand == va.L || cand == va.R) continue;
                            if (sa == va || sb == va) continue;
                            if (!Meet3(e, va.L, va.R, cand, out double gx, out double gy, out double gt)) continue;
                            if (gt < tNow - 1e-8 || gt > 1e8) continue;
                            if (!InPoly(gx, gy, px, py, n)) continue;
                            if (!Near(e, va, gt, gx, gy)) continue;
                            if (!Pos(e, sa, gt, out double avx, out double avy)) continue;
                            if (!Pos(e, sb, gt, out double bvx, out double bvy)) continue;
                            if (!OnSeg(gx, gy, avx, avy, bvx, bvy, 0.003)) continue;
                            // A split within 1e-9 of the best edge event replaces it, so near-ties
                            // go to the split; an earlier split is not displaced by a later one at
                            // equal time.
                            if (gt < best - 1e-9 || bk == 0 && gt <= best + 1e-9)
                            {
                                best = gt; bk = 1; ba = va; bb = null; vk = sa;
                                oppL = cand; bx = gx; by = gy; bt = gt;
                            }
                        }
                    }

                    // With no event left, the remaining loops are finished off and the simulation
                    // stops.
                    if (bk < 0)
                    {
                        FinishLoops(all, e, segs, ridges, tNow);
                        break;
                    }
                    // Max keeps simulated time from going backwards, since candidates up to 1e-8
                    // before tNow are accepted.
                    tNow = Math.Max(tNow, bt);

                    if (bk == 0)
                    {
                        // If the two collapsing corners share the same outer neighbour, the loop
                        // is down to three corners and ends at a peak instead of a plain collapse.
                        if (ba.Prev == bb.Next) Peak(all, e, segs, ridges, ba, bb, bx, by, bt);
                        else Collapse(all, e, segs, ridges, ba, bb, bx, by, bt, px, py, n);
                    }
                    else
                    {
                        SplitAt(all, e, segs, ridges, ba, vk, oppL, bx, by, bt);
                        splits++;
                    }
                    // Runs after every event so near-coincident corners are merged before the next
                    // search; FinishLoops also runs, but only after edge events.
                    SnapClose(all, e, segs, ridges, tNow, px, py, n);
                    if (bk == 0) FinishLoops(all, e, segs, ridges, tNow);
                }

                // Stored ridge points become segments first, then CloseOpen links dangling ridge
                // ends, so face rings can close.
                EmitStoredRidges(ridges, segs, e, px, py, n);
                CloseOpen(segs, e, n, px, py);

                var planes = new List<int>();
                for (int pi = 0; pi < n; pi++)
                {
                    // Edges with zero slope get no face, and their index is not added to planes.
                    if (e[pi].Sp <= 1e-12) continue;
                    // The ring is first traced from the edge's own base segment; if that gives
                    // fewer than three points, a second ring builder is tried. Failure reports the
                    // edge and the split count.
                    var cyc = FaceCycle(segs, pi, px[pi], py[pi], px[(pi + 1) % n], py[(pi + 1) % n]);
                    if (cyc.Count < 3) cyc = LavFaceRingFromSegs(segs, pi, e[pi], px, py, n);
                    if (cyc.Count < 3) { why = "ring" + pi + " splits=" + splits; return false; }
                    if (AreaV(cyc) < 0) cyc.Reverse();
                    cyc = DropCol(cyc);
                    if (cyc.Count < 3) { why = "col" + pi; return false; }
                    faces.Add(cyc);
                    planes.Add(pi);
                }
                if (faces.Count < 2) { why = "nfaces"; return false; }
                // MergeAdj gets the plane list, so faces and plane indices stay paired.
                faces = MergeAdj(faces, e, planes);
                LastPlanes = planes.ToArray();
                double sum = 0;
                foreach (var ff in faces) sum += Math.Abs(AreaV(ff));
                double expect = Math.Abs(Area(px, py, n));
                // The total face area must lie within about 4% of the footprint area, plus 0.25;
                // for a footprint of 100 that is 95.75 to 104.25.
                if (sum < expect * 0.96 - 0.25) { why = "under " + sum.ToString("0.##"); return false; }
                if (sum > expect * 1.04 + 0.25) { why = "over " + sum.ToString("0.##"); return false; }
                return true;
            }

            private static Kv NewVert(Ed[] e, int L, int R, double x, double y, double t)
            {
                // Reflex is fixed at birth from the two edge directions. Velocity is only set here
                // when the two normals are parallel: Free is set, and the corner either stands
                // still (opposite normals) or moves along the shared normal (collinear edges).
                var v = new Kv { L = L, R = R, X0 = x, Y0 = y, T0 = t };
                v.Reflex = IsReflex(e, L, R);
                double cr = e[L].Nx * e[R].Ny - e[L].Ny * e[R].Nx;
                double dt = e[L].Nx * e[R].Nx + e[L].Ny * e[R].Ny;
                if (Math.Abs(cr) < 1e-12)
                {
                    v.Free = true;
                    if (dt < -0.999) { v.Vx = 0; v.Vy = 0; }
                    else { v.Vx = e[L].Nx; v.Vy = e[L].Ny; }
                }
                return v;
            }

            private static bool IsReflex(Ed[] e, int L, int R)
            {
                double ax = e[L].Bx - e[L].Ax, ay = e[L].By - e[L].Ay;
                double bx = e[R].Bx - e[R].Ax, by = e[R].By - e[R].Ay;
                // A negative cross product of the edge directions means a right turn, which is a
                // reflex corner in a counterclockwise ring.
                return ax * by - ay * bx < -1e-12;
            }

            private static bool AnyAlive(List<Kv> all)
            {
                foreach (var v in all) if (v.Alive) return true;
                return false;
            }

            private static void Arc(List<Seg> segs, Kv v, double x, double y, double t)
            {
                double dx = v.X0 - x, dy = v.Y0 - y;
                // Records the corner's path from birth to the event point, bounded by faces L and
                // R; paths shorter than 1e-8 are dropped.
                if (dx * dx + dy * dy < 1e-16) return;
                segs.Add(new Seg(v.X0, v.Y0, v.T0, x, y, t, v.L, v.R));
            }

            private static void NoteOpp(Ed[] e, Dictionary<long, List<V>> ridges, int aL, int aR, int bL, int bR, double x, double y, double t)
            {
                // Any pair of the four edges with nearly opposite normals (dot < −0.999) gets a
                // ridge point here. A shared edge paired with itself has dot 1 and is skipped.
                int[] pl = { aL, aR, bL, bR };
                for (int i = 0; i < 4; i++)
                    for (int j = i + 1; j < 4; j++)
                        if (e[pl[i]].Nx * e[pl[j]].Nx + e[pl[i]].Ny * e[pl[j]].Ny < -0.999)
                            NoteRidge(e, ridges, pl[i], pl[j], x, y, t);
            }

            private static int PlaneId(Ed[] e, int i)
            {
                // Canonical plane id: the lowest index whose edge SamePlane matches, so parallel
                // split edges on one plane share a key.
                for (int p = 0; p < i; p++) if (SamePlane(e[p], e[i])) return p;
                return i;
            }

            private static void NoteRidge(Ed[] e, Dictionary<long, List<V>> ridges, int i, int k, double x, double y, double t)
            {
                if (i < 0 || k < 0 || i == k) return;
                i = PlaneId(e, i);
                k = PlaneId(e, k);
                if (i == k) return;
                // The smaller plane id goes in the high 32 bits and the larger in the low bits, so
                // (3,7) and (7,3) both give (3<<32)|7.
                long key = i < k ? ((long)i << 32) | (uint)k : ((long)k << 32) | (uint)i;
                List<V> ls;
                if (!ridges.TryGetValue(key, out ls)) { ls = new List<V>(); ridges[key] = ls; }
                // A point within 1e-8 of an existing one for the same plane pair is ignored.
                for (int p = 0; p < ls.Count; p++)
                {
                    double dx = ls[p].X - x, dy = ls[p].Y - y;
                    if (dx * dx + dy * dy < 1e-16) return;
                }
                ls.Add(new V(x, y, t));
            }

            private static HashSet<int> FacesAt(List<Seg> segs, V p)
            {
                var set = new HashSet<int>();
                foreach (var s in segs)
                {
                    // A segment touches p when either endpoint lies within 1e-3 of it (squared
                    // distance 1e-6); both of its face ids, if set, are collected.
                    bool ha = (s.Ax - p.X) * (s.Ax - p.X) + (s.Ay - p.Y) * (s.Ay - p.Y) <= 1e-6;
                    bool hb = (s.Bx - p.X) * (s.Bx - p.X) + (s.By - p.Y) * (s.By - p.Y) <= 1e-6;
                    if (!ha && !hb) continue;
                    if (s.Fa >= 0) set.Add(s.Fa);
                    if (s.Fb >= 0) set.Add(s.Fb);
                }
                return set;
            }

            private static void CloseOpen(List<Seg> segs, Ed[] e, int n, double[] px, double[] py)
            {
                for (int pi = 0; pi < n; pi++)
                {
                    if (e[pi].Sp <= 1e-12) continue;
                    var pts = new List<V>();
                    var adj = new List<List<int>>();
                    // Builds a small graph per sloped edge, with the base edge plus every segment
                    // bordering that face, endpoints welded into nodes.
                    int v0 = Weld(pts, adj, px[pi], py[pi], 0);
                    int v1 = Weld(pts, adj, px[(pi + 1) % n], py[(pi + 1) % n], 0);
                    Link(adj, v0, v1);
                    foreach (var s in segs)
                    {
                        if (s.Fa != pi && s.Fb != pi) continue;
                        int a = Weld(pts, adj, s.Ax, s.Ay, s.At);
                        int b = Weld(pts, adj, s.Bx, s.By, s.Bt);
                        if (a != b) Link(adj, a, b);
                    }
                    var open = new List<int>();
                    for (int i = 0; i < pts.Count; i++)
                    {
                        // Degree-1 nodes above height 1e-8 are dangling ridge ends; base corners
                        // at height 0 are left alone.
                        if (adj[i].Count != 1) continue;
                        if (pts[i].T < 1e-8) continue; // input vertex, not a ridge top
                        open.Add(i);
                    }
                    if (open.Count < 2) continue;
                    var used = new bool[open.Count];
                    // Pairs each open end greedily with the nearest later unused open end whose
                    // connecting segment stays inside the footprint. Coincident points (squared
                    // distance under 1e-10) are skipped, and an end with no partner stays open.
                    for (int i = 0; i < open.Count; i++)
                    {
                        if (used[i]) continue;
                        int best = -1; double bd = 1e100;
                        for (int k = i + 1; k < open.Count; k++)
                        {
                            if (used[k]) continue;
                            var A = pts[open[i]];
                            var B = pts[open[k]];
                            double ex = A.X - B.X, ey = A.Y - B.Y;
                            double d2 = ex * ex + ey * ey;
                            if (d2 < 1e-10 || d2 > bd) continue;
                            if (!SegIn(A.X, A.Y, B.X, B.Y, px, py, n)) continue;
                            bd = d2; best = k;
                        }
                        if (best < 0) continue;
                        used[i] = used[best] = true;
                        var p = pts[open[i]];
                        var q = pts[open[best]];
                        double mx = 0.5 * (p.X + q.X), my = 0.5 * (p.Y + q.Y);
                        int on = -1; double bestD = 1e100;
                        // The new segment's other face is the opposite-facing edge (dot < −0.999)
                        // closest to the segment midpoint, or −1 if none exists.
                        for (int k = 0; k < n; k++)
                        {
                            if (k == pi) continue;
                            if (e[pi].Nx * e[k].Nx + e[pi].Ny * e[k].Ny > -0.999) continue;
                            double dd = DistToSeg(e[k], mx, my);
                            if (dd < bestD) { bestD = dd; on = k; }
                        }
                        segs.Add(new Seg(p.X, p.Y, p.T, q.X, q.Y, q.T, pi, on));
                    }
                }
            }

            private static void CollectRidgePts(List<Seg> segs, Ed[] e, int n, Dictionary<long, List<V>> ridges)
            {
                // For a skeleton point at height t, an edge counts as touching it when its offset
                // N·p − C is within 0.03 of t and not behind the edge. Edges are grouped by plane
                // id, and each opposite-facing pair gets a ridge point.
                Action<double, double, double> put = (x, y, t) =>
                {
                    var hit = new List<int>();
                    for (int i = 0; i < n; i++)
                    {
                        double r = e[i].Nx * x + e[i].Ny * y - e[i].C;
                        if (Math.Abs(r - t) < 0.03 && r > -1e-4)
                        {
                            int pid = PlaneId(e, i);
                            if (!hit.Contains(pid)) hit.Add(pid);
                        }
                    }
                    for (int a = 0; a < hit.Count; a++)
                        for (int b = a + 1; b < hit.Count; b++)
                        {
                            if (e[hit[a]].Nx * e[hit[b]].Nx + e[hit[a]].Ny * e[hit[b]].Ny > -0.999) continue;
                            NoteRidge(e, ridges, hit[a], hit[b], x, y, t);
                        }
                };
                foreach (var s in segs)
                {
                    put(s.Ax, s.Ay, s.At);
                    put(s.Bx, s.By, s.Bt);
                }
            }

            private static double DistToSeg(Ed e, double x, double y)
            {
                double ax = e.Bx - e.Ax, ay = e.By - e.Ay;
                double L2 = ax * ax + ay * ay;
                if (L2 < 1e-20) { double dx = x - e.Ax, dy = y - e.Ay; return Math.Sqrt(dx * dx + dy * dy); }
                // u is the projection of the point onto the edge, with u = 0 at A and u = 1 at B.
                // It is clamped so points beyond an end measure to that endpoint; a zero-length
                // edge measures to A.
                double u = ((x - e.Ax) * ax + (y - e.Ay) * ay) / L2;
                if (u < 0) u = 0; if (u > 1) u = 1;
                double qx = e.Ax + u * ax - x, qy = e.Ay + u * ay - y;
                return Math.Sqrt(qx * qx + qy * qy);
            }

            private static int NearestOnPlane(Ed[] e, int n, int plane, double x, double y)
            {
                int on = -1;
                double bestD = 1e100;
                for (int k = 0; k < n; k++)
                {
                    // Only edges whose canonical plane id equals plane are considered; returns −1
                    // when none match.
                    if (PlaneId(e, k) != plane) continue;
                    double d = DistToSeg(e[k], x, y);
                    if (d < bestD) { bestD = d; on = k; }
                }
                return on;
            }

            private static void EmitRidges(Dictionary<long, List<V>> ridges, List<Seg> segs, Ed[] e, double[] px, double[] py, int n)
            {
                foreach (var kv in ridges)
                {
                    // Decodes the two plane ids from the key; they are edge indices because
                    // PlaneId returns one.
                    int i = (int)(kv.Key >> 32), k = (int)(kv.Key & 0xffffffff);
                    var rr = kv.Value;
                    if (rr.Count < 2) continue;
                    // Ridge points are ordered along edge i's direction, with X as tiebreak, so
                    // consecutive points form the ridge's pieces.
                    double tx = -e[i].Ny, ty = e[i].Nx;
                    rr.Sort((p, q) => {
                        double u = p.X * tx + p.Y * ty;
                        double v2 = q.X * tx + q.Y * ty;
                        int c = u.CompareTo(v2);
                        if (c != 0) return c;
                        return p.X.CompareTo(q.X);
                    });
                    for (int a = 0; a + 1 < rr.Count; a++)
                    {
                        var A = rr[a];
                        var B = rr[a + 1];
                        double dx = B.X - A.X, dy = B.Y - A.Y;
                        if (dx * dx + dy * dy < 1e-10) continue;
                        // A piece is kept only if both ends and the whole segment lie inside the
                        // footprint. It is bordered by the nearest edge of each plane, and skipped
                        // if neither plane has an edge.
                        if (!InPoly(A.X, A.Y, px, py, n) || !InPoly(B.X, B.Y, px, py, n)) continue;
                        if (!SegIn(A.X, A.Y, B.X, B.Y, px, py, n)) continue;
                        double mx = 0.5 * (A.X + B.X), my = 0.5 * (A.Y + B.Y);
                        int onI = NearestOnPlane(e, n, i, mx, my);
                        int onK = NearestOnPlane(e, n, k, mx, my);
                        if (onI < 0 && onK < 0) continue;
                        segs.Add(new Seg(A.X, A.Y, A.T, B.X, B.Y, B.T, onI, onK));
                    }
                }
            }

            private static void Collapse(List<Kv> all, Ed[] e, List<Seg> segs, Dictionary<long, List<V>> ridges,
                Kv a, Kv b, double x, double y, double t, double[] px, double[] py, int n)
            {
                // Returns without change if either corner already died in an earlier event.
                if (!a.Alive || !b.Alive) return;
                Arc(segs, a, x, y, t);
                Arc(segs, b, x, y, t);
                a.Alive = false; b.Alive = false;
                int i = a.L, k = b.R;
                NoteOpp(e, ridges, a.L, a.R, b.L, b.R, x, y, t);
                double dot = e[i].Nx * e[k].Nx + e[i].Ny * e[k].Ny;
                // When the outer edges face each other, the wavefront between them vanishes into a
                // ridge. No corner is created: both corners are unlinked and AbsorbRidge handles
                // the closing edges.
                if (dot < -0.999)
                {
                    NoteRidge(e, ridges, i, k, x, y, t);
                    if (a.Prev != null && b.Next != null) { a.Prev.Next = b.Next; b.Next.Prev = a.Prev; }
                    AbsorbRidge(all, e, segs, ridges, i, k, t, px, py, n);
                    return;
                }
                // Otherwise a new corner between the outer edges starts at the event point and is
                // spliced in place of the pair.
                var v = NewVert(e, i, k, x, y, t);
                v.Prev = a.Prev; v.Next = b.Next;
                if (a.Prev != null) a.Prev.Next = v;
                if (b.Next != null) b.Next.Prev = v;
                // The new corner is tracked only if its neighbours are two different corners.
                // Otherwise the loop has shrunk too far, so it is marked dead and unlinked.
                if (v.Prev != v && v.Next != v && v.Prev != v.Next) all.Add(v);
                else
                {
                    v.Alive = false;
                    if (v.Prev != null && v.Next != null && v.Prev != v)
                    {
                        v.Prev.Next = v.Next; v.Next.Prev = v.Prev;
                    }
                }
            }

            private static bool Infl(Ed e, double x, double y, double t)
            {
                double ax = e.Bx - e.Ax, ay = e.By - e.Ay;
                double L = Math.Sqrt(ax * ax + ay * ay);
                if (L < 1e-12) return false;
                // u is the distance along the edge from A. The point counts if u lies within the
                // edge widened by t + 0.15 at each end; for L = 10 and t = 2 that is −2.15 to
                // 12.15.
                double u = ((x - e.Ax) * ax + (y - e.Ay) * ay) / L;
                return u >= -t - 0.15 && u <= L + t + 0.15;
            }
        }
        private static void ckg(List<Face> candidate, int rank, ref azy state)
        {
            if (candidate == null || candidate.Count < 2) return;
            double cp = 0;
            for (int i = 0; i < candidate.Count; i++) cp += Math.Abs(FaceAreaXy(candidate[i]));
            // A candidate is rejected if its total area falls outside 96% − 0.25 to 101.5% + 0.15
            // of the footprint, or if its coverage is below 0.98.
            if (cp < state.poly * 0.96 - 0.25 || cp > state.poly * 1.015 + 0.15) return;
            double cs = FootprintCoverageScore(state.px, state.py, state.n, candidate);
            if (cs < 0.98) return;
            // Coverage dominates and rank only breaks near-ties: cs = 0.99 at rank 2 scores 988. A
            // later candidate must score strictly higher to replace the stored one.
            double sc = cs * 1000.0 - rank;
            if (sc > state.bestScore + 1e-9) { state.bestScore = sc; state.best = candidate; }
        }

        private static void TrySkeletonCandidate(double[] qx, double[] qy, bool[] qh, double[] qt,
            bool flipNormals, ref SkeletonSearch state)
        {
            var nx = new double[state.n];
            var ny = new double[state.n];
            var Pax = new double[state.n];
            var Pay = new double[state.n];
            // Each edge gets its left unit normal, optionally negated, and its start point. Edges
            // shorter than 1e-9 keep zero normal and start values.
            for (int i = 0; i < state.n; i++)
            {
                int j = (i + 1) % state.n;
                double dx = qx[j] - qx[i], dy = qy[j] - qy[i];
                double L = Math.Sqrt(dx * dx + dy * dy);
                if (L < 1e-9) continue;
                nx[i] = -dy / L;
                ny[i] = dx / L;
                if (flipNormals) { nx[i] = -nx[i]; ny[i] = -ny[i]; }
                Pax[i] = qx[i];
                Pay[i] = qy[i];
            }
            var cand = new List<Face>();
            if (!TryBuildStraightSkeletonCore(qx, qy, state.n, qh, qt, Pax, Pay, nx, ny, state.baseZ, cand)) return;
            // The built face set replaces the stored best only if its coverage score is strictly
            // higher.
            double sc = FootprintCoverageScore(state.px, state.py, state.n, cand);
            if (sc > state.bestScore + 1e-9) { state.bestScore = sc; state.best = cand; }
        }
    }
}
