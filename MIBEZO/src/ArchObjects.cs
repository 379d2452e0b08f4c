/*
 * Maps an arch's plan-view 2D position and its sub-point arrays onto the PlanViewportCache.Arches
 * entry at this object's Index. When Ensure returns null, the scalars fall back to 0f and the
 * arrays fall back to a shared static array.
 */
using MIBEZO.Core.Model;
using System;

namespace MIBEZO
{
    public class ArchObjects : StructuralGraphicArch
    {
        /// <summary>
        /// This three-element fallback is shared by every instance and by both array getters. It is
        /// returned whenever Ensure yields no entry.
        /// </summary>
        private static readonly float[] _emptyArchSub = new float[3];
        public float X2d { get => PlanViewportCache.Arches.Ensure(Index)?.X2d ?? 0f; set { var s = PlanViewportCache.Arches.Ensure(Index); if (s != null) s.X2d = value; } }
        public float Y2d { get => PlanViewportCache.Arches.Ensure(Index)?.Y2d ?? 0f; set { var s = PlanViewportCache.Arches.Ensure(Index); if (s != null) s.Y2d = value; } }
        public float[] X2dsub { get => (PlanViewportCache.Arches.Ensure(Index)?.X2dsub) ?? _emptyArchSub;
            // Copies element by element into the entry's existing array, up to the shorter length.
            // For example, a 5-element value written into a 3-element target copies 3 elements,
            // and a 2-element value leaves the third element untouched. A null value is ignored.
            set { var s = PlanViewportCache.Arches.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.X2dsub, Math.Min(s.X2dsub.Length, value.Length)); } }
        public float[] Y2dsub { get => (PlanViewportCache.Arches.Ensure(Index)?.Y2dsub) ?? _emptyArchSub;
            set { var s = PlanViewportCache.Arches.Ensure(Index); if (s == null || value == null) return; Array.Copy(value, s.Y2dsub, Math.Min(s.Y2dsub.Length, value.Length)); } }
    }
}
