/*
 * Turns sheet drawing calls into DXF entities by forwarding each one to the wrapped
 * BeamDxfDocument, with the layer name and colour index passed through as given. Coordinates and
 * sizes go across unchanged in millimetres; unlike GdiSheetCanvas there is no pixel scaling or y
 * flip here. Styling that only affects the screen, such as dashes, bold, font name, fill colour
 * and bitmaps, changes nothing in the output. Calls with empty text or too few points return early
 * so no empty entity is added.
 */
using System.Drawing;

namespace MIBEZO
{
    /// <summary>DXF sheet sink – writes plain LINE/TEXT/CIRCLE/LWPOLYLINE entities for AutoCAD.</summary>
    public sealed class DxfSheetCanvas : ISheetCanvas
    {
        private readonly BeamDxfDocument _doc;

        public DxfSheetCanvas(BeamDxfDocument doc) { _doc = doc; }

        public void Line(double x1, double y1, double x2, double y2, int aci, string layer)
        { _doc.AddLine(layer, aci, x1, y1, x2, y2); }

        /// <summary>
        /// The dashed flag is not passed on, so a dashed line is written as the same LINE entity as
        /// a solid one.
        /// </summary>
        public void Line(double x1, double y1, double x2, double y2, int aci, string layer, bool dashed)
        { Line(x1, y1, x2, y2, aci, layer); }

        public void Rect(double x, double y, double w, double h, int aci, string layer)
        {
            // Written as four separate LINE entities going bottom, right, top and left, not as one
            // closed polyline.
            _doc.AddLine(layer, aci, x, y, x + w, y);
            _doc.AddLine(layer, aci, x + w, y, x + w, y + h);
            _doc.AddLine(layer, aci, x + w, y + h, x, y + h);
            _doc.AddLine(layer, aci, x, y + h, x, y);
        }

        public void Circle(double cx, double cy, double radiusMm, int aci, string layer)
        {
            // A zero or negative radius adds nothing.
            if (radiusMm > 0) _doc.AddCircle(layer, aci, cx, cy, radiusMm);
        }

        public void FilledCircle(double cx, double cy, double radiusMm, int aci, string layer)
        {
            // No DXF hatch type in the writer: a coloured circle outline is the best portable stand-in.
            Circle(cx, cy, radiusMm, aci, layer);
        }

        public void Poly(double[] x, double[] y, int aci, string layer, bool fill, int fillAlpha)
        { Poly(x, y, aci, layer, fill, fillAlpha, true); }

        public void Poly(double[] x, double[] y, int aci, string layer, bool fill, int fillAlpha, bool stroke)
        {
            if (x == null || y == null) return;
            // Only the first n points are used when the two arrays differ in length; fewer than
            // two points add nothing.
            int n = System.Math.Min(x.Length, y.Length);
            if (n < 2) return;
            // DXF has no solid-fill entity in this writer; fills are represented as outlines only.
            if (fill && !stroke) return;
            if (!stroke && !fill) return;
            // Together with the check above, any call with stroke false returns, whatever fill is;
            // with stroke true the fill flag changes nothing.
            double[] flat = new double[n * 2];
            // Interleaves the arrays into x0,y0,x1,y1,…; three or more points are written closed,
            // two stay an open segment.
            for (int i = 0; i < n; i++) { flat[i * 2] = x[i]; flat[i * 2 + 1] = y[i]; }
            _doc.AddLwPolyline(layer, aci, flat, n >= 3);
        }

        public void LwPoly(double[] xyFlat, bool closed, int aci, string layer, double[] bulges)
        { _doc.AddLwPolyline(layer, aci, xyFlat, closed, bulges); }

        /// <summary>
        /// The bold flag is not passed on.
        /// </summary>
        public void Text(string text, double x, double y, double heightMm, int aci, string layer, bool bold)
        { _doc.AddText(layer, aci, text, x, y, heightMm); }

        /// <summary>
        /// No rotation, and the same pair of alignment codes TextMidRotated uses.
        /// </summary>
        public void TextCenter(string text, double cx, double cy, double heightMm, int aci, string layer)
        { _doc.AddText(layer, aci, text, cx, cy, heightMm, 0.0, 1, 2); }

        public void TextInBox(string text, double x0, double y0, double x1, double y1, double heightMm,
            int aci, string layer, string fontName, int hAlign, int vAlign)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Corners may come in either order; swapping makes x0,y0 the lower-left.
            if (x1 < x0) { double t0 = x0; x0 = x1; x1 = t0; }
            if (y1 < y0) { double t1 = y0; y0 = y1; y1 = t1; }
            // Padding is 12 % of the shorter side, capped at 1.2 mm and floored at 0.35 mm: a 20 ×
            // 5 mm box gives 0.6 mm, a 2 × 2 mm box 0.24 raised to 0.35.
            double pad = System.Math.Min(1.2, System.Math.Min(x1 - x0, y1 - y0) * 0.12);
            if (pad < 0.35) pad = 0.35;
            double ax = hAlign <= 0 ? x0 + pad : (hAlign >= 2 ? x1 - pad : 0.5 * (x0 + x1));
            double ay = vAlign <= 0 ? y0 + pad : (vAlign >= 2 ? y1 - pad : 0.5 * (y0 + y1));
            // Horizontal alignment maps to 0, 1, 2 and vertical to 1, 2, 3, so the code always
            // matches where ax, ay were placed: bottom edge pairs with 1, middle with 2, top with
            // 3.
            int dxfAlign = hAlign <= 0 ? 0 : (hAlign >= 2 ? 2 : 1);
            int dxfVertical = vAlign <= 0 ? 1 : (vAlign >= 2 ? 3 : 2);
            _doc.AddText(layer, aci, text, ax, ay, heightMm, 0.0, dxfAlign, dxfVertical);
        }

        public void TextRotated(string text, double x, double y, double heightMm, double angleDeg, int aci, string layer)
        { _doc.AddText(layer, aci, text, x, y, heightMm, angleDeg, 0, 3); }

        public void TextCenterRotated(string text, double cx, double cy, double heightMm, double angleDeg, int aci, string layer)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Lift the text off the line along its normal, so it sits above the line.
            double lift = heightMm * 0.28;
            double rad = angleDeg * System.Math.PI / 180.0;
            // (-sin, cos) is the unit normal to the left of the text direction: with 3.5 mm text
            // the anchor moves 0.98 mm up at 0° and 0.98 mm left at 90°, and codes 1, 1 put the
            // text's bottom centre there.
            double ox = cx + -System.Math.Sin(rad) * lift;
            double oy = cy + System.Math.Cos(rad) * lift;
            _doc.AddText(layer, aci, text, ox, oy, heightMm, angleDeg, 1, 1);
        }

        public void TextMidRotated(string text, double cx, double cy, double heightMm, double angleDeg, int aci, string layer)
        { _doc.AddText(layer, aci, text, cx, cy, heightMm, angleDeg, 1, 2); }

        public void Image(double x, double y, double w, double h, Image image)
        {
            // Bitmaps are not written to DXF.
        }
    }
}
