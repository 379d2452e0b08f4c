/*
 * Draws a column's shop drawing into a sheet geometry. It loads the column into a
 * ColumnDesignerForm that is never shown and passes that form to ColumnShopDraw through the
 * SheetViewGeomShopDraw adapter. ColumnLabel gives the column's trimmed name or a localized
 * numbered fallback.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>Fills column design geometry into the sheet overlay (load only — no Column Designer dialog).</summary>
    public static class SheetColumnDesignGeom
    {
        public static void Collect(SheetViewGeom g, SheetViewport vp)
        {
            if (g == null || vp == null) return;
            int amd = vp.JaezIndex;
            if (amd < 1) return;
            MainForm mf = MainForm.TryGetMainForm();
            if (mf == null || Aamood.Number < 1) return;
            // Indices outside 1 to Aamood.Number draw nothing.
            if (amd > Aamood.Number) return;

            try {
                using (ColumnDesignerForm cd = new ColumnDesignerForm()) {
                    cd.SuppressCloseSideEffects = true;
                    try {
                        // Reading Handle forces the form's window handle to be created before
                        // loading, and a failure here is ignored.
                        IntPtr h = cd.Handle;
                    } catch {
                    }

                    // If loading fails, nothing is drawn; the using block still disposes the form.
                    if (!cd.TryLoadAamoodForExport(amd)) return;

                    var shop = new SheetViewGeomShopDraw(g);
                    ColumnShopDraw.DrawFromDesigner(shop, cd);
                }
            } catch {
            }
        }

        /// <summary>
        /// The name is returned only for an index within range that has a non-blank name. Otherwise
        /// the result is a localized "Column N" with N clamped to at least 1, so index 0 gives
        /// "Column 1".
        /// </summary>
        public static string ColumnLabel(int aamoodIndex)
        {
            try {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null && aamoodIndex >= 1 && aamoodIndex <= Aamood.Number) {
                    AamoodElements ae = mf.AamoodElement[aamoodIndex];
                    if (ae != null && !string.IsNullOrWhiteSpace(ae.Name))
                        return ae.Name.Trim();
                }
            } catch {
            }
            return UiLang.T("Column ", "عمود ", "Колонна ") +
                   Math.Max(1, aamoodIndex).ToString(CultureInfo.InvariantCulture);
        }
    }
}
