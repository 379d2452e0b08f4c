/*
 * Rebuilds and repairs a solved roof in plan view, using one slope plane per footprint edge that
 * has one (has[i]), defined by its point (ex,ey), normal (nx,ny) and slope tan. Edges whose planes
 * match under SameSlopePlane are grouped under a shared index. A group's region is cut from the
 * footprint by clipping against the other planes, then lifted back to 3D through EmitLifted or
 * EmitRegions. Most methods here check area and footprint coverage afterwards and leave or restore
 * the faces they started with when a check fails. Where a start index is given, only faces from
 * that index on are edited.
 */
using System;
using System.Collections.Generic;
using MIBEZO.GeometryCore;

namespace MIBEZO.Classes
{
    public static partial class RoofFootprintSolver
    {
        /// <summary>
        /// Replaces the solved tail faces[start..] with one lifted face per unioned envelope piece
        /// of each same-slope group. It returns false and leaves faces untouched in four cases: the
        /// footprint cannot be ear-clipped, fewer than two faces come out, the summed plan area
        /// falls outside the accepted window, or coverage is under 0.98. LastReplaceWhy records the
        /// counts behind the outcome.
        /// </summary>
        private static bool TryReplaceWithPlaneEnvelope(
            List<Face> faces,
            int start,
            double[] px,
            double[] py,
            int n,
            bool[] has,
            double[] tan,
            double[] ex,
            double[] ey,
            double[] nx,
            double[] ny,
            double baseZ)
        {
            List<int> tris = EarClipPoly(px, py, n);
            if (tris == null || tris.Count < 3) return false;

            // group[i] becomes group[j] for the lowest earlier has-edge j whose plane matches.
            // Because j was resolved first, the label is already final. Example: edges 0, 2 and 5
            // on one plane give group[2]=0, and group[5] stops at j=0 and takes 0. Edges without
            // has keep their own index.
            int[] group = new int[n];
            for (int i = 0; i < n; i++) group[i] = i;
            for (int i = 0; i < n; i++)
            {
                if (!has[i]) continue;
                for (int j = 0; j < i; j++)
                {
                    if (!has[j]) continue;
                    if (!SameSlopePlane(tan, nx, ny, ex, ey, i, j)) continue;
                    group[i] = group[j];
                    break;
                }
            }

            var planFaces = new List<Face>();
            // Indexed by edge, not by group id: every member of a group is marked once the group
            // is handled, so a later member does not emit the group again.
            var doneGroup = new bool[n];
            int nxGroups = 0;
            for (int i = 0; i < n; i++)
            {
                if (!has[i] || doneGroup[i]) continue;
                int g = group[i];
                for (int k = 0; k < n; k++) if (group[k] == g) doneGroup[k] = true;
                var envelopes = EnvelopePiecesForGroup(px, py, n, i, g, group, has, tan, ex, ey, nx, ny);
                // Counts envelope pieces before the union; the value is only reported in
                // LastReplaceWhy.
                nxGroups += envelopes.Count;
                envelopes = UnionPiecesClipper(envelopes);
                for (int e = 0; e < envelopes.Count; e++)
                {
                    List<Vec2> poly = DropColinear2(envelopes[e], 1e-8);
                    if (poly.Count < 3) continue;
                    // Reversing any negative-signed polygon makes every emitted outline share one
                    // winding.
                    if (PolyArea2(poly) < 0) poly.Reverse();
                    // The group is lifted on edge i, its first unprocessed has-edge, which carries
                    // the group's shared slope plane.
                    EmitLifted(planFaces, poly, i, tan, ex, ey, nx, ny, baseZ);
                }
            }
            if (planFaces.Count < 2)
            {
                LastReplaceWhy = "nfaces=" + planFaces.Count +
                    " tris=" + (tris == null ? 0 : tris.Count) + " pieces=" + nxGroups;
                return false;
            }

            double polyArea = Math.Abs(PolygonArea(px, py, n));
            double sumArea = 0;
            for (int i = 0; i < planFaces.Count; i++) sumArea += Math.Abs(FaceAreaXy(planFaces[i]));
            double coverage = FootprintCoverageScore(px, py, n, planFaces);
            LastReplaceWhy = "faces=" + planFaces.Count +
                " sum=" + sumArea.ToString("0.##") +
                " poly=" + polyArea.ToString("0.##") +
                " cov=" + coverage.ToString("0.###") +
                " tris=" + tris.Count;
            // Accepted area window. For a footprint of area 100 the summed face area must lie
            // between 95.75 (100*0.96-0.25) and 102.2 (100*1.02+0.2).
            if (sumArea < polyArea * 0.96 - 0.25 || sumArea > polyArea * 1.02 + 0.2) return false;
            if (coverage < 0.98) return false;

            // Only the tail from start is replaced; faces before start are kept as they are.
            faces.RemoveRange(start, faces.Count - start);
            for (int i = 0; i < planFaces.Count; i++) faces.Add(planFaces[i]);
            return true;
        }

