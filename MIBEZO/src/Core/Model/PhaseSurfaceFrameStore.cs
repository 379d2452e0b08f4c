/*
 * Gives array-style access to the surface frame faces held in the shared StructuralModelStore
 * model, addressed by 1-based face index. SurfaceFrameStoreAccess looks faces up, creates them on
 * demand and clamps point indices into 0..13; the Int1D and Double2D facades forward indexer reads
 * and writes to get and set delegates. Reads of an absent face return 0, while writes grow the
 * face collection up to the written index first.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>Felületi frame store hozzáférés.</summary>
    public static class SurfaceFrameStoreAccess
    {
        /// <summary>
        /// Fourteen point positions per face, so ClampPoint maps any point index into 0..13.
        /// </summary>
        public const int PointSlots = 14;

        public static bool TryGet(int oneBasedIndex, out StructuralSurfaceFrameFace face)
        {
            face = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.SurfaceFrameFaces.TryGet(oneBasedIndex, out face);
        }

        public static void EnsureCapacity(int count)
        {
            if (count <= 0) return;
            var col = StructuralModelStore.Instance.Model.SurfaceFrameFaces;
            // Adds faces one at a time until Count reaches count, each taking the index the
            // collection passes to the factory.
            while (col.Count < count)
                col.Add(index => new StructuralSurfaceFrameFace { Index = index });
        }

        public static StructuralSurfaceFrameFace Ensure(int oneBasedIndex)
        {
            // An index of 0 or below throws here, while TryGet just returns false for it.
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.SurfaceFrameFaces[oneBasedIndex];
        }

        internal static void Clear()
        {
            StructuralModelStore.Instance.Model.SurfaceFrameFaces.Clear();
        }

        /// <summary>
        /// Derived from LegacySurfaceFrameAllocator.Capacity, but raised to Count + 1 when more
        /// faces exist than that allows.
        /// </summary>
        internal static int FacadeLength => Math.Max(ModelLimits.RequiredArrayLength(Math.Max(1, LegacySurfaceFrameAllocator.Capacity)),
            StructuralModelStore.Instance.Model.SurfaceFrameFaces.Count + 1);

        /// <summary>
        /// For example 20 gives 13 and -2 gives 0.
        /// </summary>
        internal static int ClampPoint(int index) => index < 0 ? 0 : (index >= PointSlots ? PointSlots - 1 : index);
    }

    public sealed class SurfaceFrameInt1D
    {
        private readonly Func<StructuralSurfaceFrameFace, int> _get;
        private readonly Action<StructuralSurfaceFrameFace, int> _set;

        public SurfaceFrameInt1D(Func<StructuralSurfaceFrameFace, int> get, Action<StructuralSurfaceFrameFace, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => SurfaceFrameStoreAccess.FacadeLength;

        public int this[int index]
        {
            get
            {
                StructuralSurfaceFrameFace face;
                return SurfaceFrameStoreAccess.TryGet(index, out face) ? _get(face) : 0;
            }
            // Creates any missing faces up to index, then applies the setter.
            set => _set(SurfaceFrameStoreAccess.Ensure(index), value);
        }
    }

    public sealed class SurfaceFrameDouble2D
    {
        private readonly Func<StructuralSurfaceFrameFace, int, double> _get;
        private readonly Action<StructuralSurfaceFrameFace, int, double> _set;

        public SurfaceFrameDouble2D(Func<StructuralSurfaceFrameFace, int, double> get, Action<StructuralSurfaceFrameFace, int, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => SurfaceFrameStoreAccess.FacadeLength;

        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            // Dimension 1 is the fixed 14 point slots; other dimensions throw.
            if (dimension == 1) return SurfaceFrameStoreAccess.PointSlots;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        public double this[int index, int point]
        {
            get
            {
                int p = SurfaceFrameStoreAccess.ClampPoint(point);
                StructuralSurfaceFrameFace face;
                return SurfaceFrameStoreAccess.TryGet(index, out face) ? _get(face, p) : 0;
            }
            set
            {
                // Out-of-range points are clamped, so point 14 writes slot 13 instead of failing.
                int p = SurfaceFrameStoreAccess.ClampPoint(point);
                _set(SurfaceFrameStoreAccess.Ensure(index), p, value);
            }
        }
    }
}
