/*
 * Lets one double field of the model's schemes be read and written as a 1-based array. A read at a
 * missing or non-positive index gives 0.0. A write grows the scheme list through
 * SchemeStoreAccess.Ensure, calls the setter, then marks the store dirty.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public sealed class SchemeDouble1D
    {
        private readonly Func<StructuralScheme, double> _get;
        private readonly Action<StructuralScheme, double> _set;

        public SchemeDouble1D(Func<StructuralScheme, double> get, Action<StructuralScheme, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return SchemeStoreAccess.FacadeLength; }
        }

        public double this[int index]
        {
            get
            {
                StructuralScheme item;
                return SchemeStoreAccess.TryGet(index, out item) ? _get(item) : 0.0;
            }
            set
            {
                _set(SchemeStoreAccess.Ensure(index), value);
                SchemeStoreAccess.MarkDirty();
            }
        }
    }
}
