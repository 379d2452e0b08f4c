/*
 * Maps 1-based wall indexes onto the model store's Walls collection. TryGetWall is a read-only
 * lookup, and EnsureWall pads the collection with new walls, then returns the one asked for.
 * Marking the model changed is left to MarkDirty.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    //  1-based storage adapter for walls.
    public static class WallStoreAccess
    {
        public static bool TryGetWall(int oneBasedIndex, out StructuralWall wall)
        {
            wall = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.Walls.TryGet(oneBasedIndex, out wall);
        }

        public static void EnsureWallCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.Walls;
            // Appends walls whose only set field is Index until Count reaches count; 0 or a
            // negative count returns immediately.
            while (c.Count < count)
                c.Add(delegate(int index) { return new StructuralWall { Index = index }; });
        }

        public static StructuralWall EnsureWall(int oneBasedIndex)
        {
            // An index of 0 or below throws instead of returning null, so the caller never gets an
            // empty result.
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException("oneBasedIndex", "AMS uses 1-based wall indexing.");
            EnsureWallCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.Walls[oneBasedIndex];
        }

        internal static void MarkDirty()  { StructuralModelStore.Instance.MarkDirty(); }
    }
}
