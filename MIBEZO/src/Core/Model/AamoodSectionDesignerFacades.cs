/*
 * Adapts the row lists of a StructuralSectionDesigner (bars, line bars, rec bars, rec shapes and
 * clips) to 1-based legacy indexers, each facade reading or writing one double or int property
 * chosen by the get/set delegates passed in. Every indexer declared here validates with
 * JaezAamoodLegacyIndex.IsValid, returns 0 or 0.0 for an invalid index and ignores writes to one,
 * and otherwise reaches the row through the matching Ensure method of the designer on both read
 * and write. The edge facades add a second index into the Edges list of a rec bar or rec shape:
 * reading past the list yields zero, while writing first calls LegacyListHelper.EnsureCount with
 * the column number and a factory for new edges. No facade stores values; all state lives in the
 * designer given to its constructor.
 */
using MIBEZO.Classes;
using System;
using System.Collections.Generic;

namespace MIBEZO.Core.Model
{
    /// <summary>Spezieller Stahl: j-te Stabeigenschaft, 1-basiert; unbekannte Zeilen lesen als 0.</summary>
    public sealed class SectionDesignerBarDoubleFacade
    {
        /// <summary>
        /// Holds no values itself: every read and write goes to the bar rows owned by _designer,
        /// with _get and _set choosing which property of StructuralSectionDesignerBar the indexer
        /// stands for.
        /// </summary>
        private readonly StructuralSectionDesigner _designer;
        private readonly Func<StructuralSectionDesignerBar, double> _get;
        private readonly Action<StructuralSectionDesignerBar, double> _set;

        public SectionDesignerBarDoubleFacade(
            StructuralSectionDesigner designer,
            Func<StructuralSectionDesignerBar, double> get,
            Action<StructuralSectionDesignerBar, double> set)
        {
            _designer = designer;
            _get = get;
            _set = set;
        }

        /// <summary>
        /// An index failing JaezAamoodLegacyIndex.IsValid reads as 0.0 and a write to it is
        /// dropped; otherwise the getter and the setter both obtain the row from EnsureBar, so a
        /// read goes through the same call a write does.
        /// </summary>
        public double this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0.0;
                return _get(_designer.EnsureBar(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                _set(_designer.EnsureBar(index), value);
            }
        }
    }

    /// <summary>Ganzzahlige Stabeigenschaft, 1-basiert.</summary>
    public sealed class SectionDesignerBarIntFacade
    {
        /// <summary>
        /// Int counterpart of SectionDesignerBarDoubleFacade: same designer rows, same validity
        /// rule, with 0 as the value read for an invalid index.
        /// </summary>
        private readonly StructuralSectionDesigner _designer;
        private readonly Func<StructuralSectionDesignerBar, int> _get;
        private readonly Action<StructuralSectionDesignerBar, int> _set;

        public SectionDesignerBarIntFacade(
            StructuralSectionDesigner designer,
            Func<StructuralSectionDesignerBar, int> get,
            Action<StructuralSectionDesignerBar, int> set)
        {
            _designer = designer;
            _get = get;
            _set = set;
        }

        public int this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0;
                return _get(_designer.EnsureBar(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                _set(_designer.EnsureBar(index), value);
            }
        }
    }

    /// <summary>Leiste (Zeile), j-te Eigenschaft, 1-basiert.</summary>
    public sealed class SectionDesignerLineBarDoubleFacade
    {
        /// <summary>
        /// Rows come from EnsureLineBar rather than EnsureBar, and the delegates act on
        /// StructuralSectionDesignerLineBar.
        /// </summary>
        private readonly StructuralSectionDesigner _designer;
        private readonly Func<StructuralSectionDesignerLineBar, double> _get;
        private readonly Action<StructuralSectionDesignerLineBar, double> _set;

        public SectionDesignerLineBarDoubleFacade(
            StructuralSectionDesigner designer,
            Func<StructuralSectionDesignerLineBar, double> get,
            Action<StructuralSectionDesignerLineBar, double> set)
        {
            _designer = designer;
            _get = get;
            _set = set;
        }

        /// <summary>
        /// Invalid index: 0.0 on read and the write is ignored; valid index: the line bar from
        /// EnsureLineBar is handed to _get or _set.
        /// </summary>
        public double this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0.0;
                return _get(_designer.EnsureLineBar(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                _set(_designer.EnsureLineBar(index), value);
            }
        }
    }

