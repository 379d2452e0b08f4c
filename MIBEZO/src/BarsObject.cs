/*
 * Holds one bar's data as plain public fields: a point count, a diameter in double and in float,
 * real coordinates in double, and 2D coordinates in float.
 */
namespace MIBEZO
{
    public class BarsObject
    {
        public int PointsNumber;
        public double Diameter;
        public float Diameter2D;
        /// <summary>
        /// Each coordinate array is preallocated with 100 entries, which caps the points per bar
        /// unless an array is replaced.
        /// </summary>
        public double[] XR = new double[100];
        public double[] YR = new double[100];
        public double[] ZR = new double[100];
        public float[] X2D = new float[100];
        public float[] Y2D = new float[100];
        public float[] Z2D = new float[100];
        public int Selected;
        public int Type;
        public float Scale;
    }
}
