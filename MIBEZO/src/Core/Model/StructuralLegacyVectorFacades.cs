/*
 * Exposes structural model data, held in plain lists and in stair element storage, through
 * indexers that behave like fixed-size legacy arrays. Each facade keeps a reference to the storage
 * it wraps. Where it works on one field of an item, it also keeps a getter and a setter delegate.
 * Reads and writes therefore go straight to that storage, and nothing is cached or copied. The
 * shown indexers return zero or an empty string for a slot that is not stored, and they silently
 * ignore a write to an invalid index. Writes pad the underlying list with default items so the
 * target slot exists. Many facades take legacy indices converted through StairElementLegacyIndex
 * or JaezAamoodLegacyIndex. The 0D, material curve and load pattern facades index their lists
 * directly from zero.
 */
namespace MIBEZO.Core.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MIBEZO.Classes;
    using MIBEZO.Core;

    /// <summary>
    /// Legacy-compatible indexed facade for stair element properties,
    /// delegating to StructuralStairElement storage.
    /// </summary>
    public sealed class StairLongBarDoubleFacade
    {
        /// <summary>
        /// The stair element is the only storage. The two delegates choose which double property of
        /// a longitudinal bar is read and written, so one class serves every such property.
        /// </summary>
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairLongitudinalBar, double> _get;
        private readonly Action<StructuralStairLongitudinalBar, double> _set;

        public StairLongBarDoubleFacade(
            StructuralStairElement stair,
            Func<StructuralStairLongitudinalBar, double> get,
            Action<StructuralStairLongitudinalBar, double> set)
        {
            _stair = stair;
            _get = get;
            _set = set;
        }

        public double this[int index]
        {
            get
            {
                // An invalid legacy index reads as zero instead of throwing, so a caller looping
                // over a legacy range sees zeros where no bar applies.
                if (!StairElementLegacyIndex.IsValid(index))
                    return 0;
                // Reading uses the Try lookup rather than the Ensure call used on write, so a read
                // never asks the stair for a new bar. A bar that is not found also reads as zero.
                return _stair.TryGetLongitudinalBar(index, out var bar) ? _get(bar) : 0;
            }
            set
            {
                // Invalid indices are dropped on write without any signal to the caller.
                if (!StairElementLegacyIndex.IsValid(index))
                    return;
                // EnsureLongitudinalBar hands back the bar to write into, so the value is applied
                // even when the Try lookup on the read side would have found nothing.
                _set(_stair.EnsureLongitudinalBar(index), value);
            }
        }
    }

    /// <summary>
    /// Maps a legacy row and column pair onto one coordinate of one path point. The row selects the
    /// longitudinal bar, the column selects the point on its path, and the delegates pick the
    /// coordinate.
    /// </summary>
    public sealed class StairLongBarPathDouble2DFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairBarPoint2D, double> _get;
        private readonly Action<StructuralStairBarPoint2D, double> _set;

        public StairLongBarPathDouble2DFacade(
            StructuralStairElement stair,
            Func<StructuralStairBarPoint2D, double> get,
            Action<StructuralStairBarPoint2D, double> set)
        {
            _stair = stair;
            _get = get;
            _set = set;
        }

        protected override double GetValue(int rowLegacy, int colLegacy)
        {
            // A bar that is not found reads as zero, and no bar is requested from the stair.
            if (!_stair.TryGetLongitudinalBar(rowLegacy, out var bar))
                return 0;
            // Only the column is converted here; the row is passed to the stair still in legacy
            // form.
            int z = StairElementLegacyIndex.ToZeroBased(colLegacy);
            // A column past the end of the path reads as zero. For example, a path of two points
            // read at zero-based slot 2 returns 0.
            return z < bar.Path.Count ? _get(bar.Path[z]) : 0;
        }

        protected override void SetValue(int rowLegacy, int colLegacy, double value)
        {
            // Writes go through EnsureLongitudinalBar, so a path value can be set on a bar that
            // reads would not yet find.
            var bar = _stair.EnsureLongitudinalBar(rowLegacy);
            // EnsureCount receives the legacy column itself as the count, which matches the
            // zero-based slot written on the next line. Missing path points are filled with new
            // default points.
            LegacyListHelper.EnsureCount(bar.Path, colLegacy, () => new StructuralStairBarPoint2D());
            _set(bar.Path[StairElementLegacyIndex.ToZeroBased(colLegacy)], value);
        }
    }

    /// <summary>
    /// Step bar counterpart of the longitudinal bar facade. It reads through TryGetStepBar and
    /// writes through EnsureStepBar, with the delegates choosing a double property.
    /// </summary>
    public sealed class StairStepBarDoubleFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairStepBar, double> _get;
        private readonly Action<StructuralStairStepBar, double> _set;

        public StairStepBarDoubleFacade(
            StructuralStairElement stair,
            Func<StructuralStairStepBar, double> get,
            Action<StructuralStairStepBar, double> set)
        {
            _stair = stair;
            _get = get;
            _set = set;
        }

        public double this[int index]
        {
            get
            {
                // An invalid index reads as zero.
                if (!StairElementLegacyIndex.IsValid(index))
                    return 0;
                // A step bar that is not found reads as zero, and the read does not ask the stair
                // for one.
                return _stair.TryGetStepBar(index, out var bar) ? _get(bar) : 0;
            }
            set
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return;
                // The write targets the bar from EnsureStepBar rather than the Try lookup used on
                // read.
                _set(_stair.EnsureStepBar(index), value);
            }
        }
    }

    /// <summary>
    /// Same shape as the double step bar facade, but for int properties.
    /// </summary>
    public sealed class StairStepBarIntFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairStepBar, int> _get;
        private readonly Action<StructuralStairStepBar, int> _set;

        public StairStepBarIntFacade(
            StructuralStairElement stair,
            Func<StructuralStairStepBar, int> get,
            Action<StructuralStairStepBar, int> set)
        {
            _stair = stair;
            _get = get;
            _set = set;
        }

        public int this[int index]
        {
            get
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return 0;
                // Missing bars and invalid indices both read as the int default 0.
                return _stair.TryGetStepBar(index, out var bar) ? _get(bar) : 0;
            }
            set
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return;
                _set(_stair.EnsureStepBar(index), value);
            }
        }
    }

    /// <summary>
    /// Path coordinates of step bars: the row selects the step bar and the column selects the point
    /// on its path.
    /// </summary>
    public sealed class StairStepBarPathDouble2DFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairBarPoint2D, double> _get;
        private readonly Action<StructuralStairBarPoint2D, double> _set;

        public StairStepBarPathDouble2DFacade(
            StructuralStairElement stair,
            Func<StructuralStairBarPoint2D, double> get,
            Action<StructuralStairBarPoint2D, double> set)
        {
            _stair = stair;
            _get = get;
            _set = set;
        }

        protected override double GetValue(int rowLegacy, int colLegacy)
        {
            if (!_stair.TryGetStepBar(rowLegacy, out var bar))
                return 0;
            int z = StairElementLegacyIndex.ToZeroBased(colLegacy);
            // Columns beyond the stored path read as zero.
            return z < bar.Path.Count ? _get(bar.Path[z]) : 0;
        }

        protected override void SetValue(int rowLegacy, int colLegacy, double value)
        {
            var bar = _stair.EnsureStepBar(rowLegacy);
            // The path is padded with default points up to the legacy column before the zero-based
            // write.
            LegacyListHelper.EnsureCount(bar.Path, colLegacy, () => new StructuralStairBarPoint2D());
            _set(bar.Path[StairElementLegacyIndex.ToZeroBased(colLegacy)], value);
        }
    }

    /// <summary>
    /// Display points are kept per plane, so the plane fixed at construction selects which points
    /// both reads and writes address.
    /// </summary>
    public sealed class StairDisplayFloat1DFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairDisplayPoint, float> _get;
        private readonly Action<StructuralStairDisplayPoint, float> _set;
        private readonly StairDisplayPlane _plane;

        public StairDisplayFloat1DFacade(
            StructuralStairElement stair,
            StairDisplayPlane plane,
            Func<StructuralStairDisplayPoint, float> get,
            Action<StructuralStairDisplayPoint, float> set)
        {
            _stair = stair;
            _plane = plane;
            _get = get;
            _set = set;
        }

        public float this[int index]
        {
            get
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return 0f;
                // A display point that is not found on this plane reads as 0f without being
                // created.
                return _stair.TryGetDisplayPoint(index, _plane, out var point) ? _get(point) : 0f;
            }
            set
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return;
                // EnsureDisplayPoint supplies the point for this plane, so the write is applied
                // even when the point was absent on read.
                _set(_stair.EnsureDisplayPoint(index, _plane), value);
            }
        }
    }

    /// <summary>
    /// Addresses a list of ints stored inside each display point. The row picks the point on the
    /// fixed plane, and the column picks the entry in the list the delegate returns. That list is
    /// written in place.
    /// </summary>
    public sealed class StairDisplaySubInt2DFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairDisplayPoint, List<int>> _list;
        private readonly StairDisplayPlane _plane;

        public StairDisplaySubInt2DFacade(
            StructuralStairElement stair,
            StairDisplayPlane plane,
            Func<StructuralStairDisplayPoint, List<int>> list)
        {
            _stair = stair;
            _plane = plane;
            _list = list;
        }

        public int this[int row, int col]
        {
            get
            {
                // Both indices are checked before any lookup. As a result, an invalid column on
                // write never reaches EnsureDisplayPoint.
                if (!StairElementLegacyIndex.IsValid(row) || !StairElementLegacyIndex.IsValid(col))
                    return 0;
                if (!_stair.TryGetDisplayPoint(row, _plane, out var point))
                    return 0;
                var list = _list(point);
                int z = StairElementLegacyIndex.ToZeroBased(col);
                // Entries past the end of the point's list read as zero.
                return z < list.Count ? list[z] : 0;
            }
            set
            {
                if (!StairElementLegacyIndex.IsValid(row) || !StairElementLegacyIndex.IsValid(col))
                    return;
                // The point is obtained first and its list padded second. A write far past the end
                // leaves zero-valued gaps in the list.
                var point = _stair.EnsureDisplayPoint(row, _plane);
                var list = _list(point);
                LegacyListHelper.EnsureCount(list, col, () => 0);
                list[StairElementLegacyIndex.ToZeroBased(col)] = value;
            }
        }
    }

    /// <summary>
    /// Float counterpart of the int sub-list facade, with the same row, column and padding rules.
    /// </summary>
    public sealed class StairDisplaySubFloat2DFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairDisplayPoint, List<float>> _list;
        private readonly StairDisplayPlane _plane;

        public StairDisplaySubFloat2DFacade(
            StructuralStairElement stair,
            StairDisplayPlane plane,
            Func<StructuralStairDisplayPoint, List<float>> list)
        {
            _stair = stair;
            _plane = plane;
            _list = list;
        }

        public float this[int row, int col]
        {
            get
            {
                if (!StairElementLegacyIndex.IsValid(row) || !StairElementLegacyIndex.IsValid(col))
                    return 0f;
                if (!_stair.TryGetDisplayPoint(row, _plane, out var point))
                    return 0f;
                var list = _list(point);
                int z = StairElementLegacyIndex.ToZeroBased(col);
                // Entries past the end read as 0f.
                return z < list.Count ? list[z] : 0f;
            }
            set
            {
                if (!StairElementLegacyIndex.IsValid(row) || !StairElementLegacyIndex.IsValid(col))
                    return;
                var point = _stair.EnsureDisplayPoint(row, _plane);
                var list = _list(point);
                // Gaps created by padding hold 0f.
                LegacyListHelper.EnsureCount(list, col, () => 0f);
                list[StairElementLegacyIndex.ToZeroBased(col)] = value;
            }
        }
    }

    /// <summary>
    /// Double sub-list addressing on a display plane, reached through the flat 2D base's GetValue
    /// and SetValue hooks rather than its own indexer.
    /// </summary>
    public sealed class StairDisplaySubDouble2DFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairDisplayPoint, List<double>> _list;
        private readonly StairDisplayPlane _plane;

        public StairDisplaySubDouble2DFacade(
            StructuralStairElement stair,
            StairDisplayPlane plane,
            Func<StructuralStairDisplayPoint, List<double>> list)
        {
            _stair = stair;
            _plane = plane;
            _list = list;
        }

        protected override double GetValue(int rowLegacy, int colLegacy)
        {
            if (!_stair.TryGetDisplayPoint(rowLegacy, _plane, out var point))
                return 0;
            var list = _list(point);
            int z = StairElementLegacyIndex.ToZeroBased(colLegacy);
            // Columns past the point's list read as zero.
            return z < list.Count ? list[z] : 0;
        }

        protected override void SetValue(int rowLegacy, int colLegacy, double value)
        {
            var point = _stair.EnsureDisplayPoint(rowLegacy, _plane);
            var list = _list(point);
            // The point's list is padded with zeros up to the legacy column, then the zero-based
            // slot is written.
            LegacyListHelper.EnsureCount(list, colLegacy, () => 0d);
            list[StairElementLegacyIndex.ToZeroBased(colLegacy)] = value;
        }
    }

    /// <summary>
    /// The rows delegate is called on every access, so the facade always follows the list of rows
    /// the stair holds at that moment.
    /// </summary>
    public sealed class StairAxisDouble2DFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairElement, List<List<double>>> _rows;

        public StairAxisDouble2DFacade(
            StructuralStairElement stair,
            Func<StructuralStairElement, List<List<double>>> rows)
        {
            _stair = stair;
            _rows = rows;
        }

        protected override double GetValue(int rowLegacy, int colLegacy)
        {
            var rows = _rows(_stair);
            // Unlike the other readers, a read pads the row list with empty rows up to the legacy
            // row, so reading can grow the stair's storage. Columns are not padded on read, so a
            // short row still reads as zero.
            LegacyListHelper.EnsureCount(rows, rowLegacy, () => new List<double>());
            var row = rows[StairElementLegacyIndex.ToZeroBased(rowLegacy)];
            int z = StairElementLegacyIndex.ToZeroBased(colLegacy);
            return z < row.Count ? row[z] : 0;
        }

        protected override void SetValue(int rowLegacy, int colLegacy, double value)
        {
            var rows = _rows(_stair);
            // The outer rows are padded first, then only the chosen row is padded. Rows can
            // therefore end up with different lengths.
            LegacyListHelper.EnsureCount(rows, rowLegacy, () => new List<double>());
            var row = rows[StairElementLegacyIndex.ToZeroBased(rowLegacy)];
            LegacyListHelper.EnsureCount(row, colLegacy, () => 0d);
            row[StairElementLegacyIndex.ToZeroBased(colLegacy)] = value;
        }
    }

    /// <summary>
    /// Legacy 0-based structural scalar facade over a list of values.
    /// </summary>
    public class StructuralLegacyDouble0DFacade
    {
        /// <summary>
        /// The list belongs to the caller and is written in place. The indexer is zero-based and
        /// maps one-to-one onto list slots.
        /// </summary>
        private readonly List<double> _items;
        /// <summary>
        /// A positive hint fixes Length and the size of ToArray. A hint of zero or less lets the
        /// length follow the list.
        /// </summary>
        private readonly int _lengthHint;

        public StructuralLegacyDouble0DFacade(List<double> items, int lengthHint = 0)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
            _lengthHint = lengthHint;
        }

        /// <summary>
        /// With no hint, an empty list still reports Length 1. For example, 0 items gives 1 and 3
        /// items gives 3.
        /// </summary>
        public int Length => _lengthHint > 0 ? _lengthHint : Math.Max(_items.Count, 1);

        public double this[int index]
        {
            // Negative or too-large indices read as zero.
            get => index >= 0 && index < _items.Count ? _items[index] : 0d;
            set
            {
                if (index < 0)
                    return;
                // Padding with zeros to index + 1 items makes slot index exist. For example,
                // writing index 4 into a two-item list adds three zeros and then overwrites the
                // last of them.
                LegacyListHelper.EnsureCount(_items, index + 1, () => 0d);
                _items[index] = value;
            }
        }

        public void CopyFrom(double[] source)
        {
            // The list is cleared before the null check, so CopyFrom(null) leaves the storage
            // empty.
            _items.Clear();
            if (source == null)
                return;
            for (int i = 0; i < source.Length; i++)
                this[i] = source[i];
        }

        public void CopyFrom(StructuralLegacyDouble0DFacade source)
        {
            if (source == null)
                return;
            // ToArray snapshots the source before this instance clears its list. Copying a facade
            // onto itself, or onto another facade over the same list, therefore keeps the values.
            // The source's hint also applies, so the copy is padded or cut to that length.
            CopyFrom(source.ToArray());
        }

        public double[] ToArray()
        {
            // Unlike Length, the unhinted size here is the bare count, so an empty list yields an
            // empty array. With a hint of 5 and two items, the last three entries read as zero.
            int len = _lengthHint > 0 ? _lengthHint : _items.Count;
            var arr = new double[len];
            for (int i = 0; i < len; i++)
                arr[i] = this[i];
            return arr;
        }
    }

    /// <summary>
    /// List-backed double facade whose indexer comes from LegacyFlatDouble1DFacade, which reaches
    /// the list through Items.
    /// </summary>
    public class StructuralLegacyDouble1DFacade : LegacyFlatDouble1DFacade
    {
        private readonly List<double> _items;
        private readonly int _lengthHint;

        public StructuralLegacyDouble1DFacade(List<double> items, int lengthHint = 0)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
            _lengthHint = lengthHint;
        }

        /// <summary>
        /// Without a hint, Length is count + 1. For example, 3 items give a 4-entry ToArray
        /// covering indices 0 to 3, which reaches the item count under one-based access.
        /// </summary>
        public int Length => _lengthHint > 0 ? _lengthHint : _items.Count + 1;

        protected override List<double> Items => _items;

        public void CopyFrom(double[] source)
        {
            // Clearing happens before the null check, so a null source empties the list.
            _items.Clear();
            if (source == null)
                return;
            for (int i = 0; i < source.Length; i++)
                this[i] = source[i];
        }

        public void CopyFrom(StructuralLegacyDouble1DFacade source)
        {
            if (source == null)
                return;
            // The source is turned into an array before this list is cleared, so a shared list
            // survives the copy.
            CopyFrom(source.ToArray());
        }

        public double[] ToArray()
        {
            // ToArray follows Length, including the extra slot when no hint is given.
            int len = Length;
            var arr = new double[len];
            for (int i = 0; i < len; i++)
                arr[i] = this[i];
            return arr;
        }
    }

    /// <summary>
    /// Zero-based int counterpart of the double scalar facade, with the same padding and
    /// out-of-range reads.
    /// </summary>
    public class StructuralLegacyInt0DFacade
    {
        private readonly List<int> _items;
        private readonly int _lengthHint;

        public StructuralLegacyInt0DFacade(List<int> items, int lengthHint = 0)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
            _lengthHint = lengthHint;
        }

        /// <summary>
        /// An empty, unhinted list still reports Length 1.
        /// </summary>
        public int Length => _lengthHint > 0 ? _lengthHint : Math.Max(_items.Count, 1);

        public int this[int index]
        {
            get => index >= 0 && index < _items.Count ? _items[index] : 0;
            set
            {
                if (index < 0)
                    return;
                LegacyListHelper.EnsureCount(_items, index + 1, () => 0);
                _items[index] = value;
            }
        }

        public void CopyFrom(int[] source)
        {
            _items.Clear();
            if (source == null)
                return;
            for (int i = 0; i < source.Length; i++)
                this[i] = source[i];
        }

        public int[] ToArray()
        {
            // Here ToArray uses Length, so an unhinted empty list yields a one-element array
            // holding 0, unlike the double scalar facade.
            int len = Length;
            var arr = new int[len];
            for (int i = 0; i < len; i++)
                arr[i] = this[i];
            return arr;
        }
    }

    /// <summary>
    /// Int list facade whose indexing and copying come from LegacyFlatInt1DFacade through Items.
    /// </summary>
    public class StructuralLegacyInt1DFacade : LegacyFlatInt1DFacade
    {
        private readonly List<int> _items;
        private readonly int _lengthHint;

        public StructuralLegacyInt1DFacade(List<int> items, int lengthHint = 0)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
            _lengthHint = lengthHint;
        }

        /// <summary>
        /// As in the double list facade, the unhinted Length is count + 1.
        /// </summary>
        public int Length => _lengthHint > 0 ? _lengthHint : _items.Count + 1;

        protected override List<int> Items => _items;

        /// <summary>
        /// Copying is delegated to the base class instead of being written out here.
        /// </summary>
        public void CopyFrom(int[] source) => base.CopyFrom(source);

        public int[] ToArray()
        {
            int len = Length;
            var arr = new int[len];
            for (int i = 0; i < len; i++)
                arr[i] = this[i];
            return arr;
        }
    }

    /// <summary>
    /// One-based float list facade that converts indices itself through JaezAamoodLegacyIndex
    /// instead of relying on a base class.
    /// </summary>
    public class StructuralLegacyFloat1DFacade
    {
        private readonly List<float> _items;
        private readonly int _lengthHint;

        public StructuralLegacyFloat1DFacade(List<float> items, int lengthHint = 0)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
            _lengthHint = lengthHint;
        }

        public int Length => _lengthHint > 0 ? _lengthHint : _items.Count + 1;

        public float this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0f;
                int z = JaezAamoodLegacyIndex.ToZeroBased(index);
                // Slots past the end of the list read as 0f.
                return z < _items.Count ? _items[z] : 0f;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                // EnsureCount receives the legacy index as the count, and the write goes to the
                // zero-based slot. The one-based list facades below use the same pairing.
                LegacyListHelper.EnsureCount(_items, index, () => 0f);
                _items[JaezAamoodLegacyIndex.ToZeroBased(index)] = value;
            }
        }

        public void CopyFrom(float[] source)
        {
            _items.Clear();
            if (source == null)
                return;
            // Each element goes through the indexer, so its validity check and padding apply to
            // every copied value.
            for (int i = 0; i < source.Length; i++)
                this[i] = source[i];
        }

        public float[] ToArray()
        {
            int len = Length;
            var arr = new float[len];
            // The unhinted length is count + 1, as in the other list facades with one-based
            // indexers.
            for (int i = 0; i < len; i++)
                arr[i] = this[i];
            return arr;
        }
    }

    /// <summary>
    /// Null is never returned and never stored. A null write becomes an empty string, and a missing
    /// or null slot reads as empty.
    /// </summary>
    public class StructuralLegacyString0DFacade
    {
        private readonly List<string> _items;
        private readonly int _lengthHint;

        public StructuralLegacyString0DFacade(List<string> items, int lengthHint = 0)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
            _lengthHint = lengthHint;
        }

        public int Length => _lengthHint > 0 ? _lengthHint : Math.Max(_items.Count, 1);

        public string this[int index]
        {
            get => index >= 0 && index < _items.Count ? _items[index] ?? string.Empty : string.Empty;
            set
            {
                if (index < 0)
                    return;
                // Padding uses empty strings, so no gap holds null.
                LegacyListHelper.EnsureCount(_items, index + 1, () => string.Empty);
                _items[index] = value ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// One-based string list facade through JaezAamoodLegacyIndex, with the same null-to-empty rule
    /// as the zero-based string facade.
    /// </summary>
    public class StructuralLegacyString1DFacade
    {
        private readonly List<string> _items;
        private readonly int _lengthHint;

        public StructuralLegacyString1DFacade(List<string> items, int lengthHint = 0)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
            _lengthHint = lengthHint;
        }

        public int Length => _lengthHint > 0 ? _lengthHint : _items.Count + 1;

        public string this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return string.Empty;
                int z = JaezAamoodLegacyIndex.ToZeroBased(index);
                return z < _items.Count ? _items[z] ?? string.Empty : string.Empty;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                // The list is padded to the legacy index with empty strings before the zero-based
                // slot is written.
                LegacyListHelper.EnsureCount(_items, index, () => string.Empty);
                _items[JaezAamoodLegacyIndex.ToZeroBased(index)] = value ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// Zero-based view of the Stress of each curve point. The strain facade can wrap the same list,
    /// and then a point added by either facade is visible to both.
    /// </summary>
    public sealed class MaterialCurveStressFacade
    {
        private readonly List<StructuralMaterialCurvePoint> _curve;

        public MaterialCurveStressFacade(List<StructuralMaterialCurvePoint> curve)
            => _curve = curve ?? throw new ArgumentNullException(nameof(curve));

        public double this[int index]
        {
            get => index >= 0 && index < _curve.Count ? _curve[index].Stress : 0d;
            set
            {
                if (index < 0)
                    return;
                // Padding adds default points. For example, writing stress at index 3 of an empty
                // curve creates four points, and their strain keeps whatever a new point holds.
                LegacyListHelper.EnsureCount(_curve, index + 1, () => new StructuralMaterialCurvePoint());
                _curve[index].Stress = value;
            }
        }
    }

    /// <summary>
    /// Strain counterpart of the stress facade, with identical indexing and padding.
    /// </summary>
    public sealed class MaterialCurveStrainFacade
    {
        private readonly List<StructuralMaterialCurvePoint> _curve;

        public MaterialCurveStrainFacade(List<StructuralMaterialCurvePoint> curve)
            => _curve = curve ?? throw new ArgumentNullException(nameof(curve));

        public double this[int index]
        {
            get => index >= 0 && index < _curve.Count ? _curve[index].Strain : 0d;
            set
            {
                if (index < 0)
                    return;
                // Points created here get only their strain set; stress stays at the new point's
                // value.
                LegacyListHelper.EnsureCount(_curve, index + 1, () => new StructuralMaterialCurvePoint());
                _curve[index].Strain = value;
            }
        }
    }

    /// <summary>
    /// Unlike the stair facades, this one rejects null storage and null delegates at construction,
    /// so the indexer never calls a null delegate.
    /// </summary>
    public sealed class SectionPolygonCoordinateFacade
    {
        private readonly List<StructuralSectionPolygonPoint> _points;
        private readonly Func<StructuralSectionPolygonPoint, double> _get;
        private readonly Action<StructuralSectionPolygonPoint, double> _set;

        public SectionPolygonCoordinateFacade(
            List<StructuralSectionPolygonPoint> points,
            Func<StructuralSectionPolygonPoint, double> get,
            Action<StructuralSectionPolygonPoint, double> set)
        {
            _points = points ?? throw new ArgumentNullException(nameof(points));
            _get = get ?? throw new ArgumentNullException(nameof(get));
            _set = set ?? throw new ArgumentNullException(nameof(set));
        }

        public double this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0d;
                int z = JaezAamoodLegacyIndex.ToZeroBased(index);
                // Points past the end read as zero.
                return z < _points.Count ? _get(_points[z]) : 0d;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                // The point list is padded with new points to the legacy index, and then the
                // chosen coordinate of the zero-based point is set.
                LegacyListHelper.EnsureCount(_points, index, () => new StructuralSectionPolygonPoint());
                _set(_points[JaezAamoodLegacyIndex.ToZeroBased(index)], value);
            }
        }
    }

    /// <summary>
    /// Presents the fiber list as a matrix. The one-based row picks a fiber, and the column picks a
    /// field: 1 is Area, 2 is CenterX, 3 is CenterY and 4 is Type.
    /// </summary>
    public sealed class SectionFiberMatrixFacade : LegacyFlatDouble2DFacade
    {
        private readonly List<StructuralSectionFiber> _fibers;

        public SectionFiberMatrixFacade(List<StructuralSectionFiber> fibers)
            => _fibers = fibers ?? throw new ArgumentNullException(nameof(fibers));

        protected override double GetValue(int rowLegacy, int colLegacy)
        {
            int z = JaezAamoodLegacyIndex.ToZeroBased(rowLegacy);
            // Rows past the fiber count read as zero without adding fibers.
            if (z >= _fibers.Count)
                return 0d;
            var f = _fibers[z];
            switch (colLegacy)
            {
                case 1: return f.Area;
                case 2: return f.CenterX;
                case 3: return f.CenterY;
                // Type is widened to double on read.
                case 4: return f.Type;
                // Any other column reads as zero.
                default: return 0d;
            }
        }

        protected override void SetValue(int rowLegacy, int colLegacy, double value)
        {
            // The fiber list is padded before the column is examined. A write to an unknown column
            // still adds fibers, even though it changes no field.
            LegacyListHelper.EnsureCount(_fibers, rowLegacy, () => new StructuralSectionFiber());
            var f = _fibers[JaezAamoodLegacyIndex.ToZeroBased(rowLegacy)];
            switch (colLegacy)
            {
                case 1:
                    f.Area = value;
                    break;
                case 2:
                    f.CenterX = value;
                    break;
                case 3:
                    f.CenterY = value;
                    break;
                case 4:
                    // The cast truncates toward zero, so writing 2.9 stores 2, which reads back as
                    // 2.0.
                    f.Type = (int)value;
                    break;
            }
        }
    }
    /// <summary>
    /// One-based view of the Name of each load factor row. Built over the same list as the scale
    /// facade, it works on the same rows.
    /// </summary>
    public sealed class LoadFactorRowNameFacade
    {
        private readonly List<StructuralLoadFactorRow> _rows;

        public LoadFactorRowNameFacade(List<StructuralLoadFactorRow> rows)
            => _rows = rows ?? throw new ArgumentNullException(nameof(rows));

        public string this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return string.Empty;
                int z = JaezAamoodLegacyIndex.ToZeroBased(index);
                // A null name reads as an empty string.
                return z < _rows.Count ? _rows[z].Name ?? string.Empty : string.Empty;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                // Rows added by padding keep their default scale; only the name of the target row
                // is set.
                LegacyListHelper.EnsureCount(_rows, index, () => new StructuralLoadFactorRow());
                _rows[JaezAamoodLegacyIndex.ToZeroBased(index)].Name = value ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// One-based string list facade whose positive hint caps the index rather than setting a
    /// length.
    /// </summary>
    public sealed class ResultsTableString1DFacade
    {
        private readonly List<string> _items;
        private readonly int _lengthHint;

        public ResultsTableString1DFacade(List<string> items, int lengthHint = 0)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
            _lengthHint = lengthHint;
        }

        public string this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return string.Empty;
                // For example, with a hint of 5, index 5 is still read and index 6 gives an empty
                // string.
                if (_lengthHint > 0 && index > _lengthHint)
                    return string.Empty;
                int z = JaezAamoodLegacyIndex.ToZeroBased(index);
                return z < _items.Count ? _items[z] ?? string.Empty : string.Empty;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                // Writes past the hint are ignored, so the list never grows beyond the hint
                // through this facade.
                if (_lengthHint > 0 && index > _lengthHint)
                    return;
                LegacyListHelper.EnsureCount(_items, index, () => string.Empty);
                _items[JaezAamoodLegacyIndex.ToZeroBased(index)] = value ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// One-based view of the Scale of each load factor row.
    /// </summary>
    public sealed class LoadFactorRowScaleFacade
    {
        private readonly List<StructuralLoadFactorRow> _rows;

        public LoadFactorRowScaleFacade(List<StructuralLoadFactorRow> rows)
            => _rows = rows ?? throw new ArgumentNullException(nameof(rows));

        public double this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0d;
                int z = JaezAamoodLegacyIndex.ToZeroBased(index);
                return z < _rows.Count ? _rows[z].Scale : 0d;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                // Padding adds default rows before the zero-based row's Scale is set.
                LegacyListHelper.EnsureCount(_rows, index, () => new StructuralLoadFactorRow());
                _rows[JaezAamoodLegacyIndex.ToZeroBased(index)].Scale = value;
            }
        }
    }

    /// <summary>
    /// The outer list holds one entry per direction and each inner list one entry per story. Both
    /// indices are zero-based, and the inner lists can differ in length.
    /// </summary>
    public sealed class LoadPatternStoryForceMatrixFacade
    {
        private readonly List<List<double>> _byDirection;

        public LoadPatternStoryForceMatrixFacade(List<List<double>> byDirection)
            => _byDirection = byDirection ?? throw new ArgumentNullException(nameof(byDirection));

        public double this[int dirIndex, int storyIndex]
        {
            get
            {
                // An unknown direction reads as zero without adding a list.
                if (dirIndex < 0 || dirIndex >= _byDirection.Count)
                    return 0d;
                var col = _byDirection[dirIndex];
                return storyIndex >= 0 && storyIndex < col.Count ? col[storyIndex] : 0d;
            }
            set
            {
                if (dirIndex < 0)
                    return;
                // Direction lists are added before the story index is checked, so a write with a
                // negative story still grows the outer list. For example, dirIndex 2 on an empty
                // list adds three empty lists.
                while (_byDirection.Count <= dirIndex)
                    _byDirection.Add(new List<double>());
                var col = _byDirection[dirIndex];
                if (storyIndex < 0)
                    return;
                // The story list is padded with zeros to storyIndex + 1. For example, story 4 in
                // an empty direction gives five entries, and only the last is set.
                LegacyListHelper.EnsureCount(col, storyIndex + 1, () => 0d);
                col[storyIndex] = value;
            }
        }
    }
}
