using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Shell face polygon with fixed-capacity vertex arrays; PointNumbers says how many entries are
    /// in use.
    /// </summary>
    public class StructuralSurfaceShellFace : IStructuralEntity
    {
        public int Index { get; set; }
        public int Order { get; set; }
        public int InShell  { get; set; }          /// Same as Brep Indez of shell
        public int Selected { get; set; }          /// === Input faces loop ===
        public int PointNumbers { get; set; }      /// Number of nodes.
        /// === 2D & 3D coordinates ===
        public double[] XReal { get; set; } = new double[200];  /// Real world coordinate (m)
        public double[] YReal { get; set; } = new double[200];  /// Real world coordinate (m)
        public double[] ZReal { get; set; } = new double[200];  /// Real world coordinate (m)
        public int[] X2d { get; set; } = new int[200];          /// Target to 2 dimensional plan view
        public int[] Y2d { get; set; } = new int[200];          /// Result of RealToPixel2D function. Int pixel coordinate after transformation to 2D coords.
        public int[] X3d { get; set; } = new int[200];          /// Target to 3 dimensional view
        public int[] Y3d { get; set; } = new int[200];          /// Transform all 3d joints by using RealToPixel3D function
        public int[] Xelev { get; set; } = new int[200];        /// Target to elevation or elevation Y+
        public int[] Yelev { get; set; } = new int[200];        /// Transform by RealToPixelElev function
        /// <summary>
        /// Per-edge selection state, indexed like the vertex arrays.
        /// </summary>
        public int[] SelectedLine { get; set; } = new int[200]; /// === Label color selection ===
        /// === Faces visibility ===
        public int Visible { get; set; }           /// Do the frame faces visible or not
        /// === Color of shell faces ===
        public int ColorR { get; set; }            /// Color of Red in RGB
        public int ColorG { get; set; } 
        public int ColorB { get; set; }
        /// === Transparency (0 to 255) ===
        public int Transparency { get; set; }      /// Transparency of color
        /// === Static/Dynamic ===
        public int Type { get; set; }              /// Static (1) or Dynamic (2) or Static and Dynamic (3)
    }
}
