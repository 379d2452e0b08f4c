using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>Railing instance: stair-run or slab-perimeter path (same pipeline as StructuralRoofElement).</summary>
    public class StructuralRailingElement : IStructuralEntity
    {
        /// <summary>
        /// HostKind values; HostIndex and HostEdge are read against the host type named here.
        /// </summary>
        public const int HostNone = 0;
        public const int HostStair = 1;
        public const int HostSlab = 2;
        public int Index { get; set; }
        public int PointNumbers { get; set; }

        /// <summary>1-based index in StructuralRailingType.Index.</summary>
        public int TypeIndex { get; set; }

        /// <summary>
        /// Path vertices share one index and are capped at 64; PointNumbers gives the used count.
        /// </summary>
        public double[] PointX { get; set; } = new double[64];
        public double[] PointY { get; set; } = new double[64];
        public double[] PointZ { get; set; } = new double[64];

        /// <summary>Height above path (top), matches <see cref="StructuralRailingType.Height"/>.</summary>
        public double Height { get; set; } = 1.0;

        /// <summary>Override post spacing (m); 0 = use type.</summary>
        public double PostSpacing { get; set; } = 1.0;

        public double Offset { get; set; }

        /// <summary>1-based story index, used only to resolve base elevation.</summary>
        public int Story { get; set; }

        public int HostKind { get; set; }
        public int HostIndex { get; set; }
        public int HostEdge { get; set; }

        public int Visible { get; set; }
        public int Selected { get; set; }
    }
}
