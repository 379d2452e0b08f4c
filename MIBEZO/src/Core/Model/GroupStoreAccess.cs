using MIBEZO.Classes;
using System;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// 1-based indexing over <see cref="StructuralModel.Groups"/>. Index 0 is the reserved "all" group (its name and
    /// colour live in static fields because they're independent of the store), and reads do not grow the list.
    /// </summary>
    public static class GroupStoreAccess
    {
        /// <summary>
        /// Group 0 is not in the store; its name and colour are held in these fields, and the blue
        /// part starts at 0.
        /// </summary>
        internal static string GroupZeroName = "All";
        internal static int GroupZeroColorR = 255;
        internal static int GroupZeroColorG = 255;
        internal static int GroupZeroColorB;

        public static bool TryGet(int oneBasedIndex, out StructuralGroup group)
        {
            group = null;
            return oneBasedIndex > 0 && StructuralModelStore.Instance.Model.Groups.TryGet(oneBasedIndex, out group);
        }

        public static void EnsureCapacity(int count)
        {
            var coll = StructuralModelStore.Instance.Model.Groups;
            while (coll.Count < count) coll.Add(index => new StructuralGroup { Index = index });
        }

        /// <summary>
        /// Index 0 throws here, so facades must handle group 0 themselves before calling this.
        /// </summary>
        public static StructuralGroup Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.Groups[oneBasedIndex];
        }

        /// <summary>Reports the facade length as store count + 1, but at least 100.</summary>
        internal static int FacadeLength => Math.Max(100, StructuralModelStore.Instance.Model.Groups.Count + 1);

        internal static void MarkDirty() => StructuralModelStore.Instance.MarkDirty();
    }

    /// <summary>
    /// String facade over one group property. Index 0 is reserved for the "all" group; reads beyond the store end
    /// return ""; writes auto-extend.
    /// </summary>
    public sealed class GroupString1D
    {
        private readonly Func<StructuralGroup, string> _get;
        private readonly Action<StructuralGroup, string> _set;

        public GroupString1D(Func<StructuralGroup, string> get, Action<StructuralGroup, string> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => GroupStoreAccess.FacadeLength;

        public string this[int index]
        {
            get
            {
                if (index == 0) return GroupStoreAccess.GroupZeroName ?? string.Empty;
                return GroupStoreAccess.TryGet(index, out var g) ? (_get(g) ?? string.Empty) : string.Empty;
            }
            set
            {
                // Writing group 0 changes only the static name and does not mark the model dirty.
                if (index == 0) GroupStoreAccess.GroupZeroName = value ?? string.Empty;
                else
                {
                    // Null is stored as "", and the group list grows up to the index before the
                    // property is set.
                    _set(GroupStoreAccess.Ensure(index), value ?? string.Empty);
                    GroupStoreAccess.MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Int facade over one group property; index 0 is served by the supplied zero-slot getter and setter.
    /// </summary>
    public sealed class GroupInt1D
    {
        private readonly Func<StructuralGroup, int> _get;
        private readonly Action<StructuralGroup, int> _set;
        private readonly Func<int> _getZero;
        private readonly Action<int> _setZero;

        public GroupInt1D(Func<StructuralGroup, int> get, Action<StructuralGroup, int> set, Func<int> getZero, Action<int> setZero)
        {
            _get = get;
            _set = set;
            _getZero = getZero;
            _setZero = setZero;
        }

        public int Length => GroupStoreAccess.FacadeLength;

        public int this[int index]
        {
            // Index 0 goes to the supplied zero-slot getter; a missing group reads as 0.
            get => index == 0 ? _getZero() : (GroupStoreAccess.TryGet(index, out var g) ? _get(g) : 0);
            set
            {
                // Writes to group 0 go to the supplied setter and do not mark the model dirty.
                if (index == 0) _setZero(value);
                else
                {
                    _set(GroupStoreAccess.Ensure(index), value);
                    GroupStoreAccess.MarkDirty();
                }
            }
        }
    }
}
