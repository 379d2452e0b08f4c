using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>Window type definition for arch shell openings (shape + divider arch + frame + muntins).</summary>
    public class StructuralArchWindowType : IStructuralEntity
    {
        /// <summary>
        /// Referenced from StructuralShellArchWindow.WindowTypeIndex.
        /// </summary>
        public int Index { get; set; }
        /// <summary>Display name.</summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>0 = Rectangle, 1 = Circle.</summary>
        public int Shape { get; set; } = 0;
        /// <summary>Width (m) for rectangle.</summary>
        public double Width { get; set; } = 1.2;
        /// <summary>Height (m) for rectangle.</summary>
        public double Height { get; set; } = 1.2;
        /// <summary>Outer diameter (m) for circle.</summary>
        public double Diameter { get; set; } = 0;
        /// <summary>Wall thickness (m).</summary>
        public double Thickness { get; set; } = 0.05;
        /// <summary>Depth (m) — optional, not used in 3D drawing.</summary>
        public double Depth { get; set; } = 0;
        /// <summary>Sill height (m) above the host shell surface.</summary>
        public double SillHeight { get; set; } = 0.9;
        /// <summary>Arch rise (m) above spring line. 0 = no divider arch (use frame for circle).</summary>
        public double ArchRise { get; set; } = 0;
        /// <summary>Arch radius (m). 0 = auto from spring line and rise.</summary>
        public double ArchRadius { get; set; } = 0;
        /// <summary>Muntin grid columns (vertical bars). 0 = none.</summary>
        public int MuntinCols { get; set; } = 1;
        /// <summary>Muntin grid rows (horizontal bars). 0 = none.</summary>
        public int MuntinRows { get; set; } = 1;
        /// <summary>Muntin bar thickness (m).</summary>
        public double MuntinThickness { get; set; } = 0.04;
        /// <summary>0 = divider closes at sill only, 1 = divider intersects frame arch.</summary>
        public int DivideArch { get; set; } = 0;

        /// <summary>Normalized vertical muntin ties along the arch (index 0 = spring, 1 = springing). Null until editor first generates default.</summary>
        public List<double> MuntinV { get; set; }

        /// <summary>Normalized horizontal muntin ties along springs (index 0 = spring, 1 = springing). Null until editor first generates default.</summary>
        public List<double> MuntinH { get; set; }

        /// <summary>Accurate mode: each line segment has its own isocurve laws. Null = legacy global V/H only.</summary>
        public List<StructuralArchMuntinSeg> MuntinSegs { get; set; }
    }

    /// <summary>Per-segment arch muntin isocurve (vertical arch or horizontal spring chord).</summary>
    public class StructuralArchMuntinSeg
    {
        /// <summary>1 = vertical arch bar, 0 = horizontal spring chord bar.</summary>
        public int Vertical { get; set; }

        /// <summary>Segment isocurve parameter for inactive segments (middle), -1 when hidden.</summary>
        public double U { get; set; }

        /// <summary>Law ratio A for active segments (bay 0 = (1-A)*F+A*R).</summary>
        public double A { get; set; }

        /// <summary>Reserved / future law ratio B (same as A until per-segment linking).</summary>
        public double B { get; set; }

        /// <summary>Deep copy for undo snapshots.</summary>
        public StructuralArchMuntinSeg Clone()
        {
            // Only value fields are copied, so the clone shares nothing with the source and later
            // edits to either stay separate.
            return new StructuralArchMuntinSeg
            {
                Vertical = Vertical,
                U = U,
                A = A,
                B = B
            };
        }
    }
}
