namespace MIBEZO
{
    /// <summary>
    /// Geometry for a numeric frame-property modifier, in the display length unit.
    /// Meaning of the fields depends on <see cref="FrameSectionKind"/>:
    ///
    ///   Rect     Depth = t3, Width = t2
    ///   Circle   Depth = diameter
    ///   Pipe     Depth = outside diameter, WallThickness = wall
    ///   Tube     Depth = t3, Width = t2, WallThickness = wall
    ///   Angle    Depth = leg vertical, Width = leg horizontal, WallThickness = thickness
    ///   Channel  Depth = t3, Width = flange width, FlangeThickness, WebThickness
    ///   Tee      Depth = t3, Width = flange width, BottomFlangeWidth,
    ///            FlangeThickness, WebThickness
    ///   DbChannel  Depth = t3, Width = flange width, FlangeThickness, WebThickness, Gap
    ///   I          Depth = t3, Width = top flange width,
    ///              BottomFlangeWidth = bottom flange width,
    ///              FlangeThickness = top flange thickness,
    ///              BottomFlangeThickness = bottom flange thickness, WebThickness
    /// </summary>
    public sealed class FrameSectionDimensions
    {
        /// <summary>Depth / 3-direction dimension (t3, diameter, or OD).</summary>
        public double Depth { get; set; }

        /// <summary>Width / 2-direction dimension.</summary>
        public double Width { get; set; }

        /// <summary>Top flange thickness for the flanged shapes.</summary>
        public double FlangeThickness { get; set; }

        /// <summary>Web thickness for the flanged shapes.</summary>
        public double WebThickness { get; set; }

        /// <summary>Wall thickness for pipe / tube / angle.</summary>
        public double WallThickness { get; set; }

        /// <summary>Bottom flange width (Tee / I).</summary>
        public double BottomFlangeWidth { get; set; }

        /// <summary>Bottom flange thickness (I).</summary>
        public double BottomFlangeThickness { get; set; }

        /// <summary>Gap between back-to-back channels (ETABS Tw).</summary>
        public double Gap { get; set; }

        /// <summary>
        /// Every field defaults to 0. A field that does not apply to a kind stays 0.
        /// </summary>
        public FrameSectionDimensions() { }

        public static FrameSectionDimensions Rect(double depth, double width)
        {
            // Both sides go in as given, with Depth holding t3 and Width holding t2. No range
            // check is done here.
            return new FrameSectionDimensions { Depth = depth, Width = width };
        }

        public static FrameSectionDimensions Circle(double diameter)
        {
            // Only Depth is set. A circle has no separate width.
            return new FrameSectionDimensions { Depth = diameter };
        }

        public static FrameSectionDimensions Pipe(double outsideDiameter, double wall)
        {
            // Wall thickness is stored separately from the outside diameter.
            return new FrameSectionDimensions { Depth = outsideDiameter, WallThickness = wall };
        }

        public static FrameSectionDimensions Tube(double depth, double width, double wall)
        {
            // A tube uses WallThickness rather than the flange and web fields.
            return new FrameSectionDimensions { Depth = depth, Width = width, WallThickness = wall };
        }

        public static FrameSectionDimensions Angle(double legVertical, double legHorizontal, double thickness)
        {
            // The vertical leg goes to Depth and the horizontal leg to Width. The thickness shares
            // WallThickness with the pipe and tube kinds.
            return new FrameSectionDimensions { Depth = legVertical, Width = legHorizontal, WallThickness = thickness };
        }

        public static FrameSectionDimensions Flanged(double depth, double flangeWidth, double flangeThickness, double webThickness)
        {
            return new FrameSectionDimensions
            {
                Depth = depth,
                Width = flangeWidth,
                FlangeThickness = flangeThickness,
                WebThickness = webThickness
            };
        }
    }
}
