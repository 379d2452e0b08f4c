using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>Stair/slab railing type: caps, posts, horizontal rails, optional infill.</summary>
    public class StructuralRailingType : IStructuralEntity
    {
        /// <summary>Straight bars between horizontal rails from infill start rail to infill end rail.</summary>
        public const int InfillVertical = 0;
        /// <summary>Top/bottom caps and optional mid rail only (stair drawing convention).</summary>
        public const int InfillNone = 1;

        /// <summary>Minimum horizontal rails when editing a type (2 = top + bottom).</summary>
        public const int MinHorizontalRails = 2;
        /// <summary>Maximum horizontal rails (evenly spaced from bottom to top).</summary>
        public const int MaxHorizontalRails = 8;

        /// <summary>
        /// Looked up by StructuralRailingElement.TypeIndex.
        /// </summary>
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>Overall railing height (m).</summary>
        public double Height { get; set; } = 1.0;
        /// <summary>Post spacing along the edge (m).</summary>
        public double PostSpacing { get; set; } = 1.0;
        public double PostSize { get; set; } = 0.04;
        public double RailSize { get; set; } = 0.03;
        public double BarSize { get; set; } = 0.012;
        public double BottomRailZ { get; set; } = 0.05;
        /// <summary>Vertical spacing between infill bars (m).</summary>
        public double InfillSpacing { get; set; } = 0.12;
        /// <summary>Legacy: derived from HorizontalRailCount on load/normalize (2 = no mid rail, 3 = legacy mid rail).</summary>
        public int HasMidRail { get; set; } = 1;
        /// <summary>Horizontal rail count (2–8). Spacing follows <see cref="BuildRailHeights"/>.</summary>
        public int HorizontalRailCount { get; set; } = 3;
        /// <summary>Infill stops below rail <see cref="InfillFromRail"/> (cap at or above it), drawn as cap.</summary>
        public int InfillFromRail { get; set; } = 1;
        /// <summary>Infill begins at or above rail <see cref="InfillToRail"/>.</summary>
        public int InfillToRail { get; set; } = 3;
        public int InfillKind { get; set; } = InfillVertical;

        /// <summary>
        /// An out-of-range count falls back to HasMidRail: non-zero gives 3 rails, zero gives 2, so
        /// the result always lies between 2 and 8.
        /// </summary>
        public int ResolvedHorizontalRailCount()
        {
            if (HorizontalRailCount >= MinHorizontalRails && HorizontalRailCount <= MaxHorizontalRails)
                return HorizontalRailCount;
            return HasMidRail != 0 ? 3 : 2;
        }

        /// <summary>
        /// Brings the count and the infill rails into range with 1 ≤ from &lt; to ≤ n. Example: n =
        /// 3 with from = 3 and to = 3 gives from = 2, to = 3.
        /// </summary>
        public void NormalizeRailLayout()
        {
            int n = ResolvedHorizontalRailCount();
            HorizontalRailCount = n;
            HasMidRail = n >= 3 ? 1 : 0;
            if (InfillFromRail < 1) InfillFromRail = 1;
            // A to-rail below 1 means the top rail, while a from-rail past n resets to the bottom
            // rail.
            if (InfillToRail < 1) InfillToRail = n;
            if (InfillFromRail > n) InfillFromRail = 1;
            if (InfillToRail > n) InfillToRail = n;
            if (InfillFromRail >= InfillToRail)
            {
                if (InfillFromRail < n)
                    InfillToRail = InfillFromRail + 1;
                else
                {
                    InfillFromRail = Math.Max(1, n - 1);
                    InfillToRail = n;
                }
            }
        }

        /// <summary>
        /// Rails are spaced evenly from bottomZ to height. Example: height 1.0, bottomZ 0.05, n 3,
        /// rail 2 gives 0.05 + 0.95 × 1/2 = 0.525.
        /// </summary>
        public double RailHeightAt(int index1, double height, double bottomZ)
        {
            int n = ResolvedHorizontalRailCount();
            // Heights under 0.1 become 1.0, and a bottomZ above 45% of the height is pulled down
            // to 15% of it.
            if (height < 0.1) height = 1.0;
            if (bottomZ < 0.02) bottomZ = 0.05;
            if (bottomZ > height * 0.45) bottomZ = Math.Max(0.02, height * 0.15);
            if (n <= 1) return height;
            if (index1 < 1) index1 = 1;
            // Rail numbers are clamped to 1..n instead of rejected.
            if (index1 > n) index1 = n;
            return bottomZ + ((height - bottomZ) * (index1 - 1) / (n - 1));
        }

        /// <summary>
        /// This getter also rewrites the type's rail fields as it normalizes them.
        /// </summary>
        public void GetInfillRailRange(out int fromRail, out int toRail)
        {
            NormalizeRailLayout();
            fromRail = InfillFromRail;
            toRail = InfillToRail;
        }

        /// <summary>
        /// Normalizes the type in place; a null type yields three rails at bottomZ, mid-height and
        /// the top.
        /// </summary>
        public static double[] BuildRailHeights(StructuralRailingType t, double height, double bottomZ)
        {
            if (height < 0.1) height = 1.0;
            if (bottomZ < 0.02) bottomZ = 0.05;
            if (t == null)
                return new[] { bottomZ, height * 0.5, height };

            t.NormalizeRailLayout();
            int n = t.ResolvedHorizontalRailCount();
            double[] o = new double[n];
            for (int i = 0; i < n; i++)
                o[i] = t.RailHeightAt(i + 1, height, bottomZ);
            return o;
        }
    }
}