        /// <summary>
        /// Each face from start is re-cut to the plane that owns it. The face is trimmed to that
        /// plane's side of its eave line and to its bisector with every plane of a different slope,
        /// then lifted again in place. Face count never changes: a face with no usable plane, or
        /// one that clips down to under three points, keeps its old geometry.
        /// </summary>
        private static void ClipSolvedFacesToPlanes(
            List<Face> faces,
            int start,
            int[] planeIds,
            int n,
            bool[] has,
            double[] tan,
            double[] ex,
            double[] ey,
            double[] nx,
            double[] ny,
            double baseZ)
        {
            for (int fi = start; fi < faces.Count; fi++)
            {
                // planeIds may be null or shorter than the tail; missing or invalid entries fall
                // back to PlaneOwningFace.
                int bestPlane = planeIds != null && fi - start < planeIds.Length ? planeIds[fi - start] : -1;
                if (bestPlane < 0 || bestPlane >= n || !has[bestPlane])
                    bestPlane = PlaneOwningFace(faces[fi], n, has, tan, ex, ey, nx, ny);
                if (bestPlane < 0 || !has[bestPlane]) continue;

                List<Vec2> poly = FaceToXy(faces[fi]);
                if (poly.Count < 3) continue;

                poly = ClipInward(poly, nx[bestPlane], ny[bestPlane], ex[bestPlane], ey[bestPlane], true);
                for (int c = 0; c < n; c++)
                {
                    if (!has[c] || c == bestPlane) continue;
                    // Planes of the same slope plane form one surface, so no bisector is cut
                    // between them.
                    if (SameSlopePlane(tan, nx, ny, ex, ey, bestPlane, c)) continue;
                    poly = ClipBisector(poly, bestPlane, c, tan, nx, ny, ex, ey);
                    // Stops once the outline is degenerate; the count check below then skips the
                    // face.
                    if (poly.Count < 3) break;
                }
                poly = DropColinear2(CleanPoly(poly, 1e-8), 1e-8);
                if (poly.Count < 3) continue;
                if (PolyArea2(poly) < 0) poly.Reverse();

                List<Face> tmp = new List<Face>();
                EmitLifted(tmp, poly, bestPlane, tan, ex, ey, nx, ny, baseZ);
                // Only the first lifted face is kept; if none is produced the original face stays.
                if (tmp.Count > 0)
                    faces[fi] = tmp[0];
            }
        }

