/*
 * Maps legacy 0-based story slots onto the 1-based story collection of the StructuralModelStore
 * singleton, where legacy slot n is store index n + 1 and store index 1 is the base. Lookups
 * return nothing for negative or missing slots, while Ensure calls grow the collection and name
 * store index 1 "Base" when it is created. The two indexer facades act like fixed-length legacy
 * arrays: reads never create stories, and writes create the slot if needed, apply a delegate to
 * the story and flag the store dirty.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Safe достъп до story slot-ове от <see cref="StructuralModelStore"/> (Store index е 1-базиран: 1 = base).
    /// Legacy кодът остава 0-базиран: legacy 0 ↔ Store 1.
    /// </summary>
    public static class StoryStoreAccess
    {
        /// <summary>
        /// Fixed length that both facades report through FacadeLength, whatever the number of
        /// stories.
        /// </summary>
        public const int MaxLegacySlots = 100;

        /// <summary>
        /// Legacy 0 maps to store 1, the base, and store 4 maps back to legacy 3.
        /// </summary>
        public static int ToStoreIndex(int legacyZeroBased) => legacyZeroBased + 1;
        public static int ToLegacyIndex(int storeOneBased) => storeOneBased - 1;

        public static bool TryGetStory(int storeOneBasedIndex, out StructuralStory story)
        {
            story = null;
            if (storeOneBasedIndex <= 0)
                return false;
            return StructuralModelStore.Instance.Model.Stories.TryGet(storeOneBasedIndex, out story);
        }

        public static bool TryGetStoryByLegacyIndex(int legacyZeroBased, out StructuralStory story)
        {
            story = null;
            if (legacyZeroBased < 0)
                return false;
            return TryGetStory(ToStoreIndex(legacyZeroBased), out story);
        }

        /// <summary>
        /// Each appended story takes its Index from the factory argument. Only index 1 is flagged
        /// IsBase and named "Base"; later stories get an empty name. On an empty store,
        /// EnsureStoryCapacity(3) creates the base and two unnamed stories.
        /// </summary>
        public static void EnsureStoryCapacity(int entityCount)
        {
            if (entityCount <= 0)
                return;
            while (StructuralModelStore.Instance.Model.Stories.Count < entityCount)
            {
                StructuralModelStore.Instance.Model.Stories.Add(new Func<int, StructuralStory>(index => new StructuralStory
                {
                    Index = index,
                    IsBase = index == 1,
                    Name = index == 1 ? "Base" : string.Empty,
                }));
            }
        }

        public static StructuralStory EnsureStory(int storeOneBasedIndex)
        {
            if (storeOneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException(nameof(storeOneBasedIndex), "Store story indexes are 1-based.");
            EnsureStoryCapacity(storeOneBasedIndex);
            return StructuralModelStore.Instance.Model.Stories[storeOneBasedIndex];
        }

        public static StructuralStory EnsureStoryByLegacyIndex(int legacyZeroBased)
        {
            if (legacyZeroBased < 0)
                throw new ArgumentOutOfRangeException(nameof(legacyZeroBased));
            return EnsureStory(ToStoreIndex(legacyZeroBased));
        }

        internal static void ClearStories()
        {
            StructuralModelStore.Instance.Model.Stories.Clear();
            MarkDirty();
        }

        internal static void MarkDirty()
        {
            StructuralModelStore.Instance.MarkDirty();
        }

        internal static int FacadeLength => MaxLegacySlots;

        /// <summary>Изравнява <c>StoryNumbers</c> с реалния брой story записи в store.</summary>
        internal static void AlignStoryNumbersCounterFromStore()
        {
            int n = StructuralModelStore.Instance.Model.Stories.Count;
            // The counter leaves out the base story and never goes below zero: 4 stories give 3,
            // and an empty store gives 0.
            Myglobals.SetStoryNumbersCounterOnly(Math.Max(0, n - 1));
        }
    }

    /// <summary>
    /// Repointable 1D фасада за <c>string[]</c>-подобни legacy масиви на story слотове (0-базиран legacy индекс).
    /// </summary>
    public sealed class StoryString1D
    {
        private readonly Func<StructuralStory, string> _get;
        private readonly Action<StructuralStory, string> _set;

        public StoryString1D(Func<StructuralStory, string> get, Action<StructuralStory, string> set)
        {
            _get = get ?? throw new ArgumentNullException(nameof(get));
            _set = set ?? throw new ArgumentNullException(nameof(set));
        }

        public int Length => StoryStoreAccess.FacadeLength;

        public string this[int legacyZeroBased]
        {
            get
            {
                if (legacyZeroBased < 0)
                    return string.Empty;
                // Missing stories and null getter results both read as an empty string, so callers
                // never see null.
                return StoryStoreAccess.TryGetStoryByLegacyIndex(legacyZeroBased, out StructuralStory s) ? _get(s) ?? string.Empty : string.Empty;
            }

            set
            {
                if (legacyZeroBased < 0)
                    return;
                // A write creates every story up to this slot, and a null value is stored as an
                // empty string.
                StructuralStory s = StoryStoreAccess.EnsureStoryByLegacyIndex(legacyZeroBased);
                _set(s, value ?? string.Empty);
                // Legacy slot 0 is the base, so a write there sets IsBase again on a story that
                // already exists.
                if (legacyZeroBased == 0)
                    s.IsBase = true;
                StoryStoreAccess.MarkDirty();
            }
        }
    }

    /// <summary>
    /// Repointable 1D фасада за <c>double[]</c>-подобни legacy масиви на story слотове (0-базиран legacy индекс).
    /// </summary>
    public sealed class StoryDouble1D
    {
        private readonly Func<StructuralStory, double> _get;
        private readonly Action<StructuralStory, double> _set;

        public StoryDouble1D(Func<StructuralStory, double> get, Action<StructuralStory, double> set)
        {
            _get = get ?? throw new ArgumentNullException(nameof(get));
            _set = set ?? throw new ArgumentNullException(nameof(set));
        }

        public int Length => StoryStoreAccess.FacadeLength;

        public double this[int legacyZeroBased]
        {
            get
            {
                if (legacyZeroBased < 0)
                    return 0d;
                // A slot beyond the existing stories reads as 0 without growing the store.
                return StoryStoreAccess.TryGetStoryByLegacyIndex(legacyZeroBased, out StructuralStory s) ? _get(s) : 0d;
            }

            set
            {
                if (legacyZeroBased < 0)
                    return;
                // Unlike the string facade, writes here do not touch IsBase.
                StructuralStory s = StoryStoreAccess.EnsureStoryByLegacyIndex(legacyZeroBased);
                _set(s, value);
                StoryStoreAccess.MarkDirty();
            }
        }
    }
}
