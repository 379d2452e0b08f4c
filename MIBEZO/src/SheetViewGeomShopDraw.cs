/*
 * Implements IBeamShopDraw on top of a SheetViewGeom, so shop-drawing code writes lines, circles,
 * polylines and text straight into sheet geometry tagged with the active part. SheetBeamDesignGeom
 * loads a beam into a BeamDesignerForm that is never shown. It builds export options from the
 * viewport's beam flags, has BeamDxfSheetComposer draw through the adapter and then appends a
 * quantities table to the right of the result. While it runs, a global designer mode flag is
 * forced to 0 and restored afterwards.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// Draws beam design sheet outputs into <see cref="SheetViewGeom"/> (world mm, Y-up per sheet view).
    /// </summary>
    public sealed class SheetViewGeomShopDraw : IBeamShopDraw
    {
        /// <summary>
        /// Every draw call writes to this one geometry.
        /// </summary>
        private readonly SheetViewGeom _g;

        public SheetViewGeomShopDraw(SheetViewGeom g)
        {
            // A null argument gets a private empty geometry, so drawing then reaches no
            // caller-held object.
            _g = g ?? new SheetViewGeom();
        }

        /// <summary>
        /// Everything added after this call is tagged with the given part and index until the next
        /// call.
        /// </summary>
        public void SetPart(SheetBeamPart part, int index = 0)
        {
            _g.SetActivePart(part, index);
        }

        public void AddLine(string layer, int aciColor, double x1, double y1, double x2, double y2)
        {
            // A null layer becomes "0", and the same rule applies in every method here.
            _g.Add(x1, y1, x2, y2, aciColor, layer ?? "0");
        }

        public void AddCircle(string layer, int aciColor, double x, double y, double radius)
        {
            _g.AddCircle(x, y, radius, aciColor, layer ?? "0", false);
        }

        /// <summary>
        /// Drawn as a circle with the filled flag set.
        /// </summary>
        public void AddFilledDisk(string layer, int aciColor, double x, double y, double radius, int sectors = 16)
        {
            _g.AddCircle(x, y, radius, aciColor, layer ?? "0", true);
        }

        /// <summary>
        /// The four corners become one filled polygon in the given order.
        /// </summary>
        public void AddSolid(string layer, int aciColor, double x1, double y1, double x2, double y2,
            double x3, double y3, double x4, double y4)
        {
            _g.AddPoly(
                new double[] { x1, x2, x3, x4 },
                new double[] { y1, y2, y3, y4 },
                aciColor, layer ?? "0", true, true);
        }

        public void AddText(string layer, int aciColor, string text, double x, double y, double height)
        {
            AddText(layer, aciColor, text, x, y, height, 0.0, 0, 0);
        }

        public void AddText(string layer, int aciColor, string text, double x, double y, double height, double rotationDeg)
        {
            AddText(layer, aciColor, text, x, y, height, rotationDeg, 0, 0);
        }

        /// <summary>
        /// Empty text or a height at or below 1e-12 draws nothing. hAlign is clamped to 0..2 and
        /// vAlign to 0..3. The anchor is shifted along the text's up direction, which is (−sin,
        /// cos) of the rotation.
        /// </summary>
        public void AddText(string layer, int aciColor, string text, double x, double y, double height,
            double rotationDeg, int hAlign, int vAlign)
        {
            if (string.IsNullOrEmpty(text) || height <= 1e-12) return;
            if (hAlign < 0) hAlign = 0;
            if (hAlign > 2) hAlign = 2;
            if (vAlign < 0) vAlign = 0;
            if (vAlign > 3) vAlign = 3;
            // Map DXF alignment point back to baseline-left for legacy DXF-sized chars.
            double rad = rotationDeg * Math.PI / 180.0;
            double sn = Math.Sin(rad), cs = Math.Cos(rad);
            bool mid = (hAlign == 1);
            bool hBottom = vAlign == 2;
            bool vBottom = vAlign == 3;
            if (mid) {
                // For hAlign 1 the shift is 0 for vAlign 2, −height/2 for vAlign 3, and +height/2
                // otherwise. With height 2.5, rotation 0 and vAlign 0, the anchor moves up by
                // 1.25.
                double dist = hBottom ? 0.0 : vBottom ? -height * 0.5 : +height * 0.5;
                double ox = x - dist * sn, oy = y + dist * cs;
                _g.AddText(ox, oy, text, height, rotationDeg, aciColor, layer ?? "0", false, true);
            } else {
                // For other hAlign values the shift is 0 for vAlign 3, height/2 for vAlign 2, and
                // a full height otherwise. At rotation 90° with height 2.5, x drops by 2.5 and y
                // is unchanged.
                double lift = vBottom ? 0.0 : hBottom ? height * 0.5 : +height;
                double ox = x - lift * sn, oy = y + lift * cs;
                _g.AddText(ox, oy, text, height, rotationDeg, aciColor, layer ?? "0");
            }
        }

        public void AddLwPolyline(string layer, int aciColor, double[] xyFlat, bool closed)
        {
            AddLwPolyline(layer, aciColor, xyFlat, closed, null);
        }

        /// <summary>
        /// Fewer than four numbers, meaning fewer than two points, draws nothing, and an odd
        /// trailing value is ignored. Bulges are padded with 0 or cut to the point count, and a
        /// null or empty bulge array is passed as null.
        /// </summary>
        public void AddLwPolyline(string layer, int aciColor, double[] xyFlat, bool closed, double[] bulges)
        {
            if (xyFlat == null || xyFlat.Length < 4) return;
            int n = xyFlat.Length / 2;
            var xs = new double[n];
            var ys = new double[n];
            for (int i = 0; i < n; i++) { xs[i] = xyFlat[i * 2]; ys[i] = xyFlat[i * 2 + 1]; }
            double[] bp = null;
            if (bulges != null && bulges.Length > 0) {
                bp = new double[n];
                for (int i = 0; i < n; i++) bp[i] = i < bulges.Length ? bulges[i] : 0;
            }
            _g.AddPoly(xs, ys, aciColor, layer ?? "0", false, true, 0, bp, closed);
        }
    }

    /// <summary>Fills beam geometry into the WebView overlay without opening Beam Designer in viewport.</summary>
    public static class SheetBeamDesignGeom
    {
        /// <summary>
        /// Indices outside 1 to Jaez.Number, or a missing beam element, draw nothing.
        /// </summary>
        public static void Collect(SheetViewGeom g, SheetViewport vp)
        {
            if (g == null || vp == null) return;
            int jaez = vp.JaezIndex;
            if (jaez < 1) return;
            MainForm mf = FindMainForm();
            if (mf == null || Jaez.Number < 1) return;
            if (jaez > Jaez.Number) return;

            JaezElements je = mf.JaezElement[jaez];
            if (je == null) return;

            // The mode flag is saved and forced to 0 for the load. The finally block restores it
            // on every path, including the early return and exceptions.
            int prevStrip = Myglobals.ItIsStripDesigner;
            Myglobals.ItIsStripDesigner = 0;
            try {
                using (BeamDesignerForm bd = new BeamDesignerForm()) {
                    bd.SuppressCloseSideEffects = true;
                    bd.LoadForExportOnly = true;
                    try {
                        // Reading Handle forces creation of the form's window handle before
                        // loading, and a failure is ignored.
                        IntPtr h = bd.Handle;
                    } catch {
                    }

                    if (!bd.TryLoadJaezForExport(jaez)) return;

                    // Thickness options are turned off and each drawn part follows the viewport's
                    // beam flags. The viewport title is passed as the sheet number.
                    var opt = BeamAutocadExportOptions.CreateDefault();
                    opt.ThicknessLongitudinal = false;
                    opt.ThicknessDetailing = false;
                    opt.ThicknessCrossSection = false;
                    opt.ThicknessScheduleTables = false;
                    opt.DrawElevation = vp.BeamShowElevation;
                    opt.DrawSections = vp.BeamShowSections;
                    opt.DrawBarSchedule = vp.BeamShowBarSchedule;
                    opt.DrawStirrupSchedule = vp.BeamShowStirrupSchedule;
                    opt.DrawTitleBlock = vp.BeamShowTitleBlock;
                    opt.IncludeGeneralNotes = vp.BeamShowNotes;
                    opt.BeamName = je.Name;
                    // If story name resolution throws, the option's default is kept.
                    try {
                        opt.StoryName = ProjectBarScheduleBuilder.TryResolveStoryName(je);
                    } catch {
                    }
                    try {
                        if (!string.IsNullOrWhiteSpace(DrawingSheetStore.Info.ProjectName))
                            opt.ProjectName = DrawingSheetStore.Info.ProjectName;
                    } catch {
                    }
                    opt.SheetNumber = vp.Title;

                    var shop = new SheetViewGeomShopDraw(g);
                    BeamDxfSheetComposer.DrawSheet(shop, bd, opt, 0);

                    // The table is added after the composer has finished so it can be placed
                    // against the final bounds.
                    if (vp.BeamShowQuantities)
                        AppendQuantitiesSummary(g, bd);
                }
            } catch {
                // keep partial overlay
            } finally {
                Myglobals.ItIsStripDesigner = prevStrip;
            }
        }

        /// <summary>
        /// The beam's trimmed name is returned when the index is within range and the name is not
        /// blank. Otherwise the result is a localized "Beam N" with N clamped to at least 1.
        /// </summary>
        public static string BeamLabel(int jaezIndex)
        {
            try {
                MainForm mf = FindMainForm();
                if (mf != null && jaezIndex >= 1 && jaezIndex <= Jaez.Number) {
                    JaezElements je = mf.JaezElement[jaezIndex];
                    if (je != null && !string.IsNullOrWhiteSpace(je.Name))
                        return je.Name.Trim();
                }
            } catch {
            }
            return UiLang.T("Beam ", "جائز ", "Балка ") +
                   Math.Max(1, jaezIndex).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The table starts 0.8 to the right of the current bounds, level with the top edge. It is
        /// tagged as the Quantities part. Null rows are skipped and left out of the total. With
        /// MaxX 12 and MaxY 3, the title sits at (12.8, 3), the header at 2.72 and the first row at
        /// 2.50. Empty geometry starts at (0.5, 0), and any exception leaves the rows already
        /// added.
        /// </summary>
        private static void AppendQuantitiesSummary(SheetViewGeom g, BeamDesignerForm d)
        {
            if (g == null || d == null) return;
            try {
                var rows = BeamDesignQuantities.Build(d);
                if (rows == null || rows.Count < 1) return;
                double ox = g.HasBounds ? g.MaxX + 0.8 : 0.5;
                double y = g.HasBounds ? g.MaxY : 0.0;
                double line = 0.22;
                g.SetActivePart(SheetBeamPart.Quantities, 0);
                g.AddText(ox, y, UiLang.T("Quantities summary", "ملخص الكميات", "Сводка количеств"), 0.14, 0, BeamDxfDocument.ColorCyan, "AMS_Qty");
                y -= 0.28;
                g.AddText(ox, y, "Cat | d(mm) | N | L(m) | W(kg)", 0.10, 0, BeamDxfDocument.ColorCyan, "AMS_Qty");
                y -= line;
                double tot = 0.0;
                var inv = CultureInfo.InvariantCulture;
                for (int i = 0; i < rows.Count; i++) {
                    var r = rows[i];
                    if (r == null) continue;
                    tot += r.WeightKg;
                    string s = r.Category + " | " +
                               r.DiameterMm.ToString(inv) + " | " +
                               r.Bars.ToString(inv) + " | " +
                               r.TotalLengthM.ToString("0.###", inv) + " | " +
                               r.WeightKg.ToString("0.##", inv);
                    g.AddText(ox, y, s, 0.10, 0, BeamDxfDocument.ColorYellow, "AMS_Qty");
                    y -= line;
                }
                g.AddText(ox, y, UiLang.T("Total steel: ", "إجمالي الفولاذ: ", "Сталь итого: ") +
                               tot.ToString("0.##", inv) + " kg", 0.11, 0, BeamDxfDocument.ColorMagenta, "AMS_Qty");
            } catch {
            }
        }

        /// <summary>
        /// Returns null when no MainForm is open; no fallback lookup is made.
        /// </summary>
        private static MainForm FindMainForm()
        {
            try {
                foreach (Form f in Application.OpenForms) {
                    MainForm m = f as MainForm;
                    if (m != null) return m;
                }
            } catch {
            }
            return null;
        }
    }
}
