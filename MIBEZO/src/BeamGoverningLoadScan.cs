/*
 * Finds the governing design forces of one beam, span by span and support by support, along with
 * the name of the combination that produces each. Scan first settles which design mode was active,
 * from the designer's last snapshot or from its current selection, and then builds the list of
 * design combinations. In single load-case mode it copies the designer's own results. Otherwise it
 * reruns a separate design engine once per combination and keeps the most critical value of each
 * quantity. Shared counts and lists on FrameConcreteDesignModel and LoadsCombination are read
 * throughout, and the fallback step can rewrite them.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Re-runs ETABS beam design for each design load combination and collects governing
    /// design forces per span and support.
    /// </summary>
    public static class BeamGoverningLoadScan
    {
        /// <summary>
        /// Index1Based is the 1-based position in the LoadsCombination store; the engine is driven
        /// with Index1Based - 1.
        /// </summary>
        public sealed class ComboRow
        {
            public int Index1Based;
            public string Name;
            public string Formula;
            public bool UsedInActiveDesign;
        }

        /// <summary>
        /// Each Combo string names the combination that produced the value beside it, and stays
        /// empty until some combination is applied.
        /// </summary>
        public sealed class SpanGovernors
        {
            public double MuPosKNm;
            public double MuNegKNm;
            public double VuKN;
            public double TuKNm;
            public string MuPosCombo = "";
            public string MuNegCombo = "";
            public string VuCombo = "";
            public string TuCombo = "";
        }

        /// <summary>
        /// Shear and torsion are kept separately for the left and right faces, each with its own
        /// combination name.
        /// </summary>
        public sealed class SupportGovernors
        {
            public double MuPosKNm;
            public double MuNegKNm;
            public double VuLeftKN;
            public double VuRightKN;
            public double TuLeftKNm;
            public double TuRightKNm;
            public string MuPosCombo = "";
            public string MuNegCombo = "";
            public string VuLeftCombo = "";
            public string VuRightCombo = "";
            public string TuLeftCombo = "";
            public string TuRightCombo = "";
        }

        /// <summary>
        /// BySpan and BySupport are 1-based, with index 0 left null. They are null when Scan
        /// returns before allocating them, and Scanned is set only on the two successful exits.
        /// </summary>
        public sealed class Result
        {
            public string ActiveDesignMode = "";
            public string ActiveDesignLoadName = "";
            public string ActiveDesignFormula = "";
            public List<ComboRow> Combinations = new List<ComboRow>();
            public SpanGovernors[] BySpan;
            public SupportGovernors[] BySupport;
            public bool Scanned;
            public string Note = "";
        }

        public static Result Scan(BeamDesignerForm designer)
        {
            var r = new Result();
            // Without a selected beam or at least one span, or with both analysis flags at zero,
            // Scan returns with Scanned false and no governor arrays.
            if (designer == null || designer.SelectedJaezForDesign <= 0 || designer.Spans < 1)
            {
                r.Note = "No beam.";
                return r;
            }

            if (Myglobals.IfAnalysis == 0 && Myglobals.IfAnalysisBeam == 0)
            {
                r.Note = "No analysis results.";
                return r;
            }

            // Mode codes used below are 1 load case/pattern, 2 single combination, 3 envelope and
            // 4 advanced envelope; mode 2 applies when nothing overrides it.
            int patternOrCombo = 2;
            int designCase = 0;
            int designCombo = 0;
            // A snapshot with a mode of at least 1 wins over the form's current selection. Its
            // non-empty label is used as is; otherwise the label comes from the mode code.
            if (designer.HasLastDesignSnapshot && designer.LastDesignPatternOrCombination >= 1)
            {
                patternOrCombo = designer.LastDesignPatternOrCombination;
                designCase = designer.LastDesignLoadCaseIndex0;
                designCombo = designer.LastDesignLoadComboIndex0;
                r.ActiveDesignMode = string.IsNullOrEmpty(designer.LastDesignModeLabel)
                    ? (patternOrCombo == 1 ? "Load case / pattern"
                        : patternOrCombo == 4 ? "Advanced envelope (positive and negative)"
                        : patternOrCombo == 3 ? "Envelope (design combination set)" : "Load combination")
                    : designer.LastDesignModeLabel;
                r.ActiveDesignLoadName = designer.LastDesignLoadName ?? "";
                r.ActiveDesignFormula = designer.LastDesignLoadFormula ?? "";
            }
            else
            {
                // Each getter is tried on its own, so one that throws leaves its value at the
                // default (mode 2, index 0) while the others still run.
                try { patternOrCombo = designer.GetDesignPatternOrCombination(); } catch { }
                try { designCase = designer.GetSelectedLoadPatternIndex(); } catch { }
                try { designCombo = designer.GetSelectedLoadCombinationIndex(); } catch { }
                FillActiveDesignDescription(r, patternOrCombo, designCase, designCombo);
            }

            // The list is prepared before its count is read. FillActiveDesignDescription ran
            // earlier, so the count it showed reflects the list before this call.
            EnsureDesignCombinationList();
            int nDesignCombos = FrameConcreteDesignModel.DesignLoadsCombinationNumber;
            if (nDesignCombos < 1 && LoadsCombination.Number > 0)
            {
                // Fallback when the design combination list is empty: use all combinations.
                nDesignCombos = LoadsCombination.Number;
                // Writes the identity mapping (slot i holds combination i) into the shared design
                // list and updates its count, so the change outlasts this scan.
                for (int i = 1; i <= nDesignCombos; i++)
                    FrameConcreteDesignModel.DesignLoadsCombination[i] = i;
                FrameConcreteDesignModel.DesignLoadsCombinationNumber = nDesignCombos;
            }

            for (int i = 1; i <= nDesignCombos; i++)
            {
                // Entries outside 1..LoadsCombination.Number are skipped, so Combinations can be
                // shorter than the design list.
                int etabsIdx = FrameConcreteDesignModel.DesignLoadsCombination[i];
                if (etabsIdx < 1 || etabsIdx > LoadsCombination.Number) continue;
                // In modes 3 and 4 every row counts as used. In mode 2 only the row one above the
                // 0-based selection counts, e.g. designCombo 2 marks index 3. In mode 1 no row is
                // marked.
                var row = new ComboRow
                {
                    Index1Based = etabsIdx,
                    Name = SafeComboName(etabsIdx),
                    Formula = FormatComboFormula(etabsIdx),
                    UsedInActiveDesign = patternOrCombo == 3 || patternOrCombo == 4 || (patternOrCombo == 2 && designCombo == etabsIdx - 1)
                };
                r.Combinations.Add(row);
            }

            int spans = designer.Spans;
            int supports = spans + 1;

            // Handled before the empty-list check, so mode 1 succeeds even with no combinations.
            // It reads the designer's existing arrays instead of rerunning, and names the single
            // case on every governor.
            if (patternOrCombo == 1)
            {
                // Load-pattern mode: one design case — treat as a single pass.
                string lcName = SafeCaseName(designCase + 1);
                r.BySpan = new SpanGovernors[spans + 1];
                r.BySupport = new SupportGovernors[supports + 1];
                for (int i = 1; i <= spans; i++)
                {
                    // Span shear and torsion take the largest of the span value, entry i+1 of the
                    // SuL array and entry i of the SuR array; for span 2 of 3 these are SuL[3] and
                    // SuR[2]. The same rule applies in the rerun loop. Shear and torsion are
                    // divided by 1000, while moments are copied unscaled.
                    r.BySpan[i] = new SpanGovernors
                    {
                        MuPosKNm = SafeArr(designer.DesignMPosSp, i),
                        MuNegKNm = SafeArr(designer.DesignMNegSp, i),
                        VuKN = Math.Max(SafeArr(designer.ShearSpVal, i),
                            Math.Max(SafeArr(designer.ShearSuLVal, i + 1), SafeArr(designer.ShearSuRVal, i))) / 1000.0,
                        TuKNm = Math.Max(SafeArr(designer.TorsionSpVal, i),
                            Math.Max(SafeArr(designer.TorsionSuLVal, i + 1), SafeArr(designer.TorsionSuRVal, i))) / 1000.0,
                        MuPosCombo = lcName, MuNegCombo = lcName, VuCombo = lcName, TuCombo = lcName
                    };
                }
                for (int s = 1; s <= supports; s++)
                {
                    r.BySupport[s] = new SupportGovernors
                    {
                        MuPosKNm = SafeArr(designer.DesignMPosSu, s),
                        MuNegKNm = SafeArr(designer.DesignMNegSu, s),
                        VuLeftKN = SafeArr(designer.ShearSuLVal, s) / 1000.0,
                        VuRightKN = SafeArr(designer.ShearSuRVal, s) / 1000.0,
                        TuLeftKNm = SafeArr(designer.TorsionSuLVal, s) / 1000.0,
                        TuRightKNm = SafeArr(designer.TorsionSuRVal, s) / 1000.0,
                        MuPosCombo = lcName, MuNegCombo = lcName,
                        VuLeftCombo = lcName, VuRightCombo = lcName,
                        TuLeftCombo = lcName, TuRightCombo = lcName
                    };
                }
                r.Scanned = true;
                r.Note = "Design used a single load case/pattern. Span and support governors share that case.";
                return r;
            }

            if (r.Combinations.Count == 0)
            {
                r.Note = "No load combinations defined.";
                return r;
            }

            r.BySpan = new SpanGovernors[spans + 1];
            r.BySupport = new SupportGovernors[supports + 1];
            // The Set flags make the first successful combination seed every governor. Without
            // them, a start value of zero would block any negative Mu+, Vu or Tu, and any Mu-
            // above zero, from ever being recorded.
            var spanMuPosSet = new bool[spans + 1];
            var spanMuNegSet = new bool[spans + 1];
            var spanVuSet = new bool[spans + 1];
            var spanTuSet = new bool[spans + 1];
            var supMuPosSet = new bool[supports + 1];
            var supMuNegSet = new bool[supports + 1];
            var supVlSet = new bool[supports + 1];
            var supVrSet = new bool[supports + 1];
            var supTlSet = new bool[supports + 1];
            var supTrSet = new bool[supports + 1];

            for (int i = 1; i <= spans; i++)
                r.BySpan[i] = new SpanGovernors();
            for (int s = 1; s <= supports; s++)
                r.BySupport[s] = new SupportGovernors();

            // Uses its own engine instance. If OrderBeams throws, the scan ends with the governors
            // allocated but empty and Scanned false.
            var eng = new ForBeamDesigner();
            try { eng.OrderBeams(designer.SelectedJaezForDesign); }
            catch
            {
                r.Note = "OrderBeams failed.";
                return r;
            }

            var failedCombos = new List<string>();
            // Each combination is rerun as a single combination (mode 2, pattern 0) whatever the
            // active mode, so the envelope modes get their extremes from these single reruns.
            for (int c = 0; c < r.Combinations.Count; c++)
            {
                var row = r.Combinations[c];
                eng.PatternOrCompination = 2;
                eng.SelectedLoadCompination = row.Index1Based - 1;
                eng.SelectedLoadPattern = 0;
                try
                {
                    // CalculateValues runs before CalculateReinforcement, whose design arrays are
                    // read next. If either throws, the combination name is recorded and it never
                    // contributes to a governor.
                    eng.CalculateValues();
                    eng.CalculateReinforcement(designer.SelectedJaezForDesign, 1);
                }
                catch { failedCombos.Add(row.Name); continue; }

                for (int i = 1; i <= spans; i++)
                {
                    var g = r.BySpan[i];
                    double mpos = SafeArr(eng.DesignMPosSp, i);
                    double mneg = SafeArr(eng.DesignMNegSp, i);
                    double vu = Math.Max(SafeArr(eng.ShearSpVal, i),
                        Math.Max(SafeArr(eng.ShearSuLVal, i + 1), SafeArr(eng.ShearSuRVal, i))) / 1000.0;
                    double tu = Math.Max(SafeArr(eng.TorsionSpVal, i),
                        Math.Max(SafeArr(eng.TorsionSuLVal, i + 1), SafeArr(eng.TorsionSuRVal, i))) / 1000.0;

                    // A value replaces the current one only when it exceeds it by more than 1e-9,
                    // so on a tie the earlier combination keeps the name: if A and B both give
                    // 120.0, A stays.
                    if (!spanMuPosSet[i] || mpos > g.MuPosKNm + 1e-9)
                    {
                        spanMuPosSet[i] = true;
                        g.MuPosKNm = mpos;
                        g.MuPosCombo = row.Name;
                    }
                    // Negative moment governs by the smallest value, so -80 replaces -60 but -60
                    // never replaces -80.
                    if (!spanMuNegSet[i] || mneg < g.MuNegKNm - 1e-9)
                    {
                        spanMuNegSet[i] = true;
                        g.MuNegKNm = mneg;
                        g.MuNegCombo = row.Name;
                    }
                    if (!spanVuSet[i] || vu > g.VuKN + 1e-9)
                    {
                        spanVuSet[i] = true;
                        g.VuKN = vu;
                        g.VuCombo = row.Name;
                    }
                    if (!spanTuSet[i] || tu > g.TuKNm + 1e-9)
                    {
                        spanTuSet[i] = true;
                        g.TuKNm = tu;
                        g.TuCombo = row.Name;
                    }
                }

                // The faces are compared separately, so the left and right shear at one support
                // may come from different combinations.
                for (int s = 1; s <= supports; s++)
                {
                    var g = r.BySupport[s];
                    double mpos = SafeArr(eng.DesignMPosSu, s);
                    double mneg = SafeArr(eng.DesignMNegSu, s);
                    double vl = SafeArr(eng.ShearSuLVal, s) / 1000.0;
                    double vr = SafeArr(eng.ShearSuRVal, s) / 1000.0;
                    double tl = SafeArr(eng.TorsionSuLVal, s) / 1000.0;
                    double tr = SafeArr(eng.TorsionSuRVal, s) / 1000.0;

                    if (!supMuPosSet[s] || mpos > g.MuPosKNm + 1e-9) { supMuPosSet[s] = true; g.MuPosKNm = mpos; g.MuPosCombo = row.Name; }
                    if (!supMuNegSet[s] || mneg < g.MuNegKNm - 1e-9) { supMuNegSet[s] = true; g.MuNegKNm = mneg; g.MuNegCombo = row.Name; }
                    if (!supVlSet[s] || vl > g.VuLeftKN + 1e-9) { supVlSet[s] = true; g.VuLeftKN = vl; g.VuLeftCombo = row.Name; }
                    if (!supVrSet[s] || vr > g.VuRightKN + 1e-9) { supVrSet[s] = true; g.VuRightKN = vr; g.VuRightCombo = row.Name; }
                    if (!supTlSet[s] || tl > g.TuLeftKNm + 1e-9) { supTlSet[s] = true; g.TuLeftKNm = tl; g.TuLeftCombo = row.Name; }
                    if (!supTrSet[s] || tr > g.TuRightKNm + 1e-9) { supTrSet[s] = true; g.TuRightKNm = tr; g.TuRightCombo = row.Name; }
                }
            }

            // If every rerun threw, the governors stay allocated but Scanned remains false; the
            // list is non-empty here, so zero failures cannot match.
            if (failedCombos.Count == r.Combinations.Count)
            {
                r.Note = "Design rerun failed for every combination.";
                return r;
            }

            r.Scanned = true;
            // The note is picked by mode code, and modes other than 3 and 4 get the last phrase;
            // failed combination names are then appended.
            if (string.IsNullOrEmpty(r.Note))
                r.Note = patternOrCombo == 4
                    ? "Advanced envelope: maximum positive and maximum negative internal force at each station."
                    : patternOrCombo == 3
                        ? "Governing loads from Envelope mode over the design combination set (most critical per quantity)."
                        : "Governing loads from design combination envelope scan (mid-span and support faces).";
            if (failedCombos.Count > 0)
                r.Note += " Design rerun failed for " + string.Join(", ", failedCombos) + "; not included in governors.";
            return r;
        }

        /// <summary>
        /// Used only when there is no snapshot. For modes 3 and 4 the shown count falls back to all
        /// combinations when the design list is empty, and in mode 2 the 0-based selection is
        /// shifted to the 1-based store index.
        /// </summary>
        private static void FillActiveDesignDescription(Result r, int patternOrCombo, int selectedCase, int selectedCombo)
        {
            if (patternOrCombo == 1)
            {
                r.ActiveDesignMode = "Load case / pattern";
                r.ActiveDesignLoadName = SafeCaseName(selectedCase + 1);
                r.ActiveDesignFormula = r.ActiveDesignLoadName;
            }
            else if (patternOrCombo == 4)
            {
                r.ActiveDesignMode = "Advanced envelope (positive and negative)";
                int n = FrameConcreteDesignModel.DesignLoadsCombinationNumber;
                if (n < 1) n = LoadsCombination.Number;
                r.ActiveDesignLoadName = "Advanced envelope · " + n + " combination(s)";
                r.ActiveDesignFormula = "max positive and max negative at each station";
            }
            else if (patternOrCombo == 3)
            {
                r.ActiveDesignMode = "Envelope (design combination set)";
                int n = FrameConcreteDesignModel.DesignLoadsCombinationNumber;
                if (n < 1) n = LoadsCombination.Number;
                r.ActiveDesignLoadName = "Envelope · " + n + " combination(s)";
                r.ActiveDesignFormula = "max/min over DesignLoadsCombination";
            }
            else
            {
                r.ActiveDesignMode = "Load combination";
                int etabsCombo = selectedCombo + 1;
                r.ActiveDesignLoadName = SafeComboName(etabsCombo);
                r.ActiveDesignFormula = FormatComboFormula(etabsCombo);
            }
        }

        private static void EnsureDesignCombinationList()
        {
            BeamDesignEngine.EnsureDesignCombinationList();
        }

        /// <summary>
        /// Builds text such as "1.4*D + L" from the combination's rows. A factor within 1e-9 of 1
        /// is omitted, others print with up to three decimals (1.20 shows as 1.2), and a missing
        /// load name shows "?". With no rows it returns the name; a null combination or any
        /// exception gives an empty string.
        /// </summary>
        public static string FormatComboFormula(int comboIndex1Based)
        {
            try
            {
                var lc = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(comboIndex1Based);
                if (lc == null)
                    return "";
                int n = lc.NumberRow;
                if (n < 1) return lc.Name ?? "";
                var parts = new System.Text.StringBuilder();
                for (int i = 1; i <= n; i++)
                {
                    if (i > 1) parts.Append(" + ");
                    double f = lc.ScaleFactor[i];
                    string lp = lc.LoadName[i] ?? "?";
                    if (Math.Abs(f - 1.0) < 1e-9) parts.Append(lp);
                    else parts.Append(f.ToString("0.###")).Append("*").Append(lp);
                }
                return parts.ToString();
            }
            catch { return ""; }
        }

        /// <summary>
        /// Falls back to "C" plus the index, e.g. "C7", when the index is out of range, the name is
        /// empty, or the lookup throws.
        /// </summary>
        private static string SafeComboName(int index1Based)
        {
            try
            {
                if (index1Based < 1 || index1Based > LoadsCombination.Number) return "C" + index1Based;
                var name = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(index1Based).Name;
                return string.IsNullOrEmpty(name) ? "C" + index1Based : name;
            }
            catch { return "C" + index1Based; }
        }

        /// <summary>
        /// There is no range check here. An empty name or a throw gives "LC" plus the index, e.g.
        /// "LC2".
        /// </summary>
        private static string SafeCaseName(int index1Based)
        {
            try
            {
                var name = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(index1Based).Name;
                return string.IsNullOrEmpty(name) ? "LC" + index1Based : name;
            }
            catch { return "LC" + index1Based; }
        }

        /// <summary>
        /// Null arrays and out-of-range indexes read as 0.0, so an engine array shorter than
        /// expected adds zero to a governor instead of throwing.
        /// </summary>
        private static double SafeArr(double[] a, int i)
        {
            if (a == null || i < 0 || i >= a.Length) return 0.0;
            return a[i];
        }
    }
}
