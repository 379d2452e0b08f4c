/*
 * Turns a pier's per-story wall design into localized display rows and writes single-cell
 * detailing edits back to a story. Numbers are formatted with the invariant culture. Headers and
 * Rows index cells through the same Col constants, so header k labels cell k of every row. Rows
 * walks the stories, derives steel ratios and the boundary demand/capacity ratio from the provided
 * layout, sums quantities and appends a totals row. ApplyEdit checks its input, clamps the value,
 * fixes the boundary length and then passes the layout to SwModel.SetEdit; rejected input returns
 * false before anything is changed.
 */
using System;

namespace MIBEZO.ShearWallDesigner
{
    /// <summary>
    /// Tabular view rows for the analyzed pier. Pure derivation:
    /// no I/O and no UI.
    /// </summary>
    public static class SwPierTable
    {
        // column indices - kept in one place so the UI and any export agree
        public const int ColStory = 0;
        public const int ColLevel = 1;
        public const int ColSize = 2;
        public const int ColCurtains = 3;
        public const int ColDiaV = 4;
        public const int ColSpV = 5;
        public const int ColDiaH = 6;
        public const int ColSpH = 7;
        public const int ColBeBars = 8;
        public const int ColBeDia = 9;
        public const int ColBeLen = 10;
        public const int ColTieDia = 11;
        public const int ColTieSp = 12;
        public const int ColRho = 13;
        public const int ColDcPm = 14;
        public const int ColDcV = 15;
        public const int ColDcBe = 16;
        public const int ColStatus = 17;
        public const int ColSteel = 18;
        public const int ColKgM3 = 19;
        /// <summary>
        /// Width of every row array; Headers returns exactly this many labels. Cells a row never
        /// sets stay null, as in no-demand rows and most of the totals row.
        /// </summary>
        public const int ColCount = 20;

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator whatever the user's locale; the
        /// default format "0" rounds to a whole number.
        /// </summary>
        private static string N(double v, string f = "0")
        { return v.ToString(f, System.Globalization.CultureInfo.InvariantCulture); }

        public static string StatusText(SwStoryRecord r)
        {
            // Matching is exact and case-sensitive, so "ok", null or any other code falls to "-".
            switch (r.Status)
            {
                case "OK":
                    return UiLang.T("Pass", "ناجح", "Норма");
                case "WARN":
                    return UiLang.T("Pass (warnings)", "ناجح (تحذيرات)", "Норма (замечания)");
                case "FAIL":
                    return UiLang.T("Fail", "فاشل", "Не проходит");
                default:
                    return "-";
            }
        }

        public static string[] Headers()
        {
            return new string[] {
                UiLang.T("Story", "الطابق", "Этаж"),
                UiLang.T("Level z (m)", "المنسوب z (م)", "Отметка z (м)"),
                UiLang.T("L x t (mm)", "الطول × السماكة (مم)", "L x t (мм)"),
                UiLang.T("Curtains", "الطبقات", "Слои"),
                UiLang.T("Vert dia", "قطر رأسي", "Ø верт."),
                UiLang.T("Vert sp", "تباعد رأسي", "Шаг верт."),
                UiLang.T("Horiz dia", "قطر أفقي", "Ø гориз."),
                UiLang.T("Horiz sp", "تباعد أفقي", "Шаг гориз."),
                UiLang.T("BE bars", "أسياخ الطرف", "Стержни края"),
                UiLang.T("BE dia", "قطر الطرف", "Ø края"),
                UiLang.T("BE len (mm)", "طول الطرف (مم)", "Длина края (мм)"),
                UiLang.T("Tie dia", "قطر الكانة", "Ø хомута"),
                UiLang.T("Tie sp", "تباعد الكانات", "Шаг хомутов"),
                UiLang.T("rho v / h", "ρ رأسي / أفقي", "ρ верт. / гориз."),
                UiLang.T("D/C P-M", "نسبة P-M", "D/C P-M"),
                UiLang.T("D/C shear", "نسبة القص", "D/C сдвиг"),
                UiLang.T("D/C boundary", "نسبة الطرف", "D/C край"),
                UiLang.T("Status", "الحالة", "Статус"),
                UiLang.T("Steel (kg)", "الحديد (كجم)", "Сталь (кг)"),
                UiLang.T("kg/m3", "كجم/م3", "кг/м3"),
            };
        }

