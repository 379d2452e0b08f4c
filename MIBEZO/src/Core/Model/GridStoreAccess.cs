/*
 * Gives 1-based access to the grid lines and grid points of the StructuralModelStore singleton.
 * The Try methods read without creating anything. The Ensure methods grow the collection up to the
 * requested index and return that entry. The Clear methods empty a collection and flag the store
 * dirty.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Централен безопасен достъп до оси и mesh-point редове от <see cref="StructuralModelStore"/> (Store index е 1-базиран, както AMS/ETABS).
    /// </summary>
    public static class GridStoreAccess
    {
        /// <summary>
        /// Indexes of zero or below return false with a null result before the store is touched;
        /// for other indexes the collection's TryGet decides.
        /// </summary>
        public static bool TryGetGridLine(int oneBasedIndex, out StructuralGridLine gridLine)
        {
            gridLine = null;
            if (oneBasedIndex <= 0)
                return false;
            return StructuralModelStore.Instance.Model.GridLines.TryGet(oneBasedIndex, out gridLine);
        }

        /// <summary>
        /// Appends default entries until Count reaches count, and each factory's int argument
        /// becomes the entity's Index. Existing entries are left alone, and the store is not marked
        /// dirty.
        /// </summary>
        public static void EnsureGridLineCapacity(int count)
        {
            if (count <= 0)
                return;
            IndexedEntityCollection<StructuralGridLine> c = StructuralModelStore.Instance.Model.GridLines;
            while (c.Count < count)
                c.Add(new Func<int, StructuralGridLine>(index => new StructuralGridLine { Index = index }));
        }

        /// <summary>
        /// On an empty collection, EnsureGridLine(3) appends three lines and returns the one at
        /// index 3; calling it again with 2 adds nothing.
        /// </summary>
        public static StructuralGridLine EnsureGridLine(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based grid line indexing.");
            EnsureGridLineCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.GridLines[oneBasedIndex];
        }

        public static bool TryGetGridPoint(int oneBasedIndex, out StructuralGridPoint gridPoint)
        {
            gridPoint = null;
            if (oneBasedIndex <= 0)
                return false;
            return StructuralModelStore.Instance.Model.GridPoints.TryGet(oneBasedIndex, out gridPoint);
        }

        public static void EnsureGridPointCapacity(int count)
        {
            if (count <= 0)
                return;
            IndexedEntityCollection<StructuralGridPoint> c = StructuralModelStore.Instance.Model.GridPoints;
            while (c.Count < count)
                c.Add(new Func<int, StructuralGridPoint>(index => new StructuralGridPoint { Index = index }));
        }

        /// <summary>
        /// Same growth rule as EnsureGridLine, applied to grid points; zero or negative indexes
        /// throw instead of returning false.
        /// </summary>
        public static StructuralGridPoint EnsureGridPoint(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based grid point indexing.");
            EnsureGridPointCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.GridPoints[oneBasedIndex];
        }

        internal static void ClearGridLines()
        {
            StructuralModelStore.Instance.Model.GridLines.Clear();
            MarkDirty();
        }

        internal static void ClearGridPoints()
        {
            StructuralModelStore.Instance.Model.GridPoints.Clear();
            MarkDirty();
        }

        internal static void MarkDirty()
        {
            StructuralModelStore.Instance.MarkDirty();
        }
    }
}
