/*
 * Lets callers read and write one field of a list of structural row objects through an array-style
 * indexer, and holds the capacity constants and the growth rule used to size model arrays. Each
 * facade keeps the caller's list reference, so rows added or changed through it show up in the
 * owner's list. The field is chosen either by get/set delegates passed to the constructor or fixed
 * inside the class. Getters never call EnsureCount and give 0 or an empty string for invalid or
 * past-the-end positions. Setters call LegacyListHelper.EnsureCount before they touch the list.
 * The Quake and AppliedLoad facades route the index through JaezAamoodLegacyIndex, while the
 * ModalDof and ReducibleFactor facades use it directly and reject only negative values.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// 1-based indexing facade for quake user load lists (StructuralQuakeUserLoadRow)
    /// </summary>
    public sealed class QuakeUserLoadDoubleFieldFacade
    {
        /// <summary>
        /// Holds the same list object the caller passed in, because List&lt;T&gt; is a reference
        /// type, so rows that the setter adds are visible to whoever owns the list.
        /// </summary>
        private readonly List<StructuralQuakeUserLoadRow> _rows;
        /// <summary>
        /// Selects the field the indexer reads, and _set writes a field back. If the two delegates
        /// address different fields, a value written through the indexer is not what the next read
        /// returns.
        /// </summary>
        private readonly Func<StructuralQuakeUserLoadRow, double> _get;
        private readonly Action<StructuralQuakeUserLoadRow, double> _set;

        /// <summary>
        /// Every argument is checked here, so a null list or delegate throws ArgumentNullException
        /// at construction rather than on the first indexer access.
        /// </summary>
        public QuakeUserLoadDoubleFieldFacade(
            List<StructuralQuakeUserLoadRow> rows,
            Func<StructuralQuakeUserLoadRow, double> get,
            Action<StructuralQuakeUserLoadRow, double> set)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
            _get = get ?? throw new ArgumentNullException(nameof(get));
            _set = set ?? throw new ArgumentNullException(nameof(set));
        }

        /// <summary>
        /// Reads and writes handle a missing row differently. A read past the end returns 0 and
        /// leaves the list untouched, while a write goes through EnsureCount first.
        /// </summary>
        public double this[int index]
        {
            get
            {
                // An index that JaezAamoodLegacyIndex.IsValid rejects reads as 0 instead of
                // throwing, so a caller cannot tell an invalid or absent row from a stored 0.
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0d;
                int i = JaezAamoodLegacyIndex.ToZeroBased(index);
                // Only the upper bound is tested here, and the lower bound is left to IsValid
                // above. A converted position at or beyond Count yields 0 and adds no row.
                return i < _rows.Count ? _get(_rows[i]) : 0d;
            }
            set
            {
                // A write to an index that IsValid rejects is dropped without an exception, which
                // matches the 0 the getter returns for the same index.
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                // The 1-based index itself is passed as the count, where the 0-based facades pass
                // index + 1. The list must be at least that long once EnsureCount returns, or the
                // next line throws ArgumentOutOfRangeException. Padding rows come from the
                // parameterless constructor.
                LegacyListHelper.EnsureCount(_rows, index, () => new StructuralQuakeUserLoadRow());
                // The delegate receives the row held at the converted position, and the list
                // access happens only after EnsureCount has run.
                _set(_rows[JaezAamoodLegacyIndex.ToZeroBased(index)], value);
            }
        }
    }

    /// <summary>
    /// Has the same contract as QuakeUserLoadDoubleFieldFacade but for an int field, so invalid or
    /// missing positions read as 0 rather than 0d.
    /// </summary>
    public sealed class QuakeUserLoadIntFieldFacade
    {
        private readonly List<StructuralQuakeUserLoadRow> _rows;
        private readonly Func<StructuralQuakeUserLoadRow, int> _get;
        private readonly Action<StructuralQuakeUserLoadRow, int> _set;

        public QuakeUserLoadIntFieldFacade(
            List<StructuralQuakeUserLoadRow> rows,
            Func<StructuralQuakeUserLoadRow, int> get,
            Action<StructuralQuakeUserLoadRow, int> set)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
            _get = get ?? throw new ArgumentNullException(nameof(get));
            _set = set ?? throw new ArgumentNullException(nameof(set));
        }

        /// <summary>
        /// An invalid index reads as 0 and is ignored on write. A write past the end goes through
        /// EnsureCount with the 1-based index as the count.
        /// </summary>
        public int this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0;
                int i = JaezAamoodLegacyIndex.ToZeroBased(index);
                return i < _rows.Count ? _get(_rows[i]) : 0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                // The 1-based index is the count needed, for example writing index 3 needs at
                // least 3 rows before element 2 is indexed.
                LegacyListHelper.EnsureCount(_rows, index, () => new StructuralQuakeUserLoadRow());
                _set(_rows[JaezAamoodLegacyIndex.ToZeroBased(index)], value);
            }
        }
    }

    /// <summary>
    /// 1-based indexing facade for LoadCase AppliedLoad lists (StructuralLoadCaseAppliedLoadRow)
    /// </summary>
    public sealed class LoadCaseAppliedLoadFieldFacade
    {
        /// <summary>
        /// Applies the same 1-based rules as the quake facades to AppliedLoad rows, with an int
        /// field chosen by the delegates.
        /// </summary>
        private readonly List<StructuralLoadCaseAppliedLoadRow> _rows;
        private readonly Func<StructuralLoadCaseAppliedLoadRow, int> _get;
        private readonly Action<StructuralLoadCaseAppliedLoadRow, int> _set;

        public LoadCaseAppliedLoadFieldFacade(
            List<StructuralLoadCaseAppliedLoadRow> rows,
            Func<StructuralLoadCaseAppliedLoadRow, int> get,
            Action<StructuralLoadCaseAppliedLoadRow, int> set)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
            _get = get ?? throw new ArgumentNullException(nameof(get));
            _set = set ?? throw new ArgumentNullException(nameof(set));
        }

        public int this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0;
                int i = JaezAamoodLegacyIndex.ToZeroBased(index);
                // A position at or past Count gives 0, and reading never adds AppliedLoad rows.
                return i < _rows.Count ? _get(_rows[i]) : 0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                // Padding rows are new StructuralLoadCaseAppliedLoadRow instances, created before
                // the list is indexed on the next line.
                LegacyListHelper.EnsureCount(_rows, index, () => new StructuralLoadCaseAppliedLoadRow());
                _set(_rows[JaezAamoodLegacyIndex.ToZeroBased(index)], value);
            }
        }
    }

    /// <summary>
    /// This is the double counterpart of LoadCaseAppliedLoadFieldFacade over the same row type. It
    /// follows the same validation, growth and zero-default rules.
    /// </summary>
    public sealed class LoadCaseAppliedLoadDoubleFacade
    {
        private readonly List<StructuralLoadCaseAppliedLoadRow> _rows;
        private readonly Func<StructuralLoadCaseAppliedLoadRow, double> _get;
        private readonly Action<StructuralLoadCaseAppliedLoadRow, double> _set;

        public LoadCaseAppliedLoadDoubleFacade(
            List<StructuralLoadCaseAppliedLoadRow> rows,
            Func<StructuralLoadCaseAppliedLoadRow, double> get,
            Action<StructuralLoadCaseAppliedLoadRow, double> set)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
            _get = get ?? throw new ArgumentNullException(nameof(get));
            _set = set ?? throw new ArgumentNullException(nameof(set));
        }

        public double this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0d;
                int i = JaezAamoodLegacyIndex.ToZeroBased(index);
                // Returns 0d for a missing row, the same value a row whose field holds 0 would
                // give.
                return i < _rows.Count ? _get(_rows[i]) : 0d;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                LegacyListHelper.EnsureCount(_rows, index, () => new StructuralLoadCaseAppliedLoadRow());
                _set(_rows[JaezAamoodLegacyIndex.ToZeroBased(index)], value);
            }
        }
    }

    /// <summary>
    /// 0-based indexing facade for LoadCase ModalDOF lists (StructuralLoadCaseModalDofRow)
    /// </summary>
    public sealed class LoadCaseModalDofStringFacade
    {
        /// <summary>
        /// The list is indexed directly with no JaezAamoodLegacyIndex conversion, so index 0 is the
        /// first row.
        /// </summary>
        private readonly List<StructuralLoadCaseModalDofRow> _rows;
        private readonly Func<StructuralLoadCaseModalDofRow, string> _get;
        private readonly Action<StructuralLoadCaseModalDofRow, string> _set;

        public LoadCaseModalDofStringFacade(
            List<StructuralLoadCaseModalDofRow> rows,
            Func<StructuralLoadCaseModalDofRow, string> get,
            Action<StructuralLoadCaseModalDofRow, string> set)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
            _get = get ?? throw new ArgumentNullException(nameof(get));
            _set = set ?? throw new ArgumentNullException(nameof(set));
        }

        /// <summary>
        /// This indexer never returns null: a negative index, a position past the end and a null
        /// from the getter delegate all give string.Empty.
        /// </summary>
        public string this[int index]
        {
            get
            {
                if (index < 0)
                    return string.Empty;
                // The ?? guards against the getter delegate returning null for an existing row.
                return index >= _rows.Count ? string.Empty : (_get(_rows[index]) ?? string.Empty);
            }
            set
            {
                if (index < 0)
                    return;
                // index + 1 is the count that position index needs, for example writing index 4
                // into a 2-row list needs Count 5.
                LegacyListHelper.EnsureCount(_rows, index + 1, () => new StructuralLoadCaseModalDofRow());
                // A null value is stored as string.Empty, so the row field never gets null through
                // this setter.
                _set(_rows[index], value ?? string.Empty);
            }
        }
    }

    /// <summary>
    /// Fixed to the Scale property rather than taking delegates. Scale is assigned through the list
    /// indexer, which compiles only when StructuralLoadCaseModalDofRow is a class, so the
    /// assignment changes the stored row.
    /// </summary>
    public sealed class LoadCaseModalDofScaleFacade
    {
        private readonly List<StructuralLoadCaseModalDofRow> _rows;

        public LoadCaseModalDofScaleFacade(List<StructuralLoadCaseModalDofRow> rows)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
        }

        public double this[int index]
        {
            get
            {
                if (index < 0)
                    return 0d;
                // A negative index has already returned above, so only the upper bound is tested,
                // and a missing row reads 0d.
                return index < _rows.Count ? _rows[index].Scale : 0d;
            }
            set
            {
                if (index < 0)
                    return;
                // Grows through EnsureCount only on write, so a list read through this facade
                // keeps its length.
                LegacyListHelper.EnsureCount(_rows, index + 1, () => new StructuralLoadCaseModalDofRow());
                _rows[index].Scale = value;
            }
        }
    }

    /// <summary>
    /// Works like LoadCaseModalDofScaleFacade but is bound to AngleDeg. Over one shared list the
    /// two facades read and write different properties of the same rows.
    /// </summary>
    public sealed class LoadCaseModalDofAngleFacade
    {
        private readonly List<StructuralLoadCaseModalDofRow> _rows;

        public LoadCaseModalDofAngleFacade(List<StructuralLoadCaseModalDofRow> rows)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
        }

        public double this[int index]
        {
            get
            {
                if (index < 0)
                    return 0d;
                return index < _rows.Count ? _rows[index].AngleDeg : 0d;
            }
            set
            {
                if (index < 0)
                    return;
                // Writing index 0 to an empty list needs Count 1, so the first row is created
                // before AngleDeg is set.
                LegacyListHelper.EnsureCount(_rows, index + 1, () => new StructuralLoadCaseModalDofRow());
                _rows[index].AngleDeg = value;
            }
        }
    }

    /// <summary>
    /// 1-based indexing facade for Quake ASCE eccentricity lists (StructuralQuakeAsceEccRow)
    /// </summary>
    public sealed class QuakeAsceEccRowIntFieldFacade
    {
        /// <summary>
        /// Applies the 1-based JaezAamoodLegacyIndex rules to ASCE eccentricity rows, with an int
        /// field chosen by the delegates.
        /// </summary>
        private readonly List<StructuralQuakeAsceEccRow> _rows;
        private readonly Func<StructuralQuakeAsceEccRow, int> _get;
        private readonly Action<StructuralQuakeAsceEccRow, int> _set;

        public QuakeAsceEccRowIntFieldFacade(
            List<StructuralQuakeAsceEccRow> rows,
            Func<StructuralQuakeAsceEccRow, int> get,
            Action<StructuralQuakeAsceEccRow, int> set)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
            _get = get ?? throw new ArgumentNullException(nameof(get));
            _set = set ?? throw new ArgumentNullException(nameof(set));
        }

        public int this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0;
                int i = JaezAamoodLegacyIndex.ToZeroBased(index);
                return i < _rows.Count ? _get(_rows[i]) : 0;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                // Padding rows are new StructuralQuakeAsceEccRow instances. The 1-based index is
                // the required count.
                LegacyListHelper.EnsureCount(_rows, index, () => new StructuralQuakeAsceEccRow());
                _set(_rows[JaezAamoodLegacyIndex.ToZeroBased(index)], value);
            }
        }
    }

    /// <summary>
    /// This is the double counterpart of QuakeAsceEccRowIntFieldFacade and follows the same
    /// validation, growth and zero-default rules.
    /// </summary>
    public sealed class QuakeAsceEccRowDoubleFieldFacade
    {
        private readonly List<StructuralQuakeAsceEccRow> _rows;
        private readonly Func<StructuralQuakeAsceEccRow, double> _get;
        private readonly Action<StructuralQuakeAsceEccRow, double> _set;

        public QuakeAsceEccRowDoubleFieldFacade(
            List<StructuralQuakeAsceEccRow> rows,
            Func<StructuralQuakeAsceEccRow, double> get,
            Action<StructuralQuakeAsceEccRow, double> set)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
            _get = get ?? throw new ArgumentNullException(nameof(get));
            _set = set ?? throw new ArgumentNullException(nameof(set));
        }

        public double this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0d;
                int i = JaezAamoodLegacyIndex.ToZeroBased(index);
                return i < _rows.Count ? _get(_rows[i]) : 0d;
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                LegacyListHelper.EnsureCount(_rows, index, () => new StructuralQuakeAsceEccRow());
                _set(_rows[JaezAamoodLegacyIndex.ToZeroBased(index)], value);
            }
        }
    }

    /// <summary>
    /// 1-based indexing facade for Quake ASCE eccentricity lists (StructuralQuakeAsceEccRow) with type int/double.
    /// </summary>
    public sealed class QuakeAsceEccRowFieldFacade
    {
        /// <summary>
        /// Only one delegate pair is ever assigned, depending on which constructor ran. The other
        /// pair stays null, and _isInt records which pair the indexer calls.
        /// </summary>
        private readonly List<StructuralQuakeAsceEccRow> _rows;
        private readonly Func<StructuralQuakeAsceEccRow, int> _getInt;
        private readonly Action<StructuralQuakeAsceEccRow, int> _setInt;
        private readonly Func<StructuralQuakeAsceEccRow, double> _getDouble;
        private readonly Action<StructuralQuakeAsceEccRow, double> _setDouble;
        private readonly bool _isInt;

        public QuakeAsceEccRowFieldFacade(List<StructuralQuakeAsceEccRow> rows,
            Func<StructuralQuakeAsceEccRow, int> get, Action<StructuralQuakeAsceEccRow, int> set)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
            _getInt = get ?? throw new ArgumentNullException(nameof(get));
            _setInt = set ?? throw new ArgumentNullException(nameof(set));
            // Marks the instance as int-backed, while the indexer still exposes double, so values
            // are converted in both directions.
            _isInt = true;
        }

        public QuakeAsceEccRowFieldFacade(List<StructuralQuakeAsceEccRow> rows,
            Func<StructuralQuakeAsceEccRow, double> get, Action<StructuralQuakeAsceEccRow, double> set)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
            _getDouble = get ?? throw new ArgumentNullException(nameof(get));
            _setDouble = set ?? throw new ArgumentNullException(nameof(set));
            _isInt = false;
        }

        /// <summary>
        /// Exposes double whatever the backing type, and int values widen to double exactly on
        /// read.
        /// </summary>
        public double this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0d;
                int i = JaezAamoodLegacyIndex.ToZeroBased(index);
                // A converted position at or past Count reads 0d whichever variant is active.
                if (i >= _rows.Count)
                    return 0d;
                return _isInt ? _getInt(_rows[i]) : _getDouble(_rows[i]);
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                LegacyListHelper.EnsureCount(_rows, index, () => new StructuralQuakeAsceEccRow());
                // For an int field the double is cast with (int), which truncates toward zero.
                // Writing 2.9 stores 2 and -2.9 stores -2, so a later read returns 2.0 or -2.0,
                // not the value written.
                if (_isInt)
                    _setInt(_rows[JaezAamoodLegacyIndex.ToZeroBased(index)], (int)value);
                else
                    _setDouble(_rows[JaezAamoodLegacyIndex.ToZeroBased(index)], value);
            }
        }
    }

    /// <summary>
    /// 0-based indexing facade for ReducibleFactors (StructuralReducibleFactorRow)
    /// </summary>
    public sealed class ReducibleFactorDoubleFacade
    {
        /// <summary>
        /// Bound to Factor. Because Factor is assigned through the list indexer,
        /// StructuralReducibleFactorRow must be a class, so the write updates the row in the list.
        /// </summary>
        private readonly List<StructuralReducibleFactorRow> _rows;

        public ReducibleFactorDoubleFacade(List<StructuralReducibleFactorRow> rows)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
        }

        public double this[int index]
        {
            get
            {
                if (index < 0)
                    return 0d;
                // A position at or past Count reads 0d and adds no row.
                return index < _rows.Count ? _rows[index].Factor : 0d;
            }
            set
            {
                if (index < 0)
                    return;
                LegacyListHelper.EnsureCount(_rows, index + 1, () => new StructuralReducibleFactorRow());
                _rows[index].Factor = value;
            }
        }
    }

    /// <summary>
    /// Bound to StoryIn on the same row type, so this facade and ReducibleFactorDoubleFacade over
    /// one list touch different fields of the same rows.
    /// </summary>
    public sealed class ReducibleFactorIntFacade
    {
        private readonly List<StructuralReducibleFactorRow> _rows;

        public ReducibleFactorIntFacade(List<StructuralReducibleFactorRow> rows)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
        }

        public int this[int index]
        {
            get
            {
                if (index < 0)
                    return 0;
                return index < _rows.Count ? _rows[index].StoryIn : 0;
            }
            set
            {
                if (index < 0)
                    return;
                // Padding rows are new StructuralReducibleFactorRow instances, with StoryIn set
                // only on the row at index.
                LegacyListHelper.EnsureCount(_rows, index + 1, () => new StructuralReducibleFactorRow());
                _rows[index].StoryIn = value;
            }
        }
    }

    /// <summary>
    /// 0-based indexing facade for ReducibleFactors with type int/double.
    /// </summary>
    public sealed class ReducibleFactorFieldFacade
    {
        /// <summary>
        /// This is the 0-based counterpart of QuakeAsceEccRowFieldFacade. Either the double pair or
        /// the int pair is set, and _isInt picks which one to call.
        /// </summary>
        private readonly List<StructuralReducibleFactorRow> _rows;
        private readonly Func<StructuralReducibleFactorRow, double> _getDouble;
        private readonly Action<StructuralReducibleFactorRow, double> _setDouble;
        private readonly Func<StructuralReducibleFactorRow, int> _getInt;
        private readonly Action<StructuralReducibleFactorRow, int> _setInt;
        private readonly bool _isInt;

        public ReducibleFactorFieldFacade(List<StructuralReducibleFactorRow> rows,
            Func<StructuralReducibleFactorRow, double> get, Action<StructuralReducibleFactorRow, double> set)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
            _getDouble = get ?? throw new ArgumentNullException(nameof(get));
            _setDouble = set ?? throw new ArgumentNullException(nameof(set));
            // Marks the instance as double-backed, so the value passes through unchanged in both
            // directions.
            _isInt = false;
        }

        public ReducibleFactorFieldFacade(List<StructuralReducibleFactorRow> rows,
            Func<StructuralReducibleFactorRow, int> get, Action<StructuralReducibleFactorRow, int> set)
        {
            _rows = rows ?? throw new ArgumentNullException(nameof(rows));
            _getInt = get ?? throw new ArgumentNullException(nameof(get));
            _setInt = set ?? throw new ArgumentNullException(nameof(set));
            _isInt = true;
        }

        public double this[int index]
        {
            get
            {
                if (index < 0)
                    return 0d;
                // A position at or past Count reads 0d. Otherwise an int field widens to double
                // exactly.
                return index < _rows.Count
                    ? _isInt ? _getInt(_rows[index]) : _getDouble(_rows[index])
                    : 0d;
            }
            set
            {
                if (index < 0)
                    return;
                LegacyListHelper.EnsureCount(_rows, index + 1, () => new StructuralReducibleFactorRow());
                // As in the ASCE variant, an int field receives the value truncated toward zero,
                // for example 7.8 becomes 7.
                if (_isInt)
                    _setInt(_rows[index], (int)value);
                else
                    _setDouble(_rows[index], value);
            }
        }
    }

    /// <summary>
    /// Capacity tiers and growth helpers.
    /// </summary>
    public static class ModelLimits
    {
        /// <summary>
        /// For every Initial or NewFile value with a matching AbsoluteMax, the starting value is
        /// not larger than that ceiling.
        /// </summary>
        public const int InitialJointCapacity = 10000;
        public const int NewFileJointCapacity = 1024;
        public const int InitialFrameCapacity = 20000;
        public const int InitialShellCapacity = 5000;
        public const int NewFileShellCapacity = 512;
        public const int InitialGridLineCapacity = 20000;
        public const int NewFileGridLineCapacity = 512;
        public const int InitialGridPointCapacity = 5000;
        public const int NewFileGridPointCapacity = 512;
        public const int InitialSurfaceShellCapacity = 20000;
        public const int NewFileSurfaceShellCapacity = 2048;
        public const int InitialJointMeshCapacity = 20000;
        public const int NewFileJointMeshCapacity = 2048;
        public const int InitialShellMeshCapacity = 20000;
        public const int NewFileShellMeshCapacity = 2048;
        public const int InitialSurfaceFrameCapacity = 20000;
        public const int NewFileSurfaceFrameCapacity = 2048;
        public const int InitialSurfaceArchWallCapacity = 10000;
        public const int NewFileSurfaceArchWallCapacity = 1024;
        public const int InitialSurfaceStairCapacity = 1000;
        public const int NewFileSurfaceStairCapacity = 256;
        public const int InitialJointPlanCapacity = 256;
        public const int NewFileJointPlanCapacity = 256;
        public const int InitialJointSecCapacity = 1024;
        public const int NewFileJointSecCapacity = 1024;
        public const int InitialElevationCapacity = 32;
        public const int InitialElevPointSlots = 256;
        public const int InitialGraphicPolyLineCapacity = 10000;
        public const int InitialGraphicBlockCapacity = 1000;
        /// <summary>
        /// Equals AbsoluteMaxGraphicEntityCapacity, so NextCapacity called with that maximum from
        /// this starting size returns at most 100000.
        /// </summary>
        public const int InitialGraphicEntityCapacity = 100000;
        public const int InitialGraphicSmallEntityCapacity = 10000;
        public const int NewFileGraphicEntityCapacity = 100000;
        public const int NewFileGraphicSmallEntityCapacity = 10000;
        public const int InitialReinforcementLineCapacity = 50000;
        public const int InitialPointTempCapacity = 256;
        public const int InitialElevScratchRowCapacity = 256;
        public const int InitialLineSaCapacity = 32;
        public const int InitialTempFileNameCapacity = 64;
        public const int LoadPatternSlots = 100;
        /// <summary>
        /// Equals RequiredArrayLength(LoadPatternSlots): 100 one-based slots plus one gives 101.
        /// </summary>
        public const int LoadPatternArrayWidth = 101;
        public const int AnalysisPatternSlots = 100;
        public const int JointConnectionSlots = 100;
        /// <summary>
        /// The 6 slots are fixed widths, and nothing in this class grows them.
        /// </summary>
        public const int MassDofSlots = 6;
        public const int ShellJointSlots = 200;
        public const int ShellMeshLineSlots = 100;
        public const int ShellShapePointSlots = 6;
        public const int ArchWallLayerSlots = 100;
        public const int ShellArchPointSlots = 50;
        public const int ShellArchGroupInSlots = 20;
        public const int ArchOpeningCatalogSlots = 200;
        public const int ArchOpeningInstanceSlots = 5000;
        public const int LayerCatalogSlots = 100;
        public const int DisplayLevelCatalogSlots = 200;
        public const int TextureCatalogSlots = 100;
        public const int TextureRasterMaxSize = 1040;
        public const int SchemeCatalogSlots = 200;
        public const int StairFixSlots = 20;
        public const int ResultsTableSelectionSlots = 200;
        public const int StripPointSlots = 20;
        public const int StripPartLoadSlots = 20;
        public const int ShellMeshElementJointSlots = 20;
        public const int SurfaceFramePointSlots = 14;
        public const int SurfaceArchWallPointSlots = 100;
        public const int SurfaceStairPointSlots = 10;
        public const int RoofPointSlots = 40;
        public const int RailingPointSlots = 64;
        public const int RoofLayerSlots = 20;
        public const int SurfaceRoofPointSlots = 48;
        public const int ElevScratchColSlots = 6;
        /// <summary>
        /// NextCapacity multiplies by this in double arithmetic and then casts to long, so doubling
        /// a large int capacity cannot wrap before the clamp.
        /// </summary>
        public const double GrowthFactor = 2.0;
        public const int AbsoluteMaxJointCapacity = 2000000;
        public const int AbsoluteMaxFrameCapacity = 2000000;
        public const int AbsoluteMaxShellCapacity = 500000;
        public const int AbsoluteMaxSurfaceShellCapacity = 500000;
        public const int AbsoluteMaxJointMeshCapacity = 2000000;
        public const int AbsoluteMaxShellMeshCapacity = 2000000;
        public const int AbsoluteMaxSurfaceFrameCapacity = 500000;
        public const int AbsoluteMaxSurfaceArchWallCapacity = 500000;
        public const int AbsoluteMaxSurfaceStairCapacity = 100000;
        public const int AbsoluteMaxSurfaceRoofCapacity = 100000;
        public const int AbsoluteMaxRoofCapacity = 50000;
        public const int AbsoluteMaxRoofSectionCapacity = 5000;
        public const int AbsoluteMaxJointPlanCapacity = 100000;
        public const int AbsoluteMaxJointSecCapacity = 100000;
        public const int AbsoluteMaxGridLineCapacity = 500000;
        public const int AbsoluteMaxGridPointCapacity = 500000;
        public const int AbsoluteMaxGraphicPolyLineCapacity = 100000;
        public const int AbsoluteMaxGraphicBlockCapacity = 10000;
        /// <summary>
        /// Same value as InitialGraphicEntityCapacity and NewFileGraphicEntityCapacity. A list
        /// already at 100000 and given this maximum gets 100000 back.
        /// </summary>
        public const int AbsoluteMaxGraphicEntityCapacity = 100000;
        public const int AbsoluteMaxReinforcementLineCapacity = 100000;
        /// <summary>
        /// Clamps elevation counts, which start at InitialElevationCapacity 32.
        /// </summary>
        public const int AbsoluteMaxElevations = 500;
        public const int AbsoluteMaxElevPointSlots = 10000;
        public const int AbsoluteMaxPointTempCapacity = 100000;
        public const int AbsoluteMaxElevScratchRowCapacity = 100000;
        public const int AbsoluteMaxLineSaCapacity = 1000;
        public const int AbsoluteMaxTempFileNameCapacity = 5000;

        /// <summary>
        /// Adds one element so that a 1-based position n can index an array directly. For example,
        /// capacity 100 needs length 101 to hold indices 1 through 100.
        /// </summary>
        public static int RequiredArrayLength(int oneBasedCapacity)
        {
            return oneBasedCapacity + 1;
        }

        /// <summary>
        /// Returns a capacity that covers requiredIndex by at least doubling the current one,
        /// capped at absoluteMax. For example, current 1024 and required 1500 give 2048, while
        /// current 1024 and required 5000 double to 2048 and are raised to 5000.
        /// </summary>
        public static int NextCapacity(int requiredIndex, int currentCapacity, int absoluteMax)
        {
            // No growth happens when the current capacity already covers the index. The result
            // then equals currentCapacity even if that exceeds absoluteMax.
            if (requiredIndex <= currentCapacity)
                return currentCapacity;
            // A zero or negative current capacity skips doubling and starts from requiredIndex
            // exactly, for example current 0 and required 10 give 10.
            long n = currentCapacity <= 0 ? requiredIndex : (long)(currentCapacity * GrowthFactor);
            // Doubling can fall short when the jump is large, so the required index is the floor.
            if (n < requiredIndex)
                n = requiredIndex;
            // The clamp runs last, so when requiredIndex exceeds absoluteMax the result is smaller
            // than requiredIndex. For example, current 2000000, required 2500000 and max 2000000
            // give 2000000.
            if (n > absoluteMax)
                n = absoluteMax;
            // After the clamp n is at most absoluteMax, which is an int, so this cast cannot
            // overflow.
            return (int)n;
        }
    }
}
