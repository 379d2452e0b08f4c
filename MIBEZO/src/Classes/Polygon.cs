/*
 * Holds a polygon as an ordered list of StructuralPoint records, each an integer id with X, Y and
 * Z; the list starts empty.
 */
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    public class Polygon
    {
        public List<StructuralPoint> Points { get; set; } = new List<StructuralPoint>();
    }

    public class StructuralPoint
    {
        public int Id { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
