/*
 * Gives 1-based access to the load patterns, load cases and load combinations of the
 * StructuralModelStore singleton, using the same scheme for each. Try methods read without
 * creating, capacity methods append default entries until the count is reached, and Ensure methods
 * grow the collection and then return the entry at the index. The class also exposes the model's
 * reducible load factors and clamp helpers with fixed upper limits.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Централен safe достъп до loads subtree от <see cref="StructuralModelStore"/> (1-based индекси).
    /// </summary>
    public static class LoadsStoreAccess
    {
        /// <summary>
        /// Upper limits for the Clamp helpers at the end of the class; every clamp keeps 0 as a
        /// valid lower bound.
        /// </summary>
        public const int MaxSecondaryIndex = 99;
        public const int MaxDirIndex = 5;
        public const int MaxAppliedIndex = 20;
        public const int MaxReducibleIndex = 100;

        /// <summary>
        /// Non-positive indexes fail immediately with a null pattern; the store is consulted only
        /// for 1 and above.
        /// </summary>
        public static bool TryGetLoadPattern(int oneBasedIndex, out StructuralLoadPattern pattern)
        {
            pattern = null;
            if (oneBasedIndex <= 0)
                return false;
            return StructuralModelStore.Instance.Model.LoadPatterns.TryGet(oneBasedIndex, out pattern);
        }

        /// <summary>
        /// Growth never removes entries and does not mark the store dirty; a count of zero or less
        /// does nothing.
        /// </summary>
        public static void EnsureLoadPatternCapacity(int count)
        {
            if (count <= 0)
                return;
            IndexedEntityCollection<StructuralLoadPattern> c = StructuralModelStore.Instance.Model.LoadPatterns;
            while (c.Count < count)
                c.Add(new Func<int, StructuralLoadPattern>(index => new StructuralLoadPattern { Index = index }));
        }

        /// <summary>
        /// Throws for indexes below 1; otherwise the indexer is reached only after Count is at
        /// least the index.
        /// </summary>
        public static StructuralLoadPattern EnsureLoadPattern(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based load pattern indexing.");
            EnsureLoadPatternCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.LoadPatterns[oneBasedIndex];
        }

        public static bool TryGetLoadCase(int oneBasedIndex, out StructuralLoadCase loadCase)
        {
            loadCase = null;
            if (oneBasedIndex <= 0)
                return false;
            return StructuralModelStore.Instance.Model.LoadCases.TryGet(oneBasedIndex, out loadCase);
        }

        public static void EnsureLoadCaseCapacity(int count)
        {
            if (count <= 0)
                return;
            IndexedEntityCollection<StructuralLoadCase> c = StructuralModelStore.Instance.Model.LoadCases;
            while (c.Count < count)
                c.Add(new Func<int, StructuralLoadCase>(index => new StructuralLoadCase { Index = index }));
        }

        /// <summary>
        /// Same rule for load cases: EnsureLoadCase(5) on a collection of 2 appends three entries
        /// and returns the one at index 5.
        /// </summary>
        public static StructuralLoadCase EnsureLoadCase(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based load case indexing.");
            EnsureLoadCaseCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.LoadCases[oneBasedIndex];
        }

        public static bool TryGetLoadCombination(int oneBasedIndex, out StructuralLoadCombination combination)
        {
            combination = null;
            if (oneBasedIndex <= 0)
                return false;
            return StructuralModelStore.Instance.Model.LoadCombinations.TryGet(oneBasedIndex, out combination);
        }

        public static void EnsureLoadCombinationCapacity(int count)
        {
            if (count <= 0)
                return;
            IndexedEntityCollection<StructuralLoadCombination> c = StructuralModelStore.Instance.Model.LoadCombinations;
            while (c.Count < count)
                c.Add(new Func<int, StructuralLoadCombination>(index => new StructuralLoadCombination { Index = index }));
        }

        /// <summary>
        /// Same grow-then-index sequence for load combinations.
        /// </summary>
        public static StructuralLoadCombination EnsureLoadCombination(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based load combination indexing.");
            EnsureLoadCombinationCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.LoadCombinations[oneBasedIndex];
        }

        /// <summary>
        /// Read from the current model on each access; no null check or initialization happens
        /// here.
        /// </summary>
        public static StructuralReducibleLoadFactors ReducibleLoadFactors => StructuralModelStore.Instance.Model.ReducibleLoadFactors;

        internal static void MarkDirty()
        {
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Pins an index into 0..99; for example, -3 becomes 0, 42 stays 42 and 150 becomes 99.
        /// </summary>
        internal static int ClampSecondary(int index) => index < 0 ? 0 : (index > MaxSecondaryIndex ? MaxSecondaryIndex : index);
        /// <summary>
        /// Same clamping against 5, 20 and 100: ClampDir(7) gives 5, ClampApplied(20) stays 20 and
        /// ClampReducible(101) gives 100.
        /// </summary>
        internal static int ClampDir(int index) => index < 0 ? 0 : (index > MaxDirIndex ? MaxDirIndex : index);
        internal static int ClampApplied(int index) => index < 0 ? 0 : (index > MaxAppliedIndex ? MaxAppliedIndex : index);
        internal static int ClampReducible(int index) => index < 0 ? 0 : (index > MaxReducibleIndex ? MaxReducibleIndex : index);
    }
}
