/*
 * Keeps three parallel global coordinate arrays, PointXTemp, PointYTemp and PointZTemp, sized for
 * temporary draw points, with PointNumbersTemp as the count in use. EnsureCapacity grows all three
 * together up to 100,000 points, copying existing values into new arrays. ResetAndAllocateInitial
 * drops the arrays and allocates a fresh 256-point block. Array length per capacity comes from
 * ModelLimits.RequiredArrayLength, so capacity is a point count, not an array length.
 */
using System;

namespace MIBEZO.Core.Model
{
    internal static class LegacyPointTempAllocator
    {
        private static int _capacity;

        public static int Capacity => _capacity;

        /// <summary>
        /// Raises the figure to PointNumbersTemp without checking the arrays, unlike
        /// SyncCapacityIfNeeded.
        /// </summary>
        public static void SyncCapacityFromUsage()
        {
            _capacity = Math.Max(_capacity, Myglobals.PointNumbersTemp);
        }

        public static void ResetAndAllocateInitial(int capacity = 256)
        {
            _capacity = 0;
            // Arrays are nulled first so the sync in AllocateInitial finds nothing to adopt and a
            // new block is created. PointNumbersTemp itself is not reset.
            ClearArrays();
            AllocateInitial(capacity);
        }

        public static void AllocateInitial(int capacity = 256)
        {
            if (capacity <= 0)
                capacity = 256;

            SyncCapacityIfNeeded();
            if (_capacity > 0 && _capacity >= capacity)
                return;

            if (_capacity > 0 && _capacity < capacity)
            {
                EnsureCapacity(capacity, false);
                return;
            }

            AllocateFresh(capacity);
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

            int newCapacity = ModelLimits.NextCapacity(
                requiredIndex,
                _capacity,
                100000);

            GrowTo(newCapacity);
            return requiredIndex <= _capacity;
        }

        private static void SyncCapacityIfNeeded()
        {
            int actualCount = Myglobals.PointNumbersTemp;
            // The count is adopted only when the X array exists and is long enough for it, so this
            // path does not claim points the X array cannot hold.
            if (actualCount > _capacity && Myglobals.PointXTemp != null
                && ModelLimits.RequiredArrayLength(actualCount) <= Myglobals.PointXTemp.Length)
                _capacity = actualCount;
        }

        private static void AllocateFresh(int capacity)
        {
            int arrayLength = ModelLimits.RequiredArrayLength(capacity);

            // Any earlier arrays are replaced without copying their contents.
            Myglobals.PointXTemp = new double[arrayLength];
            Myglobals.PointYTemp = new double[arrayLength];
            Myglobals.PointZTemp = new double[arrayLength];
            _capacity = capacity;
        }

        private static void GrowTo(int newCapacity)
        {
            int newArrayLength = ModelLimits.RequiredArrayLength(newCapacity);

            double[] newX = new double[newArrayLength];
            double[] newY = new double[newArrayLength];
            double[] newZ = new double[newArrayLength];

            // Copying stops at the shorter length. Y and Z are taken to be at least as long as X,
            // which holds because AllocateFresh and GrowTo create the three arrays with equal
            // lengths.
            if (Myglobals.PointXTemp != null)
            {
                int copiedLength = Math.Min(Myglobals.PointXTemp.Length, newArrayLength);
                Array.Copy(Myglobals.PointXTemp, newX, copiedLength);
                Array.Copy(Myglobals.PointYTemp, newY, copiedLength);
                Array.Copy(Myglobals.PointZTemp, newZ, copiedLength);
            }

            // All three arrays are swapped in together so they stay the same length.
            Myglobals.PointXTemp = newX;
            Myglobals.PointYTemp = newY;
            Myglobals.PointZTemp = newZ;
            _capacity = newCapacity;
        }

        private static void ClearArrays()
        {
            Myglobals.PointXTemp = null;
            Myglobals.PointYTemp = null;
            Myglobals.PointZTemp = null;
        }

        private static void ShowCapacityError(int maxAllowed)
        {
            System.Windows.Forms.MessageBox.Show(
                string.Format(
                    "Cannot add more temporary draw points. Maximum supported count: {0:N0}.",
                    maxAllowed),
                "AMS - Model Capacity",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }
}
