/*
 * Property-bag classes for concrete section shapes (tee, box, cross, L, pipe, profile, rectangle,
 * circle and wall), edited in a Windows Forms PropertyGrid. The grid reads the Category,
 * DisplayName, Description and TypeConverter attributes to group, label and edit each field. None
 * of the classes sets defaults or checks values. Numbers start at zero, and reference fields such
 * as rebar groups and material names start null until the caller assigns them. The only computed
 * value is PipeBarSize.Area. The pipe rebar classes override ToString to supply the text shown on
 * their collapsed rows.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Drawing;

namespace MIBEZO
{
    /// <summary>
    /// Tee section: one flange and one web, each with its own rebar group. Unlike the box, cross
    /// and L grids it has no Cover property of its own.
    /// </summary>
    public class TeeSectionGrid
    {

        /// <summary>
        /// XCenter and YCenter are stored as given; the class does not use them in any calculation.
        /// </summary>
        [Category("Geometry")]
        [DisplayName("X Center (mm)")]
        public double XCenter { get; set; }

        [Category("Geometry")]
        [DisplayName("Y Center (mm)")]
        public double YCenter { get; set; }

        [Category("Geometry")]
        [DisplayName("Height (mm)")]
        public double Height { get; set; }

        [Category("Geometry")]
        [DisplayName("Width (mm)")]
        [Description("Flange width.")]
        public double Width { get; set; }

        [Category("Geometry")]
        [DisplayName("Flange Thickness (mm)")]
        public double FlangeThickness { get; set; }

        [Category("Geometry")]
        [DisplayName("Web Thickness (mm)")]
        public double WebThickness { get; set; }

        /// <summary>
        /// No converter is named on this property, so the grid falls back to whatever the
        /// SectionYesNo type itself declares.
        /// </summary>
        [Category("Rebar")]
        [DisplayName("Reinforcing")]
        public SectionYesNo Reinforcing { get; set; }

        [Category("Rebar")]
        [DisplayName("Concrete")]
        [TypeConverter(typeof(ConcreteMaterialConverter))]
        public string Concrete { get; set; }

        [Category("Rebar")]
        [DisplayName("Rebar Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string RebarMaterial { get; set; }

        [Category("Rebar")]
        [DisplayName("Tie Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string TieMaterial { get; set; }

        /// <summary>
        /// ExpandableObjectConverter lets the user open WebRebar and edit its public properties in
        /// place. The property starts null until an instance is assigned.
        /// </summary>
        [Category("Rebar")]
        [DisplayName("Web Rebar")]
        [Description("The web rebar size and spacing data.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SectionCageBars WebRebar { get; set; }

        [Category("Rebar")]
        [DisplayName("Flange Rebar")]
        [Description("The flange rebar size and spacing data.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SectionCageBars FlangeRebar { get; set; }

    }

    /// <summary>
    /// Box section with left and right webs and top and bottom flanges, each with its own rebar
    /// group. A single FlangeWidth and FlangeThickness apply to both flanges, one WebThickness
    /// applies to both webs, and one Cover applies throughout.
    /// </summary>
    public class BoxSectionGrid
    {

        [Category("Geometry")]
        [DisplayName("X Center (mm)")]
        public double XCenter { get; set; }

        [Category("Geometry")]
        [DisplayName("Y Center (mm)")]
        public double YCenter { get; set; }

        [Category("Geometry")]
        [DisplayName("Height (mm)")]
        public double Height { get; set; }

        [Category("Geometry")]
        [DisplayName("Flange Width (mm)")]
        public double FlangeWidth { get; set; }

        [Category("Geometry")]
        [DisplayName("Flange Thickness (mm)")]
        public double FlangeThickness { get; set; }

        [Category("Geometry")]
        [DisplayName("Web Thickness (mm)")]
        public double WebThickness { get; set; }

        [Category("Rebar")]
        [DisplayName("Reinforcing")]
        public SectionYesNo Reinforcing { get; set; }

        /// <summary>
        /// One clear cover value is shared by all four rebar groups below; none of them gets a
        /// separate cover here.
        /// </summary>
        [Category("Rebar")]
        [DisplayName("Clear cover (mm)")]
        public double Cover { get; set; }

        [Category("Rebar")]
        [DisplayName("Concrete")]
        [TypeConverter(typeof(ConcreteMaterialConverter))]
        public string Concrete { get; set; }

        [Category("Rebar")]
        [DisplayName("Rebar Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string RebarMaterial { get; set; }

        [Category("Rebar")]
        [DisplayName("Tie Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string TieMaterial { get; set; }

        [Category("Rebar")]
        [DisplayName("Left Web Rebar")]
        [Description("The left web rebar size and spacing data.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SectionCageBars LeftWebRebar { get; set; }

        [Category("Rebar")]
        [DisplayName("Right Web Rebar")]
        [Description("The right web rebar size and spacing data.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SectionCageBars RightWebRebar { get; set; }

        [Category("Rebar")]
        [DisplayName("Top Flange Rebar")]
        [Description("The top flange rebar size and spacing data.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SectionCageBars TopFlangeRebar { get; set; }

        [Category("Rebar")]
        [DisplayName("Bottom Flange Rebar")]
        [Description("The bottom flange rebar size and spacing data.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SectionCageBars BottomFlangeRebar { get; set; }

    }

    /// <summary>
    /// Cross-shaped section given by overall Height and Width plus the thickness of the leg in each
    /// of the 2 and 3 directions.
    /// </summary>
    public class CrossSectionGrid
    {

        [Category("Geometry")]
        [DisplayName("X Center (mm)")]
        public double XCenter { get; set; }

        [Category("Geometry")]
        [DisplayName("Y Center (mm)")]
        public double YCenter { get; set; }

        [Category("Geometry")]
        [DisplayName("Height (mm)")]
        public double Height { get; set; }

        [Category("Geometry")]
        [DisplayName("Width (mm)")]
        public double Width { get; set; }

        [Category("Geometry")]
        [DisplayName("Leg Dir2 Thickness (mm)")]
        public double LegDir2Thickness { get; set; }

        [Category("Geometry")]
        [DisplayName("Leg Dir3 Thickness (mm)")]
        public double LegDir3Thickness { get; set; }

        [Category("Rebar")]
        [DisplayName("Reinforcing")]
        public SectionYesNo Reinforcing { get; set; }

        [Category("Rebar")]
        [DisplayName("Clear cover (mm)")]
        public double Cover { get; set; }

        [Category("Rebar")]
        [DisplayName("Concrete")]
        [TypeConverter(typeof(ConcreteMaterialConverter))]
        public string Concrete { get; set; }

        [Category("Rebar")]
        [DisplayName("Rebar Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string RebarMaterial { get; set; }

        [Category("Rebar")]
        [DisplayName("Tie Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string TieMaterial { get; set; }

        [Category("Rebar")]
        [DisplayName("Rebar Dir2 Leg")]
        [Description("The rebar size and spacing data for the leg in the 2-direction.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SectionCageBars Dir2LegRebar { get; set; }

        /// <summary>
        /// Holds the rebar for the 3-direction leg, pairing with Dir2LegRebar; its property name
        /// and grid label say flange rather than Dir3.
        /// </summary>
        [Category("Rebar")]
        [DisplayName("Flange Rebar")]
        [Description("The rebar size and spacing data for the leg in the 3-direction.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SectionCageBars FlangeRebar { get; set; }

    }

    /// <summary>
    /// L section with the same geometry fields as the tee grid, plus a Cover value shared by its
    /// web and flange rebar groups.
    /// </summary>
    public class LSectionGrid
    {

        [Category("Geometry")]
        [DisplayName("X Center (mm)")]
        public double XCenter { get; set; }

        [Category("Geometry")]
        [DisplayName("Y Center (mm)")]
        public double YCenter { get; set; }

        [Category("Geometry")]
        [DisplayName("Height (mm)")]
        public double Height { get; set; }

        [Category("Geometry")]
        [DisplayName("Width (mm)")]
        public double Width { get; set; }

        [Category("Geometry")]
        [DisplayName("Flange Thickness (mm)")]
        public double FlangeThickness { get; set; }

        [Category("Geometry")]
        [DisplayName("Web Thickness (mm)")]
        public double WebThickness { get; set; }

        [Category("Rebar")]
        [DisplayName("Reinforcing")]
        public SectionYesNo Reinforcing { get; set; }

        [Category("Rebar")]
        [DisplayName("Clear cover (mm)")]
        public double Cover { get; set; }

        [Category("Rebar")]
        [DisplayName("Concrete")]
        [TypeConverter(typeof(ConcreteMaterialConverter))]
        public string Concrete { get; set; }

        [Category("Rebar")]
        [DisplayName("Rebar Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string RebarMaterial { get; set; }

        [Category("Rebar")]
        [DisplayName("Tie Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string TieMaterial { get; set; }

        [Category("Rebar")]
        [DisplayName("Web Rebar")]
        [Description("The web rebar size and spacing data.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SectionCageBars WebRebar { get; set; }

        [Category("Rebar")]
        [DisplayName("Flange Rebar")]
        [Description("The flange rebar size and spacing data.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SectionCageBars FlangeRebar { get; set; }

    }

    /// <summary>
    /// A bar diameter in whole millimetres together with its derived area. The class-level
    /// ExpandableObjectConverter makes it expandable wherever it appears, so BarSize on the pipe
    /// rebar classes opens to show Diameter and Area.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PipeBarSize
    {

        /// <summary>
        /// Leaves Diameter at 0, so Area reads 0.0 until a size is set.
        /// </summary>
        public PipeBarSize() { }

        /// <summary>
        /// Convenience constructor; Diameter is the only state, so this fully defines the bar.
        /// </summary>
        public PipeBarSize(int diameter) { Diameter = diameter; }

        /// <summary>
        /// RefreshProperties.All makes the grid re-read every property after Diameter is edited.
        /// Without it, the read-only Area row would keep showing the old value.
        /// </summary>
        [DisplayName("Diameter (mm)")]
        [RefreshProperties(RefreshProperties.All)]
        public int Diameter { get; set; }

        /// <summary>
        /// Has only a getter, so the grid shows it read-only. It is recomputed on every read rather
        /// than stored.
        /// </summary>
        [DisplayName("Area (cm²)")]
        public double Area
        {
            get
            {
                // Dividing by 20 halves the diameter and converts millimetres to centimetres in
                // one step. The 20.0 literal forces floating-point division, so the int Diameter
                // is not truncated. For a 20 mm bar, r = 1.0 cm.
                double r = Diameter / 20.0;
                // Rounded to one decimal for display. A 20 mm bar gives π × 1.0² ≈ 3.14, shown as
                // 3.1; a 16 mm bar gives π × 0.64 ≈ 2.01, shown as 2.0. A negative diameter
                // squares to the same area as its positive.
                return Math.Round(Math.PI * r * r, 1);
            }
        }

        /// <summary>
        /// The collapsed row shows only the bare diameter number, e.g. 20, with no unit.
        /// </summary>
        public override string ToString() { return Diameter.ToString(); }

    }

    /// <summary>
    /// Outer bar layer for a pipe section: bar count, tie bar, bar size and clear cover to the tie.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PipeOuterBars
    {

        /// <summary>
        /// NotifyParentProperty on each member makes an edit here also refresh the parent row. That
        /// keeps the summary text from ToString current after the count changes.
        /// </summary>
        [DisplayName("Number of Bars")]
        [NotifyParentProperty(true)]
        public int NumberOfBars { get; set; } 

        [DisplayName("Tie Bar")]
        [NotifyParentProperty(true)]
        public int TieBar { get; set; }

        /// <summary>
        /// TieBar is a plain int, while BarSize is a PipeBarSize object that starts null. Only
        /// BarSize offers an area readout.
        /// </summary>
        [DisplayName("Bar Size")]
        [NotifyParentProperty(true)]
        public PipeBarSize BarSize { get; set; } 
 
        [DisplayName("Clear Cover to Tie (mm)")]
        [NotifyParentProperty(true)]
        public double ClearCover { get; set; } 

        /// <summary>
        /// Summary for the collapsed row: NumberOfBars = 12 shows "12 bars", 0 shows "0 bars" and 1
        /// shows "1 bars".
        /// </summary>
        public override string ToString() { return NumberOfBars.ToString() + " bars"; }

    }

    /// <summary>
    /// Has the same fields as PipeOuterBars plus Rotation. The two are separate types with no
    /// shared base, so a change to one does not carry over to the other.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PipeInnerBars
    {

        [DisplayName("Number of Bars")]
        [NotifyParentProperty(true)]
        public int NumberOfBars { get; set; } 

        [DisplayName("Tie Bar")]
        [NotifyParentProperty(true)]
        public int TieBar { get; set; }

        [DisplayName("Bar Size")]
        [NotifyParentProperty(true)]
        public PipeBarSize BarSize { get; set; }

        [DisplayName("Clear Cover to Tie (mm)")]
        [NotifyParentProperty(true)]
        public double ClearCover { get; set; } 
 
        /// <summary>
        /// Stored exactly as entered, in degrees; nothing here wraps or limits it, so 370 and 10
        /// remain distinct values.
        /// </summary>
        [DisplayName("Rebar Rotation (deg)")]
        [NotifyParentProperty(true)]
        public double Rotation { get; set; }

        /// <summary>
        /// Same summary format as the outer bars, e.g. "8 bars".
        /// </summary>
        public override string ToString() { return NumberOfBars.ToString() + " bars"; }

    }

    /// <summary>
    /// Pipe section given by Diameter and Thickness. It uses the pipe-specific outer and inner bar
    /// classes instead of SectionCageBars, and keeps no section-level cover because each bar layer
    /// carries its own ClearCover.
    /// </summary>
    public class PipeSectionGrid
    {

        [Category("Geometry")]
        [DisplayName("X Center (mm)")]
        public double XCenter { get; set; }

        [Category("Geometry")]
        [DisplayName("Y Center (mm)")]
        public double YCenter { get; set; }

        [Category("Geometry")]
        [DisplayName("Diameter (mm)")]
        public double Diameter { get; set; }

        [Category("Geometry")]
        [DisplayName("Thickness (mm)")]
        public double Thickness { get; set; }

        [Category("Rebar")]
        [DisplayName("Reinforcing")]
        public SectionYesNo Reinforcing { get; set; }

        [Category("Rebar")]
        [DisplayName("Concrete")]
        [TypeConverter(typeof(ConcreteMaterialConverter))]
        public string Concrete { get; set; }

        [Category("Rebar")]
        [DisplayName("Rebar Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string RebarMaterial { get; set; }

        [Category("Rebar")]
        [DisplayName("Tie Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string TieMaterial { get; set; }

        /// <summary>
        /// PipeOuterBars already carries ExpandableObjectConverter at class level, so repeating it
        /// here gives the same behaviour.
        /// </summary>
        [Category("Rebar")]
        [DisplayName("Outer Rebar")]
        [Description("The outer rebar size and spacing data.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public PipeOuterBars OuterRebar { get; set; }

        [Category("Rebar")]
        [DisplayName("Inner Rebar")]
        [Description("The inner rebar size and spacing data.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public PipeInnerBars InnerRebar { get; set; }

    }

    /// <summary>
    /// Generic profile section selected by Kind. Its rebar is given as a bar size, a count per edge
    /// and tie data, all plain numbers, rather than as a SectionCageBars group.
    /// </summary>
    public class ProfileSectionGrid
    {

        /// <summary>
        /// Browsable(false) hides Kind from the grid, so it can only be set from code. The set of
        /// visible properties stays the same whatever its value.
        /// </summary>
        [Browsable(false)]
        public int Kind { get; set; }

        [Category("Geometry")]
        [DisplayName("X Center (mm)")]
        public double XCenter { get; set; }

        [Category("Geometry")]
        [DisplayName("Y Center (mm)")]
        public double YCenter { get; set; }

        [Category("Geometry")]
        [DisplayName("Width (mm)")]
        public double Width { get; set; }

        [Category("Geometry")]
        [DisplayName("Height (mm)")]
        public double Height { get; set; }

        [Category("Geometry")]
        [DisplayName("Thickness (mm)")]
        public double Thickness { get; set; }

        [Category("Geometry")]
        [DisplayName("Thickness 2 (mm)")]
        public double Thickness2 { get; set; }

        [Category("Rebar")]
        [DisplayName("Reinforcing")]
        public SectionYesNo Reinforcing { get; set; }

        [Category("Rebar")]
        [DisplayName("Clear cover (mm)")]
        public double Cover { get; set; }

        /// <summary>
        /// BarSize and TieBar are plain ints here, not PipeBarSize, so the grid shows no derived
        /// area for them.
        /// </summary>
        [Category("Rebar")]
        [DisplayName("Bar size")]
        public int BarSize { get; set; }

        [Category("Rebar")]
        [DisplayName("Bars per edge")]
        public int BarsPerEdge { get; set; }

        [Category("Rebar")]
        [DisplayName("Tie bar")]
        public int TieBar { get; set; }

        [Category("Rebar")]
        [DisplayName("Tie spacing (mm)")]
        public double TieSpacing { get; set; }

        [Category("Rebar")]
        [DisplayName("Concrete")]
        [TypeConverter(typeof(ConcreteMaterialConverter))]
        public string Concrete { get; set; }

        [Category("Rebar")]
        [DisplayName("Rebar Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string RebarMaterial { get; set; }

        [Category("Rebar")]
        [DisplayName("Tie Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string TieMaterial { get; set; }

    }

    /// <summary>
    /// Rectangle section with a separate clear cover for each side and one SectionCageBars group.
    /// Its display names carry no units, and its centre fields are named CenterX and CenterY rather
    /// than XCenter and YCenter.
    /// </summary>
    public class RectSectionGrid
    {

        [Category("Geometry")]
        [DisplayName("Width")]
        public double Width { get; set; }

        [Category("Geometry")]
        [DisplayName("Height")]
        public double Height { get; set; }

        [Category("Geometry")]
        [DisplayName("Center X")]
        public double CenterX { get; set; }

        [Category("Geometry")]
        [DisplayName("Center Y")]
        public double CenterY { get; set; }

        /// <summary>
        /// The four covers are independent values. Nothing here checks that covers on opposite
        /// sides still fit within Width or Height.
        /// </summary>
        [Category("Geometry")]
        [DisplayName("Cover Top")]
        public double CoverTop { get; set; }

        [Category("Geometry")]
        [DisplayName("Cover Right")]
        public double CoverRight { get; set; }

        [Category("Geometry")]
        [DisplayName("Cover Bottom")]
        public double CoverBottom { get; set; }

        [Category("Geometry")]
        [DisplayName("Cover Left")]

        public double CoverLeft { get; set; }
        [Category("Rebar")]
        [DisplayName("Reinforcing")]
        public SectionYesNo Reinforcing { get; set; }

        /// <summary>
        /// Tie spacing is kept on the section rather than inside the Bars group.
        /// </summary>
        [Category("Rebar")]
        [DisplayName("Tie spacing")]
        public double TieSpacing { get; set; }

        /// <summary>
        /// No TypeConverter is named on Bars, so whether it expands in the grid depends on
        /// attributes declared on the SectionCageBars type itself.
        /// </summary>
        [Category("Rebar")]
        [DisplayName("Bars")]
        public SectionCageBars Bars { get; set; }

        [Category("Rebar")]
        [DisplayName("Concrete")]
        [TypeConverter(typeof(ConcreteMaterialConverter))]
        public string Concrete { get; set; }

        [Category("Rebar")]
        [DisplayName("Rebar Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string RebarMaterial { get; set; }

        [Category("Rebar")]
        [DisplayName("Tie Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string TieMaterial { get; set; }

    }

    /// <summary>
    /// Solid circular section with one cover value and a bar count. Bar and tie diameters are plain
    /// ints rather than PipeBarSize, so no area is shown.
    /// </summary>
    public class CircleSectionGrid
    {

        [Category("Geometry")]
        [DisplayName("Diameter")]
        public double Diameter { get; set; }

        [Category("Geometry")]
        [DisplayName("Center X")]
        public double CenterX { get; set; }

        [Category("Geometry")]
        [DisplayName("Center Y")]
        public double CenterY { get; set; }

        [Category("Geometry")]
        [DisplayName("Cover")]
        public double Cover { get; set; }

        [Category("Rebar")]
        [DisplayName("Reinforcing")]
        public SectionYesNo Reinforcing { get; set; }

        /// <summary>
        /// The grid labels this "Bar size" while the code reads BarDiameter; tracing a value
        /// between the UI and code needs both names.
        /// </summary>
        [Category("Rebar")]
        [DisplayName("Bar size")]
        public int BarDiameter { get; set; }

        [Category("Rebar")]
        [DisplayName("Number of bars")]
        public int BarCount { get; set; }

        /// <summary>
        /// The grid labels this "Tie bar" while the code reads TieDiameter.
        /// </summary>
        [Category("Rebar")]
        [DisplayName("Tie bar")]
        public int TieDiameter { get; set; }

        [Category("Rebar")]
        [DisplayName("Tie spacing")]
        public double TieSpacing { get; set; }

        [Category("Rebar")]
        [DisplayName("Concrete")]
        [TypeConverter(typeof(ConcreteMaterialConverter))]
        public string Concrete { get; set; }

        [Category("Rebar")]
        [DisplayName("Rebar Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string RebarMaterial { get; set; }

        [Category("Rebar")]
        [DisplayName("Tie Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string TieMaterial { get; set; }

    }

    /// <summary>
    /// Wall section with a stem and left and right flanges. Each part has its own covers, a
    /// surrounded flag and a SectionCageBars group, and the materials apply to the whole wall.
    /// </summary>
    public class WallSectionGrid
    {

        [Category("Geometry")]
        [DisplayName("Center X")]
        public double CenterX { get; set; }

        [Category("Geometry")]
        [DisplayName("Center Y")]
        public double CenterY { get; set; }

        [Category("Geometry")]
        [DisplayName("Length")]
        public double Length { get; set; }

        [Category("Geometry")]
        [DisplayName("Stem width")]
        public double StemWidth { get; set; }

        /// <summary>
        /// Each flange has width, length and eccentricity stored independently. The class does not
        /// relate any of them to the stem's Length or StemWidth.
        /// </summary>
        [Category("Geometry")]
        [DisplayName("Left flange width")]
        public double LeftFlangeWidth { get; set; }

        [Category("Geometry")]
        [DisplayName("Left flange length")]
        public double LeftFlangeLength { get; set; }

        [Category("Geometry")]
        [DisplayName("Left flange eccentricity")]
        public double LeftFlangeEccen { get; set; }

        [Category("Geometry")]
        [DisplayName("Right flange width")]
        public double RightFlangeWidth { get; set; }

        [Category("Geometry")]
        [DisplayName("Right flange length")]
        public double RightFlangeLength { get; set; }

        [Category("Geometry")]
        [DisplayName("Right flange eccentricity")]
        public double RightFlangeEccen { get; set; }

        /// <summary>
        /// The cover values get their own Cover category in the grid, separate from Geometry and
        /// Rebar.
        /// </summary>
        [Category("Cover")]
        [DisplayName("Stem top")]
        public double StemCoverTop { get; set; }

        [Category("Cover")]
        [DisplayName("Stem right")]
        public double StemCoverRight { get; set; }

        [Category("Cover")]
        [DisplayName("Stem bottom")]
        public double StemCoverBottom { get; set; }

        [Category("Cover")]
        [DisplayName("Stem left")]
        public double StemCoverLeft { get; set; }

        /// <summary>
        /// LeftCover1 to LeftCover4 and RightCover1 to RightCover4 are numbered rather than named
        /// by side; the class does not say which face each number maps to.
        /// </summary>
        [Category("Cover")]
        [DisplayName("Left flange 1")]
        public double LeftCover1 { get; set; }

        [Category("Cover")]
        [DisplayName("Left flange 2")]
        public double LeftCover2 { get; set; }

        [Category("Cover")]
        [DisplayName("Left flange 3")]
        public double LeftCover3 { get; set; }

        [Category("Cover")]
        [DisplayName("Left flange 4")]
        public double LeftCover4 { get; set; }

        [Category("Cover")]
        [DisplayName("Right flange 1")]
        public double RightCover1 { get; set; }

        [Category("Cover")]
        [DisplayName("Right flange 2")]
        public double RightCover2 { get; set; }

        [Category("Cover")]
        [DisplayName("Right flange 3")]
        public double RightCover3 { get; set; }

        [Category("Cover")]
        [DisplayName("Right flange 4")]
        public double RightCover4 { get; set; }

        /// <summary>
        /// Reinforcing uses SectionYesNo, while the three surrounded flags below are plain bool,
        /// which the grid edits as True/False.
        /// </summary>
        [Category("Rebar")]
        [DisplayName("Reinforcing")]
        public SectionYesNo Reinforcing { get; set; }

        [Category("Rebar")]
        [DisplayName("Stem surrounded")]
        public bool StemSurrounded { get; set; }

        [Category("Rebar")]
        [DisplayName("Left flange surrounded")]
        public bool LeftSurrounded { get; set; }

        [Category("Rebar")]
        [DisplayName("Right flange surrounded")]
        public bool RightSurrounded { get; set; }

        /// <summary>
        /// StemBars, LeftBars and RightBars share the label "Bars" but sit in separate categories.
        /// In categorized view each appears under its own heading; in alphabetical view the three
        /// rows show the same label.
        /// </summary>
        [Category("Stem Rebar")]
        [DisplayName("Bars")]
        public SectionCageBars StemBars { get; set; }

        [Category("Left Flange Rebar")]
        [DisplayName("Bars")]
        public SectionCageBars LeftBars { get; set; }

        [Category("Right Flange Rebar")]
        [DisplayName("Bars")]
        public SectionCageBars RightBars { get; set; }

        /// <summary>
        /// One concrete, rebar material and tie material apply to the stem and both flanges
        /// together.
        /// </summary>
        [Category("Rebar")]
        [DisplayName("Concrete")]
        [TypeConverter(typeof(ConcreteMaterialConverter))]
        public string Concrete { get; set; }

        [Category("Rebar")]
        [DisplayName("Rebar Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string RebarMaterial { get; set; }

        [Category("Rebar")]
        [DisplayName("Tie Material")]
        [TypeConverter(typeof(SteelMaterialConverter))]
        public string TieMaterial { get; set; }

    }

}
