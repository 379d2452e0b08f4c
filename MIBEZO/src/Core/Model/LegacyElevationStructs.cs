/*
 * Exposes the elevation views in StructuralModelStore.Instance.Model as 1-based indexed arrays, so
 * older code can keep reading and writing by elevation number and point number.
 * ElevationStoreAccess does the lookup, growth and bounds checks. The three wrapper classes hold
 * only getter and setter delegates and route every index through it. Reads go through TryGet and
 * fall back to 0, 0.0 or an empty string. Writes go through Ensure, which creates the view and its
 * point storage on demand, up to 500 elevations.
 */
using MIBEZO.Classes;
using System;

namespace MIBEZO.Core.Model
{
    /* ============================================================================
     * Legacy indexed wrappers — Elevation
     *
     * Classic GS elevation arrays are 1-based up to 500 (sxe15[500], sxe7[500,...]).
     * ========================================================================== */

    public static class ElevationStoreAccess
    {
        /// <summary>Read by 1-based elevation index.</summary>
        public static bool TryGet(int oneBasedIndex, out StructuralElevationView elevation)
        {
            // The out value is set before the early return, so a rejected index still leaves
            // elevation null. Indices of 0 or below are refused here without asking the store.
            elevation = null;
            if (oneBasedIndex <= 0)
                return false;
            return StructuralModelStore.Instance.Model.ElevationViews.TryGet(oneBasedIndex, out elevation);
        }

        /// <summary>
        /// Grows the store's elevation views until at least count exist and only ever adds. Zero or
        /// negative is a no-op, and more than 500 throws to match the classic array bound. Each new
        /// view takes its Index from the value the collection passes to the factory. Example: with
        /// 3 views and count 5, two views are added.
        /// </summary>
        public static void EnsureCapacity(int count)
        {
            if (count <= 0)
                return;
            if (count > 500)
                throw new ArgumentOutOfRangeException(nameof(count));
            var views = StructuralModelStore.Instance.Model.ElevationViews;
            // The loop ends only once Count reaches count, so each Add must lengthen the
            // collection.
            while (views.Count < count)
                views.Add(i => new StructuralElevationView { Index = i });
        }

        /// <summary>1-based on-demand slot (1..500 only).</summary>
        public static StructuralElevationView Ensure(int oneBasedIndex)
        {
            // Rejects 0 and anything past 500 before any view is added, so a bad index never grows
            // the store.
            if (oneBasedIndex <= 0 || oneBasedIndex > 500)
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            // The slot must exist before the indexer runs. For example, Ensure(7) with 3 views
            // adds views until there are 7, then returns view 7.
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.ElevationViews[oneBasedIndex];
        }

        /// <summary>
        /// Sets the number of elevation views to exactly count (0..500), removing extra views one
        /// RemoveAt call at a time and adding missing ones through EnsureCapacity. Example: 8 views
        /// with count 5 removes three, and 2 views with count 5 adds three. Count 0 empties the
        /// store, and EnsureCapacity then does nothing.
        /// </summary>
        public static void SetCount(int count)
        {
            if (count < 0 || count > 500)
                throw new ArgumentOutOfRangeException(nameof(count));
            var views = StructuralModelStore.Instance.Model.ElevationViews;
            // The loop stops only once Count drops to count, so each RemoveAt must shorten the
            // collection.
            while (views.Count > count)
                views.RemoveAt(views.Count);
            EnsureCapacity(count);
        }

        /// <summary>
        /// Passes the current count, so the growth loop has nothing to add. The call throws
        /// ArgumentOutOfRangeException when more than 500 views are stored and otherwise leaves the
        /// store as it is.
        /// </summary>
        public static void EnsureLegacySlots()
        {
            EnsureCapacity(StructuralModelStore.Instance.Model.ElevationViews.Count);
        }

        /// <summary>Bounds used by classic UI loops: covers every stored elevation (1-based).</summary>
        internal static int FacadeLength =>
            Math.Max(ModelLimits.RequiredArrayLength(32), StructuralModelStore.Instance.Model.ElevationViews.Count + 1);

        /// <summary>
        /// Second-dimension bound reported by GetLength(1) of the 2D wrappers. It is the same for
        /// every elevation and does not depend on how many points a view holds.
        /// </summary>
        internal static int PointFacadeLength =>
            ModelLimits.RequiredArrayLength(10000);
    }

