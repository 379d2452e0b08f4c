/*
 * Holds one dimension style's settings as public integer and double fields plus its Index; the
 * dimension style accessors read and write these fields through delegates.
 */
namespace MIBEZO.Core.Model
{
    /// <summary>Dimension style entity stored in the indexed model.</summary>
    public class StructuralDimensionStyle : IStructuralEntity
    {
        public int ArrowHeads1;
        public int ArrowHeads2;
        public int TextHeight;
        public int TextHPlacement;
        public int Round;
        public int InLayer;
        public int Style;
        public double ArrowSize;
        public double Position;
        public int Index { get; set; }
    }
}
