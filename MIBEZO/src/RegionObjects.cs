/*
 * Forwards a region's plan-view outline arrays and bounding box to PlanViewportCache.Regions,
 * keyed by the inherited Index, so the object itself stores no screen geometry. Each accessor
 * repeats the Ensure lookup. A null entry makes getters return the fallback array or 0f and makes
 * setters do nothing.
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
    public class RegionObjects : StructuralGraphicRegion
    {
        public RegionObjects()
        {
        }

        /// <summary>
        /// Shared fallback of length 1000 that both array getters return when there is no cache
        /// entry.
        /// </summary>
        private static readonly float[] _empty = new float[1000];

        public float[] X2d
        {
            get { RegionScreenCache c = PlanViewportCache.Regions.Ensure(Index); return c != null ? c.X2d : _empty; }
            // Copies into the cached outline array in place, at most min(cache length, value
            // length) elements. A 5-point value updates slots 0 to 4 and leaves later slots with
            // their previous contents. Null input is ignored.
            set { RegionScreenCache c = PlanViewportCache.Regions.Ensure(Index); if (c == null || value == null) return; System.Array.Copy(value, c.X2d, System.Math.Min(c.X2d.Length, value.Length)); }
        }
        public float[] Y2d
        {
            get { RegionScreenCache c = PlanViewportCache.Regions.Ensure(Index); return c != null ? c.Y2d : _empty; }
            set { RegionScreenCache c = PlanViewportCache.Regions.Ensure(Index); if (c == null || value == null) return; System.Array.Copy(value, c.Y2d, System.Math.Min(c.Y2d.Length, value.Length)); }
        }
        public float MinX
        {
            get { RegionScreenCache c = PlanViewportCache.Regions.Ensure(Index); return c != null ? c.MinX : 0f; }
            set { RegionScreenCache c = PlanViewportCache.Regions.Ensure(Index); if (c != null) c.MinX = value; }
        }
        public float MinY
        {
            get { RegionScreenCache c = PlanViewportCache.Regions.Ensure(Index); return c != null ? c.MinY : 0f; }
            set { RegionScreenCache c = PlanViewportCache.Regions.Ensure(Index); if (c != null) c.MinY = value; }
        }
        public float MaxX
        {
            get { RegionScreenCache c = PlanViewportCache.Regions.Ensure(Index); return c != null ? c.MaxX : 0f; }
            set { RegionScreenCache c = PlanViewportCache.Regions.Ensure(Index); if (c != null) c.MaxX = value; }
        }
        public float MaxY
        {
            get { RegionScreenCache c = PlanViewportCache.Regions.Ensure(Index); return c != null ? c.MaxY : 0f; }
            set { RegionScreenCache c = PlanViewportCache.Regions.Ensure(Index); if (c != null) c.MaxY = value; }
        }

    }

}
