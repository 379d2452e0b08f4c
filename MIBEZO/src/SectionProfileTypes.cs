/*
 * Section geometry records and a validity check for computed section properties. A profile carries
 * its dimensions and an outer polygon of Y/Z points, and SectionCalcResult holds sixteen numeric
 * properties.
 */
using System.Collections.Generic;

namespace MIBEZO
{
    public sealed class SectionPoint2D
    {
        public double Y { get; set; }
        public double Z { get; set; }

        /// <summary>
        /// The parameterless constructor leaves Y and Z at 0.
        /// </summary>
        public SectionPoint2D() { }

        public SectionPoint2D(double y, double z)
        {
            Y = y;
            Z = z;
        }
    }

    public sealed class SectionProfileInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Designation { get; set; }
        public string TypeName { get; set; }
        public double Depth { get; set; }
        public double Width { get; set; }
        public double Tw { get; set; }
        public double Tf { get; set; }
        public double TwB { get; set; }
        public double TfB { get; set; }
        public double BfB { get; set; }
        public double OuterDiameter { get; set; }
        /// <summary>
        /// FromStoredPolygon is a flag set by callers; OuterPolygon always exists but may be empty.
        /// </summary>
        public bool FromStoredPolygon { get; set; }
        public List<SectionPoint2D> OuterPolygon { get; } = new List<SectionPoint2D>();
    }

    internal sealed class SectionCalcResult
    {
        public double A, AS2, AS3, I33, I22, S33Pos, S33Neg, S22Pos, S22Neg;
        public double R33, R22, Z33, Z22, J, X, Y;

        /// <summary>
        /// Valid only when all sixteen fields are finite and A, I33, I22 and J are above zero; J =
        /// 0 fails even if all else is finite, while zero or negative moduli pass.
        /// </summary>
        public bool IsValid
        {
            get
            {
                double[] v = { A, AS2, AS3, I33, I22, S33Pos, S33Neg, S22Pos, S22Neg, R33, R22, Z33, Z22, J, X, Y };
                foreach (double d in v)
                {
                    if (double.IsNaN(d) || double.IsInfinity(d)) return false;
                }
                return A > 0 && I33 > 0 && I22 > 0 && J > 0;
            }
        }
    }
}
