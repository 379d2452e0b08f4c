/*
 * Gives the model's joint plan points the same 1-based array view used for joint mesh nodes.
 * JointPlanStoreAccess finds, grows and clears the shared point collection. JointPlanInt1D and
 * JointPlanDouble1D each bind a getter and setter to one field of every point. Reads never add
 * points, while each write first grows the collection up to its index. No member here raises the
 * store's dirty flag.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class JointPlanStoreAccess
    {
        public static bool TryGet(int oneBasedIndex, out StructuralJointPlanPoint point)
        {
            point = null;
            // A non-positive index short-circuits to false and leaves point null.
            return oneBasedIndex > 0 && StructuralModelStore.Instance.Model.JointPlanPoints.TryGet(oneBasedIndex, out point);
        }

        public static void EnsureCapacity(int count)
        {
            if (count <= 0)
                return;

            IndexedEntityCollection<StructuralJointPlanPoint> items = StructuralModelStore.Instance.Model.JointPlanPoints;
            // Appends points one at a time, stamping each with the index the collection passes to
            // the factory. A count at or below Count adds nothing.
            while (items.Count < count)
                items.Add(index => new StructuralJointPlanPoint { Index = index });
        }

        public static StructuralJointPlanPoint Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException("oneBasedIndex");

            // Writing index 7 into a 3-point store therefore adds points 4 to 7 before point 7 is
            // returned.
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.JointPlanPoints[oneBasedIndex];
        }

        internal static void Clear()
        {
            StructuralModelStore.Instance.Model.JointPlanPoints.Clear();
        }

        internal static int FacadeLength
        {
            get
            {
                int reserved = ModelLimits.RequiredArrayLength(Math.Max(1, LegacyJointPlanAllocator.Capacity));
                // With 12 stored points, Count + 1 = 13 reaches index 12; a larger reserved figure
                // wins. Math.Max(1, ...) keeps the capacity passed in at 1 or more.
                return Math.Max(reserved, StructuralModelStore.Instance.Model.JointPlanPoints.Count + 1);
            }
        }
    }

    public sealed class JointPlanInt1D
    {
        private readonly Func<StructuralJointPlanPoint, int> _get;
        private readonly Action<StructuralJointPlanPoint, int> _set;

        public JointPlanInt1D(Func<StructuralJointPlanPoint, int> get, Action<StructuralJointPlanPoint, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return JointPlanStoreAccess.FacadeLength; }
        }

        public int this[int index]
        {
            get
            {
                StructuralJointPlanPoint point;
                // Missing points read as 0 and are not created, so reading never changes Length.
                return JointPlanStoreAccess.TryGet(index, out point) ? _get(point) : 0;
            }
            set { _set(JointPlanStoreAccess.Ensure(index), value); }
        }
    }

    public sealed class JointPlanDouble1D
    {
        private readonly Func<StructuralJointPlanPoint, double> _get;
        private readonly Action<StructuralJointPlanPoint, double> _set;

        public JointPlanDouble1D(Func<StructuralJointPlanPoint, double> get, Action<StructuralJointPlanPoint, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return JointPlanStoreAccess.FacadeLength; }
        }

        public double this[int index]
        {
            get
            {
                StructuralJointPlanPoint point;
                return JointPlanStoreAccess.TryGet(index, out point) ? _get(point) : 0.0;
            }
            set { _set(JointPlanStoreAccess.Ensure(index), value); }
        }
    }
}
