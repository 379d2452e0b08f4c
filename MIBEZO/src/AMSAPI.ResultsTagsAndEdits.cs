/*
 * Gives plugins access to analysis results, element tags and a few model edits, with the public
 * methods doing their model work inside Invoke. Result reads first map each load case name to
 * result column slots through BuildCaseSlots. They then take precomputed min/max arrays from
 * FrameTcResults, or run an Evaluator whose Read delegate pulls those columns out of the frame or
 * joint result arrays. EnsureCaseResultsLoaded runs first and reloads results when the modal flag
 * asks for it. Tag calls forward to ElementTagStore. Deletions and joint-load edits call
 * InvalidateAnalysisForEdit before changing the model, and deletions then take an undo snapshot
 * and redraw through AfterStructuralDelete.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Classes;
using Newtonsoft.Json;
using CsvHelper;
using CsvHelper.Configuration;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace MIBEZO
{
    /// <summary>
    /// Plugin-facing API: runs each method body on the UI thread.
    /// </summary>
    public partial class AMSAPI : IAMSApi, IAMSModelingApi, IAMSSectionApi, IAMSSectionEditApi, IAMSFrameReleaseApi,
        IAMSShellQueryApi, IAMSGraphicsApi, IAMSResultsApi, IAMSAnalysisApi, IAMSResultsApi2, IAMSTagsApi,
        IAMSModelEditApi2, IAMSLoadsApi2, IAMSSectionApi2, IAMSLoadsApi3, IAMSModalApi, IAMSReportDataApi,
        IAMSSectionLibraryApi, IAMSSectionLibraryApi2241, IAMSSteelDesignApi, IAMSSteelDesignApi2,
        IAMSSteelDesignApi3, IAMSFrameNonlinearApi, IAMSCableApi, IAMSCableBatchApi, IAMSCableCheckApi,
        IAMSCableDefinitionApi, IAMSShellResultsApi, IAMSPointPickApi, IAMSSurveyPointApi, IAMSAddInDataApi,
        IAMSFoundationQueryApi, IAMSModelClearApi, IAMSLoadsApi, IAMSLoadQueryApi, IAMSFrameEditApi,
        IAMSReinforcementApi, IAMSArchitectureApi
    {
        /// <summary>
        /// Reloads case results only when ItIsModalResaults is 1 and then resets the flag to 0, so
        /// later result reads skip the reload until the flag is set to 1 again.
        /// </summary>
        private static void EnsureCaseResultsLoaded()
        {
            if (Myglobals.ItIsModalResaults == 1)
            {
                AnalysisModel.LoadResaults();
                Myglobals.ItIsModalResaults = 0;
            }
        }

        /// <summary>
        /// Convenience overload for callers that need only the case map; the pattern alias map is
        /// built and then discarded.
        /// </summary>
        private static Dictionary<string, CaseSlots> BuildCaseSlots()
        {
            Dictionary<string, CaseSlots> ignored;
            return BuildCaseSlots(out ignored);
        }

        /// <summary>
        /// Result column slots of every load case, keyed by case name.
        /// Non-seismic patterns take the first columns, seismic patterns
        /// follow; each pattern takes DirNum columns (at least one). RS
        /// cases read their response column. patternAlias maps a pattern
        /// name to the slots of the first case that uses it.
        /// </summary>
        private static Dictionary<string, CaseSlots> BuildCaseSlots(out Dictionary<string, CaseSlots> patternAlias)
        {
            // Both maps compare names case-insensitively, so "Dead" and "DEAD" resolve to the same
            // entry.
            patternAlias = new Dictionary<string, CaseSlots>(StringComparer.OrdinalIgnoreCase);
            var result = new Dictionary<string, CaseSlots>(StringComparer.OrdinalIgnoreCase);
            StructuralModel model = MIBEZO.Core.Model.StructuralModelStore.Instance.Model;
            // Counts the non-seismic patterns; seismic slots begin at this count, so it must be
            // known before any case is placed.
            int patternCount = model.LoadPatterns.Count;
            int nonSeismicCount = 0;
            StructuralLoadPattern pattern;
            for (int p = 1; p <= patternCount; p++)
            {
                if (MIBEZO.Core.Model.LoadsStoreAccess.TryGetLoadPattern(p, out pattern) && pattern != null && pattern.Type != "Seismic")
                    nonSeismicCount++;
            }
            for (int i = 1; i <= model.LoadCases.Count; i++)
            {
                StructuralLoadCase loadCase;
                if (!MIBEZO.Core.Model.LoadsStoreAccess.TryGetLoadCase(i, out loadCase) || loadCase == null
                    || string.IsNullOrEmpty(loadCase.Name)) continue;
                // On a duplicate case name only the first case (lowest index) keeps its slots.
                if (result.ContainsKey(loadCase.Name)) continue;
                // Type 2 cases are labelled ResponseSpectrumCase by GetOutputItems; they get a
                // single column placed past the PatternsNumberAll pattern columns, offset by the
                // case's IsAnyResponse value.
                if (loadCase.Type == 2)
                {
                    result[loadCase.Name] = new CaseSlots
                    {
                        Name = loadCase.Name,
                        CaseIndex = i,
                        IsRs = true,
                        Slots = new int[] { Globals.PatternsNumberAll + loadCase.IsAnyResponse }
                    };
                    continue;
                }
                // Apart from type 2, only type 0 cases (labelled LinearStaticCase) are given
                // slots; any other type gets no entry.
                if (loadCase.Type != 0) continue;

                int patternIndex = 0;
                StructuralLoadPattern casePattern = null;
                // Finds the pattern the case refers to by exact, case-sensitive name; the loop
                // does not break, so if names repeat the last matching pattern wins.
                for (int p = 1; p <= patternCount; p++)
                {
                    StructuralLoadPattern candidate;
                    if (!MIBEZO.Core.Model.LoadsStoreAccess.TryGetLoadPattern(p, out candidate) || candidate == null) continue;
                    if (loadCase.AnyLoadPattern == candidate.Name)
                    {
                        patternIndex = p;
                        casePattern = candidate;
                    }
                }
                // A case whose pattern name matches no pattern gets no slots.
                if (patternIndex == 0) continue;

                // Slots are laid out per group: the offset sums max(1, DirNum) over earlier
                // patterns of the same kind. Example: Dead and Live non-seismic, then EQ seismic
                // with DirNum 2. A case on Live gets first = 0 + 1 → slots {1}. A case on EQ
                // starts at nonSeismicCount = 2 and skips the non-seismic earlier patterns, so
                // slots {2, 3}.
                bool seismic = casePattern.Type == "Seismic";
                int first = seismic ? nonSeismicCount : 0;
                for (int p = 1; p < patternIndex; p++)
                {
                    StructuralLoadPattern earlier;
                    if (!MIBEZO.Core.Model.LoadsStoreAccess.TryGetLoadPattern(p, out earlier) || earlier == null) continue;
                    if ((earlier.Type == "Seismic") == seismic)
                        first += Math.Max(1, earlier.Asce.DirNum);
                }
                // A pattern with DirNum 0 or less still takes one column.
                int directions = Math.Max(1, casePattern.Asce.DirNum);
                int[] slots = new int[directions];
                for (int s = 1; s <= directions; s++)
                    slots[s - 1] = first + s - 1;
                result[loadCase.Name] = new CaseSlots { Name = loadCase.Name, CaseIndex = i, IsRs = false, Slots = slots };
                // Only the first case using a pattern becomes its alias, so later cases on the
                // same pattern don't replace it.
                if (!patternAlias.ContainsKey(casePattern.Name))
                    patternAlias[casePattern.Name] = result[loadCase.Name];
            }
            return result;
        }

        /// <summary>
        /// Combo kind classification from the combination type text.
        /// </summary>
        internal static ComboKind ParseComboKind(string type)
        {
            // Null becomes empty and falls through to Linear. The tests run in order, so the first
            // match decides: "Abs Envelope" is classed as Envelope, not Absolute.
            var t = (type ?? string.Empty).Trim();
            if (t.IndexOf("Envel", StringComparison.OrdinalIgnoreCase) >= 0) return ComboKind.Envelope;
            if (t.IndexOf("Abs", StringComparison.OrdinalIgnoreCase) >= 0) return ComboKind.Absolute;
            if (t.IndexOf("SRSS", StringComparison.OrdinalIgnoreCase) >= 0) return ComboKind.Srss;
            if (t.IndexOf("Range", StringComparison.OrdinalIgnoreCase) >= 0) return ComboKind.Range;
            return ComboKind.Linear;
        }

        /// <summary>
        /// Returns the first combination whose name matches case-insensitively, or null when none
        /// does.
        /// </summary>
        private static StructuralLoadCombination FindCombo(string name)
        {
            foreach (var c in MIBEZO.Core.Model.StructuralModelStore.Instance.Model.LoadCombinations)
                if (c != null && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)) return c;
            return null;
        }

        /// <summary>UI thread.</summary>
        public IReadOnlyList<OutputItemInfo> GetOutputItems()
        {
            // Items are listed in the order cases first, sorted by case index, then combinations
            // in model order.
            return Invoke(() =>
            {
                var list = new List<OutputItemInfo>();
                var caseSlots = BuildCaseSlots();
                var rows = new List<CaseSlots>(caseSlots.Values);
                rows.Sort((a, b) => a.CaseIndex.CompareTo(b.CaseIndex));
                foreach (var row in rows)
                {
                    var kind = row.IsRs ? OutputItemKind.ResponseSpectrumCase : OutputItemKind.LinearStaticCase;
                    // A single-slot case reports Step 1 and that slot. A multi-slot case's own
                    // item reports Step 0 and ResultSlot -1, since it stands for all its
                    // directions.
                    list.Add(new OutputItemInfo
                    {
                        Name = row.Name,
                        Kind = kind,
                        SourceIndex = row.CaseIndex,
                        Step = row.Slots.Length == 1 ? 1 : 0,
                        ResultSlot = row.Slots.Length == 1 ? row.Slots[0] : -1
                    });
                    // Directional cases also expose one item per
                    // direction (~N).
                    if (row.Slots.Length > 1)
                        for (int step = 0; step < row.Slots.Length; step++)
                            list.Add(new OutputItemInfo
                            {
                                Name = row.Name + "~" + (step + 1),
                                Kind = kind,
                                SourceIndex = row.CaseIndex,
                                Step = step + 1,
                                ResultSlot = row.Slots[step]
                            });
                }
                foreach (var rc in MIBEZO.Core.Model.StructuralModelStore.Instance.Model.LoadCombinations)
                {
                    if (rc == null || string.IsNullOrEmpty(rc.Name)) continue;
                    // Combinations have no result column of their own, so the slot is -1 and
                    // ComboKind carries how they combine.
                    list.Add(new OutputItemInfo
                    {
                        Name = rc.Name,
                        Kind = OutputItemKind.Combination,
                        SourceIndex = rc.Index,
                        Step = 0,
                        ResultSlot = -1,
                        ComboKind = ParseComboKind(rc.Type)
                    });
                }
                // The cast makes the lambda return the interface type, so Invoke's result matches
                // the method's return type.
                return (IReadOnlyList<OutputItemInfo>) list;
            });
        }


        /// <summary>Slot is a valid first index of the given column dim.</summary>
        private static bool SlotInRange(Array a, int dim, int slot)
        {
            // Rejects a null array, a negative slot, or a slot at or past the length of dimension
            // dim.
            return a != null && slot >= 0 && slot < a.GetLength(dim);
        }

        /// <summary>UI thread.</summary>
        public bool TryGetFrameForces(int frameIndex, string outputName, out IReadOnlyList<FrameForceRange> stations)
        {
            // Single output reads go through the envelope path with a one-item list, so the min
            // and max are that output's own range.
            return TryGetFrameForcesEnvelope(frameIndex, new string[] { outputName }, out stations);
        }

        /// <summary>
        /// UI thread: per-station min/max frame forces over all the given
        /// outputs.
        /// </summary>
        public bool TryGetFrameForcesEnvelope(
            int frameIndex,
            IEnumerable<string> outputNames,
            out IReadOnlyList<FrameForceRange> stations)
        {
            // A lambda cannot capture an out parameter, so the result is built in local and copied
            // to stations after Invoke returns.
            IReadOnlyList<FrameForceRange> local = null;
            // The names are copied on the calling thread before Invoke; a null sequence becomes an
            // empty list and then makes the call return false.
            var names = outputNames == null ? new List<string>() : new List<string>(outputNames);
            bool ok = Invoke(() =>
            {
                if (!IsAnalysisCurrentCore() || names.Count == 0) return false;
                EnsureCaseResultsLoaded();
                // Snapshot one reference to the results store.
                var fr = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults;
                if (fr == null || fr.ResultValue1 == null) return false;
                // Frame indices are 1-based and index dimension 0 directly, so the index must be
                // below its length.
                if (frameIndex < 1 || frameIndex >= fr.ResultValue1.GetLength(0)) return false;

                // Stations run 0..secs inclusive. When the bridge reports no sections, the last
                // index of the station dimension is used instead, e.g. a length of 11 gives
                // stations 0..10.
                int secs = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frameIndex);
                if (secs <= 0) secs = fr.ResultValue1.GetLength(2) - 1;
                if (secs < 0 || secs >= fr.ResultValue1.GetLength(2)) return false;

                Dictionary<string, CaseSlots> patternAlias;
                Dictionary<string, CaseSlots> caseSlots = BuildCaseSlots(out patternAlias);
                var list = new List<FrameForceRange>();
                for (int station = 0; station <= secs; station++)
                {
                    // Copies the shared loop variable so the Read closure below captures this
                    // station's value.
                    int index = station;
                    var eval = new Evaluator
                    {
                        Cases = caseSlots,
                        Patterns = patternAlias,
                        N = 6,
                        Read = (int slot, double[] into) =>
                        {
                            if (!SlotInRange(fr.ResultValue1, 1, slot)) return false;
                            into[0] = Safe(fr.ResultValue1, frameIndex, slot, index);
                            into[1] = Safe(fr.ResultValue2, frameIndex, slot, index);
                            into[2] = Safe(fr.ResultValue3, frameIndex, slot, index);
                            into[3] = Safe(fr.ResultValue4, frameIndex, slot, index);
                            into[4] = Safe(fr.ResultValue5, frameIndex, slot, index);
                            into[5] = Safe(fr.ResultValue6, frameIndex, slot, index);
                            return true;
                        }
                    };
                    double[] rowMin = new double[6], rowMax = new double[6];
                    double[] cmin = new double[6], cmax = new double[6];
                    for (int i = 0; i < names.Count; i++)
                    {
                        // Solved precomputed station ranges are used when this frame and station
                        // fall inside StationMax. Otherwise the Evaluator computes the range from
                        // the slot maps, and any output it can't evaluate fails the whole call.
                        FrameTcCaseResult tc = FrameTcResults.Get(names[i], true);
                        if (tc != null && tc.Solved && tc.StationMax != null &&
                            frameIndex < tc.StationMax.GetLength(0) && index < tc.StationMax.GetLength(1))
                        {
                            for (int k = 0; k < 6; k++) { cmin[k] = tc.StationMin[frameIndex, index, k]; cmax[k] = tc.StationMax[frameIndex, index, k]; }
                        }
                        else if (!eval.Eval(names[i], 0, cmin, cmax)) return false;
                        for (int k = 0; k < 6; k++)
                        {
                            // The first output seeds the row and later outputs only widen it.
                            // Example: M3 ranges [-5, 10] and [-8, 6] give a station range of [-8,
                            // 10].
                            if (i == 0) { rowMin[k] = cmin[k]; rowMax[k] = cmax[k]; continue; }
                            rowMin[k] = Math.Min(rowMin[k], cmin[k]);
                            rowMax[k] = Math.Max(rowMax[k], cmax[k]);
                        }
                    }
                    // The distance stays 0 when ResultL is missing or has no entry for this frame
                    // and station.
                    double dist = 0;
                    if (fr.ResultL != null && frameIndex < fr.ResultL.GetLength(0) && index < fr.ResultL.GetLength(1))
                        dist = fr.ResultL[frameIndex, index];
                    list.Add(new FrameForceRange
                    {
                        StationIndex = station,
                        StationDistance = dist,
                        Max = MakeForce(frameIndex, station, dist, rowMax),
                        Min = MakeForce(frameIndex, station, dist, rowMin)
                    });
                }
                local = list;
                return true;
            });
            stations = ok ? local : null;
            return ok;
        }

        /// <summary>
        /// Maps component order P, V2, M3, V3, M2, T onto named fields. OutputCaseIndex is -1
        /// because the values may come from several outputs.
        /// </summary>
        private static FrameForceInfo MakeForce(int frame, int station, double dist, double[] v)
        {
            return new FrameForceInfo
            {
                FrameIndex = frame, OutputCaseIndex = -1, StationIndex = station, StationDistance = dist,
                AxialP = v[0], ShearV2 = v[1], MomentM3 = v[2], ShearV3 = v[3], MomentM2 = v[4], TorsionT = v[5]
            };
        }

        /// <summary>UI thread.</summary>
        public bool TryGetJointDisplacement(int jointIndex, string outputName, out JointResultRange displacement)
        {
            return TryGetJointResult(jointIndex, outputName, false, out displacement);
        }

        /// <summary>UI thread.</summary>
        public bool TryGetJointReaction(int jointIndex, string outputName, out JointResultRange reaction)
        {
            return TryGetJointResult(jointIndex, outputName, true, out reaction);
        }

        /// <summary>
        /// Shared by displacement and reaction reads. Unlike frame results, joint arrays here are
        /// 0-based, hence jointIndex - 1 throughout.
        /// </summary>
        private bool TryGetJointResult(int jointIndex, string outputName, bool reactions, out JointResultRange value)
        {
            JointResultRange local = null;
            bool ok = Invoke(() =>
            {
                if (!IsAnalysisCurrentCore()) return false;
                if (jointIndex < 1 || jointIndex > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount()) return false;
                // Reactions are reported only for joints with at least one degree of freedom fixed
                // (a Fix value of 1); a free joint returns false.
                if (reactions && !(
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixX(jointIndex) == 1 ||
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixY(jointIndex) == 1 ||
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixZ(jointIndex) == 1 ||
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRx(jointIndex) == 1 ||
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRy(jointIndex) == 1 ||
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRz(jointIndex) == 1)) return false;

                EnsureCaseResultsLoaded();
                FrameTcCaseResult tc = FrameTcResults.Get(outputName, true);
                double[,] fastMax = tc == null || !tc.Solved ? null : (reactions ? tc.JointReactionMax : tc.JointDisplacementMax);
                double[,] fastMin = tc == null || !tc.Solved ? null : (reactions ? tc.JointReactionMin : tc.JointDisplacementMin);
                if (fastMax != null && fastMin != null && jointIndex - 1 < fastMax.GetLength(0) && jointIndex - 1 < fastMin.GetLength(0))
                {
                    double[] tcMin = new double[6], tcMax = new double[6];
                    // The names are crossed: tcMin receives the max row and tcMax the min row.
                    // They are then assigned crosswise, so Max ends up holding the *Max array and
                    // Min the *Min array.
                    for (int k = 0; k < 6; k++) { tcMin[k] = fastMax[jointIndex - 1, k]; tcMax[k] = fastMin[jointIndex - 1, k]; }
                    local = new JointResultRange { JointIndex = jointIndex, Max = tcMin, Min = tcMax };
                    return true;
                }
                double[,,] source = reactions
                    ? Globals.PNodeReactions
                    : Globals.UDispAllPattern;
                // Fallback arrays are laid out [component, slot, joint] and need at least six
                // components and a column for this joint.
                if (source == null || source.GetLength(0) < 6 || jointIndex - 1 >= source.GetLength(2)) return false;

                Dictionary<string, CaseSlots> patternAlias;
                Dictionary<string, CaseSlots> caseSlots = BuildCaseSlots(out patternAlias);
                var eval = new Evaluator
                {
                    Cases = caseSlots,
                    Patterns = patternAlias,
                    N = 6,
                    Read = (int slot, double[] into) =>
                    {
                        if (!SlotInRange(source, 1, slot)) return false;
                        for (int k = 0; k < 6; k++)
                            into[k] = source[k, slot, jointIndex - 1];
                        return true;
                    }
                };
                double[] rowMin = new double[6], rowMax = new double[6];
                // Unlike the frame path, the only source here is the Evaluator; a false result
                // leaves value null.
                if (!eval.Eval(outputName, 0, rowMin, rowMax)) return false;
                local = new JointResultRange { JointIndex = jointIndex, Max = rowMax, Min = rowMin };
                return true;
            });
            value = ok ? local : null;
            return ok;
        }

        // ------------------------------------------------------------
        // Element tagging
        private static int TagCount(TaggedElementKind kind)
        {
            // Returns the current element count for the kind; any other enum value throws.
            switch (kind)
            {
                case TaggedElementKind.Joint: return MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
                case TaggedElementKind.Frame: return MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                case TaggedElementKind.Shell: return MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
                default: throw new ArgumentOutOfRangeException(nameof(kind));
            }
        }

        private static void CheckTagIndex(TaggedElementKind kind, int index)
        {
            // Tag indices are 1-based and must be within the current element count for the kind.
            int count = TagCount(kind);
            if (index < 1 || index > count)
                throw new ArgumentOutOfRangeException(nameof(index),
                    kind + " index must be 1.." + count + ".");
        }

        /// <summary>UI thread.</summary>
        public void SetTag(TaggedElementKind kind, int index, string key, string value)
        {
            // The key is checked on the calling thread; the index check needs the model, so it
            // runs inside Invoke.
            if (string.IsNullOrEmpty(key)) throw new ArgumentException("Tag key is empty.", nameof(key));
            Invoke(() =>
            {
                CheckTagIndex(kind, index);
                MIBEZO.Core.Model.ElementTagStore.Set((int)kind, index, key, value);
                // Setting a tag marks the file as changed, even when the value was already the
                // same.
                Myglobals.TheFileIsChanged = 1;
            });
        }

        /// <summary>
        /// No index check here; the lookup result is whatever ElementTagStore returns for this
        /// kind, index and key.
        /// </summary>
        public string GetTag(TaggedElementKind kind, int index, string key)
        {
            return Invoke(() => MIBEZO.Core.Model.ElementTagStore.Get((int)kind, index, key));
        }

        public bool RemoveTag(TaggedElementKind kind, int index, string key)
        {
            return Invoke(() =>
            {
                bool removed = MIBEZO.Core.Model.ElementTagStore.Remove((int)kind, index, key);
                // The file is marked changed only when a tag was actually removed.
                if (removed) Myglobals.TheFileIsChanged = 1;
                return removed;
            });
        }

        public IReadOnlyDictionary<string, string> GetTags(TaggedElementKind kind, int index)
        {
            return Invoke(() => MIBEZO.Core.Model.ElementTagStore.GetAll((int)kind, index));
        }

        /// <summary>
        /// Marks the file changed whether or not the element had any tags.
        /// </summary>
        public void ClearTags(TaggedElementKind kind, int index)
        {
            Invoke(() =>
            {
                MIBEZO.Core.Model.ElementTagStore.ClearElement((int)kind, index);
                Myglobals.TheFileIsChanged = 1;
            });
        }

        public IReadOnlyList<int> FindByTag(TaggedElementKind kind, string key, string value = null)
        {
            // Only null is rejected; unlike SetTag, an empty key is passed on to Find.
            if ((object)key == null) throw new ArgumentNullException(nameof(key));
            return Invoke(() => MIBEZO.Core.Model.ElementTagStore.Find((int)kind, key, value));
        }

        private static void RefuseWhenLinksExist()
        {
            // Any link element at all blocks frame and joint deletion, whatever joints the links
            // use.
            if (MIBEZO.Core.Model.StructuralModelStore.Instance.Model.LinkElements.Count > 0)
                throw new InvalidOperationException(
                    "The model contains link elements; DeleteFrame/DeleteJoint are refused because joint " +
                    "renumbering does not update links.");
        }

        /// <summary>UI thread. Links are refused (they reference joints by index).</summary>
        public void DeleteFrame(int frameIndex)
        {
            // Any structural edit drops the case results.
            InvalidateAnalysisForEdit();
            // InvalidateAnalysisForEdit above runs before this range check, so it happens even
            // when the call then throws.
            Invoke(() =>
            {
                if (frameIndex < 1 || frameIndex > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount())
                    throw new IndexOutOfRangeException("Frame " + frameIndex + " does not exist.");
                RefuseWhenLinksExist();
                // A one-item list reuses the batch frame deletion path.
                new Form1Modules().ApiDeleteFrames(new List<int> { frameIndex });
                AfterStructuralDelete();
            });
        }

        /// <summary>UI thread. Joints still used by shells are refused.</summary>
        public void DeleteJoint(int jointIndex, bool deleteConnectedFrames = false)
        {
            InvalidateAnalysisForEdit();
            Invoke(() =>
            {
                StructuralModel model = MIBEZO.Core.Model.StructuralModelStore.Instance.Model;
                // Checks run in order: range, links, shells, connected frames. The first failure
                // throws before anything is deleted.
                if (jointIndex < 1 || jointIndex > model.Joints.Count)
                    throw new IndexOutOfRangeException("Joint " + jointIndex + " does not exist.");
                RefuseWhenLinksExist();
                for (int i = 1; i <= model.ShellElements.Count; i++)
                {
                    var shell = model.ShellElements[i];
                    if (shell?.JointIndices != null && shell.JointIndices.Contains(jointIndex))
                        throw new InvalidOperationException("Joint " + jointIndex + " is used by shell " + i + ".");
                }
                var dependentFrames = new List<int>();
                for (int i = 1; i <= model.FrameElements.Count; i++)
                {
                    StructuralFrameElement frame = model.FrameElements[i];
                    if (frame != null &&
                        (frame.StartJointIndex == jointIndex || frame.EndJointIndex == jointIndex))
                        dependentFrames.Add(i);
                }
                // Without deleteConnectedFrames, a joint that any frame uses is refused and the
                // message gives how many frames use it.
                if (dependentFrames.Count > 0 && !deleteConnectedFrames)
                    throw new InvalidOperationException("Joint " + jointIndex + " is used by " +
                        dependentFrames.Count + " frame(s); pass deleteConnectedFrames = true.");
                // With connected frames, the frames that use the joint are deleted; a joint no
                // frame uses goes through the free-joint path.
                if (dependentFrames.Count > 0) new Form1Modules().ApiDeleteFrames(dependentFrames);
                else Form1Modules.ApiDeleteFreeJoint(jointIndex);
                AfterStructuralDelete();
            });
        }

        // Shared tail: undo snapshot, redraw and selection refresh.
        private void AfterStructuralDelete()
        {
            // The undo snapshot is skipped while updateDepth is above zero. A snapshot failure is
            // only logged as a warning and does not stop the redraw.
            if (Volatile.Read(ref updateDepth) == 0)
            {
                try { mainForm.MakeTempFiles(true); }
                catch (Exception ex) { Log("Undo snapshot could not be created: " + ex.Message, LogLevel.Warning); }
            }
            Myglobals.TheFileIsChanged = 1;
            // Redraws the 2D, 3D and elevation views in turn; errors while refilling the selection
            // list are swallowed.
            var open = new DROWcls();
            open.Render2d();
            open.Render3d();
            open.Renderelev();
            try { mainForm.FillSellectedList(); } catch { }
        }

        private static void CheckPattern1(int loadPattern)
        {
            // Load patterns are 1-based, from 1 to Loads.Number.
            if (loadPattern < 1 || loadPattern > Loads.Number)
                throw new ArgumentOutOfRangeException(nameof(loadPattern),
                    "Load pattern " + loadPattern + " does not exist.");
        }

        /// <summary>UI thread.</summary>
        public bool TryGetJointForces(int jointIndex, int loadPattern, out JointForcesInfo forces)
        {
            JointForcesInfo local = null;
            bool ok = Invoke(() =>
            {
                StructuralModel model = MIBEZO.Core.Model.StructuralModelStore.Instance.Model;
                // Only the lower bound of the pattern is checked; an unknown pattern simply finds
                // no entry and returns false.
                if (jointIndex < 1 || jointIndex > model.Joints.Count || loadPattern < 1) return false;
                StructuralJoint jt = model.Joints[jointIndex];
                StructuralJointLoadValues ld;
                // LoadsByPattern is keyed by the 0-based pattern position.
                if (jt?.LoadsByPattern == null || !jt.LoadsByPattern.TryGetValue(loadPattern - 1, out ld) || ld == null)
                    return false;

                // After analysis the transferred Z load (Zs) also counts
                // as a load on the joint.
                double seismicZs = Myglobals.IfAnalysis == 1 ? ld.ForceZs : 0;
                // The reported Fz excludes the transferred part, which is returned separately as
                // TransferredFz.
                double fz = ld.ForceZ - ld.ForceZs;
                // Example: ForceZ -10 and ForceZs -10 with nothing else gives fz 0. Before
                // analysis this returns false; after analysis it returns Fz 0 and TransferredFz
                // -10.
                if (ld.ForceX == 0 && ld.ForceY == 0 && fz == 0 &&
                    ld.MomentXX == 0 && ld.MomentYY == 0 && ld.MomentZZ == 0 && seismicZs == 0) return false;

                local = new JointForcesInfo
                {
                    JointIndex = jointIndex, LoadPattern = loadPattern,
                    CoordinateSystem = ld.CoordinateSystem,
                    Fx = ld.ForceX, Fy = ld.ForceY, Fz = fz,
                    Mx = ld.MomentXX, My = ld.MomentYY, Mz = ld.MomentZZ,
                    TransferredFz = ld.ForceZs
                };
                return true;
            });
            forces = ok ? local : null;
            return ok;
        }

        /// <summary>UI thread.</summary>
        public void SetJointForces(int jointIndex, int loadPattern, double fx, double fy, double fz,
            double mx, double my, double mz)
        {
            // Non-finite inputs are rejected before results are invalidated, so a bad value leaves
            // the analysis state untouched.
            RequireFinite(fx, nameof(fx)); RequireFinite(fy, nameof(fy)); RequireFinite(fz, nameof(fz));
            RequireFinite(mx, nameof(mx)); RequireFinite(my, nameof(my)); RequireFinite(mz, nameof(mz));
            InvalidateAnalysisForEdit();
            Invoke(() =>
            {
                // Joint and pattern are validated inside Invoke, after InvalidateAnalysisForEdit
                // has already run.
                EnsureJointIndex(jointIndex);
                CheckPattern1(loadPattern);
                int k = loadPattern - 1;
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetPowerX(jointIndex, k, fx);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetPowerY(jointIndex, k, fy);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetPowerZ(jointIndex, k, fz);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetMomentXx(jointIndex, k, mx);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetMomentYy(jointIndex, k, my);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetMomentZz(jointIndex, k, mz);
                // Forces set through the API reset the coordinate system
                // to 0.
                StructuralJoint joint = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.Joints[jointIndex];
                StructuralJointLoadValues lv;
                // The reset applies only when the joint already has an entry for this pattern.
                if (joint.LoadsByPattern != null && joint.LoadsByPattern.TryGetValue(k, out lv) && lv != null)
                    lv.CoordinateSystem = 0;
                // Each joint changed here is committed on its own.
                MIBEZO.Core.Model.StructuralModelMutationService.CommitJoint(jointIndex);
            });
        }

        /// <summary>UI thread.</summary>
        public int ClearJointForcesForPattern(int loadPattern)
        {
            // Only the lower bound is checked here; a pattern past the last one finds no entries
            // and returns 0.
            if (loadPattern < 1) throw new ArgumentOutOfRangeException(nameof(loadPattern));
            InvalidateAnalysisForEdit();
            return Invoke(() =>
            {
                int position = loadPattern - 1;
                int changed = 0;
                StructuralModel model = MIBEZO.Core.Model.StructuralModelStore.Instance.Model;
                for (int i = 1; i <= model.Joints.Count; i++)
                {
                    StructuralJoint jt = model.Joints[i];
                    StructuralJointLoadValues ld;
                    if (jt?.LoadsByPattern == null || !jt.LoadsByPattern.TryGetValue(position, out ld) || ld == null) continue;
                    // Joints whose six values are all zero are skipped and not counted, even when
                    // their ForceZs is not zero.
                    if (ld.ForceX == 0 && ld.ForceY == 0 && ld.ForceZ == 0 &&
                        ld.MomentXX == 0 && ld.MomentYY == 0 && ld.MomentZZ == 0) continue;
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetPowerX(i, position, 0);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetPowerY(i, position, 0);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetPowerZ(i, position, 0);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetMomentXx(i, position, 0);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetMomentYy(i, position, 0);
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetMomentZz(i, position, 0);
                    // Unlike SetJointForces, clearing also zeroes the transferred Z value.
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetPowerZs(i, position, 0);
                    MIBEZO.Core.Model.StructuralModelMutationService.CommitJoint(i);
                    // The return value counts joints cleared. Example: three joints loaded in
                    // pattern 2 are cleared at position 1 and the method returns 3.
                    changed++;
                }
                return changed;
            });
        }

        /// <summary>
        /// UI thread. Converts a load per projected length into a uniform
        /// load per frame length and adds it.
        /// </summary>
        public void AddFrameUniformLoadProjected(int frameIndex, int loadPattern,
            double valuePerProjectedLength, ShellLoadDirectionKind direction)
        {
            RequireFinite(valuePerProjectedLength, nameof(valuePerProjectedLength));
            // Only global directions are accepted, because the projection below uses the global
            // axes.
            if (direction != ShellLoadDirectionKind.GlobalX
                && direction != ShellLoadDirectionKind.GlobalY
                && direction != ShellLoadDirectionKind.Gravity)
                throw new ArgumentException("Projected loads are defined for global directions only (GlobalX, GlobalY, Gravity).",
                    nameof(direction));
            double file = Invoke(() =>
            {
                StructuralModel model = MIBEZO.Core.Model.StructuralModelStore.Instance.Model;
                if (frameIndex < 1 || frameIndex > model.FrameElements.Count)
                    throw new IndexOutOfRangeException("Frame " + frameIndex + " does not exist.");
                StructuralFrameElement frame = model.FrameElements[frameIndex];
                StructuralJoint i = model.Joints[frame.StartJointIndex];
                StructuralJoint j = model.Joints[frame.EndJointIndex];
                double dx = j.X - i.X, dy = j.Y - i.Y, dz = j.Z - i.Z;
                // L is the true frame length; frames shorter than 1e-12 are rejected to avoid
                // dividing by zero.
                double L = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (L <= 1e-12) throw new InvalidOperationException("Frame " + frameIndex + " has zero length.");
                // Length projected on the plane normal to the load
                // direction.
                double projected;
                switch (direction)
                {
                    case ShellLoadDirectionKind.GlobalX: projected = Math.Sqrt(dy * dy + dz * dz); break;
                    case ShellLoadDirectionKind.GlobalY: projected = Math.Sqrt(dx * dx + dz * dz); break;
                    // Gravity projects onto the horizontal plane, so only dx and dy count.
                    default: projected = Math.Sqrt(dx * dx + dy * dy); break;
                }
                // Keeps the total load equal: a frame from (0,0,0) to (4,0,3) has L 5 and
                // horizontal length 4. Under gravity, 10 per projected length becomes 10 × 4 / 5 =
                // 8 per frame length, and 8 × 5 = 10 × 4 = 40.
                return valuePerProjectedLength * projected / L;
            });
            // A result of exactly zero adds nothing, as with a zero input or a vertical frame
            // under gravity.
            if (file == 0) return;
            // Called after Invoke returns; the load pattern is not checked here and is passed on
            // unchanged.
            AddFrameUniformLoad(frameIndex, loadPattern, file, direction);
        }
    }
}
