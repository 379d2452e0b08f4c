/*
 * Wall design value types: a bar as position Y and area As, a two-way design mode, and a point
 * holding P, M, Phi, C and Et.
 */
namespace MIBEZO.ShearWallDesigner
{
    public struct SwBar
    {
        public double Y;
        public double As;
    }

    public enum SwDesignMode
    {
        OrdinaryCh11,
        SpecialCh18
    }

    public struct SwPoint
    {
        public double P;
        public double M;
        public double Phi;
        public double C;
        public double Et;
    }
}
