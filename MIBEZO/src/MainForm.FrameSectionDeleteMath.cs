using System.Collections.Generic;
using System.Text;

namespace MIBEZO
{
    // ------------------------------------------------------------------
    // Frame-section deletion math (pure - reachable from the debug
    // self-test). After sections are removed from a list, every later
    // index reference must be remapped to the compacted list.
    // ------------------------------------------------------------------
    internal static class FrameSectionDeleteMath
    {
        // Remap one index after the given indexes were removed, applied
        // in order: a reference to a removed index itself becomes 0
        // (unreferenced); a reference above it shifts down by one; 0 or
        // a negative index is left as it is.
        public static int RemapIndexAfterDeletes(int index, IList<int> deletedInOrder)
        {
            // Valid references start at 1. 0 means "no section", and that meaning is kept by the
            // loop.
            int idx = index;
            if (deletedInOrder == null) return idx;
            foreach (int d in deletedInOrder)
            {
                // Once a reference is 0 or negative, later removals must not move it again.
                if (idx <= 0) break;
                // Each deleted index is compared with the already-shifted value. So deletedInOrder
                // must hold each index as it was when that removal happened. R5: 4 becomes 3 after
                // removing 2, then removing 3 hits it and gives 0.
                if (idx == d) idx = 0;
                else if (idx > d) idx--;
            }
            return idx;
        }

        // Debug-self-test gates:
        //   (R1) single removal below: later indexes shift down
        //   (R2) entries before the removal untouched
        //   (R3) ref at the removed index itself -> 0
        //   (R4) two removals: composed shift
        //   (R5) ref hit by a later removal after shifting -> 0
        public static string SelfTest()
        {
            StringBuilder sb = new StringBuilder();
            if (RemapIndexAfterDeletes(5, new int[] { 2 }) != 4) sb.AppendLine("R1");
            if (RemapIndexAfterDeletes(1, new int[] { 2 }) != 1) sb.AppendLine("R2");
            if (RemapIndexAfterDeletes(2, new int[] { 2 }) != 0) sb.AppendLine("R3");
            if (RemapIndexAfterDeletes(5, new int[] { 2, 3 }) != 3) sb.AppendLine("R4");
            if (RemapIndexAfterDeletes(4, new int[] { 2, 3 }) != 0) sb.AppendLine("R5");
            return sb.Length == 0 ? null : sb.ToString();
        }
    }
}
