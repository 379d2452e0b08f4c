/*
 * Gives 1-based legacy indexers over the points, distributed loads, point loads and longitudinal
 * bars of a StructuralStairElement, each facade reading or writing one double or int property
 * chosen by its get/set delegates. StairElementLegacyIndex.IsValid accepts indices of 1 and above;
 * invalid ones read as zero and ignore writes. Reads go through the stair's TryGet methods and
 * return zero when nothing is found. Writes go through the Ensure methods, so reading an absent
 * item never calls the Ensure path.
 */
using MIBEZO.Classes;
using System;

namespace MIBEZO.Core.Model
{
    /// <summary>1-basierter Index wie im Alt-Code.</summary>
    public static class StairElementLegacyIndex
    {
        /// <summary>
        /// 0 and every negative number are invalid; 1 is the first item.
        /// </summary>
        public static bool IsValid(int legacyIndex) => legacyIndex >= 1;

        /// <summary>
        /// Maps legacy 1 to 0 and 5 to 4; it does no validity check, so 0 would become -1.
        /// </summary>
        public static int ToZeroBased(int legacyIndex) => legacyIndex - 1;
    }

    public sealed class StairPointCoordFacade
    {
        /// <summary>
        /// The facade keeps only the stair and the two delegates; the values live in the stair's
        /// points.
        /// </summary>
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairPoint, double> _get;
        private readonly Action<StructuralStairPoint, double> _set;

        public StairPointCoordFacade(
            StructuralStairElement stair,
            Func<StructuralStairPoint, double> get,
            Action<StructuralStairPoint, double> set)
        {
            _stair = stair;
            _get = get;
            _set = set;
        }

        public double this[int index]
        {
            get
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return 0.0;
                // The legacy index is passed to TryGetPoint unchanged; when no point is found the
                // read yields 0.0 without calling EnsurePoint.
                return _stair.TryGetPoint(index, out StructuralStairPoint p) ? _get(p) : 0.0;
            }
            set
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return;
                // Writes, unlike reads, resolve the point through EnsurePoint.
                _set(_stair.EnsurePoint(index), value);
            }
        }
    }

    public sealed class StairDistributedLoadDoubleFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairDistributedLoad, double> _get;
        private readonly Action<StructuralStairDistributedLoad, double> _set;

        public StairDistributedLoadDoubleFacade(
            StructuralStairElement stair,
            Func<StructuralStairDistributedLoad, double> get,
            Action<StructuralStairDistributedLoad, double> set)
        {
            _stair = stair;
            _get = get;
            _set = set;
        }

        public double this[int index]
        {
            get
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return 0.0;
                // Same read rule for distributed loads: TryGetDistributedLoad with the 1-based
                // index, and 0.0 when it finds nothing.
                return _stair.TryGetDistributedLoad(index, out StructuralStairDistributedLoad l) ? _get(l) : 0.0;
            }
            set
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return;
                // Writes resolve the load with EnsureDistributedLoad, the same call the int facade
                // for distributed loads uses.
                _set(_stair.EnsureDistributedLoad(index), value);
            }
        }
    }

    /// <summary>
    /// Int counterpart for distributed loads: 0 for an invalid or unfound index on read,
    /// EnsureDistributedLoad on write.
    /// </summary>
    public sealed class StairDistributedLoadIntFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairDistributedLoad, int> _get;
        private readonly Action<StructuralStairDistributedLoad, int> _set;

        public StairDistributedLoadIntFacade(
            StructuralStairElement stair,
            Func<StructuralStairDistributedLoad, int> get,
            Action<StructuralStairDistributedLoad, int> set)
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
                return _stair.TryGetDistributedLoad(index, out StructuralStairDistributedLoad l) ? _get(l) : 0;
            }
            set
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return;
                _set(_stair.EnsureDistributedLoad(index), value);
            }
        }
    }

    public sealed class StairPointLoadDoubleFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairPointLoad, double> _get;
        private readonly Action<StructuralStairPointLoad, double> _set;

        public StairPointLoadDoubleFacade(
            StructuralStairElement stair,
            Func<StructuralStairPointLoad, double> get,
            Action<StructuralStairPointLoad, double> set)
        {
            _stair = stair;
            _get = get;
            _set = set;
        }

        public double this[int index]
        {
            get
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return 0.0;
                // Point loads follow the same split: TryGetPointLoad for reads with 0.0 as
                // fallback, EnsurePointLoad for writes.
                return _stair.TryGetPointLoad(index, out StructuralStairPointLoad p) ? _get(p) : 0.0;
            }
            set
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return;
                _set(_stair.EnsurePointLoad(index), value);
            }
        }
    }

    /// <summary>
    /// Int property of a point load; reads fall back to 0 when the index is invalid or
    /// TryGetPointLoad finds nothing, and writes use EnsurePointLoad.
    /// </summary>
    public sealed class StairPointLoadIntFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairPointLoad, int> _get;
        private readonly Action<StructuralStairPointLoad, int> _set;

        public StairPointLoadIntFacade(
            StructuralStairElement stair,
            Func<StructuralStairPointLoad, int> get,
            Action<StructuralStairPointLoad, int> set)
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
                return _stair.TryGetPointLoad(index, out StructuralStairPointLoad p) ? _get(p) : 0;
            }
            set
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return;
                _set(_stair.EnsurePointLoad(index), value);
            }
        }
    }

    /// <summary>
    /// Int property of a longitudinal bar, read through TryGetLongitudinalBar with 0 as fallback
    /// and written through EnsureLongitudinalBar.
    /// </summary>
    public sealed class StairLongBarIntFacade
    {
        private readonly StructuralStairElement _stair;
        private readonly Func<StructuralStairLongitudinalBar, int> _get;
        private readonly Action<StructuralStairLongitudinalBar, int> _set;

        public StairLongBarIntFacade(
            StructuralStairElement stair,
            Func<StructuralStairLongitudinalBar, int> get,
            Action<StructuralStairLongitudinalBar, int> set)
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
                // The legacy index goes to TryGetLongitudinalBar as is, so that method works with
                // the 1-based number.
                return _stair.TryGetLongitudinalBar(index, out StructuralStairLongitudinalBar b) ? _get(b) : 0;
            }
            set
            {
                if (!StairElementLegacyIndex.IsValid(index))
                    return;
                _set(_stair.EnsureLongitudinalBar(index), value);
            }
        }
    }
}
