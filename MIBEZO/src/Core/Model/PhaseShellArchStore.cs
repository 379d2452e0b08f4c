/*
 * Lets code that expects arrays of shell arch data read and write StructuralShellArchElement
 * objects held in the shared StructuralModelStore model. ShellArchStoreAccess holds the 1-based
 * lookup, the growth of the element collection, the index clamps and the per-field slot accessors;
 * the Int1D, Double2D, Int2D and Float2D facades wrap a get and a set delegate behind array-like
 * indexers and Length/GetLength. Reads never create elements and return 0 for an absent index,
 * while writes first grow the collection up to the index and then mark the store dirty. Point
 * indices are clamped into 0..49 before they reach any delegate.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class ShellArchStoreAccess
    {
        /// <summary>
        /// Number of point positions per element; ClampPoint keeps every point index inside 0..49.
        /// </summary>
        public const int PointSlots = 50;
        /// <summary>
        /// Upper bound used by ClampGroupIn, which allows 0..20 inclusive.
        /// </summary>
        public const int GroupInSlots = 20;

        public static bool TryGetShellArch(int oneBasedIndex, out StructuralShellArchElement shell)
        {
            shell = null;
            // Index 0 and negatives are rejected here so they never reach the collection.
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.ShellArchElements.TryGet(oneBasedIndex, out shell);
        }

        public static void EnsureShellArchCapacity(int count)
        {
            if (count <= 0) return;
            var col = StructuralModelStore.Instance.Model.ShellArchElements;
            // Adds one element per pass until Count reaches count; the collection hands the
            // factory an index, which is stored on the new element's Index.
            while (col.Count < count)
                col.Add(index => new StructuralShellArchElement { Index = index });
        }

        public static StructuralShellArchElement EnsureShellArch(int oneBasedIndex)
        {
            // Unlike TryGetShellArch, an invalid index throws, since a write needs a real element.
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureShellArchCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.ShellArchElements[oneBasedIndex];
        }

        internal static void ClearShellArch()
        {
            StructuralModelStore.Instance.Model.ShellArchElements.Clear();
            // The whole collection is emptied, so any cached Length read before this call is
            // stale.
            MarkDirty();
        }

        internal static void MarkDirty()
        {
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// At least Count + 1, so the highest 1-based index is below Length, as in an array with an
        /// unused slot 0; with no elements it is max(RequiredArrayLength(1), 1).
        /// </summary>
        internal static int FacadeLength => Math.Max(
            ModelLimits.RequiredArrayLength(Math.Max(1, StructuralModelStore.Instance.Model.ShellArchElements.Count)),
            StructuralModelStore.Instance.Model.ShellArchElements.Count + 1);

        /// <summary>
        /// For example -3 gives 0, 49 stays 49, and 50 or 120 give 49.
        /// </summary>
        internal static int ClampPoint(int index) => index < 0 ? 0 : (index >= PointSlots ? PointSlots - 1 : index);
        /// <summary>
        /// Keeps the value in 0..20; 20 itself is allowed, unlike ClampPoint, which caps at
        /// PointSlots - 1.
        /// </summary>
        internal static int ClampGroupIn(int index) => index < 0 ? 0 : (index > GroupInSlots ? GroupInSlots : index);

        /// <summary>
        /// Pads with zeros or trims from the end until the list holds exactly count items; count 0
        /// empties it, and a null list is created first.
        /// </summary>
        internal static void ResizeGroupIn(StructuralShellArchElement shell, int count)
        {
            if (shell.GroupInIndices == null)
                shell.GroupInIndices = new List<int>();

            while (shell.GroupInIndices.Count < count)
                shell.GroupInIndices.Add(0);
            while (shell.GroupInIndices.Count > count)
                shell.GroupInIndices.RemoveAt(shell.GroupInIndices.Count - 1);
        }

        internal static int GetGroupIn(StructuralShellArchElement shell, int slot)
        {
            // Slots are 1-based, so slot 1 reads list item 0; out-of-range slots and a missing
            // list both read as 0.
            if (slot < 1 || shell.GroupInIndices == null || slot > shell.GroupInIndices.Count)
                return 0;
            return shell.GroupInIndices[slot - 1];
        }

        internal static void SetGroupIn(StructuralShellArchElement shell, int slot, int value)
        {
            // Slot 0 and negatives are ignored rather than thrown on.
            if (slot < 1) return;
            if (shell.GroupInIndices == null)
                shell.GroupInIndices = new List<int>();
            // Grows with zeros as needed; setting slot 5 on an empty list adds five zeros and then
            // writes item 4.
            while (shell.GroupInIndices.Count < slot)
                shell.GroupInIndices.Add(0);
            shell.GroupInIndices[slot - 1] = value;
        }

        internal static double GetPointReal(StructuralShellArchElement shell, char axis, int point)
        {
            // Out-of-range point numbers are clamped, not rejected, so point 60 reads slot 49.
            int p = ClampPoint(point);
            if (p < 0 || p >= PointSlots) return 0;
            if (axis == 'X') return shell.PointXReal[p];
            if (axis == 'Y') return shell.PointYReal[p];
            // Any axis other than 'X' or 'Y' reads the Z array.
            return shell.PointZReal[p];
        }

        internal static void SetPointReal(StructuralShellArchElement shell, char axis, int point, double value)
        {
            int p = ClampPoint(point);
            if (p < 0 || p >= PointSlots) return;
            if (axis == 'X') shell.PointXReal[p] = value;
            else if (axis == 'Y') shell.PointYReal[p] = value;
            else shell.PointZReal[p] = value;
        }

        internal static int GetPointInt(StructuralShellArchElement shell, char which, int point)
        {
            int p = ClampPoint(point);
            if (p < 0 || p >= PointSlots) return 0;
            // Lowercase 'x' and 'y' select the 2D arrays, uppercase 'X' and 'Y' the 3D ones, and
            // 'S' the selection flags; any other character returns 0.
            switch (which)
            {
                case 'S': return shell.PointSelected[p];
                case 'x': return shell.PointX2d[p];
                case 'y': return shell.PointY2d[p];
                case 'X': return shell.PointX3d[p];
                case 'Y': return shell.PointY3d[p];
            }
            return 0;
        }

        internal static void SetPointInt(StructuralShellArchElement shell, char which, int point, int value)
        {
            int p = ClampPoint(point);
            if (p < 0 || p >= PointSlots) return;
            switch (which)
            {
                // Unknown selectors fall through the switch and write nothing.
                case 'S': shell.PointSelected[p] = value; break;
                case 'x': shell.PointX2d[p] = value; break;
                case 'y': shell.PointY2d[p] = value; break;
                case 'X': shell.PointX3d[p] = value; break;
                case 'Y': shell.PointY3d[p] = value; break;
            }
        }

        internal static float GetPointElev(StructuralShellArchElement shell, char axis, int point)
        {
            int p = ClampPoint(point);
            if (p < 0 || p >= PointSlots) return 0;
            // Only 'X' selects the X array; every other character reads Y.
            return axis == 'X' ? shell.PointXelev[p] : shell.PointYelev[p];
        }

        internal static void SetPointElev(StructuralShellArchElement shell, char axis, int point, float value)
        {
            int p = ClampPoint(point);
            if (p < 0 || p >= PointSlots) return;
            if (axis == 'X') shell.PointXelev[p] = value;
            else shell.PointYelev[p] = value;
        }
    }

    /// <summary>
    /// Exposes one int per shell arch element as if it were an int array indexed by element number.
    /// </summary>
    public sealed class ShellArchInt1D
    {
        private readonly Func<StructuralShellArchElement, int> _get;
        private readonly Action<StructuralShellArchElement, int> _set;

        public ShellArchInt1D(Func<StructuralShellArchElement, int> get, Action<StructuralShellArchElement, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => ShellArchStoreAccess.FacadeLength;

        public int this[int index]
        {
            get
            {
                StructuralShellArchElement shell;
                // A missing element reads as 0 without creating anything.
                return ShellArchStoreAccess.TryGetShellArch(index, out shell) ? _get(shell) : 0;
            }
            set
            {
                // Writing to index 10 while the collection holds 3 adds elements until Count is
                // 10, then applies the setter and marks the store dirty.
                _set(ShellArchStoreAccess.EnsureShellArch(index), value);
                ShellArchStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class ShellArchDouble2D
    {
        private readonly Func<StructuralShellArchElement, int, double> _get;
        private readonly Action<StructuralShellArchElement, int, double> _set;

        public ShellArchDouble2D(Func<StructuralShellArchElement, int, double> get, Action<StructuralShellArchElement, int, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => ShellArchStoreAccess.FacadeLength;

        /// <summary>
        /// Mimics Array.GetLength: dimension 0 is the element range, dimension 1 the 50 point
        /// slots, and any other dimension throws.
        /// </summary>
        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return ShellArchStoreAccess.PointSlots;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        public double this[int index, int point]
        {
            get
            {
                // The delegate always receives a clamped point in 0..49, so it never sees a
                // negative or too-large point index.
                int p = ShellArchStoreAccess.ClampPoint(point);
                StructuralShellArchElement shell;
                return ShellArchStoreAccess.TryGetShellArch(index, out shell) ? _get(shell, p) : 0;
            }
            set
            {
                int p = ShellArchStoreAccess.ClampPoint(point);
                _set(ShellArchStoreAccess.EnsureShellArch(index), p, value);
                ShellArchStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class ShellArchInt2D
    {
        private readonly Func<StructuralShellArchElement, int, int> _get;
        private readonly Action<StructuralShellArchElement, int, int> _set;
        private readonly int _secondaryLength;
        /// <summary>
        /// Optional clamp for the second index; a null argument becomes the identity, so the
        /// delegate gets the raw value.
        /// </summary>
        private readonly Func<int, int> _clamp;

        public ShellArchInt2D(Func<StructuralShellArchElement, int, int> get, Action<StructuralShellArchElement, int, int> set,
            int secondaryLength, Func<int, int> clamp)
        {
            _get = get;
            _set = set;
            _secondaryLength = secondaryLength;
            _clamp = clamp ?? (i => i);
        }

        public int Length => ShellArchStoreAccess.FacadeLength;

        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            // Reports the length passed to the constructor, which need not match the clamp in use.
            if (dimension == 1) return _secondaryLength;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        public int this[int index, int secondary]
        {
            get
            {
                int s = _clamp(secondary);
                StructuralShellArchElement shell;
                return ShellArchStoreAccess.TryGetShellArch(index, out shell) ? _get(shell, s) : 0;
            }
            set
            {
                int s = _clamp(secondary);
                _set(ShellArchStoreAccess.EnsureShellArch(index), s, value);
                ShellArchStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class ShellArchFloat2D
    {
        private readonly Func<StructuralShellArchElement, int, float> _get;
        private readonly Action<StructuralShellArchElement, int, float> _set;

        public ShellArchFloat2D(Func<StructuralShellArchElement, int, float> get, Action<StructuralShellArchElement, int, float> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => ShellArchStoreAccess.FacadeLength;

        public int GetLength(int dimension)
        {
            if (dimension == 0) return Length;
            if (dimension == 1) return ShellArchStoreAccess.PointSlots;
            throw new ArgumentOutOfRangeException(nameof(dimension));
        }

        public float this[int index, int point]
        {
            get
            {
                int p = ShellArchStoreAccess.ClampPoint(point);
                StructuralShellArchElement shell;
                return ShellArchStoreAccess.TryGetShellArch(index, out shell) ? _get(shell, p) : 0f;
            }
            set
            {
                // Same flow as the double facade: clamp the point, create the element if needed,
                // write, then mark dirty.
                int p = ShellArchStoreAccess.ClampPoint(point);
                _set(ShellArchStoreAccess.EnsureShellArch(index), p, value);
                ShellArchStoreAccess.MarkDirty();
            }
        }
    }



}
