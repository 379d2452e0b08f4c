/*
 * Makes roof faces cover the building footprint given by the first n entries of px/py, working on
 * each face's XY projection. AbsorbFootprintGaps finds uncovered regions with polygon booleans,
 * and PatchCoverageMisses finds them by grid sampling. Both give each gap to the lowest eligible
 * plane, union it with that plane's existing face and lift the result again with EmitLifted. They
 * restore a cloned snapshot when total area grows too far or FootprintCoverageScore drops.
 * TryBuildCoplanarPlaneFaces instead builds faces from a triangulated footprint and adds them only
 * if area and coverage checks pass; every method reads planes by index from tan, ex, ey, nx, ny
 * and the has mask.
 */
using System;
using System.Collections.Generic;
using MIBEZO.GeometryCore;

namespace MIBEZO.Classes
{
    public static partial class RoofFootprintSolver
    {
        /// <summary>
        /// Cuts each piece by the half-plane given by a, b, c, on the side ClipHalfPlane keeps, and
        /// returns the non-degenerate parts with positive PolyArea2. The half-plane becomes a
        /// finite polygon by clipping a large box around all pieces, so one
        /// PolygonBoolean.Intersection per piece does the cut.
        /// </summary>
        private static List<List<Vec2>> ClipPiecesByHalfPlane(List<List<Vec2>> pieces,
                                                              double a, double b, double c)
        {
            List<List<Vec2>> res = new List<List<Vec2>>();
            if (pieces == null || pieces.Count == 0) return res;
            double xMin = 1e100, yMin = 1e100, xMax = -1e100, yMax = -1e100;
            for (int pi = 0; pi < pieces.Count; pi++)
                if (pieces[pi] != null)
                    for (int i = 0; i < pieces[pi].Count; i++)
                    {
                        if (pieces[pi][i].X < xMin) xMin = pieces[pi][i].X;
                        if (pieces[pi][i].X > xMax) xMax = pieces[pi][i].X;
                        if (pieces[pi][i].Y < yMin) yMin = pieces[pi][i].Y;
                        if (pieces[pi][i].Y > yMax) yMax = pieces[pi][i].Y;
                    }
            // xMin still above xMax means no piece had a single vertex, for example every piece
            // null or empty.
            if (xMin > xMax) return res;
            // The pad exceeds the pieces' whole extent, so the clipped box matches the half-plane
            // everywhere a piece can reach. Example: pieces spanning x 0..4 and y 0..2 give pad 4
            // + 10 = 14 and a box from (-14, -14) to (18, 16).
            double pad = Math.Max(xMax - xMin, yMax - yMin) + 10.0;
            List<Vec2> big = new List<Vec2>
            {
                new Vec2(xMin - pad, yMin - pad),
                new Vec2(xMax + pad, yMin - pad),
                new Vec2(xMax + pad, yMax + pad),
                new Vec2(xMin - pad, yMax + pad)
            };
            List<Vec2> hp = CleanPoly(ClipHalfPlane(big, a, b, c), 1e-8);
            // Fewer than 3 points means the half-plane leaves no area of the box, so no piece can
            // keep any.
            if (hp.Count < 3) return res;
            if (PolyArea2(hp) < 0) hp.Reverse();
            List<GeometryPoint2> hpG = ToGeom(hp);
            for (int pi = 0; pi < pieces.Count; pi++)
            {
                if (pieces[pi] == null || pieces[pi].Count < 3) continue;
                List<Vec2> pr = pieces[pi];
                // A reversed copy is made so the caller's list is not reordered in place.
                if (PolyArea2(pr) < 0) { pr = new List<Vec2>(pieces[pi]); pr.Reverse(); }
                var ix = PolygonBoolean.Intersection(ToGeom(pr), hpG);
                for (int pj = 0; pj < ix.Count; pj++)
                {
                    // Intersection slivers with OffsetArea below 1e-6 are dropped before
                    // conversion.
                    if (OffsetArea(ix[pj]) < 1e-6) continue;
                    List<Vec2> c0 = FromGeom(ix[pj]);
                    c0 = CleanPoly(c0, 1e-8);
                    if (c0.Count < 3) continue;
                    if (PolyArea2(c0) < 0) c0.Reverse();
                    res.Add(c0);
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the parts of the footprint that no face's XY projection covers, each with
        /// positive PolyArea2. Leftovers with OffsetArea below 1e-4 are ignored.
        /// </summary>
        private static List<List<Vec2>> FootprintLeftoverXy(double[] px, double[] py, int n, List<Face> faces)
        {
            var holes = new List<List<Vec2>>();
            var fp = new List<GeometryPoint2>(n);
            for (int i = 0; i < n; i++) fp.Add(new GeometryPoint2(px[i], py[i]));

            var clips = FacesToClipPaths(faces);
            // With no usable face outline the result is empty, so callers see no gaps rather than
            // the whole footprint as one gap.
            if (clips.Count == 0) return holes;

            // Faces are unioned first so overlapping projections are subtracted as one solid
            // region.
            var merged = PolygonBoolean.Union(clips);
            var solidClips = new List<IList<GeometryPoint2>>();
            for (int i = 0; i < merged.Count; i++)
            {
                if (OffsetArea(merged[i]) < 1e-6) continue;
                solidClips.Add(merged[i]);
            }
            // If the union produced only slivers, the raw projections are subtracted instead.
            if (solidClips.Count == 0) solidClips = clips;

            var diffs = PolygonBoolean.Difference(fp, solidClips);
            for (int i = 0; i < diffs.Count; i++)
            {
                if (OffsetArea(diffs[i]) < 1e-4) continue;
                List<Vec2> hole = FromGeom(diffs[i]);
                hole = CleanPoly(hole, 1e-8);
                if (hole.Count < 3) continue;
                if (PolyArea2(hole) < 0) hole.Reverse();
                holes.Add(hole);
            }
            return holes;
        }

        /// <summary>
        /// True when plane rep is on the eligible side of its line at the polygon's vertex average
        /// and no eligible plane is lower there by more than 1e-5. Plane k is eligible when has[k]
        /// is set and the point's signed distance from (ex[k], ey[k]) along (nx[k], ny[k]) is at
        /// least -1e-5.
        /// </summary>
        private static bool LeftoverBelongsToPlane(List<Vec2> poly, int rep, int n,
                                                   bool[] has,
                                                   double[] tan, double[] ex, double[] ey,
                                                   double[] nx, double[] ny)
        {
            if (poly == null || poly.Count < 3) return false;
            // This is a vertex average, not the area centroid; for a concave polygon it can lie
            // outside the polygon.
            double cx = 0, cy = 0;
            for (int i = 0; i < poly.Count; i++) { cx += poly[i].X; cy += poly[i].Y; }
            cx /= poly.Count; cy /= poly.Count;

            double zRep = PlaneZ(rep, cx, cy, tan, ex, ey, nx, ny, 0);
            double signed = (cx - ex[rep]) * nx[rep] + (cy - ey[rep]) * ny[rep];
            // If rep itself is on the wrong side, heights are not compared at all.
            if (signed < -1e-5) return false;

            double zMin = 1e100;
            for (int k = 0; k < n; k++)
            {
                if (!has[k]) continue;
                double sk = (cx - ex[k]) * nx[k] + (cy - ey[k]) * ny[k];
                if (sk < -1e-5) continue;
                double zk = PlaneZ(k, cx, cy, tan, ex, ey, nx, ny, 0);
                if (zk < zMin) zMin = zk;
            }

            // The 1e-5 slack lets a plane that ties with another at this point still claim the
            // polygon.
            return zRep <= zMin + 1e-5;
        }

        /// <summary>
        /// Projects every face that has at least 3 points to XY as boolean input; null faces list
        /// gives an empty result.
        /// </summary>
        private static List<IList<GeometryPoint2>> FacesToClipPaths(List<Face> faces)
        {
            var res = new List<IList<GeometryPoint2>>();
            if (faces == null) return res;
            for (int fi = 0; fi < faces.Count; fi++)
            {
                List<Vec2> xy = FaceToXy(faces[fi]);
                if (xy.Count < 3) continue;
                res.Add(ToGeom(xy));
            }
            return res;
        }

        /// <summary>
        /// Drops Z from each point and reverses the ring when PolyArea2 is negative, so outlines
        /// with 3 or more points have positive orientation.
        /// </summary>
        private static List<Vec2> FaceToXy(Face face)
        {
            var xy = new List<Vec2>();
            if (face.Points == null) return xy;
            for (int i = 0; i < face.Points.Count; i++)
                xy.Add(new Vec2(face.Points[i].X, face.Points[i].Y));
            if (xy.Count >= 3 && PolyArea2(xy) < 0) xy.Reverse();
            return xy;
        }

        /// <summary>
        /// Removes the clip region from each piece and returns the cleaned remainders with positive
        /// PolyArea2. With no clips the same list instance is returned, not a copy.
        /// </summary>
        private static List<List<Vec2>> SubtractClips(List<List<Vec2>> pieces,
                                                      List<IList<GeometryPoint2>> clips)
        {
            if (pieces == null) return new List<List<Vec2>>();
            if (clips == null || clips.Count == 0) return pieces;

            var res = new List<List<Vec2>>();
            for (int pi = 0; pi < pieces.Count; pi++)
            {
                if (pieces[pi] == null || pieces[pi].Count < 3) continue;
                var diffs = PolygonBoolean.Difference(ToGeom(pieces[pi]), clips);
                for (int di = 0; di < diffs.Count; di++)
                {
                    if (OffsetArea(diffs[di]) < 1e-6) continue;
                    List<Vec2> c0 = FromGeom(diffs[di]);
                    // Boolean output can carry near-duplicate and collinear vertices; both are
                    // removed before the point-count test.
                    c0 = DropColinear2(CleanPoly(c0, 1e-8), 1e-8);
                    if (c0.Count < 3) continue;
                    if (PolyArea2(c0) < 0) c0.Reverse();
                    res.Add(c0);
                }
            }
            return res;
        }

        /// <summary>
        /// Lifts each region onto plane rep with EmitLifted and appends the faces to dest; returns
        /// true if at least one region was large enough to emit.
        /// </summary>
        private static bool EmitRegions(List<Face> dest, List<List<Vec2>> regions,
                                        int rep,
                                        double[] tan, double[] ex, double[] ey,
                                        double[] nx, double[] ny, double baseZ)
        {
            bool any = false;
            if (regions == null) return false;
            for (int ri = 0; ri < regions.Count; ri++)
            {
                List<Vec2> c0 = DropColinear2(CleanPoly(regions[ri], 1e-8), 1e-8);
                if (c0.Count < 3) continue;
                if (PolyArea2(c0) < 0) c0.Reverse();
                // Regions whose PolyArea2 magnitude is below 1e-6 are skipped after cleaning so
                // that no zero-area face is emitted.
                if (Math.Abs(PolyArea2(c0)) < 1e-6) continue;
                EmitLifted(dest, c0, rep, tan, ex, ey, nx, ny, baseZ);
                any = true;
            }
            return any;
        }

        /// <summary>
        /// Converts to the boolean library's point type; null gives an empty list.
        /// </summary>
        private static List<GeometryPoint2> ToGeom(List<Vec2> poly)
        {
            var g = new List<GeometryPoint2>(poly == null ? 0 : poly.Count);
            if (poly == null) return g;
            for (int i = 0; i < poly.Count; i++) g.Add(new GeometryPoint2(poly[i].X, poly[i].Y));
            return g;
        }

        /// <summary>
        /// Converts boolean output back to Vec2; null gives an empty list.
        /// </summary>
        private static List<Vec2> FromGeom(List<GeometryPoint2> poly)
        {
            var l = new List<Vec2>(poly == null ? 0 : poly.Count);
            if (poly == null) return l;
            for (int i = 0; i < poly.Count; i++) l.Add(new Vec2(poly[i].X, poly[i].Y));
            return l;
        }

        /// <summary>
        /// Grows faces into uncovered parts of the footprint, editing faces in place. Each leftover
        /// goes to the lowest eligible plane at its vertex average and is unioned with that plane's
        /// first existing face, which is then replaced. A pass that grows total XY area past 1.02
        /// times the footprint plus 0.2, or lowers coverage by more than 0.001, restores the
        /// snapshot taken at that pass's start and stops.
        /// </summary>
        private static void AbsorbFootprintGaps(List<Face> faces, double[] px, double[] py, int n,
                                               bool[] has,
                                               double[] tan, double[] ex, double[] ey,
                                               double[] nx, double[] ny, double baseZ)
        {
            if (faces == null || faces.Count == 0 || n < 3) return;

            double footArea = Math.Abs(PolygonArea(px, py, n));

            // At most 4 passes; a pass can merge leftovers into faces and leave new, smaller gaps
            // that the next pass picks up.
            for (int pass = 0; pass < 4; pass++)
            {
                var leftovers = FootprintLeftoverXy(px, py, n, faces);
                if (leftovers.Count == 0) return;

                // Score and clone are taken per pass, so a rollback undoes only the current pass.
                double before = FootprintCoverageScore(px, py, n, faces);
                var backup = CloneFaces(faces);
                bool grew = false;

                for (int li = 0; li < leftovers.Count; li++)
                {
                    List<Vec2> hole = leftovers[li];
                    // A negative owner means no plane is eligible at the leftover's vertex
                    // average, so that gap is left as is.
                    int owner = LowestPlaneForPoly(hole, n, has, tan, ex, ey, nx, ny);
                    if (owner < 0) continue;

                    int ownerFace = -1;
                    // Only the first face whose centroid best fits plane owner is merged; other
                    // faces on the same plane remain untouched.
                    for (int fi = 0; fi < faces.Count; fi++)
                    {
                        if (PlaneOwningFace(faces[fi], n, has, tan, ex, ey, nx, ny) == owner)
                        { ownerFace = fi; break; }
                    }

                    var pieces = new List<List<Vec2>> { hole };
                    if (ownerFace >= 0) pieces.Add(FaceToXy(faces[ownerFace]));

                    var cleaned = UnionPiecesClipper(pieces);
                    if (cleaned.Count == 0) continue;

                    // The old face is removed before the merged regions are emitted, so the merged
                    // outline replaces it rather than overlapping it.
                    if (ownerFace >= 0) faces.RemoveAt(ownerFace);
                    if (EmitRegions(faces, cleaned, owner, tan, ex, ey, nx, ny, baseZ))
                        grew = true;
                }

                if (!grew) return;

                double newArea = 0;
                for (int i = 0; i < faces.Count; i++) newArea += Math.Abs(FaceAreaXy(faces[i]));
                // Example: a footprint of area 100 allows face area up to 100 * 1.02 + 0.2 = 102.2
                // before the pass is undone.
                if (newArea > footArea * 1.02 + 0.2 ||
                    FootprintCoverageScore(px, py, n, faces) + 0.001 < before)
                {
                    faces.Clear(); faces.AddRange(backup);
                    return;
                }
            }
        }

        /// <summary>
        /// Builds new Face objects with their own point lists, so removing, adding or replacing
        /// faces in the working list leaves the snapshot unchanged.
        /// </summary>
        private static List<Face> CloneFaces(List<Face> faces)
        {
            var outF = new List<Face>(faces.Count);
            for (int fi = 0; fi < faces.Count; fi++)
            {
                var pts = new List<Vec3>(faces[fi].Points.Count);
                for (int i = 0; i < faces[fi].Points.Count; i++) pts.Add(faces[fi].Points[i]);
                outF.Add(new Face { Points = pts });
            }
            return outF;
        }

        /// <summary>
        /// Returns the index of the lowest eligible plane at the polygon's vertex average, or -1
        /// for a degenerate polygon or when no plane is eligible.
        /// </summary>
        private static int LowestPlaneForPoly(List<Vec2> poly, int n, bool[] has,
                                              double[] tan, double[] ex, double[] ey,
                                              double[] nx, double[] ny)
        {
            if (poly == null || poly.Count < 3) return -1;
            double cx = 0, cy = 0;
            for (int i = 0; i < poly.Count; i++) { cx += poly[i].X; cy += poly[i].Y; }
            cx /= poly.Count; cy /= poly.Count;

            int best = -1;
            double bestZ = 1e100;
            for (int k = 0; k < n; k++)
            {
                if (!has[k]) continue;
                double sk = (cx - ex[k]) * nx[k] + (cy - ey[k]) * ny[k];
                if (sk < -1e-5) continue;
                double zk = PlaneZ(k, cx, cy, tan, ex, ey, nx, ny, 0);
                // A plane must be lower by more than 1e-6 to win, so on near ties the lower index
                // is kept.
                if (zk < bestZ - 1e-6) { bestZ = zk; best = k; }
            }
            return best;
        }

        /// <summary>
        /// Finds uncovered footprint points by sampling a grid over the footprint's bounding box
        /// and fills them with small squares lifted onto the lowest eligible plane at each point.
        /// Acceptance works as in AbsorbFootprintGaps, with slack 0.25 on area and 0.002 on
        /// coverage, but the snapshot covers all planes at once.
        /// </summary>
        private static void PatchCoverageMisses(List<Face> faces, double[] px, double[] py, int n,
                                               bool[] has,
                                               double[] tan, double[] ex, double[] ey,
                                               double[] nx, double[] ny, double baseZ)
        {
            if (faces == null || faces.Count == 0 || n < 3) return;

            double mnX = px[0], mxX = px[0], mnY = py[0], mxY = py[0];
            for (int i = 1; i < n; i++)
            {
                if (px[i] < mnX) mnX = px[i]; if (px[i] > mxX) mxX = px[i];
                if (py[i] < mnY) mnY = py[i]; if (py[i] > mxY) mxY = py[i];
            }

            var seeds = new List<List<Vec2>>();
            for (int i = 0; i < n; i++) seeds.Add(new List<Vec2>());

            // Both ends are included, giving 49 by 49 = 2401 sample points.
            const int GRID = 48;
            int missCount = 0;
            for (int i = 0; i <= GRID; i++)
                for (int j = 0; j <= GRID; j++)
                {
                    double gx = mnX + (mxX - mnX) * i / GRID;
                    double gy = mnY + (mxY - mnY) * j / GRID;
                    if (!PointInPoly(gx, gy, px, py, n)) continue;
                    if (PointCoveredByFaces(gx, gy, faces)) continue;
                    // Misses with no eligible owner still count here, so the repair continues even
                    // if some points cannot be assigned.
                    missCount++;

                    int owner = LowestPlaneAt(gx, gy, n, has, tan, ex, ey, nx, ny);
                    if (owner < 0) continue;
                    seeds[owner].Add(new Vec2(gx, gy));
                }

            if (missCount == 0) return;

            double footArea = Math.Abs(PolygonArea(px, py, n));
            double before = FootprintCoverageScore(px, py, n, faces);
            var backup = CloneFaces(faces);
            bool grew = false;

            for (int k = 0; k < n; k++)
            {
                if (!has[k] || seeds[k].Count == 0) continue;

                var tris = new List<List<Vec2>>();
                for (int si = 0; si < seeds[k].Count; si++)
                {
                    double gx = seeds[k][si].X, gy = seeds[k][si].Y;
                    // Each seed becomes a square 0.12 wide. Example: a 10 by 8 footprint spaces
                    // samples 10/48 ≈ 0.208 by 8/48 ≈ 0.167 apart, so neighbouring squares do not
                    // touch and join only through the owner face outline.
                    tris.Add(new List<Vec2>
                    {
                        new Vec2(gx - 0.06, gy - 0.06),
                        new Vec2(gx + 0.06, gy - 0.06),
                        new Vec2(gx + 0.06, gy + 0.06),
                        new Vec2(gx - 0.06, gy + 0.06)
                    });
                }
                var cells = UnionPiecesClipper(tris);
                if (cells.Count == 0) continue;

                int ownerFace = -1;
                for (int fi = 0; fi < faces.Count; fi++)
                {
                    // As in AbsorbFootprintGaps, only the first face that best fits plane k is
                    // merged and replaced.
                    if (PlaneOwningFace(faces[fi], n, has, tan, ex, ey, nx, ny) == k) { ownerFace = fi; break; }
                }
                var all = new List<List<Vec2>>();
                all.AddRange(cells);
                if (ownerFace >= 0) all.Add(FaceToXy(faces[ownerFace]));

                var cleaned = UnionPiecesClipper(all);
                if (cleaned.Count == 0) continue;

                if (ownerFace >= 0) faces.RemoveAt(ownerFace);
                if (EmitRegions(faces, cleaned, k, tan, ex, ey, nx, ny, baseZ))
                    grew = true;
            }

            if (!grew) return;

            double newArea = 0;
            for (int i = 0; i < faces.Count; i++) newArea += Math.Abs(FaceAreaXy(faces[i]));
            // Rollback restores the snapshot from before any plane was patched.
            if (newArea > footArea * 1.02 + 0.25 ||
                FootprintCoverageScore(px, py, n, faces) + 0.002 < before)
            {
                faces.Clear(); faces.AddRange(backup);
            }
        }

        /// <summary>
        /// True when any face vertex lies within 0.04 of the footprint edge running from vertex rep
        /// to the next vertex.
        /// </summary>
        private static bool FaceTouchesEave(Face face, int rep,
                                           double[] px, double[] py, int n)
        {
            if (face.Points == null || face.Points.Count < 3) return false;

            // Here nx is the next vertex index, wrapping so that rep = n - 1 pairs with vertex 0.
            int nx = (rep + 1) % n;
            double ax = px[rep];
            double ay = py[rep];
            double bx = px[nx];
            double by = py[nx];

            const double EDGE_TOL = 0.04;

            for (int i = 0; i < face.Points.Count; i++)
            {
                double x = face.Points[i].X;
                double y = face.Points[i].Y;

                if (Math.Abs(x - ax) + Math.Abs(y - ay) < EDGE_TOL)
                    return true;
                if (Math.Abs(x - bx) + Math.Abs(y - by) < EDGE_TOL)
                    return true;

                if (PointNearSeg(x, y, ax, ay, bx, by, EDGE_TOL))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Tests whether (px, py) lies within tol of segment a-b by clamping its projection onto
        /// the segment and measuring squared distance to that point.
        /// </summary>
        private static bool PointNearSeg(double px, double py,
                                        double ax, double ay, double bx, double by,
                                        double tol)
        {
            double dx = bx - ax;
            double dy = by - ay;
            double len2 = dx * dx + dy * dy;
            // A segment shorter than 1e-6 is treated as a single point.
            if (len2 < 1e-12)
            {
                return (px - ax) * (px - ax) + (py - ay) * (py - ay) <= tol * tol;
            }
            // Example: segment (0,0)-(1,0) and point (2, 0.01) give t = 2, clamped to 1, closest
            // point (1,0) and squared distance 1.0001, outside tol 0.04.
            double t = ((px - ax) * dx + (py - ay) * dy) / len2;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            double cx = ax + t * dx;
            double cy = ay + t * dy;
            double ddx = px - cx;
            double ddy = py - cy;
            return ddx * ddx + ddy * ddy <= tol * tol;
        }

        /// <summary>
        /// A point counts as covered if PointInRoofFace accepts it for any face; an empty list
        /// covers nothing.
        /// </summary>
        private static bool PointCoveredByFaces(double x, double y, List<Face> faces)
        {
            for (int i = 0; i < faces.Count; i++)
                if (PointInRoofFace(x, y, faces[i])) return true;
            return false;
        }

        /// <summary>
        /// Returns the eligible plane with the lowest PlaneZ at (x, y), or -1 when none is
        /// eligible; on near ties the lower index wins.
        /// </summary>
        private static int LowestPlaneAt(double x, double y, int n,
                                        bool[] has,
                                        double[] tan, double[] ex, double[] ey,
                                        double[] nx, double[] ny)
        {
            int best = -1;
            double bestZ = 1e100;
            for (int k = 0; k < n; k++)
            {
                if (!has[k]) continue;
                double sk = (x - ex[k]) * nx[k] + (y - ey[k]) * ny[k];
                if (sk < -1e-5) continue;
                double zk = PlaneZ(k, x, y, tan, ex, ey, nx, ny, 0);
                if (zk < bestZ - 1e-6) { bestZ = zk; best = k; }
            }
            return best;
        }

        /// <summary>
        /// Matches a face to the plane whose height at the face's vertex average lies closest to
        /// the average Z. No side test is applied, and strict comparison gives ties to the lower
        /// index.
        /// </summary>
        private static int PlaneOwningFace(Face face, int n,
                                          bool[] has,
                                          double[] tan, double[] ex, double[] ey,
                                          double[] nx, double[] ny)
        {
            if (face.Points == null || face.Points.Count < 3) return -1;
            double cx = 0, cy = 0, cz = 0;
            for (int i = 0; i < face.Points.Count; i++)
            { cx += face.Points[i].X; cy += face.Points[i].Y; cz += face.Points[i].Z; }
            cx /= face.Points.Count; cy /= face.Points.Count; cz /= face.Points.Count;

            int best = -1;
            double bestErr = 1e100;
            for (int k = 0; k < n; k++)
            {
                if (!has[k]) continue;
                double z = PlaneZ(k, cx, cy, tan, ex, ey, nx, ny, 0);
                double err = Math.Abs(z - cz);
                if (err < bestErr) { bestErr = err; best = k; }
            }
            return best;
        }

        /// <summary>
        /// Monotone-chain convex hull in XY. Input points with Dist2 below 1e-16 to an earlier kept
        /// point are dropped first.
        /// </summary>
        private static List<Vec2> ConvexHullXy(List<Vec2> pts)
        {
            var p = new List<Vec2>();
            for (int i = 0; i < pts.Count; i++)
            {
                bool dup = false;
                for (int j = 0; j < p.Count; j++)
                    if (Dist2(pts[i], p[j]) < 1e-16) { dup = true; break; }
                if (!dup) p.Add(pts[i]);
            }
            // With fewer than 3 distinct points the input is returned unsorted and no hull is
            // built.
            if (p.Count < 3) return p;
            p.Sort((a, b) => { int c = a.X.CompareTo(b.X); if (c != 0) return c; return a.Y.CompareTo(b.Y); });

            var lo = new List<Vec2>();
            // A point is popped unless the turn is strictly positive, so collinear points never
            // stay on the hull and the result runs counter-clockwise.
            for (int i = 0; i < p.Count; i++)
            {
                while (lo.Count >= 2 && Cross2(lo[lo.Count - 2], lo[lo.Count - 1], p[i]) <= 0) lo.RemoveAt(lo.Count - 1);
                lo.Add(p[i]);
            }
            var up = new List<Vec2>();
            for (int i = p.Count - 1; i >= 0; i--)
            {
                while (up.Count >= 2 && Cross2(up[up.Count - 2], up[up.Count - 1], p[i]) <= 0) up.RemoveAt(up.Count - 1);
                up.Add(p[i]);
            }
            // Each chain ends with the other's first point, so both lasts are dropped. Example:
            // collinear (0,0), (1,0), (2,0) give lo [(0,0),(2,0)] and up [(2,0),(0,0)], so only 2
            // points are returned.
            lo.RemoveAt(lo.Count - 1); up.RemoveAt(up.Count - 1);
            lo.AddRange(up);
            return lo;
        }

        /// <summary>
        /// Z component of (b - a) × (c - a): positive when c lies left of the direction a to b,
        /// zero when collinear.
        /// </summary>
        private static double Cross2(Vec2 a, Vec2 b, Vec2 c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        /// <summary>
        /// Builds one set of faces per group of planes with the same slope by cutting each
        /// footprint triangle down to the area that group wins, and appends them to faces only when
        /// every check passes; on failure faces is unchanged.
        /// </summary>
        private static bool TryBuildCoplanarPlaneFaces(double[] px, double[] py, int n,
                                                       bool[] has,
                                                       double[] tan, double[] ex, double[] ey,
                                                       double[] nx, double[] ny, double baseZ,
                                                       List<Face> faces)
        {
            if (n < 3) return false;

            // rep[i] points to the first earlier eligible plane with the same slope. That plane's
            // rep is already final, so every member of a chain shares one group id.
            int[] rep = new int[n];
            for (int i = 0; i < n; i++) rep[i] = i;
            for (int i = 0; i < n; i++)
            {
                if (!has[i]) continue;
                for (int j = 0; j < i; j++)
                {
                    if (!has[j]) continue;
                    if (SameSlopePlane(tan, nx, ny, ex, ey, i, j))
                    {
                        rep[i] = rep[j];
                        break;
                    }
                }
            }

            // The footprint is triangulated into index triples; pieces are later cut per triangle
            // and unioned back.
            List<int> ct = EarClipPoly(px, py, n);
            if (ct == null || ct.Count < 3) return false;

            bool[] done = new bool[n];
            var outF = new List<Face>();

            for (int fi = 0; fi < n; fi++)
            {
                if (!has[fi] || done[fi]) continue;
                int group = rep[fi];
                // Marking the whole group done means its other members produce no faces of their
                // own; plane fi stands for the group.
                for (int i = 0; i < n; i++) if (rep[i] == group) done[i] = true;

                var pieces = new List<List<Vec2>>();
                for (int ti = 0; ti + 2 < ct.Count; ti += 3)
                {
                    List<Vec2> tri = new List<Vec2>(3);
                    tri.Add(new Vec2(px[ct[ti]], py[ct[ti]]));
                    tri.Add(new Vec2(px[ct[ti + 1]], py[ct[ti + 1]]));
                    tri.Add(new Vec2(px[ct[ti + 2]], py[ct[ti + 2]]));

                    var work = new List<List<Vec2>> { tri };
                    // Only plane fi's own line clips the triangle; other members of its group are
                    // not applied here.
                    work = ClipPiecesInward(work, nx[fi], ny[fi], ex[fi], ey[fi], true);

                    for (int qi = 0; qi < n; qi++)
                    {
                        // Each non-group plane in turn runs every work piece through
                        // SplitByCompetitor, which puts the parts it keeps into nextWork; once
                        // nothing is left, later planes are skipped.
                        if (!has[qi] || rep[qi] == group) continue;
                        var nextWork = new List<List<Vec2>>();
                        for (int wi = 0; wi < work.Count; wi++)
                            SplitByCompetitor(work[wi],
                                              fi, qi,
                                              n, has, tan, nx, ny, ex, ey,
                                              nextWork);
                        work = nextWork;
                        if (work.Count == 0) break;
                    }

                    for (int wi = 0; wi < work.Count; wi++)
                    {
                        List<Vec2> c = CleanPoly(work[wi], 1e-7);
                        if (c.Count < 3 || Math.Abs(PolyArea2(c)) <= 1e-8) continue;
                        pieces.Add(c);
                    }
                }

                // Triangle pieces are merged so the group yields whole outlines instead of
                // triangle fragments, and each is lifted onto plane fi.
                pieces = UnionPiecesClipper(pieces);
                for (int pi = 0; pi < pieces.Count; pi++)
                {
                    List<Vec2> s = DropColinear2(pieces[pi], 1e-8);
                    if (s.Count < 3) continue;
                    if (PolyArea2(s) < 0) s.Reverse();
                    EmitLifted(outF, s, fi, tan, ex, ey, nx, ny, baseZ);
                }
            }

            // A result of fewer than 2 faces is rejected.
            if (outF.Count < 2) return false;

            int repCount = 0;
            bool[] seen = new bool[n];
            for (int i = 0; i < n; i++)
            {
                if (!has[i]) continue;
                if (seen[rep[i]]) continue;
                seen[rep[i]] = true;
                repCount++;
            }
            // Example: 4 planes forming 2 slope groups give repCount 2, so at most 4 faces are
            // accepted.
            if (outF.Count > repCount + 2) return false;

            double totalArea = 0;
            for (int i = 0; i < outF.Count; i++) totalArea += Math.Abs(FaceAreaXy(outF[i]));
            double footAreaAbs = Math.Abs(PolygonArea(px, py, n));
            // Example: a footprint of area 100 accepts face area from 100 * 0.96 - 0.25 = 95.75 to
            // 102.2.
            if (totalArea < footAreaAbs * 0.96 - 0.25 ||
                totalArea > footAreaAbs * 1.02 + 0.2) return false;
            if (FootprintCoverageScore(px, py, n, outF) < 0.995) return false;

            for (int i = 0; i < outF.Count; i++) faces.Add(outF[i]);
            return true;
        }
    }
}
