/*
 * Exposes per-wall, per-layer values of architectural wall sections through two-index indexers
 * shaped like rectangular arrays, in string, int and double variants. Each view holds a getter and
 * setter delegate supplied by its creator, so the same class can serve any field. Every access
 * goes through ArchWallStoreAccess. The layer is passed through ClampLayer. Reads look the wall up
 * without creating it and fall back to an empty string or zero. Writes create the wall on demand,
 * store the value and then mark the store dirty.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Layer-indexed views over the architectural wall sections.
    /// </summary>
    public sealed class ArchWallString2D
    {
        /// <summary>
        /// Reads one layer's value from a section; the view itself names no field, so which
        /// property is exposed depends entirely on this delegate.
        /// </summary>
        private readonly Func<StructuralArchWallSection, int, string> _get;
        private readonly Action<StructuralArchWallSection, int, string> _set;

        public ArchWallString2D(Func<StructuralArchWallSection, int, string> get, Action<StructuralArchWallSection, int, string> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => ArchWallStoreAccess.FacadeLength;

        /// <summary>
        /// Mirrors Array.GetLength so code written against a [walls, layers] array keeps working:
        /// dimension 0 follows FacadeLength, dimension 1 is fixed at 100, and any other dimension
        /// throws.
        /// </summary>
        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return 100;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        public string this[int index, int layer]
        {
            get
            {
                // The layer goes through ClampLayer first, so the delegate receives the clamped
                // value rather than the caller's raw argument.
                int ly = ArchWallStoreAccess.ClampLayer(layer);
                StructuralArchWallSection w;
                // A missing wall and a null stored string both read as an empty string, and
                // reading never creates a section.
                return ArchWallStoreAccess.TryGetArchWall(index, out w) ? _get(w, ly) ?? "" : "";
            }
            set
            {
                int ly = ArchWallStoreAccess.ClampLayer(layer);
                // Writing is what creates the section: EnsureArchWall is used here instead of the
                // getter's TryGetArchWall, and a null value is stored as an empty string.
                var w = ArchWallStoreAccess.EnsureArchWall(index);
                _set(w, ly, value ?? "");
                // Every write marks the store dirty, even when the new value equals the old one.
                ArchWallStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class ArchWallInt2D
    {
        private readonly Func<StructuralArchWallSection, int, int> _get;
        private readonly Action<StructuralArchWallSection, int, int> _set;

        public ArchWallInt2D(Func<StructuralArchWallSection, int, int> get, Action<StructuralArchWallSection, int, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => ArchWallStoreAccess.FacadeLength;

        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return 100;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        public int this[int index, int layer]
        {
            get
            {
                int ly = ArchWallStoreAccess.ClampLayer(layer);
                // A missing wall reads as 0 and is not created by the read.
                return ArchWallStoreAccess.TryGetArchWall(index, out var w) ? _get(w, ly) : 0;
            }
            set
            {
                int ly = ArchWallStoreAccess.ClampLayer(layer);
                // As in the string view, the write creates the wall if needed before the setter
                // runs, then marks the store dirty.
                _set(ArchWallStoreAccess.EnsureArchWall(index), ly, value);
                ArchWallStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class ArchWallDouble2D
    {
        private readonly Func<StructuralArchWallSection, int, double> _get;
        private readonly Action<StructuralArchWallSection, int, double> _set;

        public ArchWallDouble2D(Func<StructuralArchWallSection, int, double> get, Action<StructuralArchWallSection, int, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => ArchWallStoreAccess.FacadeLength;

        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return 100;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        public double this[int index, int layer]
        {
            get
            {
                int ly = ArchWallStoreAccess.ClampLayer(layer);
                // A missing wall reads as 0.0 and is not created by the read.
                return ArchWallStoreAccess.TryGetArchWall(index, out var w) ? _get(w, ly) : 0.0;
            }
            set
            {
                int ly = ArchWallStoreAccess.ClampLayer(layer);
                _set(ArchWallStoreAccess.EnsureArchWall(index), ly, value);
                ArchWallStoreAccess.MarkDirty();
            }
        }
    }
}
