using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Arc-shaped shell holding outer, inner and mid outlines, each with 17 entries per array.
    /// </summary>
    public class StructuralShellArchElement : IStructuralEntity
    {
        public int Index { get; set; }
        public int Selected { get; set; }          // === Input frame loop ===
        public int PointNumbers { get; set; }      // Number of nodes.
        // === Centerline Arc ===
        public double CenterX { get; set; }        // Arc center X (m)
        public double CenterY { get; set; }        // Arc center Y (m)
        public double CenterZ { get; set; }        // Arc center Z elevation (m)
        public double Radius { get; set; }         // Arc radius (m)
        public double StartAngle { get; set; }     // Start angle (rad)
        public double EndAngle { get; set; }       // End angle (rad)
        // === Local Coordinate Axes ===
        public double XAx { get; set; }            // Outward Radial Vector (m/m)
        public double YAx { get; set; }            // Circumferential Vector (m/m)
        public double ZAx { get; set; }            // Vertical Rise Vector (m/m)
        /// <summary>
        /// Second set of local axis components, kept alongside XAx/YAx/ZAx.
        /// </summary>
        public double XAxd { get; set; }
        public double YAxd { get; set; }
        public double ZAxd { get; set; }
        // === 2D & 3D coordinates ===
        public double[] XReal { get; set; } = new double[17];    // Real world coordinate (m)
        public double[] YReal { get; set; } = new double[17];    // Real world coordinate (m)
        public double[] ZReal { get; set; } = new double[17];    // Real world coordinate (m)
        public int[] X2d { get; set; } = new int[17];            // Target to 2 dimensional plan view
        public int[] Y2d { get; set; } = new int[17];            // Result of RealToPixel2D function. Int pixel coordinate after transformation to 2D coords.
        public int[] X3d { get; set; } = new int[17];            // Target to 3 dimensional view
        public int[] Y3d { get; set; } = new int[17];            // Transform all 3d joints by using RealToPixel3D function
        public int[] Xelev { get; set; } = new int[17];          // Target to elevation or elevation Y+
        public int[] Yelev { get; set; } = new int[17];          // Transform by RealToPixelElev function
        // === 2D & 3D coordinates of Inner Frame ===
        public double[] XiReal { get; set; } = new double[17];   // Real world coordinate (m)
        public double[] YiReal { get; set; } = new double[17];   // Real world coordinate (m)
        public double[] ZiReal { get; set; } = new double[17];   // Real world coordinate (m)
        public int[] Xi2d { get; set; } = new int[17];           // Target to 2 dimensional plan view
        public int[] Yi2d { get; set; } = new int[17];           // Result of RealToPixel2D function. Int pixel coordinate after transformation to 2D coords.
        public int[] Xi3d { get; set; } = new int[17];           // Target to 3 dimensional view
        public int[] Yi3d { get; set; } = new int[17];           // Transform all 3d joints by using RealToPixel3D function
        public int[] Xielev { get; set; } = new int[17];         // Target to elevation or elevation Y+
        public int[] Yielev { get; set; } = new int[17];         // Transform by RealToPixelElev function
        // === 2D & 3D coordinates of Mid Frame ===
        public double[] XmReal { get; set; } = new double[17];   // Real world coordinate (m)
        public double[] YmReal { get; set; } = new double[17];   // Real world coordinate (m)
        public double[] ZmReal { get; set; } = new double[17];   // Real world coordinate (m)
        public int[] Xm2d { get; set; } = new int[17];           // Target to 2 dimensional plan view
        public int[] Ym2d { get; set; } = new int[17];           // Result of RealToPixel2D function. Int pixel coordinate after transformation to 2D coords.
        public int[] Xm3d { get; set; } = new int[17];           // Target to 3 dimensional view
        public int[] Ym3d { get; set; } = new int[17];           // Transform all 3d joints by using RealToPixel3D function
        public int[] Xmelev { get; set; } = new int[17];         // Target to elevation or elevation Y+
        public int[] Ymelev { get; set; } = new int[17];         // Transform by RealToPixelElev function
        // === TeKrar: Tekrarlanan Geometri ===
        public int Repeat { get; set; }           // 1 = TeKrar-enabled, 0 = standard grouping
        /// <summary>
        /// Kept separately from GroupInIndices.Count; writing through GroupIn can grow the list
        /// beyond this count.
        /// </summary>
        public int GroupInCount { get; set; }     // Number of group-in slots (2–8)
        /// <summary>Per-slot group indices (1..GroupInCount). Slot1 = master thickness host, slot2 = radial arc end (reciprocal only).</summary>
        public List<int> GroupInIndices { get; set; }
        /// <summary>Convenience: <c>classObj.GroupIn[2] = value</c>.</summary>
        [System.Xml.Serialization.XmlIgnore]
        public StructuralShellArchGroupInSlots GroupIn => new StructuralShellArchGroupInSlots(this);
        public int InElev { get; set; }
    }
}
