/*
 * Reads and writes one int field of the Raster object held by each texture, found by the texture's
 * 1-based index. A missing texture reads as 0, and a write reaches the Raster of the texture
 * Ensure returns before marking the store dirty. Length comes from the texture list, so this view
 * reports the same size as the texture views.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public sealed class TextureRasterInt1D
    {
        private readonly Func<StructuralTextureRaster, int> _get;
        private readonly Action<StructuralTextureRaster, int> _set;

        public TextureRasterInt1D(Func<StructuralTextureRaster, int> get, Action<StructuralTextureRaster, int> set)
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
                return TextureStoreAccess.TryGet(index, out item)
                    ? _get(item.Raster)
                    : 0;
            }
            set
            {
                _set(TextureStoreAccess.Ensure(index).Raster, value);
                TextureStoreAccess.MarkDirty();
            }
        }
    }
}
