/*
 * Builds one HTML page of steel design results in memory and writes it to the given path, doing
 * nothing when the path is null or empty. Write sets the page language and text direction from
 * Myglobals.TheLanguage and emits a fixed header and style. It then passes each frame result to
 * Member, which adds a summary table, an optional table of limit lines and an optional list of
 * notes. Member calls Axis for each effective-length row. All text goes through Esc, and numbers
 * are formatted with the invariant culture, so decimals use a point in every UI language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MIBEZO.SteelDesign
{
    /// <summary>Writes the steel design results as an HTML report.</summary>
    public static class SteelDesignReport
    {
        private static readonly IFormatProvider Inv = CultureInfo.InvariantCulture;

        public static void Write(string path, IList<SteelFrameResult> members)
        {
            if (string.IsNullOrEmpty(path)) return;
            // Language 1 is Arabic and also switches the page to right-to-left; 2 is Russian; any
            // other value falls back to English.
            bool ar = Myglobals.TheLanguage == 1;
            string code = Myglobals.TheLanguage == 1 ? "ar"
                        : Myglobals.TheLanguage == 2 ? "ru" : "en";
            StringBuilder sb = new StringBuilder();
            sb.Append("<!DOCTYPE html><html lang=\"").Append(code).Append("\" dir=\"")
              .Append(ar ? "rtl" : "ltr").Append("\"><head>");
            sb.Append("<meta charset=\"utf-8\"><title>").Append(Esc(SteelDesignText.Title)).Append("</title>");
            sb.Append("<style>body{font-family:Segoe UI,Tahoma,sans-serif;margin:24px;color:#1a1a1a}");
            sb.Append("h1{font-size:20px}h2{font-size:16px;margin-top:28px}");
            sb.Append("table{border-collapse:collapse;margin:8px 0 16px}td,th{border:1px solid #ccc;padding:4px 8px;vertical-align:top}");
            sb.Append("th{background:#f3f3f3;text-align:start}.note{color:#444;font-size:13px}</style></head><body>");
            sb.Append("<h1>").Append(Esc(SteelDesignText.Title)).Append("</h1>");
            sb.Append("<p class=\"note\">").Append(Esc(SteelDesignText.CodesHidden)).Append("</p>");
            // A null or empty list still produces a complete page with a single no-report
            // paragraph.
            if (members == null || members.Count == 0)
            {
                sb.Append("<p>").Append(Esc(SteelDesignText.NoReport)).Append("</p>");
            }
            else
            {
                for (int i = 0; i < members.Count; i++)
                    Member(sb, members[i]);
            }
            sb.Append("</body></html>");
            // The page is written in one call with UTF8Encoding(true), which puts a byte order
            // mark before the text; an existing file is overwritten.
            System.IO.File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
        }

        private static void Member(StringBuilder sb, SteelFrameResult frame)
        {
            // Null frames are skipped. A frame without a design result still gets its heading,
            // section row and an empty status cell, but no detail rows, limits or notes.
            if (frame == null) return;
            SteelDesignResult d = frame.Design;
            sb.Append("<h2>").Append(Esc(frame.FrameName)).Append("</h2>");
            sb.Append("<table><tr><th>").Append(Esc(Word("Section", "المقطع", "Сечение")))
              .Append("</th><td>").Append(Esc(frame.SectionName)).Append("</td></tr>");
            sb.Append("<tr><th>").Append(Esc(Word("Status", "الحالة", "Состояние")))
              .Append("</th><td>").Append(Esc(d == null ? "" : SteelDesignText.Status(d.Status))).Append("</td></tr>");
            if (d != null)
            {
                sb.Append("<tr><th>").Append(Esc(Word("Governing check", "التحقق الحاكم", "Определяющая проверка")))
                  .Append("</th><td>").Append(Esc(d.Clause)).Append("</td></tr>");
                sb.Append("<tr><th>").Append(Esc(Word("Ratio", "النسبة", "Коэффициент")))
                  .Append("</th><td>").Append(d.Ratio.ToString("0.###", Inv)).Append("</td></tr>");
                sb.Append("<tr><th>").Append(Esc(Word("Combination", "التركيب", "Сочетание")))
                  .Append("</th><td>").Append(Esc(d.Combo)).Append("</td></tr>");
                // Only a strictly positive GovP is labelled tension, so zero shows as compression.
                // The value goes from N to kN by dividing by 1000, e.g. −94005 N prints as
                // −94.005.
                string axis = d.GovP > 0 ? Word("tension", "شد", "растяжение")
                                         : Word("compression", "ضغط", "сжатие");
                sb.Append("<tr><th>").Append(Esc(Word("Axial (kN, tension positive)", "المحوري (kN، الشد موجب)", "Осевая (kN, растяжение положительно)")))
                  .Append("</th><td>").Append((d.GovP / 1000.0).ToString("0.###", Inv)).Append(" ")
                  .Append(Esc(axis)).Append("</td></tr>");
                // The rz row appears only for a positive RzUsed, converted from m to mm and
                // followed by the library or calculated word.
                if (d.RzUsed > 0)
                {
                    sb.Append("<tr><th>r<sub>z</sub> (mm)</th><td>")
                      .Append((d.RzUsed * 1000.0).ToString("0.###", Inv)).Append(" — ")
                      .Append(Esc(d.RzFromLibrary ? SteelDesignText.RzLibraryWord
                                                  : SteelDesignText.RzCalcWord))
                      .Append("</td></tr>");
                }
                // Gap and connector spacing rows appear for built-up members only. An assumed
                // spacing gets the SPACING_ASSUMED note text beside its value.
                if (d.BuiltUp)
                {
                    sb.Append("<tr><th>").Append(Esc(Word("Back-to-back gap (mm)", "الفجوة ظهرًا لظهر (mm)", "Зазор спинка к спинке (mm)")))
                      .Append("</th><td>").Append((d.GapUsed * 1000.0).ToString("0.###", Inv)).Append("</td></tr>");
                    sb.Append("<tr><th>").Append(Esc(Word("Connector spacing (m)", "تباعد الوصلات (m)", "Шаг связей (m)")))
                      .Append("</th><td>").Append(d.ConnectorSpacingUsed.ToString("0.###", Inv));
                    if (d.SpacingAssumed) sb.Append(" — ").Append(Esc(SteelDesignText.Note("SPACING_ASSUMED")));
                    sb.Append("</td></tr>");
                }
                if (!string.IsNullOrEmpty(d.ConnectionUsed))
                {
                    sb.Append("<tr><th>").Append(Esc(SteelDesignText.AngleConnectionLabel))
                      .Append("</th><td>").Append(Esc(ConnectionWord(d.ConnectionUsed))).Append("</td></tr>");
                }
                Axis(sb, "2", d.K22Used, d.LcrY, d.LcrYFrom, d.LcrYIsFactor, d.Kl22);
                Axis(sb, "3", d.K33Used, d.LcrZ, d.LcrZFrom, d.LcrZIsFactor, d.Kl33);
                // The Lb row uses the same source lookup as the axis rows, with the factor flag
                // always false.
                sb.Append("<tr><th>Lb (m)</th><td>").Append(d.LbUsed.ToString("0.###", Inv))
                  .Append(" — ").Append(Esc(SteelDesignText.LcrSource(d.LbFrom, false))).Append("</td></tr>");
                // The KL/r row appears only for a positive value and is printed to two decimals.
                if (d.GoverningSlenderness > 0)
                {
                    sb.Append("<tr><th>KL/r</th><td>").Append(d.GoverningSlenderness.ToString("0.##", Inv))
                      .Append("</td></tr>");
                }
            }
            sb.Append("</table>");
            if (d != null && d.Limits != null && d.Limits.Count > 0)
            {
                sb.Append("<table><tr><th>").Append(Esc(Word("Check", "التحقق", "Проверка")))
                  .Append("</th><th>").Append(Esc(Word("Demand", "الطلب", "Усилие")))
                  .Append("</th><th>").Append(Esc(Word("Capacity", "المقاومة", "Несущая способность")))
                  .Append("</th><th>").Append(Esc(Word("Ratio", "النسبة", "Коэффициент")))
                  .Append("</th></tr>");
                // Null lines are skipped. Demand, capacity and ratio are printed as stored, with
                // no unit conversion, to at most three decimals.
                for (int i = 0; i < d.Limits.Count; i++)
                {
                    SteelLimitLine l = d.Limits[i];
                    if (l == null) continue;
                    sb.Append("<tr><td>").Append(Esc(l.Clause)).Append("</td><td>")
                      .Append(l.Demand.ToString("0.###", Inv)).Append("</td><td>")
                      .Append(l.Capacity.ToString("0.###", Inv)).Append("</td><td>")
                      .Append(l.Ratio.ToString("0.###", Inv)).Append("</td></tr>");
                }
                sb.Append("</table>");
            }
            if (d != null && d.NoteKeys != null && d.NoteKeys.Count > 0)
            {
                sb.Append("<ul class=\"note\">");
                for (int i = 0; i < d.NoteKeys.Count; i++)
                    sb.Append("<li>").Append(Esc(SteelDesignText.Note(d.NoteKeys[i]))).Append("</li>");
                sb.Append("</ul>");
            }
        }

        /// <summary>
        /// One row per axis: K, critical length and K·L in metres, then the source text.
        /// SteelDesignText.LcrSource builds that text from both the provenance string and the
        /// factor flag.
        /// </summary>
        private static void Axis(StringBuilder sb, string axis, double k, double lcr,
            string from, bool factor, double kl)
        {
            sb.Append("<tr><th>Lcr ").Append(axis).Append("</th><td>K=")
              .Append(k.ToString("0.###", Inv)).Append(", L=").Append(lcr.ToString("0.###", Inv))
              .Append(" m, KL=").Append(kl.ToString("0.###", Inv))
              .Append(" m — ").Append(Esc(SteelDesignText.LcrSource(from, factor)))
              .Append("</td></tr>");
        }

        /// <summary>
        /// Maps the three known connection codes to their labels; any other code is printed as it
        /// is, and null becomes empty.
        /// </summary>
        private static string ConnectionWord(string code)
        {
            if (code == "OneLegSpace") return SteelDesignText.ConnSpace;
            if (code == "Principal") return SteelDesignText.ConnPrincipal;
            if (code == "OneLegPlanar") return SteelDesignText.ConnPlanar;
            return code ?? "";
        }

        private static string Word(string en, string ar, string ru)
        {
            return UiLang.T(en, ar, ru);
        }

        /// <summary>
        /// Replaces &amp; first, so the ampersands in the &amp;lt; and &amp;gt; entities added
        /// afterwards are not escaped again; null and empty both give an empty string.
        /// </summary>
        private static string Esc(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }
    }
}
