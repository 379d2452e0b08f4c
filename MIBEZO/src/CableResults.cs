using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DRADEREX.Analysis;

namespace MIBEZO
{
    /// <summary>
    /// Registry of cable results, one per load pattern and one per load combination.
    /// Can be persisted to, and restored from, a text companion file next to the model.
    /// </summary>
    public static class CableResults
    {
        // key = case/combo name, value = per-end result for ONE load pattern/combination.
        // Case-insensitive to match ETABS naming.
        static readonly Dictionary<string, CableCaseResult> pats =
            new Dictionary<string, CableCaseResult>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Kept apart from pats so a pattern and a combination may share a name; Get and Names pick
        /// the map by the combo flag.
        /// </summary>
        static readonly Dictionary<string, CableCaseResult> combos =
            new Dictionary<string, CableCaseResult>(StringComparer.OrdinalIgnoreCase);

        // Load-level warnings collected across every pattern.
        static readonly List<string> warnings = new List<string>();

        /// <summary>Drops every stored result and warning.</summary>
        public static void Clear()
        {
            // Warnings are cleared with the results because they describe the same analysis run.
            pats.Clear();
            combos.Clear();
            warnings.Clear();
        }

        /// <summary>
        /// Stores one case or combination result. A case and a combination of the
        /// same name are distinct keys; each name resolves wholly to one of the two
        /// maps, never both.
        /// </summary>
        public static void Put(CableCaseResult r)
        {
            (r.IsCombination ? combos : pats)[r.Name ?? ""] = r;
        }

        /// <summary>
        /// Returns the result for a name, or null if absent. <paramref name="combo"/>
        /// selects which map is consulted.
        /// </summary>
        public static CableCaseResult Get(string name, bool combo)
        {
            CableCaseResult r;
            // A null name is looked up as the empty key, matching how Put stores a result with a
            // null Name.
            return (combo ? combos : pats).TryGetValue(name ?? "", out r) ? r : null;
        }

        /// <summary>Adds a load-level warning, deduplicated so the same advisory is
        /// not repeated for every pattern.</summary>
        public static void AddWarning(string w)
        {
            // Linear Contains is fine here because the list holds only distinct advisories;
            // comparison is ordinal and case-sensitive, unlike the name maps.
            if (!warnings.Contains(w)) warnings.Add(w);
        }

        /// <summary>Returns a snapshot of the collected load-level warnings.</summary>
        public static List<string> Warnings() { return new List<string>(warnings); }

        /// <summary>
        /// Returns a copy of the keys, so callers may Put or Clear while iterating it.
        /// </summary>
        public static List<string> Names(bool combo)
        {
            return new List<string>((combo ? combos : pats).Keys);
        }

        // ------------------------------------------------------------------
        // Persistence: a self-describing text companion
        // ("<model-without-ext>CableResults") written next to the model, so a
        // saved model can be re-hydrated without running the analysis again.
        // ------------------------------------------------------------------
        const string FileTag = "CABLE_RESULTS_v1";
        /// <summary>
        /// Invariant culture keeps "1.5" from being written as "1,5" on a machine with a comma
        /// decimal separator, which would not parse back.
        /// </summary>
        static readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        /// <summary>Companion path derived from the model path by string manipulation:
        /// 'C:\x\B3.edb' -> 'C:\x\B3CableResults'. Only the last extension is removed.</summary>
        public static string CompanionPath(string modelFile)
        {
            if (string.IsNullOrEmpty(modelFile)) return null;
            // Only the last dot counts, so 'C:\a.b\model' has its folder name cut: the result is
            // 'C:\aCableResults'.
            int dot = modelFile.LastIndexOf('.');
            return (dot >= 0 ? modelFile.Substring(0, dot) : modelFile) + "CableResults";
        }

        /// <summary>Writes the companion for the current model. Deletes a stale file
        /// instead when there is nothing to record.</summary>
        public static void SaveCompanion(string modelFile)
        {
            string path = CompanionPath(modelFile);
            if (string.IsNullOrEmpty(path)) return;

            // With nothing to record the companion is removed rather than written empty, so a
            // later load cannot restore results from an earlier run.
            if (pats.Count == 0 && combos.Count == 0 && warnings.Count == 0)
            {
                try { if (File.Exists(path)) File.Delete(path); }
                catch { /* best effort: a stale file is re-validated on load anyway */ }
                return;
            }

            // StreamWriter overwrites any existing file; an IO failure here propagates to the
            // caller, unlike the delete above.
            using (StreamWriter sw = new StreamWriter(path))
            {
                sw.WriteLine(FileTag);
                // Load-level warnings travel with the model too, not just for the
                // session that produced them.
                sw.WriteLine(warnings.Count.ToString(Ci));
                // Null warnings are written as empty lines so the count stays in step with the
                // lines; LoadCompanionCore skips them again.
                for (int i = 0; i < warnings.Count; i++) sw.WriteLine(warnings[i] ?? "");
                var all = new List<CableCaseResult>();
                // Patterns are written before combinations; IsCombination inside each record, not
                // this order, decides which map it returns to on load.
                foreach (var kv in pats) all.Add(kv.Value);
                foreach (var kv in combos) all.Add(kv.Value);
                sw.WriteLine(all.Count.ToString(Ci));
                for (int c = 0; c < all.Count; c++) WriteCase(sw, all[c]);
            }
        }

