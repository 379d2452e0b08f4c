/*
 * Three static allocators keep a 1-based capacity figure for joint collections: shell-mesh joints,
 * plan joint markers and section joint markers. Each TryAllocateNext takes the type's Number + 1,
 * checks it with EnsureCapacity, asks the matching store accessor to Ensure that index, and only
 * then advances Number, so a refusal leaves both store and counter untouched. Capacity is
 * reconciled with Number before each check so the figure never trails what is in use. The mesh
 * allocator also sizes its store through JointMeshStoreAccess.EnsureCapacity. The plan and section
 * allocators only move the figure and rely on per-index Ensure calls for storage.
 */
using System;

namespace MIBEZO.Core.Model
{
    internal static class LegacyJointMeshAllocator
    {
        private static int _capacity;

        public static int Capacity => _capacity;

        public static void SyncCapacityFromArrays()
        {
            // Takes the larger of the cache, the node-list count and JointMesh.Number, so it can
            // only raise the figure. SyncCapacityIfNeeded, by contrast, looks at Number alone.
            _capacity = Math.Max(_capacity, StructuralModelStore.Instance.Model.JointMeshNodes.Count);
            _capacity = Math.Max(_capacity, JointMesh.Number);
        }

        public static void ResetAndAllocateInitial(int capacity = 20000)
        {
            // Number is zeroed before AllocateInitial so the sync inside it cannot keep the old
            // high-water mark, and the cache is zeroed for the same reason. The mesh store itself
            // is not cleared here.
            _capacity = 0;
            JointMesh.Number = 0;
            AllocateInitial(capacity);
        }

        public static void AllocateInitial(int capacity = 20000)
        {
            if (capacity <= 0)
                capacity = 20000;

            SyncCapacityIfNeeded();
            if (_capacity > 0 && _capacity >= capacity)
                return;

            // A smaller existing figure is routed through EnsureCapacity so the 2,000,000 limit
            // and NextCapacity growth apply, without a message box.
            if (_capacity > 0 && _capacity < capacity)
            {
                EnsureCapacity(capacity, false);
                return;
            }

            AllocateFresh(capacity);
        }

        /// <summary>
        /// Order matters: capacity is secured, then the slot at that index is ensured, then Number
        /// advances. If the first step fails, the method returns false with nothing changed.
        /// </summary>
        public static bool TryAllocateNext(bool showError = true)
        {
            int index = JointMesh.Number + 1;
            if (!EnsureCapacity(index, showError))
                return false;

            JointMeshStoreAccess.Ensure(index);
            JointMesh.Number = index;
            return true;
        }

        /// <summary>
        /// The joint-mesh limit is 2,000,000. Example: with a cache of 20,000 and Number at 20,000,
        /// TryAllocateNext asks for 20,001. NextCapacity(20001, 20000, 2000000) gives the new size,
        /// and GrowTo sizes the store to it before the final comparison.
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
            return requiredIndex <= _capacity;
        }

        private static void SyncCapacityIfNeeded()
        {
            // Only JointMesh.Number is checked here, not the node-list count.
            int actualCount = JointMesh.Number;
            if (actualCount > _capacity)
                _capacity = actualCount;
        }

        /// <summary>
        /// Unlike GrowTo, this keeps any larger figure already cached instead of overwriting it.
        /// </summary>
        private static void AllocateFresh(int capacity)
        {
            JointMeshStoreAccess.EnsureCapacity(capacity);
            _capacity = Math.Max(_capacity, capacity);
        }

        private static void GrowTo(int newCapacity)
        {
            JointMeshStoreAccess.EnsureCapacity(newCapacity);
            _capacity = newCapacity;
        }

