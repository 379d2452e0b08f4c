/*
 * Routes a circle's plan-view 2D position and its sub-point arrays through the
 * PlanViewportCache.Circles entry at this object's Index. A null entry reads as 0f for the scalars
 * and as a shared five-element array for the subs.
 */
using MIBEZO.Core.Model;
using System;

namespace MIBEZO
{
    public class CircleObjects : StructuralGraphicCircle
    {
        /// <summary>
        /// A five-element fallback, shared by all instances and by both array getters, that is
        /// returned when Ensure yields null.
        /// </summary>
        private static readonly float[] _emptyCircleSub = new float[5];
        public float X2d { get => PlanViewportCache.Circles.Ensure(Index)?.X2d ?? 0f; set { var s = PlanViewportCache.Circles.Ensure(Index); if (s != null) s.X2d = value; } }
        public float Y2d { get => PlanViewportCache.Circles.Ensure(Index)?.Y2d ?? 0f; set { var s = PlanViewportCache.Circles.Ensure(Index); if (s != null) s.Y2d = value; } }
        public float[] X2dsub { get => (PlanViewportCache.Circles.Ensure(Index)?.X2dsub) ?? _emptyCircleSub;
            // The setter copies into the cache's existing array, limited by Math.Min of the two
            // lengths. If the target has 5 elements, a 7-element input copies 5, and a 3-element
            // input leaves the last 2 unchanged. A null input does nothing.
            set { var s = PlanViewportCache.Circles.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.X2dsub, Math.Min(s.X2dsub.Length, value.Length)); } }
        public float[] Y2dsub { get => (PlanViewportCache.Circles.Ensure(Index)?.Y2dsub) ?? _emptyCircleSub;
            set { var s = PlanViewportCache.Circles.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.Y2dsub, Math.Min(s.Y2dsub.Length, value.Length)); } }
    }
}
