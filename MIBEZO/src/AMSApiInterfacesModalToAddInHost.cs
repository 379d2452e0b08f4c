/*
 * Declares the rest of the host API as signatures only: modal analysis, model clearing and
 * editing, shells, stories and groups, point picking, reinforcement, results, sections, steel
 * design, survey points, tags and transactions, then add-in contracts, drawing canvases, a COM
 * message filter, a progress scope and a log level enum. Elements are addressed by int indices,
 * results by case or output names, and lookups often use bool Try methods with out values. An
 * add-in gets the host as an AMSAPI in IAddIn.Initialize, and an IAddInV2 also receives an
 * IAddInContext in OnLoaded with settings, folders and logging.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using MIBEZO;
using ETABSv1;

namespace MIBEZO
{
    public interface IAMSModalApi
    {
        bool IsModalCurrent(string caseName);
        IReadOnlyList<string> GetModalCaseNames();
        /// <summary>
        /// The short overload takes the mode count and mass source only; the long one adds
        /// ModalRunOptions, an IProgress of AnalysisProgressInfo and a CancellationToken, and both
        /// return a ModalRunResult.
        /// </summary>
        ModalRunResult RunModal(int nModes, ModalMassSource massSource);
        ModalRunResult RunModal(int nModes, ModalMassSource massSource, ModalRunOptions options, IProgress<AnalysisProgressInfo> progress, CancellationToken cancellationToken);
        int GetModeCount(string caseName);
        bool TryGetModalPeriods(string caseName, out IReadOnlyList<ModalPeriodInfo> periods);
        bool TryGetModalFrequencies(string caseName, out double[] frequenciesHz);
        bool TryGetModeShape(string caseName, int mode, out IReadOnlyList<ModeShapeJoint> shape);
        bool TryGetModeShapeAtJoint(string caseName, int mode, int jointIndex, out ModeShapeJoint shape);
        bool TryGetMassParticipation(string caseName, out IReadOnlyList<ModalParticipationInfo> participation);
        /// <summary>
        /// The two overloads differ by their outs: three here, six in the next, split into static
        /// and dynamic values for X, Y and Z.
        /// </summary>
        bool TryGetStaticDynamicRatios(string caseName, out double x, out double y, out double z);
        bool TryGetStaticDynamicRatios(
            string caseName,
            out double staticX, out double staticY, out double staticZ,
            out double dynamicX, out double dynamicY, out double dynamicZ);
        MassSourceInfo GetMassSource();
    }

    public interface IAMSModelClearApi
    {
        /// <summary>
        /// Counts are properties; ClearCables and ClearLinks return an int, while DeleteCable and
        /// DeleteLink report through a bool.
        /// </summary>
        int CableCount { get; }
        int LinkCount { get; }
        int ClearCables();
        int ClearLinks();
        bool DeleteCable(int cable);
        bool DeleteLink(int link);
    }

    public interface IAMSModelEditApi2
    {
        void DeleteFrame(int frameIndex);
        /// <summary>
        /// deleteConnectedFrames defaults to false, so a call with only the joint index uses false.
        /// </summary>
        void DeleteJoint(int jointIndex, bool deleteConnectedFrames = false);
    }

    public interface IAMSModelingApi
    {
        int SlabSectionCount { get; }
        int WallSectionCount { get; }
        IReadOnlyList<ShellSectionInfo> GetSlabSections();
        IReadOnlyList<ShellSectionInfo> GetWallSections();
        /// <summary>
        /// A shell is given as a list of joint ints with a ShellKind and a section int; the batch
        /// form takes optional cancellation and progress in the same shape as AddClosedRectangles.
        /// </summary>
        int AddShell(IReadOnlyList<int> joints, ShellKind kind, int section);
        ShellBatchResult AddShells(IEnumerable<ShellRequest> shells, CancellationToken cancellationToken = default, Action<int, int> progress = null);
        /// <summary>
        /// This overload has no direction argument, unlike IAMSLoadsApi.AddShellUniformLoad; the
        /// parameter lists differ, so a class implementing both interfaces gets two overloads
        /// rather than a clash.
        /// </summary>
        void AddShellUniformLoad(int shellIndex, int loadPattern, double value);
        /// <summary>
        /// EnsureGroup returns an int, and AddToGroup takes an int group with separate sequences of
        /// frame and shell ints.
        /// </summary>
        int EnsureGroup(string name);
        int AddToGroup(int group, IEnumerable<int> frames, IEnumerable<int> shells);
        IReadOnlyList<StoryInfo> GetStories();
        /// <summary>
        /// Reading and writing use different types: GetStories returns StoryInfo, while SetStories
        /// takes StoryDefinition values plus a base elevation passed apart from the list.
        /// </summary>
        void SetStories(double baseElevation, IReadOnlyList<StoryDefinition> stories);
    }

    public interface IAMSPointPickApi
    {
        bool IsPickActive { get; }
        /// <summary>
        /// The Task completes with a PointPickResult, and the optional IProgress is given
        /// PickedPoint values; IsPickActive is the one synchronous member.
        /// </summary>
        Task<PointPickResult> PickPointsAsync(PointPickOptions options, IProgress<PickedPoint> progress = null, CancellationToken cancellationToken = default);
    }

    public interface IAMSReinforcementApi
    {
        /// <summary>
        /// Beam, column and shear-wall pier rebar share one shape: a count property, Get and Delete
        /// by index, Set and Add returning an int, and JSON export by index with an import whose
        /// index defaults to 0. Stair rebar is keyed by stair index and has only Get and a void
        /// Set.
        /// </summary>
        int BeamRebarCount { get; }
        int ColumnRebarCount { get; }
        BeamRebarData GetBeamRebar(int index);
        int SetBeamRebar(BeamRebarData data);
        int AddBeamRebar(BeamRebarData data);
        void DeleteBeamRebar(int index);
        ColumnRebarData GetColumnRebar(int index);
        int SetColumnRebar(ColumnRebarData data);
        int AddColumnRebar(ColumnRebarData data);
        void DeleteColumnRebar(int index);
        StairRebarData GetStairRebar(int stairIndex);
        void SetStairRebar(StairRebarData data);
        string ExportBeamRebarJson(int index);
        string ExportColumnRebarJson(int index);
        int ImportBeamRebarJson(string json, int index = 0);
        int ImportColumnRebarJson(string json, int index = 0);
        int ShearWallPierCount { get; }
        ShearWallPierRebarData GetShearWallPierRebar(int index);
        IReadOnlyList<ShearWallPierRebarData> GetShearWallPierRebars();
        int SetShearWallPierRebar(ShearWallPierRebarData data);
        int AddShearWallPierRebar(ShearWallPierRebarData data);
        void DeleteShearWallPierRebar(int index);
        ShearWallDesignSettingsInfo GetShearWallDesignSettings();
        void SetShearWallDesignSettings(ShearWallDesignSettingsInfo settings);
        /// <summary>
        /// Both take no arguments and return void, so their effect can only be seen through other
        /// members such as the pier rebar getters.
        /// </summary>
        void SyncShearWallRebarFromDesigner();
        void PushShearWallRebarToDesignerEdits();
        string ExportShearWallPierRebarJson(int index);
        int ImportShearWallPierRebarJson(string json, int index = 0);
    }

    public interface IAMSReportDataApi
    {
        /// <summary>
        /// Results here are addressed by an output name string, whereas IAMSResultsApi addresses
        /// them by an outputCaseIndex int.
        /// </summary>
        bool TryGetReactionTotals(string outputName, out ReactionTotals totals);
        bool TryGetBaseShear(string outputName, out double vx, out double vy);
        IReadOnlyList<DisplayUnitInfo> GetDisplayUnits();
        string ApiUnitSystem { get; }
    }

    public interface IAMSResultsApi
    {
        bool HasFrameAnalysisResults { get; }
        int GetFrameStationCount(int frameIndex);
        IReadOnlyList<AnalysisCaseInfo> GetAnalysisCases();
        /// <summary>
        /// A station force is addressed by frame, output case index and station index;
        /// GetFrameStationCount returns an int for the same frameIndex.
        /// </summary>
        bool TryGetFrameForceAtStation(int frameIndex, int outputCaseIndex, int stationIndex, out FrameForceInfo force);
        bool TryGetFrameEndForces(int frameIndex, int outputCaseIndex, out FrameForceInfo atI, out FrameForceInfo atJ);
        bool TryGetSectionMaterial(int sectionIndex, out MaterialStrengthInfo material);
    }

    public interface IAMSResultsApi2
    {
        /// <summary>
        /// GetOutputItems has the same signature in IAMSShellResultsApi, so a class implementing
        /// both interfaces can satisfy both with one method.
        /// </summary>
        IReadOnlyList<OutputItemInfo> GetOutputItems();
        bool TryGetFrameForces(int frameIndex, string outputName, out IReadOnlyList<FrameForceRange> stations);
        /// <summary>
        /// The envelope form takes several output names and still gives one list of
        /// FrameForceRange, the same shape as the single-name TryGetFrameForces.
        /// </summary>
        bool TryGetFrameForcesEnvelope(int frameIndex, IEnumerable<string> outputNames, out IReadOnlyList<FrameForceRange> stations);
        bool TryGetJointDisplacement(int jointIndex, string outputName, out JointResultRange displacement);
        bool TryGetJointReaction(int jointIndex, string outputName, out JointResultRange reaction);
    }

    public interface IAMSSectionApi
    {
        bool TryGetSectionProfile(int sectionIndex, out SectionProfileInfo profile);
    }

    public interface IAMSSectionApi2
    {
        bool TryGetSectionProperties(int sectionIndex, out SectionPropertiesInfo properties);
        /// <summary>
        /// Properties come either from a model section by index or from a library by library and
        /// section name, through the same SectionPropertiesInfo out type.
        /// </summary>
        bool TryGetLibrarySectionProperties(string libraryName, string sectionName, out SectionPropertiesInfo properties);
    }

    public interface IAMSSectionEditApi
    {
        /// <summary>
        /// EnsureFrameSection and ImportSectionFromLibrary each have an overload with one more
        /// trailing argument, a FrameSectionMirror or a materialId. EnsureMaterial takes six bare
        /// doubles in the order e, nu, density, fy, fu, so swapped arguments still compile.
        /// </summary>
        int EnsureFrameSection(string name, FrameSectionShape shape, FrameSectionDimensions dims, int materialId);
        int EnsureFrameSection(string name, FrameSectionShape shape, FrameSectionDimensions dims, int materialId, FrameSectionMirror mirror);
        int ImportSectionFromLibrary(string libraryName, string sectionName);
        int ImportSectionFromLibrary(string libraryName, string sectionName, int materialId);
        IReadOnlyList<string> GetSectionLibraries();
        IReadOnlyList<MaterialInfo> GetMaterials();
        int EnsureMaterial(string name, double e, double nu, double density, double fy, double fu);
    }

    public interface IAMSSectionLibraryApi
    {
        IReadOnlyList<string> GetLibraryNames();
        IReadOnlyList<string> GetLibrarySectionTypes(string libraryName);
        IReadOnlyList<LibrarySectionInfo> GetLibrarySections(string libraryName, string typeFilter = null);
        int ImportLibrarySection(string libraryName, string sectionName, int materialIndex);
    }

    public interface IAMSSectionLibraryApi2241
    {
        /// <summary>
        /// This overload adds materialIndex, and typeFilter has no default here, unlike the
        /// two-argument form in IAMSSectionLibraryApi.
        /// </summary>
        IReadOnlyList<LibrarySectionInfo> GetLibrarySections(string libraryName, string typeFilter, int materialIndex);
        double GetLibraryUnitMass(string libraryName, string sectionName, int materialIndex);
    }

    public interface IAMSShellQueryApi
    {
        bool TryGetShellData(int index, out ShellData data);
        IReadOnlyList<ShellData> GetShellList();
        /// <summary>
        /// GetShellList has a second overload that takes a ShellKind.
        /// </summary>
        IReadOnlyList<ShellData> GetShellList(ShellKind kind);
        IReadOnlyList<int> GetSelectedShells();
    }

    public interface IAMSShellResultsApi
    {
        IReadOnlyList<OutputItemInfo> GetOutputItems();
        bool HasShellResults { get; }
        IReadOnlyList<int> GetShellMeshElements(int shellIndex);
        ShellMeshElementInfo GetShellMeshElement(int element);
        /// <summary>
        /// averaged is passed to every element force query; GetShellJointForces takes only a mesh
        /// joint and an output name. GetShellMeshElements maps a shell index to a list of ints.
        /// </summary>
        ShellElementForces GetShellElementForces(int element, string outputName, bool averaged);
        ShellElementForces GetShellElementForcesEnvelope(int element, IEnumerable<string> outputNames, bool averaged);
        IReadOnlyList<ShellElementForces> GetShellForces(int shellIndex, string outputName, bool averaged);
        ShellJointForces GetShellJointForces(int meshJoint, string outputName);
    }

    public interface IAMSSteelDesignApi
    {
        bool IsDesignCurrent { get; }
        SteelDesignRunInfo RunSteelDesign();
        /// <summary>
        /// RunSteelDesign returns SteelDesignRunInfo and IsDesignCurrent is a separate property;
        /// GetMemberDesignResult reports through a bool and an out value even though it has no Try
        /// prefix.
        /// </summary>
        bool GetMemberDesignResult(int frameIndex, out SteelMemberDesignInfo result);
        IReadOnlyList<SteelMemberDesignInfo> GetAllDesignResults();
        SteelOptimizeInfo OptimizeSections(SteelOptimizeOptions options, bool apply);
    }

    public interface IAMSSteelDesignApi2 : IAMSSteelDesignApi
    {
        SteelOptimizeInfo OptimizeSections(SteelOptimizeOptions options, bool apply, int[] frameIndices);
        /// <summary>
        /// The frames to optimize are given either as a frameIndices array or as a tag key and
        /// value, the same string pair shape that IAMSTagsApi uses.
        /// </summary>
        SteelOptimizeInfo OptimizeSectionsByTag(SteelOptimizeOptions options, bool apply, string key, string value);
    }

    public interface IAMSSteelDesignApi3 : IAMSSteelDesignApi2, IAMSSteelDesignApi
    {
        string DesignCodeId { get; set; }
        string[] ImplementedCodeIds { get; }
        /// <summary>
        /// UseDesignCode returns an IDisposable, which fits a using block around work done under
        /// that id; DesignCodeId is a settable property beside it, and ImplementedCodeIds is a
        /// string array.
        /// </summary>
        IDisposable UseDesignCode(string id);
    }

    public interface IAMSSurveyPointApi
    {
        IReadOnlyList<SurveyPointData> GetSurveyPoints();
        /// <summary>
        /// Points are looked up by int id here and by name in TryFindSurveyPoint; AddSurveyPoint
        /// returns an int, AddSurveyPoints a list of ints, and DeleteSurveyPoints an int.
        /// </summary>
        bool TryGetSurveyPoint(int id, out SurveyPointData point);
        bool TryFindSurveyPoint(string name, out SurveyPointData point);
        int AddSurveyPoint(SurveyPointData point);
        IReadOnlyList<int> AddSurveyPoints(IEnumerable<SurveyPointData> points);
        void UpdateSurveyPoint(SurveyPointData point);
        bool DeleteSurveyPoint(int id);
        int DeleteSurveyPoints(IEnumerable<int> ids);
        bool ShowSurveyPoints { get; set; }
    }

    public interface IAMSTagsApi
    {
        /// <summary>
        /// A tag is a string key and value on an element given by TaggedElementKind plus index;
        /// FindByTag's value defaults to null, so a call can pass the key alone.
        /// </summary>
        void SetTag(TaggedElementKind kind, int index, string key, string value);
        string GetTag(TaggedElementKind kind, int index, string key);
        bool RemoveTag(TaggedElementKind kind, int index, string key);
        IReadOnlyDictionary<string, string> GetTags(TaggedElementKind kind, int index);
        void ClearTags(TaggedElementKind kind, int index);
        IReadOnlyList<int> FindByTag(TaggedElementKind kind, string key, string value = null);
    }

    public interface IAMSTransaction : IDisposable
    {
        string Name { get; }
        bool IsCommitted { get; }
        bool UndoSnapshotCreated { get; }
        /// <summary>
        /// IAMSTransaction2 extends this with Rollback and IsRolledBack, and both are IDisposable,
        /// which fits a using block around the edits.
        /// </summary>
        void Commit();
    }

    public interface IAMSTransaction2 : IAMSTransaction, IDisposable
    {
        bool IsRolledBack { get; }
        void Rollback();
    }

    public interface IAddIn
    {
        string Name { get; }
        string Description { get; }
        string Version { get; }
        string Author { get; }
        System.Drawing.Image Icon { get; }
        /// <summary>
        /// Initialize hands over the AMSAPI host type, whereas IAddInContext exposes both the
        /// IAMSApi interface and the AMSAPI host.
        /// </summary>
        void Initialize(AMSAPI api);
        void Execute();
        void Shutdown();
    }

    public interface IAddInContext
    {
        IAMSApi Api { get; }
        AMSAPI Host { get; }
        IAddInSettings Settings { get; }
        string AddInFolder { get; }
        string DataFolder { get; }
        Version HostApiVersion { get; }
        /// <summary>
        /// level defaults to LogLevel.Info.
        /// </summary>
        void Log(string message, LogLevel level = LogLevel.Info);
    }

    public interface IAddInLocalized
    {
        AddInDisplayInfo GetDisplayInfo(AmsLanguage language);
    }

    public interface IAddInSettings
    {
        string FilePath { get; }
        /// <summary>
        /// defaultValue itself defaults to default(T); TryGet reports through a bool and an out
        /// value, and Save and Reload take no arguments.
        /// </summary>
        T Get<T>(string key, T defaultValue = default);
        bool TryGet<T>(string key, out T value);
        void Set<T>(string key, T value);
        bool Contains(string key);
        bool Remove(string key);
        void Save();
        void Reload();
    }

    public interface IAddInV2 : IAddIn
    {
        /// <summary>
        /// Because IAddInV2 extends IAddIn, a V2 add-in still implements Initialize, Execute and
        /// Shutdown beside OnLoaded and CanExecute.
        /// </summary>
        void OnLoaded(IAddInContext context);
        bool CanExecute();
    }

    public interface IBeamShopDraw
    {
        void SetPart(SheetBeamPart part, int index = 0);
        void AddLine(string layer, int aciColor, double x1, double y1, double x2, double y2);
        void AddCircle(string layer, int aciColor, double x, double y, double radius);
        /// <summary>
        /// sectors defaults to 16.
        /// </summary>
        void AddFilledDisk(string layer, int aciColor, double x, double y, double radius, int sectors = 16);
        void AddSolid(string layer, int aciColor, double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4);
        void AddText(string layer, int aciColor, string text, double x, double y, double height);
        /// <summary>
        /// The three AddText overloads each add trailing parameters: first rotationDeg, then hAlign
        /// and vAlign ints.
        /// </summary>
        void AddText(string layer, int aciColor, string text, double x, double y, double height, double rotationDeg);
        void AddText(string layer, int aciColor, string text, double x, double y, double height, double rotationDeg, int hAlign, int vAlign);
        /// <summary>
        /// Both AddLwPolyline overloads take the coordinates as one flat double array; the second
        /// adds a bulges array.
        /// </summary>
        void AddLwPolyline(string layer, int aciColor, double[] xyFlat, bool closed);
        void AddLwPolyline(string layer, int aciColor, double[] xyFlat, bool closed, double[] bulges);
    }

    /// <summary>
    /// The Guid gives the COM interface identifier, and InterfaceIsIUnknown makes this a plain
    /// IUnknown-based interface, so the three methods must keep this order because COM calls them
    /// by vtable slot.
    /// </summary>
    [ComImport]
    [Guid("00000016-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleMessageFilter
    {
        /// <summary>
        /// PreserveSig makes each method pass its int straight back to the COM caller, in place of
        /// the runtime mapping it to or from an exception.
        /// </summary>
        [PreserveSig]
        int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);

        [PreserveSig]
        int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

        [PreserveSig]
        int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
    }

    /// <summary>
    /// One IDisposable object carries both progress reporting, through percent and status, and
    /// cancellation, through its Token, Cancel and ThrowIfCancellationRequested.
    /// </summary>
    public interface IProgressScope : IDisposable
    {
        CancellationToken Token { get; }
        bool IsCancellationRequested { get; }
        void Report(int percent, string status);
        void Cancel();
        void ThrowIfCancellationRequested();
    }

    public interface ISheetCanvas
    {
        /// <summary>
        /// Line and Poly each have an overload with one more trailing bool, dashed for Line and
        /// stroke for Poly.
        /// </summary>
        void Line(double x1, double y1, double x2, double y2, int aci, string layer);
        void Line(double x1, double y1, double x2, double y2, int aci, string layer, bool dashed);
        void Rect(double x, double y, double w, double h, int aci, string layer);
        void Circle(double cx, double cy, double radiusMm, int aci, string layer);
        void FilledCircle(double cx, double cy, double radiusMm, int aci, string layer);
        void Poly(double[] x, double[] y, int aci, string layer, bool fill, int fillAlpha);
        void Poly(double[] x, double[] y, int aci, string layer, bool fill, int fillAlpha, bool stroke);
        void LwPoly(double[] xyFlat, bool closed, int aci, string layer, double[] bulges);
        void Text(string text, double x, double y, double heightMm, int aci, string layer, bool bold);
        void TextCenter(string text, double cx, double cy, double heightMm, int aci, string layer);
        /// <summary>
        /// The text is placed in a box given by corners x0, y0 and x1, y1, with its own font name
        /// and int alignments.
        /// </summary>
        void TextInBox(string text, double x0, double y0, double x1, double y1, double heightMm, int aci, string layer, string fontName, int hAlign, int vAlign);
        void TextRotated(string text, double x, double y, double heightMm, double angleDeg, int aci, string layer);
        void TextCenterRotated(string text, double cx, double cy, double heightMm, double angleDeg, int aci, string layer);
        void TextMidRotated(string text, double cx, double cy, double heightMm, double angleDeg, int aci, string layer);
        void Image(double x, double y, double w, double h, System.Drawing.Image image);
    }

    /// <summary>
    /// The values are not in severity order: Debug is 3, above Error at 2, so a test such as level
    /// &gt;= Warning also passes Debug.
    /// </summary>
    public enum LogLevel
    {
        Info = 0,
        Warning = 1,
        Error = 2,
        Debug = 3,
    }
}
