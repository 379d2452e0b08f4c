using System.IO;
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Step bar path with its diameter and spacing; Points is kept separately from Path.Count.
    /// </summary>
    public class StructuralStairStepBar
    {
        public System.Collections.Generic.List<StructuralStairBarPoint2D> Path { get; } = new System.Collections.Generic.List<StructuralStairBarPoint2D>(); // PathPoints
        public double D { get; set; }         // Diameter in mm
        public double DSh { get; set; }       // Spacing
        public int Points { get; set; }     // How many points is needed to create polygon line
        public double PointXSh { get; set; }  // Stirrup point X buffer
        public double PointYSh { get; set; }  // Stirrup point Y buffer
    }
}
