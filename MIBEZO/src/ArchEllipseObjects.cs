/*
 * Exposes an arch ellipse's plan-view 2D coordinates by reading and writing them through the
 * PlanViewportCache.ArchEllipses entry at this object's Index. Nothing is stored on the object
 * itself. Each get and each set calls Ensure again, so the values follow whatever entry the cache
 * returns at that moment.
 */
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class ArchEllipseObjects : StructuralGraphicArchEllipse
    {
        /// <summary>
        /// When Ensure returns null, the getters yield 0f and the setters drop the assigned value
        /// without error. Reading back after such a set therefore gives 0f, not the number that was
        /// written.
        /// </summary>
        public float X2d { get => PlanViewportCache.ArchEllipses.Ensure(Index)?.X2d ?? 0f; set { var s = PlanViewportCache.ArchEllipses.Ensure(Index); if (s != null) s.X2d = value; } }
        public float Y2d { get => PlanViewportCache.ArchEllipses.Ensure(Index)?.Y2d ?? 0f; set { var s = PlanViewportCache.ArchEllipses.Ensure(Index); if (s != null) s.Y2d = value; } }
        public float Point1X2d { get => PlanViewportCache.ArchEllipses.Ensure(Index)?.Point1X2d ?? 0f; set { var s = PlanViewportCache.ArchEllipses.Ensure(Index); if (s != null) s.Point1X2d = value; } }
        public float Point1Y2d { get => PlanViewportCache.ArchEllipses.Ensure(Index)?.Point1Y2d ?? 0f; set { var s = PlanViewportCache.ArchEllipses.Ensure(Index); if (s != null) s.Point1Y2d = value; } }
        public float Point2X2d { get => PlanViewportCache.ArchEllipses.Ensure(Index)?.Point2X2d ?? 0f; set { var s = PlanViewportCache.ArchEllipses.Ensure(Index); if (s != null) s.Point2X2d = value; } }
        public float Point2Y2d { get => PlanViewportCache.ArchEllipses.Ensure(Index)?.Point2Y2d ?? 0f; set { var s = PlanViewportCache.ArchEllipses.Ensure(Index); if (s != null) s.Point2Y2d = value; } }
    }
}
