/*
 * Draws a bar's shape from a schedule row's 1-based point lists, either into a caller's rectangle
 * or into a new bitmap. Unusable rows are screened out first, then open bars are drawn with
 * separately scaled X and Z axes, and stirrups are drawn as closed loops with one uniform scale
 * and a hook mark. Both painters find the point bounds and map the points around their midpoint
 * into a padded area. They then average the mapped points into a centroid and use it to put each
 * segment's length label on the outward side of that segment.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace MIBEZO
{
    public static class ProjectBarScheduleShapeCell
    {
        public static void Paint(Graphics g, Rectangle bounds, ProjectBarScheduleRow row)
        {
            // Bounds under 8 px on either side leave no room for padding, so nothing is drawn.
            if (g == null || bounds.Width < 8 || bounds.Height < 8) return;
            // Points are read from index 1 through PointCount, so the arrays need at least
            // PointCount + 1 entries, and at least two points are needed to form one segment.
            if (row == null || row.Kind != ProjectBarScheduleRowKind.Bar || row.PointCount < 2 || row.PointX == null || row.PointZ == null) return;
            // Clip, smoothing and text settings change the caller's Graphics, so the state is
            // saved here and restored in finally even if drawing throws.
            GraphicsState state = g.Save();
            try
            {
                g.SetClip(bounds);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                if (row.IsStirrup) DrawStirrup(g, bounds, row);
                else Draw(g, bounds, row);
            }
            finally
            {
                g.Restore(state);
            }
        }

        public static Bitmap Render(ProjectBarScheduleRow row, int width, int height)
        {
            // Sizes are raised to at least 80 by 48 so the painters' padding still leaves room; a
            // request for 40 by 20 yields an 80 by 48 image.
            int w = System.Math.Max(80, width);
            int h = System.Math.Max(48, height);
            Bitmap bitmap = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                // A row that fails Paint's checks leaves a plain white bitmap; disposing the
                // returned bitmap is left to the caller.
                Paint(g, new Rectangle(0, 0, w, h), row);
            }
            return bitmap;
        }

        struct BarMapping
        {
            public float cx;
            public float midX;
            public float scaleX;
            public float cy;
            public float midZ;
            public float scaleY;
        }

        private static void Draw(Graphics g, Rectangle bounds, ProjectBarScheduleRow row)
        {
            BarMapping map = default(BarMapping);
            double minX = row.PointX[1], maxX = row.PointX[1];
            double minZ = row.PointZ[1], maxZ = row.PointZ[1];
            for (int i = 2; i <= row.PointCount; i++)
            {
                if (row.PointX[i] < minX) minX = row.PointX[i];
                if (row.PointX[i] > maxX) maxX = row.PointX[i];
                if (row.PointZ[i] < minZ) minZ = row.PointZ[i];
                if (row.PointZ[i] > maxZ) maxZ = row.PointZ[i];
            }

            // Spans are floored at 0.02 so a straight bar does not divide by zero: a bar with a Z
            // span of 0 gets scaleY = availH / 0.02, and all its points land on cy.
            double geomW = System.Math.Max(maxX - minX, 0.02);
            double geomZ = System.Math.Max(maxZ - minZ, 0.02);
            float padX = 18.0f, padRight = 18.0f, padY = 14.0f, padBottom = 14.0f;
            // Usable size never drops below 12 px, so the scales stay positive even in tiny cells.
            float availW = System.Math.Max(12.0f, bounds.Width - padX - padRight);
            float availH = System.Math.Max(12.0f, bounds.Height - padY - padBottom);
            map.scaleX = availW / (float)geomW;
            map.scaleY = availH / (float)geomZ;

            // A Z span under 4% of the X span counts as flat; its vertical scale is kept no lower
            // than availH / geomZ.
            if (geomZ < geomW * 0.04)
            {
                map.scaleY = System.Math.Max(map.scaleY, availH / System.Math.Max((float)(geomW * 0.18), 0.08f));
            }
            else
            {
                // extraV is clamped to the range 1 to 4, and the next lines cap scaleY at availH /
                // geomZ so the Z extent stays within the padded height. For example, geomW 3 and
                // geomZ 0.5 give extraV = max(1, 0.36 / 0.5) = 1.
                float extraV = (float)System.Math.Min(4.0, System.Math.Max(1.0, (geomW * 0.12) / geomZ));
                map.scaleY = System.Math.Min(map.scaleY * extraV, availH / System.Math.Max((float)geomZ, 0.02f));
                float maxVByAspect = availH / (float)geomZ;
                if (map.scaleY > maxVByAspect) map.scaleY = maxVByAspect;
            }

            if (map.scaleX * (float)geomW > availW) map.scaleX = availW / (float)geomW;

            // Mapping the span midpoints onto the area centre centres the shape wherever its
            // coordinates lie.
            map.midX = (float)((minX + maxX) * 0.5);
            map.midZ = (float)((minZ + maxZ) * 0.5);
            map.cx = bounds.X + padX + availW * 0.5f;
            map.cy = bounds.Y + padY + availH * 0.5f;

            // Slot 0 stays unused so canvas indices match the point indices.
            PointF[] canvas = new PointF[row.PointCount + 1];
            float sumX = 0, sumY = 0;
            for (int i = 1; i <= row.PointCount; i++)
            {
                canvas[i] = ToCanvas(row.PointX[i], row.PointZ[i], ref map);
                sumX += canvas[i].X;
                sumY += canvas[i].Y;
            }

            // The centroid is the mean of the mapped vertices, not of the enclosed area.
            float centX = sumX / row.PointCount;
            float centY = sumY / row.PointCount;

            using (Pen pen = new Pen(Color.Black, 1.6f))
            using (Font labelFont = new Font("Tahoma", 6.5f, FontStyle.Regular))
            using (SolidBrush dimBrush = new SolidBrush(Color.Black))
            {
                for (int i = 1; i < row.PointCount; i++)
                    g.DrawLine(pen, canvas[i], canvas[i + 1]);

                // SegLength[i] labels the segment from point i to point i + 1, and missing or
                // near-zero entries are skipped. The "0.##" format prints 1.256 as 1.26 and 2 as
                // 2.
                for (int i = 1; i < row.PointCount; i++)
                {
                    double seg = 0d;
                    if (row.SegLength != null && i < row.SegLength.Length) seg = row.SegLength[i];
                    if (seg < 0.000001) continue;
                    PointF a = canvas[i], b = canvas[i + 1];
                    DrawSegmentLabel(g, labelFont, dimBrush, a, b, centX, centY, seg.ToString("0.##"), true);
                }
            }
        }

        struct StirrupMapping
        {
            public float cx;
            public float midX;
            public float scale;
            public float cy;
            public float midZ;
        }

        private static void DrawStirrup(Graphics g, Rectangle bounds, ProjectBarScheduleRow row)
        {
            StirrupMapping m = default(StirrupMapping);
            double minX = row.PointX[1], maxX = row.PointX[1];
            double minZ = row.PointZ[1], maxZ = row.PointZ[1];
            for (int i = 2; i <= row.PointCount; i++)
            {
                if (row.PointX[i] < minX) minX = row.PointX[i];
                if (row.PointX[i] > maxX) maxX = row.PointX[i];
                if (row.PointZ[i] < minZ) minZ = row.PointZ[i];
                if (row.PointZ[i] > maxZ) maxZ = row.PointZ[i];
            }

            double geomW = System.Math.Max(maxX - minX, 0.02);
            double geomZ = System.Math.Max(maxZ - minZ, 0.02);
            float padX = 16.0f, padRight = 16.0f, padY = 12.0f, padBottom = 12.0f;
            float availW = System.Math.Max(12.0f, bounds.Width - padX - padRight);
            float availH = System.Math.Max(12.0f, bounds.Height - padY - padBottom);
            // Taking the smaller fit keeps the whole loop inside the area: with availW 200, availH
            // 60, geomW 0.4 and geomZ 0.3, the scale is min(500, 200) = 200.
            m.scale = System.Math.Min(availW / (float)geomW, availH / (float)geomZ);

            m.midX = (float)((minX + maxX) * 0.5);
            m.midZ = (float)((minZ + maxZ) * 0.5);
            m.cx = bounds.X + padX + availW * 0.5f;
            m.cy = bounds.Y + padY + availH * 0.5f;

            PointF[] canvas = new PointF[row.PointCount + 1];
            float sumX = 0, sumY = 0;
            for (int i = 1; i <= row.PointCount; i++)
            {
                canvas[i] = ToCanvas(row.PointX[i], row.PointZ[i], ref m);
                sumX += canvas[i].X;
                sumY += canvas[i].Y;
            }

            float centX = sumX / row.PointCount;
            float centY = sumY / row.PointCount;

            using (Pen pen = new Pen(Color.ForestGreen, 1.6f))
            using (Font labelFont = new Font("Tahoma", 6.5f, FontStyle.Regular))
            using (SolidBrush dimBrush = new SolidBrush(Color.Black))
            {
                for (int i = 1; i <= row.PointCount; i++)
                {
                    // The last point joins back to point 1 to close the loop, so
                    // SegLength[PointCount] labels the closing edge when the array is long enough.
                    int j = i < row.PointCount ? i + 1 : 1;
                    g.DrawLine(pen, canvas[i], canvas[j]);

                    double seg = 0d;
                    if (row.SegLength != null && i < row.SegLength.Length) seg = row.SegLength[i];
                    if (seg < 0.000001) continue;
                    DrawSegmentLabel(g, labelFont, dimBrush, canvas[i], canvas[j], centX, centY, seg.ToString("0.##"), false);
                }

                if (row.PointCount >= 4)
                {
                    // Hook strokes are at most 10 px long and at most 12% of the smaller side;
                    // availW 100 and availH 60 give 7.2 px.
                    float hookLen = System.Math.Min(10.0f, System.Math.Min(availW, availH) * 0.12f);
                    int hookIdx = 1;
                    // The scan moves to a later point whose Z is not above the current pick
                    // (within 1e-6) and whose X is not smaller. The result therefore depends on
                    // point order and leans toward the low-Z, high-X corner, which is the top
                    // right of the canvas.
                    for (int i = 2; i <= row.PointCount; i++)
                        if (row.PointZ[i] <= row.PointZ[hookIdx] + 0.000001 && row.PointX[i] >= row.PointX[hookIdx])
                            hookIdx = i;
                    PointF hook = canvas[hookIdx];
                    // Both strokes run down and to the left from the hook point: the first at 45
                    // degrees, the second flatter, dropping 0.35 of the stroke length.
                    g.DrawLine(pen, hook, new PointF(hook.X - hookLen * 0.7071f, hook.Y + hookLen * 0.7071f));
                    g.DrawLine(pen, hook, new PointF(hook.X - hookLen * 0.7071f, hook.Y + hookLen * 0.35f));
                }
            }
        }

        private static void DrawSegmentLabel(Graphics g, Font font, Brush brush, PointF a, PointF b, float centX, float centY, string label, bool preferUpperWhenHorizontal = true)
        {
            float dx = b.X - a.X;
            float dy = b.Y - a.Y;
            float len = (float)System.Math.Sqrt(dx * dx + dy * dy);
            // Segments under 2 px get no label, which also avoids dividing by a zero length.
            if (len < 2f) return;

            float tx = dx / len;
            float ty = dy / len;
            // (nx, ny) is the unit normal; it is flipped when it points toward the centroid so the
            // label lands outside the shape.
            float nx = -ty;
            float ny = tx;
            float mx = (a.X + b.X) * 0.5f;
            float my = (a.Y + b.Y) * 0.5f;
            float toCentX = centX - mx;
            float toCentY = centY - my;
            if (nx * toCentX + ny * toCentY > 0f)
            {
                nx = -nx;
                ny = -ny;
            }

            // An |ty| under 0.45 means within about 27 degrees of horizontal. For such segments, a
            // downward normal is flipped upward when requested, even if the label then faces the
            // centroid.
            bool nearHoriz = System.Math.Abs(ty) < 0.45f;
            if (preferUpperWhenHorizontal && nearHoriz && ny > 0.15f)
            {
                nx = -nx;
                ny = -ny;
            }

            SizeF size = g.MeasureString(label, font);
            // The label centre sits at least 8 px from the segment, and further for taller fonts.
            float offset = System.Math.Max(8f, size.Height * 0.65f);
            float lx = mx + nx * offset;
            float ly = my + ny * offset;
            double angle = System.Math.Atan2(dy, dx) * 180.0 / System.Math.PI;
            // Folding the angle into the range -90 to 90 keeps text upright; a segment at 180
            // degrees is labelled at 0.
            if (angle > 90.0) angle -= 180.0;
            if (angle < -90.0) angle += 180.0;

            GraphicsState state = g.Save();
            try
            {
                g.TranslateTransform(lx, ly);
                g.RotateTransform((float)angle);
                float ox = -size.Width * 0.5f;
                float oy = -size.Height * 0.5f;
                // The white box at alpha 235 behind the text keeps the label readable where it
                // overlaps drawn lines.
                using (SolidBrush bg = new SolidBrush(Color.FromArgb(235, 255, 255, 255)))
                    g.FillRectangle(bg, ox - 1f, oy - 1f, size.Width + 2f, size.Height + 1f);
                g.DrawString(label, font, brush, ox, oy);
            }
            finally { g.Restore(state); }
        }

        private static PointF ToCanvas(double x, double z, ref BarMapping m)
        {
            // A larger Z gives a larger canvas Y, which in GDI+ is lower on screen.
            float sx = m.cx + (float)(x - m.midX) * m.scaleX;
            float sy = m.cy + (float)(z - m.midZ) * m.scaleY;
            return new PointF(sx, sy);
        }

        private static PointF ToCanvas(double x, double z, ref StirrupMapping m)
        {
            float sx = m.cx + (float)(x - m.midX) * m.scale;
            float sy = m.cy + (float)(z - m.midZ) * m.scale;
            return new PointF(sx, sy);
        }
    }
}
