/*
 * Sizes four shared integer arrays, Myglobals.LineSa1 to LineSa4, to a capacity, grows them while
 * keeping earlier entries, and fills entries 1 to 10 with fixed default values. A reset nulls the
 * arrays, allocates them and then seeds the defaults, in that order, so the writes land in real
 * arrays. EnsureCapacity must be called before an index is written; it refuses anything above
 * 1,000 and can show a warning.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Line style arrays Myglobals.LineSa1..LineSa4 (index 0 unused).
    /// </summary>
    internal static class LegacyLineSaAllocator
    {
        /// <summary>
        /// Highest index the arrays are meant to hold, which can differ from their length; only the
        /// methods below change it.
        /// </summary>
        private static int _capacity;

        public static int Capacity => _capacity;

        public static void ResetAndAllocateInitial(int capacity = 32)
        {
            _capacity = 0;
            ClearArrays();
            AllocateInitial(capacity);
            // Seeding runs after allocation; if the capacity is below 10, e.g. 5, seeding first
            // grows the arrays to NextCapacity(10, 5, 1000).
            SeedDefaultPatterns();
        }

        public static void AllocateInitial(int capacity = 32)
        {
            if (capacity <= 0)
                capacity = 32;
            // The early return looks at capacity alone; a smaller nonzero capacity grows keeping
            // entries, and zero capacity allocates fresh arrays.
            if (_capacity > 0 && _capacity >= capacity)
                return;
            if (_capacity > 0 && _capacity < capacity)
                EnsureCapacity(capacity, showError: false);
            else
                AllocateFresh(capacity);
        }

        public static bool EnsureCapacity(int requiredIndex, bool showError = true)
        {
            if (requiredIndex <= 0)
                return false;
            // Zero capacity means nothing is allocated yet; AllocateInitial then allocates fresh,
            // at least 32, and does not call back here.
            if (_capacity <= 0)
                AllocateInitial(Math.Max(32, requiredIndex));
            if (requiredIndex <= _capacity)
                return true;

            int max = 1000;
            // Requests above 1,000 return false and leave the arrays unchanged.
            if (requiredIndex > max)
            {
                if (showError)
                    ShowCapacityError(max);
                return false;
            }

            int newCapacity = ModelLimits.NextCapacity(requiredIndex, _capacity, max);
            GrowTo(newCapacity);
            // Rechecked since the target returned by NextCapacity is not assumed to cover the
            // request.
            return requiredIndex <= _capacity;
        }

        public static void SeedDefaultPatterns()
        {
            // Index 10 is within the 1,000 limit, so this growth is expected to succeed and its
            // result is not checked; index 0 is never written and entries above 10 keep their
            // values.
            EnsureCapacity(10, showError: false);
            // Each call overwrites entries 1 to 10 with the same values.
            for (int i = 1; i <= 10; i++)
            {
                switch (i)
                {
                    // For entries 1 through 7, LineSa1 counts up 1..7 while LineSa2 counts down
                    // 7..1, so each pair sums to 8, and LineSa3 and LineSa4 repeat LineSa1 and
                    // LineSa2.
                    case 1:
                        Myglobals.LineSa1[i] = 1;
                        Myglobals.LineSa2[i] = 7;
                        Myglobals.LineSa3[i] = 1;
                        Myglobals.LineSa4[i] = 7;
                        break;
                    case 2:
                        Myglobals.LineSa1[i] = 2;
                        Myglobals.LineSa2[i] = 6;
                        Myglobals.LineSa3[i] = 2;
                        Myglobals.LineSa4[i] = 6;
                        break;
                    case 3:
                        Myglobals.LineSa1[i] = 3;
                        Myglobals.LineSa2[i] = 5;
                        Myglobals.LineSa3[i] = 3;
                        Myglobals.LineSa4[i] = 5;
                        break;
                    case 4:
                        Myglobals.LineSa1[i] = 4;
                        Myglobals.LineSa2[i] = 4;
                        Myglobals.LineSa3[i] = 4;
                        Myglobals.LineSa4[i] = 4;
                        break;
                    case 5:
                        Myglobals.LineSa1[i] = 5;
                        Myglobals.LineSa2[i] = 3;
                        Myglobals.LineSa3[i] = 5;
                        Myglobals.LineSa4[i] = 3;
                        break;
                    case 6:
                        Myglobals.LineSa1[i] = 6;
                        Myglobals.LineSa2[i] = 2;
                        Myglobals.LineSa3[i] = 6;
                        Myglobals.LineSa4[i] = 2;
                        break;
                    case 7:
                        Myglobals.LineSa1[i] = 7;
                        Myglobals.LineSa2[i] = 1;
                        Myglobals.LineSa3[i] = 7;
                        Myglobals.LineSa4[i] = 1;
                        break;
                    // From entry 8 on, LineSa2, LineSa3 and LineSa4 are all 1, and LineSa1 is 7, 8
                    // and 1 for entries 8, 9 and 10.
                    case 8:
                        Myglobals.LineSa1[i] = 7;
                        Myglobals.LineSa2[i] = 1;
                        Myglobals.LineSa3[i] = 1;
                        Myglobals.LineSa4[i] = 1;
                        break;
                    case 9:
                        Myglobals.LineSa1[i] = 8;
                        Myglobals.LineSa2[i] = 1;
                        Myglobals.LineSa3[i] = 1;
                        Myglobals.LineSa4[i] = 1;
                        break;
                    case 10:
                        Myglobals.LineSa1[i] = 1;
                        Myglobals.LineSa2[i] = 1;
                        Myglobals.LineSa3[i] = 1;
                        Myglobals.LineSa4[i] = 1;
                        break;
                }
            }
        }

        private static void AllocateFresh(int capacity)
        {
            // All four arrays get the same length, so one index addresses matching entries across
            // them.
            int idx = ModelLimits.RequiredArrayLength(capacity);
            Myglobals.LineSa1 = new int[idx];
            Myglobals.LineSa2 = new int[idx];
            Myglobals.LineSa3 = new int[idx];
            Myglobals.LineSa4 = new int[idx];
            _capacity = capacity;
        }

        private static void GrowTo(int newCapacity)
        {
            int newIdx = ModelLimits.RequiredArrayLength(newCapacity);
            int[] l1 = new int[newIdx];
            int[] l2 = new int[newIdx];
            int[] l3 = new int[newIdx];
            int[] l4 = new int[newIdx];

            if (Myglobals.LineSa1 != null)
            {
                // The copy length comes from LineSa1 alone, so all four arrays are expected to
                // share its length; a shorter new length truncates.
                int copy = Math.Min(Myglobals.LineSa1.Length, newIdx);
                Array.Copy(Myglobals.LineSa1, l1, copy);
                Array.Copy(Myglobals.LineSa2, l2, copy);
                Array.Copy(Myglobals.LineSa3, l3, copy);
                Array.Copy(Myglobals.LineSa4, l4, copy);
            }

            // The new arrays are published only after all four are filled.
            Myglobals.LineSa1 = l1;
            Myglobals.LineSa2 = l2;
            Myglobals.LineSa3 = l3;
            Myglobals.LineSa4 = l4;
            _capacity = newCapacity;
        }

        private static void ClearArrays()
        {
            Myglobals.LineSa1 = null;
            Myglobals.LineSa2 = null;
            Myglobals.LineSa3 = null;
            Myglobals.LineSa4 = null;
        }

        private static void ShowCapacityError(int maxAllowed)
            => MessageBox.Show(
                $"Cannot add more line dash patterns. Maximum supported count: {maxAllowed:N0}.",
                "AMS - Model Capacity", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }
}