        /// <summary>
        /// Covers parts of the footprint that the solved faces miss. Each leftover patch is
        /// assigned to the plane LowestPlaneForPoly picks. Patches are unioned per plane and
        /// emitted. All additions are dropped again if coverage goes down or the total plan area
        /// grows too large.
        /// </summary>
        private static void FillUncoveredSlivers(
            List<Face> faces,
            int start,
            double[] px,
            double[] py,
            int n,
            bool[] has,
            double[] tan,
            double[] ex,
            double[] ey,
            double[] nx,
            double[] ny,
            double baseZ)
        {
            if (faces == null || faces.Count <= start || n < 3) return;
            var solved = new List<Face>();
            for (int i = start; i < faces.Count; i++) solved.Add(faces[i]);
            // Coverage of 0.995 or more counts as complete.
            if (FootprintCoverageScore(px, py, n, solved) >= 0.995) return;

            var leftover = FootprintLeftoverXy(px, py, n, solved);
            if (leftover.Count == 0) return;

            double polyArea = Math.Abs(PolygonArea(px, py, n));
            // Baseline that the filled result must not fall below.
            double oldCoverage = FootprintCoverageScore(px, py, n, solved);
            int countBeforeFill = faces.Count;
            // One patch list per plane index, left null until a patch is assigned to that plane.
            var add = new List<List<Vec2>>[n];
            for (int p = 0; p < leftover.Count; p++)
            {
                var patch = leftover[p];
                if (patch == null || patch.Count < 3) continue;
                // Patches whose signed area is under 0.0001 in magnitude are ignored as noise.
                if (Math.Abs(PolyArea2(patch)) < 0.0001) continue;
                int plane = LowestPlaneForPoly(patch, n, has, tan, ex, ey, nx, ny);
                if (plane < 0) continue;
                if (add[plane] == null) add[plane] = new List<List<Vec2>>();
                add[plane].Add(patch);
            }

            for (int p = 0; p < n; p++)
            {
                if (add[p] == null) continue;
                List<List<Vec2>> grown = UnionPiecesClipper(add[p]);
                EmitRegions(faces, grown, p, tan, ex, ey, nx, ny, baseZ);
            }
            if (faces.Count == countBeforeFill) return;

            double addedArea = 0;
            // Sums every solved face, old and new, not just the additions. For a footprint of area
            // 200 the limit is 200*1.015+0.2 = 203.2.
            for (int i = start; i < faces.Count; i++) addedArea += Math.Abs(FaceAreaXy(faces[i]));
            var candidate = new List<Face>();
            for (int i = start; i < faces.Count; i++) candidate.Add(faces[i]);
            double newCoverage = FootprintCoverageScore(px, py, n, candidate);
            // The 1e-6 slack keeps rounding from rejecting an unchanged coverage.
            if (newCoverage + 0.000001 < oldCoverage || addedArea > polyArea * 1.015 + 0.2)
                faces.RemoveRange(countBeforeFill, faces.Count - countBeforeFill);
        }

        /// <summary>
        /// Finds uncovered footprint area by sampling. It lays a 33×33 grid over the footprint's
        /// bounding box and turns each sample inside the footprint and outside every face into a
        /// 0.16-wide square. The squares are unioned, intersected with the footprint, and the faces
        /// are subtracted from the result. Remaining pieces are returned with their winding
        /// normalised. Returns empty for a box with no width or height.
        /// </summary>
        private static List<List<Vec2>> SampleGapPatches(
            double[] px,
            double[] py,
            int n,
            List<Face> faces,
            bool[] has,
            double[] tan,
            double[] ex,
            double[] ey,
            double[] nx,
            double[] ny)
        {
            var pieces = new List<List<Vec2>>();
            double minX = px[0], maxX = px[0], minY = py[0], maxY = py[0];
            for (int i = 1; i < n; i++)
            {
                // Two statements share each line here: the min update and the max update.
                if (px[i] < minX) minX = px[i]; if (px[i] > maxX) maxX = px[i];
                if (py[i] < minY) minY = py[i]; if (py[i] > maxY) maxY = py[i];
            }
            // A footprint 10 units wide gives stepX = 0.3125.
            double stepX = (maxX - minX) / 32.0;
            double stepY = (maxY - minY) / 32.0;
            if (stepX < 1e-6 || stepY < 1e-6) return pieces;

            var samples = new List<Vec2>();
            for (int ix = 0; ix <= 32; ix++)
                for (int iy = 0; iy <= 32; iy++)
                {
                    double x = minX + stepX * ix;
                    double y = minY + stepY * iy;
                    if (!PointInPoly(x, y, px, py, n)) continue;
                    if (PointCoveredByFaces(x, y, faces)) continue;
                    samples.Add(new Vec2(x, y));
                }
            if (samples.Count == 0) return pieces;

            var tiny = new List<List<Vec2>>();
            for (int i = 0; i < samples.Count; i++)
            {
                double x = samples[i].X, y = samples[i].Y;
                // Squares have half-width 0.08. With a step of 0.3125 they do not touch, so each
                // sample stays its own piece. With steps under 0.16, neighbouring squares overlap
                // and merge in the union.
                tiny.Add(new List<Vec2> {
                    new Vec2(x - 0.08, y - 0.08), new Vec2(x + 0.08, y - 0.08),
                    new Vec2(x + 0.08, y + 0.08), new Vec2(x - 0.08, y + 0.08)
                });
            }
            List<List<Vec2>> tinyUnion = UnionPiecesClipper(tiny);

            var footprintPoly = new List<Vec2>(n);
            for (int i = 0; i < n; i++) footprintPoly.Add(new Vec2(px[i], py[i]));
            var covers = FacesToClipPaths(faces);
            for (int t = 0; t < tinyUnion.Count; t++)
            {
                var inside = PolygonBoolean.Intersection(ToGeom(tinyUnion[t]), ToGeom(footprintPoly));
                for (int k = 0; k < inside.Count; k++)
                {
                    if (OffsetArea(inside[k]) < 0.0001) continue;
                    // With no faces at all, the footprint-clipped square is itself the gap.
                    List<List<GeometryPoint2>> gap = covers.Count != 0
                        ? PolygonBoolean.Difference(inside[k], covers)
                        : new List<List<GeometryPoint2>> { inside[k] };
                    for (int j = 0; j < gap.Count; j++)
                    {
                        if (OffsetArea(gap[j]) < 0.0001) continue;
                        List<Vec2> g = FromGeom(gap[j]);
                        g = DropColinear2(CleanPoly(g, 1e-8), 1e-8);
                        if (g.Count < 3) continue;
                        if (PolyArea2(g) < 0) g.Reverse();
                        pieces.Add(g);
                    }
                }
            }
            return pieces;
        }

