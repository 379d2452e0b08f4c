/*
 * Two static counters track how many 1-based grid-line and grid-point slots the model store is
 * sized for, growing the store on demand up to 500,000 entries each. Callers ask EnsureCapacity
 * for an index, or use TryAllocateNext3d and TryAllocateNextElev for lines, which claim the next
 * number only after capacity is secured. Each check first raises the cached figure to the store's
 * current count, so entries added elsewhere are not handed out again. Growth goes through
 * GridStoreAccess and then updates the cache, and ResetAndAllocateInitial clears the store and
 * restarts the numbering counters at zero.
 */
using System;

namespace MIBEZO.Core.Model
{
    internal static class LegacyGridLineAllocator
    {
        /// <summary>
        /// Highest 1-based index the grid-line store is known to hold. 0 means nothing is allocated
        /// yet, and EnsureCapacity answers that by allocating the initial block.
        /// </summary>
        private static int _capacity;

        public static int Capacity => _capacity;

        /// <summary>
        /// Overwrites the cache with the store's count, so unlike SyncCapacityIfNeeded it can also
        /// lower the figure.
        /// </summary>
        public static void SyncCapacityFromArrays()
        {
            _capacity = StructuralModelStore.Instance.Model.GridLines.Count;
        }

        /// <summary>
        /// The cache is zeroed before clearing so AllocateInitial sizes from what is left in the
        /// store. The line counters are reset last, after the new block exists.
        /// </summary>
        public static void ResetAndAllocateInitial(int capacity = 20000)
        {
            _capacity = 0;
            GridStoreAccess.ClearGridLines();
            AllocateInitial(capacity);
            GridLine.Number2d = 0;
            GridLine.Number3d = 0;
            GridLine.Numberelev = 0;
        }

        public static void AllocateInitial(int capacity = 20000)
        {
            // Zero or negative requests fall back to the default, so AllocateInitial(0) sizes for
            // 20,000 lines.
            if (capacity <= 0)
                capacity = 20000;

            SyncCapacityIfNeeded();
            if (_capacity > 0 && _capacity >= capacity)
                return;

            // An existing but smaller capacity is grown through EnsureCapacity so the 500,000
            // limit applies, with the message box suppressed. EnsureCapacity calls back into this
            // method only when capacity is 0, so the two cannot loop.
            if (_capacity > 0 && _capacity < capacity)
            {
                EnsureCapacity(capacity, false);
                return;
            }

            // Reached only with no cached capacity, so the store is sized straight to the request.
            GrowTo(capacity);
        }

        /// <summary>
        /// The next 3D number is Number3d + 1. The counter moves only when that index fits, so a
        /// refusal leaves numbering unchanged.
        /// </summary>
        public static bool TryAllocateNext3d(bool showError = true)
        {
            int index = GridLine.Number3d + 1;
            if (!EnsureCapacity(index, showError))
                return false;

            GridLine.Number3d = index;
            return true;
        }

        /// <summary>
        /// Same pattern as TryAllocateNext3d, for the elevation counter. Number2d is not advanced
        /// by this class.
        /// </summary>
        public static bool TryAllocateNextElev(bool showError = true)
        {
            int index = GridLine.Numberelev + 1;
            if (!EnsureCapacity(index, showError))
                return false;

            GridLine.Numberelev = index;
            return true;
        }

        /// <summary>
        /// Returns true when the 1-based requiredIndex fits, growing the store if needed, and false
        /// for 0 or below or above 500,000. Example: with a cache of 20,000, index 20,001 passes
        /// the limit, ModelLimits.NextCapacity(20001, 20000, 500000) picks the new size, and the
        /// final comparison confirms that size really covers the index.
        /// </summary>
        public static bool EnsureCapacity(int requiredIndex, bool showError = true)
        {
            if (requiredIndex <= 0)
                return false;

            SyncCapacityIfNeeded();

            if (_capacity <= 0)
                AllocateInitial(Math.Max(20000, requiredIndex));

            if (requiredIndex <= _capacity)
                return true;

            if (requiredIndex > 500000)
            {
                if (showError)
                    ShowCapacityError(500000);
                return false;
            }

            int newCapacity = ModelLimits.NextCapacity(
                requiredIndex,
                _capacity,
                500000);

            GrowTo(newCapacity);
            return requiredIndex <= _capacity;
        }

