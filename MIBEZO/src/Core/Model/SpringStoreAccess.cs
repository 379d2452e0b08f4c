/*
 * Gives 1-based access to three separate model collections: point, line and area springs, each
 * handled with the same pattern. TryGet returns false for indexes of 0 or below before touching
 * the store. EnsureCapacity appends springs whose Index is the value the collection hands the
 * factory, and Ensure combines that growth with the lookup. None of these calls flag the model as
 * changed; MarkDirty does that.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class SpringStoreAccess
    {
        public static bool TryGetPointSpring(int oneBasedIndex, out StructuralPointSpring spring)
        {
            spring = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.PointSprings.TryGet(oneBasedIndex, out spring);
        }

        public static void EnsurePointSpringCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.PointSprings;
            // Grows by one spring per pass. A count of 0 or less, or one already covered, leaves
            // the collection as it is.
            while (c.Count < count)
                c.Add(delegate(int index) { return new StructuralPointSpring { Index = index }; });
        }

        public static StructuralPointSpring EnsurePointSpring(int oneBasedIndex)
        {
            // Throws rather than returning null, so callers always get a point spring or an
            // exception. Asking for 5 with 2 stored first appends springs 3 to 5.
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException("oneBasedIndex", "AMS uses 1-based point spring indexing.");
            EnsurePointSpringCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.PointSprings[oneBasedIndex];
        }

        public static bool TryGetLineSpring(int oneBasedIndex, out StructuralLineSpring spring)
        {
            spring = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.LineSprings.TryGet(oneBasedIndex, out spring);
        }

        public static void EnsureLineSpringCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.LineSprings;
            while (c.Count < count)
                c.Add(delegate(int index) { return new StructuralLineSpring { Index = index }; });
        }

        /// <summary>
        /// Line and area springs follow the same rule, but their collections grow independently, so
        /// ensuring line spring 4 adds no point or area springs.
        /// </summary>
        public static StructuralLineSpring EnsureLineSpring(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException("oneBasedIndex", "AMS uses 1-based line spring indexing.");
            EnsureLineSpringCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.LineSprings[oneBasedIndex];
        }

        public static bool TryGetAreaSpring(int oneBasedIndex, out StructuralAreaSpring spring)
        {
            spring = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.AreaSprings.TryGet(oneBasedIndex, out spring);
        }

        public static void EnsureAreaSpringCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.AreaSprings;
            while (c.Count < count)
                c.Add(delegate(int index) { return new StructuralAreaSpring { Index = index }; });
        }

        public static StructuralAreaSpring EnsureAreaSpring(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException("oneBasedIndex", "AMS uses 1-based area spring indexing.");
            EnsureAreaSpringCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.AreaSprings[oneBasedIndex];
        }

        /// <summary>
        /// Flags the shared model store as changed; this is the same call the other store adapters
        /// make.
        /// </summary>
        internal static void MarkDirty()  { StructuralModelStore.Instance.MarkDirty(); }
    }
}
