using System;

namespace MIBEZO.Classes
{
    /// <summary>Trapezoidal distributed load on a stair section (AutoCAD automation flow).</summary>
    public class StructuralStairDistributedLoad
    {
        /// <summary>
        /// Values 1–2 and 3–4 pair with distances 1–2 and 3–4 for the two trapezoid parts.
        /// </summary>
        public double Value1 { get; set; }    // Start Trap Load Value
        public double Value2 { get; set; }    // End Trap Load Value
        public double Value3 { get; set; }    // Start Trap Load Value
        public double Value4 { get; set; }    // End Trap Load Value
        public double Distance1 { get; set; } // Start Distance for Uniform-Type Trap Load
        public double Distance2 { get; set; } // End Distance for Uniform-Type Trap Load
        public double Distance3 { get; set; } // Start Distance for Triangular-Type Trap Load
        public double Distance4 { get; set; } // End Distance for Triangular-Type Trap Load
        public int Type { get; set; }       // Load type
        /// <summary>
        /// Declared as double even though the comment describes a yes/no flag.
        /// </summary>
        public double Uniform { get; set; }   // Load is relative distance ? true = yes, false = no
        public int Direction { get; set; }  // Load direction
        public int Pattern { get; set; }    // Load pattern
        public int Style { get; set; }      // create
    }
}
