using System;
using System.Collections.Generic;
using DRADEREX.Analysis;
using ETABSv1;

namespace MIBEZO
{
    /// <summary>
    /// The caller's choice of load cases/combinations for a cable check: whether
    /// load patterns are included, which combinations are checked, and whether a
    /// ratio is reported for slack cables.
    /// </summary>
    public sealed class CableCheckOptions
    {
        public bool IncludePatterns { get; set; }
        /// <summary>
        /// Only the combinations listed here are considered for the check.
        /// </summary>
        public IList<string> Combinations { get; set; }
        public bool RatioForSlackCables { get; set; }
    }

    /// <summary>One load case/combination: whether it was checked and, if not, why.</summary>
    public sealed class CableCheckCase
    {
        public string Name { get; set; }
        public bool IsCombination { get; set; }
        public bool Checked { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>One defined cable + its governing utilisation.</summary>
    public sealed class CableCheckRow
    {
        public int Cable { get; set; }
        public int DefinitionIndex { get; set; }
        /// <summary>
        /// A 0 breaking strength or safety factor means the definition left it unset, so no
        /// allowable can be formed from it.
        /// </summary>
        public double BreakingStrength { get; set; }   // kN; 0 = unset in definition
        public double SafetyFactor { get; set; }        // 0 = unset
        /// <summary>
        /// Example: TBS 500 kN with SF 2.5 gives an allowable of 200 kN.
        /// </summary>
        public double Allowable { get; set; }           // kN = TBS / SF
        public double Tmax { get; set; }                // governing-case Tmax (0 if no result)
        public string GoverningCase { get; set; }       // "" if no result column matched
        public bool GoverningIsCombination { get; set; }
        public int GoverningEnd { get; set; }
        /// <summary>
        /// Example: Tmax 150 kN against an allowable of 200 kN gives 0.75.
        /// </summary>
        public double Ratio { get; set; }               // Tmax / Allowable; 0 unless Ok
        public CableCheckStatus Status { get; set; }
        public List<string> SlackCases { get; } = new List<string>();
        public List<string> Warnings { get; } = new List<string>();
    }

    /// <summary>The cable-check result.</summary>
    public sealed class CableCheckReport
    {
        public List<CableCheckCase> Cases { get; } = new List<CableCheckCase>();
        public bool HasResults { get; set; }
        public List<CableCheckRow> Rows { get; } = new List<CableCheckRow>();
        public double MaxRatio { get; set; }
    }

    /// <summary>Thrown by the cable definition accessor so the caller can map the
    /// failure onto an error subcode without reading the message text.</summary>
    public sealed class CableDefinitionException : ArgumentException
    {
        /// <summary>
        /// Code has a private setter and is set only by the constructor.
        /// </summary>
        public CableDefinitionErrorCode Code { get; private set; }

        /// <summary>
        /// The message comes first because ArgumentException takes (message, paramName) in that
        /// order.
        /// </summary>
        public CableDefinitionException(CableDefinitionErrorCode code, string paramName, string message)
            : base(message, paramName) { Code = code; }
    }

    /// <summary>Thrown by the shell result reads so the caller can map the
    /// outcome onto an error subcode.</summary>
    public sealed class ShellResultsException : InvalidOperationException
    {
        public ShellResultsErrorCode Code { get; private set; }

        public ShellResultsException(ShellResultsErrorCode code, string message)
            : base(message) { Code = code; }
    }

    /// <summary>
    /// One set of the eight shell section forces (kN/m, or kN for the transverse
    /// shears). The values need not come from one station, so do not infer a
    /// recordable section state from the set.
    /// </summary>
    public sealed class ShellForceValues
    {
        public double F11 { get; set; }
        public double F22 { get; set; }
        public double F12 { get; set; }
        public double M11 { get; set; }
        public double M22 { get; set; }
        public double M12 { get; set; }
        public double V13 { get; set; }
        public double V23 { get; set; }

        /// <summary>
        /// The order F11, F22, F12, M11, M22, M12, V13, V23 is the index order consumers rely on.
        /// </summary>
        public double[] ToArray() { return new[] { F11, F22, F12, M11, M22, M12, V13, V23 }; }
    }

    /// <summary>Maximum and minimum for one output station. Min.* carries its
    /// sign, never an abs() transform.</summary>
    public sealed class ShellForceRange
    {
        public ShellForceValues Max { get; set; }
        public ShellForceValues Min { get; set; }
    }

    /// <summary>
    /// One model shell's mesh output identity plus the global X/Y/Z of its
    /// corner mesh joints and of its center. CornerXYZ preserves positional
    /// alignment with MeshJoints, so shell identity must never be inferred from X/Y/Z.
    /// </summary>
    public sealed class ShellMeshElementInfo
    {
        public int Element { get; set; }
        public int ShellIndex { get; set; }
        public int ShellType { get; set; }
        public IReadOnlyList<int> MeshJoints { get; set; }
        /// <summary>
        /// Entry i holds the coordinates of MeshJoints[i]; reordering one list without the other
        /// breaks that pairing.
        /// </summary>
        public IReadOnlyList<double[]> CornerXYZ { get; set; }
        public double[] CenterXYZ { get; set; }
        public double[] Axis1 { get; set; }
        public double[] Axis2 { get; set; }
        public double[] Axis3 { get; set; }
        public double Thickness { get; set; }
    }

    /// <summary>One shell + its output mesh identity and the force ranges at
    /// each corner and at the center for one output case.</summary>
    public sealed class ShellElementForces
    {
        public int Element { get; set; }
        public int ShellIndex { get; set; }
        public string OutputName { get; set; }
        public bool Averaged { get; set; }
        public IReadOnlyList<int> MeshJoints { get; set; }
        /// <summary>
        /// Corner i belongs to mesh joint MeshJoints[i].
        /// </summary>
        public IReadOnlyList<ShellForceRange> Corners { get; set; }
        public ShellForceRange Center { get; set; }
    }

    /// <summary>
    /// One mesh-joint envelope: the ranges of the eight section forces over the
    /// shell elements that contribute to the same mesh joint.
    /// </summary>
    public sealed class ShellJointForces
    {
        public int MeshJoint { get; set; }
        public double[] XYZ { get; set; }
        /// <summary>
        /// The number of shell elements that meet at this mesh joint and feed its envelope.
        /// </summary>
        public int ElementCount { get; set; }
        public string OutputName { get; set; }
        public ShellForceRange Value { get; set; }
    }
}
