/*
 * Tracks a shell-mesh capacity and keeps the ShellMeshStoreAccess store grown to match it, with
 * ShellMesh.Number as the count of slots in use. AllocateInitial seeds or grows the capacity.
 * EnsureCapacity grows it through ModelLimits.NextCapacity up to 2,000,000, and refuses anything
 * above that, optionally with a message box. TryAllocateNext and EnsureAdditional are built on
 * EnsureCapacity. ResetAndAllocateInitial is the reset path and zeroes both the counter and
 * ShellMesh.Number before seeding again.
 */
using System;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Shell-mesh elements share the joint mesh's 2,000,000 ceiling and store-backed growth.
    /// </summary>
    internal static class LegacyShellMeshAllocator
    {
        private static int _capacity;

        public static int Capacity => _capacity;

        /// <summary>
        /// Raises the capacity to the larger of the element list count and ShellMesh.Number, and
        /// never lowers it.
        /// </summary>
        public static void SyncCapacityFromArrays()
        {
            _capacity = Math.Max(
                _capacity,
                StructuralModelStore.Instance.Model.ShellMeshElements.Count);
            _capacity = Math.Max(_capacity, ShellMesh.Number);
        }

        public static void ResetAndAllocateInitial(int capacity = 20000)
        {
            _capacity = 0;
            // Zeroed before AllocateInitial so Sync cannot restore the previous mesh count.
            ShellMesh.Number = 0;
            AllocateInitial(capacity);
        }

        public static void AllocateInitial(int capacity = 20000)
        {
            if (capacity <= 0)
                capacity = 20000;

            // A used count above the tracked capacity is adopted before the comparison, so Number
            // 30,000 with a request of 20,000 returns at once.
            SyncCapacityIfNeeded();
            if (_capacity > 0 && _capacity >= capacity)
                return;

            if (_capacity > 0 && _capacity < capacity)
            {
                // An existing capacity grows through the limit check, so a request above 2,000,000
                // leaves it unchanged without a message.
                EnsureCapacity(capacity, false);
                return;
            }

            // Reached only when the capacity is still 0 after the sync.
            AllocateFresh(capacity);
        }

        public static bool TryAllocateNext(bool showError = true)
        {
            // The next slot is one past the current number, e.g. Number 100 asks for index 101.
            // Number advances only after the store has a slot for it.
            int index = ShellMesh.Number + 1;
            if (!EnsureCapacity(index, showError))
                return false;

            ShellMeshStoreAccess.Ensure(index);
            ShellMesh.Number = index;
            return true;
        }

        /// <summary>
        /// Reserves room for count more elements past the current number, e.g. Number 100 and count
        /// 50 need capacity 150.
        /// </summary>
        public static bool EnsureAdditional(int count, bool showError = true)
        {
            // Nothing to reserve counts as success.
            if (count <= 0)
                return true;

            return EnsureCapacity(ShellMesh.Number + count, showError);
        }

        public static bool EnsureCapacity(int requiredIndex, bool showError = true)
        {
            if (requiredIndex <= 0)
                return false;

            SyncCapacityIfNeeded();

            // A first use seeds at least 20,000 or the required index, whichever is larger.
            if (_capacity <= 0 && requiredIndex <= 2000000)
                AllocateInitial(Math.Max(20000, requiredIndex));

            if (requiredIndex <= _capacity)
                return true;

            if (requiredIndex > 2000000)
            {
                if (showError)
                    ShowCapacityError(2000000);
                return false;
            }

            int newCapacity = ModelLimits.NextCapacity(
                requiredIndex,
                _capacity,
                2000000);

            GrowTo(newCapacity);
            // Fails when the capacity chosen by NextCapacity falls short of the index.
            return requiredIndex <= _capacity;
        }

        private static void SyncCapacityIfNeeded()
        {
            // Unlike SyncCapacityFromArrays, this reads only ShellMesh.Number and ignores the
            // element list.
            int actualCount = ShellMesh.Number;
            if (actualCount > _capacity)
                _capacity = actualCount;
        }

        private static void AllocateFresh(int capacity)
        {
            ShellMeshStoreAccess.EnsureCapacity(capacity);
            _capacity = Math.Max(_capacity, capacity);
        }

        private static void GrowTo(int newCapacity)
        {
            // The store grows before the tracked capacity, so the two cannot disagree after a
            // failure.
            ShellMeshStoreAccess.EnsureCapacity(newCapacity);
            // Assigned directly rather than through Math.Max as in AllocateFresh.
            _capacity = newCapacity;
        }

        private static void ShowCapacityError(int maxAllowed)
        {
            System.Windows.Forms.MessageBox.Show(
                string.Format(
                    "Cannot add more shell-mesh elements. Maximum supported count: {0:N0}.",
                    maxAllowed),
                "AMS - Model Capacity",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }
}
