using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Централен безопасен достъп до sections от <see cref="StructuralModelStore"/> (Store index е 1-базиран, както AMS/ETABS).
    /// </summary>
    public static class SectionStoreAccess
    {
        /// <summary>Максимален secondary index в Store.</summary>
        public const int MaxSecondaryIndex = 99;
        /// <summary>Максимален tertiary index: 5 slot-а 0…4.</summary>
        public const int MaxTertiaryIndex = 4;
        /// <summary>Максимален fiber index: 1000 slot-а.</summary>
        public const int MaxFiberIndex = 999;
        /// <summary>
        /// Returns false for zero or negative indexes without touching the store, so callers can
        /// probe any value and get a null section.
        /// </summary>
        public static bool TryGetSection(int oneBasedIndex, out StructuralSection section)
        {
            section = null;
            if (oneBasedIndex <= 0)
                return false;
            return StructuralModelStore.Instance.Model.Sections.TryGet(oneBasedIndex, out section);
        }

        /// <summary>
        /// Grows the section list until it holds at least count entries; a count of zero or less,
        /// or one already covered, adds nothing.
        /// </summary>
        public static void EnsureSectionCapacity(int count)
        {
            if (count <= 0)
                return;
            IndexedEntityCollection<StructuralSection> c = StructuralModelStore.Instance.Model.Sections;
            // Each Add receives a factory that gets the new slot's index, so a slot created here
            // already knows its own position.
            while (c.Count < count)
                c.Add(new Func<int, StructuralSection>(index => new StructuralSection { Index = index }));
        }

        /// <summary>
        /// Creates any missing slots up to the index first, so the indexer below cannot fail for a
        /// positive index; zero or negative throws.
        /// </summary>
        public static StructuralSection EnsureSection(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based section indexing.");
            EnsureSectionCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.Sections[oneBasedIndex];
        }

        /// <summary>
        /// Growing capacity does not mark the model as modified; callers that change a section must
        /// call this themselves.
        /// </summary>
        internal static void MarkDirty()
        {
            StructuralModelStore.Instance.MarkDirty();
        }
        /// <summary>Граници на secondary index (0…99).</summary>
        internal static int ClampSecondary(int index) => index < 0 ? 0 : (index > MaxSecondaryIndex ? MaxSecondaryIndex : index);
        /// <summary>5 slot-а tertiary (0…4).</summary>
        internal static int ClampTertiary(int index) => index < 0 ? 0 : (index > MaxTertiaryIndex ? MaxTertiaryIndex : index);
        /// <summary>Стойности 0…999 (fiber rows); 1000 slot-а в Store.</summary>
        internal static int ClampFiber(int index) => index < 0 ? 0 : (index > MaxFiberIndex ? MaxFiberIndex : index);
    }
}
