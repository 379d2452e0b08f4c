/*
 * Exposes lists inside StructuralJaezElement and StructuralAamoodElement through indexers that
 * take legacy indices, so callers can read and write them like arrays. These lists are supports,
 * stirrups, reinforcement bars, bar drafts and spans, and the groups, points, bars, beams and ties
 * nested in them. Every indexer declared here first checks each index with
 * JaezAamoodLegacyIndex.IsValid; if a check fails, a getter returns zero and a setter does
 * nothing. The owning item is then fetched through the element's Ensure method for its kind, and
 * getters return zero for a slot past the end of a nested list, while setters call
 * LegacyListHelper.EnsureCount first so the slot can be written. Count facades pair EnsureCount
 * with TrimCount so that setting a count resizes the list. The 2D double facades supply GetValue
 * and SetValue to LegacyFlatDouble2DFacade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Reads and sets how many long bar groups a support holds, with the list chosen by a delegate,
    /// so one class serves any List&lt;StructuralJaezLongBarGroup&gt; property of a support.
    /// </summary>
    public sealed class JaezSupportLongBarGroupCountFacade
    {
        private readonly StructuralJaezElement _element;
        /// <summary>
        /// Selects the group list on a support; the setter resizes the returned list in place, so
        /// the delegate must hand back the support's own list for a resize to have any effect on
        /// the model.
        /// </summary>
        private readonly Func<StructuralJaezSupport, List<StructuralJaezLongBarGroup>> _groups;

        public JaezSupportLongBarGroupCountFacade(
            StructuralJaezElement element,
            Func<StructuralJaezSupport, List<StructuralJaezLongBarGroup>> groups)
        {
            _element = element;
            _groups = groups;
        }

        public int this[int supportIndex]
        {
            get
            {
                // An invalid support index reads as a count of zero rather than throwing.
                if (!JaezAamoodLegacyIndex.IsValid(supportIndex)) return 0;
                return _groups(_element.EnsureSupport(supportIndex)).Count;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(supportIndex)) return;
                var support = _element.EnsureSupport(supportIndex);
                var groups = _groups(support);
                // EnsureCount gets a factory for new groups and TrimCount the same target, so this
                // single setter can both grow and shrink the list toward value.
                LegacyListHelper.EnsureCount(groups, value, () => new StructuralJaezLongBarGroup());
                LegacyListHelper.TrimCount(groups, value);
            }
        }
    }
    /// <summary>
    /// Exposes one int field of a long bar group addressed by support and group index; _groups
    /// picks the list and _get/_set pick the field, so one class covers every field of every such
    /// list.
    /// </summary>
    public sealed class JaezSupportLongBarGroupFieldFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezSupport, List<StructuralJaezLongBarGroup>> _groups;
        private readonly Func<StructuralJaezLongBarGroup, int> _get;
        private readonly Action<StructuralJaezLongBarGroup, int> _set;

        public JaezSupportLongBarGroupFieldFacade(
            StructuralJaezElement element,
            Func<StructuralJaezSupport, List<StructuralJaezLongBarGroup>> groups,
            Func<StructuralJaezLongBarGroup, int> get,
            Action<StructuralJaezLongBarGroup, int> set)
        {
            _element = element;
            _groups = groups;
            _get = get;
            _set = set;
        }

        public int this[int supportIndex, int groupIndex]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(supportIndex) ||
                    !JaezAamoodLegacyIndex.IsValid(groupIndex)) return 0;

                // The getter never calls EnsureCount, so reading a group past the end returns 0
                // and adds nothing to the list.
                var groups = _groups(_element.EnsureSupport(supportIndex));
                int z = JaezAamoodLegacyIndex.ToZeroBased(groupIndex);
                return z < groups.Count ? _get(groups[z]) : 0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(supportIndex) ||
                    !JaezAamoodLegacyIndex.IsValid(groupIndex)) return;

                var groups = _groups(_element.EnsureSupport(supportIndex));
                // The one-based group index itself is passed as the required count before the
                // group at ToZeroBased(groupIndex) is written; for example, groupIndex 3 asks for
                // a count of 3, then writes through ToZeroBased(3).
                LegacyListHelper.EnsureCount(groups, groupIndex, () => new StructuralJaezLongBarGroup());
                _set(groups[JaezAamoodLegacyIndex.ToZeroBased(groupIndex)], value);
            }
        }
    }
    /// <summary>
    /// Same grow-then-trim count contract as JaezSupportLongBarGroupCountFacade, applied to lists
    /// of StructuralJaezShearBarGroup.
    /// </summary>
    public sealed class JaezSupportShearBarGroupCountFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezSupport, List<StructuralJaezShearBarGroup>> _groups;

        public JaezSupportShearBarGroupCountFacade(
            StructuralJaezElement element,
            Func<StructuralJaezSupport, List<StructuralJaezShearBarGroup>> groups)
        {
            _element = element;
            _groups = groups;
        }

        public int this[int supportIndex]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(supportIndex)) return 0;
                return _groups(_element.EnsureSupport(supportIndex)).Count;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(supportIndex)) return;
                var support = _element.EnsureSupport(supportIndex);
                var groups = _groups(support);
                // New slots are filled with fresh StructuralJaezShearBarGroup objects, then the
                // list is trimmed to the same target.
                LegacyListHelper.EnsureCount(groups, value, () => new StructuralJaezShearBarGroup());
                LegacyListHelper.TrimCount(groups, value);
            }
        }
    }
    /// <summary>
    /// Per-field access to shear bar groups by support and group index, built the same way as the
    /// long bar group field facade.
    /// </summary>
    public sealed class JaezSupportShearBarGroupFieldFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezSupport, List<StructuralJaezShearBarGroup>> _groups;
        private readonly Func<StructuralJaezShearBarGroup, int> _get;
        private readonly Action<StructuralJaezShearBarGroup, int> _set;

        public JaezSupportShearBarGroupFieldFacade(
            StructuralJaezElement element,
            Func<StructuralJaezSupport, List<StructuralJaezShearBarGroup>> groups,
            Func<StructuralJaezShearBarGroup, int> get,
            Action<StructuralJaezShearBarGroup, int> set)
        {
            _element = element;
            _groups = groups;
            _get = get;
            _set = set;
        }

        public int this[int supportIndex, int groupIndex]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(supportIndex) ||
                    !JaezAamoodLegacyIndex.IsValid(groupIndex)) return 0;

                var groups = _groups(_element.EnsureSupport(supportIndex));
                int z = JaezAamoodLegacyIndex.ToZeroBased(groupIndex);
                // A group index beyond the current list reads as 0 without padding the list.
                return z < groups.Count ? _get(groups[z]) : 0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(supportIndex) ||
                    !JaezAamoodLegacyIndex.IsValid(groupIndex)) return;

                var groups = _groups(_element.EnsureSupport(supportIndex));
                // Pads the list with new shear bar groups up to the legacy index so that the
                // following write has a slot to land in.
                LegacyListHelper.EnsureCount(groups, groupIndex, () => new StructuralJaezShearBarGroup());
                _set(groups[JaezAamoodLegacyIndex.ToZeroBased(groupIndex)], value);
            }
        }
    }

    /// <summary>
    /// Maps a legacy stirrup index to one int field of the stirrup returned by EnsureStirrup, with
    /// the field chosen by the delegates.
    /// </summary>
    public sealed class JaezStirrupIntFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezStirrup, int> _get;
        private readonly Action<StructuralJaezStirrup, int> _set;

        public JaezStirrupIntFacade(StructuralJaezElement element, Func<StructuralJaezStirrup, int> get, Action<StructuralJaezStirrup, int> set)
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
                return _get(_element.EnsureStirrup(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return;
                _set(_element.EnsureStirrup(index), value);
            }
        }
        /// <summary>
        /// Copies a one-based array into the stirrups: the loop starts at 1, so source[0] is never
        /// read, and a length-4 array writes stirrups 1, 2 and 3 through the indexer, which still
        /// applies IsValid to each index. A null source is ignored.
        /// </summary>
        public void CopyFrom(int[] source)
        {
            if (source == null) return;
            for (int i = 1; i < source.Length; i++) this[i] = source[i];
        }
    }

    /// <summary>
    /// Cell access for LegacyFlatDouble2DFacade where the row is a legacy stirrup index and the
    /// column is a legacy point index inside that stirrup; _get and _set pick one double of
    /// StructuralJaezPoint3D.
    /// </summary>
    public sealed class JaezStirrupPointDouble2DFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezPoint3D, double> _get;
        private readonly Action<StructuralJaezPoint3D, double> _set;

        public JaezStirrupPointDouble2DFacade(
            StructuralJaezElement element,
            Func<StructuralJaezPoint3D, double> get,
            Action<StructuralJaezPoint3D, double> set)
        {
            _element = element;
            _get = get;
            _set = set;
        }

        /// <summary>
        /// This method does not call IsValid; the row goes straight to EnsureStirrup, and a column
        /// beyond the last point reads as 0.0.
        /// </summary>
        protected override double GetValue(int rowLegacy, int colLegacy)
        {
            var points = _element.EnsureStirrup(rowLegacy).Points;
            int z = JaezAamoodLegacyIndex.ToZeroBased(colLegacy);
            return z < points.Count ? _get(points[z]) : 0.0;
        }

        protected override void SetValue(int rowLegacy, int colLegacy, double value)
        {
            var stirrup = _element.EnsureStirrup(rowLegacy);
            // New StructuralJaezPoint3D entries are appended up to colLegacy before the value is
            // written, so writing column 5 on a stirrup with 2 points first pads its point list.
            LegacyListHelper.EnsureCount(stirrup.Points, colLegacy, () => new StructuralJaezPoint3D());
            _set(stirrup.Points[JaezAamoodLegacyIndex.ToZeroBased(colLegacy)], value);
        }
    }
    /// <summary>
    /// Left unsealed so that subclasses can pass fixed delegates to the base constructor; maps a
    /// legacy bar index to one int of the bar returned by EnsureReinforcementBar.
    /// </summary>
    public class JaezReinforcementIntFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezReinforcementBar, int> _get;
        private readonly Action<StructuralJaezReinforcementBar, int> _set;

        public JaezReinforcementIntFacade(StructuralJaezElement element, Func<StructuralJaezReinforcementBar, int> get, Action<StructuralJaezReinforcementBar, int> set)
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
                return _get(_element.EnsureReinforcementBar(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return;
                _set(_element.EnsureReinforcementBar(index), value);
            }
        }
    }

    /// <summary>
    /// Treats a reinforcement bar's point count as an int field: reading returns Points.Count, and
    /// writing grows Points with new StructuralJaezPoint3D objects and then trims it to the same
    /// number.
    /// </summary>
    public sealed class JaezReinforcementPointNumbersFacade : JaezReinforcementIntFacade
    {
        public JaezReinforcementPointNumbersFacade(StructuralJaezElement element)
            : base(element,
                   b => b.Points.Count,
                   (b, n) => { LegacyListHelper.EnsureCount(b.Points, n, () => new StructuralJaezPoint3D()); LegacyListHelper.TrimCount(b.Points, n); })
        { }
    }

    /// <summary>
    /// Row is a legacy reinforcement bar index and column a legacy point index; the delegates
    /// choose which coordinate of the point is read or written.
    /// </summary>
    public sealed class JaezReinforcementPointDouble2DFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezPoint3D, double> _get;
        private readonly Action<StructuralJaezPoint3D, double> _set;

        public JaezReinforcementPointDouble2DFacade(
            StructuralJaezElement element,
            Func<StructuralJaezPoint3D, double> get,
            Action<StructuralJaezPoint3D, double> set)
        {
            _element = element;
            _get = get;
            _set = set;
        }

        protected override double GetValue(int barLegacy, int pointLegacy)
        {
            var points = _element.EnsureReinforcementBar(barLegacy).Points;
            int z = JaezAamoodLegacyIndex.ToZeroBased(pointLegacy);
            // A point index past the end yields 0.0 and leaves Points unchanged.
            return z < points.Count ? _get(points[z]) : 0.0;
        }

        protected override void SetValue(int barLegacy, int pointLegacy, double value)
        {
            var bar = _element.EnsureReinforcementBar(barLegacy);
            // Pads Points up to pointLegacy with new points so that the zero-based slot exists
            // before _set runs.
            LegacyListHelper.EnsureCount(bar.Points, pointLegacy, () => new StructuralJaezPoint3D());
            _set(bar.Points[JaezAamoodLegacyIndex.ToZeroBased(pointLegacy)], value);
        }
    }

    /// <summary>
    /// Exposes each bar's Angels list of plain doubles as a 2D grid, with the bar as row and the
    /// list position as column.
    /// </summary>
    public sealed class JaezReinforcementAngelFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralJaezElement _element;
        public JaezReinforcementAngelFacade(StructuralJaezElement element) { _element = element; }

        protected override double GetValue(int barLegacy, int colLegacy)
        {
            var values = _element.EnsureReinforcementBar(barLegacy).Angels;
            int z = JaezAamoodLegacyIndex.ToZeroBased(colLegacy);
            return z < values.Count ? values[z] : 0.0;
        }

        protected override void SetValue(int barLegacy, int colLegacy, double value)
        {
            var bar = _element.EnsureReinforcementBar(barLegacy);
            // Missing angles are padded with 0.0, so writing column 4 on an empty list leaves
            // earlier columns at 0.0.
            LegacyListHelper.EnsureCount(bar.Angels, colLegacy, () => 0.0);
            bar.Angels[JaezAamoodLegacyIndex.ToZeroBased(colLegacy)] = value;
        }
    }

    /// <summary>
    /// The same grid access as the angle facade, over each bar's PartLengths list.
    /// </summary>
    public sealed class JaezReinforcementPartLengthFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralJaezElement _element;
        public JaezReinforcementPartLengthFacade(StructuralJaezElement element) { _element = element; }

        protected override double GetValue(int barLegacy, int colLegacy)
        {
            var values = _element.EnsureReinforcementBar(barLegacy).PartLengths;
            int z = JaezAamoodLegacyIndex.ToZeroBased(colLegacy);
            return z < values.Count ? values[z] : 0.0;
        }

        protected override void SetValue(int barLegacy, int colLegacy, double value)
        {
            var bar = _element.EnsureReinforcementBar(barLegacy);
            // Gaps before colLegacy are filled with 0.0 before the length is stored.
            LegacyListHelper.EnsureCount(bar.PartLengths, colLegacy, () => 0.0);
            bar.PartLengths[JaezAamoodLegacyIndex.ToZeroBased(colLegacy)] = value;
        }
    }


    /// <summary>
    /// Counterpart of JaezReinforcementIntFacade for bar drafts fetched by
    /// EnsureReinforcementBarDraft; unsealed so that the point-count subclass can supply fixed
    /// delegates.
    /// </summary>
    public class JaezReinforcementDraftIntFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezReinforcementBarDraft, int> _get;
        private readonly Action<StructuralJaezReinforcementBarDraft, int> _set;

        public JaezReinforcementDraftIntFacade(StructuralJaezElement element, Func<StructuralJaezReinforcementBarDraft, int> get, Action<StructuralJaezReinforcementBarDraft, int> set)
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
                return _get(_element.EnsureReinforcementBarDraft(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return;
                _set(_element.EnsureReinforcementBarDraft(index), value);
            }
        }
        /// <summary>
        /// The loop starts at 1, so source[0] is skipped and each remaining entry goes through the
        /// indexer and its IsValid check; a null source is ignored.
        /// </summary>
        public void CopyFrom(int[] source)
        {
            if (source == null) return;
            for (int i = 1; i < source.Length; i++) this[i] = source[i];
        }
    }

    /// <summary>
    /// A draft's point count read as Points.Count; setting it grows and then trims Points with new
    /// StructuralJaezPoint3D objects.
    /// </summary>
    public sealed class JaezReinforcementDraftPointNumbersFacade : JaezReinforcementDraftIntFacade
    {
        public JaezReinforcementDraftPointNumbersFacade(StructuralJaezElement element)
            : base(element,
                   b => b.Points.Count,
                   (b, n) => { LegacyListHelper.EnsureCount(b.Points, n, () => new StructuralJaezPoint3D()); LegacyListHelper.TrimCount(b.Points, n); })
        { }
    }

    /// <summary>
    /// Row is a legacy draft index and column a legacy point index inside that draft; the delegates
    /// pick the coordinate.
    /// </summary>
    public sealed class JaezReinforcementDraftPointDouble2DFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralJaezElement _element;
        private readonly Func<StructuralJaezPoint3D, double> _get;
        private readonly Action<StructuralJaezPoint3D, double> _set;

        public JaezReinforcementDraftPointDouble2DFacade(
            StructuralJaezElement element,
            Func<StructuralJaezPoint3D, double> get,
            Action<StructuralJaezPoint3D, double> set)
        {
            _element = element;
            _get = get;
            _set = set;
        }

        protected override double GetValue(int barLegacy, int pointLegacy)
        {
            var points = _element.EnsureReinforcementBarDraft(barLegacy).Points;
            int z = JaezAamoodLegacyIndex.ToZeroBased(pointLegacy);
            return z < points.Count ? _get(points[z]) : 0.0;
        }

        protected override void SetValue(int barLegacy, int pointLegacy, double value)
        {
            var bar = _element.EnsureReinforcementBarDraft(barLegacy);
            // Pads the draft's Points so that the target slot exists before the coordinate is
            // written.
            LegacyListHelper.EnsureCount(bar.Points, pointLegacy, () => new StructuralJaezPoint3D());
            _set(bar.Points[JaezAamoodLegacyIndex.ToZeroBased(pointLegacy)], value);
        }
    }
    /// <summary>
    /// Maps a legacy span index to one double of the span returned by EnsureSpan.
    /// </summary>
    public sealed class AamoodSpanDoubleFacade
    {
        private readonly StructuralAamoodElement _element;
        private readonly Func<StructuralAamoodSpan, double> _get;
        private readonly Action<StructuralAamoodSpan, double> _set;

        public AamoodSpanDoubleFacade(StructuralAamoodElement element, Func<StructuralAamoodSpan, double> get, Action<StructuralAamoodSpan, double> set)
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
                return _get(_element.EnsureSpan(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index)) return;
                _set(_element.EnsureSpan(index), value);
            }
        }
        /// <summary>
        /// Fills spans from a one-based double array; element 0 is skipped and a null source is
        /// ignored.
        /// </summary>
        public void CopyFrom(double[] source)
        {
            if (source == null) return;
            for (int i = 1; i < source.Length; i++) this[i] = source[i];
        }
    }

    /// <summary>
    /// Int counterpart of the span double facade; unsealed so that the count facades below can fix
    /// its delegates.
    /// </summary>
    public class AamoodSpanIntFacade
    {
        private readonly StructuralAamoodElement _element;
        private readonly Func<StructuralAamoodSpan, int> _get;
        private readonly Action<StructuralAamoodSpan, int> _set;

        public AamoodSpanIntFacade(StructuralAamoodElement element, Func<StructuralAamoodSpan, int> get, Action<StructuralAamoodSpan, int> set)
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
        public void CopyFrom(int[] source)
        {
            if (source == null) return;
            for (int i = 1; i < source.Length; i++) this[i] = source[i];
        }
    }

    /// <summary>
    /// Exposes the length of a span's Beams list as an int; growing it appends zeros and shrinking
    /// trims it.
    /// </summary>
    public sealed class AamoodSpanBeamsNumberFacade : AamoodSpanIntFacade
    {
        public AamoodSpanBeamsNumberFacade(StructuralAamoodElement element)
            : base(element, s => s.Beams.Count, (s, n) => { LegacyListHelper.EnsureCount(s.Beams, n, () => 0); LegacyListHelper.TrimCount(s.Beams, n); })
        { }
    }

    /// <summary>
    /// Beams holds ints directly, so a beam value is read or written in place without field
    /// delegates.
    /// </summary>
    public sealed class AamoodSpanBeamsFacade
    {
        private readonly StructuralAamoodElement _element;
        public AamoodSpanBeamsFacade(StructuralAamoodElement element) { _element = element; }

        public int this[int spanIndex, int beamIndex]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(beamIndex)) return 0;
                var span = _element.EnsureSpan(spanIndex);
                int z = JaezAamoodLegacyIndex.ToZeroBased(beamIndex);
                // A beam index past the end reads as 0 and leaves Beams unchanged.
                return z < span.Beams.Count ? span.Beams[z] : 0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(beamIndex)) return;
                var span = _element.EnsureSpan(spanIndex);
                // Beams is padded with zeros up to beamIndex before the value is stored.
                LegacyListHelper.EnsureCount(span.Beams, beamIndex, () => 0);
                span.Beams[JaezAamoodLegacyIndex.ToZeroBased(beamIndex)] = value;
            }
        }
    }

    /// <summary>
    /// Maps a legacy support index to one int field of the support returned by EnsureSupport.
    /// </summary>
    public sealed class AamoodSupportIntFacade
    {
        private readonly StructuralAamoodElement _element;
        private readonly Func<StructuralAamoodSupport, int> _get;
        private readonly Action<StructuralAamoodSupport, int> _set;

        public AamoodSupportIntFacade(StructuralAamoodElement element, Func<StructuralAamoodSupport, int> get, Action<StructuralAamoodSupport, int> set)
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
    /// Double counterpart of the support int facade; an invalid index reads as 0.
    /// </summary>
    public sealed class AamoodSupportDoubleFacade
    {
        private readonly StructuralAamoodElement _element;
        private readonly Func<StructuralAamoodSupport, double> _get;
        private readonly Action<StructuralAamoodSupport, double> _set;

        public AamoodSupportDoubleFacade(StructuralAamoodElement element, Func<StructuralAamoodSupport, double> get, Action<StructuralAamoodSupport, double> set)
        { _element = element; _get = get; _set = set; }

        public double this[int index]
        {
            get { if (!JaezAamoodLegacyIndex.IsValid(index)) return 0; return _get(_element.EnsureSupport(index)); }
            set { if (!JaezAamoodLegacyIndex.IsValid(index)) return; _set(_element.EnsureSupport(index), value); }
        }
    }
    /// <summary>
    /// A negative count is clamped to 0 before resizing, so setting -1 resizes Bars toward zero
    /// entries instead of passing a negative target to the helpers.
    /// </summary>
    public sealed class AamoodSpanBarsNumberFacade : AamoodSpanIntFacade
    {
        public AamoodSpanBarsNumberFacade(StructuralAamoodElement element)
            : base(element, s => s.Bars.Count, (s, n) => { if (n < 0) n = 0; LegacyListHelper.EnsureCount(s.Bars, n, () => new StructuralAamoodBar()); LegacyListHelper.TrimCount(s.Bars, n); })
        { }
    }

    /// <summary>
    /// Row is a legacy span index and column a legacy bar index; the delegates pick one double of
    /// StructuralAamoodBar.
    /// </summary>
    public sealed class AamoodSpanBarDouble2DFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralAamoodElement _element;
        private readonly Func<StructuralAamoodBar, double> _get;
        private readonly Action<StructuralAamoodBar, double> _set;
        public AamoodSpanBarDouble2DFacade(StructuralAamoodElement element, Func<StructuralAamoodBar, double> get, Action<StructuralAamoodBar, double> set) { _element = element; _get = get; _set = set; }

        protected override double GetValue(int spanLegacy, int barLegacy)
        {
            var bars = _element.EnsureSpan(spanLegacy).Bars;
            int z = JaezAamoodLegacyIndex.ToZeroBased(barLegacy);
            return z < bars.Count ? _get(bars[z]) : 0.0;
        }

        protected override void SetValue(int spanLegacy, int barLegacy, double value)
        {
            var span = _element.EnsureSpan(spanLegacy);
            // Bars is padded with new StructuralAamoodBar objects up to barLegacy so that the
            // write has a slot.
            LegacyListHelper.EnsureCount(span.Bars, barLegacy, () => new StructuralAamoodBar());
            _set(span.Bars[JaezAamoodLegacyIndex.ToZeroBased(barLegacy)], value);
        }
    }

    /// <summary>
    /// Int access to one field of a span's bars by span and bar index, with the same bounds
    /// handling as the 2D double facade.
    /// </summary>
    public sealed class AamoodSpanBarInt2DFacade
    {
        private readonly StructuralAamoodElement _element;
        private readonly Func<StructuralAamoodBar, int> _get;
        private readonly Action<StructuralAamoodBar, int> _set;
        public AamoodSpanBarInt2DFacade(StructuralAamoodElement element, Func<StructuralAamoodBar, int> get, Action<StructuralAamoodBar, int> set) { _element = element; _get = get; _set = set; }

        public int this[int spanIndex, int barIndex]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(barIndex)) return 0;
                var bars = _element.EnsureSpan(spanIndex).Bars;
                int z = JaezAamoodLegacyIndex.ToZeroBased(barIndex);
                // A bar index past the end reads as 0 without adding bars.
                return z < bars.Count ? _get(bars[z]) : 0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(spanIndex) || !JaezAamoodLegacyIndex.IsValid(barIndex)) return;
                var span = _element.EnsureSpan(spanIndex);
                LegacyListHelper.EnsureCount(span.Bars, barIndex, () => new StructuralAamoodBar());
                _set(span.Bars[JaezAamoodLegacyIndex.ToZeroBased(barIndex)], value);
            }
        }
    }
    /// <summary>
    /// The exposed number is one less than the tie count, floored at 0: 3 ties read as 2, and an
    /// empty list or a single tie reads as 0. Setting 4 sizes Ties toward 5, and setting 0 or any
    /// negative value targets a single tie.
    /// </summary>
    public sealed class AamoodAsawerNumberFacade : AamoodSpanIntFacade
    {
        public AamoodAsawerNumberFacade(StructuralAamoodElement element)
            : base(element,
                   s => Math.Max(0, s.Ties.Count - 1),
                   (s, n) => { if (n < 0) n = 0; LegacyListHelper.EnsureCount(s.Ties, n + 1, () => new StructuralAamoodTie()); LegacyListHelper.TrimCount(s.Ties, n + 1); })
        { }
    }
}
