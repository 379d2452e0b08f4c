/*
 * Stores an ellipse's elevation-view 2D position and sub-point arrays in the
 * ElevViewportCache.Ellipses entry picked by this object's Index. A missing entry reads as 0f for
 * the scalars and as a shared five-element array for the subs.
 */
using MIBEZO.Core.Model;
using System;

namespace MIBEZO
{
    public class EllipseObjectsE : StructuralGraphicEllipse
    {
        /// <summary>
        /// All instances share this static five-element array as the result of the X2dsub and
        /// Y2dsub getters when Ensure returns null.
        /// </summary>
        private static readonly float[] _empty = new float[5];
        public float X2d { get => ElevViewportCache.Ellipses.Ensure(Index)?.X2d ?? 0f; set { var s = ElevViewportCache.Ellipses.Ensure(Index); if (s != null) s.X2d = value; } }
        public float Y2d { get => ElevViewportCache.Ellipses.Ensure(Index)?.Y2d ?? 0f; set { var s = ElevViewportCache.Ellipses.Ensure(Index); if (s != null) s.Y2d = value; } }
        public float[] X2dsub { get => (ElevViewportCache.Ellipses.Ensure(Index)?.X2dsub) ?? _empty;
            // The setter does not replace the cached array; it copies Math.Min of the two lengths.
            // Longer input is cut off, shorter input leaves the remaining target elements as they
            // were, and a null input is ignored.
            set { var s = ElevViewportCache.Ellipses.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.X2dsub, Math.Min(s.X2dsub.Length, value.Length)); } }
        public float[] Y2dsub { get => (ElevViewportCache.Ellipses.Ensure(Index)?.Y2dsub) ?? _empty;
            set { var s = ElevViewportCache.Ellipses.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.Y2dsub, Math.Min(s.Y2dsub.Length, value.Length)); } }
    }
}
