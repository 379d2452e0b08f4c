using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Frame face polygon; arrays sized 14 though the existing note gives a four-node rectangle.
    /// </summary>
    public class StructuralSurfaceFrameFace : IStructuralEntity
    {
        public int Index { get; set; }
        public int Order { get; set; }
        public int InFrame { get; set; }           /// Same as Frame Index
        public int Selected { get; set; }          /// === Input frame loop ===
        public int PointNumbers { get; set; }      /// Number of nodes. (always 4 and it is rectangular shape)
        /// === 2D & 3D coordinates ===
        public double[] XReal { get; set; } = new double[14];  /// Real world coordinate (m)
        public double[] YReal { get; set; } = new double[14];  /// Real world coordinate (m)
        public double[] ZReal { get; set; } = new double[14];  /// Real world coordinate (m)
        public int[] X2d { get; set; } = new int[14];          /// Target to 2 dimensional plan view
        public int[] Y2d { get; set; } = new int[14];          /// Result of RealToPixel2D function. Int pixel coordinate after transformation to 2D coords.
        public int[] X3d { get; set; } = new int[14];          /// Target to 3 dimensional view
        public int[] Y3d { get; set; } = new int[14];          /// Transform all 3d frames by using RealToPixel3D function
        public int[] Xelev { get; set; } = new int[14];        /// Target to elevation or elevation Y+
        public int[] Yelev { get; set; } = new int[14];        /// Transform by RealToPixelElev function
        /// === Frames visibility ===
        public int Visible { get; set; }           /// Do the frame faces visible or not
        /// === Color of area ===
        public int ColorR { get; set; }            /// Color of Red in RGB
        public int ColorG { get; set; } 
        public int ColorB { get; set; }
        /// === Transparency (0 to 255) ===
        public int Transparency { get; set; }      /// Transparency of color
        /// === Static/Dynamic ===
        public int Type { get; set; }              /// Static (1) or Dynamic (2)
    }
}
