/*
 * Presents the strip elements held by StripStoreAccess as fixed-shape indexed arrays for older
 * strip code. The 2D and 3D wrappers pass each slot through StripStoreAccess clamping, read
 * through TryGetStrip, and write through EnsureStrip followed by MarkDirty, so only writes flag
 * the store as changed. StripElementListFacade stands in for the old strip list. It keeps index 0
 * as a local object outside the store and forwards other indices below a growable capacity to the
 * store.
 */
using MIBEZO.Classes;
using System;

namespace MIBEZO.Core.Model
{
    /* ============================================================================
     * Legacy indexed wrappers — Strip
     *
     * Historical global Strip code predates StripElements.Index. Slot dimensions
     * are fixed at 20.
     * ========================================================================== */

    public sealed class StripDouble2D
    {
        private readonly Func<StructuralStripElement, int, double> _get;
        private readonly Action<StructuralStripElement, int, double> _set;

        public StripDouble2D(
            Func<StructuralStripElement, int, double> get,
            Action<StructuralStripElement, int, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => StripStoreAccess.FacadeLength;

        /// <summary>
        /// Reports 20 for the slot dimension whatever the clamp helpers allow, so callers looping
        /// to GetLength(1) see a fixed shape.
        /// </summary>
        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return 20;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        public double this[int index, int slot]
        {
            get
            {
                // The slot goes through ClampPoint first, and the delegate only ever sees the
                // clamped value.
                int s = StripStoreAccess.ClampPoint(slot);
                return StripStoreAccess.TryGetStrip(index, out StripElements e)
                    ? _get(e, s)
                    : 0.0;
            }
            set
            {
                int s = StripStoreAccess.ClampPoint(slot);
                // The strip is fetched or created through EnsureStrip, written, and only then
                // marked dirty; the getter never calls MarkDirty.
                _set(StripStoreAccess.EnsureStrip(index), s, value);
                StripStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class StripString2D
    {
        private readonly Func<StructuralStripElement, int, string> _get;
        private readonly Action<StructuralStripElement, int, string> _set;

        public StripString2D(
            Func<StructuralStripElement, int, string> get,
            Action<StructuralStripElement, int, string> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => StripStoreAccess.FacadeLength;

        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return 20;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        public string this[int index, int slot]
        {
            get
            {
                int s = StripStoreAccess.ClampPoint(slot);
                return StripStoreAccess.TryGetStrip(index, out StripElements e)
                    ? _get(e, s) ?? string.Empty
                    : string.Empty;
            }
            set
            {
                int s = StripStoreAccess.ClampPoint(slot);
                // Null is stored as an empty string, and a null stored value reads back as an
                // empty string.
                _set(StripStoreAccess.EnsureStrip(index), s, value ?? string.Empty);
                StripStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class StripDouble3D
    {
        private readonly Func<StructuralStripElement, int, int, double> _get;
        private readonly Action<StructuralStripElement, int, int, double> _set;

        public StripDouble3D(
            Func<StructuralStripElement, int, int, double> get,
            Action<StructuralStripElement, int, int, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => StripStoreAccess.FacadeLength;

        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return 20;
            if (dimension == 2) return 20;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        public double this[int index, int slotA, int slotB]
        {
            get
            {
                int sa = StripStoreAccess.ClampPoint(slotA);
                // The second slot is clamped with ClampPartLoad, not ClampPoint, so the two slot
                // indices follow separate rules even though GetLength reports 20 for both.
                int sb = StripStoreAccess.ClampPartLoad(slotB);
                return StripStoreAccess.TryGetStrip(index, out StripElements e)
                    ? _get(e, sa, sb)
                    : 0.0;
            }
            set
            {
                int sa = StripStoreAccess.ClampPoint(slotA);
                int sb = StripStoreAccess.ClampPartLoad(slotB);
                _set(StripStoreAccess.EnsureStrip(index), sa, sb, value);
                StripStoreAccess.MarkDirty();
            }
        }
    }

    /* ----------------------------------------------------------------------------
     * Indexed replacement for the legacy strip list.
     * Index 0 is a local sentinel; other IDs run below the reserved capacity.
     * ---------------------------------------------------------------------------- */
    public sealed class StripElementListFacade
    {
        /// <summary>
        /// Held only in this facade and never passed to StripStoreAccess, so index 0 reads and
        /// writes do not touch the stored strips.
        /// </summary>
        private StripElements _indexZeroSentinel = new StripElements();
        /// <summary>
        /// Exclusive upper bound for indices 1 and up. It starts at 1000 and changes only through
        /// EnsureCapacity or Reset.
        /// </summary>
        private int _reservedCapacity = 1000;

        public int Length => _reservedCapacity;

        public StripElements this[int index]
        {
            get
            {
                if (index == 0)
                    return _indexZeroSentinel;
                if (index < 0 || index >= _reservedCapacity)
                    throw new ArgumentOutOfRangeException(nameof(index));
                // Any valid nonzero index goes to EnsureStrip, the same call the wrappers above
                // use for writes, but this read does not call MarkDirty.
                return StripStoreAccess.EnsureStrip(index);
            }
            set
            {
                if (index == 0)
                {
                    // Assigning null to slot 0 installs a fresh empty sentinel instead of storing
                    // null.
                    _indexZeroSentinel = value ?? new StripElements();
                    return;
                }
                if (index < 0 || index >= _reservedCapacity)
                    throw new ArgumentOutOfRangeException(nameof(index));
                StripStoreAccess.SetStrip(index, value);
            }
        }

        /// <summary>
        /// Only raises the bound. Example: starting at 1000, EnsureCapacity(1500) gives 1500, and a
        /// later EnsureCapacity(800) keeps 1500.
        /// </summary>
        public void EnsureCapacity(int capacity)
        {
            if (capacity > _reservedCapacity)
                _reservedCapacity = capacity;
        }

        public void Reset(int capacity = 1000)
        {
            // A zero or negative capacity falls back to 1000, so Reset(0) and Reset(-5) both give
            // 1000. The store's strips are then cleared and the sentinel replaced.
            _reservedCapacity = capacity <= 0 ? 1000 : capacity;
            StripStoreAccess.ClearStrips();
            _indexZeroSentinel = new StripElements();
        }
    }
}
