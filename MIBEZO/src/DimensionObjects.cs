/*
 * Exposes a dimension's plan-view screen geometry (two endpoint coordinate arrays, a bounding box
 * and a text anchor) as properties. None of these values is stored on the object: each is
 * forwarded to PlanViewportCache.Dimensions and keyed by the inherited Index. Every accessor
 * repeats the lookup through Ensure, so two DimensionObjects with the same Index read and write
 * the same cache entry. When Ensure yields null, getters return the shared fallback array or 0 and
 * setters do nothing, so a missing entry never makes an accessor throw.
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
    public class DimensionObjects : StructuralGraphicDimension
    {
        public DimensionObjects()
        {
        }

        /// <summary>
        /// Fallback of length 10 that every array getter in this class returns when there is no
        /// cache entry. It is static, so all instances share this one array.
        /// </summary>
        private static readonly float[] _empty = new float[10];

        public float[] X12d
        {
            get
            {
                DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index);
                return c != null ? c.X12d : _empty;
            }
            // Copies element by element into the array the cache entry already holds rather than
            // replacing it, truncated to the shorter length. A 12-element value fills all 10 slots
            // of a 10-element cache array, while a 3-element value overwrites slots 0 to 2 and
            // leaves the rest unchanged. A null value or a null entry is ignored without notice.
            set
            {
                DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index);
                if (c == null || value == null) return;
                Array.Copy(value, c.X12d, Math.Min(c.X12d.Length, value.Length));
            }
        }

        public float[] Y12d
        {
            get
            {
                DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index);
                return c != null ? c.Y12d : _empty;
            }
            set
            {
                DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index);
                if (c == null || value == null) return;
                Array.Copy(value, c.Y12d, Math.Min(c.Y12d.Length, value.Length));
            }
        }

        public float[] X22d
        {
            get
            {
                DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index);
                return c != null ? c.X22d : _empty;
            }
            set
            {
                DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index);
                if (c == null || value == null) return;
                Array.Copy(value, c.X22d, Math.Min(c.X22d.Length, value.Length));
            }
        }

        public float[] Y22d
        {
            get
            {
                DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index);
                return c != null ? c.Y22d : _empty;
            }
            set
            {
                DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index);
                if (c == null || value == null) return;
                Array.Copy(value, c.Y22d, Math.Min(c.Y22d.Length, value.Length));
            }
        }

        /// <summary>
        /// The scalar properties below follow the same pattern: a missing cache entry reads as 0,
        /// and a write to it is dropped.
        /// </summary>
        public float MinX
        {
            get { DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index); return c != null ? c.MinX : 0; }
            set { DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index); if (c != null) c.MinX = value; }
        }

        public float MinY
        {
            get { DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index); return c != null ? c.MinY : 0; }
            set { DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index); if (c != null) c.MinY = value; }
        }

        public float MaxX
        {
            get { DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index); return c != null ? c.MaxX : 0; }
            set { DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index); if (c != null) c.MaxX = value; }
        }

        public float MaxY
        {
            get { DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index); return c != null ? c.MaxY : 0; }
            set { DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index); if (c != null) c.MaxY = value; }
        }

        public float TextX2d
        {
            get { DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index); return c != null ? c.TextX2d : 0; }
            set { DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index); if (c != null) c.TextX2d = value; }
        }

        public float TextY2d
        {
            get { DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index); return c != null ? c.TextY2d : 0; }
            set { DimensionScreenCache c = PlanViewportCache.Dimensions.Ensure(Index); if (c != null) c.TextY2d = value; }
        }
    }

}
