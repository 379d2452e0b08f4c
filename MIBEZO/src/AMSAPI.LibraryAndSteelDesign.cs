/*
 * Provides the API's modal-case, reaction, display-unit, section-library and steel-design calls,
 * with most public calls running their work through Invoke. The modal helpers find or create a
 * load case by name, rewrite its modal settings and fill a run result from the loaded modal data.
 * The steel-design path runs from PrepareAll (one entry per frame) to FillDemands (station demands
 * per design output) to DesignMember (code evaluation). RunCore then stores the rows and a
 * currency stamp in SteelDesignStore. CurrentCore recomputes that stamp to decide whether stored
 * results still hold, and OptimizeCore refuses to run unless it does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using ST = ShadowEngine.Structure;

namespace MIBEZO
{
    public partial class AMSAPI : IAMSApi, IAMSModelingApi, IAMSSectionApi, IAMSSectionEditApi, IAMSFrameReleaseApi, IAMSShellQueryApi, IAMSGraphicsApi, IAMSResultsApi, IAMSAnalysisApi, IAMSResultsApi2, IAMSTagsApi, IAMSModelEditApi2, IAMSLoadsApi2, IAMSSectionApi2, IAMSLoadsApi3, IAMSModalApi, IAMSReportDataApi, IAMSSectionLibraryApi, IAMSSectionLibraryApi2241, IAMSSteelDesignApi, IAMSSteelDesignApi2, IAMSSteelDesignApi3, IAMSFrameNonlinearApi, IAMSCableApi, IAMSCableBatchApi, IAMSCableCheckApi, IAMSCableDefinitionApi, IAMSShellResultsApi, IAMSPointPickApi, IAMSSurveyPointApi, IAMSAddInDataApi, IAMSFoundationQueryApi, IAMSModelClearApi, IAMSLoadsApi, IAMSLoadQueryApi, IAMSFrameEditApi, IAMSReinforcementApi, IAMSArchitectureApi
    {
        /// <summary>
        /// Covers six named statuses one to one; any other AnalysisRunStatus value falls through to
        /// Refused, so a caller never gets an unmapped value.
        /// </summary>
        private static ModalRunStatus MapStatus(AnalysisRunStatus s)
        {
            switch (s)
            {
                case AnalysisRunStatus.Completed: return ModalRunStatus.Completed;
                case AnalysisRunStatus.Failed: return ModalRunStatus.Failed;
                case AnalysisRunStatus.AlreadyCurrent: return ModalRunStatus.AlreadyCurrent;
                case AnalysisRunStatus.NoProjectFile: return ModalRunStatus.NoProjectFile;
                case AnalysisRunStatus.Busy: return ModalRunStatus.Busy;
                case AnalysisRunStatus.Cancelled: return ModalRunStatus.Cancelled;
                default: return ModalRunStatus.Refused;
            }
        }

        /// <summary>
        /// ElapsedSeconds is read from the stopwatch when this is called, so it has to be called
        /// after the timed work ends to report the full time.
        /// </summary>
        private static ModalRunResult MR(ModalRunStatus st, string msg, string caseName, Stopwatch sw)
        {
            return new ModalRunResult { Status = st, Message = msg, CaseName = caseName, ElapsedSeconds = sw.Elapsed.TotalSeconds };
        }

        /// <summary>
        /// Leaves r as it is when the case is not in the loaded data, so callers must set any
        /// defaults first. Shapes are added for modes 1..Modes in order, so ModeShapes[0] is mode
        /// 1. Array.Clone gives r its own ratio arrays, so writes through r do not change mc.
        /// </summary>
        private static void FillRun(ModalRunResult r, string caseName)
        {
            ModalFileData data = LoadModalData();
            ModalCaseData mc = FindCase(data, caseName);
            if (mc == null) return;
            r.CaseName = mc.Name;
            r.ModesFound = mc.Modes;
            r.Periods = Periods(mc);
            r.Participation = Participation(mc);
            List<IReadOnlyList<ModeShapeJoint>> shapes = new List<IReadOnlyList<ModeShapeJoint>>();
            for (int mode = 1; mode <= mc.Modes; mode++) shapes.Add(Shape(data, mc, mode));
            r.ModeShapes = shapes;
            r.StaticRatios = (double[])mc.Stat.Clone();
            r.DynamicRatios = (double[])mc.Dyn.Clone();
        }

        /// <summary>
        /// Scans the 1-based slots 1..LoadsCase.Number and skips empty ones; the first
        /// case-insensitive name match wins. When nothing matches, index is 0 and null is returned,
        /// and 0 is never a slot this loop visits.
        /// </summary>
        private static StructuralLoadCase FindLoadCase(string name, out int index)
        {
            index = 0;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                StructuralLoadCase lc;
                if (!MIBEZO.Core.Model.LoadsStoreAccess.TryGetLoadCase(i, out lc) || lc == null) continue;
                if (string.Equals(lc.Name, name, StringComparison.OrdinalIgnoreCase)) { index = i; return lc; }
            }
            return null;
        }

        /// <summary>
        /// True when the case is missing or is not Type 1 (the type ApplyModalCase gives new modal
        /// cases). Otherwise true when any of the five settings differs. The doubles are compared
        /// exactly, so 0.1 and 0.1000001 count as a change.
        /// </summary>
        private static bool CaseNeedsEdit(string name, int nModes, ModalRunOptions o)
        {
            int index;
            StructuralLoadCase lc = FindLoadCase(name, out index);
            if (lc == null || lc.Type != 1) return true;
            return lc.ModMax != nModes || lc.ModMethod != (o.Ritz ? 1 : 0) || lc.FrequencyShiftHz != o.ShiftHz
                || lc.CutoffFrequencyHz != o.CutoffHz || lc.ModalConvergenceTol != o.Tolerance;
        }

        /// <summary>
        /// A missing case is appended at slot Number+1. Number is raised before EnsureLoadCase so
        /// the new slot is inside the range that FindLoadCase and the renumbering loop below scan.
        /// </summary>
        private static void ApplyModalCase(string name, int nModes, ModalRunOptions o)
        {
            int index;
            StructuralLoadCase lc = FindLoadCase(name, out index);
            if (lc == null)
            {
                int newIndex = LoadsCase.Number + 1;
                LoadsCase.Number = newIndex;
                lc = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(newIndex);
                lc.Index = newIndex;
                lc.Name = name;
                lc.Type = 1;
                lc.Exists = 1;
                lc.CaseAType = "Linear";
                lc.ModMin = 1;
                lc.AllowAutoFrequencyShift = 1;
            }
            // Method 1 means Ritz. Loads are reset when the method changes, when the count is
            // negative, or when the case is Ritz with no loads; with method 0 unchanged they are
            // cleared only if any exist. Example: a Ritz case with 3 loads kept as Ritz is left
            // alone, so edited load rows survive. The same case switched to method 0 is cleared to
            // 0 loads.
            int method = o.Ritz ? 1 : 0;
            bool resetLoads;
            if (lc.ModMethod != method || lc.LoadsAppliedN < 0 || (method == 1 && lc.LoadsAppliedN == 0))
                resetLoads = true;
            else
                resetLoads = method == 0 && lc.LoadsAppliedN != 0;
            if (resetLoads)
            {
                lc.AppliedLoads.Clear();
                lc.LoadsAppliedN = 0;
                if (method == 1)
                {
                    // Seeds exactly three rows with LoadName 1, 2 and 3, and sets LoadsAppliedN to
                    // match so the count and the list agree.
                    for (int j = 1; j <= 3; j++)
                        lc.AppliedLoads.Add(new StructuralLoadCaseAppliedLoadRow { LoadType = 1, LoadName = j, StaticCorrection = 0, TargetMassParRatio = 0.0, MaximumCycles = 0 });
                    lc.LoadsAppliedN = 3;
                }
            }
            lc.ModMax = nModes;
            // Keeps ModMin within 1..nModes. Example: ModMin 12 with nModes 10 becomes 1.
            if (lc.ModMin < 1 || lc.ModMin > nModes) lc.ModMin = 1;
            lc.ModMethod = method;
            lc.FrequencyShiftHz = o.ShiftHz;
            lc.CutoffFrequencyHz = o.CutoffHz;
            lc.ModalConvergenceTol = o.Tolerance;
            // Renumbers IsAnyModal and IsAnyResponse as 0-based ordinals in slot order across all
            // Type 1 and Type 2 cases. Example: modal cases in slots 2 and 5 get 0 and 1. This
            // runs last so that a case created above also gets its ordinal.
            int modalCount = 0;
            int responseCount = 0;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                StructuralLoadCase other;
                if (!MIBEZO.Core.Model.LoadsStoreAccess.TryGetLoadCase(i, out other) || other == null) continue;
                if (other.Type == 1) other.IsAnyModal = modalCount++;
                if (other.Type == 2) other.IsAnyResponse = responseCount++;
            }
        }

        /// <summary>
        /// The joint count is read through Invoke, and -1 stands for results that are not current.
        /// Max and Min are summed separately for each of the six components over every joint that
        /// has a reaction for this output. IsExact turns false as soon as any joint's Max and Min
        /// differ in any component. When no joint reports a reaction, the call returns false and
        /// totals stays null.
        /// </summary>
        public bool TryGetReactionTotals(string outputName, out ReactionTotals totals)
        {
            totals = null;
            if (string.IsNullOrWhiteSpace(outputName)) return false;
            int joints = Invoke<int>(delegate
            {
                return IsAnalysisCurrentCore() ? MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount() : -1;
            });
            if (joints < 0) return false;
            ReactionTotals t = new ReactionTotals { OutputName = outputName, Max = new double[6], Min = new double[6], IsExact = true };
            for (int j = 1; j <= joints; j++)
            {
                JointResultRange jr;
                if (!TryGetJointReaction(j, outputName, out jr) || jr == null) continue;
                t.RestrainedJoints++;
                for (int i = 0; i < 6; i++) { t.Max[i] += jr.Max[i]; t.Min[i] += jr.Min[i]; if (jr.Max[i] != jr.Min[i]) t.IsExact = false; }
            }
            if (t.RestrainedJoints == 0) return false;
            totals = t;
            return true;
        }

        /// <summary>
        /// Accepts only exact totals, so one value per component describes the result, and takes
        /// components 0 and 1 of the summed Max. A range output, where Max and Min differ, returns
        /// false with both shears 0.
        /// </summary>
        public bool TryGetBaseShear(string outputName, out double vx, out double vy)
        {
            vx = vy = 0.0;
            ReactionTotals t;
            if (!TryGetReactionTotals(outputName, out t) || !t.IsExact) return false;
            vx = t.Max[0]; vy = t.Max[1];
            return true;
        }

        /// <summary>
        /// A fixed string naming the unit system the API values use; nothing here converts
        /// anything.
        /// </summary>
        public string ApiUnitSystem { get { return "SI: N, m, kg, s, rad"; } }

        /// <summary>
        /// Walks quantities 0..17 by casting each int to DisplayQty. ApiUnit is empty when ApiUnits
        /// has fewer entries than the index. DisplayPerFactory is FromBaseline applied to 1.0, so
        /// it is the display value of one baseline unit.
        /// </summary>
        public IReadOnlyList<DisplayUnitInfo> GetDisplayUnits()
        {
            return Invoke<IReadOnlyList<DisplayUnitInfo>>(delegate
            {
                DisplayUnits.EnsureLoaded(); var list = new List<DisplayUnitInfo>();
                for (int i = 0; i < 18; i++) { DisplayQty q = (DisplayQty)i; list.Add(new DisplayUnitInfo { Quantity = i, Name = DisplayUnits.Name(q), Group = DisplayUnits.Group(q), DisplayLabel = DisplayUnits.Label(q), IsFactory = DisplayUnits.IsFactory(q), Decimals = DisplayUnits.Decimals(q), ApiUnit = i < ApiUnits.Length ? ApiUnits[i] : "", DisplayPerFactory = DisplayUnits.FromBaseline(q, 1.0) }); }
                return list;
            });
        }


        public IReadOnlyList<string> GetLibraryNames()
        {
            return GetSectionLibraries();
        }

        /// <summary>
        /// Lists each distinct TypeName once, in the order first met in the file. Contains compares
        /// with the list's default equality, so names that differ only in case both appear.
        /// </summary>
        public IReadOnlyList<string> GetLibrarySectionTypes(string libraryName)
        {
            string lib = RequireName(libraryName, "libraryName");
            return Invoke<IReadOnlyList<string>>(delegate
            {
                List<string> s = new List<string>();
                foreach (LibrarySectionInfo r in LoadLibraryRows(lib)) if (!s.Contains(r.TypeName)) s.Add(r.TypeName);
                return s;
            });
        }

        /// <summary>
        /// The filter is trimmed before the Invoke. Null, empty, whitespace-only or "ALL" in any
        /// case means no filter; any other filter is matched case-insensitively against TypeName.
        /// </summary>
        public IReadOnlyList<LibrarySectionInfo> GetLibrarySections(string libraryName, string typeFilter = null)
        {
            string lib = RequireName(libraryName, "libraryName");
            string type = typeFilter == null ? null : typeFilter.Trim();
            bool all = string.IsNullOrEmpty(type) || string.Equals(type, "ALL", StringComparison.OrdinalIgnoreCase);
            return Invoke<IReadOnlyList<LibrarySectionInfo>>(delegate
            {
                List<LibrarySectionInfo> o = new List<LibrarySectionInfo>();
                foreach (LibrarySectionInfo r in LoadLibraryRows(lib)) if (all || string.Equals(r.TypeName, type, StringComparison.OrdinalIgnoreCase)) o.Add(r);
                return o;
            });
        }

        // Imports a library section and assigns it to a material in one call
        // (materialIndex is 1-based).
        public int ImportLibrarySection(string libraryName, string sectionName, int materialIndex)
        {
            // Both material checks run before InvalidateAnalysisForEdit, so a bad index throws
            // while the analysis results are still current.
            if (materialIndex < 1) throw MaterialNotFound(materialIndex);
            // Material-store access marshalled to the AMS main thread.
            Invoke<int>(delegate { RequireMaterial(materialIndex); return 0; });
            InvalidateAnalysisForEdit();
            return ImportSectionCore(libraryName, sectionName, materialIndex);
        }

        /// <summary>
        /// A library name that ResolveLibraryFile cannot map throws LibraryNotFound, with messages
        /// in three languages. Rows are read inside InvariantScope, which is disposed whether the
        /// read returns or throws, and they are tagged with the file name minus its extension.
        /// </summary>
        private List<LibrarySectionInfo> LoadLibraryRows(string lib)
        {
            string file = ResolveLibraryFile(lib);
            if (file == null) throw SecErr(SectionEditErrorCode.LibraryNotFound, "libraryName", "Section library '" + lib + "' was not found in " + SectionsFrm.LibraryFolderForApi + ".", "لم يتم العثور على مكتبة المقاطع '" + lib + "'.", "Библиотека сечений '" + lib + "' не найдена.");
            using (InvariantScope())
                return SectionsFrm.ReadAllLibraryRowsForApi(file, Path.GetFileNameWithoutExtension(file));
        }

        // MaterialIndex-aware overload (1-based): adds each section's unit mass for the
        // given material (area × the material's mass density).
        public IReadOnlyList<LibrarySectionInfo> GetLibrarySections(string libraryName, string typeFilter, int materialIndex)
        {
            // The density is resolved first, so a bad material throws before any library file is
            // read. Each row is copied with MaterialUnitMass = Area × rho. Example: Area 0.01 with
            // rho 7850 gives 78.5.
            double rho = MaterialMassDensity(materialIndex);
            IReadOnlyList<LibrarySectionInfo> rows = GetLibrarySections(libraryName, typeFilter);
            List<LibrarySectionInfo> outRows = new List<LibrarySectionInfo>(rows.Count);
            foreach (LibrarySectionInfo r in rows)
                outRows.Add(new LibrarySectionInfo { Library = r.Library, Name = r.Name, TypeName = r.TypeName, Area = r.Area, Depth = r.Depth, Width = r.Width, Thickness = r.Thickness, R22 = r.R22, R33 = r.R33, UnitMass = r.UnitMass, MaterialIndex = materialIndex, MaterialUnitMass = r.Area * rho });
            return outRows;
        }

        // Single-section lookup in a library (case-insensitive); unit mass for the
        // given material (materialIndex 1-based).
        public double GetLibraryUnitMass(string libraryName, string sectionName, int materialIndex)
        {
            // Returns Area × rho for the first case-insensitive name match, not the row's stored
            // UnitMass. When no row matches, it throws SectionNotInLibrary.
            string lib = RequireName(libraryName, "libraryName");
            string name = RequireName(sectionName, "sectionName");
            double rho = MaterialMassDensity(materialIndex);
            return Invoke<double>(delegate
            {
                foreach (LibrarySectionInfo r in LoadLibraryRows(lib))
                    if (string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)) return r.Area * rho;
                throw SecErr(SectionEditErrorCode.SectionNotInLibrary, "sectionName", "Section '" + name + "' does not exist in library '" + lib + "'.", "المقطع '" + name + "' غير موجود في المكتبة '" + lib + "'.", "Сечение '" + name + "' отсутствует в библиотеке '" + lib + "'.");
            });
        }

        // Material k's mass density (kg/m³): the store's mass density when set,
        // else weight-derived.
        private double MaterialMassDensity(int materialIndex)
        {
            // An index below 1 throws before the Invoke. When the store has no positive mass
            // density, the value comes from WeightPerVolume × 1000 / StandardGravity. When neither
            // value is positive the result is 0, so unit masses come out 0 and nothing throws.
            if (materialIndex < 1) throw MaterialNotFound(materialIndex);
            // Material store access runs on the AMS main thread (Invoke) like every
            // other material call.
            return Invoke<double>(delegate
            {
                RequireMaterial(materialIndex);
                StructuralMaterial m;
                if (!MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(materialIndex, out m) || m == null) throw MaterialNotFound(materialIndex);
                if (m.MassPerVolume > 0.0) return m.MassPerVolume;
                return m.WeightPerVolume > 0.0 ? m.WeightPerVolume * 1000.0 / StandardGravity : 0.0;
            });
        }

        /// <summary>
        /// Reads the same currency test that OptimizeCore uses as its gate, run through Invoke.
        /// </summary>
        public bool IsDesignCurrent
        {
            get { return Invoke<bool>(delegate { return CurrentCore(); }); }
        }

        public SteelDesignRunInfo RunSteelDesign()
        {
            return Invoke<SteelDesignRunInfo>(delegate { return RunCore(); });
        }

        /// <summary>
        /// The row is captured in local inside the delegate and copied to result only after Invoke
        /// returns, because an out parameter cannot be assigned inside an anonymous method.
        /// </summary>
        public bool GetMemberDesignResult(int frameIndex, out SteelMemberDesignInfo result)
        {
            SteelMemberDesignInfo local = null;
            bool found = Invoke<bool>(delegate
            {
                MIBEZO.SteelDesign.SteelFrameResult f = FindRow(frameIndex);
                if (f == null) return false;
                local = ToInfo(f);
                return true;
            });
            result = found ? local : null;
            return found;
        }

        /// <summary>
        /// Returns an empty list, not null, when no design has run, and skips null entries of the
        /// stored run.
        /// </summary>
        public IReadOnlyList<SteelMemberDesignInfo> GetAllDesignResults()
        {
            return Invoke<IReadOnlyList<SteelMemberDesignInfo>>(delegate
            {
                List<SteelMemberDesignInfo> list = new List<SteelMemberDesignInfo>();
                if (MIBEZO.SteelDesign.SteelDesignStore.LastRun == null) return list;
                foreach (MIBEZO.SteelDesign.SteelFrameResult f in MIBEZO.SteelDesign.SteelDesignStore.LastRun)
                    if (f != null) list.Add(ToInfo(f));
                return list;
            });
        }

        public SteelOptimizeInfo OptimizeSections(SteelOptimizeOptions options, bool apply)
        {
            return Invoke<SteelOptimizeInfo>(delegate
            {
                return OptimizeCore(options, apply);
            });
        }

        /// <summary>
        /// True only when the analysis is current, a stored run and a non-empty stamp exist, and
        /// the selected code is implemented. The stamp is then rebuilt from freshly prepared
        /// frames, the current output names and the code id, the same inputs RunCore stamps with.
        /// Any difference makes stored results stale.
        /// </summary>
        private bool CurrentCore()
        {
            if (!IsAnalysisCurrentCore()) return false;
            if (MIBEZO.SteelDesign.SteelDesignStore.LastRun == null || string.IsNullOrEmpty(MIBEZO.SteelDesign.SteelDesignStore.CurrencyStamp)) return false;
            MIBEZO.SteelDesign.IDesignCode code = MIBEZO.SteelDesign.DesignCodeCatalog.Get(MIBEZO.SteelDesign.SteelDesignStore.Settings.CodeId);
            if (!code.IsImplemented) return false;
            List<string> names = DesignOutputNames();
            List<MIBEZO.SteelDesign.SteelPrepared> prepared = PrepareAll();
            return Stamp(prepared, names, code.Id) == MIBEZO.SteelDesign.SteelDesignStore.CurrencyStamp;
        }

        /// <summary>
        /// Settings load before ApplyScopedCode and the overrides, and the code is then taken from
        /// those settings. Each early return leaves Ran at its default and sets only Message. Any
        /// exception is turned into a Message with Ran false, so this never throws to the caller.
        /// </summary>
        private SteelDesignRunInfo RunCore()
        {
            SteelDesignRunInfo info = new SteelDesignRunInfo();
            try
            {
                MIBEZO.SteelDesign.SteelDesignStore.LoadSettings();
                ApplyScopedCode();
                MIBEZO.SteelDesign.SteelDesignStore.LoadOverrides();
                MIBEZO.SteelDesign.IDesignCode code = MIBEZO.SteelDesign.DesignCodeCatalog.Get(MIBEZO.SteelDesign.SteelDesignStore.Settings.CodeId);
                info.CodeId = code.Id;
                if (AnalysisModel.TcResultsStale())
                { info.Message = "TC_STALE: this model has tension/compression-only frames. Their nonlinear results are not saved with the model, so the loaded results are stale. Combination display and design are blocked until the analysis is run again."; return info; }
                if (!IsAnalysisCurrentCore()) { info.Message = "Analysis results are not current."; return info; }
                if (!code.IsImplemented) { info.Message = code.Id + " is registered and not implemented. AISC360-16 is the implemented code."; return info; }
                // Demands must be filled before DesignMember reads each member's Input.
                List<string> outputs = DesignOutputNames();
                List<MIBEZO.SteelDesign.SteelPrepared> prepared = PrepareAll();
                FillDemands(prepared, outputs);
                List<MIBEZO.SteelDesign.SteelFrameResult> rows = new List<MIBEZO.SteelDesign.SteelFrameResult>();
                int passed = 0;
                foreach (MIBEZO.SteelDesign.SteelPrepared p in prepared)
                {
                    MIBEZO.SteelDesign.SteelDesignResult r = DesignMember(p, code);
                    // Adds the ENVELOPE note at most once and only when the result has a note
                    // list.
                    if (p.Envelope && r.NoteKeys != null && !r.NoteKeys.Contains("ENVELOPE")) r.NoteKeys.Add("ENVELOPE");
                    // A member passes only with status Ok and no deflection excess. Failed is
                    // Checked minus Passed, so unsupported and insufficient-data rows also count
                    // as failed.
                    bool ok = r.Status == MIBEZO.SteelDesign.SteelCheckStatus.Ok && !r.DeflectionExceeded;
                    if (ok) passed++;
                    rows.Add(new MIBEZO.SteelDesign.SteelFrameResult { FrameIndex = p.FrameIndex, FrameName = p.Name, SectionName = p.SectionName, SectionIndex = p.SectionIndex, Role = p.Role, Group = p.Group, Source = p.Source, InputSummary = p.InputSummary, CodeId = code.Id, Design = r });
                }
                // The rows and the stamp are stored together, so CurrentCore compares against the
                // inputs that produced these rows.
                MIBEZO.SteelDesign.SteelDesignStore.LastRun = rows;
                MIBEZO.SteelDesign.SteelDesignStore.CurrencyStamp = Stamp(prepared, outputs, code.Id);
                info.Ran = true; info.Current = true; info.Checked = rows.Count; info.Passed = passed; info.Failed = rows.Count - passed;
                info.Message = "Checked " + rows.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", passed " + passed.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".";
                return info;
            }
            catch (Exception ex) { info.Ran = false; info.Message = ex.Message; return info; }
        }

        /// <summary>
        /// Runs only on a current design. When onlyFrames is given, the filter is applied after
        /// FillDemands, so demands are still read for every frame. ApplyToModel gets three
        /// callbacks: one sets a frame's section, one wraps the edits in a transaction, and one
        /// empties CurrencyStamp. The empty stamp makes CurrentCore false until the design is run
        /// again.
        /// </summary>
        private SteelOptimizeInfo OptimizeCore(SteelOptimizeOptions options, bool apply, ICollection<int> onlyFrames = null)
        {
            SteelOptimizeInfo info = new SteelOptimizeInfo();
            try
            {
                if (!CurrentCore()) { info.Message = "Design is not current."; return info; }
                MIBEZO.SteelDesign.IDesignCode code = MIBEZO.SteelDesign.DesignCodeCatalog.Get(MIBEZO.SteelDesign.SteelDesignStore.Settings.CodeId);
                List<string> names = DesignOutputNames();
                List<MIBEZO.SteelDesign.SteelPrepared> prepared = PrepareAll();
                FillDemands(prepared, names);
                if (onlyFrames != null) prepared = prepared.FindAll(delegate (MIBEZO.SteelDesign.SteelPrepared m) { return m != null && onlyFrames.Contains(m.FrameIndex); });
                List<MIBEZO.SteelDesign.SteelCandidate> candidates = AllCandidates();
                List<MIBEZO.SteelDesign.SteelOptPick> picks = MIBEZO.SteelDesign.SteelOptimizer.Search(prepared, candidates, ToRequest(options), code);
                info.Rows = new List<SteelOptimizeChangeInfo>();
                int changed = 0;
                foreach (MIBEZO.SteelDesign.SteelOptPick p in picks)
                {
                    if (p.Change) changed++;
                    info.Rows.Add(new SteelOptimizeChangeInfo { FrameIndex = p.FrameIndex, Name = p.Name, Role = p.Role, Group = p.Group, OldSection = p.OldSection, NewSection = p.NewSection, OldName = p.OldName, NewName = p.NewName, OldRatio = p.OldRatio, NewRatio = p.NewRatio, WillChange = p.Change, Note = p.Note });
                }
                info.ChangeCount = changed;
                // Computed from the picks before anything is applied, and used only to choose the
                // message when nothing was applied.
                bool noPass = changed == 0 && AnyNote(picks, "NO_PASS");
                bool done = MIBEZO.SteelDesign.SteelOptimizeCommit.ApplyToModel(
                    apply, picks,
                    (frame, section) => SetFrameSection(frame, section),
                    body =>
                    {
                        // Commit is reached only if body finishes, and UndoRecorded is set only
                        // after a commit. Dispose runs in every case.
                        IAMSTransaction tx = BeginTransaction("Steel section optimization");
                        try { body(); tx.Commit(); info.UndoRecorded = tx.UndoSnapshotCreated; }
                        finally { tx.Dispose(); }
                    },
                    () => { MIBEZO.SteelDesign.SteelDesignStore.CurrencyStamp = ""; });
                info.Applied = done;
                // Without an apply, the message is "No candidate passes." when nothing changed and
                // some pick has a NO_PASS note, "No section changes." for any other case with no
                // changes, and "Preview only." otherwise.
                if (!done) { info.Message = noPass ? "No candidate passes." : (changed == 0 ? "No section changes." : "Preview only."); return info; }
                info.Message = "Applied " + changed.ToString(System.Globalization.CultureInfo.InvariantCulture) + " section change(s).";
                // Render errors are swallowed so that a redraw failure after a successful apply is
                // not reported as a failed optimization. The file is then flagged as changed.
                try { DROWcls D = new DROWcls(); D.Render2d(); D.Render3d(); D.Renderelev(); } catch { }
                Myglobals.TheFileIsChanged = 1;
                return info;
            }
            catch (Exception ex) { info.Message = ex.Message; return info; }
        }

        /// <summary>
        /// A NOT_STEEL member becomes Unsupported. A member with no input or section becomes
        /// InsufficientData, noted with its Skip key or SIZE. Every other member goes to
        /// code.Evaluate, including one whose profile kind was unsupported: PrepareOne still sets
        /// its Section, so it is evaluated.
        /// </summary>
        private static MIBEZO.SteelDesign.SteelDesignResult DesignMember(MIBEZO.SteelDesign.SteelPrepared member, MIBEZO.SteelDesign.IDesignCode code)
        {
            if (member.Skip == "NOT_STEEL")
            {
                MIBEZO.SteelDesign.SteelDesignResult d = new MIBEZO.SteelDesign.SteelDesignResult { Status = MIBEZO.SteelDesign.SteelCheckStatus.Unsupported }; d.NoteKeys.Add("NOT_STEEL"); return d;
            }
            if (member.Input == null || member.Input.Section == null)
            {
                MIBEZO.SteelDesign.SteelDesignResult r2 = new MIBEZO.SteelDesign.SteelDesignResult { Status = MIBEZO.SteelDesign.SteelCheckStatus.InsufficientData }; r2.NoteKeys.Add(string.IsNullOrEmpty(member.Skip) ? "SIZE" : member.Skip); return r2;
            }
            return code.Evaluate(member.Input);
        }

        /// <summary>
        /// Visits frames 1..GetFrameCount and drops the indexes PrepareOne returns null for.
        /// </summary>
        private List<MIBEZO.SteelDesign.SteelPrepared> PrepareAll()
        {
            List<MIBEZO.SteelDesign.SteelPrepared> prepared = new List<MIBEZO.SteelDesign.SteelPrepared>();
            int count = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
            for (int frameIndex = 1; frameIndex <= count; frameIndex++)
            {
                MIBEZO.SteelDesign.SteelPrepared p = PrepareOne(frameIndex);
                if (p != null) prepared.Add(p);
            }
            return prepared;
        }

        /// <summary>
        /// An unnamed frame is named "F" plus its index, such as "F7".
        /// </summary>
        private MIBEZO.SteelDesign.SteelPrepared PrepareOne(int frameIndex)
        {
            MIBEZO.Classes.StructuralFrameElement f;
            if (!MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetFrame(frameIndex, out f) || f == null) return null;
            MIBEZO.SteelDesign.SteelPrepared p = new MIBEZO.SteelDesign.SteelPrepared();
            p.FrameIndex = frameIndex;
            p.Name = string.IsNullOrEmpty(f.Name) ? ("F" + frameIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)) : f.Name;

            // The design length is the larger of the bridge's frame length and the straight
            // distance between the end joints, used only when both joint indexes are in range.
            // Example: length 4.9 with joints at (0,0,0) and (3,4,0) gives 5. dz keeps its sign as
            // end minus start, and a negative length is clamped to 0.
            int js = f.StartJointIndex;
            int je = f.EndJointIndex;
            double dz = 0.0;
            double lenNode = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(frameIndex);
            if (js >= 1 && je >= 1 && js <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount() && je <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount())
            {
                double dx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(je) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(js);
                double dy = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(je) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(js);
                dz = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(je) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(js);
                double straight = System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (straight > lenNode) lenNode = straight;
            }
            if (lenNode < 0.0) lenNode = 0.0;

            MIBEZO.SteelDesign.SteelMemberOverride ov = null;
            // ov stays null when the frame has no override, and Apply receives that null.
            MIBEZO.SteelDesign.SteelDesignStore.Overrides.TryGetValue(frameIndex, out ov);
            Dictionary<string, string> tags = MIBEZO.Core.Model.ElementTagStore.GetAll(1, frameIndex);

            MIBEZO.SteelDesign.SteelMemberInputs.Apply(p, lenNode, f.LegacyType, dz,
                MIBEZO.SteelDesign.SteelDesignStore.Settings, ov, tags);

            // Section
            p.SectionIndex = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(frameIndex);
            // A frame with no valid section is marked SIZE with an empty section name and returned
            // before any mapping.
            MIBEZO.Classes.StructuralSection sec;
            if (p.SectionIndex < 1 || !MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(p.SectionIndex, out sec) || sec == null)
            {
                p.Skip = "SIZE"; p.SectionName = ""; return p;
            }
            // Falls back to the section's Label when it has no Name.
            p.SectionName = string.IsNullOrEmpty(sec.Name) ? sec.Label : sec.Name;
            // mat stays null when the section has no material index or the lookup fails, and the
            // mapper receives that null.
            MIBEZO.Classes.StructuralMaterial mat = null;
            if (sec.Material > 0) MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(sec.Material, out mat);
            string err;
            MIBEZO.SteelDesign.SteelSectionProfile prof = MIBEZO.SteelDesign.SteelSectionMapper.Map(sec, mat, out err);
            // Area and depth are recorded before the NOT_STEEL check, so members that are not
            // steel still carry them.
            p.Area = prof.Ag;
            p.Depth = prof.Depth;
            if (err == "NOT_STEEL") { p.Skip = err; return p; }
            p.Input.Section = prof;
            // An unsupported profile sets Skip only while Skip is still empty, so a key set
            // earlier is kept; the profile's Reason is used, with SIZE when it has none.
            if (prof.Kind == MIBEZO.SteelDesign.SteelShapeKind.Unsupported && string.IsNullOrEmpty(p.Skip))
                p.Skip = string.IsNullOrEmpty(prof.Reason) ? "SIZE" : prof.Reason;
            return p;
        }

        /// <summary>
        /// Failures while loading case results are ignored, and any output that cannot be read then
        /// yields no stations. Combos and Envelope are reset on every call, so repeated runs do not
        /// pile up demands. Outputs keep their given order, outputs with no stations are left out,
        /// and Envelope turns true if any output reports one.
        /// </summary>
        private void FillDemands(List<MIBEZO.SteelDesign.SteelPrepared> prepared, List<string> outputs)
        {
            if (prepared == null || outputs == null) return;
            try { EnsureCaseResultsLoaded(); } catch { }
            foreach (MIBEZO.SteelDesign.SteelPrepared p in prepared)
            {
                if (p.Skip == "NOT_STEEL" || p.Input == null) continue;
                p.Input.Combos = new List<MIBEZO.SteelDesign.SteelComboDemand>();
                p.Envelope = false;
                for (int o = 0; o < outputs.Count; o++)
                {
                    bool env;
                    List<MIBEZO.SteelDesign.SteelStationDemand> sd = ReadStations(p.FrameIndex, outputs[o], p.Input.Length, out env);
                    if (env) p.Envelope = true;
                    if (sd == null || sd.Count == 0) continue;
                    p.Input.Combos.Add(new MIBEZO.SteelDesign.SteelComboDemand { Name = outputs[o], Stations = sd });
                }
            }
        }
    }
}
