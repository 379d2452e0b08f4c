/*
 * Draws pier name labels onto the already-rendered image of the plan, elevation or 3-D view, and
 * records each label's rectangle for hit testing. Draw groups the shown shells by pier and
 * averages their joints' display coordinates to get an anchor. PlaceLabels then lays out
 * equal-size boxes without overlap. The rectangle lists are cleared on every call, even when names
 * are hidden, so no stale hit areas remain.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO.ShearWallDesigner
{
    /// <summary>
    /// Pier names on the plan, elevation and 3-D GDI views (when PierViewOptions.UniqueNamesShow
    /// is 1), with the 2-D geometry they need: point-in-polygon, distances and a label placer
    /// that keeps equal-size labels from overlapping.
    /// </summary>
    public static class PierGdi
    {
        /// <summary>
        /// Label height in pixels; it fits the 11 px font plus the 1 px top offset used when
        /// drawing.
        /// </summary>
        private const int LabelHeight = 16;

        /// <summary>Even-odd ray test; a polygon needs at least three points.</summary>
        public static bool PointInPolygon(double x, double y, List<PointF> poly)
        {
            if (poly == null || poly.Count < 3) return false;
            bool inside = false;
            // j trails i, so each pass checks the edge from poly[j] to poly[i], with last-to-first
            // as the closing edge. The straddle test excludes horizontal edges, so the division
            // never uses yj == yi. For the square (0,0),(1,0),(1,1),(0,1) and the point (0.5,0.5),
            // only the edge at x = 1 lies right of the point, giving one crossing, so the point is
            // inside.
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                double xi = poly[i].X, yi = poly[i].Y, xj = poly[j].X, yj = poly[j].Y;
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>Distance from (x, y) to the segment (x1, y1)-(x2, y2).</summary>
        public static double DistToSegment(double x, double y, double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1, dy = y2 - y1;
            double len2 = dx * dx + dy * dy;
            // t is the projection onto the segment, clamped to [0,1]. A zero-length segment uses t
            // = 0, which gives the distance to its single point. For the segment (0,0)-(10,0) and
            // the point (15,3), t = 1.5 clamps to 1, and the distance is √(25+9) ≈ 5.83.
            double t = len2 > 0 ? ((x - x1) * dx + (y - y1) * dy) / len2 : 0.0;
            t = Math.Max(0.0, Math.Min(1.0, t));
            double px = x1 + t * dx - x, py = y1 + t * dy - y;
            return Math.Sqrt(px * px + py * py);
        }

        /// <summary>
        /// 0 inside a polygon, else the distance to the nearest edge; two points are a segment.
        /// </summary>
        public static double DistToShape(double x, double y, List<PointF> shape)
        {
            // An empty shape returns MaxValue, so it never wins a nearest-shape comparison.
            if (shape == null || shape.Count == 0) return double.MaxValue;
            if (shape.Count == 1) return Math.Sqrt((shape[0].X - x) * (shape[0].X - x) + (shape[0].Y - y) * (shape[0].Y - y));
            if (PointInPolygon(x, y, shape)) return 0d;
            double best = double.MaxValue;
            // Two points fail the polygon test because it needs three. A single edge is then
            // measured, so the segment is not counted twice through the wrap-around.
            int edges = shape.Count == 2 ? 1 : shape.Count;
            for (int i = 0; i < edges; i++)
            {
                PointF a = shape[i], b = shape[(i + 1) % shape.Count];
                best = Math.Min(best, DistToSegment(x, y, a.X, a.Y, b.X, b.Y));
            }
            return best;
        }

        /// <summary>
        /// One w × h rectangle per anchor, centred on it when free; a label that would overlap an
        /// earlier one is moved to the nearest free place below, above, right or left of its
        /// anchor, in growing steps.
        /// </summary>
        public static List<Rectangle> PlaceLabels(List<PointF> anchors, int w, int h)
        {
            List<Rectangle> placed = new List<Rectangle>();
            if (anchors == null) return placed;
            foreach (PointF a in anchors)
            {
                // w / 2.0 keeps the half-width fractional, so odd widths centre by rounding rather
                // than by truncation.
                Rectangle r = new Rectangle((int)Math.Round(a.X - w / 2.0), (int)Math.Round(a.Y - h / 2.0), w, h);
                // Each step tries below, above, right and left at step × h or step × w, and takes
                // the first free one, which ends the loop. If all 64 steps fail, the overlapping
                // centred box is kept. Two anchors at the same point with h = 16 put the second
                // label 16 px lower.
                for (int step = 1; Overlaps(r, placed) && step <= 64; step++)
                {
                    Rectangle c0 = r;
                    Rectangle[] tries =
                    {
                        new Rectangle(c0.X, c0.Y + step * h, w, h),
                        new Rectangle(c0.X, c0.Y - step * h, w, h),
                        new Rectangle(c0.X + step * w, c0.Y, w, h),
                        new Rectangle(c0.X - step * w, c0.Y, w, h)
                    };
                    foreach (Rectangle t in tries)
                        if (!Overlaps(t, placed)) { r = t; break; }
                }
                placed.Add(r);
            }
            return placed;
        }

        private static bool Overlaps(Rectangle r, List<Rectangle> placed)
        {
            foreach (Rectangle p in placed) if (p.IntersectsWith(r)) return true;
            return false;
        }

        public static void DrawPlan() { Draw(PierViewOptions.ViewPlan); }
        public static void DrawElev() { Draw(PierViewOptions.ViewElev); }
        public static void Draw3d() { Draw(PierViewOptions.View3d); }

        /// <summary>
        /// Writes each pier's name at the mean screen position of its shown shells' joints in the
        /// given view and records the label rectangles for hit testing.
        /// </summary>
        private static void Draw(int view)
        {
            // Each view has its own list. The plan view also fills PierViewOptions.LabelRects.
            List<KeyValuePair<string, Rectangle>> rects = PierViewOptions.GdiLabelRects[view];
            rects.Clear();
            if (view == PierViewOptions.ViewPlan) PierViewOptions.LabelRects.Clear();
            // Clearing happens before this check, so hiding names also removes their hit areas.
            if (PierViewOptions.UniqueNamesShow != 1) return;
            MainForm mf = MainForm.TryGetMainForm();
            PictureBox box = view == PierViewOptions.ViewPlan ? ViewRenderTargets.PlanBaseOr(mf)
                : view == PierViewOptions.ViewElev ? ViewRenderTargets.ElevBaseOr(mf)
                : ViewRenderTargets.View3DBaseOr(mf);
            // There is nothing to draw on without a rendered image.
            if (box == null || box.Image == null) return;

            // Holds, per pier, the x sum, the y sum and the joint count. Keys are
            // case-insensitive, so P1 and p1 merge. order keeps first-seen order, which also
            // decides which labels PlaceLabels keeps centred.
            Dictionary<string, double[]> sums = new Dictionary<string, double[]>(StringComparer.OrdinalIgnoreCase);
            List<string> order = new List<string>();
            int shells = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= shells; i++)
            {
                // Only shells with a visibility value of 0 count; any other value skips the shell.
                if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;
                string label = PierViewOptions.PierOfShell(i);
                if (string.IsNullOrEmpty(label)) continue;
                double[] s;
                if (!sums.TryGetValue(label, out s)) { s = new double[3]; sums[label] = s; order.Add(label); }
                int n = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                for (int p = 1; p <= n; p++)
                {
                    int j = StructuralModelAnalysisBridge.GetShellJointNo(i, p);
                    // Joint numbers below 1 are skipped and are not counted in s[2].
                    if (j < 1) continue;
                    if (view == PierViewOptions.ViewPlan) { s[0] += StructuralModelAnalysisBridge.GetDisplay2dX(j); s[1] += StructuralModelAnalysisBridge.GetDisplay2dY(j); }
                    else if (view == PierViewOptions.ViewElev) { s[0] += StructuralModelAnalysisBridge.GetDisplayElevX(j); s[1] += StructuralModelAnalysisBridge.GetDisplayElevY(j); }
                    else { s[0] += StructuralModelAnalysisBridge.GetDisplay3dX(j); s[1] += StructuralModelAnalysisBridge.GetDisplay3dY(j); }
                    s[2] += 1;
                }
            }
            if (order.Count == 0) return;

            // Labels are drawn into the bitmap itself, so they stay there until the view image is
            // rendered again.
            using (Graphics g = Graphics.FromImage(box.Image))
            using (Font font = new Font("Tahoma", 11f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush back = new SolidBrush(Color.FromArgb(210, 255, 255, 225)))
            {
                // All labels share one width, the widest measured name plus 6 px with a minimum of
                // 24, because PlaceLabels needs equal sizes. Names measuring 30.2 px and 41.7 px
                // give w = 48.
                int w = 24;
                List<PointF> anchors = new List<PointF>();
                List<string> names = new List<string>();
                foreach (string label in order)
                {
                    double[] s = sums[label];
                    // A pier whose shells had no valid joints is skipped, which also avoids
                    // dividing by zero.
                    if (s[2] < 1) continue;
                    anchors.Add(new PointF((float)(s[0] / s[2]), (float)(s[1] / s[2])));
                    names.Add(label);
                    w = Math.Max(w, (int)Math.Ceiling(g.MeasureString(label, font).Width) + 6);
                }
                List<Rectangle> placed = PlaceLabels(anchors, w, LabelHeight);
                for (int i = 0; i < placed.Count; i++)
                {
                    Rectangle r = placed[i];
                    g.FillRectangle(back, r);
                    g.DrawRectangle(Pens.SaddleBrown, r);
                    g.DrawString(names[i], font, Brushes.SaddleBrown, r.X + 3, r.Y + 1);
                    // Entries are added in drawing order, so each rectangle stays paired with the
                    // name drawn in it.
                    rects.Add(new KeyValuePair<string, Rectangle>(names[i], r));
                    if (view == PierViewOptions.ViewPlan) PierViewOptions.LabelRects.Add(new KeyValuePair<string, Rectangle>(names[i], r));
                }
            }
        }
    }
}
