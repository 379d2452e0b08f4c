namespace MIBEZO
{
    /// <summary>Selection state codes stored in the model's Selected fields.</summary>
    public enum eSelection
    {
        UnSelected = 0,
        Selected = 1,
        eNoSelected = 0,
        eYesSelected = 1,
        /// <summary>Selected with its grips shown for editing.</summary>
        eGripSlected = 2,
        /// <summary>Watched by an edit in progress (reshape / load display).</summary>
        eWatchSlected = 5
    }

    /// <summary>Visibility codes stored in the model's Visible fields (0 = shown).</summary>
    public enum eVisible
    {
        eVisible = 0
    }

    /// <summary>Frame type codes (GetFrameType).</summary>
    public enum eFrameType
    {
        Beam = 1,
        Column = 2
    }

    /// <summary>Frame type codes as int constants, for direct comparison with GetFrameType.</summary>
    public static class AposFrameType
    {
        public const int Beam = 1;
        public const int Column = 2;
    }

    /// <summary>Shell type code of a slab shell, as an int constant for GetShellType.</summary>
    public static class AposShellType
    {
        public const int Shell = 1;
    }

    /// <summary>Shell type codes (GetShellType): floor 1, wall 2, footing 4.</summary>
    public enum enumShellType
    {
        Floor = 1,
        Wall = 2,
        Footing = 4
    }

    /// <summary>Shell element type used by the shell local-axis rule: slab 1, wall 2.</summary>
    public enum EType
    {
        Slab = 1,
        Wall = 2
    }

    /// <summary>
    /// Shell mesh type codes (GetShellMeshType). Walls use 0-2 (ShellWallMeshTypeKind: default,
    /// rectangular by line counts, by maximum size); floors and footings use 0, 3 and 4
    /// (ShellFloorMeshTypeKind: default, rectangular by line counts, cookie cut).
    /// </summary>
    public enum enumMeshType
    {
        Structural = 0,
        Spandrel2x2InSAP = 1,
        MaxDistance = 2,
        StructuralPlusAuxiliary = 3,
        SpandrelTo4x8InFEView = 4
    }

    /// <summary>Material type codes (StructuralMaterial.MType): steel 0, concrete 1.</summary>
    public enum CET
    {
        Steel = 0,
        Concrete = 1
    }

    /// <summary>Tension/compression-only frame flag (FrameTcFlags).</summary>
    public enum TcKind
    {
        None = 0,
        Tension = 1,
        Compression = 2
    }

    /// <summary>Period option of a seismic load pattern (TheselectedPeriod).</summary>
    public enum StructuralSelectedPeriod
    {
        Approximate = 1
    }

    /// <summary>Soil choice of the UBC 94 site coefficient (TheselectedCt): stiff soil is S2.</summary>
    public enum StructuralSelectedCt
    {
        Stiff_Soil = 2
    }

    /// <summary>Load case type codes (StructuralLoadCase.Type).</summary>
    public static class LoadCaseType
    {
        public const int Modal = 1;
        public const int Respons = 2;
    }

    /// <summary>Load case type codes (StructuralLoadCase.Type).</summary>
    public static class LoadsCaseType
    {
        public const int Modal = 1;
    }

    public static class AmsEnum
    {
        /// <summary>Switch state of the snap options (Snap.Enabled and the like).</summary>
        public enum OnOff
        {
            On = 1
        }
    }
}
