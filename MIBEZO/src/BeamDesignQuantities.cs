/*
 * Turns the designer's longitudinal bars and stirrups into a bar-weight schedule and a
 * tab-separated clipboard text. Build walks both bar lists, merges lengths into a map keyed by
 * category and diameter through Add, and sorts the rows. Add recomputes each row's weight from the
 * running total length. TotalWeightKg sums the rows' weights, and ToClipboardText writes the rows,
 * a header and a total line with that sum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MIBEZO
{
    /// <summary>Bar-weight quantities for the designer. Geometry length comes from the exact 3D polylines
    /// (<see cref="BeamBentBarGeometry"/>); the unit weight follows the standard relation
    /// W[kg/m] = D[mm]²/162 (D in mm) — e.g. 10 mm ≈ 0.62, 16 mm ≈ 1.58, 25 mm ≈ 3.86 kg/m.
    /// Stirrup legs are counted by chord length.</summary>
    public static class BeamDesignQuantities
    {
        /// <summary>Unit weight in kg per meter of a round deformed bar of the given diameter (mm).</summary>
        public static double UnitWeightKgPerM(int diameterMm)
        {
            // Zero or negative diameters give no weight, so Add never sees them contribute.
            if (diameterMm <= 0) return 0.0;
            // The second factor is cast to double so the product is taken in floating point rather
            // than as an int.
            return (diameterMm * (double)diameterMm) / 162.0;
        }

        /// <summary>Builds the quantity rows (one per bar group: kind + diameter) for the current designer.</summary>
        public static List<BeamQuantityRow> Build(BeamDesignerForm d)
        {
            var rows = new List<BeamQuantityRow>();
            if (d == null) return rows;
            // Nothing to schedule when both counts are non-positive; an empty list is returned
            // rather than null.
            if (d.ReinforcementBarNumber <= 0 && !(d.stirrupsNumber > 0)) return rows;

            var map = new Dictionary<string, BeamQuantityRow>();

            // Bar and stirrup arrays are read from index 1 up to their counts inclusive.
            for (int i = 1; i <= d.ReinforcementBarNumber; i++)
            {
                ReinforcementBars bar = d.ReinforcementBar[i];
                if (bar == null || bar.PointNumbers < 2) continue;
                double len = BeamBentBarGeometry.PolylineLength3D(bar);        // exact geometry
                if (len < 1e-6) continue;
                // A layer with a non-positive Number is still counted as one bar, so its length is
                // not lost.
                int bars = bar.Number > 0 ? bar.Number : 1;                     // number of bars this layer
                string cat = CategoryLongitudinal(bar.Kind, Myglobals.TheLanguage);
                Add(map, cat, bar.Diameter, bars, len * bars, "");
            }

            for (int i = 1; i <= d.stirrupsNumber; i++)
            {
                Stirrups st = d.Stirrup[i];
                if (st == null || st.PointNumbers < 2) continue;
                // chord-sum of the real polyline (all legs, hooks excluded)
                double sum = 0.0;
                // Sums the straight chords between consecutive points; PointNumbers points give
                // PointNumbers-1 legs.
                for (int k = 1; k < st.PointNumbers; k++)
                {
                    double dx = st.PointXR[k + 1] - st.PointXR[k];
                    double dy = st.PointYR[k + 1] - st.PointYR[k];
                    double dz = st.PointZR[k + 1] - st.PointZR[k];
                    sum += Math.Sqrt(dx*dx + dy*dy + dz*dz);
                }
                // Example: width 0.30, height 0.50 and every cover 0.04 give innerW 0.22, innerH
                // 0.42 and a sum of 1.28 before the hook allowance.
                if (sum < 1e-6)
                {
                    // stirrups without a usable polyline → clear-perimeter estimate
                    int sp = st.InSpan;
                    // The span index is clamped to 1..Spans; if it still falls outside an array,
                    // Safe reads 0 for that dimension.
                    if (sp < 1) sp = 1;
                    if (sp > d.Spans) sp = d.Spans;
                    double bw = Safe(d.SpanWidth, sp), bh = Safe(d.SpanHeight, sp);
                    double cL = Safe(d.SpanCoverLeft, sp), cR = Safe(d.SpanCoverRight, sp);
                    double cT = Safe(d.SpanCoverTop, sp), cB = Safe(d.SpanCoverBottom, sp);
                    double innerW = Math.Max(0.0, bw - cL - cR);
                    double innerH = Math.Max(0.0, bh - cT - cB);
                    sum = 2.0 * (innerW + innerH);
                }
                // + the hook allowance
                sum += BeamStirrupFabrication.HookAllowanceM(st.Diameter);
                string cat = CategoryStirrup(Myglobals.TheLanguage);
                // Each stirrup entry adds exactly one bar to its row, whatever its length.
                Add(map, cat, st.Diameter, 1, sum, "");
            }

            rows.AddRange(map.Values);
            // Rows come out grouped by category text, then by increasing diameter.
            rows.Sort(CompareRows);
            return rows;
        }

        public static double TotalWeightKg(IEnumerable<BeamQuantityRow> rows)
        {
            if (rows == null) return 0.0;
            double s = 0.0;
            foreach (var r in rows) s += r.WeightKg;
            // Row weights are already rounded to two places, so the total is a sum of rounded
            // values.
            return Math.Round(s, 2);
        }

        public static string ToClipboardText(IEnumerable<BeamQuantityRow> rows, int language)
        {
            var sb = new StringBuilder();
            if (language == 1)
                sb.AppendLine("\u0627\u0644\u0635\u0646\u0641\t\u0627\u0644\u0642\u0637\u0631 \u0645\u0645\t\u0627\u0644\u0639\u062f\u062f\t\u0627\u0644\u0637\u0648\u0644 \u0645\t\u0627\u0644\u0648\u0632\u0646 \u0643\u063a");
            else if (language == 2)
                sb.AppendLine("Тип\tØ мм\tКол-во\tДлина м\tМасса кг");
            else
                sb.AppendLine("Category\tDiam mm\tBars\tLength m\tWeight kg");
            // Invariant culture keeps a dot as the decimal separator whatever the machine's
            // locale.
            var inv = CultureInfo.InvariantCulture;
            foreach (var r in rows)
                sb.Append(r.Category).Append('\t').Append(r.DiameterMm).Append('\t').Append(r.Bars).Append('\t')
                  .Append(r.TotalLengthM.ToString("0.###", inv)).Append('\t')
                  .Append(r.WeightKg.ToString("0.##", inv)).AppendLine();
            // Three leading tabs place the total label in the fourth column and the total under
            // the weight column.
            sb.Append('\t').Append('\t').Append('\t');
            if (language == 1) sb.Append("\u0627\u0644\u0645\u062c\u0645\u0648\u0639\t");
            else if (language == 2) sb.Append("Итого\t");
            else sb.Append("Total\t");
            sb.Append(TotalWeightKg(rows).ToString("0.##", inv));
            return sb.ToString();
        }

        private static void Add(Dictionary<string, BeamQuantityRow> map, string category, int diam, int bars,
            double lengthM, string note)
        {
            // Entries with no diameter or no positive length are dropped without creating a row.
            if (diam <= 0 || lengthM <= 0.0) return;
            string key = category + "|" + diam;
            BeamQuantityRow row;
            // The first entry for a key creates the row and fixes its note; later notes for the
            // same key are ignored.
            if (!map.TryGetValue(key, out row))
            {
                row = new BeamQuantityRow { Category = category, DiameterMm = diam, Note = note };
                map[key] = row;
            }
            row.Bars += bars;
            // Example: 10 m plus 2.5 m of 16 mm bar gives 12.5 m, and 12.5 × 256/162 ≈ 19.75 kg;
            // the weight is recomputed from the rounded total, not added per entry.
            row.TotalLengthM = Math.Round(row.TotalLengthM + lengthM, 3);
            row.WeightKg = Math.Round(row.TotalLengthM * UnitWeightKgPerM(diam), 2);
        }

        private static string CategoryLongitudinal(int kind, int language)
        {
            // Kind 1 and kind 2 get their own labels; any other kind falls to the generic label.
            // Language 1 and 2 have their own texts, any other value gives English.
            if (kind == 1) return language == 1 ? "\u0637\u0648\u0644\u064a \u0639\u0644\u0648\u064a" : language == 2 ? "Продольная верх" : "Long. top";
            if (kind == 2) return language == 1 ? "\u0637\u0648\u0644\u064a \u0633\u0641\u0644\u064a" : language == 2 ? "Продольная низ" : "Long. bottom";
            return language == 1 ? "\u0637\u0648\u0644\u064a" : language == 2 ? "Продольная" : "Longitudinal";
        }

        private static string CategoryStirrup(int language)
        {
            return language == 1 ? "\u0623\u0633\u0627\u0648\u0631" : language == 2 ? "Хомуты" : "Stirrups";
        }

        private static int CompareRows(BeamQuantityRow a, BeamQuantityRow b)
        {
            // Ordinal comparison orders by character codes, independent of culture.
            int c = string.CompareOrdinal(a.Category, b.Category);
            return c != 0 ? c : a.DiameterMm.CompareTo(b.DiameterMm);
        }

        private static double Safe(double[] arr, int index)
        {
            // A null array or an out-of-range index yields 0 instead of throwing.
            return (arr != null && index >= 0 && index < arr.Length) ? arr[index] : 0.0;
        }
    }
}
