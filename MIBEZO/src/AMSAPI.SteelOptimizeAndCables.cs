/*
 * These members back the steel section optimizer, design-code selection, tension/compression-only
 * frames and cable members. For optimization, they read per-station frame demands from the cached
 * analysis arrays, gather design combination names and candidate sections, and build a text stamp
 * of forces, settings and member inputs. Model edits call InvalidateAnalysisForEdit before their
 * Invoke, then clear the matching result cache and set Myglobals.TheFileIsChanged to 1 inside it.
 * Most result readers answer only while IsAnalysisCurrentCore is true. Validating cable edits run
 * in two phases: one Invoke checks and prepares an action, then analysis is invalidated, then a
 * second Invoke applies it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO {
    public partial class AMSAPI : IAMSApi, IAMSModelingApi, IAMSSectionApi, IAMSSectionEditApi, IAMSFrameReleaseApi, IAMSShellQueryApi, IAMSGraphicsApi, IAMSResultsApi, IAMSAnalysisApi, IAMSResultsApi2, IAMSTagsApi, IAMSModelEditApi2, IAMSLoadsApi2, IAMSSectionApi2, IAMSLoadsApi3, IAMSModalApi, IAMSReportDataApi, IAMSSectionLibraryApi, IAMSSectionLibraryApi2241, IAMSSteelDesignApi, IAMSSteelDesignApi2, IAMSSteelDesignApi3, IAMSFrameNonlinearApi, IAMSCableApi, IAMSCableBatchApi, IAMSCableCheckApi, IAMSCableDefinitionApi, IAMSShellResultsApi, IAMSPointPickApi, IAMSSurveyPointApi, IAMSAddInDataApi, IAMSFoundationQueryApi, IAMSModelClearApi, IAMSLoadsApi, IAMSLoadQueryApi, IAMSFrameEditApi, IAMSReinforcementApi, IAMSArchitectureApi {
        /// <summary>
        /// Builds one demand row per analysis station of a frame for one output name. The out flag
        /// reports whether any station produced two differing force sets. If any station yields no
        /// values from either source, the whole result becomes an empty list, so callers never see
        /// a partial station set.
        /// </summary>
        private System.Collections.Generic.List<MIBEZO.SteelDesign.SteelStationDemand>
            ReadStations(int frame, string output, double length, out bool envelope) {
            envelope = false;
            var list = new System.Collections.Generic.List<MIBEZO.SteelDesign.SteelStationDemand>();
            MIBEZO.Core.Model.FrameAnalysisResultsCache c = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults;
            // Without a result cache, its first result array, or an output name, there is nothing
            // to read, so the list stays empty.
            if (c == null || c.ResultValue1 == null || string.IsNullOrEmpty(output)) return list;
            // Frame indices are 1-based; row 0 of the first dimension is never used as a frame.
            if (frame < 1 || frame >= c.ResultValue1.GetLength(0)) return list;

            // The station count from the analysis is clamped to what the arrays hold. For example,
            // if the third dimension has length 11, then maxInfo is 10, and a reported count of 0
            // or 15 becomes 10. Stations then run 0..10 inclusive, which is 11 rows.
            int maxStn = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame);
            int maxInfo = c.ResultValue1.GetLength(2) - 1;
            if (maxStn <= 0 || maxStn > maxInfo) maxStn = maxInfo;
            // Only reachable when the third dimension is empty, because maxInfo is then -1.
            if (maxStn < 0) return list;

            System.Collections.Generic.Dictionary<string, CaseSlots> pats;
            // The case and pattern slot maps are built once and shared by the evaluator of every
            // station.
            System.Collections.Generic.Dictionary<string, CaseSlots> ev = BuildCaseSlots(out pats);
            // Eight values per slot: the six force components, followed by the two values that
            // Demand stores as U2 and U3.
            const int N = 8;
            for (int i = 0; i <= maxStn; i++) {
                // Copying the loop variable gives each Read delegate its own station. Capturing i
                // directly would let every delegate see the loop's shared variable.
                int station = i;
                Evaluator ev2 = new Evaluator();
                ev2.Cases = ev; ev2.Patterns = pats; ev2.N = N;
                // Fills the eight values for one result slot at this frame and station. It returns
                // false for a slot outside the second dimension of ResultValue1, which tells the
                // evaluator the slot has no data.
                ev2.Read = delegate(int slot, double[] into) {
                    if (!SlotInRange(c.ResultValue1, 1, slot)) return false;
                    into[0] = Safe(c.ResultValue1, frame, slot, station);
                    into[1] = Safe(c.ResultValue2, frame, slot, station);
                    into[2] = Safe(c.ResultValue3, frame, slot, station);
                    into[3] = Safe(c.ResultValue4, frame, slot, station);
                    into[4] = Safe(c.ResultValue5, frame, slot, station);
                    into[5] = Safe(c.ResultValue6, frame, slot, station);
                    into[6] = Safe(c.ResultValue8L, frame, slot, station);
                    into[7] = Safe(c.ResultValue9L, frame, slot, station);
                    return true;
                };
                // seed and tcl receive two versions of the same station demands; the comparison
                // below decides whether both are kept.
                double[] seed = new double[N], tcl = new double[N];
                // The tension/compression-only station values are tried first. The evaluator over
                // the cached slots is used only when TcDesignStation returns false.
                if (!AnalysisModel.TcDesignStation(output, frame, station, seed, tcl)
                    && !ev2.Eval(output, 0, seed, tcl)) return new System.Collections.Generic.List<MIBEZO.SteelDesign.SteelStationDemand>();
                bool diverge = false;
                // Only the six force components are compared, with a tolerance relative to the
                // larger magnitude and at least 1. For example, seed 100 and tcl 100.00005 give sc
                // ≈ 100 and an allowed gap of 1e-4, so they do not diverge.
                for (int k = 0; k < 6; k++) { double sc = Math.Max(1.0, Math.Max(Math.Abs(seed[k]), Math.Abs(tcl[k])));
                    if (Math.Abs(tcl[k] - seed[k]) > 1e-6 * sc) diverge = true; }
                if (diverge) envelope = true;
                // The station coordinate along the member comes from the stored station positions
                // or the uniform grid.
                double x = StationX(c, frame, station, maxStn, length);
                // When the two sets agree, one row with displacements is written. When they
                // diverge, the tcl row and the seed row share the same x and both drop their
                // displacements.
                list.Add(Demand(x, tcl, !diverge));
                if (diverge) list.Add(Demand(x, seed, false));
            }
            return list;
        }

        // ResultL holds the analysis station coordinates; fall back to the
        // uniform (i/n)*length grid when it does not span the member.
        private static double StationX(MIBEZO.Core.Model.FrameAnalysisResultsCache c, int frame, int station,
                                              int nSt, double length) {
            // With no station spacing, the single station sits at the member start.
            if (nSt <= 0) return 0.0;
            // For example, length 6, station 2 and nSt 4 give 6*2/4 = 3.0.
            double uniform = length * station / nSt;
            // Both the last station and the requested station must fit the second dimension of
            // ResultL before it is indexed.
            if (c.ResultL != null && frame < c.ResultL.GetLength(0)
                && nSt < c.ResultL.GetLength(1) && station < c.ResultL.GetLength(1)) {
                double span = c.ResultL[frame, nSt];
                // Stored coordinates are used only when the last station's coordinate exceeds half
                // the member length. For a 6-unit member, a stored end value of 6 is accepted,
                // while 0 falls back to the uniform grid.
                if (span > length * 0.5) return c.ResultL[frame, station];
            }
            return uniform;
        }

        /// <summary>
        /// Maps the eight-value layout onto a demand: indices 0..5 are P, V2, M33, V3, M22 and T;
        /// indices 6 and 7 become U2 and U3 only when withDisplacement is true, and are zero
        /// otherwise.
        /// </summary>
        private static MIBEZO.SteelDesign.SteelStationDemand Demand(double x, double[] v, bool withDisplacement) {
            return new MIBEZO.SteelDesign.SteelStationDemand {
                X = x, P = v[0], V2 = v[1], M33 = v[2], V3 = v[3], M22 = v[4], T = v[5],
                U2 = withDisplacement ? v[6] : 0.0, U3 = withDisplacement ? v[7] : 0.0
            };
        }

        /// <summary>
        /// Chooses the load combinations to design for, in three tiers. The first is the design
        /// combination list, then every stored combination, then combination and response-spectrum
        /// output items. Each later tier is used only when the earlier ones produced no names.
        /// </summary>
        private System.Collections.Generic.List<string> DesignOutputNames() {
            var names = new System.Collections.Generic.List<string>();
            // Names are deduplicated ignoring case, and the first spelling seen is the one kept.
            var seen = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            MIBEZO.Core.Model.IndexedEntityCollection<MIBEZO.Classes.StructuralLoadCombination> combinations = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.LoadCombinations;
            // The design list is 1-based and bounded by both its count and its array length, so a
            // count larger than the array cannot overrun it.
            if (FrameConcreteDesignModel.DesignLoadsCombinationNumber > 0)
                for (int i = 1; i <= FrameConcreteDesignModel.DesignLoadsCombinationNumber && i < FrameConcreteDesignModel.DesignLoadsCombination.Length; i++) {
                    int id = FrameConcreteDesignModel.DesignLoadsCombination[i];
                    MIBEZO.Classes.StructuralLoadCombination row;
                    // Ids that no longer resolve to a stored combination are skipped silently.
                    if (combinations.TryGet(id, out row) && row != null) AddName(names, seen, row.Name);
                }
            if (names.Count == 0)
                foreach (MIBEZO.Classes.StructuralLoadCombination row in combinations)
                    if (row != null) AddName(names, seen, row.Name);
            if (names.Count == 0)
                foreach (OutputItemInfo item in GetOutputItems()) {
                    if (item.Kind != OutputItemKind.Combination
                        && item.Kind != OutputItemKind.ResponseSpectrumCase) continue;
                    // Output item names containing '~' are left out of the fallback list.
                    if (item.Name != null && item.Name.IndexOf('~') >= 0) continue;
                    AddName(names, seen, item.Name);
                }
            return names;
        }

        /// <summary>
        /// Null or empty names are ignored. Add returns false for a case-insensitive repeat, so the
        /// list keeps only first occurrences, in order.
        /// </summary>
        private static void AddName(System.Collections.Generic.List<string> names, System.Collections.Generic.HashSet<string> seen,
                                           string name) {
            if (string.IsNullOrEmpty(name)) return;
            if (seen.Add(name)) names.Add(name);
        }

        /// <summary>
        /// Collects optimization candidates from every section index 1..GetSectionCount. Missing
        /// sections, and sections for which the mapper returns null, are left out.
        /// </summary>
        private static System.Collections.Generic.List<MIBEZO.SteelDesign.SteelCandidate> AllCandidates() {
            var list = new System.Collections.Generic.List<MIBEZO.SteelDesign.SteelCandidate>();
            int total = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSectionCount();
            for (int s = 1; s <= total; s++) {
                MIBEZO.Classes.StructuralSection sec;
                if (!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(s, out sec) || sec == null) continue;
                MIBEZO.Classes.StructuralMaterial mat = null;
                // A section with a material index of 0 or below is passed to the mapper with a
                // null material.
                if (sec.Material > 0) MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(sec.Material, out mat);
                MIBEZO.SteelDesign.SteelCandidate c = MIBEZO.SteelDesign.SteelSectionMapper.Candidate(s, sec, mat);
                if (c != null) list.Add(c);
            }
            return list;
        }

        /// <summary>
        /// Converts the public options into an optimizer request. Null options give the request's
        /// defaults, and a non-positive TargetRatio becomes 1.0.
        /// </summary>
        private static MIBEZO.SteelDesign.SteelOptRequest ToRequest(SteelOptimizeOptions options) {
            var r = new MIBEZO.SteelDesign.SteelOptRequest();
            if (options == null) return r;
            r.TargetRatio = options.TargetRatio > 0 ? options.TargetRatio : 1.0;
            r.SameSectionPerGroup = options.SameSectionPerGroup;
            r.WebNotLargerThanChord = options.WebNotLargerThanChord;
            if (options.Rules != null)
                foreach (SteelOptimizeRuleInfo ri in options.Rules) {
                    // Null rule entries are skipped, and null string fields become empty strings,
                    // so the request never holds nulls there.
                    if (ri == null) continue;
                    r.Rules.Add(new MIBEZO.SteelDesign.SteelOptRule {
                        Role = ri.Role ?? "",
                        Group = ri.Group ?? "",
                        Families = ri.Families ?? "",
                        MinDepth = ri.MinDepth,
                        MaxDepth = ri.MaxDepth,
                        MinThickness = ri.MinThickness,
                        CustomList = ri.CustomList ?? ""
                    });
                }
            return r;
        }

        /// <summary>
        /// Hashes all eight cached result arrays into a decimal string, or "0" when there is no
        /// cache. Identical arrays always give the same text. unchecked lets the multiply-and-add
        /// wrap on overflow instead of throwing.
        /// </summary>
        private static string ForceFingerprint() {
            MIBEZO.Core.Model.FrameAnalysisResultsCache c = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults;
            if (c == null) return "0";
            unchecked {
                int h = 17;
                Mix(ref h, c.ResultValue1); Mix(ref h, c.ResultValue2);
                Mix(ref h, c.ResultValue3); Mix(ref h, c.ResultValue4);
                Mix(ref h, c.ResultValue5); Mix(ref h, c.ResultValue6);
                Mix(ref h, c.ResultValue8L); Mix(ref h, c.ResultValue9L);
                return h.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        private static void Mix(ref int hash, double[,,] arr) {
            // A missing array still changes the hash, so a null array and an empty one do not
            // contribute the same way.
            if (arr == null) { hash = hash * 31 + 1; return; }
            int a = arr.GetLength(0), b = arr.GetLength(1), c = arr.GetLength(2);
            // The three dimensions are mixed in before the values, so arrays that hold the same
            // numbers in different shapes hash differently.
            hash = hash * 31 + a; hash = hash * 31 + b; hash = hash * 31 + c;
            for (int p = 0; p < a; p++)
                for (int q = 0; q < b; q++)
                    for (int r = 0; r < c; r++) {
                        // The exact bit pattern of each double is folded in as its low and high
                        // 32-bit halves, so any change to a stored value alters the input to the
                        // hash.
                        long bits = System.BitConverter.DoubleToInt64Bits(arr[p, q, r]);
                        hash = hash * 31 + (int)bits + (int)(bits >> 32);
                    }
        }

        /// <summary>
        /// Concatenates everything that affects a design run into one string. That covers the force
        /// fingerprint, code id, file name, global settings, the output list and, per member, its
        /// keys and effective inputs. Two calls give equal text only when all of these format
        /// identically.
        /// </summary>
        private static string Stamp(System.Collections.Generic.IList<MIBEZO.SteelDesign.SteelPrepared> members,
                                           System.Collections.Generic.IList<string> outputs, string codeId) {
            // Forces + member/output keys + code + settings.
            var ic = System.Globalization.CultureInfo.InvariantCulture;
            // Doubles use round-trip "R" formatting in the invariant culture, so the text does not
            // depend on the machine's locale and distinguishes values that differ in any bit.
            var sb = new System.Text.StringBuilder();
            MIBEZO.SteelDesign.SteelDesignSettings s = MIBEZO.SteelDesign.SteelDesignStore.Settings;
            sb.Append(ForceFingerprint()).Append('|');
            sb.Append(codeId).Append('|');
            sb.Append(Myglobals.TheFileName).Append('|');
            sb.Append(s.K22.ToString("R", ic)).Append('|'); sb.Append(s.K33.ToString("R", ic)).Append('|');
            sb.Append(s.FullLengthLb ? '1' : '0').Append('|');
            sb.Append(s.Lb.ToString("R", ic)).Append('|');
            sb.Append(s.CalculateCb ? '1' : '0').Append('|');
            sb.Append(s.Cb.ToString("R", ic)).Append('|');
            sb.Append(s.CheckDeflection ? '1' : '0').Append('|');
            sb.Append(s.DeflectionLimit.ToString("R", ic)).Append('|');
            sb.Append(s.CheckSlenderness ? '1' : '0').Append('|');
            sb.Append(s.HasConnection ? '1' : '0').Append('|');
            sb.Append(s.ConnType).Append('|').Append(s.ConnHoles).Append('|');
            sb.Append(s.ConnHoleDia.ToString("R", ic)).Append('|');
            sb.Append(s.ConnLength.ToString("R", ic)).Append('|');
            if (outputs != null) for (int i = 0; i < outputs.Count; i++) sb.Append(outputs[i]).Append(';');
            if (members != null)
                foreach (MIBEZO.SteelDesign.SteelPrepared p in members) {
                    // Each member starts on its own line. A member without Input writes zeros for
                    // length and factors and omits the connection fields entirely.
                    sb.Append('\n');
                    sb.Append(p.FrameIndex).Append(';'); sb.Append(p.SectionIndex).Append(';');
                    sb.Append((p.Input == null ? 0.0 : p.Input.Length).ToString("R", ic)).Append(';');
                    sb.Append(p.Role).Append(';').Append(p.Group).Append(';').Append(p.Source).Append(';');
                    sb.Append((p.Input == null ? 0.0 : p.Input.K22).ToString("R", ic)).Append(';');
                    sb.Append((p.Input == null ? 0.0 : p.Input.K33).ToString("R", ic)).Append(';');
                    sb.Append((p.Input == null ? 0.0 : p.Input.Lb).ToString("R", ic)).Append(';');
                    sb.Append(p.RoleFrom).Append(';').Append(p.K22From).Append(';');
                    sb.Append(p.K33From).Append(';').Append(p.LbFrom).Append(';');
                    if (p.Input != null) {
                        sb.Append(p.Input.ConnType).Append(';').Append(p.Input.ConnHoles).Append(';');
                        sb.Append(p.Input.ConnHoleDia.ToString("R", ic)).Append(';');
                        sb.Append(p.Input.ConnLength.ToString("R", ic)).Append(';');
                        // A member without a gap override writes an empty field, which keeps it
                        // distinct from an override of 0.
                        sb.Append(p.Input.HasGapOverride ? p.Input.GapOverride.ToString("R", ic) : "").Append(';');
                        sb.Append(p.Input.ConnectorSpacing.ToString("R", ic)).Append(';');
                        sb.Append((int)p.Input.ConnectedLeg);
                    }
                }
            return sb.ToString();
        }

        /// <summary>
        /// Linear search of the last run for the first row with this frame index. It returns null
        /// when no run exists or the frame has no row.
        /// </summary>
        private static MIBEZO.SteelDesign.SteelFrameResult FindRow(int frameIndex) {
            if (MIBEZO.SteelDesign.SteelDesignStore.LastRun == null) return null;
            foreach (MIBEZO.SteelDesign.SteelFrameResult r in MIBEZO.SteelDesign.SteelDesignStore.LastRun)
                if (r != null && r.FrameIndex == frameIndex) return r;
            return null;
        }

        /// <summary>
        /// Ordinal string comparison; null entries in the list are skipped.
        /// </summary>
        private static bool AnyNote(System.Collections.Generic.IList<MIBEZO.SteelDesign.SteelOptPick> picks, string note) {
            if (picks == null) return false;
            for (int i = 0; i < picks.Count; i++) if (picks[i] != null && picks[i].Note == note) return true;
            return false;
        }

        private static SteelMemberDesignInfo ToInfo(MIBEZO.SteelDesign.SteelFrameResult row) {
            var info = new SteelMemberDesignInfo();
            MIBEZO.SteelDesign.SteelDesignExport.Copy(row, info);
            return info;
        }

        /// <summary>
        /// A null array is rejected before the UI call. Inside Invoke, each index is checked
        /// against the current frame count, and one bad index throws for the whole call before any
        /// optimization starts. Duplicates are collapsed by the set.
        /// </summary>
        public SteelOptimizeInfo OptimizeSections(SteelOptimizeOptions options, bool apply, int[] frameIndices) {
            if (frameIndices == null) throw new System.ArgumentNullException("frameIndices");
            return Invoke(() => {
                int total = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                var set = new System.Collections.Generic.HashSet<int>();
                foreach (int i in frameIndices) {
                    if (i < 1 || i > total)
                        throw new System.ArgumentOutOfRangeException("frameIndices",
                            "Frame index " + i + " must be 1.." + total + ".");
                    set.Add(i);
                }
                // An empty selection is never a model-wide optimize (that
                // would rewrite every steel member).
                return set.Count == 0 ? EmptyFilterInfo() : OptimizeCore(options, apply, set);
            });
        }

        /// <summary>
        /// The key must be non-empty. The value is passed to the tag lookup as given, and matching
        /// frames are deduplicated before the optimizer runs.
        /// </summary>
        public SteelOptimizeInfo OptimizeSectionsByTag(SteelOptimizeOptions options, bool apply,
                                                       string key, string value) {
            if (string.IsNullOrEmpty(key))
                throw new System.ArgumentException("Tag key is empty.", "key");
            return Invoke(() => {
                System.Collections.Generic.IEnumerable<int> hits =
                    MIBEZO.Core.Model.ElementTagStore.Find(1, key, value);
                var set = new System.Collections.Generic.HashSet<int>(hits);
                // As with explicit indices, no matches returns the empty-filter result rather than
                // optimizing the whole model.
                return set.Count == 0 ? EmptyFilterInfo() : OptimizeCore(options, apply, set);
            });
        }

        private static SteelOptimizeInfo EmptyFilterInfo() {
            return new SteelOptimizeInfo {
                Applied = false, ChangeCount = 0,
                Message = "No frames match the filter."
            };
        }

        /// <summary>
        /// An active scoped code overrides the CodeId held in settings. The field is read once into
        /// a local so the check and the assignment use the same value.
        /// </summary>
        internal static void ApplyScopedCode() {
            string id = scopedCodeId;
            if (id != null) MIBEZO.SteelDesign.SteelDesignStore.Settings.CodeId = id;
        }

        public string DesignCodeId {
            // Settings are reloaded and the scope reapplied first, so the getter reports the
            // scoped code while one is active. The returned id is the catalog's id for the stored
            // value.
            get {
                return Invoke(() => {
                    MIBEZO.SteelDesign.SteelDesignStore.LoadSettings();
                    ApplyScopedCode();
                    return MIBEZO.SteelDesign.DesignCodeCatalog.Get(MIBEZO.SteelDesign.SteelDesignStore.Settings.CodeId).Id;
                });
            }
            // The requested id is validated before the UI call. The catalog's own id spelling is
            // saved, not the caller's. Saving happens before ApplyScopedCode, so the file gets the
            // requested code while an active scope still wins in memory.
            set {
                MIBEZO.SteelDesign.IDesignCode code = FindImplementedCode(value);
                if (code == null)
                    throw new System.ArgumentException("Unknown or unimplemented design code '" + (value ?? "(null)") +
                        "'. Implemented: " + string.Join(", ", ImplementedIds()) + ".", "value");
                Invoke<bool>(() => {
                    MIBEZO.SteelDesign.SteelDesignStore.LoadSettings();
                    MIBEZO.SteelDesign.SteelDesignStore.Settings.CodeId = code.Id;
                    MIBEZO.SteelDesign.SteelDesignStore.SaveSettings();
                    ApplyScopedCode();
                    return true;
                });
            }
        }

        public string[] ImplementedCodeIds {
            get { return ImplementedIds(); }
        }

        /// <summary>
        /// The scope object records the previous scoped id before it is overwritten, so nested
        /// scopes each hold the value that was active when they were created.
        /// </summary>
        public System.IDisposable UseDesignCode(string id) {
            MIBEZO.SteelDesign.IDesignCode code = FindImplementedCode(id);
            if (code == null)
                throw new System.ArgumentException("Unknown or unimplemented design code '" + (id ?? "(null)") +
                    "'. Implemented: " + string.Join(", ", ImplementedIds()) + ".", "id");
            return Invoke(() => {
                var scope = new DesignCodeScope(this, scopedCodeId);
                scopedCodeId = code.Id;
                MIBEZO.SteelDesign.SteelDesignStore.LoadSettings();
                ApplyScopedCode();
                return (System.IDisposable)scope;
            });
        }

        /// <summary>
        /// Ids appear in catalog order, and only codes marked implemented are included.
        /// </summary>
        private static string[] ImplementedIds() {
            var ids = new System.Collections.Generic.List<string>();
            foreach (MIBEZO.SteelDesign.IDesignCode c in MIBEZO.SteelDesign.DesignCodeCatalog.All)
                if (c.IsImplemented) ids.Add(c.Id);
            return ids.ToArray();
        }

        // Implemented, case-insensitive; null for unknown/unimplemented.
        private static MIBEZO.SteelDesign.IDesignCode FindImplementedCode(string id) {
            // Blank input matches nothing. Otherwise, surrounding whitespace is trimmed before the
            // case-insensitive comparison.
            if (string.IsNullOrWhiteSpace(id)) return null;
            string want = id.Trim();
            foreach (MIBEZO.SteelDesign.IDesignCode c in MIBEZO.SteelDesign.DesignCodeCatalog.All)
                if (c.IsImplemented && string.Equals(c.Id, want, System.StringComparison.OrdinalIgnoreCase)) return c;
            return null;
        }

        // ===================================================================
        // Tension / compression-only members
        // ===================================================================
        private static void RequireTcFrame(int frame) {
            // Frame indices are valid from 1 to the current frame count inclusive.
            int total = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
            if (frame < 1 || frame > total)
                throw new System.ArgumentOutOfRangeException("frame",
                    "Frame index " + frame + " must be 1.." + total + ".");
        }

        /// <summary>
        /// Flag 1 marks tension-only and flag 2 compression-only; a frame holds at most one flag.
        /// Setting true overwrites any other flag. Setting false clears only a matching flag, so
        /// clearing tension-only on a compression-only frame leaves it unchanged. Cached
        /// tension/compression results are dropped after every call.
        /// </summary>
        private void SetTc(int frame, int flag, bool value) {
            InvalidateAnalysisForEdit();
            Invoke(() => {
                RequireTcFrame(frame);
                int cur = FrameTcFlags.Get(frame);
                if (value)
                    FrameTcFlags.Set(frame, flag);
                else if (cur == flag)
                    FrameTcFlags.Set(frame, 0);
                FrameTcResults.Clear();
                Myglobals.TheFileIsChanged = 1;
            });
        }

        public void SetFrameTensionOnly(int frame, bool value) { SetTc(frame, 1, value); }

        public bool GetFrameTensionOnly(int frame) {
            return Invoke(() => {
                RequireTcFrame(frame);
                return FrameTcFlags.Get(frame) == 1;
            });
        }

        public void SetFrameCompressionOnly(int frame, bool value) { SetTc(frame, 2, value); }

        public bool GetFrameCompressionOnly(int frame) {
            return Invoke(() => {
                RequireTcFrame(frame);
                return FrameTcFlags.Get(frame) == 2;
            });
        }

        /// <summary>
        /// Names are listed only while the analysis is current; otherwise an empty list is returned
        /// rather than names from an outdated run.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<string> GetTcResultCaseNames(bool combinations) {
            return Invoke(() => IsAnalysisCurrentCore()
                ? (System.Collections.Generic.IReadOnlyList<string>)FrameTcResults.Names(combinations)
                : new System.Collections.Generic.List<string>());
        }

        public FrameTcCaseResult GetTcCaseResult(string name, bool combination) {
            // Returns null both when the analysis is not current and when no result has that name.
            return Invoke(() => IsAnalysisCurrentCore() ? FrameTcResults.Get(name, combination) : null);
        }

        /// <summary>
        /// Not wrapped in Invoke itself, so it is only called from inside its callers' Invoke. A
        /// missing or outdated result throws KeyNotFoundException instead of returning null.
        /// </summary>
        private FrameTcCaseResult RequireTcCombo(string combination) {
            FrameTcCaseResult r = IsAnalysisCurrentCore() ? FrameTcResults.Get(combination, true) : null;
            if (r == null) throw new System.Collections.Generic.KeyNotFoundException(
                "No tension/compression-only result for combination '" + combination + "'.");
            return r;
        }

        public bool GetCombinationConverged(string combination) {
            return Invoke(() => RequireTcCombo(combination).Converged);
        }

        public int GetCombinationIterations(string combination) {
            return Invoke(() => RequireTcCombo(combination).Iterations);
        }

        public bool GetFrameActive(string name, bool combination, int frame) {
            return Invoke(() => {
                FrameTcCaseResult r = IsAnalysisCurrentCore() ? FrameTcResults.Get(name, combination) : null;
                if (r == null) throw new System.Collections.Generic.KeyNotFoundException(
                    "No tension/compression-only result for '" + name + "'.");
                // Active is indexed by 1-based frame number, so valid frames run 1..Length-1.
                if (r.Active == null || frame < 1 || frame >= r.Active.Length)
                    throw new System.ArgumentOutOfRangeException("frame");
                return r.Active[frame];
            });
        }

        public bool AreTcResultsStale() {
            return Invoke(() => AnalysisModel.TcResultsStale());
        }

        public System.Collections.Generic.IReadOnlyList<string> GetTcWarnings() {
            // Warnings are returned while the analysis is current or while TcResultsStale reports
            // true; otherwise an empty list is returned.
            return Invoke(() => (IsAnalysisCurrentCore() || AnalysisModel.TcResultsStale())
                ? (System.Collections.Generic.IReadOnlyList<string>)FrameTcResults.Warnings()
                : new System.Collections.Generic.List<string>());
        }

        // ===================================================================
        // Cable members
        // ===================================================================
        private static void RequireCableJoint(int j, string nm) {
            // The nm argument names the offending parameter in the exception. Joint indices run
            // 1..GetJointCount.
            int total = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
            if (j < 1 || j > total)
                throw new System.ArgumentOutOfRangeException(nm,
                    "Joint index " + j + " must be 1.." + total + ".");
        }

        /// <summary>
        /// Single-phase edit: invalidates the analysis, then runs the change and clears cable
        /// results in one Invoke.
        /// </summary>
        private void CableEdit(System.Action a) {
            InvalidateAnalysisForEdit();
            Invoke(() => {
                a();
                CableResults.Clear();
                Myglobals.TheFileIsChanged = 1;
            });
        }

        /// <summary>
        /// The prepare step runs first inside its own Invoke, and any exception it throws stops the
        /// edit before the analysis is invalidated. Only the returned action runs after
        /// invalidation, together with clearing cable results and marking the file changed.
        /// </summary>
        private void CableEditPrepared(System.Func<System.Action> prepare) {
            System.Action apply = Invoke(() => prepare());
            InvalidateAnalysisForEdit();
            Invoke(() => {
                apply();
                CableResults.Clear();
                Myglobals.TheFileIsChanged = 1;
            });
        }

        /// <summary>
        /// Returns the two values from CableStore.Props as [a, w]. Sag input treats w as
        /// self-weight and requires it to be positive. An unknown section or one without valid
        /// properties throws.
        /// </summary>
        private static double[] CableProps(CableDef d) {
            double a, w;
            if (!CableStore.Props(d.Section, out a, out w))
                throw new System.ArgumentException("Cable section '" + d.Section +
                    "' was not found or has no valid E / area.");
            return new double[] { a, w };
        }

        public int AddCable(int jointI, int jointJ, string section) {
            // All checks and the chord length run before anything is invalidated. For example,
            // joints at (0,0,0) and (3,4,0) give L = 5. The !(l > 0) test also rejects a NaN
            // length.
            double L = Invoke(() => {
                RequireCableJoint(jointI, "jointI");
                RequireCableJoint(jointJ, "jointJ");
                if (jointI == jointJ) throw new System.ArgumentException("A cable needs two different joints.");
                if (CableStore.FindSection(section) <= 0)
                    throw new System.ArgumentException("Section '" + section + "' was not found.", "section");
                double[] a = CableStore.JointXYZ(jointI);
                double[] b = CableStore.JointXYZ(jointJ);
                double l = System.Math.Sqrt((b[0] - a[0]) * (b[0] - a[0]) + (b[1] - a[1]) * (b[1] - a[1]) + (b[2] - a[2]) * (b[2] - a[2]));
                if (!(l > 0)) throw new System.ArgumentException("Cable joints coincide.");
                return l;
            });
            InvalidateAnalysisForEdit();
            return Invoke(() => {
                // A new cable starts in length mode, with its unstretched length equal to the
                // chord between its joints, and the store's id is returned.
                int id = CableStore.Add(new CableDef {
                    JointI = jointI, JointJ = jointJ, Section = section, L0 = L, Mode = 'L' });
                CableResults.Clear();
                Myglobals.TheFileIsChanged = 1;
                return id;
            });
        }

        public void DeleteCable(int cable) {
            CableEditPrepared(() => {
                // The lookup runs in the prepare phase only, before invalidation; its result is
                // discarded.
                CableStore.Get(cable);
                return () => {
                    CableStore.Delete(cable);
                    // Deleting a cable is followed by removing joints the cable edit left unused.
                    CableUi.RemoveOrphanJointsAfterCableEdit();
                };
            });
        }

        public int CableCount {
            get { return Invoke(() => CableStore.Count); }
        }

        public void SetCableUnstretchedLength(int cable, double L0) {
            // The negated comparison also rejects NaN.
            if (!(L0 > 0) || double.IsInfinity(L0))
                throw new System.ArgumentOutOfRangeException("L0", "L0 must be > 0.");
            CableEditPrepared(() => {
                CableDef d = CableStore.Get(cable);
                return () => {
                    // Length mode clears the tension or sag value and the end selector that the
                    // other modes store.
                    d.L0 = L0; d.Mode = 'L'; d.Value = 0; d.End = 0;
                    CableStore.Write(d);
                };
            });
        }

        public double GetCableUnstretchedLength(int cable) {
            return Invoke(() => CableStore.Get(cable).L0);
        }

        public void SetCablePretension(int cable, double tension, int end) {
            if (!(tension > 0) || double.IsInfinity(tension))
                throw new System.ArgumentOutOfRangeException("tension", "Tension must be > 0.");
            if (end != 0 && end != 1)
                throw new System.ArgumentOutOfRangeException("end", "end must be 0 (I) or 1 (J).");
            CableEditPrepared(() => {
                CableDef d = CableStore.Get(cable);
                double[] p = CableProps(d);
                // The unstretched length is solved from the joint positions, the section's two
                // properties and the target tension. A non-positive or NaN answer throws before
                // the analysis is invalidated.
                double L0 = DRADEREX.Analysis.CatenaryCable.L0FromTension(CableStore.JointXYZ(d.JointI),
                    CableStore.JointXYZ(d.JointJ), p[0], p[1], tension, end);
                if (!(L0 > 0) || double.IsNaN(L0)) throw new System.ArgumentException("No unstretched length gives this tension.");
                return () => {
                    // The cable keeps the input mode, value and end along with the solved length;
                    // the change is applied to the definition read during preparation.
                    d.L0 = L0; d.Mode = 'T'; d.Value = tension; d.End = end;
                    CableStore.Write(d);
                };
            });
        }

        public void SetCableSag(int cable, double sagMid) {
            if (!(sagMid > 0) || double.IsInfinity(sagMid))
                throw new System.ArgumentOutOfRangeException("sagMid", "Sag must be > 0.");
            CableEditPrepared(() => {
                CableDef d = CableStore.Get(cable);
                double[] p = CableProps(d);
                // A sag target needs self-weight, so a section with w of 0 or less is rejected.
                if (!(p[1] > 0)) throw new System.ArgumentException("Sag input needs a cable with self-weight (w > 0).");
                double L0 = DRADEREX.Analysis.CatenaryCable.L0FromSag(CableStore.JointXYZ(d.JointI),
                    CableStore.JointXYZ(d.JointJ), p[0], p[1], sagMid);
                if (!(L0 > 0) || double.IsNaN(L0)) throw new System.ArgumentException("No unstretched length gives this sag.");
                return () => {
                    // Sag mode always stores end 0, because sag is measured at mid-span rather
                    // than at an end.
                    d.L0 = L0; d.Mode = 'S'; d.Value = sagMid; d.End = 0;
                    CableStore.Write(d);
                };
            });
        }

        public int GetCableJointI(int cable) { return Invoke(() => CableStore.Get(cable).JointI); }
        public int GetCableJointJ(int cable) { return Invoke(() => CableStore.Get(cable).JointJ); }
        public string GetCableSection(int cable) { return Invoke(() => CableStore.Get(cable).Section); }

        /// <summary>
        /// Returns null when the analysis is not current, the named result is absent, TI is
        /// missing, or the cable index falls outside 1..TI.Length-1. The other per-cable arrays are
        /// indexed with the same bound.
        /// </summary>
        private CableCaseResult CableRes(string name, bool combination, int cable) {
            CableCaseResult r = IsAnalysisCurrentCore()
                ? CableResults.Get(name, combination) : null;
            if (r == null || r.TI == null || cable < 1 || cable >= r.TI.Length) return null;
            return r;
        }

        /// <summary>
        /// Returns NaN when no result exists. end 1 selects TJ; any other value, including invalid
        /// ones, reads TI.
        /// </summary>
        public double GetCableTension(string name, bool combination, int cable, int end) {
            return Invoke(() => {
                CableCaseResult r = CableRes(name, combination, cable);
                if (r == null) return double.NaN;
                return end == 1 ? r.TJ[cable] : r.TI[cable];
            });
        }

        public double GetCableSag(string name, bool combination, int cable) {
            return Invoke(() => { CableCaseResult r = CableRes(name, combination, cable); return r == null ? double.NaN : r.Sag[cable]; });
        }

        /// <summary>
        /// Unlike the tension and sag readers, a missing result here throws instead of returning a
        /// sentinel.
        /// </summary>
        public DRADEREX.Analysis.CableState GetCableState(string name, bool combination, int cable) {
            return Invoke(() => {
                CableCaseResult r = CableRes(name, combination, cable);
                if (r == null) throw new System.Collections.Generic.KeyNotFoundException(
                    "No cable result for '" + name + "' cable " + cable + ".");
                return r.State[cable];
            });
        }

        /// <summary>
        /// n is checked before the UI call. The n points of three coordinates are allocated here
        /// and filled by CatenaryCable.Shape from the stored end positions, unstretched length, EA
        /// and W; null is returned when no result exists.
        /// </summary>
        public double[][] GetCableShape(string name, bool combination, int cable, int n) {
            if (n < 2) throw new System.ArgumentOutOfRangeException("n", "n must be >= 2.");
            return Invoke(() => {
                CableCaseResult r = CableRes(name, combination, cable);
                if (r == null) return null;
                var p = new double[n][];
                for (int i = 0; i < n; i++) p[i] = new double[3];
                DRADEREX.Analysis.CatenaryCable.Shape(r.XI[cable], r.XJ[cable], r.L0[cable], r.EA[cable],
                                                 r.W[cable], n, p);
                return p;
            });
        }

        public CableCaseResult GetCableCaseResult(string name, bool combination) {
            return Invoke(() => IsAnalysisCurrentCore() ? CableResults.Get(name, combination) : null);
        }

        /// <summary>
        /// Unlike the other cable readers, warnings are returned without checking that the analysis
        /// is current.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<string> GetCableWarnings() {
            return Invoke(() => (System.Collections.Generic.IReadOnlyList<string>)CableResults.Warnings());
        }
    }
}
