using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// How an analysis run ended. Completed is the default value; ModalRunStatus carries the same
    /// names.
    /// </summary>
    public enum AnalysisRunStatus
    {
        Completed,
        Failed,
        Refused,
        AlreadyCurrent,
        NoProjectFile,
        Busy,
        Cancelled
    }

    /// <summary>Load state of one add-in after AddInManager tried it.</summary>
    public enum AddInState
    {
        Loaded,
        Failed,
        Incompatible
    }

    /// <summary>Why an add-in data call was refused.</summary>
    public enum AddInDataErrorCode
    {
        NoModel,
        InvalidId,
        InvalidKey,
        TooLarge
    }

    /// <summary>
    /// Combination family, classified from the combination type text; Linear is the default.
    /// </summary>
    public enum ComboKind
    {
        Linear,
        LinearAdd,
        Envelope,
        Absolute,
        Srss,
        Range
    }

    /// <summary>Shapes EnsureFrameSection can build from FrameSectionDimensions.</summary>
    public enum FrameSectionShape
    {
        I,
        Channel,
        Tee,
        Angle,
        DoubleAngle,
        DoubleChannel,
        UnequalAngle,
        Rect,
        Tube,
        Pipe,
        Circle
    }

    /// <summary>ReflectAbout2 applies to UnequalAngle only.</summary>
    public enum FrameSectionMirror
    {
        None,
        ReflectAbout2
    }

    public enum FrameReleaseErrorCode
    {
        None,
        FrameNotFound,
        InvalidArray,
        InvalidSpring,
        AxialBothEnds,
        Shear2BothEnds,
        Shear3BothEnds,
        TorsionBothEnds,
        Moment2BothEndsWithShear3,
        Moment3BothEndsWithShear2
    }

    /// <summary>
    /// The six frame end degrees of freedom, in the order of the FrameEndReleases arrays.
    /// </summary>
    public enum FrameDof
    {
        P,
        V2,
        V3,
        T,
        M2,
        M3
    }

    public enum FoundationQueryErrorCode
    {
        NotAFooting,
        InvalidSection,
        InvalidShell
    }

    public enum CableDefinitionErrorCode
    {
        DefinitionNotFound,
        InvalidSection,
        InvalidCableList,
        InvalidName,
        DuplicateName,
        NameConflict,
        InvalidValue,
        NoSolution
    }

    /// <summary>Outcome of the cable check for one cable; NotChecked is the default.</summary>
    public enum CableCheckStatus
    {
        NotChecked,
        Ok,
        OkWithSlackCombo,
        Slack,
        Overstressed
    }

    /// <summary>
    /// What a pretension batch edit does with a cable that is not input by pretension: AsEntered
    /// refuses it, FromCurrentL0 first converts its current unstretched length to a tension.
    /// ConvertFromL0 is the same value under the name the cable form uses.
    /// </summary>
    public enum CablePretensionConversion
    {
        AsEntered,
        FromCurrentL0,
        ConvertFromL0 = FromCurrentL0
    }

    public enum FrameLoadKind
    {
        Distributed,
        Point
    }

    /// <summary>One material of the model as GetMaterials returns it.</summary>
    public sealed class MaterialInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public bool IsSteel { get; set; }
        public double E { get; set; }
        public double Nu { get; set; }
        public double G { get; set; }
        public double Density { get; set; }
        public double UnitWeight { get; set; }
        public double Fy { get; set; }
        public double Fu { get; set; }
        public double Fc { get; set; }
    }

    /// <summary>
    /// Counts of a graphics batch: Created + Skipped + Failed items of Requested; Cancelled when
    /// the batch stopped early. Errors holds the distinct messages.
    /// </summary>
    public sealed class GraphicBatchResult
    {
        public int Requested { get; set; }
        public int Created { get; set; }
        public int Skipped { get; set; }
        public int Failed { get; set; }
        public bool Cancelled { get; set; }
        public List<int> PolyLineIndices { get; } = new List<int>();
        public List<string> Errors { get; } = new List<string>();
    }

    /// <summary>One rectangle of AddClosedRectangles, from corner 1 to corner 2.</summary>
    public sealed class ClosedRectangleRequest
    {
        public GraphicViewSpace Space { get; set; }
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double Z1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
        public double Z2 { get; set; }
        public int Layer { get; set; }
    }

    /// <summary>Offsets of the two frame ends: 1 at joint I, 2 at joint J.</summary>
    public sealed class FrameEndpointOffsets
    {
        public int FrameIndex { get; set; }
        public double DeltaX1 { get; set; }
        public double DeltaY1 { get; set; }
        public double DeltaZ1 { get; set; }
        public double DeltaX2 { get; set; }
        public double DeltaY2 { get; set; }
        public double DeltaZ2 { get; set; }
    }

    /// <summary>The joint load of one load pattern (1-based).</summary>
    public sealed class JointLoadInfo
    {
        public int JointIndex { get; set; }
        public int LoadPattern { get; set; }
        public double Fx { get; set; }
        public double Fy { get; set; }
        public double Fz { get; set; }
        public double Mx { get; set; }
        public double My { get; set; }
        public double Mz { get; set; }
    }

    /// <summary>
    /// One frame load. A point load has Distance1 == Distance2 and only Value1.
    /// </summary>
    public sealed class FrameLoadInfo
    {
        public int FrameIndex { get; set; }
        public int LoadPattern { get; set; }
        public FrameLoadKind Kind { get; set; }
        public bool IsMoment { get; set; }
        public ShellLoadDirectionKind Direction { get; set; }
        public double Uniform { get; set; }
        public double Value1 { get; set; }
        public double Value2 { get; set; }
        public double Distance1 { get; set; }
        public double Distance2 { get; set; }
    }

    internal static class AddInNativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern short GetAsyncKeyState(int vKey);
    }
}
