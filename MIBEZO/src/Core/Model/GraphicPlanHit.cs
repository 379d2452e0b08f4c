/*
 * Decides whether a mouse position lies within a pixel capture radius of a plan or elevation
 * graphic entity. Each test first rejects a null entity, any Visible value other than 0, and a
 * hidden or disabled layer. It then requires plan entities to sit on the given story level and
 * elevation entities to match the active elevation. Plan tests convert the screen point to world
 * coordinates and the pixel radius to a world tolerance, then call GraphicCurveMath. Elevation
 * tests work directly in pixels against the entity's stored 2D screen coordinates, scaled by
 * Myglobals.Zoomelev.
 */
using System;
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Plan overlay hit-test within a pixel capture radius.
    /// Circles: perimeter ring only. Arcs: same ring + angle1/angle2 sweep.
    /// Ellipses: boundary ring with rotation. Lines: segment distance.
    /// Layer Enabled/Visible respected.
    /// </summary>
    public static class GraphicPlanHit
    {
        public static bool LayerDrawable(int layerIndex)
        {
            // An index below 1 means no layer, which is always drawable.
            if (layerIndex < 1)
                return true;
            // A layer must be both visible and enabled for its entities to be hit.
            return LayerObject.Visible[layerIndex] && LayerObject.Enabled[layerIndex];
        }

        public static bool LineNearScreen(LineObjects line, double screenX, double screenY,
                                          double capturePx)
        {
            // Only entities whose Visible field is 0 go on to the geometry test.
            if (line == null || line.Visible != 0)
                return false;
            if (!LayerDrawable(line.InLayer))
                return false;
            // The screen point goes through the global plan transform into world units, so the
            // comparison runs in world space.
            double wx = GraphicCurveMath.PlanToWorldX(screenX);
            double wy = GraphicCurveMath.PlanToWorldY(screenY);
            double capW = GraphicCurveMath.PlanCaptureWorld(capturePx);
            return GraphicCurveMath.HitSegmentWorld(wx, wy,
                line.X1Real, line.Y1Real, line.X2Real, line.Y2Real, capW);
        }

        public static bool LineOnStoryNearScreen(LineObjects line, double zed,
                                                 double screenX, double screenY,
                                                 double capturePx)
        {
            if (line == null)
                return false;
            // Both endpoints must lie within 0.001 of the story level, so a sloped line never
            // hits.
            if (Math.Abs(line.Z1Real - zed) > 0.001 || Math.Abs(line.Z2Real - zed) > 0.001)
                return false;
            return LineNearScreen(line, screenX, screenY, capturePx);
        }

        public static bool CircleNearScreen(CircleObjects circle, double zed,
                                            double screenX, double screenY,
                                            double capturePx)
        {
            if (circle == null || circle.Visible != 0)
                return false;
            if (!LayerDrawable(circle.InLayer))
                return false;
            // Circles off the given level by more than 0.001 are skipped.
            if (Math.Abs(circle.ZReal - zed) > 0.001)
                return false;
            double wx = GraphicCurveMath.PlanToWorldX(screenX);
            double wy = GraphicCurveMath.PlanToWorldY(screenY);
            double capW = GraphicCurveMath.PlanCaptureWorld(capturePx);
            // The stored value is a diameter, so it is halved to get the ring radius.
            return GraphicCurveMath.HitCircleWorld(wx, wy,
                circle.XReal, circle.YReal, circle.Diameter * 0.5, capW);
        }

        public static bool ArcNearScreen(ArchObjects arch, double zed,
                                         double screenX, double screenY,
                                         double capturePx)
        {
            if (arch == null || arch.Visible != 0)
                return false;
            if (!LayerDrawable(arch.InLayer))
                return false;
            if (Math.Abs(arch.ZReal - zed) > 0.001)
                return false;
            double wx = GraphicCurveMath.PlanToWorldX(screenX);
            double wy = GraphicCurveMath.PlanToWorldY(screenY);
            double capW = GraphicCurveMath.PlanCaptureWorld(capturePx);
            // Angle2 is passed as the sweep, not as an end angle.
            return GraphicCurveMath.HitArcWorld(wx, wy,
                arch.XReal, arch.YReal, arch.Diameter * 0.5, arch.Angle1, arch.Angle2, capW);
        }

        public static bool EllipseNearScreen(EllipseObjects ellipse, double zed,
                                             double screenX, double screenY,
                                             double capturePx)
        {
            if (ellipse == null || ellipse.Visible != 0)
                return false;
            if (!LayerDrawable(ellipse.InLayer))
                return false;
            if (Math.Abs(ellipse.ZReal - zed) > 0.001)
                return false;
            double wx = GraphicCurveMath.PlanToWorldX(screenX);
            double wy = GraphicCurveMath.PlanToWorldY(screenY);
            double capW = GraphicCurveMath.PlanCaptureWorld(capturePx);
            // The ellipse test works with the full diameters and the rotation in degrees.
            return GraphicCurveMath.HitEllipseWorld(wx, wy,
                ellipse.XReal, ellipse.YReal,
                ellipse.Diameter1, ellipse.Diameter2, ellipse.RotatedAngle, capW);
        }

        // ------------------------------------------------------------------
        // Elevation — screen space (same as elev draw).
        // ------------------------------------------------------------------

        public static bool ElevLineNearScreen(LineObjectsE line, double screenX, double screenY,
                                              double capturePx)
        {
            if (line == null || line.Visible != 0)
                return false;
            if (!LayerDrawable(line.InLayer))
                return false;
            // This accepts the active elevation or entities with no assigned elevation (0 or
            // less).
            if (!GraphicStore.MatchesActiveElev(line.AtElevation))
                return false;
            // The line's stored 2D screen endpoints are tested in pixels, with no world
            // conversion.
            return GraphicCurveMath.HitSegmentScreen(screenX, screenY,
                line.X12d, line.Y12d, line.X22d, line.Y22d, capturePx);
        }

        public static bool ElevCircleNearScreen(CircleObjectsE circle,
                                                double screenX, double screenY,
                                                double capturePx)
        {
            if (circle == null || circle.Visible != 0)
                return false;
            if (!LayerDrawable(circle.InLayer))
                return false;
            if (!GraphicStore.MatchesActiveElev(circle.AtElevation))
                return false;

            double cx = circle.X2d;
            double cy = circle.Y2d;
            // The radius in pixels is the diameter times the elevation zoom, halved: diameter 2 at
            // zoom 50 gives 50 px.
            double r = circle.Diameter * Myglobals.Zoomelev * 0.5;
            double dx = screenX - cx;
            double dy = screenY - cy;
            double dist = Math.Sqrt(dx * dx + dy * dy);
            // This is the same ring rule as the plan circle, with tolerance in pixels.
            return Math.Abs(dist - r) <= capturePx;
        }

        public static bool ElevArcNearScreen(ArchObjectsE arch, double screenX, double screenY,
                                             double capturePx)
        {
            if (arch == null || arch.Visible != 0)
                return false;
            if (!LayerDrawable(arch.InLayer))
                return false;
            if (!GraphicStore.MatchesActiveElev(arch.AtElevation))
                return false;

            double cx = arch.X2d;
            double cy = arch.Y2d;
            double r = arch.Diameter * Myglobals.Zoomelev * 0.5;
            double dx = screenX - cx;
            double dy = screenY - cy;
            double dist = Math.Sqrt(dx * dx + dy * dy);
            if (Math.Abs(dist - r) > capturePx)
                return false;

            // The Y difference is negated because screen Y points down, keeping angles
            // counterclockwise. A point straight above the centre on screen gives 90°.
            double ang = Math.Atan2(-(screenY - cy), screenX - cx) * 180d / Math.PI;
            // Angle2 serves as the sweep, as in the plan arc test.
            return GraphicCurveMath.AngleInSweep(ang, arch.Angle1, arch.Angle2);
        }
    }
}
