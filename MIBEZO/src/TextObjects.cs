/*
 * Binds a text object's plan-view 2D position and its sub-point arrays to the
 * PlanViewportCache.Texts entry at this object's Index. When there is no entry, the scalars read
 * as 0f and the arrays read as a shared five-element array.
 */
using MIBEZO.Core.Model;
using System;

namespace MIBEZO
{
    public class TextObjects : StructuralGraphicText
    {
        /// <summary>
        /// A five-element fallback shared by all instances and returned by both X2dSub and Y2dSub
        /// when Ensure yields null.
        /// </summary>
        private static readonly float[] _empty = new float[5];
        public float X2d { get => PlanViewportCache.Texts.Ensure(Index)?.X2d ?? 0f; set { var s = PlanViewportCache.Texts.Ensure(Index); if (s != null) s.X2d = value; } }
        public float Y2d { get => PlanViewportCache.Texts.Ensure(Index)?.Y2d ?? 0f; set { var s = PlanViewportCache.Texts.Ensure(Index); if (s != null) s.Y2d = value; } }
        public float[] X2dSub { get => (PlanViewportCache.Texts.Ensure(Index)?.X2dSub) ?? _empty;
            // Copies into the cache's existing array, up to the shorter length. For example, an
            // 8-element input into a 5-element target copies 5, and a 1-element input changes only
            // the first element. A null input is ignored.
            set { var s = PlanViewportCache.Texts.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.X2dSub, Math.Min(s.X2dSub.Length, value.Length)); } }
        public float[] Y2dSub { get => (PlanViewportCache.Texts.Ensure(Index)?.Y2dSub) ?? _empty;
            set { var s = PlanViewportCache.Texts.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.Y2dSub, Math.Min(s.Y2dSub.Length, value.Length)); } }
    }
}
