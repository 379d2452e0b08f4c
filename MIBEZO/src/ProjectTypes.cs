/*
 * Project-wide enums and value structs for modal runs, output items, point picking, seismic
 * spectrum inputs, sections, sheets, shells, startup licensing, steel checks, supports and survey
 * points. Most enums number from zero by declaration order, while OutputItemKind,
 * PointPickEndReason and ShellKind set explicit values, so for those three a stored integer must
 * match the listed value.
 */
namespace MIBEZO
{
    public enum ModalMassSourceKind
    {
        UseModel,
        SelfMassOnly,
        Patterns,
        SelfMassAndPatterns
    }

    public enum ModalRunStatus
    {
        Completed,
        Failed,
        Refused,
        AlreadyCurrent,
        NoProjectFile,
        Busy,
        Cancelled,
        InvalidInput
    }

    /// <summary>
    /// Values are 0, 2 and 10 with gaps, so an int such as 1 still casts without error but matches
    /// no member.
    /// </summary>
    public enum OutputItemKind
    {
        LinearStaticCase = 0,
        ResponseSpectrumCase = 2,
        Combination = 10
    }

    /// <summary>
    /// Numbering starts at 1, so the default value 0 names no reason; the remaining members follow
    /// as 2 through 6.
    /// </summary>
    public enum PointPickEndReason
    {
        Confirmed = 1,
        Cancelled,
        ModelClosed,
        Superseded,
        CancelledByAddIn,
        NoPoints
    }

    public enum PointPickErrorCode
    {
        None,
        NoModel,
        PickAlreadyActive,
        ViewNotAvailable,
        InvalidOptions
    }

    internal enum RsKind
    {
        Number,
        SiteCombo,
        ExtraCombo
    }

    /// <summary>
    /// Names follow the SpectrumInputs fields in order except that Damping is left out; nothing
    /// here maps one to the other, so a new slot and a new field are added separately.
    /// </summary>
    internal enum RsSlot
    {
        Ss,
        S1,
        Tl,
        Fa,
        Fv,
        Sds,
        Sd1,
        Ca,
        Cv,
        SiteNum
    }

    /// <summary>
    /// Section properties with six separate modifier fields, four dimension fields and an integer
    /// material reference; a default instance has every modifier at zero, not one.
    /// </summary>
    public struct SectionData
    {
        public double Area;
        public double I2;
        public double I3;
        public double J;
        public double ModifiersArea;
        public double ModifiersI2;
        public double ModifiersI3;
        public double ModifiersTorsional;
        public double ModifiersMass;
        public double ModifiersWeight;
        public double D;
        public double BF;
        public double TF;
        public double TW;
        public int Material;
    }

    public enum SectionEditErrorCode
    {
        None,
        InvalidName,
        InvalidDimension,
        UnsupportedShape,
        MaterialNotFound,
        InvalidMaterialProperty,
        LibraryNotFound,
        SectionNotInLibrary,
        UnsupportedLibrarySection,
        CalculationFailed
    }

    /// <summary>
    /// No is zero and Yes is one, so the enum casts directly to and from a 0/1 flag.
    /// </summary>
    public enum SectionYesNo
    {
        No,
        Yes
    }

    /// <summary>
    /// Shares its first seven names and positions with RsSlot, but from position 7 it holds R where
    /// RsSlot holds Ca, so the two do not line up past Sd1.
    /// </summary>
    internal enum SeismicLatField
    {
        Ss,
        S1,
        Tl,
        Fa,
        Fv,
        Sds,
        Sd1,
        R,
        Omega,
        Cd,
        Imp,
        Site
    }

    public enum SheetBeamPart
    {
        None,
        Elevation,
        Section,
        BarSchedule,
        StirrupSchedule,
        Title,
        Notes,
        Quantities
    }

    public struct SheetBeamPartOffset
    {
        public SheetBeamPart Part;
        public int Index;
        public double DxMm;
        public double DyMm;
    }

    public enum SheetGraphicKind
    {
        Line,
        Polyline,
        Rectangle,
        Circle,
        Text,
        Dimension,
        Table
    }

    public enum SheetPaperKind
    {
        A4,
        A3,
        A2,
        A1,
        A0,
        ArchD,
        ArchE,
        Custom
    }

    /// <summary>
    /// One sheet line from (X1,Y1) to (X2,Y2) with colour, layer, caption and owning beam part;
    /// Layer and Caption are null in a default instance.
    /// </summary>
    public struct SheetSeg
    {
        public double X1;
        public double Y1;
        public double X2;
        public double Y2;
        public int Color;
        public string Layer;
        public string Caption;
        public bool CaptionAtStart;
        public bool Dashed;
        public SheetBeamPart Part;
        public int PartIndex;
    }

    public enum SheetViewportKind
    {
        Plan,
        Elevation,
        View3D,
        BeamDesign,
        ColumnDesign
    }

    public enum ShellDivideMode
    {
        Beams,
        Grids
    }

    public enum ShellFloorMeshTypeKind
    {
        Default,
        RigidDiaphragmMassOnly,
        NoAutoMeshing,
        RectangularMesh,
        AutoCookieCut
    }

    /// <summary>
    /// Slab is 1 and Wall is 2, while ShellType in the classes namespace has Slab 0 and Wall 1, so
    /// converting between the two by integer shifts the value.
    /// </summary>
    public enum ShellKind
    {
        Slab = 1,
        Wall
    }

    public enum ShellLoadDirectionKind
    {
        Local1,
        Local2,
        Local3,
        GlobalX,
        GlobalY,
        Gravity
    }

    public enum ShellResultsErrorCode
    {
        None,
        AnalysisNotCurrent,
        NoShellResults,
        InvalidShell,
        InvalidElement,
        InvalidJoint,
        UnknownOutput,
        UnsupportedOutput
    }

    public enum ShellWallMeshTypeKind
    {
        Default,
        RectangularMesh,
        AutoMeshSize
    }

    internal enum SpectrumFamily
    {
        None,
        Ubc,
        Asce,
        Eurocode,
        National
    }

    /// <summary>
    /// Spectrum parameters plus damping and two indexes; a default instance has every value at
    /// zero.
    /// </summary>
    internal struct SpectrumInputs
    {
        public double Ss;
        public double S1;
        public double Tl;
        public double Fa;
        public double Fv;
        public double Sds;
        public double Sd1;
        public double Ca;
        public double Cv;
        public double Damping;
        public double SiteNum;
        public int SiteIndex;
        public int ExtraIndex;
    }

    public enum StartupLicenseChoice
    {
        ContinueFree,
        StartTrial,
        OpenActivation
    }

    public enum SteelGoverningCheck
    {
        None,
        TensionYielding,
        TensionRupture,
        Compression,
        Flexure,
        Shear,
        Interaction,
        CompressionSlenderness,
        TensionSlenderness,
        Deflection,
        Torsion,
        ConnectorSpacing
    }

    public enum SupportType
    {
        Free,
        Fixed,
        Pinned,
        Roller
    }

    public enum SurveyPointErrorCode
    {
        None,
        NoModel,
        InvalidId,
        DuplicateName,
        InvalidCoordinates,
        InvalidText,
        CapacityExceeded
    }

    public enum SyrianCodeMapStatus
    {
        AdvisoryAligned,
        ImplementedPendingClauseLock,
        NotClaimed
    }

    public enum TaggedElementKind
    {
        Joint,
        Frame,
        Shell
    }
}
