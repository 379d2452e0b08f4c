/*
 * Gives the model's shell mesh elements a 1-based, array-like surface. ShellMeshStoreAccess looks
 * up, grows, clears and sizes the element collection. ShellMeshInt1D binds one int field per
 * element, and ShellMeshInt2D adds a second, zero-based joint index limited to JointSlots
 * positions. Reads never create elements and fall back to 0, while writes create missing elements
 * up to the index first. No member here marks the store dirty.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class ShellMeshStoreAccess
    {
        /// <summary>
        /// Number of joint positions per element. The 2D view reports it as its second dimension
        /// and clamps joint indices into it.
        /// </summary>
        public const int JointSlots = 20;

        public static bool TryGet(int oneBasedIndex, out StructuralShellMeshElement element)
        {
            element = null;
            return oneBasedIndex > 0 && StructuralModelStore.Instance.Model.ShellMeshElements.TryGet(oneBasedIndex, out element);
        }

        public static void EnsureCapacity(int count)
        {
            if (count <= 0)
                return;

            IndexedEntityCollection<StructuralShellMeshElement> items = StructuralModelStore.Instance.Model.ShellMeshElements;
            while (items.Count < count)
                items.Add(index => new StructuralShellMeshElement { Index = index });
        }

        public static StructuralShellMeshElement Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException("oneBasedIndex");

            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.ShellMeshElements[oneBasedIndex];
        }

        internal static void Clear()
        {
            StructuralModelStore.Instance.Model.ShellMeshElements.Clear();
        }

        internal static int FacadeLength
        {
            get
            {
                int reserved = ModelLimits.RequiredArrayLength(Math.Max(1, LegacyShellMeshAllocator.Capacity));
                // For example, 8 elements give Count + 1 = 9, unless the reserved length from the
                // allocator capacity is larger.
                return Math.Max(reserved, StructuralModelStore.Instance.Model.ShellMeshElements.Count + 1);
            }
        }

        /// <summary>
        /// Clamps instead of throwing: -3 becomes 0, 25 becomes 19 and 7 stays 7, so an
        /// out-of-range joint silently hits the first or last slot.
        /// </summary>
        internal static int ClampJoint(int index)
        {
            if (index < 0)
                return 0;
            if (index >= JointSlots)
                return JointSlots - 1;
            return index;
        }
    }

    public sealed class ShellMeshInt1D
    {
        private readonly Func<StructuralShellMeshElement, int> _get;
        private readonly Action<StructuralShellMeshElement, int> _set;

        public ShellMeshInt1D(Func<StructuralShellMeshElement, int> get, Action<StructuralShellMeshElement, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return ShellMeshStoreAccess.FacadeLength; }
        }

        public int this[int index]
        {
            get
            {
                StructuralShellMeshElement element;
                return ShellMeshStoreAccess.TryGet(index, out element) ? _get(element) : 0;
            }
            set { _set(ShellMeshStoreAccess.Ensure(index), value); }
        }
    }

    public sealed class ShellMeshInt2D
    {
        private readonly Func<StructuralShellMeshElement, int, int> _get;
        private readonly Action<StructuralShellMeshElement, int, int> _set;

        public ShellMeshInt2D(Func<StructuralShellMeshElement, int, int> get, Action<StructuralShellMeshElement, int, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return ShellMeshStoreAccess.FacadeLength; }
        }

        /// <summary>
        /// Answers like Array.GetLength on an [element, joint] array: dimension 0 is the element
        /// length, 1 is JointSlots (20), and any other value throws.
        /// </summary>
        public int GetLength(int dimension)
        {
            if (dimension == 0)
                return Length;
            if (dimension == 1)
                return ShellMeshStoreAccess.JointSlots;
            throw new ArgumentOutOfRangeException("dimension");
        }

        public int this[int index, int joint]
        {
            get
            {
                // The joint is clamped before the lookup, so reading joint 30 of element 4 returns
                // slot 19's value.
                int j = ShellMeshStoreAccess.ClampJoint(joint);
                StructuralShellMeshElement element;
                return ShellMeshStoreAccess.TryGet(index, out element) ? _get(element, j) : 0;
            }
            set
            {
                int j = ShellMeshStoreAccess.ClampJoint(joint);
                // Ensure throws for index 0 or below. Otherwise the element exists before the
                // clamped slot is written.
                _set(ShellMeshStoreAccess.Ensure(index), j, value);
            }
        }
    }
}
