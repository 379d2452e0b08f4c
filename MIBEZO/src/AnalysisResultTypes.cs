/*
 * Plain result records for load combinations, frame forces at stations, analysis cases and
 * material strengths, with no logic of their own; they tie to each other only through integer
 * indexes such as OutputCaseIndex.
 */
using System.Collections.Generic;

namespace MIBEZO
{
    public sealed class LoadFactorInfo
    {
        public string Name { get; set; }
        public double Scale { get; set; }
    }

    /// <summary>
    /// Factors is created with the object and has no setter, so it is never null; callers add
    /// LoadFactorInfo entries to it.
    /// </summary>
    public sealed class LoadCombinationInfo
    {
        public List<LoadFactorInfo> Factors { get; } = new List<LoadFactorInfo>();
        public int Index { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// One row per frame, output case and station; StationDistance is stored next to StationIndex,
    /// not derived from it.
    /// </summary>
    public sealed class FrameForceInfo
    {
        public int FrameIndex { get; set; }
        public int OutputCaseIndex { get; set; }
        public int StationIndex { get; set; }
        public double StationDistance { get; set; }
        public double AxialP { get; set; }
        public double ShearV2 { get; set; }
        public double ShearV3 { get; set; }
        public double MomentM2 { get; set; }
        public double MomentM3 { get; set; }
        public double TorsionT { get; set; }
    }

    public sealed class AnalysisCaseInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public int OutputCaseIndex { get; set; }
    }

    /// <summary>
    /// IsSteel is a separate flag, and Fy, Fu and E are held whether or not it is set.
    /// </summary>
    public sealed class MaterialStrengthInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public double Fy { get; set; }
        public double Fu { get; set; }
        public double E { get; set; }
        public bool IsSteel { get; set; }
    }
}
