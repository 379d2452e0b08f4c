/*
 * Picks and selects the main plan's lines, circles and texts from model coordinates by setting
 * their Selected flag to 1 or 0. Each public method looks up the main form and returns quietly
 * when there is none. It then scans the three object arrays from index 1 up to the matching count
 * in Myglobals. Items on layers that are hidden or disabled in LayerObject are skipped, and the
 * private helpers supply the point, segment and rectangle geometry.
 */
using System;

namespace MIBEZO
{
    /// <summary>
    /// Selection of the plan's drawn graphics (lines, circles, texts of the live story) from a
    /// model-space viewport of a drawing sheet. Coordinates are model coordinates; Selected = 1
    /// marks a selected item, as in the plan view.
    /// </summary>
    public static class SheetModelGraphicEdit
    {
        public static bool HasAnyPlanSelection()
        {
            MainForm mf = MainForm.TryGetMainForm();
            if (mf == null) return false;
            // The arrays are walked from 1 up to and including the count, so index 0 is never
            // read.
            for (int i = 1; i <= Myglobals.LineObjectNumber; i++)
                if (mf.LineObject[i] != null && MIBEZO.Core.Model.GraphicDrawStyle.IsSelected(mf.LineObject[i].Selected)) return true;
            for (int i = 1; i <= Myglobals.CircleObjectNumber; i++)
                if (mf.CircleObject[i] != null && MIBEZO.Core.Model.GraphicDrawStyle.IsSelected(mf.CircleObject[i].Selected)) return true;
            for (int i = 1; i <= Myglobals.TextObjectNumber; i++)
                if (mf.TextObject[i] != null && MIBEZO.Core.Model.GraphicDrawStyle.IsSelected(mf.TextObject[i].Selected)) return true;
            return false;
        }

        public static void ClearPlanSelection()
        {
            MainForm mf = MainForm.TryGetMainForm();
            if (mf == null) return;
            for (int i = 1; i <= Myglobals.LineObjectNumber; i++)
                if (mf.LineObject[i] != null) mf.LineObject[i].Selected = 0;
            for (int i = 1; i <= Myglobals.CircleObjectNumber; i++)
                if (mf.CircleObject[i] != null) mf.CircleObject[i].Selected = 0;
            for (int i = 1; i <= Myglobals.TextObjectNumber; i++)
                if (mf.TextObject[i] != null) mf.TextObject[i].Selected = 0;
        }

        /// <summary>
        /// Selects the nearest graphic within tol of (x, y); without additive the previous
        /// selection is dropped first. True when something was picked.
        /// </summary>
        public static bool TryPickPlanAt(double x, double y, double tol, bool additive)
        {
            MainForm mf = MainForm.TryGetMainForm();
            if (mf == null) return false;
            // Without additive, the old selection is cleared even when the click then hits
            // nothing.
            if (!additive) ClearPlanSelection();
            // The search starts at tol, so only items within it qualify. Because the test is <=, a
            // later item at equal distance replaces an earlier one, so texts win ties over circles
            // and circles win over lines.
            double best = tol;
            int kind = -1, index = 0;
            for (int i = 1; i <= Myglobals.LineObjectNumber; i++)
            {
                var l = mf.LineObject[i];
                if (l == null || !Pickable(l.InLayer)) continue;
                double d = DistToSegment(x, y, l.X1Real, l.Y1Real, l.X2Real, l.Y2Real);
                if (d <= best) { best = d; kind = 0; index = i; }
            }
            for (int i = 1; i <= Myglobals.CircleObjectNumber; i++)
            {
                var c = mf.CircleObject[i];
                if (c == null || !Pickable(c.InLayer)) continue;
                // This is the distance to the circumference, not the centre: clicking the centre
                // of a circle of diameter 10 gives 5, so a click deep inside a large circle misses
                // it.
                double d = Math.Abs(Math.Sqrt((x - c.XReal) * (x - c.XReal) + (y - c.YReal) * (y - c.YReal)) - c.Diameter / 2.0);
                if (d <= best) { best = d; kind = 1; index = i; }
            }
            for (int i = 1; i <= Myglobals.TextObjectNumber; i++)
            {
                var t = mf.TextObject[i];
                if (t == null || !Pickable(t.InLayer)) continue;
                // Texts are measured to their insertion point only.
                double d = Math.Sqrt((x - t.XReal) * (x - t.XReal) + (y - t.YReal) * (y - t.YReal));
                if (d <= best) { best = d; kind = 2; index = i; }
            }
            // Only the single nearest item is selected; kind stays −1 when nothing was in reach.
            if (kind == 0) mf.LineObject[index].Selected = 1;
            else if (kind == 1) mf.CircleObject[index].Selected = 1;
            else if (kind == 2) mf.TextObject[index].Selected = 1;
            return kind >= 0;
        }

