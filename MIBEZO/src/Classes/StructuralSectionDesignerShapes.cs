using System.Collections.Generic;

namespace MIBEZO.Classes
{
    /// <summary>
    /// One edge of a rectangular bar group or shape: its end points, the bars along it and, for a
    /// shape edge, its cover. Diameters are integers, lengths doubles.
    /// </summary>
    public class StructuralSectionDesignerEdge
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
        public int BarsNumbers { get; set; }
        public int Diameter { get; set; }
        public double Distance { get; set; }
        public int CornerDiameter { get; set; }
        public double Cover { get; set; }
    }

    /// <summary>
    /// A rectangular concrete shape in a designer layout, with its edges and materials.
    /// </summary>
    public class StructuralSectionDesignerRecShape
    {
        public int AppliedToRecBars { get; set; }
        public int HasReinforcement { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public int ConcreteMaterial { get; set; }
        public int SteelMaterial { get; set; }
        public int SteelMaterial2 { get; set; }
        /// <summary>
        /// Get-only so the edge list instance stays fixed. Callers add or remove edges and cannot
        /// replace the list.
        /// </summary>
        public List<StructuralSectionDesignerEdge> Edges { get; } = new List<StructuralSectionDesignerEdge>();
    }

    /// <summary>
    /// A straight run of bars from (X1, Y1) to (X2, Y2).
    /// </summary>
    public class StructuralSectionDesignerLineBar
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
        public double Diameter { get; set; }
        public double Distance { get; set; }
        public int BarsNumbers { get; set; }
        public int Material { get; set; }
    }

    /// <summary>
    /// A clip (cross tie) from (X1, Y1) to (X2, Y2) with its diameter and the diameters of the
    /// bars it hooks around.
    /// </summary>
    public class StructuralSectionDesignerClip
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
        public double DR { get; set; }
        public double DR1 { get; set; }
        public double DR2 { get; set; }
        public int Type { get; set; }
    }
}
