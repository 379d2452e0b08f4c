using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>Roof placed as a boundary outline (MEP-style footprint edges).</summary>
    public class StructuralRoofElement : IStructuralEntity
    {
        /// <summary>
        /// Roof outline with room for up to 40 vertices; PointNumbers gives the used count.
        /// </summary>
        public int Index { get; set; }
        public int PointNumbers { get; set; }

        /// <summary>1-based reference into StructuralRoofSection.Index.</summary>
        public int SectionIndex { get; set; }

        /// <summary>Roof base level elevation (model Z, m).</summary>
        public double BaseLevel { get; set; }

        /// <summary>1-based story index for reference level, 0 = none.</summary>
        public int ReferenceStory { get; set; }

        /// <summary>Extra offset above base level (m).</summary>
        public double LevelOffset { get; set; }

        /// <summary>Footprint offset applied when sampling polygon (m).</summary>
        public double FootprintOffset { get; set; }

        /// <summary>Outline vertices (model X/Y).</summary>
        public double[] PointX { get; set; } = new double[40];
        public double[] PointY { get; set; } = new double[40];
        /// <summary>Per-vertex elevation (m) along editor surface normal.</summary>
        public double[] PointZ { get; set; } = new double[40];

        public int Visible { get; set; }
        public int Selected { get; set; }

        public int In2d { get; set; }
        public int InElev { get; set; }

        /// <summary>Shed slab: edge i→(i+1) % n uses explicit slope %.</summary>
        public int[] EdgeDefinesSlope { get; set; } = new int[40];
        public double[] EdgeSlopePercent { get; set; } = new double[40];
        /// <summary>Edge level difference (m) applied when <see cref="EdgeDefinesSlope"/> is 0.</summary>
        public double[] EdgeRelativeHeight { get; set; } = new double[40];
    }
}
