/*
 * Declares the host API contracts for cables, footings, frame geometry, tension-only and
 * compression-only frames, frame releases, graphics and loads, as method signatures only. The
 * model is addressed through ints: Add and Ensure members return an int, and other members take
 * ints such as cable, definitionIndex, frameIndex, shellIndex or loadPattern. Lookups come in
 * pairs where a bool Try method writes to an out parameter beside a plain Get that has only its
 * return value.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MIBEZO;
using ETABSv1;

namespace MIBEZO
{
    public interface IAMSCableDefinitionApi
    {
        /// <summary>
        /// Creates a definition from a name, a section name, a breaking strength and a safety
        /// factor, and returns an int; SetCableDefinition, SetCableDefinitions and the other
        /// definition members take an int definitionIndex, and FindCableDefinition goes from a name
        /// to an int.
        /// </summary>
        int AddCableDefinition(string name, string section, double breakingStrength, double safetyFactor);
        void SetCableDefinition(int cable, int definitionIndex);
        /// <summary>
        /// Batch form of SetCableDefinition: one definitionIndex with a whole array of cables.
        /// </summary>
        void SetCableDefinitions(int[] cables, int definitionIndex);
        void SetCableSection(int cable, string section);
        int SetCableDefinitionSection(int definitionIndex, string section);
        int SetCableDefinitionPretension(int definitionIndex, double tension, int end);
        string GetCableDefinitionName(int definitionIndex);
        int FindCableDefinition(string name);
        string GetCableDefinitionSection(int definitionIndex);
        int GetCableDefinitionSectionIndex(int definitionIndex);
        int GetCableSectionIndex(int cable);
        int EnsureCableSection(string name, double area, double elasticModulus, double weightPerLength, double diameter);
        CableCheckReport CheckCables(int[] cables, CableCheckOptions options);
    }

    public interface IAMSFoundationQueryApi
    {
        int GetFootingCount();
        IReadOnlyList<FootingData> GetFootingList();
        /// <summary>
        /// Pairs with GetFootingData below: this form reports success through its bool and writes
        /// the data to the out value.
        /// </summary>
        bool TryGetFootingData(int shellIndex, out FootingData data);
        FootingData GetFootingData(int shellIndex);
        IReadOnlyList<int> GetSelectedFootings();
        IReadOnlyList<FootingSectionData> GetFootingSections();
        FootingSectionData GetFootingSection(int sectionIndex);
    }

    public interface IAMSFrameEditApi
    {
        double GetFrameRotateAngle(int frameIndex);
        void SetFrameRotateAngle(int frameIndex, double angleDeg);
        FrameEndpointOffsets GetFrameEndpointOffsets(int frameIndex);
        bool TryGetFrameEndpointOffsets(int frameIndex, out FrameEndpointOffsets offsets);
        /// <summary>
        /// Offsets are written as six separate deltas, X, Y and Z for each end, but read back as
        /// one FrameEndpointOffsets value from either getter.
        /// </summary>
        void SetFrameEndpointOffsets(int frameIndex, double deltaX1, double deltaY1, double deltaZ1, double deltaX2, double deltaY2, double deltaZ2);
    }

    public interface IAMSFrameNonlinearApi
    {
        void SetFrameTensionOnly(int frame, bool value);
        bool GetFrameTensionOnly(int frame);
        void SetFrameCompressionOnly(int frame, bool value);
        bool GetFrameCompressionOnly(int frame);
        /// <summary>
        /// Results are keyed by a case name plus a bool that says whether the name is a
        /// combination; AreTcResultsStale is a separate query a caller can make before reading
        /// them.
        /// </summary>
        IReadOnlyList<string> GetTcResultCaseNames(bool combinations);
        FrameTcCaseResult GetTcCaseResult(string name, bool combination);
        bool GetCombinationConverged(string combination);
        int GetCombinationIterations(string combination);
        bool GetFrameActive(string name, bool combination, int frame);
        IReadOnlyList<string> GetTcWarnings();
        bool AreTcResultsStale();
    }

    public interface IAMSFrameReleaseApi
    {
        void SetFrameReleases(int frameId, bool[] start, bool[] end);
        /// <summary>
        /// Returns a bool and hands back the start and end arrays through out parameters;
        /// CheckFrameReleases takes a proposed start and end pair for a frame and returns a
        /// FrameReleaseCheck.
        /// </summary>
        bool GetFrameReleases(int frameId, out bool[] start, out bool[] end);
        void SetFrameReleaseSprings(int frameId, FrameEndReleases releases);
        FrameEndReleases GetFrameReleaseSprings(int frameId);
        FrameReleaseCheck CheckFrameReleases(int frameId, bool[] start, bool[] end);
    }

    public interface IAMSGraphicsApi
    {
        int AddClosedRectangle(Core.Model.GraphicViewSpace space, double x1, double y1, double z1, double x2, double y2, double z2, int layer = 0);
        /// <summary>
        /// Batch form takes any IEnumerable of requests, an optional CancellationToken and an
        /// optional progress callback with two int arguments, and returns one GraphicBatchResult in
        /// place of one int per rectangle.
        /// </summary>
        GraphicBatchResult AddClosedRectangles(IEnumerable<ClosedRectangleRequest> rectangles, CancellationToken cancellationToken = default, Action<int, int> progress = null);
        int AddPolyLine(Core.Model.GraphicViewSpace space, IReadOnlyList<GraphicPoint3> vertices, bool closed, int layer = 0);
        bool TryGetPolyLine(int index, Core.Model.GraphicViewSpace space, out GraphicPolyLineData data);
        IReadOnlyList<GraphicPolyLineData> GetPolyLineList(Core.Model.GraphicViewSpace space);
        bool DeletePolyLine(int index, Core.Model.GraphicViewSpace space);
        int DeletePolyLines(Core.Model.GraphicViewSpace space, IEnumerable<int> indices);
        bool TrySetContourElevation(int index, Core.Model.GraphicViewSpace space, double elevation);
    }

    public interface IAMSLoadQueryApi
    {
        bool TryGetJointLoad(int jointIndex, int loadPattern, out JointLoadInfo load);
        IReadOnlyList<FrameLoadInfo> GetFrameLoads(int frameIndex, int loadPattern);
    }

    /// <summary>
    /// Load members are spread over IAMSLoadsApi, IAMSLoadsApi2 and IAMSLoadsApi3; one class can
    /// implement all of them, and loadPattern is the int they and IAMSLoadQueryApi share, with
    /// GetLoadPatternIndex going from a name to an int.
    /// </summary>
    public interface IAMSLoadsApi
    {
        int LoadPatternCount { get; }
        int LoadCombinationCount { get; }
        int EnsureLoadPattern(string name, string type, double selfWeight = 0d);
        IReadOnlyList<LoadCombinationInfo> GetLoadCombinations();
        int EnsureLoadCombination(string name, string type, IReadOnlyList<LoadFactorInfo> factors);
        void AddShellUniformLoad(int shellIndex, int loadPattern, double value, ShellLoadDirectionKind direction);
        int ClearShellLoadsForPattern(int loadPattern);
        void AddFrameUniformLoad(int frameIndex, int loadPattern, double valueForcePerLength, ShellLoadDirectionKind direction);
        int ClearFrameLoadsForPattern(int loadPattern);
    }

    public interface IAMSLoadsApi2
    {
        bool TryGetJointForces(int jointIndex, int loadPattern, out JointForcesInfo forces);
        void SetJointForces(int jointIndex, int loadPattern, double fx, double fy, double fz, double mx, double my, double mz);
        int ClearJointForcesForPattern(int loadPattern);
        void AddFrameUniformLoadProjected(int frameIndex, int loadPattern, double valuePerProjectedLength, ShellLoadDirectionKind direction);
    }

    public interface IAMSLoadsApi3
    {
        int ClearFrameLoads(int frameIndex, int loadPattern);
        int GetLoadPatternIndex(string name);
    }
}
