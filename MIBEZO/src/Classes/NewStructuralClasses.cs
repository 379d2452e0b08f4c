/*
 * Plain model records for structural groups, layers, display levels, textures, schemes and
 * section-designer shapes; only the texture raster has behaviour. StructuralTexture holds one
 * draft record and one raster buffer, both created with it and never replaced.
 * StructuralTextureRaster grows its four channel arrays together through EnsureCapacity and drops
 * them together through Clear, so PixelWidth and PixelHeight always describe all four arrays at
 * once. The section-designer classes allocate fixed-length coordinate arrays that cannot be
 * reassigned, so callers fill them element by element.
 */
using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralGroup : IStructuralEntity
    {
        #region Fields

        public int Index { get; set; }

        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// A new group starts with colour components R=255, G=255, B=0; ColorB has no initializer
        /// and takes the int default.
        /// </summary>
        public int ColorR { get; set; } = 255;
        public int ColorG { get; set; } = 255;
        public int ColorB { get; set; }

        #endregion
    }
    public class StructuralLayer : IStructuralEntity
    {
        #region Fields

        public int Index { get; set; }

        public string Name { get; set; } = string.Empty;
        public string ColorName { get; set; } = string.Empty;
        /// <summary>
        /// Layers start visible and enabled, while the colour components and Transparency start at
        /// zero.
        /// </summary>
        public int ColorR { get; set; }
        public int ColorG { get; set; }
        public int ColorB { get; set; }
        public int Transparency { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;

        #endregion
    }
    public class StructuralDisplayLevel : IStructuralEntity
    {
        #region Fields

        public int Index { get; set; }

        public string Name { get; set; } = string.Empty;
        public double Level { get; set; }
        /// <summary>
        /// Visible is an int here, unlike the bool on StructuralLayer, so code reading it compares
        /// numbers rather than testing a flag.
        /// </summary>
        public int Visible { get; set; }

        #endregion
    }

    public class StructuralTextureDraft
    {
        #region Fields

        public string Name { get; set; } = string.Empty;

        public string Source { get; set; } = string.Empty;
        public double Width { get; set; }

        public double Height { get; set; }

        public int WidthPix { get; set; }

        public int HeightPix { get; set; }

        #endregion
    }

    public class StructuralTextureRaster
    {
        #region Properties

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        /// <summary>
        /// Each channel is indexed [x, y] with x below PixelWidth and y below PixelHeight; all four
        /// are null until the first EnsureCapacity that allocates, and again after Clear.
        /// </summary>
        public byte[,] Alpha { get; private set; }

        public byte[,] Blue { get; private set; }

        public byte[,] Green { get; private set; }

        public byte[,] Red { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Grows the buffers to at least the requested size, capped at 1040 per axis, keeping
        /// existing pixels; it never shrinks them. Example: at 100x50, a request for 80x2000 is
        /// capped to 80x1040 and the buffers become 100x1040, with the old 100x50 block copied and
        /// every new cell zero.
        /// </summary>
        public void EnsureCapacity(int width, int height)
        {
            // A zero or negative dimension leaves the buffers untouched, even when none exist yet.
            if (width <= 0 || height <= 0)
                return;
            width = Math.Min(width, 1040);
            height = Math.Min(height, 1040);
            // Alpha is tested on behalf of all four channels because they are always assigned
            // together; if it already covers the capped request nothing is reallocated.
            if (Alpha != null && PixelWidth >= width && PixelHeight >= height)
                return;

            // Taking the larger value per axis keeps a dimension that already exceeds the request,
            // so growing one axis never truncates the other.
            var newWidth = Math.Max(PixelWidth, width);
            var newHeight = Math.Max(PixelHeight, height);
            Alpha = Grow(Alpha, PixelWidth, PixelHeight, newWidth, newHeight);
            Blue  = Grow(Blue, PixelWidth, PixelHeight, newWidth, newHeight);
            Green = Grow(Green, PixelWidth, PixelHeight, newWidth, newHeight);
            Red   = Grow(Red, PixelWidth, PixelHeight, newWidth, newHeight);
            // The sizes change only after all four channels are reallocated, because each Grow
            // call reads the old sizes to know how much to copy.
            PixelWidth = newWidth;
            PixelHeight = newHeight;
        }

        /// <summary>
        /// Releases all four channels and zeroes the sizes, so the next EnsureCapacity allocates
        /// fresh zero-filled arrays.
        /// </summary>
        public void Clear()
        {
            Alpha = Red = Green = Blue = null;
            PixelWidth = PixelHeight = 0;
        }

        /// <summary>
        /// Allocates a zero-filled array of the new size and copies the overlapping [x, y] region
        /// from source; a null source yields an all-zero array, which is how the first allocation
        /// happens.
        /// </summary>
        private static byte[,] Grow(byte[,] source, int oldWidth, int oldHeight, int newWidth, int newHeight)
        {
            var grown = new byte[newWidth, newHeight];
            if (source == null)
                return grown;

            var copyWidth = Math.Min(oldWidth, newWidth);
            var copyHeight = Math.Min(oldHeight, newHeight);
            for (var y = 0; y < copyHeight; y++)
            {
                for (var x = 0; x < copyWidth; x++)
                    grown[x, y] = source[x, y];
            }
            return grown;
        }

        #endregion
    }

    /// <summary>
    /// Model texture with its draft settings in <see cref="Draft"/> and its pixels in <see cref="Raster"/>.
    /// </summary>
    public class StructuralTexture : IStructuralEntity
    {
        #region Instance fields

        /// <summary>
        /// Created with the texture and exposed read-only; its Name, Source and size values are
        /// separate from those declared on this class, and nothing here copies between them.
        /// </summary>
        public StructuralTextureDraft Draft { get; } = new StructuralTextureDraft();

        /// <summary>
        /// Per-pixel ARGB buffers.
        /// </summary>
        public StructuralTextureRaster Raster { get; } = new StructuralTextureRaster();

        #endregion

        #region Properties
        public int Index { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Source { get; set; } = string.Empty;
        public double Width { get; set; }
        public double Height { get; set; }
        public int WidthPix { get; set; }
        public int HeightPix { get; set; }

        #endregion
    }

    public class StructuralScheme : IStructuralEntity
    {
        #region Fields

        public int Index { get; set; }
        public int Type { get; set; }
        public double ZorLevelValue { get; set; }
        public int Style { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Direction { get; set; } = string.Empty;
        public string DirectionReal { get; set; } = string.Empty;

        #endregion
    }

    public class StructuralSectionDesignerCircleBar
    {
        #region Properties
        public int InCircleShape { get; set; }
        public double Diameter { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public int BarsNumbers { get; set; }
        public int DR { get; set; }
        public int TieDiameter { get; set; }
        public double TieSpacing { get; set; }
        public int Material { get; set; }
        /// <summary>
        /// Fixed 34-element coordinate arrays, parallel by index; the getter-only property keeps
        /// the array reference fixed, so callers write elements rather than assign a new array.
        /// </summary>
        public double[] PointX { get; } = new double[34];
        public double[] PointY { get; } = new double[34];

        #endregion

    }

    public class StructuralSectionDesignerCircleShape
    {
        #region Properties
        public int AppliedToCircleBars { get; set; }
        public int HasReinforcement { get; set; }
        public double Diameter { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Cover { get; set; }
        public int ConcreteMaterial { get; set; }
        public int SteelMaterial { get; set; }
        public int SteelMaterial2 { get; set; }

        /// <summary>
        /// Same fixed 34-element parallel coordinate layout as StructuralSectionDesignerCircleBar.
        /// </summary>
        public double[] PointX { get; } = new double[34];
        public double[] PointY { get; } = new double[34];
        #endregion

    }

    public class StructuralSectionDesignerFlangedWall
    {
        public int HasReinforcement { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Length { get; set; }
        public double StemWidth { get; set; }
        public double LeftFlangWidth { get; set; }
        public double LeftFlangLength { get; set; }
        public double RightFlangWidth { get; set; }
        public double RightFlangLength { get; set; }
        public double LeftFlangEccen { get; set; }
        public double RightFlangEccen { get; set; }
        public double ED1CoverR { get; set; }
        public double ED2CoverR { get; set; }
        public double ED3CoverR { get; set; }
        public double ED4CoverR { get; set; }
        public double ED1LCoverR { get; set; }
        public double ED2LCoverR { get; set; }
        public double ED3LCoverR { get; set; }
        public double ED4LCoverR { get; set; }
        public double ED1RCoverR { get; set; }
        public double ED2RCoverR { get; set; }
        public double ED3RCoverR { get; set; }
        public double ED4RCoverR { get; set; }
        public int ConcreteMaterial { get; set; }
        public int SteelMaterial { get; set; }
        public int SteelMaterial2 { get; set; }
        /// <summary>
        /// Fixed 13-element parallel coordinate arrays and four AppliedToRecBars entries, all
        /// allocated per instance and not reassignable.
        /// </summary>
        public double[] PointX { get; } = new double[13];
        public double[] PointY { get; } = new double[13];
        public int[] AppliedToRecBars { get; } = new int[4];
    }

    public class StructuralSectionDesignerTeeShape
    {
        public int HasReinforcement { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Height { get; set; }
        public double FlangWidth { get; set; }
        public double FlangThickness { get; set; }
        public double WebThickness { get; set; }
        public double ED1CoverR { get; set; }
        public double ED2CoverR { get; set; }
        public double ED3CoverR { get; set; }
        public double ED4CoverR { get; set; }
        public double ED1cCoverR { get; set; }
        public double ED2cCoverR { get; set; }
        public double ED3cCoverR { get; set; }
        public double ED4cCoverR { get; set; }
        public int ConcreteMaterial { get; set; }
        public int SteelMaterial { get; set; }
        public int SteelMaterial2 { get; set; }
        /// <summary>
        /// Same arrangement with 9 coordinate slots and four AppliedToRecBars entries.
        /// </summary>
        public double[] PointX { get; } = new double[9];
        public double[] PointY { get; } = new double[9];
        public int[] AppliedToRecBars { get; } = new int[4];
    }
}
