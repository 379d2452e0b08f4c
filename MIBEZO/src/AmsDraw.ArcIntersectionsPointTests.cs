/*
 * Finds where segments, ellipses, circles and arcs cross in 2D, tests whether a point is on a
 * segment, inside an ellipse or near a click, and projects a point onto a line. Every method is
 * static and reports through shared static members: intersection1 and intersection2 for crossing
 * points, INTERSECTION for yes/no tests, and Xdouble, Ydouble, Zdouble and Distance for
 * projections. A caller must read them before the next call overwrites them. The intersection
 * methods return a code: 0 for none, 2 for both points, 11 when only intersection1 qualifies and
 * 12 when only intersection2 does, with some also returning 1 for a single touching point. Arc
 * tests turn a point into a degree angle in [0, 360) about a centre and accept it between a start
 * and an end angle, wrapping past 360 when start exceeds end.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


using Image = System.Drawing.Image;

namespace MIBEZO
{
    public partial class AmsDraw
    {





        //istenilen noktadan, istenilen acidan, yola gorunen arc'a giden noktayı buluyor. Trim etmek icin 
        public static int LineArchEllipseIntersections2DTrim(int hala, double cx, double cy, double radius1, double radius2, double RotatedAngle, double Angle1, double Angle3,
                                                                       double X1, double Y1, double X2, double Y2)
        {
            // hata is an absolute snap distance. A computed point within 0.001 of an endpoint
            // coordinate is moved onto it, so float rounding of the PointF results can't push a
            // point that sits on an endpoint just outside the segment's box.
            double hata = 0.001;
            int INTERCEPTED = 0;

            double RotatedAngleIntersections;
            RotatedAngleIntersections = (RotatedAngle * Math.PI) / 180;
            // The kopya copies keep the segment in world coordinates for the later box test,
            // because X1..Y2 are about to be moved into the ellipse's own frame.
            double kopyaX1 = X1;
            double kopyaY1 = Y1;
            double kopyaX2 = X2;
            double kopyaY2 = Y2;
            // Shifting by the centre and then rotating by minus RotatedAngle leaves the ellipse
            // axis-aligned at the origin, with radius1 along x and radius2 along y, so the plain
            // equation x²/radius1² + y²/radius2² = 1 applies.
            X1 = X1 - cx;
            Y1 = Y1 - cy;
            X2 = X2 - cx;
            Y2 = Y2 - cy;
            // x' = x·cos θ + y·sin θ, y' = −x·sin θ + y·cos θ turns a point by −θ. The same
            // formulas fed −θ later turn the roots back by +θ.
            double rotatedX1copy1 = X1 * Math.Cos(RotatedAngleIntersections) + Y1 * Math.Sin(RotatedAngleIntersections);
            double rotatedY1copy1 = -X1 * Math.Sin(RotatedAngleIntersections) + Y1 * Math.Cos(RotatedAngleIntersections);
            X1 = rotatedX1copy1;
            Y1 = rotatedY1copy1;
            rotatedX1copy1 = X2 * Math.Cos(RotatedAngleIntersections) + Y2 * Math.Sin(RotatedAngleIntersections);
            rotatedY1copy1 = -X2 * Math.Sin(RotatedAngleIntersections) + Y2 * Math.Cos(RotatedAngleIntersections);
            X2 = rotatedX1copy1;
            Y2 = rotatedY1copy1;
            // ParAmetrized Parameters:
            double aa = radius1;
            double bb = radius2;
            double dx = X2 - X1;    //dx
            double dy = Y2 - Y1;    //dy

            // Substituting P(t) = P1 + t·(P2 − P1) into the ellipse equation gives A·t² + B·t + C
            // = 0, where t = 0 is the first endpoint and t = 1 the second.
            double A = (Math.Pow(dx, 2) / Math.Pow(radius1, 2)) + (Math.Pow(dy, 2) / Math.Pow(radius2, 2));
            double B = ((2 * X1 * dx) / Math.Pow(radius1, 2)) + ((2 * Y1 * dy) / Math.Pow(radius2, 2));
            double C = (Math.Pow(X1, 2) / Math.Pow(radius1, 2)) + (Math.Pow(Y1, 2) / Math.Pow(radius2, 2)) - 1;

            // The sign picks the case: negative misses, zero touches once, positive crosses twice.
            // Example: a circle of radius 10 at the origin with no rotation and the segment
            // (−20,0)-(20,0) give A = 16, B = −16, C = 3 and a discriminant of 64.
            double discriminant = (B * B) - (4 * A * C);


            // A near zero means the segment has almost no length. With a negative discriminant
            // neither branch below runs, so 0 is returned with both points NaN.
            if (Math.Abs(A) <= 0.0000001 | discriminant < 0)
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                INTERCEPTED = 0;
            }

            if (discriminant == 0)
            {
                // This is the single root of a tangent line. The point is rotated back by the
                // opposite angle and shifted by the centre to return to world coordinates.
                double t = -B / (2 * A);
                double mX = X1 + (X2 - X1) * t;
                double mY = Y1 + (Y2 - Y1) * t;
                rotatedX1copy1 = mX * Math.Cos(-RotatedAngleIntersections) + mY * Math.Sin(-RotatedAngleIntersections);
                rotatedY1copy1 = -mX * Math.Sin(-RotatedAngleIntersections) + mY * Math.Cos(-RotatedAngleIntersections);
                mX = rotatedX1copy1 + cx;
                mY = rotatedY1copy1 + cy;

                //noktayı bulduk
                intersection1 = new PointF((float)mX, (float)mY);

                intersection2 = new PointF(float.NaN, float.NaN);
                INTERCEPTED = 1;
                double interscX = intersection1.X;
                double interscY = intersection1.Y;
                // The snap compares against the world copies of the endpoints, and the snapped
                // values feed both the box test and the angle below.
                if (Math.Abs(kopyaX1 - interscX) <= hata) interscX = kopyaX1;
                if (Math.Abs(kopyaX2 - interscX) <= hata) interscX = kopyaX2;
                if (Math.Abs(kopyaY1 - interscY) <= hata) interscY = kopyaY1;
                if (Math.Abs(kopyaY2 - interscY) <= hata) interscY = kopyaY2;
                // The point is rejected when it lies beyond the segment's bounding box on either
                // axis. This box test is what limits the hit to the segment itself, because t is
                // never checked against 0 and 1.
                if (interscX > kopyaX1 & interscX > kopyaX2) INTERCEPTED = 0;
                if (interscX < kopyaX1 & interscX < kopyaX2) INTERCEPTED = 0;
                if (interscY > kopyaY1 & interscY > kopyaY2) INTERCEPTED = 0;
                if (interscY < kopyaY1 & interscY < kopyaY2) INTERCEPTED = 0;

                // The angle is measured about the centre in world space, moved into [0, 360), then
                // shifted by RotatedAngle so it is compared in the ellipse's own frame. With hala
                // 1 the y difference is negated, which reverses the angle direction, so
                // RotatedAngle is added instead of subtracted. Any other hala value gets no shift.
                double ACUS = Math.Atan2(interscY - cy, interscX - cx);
                if (hala == 1) ACUS = Math.Atan2((cy - interscY), (interscX - cx));
                double KAR = ACUS * (180 / Math.PI);
                if (KAR < 0)
                {
                    KAR = 360 + KAR;
                }
                if (hala == 0) KAR = KAR - RotatedAngle;
                if (hala == 1) KAR = KAR + RotatedAngle;
                // A second wrap keeps KAR in [0, 360) after the shift: 10 − 30 becomes 340, and
                // 350 + 30 becomes 20.
                if (KAR < 0)
                {
                    KAR = 360 + KAR;
                }
                if (KAR >= 360)
                {
                    KAR = KAR - 360;
                }
                int YUZE = 0;
                // When Angle1 > Angle3 the span crosses 0. With 300 and 30, KAR 350 passes the
                // first test and KAR 10 passes the second, while 200 fails both.
                if (Angle1 <= Angle3)
                {
                    if (KAR >= Angle1 & KAR <= Angle3) YUZE = 1;
                }
                else
                {
                    if (KAR >= Angle1 & KAR <= 360) YUZE = 1;
                    if (KAR >= 0 & KAR <= Angle3) YUZE = 1;
                }
                if (YUZE == 0) INTERCEPTED = 0;
            }
            else if (discriminant > 0)
            {
                // The + root goes to intersection1 and the − root to intersection2. In the
                // radius-10 example, t = (16 + 8)/32 = 0.75 gives (10,0) and t = 0.25 gives
                // (−10,0).
                double tt3 = (-B + Math.Sqrt(discriminant)) / (2 * A);
                double Xx3 = X1 + (X2 - X1) * tt3;
                double Yy3 = Y1 + (Y2 - Y1) * tt3;

                rotatedX1copy1 = Xx3 * Math.Cos(-RotatedAngleIntersections) + Yy3 * Math.Sin(-RotatedAngleIntersections);
                rotatedY1copy1 = -Xx3 * Math.Sin(-RotatedAngleIntersections) + Yy3 * Math.Cos(-RotatedAngleIntersections);
                Xx3 = rotatedX1copy1 + cx;
                Yy3 = rotatedY1copy1 + cy;

                intersection1 = new PointF((float)(Xx3),
                                              (float)(Yy3));
                tt3 = (-B - Math.Sqrt(discriminant)) / (2 * A);
                Xx3 = X1 + (X2 - X1) * tt3;
                Yy3 = Y1 + (Y2 - Y1) * tt3;

                rotatedX1copy1 = Xx3 * Math.Cos(-RotatedAngleIntersections) + Yy3 * Math.Sin(-RotatedAngleIntersections);
                rotatedY1copy1 = -Xx3 * Math.Sin(-RotatedAngleIntersections) + Yy3 * Math.Cos(-RotatedAngleIntersections);
                Xx3 = rotatedX1copy1 + cx;
                Yy3 = rotatedY1copy1 + cy;

                intersection2 = new PointF((float)(Xx3),
                                              (float)(Yy3));
                INTERCEPTED = 2;

                // FIRST and SECOND start as accepted and are cleared by any failed box or arc test
                // for their point.
                int FIRST = 1;
                int SECOND = 1;

                double interscX = intersection1.X;
                double interscY = intersection1.Y;

                //Hata Payını Kullandık
                if (Math.Abs(kopyaX1 - interscX) <= hata) interscX = kopyaX1;
                if (Math.Abs(kopyaX2 - interscX) <= hata) interscX = kopyaX2;
                if (Math.Abs(kopyaY1 - interscY) <= hata) interscY = kopyaY1;
                if (Math.Abs(kopyaY2 - interscY) <= hata) interscY = kopyaY2;



                //İlk Intersection1 Bulduğu Değer Texx Çizgisinin İçinde Mi Yoksa Dışında Mı
                //(Yola Kısaltan Noktamız Atıyorsa)...

                if (interscX > kopyaX1 & interscX > kopyaX2) FIRST = 0;
                if (interscX < kopyaX1 & interscX < kopyaX2) FIRST = 0;
                if (interscY > kopyaY1 & interscY > kopyaY2) FIRST = 0;
                if (interscY < kopyaY1 & interscY < kopyaY2) FIRST = 0;



                //İlk Intersection1 Noktasının Açısını Buluyoruz,
                //Bu Açının Kısaltmalı Arc'ın Yayının Başlangıcı ve Sonu Arasında
                //Kalıp Kalmadığı Kontrolunu Yapıyoruz...

                double ACUS = Math.Atan2(interscY - cy, interscX - cx);
                if (hala == 1) ACUS = Math.Atan2((cy - interscY), (interscX - cx));
                double KAR = ACUS * (180 / Math.PI);
                if (KAR < 0)
                {
                    KAR = 360 + KAR;
                }
                if (hala == 0) KAR = KAR - RotatedAngle;
                if (hala == 1) KAR = KAR + RotatedAngle;
                if (KAR < 0)
                {
                    KAR = 360 + KAR;
                }
                if (KAR >= 360)
                {
                    KAR = KAR - 360;
                }
                int YUZE = 0;
                if (Angle1 <= Angle3)
                {
                    if (KAR >= Angle1 & KAR <= Angle3) YUZE = 1;
                }
                else
                {
                    if (KAR >= Angle1 & KAR <= 360) YUZE = 1;
                    if (KAR >= 0 & KAR <= Angle3) YUZE = 1;
                }
                if (YUZE == 0) FIRST = 0;



                //İkinci Intersection2 Bulduğu Değer Texx Çizgisinin İçinde Mi Yoksa Dışında Mı
                //(Yola Kısaltan Noktamız Atıyorsa)...
                interscX = intersection2.X;
                interscY = intersection2.Y;

                //Hata Payını Kullandık
                if (Math.Abs(kopyaX1 - interscX) <= hata) interscX = kopyaX1;
                if (Math.Abs(kopyaX2 - interscX) <= hata) interscX = kopyaX2;
                if (Math.Abs(kopyaY1 - interscY) <= hata) interscY = kopyaY1;
                if (Math.Abs(kopyaY2 - interscY) <= hata) interscY = kopyaY2;

                if (interscX > kopyaX1 & interscX > kopyaX2) SECOND = 0;
                if (interscX < kopyaX1 & interscX < kopyaX2) SECOND = 0;
                if (interscY > kopyaY1 & interscY > kopyaY2) SECOND = 0;
                if (interscY < kopyaY1 & interscY < kopyaY2) SECOND = 0;

                ACUS = Math.Atan2(interscY - cy, interscX - cx);
                if (hala == 1) ACUS = Math.Atan2((cy - interscY), (interscX - cx));
                KAR = ACUS * (180 / Math.PI);
                if (KAR < 0)
                {
                    KAR = 360 + KAR;
                }
                if (hala == 0) KAR = KAR - RotatedAngle;
                if (hala == 1) KAR = KAR + RotatedAngle;
                if (KAR < 0)
                {
                    KAR = 360 + KAR;
                }
                if (KAR >= 360)
                {
                    KAR = KAR - 360;
                }
                YUZE = 0;
                if (Angle1 <= Angle3)
                {
                    if (KAR >= Angle1 & KAR <= Angle3) YUZE = 1;
                }
                else
                {
                    if (KAR >= Angle1 & KAR <= 360) YUZE = 1;
                    if (KAR >= 0 & KAR <= Angle3) YUZE = 1;
                }
                if (YUZE == 0) SECOND = 0;

                // When neither point passes, INTERCEPTED is 0.
                if (FIRST == 0 & SECOND == 0) INTERCEPTED = 0;
                // Both passing gives 2, only intersection1 gives 11, and only intersection2 gives
                // 12. With an arc of 0..90 in the example, (10,0) at 0° passes and (−10,0) at 180°
                // fails, giving 11.
                if (FIRST == 1 & SECOND == 1) INTERCEPTED = 2;
                if (FIRST == 0 & SECOND == 1) INTERCEPTED = 12;
                if (FIRST == 1 & SECOND == 0) INTERCEPTED = 11;
            }




            return INTERCEPTED;
        }

        /// <summary>
        /// Intersects two circles about (cx1, cy1) and (cx2, cy2), writing both crossing points and
        /// returning 0, 1 for an exact outside touch, or 2.
        /// </summary>
        public static int ArchCircleIntersection2DExtend(double cx1, double cy1, double radius1, double Angle11, double Angle13, double cx2, double cy2, double radius2)
        {
            double dx = cx1 - cx2;
            double dy = cy1 - cy2;
            double d = Math.Sqrt(dx * dx + dy * dy);

            // Three cases have no usable points: centres too far apart, one circle wholly inside
            // the other, and two identical circles that overlap everywhere.
            if (d > radius1 + radius2)
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            if (d < Math.Abs(radius1 - radius2))
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            if (d == 0 && radius1 == radius2)
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            else
            {
                // Past the checks above d is non-zero, because concentric circles of unequal radii
                // fail the |radius1 − radius2| test and equal ones are returned. a is the distance
                // from the first centre to the midpoint of the common chord, and (x4, y4) is that
                // midpoint. Example: centres (0,0) and (8,0), both radius 5, give d = 8, a = (25 −
                // 25 + 64)/16 = 4 and the midpoint (4,0).
                double a = ((radius1 * radius1) - (radius2 * radius2) + (d * d)) / (2.0 * d);

                double x4 = cx1 + (a * (cx2 - cx1)) / d;
                double y4 = cy1 + (a * (cy2 - cy1)) / d;

                // h is half the chord length and (rx, ry) is h along the perpendicular to the
                // centre line. In the example h = 3 and (rx, ry) = (0, 3), so intersection1 = (4,
                // −3) and intersection2 = (4, 3).
                double h = Math.Sqrt((radius1 * radius1) - (a * a));
                double rx = -(cy2 - cy1) * (h / d);
                double ry = (cx2 - cx1) * (h / d);

                double xi = x4 - rx;
                double yi = y4 - ry;
                intersection1 = new PointF((float)xi, (float)yi);

                xi = x4 + rx;
                yi = y4 + ry;
                intersection2 = new PointF((float)xi, (float)yi);

                // Only an exact outside touch returns 1. An inside touch, with d = |radius1 −
                // radius2|, makes a equal to ±radius1 and h zero, so it returns 2 with both points
                // equal.
                if (d == radius1 + radius2) return 1; else return 2;
            }
        }


        //Cakıs Noktasını Buluyor Tex Icin ARC'tan YOLA Söz Konusu
        public static int ArchCircleIntersection2DTrim(int hala, double cx1, double cy1, double radius1, double Angle11, double Angle13, double cx2, double cy2, double radius2)
        {
            double dogrulamahata = 0.001;       //normalde 0.01 idi
            // The arc span is widened by 0.01 degree at both ends, so with Angle13 = 90 an angle
            // of 90.005 still passes.
            double dogrulamaacı = 0.01;  //ceviri hatasını dogruluyor. Noktalar dogrulansın diye. Diyelim ki pointin acısı olması gereken 301, fakat acılar topyekun degiri, sonrada parse edilerek string olmus, acı bu noktada 300.999125465 olarak donustugunden, bu noktayı gecerli sayması acısından. 2 conneceted point arasındaki connection hatalarını cozuyor.        30.07.21
            int ARCCIRLCEINT = 3;   //oluyorsa, oluyor


            int FIRST = 2;          // ilki neyse olsun, 2 den kücükse degistirilmez
            int SECOND = 2;         // ilki neyse olsun, 2 den kücükse degistirilmez

            double dx = cx1 - cx2;
            double dy = cy1 - cy2;
            double d = Math.Sqrt(dx * dx + dy * dy);

            if (d > radius1 + radius2)
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            if (d < Math.Abs(radius1 - radius2))
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            if (d == 0 && radius1 == radius2)
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            else
            {
                double a = ((radius1 * radius1) - (radius2 * radius2) + (d * d)) / (2 * d);

                double x4 = cx1 + (a * (cx2 - cx1)) / d;
                double y4 = cy1 + (a * (cy2 - cy1)) / d;

                double h = Math.Sqrt((radius1 * radius1) - (a * a));
                double rx = -(cy2 - cy1) * (h / d);
                double ry = (cx2 - cx1) * (h / d);

                // x4 + (cy2 − cy1)·h/d equals x4 − rx, so intersection1 is the midpoint minus (rx,
                // ry) and intersection2 the midpoint plus it, the same order as
                // ArchCircleIntersection2DExtend.
                intersection1 = new PointF((float)(x4 + (cy2 - cy1) * h / d), (float)(y4 - (cx2 - cx1) * h / d));

                double Xx3 = intersection1.X;
                double Yy3 = intersection1.Y;
                // Each point is tested only against the first arc: its angle is taken about (cx1,
                // cy1) and compared with Angle11..Angle13, with no rotation shift.
                double asd = Math.Atan2(Yy3 - cy1, Xx3 - cx1);
                if (hala == 1) asd = Math.Atan2((cy1 - Yy3), (Xx3 - cx1));
                double CACS = asd * (180 / Math.PI);
                if (CACS < 0)
                {
                    CACS = 360 + CACS;
                }
                int YUYS = 0;
                if (Angle11 <= Angle13)
                {
                    if (CACS >= Angle11 - dogrulamaacı & CACS <= Angle13 + dogrulamaacı) YUYS = 1;
                }
                else
                {
                    if (CACS >= Angle11 - dogrulamaacı & CACS <= 360 + dogrulamaacı) YUYS = 1;
                    if (CACS >= 0 - dogrulamaacı & CACS <= Angle13 + dogrulamaacı) YUYS = 1;
                }
                FIRST = 1;
                if (YUYS == 0) FIRST = 0;



                intersection2 = new PointF((float)(x4 - (cy2 - cy1) * h / d), (float)(y4 + (cx2 - cx1) * h / d));
                Xx3 = intersection2.X;
                Yy3 = intersection2.Y;
                asd = Math.Atan2(Yy3 - cy1, Xx3 - cx1);
                if (hala == 1) asd = Math.Atan2((cy1 - Yy3), (Xx3 - cx1));
                CACS = asd * (180 / Math.PI);
                if (CACS < 0)
                {
                    CACS = 360 + CACS;
                }
                YUYS = 0;
                if (Angle11 <= Angle13)
                {
                    if (CACS >= Angle11 - dogrulamaacı & CACS <= Angle13 + dogrulamaacı) YUYS = 1;
                }
                else
                {
                    if (CACS >= Angle11 - dogrulamaacı & CACS <= 360 + dogrulamaacı) YUYS = 1;
                    if (CACS >= 0 - dogrulamaacı & CACS <= Angle13 + dogrulamaacı) YUYS = 1;
                }
                SECOND = 1;
                if (YUYS == 0) SECOND = 0;

                if (d == radius1 + radius2)
                {
                    if (FIRST == 1 & SECOND == 1)
                    {
                        ARCCIRLCEINT = 1;
                    }
                }
                // FIRST and SECOND are each 0 or 1 here, so one of the four lines below sets the
                // returned code.
                if (FIRST == 0 & SECOND == 0) ARCCIRLCEINT = 0;
                if (FIRST == 1 & SECOND == 1) ARCCIRLCEINT = 2;
                if (FIRST == 0 & SECOND == 1) ARCCIRLCEINT = 12;
                if (FIRST == 1 & SECOND == 0) ARCCIRLCEINT = 11;
                return ARCCIRLCEINT;
            }
        }

        //Cakıs Noktasını Buluyor Tex Icin. Parsel Ya Da SPH. (ARC'tan ARC'a Kısaltma) Söz Konusu Degil
        public static int TwoArchsIntersection2DExtend(int hala, double cx1, double cy1, double radius1, double Angle11, double Angle13, double cx2, double cy2, double radius2, double Angle21, double Angle23)
        {
            // Both crossing points are tested against the second arc only, by their angle about
            // (cx2, cy2) within Angle21..Angle23, with exact bounds and no 0.01 degree widening.
            double dx = cx1 - cx2;
            double dy = cy1 - cy2;
            double d = Math.Sqrt(dx * dx + dy * dy);

            if (d > radius1 + radius2)
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            if (d < Math.Abs(radius1 - radius2))
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            if (d == 0 && radius1 == radius2)
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            else
            {
                double a = ((radius1 * radius1) - (radius2 * radius2) + (d * d)) / (2 * d);

                double x4 = cx1 + (a * (cx2 - cx1)) / d;
                double y4 = cy1 + (a * (cy2 - cy1)) / d;

                // The code starts at 2 and is replaced below only when a point fails, so two
                // passing points return 2.
                int ARCCIRLCEINT = 2;   //oluyorsa, oluyor
                int FIRST = 1;          //Pl. Ya Da Sph. di ise ve iki nokta varlıgına bakılıyorsa, 2 den buyük olmalı kı aynı yazım şekli kullanılsın. daha sonra (2=iki nokta 1=tek nokta 0=yok diye ayıklanacak)) 
                int SECOND = 1;         //Pl. Ya Da Sph. di ise ve iki nokta varlıgına bakılıyorsa, 2 den buyük olmalı kı aynı yazım şekli kullanılsın. daha sonra (2=iki nokta 1=tek nokta 0=yok diye ayıklanacak)) 
                double h = Math.Sqrt((radius1 * radius1) - (a * a));
                double rx = -(cy2 - cy1) * (h / d);
                double ry = (cx2 - cx1) * (h / d);
                intersection1 = new PointF((float)(x4 + (cy2 - cy1) * h / d), (float)(y4 - (cx2 - cx1) * h / d));
                double Xx3 = intersection1.X;
                double Yy3 = intersection1.Y;
                double asd = Math.Atan2(Yy3 - cy2, Xx3 - cx2);
                if (hala == 1) asd = Math.Atan2((cy2 - Yy3), (Xx3 - cx2));
                double CACS = asd * (180 / Math.PI);
                if (CACS < 0)
                {
                    CACS = 360 + CACS;
                }
                int YUYS = 0;
                if (Angle21 <= Angle23)
                {
                    if (CACS >= Angle21 & CACS <= Angle23) YUYS = 1;
                }
                else
                {
                    if (CACS >= Angle21 & CACS <= 360) YUYS = 1;
                    if (CACS >= 0 & CACS <= Angle23) YUYS = 1;
                }
                if (YUYS == 0) FIRST = 0;
                // On an exact outside touch h is zero and both formulas give one point, so SECOND
                // is cleared and intersection2 is not assigned on this path.
                if (d == radius1 + radius2)
                {
                    SECOND = 0; //kesisim noktası tekil iki adet degildir !!!

                }
                else
                {
                    intersection2 = new PointF((float)(x4 - (cy2 - cy1) * h / d), (float)(y4 + (cx2 - cx1) * h / d));
                    Xx3 = intersection2.X;
                    Yy3 = intersection2.Y;
                    asd = Math.Atan2(Yy3 - cy2, Xx3 - cx2);
                    if (hala == 1) asd = Math.Atan2((cy2 - Yy3), (Xx3 - cx2));
                    CACS = asd * (180 / Math.PI);
                    if (CACS < 0)
                    {
                        CACS = 360 + CACS;
                    }
                    YUYS = 0;
                    if (Angle21 <= Angle23)
                    {
                        if (CACS >= Angle21 & CACS <= Angle23) YUYS = 1;
                    }
                    else
                    {
                        if (CACS >= Angle21 & CACS <= 360) YUYS = 1;
                        if (CACS >= 0 & CACS <= Angle23) YUYS = 1;
                    }
                    if (YUYS == 0) SECOND = 0;
                }


                // Neither point on the second arc gives 0, only intersection1 gives 11, and only
                // intersection2 gives 12. A touching point that lies on the arc gives 11.
                if (FIRST == 0 & SECOND == 0) ARCCIRLCEINT = 0;
                if (FIRST == 0 & SECOND == 1) ARCCIRLCEINT = 12;
                if (FIRST == 1 & SECOND == 0) ARCCIRLCEINT = 11;
                return ARCCIRLCEINT;
            }
        }

        //Cakıs Noktasını Buluyor Tex Icin. Parsel Ya Da SPH. (ARC'tan ARC'a Kısaltma) Söz Konusu
        public static int TwoArchsIntersection2DTrim(int hala, double cx1, double cy1, double radius1, double Angle11, double Angle13, double cx2, double cy2, double radius2, double Angle21, double Angle23)
        {
            double dogrulamahata = 0.001;  //normalde 0.01 idi
            double dogrulamaacı = 0.01;  //ceviri hatasını dogruluyor. Noktalar dogrulansın diye. Diyelim ki pointin acısı olması gereken 301, fakat acılar topyekun degiri, sonrada parse edilerek string olmus, acı bu noktada 300.999125465 olarak donustugunden, bu noktayı gecerli sayması acısından. 2 conneceted point arasındaki connection hatalarını cozuyor.        30.07.21
            int ARCCIRLCEINT = 2;   //oluyorsa, oluyor
            int FIRST = 2;          //Pl. Ya Da Sph. di ise ve iki nokta varlıgına bakılıyorsa, 2 den buyük olmalı kı aynı yazım şekli kullanılsın. daha sonra (2=iki nokta 1=tek nokta 0=yok diye ayıklanacak)) 
            int SECOND = 2;         //Pl. Ya Da Sph. di ise ve iki nokta varlıgına bakılıyorsa, 2 den buyük olmalı kı aynı yazım şekli kullanılsın. daha sonra (2=iki nokta 1=tek nokta 0=yok diye ayıklanacak)) 

            double dx = cx1 - cx2;
            double dy = cy1 - cy2;
            double d = Math.Sqrt(dx * dx + dy * dy);

            if (d > radius1 + radius2)
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            if (d < Math.Abs(radius1 - radius2))
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            if (d == 0 && radius1 == radius2)
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            else
            {
                double a = ((radius1 * radius1) - (radius2 * radius2) + (d * d)) / (2 * d);

                double x4 = cx1 + (a * (cx2 - cx1)) / d;
                double y4 = cy1 + (a * (cy2 - cy1)) / d;

                double h = Math.Sqrt((radius1 * radius1) - (a * a));
                double rx = -(cy2 - cy1) * (h / d);
                double ry = (cx2 - cx1) * (h / d);

                intersection1 = new PointF((float)(x4 + (cy2 - cy1) * h / d), (float)(y4 - (cx2 - cx1) * h / d));
                FIRST = 1;
                SECOND = 1;
                // A point must lie on both arcs: its angle about (cx1, cy1) within
                // Angle11..Angle13 and its angle about (cx2, cy2) within Angle21..Angle23, each
                // span widened by 0.01 degree.
                double Xx3 = intersection1.X;
                double Yy3 = intersection1.Y;
                double asd = Math.Atan2(Yy3 - cy1, Xx3 - cx1);
                if (hala == 1) asd = Math.Atan2((cy1 - Yy3), (Xx3 - cx1));
                double CACS = asd * (180 / Math.PI);
                if (CACS < 0)
                {
                    CACS = 360 + CACS;
                }
                int YUYS = 0;
                if (Angle11 <= Angle13)
                {
                    if (CACS >= Angle11 - dogrulamaacı & CACS <= Angle13 + dogrulamaacı) YUYS = 1;
                }
                else
                {
                    if (CACS >= Angle11 - dogrulamaacı & CACS <= 360 + dogrulamaacı) YUYS = 1;
                    if (CACS >= 0 - dogrulamaacı & CACS <= Angle13 + dogrulamaacı) YUYS = 1;
                }
                if (YUYS == 0) FIRST = 0;
                // This tests the same point against the second arc, and failing either arc clears
                // FIRST.
                asd = Math.Atan2(Yy3 - cy2, Xx3 - cx2);
                if (hala == 1) asd = Math.Atan2((cy2 - Yy3), (Xx3 - cx2));
                CACS = asd * (180 / Math.PI);
                if (CACS < 0)
                {
                    CACS = 360 + CACS;
                }
                YUYS = 0;
                if (Angle21 <= Angle23)
                {
                    if (CACS >= Angle21 - dogrulamaacı & CACS <= Angle23 + dogrulamaacı) YUYS = 1;
                }
                else
                {
                    if (CACS >= Angle21 - dogrulamaacı & CACS <= 360 + dogrulamaacı) YUYS = 1;
                    if (CACS >= 0 - dogrulamaacı & CACS <= Angle23 + dogrulamaacı) YUYS = 1;
                }
                if (YUYS == 0) FIRST = 0;



                // An exact outside touch yields one point, so SECOND is cleared and intersection2
                // is not assigned.
                if (d == radius1 + radius2)
                {
                    SECOND = 0; //kesisim noktası tekil iki adet degildir !!!
                }
                else
                {
                    intersection2 = new PointF((float)(x4 - (cy2 - cy1) * h / d), (float)(y4 + (cx2 - cx1) * h / d));
                    Xx3 = intersection2.X;
                    Yy3 = intersection2.Y;
                    asd = Math.Atan2(Yy3 - cy1, Xx3 - cx1);
                    if (hala == 1) asd = Math.Atan2((cy1 - Yy3), (Xx3 - cx1));
                    CACS = asd * (180 / Math.PI);
                    if (CACS < 0)
                    {
                        CACS = 360 + CACS;
                    }
                    YUYS = 0;
                    if (Angle11 <= Angle13)
                    {
                        if (CACS >= Angle11 - dogrulamaacı & CACS <= Angle13 + dogrulamaacı) YUYS = 1;
                    }
                    else
                    {
                        if (CACS >= Angle11 - dogrulamaacı & CACS <= 360 + dogrulamaacı) YUYS = 1;
                        if (CACS >= 0 - dogrulamaacı & CACS <= Angle13 + dogrulamaacı) YUYS = 1;
                    }
                    if (YUYS == 0) SECOND = 0;
                    asd = Math.Atan2(Yy3 - cy2, Xx3 - cx2);
                    if (hala == 1) asd = Math.Atan2((cy2 - Yy3), (Xx3 - cx2));
                    CACS = asd * (180 / Math.PI);
                    if (CACS < 0)
                    {
                        CACS = 360 + CACS;
                    }
                    YUYS = 0;
                    if (Angle21 <= Angle23)
                    {
                        if (CACS >= Angle21 - dogrulamaacı & CACS <= Angle23 + dogrulamaacı) YUYS = 1;
                    }
                    else
                    {
                        if (CACS >= Angle21 - dogrulamaacı & CACS <= 360 + dogrulamaacı) YUYS = 1;
                        if (CACS >= 0 - dogrulamaacı & CACS <= Angle23 + dogrulamaacı) YUYS = 1;
                    }
                    if (YUYS == 0) SECOND = 0;



                }




                // Points that pass both arcs keep the initial 2. Otherwise the result is 0, 11 or
                // 12, as in TwoArchsIntersection2DExtend.
                if (FIRST == 0 & SECOND == 0) ARCCIRLCEINT = 0;
                if (FIRST == 0 & SECOND == 1) ARCCIRLCEINT = 12;
                if (FIRST == 1 & SECOND == 0) ARCCIRLCEINT = 11;
                return ARCCIRLCEINT;
            }
        }

        //TRIM ICIN
        public static int TwoCircleIntersection2DTrim(double cx1, double cy1, double radius1, double cx2, double cy2, double radius2)
        {
            // This is the two-circle intersection with the same early returns, point order and
            // 0/1/2 codes as ArchCircleIntersection2DExtend, and no arc test.
            double dx = cx1 - cx2;
            double dy = cy1 - cy2;
            double d = Math.Sqrt(dx * dx + dy * dy);

            if (d > radius1 + radius2)
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            if (d < Math.Abs(radius1 - radius2))
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            if (d == 0 && radius1 == radius2)
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }
            else
            {
                double a = ((radius1 * radius1) - (radius2 * radius2) + (d * d)) / (2 * d);

                double x4 = cx1 + (a * (cx2 - cx1)) / d;
                double y4 = cy1 + (a * (cy2 - cy1)) / d;

                double h = Math.Sqrt((radius1 * radius1) - (a * a));
                double rx = -(cy2 - cy1) * (h / d);
                double ry = (cx2 - cx1) * (h / d);

                intersection1 = new PointF((float)(x4 + (cy2 - cy1) * h / d), (float)(y4 - (cx2 - cx1) * h / d));
                intersection2 = new PointF((float)(x4 - (cy2 - cy1) * h / d), (float)(y4 + (cx2 - cx1) * h / d));
                if (d == radius1 + radius2) return 1; else return 2;
            }
        }



        /// <summary>
        /// Decides whether a click at (X, Y) is within osnapDekka of the segment (X1,Y1)-(X2,Y2),
        /// writing 1 or 0 to INTERSECTION.
        /// </summary>
        public static void ClickOnElement(float X1, float Y1, float X2, float Y2, float X, float Y, float osnapDekka)
        {
            // Ends closer than 1 unit in x or y are made equal, so a nearly vertical or horizontal
            // segment takes the simpler axis branch. For example, (0,0)-(100,0.6) is treated as
            // horizontal.
            if (Math.Abs(X1 - X2) < 1) X2 = X1;
            if (Math.Abs(Y1 - Y2) < 1) Y2 = Y1;

            // SOK starts at 100000, so a click outside the segment's span stays rejected unless
            // osnapDekka is at least that large.
            double SOK = 100000; int URT = 0; //SOK--SIKIŞIKSAY
            // For a horizontal segment with X between the ends in either order, the distance is
            // just the vertical gap, and the jump skips the general branch. The next line does the
            // same for vertical segments.
            if (Y2 == Y1) { if (X >= X1 & X <= X2) URT = 1; if (X <= X1 & X >= X2) URT = 1; if (URT == 1) { SOK = Math.Abs(Y - Y1); goto L01; } }
            if (X2 == X1) { if (Y >= Y1 & Y <= Y2) URT = 1; if (Y <= Y1 & Y >= Y2) URT = 1; if (URT == 1) { SOK = Math.Abs(X - X1); goto L01; } }
            if (X2 != X1)
            {
                // The four tests accept a click inside the bounding box whichever way the segment
                // runs.
                if (X >= X1 & X <= X2 & Y >= Y1 & Y <= Y2) URT = 1;
                if (X >= X2 & X <= X1 & Y >= Y2 & Y <= Y1) URT = 1;
                if (X >= X2 & X <= X1 & Y >= Y1 & Y <= Y2) URT = 1;
                if (X >= X1 & X <= X2 & Y >= Y2 & Y <= Y1) URT = 1;

                if (URT == 1)
                {
                    // This is the perpendicular distance: the cross product divided by the length.
                    // Example: segment (0,0)-(10,10) and click (6,4) give |10·(0−4) − (0−6)·10| /
                    // √200 = 20 / 14.14 ≈ 1.41, within an osnapDekka of 2.
                    SOK = Math.Abs((X2 - X1) * (Y1 - Y) - (X1 - X) * (Y2 - Y1)) / Math.Sqrt(Math.Pow((X2 - X1), 2) + Math.Pow((Y2 - Y1), 2));
                }
            }
        L01: INTERSECTION = 0; if (SOK <= osnapDekka) INTERSECTION = 1;

        }



        /// <summary>
        /// Returns 1 when (X, Y) lies strictly inside the rotated ellipse. It intersects the line
        /// from the centre through the point with the ellipse and compares distances from the
        /// centre.
        /// </summary>
        public static int CheckIfPointInEllipse2D(double cx, double cy, double radius1, double radius2, double RotatedAngle, double X, double Y)
        {
            int IsInside = 0;

            double RotatedAngleIntersections;
            RotatedAngleIntersections = (RotatedAngle * Math.PI) / 180;
            // The line starts at the centre, so after the shift its start is the origin. B is then
            // 0 and C is −1, making the discriminant 4A.
            double X1 = cx;
            double Y1 = cy;
            double X2 = X;
            double Y2 = Y;
            X1 = X1 - cx;
            Y1 = Y1 - cy;
            X2 = X2 - cx;
            Y2 = Y2 - cy;
            double rotatedX1copy1 = X1 * Math.Cos(RotatedAngleIntersections) + Y1 * Math.Sin(RotatedAngleIntersections);
            double rotatedY1copy1 = -X1 * Math.Sin(RotatedAngleIntersections) + Y1 * Math.Cos(RotatedAngleIntersections);
            X1 = rotatedX1copy1;
            Y1 = rotatedY1copy1;
            rotatedX1copy1 = X2 * Math.Cos(RotatedAngleIntersections) + Y2 * Math.Sin(RotatedAngleIntersections);
            rotatedY1copy1 = -X2 * Math.Sin(RotatedAngleIntersections) + Y2 * Math.Cos(RotatedAngleIntersections);
            X2 = rotatedX1copy1;
            Y2 = rotatedY1copy1;
            // ParAmetrized Parameters:
            double dx = X2 - X1;    //dx
            double dy = Y2 - Y1;    //dy

            double A = (Math.Pow(dx, 2) / Math.Pow(radius1, 2)) + (Math.Pow(dy, 2) / Math.Pow(radius2, 2));
            double B = ((2 * X1 * dx) / Math.Pow(radius1, 2)) + ((2 * Y1 * dy) / Math.Pow(radius2, 2));
            double C = (Math.Pow(X1, 2) / Math.Pow(radius1, 2)) + (Math.Pow(Y1, 2) / Math.Pow(radius2, 2)) - 1;

            // Example: radius 10 both ways, centre (0,0), point (3,4). A = 25/100 = 0.25, the
            // discriminant is 1 and t = ±2, giving (6,8) and (−6,−8) at distance 10. The point is
            // 5 from the centre, so IsInside becomes 1.
            double discriminant = (B * B) - (4 * A * C);


            if (Math.Abs(A) <= 0.0000001 | discriminant < 0)
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                IsInside = 0;
            }

            // The discriminant equals 4A, so it is zero only when the point coincides with the
            // centre.
            if (discriminant == 0)
            {
                double t = -B / (2 * A);
                double mX = X1 + (X2 - X1) * t;
                double mY = Y1 + (Y2 - Y1) * t;
                rotatedX1copy1 = mX * Math.Cos(-RotatedAngleIntersections) + mY * Math.Sin(-RotatedAngleIntersections);
                rotatedY1copy1 = -mX * Math.Sin(-RotatedAngleIntersections) + mY * Math.Cos(-RotatedAngleIntersections);
                mX = rotatedX1copy1 + cx;
                mY = rotatedY1copy1 + cy;

                if (Length2D(cx, cy, X, Y) < Length2D(cx, cy, mX, mY))
                    IsInside = 1;
            }
            else if (discriminant > 0)
            {
                double tt3 = (-B + Math.Sqrt(discriminant)) / (2 * A);
                double Xx3 = X1 + (X2 - X1) * tt3;
                double Yy3 = Y1 + (Y2 - Y1) * tt3;

                rotatedX1copy1 = Xx3 * Math.Cos(-RotatedAngleIntersections) + Yy3 * Math.Sin(-RotatedAngleIntersections);
                rotatedY1copy1 = -Xx3 * Math.Sin(-RotatedAngleIntersections) + Yy3 * Math.Cos(-RotatedAngleIntersections);
                Xx3 = rotatedX1copy1 + cx;
                Yy3 = rotatedY1copy1 + cy;

                // The strict < treats a point exactly on the boundary as outside. Both roots are t
                // = ±1/√A and lie at the same distance from the centre, so either comparison
                // decides.
                if (Length2D(cx, cy, X, Y) < Length2D(cx, cy, Xx3, Yy3))
                    IsInside = 1;

                tt3 = (-B - Math.Sqrt(discriminant)) / (2 * A);
                Xx3 = X1 + (X2 - X1) * tt3;
                Yy3 = Y1 + (Y2 - Y1) * tt3;

                rotatedX1copy1 = Xx3 * Math.Cos(-RotatedAngleIntersections) + Yy3 * Math.Sin(-RotatedAngleIntersections);
                rotatedY1copy1 = -Xx3 * Math.Sin(-RotatedAngleIntersections) + Yy3 * Math.Cos(-RotatedAngleIntersections);
                Xx3 = rotatedX1copy1 + cx;
                Yy3 = rotatedY1copy1 + cy;

                if (Length2D(cx, cy, X, Y) < Length2D(cx, cy, Xx3, Yy3))
                    IsInside = 1;
            }
            return IsInside;
        }

        //Ziplamayı onleme
        public static int CheckIfPointOnLine2D(double X, double Y, double X1, double Y1, double X2, double Y2, int hala)
        {
            // Returns 1 when (X, Y) lies on the line through (X1,Y1)-(X2,Y2) within a tolerance of
            // 0.0001. The general test below checks the infinite line, and only with hala 1 is a
            // point outside the segment's bounding box rejected first.
            int IsInside = 0;
            double tolerance = 0.0001; //dogrularkenki tolerance yuzdelik yapıyordu burayoda ona baskaldım ona gore //12.05.21
            // Values within the tolerance of X1 or Y1 are snapped to them, so the exact equality
            // tests below recognise vertical and horizontal lines.
            if (Math.Abs(X1 - X2) <= tolerance) X2 = X1;
            if (Math.Abs(Y1 - Y2) <= tolerance) Y2 = Y1;
            if (Math.Abs(X1 - X) <= tolerance) X = X1;
            if (Math.Abs(Y1 - Y) <= tolerance) Y = Y1;

            if (hala == 1)
            {        //ekstradan cizilen seyleri technical model strings olustururken dikkate alir icin.
                // Leaving through ICTEKIS returns 0. Example: (0,0)-(10,10) with point (20,20)
                // gives ratios 2 and 2, which pass the final test when hala is 0 but exit here
                // when hala is 1.
                if (X > X1 & X > X2) { goto ICTEKIS; }
                if (X < X1 & X < X2) { goto ICTEKIS; }
                if (Y > Y1 & Y > Y2) { goto ICTEKIS; }
                if (Y < Y1 & Y < Y2) { goto ICTEKIS; }
            }
            //IsInside = 0 olarak deklare edildi icin sonlulukOto, daha sonra tolerance hesırlaması ile giderildi ki bir hata daha fazla olmasın          12.05.21
            if (X1 == X2 & X1 == X)
            {
                // On a vertical line the two tests cover ascending and descending ends, letting Y
                // pass the far end by up to the tolerance. The horizontal block below works the
                // same way on X.
                if (Y >= Y1 & Y - Y2 <= tolerance) IsInside = 1;
                if (Y - Y1 <= tolerance & Y >= Y2) IsInside = 1;
            }
            if (Y1 == Y2 & Y1 == Y)
            {
                if (X >= X1 & X - X2 <= tolerance) IsInside = 1;
                if (X - X1 <= tolerance & X >= X2) IsInside = 1;
            }



            // This compares the fractions along x and along y, so the tolerance scales with the
            // segment: for a run of 100 in x it allows 0.01 units. On a vertical or horizontal
            // line one divisor is zero, the result is infinity or NaN and this test never passes,
            // which is why those lines are handled above.
            if (Math.Abs((X - X1) / (X2 - X1) - (Y - Y1) / (Y2 - Y1)) <= tolerance) IsInside = 1;
        ICTEKIS:;
            return IsInside;
        }

        /// <summary>
        /// Sets INTERSECTION to 1 when (X, Y, Z) lies strictly between the two 3D endpoints on the
        /// segment, using a tolerance of 0.003 on the fraction along it.
        /// </summary>
        public static void CheckIfPointOnLine3d(double X1, double Y1, double Z1, double X2, double Y2, double Z2, double X, double Y, double Z)
        {
            INTERSECTION = 0;




            double xx = 0;
            double yy = 0;
            double zz = 0;
            double Hata = 0.003;
            double grohrm = 0;
            int egmin1 = 0;
            int egmin2 = 0;
            int egmin3 = 0;
            int egmin4 = 0;
            // Each flag is a range test on one axis, and egmin4 needs all three. An exact match
            // with either endpoint clears it, so the endpoints themselves don't count.
            if (X >= X1 & X <= X2) egmin1 = 1;
            if (X <= X1 & X >= X2) egmin1 = 1;
            if (Y >= Y1 & Y <= Y2) egmin2 = 1;
            if (Y <= Y1 & Y >= Y2) egmin2 = 1;
            if (Z >= Z1 & Z <= Z2) egmin3 = 1;
            if (Z <= Z1 & Z >= Z2) egmin3 = 1;
            if (egmin1 == 1 & egmin2 == 1 & egmin3 == 1) egmin4 = 1;
            if (X == X1 & Y == Y1 & Z == Z1) egmin4 = 0;
            if (X == X2 & Y == Y2 & Z == Z2) egmin4 = 0;
            if (egmin4 == 1)
            {
                // Each axis whose ends differ gives the fraction along the segment. grohrm keeps
                // the last one computed, in x, y, z order, and is copied into any axis whose ends
                // match, so that axis can't fail the comparison. Example: (0,0,0)-(10,10,0) with
                // point (5,5,0) gives xx = yy = 0.5, zz takes 0.5, and INTERSECTION becomes 1. The
                // point (5,6,0) gives 0.5 against 0.6 and fails.
                if (X2 != X1) { xx = (X - X1) / (X2 - X1); grohrm = xx; }
                if (Y2 != Y1) { yy = (Y - Y1) / (Y2 - Y1); grohrm = yy; }
                if (Z2 != Z1) { zz = (Z - Z1) / (Z2 - Z1); grohrm = zz; }
                if (X2 == X1 & X == X1) xx = grohrm;
                if (Y2 == Y1 & Y == Y1) yy = grohrm;
                if (Z2 == Z1 & Z == Z1) zz = grohrm;
                if (Math.Abs(xx - yy) <= Hata & Math.Abs(yy - zz) <= Hata) INTERSECTION = 1;


            }
        }
        //istenilen noktadan, kabul edilen noktaya islemi yapıp(ekleyip, cikarip v.dg) yine ayni yerde birakmak icin acisal hesapli
        public static void DistanceFromPointToLine2d(double X, double Y, double X1, double Y1, double X2, double Y2)
        {
            // Writes the foot of the perpendicular from (X, Y) onto the infinite line through the
            // two points to Xdouble and Ydouble, and its distance to Distance. The foot is not
            // limited to the segment.
            Distance = 0;
            // Horizontal and vertical lines need no projection, because the foot keeps the point's
            // own x or y.
            if (Y2 == Y1)
            {
                Xdouble = X; Ydouble = Y1;
            }
            else if (X2 == X1)
            {
                Xdouble = X1; Ydouble = Y;
            }
            else
            {
                double mindistance = Math.Sqrt(Math.Pow((X2 - X1), 2) + Math.Pow((Y2 - Y1), 2));//kose arasındaki distance
                //https://www.physicsforums.com/insights/vector-representation-parametric-equation-line/
                double l = (X2 - X1) / (mindistance);
                double m = (Y2 - Y1) / (mindistance);
                double t = (X1 - X) * l + (Y1 - Y) * m;
                double Q = Math.Pow(l, 2) + Math.Pow(m, 2);
                double t1 = -t / Q;
                Xdouble = X1 + l * t1;
                Ydouble = Y1 + m * t1;

            }
            Distance = Math.Sqrt(Math.Pow(X - Xdouble, 2) + Math.Pow(Y - Ydouble, 2));
        }

        /// <summary>
        /// Does the same projection in 3D, writing Xdouble, Ydouble, Zdouble and Distance. There
        /// are no axis special cases, so coincident endpoints make mindistance 0 and the direction
        /// components NaN.
        /// </summary>
        private static void DistanceFromPointToLine3d(double X, double Y, double Z, double X1, double Y1, double Z1, double X2, double Y2, double Z2)
        {
            double mindistance = Math.Sqrt(Math.Pow((X2 - X1), 2) + Math.Pow((Y2 - Y1), 2) + Math.Pow((Z2 - Z1), 2));//kose arasındaki distance
            double l = (X2 - X1) / (mindistance);
            double m = (Y2 - Y1) / (mindistance);
            double n = (Z2 - Z1) / (mindistance);
            double t = (X1 - X) * l + (Y1 - Y) * m + (Z1 - Z) * n;
            double Q = Math.Pow(l, 2) + Math.Pow(m, 2) + Math.Pow(n, 2);
            double t1 = -t / Q;
            Xdouble = X1 + l * t1;
            Ydouble = Y1 + m * t1;
            Zdouble = Z1 + n * t1;
            Distance = Math.Sqrt(Math.Pow(X - Xdouble, 2) + Math.Pow(Y - Ydouble, 2) + Math.Pow(Z - Zdouble, 2));


        }


    }
}
