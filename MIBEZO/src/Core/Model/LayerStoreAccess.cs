/*
 * Exposes the model's layer list through 1-based accessors and per-property facades for string,
 * int and bool values. Each facade reads or writes one layer field through delegates supplied at
 * construction. Reads go through TryGet and return an empty string, 0 or false for index 0,
 * negative indices or indices past the end, without growing the list. Writes go through Ensure,
 * which pads the list with blank layers up to the index, then apply the setter and mark the store
 * dirty.
 */
using MIBEZO.Classes;
using System;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// 1-based indexing over <see cref="StructuralModel.Layers"/>. Reads do not grow the list; writes auto-extend.
    /// </summary>
    public static class LayerStoreAccess
    {
        public static bool TryGet(int oneBasedIndex, out StructuralLayer layer)
        {
            layer = null;
            return oneBasedIndex > 0 && StructuralModelStore.Instance.Model.Layers.TryGet(oneBasedIndex, out layer);
        }

        /// <summary>
        /// Adds blank layers until Count reaches count. Smaller or non-positive counts change
        /// nothing.
        /// </summary>
        public static void EnsureCapacity(int count)
        {
            var coll = StructuralModelStore.Instance.Model.Layers;
            while (coll.Count < count) coll.Add(index => new StructuralLayer { Index = index });
        }

        /// <summary>
        /// Throws for 0 and negative indices, so facade writes to index 0 throw while facade reads
        /// of index 0 return a default.
        /// </summary>
        public static StructuralLayer Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.Layers[oneBasedIndex];
        }

        /// <summary>Reports the facade length as store count + 1, but at least 100.</summary>
        internal static int FacadeLength => Math.Max(100, StructuralModelStore.Instance.Model.Layers.Count + 1);

        internal static void MarkDirty() => StructuralModelStore.Instance.MarkDirty();
    }

    public sealed class LayerString1D
    {
        private readonly Func<StructuralLayer, string> _get;
        private readonly Action<StructuralLayer, string> _set;

        public LayerString1D(Func<StructuralLayer, string> get, Action<StructuralLayer, string> set)
        {
            _get = get;
            _set = set;
        }

        /// <summary>
        /// Length is not the stored count. With 3 layers it reports 100, and with 150 it reports
        /// 151, so loops up to Length visit many slots that read as defaults.
        /// </summary>
        public int Length => LayerStoreAccess.FacadeLength;

        public string this[int index]
        {
            get => LayerStoreAccess.TryGet(index, out var l) ? (_get(l) ?? string.Empty) : string.Empty;
            set
            {
                // A null value is stored as an empty string, which matches what reads return for a
                // missing layer.
                _set(LayerStoreAccess.Ensure(index), value ?? string.Empty);
                LayerStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class LayerInt1D
    {
        private readonly Func<StructuralLayer, int> _get;
        private readonly Action<StructuralLayer, int> _set;

        public LayerInt1D(Func<StructuralLayer, int> get, Action<StructuralLayer, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => LayerStoreAccess.FacadeLength;

        public int this[int index]
        {
            // A missing layer reads as 0, the same as a stored 0.
            get => LayerStoreAccess.TryGet(index, out var l) ? _get(l) : 0;
            set
            {
                _set(LayerStoreAccess.Ensure(index), value);
                LayerStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class LayerBool1D
    {
        private readonly Func<StructuralLayer, bool> _get;
        private readonly Action<StructuralLayer, bool> _set;

        public LayerBool1D(Func<StructuralLayer, bool> get, Action<StructuralLayer, bool> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => LayerStoreAccess.FacadeLength;

        public bool this[int index]
        {
            // The && short-circuit returns false for a missing layer, so the getter delegate is
            // never called for an index with no entry.
            get => LayerStoreAccess.TryGet(index, out var l) && _get(l);
            set
            {
                _set(LayerStoreAccess.Ensure(index), value);
                LayerStoreAccess.MarkDirty();
            }
        }
    }
}
