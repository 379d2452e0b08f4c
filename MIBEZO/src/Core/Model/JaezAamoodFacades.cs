/*
 * Gives 1-based access to the model store's jaez and aamood lists, and wraps each list in an
 * array-like facade for code that indexes it directly. The static helpers read with TryGet, grow a
 * list with default entries, swap base-type slots for the derived element types, and trim or
 * compact a list while setting Jaez.Number or Aamood.Number to the count that remains. The two
 * facades sit on top of these helpers. Index 0 maps to a private sentinel kept outside the store,
 * reads past the recorded number return detached blanks, and writes go through SetJaez or
 * SetAamood, which mark the store dirty. The jaez and aamood paths mirror each other, so a change
 * to one usually needs the same change to the other.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class JaezAamoodStoreAccess
    {
        /// <summary>
        /// Returns false for an index of 0 or below, for a slot the store does not hold, and for a
        /// slot holding only the base entity type. In every false case the out value is null.
        /// </summary>
        public static bool TryGetJaez(int oneBasedIndex, out JaezElements jaez)
        {
            jaez = null;
            if (oneBasedIndex <= 0) return false;
            var raw = StructuralModelStore.Instance.Model.Jaezes;
            if (!raw.TryGet(oneBasedIndex, out var entity)) return false;
            jaez = entity as JaezElements;
            return jaez != null;
        }

        public static bool TryGetAamood(int oneBasedIndex, out AamoodElements aamood)
        {
            aamood = null;
            if (oneBasedIndex <= 0) return false;
            var raw = StructuralModelStore.Instance.Model.Aamoods;
            if (!raw.TryGet(oneBasedIndex, out var entity)) return false;
            aamood = entity as AamoodElements;
            return aamood != null;
        }

        /// <summary>
        /// Appends default elements until the list holds count entries. The factory receives each
        /// new slot's index, so the element's Index matches its position. A count of 0 or below
        /// does nothing, and a list already that long is left as it is.
        /// </summary>
        public static void EnsureJaezCapacity(int count)
        {
            if (count <= 0) return;
            var raw = StructuralModelStore.Instance.Model.Jaezes;
            while (raw.Count < count) raw.Add(index => new JaezElements { Index = index });
        }

        public static void EnsureAamoodCapacity(int count)
        {
            if (count <= 0) return;
            var raw = StructuralModelStore.Instance.Model.Aamoods;
            while (raw.Count < count) raw.Add(index => new AamoodElements { Index = index });
        }

        public static JaezElements EnsureJaez(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based jaez indexing.");
            // Growing the list first keeps the indexer read below inside the list. For example,
            // index 5 on a 3-entry list adds entries 4 and 5.
            EnsureJaezCapacity(oneBasedIndex);
            var raw = StructuralModelStore.Instance.Model.Jaezes;
            var jaez = raw[oneBasedIndex] as JaezElements;
            // A base-type entity in the slot is replaced so edits through the returned element
            // reach the store.
            if (jaez == null) raw.Replace(oneBasedIndex, jaez = new JaezElements { Index = oneBasedIndex });
            return jaez;
        }

        /// <summary>
        /// Follows the same steps as EnsureJaez for the aamood list, including swapping a base-type
        /// slot for an AamoodElements.
        /// </summary>
        public static AamoodElements EnsureAamood(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based aamood indexing.");
            EnsureAamoodCapacity(oneBasedIndex);
            var raw = StructuralModelStore.Instance.Model.Aamoods;
            var aamood = raw[oneBasedIndex] as AamoodElements;
            if (aamood == null) raw.Replace(oneBasedIndex, aamood = new AamoodElements { Index = oneBasedIndex });
            return aamood;
        }

        /// <summary>
        /// Stores entity at the index and overwrites its Index so it matches the slot. A null
        /// entity becomes a blank element. Unlike EnsureJaez, this marks the store dirty.
        /// </summary>
        public static void SetJaez(int oneBasedIndex, JaezElements entity)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based jaez indexing.");
            if (entity == null) entity = new JaezElements();
            entity.Index = oneBasedIndex;
            var raw = StructuralModelStore.Instance.Model.Jaezes;
            EnsureJaezCapacity(oneBasedIndex);
            if (oneBasedIndex <= raw.Count) raw.Replace(oneBasedIndex, entity);
            else raw.Add(entity);
            MarkDirty();
        }

        /// <summary>
        /// Does for the aamood list what SetJaez does for the jaez list, with the same null
        /// handling and dirty marking.
        /// </summary>
        public static void SetAamood(int oneBasedIndex, AamoodElements entity)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based aamood indexing.");
            if (entity == null) entity = new AamoodElements();
            entity.Index = oneBasedIndex;
            var raw = StructuralModelStore.Instance.Model.Aamoods;
            EnsureAamoodCapacity(oneBasedIndex);
            if (oneBasedIndex <= raw.Count) raw.Replace(oneBasedIndex, entity);
            else raw.Add(entity);
            MarkDirty();
        }

        /// <summary>
        /// Empties the list without marking the store dirty and without changing Jaez.Number. The
        /// facade's Reset relies on this.
        /// </summary>
        public static void ClearJaezes()
        {
            StructuralModelStore.Instance.Model.Jaezes.Clear();
        }

        public static void ClearAamoods()
        {
            StructuralModelStore.Instance.Model.Aamoods.Clear();
        }

        /// <summary>
        /// Removes entries from the end until count remain, then records count in Jaez.Number. A
        /// negative count is treated as 0, and a shorter list is not padded. RemoveAt(raw.Count)
        /// drops the last entry because indices are 1-based.
        /// </summary>
        public static void TrimJaezesToCount(int count)
        {
            if (count < 0) count = 0;
            var raw = StructuralModelStore.Instance.Model.Jaezes;
            while (raw.Count > count) raw.RemoveAt(raw.Count);
            Jaez.Number = count;
            MarkDirty();
        }

        public static void TrimAamoodsToCount(int count)
        {
            if (count < 0) count = 0;
            var raw = StructuralModelStore.Instance.Model.Aamoods;
            while (raw.Count > count) raw.RemoveAt(raw.Count);
            Aamood.Number = count;
            MarkDirty();
        }

        /// <summary>
        /// Walks from the last index down to 1, so removing an entry never shifts one that has yet
        /// to be checked. Unreadable slots and empty elements are dropped, then Jaez.Number is set
        /// to the surviving count. For example, entries [A, blank, B] leave [A, B] and Jaez.Number
        /// 2.
        /// </summary>
        public static void CompactEmptyJaezes()
        {
            var raw = StructuralModelStore.Instance.Model.Jaezes;
            for (var index = raw.Count; index >= 1; index--)
            {
                if (!raw.TryGet(index, out var entity) || IsEmptyJaez(entity)) raw.RemoveAt(index);
            }
            Jaez.Number = raw.Count;
            MarkDirty();
        }

        public static void CompactEmptyAamoods()
        {
            var raw = StructuralModelStore.Instance.Model.Aamoods;
            for (var index = raw.Count; index >= 1; index--)
            {
                if (!raw.TryGet(index, out var entity) || IsEmptyAamood(entity)) raw.RemoveAt(index);
            }
            Aamood.Number = raw.Count;
            MarkDirty();
        }

        /// <summary>
        /// An element counts as empty when it is null, or when its name is null, empty or
        /// whitespace and SpanNumber is 0 or below. An element with a blank name and SpanNumber 2
        /// is kept, as is any named element.
        /// </summary>
        private static bool IsEmptyJaez(StructuralJaezElement jaez)
        {
            if (jaez == null) return true;
            if (!string.IsNullOrWhiteSpace(jaez.Name)) return false;
            return jaez.SpanNumber <= 0;
        }

        private static bool IsEmptyAamood(StructuralAamoodElement aamood)
        {
            if (aamood == null) return true;
            if (!string.IsNullOrWhiteSpace(aamood.Name)) return false;
            return aamood.SpanNumber <= 0;
        }

        /// <summary>
        /// The setters and the trim and compact helpers all set the store's dirty flag through
        /// here.
        /// </summary>
        internal static void MarkDirty()
        {
            StructuralModelStore.Instance.MarkDirty();
        }
    }

    /// <summary>
    /// Array-like view of the jaez list. Length is only an upper bound on valid indices, not the
    /// stored count, and raising it stores nothing.
    /// </summary>
    public sealed class JaezElementListFacade
    {
        /// <summary>
        /// Index 0 reads and writes this field, so writes to index 0 never reach the store.
        /// </summary>
        private JaezElements _indexZeroSentinel = new JaezElements();
        private int _reservedCapacity = 10000;

        public int Length => _reservedCapacity;

        public JaezElements this[int index]
        {
            get
            {
                // Reads resolve in this order: the sentinel for 0, the range check, the stored
                // derived element, a detached blank for indices beyond Jaez.Number, and otherwise
                // EnsureJaez, which creates and stores the element. For example, with Jaez.Number
                // 4 and a 2-entry list, index 3 is created in the store while index 7 returns a
                // blank whose edits are not kept.
                if (index == 0) return _indexZeroSentinel;
                // An index equal to the bound is out of range, for example 10000 with the default
                // capacity.
                if (index < 0 || index >= _reservedCapacity) throw new ArgumentOutOfRangeException(nameof(index));
                if (JaezAamoodStoreAccess.TryGetJaez(index, out var jaez)) return jaez;
                if (index > Jaez.Number) return new JaezElements();
                return JaezAamoodStoreAccess.EnsureJaez(index);
            }
            set
            {
                if (index == 0)
                {
                    _indexZeroSentinel = value ?? new JaezElements();
                    return;
                }
                if (index < 0 || index >= _reservedCapacity) throw new ArgumentOutOfRangeException(nameof(index));
                JaezAamoodStoreAccess.SetJaez(index, value);
            }
        }

        /// <summary>
        /// Only ever raises the bound; a smaller capacity is ignored.
        /// </summary>
        public void EnsureCapacity(int capacity)
        {
            if (capacity > _reservedCapacity) _reservedCapacity = capacity;
        }

        /// <summary>
        /// Sets the bound, treating 0 or below as the default 10000. It empties the store's jaez
        /// list and replaces the sentinel, but leaves Jaez.Number unchanged.
        /// </summary>
        public void Reset(int capacity = 10000)
        {
            _reservedCapacity = capacity <= 0 ? 10000 : capacity;
            JaezAamoodStoreAccess.ClearJaezes();
            _indexZeroSentinel = new JaezElements();
        }
    }

    /// <summary>
    /// Aamood counterpart of the jaez facade, with a default bound of 1000 instead of 10000.
    /// </summary>
    public sealed class AamoodElementListFacade
    {
        private AamoodElements _indexZeroSentinel = new AamoodElements();
        private int _reservedCapacity = 1000;

        public int Length => _reservedCapacity;

        public AamoodElements this[int index]
        {
            get
            {
                if (index == 0) return _indexZeroSentinel;
                if (index < 0 || index >= _reservedCapacity) throw new ArgumentOutOfRangeException(nameof(index));
                if (JaezAamoodStoreAccess.TryGetAamood(index, out var aamood)) return aamood;
                // As in the jaez facade, an index past Aamood.Number reads as a detached blank
                // rather than growing the store.
                if (index > Aamood.Number) return new AamoodElements();
                return JaezAamoodStoreAccess.EnsureAamood(index);
            }
            set
            {
                if (index == 0)
                {
                    _indexZeroSentinel = value ?? new AamoodElements();
                    return;
                }
                if (index < 0 || index >= _reservedCapacity) throw new ArgumentOutOfRangeException(nameof(index));
                JaezAamoodStoreAccess.SetAamood(index, value);
            }
        }

        public void EnsureCapacity(int capacity)
        {
            if (capacity > _reservedCapacity) _reservedCapacity = capacity;
        }

        /// <summary>
        /// Reset(-5) or Reset(0) gives a bound of 1000.
        /// </summary>
        public void Reset(int capacity = 1000)
        {
            _reservedCapacity = capacity <= 0 ? 1000 : capacity;
            JaezAamoodStoreAccess.ClearAamoods();
            _indexZeroSentinel = new AamoodElements();
        }
    }
}
