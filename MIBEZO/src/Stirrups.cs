/*
 * A plain data record for one stirrup: group, span and number indices, a diameter, a selection
 * flag, and five-slot X, Y and Z coordinate arrays.
 */
namespace MIBEZO
{
    public class Stirrups
    {
        public int PointNumbers;

        public int InGroup;
        public int InGroupSub;

        public int InSpan;
        public int InNum;
        public int Diameter;
        public int Selected;

        public double[] PointXR = new double[5];
        public double[] PointYR = new double[5];
        public double[] PointZR = new double[5];
    }
}
