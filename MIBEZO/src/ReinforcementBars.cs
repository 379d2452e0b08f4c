namespace MIBEZO
{
    /// <summary>
    /// One longitudinal bar group of the beam designer: a polyline of PointNumbers points (X along
    /// the beam, Y across, Z up; metres) with its kind (1 top, 2 bottom, ...), diameter (mm) and
    /// count. Arrays are used 1-based; PartLength[i] is the length of segment i and Angel[1..2] the
    /// end hook angles in degrees.
    /// </summary>
    public class ReinforcementBars
    {
        /// <summary>
        /// Point slots: BeamBentBarGeometry builds at most MaxPoints points; the rest is headroom
        /// for bars read back from older project files.
        /// </summary>
        public const int PointSlots = 51;

        public int Kind;
        public int Diameter;
        public int Number;
        public int Level;
        public int InSpan;
        public int Selected;
        public int PointNumbers;
        public double[] PointXR = new double[PointSlots];
        public double[] PointYR = new double[PointSlots];
        public double[] PointZR = new double[PointSlots];
        public double[] PartLength = new double[PointSlots];
        public double[] Angel = new double[3];
    }

    /// <summary>
    /// One drawn bar of a longitudinal bar group (the "D" copies shown in the section and 3-D
    /// views); InGroup is the index of the ReinforcementBars group it belongs to.
    /// </summary>
    public class ReinforcementBarsD
    {
        public int Kind;
        public int InGroup;
        public int Diameter;
        public int Selected;
        public int PointNumbers;
        public double[] PointXR = new double[ReinforcementBars.PointSlots];
        public double[] PointYR = new double[ReinforcementBars.PointSlots];
        public double[] PointZR = new double[ReinforcementBars.PointSlots];
    }
}