    /* ----------------------------------------------------------------------------
     * sxe15[i] — direction per elevation.
     * ---------------------------------------------------------------------------- */
    public sealed class ElevationInt1D
    {
        /// <summary>
        /// These delegates pick which integer field of a view this wrapper exposes; the wrapper
        /// itself holds no data.
        /// </summary>
        private readonly Func<StructuralElevationView, int> _get;
        private readonly Action<StructuralElevationView, int> _set;

        public ElevationInt1D(
            Func<StructuralElevationView, int> get,
            Action<StructuralElevationView, int> set)
        {
            _get = get;
            _set = set;
        }

        /// <summary>
        /// FacadeLength adds 1 to the view count so that index 0 is left spare and the last 1-based
        /// elevation still fits. Example: 40 views give 41, unless RequiredArrayLength(32) is
        /// larger.
        /// </summary>
        public int Length => ElevationStoreAccess.FacadeLength;

        public int this[int elevation]
        {
            get
            {
                // A missing elevation or a non-positive index reads as 0.
                return ElevationStoreAccess.TryGet(elevation, out StructuralElevationView e)
                    ? _get(e)
                    : 0;
            }
            // Writing goes through Ensure, so it creates the view if needed and throws for indices
            // outside 1..500.
            set => _set(ElevationStoreAccess.Ensure(elevation), value);
        }
    }

    /* ----------------------------------------------------------------------------
     * sxe7[i,j] and related per-point arrays.
     * Second index j uses legacy 0..10000 semantics.
     * ---------------------------------------------------------------------------- */
    /// <summary>
    /// Grows each view's point lists on write.
    /// </summary>
    public sealed class ElevationDouble2D
    {
        /// <summary>
        /// Each instance reads and writes one per-point field of a view through these delegates,
        /// which receive the point index as given.
        /// </summary>
        private readonly Func<StructuralElevationView, int, double> _get;
        private readonly Action<StructuralElevationView, int, double> _set;

        public ElevationDouble2D(
            Func<StructuralElevationView, int, double> get,
            Action<StructuralElevationView, int, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => ElevationStoreAccess.FacadeLength;

        /// <summary>
        /// Mimics Array.GetLength for code written against a [,] array: dimension 0 is the
        /// elevation bound, 1 is the point bound, and anything else throws.
        /// </summary>
        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return ElevationStoreAccess.PointFacadeLength;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        /// <summary>elevation: 1..500 · point: 0..10000.</summary>
        public double this[int elevation, int point]
        {
            get
            {
                // The point range is checked before the elevation lookup, so an out-of-range point
                // throws even when the elevation is missing.
                if (point < 0 || point > 10000)
                    throw new ArgumentOutOfRangeException(nameof(point));
                if (!ElevationStoreAccess.TryGet(elevation, out StructuralElevationView e))
                    return 0.0;
                // PointX sets the bound whichever field _get reads, so every per-point field is
                // treated as having PointX's length; points past it read as 0.0.
                return point < e.PointX.Length ? _get(e, point) : 0.0;
            }
            set
            {
                // Order matters: the view and its point storage are grown before _set runs, so the
                // delegate can write at index point directly.
                StructuralElevationView e = ElevationStoreAccess.Ensure(elevation);
                e.EnsurePointCapacity(point);
                _set(e, point, value);
            }
        }
    }

    public sealed class ElevationString2D
    {
        /// <summary>
        /// String counterpart of ElevationDouble2D, using the same delegate pattern and the same
        /// bounds.
        /// </summary>
        private readonly Func<StructuralElevationView, int, string> _get;
        private readonly Action<StructuralElevationView, int, string> _set;

        public ElevationString2D(
            Func<StructuralElevationView, int, string> get,
            Action<StructuralElevationView, int, string> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => ElevationStoreAccess.FacadeLength;

        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return ElevationStoreAccess.PointFacadeLength;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        /// <summary>elevation: 1..500 · point: 0..10000 (sxe13[el,j] / sxe19[el,j]).</summary>
        public string this[int elevation, int point]
        {
            get
            {
                if (point < 0 || point > 10000)
                    throw new ArgumentOutOfRangeException(nameof(point));
                if (!ElevationStoreAccess.TryGet(elevation, out StructuralElevationView e))
                    return string.Empty;
                // PointName's length bounds all string fields here, and a null stored value comes
                // back as an empty string.
                return point < e.PointName.Length
                    ? _get(e, point) ?? string.Empty
                    : string.Empty;
            }
            set
            {
                StructuralElevationView e = ElevationStoreAccess.Ensure(elevation);
                e.EnsurePointCapacity(point);
                // Null is stored as an empty string, so a value written here never reads back as
                // null.
                _set(e, point, value ?? string.Empty);
            }
        }
    }
}
