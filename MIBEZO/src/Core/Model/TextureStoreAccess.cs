/*
 * Keeps texture records and their pixel rasters in the shared model and exposes the pixels through
 * a three-index byte accessor. TexturePixelByte3D takes a zero-based texture number, which maps to
 * store index number + 1, and a delegate that picks one byte plane of the raster. Reads never
 * create textures or grow rasters, and they return 0 for anything out of range. Writes create the
 * texture entry, grow its raster to cover the pixel, store the byte and mark the store dirty.
 * Texture numbers outside 0 to 99 are ignored on both paths.
 */
using MIBEZO.Classes;
using System;

namespace MIBEZO.Core.Model
{
    public static class TextureStoreAccess
    {
        public static bool TryGet(int oneBasedIndex, out StructuralTexture texture)
        {
            texture = null;
            return oneBasedIndex > 0 && StructuralModelStore.Instance.Model.Textures.TryGet(oneBasedIndex, out texture);
        }

        public static void EnsureCapacity(int count)
        {
            var coll = StructuralModelStore.Instance.Model.Textures;
            while (coll.Count < count) coll.Add(index => new StructuralTexture { Index = index });
        }

        public static StructuralTexture Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.Textures[oneBasedIndex];
        }

        /// <summary>Reports the facade length as store count + 1, but at least 100.</summary>
        internal static int FacadeLength => Math.Max(100, StructuralModelStore.Instance.Model.Textures.Count + 1);

        internal static void MarkDirty() => StructuralModelStore.Instance.MarkDirty();

        /// <summary>
        /// A null texture is ignored; growth is left to the raster's own EnsureCapacity.
        /// </summary>
        public static void EnsureRasterCapacity(StructuralTexture texture, int width, int height)
        {
            if (texture == null) return;
            texture.Raster.EnsureCapacity(width, height);
        }
    }

    /// <summary>
    /// Indexing helpers for the <c>textImagesPixels[g][x, y]</c> 3-D pattern (g = texture index, x / y = pixel).
    /// Out-of-range or unregistered combinations read as 0 and do not auto-extend on read; writes extend the raster.
    /// </summary>
    public static class TextImagesPixelsStoreAccess
    {
        public static void EnsureRasterCapacity(int zeroBasedTextureIndex, int width, int height)
        {
            // Texture number 0 maps to store index 1. Ensure creates the texture entry and any
            // missing lower entries.
            if (zeroBasedTextureIndex < 0 || zeroBasedTextureIndex >= 100) return;
            TextureStoreAccess.EnsureRasterCapacity(TextureStoreAccess.Ensure(zeroBasedTextureIndex + 1), width, height);
        }

        internal static bool TryGetRaster(int zeroBasedTextureIndex, out StructuralTextureRaster raster)
        {
            raster = null;
            // The raster is assigned inside the condition, so the result is true only when the
            // texture exists and its Raster is not null.
            return zeroBasedTextureIndex >= 0
                && TextureStoreAccess.TryGet(zeroBasedTextureIndex + 1, out var t)
                && (raster = t.Raster) != null;
        }
    }

    /// <summary>
    /// 3-D indexer over <see cref="StructuralTextureRaster"/> pixel planes, used by call sites that
    /// read/write <c>textImagesPixels[g][x, y]</c>.
    /// </summary>
    public sealed class TexturePixelByte3D
    {
        private readonly Func<StructuralTextureRaster, byte[,]> _plane;

        public TexturePixelByte3D(Func<StructuralTextureRaster, byte[,]> plane) => _plane = plane;

        public byte this[int textureNo, int x, int y]
        {
            get
            {
                // The range check comes before any store lookup, so reading texture 100 or higher
                // returns 0 without touching the model.
                if (textureNo < 0 || textureNo >= 100) return 0;
                if (!TextImagesPixelsStoreAccess.TryGetRaster(textureNo, out var raster)) return 0;
                var plane = _plane(raster);
                // Bounds are checked against the raster's PixelWidth and PixelHeight, and a null
                // plane also reads as 0.
                if (plane == null || x < 0 || y < 0 || x >= raster.PixelWidth || y >= raster.PixelHeight) return 0;
                return plane[x, y];
            }
            set
            {
                if (textureNo < 0 || textureNo >= 100) return;
                // Requests at least x + 1 by y + 1 pixels so that the pixel at (x, y) fits.
                // Example: writing (9, 4) asks for a raster of at least 10 by 5.
                TextImagesPixelsStoreAccess.EnsureRasterCapacity(textureNo, x + 1, y + 1);
                // The raster is fetched again after growth, because EnsureRasterCapacity does not
                // return it.
                if (!TextImagesPixelsStoreAccess.TryGetRaster(textureNo, out var raster)) return;
                _plane(raster)[x, y] = value;
                TextureStoreAccess.MarkDirty();
            }
        }
    }
}
