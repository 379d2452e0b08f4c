/*
 * Writes drawing sheets to DXF by replaying each sheet through TitleBlockDrawer onto a
 * DxfSheetCanvas that feeds a new BeamDxfDocument, which is then saved. ExportSheet asks for a
 * path and writes one sheet; ExportAll asks for a path and calls ExportToPath, which puts every
 * sheet in DrawingSheetStore into one document, stacking them downward by wrapping the canvas in
 * OffsetCanvas. Each document comes from NewDoc, set to millimetre units with Unicode text.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace MIBEZO
{
    public static class SheetDxfExporter
    {
        /// <summary>Millimetres — one unit = 1 mm, matching the beam DXF export convention.</summary>
        public const int InsUnitsMillimetres = 4;

        public static void ExportAll(IWin32Window owner)
        {
            // With no sheets the user is warned in three languages and no dialog opens.
            if (DrawingSheetStore.Sheets.Count < 1)
            { UiLang.MsgWarn("Create a drawing sheet first.", "أنشئ لوحة رسم أولاً.", "Сначала создайте чертёжный лист."); return; }

            string path;
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "AutoCAD DXF (*.dxf)|*.dxf";
                dlg.DefaultExt = "dxf";
                // The suggested name uses the project name, or a fixed fallback when it is blank,
                // passed through SanitizeFile.
                string proj = string.IsNullOrWhiteSpace(DrawingSheetStore.Info.ProjectName)
                    ? "VellaTo" : DrawingSheetStore.Info.ProjectName;
                dlg.FileName = SanitizeFile(proj) + "_Sheets.dxf";
                if (dlg.ShowDialog(owner) != DialogResult.OK) return;
                path = dlg.FileName;
            }
            // ExportToPath throws InvalidOperationException when nothing was drawn; it is not
            // caught here, so it reaches this method's caller and no success message is shown.
            ExportToPath(path);
            UiLang.MsgInfo("Saved DXF: " + path, "تم حفظ DXF: " + path, "DXF сохранён: " + path);
        }

        public static void ExportSheet(IWin32Window owner, DrawingSheet sheet)
        {
            if (sheet == null) return;
            string path;
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "AutoCAD DXF (*.dxf)|*.dxf";
                dlg.DefaultExt = "dxf";
                dlg.FileName = SanitizeFile(sheet.Number) + ".dxf";
                if (dlg.ShowDialog(owner) != DialogResult.OK) return;
                path = dlg.FileName;
            }
            // The sheet is drawn before anything is written, so an empty result is reported
            // without creating a file.
            BeamDxfDocument doc = NewDoc();
            TitleBlockDrawer.DrawSheet(new DxfSheetCanvas(doc), sheet);
            if (doc.EntityCount < 1)
            {
                UiLang.MsgError("Sheet has nothing to export.",
                    "اللوحة لا تحتوي على ما يمكن تصديره.",
                    "На листе нечего экспортировать.");
                return;
            }
            doc.Save(path);
            UiLang.MsgInfo("Saved DXF: " + path, "تم حفظ DXF: " + path, "DXF сохранён: " + path);
        }

        public static void ExportToPath(string path)
        {
            BeamDxfDocument doc = NewDoc();
            double offsetY = 0.0;
            for (int i = 0; i < DrawingSheetStore.Sheets.Count; i++)
            {
                DrawingSheet s = DrawingSheetStore.Sheets[i];
                double w, h;
                s.GetPaperSizeMm(out w, out h);
                // x is not shifted, so every sheet shares the same left edge.
                OffsetCanvas canvas = new OffsetCanvas(new DxfSheetCanvas(doc), 0.0, offsetY);
                TitleBlockDrawer.DrawSheet(canvas, s);
                // Each sheet is drawn at the current offset, which then steps down by that sheet's
                // height plus a 40 mm gap; with 297 mm sheets the second starts at y = −337 and
                // the third at −674.
                offsetY -= (h + 40.0);
            }
            // Nothing is saved when no entities were added.
            if (doc.EntityCount < 1) throw new InvalidOperationException("empty");
            doc.Save(path);
        }

        private static BeamDxfDocument NewDoc()
        {
            return new BeamDxfDocument { InsUnits = InsUnitsMillimetres, UnicodeText = true };
        }

        private static string SanitizeFile(string name)
        {
            // A blank name becomes "Sheet"; otherwise each character the file system forbids in
            // names becomes '_', e.g. "S-01/A" gives "S-01_A", and trimming follows the
            // replacement.
            if (string.IsNullOrWhiteSpace(name)) return "Sheet";
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name.Trim();
        }

        /// <summary>Shifts every coordinate of a drawing by a fixed paper-space offset.</summary>
        private sealed class OffsetCanvas : ISheetCanvas
        {
            private readonly ISheetCanvas _inner;
            private readonly double _dx, _dy;

            /// <summary>
            /// Only positions are shifted; sizes, radii, text heights, angles and bulges pass
            /// through unchanged, since moving a drawing does not alter them.
            /// </summary>
            public OffsetCanvas(ISheetCanvas inner, double dx, double dy) { _inner = inner; _dx = dx; _dy = dy; }

            public void Line(double x1, double y1, double x2, double y2, int aci, string layer)
            { _inner.Line(x1 + _dx, y1 + _dy, x2 + _dx, y2 + _dy, aci, layer); }
            public void Line(double x1, double y1, double x2, double y2, int aci, string layer, bool dashed)
            { _inner.Line(x1 + _dx, y1 + _dy, x2 + _dx, y2 + _dy, aci, layer, dashed); }
            public void Rect(double x, double y, double w, double h, int aci, string layer)
            { _inner.Rect(x + _dx, y + _dy, w, h, aci, layer); }
            public void Circle(double cx, double cy, double radiusMm, int aci, string layer)
            { _inner.Circle(cx + _dx, cy + _dy, radiusMm, aci, layer); }
            public void FilledCircle(double cx, double cy, double radiusMm, int aci, string layer)
            { _inner.FilledCircle(cx + _dx, cy + _dy, radiusMm, aci, layer); }
            /// <summary>
            /// Routes through this class's own seven-argument overload so the offset is applied
            /// once.
            /// </summary>
            public void Poly(double[] x, double[] y, int aci, string layer, bool fill, int fillAlpha)
            { Poly(x, y, aci, layer, fill, fillAlpha, true); }
            public void Poly(double[] x, double[] y, int aci, string layer, bool fill, int fillAlpha, bool stroke)
            {
                if (x == null || y == null) return;
                int n = Math.Min(x.Length, y.Length);
                // Copies into new arrays trimmed to the shorter length, so the caller's arrays are
                // not altered.
                double[] xs = new double[n], ys = new double[n];
                for (int i = 0; i < n; i++) { xs[i] = x[i] + _dx; ys[i] = y[i] + _dy; }
                _inner.Poly(xs, ys, aci, layer, fill, fillAlpha, stroke);
            }
            public void LwPoly(double[] xyFlat, bool closed, int aci, string layer, double[] bulges)
            {
                // Fewer than four values are dropped here, the same limit the GDI canvas applies.
                if (xyFlat == null || xyFlat.Length < 4) return;
                double[] xs = new double[xyFlat.Length];
                // Even indices are x and odd ones y in the flat list.
                for (int i = 0; i < xyFlat.Length; i += 2) { xs[i] = xyFlat[i] + _dx; xs[i + 1] = xyFlat[i + 1] + _dy; }
                _inner.LwPoly(xs, closed, aci, layer, bulges);
            }
            public void Text(string text, double x, double y, double heightMm, int aci, string layer, bool bold)
            { _inner.Text(text, x + _dx, y + _dy, heightMm, aci, layer, bold); }
            public void TextCenter(string text, double cx, double cy, double heightMm, int aci, string layer)
            { _inner.TextCenter(text, cx + _dx, cy + _dy, heightMm, aci, layer); }
            public void TextInBox(string text, double x0, double y0, double x1, double y1, double heightMm,
                int aci, string layer, string fontName, int hAlign, int vAlign)
            { _inner.TextInBox(text, x0 + _dx, y0 + _dy, x1 + _dx, y1 + _dy, heightMm, aci, layer, fontName, hAlign, vAlign); }
            public void TextRotated(string text, double x, double y, double heightMm, double angleDeg, int aci, string layer)
            { _inner.TextRotated(text, x + _dx, y + _dy, heightMm, angleDeg, aci, layer); }
            public void TextCenterRotated(string text, double cx, double cy, double heightMm, double angleDeg, int aci, string layer)
            { _inner.TextCenterRotated(text, cx + _dx, cy + _dy, heightMm, angleDeg, aci, layer); }
            public void TextMidRotated(string text, double cx, double cy, double heightMm, double angleDeg, int aci, string layer)
            { _inner.TextMidRotated(text, cx + _dx, cy + _dy, heightMm, angleDeg, aci, layer); }
            public void Image(double x, double y, double w, double h, System.Drawing.Image image)
            { _inner.Image(x + _dx, y + _dy, w, h, image); }
        }
    }
}
