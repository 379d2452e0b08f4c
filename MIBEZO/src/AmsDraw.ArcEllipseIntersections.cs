/*
 * Finds where a circle, or an arc of it, meets a rotated ellipse, by cutting the circle into 1000
 * straight chords and solving each chord against the ellipse in the ellipse's own axis-aligned
 * frame. Each hit is mapped back to drawing coordinates. Hits are kept only if they lie inside the
 * chord's bounding box and pass angle tests against the circle's arc span, and in two methods also
 * the ellipse's arc span. Surviving points are packed, 1-based and in chord order, into the static
 * intersectionPointX and intersectionPointY arrays, which each call replaces. Each method returns
 * how many entries it wrote.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.Interop;
using System.Windows.Forms.DataVisualization.Charting;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Intersects the circle at (cxC, cyC) with radius radiusC against the full ellipse centred
        /// at (cx, cy), whose radius1 runs along its local x axis and radius2 along its local y
        /// axis, turned by RotatedAngle degrees. A hit is kept only when its angle about the circle
        /// centre lies outside the span Angle1..Angle3, so only points on the part of the circle
        /// that extends beyond that arc are returned. hala equal to 0 negates the y difference when
        /// that angle is measured. The return value is the number of points written to
        /// intersectionPointX/Y, starting at index 1.
        /// </summary>
        public static int ArchEllipseIntersections2DExtend(int hala, double cx, double cy, double radius1, double radius2, double RotatedAngle, double cxC, double cyC, double radiusC, double Angle1, double Angle3)
        {
            // 1000 chords give a step of 0.36 degrees. For radiusC = 100 each chord is about 0.628
            // long and sits at most about 0.0005 inside the true circle, which bounds the error of
            // every hit.
            int NoSegments = 1000;// Elips hesaplama icin kenar kesim sayisi

            // 2π / 1000 ≈ 0.006283 rad, so vertex 1 is at 0.36 degrees and vertex 1000 at 360
            // degrees, which is the same point as 0 degrees.
            double SegmentAngle = (2 * Math.PI / NoSegments);

            // Vertex arrays are 1-based: slots 1..NoSegments hold the polygon and slot 0 is left
            // at zero and never read.
            double[] elipsX = new double[NoSegments + 1];
            double[] elipsY = new double[NoSegments + 1];
            for (int i = 1; i <= NoSegments; i++)
            {
                double a = SegmentAngle * i;
                elipsX[i] = cxC + Math.Cos(a) * radiusC;
                elipsY[i] = cyC + Math.Sin(a) * radiusC;
            }


            // Per-chord results: xx/yy hold the first accepted hit, xxx/yyy the second when a
            // chord crosses the ellipse twice, and IntCheck[i] records how many of them (0, 1 or
            // 2) survived for chord i.
            double[] xx = new double[NoSegments + 1];
            double[] yy = new double[NoSegments + 1];
            double[] xxx = new double[NoSegments + 1];
            double[] yyy = new double[NoSegments + 1];
            int[] IntCheck = new int[NoSegments + 1];


            double Sx = 0, Sy = 0, Ex = 0, Ey = 0;
            int IntSum = 0;

            // Coordinate snapping tolerance in drawing units: a hit within 0.001 of a chord end's
            // x or y takes that exact value, so rounding cannot push it just outside the chord's
            // bounding box.
            double eps = 0.001;

            // RotatedAngle arrives in degrees; trig below needs radians, e.g. 90 becomes π/2.
            double RotatedAngleR = RotatedAngle * Math.PI / 180;

            for (int i = 1; i <= NoSegments; i++)
            {

                Sx = elipsX[i];
                Sy = elipsY[i];
                // The last chord joins vertex 1000 back to vertex 1, closing the polygon so no
                // part of the circle is left uncovered.
                if (i < NoSegments)
                {
                    Ex = elipsX[i + 1];
                    Ey = elipsY[i + 1];
                }
                else
                {
                    Ex = elipsX[1];
                    Ey = elipsY[1];
                }

                // Untransformed chord ends in drawing coordinates, kept for snapping and for the
                // bounding-box test after each hit is mapped back.
                var TmpSx = Sx;
                var TmpSy = Sy;
                var TmpEx = Ex;
                var TmpEy = Ey;

                // Shift the chord so the ellipse centre becomes the origin; the quadratic below
                // assumes an ellipse centred at (0,0).
                Sx -= cx;
                Sy -= cy;

                Ex -= cx;
                Ey -= cy;

                // Rotate by −RotatedAngle into the ellipse's own axes. With RotatedAngle = 90, a
                // point at (0, 1) relative to the centre becomes (1, 0), i.e. it lies along the
                // radius1 axis.
                double TmpSX = Sx * Math.Cos(RotatedAngleR) + Sy * Math.Sin(RotatedAngleR);
                double TmpSY = -Sx * Math.Sin(RotatedAngleR) + Sy * Math.Cos(RotatedAngleR);

                Sx = TmpSX;
                Sy = TmpSY;

                TmpSX = Ex * Math.Cos(RotatedAngleR) + Ey * Math.Sin(RotatedAngleR);
                TmpSY = -Ex * Math.Sin(RotatedAngleR) + Ey * Math.Cos(RotatedAngleR);

                Ex = TmpSX;
                Ey = TmpSY;

                double Elips_Radius1 = radius1;
                double Elips_Radius2 = radius2;
                double Dx = Ex - Sx;
                double Dy = Ey - Sy;


                // Putting x = Sx + r·Dx, y = Sy + r·Dy into x²/radius1² + y²/radius2² = 1 gives
                // A·r² + B·r + C = 0. Example with radii 1 and 1, S = (−2, 0), D = (4, 0): A = 16,
                // B = −16, C = 3, Del = 64, roots r = 0.75 and 0.25, i.e. x = 1 and x = −1.
                var A = Math.Pow(Dx, 2) / Math.Pow(Elips_Radius1, 2) + Math.Pow(Dy, 2) / Math.Pow(Elips_Radius2, 2);
                var B = 2 * Sx * Dx / Math.Pow(Elips_Radius1, 2) + 2 * Sy * Dy / Math.Pow(Elips_Radius2, 2);
                var C = Math.Pow(Sx, 2) / Math.Pow(Elips_Radius1, 2) + Math.Pow(Sy, 2) / Math.Pow(Elips_Radius2, 2) - 1;
                // Del < 0 means the chord's line misses the ellipse, Del = 0 that it touches it,
                // Del > 0 that it crosses it at two points.
                var Del = B * B - 4 * A * C;
                // A at or below 1e-7 means a chord too short relative to the radii to give a
                // usable quadratic. The segment is marked empty here, but the Del tests below look
                // only at Del and can still overwrite this mark.
                if (A <= 1e-7 || Del < 0)
                {
                    IntSum = 0;
                    IntCheck[i] = 0;
                }
                // Exact tangency; with floating-point input Del is rarely exactly zero, so
                // near-tangent chords usually land in the Del > 0 or Del < 0 case.
                if (Del == 0)
                {
                    // Single root of the quadratic; r is the fraction along the chord from S
                    // toward E and is not range-checked here, the bounding-box test below does
                    // that job.
                    var r = -B / 2 / A;

                    var TmpX = Sx + (Ex - Sx) * r;
                    var TmpY = Sy + (Ey - Sy) * r;

                    // Passing −RotatedAngleR through the same formula rotates by +RotatedAngle,
                    // undoing the earlier turn so the point is back in drawing orientation before
                    // the centre offset is added.
                    TmpSX = TmpX * Math.Cos(-RotatedAngleR) + TmpY * Math.Sin(-RotatedAngleR);
                    TmpSY = -TmpX * Math.Sin(-RotatedAngleR) + TmpY * Math.Cos(-RotatedAngleR);

                    IntSum = 1;

                    // Snap each coordinate to a chord end within eps. This matters most for
                    // near-horizontal or near-vertical chords, whose box is almost zero wide in
                    // one direction; without snapping a valid hit could fail the strict
                    // comparisons below by a rounding error.
                    double ux = TmpSX + cx;
                    double uy = TmpSY + cy;
                    if (Math.Abs(TmpSx - ux) <= eps)
                    {
                        ux = TmpSx;
                    }
                    if (Math.Abs(TmpEx - ux) <= eps)
                    {
                        ux = TmpEx;
                    }
                    if (Math.Abs(TmpSy - uy) <= eps)
                    {
                        uy = TmpSy;
                    }
                    if (Math.Abs(TmpEy - uy) <= eps)
                    {
                        uy = TmpEy;
                    }
                    // Reject the point if it falls outside the chord's axis-aligned bounding box.
                    // The point already lies on the chord's line, so inside the box is the same as
                    // r within 0..1, i.e. on the chord itself.
                    if (ux > TmpSx && ux > TmpEx) IntSum = 0;
                    if (ux < TmpSx && ux < TmpEx) IntSum = 0;
                    if (uy > TmpSy && uy > TmpEy) IntSum = 0;
                    if (uy < TmpSy && uy < TmpEy) IntSum = 0;

                    // Polar angle of the hit about the circle centre. For hala == 0 the y
                    // difference is negated, which negates the angle: a point straight above the
                    // centre gives 90 normally but −90, then 270, with the flip.
                    var Angle = Math.Atan2(uy - cyC, ux - cxC);
                    if (hala == 0) Angle = Math.Atan2(cyC - uy, ux - cxC);
                    var AngleD = Angle * 180 / Math.PI;
                    // atan2 returns −180..180; adding 360 to negatives maps the angle into 0..360
                    // to match Angle1/Angle3.
                    if (AngleD < 0) AngleD = 360 + AngleD;

                    // KontrolEt starts at 1 and drops to 0 when the angle lies on the arc
                    // Angle1..Angle3, bounds included; a 0 rejects the hit, so this method keeps
                    // only points off that arc. When Angle1 > Angle3 the arc crosses 0 degrees:
                    // Angle1 = 300, Angle3 = 60 covers 300..360 and 0..60, so AngleD = 10 is
                    // rejected and 200 is kept.
                    int KontrolEt = 1;
                    if (Angle1 <= Angle3)
                    {
                        if (AngleD >= Angle1 && AngleD <= Angle3)
                            KontrolEt = 0;
                    }
                    else
                    {
                        if (AngleD >= Angle1 && AngleD <= 360)
                            KontrolEt = 0;
                        if (AngleD >= 0 && AngleD <= Angle3)
                            KontrolEt = 0;
                    }
                    if (KontrolEt == 0)
                        IntSum = 0;


                    // One accepted tangent point goes into the first slot for this chord.
                    if (IntSum == 1)
                    {
                        IntCheck[i] = 1;
                        xx[i] = ux;
                        yy[i] = uy;
                    }
                    else
                    {
                        IntCheck[i] = 0;
                    }
                }
                else if (Del > 0)
                {
                    // Two crossings: each root is tested on its own, with T1 and T2 as the accept
                    // flags for the first and second root.
                    IntSum = 0;

                    int T1 = 1, T2 = 1;

                    // With A > 0 the +√Del root is the larger r, so this is the crossing farther
                    // along the chord from S toward E.
                    var r = (-B + Math.Sqrt(Del)) / 2 / A;

                    var TmpX = Sx + (Ex - Sx) * r;
                    var TmpY = Sy + (Ey - Sy) * r;

                    TmpSX = TmpX * Math.Cos(-RotatedAngleR) + TmpY * Math.Sin(-RotatedAngleR);
                    TmpSY = -TmpX * Math.Sin(-RotatedAngleR) + TmpY * Math.Cos(-RotatedAngleR);

                    double ux = TmpSX + cx;
                    double uy = TmpSY + cy;
                    if (Math.Abs(TmpSx - ux) <= eps)
                    {
                        ux = TmpSx;
                    }
                    if (Math.Abs(TmpEx - ux) <= eps)
                    {
                        ux = TmpEx;
                    }
                    if (Math.Abs(TmpSy - uy) <= eps)
                    {
                        uy = TmpSy;
                    }
                    if (Math.Abs(TmpEy - uy) <= eps)
                    {
                        uy = TmpEy;
                    }

                    if (ux > TmpSx && ux > TmpEx) T1 = 0;
                    if (ux < TmpSx && ux < TmpEx) T1 = 0;
                    if (uy > TmpSy && uy > TmpEy) T1 = 0;
                    if (uy < TmpSy && uy < TmpEy) T1 = 0;

                    // Same circle-angle test as the tangent case, applied to the first root; hala
                    // == 0 again negates the y difference.
                    var Angle = Math.Atan2(uy - cyC, ux - cxC);
                    if (hala == 0) Angle = Math.Atan2(cyC - uy, ux - cxC);

                    var AngleD = Angle * 180 / Math.PI;
                    if (AngleD < 0) AngleD = 360 + AngleD;

                    int KontrolEt = 1;
                    if (Angle1 <= Angle3)
                    {
                        if (AngleD >= Angle1 && AngleD <= Angle3)
                            KontrolEt = 0;
                    }
                    else
                    {
                        if (AngleD >= Angle1 && AngleD <= 360)
                            KontrolEt = 0;
                        if (AngleD >= 0 && AngleD <= Angle3)
                            KontrolEt = 0;
                    }

                    if (KontrolEt == 0)
                        T1 = 0;

                    // Second root, the smaller r, taken through the same back-rotation, snapping,
                    // box and angle tests, with results in ux1/uy1 and T2.
                    r = (-B - Math.Sqrt(Del)) / 2 / A;

                    TmpX = Sx + (Ex - Sx) * r;
                    TmpY = Sy + (Ey - Sy) * r;

                    TmpSX = TmpX * Math.Cos(-RotatedAngleR) + TmpY * Math.Sin(-RotatedAngleR);
                    TmpSY = -TmpX * Math.Sin(-RotatedAngleR) + TmpY * Math.Cos(-RotatedAngleR);

                    var ux1 = TmpSX + cx;
                    var uy1 = TmpSY + cy;

                    if (Math.Abs(TmpSx - ux1) <= eps)
                    {
                        ux1 = TmpSx;
                    }
                    if (Math.Abs(TmpEx - ux1) <= eps)
                    {
                        ux1 = TmpEx;
                    }
                    if (Math.Abs(TmpSy - uy1) <= eps)
                    {
                        uy1 = TmpSy;
                    }
                    if (Math.Abs(TmpEy - uy1) <= eps)
                    {
                        uy1 = TmpEy;
                    }

                    if (ux1 > TmpSx && ux1 > TmpEx) T2 = 0;
                    if (ux1 < TmpSx && ux1 < TmpEx) T2 = 0;
                    if (uy1 > TmpSy && uy1 > TmpEy) T2 = 0;
                    if (uy1 < TmpSy && uy1 < TmpEy) T2 = 0;

                    Angle = Math.Atan2(uy1 - cyC, ux1 - cxC);
                    if (hala == 0) Angle = Math.Atan2(cyC - uy1, ux1 - cxC);

                    AngleD = Angle * 180 / Math.PI;
                    if (AngleD < 0) AngleD = 360 + AngleD;

                    KontrolEt = 1;
                    if (Angle1 <= Angle3)
                    {
                        if (AngleD >= Angle1 && AngleD <= Angle3)
                            KontrolEt = 0;
                    }
                    else
                    {
                        if (AngleD >= Angle1 && AngleD <= 360)
                            KontrolEt = 0;
                        if (AngleD >= 0 && AngleD <= Angle3)
                            KontrolEt = 0;
                    }

                    if (KontrolEt == 0)
                        T2 = 0;


                    // Combine the two flags. Both accepted gives two stored points in root order
                    // (+√Del first). Only the second accepted moves it into the first slot, so
                    // slot xx/yy is always filled whenever IntCheck[i] is 1.
                    if (T1 == 0 && T2 == 0)
                    {
                        IntSum = 0;
                        IntCheck[i] = 0;
                    }
                    if (T1 == 1 && T2 == 1)
                    {
                        IntSum = 2;
                        IntCheck[i] = 2;
                        xx[i] = ux;
                        yy[i] = uy;
                        xxx[i] = ux1;
                        yyy[i] = uy1;
                    }
                    if (T1 == 0 && T2 == 1)
                    {
                        IntSum = 1;
                        IntCheck[i] = 1;
                        xx[i] = ux1;
                        yy[i] = uy1;
                    }

                    // IntSum is not updated here, but only IntCheck is read after the loop, so
                    // IntSum's value has no effect on the result.
                    if (T1 == 1 && T2 == 0)
                    {
                        IntCheck[i] = 1;
                        xx[i] = ux;
                        yy[i] = uy;
                    }
                }
            }

            // Fresh output arrays on every call, so earlier results in intersectionPointX/Y are
            // discarded; index 0 is unused and valid points run from 1 to the returned count.
            intersectionPointX = new double[NoSegments + 1];
            intersectionPointY = new double[NoSegments + 1];
            int s = 0;

            // Pack the per-chord hits in chord order, so points come out ordered by angle around
            // the circle starting at 0.36 degrees. A hit lying exactly on a shared vertex can pass
            // the box test of both neighbouring chords and be listed twice.
            for (int i = 1; i <= NoSegments; i++)
            {
                if (IntCheck[i] == 1)
                {
                    s++;
                    intersectionPointX[s] = xx[i];
                    intersectionPointY[s] = yy[i];
                }
                if (IntCheck[i] == 2)
                {
                    s++;
                    intersectionPointX[s] = xx[i];
                    intersectionPointY[s] = yy[i];
                    s++;
                    intersectionPointX[s] = xxx[i];
                    intersectionPointY[s] = yyy[i];
                }
            }
            // The count of packed points; 0 means no intersection survived the tests.
            return s;
        }

        /// <summary>
        /// Same chord-by-chord intersection of the circle (cxC, cyC, radiusC) with the ellipse (cx,
        /// cy, radius1, radius2, RotatedAngle), but a hit is kept only if it lies on the circular
        /// arc Angle1..Angle3 and also on the elliptic arc Angle11..Angle13, both in degrees and
        /// with a small angular margin. Here hala equal to 1 negates the y differences used for the
        /// angles. Results go to intersectionPointX/Y, 1-based, and the count is returned.
        /// </summary>
        public static int ArchArchEllipseIntersections2DTrim(int hala, double cx, double cy, double radius1, double radius2, double RotatedAngle, double Angle11, double Angle13, double cxC, double cyC, double radiusC, double Angle1, double Angle3)
        {
            int NoSegments = 1000;// Elips hesaplama icin kenar kesim sayisi

            double SegmentAngle = (2 * Math.PI / NoSegments);

            double[] elipsX = new double[NoSegments + 1];
            double[] elipsY = new double[NoSegments + 1];
            for (int i = 1; i <= NoSegments; i++)
            {
                double a = SegmentAngle * i;
                elipsX[i] = cxC + Math.Cos(a) * radiusC;
                elipsY[i] = cyC + Math.Sin(a) * radiusC;
            }


            double[] xx = new double[NoSegments + 1];
            double[] yy = new double[NoSegments + 1];
            double[] xxx = new double[NoSegments + 1];
            double[] yyy = new double[NoSegments + 1];
            int[] IntCheck = new int[NoSegments + 1];


            double Sx = 0, Sy = 0, Ex = 0, Ey = 0;
            int IntSum = 0;

            double eps = 0.001;
            // Angular margin in degrees added to each arc bound, so a hit that rounding puts just
            // past an arc end, e.g. at 120.005 for an arc ending at 120, is still accepted.
            double epa = 0.01;

            double RotatedAngleR = RotatedAngle * Math.PI / 180;

            for (int i = 1; i <= NoSegments; i++)
            {

                Sx = elipsX[i];
                Sy = elipsY[i];
                if (i < NoSegments)
                {
                    Ex = elipsX[i + 1];
                    Ey = elipsY[i + 1];
                }
                else
                {
                    Ex = elipsX[1];
                    Ey = elipsY[1];
                }

                var TmpSx = Sx;
                var TmpSy = Sy;
                var TmpEx = Ex;
                var TmpEy = Ey;

                Sx -= cx;
                Sy -= cy;

                Ex -= cx;
                Ey -= cy;

                double TmpSX = Sx * Math.Cos(RotatedAngleR) + Sy * Math.Sin(RotatedAngleR);
                double TmpSY = -Sx * Math.Sin(RotatedAngleR) + Sy * Math.Cos(RotatedAngleR);

                Sx = TmpSX;
                Sy = TmpSY;

                TmpSX = Ex * Math.Cos(RotatedAngleR) + Ey * Math.Sin(RotatedAngleR);
                TmpSY = -Ex * Math.Sin(RotatedAngleR) + Ey * Math.Cos(RotatedAngleR);

                Ex = TmpSX;
                Ey = TmpSY;

                double Elips_Radius1 = radius1;
                double Elips_Radius2 = radius2;
                double Dx = Ex - Sx;
                double Dy = Ey - Sy;


                var A = Math.Pow(Dx, 2) / Math.Pow(Elips_Radius1, 2) + Math.Pow(Dy, 2) / Math.Pow(Elips_Radius2, 2);
                var B = 2 * Sx * Dx / Math.Pow(Elips_Radius1, 2) + 2 * Sy * Dy / Math.Pow(Elips_Radius2, 2);
                var C = Math.Pow(Sx, 2) / Math.Pow(Elips_Radius1, 2) + Math.Pow(Sy, 2) / Math.Pow(Elips_Radius2, 2) - 1;
                var Del = B * B - 4 * A * C;
                // Same degenerate or no-crossing test as in the other methods; the Del branches
                // below can still overwrite this 0.
                if (A <= 1e-7 || Del < 0)
                {
                    IntSum = 0;
                    IntCheck[i] = 0;
                }
                if (Del == 0)
                {
                    var r = -B / 2 / A;

                    var TmpX = Sx + (Ex - Sx) * r;
                    var TmpY = Sy + (Ey - Sy) * r;

                    TmpSX = TmpX * Math.Cos(-RotatedAngleR) + TmpY * Math.Sin(-RotatedAngleR);
                    TmpSY = -TmpX * Math.Sin(-RotatedAngleR) + TmpY * Math.Cos(-RotatedAngleR);

                    IntSum = 1;

                    double ux = TmpSX + cx;
                    double uy = TmpSY + cy;
                    // Snap to chord ends within eps before the box test, as in the extend method,
                    // so hits on near-axis-parallel chords are not lost to rounding.
                    if (Math.Abs(TmpSx - ux) <= eps)
                    {
                        ux = TmpSx;
                    }
                    if (Math.Abs(TmpEx - ux) <= eps)
                    {
                        ux = TmpEx;
                    }
                    if (Math.Abs(TmpSy - uy) <= eps)
                    {
                        uy = TmpSy;
                    }
                    if (Math.Abs(TmpEy - uy) <= eps)
                    {
                        uy = TmpEy;
                    }
                    if (ux > TmpSx && ux > TmpEx) IntSum = 0;
                    if (ux < TmpSx && ux < TmpEx) IntSum = 0;
                    if (uy > TmpSy && uy > TmpEy) IntSum = 0;
                    if (uy < TmpSy && uy < TmpEy) IntSum = 0;

                    var Angle = Math.Atan2(uy - cyC, ux - cxC);
                    // Unlike ArchEllipseIntersections2DExtend, the y flip here happens when hala
                    // is 1, not 0.
                    if (hala == 1) Angle = Math.Atan2(cyC - uy, ux - cxC);
                    var AngleD = Angle * 180 / Math.PI;
                    if (AngleD < 0) AngleD = 360 + AngleD;

                    // Inverted test compared with the extend methods: KontrolEt starts at 0 and
                    // becomes 1 only when the angle lies on the arc. Example Angle1 = 30, Angle3 =
                    // 120 accepts 29.99 through 120.01.
                    int KontrolEt = 0;
                    if (Angle1 <= Angle3)
                    {
                        if (AngleD >= Angle1 - epa && AngleD <= Angle3 + epa)
                            KontrolEt = 1;
                    }
                    else
                    {
                        // Wrapped arc such as Angle1 = 300, Angle3 = 60: the hit is accepted on
                        // 299.99..360.01 or on −0.01..60.01, and since AngleD is always in 0..360
                        // the outer margins never exclude anything.
                        if (AngleD >= Angle1 - epa && AngleD <= 360 + epa)
                            KontrolEt = 1;
                        if (AngleD >= 0 - epa && AngleD <= Angle3 + epa)
                            KontrolEt = 1;
                    }

                    if (KontrolEt == 0)
                        IntSum = 0;

                    // The elliptic-arc test runs only if the hit already passed the box and
                    // circular-arc tests, and it reuses KontrolEt as its own flag.
                    if (IntSum == 1)
                    {
                        KontrolEt = 0;
                        // Polar angle of the hit about the ellipse centre, with the same hala == 1
                        // y flip as the circle test.
                        Angle = Math.Atan2(uy - cy, ux - cx);
                        if (hala == 1) Angle = Math.Atan2(cy - uy, ux - cx);
                        AngleD = Angle * 180 / Math.PI;
                        if (AngleD < 0) AngleD = 360 + AngleD;
                        // Subtracting RotatedAngle measures the angle from the ellipse's turned
                        // radius1 axis. Example: RotatedAngle = 30, hit at 45 gives 15. With the y
                        // flip (hala == 1) the measured angle is already negated, so the rotation
                        // is added instead.
                        if (hala == 0) AngleD -= RotatedAngle;
                        if (hala == 1) AngleD += RotatedAngle;

                        // One correction each way brings AngleD back into 0..360 as long as
                        // RotatedAngle lies within −360..360; e.g. 10 − 30 = −20 becomes 340.
                        if (AngleD < 0) AngleD += 360;
                        if (AngleD >= 360) AngleD -= 360;
                        if (Angle11 <= Angle13)
                        {

                            if (AngleD >= Angle11 - epa && AngleD <= Angle13 + epa)
                                KontrolEt = 1;
                        }
                        else
                        {
                            if (AngleD >= Angle11 - epa && AngleD <= 360 + epa)
                                KontrolEt = 1;
                            if (AngleD >= 0 - epa && AngleD <= Angle13 + epa)
                                KontrolEt = 1;
                        }
                    }

                    // Applies the elliptic-arc result; if IntSum was already 0 this changes
                    // nothing.
                    if (KontrolEt == 0)
                        IntSum = 0;


                    if (IntSum == 1)
                    {
                        IntCheck[i] = 1;
                        xx[i] = ux;
                        yy[i] = uy;
                    }
                    else
                    {
                        IntCheck[i] = 0;
                    }
                }
                else if (Del > 0)
                {
                    IntSum = 0;

                    int T1 = 1, T2 = 1;

                    // First root (+√Del, larger r): the same box, circular-arc and elliptic-arc
                    // tests as the tangent case decide T1.
                    var r = (-B + Math.Sqrt(Del)) / 2 / A;

                    var TmpX = Sx + (Ex - Sx) * r;
                    var TmpY = Sy + (Ey - Sy) * r;

                    TmpSX = TmpX * Math.Cos(-RotatedAngleR) + TmpY * Math.Sin(-RotatedAngleR);
                    TmpSY = -TmpX * Math.Sin(-RotatedAngleR) + TmpY * Math.Cos(-RotatedAngleR);

                    double ux = TmpSX + cx;
                    double uy = TmpSY + cy;
                    if (Math.Abs(TmpSx - ux) <= eps)
                    {
                        ux = TmpSx;
                    }
                    if (Math.Abs(TmpEx - ux) <= eps)
                    {
                        ux = TmpEx;
                    }
                    if (Math.Abs(TmpSy - uy) <= eps)
                    {
                        uy = TmpSy;
                    }
                    if (Math.Abs(TmpEy - uy) <= eps)
                    {
                        uy = TmpEy;
                    }

                    if (ux > TmpSx && ux > TmpEx) T1 = 0;
                    if (ux < TmpSx && ux < TmpEx) T1 = 0;
                    if (uy > TmpSy && uy > TmpEy) T1 = 0;
                    if (uy < TmpSy && uy < TmpEy) T1 = 0;

                    var Angle = Math.Atan2(uy - cyC, ux - cxC);
                    if (hala == 1) Angle = Math.Atan2(cyC - uy, ux - cxC);

                    var AngleD = Angle * 180 / Math.PI;
                    if (AngleD < 0) AngleD = 360 + AngleD;

                    // Circular-arc membership for the first root, with the epa margin on both
                    // ends.
                    int KontrolEt = 0;
                    if (Angle1 <= Angle3)
                    {
                        if (AngleD >= Angle1 - epa && AngleD <= Angle3 + epa)
                            KontrolEt = 1;
                    }
                    else
                    {
                        if (AngleD >= Angle1 - epa && AngleD <= 360 + epa)
                            KontrolEt = 1;
                        if (AngleD >= 0 - epa && AngleD <= Angle3 + epa)
                            KontrolEt = 1;
                    }

                    if (KontrolEt == 0)
                        T1 = 0;

                    // The elliptic-arc test for the first root runs only if T1 is still 1.
                    if (T1 == 1)
                    {
                        KontrolEt = 0;
                        Angle = Math.Atan2(uy - cy, ux - cx);
                        if (hala == 1) Angle = Math.Atan2(cy - uy, ux - cx);
                        AngleD = Angle * 180 / Math.PI;
                        if (AngleD < 0) AngleD = 360 + AngleD;
                        if (hala == 0) AngleD -= RotatedAngle;
                        if (hala == 1) AngleD += RotatedAngle;
                        if (AngleD < 0) AngleD += 360;
                        if (AngleD >= 360) AngleD -= 360;
                        if (Angle11 <= Angle13)
                        {

                            if (AngleD >= Angle11 - epa && AngleD <= Angle13 + epa)
                                KontrolEt = 1;
                        }
                        else
                        {
                            if (AngleD >= Angle11 - epa && AngleD <= 360 + epa)
                                KontrolEt = 1;
                            if (AngleD >= 0 - epa && AngleD <= Angle13 + epa)
                                KontrolEt = 1;
                        }
                    }

                    if (KontrolEt == 0)
                        T1 = 0;


                    // Second root (−√Del, smaller r), tested the same way into T2.
                    r = (-B - Math.Sqrt(Del)) / 2 / A;

                    TmpX = Sx + (Ex - Sx) * r;
                    TmpY = Sy + (Ey - Sy) * r;

                    TmpSX = TmpX * Math.Cos(-RotatedAngleR) + TmpY * Math.Sin(-RotatedAngleR);
                    TmpSY = -TmpX * Math.Sin(-RotatedAngleR) + TmpY * Math.Cos(-RotatedAngleR);

                    var ux1 = TmpSX + cx;
                    var uy1 = TmpSY + cy;

                    if (Math.Abs(TmpSx - ux1) <= eps)
                    {
                        ux1 = TmpSx;
                    }
                    if (Math.Abs(TmpEx - ux1) <= eps)
                    {
                        ux1 = TmpEx;
                    }
                    if (Math.Abs(TmpSy - uy1) <= eps)
                    {
                        uy1 = TmpSy;
                    }
                    if (Math.Abs(TmpEy - uy1) <= eps)
                    {
                        uy1 = TmpEy;
                    }

                    if (ux1 > TmpSx && ux1 > TmpEx) T2 = 0;
                    if (ux1 < TmpSx && ux1 < TmpEx) T2 = 0;
                    if (uy1 > TmpSy && uy1 > TmpEy) T2 = 0;
                    if (uy1 < TmpSy && uy1 < TmpEy) T2 = 0;

                    Angle = Math.Atan2(uy1 - cyC, ux1 - cxC);
                    if (hala == 1) Angle = Math.Atan2(cyC - uy1, ux1 - cxC);

                    AngleD = Angle * 180 / Math.PI;
                    if (AngleD < 0) AngleD = 360 + AngleD;

                    KontrolEt = 0;
                    if (Angle1 <= Angle3)
                    {
                        if (AngleD >= Angle1 - epa && AngleD <= Angle3 + epa)
                            KontrolEt = 1;
                    }
                    else
                    {
                        if (AngleD >= Angle1 - epa && AngleD <= 360 + epa)
                            KontrolEt = 1;
                        if (AngleD >= 0 - epa && AngleD <= Angle3 + epa)
                            KontrolEt = 1;
                    }

                    if (KontrolEt == 0)
                        T2 = 0;

                    // Elliptic-arc test for the second root, measured about the ellipse centre
                    // relative to the rotated axis as for the first root.
                    if (T2 == 1)
                    {
                        KontrolEt = 0;
                        Angle = Math.Atan2(uy1 - cy, ux1 - cx);
                        if (hala == 1) Angle = Math.Atan2(cy - uy1, ux1 - cx);
                        AngleD = Angle * 180 / Math.PI;
                        if (AngleD < 0) AngleD = 360 + AngleD;
                        if (hala == 0) AngleD -= RotatedAngle;
                        if (hala == 1) AngleD += RotatedAngle;
                        if (AngleD < 0) AngleD += 360;
                        if (AngleD >= 360) AngleD -= 360;
                        if (Angle11 <= Angle13)
                        {

                            if (AngleD >= Angle11 && AngleD <= Angle13)
                                KontrolEt = 1;
                        }
                        else
                        {
                            if (AngleD >= Angle11 && AngleD <= 360)
                                KontrolEt = 1;
                            if (AngleD >= 0 && AngleD <= Angle13)
                                KontrolEt = 1;
                        }
                    }

                    if (KontrolEt == 0)
                        T2 = 0;

                    // Same four-way combination as in the extend method: two accepted roots fill
                    // both slots, a lone second root moves into the first slot, and none leaves
                    // IntCheck at 0.
                    if (T1 == 0 && T2 == 0)
                    {
                        IntSum = 0;
                        IntCheck[i] = 0;
                    }
                    if (T1 == 1 && T2 == 1)
                    {
                        IntSum = 2;
                        IntCheck[i] = 2;
                        xx[i] = ux;
                        yy[i] = uy;
                        xxx[i] = ux1;
                        yyy[i] = uy1;
                    }
                    if (T1 == 0 && T2 == 1)
                    {
                        IntSum = 1;
                        IntCheck[i] = 1;
                        xx[i] = ux1;
                        yy[i] = uy1;
                    }

                    if (T1 == 1 && T2 == 0)
                    {
                        IntCheck[i] = 1;
                        xx[i] = ux;
                        yy[i] = uy;
                    }
                }
            }

            // Replace the shared output arrays; valid entries start at index 1.
            intersectionPointX = new double[NoSegments + 1];
            intersectionPointY = new double[NoSegments + 1];
            int s = 0;

            // Pack accepted hits in chord order, first root before second within a chord, which
            // orders them by angle around the circle.
            for (int i = 1; i <= NoSegments; i++)
            {
                if (IntCheck[i] == 1)
                {
                    s++;
                    intersectionPointX[s] = xx[i];
                    intersectionPointY[s] = yy[i];
                }
                if (IntCheck[i] == 2)
                {
                    s++;
                    intersectionPointX[s] = xx[i];
                    intersectionPointY[s] = yy[i];
                    s++;
                    intersectionPointX[s] = xxx[i];
                    intersectionPointY[s] = yyy[i];
                }
            }
            // Number of points on both arcs; 0 when none.
            return s;
        }

        /// <summary>
        /// Mix of the other two methods. A hit must lie off the circular arc Angle1..Angle3, as in
        /// ArchEllipseIntersections2DExtend, and on the elliptic arc Angle11..Angle13, as in the
        /// trim method. Neither test uses an angular margin. hala equal to 1 negates y differences
        /// for both angles. The circle is still sampled as 1000 chords, each solved against the
        /// rotated ellipse. Output goes to intersectionPointX/Y, 1-based, with the count returned.
        /// </summary>
        public static int ArchArchEllipseIntersections2DExtend(int hala, double cx, double cy, double radius1, double radius2, double RotatedAngle, double Angle11, double Angle13, double cxC, double cyC, double radiusC, double Angle1, double Angle3)
        {
            int NoSegments = 1000;// Elips hesaplama icin kenar kesim sayisi

            double SegmentAngle = (2 * Math.PI / NoSegments);

            double[] elipsX = new double[NoSegments + 1];
            double[] elipsY = new double[NoSegments + 1];
            for (int i = 1; i <= NoSegments; i++)
            {
                double a = SegmentAngle * i;
                elipsX[i] = cxC + Math.Cos(a) * radiusC;
                elipsY[i] = cyC + Math.Sin(a) * radiusC;
            }


            double[] xx = new double[NoSegments + 1];
            double[] yy = new double[NoSegments + 1];
            double[] xxx = new double[NoSegments + 1];
            double[] yyy = new double[NoSegments + 1];
            int[] IntCheck = new int[NoSegments + 1];


            double Sx = 0, Sy = 0, Ex = 0, Ey = 0;
            int IntSum = 0;

            double eps = 0.001;

            // Degrees to radians for the ellipse rotation, used both to enter the ellipse frame
            // and, negated, to leave it.
            double RotatedAngleR = RotatedAngle * Math.PI / 180;

            for (int i = 1; i <= NoSegments; i++)
            {

                Sx = elipsX[i];
                Sy = elipsY[i];
                if (i < NoSegments)
                {
                    Ex = elipsX[i + 1];
                    Ey = elipsY[i + 1];
                }
                else
                {
                    Ex = elipsX[1];
                    Ey = elipsY[1];
                }

                var TmpSx = Sx;
                var TmpSy = Sy;
                var TmpEx = Ex;
                var TmpEy = Ey;

                Sx -= cx;
                Sy -= cy;

                Ex -= cx;
                Ey -= cy;

                // Rotate the shifted chord ends by −RotatedAngle so the ellipse is axis-aligned
                // for the quadratic.
                double TmpSX = Sx * Math.Cos(RotatedAngleR) + Sy * Math.Sin(RotatedAngleR);
                double TmpSY = -Sx * Math.Sin(RotatedAngleR) + Sy * Math.Cos(RotatedAngleR);

                Sx = TmpSX;
                Sy = TmpSY;

                TmpSX = Ex * Math.Cos(RotatedAngleR) + Ey * Math.Sin(RotatedAngleR);
                TmpSY = -Ex * Math.Sin(RotatedAngleR) + Ey * Math.Cos(RotatedAngleR);

                Ex = TmpSX;
                Ey = TmpSY;

                double Elips_Radius1 = radius1;
                double Elips_Radius2 = radius2;
                double Dx = Ex - Sx;
                double Dy = Ey - Sy;


                // Same quadratic as in the other methods: A·r² + B·r + C = 0 for the chord's line
                // against the unit-normalised ellipse.
                var A = Math.Pow(Dx, 2) / Math.Pow(Elips_Radius1, 2) + Math.Pow(Dy, 2) / Math.Pow(Elips_Radius2, 2);
                var B = 2 * Sx * Dx / Math.Pow(Elips_Radius1, 2) + 2 * Sy * Dy / Math.Pow(Elips_Radius2, 2);
                var C = Math.Pow(Sx, 2) / Math.Pow(Elips_Radius1, 2) + Math.Pow(Sy, 2) / Math.Pow(Elips_Radius2, 2) - 1;
                var Del = B * B - 4 * A * C;
                if (A <= 1e-7 || Del < 0)
                {
                    IntSum = 0;
                    IntCheck[i] = 0;
                }
                if (Del == 0)
                {
                    var r = -B / 2 / A;

                    var TmpX = Sx + (Ex - Sx) * r;
                    var TmpY = Sy + (Ey - Sy) * r;

                    TmpSX = TmpX * Math.Cos(-RotatedAngleR) + TmpY * Math.Sin(-RotatedAngleR);
                    TmpSY = -TmpX * Math.Sin(-RotatedAngleR) + TmpY * Math.Cos(-RotatedAngleR);

                    IntSum = 1;

                    double ux = TmpSX + cx;
                    double uy = TmpSY + cy;
                    // Snap each coordinate to a chord end within 0.001 so the strict box
                    // comparisons below do not drop hits on flat or steep chords.
                    if (Math.Abs(TmpSx - ux) <= eps)
                    {
                        ux = TmpSx;
                    }
                    if (Math.Abs(TmpEx - ux) <= eps)
                    {
                        ux = TmpEx;
                    }
                    if (Math.Abs(TmpSy - uy) <= eps)
                    {
                        uy = TmpSy;
                    }
                    if (Math.Abs(TmpEy - uy) <= eps)
                    {
                        uy = TmpEy;
                    }
                    if (ux > TmpSx && ux > TmpEx) IntSum = 0;
                    if (ux < TmpSx && ux < TmpEx) IntSum = 0;
                    if (uy > TmpSy && uy > TmpEy) IntSum = 0;
                    if (uy < TmpSy && uy < TmpEy) IntSum = 0;

                    var Angle = Math.Atan2(uy - cyC, ux - cxC);
                    // Circle angle with the y difference negated when hala is 1, then mapped into
                    // 0..360.
                    if (hala == 1) Angle = Math.Atan2(cyC - uy, ux - cxC);
                    var AngleD = Angle * 180 / Math.PI;
                    if (AngleD < 0) AngleD = 360 + AngleD;

                    // Exclusion test: a hit on the arc Angle1..Angle3, bounds included and no
                    // margin, is rejected, so only hits on the circle's extension survive.
                    int KontrolEt = 1;
                    if (Angle1 <= Angle3)
                    {
                        if (AngleD >= Angle1 && AngleD <= Angle3)
                            KontrolEt = 0;
                    }
                    else
                    {
                        if (AngleD >= Angle1 && AngleD <= 360)
                            KontrolEt = 0;
                        if (AngleD >= 0 && AngleD <= Angle3)
                            KontrolEt = 0;
                    }
                    if (KontrolEt == 0)
                        IntSum = 0;

                    // Elliptic-arc inclusion test, run only for a hit that survived the box and
                    // circle tests; it must lie within Angle11..Angle13 measured from the
                    // ellipse's rotated axis.
                    if (IntSum != 0)
                    {
                        KontrolEt = 0;
                        Angle = Math.Atan2(uy - cy, ux - cx);
                        if (hala == 1) Angle = Math.Atan2(cy - uy, ux - cx);
                        AngleD = Angle * 180 / Math.PI;
                        if (AngleD < 0) AngleD = 360 + AngleD;
                        // Angle relative to the ellipse's turned axis: subtract RotatedAngle
                        // normally, add it when hala == 1 because the angle was measured with y
                        // flipped.
                        if (hala == 0) AngleD -= RotatedAngle;
                        if (hala == 1) AngleD += RotatedAngle;
                        // Re-wrap into 0..360 after the rotation offset; e.g. 350 + 20 = 370
                        // becomes 10.
                        if (AngleD < 0) AngleD += 360;
                        if (AngleD >= 360) AngleD -= 360;
                        if (Angle11 <= Angle13)
                        {

                            if (AngleD >= Angle11 && AngleD <= Angle13)
                                KontrolEt = 1;
                        }
                        else
                        {
                            if (AngleD >= Angle11 && AngleD <= 360)
                                KontrolEt = 1;
                            if (AngleD >= 0 && AngleD <= Angle13)
                                KontrolEt = 1;
                        }
                        if (KontrolEt == 0)
                            IntSum = 0;
                    }

                    // IntSum survives as 1 only if the box, circle-exclusion and elliptic-arc
                    // tests all passed.
                    if (IntSum == 1)
                    {
                        IntCheck[i] = 1;
                        xx[i] = ux;
                        yy[i] = uy;
                    }
                    else
                    {
                        IntCheck[i] = 0;
                    }
                }
                else if (Del > 0)
                {
                    IntSum = 0;
                    int T1 = 1, T2 = 1;

                    // First root (+√Del), the crossing farther along the chord, tested into T1.
                    var r = (-B + Math.Sqrt(Del)) / 2 / A;

                    var TmpX = Sx + (Ex - Sx) * r;
                    var TmpY = Sy + (Ey - Sy) * r;

                    TmpSX = TmpX * Math.Cos(-RotatedAngleR) + TmpY * Math.Sin(-RotatedAngleR);
                    TmpSY = -TmpX * Math.Sin(-RotatedAngleR) + TmpY * Math.Cos(-RotatedAngleR);

                    double ux = TmpSX + cx;
                    double uy = TmpSY + cy;
                    if (Math.Abs(TmpSx - ux) <= eps)
                    {
                        ux = TmpSx;
                    }
                    if (Math.Abs(TmpEx - ux) <= eps)
                    {
                        ux = TmpEx;
                    }
                    if (Math.Abs(TmpSy - uy) <= eps)
                    {
                        uy = TmpSy;
                    }
                    if (Math.Abs(TmpEy - uy) <= eps)
                    {
                        uy = TmpEy;
                    }

                    if (ux > TmpSx && ux > TmpEx) T1 = 0;
                    if (ux < TmpSx && ux < TmpEx) T1 = 0;
                    if (uy > TmpSy && uy > TmpEy) T1 = 0;
                    if (uy < TmpSy && uy < TmpEy) T1 = 0;

                    var Angle = Math.Atan2(uy - cyC, ux - cxC);
                    if (hala == 1) Angle = Math.Atan2(cyC - uy, ux - cxC);

                    var AngleD = Angle * 180 / Math.PI;
                    if (AngleD < 0) AngleD = 360 + AngleD;

                    // Circle exclusion for the first root: an angle on Angle1..Angle3 clears T1.
                    int KontrolEt = 1;
                    if (Angle1 <= Angle3)
                    {
                        if (AngleD >= Angle1 && AngleD <= Angle3)
                            KontrolEt = 0;
                    }
                    else
                    {
                        if (AngleD >= Angle1 && AngleD <= 360)
                            KontrolEt = 0;
                        if (AngleD >= 0 && AngleD <= Angle3)
                            KontrolEt = 0;
                    }

                    if (KontrolEt == 0)
                        T1 = 0;

                    // The elliptic-arc check runs only when the first root is still accepted.
                    if (T1 != 0)
                    {
                        KontrolEt = 0;
                        Angle = Math.Atan2(uy - cy, ux - cx);
                        if (hala == 1) Angle = Math.Atan2(cy - uy, ux - cx);
                        AngleD = Angle * 180 / Math.PI;
                        if (AngleD < 0) AngleD = 360 + AngleD;
                        if (hala == 0) AngleD -= RotatedAngle;
                        if (hala == 1) AngleD += RotatedAngle;
                        if (AngleD < 0) AngleD += 360;
                        if (AngleD >= 360) AngleD -= 360;
                        if (Angle11 <= Angle13)
                        {

                            if (AngleD >= Angle11 && AngleD <= Angle13)
                                KontrolEt = 1;
                        }
                        else
                        {
                            if (AngleD >= Angle11 && AngleD <= 360)
                                KontrolEt = 1;
                            if (AngleD >= 0 && AngleD <= Angle13)
                                KontrolEt = 1;
                        }

                        if (KontrolEt == 0)
                            T1 = 0;
                    }

                    // Second root (−√Del), the crossing nearer S, tested the same way into T2.
                    r = (-B - Math.Sqrt(Del)) / 2 / A;

                    TmpX = Sx + (Ex - Sx) * r;
                    TmpY = Sy + (Ey - Sy) * r;

                    TmpSX = TmpX * Math.Cos(-RotatedAngleR) + TmpY * Math.Sin(-RotatedAngleR);
                    TmpSY = -TmpX * Math.Sin(-RotatedAngleR) + TmpY * Math.Cos(-RotatedAngleR);

                    var ux1 = TmpSX + cx;
                    var uy1 = TmpSY + cy;

                    if (Math.Abs(TmpSx - ux1) <= eps)
                    {
                        ux1 = TmpSx;
                    }
                    if (Math.Abs(TmpEx - ux1) <= eps)
                    {
                        ux1 = TmpEx;
                    }
                    if (Math.Abs(TmpSy - uy1) <= eps)
                    {
                        uy1 = TmpSy;
                    }
                    if (Math.Abs(TmpEy - uy1) <= eps)
                    {
                        uy1 = TmpEy;
                    }

                    if (ux1 > TmpSx && ux1 > TmpEx) T2 = 0;
                    if (ux1 < TmpSx && ux1 < TmpEx) T2 = 0;
                    if (uy1 > TmpSy && uy1 > TmpEy) T2 = 0;
                    if (uy1 < TmpSy && uy1 < TmpEy) T2 = 0;

                    Angle = Math.Atan2(uy1 - cyC, ux1 - cxC);
                    if (hala == 1) Angle = Math.Atan2(cyC - uy1, ux1 - cxC);

                    AngleD = Angle * 180 / Math.PI;
                    if (AngleD < 0) AngleD = 360 + AngleD;

                    // Circle exclusion for the second root, with the same bounds and wrap rule as
                    // for the first.
                    KontrolEt = 1;
                    if (Angle1 <= Angle3)
                    {
                        if (AngleD >= Angle1 && AngleD <= Angle3)
                            KontrolEt = 0;
                    }
                    else
                    {
                        if (AngleD >= Angle1 && AngleD <= 360)
                            KontrolEt = 0;
                        if (AngleD >= 0 && AngleD <= Angle3)
                            KontrolEt = 0;
                    }

                    if (KontrolEt == 0)
                        T2 = 0;

                    // Elliptic-arc check for the second root, only if it is still accepted.
                    if (T2 != 0)
                    {
                        KontrolEt = 0;
                        Angle = Math.Atan2(uy1 - cy, ux1 - cx);
                        if (hala == 1) Angle = Math.Atan2(cy - uy1, ux1 - cx);
                        AngleD = Angle * 180 / Math.PI;
                        if (AngleD < 0) AngleD = 360 + AngleD;
                        if (hala == 0) AngleD -= RotatedAngle;
                        if (hala == 1) AngleD += RotatedAngle;
                        if (AngleD < 0) AngleD += 360;
                        if (AngleD >= 360) AngleD -= 360;
                        if (Angle11 <= Angle13)
                        {

                            if (AngleD >= Angle11 && AngleD <= Angle13)
                                KontrolEt = 1;
                        }
                        else
                        {
                            if (AngleD >= Angle11 && AngleD <= 360)
                                KontrolEt = 1;
                            if (AngleD >= 0 && AngleD <= Angle13)
                                KontrolEt = 1;
                        }

                        if (KontrolEt == 0)
                            T2 = 0;
                    }

                    // Record the surviving roots. Two accepted use both slots in root order, and
                    // one accepted always goes into xx/yy.
                    if (T1 == 0 && T2 == 0)
                    {
                        IntSum = 0;
                        IntCheck[i] = 0;
                    }
                    if (T1 == 1 && T2 == 1)
                    {
                        IntSum = 2;
                        IntCheck[i] = 2;
                        xx[i] = ux;
                        yy[i] = uy;
                        xxx[i] = ux1;
                        yyy[i] = uy1;
                    }
                    if (T1 == 0 && T2 == 1)
                    {
                        IntSum = 1;
                        IntCheck[i] = 1;
                        xx[i] = ux1;
                        yy[i] = uy1;
                    }

                    // IntSum stays unchanged here; only IntCheck feeds the packing loop below.
                    if (T1 == 1 && T2 == 0)
                    {
                        IntCheck[i] = 1;
                        xx[i] = ux;
                        yy[i] = uy;
                    }
                }
            }

            // New output arrays per call; valid points occupy indices 1 through the returned
            // count.
            intersectionPointX = new double[NoSegments + 1];
            intersectionPointY = new double[NoSegments + 1];
            int s = 0;

            // Pack hits chord by chord, so the output follows the circle's angle upward from 0.36
            // degrees.
            for (int i = 1; i <= NoSegments; i++)
            {
                if (IntCheck[i] == 1)
                {
                    s++;
                    intersectionPointX[s] = xx[i];
                    intersectionPointY[s] = yy[i];
                }
                if (IntCheck[i] == 2)
                {
                    s++;
                    intersectionPointX[s] = xx[i];
                    intersectionPointY[s] = yy[i];
                    s++;
                    intersectionPointX[s] = xxx[i];
                    intersectionPointY[s] = yyy[i];
                }
            }
            // Count of points on the circle's extension that also lie on the elliptic arc.
            return s;
        }
    }
}
