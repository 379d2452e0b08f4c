/*
 * Intersects a line segment with a circle, a circular arc, a rotated ellipse or a rotated
 * elliptical arc. It substitutes the parametric segment P = P1 + t(P2 − P1) into the curve's
 * equation and solves the resulting quadratic in t. Each method writes the shared intersection1
 * and intersection2 points, set to NaN when there is no point, and returns a code saying which of
 * them passed its filters, so callers must read those points only after the call. A candidate
 * point is snapped to an endpoint coordinate within 0.001 and then tested against the segment's
 * bounding box; the arc Trim method and the elliptical-arc method also test its polar angle in
 * degrees against Angle1..Angle3, wrapping through 0 when Angle1 exceeds Angle3. Return codes are
 * 0 for no point, 1 for a tangent point, 2 for both roots, 11 when only intersection1 passes and
 * 12 when only intersection2 passes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Finds where segment (X1,Y1)-(X2,Y2) meets the arc of radius `radius` centred at (cx,cy)
        /// that runs from Angle1 to Angle3 degrees. A point counts only if it lies on the segment
        /// and its angle falls inside the arc range, widened by limit_a at both ends. `hala` equal
        /// to 1 measures angles with Y flipped. Returns 0, 1 (tangent), 2, 11 or 12, and fills
        /// intersection1 and intersection2 as the two roots.
        /// </summary>
        public static int LineArchIntersection2DTrim(int hala,double cx, double cy, double radius, double Angle1,double Angle3, double X1, double Y1, double X2,double Y2)
        {

      
            // Snapping tolerance in drawing units: a computed coordinate this close to an endpoint
            // coordinate is replaced by it, so a hit exactly at an endpoint still passes the
            // bounding-box test after float rounding.
            double lim1 = 0.001;
            // Widens the arc range by this much at both ends, so a point at an arc endpoint is not
            // lost to rounding in Atan2.
            double limit_a = 0.01; //derece cinsinden
            // Calculate A,B,C according to the equation of a circle and a line
            double A = (X2 - X1) * (X2 - X1) + (Y2 - Y1) * (Y2 - Y1);
            // With t = 0 at (X1,Y1) and t = 1 at (X2,Y2), A is the squared segment length, so
            // roots between 0 and 1 lie on the segment and any other root lies on the line's
            // extension.
            double B = 2 * ((X2 - X1) * (X1 - cx) + (Y2 - Y1) * (Y1 - cy));
            double C = (X1 - cx) * (X1 - cx) + (Y1 - cy) * (Y1 - cy) - radius * radius;
            // the discriminant of the resulting quadratic equation
            double delta = B * B - 4 * A * C;
            // solve for t, and get the x, y value of the intersection
            if (A <= 0.0000001 || delta < 0)
            {
                //kesişim yok
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                // A near-zero A means the two endpoints coincide and there is no direction to
                // solve along; both points are set to NaN before returning 0, so values from an
                // earlier call do not remain.
                return 0;
            }
            else if (delta == 0)
            {
                //kesişim var
                double t = -B / (2 * A);
                // A zero discriminant gives a single root, the point where the line just touches
                // the circle.
                intersection1 = new PointF((float)(X1 + t * (X2 - X1)), (float)(Y1 + t * (Y2 - Y1)));
                intersection2 = new PointF(float.NaN, float.NaN);
                int ret1 = 1;
                double X11 = intersection1.X;
                double Y11 = intersection1.Y;
                // The snapped copies X11/Y11 are used only for the tests; intersection1 itself
                // keeps the unsnapped float value.
                if (Math.Abs(X1 - X11) <= lim1) { X11 = X1; }
                if (Math.Abs(X2 - X11) <= lim1) { X11 = X2; }
                if (Math.Abs(Y1 - Y11) <= lim1) { Y11 = Y1; }
                if (Math.Abs(Y2 - Y11) <= lim1) { Y11 = Y2; }
                // The point is already on the infinite line, so lying inside the segment's
                // bounding box means it lies on the segment; any coordinate beyond both endpoints
                // rejects it.
                if (X11 > X1 & X11 > X2) { ret1 = 0; }
                if (X11 < X1 & X11 < X2) { ret1 = 0; }
                if (Y11 > Y1 & Y11 > Y2) { ret1 = 0; }
                if (Y11 < Y1 & Y11 < Y2) { ret1 = 0; }
      
                // Polar angle of the point about the centre. With hala == 1 the Y difference is
                // negated, so for centre (0,0) and point (0,5) the angle is 90° when hala is 0 but
                // 270° when hala is 1.
                double angle3X = Math.Atan2((double)Y11 - cy, (double)X11 - cx);
                if (hala == 1) angle3X = Math.Atan2((double)cy - Y11, (double)X11 - cx);
                    double angle33X = angle3X * 180 / Math.PI;
                    // Atan2 yields -180..180 after conversion; adding 360 to negative values maps
                    // the angle into 0..360 to match Angle1 and Angle3.
                    if (angle33X < 0) angle33X = 360 + angle33X;
                    int ret3 = 0;
                    // When Angle1 <= Angle3 the arc is one plain interval; otherwise it wraps
                    // through 0. For Angle1 = 300 and Angle3 = 30, a point at 350° passes the
                    // first test below, one at 10° passes the second, and one at 100° passes
                    // neither.
                    if (Angle1 <= Angle3)
                    { if (angle33X >=( Angle1- limit_a)  & angle33X <= (Angle3+ limit_a)) ret3 = 1; }
                    else
                    {
                        if (angle33X >= (Angle1 - limit_a) & angle33X <= (360+ limit_a)) ret3 = 1;
                        if (angle33X >= (0 - limit_a) & angle33X <= (Angle3 + limit_a)) ret3 = 1;
                    }
                    // A point off the arc is rejected even if it lies on the segment.
                    if (ret3 == 0) { ret1 = 0; }
                return ret1;
            }
            else
            {
                // intersection1 comes from the +sqrt root and intersection2 from the −sqrt root.
                // For centre (0,0), radius 1 and segment (-2,0)-(2,0): A = 16, B = -16, C = 3,
                // delta = 64, so t = 0.75 gives (1,0) and t = 0.25 gives (-1,0).
                double t = -(B) + Math.Sqrt(delta);
                t = t / (2 * A);
                intersection1 = new PointF((float)(X1 + t * (X2 - X1)), (float)(Y1 + t * (Y2 - Y1)));
                t = -(B) - Math.Sqrt(delta);
                t = t / (2 * A);
                intersection2 = new PointF((float)(X1 + t * (X2 - X1)), (float)(Y1 + t * (Y2 - Y1)));
                int ret = 0, ret3 = 0;
                //Intersection point should be on the line
                int ret1 = 1, ret2 = 1;
                double X11 = intersection1.X;
                double Y11 = intersection1.Y;
                if (Math.Abs(X1 - X11) <= lim1) { X11 = X1; }
                if (Math.Abs(X2 - X11) <= lim1) { X11 = X2; }
                if (Math.Abs(Y1 - Y11) <= lim1) { Y11 = Y1; }
                if (Math.Abs(Y2 - Y11) <= lim1) { Y11 = Y2; }
                if (X11 > X1 & X11 > X2) { ret1 = 0; }
                if (X11 < X1 & X11 < X2) { ret1 = 0; }
                if (Y11 > Y1 & Y11 > Y2) { ret1 = 0; }
                if (Y11 < Y1 & Y11 < Y2) { ret1 = 0; }
                    // Same angle test as in the tangent branch, applied to intersection1.
                    double angle3X = Math.Atan2((double)Y11 - cy, (double)X11 - cx);
                if (hala == 1) angle3X = Math.Atan2((double)cy - Y11, (double)X11 - cx);
                double angle33X = angle3X * 180 / Math.PI;
                    if (angle33X < 0) angle33X = 360 + angle33X;
                    if (Angle1 <= Angle3)
                {
                    if (angle33X >= (Angle1 - limit_a) & angle33X <= (Angle3 + limit_a)) ret3 = 1;
                }
                else
                {
                    if (angle33X >= (Angle1 - limit_a) & angle33X <= (360 + limit_a)) ret3 = 1;
                    if (angle33X >= (0 - limit_a) & angle33X <= (Angle3 + limit_a)) ret3 = 1;
                }
                if (ret3 == 0) { ret1 = 0; }
                    // The second root goes through the same snapping, bounding-box and arc-angle
                    // tests, this time clearing ret2.
                    X11 = intersection2.X;
                Y11 = intersection2.Y;
                if (Math.Abs(X1 - X11) <= lim1) { X11 = X1; }
                if (Math.Abs(X2 - X11) <= lim1) { X11 = X2; }
                if (Math.Abs(Y1 - Y11) <= lim1) { Y11 = Y1; }
                if (Math.Abs(Y2 - Y11) <= lim1) { Y11 = Y2; }
                if (X11 > X1 & X11 > X2) { ret2 = 0; }
                if (X11 < X1 & X11 < X2) { ret2 = 0; }
                if (Y11 > Y1 & Y11 > Y2) { ret2 = 0; }
                if (Y11 < Y1 & Y11 < Y2) { ret2 = 0; }
                 angle3X = Math.Atan2((double)Y11 - cy, (double)X11 - cx);
                if (hala == 1) angle3X = Math.Atan2((double)cy - Y11, (double)X11 - cx);
                angle33X = angle3X * 180 / Math.PI;
                    if (angle33X < 0) angle33X = 360 + angle33X;
                    ret3 = 0;
                    if (Angle1 <= Angle3)
                    {
                        if (angle33X >= ( Angle1- limit_a) & angle33X <= ( Angle3+ limit_a)) ret3 = 1;
                    }
                    else
                    {
                        if (angle33X >= (Angle1 - limit_a) & angle33X <= (360+ limit_a)) ret3 = 1;
                        if (angle33X >= (0 - limit_a) & angle33X <= ( Angle3+ limit_a)) ret3 = 1;
                    }
                    if (ret3 == 0) { ret2 = 0; }
                // Combines the two flags into the return code; ret stays 0 when both fail. In the
                // example above with Angle1 = 0 and Angle3 = 90, (1,0) is at 0° and passes, while
                // (-1,0) is at 180° and fails, so the method returns 11.
                if (ret1 == 1 & ret2 == 1) ret = 2;
                if (ret1 == 0 & ret2 == 1) ret = 12;
                if (ret1 == 1 & ret2 == 0) ret = 11;
                return ret;
            }
        }
        /// <summary>
        /// Solves the same circle/segment quadratic as LineArchIntersection2DTrim and fills
        /// intersection1 and intersection2 the same way. Its return code is built from the segment
        /// bounding-box tests: 0 with no real root, 1 or 0 for a tangent point on or off the
        /// segment, and 2, 11, 12 or 0 for two roots depending on which lie on the segment.
        /// </summary>
        public static int LineArchIntersection2DExtendArch(int hala, double cx, double cy, double radius, double Angle1, double Angle3, double X1, double Y1, double X2, double Y2)
        {
            // Same endpoint-snapping tolerance as in the trimming variant; no angular tolerance is
            // defined here.
            double lim1 = 0.001;
            // Calculate A,B,C according to the equation of a circle and a line
            double A = (X2 - X1) * (X2 - X1) + (Y2 - Y1) * (Y2 - Y1);
            double B = 2 * ((X2 - X1) * (X1 - cx) + (Y2 - Y1) * (Y1 - cy));
            double C = (X1 - cx) * (X1 - cx) + (Y1 - cy) * (Y1 - cy) - radius * radius;
            // the discriminant of the resulting quadratic equation
            double delta = B * B - 4 * A * C;
            // solve for t, and get the x, y value of the intersection
            if (A <= 0.0000001 || delta < 0)
            {   
                //kesişim yok
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            else if (delta == 0)
            {
                
                //kesişim var
                double t = -B / (2 * A);
                intersection1 = new PointF((float)(X1 + t * (X2 - X1)), (float)(Y1 + t * (Y2 - Y1)));
                intersection2 = new PointF(float.NaN, float.NaN);
                int ret1 = 1;
                double X11 = intersection1.X;
                double Y11 = intersection1.Y;
                if (Math.Abs(X1 - X11) <= lim1) { X11 = X1; }
                if (Math.Abs(X2 - X11) <= lim1) { X11 = X2; }
                if (Math.Abs(Y1 - Y11) <= lim1) { Y11 = Y1; }
                if (Math.Abs(Y2 - Y11) <= lim1) { Y11 = Y2; }
                // Rejects the tangent point when any coordinate lies beyond both endpoints.
                if (X11 > X1 & X11 > X2) { ret1 = 0; }
                if (X11 < X1 & X11 < X2) { ret1 = 0; }
                if (Y11 > Y1 & Y11 > Y2) { ret1 = 0; }
                if (Y11 < Y1 & Y11 < Y2) { ret1 = 0; }
                double angle3X = Math.Atan2((double)Y11 - cy, (double)X11 - cx);
                if (hala == 1) angle3X = Math.Atan2((double)cy - Y11, (double)X11 - cx);
                double angle33X = angle3X * 180 / Math.PI;
                if (angle33X < 0) angle33X = 360 + angle33X;
                int ret3 = 0;
                if (Angle1 <= Angle3)
                { if (angle33X >= Angle1 & angle33X <= Angle3) ret3 = 1; }
                else
                {
                    if (angle33X >= Angle1 & angle33X <= 360) ret3 = 1;
                    if (angle33X >= 0 & angle33X <= Angle3) ret3 = 1;
                }
            
                // The returned value is the segment test result for the tangent point.
                return ret1;
            }
            else
            {
                double t = -(B) + Math.Sqrt(delta);
                t = t / (2 * A);
                intersection1 = new PointF((float)(X1 + t * (X2 - X1)), (float)(Y1 + t * (Y2 - Y1)));
                t = -(B) - Math.Sqrt(delta);
                t = t / (2 * A);
                intersection2 = new PointF((float)(X1 + t * (X2 - X1)), (float)(Y1 + t * (Y2 - Y1)));
                // ret starts at 2, so it stays 2 when both roots lie on the segment and only the
                // checks at the end lower it.
                int ret = 2, ret3 = 0;
                //Intersection point should be on the line
                int ret1 = 1, ret2 = 1;
                double X11 = intersection1.X;
                double Y11 = intersection1.Y;
                if (Math.Abs(X1 - X11) <= lim1) { X11 = X1; }
                if (Math.Abs(X2 - X11) <= lim1) { X11 = X2; }
                if (Math.Abs(Y1 - Y11) <= lim1) { Y11 = Y1; }
                if (Math.Abs(Y2 - Y11) <= lim1) { Y11 = Y2; }
                // ret1 is cleared when intersection1 falls outside the segment's bounding box.
                if (X11 > X1 & X11 > X2) { ret1 = 0; }
                if (X11 < X1 & X11 < X2) { ret1 = 0; }
                if (Y11 > Y1 & Y11 > Y2) { ret1 = 0; }
                if (Y11 < Y1 & Y11 < Y2) { ret1 = 0; }
                double angle3X = Math.Atan2((double)Y11 - cy, (double)X11 - cx);
                if (hala == 1) angle3X = Math.Atan2((double)cy - Y11, (double)X11 - cx);
                double angle33X = angle3X * 180 / Math.PI;
                if (angle33X < 0) angle33X = 360 + angle33X;
                if (Angle1 <= Angle3)

                {
                    if (angle33X >= Angle1 & angle33X <= Angle3) ret3 = 1;
                }
                else
                {
                  
                    if (angle33X >= Angle1 & angle33X <= 360) ret3 = 1;
                    if (angle33X >= 0 & angle33X <= Angle3) ret3 = 1;
                }
               
                X11 = intersection2.X;
                Y11 = intersection2.Y;
                if (Math.Abs(X1 - X11) <= lim1) { X11 = X1; }
                if (Math.Abs(X2 - X11) <= lim1) { X11 = X2; }
                if (Math.Abs(Y1 - Y11) <= lim1) { Y11 = Y1; }
                if (Math.Abs(Y2 - Y11) <= lim1) { Y11 = Y2; }
                // ret2 is cleared when intersection2 falls outside the segment's bounding box.
                if (X11 > X1 & X11 > X2) { ret2 = 0; }
                if (X11 < X1 & X11 < X2) { ret2 = 0; }
                if (Y11 > Y1 & Y11 > Y2) { ret2 = 0; }
                if (Y11 < Y1 & Y11 < Y2) { ret2 = 0; }
                angle3X = Math.Atan2((double)Y11 - cy, (double)X11 - cx);
                if (hala == 1) angle3X = Math.Atan2((double)cy - Y11, (double)X11 - cx);
                angle33X = angle3X * 180 / Math.PI;
                if (angle33X < 0) angle33X = 360 + angle33X;
                ret3 = 0;
                if (Angle1 <= Angle3)
                {
                    if (angle33X >= Angle1 & angle33X <= Angle3) ret3 = 1;
                }
                else
                {
                    if (angle33X >= Angle1 & angle33X <= 360) ret3 = 1;
                    if (angle33X >= 0 & angle33X <= Angle3) ret3 = 1;
                }
          
                // Both roots off the segment gives 0; exactly one on it gives 11 (intersection1)
                // or 12 (intersection2).
                if (ret1 == 0 & ret2 == 0) ret = 0;
                if (ret1 == 0 & ret2 == 1) ret = 12;
                if (ret1 == 1 & ret2 == 0) ret = 11;
                return ret;
            }
        }




        /// <summary>
        /// Intersects the full line through (X1,Y1)-(X2,Y2) with an ellipse centred at (cx,cy),
        /// semi-axes radius1 along its rotated X axis and radius2 along its rotated Y axis, rotated
        /// by RotatedAngle degrees. It keeps points that lie beyond the segment's ends: a tangent
        /// point off the segment returns 1; for two roots it returns 2 if both are off the segment,
        /// 11 or 12 if only intersection1 or intersection2 is, and 0 if both lie on it.
        /// </summary>
        public static int LineEllipseIntersections2DExtend(double cx, double cy, double radius1, double radius2, double RotatedAngle, double X1, double Y1, double X2, double Y2)
        {
            double lim1 = 0.001;
            // The code values actually produced are 0, 1, 2, 11 and 12, as set further down.
            int ret = 0;  // eğer herhangi bir kesişim nktası yoksa, 0
            //ret = 1; kesğim noktası bulundu
            //ret = 2; 2 tane kesim noktası bulundu

            double angle = RotatedAngle * Math.PI / 180;
            // The untransformed endpoints are kept because the bounding-box tests run in world
            // coordinates, after the intersection points are rotated back.
            double X1_ = X1, Y1_ = Y1, X2_ = X2, Y2_ = Y2;
            // Moving the centre to the origin and then rotating by -RotatedAngle puts the ellipse
            // in its axis-aligned form x²/a² + y²/b² = 1. For RotatedAngle = 90, a relative point
            // (0,2) becomes (2,0), so radius1 lies along the world direction at 90°.
            X1 = X1 - cx; Y1 = Y1 - cy; X2 = X2 - cx; Y2 = Y2 - cy;
            //ellipsi döndür
            double x1 = X1 * Math.Cos(angle) + Y1 * Math.Sin(angle);
            double y1 = (-1) * X1 * Math.Sin(angle) + Y1 * Math.Cos(angle);
            X1 = x1; Y1 = y1;
            //line döndür
            double x2 = X2 * Math.Cos(angle) + Y2 * Math.Sin(angle);
            double y2 = (-1) * X2 * Math.Sin(angle) + Y2 * Math.Cos(angle);
            X2 = x2; Y2 = y2;

            double a = radius1; double b = radius2;
            double deltaX = X2 - X1; double deltaY = Y2 - Y1;

            // Substituting the rotated parametric line into x²/a² + y²/b² = 1 gives A·t² + B·t + C
            // = 0. For a = 2, b = 1, no rotation and segment (-1,0)-(1,0): A = 1, B = -1, C =
            // -0.75, delta = 4.
            double A = Math.Pow(deltaX, 2) / Math.Pow(a, 2) + Math.Pow(deltaY, 2) / Math.Pow(b, 2);
            double B = (2 * X1 * deltaX) / Math.Pow(a, 2) + (2 * Y1 * deltaY) / Math.Pow(b, 2);
            double C = Math.Pow(X1, 2) / Math.Pow(a, 2) + Math.Pow(Y1, 2) / Math.Pow(b, 2) - 1;
            // the discriminant of the resulting quadratic equation
            double delta = B * B - 4 * A * C;
            // sinde kesim noktasının olması için
            if (A <= 0.0000001 || delta < 0)
            {
                //kesişim yok
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                ret = 0;
            }
            //tek bir kesişim noktasının olması için (teğet)
            if (delta == 0)
            {
                // Tangent case: the single root is evaluated in the ellipse frame and then
                // converted back to world coordinates.
                double t = -B / (2 * A);
                double xx = X1 + (X2 - X1) * t, yy = Y1 + (Y2 - Y1) * t;
                // Rotating by +RotatedAngle (the -angle passed to these formulas) and adding the
                // centre back undoes the transform applied to the endpoints.
                x1 = (xx) * Math.Cos(-angle) + (yy) * Math.Sin(-angle);
                y1 = (-1) * (xx) * Math.Sin(-angle) + (yy) * Math.Cos(-angle);
                xx = x1 + cx;
                yy = y1 + cy;
                intersection1 = new PointF((float)xx, (float)yy);
                intersection2 = new PointF(float.NaN, float.NaN);
                ret = 0;

                double X11 = intersection1.X;
                double Y11 = intersection1.Y;
                if (Math.Abs(X1_ - X11) <= lim1) { X11 = X1_; }
                if (Math.Abs(X2_ - X11) <= lim1) { X11 = X2_; }
                if (Math.Abs(Y1_ - Y11) <= lim1) { Y11 = Y1_; }
                if (Math.Abs(Y2_ - Y11) <= lim1) { Y11 = Y2_; }
                // In this extending variant the flag is inverted: ret becomes 1 only when the
                // tangent point lies outside the segment's bounding box.
                if (X11 > X1_ & X11 > X2_) { ret = 1; }
                if (X11 < X1_ & X11 < X2_) { ret = 1; }
                if (Y11 > Y1_ & Y11 > Y2_) { ret = 1; }
                if (Y11 < Y1_ & Y11 < Y2_) { ret = 1; }
            }
            if (delta > 0)
            {
                // In the example above, t = 1.5 gives (2,0) and t = -0.5 gives (-2,0); both lie
                // beyond the segment (-1,0)-(1,0).
                double t = (-B + Math.Sqrt(delta)) / (2 * A);
                double xx = X1 + (X2 - X1) * t, yy = Y1 + (Y2 - Y1) * t;
                x1 = (xx) * Math.Cos(-angle) + (yy) * Math.Sin(-angle);
                y1 = (-1) * (xx) * Math.Sin(-angle) + (yy) * Math.Cos(-angle);
                xx = x1 + cx;
                yy = y1 + cy;
                intersection1 = new PointF((float)xx, (float)yy);
                t = (-B - Math.Sqrt(delta)) / (2 * A);
                xx = X1 + (X2 - X1) * t; yy = Y1 + (Y2 - Y1) * t;
                x1 = (xx) * Math.Cos(-angle) + (yy) * Math.Sin(-angle);
                y1 = (-1) * (xx) * Math.Sin(-angle) + (yy) * Math.Cos(-angle);
                xx = x1 + cx;
                yy = y1 + cy;
                intersection2 = new PointF((float)xx, (float)yy);
                ret = 0;

                // ret1 and ret2 start at 0 and are set to 1 when the matching point falls outside
                // the segment's bounding box.
                int ret1 = 0, ret2 = 0;
                double X11 = intersection1.X;
                double Y11 = intersection1.Y;
                if (Math.Abs(X1_ - X11) <= lim1) { X11 = X1_; }
                if (Math.Abs(X2_ - X11) <= lim1) { X11 = X2_; }
                if (Math.Abs(Y1_ - Y11) <= lim1) { Y11 = Y1_; }
                if (Math.Abs(Y2_ - Y11) <= lim1) { Y11 = Y2_; }
                if (X11 > X1_ & X11 > X2_) { ret1 = 1; }
                if (X11 < X1_ & X11 < X2_) { ret1 = 1; }
                if (Y11 > Y1_ & Y11 > Y2_) { ret1 = 1; }
                if (Y11 < Y1_ & Y11 < Y2_) { ret1 = 1; }
                X11 = intersection2.X;
                Y11 = intersection2.Y;
                if (Math.Abs(X1_ - X11) <= lim1) { X11 = X1_; }
                if (Math.Abs(X2_ - X11) <= lim1) { X11 = X2_; }
                if (Math.Abs(Y1_ - Y11) <= lim1) { Y11 = Y1_; }
                if (Math.Abs(Y2_ - Y11) <= lim1) { Y11 = Y2_; }
                if (X11 > X1_ & X11 > X2_) { ret2 = 1; }
                if (X11 < X1_ & X11 < X2_) { ret2 = 1; }
                if (Y11 > Y1_ & Y11 > Y2_) { ret2 = 1; }
                if (Y11 < Y1_ & Y11 < Y2_) { ret2 = 1; }
                // In the example both points are outside the segment, so the method returns 2; a
                // longer segment (-4,0)-(4,0) contains both points and returns 0.
                if (ret1 == 1 & ret2 == 1) ret = 2;
                if (ret1 == 0 & ret2 == 1) ret = 12;
                if (ret1 == 1 & ret2 == 0) ret = 11;
            }
            return ret;
        }
        /// <summary>
        /// Same rotated-ellipse solution as LineEllipseIntersections2DExtend, but it keeps points
        /// lying on the segment: a tangent point on the segment returns 1, and two roots return 2,
        /// 11 or 12 by which lie on it, otherwise 0. The hala argument is not read.
        /// </summary>
        public static int LineEllipseIntersections2DTrim(int hala, double cx, double cy, double radius1, double radius2, double RotatedAngle, double X1, double Y1, double X2, double Y2)
        {
            double lim1 = 0.001;
            int ret = 0;  // eğer herhangi bir kesişim nktası yoksa, 0
            //ret = 1; kesğim noktası bulundu
            //ret = 2; 2 tane kesim noktası bulundu

            double angle = RotatedAngle * Math.PI / 180;
            // Original endpoints kept for the world-space bounding-box tests after the points are
            // rotated back.
            double X1_ = X1, Y1_ = Y1, X2_ = X2, Y2_ = Y2;
            X1 = X1 - cx; Y1 = Y1 - cy; X2 = X2 - cx; Y2 = Y2 - cy;
            //ellipsi döndür
            double x1 = X1 * Math.Cos(angle) + Y1 * Math.Sin(angle);
            double y1 = (-1) * X1 * Math.Sin(angle) + Y1 * Math.Cos(angle);
            X1 = x1; Y1 = y1;
            //line döndür
            double x2 = X2 * Math.Cos(angle) + Y2 * Math.Sin(angle);
            double y2 = (-1) * X2 * Math.Sin(angle) + Y2 * Math.Cos(angle);
            X2 = x2; Y2 = y2;

            double a = radius1; double b = radius2;
            double deltaX = X2 - X1; double deltaY = Y2 - Y1;

            double A = Math.Pow(deltaX, 2) / Math.Pow(a, 2) + Math.Pow(deltaY, 2) / Math.Pow(b, 2);
            double B = (2 * X1 * deltaX) / Math.Pow(a, 2) + (2 * Y1 * deltaY) / Math.Pow(b, 2);
            double C = Math.Pow(X1, 2) / Math.Pow(a, 2) + Math.Pow(Y1, 2) / Math.Pow(b, 2) - 1;
            // the discriminant of the resulting quadratic equation
            double delta = B * B - 4 * A * C;
            // sinde kesim noktasının olması için
            if (A <= 0.0000001 || delta < 0)
            {
                //kesişim yok
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                ret = 0;
            }
            //tek bir kesişim noktasının olması için (teğet)
            if (delta == 0)
            {
                double t = -B / (2 * A);
                double xx = X1 + (X2 - X1) * t, yy = Y1 + (Y2 - Y1) * t;
                x1 = (xx) * Math.Cos(-angle) + (yy) * Math.Sin(-angle);
                y1 = (-1) * (xx) * Math.Sin(-angle) + (yy) * Math.Cos(-angle);
                xx = x1 + cx;
                yy = y1 + cy;
                intersection1 = new PointF((float)xx, (float)yy);
                intersection2 = new PointF(float.NaN, float.NaN);
                // The tangent point is assumed kept and cleared below if any coordinate lies
                // beyond both endpoints.
                ret = 1;

                double X11 = intersection1.X;
                double Y11 = intersection1.Y;
                if (Math.Abs(X1_ - X11) <= lim1) { X11 = X1_; }
                if (Math.Abs(X2_ - X11) <= lim1) { X11 = X2_; }
                if (Math.Abs(Y1_ - Y11) <= lim1) { Y11 = Y1_; }
                if (Math.Abs(Y2_ - Y11) <= lim1) { Y11 = Y2_; }
                if (X11 > X1_ & X11 > X2_) { ret = 0; }
                if (X11 < X1_ & X11 < X2_) { ret = 0; }
                if (Y11 > Y1_ & Y11 > Y2_) { ret = 0; }
                if (Y11 < Y1_ & Y11 < Y2_) { ret = 0; }
            }
            if (delta > 0)
            {
                double t = (-B + Math.Sqrt(delta)) / (2 * A);
                double xx = X1 + (X2 - X1) * t, yy = Y1 + (Y2 - Y1) * t;
                x1 = (xx) * Math.Cos(-angle) + (yy) * Math.Sin(-angle);
                y1 = (-1) * (xx) * Math.Sin(-angle) + (yy) * Math.Cos(-angle);
                xx = x1 + cx;
                yy = y1 + cy;
                intersection1 = new PointF((float)xx, (float)yy);
                t = (-B - Math.Sqrt(delta)) / (2 * A);
                xx = X1 + (X2 - X1) * t; yy = Y1 + (Y2 - Y1) * t;
                x1 = (xx) * Math.Cos(-angle) + (yy) * Math.Sin(-angle);
                y1 = (-1) * (xx) * Math.Sin(-angle) + (yy) * Math.Cos(-angle);
                xx = x1 + cx;
                yy = y1 + cy;
                intersection2 = new PointF((float)xx, (float)yy);
                ret = 0;

                // Here ret1 and ret2 start at 1 (on segment) and are cleared by a failing
                // bounding-box test, the reverse of the extending variant.
                int ret1 = 1, ret2 = 1;
                double X11 = intersection1.X;
                double Y11 = intersection1.Y;
                if (Math.Abs(X1_ - X11) <= lim1) { X11 = X1_; }
                if (Math.Abs(X2_ - X11) <= lim1) { X11 = X2_; }
                if (Math.Abs(Y1_ - Y11) <= lim1) { Y11 = Y1_; }
                if (Math.Abs(Y2_ - Y11) <= lim1) { Y11 = Y2_; }
                if (X11 > X1_ & X11 > X2_) { ret1 = 0; }
                if (X11 < X1_ & X11 < X2_) { ret1 = 0; }
                if (Y11 > Y1_ & Y11 > Y2_) { ret1 = 0; }
                if (Y11 < Y1_ & Y11 < Y2_) { ret1 = 0; }
                X11 = intersection2.X;
                Y11 = intersection2.Y;
                if (Math.Abs(X1_ - X11) <= lim1) { X11 = X1_; }
                if (Math.Abs(X2_ - X11) <= lim1) { X11 = X2_; }
                if (Math.Abs(Y1_ - Y11) <= lim1) { Y11 = Y1_; }
                if (Math.Abs(Y2_ - Y11) <= lim1) { Y11 = Y2_; }
                if (X11 > X1_ & X11 > X2_) { ret2 = 0; }
                if (X11 < X1_ & X11 < X2_) { ret2 = 0; }
                if (Y11 > Y1_ & Y11 > Y2_) { ret2 = 0; }
                if (Y11 < Y1_ & Y11 < Y2_) { ret2 = 0; }
                // With segment (-1,0)-(1,0) and a = 2, b = 1, both points (±2,0) fail and 0 is
                // returned; with (-4,0)-(4,0) both pass and 2 is returned.
                if (ret1 == 1 & ret2 == 1) ret = 2;
                if (ret1 == 0 & ret2 == 1) ret = 12;
                if (ret1 == 1 & ret2 == 0) ret = 11;


            }
            return ret;
        }
        /// <summary>
        /// Orijinal Çizim Alanının dışına taşan Elips Doğru Kesişimi 
        /// </summary>
        public static int LineArchEllipseIntersections2DExtend(int hala, double cx, double cy, double radius1, double radius2, double RotatedAngle,double Angle1,double Angle3, double X1, double Y1, double X2, double Y2)
        {
            // Intersects a line with an arc of a rotated ellipse, keeping points that lie beyond
            // the segment's ends and inside the arc range Angle1..Angle3. The arc angle of each
            // point is its polar angle about the centre, measured with Y flipped when hala is 1
            // and then shifted by RotatedAngle into the ellipse's own frame. Returns 0, 1, 2, 11
            // or 12 as described at the top of the file.
            double lim1 = 0.001;
            // The codes noted below describe the two-root case; the tangent case returns 1 or 0.
            int ret = 0;  // eğer herhangi bir kesişim nktası yoksa, 0
            //ret = 12; kesişim 1 nolu noktada
            //ret = 11; kesişim 2 nolu noktada
            //ret = 2; 2 tane kesim noktası bulundu

            double angle = RotatedAngle * Math.PI / 180;
            double X1_ = X1, Y1_ = Y1, X2_ = X2, Y2_ = Y2;
            X1 = X1 - cx; Y1 = Y1 - cy; X2 = X2 - cx; Y2 = Y2 - cy;
            //ellipsi döndür
            double x1 = X1 * Math.Cos(angle) + Y1 * Math.Sin(angle);
            double y1 = (-1) * X1 * Math.Sin(angle) + Y1 * Math.Cos(angle);
            X1 = x1; Y1 = y1;
            //line döndür
            double x2 = X2 * Math.Cos(angle) + Y2 * Math.Sin(angle);
            double y2 = (-1) * X2 * Math.Sin(angle) + Y2 * Math.Cos(angle);
            X2 = x2; Y2 = y2;

            double a = radius1; double b = radius2;
            double deltaX = X2 - X1; double deltaY = Y2 - Y1;

            double A = Math.Pow(deltaX, 2) / Math.Pow(a, 2) + Math.Pow(deltaY, 2) / Math.Pow(b, 2);
            double B = (2 * X1 * deltaX) / Math.Pow(a, 2) + (2 * Y1 * deltaY) / Math.Pow(b, 2);
            double C = Math.Pow(X1, 2) / Math.Pow(a, 2) + Math.Pow(Y1, 2) / Math.Pow(b, 2) - 1;
            // the discriminant of the resulting quadratic equation
            double delta = B * B - 4 * A * C;
            // sinde kesim noktasının olması için
            if (A <= 0.0000001 || delta < 0)
            {
                //kesişim yok
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                ret = 0;
            }
            //tek bir kesişim noktasının olması için (teğet)
            if (delta == 0)
            {
                double t = -B / (2 * A);
                double xx = X1 + (X2 - X1) * t, yy = Y1 + (Y2 - Y1) * t;
                x1 = (xx) * Math.Cos(-angle) + (yy) * Math.Sin(-angle);
                y1 = (-1) * (xx) * Math.Sin(-angle) + (yy) * Math.Cos(-angle);
                xx = x1 + cx;
                yy = y1 + cy;
                intersection1 = new PointF((float)xx, (float)yy);
                intersection2 = new PointF(float.NaN, float.NaN);
                ret = 0;

                double X11 = intersection1.X;
                double Y11 = intersection1.Y;
                if (Math.Abs(X1_ - X11) <= lim1) { X11 = X1_; }
                if (Math.Abs(X2_ - X11) <= lim1) { X11 = X2_; }
                if (Math.Abs(Y1_ - Y11) <= lim1) { Y11 = Y1_; }
                if (Math.Abs(Y2_ - Y11) <= lim1) { Y11 = Y2_; }
                // As in LineEllipseIntersections2DExtend, the tangent point is flagged when it
                // lies outside the segment's bounding box.
                if (X11 > X1_ & X11 > X2_) { ret = 1; }
                if (X11 < X1_ & X11 < X2_) { ret = 1; }
                if (Y11 > Y1_ & Y11 > Y2_) { ret = 1; }
                if (Y11 < Y1_ & Y11 < Y2_) { ret = 1; }
                // Polar angle of the tangent point, with hala choosing the Y direction as in the
                // circular-arc methods.
                double angle3X = Math.Atan2((double)Y11 - cy, (double)X11 - cx);
                if (hala == 1) angle3X = Math.Atan2((double)cy - Y11, (double)X11 - cx);
                    double angle33X = angle3X * 180 / Math.PI;
                    if (angle33X < 0) angle33X = 360 + angle33X;
                    // Removes the ellipse rotation so Angle1 and Angle3 are compared in the
                    // ellipse's frame. With hala 1 the Y flip reverses the angle direction, so the
                    // rotation is added instead. For hala 0, RotatedAngle 30 and a point at 10°,
                    // the result is -20°, wrapped to 340° below.
                    if (hala == 0) angle33X -= RotatedAngle;
                    if (hala == 1) angle33X += RotatedAngle;
                    if (angle33X < 0) angle33X = 360 + angle33X;
                    // The shift can push the angle out of 0..360 on either side, so it is wrapped
                    // once more before the range test.
                    if (angle33X >= 360) angle33X -= 360;
                    int ret3 = 0;
                    if (Angle1 <= Angle3)
                    { if (angle33X >= Angle1 & angle33X <= Angle3) ret3 = 1; }
                    else
                    {
                        if (angle33X >= Angle1 & angle33X <= 360) ret3 = 1;
                        if (angle33X >= 0 & angle33X <= Angle3) ret3 = 1;
                    }
                    // A tangent point outside the arc range gives 0 even when it lies beyond the
                    // segment.
                    if (ret3 == 0) { ret = 0; }
                }
            if (delta > 0)
            {
                double t = (-B + Math.Sqrt(delta)) / (2 * A);
                double xx = X1 + (X2 - X1) * t, yy = Y1 + (Y2 - Y1) * t;
                x1 = (xx) * Math.Cos(-angle) + (yy) * Math.Sin(-angle);
                y1 = (-1) * (xx) * Math.Sin(-angle) + (yy) * Math.Cos(-angle);
                xx = x1 + cx;
                yy = y1 + cy;
                intersection1 = new PointF((float)xx, (float)yy);
                t = (-B - Math.Sqrt(delta)) / (2 * A);
                xx = X1 + (X2 - X1) * t; yy = Y1 + (Y2 - Y1) * t;
                x1 = (xx) * Math.Cos(-angle) + (yy) * Math.Sin(-angle);
                y1 = (-1) * (xx) * Math.Sin(-angle) + (yy) * Math.Cos(-angle);
                xx = x1 + cx;
                yy = y1 + cy;
                intersection2 = new PointF((float)xx, (float)yy);
                ret = 0;

                // ret1 and ret2 start at 0 and become 1 only for a point outside the segment's
                // bounding box; the arc test below can clear them again.
                int ret1 = 0, ret2 = 0;
                double X11 = intersection1.X;
                double Y11 = intersection1.Y;
                if (Math.Abs(X1_ - X11) <= lim1) { X11 = X1_; }
                if (Math.Abs(X2_ - X11) <= lim1) { X11 = X2_; }
                if (Math.Abs(Y1_ - Y11) <= lim1) { Y11 = Y1_; }
                if (Math.Abs(Y2_ - Y11) <= lim1) { Y11 = Y2_; }
                if (X11 > X1_ & X11 > X2_) { ret1 = 1; }
                if (X11 < X1_ & X11 < X2_) { ret1 = 1; }
                if (Y11 > Y1_ & Y11 > Y2_) { ret1 = 1; }
                if (Y11 < Y1_ & Y11 < Y2_) { ret1 = 1; }
                // Same rotation-adjusted arc angle as in the tangent branch, computed for
                // intersection1.
                double angle3X = Math.Atan2((double)Y11 - cy, (double)X11 - cx);
                if (hala == 1) angle3X = Math.Atan2((double)cy - Y11, (double)X11 - cx);
                double angle33X = angle3X * 180 / Math.PI;
                if (angle33X < 0) angle33X = 360 + angle33X;
                if (hala == 0) angle33X -= RotatedAngle;
                if (hala == 1) angle33X += RotatedAngle;
                if (angle33X < 0) angle33X = 360 + angle33X;
                if (angle33X >= 360) angle33X -= 360;
                int ret3 = 0;
                if (Angle1 <= Angle3)
                {
                    if (angle33X >= Angle1 & angle33X <= Angle3) ret3 = 1;
                }
                else
                {
                    if (angle33X >= Angle1 & angle33X <= 360) ret3 = 1;
                    if (angle33X >= 0 & angle33X <= Angle3) ret3 = 1;
                }
                // intersection1 is kept only when it lies beyond the segment and also on the arc.
                if (ret3 == 0) { ret1 = 0; }
                X11 = intersection2.X;
                Y11 = intersection2.Y;
                if (Math.Abs(X1_ - X11) <= lim1) { X11 = X1_; }
                if (Math.Abs(X2_ - X11) <= lim1) { X11 = X2_; }
                if (Math.Abs(Y1_ - Y11) <= lim1) { Y11 = Y1_; }
                if (Math.Abs(Y2_ - Y11) <= lim1) { Y11 = Y2_; }
                if (X11 > X1_ & X11 > X2_) { ret2 = 1; }
                if (X11 < X1_ & X11 < X2_) { ret2 = 1; }
                if (Y11 > Y1_ & Y11 > Y2_) { ret2 = 1; }
                if (Y11 < Y1_ & Y11 < Y2_) { ret2 = 1; }
                // Arc angle for intersection2, computed the same way.
                angle3X = Math.Atan2((double)Y11 - cy, (double)X11 - cx);
                if (hala == 1) angle3X = Math.Atan2((double)cy - Y11, (double)X11 - cx);
                angle33X = angle3X * 180 / Math.PI;
                if (angle33X < 0) angle33X = 360 + angle33X;
                if (hala == 0) angle33X -= RotatedAngle;
                if (hala == 1) angle33X += RotatedAngle;
                if (angle33X < 0) angle33X = 360 + angle33X;
                if (angle33X >= 360) angle33X -= 360;
                ret3 = 0;
                if (Angle1 <= Angle3)
                {
                    if (angle33X >= Angle1 & angle33X <= Angle3) ret3 = 1;
                }
                else
                {
                    if (angle33X >= Angle1 & angle33X <= 360) ret3 = 1;
                    if (angle33X >= 0 & angle33X <= Angle3) ret3 = 1;
                }
                // intersection2 is kept only when it lies beyond the segment and also on the arc.
                if (ret3 == 0) { ret2 = 0; }
                // Both kept gives 2, only intersection1 gives 11, only intersection2 gives 12, and
                // neither leaves ret at 0.
                if (ret1 == 1 & ret2 == 1) ret = 2;
                if (ret1 == 0 & ret2 == 1) ret = 12;
                if (ret1 == 1 & ret2 == 0) ret = 11;
            }
            return ret;
        }
    }
}
