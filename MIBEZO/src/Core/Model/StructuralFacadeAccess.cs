/*
 * Presents per-face fields of surface frame, arch-wall and stair faces through indexer objects
 * shaped like 1-D and 2-D arrays. Each indexer class holds a getter and a setter delegate for one
 * field. Reads look the face up with TryGet and yield 0 when it is absent, while writes go through
 * Ensure, which appends faces up to the index. Length comes from the matching FacadeLength, and in
 * the 2-D forms the second index passes through that StoreAccess class's ClampPoint. The arch-wall
 * and stair StoreAccess classes own the collections, point-slot counts and clamping the indexers
 * share.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Holds an int field of a surface frame face, addressed by face index and a second index.
    /// SurfaceFrameStoreAccess supplies the length, the second-index adjustment, the lookup and the
    /// creation.
    /// </summary>
    public sealed class SurfaceFrameInt2D
    {
        private readonly Func<StructuralSurfaceFrameFace, int, int> _get;
        private readonly Action<StructuralSurfaceFrameFace, int, int> _set;
        private readonly int _secondaryLength;
        public SurfaceFrameInt2D(Func<StructuralSurfaceFrameFace, int, int> get,
            Action<StructuralSurfaceFrameFace, int, int> set,
            int secondaryLength,
            Func<int, int> clamp)
        {
            _get = get; _set = set; _secondaryLength = secondaryLength;
        }
        public int Length { get { return SurfaceFrameStoreAccess.FacadeLength; } }
        /// <summary>
        /// Answers like Array.GetLength: 0 gives the face-dimension length, 1 gives the secondary
        /// length passed to the constructor, and any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return _secondaryLength;
            throw new ArgumentOutOfRangeException("dimension");
        }
        public int this[int index, int secondary]
        {
            // Reading a face that does not exist gives 0 and creates nothing.
            get { int k = SurfaceFrameStoreAccess.ClampPoint(secondary); StructuralSurfaceFrameFace f; return SurfaceFrameStoreAccess.TryGet(index, out f) ? _get(f, k) : 0; }
            // Writing calls Ensure, which appends faces up to index and throws for an index of 0
            // or below.
            set { int k = SurfaceFrameStoreAccess.ClampPoint(secondary); _set(SurfaceFrameStoreAccess.Ensure(index), k, value); }
        }
    }

    // Surface arch-wall adapter
    // (global 1-based <-> IndexedEntityCollection<StructuralSurfaceArchWallFace>).
    public static class SurfaceArchWallStoreAccess
    {
        /// <summary>
        /// This is the number of per-face point positions. ClampPoint keeps point indexes in 0..99,
        /// and SurfaceArchWallDouble2D reports this value from GetLength(1).
        /// </summary>
        public const int PointSlots = 100;
        public static bool TryGet(int oneBasedIndex, out StructuralSurfaceArchWallFace face)
        {
            face = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.SurfaceArchWallFaces.TryGet(oneBasedIndex, out face);
        }
        /// <summary>
        /// Appends arch-wall faces one at a time until Count reaches count; counts that are not
        /// positive do nothing.
        /// </summary>
        public static void EnsureCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.SurfaceArchWallFaces;
            while (c.Count < count) c.Add(delegate(int index) { return new StructuralSurfaceArchWallFace { Index = index }; });
        }
        public static StructuralSurfaceArchWallFace Ensure(int oneBasedIndex)
        { if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException("oneBasedIndex"); EnsureCapacity(oneBasedIndex); return StructuralModelStore.Instance.Model.SurfaceArchWallFaces[oneBasedIndex]; }
        /// <summary>
        /// Empties the face collection without calling MarkDirty.
        /// </summary>
        internal static void Clear()
        { StructuralModelStore.Instance.Model.SurfaceArchWallFaces.Clear(); }
        /// <summary>
        /// This is the length the facades report. It is the larger of RequiredArrayLength for the
        /// allocator capacity, with that capacity passed as at least 1, and Count + 1. With 7 faces
        /// the length is at least 8, so index 7 lies below it.
        /// </summary>
        internal static int FacadeLength { get { return Math.Max(ModelLimits.RequiredArrayLength(Math.Max(1, LegacySurfaceArchWallAllocator.Capacity)), StructuralModelStore.Instance.Model.SurfaceArchWallFaces.Count + 1); } }
        /// <summary>
        /// Pins a point index into 0..PointSlots-1: -3 becomes 0, 150 becomes 99, and 42 is
        /// unchanged.
        /// </summary>
        internal static int ClampPoint(int index) { return index < 0 ? 0 : index >= PointSlots ? PointSlots - 1 : index; }
    }
    /// <summary>
    /// Holds one int field per arch-wall face, indexed by the 1-based face index alone.
    /// </summary>
    public sealed class SurfaceArchWallInt1D
    {
        private readonly Func<StructuralSurfaceArchWallFace, int> _get;
        private readonly Action<StructuralSurfaceArchWallFace, int> _set;
        public SurfaceArchWallInt1D(Func<StructuralSurfaceArchWallFace, int> get,
            Action<StructuralSurfaceArchWallFace, int> set)
        {
            _get = get; _set = set;
        }
        public int Length { get { return SurfaceArchWallStoreAccess.FacadeLength; } }
        public int this[int index]
        {
            get { StructuralSurfaceArchWallFace f; return SurfaceArchWallStoreAccess.TryGet(index, out f) ? _get(f) : 0; }
            // Assigning to a face index beyond Count grows the collection first, so writing index
            // 10 with 6 faces creates faces 7 to 10. Index 0 throws, although reading it returns
            // 0.
            set { _set(SurfaceArchWallStoreAccess.Ensure(index), value); }
        }
    }
    /// <summary>
    /// Holds one double per face and point slot. Both reads and writes clamp the point, so point
    /// 120 reads and writes slot 99, and an absent face reads 0.0.
    /// </summary>
    public sealed class SurfaceArchWallDouble2D
    {
        private readonly Func<StructuralSurfaceArchWallFace, int, double> _get;
        private readonly Action<StructuralSurfaceArchWallFace, int, double> _set;
        public SurfaceArchWallDouble2D(Func<StructuralSurfaceArchWallFace, int, double> get,
            Action<StructuralSurfaceArchWallFace, int, double> set)
        {
            _get = get; _set = set;
        }
        public int Length { get { return SurfaceArchWallStoreAccess.FacadeLength; } }
        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return SurfaceArchWallStoreAccess.PointSlots;
            throw new ArgumentOutOfRangeException("dimension");
        }
        public double this[int index, int point]
        {
            get { int p = SurfaceArchWallStoreAccess.ClampPoint(point); StructuralSurfaceArchWallFace f; return SurfaceArchWallStoreAccess.TryGet(index, out f) ? _get(f, p) : 0.0; }
            set { int p = SurfaceArchWallStoreAccess.ClampPoint(point); _set(SurfaceArchWallStoreAccess.Ensure(index), p, value); }
        }
    }
    /// <summary>
    /// Works like SurfaceArchWallDouble2D for int fields, but GetLength(1) reports the
    /// secondaryLength given at construction while the indexer still clamps through ClampPoint to
    /// 0..99.
    /// </summary>
    public sealed class SurfaceArchWallInt2D
    {
        private readonly Func<StructuralSurfaceArchWallFace, int, int> _get;
        private readonly Action<StructuralSurfaceArchWallFace, int, int> _set;
        private readonly int _secondaryLength;
        public SurfaceArchWallInt2D(Func<StructuralSurfaceArchWallFace, int, int> get,
            Action<StructuralSurfaceArchWallFace, int, int> set,
            int secondaryLength,
            Func<int, int> clamp)
        {
            _get = get; _set = set; _secondaryLength = secondaryLength;
        }
        public int Length { get { return SurfaceArchWallStoreAccess.FacadeLength; } }
        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return _secondaryLength;
            throw new ArgumentOutOfRangeException("dimension");
        }
        public int this[int index, int secondary]
        {
            get { int k = SurfaceArchWallStoreAccess.ClampPoint(secondary); StructuralSurfaceArchWallFace f; return SurfaceArchWallStoreAccess.TryGet(index, out f) ? _get(f, k) : 0; }
            set { int k = SurfaceArchWallStoreAccess.ClampPoint(secondary); _set(SurfaceArchWallStoreAccess.Ensure(index), k, value); }
        }
    }

    // Surface stair adapter
    // (global 1-based <-> IndexedEntityCollection<StructuralSurfaceStairFace>).
    public static class SurfaceStairStoreAccess
    {
        /// <summary>
        /// Stairs get 10 point slots, so their ClampPoint maps 12 to 9 and -1 to 0.
        /// </summary>
        public const int PointSlots = 10;
        public static bool TryGet(int oneBasedIndex, out StructuralSurfaceStairFace face)
        {
            face = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.SurfaceStairFaces.TryGet(oneBasedIndex, out face);
        }
        /// <summary>
        /// Uses the same growth rule as the arch-wall collection, appending stair faces with only
        /// Index set.
        /// </summary>
        public static void EnsureCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.SurfaceStairFaces;
            while (c.Count < count) c.Add(delegate(int index) { return new StructuralSurfaceStairFace { Index = index }; });
        }
        /// <summary>
        /// Throws for an index of 0 or below; otherwise it pads the collection up to the index and
        /// returns that stair face.
        /// </summary>
        public static StructuralSurfaceStairFace Ensure(int oneBasedIndex)
        { if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException("oneBasedIndex"); EnsureCapacity(oneBasedIndex); return StructuralModelStore.Instance.Model.SurfaceStairFaces[oneBasedIndex]; }
        /// <summary>
        /// Empties the stair faces without calling MarkDirty.
        /// </summary>
        internal static void Clear()
        { StructuralModelStore.Instance.Model.SurfaceStairFaces.Clear(); }
        /// <summary>
        /// Takes the larger of RequiredArrayLength for the stair allocator capacity (passed as at
        /// least 1) and Count + 1, so even 0 stairs yield a length of at least 1.
        /// </summary>
        internal static int FacadeLength { get { return Math.Max(ModelLimits.RequiredArrayLength(Math.Max(1, LegacySurfaceStairAllocator.Capacity)), StructuralModelStore.Instance.Model.SurfaceStairFaces.Count + 1); } }
        internal static int ClampPoint(int index) { return index < 0 ? 0 : index >= PointSlots ? PointSlots - 1 : index; }
    }
    /// <summary>
    /// Holds one int field per stair face. Reads of missing faces give 0, and writes create faces
    /// through Ensure.
    /// </summary>
    public sealed class SurfaceStairInt1D
    {
        private readonly Func<StructuralSurfaceStairFace, int> _get;
        private readonly Action<StructuralSurfaceStairFace, int> _set;
        public SurfaceStairInt1D(Func<StructuralSurfaceStairFace, int> get,
            Action<StructuralSurfaceStairFace, int> set)
        {
            _get = get; _set = set;
        }
        public int Length { get { return SurfaceStairStoreAccess.FacadeLength; } }
        public int this[int index]
        {
            get { StructuralSurfaceStairFace f; return SurfaceStairStoreAccess.TryGet(index, out f) ? _get(f) : 0; }
            set { _set(SurfaceStairStoreAccess.Ensure(index), value); }
        }
    }
    /// <summary>
    /// Holds one double per stair face and point slot, with the point clamped to 0..9 on both read
    /// and write.
    /// </summary>
    public sealed class SurfaceStairDouble2D
    {
        private readonly Func<StructuralSurfaceStairFace, int, double> _get;
        private readonly Action<StructuralSurfaceStairFace, int, double> _set;
        public SurfaceStairDouble2D(Func<StructuralSurfaceStairFace, int, double> get,
            Action<StructuralSurfaceStairFace, int, double> set)
        {
            _get = get; _set = set;
        }
        public int Length { get { return SurfaceStairStoreAccess.FacadeLength; } }
        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return SurfaceStairStoreAccess.PointSlots;
            throw new ArgumentOutOfRangeException("dimension");
        }
        public double this[int index, int point]
        {
            get { int p = SurfaceStairStoreAccess.ClampPoint(point); StructuralSurfaceStairFace f; return SurfaceStairStoreAccess.TryGet(index, out f) ? _get(f, p) : 0.0; }
            set { int p = SurfaceStairStoreAccess.ClampPoint(point); _set(SurfaceStairStoreAccess.Ensure(index), p, value); }
        }
    }
    /// <summary>
    /// Holds an int field per stair face and secondary index. GetLength(1) returns the
    /// constructor's secondaryLength, and the secondary index goes through
    /// SurfaceStairStoreAccess.ClampPoint.
    /// </summary>
    public sealed class SurfaceStairInt2D
    {
        private readonly Func<StructuralSurfaceStairFace, int, int> _get;
        private readonly Action<StructuralSurfaceStairFace, int, int> _set;
        private readonly int _secondaryLength;
        public SurfaceStairInt2D(Func<StructuralSurfaceStairFace, int, int> get,
            Action<StructuralSurfaceStairFace, int, int> set,
            int secondaryLength,
            Func<int, int> clamp)
        {
            _get = get; _set = set; _secondaryLength = secondaryLength;
        }
        public int Length { get { return SurfaceStairStoreAccess.FacadeLength; } }
        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return _secondaryLength;
            throw new ArgumentOutOfRangeException("dimension");
        }
        public int this[int index, int secondary]
        {
            get { int k = SurfaceStairStoreAccess.ClampPoint(secondary); StructuralSurfaceStairFace f; return SurfaceStairStoreAccess.TryGet(index, out f) ? _get(f, k) : 0; }
            // Writing creates the stair face if needed before the delegate stores the value at the
            // clamped slot.
            set { int k = SurfaceStairStoreAccess.ClampPoint(secondary); _set(SurfaceStairStoreAccess.Ensure(index), k, value); }
        }
    }
}
