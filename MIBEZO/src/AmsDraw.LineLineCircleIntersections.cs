/*
 * Computes where two 2D segments meet, or where a segment meets a circle or an arc. Variants
 * accept a point beyond a segment's end, only a point within the segments, or any point on the
 * infinite lines. The three line methods return nothing and publish through class-level members:
 * INTERSECTION is set to 1 or 0, and Xdouble and Ydouble hold the point. These are written on
 * every call, so a caller reads them right after the call and checks INTERSECTION first. The
 * circle and arc methods instead return a code and store both roots in intersection1 and
 * intersection2, with NaN for a missing root. Each method pulls nearly equal coordinates together
 * within a tolerance named TOADO, so the exact comparisons that follow pick the intended case.
 */
using MIBEZO;
using NetTopologySuite.Geometries;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;


namespace MIBEZO
{
    public partial class AmsDraw
    {


        /// <summary>
        /// Intersects the infinite line through (X1,Y1)-(X2,Y2) with the segment (X3,Y3)-(X4,Y4).
        /// The point must lie within the second segment's X and Y range, and the closing check
        /// against segment 1 may then clear INTERSECTION. It also zeroes Xint and Yint. The
        /// coordinates are value parameters, so the snapping below changes only the local copies,
        /// never the caller's values.
        /// </summary>
        public static void TwoLinesIntersection2DExtend(double X1, double Y1, double X2, double Y2,
                                                  double X3, double Y3, double X4, double Y4)
        {
            //2021 một số mã nguồn trên internet có cách xác định phương trình TwoLinesIntersection
            //không đúng trong trường hợp đường thứ nhất song song có cùng phương với đường thứ 2 


            INTERSECTION = 0;
            // TOADO is the snapping tolerance for this whole method; at 0.0001 it is ten times
            // tighter than the 0.001 used by the other methods here.
            double TOADO = 0.0001;

            // Xint and Yint are only cleared here and are not written again in this method;
            // Xdouble and Ydouble are overwritten at the end anyway.
            Xdouble = 0;
            Ydouble = 0;
            Xint = 0;
            Yint = 0;
            int NOINTERSECTPOINT = 0;
            double Xresult = 0;
            double Yresult = 0;


            if (Math.Abs(X2 - X1) <= TOADO)
                X2 = X1;
            if (Math.Abs(X3 - X1) <= TOADO)
                X3 = X1;
            if (Math.Abs(X4 - X1) <= TOADO)
                X4 = X1;
            if (Math.Abs(Y2 - Y1) <= TOADO)
                Y2 = Y1;
            if (Math.Abs(Y3 - Y1) <= TOADO)
                Y3 = Y1;
            if (Math.Abs(Y4 - Y1) <= TOADO)
                Y4 = Y1;

            if ((X2 == X1) && (Y3 == Y4))//Đường thẳng 1 thẳng đứng còn đường thẳng 2 nằm ngang
            {
                NOINTERSECTPOINT = 0;
                Xresult = X1;
                Yresult = Y3;
                // Pulls each result coordinate onto any endpoint coordinate within TOADO, so the
                // range tests below compare exact values. The assignments run in order and a later
                // one wins, so a value within TOADO of both X1 and X3 ends up equal to X3.
                if (Math.Abs(Xresult - X1) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(Xresult - X2) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Yresult - Y1) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Yresult - Y2) <= TOADO)
                    Yresult = Y2;
                if (Math.Abs(Xresult - X3) <= TOADO)
                    Xresult = X3;
                if (Math.Abs(Xresult - X4) <= TOADO)
                    Xresult = X4;
                if (Math.Abs(Yresult - Y3) <= TOADO)
                    Yresult = Y3;
                if (Math.Abs(Yresult - Y4) <= TOADO)
                    Yresult = Y4;
                // Rejects the point when the whole horizontal segment lies to the left or right of
                // X1. Nothing here compares with Y1 or Y2, so segment 1 only fixes the line, not a
                // range.
                if ((X1 < X3) && (X1 < X4))
                    NOINTERSECTPOINT = 1;
                if ((X1 > X3) && (X1 > X4))
                    NOINTERSECTPOINT = 1;
                if ((Xresult > X3) && (Xresult > X4))
                    NOINTERSECTPOINT = 1;
                if ((Xresult < X3) && (Xresult < X4))
                    NOINTERSECTPOINT = 1;
                if ((Yresult > Y3) && (Yresult > Y4))
                    NOINTERSECTPOINT = 1;
                if ((Yresult < Y3) && (Yresult < Y4))
                    NOINTERSECTPOINT = 1;
            }

