/*
 * Exposes a circle's elevation-view 2D position and sub-point arrays through the
 * ElevViewportCache.Circles entry at this object's Index. When no entry comes back, the scalars
 * fall back to 0f and the arrays to a shared five-element array.
 */
using MIBEZO.Core.Model;
using System;

namespace MIBEZO
{
    public class CircleObjectsE : StructuralGraphicCircle
    {
        /// <summary>
        /// This static fallback is shared across all instances and both sub-array getters, and it
        /// is used only when Ensure returns null.
        /// </summary>
        private static readonly float[] _empty = new float[5];
        public float X2d { get => ElevViewportCache.Circles.Ensure(Index)?.X2d ?? 0f; set { var s = ElevViewportCache.Circles.Ensure(Index); if (s != null) s.X2d = value; } }
        public float Y2d { get => ElevViewportCache.Circles.Ensure(Index)?.Y2d ?? 0f; set { var s = ElevViewportCache.Circles.Ensure(Index); if (s != null) s.Y2d = value; } }
        public float[] X2dsub { get => (ElevViewportCache.Circles.Ensure(Index)?.X2dsub) ?? _empty;
            // Assignment copies into the existing cached array rather than swapping the reference.
            // Only Math.Min of the two lengths is copied, so surplus input is dropped and a short
            // input keeps the target's tail.
            set { var s = ElevViewportCache.Circles.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.X2dsub, Math.Min(s.X2dsub.Length, value.Length)); } }
        public float[] Y2dsub { get => (ElevViewportCache.Circles.Ensure(Index)?.Y2dsub) ?? _empty;
            set { var s = ElevViewportCache.Circles.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.Y2dsub, Math.Min(s.Y2dsub.Length, value.Length)); } }
    }
}