        /// <summary>
        /// Only forwards to MergeCoplanarSolvedFaces with the same arguments.
        /// </summary>
        private static void FinalizeHipFaces_DISABLED(
            List<Face> faces,
            double[] px,
            double[] py,
            int n,
            bool[] has,
            double[] tan,
            double[] ex,
            double[] ey,
            double[] nx,
            double[] ny,
            double baseZ)
        {
            MergeCoplanarSolvedFaces(faces, px, py, n, has, tan, ex, ey, nx, ny, baseZ);
        }

        /// <summary>
        /// Builds up to three candidate roofs in a fixed order: LAV hip, straight skeleton, and
        /// orthogonal hip planes. The orthogonal candidate is built only for non-convex footprints.
        /// Each candidate goes through Keep with rank 0, 1 or 2. The winner is appended to faces
        /// only if its score reaches 980; otherwise faces is untouched and false is returned.
        /// </summary>
        private static bool TryPickEqualPitchHip(
            double[] px,
            double[] py,
            int n,
            bool[] has,
            double[] tan,
            double[] ex,
            double[] ey,
            double[] nx,
            double[] ny,
            double baseZ,
            List<Face> faces)
        {
            // These are aliases of the inputs, not copies.
            double[] outX = px;
            double[] outY = py;
            int outN = n;
            List<Face> best = null;
            double bestScore = -1;
            double poly = Math.Abs(PolygonArea(outX, outY, outN));
            // Scores a candidate roof against the outline (ckg) and keeps the best one.
            void Keep(List<Face> candidate, int rank)
            {
                // The running poly area, best score and best list go into state for ckg, and
                // bestScore and best are read back. Whatever ckg leaves there carries over to the
                // next candidate.
                var state = new azy { poly = poly, bestScore = bestScore, px = outX, py = outY, n = outN, best = best };
                ckg(candidate, rank, ref state);
                bestScore = state.bestScore;
                best = state.best;
            }

            var tryC = new List<Face>();
            if (TryBuildLavHip(outX, outY, outN, has, tan, ex, ey, nx, ny, baseZ, tryC))
                Keep(tryC, 0);
            var tryB = new List<Face>();
            if (TryBuildStraightSkeleton(outX, outY, outN, has, tan, ex, ey, nx, ny, baseZ, tryB))
                Keep(tryB, 1);
            if (!IsConvexPolygon(outX, outY, outN))
            {
                var tryO = new List<Face>();
                if (TryBuildOrthogonalHipPlanes(outX, outY, outN, has, tan, nx, ny, baseZ, tryO))
                    Keep(tryO, 2);
            }

            // A best list alone is not enough; its score must also reach 980.
            if (best == null || bestScore < 980) return false;
            for (int i = 0; i < best.Count; i++) faces.Add(best[i]);
            return true;
        }

