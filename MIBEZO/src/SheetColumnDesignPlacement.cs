/*
 * Adds column-design viewports to sheets in the same way as the beam placement helper, either on
 * one given or default sheet or on one new sheet per column index. These viewports use the
 * ColumnDesign kind and set none of the beam part flags. Each placement lays out the viewport,
 * adds it, raises the store change, marks the file changed and invalidates cached geometry. The
 * main form lookup falls back to MainForm.TryGetMainForm when no open MainForm is found.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MIBEZO
{
    public static class SheetColumnDesignPlacement
    {
        /// <summary>
        /// Every column viewport created here starts with this scale denominator.
        /// </summary>
        public const double DefaultScaleDenominator = 50.0;

        /// <summary>
        /// The index is clamped to at least 1 before it is used for both the viewport and its
        /// default title. A blank title falls back to the default, and a non-blank title is
        /// trimmed.
        /// </summary>
        public static SheetViewport CreateViewport(int aamoodIndex, string title = null)
        {
            int idx = Math.Max(1, aamoodIndex);
            return new SheetViewport
            {
                Kind = SheetViewportKind.ColumnDesign,
                JaezIndex = idx,
                ScaleDenominator = DefaultScaleDenominator,
                Title = string.IsNullOrWhiteSpace(title)
                    ? SheetViewGeometry.DefaultTitle(new SheetViewport { Kind = SheetViewportKind.ColumnDesign, JaezIndex = idx })
                    : title.Trim(),
                ShowTitle = true,
                ShowScale = true,
                ShowCrop = true,
                ShowSolid = false,
                ShowGraphics = false,
                ShowStructural = false,
                ShowGrids = false
            };
        }

        public static Guid PlaceOnSheet(int aamoodIndex, DrawingSheet sheet, bool openDocument)
        {
            // An index below 1 returns Guid.Empty with no sheet created or changed.
            if (aamoodIndex < 1) return Guid.Empty;
            if (sheet == null) sheet = DrawingSheetStore.EnsureAtLeastOne();
            var vp = CreateViewport(aamoodIndex);
            // The layout call sees the sheet before the new viewport has been added to it.
            SheetEditorForm.LayoutNewViewportPublic(sheet, vp);
            sheet.Viewports.Add(vp);
            DrawingSheetStore.RaiseChanged();
            Myglobals.TheFileIsChanged = 1;
            SheetViewGeomCache.InvalidateViewport(vp.Id);
            // Errors while opening the document are swallowed, so the sheet id is still returned.
            if (openDocument) {
                try {
                    MainForm mf = FindMainForm();
                    if (mf != null) mf.OpenSheetDocument(sheet.Id);
                } catch {
                }
            }
            return sheet.Id;
        }

        /// <summary>
        /// Each index of 1 or more, including a repeated one, gets its own A1 landscape sheet named
        /// after the column. firstSheetId stays Guid.Empty when nothing is placed.
        /// </summary>
        public static int PlaceBatchNewSheets(IList<int> aamoodIndices, out Guid firstSheetId)
        {
            firstSheetId = Guid.Empty;
            if (aamoodIndices == null || aamoodIndices.Count < 1) return 0;

            int placed = 0;
            for (int i = 0; i < aamoodIndices.Count; i++) {
                int amd = aamoodIndices[i];
                if (amd < 1) continue;
                string lab = SheetColumnDesignGeom.ColumnLabel(amd);
                var sheet = new DrawingSheet {
                    Number = DrawingSheetStore.NextSheetNumber(),
                    Name = UiLang.T("Column shop — ", "تفريد عمود — ", "Армирование колонны — ") + lab,
                    Paper = SheetPaperKind.A1,
                    Landscape = true
                };
                DrawingSheetStore.Sheets.Add(sheet);
                // The viewport title is set to the sheet name.
                var vp = CreateViewport(amd, sheet.Name);
                SheetEditorForm.LayoutNewViewportPublic(sheet, vp);
                sheet.Viewports.Add(vp);
                if (firstSheetId == Guid.Empty) firstSheetId = sheet.Id;
                placed++;
            }
            // Store notification and whole-model cache invalidation run once, and only if at least
            // one sheet was created.
            if (placed > 0) {
                DrawingSheetStore.RaiseChanged();
                Myglobals.TheFileIsChanged = 1;
                SheetViewGeomCache.InvalidateModel();
            }
            return placed;
        }

        private static MainForm FindMainForm()
        {
            try {
                foreach (Form f in Application.OpenForms) {
                    MainForm m = f as MainForm;
                    if (m != null) return m;
                }
            } catch {
            }
            // With no open MainForm, or when enumeration throws, MainForm.TryGetMainForm is used
            // instead of returning null.
            return MainForm.TryGetMainForm();
        }
    }
}
