/*
 * Maps 1-based slab indexes onto the model store's Slabs collection. TryGetSlab looks up without
 * side effects, and EnsureSlab pads the collection with new slabs and returns the requested one.
 * Neither lookup marks the model changed, so edits go through MarkDirty separately.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    //  1-based storage adapter for slabs.
    public static class SlabStoreAccess
    {
        public static bool TryGetSlab(int oneBasedIndex, out StructuralSlab slab)
        {
            slab = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.Slabs.TryGet(oneBasedIndex, out slab);
        }

        public static void EnsureSlabCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.Slabs;
            // Adds one slab per pass, with only Index set from the collection's factory argument;
            // a target already reached adds none.
            while (c.Count < count)
                c.Add(delegate(int index) { return new StructuralSlab { Index = index }; });
        }

        public static StructuralSlab EnsureSlab(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException("oneBasedIndex", "AMS uses 1-based slab indexing.");
            EnsureSlabCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.Slabs[oneBasedIndex];
        }

        internal static void MarkDirty()  { StructuralModelStore.Instance.MarkDirty(); }
    }
}
