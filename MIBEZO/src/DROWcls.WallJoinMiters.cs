/*
 * Works out the plan shape of wall joints. For a joint point it gathers "spokes": unit directions
 * that point away from the joint along each wall meeting there, each carrying that wall's
 * half-thickness. Shear walls come from the analysis model through TryGetShearWallPlanEnds, and
 * arch walls come from the arch shell store. TryMiterFromSpokes turns the spokes into the two face
 * corners of one wall end, using TrySectorMiter and TryIntersectLines on the offset face lines.
 * FillShearWallJoinCores builds a convex hull of the corners around a junction of three or more
 * shear walls and fills it on screen. Several helpers sort the spoke list they are given in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Fills the joint core of every shear-wall junction on the story where three or more walls
        /// of the same thickness meet. T is the fill alpha used for group colours. Other cores are
        /// filled semi-transparent red with alpha 40.
        /// </summary>
        private void FillShearWallJoinCores(Graphics g, int T, double storyZ, double tol)
        {
            // Holds joint keys already filled, so a junction reached from several of its walls is
            // filled only once.
            HashSet<string> done = new HashSet<string>();

            for (int shell = 1; shell <= StructuralModelAnalysisBridge.GetShellCount(); shell++)
            {
                // Skips shells that are not shear walls topping out at storyZ. It also gives this
                // wall's plan ends and the half-thickness used to filter the spokes below.
                if (!TryGetShearWallPlanEnds(shell, storyZ, out double x1, out double y1, out double x2, out double y2, out double halfThick))
                    continue;

                for (int end = 0; end <= 1; end++)
                {
                    double px = end == 0 ? x1 : x2;
                    double py = end == 0 ? y1 : y2;
                    // The key rounds the point to 3 decimals. Two ends within tol of each other
                    // can still give different keys if they round apart, and are then checked
                    // separately.
                    string key = Math.Round(px, 3).ToString() + ";" + Math.Round(py, 3).ToString();
                    if (done.Contains(key)) continue;

                    List<WallJoinSpoke> spokes = CollectShearSpokesAt(px, py, storyZ, tol);
                    // Only walls as thick as the current one count toward the junction. A junction
                    // reached first from a wall of another thickness is re-checked later from its
                    // other walls.
                    KeepWallJoinSpokesMatchingHalf(spokes, halfThick);
                    // Two spokes are a plain corner or a straight run, which the per-wall miters
                    // already draw. Only T, X and larger junctions get a core.
                    if (spokes.Count < 3)
                        continue;

                    // The key is marked before the polygon is built, so a junction whose polygon
                    // fails is not tried again from its other walls.
                    done.Add(key);
                    if (!TryBuildJoinCoreScreenPolygon(px, py, spokes, out Point[] core)) continue;

                    // Both operands of & are evaluated. Group colouring uses the first group the
                    // shell belongs to as the index into the group colour tables.
                    if (StructuralModelAnalysisBridge.GetShellGroupNUM(shell) > 0 & Myglobals.ColorbyGroups == 1)
                    {
                        int ColourIndex = StructuralModelAnalysisBridge.GetShellGroupIN(shell, 1);
                        using (var brush = new SolidBrush(Color.FromArgb(T,
                            GroupsElements.ColorR[ColourIndex],
                            GroupsElements.ColorG[ColourIndex],
                            GroupsElements.ColorB[ColourIndex])))
                        {
                            g.FillPolygon(brush, core);
                        }
                    }
                    else
                    {
                        using (var brush = new SolidBrush(Color.FromArgb(40, Color.Red)))
                        {
                            g.FillPolygon(brush, core);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects arch-wall spokes at (px, py). With referenceWall &gt; 0 it considers the
        /// reference wall itself and the walls that WallCornerMerge allows to corner-join it
        /// (0.05), whatever their story. Otherwise it considers the walls on storyZ.
        /// </summary>
        private List<WallJoinSpoke> CollectArchSpokesAt(double px, double py, double storyZ, double tol, int referenceWall = 0)
        {
            List<WallJoinSpoke> spokes = new List<WallJoinSpoke>();
            for (int wall = 1; wall <= ShellArch.Number; wall++)
            {
                // Walls with a nonzero Visible flag are left out; the same test is used for every
                // wall loop here.
                if (ShellArchStoreAccess.EnsureShellArch(wall).Visible != 0) continue;

                if (referenceWall > 0)
                {
                    if (wall != referenceWall && !WallCornerMerge.WallsMayCornerJoin(referenceWall, wall, 0.05)) continue;
                }
                else if (!IsArchWallOnSelectedStory(wall, storyZ))
                    continue;

                int sec = ShellArchStoreAccess.EnsureShellArch(wall).SectionIndex;
                if (!ArchWallStoreAccess.IsValidSection(sec)) continue;
                double half = ArchWallStoreAccess.GetHalfThickness(sec);
                // A missing or non-positive half-thickness would give a zero-width spoke, so such
                // walls add nothing.
                if (half <= 0d) continue;

                bool atPoint1 = SamePlanXY(px, py,
                    ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1],
                    ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1], tol);
                bool atPoint2 = SamePlanXY(px, py,
                    ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2],
                    ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2], tol);
                // SamePlanXY tests each axis separately, so an end counts as at the joint when
                // both x and y are within tol.
                if (!atPoint1 && !atPoint2) continue;

                double dx = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2]
                    - ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1];
                double dy = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2]
                    - ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1];
                double len = Math.Sqrt(dx * dx + dy * dy);
                if (len < 1e-9) continue;
                dx /= len;
                dy /= len;
                // The spoke must point from the joint into the wall. A wall meeting the joint at
                // point 2 runs toward point 1, so its direction is reversed. If a wall shorter
                // than tol matches at both ends, the reversed direction is kept.
                if (atPoint2)
                {
                    dx = -dx;
                    dy = -dy;
                }

                spokes.Add(new WallJoinSpoke
                {
                    Ux = dx,
                    Uy = dy,
                    Half = half,
                    Angle = Math.Atan2(dy, dx)
                });
            }
            return spokes;
        }

        /// <summary>
        /// Removes spokes whose half-thickness differs from half by more than 0.001. It walks
        /// backward so RemoveAt does not shift entries not yet visited. A null list or half &lt;= 0
        /// leaves the list unchanged.
        /// </summary>
        private static void KeepWallJoinSpokesMatchingHalf(List<WallJoinSpoke> spokes, double half)
        {
            if (spokes == null || half <= 0d) return;
            for (int i = spokes.Count - 1; i >= 0; i--)
            {
                if (!WallCornerMerge.SameHalfThickness(spokes[i].Half, half, 0.001))
                    spokes.RemoveAt(i);
            }
        }

        /// <summary>
        /// Adds spokes for arch walls on storyZ that end near (px, py) or pass through it. A wall
        /// passing through contributes two opposite spokes. Spokes go through
        /// AddArchJoinSpokeUnique, so directions already present are not repeated.
        /// </summary>
        private void AppendThroughArchJoinSpokes(double px, double py, double storyZ, double tol,
            List<WallJoinSpoke> spokes)
        {
            if (spokes == null) return;

            for (int wall = 1; wall <= ShellArch.Number; wall++)
            {
                if (ShellArchStoreAccess.EnsureShellArch(wall).Visible != 0 || !IsArchWallOnSelectedStory(wall, storyZ))
                    continue;

                int sec = ShellArchStoreAccess.EnsureShellArch(wall).SectionIndex;
                if (!ArchWallStoreAccess.IsValidSection(sec)) continue;
                double half = ArchWallStoreAccess.GetHalfThickness(sec);
                if (half <= 0d) continue;

                double p1x = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1];
                double p1y = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1];
                double p2x = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2];
                double p2y = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2];
                double dx = p2x - p1x;
                double dy = p2y - p1y;
                double len2 = dx * dx + dy * dy;
                if (len2 < 1e-20) continue;
                double len = Math.Sqrt(len2);
                double ux = dx / len;
                double uy = dy / len;

                // The catch radius grows with the wall, so a thick wall's centreline can sit off
                // the joint and still be found. Example: tol 0.01 and half 0.1 give probeTol
                // max(0.01, 0.25) = 0.25.
                double probeTol = Math.Max(tol, half * 2.5);
                // The distances are compared squared, which avoids a square root. Near point 1 the
                // spoke runs toward point 2; near point 2 it runs the other way.
                if (Dist2(px, py, p1x, p1y) <= probeTol * probeTol)
                {
                    AddArchJoinSpokeUnique(spokes, ux, uy, half);
                    continue;
                }
                if (Dist2(px, py, p2x, p2y) <= probeTol * probeTol)
                {
                    AddArchJoinSpokeUnique(spokes, -ux, -uy, half);
                    continue;
                }

                // t is the projection of the point onto the wall as a fraction of its length from
                // p1. Values outside 0.02–0.98 are near an end, which the tests above already
                // handle, or beyond the wall.
                double t = ((px - p1x) * dx + (py - p1y) * dy) / len2;
                if (t < 0.02 || t > 0.98)
                    continue;

                double cx = p1x + t * dx;
                double cy = p1y + t * dy;
                double ddx = px - cx;
                double ddy = py - cy;
                // Example: a wall from (0,0) to (4,0) with probe (2, 0.1) gives t = 0.5, foot
                // (2,0) and distance 0.1. With probeTol 0.25 it passes, and the spokes (1,0) and
                // (-1,0) are added.
                if (ddx * ddx + ddy * ddy > probeTol * probeTol)
                    continue;

                // Two opposite collinear spokes; core uses max(half) on collinear pairs
                AddArchJoinSpokeUnique(spokes, ux, uy, half);
                AddArchJoinSpokeUnique(spokes, -ux, -uy, half);
            }
        }

        /// <summary>
        /// Adds a spoke unless one with the same direction (each component within 1e-5) exists. In
        /// that case the larger of the two half-thicknesses is kept on the existing spoke.
        /// </summary>
        private static void AddArchJoinSpokeUnique(List<WallJoinSpoke> spokes,
            double ux, double uy, double half)
        {
            for (int i = 0; i < spokes.Count; i++)
            {
                if (Math.Abs(spokes[i].Ux - ux) < 1e-5 && Math.Abs(spokes[i].Uy - uy) < 1e-5)
                {
                    if (half > spokes[i].Half)
                    {
                        // The list element is read, its Half updated, and written back into the
                        // list.
                        WallJoinSpoke s = spokes[i];
                        s.Half = half;
                        spokes[i] = s;
                    }
                    return;
                }
            }

            spokes.Add(new WallJoinSpoke
            {
                Ux = ux,
                Uy = uy,
                Half = half,
                Angle = Math.Atan2(uy, ux)
            });
        }

        /// <summary>
        /// Shear-wall counterpart of CollectArchSpokesAt. Each shear wall on storyZ with an end
        /// within tol of the point gives one spoke pointing away from the joint, carrying its own
        /// half-thickness with no thickness filter.
        /// </summary>
        private List<WallJoinSpoke> CollectShearSpokesAt(double px, double py, double storyZ, double tol)
        {
            List<WallJoinSpoke> spokes = new List<WallJoinSpoke>();
            for (int shell = 1; shell <= StructuralModelAnalysisBridge.GetShellCount(); shell++)
            {
                if (!TryGetShearWallPlanEnds(shell, storyZ, out double x1, out double y1, out double x2, out double y2, out double half))
                    continue;

                bool atStart = SamePlanXY(px, py, x1, y1, tol);
                bool atEnd = SamePlanXY(px, py, x2, y2, tol);
                if (!atStart && !atEnd) continue;

                double dx = x2 - x1;
                double dy = y2 - y1;
                double len = Math.Sqrt(dx * dx + dy * dy);
                if (len < 1e-9) continue;
                dx /= len;
                dy /= len;
                if (atEnd)
                {
                    dx = -dx;
                    dy = -dy;
                }

                spokes.Add(new WallJoinSpoke
                {
                    Ux = dx,
                    Uy = dy,
                    Half = half,
                    Angle = Math.Atan2(dy, dx)
                });
            }
            return spokes;
        }

        /// <summary>
        /// Builds the filled core of a junction as a closed screen polygon. It takes the corners
        /// between each pair of angularly adjacent spokes, plus the two face corners of every spoke
        /// from TryMiterFromSpokes, then wraps them in a convex hull. It fails with fewer than 3
        /// spokes, a parallel sector miter, or a degenerate hull.
        /// </summary>
        private static bool TryBuildJoinCoreScreenPolygon(double px, double py, List<WallJoinSpoke> spokes,
            out Point[] core)
        {
            core = null;
            if (spokes == null || spokes.Count < 3) return false;

            // Sorting is done in place on the caller's list. Neighbours in this order are the
            // walls that bound each sector around the joint, with the last spoke wrapping to the
            // first.
            spokes.Sort(delegate (WallJoinSpoke a, WallJoinSpoke b) { return a.Angle.CompareTo(b.Angle); });
            int n = spokes.Count;
            List<double> vxs = new List<double>();
            List<double> vys = new List<double>();

            for (int i = 0; i < n; i++)
            {
                WallJoinSpoke si = spokes[i];
                WallJoinSpoke sj = spokes[(i + 1) % n];

                // An adjacent collinear pair is a straight run with one empty side, so no sector
                // miter exists between them. Instead a corner is placed on the face of the run
                // that points toward a branch wall.
                if (AreCollinearDirections(si.Ux, si.Uy, sj.Ux, sj.Uy))
                {
                    if (!TryFindBranchSpoke(spokes, si, out WallJoinSpoke branch))
                        continue;

                    double lx = -si.Uy;
                    double ly = si.Ux;
                    double toBranch = lx * branch.Ux + ly * branch.Uy;
                    // The left normal of si is flipped when it points away from the branch, so the
                    // corner lands on the side where the branch meets the run.
                    if (toBranch < 0) { lx = -lx; ly = -ly; }

                    // Across a straight run with differing thicknesses, the thicker face bounds
                    // the core.
                    double offset = Math.Max(si.Half, sj.Half);
                    vxs.Add(px + lx * offset);
                    vys.Add(py + ly * offset);
                    continue;
                }

                // A failed sector miter can only mean parallel face lines. Collinear pairs are
                // handled above, so the whole core is abandoned in that case.
                if (!TrySectorMiter(px, py, si.Ux, si.Uy, si.Half, sj.Ux, sj.Uy, sj.Half, out double cx, out double cy))
                    return false;
                vxs.Add(cx);
                vys.Add(cy);
            }

            for (int i = 0; i < n; i++)
            {
                WallJoinSpoke s = spokes[i];
                double wnx = -s.Uy;
                double wny = s.Ux;
                // A copy is passed because TryMiterFromSpokes re-sorts the list it receives.
                // Spokes whose miter fails simply add no corners.
                if (!TryMiterFromSpokes(px, py, s.Ux, s.Uy, wnx, wny, new List<WallJoinSpoke>(spokes),
                    out double lx, out double ly, out double rx, out double ry))
                    continue;

                vxs.Add(lx);
                vys.Add(ly);
                vxs.Add(rx);
                vys.Add(ry);
            }

            List<Point> hull = BuildConvexHullScreen(vxs, vys);
            if (hull.Count < 3) return false;
            // Repeating the first point closes the outline passed to FillPolygon.
            hull.Add(hull[0]);
            core = hull.ToArray();
            return true;
        }

        /// <summary>
        /// Returns the first spoke in list order that is not collinear with along. If all are
        /// collinear it returns false and leaves branch equal to along.
        /// </summary>
        private static bool TryFindBranchSpoke(List<WallJoinSpoke> spokes, WallJoinSpoke along,
            out WallJoinSpoke branch)
        {
            branch = along;
            for (int i = 0; i < spokes.Count; i++)
            {
                if (!AreCollinearDirections(along.Ux, along.Uy, spokes[i].Ux, spokes[i].Uy))
                {
                    branch = spokes[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Andrew's monotone chain convex hull in plan coordinates. It sorts by x then y, builds
        /// lower and upper chains, and maps each kept vertex through PlanToScreen. Cross &lt;= 0
        /// pops, so collinear and repeated points are dropped and the chain keeps only left turns.
        /// </summary>
        private static List<Point> BuildConvexHullScreen(List<double> xs, List<double> ys)
        {
            int n = xs.Count;
            List<int> order = new List<int>();
            for (int i = 0; i < n; i++) order.Add(i);
            order.Sort(delegate (int a, int b)
            {
                int c = xs[a].CompareTo(xs[b]);
                return c != 0 ? c : ys[a].CompareTo(ys[b]);
            });

            List<int> lower = new List<int>();
            for (int k = 0; k < order.Count; k++)
            {
                int i = order[k];
                while (lower.Count >= 2 && Cross(xs[lower[lower.Count - 2]], ys[lower[lower.Count - 2]],
                    xs[lower[lower.Count - 1]], ys[lower[lower.Count - 1]], xs[i], ys[i]) <= 0)
                    lower.RemoveAt(lower.Count - 1);
                lower.Add(i);
            }

            List<int> upper = new List<int>();
            for (int k = order.Count - 1; k >= 0; k--)
            {
                int i = order[k];
                while (upper.Count >= 2 && Cross(xs[upper[upper.Count - 2]], ys[upper[upper.Count - 2]],
                    xs[upper[upper.Count - 1]], ys[upper[upper.Count - 1]], xs[i], ys[i]) <= 0)
                    upper.RemoveAt(upper.Count - 1);
                upper.Add(i);
            }

            // The last point of each chain is the first point of the other, so each is dropped
            // before joining.
            lower.RemoveAt(lower.Count - 1);
            upper.RemoveAt(upper.Count - 1);

            List<Point> poly = new List<Point>();
            // For degenerate input, such as all points on one line, the chains can share indices.
            // The set keeps any input point from appearing twice in the polygon.
            HashSet<int> added = new HashSet<int>();
            for (int i = 0; i < lower.Count; i++)
            {
                int idx = lower[i];
                if (!added.Add(idx)) continue;
                poly.Add(PlanToScreen(xs[idx], ys[idx]));
            }
            for (int i = 0; i < upper.Count; i++)
            {
                int idx = upper[i];
                if (!added.Add(idx)) continue;
                poly.Add(PlanToScreen(xs[idx], ys[idx]));
            }
            return poly;
        }

        /// <summary>
        /// z component of (b − a) × (c − a). It is positive when a→b→c turns counterclockwise, zero
        /// when collinear, and negative when turning clockwise.
        /// </summary>
        private static double Cross(double ax, double ay, double bx, double by, double cx, double cy)
        {
            return (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
        }

        /// <summary>
        /// Square box test, not a circle. Example: offsets of tol in both x and y still match,
        /// though the true distance is tol·√2.
        /// </summary>
        private static bool SamePlanXY(double x1, double y1, double x2, double y2, double tol)
        {
            return Math.Abs(x1 - x2) <= tol && Math.Abs(y1 - y2) <= tol;
        }

        /// <summary>
        /// Mitered polygon corners on the arch face (half-thickness offset from centerline).
        /// </summary>
        private bool TryMiterArchWallJoint(int wall, bool atStart, double storyZ, double tol, double halfThis,
            out double leftX, out double leftY, out double rightX, out double rightY)
        {
            // Outputs are zeroed so every early return leaves defined values.
            rightY = leftY = rightX = leftX = 0;

            double px = atStart ? ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1]
                : ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2];
            double py = atStart ? ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1]
                : ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2];
            double dx = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2]
                - ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1];
            double dy = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2]
                - ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1];
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-9) return false;
            dx /= len;
            dy /= len;

            // (ax, ay) is this wall's spoke, pointing from the joint into the wall. (wnx, wny) is
            // the left normal of the wall's point-1→point-2 direction, so left and right are fixed
            // by the wall and do not depend on which end is mitered.
            double ax = atStart ? dx : -dx;
            double ay = atStart ? dy : -dy;
            double wnx = -dy;
            double wny = dx;

            // An end sitting inside the span of another wall takes its corners from
            // WallCornerMerge.TryClipArchEndToHostNearFace rather than from a miter.
            if (WallCornerMerge.IsPointInsideMidSpanHost(px, py, storyZ, Math.Max(tol, 0.005), wall))
                return WallCornerMerge.TryClipArchEndToHostNearFace(wall, atStart, halfThis, tol,
                    out leftX, out leftY, out rightX, out rightY);

            List<WallJoinSpoke> archSpokes = new List<WallJoinSpoke>();
            // End matching here uses a fixed 0.005 rather than tol.
            double spokeTol = 0.005;
            for (int other = 1; other <= ShellArch.Number; other++)
            {
                if (ShellArchStoreAccess.EnsureShellArch(other).Visible != 0) continue;
                if (other != wall && !WallCornerMerge.WallsMayCornerJoin(wall, other, 0.05))
                    continue;

                int sec = ShellArchStoreAccess.EnsureShellArch(other).SectionIndex;
                if (!ArchWallStoreAccess.IsValidSection(sec)) continue;
                double half = ArchWallStoreAccess.GetHalfThickness(sec);
                if (half <= 0d) continue;
                // Only joining walls with this wall's half-thickness (within 0.001) take part in
                // the miter. The wall itself is always kept, with halfThis as its half-thickness.
                if (other != wall && !WallCornerMerge.SameHalfThickness(half, halfThis, 0.001))
                    continue;

                bool atPoint1 = SamePlanXY(px, py,
                    ShellArchStoreAccess.EnsureShellArch(other).PointXReal[1],
                    ShellArchStoreAccess.EnsureShellArch(other).PointYReal[1], spokeTol);
                bool atPoint2 = SamePlanXY(px, py,
                    ShellArchStoreAccess.EnsureShellArch(other).PointXReal[2],
                    ShellArchStoreAccess.EnsureShellArch(other).PointYReal[2], spokeTol);
                if (!atPoint1 && !atPoint2) continue;

                double odx = ShellArchStoreAccess.EnsureShellArch(other).PointXReal[2]
                    - ShellArchStoreAccess.EnsureShellArch(other).PointXReal[1];
                double ody = ShellArchStoreAccess.EnsureShellArch(other).PointYReal[2]
                    - ShellArchStoreAccess.EnsureShellArch(other).PointYReal[1];
                double olen = Math.Sqrt(odx * odx + ody * ody);
                if (olen < 1e-9) continue;
                odx /= olen;
                ody /= olen;
                if (atPoint2)
                {
                    odx = -odx;
                    ody = -ody;
                }

                archSpokes.Add(new WallJoinSpoke
                {
                    Ux = odx,
                    Uy = ody,
                    Half = other == wall ? halfThis : half,
                    Angle = Math.Atan2(ody, odx)
                });
            }

            // At least two spokes are needed for a corner. When there are fewer, or the miter
            // fails or is rejected, the end falls back to the host clip.
            if (archSpokes.Count >= 2 && TryMiterFromSpokes(px, py, ax, ay, wnx, wny, archSpokes,
                out leftX, out leftY, out rightX, out rightY))
                return true;

            return WallCornerMerge.TryClipArchEndToHostNearFace(wall, atStart, halfThis, tol,
                out leftX, out leftY, out rightX, out rightY);
        }

        /// <summary>
        /// Mitered quad corners on shear wall faces (left/right offset by half-thickness).
        /// </summary>
        private bool TryMiterShearWallJoint(int shell, bool atStart, double x1, double y1, double x2, double y2,
            double halfThis, double storyZ, double tol,
            out double leftX, out double leftY, out double rightX, out double rightY)
        {
            // Corners come from all shear walls on storyZ with an end within tol of this end and
            // with matching half-thickness. A free end has only its own spoke, so
            // TryMiterFromSpokes returns false for it.
            rightY = leftY = rightX = leftX = 0;
            double px = atStart ? x1 : x2;
            double py = atStart ? y1 : y2;
            double dx = x2 - x1;
            double dy = y2 - y1;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-9) return false;
            dx /= len;
            dy /= len;

            double ax = atStart ? dx : -dx;
            double ay = atStart ? dy : -dy;
            double wnx = -dy;
            double wny = dx;

            List<WallJoinSpoke> spokes = new List<WallJoinSpoke>();
            for (int other = 1; other <= StructuralModelAnalysisBridge.GetShellCount(); other++)
            {
                if (!TryGetShearWallPlanEnds(other, storyZ, out double ox1, out double oy1, out double ox2, out double oy2, out double otherHalf))
                    continue;
                if (other != shell && !WallCornerMerge.SameHalfThickness(otherHalf, halfThis, 0.001))
                    continue;

                bool atPoint1 = SamePlanXY(px, py, ox1, oy1, tol);
                bool atPoint2 = SamePlanXY(px, py, ox2, oy2, tol);
                if (!atPoint1 && !atPoint2) continue;

                double odx = ox2 - ox1;
                double ody = oy2 - oy1;
                double olen = Math.Sqrt(odx * odx + ody * ody);
                if (olen < 1e-9) continue;
                odx /= olen;
                ody /= olen;
                if (atPoint2)
                {
                    odx = -odx;
                    ody = -ody;
                }

                spokes.Add(new WallJoinSpoke
                {
                    Ux = odx,
                    Uy = ody,
                    Half = other == shell ? halfThis : otherHalf,
                    Angle = Math.Atan2(ody, odx)
                });
            }

            return TryMiterFromSpokes(px, py, ax, ay, wnx, wny, spokes, out leftX, out leftY, out rightX, out rightY);
        }

        /// <summary>
        /// Polygon corners from outer and inner half-thickness offsets at all wall branches.
        /// </summary>
        private static bool TryMiterFromSpokes(double px, double py, double ax, double ay,
            double wnx, double wny, List<WallJoinSpoke> spokes,
            out double leftX, out double leftY, out double rightX, out double rightY)
        {
            rightY = leftY = rightX = leftX = 0;
            if (spokes == null || spokes.Count < 2) return false;

            spokes.Sort(delegate (WallJoinSpoke a, WallJoinSpoke b) { return a.Angle.CompareTo(b.Angle); });
            int selfIdx = -1;
            for (int i = 0; i < spokes.Count; i++)
            {
                // An exact match within 1e-6 is tried first. If none exists, the spoke nearest in
                // angle stands in, with the differences wrapped into [-π, π] so angles near ±π
                // compare correctly.
                if (Math.Abs(spokes[i].Ux - ax) < 1e-6 && Math.Abs(spokes[i].Uy - ay) < 1e-6)
                {
                    selfIdx = i;
                    break;
                }
            }
            if (selfIdx < 0)
            {
                double best = double.MaxValue;
                double wantAng = Math.Atan2(ay, ax);
                for (int i = 0; i < spokes.Count; i++)
                {
                    double d = Math.Abs(NormalizeAngle(spokes[i].Angle - wantAng));
                    if (d < best) { best = d; selfIdx = i; }
                }
            }
            if (selfIdx < 0) return false;

            int n = spokes.Count;
            WallJoinSpoke s = spokes[selfIdx];
            int nextIdx = (selfIdx + 1) % n;
            int prevIdx = (selfIdx - 1 + n) % n;
            WallJoinSpoke next = spokes[nextIdx];
            WallJoinSpoke prev = spokes[prevIdx];

            // A lone straight continuation has no corner, so the faces are offset squarely by the
            // wall's own half-thickness.
            if (n == 2 && AreCollinearDirections(s.Ux, s.Uy, next.Ux, next.Uy))
            {
                leftX = px + wnx * s.Half;
                leftY = py + wny * s.Half;
                rightX = px - wnx * s.Half;
                rightY = py - wny * s.Half;
                return true;
            }

            double ox, oy;
            bool okOuter;
            // With a straight continuation on the counterclockwise side, the outer corner is the
            // square offset on the left of the spoke. TrySectorMiter would find no intersection
            // there.
            if (AreCollinearDirections(s.Ux, s.Uy, next.Ux, next.Uy))
            {
                ox = px + (-ay * s.Half);
                oy = py + (ax * s.Half);
                okOuter = true;
            }
            else
            {
                // The intersection of this spoke's left face with the next spoke's right face.
                // Example: spokes (1,0) and (0,1) at the origin, both half 0.1, meet at (0.1,
                // 0.1).
                okOuter = TrySectorMiter(px, py,
                    s.Ux, s.Uy, s.Half, next.Ux, next.Uy, next.Half, out ox, out oy);
            }

            double ix, iy;
            bool okInner;
            if (AreCollinearDirections(s.Ux, s.Uy, prev.Ux, prev.Uy))
            {
                ix = px - (-ay * s.Half);
                iy = py - (ax * s.Half);
                okInner = true;
            }
            else
            {
                // The argument order is swapped so the corner lies in the sector between prev and
                // this spoke, on this spoke's right face.
                okInner = TrySectorMiter(px, py,
                    prev.Ux, prev.Uy, prev.Half, s.Ux, s.Uy, s.Half, out ix, out iy);
            }

            if (!okOuter || !okInner) return false;

            double tangX = -ay;
            double tangY = ax;
            // At point 1 the spoke equals the wall direction, so its left normal matches wn and
            // the outer corner is the left one. At point 2 the spoke is reversed, so outer and
            // inner swap.
            if (wnx * tangX + wny * tangY > 0)
            {
                leftX = ox; leftY = oy;
                rightX = ix; rightY = iy;
            }
            else
            {
                leftX = ix; leftY = iy;
                rightX = ox; rightY = oy;
            }

            double maxHalf = s.Half;
            for (int i = 0; i < n; i++)
                if (spokes[i].Half > maxHalf) maxHalf = spokes[i].Half;
            // Very sharp angles push miter points far out. Corners more than 50 times the thickest
            // half-thickness from the joint are rejected. Example: a largest half of 0.1 allows 5
            // plan units.
            double maxOff = maxHalf * 50d;
            if (Dist2(px, py, leftX, leftY) > maxOff * maxOff ||
                Dist2(px, py, rightX, rightY) > maxOff * maxOff)
                return false;

            return true;
        }

        /// <summary>
        /// For unit vectors the cross product is the sine of the angle between them. Below 0.08
        /// means within about 4.6° of parallel, in either the same or the opposite direction.
        /// </summary>
        private static bool AreCollinearDirections(double ax, double ay, double bx, double by)
        {
            double cross = ax * by - ay * bx;
            return Math.Abs(cross) < 0.08;
        }

        /// <summary>
        /// Intersects the line offset halfA to the left of direction a with the line offset halfB
        /// to the right of direction b. The result is the corner of the sector swept
        /// counterclockwise from a to b.
        /// </summary>
        private static bool TrySectorMiter(double px, double py,
            double ax, double ay, double halfA,
            double bx, double by, double halfB,
            out double mx, out double my)
        {
            mx = my = 0;
            double leftAx = -ay, leftAy = ax;
            double rightBx = by, rightBy = -bx;
            return TryIntersectLines(
                px + leftAx * halfA, py + leftAy * halfA, ax, ay,
                px + rightBx * halfB, py + rightBy * halfB, bx, by,
                out mx, out my);
        }

        /// <summary>
        /// Wraps an angle into [-π, π] by whole turns. Example: 3π/2 becomes −π/2.
        /// </summary>
        private static double NormalizeAngle(double a)
        {
            while (a > Math.PI) a -= 2 * Math.PI;
            while (a < -Math.PI) a += 2 * Math.PI;
            return a;
        }

        /// <summary>
        /// Two-wall corner: builds the wall's own spoke and the other wall's spoke and defers to
        /// TryMiterFromSpokes.
        /// </summary>
        private static bool TryMiterWallCornerGeometry(
            double px, double py,
            double ax, double ay, double halfThis,
            double bx, double by, double halfOther,
            double wnx, double wny,
            out double leftX, out double leftY, out double rightX, out double rightY)
        {
            rightY = leftY = rightX = leftX = 0;
            List<WallJoinSpoke> spokes = new List<WallJoinSpoke>
            {
                new WallJoinSpoke { Ux = ax, Uy = ay, Half = halfThis, Angle = Math.Atan2(ay, ax) },
                new WallJoinSpoke { Ux = bx, Uy = by, Half = halfOther, Angle = Math.Atan2(by, bx) }
            };
            return TryMiterFromSpokes(px, py, ax, ay, wnx, wny, spokes,
                out leftX, out leftY, out rightX, out rightY);
        }

        /// <summary>
        /// Finds the plan ends and half-thickness of a shear wall whose top lies on storyZ. Only
        /// shells of type 2 or 3 with Visible 0 qualify. The highest joint must be within
        /// tollerance of storyZ, and its section must resolve to a wall with positive thickness.
        /// </summary>
        private bool TryGetShearWallPlanEnds(int shell, double storyZ,
            out double x1, out double y1, out double x2, out double y2, out double halfThick)
        {
            x1 = y1 = x2 = y2 = halfThick = 0;
            int obj = StructuralModelAnalysisBridge.GetShellType(shell);
            if (obj != 2 && obj != 3) return false;
            if (StructuralModelAnalysisBridge.GetShellVisible(shell) != 0) return false;

            // Example: joints at z 0, 0, 3, 3 with storyZ 3 give zMax 3, which passes. A wall
            // whose top lies on another story is rejected even if it crosses storyZ.
            double zMax = -1e6;
            for (int j = 1; j <= StructuralModelAnalysisBridge.GetShellPointNumbers(shell); j++)
            {
                double z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(shell, j));
                if (zMax < z) zMax = z;
            }
            if (Math.Abs(zMax - storyZ) > tollerance) return false;

            int found = 0;
            for (int j = 1; j <= StructuralModelAnalysisBridge.GetShellPointNumbers(shell); j++)
            {
                int joint = StructuralModelAnalysisBridge.GetShellJointNo(shell, j);
                if (Math.Abs(StructuralModelAnalysisBridge.GetZ(joint) - storyZ) > tollerance) continue;
                // The first two joints at storyZ, in the shell's point order, become ends 1 and 2.
                // Their order sets the wall direction used for spokes and left/right sides.
                if (found == 0)
                {
                    x1 = StructuralModelAnalysisBridge.GetX(joint);
                    y1 = StructuralModelAnalysisBridge.GetY(joint);
                    found = 1;
                }
                else if (found == 1)
                {
                    x2 = StructuralModelAnalysisBridge.GetX(joint);
                    y2 = StructuralModelAnalysisBridge.GetY(joint);
                    found = 2;
                    break;
                }
            }
            if (found != 2) return false;

            int sec = StructuralModelAnalysisBridge.GetShellSection(shell);
            if (!WallStoreAccess.TryGetWall(sec, out var wall) || wall == null) return false;
            halfThick = wall.Thickness * 0.5;
            return halfThick > 0;
        }

        /// <summary>
        /// Squared distance. Callers compare it with a squared tolerance so no square root is
        /// needed.
        /// </summary>
        private static double Dist2(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Intersects p + t·d with q + s·e by Cramer's rule. den is the 2D cross product of d and
        /// e, and nearly parallel lines (|den| &lt; 1e-12) return false. Example: p (0,0), d (1,0),
        /// q (2,−1), e (0,1) give t = 2 and the point (2,0).
        /// </summary>
        private static bool TryIntersectLines(
            double px, double py, double dx, double dy,
            double qx, double qy, double ex, double ey,
            out double ix, out double iy)
        {
            ix = iy = 0;
            double den = dx * ey - dy * ex;
            if (Math.Abs(den) < 1e-12) return false;
            double t = ((qx - px) * ey - (qy - py) * ex) / den;
            ix = px + t * dx;
            iy = py + t * dy;
            return true;
        }
    }
}
