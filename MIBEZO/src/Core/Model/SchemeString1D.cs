/*
 * Exposes one string field of the schemes as a 1-based array that never yields null. A missing
 * scheme or a null stored value reads as string.Empty, and a null write is stored as string.Empty.
 * Each write grows the scheme list as needed and marks the store dirty.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public sealed class SchemeString1D
    {
        private readonly Func<StructuralScheme, string> _get;
        private readonly Action<StructuralScheme, string> _set;

        public SchemeString1D(Func<StructuralScheme, string> get, Action<StructuralScheme, string> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return SchemeStoreAccess.FacadeLength; }
        }

        public string this[int index]
        {
            get
            {
                StructuralScheme item;
                return SchemeStoreAccess.TryGet(index, out item) ? (_get(item) ?? string.Empty) : string.Empty;
            }
            set
            {
                _set(SchemeStoreAccess.Ensure(index), value ?? string.Empty);
                SchemeStoreAccess.MarkDirty();
            }
        }
    }
}
