using System;
using System.IO;
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    /// <summary>Point 2D for stair reinforcement paths (mm, section cross-section plane).</summary>
    public class StructuralStairBarPoint2D
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// Bar path stored in mm in the section plane; N and Points are kept separately from
    /// Path.Count.
    /// </summary>
    public class StructuralStairLongitudinalBar
    {
        /// <summary>
        /// Get-only list; callers fill it in place rather than assigning a new one.
        /// </summary>
        public System.Collections.Generic.List<StructuralStairBarPoint2D> Path { get; } = new System.Collections.Generic.List<StructuralStairBarPoint2D>(); // PathPoints in mm
        public int Type { get; set; }       // Bar type
        public double D { get; set; }         // Diameter in mm
        public int N { get; set; }          // Number of Points
        public int Points { get; set; }     // How many points is needed to create polygon line
    }
}