        private static void ShowCapacityError(int maxAllowed)
        {
            System.Windows.Forms.MessageBox.Show(
                string.Format(
                    "Cannot add more shell-mesh joints. Maximum supported count: {0:N0}.",
                    maxAllowed),
                "AMS - Model Capacity",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Plan-marker variant with a 256 default block, a 100,000 limit and no store growth. Capacity
    /// here is only a number that bounds the indices TryAllocateNext may hand out.
    /// </summary>
    internal static class LegacyJointPlanAllocator
    {
        private static int _capacity;

        public static int Capacity => _capacity;

        public static void SyncCapacityFromArrays()
        {
            _capacity = Math.Max(_capacity, StructuralModelStore.Instance.Model.JointPlanPoints.Count);
            _capacity = Math.Max(_capacity, JointPlan.Number);
        }

        public static void ResetAndAllocateInitial(int capacity = 256)
        {
            _capacity = 0;
            JointPlan.Number = 0;
            AllocateInitial(capacity);
            // AllocateInitial has already set the figure because Number was just zeroed. The Max
            // keeps Capacity at no less than the requested value.
            _capacity = Math.Max(_capacity, capacity);
        }

        /// <summary>
        /// No storage is touched. A figure at or above the request is kept; otherwise the figure
        /// simply becomes the request.
        /// </summary>
        public static void AllocateInitial(int capacity = 256)
        {
            if (capacity <= 0)
                capacity = 256;

            SyncCapacityIfNeeded();
            if (_capacity > 0 && _capacity >= capacity)
                return;

            _capacity = capacity;
        }

        public static bool TryAllocateNext(bool showError = true)
        {
            int index = JointPlan.Number + 1;
            if (!EnsureCapacity(index, showError))
                return false;

            // Storage for the slot is created here one index at a time, since EnsureCapacity never
            // sizes the plan store.
            JointPlanStoreAccess.Ensure(index);
            JointPlan.Number = index;
            return true;
        }

        public static bool EnsureCapacity(int requiredIndex, bool showError = true)
        {
            if (requiredIndex <= 0)
                return false;

            SyncCapacityIfNeeded();

            if (_capacity <= 0)
                AllocateInitial(Math.Max(256, requiredIndex));

            if (requiredIndex <= _capacity)
                return true;

            if (requiredIndex > 100000)
            {
                if (showError)
                    ShowCapacityError(100000);
                return false;
            }

            // NextCapacity's result becomes the figure directly. The comparison below still
            // decides success, so a result under requiredIndex is reported as failure.
            _capacity = ModelLimits.NextCapacity(
                requiredIndex,
                _capacity,
                100000);
            return requiredIndex <= _capacity;
        }

        private static void SyncCapacityIfNeeded()
        {
            int actualCount = JointPlan.Number;
            if (actualCount > _capacity)
                _capacity = actualCount;
        }

        private static void ShowCapacityError(int maxAllowed)
        {
            System.Windows.Forms.MessageBox.Show(
                string.Format(
                    "Cannot add more plan joint markers. Maximum supported count: {0:N0}.",
                    maxAllowed),
                "AMS - Model Capacity",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Section-marker variant with the same logic as the plan allocator: a 1,024 default, a 100,000
    /// limit, and per-index Ensure on JointSecStoreAccess.
    /// </summary>
    internal static class LegacyJointSecAllocator
    {
        private static int _capacity;

        public static int Capacity => _capacity;

        public static void SyncCapacityFromArrays()
        {
            _capacity = Math.Max(_capacity, StructuralModelStore.Instance.Model.JointSecPoints.Count);
            _capacity = Math.Max(_capacity, JointSEC.Number);
        }

        public static void ResetAndAllocateInitial(int capacity = 1024)
        {
            _capacity = 0;
            JointSEC.Number = 0;
            AllocateInitial(capacity);
            _capacity = Math.Max(_capacity, capacity);
        }

        public static void AllocateInitial(int capacity = 1024)
        {
            if (capacity <= 0)
                capacity = 1024;

            SyncCapacityIfNeeded();
            if (_capacity > 0 && _capacity >= capacity)
                return;

            _capacity = capacity;
        }

        public static bool TryAllocateNext(bool showError = true)
        {
            int index = JointSEC.Number + 1;
            if (!EnsureCapacity(index, showError))
                return false;

            JointSecStoreAccess.Ensure(index);
            JointSEC.Number = index;
            return true;
        }

        public static bool EnsureCapacity(int requiredIndex, bool showError = true)
        {
            if (requiredIndex <= 0)
                return false;

            SyncCapacityIfNeeded();

            if (_capacity <= 0)
                AllocateInitial(Math.Max(1024, requiredIndex));

            if (requiredIndex <= _capacity)
                return true;

            // Above 100,000 nothing changes, and a warning box naming the limit appears only if
            // showError is set.
            if (requiredIndex > 100000)
            {
                if (showError)
                    ShowCapacityError(100000);
                return false;
            }

            _capacity = ModelLimits.NextCapacity(
                requiredIndex,
                _capacity,
                100000);
            return requiredIndex <= _capacity;
        }

        private static void SyncCapacityIfNeeded()
        {
            int actualCount = JointSEC.Number;
            if (actualCount > _capacity)
                _capacity = actualCount;
        }

        private static void ShowCapacityError(int maxAllowed)
        {
            System.Windows.Forms.MessageBox.Show(
                string.Format(
                    "Cannot add more section joint markers. Maximum supported count: {0:N0}.",
                    maxAllowed),
                "AMS - Model Capacity",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }
}
