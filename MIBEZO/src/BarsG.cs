namespace MIBEZO
{
    /// <summary>
    /// Drawing cache for one single bar of the section designer. Fields ending in R hold real
    /// coordinates and those ending in 2D hold screen positions. The In... fields name the bar
    /// group, edge, rectangle or circle the bar belongs to (0 for a free bar).
    /// </summary>
    public class BarsG
    {
        public double XR; public double YR; public double ZR; public float X2D; public float Y2D; public float D2D;
        public float Scale; public int Type; public int InLine; public int InED; public int InREC; public int InCircle; public int Corner;
        public int Selected;
        // The one property the bar's property grid shows.
        [LangDisplayName("Diameter (mm)", "القطر (مم)", "Диаметр (мм)")]
        public double DR { get; set; }
    }
    /// <summary>
    /// Rectangular shape of the section designer. The edge arrays hold 5 entries; edges 1 to 4 run
    /// clockwise from the top. ApplyedToRecBars is the bar group drawn in it.
    /// </summary>
    public class RecShapesG
    {
        public float Scale; public float RotationAngle; public int HasReinforcment; public int ApplyedToRecBars; public double Width; public double Height;
        public double CenterX; public double CenterY; public double CenterZ; public float CenterX2D; public float CenterY2D;
        public double[] EDCoverR = new double[5]; public int[] EDSelected = new int[5];
        public double[] EDX1R = new double[5]; public double[] EDY1R = new double[5]; public double[] EDZ1R = new double[5];
        public double[] EDX2R = new double[5]; public double[] EDY2R = new double[5]; public double[] EDZ2R = new double[5];
        public float[] EDX12D = new float[5]; public float[] EDY12D = new float[5]; public float[] EDX22D = new float[5]; public float[] EDY22D = new float[5];
    }
    /// <summary>
    /// Flanged wall (stem with a flange at each end) of the section designer. The outline has
    /// twelve corners in slots 1 to 12; ApplyedToRecBars holds the bar groups of the stem (1) and
    /// of the left (2) and right (3) flanges. The cover fields are per edge of the stem (ED1..4)
    /// and of the left (L) and right (R) flanges.
    /// </summary>
    public class FlangedWallsG
    {
        public float Scale; public float RotationAngle; public int HasReinforcment; public int Selected; public double CenterX; public double CenterY;
        public float CenterX2D; public float CenterY2D; public double Length; public double StemWidth; public double LeftFlangWidth; public double LeftFlangLength;
        public double RightFlangWidth; public double RightFlangLength; public double LeftFlangEccen; public double RightFlangEccen;
        public int StemSurrounded; public int LeftFlangSurrounded; public int RightFlangSurrounded;
        public double ED1CoverR; public double ED2CoverR; public double ED3CoverR; public double ED4CoverR;
        public double ED1LCoverR; public double ED2LCoverR; public double ED3LCoverR; public double ED4LCoverR;
        public double ED1RCoverR; public double ED2RCoverR; public double ED3RCoverR; public double ED4RCoverR;
        public int[] ApplyedToRecBars = new int[4];
        public double[] PointXReal = new double[13]; public double[] PointYReal = new double[13]; public float[] PointX2D = new float[13]; public float[] PointY2D = new float[13];
    }
}