    /// <summary>
    /// Int property of a line bar row, 1-based; an invalid index reads as 0 and ignores writes, any
    /// other goes through EnsureLineBar for both reads and writes.
    /// </summary>
    public sealed class SectionDesignerLineBarIntFacade
    {
        private readonly StructuralSectionDesigner _designer;
        private readonly Func<StructuralSectionDesignerLineBar, int> _get;
        private readonly Action<StructuralSectionDesignerLineBar, int> _set;

        public SectionDesignerLineBarIntFacade(
            StructuralSectionDesigner designer,
            Func<StructuralSectionDesignerLineBar, int> get,
            Action<StructuralSectionDesignerLineBar, int> set)
        {
            _designer = designer;
            _get = get;
            _set = set;
        }

        public int this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0;
                return _get(_designer.EnsureLineBar(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                _set(_designer.EnsureLineBar(index), value);
            }
        }
    }

    /// <summary>Kasten-/Rechteckstab (Zeile), j-te Eigenschaft, 1-basiert.</summary>
    public sealed class SectionDesignerRecBarDoubleFacade
    {
        /// <summary>
        /// The row type handled here, StructuralSectionDesignerRecBar, also carries the Edges list
        /// that the two rec bar edge facades below address by row and column.
        /// </summary>
        private readonly StructuralSectionDesigner _designer;
        private readonly Func<StructuralSectionDesignerRecBar, double> _get;
        private readonly Action<StructuralSectionDesignerRecBar, double> _set;

        public SectionDesignerRecBarDoubleFacade(
            StructuralSectionDesigner designer,
            Func<StructuralSectionDesignerRecBar, double> get,
            Action<StructuralSectionDesignerRecBar, double> set)
        {
            _designer = designer;
            _get = get;
            _set = set;
        }

        /// <summary>
        /// 0.0 for an invalid index and a dropped write; otherwise _get or _set runs on the row
        /// from EnsureRecBar.
        /// </summary>
        public double this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0.0;
                return _get(_designer.EnsureRecBar(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                _set(_designer.EnsureRecBar(index), value);
            }
        }
    }

    /// <summary>
    /// Int property of a rec bar row, 1-based, following the same rules as
    /// SectionDesignerRecBarDoubleFacade with 0 as the result for an invalid index.
    /// </summary>
    public sealed class SectionDesignerRecBarIntFacade
    {
        private readonly StructuralSectionDesigner _designer;
        private readonly Func<StructuralSectionDesignerRecBar, int> _get;
        private readonly Action<StructuralSectionDesignerRecBar, int> _set;

        public SectionDesignerRecBarIntFacade(
            StructuralSectionDesigner designer,
            Func<StructuralSectionDesignerRecBar, int> get,
            Action<StructuralSectionDesignerRecBar, int> set)
        {
            _designer = designer;
            _get = get;
            _set = set;
        }

        public int this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0;
                return _get(_designer.EnsureRecBar(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                _set(_designer.EnsureRecBar(index), value);
            }
        }
    }

    /// <summary>
    /// Two-index access to one double property of the edges of a rec bar: the row number selects
    /// the rec bar through EnsureRecBar, the column number the edge within its Edges list. Only the
    /// per-cell GetValue and SetValue are supplied here; the rest is inherited from
    /// LegacyFlatDouble2DFacade.
    /// </summary>
    public sealed class SectionDesignerRecBarEdgeDoubleFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralSectionDesigner _designer;
        private readonly Func<StructuralSectionDesignerEdge, double> _get;
        private readonly Action<StructuralSectionDesignerEdge, double> _set;

        public SectionDesignerRecBarEdgeDoubleFacade(
            StructuralSectionDesigner designer,
            Func<StructuralSectionDesignerEdge, double> get,
            Action<StructuralSectionDesignerEdge, double> set)
        {
            _designer = designer;
            _get = get;
            _set = set;
        }

        protected override double GetValue(int rowLegacy, int colLegacy)
        {
            List<StructuralSectionDesignerEdge> edges = _designer.EnsureRecBar(rowLegacy).Edges;
            int zi = JaezAamoodLegacyIndex.ToZeroBased(colLegacy);
            // A column past the last stored edge reads as 0.0; the read does not call EnsureCount,
            // so it leaves Edges as it was.
            return zi < edges.Count ? _get(edges[zi]) : 0.0;
        }

