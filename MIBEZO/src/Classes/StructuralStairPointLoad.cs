using System;

namespace MIBEZO.Classes
{
    /// <summary>Point load on a stair section (AutoCAD automation flow).</summary>
    public class StructuralStairPointLoad
    {
        /// <summary>
        /// Single load placed at Distance along the section.
        /// </summary>
        public double Value { get; set; }     // Point Load Value
        public double Distance { get; set; }  // Pozition Distance
        public int Type { get; set; }       // Load type
        public int Direction { get; set; }  // Load direction
        public int Pattern { get; set; }    // Load pattern
        public int Style { get; set; }      // create
    }
}
