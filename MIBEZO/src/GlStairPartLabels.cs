using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Part labels (flights, landings) of the stair whose properties form is open, drawn over the
    /// OpenGL 3D view at the middle of each part of the stair path. StairElementPropertiesForm sets
    /// ActiveStairIndex while it is open and puts it back to 0 when it closes; the numbers match
    /// the form's part list.
    /// </summary>
    public static class GlStairPartLabels
    {
        /// <summary>Stair whose parts are labelled; 0 = none.</summary>
        public static int ActiveStairIndex;

        private static int _texId;
        private static int _texW;
        private static int _texH;

        public static void DrawOverlay(int w, int h)
        {
            if (ActiveStairIndex <= 0 || w < 2 || h < 2) return;
            StairElements stair;
            if (!StairStoreAccess.TryGetStair(ActiveStairIndex, out stair) || stair == null || stair.Visible != 0) return;
            int n = stair.PointNumbers;
            if (n < 2) return;

            using (Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                bool any = false;
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    float fs = Myglobals.TheFontSize > 0 ? Myglobals.TheFontSize : 11f;
                    using (Font font = new Font("Tahoma", fs, FontStyle.Bold, GraphicsUnit.Pixel))
                    using (SolidBrush back = new SolidBrush(Color.FromArgb(225, 255, 248, 220)))
                    using (SolidBrush ink = new SolidBrush(Color.FromArgb(255, 60, 40, 10)))
                    using (Pen border = new Pen(Color.FromArgb(220, 200, 140, 30), 1.2f))
                    {
                        for (int part = 1; part < n; part++)
                        {
                            double x = 0.5 * (stair.PointXR[part] + stair.PointXR[part + 1]);
                            double y = 0.5 * (stair.PointYR[part] + stair.PointYR[part + 1]);
                            double z = 0.5 * (stair.PointZR[part] + stair.PointZR[part + 1]);
                            float px, py;
                            if (!GlPick.TryProjectDraderexToClient(x, y, z, out px, out py)) continue;
                            if (px < -40 || py < -40 || px > w + 40 || py > h + 40) continue;
                            // Same rule as the properties form: a part rising more than 5 cm is a
                            // flight.
                            bool flight = Math.Abs(stair.PointZR[part] - stair.PointZR[part + 1]) > 0.05;
                            string text = part + "  " + (flight
                                ? UiLang.T("Flight", "شاحط", "Марш")
                                : UiLang.T("Landing", "بسطة", "Площадка"));
                            SizeF size = g.MeasureString(text, font);
                            var box = new RectangleF(px - size.Width / 2 - 3, py - size.Height / 2 - 2, size.Width + 6, size.Height + 4);
                            g.FillRectangle(back, box);
                            g.DrawRectangle(border, box.X, box.Y, box.Width, box.Height);
                            g.DrawString(text, font, ink, box.X + 3, box.Y + 2);
                            any = true;
                        }
                    }
                }
                if (any) GlViewLabelsOverlay.BlitBitmap(bmp, w, h, ref _texId, ref _texW, ref _texH);
            }
        }
    }
}
