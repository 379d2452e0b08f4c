/*
 * Turns a spectrum file into two parallel lists of periods and accelerations. TryParseFile checks
 * the path, then sends Excel extensions to TryParseExcel and every other file, as text lines, to
 * TryParseLines. Both readers skip a header through LooksLikeHeader and keep rows whose first two
 * fields pass TryNum. Both stop after 500 points and fail when fewer than two remain. SplitLine
 * chooses the separator for each line, and LooksLikeHeader uses both SplitLine and TryNum for its
 * decision.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace MIBEZO
{
    /// <summary>
    /// Parses response-spectrum input from CSV/TXT or from the used range of the first worksheet of an Excel file.
    /// Expected layout: at least two numeric columns — period T and acceleration Sa.
    /// </summary>
    internal static class SpectrumImportParser
    {
        /// <summary>
        /// The out lists are always non-null, even on failure, and error stays null only on
        /// success.
        /// </summary>
        public static bool TryParseFile(string path, out List<double> t, out List<double> sa, out string error)
        {
            t = new List<double>();
            sa = new List<double>();
            error = null;
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                error = "File not found.";
                return false;
            }

            // The extension is lower-cased, so "DATA.XLSX" also reaches Excel, while ".csv",
            // ".txt" or no extension take the text path.
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".xls" || ext == ".xlsx" || ext == ".xlsm")
                return TryParseExcel(path, out t, out sa, out error);

            string[] lines;
            // A read failure such as a locked file becomes the error message instead of an
            // exception.
            try { lines = File.ReadAllLines(path); }
            catch (Exception ex) { error = ex.Message; return false; }
            return TryParseLines(lines, out t, out sa, out error);
        }

        /// <summary>
        /// Values are always added to t and sa together, so the two lists keep equal length and
        /// matching indices.
        /// </summary>
        public static bool TryParseLines(string[] lines, out List<double> t, out List<double> sa, out string error)
        {
            t = new List<double>();
            sa = new List<double>();
            error = null;
            if (lines == null || lines.Length == 0)
            {
                error = "Empty file.";
                return false;
            }

            for (int i = 0; i < lines.Length; i++)
            {
                // Null entries in the array count as blank lines.
                string ln = (lines[i] ?? string.Empty).Trim();
                if (ln.Length == 0 || ln.StartsWith("#") || ln.StartsWith("//")) continue;
                // The header test runs on every line, so a header row anywhere in the file is
                // dropped.
                if (LooksLikeHeader(ln)) continue;

                string[] parts = SplitLine(ln);
                // Rows with a single field are skipped, and columns after the second are ignored.
                if (parts.Length < 2) continue;
                if (!TryNum(parts[0], out double pt)) continue;
                if (!TryNum(parts[1], out double pa)) continue;
                t.Add(pt);
                sa.Add(pa);
                // The 500th accepted pair ends the loop, and any further lines are silently
                // ignored.
                if (t.Count >= 500) break;
            }

            // On failure the lists still hold whatever was read, for example one point.
            if (t.Count < 2)
            {
                error = Myglobals.TheLanguage == 1
                    ? "يلزم نقطتان صالحتان على الأقل (T, Sa)."
                    : "At least two valid (T, Sa) points are required.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a hidden Excel instance with alerts off and opens the workbook read-only, which
        /// is the third Open argument. It then reads the first worksheet's used range as a 1-based
        /// object array, taking T from column 1 and Sa from column 2.
        /// </summary>
        private static bool TryParseExcel(string path, out List<double> t, out List<double> sa, out string error)
        {
            t = new List<double>();
            sa = new List<double>();
            error = null;

            Microsoft.Office.Interop.Excel.Application excelApp = null;
            Microsoft.Office.Interop.Excel.Workbook wb = null;

            try
            {
                excelApp = new Microsoft.Office.Interop.Excel.Application
                {
                    Visible = false,
                    DisplayAlerts = false
                };

                wb = excelApp.Workbooks.Open(path, Type.Missing, true);
                Microsoft.Office.Interop.Excel.Worksheet ws = (Microsoft.Office.Interop.Excel.Worksheet)wb.Worksheets[1];
                Microsoft.Office.Interop.Excel.Range used = ws.UsedRange;
                if (used == null)
                {
                    error = "Empty worksheet.";
                    return false;
                }

                // Value2 of a single-cell range is a scalar rather than an array, so a sheet with
                // one filled cell ends here.
                object[,] v = used.Value2 as object[,];
                if (v == null)
                {
                    error = "Could not read Excel range.";
                    return false;
                }

                int rows = v.GetLength(0);
                int cols = v.GetLength(1);
                int startRow = 1; // 1-based

                if (rows >= 1 && cols >= 2)
                {
                    // The first two cells are joined and tested as one line: "T (s)" and "Sa (g)"
                    // become "T (s) Sa (g)", which contains "sa" and "t", and its first whitespace
                    // field "T" is not numeric, so row 1 is skipped.
                    string h1 = Convert.ToString(v[1, 1]);
                    string h2 = Convert.ToString(v[1, 2]);
                    if (LooksLikeHeader(h1 + " " + h2))
                        startRow = 2;
                }

                for (int r = startRow; r <= rows; r++)
                {
                    // Numeric cells come back as doubles, and Convert.ToString formats them in the
                    // current culture, which TryNum's current-culture fallback reads back.
                    string sT = Convert.ToString(v[r, 1]);
                    if (!TryNum(sT, out double pt)) continue;
                    // Without this guard, a one-column range would index past the array; a null
                    // value fails TryNum, so every row is skipped.
                    string sA = cols >= 2 ? Convert.ToString(v[r, 2]) : null;
                    if (!TryNum(sA, out double pa)) continue;
                    t.Add(pt);
                    sa.Add(pa);
                    if (t.Count >= 500) break;
                }

                if (t.Count < 2)
                {
                    // Unlike the text path, this message is English only.
                    error = "At least two valid (T, Sa) points are required.";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = "Excel import failed: " + ex.Message +
                        (Myglobals.TheLanguage == 1
                            ? " — جرّب تصدير الورقة كـ CSV."
                            : " — try exporting the sheet as CSV.");
                return false;
            }
            finally
            {
                // The finally block runs after each return as well. Close(false) discards changes,
                // and each release sits in its own try, so a failure closing the workbook still
                // lets Excel quit.
                try
                {
                    if (wb != null)
                    {
                        wb.Close(false);
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);
                    }
                }
                catch { }
                try
                {
                    if (excelApp != null)
                    {
                        excelApp.Quit();
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApp);
                    }
                }
                catch { }
            }
        }

        private static string[] SplitLine(string line)
        {
            // Separators are tried in priority order: semicolon, then tab, then comma, then
            // whitespace. A line like "0,1 0,25" has a comma field with inner whitespace, so it
            // falls back to whitespace and splits into "0,1" and "0,25".
            if (line.IndexOf(';') >= 0)
                return line.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (line.IndexOf('\t') >= 0)
                return line.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (line.IndexOf(',') >= 0)
            {
                string[] p = line.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // A comma split giving fewer than two parts is treated as a decimal comma and
                // falls back to whitespace, as is a split whose first two fields hold inner
                // whitespace.
                if (p.Length >= 2 && !Regex.IsMatch(p[0].Trim(), @"\s") && !Regex.IsMatch(p[1].Trim(), @"\s")) return p;
            }
            return Regex.Split(line.Trim(), @"\s+");
        }

        /// <summary>
        /// A keyword alone is not enough: the line's first field must also fail to parse.
        /// "Period;Sa" matches "period" and splits on ';' into "Period", which is not numeric, so
        /// it is a header. "0.1 0.25" contains no keyword and returns false without splitting.
        /// </summary>
        private static bool LooksLikeHeader(string line)
        {
            string l = line.ToLowerInvariant();
            if (l.Contains("period") || l.Contains("time") || l.Contains("accel") ||
                l.Contains("دور") || l.Contains("تسارع") ||
                (l.Contains("sa") && l.Contains("t") && !TryNum(l, out _)))
            {
                string[] p = SplitLine(line);
                if (p.Length >= 1 && !TryNum(p[0], out _)) return true;
            }
            return false;
        }

        private static bool TryNum(string s, out double v)
        {
            v = 0.0;
            // Null, empty and whitespace-only strings fail here, which also covers the null Sa
            // cell passed from a one-column sheet.
            if (string.IsNullOrWhiteSpace(s)) return false;
            // Surrounding whitespace and double quotes are stripped, so a quoted CSV field such as
            // "0.5" reads as 0.5.
            s = s.Trim().Trim('"');
            // Invariant culture is tried first, so "1.5" always reads as 1.5. Current culture is
            // only a fallback for forms like "1,5".
            // NaN and infinities parse as numbers but are no spectrum values, so they are rejected.
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return !double.IsNaN(v) && !double.IsInfinity(v);
            return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v) && !double.IsNaN(v) && !double.IsInfinity(v);
        }
    }
}
