/*
 * Binds a text object's elevation-view 2D position and sub-point arrays to the
 * ElevViewportCache.Texts entry at this object's Index. A missing entry yields 0f for the scalars
 * and a shared five-element array for the subs.
 */
using MIBEZO.Core.Model;
using System;

namespace MIBEZO
{
    public class TextObjectsE : StructuralGraphicText
    {
        /// <summary>
        /// This static five-element array is shared by every instance and is returned by the
        /// sub-array getters whenever Ensure returns null.
        /// </summary>
        private static readonly float[] _empty = new float[5];
        public float X2d { get => ElevViewportCache.Texts.Ensure(Index)?.X2d ?? 0f; set { var s = ElevViewportCache.Texts.Ensure(Index); if (s != null) s.X2d = value; } }
        public float Y2d { get => ElevViewportCache.Texts.Ensure(Index)?.Y2d ?? 0f; set { var s = ElevViewportCache.Texts.Ensure(Index); if (s != null) s.Y2d = value; } }
        public float[] X2dSub { get => (ElevViewportCache.Texts.Ensure(Index)?.X2dSub) ?? _empty;
            // The setter copies Math.Min of the two lengths into the existing cached array instead
            // of replacing it. Surplus input is dropped, a short input preserves the target's
            // remaining elements, and a null input does nothing.
            set { var s = ElevViewportCache.Texts.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.X2dSub, Math.Min(s.X2dSub.Length, value.Length)); } }
        public float[] Y2dSub { get => (ElevViewportCache.Texts.Ensure(Index)?.Y2dSub) ?? _empty;
            set { var s = ElevViewportCache.Texts.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.Y2dSub, Math.Min(s.Y2dSub.Length, value.Length)); } }
    }
}
