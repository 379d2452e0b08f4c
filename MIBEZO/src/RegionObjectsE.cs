/*
 * Elevation-view counterpart of the region wrapper, with the same outline arrays and bounding box.
 * These are forwarded to ElevViewportCache.Regions with the inherited Index. A plan region and an
 * elevation region with equal Index therefore draw their geometry from different caches.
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
    public class RegionObjectsE : StructuralGraphicRegion
    {
        public RegionObjectsE()
        {
        }

        /// <summary>
        /// Length-1000 fallback shared by all instances of this class. It is returned when the
        /// elevation cache yields no entry.
        /// </summary>
        private static readonly float[] _empty = new float[1000];

        public float[] X2d
        {
            get { ElevRegionScreenCache c = ElevViewportCache.Regions.Ensure(Index); return c != null ? c.X2d : _empty; }
            // Writes copy into the existing cached array, truncated to the shorter length. They
            // are dropped when either the entry or the value is null.
            set { ElevRegionScreenCache c = ElevViewportCache.Regions.Ensure(Index); if (c == null || value == null) return; System.Array.Copy(value, c.X2d, System.Math.Min(c.X2d.Length, value.Length)); }
        }
        public float[] Y2d
        {
            get { ElevRegionScreenCache c = ElevViewportCache.Regions.Ensure(Index); return c != null ? c.Y2d : _empty; }
            set { ElevRegionScreenCache c = ElevViewportCache.Regions.Ensure(Index); if (c == null || value == null) return; System.Array.Copy(value, c.Y2d, System.Math.Min(c.Y2d.Length, value.Length)); }
        }
        public float MinX
        {
            // Bounding-box scalars read as 0f when there is no cache entry, and writes are ignored
            // in that case.
            get { ElevRegionScreenCache c = ElevViewportCache.Regions.Ensure(Index); return c != null ? c.MinX : 0f; }
            set { ElevRegionScreenCache c = ElevViewportCache.Regions.Ensure(Index); if (c != null) c.MinX = value; }
        }
        public float MinY
        {
            get { ElevRegionScreenCache c = ElevViewportCache.Regions.Ensure(Index); return c != null ? c.MinY : 0f; }
            set { ElevRegionScreenCache c = ElevViewportCache.Regions.Ensure(Index); if (c != null) c.MinY = value; }
        }
        public float MaxX
        {
            get { ElevRegionScreenCache c = ElevViewportCache.Regions.Ensure(Index); return c != null ? c.MaxX : 0f; }
            set { ElevRegionScreenCache c = ElevViewportCache.Regions.Ensure(Index); if (c != null) c.MaxX = value; }
        }
        public float MaxY
        {
            get { ElevRegionScreenCache c = ElevViewportCache.Regions.Ensure(Index); return c != null ? c.MaxY : 0f; }
            set { ElevRegionScreenCache c = ElevViewportCache.Regions.Ensure(Index); if (c != null) c.MaxY = value; }
        }
    }

}
