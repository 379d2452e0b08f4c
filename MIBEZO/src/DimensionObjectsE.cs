/*
 * Mirrors the plan-view dimension wrapper for the elevation view, with the same endpoint arrays,
 * bounding box and text anchor. These are forwarded to ElevViewportCache.Dimensions with the
 * inherited Index instead of to the plan cache, so this wrapper reads its geometry from a
 * different cache than a plan wrapper with the same Index. Each accessor repeats the Ensure
 * lookup. A null entry makes getters return the fallback array or 0f and makes setters return
 * without effect.
 */
using MIBEZO.Core.Model;
using ETABSv1;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Forms;
using static MIBEZO.MainForm;
namespace MIBEZO
{
    public class DimensionObjectsE : StructuralGraphicDimension
    {
        public DimensionObjectsE()
        {
        }

        /// <summary>
        /// Length-10 fallback shared by all instances. It is kept separate from the plan class's
        /// own fallback array.
        /// </summary>
        private static readonly float[] _empty = new float[10];

        /// <summary>
        /// Reads go through the cache on every call, so the result reflects whatever was last
        /// stored in the elevation entry for this Index.
        /// </summary>
        public float[] X12d
        {
            get { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); return c != null ? c.X12d : _empty; }
            // Writes into the cached array in place, copying only min(cache length, value length)
            // elements. Surplus input is dropped, and cache slots beyond a short input keep their
            // old values. Null input is ignored.
            set { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); if (c == null || value == null) return; System.Array.Copy(value, c.X12d, System.Math.Min(c.X12d.Length, value.Length)); }
        }

        public float[] Y12d
        {
            get { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); return c != null ? c.Y12d : _empty; }
            set { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); if (c == null || value == null) return; System.Array.Copy(value, c.Y12d, System.Math.Min(c.Y12d.Length, value.Length)); }
        }

        public float[] X22d
        {
            get { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); return c != null ? c.X22d : _empty; }
            set { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); if (c == null || value == null) return; System.Array.Copy(value, c.X22d, System.Math.Min(c.X22d.Length, value.Length)); }
        }

        public float[] Y22d
        {
            get { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); return c != null ? c.Y22d : _empty; }
            set { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); if (c == null || value == null) return; System.Array.Copy(value, c.Y22d, System.Math.Min(c.Y22d.Length, value.Length)); }
        }

        /// <summary>
        /// Scalars read as 0f when the elevation cache has no entry for Index, and writes to them
        /// are discarded in that case.
        /// </summary>
        public float MinX
        {
            get { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); return c != null ? c.MinX : 0f; }
            set { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); if (c != null) c.MinX = value; }
        }

        public float MinY
        {
            get { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); return c != null ? c.MinY : 0f; }
            set { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); if (c != null) c.MinY = value; }
        }

        public float MaxX
        {
            get { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); return c != null ? c.MaxX : 0f; }
            set { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); if (c != null) c.MaxX = value; }
        }

        public float MaxY
        {
            get { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); return c != null ? c.MaxY : 0f; }
            set { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); if (c != null) c.MaxY = value; }
        }

        public float TextX2d
        {
            get { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); return c != null ? c.TextX2d : 0f; }
            set { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); if (c != null) c.TextX2d = value; }
        }

        public float TextY2d
        {
            get { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); return c != null ? c.TextY2d : 0f; }
            set { ElevDimensionScreenCache c = ElevViewportCache.Dimensions.Ensure(Index); if (c != null) c.TextY2d = value; }
        }
    }

}
