using System.Collections.Generic;

namespace MIBEZO.OpenGL.Enhanced
{
    /// <summary>
    /// World-space axis-aligned bounds, grown point by point.
    /// </summary>
    struct EnhancedArchBounds
    {
        public float MinX, MinY, MinZ;
        public float MaxX, MaxY, MaxZ;
        public bool Valid;

        public void Encapsulate(float x, float y, float z)
        {
            if (!Valid)
            {
                MaxX = MinX = x;
                MaxY = MinY = y;
                MaxZ = MinZ = z;
                Valid = true;
                return;
            }
            // The else is sound because after the first point Min never exceeds Max, so one value
            // cannot be below Min and above Max.
            if (x < MinX) MinX = x; else if (x > MaxX) MaxX = x;
            if (y < MinY) MinY = y; else if (y > MaxY) MaxY = y;
            if (z < MinZ) MinZ = z; else if (z > MaxZ) MaxZ = z;
        }

        public void Encapsulate(EnhancedArchBounds other)
        {
            // Skipping invalid bounds keeps their zeroed fields from pulling the box toward the
            // origin.
            if (!other.Valid) return;
            Encapsulate(other.MinX, other.MinY, other.MinZ);
            Encapsulate(other.MaxX, other.MaxY, other.MaxZ);
        }

        /// <summary>
        /// Conservative axis-aligned overlap test against an arbitrary 3D
        /// box.
        /// </summary>
        public bool Overlaps(float minx, float miny, float minz,
                             float maxx, float maxy, float maxz)
        {
            if (!Valid) return true; // unknown bounds pass through (conservative)
            return MaxX >= minx && MinX <= maxx
                && MaxY >= miny && MinY <= maxy
                && MaxZ >= minz && MinZ <= maxz;
        }

        /// <summary>
        /// Ray-vs-AABB slab test.
        /// Returns true if the ray enters the box anywhere in [0, +inf).
        /// </summary>
        public bool RayHits(float ox, float oy, float oz,
                            float dx, float dy, float dz)
        {
            // Invalid bounds count as a hit so that picking never skips geometry whose extent is
            // unknown.
            if (!Valid) return true;
            float tmin = 0.0f;
            float tmax = float.MaxValue;

            if (!ClipAxis(ox, dx, MinX, MaxX, ref tmin, ref tmax)) return false;
            if (!ClipAxis(oy, dy, MinY, MaxY, ref tmin, ref tmax)) return false;
            if (!ClipAxis(oz, dz, MinZ, MaxZ, ref tmin, ref tmax)) return false;
            // Rejects a box lying wholly behind the origin; a box containing the origin gives tmin
            // 0 and tmax positive, so it hits.
            return tmax >= 0f;
        }

        private static bool ClipAxis(float origin, float dir,
                                     float min, float max,
                                     ref float tmin, ref float tmax)
        {
            const float eps = 1e-12f;
            // A near-zero direction makes the ray parallel to this slab, so it hits only if the
            // origin already lies between the planes; the division below would otherwise blow up
            // to infinity.
            if (dir > -eps && dir < eps)
            {
                return origin >= min && origin <= max;
            }
            float inv = 1.0f / dir;
            float t0 = (min - origin) * inv;
            float t1 = (max - origin) * inv;
            // A negative direction reaches the max plane first, so the pair is swapped to keep t0
            // as the entry distance.
            if (t0 > t1) { var swap = t0; t0 = t1; t1 = swap; }
            if (t0 > tmin) tmin = t0;
            if (t1 < tmax) tmax = t1;
            // The interval narrows on each axis; once entry passes exit there is no common point,
            // e.g. x gives [2,5] and y gives [6,8].
            return tmin <= tmax;
        }
    }

    /// <summary>
    /// One draw-batch: a set of triangle indices sharing a material, plus the
    /// per-owner mapping of those triangles.
    /// </summary>
    sealed class EnhancedArchSubmesh
    {
        public readonly EnhancedArchMaterial Material;

        /// <summary>Triangle indices (into the mesh index buffer) in this batch.</summary>
        public readonly List<int> Indices = new List<int>();

        /// <summary>
        /// Parallel list: TriangleOwners[k] is the owner for Indices[k].
        /// </summary>
        public readonly List<int> TriangleOwners = new List<int>();

        /// <summary>
        /// Owner -> world-space bounds of that owner's triangles that
        /// landed in this batch.
        /// </summary>
        public readonly Dictionary<int, EnhancedArchBounds> OwnerBounds =
            new Dictionary<int, EnhancedArchBounds>();

        public EnhancedArchBounds Bounds; // whole-submesh bounds

        public EnhancedArchSubmesh(EnhancedArchMaterial material)
        {
            Material = material;
        }
    }

    /// <summary>
    /// Edge key: a pair of vertex indices.
    /// </summary>
    struct EnhancedArchEdge
    {
        public int A, B;
        public EnhancedArchEdge(int a, int b) { A = a; B = b; }
    }
}
