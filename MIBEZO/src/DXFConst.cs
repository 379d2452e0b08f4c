using System;
using System.Drawing;

namespace MIBEZO
{
    /// <summary>
    /// Constants and small helpers of the DXF reader: the special colours ByLayer/ByBlock/None and
    /// the colour an entity is finally drawn with.
    /// </summary>
    public static class DXFConst
    {
        /// <summary>Colour index 256: take the colour of the entity's layer.</summary>
        public static readonly Color clByLayer = Color.FromArgb(0, 0, 0, 1);
        /// <summary>Colour index 0: take the colour of the insert that places the block.</summary>
        public static readonly Color clByBlock = Color.FromArgb(0, 0, 0, 2);
        /// <summary>No colour could be resolved.</summary>
        public static readonly Color clNone = Color.FromArgb(0, 0, 0, 3);

        /// <summary>
        /// Degrees to radians, e.g. 180 gives PI.
        /// </summary>
        public static double Radian(double Angle)
        {
            return Angle * Math.PI / 180.0;
        }

        /// <summary>
        /// Resolves ByLayer and ByBlock: ByLayer takes the layer's colour, ByBlock the colour of
        /// Insert (itself resolved the same way). clNone when nothing gives a colour.
        /// </summary>
        public static Color EntColor(DXFEntity E, DXFInsert Insert)
        {
            if (E == null) return clNone;
            Color c = E.FColor;
            if (c == clByLayer || c.IsEmpty)
            {
                c = (E.layer != null) ? E.layer.color : clNone;
                if (c == clByLayer || c.IsEmpty) c = clNone;
            }
            if (c == clByBlock)
            {
                if (Insert == null) return clNone;
                Color ic = Insert.color;
                if (ic.IsEmpty || ic == clByLayer)
                {
                    ic = (Insert.layer != null) ? Insert.layer.color : clNone;
                    if (ic == clByLayer || ic.IsEmpty) ic = clNone;
                }
                if (ic == clByBlock) ic = EntColor(Insert, Insert.owner);
                c = ic;
            }
            return c;
        }
    }
}
