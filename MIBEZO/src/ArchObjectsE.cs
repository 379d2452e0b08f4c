/*
 * Binds an arch's elevation-view 2D position and sub-point arrays to the ElevViewportCache.Arches
 * entry selected by this object's Index. A missing entry reads as 0f for the scalars and as a
 * shared three-element array for the subs.
 */
using MIBEZO.Core.Model;
using System;

namespace MIBEZO
{
    public class ArchObjectsE : StructuralGraphicArch
    {
        /// <summary>
        /// A single static three-element array serves as the fallback for X2dsub and Y2dsub across
        /// all instances.
        /// </summary>
        private static readonly float[] _empty = new float[3];
        public float X2d { get => ElevViewportCache.Arches.Ensure(Index)?.X2d ?? 0f; set { var s = ElevViewportCache.Arches.Ensure(Index); if (s != null) s.X2d = value; } }
        public float Y2d { get => ElevViewportCache.Arches.Ensure(Index)?.Y2d ?? 0f; set { var s = ElevViewportCache.Arches.Ensure(Index); if (s != null) s.Y2d = value; } }
        public float[] X2dsub { get => (ElevViewportCache.Arches.Ensure(Index)?.X2dsub) ?? _empty;
            // Writes do not replace the cached array: they copy Math.Min of the two lengths. Extra
            // input elements are dropped, and target elements beyond a short input keep their old
            // values.
            set { var s = ElevViewportCache.Arches.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.X2dsub, Math.Min(s.X2dsub.Length, value.Length)); } }
        public float[] Y2dsub { get => (ElevViewportCache.Arches.Ensure(Index)?.Y2dsub) ?? _empty;
            set { var s = ElevViewportCache.Arches.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.Y2dsub, Math.Min(s.Y2dsub.Length, value.Length)); } }
    }
}
