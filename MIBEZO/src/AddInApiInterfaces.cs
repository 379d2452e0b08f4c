using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Per-add-in key/value storage kept with the model; every call is scoped by the add-in id.
    /// </summary>
    public interface IAMSAddInDataApi
    {
        IReadOnlyList<string> GetKeys(string addInId);
        string GetString(string addInId, string key);
        void SetString(string addInId, string key, string value);
        byte[] GetBytes(string addInId, string key);
        void SetBytes(string addInId, string key, byte[] value);
        /// <summary>
        /// Delete reports whether the key existed; DeleteAll returns how many keys were removed.
        /// </summary>
        bool Delete(string addInId, string key);
        int DeleteAll(string addInId);
        long GetUsedBytes(string addInId);
    }

    /// <summary>
    /// Runs the analysis and reports whether the results are current.
    /// </summary>
    public interface IAMSAnalysisApi
    {
        bool IsAnalysisCurrent { get; }
        /// <summary>
        /// The returned status says whether the run completed, was refused, found the results
        /// already current, or failed; progress receives coarse percent steps.
        /// </summary>
        AnalysisRunResult RunAnalysis(IProgress<AnalysisProgressInfo> progress = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Marks the results stale, so the next RunAnalysis solves again.
        /// </summary>
        void InvalidateAnalysis();
    }

    /// <summary>
    /// The core host API an add-in receives through IAddInContext.Api: model counts and lists,
    /// the frame section setter, transactions, language, messages, progress and the log. The
    /// other IAMS*Api interfaces are reached from it with a cast.
    /// </summary>
    public interface IAMSApi
    {
        int JointCount { get; }
        int FrameCount { get; }
        int ShellCount { get; }
        int SectionCount { get; }
        bool TryGetJoint(int index, out MIBEZO.Classes.StructuralJoint joint);
        bool TryGetFrame(int index, out MIBEZO.Classes.StructuralFrameElement frame);
        bool TryGetJointData(int index, out JointData data);
        IReadOnlyList<JointData> GetJointList();
        IReadOnlyList<FrameData> GetFrameList();
        IReadOnlyList<SectionInfo> GetSectionList();
        IReadOnlyList<LoadPatternInfo> GetLoadPatterns();
        void SetFrameSection(int index, int sectionIndex);
        IAMSTransaction BeginTransaction(string name);
        AmsLanguage CurrentLanguage { get; }
        bool IsRightToLeft { get; }
        event EventHandler<LanguageChangedEventArgs> LanguageChanged;
        void RefreshView();
        void ShowMessage(string message, string title = "AMS", MessageBoxIcon icon = MessageBoxIcon.Asterisk);
        void BeginProgress(string status);
        void UpdateProgress(int percent, string status);
        void EndProgress();
        void Log(string message, LogLevel level = LogLevel.Info);
    }

    /// <summary>
    /// Read access to the architectural objects: wall sections and walls, door, window and
    /// opening types and the hosted doors, windows and openings (1-based up to their counts),
    /// stairs, roof sections and roofs.
    /// </summary>
    public interface IAMSArchitectureApi
    {
        IReadOnlyList<ArchWallSectionInfo> GetArchWallSections();
        IReadOnlyList<ArchWallInfo> GetArchWalls();
        IReadOnlyList<ArchDoorTypeInfo> GetDoorTypes();
        IReadOnlyList<ArchWindowTypeInfo> GetWindowTypes();
        IReadOnlyList<ArchOpeningTypeInfo> GetOpeningTypes();
        int DoorCount { get; }
        int WindowCount { get; }
        int OpeningCount { get; }
        ArchHostedOpeningInfo GetDoor(int index);
        ArchHostedOpeningInfo GetWindow(int index);
        ArchHostedOpeningInfo GetOpening(int index);
        IReadOnlyList<StairInfo> GetStairs();
        IReadOnlyList<RoofSectionInfo> GetRoofSections();
        IReadOnlyList<RoofInfo> GetRoofs();
    }

    /// <summary>
    /// Cables one at a time: creation between two joints, input by unstretched length, pretension
    /// or sag, and the per-case results (tension, sag, state, shape).
    /// </summary>
    public interface IAMSCableApi
    {
        int AddCable(int jointI, int jointJ, string section);
        void DeleteCable(int cable);
        int CableCount { get; }
        void SetCableUnstretchedLength(int cable, double L0);
        double GetCableUnstretchedLength(int cable);
        /// <summary>
        /// end = 0 (I) or 1 (J).
        /// </summary>
        void SetCablePretension(int cable, double tension, int end);
        void SetCableSag(int cable, double sagMid);
        int GetCableJointI(int cable);
        int GetCableJointJ(int cable);
        string GetCableSection(int cable);
        double GetCableTension(string name, bool combination, int cable, int end);
        double GetCableSag(string name, bool combination, int cable);
        DRADEREX.Analysis.CableState GetCableState(string name, bool combination, int cable);
        double[][] GetCableShape(string name, bool combination, int cable, int n);
        CableCaseResult GetCableCaseResult(string name, bool combination);
        IReadOnlyList<string> GetCableWarnings();
    }

    /// <summary>
    /// Pretension edits on a list of cables; a batch is checked as a whole and changes no cable
    /// when one of them fails.
    /// </summary>
    public interface IAMSCableBatchApi
    {
        void SetCablePretension(int[] cables, double tension, int end);
        void ScaleCablePretension(int[] cables, double factor, CablePretensionConversion conversion);
        void AddCablePretension(int[] cables, double delta, CablePretensionConversion conversion);
        double GetCablePretensionInput(int cable);
        char GetCableInputMode(int cable);
    }

    /// <summary>
    /// The design data on cable definitions and the cable check over the analysis results.
    /// </summary>
    public interface IAMSCableCheckApi
    {
        int GetCableDefinitionIndex(int cable);
        void SetCableDefinitionDesign(int definitionIndex, double breakingStrength, double safetyFactor);
        double GetCableDefinitionBreakingStrength(int definitionIndex);
        double GetCableDefinitionSafetyFactor(int definitionIndex);
        int CableDefinitionCount { get; }
        CableCheckReport CheckCables(CableCheckOptions options = null);
    }
}
