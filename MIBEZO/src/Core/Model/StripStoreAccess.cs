/*
 * Gives 1-based access to the model store's strip list and provides indexer wrappers that let
 * callers read and write a single strip field as if it were an array. Reads go through
 * TryGetStrip, which upgrades a base-type entry to StripElements by copying its authoring data and
 * storing the copy in that slot. Writes go through EnsureStrip, which grows the list as needed,
 * and then mark the store dirty. The wrapper classes hold a getter and a setter delegate, report
 * FacadeLength as their length, and return 0 or an empty string for strips that do not exist, so
 * reads never add entries. Per-point data has a fixed PointSlots entries, and part loads have
 * PointSlots by PartLoadSlots.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class StripStoreAccess
    {
        /// <summary>
        /// These fixed slot counts are used by CopyAuthoring and by the 2D wrapper's GetLength and
        /// clamping.
        /// </summary>
        public const int PointSlots = 20;
        public const int PartLoadSlots = 20;

        public static bool TryGetStrip(int oneBasedIndex, out StripElements strip)
        {
            strip = null;
            if (oneBasedIndex <= 0) return false;
            var raw = StructuralModelStore.Instance.Model.Strips;
            if (!raw.TryGet(oneBasedIndex, out var entity)) return false;
            strip = entity as StripElements;
            if (strip != null) return true;
            // A non-null base-type entry is converted in place: its authoring fields are copied
            // into a new StripElements that replaces it, so later reads find the derived type.
            // This write does not mark the store dirty.
            if (entity != null)
            {
                strip = new StripElements { Index = oneBasedIndex };
                CopyAuthoring(entity, strip);
                StructuralModelStore.Instance.Model.Strips.Replace(oneBasedIndex, strip);
                return true;
            }
            return false;
        }

        public static void EnsureStripCapacity(int count)
        {
            if (count <= 0) return;
            var raw = StructuralModelStore.Instance.Model.Strips;
            while (raw.Count < count) raw.Add(index => new StripElements { Index = index });
        }

        /// <summary>
        /// After the list is grown, TryGetStrip returns or upgrades the slot, and the direct cast
        /// below is reached only when that fails.
        /// </summary>
        public static StripElements EnsureStrip(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based strip indexing.");
            EnsureStripCapacity(oneBasedIndex);
            if (TryGetStrip(oneBasedIndex, out var s) && s != null) return s;
            return (StripElements)StructuralModelStore.Instance.Model.Strips[oneBasedIndex];
        }

        /// <summary>
        /// Works like SetJaez: Index is overwritten to match the slot, null becomes a blank strip,
        /// and the store is marked dirty.
        /// </summary>
        public static void SetStrip(int oneBasedIndex, StripElements entity)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based strip indexing.");
            if (entity == null) entity = new StripElements();
            entity.Index = oneBasedIndex;
            var raw = StructuralModelStore.Instance.Model.Strips;
            EnsureStripCapacity(oneBasedIndex);
            if (oneBasedIndex <= raw.Count) raw.Replace(oneBasedIndex, entity);
            else raw.Add(entity);
            MarkDirty();
        }

        /// <summary>
        /// Empties the strip list without marking the store dirty.
        /// </summary>
        public static void ClearStrips()
        {
            StructuralModelStore.Instance.Model.Strips.Clear();
        }

        internal static void MarkDirty()
        {
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// At least the strip count + 1, so the last 1-based index is in range. It is also never
        /// below what ModelLimits requires for the count, which is taken as 1 when the list is
        /// empty. For example, 5 strips give a length of at least 6.
        /// </summary>
        internal static int FacadeLength => Math.Max(ModelLimits.RequiredArrayLength(Math.Max(1, StructuralModelStore.Instance.Model.Strips.Count)), StructuralModelStore.Instance.Model.Strips.Count + 1);
        /// <summary>
        /// Pins a slot into the range 0 to PointSlots - 1, so -3 becomes 0 and 25 becomes 19.
        /// </summary>
        internal static int ClampPoint(int index) => index < 0 ? 0 : (index >= PointSlots ? PointSlots - 1 : index);
        internal static int ClampPartLoad(int index) => index < 0 ? 0 : (index >= PartLoadSlots ? PartLoadSlots - 1 : index);

        /// <summary>
        /// Scalar fields are assigned, and each per-point array is copied for PointSlots entries
        /// into the destination's existing arrays. Both sides' arrays must therefore be at least
        /// that long, or Array.Copy throws.
        /// </summary>
        private static void CopyAuthoring(StructuralStripElement src, StructuralStripElement dst)
        {
            if (src == null || dst == null || ReferenceEquals(src, dst)) return;
            dst.Name = src.Name;
            dst.Type = src.Type;
            dst.Duplicated = src.Duplicated;
            dst.SegmentNumber = src.SegmentNumber;
            dst.PartN = src.PartN;
            dst.DesignMe = src.DesignMe;
            dst.DesignType = src.DesignType;
            dst.Rebar = src.Rebar;
            dst.CoverType = src.CoverType;
            dst.CoverTop = src.CoverTop;
            dst.CoverBottom = src.CoverBottom;
            dst.ReducedLive = src.ReducedLive;
            dst.Selected = src.Selected;
            dst.Visible = src.Visible;
            Array.Copy(src.PointX, dst.PointX, PointSlots);
            Array.Copy(src.PointY, dst.PointY, PointSlots);
            Array.Copy(src.PointZ, dst.PointZ, PointSlots);
            Array.Copy(src.PointX2d, dst.PointX2d, PointSlots);
            Array.Copy(src.PointY2d, dst.PointY2d, PointSlots);
            Array.Copy(src.AutoW, dst.AutoW, PointSlots);
            Array.Copy(src.StWL, dst.StWL, PointSlots);
            Array.Copy(src.StWR, dst.StWR, PointSlots);
            Array.Copy(src.EnWL, dst.EnWL, PointSlots);
            Array.Copy(src.EnWR, dst.EnWR, PointSlots);
            Array.Copy(src.SegmentL, dst.SegmentL, PointSlots);
            Array.Copy(src.PartL, dst.PartL, PointSlots);
            Array.Copy(src.PartLoadF, dst.PartLoadF, PointSlots);
            Array.Copy(src.PartW, dst.PartW, PointSlots);
            Array.Copy(src.PartH, dst.PartH, PointSlots);
            Array.Copy(src.PartBF, dst.PartBF, PointSlots);
            Array.Copy(src.PartTF, dst.PartTF, PointSlots);
            Array.Copy(src.PartTW, dst.PartTW, PointSlots);
            Array.Copy(src.PartTWB, dst.PartTWB, PointSlots);
            Array.Copy(src.PartSEC, dst.PartSEC, PointSlots);
            Array.Copy(src.PartSL, dst.PartSL, PointSlots);
            Array.Copy(src.PartProType, dst.PartProType, PointSlots);
            Array.Copy(src.PartSecNumbers, dst.PartSecNumbers, PointSlots);
            Array.Copy(src.SupportType, dst.SupportType, PointSlots);
            Array.Copy(src.SupportW, dst.SupportW, PointSlots);
            // PartLoad is copied as PointSlots × PartLoadSlots = 400 elements in one call.
            // Array.Copy treats them as one flat run across all dimensions.
            Array.Copy(src.PartLoad, dst.PartLoad, PointSlots * PartLoadSlots);
        }
    }

    /// <summary>
    /// String view of one strip field. Missing strips and null values read as empty strings, and
    /// writing null stores an empty string.
    /// </summary>
    public sealed class StripString1D
    {
        private readonly Func<StructuralStripElement, string> _get;
        private readonly Action<StructuralStripElement, string> _set;
        public StripString1D(Func<StructuralStripElement, string> get, Action<StructuralStripElement, string> set)
        { _get = get; _set = set; }
        public int Length => StripStoreAccess.FacadeLength;
        public string this[int index]
        {
            get => StripStoreAccess.TryGetStrip(index, out var strip) ? (_get(strip) ?? string.Empty) : string.Empty;
            // A write creates the strip, and any strips before it, when needed, then marks the
            // store dirty.
            set { _set(StripStoreAccess.EnsureStrip(index), value ?? string.Empty); StripStoreAccess.MarkDirty(); }
        }
    }

    /// <summary>
    /// Int view of one strip field; a missing strip reads as 0, and a write goes through
    /// EnsureStrip and marks the store dirty.
    /// </summary>
    public sealed class StripInt1D
    {
        private readonly Func<StructuralStripElement, int> _get;
        private readonly Action<StructuralStripElement, int> _set;
        public StripInt1D(Func<StructuralStripElement, int> get, Action<StructuralStripElement, int> set)
        { _get = get; _set = set; }
        public int Length => StripStoreAccess.FacadeLength;
        public int this[int index]
        {
            get => StripStoreAccess.TryGetStrip(index, out var strip) ? _get(strip) : 0;
            set { _set(StripStoreAccess.EnsureStrip(index), value); StripStoreAccess.MarkDirty(); }
        }
    }

    /// <summary>
    /// Double view of one strip field; a missing strip reads as 0, and a write goes through
    /// EnsureStrip and marks the store dirty.
    /// </summary>
    public sealed class StripDouble1D
    {
        private readonly Func<StructuralStripElement, double> _get;
        private readonly Action<StructuralStripElement, double> _set;
        public StripDouble1D(Func<StructuralStripElement, double> get, Action<StructuralStripElement, double> set)
        { _get = get; _set = set; }
        public int Length => StripStoreAccess.FacadeLength;
        public double this[int index]
        {
            get => StripStoreAccess.TryGetStrip(index, out var strip) ? _get(strip) : 0d;
            set { _set(StripStoreAccess.EnsureStrip(index), value); StripStoreAccess.MarkDirty(); }
        }
    }

    /// <summary>
    /// Two-dimensional view of a per-point field, indexed by strip and point slot. GetLength(1)
    /// reports PointSlots.
    /// </summary>
    public sealed class StripInt2D
    {
        private readonly Func<StructuralStripElement, int, int> _get;
        private readonly Action<StructuralStripElement, int, int> _set;
        public StripInt2D(Func<StructuralStripElement, int, int> get, Action<StructuralStripElement, int, int> set)
        { _get = get; _set = set; }
        public int Length => StripStoreAccess.FacadeLength;
        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return StripStoreAccess.PointSlots;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }
        public int this[int index, int slot]
        {
            get
            {
                // Out-of-range slots are clamped rather than rejected, so reading slot 25 returns
                // slot 19 and writing slot -1 changes slot 0.
                var safeSlot = StripStoreAccess.ClampPoint(slot);
                return StripStoreAccess.TryGetStrip(index, out var strip) ? _get(strip, safeSlot) : 0;
            }
            set
            {
                var safeSlot = StripStoreAccess.ClampPoint(slot);
                _set(StripStoreAccess.EnsureStrip(index), safeSlot, value);
                StripStoreAccess.MarkDirty();
            }
        }
    }
}
