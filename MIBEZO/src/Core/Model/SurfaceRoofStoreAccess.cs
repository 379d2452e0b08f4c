/*
 * Exposes the roof faces held in the shared StructuralModelStore model as array-like objects
 * indexed from one. Reads go through TryGet, which treats non-positive or absent indexes as
 * missing. Writes go through Ensure, which grows the face list up to the requested index before
 * returning the face. Each facade class holds getter and setter delegates for one field of a face,
 * reports a length derived from the face count, and clamps its second index. The only shared state
 * is the singleton store's face list.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Surface roof face access.
    /// </summary>
    public static class SurfaceRoofStoreAccess
    {
        /// <summary>
        /// Number of point positions per face; ClampPoint maps any point index into 0..47, and the
        /// double facade reports this as its second dimension.
        /// </summary>
        public const int PointSlots = 48;

        /// <summary>
        /// Index 0 and negatives are rejected before reaching the list, so a zero-based loop gets
        /// false, with face left null, at index 0.
        /// </summary>
        public static bool TryGet(int oneBasedIndex, out StructuralSurfaceRoofFace face)
        {
            face = null;
            if (oneBasedIndex <= 0)
                return false;
            return StructuralModelStore.Instance.Model.SurfaceRoofFaces.TryGet(oneBasedIndex, out face);
        }

        /// <summary>
        /// Grows the list until it holds count entries, each Add receiving a factory that stores
        /// the given index on the new face. Asking for 5 on a list of 3 adds two faces; a count at
        /// or below the current size adds none.
        /// </summary>
        public static void EnsureCapacity(int count)
        {
            if (count <= 0)
                return;
            var list = StructuralModelStore.Instance.Model.SurfaceRoofFaces;
            while (list.Count < count)
                list.Add(index => new StructuralSurfaceRoofFace { Index = index });
        }

        /// <summary>
        /// Unlike TryGet, a non-positive index throws, so the facade setters fail on index 0 while
        /// their getters return a default.
        /// </summary>
        public static StructuralSurfaceRoofFace Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureCapacity(oneBasedIndex);
            // EnsureCapacity has just made Count at least oneBasedIndex, so this lookup reaches an
            // existing face.
            return StructuralModelStore.Instance.Model.SurfaceRoofFaces[oneBasedIndex];
        }

        /// <summary>
        /// Unlike the other stores, clearing here does not mark the store dirty.
        /// </summary>
        internal static void Clear()
        {
            StructuralModelStore.Instance.Model.SurfaceRoofFaces.Clear();
        }

        /// <summary>
        /// Facade Length for full-dimension reads. Never 0.
        /// </summary>
        internal static int FacadeLength => Math.Max(64, StructuralModelStore.Instance.Model.SurfaceRoofFaces.Count + 1);

        /// <summary>
        /// Maps -3 to 0, 50 to 47 and 20 to 20.
        /// </summary>
        internal static int ClampPoint(int index) => index < 0 ? 0 : (index >= PointSlots ? PointSlots - 1 : index);
    }

    public sealed class SurfaceRoofInt1D
    {
        /// <summary>
        /// The facade stores no values itself; every read and write passes through these delegates
        /// to a face object.
        /// </summary>
        private readonly Func<StructuralSurfaceRoofFace, int> _get;
        private readonly Action<StructuralSurfaceRoofFace, int> _set;

        public SurfaceRoofInt1D(Func<StructuralSurfaceRoofFace, int> get, Action<StructuralSurfaceRoofFace, int> set)
        {
            _get = get;
            _set = set;
        }

        /// <summary>
        /// With 10 faces this is 64; with 100 faces it is 101, one more than the count because
        /// indexes start at 1.
        /// </summary>
        public int Length => SurfaceRoofStoreAccess.FacadeLength;

        public int this[int index]
        {
            // A missing face reads as 0 and is not created.
            get => SurfaceRoofStoreAccess.TryGet(index, out var f) && f != null ? _get(f) : 0;
            // Writing to a missing index creates the face, and no dirty mark is raised.
            set => _set(SurfaceRoofStoreAccess.Ensure(index), value);
        }
    }

    public sealed class SurfaceRoofDouble2D
    {
        private readonly Func<StructuralSurfaceRoofFace, int, double> _get;
        private readonly Action<StructuralSurfaceRoofFace, int, double> _set;

        public SurfaceRoofDouble2D(Func<StructuralSurfaceRoofFace, int, double> get, Action<StructuralSurfaceRoofFace, int, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => SurfaceRoofStoreAccess.FacadeLength;

        /// <summary>
        /// Follows the shape of a rectangular array: dimension 0 tracks the face count and
        /// dimension 1 is fixed at PointSlots.
        /// </summary>
        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return SurfaceRoofStoreAccess.PointSlots;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        public double this[int index, int point]
        {
            get
            {
                // The point index is clamped to 0..47, so out-of-range points alias the end slots.
                int p = SurfaceRoofStoreAccess.ClampPoint(point);
                return SurfaceRoofStoreAccess.TryGet(index, out var f) && f != null ? _get(f, p) : 0.0;
            }
            set
            {
                int p = SurfaceRoofStoreAccess.ClampPoint(point);
                // Ensure runs after clamping, so an index of 0 throws even when the point is in
                // range.
                _set(SurfaceRoofStoreAccess.Ensure(index), p, value);
            }
        }
    }

    public sealed class SurfaceRoofInt2D
    {
        private readonly Func<StructuralSurfaceRoofFace, int, int> _get;
        private readonly Action<StructuralSurfaceRoofFace, int, int> _set;
        /// <summary>
        /// Only GetLength(1) reports this; the indexer bounds its secondary index through _clamp
        /// instead.
        /// </summary>
        private readonly int _secondaryLength;
        private readonly Func<int, int> _clamp;

        /// <summary>
        /// The clamp argument is stored and the indexer applies it to the secondary index;
        /// without one, the point clamp is used.
        /// </summary>
        public SurfaceRoofInt2D(Func<StructuralSurfaceRoofFace, int, int> get, Action<StructuralSurfaceRoofFace, int, int> set, int secondaryLength, Func<int, int> clamp)
        {
            _get = get;
            _set = set;
            _secondaryLength = secondaryLength;
            // Passing null keeps the 0..47 point range, whatever secondaryLength was given.
            _clamp = clamp ?? SurfaceRoofStoreAccess.ClampPoint;
        }

        public int Length => SurfaceRoofStoreAccess.FacadeLength;

        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return _secondaryLength;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        public int this[int index, int secondary]
        {
            get
            {
                // The secondary index is passed through the clamp given at construction.
                int p = _clamp(secondary);
                // Same read path as the other facades: index 0 or an absent face yields 0.
                return SurfaceRoofStoreAccess.TryGet(index, out var f) && f != null ? _get(f, p) : 0;
            }
            set
            {
                int p = _clamp(secondary);
                // This may grow the face list to reach index before the value is written.
                _set(SurfaceRoofStoreAccess.Ensure(index), p, value);
            }
        }
    }
}