            else if ((X2 == X1) && !(Y3 == Y4) && !(X4 == X3))//Đường thẳng 1 thẳng đứng còn đường thẳng 2 có độ nghiêng nhưng ko vuông góc với đường thẳng 1
            {
                // Evaluates segment 2's line at x = X1 by linear interpolation; the branch
                // condition guarantees X4 != X3. For X1 = 1 and segment 2 from (0,0) to (2,4),
                // Yresult = (1 - 0) / 2 * 4 + 0 = 2.
                Xresult = X1;
                Yresult = (Xresult - X3) / (X4 - X3) * (Y4 - Y3) + Y3;
                if (Math.Abs(Xresult - X1) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(Xresult - X2) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Yresult - Y1) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Yresult - Y2) <= TOADO)
                    Yresult = Y2;
                if (Math.Abs(Xresult - X3) <= TOADO)
                    Xresult = X3;
                if (Math.Abs(Xresult - X4) <= TOADO)
                    Xresult = X4;
                if (Math.Abs(Yresult - Y3) <= TOADO)
                    Yresult = Y3;
                if (Math.Abs(Yresult - Y4) <= TOADO)
                    Yresult = Y4;

                NOINTERSECTPOINT = 0;
                if ((Xresult > X3) && (Xresult > X4))
                    NOINTERSECTPOINT = 1;
                if ((Xresult < X3) && (Xresult < X4))
                    NOINTERSECTPOINT = 1;

                if ((Yresult > Y3) && (Yresult > Y4))
                    NOINTERSECTPOINT = 1;
                if ((Yresult < Y3) && (Yresult < Y4))
                    NOINTERSECTPOINT = 1;
            }
            else//Đường thẳng 1 và 2 đều có độ nghiêng
            {
                // phankhacno1 / phankhacno2 is the X that solves Y1 + (Y2-Y1)/(X2-X1)*(x-X1) = Y3
                // + (Y4-Y3)/(X4-X3)*(x-X3), with both sides multiplied by (X2-X1)(X4-X3) so that
                // neither run is divided by. For (0,0)-(2,2) and (0,2)-(2,0): phankhacno1 = 2*2*2
                // + 0 - 0 = 8 and phankhacno2 = 2*2 - (-2)*2 = 8, so Xresult = 1 and Yresult = 1.
                // When segment 2 is vertical, the quotient reduces to X3.
                double phankhacno1 = (Y3 - Y1) * (X4 - X3) * (X2 - X1);
                phankhacno1 = phankhacno1 + X1 * (Y2 - Y1) * (X4 - X3);
                phankhacno1 = phankhacno1 - X3 * (Y4 - Y3) * (X2 - X1);
                // phankhacno2 is the negated cross product of the two direction vectors. It is 0
                // exactly when the lines are parallel, which includes both being vertical, or when
                // a segment has zero length.
                double phankhacno2 = (Y2 - Y1) * (X4 - X3);
                phankhacno2 = phankhacno2 - (Y4 - Y3) * (X2 - X1);

                // With a zero denominator no point is computed: Xresult and Yresult stay 0, and
                // NOINTERSECTPOINT = 1 keeps INTERSECTION at 0.
                if (phankhacno2 == 0)
                    NOINTERSECTPOINT = 1;

                if (phankhacno2 != 0)
                {
                    Xresult = phankhacno1 / phankhacno2;
                    Yresult = (Y2 - Y1) / (X2 - X1) * (Xresult - X1) + Y1;

                    if (Math.Abs(Xresult - X1) <= TOADO)
                        Xresult = X1;
                    if (Math.Abs(Xresult - X2) <= TOADO)
                        Xresult = X2;
                    if (Math.Abs(Yresult - Y1) <= TOADO)
                        Yresult = Y1;
                    if (Math.Abs(Yresult - Y2) <= TOADO)
                        Yresult = Y2;
                    if (Math.Abs(Xresult - X3) <= TOADO)
                        Xresult = X3;
                    if (Math.Abs(Xresult - X4) <= TOADO)
                        Xresult = X4;
                    if (Math.Abs(Yresult - Y3) <= TOADO)
                        Yresult = Y3;
                    if (Math.Abs(Yresult - Y4) <= TOADO)
                        Yresult = Y4;

                    NOINTERSECTPOINT = 0;
                    if ((Xresult > X3) && (Xresult > X4))
                        NOINTERSECTPOINT = 1;
                    if ((Xresult < X3) && (Xresult < X4))
                        NOINTERSECTPOINT = 1;

                    if ((Yresult > Y3) && (Yresult > Y4))
                        NOINTERSECTPOINT = 1;
                    if ((Yresult < Y3) && (Yresult < Y4))
                        NOINTERSECTPOINT = 1;


                }
            }

            // INTERSECTION is 1 exactly when the point passed the range tests on segment 2.
            if (NOINTERSECTPOINT == 0)
                INTERSECTION = 1;

            // When the point lies inside segment 1's bounding box, CheckIfPointOnLine2D is called
            // on it, and a return of 1 clears INTERSECTION; points outside that box keep the
            // segment-2 result. This step can only clear the flag, never set it, so it cannot
            // revive a rejected point. It also runs when no point was found, in which case it
            // tests (0, 0).
            if (!(((Xresult > X1) && (Xresult > X2)) ||
                  ((Xresult < X1) && (Xresult < X2)) ||
                  ((Yresult > Y1) && (Yresult > Y2)) ||
                  ((Yresult < Y1) && (Yresult < Y2))))
            {
                int checktrushitspoint = CheckIfPointOnLine2D(Xresult, Yresult, X1, Y1, X2, Y2, 0);
                if (checktrushitspoint == 1)
                    INTERSECTION = 0;
            }

            // Written even when INTERSECTION is 0; for parallel lines both values are 0.
            Xdouble = Xresult;
            Ydouble = Yresult;

        }
        /// <summary>
        /// Intersects the two segments, requiring the point to lie within both bounding boxes, and
        /// reports through INTERSECTION, Xdouble and Ydouble like the method above, also zeroing
        /// Xint and Yint. hala adjusts the rules: 1 widens TOADO to 0.1; 3 rejects a point sitting
        /// on any of the four endpoints; 4 rejects only segment 1's endpoints; 5 rejects only
        /// segment 2's. Other values apply none of these rules.
        /// </summary>
        public static void TwoLinesIntersection2DTrim(int hala, double X1, double Y1, double X2, double Y2,
                                                      double X3, double Y3, double X4, double Y4)
        {
            //2021 một số mã nguồn trên internet có cách xác định phương trình TwoLinesIntersection
            //không đúng trong trường hợp đường thứ nhất song song có cùng phương với đường thứ 2 


            INTERSECTION = 0;
            double TOADO = 0.001;
            // When rounding to 3 decimals and to 9 decimals gives the same value, the coordinate
            // is cut to 3 decimals, which strips tiny floating noise. For example, 1.2340000001
            // gives 1.234 both ways and becomes 1.234, while 1.2346 gives 1.235 against 1.2346 and
            // is left as is. The Y1 test that shares this line is a separate statement, not part
            // of the X1 if.
            if (Math.Round(X1, 3) == Math.Round(X1, 9))
                X1 = Math.Round(X1, 3); if (Math.Round(Y1, 3) == Math.Round(Y1, 9))
                Y1 = Math.Round(Y1, 3);
            if (Math.Round(X2, 3) == Math.Round(X2, 9))
                X2 = Math.Round(X2, 3);
            if (Math.Round(Y2, 3) == Math.Round(Y2, 9))
                Y2 = Math.Round(Y2, 3);
            if (Math.Round(X3, 3) == Math.Round(X3, 9))
                X3 = Math.Round(X3, 3);
            if (Math.Round(Y3, 3) == Math.Round(Y3, 9))
                Y3 = Math.Round(Y3, 3);
            if (Math.Round(X4, 3) == Math.Round(X4, 9))
                X4 = Math.Round(X4, 3);
            if (Math.Round(Y4, 3) == Math.Round(Y4, 9))
                Y4 = Math.Round(Y4, 3);

            // The wider tolerance is set after the 3-decimal rounding, which does not use TOADO,
            // and it governs all snapping and endpoint tests below.
            if (hala == 1)
                TOADO = 0.1;
            Xdouble = 0;
            Ydouble = 0;
            Xint = 0;
            Yint = 0;
            int NOINTERSECTPOINT = 0;
            double Xresult = 0;
            double Yresult = 0;
            // The same snapping toward point 1 as in TwoLinesIntersection2DExtend; with hala = 1,
            // a coordinate up to 0.1 from X1 or Y1 is moved onto it.
            if (Math.Abs(X2 - X1) <= TOADO)
                X2 = X1;
            if (Math.Abs(X3 - X1) <= TOADO)
                X3 = X1;
            if (Math.Abs(X4 - X1) <= TOADO)
                X4 = X1;
            if (Math.Abs(Y2 - Y1) <= TOADO)
                Y2 = Y1;
            if (Math.Abs(Y3 - Y1) <= TOADO)
                Y3 = Y1;
            if (Math.Abs(Y4 - Y1) <= TOADO)
                Y4 = Y1;
            // Shared endpoints are tested first, with exact equality after snapping, so segments
            // touching end to end report that point even when they are collinear. When point 1 and
            // point 2 both match, point 1 wins.
            if ((X1 == X3) && (Y1 == Y3) || (X1 == X4) && (Y1 == Y4))//2 đoạn thẳng có điểm đầu giống nhau
            {
                NOINTERSECTPOINT = 0;
                Xresult = X1;
                Yresult = Y1;
            }
            else if ((X2 == X3) && (Y2 == Y3) || (X2 == X4) && (Y2 == Y4))//2 đoạn thẳng có điểm cuối giống nhau
            {
                NOINTERSECTPOINT = 0;
                Xresult = X2;
                Yresult = Y2;
            }
            else if ((Y1 == Y2) && (Y3 == Y4) && (Y1 == Y3))//2 thẳng song song và cùng tọa độ Y
            {
                // All four Y values are equal here, so an X match would mean a shared endpoint,
                // which the two branches above already took. A collinear pair that overlaps, or
                // lies apart, without sharing an endpoint therefore ends with NOINTERSECTPOINT =
                // 1.
                NOINTERSECTPOINT = 1;
                if (X1 == X3 || X1 == X4)
                {
                    Xresult = X1;
                    Yresult = Y1;
                    NOINTERSECTPOINT = 0;
                }
                if (X2 == X3 || X2 == X4)
                {
                    Xresult = X2;
                    Yresult = Y1;
                    NOINTERSECTPOINT = 0;
                }
            }
            else if ((X1 == X2) && (X3 == X4) && (X1 == X3))//2 thẳng song song và cùng tọa độ X
            {
                // The vertical counterpart of the branch above, with X and Y swapped.
                NOINTERSECTPOINT = 1;
                if (Y1 == Y3 || Y1 == Y4)
                {
                    Xresult = X1;
                    Yresult = Y1;
                    NOINTERSECTPOINT = 0;
                }
                if (Y2 == Y3 || Y2 == Y4)
                {
                    Xresult = X1;
                    Yresult = Y2;
                    NOINTERSECTPOINT = 0;
                }
            }
            else if ((X2 == X1) && (Y3 == Y4))//Đường thẳng 1 thẳng đứng còn đường thẳng 2 nằm ngang
            {
                // As in the extend variant, the crossing is (X1, Y3), but here it must fall within
                // both segments.
                NOINTERSECTPOINT = 0;
                Xresult = X1;
                Yresult = Y3;
                if (Math.Abs(Xresult - X1) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(Xresult - X2) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Yresult - Y1) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Yresult - Y2) <= TOADO)
                    Yresult = Y2;
                if (Math.Abs(Xresult - X3) <= TOADO)
                    Xresult = X3;
                if (Math.Abs(Xresult - X4) <= TOADO)
                    Xresult = X4;
                if (Math.Abs(Yresult - Y3) <= TOADO)
                    Yresult = Y3;
                if (Math.Abs(Yresult - Y4) <= TOADO)
                    Yresult = Y4;

                // The first four tests reject the point when the horizontal segment lies wholly to
                // one side of X1, or when Y3 lies outside segment 1's Y range. The rest repeat the
                // box tests on the snapped result for both segments.
                if ((X1 < X3) && (X1 < X4))
                    NOINTERSECTPOINT = 1;
                if ((X1 > X3) && (X1 > X4))
                    NOINTERSECTPOINT = 1;
                if ((Y3 < Y1) && (Y3 < Y2))
                    NOINTERSECTPOINT = 1;
                if ((Y3 > Y1) && (Y3 > Y2))
                    NOINTERSECTPOINT = 1;
                if ((Xresult > X3) && (Xresult > X4))
                    NOINTERSECTPOINT = 1;
                if ((Xresult < X3) && (Xresult < X4))
                    NOINTERSECTPOINT = 1;
                if ((Yresult > Y3) && (Yresult > Y4))
                    NOINTERSECTPOINT = 1;
                if ((Yresult < Y3) && (Yresult < Y4))
                    NOINTERSECTPOINT = 1;

                if ((Xresult > X1) && (Xresult > X2))
                    NOINTERSECTPOINT = 1;
                if ((Xresult < X1) && (Xresult < X2))
                    NOINTERSECTPOINT = 1;
                if ((Yresult > Y1) && (Yresult > Y2))
                    NOINTERSECTPOINT = 1;
                if ((Yresult < Y1) && (Yresult < Y2))
                    NOINTERSECTPOINT = 1;
            }

            else if ((X2 == X1) && !(Y3 == Y4) && !(X4 == X3))//Đường thẳng 1 thẳng đứng còn đường thẳng 2 có độ nghiêng nhưng ko vuông góc với đường thẳng 1
            {
                Xresult = X1;
                Yresult = (Xresult - X3) / (X4 - X3) * (Y4 - Y3) + Y3;
                if (Math.Abs(Xresult - X1) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(Xresult - X2) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Yresult - Y1) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Yresult - Y2) <= TOADO)
                    Yresult = Y2;
                if (Math.Abs(Xresult - X3) <= TOADO)
                    Xresult = X3;
                if (Math.Abs(Xresult - X4) <= TOADO)
                    Xresult = X4;
                if (Math.Abs(Yresult - Y3) <= TOADO)
                    Yresult = Y3;
                if (Math.Abs(Yresult - Y4) <= TOADO)
                    Yresult = Y4;

                // The point must lie within both bounding boxes. For a vertical segment 1 the X
                // tests against X1 and X2 always pass, because Xresult ends equal to X1, so only
                // its Y range matters.
                NOINTERSECTPOINT = 0;
                if ((Yresult < Y1) && (Yresult < Y2))
                    NOINTERSECTPOINT = 1;
                if ((Yresult > Y1) && (Yresult > Y2))
                    NOINTERSECTPOINT = 1;
                if ((Yresult > Y3) && (Yresult > Y4))
                    NOINTERSECTPOINT = 1;
                if ((Yresult < Y3) && (Yresult < Y4))
                    NOINTERSECTPOINT = 1;
                if ((Xresult > X3) && (Xresult > X4))
                    NOINTERSECTPOINT = 1;
                if ((Xresult < X3) && (Xresult < X4))
                    NOINTERSECTPOINT = 1;
                if ((Xresult > X1) && (Xresult > X2))
                    NOINTERSECTPOINT = 1;
                if ((Xresult < X1) && (Xresult < X2))
                    NOINTERSECTPOINT = 1;
            }
            else//Đường thẳng 1 và 2 đều có độ nghiêng
            {
                // The same cross-multiplied formula and denominator as in the extend variant.
                double phankhacno1 = (Y3 - Y1) * (X4 - X3) * (X2 - X1);
                phankhacno1 = phankhacno1 + X1 * (Y2 - Y1) * (X4 - X3);
                phankhacno1 = phankhacno1 - X3 * (Y4 - Y3) * (X2 - X1);
                double phankhacno2 = (Y2 - Y1) * (X4 - X3);
                phankhacno2 = phankhacno2 - (Y4 - Y3) * (X2 - X1);

                if (phankhacno2 == 0)
                    NOINTERSECTPOINT = 1;
                if (phankhacno2 != 0)
                {
                    Xresult = phankhacno1 / phankhacno2;
                    Yresult = (Y2 - Y1) / (X2 - X1) * (Xresult - X1) + Y1;
                    if (Math.Abs(Xresult - X1) <= TOADO)
                        Xresult = X1;
                    if (Math.Abs(Xresult - X2) <= TOADO)
                        Xresult = X2;
                    if (Math.Abs(Yresult - Y1) <= TOADO)
                        Yresult = Y1;
                    if (Math.Abs(Yresult - Y2) <= TOADO)
                        Yresult = Y2;
                    if (Math.Abs(Xresult - X3) <= TOADO)
                        Xresult = X3;
                    if (Math.Abs(Xresult - X4) <= TOADO)
                        Xresult = X4;
                    if (Math.Abs(Yresult - Y3) <= TOADO)
                        Yresult = Y3;
                    if (Math.Abs(Yresult - Y4) <= TOADO)
                        Yresult = Y4;

                    // Unlike the extend variant, the point must also fall within segment 1's
                    // bounding box. Because the point lies on both lines, being inside a segment's
                    // box means lying on that segment. For (0,0)-(2,2) and (0,2)-(2,0), the point
                    // (1,1) passes all eight tests. With segment 2 moved to (3,5)-(5,3), the lines
                    // meet at (4,4), outside segment 1's box, and NOINTERSECTPOINT becomes 1.
                    NOINTERSECTPOINT = 0;
                    if ((Xresult > X3) && (Xresult > X4))
                        NOINTERSECTPOINT = 1;
                    if ((Xresult < X3) && (Xresult < X4))
                        NOINTERSECTPOINT = 1;

                    if ((Yresult > Y3) && (Yresult > Y4))
                        NOINTERSECTPOINT = 1;
                    if ((Yresult < Y3) && (Yresult < Y4))
                        NOINTERSECTPOINT = 1;

                    if ((Xresult > X1) && (Xresult > X2))
                        NOINTERSECTPOINT = 1;
                    if ((Xresult < X1) && (Xresult < X2))
                        NOINTERSECTPOINT = 1;
                    if ((Yresult > Y1) && (Yresult > Y2))
                        NOINTERSECTPOINT = 1;
                    if ((Yresult < Y1) && (Yresult < Y2))
                        NOINTERSECTPOINT = 1;


                }
            }

            // hala = 3 rejects a crossing that sits at any endpoint within TOADO. For (0,0)-(2,2)
            // and (2,2)-(4,0), the shared-endpoint branch gives (2,2), which this test then turns
            // into no intersection.
            if (hala == 3 && NOINTERSECTPOINT == 0)//2 đường thẳng giao nhau ở 4 đầu mút khiến ko kéo giãn được
            {
                if (Math.Abs(Xresult - X1) <= TOADO && Math.Abs(Yresult - Y1) <= TOADO)
                    NOINTERSECTPOINT = 1;
                if (Math.Abs(Xresult - X2) <= TOADO && Math.Abs(Yresult - Y2) <= TOADO)
                    NOINTERSECTPOINT = 1;
                if (Math.Abs(Xresult - X3) <= TOADO && Math.Abs(Yresult - Y3) <= TOADO)
                    NOINTERSECTPOINT = 1;
                if (Math.Abs(Xresult - X4) <= TOADO && Math.Abs(Yresult - Y4) <= TOADO)
                    NOINTERSECTPOINT = 1;
            }
            // hala = 4 rejects only a point at segment 1's ends, so a crossing that lands on an
            // end of segment 2 but inside segment 1 still counts.
            if (hala == 4 && NOINTERSECTPOINT == 0)
            {
                if (Math.Abs(Xresult - X1) <= TOADO && Math.Abs(Yresult - Y1) <= TOADO)
                    NOINTERSECTPOINT = 1;
                if (Math.Abs(Xresult - X2) <= TOADO && Math.Abs(Yresult - Y2) <= TOADO)
                    NOINTERSECTPOINT = 1;

            }
            // hala = 5 is the mirror case: only segment 2's endpoints are rejected.
            if (hala == 5 && NOINTERSECTPOINT == 0)
            {
                if (Math.Abs(Xresult - X3) <= TOADO && Math.Abs(Yresult - Y3) <= TOADO)
                    NOINTERSECTPOINT = 1;
                if (Math.Abs(Xresult - X4) <= TOADO && Math.Abs(Yresult - Y4) <= TOADO)
                    NOINTERSECTPOINT = 1;
            }
            // INTERSECTION is 1 exactly when no test above set NOINTERSECTPOINT.
            if (NOINTERSECTPOINT == 0)
                INTERSECTION = 1;

            // These hold the last computed point, even when a range or endpoint test rejected it,
            // or 0 when no point was computed.
            Xdouble = Xresult;
            Ydouble = Yresult;

        }
        /// <summary>
        /// Intersects the two infinite lines with no range test on either segment. It sets
        /// INTERSECTION, Xdouble and Ydouble but, unlike the other two line methods, leaves Xint
        /// and Yint untouched. There are no shared-endpoint branches ahead of the collinear cases,
        /// so those cases can report a point here.
        /// </summary>
        public static void TwoLinesIntersection2DFree(int hala, double X1, double Y1, double X2, double Y2,
                                              double X3, double Y3, double X4, double Y4)
        {
            //2021 một số mã nguồn trên internet có cách xác định phương trình TwoLinesIntersection
            //không đúng trong trường hợp đường thứ nhất song song có cùng phương với đường thứ 2 


            INTERSECTION = 0;
            double TOADO = 0.001;

            Xdouble = 0;
            Ydouble = 0;

            int NOINTERSECTPOINT = 0;
            double Xresult = 0;
            double Yresult = 0;
            if (Math.Abs(X2 - X1) <= TOADO)
                X2 = X1;
            if (Math.Abs(X3 - X1) <= TOADO)
                X3 = X1;
            if (Math.Abs(X4 - X1) <= TOADO)
                X4 = X1;
            if (Math.Abs(Y2 - Y1) <= TOADO)
                Y2 = Y1;
            if (Math.Abs(Y3 - Y1) <= TOADO)
                Y3 = Y1;
            if (Math.Abs(Y4 - Y1) <= TOADO)
                Y4 = Y1;

            if ((Y1 == Y2) && (Y3 == Y4) && (Y1 == Y3))//2 thẳng song song và cùng tọa độ Y
            {
                // Collinear horizontal lines coincide rather than cross, so a point is reported
                // only where an endpoint X matches, and the X2 match overrides the X1 match. For
                // (0,0)-(5,0) and (5,0)-(9,0) the result is (5,0); for (0,0)-(5,0) and (1,0)-(4,0)
                // there is none.
                NOINTERSECTPOINT = 1;
                if (X1 == X3 || X1 == X4)
                {
                    Xresult = X1;
                    Yresult = Y1;
                    NOINTERSECTPOINT = 0;
                }
                if (X2 == X3 || X2 == X4)
                {
                    Xresult = X2;
                    Yresult = Y1;
                    NOINTERSECTPOINT = 0;
                }
            }
            else if ((X1 == X2) && (X3 == X4) && (X1 == X3))//2 thẳng song song và cùng tọa độ X
            {
                // The vertical counterpart: a point is reported only where an endpoint Y matches,
                // and the Y2 match wins.
                NOINTERSECTPOINT = 1;
                if (Y1 == Y3 || Y1 == Y4)
                {
                    Xresult = X1;
                    Yresult = Y1;
                    NOINTERSECTPOINT = 0;
                }
                if (Y2 == Y3 || Y2 == Y4)
                {
                    Xresult = X1;
                    Yresult = Y2;
                    NOINTERSECTPOINT = 0;
                }
            }
            else if ((X2 == X1) && (Y3 == Y4))//Đường thẳng 1 thẳng đứng còn đường thẳng 2 nằm ngang
            {
                // Vertical against horizontal always meets at (X1, Y3); with no range test here,
                // NOINTERSECTPOINT is simply 0.
                Xresult = X1;
                Yresult = Y3;
                if (Math.Abs(Xresult - X1) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(Xresult - X2) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Yresult - Y1) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Yresult - Y2) <= TOADO)
                    Yresult = Y2;
                if (Math.Abs(Xresult - X3) <= TOADO)
                    Xresult = X3;
                if (Math.Abs(Xresult - X4) <= TOADO)
                    Xresult = X4;
                if (Math.Abs(Yresult - Y3) <= TOADO)
                    Yresult = Y3;
                if (Math.Abs(Yresult - Y4) <= TOADO)
                    Yresult = Y4;

                NOINTERSECTPOINT = 0;
            }

            else if ((X2 == X1) && !(Y3 == Y4) && !(X4 == X3))//Đường thẳng 1 thẳng đứng còn đường thẳng 2 có độ nghiêng nhưng ko vuông góc với đường thẳng 1
            {
                Xresult = X1;
                Yresult = (Xresult - X3) / (X4 - X3) * (Y4 - Y3) + Y3;
                if (Math.Abs(Xresult - X1) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(Xresult - X2) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Yresult - Y1) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Yresult - Y2) <= TOADO)
                    Yresult = Y2;
                if (Math.Abs(Xresult - X3) <= TOADO)
                    Xresult = X3;
                if (Math.Abs(Xresult - X4) <= TOADO)
                    Xresult = X4;
                if (Math.Abs(Yresult - Y3) <= TOADO)
                    Yresult = Y3;
                if (Math.Abs(Yresult - Y4) <= TOADO)
                    Yresult = Y4;
                NOINTERSECTPOINT = 0;
            }
            else//Đường thẳng 1 và 2 đều có độ nghiêng
            {
                // The same formula as in the other two methods; only a zero denominator, meaning
                // parallel lines, yields no point.
                double phankhacno1 = (Y3 - Y1) * (X4 - X3) * (X2 - X1);
                phankhacno1 = phankhacno1 + X1 * (Y2 - Y1) * (X4 - X3);
                phankhacno1 = phankhacno1 - X3 * (Y4 - Y3) * (X2 - X1);
                double phankhacno2 = (Y2 - Y1) * (X4 - X3);
                phankhacno2 = phankhacno2 - (Y4 - Y3) * (X2 - X1);

                if (phankhacno2 == 0)
                    NOINTERSECTPOINT = 1;
                if (phankhacno2 != 0)
                {
                    Xresult = phankhacno1 / phankhacno2;
                    Yresult = (Y2 - Y1) / (X2 - X1) * (Xresult - X1) + Y1;
                    if (Math.Abs(Xresult - X1) <= TOADO)
                        Xresult = X1;
                    if (Math.Abs(Xresult - X2) <= TOADO)
                        Xresult = X2;
                    if (Math.Abs(Yresult - Y1) <= TOADO)
                        Yresult = Y1;
                    if (Math.Abs(Yresult - Y2) <= TOADO)
                        Yresult = Y2;
                    if (Math.Abs(Xresult - X3) <= TOADO)
                        Xresult = X3;
                    if (Math.Abs(Xresult - X4) <= TOADO)
                        Xresult = X4;
                    if (Math.Abs(Yresult - Y3) <= TOADO)
                        Yresult = Y3;
                    if (Math.Abs(Yresult - Y4) <= TOADO)
                        Yresult = Y4;

                    NOINTERSECTPOINT = 0;
                }
            }




            if (NOINTERSECTPOINT == 0)
                INTERSECTION = 1;

            // For parallel lines, Xdouble and Ydouble are 0.
            Xdouble = Xresult;
            Ydouble = Yresult;

        }
        /// <summary>
        /// Intersects the infinite line through (X1,Y1)-(X2,Y2) with the circle of centre (cx,cy)
        /// and radius radius, and stores both roots in intersection1 and intersection2 as PointF.
        /// It returns which roots lie at or beyond the segment's ends: 1 or 0 for a single root;
        /// for two roots, 2 when both do, 11 or 12 when only intersection1 or only intersection2
        /// does, and 0 when neither does.
        /// </summary>
        public static int LineCircleIntersection2DExtend(double cx, double cy, double radius, double X1, double Y1, double X2, double Y2)
        {
            double TOADO = 0.001;
            double dx = X2 - X1;
            double dy = Y2 - Y1;

            // Substituting the point (X1 + t*dx, Y1 + t*dy) into (x-cx)^2 + (y-cy)^2 = radius^2
            // gives A*t^2 + B*t + C = 0, where t = 0 is (X1,Y1) and t = 1 is (X2,Y2). A is the
            // squared segment length, and C is negative exactly when (X1,Y1) lies inside the
            // circle.
            double A = dx * dx + dy * dy;
            double B = 2 * (dx * (X1 - cx) + dy * (Y1 - cy));
            double C = (X1 - cx) * (X1 - cx) + (Y1 - cy) * (Y1 - cy) - radius * radius;

            // D is the discriminant of that quadratic; it is negative when the line misses the
            // circle.
            double D = B * B - 4 * A * C;
            // An A at or below 0.0000001 means the endpoints coincide to within about 0.0003,
            // leaving no direction to solve along. Either way, both points become NaN and the
            // method returns 0.
            if (A <= 0.0000001 || D < 0)//Không có giao điểm
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }

            // Only an exactly zero discriminant takes this tangent path; a line grazing the circle
            // with D slightly above 0 gets two nearly equal roots in the branch below.
            if (D == 0)
            {
                // Có một giao điểm duy nhất
                double t = -B / (2 * A);
                intersection1 = new PointF((float)(X1 + t * dx), (float)(Y1 + t * dy));
                intersection2 = new PointF(float.NaN, float.NaN);
                // This local hides the class-level INTERSECTION, which this method never writes.
                int INTERSECTION = 0;

                // The tests use the float-rounded point read back from intersection1, snapped onto
                // an endpoint X or Y within TOADO so that the exact comparisons below can match
                // it.
                double Xresult = intersection1.X;
                double Yresult = intersection1.Y;
                if (Math.Abs(X1 - Xresult) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(X2 - Xresult) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Y1 - Yresult) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Y2 - Yresult) <= TOADO)
                    Yresult = Y2;

                // The flag is set when the point is on or beyond a corner of the segment's box in
                // some axis the segment spans, which suits lengthening the segment.
                if (Xresult >= X1 && Xresult >= X2 && Math.Abs(X1 - X2) > TOADO)
                    INTERSECTION = 1;
                if (Xresult <= X1 && Xresult <= X2 && Math.Abs(X1 - X2) > TOADO)
                    INTERSECTION = 1;
                if (Yresult >= Y1 && Yresult >= Y2)
                    INTERSECTION = 1;
                if (Yresult <= Y1 && Yresult <= Y2)
                    INTERSECTION = 1;
                // Then cleared when the point shares an endpoint's Y and lies within the segment's
                // X range.
                if (((Yresult == Y1) || (Yresult == Y2)) && (Xresult >= Math.Min(X1, X2)) && (Xresult <= Math.Max(X1, X2)))
                    INTERSECTION = 0;
                return INTERSECTION;
            }
            else
            {
                // Có hai giao điểm
                double t = (-B + Math.Sqrt(D)) / (2 * A);
                // Since A > 0 and the square root is positive, the first root has the larger t. So
                // intersection1 lies further along the direction from (X1,Y1) toward (X2,Y2) than
                // intersection2 does.
                intersection1 = new PointF((float)(X1 + t * dx), (float)(Y1 + t * dy));
                t = (-B - Math.Sqrt(D)) / (2 * A);
                intersection2 = new PointF((float)(X1 + t * dx), (float)(Y1 + t * dy));

                int INTERSECTION = 0;
                int intersection1on = 0;
                int intersection2on = 0;


                double Xresult = intersection1.X;
                double Yresult = intersection1.Y;
                if (Math.Abs(X1 - Xresult) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(X2 - Xresult) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Y1 - Yresult) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Y2 - Yresult) <= TOADO)
                    Yresult = Y2;

                // The same classification as in the tangent case, applied once per root. Example:
                // a unit circle at (0,0) and the segment (2,0)-(3,0) give A = 1, B = 4, C = 3 and
                // D = 4. The roots t = -1 and t = -3 give (1,0) and (-1,0). Both lie left of X1 =
                // 2 and the segment spans 1 unit in X, so each flag is 1 and the method returns 2.
                if (Xresult >= X1 && Xresult >= X2 && Math.Abs(X1 - X2) > TOADO)
                    intersection1on = 1;
                if (Xresult <= X1 && Xresult <= X2 && Math.Abs(X1 - X2) > TOADO)
                    intersection1on = 1;
                if (Yresult >= Y1 && Yresult >= Y2)
                    intersection1on = 1;
                if (Yresult <= Y1 && Yresult <= Y2)
                    intersection1on = 1;
                if (((Yresult == Y1) || (Yresult == Y2)) && (Xresult >= Math.Min(X1, X2)) && (Xresult <= Math.Max(X1, X2)))
                    intersection1on = 0;

                Xresult = intersection2.X;
                Yresult = intersection2.Y;
                if (Math.Abs(X1 - Xresult) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(X2 - Xresult) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Y1 - Yresult) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Y2 - Yresult) <= TOADO)
                    Yresult = Y2;

                if (Xresult >= X1 && Xresult >= X2 && Math.Abs(X1 - X2) > TOADO)
                    intersection2on = 1;
                if (Xresult <= X1 && Xresult <= X2 && Math.Abs(X1 - X2) > TOADO)
                    intersection2on = 1;
                if (Yresult >= Y1 && Yresult >= Y2)
                    intersection2on = 1;
                if (Yresult <= Y1 && Yresult <= Y2)
                    intersection2on = 1;
                if (((Yresult == Y1) || (Yresult == Y2)) && (Xresult >= Math.Min(X1, X2)) && (Xresult <= Math.Max(X1, X2)))
                    intersection2on = 0;




                // With neither flag set, INTERSECTION keeps its starting value of 0.
                if (intersection1on == 1 && intersection2on == 1)
                    INTERSECTION = 2;
                if (intersection1on == 1 && intersection2on == 0)
                    INTERSECTION = 11;
                if (intersection1on == 0 && intersection2on == 1)
                    INTERSECTION = 12;
                return INTERSECTION;
            }
        }
        /// <summary>
        /// Solves the same quadratic as LineCircleIntersection2DExtend, but a root counts only when
        /// it lies within the segment's bounding box after snapping. It returns 1 or 0 for a single
        /// root, and 2, 11, 12 or 0 for two roots. Its INTERSECTION is local too, so the
        /// class-level member is untouched.
        /// </summary>
        public static int LineCircleIntersection2DTrim(double cx, double cy, double radius, double X1, double Y1, double X2, double Y2)
        {
            double TOADO = 0.001;
            double dx = X2 - X1;
            double dy = Y2 - Y1;

            double A = dx * dx + dy * dy;
            double B = 2 * (dx * (X1 - cx) + dy * (Y1 - cy));
            double C = (X1 - cx) * (X1 - cx) + (Y1 - cy) * (Y1 - cy) - radius * radius;

            double D = B * B - 4 * A * C;
            if (A <= 0.0000001 || D < 0)
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }

            if (D == 0)
            {
                // Có một giao điểm duy nhất
                double t = -B / (2 * A);
                float X5 = (float)(X1 + t * dx);
                float Y5 = (float)(Y1 + t * dy);
                intersection1 = new PointF(X5, Y5);
                intersection2 = new PointF(float.NaN, float.NaN);
                // Starts as accepted and is cleared when the point lies strictly outside the box
                // in X or Y, so a point on the box edge stays accepted. Since the root lies on the
                // line, being inside the box places it on the segment, up to float rounding.
                int INTERSECTION = 1;

                double Xresult = intersection1.X;
                double Yresult = intersection1.Y;
                if (Math.Abs(X1 - Xresult) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(X2 - Xresult) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Y1 - Yresult) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Y2 - Yresult) <= TOADO)
                    Yresult = Y2;

                if ((Xresult > X1) && (Xresult > X2))
                    INTERSECTION = 0;
                if ((Xresult < X1) && (Xresult < X2))
                    INTERSECTION = 0;
                if ((Yresult > Y1) && (Yresult > Y2))
                    INTERSECTION = 0;
                if ((Yresult < Y1) && (Yresult < Y2))
                    INTERSECTION = 0;
                return INTERSECTION;
            }
            else
            {
                // Có hai giao điểm
                double t = (-B + Math.Sqrt(D)) / (2 * A);
                // Example: a unit circle at (0,0) and the segment (-2,0)-(2,0) give A = 16, B =
                // -16, C = 3 and D = 64. The roots t = 0.75 and 0.25 give intersection1 = (1,0)
                // and intersection2 = (-1,0). Both lie inside the X range -2..2, so this method
                // returns 2, whereas the extend variant returns 0 for the same input.
                intersection1 = new PointF((float)(X1 + t * dx), (float)(Y1 + t * dy));
                t = (-B - Math.Sqrt(D)) / (2 * A);
                intersection2 = new PointF((float)(X1 + t * dx), (float)(Y1 + t * dy));

                int INTERSECTION = 0;
                // Each root starts as accepted, and any test below can only reject it.
                int intersection1on = 1;
                int intersection2on = 1;


                double Xresult = intersection1.X;
                double Yresult = intersection1.Y;
                if (Math.Abs(X1 - Xresult) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(X2 - Xresult) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Y1 - Yresult) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Y2 - Yresult) <= TOADO)
                    Yresult = Y2;

                if ((Xresult > X1) && (Xresult > X2))
                    intersection1on = 0;
                if ((Xresult < X1) && (Xresult < X2))
                    intersection1on = 0;
                if ((Yresult > Y1) && (Yresult > Y2))
                    intersection1on = 0;
                if ((Yresult < Y1) && (Yresult < Y2))
                    intersection1on = 0;

                Xresult = intersection2.X;
                Yresult = intersection2.Y;
                if (Math.Abs(X1 - Xresult) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(X2 - Xresult) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Y1 - Yresult) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Y2 - Yresult) <= TOADO)
                    Yresult = Y2;

                if ((Xresult > X1) && (Xresult > X2))
                    intersection2on = 0;
                if ((Xresult < X1) && (Xresult < X2))
                    intersection2on = 0;
                if ((Yresult > Y1) && (Yresult > Y2))
                    intersection2on = 0;
                if ((Yresult < Y1) && (Yresult < Y2))
                    intersection2on = 0;




                // 2 when both roots lie on the segment, 11 for intersection1 only, 12 for
                // intersection2 only, and otherwise 0.
                if (intersection1on == 1 && intersection2on == 1)
                    INTERSECTION = 2;
                if (intersection1on == 0 && intersection2on == 1)
                    INTERSECTION = 12;
                if (intersection1on == 1 && intersection2on == 0)
                    INTERSECTION = 11;

                return INTERSECTION;
            }
        }
        /// <summary>
        /// Uses the same line-versus-circle test and return codes as
        /// LineCircleIntersection2DExtend, with one more rule. A root also needs its angle about
        /// (cx,cy), in degrees from 0 up to 360, to fall in the sweep from Angle1 to Angle3. With
        /// hala = 1, the Y difference is negated when measuring that angle.
        /// </summary>
        public static int LineArchIntersection2DExtend(int hala, double cx, double cy, double radius, double Angle1, double Angle3, double X1, double Y1, double X2, double Y2)
        {
            double TOADO = 0.001;
            double dx = X2 - X1;
            double dy = Y2 - Y1;

            double A = dx * dx + dy * dy;
            double B = 2 * (dx * (X1 - cx) + dy * (Y1 - cy));
            double C = (X1 - cx) * (X1 - cx) + (Y1 - cy) * (Y1 - cy) - radius * radius;

            double D = B * B - 4 * A * C;
            // If the line misses the full circle it misses the arc too, giving the same NaN points
            // and 0 as the circle methods.
            if (A <= 0.0000001 || D < 0)//Không có giao điểm
            {
                intersection1 = new PointF(float.NaN, float.NaN);
                intersection2 = new PointF(float.NaN, float.NaN);
                return 0;
            }

            if (D == 0)
            {
                // Có một giao điểm duy nhất
                double t = -B / (2 * A);
                intersection1 = new PointF((float)(X1 + t * dx), (float)(Y1 + t * dy));
                intersection2 = new PointF(float.NaN, float.NaN);
                // A local, as in the circle methods; the class-level INTERSECTION is not written.
                int INTERSECTION = 0;

                double Xresult = intersection1.X;
                double Yresult = intersection1.Y;
                if (Math.Abs(X1 - Xresult) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(X2 - Xresult) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Y1 - Yresult) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Y2 - Yresult) <= TOADO)
                    Yresult = Y2;

                if (Xresult >= X1 && Xresult >= X2 && Math.Abs(X1 - X2) > TOADO)
                    INTERSECTION = 1;
                if (Xresult <= X1 && Xresult <= X2 && Math.Abs(X1 - X2) > TOADO)
                    INTERSECTION = 1;
                if (Yresult >= Y1 && Yresult >= Y2)
                    INTERSECTION = 1;
                if (Yresult <= Y1 && Yresult <= Y2)
                    INTERSECTION = 1;
                if (((Yresult == Y1) || (Yresult == Y2)) && (Xresult >= Math.Min(X1, X2)) && (Xresult <= Math.Max(X1, X2)))
                    INTERSECTION = 0;

                //tính góc của điểm giao nhau so với điểm trung tâm. Nếu góc này nằm trong khoảng giữa Angle1 đến Angle2 thì cung tròn gía định có giao nhau, ngược lại thì không
                double angle = Math.Atan2(Yresult - cy, (Xresult - cx));
                // With hala == 1 the Y difference is taken as cy - Yresult, which mirrors the
                // angle. For example, a point at (cx, cy + 1) measures 270 degrees instead of 90.
                if (hala == 1)
                    angle = Math.Atan2(cy - Yresult, (Xresult - cx));
                // Atan2 returns radians in -pi..pi. Converting to degrees and adding 360 to
                // negative values maps the angle into 0 up to 360, so -90 becomes 270.
                double angleCheck = angle * 180 / Math.PI;
                if (angleCheck < 0)
                    angleCheck = 360 + angleCheck;
                int checkannglein = 0;
                // When Angle1 <= Angle3 the sweep is the plain range between them; otherwise it
                // wraps through 0, covering Angle1..360 and 0..Angle3. For Angle1 = 300 and Angle3
                // = 30, angles of 350 and 10 are on the arc and 100 is not. When Angle1 equals
                // Angle3, only that one angle is accepted.
                if (Angle1 <= Angle3)
                {
                    if (angleCheck >= Angle1 && angleCheck <= Angle3)
                        checkannglein = 1;
                }
                else
                {
                    if (angleCheck >= Angle1 && angleCheck <= 360)
                        checkannglein = 1;
                    if (angleCheck >= 0 && angleCheck <= Angle3)
                        checkannglein = 1;
                }
                // A point outside the sweep is dropped even when the line test accepted it.
                if (checkannglein == 0)
                    INTERSECTION = 0;
                return INTERSECTION;
            }
            else
            {
                // Có hai giao điểm
                double t = (-B + Math.Sqrt(D)) / (2 * A);
                intersection1 = new PointF((float)(X1 + t * dx), (float)(Y1 + t * dy));
                t = (-B - Math.Sqrt(D)) / (2 * A);
                intersection2 = new PointF((float)(X1 + t * dx), (float)(Y1 + t * dy));

                int INTERSECTION = 0;
                int intersection1on = 0;
                int intersection2on = 0;


                double Xresult = intersection1.X;
                double Yresult = intersection1.Y;
                if (Math.Abs(X1 - Xresult) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(X2 - Xresult) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Y1 - Yresult) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Y2 - Yresult) <= TOADO)
                    Yresult = Y2;

                if (Xresult >= X1 && Xresult >= X2 && Math.Abs(X1 - X2) > TOADO)
                    intersection1on = 1;
                if (Xresult <= X1 && Xresult <= X2 && Math.Abs(X1 - X2) > TOADO)
                    intersection1on = 1;
                if (Yresult >= Y1 && Yresult >= Y2)
                    intersection1on = 1;
                if (Yresult <= Y1 && Yresult <= Y2)
                    intersection1on = 1;
                if (((Yresult == Y1) || (Yresult == Y2)) && (Xresult >= Math.Min(X1, X2)) && (Xresult <= Math.Max(X1, X2)))
                    intersection1on = 0;

                // The same angle test is applied to the first root, using its snapped coordinates.
                double angle = Math.Atan2(Yresult - cy, (Xresult - cx));
                if (hala == 1)
                    angle = Math.Atan2(cy - Yresult, (Xresult - cx));
                double angleCheck = angle * 180 / Math.PI;
                if (angleCheck < 0)
                    angleCheck = 360 + angleCheck;
                int checkannglein = 0;
                if (Angle1 <= Angle3)
                {
                    if (angleCheck >= Angle1 && angleCheck <= Angle3)
                        checkannglein = 1;
                }
                else
                {
                    if (angleCheck >= Angle1 && angleCheck <= 360)
                        checkannglein = 1;
                    if (angleCheck >= 0 && angleCheck <= Angle3)
                        checkannglein = 1;
                }
                if (checkannglein == 0)
                    intersection1on = 0;

                Xresult = intersection2.X;
                Yresult = intersection2.Y;
                if (Math.Abs(X1 - Xresult) <= TOADO)
                    Xresult = X1;
                if (Math.Abs(X2 - Xresult) <= TOADO)
                    Xresult = X2;
                if (Math.Abs(Y1 - Yresult) <= TOADO)
                    Yresult = Y1;
                if (Math.Abs(Y2 - Yresult) <= TOADO)
                    Yresult = Y2;

                if (Xresult >= X1 && Xresult >= X2 && Math.Abs(X1 - X2) > TOADO)
                    intersection2on = 1;
                if (Xresult <= X1 && Xresult <= X2 && Math.Abs(X1 - X2) > TOADO)
                    intersection2on = 1;
                if (Yresult >= Y1 && Yresult >= Y2)
                    intersection2on = 1;
                if (Yresult <= Y1 && Yresult <= Y2)
                    intersection2on = 1;
                if (((Yresult == Y1) || (Yresult == Y2)) && (Xresult >= Math.Min(X1, X2)) && (Xresult <= Math.Max(X1, X2)))
                    intersection2on = 0;


                // The same angle test for the second root; it reuses angle, angleCheck and
                // checkannglein, so each is reset before use.
                angle = Math.Atan2(Yresult - cy, (Xresult - cx));
                if (hala == 1)
                    angle = Math.Atan2(cy - Yresult, (Xresult - cx));
                angleCheck = angle * 180 / Math.PI;
                if (angleCheck < 0)
                    angleCheck = 360 + angleCheck;
                checkannglein = 0;
                if (Angle1 <= Angle3)
                {
                    if (angleCheck >= Angle1 && angleCheck <= Angle3)
                        checkannglein = 1;
                }
                else
                {
                    if (angleCheck >= Angle1 && angleCheck <= 360)
                        checkannglein = 1;
                    if (angleCheck >= 0 && angleCheck <= Angle3)
                        checkannglein = 1;
                }
                if (checkannglein == 0)
                    intersection2on = 0;


                // Same codes as in the circle methods: 2 for both, 11 for intersection1 only, 12
                // for intersection2 only, and 0 for neither.
                if (intersection1on == 1 && intersection2on == 1)
                    INTERSECTION = 2;
                if (intersection1on == 0 && intersection2on == 0)
                    INTERSECTION = 0;
                if (intersection1on == 0 && intersection2on == 1)
                    INTERSECTION = 12;
                if (intersection1on == 1 && intersection2on == 0)
                    INTERSECTION = 11;



                return INTERSECTION;
            }

        }
    }




}
