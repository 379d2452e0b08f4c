/*
 * Keeps six shared elevation arrays in Myglobals sized for a row capacity, allocating them fresh
 * or growing them while keeping existing rows. _capacity is the row count they are meant to hold,
 * and each sync pulls it up to Myglobals.AriaNoELEV, the count in use. ResetAndAllocateInitial
 * starts over, and EnsureCapacity runs before a row index is written. Both end in AllocateFresh or
 * GrowTo, which replace all six arrays together.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Elevation scratch grid.
    /// </summary>
    internal static class LegacyElevScratchAllocator
    {
        /// <summary>
        /// Row capacity, not array length; RequiredArrayLength maps it to the length actually
        /// allocated.
        /// </summary>
        private static int _capacity;

        public static int Capacity => _capacity;

        /// <summary>
        /// Raises capacity to the in-use count without allocating anything, e.g. 256 with
        /// AriaNoELEV at 300 becomes 300; it never lowers it.
        /// </summary>
        public static void SyncCapacityFromUsage()
        {
            _capacity = Math.Max(_capacity, Myglobals.AriaNoELEV);
        }

        public static void ResetAndAllocateInitial(int capacity = 256)
        {
            // Arrays are nulled first so AllocateInitial cannot take its early return and must
            // build new ones.
            _capacity = 0;
            ClearArrays();
            AllocateInitial(capacity);
        }

        public static void AllocateInitial(int capacity = 256)
        {
            if (capacity <= 0)
                capacity = 256;
            SyncCapacityIfNeeded();
            // Returns early only when the arrays exist and already cover the request; e.g. with
            // arrays null and 300 in use, a request for 256 allocates fresh arrays for 300 rows.
            if (_capacity > 0 && _capacity >= capacity && Myglobals.AriaPointNoELEV != null)
                return;
            if (_capacity > 0 && _capacity < capacity)
                EnsureCapacity(capacity, showError: false);
            else
                AllocateFresh(Math.Max(capacity, _capacity));
        }

        public static bool EnsureCapacity(int requiredRowIndex, bool showError = true)
        {
            if (requiredRowIndex <= 0)
                return false;

            SyncCapacityIfNeeded();
            // With capacity zero, AllocateInitial goes straight to AllocateFresh, so it does not
            // call back into this method.
            if (_capacity <= 0)
                AllocateInitial(Math.Max(256, requiredRowIndex));

            if (requiredRowIndex <= _capacity)
                return true;

            int max = 100000;
            // Requests above 100,000 rows return false and leave the arrays as they are.
            if (requiredRowIndex > max)
            {
                if (showError)
                    ShowCapacityError(max);
                return false;
            }

            int newRows = ModelLimits.NextCapacity(requiredRowIndex, _capacity, max);
            GrowTo(newRows);
            // Rechecked because NextCapacity's result is not assumed to reach the request.
            return requiredRowIndex <= _capacity;
        }

        private static void SyncCapacityIfNeeded()
        {
            int used = Myglobals.AriaNoELEV;
            if (used > _capacity)
                _capacity = used;
        }

        private static void AllocateFresh(int rowCapacity)
        {
            int idx = ModelLimits.RequiredArrayLength(rowCapacity);
            const int colRanges = 6;

            Myglobals.AriaPointNoELEV = new int[idx];
            Myglobals.p1XELEV = new int[idx, colRanges];
            Myglobals.p1YELEV = new int[idx, colRanges];
            Myglobals.p1XELEVR = new double[idx, colRanges];
            Myglobals.p1YELEVR = new double[idx, colRanges];
            Myglobals.p1ZELEVR = new double[idx, colRanges];

            _capacity = rowCapacity;
        }

        private static void GrowTo(int newRowCapacity)
        {
            int newIdx = ModelLimits.RequiredArrayLength(newRowCapacity);
            const int colRanges = 6;

            int[] aria = new int[newIdx];
            int[,] p1x = new int[newIdx, colRanges];
            int[,] p1y = new int[newIdx, colRanges];
            double[,] p1xr = new double[newIdx, colRanges];
            double[,] p1yr = new double[newIdx, colRanges];
            double[,] p1zr = new double[newIdx, colRanges];

            if (Myglobals.AriaPointNoELEV != null)
            {
                int copyRows = Math.Min(Myglobals.AriaPointNoELEV.Length, newIdx);
                Array.Copy(Myglobals.AriaPointNoELEV, aria, copyRows);

                if (Myglobals.p1XELEV != null)
                {
                    // Copying cell by cell keeps each [r, c] in place even when the old column
                    // count differs, which a flat Array.Copy of 2D arrays would not; all five 2D
                    // arrays are read using p1XELEV's shape.
                    int oldRows = Myglobals.p1XELEV.GetLength(0);
                    int oldRanges = Myglobals.p1XELEV.GetLength(1);
                    int copyRanges = Math.Min(colRanges, oldRanges);
                    for (int r = 0; r < Math.Min(copyRows, oldRows); r++)
                    {
                        for (int c = 0; c < copyRanges; c++)
                        {
                            p1x[r, c] = Myglobals.p1XELEV[r, c];
                            p1y[r, c] = Myglobals.p1YELEV[r, c];
                            p1xr[r, c] = Myglobals.p1XELEVR[r, c];
                            p1yr[r, c] = Myglobals.p1YELEVR[r, c];
                            p1zr[r, c] = Myglobals.p1ZELEVR[r, c];
                        }
                    }
                }
            }

            // All six globals are replaced only after the new arrays are filled.
            Myglobals.AriaPointNoELEV = aria;
            Myglobals.p1XELEV = p1x;
            Myglobals.p1YELEV = p1y;
            Myglobals.p1XELEVR = p1xr;
            Myglobals.p1YELEVR = p1yr;
            Myglobals.p1ZELEVR = p1zr;
            _capacity = newRowCapacity;
        }

        private static void ClearArrays()
        {
            // _capacity is left as is; ResetAndAllocateInitial zeroes it itself.
            Myglobals.AriaPointNoELEV = null;
            Myglobals.p1XELEV = null;
            Myglobals.p1YELEV = null;
            Myglobals.p1XELEVR = null;
            Myglobals.p1YELEVR = null;
            Myglobals.p1ZELEVR = null;
        }

        private static void ShowCapacityError(int maxAllowed)
            => MessageBox.Show(
                $"Cannot add more elevation areas. Maximum supported count: {maxAllowed:N0}.",
                "AMS - Model Capacity", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }
}
