/*
 * Finds where a circle crosses a rotated ellipse by treating the circle as a closed polygon of
 * 1000 chords. Each chord is moved into the ellipse's axis-aligned frame and solved against the
 * ellipse equation as a quadratic. A root is kept only if, once moved back to drawing coordinates,
 * it lies inside that chord's bounding box. The two arc variants also filter each root by its
 * polar angle, measured about the ellipse centre in one and about the circle centre in the other.
 * Every search writes its hits into the class's intersectionPointX and intersectionPointY arrays
 * from index 1 and returns their count, so callers must read those arrays before the next search
 * replaces them. Small helpers compute rounded 2D and 3D distances and snap a point onto a joint
 * already in the model.
 */
using MIBEZO.Core.Model;
using System;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Computes the planar Euclidean distance between (X1,Y1) and (X2,Y2) and rounds it to the
        /// class's rounding digit count; for example (0,0) to (3,4) gives 5.
        /// </summary>
        public static double Length2D(double X1, double Y1, double X2, double Y2)
        {
            double X = Math.Pow(X1 - X2, 2);
            double Y = Math.Pow(Y1 - Y2, 2);
            double L = Math.Sqrt(X + Y);
            // Math.Round with a digit count uses its default midpoint-to-even mode, so two
            // distances compare equal only at the shared precision.
            double LL = System.Math.Round(L, rounding);
            return LL;
        }
        //**********************************************************************************
        public static double Length3D(double X1, double Y1, double Z1, double X2, double Y2, double Z2)
        {
            // Same distance as Length2D with the Z difference added under the root; for example
            // (0,0,0) to (1,2,2) gives 3 before rounding.
            double X = Math.Pow(X1 - X2, 2);
            double Y = Math.Pow(Y1 - Y2, 2);
            double Z = Math.Pow(Z1 - Z2, 2);
            double R = Math.Sqrt(X + Y + Z);
            double RR = System.Math.Round(R, rounding);
            return RR;
        }
        //**********************************************************************************
        /// <summary>
        /// Snaps a point to an existing joint within tolerance.
        /// Returns true if the point was snapped, and updates x,y,z to the joint coordinates.
        /// </summary>
        public static bool SnapToExistingJoint(ref double x, ref double y, ref double z, double tolerance = 0.01)
        {
            // The tolerance goes straight to the model lookup, and any index it returns is then
            // used to read that joint's stored coordinates through the analysis bridge.
            int idx = MIBEZO.Core.Model.StructuralModelMutationService.FindJointIndex(x, y, z, tolerance);
            // Only an index above zero counts as a match, so an index of 0 leaves x, y and z
            // unchanged and returns false, just as a negative one does.
            if (idx > 0)
            {
                x = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(idx);
                y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(idx);
                z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(idx);
                return true;
            }
            return false;
        }
        // Function to find the intersection points between a circle and an ellipse
        public static int CircleEllipseIntersections2DTrim(int hala, double cx, double cy, double radius1, double radius2, double RotatedAngle, double cxC, double cyC, double radiusC) // ************
        {
            // creat the cercle
            const int numPoints = 1000;
            // Samples are 2π/1000 apart, so the hits lie on the polygon and not on the true
            // circle, off from it by at most about radiusC·(1−cos(π/1000)), roughly radiusC times
            // 5e-6.
            double angleIncrement = 2 * Math.PI / numPoints;

            // The arrays hold numPoints + 1 slots and are filled from index 1, so slot 0 stays 0;
            // the packing step at the end keeps the same 1-based convention.
            double[] cxx = new double[numPoints + 1];
            double[] cyy = new double[numPoints + 1];
            for (int i = 1; i <= numPoints; i++)
            {
                // Angles run from one increment up to exactly 2π, so sample 1000 sits at the
                // circle's angle-0 point.
                double angle = angleIncrement * i;
                cxx[i] = cxC + Math.Cos(angle) * radiusC;
                cyy[i] = cyC + Math.Sin(angle) * radiusC;
            }

            // *************************************
            double[] intersectionPointX2 = new double[numPoints + 1];
            // For chord i, the X2/Y2 slots hold the first surviving hit and the X3/Y3 slots the
            // second; they are read back only for chords whose count says they were filled.
            double[] intersectionPointY2 = new double[numPoints + 1];

            double[] intersectionPointX3 = new double[numPoints + 1];
            double[] intersectionPointY3 = new double[numPoints + 1];

            // chordHitCounts[i] is 0, 1 or 2 and alone decides what the packing loop copies out;
            // entries never assigned keep their allocated 0.
            int[] chordHitCounts = new int[numPoints + 1];
            // *************************************
            double x1 = 0, y1 = 0, x2 = 0, y2 = 0;
            int NN = 0;
            // tol is an absolute distance in drawing units, used below to pull a hit onto a chord
            // endpoint coordinate so that rounding noise does not push it outside the inclusive
            // box test.
            double tol = .001;
            // tola is the ellipse rotation in radians: the forward step below rotates by −tola
            // into the ellipse frame, and the back step uses −tola in the same formulas to rotate
            // by +tola.
            double tola = RotatedAngle * Math.PI / 180;
            for (int i = 1; i <= numPoints; i++)
            {
                x1 = cxx[i];    // Get the current point
                y1 = cyy[i];
               

                if (i < numPoints)
                {
                    x2 = cxx[i + 1]; // Get the next point
                    y2 = cyy[i + 1];
                }
                else                    // The last segment loops back to the first point
                {
                    // Chord 1000 runs from the 2π sample back to sample 1, so the polygon closes
                    // with no gap.
                    x2 = cxx[1];
                    y2 = cyy[1];
                }

                // Check for intersection
                double x11 = x1, y11 = y1;
                // The endpoints are copied before they are transformed, because the snap and box
                // tests run in drawing coordinates after each hit has been moved back.
                double x22 = x2, y22 = y2;

                // Subtracting the ellipse centre and then applying (x cos θ + y sin θ, −x sin θ +
                // y cos θ) puts the chord in the ellipse's own frame; with 90 degrees, an offset
                // of (0,1) becomes (1,0), on the local radius1 axis.
                x1 -= cx; y1 -= cy; x2 -= cx; y2 -= cy;
                double xData1 = x1 * Math.Cos(tola) + y1 * Math.Sin(tola);
                double yData1 = -x1 * Math.Sin(tola) + y1 * Math.Cos(tola);

                x1 = xData1; y1 = yData1;

                xData1 = x2 * Math.Cos(tola) + y2 * Math.Sin(tola);
                yData1 = -x2 * Math.Sin(tola) + y2 * Math.Cos(tola);
                x2 = xData1; y2 = yData1;
                //************************************************
                //after rotation
                double a = radius1;
                double b = radius2;
                double dx = x2 - x1;
                double dy = y2 - y1;
                // Substituting P = P1 + t(P2 − P1) into x²/a² + y²/b² = 1 gives A t² + B t + C =
                // 0; t = 0 is the chord start and t = 1 its end. With P1 (0,0), P2 (4,0), a 2 and
                // b 1 this gives A = 4, B = 0, C = −1 and a discriminant of 16.
                double A = Math.Pow(dx, 2) / Math.Pow(a, 2) + Math.Pow(dy, 2) / Math.Pow(b, 2);
                double B = (2 * x1 * dx) / Math.Pow(a, 2) + (2 * y1 * dy) / Math.Pow(b, 2);
                double C = Math.Pow(x1, 2) / Math.Pow(a, 2) + Math.Pow(y1, 2) / Math.Pow(b, 2) - 1;
                double discriminant = B * B - 4 * A * C;
                // Given non-zero radii, A falls to about zero only when the chord has no length,
                // as when radiusC is 0 and every sample coincides; radius1 and radius2 divide
                // every coefficient, so both must be non-zero.
                if (A <= .0000001 || discriminant < 0)
                {
                    // Lines and ellipse don't intersect
                    NN = 0;
                    chordHitCounts[i] = 0;
                }
                // Only an exactly zero discriminant counts as a tangent with one touching point;
                // near-tangent chords take the two-root branch instead.
                if (discriminant == 0)
                {
                    // Line and ellipse intersect at one point
                    double t = -B / (2 * A);
                    double xIntersection = x1 + t * (x2 - x1);
                    double yIntersection = y1 + t * (y2 - y1);
                    //*********************************************
                    xData1 = xIntersection * Math.Cos(-tola) + yIntersection * Math.Sin(-tola);
                    yData1 = -xIntersection * Math.Sin(-tola) + yIntersection * Math.Cos(-tola);
                    //**************************************
                    NN = 1;

                    double xData11 = xData1 + cx, yData11 = yData1 + cy;
                    // Each axis is snapped on its own: within 0.001 of an endpoint's x or y, the
                    // hit takes that value exactly, and the test against the second endpoint runs
                    // last and can override the first.
                    if (Math.Abs(x11 - xData11) <= tol) xData11 = x11;
                    if (Math.Abs(x22 - xData11) <= tol) xData11 = x22;
                    if (Math.Abs(y11 - yData11) <= tol) yData11 = y11;
                    if (Math.Abs(y22 - yData11) <= tol) yData11 = y22;
                    // Because the hit already lies on the chord's line, rejecting it when it falls
                    // outside the chord's inclusive axis-aligned box on either axis acts as the 0
                    // ≤ t ≤ 1 check.
                    if (xData11 > x11 && xData11 > x22) NN = 0;
                    if (xData11 < x11 && xData11 < x22) NN = 0;
                    if (yData11 > y11 && yData11 > y22) NN = 0;
                    if (yData11 < y11 && yData11 < y22) NN = 0;

                    if (NN == 1)
                    {
                        chordHitCounts[i] = 1;
                        intersectionPointX2[i] = xData11; intersectionPointY2[i] = yData11;
                    }
                    else
                    {
                        chordHitCounts[i] = 0;
                    }

                }

                else if (discriminant > 0)
                {
                    NN = 0;

                    int parameter1 = 1, parameter2 = 1;
                    // Line and ellipse intersect at two points
                    double t1 = (-B + Math.Sqrt(discriminant)) / (2 * A);
                    double xIntersection1 = x1 + t1 * (x2 - x1);
                    double yIntersection1 = y1 + t1 * (y2 - y1);
                    xData1 = xIntersection1 * Math.Cos(-tola) + yIntersection1 * Math.Sin(-tola);
                    yData1 = -xIntersection1 * Math.Sin(-tola) + yIntersection1 * Math.Cos(-tola);

                    double xData11 = xData1 + cx, yData11 = yData1 + cy;
                    if (Math.Abs(x11 - xData11) <= tol) xData11 = x11;
                    if (Math.Abs(x22 - xData11) <= tol) xData11 = x22;
                    if (Math.Abs(y11 - yData11) <= tol) yData11 = y11;
                    if (Math.Abs(y22 - yData11) <= tol) yData11 = y22;
                    // parameter1 and parameter2 both start at 1 and are cleared independently, so
                    // each root is judged on its own box test.
                    if (xData11 > x11 && xData11 > x22) parameter1 = 0;
                    if (xData11 < x11 && xData11 < x22) parameter1 = 0;
                    if (yData11 > y11 && yData11 > y22) parameter1 = 0;
                    if (yData11 < y11 && yData11 < y22) parameter1 = 0;

                    double t2 = (-B - Math.Sqrt(discriminant)) / (2 * A);
                    double xIntersection2 = x1 + t2 * (x2 - x1);
                    double yIntersection2 = y1 + t2 * (y2 - y1);
                    double xData2 = xIntersection2 * Math.Cos(-tola) + yIntersection2 * Math.Sin(-tola);
                    double yData2 = -xIntersection2 * Math.Sin(-tola) + yIntersection2 * Math.Cos(-tola);

                    double xData22 = xData2 + cx, yData22 = yData2 + cy;
                    if (Math.Abs(x11 - xData22) <= tol) xData22 = x11;
                    if (Math.Abs(x22 - xData22) <= tol) xData22 = x22;
                    if (Math.Abs(y11 - yData22) <= tol) yData22 = y11;
                    if (Math.Abs(y22 - yData22) <= tol) yData22 = y22;
                    if (xData22 > x11 && xData22 > x22) parameter2 = 0;
                    if (xData22 < x11 && xData22 < x22) parameter2 = 0;
                    if (yData22 > y11 && yData22 > y22) parameter2 = 0;
                    if (yData22 < y11 && yData22 < y22) parameter2 = 0;

                    // The four combinations of parameter1 and parameter2 decide whether the chord
                    // stores 0, 1 or 2 hits; when both survive, the t1 point takes X2/Y2 and the
                    // t2 point X3/Y3.
                    if (parameter1 == 0 & parameter2 == 0)
                    {
                        NN = 0;
                        chordHitCounts[i] = 0;
                    }
                    if (parameter1 == 1 & parameter2 == 1)
                    {
                        NN = 2;
                        chordHitCounts[i] = 2;
                        intersectionPointX2[i] = xData11;
                        intersectionPointY2[i] = yData11;
                        intersectionPointX3[i] = xData22;
                        intersectionPointY3[i] = yData22;
                    }
                    // With only one survivor it always goes into the X2/Y2 slot, because the
                    // packing loop reads X3/Y3 only when chordHitCounts is 2.
                    if (parameter1 == 0 & parameter2 == 1)
                    {
                        NN = 1;
                        chordHitCounts[i] = 1;
                        intersectionPointX2[i] = xData22;
                        intersectionPointY2[i] = yData22;
                    }
                    if (parameter1 == 1 & parameter2 == 0)
                    {
                        chordHitCounts[i] = 1;
                        intersectionPointX2[i] = xData11;
                        intersectionPointY2[i] = yData11;
                    }
                }
            }
            // The results go into the class's intersectionPointX and intersectionPointY arrays,
            // which every search in this class reallocates, so any earlier results are gone after
            // this line.
            intersectionPointX = new double[numPoints + 1];
            intersectionPointY = new double[numPoints + 1];
            int inter = 0;
            // Hits are packed in chord order from index 1, following increasing sample angle; a
            // hit that snaps onto a vertex shared by two chords passes both inclusive box tests
            // and can be listed twice.
            for (int i = 1; i <= numPoints; i++)
            {
                if (chordHitCounts[i] == 1)
                {
                    inter = inter + 1;
                    intersectionPointX[inter] = intersectionPointX2[i]; intersectionPointY[inter] = intersectionPointY2[i];
                }
                if (chordHitCounts[i] == 2)
                {
                    inter = inter + 1;

                    intersectionPointX[inter] = intersectionPointX2[i];
                    intersectionPointY[inter] = intersectionPointY2[i];
                    inter = inter + 1;
                    intersectionPointX[inter] = intersectionPointX3[i];
                    intersectionPointY[inter] = intersectionPointY3[i];
                }
            }
            // The count is the number of valid entries, which sit at indices 1 through the count;
            // 0 means no crossing and leaves both arrays all zero.
            return inter;
        }
        //********************************************************************************
        public static int CircleArchEllipseIntersections2DTriem(int hala, double cx, double cy, double radius1, double radius2, double RotatedAngle, double Angle1, double Angle3, double cxC, double cyC, double radiusC)
        {
            // creat the cercle
            const int numPoints = 1000;
            // Builds the same 1000-chord polygon as CircleEllipseIntersections2DTrim; only the
            // acceptance test for each hit differs.
            double angleIncrement = 2 * Math.PI / numPoints;

            double[] cxx = new double[numPoints + 1];
            double[] cyy = new double[numPoints + 1];
            for (int i = 1; i <= numPoints; i++)
            {
                double angle = angleIncrement * i;
                cxx[i] = cxC + Math.Cos(angle) * radiusC;
                cyy[i] = cyC + Math.Sin(angle) * radiusC;
            }

            // *************************************
            double[] intersectionPointX2 = new double[numPoints + 1];
            double[] intersectionPointY2 = new double[numPoints + 1];

            double[] intersectionPointX3 = new double[numPoints + 1];
            double[] intersectionPointY3 = new double[numPoints + 1];

            // hitCountByChord plays the same role as chordHitCounts in
            // CircleEllipseIntersections2DTrim and drives the packing loop at the end.
            int[] hitCountByChord = new int[numPoints + 1];
            // *************************************
            double x1 = 0, y1 = 0, x2 = 0, y2 = 0;
            int NN = 0;
            double tol = .001;
            // tolA widens each arc limit by 0.01 degrees, so a hit sitting right at an arc end
            // survives rounding in the angle computation.
            double tolA = .01;
            double tola = RotatedAngle * Math.PI / 180;
            for (int i = 1; i <= numPoints; i++)
            {
                x1 = cxx[i];    // Get the current point
                y1 = cyy[i];
               

                if (i < numPoints)
                {
                    x2 = cxx[i + 1]; // Get the next point
                    y2 = cyy[i + 1];
                }
                else                    // The last segment loops back to the first point
                {
                    x2 = cxx[1];
                    y2 = cyy[1];
                }

                // Check for intersection
                double x11 = x1, y11 = y1;
                double x22 = x2, y22 = y2;

                // The same translation and −RotatedAngle rotation into the ellipse frame as in the
                // full-circle search.
                x1 -= cx; y1 -= cy; x2 -= cx; y2 -= cy;
                double xData1 = x1 * Math.Cos(tola) + y1 * Math.Sin(tola);
                double yData1 = -x1 * Math.Sin(tola) + y1 * Math.Cos(tola);

                x1 = xData1; y1 = yData1;

                xData1 = x2 * Math.Cos(tola) + y2 * Math.Sin(tola);
                yData1 = -x2 * Math.Sin(tola) + y2 * Math.Cos(tola);
                x2 = xData1; y2 = yData1;
                //************************************************
                //after rotation
                double a = radius1;
                double b = radius2;
                double dx = x2 - x1;
                double dy = y2 - y1;
                double A = Math.Pow(dx, 2) / Math.Pow(a, 2) + Math.Pow(dy, 2) / Math.Pow(b, 2);
                double B = (2 * x1 * dx) / Math.Pow(a, 2) + (2 * y1 * dy) / Math.Pow(b, 2);
                double C = Math.Pow(x1, 2) / Math.Pow(a, 2) + Math.Pow(y1, 2) / Math.Pow(b, 2) - 1;
                // Same quadratic in t as in the full-circle search; its roots are the chord line's
                // crossings with the ellipse in local coordinates.
                double discriminant = B * B - 4 * A * C;
                if (A <= .0000001 || discriminant < 0)
                {
                    // Lines and ellipse don't intersect
                    NN = 0;
                    hitCountByChord[i] = 0;
                }
                if (discriminant == 0)
                {
                    // Line and ellipse intersect at one point
                    double t = -B / (2 * A);
                    double xIntersection = x1 + t * (x2 - x1);
                    double yIntersection = y1 + t * (y2 - y1);
                    //*********************************************
                    xData1 = xIntersection * Math.Cos(-tola) + yIntersection * Math.Sin(-tola);
                    yData1 = -xIntersection * Math.Sin(-tola) + yIntersection * Math.Cos(-tola);
                    //**************************************
                    NN = 1;

                    double xData11 = xData1 + cx, yData11 = yData1 + cy;
                    if (Math.Abs(x11 - xData11) <= tol) xData11 = x11;
                    if (Math.Abs(x22 - xData11) <= tol) xData11 = x22;
                    if (Math.Abs(y11 - yData11) <= tol) yData11 = y11;
                    if (Math.Abs(y22 - yData11) <= tol) yData11 = y22;
                    if (xData11 > x11 && xData11 > x22) NN = 0;
                    if (xData11 < x11 && xData11 < x22) NN = 0;
                    if (yData11 > y11 && yData11 > y22) NN = 0;
                    if (yData11 < y11 && yData11 < y22) NN = 0;

                    // A tangent hit that passed the box test is also filtered by its polar angle
                    // about the ellipse centre (cx, cy), so only points on the Angle1 to Angle3
                    // part of the ellipse are kept.
                    if (NN != 0)
                    {
                        int NN1 = 0;
                        // Math.Atan2 returns radians in [−π, π]; when hala is 1 the vertical
                        // offset is negated, so the angle is measured with the y axis flipped.
                        double yy1 = Math.Atan2(yData11 - cy, xData11 - cx);
                        if (hala == 1) yy1 = Math.Atan2(cy - yData11, xData11 - cx);
                        double FaiEnd1 = yy1 * 180 / Math.PI;
                        // Negative degrees are raised by 360, which leaves the angle in [0, 360].
                        if (FaiEnd1 < 0) FaiEnd1 = 360 + FaiEnd1;
                        // Subtracting RotatedAngle, or adding it when hala is 1 to match the
                        // flipped axis, makes the angle relative to the ellipse's rotated first
                        // axis; any other hala value gets no offset.
                        if (hala == 0) FaiEnd1 = FaiEnd1 - RotatedAngle;
                        if (hala == 1) FaiEnd1 = FaiEnd1 + RotatedAngle;
                        // One correction each way brings the angle back into [0, 360) only while
                        // RotatedAngle stays within ±360; for example 20 − 45 = −25 becomes 335.
                        if (FaiEnd1 < 0) FaiEnd1 = FaiEnd1 + 360;
                        if (FaiEnd1 >= 360) FaiEnd1 = FaiEnd1 - 360;
                        // When Angle1 ≤ Angle3 the arc is a plain range; otherwise it wraps
                        // through 0, so with Angle1 300 and Angle3 60, an angle of 10 passes the
                        // second test and 320 passes the first.
                        if (Angle1 <= Angle3)
                        {
                            if (FaiEnd1 >= Angle1 - tolA & FaiEnd1 <= Angle3 + tolA) NN1 = 1;
                        }
                        else
                        {
                            if (FaiEnd1 >= Angle1 - tolA & FaiEnd1 <= 360 + tolA) NN1 = 1;
                            if (FaiEnd1 >= 0 - tolA & FaiEnd1 <= Angle3 + tolA) NN1 = 1;
                        }
                        // Failing the arc test only clears NN, so the tangent point then falls to
                        // a count of 0 below.
                        if (NN1 == 0) NN = 0;
                    }
                    if (NN == 1)
                    {
                        hitCountByChord[i] = 1;
                        intersectionPointX2[i] = xData11; intersectionPointY2[i] = yData11;
                    }
                    else
                    {
                        hitCountByChord[i] = 0;
                    }

                }

                else if (discriminant > 0)
                {
                    NN = 0;

                    int parameter1 = 1, parameter2 = 1;
                    // Line and ellipse intersect at two points
                    double t1 = (-B + Math.Sqrt(discriminant)) / (2 * A);
                    double xIntersection1 = x1 + t1 * (x2 - x1);
                    double yIntersection1 = y1 + t1 * (y2 - y1);
                    xData1 = xIntersection1 * Math.Cos(-tola) + yIntersection1 * Math.Sin(-tola);
                    yData1 = -xIntersection1 * Math.Sin(-tola) + yIntersection1 * Math.Cos(-tola);

                    double xData11 = xData1 + cx, yData11 = yData1 + cy;
                    if (Math.Abs(x11 - xData11) <= tol) xData11 = x11;
                    if (Math.Abs(x22 - xData11) <= tol) xData11 = x22;
                    if (Math.Abs(y11 - yData11) <= tol) yData11 = y11;
                    if (Math.Abs(y22 - yData11) <= tol) yData11 = y22;
                    if (xData11 > x11 && xData11 > x22) parameter1 = 0;
                    if (xData11 < x11 && xData11 < x22) parameter1 = 0;
                    if (yData11 > y11 && yData11 > y22) parameter1 = 0;
                    if (yData11 < y11 && yData11 < y22) parameter1 = 0;
                    // The arc test runs only when the first root already passed the box test, and
                    // it clears parameter1 if that root's angle lies outside the widened arc.
                    if (parameter1 != 0)
                    {
                        int NN1 = 0;
                        double yy1 = Math.Atan2(yData11 - cy, xData11 - cx);
                        if (hala == 1) yy1 = Math.Atan2(cy - yData11, xData11 - cx);
                        double FaiEnd1 = yy1 * 180 / Math.PI;
                        if (FaiEnd1 < 0) FaiEnd1 = 360 + FaiEnd1;
                        if (hala == 0) FaiEnd1 = FaiEnd1 - RotatedAngle;
                        if (hala == 1) FaiEnd1 = FaiEnd1 + RotatedAngle;
                        if (FaiEnd1 < 0) FaiEnd1 = FaiEnd1 + 360;
                        if (FaiEnd1 >= 360) FaiEnd1 = FaiEnd1 - 360;
                        if (Angle1 <= Angle3)
                        {
                            if (FaiEnd1 >= Angle1 - tolA & FaiEnd1 <= Angle3 + tolA) NN1 = 1;
                        }
                        else
                        {
                            if (FaiEnd1 >= Angle1 - tolA & FaiEnd1 <= 360 + tolA) NN1 = 1;
                            if (FaiEnd1 >= 0 - tolA & FaiEnd1 <= Angle3 + tolA) NN1 = 1;
                        }
                        if (NN1 == 0) parameter1 = 0;
                    }
                    // The second root goes through the same back-transform, snap, box test and arc
                    // test, each of which can only clear parameter2.
                    double t2 = (-B - Math.Sqrt(discriminant)) / (2 * A);
                    double xIntersection2 = x1 + t2 * (x2 - x1);
                    double yIntersection2 = y1 + t2 * (y2 - y1);
                    double xData2 = xIntersection2 * Math.Cos(-tola) + yIntersection2 * Math.Sin(-tola);
                    double yData2 = -xIntersection2 * Math.Sin(-tola) + yIntersection2 * Math.Cos(-tola);

                    double xData22 = xData2 + cx, yData22 = yData2 + cy;
                    if (Math.Abs(x11 - xData22) <= tol) xData22 = x11;
                    if (Math.Abs(x22 - xData22) <= tol) xData22 = x22;
                    if (Math.Abs(y11 - yData22) <= tol) yData22 = y11;
                    if (Math.Abs(y22 - yData22) <= tol) yData22 = y22;
                    if (xData22 > x11 && xData22 > x22) parameter2 = 0;
                    if (xData22 < x11 && xData22 < x22) parameter2 = 0;
                    if (yData22 > y11 && yData22 > y22) parameter2 = 0;
                    if (yData22 < y11 && yData22 < y22) parameter2 = 0;
                    if (parameter2 != 0)
                    {
                        int NN1 = 0;
                        double yy1 = Math.Atan2(yData22 - cy, xData22 - cx);
                        if (hala == 1) yy1 = Math.Atan2(cy - yData22, xData22 - cx);
                        double FaiEnd1 = yy1 * 180 / Math.PI;
                        if (FaiEnd1 < 0) FaiEnd1 = 360 + FaiEnd1;
                        if (hala == 0) FaiEnd1 = FaiEnd1 - RotatedAngle;
                        if (hala == 1) FaiEnd1 = FaiEnd1 + RotatedAngle;
                        if (FaiEnd1 < 0) FaiEnd1 = FaiEnd1 + 360;
                        if (FaiEnd1 >= 360) FaiEnd1 = FaiEnd1 - 360;
                        if (Angle1 <= Angle3)
                        {
                            if (FaiEnd1 >= Angle1 - tolA & FaiEnd1 <= Angle3 + tolA) NN1 = 1;
                        }
                        else
                        {
                            if (FaiEnd1 >= Angle1 - tolA & FaiEnd1 <= 360 + tolA) NN1 = 1;
                            if (FaiEnd1 >= 0 - tolA & FaiEnd1 <= Angle3 + tolA) NN1 = 1;
                        }
                        if (NN1 == 0) parameter2 = 0;
                    }
                    // The same four-way choice as in the full-circle search stores 0, 1 or 2 hits
                    // for this chord.
                    if (parameter1 == 0 & parameter2 == 0)
                    {
                        NN = 0;
                        hitCountByChord[i] = 0;
                    }
                    if (parameter1 == 1 & parameter2 == 1)
                    {
                        NN = 2;
                        hitCountByChord[i] = 2;
                        intersectionPointX2[i] = xData11;
                        intersectionPointY2[i] = yData11;
                        intersectionPointX3[i] = xData22;
                        intersectionPointY3[i] = yData22;
                    }
                    if (parameter1 == 0 & parameter2 == 1)
                    {
                        NN = 1;
                        hitCountByChord[i] = 1;
                        intersectionPointX2[i] = xData22;
                        intersectionPointY2[i] = yData22;
                    }
                    if (parameter1 == 1 & parameter2 == 0)
                    {
                        hitCountByChord[i] = 1;
                        intersectionPointX2[i] = xData11;
                        intersectionPointY2[i] = yData11;
                    }
                }
            }
            // The class's output arrays are reallocated here, so whatever the previous search left
            // in them is replaced.
            intersectionPointX = new double[numPoints + 1];
            intersectionPointY = new double[numPoints + 1];
            int inter = 0;
            // The packing matches the full-circle search: chord order, 1-based, with two-hit
            // chords giving their t1 point before their t2 point.
            for (int i = 1; i <= numPoints; i++)
            {
                if (hitCountByChord[i] == 1)
                {
                    inter = inter + 1;
                    intersectionPointX[inter] = intersectionPointX2[i]; intersectionPointY[inter] = intersectionPointY2[i];
                }
                if (hitCountByChord[i] == 2)
                {
                    inter = inter + 1;

                    intersectionPointX[inter] = intersectionPointX2[i];
                    intersectionPointY[inter] = intersectionPointY2[i];
                    inter = inter + 1;
                    intersectionPointX[inter] = intersectionPointX3[i];
                    intersectionPointY[inter] = intersectionPointY3[i];
                }
            }
            // Returns how many hits survived both the chord box test and the arc test.
            return inter;
        }
        //**********************************************************************************
        public static int ArchEllipseIntersections2DTrim(int hala, double cx, double cy, double radius1, double radius2, double RotatedAngle, double cxC, double cyC, double radiusC, double Angle1, double Angle3) // ************
        {
            // creat the cercle
            const int numPoints = 1000;
            // Builds the same polygon as the other two searches; this time Angle1 and Angle3 are
            // taken about the circle's own centre.
            double angleIncrement = 2 * Math.PI / numPoints;

            double[] cxx = new double[numPoints + 1];
            double[] cyy = new double[numPoints + 1];
            for (int i = 1; i <= numPoints; i++)
            {
                double angle = angleIncrement * i;
                cxx[i] = cxC + Math.Cos(angle) * radiusC;
                cyy[i] = cyC + Math.Sin(angle) * radiusC;
            }

            // *************************************
            double[] intersectionPointX2 = new double[numPoints + 1];
            double[] intersectionPointY2 = new double[numPoints + 1];

            double[] intersectionPointX3 = new double[numPoints + 1];
            double[] intersectionPointY3 = new double[numPoints + 1];

            // chordIntersectionCounts records 0, 1 or 2 kept hits per chord, as the counts do in
            // the other two searches.
            int[] chordIntersectionCounts = new int[numPoints + 1];
            // *************************************
            double x1 = 0, y1 = 0, x2 = 0, y2 = 0;
            int NN = 0;
            double tol = .001;
            // Only RotatedAngle feeds the ellipse transform here; the arc limits are compared
            // without any rotation offset.
            double tola = RotatedAngle * Math.PI / 180;
            for (int i = 1; i <= numPoints; i++)
            {
                x1 = cxx[i];    // Get the current point
                y1 = cyy[i];
               

                if (i < numPoints)
                {
                    x2 = cxx[i + 1]; // Get the next point
                    y2 = cyy[i + 1];
                }
                else    // The last segment loops back to the first point
                {
                    x2 = cxx[1];
                    y2 = cyy[1];
                }

                // Check for intersection
                double x11 = x1, y11 = y1;
                double x22 = x2, y22 = y2;

                x1 -= cx; y1 -= cy; x2 -= cx; y2 -= cy;
                double xData1 = x1 * Math.Cos(tola) + y1 * Math.Sin(tola);
                double yData1 = -x1 * Math.Sin(tola) + y1 * Math.Cos(tola);

                x1 = xData1; y1 = yData1;

                xData1 = x2 * Math.Cos(tola) + y2 * Math.Sin(tola);
                yData1 = -x2 * Math.Sin(tola) + y2 * Math.Cos(tola);
                x2 = xData1; y2 = yData1;
                //************************************************
                //after rotation
                double a = radius1;
                double b = radius2;
                double dx = x2 - x1;
                double dy = y2 - y1;
                double A = Math.Pow(dx, 2) / Math.Pow(a, 2) + Math.Pow(dy, 2) / Math.Pow(b, 2);
                double B = (2 * x1 * dx) / Math.Pow(a, 2) + (2 * y1 * dy) / Math.Pow(b, 2);
                double C = Math.Pow(x1, 2) / Math.Pow(a, 2) + Math.Pow(y1, 2) / Math.Pow(b, 2) - 1;
                double discriminant = B * B - 4 * A * C;
                // Same no-crossing case as in the other searches; the tangent and two-root checks
                // that follow are separate tests on the discriminant.
                if (A <= .0000001 || discriminant < 0)
                {
                    // Lines and ellipse don't intersect
                    NN = 0;
                    chordIntersectionCounts[i] = 0;
                }
                if (discriminant == 0)
                {
                    // Line and ellipse intersect at one point
                    double t = -B / (2 * A);
                    double xIntersection = x1 + t * (x2 - x1);
                    double yIntersection = y1 + t * (y2 - y1);
                    //*********************************************
                    xData1 = xIntersection * Math.Cos(-tola) + yIntersection * Math.Sin(-tola);
                    yData1 = -xIntersection * Math.Sin(-tola) + yIntersection * Math.Cos(-tola);
                    //**************************************
                    NN = 1;

                    // Moving the hit back to drawing coordinates, then snapping it and boxing it
                    // against the chord, match the other two searches exactly.
                    double xData11 = xData1 + cx, yData11 = yData1 + cy;
                    if (Math.Abs(x11 - xData11) <= tol) xData11 = x11;
                    if (Math.Abs(x22 - xData11) <= tol) xData11 = x22;
                    if (Math.Abs(y11 - yData11) <= tol) yData11 = y11;
                    if (Math.Abs(y22 - yData11) <= tol) yData11 = y22;
                    if (xData11 > x11 && xData11 > x22) NN = 0;
                    if (xData11 < x11 && xData11 < x22) NN = 0;
                    if (yData11 > y11 && yData11 > y22) NN = 0;
                    if (yData11 < y11 && yData11 < y22) NN = 0;

                    // Unlike CircleArchEllipseIntersections2DTriem, the angle here is taken about
                    // the circle centre (cxC, cyC), with no rotation offset and no angle
                    // tolerance, so Angle1 and Angle3 pick out an arc of the circle.
                    double x00 = cxC, y00 = cyC;
                    double yy1 = Math.Atan2(yData11 - y00, xData11 - x00);
                    // When hala is 1 the vertical offset is negated, so the angle is measured with
                    // the y axis flipped, as in the ellipse-arc search.
                    if (hala == 1) yy1 = Math.Atan2(y00 - yData11, xData11 - x00);
                    double FaiEnd1 = yy1 * 180 / Math.PI;
                    // After the negative case is raised by 360, the angle in degrees lies in [0,
                    // 360].
                    if (FaiEnd1 < 0) FaiEnd1 = 360 + FaiEnd1;
                    int NN1 = 0;
                    // The arc ends are inclusive and exact; when Angle1 > Angle3 the arc wraps
                    // through 0, so Angle1 350 and Angle3 10 accept 355 and 5 but reject 180.
                    if (Angle1 <= Angle3)
                    {
                        if (FaiEnd1 >= Angle1 & FaiEnd1 <= Angle3) NN1 = 1;
                    }
                    else
                    {
                        if (FaiEnd1 >= Angle1 & FaiEnd1 <= 360) NN1 = 1;
                        if (FaiEnd1 >= 0 & FaiEnd1 <= Angle3) NN1 = 1;
                    }
                    // The arc test runs even for a point the box test already rejected, but it can
                    // only clear NN, never set it.
                    if (NN1 == 0) NN = 0;

                    if (NN == 1)
                    {
                        chordIntersectionCounts[i] = 1;
                        intersectionPointX2[i] = xData11; intersectionPointY2[i] = yData11;
                    }
                    else
                    {
                        chordIntersectionCounts[i] = 0;
                    }

                }

                else if (discriminant > 0)
                {
                    NN = 0;

                    int parameter1 = 1, parameter2 = 1;
                    // Line and ellipse intersect at two points
                    double t1 = (-B + Math.Sqrt(discriminant)) / (2 * A);
                    double xIntersection1 = x1 + t1 * (x2 - x1);
                    double yIntersection1 = y1 + t1 * (y2 - y1);
                    xData1 = xIntersection1 * Math.Cos(-tola) + yIntersection1 * Math.Sin(-tola);
                    yData1 = -xIntersection1 * Math.Sin(-tola) + yIntersection1 * Math.Cos(-tola);

                    double xData11 = xData1 + cx, yData11 = yData1 + cy;
                    if (Math.Abs(x11 - xData11) <= tol) xData11 = x11;
                    if (Math.Abs(x22 - xData11) <= tol) xData11 = x22;
                    if (Math.Abs(y11 - yData11) <= tol) yData11 = y11;
                    if (Math.Abs(y22 - yData11) <= tol) yData11 = y22;
                    if (xData11 > x11 && xData11 > x22) parameter1 = 0;
                    if (xData11 < x11 && xData11 < x22) parameter1 = 0;
                    if (yData11 > y11 && yData11 > y22) parameter1 = 0;
                    if (yData11 < y11 && yData11 < y22) parameter1 = 0;

                    // For the first root, the arc test about the circle centre runs whatever the
                    // box test decided, and it can only clear parameter1.
                    double x00 = cxC, y00 = cyC;
                    double yy1 = Math.Atan2(yData11 - y00, xData11 - x00);
                    if (hala == 1) yy1 = Math.Atan2(y00 - yData11, xData11 - x00);
                    double FaiEnd1 = yy1 * 180 / Math.PI;
                    if (FaiEnd1 < 0) FaiEnd1 = 360 + FaiEnd1;
                    int NN1 = 0;
                    if (Angle1 <= Angle3)
                    {
                        if (FaiEnd1 >= Angle1 & FaiEnd1 <= Angle3) NN1 = 1;
                    }
                    else
                    {
                        if (FaiEnd1 >= Angle1 & FaiEnd1 <= 360) NN1 = 1;
                        if (FaiEnd1 >= 0 & FaiEnd1 <= Angle3) NN1 = 1;
                    }
                    if (NN1 == 0) parameter1 = 0;

                    double t2 = (-B - Math.Sqrt(discriminant)) / (2 * A);
                    double xIntersection2 = x1 + t2 * (x2 - x1);
                    double yIntersection2 = y1 + t2 * (y2 - y1);
                    double xData2 = xIntersection2 * Math.Cos(-tola) + yIntersection2 * Math.Sin(-tola);
                    double yData2 = -xIntersection2 * Math.Sin(-tola) + yIntersection2 * Math.Cos(-tola);

                    double xData22 = xData2 + cx, yData22 = yData2 + cy;
                    if (Math.Abs(x11 - xData22) <= tol) xData22 = x11;
                    if (Math.Abs(x22 - xData22) <= tol) xData22 = x22;
                    if (Math.Abs(y11 - yData22) <= tol) yData22 = y11;
                    if (Math.Abs(y22 - yData22) <= tol) yData22 = y22;
                    if (xData22 > x11 && xData22 > x22) parameter2 = 0;
                    if (xData22 < x11 && xData22 < x22) parameter2 = 0;
                    if (yData22 > y11 && yData22 > y22) parameter2 = 0;
                    if (yData22 < y11 && yData22 < y22) parameter2 = 0;

                    // The angle variables are reused for the second root, and NN1 is reset to 0
                    // first so that the first root's result does not carry over.
                    yy1 = Math.Atan2(yData22 - y00, xData22 - x00);
                    if (hala == 1) yy1 = Math.Atan2(y00 - yData22, xData22 - x00);
                    FaiEnd1 = yy1 * 180 / Math.PI;
                    if (FaiEnd1 < 0) FaiEnd1 = 360 + FaiEnd1;
                    NN1 = 0;
                    if (Angle1 <= Angle3)
                    {
                        if (FaiEnd1 >= Angle1 & FaiEnd1 <= Angle3) NN1 = 1;
                    }
                    else
                    {
                        if (FaiEnd1 >= Angle1 & FaiEnd1 <= 360) NN1 = 1;
                        if (FaiEnd1 >= 0 & FaiEnd1 <= Angle3) NN1 = 1;
                    }
                    if (NN1 == 0) parameter2 = 0;
                    // The same four-way choice as in the other searches decides whether the chord
                    // stores 0, 1 or 2 hits.
                    if (parameter1 == 0 & parameter2 == 0)
                    {
                        NN = 0;
                        chordIntersectionCounts[i] = 0;
                    }
                    if (parameter1 == 1 & parameter2 == 1)
                    {
                        NN = 2;
                        chordIntersectionCounts[i] = 2;
                        intersectionPointX2[i] = xData11;
                        intersectionPointY2[i] = yData11;
                        intersectionPointX3[i] = xData22;
                        intersectionPointY3[i] = yData22;
                    }
                    if (parameter1 == 0 & parameter2 == 1)
                    {
                        NN = 1;
                        chordIntersectionCounts[i] = 1;
                        intersectionPointX2[i] = xData22;
                        intersectionPointY2[i] = yData22;
                    }
                    if (parameter1 == 1 & parameter2 == 0)
                    {
                        chordIntersectionCounts[i] = 1;
                        intersectionPointX2[i] = xData11;
                        intersectionPointY2[i] = yData11;
                    }
                }
            }
            // Reallocating the class's output arrays discards the results of any earlier search.
            intersectionPointX = new double[numPoints + 1];
            intersectionPointY = new double[numPoints + 1];
            int inter = 0;
            // Packs hits in chord order from index 1; a two-hit chord lists its t1 point before
            // its t2 point.
            for (int i = 1; i <= numPoints; i++)
            {
                if (chordIntersectionCounts[i] == 1)
                {
                    inter = inter + 1;
                    intersectionPointX[inter] = intersectionPointX2[i]; intersectionPointY[inter] = intersectionPointY2[i];
                }
                if (chordIntersectionCounts[i] == 2)
                {
                    inter = inter + 1;

                    intersectionPointX[inter] = intersectionPointX2[i];
                    intersectionPointY[inter] = intersectionPointY2[i];
                    inter = inter + 1;
                    intersectionPointX[inter] = intersectionPointX3[i];
                    intersectionPointY[inter] = intersectionPointY3[i];
                }
            }
            // Returns how many hits lie both on their chord and inside the circle arc from Angle1
            // to Angle3.
            return inter;
        }
        //********************************************************************************
    }
}
