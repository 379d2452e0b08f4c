/*
 * Maps the model's joint section points onto 1-based, array-like wrappers. JointSecStoreAccess
 * looks up, grows and clears the JointSecPoints collection. The Int, Double and Float wrapper
 * classes each bind one getter and setter to that collection. Reads fall back to the type's zero
 * when a point is absent, and writes create every missing point up to the written index before
 * calling the setter. All three wrappers share one FacadeLength, so growth through any of them
 * lengthens the others.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>Отдельный пул от <see cref="JointPlanStoreAccess"/>.</summary>
    public static class JointSecStoreAccess
    {
        public static bool TryGet(int oneBasedIndex, out StructuralJointSecPoint point)
        {
            point = null;
            // Zero and negative indices fail before the collection is asked.
            return oneBasedIndex > 0 && StructuralModelStore.Instance.Model.JointSecPoints.TryGet(oneBasedIndex, out point);
        }

        public static void EnsureCapacity(int count)
        {
            if (count <= 0)
                return;

            IndexedEntityCollection<StructuralJointSecPoint> items = StructuralModelStore.Instance.Model.JointSecPoints;
            // Adds one default point per pass, stamped with the factory's index argument. Nothing
            // is added when Count already meets count.
            while (items.Count < count)
                items.Add(index => new StructuralJointSecPoint { Index = index });
        }

        public static StructuralJointSecPoint Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException("oneBasedIndex");

            // For example, Ensure(5) on a 2-point store appends points 3, 4 and 5, then returns
            // point 5.
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.JointSecPoints[oneBasedIndex];
        }

        internal static void Clear()
        {
            StructuralModelStore.Instance.Model.JointSecPoints.Clear();
        }

        internal static int FacadeLength
        {
            get
            {
                int reserved = ModelLimits.RequiredArrayLength(Math.Max(1, LegacyJointSecAllocator.Capacity));
                // Length is the larger of the reserved size and Count + 1. With 30 points and a
                // smaller reserve it is 31, enough for 1-based indices 1 through 30.
                return Math.Max(reserved, StructuralModelStore.Instance.Model.JointSecPoints.Count + 1);
            }
        }
    }

    public sealed class JointSecInt1D
    {
        private readonly Func<StructuralJointSecPoint, int> _get;
        private readonly Action<StructuralJointSecPoint, int> _set;

        public JointSecInt1D(Func<StructuralJointSecPoint, int> get, Action<StructuralJointSecPoint, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return JointSecStoreAccess.FacadeLength; }
        }

        public int this[int index]
        {
            get
            {
                StructuralJointSecPoint point;
                // An absent or non-positive index reads as 0 and adds nothing.
                return JointSecStoreAccess.TryGet(index, out point) ? _get(point) : 0;
            }
            set { _set(JointSecStoreAccess.Ensure(index), value); }
        }
    }

    public sealed class JointSecDouble1D
    {
        private readonly Func<StructuralJointSecPoint, double> _get;
        private readonly Action<StructuralJointSecPoint, double> _set;

        public JointSecDouble1D(Func<StructuralJointSecPoint, double> get, Action<StructuralJointSecPoint, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return JointSecStoreAccess.FacadeLength; }
        }

        public double this[int index]
        {
            get
            {
                StructuralJointSecPoint point;
                return JointSecStoreAccess.TryGet(index, out point) ? _get(point) : 0.0;
            }
            // The setter throws ArgumentOutOfRangeException for index 0 or below because Ensure
            // rejects it, while the getter at such an index just returns 0.0.
            set { _set(JointSecStoreAccess.Ensure(index), value); }
        }
    }

    public sealed class JointSecFloat1D
    {
        private readonly Func<StructuralJointSecPoint, float> _get;
        private readonly Action<StructuralJointSecPoint, float> _set;

        public JointSecFloat1D(Func<StructuralJointSecPoint, float> get, Action<StructuralJointSecPoint, float> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return JointSecStoreAccess.FacadeLength; }
        }

        public float this[int index]
        {
            get
            {
                StructuralJointSecPoint point;
                // A missing point reads as 0f, as in the int and double wrappers.
                return JointSecStoreAccess.TryGet(index, out point) ? _get(point) : 0f;
            }
            set { _set(JointSecStoreAccess.Ensure(index), value); }
        }
    }
}
