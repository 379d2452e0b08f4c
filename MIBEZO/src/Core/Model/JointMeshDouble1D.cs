/*
 * Exposes one double field of every joint mesh node as a 1-based array. A read at an index with no
 * node gives 0.0 and creates nothing. A write calls Ensure, which first grows the node store up to
 * that index.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public sealed class JointMeshDouble1D
    {
        private readonly Func<StructuralJointMeshNode, double> _get;
        private readonly Action<StructuralJointMeshNode, double> _set;

        public JointMeshDouble1D(Func<StructuralJointMeshNode, double> get, Action<StructuralJointMeshNode, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return JointMeshStoreAccess.FacadeLength; }
        }

        public double this[int index]
        {
            get
            {
                StructuralJointMeshNode node;
                return JointMeshStoreAccess.TryGet(index, out node) ? _get(node) : 0.0;
            }
            set { _set(JointMeshStoreAccess.Ensure(index), value); }
        }
    }
}
