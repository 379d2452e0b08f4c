/*
 * Handles screen-space geometry and drawing for a rubber-band selection drag. Classify picks
 * window or crossing from the drag direction, and Normalize turns the two drag corners into
 * min/max bounds. The hit tests take those bounds to decide whether a point, segment or polygon
 * lies fully inside (window) or touches the rectangle (crossing). WorldToScreen uses the same pan
 * and zoom globals as the plan, and DrawRubberBand paints the band in its mode's colors. Every
 * bound test is inclusive.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MIBEZO.Classes.PlanView
{
    /// <summary>
    /// Rubber-band selection geometry. Dragging left-to-right uses an AutoCAD-style
    /// <b>window</b> (solid blue): only items fully inside are hit. Right-to-left
    /// uses a <b>crossing</b> (dashed green): items intersecting the rect count.
    /// </summary>
    public static class PlanSelectionRect
    {
        /// <summary>
        /// Only when both axes move less than this many pixels does a drag count as no selection.
        /// </summary>
        public const int MinDragPx = 4;

        public enum Mode { None, Window, Crossing }

        public static Mode Classify(int startX, int startY, int endX, int endY)
        {
            if (System.Math.Abs(endX - startX) < MinDragPx && System.Math.Abs(endY - startY) < MinDragPx)
                return Mode.None;
            // For example, start (10, 10) and end (12, 50) moves 40 pixels in y, so the drag is
            // not None, and endX >= startX makes it Window. A purely vertical drag is therefore
            // always Window.
            return endX >= startX ? Mode.Window : Mode.Crossing;
        }

        public static void Normalize(int x0, int y0, int x1, int y1,
            out int minX, out int maxX, out int minY, out int maxY)
        {
            // The hit tests below assume minX <= maxX and minY <= maxY, which this guarantees.
            minX = x0 < x1 ? x0 : x1;
            maxX = x0 > x1 ? x0 : x1;
            minY = y0 < y1 ? y0 : y1;
            maxY = y0 > y1 ? y0 : y1;
        }

        /// <summary>
        /// Edges count as inside, so an item touching the border still passes a window test.
        /// </summary>
        public static bool PointInside(float x, float y, int minX, int maxX, int minY, int maxY)
            => x >= minX && x <= maxX && y >= minY && y <= maxY;

        public static void WorldToScreen(double worldX, double worldY, out int screenX, out int screenY)
        {
            // Rounds to the nearest pixel. For example, startX2d 100, startY2d 400, Zoom2d 50 and
            // world point (2, 3) give (200, 250), with y subtracted because screen y grows
            // downward.
            screenX = (int)System.Math.Round(Myglobals.startX2d + worldX * Myglobals.Zoom2d);
            screenY = (int)System.Math.Round(Myglobals.startY2d - worldY * Myglobals.Zoom2d);
        }

        public static bool SegmentFullyInside(float x1, float y1, float x2, float y2,
            int minX, int maxX, int minY, int maxY)
        {
            // The rectangle is convex, so two inside endpoints mean the whole segment is inside.
            return PointInside(x1, y1, minX, maxX, minY, maxY)
                && PointInside(x2, y2, minX, maxX, minY, maxY);
        }

        /// <summary>AABB overlap only (fallback when no edge geometry exists).</summary>
        public static bool SegmentAabbOverlapsRect(float x1, float y1, float x2, float y2,
            int minX, int maxX, int minY, int maxY)
        {
            float sx0 = x1 < x2 ? x1 : x2, sx1 = x1 > x2 ? x1 : x2;
            float sy0 = y1 < y2 ? y1 : y2, sy1 = y1 > y2 ? y1 : y2;
            // Only bounding boxes are compared, so a diagonal segment passing near a corner can
            // report overlap without touching the rectangle.
            return !(sx1 < minX || sx0 > maxX || sy1 < minY || sy0 > maxY);
        }

        public static bool SegmentCrosses(float x1, float y1, float x2, float y2,
            int minX, int maxX, int minY, int maxY)
        {
            // An endpoint inside is an immediate hit; otherwise the segment must cross one of the
            // four edges.
            if (PointInside(x1, y1, minX, maxX, minY, maxY)) return true;
            if (PointInside(x2, y2, minX, maxX, minY, maxY)) return true;
            if (SegmentsIntersect(x1, y1, x2, y2, minX, minY, maxX, minY)) return true;
            if (SegmentsIntersect(x1, y1, x2, y2, minX, minY, minX, maxY)) return true;
            if (SegmentsIntersect(x1, y1, x2, y2, minX, maxY, maxX, maxY)) return true;
            if (SegmentsIntersect(x1, y1, x2, y2, maxX, maxY, maxX, minY)) return true;
            return false;
        }

        static bool SegmentsIntersect(float ax, float ay, float bx, float by,
            float cx, float cy, float dx, float dy)
        {
            // Solves A + t(B - A) = C + u(D - C) with 2D cross products. A near-zero denom means
            // the lines are parallel or collinear, and such pairs are reported as not
            // intersecting. Both t and u must lie in [0, 1], endpoints included.
            float d1x = bx - ax, d1y = by - ay;
            float d2x = dx - cx, d2y = dy - cy;
            float denom = d1x * d2y - d1y * d2x;
            if (System.Math.Abs(denom) < 1e-8f) return false;
            float t = ((cx - ax) * d2y - (cy - ay) * d2x) / denom;
            float u = ((cx - ax) * d1y - (cy - ay) * d1x) / denom;
            return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
        }

        public static bool PointInPolygon(float x, float y, float[] px, float[] py, int n)
        {
            if (px == null || py == null || n < 3) return false;
            bool inside = false;
            // Even-odd ray cast toward +x, where each edge straddling the horizontal line through
            // y toggles inside when the crossing lies right of x. The strict > makes a vertex
            // exactly on the ray count on one side only.
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                float yi = py[i], yj = py[j];
                float xi = px[i], xj = px[j];
                if ((yi > y) != (yj > y))
                {
                    float t = (y - yi) / (yj - yi == 0 ? 1e-8f : (yj - yi));
                    float xInt = xi + (xj - xi) * t;
                    if (x < xInt) inside = !inside;
                }
            }
            return inside;
        }

        public static bool PolygonFullyInside(float[] px, float[] py, int n,
            int minX, int maxX, int minY, int maxY)
        {
            // Only the first n entries are read; the rectangle is convex, so all vertices inside
            // means the polygon is inside.
            if (px == null || py == null || n < 1) return false;
            for (int i = 0; i < n; i++)
            {
                if (!PointInside(px[i], py[i], minX, maxX, minY, maxY))
                    return false;
            }
            return true;
        }

        public static bool PolygonCrosses(float[] px, float[] py, int n,
            int minX, int maxX, int minY, int maxY)
        {
            if (px == null || py == null || n < 1) return false;
            // Checks run cheapest first: any vertex inside, then any edge crossing, with the
            // modulo closing the last vertex back to the first. The remaining case, the rectangle
            // lying within the polygon, is caught by testing its centre and four corners.
            for (int i = 0; i < n; i++)
            {
                if (PointInside(px[i], py[i], minX, maxX, minY, maxY)) return true;
            }
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                if (SegmentCrosses(px[i], py[i], px[j], py[j], minX, maxX, minY, maxY))
                    return true;
            }
            float cx = (minX + maxX) * 0.5f;
            float cy = (minY + maxY) * 0.5f;
            if (PointInPolygon(cx, cy, px, py, n)) return true;
            if (PointInPolygon(minX, minY, px, py, n)) return true;
            if (PointInPolygon(maxX, minY, px, py, n)) return true;
            if (PointInPolygon(minX, maxY, px, py, n)) return true;
            if (PointInPolygon(maxX, maxY, px, py, n)) return true;
            return false;
        }

        public static void DrawRubberBand(Graphics g, int startX, int startY, int endX, int endY)
        {
            if (g == null) return;
            Mode mode = Classify(startX, startY, endX, endY);
            // Below the drag threshold a thin dashed outline is still drawn unless the pointer has
            // not moved at all. Max keeps a one-axis drag at least 1 pixel wide.
            if (mode == Mode.None)
            {
                int tx = startX < endX ? startX : endX;
                int ty = startY < endY ? startY : endY;
                int tw = System.Math.Abs(endX - startX);
                int th = System.Math.Abs(endY - startY);
                if (tw < 1 && th < 1) return;
                using (var tri = new Pen(Color.FromArgb(160, 0, 120, 215), 1f))
                {
                    tri.DashStyle = DashStyle.Dash;
                    g.DrawRectangle(tri, tx, ty,
                        System.Math.Max(tw, 1), System.Math.Max(th, 1));
                }
                return;
            }

            Point[] pts = new Point[5];
            pts[0] = new Point(startX, startY);
            pts[1] = new Point(endX, startY);
            pts[2] = new Point(endX, endY);
            pts[3] = new Point(startX, endY);
            // Repeating the first point closes the outline, because DrawLines does not join the
            // ends.
            pts[4] = pts[0];

            // Alpha 55 keeps the fill translucent over the plan, blue for window and green for
            // crossing.
            Color fill = mode == Mode.Window ? Color.FromArgb(55, 40, 120, 220) : Color.FromArgb(55, 40, 180, 90);
            Color edge = mode == Mode.Window ? Color.FromArgb(0, 120, 215) : Color.FromArgb(20, 150, 70);

            using (var b = new SolidBrush(fill))
            {
                g.FillPolygon(b, pts);
            }
            // Pen width scales with DPI; the crossing dash pattern of 5 on and 3 off is measured
            // in multiples of pen width, as GDI+ does.
            using (var p = new Pen(edge, 1.5f * PlanVisualStyle.DpiScale))
            {
                if (mode == Mode.Crossing)
                    p.DashPattern = new float[] { 5f, 3f };
                p.LineJoin = LineJoin.Miter;
                g.DrawLines(p, pts);
            }
        }
    }
}
