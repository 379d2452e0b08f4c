/*
 * Tracks a capacity figure for shell elements, bounded by 500,000, that starts from the model's
 * ShellElements count and grows through ModelLimits.NextCapacity. Only ResetAndAllocateInitial
 * touches storage, clearing the shells through ShellStoreAccess.
 */
using System;

namespace MIBEZO.Core.Model
{
    internal static class LegacyShellAllocator
    {
        private static int _capacity;

        public static int Capacity => _capacity;

        public static void SyncCapacityFromArrays()
        {
            // Overwrites the figure with the current count, so it can lower it.
            _capacity = StructuralModelStore.Instance.Model.ShellElements.Count;
        }

        public static void ResetAndAllocateInitial(int capacity = 5000)
        {
            _capacity = 0;
            ShellStoreAccess.ClearShells();
            AllocateInitial(capacity);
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

            // The extra limit test keeps a first request above 500,000 from setting the figure
            // through AllocateInitial, so it reaches the refusal below instead. Example: with an
            // empty store, index 600,000 returns false, while index 7,000 sets the figure to 7,000
            // and returns true.
            if (_capacity <= 0 && requiredIndex <= 500000)
                AllocateInitial(Math.Max(5000, requiredIndex));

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

        private static void SyncCapacityIfNeeded()
        {
            int actualCount = StructuralModelStore.Instance.Model.ShellElements.Count;
            if (actualCount > _capacity)
                _capacity = actualCount;
        }

        /// <summary>
        /// Only raises the figure and resizes no store, so capacity here is bookkeeping for the
        /// index limit.
        /// </summary>
        private static void GrowTo(int newCapacity)
        {
            if (newCapacity > _capacity)
                _capacity = newCapacity;
        }

        private static void ShowCapacityError(int maxAllowed)
        {
            System.Windows.Forms.MessageBox.Show(
                string.Format(
                    "Cannot add more shell elements. Maximum supported count: {0:N0}.",
                    maxAllowed),
                "AMS - Model Capacity",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }
}
