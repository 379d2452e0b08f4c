/*
 * Resizes legacy arrays while keeping their data, and tracks a limit on frame indices.
 * LegacyArrayResizeHelper creates missing arrays, keeps the shared prefix or top-left block when
 * sizes change, and turns an array length into a capacity that leaves out slot 0.
 * LegacyFrameAllocator only records the highest frame index granted so far and allocates no
 * storage.
 */
using System;

namespace MIBEZO.Core.Model
{
    internal static class LegacyArrayResizeHelper
    {
        /// <summary>
        /// A null array becomes a new zeroed array of newLength, and a matching length returns the
        /// same instance. Otherwise Array.Resize keeps the leading elements and either pads with
        /// zeros or truncates. The float, double and string overloads follow the same rules, with
        /// strings padded with null.
        /// </summary>
        public static void Resize1D(ref int[] array, int newLength)
        {
            if (array == null) { array = new int[newLength]; return; }
            if (array.Length == newLength) return;
            Array.Resize(ref array, newLength);
        }

        public static void Resize1D(ref float[] array, int newLength)
        {
            if (array == null) { array = new float[newLength]; return; }
            if (array.Length == newLength) return;
            Array.Resize(ref array, newLength);
        }

        public static void Resize1D(ref double[] array, int newLength)
        {
            if (array == null) { array = new double[newLength]; return; }
            if (array.Length == newLength) return;
            Array.Resize(ref array, newLength);
        }

        public static void Resize1D(ref string[] array, int newLength)
        {
            if (array == null) { array = new string[newLength]; return; }
            if (array.Length == newLength) return;
            Array.Resize(ref array, newLength);
        }

        /// <summary>
        /// Columns below 1 are raised to 1, and only the overlapping block is copied. Resizing a
        /// 3×6 array to 5×6 keeps rows 0 to 2 and zero-fills rows 3 and 4, while shrinking rows or
        /// columns drops the rest. A real resize builds a new array, so references to the old one
        /// keep the old contents. The double and float overloads follow the same steps.
        /// </summary>
        public static void Resize2D(ref int[,] array, int newRows, int columns)
        {
            if (columns < 1) columns = 1;
            if (array == null) { array = new int[newRows, columns]; return; }
            if (array.GetLength(0) == newRows && array.GetLength(1) == columns) return;
            int oldRows = array.GetLength(0);
            int copyCols = Math.Min(columns, array.GetLength(1));
            var resized = new int[newRows, columns];
            for (int i = 0; i < Math.Min(oldRows, newRows); i++)
                for (int j = 0; j < copyCols; j++) resized[i, j] = array[i, j];
            array = resized;
        }

        public static void Resize2D(ref double[,] array, int newRows, int columns)
        {
            if (columns < 1) columns = 1;
            if (array == null) { array = new double[newRows, columns]; return; }
            if (array.GetLength(0) == newRows && array.GetLength(1) == columns) return;
            int oldRows = array.GetLength(0);
            int copyCols = Math.Min(columns, array.GetLength(1));
            var resized = new double[newRows, columns];
            for (int i = 0; i < Math.Min(oldRows, newRows); i++)
                for (int j = 0; j < copyCols; j++) resized[i, j] = array[i, j];
            array = resized;
        }

        public static void Resize2D(ref float[,] array, int newRows, int columns)
        {
            if (columns < 1) columns = 1;
            if (array == null) { array = new float[newRows, columns]; return; }
            if (array.GetLength(0) == newRows && array.GetLength(1) == columns) return;
            int oldRows = array.GetLength(0);
            int copyCols = Math.Min(columns, array.GetLength(1));
            var resized = new float[newRows, columns];
            for (int i = 0; i < Math.Min(oldRows, newRows); i++)
                for (int j = 0; j < copyCols; j++) resized[i, j] = array[i, j];
            array = resized;
        }

        /// <summary>
        /// Slot 0 is not counted, so a one-dimensional array of length 10001 yields 10000; a null
        /// or empty array gives 0.
        /// </summary>
        public static int UsableCapacity(Array array)
        {
            if (array == null || array.Length == 0) return 0;
            return array.Length - 1;
        }
    }

    internal static class LegacyFrameAllocator
    {
        private static int _capacity;

        public static int Capacity => _capacity;

        /// <summary>
        /// Sets capacity outright, which can lower it; zero or a negative value becomes 20000.
        /// </summary>
        public static void AllocateInitial(int capacity = 20000)
        {
            _capacity = capacity <= 0 ? 20000 : capacity;
        }

        /// <summary>
        /// Capacity only rises here, to the requested index: 20000 stays 20000 for index 150 and
        /// becomes 25000 for index 25000. An index of 0 or less fails. An index above 2,000,000
        /// also fails, shows an optional message box and leaves capacity unchanged.
        /// </summary>
        public static bool EnsureCapacity(int requiredIndex, bool showError = true)
        {
            if (requiredIndex <= 0) return false;
            const int maxAllowed = 2000000;
            if (requiredIndex > maxAllowed)
            {
                if (showError) ShowCapacityError(maxAllowed);
                return false;
            }

            _capacity = Math.Max(_capacity, requiredIndex);
            return true;
        }

        private static void ShowCapacityError(int maxAllowed)
        {
            System.Windows.Forms.MessageBox.Show(
                $"Cannot add more frame elements. Maximum supported count: {maxAllowed:N0}.",
                "AMS - Model Capacity",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Exclamation);
        }
    }
}
