/*
 * Converts between plan world coordinates and screen pixels, and tests whether a point lies within
 * a tolerance of a segment, circle, arc or rotated ellipse outline. The conversions share one
 * global origin (Myglobals.startX2d, startY2d) and zoom (Zoom2d), and flip Y because screen Y
 * grows downward. A pixel capture radius becomes a world tolerance through CaptureWorld, and the
 * world hit tests compare a distance against it. The arc test adds AngleInSweep to the circle ring
 * test. ClosestOnArc uses the same sweep rule, so a snapped point agrees with what counts as a
 * hit.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Plan world/screen conversion and curve hit-test math for lines, circles, arcs, ellipses.
    /// </summary>
    public static class GraphicCurveMath
    {
        public static float PlanToScreenX(double worldX)
        {
            // World X is scaled by the zoom and shifted by the screen origin: with startX2d 100
            // and zoom 2, world 5 maps to pixel 110.
            return (float)(Myglobals.startX2d + worldX * Myglobals.Zoom2d);
        }

        public static float PlanToScreenY(double worldY)
        {
            // World Y points up and screen Y points down, so the scaled value is subtracted: with
            // startY2d 400 and zoom 2, world 5 maps to pixel 390.
            return (float)(Myglobals.startY2d - worldY * Myglobals.Zoom2d);
        }

        /// <summary>Screen → world assuming plan Graphics origin at (0,0).</summary>
        public static double PlanToWorldX(double screenX)
        {
            double z = Myglobals.Zoom2d;
            // A near-zero zoom returns 0 instead of dividing by zero and producing infinity or
            // NaN.
            if (Math.Abs(z) < 1e-18) return 0d;
            // This inverts PlanToScreenX: with startX2d 100 and zoom 2, pixel 110 gives (110 -
            // 100) / 2 = 5.
            return (screenX - Myglobals.startX2d) / z;
        }

        public static double PlanToWorldY(double screenY)
        {
            double z = Myglobals.Zoom2d;
            if (Math.Abs(z) < 1e-18) return 0d;
            // This inverts PlanToScreenY, including its flip: with startY2d 400 and zoom 2, pixel
            // 390 gives (400 - 390) / 2 = 5.
            return (Myglobals.startY2d - screenY) / z;
        }

        /// <summary>World tolerance equal to capturePixels at current plan zoom.</summary>
        public static double CaptureWorld(double capturePixels, double zoom)
        {
            // A zero, tiny or negative zoom returns the pixel count unchanged as the world
            // tolerance instead of dividing by it.
            if (zoom <= 1e-12) return capturePixels;
            // For example, 5 capture pixels at zoom 2 give a tolerance of 2.5 world units.
            return capturePixels / zoom;
        }

        public static double PlanCaptureWorld(double capturePixels)
        {
            return CaptureWorld(capturePixels, Myglobals.Zoom2d);
        }

        /// <summary>Closest point on segment AB to P; returns param t∈[0,1].</summary>
        public static void ClosestOnSegment(double px, double py,
                                            double ax, double ay, double bx, double by,
                                            out double qx, out double qy, out double t)
        {
            double abx = bx - ax;
            double aby = by - ay;
            double len2 = abx * abx + aby * aby;
            // When A and B nearly coincide, the projection would divide by about zero, so A is the
            // answer and t is 0.
            if (len2 < 1e-24)
            {
                qx = ax; qy = ay; t = 0d;
                return;
            }
            // t is the projection of AP onto AB divided by the squared length. For A(0,0), B(10,0)
            // and P(4,3), t = 40/100 = 0.4 and Q = (4,0).
            t = ((px - ax) * abx + (py - ay) * aby) / len2;
            // Clamping t measures points beyond the ends to the nearer endpoint: P(15,3) gives t =
            // 1.5, which is clamped to 1, so Q = (10,0).
            if (t < 0d) t = 0d;
            else if (t > 1d) t = 1d;
            qx = ax + t * abx;
            qy = ay + t * aby;
        }

        public static double DistPointToSegment(double px, double py,
                                                double ax, double ay, double bx, double by)
        {
            // Only the closest point is used here; the parameter t is discarded.
            ClosestOnSegment(px, py, ax, ay, bx, by, out double qx, out double qy, out double t);
            double dx = px - qx;
            double dy = py - qy;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static bool HitSegmentWorld(double px, double py,
                                           double ax, double ay, double bx, double by,
                                           double tolWorld)
        {
            return DistPointToSegment(px, py, ax, ay, bx, by) <= tolWorld;
        }

        public static bool HitSegmentScreen(double px, double py,
                                            double x1, double y1, double x2, double y2,
                                            double capturePx)
        {
            // This screen-space variant keeps the tolerance in pixels and hands the test to
            // SnapMath.SegmentNear, with no world conversion.
            return SnapMath.SegmentNear(px, py, x1, y1, x2, y2, capturePx);
        }

        /// <summary>Circle perimeter hit (radius, no inner fill).</summary>
        public static bool HitCircleWorld(double px, double py,
                                          double cx, double cy, double radius,
                                          double tolWorld)
        {
            double dx = px - cx;
            double dy = py - cy;
            double dist = Math.Sqrt(dx * dx + dy * dy);
            // Only the ring counts, so points deep inside the disc miss. With radius 5, a point
            // 4.8 from the centre and tolerance 0.3, |4.8 - 5| = 0.2 is a hit.
            return Math.Abs(dist - radius) <= tolWorld;
        }

        public static void ClosestOnCircle(double px, double py,
                                           double cx, double cy, double radius,
                                           out double qx, out double qy)
        {
            double dx = px - cx;
            double dy = py - cy;
            double dist = Math.Sqrt(dx * dx + dy * dy);
            // At the centre the direction is undefined, so the point at angle 0 is chosen.
            if (dist < 1e-18)
            {
                qx = cx + radius;
                qy = cy;
            }
            else
            {
                // The unit direction is scaled to the radius: an offset of (3,4) is 5 long, so
                // with radius 10 the closest point is the centre plus (6,8).
                qx = cx + dx / dist * radius;
                qy = cy + dy / dist * radius;
            }
        }

        /// <summary>Perimeter circle hit + angle1/sweep test.</summary>
        public static bool HitArcWorld(double px, double py,
                                       double cx, double cy, double radius,
                                       double angle1Deg, double sweepDeg,
                                       double tolWorld)
        {
            // The cheap ring test runs first, and the angle is computed only for points near the
            // circle.
            if (!HitCircleWorld(px, py, cx, cy, radius, tolWorld))
                return false;
            // Atan2 gives -180..180 degrees, and AngleInSweep normalizes the value before
            // comparing.
            double ang = Math.Atan2(py - cy, px - cx) * 180d / Math.PI;
            return AngleInSweep(ang, angle1Deg, sweepDeg);
        }

        /// <summary>
        /// Yay icin en yakin nokta; hit <see cref="AngleInSweep"/> ile tutarli:
        /// query açı yayda → çember yüzeyi; aksi halde uç noktalar.
        /// </summary>
        public static void ClosestOnArc(double px, double py,
                                        double cx, double cy, double radius,
                                        double angle1Deg, double sweepDeg,
                                        out double qx, out double qy)
        {
            ClosestOnCircle(px, py, cx, cy, radius, out qx, out qy);
            // The angle of the projected point equals the query direction, or 0 when the query
            // sits on the centre.
            double ang = Math.Atan2(qy - cy, qx - cx) * 180d / Math.PI;
            if (AngleInSweep(ang, angle1Deg, sweepDeg))
                return;

            // Outside the sweep, the nearer of the two endpoints at the start angle and at start
            // plus sweep is the closest point.
            PointOnArc(cx, cy, radius, angle1Deg, out double ax, out double ay);
            PointOnArc(cx, cy, radius, angle1Deg + sweepDeg, out double bx, out double by);
            double da = (px - ax) * (px - ax) + (py - ay) * (py - ay);
            double db = (px - bx) * (px - bx) + (py - by) * (py - by);
            // On a tie the start endpoint wins.
            if (da <= db)
            {
                qx = ax;
                qy = ay;
            }
            else
            {
                qx = bx;
                qy = by;
            }
        }

        public static void PointOnArc(double cx, double cy, double radius, double angleDeg,
                                      out double x, out double y)
        {
            // The angle in degrees is measured counterclockwise from +X in world space, where Y
            // points up.
            double r = angleDeg * Math.PI / 180d;
            x = cx + radius * Math.Cos(r);
            y = cy + radius * Math.Sin(r);
        }

        /// <summary>Perimeter ellipse with rotation (world space, axis-aligned before rotation).</summary>
        public static bool HitEllipseWorld(double px, double py,
                                           double cx, double cy,
                                           double diameter1, double diameter2,
                                           double rotatedDeg,
                                           double tolWorld)
        {
            // Semi-axes are half the diameters, and the sign of a diameter is ignored.
            double a = Math.Abs(diameter1) * 0.5;
            double b = Math.Abs(diameter2) * 0.5;
            // An ellipse with both axes near zero never registers a hit. If only one axis is near
            // zero, it is clamped to a tiny value so the divisions below stay finite.
            if (a < 1e-12 && b < 1e-12) return false;
            if (a < 1e-12) a = 1e-12;
            if (b < 1e-12) b = 1e-12;

            // The offset is rotated by -rotatedDeg into the ellipse's local frame, where its axes
            // lie along X and Y.
            double rad = -rotatedDeg * Math.PI / 180d;
            double dx = px - cx;
            double dy = py - cy;
            double lx = dx * Math.Cos(rad) - dy * Math.Sin(rad);
            double ly = dx * Math.Sin(rad) + dy * Math.Cos(rad);

            // In normalized coordinates the boundary sits at r = 1, inside points have r < 1 and
            // outside points have r > 1.
            double nx = lx / a;
            double ny = ly / b;
            double r = Math.Sqrt(nx * nx + ny * ny);
            // A query on the centre has no ray to follow, so it hits only when a semi-axis is
            // itself within tolerance.
            if (r < 1e-18)
                return a <= tolWorld || b <= tolWorld;

            double dist = Math.Sqrt(lx * lx + ly * ly);
            // dist / r is the distance from the centre to the boundary along the same ray. The
            // test is therefore radial, not perpendicular. For a = 4, b = 2 and local point (2,0):
            // r = 0.5, the boundary lies at 4, and the gap is 2.
            double rOnEllipse = dist / r;
            return Math.Abs(dist - rOnEllipse) <= tolWorld;
        }

        /// <summary>
        /// Angular sweep test. |sweepDeg| ≥ 359.999 counts as a full circle;
        /// a negative sweep runs clockwise from the start angle.
        /// </summary>
        public static bool AngleInSweep(double angleDeg, double startDeg, double sweepDeg)
        {
            // Sweeps of nearly 360 degrees in either direction accept every angle.
            if (Math.Abs(sweepDeg) >= 359.999) return true;

            double a = Normalize360(angleDeg);
            double s = Normalize360(startDeg);
            if (sweepDeg >= 0d)
            {
                double end = s + sweepDeg;
                // A positive sweep that passes 360 wraps around. With start 300 and sweep 90, end
                // is 390, so angles of at least 300 or at most 30 are accepted.
                if (end >= 360d)
                    return a >= s || a <= end - 360d;
                return a >= s && a <= end;
            }

            // A negative sweep covers the range from start + sweep up to start.
            double start = s + sweepDeg; // sweepDeg < 0
            // With start 30 and sweep -60, start becomes -30, so angles of at most 30 or at least
            // 330 are accepted.
            if (start < 0d)
                return a <= s || a >= start + 360d;
            return a <= s && a >= start;
        }

        private static double Normalize360(double a)
        {
            // C# % keeps the sign of the dividend, so -90 % 360 is -90, and adding 360 gives 270.
            a %= 360d;
            if (a < 0d) a += 360d;
            return a;
        }
    }
}
