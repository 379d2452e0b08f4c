/*
 * Tracks how many joints the shared model can hold and sizes the joint mass array MassNodeR to
 * match. _capacity is the largest joint index that currently fits. Fresh allocation and growth
 * both size MassNodeR through ModelLimits.RequiredArrayLength with six columns.
 * TryAllocateNextJoint raises Joint.Number only after EnsureCapacity confirms the new index fits.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO.Core.Model
{
    internal static class LegacyJointAllocator
    {
        private static int _capacity;
        public static int Capacity => _capacity;

        public static void SyncCapacityFromArrays()
        {
            _capacity = LegacyArrayResizeHelper.UsableCapacity(StructuralModelStore.Instance.MassNodeR);
        }

        /// <summary>
        /// Discards the current array and allocates a new zeroed one, even when capacity was
        /// already larger.
        /// </summary>
        public static void ResetAndAllocateInitial(int capacity = 10000)
        {
            _capacity = 0;
            AllocateFresh(capacity <= 0 ? 10000 : capacity);
        }

        /// <summary>
        /// Never shrinks. A request at or below the current capacity does nothing, a larger one
        /// grows the array while keeping existing rows, and only a zero capacity allocates from
        /// scratch.
        /// </summary>
        public static void AllocateInitial(int capacity = 10000)
        {
            if (capacity <= 0) capacity = 10000;
            if (_capacity >= capacity) return;
            if (_capacity > 0 && _capacity < capacity)
            {
                GrowToCapacity(capacity);
                return;
            }
            AllocateFresh(capacity);
        }

        /// <summary>
        /// Index 0 only ensures that initial storage exists, and a negative index fails. Growth
        /// uses ModelLimits.NextCapacity bounded by 2,000,000. An index above that limit fails,
        /// shows a message box when showError is set, and leaves capacity unchanged.
        /// </summary>
        public static bool EnsureCapacity(int requiredIndex, bool showError = true)
        {
            if (requiredIndex < 0) return false;
            if (requiredIndex == 0)
            {
                if (_capacity <= 0) AllocateInitial(10000);
                return true;
            }

            if (_capacity <= 0)
                AllocateInitial(Math.Max(10000, requiredIndex));

            if (requiredIndex <= _capacity) return true;

            const int maxAllowed = 2000000;
            if (requiredIndex > maxAllowed)
            {
                if (showError) ShowCapacityError("joints", maxAllowed);
                return false;
            }

            int newCapacity = ModelLimits.NextCapacity(requiredIndex, _capacity, maxAllowed);
            GrowToCapacity(newCapacity);
            return requiredIndex <= _capacity;
        }

        private static void AllocateFresh(int capacity)
        {
            _capacity = capacity;
            int arrayLength = ModelLimits.RequiredArrayLength(capacity);

            StructuralModelStore.Instance.MassNodeR = new double[arrayLength, 6];
        }

        private static void GrowToCapacity(int newCapacity)
        {
            int arrayLength = ModelLimits.RequiredArrayLength(newCapacity);

            var massNodeR = StructuralModelStore.Instance.MassNodeR;
            LegacyArrayResizeHelper.Resize2D(ref massNodeR, arrayLength, 6);
            StructuralModelStore.Instance.MassNodeR = massNodeR;

            _capacity = newCapacity;
        }

        internal static int ResolveLoadPatternSlots()
        {
            return 101;
        }

        public static bool TryAllocateNextJoint(bool showError = true)
        {
            // If capacity cannot be secured, Joint.Number stays at its old value and false is
            // returned.
            int next = Joint.Number + 1;
            if (!EnsureCapacity(next, showError)) return false;
            Joint.Number = next;
            return true;
        }

        private static void ShowCapacityError(string elementName, int maxAllowed)
        {
            MessageBox.Show(
                $"Cannot add more {elementName}. Maximum supported count: {maxAllowed:N0}.",
                "AMS - Model Capacity",
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);
        }
    }
}
