/*
 * Draws the plan view of the architectural walls that sit on the selected story. Each wall is
 * offset by half its section thickness into a left and a right face, and its ends are mitred into
 * neighbouring walls. Door gaps and full crossing cuts split the wall into runs. Openings where
 * other walls meet it are left in its face lines. After all walls are drawn, junction cores,
 * opening symbols, length grips and selected-end crosses are painted on top. Every conversion from
 * plan to screen uses Myglobals.startX2d, startY2d and Zoom2d, and the grips reuse the In2d and
 * PointX2d/PointY2d values set in the first pass.
 */
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    internal partial class DROWcls
    {

        private void DrawSurfaces2dMergedCorners()
        {
            // All drawing in this method goes to this one Graphics, which is taken from the plan
            // base image.
            Graphics ps = PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
            Pen selectedEndPen = new Pen(Color.Brown, 2);
            // The fill alpha grows by 30 per transparency step: a degree of 5 gives 10 + 150 =
            // 160. Color.FromArgb rejects alpha above 255, so degrees above 8 cannot be used with
            // these fills.
            var bmd = new { g = ps, T = 10 + 30 * Myglobals.transparencyDegreeS };
            double storyZ = levelValue[Myglobals.SelectedStory];

            // In2d is cleared on every wall first, so a wall left out of this pass keeps no stale
            // story number. The grip and end-mark loops below depend on that.
            for (int i = 1; i <= ShellArch.Number; i++)
                ShellArchStoreAccess.EnsureShellArch(i).In2d = 0;

            for (int j = 1; j <= ShellArch.Number; j++)
            {
                if (ShellArchStoreAccess.EnsureShellArch(j).Visible != 0) continue;
                if (!IsArchWallOnSelectedStory(j, storyZ)) continue;

                // In2d and the screen endpoints are set before the length and section checks. A
                // zero-length wall or one with a bad section is not filled, but its grips and end
                // marks can still appear.
                ShellArchStoreAccess.EnsureShellArch(j).In2d = Myglobals.SelectedStory;
                // Screen endpoints use the same mapping as PlanToScreen. They are cached on the
                // wall so the grip loops can use them without recomputing.
                ShellArchStoreAccess.EnsureShellArch(j).PointX2d[1] = Myglobals.startX2d + Convert.ToInt32(ShellArchStoreAccess.EnsureShellArch(j).PointXReal[1] * Myglobals.Zoom2d);
                ShellArchStoreAccess.EnsureShellArch(j).PointY2d[1] = Myglobals.startY2d - Convert.ToInt32(ShellArchStoreAccess.EnsureShellArch(j).PointYReal[1] * Myglobals.Zoom2d);
                ShellArchStoreAccess.EnsureShellArch(j).PointX2d[2] = Myglobals.startX2d + Convert.ToInt32(ShellArchStoreAccess.EnsureShellArch(j).PointXReal[2] * Myglobals.Zoom2d);
                ShellArchStoreAccess.EnsureShellArch(j).PointY2d[2] = Myglobals.startY2d - Convert.ToInt32(ShellArchStoreAccess.EnsureShellArch(j).PointYReal[2] * Myglobals.Zoom2d);

                double x1 = ShellArchStoreAccess.EnsureShellArch(j).PointXReal[1];
                double y1 = ShellArchStoreAccess.EnsureShellArch(j).PointYReal[1];
                double x2 = ShellArchStoreAccess.EnsureShellArch(j).PointXReal[2];
                double y2 = ShellArchStoreAccess.EnsureShellArch(j).PointYReal[2];
                double dx = x2 - x1, dy = y2 - y1;
                double len = Math.Sqrt(dx * dx + dy * dy);
                // A degenerate wall has no direction, so dividing by len below would fail; it is
                // skipped.
                if (len < 1e-9) continue;

                int sec = ShellArchStoreAccess.EnsureShellArch(j).SectionIndex;
                if (!ArchWallStoreAccess.IsValidSection(sec)) continue;

                double half = ArchWallStoreAccess.GetHalfThickness(sec);
                if (half <= 0) continue;

                double ux = dx / len, uy = dy / len;
                // The normal is the direction turned 90° counter-clockwise. For a wall from (0,0)
                // to (4,0) with half 0.1, u=(1,0) and n=(0,1), so the left face lies on y=0.1 and
                // the right face on y=-0.1.
                double nx = -uy, ny = ux;

                // The corners in the order l1, l2, r2, r1 walk once around the wall's outline.
                // This is the order the polygon below relies on.
                double lx1 = x1 + nx * half, ly1 = y1 + ny * half;
                double lx2 = x2 + nx * half, ly2 = y2 + ny * half;
                double rx2 = x2 - nx * half, ry2 = y2 - ny * half;
                double rx1 = x1 - nx * half, ry1 = y1 - ny * half;

                bool joinStart = false, joinEnd = false;
                // When a mitre is found at an end, its joined corners replace the square ones. The
                // flag then suppresses that end's cap line, so the wall reads as continuous into
                // its neighbour.
                if (TryMiterArchWallJoint(j, true, storyZ, 0.005, half, out double jlx1, out double jly1, out double jrx1, out double jry1))
                {
                    lx1 = jlx1; ly1 = jly1; rx1 = jrx1; ry1 = jry1;
                    joinStart = true;
                }

                if (TryMiterArchWallJoint(j, false, storyZ, 0.005, half, out double jlx2, out double jly2, out double jrx2, out double jry2))
                {
                    lx2 = jlx2; ly2 = jly2; rx2 = jrx2; ry2 = jry2;
                    joinEnd = true;
                }

                GetArchWallPlanColor(j, out int R, out int G, out int B);

                // A selected wall is outlined with a 2-pixel dashed pen; any other wall gets a
                // solid 1-pixel pen.
                Pen pen = ShellArchStoreAccess.EnsureShellArch(j).Selected == 1
                    ? new Pen(Color.Black, 2) { DashPattern = new float[] { 5, 3, 5, 3 } }
                    : new Pen(Color.Black, 1);

                // Door gaps and crossing cuts are both intervals in stations, that is, distances
                // along the wall axis from the start point. They are merged into one list sorted
                // by start. The flag is kept so door gaps can get end caps and cross cuts cannot.
                var gaps = ArchOpeningSupport.DoorGapsOnWall(j);
                var crossCuts = new List<(int hostWall, double lo, double hi)>();
                WallCornerMerge.CollectFullCrossingCuts(j, crossCuts);
                var combinedGaps = new List<(double lo, double hi, bool isCross)>();
                foreach (var g in gaps)
                    combinedGaps.Add((g.s0, g.s1, false));
                foreach (var cc in crossCuts)
                    combinedGaps.Add((cc.lo, cc.hi, true));

                combinedGaps.Sort((a, b) => a.lo.CompareTo(b.lo));

                var leftFaceGaps = new List<(double lo, double hi)>();
                var rightFaceGaps = new List<(double lo, double hi)>();
                // Face gaps are computed from the mitred corners, so their 0–1 fractions refer to
                // the faces exactly as they are drawn.
                CollectSameTopHostFaceGaps(j, storyZ, 0.005, x1, y1, x2, y2, ux, uy, nx, ny, half, len,
                    lx1, ly1, lx2, ly2, rx1, ry1, rx2, ry2, leftFaceGaps, rightFaceGaps);

                // With no gaps the wall is one closed polygon whose last point repeats the first.
                // points[1]→points[2] is the end cap and points[3]→points[0] is the start cap. The
                // face lines still go through DrawPlanFaceWithGaps so openings left by meeting
                // walls stay open.
                if (combinedGaps.Count == 0)
                {
                    Point[] points = new Point[]
                    {
                        PlanToScreen(lx1, ly1),
                        PlanToScreen(lx2, ly2),
                        PlanToScreen(rx2, ry2),
                        PlanToScreen(rx1, ry1),
                        PlanToScreen(lx1, ly1)
                    };
                    // Only the fill depends on the viewport test; the outline lines below are
                    // drawn either way.
                    if (PlanViewportBounds.PointsVisible(points))
                    {
                        using (Brush brush = new SolidBrush(Color.FromArgb(bmd.T, R, G, B)))
                            bmd.g.FillPolygon(brush, points);
                    }
                    DrawPlanFaceWithGaps(bmd.g, pen, lx1, ly1, lx2, ly2, leftFaceGaps);
                    DrawPlanFaceWithGaps(bmd.g, pen, rx1, ry1, rx2, ry2, rightFaceGaps);
                    if (!joinEnd) bmd.g.DrawLine(pen, points[1], points[2]);
                    if (!joinStart) bmd.g.DrawLine(pen, points[3], points[0]);
                }
                else
                {
                    // curS is the station where the next solid run begins. It advances to the
                    // largest gap end seen so far, so overlapping gaps never draw a run backwards.
                    double curS = 0;
                    foreach (var g in combinedGaps)
                    {
                        // A start cap is drawn only for a run that begins at station 0 with no
                        // mitre there. An end cap is drawn only when the run stops at a door
                        // rather than at a cross cut.
                        bool firstSeg = curS <= 1e-6 && !joinStart;
                        bool lastBeforeDoor = !g.isCross;
                        bool afterClippedCross = curS > 1e-6 && IsCrossingStation(curS, crossCuts);
                        DrawRun(curS, g.lo, firstSeg, lastBeforeDoor, afterClippedCross); curS = Math.Max(curS, g.hi);
                    }
                    // The last run goes from the final gap end to the full length. It gets an end
                    // cap only if the far end was not mitred.
                    bool afterLastClippedCross = curS > 1e-6 && IsCrossingStation(curS, crossCuts);
                    DrawRun(curS, len, false, !joinEnd, afterLastClippedCross);
                }

                // One solid piece of the wall between stations s0 and s1 (ccn).
                void DrawRun(double s0, double s1, bool startCap, bool endCap, bool clipStart)
                {
                    // The local function packages the target graphics and alpha, together with
                    // this wall's geometry, gap lists, colour and pen. These go by ref to ccn
                    // along with the run bounds and cap flags.
                    var target = new arh { g = bmd.g, T = bmd.T };
                    var piece = new ari
                    {
                        x1 = x1, y1 = y1, x2 = x2, y2 = y2, len = len, half = half,
                        ux = ux, uy = uy, nx = nx, ny = ny, joinStart = joinStart, joinEnd = joinEnd,
                        lx1 = lx1, ly1 = ly1, rx1 = rx1, ry1 = ry1, lx2 = lx2, ly2 = ly2, rx2 = rx2, ry2 = ry2,
                        crossCuts = crossCuts, leftFaceGaps = leftFaceGaps, rightFaceGaps = rightFaceGaps,
                        R = R, G = G, B = B, pen = pen
                    };
                    ccn(s0, s1, startCap, endCap, clipStart, ref target, ref piece);
                }

                // The pen is disposed only after every DrawRun call, because the local function
                // captures and uses it.
                pen.Dispose();
            }

            // Junction cores are filled after all wall bodies, so they paint over the overlapping
            // wall ends.
            FillArchWallJoinCores(bmd.g, bmd.T, storyZ, 0.005);
            ArchOpeningSupport.DrawPlanSymbols(bmd.g, storyZ);

            // Length grips are drawn only when TahreekMaskat2d is 0, toolStripButton1 is checked,
            // and the extend, trim and offset factors are all 0.
            if (Myglobals.TahreekMaskat2d == 0 && F.toolStripButton1.Checked &&
                Myglobals.ToExtendFactor == 0 && Myglobals.ToTrimFactor == 0 && Myglobals.ToOffsetFactor == 0)
            {
                Color gripFill = PlanVisualStyle.Grip;
                Color gripActive = PlanVisualStyle.GripActive;
                float rr = 5;
                using (Pen outlinePen = new Pen(Color.Black, 1))
                {
                    for (int j = 1; j <= ShellArch.Number; j++)
                    {
                        var wall = ShellArchStoreAccess.EnsureShellArch(j);
                        // A wall needs In2d equal to the selected story, which the first loop sets
                        // only for walls it processed. That keeps grips on the walls drawn in this
                        // pass.
                        if (!(wall?.Visible == 0 && wall.In2d == Myglobals.SelectedStory)) continue;
                        if (wall.Selected != 1 && wall.Selected != 2) continue;
                        if (!F.ShouldDrawPlanArchWallLengthGrips(j)) continue;

                        for (int pt = 1; pt <= 2; pt++)
                        {
                            float px = wall.PointX2d[pt];
                            float py = wall.PointY2d[pt];
                            using (Brush gripBrush = new SolidBrush(
                                wall.Selected == 2 && F.IsArchWallLengthGripEndActive(j, pt)
                                    ? gripActive
                                    : gripFill))
                            {
                                // Each grip is a circle of radius 5 pixels centred on the cached
                                // screen endpoint. It uses the active colour only when the wall's
                                // Selected value is 2 and that end is active.
                                bmd.g.FillEllipse(gripBrush, px - rr, py - rr, 2 * rr, 2 * rr);
                            }
                            bmd.g.DrawEllipse(outlinePen, px - rr, py - rr, 2 * rr, 2 * rr);
                        }
                    }
                }
            }

            // Each selected endpoint gets an X made of two 10-pixel diagonals centred on its
            // cached screen position.
            if (Myglobals.TahreekMaskat2d == 0 & F.toolStripButton59.Checked)
            {
                for (int j = 1; j <= ShellArch.Number; j++)
                {
                    if (ShellArchStoreAccess.EnsureShellArch(j).Visible == 0 & ShellArchStoreAccess.EnsureShellArch(j).In2d == Myglobals.SelectedStory)
                    {
                        for (int pt = 1; pt <= 2; pt++)
                        {
                            if (ShellArchStoreAccess.EnsureShellArch(j).PointSelected[pt] == 1)
                            {
                                int x = ShellArchStoreAccess.EnsureShellArch(j).PointX2d[pt] - 5;
                                int y = ShellArchStoreAccess.EnsureShellArch(j).PointY2d[pt] - 5;
                                int x2 = ShellArchStoreAccess.EnsureShellArch(j).PointX2d[pt] + 5;
                                int y2 = ShellArchStoreAccess.EnsureShellArch(j).PointY2d[pt] + 5;
                                bmd.g.DrawLine(selectedEndPen, x, y, x2, y2);
                                x = ShellArchStoreAccess.EnsureShellArch(j).PointX2d[pt] + 5;
                                y = ShellArchStoreAccess.EnsureShellArch(j).PointY2d[pt] - 5;
                                x2 = ShellArchStoreAccess.EnsureShellArch(j).PointX2d[pt] - 5;
                                y2 = ShellArchStoreAccess.EnsureShellArch(j).PointY2d[pt] + 5;
                                bmd.g.DrawLine(selectedEndPen, x, y, x2, y2);
                            }
                        }
                    }
                }
            }

            selectedEndPen.Dispose();
        }

        /// <summary>
        /// Maps plan coordinates to screen pixels, with Y flipped so plan Y grows upward. With
        /// startX2d=100, startY2d=400 and Zoom2d=50, the plan point (2.5, 1) maps to (225, 350).
        /// </summary>
        private static Point PlanToScreen(double x, double y)
        {
            return new Point(Myglobals.startX2d + Convert.ToInt32(x * Myglobals.Zoom2d),
                             Myglobals.startY2d - Convert.ToInt32(y * Myglobals.Zoom2d));
        }

        /// <summary>
        /// Finds where other walls meet this host wall's two faces and records each opening as a
        /// 0–1 fraction interval of that face. Only visible walls on the same story, level and top,
        /// within 0.05, are considered. Both ends of each such wall are tested against the host. A
        /// full crossing adds openings on both sides, but only when the other wall's index is
        /// higher than the host's. Finally each list is merged so the intervals are sorted and do
        /// not overlap.
        /// </summary>
        private void CollectSameTopHostFaceGaps(
            int hostWall,
            double storyZ,
            double tol,
            double hx1, double hy1, double hx2, double hy2,
            double hux, double huy, double hnx, double hny,
            double hostHalf,
            double hostLen,
            double lx1, double ly1, double lx2, double ly2,
            double rx1, double ry1, double rx2, double ry2,
            List<(double lo, double hi)> leftGaps,
            List<(double lo, double hi)> rightGaps)
        {
            if (leftGaps == null || rightGaps == null || hostLen < 1e-9) return;

            for (int j = 1; j <= ShellArch.Number; j++)
            {
                if (j == hostWall) continue;
                if (ShellArchStoreAccess.EnsureShellArch(j).Visible != 0) continue;
                if (!IsArchWallOnSelectedStory(j, storyZ)) continue;
                if (!WallCornerMerge.WallsOnSameLevel(hostWall, j, 0.05)) continue;
                if (!WallCornerMerge.WallsSameTop(hostWall, j, 0.05)) continue;

                int secO = ShellArchStoreAccess.EnsureShellArch(j).SectionIndex;
                if (!ArchWallStoreAccess.IsValidSection(secO)) continue;
                double halfO = ArchWallStoreAccess.GetHalfThickness(secO);
                if (halfO <= 0) continue;

                double ox1 = ShellArchStoreAccess.EnsureShellArch(j).PointXReal[1];
                double oy1 = ShellArchStoreAccess.EnsureShellArch(j).PointYReal[1];
                double ox2 = ShellArchStoreAccess.EnsureShellArch(j).PointXReal[2];
                double oy2 = ShellArchStoreAccess.EnsureShellArch(j).PointYReal[2];

                TryAddHostFaceGapFromBranchEnd(ox1, oy1, ox2, oy2, halfO, true,
                    hx1, hy1, hx2, hy2, hostHalf, tol,
                    lx1, ly1, lx2, ly2, rx1, ry1, rx2, ry2, leftGaps, rightGaps);
                TryAddHostFaceGapFromBranchEnd(ox1, oy1, ox2, oy2, halfO, false,
                    hx1, hy1, hx2, hy2, hostHalf, tol,
                    lx1, ly1, lx2, ly2, rx1, ry1, rx2, ry2, leftGaps, rightGaps);

                if (j > hostWall &&
                    WallCornerMerge.TryGetFullCrossingCutStations(
                        ox1, oy1, ox2, oy2, hx1, hy1, hx2, hy2, hostHalf,
                        out double dMinX, out double dMaxX))
                {
                    TryAddXHostFaceGapsBothSides(
                        ox1, oy1, ox2, oy2, halfO,
                        hx1, hy1, hx2, hy2, hostHalf,
                        lx1, ly1, lx2, ly2, rx1, ry1, rx2, ry2,
                        leftGaps, rightGaps);
                }
            }

            MergeFaceGapIntervals(leftGaps);
            MergeFaceGapIntervals(rightGaps);
        }

        /// <summary>
        /// Side -1 and then side +1 ask WallCornerMerge for the two points where that side of the
        /// crossing wall meets a host face. The pair is recorded on the left face if both points
        /// lie on it, and otherwise tried on the right face.
        /// </summary>
        private static void TryAddXHostFaceGapsBothSides(
            double ox1, double oy1, double ox2, double oy2, double halfO,
            double hx1, double hy1, double hx2, double hy2, double hostHalf,
            double lx1, double ly1, double lx2, double ly2,
            double rx1, double ry1, double rx2, double ry2,
            List<(double lo, double hi)> leftGaps,
            List<(double lo, double hi)> rightGaps)
        {
            for (int side = -1; side <= 1; side += 2)
            {
                if (!WallCornerMerge.TryBranchSidesOnHostFace(
                        ox1, oy1, ox2, oy2, halfO,
                        hx1, hy1, hx2, hy2, hostHalf, side,
                        out double leftX1, out double leftY1, out double leftX2, out double leftY2))
                    continue;

                if (TryAddGapIfBothOnFace(lx1, ly1, lx2, ly2, leftX1, leftY1, leftX2, leftY2, leftGaps))
                    continue;

                TryAddGapIfBothOnFace(rx1, ry1, rx2, ry2, leftX1, leftY1, leftX2, leftY2, rightGaps);
            }
        }

        /// <summary>
        /// A station counts as a crossing station when it lies within 1e-4 of either bound of any
        /// cut. A null list matches nothing.
        /// </summary>
        private static bool IsCrossingStation(double s, List<(int hostWall, double lo, double hi)> crossCuts)
        {
            if (crossCuts == null) return false;
            for (int i = 0; i < crossCuts.Count; i++)
            {
                if (Math.Abs(s - crossCuts[i].lo) <= 1e-4 || Math.Abs(s - crossCuts[i].hi) <= 1e-4)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the host wall of the cut at station s and clips this wall's corners at that cut.
        /// The host's own section and endpoints are used. All outputs are zeroed first, so a false
        /// return leaves them at 0.
        /// </summary>
        private static bool TryClipBranchCornersAtCrossingStation(
            double x1, double y1, double x2, double y2, double half, double s, bool clipAsStart,
            List<(int hostWall, double lo, double hi)> crossCuts,
            out double lx, out double ly, out double rx, out double ry)
        {
            lx = ly = rx = ry = 0;
            if (crossCuts == null || half <= 0) return false;

            int hostWall = 0;
            for (int ci = 0; ci < crossCuts.Count; ci++)
            {
                if (Math.Abs(s - crossCuts[ci].lo) <= 1e-4 || Math.Abs(s - crossCuts[ci].hi) <= 1e-4)
                {
                    hostWall = crossCuts[ci].hostWall;
                    break;
                }
            }
            // Walls are numbered from 1, so a host of 0 means no cut bound matched s.
            if (hostWall < 1) return false;

            if (ShellArchStoreAccess.EnsureShellArch(hostWall)?.Visible != 0) return false;
            int secH = ShellArchStoreAccess.EnsureShellArch(hostWall).SectionIndex;
            if (!ArchWallStoreAccess.IsValidSection(secH)) return false;
            double hostHalf = ArchWallStoreAccess.GetHalfThickness(secH);
            if (hostHalf <= 0) return false;

            double hx1 = ShellArchStoreAccess.EnsureShellArch(hostWall).PointXReal[1];
            double hy1 = ShellArchStoreAccess.EnsureShellArch(hostWall).PointYReal[1];
            double hx2 = ShellArchStoreAccess.EnsureShellArch(hostWall).PointXReal[2];
            double hy2 = ShellArchStoreAccess.EnsureShellArch(hostWall).PointYReal[2];

            double dx = x2 - x1, dy = y2 - y1;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-9) return false;
            double ux = dx / len, uy = dy / len;
            // The cut point is the plan position at distance s from the start along the wall's
            // unit direction.
            double cutX = x1 + ux * s, cutY = y1 + uy * s;

            bool clipped;
            // For clipAsStart, the piece from the cut to the far end is clipped at its start;
            // otherwise the piece from the start to the cut is clipped at its end. The near-face
            // clip with tolerance 0.05 is tried first, and a flush fit to the host face is the
            // fallback.
            if (clipAsStart)
            {
                clipped = WallCornerMerge.TryClipEndToHostNearFace(
                    cutX, cutY, x2, y2, half, true, hx1, hy1, hx2, hy2, hostHalf, 0.05,
                    out lx, out ly, out rx, out ry, out _, out _);
                if (!clipped)
                    clipped = WallCornerMerge.TryFlushBranchEndToHostFace(
                        cutX, cutY, x2, y2, half, true, hx1, hy1, hx2, hy2, hostHalf,
                        out lx, out ly, out rx, out ry, out _);
            }
            else
            {
                clipped = WallCornerMerge.TryClipEndToHostNearFace(
                    x1, y1, cutX, cutY, half, false, hx1, hy1, hx2, hy2, hostHalf, 0.05,
                    out lx, out ly, out rx, out ry, out _, out _);
                if (!clipped)
                    clipped = WallCornerMerge.TryFlushBranchEndToHostFace(
                        x1, y1, cutX, cutY, half, false, hx1, hy1, hx2, hy2, hostHalf,
                        out lx, out ly, out rx, out ry, out _);
            }

            return clipped;
        }

        /// <summary>
        /// Clips one end of a branch wall against the host. If that succeeds, the clipped left and
        /// right corner points become a gap on whichever host face both points lie on, left face
        /// first.
        /// </summary>
        private static void TryAddHostFaceGapFromBranchEnd(
            double ox1, double oy1, double ox2, double oy2, double halfO, bool atStart,
            double hx1, double hy1, double hx2, double hy2, double hostHalf, double tol,
            double lx1, double ly1, double lx2, double ly2,
            double rx1, double ry1, double rx2, double ry2,
            List<(double lo, double hi)> leftGaps,
            List<(double lo, double hi)> rightGaps)
        {
            bool matched = WallCornerMerge.TryClipEndToHostNearFace(
                ox1, oy1, ox2, oy2, halfO, atStart,
                hx1, hy1, hx2, hy2, hostHalf, tol,
                out double cLx, out double cLy, out double cRx, out double cRy,
                out double _, out double _);
            if (!matched) return;

            if (TryAddGapIfBothOnFace(lx1, ly1, lx2, ly2, cLx, cLy, cRx, cRy, leftGaps)) return;
            TryAddGapIfBothOnFace(rx1, ry1, rx2, ry2, cLx, cLy, cRx, cRy, rightGaps);
        }

        /// <summary>
        /// Adds an interval only when both points lie within ptTol of the face segment. The two
        /// fractions are ordered, clamped to 0–1, and rejected if narrower than 1e-4. It returns
        /// true only when an interval was added, which lets callers try the right face only after
        /// the left one fails.
        /// </summary>
        private static bool TryAddGapIfBothOnFace(
            double ax, double ay, double bx, double by,
            double p0x, double p0y, double p1x, double p1y,
            List<(double lo, double hi)> gaps)
        {
            if (gaps == null) return false;

            double ptTol = Math.Max(0.01, 0.02);
            if (!TryProjectOntoSegment(ax, ay, bx, by, p0x, p0y, out double t0, out double d0))
                return false;
            if (!TryProjectOntoSegment(ax, ay, bx, by, p1x, p1y, out double t1, out double d1))
                return false;
            if (d0 > ptTol || d1 > ptTol) return false;

            double lo = t0, hi = t1;
            if (lo > hi) { double sw = lo; lo = hi; hi = sw; }
            lo = Math.Max(0, lo);
            hi = Math.Min(1, hi);
            if (hi - lo < 1e-4) return false;

            gaps.Add((lo, hi));
            return true;
        }

        /// <summary>
        /// Gives the fraction t of the point's foot on the segment and its distance from the
        /// segment. A point whose raw t falls more than 2% beyond either end is rejected. Within
        /// that margin t is clamped to 0–1, so a point 1% past the end measures its distance to the
        /// endpoint. Segments of near-zero length are rejected.
        /// </summary>
        private static bool TryProjectOntoSegment(
            double ax, double ay, double bx, double by, double px, double py,
            out double t, out double dist)
        {
            t = 0;
            dist = double.MaxValue;
            double dx = bx - ax, dy = by - ay;
            double len2 = dx * dx + dy * dy;
            if (len2 < 1e-18) return false;

            t = ((px - ax) * dx + (py - ay) * dy) / len2;
            if (t < -0.02 || t > 1.02) return false;

            t = Math.Max(0, Math.Min(1, t));
            double cx = ax + t * dx, cy = ay + t * dy;
            dist = Math.Sqrt((px - cx) * (px - cx) + (py - cy) * (py - cy));
            return true;
        }

        /// <summary>
        /// Sorts by start and then joins intervals that overlap or touch within 1e-4. k is advanced
        /// only when no merge happens, so chains collapse: (0.2,0.4), (0.1,0.25), (0.6,0.7) become
        /// (0.1,0.4) and (0.6,0.7).
        /// </summary>
        private static void MergeFaceGapIntervals(List<(double lo, double hi)> gaps)
        {
            if (gaps == null || gaps.Count < 2) return;

            gaps.Sort((a, b) => a.lo.CompareTo(b.lo));
            const double eps = 1e-4;
            for (int k = 0; k < gaps.Count - 1;)
            {
                if (gaps[k + 1].lo <= gaps[k].hi + eps)
                {
                    gaps[k] = (gaps[k].lo, Math.Max(gaps[k].hi, gaps[k + 1].hi));
                    gaps.RemoveAt(k + 1);
                }
                else
                    k++;
            }
        }

        /// <summary>
        /// Draws a face line from a to b but leaves out each gap, given as a 0–1 fraction. The gaps
        /// must be sorted by start, as MergeFaceGapIntervals leaves them. For example, gaps
        /// (0.2,0.3) and (0.5,0.6) produce the pieces 0–0.2, 0.3–0.5 and 0.6–1.
        /// </summary>
        private void DrawPlanFaceWithGaps(
            Graphics g, Pen pen,
            double ax, double ay, double bx, double by,
            List<(double lo, double hi)> gaps)
        {
            if (g == null || pen == null) return;

            if (gaps == null || gaps.Count == 0)
            {
                g.DrawLine(pen, PlanToScreen(ax, ay), PlanToScreen(bx, by));
                return;
            }

            double cur = 0;
            for (int i = 0; i < gaps.Count; i++)
            {
                double lo = Math.Max(0, Math.Min(1, gaps[i].lo));
                double hi = Math.Max(0, Math.Min(1, gaps[i].hi));
                if (hi <= lo) continue;

                // cur only moves forward, so a gap lying inside an earlier one draws nothing and
                // does not pull the pen back.
                if (lo > cur + 1e-5)
                    DrawPlanFaceSegment(g, pen, ax, ay, bx, by, cur, lo);
                if (hi > cur)
                    cur = hi;
            }

            if (cur < 0.99999)
                DrawPlanFaceSegment(g, pen, ax, ay, bx, by, cur, 1);
        }

        /// <summary>
        /// Draws the part of the segment between fractions t0 and t1, converted to screen points.
        /// Pieces shorter than 1e-5 of the segment are skipped.
        /// </summary>
        private static void DrawPlanFaceSegment(
            Graphics g, Pen pen,
            double ax, double ay, double bx, double by,
            double t0, double t1)
        {
            if (t1 - t0 < 1e-5) return;
            double x0 = ax + (bx - ax) * t0, y0 = ay + (by - ay) * t0;
            double x1 = ax + (bx - ax) * t1, y1 = ay + (by - ay) * t1;
            g.DrawLine(pen, PlanToScreen(x0, y0), PlanToScreen(x1, y1));
        }

        /// <summary>
        /// Maps face gaps into the parameter of a sub-segment lying along the face. Both segment
        /// ends are projected to face fractions s0 and s1, each gap is intersected with them, and
        /// the result is rescaled. A face gap of (0.4,0.6) seen through a segment covering the face
        /// from 0.5 to 1.0 becomes (0, 0.2).
        /// </summary>
        private static List<(double lo, double hi)> FaceGapsOverlappingSegment(
            double fax, double fay, double fbx, double fby,
            double sax, double say, double sbx, double sby,
            List<(double lo, double hi)> faceGaps)
        {
            var result = new List<(double lo, double hi)>();
            if (faceGaps == null || faceGaps.Count == 0) return result;

            if (!TryProjectOntoSegment(fax, fay, fbx, fby, sax, say, out double s0, out _))
                return result;
            if (!TryProjectOntoSegment(fax, fay, fbx, fby, sbx, sby, out double s1, out _))
                return result;
            if (s0 > s1) { double sw = s0; s0 = s1; s1 = sw; }

            double span = s1 - s0;
            if (span < 1e-9) return result;

            foreach (var (lo, hi) in faceGaps)
            {
                double olo = Math.Max(lo, s0), ohi = Math.Min(hi, s1);
                if (ohi - olo < 1e-5) continue;
                result.Add(((olo - s0) / span, (ohi - s0) / span));
            }

            MergeFaceGapIntervals(result);
            return result;
        }

        /// <summary>
        /// A wall belongs to the story when its lower base point, taken from points 1 and 2, is
        /// within max(tollerance, 0.05) of the story elevation. In addition, no point may lie below
        /// the story once both are rounded to RoundingL places. A PointNumbers below 1 is treated
        /// as 4 points.
        /// </summary>
        private bool IsArchWallOnSelectedStory(int wall, double storyZ)
        {
            double z1 = ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[1];
            double z2 = ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[2];
            double wallZ = Math.Min(z1, z2);
            if (Math.Abs(wallZ - storyZ) > Math.Max(tollerance, 0.05)) return false;

            int count = ShellArchStoreAccess.EnsureShellArch(wall).PointNumbers;
            if (count < 1) count = 4;
            for (int pt = 1; pt <= count; pt++)
            {
                if (Math.Round(ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[pt], Myglobals.RoundingL) < Math.Round(storyZ, Myglobals.RoundingL))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The colour defaults to Tan. The first surface of type 10 attached to the wall overrides
        /// it. When ColorbyGroups is 1 and the wall belongs to any group, the colour of its first
        /// group, GroupIn[1], wins over both.
        /// </summary>
        private void GetArchWallPlanColor(int wall, out int R, out int G, out int B)
        {
            R = Color.Tan.R;
            G = Color.Tan.G;
            B = Color.Tan.B;

            for (int kk = 1; kk <= SurfaceArchWall.Number; kk++)
            {
                if (SurfaceArchWall.InShellArch[kk] == wall && SurfaceArchWall.Type[kk] == 10)
                {
                    R = SurfaceArchWall.ColorR[kk];
                    G = SurfaceArchWall.ColorG[kk];
                    B = SurfaceArchWall.ColorB[kk];
                    break;
                }
            }

            if (ShellArchStoreAccess.EnsureShellArch(wall).GroupInCount > 0 && Myglobals.ColorbyGroups == 1)
            {
                int kG = ShellArchStoreAccess.EnsureShellArch(wall).GroupIn[1];
                R = GroupsElements.ColorR[kG];
                G = GroupsElements.ColorG[kG];
                B = GroupsElements.ColorB[kG];
            }
        }

        /// <summary>
        /// Fills the core polygon at wall ends where enough walls meet. Ends are keyed by
        /// coordinates rounded to three decimals, so a shared junction is filled once, in the
        /// colour of the first wall found there.
        /// </summary>
        private void FillArchWallJoinCores(Graphics g, int T, double storyZ, double tol)
        {
            var filled = new HashSet<string>();

            for (int j = 1; j <= ShellArch.Number; j++)
            {
                if (ShellArchStoreAccess.EnsureShellArch(j).Visible != 0 ||
                    !IsArchWallOnSelectedStory(j, storyZ))
                    continue;

                for (int pass = 0; pass < 2; pass++)
                {
                    bool atStart = pass == 0;
                    double jx = atStart
                        ? ShellArchStoreAccess.EnsureShellArch(j).PointXReal[1]
                        : ShellArchStoreAccess.EnsureShellArch(j).PointXReal[2];
                    double jy = atStart
                        ? ShellArchStoreAccess.EnsureShellArch(j).PointYReal[1]
                        : ShellArchStoreAccess.EnsureShellArch(j).PointYReal[2];

                    string key = Math.Round(jx, 3) + ";" + Math.Round(jy, 3);
                    if (filled.Contains(key)) continue;

                    List<WallJoinSpoke> spokes = CollectArchSpokesAt(jx, jy, storyZ, tol, j);
                    int secH = ShellArchStoreAccess.EnsureShellArch(j).SectionIndex;
                    double joinHalf = ArchWallStoreAccess.IsValidSection(secH)
                        ? ArchWallStoreAccess.GetHalfThickness(secH)
                        : 0;
                    // The spoke list is passed to KeepWallJoinSpokesMatchingHalf with this wall's
                    // half thickness, or 0 for an invalid section, and must keep at least three
                    // entries. The key is stored only after that check, so another wall meeting at
                    // the same point can retry with its own thickness.
                    KeepWallJoinSpokesMatchingHalf(spokes, joinHalf);
                    if (spokes.Count < 3) continue;

                    filled.Add(key);
                    GetArchWallPlanColor(j, out int R, out int G, out int B);

                    // The key is already recorded here, so if the polygon cannot be built this
                    // junction is not tried again from another wall.
                    if (!TryBuildJoinCoreScreenPolygon(jx, jy, spokes, out Point[] corePts)) continue;
                    using (Brush brush = new SolidBrush(Color.FromArgb(T, R, G, B)))
                        g.FillPolygon(brush, corePts);
                }
            }
        }
    }
}
