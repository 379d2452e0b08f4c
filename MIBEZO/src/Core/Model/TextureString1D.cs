using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Exposes one string field of the textures by 1-based index and never returns null. An absent
    /// texture or a null stored value reads as string.Empty, and null is written as string.Empty.
    /// Every write goes through TextureStoreAccess.Ensure and then MarkDirty.
    /// </summary>
    public sealed class TextureString1D
    {
        private readonly Func<StructuralTexture, string> _get;
        private readonly Action<StructuralTexture, string> _set;

        public TextureString1D(Func<StructuralTexture, string> get, Action<StructuralTexture, string> set)
        {
            _get = get;
            _set = set;
        }

        public int Length
        {
            get { return TextureStoreAccess.FacadeLength; }
        }

        public string this[int index]
        {
            get
            {
                StructuralTexture item;
                return TextureStoreAccess.TryGet(index, out item) ? (_get(item) ?? string.Empty) : string.Empty;
            }
            set
            {
                _set(TextureStoreAccess.Ensure(index), value ?? string.Empty);
                TextureStoreAccess.MarkDirty();
            }
        }
    }
}
