/*
 * Lets one double field of the model's textures be read and written by 1-based index. A read
 * returns 0.0 when TextureStoreAccess.TryGet reports no texture. A write applies the setter to the
 * texture Ensure returns, then calls TextureStoreAccess.MarkDirty.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public sealed class TextureDouble1D
    {
        private readonly Func<StructuralTexture, double> _get;
        private readonly Action<StructuralTexture, double> _set;

        public TextureDouble1D(Func<StructuralTexture, double> get, Action<StructuralTexture, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return TextureStoreAccess.FacadeLength; }
        }

        public double this[int index]
        {
            get
            {
                StructuralTexture item;
                return TextureStoreAccess.TryGet(index, out item) ? _get(item) : 0.0;
            }
            set
            {
                _set(TextureStoreAccess.Ensure(index), value);
                TextureStoreAccess.MarkDirty();
            }
        }
    }
}
