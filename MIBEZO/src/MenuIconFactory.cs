using System.Drawing;

namespace MIBEZO
{
    /// <summary>
    /// Runtime-drawn menu icons. Results are cached per (kind, size) so each
    /// icon is drawn only once.
    /// </summary>
    internal static partial class MenuIconFactory
    {
        /// <summary>Returns the cached icon for a kind+size, drawing it once.</summary>
        internal static Image Get(MenuIconKind kind, int size)
        {
            // Sizes below 16 are raised to 16, so every smaller request shares the 16-pixel entry
            // and the same cached image instance.
            if (size < 16) size = 16;
            string key = kind.ToString() + ":" + size;
            Image img;
            // Lookup then Add on a shared cache assumes single-threaded access.
            if (!Cache.TryGetValue(key, out img))
            {
                img = Create(kind, size);
                Cache.Add(key, img);
            }
            return img;
        }

        /// <summary>
        /// Cache-aware variant of <see cref="CreateFileTransfer(string,bool,int)"/>.
        /// The label/direction pair is part of the key.
        /// </summary>
        internal static Image GetFileTransfer(string label, bool inbound, int size)
        {
            if (size < 16) size = 16;
            if (string.IsNullOrEmpty(label)) label = "FILE";
            // The "FT:" prefix keeps file-transfer keys apart from kind keys. An empty label has
            // already become "FILE", so "" and "FILE" share one entry.
            string key = "FT:" + label + (inbound ? ":in" : ":out") + ":" + size;
            Image img;
            if (!Cache.TryGetValue(key, out img))
            {
                img = CreateFileTransfer(label, inbound, size);
                Cache.Add(key, img);
            }
            return img;
        }
    }
}
