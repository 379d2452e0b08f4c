/*
 * Implements the cable part of the API: cable pretension setters and getters, cable definitions
 * that tie cables to a section and a pretension, design data per definition, a strength check over
 * analysis results, and creation of cable sections. Setters validate and compute everything inside
 * the closure passed to CableEditPrepared and return a second closure that does the writes, so a
 * failed validation throws before any write. Reads and simple model edits go through Invoke.
 * Cables and definitions are addressed by 1-based indexes into CableStore.All() and the model's
 * CableDefinitions. A cable whose DefinitionIndex is 0 or less is read as using definition 1.
 */
using System;
using System.Collections.Generic;
using DRADEREX.Analysis;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO {
public partial class AMSAPI {
        #region Cable API

        /// <summary>
        /// Validate a requested batch: non-empty, in range, no duplicates. Returns a copy.
        /// Duplicates are an error, never a silent last-wins.
        /// </summary>
        private static int[] RequireCableList(int[] cables) {
            // A null or empty list is rejected first, so every later caller can rely on at least
            // one cable being processed.
            if (cables == null || cables.Length == 0) throw new System.ArgumentException("The cable list must not be empty.", "cables");
            int n = CableStore.Count;
            System.Collections.Generic.HashSet<int> seen = new System.Collections.Generic.HashSet<int>();
            foreach (int i in cables) {
                // Indexes are 1-based, so valid values run from 1 to CableStore.Count. For
                // example, with 5 cables, {0} or {6} throws here.
                if (i < 1 || i > n) throw new System.ArgumentOutOfRangeException("cables", "Cable index " + i + " must be 1.." + n + ".");
                // HashSet.Add returns false for a value already seen, so {2, 2} throws on the
                // second 2 instead of applying the edit twice.
                if (!seen.Add(i)) throw new System.ArgumentException("Cable " + i + " is listed more than once.", "cables");
            }
            // A shallow copy is returned, so changes the caller makes to its array afterwards do
            // not alter the list being processed.
            return (int[])cables.Clone();
        }

        private static void RequireTension(double t, string nm) {
            // Written as !(t > 0) so that NaN also fails, because every comparison with NaN is
            // false. Zero, negatives and both infinities are rejected too.
            if (!(t > 0) || double.IsInfinity(t)) throw new System.ArgumentOutOfRangeException(nm, "Tension must be > 0.");
        }

        /// <summary>
        /// Unstretched length such that the cable carries tension <paramref name="tension"/>
        /// at the given end (0=I, 1=J).
        /// </summary>
        private static double L0ForTension(CableDef d, double tension, int end) {
            double[] pr = CableProps(d);
            double L0 = DRADEREX.Analysis.CatenaryCable.L0FromTension(CableStore.JointXYZ(d.JointI), CableStore.JointXYZ(d.JointJ), pr[0], pr[1], tension, end);
            // A length that is non-positive or NaN means the solver found no unstretched length
            // that gives that tension. This surfaces as an ArgumentException naming the cable's
            // Seq.
            if (!(L0 > 0) || double.IsNaN(L0)) throw new System.ArgumentException("Cable " + d.Seq + ": no unstretched length gives tension " + tension + " N.");
            return L0;
        }

        /// <summary>End tension (N) of the cable as it currently is (no edit). Takes the stored L0 literally - no enforcement.</summary>
        private static double TensionFromCurrentL0(CableDef d, int end) {
            double[] pr = CableProps(d);
            // A fresh cache is made for each call, so this evaluation does not depend on any
            // earlier one.
            DRADEREX.Analysis.CableCache cc = new DRADEREX.Analysis.CableCache();
            double tI, tJ; DRADEREX.Analysis.CableState st;
            // Evaluates the cable at its stored L0 and returns both end tensions. Only the
            // requested end is passed back; any end value other than 1 gives tI.
            DRADEREX.Analysis.CatenaryCable.Evaluate(CableStore.JointXYZ(d.JointI), CableStore.JointXYZ(d.JointJ), d.L0, pr[0], pr[1], new double[3], null, out tI, out tJ, out st, ref cc);
            return end == 1 ? tJ : tI;
        }

        /// <summary>
        /// Shared engine for every setter: compute the new (L0, end) for each listed cable, then write them
        /// through a prepared edit (a cable's Mode/End are ONLY changed by this call).
        /// </summary>
        private void CableBatch(int[] cables, System.Func<CableDef, int, double[]> newTensionEnd) {
            // The outer lambda validates and computes; the lambda it returns does the writes. A
            // bad index, a bad tension or a missing L0 solution throws before any cable in the
            // batch is written.
            CableEditPrepared(() => {
                System.Collections.Generic.List<CableDef> all = CableStore.All();
                // The list is validated inside the prepared edit, against the same
                // CableStore.All() snapshot that is indexed below.
                int[] list = RequireCableList(cables);
                System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<CableDef, double[]>> upd = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<CableDef, double[]>>();
                foreach (int i in list) {
                    CableDef d = all[i - 1];
                    // The callback returns {tension, end} for the cable and receives its 1-based
                    // number. It may throw, as BaseTension does, to reject a cable that cannot be
                    // converted.
                    double[] te = newTensionEnd(d, i);
                    // Checked again here because derived tensions can become invalid. For example,
                    // AddCablePretension with 100 N and a delta of -150 N gives -50 N, which
                    // aborts the whole batch.
                    RequireTension(te[0], "tension");
                    int end = (int)te[1];
                    double l0 = L0ForTension(d, te[0], end);
                    // Each entry stores the new L0, the tension and the end in one array, so the
                    // write phase needs no further solving.
                    upd.Add(new System.Collections.Generic.KeyValuePair<CableDef, double[]>(d, new double[] { l0, te[0], end }));
                }
                return () => {
                    foreach (var kv in upd) {
                        // Explicit intent: the cable is "set by pretension", Mode 'T', End = the chosen end.
                        CableDef d = kv.Key; d.L0 = kv.Value[0]; d.Mode = 'T'; d.Value = kv.Value[1]; d.End = (int)kv.Value[2];
                        CableStore.Write(d);
                    }
                };
            });
        }

        /// <summary>Pretension value for this cable as a number to edit (in its own end).</summary>
        private static double BaseTension(CableDef d, int cable, CablePretensionConversion conv, out int end) {
            // For a Mode 'T' cable the stored input tension is used directly. Its End is
            // normalized, so any value other than 1 counts as end I.
            if (d.Mode == 'T'){ end = (d.End == 1) ? 1 : 0; return d.Value; }
            // A cable input by length cannot be scaled or offset unless the caller explicitly asks
            // to convert from its current L0. Otherwise the whole batch fails.
            if (conv != CablePretensionConversion.FromCurrentL0) throw new System.InvalidOperationException("Cable " + cable + " is input as Mode " + d.Mode + " (not pretension). Pass CablePretensionConversion.FromCurrentL0 to convert it explicitly.");
            // Mode 'S' cables are always measured at end I. Other modes use their stored End,
            // normalized as above.
            end = (d.Mode == 'S') ? 0 : ((d.End == 1) ? 1 : 0);
            return TensionFromCurrentL0(d, end);
        }

        /// <summary>
        /// Set the pretension magnitude (N) for the selected cables. end = 0 (I) or 1 (J).
        /// </summary>
        public void SetCablePretension(int[] cables, double tension, int end) {
            // The tension and end are checked once, up front, because every cable in the batch
            // receives the same values.
            RequireTension(tension, "tension");
            if (end != 0 && end != 1) throw new System.ArgumentOutOfRangeException("end", "end must be 0 (I) or 1 (J).");
            // The lambda ignores the cable, so each listed cable gets this tension at this end,
            // whatever its previous mode.
            CableBatch(cables, (d, c) => new double[] { tension, end });
        }

        /// <summary>Multiply the selected cables' pretension by <paramref name="factor"/> (>0).</summary>
        public void ScaleCablePretension(int[] cables, double factor, CablePretensionConversion conversion) {
            if (!(factor > 0) || double.IsInfinity(factor)) throw new System.ArgumentOutOfRangeException("factor", "factor must be > 0.");
            // The factor applies to each cable's own base tension at its own end. For example, a
            // cable with 100 N at end J and a factor of 1.5 becomes 150 N at end J.
            CableBatch(cables, (d, c) => { int end; double t = BaseTension(d, c, conversion, out end); return new double[] { t * factor, end }; });
        }

        /// <summary>Add <paramref name="delta"/> (N, may be negative) to the selected cables' pretension.</summary>
        public void AddCablePretension(int[] cables, double delta, CablePretensionConversion conversion) {
            // A NaN or infinite delta is rejected here. A finite delta that drives a cable to 0 N
            // or below is rejected later, per cable, in CableBatch.
            if (double.IsNaN(delta) || double.IsInfinity(delta)) throw new System.ArgumentOutOfRangeException("delta", "delta must be finite.");
            CableBatch(cables, (d, c) => { int end; double t = BaseTension(d, c, conversion, out end); return new double[] { t + delta, end }; });
        }

        /// <summary>Input tension (N) at the cable's chosen End, set by Mode='T'. NaN if the cable is not set by pretension.</summary>
        public double GetCablePretensionInput(int cable) {
            // NaN means "not set by pretension". It is not an error. Cables with Mode 'L' or 'S'
            // give NaN rather than a computed tension.
            return Invoke(() => { CableDef d = CableStore.Get(cable); return (d.Mode == 'T') ? d.Value : double.NaN; });
        }

        /// <summary>The cable's input mode: 'T' pretension, 'L' unstretched length, 'S' stressed length.</summary>
        public char GetCableInputMode(int cable) {
            return Invoke(() => CableStore.Get(cable).Mode);
        }

        /// <summary>1-based cable definition index of a cable (legacy blocks default to 1).</summary>
        public int GetCableDefinitionIndex(int cable) {
            // A stored DefinitionIndex of 0 or below is reported as 1. The stored value itself is
            // not changed.
            return Invoke(() => { CableDef d = CableStore.Get(cable); return (d.DefinitionIndex > 0) ? d.DefinitionIndex : 1; });
        }

        private static MIBEZO.Classes.StructuralCableDefinition RequireCableDefinition(int i) {
            int n = StructuralModelStore.Instance.Model.CableDefinitions.Count;
            StructuralCableDefinition def;
            // The index must be within the collection's count and must also resolve to a non-null
            // definition. Both failures give the same range error.
            if (i < 1 || i > n || !CableDefinitionStoreAccess.TryGet(i, out def) || def == null) throw new System.ArgumentOutOfRangeException("definitionIndex", "Cable definition " + i + " must be 1.." + n + ".");
            return def;
        }

        /// <summary>Set the design check data stored on cable definition <paramref name="definitionIndex"/>. <paramref name="breakingStrength"/> = 0 clears it; <paramref name="safetyFactor"/> must be > 0.</summary>
        public void SetCableDefinitionDesign(int definitionIndex, double breakingStrength, double safetyFactor) {
            // Zero is allowed and means "not set". CheckCables then reports cables of this
            // definition as not checked.
            if (!(breakingStrength >= 0) || double.IsInfinity(breakingStrength)) throw new System.ArgumentOutOfRangeException("breakingStrength", "Breaking strength must be >= 0 (0 = not set).");
            if (!(safetyFactor > 0) || double.IsInfinity(safetyFactor)) throw new System.ArgumentOutOfRangeException("safetyFactor", "Safety factor must be > 0.");
            // Only the definition's design data and the changed flag are written. No cable L0 or
            // mode is touched, so this does not go through CableEditPrepared.
            Invoke(() => { StructuralCableDefinition def = RequireCableDefinition(definitionIndex); def.BreakingStrength = breakingStrength; def.SafetyFactor = safetyFactor; Myglobals.TheFileIsChanged = 1; });
        }

        /// <summary>Breaking strength (N) of cable definition <paramref name="definitionIndex"/> (0 = not set).</summary>
        public double GetCableDefinitionBreakingStrength(int definitionIndex) { return Invoke(() => RequireCableDefinition(definitionIndex).BreakingStrength); }

        /// <summary>Safety factor of cable definition <paramref name="definitionIndex"/>.</summary>
        public double GetCableDefinitionSafetyFactor(int definitionIndex) { return Invoke(() => RequireCableDefinition(definitionIndex).SafetyFactor); }

        /// <summary>Number of cable definitions in the model.</summary>
        public int CableDefinitionCount { get { return Invoke(() => StructuralModelStore.Instance.Model.CableDefinitions.Count); } }

        /// <summary>
        /// Cable check: max tension per cable across the analysis cases and combinations, with safety ratios.
        /// Combinations must exist in the model and be Type Linear Add (nonlinear solves and their envelopes can
        /// contain no cable result); other existing types are reported not checked.
        /// </summary>
        public CableCheckReport CheckCables(CableCheckOptions options = null) {
            // A null options argument falls back to default options.
            CableCheckOptions o = options ?? new CableCheckOptions();
            return Invoke(() => {
                // Only run on a current analysis.
                if (!IsAnalysisCurrentCore()) throw new System.InvalidOperationException("Cable check refused: the analysis is not current. Run the analysis first.");
                CableCheckReport rep = new CableCheckReport();
                List<CableCaseResult> used = new List<CableCaseResult>();

                // Load patterns are added in case-insensitive name order, which gives them a
                // stable order in the report's case list.
                if (o.IncludePatterns) {
                    List<string> names = CableResults.Names(false);
                    names.Sort(StringComparer.OrdinalIgnoreCase);
                    foreach (string n in names) AddCase(rep, used, n, false, CableResults.Get(n, false));
                }

                // Named combinations of the model (names need not be unique).
                List<StructuralLoadCombination> cbs = new List<StructuralLoadCombination>();
                // Combinations that are null or have no name are skipped. Duplicate names are
                // kept, so each one is checked on its own.
                foreach (StructuralLoadCombination cm in StructuralModelStore.Instance.Model.LoadCombinations) if (cm != null && !string.IsNullOrEmpty(cm.Name)) cbs.Add(cm);
                if (o.Combinations == null) {
                    // When no list is given, every named combination is checked, in model order.
                    foreach (StructuralLoadCombination cm in cbs) CheckCombo(rep, used, cm.Name, cm);
                } else {
                    foreach (string nm in o.Combinations) {
                        StructuralLoadCombination cm = null;
                        // A requested name resolves to the first combination that matches ignoring
                        // case. An unknown name leaves cm null, and CheckCombo reports it as "not
                        // a combination of the model".
                        foreach (StructuralLoadCombination c in cbs) if (string.Equals(c.Name, nm, StringComparison.OrdinalIgnoreCase)) { cm = c; break; }
                        CheckCombo(rep, used, nm, cm);
                    }
                }

                // True when at least one case passed AddCase's checks, even if no cable ends up
                // with a ratio.
                rep.HasResults = used.Count > 0;
                List<CableDef> defs = CableStore.All();
                // Stays NaN unless at least one row reaches the ratio branch.
                rep.MaxRatio = double.NaN;
                // Cable numbers are 1-based, and the result arrays TI, TJ and State are indexed by
                // cable number, so index 0 is not read.
                for (int i = 1; i <= defs.Count; i++) {
                CableDef d = defs[i - 1];
                CableCheckRow row = new CableCheckRow();
                row.Cable = i;
                row.DefinitionIndex = (d.DefinitionIndex > 0) ? d.DefinitionIndex : 1;
                row.Tmax = double.NaN; row.Ratio = double.NaN; row.Allowable = double.NaN; row.GoverningCase = "";
                StructuralCableDefinition def;
                // If the definition has no positive safety factor, or the definition cannot be
                // found, the safety factor defaults to 2.
                if (CableDefinitionStoreAccess.TryGet(row.DefinitionIndex, out def) && def != null) { row.BreakingStrength = def.BreakingStrength; row.SafetyFactor = (def.SafetyFactor > 0) ? def.SafetyFactor : 2d; } else row.SafetyFactor = 2d;
                // For example, a breaking strength of 1,000,000 N with a safety factor of 2 gives
                // an allowable of 500,000 N. Without a breaking strength, Allowable stays NaN.
                if (row.BreakingStrength > 0) row.Allowable = row.BreakingStrength / row.SafetyFactor;
                double bestTension = double.NaN, bestSlackTension = double.NaN;
                CableCaseResult bestCase = null, bestSlackCase = null;
                int bestEnd = 0, bestSlackEnd = 0;
                foreach (CableCaseResult r in used) {
                    // Cases in the list already passed Complete, but this guard still keeps an
                    // out-of-range or missing entry from throwing. Such a case becomes a warning
                    // on the row.
                    if (r.TI == null || r.TJ == null || i >= r.TI.Length || i >= r.TJ.Length) { row.Warnings.Add("no result for this cable in '" + r.Name + "'"); continue; }
                    double ti = r.TI[i], tj = r.TJ[i];
                    if (double.IsNaN(ti) || double.IsNaN(tj)) { row.Warnings.Add("no result for this cable in '" + r.Name + "'"); continue; }
                    double t = System.Math.Max(ti, tj);
                    int end = (tj > ti) ? 1 : 0;
                    // A case counts as slack for this cable only when the State array covers it
                    // and marks it Slack. A missing State counts as taut.
                    bool slack = (r.State != null && i < r.State.Length && r.State[i] == DRADEREX.Analysis.CableState.Slack);
                    // Slack and taut peaks are tracked separately, so a large slack tension never
                    // hides the taut maximum.
                    if (slack) { row.SlackCases.Add(r.Name); if (bestSlackCase == null || t > bestSlackTension) { bestSlackTension = t; bestSlackCase = r; bestSlackEnd = end; } }
                    else if (bestCase == null || t > bestTension) { bestTension = t; bestCase = r; bestEnd = end; }
                }
                // One warning line lists every slack case name, in the order the cases were added.
                if (row.SlackCases.Count > 0) row.Warnings.Add("slack in: " + string.Join(", ", row.SlackCases));

                // Governing tension: the largest taut tension; a slack peak only wins when taut is absent
                // (or when RatioForSlackCables is set and the slack peak beats it).
                CableCaseResult govCase = bestCase; double govTension = bestTension; int govEnd = bestEnd;
                // With the option set, for example, a taut peak of 300 N and a slack peak of 350 N
                // make the slack case govern at 350 N.
                if (o.RatioForSlackCables && bestSlackCase != null && (govCase == null || bestSlackTension > govTension)) { govCase = bestSlackCase; govTension = bestSlackTension; govEnd = bestSlackEnd; }
                // When only slack cases exist and the option is off, Tmax still shows the slack
                // peak. No ratio is computed, and the status becomes Slack below.
                if (govCase == null && bestSlackCase != null) { row.Tmax = bestSlackTension; row.GoverningCase = bestSlackCase.Name; row.GoverningIsCombination = bestSlackCase.IsCombination; row.GoverningEnd = bestSlackEnd; }
                if (govCase != null) { row.Tmax = govTension; row.GoverningCase = govCase.Name; row.GoverningIsCombination = govCase.IsCombination; row.GoverningEnd = govEnd; }
                // Status precedence: a missing breaking strength comes first, then no usable
                // result, then slack-only, and only then a ratio.
                if (!(row.BreakingStrength > 0)) { row.Status = CableCheckStatus.NotChecked; row.Warnings.Add("breaking strength not set: not checked"); }
                else if (bestCase == null && bestSlackCase == null) { row.Status = CableCheckStatus.NotChecked; row.Warnings.Add("no cable results: not checked"); }
                else if (govCase == null) row.Status = CableCheckStatus.Slack;
                else {
                    // Allowable is positive here, because BreakingStrength > 0 and SafetyFactor >
                    // 0. For example, 400,000 N over 500,000 N gives a ratio of 0.8.
                    row.Ratio = govTension / row.Allowable;
                    // A ratio above 1.0 is Overstressed even when slack cases exist. A ratio
                    // exactly 1.0 passes.
                    row.Status = (row.Ratio > 1.0) ? CableCheckStatus.Overstressed : (row.SlackCases.Count > 0) ? CableCheckStatus.OkWithSlackCombo : CableCheckStatus.Ok;
                    if (double.IsNaN(rep.MaxRatio) || row.Ratio > rep.MaxRatio) rep.MaxRatio = row.Ratio;
                }
                rep.Rows.Add(row);
            }
                // Rows are produced for every cable, including the ones not checked, so Rows.Count
                // equals the cable count.
                return rep;
            });
        }

        private static void CheckCombo(CableCheckReport rep, List<CableCaseResult> used, string name, StructuralLoadCombination cm) {
            // The requested name is echoed as given, because no model combination matched it.
            if (cm == null) { rep.Cases.Add(new CableCheckCase { Name = name, IsCombination = true, Reason = "not a combination of the model" }); return; }
            ComboKind k = ParseComboKind(cm.Type);
            // Only Linear Add combinations have their own cable result to read. Every other type
            // is listed with a reason and contributes no tensions.
            if (k != ComboKind.LinearAdd) {
                rep.Cases.Add(new CableCheckCase { Name = cm.Name, IsCombination = true, Reason = "not checked: " + k + " combination has no nonlinear cable result (only patterns and Linear Add combinations are solved)" });
                return;
            }
            // The combination's stored name is used for the lookup, not the caller's spelling,
            // because CableResults is queried with that name.
            AddCase(rep, used, cm.Name, true, CableResults.Get(cm.Name, true));
        }

        /// <summary>
        /// A cable result is usable when it is COMPLETE: every cable present, and both end tensions finite.
        /// Anything thinner is reported "not checked".
        /// </summary>
        private static bool Complete(CableCaseResult r) {
            int n = CableStore.Count;
            // Length must exceed n because index n is read. An array of exactly n entries is
            // therefore too short.
            if (r.TI == null || r.TJ == null || r.TI.Length <= n || r.TJ.Length <= n) return false;
            // Every cable must have finite tensions at both ends. A single NaN or infinite value
            // rejects the whole case, not just that cable.
            for (int i = 1; i <= n; i++) if (double.IsNaN(r.TI[i]) || double.IsNaN(r.TJ[i]) || double.IsInfinity(r.TI[i]) || double.IsInfinity(r.TJ[i])) return false;
            return true;
        }

        private static void AddCase(CableCheckReport rep, List<CableCaseResult> used, string name, bool combo, CableCaseResult r) {
            CableCheckCase c = new CableCheckCase { Name = name, IsCombination = combo, Reason = "" };
            // Reasons are tested in order: no result, then non-convergence, then incompleteness.
            // Only a case that passes all three goes into used.
            if (r == null) c.Reason = "not checked: no cable result (not solved with cables, response-spectrum based, or results file missing/older)";
            else if (!r.Converged) c.Reason = "not checked: cable solution did not converge";
            else if (!Complete(r)) c.Reason = "not checked: incomplete cable result (older or truncated results file)";
            else { c.Checked = true; used.Add(r); }
            // Every case is listed in the report, whether it was checked or not.
            rep.Cases.Add(c);
        }

        #endregion

        // === Cable definitions (CSI-style: one section + one pretension per definition; cables point to it) ===

        private static MIBEZO.CableDefinitionException CdErr(MIBEZO.CableDefinitionErrorCode code, string param, string msg) {
            // Builds a CableDefinitionException instead of an argument exception, so callers of
            // the definition methods get an error code and the parameter name.
            return new MIBEZO.CableDefinitionException(code, param, msg);
        }

        private static MIBEZO.Classes.StructuralCableDefinition CdRequire(int i) {
            int n = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.CableDefinitions.Count;
            MIBEZO.Classes.StructuralCableDefinition d;
            // Same validity rule as RequireCableDefinition, but reported as DefinitionNotFound.
            if (i < 1 || i > n || !MIBEZO.Core.Model.CableDefinitionStoreAccess.TryGet(i, out d) || d == null)
                throw CdErr(MIBEZO.CableDefinitionErrorCode.DefinitionNotFound, "definitionIndex", "Cable definition " + i + " must be 1.." + n + ".");
            return d;
        }

        /// <summary>CableStore.FindSection with a validated result (throws if <paramref name="section"/> is not a usable section).</summary>
        private static string CdRequireSection(string section, string param) {
            if (string.IsNullOrWhiteSpace(section)) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidSection, param, "The section name must not be empty.");
            // FindSection returns 0 or below when no section has that trimmed name.
            int si = CableStore.FindSection(section.Trim());
            if (si <= 0) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidSection, param, "Section '" + section + "' was not found.");
            MIBEZO.Classes.StructuralSection sec; MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(si, out sec);
            // The section's stored name is returned rather than the caller's spelling. The trimmed
            // input is used only if the stored name is empty.
            string canon = (sec != null && !string.IsNullOrEmpty(sec.Name)) ? sec.Name : section.Trim();
            // E and A are read only to confirm that the section can carry a cable. The values
            // themselves are discarded.
            double E, A; if (!CableStore.Props(canon, out E, out A)) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidSection, param, "Section '" + section + "' has no valid E / area / unit weight for a cable.");
            return canon;
        }

        private static System.Collections.Generic.List<CableDef> CdRequireCables(int[] cables) {
            if (cables == null || cables.Length == 0) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidCableList, "cables", "The cable list must not be empty.");
            System.Collections.Generic.List<CableDef> all = CableStore.All();
            System.Collections.Generic.HashSet<int> seen = new System.Collections.Generic.HashSet<int>();
            System.Collections.Generic.List<CableDef> outList = new System.Collections.Generic.List<CableDef>();
            foreach (int i in cables) {
                // Same rules as RequireCableList, but this one returns the CableDef objects from
                // one CableStore.All() call, with InvalidCableList errors.
                if (i < 1 || i > all.Count) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidCableList, "cables", "Cable index " + i + " must be 1.." + all.Count + ".");
                if (!seen.Add(i)) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidCableList, "cables", "Cable " + i + " is listed more than once.");
                outList.Add(all[i - 1]);
            }
            return outList;
        }

        /// <summary>Every cable pointing at definition <paramref name="definitionIndex"/>. DefinitionIndex <![CDATA[<=]]>0 ⇒ legacy ⇒ 1 (read-side only; nothing is persisted).</summary>
        private static System.Collections.Generic.List<CableDef> CdUsing(int definitionIndex) {
            System.Collections.Generic.List<CableDef> outList = new System.Collections.Generic.List<CableDef>();
            // Cables with a DefinitionIndex of 0 or below are collected for definition 1, so
            // definition 1 also owns legacy cables.
            foreach (CableDef c in CableStore.All()) if (((c.DefinitionIndex > 0) ? c.DefinitionIndex : 1) == definitionIndex) outList.Add(c);
            return outList;
        }

        private static bool CdFinite(double v) { return !(double.IsNaN(v)) && !(double.IsInfinity(v)); }

        /// <summary>1-based index of the definition whose name matches (trimmed, case-insensitive), or 0.</summary>
        private static int CdFind(string name) {
            // A blank name returns 0, which is also the "not found" value, because valid indexes
            // start at 1.
            if (string.IsNullOrWhiteSpace(name)) return 0;
            string n = name.Trim();
            MIBEZO.Core.Model.IndexedEntityCollection<MIBEZO.Classes.StructuralCableDefinition> defs = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.CableDefinitions;
            for (int i = 1; i <= defs.Count; i++) {
                MIBEZO.Classes.StructuralCableDefinition d;
                // Both the stored name and the search name are trimmed, so a stored " Main "
                // matches a search for "main".
                if (MIBEZO.Core.Model.CableDefinitionStoreAccess.TryGet(i, out d) && d != null && string.Equals((d.Name ?? "").Trim(), n, System.StringComparison.OrdinalIgnoreCase)) return i;
            }
            return 0;
        }

        public int AddCableDefinition(string name, string section, double breakingStrength, double safetyFactor) {
          return Invoke(() => {
            // Checks run in order: name, uniqueness, section, then values. Nothing is added to the
            // model until all of them pass.
            if (string.IsNullOrWhiteSpace(name)) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidName, "name", "The definition name must not be empty.");
            string nm = name.Trim();
            if (CdFind(nm) > 0) throw CdErr(MIBEZO.CableDefinitionErrorCode.DuplicateName, "name", "A cable definition named '" + nm + "' already exists.");
            string secName = CdRequireSection(section, "section");
            if (!(breakingStrength >= 0) || !CdFinite(breakingStrength)) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidValue, "breakingStrength", "Breaking strength must be >= 0 (0 = not set).");
            if (!(safetyFactor > 0) || !CdFinite(safetyFactor)) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidValue, "safetyFactor", "Safety factor must be > 0.");
            MIBEZO.Core.Model.IndexedEntityCollection<MIBEZO.Classes.StructuralCableDefinition> defs = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.CableDefinitions;
            // The new definition is always appended after the last one, so existing indexes do not
            // shift.
            int i = defs.Count + 1;
            MIBEZO.Classes.StructuralCableDefinition d = MIBEZO.Core.Model.CableDefinitionStoreAccess.Ensure(i);
            // Starts from CreateDefault's values for this name and section, then overrides the
            // design data.
            d.CopyFrom(MIBEZO.Classes.StructuralCableDefinition.CreateDefault(nm, secName));
            d.BreakingStrength = breakingStrength; d.SafetyFactor = safetyFactor;
            // Keeps CableDefinition.Number from falling below the number of definitions now in the
            // collection.
            if (CableDefinition.Number < defs.Count) CableDefinition.Number = defs.Count;
            Myglobals.TheFileIsChanged = 1;
            return i;
          });
        }

        /// <summary>
        /// The single-cable form goes through the same validated batch path.
        /// </summary>
        public void SetCableDefinition(int cable, int definitionIndex) { SetCableDefinitions(new int[] { cable }, definitionIndex); }

        public void SetCableDefinitions(int[] cables, int definitionIndex) {
            CableEditPrepared(() => {
                StructuralCableDefinition def = CdRequire(definitionIndex);
                // The definition's own section is revalidated, so a definition whose section has
                // since become unusable cannot be assigned to cables.
                string sec = CdRequireSection(def.SectionName, "definitionIndex");
                List<CableDef> list = CdRequireCables(cables);
                // Only the definition index and Section are touched: Mode / Value / End belong to the cable and do not move.
                return () => { foreach (CableDef c in list) { c.DefinitionIndex = definitionIndex; c.Section = sec; CableStore.Write(c); } };
            });
        }

        public void SetCableSection(int cable, string section) {
            CableEditPrepared(() => {
                string sec = CdRequireSection(section, "section");
                CableDef d = CdRequireCables(new int[] { cable })[0];
                return () => { d.Section = sec; CableStore.Write(d); };
            });
        }

        public int SetCableDefinitionSection(int definitionIndex, string section) {
            // Assigned inside the prepared edit's validation closure and returned after
            // CableEditPrepared completes.
            int changed = 0;
            var prep = Invoke(() => {
                StructuralCableDefinition def = CdRequire(definitionIndex);
                string sec = CdRequireSection(section, "section");
                // A first read finds out whether any cable uses the definition, which decides
                // between the direct update and the prepared edit.
                return Tuple.Create(def, sec, CdUsing(definitionIndex));
            });
            if (prep.Item3.Count == 0) { // nothing references the definition: the analysis is untouched, so this is NOT an edit
                // The updated definition is the one found in the first read. Only its SectionName
                // changes.
                Invoke(() => { prep.Item1.SectionName = prep.Item2; Myglobals.TheFileIsChanged = 1; });
                return 0;
            }
            CableEditPrepared(() => {
                // The definition, section and user list are resolved again inside the prepared
                // edit instead of reusing prep. The write then acts on what the edit itself
                // validated.
                StructuralCableDefinition def = CdRequire(definitionIndex);
                string sec = CdRequireSection(section, "section");
                List<CableDef> list = CdUsing(definitionIndex);
                changed = list.Count;
                // The definition and every cable that uses it change together in one write action,
                // so their sections cannot diverge.
                return () => { def.SectionName = sec; foreach (CableDef c in list) { c.Section = sec; CableStore.Write(c); } };
            });
            return changed;
        }

        public int SetCableDefinitionPretension(int definitionIndex, double tension, int end) {
            // Validate up front: a zero/NaN tension is not a pretension, and a NaN one would poison every cable it is applied to.
            if (!(tension > 0) || double.IsInfinity(tension)) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidValue, "tension", "Tension must be > 0.");
            if (end != 0 && end != 1) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidValue, "end", "end must be 0 (I) or 1 (J).");
            int changed = 0;
            // CdRequire runs first, so an unknown index throws before either path is taken.
            bool unused = Invoke(() => { CdRequire(definitionIndex); return CdUsing(definitionIndex).Count == 0; });
            if (unused) { // no cable yet ⇒ store the definition's value only; the analysis is untouched, so this is NOT an edit
                // With no users, the pretension becomes the definition's stored input only. No L0
                // is solved because there is no geometry to solve against.
                Invoke(() => { StructuralCableDefinition def = CdRequire(definitionIndex); def.Mode = 'T'; def.Value = tension; def.End = end; Myglobals.TheFileIsChanged = 1; });
                return 0;
            }
            CableEditPrepared(() => {
                StructuralCableDefinition def = CdRequire(definitionIndex);
                List<CableDef> list = CdUsing(definitionIndex);
                double[] L0s = new double[list.Count];
                for (int i = 0; i < list.Count; i++) {
                    // Every user's L0 is solved before anything is written. The first cable with
                    // no solution aborts the whole edit as NoSolution, keeping the solver's
                    // message.
                    try { L0s[i] = L0ForTension(list[i], tension, end); }
                    catch (System.ArgumentException ex) { throw CdErr(MIBEZO.CableDefinitionErrorCode.NoSolution, "tension", ex.Message); }
                }
                changed = list.Count;
                return () => {
                    def.Mode = 'T'; def.Value = tension; def.End = end;
                    // Each cable receives its own L0, because the geometry differs per cable,
                    // while all of them share the same tension and end.
                    for (int i = 0; i < list.Count; i++) { CableDef c = list[i]; c.L0 = L0s[i]; c.Mode = 'T'; c.Value = tension; c.End = end; CableStore.Write(c); }
                };
            });
            return changed;
        }

        public string GetCableDefinitionName(int definitionIndex) { return Invoke(() => CdRequire(definitionIndex).Name); }
        public int FindCableDefinition(string name) { return Invoke(() => CdFind(name)); }
        public string GetCableDefinitionSection(int definitionIndex) { return Invoke(() => CdRequire(definitionIndex).SectionName ?? ""); }
        /// <summary>
        /// Returns FindSection's result as it is, so a section name that does not resolve gives 0
        /// or below rather than an error.
        /// </summary>
        public int GetCableDefinitionSectionIndex(int definitionIndex) { return Invoke(() => CableStore.FindSection(CdRequire(definitionIndex).SectionName)); }
        /// <summary>
        /// The cable index is validated with CdRequireCables, so a bad number throws
        /// InvalidCableList.
        /// </summary>
        public int GetCableSectionIndex(int cable) { return Invoke(() => CableStore.FindSection(CdRequireCables(new int[] { cable })[0].Section)); }

        /// <summary>
        /// A relative comparison with a tiny absolute floor, so two equal values pass and nearby
        /// values pass within GraphicDegenerateEps times the larger magnitude.
        /// </summary>
        private static bool CdSame(double a, double b) { return System.Math.Abs(a - b) <= GraphicDegenerateEps * System.Math.Max(System.Math.Abs(a), System.Math.Abs(b)) + 1e-300; }

        public int EnsureCableSection(string name, double area, double elasticModulus, double weightPerLength, double diameter) {
            if (string.IsNullOrWhiteSpace(name)) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidName, "name", "The section name must not be empty.");
            if (!(area > 0) || !CdFinite(area)) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidValue, "area", "Area must be > 0.");
            if (!(elasticModulus > 0) || !CdFinite(elasticModulus)) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidValue, "elasticModulus", "E must be > 0.");
            if (!(weightPerLength >= 0) || !CdFinite(weightPerLength)) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidValue, "weightPerLength", "Weight per length must be >= 0.");
            if (!(diameter > 0) || !CdFinite(diameter)) throw CdErr(MIBEZO.CableDefinitionErrorCode.InvalidValue, "diameter", "Diameter must be > 0.");
            string nm = name.Trim();
            // The material name is derived from the section name, so each cable section has its
            // own material.
            string matName = "CBL_" + nm;
            // For example, an E of 2e11 N/m² becomes 200000 MPa.
            double eMpa = elasticModulus / 1e6;            // N/m^2 -> MPa (stored in the app's MPa)
            // For example, an area of 1e-4 m² and a weight of 10 N/m give 100 kN/m³. Then 1e-4 ×
            // 1000 × 100 reproduces the 10 N/m.
            double wperV = weightPerLength / (area * 1000d);// N/m -> kN/m^3 (W = A*1000*WperV reproduces weightPerLength)
            int prepared = Invoke(() => {
                int sec = FindSectionByName(nm);
                if (sec > 0) {
                    StructuralSection ss; StructuralMaterial ms;
                    // An existing section is accepted only if its area, its material's E and its
                    // resulting weight per length all match the request.
                    bool ok = SectionStoreAccess.TryGetSection(sec, out ss) && ss != null && MaterialStoreAccess.TryGetMaterial(ss.Material, out ms) && ms != null
                              && CdSame(ss.A, area) && CdSame(ms.Elastisity, eMpa) && CdSame(ss.A * ms.WperV * 1000d, weightPerLength);
                    if (!ok) throw CdErr(MIBEZO.CableDefinitionErrorCode.NameConflict, "name", "Section '" + nm + "' already exists with a different area, E or weight.");
                    return sec;
                } else {
                    // A section name is never reused for different data, so a material of that name must also be this exact one.
                    int mexist = FindMaterialByName(matName);
                    // No section of that name exists yet, but a material with the derived name
                    // may. It is reused only if its E and unit weight match; otherwise a name
                    // conflict is raised.
                    if (mexist > 0) { StructuralMaterial mm; if (!(MaterialStoreAccess.TryGetMaterial(mexist, out mm) && mm != null && CdSame(mm.Elastisity, eMpa)) || !CdSame(mm.WperV, wperV)) throw CdErr(MIBEZO.CableDefinitionErrorCode.NameConflict, "name", "Material '" + matName + "' already exists with a different E or unit weight."); }
                    return 0;
                }
            });
            // An exact existing match returns its index without creating or marking anything.
            if (prepared > 0) return prepared; // exact match: idempotent, nothing dirtied
            // The mass per volume passed here is the unit weight divided by 9.81. The same value
            // is set again in the final step below.
            int mat = EnsureMaterial(matName, eMpa, 0.3, wperV / 9.81, 0d, 0d);
            // The section is created as a circle whose depth is the given diameter.
            int sid = EnsureFrameSection(nm, MIBEZO.FrameSectionShape.Circle, new MIBEZO.FrameSectionDimensions { Depth = diameter }, mat);
            // E, unit weight, mass and area are written explicitly after creation, so the stored
            // values are exactly the requested ones, whatever EnsureMaterial and
            // EnsureFrameSection set. Live values are then copied to the drafts.
            Invoke(() => { StructuralMaterial ms; if (MaterialStoreAccess.TryGetMaterial(mat, out ms) && ms != null) { ms.Elastisity = eMpa; ms.WperV = wperV; ms.MassPerVolume = wperV / 9.81; ms.CopyLiveToDraft(); MaterialStoreAccess.MarkDirty(); } StructuralSection ss; if (SectionStoreAccess.TryGetSection(sid, out ss) && ss != null) { ss.A = area; ss.CopyLiveToDraft(); SectionStoreAccess.MarkDirty(); } Myglobals.TheFileIsChanged = 1; });
            return sid;
        }
    }
}
