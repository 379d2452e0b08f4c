/*
 * Turns a list of grid lines into the ETABS grid-line table as tab-separated text and puts it on
 * the Windows clipboard. Copy first gives every line a unique ID, writing it back into the
 * caller's objects. Build then places each value in a flat row-major array, using column positions
 * it finds by matching the header names against alias lists. Finally the header and rows are
 * joined with tabs and CRLF line ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Build reads Kind as 0 for an X line at X1, 1 for a Y line at Y1, and 2 for a general line
    /// from (X1,Y1) to (X2,Y2).
    /// </summary>
    internal sealed class EtabsGridInput
    {
        public int Kind;
        public string Id;
        public double X1, Y1, X2, Y2;
    }

    internal static class EtabsGridTable
    {
        public const string TableKey = "Grid Definitions - Grid Lines";
        public static readonly string[] DefaultKeys = {
            "Name", "LineType", "ID", "Ordinate", "Angle", "X1", "Y1", "X2", "Y2", "BubbleLoc", "Visible"
        };
        /// <summary>
        /// Each alias list names one logical column; Find matches them against trimmed header
        /// names, ignoring case.
        /// </summary>
        private static readonly string[] AName = { "Name", "GridSys", "GridSystem", "Grid System", "Grid System Name" };
        private static readonly string[] AType = { "LineType", "Line Type", "Grid Line Type", "GridLineType", "Type" };
        private static readonly string[] AId = { "ID", "Grid ID", "GridID", "Grid Line ID", "Label" };
        private static readonly string[] AOrd = { "Ordinate", "Coordinate" };
        private static readonly string[] ABub = { "BubbleLoc", "Bubble Loc", "Bubble Location", "BubbleLocation" };

        public static string Num(double v)
        {
            // Snaps floating-point noise to zero; the format gives at most ten decimals, so 2.5
            // prints "2.5" and 1/3 prints "0.3333333333".
            if (Math.Abs(v) < 1e-12) v = 0.0;
            return v.ToString("0.##########", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the index of the first header field that equals any alias, or -1 when the fields
        /// are null or nothing matches.
        /// </summary>
        private static int Find(string[] fields, params string[] aliases)
        {
            if (fields == null) return -1;
            for (int i = 0; i < fields.Length; i++)
            {
                string a = (fields[i] ?? string.Empty).Trim();
                for (int j = 0; j < aliases.Length; j++)
                    if (string.Equals(a, aliases[j], StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        /// <summary>
        /// Y1, X2, Y2, bubble and visibility columns are optional; Build leaves any missing column
        /// out.
        /// </summary>
        public static bool HasRequired(string[] fields)
        {
            return Find(fields, AName) >= 0 && Find(fields, AType) >= 0 &&
                   Find(fields, AId) >= 0 && Find(fields, "X1") >= 0 && Find(fields, AOrd) >= 0;
        }

        /// <summary>
        /// Quotes are stripped, blank IDs become the kind letter plus the 1-based position, and
        /// matching is case-insensitive: "A", "a", and a blank Y line third become "A", "a_2",
        /// "Y3".
        /// </summary>
        public static void MakeUniqueIds(IList<EtabsGridInput> lines)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < lines.Count; i++)
            {
                string s = (lines[i].Id ?? string.Empty).Replace("\"", "").Trim();
                if (s.Length == 0) s = (lines[i].Kind == 0 ? "X" : lines[i].Kind == 1 ? "Y" : "G") + (i + 1);
                string uniq = s; int n = 2;
                // If a suffixed name such as "A_2" is already taken, the counter keeps rising
                // until a free one is found.
                while (!seen.Add(uniq)) { uniq = s + "_" + n; n++; }
                lines[i].Id = uniq;
            }
        }

        public static string TypeText(int kind)
        {
            if (kind == 0) return "X (Cartesian)";
            if (kind == 1) return "Y (Cartesian)";
            return "General (Cartesian)";
        }

        public static string BubbleText(int kind) { return kind == 0 ? "End" : "Start"; }

        public static string[] Build(string[] fields, string gridSystem, IList<EtabsGridInput> lines)
        {
            // Cell (r, c) sits at r * width + c; cells that are never filled stay empty, so their
            // tab slots remain blank.
            int width = fields.Length; var data = new string[width * lines.Count];
            for (int i = 0; i < data.Length; i++) data[i] = string.Empty;
            int iName = Find(fields, AName), iType = Find(fields, AType), iId = Find(fields, AId), iOrd = Find(fields, AOrd);
            int iX1 = Find(fields, "X1"), iY1 = Find(fields, "Y1"), iX2 = Find(fields, "X2"), iY2 = Find(fields, "Y2");
            int iBub = Find(fields, ABub), iVis = Find(fields, "Visible");
            for (int r = 0; r < lines.Count; r++)
            {
                EtabsGridInput gl = lines[r]; int o = r * width;
                if (iName >= 0) data[o + iName] = gridSystem;
                if (iType >= 0) data[o + iType] = TypeText(gl.Kind);
                if (iId >= 0) data[o + iId] = gl.Id;
                // X and Y lines fill only Ordinate, while general lines fill the four endpoint
                // columns and leave Ordinate empty.
                if (gl.Kind == 0 && iOrd >= 0) data[o + iOrd] = Num(gl.X1);
                if (gl.Kind == 1 && iOrd >= 0) data[o + iOrd] = Num(gl.Y1);
                if (gl.Kind == 2)
                {
                    if (iX1 >= 0) data[o + iX1] = Num(gl.X1);
                    if (iY1 >= 0) data[o + iY1] = Num(gl.Y1);
                    if (iX2 >= 0) data[o + iX2] = Num(gl.X2);
                    if (iY2 >= 0) data[o + iY2] = Num(gl.Y2);
                }
                // Bubble is "End" for X lines and "Start" for every other kind.
                if (iBub >= 0) data[o + iBub] = BubbleText(gl.Kind);
                if (iVis >= 0) data[o + iVis] = "Yes";
            }
            return data;
        }
    }

    /// <summary>
    /// The grid lines as the ETABS table <see cref="EtabsGridTable.TableKey"/> on the clipboard:
    /// a header row of <see cref="EtabsGridTable.DefaultKeys"/>, then one tab-separated row a line.
    /// </summary>
    internal static class EtabsGridClipboard
    {
        public static string Copy(string gridSystem, IList<EtabsGridInput> lines)
        {
            EtabsGridTable.MakeUniqueIds(lines);
            string[] keys = EtabsGridTable.DefaultKeys;
            string[] data = EtabsGridTable.Build(keys, gridSystem, lines);
            // Copy uses the default header, so every column Build looks for is present.
            var text = new StringBuilder(string.Join("\t", keys)).Append("\r\n");
            for (int r = 0; r < lines.Count; r++)
                text.Append(string.Join("\t", data, r * keys.Length, keys.Length)).Append("\r\n");
            // The returned string is the same text that was placed on the clipboard.
            Clipboard.SetText(text.ToString());
            return text.ToString();
        }
    }
}
