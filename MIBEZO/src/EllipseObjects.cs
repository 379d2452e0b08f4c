/*
 * Keeps an ellipse's plan-view 2D position and sub-point arrays in the PlanViewportCache.Ellipses
 * entry at this object's Index, with none held locally. A null entry gives 0f for the scalars and
 * a shared five-element array for the subs.
 */
using MIBEZO.Core.Model;
using System;

namespace MIBEZO
{
    public class EllipseObjects : StructuralGraphicEllipse
    {
        /// <summary>
        /// A five-element fallback shared by every EllipseObjects instance, returned by both array
        /// getters when no entry exists.
        /// </summary>
        private static readonly float[] _empty = new float[5];
        public float X2d { get => PlanViewportCache.Ellipses.Ensure(Index)?.X2d ?? 0f; set { var s = PlanViewportCache.Ellipses.Ensure(Index); if (s != null) s.X2d = value; } }
        public float Y2d { get => PlanViewportCache.Ellipses.Ensure(Index)?.Y2d ?? 0f; set { var s = PlanViewportCache.Ellipses.Ensure(Index); if (s != null) s.Y2d = value; } }
        public float[] X2dsub { get => (PlanViewportCache.Ellipses.Ensure(Index)?.X2dsub) ?? _empty;
            // Copies up to the shorter of the two lengths into the entry's existing array. For a
            // 5-element target, a 6-element input loses its last element, while a 2-element input
            // changes only the first two. A null input is skipped.
            set { var s = PlanViewportCache.Ellipses.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.X2dsub, Math.Min(s.X2dsub.Length, value.Length)); } }
        public float[] Y2dsub { get => (PlanViewportCache.Ellipses.Ensure(Index)?.Y2dsub) ?? _empty;
            set { var s = PlanViewportCache.Ellipses.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.Y2dsub, Math.Min(s.Y2dsub.Length, value.Length)); } }
    }
}
