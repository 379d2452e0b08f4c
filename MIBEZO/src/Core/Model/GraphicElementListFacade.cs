/*
 * Presents an indexed entity collection as a legacy fixed-length array. Slot 0 is a detached
 * object kept in the facade, and slots from 1 up live in the collection, which is fetched through
 * a delegate on every access. Length reports a reserved capacity rather than the element count.
 * Reads of unfilled slots return placeholders that are not stored. Writes pad the collection with
 * placeholders up to the target index, stamp the slot's index and view space on the stored item
 * and mark the model store dirty. Reset also empties the plan or elevation viewport cache list
 * that matches the entity type.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// List compatibility over an indexed entity collection. Legacy callers still
    /// use an unbounded statically typed array model; no fixed 32,000-item limit is
    /// reintroduced in the runtime store.
    /// </summary>
    public sealed class GraphicElementListFacade<TLegacy, TEntity> where TLegacy : TEntity, new() where TEntity : StructuralGraphicEntity
    {
        /// <summary>
        /// Resolved again on each access, so the facade never keeps a collection reference of its
        /// own.
        /// </summary>
        private readonly Func<IndexedEntityCollection<TEntity>> _collection;
        private readonly GraphicViewSpace _viewSpace;
        private int _reservedCapacity;
        /// <summary>
        /// Slot 0 lives here, outside the collection; reads and writes of index 0 never touch the
        /// store or mark it dirty.
        /// </summary>
        private TLegacy _zero = new TLegacy();
        public GraphicElementListFacade(Func<IndexedEntityCollection<TEntity>> collection,
            GraphicViewSpace viewSpace, int reservedCapacity = -1)
        {
            _collection = collection; _viewSpace = viewSpace;
            // A nonpositive or omitted capacity falls back to 100000; this bounds the indices
            // Validate accepts, not the stored count.
            _reservedCapacity = reservedCapacity > 0 ? reservedCapacity : 100000;
            _zero.ViewSpace = viewSpace;
        }
        public int Length { get { return _reservedCapacity; } }
        public int Count { get { return _collection().Count; } }
        public TLegacy this[int index]
        {
            get
            {
                if (index == 0) return _zero;
                Validate(index); var collection = _collection();
                TEntity item; TLegacy result;
                // An existing slot is returned only if it holds the legacy subtype. A missing
                // slot, or one holding another TEntity, yields a fresh placeholder from Create
                // that is not stored, so changes made to it are lost.
                if (collection.TryGet(index, out item) && (result = item as TLegacy) != null) return result;
                return Create(index);
            }
            set
            {
                // A null assignment resets slot 0 to a blank placeholder; the view space is
                // reapplied to whichever object is kept.
                if (index == 0) { _zero = value ?? Create(0); _zero.ViewSpace = _viewSpace; return; }
                Validate(index);
                var collection = _collection();
                while (collection.Count < index) collection.Add(i => (TEntity)(object)Create(i));
                var item = value ?? Create(index);
                // The caller's object is modified in place: its Index and ViewSpace are
                // overwritten to match the slot.
                item.Index = index;
                item.ViewSpace = _viewSpace;
                collection.Replace(index, (TEntity)(object)item);
                StructuralModelStore.Instance.MarkDirty();
            }
        }
        public void RemoveAt(int index)
        {
            // Slot 0 and indices past Count are ignored silently rather than throwing.
            if (index <= 0) return;
            var collection = _collection();
            if (index > collection.Count) return;
            collection.RemoveAt(index);
            StructuralModelStore.Instance.MarkDirty();
        }
        public void EnsureCapacity(int capacity)
        {
            // Only ever raises the bound; a smaller value leaves it unchanged.
            if (capacity > _reservedCapacity) _reservedCapacity = capacity;
        }
        public void Reset(int capacity = -1)
        {
            _reservedCapacity = capacity <= 0 ? 100000 : capacity;
            // Slot 0 is replaced too, so objects previously obtained through index 0 are no longer
            // the facade's slot 0.
            _collection().Clear(); _zero = Create(0);
            // Only the exact entity types listed have a cache to clear. Any other TEntity, or a
            // view space other than plan or elevation, clears only the store and slot 0.
            if (_viewSpace == GraphicViewSpace.Plan)
            {
                if (typeof(TEntity) == typeof(StructuralGraphicLine)) PlanViewportCache.Lines.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicCircle)) PlanViewportCache.Circles.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicArch)) PlanViewportCache.Arches.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicEllipse)) PlanViewportCache.Ellipses.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicArchEllipse)) PlanViewportCache.ArchEllipses.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicText)) PlanViewportCache.Texts.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicDimension)) PlanViewportCache.Dimensions.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicRegion)) PlanViewportCache.Regions.Clear();
            }
            else if (_viewSpace == GraphicViewSpace.Elevation)
            {
                if (typeof(TEntity) == typeof(StructuralGraphicLine)) ElevViewportCache.Lines.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicCircle)) ElevViewportCache.Circles.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicArch)) ElevViewportCache.Arches.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicEllipse)) ElevViewportCache.Ellipses.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicArchEllipse)) ElevViewportCache.ArchEllipses.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicText)) ElevViewportCache.Texts.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicDimension)) ElevViewportCache.Dimensions.Clear();
                else if (typeof(TEntity) == typeof(StructuralGraphicRegion)) ElevViewportCache.Regions.Clear();
            }
        }
        private TLegacy Create(int index) { var item = new TLegacy { Index = index, ViewSpace = _viewSpace }; return item; }
        /// <summary>
        /// Accepts 0 through Length - 1, so the setter cannot pad the store past the reserved
        /// capacity unless EnsureCapacity has raised it first.
        /// </summary>
        private void Validate(int index) { if (index < 0 || index >= _reservedCapacity) throw new ArgumentOutOfRangeException("index"); }
    }
}
