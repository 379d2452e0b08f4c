/*
 * Data carriers for the architectural model. They cover layered wall and roof sections, and walls,
 * roofs, stairs and railings given as point lists. Door, window and opening types are placed into
 * walls by hosted openings. Records refer to one another by integer indexes rather than object
 * references, and flags such as Visible, Inversed or Structural are ints, not bools. Every list is
 * created with its object and has no setter, so callers fill it in place. The types only hold
 * values; nothing checks ranges or keeps derived values in step.
 */
using System.Collections.Generic;

namespace MIBEZO
{
    public sealed class ArchLayerInfo
    {
        public string Function { get; set; }
        public int MaterialIndex { get; set; }
        public double Thickness { get; set; }
        public int Structural { get; set; }
    }

    /// <summary>
    /// TotalThickness is stored, not summed from Layers, so editing Layers does not change it.
    /// </summary>
    public sealed class ArchWallSectionInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public double Height { get; set; }
        public double Weight { get; set; }
        public double TotalThickness { get; set; }
        public List<ArchLayerInfo> Layers { get; } = new List<ArchLayerInfo>();
    }

    public sealed class ArchPoint3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>
    /// SectionIndex and Inversed are plain ints, with no check tying them to an existing section or
    /// to 0 and 1.
    /// </summary>
    public sealed class ArchWallInfo
    {
        public List<ArchPoint3D> Points { get; } = new List<ArchPoint3D>();
        public int Index { get; set; }
        public int SectionIndex { get; set; }
        public int Inversed { get; set; }
        public int Visible { get; set; }
    }

    public sealed class ArchDoorTypeInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Thickness { get; set; }
        public double Depth { get; set; }
        public double SwingDegrees { get; set; }
        public int LeafCount { get; set; }
    }

    public sealed class ArchWindowTypeInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Thickness { get; set; }
        public double Depth { get; set; }
        public double SillHeight { get; set; }
        public int Shape { get; set; }
    }

    public sealed class ArchOpeningTypeInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double SillHeight { get; set; }
        public double Depth { get; set; }
    }

    /// <summary>
    /// Placed by TypeIndex and WallIndex with OffsetAlong along the wall; its own SillHeight is
    /// kept apart from the type's SillHeight.
    /// </summary>
    public sealed class ArchHostedOpeningInfo
    {
        public int Index { get; set; }
        public int TypeIndex { get; set; }
        public int WallIndex { get; set; }
        public double OffsetAlong { get; set; }
        public double SillHeight { get; set; }
        public int SwingSide { get; set; }
        public int SwingOut { get; set; }
        public int Visible { get; set; }
    }

    public sealed class RoofSectionInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public double TotalThickness { get; set; }
        public List<ArchLayerInfo> Layers { get; } = new List<ArchLayerInfo>();
    }

    /// <summary>
    /// DefinesSlope is an int flag, and SlopeDegrees is held even when the flag is 0.
    /// </summary>
    public sealed class RoofEdgeInfo
    {
        public int DefinesSlope { get; set; }
        public double SlopeDegrees { get; set; }
        public double RelativeHeight { get; set; }
    }

    /// <summary>
    /// Points and Edges are separate lists, and nothing makes their counts match.
    /// </summary>
    public sealed class RoofInfo
    {
        public List<ArchPoint3D> Points { get; } = new List<ArchPoint3D>();
        public List<RoofEdgeInfo> Edges { get; } = new List<RoofEdgeInfo>();
        public int Index { get; set; }
        public int SectionIndex { get; set; }
        public double BaseLevel { get; set; }
        public int ReferenceStory { get; set; }
        public double LevelOffset { get; set; }
        public double FootprintOffset { get; set; }
        public int Visible { get; set; }
    }

    /// <summary>
    /// StepsNumber, StepHeight and Height are independent fields, so 10 steps of 0.15 are not
    /// checked against a Height of 1.5.
    /// </summary>
    public sealed class StairInfo
    {
        public List<ArchPoint3D> Points { get; } = new List<ArchPoint3D>();
        public int Index { get; set; }
        public string Name { get; set; }
        public int SectionIndex { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public int StepsNumber { get; set; }
        public double StepHeight { get; set; }
        public double StepWidth { get; set; }
        public int PickPoint { get; set; }
        public int Visible { get; set; }
    }

    /// <summary>
    /// Defaults apply to a newly built object: three horizontal rails with infill running from rail
    /// 1 to rail 3, and HasMidRail set to 1.
    /// </summary>
    public sealed class RailingTypeInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public double Height { get; set; } = 1.0;
        public double PostSpacing { get; set; } = 1.0;
        public double PostSize { get; set; } = 0.040;
        public double RailSize { get; set; } = 0.030;
        public double BarSize { get; set; } = 0.012;
        public double BottomRailZ { get; set; } = 0.05;
        public int InfillKind { get; set; }
        public double InfillSpacing { get; set; } = 0.12;
        public int HasMidRail { get; set; } = 1;
        public int HorizontalRailCount { get; set; } = 3;
        public int InfillFromRail { get; set; } = 1;
        public int InfillToRail { get; set; } = 3;
    }

    /// <summary>
    /// Carries its own Height and PostSpacing, both defaulting to 1.0 like the type's, and nothing
    /// copies one to the other.
    /// </summary>
    public sealed class RailingInfo
    {
        public List<ArchPoint3D> Points { get; } = new List<ArchPoint3D>();
        public int Index { get; set; }
        public int TypeIndex { get; set; }
        public double Offset { get; set; }
        public int Story { get; set; }
        public int HostKind { get; set; }
        public int HostIndex { get; set; }
        public int HostEdge { get; set; }
        public int Visible { get; set; }
        public double Height { get; set; } = 1.0;
        public double PostSpacing { get; set; } = 1.0;
    }
}
