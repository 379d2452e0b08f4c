/*
 * Keeps a screen-space rectangle, in bitmap pixels, that plan drawing code tests geometry against
 * so that off-screen shapes can be skipped. Capture sets the rectangle's size from the plan
 * picture box's image. If there is no image it uses the box's client area plus 50, and otherwise
 * the Myglobals bitmap size, then pads every side by a margin. The visibility tests compare
 * points, segments and bounding boxes against the four static edges. They return true (draw)
 * whenever culling is disabled or Myglobals.TahreekMaskat2d equals 1.0.
 */
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;

namespace MIBEZO.Classes.PlanView
{
    /// <summary>
    /// Screen rect for plan culling — identity trig in screen space (mycos/mysen = 1).
    /// Rebuilt at MainForm.Draw start when zoom/pan/viewport layout changes.
    /// </summary>
    public static class PlanViewportBounds
    {
        /// <summary>
        /// Setting this to false makes every visibility test return true, so nothing is culled.
        /// </summary>
        public static bool Enabled = true;
        /// <summary>
        /// Inclusive pixel edges, written only by Capture; until the first Capture all four stay
        /// zero.
        /// </summary>
        public static int Left;
        public static int Top;
        public static int Right;
        public static int Bottom;

        public static void Capture(int marginPx = 48)
        {
            // The Myglobals size is the fallback when no picture box is found, when its client
            // area is too small, or when the lookup throws.
            int W = Myglobals.BitampWidth2d;
            int H = Myglobals.BitampHight2d;
            try
            {
                MainForm Main = MainForm.TryGetMainForm();
                PictureBox Box = ViewRenderTargets.PlanBaseOr(Main);
                if (Box?.Image != null)
                {
                    W = Box.Image.Width;
                    H = Box.Image.Height;
                }
                else if (Box != null)
                {
                    int Cw = Box.ClientSize.Width;
                    int Ch = Box.ClientSize.Height;
                    // A client size under 50 on either axis is ignored and the Myglobals fallback
                    // stays; otherwise 50 pixels are added per axis, e.g. an 800x600 client area
                    // gives W=850, H=650.
                    if (Cw >= 50 && Ch >= 50)
                    {
                        W = Cw + 50;
                        H = Ch + 50;
                    }
                }
            }
            catch
            {
                // keep Myglobals fallback
            }

            // Whatever the source, the surface is treated as at least 50x50.
            if (W < 50) W = 50;
            if (H < 50) H = 50;

            // With the default margin 48 and a 1000x700 image this gives Left=-48, Top=-48,
            // Right=1048, Bottom=748, so shapes just past the edge still count as visible.
            Left = -marginPx;
            Top = -marginPx;
            Right = W + marginPx;
            Bottom = H + marginPx;
        }

        public static bool PointVisible(float x, float y)
        {
            // When TahreekMaskat2d is 1.0, culling is bypassed here, in SegmentVisible and in
            // AabbVisible, and through it in the point-array tests.
            if (!Enabled || Myglobals.TahreekMaskat2d == 1.0)
                return true;
            return x >= Left && x <= Right && y >= Top && y <= Bottom;
        }

        public static bool SegmentVisible(float x1, float y1, float x2, float y2)
        {
            if (!Enabled || Myglobals.TahreekMaskat2d == 1.0)
                return true;
            // The segment is judged by its bounding box rather than the exact line, so a diagonal
            // passing just outside a corner can still report visible; this can only draw extra,
            // never hide a segment that is on screen.
            float MinX = x1 < x2 ? x1 : x2;
            float MaxX = x1 > x2 ? x1 : x2;
            float MinY = y1 < y2 ? y1 : y2;
            float MaxY = y1 > y2 ? y1 : y2;
            // A box that only touches an edge counts as visible, because every comparison is
            // strict.
            return !(MaxX < Left || MinX > Right || MaxY < Top || MinY > Bottom);
        }

        public static bool AabbVisible(float minX, float minY, float maxX, float maxY)
        {
            if (!Enabled || Myglobals.TahreekMaskat2d == 1.0)
                return true;
            return !(maxX < Left || minX > Right || maxY < Top || minY > Bottom);
        }

        public static bool PointsAabbVisible(Point[] P, int pointCount)
        {
            // These overloads are 1-based: P[1] through P[pointCount] are read and P[0] is
            // ignored, so the array needs at least pointCount+1 elements; a null array or a count
            // under 1 returns true.
            if (!Enabled || P == null || pointCount < 1)
                return true;
            float MinX = P[1].X, MaxX = P[1].X, MinY = P[1].Y, MaxY = P[1].Y;
            for (int I = 2; I <= pointCount; I++)
            {
                float X = P[I].X, Y = P[I].Y;
                if (X < MinX) MinX = X;
                if (X > MaxX) MaxX = X;
                if (Y < MinY) MinY = Y;
                if (Y > MaxY) MaxY = Y;
            }

            // The navigation-flag bypass is applied inside AabbVisible.
            return AabbVisible(MinX, MinY, MaxX, MaxY);
        }

        public static bool PointsAabbVisible(PointF[] P, int pointCount)
        {
            if (!Enabled || P == null || pointCount < 1)
                return true;
            float MinX = P[1].X, MaxX = P[1].X, MinY = P[1].Y, MaxY = P[1].Y;
            for (int I = 2; I <= pointCount; I++)
            {
                float X = P[I].X, Y = P[I].Y;
                if (X < MinX) MinX = X;
                if (X > MaxX) MaxX = X;
                if (Y < MinY) MinY = Y;
                if (Y > MaxY) MaxY = Y;
            }

            return AabbVisible(MinX, MinY, MaxX, MaxY);
        }

        /// <summary>Full seq[] point arrays (grips, centerlines) — maths-free AABB cull.</summary>
        public static bool PointsVisible(Point[] pts)
        {
            // Unlike PointsAabbVisible, these overloads scan the whole array starting at index 0.
            if (!Enabled || pts == null || pts.Length < 1)
                return true;
            float minX = pts[0].X, maxX = pts[0].X, minY = pts[0].Y, maxY = pts[0].Y;
            for (int i = 1; i < pts.Length; i++)
            {
                float x = pts[i].X, y = pts[i].Y;
                if (x < minX) minX = x;
                if (x > maxX) maxX = x;
                if (y < minY) minY = y;
                if (y > maxY) maxY = y;
            }

            return AabbVisible(minX, minY, maxX, maxY);
        }

        public static bool PointsVisible(PointF[] pts)
        {
            if (!Enabled || pts == null || pts.Length < 1)
                return true;
            float minX = pts[0].X, maxX = pts[0].X, minY = pts[0].Y, maxY = pts[0].Y;
            for (int i = 1; i < pts.Length; i++)
            {
                float x = pts[i].X, y = pts[i].Y;
                if (x < minX) minX = x;
                if (x > maxX) maxX = x;
                if (y < minY) minY = y;
                if (y > maxY) maxY = y;
            }

            return AabbVisible(minX, minY, maxX, maxY);
        }
    }
}