        /// <summary>
        /// Only raises the cache and never lowers it, so a store that shrank keeps its old figure
        /// until SyncCapacityFromArrays runs.
        /// </summary>
        private static void SyncCapacityIfNeeded()
        {
            int actualCount = StructuralModelStore.Instance.Model.GridLines.Count;
            if (actualCount > _capacity)
                _capacity = actualCount;
        }

        /// <summary>
        /// The store is grown first and the cache is set afterward, so the cache does not claim
        /// room the store was not asked for.
        /// </summary>
        private static void GrowTo(int newCapacity)
        {
            GridStoreAccess.EnsureGridLineCapacity(newCapacity);
            _capacity = newCapacity;
        }

        private static void ShowCapacityError(int maxAllowed)
        {
            System.Windows.Forms.MessageBox.Show(
                string.Format(
                    "Cannot add more grid lines. Maximum supported count: {0:N0}.",
                    maxAllowed),
                "AMS - Model Capacity",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Same scheme as the line allocator, applied to grid points with a 5,000 default block. It has
    /// no TryAllocateNext, so callers pick indices and call EnsureCapacity themselves.
    /// </summary>
    internal static class LegacyGridPointAllocator
    {
        private static int _capacity;

        public static int Capacity => _capacity;

        public static void SyncCapacityFromArrays()
        {
            _capacity = StructuralModelStore.Instance.Model.GridPoints.Count;
        }

        /// <summary>
        /// GridPoint's counters are reset after the new block is allocated, in the same order as
        /// for lines.
        /// </summary>
        public static void ResetAndAllocateInitial(int capacity = 5000)
        {
            _capacity = 0;
            GridStoreAccess.ClearGridPoints();
            AllocateInitial(capacity);
            GridPoint.Number2d = 0;
            GridPoint.Number3d = 0;
            GridPoint.Numberelev = 0;
        }

        public static void AllocateInitial(int capacity = 5000)
        {
            if (capacity <= 0)
                capacity = 5000;

            SyncCapacityIfNeeded();
            if (_capacity > 0 && _capacity >= capacity)
                return;

            if (_capacity > 0 && _capacity < capacity)
            {
                EnsureCapacity(capacity, false);
                return;
            }

            GrowTo(capacity);
        }

        public static bool EnsureCapacity(int requiredIndex, bool showError = true)
        {
            if (requiredIndex <= 0)
                return false;

            SyncCapacityIfNeeded();

            if (_capacity <= 0)
                AllocateInitial(Math.Max(5000, requiredIndex));

            if (requiredIndex <= _capacity)
                return true;

            // Grid points share the grid-line limit: indices above 500,000 are refused before any
            // growth.
            if (requiredIndex > 500000)
            {
                if (showError)
                    ShowCapacityError(500000);
                return false;
            }

            int newCapacity = ModelLimits.NextCapacity(
                requiredIndex,
                _capacity,
                500000);

            GrowTo(newCapacity);
            return requiredIndex <= _capacity;
        }

        private static void SyncCapacityIfNeeded()
        {
            int actualCount = StructuralModelStore.Instance.Model.GridPoints.Count;
            if (actualCount > _capacity)
                _capacity = actualCount;
        }

        private static void GrowTo(int newCapacity)
        {
            GridStoreAccess.EnsureGridPointCapacity(newCapacity);
            _capacity = newCapacity;
        }

        private static void ShowCapacityError(int maxAllowed)
        {
            System.Windows.Forms.MessageBox.Show(
                string.Format(
                    "Cannot add more grid points. Maximum supported count: {0:N0}.",
                    maxAllowed),
                "AMS - Model Capacity",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }
}