        /// <summary>
        /// Works on the whole faces list, not from a start index. For each group of two or more
        /// same-slope planes, it drops that group's faces. It then unions the group's envelope,
        /// those faces' outlines and any leftover footprint pieces that belong to the group's
        /// plane, and emits the result. The merge is kept only if at least two faces remain,
        /// coverage drops by no more than 0.002, and area stays within 1.02 times the footprint
        /// plus 0.2.
        /// </summary>
        private static void MergeCoplanarSolvedFaces(
            List<Face> faces,
            double[] px,
            double[] py,
            int n,
            bool[] has,
            double[] tan,
            double[] ex,
            double[] ey,
            double[] nx,
            double[] ny,
            double baseZ)
        {
            if (faces == null || faces.Count < 2 || n < 3) return;

            int[] group = new int[n];
            for (int i = 0; i < n; i++) group[i] = i;
            for (int i = 0; i < n; i++)
            {
                if (!has[i]) continue;
                for (int j = 0; j < i; j++)
                {
                    if (!has[j]) continue;
                    if (!SameSlopePlane(tan, nx, ny, ex, ey, i, j)) continue;
                    group[i] = group[j];
                    break;
                }
            }

            // Collects group ids with at least two has-edges; faces of single-plane groups pass
            // through unchanged.
            var mergeGroups = new List<int>();
            var groupSeen = new bool[n];
            for (int i = 0; i < n; i++)
            {
                if (!has[i] || groupSeen[group[i]]) continue;
                int g = group[i];
                int binCount = 0;
                for (int k = 0; k < n; k++) if (has[k] && group[k] == g) binCount++;
                groupSeen[group[i]] = true;
                if (binCount >= 2) mergeGroups.Add(group[i]);
            }
            if (mergeGroups.Count == 0) return;

            // Ownership is computed once, on the original faces, and used both to drop faces and
            // to collect the group's old outlines.
            int[] own = new int[faces.Count];
            for (int i = 0; i < faces.Count; i++)
                own[i] = PlaneOwningFace(faces[i], n, has, tan, ex, ey, nx, ny);

            var merged = new List<Face>();
            for (int i = 0; i < faces.Count; i++)
            {
                int p = own[i];
                bool absorbed = false;
                if (p >= 0)
                {
                    for (int g = 0; g < mergeGroups.Count; g++)
                        if (group[p] == mergeGroups[g]) { absorbed = true; break; }
                }
                if (!absorbed) merged.Add(faces[i]);
            }

            // Leftover is measured against the original faces, before anything is removed.
            var leftoverPieces = FootprintLeftoverXy(px, py, n, faces);
            for (int g = 0; g < mergeGroups.Count; g++)
            {
                int gi = mergeGroups[g];
                int rep = -1;
                // rep is the group's lowest-indexed has-edge, whose plane lifts the merged
                // regions.
                for (int i = 0; i < n; i++)
                    if (has[i] && group[i] == gi) { rep = i; break; }
                if (rep < 0) continue;

                var envelopes = EnvelopePiecesForGroup(px, py, n, rep, gi, group, has, tan, ex, ey, nx, ny);
                var solved = new List<List<Vec2>>();
                for (int i = 0; i < faces.Count; i++)
                {
                    if (own[i] < 0 || group[own[i]] != gi) continue;
                    solved.Add(FaceToXy(faces[i]));
                }
                var grow = new List<List<Vec2>>();
                grow.AddRange(envelopes);
                grow.AddRange(solved);
                for (int i = 0; i < leftoverPieces.Count; i++)
                {
                    if (!LeftoverBelongsToPlane(leftoverPieces[i], rep, n, has, tan, ex, ey, nx, ny)) continue;
                    grow.Add(leftoverPieces[i]);
                }
                grow = UnionPiecesClipper(grow);
                bool emitted = EmitRegions(merged, grow, rep, tan, ex, ey, nx, ny, baseZ);
                // If the grown union emits nothing, the group's previous outlines are emitted
                // instead, so its faces are not lost.
                if (!emitted) EmitRegions(merged, solved, rep, tan, ex, ey, nx, ny, baseZ);
            }

            if (merged.Count < 2) return;
            // Merged faces may lose at most 0.002 of coverage.
            if (FootprintCoverageScore(px, py, n, merged) + 0.002 <
                FootprintCoverageScore(px, py, n, faces)) return;
            double polyArea = Math.Abs(PolygonArea(px, py, n));
            double mergedArea = 0;
            for (int i = 0; i < merged.Count; i++) mergedArea += Math.Abs(FaceAreaXy(merged[i]));
            if (mergedArea > polyArea * 1.02 + 0.2) return;
            faces.Clear();
            for (int i = 0; i < merged.Count; i++) faces.Add(merged[i]);
        }

