/*
 * Plain mutable record of three doubles, X, Y and Z, with no behavior.
 */
namespace MIBEZO.Classes
{
    public class StructuralStairPoint
    {
        public double X { get; set; }     // Coordinates
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
