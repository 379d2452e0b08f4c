using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Point spring definition. Type 1 takes its stiffness from a soil profile and a footing
    /// (SoilProfile and Footing are zero-based choices); any other type uses the six values given.
    /// </summary>
    public class StructuralPointSpring : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Type { get; set; }
        public double TranslationX { get; set; }
        public double TranslationY { get; set; }
        public double TranslationZ { get; set; }
        public double RotationX { get; set; }
        public double RotationY { get; set; }
        public double RotationZ { get; set; }
        public int SoilProfile { get; set; }
        public int Footing { get; set; }
    }
}