        /// <summary>One display row per story plus the region totals row.</summary>
        public static System.Collections.Generic.List<string[]> Rows(SwPierRecord p)
        {
            var rows = new System.Collections.Generic.List<string[]>();
            // A null pier yields an empty list with no totals row.
            if (p == null) return rows;
            double totalSteel = 0, totalConc = 0;

            foreach (var st in p.Stories)
            {
                var row = new string[ColCount];
                var w = st.Provided;
                var res = st.Result;
                // The trailing " *" flags stories whose reinforcement was edited by hand.
                row[ColStory] = st.Name + (st.Edited ? " *" : "");
                row[ColLevel] = N(st.ZLo, "0.00") + " - " + N(st.ZHi, "0.00");

                // Such a row keeps only story, level and status, and adds nothing to the totals.
                if (w == null || res == null || st.Geo == null)
                {
                    // no design because no demand - not a failure
                    row[ColStatus] = UiLang.T("no demand", "لا توجد قوى", "нет усилий");
                    rows.Add(row);
                    continue;
                }

                double av = SwProvided.BarArea(w.DiaV);
                double ah = SwProvided.BarArea(w.DiaH);
                // steel ratio: curtains x bar area / (thickness x spacing)
                double rhoV = w.Curtains * av / (st.Geo.T * w.SpV);
                double rhoH = w.Curtains * ah / (st.Geo.T * w.SpH);
                // Provided boundary area is bar count times one bar's area; it is compared against
                // the required area in the D/C boundary column.
                double beSteel = w.BeBars * SwProvided.BarArea(w.BeDia);

                row[ColSize] = N(st.Geo.Lw, "0") + " x " + N(st.Geo.T, "0");
                row[ColCurtains] = w.Curtains.ToString(System.Globalization.CultureInfo.InvariantCulture);
                row[ColDiaV] = N(w.DiaV, "0");
                row[ColSpV] = N(w.SpV, "0");
                row[ColDiaH] = N(w.DiaH, "0");
                row[ColSpH] = N(w.SpH, "0");
                row[ColBeBars] = w.BeBars.ToString(System.Globalization.CultureInfo.InvariantCulture);
                row[ColBeDia] = N(w.BeDia, "0");
                row[ColBeLen] = N(w.BeLen, "0");
                row[ColTieDia] = N(w.TieDia, "0");
                row[ColTieSp] = N(w.TieSp, "0");
                row[ColRho] = N(rhoV, "0.0000") + " / " + N(rhoH, "0.0000");
                row[ColDcPm] = N(res.DcPm, "0.000");
                row[ColDcV] = N(res.DcShear, "0.000");
                row[ColDcBe] = BoundaryRatioText(res.BeAsReq, beSteel);
                row[ColStatus] = StatusText(st);
                // Without quantities the steel and kg/m3 cells stay blank and the story adds no
                // steel or concrete to the totals.
                if (st.Qty != null)
                {
                    row[ColSteel] = N(st.Qty.Steel, "0.0");
                    row[ColKgM3] = N(st.Qty.KgPerM3, "0.0");
                    totalSteel += st.Qty.Steel;
                    totalConc += st.Qty.Concrete;
                }
                rows.Add(row);
            }

            // region totals: kg/m3 of the whole wall, computed on the sums
            var total = new string[ColCount];
            total[ColStory] = UiLang.T("TOTAL", "المجموع", "Итого");
            total[ColSize] = N(p.LwMm, "0") + " x " + N(p.TMm, "0");
            total[ColSteel] = N(totalSteel, "0.0");
            // The ratio is taken on the summed steel and concrete, not averaged over stories; the
            // 1e-12 guard shows 0.0 when no concrete was counted.
            total[ColKgM3] = N(totalConc > 1e-12 ? totalSteel / totalConc : 0.0, "0.0");
            rows.Add(total);
            return rows;
        }

        /// <summary>Boundary reinforcement ratio - required/provided.</summary>
        public static double BoundaryRatio(double asReq, double asProv)
        {
            // No requirement gives 0 whatever is provided; a requirement with nothing provided
            // gives infinity.
            if (asReq <= 0.0) return 0.0;
            return asProv <= 0.0 ? double.PositiveInfinity : asReq / asProv;
        }

        private static string BoundaryRatioText(double asReq, double asProv)
        {
            if (asReq <= 0.0) return "-";
            double r = BoundaryRatio(asReq, asProv);
            // Infinity is shown as ">9.99"; otherwise, for example, asReq 500 and asProv 400 show
            // "1.250".
            return double.IsInfinity(r) ? ">9.99" : N(r, "0.000");
        }

        /// <summary>
        /// Set one editable cell of a story's provided reinforcement. The
        /// detailer's entry path for every detailing column. Pure: no
        /// UI, no model allocation. Returns false (and changes nothing) for
        /// missing data, an unknown column or a negative value.
        /// </summary>
        public static bool ApplyEdit(SwPierRecord p, SwStoryRecord r, int col, double v)
        {
            // Negative values are rejected outright.
            if (p == null || r == null || r.Provided == null || v < 0.0) return false;
            // Only columns Curtains through TieSp (3 to 12) are editable; rho, D/C, status and
            // quantity columns are derived.
            if (col < ColCurtains || col > ColTieSp) return false;
            var w = SwModel.Clone(r.Provided);
            switch (col)
            {
                // The value is truncated, then clamped to 1..2: 3.7 becomes 3 and then 2; 0.5
                // becomes 0 and then 1.
                case ColCurtains: w.Curtains = Math.Max(1, Math.Min(2, (int)v)); break;
                case ColDiaV: w.DiaV = v; break;
                // Spacings are held at 1 or more, which keeps the rho division in Rows off zero
                // for edited layouts.
                case ColSpV: w.SpV = Math.Max(v, 1.0); break;
                case ColDiaH: w.DiaH = v; break;
                case ColSpH: w.SpH = Math.Max(v, 1.0); break;
                // Bar counts are truncated, so 4.9 is stored as 4.
                case ColBeBars: w.BeBars = (int)v; break;
                case ColBeDia: w.BeDia = v; break;
                case ColBeLen: w.BeLen = v; break;
                case ColTieDia: w.TieDia = v; break;
                case ColTieSp: w.TieSp = Math.Max(v, 1.0); break;
            }
            // boundary steel without a boundary length is meaningless
            if (w.BeBars > 0 && w.BeLen <= 0.0) w.BeLen = Math.Max(p.TMm, 200.0);
            // 0 bars per side means no boundary element at all - zero the
            // length too so the displayed BE columns agree with the verdict
            if (w.BeBars == 0) w.BeLen = 0.0;
            // The boundary-length adjustments run before SetEdit, so the stored layout already
            // satisfies them: 4 bars with length 0 on a 250 mm wall get 250, on a 150 mm wall get
            // 200, and 0 bars always give length 0.
            SwModel.SetEdit(p, r, w);
            return true;
        }
    }
}