        /// <summary>Loads the companion for the current model, if any. Failure leaves
        /// the stores empty — this is a cache, never ground truth.</summary>
        public static void LoadCompanion(string modelFile)
        {
            // Clearing first means a missing or unrecognised file leaves no results from the
            // previous model.
            Clear();
            string path = CompanionPath(modelFile);
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;

            // Any exception, including one thrown while reading a truncated file, empties the
            // store again, so the load is all-or-nothing.
            try { LoadCompanionCore(path); }
            catch (Exception) { Clear(); }  // never leave a partial/corrupt store
        }

        static void LoadCompanionCore(string path)
        {
            using (StreamReader sr = new StreamReader(path))
            {
                string tag = sr.ReadLine();
                // The tag is compared after trimming, so trailing spaces or a stray CR on the
                // first line are tolerated; any other first line means the file is ignored.
                if (tag == null || !string.Equals(tag.Trim(), FileTag, StringComparison.Ordinal))
                    return;  // unrecognised file: stay empty

                // An unparsable or missing count reads as 0, so the loop is simply skipped.
                int wn = ParseInt(sr.ReadLine());
                for (int i = 0; i < wn; i++)
                {
                    string w = sr.ReadLine();
                    if (!string.IsNullOrEmpty(w)) warnings.Add(w);
                }

                // The case count follows the warning lines; a warning containing a line break
                // would shift every later field.
                int count = ParseInt(sr.ReadLine());
                for (int k = 0; k < count; k++)
                {
                    CableCaseResult r = ReadCase(sr);
                    // Put routes each record by its own IsCombination flag read from the file.
                    if (r != null) Put(r);
                }
            }
        }

        // ------------------------------------------------------------------
        // Wire format. Numbers use the round-trip "R" format; NaN and the
        // infinities are written with an explicit spelling. A null case is stored
        // as an explicit flag.
        // ------------------------------------------------------------------
        static void WriteCase(StreamWriter sw, CableCaseResult r)
        {
            // A null case is a single line "0"; ReadCase returns null for it and the loader skips
            // it.
            if (r == null) { sw.WriteLine(0); return; }
            sw.WriteLine(1);
            sw.WriteLine(r.Name ?? "");
            sw.WriteLine(r.IsCombination ? "1" : "0");
            sw.WriteLine(r.Converged ? "1" : "0");
            sw.WriteLine(r.Iterations.ToString(Ci));
            // TI's length defines the end count; other arrays that are shorter or null are padded
            // with NaN, or null coordinates, for the missing ends.
            int n = r.TI != null ? r.TI.Length : 0;
            // n == 0 means the case holds no ends; its Warnings (if any) are carried
            // in the block below.
            sw.WriteLine(n.ToString(Ci));
            for (int e = 0; e < n; e++)
            {
                WriteD(sw, r.TI != null && e < r.TI.Length ? r.TI[e] : double.NaN);
                WriteD(sw, r.TJ != null && e < r.TJ.Length ? r.TJ[e] : double.NaN);
                WriteD(sw, r.Sag != null && e < r.Sag.Length ? r.Sag[e] : double.NaN);
                WriteD(sw, r.L0 != null && e < r.L0.Length ? r.L0[e] : double.NaN);
                WriteD(sw, r.EA != null && e < r.EA.Length ? r.EA[e] : double.NaN);
                WriteD(sw, r.W != null && e < r.W.Length ? r.W[e] : double.NaN);
                // A missing state is written as 0, which reads back as the CableState with value
                // 0.
                int st = r.State != null && e < r.State.Length ? (int)r.State[e] : 0;
                sw.WriteLine(st.ToString(Ci));
                WriteXYZ(sw, r.XI != null && e < r.XI.Length ? r.XI[e] : null);
                WriteXYZ(sw, r.XJ != null && e < r.XJ.Length ? r.XJ[e] : null);
            }
            int wn = r.Warnings != null ? r.Warnings.Count : 0;
            sw.WriteLine(wn.ToString(Ci));
            for (int i = 0; i < wn; i++) sw.WriteLine(r.Warnings[i] ?? "");
        }

