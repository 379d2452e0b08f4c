/*
 * Sizes three independent shared string arrays, Myglobals.TempFileName, TempFileNameArch and
 * TempFileNameArchE, each with its own capacity counter. The three public Ensure methods hand
 * their counter by ref, plus getter and setter delegates, to one shared routine. That routine
 * allocates, grows with copying, or refuses requests above 5,000. Growing keeps the existing names
 * and leaves the new slots null.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Undo callback filenames per manager.
    /// </summary>
    internal static class LegacyTempFileNameAllocator
    {
        private static int _mainCapacity;
        private static int _archCapacity;
        private static int _archECapacity;

        public static int MainCapacity => _mainCapacity;
        public static int ArchCapacity => _archCapacity;
        public static int ArchECapacity => _archECapacity;

        public static void ResetAndAllocateInitial(int capacity = 64)
        {
            // Counters are zeroed along with the arrays so the Ensure calls below allocate fresh
            // arrays instead of growing old ones.
            _mainCapacity = 0;
            _archCapacity = 0;
            _archECapacity = 0;
            ClearArrays();
            AllocateInitial(capacity);
        }

        public static void AllocateInitial(int capacity = 64)
        {
            if (capacity <= 0)
                capacity = 64;
            // Each array is sized separately; e.g. AllocateInitial(100) after a reset gives each a
            // capacity of 100, since Math.Max(64, 100) is 100. Arrays already at or above the
            // request are left alone.
            EnsureMainCapacity(capacity, showError: false);
            EnsureArchCapacity(capacity, showError: false);
            EnsureArchECapacity(capacity, showError: false);
        }

        public static bool EnsureMainCapacity(int requiredIndex, bool showError = true)
            => EnsureCapacity(requiredIndex, ref _mainCapacity,
                () => Myglobals.TempFileName, v => Myglobals.TempFileName = v,
                "undo temp file", showError);

        public static bool EnsureArchCapacity(int requiredIndex, bool showError = true)
            => EnsureCapacity(requiredIndex, ref _archCapacity,
                () => Myglobals.TempFileNameArch, v => Myglobals.TempFileNameArch = v,
                "arch undo temp file", showError);

        public static bool EnsureArchECapacity(int requiredIndex, bool showError = true)
            => EnsureCapacity(requiredIndex, ref _archECapacity,
                () => Myglobals.TempFileNameArchE, v => Myglobals.TempFileNameArchE = v,
                "arch-E undo temp file", showError);

        /// <summary>
        /// The ref counter and the delegates let one routine update whichever counter and array the
        /// caller chose; false means a zero or negative index, or one over the limit.
        /// </summary>
        private static bool EnsureCapacity(int requiredIndex, ref int capacity,
            Func<string[]> getArray, Action<string[]> setArray, string label, bool showError)
        {
            if (requiredIndex <= 0)
                return false;
            // Zero capacity triggers a fresh allocation of at least 64 slots before the range
            // check.
            if (capacity <= 0)
                AllocateSlot(getArray, setArray, ref capacity, Math.Max(64, requiredIndex));

            if (requiredIndex <= capacity)
                return true;

            int max = 5000;
            if (requiredIndex > max)
            {
                if (showError)
                    ShowCapacityError(label, max);
                return false;
            }

            int newCapacity = ModelLimits.NextCapacity(requiredIndex, capacity, max);
            GrowSlot(getArray, setArray, ref capacity, newCapacity);
            // Rechecked since NextCapacity's result is not assumed to reach the request.
            return requiredIndex <= capacity;
        }

        private static void AllocateSlot(
            Func<string[]> getArray,
            Action<string[]> setArray,
            ref int capacity,
            int newCapacity)
        {
            // Capacity becomes the requested count, while the array length comes from
            // RequiredArrayLength.
            int len = ModelLimits.RequiredArrayLength(newCapacity);
            setArray(new string[len]);
            capacity = newCapacity;
        }

        private static void GrowSlot(
            Func<string[]> getArray,
            Action<string[]> setArray,
            ref int capacity,
            int newCapacity)
        {
            int newLen = ModelLimits.RequiredArrayLength(newCapacity);
            string[] old = getArray();
            var grown = new string[newLen];
            // Names up to the shorter length are copied; slots past the old length stay null.
            if (old != null)
            {
                int copy = Math.Min(old.Length, newLen);
                Array.Copy(old, grown, copy);
            }
            setArray(grown);
            capacity = newCapacity;
        }

        private static void ClearArrays()
        {
            Myglobals.TempFileName = null;
            Myglobals.TempFileNameArch = null;
            Myglobals.TempFileNameArchE = null;
        }

        private static void ShowCapacityError(string label, int maxAllowed)
            => MessageBox.Show(
                $"Cannot add more {label} slots. Maximum supported count: {maxAllowed:N0}.",
                "AMS - Model Capacity", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }
}
