/*
 * Turns a closed footprint ring with per-edge slope flags, slopes and eave heights into roof
 * faces. Solve and SolveFromPoints first normalise the ring by fixing its orientation, merging
 * collinear vertices and snapping near-axis edges, done twice. They then compute one eave height
 * per edge and publish it in a thread-static field for the length of the build. They try a
 * two-slope quad shortcut and otherwise hand per-edge planes to BuildHip, which runs a fallback
 * chain of builders and clears the list between failed tries. The rest checks how well faces cover
 * the footprint, clips triangles by plane dominance, and rejoins coplanar face fragments with the
 * leftover gaps.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core;
using MIBEZO.Core.Model;
using MIBEZO.GeometryCore;

namespace MIBEZO.Classes
{
    public static partial class RoofFootprintSolver
    {
        /// <summary>
        /// Eave heights of the solve running on this thread, one per edge. Each solve sets this
        /// field before any builder runs and resets it to null in a finally block, so
        /// HasUnevenEaveHeights sees it only during a solve. Concurrent solves on other threads
        /// each keep their own copy.
        /// </summary>
        [ThreadStatic] static double[] _activeEaveZ;

        public const double DefaultSlopeDegrees = 30.0;

        /// <summary>
        /// NaN or anything below 0.5 falls back to the 30-degree default, and anything above 85 is
        /// capped at 85. For example, 0.2 gives 30, 90 gives 85 and 45 stays 45.
        /// </summary>
        public static double ClampSlopeDegrees(double deg)
        {
            if (double.IsNaN(deg) || deg < 0.5) return DefaultSlopeDegrees;
            if (deg > 85.0) return 85.0;
            return deg;
        }

        /// <summary>
        /// Because the angle is clamped first, the result lies between tan(0.5°) and tan(85°),
        /// which is about 11.43, so it is never zero or infinite. For example, 45 gives 1.
        /// </summary>
        public static double TanFromDegrees(double deg)
        {
            return Math.Tan(ClampSlopeDegrees(deg) * Math.PI / 180.0);
        }

        static string LastReplaceWhy;

        /// <summary>
        /// Returns an empty list when the roof is null, has fewer than 3 points, or normalisation
        /// leaves fewer than 3 vertices.
        /// </summary>
        public static List<Face> Solve(StructuralRoofElement roof)
        {
            var faces = new List<Face>();
            if (roof == null || roof.PointNumbers < 3) return faces;

            // Vertices after the 39th are ignored.
            int n = Math.Min(roof.PointNumbers, 39);
            double[] px = new double[n], py = new double[n];
            int[] def = new int[n];
            double[] slope = new double[n];
            double[] rel = new double[n];
            double baseZ = RoofStoreAccess.ResolveBaseLevel(roof);
            for (int i = 0; i < n; i++)
            {
                // The roof's point and edge arrays are read from index 1, so entry 0 of those
                // arrays is never copied.
                px[i] = roof.PointX[i + 1];
                py[i] = roof.PointY[i + 1];
                def[i] = roof.EdgeDefinesSlope[i + 1];
                slope[i] = roof.EdgeSlopePercent[i + 1];
                // Without relative heights, every edge sits at the base level.
                rel[i] = roof.EdgeRelativeHeight != null ? roof.EdgeRelativeHeight[i + 1] : 0;
            }

            // A negative area makes the ring reverse. The per-edge arrays travel with the
            // coordinates so each edge keeps its flag, slope and height.
            if (PolygonArea(px, py, n) < 0)
                ReverseFootprintRing(ref px, ref py, ref def, ref slope, ref rel, ref n);
            MergeCollinear(ref px, ref py, ref def, ref slope, ref rel, ref n);
            // Snapping moves vertices and can create new collinear runs, so a second merge
            // follows.
            SnapAxisAligned(px, py, n);
            MergeCollinear(ref px, ref py, ref def, ref slope, ref rel, ref n);
            // With fewer than 3 vertices there is no area left to roof.
            if (n < 3) return faces;
            // The pass runs again because snapping shifts vertices and can change the sign of the
            // area or leave new collinear neighbours.
            if (PolygonArea(px, py, n) < 0)
                ReverseFootprintRing(ref px, ref py, ref def, ref slope, ref rel, ref n);
            SnapAxisAligned(px, py, n);
            MergeCollinear(ref px, ref py, ref def, ref slope, ref rel, ref n);
            if (n < 3) return faces;

            // Each edge's eave height is the base level plus its relative height. For example, a
            // base of 3.0 and a relative height of 0.5 give 3.5.
            double[] eaveZ = new double[n];
            for (int i = 0; i < n; i++)
                eaveZ[i] = baseZ + rel[i];
            // The shortcut below needs exactly 4 vertices with exactly 2 slope-defining edges.
            int activeCount = 0;
            for (int i = 0; i < n; i++)
                if (def[i] != 0) activeCount++;
            // The finally block clears this even if a builder throws, so no stale heights are left
            // for a later call on this thread.
            _activeEaveZ = eaveZ;
            try
            {
                if (n == 4 && activeCount == 2 && TryBuildGableQuad(
                    px, py, def, slope, eaveZ, faces))
                    return faces;
                bool[] has;
                double[] tan, ex, ey, nx, ny;
                // InitPlanes produces the per-edge arrays that every builder below takes.
                InitPlanes(px, py, n, def, slope, out has, out tan, out ex, out ey, out nx, out ny);
                BuildHip(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
                return faces;
            }
            finally { _activeEaveZ = null; }
        }

        /// <summary>
        /// Offsets the ring by dist through PolygonBoolean.Offset and keeps only the ring with the
        /// largest absolute area. A distance smaller than 1e-12 returns copies of the input. On
        /// failure the outputs stay null, null and 0.
        /// </summary>
        public static bool TryOffsetPolygon(double[] px, double[] py, int n, double dist,
            out double[] ox, out double[] oy, out int on)
        {
            ox = null;
            oy = null;
            on = 0;
            if (n < 3 || px == null || py == null) return false;
            if (Math.Abs(dist) < 1e-12)
            {
                ox = (double[])px.Clone();
                oy = (double[])py.Clone();
                on = n;
                return true;
            }

            var poly = new List<GeometryPoint2>(n);
            for (int k = 0; k < n; k++)
                poly.Add(new GeometryPoint2(px[k], py[k]));

            var offsets = PolygonBoolean.Offset(poly, dist, 4.0);
            if (offsets.Count == 0) return false;

            // Pick the ring with the largest |area|.
            var best = offsets[0];
            // Ties keep the earlier ring because the test is strict. For example, areas 2, 5 and 5
            // select index 1.
            double bestA = Math.Abs(OffsetArea(best));
            for (int i = 1; i < offsets.Count; i++)
            {
                double a = Math.Abs(OffsetArea(offsets[i]));
                if (a <= bestA) continue;
                bestA = a;
                best = offsets[i];
            }
            // A result with fewer than 3 points or an area under 1e-8 counts as a failure.
            if (best.Count < 3 || bestA < 1e-8) return false;
            on = best.Count;
            ox = new double[on];
            oy = new double[on];
            for (int k = 0; k < on; k++)
            {
                ox[k] = best[k].X;
                oy[k] = best[k].Y;
            }
            return true;
        }

        /// <summary>
        /// Shoelace formula, positive for counter-clockwise rings. For the unit square
        /// (0,0),(1,0),(1,1),(0,1), the terms are 0, 1, 1 and 0, the sum is 2 and the result is 1.
        /// </summary>
        static double OffsetArea(IList<GeometryPoint2> polygon)
        {
            double s = 0;
            for (int i = 0; i < polygon.Count; i++)
            {
                var a = polygon[i];
                var b = polygon[(i + 1) % polygon.Count];
                s += a.X * b.Y - b.X * a.Y;
            }
            return s * 0.5;
        }

        /// <summary>Standalone solve from raw points (uniform eave Z).</summary>
        public static List<Face> SolveFromPoints(double[] pxIn, double[] pyIn, int nIn,
            double slopeDegrees, double baseZ)
        {
            // Every edge slopes and holds the clamped pitch in degrees, and every relative height
            // is 0. Normalisation matches Solve's, but the input arrays are read from index 0.
            // Fewer than 3 inputs or vertices left after normalisation give an empty list.
            var faces = new List<Face>();
            if (pxIn == null || pyIn == null || nIn < 3) return faces;
            int n = Math.Min(nIn, 39);
            double[] px = new double[n], py = new double[n];
            int[] def = new int[n];
            double[] slope = new double[n];
            double[] rel = new double[n];
            double pitch = ClampSlopeDegrees(slopeDegrees);
            for (int i = 0; i < n; i++)
            {
                px[i] = pxIn[i];
                py[i] = pyIn[i];
                def[i] = 1;
                slope[i] = pitch;
                rel[i] = 0;
            }
            if (PolygonArea(px, py, n) < 0)
                ReverseFootprintRing(ref px, ref py, ref def, ref slope, ref rel, ref n);
            MergeCollinear(ref px, ref py, ref def, ref slope, ref rel, ref n);
            SnapAxisAligned(px, py, n);
            MergeCollinear(ref px, ref py, ref def, ref slope, ref rel, ref n);
            if (n < 3) return faces;
            if (PolygonArea(px, py, n) < 0)
                ReverseFootprintRing(ref px, ref py, ref def, ref slope, ref rel, ref n);
            SnapAxisAligned(px, py, n);
            MergeCollinear(ref px, ref py, ref def, ref slope, ref rel, ref n);
            if (n < 3) return faces;

            // All eaves sit at baseZ, so HasUnevenEaveHeights returns false for this path and
            // BuildHip takes its even branch.
            double[] eaveZ = new double[n];
            for (int i = 0; i < n; i++)
                eaveZ[i] = baseZ;
            int activeCount = 0;
            for (int i = 0; i < n; i++)
                if (def[i] != 0) activeCount++;
            _activeEaveZ = eaveZ;
            try
            {
                if (n == 4 && activeCount == 2 && TryBuildGableQuad(
                    px, py, def, slope, eaveZ, faces))
                    return faces;
                bool[] has;
                double[] tan, ex, ey, nx, ny;
                InitPlanes(px, py, n, def, slope, out has, out tan, out ex, out ey, out nx, out ny);
                BuildHip(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
                return faces;
            }
            finally { _activeEaveZ = null; }
        }

        /// <summary>
        /// Chooses the builder chain. With uneven eaves it tries the grow and plain LAV builders
        /// (only at equal pitch), then the convex builder, then the envelope. With even eaves it
        /// tries LAV and then the straight skeleton when every edge slopes at one pitch, LAV alone
        /// when some edges are gables at one pitch, and nothing when pitches differ. After that
        /// come the convex builder and, unless every edge slopes at one pitch, the envelope. The
        /// list is cleared between attempts so a rejected partial result never mixes into the next.
        /// </summary>
        static void BuildHip(double[] px, double[] py, int n, bool[] has,
            double[] tan, double[] ex, double[] ey, double[] nx, double[] ny,
            double baseZ, List<Face> faces)
        {
            bool equalPitch = SlopedEdgesEqualPitch(has, tan, n);
            bool anyGable = false;
            for (int i = 0; i < n; i++)
            {
                if (!has[i])
                {
                    anyGable = true;
                    break;
                }
            }
            bool uneven = HasUnevenEaveHeights(n);
            if (uneven)
            {
                if (equalPitch && TryBuildLavHipUnevenGrow(
                    px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces))
                    return;
                faces.Clear();
                if (equalPitch && TryBuildLavHip(
                    px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces))
                    return;
                faces.Clear();
                // The convex result counts only with at least two faces. Otherwise it is cleared
                // and the envelope runs.
                if (IsConvexPolygon(px, py, n))
                {
                    BuildConvexExact(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
                    if (faces.Count < 2) faces.Clear();
                    else return;
                }
                BuildEnvelope(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
                return;
            }

            if (equalPitch && !anyGable)
            {
                if (TryBuildLavHip(
                    px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces))
                    return;
                faces.Clear();
                if (TryBuildStraightSkeleton(
                    px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces))
                {
                    if (faces.Count >= 2) return;
                }
                faces.Clear();
            }
            else if (equalPitch)
            {
                if (TryBuildLavHip(
                    px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces))
                    return;
                faces.Clear();
            }
            else
            {
                // Unequal pitches go straight to the convex and envelope builders, and they start
                // from an empty list.
                faces.Clear();
            }

            if (IsConvexPolygon(px, py, n))
            {
                BuildConvexExact(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
                if (faces.Count < 2) faces.Clear();
                else return;
            }
            // When every edge slopes at one pitch and all earlier builders failed, no envelope is
            // tried and the list may end up empty.
            if (!equalPitch || anyGable)
                BuildEnvelope(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
        }

        /// <summary>
        /// Finds the lowest eave among sloped edges, then reports whether any sloped edge at least
        /// 1e-9 higher has gable edges on both sides. For example, with has = {T,F,T,F} and eaves 0
        /// and 0.5 on edges 0 and 2, edge 2 qualifies. With no sloped edge the minimum stays at
        /// MaxValue and the result is false.
        /// </summary>
        static bool HasRaisedSlopeBetweenGables(int n, bool[] has, double baseZ)
        {
            if (has == null || n < 3) return false;
            double minC = double.MaxValue;
            for (int i = 0; i < n; i++)
            {
                if (!has[i]) continue;
                double z = EaveZ(i, baseZ);
                if (z < minC) minC = z;
            }
            for (int i = 0; i < n; i++)
            {
                if (!has[i]) continue;
                if (EaveZ(i, baseZ) <= minC + 1e-9) continue;
                int prev = (i - 1 + n) % n, next = (i + 1) % n;
                if (!has[prev] && !has[next]) return true;
            }
            return false;
        }

        /// <summary>
        /// Runs only for a raised sloped edge between gables when there are at least two sloped
        /// edges. It tries the convex builder, then the triangle envelope, and accepts each only
        /// with two or more faces covering at least 0.88 of the footprint. On false the list may
        /// still hold rejected faces.
        /// </summary>
        static bool TryBuildRaisedEaveVsOpposite(
            double[] px, double[] py, int n,
            bool[] has, double[] tan, double[] ex, double[] ey, double[] nx, double[] ny,
            double baseZ, List<Face> faces)
        {
            if (!HasRaisedSlopeBetweenGables(n, has, baseZ)) return false;
            int hc = 0;
            for (int i = 0; i < n; i++) if (has[i]) hc++;
            if (hc < 2) return false;

            faces.Clear();
            BuildConvexExact(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
            if (faces.Count >= 2 && FacesCoverFootprint(px, py, n, faces, 0.88))
                return true;

            faces.Clear();
            BuildUnevenTriEnvelope(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
            return faces.Count >= 2 && FacesCoverFootprint(px, py, n, faces, 0.88);
        }

        /// <summary>
        /// Ear-clips the footprint into index triples. Each triangle is clipped, for every sloped
        /// plane, by the dominance half-planes of all other sloped planes, which gives the part of
        /// the triangle belonging to that plane. Pieces from planes that SameSlopePlane calls equal
        /// are merged and lifted with the seed plane's height function.
        /// </summary>
        static void BuildUnevenTriEnvelope(
            double[] px, double[] py, int n,
            bool[] has, double[] tan, double[] ex, double[] ey, double[] nx, double[] ny,
            double baseZ, List<Face> faces)
        {
            if (n < 3) return;
            var tris = EarClipPoly(px, py, n);
            // Fewer than 3 indices means not even one triangle, so the convex builder is used.
            if (tris == null || tris.Count < 3)
            {
                BuildConvexExact(px, py, n, has, tan, ex, ey, nx, ny, baseZ, faces);
                return;
            }

            var planePieces = new List<List<Vec2>>[n];
            for (int i = 0; i < n; i++)
                planePieces[i] = new List<List<Vec2>>();

            for (int t = 0; t + 2 < tris.Count; t += 3)
            {
                var tri = new List<Vec2>(3)
                {
                    new Vec2(px[tris[t]], py[tris[t]]),
                    new Vec2(px[tris[t + 1]], py[tris[t + 1]]),
                    new Vec2(px[tris[t + 2]], py[tris[t + 2]]),
                };
                // Degenerate triangles are skipped.
                if (Math.Abs(PolyArea2(tri)) < 1e-12) continue;

                for (int i = 0; i < n; i++)
                {
                    if (!has[i]) continue;
                    var piece = new List<Vec2>(tri);
                    for (int j = 0; j < n; j++)
                    {
                        if (!has[j] || j == i) continue;
                        DominanceHalfPlane(i, j, tan, nx, ny, ex, ey, baseZ,
                            out double ha, out double hb, out double hc);
                        piece = ClipHalfPlane(piece, ha, hb, hc);
                        // Once a piece drops below 3 points, the remaining clips cannot restore
                        // it.
                        if (piece.Count < 3) break;
                    }
                    piece = CleanPoly(piece, 1e-8);
                    if (piece.Count < 3) continue;
                    if (Math.Abs(PolyArea2(piece)) < 1e-10) continue;
                    // The orientation is normalised so merging and lifting see consistent winding.
                    if (PolyArea2(piece) < 0) piece.Reverse();
                    planePieces[i].Add(piece);
                }
            }

            // Marks planes already output as part of a coplanar group, so each shared plane
            // produces its faces once.
            bool[] emitted = new bool[n];
            for (int seed = 0; seed < n; seed++)
            {
                if (!has[seed] || emitted[seed] || planePieces[seed].Count == 0) continue;

                var group = new List<List<Vec2>>();
                int exemplar = seed;
                for (int i = 0; i < n; i++)
                {
                    if (!has[i]) continue;
                    if (i != seed && !SameSlopePlane(tan, nx, ny, ex, ey, seed, i)) continue;
                    emitted[i] = true;
                    for (int k = 0; k < planePieces[i].Count; k++)
                        group.Add(planePieces[i][k]);
                }
                if (group.Count == 0) continue;

                var merged = group.Count == 1 ? group : MergePieces(group);
                // If merging yields nothing, the unmerged pieces are emitted instead.
                if (merged == null || merged.Count == 0) merged = group;

                for (int m = 0; m < merged.Count; m++)
                {
                    var piece = DropColinear2(merged[m], 1e-8);
                    if (piece.Count < 3) continue;
                    if (PolyArea2(piece) < 0) piece.Reverse();
                    EmitLifted(faces, piece, exemplar, tan, ex, ey, nx, ny, baseZ);
                }
            }
        }

        /// <summary>
        /// Two gates apply. The summed absolute XY area must reach 88% of the footprint minus 0.25,
        /// so a footprint of 100 needs at least 87.75. Then FootprintCoverageScore must reach
        /// minCov. Fewer than two faces always fail.
        /// </summary>
        static bool FacesCoverFootprint(double[] px, double[] py, int n, List<Face> faces, double minCov = 0.96)
        {
            if (faces == null || faces.Count < 2 || n < 3) return false;
            double sum = 0;
            for (int f = 0; f < faces.Count; f++)
                sum += Math.Abs(FaceAreaXy(faces[f]));
            double foot = Math.Abs(PolygonArea(px, py, n));
            if (sum < foot * 0.88 - 0.25) return false;
            return FootprintCoverageScore(px, py, n, faces) >= minCov;
        }

        /// <summary>
        /// Compares the first min(n, length) heights with entry 0 using a 1e-9 tolerance. Outside a
        /// solve the field is null and the result is false.
        /// </summary>
        static bool HasUnevenEaveHeights(int n)
        {
            if (_activeEaveZ == null || n < 2) return false;
            int count = Math.Min(n, _activeEaveZ.Length);
            double z0 = _activeEaveZ[0];
            for (int i = 1; i < count; i++)
            {
                if (Math.Abs(_activeEaveZ[i] - z0) > 1e-9)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Part of plane i over plane k: tan_i*n_i·X + ex_i - baseZ_i .ge. tan_k*n_k·X + ex_k - baseZ_k.
        /// </summary>
        static void DominanceHalfPlane(int i, int k,
            double[] tan, double[] nx, double[] ny, double[] ex, double[] ey, double baseZ,
            out double a, out double b, out double c)
        {
            // Each plane is z = tan·(n·X) + c with c = eave height − tan·(n·e), so z equals the
            // eave height at point e. The coefficients a, b and c are those of z_i − z_k. For
            // example, take tan 1, n=(0,1), e=(0,0), eave 3 against tan 1, n=(0,−1), e=(0,10),
            // eave 3. Then c_i=3 and c_k=13, which gives a=0, b=2, c=−10, and the boundary falls
            // at y=5, midway between the eaves.
            double ti = tan[i] * nx[i], tiy = tan[i] * ny[i];
            double tk = tan[k] * nx[k], tky = tan[k] * ny[k];
            double ci = EaveZ(i, baseZ) - tan[i] * (nx[i] * ex[i] + ny[i] * ey[i]);
            double ck = EaveZ(k, baseZ) - tan[k] * (nx[k] * ex[k] + ny[k] * ey[k]);
            // a*x + b*y + c >= 0
            a = ti - tk;
            b = tiy - tky;
            c = ci - ck;
        }

        /// <summary>
        /// Only faces from index start onward are considered. The stitch result is not passed back.
        /// </summary>
        static void RepairIncompleteHip(List<Face> faces, int start, int[] planeIds,
            double[] px, double[] py, int n, bool[] has,
            double[] tan, double[] ex, double[] ey, double[] nx, double[] ny, double baseZ)
        {
            if (faces == null || faces.Count <= start || n < 3) return;
            TryStitchCoplanarSheets(faces, start, planeIds, px, py, n, has,
                tan, ex, ey, nx, ny, baseZ);
        }

        /// <summary>
        /// Takes the faces from start onward and gives each an owning plane. The footprint area
        /// those faces leave uncovered is split into gaps, and each gap goes to a plane group. Each
        /// group's faces and gaps are unioned and re-emitted. The list is replaced only if the
        /// rebuild keeps coverage and stays within the area bounds; otherwise it is left unchanged.
        /// </summary>
        static bool TryStitchCoplanarSheets(List<Face> faces, int start, int[] planeIds,
            double[] px, double[] py, int n, bool[] has,
            double[] tan, double[] ex, double[] ey, double[] nx, double[] ny, double baseZ)
        {
            var slice = new List<Face>();
            for (int k = start; k < faces.Count; k++) slice.Add(faces[k]);
            if (slice.Count < 2) return false;

            var group = EavePlaneGroups(n, has, tan, ex, ey, nx, ny);
            var owner = new int[slice.Count];
            for (int k = 0; k < slice.Count; k++)
            {
                int pl = -1;
                if (planeIds != null && k < planeIds.Length) pl = planeIds[k];
                // Plane ids are matched to slice positions. A missing, out-of-range or gable id
                // falls back to PlaneOwningFace.
                if (pl < 0 || pl >= n || !has[pl])
                    pl = PlaneOwningFace(slice[k], n, has, tan, ex, ey, nx, ny);
                owner[k] = pl;
            }

            var leftovers = SequentialLeftoverXy(px, py, n, slice);
            var planeGaps = new List<List<Vec2>>[n];
            for (int g = 0; g < leftovers.Count; g++)
            {
                int slot = AssignLeftoverToPlane(leftovers[g], slice, owner, group, n, has,
                    tan, ex, ey, nx, ny);
                if (slot < 0) continue;
                // Gaps are indexed by group code, the same code the rebuild loop reads.
                if (planeGaps[slot] == null) planeGaps[slot] = new List<List<Vec2>>();
                planeGaps[slot].Add(leftovers[g]);
            }

            var rebuilt = new List<Face>();
            bool[] seen = new bool[n];

            for (int k = 0; k < slice.Count; k++)
            {
                int pl = owner[k];
                // Faces without a sloped owner pass through unchanged.
                if (pl < 0 || !has[pl])
                {
                    rebuilt.Add(slice[k]);
                    continue;
                }
                int code = group[pl];
                // Each group is rebuilt once, when its first face is met.
                if (seen[code]) continue;
                seen[code] = true;

                int exemplar = pl;
                var pieces = new List<List<Vec2>>();
                for (int m = 0; m < slice.Count; m++)
                {
                    if (owner[m] < 0 || !(group[owner[m]] == code)) continue;
                    pieces.Add(FaceToXy(slice[m]));
                    // The exemplar ends as the last member plane found. Members share one plane,
                    // so any of them lifts the same heights.
                    exemplar = owner[m];
                }
                if (planeGaps[code] != null)
                    pieces.AddRange(planeGaps[code]);

                pieces = UnionPiecesClipper(pieces);
                if (!EmitRegions(rebuilt, pieces, exemplar,
                    tan, ex, ey, nx, ny, baseZ))
                    rebuilt.Add(slice[k]);
            }

            if (rebuilt.Count < 2) return false;

            double foot = Math.Abs(PolygonArea(px, py, n));
            double sum = 0;
            for (int k = 0; k < rebuilt.Count; k++)
                sum += Math.Abs(FaceAreaXy(rebuilt[k]));
            double newCov = FootprintCoverageScore(px, py, n, rebuilt);
            double oldCov = FootprintCoverageScore(px, py, n, slice);
            // Coverage may drop by at most 0.002.
            if (newCov + 0.002 < oldCov) return false;
            // Total area must lie within the footprint band. For a footprint of 100, that is 95.75
            // to 101.7.
            if (sum < foot * 0.96 - 0.25 || sum > foot * 1.015 + 0.2) return false;

            faces.RemoveRange(start, faces.Count - start);
            for (int k = 0; k < rebuilt.Count; k++)
                faces.Add(rebuilt[k]);
            return true;
        }

        /// <summary>Plane index → canonical eave-parallel sheet group.</summary>
        static int[] EavePlaneGroups(int n, bool[] has, double[] tan,
            double[] ex, double[] ey, double[] nx, double[] ny)
        {
            // Each sloped plane maps to the group of the first earlier plane SameSlopePlane
            // matches. That earlier entry is already final, so every group uses its lowest member
            // index. Gables map to themselves. For example, if planes 0 and 2 are coplanar,
            // group[2] is 0.
            var group = new int[n];
            for (int i = 0; i < n; i++) group[i] = i;
            for (int i = 0; i < n; i++)
            {
                if (!has[i]) continue;
                for (int k = 0; k < i; k++)
                {
                    if (!has[k]) continue;
                    if (!SameSlopePlane(tan, nx, ny, ex, ey, i, k)) continue;
                    group[i] = group[k];
                    break;
                }
            }
            return group;
        }

        /// <summary>
        /// Votes once per group for each owned face lying within 0.08 of the gap. The highest count
        /// wins, and ties go to the lower code. With no touching face, the group of the face
        /// nearest the gap's vertex average wins. A degenerate gap or no owned faces gives −1.
        /// </summary>
        static int AssignLeftoverToPlane(List<Vec2> gap, List<Face> slice, int[] owner,
            int[] group, int n, bool[] has, double[] tan,
            double[] ex, double[] ey, double[] nx, double[] ny)
        {
            if (gap == null || gap.Count < 3) return -1;
            double cx = 0, cy = 0;
            for (int i = 0; i < gap.Count; i++) { cx += gap[i].X; cy += gap[i].Y; }
            cx /= gap.Count; cy /= gap.Count;

            // Prefer the canonical plane whose slice face touches this gap.
            var touchVotes = new double[n];
            var touchCount = new int[n];
            for (int k = 0; k < slice.Count; k++)
            {
                int pl = owner[k];
                if (pl < 0 || pl >= n || !has[pl]) continue;
                int code = group[pl];
                var part = FaceToXy(slice[k]);
                if (!PolygonsTouch(gap, part, 0.08)) continue;
                touchCount[code]++;
                touchVotes[code] += 1.0;
            }
            int best = -1;
            int bestTouch = 0;
            for (int c = 0; c < n; c++)
            {
                if (touchCount[c] <= bestTouch) continue;
                bestTouch = touchCount[c];
                best = c;
            }
            if (best >= 0) return best;

            double bestDist = 1e100;
            for (int k = 0; k < slice.Count; k++)
            {
                int pl = owner[k];
                if (pl < 0 || pl >= n || !has[pl]) continue;
                double d = DistPointToPolygon(cx, cy, FaceToXy(slice[k]));
                if (d < bestDist)
                {
                    bestDist = d;
                    best = group[pl];
                }
            }
            return best;
        }

        /// <summary>
        /// True when any vertex of either polygon lies within tol of the other; a vertex inside the
        /// other counts as distance 0.
        /// </summary>
        static bool PolygonsTouch(List<Vec2> a, List<Vec2> b, double tol)
        {
            if (a == null || b == null || a.Count < 2 || b.Count < 2) return false;
            for (int i = 0; i < a.Count; i++)
            {
                if (DistPointToPolygon(a[i].X, a[i].Y, b) <= tol) return true;
            }
            for (int i = 0; i < b.Count; i++)
            {
                if (DistPointToPolygon(b[i].X, b[i].Y, a) <= tol) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 0 inside the polygon and otherwise the smallest distance to an edge, including
        /// the closing edge. An empty polygon gives 1e100.
        /// </summary>
        static double DistPointToPolygon(double x, double y, List<Vec2> poly)
        {
            if (poly == null || poly.Count == 0) return 1e100;
            if (PointInPolyCoords(x, y, poly)) return 0;
            double best = 1e100;
            for (int i = 0; i < poly.Count; i++)
            {
                int j = (i + 1) % poly.Count;
                double d = DistPointToSeg(x, y, poly[i].X, poly[i].Y, poly[j].X, poly[j].Y);
                if (d < best) best = d;
            }
            return best;
        }

        /// <summary>
        /// Projects the point onto the segment and clamps the parameter to [0,1]. For example,
        /// point (2,1) against (0,0)–(1,0) gives t=2, clamped to 1, so q=(1,0) and the distance is
        /// about 1.414. A segment shorter than 1e-9 is treated as its start point.
        /// </summary>
        static double DistPointToSeg(double px, double py,
            double ax, double ay, double bx, double by)
        {
            double dx = bx - ax, dy = by - ay;
            double len2 = dx * dx + dy * dy;
            if (len2 < 1e-18)
            {
                double ex = px - ax, ey = py - ay;
                return Math.Sqrt(ex * ex + ey * ey);
            }
            double t = ((px - ax) * dx + (py - ay) * dy) / len2;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            double qx = ax + t * dx, qy = ay + t * dy;
            double ex2 = px - qx, ey2 = py - qy;
            return Math.Sqrt(ex2 * ex2 + ey2 * ey2);
        }

        /// <summary>
        /// Copies the coordinates into arrays for PointInPoly.
        /// </summary>
        static bool PointInPolyCoords(double x, double y, List<Vec2> poly)
        {
            double[] px = new double[poly.Count], py = new double[poly.Count];
            for (int i = 0; i < poly.Count; i++)
            {
                px[i] = poly[i].X;
                py[i] = poly[i].Y;
            }
            return PointInPoly(x, y, px, py, px.Length);
        }

        /// <summary>
        /// Footprint minus all built faces (the gaps left between them).
        /// </summary>
        static List<List<Vec2>> SequentialLeftoverXy(double[] px, double[] py, int n,
            List<Face> faces)
        {
            // Subtracts each face's XY outline from the running remainder in turn. The pieces left
            // over are the gaps.
            var parts = new List<List<Vec2>>();
            var remainder = new List<List<GeometryPoint2>>();
            var foot = new List<GeometryPoint2>(n);
            for (int i = 0; i < n; i++)
                foot.Add(new GeometryPoint2(px[i], py[i]));
            remainder.Add(foot);

            for (int k = 0; k < faces.Count; k++)
            {
                var fp = FaceToXy(faces[k]);
                if (fp.Count < 3) continue;
                var clipper = new List<IList<GeometryPoint2>> { ToGeom(fp) };
                var next = new List<List<GeometryPoint2>>();
                for (int r = 0; r < remainder.Count; r++)
                {
                    // Pieces with a signed area below 1e-6 are not clipped further and drop out.
                    if (OffsetArea(remainder[r]) < 1e-6) continue;
                    var cut = PolygonBoolean.Difference(remainder[r], clipper);
                    for (int i = 0; i < cut.Count; i++)
                        next.Add(cut[i]);
                }
                remainder = next;
                if (remainder.Count == 0) break;
            }

            for (int i = 0; i < remainder.Count; i++)
            {
                // The final filter is coarser at 1e-4 and discards slivers before cleanup and
                // reorientation.
                if (OffsetArea(remainder[i]) < 1e-4) continue;
                var p = FromGeom(remainder[i]);
                p = DropColinear2(CleanPoly(p, 1e-8), 1e-8);
                if (p.Count < 3) continue;
                if (PolyArea2(p) < 0) p.Reverse();
                parts.Add(p);
            }

            return parts;
        }
    }
}
