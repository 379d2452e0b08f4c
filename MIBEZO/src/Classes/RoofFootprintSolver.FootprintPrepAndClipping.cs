/*
 * Prepares roof footprints held as parallel arrays and carves them into sloped roof faces. A
 * footprint is px/py per vertex plus per-edge data (def, pct, rel, or has and tan) stored at each
 * edge's start vertex; SnapAxisAligned, MergeCollinear, DropVertex and ReverseFootprintRing keep
 * those arrays aligned while they edit the ring. InitPlanes turns each sloped edge into a plane
 * (start point, left-hand unit normal, tangent), and PlaneZ reads heights from it.
 * TryBuildGableQuad, BuildConvexExact and BuildEnvelope split the footprint into per-plane regions
 * by half-plane clipping and polygon booleans, then lift them with EmitLifted. Eave heights come
 * from the static _activeEaveZ through EaveZ, falling back to baseZ when it is unset.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    public static partial class RoofFootprintSolver
    {
        // ─────────────────────────────────────────────────────────────────────
        // Union a list of piece rings into one or more simple polygons via
        // PolygonBoolean.Union. Rings that are missing or have fewer than three
        // points are skipped; tiny results are dropped and the rest are
        // oriented counter-clockwise. If the union yields nothing usable, the
        // original pieces are returned unchanged.
        // ─────────────────────────────────────────────────────────────────────
        private static List<List<Vec2>> UnionPiecesClipper(List<List<Vec2>> pieces)
        {
            // Zero or one piece needs no union and is returned as is; a null list yields a new
            // empty list.
            if (pieces == null || pieces.Count <= 1)
                return pieces ?? new List<List<Vec2>>();
            var subject = new List<IList<MIBEZO.GeometryCore.GeometryPoint2>>();
            for (var i = 0; i < pieces.Count; i++)
            {
                if (pieces[i] == null || pieces[i].Count < 3) continue;
                var gp = new List<MIBEZO.GeometryCore.GeometryPoint2>(pieces[i].Count);
                for (var k = 0; k < pieces[i].Count; k++)
                    gp.Add(new MIBEZO.GeometryCore.GeometryPoint2(pieces[i][k].X, pieces[i][k].Y));
                subject.Add(gp);
            }
            var merged = MIBEZO.GeometryCore.PolygonBoolean.Union(subject);
            var outPieces = new List<List<Vec2>>();
            for (var k = 0; k < merged.Count; k++)
            {
                var area = OffsetArea(merged[k]);
                if (area < 1e-6) continue;
                var ring = new List<Vec2>(merged[k].Count);
                for (var i = 0; i < merged[k].Count; i++) ring.Add(new Vec2(merged[k][i].X, merged[k][i].Y));
                if (PolyArea2(ring) < 0d) ring.Reverse();
                outPieces.Add(ring);
            }
            return outPieces.Count > 0 ? outPieces : pieces;
        }

        /// <summary>
        /// Estimates how much of the footprint the faces cover in plan by sampling a 49 × 49 grid
        /// (both ends included, 2401 points) over the footprint's bounding box. Only samples inside
        /// the footprint count, and covered counts those that no face contains, so the result is 1
        /// minus that share. Example: 1000 inside samples with 20 missed gives 0.98. It returns 0
        /// with no faces, fewer than three vertices or no inside sample.
        /// </summary>
        private static double FootprintCoverageScore(double[] px, double[] py, int n, List<Face> faces)
        {
            if (faces == null || faces.Count == 0 || n < 3) return 0.0;
            double minX = px[0], maxX = px[0], minY = py[0], maxY = py[0];
            for (var i = 1; i < n; i++)
            {
                if (px[i] < minX) minX = px[i];
                if (px[i] > maxX) maxX = px[i];
                if (py[i] < minY) minY = py[i];
                if (py[i] > maxY) maxY = py[i];
            }

            var inside = 0;
            var covered = 0;
            // Dividing by 48 puts index 0 and index 48 exactly on the box edges; a flat box
            // repeats one coordinate on that axis.
            for (var gj = 0; gj <= 48; gj++)
                for (var gi = 0; gi <= 48; gi++)
                {
                    var sx = minX + (maxX - minX) * gi / 48.0;
                    var sy = minY + (maxY - minY) * gj / 48.0;
                    if (!PointInPoly(sx, sy, px, py, n)) continue;
                    inside++;
                    // best turns true at the first face that contains the sample, and the search
                    // stops there.
                    var best = false;
                    for (var k = 0; k < faces.Count; k++)
                    {
                        if (PointInRoofFace(sx, sy, faces[k])) { best = true; break; }
                    }
                    if (!best) covered++;
                }
            if (inside == 0) return 0.0;
            return 1.0 - covered / (double)inside;
        }

        /// <summary>
        /// Tests the face in plan only. Its X and Y values are copied into new arrays on every
        /// call, and a face with fewer than three points contains nothing.
        /// </summary>
        private static bool PointInRoofFace(double x, double y, Face face)
        {
            if (face.Points == null || face.Points.Count < 3) return false;
            var fx = new double[face.Points.Count];
            var fy = new double[face.Points.Count];
            for (var i = 0; i < face.Points.Count; i++) { fx[i] = face.Points[i].X; fy[i] = face.Points[i].Y; }
            return PointInPoly(x, y, fx, fy, fx.Length);
        }

        /// <summary>
        /// True when at least two footprint edges are sloped and every sloped edge shares
        /// one common pitch (tan), within eps.
        /// </summary>
        private static bool SlopedEdgesEqualPitch(bool[] has, double[] tan, int n)
        {
            // first counts the sloped edges seen so far, and tn0 holds the pitch of the first one,
            // so zero or one sloped edge gives false. Example: has set on edges 0, 2 and 3, each
            // with tan 0.5, returns true; a value of 0.50000002 at edge 3 fails the 1e-8 test.
            var first = 0;
            var tn0 = 0.0;
            for (var i = 0; i < n; i++)
            {
                if (!has[i]) continue;
                if (first == 0) tn0 = tan[i];
                else if (Math.Abs(tan[i] - tn0) > 1e-8) return false;
                first++;
            }
            return first >= 2;
        }

        /// <summary>
        /// Removes one vertex at a time and rescans from the start, because the arrays shrink and
        /// indices shift. A vertex goes when an adjacent edge is shorter than 1e-9, or when it lies
        /// within 0.008 of the chord between its neighbours while the path keeps going forward. The
        /// loop stops when a scan changes nothing, when three vertices remain, or after 64
        /// removals.
        /// </summary>
        private static void MergeCollinear(ref double[] px, ref double[] py, ref int[] def, ref double[] pct, ref double[] rel, ref int n)
        {
            if (n < 3) return;
            var changed = true;
            var iter = 0;
            while (changed && n > 3 && iter++ < 64)
            {
                changed = false;
                for (var i = 0; i < n; i++)
                {
                    var prev = (i - 1 + n) % n;
                    var next = (i + 1) % n;
                    var v0x = px[i] - px[prev];
                    var v0y = py[i] - py[prev];
                    var v1x = px[next] - px[i];
                    var v1y = py[next] - py[i];
                    var l0 = Math.Sqrt(v0x * v0x + v0y * v0y);
                    var l1 = Math.Sqrt(v1x * v1x + v1y * v1y);
                    if (l0 < 1e-9 || l1 < 1e-9)
                    {
                        DropVertex(ref px, ref py, ref def, ref pct, ref rel, ref n, i, prev);
                        changed = true;
                        break;
                    }
                    // cross divided by cLen is the perpendicular distance of vertex i from the
                    // line prev→next. Example: prev (0,0), i (5,0.005), next (10,0) gives cross
                    // 0.05, cLen 10 and distance 0.005, so i is dropped.
                    var cross = (px[next] - px[prev]) * (py[i] - py[prev]) - (py[next] - py[prev]) * (px[i] - px[prev]);
                    var cLen = Math.Sqrt((px[next] - px[prev]) * (px[next] - px[prev]) + (py[next] - py[prev]) * (py[next] - py[prev]));
                    // Coinciding neighbours leave no line to measure against, so this vertex is
                    // not tested.
                    if (cLen < 1e-12) continue;

                    var dist = Math.Abs(cross) / cLen;
                    var dot = v0x * v1x + v0y * v1y;
                    // A negative dot means the ring turns back at i, forming a spike, which is
                    // kept even when its distance is small.
                    if (dot < 0) continue;
                    if (dist <= 0.008)
                    {
                        DropVertex(ref px, ref py, ref def, ref pct, ref rel, ref n, i, prev);
                        changed = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes vertex i and folds the data of the edge that starts at i into the edge that
        /// starts at prev, which now runs to the old next vertex. A non-zero def at i replaces a
        /// zero one at prev. When both are non-zero, prev keeps its def, takes i's pct only if its
        /// own is about zero, and keeps the larger rel. When only prev is non-zero it is left
        /// unchanged. New arrays one element shorter replace the old ones, and n drops by one.
        /// </summary>
        private static void DropVertex(ref double[] px, ref double[] py, ref int[] def, ref double[] pct, ref double[] rel, ref int n, int i, int prev)
        {
            if (def[prev] == 0 && def[i] != 0) { def[prev] = def[i]; pct[prev] = pct[i]; rel[prev] = rel[i]; }
            else if (def[prev] != 0 && def[i] != 0)
            {
                if (pct[prev] < 1e-6 && pct[i] > 1e-6) pct[prev] = pct[i];
                if (rel[i] > rel[prev]) rel[prev] = rel[i];
            }
            else if (def[prev] == 0 && def[i] == 0)
            {
                if (rel[i] > rel[prev]) rel[prev] = rel[i];
            }
            var npx = new double[n - 1];
            var npy = new double[n - 1];
            var ndef = new int[n - 1];
            var npct = new double[n - 1];
            var nrel = new double[n - 1];
            var z = 0;
            for (var k = 0; k < n; k++)
            {
                if (k == i) continue;
                npx[z] = px[k]; npy[z] = py[k]; ndef[z] = def[k]; npct[z] = pct[k]; nrel[z] = rel[k]; z++;
            }
            px = npx; py = npy; def = ndef; pct = npct; rel = nrel; n--;
        }

        /// <summary>
        /// Reverses the winding while keeping each edge's data on the same physical edge. After
        /// reversal, the edge from old vertices i to i+1 starts at new index n−2−i (mod n). Example
        /// with n = 4: old edge 0 moves to index 2 and old edge 3 stays at 3. px and py are
        /// reversed in place; def, pct and rel get new arrays.
        /// </summary>
        private static void ReverseFootprintRing(ref double[] px, ref double[] py, ref int[] def, ref double[] pct, ref double[] rel, ref int n)
        {
            Array.Reverse(px);
            Array.Reverse(py);
            var nd = new int[n];
            var np = new double[n];
            var nc = new double[n];
            for (var i = 0; i < n; i++)
            {
                var j = (n - 2 - i + n) % n;
                nd[j] = def[i]; np[j] = pct[i]; nc[j] = rel[i];
            }
            def = nd; pct = np; rel = nc;
        }

        /// <summary>
        /// Same index remapping as the overload above, applied to has and tan; n is passed by value
        /// because the count does not change.
        /// </summary>
        private static void ReverseFootprintRing(ref double[] px, ref double[] py, ref bool[] has, ref double[] tan, int n)
        {
            Array.Reverse(px);
            Array.Reverse(py);
            var nh = new bool[n];
            var nt = new double[n];
            for (var i = 0; i < n; i++)
            {
                var j = (n - 2 - i + n) % n;
                nh[j] = has[i];
                nt[j] = tan[i];
            }
            has = nh; tan = nt;
        }

        /// <summary>Snap jittered building rings (0.002 m tol) so straight skeletons stay orthogonal.</summary>
        private static void SnapAxisAligned(double[] px, double[] py, int n)
        {
            const double eps = 0.002;
            // Four passes let a snap spread along the ring. Moving vertex j changes the next edge,
            // and the closing edge from n−1 to 0 moves vertex 0 after edge 0 was already checked.
            // The arrays are changed in place.
            for (var pass = 0; pass < 4; pass++)
            {
                for (var i = 0; i < n; i++)
                {
                    var j = (i + 1) % n;
                    var dx = px[j] - px[i];
                    var dy = py[j] - py[i];
                    // An edge counts as vertical when its x change is under 0.002 but its y change
                    // is not, and its end vertex then takes the start's x. Example:
                    // (0,0)→(0.001,5) ends at (0,5). Edges that are short on both axes are left
                    // alone.
                    if (Math.Abs(dx) < eps && Math.Abs(dy) >= eps) px[j] = px[i];
                    else if (Math.Abs(dy) < eps && Math.Abs(dx) >= eps) py[j] = py[i];
                }
            }
        }

        /// <summary>
        /// Builds one plane per edge i, which runs from vertex i to i+1. ex/ey is the edge's start,
        /// and nx/ny is its left-hand unit normal, which points into the footprint for a
        /// counter-clockwise ring. When def[i] is non-zero, has is set and tan comes from
        /// TanFromDegrees(pctArr[i]). Edges shorter than 1e-9 keep a zero normal and stay unsloped.
        /// </summary>
        private static void InitPlanes(double[] px, double[] py, int n,
            int[] def, double[] pctArr,
            out bool[] has,
            out double[] tan, out double[] ex, out double[] ey, out double[] nx, out double[] ny)
        {
            has = new bool[n];
            tan = new double[n]; ex = new double[n]; ey = new double[n]; nx = new double[n]; ny = new double[n];
            for (var i = 0; i < n; i++)
            {
                var j = (i + 1) % n;
                ex[i] = px[i]; ey[i] = py[i];
                var ddx = px[j] - px[i]; var ddy = py[j] - py[i];
                var len = Math.Sqrt(ddx * ddx + ddy * ddy);
                if (len < 1e-9) continue;
                nx[i] = -ddy / len; ny[i] = ddx / len;
                if (def[i] != 0)
                {
                    has[i] = true;
                    tan[i] = TanFromDegrees(pctArr[i]);
                }
            }
        }

        /// <summary>
        /// Shoelace formula; the signed result is positive for a counter-clockwise ring. Example:
        /// the unit square listed counter-clockwise gives 1.
        /// </summary>
        private static double PolygonArea(double[] x, double[] y, int n)
        {
            var area = 0.0;
            for (var i = 0; i < n; i++)
            {
                var j = (i + 1) % n;
                area += x[i] * y[j] - x[j] * y[i];
            }
            return area * 0.5;
        }

        /// <summary>
        /// Checks that each turn over consecutive vertex triples has the same sign. Triples with a
        /// cross product under 1e-12 are ignored, so an all-collinear ring returns true; either
        /// winding passes.
        /// </summary>
        private static bool IsConvexPolygon(double[] px, double[] py, int n)
        {
            var sign = 0;
            for (var i = 0; i < n; i++)
            {
                var ax = px[i]; var ay = py[i];
                var bx = px[(i + 1) % n]; var by = py[(i + 1) % n];
                var cx = px[(i + 2) % n]; var cy = py[(i + 2) % n];
                var cross = (bx - ax) * (cy - by) - (by - ay) * (cx - bx);
                if (Math.Abs(cross) < 1e-12) continue;
                var cs = cross > 0 ? 1 : -1;
                if (sign == 0) sign = cs;
                else if (cs != sign) return false;
            }
            return true;
        }

        /// <summary>
        /// Four-sided footprint with two opposite sloped eaves: finds the ridge line where
        /// both eave planes meet (honouring their own eave heights and pitches) and emits
        /// two quad faces that share it. An eave with a pitch under 0.5° borrows the other
        /// eave's pitch. Returns false when the footprint does not have exactly that shape.
        /// </summary>
        private static bool TryBuildGableQuad(
            double[] px, double[] py, int[] def, double[] pctArr, double[] eaveZ,
            List<Face> faces)
        {
            // s0 and s1 take the first two sloped edges in index order, so s0 < s1, and the
            // opposite test below passes only for (0, 2) or (1, 3). Only indices 0 to 3 are read,
            // and they are treated as the whole ring.
            var s0 = -1;
            var s1 = -1;
            for (var i = 0; i < 4; i++)
            {
                if (def[i] == 0) continue;
                if (s0 < 0) s0 = i;
                else if (s1 < 0) s1 = i;
                else return false;
            }
            if (s0 < 0 || s1 < 0) return false;
            if ((s0 + 2) % 4 != s1) return false;

            var tA = TanFromDegrees(pctArr[s0]);
            var tB = TanFromDegrees(pctArr[s1]);
            if (pctArr[s0] < 0.5) tA = tB;
            if (pctArr[s1] < 0.5) tB = tA;
            // With eaveZ missing or too short, eave A sits at 0 and eave B at the same height as
            // A.
            var eaveA = eaveZ != null && s0 < eaveZ.Length ? eaveZ[s0] : 0.0;
            var eaveB = eaveZ != null && s1 < eaveZ.Length ? eaveZ[s1] : eaveA;

            // Spine: midpoints of the two eaves.
            var gx = 0.5 * (px[s0] + px[(s0 + 1) % 4]);
            var gy = 0.5 * (py[s0] + py[(s0 + 1) % 4]);
            var hx = 0.5 * (px[s1] + px[(s1 + 1) % 4]);
            var hy = 0.5 * (py[s1] + py[(s1 + 1) % 4]);
            var vx = hx - gx;
            var vy = hy - gy;
            var planDist = Math.Sqrt(vx * vx + vy * vy);
            if (planDist < 1e-9) return false;

            // Both planes meet where eaveA + tA*d = eaveB + tB*(planDist - d).
            var tanSum = tA + tB;
            if (tanSum < 1e-12) return false;
            // Solves eaveA + tA·d = eaveB + tB·(planDist − d) for d, the plan distance of the
            // ridge from eave A. Example: eaves at 3 and 4, both tangents 0.5 and planDist 10 give
            // dA = (1 + 5) / 1 = 6 and ridgeZ = 6, which eave B also reaches after 4.
            var dA = (eaveB - eaveA + tB * planDist) / tanSum;
            // The clamp keeps the ridge strictly between the two eaves, so neither face collapses
            // to a line when the eave heights differ a lot.
            if (dA < planDist * 0.0001) dA = planDist * 0.0001;
            if (dA > planDist * 0.9999) dA = planDist * 0.9999;
            var ridgeZ = eaveA + tA * dA;
            // t is the ridge's fraction of the way from eave A to eave B, applied along both side
            // edges a1→b0 and a0→b1.
            var t = dA / planDist;

            var a0 = s0;
            var a1 = (s0 + 1) % 4;
            var b0 = (s0 + 2) % 4;
            var b1 = (s0 + 3) % 4;
            var ridgeNear = new Vec3(px[a1] + t * (px[b0] - px[a1]), py[a1] + t * (py[b0] - py[a1]), ridgeZ);
            var ridgeFar = new Vec3(px[a0] + t * (px[b1] - px[a0]), py[a0] + t * (py[b1] - py[a0]), ridgeZ);

            // Face A runs a0, a1, ridgeNear, ridgeFar and face B runs b0, b1, ridgeFar, ridgeNear,
            // so both follow the footprint's order and share the ridge edge in opposite
            // directions.
            AddFacePolygon(faces, new List<Vec3> { new Vec3(px[a0], py[a0], eaveA), new Vec3(px[a1], py[a1], eaveA), ridgeNear, ridgeFar });
            AddFacePolygon(faces, new List<Vec3> { new Vec3(px[b0], py[b0], eaveB), new Vec3(px[b1], py[b1], eaveB), ridgeFar, ridgeNear });
            return true;
        }

        /// <summary>
        /// Convex footprints: for each distinct sloped plane, the footprint is clipped by the
        /// dominance half-plane against every other plane and the remaining region is lifted
        /// onto that plane.
        /// </summary>
        private static void BuildConvexExact(double[] px, double[] py, int n,
            bool[] has, double[] tan, double[] ex, double[] ey, double[] nx, double[] ny,
            double baseZ, List<Face> faces)
        {
            var poly = new List<Vec2>(n);
            for (var i = 0; i < n; i++) poly.Add(new Vec2(px[i], py[i]));
            var edgeDone = new bool[n];
            for (var e = 0; e < n; e++)
            {
                // Edges in the same plane as e are marked done here, so their plane yields one
                // face, lifted with e's plane.
                if (!has[e] || edgeDone[e]) continue;
                for (var k = 0; k < n; k++)
                {
                    if (!has[k]) continue;
                    if (k == e || SameSlopePlane(tan, nx, ny, ex, ey, e, k)) edgeDone[k] = true;
                }

                var region = new List<Vec2>(poly);
                for (var e2 = 0; e2 < n; e2++)
                {
                    if (!has[e2]) continue;
                    if (!SameSlopePlane(tan, nx, ny, ex, ey, e, e2))
                    {
                        // An all-zero half-plane would keep every point, so it is skipped.
                        DominanceHalfPlane(e, e2, tan, nx, ny, ex, ey, baseZ, out var hA, out var hB, out var hC);
                        if (Math.Abs(hA) < 1e-15 && Math.Abs(hB) < 1e-15 && Math.Abs(hC) < 1e-15) continue;
                        region = ClipHalfPlane(region, hA, hB, hC);
                        // Fewer than three points means the region is empty, and later clips
                        // cannot restore it.
                        if (region.Count < 3) break;
                    }
                }

                region = CleanPoly(region, 1e-8);
                if (region.Count < 3) continue;
                EmitLifted(faces, region, e, tan, ex, ey, nx, ny, baseZ);
            }
        }

        /// <summary>
        /// Lifts each plan point onto the plane of edge through PlaneZ, never below that edge's
        /// eave height, so points on the outer side of the eave line sit at eave level. The lifted
        /// ring is added as one face.
        /// </summary>
        private static void EmitLifted(List<Face> faces, List<Vec2> region, int edge,
            double[] tan, double[] ex, double[] ey, double[] nx, double[] ny, double baseZ)
        {
            var e0 = EaveZ(edge, baseZ);
            var lifted = new List<Vec3>(region.Count);
            for (var j = 0; j < region.Count; j++)
            {
                var xx = region[j].X;
                var yy = region[j].Y;
                var z = PlaneZ(edge, xx, yy, tan, ex, ey, nx, ny, baseZ);
                if (z < e0) z = e0;
                lifted.Add(new Vec3(xx, yy, z));
            }
            AddFacePolygon(faces, lifted);
        }

        /// <summary>
        /// Reads the per-edge eave height from the static _activeEaveZ when it is set and long
        /// enough, and otherwise returns the caller's fallback. Every builder here, and
        /// SameSlopePlane, sees whatever was last stored in that field.
        /// </summary>
        private static double EaveZ(int edge, double fallbackBaseZ)
        {
            if (_activeEaveZ != null && edge >= 0 && edge < _activeEaveZ.Length)
                return _activeEaveZ[edge];
            return fallbackBaseZ;
        }

        /// <summary>
        /// d is the signed distance of (x, y) from the edge line along its normal, positive on the
        /// normal's side, and height rises from the eave by tan per unit. Example: eave 3, tan 0.5
        /// and d = 4 give 5.
        /// </summary>
        private static double PlaneZ(int i, double x, double y,
            double[] tan, double[] ex, double[] ey, double[] nx, double[] ny, double baseZ)
        {
            var d = (x - ex[i]) * nx[i] + (y - ey[i]) * ny[i];
            var eave = EaveZ(i, baseZ);
            return eave + tan[i] * d;
        }

        /// <summary>
        /// One Sutherland–Hodgman step: it keeps the part of poly where a·x + b·y + c ≤ 1e-9,
        /// walking each edge from the previous vertex q to p. Example: square
        /// (0,0),(2,0),(2,2),(0,2) with a = 1, b = 0, c = −1 gives (0,0),(1,0),(1,2),(0,2). The
        /// output can repeat points, which CleanPoly later removes.
        /// </summary>
        private static List<Vec2> ClipHalfPlane(List<Vec2> poly, double a, double b, double c)
        {
            var outp = new List<Vec2>();
            if (poly == null || poly.Count == 0) return outp;
            for (var i = 0; i < poly.Count; i++)
            {
                var p = poly[i];
                var q = poly[(i - 1 + poly.Count) % poly.Count];
                var dp = a * p.X + b * p.Y + c;
                var dq = a * q.X + b * q.Y + c;
                // The small tolerance counts points on the line as inside, so edges lying on the
                // line survive.
                var pin = dp <= 1e-9;
                var qin = dq <= 1e-9;
                if (pin)
                {
                    if (!qin) outp.Add(Intersect(q, p, dq, dp));
                    outp.Add(p);
                }
                else if (qin)
                {
                    outp.Add(Intersect(q, p, dq, dp));
                }
            }
            return outp;
        }

        /// <summary>
        /// Interpolates from p (value dp) toward q (value dq) at t = dp / (dp − dq), where the
        /// value crosses zero. Example: dp = −1 and dq = 1 give t = 0.5. Nearly equal values fall
        /// back to the midpoint, and t is clamped to [0, 1] so the point stays on the segment.
        /// </summary>
        private static Vec2 Intersect(Vec2 p, Vec2 q, double dp, double dq)
        {
            var denom = dp - dq;
            var t = Math.Abs(denom) < 1e-15 ? 0.5 : dp / denom;
            if (t < 0) t = 0; if (t > 1) t = 1;
            return new Vec2(p.X + t * (q.X - p.X), p.Y + t * (q.Y - p.Y));
        }

        /// <summary>
        /// Drops each point closer than tol to the last kept point, then drops the last point if it
        /// repeats the first, since the ring closes implicitly. Collinear points stay, and null
        /// gives an empty list.
        /// </summary>
        private static List<Vec2> CleanPoly(List<Vec2> poly, double tol)
        {
            var outp = new List<Vec2>();
            if (poly == null) return outp;
            for (var i = 0; i < poly.Count; i++)
            {
                var p = poly[i];
                if (outp.Count > 0)
                {
                    var q = outp[outp.Count - 1];
                    if (Dist2(p, q) < tol * tol) continue;
                }
                outp.Add(p);
            }
            if (outp.Count >= 2 && Dist2(outp[0], outp[outp.Count - 1]) < tol * tol)
                outp.RemoveAt(outp.Count - 1);
            return outp;
        }

        /// <summary>
        /// Returns the squared distance, which callers compare with tol squared so no square root
        /// is needed.
        /// </summary>
        private static double Dist2(Vec2 a, Vec2 b)
        {
            var dx = a.X - b.X;
            var dy = a.Y - b.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Ear-clips the footprint, then for each distinct sloped plane clips every fan
        /// triangle to the plane's dominance zone, merges the pieces and lifts them onto the
        /// plane. Falls back to the uneven, convex or straight-skeleton builders when the
        /// fan is unusable or the pieces cover too little of the footprint.
        /// </summary>
        private static void BuildEnvelope(double[] px, double[] py, int n,
            bool[] has, double[] tan, double[] ex, double[] ey, double[] nx, double[] ny,
            double baseZ, List<Face> faces)
        {
            if (n < 3) return;
            // fan is a flat list of vertex indices read three at a time, one triangle per triple.
            var fan = EarClipPoly(px, py, n);
            if (fan == null || fan.Count < 3)
            {
                // With no usable fan, the choice matches the final fallback, except that uneven
                // eaves go straight to BuildConvexExact.
                if (HasUnevenEaveHeights(n) || IsConvexPolygon(px, py, n))
                    BuildConvexExact(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
                else
                    BuildStraightSkeleton(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
                return;
            }

            // Edges lying in the same slope plane share one plane id.
            var planeId = new int[n];
            // Each edge starts with its own id. Each sloped edge then takes the already-resolved
            // id of the first earlier sloped edge that SameSlopePlane matches, so a group's id is
            // always the index of a sloped edge. Unsloped edges keep their own index, which no
            // group uses.
            for (var i = 0; i < n; i++) planeId[i] = i;
            for (var i = 0; i < n; i++)
            {
                if (!has[i]) continue;
                for (var k = 0; k < i; k++)
                {
                    if (!has[k]) continue;
                    if (!SameSlopePlane(tan, nx, ny, ex, ey, i, k)) continue;
                    planeId[i] = planeId[k];
                    break;
                }
            }

            var done = new bool[n];
            var built = new List<Face>();
            for (var e = 0; e < n; e++)
            {
                if (!has[e] || done[e]) continue;
                var id = planeId[e];
                // Marking the whole group done means each plane is built once, from its first edge
                // e, and every lift uses e's plane.
                for (var k = 0; k < n; k++)
                    if (planeId[k] == id) done[k] = true;

                var pieces = new List<List<Vec2>>();
                for (var f = 0; f + 2 < fan.Count; f += 3)
                {
                    var tri = new List<Vec2>(3)
                    {
                        new Vec2(px[fan[f]], py[fan[f]]),
                        new Vec2(px[fan[f + 1]], py[fan[f + 1]]),
                        new Vec2(px[fan[f + 2]], py[fan[f + 2]]),
                    };
                    var clipped = new List<List<Vec2>> { tri };
                    // First, keep the part of the triangle on the normal side of edge e's line,
                    // where PlaneZ's distance is not negative.
                    clipped = ClipPiecesInward(clipped, nx[e], ny[e], ex[e], ey[e], true);

                    // Next, cut along the bisector between each edge of the group and each
                    // neighbouring sloped edge that belongs to another plane.
                    for (var k = 0; k < n; k++)
                    {
                        if (planeId[k] != id) continue;
                        var prev = (k - 1 + n) % n;
                        var next = (k + 1) % n;
                        if (has[prev] && planeId[prev] != id) clipped = ClipPiecesBisector(clipped, k, prev, tan, nx, ny, ex, ey);
                        if (has[next] && planeId[next] != id) clipped = ClipPiecesBisector(clipped, k, next, tan, nx, ny, ex, ey);
                    }

                    // SplitByCompetitor then splits the surviving pieces against every other
                    // sloped plane and appends the parts it keeps to split; an empty result ends
                    // this triangle early.
                    for (var k = 0; k < n; k++)
                    {
                        if (!has[k] || planeId[k] == id) continue;
                        var split = new List<List<Vec2>>();
                        for (var p = 0; p < clipped.Count; p++)
                            SplitByCompetitor(clipped[p], e, k, n, has, tan, nx, ny, ex, ey, split);
                        clipped = split;
                        if (clipped.Count == 0) break;
                    }

                    for (var p = 0; p < clipped.Count; p++)
                    {
                        var cleaned = CleanPoly(clipped[p], 1e-7);
                        // Pieces with fewer than three distinct points, or a PolyArea2 magnitude
                        // of 1e-8 or less, are dropped.
                        if (cleaned.Count >= 3 && Math.Abs(PolyArea2(cleaned)) > 1e-8) pieces.Add(cleaned);
                    }
                }

                // The pieces of one plane are merged, stripped of collinear points, turned
                // counter-clockwise and lifted into built, which stays apart from faces until the
                // result has been checked.
                pieces = MergePieces(pieces);
                for (var p = 0; p < pieces.Count; p++)
                {
                    var ring = DropColinear2(pieces[p], 1e-8);
                    if (ring.Count < 3) continue;
                    if (PolyArea2(ring) < 0d) ring.Reverse();
                    EmitLifted(built, ring, e, tan, ex, ey, nx, ny, baseZ);
                }
            }

            var builtArea = 0.0;
            for (var i = 0; i < built.Count; i++) builtArea += Math.Abs(FaceAreaXy(built[i]));
            var footprintArea = Math.Abs(PolygonArea(px, py, n));
            // The built faces are accepted only when there is at least one, their plan area
            // reaches 90 % of the footprint minus 0.25, and coverage is at least 0.98. Example: a
            // footprint of area 100 needs at least 89.75 of face area.
            if (built.Count == 0 || builtArea < footprintArea * 0.9 - 0.25 || FootprintCoverageScore(px, py, n, built) < 0.98)
            {
                if (HasUnevenEaveHeights(n))
                {
                    // For uneven eaves, the tri-envelope result is kept when faces holds at least
                    // two faces afterwards; otherwise the list is cleared and BuildConvexExact
                    // rebuilds it.
                    BuildUnevenTriEnvelope(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
                    if (faces.Count >= 2) return;
                    faces.Clear();
                    BuildConvexExact(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
                }
                else if (IsConvexPolygon(px, py, n))
                    BuildConvexExact(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
                else
                    BuildStraightSkeleton(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
            }
            else
            {
                // Only on this path do the envelope faces reach the caller's list.
                faces.AddRange(built);
            }
        }

        /// <summary>
        /// Two edges share a plane when their tangents agree within 1e-8 and their eave heights
        /// within 1e-6 (0 when none are set). Their normals must also point the same way (dot at
        /// least 0.999999, under about 0.08°), and their offsets n·e must agree within 1e-6, so
        /// both edges lie on one line with the same rise.
        /// </summary>
        private static bool SameSlopePlane(double[] tan, double[] nx, double[] ny, double[] ex, double[] ey, int i, int k)
        {
            if (Math.Abs(tan[i] - tan[k]) > 1e-8) return false;
            if (Math.Abs(EaveZ(i, 0.0) - EaveZ(k, 0.0)) > 1e-6) return false;
            var dot = nx[i] * nx[k] + ny[i] * ny[k];
            if (dot < 0.999999) return false;
            var offI = nx[i] * ex[i] + ny[i] * ey[i];
            var offK = nx[k] * ex[k] + ny[k] * ey[k];
            return Math.Abs(offI - offK) < 1e-6;
        }

        /// <summary>
        /// Removes from every piece the side of the line a·x + b·y + c = 0 where the value is
        /// non-negative, using a polygon difference against a large half-plane rectangle.
        /// </summary>
        private static List<List<Vec2>> ClipPiecesHalfClipper(List<List<Vec2>> pieces, double a, double b, double c)
        {
            var result = new List<List<Vec2>>();
            if (pieces == null) return result;
            // Negating the coefficients makes the cutter cover the side where a·x + b·y + c ≥ 0.
            // Because the rectangle reaches past every piece, the difference cuts along the line
            // alone.
            var cutter = HalfPlaneClipPolygon(pieces, -a, -b, -c);
            if (cutter == null || cutter.Count < 3) return result;

            var cutterRing = new List<MIBEZO.GeometryCore.GeometryPoint2>(cutter.Count);
            for (var i = 0; i < cutter.Count; i++)
                cutterRing.Add(new MIBEZO.GeometryCore.GeometryPoint2(cutter[i].X, cutter[i].Y));
            var clip = new List<IList<MIBEZO.GeometryCore.GeometryPoint2>> { cutterRing };

            for (var i = 0; i < pieces.Count; i++)
            {
                if (pieces[i] == null || pieces[i].Count < 3) continue;
                var subject = new List<MIBEZO.GeometryCore.GeometryPoint2>(pieces[i].Count);
                for (var k = 0; k < pieces[i].Count; k++)
                    subject.Add(new MIBEZO.GeometryCore.GeometryPoint2(pieces[i][k].X, pieces[i][k].Y));
                // Each piece is subtracted on its own and can split into several rings. Each ring
                // is cleaned and kept only with at least three points and a PolyArea2 magnitude
                // above 1e-8.
                var diff = MIBEZO.GeometryCore.PolygonBoolean.Difference(subject, clip);
                for (var r = 0; r < diff.Count; r++)
                {
                    var ring = new List<Vec2>(diff[r].Count);
                    for (var k = 0; k < diff[r].Count; k++) ring.Add(new Vec2(diff[r][k].X, diff[r][k].Y));
                    ring = CleanPoly(ring, 1e-8);
                    if (ring.Count >= 3 && Math.Abs(PolyArea2(ring)) > 1e-8) result.Add(ring);
                }
            }
            return result;
        }

        /// <summary>
        /// Rectangle well beyond the bounding box of all pieces, clipped to the half-plane
        /// a·x + b·y + c ≤ 0. Returns null when the pieces hold no points.
        /// </summary>
        private static List<Vec2> HalfPlaneClipPolygon(List<List<Vec2>> pieces, double a, double b, double c)
        {
            double minX = 1e100, minY = 1e100, maxX = -1e100, maxY = -1e100;
            for (var i = 0; i < pieces.Count; i++)
            {
                if (pieces[i] == null) continue;
                for (var k = 0; k < pieces[i].Count; k++)
                {
                    if (pieces[i][k].X < minX) minX = pieces[i][k].X;
                    if (pieces[i][k].X > maxX) maxX = pieces[i][k].X;
                    if (pieces[i][k].Y < minY) minY = pieces[i][k].Y;
                    if (pieces[i][k].Y > maxY) maxY = pieces[i][k].Y;
                }
            }
            // Min above max means no point was seen, which includes the case where every piece is
            // null or empty.
            if (minX > maxX) return null;

            // Padding by the larger bounding-box side plus 100 keeps the rectangle well clear of
            // every piece. Example: a 10 × 4 box is widened by 110 on each side.
            var pad = Math.Max(maxX - minX, maxY - minY) + 100.0;
            minX -= pad;
            maxX += pad;
            minY -= pad;
            maxY += pad;
            var rect = new List<Vec2>
            {
                new Vec2(minX, minY),
                new Vec2(maxX, minY),
                new Vec2(maxX, maxY),
                new Vec2(minX, maxY),
            };
            return CleanPoly(ClipHalfPlane(rect, a, b, c), 1e-8);
        }

        /// <summary>
        /// Applies ClipInward to each piece and drops any piece left with fewer than three points.
        /// </summary>
        private static List<List<Vec2>> ClipPiecesInward(List<List<Vec2>> pieces, double nx, double ny, double ex, double ey, bool inward)
        {
            var result = new List<List<Vec2>>();
            for (var i = 0; i < pieces.Count; i++)
            {
                var clipped = ClipInward(pieces[i], nx, ny, ex, ey, inward);
                if (clipped != null && clipped.Count >= 3) result.Add(clipped);
            }
            return result;
        }

        private static List<Vec2> ClipInward(List<Vec2> poly, double nx, double ny, double ex, double ey, bool inward)
        {
            // offset is n·e, so n·p − offset is the signed distance of p from the edge line. With
            // inward set, points at distance −1e-9 or more are kept, on the normal's side;
            // otherwise the opposite side is kept.
            var offset = nx * ex + ny * ey;
            if (inward) return CleanPoly(ClipHalfPlane(poly, -nx, -ny, offset), 1e-9);
            return CleanPoly(ClipHalfPlane(poly, nx, ny, -offset), 1e-9);
        }
    }
}