        protected override void SetValue(int rowLegacy, int colLegacy, double value)
        {
            StructuralSectionDesignerRecBar bar = _designer.EnsureRecBar(rowLegacy);
            // The 1-based column number is the entry count its zero-based slot needs, so it goes
            // to EnsureCount as is; new entries come from the StructuralSectionDesignerEdge
            // factory.
            LegacyListHelper.EnsureCount(bar.Edges, colLegacy, () => new StructuralSectionDesignerEdge());
            _set(bar.Edges[JaezAamoodLegacyIndex.ToZeroBased(colLegacy)], value);
        }
    }

    /// <summary>
    /// Int variant of the rec bar edge access; it does not derive from LegacyFlatDouble2DFacade, so
    /// it declares its own two-index indexer and validates both indices itself.
    /// </summary>
    public sealed class SectionDesignerRecBarEdgeIntFacade
    {
        private readonly StructuralSectionDesigner _designer;
        private readonly Func<StructuralSectionDesignerEdge, int> _get;
        private readonly Action<StructuralSectionDesignerEdge, int> _set;

        public SectionDesignerRecBarEdgeIntFacade(
            StructuralSectionDesigner designer,
            Func<StructuralSectionDesignerEdge, int> get,
            Action<StructuralSectionDesignerEdge, int> set)
        {
            _designer = designer;
            _get = get;
            _set = set;
        }

        public int this[int rowIndex, int colIndex]
        {
            get
            {
                // If either the row or the column fails IsValid the read gives 0; a valid column
                // past the end of Edges also gives 0, and neither case calls EnsureCount on the
                // list.
                if (!JaezAamoodLegacyIndex.IsValid(rowIndex) || !JaezAamoodLegacyIndex.IsValid(colIndex))
                    return 0;
                List<StructuralSectionDesignerEdge> edges = _designer.EnsureRecBar(rowIndex).Edges;
                int zi = JaezAamoodLegacyIndex.ToZeroBased(colIndex);
                return zi < edges.Count ? _get(edges[zi]) : 0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(rowIndex) || !JaezAamoodLegacyIndex.IsValid(colIndex))
                    return;
                StructuralSectionDesignerRecBar bar = _designer.EnsureRecBar(rowIndex);
                // Same EnsureCount call as in the double variant's SetValue, so both facades
                // prepare Edges the same way before writing.
                LegacyListHelper.EnsureCount(bar.Edges, colIndex, () => new StructuralSectionDesignerEdge());
                _set(bar.Edges[JaezAamoodLegacyIndex.ToZeroBased(colIndex)], value);
            }
        }
    }

    /// <summary>Kasten-Kontur (Zeile), j-te Eigenschaft, 1-basiert.</summary>
    public sealed class SectionDesignerRecShapeDoubleFacade
    {
        /// <summary>
        /// Rows are StructuralSectionDesignerRecShape objects from EnsureRecShape; the shape also
        /// owns an Edges list, reached by SectionDesignerRecShapeEdgeDoubleFacade.
        /// </summary>
        private readonly StructuralSectionDesigner _designer;
        private readonly Func<StructuralSectionDesignerRecShape, double> _get;
        private readonly Action<StructuralSectionDesignerRecShape, double> _set;

        public SectionDesignerRecShapeDoubleFacade(
            StructuralSectionDesigner designer,
            Func<StructuralSectionDesignerRecShape, double> get,
            Action<StructuralSectionDesignerRecShape, double> set)
        {
            _designer = designer;
            _get = get;
            _set = set;
        }

        /// <summary>
        /// Invalid index gives 0.0 and drops the write; otherwise the rec shape from EnsureRecShape
        /// goes to _get or _set.
        /// </summary>
        public double this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0.0;
                return _get(_designer.EnsureRecShape(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                _set(_designer.EnsureRecShape(index), value);
            }
        }
    }

    /// <summary>
    /// Int property of a rec shape row, 1-based, following the validity and EnsureRecShape rules of
    /// SectionDesignerRecShapeDoubleFacade, with 0 for an invalid index.
    /// </summary>
    public sealed class SectionDesignerRecShapeIntFacade
    {
        private readonly StructuralSectionDesigner _designer;
        private readonly Func<StructuralSectionDesignerRecShape, int> _get;
        private readonly Action<StructuralSectionDesignerRecShape, int> _set;

        public SectionDesignerRecShapeIntFacade(
            StructuralSectionDesigner designer,
            Func<StructuralSectionDesignerRecShape, int> get,
            Action<StructuralSectionDesignerRecShape, int> set)
        {
            _designer = designer;
            _get = get;
            _set = set;
        }

        public int this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0;
                return _get(_designer.EnsureRecShape(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                _set(_designer.EnsureRecShape(index), value);
            }
        }
    }

    /// <summary>
    /// Same row-and-column scheme as SectionDesignerRecBarEdgeDoubleFacade, applied to the Edges
    /// list of a rec shape from EnsureRecShape.
    /// </summary>
    public sealed class SectionDesignerRecShapeEdgeDoubleFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralSectionDesigner _designer;
        private readonly Func<StructuralSectionDesignerEdge, double> _get;
        private readonly Action<StructuralSectionDesignerEdge, double> _set;

        public SectionDesignerRecShapeEdgeDoubleFacade(
            StructuralSectionDesigner designer,
            Func<StructuralSectionDesignerEdge, double> get,
            Action<StructuralSectionDesignerEdge, double> set)
        {
            _designer = designer;
            _get = get;
            _set = set;
        }

        protected override double GetValue(int rowLegacy, int colLegacy)
        {
            List<StructuralSectionDesignerEdge> edges = _designer.EnsureRecShape(rowLegacy).Edges;
            int zi = JaezAamoodLegacyIndex.ToZeroBased(colLegacy);
            // Columns past the stored edges read as 0.0 without calling EnsureCount on the list.
            return zi < edges.Count ? _get(edges[zi]) : 0.0;
        }

        protected override void SetValue(int rowLegacy, int colLegacy, double value)
        {
            StructuralSectionDesignerRecShape sh = _designer.EnsureRecShape(rowLegacy);
            // Before the write, EnsureCount gets the 1-based column as the needed count, with new
            // StructuralSectionDesignerEdge objects for added slots.
            LegacyListHelper.EnsureCount(sh.Edges, colLegacy, () => new StructuralSectionDesignerEdge());
            _set(sh.Edges[JaezAamoodLegacyIndex.ToZeroBased(colLegacy)], value);
        }
    }

    /// <summary>Clip (LastClip etc.), j-te Eigenschaft, 1-basiert.</summary>
    public sealed class SectionDesignerClipDoubleFacade
    {
        /// <summary>
        /// Clip rows come from EnsureClip; as with the other facades, _get and _set pick the
        /// property and the designer holds the data.
        /// </summary>
        private readonly StructuralSectionDesigner _designer;
        private readonly Func<StructuralSectionDesignerClip, double> _get;
        private readonly Action<StructuralSectionDesignerClip, double> _set;

        public SectionDesignerClipDoubleFacade(
            StructuralSectionDesigner designer,
            Func<StructuralSectionDesignerClip, double> get,
            Action<StructuralSectionDesignerClip, double> set)
        {
            _designer = designer;
            _get = get;
            _set = set;
        }

        /// <summary>
        /// Invalid index: 0.0 on read and the write is ignored; valid index: the clip from
        /// EnsureClip is passed to the delegate.
        /// </summary>
        public double this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0.0;
                return _get(_designer.EnsureClip(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                _set(_designer.EnsureClip(index), value);
            }
        }
    }

    /// <summary>
    /// Int property of a clip row, 1-based; reads of an invalid index give 0, writes to it are
    /// ignored, and valid indices reach the clip through EnsureClip.
    /// </summary>
    public sealed class SectionDesignerClipIntFacade
    {
        private readonly StructuralSectionDesigner _designer;
        private readonly Func<StructuralSectionDesignerClip, int> _get;
        private readonly Action<StructuralSectionDesignerClip, int> _set;

        public SectionDesignerClipIntFacade(
            StructuralSectionDesigner designer,
            Func<StructuralSectionDesignerClip, int> get,
            Action<StructuralSectionDesignerClip, int> set)
        {
            _designer = designer;
            _get = get;
            _set = set;
        }

        public int this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0;
                return _get(_designer.EnsureClip(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                _set(_designer.EnsureClip(index), value);
            }
        }
    }
}