        /// <summary>
        /// Extends one plane into uncovered footprint area. It counts uncovered grid samples by the
        /// lowest plane above each, then picks the plane with the most, among planes alone in their
        /// group. That plane's smallest face is unioned with the plane's envelope, and the face is
        /// replaced by the union pieces that reach one of its gaps. The snapshot is restored if
        /// emitting fails, coverage drops by more than 0.002, or area exceeds 1.03 times the
        /// footprint plus 0.35.
        /// </summary>
        private static void ExtendGappedPlaneGroups(
            List<Face> faces,
            double[] px,
            double[] py,
            int n,
            bool[] has,
            double[] tan,
            double[] ex,
            double[] ey,
            double[] nx,
            double[] ny,
            double baseZ)
        {
            if (faces == null || faces.Count < 2 || n < 3) return;

            double minX = px[0], maxX = px[0], minY = py[0], maxY = py[0];
            for (int i = 1; i < n; i++)
            {
                if (px[i] < minX) minX = px[i];
                if (px[i] > maxX) maxX = px[i];
                if (py[i] < minY) minY = py[i];
                if (py[i] > maxY) maxY = py[i];
            }

            // count uncovered interior support by which slope plane owns each gap
            int[] gap = new int[n];
            int totalGap = 0;
            // grid 48 gives 49 samples per axis, 2401 points in all.
            const int grid = 48;
            for (int ix = 0; ix <= grid; ix++)
                for (int iy = 0; iy <= grid; iy++)
                {
                    double x = minX + (maxX - minX) * ix / grid;
                    double y = minY + (maxY - minY) * iy / grid;
                    if (!PointInPoly(x, y, px, py, n)) continue;
                    if (PointCoveredByFaces(x, y, faces)) continue;
                    int p = LowestPlaneAt(x, y, n, has, tan, ex, ey, nx, ny);
                    if (p < 0) continue;
                    gap[p]++;
                    totalGap++;
                }
            if (totalGap == 0) return;

            // same-slope gable pieces belong to one group
            int[] group = new int[n];
            for (int i = 0; i < n; i++) group[i] = i;
            for (int i = 0; i < n; i++)
            {
                if (!has[i]) continue;
                for (int j = 0; j < i; j++)
                {
                    if (!has[j]) continue;
                    if (!SameSlopePlane(tan, nx, ny, ex, ey, i, j)) continue;
                    group[i] = group[j];
                    break;
                }
            }

            double before = FootprintCoverageScore(px, py, n, faces);
            var snapshot = CloneFaces(faces);

            int bestRep = -1;
            int bestCount = 0;
            for (int i = 0; i < n; i++)
            {
                // The strict comparison against a count starting at 0 needs at least one gap
                // sample, and ties keep the lower index.
                if (!has[i] || gap[i] <= bestCount) continue;
                int g = group[i];
                int binCount = 0;
                for (int k = 0; k < n; k++) if (has[k] && group[k] == g) binCount++;
                // Planes that share their group with another are not candidates here.
                if (binCount >= 2) continue;
                bestCount = gap[i];
                bestRep = i;
            }
            if (bestRep < 0) return;

            int plane = group[bestRep];
            int came = -1;
            double smallest = 1e100;
            for (int i = 0; i < faces.Count; i++)
            {
                // The first choice is the smallest face touching the chosen edge's eave.
                if (!FaceTouchesEave(faces[i], bestRep, px, py, n)) continue;
                double a = Math.Abs(FaceAreaXy(faces[i]));
                if (a < smallest) { smallest = a; came = i; }
            }
            if (came < 0)
            {
                for (int i = 0; i < faces.Count; i++)
                {
                    // Fallback choice: the centre is the plain mean of the face's vertices, not
                    // its area centroid, and the chosen plane must be lowest there.
                    double cx = 0, cy = 0;
                    for (int p = 0; p < faces[i].Points.Count; p++)
                    { cx += faces[i].Points[p].X; cy += faces[i].Points[p].Y; }
                    cx /= faces[i].Points.Count;
                    cy /= faces[i].Points.Count;
                    if (LowestPlaneAt(cx, cy, n, has, tan, ex, ey, nx, ny) != bestRep) continue;
                    double a = Math.Abs(FaceAreaXy(faces[i]));
                    if (a < smallest) { smallest = a; came = i; }
                }
            }
            if (came < 0) return;

            // The face's own outline joins the envelope, so the union still contains the face
            // being replaced.
            var grow = new List<List<Vec2>> { FaceToXy(faces[came]) };
            var envelopes = EnvelopePiecesForGroup(px, py, n, bestRep, plane, group, has, tan, ex, ey, nx, ny);
            envelopes.AddRange(grow);
            grow = UnionPiecesClipper(envelopes);

            // keep only pieces that reach an uncovered sample owned by this plane
            var keepPieces = new List<List<Vec2>>();
            for (int p = 0; p < grow.Count; p++)
            {
                bool inside = false;
                for (int gx = 0; gx <= grid && !inside; gx++)
                    for (int gy = 0; gy <= grid && !inside; gy++)
                    {
                        double x = minX + (maxX - minX) * gx / grid;
                        double y = minY + (maxY - minY) * gy / grid;
                        if (!PointInPoly(x, y, px, py, n)) continue;
                        // Tested against the snapshot because faces is still unchanged at this
                        // point; the test matches the counting pass above.
                        if (PointCoveredByFaces(x, y, snapshot)) continue;
                        if (LowestPlaneAt(x, y, n, has, tan, ex, ey, nx, ny) != bestRep) continue;
                        var poly = grow[p];
                        double[] px2 = new double[poly.Count];
                        double[] py2 = new double[poly.Count];
                        for (int i = 0; i < poly.Count; i++)
                        {
                            px2[i] = poly[i].X;
                            py2[i] = poly[i].Y;
                        }
                        if (PointInPoly(x, y, px2, py2, px2.Length)) inside = true;
                    }
                if (inside) keepPieces.Add(grow[p]);
            }
            // If no piece reaches a gap sample, every union piece is kept.
            if (keepPieces.Count > 0) grow = keepPieces;

            if (grow.Count == 0) return;

            // The face is removed before emitting; the snapshot restores it if emitting fails.
            faces.RemoveAt(came);
            if (!EmitRegions(faces, grow, bestRep, tan, ex, ey, nx, ny, baseZ))
            {
                faces.Clear();
                for (int i = 0; i < snapshot.Count; i++) faces.Add(snapshot[i]);
                return;
            }
            double polyArea = Math.Abs(PolygonArea(px, py, n));
            double afterArea = 0;
            for (int i = 0; i < faces.Count; i++) afterArea += Math.Abs(FaceAreaXy(faces[i]));
            double after = FootprintCoverageScore(px, py, n, faces);
            if (after + 0.002 < before || afterArea > polyArea * 1.03 + 0.35)
            {
                faces.Clear();
                for (int i = 0; i < snapshot.Count; i++) faces.Add(snapshot[i]);
            }
        }

