/*
 * Builds and removes a generated pattern-live-load layer in the model held by
 * StructuralModelStore.Instance, keeping the counters Loads.Number, LoadsCase.Number and
 * LoadsCombination.Number in step. Rebuild runs a geometric self-check, removes any earlier layer
 * and, when Myglobals.CheckerboardLive is set, calls Generate. Generate turns horizontal slab
 * shells into panels and live secondary beams into ribs, groups both into stations per direction,
 * derives masks, trims them to the free table slots, copies live loads into one new pattern and
 * case per source and mask, then duplicates affected combinations. Removal deletes combinations,
 * cases and patterns in that order, shifting stored pattern indices down and compacting the design
 * combination set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Automatic checkerboard (pattern) live loading.
    ///
    /// Per story and per span direction, floor-slab panels are grouped into
    /// strips; alternating strip stations (span phases) and three-station
    /// support sets form the load masks. Secondary beams (ribs) framing into
    /// girder lines get the same treatment on their own stations. For every
    /// live source pattern and mask a generated pattern and case is added,
    /// the live loads of the masked shells and ribs are copied into it, and
    /// every combination using a split source is duplicated with the source
    /// names swapped to the generated ones. The original live patterns and
    /// their usages are never touched. All generated names carry "~CHK-",
    /// so Clear() removes the whole layer as if it was never there.
    /// </summary>
    public static class CheckerboardLiveLoad
    {
        // Option tag written to the model file.
        public const string FileTag = "AMS_CHECKERBOARD_LIVE_V1";

        /// <summary>
        /// Copying into a shell stops once its load list holds this many entries, so a shell with
        /// many sources and masks can end up with only some of its generated copies.
        /// </summary>
        private const int MaxLoadsPerShell = 98;
        /// <summary>
        /// Applied separately to each rib's distributed-load list and point-load list in
        /// ApplyRibMasks.
        /// </summary>
        private const int MaxLoadsPerFrame = 98;

        // ---- rib / beam checkerboard (conventional framing) ------------------
        // Ribs (secondary beams carrying live load) that frame into girder
        // lines are grouped per girder span; the span lists act as the
        // stations of the same checkerboard used for slab strips.
        private const double RibAttachTolerance = 0.35;  // rib end distance to a girder line m
        private const double RibParallelSin = 0.30;      // rib axis vs girder axis sine
        private const double GirderOffsetTolerance = 0.45; // girder line m
        private const double StoryZTolerance = 0.35;     // shared with slab rule

        /// <summary>
        /// One frame element reduced to joint ids and end coordinates; the same shape serves for
        /// girders, ribs and columns. OrientAlong may hand back a flipped copy, so members are
        /// identified by Id, not by object identity.
        /// </summary>
        private sealed class RibMember
        {
            /// <summary>
            /// Id is the one-based frame index used with model.FrameElements.TryGet, and rib masks
            /// store these ids in LoadMask.Panels; J1 and J2 are the start and end joint indices.
            /// </summary>
            public int Id, J1, J2;
            public int Kind;        // 1 beam, 2 column
            /// <summary>
            /// A beam with Secondary == 1 is a rib candidate; a beam with any other value is
            /// treated as a girder in BuildRibMasksFromMembers.
            /// </summary>
            public int Secondary;   // beams only
            public bool Live;       // has a splittable (non-generated) distributed load
            public double X1, Y1, Z1, X2, Y2, Z2;
        }

        /// <summary>
        /// Angle (axial, in [0, pi)) and Z come from the girder that seeded the cluster; every
        /// later segment was matched against that seed, not against each other.
        /// </summary>
        private sealed class GirderLine
        {
            public double Angle;
            public double Z;
            public readonly List<RibMember> Segs = new List<RibMember>();
        }

        /// <summary>
        /// Strips are lists of indices into the panels list, ordered by ascending centroid
        /// projection on the strip-spacing axis, so list position is the station number.
        /// </summary>
        private sealed class DirectionStrips
        {
            public double Angle;
            public List<List<int>> Strips;
        }

        private const double EdgeGapTolerance = 0.50;   // shell vertices m
        private const double MinEdgeOverlap = 0.25;     // shared edge length m
        private const double ParallelSinTolerance = 0.08;
        private const double HorizontalNormalMin = 0.85; // floor-slab plane gate
        private const double MinPanelArea = 0.05;

        // Two edges are "in the same direction" within this tolerance
        // (rad ~ 17 deg). Sloped/diagonal slabs share edges at an oblique
        // angle; clustering by edge angle puts such panels into their own
        // chains instead of forming bogus zigzag strips.
        private const double DirectionAngleTolerance = 0.30;

        /// <summary>
        /// A floor-slab shell flattened to its plan loop, with the mean vertex height for story
        /// grouping and the absolute shoelace area for the opening and minimum-size tests.
        /// </summary>
        private sealed class Panel
        {
            /// <summary>
            /// One-based index into model.ShellElements, as passed in by CollectPanels; the
            /// self-check panels leave it 0.
            /// </summary>
            public int ShellIndex;
            public double Z;
            public double Area;
            public double[] X, Y;     // loop, orientation irrelevant
            public bool Opening;      // enclosed by a larger area-load panel
        }

        /// <summary>
        /// Per live source pattern, Names and Indices are sized to the full mask count and indexed
        /// by mask number; an Indices entry stays 0 until the first load is copied for that mask,
        /// then holds the one-based pattern number.
        /// </summary>
        private sealed class PhaseInfo
        {
            public string SourceName;
            public string SourceType;
            public string[] Names;
            public int[] Indices;
        }

        /// <summary>
        /// Panels holds sorted, distinct ids: panel-list indices for slab masks, frame ids for rib
        /// masks. Support marks the three-station sets and selects the SU/RU suffix instead of
        /// SP/RP.
        /// </summary>
        private sealed class LoadMask
        {
            public int[] Panels;
            public bool Support;
        }

        /// <summary>
        /// One shared edge between panels A and B (indices into the panels list), with that edge's
        /// axial angle in [0, pi).
        /// </summary>
        private sealed class Adj
        {
            public int A;
            public int B;
            public double Angle;
        }

        /// <summary>Patterns and cases the solver creates for this feature.</summary>
        public static bool IsGeneratedName(string name)
        {
            // Null or empty names are never treated as generated.
            if (string.IsNullOrEmpty(name)) return false;
            // The marker may appear anywhere in the name and is matched ordinally, so any user
            // pattern, case or combination whose name contains it is also removed by the removal
            // pass.
            return name.IndexOf("~CHK-", StringComparison.Ordinal) >= 0;
        }

        public static void WriteOption(StreamWriter sw)
        {
            // With a null writer neither the tag nor the value line is written.
            if (sw == null) return;
            sw.WriteLine(FileTag);
            // The value line is normalized: any non-zero stored flag is written as 1.
            sw.WriteLine(Myglobals.CheckerboardLive == 0 ? 0 : 1);
        }

        public static void ReadOptionValue(string line)
        {
            int v;
            // Trims the line; a non-zero integer such as " 2 " turns the feature on, while null,
            // blank, zero or non-numeric text turns it off.
            Myglobals.CheckerboardLive = (int.TryParse(line?.Trim(), out v) && v != 0) ? 1 : 0;
        }

        /// <summary>Remove the managed duplicates (latest behavior).</summary>
        public static void Clear()
        {
            var model = StructuralModelStore.Instance.Model;
            // Returns without touching the dirty flags when no generated pattern, case or
            // combination exists, so opening and clearing a clean model does not mark it changed.
            if (model == null || !ContainsGenerated(model)) return;
            RemoveGenerated();
            // Both change markers are set only after an actual removal.
            StructuralModelStore.Instance.MarkDirty();
            Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>
        /// Remove and, when enabled, regenerate the managed layer. This is
        /// deterministic from the live model, so the patterns always track
        /// the live model they came from.
        /// </summary>
        public static void Rebuild()
        {
            // The self-check feeds fixed synthetic layouts through the same mask builders; if any
            // expected mask is missing, the existing layer is still removed and nothing new is
            // produced.
            if (!PatternSelfCheck())
            {
                RemoveGenerated();
                return; // refuse to emit anything it cannot guarantee
            }
            // Removing first means the counters, pattern indices and source detection in Generate
            // see only user data, and repeated rebuilds replace the layer instead of stacking
            // copies.
            RemoveGenerated();
            // With the option off, the model is left with the layer removed.
            if (Myglobals.CheckerboardLive == 0) return;
            // An exception anywhere in Generate triggers a second removal pass, which deletes the
            // patterns, cases, combinations and load copies already added by marker name.
            try { Generate(); }
            catch { RemoveGenerated(); } // a partial layer is worse than none
        }

        private static void Generate()
        {
            StructuralModel model = StructuralModelStore.Instance.Model;
            if (model == null) return;

            // CollectPanels keeps only horizontal slab shells with enough area; stories and
            // openings are worked out from this list.
            var panels = CollectPanels(model);
            // Openings must be marked before BuildMasks, because GroupByStory drops opening panels
            // and they then belong to no strip and no mask.
            if (panels.Count > 0)
                MarkOpenings(panels);
            // Checkerboard over the strip structure: odd/even span phases plus
            // three-station support sets per span direction (enclosure
            // openings mark the stair wells and are skipped).
            List<LoadMask> masks = panels.Count == 0
                ? new List<LoadMask>()
                : BuildMasks(panels);
            // ---- Ordinary beam framing (rib lines): the same checkerboard,
            // applied to ribs on girder spans, after the slab masks. Runs
            // independently of whether the model has any area panels.
            List<LoadMask> ribMasks = BuildRibMasks(model);
            // Slab masks are placed before rib masks so that LimitMasks, which keeps the head of
            // the list, drops rib masks first.
            List<LoadMask> allMasks = new List<LoadMask>(masks.Count + ribMasks.Count);
            allMasks.AddRange(masks);
            allMasks.AddRange(ribMasks);
            allMasks = LimitMasks(allMasks);
            if (allMasks.Count == 0) return;
            // Indices below shellUsed are slab masks; the rest are rib masks. Example: 10 slab and
            // 5 rib masks with an allowance of 12 keep 10 slab and 2 rib masks (shellUsed 10);
            // with an allowance of 8 only 8 slab masks remain and shellUsed is 8.
            int shellUsed = Math.Min(masks.Count, allMasks.Count);

            // Per slab mask, a membership table indexed by panel index, so the copy loop below
            // tests membership in constant time.
            bool[][] shellPanel = new bool[shellUsed][];
            string[] suffixes = new string[allMasks.Count];
            // Each mask family numbers itself: for slab masks [span, span, support] the suffixes
            // are SP01, SP02, SU01, and the first rib span mask gets RP01. ToString("00") pads to
            // two digits.
            int sp = 0, su = 0, rp = 0, ru = 0;
            for (int m = 0; m < allMasks.Count; m++)
            {
                if (m < shellUsed)
                {
                    shellPanel[m] = new bool[panels.Count];
                    foreach (int p in allMasks[m].Panels) shellPanel[m][p] = true;
                    suffixes[m] = allMasks[m].Support
                        ? "~CHK-SU" + (++su).ToString("00")
                        : "~CHK-SP" + (++sp).ToString("00");
                }
                else
                    suffixes[m] = allMasks[m].Support
                        ? "~CHK-RU" + (++ru).ToString("00")
                        : "~CHK-RP" + (++rp).ToString("00");
            }

            // Lazy phase registry: one entry per source live pattern that
            // actually has loads in a mask.
            var phases = new Dictionary<string, PhaseInfo>(StringComparer.Ordinal);

            for (int p = 0; p < panels.Count; p++)
            {
                var panel = panels[p];
                // Openings are skipped; they are never in a mask because GroupByStory leaves them
                // out of every strip.
                if (panel.Opening) continue;
                var shell = model.ShellElements[panel.ShellIndex];
                if (shell == null || shell.Loads == null) continue;
                // The count is captured before copying, so clones appended during this loop are
                // not visited as sources.
                int existing = shell.Loads.Count;
                for (int i = 0; i < existing; i++)
                {
                    // Stops copying from this shell once the cap is reached, even if later source
                    // loads remain.
                    if (shell.Loads.Count >= MaxLoadsPerShell) break;
                    var src = shell.Loads[i];
                    // Besides generated copies, this also passes over temperature loads,
                    // out-of-range pattern indices and patterns whose type is not live.
                    if (!IsSplittableLoad(src)) continue;   // already generated
                    // One registry entry per source pattern name; its arrays are sized for all
                    // masks so the rib pass shares the same entries and mask numbering.
                    PhaseInfo info = EnsurePhase(phases, src.PatternIndex, allMasks.Count);
                    if (info == null) continue;
                    for (int m = 0; m < shellUsed; m++)
                    {
                        if (!shellPanel[m][p]) continue;
                        if (shell.Loads.Count >= MaxLoadsPerShell) break;
                        // The pattern for this source and mask is created on the first copy only,
                        // so masks that load no panel of this source create no pattern. The return
                        // value is one-based and CloneLoad stores a zero-based index, hence pat -
                        // 1.
                        int pat = EnsureMaskPattern(info, m, suffixes[m]);
                        if (pat < 1) continue;
                        shell.Loads.Add(CloneLoad(src, pat - 1));
                    }
                }
            }

            // Runs after the slab copies and shares the registry, so a source loading both slabs
            // and ribs gets one generated pattern per mask holding both kinds of load.
            ApplyRibMasks(model, allMasks, shellUsed, suffixes, phases);

            if (phases.Count == 0) return;   // no slab loads and no beam framing
            // Needs the complete registry: a combination is duplicated for a mask only when every
            // phased source in it has a pattern for that mask.
            DuplicateCombinations(phases, suffixes);

            StructuralModelStore.Instance.MarkDirty();
            Myglobals.TheFileIsChanged = 1;
        }

        private static List<LoadMask> LimitMasks(List<LoadMask> masks)
        {
            // A null list becomes an empty one so Generate can read Count.
            if (masks == null || masks.Count == 0) return masks ?? new List<LoadMask>();
            // Every mask can add one pattern and one case for each live source, and both tables
            // are capped at 99 here. Example: with 90 patterns, 95 cases and one live source the
            // allowance is min(9, 4) = 4 masks.
            int patternAllowance = 99 - Loads.Number;
            int caseAllowance = 99 - LoadsCase.Number;
            int allowance = patternAllowance < caseAllowance ? patternAllowance : caseAllowance;
            if (allowance < 0) allowance = 0;
            int sources = 0;
            // Counts every splittable pattern in the table, whether or not it has loads inside any
            // mask.
            for (int i = 0; i < Loads.Number; i++) if (IsSplittablePatternIndex(i)) sources++;
            // Integer division: an allowance of 9 shared by two sources gives 4 masks, using at
            // most 8 new patterns and 8 new cases.
            if (sources > 1) allowance /= sources;
            if (masks.Count <= allowance) return masks;
            // Keeps the first masks in list order; an allowance of 0 returns an empty list and
            // Generate stops.
            return masks.GetRange(0, allowance);
        }

        private static bool IsSplittableLoad(StructuralShellLoad load)
        {
            if (load == null) return false;
            if (load.LoadType == -1) return false;                 // temperature
            if (load.PatternIndex < 0) return false;
            int pattern1 = load.PatternIndex + 1;
            // PatternIndex is zero-based while Loads.Number counts one-based patterns; index 0
            // maps to pattern 1.
            if (pattern1 < 1 || pattern1 > Loads.Number) return false;
            StructuralLoadPattern pat = LoadsStoreAccess.EnsureLoadPattern(pattern1);
            // Generated patterns are excluded, so copies made by this class never become sources.
            if (pat == null || IsGeneratedName(pat.Name)) return false;
            return IsSplittableType(pat.Type);
        }

        private static bool IsSplittableType(string type)
        {
            // Exact, case-sensitive comparison with the two live type strings.
            return type == "Live" || type == "Reducible Live";
        }

        /// <summary>
        /// The same checks as IsSplittableLoad but from an index alone, used for frame distributed
        /// and point loads.
        /// </summary>
        private static bool IsSplittablePatternIndex(int patternIndex)
        {
            if (patternIndex < 0) return false;
            int pattern1 = patternIndex + 1;
            if (pattern1 < 1 || pattern1 > Loads.Number) return false;
            StructuralLoadPattern pat = LoadsStoreAccess.EnsureLoadPattern(pattern1);
            if (pat == null || IsGeneratedName(pat.Name)) return false;
            return IsSplittableType(pat.Type);
        }

        /// <summary>
        /// Rib (joist) checkerboard masks for conventional beam floors: the
        /// floor-strip checkerboard expressed on framing lines. A "line" is a
        /// collinear girder chain broken at supports; the ribs bearing on each
        /// span of a line form one station.
        /// </summary>
        private static List<LoadMask> BuildRibMasks(StructuralModel model)
        {
            if (model == null) return new List<LoadMask>();
            var members = new List<RibMember>();
            // Frame ids run from 1 to Count; ids that TryGet cannot resolve, and frames with
            // missing joints, are skipped.
            for (int i = 1; i <= model.FrameElements.Count; i++)
            {
                StructuralFrameElement f;
                if (!model.FrameElements.TryGet(i, out f) || f == null) continue;
                StructuralJoint p1, p2;
                if (!model.Joints.TryGet(f.StartJointIndex, out p1) || p1 == null) continue;
                if (!model.Joints.TryGet(f.EndJointIndex, out p2) || p2 == null) continue;
                // Frames that are neither beam nor column play no part in the rib checkerboard.
                int kind = FrameKind(f);
                if (kind == 0) continue;
                // Live is true only for secondary beams carrying at least one splittable
                // distributed or point load; a girder's own loads are never split here.
                members.Add(new RibMember
                {
                    Id = i, J1 = f.StartJointIndex, J2 = f.EndJointIndex,
                    Kind = kind, Secondary = f.Secondary,
                    Live = kind == 1 && f.Secondary == 1 && FrameHasSplittableLoad(f),
                    X1 = p1.X, Y1 = p1.Y, Z1 = p1.Z,
                    X2 = p2.X, Y2 = p2.Y, Z2 = p2.Z
                });
            }
            return BuildRibMasksFromMembers(members);
        }

        private static int FrameKind(StructuralFrameElement frame)
        {
            // LegacyType takes precedence and Type is consulted only when LegacyType is 0; for
            // example LegacyType 1 counts as a beam even when Type is Column.
            if (frame.LegacyType == 2) return 2;
            if (frame.LegacyType == 0 && frame.Type == ElementType.Column) return 2;
            if (frame.LegacyType == 1) return 1;
            if (frame.LegacyType == 0 && frame.Type == ElementType.Beam) return 1;
            return 0;
        }

        private static bool FrameHasSplittableLoad(StructuralFrameElement frame)
        {
            // Either a distributed or a point load on a live pattern is enough to make the frame a
            // live rib.
            if (frame.DistributedLoads != null)
                for (int i = 0; i < frame.DistributedLoads.Count; i++)
                {
                    var l = frame.DistributedLoads[i];
                    if (l != null && IsSplittablePatternIndex(l.PatternIndex)) return true;
                }
            if (frame.PointLoads != null)
                for (int i = 0; i < frame.PointLoads.Count; i++)
                {
                    var l = frame.PointLoads[i];
                    if (l != null && IsSplittablePatternIndex(l.PatternIndex)) return true;
                }
            return false;
        }

        private static List<LoadMask> BuildRibMasksFromMembers(List<RibMember> members)
        {
            var masks = new List<LoadMask>();
            if (members == null || members.Count == 0) return masks;

            var ribs = new List<RibMember>();
            var girders = new List<RibMember>();
            var columns = new HashSet<int>();
            for (int i = 0; i < members.Count; i++)
            {
                RibMember m = members[i];
                // Both joints of every column become supports, so a girder joint that coincides
                // with a column end splits the girder line there.
                if (m.Kind == 2) { columns.Add(m.J1); columns.Add(m.J2); continue; }
                if (m.Kind != 1) continue;
                // Secondary beams without a live load are neither ribs nor girders and play no
                // further part.
                if (m.Secondary == 1) { if (m.Live) ribs.Add(m); }
                else girders.Add(m);
            }
            if (ribs.Count == 0 || girders.Count == 0) return masks;

            // Girder lines: collinear girder chains on one story; the rib
            // lists of their spans are the stations of each line.
            var lines = ClusterGirderLines(girders);
            var lineOpenings = new List<List<List<int>>>();
            var lineAngles = new List<double>();
            for (int l = 0; l < lines.Count; l++)
            {
                var openings = OpeningsOfLine(lines[l], girders, ribs, columns);
                // A line needs at least two loaded spans for any alternation to exist.
                if (openings.Count < 2) continue;
                lineOpenings.Add(openings);
                lineAngles.Add(lines[l].Angle);
            }
            if (lineOpenings.Count == 0) return masks;

            // Slab checkerboard idiom: cluster directions, group the lines of
            // one direction, span phases plus three support sets.
            var angles = ClusterAngles(lineAngles);
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var allRibs = new HashSet<int>();
            for (int l = 0; l < lineOpenings.Count; l++)
                for (int s = 0; s < lineOpenings[l].Count; s++)
                {
                    var station = lineOpenings[l][s];
                    for (int r = 0; r < station.Count; r++) allRibs.Add(station[r]);
                }
            // Only ribs that bear on some station are counted, so a mask covering all of them is
            // recognized as full and skipped in AddMerged.
            int activeRibs = allRibs.Count;
            for (int a = 0; a < angles.Count; a++)
            {
                var directionLines = new List<List<List<int>>>();
                int maxStations = 0;
                for (int l = 0; l < lineOpenings.Count; l++)
                {
                    // Every line within the angle tolerance of this cluster contributes its own
                    // station list; alternation restarts at station 0 on each line.
                    if (AngleDistance(lineAngles[l], angles[a]) > DirectionAngleTolerance) continue;
                    directionLines.Add(lineOpenings[l]);
                    if (lineOpenings[l].Count > maxStations) maxStations = lineOpenings[l].Count;
                }
                // Skips directions where no line has two stations.
                if (maxStations < 2) continue;

                // Five candidate masks per direction: even stations, odd stations, then the three
                // support sets; the shared seen set drops repeats across directions.
                AddMerged(directionLines, 0, -1, activeRibs, masks, seen);
                AddMerged(directionLines, 1, -1, activeRibs, masks, seen);
                for (int lp = 0; lp < 3; lp++)
                    AddMerged(directionLines, -1, lp, activeRibs, masks, seen);
            }
            return masks;
        }

        /// <summary>
        /// Greedy single pass: girder i seeds a line with its angle, mid-height and offset, and
        /// each later unused girder joins when it is within the Z, angle and offset tolerances of
        /// that seed.
        /// </summary>
        private static List<GirderLine> ClusterGirderLines(List<RibMember> girders)
        {
            var lines = new List<GirderLine>();
            var used = new bool[girders.Count];
            for (int i = 0; i < girders.Count; i++)
            {
                if (used[i]) continue;
                double a = AxisAngle(girders[i].X2 - girders[i].X1, girders[i].Y2 - girders[i].Y1);
                double zi = (girders[i].Z1 + girders[i].Z2) * 0.5;
                // Offset is taken perpendicular to the seed's axis; collinear girders share it.
                // Example: girders along y = 5 at angle 0 both give -5.
                double off = LineOffset(girders[i], a);
                var line = new GirderLine { Angle = a, Z = zi };
                line.Segs.Add(girders[i]);
                used[i] = true;
                for (int j = i + 1; j < girders.Count; j++)
                {
                    if (used[j]) continue;
                    double zj = (girders[j].Z1 + girders[j].Z2) * 0.5;
                    if (Math.Abs(zj - zi) > StoryZTolerance) continue;
                    double aj = AxisAngle(girders[j].X2 - girders[j].X1, girders[j].Y2 - girders[j].Y1);
                    if (AngleDistance(aj, a) > DirectionAngleTolerance) continue;
                    // The candidate's offset is measured against the seed's angle, so both values
                    // refer to one axis.
                    if (Math.Abs(LineOffset(girders[j], a) - off) > GirderOffsetTolerance) continue;
                    line.Segs.Add(girders[j]);
                    used[j] = true;
                }
                lines.Add(line);
            }
            return lines;
        }

        /// <summary>
        /// Order a girder line along its axis and split it into spans at
        /// supports (columns, joints of crossing girders, line ends). Returns
        /// the list of ribs bearing on each span.
        /// </summary>
        private static List<List<int>> OpeningsOfLine(GirderLine line, List<RibMember> girders, List<RibMember> ribs,
                                                      HashSet<int> columns)
        {
            var openings = new List<List<int>>();
            if (line == null || line.Segs.Count == 0) return openings;
            // Unit vector along the line axis, used for ordering segments and for the rib crossing
            // test.
            double ux = Math.Cos(line.Angle), uy = Math.Sin(line.Angle);

            var segs = new List<RibMember>(line.Segs.Count);
            var proj = new List<double>(line.Segs.Count);
            for (int i = 0; i < line.Segs.Count; i++)
            {
                // After orientation each segment's first end has the lower projection on the axis.
                var m = OrientAlong(line.Segs[i], ux, uy);
                segs.Add(m);
                proj.Add(m.X1 * ux + m.Y1 * uy);
            }
            // Exchange sort by start projection, swapping segs and proj together so they stay
            // paired.
            for (int i = 0; i < segs.Count; i++)
                for (int j = i + 1; j < segs.Count; j++)
                {
                    if (proj[j] >= proj[i]) continue;
                    double pt = proj[i]; proj[i] = proj[j]; proj[j] = pt;
                    var pm = segs[i]; segs[i] = segs[j]; segs[j] = pm;
                }

            // Joint use counts along the line: a joint used by fewer than two
            // line segments is a line end. Joints of girders that are not on
            // this line are crossing supports.
            var used = new HashSet<int>();
            // Counts how many line segments touch each joint: an interior joint shared by two
            // consecutive girders has count 2, an end joint 1.
            var useCount = new Dictionary<int, int>();
            for (int i = 0; i < segs.Count; i++)
            {
                used.Add(segs[i].Id);
                Bump(useCount, segs[i].J1);
                Bump(useCount, segs[i].J2);
            }
            var crossing = new HashSet<int>();
            // Every girder not in this line, on any story, contributes both joints as crossing
            // supports.
            for (int i = 0; i < girders.Count; i++)
            {
                if (used.Contains(girders[i].Id)) continue;
                crossing.Add(girders[i].J1);
                crossing.Add(girders[i].J2);
            }
            // spans as lists of member ids
            var spans = new List<List<RibMember>>();
            var current = new List<RibMember>();
            // A span closes before a segment whose start joint is a support and after a segment
            // whose end joint is a support. In the rib self-check every girder joint is a column
            // joint, so each girder becomes its own span.
            for (int i = 0; i < segs.Count; i++)
            {
                if (current.Count > 0 && IsSpanSupport(segs[i].J1, useCount, columns, crossing))
                {
                    spans.Add(current);
                    current = new List<RibMember>();
                }
                current.Add(segs[i]);
                if (IsSpanSupport(segs[i].J2, useCount, columns, crossing))
                {
                    spans.Add(current);
                    current = new List<RibMember>();
                }
            }
            // Segments after the last support still form a closing span.
            if (current.Count > 0) spans.Add(current);

            for (int s = 0; s < spans.Count; s++)
            {
                var list = new List<int>();
                var bearing = new HashSet<int>();
                for (int r = 0; r < ribs.Count; r++)
                {
                    // Each rib is tested against every span; the bearing set keeps a rib's id once
                    // per span.
                    if (!RibBearsOnSpan(ribs[r], spans[s], line.Z, ux, uy, columns, crossing, useCount)) continue;
                    if (bearing.Add(ribs[r].Id)) list.Add(ribs[r].Id);
                }
                // Spans with no bearing rib are dropped, so station numbers count loaded spans
                // only and consecutive stations need not be neighbouring spans.
                if (list.Count > 0) openings.Add(list);
            }
            return openings;
        }

        private static bool IsSpanSupport(int joint, Dictionary<int, int> useCount,
                                          HashSet<int> columns, HashSet<int> crossing)
        {
            // Column and crossing-girder joints always end a span.
            if (columns.Contains(joint) || crossing.Contains(joint)) return true;
            int uses;
            // A joint absent from this line's counts or used by only one segment is a line end or
            // a break in the chain.
            return !useCount.TryGetValue(joint, out uses) || uses < 2;
        }

        private static bool RibBearsOnSpan(RibMember rib, List<RibMember> span, double lineZ,
                                           double ux, double uy, HashSet<int> columns,
                                           HashSet<int> crossing, Dictionary<int, int> useCount)
        {
            if (rib == null || span == null || span.Count == 0) return false;
            // The rib's mid-height must lie within twice the story tolerance, 0.7, of the line's
            // height.
            if (Math.Abs((rib.Z1 + rib.Z2) * 0.5 - lineZ) > StoryZTolerance * 2.0) return false;
            double rx = rib.X2 - rib.X1, ry = rib.Y2 - rib.Y1;
            double rl = Math.Sqrt(rx * rx + ry * ry);
            if (rl < 1e-6) return false;
            // Sine of the angle between rib and line, from the cross product over the rib length.
            // A rib along y on a line along x gives 1; below 0.30, about 17.5 degrees, the rib is
            // treated as running along the line.
            double sin = Math.Abs(rx * uy - ry * ux) / rl;
            if (sin < RibParallelSin) return false;   // must frame across the line

            // Either rib end may bear; both ends are tried in turn.
            for (int e = 0; e < 2; e++)
            {
                double ex = e == 0 ? rib.X1 : rib.X2;
                double ey = e == 0 ? rib.Y1 : rib.Y2;
                double ez = e == 0 ? rib.Z1 : rib.Z2;
                int ej = e == 0 ? rib.J1 : rib.J2;
                for (int si = 0; si < span.Count; si++)
                {
                    double t;
                    // Three-dimensional distance from the rib end to the segment, with t the
                    // clamped position along it (0 at J1, 1 at J2).
                    double dist = PointSegmentDistance(ex, ey, ez,
                        span[si].X1, span[si].Y1, span[si].Z1,
                        span[si].X2, span[si].Y2, span[si].Z2, out t);
                    if (dist > RibAttachTolerance) continue;
                    // a rib end at a span support belongs to that support,
                    // not to the span
                    bool atStart = t <= 0.02, atEnd = t >= 0.98;
                    // atStart and atEnd mean the foot lies within 2% of the segment length from an
                    // end; if that end is a span support, the rib is not counted for this span.
                    if (atStart && IsSpanSupport(span[si].J1, useCount, columns, crossing) ||
                        atEnd && IsSpanSupport(span[si].J2, useCount, columns, crossing))
                        continue;
                    // near a segment end, a rib end that is not joined to that
                    // segment's joints and lies off the line does not bear
                    if ((atStart || atEnd) && ej != span[si].J1 && ej != span[si].J2 &&
                        dist > MinPanelArea) continue;
                    // The first end that passes the tests is enough.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the same object when it already runs along the axis; otherwise a new member with
        /// swapped joints and coordinates, leaving the original untouched.
        /// </summary>
        private static RibMember OrientAlong(RibMember src, double ux, double uy)
        {
            double p1 = src.X1 * ux + src.Y1 * uy;
            double p2 = src.X2 * ux + src.Y2 * uy;
            if (p2 >= p1) return src;
            return new RibMember
            {
                Id = src.Id, J1 = src.J2, J2 = src.J1, Kind = src.Kind,
                Secondary = src.Secondary, Live = src.Live,
                X1 = src.X2, Y1 = src.Y2, Z1 = src.Z2,
                X2 = src.X1, Y2 = src.Y1, Z2 = src.Z1
            };
        }

        private static double AxisAngle(double dx, double dy)
        {
            double a = Math.Atan2(dy, dx);
            // Folds the direction into [0, pi): (0, -1) gives -pi/2 + pi = pi/2, and (-1, 0) gives
            // pi, which the next line maps to 0.
            if (a < 0.0) a += Math.PI;
            if (a >= Math.PI - 1e-12) a = 0.0;
            return a;
        }

        private static double LineOffset(RibMember m, double angle)
        {
            // signed distance of the member midpoint from the axis' origin line
            double mx = (m.X1 + m.X2) * 0.5, my = (m.Y1 + m.Y2) * 0.5;
            // With angle 0 this is -my, so two girders on y = 5 both give -5.
            return mx * Math.Sin(angle) - my * Math.Cos(angle);
        }

        private static void Bump(Dictionary<int, int> counts, int key)
        {
            int c;
            // TryGetValue leaves c at 0 for a new key, so the first bump stores 1.
            counts.TryGetValue(key, out c);
            counts[key] = c + 1;
        }

        private static double PointSegmentDistance(double px, double py, double pz,
                                                   double ax, double ay, double az,
                                                   double bx, double by, double bz, out double t)
        {
            double dx = bx - ax, dy = by - ay, dz = bz - az;
            double len2 = dx * dx + dy * dy + dz * dz;
            // A zero-length segment degenerates to the distance from its start point, with t = 0.
            if (len2 < 1e-12)
            {
                t = 0.0; dx = px - ax; dy = py - ay; dz = pz - az;
                return Math.Sqrt(dx * dx + dy * dy + dz * dz);
            }
            // t is the projection parameter clamped to [0, 1]; point (2, 1, 0) against segment (0,
            // 0, 0) to (4, 0, 0) gives t = 0.5 and distance 1.
            t = ((px - ax) * dx + (py - ay) * dy + (pz - az) * dz) / len2;
            if (t < 0.0) t = 0.0;
            if (t > 1.0) t = 1.0;
            double qx = ax + t * dx, qy = ay + t * dy, qz = az + t * dz;
            dx = px - qx; dy = py - qy; dz = pz - qz;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>Apply rib masks to the ribs' live frame loads: every
        /// splittable distributed or point load of a masked rib is copied
        /// into the mask's generated pattern; the originals stay.</summary>
        private static void ApplyRibMasks(StructuralModel model, List<LoadMask> masks, int shellUsed,
            string[] suffixes, Dictionary<string, PhaseInfo> phases)
        {
            // Nothing to do when no rib mask survived LimitMasks.
            if (model == null || masks == null || shellUsed >= masks.Count) return;
            var maskSets = new HashSet<int>[masks.Count];
            var ribs = new List<int>();
            var seen = new HashSet<int>();
            // Builds a membership set per rib mask and one list of distinct rib ids in first-seen
            // order, so each rib's loads are scanned once.
            for (int m = shellUsed; m < masks.Count; m++)
            {
                int[] panels = masks[m].Panels;
                maskSets[m] = new HashSet<int>();
                if (panels == null) continue;
                for (int k = 0; k < panels.Length; k++)
                {
                    maskSets[m].Add(panels[k]);
                    if (seen.Add(panels[k])) ribs.Add(panels[k]);
                }
            }
            for (int ri = 0; ri < ribs.Count; ri++)
            {
                StructuralFrameElement rib;
                if (!model.FrameElements.TryGet(ribs[ri], out rib) || rib == null) continue;
                // Source loads are collected before any cloning, so copies appended below are
                // never read back as sources.
                var placeholders = new List<StructuralDistributedLoad>();
                if (rib.DistributedLoads != null)
                    for (int k = 0; k < rib.DistributedLoads.Count; k++)
                    {
                        var l = rib.DistributedLoads[k];
                        if (l != null && IsSplittablePatternIndex(l.PatternIndex)) placeholders.Add(l);
                    }
                var pin = new List<StructuralPointLoad>();
                if (rib.PointLoads != null)
                    for (int k = 0; k < rib.PointLoads.Count; k++)
                    {
                        var l = rib.PointLoads[k];
                        if (l != null && IsSplittablePatternIndex(l.PatternIndex)) pin.Add(l);
                    }
                if (placeholders.Count == 0 && pin.Count == 0) continue;
                // Copies go into the pattern of every rib mask that contains this rib.
                for (int m = shellUsed; m < masks.Count; m++)
                {
                    if (maskSets[m] == null || !maskSets[m].Contains(ribs[ri])) continue;
                    for (int i = 0; i < placeholders.Count; i++)
                    {
                        // Per-list cap: once the distributed list reaches the limit, further
                        // distributed copies for this mask are skipped.
                        if (rib.DistributedLoads.Count >= MaxLoadsPerFrame) break;
                        var info = EnsurePhase(phases, placeholders[i].PatternIndex, masks.Count);
                        if (info == null) continue;
                        int pat = EnsureMaskPattern(info, m, suffixes[m]);
                        if (pat < 1) continue;
                        rib.DistributedLoads.Add(CloneDistributed(placeholders[i], pat - 1));
                    }
                    for (int i = 0; i < pin.Count; i++)
                    {
                        // The point-load list is capped on its own, independent of the distributed
                        // list.
                        if (rib.PointLoads.Count >= MaxLoadsPerFrame) break;
                        var info = EnsurePhase(phases, pin[i].PatternIndex, masks.Count);
                        if (info == null) continue;
                        int pat = EnsureMaskPattern(info, m, suffixes[m]);
                        if (pat < 1) continue;
                        rib.PointLoads.Add(ClonePoint(pin[i], pat - 1));
                    }
                }
            }
        }

        private static StructuralDistributedLoad CloneDistributed(StructuralDistributedLoad source, int pattern0)
        {
            return new StructuralDistributedLoad
            {
                PatternIndex = pattern0,
                LoadType = source.LoadType,
                Direction = source.Direction,
                Style = source.Style,
                Uniform = source.Uniform,
                Value1 = source.Value1,
                Value2 = source.Value2,
                Value3 = source.Value3,
                Value4 = source.Value4,
                Distance1 = source.Distance1,
                Distance2 = source.Distance2,
                Distance3 = source.Distance3,
                Distance4 = source.Distance4
            };
        }

        private static StructuralPointLoad ClonePoint(StructuralPointLoad source, int pattern0)
        {
            return new StructuralPointLoad
            {
                PatternIndex = pattern0,
                LoadType = source.LoadType,
                Direction = source.Direction,
                Style = source.Style,
                Value = source.Value,
                Distance = source.Distance
            };
        }

        private static PhaseInfo EnsurePhase(Dictionary<string, PhaseInfo> phases, int pattern0, int maskCount)
        {
            StructuralLoadPattern pat = LoadsStoreAccess.EnsureLoadPattern(pattern0 + 1);
            // Returns null for unnamed, generated or non-live patterns, so callers skip such
            // loads.
            if (pat == null || string.IsNullOrEmpty(pat.Name) || IsGeneratedName(pat.Name)) return null;
            if (!IsSplittableType(pat.Type)) return null; // generated rows / stale type
            PhaseInfo info;
            // Keyed by pattern name, so two loads on the same source share one entry and one set
            // of generated patterns.
            if (phases.TryGetValue(pat.Name, out info)) return info;

            info = new PhaseInfo
            {
                SourceName = pat.Name,
                SourceType = pat.Type,
                Names = new string[maskCount],
                Indices = new int[maskCount]
            };
            phases[pat.Name] = info;
            return info;
        }

        private static int EnsureMaskPattern(PhaseInfo info, int maskIndex, string suffix)
        {
            if (info == null) return 0;
            // A cached index of 1 or more means the pattern for this source and mask already
            // exists.
            if (info.Indices[maskIndex] >= 1) return info.Indices[maskIndex];
            // Example: source "L" with suffix "~CHK-SU02" becomes "L~CHK-SU02".
            info.Names[maskIndex] = info.SourceName + suffix;
            info.Indices[maskIndex] = AddPatternAndCase(info.Names[maskIndex], info.SourceType);
            return info.Indices[maskIndex];
        }

        /// <summary>Append a managed pattern and its linear static case;
        /// returns the one-based pattern index.</summary>
        private static int AddPatternAndCase(string name, string type)
        {
            // Appends at the end of both tables, each call adding one pattern and one case;
            // LimitMasks sized the mask count against this growth.
            Loads.Number++;
            int pat = Loads.Number;
            StructuralLoadPattern p = LoadsStoreAccess.EnsureLoadPattern(pat);
            p.Name = name;
            p.Type = type ?? "Live";
            p.SelfWeight = 0.0;
            p.AutoLateral = "0";
            p.Exists = 0;
            p.Asce.DirNum = 1;

            LoadsCase.Number++;
            int lc = LoadsCase.Number;
            StructuralLoadCase c = LoadsStoreAccess.EnsureLoadCase(lc);
            c.Name = name;
            c.Type = 0;                       // LinearStatic
            // The case names its pattern through AnyLoadPattern; ResolveSplittableSource and
            // RemoveGeneratedCases rely on this link.
            c.AnyLoadPattern = name;
            c.CaseAType = "Linear";
            c.EqCombination = "SRSS";
            c.ModalCase = 0;
            c.DofNo = 0;
            // All six per-direction slots are cleared so the new case carries no leftover values.
            for (int i = 0; i < 6; i++)
            {
                c.DOF[i] = "";
                c.Spectrum[i] = "";
                c.Scale[i] = 0.0;
            }
            // One-based; callers subtract one before storing it on a load.
            return pat;
        }

        private static StructuralShellLoad CloneLoad(StructuralShellLoad src, int pattern0)
        {
            // Copies every load field and changes only the pattern index.
            return new StructuralShellLoad
            {
                PatternIndex = pattern0,
                LoadType = src.LoadType,
                Direction = src.Direction,
                Uniform = src.Uniform,
                A = src.A, B = src.B, C = src.C, D = src.D,
                Restriction = src.Restriction
            };
        }

        /// <summary>
        /// For each combination whose load names include at least one
        /// splittable source, create one duplicate per checkerboard mask with
        /// those names swapped to the corresponding generated pattern; other
        /// rows are copied unchanged. The duplicate joins the design
        /// combination set when its original is in an explicit set.
        /// </summary>
        private static void DuplicateCombinations(Dictionary<string, PhaseInfo> phases, string[] suffixes)
        {
            // No explicit selection is assumed when the count is 0 or negative, or when it already
            // covers every combination.
            bool includeAll = FrameConcreteDesignModel.DesignLoadsCombinationNumber <= 0 ||
                              FrameConcreteDesignModel.DesignLoadsCombinationNumber >= LoadsCombination.Number;
            var selected = new HashSet<int>();
            if (!includeAll)
            {
                int n = FrameConcreteDesignModel.DesignLoadsCombinationNumber;
                int[] set = FrameConcreteDesignModel.DesignLoadsCombination;
                // The design set is one-based; reading stops at the stored count or the array end,
                // whichever comes first.
                for (int i = 1; set != null && i <= n && i < set.Length; i++) selected.Add(set[i]);
            }
            else
            {
                // No explicit selection: 0 means "every combination",
                // generated duplicates included.
                FrameConcreteDesignModel.DesignLoadsCombinationNumber = 0;
            }

            // Captured before duplicates are appended, so new rows are not duplicated again in
            // this pass.
            int originalCount = LoadsCombination.Number;
            int variants = suffixes == null ? 0 : suffixes.Length;
            for (int idx = 1; idx <= originalCount; idx++)
            {
                var src = LoadsStoreAccess.EnsureLoadCombination(idx);
                if (src == null || IsGeneratedName(src.Name)) continue;
                // Combinations with no rows are left alone.
                if (src.NumberRow < 1) continue;
                // One attempt per mask, so a combination yields at most as many duplicates as
                // there are masks.
                for (int v = 0; v < variants; v++)
                    AddPhaseCombination(src, phases, v, suffixes[v], idx, includeAll, selected);
            }
        }

        /// <summary>
        /// Duplicate a combination through one checkerboard mask: every load
        /// name that is a splittable source (directly or through a load case
        /// naming that pattern) is replaced by its generated pattern for this
        /// mask. No duplicate is emitted when no row was phased or when a
        /// phased source has no generated pattern for this mask.
        /// </summary>
        private static void AddPhaseCombination(StructuralLoadCombination source,
            Dictionary<string, PhaseInfo> phases, int maskIndex, string suffix,
            int parentIndex, bool includeAll, HashSet<int> selected)
        {
            int rows = source.NumberRow;
            var names = new string[rows + 1];
            var scales = new double[rows + 1];
            bool anyPhased = false, anyDropped = false;
            for (int i = 1; i <= rows; i++)
            {
                string ln = source.LoadName[i];
                scales[i] = source.ScaleFactor[i];
                names[i] = ln;
                string key = ResolveSplittableSource(ln, phases);
                PhaseInfo info;
                // Rows that name neither a registered source nor a case resolving to one are
                // copied unchanged.
                if (key == null || !phases.TryGetValue(key, out info)) continue;
                if (info.Indices == null || maskIndex >= info.Indices.Length ||
                    info.Indices[maskIndex] < 1) { anyDropped = true; continue; }
                names[i] = info.Names[maskIndex];
                anyPhased = true;
            }
            // Example: rows D and L with L's patterns existing for masks 0 and 2 only; masks 0 and
            // 2 produce duplicates with L swapped, mask 1 produces none, and a D-only combination
            // never yields a duplicate.
            if (!anyPhased || anyDropped) return;

            LoadsCombination.Number++;
            int added = LoadsCombination.Number;
            var dup = LoadsStoreAccess.EnsureLoadCombination(added);
            // The mask suffix on the combination name lets removal find it; a null name becomes
            // "Combo" plus the suffix.
            dup.Name = (source.Name ?? "Combo") + suffix;
            dup.Type = source.Type;
            dup.NumberRow = rows;
            for (int i = 1; i <= rows; i++)
            {
                dup.LoadName[i] = names[i] ?? "";
                dup.ScaleFactor[i] = scales[i];
            }

            // Add the duplicate to the design set when its original is there
            // (avoids silently expanding a user-chosen design set).
            if (!includeAll && selected != null && selected.Contains(parentIndex))
            {
                // The duplicate is appended after the current last design entry, and the array is
                // grown first when that slot would not fit.
                EnsureDesignCapacity(added);
                int n = FrameConcreteDesignModel.DesignLoadsCombinationNumber + 1;
                FrameConcreteDesignModel.DesignLoadsCombination[n] = added;
                FrameConcreteDesignModel.DesignLoadsCombinationNumber = n;
            }
        }

        /// <summary>Map a combination row's load name to the registered
        /// source pattern it feeds: direct pattern reference, or the pattern
        /// resolved through a LoadsCase row's AnyLoadPattern. Null when no
        /// registered source covers the name (not splittable).</summary>
        private static string ResolveSplittableSource(string loadName, Dictionary<string, PhaseInfo> phases)
        {
            if (string.IsNullOrEmpty(loadName) || phases == null) return null;
            // A direct pattern-name match wins; otherwise the cases are scanned for one with this
            // name whose AnyLoadPattern is a registered source.
            if (phases.ContainsKey(loadName)) return loadName;
            for (int c = 1; c <= LoadsCase.Number; c++)
            {
                var lc = LoadsStoreAccess.EnsureLoadCase(c);
                if (lc == null || lc.Name != loadName) continue;
                if (!string.IsNullOrEmpty(lc.AnyLoadPattern) && phases.ContainsKey(lc.AnyLoadPattern))
                    return lc.AnyLoadPattern;
            }
            return null;
        }

        private static void EnsureDesignCapacity(int oneBasedInclusive)
        {
            int[] set = FrameConcreteDesignModel.DesignLoadsCombination;
            // Indices are one-based, so the length must exceed the highest index used.
            if (set != null && oneBasedInclusive < set.Length) return;
            // Grows with headroom: needing index 130 gives 138 slots, needing index 20 gives 128.
            int size = Math.Max(oneBasedInclusive + 8, 128);
            var grown = new int[size];
            if (set != null) Array.Copy(set, grown, set.Length);
            FrameConcreteDesignModel.DesignLoadsCombination = grown;
        }

        // ---------------------------------------------------------------------
        // Removal of a previous layer.
        // ---------------------------------------------------------------------

        private static bool ContainsGenerated(StructuralModel model)
        {
            // Any generated pattern, any case named or linked by marker, or any generated
            // combination counts.
            for (int i = 1; i <= model.LoadPatterns.Count; i++)
            {
                StructuralLoadPattern p;
                if (model.LoadPatterns.TryGet(i, out p) && p != null && IsGeneratedName(p.Name)) return true;
            }
            for (int c = 1; c <= model.LoadCases.Count; c++)
            {
                StructuralLoadCase cs;
                if (!model.LoadCases.TryGet(c, out cs) || cs == null) continue;
                if (IsGeneratedName(cs.Name) || IsGeneratedName(cs.AnyLoadPattern)) return true;
            }
            for (int c = 1; c <= model.LoadCombinations.Count; c++)
            {
                StructuralLoadCombination cm;
                if (model.LoadCombinations.TryGet(c, out cm) && cm != null && IsGeneratedName(cm.Name)) return true;
            }
            return false;
        }

        private static void RemoveGenerated()
        {
            StructuralModel model = StructuralModelStore.Instance.Model;
            if (model == null) return;

            // Combinations, then cases, then patterns; only the pattern pass renumbers pattern
            // indices held by element loads and stairs.
            RemoveGeneratedCombinations(model);
            RemoveGeneratedCases(model);
            RemoveGeneratedPatterns(model);
        }

        private static void RemoveGeneratedCombinations(StructuralModel model)
        {
            // Walks from the end so RemoveAt does not shift entries not yet visited.
            for (int i = model.LoadCombinations.Count; i >= 1; i--)
            {
                StructuralLoadCombination c;
                if (!model.LoadCombinations.TryGet(i, out c) || c == null) continue;
                if (!IsGeneratedName(c.Name)) continue;
                // The design set is adjusted using the combination's index before it is removed.
                OnCombinationRemoved(i);
                model.LoadCombinations.RemoveAt(i);
            }
            // The counter is reset to the model's count after removal.
            LoadsCombination.Number = model.LoadCombinations.Count;
        }

        private static void OnCombinationRemoved(int oneBased)
        {
            int[] set = FrameConcreteDesignModel.DesignLoadsCombination;
            int n = FrameConcreteDesignModel.DesignLoadsCombinationNumber;
            if (n <= 0 || set == null) return;
            // In-place compaction with w as the write position: set [3, 5, 7] with combination 5
            // removed becomes [3, 6].
            int w = 0;
            for (int i = 1; i <= n && i < set.Length; i++)
            {
                int v = set[i];
                if (v == oneBased) continue;
                if (v > oneBased) v--;
                set[++w] = v;
            }
            // Slots left over after compaction are zeroed.
            for (int i = w + 1; i <= n && i < set.Length; i++) set[i] = 0;
            FrameConcreteDesignModel.DesignLoadsCombinationNumber = w;
        }

        private static void RemoveGeneratedCases(StructuralModel model)
        {
            for (int i = model.LoadCases.Count; i >= 1; i--)
            {
                StructuralLoadCase c;
                if (!model.LoadCases.TryGet(i, out c) || c == null) continue;
                // Removes a case when either its name or the pattern it links to carries the
                // marker.
                if (!IsGeneratedName(c.Name) && !IsGeneratedName(c.AnyLoadPattern)) continue;
                model.LoadCases.RemoveAt(i);
            }
            LoadsCase.Number = model.LoadCases.Count;
        }

        private static void RemoveGeneratedPatterns(StructuralModel model)
        {
            for (int i = model.LoadPatterns.Count; i >= 1; i--)
            {
                StructuralLoadPattern p;
                if (!model.LoadPatterns.TryGet(i, out p) || p == null) continue;
                if (!IsGeneratedName(p.Name)) continue;
                int removed0 = i - 1;
                // Computed before removal and already expressed as the post-removal index.
                int fallback = FallbackSourceIndex(model, p.Name, removed0);
                // Loads are renumbered while the pattern still exists, then the pattern entry
                // itself is removed.
                RetargetLoads(model, removed0, fallback);
                model.LoadPatterns.RemoveAt(i);
            }
            Loads.Number = model.LoadPatterns.Count;
        }

        /// <summary>Pattern index, after the removal, that a load from a
        /// removed generated pattern falls back to: its source pattern
        /// (prefix of the generated name). -1 when no such source exists.</summary>
        private static int FallbackSourceIndex(StructuralModel model, string generatedName, int removed0)
        {
            int tag = generatedName.IndexOf("~CHK-", StringComparison.Ordinal);
            // A marker at position 0 means there is no source prefix, so there is no fallback.
            if (tag <= 0) return -1;
            string sourceName = generatedName.Substring(0, tag);
            for (int i = 1; i <= model.LoadPatterns.Count; i++)
            {
                StructuralLoadPattern p;
                if (!model.LoadPatterns.TryGet(i, out p) || p == null) continue;
                if (p.Name != sourceName) continue;
                int sourceIndex0 = i - 1;
                if (sourceIndex0 == removed0) return -1;
                // Example: removing index 5 with the source at 2 gives 2; a source at 7 would
                // become 6.
                return sourceIndex0 > removed0 ? sourceIndex0 - 1 : sourceIndex0;
            }
            return -1;
        }

        /// <summary>Retarget every surviving load off a removed pattern:
        /// element loads at the removed index are dropped, stair loads fall
        /// back to the source pattern when there is one; entries above it
        /// shift down by one.</summary>
        private static void RetargetLoads(StructuralModel model, int removed0, int fallback)
        {
            for (int i = 1; i <= model.ShellElements.Count; i++)
            {
                StructuralShellElement s;
                if (!model.ShellElements.TryGet(i, out s) || s == null) continue;
                RetargetShellLoads(s.Loads, removed0);
                RetargetTemperature(s.TemperatureLoads, removed0);
            }
            for (int i = 1; i <= model.FrameElements.Count; i++)
            {
                StructuralFrameElement f;
                if (!model.FrameElements.TryGet(i, out f) || f == null) continue;
                RetargetDistributed(f.DistributedLoads, removed0);
                RetargetPoint(f.PointLoads, removed0);
                RetargetFrameTemperature(f.TemperatureLoads, removed0);
            }
            for (int i = 1; i <= model.Joints.Count; i++)
            {
                StructuralJoint j;
                if (!model.Joints.TryGet(i, out j) || j == null) continue;
                // Each per-pattern dictionary is replaced by a shifted copy.
                if (j.LoadsByPattern != null) j.LoadsByPattern = ShiftDictionary(j.LoadsByPattern, removed0);
                if (j.DisplacementsByPattern != null) j.DisplacementsByPattern = ShiftDictionary(j.DisplacementsByPattern, removed0);
                if (j.TemperatureByPattern != null) j.TemperatureByPattern = ShiftDictionary(j.TemperatureByPattern, removed0);
            }
            for (int i = 1; i <= model.Stairs.Count; i++)
            {
                StructuralStairElement s;
                if (!model.Stairs.TryGet(i, out s) || s == null) continue;
                // Stair loads are kept: entries on the removed pattern move to the fallback source
                // when one exists.
                RetargetStair(s.DistributedLoads, removed0, fallback);
                RetargetStairPoints(s.PointLoads, removed0, fallback);
            }
        }

        private static void RetargetShellLoads(List<StructuralShellLoad> loads, int removed0)
        {
            if (loads == null) return;
            // Reverse order keeps RemoveAt from skipping elements; null entries are dropped too.
            for (int i = loads.Count - 1; i >= 0; i--)
            {
                var l = loads[i];
                if (l == null) { loads.RemoveAt(i); continue; }
                if (l.PatternIndex == removed0) loads.RemoveAt(i);
                else if (l.PatternIndex > removed0) l.PatternIndex--;
            }
        }

        private static void RetargetTemperature(List<StructuralShellTemperatureLoad> loads, int removed0)
        {
            if (loads == null) return;
            for (int i = loads.Count - 1; i >= 0; i--)
            {
                var l = loads[i];
                if (l == null) { loads.RemoveAt(i); continue; }
                if (l.PatternIndex == removed0) loads.RemoveAt(i);
                else if (l.PatternIndex > removed0) l.PatternIndex--;
            }
        }

        private static void RetargetDistributed(List<StructuralDistributedLoad> loads, int removed0)
        {
            if (loads == null) return;
            for (int i = loads.Count - 1; i >= 0; i--)
            {
                var l = loads[i];
                if (l == null) { loads.RemoveAt(i); continue; }
                if (l.PatternIndex == removed0) loads.RemoveAt(i);
                else if (l.PatternIndex > removed0) l.PatternIndex--;
            }
        }

        private static void RetargetPoint(List<StructuralPointLoad> loads, int removed0)
        {
            if (loads == null) return;
            for (int i = loads.Count - 1; i >= 0; i--)
            {
                var l = loads[i];
                if (l == null) { loads.RemoveAt(i); continue; }
                if (l.PatternIndex == removed0) loads.RemoveAt(i);
                else if (l.PatternIndex > removed0) l.PatternIndex--;
            }
        }

        private static void RetargetFrameTemperature(List<StructuralFrameTemperatureLoad> loads, int removed0)
        {
            if (loads == null) return;
            for (int i = loads.Count - 1; i >= 0; i--)
            {
                var l = loads[i];
                if (l == null) { loads.RemoveAt(i); continue; }
                if (l.PatternIndex == removed0) loads.RemoveAt(i);
                else if (l.PatternIndex > removed0) l.PatternIndex--;
            }
        }

        private static void RetargetStair(List<StructuralStairDistributedLoad> loads, int removed0, int fallback)
        {
            if (loads == null) return;
            // Stair loads are never removed here, so a forward loop suffices.
            for (int i = 0; i < loads.Count; i++)
            {
                var l = loads[i];
                if (l == null) continue;
                if (l.Pattern == removed0 && fallback >= 0) l.Pattern = fallback;
                else if (l.Pattern > removed0) l.Pattern--;
            }
        }

        private static void RetargetStairPoints(List<StructuralStairPointLoad> loads, int removed0, int fallback)
        {
            if (loads == null) return;
            for (int i = 0; i < loads.Count; i++)
            {
                var l = loads[i];
                if (l == null) continue;
                if (l.Pattern == removed0 && fallback >= 0) l.Pattern = fallback;
                else if (l.Pattern > removed0) l.Pattern--;
            }
        }

        private static Dictionary<int, T> ShiftDictionary<T>(Dictionary<int, T> source, int removed0)
        {
            var result = new Dictionary<int, T>(source.Count);
            foreach (var kv in source)
            {
                // Example: keys {1, 3, 4} with 3 removed become {1, 3}, key 4 shifting down to 3.
                if (kv.Key == removed0) continue;
                int key = kv.Key > removed0 ? kv.Key - 1 : kv.Key;
                result[key] = kv.Value;
            }
            return result;
        }

        // ---------------------------------------------------------------------
        // Geometry: floor-slab panels and checkerboard masks.
        // ---------------------------------------------------------------------

        private static List<Panel> CollectPanels(StructuralModel model)
        {
            var panels = new List<Panel>();
            for (int i = 1; i <= model.ShellElements.Count; i++)
            {
                StructuralShellElement s;
                if (!model.ShellElements.TryGet(i, out s) || s == null) continue;
                // Filters in order: slab type, buildable loop, area of at least 0.05, then a
                // horizontal normal.
                if (!IsFloorSlab(s)) continue;
                Panel panel;
                if (!TryMakePanel(model, i, s, out panel)) continue;
                if (panel.Area < MinPanelArea) continue;
                if (!IsHorizontal(model, s)) continue;
                panels.Add(panel);
            }
            return panels;
        }

        private static bool IsFloorSlab(StructuralShellElement shell)
        {
            // LegacyType takes precedence; Type is checked only when LegacyType is 0.
            if (shell.LegacyType == 1) return true;
            if (shell.LegacyType == 0 && shell.Type == ShellType.Slab) return true;
            return false;
        }

        private static bool TryMakePanel(StructuralModel model, int shellIndex, StructuralShellElement shell, out Panel panel)
        {
            panel = null;
            if (shell.JointIndices == null || shell.JointIndices.Count < 3) return false;
            var xs = new List<double>();
            var ys = new List<double>();
            var zs = new List<double>();
            for (int j = 0; j < shell.JointIndices.Count; j++)
            {
                int jointIndex = shell.JointIndices[j];
                StructuralJoint joint;
                // Joints that cannot be resolved are skipped and the panel is built from the
                // remaining vertices.
                if (!model.Joints.TryGet(jointIndex, out joint) || joint == null) continue;
                // coincident consecutive vertices would zero edge tests
                if (xs.Count > 0 &&
                    Math.Abs(xs[xs.Count - 1] - joint.X) < 1e-8 &&
                    Math.Abs(ys[ys.Count - 1] - joint.Y) < 1e-8) continue;
                xs.Add(joint.X); ys.Add(joint.Y); zs.Add(joint.Z);
            }
            // A closing vertex equal to the first one is removed so the loop is not counted twice.
            if (xs.Count >= 2 && Math.Abs(xs[0] - xs[xs.Count - 1]) < 1e-8 &&
                Math.Abs(ys[0] - ys[ys.Count - 1]) < 1e-8)
            {
                xs.RemoveAt(xs.Count - 1); ys.RemoveAt(ys.Count - 1); zs.RemoveAt(zs.Count - 1);
            }
            if (xs.Count < 3) return false;
            double z = 0.0;
            for (int i = 0; i < zs.Count; i++) z += zs[i];
            z /= zs.Count;
            panel = new Panel
            {
                ShellIndex = shellIndex,
                Z = z,
                X = xs.ToArray(),
                Y = ys.ToArray(),
                Area = Math.Abs(Shoelace(xs, ys))
            };
            // A zero-area loop yields no panel.
            return panel.Area > 0.0;
        }

        private static bool IsHorizontal(StructuralModel model, StructuralShellElement shell)
        {
            if (shell.JointIndices == null || shell.JointIndices.Count < 3) return false;
            // normal via shoelace terms on the 3D loop
            double nx = 0.0, ny = 0.0, nz = 0.0;
            // Newell's method: for a flat loop at one height nx and ny sum to 0 and the ratio is
            // 1; the 0.85 gate accepts tilts up to about 31.8 degrees.
            int k = shell.JointIndices.Count;
            for (int i = 0; i < k; i++)
            {
                StructuralJoint p;
                // Any unresolved joint makes the shell count as not horizontal.
                if (!model.Joints.TryGet(shell.JointIndices[i], out p) || p == null) return false;
                StructuralJoint q;
                if (!model.Joints.TryGet(shell.JointIndices[(i + 1) % k], out q) || q == null) return false;
                nx += (p.Y - q.Y) * (p.Z + q.Z);
                ny += (p.Z - q.Z) * (p.X + q.X);
                nz += (p.X - q.X) * (p.Y + q.Y);
            }
            double len = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (len < 1e-12) return false;
            return Math.Abs(nz) / len >= HorizontalNormalMin;
        }

        /// <summary>
        /// Enclosure fill: a panel wholly inside a strictly larger panel on
        /// the same story is an opening (stair well); the container stays a
        /// normal strip.
        /// </summary>
        private static void MarkOpenings(List<Panel> panels)
        {
            for (int i = 0; i < panels.Count; i++)
            {
                // A panel already marked as an opening is skipped here and, by the check below,
                // never serves as a container.
                if (panels[i].Opening) continue;
                for (int j = 0; j < panels.Count; j++)
                {
                    if (i == j || panels[j].Opening) continue;
                    // The inner panel must be under 98% of the container's area, so two coincident
                    // equal panels never mark each other; a 4 x 4 panel inside a 16 x 16 one
                    // qualifies.
                    if (panels[i].Area >= panels[j].Area * 0.98) continue;
                    if (Math.Abs(panels[i].Z - panels[j].Z) > StoryZTolerance) continue;
                    if (!RingInside(panels[i].X, panels[i].Y, panels[j].X, panels[j].Y)) continue;
                    panels[i].Opening = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Group non-opening panels by story (same Z within tolerance).
        /// </summary>
        private static List<List<int>> GroupByStory(List<Panel> panels)
        {
            var indices = new List<int>();
            for (int i = 0; i < panels.Count; i++) if (!panels[i].Opening) indices.Add(i);
            // Panels are sorted by height and each joins the first group whose lowest member is
            // within 0.35; heights 0, 0.2 and 0.5 split into {0, 0.2} and {0.5}.
            indices.Sort((a, b) => panels[a].Z.CompareTo(panels[b].Z));
            var groups = new List<List<int>>();
            for (int k = 0; k < indices.Count; k++)
            {
                int p = indices[k];
                List<int> match = null;
                for (int g = 0; g < groups.Count; g++)
                {
                    if (Math.Abs(panels[p].Z - panels[groups[g][0]].Z) <= StoryZTolerance) { match = groups[g]; break; }
                }
                if (match == null) { match = new List<int>(); groups.Add(match); }
                match.Add(p);
            }
            return groups;
        }

        /// <summary>
        /// Mask set = union of masks from every span direction (edge-angle
        /// clusters over all stories): two alternating span phases and three
        /// support-station sets per direction.
        /// </summary>
        private static List<LoadMask> BuildMasks(List<Panel> panels)
        {
            var masks = new List<LoadMask>();
            var seen = new HashSet<string>(StringComparer.Ordinal);

            // Non-opening panels over all stories; a mask covering this many is full and skipped.
            int totalPanels = 0;
            for (int p = 0; p < panels.Count; p++) if (!panels[p].Opening) totalPanels++;

            var groups = GroupByStory(panels);
            var storyDirs = new List<List<DirectionStrips>>(groups.Count);
            var lineAngles = new List<double>();
            for (int g = 0; g < groups.Count; g++)
            {
                var dirs = StoryDirections(panels, groups[g]);
                storyDirs.Add(dirs);
                for (int d = 0; d < dirs.Count; d++) lineAngles.Add(dirs[d].Angle);
            }
            // Angles are clustered over all stories at once, so one span direction spans every
            // story.
            var angles = ClusterAngles(lineAngles);

            for (int a = 0; a < angles.Count; a++)
            {
                var storyStrips = new List<List<List<int>>>();
                int maxStations = 0;
                for (int g = 0; g < storyDirs.Count; g++)
                {
                    // Each story contributes the strip set nearest this direction, if it has at
                    // least two strips.
                    var strips = StripsForDirection(storyDirs[g], angles[a]);
                    if (strips == null || strips.Count < 2) continue;
                    storyStrips.Add(strips);
                    if (strips.Count > maxStations) maxStations = strips.Count;
                }
                if (maxStations < 2) continue;

                // The same five candidates as for ribs: two span phases and three support sets.
                AddMerged(storyStrips, 0, -1, totalPanels, masks, seen);
                AddMerged(storyStrips, 1, -1, totalPanels, masks, seen);
                for (int lp = 0; lp < 3; lp++)
                    AddMerged(storyStrips, -1, lp, totalPanels, masks, seen);
            }
            return masks;
        }

        /// <summary>
        /// Strip sets of one story, one per shared-edge direction that yields
        /// at least two strips.
        /// </summary>
        private static List<DirectionStrips> StoryDirections(List<Panel> panels, List<int> group)
        {
            var result = new List<DirectionStrips>();
            if (group == null || group.Count < 2) return result;
            var adj = new List<Adj>();
            for (int i = 0; i < group.Count; i++)
                for (int j = i + 1; j < group.Count; j++)
                {
                    double angle;
                    if (!TrySharedEdgeAngle(PackRing(panels[group[i]]), PackRing(panels[group[j]]), out angle)) continue;
                    adj.Add(new Adj { A = group[i], B = group[j], Angle = angle });
                }
            if (adj.Count == 0) return result;
            var dirs = ClusterDirections(adj);
            for (int d = 0; d < dirs.Count; d++)
            {
                var strips = AssignStrips(panels, adj, dirs[d]);
                if (strips.Count < 2) continue;
                result.Add(new DirectionStrips { Angle = dirs[d], Strips = strips });
            }
            return result;
        }

        /// <summary>The story's strip set closest to a direction (within
        /// tolerance), or null.</summary>
        private static List<List<int>> StripsForDirection(List<DirectionStrips> dirs, double direction)
        {
            List<List<int>> best = null;
            double bestDistance = double.MaxValue;
            for (int i = 0; i < dirs.Count; i++)
            {
                double d = AngleDistance(dirs[i].Angle, direction);
                if (d > DirectionAngleTolerance || d >= bestDistance) continue;
                bestDistance = d;
                best = dirs[i].Strips;
            }
            return best;
        }

        /// <summary>
        /// Union of the selected stations over all strip sets: span phase
        /// (odd/even stations) when support is negative, otherwise the
        /// support-station set. Empty, full or repeated masks are skipped.
        /// </summary>
        private static void AddMerged(List<List<List<int>>> storyStrips, int spanPhase, int support,
                                      int activePanels, List<LoadMask> masks, HashSet<string> seen)
        {
            var ids = new List<int>();
            for (int s = 0; s < storyStrips.Count; s++)
            {
                var strips = storyStrips[s];
                int n = strips.Count;
                // With support 0 or more, spanPhase is ignored and the support set is used.
                bool[] on = support >= 0 ? SupportStations(n, support) : Alternate(n, spanPhase);
                if (on == null) continue;
                for (int i = 0; i < n; i++)
                {
                    if (!on[i]) continue;
                    ids.AddRange(strips[i]);
                }
            }
            // Sort and in-place de-duplication; ids repeat when, for example, a rib bears on spans
            // of two lines.
            ids.Sort();
            int w = 0;
            for (int i = 0; i < ids.Count; i++)
            {
                if (w > 0 && ids[i] == ids[w - 1]) continue;
                ids[w++] = ids[i];
            }
            if (w < ids.Count) ids.RemoveRange(w, ids.Count - w);
            // Empty masks and masks covering every active item are skipped, since a full mask
            // repeats the source unsplit.
            if (ids.Count == 0 || ids.Count >= activePanels) return;
            // The sorted ids form the key, so the first mask with a given set wins, including its
            // Support flag.
            string key = string.Join(",", ids.ConvertAll(v => v.ToString()).ToArray());
            if (!seen.Add(key)) return;
            masks.Add(new LoadMask { Panels = ids.ToArray(), Support = support >= 0 });
        }

        /// <summary>
        /// Cluster axial angles within DirectionAngleTolerance; returns the
        /// sorted cluster means.
        /// </summary>
        private static List<double> ClusterAngles(List<double> angles)
        {
            // Greedy: each angle joins the first group whose current axial mean lies within
            // tolerance; the means are returned in ascending order.
            var groups = new List<List<double>>();
            for (int i = 0; i < angles.Count; i++)
            {
                int g = -1;
                for (int k = 0; k < groups.Count; k++)
                {
                    if (AngleDistance(angles[i], MeanAngle(groups[k])) <= DirectionAngleTolerance)
                    { g = k; break; }
                }
                if (g < 0) { g = groups.Count; groups.Add(new List<double>()); }
                groups[g].Add(angles[i]);
            }
            var result = new List<double>(groups.Count);
            for (int g = 0; g < groups.Count; g++) result.Add(MeanAngle(groups[g]));
            result.Sort();
            return result;
        }

        private static bool[] Alternate(int n, int phase)
        {
            var result = new bool[n];
            // Phase 0 selects even stations and phase 1 odd ones; n = 5 with phase 1 gives
            // stations 1 and 3.
            for (int i = 0; i < n; i++) result[i] = (i % 2) == phase;
            return result;
        }

        private static bool[] SupportStations(int n, int phase)
        {
            var result = new bool[n];
            // The phase picks the residue modulo 3 left out: 0 omits 2, 1 omits 0, anything else
            // omits 1. With n = 4 phase 0 turns on {0, 1, 3}, phase 1 {1, 2} and phase 2 {0, 2,
            // 3}; with n = 2 phase 0 turns on everything and is dropped as full.
            int omit = phase == 0 ? 2 : (phase == 1 ? 0 : 1);
            for (int i = 0; i < n; i++) result[i] = (i % 3) != omit;
            return result;
        }

        /// <summary>
        /// The same greedy axial clustering as ClusterAngles, applied to shared-edge angles.
        /// </summary>
        private static List<double> ClusterDirections(List<Adj> adj)
        {
            var groups = new List<List<double>>();
            for (int i = 0; i < adj.Count; i++)
            {
                int g = -1;
                for (int k = 0; k < groups.Count; k++)
                {
                    if (AngleDistance(adj[i].Angle, MeanAngle(groups[k])) <= DirectionAngleTolerance)
                    { g = k; break; }
                }
                if (g < 0) { g = groups.Count; groups.Add(new List<double>()); }
                groups[g].Add(adj[i].Angle);
            }
            var result = new List<double>(groups.Count);
            for (int g = 0; g < groups.Count; g++) result.Add(MeanAngle(groups[g]));
            result.Sort();
            return result;
        }

        /// <summary>
        /// Strips for one edge direction: adjacency spacing = min distance
        /// between adjacent panels along the strip-spacing axis;
        /// single-linkage strips; gap-ordered split so disconnected rows form
        /// consecutive stations.
        /// </summary>
        private static List<List<int>> AssignStrips(List<Panel> panels, List<Adj> adj, double direction)
        {
            // keys holds panel pairs sharing an edge in this direction; involved holds the panels
            // that appear in any such pair.
            var keys = new HashSet<long>();
            var involved = new HashSet<int>();
            double spacing = double.MaxValue;
            // the strip-spacing axis is perpendicular to the shared EDGE, i.e.
            // parallel to the edge normal; centroid distance then measures the
            // adjacency gap
            double ux, uy;
            SpanAxis(direction, out ux, out uy);
            for (int i = 0; i < adj.Count; i++)
            {
                if (AngleDistance(adj[i].Angle, direction) > DirectionAngleTolerance) continue;
                keys.Add(PairKey(adj[i].A, adj[i].B));
                involved.Add(adj[i].A);
                involved.Add(adj[i].B);
                // Gap along the spacing axis between the two panels' vertex centroids.
                double g = Math.Abs(Project(panels[adj[i].A], ux, uy) - Project(panels[adj[i].B], ux, uy));
                if (g > 1e-6 && g < spacing) spacing = g;
            }
            // No strips without at least two involved panels and a non-zero gap.
            if (involved.Count < 2 || spacing == double.MaxValue) return new List<List<int>>();
            // Half of the smallest gap is a safe linkage threshold below any
            // adjacent gap.
            double link = 0.5 * spacing;

            var order = new List<int>(involved);
            // Panels are visited in ascending projection order, which fixes the station order.
            order.Sort((a, b) => Project(panels[a], ux, uy).CompareTo(Project(panels[b], ux, uy)));
            var strips = new List<List<int>>();
            for (int k = 0; k < order.Count; k++)
            {
                int panel = order[k];
                double p = Project(panels[panel], ux, uy);
                // A panel opens a new strip unless it shares an edge in this direction with a
                // panel of the last strip and lies within link of that strip's farthest
                // projection. In a row of 4 m wide panels the gaps are 4 and link is 2, so each
                // panel is its own station.
                bool startsNew = strips.Count == 0 || !LinkedToStrip(panel, strips[strips.Count - 1], keys) ||
                                 (p - StripMaxProjection(panels, strips[strips.Count - 1], ux, uy)) > link;
                if (startsNew) strips.Add(new List<int>());
                strips[strips.Count - 1].Add(panel);
            }
            return strips;
        }

        private static bool LinkedToStrip(int panel, List<int> strip, HashSet<long> linkSet)
        {
            for (int i = 0; i < strip.Count; i++) if (linkSet.Contains(PairKey(panel, strip[i]))) return true;
            return false;
        }

        private static double StripMaxProjection(List<Panel> panels, List<int> strip, double ux, double uy)
        {
            double m = double.MinValue;
            for (int i = 0; i < strip.Count; i++)
            {
                double p = Project(panels[strip[i]], ux, uy);
                if (p > m) m = p;
            }
            return m;
        }

        /// <summary>
        /// Strip-spacing axis for an edge direction: perpendicular to the
        /// edge (t + pi/2).
        /// </summary>
        private static void SpanAxis(double edgeAngle, out double ux, out double uy)
        {
            // Rotates the edge direction by +90 degrees: edge angle 0 gives axis (0, 1), and pi/2
            // gives (-1, 0).
            ux = -Math.Sin(edgeAngle);
            uy = Math.Cos(edgeAngle);
        }

        private static double Project(Panel panel, double ux, double uy)
        {
            double cx, cy;
            Centroid(panel, out cx, out cy);
            return cx * ux + cy * uy;
        }

        /// <summary>
        /// Vertex average, not the area centroid; the two coincide for rectangles.
        /// </summary>
        private static void Centroid(Panel panel, out double cx, out double cy)
        {
            cx = 0.0; cy = 0.0;
            int n = panel.X.Length;
            for (int i = 0; i < n; i++) { cx += panel.X[i]; cy += panel.Y[i]; }
            cx /= n; cy /= n;
        }

        private static long PairKey(int a, int b)
        {
            int lo = a < b ? a : b;
            int hi = a < b ? b : a;
            // Order-independent key: the smaller id in the high 32 bits and the larger in the low
            // 32, so PairKey(3, 7) equals PairKey(7, 3).
            return ((long)lo << 32) | (uint)hi;
        }

        /// <summary>Axial mean on the doubled-angle circle (handles the
        /// 179.9 deg / 0.1 deg wraparound).</summary>
        private static double MeanAngle(List<double> angles)
        {
            // Doubling maps theta and theta + pi to the same point: 179.9 and 0.1 degrees double
            // to 359.8 and 0.2, and their mean is 0.
            double c = 0.0, s = 0.0;
            for (int i = 0; i < angles.Count; i++)
            {
                c += Math.Cos(2.0 * angles[i]);
                s += Math.Sin(2.0 * angles[i]);
            }
            // Angles that cancel on the doubled circle, such as 0 and 90 degrees, fall back to the
            // first angle.
            if (c * c + s * s < 1e-12) return angles[0];
            double m = 0.5 * Math.Atan2(s, c);
            if (m < 0.0) m += Math.PI;
            if (m >= Math.PI) m -= Math.PI;
            return m;
        }

        private static double AngleDistance(double a, double b)
        {
            // For inputs in [0, pi) the result lies in [0, pi/2]: 170 and 10 degrees differ by
            // 160, giving 20.
            double d = Math.Abs(a - b);
            if (d > Math.PI / 2.0) d = Math.PI - d;
            return d;
        }

        private static double[][] PackRing(Panel panel)
        {
            return PackRing(panel.X, panel.Y);
        }

        private static double[][] PackRing(double[] x, double[] y)
        {
            var result = new double[x.Length][];
            for (int i = 0; i < x.Length; i++) result[i] = new[] { x[i], y[i] };
            return result;
        }

        /// <summary>
        /// Strict adjacency via shared-edge geometry: two panels touch when
        /// a pair of their edges is parallel, within the gap tolerance, and
        /// overlaps by at least MinEdgeOverlap. The angle of the edge with the
        /// longest overlap is returned.
        /// </summary>
        private static bool TrySharedEdgeAngle(double[][] a, double[][] b, out double angle)
        {
            angle = 0.0;
            if (a == null || b == null || a.Length < 3 || b.Length < 3) return false;
            double best = -1.0;
            for (int ia = 0; ia < a.Length; ia++)
            {
                // Edge from vertex ia to the next one, wrapping to vertex 0 after the last.
                double[] pa = a[(ia + 1) % a.Length];
                for (int ib = 0; ib < b.Length; ib++)
                {
                    double[] pb = b[(ib + 1) % b.Length];
                    double overlap;
                    if (!TryEdgeOverlap(
                            a[ia][0], a[ia][1], pa[0], pa[1],
                            b[ib][0], b[ib][1], pb[0], pb[1], out overlap)) continue;
                    // Only a strictly longer overlap replaces the current best, so ties keep the
                    // first edge found.
                    if (overlap <= best) continue;
                    best = overlap;
                    // The angle is taken from panel a's edge.
                    angle = EdgeAngle(a[ia][0], a[ia][1], pa[0], pa[1]);
                }
            }
            return best >= MinEdgeOverlap;
        }

        private static double EdgeAngle(double ax, double ay, double bx, double by)
        {
            double d = Math.Atan2(by - ay, bx - ax);
            if (d < 0.0) d += Math.PI;
            if (d >= Math.PI - 1e-12) d = 0.0;
            return d;
        }

        private static bool TryEdgeOverlap(double ax, double ay, double bx, double by,
                                           double cx, double cy, double dx, double dy, out double overlap)
        {
            overlap = 0.0;
            double ex = bx - ax, ey = by - ay;
            double fx = dx - cx, fy = dy - cy;
            double el = Math.Sqrt(ex * ex + ey * ey);
            double fl = Math.Sqrt(fx * fx + fy * fy);
            if (el < 1e-6 || fl < 1e-6) return false;
            double cross = ex * fy - ey * fx;
            if (Math.Abs(cross) / (el * fl) > ParallelSinTolerance) return false; // not collinear
            // Perpendicular distance of point c from the infinite line through a and b.
            double dist = Math.Abs((cx - ax) * ey - (cy - ay) * ex) / el;
            if (dist > EdgeGapTolerance) return false;
            double ux = ex / el, uy = ey / el;
            // Projects c and d onto edge a-b and clips to [0, el]. Example: (4, 0)-(4, 3) against
            // (4.3, 3)-(4.3, 0) gives sine 0, distance 0.3, t0 = 3, t1 = 0 and overlap 3.
            double t0 = (cx - ax) * ux + (cy - ay) * uy;
            double t1 = (dx - ax) * ux + (dy - ay) * uy;
            double lo = Math.Max(0.0, Math.Min(t0, t1));
            double hi = Math.Min(el, Math.Max(t0, t1));
            overlap = hi - lo;
            return overlap >= MinEdgeOverlap;
        }

        /// <summary>Every vertex of the inner ring is strictly inside (or on)
        /// the outer ring - stair-well detection.</summary>
        private static bool RingInside(double[] ix, double[] iy, double[] hx, double[] hy)
        {
            if (ix == null || hx == null || ix.Length < 3 || hx.Length < 3) return false;
            for (int i = 0; i < ix.Length; i++)
            {
                // A vertex counts when it is inside by ray casting or lies on an edge of the outer
                // ring.
                if (!PointInRing(ix[i], iy[i], hx, hy) && !PointOnRing(ix[i], iy[i], hx, hy)) return false;
            }
            return true;
        }

        private static bool PointOnRing(double x, double y, double[] xs, double[] ys)
        {
            int n = xs.Length;
            for (int i = 0; i < n; i++)
            {
                int k = (i + 1) % n;
                double ex = xs[k] - xs[i];
                double ey = ys[k] - ys[i];
                double len2 = ex * ex + ey * ey;
                // Zero-length edges are skipped.
                if (len2 < 1e-16) continue;
                double t = ((x - xs[i]) * ex + (y - ys[i]) * ey) / len2;
                // The foot may lie up to 2% of the edge length beyond either end.
                if (t < -0.02 || t > 1.02) continue;
                double px = xs[i] + t * ex;
                double py = ys[i] + t * ey;
                double dx = px - x, dy = py - y;
                // A squared distance of at most 1e-6 means within 0.001 in model units.
                if (dx * dx + dy * dy <= 1e-6) return true;
            }
            return false;
        }

        private static bool PointInRing(double x, double y, double[] xs, double[] ys)
        {
            bool inside = false;
            int n = xs.Length;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                // Ray casting toward +x: each edge straddling the point's y and crossed to its
                // right flips the parity; edges with equal y never pass the first test.
                if ((ys[i] > y) != (ys[j] > y) &&
                    x < (xs[j] - xs[i]) * (y - ys[i]) / (ys[j] - ys[i] + 1e-30) + xs[i])
                    inside = !inside;
            }
            return inside;
        }

        private static double Shoelace(List<double> xs, List<double> ys)
        {
            // Signed area, positive for a counterclockwise loop; MakePanel(0, 0, 4, 3) gives 12.
            double sum = 0.0;
            int n = xs.Count;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                sum += xs[i] * ys[j] - xs[j] * ys[i];
            }
            return sum * 0.5;
        }

        private static bool PatternSelfCheck()
        {
            // Every scenario runs through BuildMasks or BuildRibMasksFromMembers exactly as live
            // data would; the first unmet expectation returns false.
            try
            {
                // one row of four panels
                var p4Row = new List<Panel>
                {
                    MakePanel(0, 0, 4, 3), MakePanel(4, 0, 8, 3), MakePanel(8, 0, 12, 3), MakePanel(12, 0, 16, 3)
                };
                // A single row of four gives one station per panel, so two span phases plus three
                // distinct support sets are expected, five in total.
                var m4Row = MasksOf(p4Row);
                if (m4Row.Count != 5) return false;
                if (!HasMask(m4Row, false, 0, 2) || !HasMask(m4Row, false, 1, 3)) return false;
                if (!HasMask(m4Row, true, 0, 1, 3) || !HasMask(m4Row, true, 1, 2)) return false;
                if (!HasMask(m4Row, true, 0, 2, 3)) return false;

                // two separated rows of four panels
                var p8 = new List<Panel>
                {
                    MakePanel(0, 0, 4, 3), MakePanel(4, 0, 8, 3), MakePanel(8, 0, 12, 3), MakePanel(12, 0, 16, 3),
                    MakePanel(0, 3.6, 4, 6.6), MakePanel(4, 3.6, 8, 6.6), MakePanel(8, 3.6, 12, 6.6), MakePanel(12, 3.6, 16, 6.6)
                };
                var m8 = MasksOf(p8);
                if (!HasMask(m8, false, 0, 2, 4, 6)) return false;
                if (!HasMask(m8, false, 1, 3, 5, 7)) return false;
                if (!HasMask(m8, true, 0, 1, 3, 4, 5, 7)) return false;
                if (!HasMask(m8, true, 1, 2, 5, 6)) return false;
                if (!HasMask(m8, true, 0, 2, 3, 4, 6, 7)) return false;

                // 2x2 module: one checkerboard pair per direction
                var p4 = new List<Panel>
                {
                    MakePanel(0, 0, 4, 4), MakePanel(4, 0, 8, 4),
                    MakePanel(0, 4, 4, 8), MakePanel(4, 4, 8, 8)
                };
                var m4 = MasksOf(p4);
                if (m4.Count != 4) return false;
                if (!HasMask(m4, false, 0, 2) || !HasMask(m4, false, 1, 3)) return false;
                if (!HasMask(m4, false, 0, 1) || !HasMask(m4, false, 2, 3)) return false;

                // two panels with a gap inside the edge tolerance
                var p2 = new List<Panel> { MakePanel(0, 0, 4, 3), MakePanel(4.3, 0, 8.3, 3) };
                // A gap of 0.3 is within the edge tolerance, so the panels are adjacent; only the
                // two single-panel masks remain, since the support sets for two stations are full
                // or repeat them.
                var m2 = MasksOf(p2);
                if (m2.Count != 2) return false;
                if (!HasMask(m2, false, 0) || !HasMask(m2, false, 1)) return false;

                // one row of nine panels: three support sets
                var p9 = new List<Panel>();
                // Nine stations make all three support sets distinct, each leaving out every third
                // panel.
                for (int i = 0; i < 9; i++)
                    p9.Add(MakePanel(i * 4, 0, i * 4 + 4, 3));
                var m9 = MasksOf(p9);
                if (m9.Count != 5) return false;
                if (!HasMask(m9, true, 0, 1, 3, 4, 6, 7) || !HasMask(m9, true, 1, 2, 4, 5, 7, 8) ||
                    !HasMask(m9, true, 0, 2, 3, 5, 6, 8)) return false;

                // The rib builder must yield the same five-mask pattern as the four-panel slab
                // row.
                if (!RibPatternSelfCheck()) return false;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// One girder line of four spans on five columns with one live rib
        /// per span: the rib masks must be the same checkerboard as a row of
        /// four slab panels.
        /// </summary>
        private static bool RibPatternSelfCheck()
        {
            // Five columns at x = 0, 4, 8, 12 and 16, each starting at the girder joint with the
            // same number.
            var members = new List<RibMember>();
            for (int i = 0; i < 5; i++)
                members.Add(new RibMember
                {
                    Id = i + 1, J1 = i + 1, J2 = 100 + i, Kind = 2,
                    X1 = i * 4, Y1 = 0, Z1 = 0, X2 = i * 4, Y2 = 0, Z2 = 3
                });
            for (int i = 0; i < 4; i++)
                members.Add(new RibMember
                {
                    Id = 5 + i, J1 = i + 1, J2 = i + 2, Kind = 1, Secondary = 0,
                    X1 = i * 4, Y1 = 0, Z1 = 0, X2 = (i + 1) * 4, Y2 = 0, Z2 = 0
                });
            for (int i = 0; i < 4; i++)
                members.Add(new RibMember
                {
                    Id = 10 + i, J1 = 200 + i, J2 = 300 + i, Kind = 1, Secondary = 1, Live = true,
                    X1 = i * 4 + 2, Y1 = 0, Z1 = 0, X2 = i * 4 + 2, Y2 = 4, Z2 = 0
                });
            // Each rib crosses the middle of its own girder span, so span stations map to ribs 10
            // to 13 in order.
            var masks = BuildRibMasksFromMembers(members);
            if (masks.Count != 5) return false;
            if (!HasMask(masks, false, 10, 12) || !HasMask(masks, false, 11, 13)) return false;
            if (!HasMask(masks, true, 10, 11, 13) || !HasMask(masks, true, 11, 12)) return false;
            if (!HasMask(masks, true, 10, 12, 13)) return false;
            return true;
        }

        private static List<LoadMask> MasksOf(List<Panel> panels)
        {
            return BuildMasks(panels);
        }

        private static bool HasMask(List<LoadMask> masks, bool support, params int[] ids)
        {
            // Sorts the caller's array in place; mask panel arrays are already sorted by
            // AddMerged, so an element-wise comparison is enough.
            Array.Sort(ids);
            for (int m = 0; m < masks.Count; m++)
            {
                if (masks[m].Support != support) continue;
                if (masks[m].Panels.Length != ids.Length) continue;
                bool same = true;
                for (int i = 0; i < ids.Length; i++)
                {
                    if (masks[m].Panels[i] != ids[i]) { same = false; break; }
                }
                if (same) return true;
            }
            return false;
        }

        private static Panel MakePanel(double x0, double y0, double x1, double y1)
        {
            // Counterclockwise rectangle with default Z and ShellIndex 0; used only by the
            // self-check geometry, never applied to the model.
            return new Panel
            {
                X = new[] { x0, x1, x1, x0 },
                Y = new[] { y0, y0, y1, y1 },
                Area = Math.Abs((x1 - x0) * (y1 - y0))
            };
        }
    }
}
