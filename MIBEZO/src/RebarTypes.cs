/*
 * Data carriers for reinforcement: bar groups and stirrups for beams and columns, longitudinal and
 * step bars for stairs, and per-story schedules and bar paths for shear wall piers. Settings for
 * wall design are held here as well. Beam and column records hold spans, supports and drawn bar
 * paths as lists, and shear wall piers hold stories, each with its own schedule and paths. Lists
 * are created with their objects and have no setter, so they are never null and are filled in
 * place. Defaults give a starting wall or design setting; no type computes or checks its values.
 */
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Base for shear groups, so a RebarShearGroup can be used wherever a RebarBarGroup is
    /// expected; Count and DiameterMm are plain ints with no range check.
    /// </summary>
    public class RebarBarGroup
    {
        public int Count { get; set; }
        public int DiameterMm { get; set; }
        public int Kind { get; set; }
    }

    /// <summary>
    /// Adds only a spacing, so a group of 2 bars of 10 at SpacingMm 150 is three separate ints.
    /// </summary>
    public sealed class RebarShearGroup : RebarBarGroup
    {
        public int SpacingMm { get; set; }
    }

    public sealed class RebarPoint3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>
    /// A drawn bar as an ordered point path; Kind, Level and SpanIndex are ints that nothing checks
    /// against any span list.
    /// </summary>
    public sealed class RebarPathBar
    {
        public List<RebarPoint3D> Points { get; } = new List<RebarPoint3D>();
        public int Kind { get; set; }
        public int DiameterMm { get; set; }
        public int Count { get; set; }
        public int Level { get; set; }
        public int SpanIndex { get; set; }
    }

    /// <summary>
    /// Located by SpanIndex, GroupIndex, SubGroupIndex and Ordinal together, and nothing checks
    /// that a combination is unique.
    /// </summary>
    public sealed class RebarStirrup
    {
        public List<RebarPoint3D> Points { get; } = new List<RebarPoint3D>();
        public int SpanIndex { get; set; }
        public int GroupIndex { get; set; }
        public int SubGroupIndex { get; set; }
        public int Ordinal { get; set; }
        public int DiameterMm { get; set; }
    }

    /// <summary>
    /// The four face covers are held separately, and FrameIndices holds plain frame index numbers.
    /// </summary>
    public sealed class BeamSpanRebar
    {
        public double Length { get; set; }
        public int SectionIndex { get; set; }
        public double CoverTop { get; set; }
        public double CoverBottom { get; set; }
        public double CoverLeft { get; set; }
        public double CoverRight { get; set; }
        public List<RebarBarGroup> TopBars { get; } = new List<RebarBarGroup>();
        public List<RebarBarGroup> BottomBars { get; } = new List<RebarBarGroup>();
        public List<RebarShearGroup> ShearBars { get; } = new List<RebarShearGroup>();
        public List<int> FrameIndices { get; } = new List<int>();
    }

    /// <summary>
    /// Shear groups are split into left and right lists, while top and bottom groups are single
    /// lists.
    /// </summary>
    public sealed class BeamSupportRebar
    {
        public int SupportNumber { get; set; }
        public double Width { get; set; }
        public List<RebarBarGroup> TopBars { get; } = new List<RebarBarGroup>();
        public List<RebarBarGroup> BottomBars { get; } = new List<RebarBarGroup>();
        public List<RebarShearGroup> ShearBarsLeft { get; } = new List<RebarShearGroup>();
        public List<RebarShearGroup> ShearBarsRight { get; } = new List<RebarShearGroup>();
    }

    /// <summary>
    /// Spans and Supports are independent lists, and no rule links their counts.
    /// </summary>
    public sealed class BeamRebarData
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public int SectionIndex { get; set; }
        public List<BeamSpanRebar> Spans { get; } = new List<BeamSpanRebar>();
        public List<BeamSupportRebar> Supports { get; } = new List<BeamSupportRebar>();
        public List<RebarStirrup> Stirrups { get; } = new List<RebarStirrup>();
        public List<RebarPathBar> DetailedBars { get; } = new List<RebarPathBar>();
    }

    /// <summary>
    /// A bar position in the section plane with its own diameter, material index and end condition,
    /// so bars in one span can differ.
    /// </summary>
    public sealed class ColumnBar
    {
        public double X { get; set; }
        public double Y { get; set; }
        public int DiameterMm { get; set; }
        public int MaterialIndex { get; set; }
        public int EndCondition { get; set; }
    }

    public sealed class ColumnTie
    {
        public List<RebarPoint3D> Points { get; } = new List<RebarPoint3D>();
    }

    /// <summary>
    /// BarsArea, BarsRatio and BarsSpacing are stored, not computed from Bars, so they go stale if
    /// Bars changes; tie spacings and zones come in top, middle and bottom triples.
    /// </summary>
    public sealed class ColumnSpanRebar
    {
        public double Length { get; set; }
        public int SectionIndex { get; set; }
        public double Cover { get; set; }
        public int BarsDiameterMm { get; set; }
        public int CornerBarsDiameterMm { get; set; }
        public double BarsArea { get; set; }
        public double BarsRatio { get; set; }
        public double BarsSpacing { get; set; }
        public int TieDiameterMm { get; set; }
        public double TieSpacingTop { get; set; }
        public double TieSpacingMiddle { get; set; }
        public double TieSpacingBottom { get; set; }
        public double TieZoneTop { get; set; }
        public double TieZoneMiddle { get; set; }
        public double TieZoneBottom { get; set; }
        public List<int> FrameIndices { get; } = new List<int>();
        public List<ColumnBar> Bars { get; } = new List<ColumnBar>();
        public List<ColumnTie> Ties { get; } = new List<ColumnTie>();
    }

    public sealed class ColumnRebarData
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public int Location { get; set; }
        public int Style { get; set; }
        public List<ColumnSpanRebar> Spans { get; } = new List<ColumnSpanRebar>();
        public List<RebarStirrup> Stirrups { get; } = new List<RebarStirrup>();
    }

    /// <summary>
    /// DiameterMm is a double here, unlike the int diameters of beam and column bars.
    /// </summary>
    public sealed class StairLongBar
    {
        public int Type { get; set; }
        public double DiameterMm { get; set; }
        public int Count { get; set; }
        public List<RebarPoint3D> Path { get; } = new List<RebarPoint3D>();
    }

    public sealed class StairStepBar
    {
        public double DiameterMm { get; set; }
        public double ShearDiameterMm { get; set; }
        public List<RebarPoint3D> Path { get; } = new List<RebarPoint3D>();
    }

    /// <summary>
    /// Bar counts and diameters are summary values held beside the LongitudinalBars and StepBars
    /// lists, and nothing keeps them in step.
    /// </summary>
    public sealed class StairRebarData
    {
        public int StairIndex { get; set; }
        public int TopBarCount { get; set; }
        public int BottomBarCount { get; set; }
        public double TopDiameterMm { get; set; }
        public double BottomDiameterMm { get; set; }
        public double StepBarDiameterMm { get; set; }
        public double StepBarShearDiameterMm { get; set; }
        public int StepBarsPerMetre { get; set; }
        public List<StairLongBar> LongitudinalBars { get; } = new List<StairLongBar>();
        public List<StairStepBar> StepBars { get; } = new List<StairStepBar>();
    }

    public sealed class ShearWallBarItemInfo
    {
        public string Mark { get; set; }
        public string Desc { get; set; }
        public string Shape { get; set; }
        public int Dia { get; set; }
        public int Count { get; set; }
        public double LengthMm { get; set; }
    }

    /// <summary>
    /// Kind and Story are plain ints, so Story links a path to a ShearWallStoryRebar only by value.
    /// </summary>
    public sealed class ShearWallRebarPathInfo
    {
        public int Kind { get; set; }
        public List<RebarPoint3D> Points { get; } = new List<RebarPoint3D>();
        public double DiaM { get; set; }
        public int Story { get; set; }
    }

    /// <summary>
    /// ZLo and ZHi bound the story. Defaults give two curtains, vertical bars 12 at 200, horizontal
    /// bars 10 at 200, boundary bars 16, ties 10 at 100 with two legs each way, and cover 40.
    /// </summary>
    public sealed class ShearWallStoryRebar
    {
        public int Story { get; set; }
        public string Name { get; set; }
        public double ZLo { get; set; }
        public double ZHi { get; set; }
        public bool First { get; set; }
        public bool Top { get; set; }
        public bool Edited { get; set; }
        public double BeLen { get; set; }
        public int BeBars { get; set; }
        public int Curtains { get; set; } = 2;
        public double DiaV { get; set; } = 12;
        public double SpV { get; set; } = 200;
        public double DiaH { get; set; } = 10;
        public double SpH { get; set; } = 200;
        public double BeDia { get; set; } = 16;
        public double TieDia { get; set; } = 10;
        public double TieSp { get; set; } = 100;
        public int TieLegsAcross { get; set; } = 2;
        public int TieLegsAlong { get; set; } = 2;
        public double Cover { get; set; } = 40;
        public List<ShearWallBarItemInfo> Schedule { get; } = new List<ShearWallBarItemInfo>();
        public List<ShearWallRebarPathInfo> Paths { get; } = new List<ShearWallRebarPathInfo>();
    }

    /// <summary>
    /// Material defaults are 30, 420, 420 and 200000 for Fc, Fy, Fyt and Es; ZBot and ZTop hold the
    /// overall range, and Stories holds the per-story data.
    /// </summary>
    public sealed class ShearWallPierRebarData
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public double LwMm { get; set; }
        public double TMm { get; set; }
        public double HwMm { get; set; }
        public int MaterialIndex { get; set; }
        public string Source { get; set; }
        public double ZBot { get; set; }
        public double ZTop { get; set; }
        public double Fc { get; set; } = 30;
        public double Fy { get; set; } = 420;
        public double Fyt { get; set; } = 420;
        public double Es { get; set; } = 200000;
        public List<ShearWallStoryRebar> Stories { get; } = new List<ShearWallStoryRebar>();
    }

    /// <summary>
    /// Defaults set the shear, compression and tension factors to 0.75, 0.65 and 0.9.
    /// BoundaryStressOff 0.15 starts below BoundaryStressLimit 0.2, though nothing enforces that
    /// order, and both overrides start at 0.
    /// </summary>
    public sealed class ShearWallDesignSettingsInfo
    {
        public int Mode { get; set; }
        public double DriftRatio { get; set; }
        public double FcOverride { get; set; }
        public double FyOverride { get; set; }
        public double PhiShear { get; set; } = 0.75;
        public double PhiComp { get; set; } = 0.65;
        public double PhiTens { get; set; } = 0.9;
        public double DistRhoMax { get; set; } = 0.01;
        public double BeRatioMax { get; set; } = 0.04;
        public double BeLenFactor { get; set; } = 0.15;
        public double BoundaryStressLimit { get; set; } = 0.2;
        public double BoundaryStressOff { get; set; } = 0.15;
        public double Lambda { get; set; } = 1.0;
        public double AutoCover { get; set; } = 40;
        public double AutoDiaV { get; set; } = 12;
        public double AutoDiaH { get; set; } = 10;
        public double AutoDiaBe { get; set; } = 20;
        public double AutoDiaTie { get; set; } = 10;
        public double AutoSpStep { get; set; } = 25;
        public double AutoSpMin { get; set; } = 100;
        public double AutoTieStep { get; set; } = 5;
        public bool AutoExposed { get; set; } = true;
    }
}
