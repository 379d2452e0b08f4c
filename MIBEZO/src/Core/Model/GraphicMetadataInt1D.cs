/*
 * Exposes one integer field of each graphic entity as an array indexed by entity index, reading
 * and writing through the get and set delegates. Any access beyond the stored entities first pads
 * the collection with blank entities, so reads as well as writes can grow the store. Only writes
 * mark the store dirty. Index 0 maps to a detached entity kept in the wrapper.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Compatibility view over per-entity metadata. Old Number1..4 arrays expose
    /// values already stored in graphic entities, without their fixed storage ceilings.
    /// </summary>
    public sealed class GraphicMetadataInt1D<T> where T : StructuralGraphicEntity, new()
    {
        private readonly Func<IndexedEntityCollection<T>> _collection;
        private readonly GraphicViewSpace _viewSpace;
        private readonly int _max;
        private readonly Func<T, int> _get;
        private readonly Action<T, int> _set;
        private int _reservedCapacity;
        private readonly T _zero = new T();
        public GraphicMetadataInt1D(Func<IndexedEntityCollection<T>> collection, GraphicViewSpace viewSpace,
            int max, Func<T, int> get, Action<T, int> set, int reservedCapacity = 100000)
        {
            _collection = collection; _viewSpace = viewSpace; _max = max; _get = get; _set = set;
            // Capped at max + 1 and kept at least 1; for example, max 500 with the default 100000
            // gives 501.
            _reservedCapacity = Math.Min(max + 1, Math.Max(1, reservedCapacity));
            _zero.ViewSpace = viewSpace;
        }
        public int Length { get { return _reservedCapacity; } }
        public int this[int index]
        {
            get { return _get(Ensure(index)); }
            set { T item = Ensure(index); _set(item, value); StructuralModelStore.Instance.MarkDirty(); }
        }
        private T Ensure(int index)
        {
            if (index == 0) return _zero;
            if (index < 0 || index > _max) throw new ArgumentOutOfRangeException("index");
            // Length grows on demand through ModelLimits.NextCapacity, which is given the needed
            // size, the current size and max + 1.
            if (index >= _reservedCapacity) _reservedCapacity = ModelLimits.NextCapacity(index + 1, _reservedCapacity, _max + 1);
            var collection = _collection();
            while (collection.Count < index)
                collection.Add(i => new T { Index = i, ViewSpace = _viewSpace });
            return collection[index];
        }
    }
}
