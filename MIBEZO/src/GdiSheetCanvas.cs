/*
 * Draws sheet content with GDI+ onto a caller-supplied Graphics, for screen preview and PNG
 * capture. Every call converts millimetre paper coordinates to pixels through X and Y, which scale
 * by pixelsPerMm and flip the vertical so y grows upward on paper but downward on the bitmap. Pen
 * widths come from StrokePx, which reads the public HairlineMode and PaperStroke flags at each
 * call, so those flags may be changed between calls. Colour indices are mapped through Aci, and
 * rotated text saves and restores the Graphics state so no transform leaks into later calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MIBEZO
{
    /// <summary>GDI+ sheet sink (preview on screen, and scaleable PNG captures).</summary>
    public sealed class GdiSheetCanvas : ISheetCanvas
    {
        private readonly Graphics _g;
        /// <summary>
        /// Y(paperHeight) lands on _oy, so _oy is the pixel row of the paper's top edge and y = 0
        /// sits paperHeight × pixelsPerMm below it; at 4 px/mm on a 297 mm sheet, Y(0) = _oy +
        /// 1188.
        /// </summary>
        private readonly float _ox, _oy;   // paper origin (bottom-left) in pixels
        private readonly float _px;        // pixels per millimetre
        private readonly float _ph;        // paper height mm
        // Preview hairline mode: every stroke is drawn 1 px wide, or with a thin paper-scaled
        // width when PaperStroke is also set.
        public bool HairlineMode;
        /// <summary>
        /// Also switches StrokePx from the screen clamp to a 0.15 px floor, and makes Image always
        /// resample with bicubic filtering instead of copying 1:1.
        /// </summary>
        public bool PaperStroke;

        public GdiSheetCanvas(Graphics g, float originX, float originY, float pixelsPerMm, float paperHeightMm)
        {
            _g = g; _ox = originX; _oy = originY; _px = pixelsPerMm; _ph = paperHeightMm;
        }

        public float PixelsPerMm { get { return _px; } }

        /// <summary>
        /// X grows rightward from _ox; Y measures down from the paper top as (_ph − mm), so larger
        /// y values land higher on the bitmap.
        /// </summary>
        private float X(double mm) { return _ox + (float)mm * _px; }
        private float Y(double mm) { return _oy + (float)(_ph - mm) * _px; } // flip vertical

        // Stroke widths scale with the render scale. On screen they are clamped to 0.6 - 2 px;
        // in paper mode only a 0.15 px floor applies.
        private float StrokePx(float mmFactor)
        {
            // Hairline mode ignores mmFactor: paper mode gives 5 % of a millimetre in pixels (at 2
            // px/mm that is 0.1, raised to 0.15), screen mode gives exactly 1 px.
            if (HairlineMode)
            {
                if (PaperStroke)
                {
                    float hp = _px * 0.05f;
                    if (hp < 0.15f) hp = 0.15f;
                    return hp;
                }
                return 1f;
            }
            // At 4 px/mm with factor 0.18 this is 0.72 px, inside the screen range and kept; at 20
            // px/mm the 3.6 px result is cut to 2 px on screen but kept whole in paper mode.
            float w = _px * mmFactor;
            if (PaperStroke)
            {
                if (w < 0.15f) w = 0.15f;
                return w;
            }
            if (w < 0.6f) w = 0.6f;
            if (w > 2f) w = 2f;
            return w;
        }

        /// <summary>Engineering-drawing strokes: flat caps give exact mitre terminations (AutoCAD-style).</summary>
        private static void StyleStroke(Pen p)
        {
            p.StartCap = LineCap.Flat;
            p.EndCap = LineCap.Flat;
            p.LineJoin = LineJoin.Miter;
        }

        public void Line(double x1, double y1, double x2, double y2, int aci, string layer)
        { Line(x1, y1, x2, y2, aci, layer, false); }

        public void Line(double x1, double y1, double x2, double y2, int aci, string layer, bool dashed)
        {
            // Dashed lines get the heavier 0.28 mm factor, solid ones 0.18 mm.
            using (Pen p = new Pen(Aci(aci), StrokePx(dashed ? 0.28f : 0.18f)))
            {
                StyleStroke(p);
                // DashPattern lengths are multiples of the pen width, so the 4 on, 3 off dashes
                // lengthen as strokes thicken.
                if (dashed) p.DashPattern = new[] { 4f, 3f };
                _g.DrawLine(p, X(x1), Y(y1), X(x2), Y(y2));
            }
        }

        public void Rect(double x, double y, double w, double h, int aci, string layer)
        {
            using (Pen p = new Pen(Aci(aci), StrokePx(0.22f)))
            {
                StyleStroke(p);
                // The top-left pixel corner comes from the upper paper edge y + h because of the
                // flip.
                _g.DrawRectangle(p, X(x), Y(y + h), (float)w * _px, (float)h * _px);
            }
        }

        public void Circle(double cx, double cy, double radiusMm, int aci, string layer)
        {
            if (radiusMm <= 0) return;
            // The ellipse's bounding box starts at the circle's top-left (cx − r, cy + r) in paper
            // terms, and d is the diameter in pixels.
            float d = (float)(2 * radiusMm) * _px;
            using (Pen p = new Pen(Aci(aci), StrokePx(0.18f)))
            {
                StyleStroke(p);
                _g.DrawEllipse(p, X(cx - radiusMm), Y(cy + radiusMm), d, d);
            }
        }

        public void FilledCircle(double cx, double cy, double radiusMm, int aci, string layer)
        {
            if (radiusMm <= 0) return;
            float d = (float)(2 * radiusMm) * _px;
            Color c = Aci(aci);
            using (SolidBrush b = new SolidBrush(c))
                _g.FillEllipse(b, X(cx - radiusMm), Y(cy + radiusMm), d, d);
            // The outline is drawn over the fill in the same colour so the disc has the same edge
            // width as a plain Circle.
            using (Pen p = new Pen(c, StrokePx(0.18f)))
            { StyleStroke(p); _g.DrawEllipse(p, X(cx - radiusMm), Y(cy + radiusMm), d, d); }
        }

        public void Poly(double[] x, double[] y, int aci, string layer, bool fill, int fillAlpha)
        { Poly(x, y, aci, layer, fill, fillAlpha, true); }

        public void Poly(double[] x, double[] y, int aci, string layer, bool fill, int fillAlpha, bool stroke)
        {
            if (x == null || y == null) return;
            int n = Math.Min(x.Length, y.Length);
            if (n < 2) return;

            PointF[] pts = new PointF[n];
            for (int i = 0; i < n; i++) pts[i] = new PointF(X(x[i]), Y(y[i]));

            Color c = Aci(aci);
            // Fewer than three points enclose no area, so two-point input is never filled.
            if (fill && n >= 3)
            {
                // Alpha is clamped into 1–255 because Color.FromArgb throws outside 0–255; a
                // requested 0 still paints at alpha 1.
                int a = fillAlpha; if (a < 1) a = 1; if (a > 255) a = 255;
                using (SolidBrush b = new SolidBrush(Color.FromArgb(a, c)))
                    _g.FillPolygon(b, pts);
            }
            if (stroke)
            {
                using (Pen p = new Pen(c, StrokePx(0.18f)))
                {
                    StyleStroke(p);
                    // Three or more points are closed back to the first; two points draw one open
                    // segment.
                    if (n >= 3) _g.DrawPolygon(p, pts);
                    else _g.DrawLines(p, pts);
                }
            }
        }

        public void LwPoly(double[] xyFlat, bool closed, int aci, string layer, double[] bulges)
        {
            // Under four values there are fewer than two vertices; an odd trailing value is
            // dropped by the integer division.
            if (xyFlat == null || xyFlat.Length < 4) return;
            int vc = xyFlat.Length / 2;
            System.Collections.Generic.List<double> px = new System.Collections.Generic.List<double>(vc * 4);
            System.Collections.Generic.List<double> py = new System.Collections.Generic.List<double>(vc * 4);
            // A closed outline has one more segment than an open one, the last wrapping from the
            // final vertex back to vertex 0 through the modulo below.
            int seg = closed ? vc : vc - 1;
            for (int s = 0; s < seg; s++)
            {
                int b = (s + 1) % vc;
                double x1 = xyFlat[s * 2], y1 = xyFlat[s * 2 + 1];
                double x2 = xyFlat[b * 2], y2 = xyFlat[b * 2 + 1];
                // A missing or too-short bulge array counts as zero for the remaining segments,
                // which keeps them straight.
                double bge = bulges != null && s < bulges.Length ? bulges[s] : 0.0;
                // Only the first segment adds its start point; each later one starts at the
                // previous end, so three vertices, closed, no bulges give v0, v1, v2, v0.
                if (px.Count == 0) { px.Add(x1); py.Add(y1); }
                if (Math.Abs(bge) < 1e-12) { px.Add(x2); py.Add(y2); continue; }
                double cx, cy, r, a1, sweep;
                MIBEZO.Core.Model.GraphicPolyLineGeom.ArcFromBulge(x1, y1, x2, y2, bge, out cx, out cy, out r, out a1, out sweep);
                // Each arc becomes 8 chords; a1 and sweep are used as degrees, q starts at 1
                // because the arc's start is already listed, and q = N reaches a1 + sweep.
                const int N = 8;
                for (int q = 1; q <= N; q++)
                {
                    double a = (a1 + sweep * (q / (double)N)) * Math.PI / 180.0;
                    px.Add(cx + r * Math.Cos(a)); py.Add(cy + r * Math.Sin(a));
                }
            }
            // A closed result goes through Poly with fill off and stroke on, so it is drawn as a
            // closed polygon; open results are joined with DrawLines without closing.
            if (closed && px.Count >= 3) Poly(px.ToArray(), py.ToArray(), aci, layer, false, 255);
            else if (px.Count >= 2)
            {
                using (Pen p = new Pen(Aci(aci), StrokePx(0.18f)))
                {
                    StyleStroke(p);
                    PointF[] pts = new PointF[px.Count];
                    for (int i = 0; i < px.Count; i++) pts[i] = new PointF(X(px[i]), Y(py[i]));
                    _g.DrawLines(p, pts);
                }
            }
        }

        public void Text(string text, double x, double y, double heightMm, int aci, string layer, bool bold)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Size in pixels is 1.15 × height × pixelsPerMm, never below 6 px: 2.5 mm at 4 px/mm
            // gives 11.5 px.
            float size = Math.Max(6f, (float)heightMm * _px * 1.15f);
            using (Font f = new Font("Tahoma", size, bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(Aci(aci)))
            {
                StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
                // When Myglobals.TheLanguage is 1 the string is laid out right to left.
                if (Myglobals.TheLanguage == 1) sf.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                // x,y is the bottom-left of the text; baseline approximated above it.
                _g.DrawString(text, f, b, X(x), Y(y + heightMm), sf);
            }
        }

        public void TextCenter(string text, double cx, double cy, double heightMm, int aci, string layer)
        {
            if (string.IsNullOrEmpty(text)) return;
            float size = Math.Max(6f, (float)heightMm * _px * 1.05f);
            using (Font f = new Font("Tahoma", size, FontStyle.Regular, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(Aci(aci)))
            {
                StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
                // The text is measured with the same format it is drawn with, then its origin is
                // moved back by half its width and height so its box is centred on the point.
                SizeF ts = _g.MeasureString(text, f, int.MaxValue, sf);
                _g.DrawString(text, f, b, X(cx) - ts.Width / 2f, Y(cy) - ts.Height / 2f, sf);
            }
        }

        public void TextInBox(string text, double x0, double y0, double x1, double y1, double heightMm,
            int aci, string layer, string fontName, int hAlign, int vAlign)
        {
            if (string.IsNullOrEmpty(text)) return;
            if (x1 < x0) { double t0 = x0; x0 = x1; x1 = t0; }
            if (y1 < y0) { double t1 = y0; y0 = y1; y1 = t1; }
            // Same padding rule as the DXF canvas: a 50 × 30 mm box gives 3.6, capped to 1.2 mm.
            double pad = Math.Min(1.2, Math.Min(x1 - x0, y1 - y0) * 0.12);
            if (pad < 0.35) pad = 0.35;

            float left = X(x0 + pad);
            // The pixel top comes from the upper paper edge y1 because of the flip; a box under 2
            // px either way after padding draws nothing.
            float top = Y(y1 - pad);
            float width = X(x1 - pad) - left;
            float height = Y(y0 + pad) - top;
            if (width < 2f || height < 2f) return;

            float size = Math.Max(5f, (float)heightMm * _px);
            // The font shrinks to 92 % of the box's pixel height when the requested size would not
            // fit, but never below 5 px.
            if (size > height * 0.92f) size = Math.Max(5f, height * 0.92f);

            string name = string.IsNullOrWhiteSpace(fontName) ? "Tahoma" : fontName.Trim();
            Font font;
            // If the Font constructor throws for the given name, Tahoma is used instead.
            try { font = new Font(name, size, FontStyle.Regular, GraphicsUnit.Pixel); }
            catch { font = new Font("Tahoma", size, FontStyle.Regular, GraphicsUnit.Pixel); }

            using (font)
            using (SolidBrush b = new SolidBrush(Aci(aci)))
            using (StringFormat sf = new StringFormat(StringFormat.GenericTypographic))
            {
                // Overlong text is cut with an ellipsis, and LineLimit shows only lines that fit
                // wholly.
                sf.Trimming = StringTrimming.EllipsisCharacter;
                sf.FormatFlags = StringFormatFlags.LineLimit;
                if (hAlign <= 0) sf.Alignment = StringAlignment.Near;
                else if (hAlign >= 2) sf.Alignment = StringAlignment.Far;
                else sf.Alignment = StringAlignment.Center;
                // Because pixel y runs downward, vAlign 2 (top on paper) maps to Near and vAlign 0
                // to Far, matching the DXF canvas's top and bottom anchors.
                if (vAlign >= 2) sf.LineAlignment = StringAlignment.Near;
                else if (vAlign <= 0) sf.LineAlignment = StringAlignment.Far;
                else sf.LineAlignment = StringAlignment.Center;
                _g.DrawString(text, font, b, new RectangleF(left, top, width, height), sf);
            }
        }

        public void TextRotated(string text, double x, double y, double heightMm, double angleDeg, int aci, string layer)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Unlike the other text calls, the size floor here is only 1 px, with no extra scale
            // factor.
            float size = Math.Max(1f, (float)heightMm * _px);
            using (Font f = new Font("Tahoma", size, FontStyle.Regular, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(Aci(aci)))
            {
                // Saving first and restoring in finally keeps the translate and rotate from
                // affecting later drawing, even if DrawString throws.
                GraphicsState gs = _g.Save();
                try
                {
                    _g.TranslateTransform(X(x), Y(y));
                    // The angle is negated because pixel y points down, so a positive paper angle
                    // still turns the text counter-clockwise; the point becomes the top-left of
                    // the rotated text.
                    _g.RotateTransform((float)(-angleDeg));
                    _g.DrawString(text, f, b, 0f, 0f);
                }
                finally { _g.Restore(gs); }
            }
        }

        public void TextCenterRotated(string text, double cx, double cy, double heightMm, double angleDeg, int aci, string layer)
        {
            if (string.IsNullOrEmpty(text)) return;
            float size = Math.Max(6f, (float)heightMm * _px * 1.05f);
            using (Font f = new Font("Tahoma", size, FontStyle.Regular, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(Aci(aci)))
            {
                StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
                if (Myglobals.TheLanguage == 1) sf.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                SizeF ts = _g.MeasureString(text, f, int.MaxValue, sf);
                GraphicsState gs = _g.Save();
                try
                {
                    _g.TranslateTransform(X(cx), Y(cy));
                    _g.RotateTransform((float)(-angleDeg));
                    // The text is centred across the point and its bottom sits gap pixels above
                    // it, gap being 18 % of the font size but at least 1.5 px; a 14 px font gives
                    // 2.52 px.
                    float gap = Math.Max(1.5f, size * 0.18f);
                    _g.DrawString(text, f, b, -ts.Width / 2f, -ts.Height - gap, sf);
                }
                finally { _g.Restore(gs); }
            }
        }

        /// <summary>Text drawn with its own middle on a point, along the stroke - for long stroke labels
        /// that would otherwise span the whole stroke.</summary>
        public void TextMidRotated(string text, double cx, double cy, double heightMm, double angleDeg, int aci, string layer)
        {
            if (string.IsNullOrEmpty(text)) return;
            float size = Math.Max(1f, (float)heightMm * _px);
            using (Font f = new Font("Tahoma", size, FontStyle.Regular, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(Aci(aci)))
            {
                StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
                if (Myglobals.TheLanguage == 1) sf.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                SizeF ts = _g.MeasureString(text, f, int.MaxValue, sf);
                GraphicsState gs = _g.Save();
                try
                {
                    _g.TranslateTransform(X(cx), Y(cy));
                    _g.RotateTransform((float)(-angleDeg));
                    // Centred both ways, so the label's middle lies on the anchor.
                    _g.DrawString(text, f, b, -ts.Width / 2f, -ts.Height / 2f, sf);
                }
                finally { _g.Restore(gs); }
            }
        }

        public void Image(double x, double y, double w, double h, System.Drawing.Image image)
        {
            // A null image, or a target under 0.2 mm in either direction, is skipped.
            if (image == null || w < 0.2 || h < 0.2) return;
            InterpolationMode oldInterpolation = _g.InterpolationMode;
            PixelOffsetMode oldOffset = _g.PixelOffsetMode;
            try
            {
                float left = X(x);
                float top = Y(y + h);
                float width = (float)w * _px;
                float height = (float)h * _px;
                int rounded_left = (int)Math.Round(left);
                int rounded_top = (int)Math.Round(top);

                // On screen, when the bitmap already has the target pixel size (200 px for 50 mm
                // at 4 px/mm), it is copied 1:1 at a rounded position with nearest-neighbour and
                // half-pixel offset, so no resampling blurs it.
                if (!PaperStroke &&
                    image.Width == (int)Math.Round(width) &&
                    image.Height == (int)Math.Round(height))
                {
                    _g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    _g.PixelOffsetMode = PixelOffsetMode.Half;
                    _g.DrawImageUnscaled(image, rounded_left, rounded_top);
                }
                else
                {
                    // Otherwise it is scaled into the target box, with bicubic filtering in paper
                    // mode and bilinear on screen.
                    _g.InterpolationMode = PaperStroke
                        ? InterpolationMode.HighQualityBicubic
                        : InterpolationMode.HighQualityBilinear;
                    _g.DrawImage(image, left, top, width, height);
                }
            }
            finally
            {
                // Both modes return to their earlier values so later drawing on the shared
                // Graphics is unaffected.
                _g.InterpolationMode = oldInterpolation;
                _g.PixelOffsetMode = oldOffset;
            }
        }

        /// <summary>Minimal AutoCAD colour index -> GDI colour mapping.</summary>
        private static Color Aci(int aci)
        {
            // Indices not listed, including 0, fall to the default entry; the order of the cases
            // has no effect.
            switch (aci)
            {
                case 1: return Color.FromArgb(220, 40, 40);
                case 2: return Color.FromArgb(200, 180, 40);
                case 3: return Color.FromArgb(40, 160, 60);
                case 4: return Color.FromArgb(40, 150, 180);
                case 5: return Color.FromArgb(0, 51, 153);
                case 6: return Color.FromArgb(180, 40, 160);
                case 8: return Color.FromArgb(120, 120, 120);
                case 9: return Color.FromArgb(175, 175, 175);
                case 7: return Color.FromArgb(20, 20, 20);
                default: return Color.FromArgb(30, 30, 30);
            }
        }
    }
}
