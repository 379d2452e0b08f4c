using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Layers of the graphic entities, 1..Number. Slot 0 stands for "no layer": it stays visible
    /// and enabled, so entities whose InLayer is 0 are drawn and picked.
    /// </summary>
    public static class LayerObject
    {
        public static int Number;

        public static string[] Name = new string[ModelLimits.LayerCatalogSlots + 1];
        /// <summary>Colour by name; used when ColorR/G/B are all 0.</summary>
        public static string[] ColorName = new string[ModelLimits.LayerCatalogSlots + 1];
        public static int[] ColorR = new int[ModelLimits.LayerCatalogSlots + 1];
        public static int[] ColorG = new int[ModelLimits.LayerCatalogSlots + 1];
        public static int[] ColorB = new int[ModelLimits.LayerCatalogSlots + 1];
        public static int[] Transparency = new int[ModelLimits.LayerCatalogSlots + 1];
        public static bool[] Visible = AllTrue();
        /// <summary>False locks the layer: its entities are drawn but not selected.</summary>
        public static bool[] Enabled = AllTrue();

        private static bool[] AllTrue()
        {
            bool[] values = new bool[ModelLimits.LayerCatalogSlots + 1];
            for (int i = 0; i < values.Length; i++)
                values[i] = true;
            return values;
        }
    }
}
