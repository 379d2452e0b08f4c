/*
 * Maps 1-based soil indexes onto the model store's Soils collection. TryGetSoil reads only, while
 * EnsureSoil appends soils until the index exists and then returns it. Changes are flagged only by
 * calling MarkDirty, which forwards to the shared model store.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    //  1-based storage adapter for soils.
    public static class SoilStoreAccess
    {
        public static bool TryGetSoil(int oneBasedIndex, out StructuralSoil soil)
        {
            soil = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.Soils.TryGet(oneBasedIndex, out soil);
        }

        public static void EnsureSoilCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.Soils;
            // Grows one soil at a time. Ensuring soil 4 with 1 stored appends soils 2 to 4, and a
            // count of 0 or less returns at once.
            while (c.Count < count)
                c.Add(delegate(int index) { return new StructuralSoil { Index = index }; });
        }

        public static StructuralSoil EnsureSoil(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException("oneBasedIndex", "AMS uses 1-based soil indexing.");
            EnsureSoilCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.Soils[oneBasedIndex];
        }

        internal static void MarkDirty()  { StructuralModelStore.Instance.MarkDirty(); }
    }
}
