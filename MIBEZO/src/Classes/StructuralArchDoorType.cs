using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>Door type definition for arch shell openings.</summary>
    public class StructuralArchDoorType : IStructuralEntity
    {
        /// <summary>
        /// Types are looked up through this value by StructuralShellArchDoor.DoorTypeIndex.
        /// </summary>
        public int Index { get; set; }
        /// <summary>Display name.</summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>Leaf width (m), measured along the wall.</summary>
        public double Width { get; set; } = 0.9;
        /// <summary>Leaf height (m).</summary>
        public double Height { get; set; } = 2.1;
        /// <summary>Wall thickness (m).</summary>
        public double Thickness { get; set; } = 0.05;
        /// <summary>Depth (m) — optional, not used in 3D drawing.</summary>
        public double Depth { get; set; } = 0;
        /// <summary>Swing angle (degrees) for the 3D door leaf.</summary>
        public double SwingDegrees { get; set; } = 90;
        /// <summary>1 = single leaf, 2 = pair (both leaves drawn in 3D).</summary>
        public int LeafCount { get; set; } = 1;
    }
}
