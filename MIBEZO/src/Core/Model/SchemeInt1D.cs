/*
 * Int counterpart of the scheme double view. Reads return 0 when SchemeStoreAccess.TryGet finds no
 * scheme. Each write first creates any missing schemes up to the index, then applies the setter
 * and flags the store dirty.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public sealed class SchemeInt1D
    {
        private readonly Func<StructuralScheme, int> _get;
        private readonly Action<StructuralScheme, int> _set;

        public SchemeInt1D(Func<StructuralScheme, int> get, Action<StructuralScheme, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return SchemeStoreAccess.FacadeLength; }
        }

        public int this[int index]
        {
            get
            {
                StructuralScheme item;
                return SchemeStoreAccess.TryGet(index, out item) ? _get(item) : 0;
            }
            set
            {
                _set(SchemeStoreAccess.Ensure(index), value);
                SchemeStoreAccess.MarkDirty();
            }
        }
    }
}
