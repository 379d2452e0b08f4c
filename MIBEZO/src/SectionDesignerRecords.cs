namespace MIBEZO
{
    // Working records of the section designer document (SectionDesignerDocument). They mirror the
    // stored StructuralSectionDesigner draft; fields ending in R hold real coordinates (mm). All
    // arrays are used 1-based, so each has one slot more than its entries.

    /// <summary>
    /// One bar. InLine/InED/InREC/InCircle name the group that placed it (0 = none), Type the kind
    /// of group and Corner the corner it sits in.
    /// </summary>
    public class Bars
    {
        public double XR;
        public double YR;
        public double DR;
        public int Material;
        public int InLine;
        public int Type;
        public int InED;
        public int InREC;
        public int Corner;
        public int InCircle;
        public int Selected;
    }

    /// <summary>
    /// A straight run of BarsNumbers bars from (X1R, Y1R) to (X2R, Y2R).
    /// </summary>
    public class LineBars
    {
        public double X1R;
        public double Y1R;
        public double X2R;
        public double Y2R;
        public double DR;
        public double Distance;
        public int BarsNumbers;
        public int Material;
    }

    /// <summary>
    /// A clip (cross tie) from (X1R, Y1R) to (X2R, Y2R); DR1 and DR2 are the bars it hooks around.
    /// </summary>
    public class Clips
    {
        public double X1R;
        public double Y1R;
        public double X2R;
        public double Y2R;
        public double DR;
        public double DR1;
        public double DR2;
        public int Type;
    }

    /// <summary>
    /// A rectangular tie with bars along its four edges (1 top, 2 right, 3 bottom, 4 left).
    /// </summary>
    public class RecLineBars
    {
        public int InRecShape;
        public int InFlangedWallShape;
        public int InTeeShape;
        public double Width;
        public double Height;
        public double CenterX;
        public double CenterY;
        public int TIEDR;
        public double TIESh;
        public int Material;
        public double[] EDX1R = new double[5];
        public double[] EDY1R = new double[5];
        public double[] EDX2R = new double[5];
        public double[] EDY2R = new double[5];
        public int[] EDBarsNumbers = new int[5];
        public int[] EDDR = new int[5];
        public double[] EDDistance = new double[5];
        public int[] CORDR = new int[5];
    }

    /// <summary>
    /// A rectangular concrete shape with its four edges (1 top, 2 right, 3 bottom, 4 left) and their
    /// covers.
    /// </summary>
    public class RecShapes
    {
        public int ApplyedToRecBars;
        public int HasReinforcment;
        public double Width;
        public double Height;
        public double CenterX;
        public double CenterY;
        public int ConcreteMaterial;
        public int SteelMaterial;
        public int SteelMaterial2;
        public double[] EDX1R = new double[5];
        public double[] EDY1R = new double[5];
        public double[] EDX2R = new double[5];
        public double[] EDY2R = new double[5];
        public double[] EDCoverR = new double[5];
    }

    /// <summary>
    /// A circular tie with BarsNumbers bars on it; the outline points are 1..32. The 2D fields
    /// are the screen positions the section designer's renderer writes.
    /// </summary>
    public class CircleLineBars
    {
        public float CenterX2D;
        public float CenterY2D;
        public float[] PointX2D = new float[34];
        public float[] PointY2D = new float[34];
        public int Selected;
        public int InCircleShape;
        public double Diameter;
        public double CenterX;
        public double CenterY;
        public int BarsNumbers;
        public int DR;
        public int TIEDR;
        public double TIESh;
        public int Material;
        public double[] PointXR = new double[34];
        public double[] PointYR = new double[34];
    }

    /// <summary>
    /// A circular concrete shape; the outline points are 1..32.
    /// </summary>
    public class CircleShapes
    {
        public int ApplyedToCircleBars;
        public int HasReinforcment;
        public double Diameter;
        public double CenterX;
        public double CenterY;
        public double CoverR;
        public int ConcreteMaterial;
        public int SteelMaterial;
        public int SteelMaterial2;
        public double[] PointXR = new double[34];
        public double[] PointYR = new double[34];
    }

    /// <summary>
    /// A tee concrete shape; the outline points are 1..8 and ApplyedToRecBars 1..2.
    /// </summary>
    public class TeeShapes
    {
        public int HasReinforcment;
        public int[] ApplyedToRecBars = new int[4];
        public double CenterX;
        public double CenterY;
        public double Height;
        public double FlangWidth;
        public double FlangThickness;
        public double WebThickness;
        public double ED1CoverR;
        public double ED2CoverR;
        public double ED3CoverR;
        public double ED4CoverR;
        public double ED1cCoverR;
        public double ED2cCoverR;
        public double ED3cCoverR;
        public double ED4cCoverR;
        public int ConcreteMaterial;
        public int SteelMaterial;
        public int SteelMaterial2;
        public double[] PointXReal = new double[9];
        public double[] PointYReal = new double[9];
    }

    /// <summary>
    /// A flanged wall concrete shape (stem with a flange at each end); the outline points are 1..12
    /// and ApplyedToRecBars 1..3.
    /// </summary>
    public class FlangedWalls
    {
        public int HasReinforcment;
        public int[] ApplyedToRecBars = new int[4];
        public double CenterX;
        public double CenterY;
        public double Length;
        public double StemWidth;
        public double LeftFlangWidth;
        public double LeftFlangLength;
        public double RightFlangWidth;
        public double RightFlangLength;
        public double LeftFlangEccen;
        public double RightFlangEccen;
        public double ED1CoverR;
        public double ED2CoverR;
        public double ED3CoverR;
        public double ED4CoverR;
        public double ED1LCoverR;
        public double ED2LCoverR;
        public double ED3LCoverR;
        public double ED4LCoverR;
        public double ED1RCoverR;
        public double ED2RCoverR;
        public double ED3RCoverR;
        public double ED4RCoverR;
        public int ConcreteMaterial;
        public int SteelMaterial;
        public int SteelMaterial2;
        public double[] PointXReal = new double[13];
        public double[] PointYReal = new double[13];
    }
}
