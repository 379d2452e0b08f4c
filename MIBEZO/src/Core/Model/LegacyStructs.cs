/*
 * Wraps lists inside the structural model's Jaez elements behind 1-based indexers, so code written
 * for the old fixed arrays keeps its index style. JaezAamoodLegacyIndex sets the rule that indices
 * start at 1 and storage starts at 0, and LegacyListHelper pads or trims lists. The abstract flat
 * facades apply both rules to a list or to get and set methods a subclass defines. The concrete
 * facades bind to one element and reach its spans, supports, shear data and bar groups through
 * EnsureSpan and EnsureSupport. Indices of 0 or below read as zero and their writes are dropped,
 * and list-backed facades pad on write but return zero for reads past the end.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /* ============================================================================
     * Legacy indexed wrappers — Jaez / Aamood
     *
     * Old callers used sx1_tn[n], sa_n[n,m], sa22[sp,g], span.sbm[m]. New callers
     * use StructuralModelStore.Instance.Model directly so indices are visible.
     * These facades are an interim compatibility layer, not a design start point.
     * ========================================================================== */

    internal static class JaezAamoodLegacyIndex
    {
        /// <summary>
        /// Index 0 and negatives are invalid throughout these facades, and legacy slot n lives at
        /// list position n - 1.
        /// </summary>
        public static bool IsValid(int legacyIndex) => legacyIndex >= 1;
        public static int ToZeroBased(int legacyIndex) => legacyIndex - 1;
    }

    internal static class LegacyListHelper
    {
        /// <summary>
        /// Appends factory() results until the list holds count items; a list already that long is
        /// left unchanged, and a negative count throws. Calling factory once per item keeps
        /// reference-type entries distinct.
        /// </summary>
        public static void EnsureCount<T>(List<T> list, int count, Func<T> factory)
        {
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
            while (list.Count < count)
                list.Add(factory());
        }

        /// <summary>
        /// Removes from the end until count items remain. The callers here run EnsureCount first,
        /// so a negative count throws there before reaching this loop.
        /// </summary>
        public static void TrimCount<T>(List<T> list, int count)
        {
            while (list.Count > count)
                list.RemoveAt(list.Count - 1);
        }
    }

    /// <summary>
    /// Base for 1-based views over a List&lt;double&gt; supplied by a subclass. Items is read again
    /// on each access, so the subclass decides which list is live.
    /// </summary>
    public abstract class LegacyFlatDouble1DFacade
    {
        protected abstract List<double> Items { get; }

        public double this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return 0.0;
                int zero = JaezAamoodLegacyIndex.ToZeroBased(index);
                // Reads past the end return 0.0 instead of extending the list.
                return zero < Items.Count ? Items[zero] : 0.0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return;
                int zero = JaezAamoodLegacyIndex.ToZeroBased(index);
                // The list needs index items for position index - 1 to exist, so the legacy index
                // itself is the count. Example: setting [3] on an empty list adds three zeros,
                // then writes position 2.
                LegacyListHelper.EnsureCount(Items, index, () => 0.0);
                Items[zero] = value;
            }
        }

        public void CopyFrom(double[] source)
        {
            // Clearing happens before the null check, so a null source leaves the list empty
            // rather than unchanged.
            Items.Clear();
            if (source == null) return;
            // Starts at 1 because legacy arrays leave element 0 unused. For example, a source of
            // length 4 yields three items taken from source[1..3].
            for (int i = 1; i < source.Length; i++)
                this[i] = source[i];
        }

        /// <summary>
        /// Overwrites or appends without clearing, placing source[0] at startLegacyIndex. Example:
        /// start 2 with three values on an empty list writes legacy 2..4 and pads legacy 1 with
        /// 0.0. Values whose legacy index would fall below 1 are dropped by the setter.
        /// </summary>
        public void CopyFrom(IReadOnlyList<double> source, int startLegacyIndex = 1)
        {
            if (source == null) return;
            for (int i = 0; i < source.Count; i++)
                this[startLegacyIndex + i] = source[i];
        }
    }

    public abstract class LegacyFlatInt1DFacade
    {
        protected abstract List<int> Items { get; }

        public int this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return 0;
                int zero = JaezAamoodLegacyIndex.ToZeroBased(index);
                return zero < Items.Count ? Items[zero] : 0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return;
                // Pads the list to index items before the write, as the double facade does.
                LegacyListHelper.EnsureCount(Items, index, () => 0);
                Items[JaezAamoodLegacyIndex.ToZeroBased(index)] = value;
            }
        }

        /// <summary>
        /// Same clear-then-copy rule as the double version: source index 0 is skipped, and a null
        /// source leaves the list empty.
        /// </summary>
        public void CopyFrom(int[] source)
        {
            Items.Clear();
            if (source == null) return;
            for (int i = 1; i < source.Length; i++)
                this[i] = source[i];
        }
    }

    /// <summary>
    /// Only validates both indices. Storage and growth are left to the subclass, which receives the
    /// 1-based row and column unchanged.
    /// </summary>
    public abstract class LegacyFlatDouble2DFacade
    {
        protected abstract double GetValue(int rowLegacy, int colLegacy);
        protected abstract void SetValue(int rowLegacy, int colLegacy, double value);

        public double this[int row, int col]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(row) || !JaezAamoodLegacyIndex.IsValid(col)) return 0.0;
                return GetValue(row, col);
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(row) || !JaezAamoodLegacyIndex.IsValid(col)) return;
                SetValue(row, col, value);
            }
        }

        /// <summary>
        /// Unlike the 1D copy, nothing is cleared first, so cells outside the source keep their
        /// values; row 0 and column 0 of the source are skipped.
        /// </summary>
        public void CopyFrom(double[,] source)
        {
            if (source == null) return;
            for (int r = 1; r < source.GetLength(0); r++)
                for (int c = 1; c < source.GetLength(1); c++)
                    this[r, c] = source[r, c];
        }
    }

    /// <summary>
    /// Three-index counterpart of the 2D facade with the same rule: all indices must be 1 or more,
    /// or the read yields 0.0 and the write is dropped.
    /// </summary>
    public abstract class LegacyFlatDouble3DFacade
    {
        protected abstract double GetValue(int i, int j, int k);
        protected abstract void SetValue(int i, int j, int k, double value);

        public double this[int i, int j, int k]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(i) || !JaezAamoodLegacyIndex.IsValid(j) || !JaezAamoodLegacyIndex.IsValid(k))
                    return 0.0;
                return GetValue(i, j, k);
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(i) || !JaezAamoodLegacyIndex.IsValid(j) || !JaezAamoodLegacyIndex.IsValid(k))
                    return;
                SetValue(i, j, k, value);
            }
        }

        /// <summary>
        /// Copies from index 1 in each dimension and leaves existing values outside the source's
        /// extent in place.
        /// </summary>
        public void CopyFrom(double[,,] source)
        {
            if (source == null) return;
            for (int i = 1; i < source.GetLength(0); i++)
                for (int j = 1; j < source.GetLength(1); j++)
                    for (int k = 1; k < source.GetLength(2); k++)
                        this[i, j, k] = source[i, j, k];
        }
    }

    /// <summary>
    /// Exposes the element's SectionDistances list with 1-based indexing.
    /// </summary>
    public sealed class JaezSectionDisFacade : LegacyFlatDouble1DFacade
    {
        private readonly StructuralJaezElement _element;
        public JaezSectionDisFacade(StructuralJaezElement element) => _element = element;
        protected override List<double> Items => _element.SectionDistances;
    }

    /// <summary>
    /// Exposes the element's AnyStarts list with 1-based indexing.
    /// </summary>
    public sealed class JaezAnyStartFacade : LegacyFlatInt1DFacade
    {
        private readonly StructuralJaezElement _element;
        public JaezAnyStartFacade(StructuralJaezElement element) => _element = element;
        protected override List<int> Items => _element.AnyStarts;
    }

    /// <summary>
    /// A per-span double field selected by the get and set delegates, where the index is a 1-based
    /// span number.
    /// </summary>
    public sealed class JaezSpanDoubleFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezSpan, double> _get;
        private readonly Action<StructuralJaezSpan, double> _set;

        public JaezSpanDoubleFacade(StructuralJaezElement element, Func<StructuralJaezSpan, double> get, Action<StructuralJaezSpan, double> set)
        {
            _element = element;
            _get = get;
            _set = set;
        }

        public double this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return 0.0;
                // Unlike the list facades, there is no end-of-list check here: every index of 1 or
                // more is handed to EnsureSpan, on reads as well as writes.
                return _get(_element.EnsureSpan(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return;
                _set(_element.EnsureSpan(index), value);
            }
        }
    }

    /// <summary>
    /// Left unsealed because JaezSpanBeamsNumberFacade derives from it with fixed delegates.
    /// </summary>
    public class JaezSpanIntFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezSpan, int> _get;
        private readonly Action<StructuralJaezSpan, int> _set;

        public JaezSpanIntFacade(StructuralJaezElement element, Func<StructuralJaezSpan, int> get, Action<StructuralJaezSpan, int> set)
        {
            _element = element;
            _get = get;
            _set = set;
        }

        public int this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return 0;
                return _get(_element.EnsureSpan(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return;
                _set(_element.EnsureSpan(index), value);
            }
        }
    }

    public sealed class JaezSpanBeamsNumberFacade : JaezSpanIntFacade
    {
        /// <summary>
        /// Reports a span's beam count as Beams.Count, and on write resizes Beams to exactly n:
        /// shorter lists are padded with 0 and longer ones are cut from the end. Example: [5, 6, 7]
        /// set to 1 becomes [5], and set to 4 becomes [5, 6, 7, 0]. A negative n throws in
        /// EnsureCount.
        /// </summary>
        public JaezSpanBeamsNumberFacade(StructuralJaezElement element)
            : base(element, s => s.Beams.Count, (s, n) => { LegacyListHelper.EnsureCount(s.Beams, n, () => 0); LegacyListHelper.TrimCount(s.Beams, n); })
        {
        }
    }

    /// <summary>
    /// Two-level access: a span number, then a 1-based beam slot within that span's Beams list.
    /// </summary>
    public sealed class JaezSpanBeamsFacade
    {
        private readonly StructuralJaezElement _element;
        public JaezSpanBeamsFacade(StructuralJaezElement element) => _element = element;

        public int this[int spanIndex, int beamIndex]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(beamIndex)) return 0;
                var span = _element.EnsureSpan(spanIndex);
                int zero = JaezAamoodLegacyIndex.ToZeroBased(beamIndex);
                // Beam slots past the end read as 0 without growing the list.
                return zero < span.Beams.Count ? span.Beams[zero] : 0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(beamIndex)) return;
                var span = _element.EnsureSpan(spanIndex);
                // Pads Beams to beamIndex entries so that position beamIndex - 1 exists before the
                // write.
                LegacyListHelper.EnsureCount(span.Beams, beamIndex, () => 0);
                span.Beams[JaezAamoodLegacyIndex.ToZeroBased(beamIndex)] = value;
            }
        }
    }

    /// <summary>
    /// Same pattern as the span facades, but routed through EnsureSupport with a 1-based support
    /// number.
    /// </summary>
    public sealed class JaezSupportIntFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezSupport, int> _get;
        private readonly Action<StructuralJaezSupport, int> _set;

        public JaezSupportIntFacade(StructuralJaezElement element, Func<StructuralJaezSupport, int> get, Action<StructuralJaezSupport, int> set)
        {
            _element = element;
            _get = get;
            _set = set;
        }

        public int this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return 0;
                return _get(_element.EnsureSupport(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return;
                _set(_element.EnsureSupport(index), value);
            }
        }
    }

    /// <summary>
    /// Double counterpart of JaezSupportIntFacade, with the same validation and EnsureSupport
    /// routing.
    /// </summary>
    public sealed class JaezSupportDoubleFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezSupport, double> _get;
        private readonly Action<StructuralJaezSupport, double> _set;

        public JaezSupportDoubleFacade(StructuralJaezElement element, Func<StructuralJaezSupport, double> get, Action<StructuralJaezSupport, double> set)
        {
            _element = element;
            _get = get;
            _set = set;
        }

        public double this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return 0.0;
                return _get(_element.EnsureSupport(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return;
                _set(_element.EnsureSupport(index), value);
            }
        }
    }

    /// <summary>
    /// Passes the column index to the delegates as given (1-based and already checked to be at
    /// least 1), together with the span's Shear object.
    /// </summary>
    public sealed class JaezSpanShearDouble2DFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezSpanShear, int, double> _get;
        private readonly Action<StructuralJaezSpanShear, int, double> _set;

        public JaezSpanShearDouble2DFacade(StructuralJaezElement element, Func<StructuralJaezSpanShear, int, double> get, Action<StructuralJaezSpanShear, int, double> set)
        {
            _element = element;
            _get = get;
            _set = set;
        }

        public double this[int spanIndex, int col]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(col)) return 0.0;
                return _get(_element.EnsureSpan(spanIndex).Shear, col);
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(col)) return;
                _set(_element.EnsureSpan(spanIndex).Shear, col, value);
            }
        }
    }

    public sealed class JaezSpanShearXFacade
    {
        private readonly StructuralJaezElement _element;
        public JaezSpanShearXFacade(StructuralJaezElement element) => _element = element;

        public double this[int spanIndex, int col]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(col)) return 0.0;
                var shear = _element.EnsureSpan(spanIndex).Shear;
                // Only columns 1 and 2 map to fields (X1 and X2); any other valid column reads as
                // 0.0.
                return col == 1 ? shear.X1 : col == 2 ? shear.X2 : 0.0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(col)) return;
                var shear = _element.EnsureSpan(spanIndex).Shear;
                // Writes to any column other than 1 or 2 are ignored.
                if (col == 1) shear.X1 = value;
                else if (col == 2) shear.X2 = value;
            }
        }
    }

    /// <summary>
    /// Reads or sets how many bar groups a span has, with the groups delegate picking which list of
    /// the span is meant.
    /// </summary>
    public sealed class JaezSpanLongBarGroupCountFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezSpan, List<StructuralJaezLongBarGroup>> _groups;
        public JaezSpanLongBarGroupCountFacade(StructuralJaezElement element, Func<StructuralJaezSpan, List<StructuralJaezLongBarGroup>> groups)
        {
            _element = element;
            _groups = groups;
        }

        public int this[int spanIndex]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex)) return 0;
                return _groups(_element.EnsureSpan(spanIndex)).Count;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex)) return;
                // Pads with new groups and then trims, so the list ends with exactly value
                // entries; a negative value throws inside EnsureCount. The trim looks up the span
                // and the list again through the same delegate.
                LegacyListHelper.EnsureCount(_groups(_element.EnsureSpan(spanIndex)), value, () => new StructuralJaezLongBarGroup());
                LegacyListHelper.TrimCount(_groups(_element.EnsureSpan(spanIndex)), value);
            }
        }
    }

    public sealed class JaezSpanLongBarGroupFieldFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezSpan, List<StructuralJaezLongBarGroup>> _groups;
        private readonly Func<StructuralJaezLongBarGroup, int> _get;
        private readonly Action<StructuralJaezLongBarGroup, int> _set;

        public JaezSpanLongBarGroupFieldFacade(StructuralJaezElement element, Func<StructuralJaezSpan, List<StructuralJaezLongBarGroup>> groups, Func<StructuralJaezLongBarGroup, int> get, Action<StructuralJaezLongBarGroup, int> set)
        {
            _element = element;
            _groups = groups;
            _get = get;
            _set = set;
        }

        public int this[int spanIndex, int groupIndex]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(groupIndex)) return 0;
                var groups = _groups(_element.EnsureSpan(spanIndex));
                int zero = JaezAamoodLegacyIndex.ToZeroBased(groupIndex);
                // Groups past the end read as 0 without creating any.
                return zero < groups.Count ? _get(groups[zero]) : 0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(groupIndex)) return;
                var groups = _groups(_element.EnsureSpan(spanIndex));
                // Creates empty groups up to groupIndex so the write has a target. Example:
                // writing group 3 of a span with one group first adds two new groups.
                LegacyListHelper.EnsureCount(groups, groupIndex, () => new StructuralJaezLongBarGroup());
                _set(groups[JaezAamoodLegacyIndex.ToZeroBased(groupIndex)], value);
            }
        }
    }

    /// <summary>
    /// Shear-bar counterpart of JaezSpanLongBarGroupCountFacade, with the same exact-resize
    /// behaviour.
    /// </summary>
    public sealed class JaezSpanShearBarGroupCountFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezSpan, List<StructuralJaezShearBarGroup>> _groups;
        public JaezSpanShearBarGroupCountFacade(StructuralJaezElement element, Func<StructuralJaezSpan, List<StructuralJaezShearBarGroup>> groups)
        {
            _element = element;
            _groups = groups;
        }

        public int this[int spanIndex]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex)) return 0;
                return _groups(_element.EnsureSpan(spanIndex)).Count;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex)) return;
                LegacyListHelper.EnsureCount(_groups(_element.EnsureSpan(spanIndex)), value, () => new StructuralJaezShearBarGroup());
                LegacyListHelper.TrimCount(_groups(_element.EnsureSpan(spanIndex)), value);
            }
        }
    }

    public sealed class JaezSpanShearBarGroupFieldFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezSpan, List<StructuralJaezShearBarGroup>> _groups;
        private readonly Func<StructuralJaezShearBarGroup, int> _get;
        private readonly Action<StructuralJaezShearBarGroup, int> _set;

        public JaezSpanShearBarGroupFieldFacade(StructuralJaezElement element, Func<StructuralJaezSpan, List<StructuralJaezShearBarGroup>> groups, Func<StructuralJaezShearBarGroup, int> get, Action<StructuralJaezShearBarGroup, int> set)
        {
            _element = element;
            _groups = groups;
            _get = get;
            _set = set;
        }

        public int this[int spanIndex, int groupIndex]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(groupIndex)) return 0;
                var groups = _groups(_element.EnsureSpan(spanIndex));
                int zero = JaezAamoodLegacyIndex.ToZeroBased(groupIndex);
                return zero < groups.Count ? _get(groups[zero]) : 0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(groupIndex)) return;
                var groups = _groups(_element.EnsureSpan(spanIndex));
                // Pads with new shear bar groups up to groupIndex before writing, mirroring the
                // long-bar field facade.
                LegacyListHelper.EnsureCount(groups, groupIndex, () => new StructuralJaezShearBarGroup());
                _set(groups[JaezAamoodLegacyIndex.ToZeroBased(groupIndex)], value);
            }
        }
    }
}
