/*
 * Gives array-style access to the surface shell faces kept in the shared StructuralModelStore
 * model, addressed by 1-based face index. SurfaceShellStoreAccess looks up faces, grows the face
 * collection on demand and clamps point indices into 0..199; the Int1D, Double2D and Int2D facades
 * route indexer reads and writes through get and set delegates. Reads of an absent face return 0
 * without creating it, while writes create every face up to the index first.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class SurfaceShellStoreAccess
    {
        /// <summary>
        /// Point positions per face; ClampPoint maps any point index into 0..199.
        /// </summary>
        public const int PointSlots = 200;

        public static bool TryGet(int oneBasedIndex, out StructuralSurfaceShellFace face)
        {
            face = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.SurfaceShellFaces.TryGet(oneBasedIndex, out face);
        }

        public static void EnsureCapacity(int count)
        {
            if (count <= 0) return;
            var col = StructuralModelStore.Instance.Model.SurfaceShellFaces;
            // Adds faces one by one, each stamped with the index the collection supplies, until
            // Count reaches count.
            while (col.Count < count)
                col.Add(index => new StructuralSurfaceShellFace { Index = index });
        }

        public static StructuralSurfaceShellFace Ensure(int oneBasedIndex)
        {
            // Writes need a real face, so an index of 0 or below throws instead of returning null.
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.SurfaceShellFaces[oneBasedIndex];
        }

        internal static void Clear()
        {
            StructuralModelStore.Instance.Model.SurfaceShellFaces.Clear();
        }

        /// <summary>
        /// Sized from LegacySurfaceShellAllocator.Capacity, not from the face count, but never
        /// below Count + 1, so every stored face index is below Length.
        /// </summary>
        internal static int FacadeLength => Math.Max(ModelLimits.RequiredArrayLength(Math.Max(1, LegacySurfaceShellAllocator.Capacity)),
            StructuralModelStore.Instance.Model.SurfaceShellFaces.Count + 1);

        /// <summary>
        /// For example -1 gives 0 and 250 gives 199.
        /// </summary>
        internal static int ClampPoint(int index) => index < 0 ? 0 : (index >= PointSlots ? PointSlots - 1 : index);
    }

    public sealed class SurfaceShellInt1D
    {
        private readonly Func<StructuralSurfaceShellFace, int> _get;
        private readonly Action<StructuralSurfaceShellFace, int> _set;

        public SurfaceShellInt1D(Func<StructuralSurfaceShellFace, int> get, Action<StructuralSurfaceShellFace, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => SurfaceShellStoreAccess.FacadeLength;

        public int this[int index]
        {
            get
            {
                StructuralSurfaceShellFace face;
                return SurfaceShellStoreAccess.TryGet(index, out face) ? _get(face) : 0;
            }
            // The setter creates missing faces up to index before applying the delegate.
            set => _set(SurfaceShellStoreAccess.Ensure(index), value);
        }
    }

    public sealed class SurfaceShellDouble2D
    {
        private readonly Func<StructuralSurfaceShellFace, int, double> _get;
        private readonly Action<StructuralSurfaceShellFace, int, double> _set;

        public SurfaceShellDouble2D(Func<StructuralSurfaceShellFace, int, double> get, Action<StructuralSurfaceShellFace, int, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => SurfaceShellStoreAccess.FacadeLength;

        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return SurfaceShellStoreAccess.PointSlots;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        public double this[int index, int point]
        {
            get
            {
                int p = SurfaceShellStoreAccess.ClampPoint(point);
                StructuralSurfaceShellFace face;
                return SurfaceShellStoreAccess.TryGet(index, out face) ? _get(face, p) : 0;
            }
            set
            {
                // The point is clamped before the face is created or written, so point 500 writes
                // slot 199.
                int p = SurfaceShellStoreAccess.ClampPoint(point);
                _set(SurfaceShellStoreAccess.Ensure(index), p, value);
            }
        }
    }

    public sealed class SurfaceShellInt2D
    {
        private readonly Func<StructuralSurfaceShellFace, int, int> _get;
        private readonly Action<StructuralSurfaceShellFace, int, int> _set;
        private readonly int _secondaryLength;

        public SurfaceShellInt2D(Func<StructuralSurfaceShellFace, int, int> get, Action<StructuralSurfaceShellFace, int, int> set,
            int secondaryLength, Func<int, int> clamp)
        {
            _get = get;
            _set = set;
            _secondaryLength = secondaryLength;
        }

        public int Length => SurfaceShellStoreAccess.FacadeLength;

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
                // The second index is clamped with ClampPoint to 0..199 whatever secondaryLength
                // was given.
                int s = SurfaceShellStoreAccess.ClampPoint(secondary);
                StructuralSurfaceShellFace face;
                return SurfaceShellStoreAccess.TryGet(index, out face) ? _get(face, s) : 0;
            }
            set
            {
                int s = SurfaceShellStoreAccess.ClampPoint(secondary);
                _set(SurfaceShellStoreAccess.Ensure(index), s, value);
            }
        }
    }



}
