/*
 * Mirrors the plan-view arch-ellipse wrapper, but every coordinate is routed to the
 * ElevViewportCache.ArchEllipses entry at this object's Index. The elevation values are therefore
 * kept apart from the plan-view ones for the same Index. No coordinate is held on the instance.
 */
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class ArchEllipseObjectsE : StructuralGraphicArchEllipse
    {
        /// <summary>
        /// Ensure runs on every access. A null result makes the getters return 0f and the setters
        /// do nothing, so a lost write is only visible as a 0f read-back.
        /// </summary>
        public float X2d { get => ElevViewportCache.ArchEllipses.Ensure(Index)?.X2d ?? 0f; set { var s = ElevViewportCache.ArchEllipses.Ensure(Index); if (s != null) s.X2d = value; } }
        public float Y2d { get => ElevViewportCache.ArchEllipses.Ensure(Index)?.Y2d ?? 0f; set { var s = ElevViewportCache.ArchEllipses.Ensure(Index); if (s != null) s.Y2d = value; } }
        public float Point1X2d { get => ElevViewportCache.ArchEllipses.Ensure(Index)?.Point1X2d ?? 0f; set { var s = ElevViewportCache.ArchEllipses.Ensure(Index); if (s != null) s.Point1X2d = value; } }
        public float Point1Y2d { get => ElevViewportCache.ArchEllipses.Ensure(Index)?.Point1Y2d ?? 0f; set { var s = ElevViewportCache.ArchEllipses.Ensure(Index); if (s != null) s.Point1Y2d = value; } }
        public float Point2X2d { get => ElevViewportCache.ArchEllipses.Ensure(Index)?.Point2X2d ?? 0f; set { var s = ElevViewportCache.ArchEllipses.Ensure(Index); if (s != null) s.Point2X2d = value; } }
        public float Point2Y2d { get => ElevViewportCache.ArchEllipses.Ensure(Index)?.Point2Y2d ?? 0f; set { var s = ElevViewportCache.ArchEllipses.Ensure(Index); if (s != null) s.Point2Y2d = value; } }
    }
}
