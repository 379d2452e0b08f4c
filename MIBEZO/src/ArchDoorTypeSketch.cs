using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// Door type families (single or double leaf): copying, defaults and limits, names, and the
    /// plan symbol (leaf line plus swing arc) used by the plan view, the snaps and the type preview.
    /// </summary>
    public static class ArchDoorTypeSketch
    {
        /// <summary>Points of a swing arc.</summary>
        private const int ArcSegments = 16;

        /// <summary>1 for a single leaf, 2 for a pair; anything above one leaf counts as a pair.</summary>
        public static int NormalizedLeafCount(int leafCount)
        {
            return leafCount >= 2 ? 2 : 1;
        }

        public static string LeafTypeLabel(int leafCount)
        {
            return NormalizedLeafCount(leafCount) == 2
                ? UiLang.T("Double leaf", "درفتان", "Двустворчатая")
                : UiLang.T("Single leaf", "درفة واحدة", "Одностворчатая");
        }

        public static StructuralArchDoorType Clone(StructuralArchDoorType t)
        {
            StructuralArchDoorType c = new StructuralArchDoorType();
            CopyTo(t, c);
            return c;
        }

        public static void CopyTo(StructuralArchDoorType src, StructuralArchDoorType dst)
        {
            if (src == null || dst == null) return;
            dst.Index = src.Index;
            dst.Name = src.Name ?? "";
            dst.Width = src.Width;
            dst.Height = src.Height;
            dst.Thickness = src.Thickness;
            dst.Depth = src.Depth;
            dst.SwingDegrees = src.SwingDegrees;
            dst.LeafCount = src.LeafCount;
        }

        /// <summary>
        /// A new type: 0.9 m wide for one leaf, 1.6 m for a pair, 2.1 m high, swinging 90 degrees.
        /// </summary>
        public static StructuralArchDoorType CreateDefault(int index, int leafCount)
        {
            int n = NormalizedLeafCount(leafCount);
            StructuralArchDoorType t = new StructuralArchDoorType
            {
                Index = index,
                Name = "Door " + index,
                Width = n == 2 ? 1.6 : 0.9,
                Height = 2.1,
                Thickness = 0.05,
                Depth = 0,
                SwingDegrees = 90,
                LeafCount = n
            };
            Normalize(t);
            return t;
        }

        public static void Normalize(StructuralArchDoorType t)
        {
            if (t == null) return;
            if (t.Name == null) t.Name = "";
            t.LeafCount = NormalizedLeafCount(t.LeafCount);
            if (t.Width < 0.1) t.Width = 0.1;
            if (t.Height < 0.1) t.Height = 0.1;
            if (t.Thickness <= 0) t.Thickness = 0.05;
            if (t.Depth < 0) t.Depth = 0;
            // A leaf swings somewhere between just open and flat against the wall.
            if (t.SwingDegrees <= 0 || double.IsNaN(t.SwingDegrees)) t.SwingDegrees = 90;
            if (t.SwingDegrees > 180) t.SwingDegrees = 180;
        }

        public static string UniqueName(IList<StructuralArchDoorType> types, string baseName)
        {
            if (string.IsNullOrWhiteSpace(baseName)) baseName = "Door";
            baseName = baseName.Trim();
            if (!NameTaken(types, baseName)) return baseName;
            for (int n = 2; n < 1000; n++)
            {
                string cand = baseName + " (" + n + ")";
                if (!NameTaken(types, cand)) return cand;
            }
            return baseName + " " + Guid.NewGuid().ToString("N").Substring(0, 4);
        }

        private static bool NameTaken(IList<StructuralArchDoorType> types, string name)
        {
            if (types == null) return false;
            for (int i = 0; i < types.Count; i++)
            {
                if (types[i] == null) continue;
                if (string.Equals(types[i].Name, name, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Hinge and tip of an opened leaf spanning s0..s1 along a wall line from (x0, y0) with unit
        /// direction (ux, uy) and left-hand normal (nx, ny). Side 0 hinges at s0, side 1 at s1;
        /// swingOut 0 opens toward +n, 1 toward -n; the leaf turns swingDegrees from closed.
        /// </summary>
        public static void GetLeafEnds(double x0, double y0, double s0, double s1,
            double ux, double uy, double nx, double ny,
            int swingSide, int swingOut, double swingDegrees,
            out double hingeX, out double hingeY, out double tipX, out double tipY)
        {
            double len = Math.Abs(s1 - s0);
            double sh = swingSide == 1 ? s1 : s0;
            // Closed, the leaf runs from the hinge toward the other jamb.
            double dirSign = swingSide == 1 ? -1.0 : 1.0;
            if (s1 < s0) dirSign = -dirSign;
            double cdx = ux * dirSign, cdy = uy * dirSign;
            double m = swingOut == 1 ? -1.0 : 1.0;
            double mx = nx * m, my = ny * m;
            double a = (swingDegrees > 0 ? swingDegrees : 90.0) * Math.PI / 180.0;
            hingeX = x0 + sh * ux;
            hingeY = y0 + sh * uy;
            tipX = hingeX + len * (cdx * Math.Cos(a) + mx * Math.Sin(a));
            tipY = hingeY + len * (cdy * Math.Cos(a) + my * Math.Sin(a));
        }

        /// <summary>
        /// Plan symbol of a door in the opening s0..s1: per leaf the opened leaf line and the
        /// swing arc from the closed position to it. A pair splits at the middle, hinged on both
        /// jambs.
        /// </summary>
        public static void DrawPlanSymbol(Graphics g, Func<double, double, Point> toScreen,
            double x0, double y0, double s0, double s1,
            double ux, double uy, double nx, double ny,
            int swingSide, int swingOut, double swingDegrees, int leafCount, Pen pen)
        {
            if (g == null || toScreen == null || pen == null) return;
            if (NormalizedLeafCount(leafCount) <= 1)
            {
                DrawLeaf(g, toScreen, x0, y0, s0, s1, ux, uy, nx, ny, swingSide, swingOut, swingDegrees, pen);
                return;
            }
            double mid = 0.5 * (s0 + s1);
            DrawLeaf(g, toScreen, x0, y0, s0, mid, ux, uy, nx, ny, 0, swingOut, swingDegrees, pen);
            DrawLeaf(g, toScreen, x0, y0, mid, s1, ux, uy, nx, ny, 1, swingOut, swingDegrees, pen);
        }

        private static void DrawLeaf(Graphics g, Func<double, double, Point> toScreen,
            double x0, double y0, double s0, double s1,
            double ux, double uy, double nx, double ny,
            int swingSide, int swingOut, double swingDegrees, Pen pen)
        {
            double hx, hy, tx, ty;
            GetLeafEnds(x0, y0, s0, s1, ux, uy, nx, ny, swingSide, swingOut, swingDegrees, out hx, out hy, out tx, out ty);
            try
            {
                g.DrawLine(pen, toScreen(hx, hy), toScreen(tx, ty));
                var arc = new Point[ArcSegments + 1];
                for (int i = 0; i <= ArcSegments; i++)
                {
                    double ex, ey;
                    GetLeafEnds(x0, y0, s0, s1, ux, uy, nx, ny, swingSide, swingOut,
                        swingDegrees * i / ArcSegments, out hx, out hy, out ex, out ey);
                    // Step 0 is the closed leaf; GetLeafEnds treats 0 as 90, so it is set here.
                    if (i == 0)
                    {
                        double sOther = swingSide == 1 ? s0 : s1;
                        ex = x0 + sOther * ux;
                        ey = y0 + sOther * uy;
                    }
                    arc[i] = toScreen(ex, ey);
                }
                using (Pen thin = new Pen(pen.Color, Math.Max(1f, pen.Width * 0.6f)) { DashStyle = DashStyle.Dash })
                    g.DrawLines(thin, arc);
            }
            catch (OverflowException) { }
            catch (ArgumentException) { }
        }

        /// <summary>
        /// Preview of a type in a dialog: the wall strip in plan with the opening, the leaves and
        /// their swing arcs, and the width and height written below.
        /// </summary>
        public static void DrawPreview(Graphics g, Rectangle bounds, StructuralArchDoorType source)
        {
            if (g == null || source == null || bounds.Width < 16 || bounds.Height < 16) return;
            StructuralArchDoorType t = Clone(source);
            Normalize(t);
            g.SmoothingMode = SmoothingMode.AntiAlias;

            double wallT = Math.Max(0.2, t.Thickness * 2);
            double totalW = t.Width * 1.8;
            double totalH = t.Width + wallT;
            float margin = 24f;
            float scale = (float)Math.Min((bounds.Width - 2 * margin) / totalW, (bounds.Height - 2 * margin - 20) / totalH);
            if (scale <= 0) return;
            // Model origin (0, 0) is the opening start on the wall's inner face.
            float ox = bounds.Left + bounds.Width * 0.5f - (float)(t.Width * 0.5 * scale);
            float oy = bounds.Top + margin + (float)(t.Width * scale);
            Func<double, double, Point> toScreen = (x, y) => new Point((int)Math.Round(ox + x * scale), (int)Math.Round(oy - y * scale));

            double left = -(totalW - t.Width) * 0.5, right = t.Width + (totalW - t.Width) * 0.5;
            using (var wallBrush = new SolidBrush(Color.FromArgb(200, 200, 205)))
            using (var wallPen = new Pen(Color.FromArgb(90, 90, 95), 1f))
            {
                foreach (double[] seg in new[] { new[] { left, 0.0 }, new[] { t.Width, right } })
                {
                    Point a = toScreen(seg[0], 0), b = toScreen(seg[1], -wallT);
                    var r = Rectangle.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
                    g.FillRectangle(wallBrush, r);
                    g.DrawRectangle(wallPen, r);
                }
            }
            using (var pen = new Pen(Color.FromArgb(30, 60, 140), 2f))
                DrawPlanSymbol(g, toScreen, 0, 0, 0, t.Width, 1, 0, 0, 1, 0, 0, t.SwingDegrees, t.LeafCount, pen);

            string text = string.Format("{0:0.00} × {1:0.00} m — {2}", t.Width, t.Height, LeafTypeLabel(t.LeafCount));
            using (var font = new Font(FontFamily.GenericSansSerif, 9f))
            using (var brush = new SolidBrush(Color.FromArgb(40, 40, 40)))
            using (var sf = new StringFormat { Alignment = StringAlignment.Center })
                g.DrawString(text, font, brush, new RectangleF(bounds.Left, bounds.Bottom - margin - 4, bounds.Width, margin), sf);
        }
    }
}
