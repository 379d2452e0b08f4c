/*
 * Int counterpart of the joint mesh double view. Reading index 0 or below, or past the last node,
 * returns 0. Writing there calls Ensure, which throws for index 0 or below and otherwise adds
 * default nodes up to the index.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public sealed class JointMeshInt1D
    {
        private readonly Func<StructuralJointMeshNode, int> _get;
        private readonly Action<StructuralJointMeshNode, int> _set;

        public JointMeshInt1D(Func<StructuralJointMeshNode, int> get, Action<StructuralJointMeshNode, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return JointMeshStoreAccess.FacadeLength; }
        }

        public int this[int index]
        {
            get
            {
                StructuralJointMeshNode node;
                return JointMeshStoreAccess.TryGet(index, out node) ? _get(node) : 0;
            }
            set { _set(JointMeshStoreAccess.Ensure(index), value); }
        }
    }
}
