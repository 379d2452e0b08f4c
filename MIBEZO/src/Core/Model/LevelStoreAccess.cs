/*
 * Applies the same 1-based access pattern to the model's display levels, with string, double and
 * int facades that read one level field each through delegates. Reads return an empty string, 0.0
 * or 0 for missing levels and never grow the list. Writes pad the list with blank levels up to the
 * index, apply the setter and mark the store dirty. AlignLevelNumbersCounterFromStore passes the
 * stored level count to Myglobals.SetLevelNumbersCounterOnly. Facade writes that add levels do not
 * call it themselves.
 */
using MIBEZO.Classes;
using System;

namespace MIBEZO.Core.Model
{
    public static class LevelStoreAccess
    {
        public static bool TryGet(int oneBasedIndex, out StructuralDisplayLevel level)
        {
            level = null;
            return oneBasedIndex > 0 && StructuralModelStore.Instance.Model.DisplayLevels.TryGet(oneBasedIndex, out level);
        }

        /// <summary>
        /// Appends blank levels until Count reaches count. A count at or below the current size
        /// leaves the list unchanged.
        /// </summary>
        public static void EnsureCapacity(int count)
        {
            var coll = StructuralModelStore.Instance.Model.DisplayLevels;
            while (coll.Count < count) coll.Add(index => new StructuralDisplayLevel { Index = index });
        }

        /// <summary>
        /// Rejects 0 and negative indices with ArgumentOutOfRangeException before any growth
        /// happens.
        /// </summary>
        public static StructuralDisplayLevel Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.DisplayLevels[oneBasedIndex];
        }

        /// <summary>Reports the facade length as store count + 1, but at least 200.</summary>
        internal static int FacadeLength => Math.Max(200, StructuralModelStore.Instance.Model.DisplayLevels.Count + 1);

        internal static void MarkDirty() => StructuralModelStore.Instance.MarkDirty();

        /// <summary>Sets the level-numbers counter to the number of stored levels.</summary>
        internal static void AlignLevelNumbersCounterFromStore()
        {
            // The counter is set to the count of stored entries. Example: 12 levels sets it to 12,
            // and an empty list sets it to 0.
            Myglobals.SetLevelNumbersCounterOnly(StructuralModelStore.Instance.Model.DisplayLevels.Count);
        }
    }

    public sealed class LevelString1D
    {
        private readonly Func<StructuralDisplayLevel, string> _get;
        private readonly Action<StructuralDisplayLevel, string> _set;

        public LevelString1D(Func<StructuralDisplayLevel, string> get, Action<StructuralDisplayLevel, string> set)
        {
            _get = get;
            _set = set;
        }

        /// <summary>
        /// Length here has a floor of 200. Example: 10 stored levels report 200, and 250 report
        /// 251.
        /// </summary>
        public int Length => LevelStoreAccess.FacadeLength;

        public string this[int index]
        {
            get => LevelStoreAccess.TryGet(index, out var l) ? (_get(l) ?? string.Empty) : string.Empty;
            set
            {
                // A null value is stored as an empty string. Writing index 7 into a list of 3
                // first creates levels 4 to 7.
                _set(LevelStoreAccess.Ensure(index), value ?? string.Empty);
                LevelStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class LevelDouble1D
    {
        private readonly Func<StructuralDisplayLevel, double> _get;
        private readonly Action<StructuralDisplayLevel, double> _set;

        public LevelDouble1D(Func<StructuralDisplayLevel, double> get, Action<StructuralDisplayLevel, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => LevelStoreAccess.FacadeLength;

        public double this[int index]
        {
            // A missing level reads as 0.0, which cannot be told apart from a stored 0.0.
            get => LevelStoreAccess.TryGet(index, out var l) ? _get(l) : 0.0;
            set
            {
                _set(LevelStoreAccess.Ensure(index), value);
                LevelStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class LevelInt1D
    {
        private readonly Func<StructuralDisplayLevel, int> _get;
        private readonly Action<StructuralDisplayLevel, int> _set;

        public LevelInt1D(Func<StructuralDisplayLevel, int> get, Action<StructuralDisplayLevel, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => LevelStoreAccess.FacadeLength;

        public int this[int index]
        {
            get => LevelStoreAccess.TryGet(index, out var l) ? _get(l) : 0;
            set
            {
                // A write to index 0 or below throws inside Ensure, so the store is not marked
                // dirty.
                _set(LevelStoreAccess.Ensure(index), value);
                LevelStoreAccess.MarkDirty();
            }
        }
    }
}
