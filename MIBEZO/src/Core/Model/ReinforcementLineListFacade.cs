/*
 * Provides array-style access to reinforcing lines and to dimension style settings by style
 * number, plus a container grouping graphic entities of several kinds. Both the reinforcing line
 * facade and the dimension style accessors pad their model collection with blank entries up to the
 * requested index, so reading a high index creates every slot below it. Writes mark the model
 * store dirty. The facade keeps reinforcing line slot 0 and its length bound, while the stored
 * lines live in the model. Dimension styles are limited to numbers 1 through 99.
 */
using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Dense compatibility facade for reinforcing line indices. Existing UI code asks
    /// for arbitrarily numbered reinforcing lines (including high values), so the old
    /// array API must behave like an array rather than like a sparse dictionary.
    /// </summary>
    public sealed class ReinforcementLineListFacade
    {
        /// <summary>
        /// Reported as Length and raised by EnsureCapacity. Reads and writes are not checked
        /// against it; they are checked against 100000 instead.
        /// </summary>
        private int _reservedCapacity;
        /// <summary>
        /// Slot 0 is held here and never stored in the model collection; setting it does not mark
        /// the store dirty.
        /// </summary>
        private StructuralReinforcementLineG _zero = new ReinforcementLinesG();
        public ReinforcementLineListFacade(int reservedCapacity = 50000) { _reservedCapacity = reservedCapacity; }
        public int Length { get { return _reservedCapacity; } }
        public ReinforcementLinesG this[int index]
        {
            // Reads past the stored count grow the model collection, so reading index 200 on an
            // empty store creates 200 blank lines.
            get { return index == 0 ? AsLegacy(_zero) : AsLegacy(Ensure(index)); }
            set
            {
                if (index == 0) { _zero = value ?? new ReinforcementLinesG(); return; }
                // The assigned object itself is stored after its Index is overwritten, so the
                // caller keeps a live reference to the model entry.
                var item = value ?? new ReinforcementLinesG(); item.Index = index;
                EnsureCapacity(index);
                var collection = StructuralModelStore.Instance.Model.ReinforcementLinesG;
                while (collection.Count < index) collection.Add(i => new ReinforcementLinesG { Index = i });
                collection.Replace(index, item); StructuralModelStore.Instance.MarkDirty();
            }
        }
        public void EnsureCapacity(int capacity)
        {
            if (capacity < 0 || capacity > 100000) throw new ArgumentOutOfRangeException("capacity");
            // Keeps Length one above the highest index used: with 50000 reserved, index 50000
            // raises it to 50001.
            if (capacity >= _reservedCapacity) _reservedCapacity = capacity + 1;
        }
        public void Reset(int capacity = 50000)
        {
            // Nonpositive values fall back to 50000; the stored lines and slot 0 are discarded.
            _reservedCapacity = capacity <= 0 ? 50000 : capacity;
            StructuralModelStore.Instance.Model.ReinforcementLinesG.Clear();
            _zero = new ReinforcementLinesG();
        }
        private StructuralReinforcementLineG Ensure(int index)
        {
            if (index < 0 || index > 100000) throw new ArgumentOutOfRangeException("index");
            EnsureCapacity(index);
            var collection = StructuralModelStore.Instance.Model.ReinforcementLinesG;
            while (collection.Count < index) collection.Add(i => new ReinforcementLinesG { Index = i });
            StructuralReinforcementLineG item; ReinforcementLinesG legacy;
            // An entry that is not the legacy subtype is replaced by a new, empty
            // ReinforcementLinesG with only its Index set, so its other field values are dropped
            // from the store.
            if (collection.TryGet(index, out item) && (legacy = item as ReinforcementLinesG) != null) return legacy;
            var created = new ReinforcementLinesG { Index = index };
            collection.Replace(index, created); return created;
        }
        private static ReinforcementLinesG AsLegacy(StructuralReinforcementLineG item)
        {
            // Returns the same object when possible. Otherwise it returns a copy of six fields
            // that is not stored, so writes to the copy do not reach the model.
            var legacy = item as ReinforcementLinesG;
            if (legacy != null) return legacy;
            return new ReinforcementLinesG { Index = item.Index, Selected = item.Selected,
                HasClip1 = item.HasClip1, HasClip2 = item.HasClip2, CurvDiameter = item.CurvDiameter, Diameter = item.Diameter };
        }
    }

    /// <summary>Dense value facade for each DimensionStyle parameter.</summary>
    public sealed class DimensionStyleInt1D
    {
        private readonly Func<StructuralDimensionStyle, int> _get;
        private readonly Action<StructuralDimensionStyle, int> _set;
        public DimensionStyleInt1D(Func<StructuralDimensionStyle, int> get, Action<StructuralDimensionStyle, int> set)
        { _get = get; _set = set; }
        public int this[int index]
        {
            // Indices outside 1 to 99 throw from DimensionStyleStoreAccess.Ensure; a read, like a
            // write, creates missing styles up to the index.
            get { var s = DimensionStyleStoreAccess.Ensure(index); return s == null ? 0 : _get(s); }
            set { var s = DimensionStyleStoreAccess.Ensure(index); _set(s, value); StructuralModelStore.Instance.MarkDirty(); }
        }
    }

    /// <summary>
    /// Behaves like DimensionStyleInt1D, but for double-valued style fields.
    /// </summary>
    public sealed class DimensionStyleDouble1D
    {
        private readonly Func<StructuralDimensionStyle, double> _get;
        private readonly Action<StructuralDimensionStyle, double> _set;
        public DimensionStyleDouble1D(Func<StructuralDimensionStyle, double> get, Action<StructuralDimensionStyle, double> set)
        { _get = get; _set = set; }
        public double this[int index]
        {
            get { return _get(DimensionStyleStoreAccess.Ensure(index)); }
            set { var s = DimensionStyleStoreAccess.Ensure(index); _set(s, value); StructuralModelStore.Instance.MarkDirty(); }
        }
    }

    public static class DimensionStyleStoreAccess
    {
        public static StructuralDimensionStyle Ensure(int index)
        {
            // Valid style numbers are 1 to 99; 0 is rejected here rather than mapped to a detached
            // entry.
            if (index <= 0 || index >= 100) throw new ArgumentOutOfRangeException("index");
            var c = StructuralModelStore.Instance.Model.DimensionStyles;
            while (c.Count < index) c.Add(i => new StructuralDimensionStyle { Index = i });
            return c[index];
        }
        /// <summary>
        /// Creates styles 1 through count and silently stops at 99; a count of 0 or less does
        /// nothing.
        /// </summary>
        public static void EnsureCapacity(int count) { for (int i = 1; i <= count && i < 100; i++) Ensure(i); }
    }

    /// <summary>Set of graphic entities of mixed kinds.</summary>
    public sealed class GraphicSet
    {
        /// <summary>
        /// The lists are readonly references, so callers fill and clear them in place but cannot
        /// replace them.
        /// </summary>
        public readonly System.Collections.Generic.List<StructuralGraphicLine> Lines = new System.Collections.Generic.List<StructuralGraphicLine>();
        public readonly System.Collections.Generic.List<StructuralGraphicCircle> Circles = new System.Collections.Generic.List<StructuralGraphicCircle>();
        public readonly System.Collections.Generic.List<StructuralGraphicArch> Arches = new System.Collections.Generic.List<StructuralGraphicArch>();
        public readonly System.Collections.Generic.List<StructuralGraphicEllipse> Ellipses = new System.Collections.Generic.List<StructuralGraphicEllipse>();
        public readonly System.Collections.Generic.List<StructuralGraphicArchEllipse> ArchEllipses = new System.Collections.Generic.List<StructuralGraphicArchEllipse>();
        public readonly System.Collections.Generic.List<StructuralGraphicText> Texts = new System.Collections.Generic.List<StructuralGraphicText>();
        public readonly System.Collections.Generic.List<StructuralGraphicDimension> Dimensions = new System.Collections.Generic.List<StructuralGraphicDimension>();
        public readonly System.Collections.Generic.List<StructuralGraphicRegion> Regions = new System.Collections.Generic.List<StructuralGraphicRegion>();
        public readonly System.Collections.Generic.List<StructuralGraphicPolyLine> PolyLines = new System.Collections.Generic.List<StructuralGraphicPolyLine>();
        public readonly System.Collections.Generic.List<StructuralGraphicBlock> Blocks = new System.Collections.Generic.List<StructuralGraphicBlock>();
        /// <summary>
        /// True when at least one of the ten lists has an entry.
        /// </summary>
        public bool HasAny { get { return Lines.Count > 0 || Circles.Count > 0 || Arches.Count > 0 ||
            Ellipses.Count > 0 || ArchEllipses.Count > 0 || Texts.Count > 0 || Dimensions.Count > 0 ||
            Regions.Count > 0 || PolyLines.Count > 0 || Blocks.Count > 0; } }
        public void Clear()
        { Lines.Clear(); Circles.Clear(); Arches.Clear(); Ellipses.Clear(); ArchEllipses.Clear();
          Texts.Clear(); Dimensions.Clear(); Regions.Clear(); PolyLines.Clear(); Blocks.Clear(); }
    }
}
