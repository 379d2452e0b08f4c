/*
 * Draws railing polylines onto the plan and elevation base images, hit-tests and window-selects
 * them by screen position, and draws hover highlights and an in-progress placement preview.
 * Railings come from RailingStoreAccess by 1-based index up to Railing.Number, and each has
 * 1-based PointX/PointY/PointZ arrays. Plan work keeps only railings whose Z range touches the
 * selected story band, and maps coordinates linearly through Myglobals.startX2d, startY2d and
 * Zoom2d. Elevation work keeps points inside the elevation slice and maps them through
 * AmsDraw.getElevationPoint, which returns its result in the shared AmsDraw.Xint/Yint fields.
 * Selection sets Selected = 1 on railings, and the draw methods show those railings with a
 * separate pen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal static class RailingViewDraw
    {
        /// <summary>
        /// Draws each visible railing whose height range meets the current story onto the plan base
        /// image, as one line per segment plus a 6-pixel X marker at each vertex. Railings with
        /// Visible other than 0, or with fewer than two points, are skipped.
        /// </summary>
        public static void DrawPlan()
        {
            if (Railing.Number < 1) return;
            // Any exception, from the store or from GDI+, ends drawing silently and nothing is
            // reported to the caller.
            try
            {
                Form f = MainForm.TryGetMainForm();
                if (f == null) return;
                // This Graphics is disposed when drawing ends, so each call releases its hold on
                // the plan base image.
                using (Graphics gr = PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr((MainForm)f).Image))
                using (Pen pen = new Pen(Color.DimGray, 1.4f))
                using (Pen selPen = PlanVisualStyle.SelectionOutlinePen(1.6f))
                {
                    // Same story band as GetPlanStoryZ. With SelectedStory 2, levelValue[2] = 3.0
                    // and levelValue[3] = 6.0, the band is 3.0 to 6.0. On the top story, or when
                    // the array has no next level, the band runs from the level to the level plus
                    // 4.0.
                    double z0 = 0.0, z1 = 4.0;
                    try
                    {
                        int st = Myglobals.SelectedStory;
                        if (DROWcls.levelValue != null && st > 0 && st < DROWcls.levelValue.Length)
                        {
                            z0 = DROWcls.levelValue[st];
                            z1 = !(st >= DROWcls.AllLevels || st + 1 >= DROWcls.levelValue.Length)
                                ? DROWcls.levelValue[st + 1]
                                : z0 + 4.0;
                        }
                    }
                    catch { }

                    for (int i = 1; i <= Railing.Number; i++)
                    {
                        StructuralRailingElement r;
                        if (!RailingStoreAccess.TryGet(i, out r) || r == null) continue;
                        if (r.Visible != 0) continue;
                        int n = r.PointNumbers;
                        if (n < 2) continue;
                        // Min and max Z over the 1-based points, used to test overlap with the
                        // story band.
                        double pz0 = r.PointZ[1], pz1 = r.PointZ[1];
                        for (int k = 2; k <= n; k++)
                        {
                            if (r.PointZ[k] < pz0) pz0 = r.PointZ[k];
                            if (r.PointZ[k] > pz1) pz1 = r.PointZ[k];
                        }
                        const double tol = 0.15;
                        // The 0.15 tolerance keeps railings lying just outside the band: with band
                        // 3.0 to 6.0, a railing at Z 6.1 is drawn and one at Z 6.2 is not.
                        if (pz1 < z0 - tol || pz0 > z1 + tol) continue;
                        Pen lp = r.Selected == 1 ? selPen : pen;
                        for (int k = 1; k < n; k++)
                        {
                            float x1 = (float)(Myglobals.startX2d + r.PointX[k] * Myglobals.Zoom2d);
                            // Screen Y grows downward, so world Y is subtracted from the origin;
                            // with startY2d 500 and Zoom2d 20, y = 2 maps to 460.
                            float y1 = (float)(Myglobals.startY2d - r.PointY[k] * Myglobals.Zoom2d);
                            float x2 = (float)(Myglobals.startX2d + r.PointX[k + 1] * Myglobals.Zoom2d);
                            float y2 = (float)(Myglobals.startY2d - r.PointY[k + 1] * Myglobals.Zoom2d);
                            gr.DrawLine(lp, x1, y1, x2, y2);
                        }
                        for (int k = 1; k <= n; k++)
                        {
                            float x = (float)(Myglobals.startX2d + r.PointX[k] * Myglobals.Zoom2d);
                            float y = (float)(Myglobals.startY2d - r.PointY[k] * Myglobals.Zoom2d);
                            gr.DrawLine(lp, x - 3, y - 3, x + 3, y + 3);
                            gr.DrawLine(lp, x - 3, y + 3, x + 3, y - 3);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Draws the railings that touch the current elevation slice onto the elevation base image.
        /// Each segment along the path is drawn, plus a vertical post line of railing height at
        /// every point, including the last.
        /// </summary>
        public static void DrawElev()
        {
            if (Railing.Number < 1) return;
            try
            {
                Form f = MainForm.TryGetMainForm();
                if (f == null) return;
                // This uses a plain Graphics.FromImage, unlike the plan view's PlanVisualStyle.
                // The Graphics is disposed when drawing ends.
                using (Graphics gr = Graphics.FromImage(ViewRenderTargets.ElevBaseOr((MainForm)f).Image))
                using (Pen pen = new Pen(Color.DimGray, 1.2f))
                using (Pen selPen = new Pen(Color.Red, 1.6f))
                {
                    for (int i = 1; i <= Railing.Number; i++)
                    {
                        StructuralRailingElement r;
                        if (!RailingStoreAccess.TryGet(i, out r) || r == null) continue;
                        if (r.Visible != 0) continue;
                        int n = r.PointNumbers;
                        if (n < 2) continue;
                        // A railing is drawn whole once any one of its points lies in the slice
                        // within 0.01; its points outside the slice are still projected and drawn.
                        bool any = false;
                        for (int k = 1; k <= n; k++)
                        {
                            if (DROWcls.PointInElevationDiagramSlice(r.PointX[k], r.PointY[k], r.PointZ[k], 0.01))
                            { any = true; break; }
                        }
                        if (!any) continue;
                        Pen lp = r.Selected == 1 ? selPen : pen;
                        // Heights of 0.1 or less fall back to 1.0, so posts always have a drawable
                        // length.
                        double h = r.Height > 0.1 ? r.Height : 1.0;
                        for (int k = 1; k < n; k++)
                        {
                            // getElevationPoint writes its result into the shared
                            // AmsDraw.Xint/Yint, so each result is copied out before the next call
                            // overwrites it.
                            AmsDraw.getElevationPoint(r.PointX[k], r.PointY[k], r.PointZ[k]);
                            float ax = AmsDraw.Xint, ay = AmsDraw.Yint;
                            AmsDraw.getElevationPoint(r.PointX[k + 1], r.PointY[k + 1], r.PointZ[k + 1]);
                            float bx = AmsDraw.Xint, by = AmsDraw.Yint;
                            gr.DrawLine(lp, ax, ay, bx, by);
                            AmsDraw.getElevationPoint(r.PointX[k], r.PointY[k], r.PointZ[k] + h);
                            float cx2 = AmsDraw.Xint, cy2 = AmsDraw.Yint;
                            gr.DrawLine(lp, ax, ay, cx2, cy2);
                        }

                        // The loop above draws only the post at each segment's start, so the post
                        // at the final point is drawn here.
                        AmsDraw.getElevationPoint(r.PointX[n], r.PointY[n], r.PointZ[n]);
                        float lx = AmsDraw.Xint, ly = AmsDraw.Yint;
                        AmsDraw.getElevationPoint(r.PointX[n], r.PointY[n], r.PointZ[n] + h);
                        gr.DrawLine(lp, lx, ly, AmsDraw.Xint, AmsDraw.Yint);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Finds the railing nearest a screen point in plan, measuring to both the vertices and the
        /// segments of story-band railings. The search starts with the squared pixel tolerance as
        /// the best distance, so nothing farther than tolPx counts. Because the test is "&lt;=", a
        /// later railing at an equal distance replaces an earlier one. Returns false and index 0
        /// when nothing is in range.
        /// </summary>
        public static bool TryHitPlan(int screenX, int screenY, float tolPx, out int index)
        {
            index = 0;
            if (Railing.Number < 1) return false;
            GetPlanStoryZ(out double z0, out double z1);
            double bestD = tolPx * tolPx;
            bool found = false;
            for (int i = 1; i <= Railing.Number; i++)
            {
                StructuralRailingElement r;
                if (!TryGetPlanPath(i, z0, z1, out r)) continue;
                int n = r.PointNumbers;
                for (int k = 1; k <= n; k++)
                {
                    float sx, sy;
                    ToPlanScreen(r.PointX[k], r.PointY[k], out sx, out sy);
                    double dx = screenX - sx, dy = screenY - sy;
                    double d2 = dx * dx + dy * dy;
                    if (d2 <= bestD)
                    {
                        bestD = d2;
                        index = i;
                        found = true;
                    }
                    // The last vertex has no following segment.
                    if (k >= n) continue;
                    float sx2, sy2;
                    ToPlanScreen(r.PointX[k + 1], r.PointY[k + 1], out sx2, out sy2);
                    d2 = DistPointToSegSq(screenX, screenY, sx, sy, sx2, sy2);
                    if (d2 <= bestD)
                    {
                        bestD = d2;
                        index = i;
                        found = true;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Highlights one railing in plan with a dashed blue line, but only if it passes the same
        /// visibility and story-band checks used by hit-testing.
        /// </summary>
        public static void DrawPlanHover(Graphics g, int index)
        {
            StructuralRailingElement r;
            if (g == null || !TryGetPlanPath(index, out r)) return;
            DrawPathHover(g, r, true);
        }

        /// <summary>
        /// Highlights one railing in elevation. This checks only that the railing exists;
        /// DrawPathHover then drops each segment that has an end outside the slice.
        /// </summary>
        public static void DrawElevHover(Graphics g, int index)
        {
            if (g == null) return;
            StructuralRailingElement r;
            if (!RailingStoreAccess.TryGet(index, out r) || r == null) return;
            DrawPathHover(g, r, false);
        }

        /// <summary>
        /// Overload that looks up the current story band before checking the railing.
        /// </summary>
        private static bool TryGetPlanPath(int i, out StructuralRailingElement r)
        {
            double z0, z1;
            GetPlanStoryZ(out z0, out z1);
            return TryGetPlanPath(i, z0, z1, out r);
        }

        /// <summary>
        /// Draws each segment with a 3-pixel dashed pen. In elevation, a segment is drawn only when
        /// both of its ends project through TryElevScreen.
        /// </summary>
        private static void DrawPathHover(Graphics g, StructuralRailingElement r, bool plan)
        {
            int n = r.PointNumbers;
            if (n < 2) return;
            using (Pen pen = new Pen(Color.DeepSkyBlue, 3f))
            {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                for (int k = 1; k < n; k++)
                {
                    PointF a, b;
                    if (plan)
                    {
                        a = PlanPt(r.PointX[k], r.PointY[k]);
                        b = PlanPt(r.PointX[k + 1], r.PointY[k + 1]);
                    }
                    else
                    {
                        float ax, ay;
                        if (!TryElevScreen(r.PointX[k], r.PointY[k], r.PointZ[k], out ax, out ay)) continue;
                        float bx2, by2;
                        if (!TryElevScreen(r.PointX[k + 1], r.PointY[k + 1], r.PointZ[k + 1], out bx2, out by2)) continue;
                        a = new PointF(ax, ay);
                        b = new PointF(bx2, by2);
                    }
                    g.DrawLine(pen, a, b);
                }
            }
        }

        /// <summary>
        /// Marks story-band railings selected by a screen rectangle. With thecase 1, a railing is
        /// taken only when every segment lies fully inside the rectangle; any other value takes it
        /// when a segment lies inside or crosses the edge. Nothing here clears Selected, so
        /// railings that miss keep their earlier state. Returns whether at least one railing was
        /// marked.
        /// </summary>
        public static bool SelectByPlanWindow(int minX, int maxX, int minY, int maxY, int thecase)
        {
            if (Railing.Number < 1) return false;
            GetPlanStoryZ(out double z0, out double z1);
            bool any = false;
            for (int i = 1; i <= Railing.Number; i++)
            {
                StructuralRailingElement r;
                if (!TryGetPlanPath(i, z0, z1, out r)) continue;
                int n = r.PointNumbers;
                bool inside = n >= 2;
                bool crosses = false;
                for (int k = 1; k < n; k++)
                {
                    float ax, ay, bx, by;
                    ToPlanScreen(r.PointX[k], r.PointY[k], out ax, out ay);
                    ToPlanScreen(r.PointX[k + 1], r.PointY[k + 1], out bx, out by);
                    // A segment that lies fully inside also counts for the crossing mode, so the
                    // crossing mode takes every railing that the inside mode takes.
                    if (PlanSelectionRect.SegmentFullyInside(ax, ay, bx, by, minX, maxX, minY, maxY))
                        crosses = true;
                    else
                        inside = false;
                    if (PlanSelectionRect.SegmentCrosses(ax, ay, bx, by, minX, maxX, minY, maxY))
                        crosses = true;
                }
                bool take = thecase == 1 ? inside : crosses;
                if (!take) continue;
                r.Selected = 1;
                any = true;
            }
            return any;
        }

        /// <summary>
        /// Elevation counterpart of TryHitPlan. It measures to each path segment and to the
        /// vertical post at each segment start, and skips segments that have an end outside the
        /// slice. Vertices are covered through the segments, because the distance to a segment
        /// includes its ends.
        /// </summary>
        public static bool TryHitElev(int screenX, int screenY, float tolPx, out int index)
        {
            index = 0;
            if (Railing.Number < 1) return false;
            double bestD = tolPx * tolPx;
            bool found = false;
            for (int i = 1; i <= Railing.Number; i++)
            {
                StructuralRailingElement r;
                if (!RailingStoreAccess.TryGet(i, out r) || r == null) continue;
                if (r.Visible != 0) continue;
                int n = r.PointNumbers;
                if (n < 2) continue;
                double h = r.Height > 0.1 ? r.Height : 1.0;
                for (int k = 1; k < n; k++)
                {
                    float ax, ay;
                    if (!TryElevScreen(r.PointX[k], r.PointY[k], r.PointZ[k], out ax, out ay)) continue;
                    float bx, by;
                    if (!TryElevScreen(r.PointX[k + 1], r.PointY[k + 1], r.PointZ[k + 1], out bx, out by)) continue;
                    double d2 = DistPointToSegSq(screenX, screenY, ax, ay, bx, by);
                    if (d2 <= bestD)
                    {
                        bestD = d2;
                        index = i;
                        found = true;
                    }
                    float cx2, cy2;
                    TryElevScreen(r.PointX[k], r.PointY[k], r.PointZ[k] + h, out cx2, out cy2);
                    // Distance to the post line running from the segment start up to height h.
                    d2 = DistPointToSegSq(screenX, screenY, ax, ay, cx2, cy2);
                    if (d2 <= bestD)
                    {
                        bestD = d2;
                        index = i;
                        found = true;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Elevation counterpart of SelectByPlanWindow; only segments with both ends in the slice
        /// are counted.
        /// </summary>
        public static bool SelectByElevWindow(int minX, int maxX, int minY, int maxY, int thecase)
        {
            if (Railing.Number < 1) return false;
            bool any = false;
            for (int i = 1; i <= Railing.Number; i++)
            {
                StructuralRailingElement r;
                if (!RailingStoreAccess.TryGet(i, out r) || r == null) continue;
                if (r.Visible != 0) continue;
                int n = r.PointNumbers;
                if (n < 2) continue;
                bool inside = true;
                bool crosses = false;
                int segCount = 0;
                for (int k = 1; k < n; k++)
                {
                    float ax, ay, bx, by;
                    if (!TryElevScreen(r.PointX[k], r.PointY[k], r.PointZ[k], out ax, out ay)) continue;
                    if (!TryElevScreen(r.PointX[k + 1], r.PointY[k + 1], r.PointZ[k + 1], out bx, out by)) continue;
                    segCount++;
                    if (PlanSelectionRect.SegmentFullyInside(ax, ay, bx, by, minX, maxX, minY, maxY))
                        crosses = true;
                    else
                        inside = false;
                    if (PlanSelectionRect.SegmentCrosses(ax, ay, bx, by, minX, maxX, minY, maxY))
                        crosses = true;
                }
                // A railing with no segment inside the slice is not selected, even in inside mode,
                // where inside would otherwise still be true.
                if (segCount == 0) continue;
                bool take = thecase == 1 ? inside : crosses;
                if (!take) continue;
                r.Selected = 1;
                any = true;
            }
            return any;
        }

        /// <summary>
        /// Draws the railing being placed in plan, only while drowclick is 1 and at least one point
        /// has been picked; the hover point serves as the next point, at elevation 0.
        /// </summary>
        public static void DrawPlanPreview(Graphics g, double hoverX, double hoverY)
        {
            if (g == null || Myglobals.drowclick != 1 || Myglobals.PointNumbersTemp < 1) return;
            DrawPolylinePreview(g, true, hoverX, hoverY, 0.0);
        }

        public static void DrawElevPreview(Graphics g, double hoverX, double hoverY, double hoverZ)
        {
            if (g == null || Myglobals.drowclick != 1 || Myglobals.PointNumbersTemp < 1) return;
            DrawPolylinePreview(g, false, hoverX, hoverY, hoverZ);
        }

        /// <summary>
        /// Draws the picked points, a red rubber-band line to the cursor, and ghost posts and rails
        /// for each segment, including the segment to the cursor. Height, post spacing and rail
        /// heights come from the type selected for drawing. If the type lookup fails, the defaults
        /// stay: height 1.0, spacing 1.0, and rails at 0.05, 0.5 and 1.0.
        /// </summary>
        private static void DrawPolylinePreview(Graphics g, bool plan, double hoverX, double hoverY, double hoverZ)
        {
            int n = Myglobals.PointNumbersTemp;
            double h = 1.0;
            double post = 1.0;
            double[] railZ = { 0.05, 0.5, 1.0 };
            try
            {
                RailingStoreAccess.EnsureDefaultTypes();
                int ty = RailingStoreAccess.ClampSelectedToDraw();
                StructuralRailingType t;
                if (RailingStoreAccess.TryGetType(ty, out t) && t != null)
                {
                    if (t.Height > 0.1) h = t.Height;
                    if (t.PostSpacing > 0.2) post = t.PostSpacing;
                    t.NormalizeRailLayout();
                    int rc = t.ResolvedHorizontalRailCount();
                    // A bottom rail Z of 0 or less falls back to 0.05.
                    double b0 = t.BottomRailZ > 0 ? t.BottomRailZ : 0.05;
                    railZ = new double[rc];
                    for (int ri = 0; ri < rc; ri++) railZ[ri] = t.RailHeightAt(ri + 1, h, b0);
                }
            }
            catch { }
            using (Pen pen = new Pen(Color.DimGray, 1.4f))
            using (Pen rubberPen = new Pen(Color.FromArgb(200, 90, 90, 95), 1.6f))
            using (Pen ghostPen = new Pen(Color.FromArgb(180, 70, 75, 80), 1.2f))
            using (Font labelFont = new Font("Tahoma", 11f, FontStyle.Regular, GraphicsUnit.Pixel))
            using (SolidBrush textBrush = new SolidBrush(Color.Blue))
            {
                pen.DashPattern = new float[] { 5f, 3f, 5f, 3f };
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                // The arrays are 1-based like the temporary point arrays, and slot n + 1 holds the
                // hover point, hence length n + 2.
                double[] ptX = new double[n + 2];
                double[] ptY = new double[n + 2];
                double[] ptZ = new double[n + 2];
                for (int k = 1; k <= n; k++)
                {
                    ptX[k] = Myglobals.PointXTemp[k];
                    ptY[k] = Myglobals.PointYTemp[k];
                    ptZ[k] = Myglobals.PointZTemp[k];
                }
                ptX[n + 1] = hoverX;
                ptY[n + 1] = hoverY;
                ptZ[n + 1] = hoverZ;
                int pc = n + 1;
                PointF prev = new PointF();
                for (int k = 1; k <= n; k++)
                {
                    PointF p = plan ? PlanPt(ptX[k], ptY[k]) : ElevPt(ptX[k], ptY[k], ptZ[k]);
                    // Each picked point is labelled with its number in parentheses, just above and
                    // to the left of it.
                    g.DrawString("(" + k + ")", labelFont, textBrush, p.X - 12f, p.Y - 16f);
                    if (k > 1) g.DrawLine(pen, prev, p);
                    prev = p;
                }
                PointF hp = plan ? PlanPt(hoverX, hoverY) : ElevPt(hoverX, hoverY, hoverZ);
                using (Pen rubberPen2 = new Pen(Color.Red, 1.4f))
                {
                    g.DrawLine(rubberPen2, prev, hp);
                }

                // pc counts the picked points plus the hover point.
                if (pc < 2) return;

                for (int seg = 1; seg < pc; seg++)
                {
                    double sx = ptX[seg], sy = ptY[seg], sz = ptZ[seg];
                    double tx = ptX[seg + 1], ty = ptY[seg + 1], tz = ptZ[seg + 1];
                    double dx = tx - sx, dy = ty - sy, dz = tz - sz;
                    double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                    if (len < 1e-6) continue;

                    // The number of intervals per segment is length over spacing, rounded, and at
                    // least 1. For example, length 5.2 with spacing 1.5 gives round(3.47) = 3
                    // intervals and 4 posts at u = 0, 1/3, 2/3 and 1. Math.Round rounds halves to
                    // even, so a ratio of 2.5 gives 2. A post at a shared segment end is drawn
                    // once for each of the two segments.
                    int posts = Math.Max(1, (int)Math.Round(len / post));
                    int postCount = posts + 1;
                    for (int pi = 0; pi < postCount; pi++)
                    {
                        double u = postCount == 1 ? 0.0 : (double)pi / (postCount - 1);
                        double px = sx + dx * u;
                        double py = sy + dy * u;
                        double pz = sz + dz * u;
                        if (plan)
                        {
                            PointF bp = PlanPt(px, py);
                            // Post squares have a half-size of 0.02 times Zoom2d in pixels, never
                            // under 2.5: at Zoom2d 50 that is 2.5, and at 200 it is 4.
                            float s = Math.Max(2.5f, (float)(0.04 * Myglobals.Zoom2d * 0.5));
                            g.DrawRectangle(ghostPen, bp.X - s, bp.Y - s, s * 2f, s * 2f);
                        }
                        else
                        {
                            PointF a = ElevPt(px, py, pz);
                            PointF b = ElevPt(px, py, pz + h);
                            g.DrawLine(ghostPen, a, b);
                        }
                    }

                    if (plan)
                    {
                        double rx = dx / len, ry = dy / len;
                        double offx = -ry, offy = rx;
                        double off = 0.02;
                        PointF a1 = PlanPt(sx + offx * off, sy + offy * off);
                        PointF a2 = PlanPt(tx + offx * off, ty + offy * off);
                        PointF b1 = PlanPt(sx - offx * off, sy - offy * off);
                        PointF b2 = PlanPt(tx - offx * off, ty - offy * off);
                        g.DrawLine(rubberPen, a1, a2);
                        g.DrawLine(rubberPen, b1, b2);
                    }
                    else
                    {
                        // In elevation, each rail height becomes a line parallel to the segment,
                        // raised by that height at both ends.
                        for (int rz = 0; rz < railZ.Length; rz++)
                        {
                            PointF a1 = ElevPt(sx, sy, sz + railZ[rz]);
                            PointF a2 = ElevPt(tx, ty, tz + railZ[rz]);
                            g.DrawLine(rubberPen, a1, a2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same linear plan mapping as ToPlanScreen, returned as a PointF.
        /// </summary>
        private static PointF PlanPt(double x, double y)
        {
            return new PointF((float)(Myglobals.startX2d + x * Myglobals.Zoom2d),
                              (float)(Myglobals.startY2d - y * Myglobals.Zoom2d));
        }

        /// <summary>
        /// Projects through AmsDraw and copies the shared Xint/Yint at once, before another
        /// projection can overwrite them.
        /// </summary>
        private static PointF ElevPt(double x, double y, double z)
        {
            AmsDraw.getElevationPoint(x, y, z);
            return new PointF(AmsDraw.Xint, AmsDraw.Yint);
        }

        /// <summary>
        /// Returns the Z band of the selected story, from its level to the next level, or to level
        /// + 4.0 on the top story or at the end of the array. Story 0, a null levelValue, an
        /// out-of-range story or any exception leaves the default band of 0.0 to 4.0.
        /// </summary>
        private static void GetPlanStoryZ(out double z0, out double z1)
        {
            z0 = 0.0;
            z1 = 4.0;
            try
            {
                int st = Myglobals.SelectedStory;
                if (DROWcls.levelValue != null && st > 0 && st < DROWcls.levelValue.Length)
                {
                    z0 = DROWcls.levelValue[st];
                    z1 = !(st >= DROWcls.AllLevels || st + 1 >= DROWcls.levelValue.Length)
                        ? DROWcls.levelValue[st + 1]
                        : z0 + 4.0;
                }
            }
            catch { }
        }

        /// <summary>
        /// Accepts a railing that exists, has Visible 0 and at least two points, and whose Z range
        /// overlaps the band widened by 0.15 on each side.
        /// </summary>
        private static bool TryGetPlanPath(int i, double z0, double z1, out StructuralRailingElement r)
        {
            r = null;
            if (!RailingStoreAccess.TryGet(i, out r) || r == null) return false;
            if (r.Visible != 0) return false;
            int n = r.PointNumbers;
            if (n < 2) return false;
            double pz0 = r.PointZ[1], pz1 = r.PointZ[1];
            for (int k = 2; k <= n; k++)
            {
                if (r.PointZ[k] < pz0) pz0 = r.PointZ[k];
                if (r.PointZ[k] > pz1) pz1 = r.PointZ[k];
            }
            const double tol = 0.15;
            if (pz1 < z0 - tol || pz0 > z1 + tol) return false;
            return true;
        }

        private static void ToPlanScreen(double x, double y, out float sx, out float sy)
        {
            sx = (float)(Myglobals.startX2d + x * Myglobals.Zoom2d);
            sy = (float)(Myglobals.startY2d - y * Myglobals.Zoom2d);
        }

        /// <summary>
        /// Returns false with (0, 0) for a point outside the elevation slice within 0.01; otherwise
        /// it returns true with the projected screen point.
        /// </summary>
        private static bool TryElevScreen(double x, double y, double z, out float sx, out float sy)
        {
            sx = 0f;
            sy = 0f;
            if (!DROWcls.PointInElevationDiagramSlice(x, y, z, 0.01)) return false;
            AmsDraw.getElevationPoint(x, y, z);
            sx = AmsDraw.Xint;
            sy = AmsDraw.Yint;
            return true;
        }

        /// <summary>
        /// Squared distance from a point to a segment. The point is projected onto the line, t is
        /// clamped to [0, 1] so the nearest point stays on the segment, and the distance is
        /// measured to that point. For segment (0,0) to (10,0) and point (15,3), t = 1.5 is clamped
        /// to 1, giving 25 + 9 = 34. A segment with squared length of 1e-12 or less is treated as
        /// its start point.
        /// </summary>
        private static double DistPointToSegSq(double px, double py, double x1, double y1, double x2, double y2)
        {
            double vx = x2 - x1, vy = y2 - y1;
            double len2 = vx * vx + vy * vy;
            double t = 0.0;
            if (len2 > 1e-12)
                t = ((px - x1) * vx + (py - y1) * vy) / len2;
            if (t < 0.0) t = 0.0; else if (t > 1.0) t = 1.0;
            double dx = x1 + t * vx - px, dy = y1 + t * vy - py;
            return dx * dx + dy * dy;
        }
    }
}
