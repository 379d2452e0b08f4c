/*
 * Builds sloped roof faces over a 2D footprint from corner arrays, per-edge normals, slope
 * tangents and a has flag that marks sloped edges. TryBuildStraightSkeletonCore moves a shrinking
 * wavefront forward. Its linked vertices die and are born at edge and split events, which record
 * skeleton segments and ridge nodes. The segments are then stitched into one ring per group of
 * coplanar sloped edges, lifted to 3D by offset times slope, and checked against footprint area
 * and coverage. TryBuildStraightSkeleton tries both windings with both flag values and keeps the
 * best only at a score of 0.98 or more. Other helpers clip regions by dominance half-planes, merge
 * pieces that share an edge, ear-clip polygons and clean face rings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ETABSv1;

namespace MIBEZO.Classes
{
    public static partial class RoofFootprintSolver
    {
        // ---- clip Bisector half-planes (Voronoi, NOT straight skeleton) ----------------------
        private static List<List<Vec2>> ClipPiecesBisector(
            List<List<Vec2>> pieces, int a, int b,
            double[] tan, double[] nx, double[] ny, double[] ex, double[] ey)
        {
            // Clips every piece against the dominance half-plane of edge a over edge b and keeps
            // only results with three or more vertices, so the output can be shorter than the
            // input.
            var res = new List<List<Vec2>>();
            for (int p = 0; p < pieces.Count; p++)
            {
                var kept = ClipBisector(pieces[p], a, b, tan, nx, ny, ex, ey);
                if (kept != null && kept.Count >= 3) res.Add(kept);
            }
            return res;
        }

        private static List<Vec2> ClipBisector(List<Vec2> poly, int i, int k,
            double[] tan, double[] nx, double[] ny, double[] ex, double[] ey)
        {
            // Null or degenerate input is returned unchanged, so a null stays null for the
            // caller's checks. The coefficients come from DominanceHalfPlane with zero offset, and
            // the clipped polygon is cleaned at 1e-9.
            if (poly == null || poly.Count < 3) return poly;
            double a, b, c;
            DominanceHalfPlane(i, k, tan, nx, ny, ex, ey, 0.0, out a, out b, out c);
            return CleanPoly(ClipHalfPlane(poly, a, b, c), 1e-9);
        }

        /// <summary>
        /// Cuts region into pieces that are appended to dest. One result of the edge-k cut goes
        /// straight in. The other is split off in turn against the sloped neighbours of k, then
        /// clipped by the (i, k) dominance half-plane.
        /// </summary>
        private static void SplitByCompetitor(List<Vec2> region, int i, int k, int n,
            bool[] has, double[] tan, double[] nx, double[] ny, double[] ex, double[] ey,
            List<List<Vec2>> dest)
        {
            if (region == null || region.Count < 3) return;
            // Neighbour indices wrap around the ring; for n = 4 and k = 0 they are km = 3 and kp =
            // 1.
            int km = (k - 1 + n) % n, kp = (k + 1) % n;
            // Both calls use the same edge-k normal and direction and differ only in the flag, so
            // they yield the two parts of region that are handled differently below.
            var gkm = ClipInward(region, nx[k], ny[k], ex[k], ey[k], true);
            var gkp = ClipInward(region, nx[k], ny[k], ex[k], ey[k], false);
            AddPiece(dest, gkp);
            if (gkm == null || gkm.Count < 3) return;

            var rA = gkm; List<Vec2> cAm = null;
            // When km is sloped, the part where km dominates k becomes its own piece, and only the
            // part where k dominates km continues. An unsloped neighbour takes nothing.
            if (has[km]) { cAm = ClipBisector(gkm, km, k, tan, nx, ny, ex, ey); rA = ClipBisector(gkm, k, km, tan, nx, ny, ex, ey); AddPiece(dest, cAm); }
            if (rA == null || rA.Count < 3) return;
            var rB = rA; List<Vec2> cQp = null;
            // Same split against the next neighbour, applied to what survived the km step, so the
            // order km then kp decides which piece gets contested area.
            if (has[kp]) { cQp = ClipBisector(rA, kp, k, tan, nx, ny, ex, ey); rB = ClipBisector(rA, k, kp, tan, nx, ny, ex, ey); AddPiece(dest, cQp); }
            // The remainder is clipped to where i dominates k before it is emitted; AddPiece
            // tolerates a null or tiny result.
            rB = ClipBisector(rB, i, k, tan, nx, ny, ex, ey);
            AddPiece(dest, rB);
        }

        /// <summary>
        /// Ignores null. Cleans at 1e-7 and keeps the polygon only if it has three or more vertices
        /// and an absolute area above 1e-8, so clipping slivers never reach dest.
        /// </summary>
        private static void AddPiece(List<List<Vec2>> dest, List<Vec2> poly)
        {
            if (poly == null) return;
            poly = CleanPoly(poly, 1e-7);
            if (poly.Count >= 3 && Math.Abs(PolyArea2(poly)) > 1e-8) dest.Add(poly);
        }

        // ---------- straight-skeleton roof ----------
        private static double FaceAreaXy(Face f)
        {
            // Signed shoelace area of the face projected onto XY, with Z ignored. It is positive
            // for counterclockwise rings and zero for null or fewer than three points.
            if (f.Points == null || f.Points.Count < 3) return 0.0;
            double sum = 0.0;
            for (int j = 0; j < f.Points.Count; j++)
            {
                int k = (j + 1) % f.Points.Count;
                sum += f.Points[j].X * f.Points[k].Y - f.Points[k].X * f.Points[j].Y;
            }
            return 0.5 * sum;
        }

        /// <summary>
        /// Signed shoelace area: a unit square listed counterclockwise gives 0.5 * 2 = 1, and
        /// listed clockwise gives -1.
        /// </summary>
        private static double PolyArea2(List<Vec2> p)
        {
            double s = 0;
            for (int i = 0; i < p.Count; i++)
            {
                int j = (i + 1) % p.Count;
                s += p[i].X * p[j].Y - p[j].X * p[i].Y;
            }
            return 0.5 * s;
        }

        /// <summary>Remove middle vertices that are collinear with their neighbours.</summary>
        private static List<Vec2> DropColinear2(List<Vec2> ring, double eps)
        {
            // Modifies the list in place. Each pass removes at most one vertex and restarts the
            // scan because RemoveAt shifts indices. The loop stops at three vertices or after 48
            // removals.
            bool any = true; int guard = 0;
            while (any && ring.Count > 3 && guard++ < 48)
            {
                any = false;
                for (int i = 0; i < ring.Count; i++)
                {
                    var p = ring[(i - 1 + ring.Count) % ring.Count];
                    var c = ring[i];
                    var q = ring[(i + 1) % ring.Count];
                    double cr = (c.X - p.X) * (q.Y - p.Y) - (c.Y - p.Y) * (q.X - p.X);
                    double la = Math.Sqrt((c.X - p.X) * (c.X - p.X) + (c.Y - p.Y) * (c.Y - p.Y));
                    double lb = Math.Sqrt((q.X - c.X) * (q.X - c.X) + (q.Y - c.Y) * (q.Y - c.Y));
                    // The cross product divided by both edge lengths is the sine of the turn, so
                    // the vertex counts as collinear when that sine is at most eps. The 1e-9 term
                    // covers zero-length edges.
                    if (Math.Abs(cr) > eps * (la * lb + 1e-9)) continue;
                    double dot = (c.X - p.X) * (q.X - c.X) + (c.Y - p.Y) * (q.Y - c.Y);
                    // A negative dot means the path doubles back into a spike, which is kept. For
                    // p=(0,0), c=(1,0), q=(2,0) the cross is 0 and the dot is 1, so c is removed.
                    if (dot < 0) continue;
                    ring.RemoveAt(i); any = true; break;
                }
            }
            return ring;
        }

        /// <summary>Union adjacent pieces that share an edge into a single polygon, as long as
        /// the merged area matches the sum of both pieces.</summary>
        private static List<List<Vec2>> MergePieces(List<List<Vec2>> pieces)
        {
            // Insert split vertices on collinear overlap boundaries first.
            for (int a0 = 0; a0 < pieces.Count; a0++)
                for (int b0 = a0 + 1; b0 < pieces.Count; b0++)
                    SplitMutual(pieces[a0], pieces[b0]);

            // Each merge replaces piece a with the union, removes b and restarts from the first
            // pair. At most 64 merges are tried, and the input list and its rings are modified in
            // place.
            bool merged = true; int guard = 0;
            while (merged && guard++ < 64)
            {
                merged = false;
                for (int a = 0; a < pieces.Count; a++)
                {
                    for (int b = a + 1; b < pieces.Count; b++)
                    {
                        // Split vertices are inserted again before each attempt, since a merged
                        // ring can create new T-junctions that stop shared edges from matching
                        // vertex for vertex.
                        SplitMutual(pieces[a], pieces[b]);
                        List<Vec2> m;
                        if (!TryMergePolys(pieces[a], pieces[b], out m)) continue;
                        pieces[a] = m;
                        pieces.RemoveAt(b);
                        merged = true;
                        break;
                    }
                    if (merged) break;
                }
            }
            return pieces;
        }

        private static void SplitMutual(List<Vec2> a, List<Vec2> b)
        {
            InsertEdgeVerts(a, b);
            InsertEdgeVerts(b, a);
        }

        /// <summary>
        /// Each vertex of other that lies strictly inside an edge of poly, more than 1e-6 from both
        /// ends, is inserted after that edge's start. The break moves on to the next vertex because
        /// the insert shifts the indices being scanned.
        /// </summary>
        private static void InsertEdgeVerts(List<Vec2> poly, List<Vec2> other)
        {
            for (int o = 0; o < other.Count; o++)
            {
                var p = other[o];
                for (int i = 0; i < poly.Count; i++)
                {
                    var u = poly[i];
                    var v = poly[(i + 1) % poly.Count];
                    if (Near2(p, u, 1e-6) || Near2(p, v, 1e-6)) continue;
                    if (!OnSeg(p, u, v, 1e-6)) continue;
                    poly.Insert(i + 1, p);
                    break;
                }
            }
        }

        /// <summary>
        /// True when p is within tol of segment ab measured perpendicularly and strictly between
        /// the ends, with t in (1e-6, 1 - 1e-6). A zero-length segment gives false.
        /// </summary>
        private static bool OnSeg(Vec2 p, Vec2 a, Vec2 b, double tol)
        {
            double vx = b.X - a.X, vy = b.Y - a.Y, len2 = vx * vx + vy * vy;
            if (len2 < 1e-20) return false;
            double crossD = (p.X - a.X) * vy - (p.Y - a.Y) * vx;
            if (Math.Abs(crossD) > tol * Math.Sqrt(len2)) return false;
            double t = ((p.X - a.X) * vx + (p.Y - a.Y) * vy) / len2;
            const double e = 1e-6;
            return t > e && t < 1 - e;
        }

        /// <summary>
        /// Looks for an edge of a that matches an edge of b run the opposite way, which is how a
        /// shared edge appears when both rings have the same winding, and splices the rings along
        /// it.
        /// </summary>
        private static bool TryMergePolys(List<Vec2> a, List<Vec2> b, out List<Vec2> merged)
        {
            merged = null;
            const double eps = 1e-6;
            const double areaTol = 0.04;
            for (int i = 0; i < a.Count; i++)
            {
                int i2 = (i + 1) % a.Count;
                for (int j = 0; j < b.Count; j++)
                {
                    int j2 = (j + 1) % b.Count;
                    if (!Near2(a[i], b[j2], eps) || !Near2(a[i2], b[j], eps)) continue;
                    // The ring starts at a[i], walks b from after j2 round to b[j] (matching
                    // a[i2]), then walks a back to just before a[i]. Squares
                    // (0,0),(1,0),(1,1),(0,1) and (1,0),(2,0),(2,1),(1,1) give
                    // (1,0),(2,0),(2,1),(1,1),(0,1),(0,0), which DropColinear2 reduces to the 2 by
                    // 1 rectangle.
                    var ring = new List<Vec2> { a[i] };
                    int jj = (j2 + 1) % b.Count;
                    while (jj != j) { ring.Add(b[jj]); jj = (jj + 1) % b.Count; }
                    ring.Add(b[j]);
                    int ii = (i2 + 1) % a.Count;
                    while (ii != i) { ring.Add(a[ii]); ii = (ii + 1) % a.Count; }
                    ring = CleanPoly(ring, 1e-7);
                    ring = DropColinear2(ring, 1e-8);
                    if (ring.Count < 3) continue;
                    double aa = Math.Abs(PolyArea2(a)), bb = Math.Abs(PolyArea2(b)), rr = Math.Abs(PolyArea2(ring));
                    // The union's area must equal the sum within 4 percent plus 1e-4; overlaps or
                    // a self-crossing splice fail this and the edge pair is skipped. In the square
                    // example, 2 = 1 + 1.
                    if (Math.Abs(rr - aa - bb) > areaTol * (aa + bb + 1e-9) + 1e-4) continue;
                    merged = ring;
                    return true;
                }
            }
            return false;
        }

        private static bool Near2(Vec2 a, Vec2 b, double tol)
        {
            return Dist2(a, b) <= tol * tol;
        }

        /// <summary>
        /// Ear clipping over indices 0..n-1 returns a flat list in which each run of three indices
        /// is a triangle. Only corners with a cross product above 1e-14 count as ears, so the code
        /// expects a counterclockwise ring.
        /// </summary>
        private static List<int> EarClipPoly(double[] px, double[] py, int n)
        {
            var idx = new List<int>(n);
            for (int i = 0; i < n; i++) idx.Add(i);
            var tris = new List<int>();
            int guard = 0;
            while (idx.Count > 3 && guard++ < n * n + 8)
            {
                bool earFound = false;
                for (int t = 0; t < idx.Count; t++)
                {
                    int a = idx[(t - 1 + idx.Count) % idx.Count];
                    int b = idx[t];
                    int c = idx[(t + 1) % idx.Count];
                    double cr = (px[b] - px[a]) * (py[c] - py[a]) - (py[b] - py[a]) * (px[c] - px[a]);
                    if (cr <= 1e-14) continue;
                    bool hasInside = false;
                    for (int o = 0; o < idx.Count; o++)
                    {
                        int p = idx[o];
                        if (p == a || p == b || p == c) continue;
                        if (PointInTri(px[p], py[p], px[a], py[a], px[b], py[b], px[c], py[c])) { hasInside = true; break; }
                    }
                    if (hasInside) continue;
                    tris.Add(a); tris.Add(b); tris.Add(c);
                    idx.RemoveAt(t);
                    earFound = true;
                    break;
                }
                // With no ear found the loop stops and returns only the triangles made so far;
                // n*n+8 passes bound the work. For a square, one ear is cut and the last three
                // indices form the second triangle.
                if (!earFound) break;
            }
            if (idx.Count == 3) { tris.Add(idx[0]); tris.Add(idx[1]); tris.Add(idx[2]); }
            return tris;
        }

        private static bool PointInTri(double px, double py,
            double ax, double ay, double bx, double by, double cx, double cy)
        {
            double d1 = (bx - ax) * (py - ay) - (by - ay) * (px - ax);
            double d2 = (cx - bx) * (py - by) - (cy - by) * (px - bx);
            double d3 = (ax - cx) * (py - cy) - (ay - cy) * (px - cx);
            // The point counts as inside unless it lies strictly on both sides of the edges. A
            // point on an edge or vertex within 1e-12 counts as inside, so an ear touching another
            // vertex is rejected.
            bool has_neg = d1 < -1e-12 || d2 < -1e-12 || d3 < -1e-12;
            bool has_pos = d1 > 1e-12 || d2 > 1e-12 || d3 > 1e-12;
            return !(has_neg && has_pos);
        }

        /// <summary>
        /// Drops consecutive repeats and a closing repeat. A copy is added only if three or more
        /// points remain and the XY area is at least 1e-5, so vertical or degenerate faces are
        /// skipped.
        /// </summary>
        private static void AddFacePolygon(List<Face> faces, List<Vec3> ring)
        {
            if (ring == null || ring.Count < 3) return;
            var clean = new List<Vec3>();
            for (int i = 0; i < ring.Count; i++)
            {
                var p = ring[i];
                if (clean.Count > 0 && Dist3(clean[clean.Count - 1], p) < 1e-12) continue;
                clean.Add(p);
            }
            if (clean.Count >= 2 && Dist3(clean[0], clean[clean.Count - 1]) < 1e-12)
                clean.RemoveAt(clean.Count - 1);
            if (clean.Count < 3) return;
            if (Math.Abs(FaceAreaXy(new Face { Points = clean })) < 1e-5) return;
            faces.Add(new Face { Points = new List<Vec3>(clean) });
        }

        /// <summary>
        /// Returns the squared distance, so the 1e-12 thresholds in AddFacePolygon mean points
        /// within 1e-6.
        /// </summary>
        private static double Dist3(Vec3 a, Vec3 b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        // Straight skeleton: event-driven, the wavefront advances and edges/vertices/split
        // nodes are generated by construction.
        private static bool TryBuildStraightSkeleton(
            double[] px, double[] py, int n, bool[] has, double[] tan,
            double[] ex, double[] ey, double[] nx, double[] ny,
            double baseZ, List<Face> faces)
        {
            // try the footprint in both windings, each with both flag values; keep the best.
            SkeletonSearch search;
            // SkeletonSearch is a value type filled field by field and passed by ref, so each
            // candidate call can update best and bestScore for the next one.
            search.n = n;
            search.baseZ = baseZ;
            search.px = px;
            search.py = py;
            search.best = null;
            search.bestScore = -1;
            TrySkeletonCandidate(search.px, search.py, has, tan, false, ref search);
            TrySkeletonCandidate(search.px, search.py, has, tan, true, ref search);
            // The reversed candidates work on clones, so the caller's arrays stay untouched.
            var rx = (double[])search.px.Clone(); var ry = (double[])search.py.Clone();
            var rh = (bool[])has.Clone(); var rt = (double[])tan.Clone();
            ReverseFootprintRing(ref rx, ref ry, ref rh, ref rt, search.n);
            TrySkeletonCandidate(rx, ry, rh, rt, false, ref search);
            TrySkeletonCandidate(rx, ry, rh, rt, true, ref search);
            // Faces are appended only when some candidate reached 0.98; otherwise faces is
            // unchanged and the method returns false.
            if (search.best != null && search.bestScore >= 0.98) { for (int gi = 0; gi < search.best.Count; gi++) faces.Add(search.best[gi]); return true; }
            return false;
        }

        /// <summary>
        /// Drops the result of the try-version, so a failed build leaves faces as it was.
        /// </summary>
        private static void BuildStraightSkeleton(
            double[] px, double[] py, int n, bool[] has, double[] tan,
            double[] ex, double[] ey, double[] nx, double[] ny,
            double baseZ, List<Face> faces)
        {
            TryBuildStraightSkeleton(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
        }

        // ---------- orthogonal hip-plane roof ----------
        // Builds the edge table for the footprint and hands it to the hip-plane builder.
        private static bool TryBuildOrthogonalHipPlanes(
            double[] px, double[] py, int n, bool[] has, double[] tan,
            double[] nx, double[] ny, double baseZ, List<Face> faces)
        {
            // Edge k runs from corner k to k+1. C is the normal dotted with the start corner, so
            // Nx*x + Ny*y - C is a point's offset from the edge line along the normal. Sp is 1 for
            // sloped edges and 0 otherwise.
            var edges = new SkEdge[n];
            for (int k = 0; k < n; k++)
            {
                int k2 = (k + 1) % n;
                edges[k] = new SkEdge { Nx = nx[k], Ny = ny[k], Sp = has[k] ? 1.0 : 0.0,
                    C = nx[k] * px[k] + ny[k] * py[k], Ax = px[k], Ay = py[k], Bx = px[k2], By = py[k2] };
            }
            return TryBuildOrthogonalHip(px, py, n, has, tan, edges, baseZ, faces);
        }

        private static bool TryBuildStraightSkeletonCore(
            double[] px, double[] py, int n, bool[] has, double[] tan,
            double[] ex, double[] ey, double[] nx, double[] ny,
            double baseZ, List<Face> faces)
        {
            var edges = new SkEdge[n];
            for (int k = 0; k < n; k++)
            {
                int k2 = (k + 1) % n;
                edges[k] = new SkEdge { Nx = nx[k], Ny = ny[k], Sp = has[k] ? 1.0 : 0.0,
                    C = nx[k] * px[k] + ny[k] * py[k], Ax = px[k], Ay = py[k], Bx = px[k2], By = py[k2] };
            }

            // The footprint edges are the first segments, at time 0, tagged with their edge index
            // and -1 as the second edge.
            var segs = new List<SkSeg>();
            // Ridge nodes are collected per edge pair under a long key that DecodePair later
            // splits into the two edge indices.
            var ridges = new Dictionary<long, List<SkNode>>();
            // Marks edges whose wavefront piece has shrunk away, so split events stop targeting
            // them.
            var done = new bool[n];

            for (int k = 0; k < n; k++)
            {
                int k2 = (k + 1) % n;
                segs.Add(new SkSeg(px[k], py[k], 0, px[k2], py[k2], 0, k, -1));
            }

            var all = new List<SkVert>();
            SkVert head = null, last = null;
            for (int k = 0; k < n; k++)
            {
                // Each initial vertex sits at corner k, between edge k-1 (Left) and edge k
                // (Right), at time 0. The vertices are then closed into a circular doubly linked
                // ring.
                var w = new SkVert { Left = (k - 1 + n) % n, Right = k,
                    BirthX = px[k], BirthY = py[k], BirthT = 0 };
                all.Add(w);
                if (last != null) { last.Next = w; w.Prev = last; }
                last = w;
                if (head == null) head = w;
            }
            if (head == null || last == null) return false;
            last.Next = head; head.Prev = last;

            double curT = 0; int guard = 0;
            // Each round applies only the single earliest event; n*n+80 rounds bound the loop.
            while (guard++ < n * n + 80)
            {
                // -- edge events: adjacent wavefront vertices meet inside the footprint.
                double bestT = 1e100; int bestKind = -1;
                SkVert fw = null, fv = null; int fk = 0; double fx = 0, fy = 0, ft = 0;

                foreach (var adj in all)
                {
                    if (!adj.Alive) continue;
                    var nb = adj.Next;
                    if (nb == null || !nb.Alive || nb == adj) continue;
                    if (adj.Right != nb.Left) continue;  // not adjacent along boundary
                    double ux, uy, ut;
                    if (!MeetVerts(edges, adj, nb, out ux, out uy, out ut)) continue;
                    // A candidate must be no earlier than curT less 1e-8 and no later than 1e8,
                    // must lie inside the footprint and must pass NearVert for both vertices. It
                    // replaces the best only when earlier by more than 1e-9, so the first of tied
                    // events wins.
                    if (ut < curT - 1e-8 || ut > 1e8) continue;
                    if (!PointInPoly(ux, uy, px, py, n)) continue;
                    if (!(NearVert(edges, adj, ut, ux, uy) == true && NearVert(edges, nb, ut, ux, uy) == true)) continue;
                    if (ut < bestT - 1e-9) { bestT = ut; bestKind = 0; fw = adj; fv = nb; fk = 0; fx = ux; fy = uy; ft = ut; }
                }

                // -- split events: a reflex vertex reaches an opposite wavefront edge.
                foreach (var v in all)
                {
                    if (!v.Alive) continue;
                    // Only reflex vertices can split. TryMeet3 gives a point and time for v's two
                    // edges against each unfinished edge other than its own.
                    if (!IsReflex(edges, v.Left, v.Right)) continue;
                    for (int k = 0; k < n; k++)
                    {
                        if (done[k] || k == v.Left || k == v.Right) continue;
                        double sx, sy, st;
                        if (!TryMeet3(edges, v.Left, v.Right, k, out sx, out sy, out st)) continue;
                        // Split times must be later than curT by 1e-9, unlike edge events, so a
                        // split at the current time is not picked again.
                        if (st < curT + 1e-9 || st > 1e8) continue;
                        if (!PointInPoly(sx, sy, px, py, n)) continue;
                        if (!NearVert(edges, v, st, sx, sy)) continue;

                        // The point must also lie within 0.0004 of the current piece of edge k,
                        // between a boundary vertex and its successor at time st. Pieces next to v
                        // are skipped.
                        foreach (var bound in BoundsOf(all, k))
                        {
                            if (bound == v || bound.Next == v || bound == v.Prev) continue;
                            double x1, y1, x2, y2;
                            if (!TryPos(edges, bound, st, out x1, out y1)) continue;
                            if (!TryPos(edges, bound.Next, st, out x2, out y2)) continue;
                            if (!OnSegment(sx, sy, x1, y1, x2, y2, 0.0004)) continue;
                            // A split wins when it is earlier, or when it ties an edge event
                            // within 1e-9, so ties between the two kinds favour the split.
                            if (st < bestT - 1e-9 || (bestKind == 0 && st <= bestT + 1e-9))
                            {
                                bestT = st; bestKind = 1; fw = v; fv = bound; fk = k; fx = sx; fy = sy; ft = st;
                            }
                        }
                    }
                }

                // With no event left, TryFinishTwoCycle handles the remaining vertices at curT and
                // the simulation ends.
                if (bestKind < 0) { TryFinishTwoCycle(all, edges, segs, ridges, curT); break; }

                // Time never moves backward, even though an edge event may fall up to 1e-8 before
                // curT.
                curT = Math.Max(curT, bestT);
                if (bestKind == 0) Collapse(all, edges, done, fw, fv, fx, fy, ft, segs, ridges);
                else Split(all, edges, fw, fv, fk, fx, fy, ft, segs);
                SnapAdjacent(all, edges, done, curT, segs, ridges);
                KillTinyLoops(all, edges, segs, ridges, curT);
            }

            // Each edge pair's ridge nodes are ordered by UniqueSort and chained into segments
            // tagged with both edges.
            foreach (var kv in ridges)
            {
                var nodes = UniqueSort(kv.Value);
                int c1, c2; DecodePair(kv.Key, out c1, out c2);
                for (int q = 0; q + 1 < nodes.Count; q++)
                {
                    var a = nodes[q]; var b = nodes[q + 1];
                    segs.Add(new SkSeg(a.X, a.Y, a.T, b.X, b.Y, b.T, c1, c2));
                }
            }

            var handled = new bool[n];
            for (int k = 0; k < n; k++)
            {
                // Sloped edges in the same plane share one face. handled keeps each edge in a
                // single group, and unsloped edges get no face.
                if (!has[k] || handled[k]) continue;
                var grp = new List<int>();
                for (int j = 0; j < n; j++)
                {
                    if (!has[j] || handled[j]) continue;
                    if (!SameSkPlane(edges[k], edges[j])) continue;
                    grp.Add(j); handled[j] = true;
                }
                var nring = StitchFaceGroup(segs, grp);
                // If stitching gives fewer than three nodes, a ring is traced for the group's
                // first edge alone; if both fail, the whole build fails.
                if (nring.Count < 3) nring = FaceRingFromSegs(segs, grp[0], edges[grp[0]], px, py, n);
                if (nring.Count < 3) return false;
                if (NodeArea(nring) < 0) nring.Reverse();
                int src = grp[0];
                var ring = new List<Vec3>(nring.Count);
                for (int q = 0; q < nring.Count; q++)
                {
                    // Every node's height uses the group's first edge. dep is the node's offset
                    // from that edge line, clamped at 0, and z = baseZ + tan*dep; with tan 0.5 and
                    // dep 4, z is baseZ + 2.
                    double dep = edges[src].Nx * nring[q].X + edges[src].Ny * nring[q].Y - edges[src].C;
                    if (dep < 0) dep = 0;
                    double z = baseZ + tan[src] * dep;
                    if (z < baseZ) z = baseZ;
                    ring.Add(new Vec3(nring[q].X, nring[q].Y, z));
                }
                AddFacePolygon(faces, ring);
            }

            // faces is appended to before these checks and is not cleared on failure, and the
            // count includes faces already in the list. The summed XY area must lie between 0.94A
            // - 0.25 and 1.06A + 0.35, which is 93.75 to 106.35 for A = 100. A coverage score of
            // at least 0.96 is also required.
            if (faces.Count < 2) return false;
            double total = 0; for (int f = 0; f < faces.Count; f++) total += Math.Abs(FaceAreaXy(faces[f]));
            double poly = Math.Abs(PolygonArea(px, py, n));
            if (total < poly * 0.94 - 0.25 || total > poly * 1.06 + 0.35) return false;

            if (FootprintCoverageScore(px, py, n, faces) < 0.96) return false;
            return true;
        }

        // ---- vertex state updates ----
        private static void Collapse(List<SkVert> all, SkEdge[] edges, bool[] done,
            SkVert a, SkVert b, double x, double y, double t,
            List<SkSeg> segs, Dictionary<long, List<SkNode>> ridges)
        {
            if (a == null || b == null || !a.Alive || !b.Alive) return;
            // Both traces end at the event point. Edge a.Right, which lies between the pair, has
            // shrunk to nothing and is marked done.
            DeathArc(segs, a, x, y, t); DeathArc(segs, b, x, y, t);
            done[a.Right] = true;
            int c1 = a.Left, c2 = b.Right;
            // c1 and c2 are the pair's outer edges; a normal dot product below -0.999 means they
            // face each other almost head on.
            double dot = edges[c1].Nx * edges[c2].Nx + edges[c1].Ny * edges[c2].Ny;

            a.Alive = false; b.Alive = false;
            if (Opposite(edges, a.Right, b.Left)) done[b.Left] = true;

            // Head-on edges form a ridge instead of a new vertex. Ridge nodes are noted for the
            // pair and for free-moving vertices on either edge at their position at t, and the
            // pair is unlinked with nothing in its place.
            if (dot < -0.999)
            {
                // opposite edges meet: record a ridge node and unlink the collapsed pair
                NoteRidge(ridges, c1, c2, new SkNode(x, y, t), edges);

                NoteOppositePairs(ridges, a.Left, a.Right, b.Left, b.Right, x, y, t, edges);

                // free-moving vertices on either edge add ridge nodes at their current position
                foreach (var w in all)
                {
                    if (!w.Alive || !w.FreeVel) continue;
                    if (w.Left != c1 && w.Left != c2 && w.Right != c1 && w.Right != c2) continue;
                    double px, py;
                    if (!TryPos(edges, w, t, out px, out py)) continue;
                    NoteRidge(ridges, c1, c2, new SkNode(px, py, t), edges);
                }
                if (a.Prev != null && b.Next != null) { a.Prev.Next = b.Next; b.Next.Prev = a.Prev; }
            }
            else
            {
                // A new vertex between c1 and c2 is born at the event point and spliced in place
                // of a and b. It stays alive only if its neighbours are distinct and not itself;
                // otherwise it is killed and unlinked.
                var w = new SkVert { Left = c1, Right = c2, BirthX = x, BirthY = y, BirthT = t };
                InitSkMotion(w, edges);
                w.Prev = a.Prev; w.Next = b.Next;
                if (a.Prev != null) a.Prev.Next = w;
                if (b.Next != null) b.Next.Prev = w;
                if (w.Prev != w && w.Next != w && w.Prev != w.Next) all.Add(w);
                else { w.Alive = false; if (w.Prev != null && w.Next != null && w.Prev != w) { w.Prev.Next = w.Next; w.Next.Prev = w.Prev; } }
            }
        }

        /// <summary>
        /// Replaces reflex vertex v, which reached edge k between u and u.Next, with two vertices
        /// born at that point. w1 links v.Prev to u.Next and w2 links u to v.Next, which cuts one
        /// wavefront loop into two.
        /// </summary>
        private static void Split(List<SkVert> all, SkEdge[] edges,
            SkVert v, SkVert u, int k, double x, double y, double t, List<SkSeg> segs)
        {
            if (v == null || u == null || !v.Alive || !u.Alive) return;
            // u.Next is captured here because u.Next is reassigned to w2 below.
            var nb = u.Next;
            if (nb == null) return;
            DeathArc(segs, v, x, y, t);

            var w1 = new SkVert { Left = v.Left, Right = k, BirthX = x, BirthY = y, BirthT = t };
            var w2 = new SkVert { Left = k, Right = v.Right, BirthX = x, BirthY = y, BirthT = t };
            InitSkMotion(w1, edges); InitSkMotion(w2, edges);

            w1.Prev = v.Prev; w1.Next = nb;
            if (v.Prev != null) v.Prev.Next = w1;
            nb.Prev = w1;

            w2.Prev = u; w2.Next = v.Next;
            u.Next = w2;
            if (v.Next != null) v.Next.Prev = w2;

            v.Alive = false;
            all.Add(w1); all.Add(w2);
        }

        private static void SnapAdjacent(List<SkVert> all, SkEdge[] edges, bool[] done,
            double t, List<SkSeg> segs, Dictionary<long, List<SkNode>> ridges)
        {
            // Works on a snapshot, so vertices created by Collapse here wait for the next round.
            // Alive is checked again because collapses kill entries during the scan.
            var live = new List<SkVert>();
            foreach (var v in all) if (v.Alive) live.Add(v);
            for (int i = 0; i < live.Count; i++)
            {
                if (!live[i].Alive) continue;
                double ax, ay;
                if (!TryPos(edges, live[i], t, out ax, out ay)) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    if (i == j || !live[j].Alive) continue;
                    double bx, by;
                    if (!TryPos(edges, live[j], t, out bx, out by)) continue;
                    double dx = ax - bx, dy = ay - by;
                    // Vertices within 1e-5 of each other at time t count as coincident. Every such
                    // pair notes ridge pairs, but only direct neighbours in link order are
                    // collapsed.
                    if (dx * dx + dy * dy > 1e-10) continue;
                    NoteOppositePairs(ridges, live[i].Left, live[i].Right, live[j].Left, live[j].Right, ax, ay, t, edges);
                    if (live[i].Next == live[j])
                        Collapse(all, edges, done, live[i], live[j], ax, ay, t, segs, ridges);
                }
            }
        }

        private static void KillTinyLoops(List<SkVert> all, SkEdge[] edges,
            List<SkSeg> segs, Dictionary<long, List<SkNode>> ridges, double t)
        {
            // Walks each wavefront loop once from an unvisited live vertex, capped at all.Count+2
            // steps.
            var seen = new HashSet<SkVert>();
            foreach (var s in all)
            {
                if (!s.Alive || seen.Contains(s)) continue;
                var cyc = new List<SkVert>();
                var c = s; int guardC = 0;
                do { cyc.Add(c); seen.Add(c); c = c.Next; }
                while (c != null && c != s && guardC++ < all.Count + 2);
                // A lone vertex ends its trace at its position at t, or at its birth point if that
                // position cannot be computed. Two-vertex loops go to TryFinishTwoCycleVerts, and
                // all loops of two or fewer vertices are marked dead.
                if (cyc.Count == 1)
                {
                    var v = cyc[0];
                    double px, py;
                    if (!TryPos(edges, v, t, out px, out py)) { px = v.BirthX; py = v.BirthY; }
                    DeathArc(segs, v, px, py, t);
                }
                else if (cyc.Count == 2)
                    TryFinishTwoCycleVerts(cyc[0], cyc[1], edges, segs, ridges, t);
                if (cyc.Count <= 2) foreach (var v in cyc) v.Alive = false;
            }
        }
    }
}
