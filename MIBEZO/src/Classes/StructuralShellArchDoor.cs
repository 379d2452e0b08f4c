using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>Door instance placed on a shell arch surface (parametrized on the surface UV).</summary>
    public class StructuralShellArchDoor : IStructuralEntity
    {
        /// <summary>
        /// Instances are linked to a type and a host shell by index only, not by object reference.
        /// </summary>
        public int Index { get; set; }
        /// <summary>Reference to StructuralArchDoorType.Index.</summary>
        public int DoorTypeIndex { get; set; }
        /// <summary>Reference to StructuralShellArchElement.Index of the host shell.</summary>
        public int ShellArchIndex { get; set; }
        /// <summary>Offset from shell spring, measured along the surface U direction (m).</summary>
        public double OffsetAlong { get; set; }
        /// <summary>Sill height above the shell surface (m). Door opening starts at this Z along V.</summary>
        public double SillHeight { get; set; }
        /// <summary>Swing sense for single-leaf doors: 0 = left, 1 = right.</summary>
        public int SwingSide { get; set; }
        /// <summary>Swing direction through the opening: 0 = into the hosted space, 1 = outside.</summary>
        public int SwingOut { get; set; }
        /// <summary>Selection state for editor rendering.</summary>
        public int Selected { get; set; }
        /// <summary>Visibility toggle.</summary>
        public int Visible { get; set; }
    }
}
