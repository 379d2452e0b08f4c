using System;
using System.Collections.Generic;
using System.Globalization;

using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    
    
    /// <summary>
    /// Live progress of an analysis run. Percent is intentionally coarse.
    /// </summary>
    public sealed class AnalysisProgressInfo
    {
        public int Percent { get; set; }
        public string Stage { get; set; }
    }
    
    /// <summary>
    /// Outcome of a run / start. <see cref="ResultsCurrent"/> feeds the results indicator.
    /// </summary>
    public sealed class AnalysisRunResult
    {
        public AnalysisRunStatus Status { get; set; }
        public string Message { get; set; }
        public double ElapsedSeconds { get; set; }
        public bool ResultsCurrent { get; set; }
    }
    
    /// <summary>
    /// One saved result (load combination / case / mode).
    /// </summary>
    public sealed class OutputItemInfo
    {
        public string Name { get; set; }

        /// <summary>Load combination, load case, or mode.</summary>
        public OutputItemKind Kind { get; set; }

        /// <summary>Position in the model's own combination list.</summary>
        public int SourceIndex { get; set; }

        public int Step { get; set; }

        public int ResultSlot { get; set; }

        /// <summary>Combination family, when the API reports one.</summary>
        public ComboKind ComboKind { get; set; }
    }
    
    /// <summary>
    /// Per-station Fmax/Fmin for one line.
    /// </summary>
    public sealed class FrameForceRange
    {
        public int StationIndex { get; set; }

        /// <summary>Along-axis distance of the station from joint I.</summary>
        public double StationDistance { get; set; }
        public FrameForceInfo Max { get; set; }
        public FrameForceInfo Min { get; set; }
    }

    /// <summary>Envelope of the six results at one joint.</summary>
    public sealed class JointResultRange
    {
        public int JointIndex { get; set; }
        public double[] Max { get; set; }
        public double[] Min { get; set; }
    }

    /// <summary>
    /// One joint force set for a load pattern.
    /// </summary>
    public sealed class JointForcesInfo
    {
        public int JointIndex { get; set; }
        public int LoadPattern { get; set; }
        public int CoordinateSystem { get; set; }
        public double Fx { get; set; }
        public double Fy { get; set; }
        public double Fz { get; set; }
        public double Mx { get; set; }
        public double My { get; set; }
        public double Mz { get; set; }

        /// <summary>Vertical force transferred to the parent.</summary>
        public double TransferredFz { get; set; }
    }

    /// <summary>One row of the model's section table.</summary>
    public sealed class SectionPropertiesInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }

        /// <summary>The database's section designation code.</summary>
        public string Designation { get; set; }
        public int MaterialIndex { get; set; }
        public double Area { get; set; }
        public double TorsionalConstant { get; set; }
        public double I33 { get; set; }
        public double I22 { get; set; }
        public double ShearArea2 { get; set; }
        public double ShearArea3 { get; set; }
        public double S33Pos { get; set; }
        public double S33Neg { get; set; }
        public double S22Pos { get; set; }
        public double S22Neg { get; set; }
        public double Z33 { get; set; }
        public double Z22 { get; set; }
        public double R33 { get; set; }
        public double R22 { get; set; }
        public double Depth { get; set; }
        public double Width { get; set; }
        public double FlangeWidth { get; set; }
        public double FlangeThickness { get; set; }
        public double FlangeWidthB { get; set; }
        public double FlangeThicknessB { get; set; }
        public double WebThickness { get; set; }
        public double OuterDiameter { get; set; }
        public double DesignThickness { get; set; }

        public double Height { get; set; }

        /// <summary>The section's property modifiers.</summary>
        public double[] Modifiers { get; set; }
    }
    
    /// <summary>
    /// Which load patterns feed a Ritz / Eigen series.
    /// </summary>
    public sealed class ModalMassSource
    {
        public ModalMassSourceKind Kind { get; set; } = ModalMassSourceKind.UseModel;

        /// <summary>Pattern name and SF, in model order.</summary>
        public IReadOnlyList<KeyValuePair<string, double>> Patterns { get; set; } = new List<KeyValuePair<string, double>>();
        public bool IncludeAdditionalMass { get; set; } = true;
        public bool IncludeLateral { get; set; } = true;
        public bool IncludeVertical { get; set; } = false;
    }
    
    /// <summary>
    /// The model's own mass source, as the API reports it.
    /// </summary>
    public sealed class MassSourceInfo
    {
        public string Name { get; set; }
        public int ElementSelfMass { get; set; }
        public int AdditionalMass { get; set; }
        public int SpecifiedLoadPatterns { get; set; }

        /// <summary>Part of lateral mass when set.</summary>
        public int IncludeLateral { get; set; }

        /// <summary>Part of vertical mass when set.</summary>
        public int IncludeVertical { get; set; }
        public int LumpLateral { get; set; }
        public int PatternsNumber { get; set; }

        /// <summary>The user-specified patterns, by name and SF.</summary>
        public IReadOnlyList<KeyValuePair<string, double>> Patterns { get; set; }

        /// <summary>The split form of this payload.</summary>
        public ModalMassSource AsModalMassSource { get; set; }

        /// <summary>A mass source that names no load pattern can still hold additional masses.</summary>
        public bool IsAdditionalMassOnly { get; set; }
    }
    
    /// <summary>How a Ritz / Eigen modal case is configured (everything except the mass source).</summary>
    public sealed class ModalRunOptions
    {
        public string CaseName { get; set; } = "API_MODAL";
        public bool Ritz { get; set; }
        public double ShiftHz { get; set; }
        public double CutoffHz { get; set; }
        public double Tolerance { get; set; } = 1e-9;
    }
    
    public sealed class ModalPeriodInfo
    {
        public int Mode { get; set; }
        public double PeriodSec { get; set; }
        public double FrequencyHz { get; set; }
        public double CircularFrequency { get; set; }
        public double Eigenvalue { get; set; }
    }
    
    public sealed class ModalParticipationInfo
    {
        public int Mode { get; set; }
        public double PeriodSec { get; set; }
        public double UX { get; set; }
        public double UY { get; set; }
        public double UZ { get; set; }
        public double RX { get; set; }
        public double RY { get; set; }
        public double RZ { get; set; }
        public double SumUX { get; set; }
        public double SumUY { get; set; }
        public double SumUZ { get; set; }
        public double SumRX { get; set; }
        public double SumRY { get; set; }
        public double SumRZ { get; set; }
    }
    
    /// <summary>One joint of one mode.</summary>
    public sealed class ModeShapeJoint
    {
        public int JointIndex { get; set; }
        public double U1 { get; set; }
        public double U2 { get; set; }
        public double U3 { get; set; }
        public double R1 { get; set; }
        public double R2 { get; set; }
        public double R3 { get; set; }
    }
    
    /// <summary>Everything a finished modal run hands back.</summary>
    public sealed class ModalRunResult
    {
        public ModalRunStatus Status { get; set; }
        public string Message { get; set; }
        public string CaseName { get; set; }
        public int ModesFound { get; set; }
        public IReadOnlyList<ModalPeriodInfo> Periods { get; set; } = new ModalPeriodInfo[0];
        public IReadOnlyList<ModalParticipationInfo> Participation { get; set; } = new ModalParticipationInfo[0];
        public IReadOnlyList<IReadOnlyList<ModeShapeJoint>> ModeShapes { get; set; } = new IReadOnlyList<ModeShapeJoint>[0];

        /// <summary>Per-axis static ratios.</summary>
        public double[] StaticRatios { get; set; } = new double[3];

        /// <summary>Per-axis dynamic ratios.</summary>
        public double[] DynamicRatios { get; set; } = new double[3];
        public double ElapsedSeconds { get; set; }

        public bool MassSourceRestored { get; set; }
        public bool MassSourceDiffers { get; set; }
        public string RestoreRunStatus { get; set; }
    }

    /// <summary>Reaction totals of one saved result along the global axes.</summary>
    public sealed class ReactionTotals
    {
        public string OutputName { get; set; }

        /// <summary>Joints that carry reactions for the source.</summary>
        public int RestrainedJoints { get; set; }

        /// <summary>Per-axis X/Y/Z totals over the restrained joints.</summary>
        public double[] Max { get; set; }
        public double[] Min { get; set; }

        /// <summary>False when the totals are a partial sum.</summary>
        public bool IsExact { get; set; }
    }
    
    /// <summary>
    /// One length or force unit with both its API unit string and its display label.
    /// </summary>
    public sealed class DisplayUnitInfo
    {
        public int Quantity { get; set; }

        /// <summary>The API/data unit string.</summary>
        public string Name { get; set; }
        public string Group { get; set; }
        public string DisplayLabel { get; set; }

        public bool IsFactory { get; set; }
        public int Decimals { get; set; }

        /// <summary>The API unit system string.</summary>
        public string ApiUnit { get; set; }

        public double DisplayPerFactory { get; set; }
    }
    
    public sealed class LibrarySectionInfo
    {
        public string Library { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public double Area { get; set; }
        public double Depth { get; set; }
        public double Width { get; set; }
        public double Thickness { get; set; }
        public double R22 { get; set; }
        public double R33 { get; set; }
        public double UnitMass { get; set; }
        public int MaterialIndex { get; set; }
        public double MaterialUnitMass { get; set; }
    }
    
    /// <summary>
    /// Member design inputs and outputs for one frame -- one design table row.
    /// </summary>
    public sealed class SteelMemberDesignInfo
    {
        public int FrameIndex { get; set; }
        public string Name { get; set; }
        public string SectionName { get; set; }
        public int SectionIndex { get; set; }

        /// <summary>Role vocabulary: <c>beam / column / brace</c>.</summary>
        public string Role { get; set; }
        public string Group { get; set; }
        public string Source { get; set; }
        public string CodeId { get; set; }

        /// <summary>Overall fail/pass string.</summary>
        public string Status { get; set; }

        public bool Passed { get; set; }
        public double Ratio { get; set; }

        /// <summary>Governing clause label.</summary>
        public string Clause { get; set; }

        /// <summary>Combination producing the overall governing check.</summary>
        public string Combo { get; set; }

        /// <summary>Design axial force of the governing combination.</summary>
        public double AxialP { get; set; }
        public bool AxialIsTension { get; set; }

        /// <summary>Parsed effective lengths, modifiers, bracing flags.</summary>
        public string InputSummary { get; set; }

        public string Summary { get; set; }

        public SteelGoverningCheck GoverningCheck { get; set; }

        public string GoverningCombo { get; set; }

        public string Notes { get; set; }

        public string[] NoteKeys { get; set; } = new string[0];

        /// <summary>
        /// Where each effective length came from.
        /// </summary>
        public string LcrYSource { get; set; }
        public string LcrZSource { get; set; }
        public string LbSource { get; set; }
        public bool LcrYIsFactor { get; set; }
        public bool LcrZIsFactor { get; set; }

        /// <summary>Effective-length factors K22/K33.</summary>
        public double K22 { get; set; }
        public double K33 { get; set; }

        public bool RuptureChecked { get; set; }
    }

    /// <summary>
    /// Result of one whole-model steel design run.
    /// </summary>
    public sealed class SteelDesignRunInfo
    {
        public bool Ran { get; set; }
        public bool Current { get; set; }

        /// <summary>Frames actually checked.</summary>
        public int Checked { get; set; }
        public int Passed { get; set; }
        public int Failed { get; set; }
        public string CodeId { get; set; }
        public string Message { get; set; }
    }

    /// <summary>One row of the optimiser's section candidate list.</summary>
    public sealed class SteelOptimizeRuleInfo
    {
        public string Role { get; set; }
        public string Group { get; set; }
        public string Families { get; set; }
        public double MinDepth { get; set; }
        public double MaxDepth { get; set; }
        public double MinThickness { get; set; }
        public string CustomList { get; set; }
    }

    /// <summary>Options for one section-optimisation run.</summary>
    public sealed class SteelOptimizeOptions
    {
        public List<SteelOptimizeRuleInfo> Rules { get; set; } = new List<SteelOptimizeRuleInfo>();
        public double TargetRatio { get; set; } = 1.0;

        public bool SameSectionPerGroup { get; set; } = true;

        public bool WebNotLargerThanChord { get; set; } = true;
    }

    /// <summary>One frame's row of the optimiser's change report.</summary>
    public sealed class SteelOptimizeChangeInfo
    {
        public int FrameIndex { get; set; }
        public string Name { get; set; }

        public string Role { get; set; }
        public string Group { get; set; }
        public int OldSection { get; set; }
        public int NewSection { get; set; }
        public string OldName { get; set; }
        public string NewName { get; set; }
        public double OldRatio { get; set; }
        public double NewRatio { get; set; }
        public bool WillChange { get; set; }
        public string Note { get; set; }
    }

    /// <summary>Result of one section-optimisation run.</summary>
    public sealed class SteelOptimizeInfo
    {
        public bool Applied { get; set; }
        public bool UndoRecorded { get; set; }
        public int ChangeCount { get; set; }
        public string Message { get; set; }
        public List<SteelOptimizeChangeInfo> Rows { get; set; } = new List<SteelOptimizeChangeInfo>();
    }

    /// <summary>Tension/compression-only results of one load pattern or combination.</summary>
    public sealed class FrameTcCaseResult
    {
        internal Dictionary<string, double[,]> GuiMax;
        internal Dictionary<string, double[,]> GuiMin;
        internal double[,] TcU;
        internal double[,] TcEL;
        internal Dictionary<int, double> TcPat;
        internal List<FrameTcCaseResult> TcLeaves;

        public string Name { get; set; }
        public bool IsCombination { get; set; }
        public bool Solved { get; set; }
        public bool Converged { get; set; }
        public int Iterations { get; set; }
        public bool[] Active { get; set; }
        public double[] Axial { get; set; }
        public double[] Elongation { get; set; }
        public bool IsEnvelope { get; set; }
        public double[] AxialMin { get; set; }
        public double[] ElongationMin { get; set; }
        public string[] AxialMaxCase { get; set; }
        public string[] AxialMinCase { get; set; }
        public double[,,] StationMax { get; set; }
        public double[,,] StationMin { get; set; }
        public double[,] JointDisplacementMax { get; set; }
        public double[,] JointDisplacementMin { get; set; }
        public double[,] JointReactionMax { get; set; }
        public double[,] JointReactionMin { get; set; }
        public List<string> Warnings { get; } = new List<string>();
        public List<string> Components { get; } = new List<string>();
    }

    /// <summary>Per-frame tension-only (1) / compression-only (2) flag, stored as a frame tag.</summary>
    public static class FrameTcFlags
    {
        public const string TagKey = "AMS.TC";

        private const int FrameSlice = 1;

        public static int Get(int frame)
        {
            // Only the first character of the tag is read. 'T' maps to 1, 'C' maps to 2, and
            // anything else, including a missing tag, maps to 0.
            string v = ElementTagStore.Get(FrameSlice, frame, TagKey);
            if (string.IsNullOrEmpty(v)) return 0;
            if (v[0] == 'T') return 1;
            if (v[0] == 'C') return 2;
            return 0;
        }

        public static void Set(int frame, int flag)
        {
            // Flag 0 removes the tag instead of storing it, so Get returns 0 for that frame.
            if (flag == 0)
                ElementTagStore.Remove(FrameSlice, frame, TagKey);
            else
                ElementTagStore.Set(FrameSlice, frame, TagKey,
                    (flag == 1 ? "T:" : "C:") + 0.0.ToString(CultureInfo.InvariantCulture));
        }
    }

    /// <summary>Holds the tension/compression-only results of the last solve, by pattern and combination.</summary>
    public static class FrameTcResults
    {
        internal static object GuiToken;

        public static int FrameCount { get; private set; }

        /// <summary>
        /// Names are matched case-insensitively, so two cases differing only in case share one
        /// entry.
        /// </summary>
        private static readonly Dictionary<string, FrameTcCaseResult> patterns
            = new Dictionary<string, FrameTcCaseResult>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, FrameTcCaseResult> combos
            = new Dictionary<string, FrameTcCaseResult>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// These lists keep first-insertion order, because dictionary enumeration order is not
        /// relied on.
        /// </summary>
        private static readonly List<string> patternOrder = new List<string>();
        private static readonly List<string> comboOrder = new List<string>();
        private static readonly List<string> warnings = new List<string>();

        public static void Clear()
        {
            patterns.Clear();
            combos.Clear();
            patternOrder.Clear();
            comboOrder.Clear();
            warnings.Clear();
            FrameCount = 0;
            // The GUI token is dropped together with the results it refers to.
            GuiToken = null;
        }

        public static void Begin(int nFrames)
        {
            // Clear runs first, so FrameCount and all earlier results are reset before the new
            // count is set.
            Clear();
            FrameCount = nFrames;
        }

        public static void AddGlobalWarning(string w)
        {
            warnings.Add(w);
        }

        public static void PutPattern(FrameTcCaseResult r)
        {
            // Putting the same name again replaces the result but keeps its original position in
            // the order.
            if (!patterns.ContainsKey(r.Name)) patternOrder.Add(r.Name);
            patterns[r.Name] = r;
        }

        public static void PutCombination(FrameTcCaseResult r)
        {
            if (!combos.ContainsKey(r.Name)) comboOrder.Add(r.Name);
            combos[r.Name] = r;
        }

        public static FrameTcCaseResult Get(string name, bool combo)
        {
            FrameTcCaseResult r;
            // A null name returns null instead of throwing from the dictionary lookup.
            if (name != null && (combo ? combos : patterns).TryGetValue(name, out r)) return r;
            return null;
        }

        public static List<string> Names(bool combo)
        {
            // A copy is returned, so callers cannot change the stored order.
            return new List<string>(combo ? comboOrder : patternOrder);
        }

        public static List<string> Warnings()
        {
            // A copy is returned, so callers cannot add to or clear the global warnings.
            return new List<string>(warnings);
        }
    }
    
    /// <summary>
    /// One cable, persisted on its <see cref="JointI"/> joint as <c>AMS.CABLE#&lt;Seq&gt;</c>.
    /// </summary>
    public sealed class CableDef
    {
        /// <summary>1-based cable number; also the cable's creation order.</summary>
        public int Seq;

        /// <summary>The end that carries the tag.</summary>
        public int JointI;

        /// <summary>The other end; 0 when absent.</summary>
        public int JointJ;

        public int DefinitionIndex;

        public double L0;

        public double Value;

        /// <summary>
        /// 'L' is also what Parse falls back to when the M field is present but empty.
        /// </summary>
        public char Mode = 'L';

        public int End;

        /// <summary>Name of the cable's section in the model's section table.</summary>
        public string Section = "";
    }
    
    /// <summary>
    /// Reads/writes cable records through <see cref="ElementTagStore"/> on joints, and resolves a
    /// stored section name back to an index in the current model's own section table.
    /// </summary>
    public static class CableStore
    {
        public const string Prefix = "AMS.CABLE#";

        private const int NodeSlice = 0;

        private static readonly System.Globalization.CultureInfo ci
            = System.Globalization.CultureInfo.InvariantCulture;
    
        /// <summary>
        /// Every cable tag site, ascending by sequence, read from a single snapshot.
        /// </summary>
        public static System.Collections.Generic.List<CableDef> All()
        {
            var list = new System.Collections.Generic.List<CableDef>();
            var snap = ElementTagStore.Snapshot();
            // A missing snapshot or an empty joint slice means no cables, not an error.
            if (snap == null || snap.Length == 0 || snap[NodeSlice] == null) return list;
            foreach (var site in snap[NodeSlice])
            {
                if (site.Value == null) continue;
                foreach (var kv in site.Value)
                {
                    if (kv.Key == null || !kv.Key.StartsWith(Prefix, StringComparison.Ordinal)) continue;
                    int seq;
                    // Tags whose suffix after the prefix is not an integer are ignored. Seq comes
                    // from the key and JointI from the tag's site, never from the stored value.
                    if (!Int32.TryParse(kv.Key.Substring(Prefix.Length),
                        System.Globalization.NumberStyles.Integer, ci, out seq)) continue;
                    var def = Parse(kv.Value);
                    if (def == null) continue;
                    def.Seq = seq; def.JointI = site.Key;
                    list.Add(def);
                }
            }
            // Positions used by Get and Delete are indexes into this sorted order, not Seq values.
            // For example, with Seq 1, 2 and 5 present, cable 3 is the one with Seq 5.
            list.Sort((a, b) => a.Seq.CompareTo(b.Seq));
            return list;
        }
    
        /// <summary><c>J=2;L0=11.3137;M=L;V=11.3137;E=0;D=0;S=Section1</c>.
        /// The section name goes last. Every number uses "R" + the invariant culture for an
        /// exact double round trip.</summary>
        private static string Format(CableDef d)
        {
            return "J=" + d.JointJ.ToString(ci)
                + ";L0=" + d.L0.ToString("R", ci)
                + ";M=" + d.Mode
                + ";V=" + d.Value.ToString("R", ci)
                + ";E=" + d.End.ToString(ci)
                + ";D=" + d.DefinitionIndex.ToString(ci)
                + ";S=" + d.Section;
        }
    
        /// <summary>Splits each segment at its first '='. A malformed segment is skipped.
        /// <c>S</c> is read from its <c>;S=</c> marker and taken verbatim to the end.</summary>
        private static CableDef Parse(string v)
        {
            // Null or empty tag text yields no cable at all, and All() then skips that tag.
            if (string.IsNullOrEmpty(v)) return null;
            var d = new CableDef();
            // This cuts at the first ";S=". The numeric head is split on ';' only before this
            // point, so the section text is never mistaken for further fields.
            int sm = v.IndexOf(";S=", StringComparison.Ordinal);
            string head = sm >= 0 ? v.Substring(0, sm) : v;
            d.Section = sm >= 0 ? v.Substring(sm + 3) : "";
            foreach (var seg in head.Split(new[] { ';' }))
            {
                int eq = seg.IndexOf('=');
                // When eq is 0 the key is empty, and when it is -1 there is no '=' at all. Either
                // way the segment is ignored and the field keeps its default.
                if (eq <= 0) continue;
                string k = seg.Substring(0, eq);
                string x = seg.Substring(eq + 1);
                switch (k)
                {
                    // A failed TryParse still writes 0 into the field. A bad J, E or D therefore
                    // reads as 0 rather than keeping an earlier value.
                    case "J": Int32.TryParse(x, System.Globalization.NumberStyles.Integer, ci, out d.JointJ); break;
                    case "L0": Double.TryParse(x, System.Globalization.NumberStyles.Float, ci, out d.L0); break;
                    // An empty M value falls back to 'L', matching the field's default. Only the
                    // first character is kept.
                    case "M": d.Mode = x.Length > 0 ? x[0] : 'L'; break;
                    case "V": Double.TryParse(x, System.Globalization.NumberStyles.Float, ci, out d.Value); break;
                    case "E": Int32.TryParse(x, System.Globalization.NumberStyles.Integer, ci, out d.End); break;
                    case "D": Int32.TryParse(x, System.Globalization.NumberStyles.Integer, ci, out d.DefinitionIndex); break;
                }
            }
            return d;
        }
    
        /// <summary>
        /// Each access takes a new snapshot and parses every cable tag.
        /// </summary>
        public static int Count { get { return All().Count; } }
        /// <summary>
        /// HasAny short-circuits so that the full parse runs only when some tag exists.
        /// </summary>
        public static bool Any() { return ElementTagStore.HasAny && All().Count > 0; }
    
        /// <summary>1-based. Throws ArgumentOutOfRangeException for a bad index.</summary>
        public static CableDef Get(int cable)
        {
            var all = All();
            if (cable < 1 || cable > all.Count)
                throw new ArgumentOutOfRangeException("cable", "Cable index " + cable + " must be 1.." + all.Count + ".");
            return all[cable - 1];
        }
    
        public static void Write(CableDef d)
        {
            // The tag key is built from Seq, so writing a cable with an existing Seq and JointI
            // overwrites that record.
            ElementTagStore.Set(NodeSlice, d.JointI, Prefix + d.Seq.ToString(ci), Format(d));
        }
    
        /// <summary>The new sequence is one greater than the current maximum (at least 1), never a
        /// reused gap. Returns the 1-based position of the new cable in creation order.</summary>
        public static int Add(CableDef d)
        {
            var all = All();
            // The new Seq is the maximum existing Seq plus one. For example, with Seq 1, 2 and 5
            // present, the new cable gets Seq 6, so gap 3 is not reused.
            int seq = 1;
            foreach (var c in all) if (c.Seq >= seq) seq = c.Seq + 1;
            d.Seq = seq;
            Write(d);
            // The store is re-read so the return value is the new cable's 1-based position in
            // sorted order. In the example above that position is 4.
            var after = All();
            for (int i = 0; i < after.Count; i++) if (after[i].Seq == seq) return i + 1;
            // This is reached only if the written tag could not be read back. The count is
            // returned as a fallback position.
            return after.Count;
        }
    
        public static void Delete(int cable)
        {
            // Get throws for an out-of-range position before anything is removed.
            var d = Get(cable);
            ElementTagStore.Remove(NodeSlice, d.JointI, Prefix + d.Seq.ToString(ci));
        }
    
        /// <summary>After a joint is deleted and the joints are compacted, clears references to the
        /// deleted joint and shifts higher joint numbers down by one.</summary>
        public static void RemapJointsAfterCompact(int deletedIndex)
        {
            // Joint numbers start at 1, so a non-positive index leaves every record unchanged.
            if (deletedIndex <= 0) return;
            var all = All();
            for (int i = 0; i < all.Count; i++)
            {
                var d = all[i];
                if (d == null) continue;
                // Only the J end is remapped here, because JointI is the site the tag is stored
                // on. Records whose J is unchanged are not rewritten.
                int j = d.JointJ;
                if (j == deletedIndex) j = 0;           // the anchor itself is gone
                else if (j > deletedIndex) j = j - 1;   // everything above renumbers down one
                // For example, if joint 3 is deleted, J=3 becomes 0, J=5 becomes 4 and J=2 stays
                // as it is.
                if (j == d.JointJ) continue;
                d.JointJ = j; Write(d);
            }
        }
    
        /// <summary>
        /// Name -> index against the current model's own section table. Zero when absent or empty.
        /// Identification is by name only (case-insensitive).
        /// </summary>
        public static int FindSection(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            int n = StructuralModelAnalysisBridge.GetSectionCount();
            // Section indexes are scanned from 1 to the count. The first case-insensitive name
            // match wins, and 0 means no section matched.
            for (int i = 1; i <= n; i++)
            {
                StructuralSection s;
                if (SectionStoreAccess.TryGetSection(i, out s) && s != null
                    && string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return 0;
        }
    
        /// <summary>
        /// EA and weight per unit length, from the section's own material.
        /// False when the section or its material does not resolve.
        /// </summary>
        public static bool Props(string section, out double EA, out double w)
        {
            // The outputs are set even when the method returns false, so callers must check the
            // return value.
            EA = 0.0; w = 0.0;
            int idx = FindSection(section);
            if (idx <= 0) return false;
            StructuralSection s;
            if (!SectionStoreAccess.TryGetSection(idx, out s) || s == null) return false;
            StructuralMaterial m;
            if (!MaterialStoreAccess.TryGetMaterial(s.Material, out m) || m == null) return false;
            EA = s.A * m.Elastisity * 1.0e6;
            w = s.A * m.WperV * 1000.0;
            // EA must be finite and positive and w must be non-negative. Otherwise the section is
            // reported as unusable.
            return EA > 0 && !double.IsNaN(EA) && !double.IsInfinity(EA) && w >= 0;
        }
    
        public static double[] JointXYZ(int j)
        {
            // Returns a new array of three values, X, Y and Z, for joint j.
            return new[] { StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), StructuralModelAnalysisBridge.GetZ(j) };
        }
    }
    
    /// <summary>
    /// Result of one cable solve for a load pattern or combination. Every array is indexed by the
    /// cable's position.
    /// </summary>
    public sealed class CableCaseResult
    {
        public string Name { get; set; }
        public bool IsCombination { get; set; }
        public bool Converged { get; set; }
        public int Iterations { get; set; }

        /// <summary>Tension at I / J, per cable.</summary>
        public double[] TI { get; set; }
        public double[] TJ { get; set; }
        public DRADEREX.Analysis.CableState[] State { get; set; }

        /// <summary>Sag, per cable.</summary>
        public double[] Sag { get; set; }

        /// <summary>Unstretched length, per cable.</summary>
        public double[] L0 { get; set; }

        /// <summary>Section EA and weight, per cable.</summary>
        public double[] EA { get; set; }
        public double[] W { get; set; }

        /// <summary>End coordinates, per cable.</summary>
        public double[][] XI { get; set; }
        public double[][] XJ { get; set; }
        public System.Collections.Generic.List<string> Warnings
        {
            get;
        } = new System.Collections.Generic.List<string>();
    }
}
