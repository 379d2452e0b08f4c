/*
 * Wraps the model's joint mesh node collection with 1-based lookup, growth on demand and an array
 * length for the JointMesh*1D wrappers. Every member acts on the single
 * StructuralModelStore.Instance model, so growth through one wrapper is seen by all the others.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class JointMeshStoreAccess
    {
        public static bool TryGet(int oneBasedIndex, out StructuralJointMeshNode node)
        {
            node = null;
            // The index check runs first, so a zero or negative index returns false without asking
            // the collection.
            return oneBasedIndex > 0 && StructuralModelStore.Instance.Model.JointMeshNodes.TryGet(oneBasedIndex, out node);
        }

        public static void EnsureCapacity(int count)
        {
            if (count <= 0)
                return;

            var nodes = StructuralModelStore.Instance.Model.JointMeshNodes;
            while (nodes.Count < count)
                nodes.Add(index => new StructuralJointMeshNode { Index = index });
        }

        public static StructuralJointMeshNode Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0)
                throw new ArgumentOutOfRangeException("oneBasedIndex");

            // Growing first means writing index 7 into a 3-node store adds nodes 4 to 7 before
            // node 7 is returned.
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.JointMeshNodes[oneBasedIndex];
        }

        internal static void Clear()
        {
            StructuralModelStore.Instance.Model.JointMeshNodes.Clear();
        }

        public static void ClearInGlobal()
        {
            // Sets InGlobal to 0 on each stored node and leaves the node count unchanged.
            foreach (StructuralJointMeshNode node in StructuralModelStore.Instance.Model.JointMeshNodes)
                node.InGlobal = 0;
        }

        internal static int FacadeLength
        {
            get
            {
                int reserved = ModelLimits.RequiredArrayLength(Math.Max(1, LegacyJointMeshAllocator.Capacity));
                // Count + 1 is the length a 1-based array needs to reach index Count. For example,
                // 40 nodes give 41 unless the reserved length is larger.
                return Math.Max(reserved, StructuralModelStore.Instance.Model.JointMeshNodes.Count + 1);
            }
        }
    }
}
