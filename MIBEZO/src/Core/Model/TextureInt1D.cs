/*
 * Int view over one texture field, indexed from 1. Reads return 0 when TextureStoreAccess.TryGet
 * finds nothing. Each write goes to the texture from TextureStoreAccess.Ensure and is followed by
 * MarkDirty. Length is the shared TextureStoreAccess.FacadeLength.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public sealed class TextureInt1D
    {
        private readonly Func<StructuralTexture, int> _get;
        private readonly Action<StructuralTexture, int> _set;

        public TextureInt1D(Func<StructuralTexture, int> get, Action<StructuralTexture, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return TextureStoreAccess.FacadeLength; }
        }

        public int this[int index]
        {
            get
            {
                StructuralTexture item;
                return TextureStoreAccess.TryGet(index, out item) ? _get(item) : 0;
            }
            set
            {
                _set(TextureStoreAccess.Ensure(index), value);
                TextureStoreAccess.MarkDirty();
            }
        }
    }
}
