/*
 * Exposes section property lookups, frame-load clearing, load-pattern lookup, read-only access to
 * modal analysis results, and a modal run entry point on the API class. Each public method does
 * its model or store work inside an Invoke delegate and passes results out through captured
 * locals. Modal getters all go through LoadModalData, which parses the results file next to the
 * project file and caches the parsed data under a key built from the file's path, write time,
 * length and the model's modal case names. RunModal validates its arguments, checks gates, then
 * applies the modal case and an optional temporary mass source inside a transaction. It runs the
 * analysis, restores the saved mass source, and commits, or rolls back on any exit that has not
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AMSAPI : IAMSApi, IAMSModelingApi, IAMSSectionApi, IAMSSectionEditApi, IAMSFrameReleaseApi, IAMSShellQueryApi, IAMSGraphicsApi, IAMSResultsApi, IAMSAnalysisApi, IAMSResultsApi2, IAMSTagsApi, IAMSModelEditApi2, IAMSLoadsApi2, IAMSSectionApi2, IAMSLoadsApi3, IAMSModalApi, IAMSReportDataApi, IAMSSectionLibraryApi, IAMSSectionLibraryApi2241, IAMSSteelDesignApi, IAMSSteelDesignApi2, IAMSSteelDesignApi3, IAMSFrameNonlinearApi, IAMSCableApi, IAMSCableBatchApi, IAMSCableCheckApi, IAMSCableDefinitionApi, IAMSShellResultsApi, IAMSPointPickApi, IAMSSurveyPointApi, IAMSAddInDataApi, IAMSFoundationQueryApi, IAMSModelClearApi, IAMSLoadsApi, IAMSLoadQueryApi, IAMSFrameEditApi, IAMSReinforcementApi, IAMSArchitectureApi
    {
        /// <summary>
        /// Copies one stored section into a flat SectionPropertiesInfo; returns false with a null
        /// result when the index is outside 1..section count or the store has no section there.
        /// </summary>
        public bool TryGetSectionProperties(int sectionIndex, out SectionPropertiesInfo properties)
        {
            SectionPropertiesInfo result = null;

            bool ok = Invoke(() =>
            {
                // Indices are 1-based, so a model with 4 sections accepts 1 through 4 and rejects
                // 0 and 5.
                if (sectionIndex < 1 || sectionIndex > StructuralModelAnalysisBridge.GetSectionCount()) return false;

                StructuralSection s;
                if (!SectionStoreAccess.TryGetSection(sectionIndex, out s) || s == null) return false;

                SectionPropertiesInfo info = new SectionPropertiesInfo();
                info.Index = sectionIndex;
                // Falls back from Name to Label to an empty string, so callers never get a null
                // name.
                info.Name = s.Name ?? s.Label ?? string.Empty;
                info.Designation = s.Designation ?? string.Empty;
                info.MaterialIndex = s.MaterialIndex;

                info.Area = s.Area;
                info.TorsionalConstant = s.TorsionalConstant;
                info.I33 = s.MomentOfInertia33;
                info.I22 = s.MomentOfInertia22;
                info.ShearArea2 = s.ShearArea2;
                info.ShearArea3 = s.ShearArea3;
                info.S33Pos = s.SectionModulus33Pos;
                info.S33Neg = s.SectionModulus33Neg;
                info.S22Pos = s.SectionModulus22Pos;
                info.S22Neg = s.SectionModulus22Neg;
                info.Z33 = s.PlasticModulus33;
                info.Z22 = s.PlasticModulus22;
                info.R33 = s.RadiusGyration33;
                info.R22 = s.RadiusGyration22;

                info.Depth = s.Depth;
                info.Width = s.Width;
                info.FlangeWidth = s.FlangeWidth;
                info.FlangeThickness = s.FlangeThickness;
                info.FlangeWidthB = s.FlangeWidthB;
                info.FlangeThicknessB = s.FlangeThicknessB;
                info.WebThickness = s.WebThickness;
                info.OuterDiameter = s.OuterDiameter;
                info.DesignThickness = s.DesignThickness;
                info.Height = s.Height;

                // With no modifiers stored, all eight factors default to 1.0; otherwise the order
                // is area, shear 2, shear 3, torsion, I2, I3, mass, weight.
                info.Modifiers = s.Modifiers == null
                    ? new double[] { 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0 }
                    : new double[]
                    {
                        s.Modifiers.Area, s.Modifiers.Shear2, s.Modifiers.Shear3, s.Modifiers.Torsional,
                        s.Modifiers.I2, s.Modifiers.I3, s.Modifiers.Mass, s.Modifiers.Weight
                    };

                result = info;
                return true;
            });

            // result is only assigned on the success path inside the delegate, so the out value is
            // null whenever the lookup fails.
            properties = ok ? result : null;
            return ok;
        }

        /// <summary>
        /// Reads one named row from a section library file; blank library or section names fail
        /// before any Invoke call is made.
        /// </summary>
        public bool TryGetLibrarySectionProperties(string libraryName, string sectionName, out SectionPropertiesInfo properties)
        {
            SectionPropertiesInfo result = null;

            if (string.IsNullOrWhiteSpace(libraryName) || string.IsNullOrWhiteSpace(sectionName))
            {
                properties = null;
                return false;
            }

            bool ok = Invoke(() =>
            {
                // An unresolved library name yields null here and the method returns false.
                string file = ResolveLibraryFile(libraryName);
                if (file == null) return false;

                // The section name is trimmed before lookup, so surrounding spaces from the caller
                // do not matter.
                result = MIBEZO.SectionsFrm.ReadLibraryRowForApi(file, sectionName.Trim());
                return result != null;
            });

            properties = ok ? result : null;
            return ok;
        }
        /// <summary>
        /// Removes every distributed, point and temperature load of one pattern from one frame, and
        /// returns how many loads were removed in total.
        /// </summary>
        public int ClearFrameLoads(int frameIndex, int loadPattern)
        {
            // Invalidation happens before the argument checks, so even a call that later throws
            // marks the analysis as needing a rerun.
            InvalidateAnalysisForEdit();

            return Invoke(() =>
            {
                // Both frame and pattern are 1-based here; an out-of-range value throws instead of
                // returning 0.
                if (frameIndex < 1 || frameIndex > StructuralModelAnalysisBridge.GetFrameCount())
                    throw new ArgumentOutOfRangeException("frameIndex", "Frame " + frameIndex + " does not exist.");
                if (loadPattern < 1 || loadPattern > StructuralModelStore.Instance.Model.LoadPatterns.Count)
                    throw new ArgumentOutOfRangeException("loadPattern", "Load pattern " + loadPattern + " does not exist.");

                // The store keeps the pattern as a 0-based index.
                int patternIndex = loadPattern - 1;

                // Count each kind first, remove by pattern, then report the difference.
                int beforeD = StructuralModelAnalysisBridge.GetFrameLoadDNumber(frameIndex);
                int beforeP = StructuralModelAnalysisBridge.GetFrameLoadPNumber(frameIndex);
                int beforeT = StructuralModelAnalysisBridge.GetFrameLoadTNumber(frameIndex);

                // Each removal runs only when that load kind has at least one entry on the frame.
                if (beforeD > 0) StructuralModelAnalysisBridge.RemoveFrameDistributedLoadsByPattern(frameIndex, patternIndex);
                if (beforeP > 0) StructuralModelAnalysisBridge.RemoveFramePointLoadsByPattern(frameIndex, patternIndex);
                if (beforeT > 0) StructuralModelAnalysisBridge.RemoveFrameTemperatureLoadsByPattern(frameIndex, patternIndex);

                // The count is a before/after difference per kind, e.g. 3 distributed, 1 point and
                // 0 temperature loads before, with 1 distributed left after, gives 2 + 1 + 0 = 3.
                int removed2 = (beforeD - StructuralModelAnalysisBridge.GetFrameLoadDNumber(frameIndex))
                             + (beforeP - StructuralModelAnalysisBridge.GetFrameLoadPNumber(frameIndex))
                             + (beforeT - StructuralModelAnalysisBridge.GetFrameLoadTNumber(frameIndex));

                // The frame is committed and the file flagged as changed only when something was
                // actually removed, so a call that removes nothing leaves the change flag
                // untouched.
                if (removed2 > 0)
                {
                    StructuralModelMutationService.CommitFrame(frameIndex);
                    Myglobals.TheFileIsChanged = 1;
                }

                return removed2;
            });
        }

        /// <summary>
        /// Returns the 1-based index of the first load pattern whose trimmed name matches
        /// case-insensitively, or 0 for a blank name or no match.
        /// </summary>
        public int GetLoadPatternIndex(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return 0;
            string wanted = name.Trim();

            return Invoke(() =>
            {
                // Iterate the store model directly.
                StructuralModel m = StructuralModelStore.Instance.Model;
                for (int i = 1; i <= m.LoadPatterns.Count; i++)
                {
                    StructuralLoadPattern p;
                    // Slots the store cannot resolve are skipped rather than ending the search.
                    if (!LoadsStoreAccess.TryGetLoadPattern(i, out p) || p == null) continue;
                    // A null pattern name is compared as an empty string.
                    if (string.Equals((p.Name ?? "").Trim(), wanted, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
                return 0;
            });
        }

        // =====================================================================
        // Modal — read-only getters
        // =====================================================================

        private static string ModalFilePath()
        {
            // The results file sits beside the project file; for example "Tower.mbz" has extension
            // ".mbz" and becomes "TowerResultsModal".
            string baseName = Myglobals.TheFileName;
            if (string.IsNullOrWhiteSpace(baseName)) return null;
            int dot = baseName.LastIndexOf(".");
            // A project name without any dot has no results path, so every modal getter then
            // reports no data.
            if (dot < 0) return null;
            string extension = baseName.Substring(dot);
            return baseName.Replace(extension, "ResultsModal");
        }

        /// <summary>
        /// Collects the names of load cases whose Type is 1 in case order; that order must match
        /// the case blocks in the results file.
        /// </summary>
        private static List<string> ModalCaseNamesCore()
        {
            List<string> names = new List<string>();
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                StructuralLoadCase c;
                if (!LoadsStoreAccess.TryGetLoadCase(i, out c) || c == null) continue;
                if (c.Type == 1) names.Add(c.Name ?? "");
            }
            return names;
        }

        /// <summary>Loads the modal results file for the current case/file state; cached.</summary>
        private static ModalFileData LoadModalData()
        {
            // Returns null without touching the cache when the analysis is not current, so results
            // left over from an earlier model state are never served.
            if (!IsAnalysisCurrentCore()) return null;                 // model changed
            List<string> names = ModalCaseNamesCore();
            if (names.Count == 0) return null;
            string path = ModalFilePath();
            if (path == null || !File.Exists(path)) return null;
            FileInfo fi = new FileInfo(path);
            // Joining the case names with a control character into the key makes a rename, reorder
            // or added modal case force a reparse, as does any rewrite of the file that changes
            // its time or length.
            string key = path + "|" + fi.LastWriteTimeUtc.Ticks + "|" + fi.Length + "|" + string.Join("\u0001", names.ToArray());
            if (modalCache != null && modalCacheKey == key) return modalCache;
            // A parse failure stores null with the new key, so the same broken file is parsed
            // again on the next call rather than served from the cache.
            ModalFileData d = ParseModalFile(path, names);
            modalCache = d;
            modalCacheKey = key;
            return d;
        }

        /// <summary>
        /// Walks the results file line by line with one shared cursor p; the reads must follow the
        /// file's layout exactly, and any conversion or index error returns null.
        /// </summary>
        private static ModalFileData ParseModalFile(string path, List<string> names)
        {
            try
            {
                string[] lines = File.ReadAllLines(path);
                int p = 0;
                Func<double> D = () => Convert.ToDouble(lines[p++]);
                Func<int> I = () => Convert.ToInt32(lines[p++]);
                ModalFileData d = new ModalFileData();
                // The header holds the modal case count and then the total mode count across all
                // cases.
                int ncase = I(), sizeall = I();
                d.ModesAll = sizeall;
                // A case count that differs from the model's modal cases marks the file as stale
                // against the model.
                if (ncase != names.Count) return null;                 // stale vs model case list
                int offset = 0;
                // Each case's modes occupy a slice of the combined mode list that starts at its
                // Offset; e.g. cases with 5 and 3 modes get offsets 0 and 5.
                for (int k = 0; k < ncase; k++)
                {
                    ModalCaseData c = new ModalCaseData { Name = names[k], Offset = offset };
                    int m = I();
                    c.Modes = m;
                    c.T = new double[m]; c.F = new double[m]; c.W = new double[m];
                    c.RM = new double[m, 6]; c.Sum = new double[m, 6];
                    for (int i = 0; i < m; i++)
                    {
                        c.T[i] = D(); c.F[i] = D(); c.W[i] = D();
                        // Per direction the file holds three values; the first is skipped, the
                        // second is the modal mass ratio and the third its running sum.
                        for (int t = 0; t < 6; t++) { D(); c.RM[i, t] = D(); c.Sum[i, t] = D(); }
                        // Each mode block is therefore 3 + 18 + 4 = 25 lines long.
                        p += 4; // counters
                    }
                    // Three static values, then three dynamic values, follow the modes of each
                    // case.
                    for (int t = 0; t < 3; t++) c.Stat[t] = D();
                    for (int t = 0; t < 3; t++) c.Dyn[t] = D();
                    int nums = I();
                    // A per-case table of nums × modes × 6 lines is skipped unread.
                    p += nums * m * 6;
                    offset += m;
                    d.Cases.Add(c);
                }
                // Frame element blocks are skipped; their count comes from the current model, not
                // from the file.
                int nele = StructuralModelAnalysisBridge.GetFrameCount();
                for (int e = 1; e <= nele; e++)
                {
                    int ns = I();
                    p += ns + 1;
                    // With ns = 2 and 10 modes in total this skips 3 lines, then 10 × 3 × 12 = 360
                    // more.
                    p += sizeall * (ns + 1) * 12;
                }
                int joints = StructuralModelAnalysisBridge.GetJointCount();
                d.Joints = joints;
                // Shape is laid out by joint, then by combined mode index across all cases, then
                // by six degrees of freedom.
                d.Shape = new double[joints, sizeall, 6];
                for (int j = 0; j < joints; j++)
                {
                    // The joint number line is skipped; joint j is taken as the j-th joint in file
                    // order.
                    int jn = p++;                                       // joint number (ignored; order = engine order)
                    for (int mo = 0; mo < sizeall; mo++)
                    {
                        p += 2;                                         // mode counters
                        // Each displacement value is followed by one further line that is skipped.
                        for (int dof = 0; dof < 6; dof++) { d.Shape[j, mo, dof] = D(); jn = p++; }
                    }
                }
                return d;
            }
            catch (Exception) { return null; }                         // corrupt/partial -> null
        }

        /// <summary>
        /// A null case name selects the first modal case; otherwise the trimmed name is matched
        /// case-insensitively, and no match returns null.
        /// </summary>
        private static ModalCaseData FindCase(ModalFileData d, string caseName)
        {
            if (d == null || d.Cases.Count == 0) return null;
            if (caseName == null) return d.Cases[0];
            foreach (ModalCaseData c in d.Cases)
                if (string.Equals(c.Name, caseName.Trim(), StringComparison.OrdinalIgnoreCase)) return c;
            return null;
        }

        /// <summary>
        /// Eigenvalue is the square of the circular frequency, e.g. W = 10 rad/s gives 100.
        /// </summary>
        private static List<ModalPeriodInfo> Periods(ModalCaseData c)
        {
            List<ModalPeriodInfo> r = new List<ModalPeriodInfo>();
            for (int i = 0; i < c.Modes; i++)
                r.Add(new ModalPeriodInfo { Mode = i + 1, PeriodSec = c.T[i], FrequencyHz = c.F[i], CircularFrequency = c.W[i], Eigenvalue = c.W[i] * c.W[i] });
            return r;
        }

        /// <summary>
        /// Columns 0 to 5 of the ratio and sum arrays map to UX, UY, UZ, RX, RY and RZ.
        /// </summary>
        private static List<ModalParticipationInfo> Participation(ModalCaseData c)
        {
            List<ModalParticipationInfo> r = new List<ModalParticipationInfo>();
            for (int i = 0; i < c.Modes; i++)
                r.Add(new ModalParticipationInfo
                {
                    Mode = i + 1, PeriodSec = c.T[i], UX = c.RM[i, 0], UY = c.RM[i, 1], UZ = c.RM[i, 2], RX = c.RM[i, 3], RY = c.RM[i, 4], RZ = c.RM[i, 5],
                    SumUX = c.Sum[i, 0], SumUY = c.Sum[i, 1], SumUZ = c.Sum[i, 2], SumRX = c.Sum[i, 3], SumRY = c.Sum[i, 4], SumRZ = c.Sum[i, 5]
                });
            return r;
        }

        /// <summary>
        /// The 1-based mode within the case is turned into a column of the combined shape array;
        /// with Offset 5, mode 3 reads column 7.
        /// </summary>
        private static List<ModeShapeJoint> Shape(ModalFileData d, ModalCaseData c, int mode)
        {
            List<ModeShapeJoint> r = new List<ModeShapeJoint>();
            int m = c.Offset + mode - 1;
            for (int j = 0; j < d.Joints; j++)
                r.Add(new ModeShapeJoint { JointIndex = j + 1, U1 = d.Shape[j, m, 0], U2 = d.Shape[j, m, 1], U3 = d.Shape[j, m, 2], R1 = d.Shape[j, m, 3], R2 = d.Shape[j, m, 4], R3 = d.Shape[j, m, 5] });
            return r;
        }

        public bool IsModalCurrent(string caseName)
        {
            // Results count as current only when no temporary mass source was used for them and
            // the case can be found in fresh data.
            return Invoke(() => !modalMassDiffers && FindCase(LoadModalData(), caseName) != null);
        }

        public IReadOnlyList<string> GetModalCaseNames()
        {
            return Invoke<IReadOnlyList<string>>(() => ModalCaseNamesCore());
        }

        /// <summary>
        /// Returns 0 both for an unknown case and when no results are available.
        /// </summary>
        public int GetModeCount(string caseName)
        {
            return Invoke(() => { ModalCaseData c = FindCase(LoadModalData(), caseName); return c == null ? 0 : c.Modes; });
        }

        public bool TryGetModalPeriods(string caseName, out IReadOnlyList<ModalPeriodInfo> periods)
        {
            List<ModalPeriodInfo> r = Invoke(() => { ModalCaseData c = FindCase(LoadModalData(), caseName); return c == null ? null : Periods(c); });
            periods = r;
            return r != null;
        }

        public bool TryGetModalFrequencies(string caseName, out double[] frequenciesHz)
        {
            // Returns a clone, so the caller cannot change the cached frequency array.
            double[] r = Invoke(() => { ModalCaseData c = FindCase(LoadModalData(), caseName); return c == null ? null : (double[])c.F.Clone(); });
            frequenciesHz = r;
            return r != null;
        }

        public bool TryGetModeShape(string caseName, int mode, out IReadOnlyList<ModeShapeJoint> shape)
        {
            List<ModeShapeJoint> r = Invoke(() =>
            {
                ModalFileData d = LoadModalData();
                ModalCaseData c = FindCase(d, caseName);
                // The mode number is checked against this case's own mode count, not against the
                // total across all cases.
                if (c == null || mode < 1 || mode > c.Modes) return null;
                return Shape(d, c, mode);
            });
            shape = r;
            return r != null;
        }

        /// <summary>
        /// Builds the whole shape list for the mode and picks one entry, so the joint index is
        /// 1-based and limited by the number of joints found when the file was parsed.
        /// </summary>
        public bool TryGetModeShapeAtJoint(string caseName, int mode, int jointIndex, out ModeShapeJoint shape)
        {
            shape = null;
            IReadOnlyList<ModeShapeJoint> all;
            if (!TryGetModeShape(caseName, mode, out all)) return false;
            if (jointIndex < 1 || jointIndex > all.Count) return false;
            shape = all[jointIndex - 1];
            return true;
        }

        public bool TryGetMassParticipation(string caseName, out IReadOnlyList<ModalParticipationInfo> participation)
        {
            List<ModalParticipationInfo> r = Invoke(() => { ModalCaseData c = FindCase(LoadModalData(), caseName); return c == null ? null : Participation(c); });
            participation = r;
            return r != null;
        }

        /// <summary>
        /// Short form that discards the dynamic values.
        /// </summary>
        public bool TryGetStaticDynamicRatios(string caseName, out double x, out double y, out double z)
        {
            double a, b, c;
            return TryGetStaticDynamicRatios(caseName, out x, out y, out z, out a, out b, out c);
        }

        public bool TryGetStaticDynamicRatios(string caseName, out double staticX, out double staticY, out double staticZ,
                                              out double dynamicX, out double dynamicY, out double dynamicZ)
        {
            double[] r = Invoke(() =>
            {
                ModalCaseData c = FindCase(LoadModalData(), caseName);
                return c == null ? null : new double[] { c.Stat[0], c.Stat[1], c.Stat[2], c.Dyn[0], c.Dyn[1], c.Dyn[2] };
            });
            // On failure all six outputs are set to zero along with the false return.
            if (r == null) { staticX = staticY = staticZ = dynamicX = dynamicY = dynamicZ = 0; return false; }
            staticX = r[0]; staticY = r[1]; staticZ = r[2];
            dynamicX = r[3]; dynamicY = r[4]; dynamicZ = r[5];
            return true;
        }

        /// <summary>
        /// Reports the model's current mass source settings both as raw integer flags and as a
        /// typed ModalMassSource.
        /// </summary>
        public MassSourceInfo GetMassSource()
        {
            return Invoke(() =>
            {
                StructuralMassSourceSettings s = AnalysisSettingsStoreAccess.MassSourceSettings;
                List<KeyValuePair<string, double>> rows = new List<KeyValuePair<string, double>>();
                // Pattern rows are read from 1-based arrays up to PatternsNumber.
                for (int i = 1; i <= s.PatternsNumber; i++) rows.Add(new KeyValuePair<string, double>(s.LoadName[i], s.ScaleFactor[i]));
                bool self = s.ElementSelfMass == 1;
                bool pat = s.SpecifiedLoadPatterns == 1;
                // Self mass with patterns gives SelfMassAndPatterns, patterns alone give Patterns,
                // and every other flag combination maps to SelfMassOnly.
                ModalMassSource typed = new ModalMassSource
                {
                    Kind = (self && pat) ? ModalMassSourceKind.SelfMassAndPatterns : (pat ? ModalMassSourceKind.Patterns : ModalMassSourceKind.SelfMassOnly),
                    IncludeAdditionalMass = s.AdditionalMass == 1,
                    IncludeLateral = s.IncludeLateral == 1,
                    IncludeVertical = s.IncludeVertical == 1,
                    Patterns = rows
                };
                // IsAdditionalMassOnly is true when neither self mass nor load patterns are
                // switched on, even though Kind then reads SelfMassOnly.
                return new MassSourceInfo
                {
                    Name = s.Name ?? "", ElementSelfMass = s.ElementSelfMass, AdditionalMass = s.AdditionalMass,
                    SpecifiedLoadPatterns = s.SpecifiedLoadPatterns, IncludeLateral = s.IncludeLateral, IncludeVertical = s.IncludeVertical,
                    LumpLateral = s.LumpLateral, PatternsNumber = s.PatternsNumber, Patterns = rows, AsModalMassSource = typed,
                    IsAdditionalMassOnly = !self && !pat
                };
            });
        }

        /// <summary>Copy mass-source fields in place — identical instance, so every external holder sees the values.</summary>
        private static void CopyMassSourceInto(StructuralMassSourceSettings from, StructuralMassSourceSettings to)
        {
            // The target keeps its identity and only its fields are overwritten.
            to.Name = from.Name;
            to.Number = from.Number;
            to.Default = from.Default;
            to.ElementSelfMass = from.ElementSelfMass;
            to.AdditionalMass = from.AdditionalMass;
            to.SpecifiedLoadPatterns = from.SpecifiedLoadPatterns;
            to.IncludeLateral = from.IncludeLateral;
            to.IncludeVertical = from.IncludeVertical;
            to.LumpLateral = from.LumpLateral;
            to.PatternsNumber = from.PatternsNumber;
            to.PatternRows.Clear();
            // Pattern rows are rebuilt as new objects, so later edits to the source rows do not
            // reach the target.
            foreach (StructuralLoadFactorRow r in from.PatternRows) to.PatternRows.Add(r == null ? null : new StructuralLoadFactorRow { Name = r.Name, Scale = r.Scale });
        }

        /// <summary>
        /// Runs with default options, no progress reporting and no cancellation.
        /// </summary>
        public ModalRunResult RunModal(int nModes, ModalMassSource massSource)
        {
            return RunModal(nModes, massSource, null, null, CancellationToken.None);
        }

        private static bool ModelUsesRigidLinksCore()
        {
            if (!AnalysisModel.RigidLinkRequested) return false;
            int frames = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= frames; i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameRigidzonefactor(i) > 0
                    && (StructuralModelAnalysisBridge.GetFrameEndOffsetI(i) > 0 || StructuralModelAnalysisBridge.GetFrameEndOffsetJ(i) > 0))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a status result for refusal, missing project file, a busy solver, cancellation
        /// and already-current results, but throws for invalid arguments and for the rigid-link
        /// refusal.
        /// </summary>
        public ModalRunResult RunModal(int nModes, ModalMassSource massSource, ModalRunOptions options, IProgress<AnalysisProgressInfo> progress, CancellationToken cancellationToken)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // MaxModalModes is the upper bound; 0 or a negative count throws.
            if (nModes < 1 || nModes > MaxModalModes)
                throw new ArgumentOutOfRangeException("nModes", "nModes must be 1.." + MaxModalModes + ".");
            if (massSource == null) massSource = new ModalMassSource();
            if (options == null) options = new ModalRunOptions();
            string caseName = (options.CaseName ?? "").Trim();
            if (caseName.Length == 0) throw new ArgumentException("A modal case name is required.", "options");
            // The comparison "!(Tolerance > 0)" also rejects NaN; zero shift and zero cutoff are
            // accepted.
            if (!IsFinite(options.ShiftHz) || options.ShiftHz < 0 || !IsFinite(options.CutoffHz) || options.CutoffHz < 0
                || !IsFinite(options.Tolerance) || !(options.Tolerance > 0))
                throw new ArgumentException("ShiftHz and CutoffHz must be finite and >= 0; Tolerance finite and > 0.", "options");
            if (!Enum.IsDefined(typeof(ModalMassSourceKind), massSource.Kind))
                throw new ArgumentException("Unknown mass source kind.", "massSource");

            bool usePatterns = massSource.Kind == ModalMassSourceKind.Patterns || massSource.Kind == ModalMassSourceKind.SelfMassAndPatterns;
            // Any kind other than the enum's default value means the model's mass source is
            // replaced for this run and restored afterwards.
            bool temp = massSource.Kind != default(ModalMassSourceKind);
            List<KeyValuePair<string, double>> resolved = new List<KeyValuePair<string, double>>();

            // Validation and gate checks run in one Invoke; a thrown exception passes straight to
            // the caller before any transaction exists.
            string gate = Invoke<string>(() =>
            {
                if (usePatterns)
                {
                    if (massSource.Patterns == null || massSource.Patterns.Count == 0)
                        throw new ArgumentException("Patterns mass source needs at least one load pattern.", "massSource");
                    foreach (KeyValuePair<string, double> row in massSource.Patterns)
                    {
                        if (!IsFinite(row.Value))
                            throw new ArgumentException("Non-finite scale for pattern '" + row.Key + "'.", "massSource");
                        string found = null;
                        // Each requested pattern resolves to the stored name, so the stored
                        // spelling replaces the caller's casing.
                        for (int i = 1; i <= Loads.Number; i++)
                        {
                            StructuralLoadPattern p;
                            if (!LoadsStoreAccess.TryGetLoadPattern(i, out p) || p == null) continue;
                            if (string.Equals(p.Name, (row.Key ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                            {
                                found = p.Name;
                                break;
                            }
                        }
                        if (found == null)
                            throw new ArgumentException("Unknown load pattern '" + row.Key + "'.", "massSource");
                        resolved.Add(new KeyValuePair<string, double>(found, row.Value));
                    }
                }

                bool hasModalCase = false;
                for (int i = 1; i <= LoadsCase.Number; i++)
                {
                    StructuralLoadCase lc;
                    if (!LoadsStoreAccess.TryGetLoadCase(i, out lc) || lc == null) continue;
                    if (lc.Type == 1) hasModalCase = true;
                    // Reusing the name of an existing case that is not modal is an error, while a
                    // modal case of that name will be reused.
                    if (string.Equals(lc.Name, caseName, StringComparison.OrdinalIgnoreCase) && lc.Type != 1)
                        throw new ArgumentException("Case '" + caseName + "' exists and is not a modal case.", "options");
                }
                // The rigid-link refusal applies only when the model has no modal case yet.
                if (!hasModalCase && ModelUsesRigidLinksCore())
                    throw new InvalidOperationException(RigidLinkModalRefusal);

                if (Program.HeadlessAnalyze) return "refused";
                if (string.IsNullOrWhiteSpace(Myglobals.TheFileName)) return "nofile";
                return null;
            });

            if (gate == "refused")
                return MR(ModalRunStatus.Refused, "Headless command-line analysis mode: RunModal is not available.", caseName, watch);
            if (gate == "nofile")
                return MR(ModalRunStatus.NoProjectFile, "The model has no project file. Save it first.", caseName, watch);
            // analysisRunning is read with Volatile.Read so that a flag set by another thread is
            // seen here.
            if (Volatile.Read(ref analysisRunning) != 0)
                return MR(ModalRunStatus.Busy, "An analysis run is already in progress.", caseName, watch);
            if (cancellationToken.IsCancellationRequested)
                return MR(ModalRunStatus.Cancelled, "Cancelled before start.", caseName, watch);

            bool needsEdit = Invoke(() => CaseNeedsEdit(caseName, nModes, options));
            // A run is skipped only when the case needs no change, no temporary mass source is
            // asked for, current results did not come from one, and the analysis is current.
            if (!needsEdit && !temp && !modalMassDiffers && Invoke(() => IsAnalysisCurrentCore()))
            {
                ModalRunResult cur = MR(ModalRunStatus.AlreadyCurrent, "Results are already current.", caseName, watch);
                Invoke(() => FillRun(cur, caseName));
                return cur;
            }

            // From here every path leaves through the finally block, which disposes of the
            // transaction.
            IAMSTransaction2 tx = (IAMSTransaction2)BeginTransaction("RunModal");
            StructuralMassSourceSettings saved = null;
            ModalRunResult result = null;
            // finished becomes true only after an explicit commit or rollback, so the finally
            // block rolls back on any other exit, including exceptions.
            bool finished = false;
            try
            {
                // Invalidation comes before ApplyModalCase, so any existing results are treated as
                // stale from this point.
                InvalidateAnalysisForEdit();
                Invoke(() =>
                {
                    ApplyModalCase(caseName, nModes, options);
                    if (temp)
                    {
                        StructuralMassSourceSettings ms = AnalysisSettingsStoreAccess.MassSourceSettings;
                        // A clone of the current settings is kept, so the live object can be
                        // edited in place and copied back later.
                        saved = AnalysisSettingsStoreAccess.CloneMassSourceSettings(ms);
                        bool selfMass = massSource.Kind == ModalMassSourceKind.SelfMassOnly || massSource.Kind == ModalMassSourceKind.SelfMassAndPatterns;
                        ms.ElementSelfMass = selfMass ? 1 : 0;
                        ms.SpecifiedLoadPatterns = usePatterns ? 1 : 0;
                        ms.AdditionalMass = massSource.IncludeAdditionalMass ? 1 : 0;
                        ms.IncludeLateral = massSource.IncludeLateral ? 1 : 0;
                        ms.IncludeVertical = massSource.IncludeVertical ? 1 : 0;
                        ms.PatternRows.Clear();
                        if (usePatterns)
                        {
                            foreach (KeyValuePair<string, double> row in resolved)
                                ms.PatternRows.Add(new StructuralLoadFactorRow { Name = row.Key, Scale = row.Value });
                        }
                        // PatternsNumber is 0 unless patterns are used, matching the cleared row
                        // list.
                        ms.PatternsNumber = usePatterns ? resolved.Count : 0;
                        AnalysisSettingsStoreAccess.MarkDirty();
                    }
                    LoadsStoreAccess.MarkDirty();
                });

                // The caller's token is checked only here; RunAnalysis below is given
                // CancellationToken.None, so the solver itself runs to completion.
                if (cancellationToken.IsCancellationRequested)
                {
                    if (saved != null)
                    {
                        // The mass source is copied back before the rollback, and saved is cleared
                        // so the finally block does not restore it again.
                        Invoke(() =>
                        {
                            CopyMassSourceInto(saved, AnalysisSettingsStoreAccess.MassSourceSettings);
                            AnalysisSettingsStoreAccess.MarkDirty();
                        });
                        saved = null;
                    }
                    tx.Rollback();
                    finished = true;
                    return MR(ModalRunStatus.Cancelled, "Cancelled before the solver started; model unchanged.", caseName, watch);
                }

                AnalysisRunResult run = RunAnalysis(progress, CancellationToken.None);
                result = MR(MapStatus(run.Status), run.Message, caseName, watch);
                // Case data is filled in only for the default analysis status and for
                // AlreadyCurrent.
                if (run.Status == default(AnalysisRunStatus) || run.Status == AnalysisRunStatus.AlreadyCurrent)
                    Invoke(() => FillRun(result, caseName));

                if (saved != null)
                {
                    // saved is cleared before the restore, so the finally block does not repeat it
                    // even if this restore throws.
                    StructuralMassSourceSettings keep = saved;
                    saved = null;
                    Invoke(() =>
                    {
                        CopyMassSourceInto(keep, AnalysisSettingsStoreAccess.MassSourceSettings);
                        AnalysisSettingsStoreAccess.MarkDirty();
                    });
                    result.MassSourceRestored = true;
                    // Results produced with the temporary mass source are flagged, which makes
                    // IsModalCurrent report false afterwards.
                    if (result.Status == default(ModalRunStatus) || result.Status == ModalRunStatus.AlreadyCurrent)
                    {
                        modalMassDiffers = true;
                        result.MassSourceDiffers = true;
                        result.Message = result.Message + " Note: mass source differs (results are from the temporary mass source; the model mass source was restored without re-analysis).";
                    }
                }

                tx.Commit();
                finished = true;
                result.ElapsedSeconds = watch.Elapsed.TotalSeconds;
                return result;
            }
            finally
            {
                // saved is still set only when an exception occurred between the settings change
                // and the regular restore, so this is the fallback restore.
                if (saved != null)
                {
                    StructuralMassSourceSettings keep = saved;
                    try
                    {
                        Invoke(() =>
                        {
                            CopyMassSourceInto(keep, AnalysisSettingsStoreAccess.MassSourceSettings);
                            AnalysisSettingsStoreAccess.MarkDirty();
                        });
                    }
                    catch { }
                }
                // Any exit that reached neither Commit nor the cancel rollback undoes the
                // transaction here.
                if (!finished)
                {
                    try { tx.Rollback(); } catch { }
                }
                try { tx.Dispose(); } catch { }
            }
        }
    }
}
