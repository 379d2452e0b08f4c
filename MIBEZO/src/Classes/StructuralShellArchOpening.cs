using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>Opening instance placed on a shell arch surface (parametrized on the surface UV).</summary>
    public class StructuralShellArchOpening : IStructuralEntity
    {
        /// <summary>
        /// Same placement fields as the window instance.
        /// </summary>
        public int Index { get; set; }
        /// <summary>Reference to StructuralArchOpeningType.Index.</summary>
        public int OpeningTypeIndex { get; set; }
        /// <summary>Reference to StructuralShellArchElement.Index of the host shell.</summary>
        public int ShellArchIndex { get; set; }
        /// <summary>Offset from shell spring, measured along the surface U direction (m).</summary>
        public double OffsetAlong { get; set; }
        /// <summary>Sill height above the shell surface (m). Opening starts at this Z along V.</summary>
        public double SillHeight { get; set; }
        /// <summary>Selection state for editor rendering.</summary>
        public int Selected { get; set; }
        /// <summary>Visibility toggle.</summary>
        public int Visible { get; set; }
    }
}