        /// <summary>
        /// Computes the plan region of the footprint where group gi's plane is the one in force.
        /// Each ear-clip triangle is clipped to rep's side of its eave line and to the bisectors
        /// between group edges and neighbouring edges outside the group. It is then split against
        /// every plane outside the group. Pieces with area above 1e-8 are merged. If ear clipping
        /// fails, the whole footprint is cut by dominance half-planes instead.
        /// </summary>
        private static List<List<Vec2>> EnvelopePiecesForGroup(
            double[] px,
            double[] py,
            int n,
            int rep,
            int gi,
            int[] group,
            bool[] has,
            double[] tan,
            double[] ex,
            double[] ey,
            double[] nx,
            double[] ny)
        {
            List<int> tris = EarClipPoly(px, py, n);
            if (tris == null || tris.Count < 3)
            {
                var fallback = new List<Vec2>(n);
                for (int i = 0; i < n; i++) fallback.Add(new Vec2(px[i], py[i]));
                for (int c = 0; c < n; c++)
                {
                    if (!has[c] || group[c] == gi) continue;
                    double hnx, hny, hd;
                    // Offset 0.0 places the half-plane boundary exactly where the two planes meet.
                    DominanceHalfPlane(rep, c, tan, nx, ny, ex, ey, 0.0, out hnx, out hny, out hd);
                    fallback = ClipHalfPlane(fallback, hnx, hny, hd);
                    if (fallback.Count < 3) break;
                }
                fallback = CleanPoly(fallback, 1e-8);
                if (fallback.Count < 3) return new List<List<Vec2>>();
                return new List<List<Vec2>> { fallback };
            }

            var pieces = new List<List<Vec2>>();
            // tris holds vertex indices, three per triangle.
            for (int t = 0; t + 2 < tris.Count; t += 3)
            {
                var tri = new List<Vec2>(3);
                tri.Add(new Vec2(px[tris[t]], py[tris[t]]));
                tri.Add(new Vec2(px[tris[t + 1]], py[tris[t + 1]]));
                tri.Add(new Vec2(px[tris[t + 2]], py[tris[t + 2]]));
                var envelope = new List<List<Vec2>> { tri };

                envelope = ClipPiecesInward(envelope, nx[rep], ny[rep], ex[rep], ey[rep], true);
                for (int c = 0; c < n; c++)
                {
                    if (group[c] != gi) continue;
                    // Neighbours wrap around, so edge 0's previous edge is n-1.
                    int prev = (c - 1 + n) % n;
                    int next = (c + 1) % n;
                    if (has[prev] && group[prev] != gi)
                        envelope = ClipPiecesBisector(envelope, c, prev, tan, nx, ny, ex, ey);
                    if (has[next] && group[next] != gi)
                        envelope = ClipPiecesBisector(envelope, c, next, tan, nx, ny, ex, ey);
                }
                for (int c = 0; c < n; c++)
                {
                    if (!has[c] || group[c] == gi) continue;
                    var next = new List<List<Vec2>>();
                    for (int p = 0; p < envelope.Count; p++)
                        SplitByCompetitor(envelope[p], rep, c, n, has, tan, nx, ny, ex, ey, next);
                    envelope = next;
                    if (envelope.Count == 0) break;
                }
                for (int e = 0; e < envelope.Count; e++)
                {
                    List<Vec2> poly = CleanPoly(envelope[e], 1e-7);
                    if (poly.Count >= 3 && Math.Abs(PolyArea2(poly)) > 1e-8) pieces.Add(poly);
                }
            }
            return MergePieces(pieces);
        }

