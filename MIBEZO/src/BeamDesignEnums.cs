using System;

namespace MIBEZO
{
    /// <summary>
    /// Bar shapes built by BeamBarShapeTemplates, in the order of its display names.
    /// </summary>
    public enum BeamBarShapeId
    {
        Straight,
        Z90,
        Z90Inv,
        CrankUp,
        CrankDown,
        UDown,
        UUp,
        Bridge,
        Trough
    }

    /// <summary>
    /// Where a beam check formula comes from: the live beam routine or the selected code's equations.
    /// </summary>
    public enum BeamFormulaSource
    {
        LiveEngine,
        CodeEquation
    }

    /// <summary>
    /// Failed beam checks of one span; None means the span passes.
    /// </summary>
    [Flags]
    public enum BeamDesignCheckFlags
    {
        None = 0,
        AsTopFail = 1,
        AsBotFail = 2,
        ShearFail = 4,
        SpacingTopFail = 8,
        SpacingBotFail = 16,
        CoverFail = 32,
        StirrupSpacingFail = 64,
        DeflectionFail = 128,
        CrackFail = 256
    }

    /// <summary>
    /// Failed column checks of one story; None means the story passes.
    /// </summary>
    [Flags]
    public enum ColumnDesignCheckFlags
    {
        None = 0,
        NoSection = 1,
        InteractionFail = 2,
        SectionKeptFail = 4,
        RhoMinFail = 8,
        RhoMaxFail = 16,
        SeismicTieFail = 32,
        SeismicAshFail = 64
    }
}
