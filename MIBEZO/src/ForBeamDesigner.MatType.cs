namespace MIBEZO
{
    partial class ForBeamDesigner
    {
        /// <summary>Material type codes (StructuralMaterial.MType) as int constants.</summary>
        internal static class eMatType
        {
            public const int STEEL = 0;
        }
    }
}
