using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>Window instance placed on a shell arch surface (parametrized on the surface UV).</summary>
    public class StructuralShellArchWindow : IStructuralEntity
    {
        /// <summary>
        /// Placement mirrors the door instance, but without swing fields.
        /// </summary>
        public int Index { get; set; }
        /// <summary>Reference to StructuralArchWindowType.Index.</summary>
        public int WindowTypeIndex { get; set; }
        /// <summary>Reference to StructuralShellArchElement.Index of the host shell.</summary>
        public int ShellArchIndex { get; set; }
        /// <summary>Offset from shell spring, measured along the surface U direction (m).</summary>
        public double OffsetAlong { get; set; }
        /// <summary>Sill height above the shell surface (m). Window opening starts at this Z along V.</summary>
        public double SillHeight { get; set; }
        /// <summary>Selection state for editor rendering.</summary>
        public int Selected { get; set; }
        /// <summary>Visibility toggle.</summary>
        public int Visible { get; set; }
    }
}
