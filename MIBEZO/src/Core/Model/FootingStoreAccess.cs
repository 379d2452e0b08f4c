/*
 * Maps 1-based footing indexes onto the model store's Footings collection. TryGetFooting reads
 * without creating anything, while EnsureFooting pads the collection with new footings up to the
 * index and returns that entry. Neither lookup marks the model as changed; MarkDirty is the
 * separate call for that.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    //  1-based storage adapter for footings.
    public static class FootingStoreAccess
    {
        public static bool TryGetFooting(int oneBasedIndex, out StructuralFooting footing)
        {
            footing = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.Footings.TryGet(oneBasedIndex, out footing);
        }

        public static void EnsureFootingCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.Footings;
            // Appends one footing per pass, with only its Index set, until Count reaches count.
            // Asking for 3 on an empty collection appends footings 1 to 3, and a count already met
            // adds nothing.
            while (c.Count < count)
                c.Add(delegate(int index) { return new StructuralFooting { Index = index }; });
        }

        public static StructuralFooting EnsureFooting(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException("oneBasedIndex", "AMS uses 1-based footing indexing.");
            EnsureFootingCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.Footings[oneBasedIndex];
        }

        internal static void MarkDirty()  { StructuralModelStore.Instance.MarkDirty(); }
    }
}
