/*
 * Catalog of seismic (lateral) load codes. Each code has a fixed integer id, and the Order table
 * fixes its display name and position. Canonical, IdOf and NameOf translate between names and ids,
 * and FillLateralCombo fills a combo box from the same table. Predicates on the id decide which
 * panel, site table, label set and spectrum rules apply, and RowsFor and SiteItems supply the
 * per-code rows and site class lists. The site-factor methods interpolate tabulated factors by
 * spectral value. ApplyDefaults resolves a code name to an id and writes starting values into a
 * load pattern's draft quake data, which RowsFor later shows under code-specific labels.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// ETABS-order lateral code catalog plus panel, spectrum, and code-default rules.
    /// </summary>
    internal static class SeismicAutoCatalog
    {
        /// <summary>
        /// ApplyDefaults stores these id values in ReqCode, and numeric comparisons depend on them.
        /// IsExtended tests id &gt; Eurocode8, and FaOf/FvOf treat an edition id &gt;= Tsc2018 as
        /// the newer tables, so renumbering changes behaviour.
        /// </summary>
        public const int Ubc97 = 0, Asce716 = 1, Asce710 = 2, UserCoefficient = 3, UserLoads = 4;
        public const int Eurocode8 = 5, None = 6, As1170 = 7, Chinese2010 = 8, Dominican = 9, Is2016 = 10;
        public const int Ntc2008 = 11, Kbc2016 = 12, Nbcc2015 = 13, Nzs1170 = 14, Tcvn = 15, Tsc2018 = 16;
        public const int Asce702 = 17, Asce705 = 18, Is2002 = 19, Kbc2009 = 20, Nbcc95 = 21;
        /// <summary>
        /// Ids run from 0 to 24 with no gaps, and each one appears exactly once in Order.
        /// </summary>
        public const int Nbcc2005 = 22, Nehrp97 = 23, Ubc94 = 24;

        /// <summary>
        /// One catalog entry, pairing an id with the exact display name that Canonical and IdOf
        /// match against.
        /// </summary>
        private struct Item { public int Id; public string Name; }

        /// <summary>
        /// Display order for the combo box; lookups scan this array linearly, so a name listed
        /// twice would resolve to its first entry.
        /// </summary>
        private static readonly Item[] Order = new Item[] {
            It(None, "None"), It(Asce716, "ASCE 7-16"), It(As1170, "AS 1170 2007"),
            It(Chinese2010, "Chinese 2010"), It(Dominican, "Dominican Republic R-001"),
            It(Eurocode8, "EUROCODE8 2004"), It(Is2016, "IS 1893:2016"), It(Ntc2008, "Italian NTC 2008"),
            It(Kbc2016, "KBC 2016"), It(Nbcc2015, "NBCC 2015"), It(Nzs1170, "NZS 1170 2004"),
            It(Tcvn, "TCVN 9386:2012"), It(Tsc2018, "TSC-2018"),
            It(UserCoefficient, "User Coefficient"), It(UserLoads, "User Loads"),
            It(Asce702, "ASCE 7-02"), It(Asce705, "ASCE 7-05"), It(Asce710, "ASCE 7-10"),
            It(Is2002, "IS1893 2002"), It(Kbc2009, "KBC 2009"), It(Nbcc95, "NBCC 95"),
            It(Nbcc2005, "NBCC 2005"), It(Nehrp97, "NEHRP 97"), It(Ubc94, "UBC 94"), It(Ubc97, "UBC 97")
        };

        private static Item It(int id, string name) { return new Item { Id = id, Name = name }; }

        public static void FillLateralCombo(ComboBox box)
        {
            // The current text is read before Items.Clear so that a selection that is still valid
            // can be restored afterwards.
            string before = box.Text;
            box.Items.Clear();
            for (int i = 0; i < Order.Length; i++)
                box.Items.Add(Order[i].Name);
            box.DropDownWidth = 280;
            // Order holds 25 names, so a limit of 26 lets the whole list show without scrolling.
            box.MaxDropDownItems = 26;
            // Text that matches no catalog name is not written back.
            if (before != null && box.Items.Contains(before))
                box.Text = before;
        }

        public static string Canonical(string name)
        {
            // Null becomes an empty string and empty stays empty, so callers never get null back.
            if (string.IsNullOrEmpty(name)) return name ?? "";
            // Spaceless UBC spellings are mapped to the spaced catalog names before the table
            // scan, because the case-insensitive compare alone would not match them.
            if (string.Equals(name, "UBC97", StringComparison.OrdinalIgnoreCase)) return "UBC 97";
            if (string.Equals(name, "UBC94", StringComparison.OrdinalIgnoreCase)) return "UBC 94";
            // A case-insensitive match returns the catalog's own spelling; for example "asce 7-16"
            // becomes "ASCE 7-16".
            for (int i = 0; i < Order.Length; i++)
                if (string.Equals(Order[i].Name, name, StringComparison.OrdinalIgnoreCase)) return Order[i].Name;
            // Unknown names come back unchanged, which lets IdOf report -1 for them.
            return name;
        }

        public static int IdOf(string name)
        {
            string canon = Canonical(name);
            // -1 marks "no code" for null, empty and unknown names; ApplyDefaults relies on -1
            // failing IsExtended.
            if (string.IsNullOrEmpty(canon)) return -1;
            for (int i = 0; i < Order.Length; i++)
                if (string.Equals(Order[i].Name, canon, StringComparison.Ordinal)) return Order[i].Id;
            return -1;
        }

        public static string NameOf(int id)
        {
            for (int i = 0; i < Order.Length; i++)
                if (Order[i].Id == id) return Order[i].Name;
            // Ids not in the table yield an empty string rather than null.
            return "";
        }

        /// <summary>Whether the code belongs on the extended code path.</summary>
        public static bool IsExtended(int code) { return code > Eurocode8; }

        /// <summary>Use the ASCE seismic panel for this code.</summary>
        public static bool UsesAsce16Panel(int code)
        {
            // The order of tests matters: TCVN and NTC 2008 have ids above Eurocode8 and would
            // otherwise fall into the extended case, so they go to the Euro panel instead.
            // Combined with UsesEuroPanel, the two sets never overlap, and ids 0, 2, 3 and 4 get
            // neither panel.
            if (code == Asce716) return true;
            if (code == Tcvn || code == Ntc2008) return false;
            return code > Eurocode8;
        }

        public static bool UsesEuroPanel(int code)
        {
            return code == Eurocode8 || code == Tcvn || code == Ntc2008;
        }

        /// <summary>
        /// NTC 2008 shares the Euro panel but not the EC8 soil table.
        /// </summary>
        public static bool UsesEc8SoilTable(int code) { return code == Eurocode8 || code == Tcvn; }

        public static bool UsesTwoThirdsSds(int code)
        {
            // Covers ASCE 7-16, ASCE 7-10 and the six ASCE-label adapters; for the adapters,
            // ApplyDefaults computes SDS and SD1 as two thirds of Fa·Ss and Fv·S1.
            return code == Asce716 || code == Asce710 || KeepsAsceLabels(code);
        }

        public static bool UsesAscePeriodCap(int code)
        {
            // Shares the code set of UsesTwoThirdsSds, so a change there changes this too.
            return UsesTwoThirdsSds(code);
        }

        /// <summary>Adapters that keep ASCE Ss/S1/Fa/Fv/SDS/SD1 semantics.</summary>
        public static bool KeepsAsceLabels(int code)
        {
            // These codes reuse the ASCE fields under their ASCE labels, which is why RowsFor
            // returns null for them.
            return code == Dominican || code == Kbc2016 || code == Kbc2009 || code == Asce702 || code == Asce705 || code == Nehrp97;
        }

        public static bool MinCs001(int code)
        {
            // True for every id except ASCE 7-02 and NEHRP 97, including unknown ids such as -1.
            return code != SeismicAutoCatalog.Asce702 && code != SeismicAutoCatalog.Nehrp97;
        }

        /// <summary>
        /// Only None hides them.
        /// </summary>
        public static bool HideCoefficients(int code) { return code == None; }

        public static string[] SiteItems(int code)
        {
            // Returns a new array on each call; any code not listed here, including the ASCE-based
            // ones and Chinese 2010, gets null.
            if (code == Is2016 || code == Is2002) return new string[] { "I", "II", "III" };
            if (code == As1170) return new string[] { "Ae", "Be", "Ce", "De", "Ee" };
            if (code == Nzs1170) return new string[] { "A", "B", "C", "D", "E" };
            if (code == Ubc94) return new string[] { "S1", "S2", "S3", "S4" };
            if (code == Tsc2018) return new string[] { "ZA", "ZB", "ZC", "ZD", "ZE", "ZF" };
            if (code == Nbcc2015 || code == Nbcc2005 || code == Nbcc95)
                return new string[] { "A", "B", "C", "D", "E" };
            return null;
        }

        public static SeismicLatRow[] RowsFor(int code)
        {
            // Null means there is no relabelled row set. That covers non-extended codes, the
            // ASCE-label adapters and None, and, by falling through to the end, TCVN and NTC 2008.
            if (!IsExtended(code) || KeepsAsceLabels(code) || code == None) return null;
            // Each row binds a stored field to a display label, so the label says how the shared
            // field is read here: the Ss field carries αmax and the Tl field carries ξ.
            if (code == Chinese2010)
                return new SeismicLatRow[] {
                    SeismicLatRow.Of(SeismicLatField.Ss, "αmax"), SeismicLatRow.Of(SeismicLatField.S1, "Tg"),
                    SeismicLatRow.Of(SeismicLatField.Tl, "ξ"), SeismicLatRow.Of(SeismicLatField.R, "Geq") };
            if (code == Is2016 || code == Is2002)
                return new SeismicLatRow[] {
                    SeismicLatRow.Of(SeismicLatField.Ss, "Z"), SeismicLatRow.Of(SeismicLatField.R, "R"),
                    SeismicLatRow.Of(SeismicLatField.Imp, "I"), SeismicLatRow.Of(SeismicLatField.Site, "Soil") };
            if (code == As1170)
                return new SeismicLatRow[] {
                    SeismicLatRow.Of(SeismicLatField.Ss, "Z"), SeismicLatRow.Of(SeismicLatField.S1, "kp"),
                    SeismicLatRow.Of(SeismicLatField.Fa, "Sp"), SeismicLatRow.Of(SeismicLatField.R, "μ"),
                    SeismicLatRow.Of(SeismicLatField.Site, "Site") };
            if (code == Nzs1170)
                return new SeismicLatRow[] {
                    SeismicLatRow.Of(SeismicLatField.Ss, "Z"), SeismicLatRow.Of(SeismicLatField.S1, "R"),
                    SeismicLatRow.Of(SeismicLatField.Tl, "N"), SeismicLatRow.Of(SeismicLatField.Fa, "Sp"),
                    SeismicLatRow.Of(SeismicLatField.R, "μ"), SeismicLatRow.Of(SeismicLatField.Site, "Site") };
            if (code == Nbcc2015) return NbccRows(true);
            if (code == Nbcc2005) return NbccRows(false);
            if (code == Nbcc95)
                return new SeismicLatRow[] {
                    SeismicLatRow.Of(SeismicLatField.Ss, "Za"), SeismicLatRow.Of(SeismicLatField.S1, "Zv"),
                    SeismicLatRow.Of(SeismicLatField.Fa, "F"), SeismicLatRow.Of(SeismicLatField.R, "R"),
                    SeismicLatRow.Of(SeismicLatField.Imp, "I"), SeismicLatRow.Of(SeismicLatField.Site, "Site") };
            if (code == Ubc94)
                return new SeismicLatRow[] {
                    SeismicLatRow.Of(SeismicLatField.Ss, "Z"), SeismicLatRow.Of(SeismicLatField.R, "Rw"),
                    SeismicLatRow.Of(SeismicLatField.Imp, "I"), SeismicLatRow.Of(SeismicLatField.Site, "Soil") };
            // TSC-2018 keeps an ASCE-like field layout but builds its SDS and SD1 rows with Ro
            // instead of Of.
            if (code == Tsc2018)
                return new SeismicLatRow[] {
                    SeismicLatRow.Of(SeismicLatField.Ss, "SS"), SeismicLatRow.Of(SeismicLatField.S1, "S1"),
                    SeismicLatRow.Of(SeismicLatField.Fa, "FS"), SeismicLatRow.Of(SeismicLatField.Fv, "F1"),
                    SeismicLatRow.Ro(SeismicLatField.Sds, "SDS"), SeismicLatRow.Ro(SeismicLatField.Sd1, "SD1"),
                    SeismicLatRow.Of(SeismicLatField.Tl, "TL"), SeismicLatRow.Of(SeismicLatField.R, "R"),
                    SeismicLatRow.Of(SeismicLatField.Omega, "D"), SeismicLatRow.Of(SeismicLatField.Imp, "I"),
                    SeismicLatRow.Of(SeismicLatField.Site, "Site") };
            return null;
        }

        /// <summary>
        /// The flag only adds the Sa(5.0) row, which is stored in the Tl field; both editions put
        /// Sa(1.0) and Sa(2.0) into the Sds and Sd1 fields.
        /// </summary>
        private static SeismicLatRow[] NbccRows(bool sa5)
        {
            if (sa5)
                return new SeismicLatRow[] {
                    SeismicLatRow.Of(SeismicLatField.Ss, "Sa(0.2)"), SeismicLatRow.Of(SeismicLatField.S1, "Sa(0.5)"),
                    SeismicLatRow.Of(SeismicLatField.Sds, "Sa(1.0)"), SeismicLatRow.Of(SeismicLatField.Sd1, "Sa(2.0)"),
                    SeismicLatRow.Of(SeismicLatField.Tl, "Sa(5.0)"), SeismicLatRow.Of(SeismicLatField.Fa, "Fa"),
                    SeismicLatRow.Of(SeismicLatField.Fv, "Fv"), SeismicLatRow.Of(SeismicLatField.R, "Rd"),
                    SeismicLatRow.Of(SeismicLatField.Omega, "Ro"), SeismicLatRow.Of(SeismicLatField.Imp, "Ie"),
                    SeismicLatRow.Of(SeismicLatField.Cd, "Mv"), SeismicLatRow.Of(SeismicLatField.Site, "Site") };
            return new SeismicLatRow[] {
                SeismicLatRow.Of(SeismicLatField.Ss, "Sa(0.2)"), SeismicLatRow.Of(SeismicLatField.S1, "Sa(0.5)"),
                SeismicLatRow.Of(SeismicLatField.Sds, "Sa(1.0)"), SeismicLatRow.Of(SeismicLatField.Sd1, "Sa(2.0)"),
                SeismicLatRow.Of(SeismicLatField.Fa, "Fa"), SeismicLatRow.Of(SeismicLatField.Fv, "Fv"),
                SeismicLatRow.Of(SeismicLatField.R, "Rd"), SeismicLatRow.Of(SeismicLatField.Omega, "Ro"),
                SeismicLatRow.Of(SeismicLatField.Imp, "Ie"), SeismicLatRow.Of(SeismicLatField.Cd, "Mv"),
                SeismicLatRow.Of(SeismicLatField.Site, "Site") };
        }

        /// <summary>
        /// Returns a catalog id used only as an edition marker: ASCE 7-16 gets Tsc2018 (16) and
        /// anything else gets Is2016 (10). FaOf and FvOf pick the six-point tables when the marker
        /// is at least 16.
        /// </summary>
        public static int AsceTableEdition(int code)
        {
            if (code == Asce716) return Tsc2018;
            return Is2016;
        }

        public static bool SiteFactorsAreUser(int code, string site)
        {
            // A null or empty site never counts as user-defined.
            if (string.IsNullOrEmpty(site)) return false;
            if (code == Tsc2018) return site == "ZF";
            // Codes on the two-thirds rule treat sites E and F as user-entered; FaOf and FvOf
            // return 1.0 for F because no table row matches it.
            if (UsesTwoThirdsSds(code)) return site == "E" || site == "F";
            return false;
        }

        /// <summary>
        /// Only ASCE 7-16 reaches the six-point tables; every other code, including the ASCE-label
        /// adapters, uses the five-point ones.
        /// </summary>
        public static void AsceSiteFactors(int code, string site, double ss, double s1, out double fa, out double fv)
        {
            int edition = AsceTableEdition(code);
            fa = FaOf(edition, site, ss);
            fv = FvOf(edition, site, s1);
        }

        public static void TscSiteFactors(string site, double ss, double s1, out double fs, out double f1)
        {
            // Ss and S1 are interpolated against their own breakpoints, while TscFs and TscF1
            // supply the factor row for the site.
            fs = TscRow(site, ss, new double[] { 0.25, 0.50, 0.75, 1.0, 1.25 }, TscFs(site));
            f1 = TscRow(site, s1, new double[] { 0.1, 0.2, 0.3, 0.4, 0.5 }, TscF1(site));
        }

        private static double[] TscFs(string site)
        {
            if (site == "ZA") return new double[] { 0.8, 0.8, 0.8, 0.8, 0.8 };
            if (site == "ZB") return new double[] { 0.9, 0.9, 0.9, 0.9, 0.9 };
            if (site == "ZD") return new double[] { 1.6, 1.4, 1.2, 1.1, 1.0 };
            if (site == "ZE") return new double[] { 2.4, 1.7, 1.3, 1.1, 0.9 };
            if (site == "ZF") return new double[] { 1.0, 1.0, 1.0, 1.0, 1.0 };
            // Any site not listed above, including ZC and unknown text, uses this row.
            return new double[] { 1.3, 1.3, 1.2, 1.2, 1.2 };
        }

        private static double[] TscF1(string site)
        {
            if (site == "ZA" || site == "ZB") return new double[] { 0.8, 0.8, 0.8, 0.8, 0.8 };
            if (site == "ZD") return new double[] { 2.4, 2.2, 2.0, 1.9, 1.8 };
            if (site == "ZE") return new double[] { 4.2, 3.3, 2.8, 2.4, 2.2 };
            if (site == "ZF") return new double[] { 1.0, 1.0, 1.0, 1.0, 1.0 };
            // As in TscFs, ZC and any unmatched site get this row.
            return new double[] { 1.5, 1.5, 1.5, 1.5, 1.4 };
        }

        private static double TscRow(string site, double x, double[] xs, double[] ys)
        {
            // ZF always yields 1.0, whatever the row holds.
            if (site == "ZF" || ys == null) return 1.0;
            return Lerp(x, xs, ys);
        }

        private static double FaOf(int edition, string site, double ss)
        {
            // Example with the older table, site D, ss 0.6: the value lies between 0.5 (1.4) and
            // 0.75 (1.2), so t = 0.4 and Fa = 1.4 + 0.4·(−0.2) = 1.32.
            bool newer = edition >= Tsc2018;
            double[] xs = newer
                ? new double[] { 0.25, 0.50, 0.75, 1.0, 1.25, 1.5 }
                : new double[] { 0.25, 0.50, 0.75, 1.0, 1.25 };
            // Sites A and B are constants and skip interpolation; unmatched sites, including F,
            // return 1.0.
            if (site == "A") return 0.8;
            if (site == "B") return newer ? 0.9 : 1.0;
            if (site == "C")
                return Lerp(ss, xs, newer
                    ? new double[] { 1.3, 1.3, 1.2, 1.2, 1.2, 1.2 }
                    : new double[] { 1.2, 1.2, 1.1, 1.0, 1.0 });
            if (site == "D")
                return Lerp(ss, xs, newer
                    ? new double[] { 1.6, 1.4, 1.2, 1.1, 1.0, 1.0 }
                    : new double[] { 1.6, 1.4, 1.2, 1.1, 1.0 });
            if (site == "E")
                return Lerp(ss, xs, newer
                    ? new double[] { 2.4, 1.7, 1.3, 1.2, 1.2, 1.2 }
                    : new double[] { 2.5, 1.7, 1.2, 0.9, 0.9 });
            return 1.0;
        }

        private static double FvOf(int edition, string site, double s1)
        {
            // Uses the same edition rule as FaOf, with S1 breakpoints in steps of 0.1.
            bool newer = edition >= Tsc2018;
            double[] xs = newer
                ? new double[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6 }
                : new double[] { 0.1, 0.2, 0.3, 0.4, 0.5 };
            // Example with the newer table, site D, s1 0.25: the value is halfway between 2.2 and
            // 2.0, giving 2.1.
            if (site == "A") return 0.8;
            if (site == "B") return newer ? 0.8 : 1.0;
            if (site == "C")
                return Lerp(s1, xs, newer
                    ? new double[] { 1.5, 1.5, 1.5, 1.5, 1.5, 1.4 }
                    : new double[] { 1.7, 1.6, 1.5, 1.4, 1.3 });
            if (site == "D")
                return Lerp(s1, xs, newer
                    ? new double[] { 2.4, 2.2, 2.0, 1.9, 1.8, 1.7 }
                    : new double[] { 2.4, 2.0, 1.8, 1.6, 1.5 });
            if (site == "E")
                return Lerp(s1, xs, newer
                    ? new double[] { 4.2, 3.3, 2.8, 2.4, 2.2, 2.0 }
                    : new double[] { 3.5, 3.2, 2.8, 2.4, 2.4 });
            return 1.0;
        }

        /// <summary>
        /// Piecewise-linear lookup; xs must be ascending and ys must be at least as long as xs.
        /// </summary>
        private static double Lerp(double x, double[] xs, double[] ys)
        {
            // Missing or empty breakpoints give a neutral factor of 1.0.
            if (xs == null || ys == null || xs.Length == 0) return 1.0;
            // Values outside the breakpoints clamp to the end values rather than extrapolate; for
            // example, ss 2.0 on the five-point site D row gives 1.0.
            if (x <= xs[0]) return ys[0];
            int last = xs.Length - 1;
            if (x >= xs[last]) return ys[last];
            for (int i = 1; i <= last; i++)
            {
                // Finds the first breakpoint at or above x; when x equals a breakpoint, t = 1 and
                // that ys value is returned exactly.
                if (x > xs[i]) continue;
                double span = xs[i] - xs[i - 1];
                // Guards against dividing by zero when two breakpoints coincide.
                if (span < 1e-12) return ys[i];
                double t = (x - xs[i - 1]) / span;
                return ys[i - 1] + t * (ys[i] - ys[i - 1]);
            }
            return ys[last];
        }

        public static void ApplyDefaults(int anyload, string codeName)
        {
            // Unknown names give -1 and codes up to Eurocode8 are not extended, so both return
            // before any load pattern is created or changed.
            int id = IdOf(codeName);
            if (!IsExtended(id)) return;
            StructuralLoadPattern lp = LoadsStoreAccess.EnsureLoadPattern(anyload);
            // The draft ASCE quake data on this pattern is overwritten for every extended code,
            // even those that also fill the Euro draft.
            StructuralQuakeAsce q = lp.DraftAsce;
            q.ReqCode = id;
            int stories = StructuralModelAnalysisBridge.GetStoryNumbers();
            // Every code first gets the same ASCE-style baseline, and the branches below overwrite
            // only some fields. Any field a branch leaves alone keeps its baseline value; Chinese
            // 2010, for instance, keeps Fa 0.8 and SDS 1.2213.
            for (int d = 0; d <= 5; d++) q.Dir[d] = 1;
            q.Overwrite = 0;
            // Ecc is written for indexes 0 through stories, so it must hold stories + 1 entries.
            for (int s = 0; s <= stories; s++) q.Ecc[s] = 0.05;
            q.TStory = stories;
            q.BStory = 0;
            q.TheselectedPeriod = (int)StructuralSelectedPeriod.Approximate;
            q.TheselectedCt = 1;
            q.TheselectedCt1 = 1;
            q.TModeindex = 1;
            q.TA = 1.0;
            q.I = 1.0;
            q.R = 8.0;
            q.O = 3.0;
            q.cd = 5.5;
            q.Ss = 2.29;
            q.S1 = 0.869;
            q.TL = 8.0;
            q.Siteclass = "A";
            q.Fa = 0.8;
            q.Fv = 0.8;
            q.SDS = 1.2213;
            q.SD1 = 0.4635;
            if (id == None)
            {
                // None keeps only directions 0 and 3 active.
                for (int d = 0; d <= 5; d++) q.Dir[d] = 0;
                q.Dir[0] = 1;
                q.Dir[3] = 1;
            }
            else if (KeepsAsceLabels(id))
            {
                // For these codes AsceTableEdition selects the five-point tables, where site B
                // yields Fa = Fv = 1.0. That gives SDS = 2·1.0·2.29/3 ≈ 1.527 and SD1 =
                // 2·1.0·0.869/3 ≈ 0.579.
                q.Siteclass = "B";
                double fa, fv;
                AsceSiteFactors(id, "B", q.Ss, q.S1, out fa, out fv);
                q.Fa = fa;
                q.Fv = fv;
                q.SDS = 2.0 * fa * q.Ss / 3.0;
                q.SD1 = 2.0 * fv * q.S1 / 3.0;
            }
            else if (id == Chinese2010)
            {
                // Values go into the fields that RowsFor relabels for this code: αmax in Ss, Tg in
                // S1, ξ in TL and Geq in R. SiteItems has no list for this code, so the site class
                // is cleared.
                q.Ss = 0.16;
                q.S1 = 0.35;
                q.TL = 0.05;
                q.R = 0.85;
                q.Siteclass = "";
            }
            else if (id == Is2016 || id == Is2002)
            {
                q.Ss = 0.36;
                q.I = 1.0;
                q.R = 5.0;
                q.Siteclass = "II";
            }
            else if (id == As1170)
            {
                // RowsFor shows Ss as Z, S1 as kp, Fa as Sp and R as μ for AS 1170.
                q.Ss = 0.08;
                q.S1 = 1.0;
                q.Fa = 0.77;
                q.R = 2.0;
                q.Siteclass = "Be";
            }
            else if (id == Nzs1170)
            {
                q.Ss = 0.30;
                q.S1 = 1.0;
                q.TL = 1.0;
                q.Fa = 0.70;
                q.R = 3.0;
                q.Siteclass = "C";
            }
            else if (id == Nbcc2015 || id == Nbcc2005)
            {
                q.Ss = 0.30;
                q.S1 = 0.20;
                // SDS and SD1 hold Sa(1.0) and Sa(2.0) for both NBCC editions.
                q.SDS = 0.10;
                q.SD1 = 0.05;
                // TL holds Sa(5.0) only for NBCC 2015; NBCC 2005 shows no row for TL, which is set
                // to 8.
                q.TL = id == Nbcc2015 ? 0.02 : 8;
                q.Fa = 1.0;
                q.Fv = 1.0;
                q.R = 2.5;
                q.O = 1.5;
                q.I = 1.0;
                q.cd = 1.0;
                q.Siteclass = "C";
            }
            else if (id == Nbcc95)
            {
                // NBCC 95 rows read Ss as Za, S1 as Zv and Fa as F; Fv, SDS and SD1 keep their
                // baseline values.
                q.Ss = 0.20;
                q.S1 = 0.20;
                q.Fa = 1.0;
                q.R = 2.0;
                q.I = 1.0;
                q.Siteclass = "C";
            }
            else if (id == Ubc94)
            {
                q.Ss = 0.40;
                q.R = 8.0;
                q.I = 1.0;
                q.Siteclass = "S2";
                // UBC 94 also changes the Ct selection from its baseline of 1.
                q.TheselectedCt = (int)StructuralSelectedCt.Stiff_Soil;
            }
            else if (id == Tsc2018)
            {
                // Site ZC uses the fall-through rows. Ss 0.75 falls exactly on a breakpoint,
                // giving FS = 1.2, and S1 0.3 gives F1 = 1.5, so SDS = 0.9 and SD1 = 0.45. SDS
                // here is Ss·FS, without the two-thirds factor.
                q.Ss = 0.75;
                q.S1 = 0.30;
                q.Siteclass = "ZC";
                double fs, f1;
                TscSiteFactors("ZC", q.Ss, q.S1, out fs, out f1);
                q.Fa = fs;
                q.Fv = f1;
                q.SDS = q.Ss * fs;
                q.SD1 = q.S1 * f1;
                q.TL = 6;
                q.R = 7;
                q.O = 2.5;
                q.I = 1.0;
            }
            else if (id == Tcvn || id == Ntc2008)
            {
                // These codes put their spectrum values into the Euro draft, reset I, the period
                // choice and TA on the ASCE draft, and also set Ct on the UBC draft.
                StructuralQuakeEuro euro = lp.DraftEuro;
                q.I = 1.0;
                q.TheselectedPeriod = (int)StructuralSelectedPeriod.Approximate;
                q.TA = 1.0;
                lp.DraftUbc.Ct = 0.075;
                if (id == Tcvn)
                {
                    euro.Country = "CEN Default";
                    euro.GroundAcc = 0.112;
                    euro.SpectrumType = 1;
                    euro.GroundType = "B";
                    euro.SoilFactor = 1.20;
                    euro.SpectrumTb = 0.15;
                    euro.SpectrumTc = 0.50;
                    euro.SpectrumTd = 2.0;
                    euro.Beta = 0.2;
                    euro.q = 2.0;
                    euro.Lambda = 1.0;
                }
                else
                {
                    euro.Country = "Other";
                    euro.GroundAcc = 0.15;
                    euro.SpectrumType = 1;
                    euro.GroundType = "A";
                    euro.SoilFactor = 1.0;
                    euro.SpectrumTb = 0.133;
                    euro.SpectrumTc = 0.40;
                    euro.SpectrumTd = 2.2;
                    euro.Beta = 0.2;
                    euro.q = 3.0;
                    euro.Lambda = 1.0;
                    // Only NTC 2008 overwrites Ss here; TCVN keeps the baseline value of 2.29.
                    q.Ss = 2.5;
                }
            }
        }
    }
}