        static CableCaseResult ReadCase(StreamReader sr)
        {
            // ReadLine returns null at end of file and ParseInt turns that into 0, so a truncated
            // file ends as null cases rather than throwing here.
            if (ParseInt(sr.ReadLine()) == 0) return null;   // null sentinel

            var r = new CableCaseResult
            {
                Name = sr.ReadLine() ?? "",
                IsCombination = ParseInt(sr.ReadLine()) != 0,
                Converged = ParseInt(sr.ReadLine()) != 0,
                Iterations = ParseInt(sr.ReadLine())
            };
            int n = ParseInt(sr.ReadLine());
            // A negative count would make the array allocations throw, so it is clamped to zero
            // ends.
            if (n < 0) n = 0;
            r.TI = new double[n];
            r.TJ = new double[n];
            r.Sag = new double[n];
            r.L0 = new double[n];
            r.EA = new double[n];
            r.W = new double[n];
            r.State = new CableState[n];
            r.XI = new double[n][];
            r.XJ = new double[n][];
            for (int e = 0; e < n; e++)
            {
                r.TI[e] = ReadD(sr);
                r.TJ[e] = ReadD(sr);
                r.Sag[e] = ReadD(sr);
                r.L0[e] = ReadD(sr);
                r.EA[e] = ReadD(sr);
                r.W[e] = ReadD(sr);
                // The integer is cast without range checking, so an unknown value becomes an
                // undefined CableState.
                r.State[e] = (CableState)ParseInt(sr.ReadLine());
                r.XI[e] = ReadXYZ(sr);
                r.XJ[e] = ReadXYZ(sr);
            }
            int wn = ParseInt(sr.ReadLine());
            for (int i = 0; i < wn; i++)
            {
                string w = sr.ReadLine();
                // Empty warning lines are dropped, so a null or empty warning does not survive a
                // save and load.
                if (!string.IsNullOrEmpty(w)) r.Warnings.Add(w);
            }
            return r;
        }

        static void WriteXYZ(StreamWriter sw, double[] p)
        {
            // A point with fewer than three coordinates is stored as absent and reads back as
            // null.
            if (p == null || p.Length < 3) { sw.WriteLine(0); return; }
            sw.WriteLine(1);
            WriteD(sw, p[0]);
            WriteD(sw, p[1]);
            WriteD(sw, p[2]);
        }

        static double[] ReadXYZ(StreamReader sr)
        {
            if (ParseInt(sr.ReadLine()) == 0) return null;
            // Array initialiser elements are evaluated left to right, so the three reads give X,
            // Y, Z in file order.
            return new[] { ReadD(sr), ReadD(sr), ReadD(sr) };
        }

        /// <summary>
        /// Each value takes exactly one line, keeping the reader's line count fixed for every
        /// field.
        /// </summary>
        static void WriteD(StreamWriter sw, double v)
        {
            // NaN/Infinity get an explicit spelling.
            if (double.IsNaN(v)) sw.WriteLine("NaN");
            else if (double.IsPositiveInfinity(v)) sw.WriteLine("Infinity");
            else if (double.IsNegativeInfinity(v)) sw.WriteLine("-Infinity");
            else sw.WriteLine(v.ToString("R", Ci));
        }

        static double ReadD(StreamReader sr)
        {
            string s = sr.ReadLine();
            // A missing line at end of file reads as NaN instead of throwing.
            if (string.IsNullOrEmpty(s)) return double.NaN;
            if (string.Equals(s, "NaN", StringComparison.OrdinalIgnoreCase)) return double.NaN;
            if (string.Equals(s, "Infinity", StringComparison.OrdinalIgnoreCase)) return double.PositiveInfinity;
            if (string.Equals(s, "-Infinity", StringComparison.OrdinalIgnoreCase)) return double.NegativeInfinity;
            double v;
            // Unparsable text also becomes NaN, so a damaged number never aborts the whole load.
            return double.TryParse(s, NumberStyles.Float, Ci, out v) ? v : double.NaN;
        }

        static int ParseInt(string s)
        {
            int v;
            // Null, empty or non-numeric input gives 0, which the callers treat as a zero count or
            // a false flag.
            return int.TryParse(s, NumberStyles.Integer, Ci, out v) ? v : 0;
        }
    }
}
