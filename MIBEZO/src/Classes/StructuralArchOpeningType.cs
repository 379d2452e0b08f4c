using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>Rectangular opening-type (non-glazed) definition for arch shell openings.</summary>
    public class StructuralArchOpeningType : IStructuralEntity
    {
        /// <summary>
        /// Referenced from StructuralShellArchOpening.OpeningTypeIndex.
        /// </summary>
        public int Index { get; set; }
        /// <summary>Display name.</summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>Opening width (m), measured along the wall.</summary>
        public double Width { get; set; } = 1.0;
        /// <summary>Opening height (m).</summary>
        public double Height { get; set; } = 1.2;
        /// <summary>Wall thickness (m).</summary>
        public double Thickness { get; set; } = 0.05;
        /// <summary>Depth (m) — optional, not used in 3D drawing.</summary>
        public double Depth { get; set; } = 0;
        /// <summary>Sill height (m) above the host shell surface.</summary>
        public double SillHeight { get; set; } = 0.9;
    }
}