        /// <summary>
        /// Rectangle selection: a window takes items wholly inside, a crossing rectangle also items
        /// that touch it.
        /// </summary>
        public static void SelectPlanInRect(double x0, double y0, double x1, double y1, bool crossing, bool additive)
        {
            MainForm mf = MainForm.TryGetMainForm();
            if (mf == null) return;
            if (!additive) ClearPlanSelection();
            // The corners may arrive in any order, and normalising them lets a drag in any
            // direction work.
            double minX = Math.Min(x0, x1), maxX = Math.Max(x0, x1);
            double minY = Math.Min(y0, y1), maxY = Math.Max(y0, y1);
            for (int i = 1; i <= Myglobals.LineObjectNumber; i++)
            {
                var l = mf.LineObject[i];
                if (l == null || !Pickable(l.InLayer)) continue;
                bool in1 = Inside(l.X1Real, l.Y1Real, minX, minY, maxX, maxY);
                bool in2 = Inside(l.X2Real, l.Y2Real, minX, minY, maxX, maxY);
                // A window needs both ends inside. A crossing needs either end inside or the
                // segment cutting an edge, which also catches a line passing straight through with
                // both ends outside.
                bool hit = crossing
                    ? in1 || in2 || SegmentCrossesRect(l.X1Real, l.Y1Real, l.X2Real, l.Y2Real, minX, minY, maxX, maxY)
                    : in1 && in2;
                if (hit) l.Selected = 1;
            }
            for (int i = 1; i <= Myglobals.CircleObjectNumber; i++)
            {
                var c = mf.CircleObject[i];
                if (c == null || !Pickable(c.InLayer)) continue;
                double r = c.Diameter / 2.0;
                // whole needs the full circle extent inside, while touch compares the circle's
                // bounding square with the rectangle.
                bool whole = c.XReal - r >= minX && c.XReal + r <= maxX && c.YReal - r >= minY && c.YReal + r <= maxY;
                bool touch = c.XReal + r >= minX && c.XReal - r <= maxX && c.YReal + r >= minY && c.YReal - r <= maxY;
                if (crossing ? touch : whole) c.Selected = 1;
            }
            for (int i = 1; i <= Myglobals.TextObjectNumber; i++)
            {
                var t = mf.TextObject[i];
                if (t == null || !Pickable(t.InLayer)) continue;
                // Texts use their insertion point in both modes.
                if (Inside(t.XReal, t.YReal, minX, minY, maxX, maxY)) t.Selected = 1;
            }
        }

        /// <summary>Items on hidden or locked layers cannot be picked.</summary>
        private static bool Pickable(int layer)
        {
            // Layer numbers outside the visibility table count as pickable; otherwise the layer
            // must be both visible and enabled.
            if (layer < 0 || layer >= LayerObject.Visible.Length) return true;
            return LayerObject.Visible[layer] && LayerObject.Enabled[layer];
        }

        private static bool Inside(double x, double y, double minX, double minY, double maxX, double maxY)
        {
            return x >= minX && x <= maxX && y >= minY && y <= maxY;
        }

        private static double DistToSegment(double px, double py, double ax, double ay, double bx, double by)
        {
            double dx = bx - ax, dy = by - ay;
            double l2 = dx * dx + dy * dy;
            // t is the position of the projection onto the segment, clamped to [0, 1], and a
            // near-zero-length segment is treated as point a. For example, a (0,0), b (10,0) and p
            // (15,3) give t = 1.5, clamped to 1, so the nearest point is (10,0) at distance √34 ≈
            // 5.83.
            double t = l2 < 1e-18 ? 0 : ((px - ax) * dx + (py - ay) * dy) / l2;
            if (t < 0) t = 0; else if (t > 1) t = 1;
            double cx = ax + t * dx - px, cy = ay + t * dy - py;
            return Math.Sqrt(cx * cx + cy * cy);
        }

        private static bool SegmentCrossesRect(double ax, double ay, double bx, double by,
            double minX, double minY, double maxX, double maxY)
        {
            // Tests the segment against the four edges in turn; a segment wholly inside crosses
            // none of them, so callers also check its endpoints.
            return SegmentsCross(ax, ay, bx, by, minX, minY, maxX, minY)
                || SegmentsCross(ax, ay, bx, by, maxX, minY, maxX, maxY)
                || SegmentsCross(ax, ay, bx, by, maxX, maxY, minX, maxY)
                || SegmentsCross(ax, ay, bx, by, minX, maxY, minX, minY);
        }

        private static bool SegmentsCross(double ax, double ay, double bx, double by,
            double cx, double cy, double dx, double dy)
        {
            double d1 = Cross(cx, cy, dx, dy, ax, ay), d2 = Cross(cx, cy, dx, dy, bx, by);
            double d3 = Cross(ax, ay, bx, by, cx, cy), d4 = Cross(ax, ay, bx, by, dx, dy);
            // A crossing needs each segment's ends on opposite sides of the other's line. A zero
            // cross product is grouped with the negative side, so contact exactly at an end
            // depends on which side the other end lies.
            return ((d1 > 0) != (d2 > 0)) && ((d3 > 0) != (d4 > 0));
        }

        private static double Cross(double ax, double ay, double bx, double by, double px, double py)
        {
            // This is the z component of (b − a) × (p − a), positive when p lies left of a→b; for
            // example, a (0,0), b (1,0) and p (0,1) give 1.
            return (bx - ax) * (py - ay) - (by - ay) * (px - ax);
        }
    }
}