        /// <summary>
        /// Cuts the whole footprint to rep's plane without triangulating. The footprint is oriented
        /// to positive area and cut to one side of the line through rep's eave point. It is then
        /// cut by the dominance half-plane against every has-plane outside group gi. The result may
        /// be empty.
        /// </summary>
        private static List<List<Vec2>> ClipPlaneEnvelope(
            double[] px,
            double[] py,
            int n,
            int rep,
            int gi,
            int[] group,
            bool[] has,
            double[] tan,
            double[] ex,
            double[] ey,
            double[] nx,
            double[] ny)
        {
            var packet = new List<List<Vec2>>();
            var poly = new List<Vec2>(n);
            for (int i = 0; i < n; i++) poly.Add(new Vec2(px[i], py[i]));
            if (PolyArea2(poly) < 0) poly.Reverse();
            packet.Add(poly);

            // c is the dot product of rep's normal with its eave point, so the clip line passes
            // through (ex,ey).
            double c = nx[rep] * ex[rep] + ny[rep] * ey[rep];
            packet = ClipPiecesByHalfPlane(packet, -nx[rep], -ny[rep], c);

            for (int i = 0; i < n; i++)
            {
                if (!has[i] || group[i] == gi) continue;
                double hnx, hny, hd;
                DominanceHalfPlane(rep, i, tan, nx, ny, ex, ey, 0.0, out hnx, out hny, out hd);
                packet = ClipPiecesByHalfPlane(packet, hnx, hny, hd);
                if (packet.Count == 0) break;
            }
            return packet;
        }

    }
}
