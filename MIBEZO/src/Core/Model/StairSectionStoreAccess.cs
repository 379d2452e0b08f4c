/*
 * Applies the 1-based access pattern to the model's stair sections. The String1D, Double1D and
 * Int1D facades here act only on stair sections, each reading or writing one section field through
 * delegates supplied at construction. Reads return an empty string, 0.0 or 0 for index 0, negative
 * indices or indices past the end, and never add sections. Writes go through Ensure, which pads
 * the list with blank sections up to the index, then apply the setter and mark the store dirty.
 */
using MIBEZO.Classes;
using System;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// 1-based indexing over <see cref="StructuralModel.StairSections"/>. Reads do not grow the list; writes auto-extend.
    /// </summary>
    public static class StairSectionStoreAccess
    {
        public static bool TryGet(int oneBasedIndex, out StructuralStairSection section)
        {
            section = null;
            return oneBasedIndex > 0 && StructuralModelStore.Instance.Model.StairSections.TryGet(oneBasedIndex, out section);
        }

        /// <summary>
        /// Appends blank sections until Count reaches count. The new entry's Index is set from the
        /// value the collection passes to the factory.
        /// </summary>
        public static void EnsureCapacity(int count)
        {
            var coll = StructuralModelStore.Instance.Model.StairSections;
            while (coll.Count < count) coll.Add(index => new StructuralStairSection { Index = index });
        }

        /// <summary>
        /// Throws for indices below 1, so facade writes to index 0 fail while reads of index 0
        /// quietly return a default.
        /// </summary>
        public static StructuralStairSection Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.StairSections[oneBasedIndex];
        }

        /// <summary>Reports the facade length as store count + 1, but at least 100.</summary>
        internal static int FacadeLength => Math.Max(100, StructuralModelStore.Instance.Model.StairSections.Count + 1);

        internal static void MarkDirty() => StructuralModelStore.Instance.MarkDirty();
    }

    public sealed class String1D
    {
        private readonly Func<StructuralStairSection, string> _get;
        private readonly Action<StructuralStairSection, string> _set;

        public String1D(Func<StructuralStairSection, string> get, Action<StructuralStairSection, string> set)
        {
            _get = get;
            _set = set;
        }

        /// <summary>
        /// Reports at least 100 even for an empty list. Example: 120 sections report 121.
        /// </summary>
        public int Length => StairSectionStoreAccess.FacadeLength;

        public string this[int index]
        {
            get => StairSectionStoreAccess.TryGet(index, out var s) ? (_get(s) ?? string.Empty) : string.Empty;
            set
            {
                // Null is stored as an empty string, so reads never return null.
                _set(StairSectionStoreAccess.Ensure(index), value ?? string.Empty);
                StairSectionStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class Double1D
    {
        private readonly Func<StructuralStairSection, double> _get;
        private readonly Action<StructuralStairSection, double> _set;

        public Double1D(Func<StructuralStairSection, double> get, Action<StructuralStairSection, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => StairSectionStoreAccess.FacadeLength;

        public double this[int index]
        {
            // Missing sections read as 0.0, the same as a stored zero.
            get => StairSectionStoreAccess.TryGet(index, out var s) ? _get(s) : 0.0;
            set
            {
                _set(StairSectionStoreAccess.Ensure(index), value);
                StairSectionStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class Int1D
    {
        private readonly Func<StructuralStairSection, int> _get;
        private readonly Action<StructuralStairSection, int> _set;

        public Int1D(Func<StructuralStairSection, int> get, Action<StructuralStairSection, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => StairSectionStoreAccess.FacadeLength;

        public int this[int index]
        {
            get => StairSectionStoreAccess.TryGet(index, out var s) ? _get(s) : 0;
            set
            {
                _set(StairSectionStoreAccess.Ensure(index), value);
                // The store is marked dirty after every write, even when the value did not change.
                StairSectionStoreAccess.MarkDirty();
            }
        }
    }
}
