/*
 * Draws a scaled preview of the selected elevation objects onto an overlay bitmap, finds the real
 * endpoints of elliptical arcs in plan and in elevation, offers angle and point-to-line distance
 * helpers, and splits a shell polygon along orthogonal grid lines. ScaleElementDrawE turns a
 * picked real point into elevation screen coordinates and redraws each selected line, circle, arc,
 * ellipse, elliptical arc, region and text scaled about that point. The two arc-endpoint methods
 * cast long rays from the ellipse centre and read the shared intersection1/intersection2 results
 * set by LineEllipseIntersections2DTrim, so each read must follow that call.
 * DivideShellsByGridsCore builds an NTS polygon, collects sorted grid axes, clips the shell by
 * every axis box, then filters and dedups the pieces before storing them in shared static fields
 * or committing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using NetTopologySuite.Geometries;
using NetTopologySuite.Algorithm;
using ETABSv1;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Previews, on the elevation overlay, every object on the selected elevation whose
        /// Selected is 1 or 2, scaled by ScaleFactor about the base point given in real X, Y, Z. A
        /// factor of 1 redraws the objects in place; a factor of 2 doubles each offset from the
        /// base point and each size.
        /// </summary>
        public static void ScaleElementDrawE(double X, double Y, double Z, double ScaleFactor)
        {
            MainForm form = MainForm.TryGetMainForm();
            // Drawing goes into the overlay's bitmap, not straight onto a control, so the preview
            // appears only when that image is shown.
            Graphics g = Graphics.FromImage(Classes.ViewHosting.ViewRenderTargets.ElevOverlayOr(form).Image);
            Pen gnp = new Pen(Color.Black, 1);

            // The first point of the selected elevation is the origin along the section; the plan
            // distance from it to the base point becomes the horizontal screen offset.
            double p1x = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
            double p1y = Myglobals.elevPointY[Myglobals.Selectedelev, 1];
            double p2x = X;
            double p2y = Y;
            double p2z = Z;

            double d = Math.Sqrt(Math.Pow(p1x - p2x, 2) + Math.Pow(p1y - p2y, 2));
            double angle = Angulo(p1x, p1y, p2x, p2y);
            angle = angle * Math.PI / 180;
            // tempCos is the sign of the direction's cosine, +1 or -1, so a base point lying
            // toward negative x gets a negative offset. Example: p1 (0,0), p2 (-3,4) gives d 5,
            // Angulo about 126.87°, a negative cosine, so d becomes -5.
            double tempCos = Math.Cos(angle) / Math.Abs(Math.Cos(angle));
            d = d * tempCos;

            // Screen Y grows downward, so height is subtracted. Example: startXelev 100, Zoomelev
            // 10, d -5 gives X 50; startYelev 500 and Z 3 give Y 470.
            X = Myglobals.startXelev + d * Myglobals.Zoomelev;
            Y = Myglobals.startYelev - p2z * Myglobals.Zoomelev;

            // Object arrays are walked from index 1 through the count kept in Myglobals.
            for (int i = 1; i <= Myglobals.LineObjectNumberE; i++)
            {
                if (form.LineObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (form.LineObjectE[i].Selected == 1 || form.LineObjectE[i].Selected == 2)
                    {
                        double X1 = form.LineObjectE[i].X12d;
                        double Y1 = form.LineObjectE[i].Y12d;
                        double X2 = form.LineObjectE[i].X22d;
                        double Y2 = form.LineObjectE[i].Y22d;

                        // Stored X12d/Y12d values are already screen coordinates, so only their
                        // offset from the screen base point is scaled. Example: base X 50, X1 70,
                        // factor 1.5 gives X1 80.
                        X1 = X + (X1 - X) * ScaleFactor;
                        Y1 = Y + (Y1 - Y) * ScaleFactor;
                        X2 = X + (X2 - X) * ScaleFactor;
                        Y2 = Y + (Y2 - Y) * ScaleFactor;

                        float PX1 = (float)X1;
                        float PX2 = (float)X2;
                        float PY1 = (float)Y1;
                        float PY2 = (float)Y2;

                        g.DrawLine(gnp, PX1, PY1, PX2, PY2);
                    }
                }
            }

            for (int i = 1; i <= Myglobals.CircleObjectNumberE; i++)
            {
                if (form.CircleObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (form.CircleObjectE[i].Selected == 1 || form.CircleObjectE[i].Selected == 2)
                    {
                        double cx = form.CircleObjectE[i].X2d;
                        double cy = form.CircleObjectE[i].Y2d;
                        // The diameter is in real units and needs Zoomelev, unlike the centre,
                        // which is already in screen units.
                        double cd = form.CircleObjectE[i].Diameter * Myglobals.Zoomelev;

                        cx = X + (cx - X) * ScaleFactor;
                        cy = Y + (cy - Y) * ScaleFactor;
                        cd = cd * ScaleFactor;

                        float PCD = (float)cd;
                        float PCX = (float)cx;
                        float PCY = (float)cy;
                        g.DrawEllipse(gnp, PCX - PCD / 2, PCY - PCD / 2, PCD, PCD);
                    }
                }
            }

            for (int i = 1; i <= Myglobals.ArchObjectNumberE; i++)
            {
                if (form.ArchObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (form.ArchObjectE[i].Selected == 1 || form.ArchObjectE[i].Selected == 2)
                    {
                        double px = form.ArchObjectE[i].X2d;
                        double py = form.ArchObjectE[i].Y2d;
                        double pd = form.ArchObjectE[i].Diameter * Myglobals.Zoomelev;
                        double pa1 = form.ArchObjectE[i].Angle1;
                        double pa2 = form.ArchObjectE[i].Angle2;

                        px = X + (px - X) * ScaleFactor;
                        py = Y + (py - Y) * ScaleFactor;
                        pd = pd * ScaleFactor;

                        float PCD = (float)pd;
                        float PCX = (float)px;
                        float PCY = (float)py;
                        // Both angles are negated because GDI+ measures them clockwise with Y
                        // pointing down; the sixth DrawArc argument is a sweep, so Angle2 is used
                        // as a sweep rather than an end angle.
                        g.DrawArc(gnp, PCX - PCD / 2, PCY - PCD / 2, PCD, PCD, (float)(-pa1), (float)(-pa2));
                    }
                }
            }

            for (int i = 1; i <= Myglobals.EllipseObjectNumberE; i++)
            {
                if (form.EllipseObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (form.EllipseObjectE[i].Selected == 1 || form.EllipseObjectE[i].Selected == 2)
                    {
                        double exc = form.EllipseObjectE[i].X2d;
                        double eyc = form.EllipseObjectE[i].Y2d;
                        double ed1 = form.EllipseObjectE[i].Diameter1;
                        double ed2 = form.EllipseObjectE[i].Diameter2;
                        double erotated = form.EllipseObjectE[i].RotatedAngle;

                        exc = X + (exc - X) * ScaleFactor;
                        eyc = Y + (eyc - Y) * ScaleFactor;
                        ed1 = ed1 * ScaleFactor;
                        ed2 = ed2 * ScaleFactor;

                        // Scaling and zooming are both plain products, so their order does not
                        // change the diameters.
                        float PED1 = (float)(ed1 * Myglobals.Zoomelev);
                        float PED2 = (float)(ed2 * Myglobals.Zoomelev);
                        float PCX = (float)exc;
                        float PCY = (float)eyc;

                        // The transform is reset for each ellipse so rotations do not pile up;
                        // rotating first and appending the translation turns the origin-centred
                        // rectangle about the ellipse's own centre.
                        g.ResetTransform();
                        g.RotateTransform((float)(-erotated));
                        g.TranslateTransform(PCX, PCY, System.Drawing.Drawing2D.MatrixOrder.Append);
                        g.DrawEllipse(gnp, -PED1 / 2, -PED2 / 2, PED1, PED2);
                    }
                }
            }

            for (int i = 1; i <= Myglobals.ArchEllipseObjectNumberE; i++)
            {
                if (form.ArchEllipseObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (form.ArchEllipseObjectE[i].Selected == 1 || form.ArchEllipseObjectE[i].Selected == 2)
                    {
                        double aex = form.ArchEllipseObjectE[i].X2d;
                        double aey = form.ArchEllipseObjectE[i].Y2d;
                        double ad1 = form.ArchEllipseObjectE[i].Diameter1;
                        double ad2 = form.ArchEllipseObjectE[i].Diameter2;
                        double arotated = form.ArchEllipseObjectE[i].RotatedAngle;
                        double aa1 = form.ArchEllipseObjectE[i].Angle1;
                        double aa2 = form.ArchEllipseObjectE[i].Angle2;

                        aex = X + (aex - X) * ScaleFactor;
                        aey = Y + (aey - Y) * ScaleFactor;
                        ad1 = ad1 * ScaleFactor;
                        ad2 = ad2 * ScaleFactor;

                        float PED1 = (float)(ad1 * Myglobals.Zoomelev);
                        float PED2 = (float)(ad2 * Myglobals.Zoomelev);
                        float PCX = (float)aex;
                        float PCY = (float)aey;

                        g.ResetTransform();
                        g.RotateTransform(-(float)arotated);
                        g.TranslateTransform(PCX, PCY, System.Drawing.Drawing2D.MatrixOrder.Append);
                        g.DrawArc(gnp, -PED1 / 2, -PED2 / 2, PED1, PED2, (float)(-aa1), (float)(-aa2));
                    }
                }
            }

            // Regions are drawn in plain screen coordinates, so the last ellipse transform must be
            // cleared first.
            g.ResetTransform();

            for (int i = 1; i <= Myglobals.RegionObjectNumberE; i++)
            {
                if (form.RegionObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (form.RegionObjectE[i].Selected == 1 || form.RegionObjectE[i].Selected == 2)
                    {
                        // Region vertices are stored 1-based in X2d/Y2d, N of them.
                        int N = form.RegionObjectE[i].PointNumbers;
                        double[] X2d = new double[N + 1];
                        double[] Y2d = new double[N + 1];
                        // Slots 0 and N+1 both get point 1, so the array passed to FillPolygon is
                        // closed at both ends. Example: N 3 gives [P1, P1, P2, P3, P1].
                        System.Drawing.PointF[] curvePoints = new System.Drawing.PointF[N + 2];

                        for (int j = 1; j <= N; j++)
                        {
                            X2d[j] = X + (form.RegionObjectE[i].X2d[j] - X) * ScaleFactor;
                            Y2d[j] = Y + (form.RegionObjectE[i].Y2d[j] - Y) * ScaleFactor;
                            curvePoints[j].X = (float)X2d[j];
                            curvePoints[j].Y = (float)Y2d[j];
                        }

                        curvePoints[N + 1].X = curvePoints[1].X;
                        curvePoints[N + 1].Y = curvePoints[1].Y;
                        curvePoints[0] = curvePoints[1];

                        int alpha = 100;
                        // Alpha 100 out of 255 makes a half-see-through light gray fill, so
                        // objects behind stay visible.
                        Brush curvebrush = new SolidBrush(Color.FromArgb(alpha, Color.FromName("LightGray")));
                        g.FillPolygon(curvebrush, curvePoints);

                        // The outline is drawn edge by edge; the last edge returns from point N to
                        // point 1.
                        for (int j = 1; j <= N; j++)
                        {
                            if (j != N)
                            {
                                g.DrawLine(gnp, curvePoints[j].X, curvePoints[j].Y, curvePoints[j + 1].X, curvePoints[j + 1].Y);
                            }
                            else
                            {
                                g.DrawLine(gnp, curvePoints[j].X, curvePoints[j].Y, curvePoints[1].X, curvePoints[1].Y);
                            }
                        }
                    }
                }
            }

            for (int i = 1; i <= Myglobals.TextObjectNumberE; i++)
            {
                if (form.TextObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (form.TextObjectE[i].Selected == 1 || form.TextObjectE[i].Selected == 2)
                    {
                        double X_Text = form.TextObjectE[i].X2d;
                        double Y_Text = form.TextObjectE[i].Y2d;
                        string T = form.TextObjectE[i].Val;
                        double Br = form.TextObjectE[i].RotatedAngle;

                        X_Text = X + (X_Text - X) * ScaleFactor;
                        Y_Text = Y + (Y_Text - Y) * ScaleFactor;

                        SolidBrush txtbrush = new SolidBrush(Color.FromName(form.TextObjectE[i].Color));
                        // Text size is in real units, so it is zoomed and then scaled; the font
                        // uses pixel units so it matches the bitmap.
                        float surat1 = (float)(form.TextObjectE[i].Size * Myglobals.Zoomelev);
                        surat1 = (float)(surat1 * ScaleFactor);
                        Font Arialfont = new Font(form.TextObjectE[i].FontName, surat1, FontStyle.Regular, GraphicsUnit.Pixel);
                        float PX1a = (float)(X_Text);
                        float PY1a = (float)(Y_Text);

                        g.ResetTransform();
                        // Rotation by the negated angle with the translation appended puts the
                        // string's top-left anchor at the scaled point and turns the text about
                        // it.
                        g.RotateTransform((float)(-Br));
                        g.TranslateTransform(PX1a, PY1a, System.Drawing.Drawing2D.MatrixOrder.Append);
                        g.DrawString(T, Arialfont, txtbrush, 0f, 0f);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the two plan endpoints of an elliptical arc and stores them in ArchEllipseObject
        /// Point1/Point2 XReal and YReal. The start direction is Angle1 plus the rotation and the
        /// end direction adds the sweep Angle2; each comes from a ray cast from the centre and cut
        /// by the ellipse.
        /// </summary>
        public static void CalculateArchEllipseTwoPoints(int selectedArchEllipse, double xc, double yc, double D1, double D2, double Angle1, double Angle2, double RotatedAngle)
        {
            MainForm form = MainForm.TryGetMainForm();
            double Xint = 0f;
            double Yint = 0f;

            // Only a single 360 is taken off. Example: Angle1 300 with rotation 90 gives 390, then
            // 30; negative sums are left as they are, which cos and sin still handle.
            Angle1 = Angle1 + RotatedAngle;
            if (Angle1 >= 360)
                Angle1 = Angle1 - 360;

            double Angle22 = Angle1 + Angle2;
            if (Angle22 >= 360)
                Angle22 = Angle22 - 360;

            double X1 = xc;
            double Y1 = yc;
            double Angle11 = Angle1 * Math.PI / 180;
            double Angle21 = Angle22 * Math.PI / 180;

            // The segment starts at the centre and runs 1,000,000 units out, so for ellipses
            // smaller than that it acts as a ray and crosses the curve once.
            double X2 = X1 + 1000000 * Math.Cos(Angle11);
            double Y2 = Y1 + 1000000 * Math.Sin(Angle11);

            // The return code chooses the shared result holding the crossing: 1 or 11 means
            // intersection1 and 12 means intersection2. With any other code Xint/Yint stay as they
            // were, which is 0 for the first point and the first point's values for the second.
            int isLine = LineEllipseIntersections2DTrim(0, xc, yc, D1, D2, RotatedAngle, X1, Y1, X2, Y2);

            if (isLine == 1 || isLine == 11)
            {
                Xint = intersection1.X;
                Yint = intersection1.Y;
            }

            if (isLine == 12)
            {
                Xint = intersection2.X;
                Yint = intersection2.Y;
            }

            form.ArchEllipseObject[selectedArchEllipse].Point1XReal = Xint;
            form.ArchEllipseObject[selectedArchEllipse].Point1YReal = Yint;

            X2 = X1 + 1000000 * Math.Cos(Angle21);
            Y2 = Y1 + 1000000 * Math.Sin(Angle21);

            isLine = LineEllipseIntersections2DTrim(0, xc, yc, D1, D2, RotatedAngle, X1, Y1, X2, Y2);

            if (isLine == 1 || isLine == 11)
            {
                Xint = intersection1.X;
                Yint = intersection1.Y;
            }

            if (isLine == 12)
            {
                Xint = intersection2.X;
                Yint = intersection2.Y;
            }

            form.ArchEllipseObject[selectedArchEllipse].Point2XReal = Xint;
            form.ArchEllipseObject[selectedArchEllipse].Point2YReal = Yint;
        }

        /// <summary>
        /// Elevation version of CalculateArchEllipseTwoPoints: it negates the angles for the Y-down
        /// screen, moves the centre into elevation screen space, intersects there with zoomed
        /// diameters, then maps each crossing back to real X and Y along the selected grid line and
        /// to Z.
        /// </summary>
        public static void CalculateArchEllipseTwoPointsE(int selectedArchEllipse, double xc, double yc, double zc, double D1, double D2, double Angle1, double Angle2, double RotatedAngle)
        {
            Angle1 = -Angle1;
            Angle2 = -Angle2;
            RotatedAngle = -RotatedAngle;

            // The Z result is measured from p2z, which is 0, so Zint is the real height matching
            // the screen distance above startYelev.
            double p2z = 0f;
            double p2x = xc;
            double p2y = yc;
            double p2zz = zc;
            // getElevationPoint leaves its result in the shared Xdouble/Ydouble, which must be
            // read right after the call.
            getElevationPoint(p2x, p2y, p2zz);

            double X_gim = Xdouble;
            double Y_gim = Ydouble;

            Classes.StructuralGridLine selectedLine = null;
            // If no grid line is found, the line's endpoints all default to 0.
            Core.Model.GridStoreAccess.TryGetGridLine(Myglobals.elevGridLine[Myglobals.Selectedelev], out selectedLine);

            double X1LineReal = selectedLine != null ? selectedLine.X1Real : 0.0;
            double Y1LineReal = selectedLine != null ? selectedLine.Y1Real : 0.0;
            double X2LineReal = selectedLine != null ? selectedLine.X2Real : 0.0;
            double Y2LineReal = selectedLine != null ? selectedLine.Y2Real : 0.0;

            double p1x = Math.Sqrt(Math.Pow(X1LineReal - X2LineReal, 2) + Math.Pow(Y1LineReal - Y2LineReal, 2));
            double tempAngle = 0;
            tempAngle = (float)Angulo(X1LineReal, Y1LineReal, X2LineReal, Y2LineReal);
            // Directions strictly between 90° and 180° are turned by 180°. Example: 135° becomes
            // 315°, whose cosine is positive, so tempCos is +1.
            if (tempAngle > 90 & tempAngle < 180)
                tempAngle = tempAngle + 180;
            tempAngle = tempAngle * Math.PI / 180;
            double tempCos = Math.Cos(tempAngle) / Math.Abs(Math.Cos(tempAngle));

            // The intersection is solved in screen pixels, so the real diameters are zoomed to
            // match the screen centre.
            D1 = D1 * Myglobals.Zoomelev;
            D2 = D2 * Myglobals.Zoomelev;

            MainForm form = MainForm.TryGetMainForm();
            double Xint = 0f;
            double Yint = 0f;
            double Zint = 0f;
            Angle1 = Angle1 + RotatedAngle;
            if (Angle1 >= 360)
                Angle1 = Angle1 - 360;

            double Angle22 = Angle1 + Angle2;
            if (Angle22 >= 360)
                Angle22 = Angle22 - 360;

            double X1 = X_gim;
            double Y1 = Y_gim;
            double Angle11 = Angle1 * Math.PI / 180;
            double Angle21 = Angle22 * Math.PI / 180;

            double X2 = X1 + 1000000 * Math.Cos(Angle11);
            double Y2 = Y1 + 1000000 * Math.Sin(Angle11);

            int isLine = LineEllipseIntersections2DTrim(0, X_gim, Y_gim, D1, D2, RotatedAngle, X1, Y1, X2, Y2);

            if (isLine == 1 || isLine == 11)
            {
                Xint = intersection1.X;
                Yint = intersection1.Y;
            }

            if (isLine == 12)
            {
                Xint = intersection2.X;
                Yint = intersection2.Y;
            }

            // DX is the horizontal screen distance from the elevation origin; DY is the height
            // above it, with sign reversed because screen Y grows down.
            double DX = Xint - Myglobals.startXelev;
            double DY = Myglobals.startYelev - Yint;

            // The real point is DX/Zoomelev along the grid line from its first point, flipped by
            // tempCos. Example: direction 0°, X1LineReal 10, DX 50, Zoomelev 10 gives Xint 15 and
            // Yint equal to Y1LineReal; DY 30 gives Zint 3.
            Xint = X1LineReal + tempCos * DX * Math.Cos(tempAngle) / Myglobals.Zoomelev;
            Yint = Y1LineReal + tempCos * DX * Math.Sin(tempAngle) / Myglobals.Zoomelev;
            Zint = p2z + DY / Myglobals.Zoomelev;

            form.ArchEllipseObjectE[selectedArchEllipse].Point1XReal = Xint;
            form.ArchEllipseObjectE[selectedArchEllipse].Point1YReal = Yint;
            form.ArchEllipseObjectE[selectedArchEllipse].Point1ZReal = Zint;

            X2 = X1 + 1000000 * Math.Cos(Angle21);
            Y2 = Y1 + 1000000 * Math.Sin(Angle21);

            isLine = LineEllipseIntersections2DTrim(0, X_gim, Y_gim, D1, D2, RotatedAngle, X1, Y1, X2, Y2);

            if (isLine == 1 || isLine == 11)
            {
                Xint = intersection1.X;
                Yint = intersection1.Y;
            }

            if (isLine == 12)
            {
                Xint = intersection2.X;
                Yint = intersection2.Y;
            }

            DX = Xint - Myglobals.startXelev;
            DY = Myglobals.startYelev - Yint;

            Xint = X1LineReal + tempCos * DX * Math.Cos(tempAngle) / Myglobals.Zoomelev;
            Yint = Y1LineReal + tempCos * DX * Math.Sin(tempAngle) / Myglobals.Zoomelev;
            Zint = p2z + DY / Myglobals.Zoomelev;

            form.ArchEllipseObjectE[selectedArchEllipse].Point2XReal = Xint;
            form.ArchEllipseObjectE[selectedArchEllipse].Point2YReal = Yint;
            form.ArchEllipseObjectE[selectedArchEllipse].Point2ZReal = Zint;
        }

        /// <summary>
        /// Returns the direction from point 1 to point 2 in degrees, counterclockwise from +x, in
        /// the range [0, 360). Vertical lines are handled apart to avoid dividing by zero, and
        /// equal points give 270.
        /// </summary>
        public static double Angulo(double x1, double y1, double x2, double y2)
        {
            double angle;

            if (x2 - x1 == 0)
            {
                if (y2 > y1) angle = 90.0;
                else angle = 270.0;
            }
            else
            {
                double tg = (double)(y2 - y1) / (double)(x2 - x1);
                double atn = Math.Atan(tg);
                // Atan gives -90..90 degrees (57.2957... is 180/π), and the steps below move that
                // into the right quadrant. Example: (0,0) to (1,-1) gives -45, then 135, then -45,
                // then 315; (0,0) to (-1,-1) gives 45, then 225.
                angle = atn * 57.29577951308232;

                if (x2 - x1 < 0 || (y2 - y1) < 0) angle = angle + 180;
                if ((x2 - x1) > 0 && (y2 - y1) < 0) angle = angle - 180;
                if (angle < 0) angle = angle + 360.0;
            }
            return angle;
        }

        /// <summary>
        /// Works out a signed perpendicular distance from (X,Y) to the line through the two points
        /// and leaves it in the shared field Thedistance rather than returning it. Horizontal lines
        /// use Y - Y1 and vertical lines use X - X1 directly; otherwise the cross product is
        /// divided by the segment length. Example: point (0,1), line (0,0)-(2,2) gives -2/2.828,
        /// about -0.707.
        /// </summary>
        private static void DistanceCalc(double X, double Y, double X1, double Y1, double X2, double Y2)
        {
            double TheDistance = 0f;

            if (Y2 == Y1)
            {
                TheDistance = Y - Y1;
            }
            else if (X2 == X1)
            {
                TheDistance = X - X1;
            }
            else if (X2 != X1)
            {
                TheDistance = ((X2 - X1) * (Y1 - Y) - (X1 - X) * (Y2 - Y1)) / Math.Sqrt(Math.Pow(X2 - X1, 2) + Math.Pow(Y2 - Y1, 2));
            }

            Thedistance = TheDistance;
        }

        /// <summary>Splits one shell by ortho grid-line boxes (NTS clip). Commits via <see cref="CommitShellDivideRings"/> unless <see cref="DivideNtsCollectOnly"/>.</summary>
        public static void DivideShellsByGridsCore(int ioh, int hala)
        {
            // Only shells of type 1 are split; the rounded Z of the first joint is the level used
            // for every piece.
            if (StructuralModelAnalysisBridge.GetShellType(ioh) != 1) return;
            double curZ = Math.Round(StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ioh, 1)), rounding);
            int N = StructuralModelAnalysisBridge.GetShellPointNumbers(ioh);
            if (N < 3) return;

            try
            {
                // T is the shared tolerance for merging axes, skipping thin boxes, loosening
                // envelope tests and cleaning rings.
                const double T = 0.001;
                var shellNts = BuildShellPolygonNts(ioh, N, T);
                if (shellNts == null) return;
                double shellArea = shellNts.Area;
                Envelope shellEnv = shellNts.EnvelopeInternal;
                GeometryFactory gf = shellNts.Factory;

                var xAxes = new System.Collections.Generic.List<double>();
                var yAxes = new System.Collections.Generic.List<double>();
                CollectOrthogonalGridAxes(xAxes, yAxes, T);
                // At least two distinct axes each way are needed to bound a single box.
                if (xAxes.Count < 2 || yAxes.Count < 2) return;

                var rings = new System.Collections.Generic.List<Coordinate[]>();
                // Each pair of neighbouring x axes and y axes bounds one box; thin boxes and boxes
                // clear of the shell envelope (with T slack) are skipped before the costly
                // intersection. Example: x axes 0, 5, 10 and y axes 0, 4 give boxes [0,5]x[0,4]
                // and [5,10]x[0,4].
                for (int ix = 0; ix < xAxes.Count - 1; ix++)
                {
                    for (int jy = 0; jy < yAxes.Count - 1; jy++)
                    {
                        double xMin = xAxes[ix], xMax = xAxes[ix + 1];
                        double yMin = yAxes[jy], yMax = yAxes[jy + 1];
                        if (xMax - xMin < T || yMax - yMin < T) continue;
                        if (xMax < shellEnv.MinX - T || xMin > shellEnv.MaxX + T) continue;
                        if (yMax < shellEnv.MinY - T || yMin > shellEnv.MaxY + T) continue;

                        Geometry clip = gf.ToGeometry(new Envelope(xMin, xMax, yMin, yMax));
                        Geometry clipped;
                        // An NTS failure on one box skips only that box.
                        try { clipped = shellNts.Intersection(clip); }
                        catch { continue; }

                        AppendValidRings(clipped, shellNts, shellArea, shellEnv, rings, T);
                    }
                }

                rings = DedupRings(rings, T);
                // Zero or one surviving piece means the grid does not cut the shell, so it is left
                // unchanged.
                if (rings.Count <= 1) return;

                // In collect-only mode the pieces, the shell area and Z go into shared static
                // fields for the caller and nothing is committed.
                if (DivideNtsCollectOnly)
                {
                    DivideNtsCollectedRings = rings;
                    DivideNtsShellArea = shellArea;
                    DivideNtsShellZ = curZ;
                    return;
                }

                CommitShellDivideRings(ioh, rings, curZ, true);
            }
            catch (OverflowException)
            {
                // On overflow, a shell whose Selected is 3 is set back to 1 and committed before
                // rethrowing; errors in that step are swallowed so the OverflowException still
                // reaches the caller. Other exceptions are only written to debug output.
                try
                {
                    if (StructuralModelAnalysisBridge.GetShellSelected(ioh) == 3)
                    {
                        StructuralModelAnalysisBridge.SetShellSelected(ioh, 1);
                        StructuralModelMutationService.CommitShell(ioh);
                    }
                }
                catch { }
                throw;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("DivideShellsByGridsCore: " + ex.Message);
            }
        }

        /// <summary>Closed NTS polygon from an OAPI shell.</summary>
        private static Polygon BuildShellPolygonNts(int ioh, int N, double tol)
        {
            // N vertices plus a closing copy of the first, as an NTS linear ring needs;
            // coordinates are rounded with the shared rounding value, and any non-finite one
            // returns null.
            Coordinate[] coords = new Coordinate[N + 1];
            for (int j = 1; j <= N; j++)
            {
                int p = StructuralModelAnalysisBridge.GetShellJointNo(ioh, j);
                double x = Math.Round(StructuralModelAnalysisBridge.GetX(p), rounding);
                double y = Math.Round(StructuralModelAnalysisBridge.GetY(p), rounding);
                if (!IsFiniteCoord(x, y)) return null;
                coords[j - 1] = new Coordinate(x, y);
            }

            coords[N] = new Coordinate(coords[0].X, coords[0].Y);
            // Only the first N entries are reversed, then the closing slot is rewritten. Example:
            // A,B,C,A becomes C,B,A,A and then C,B,A,C.
            if (!NetTopologySuite.Algorithm.Orientation.IsCCW(coords))
            {
                Array.Reverse(coords, 0, N);
                coords[N] = new Coordinate(coords[0].X, coords[0].Y);
            }

            try
            {
                GeometryFactory gf = GeometryFactory.Default;
                Polygon p = gf.CreatePolygon(gf.CreateLinearRing(coords));
                // Areas under 1e-4 are rejected; an invalid polygon is repaired with Buffer(0) and
                // kept only if the result is a single Polygon of enough area, and any exception
                // returns null.
                if (p == null || p.IsEmpty || p.Area < 1e-4) return null;
                if (!p.IsValid)
                {
                    Geometry fixedGeom = p.Buffer(0);
                    if (fixedGeom is Polygon pf && pf.Area >= 1e-4) return pf;
                    return null;
                }
                return p;
            }
            catch { return null; }
        }

        /// <summary>
        /// Walks every grid line counted in the X, Y and XY totals, keeping those with Visible 0
        /// and finite ends. XOrY 1, or a nearly vertical line (dx within max(tol, 2% of dy) and dy
        /// over tol), adds its midpoint x to xs; otherwise XOrY 2 or a nearly horizontal line adds
        /// its midpoint y to ys. Example: (5,0)-(5.1,10) has dx 0.1 ≤ 0.2, giving an x axis at
        /// 5.05; clear diagonals add nothing.
        /// </summary>
        private static void CollectOrthogonalGridAxes(System.Collections.Generic.List<double> xs, System.Collections.Generic.List<double> ys, double tol)
        {
            int n = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
            for (int i = 1; i <= n; i++)
            {
                var g = Core.Model.GridStoreAccess.EnsureGridLine(i);
                if (g == null || g.Visible != 0) continue;
                if (!IsFiniteCoord(g.X1Real, g.Y1Real) || !IsFiniteCoord(g.X2Real, g.Y2Real)) continue;
                double dx = Math.Abs(g.X2Real - g.X1Real);
                double dy = Math.Abs(g.Y2Real - g.Y1Real);
                bool isX = g.XOrY == 1 || (dx <= Math.Max(tol, dy * 0.02) && dy > tol);
                bool isY = g.XOrY == 2 || (dy <= Math.Max(tol, dx * 0.02) && dx > tol);
                double cx = 0.5 * (g.X1Real + g.X2Real);
                double cy = 0.5 * (g.Y1Real + g.Y2Real);
                if (isX) AddUniqueSorted(xs, cx, tol);
                else if (isY) AddUniqueSorted(ys, cy, tol);
            }
        }

        /// <summary>
        /// Keeps the list ascending and free of values within tol of each other. Example: with [0,
        /// 5], 5.0005 is dropped and 3 is inserted at index 1; non-finite values and values beyond
        /// ±100000 are ignored.
        /// </summary>
        private static void AddUniqueSorted(System.Collections.Generic.List<double> list, double v, double tol)
        {
            if (!IsFiniteCoord(v, 0)) return;
            if (Math.Abs(v) > 100000) return;
            for (int i = 0; i < list.Count; i++)
            {
                if (Math.Abs(list[i] - v) <= tol) return;
                if (list[i] > v) { list.Insert(i, v); return; }
            }
            list.Add(v);
        }

        /// <summary>Adds rings from NTS geometry; drops near-whole-shell rings (area cap) and rejects degenerate slivers (&lt;0.01 m²).</summary>
        private static void AppendValidRings(Geometry clipped, Polygon shellPoly, double shellArea, Envelope shellEnv,
            System.Collections.Generic.List<Coordinate[]> rings, double tol)
        {
            // Recursion flattens MultiPolygon and GeometryCollection results; points or lines from
            // the intersection never reach TryAddRing and are dropped.
            if (clipped == null || clipped.IsEmpty) return;
            if (clipped is Polygon p)
            {
                TryAddRing(p, shellPoly, shellArea, shellEnv, rings, tol);
                return;
            }
            if (clipped is MultiPolygon mp)
            {
                for (int i = 0; i < mp.NumGeometries; i++)
                    AppendValidRings(mp.GetGeometryN(i), shellPoly, shellArea, shellEnv, rings, tol);
                return;
            }
            if (clipped is GeometryCollection gc)
            {
                for (int i = 0; i < gc.NumGeometries; i++)
                    AppendValidRings(gc.GetGeometryN(i), shellPoly, shellArea, shellEnv, rings, tol);
            }
        }

        private static void TryAddRing(Polygon p, Polygon shellPoly, double shellArea, Envelope shellEnv,
            System.Collections.Generic.List<Coordinate[]> rings, double tol)
        {
            if (p == null || p.IsEmpty) return;
            // Pieces under 0.01 area are dropped, and so are pieces of at least 98% of the shell
            // area, since such a box barely cuts the shell. Example: shell area 100, piece 98.5 is
            // dropped.
            if (p.Area < 0.01) return;
            if (p.Area >= shellArea * 0.98) return;

            NetTopologySuite.Geometries.Point c = p.Centroid;
            // A piece whose centroid the shell does not cover is dropped, as is one failing
            // RingInsideEnvelope with margin 1.0 after cleaning.
            if (c == null || !shellPoly.Covers(c)) return;

            // Only the exterior ring is kept, so holes in a clipped piece are lost.
            var coords = p.ExteriorRing.Coordinates;
            var rr = CleanRing(coords, tol);
            if (rr == null || rr.Length < 3) return;
            if (!RingInsideEnvelope(rr, shellEnv, 1.0)) return;

            rings.Add(rr);
        }

        private static System.Collections.Generic.List<Coordinate[]> DedupRings(System.Collections.Generic.List<Coordinate[]> rings, double tol)
        {
            var outp = new System.Collections.Generic.List<Coordinate[]>();
            // Rings are handled largest first, so when two match the larger one is kept; the
            // output stays in descending area order.
            foreach (var r in rings.OrderByDescending(RingAreaAbs))
            {
                double cx = 0, cy = 0;
                for (int k = 0; k < r.Length; k++) { cx += r[k].X; cy += r[k].Y; }
                cx /= r.Length; cy /= r.Length;
                double a = RingAreaAbs(r);
                bool dup = false;
                foreach (var e in outp)
                {
                    double ecx = 0, ecy = 0;
                    for (int k = 0; k < e.Length; k++) { ecx += e[k].X; ecy += e[k].Y; }
                    ecx /= e.Length; ecy /= e.Length;
                    // Two rings count as the same when area and vertex-average centre (not the
                    // true centroid) each differ by at most 0.05.
                    if (Math.Abs(RingAreaAbs(e) - a) <= 0.05 && Math.Abs(ecx - cx) <= 0.05 && Math.Abs(ecy - cy) <= 0.05)
                    {
                        dup = true;
                        break;
                    }
                }
                if (!dup) outp.Add(r);
            }
            return outp;
        }

        /// <summary>
        /// Shoelace area using modulo wrap, so it works on open rings, and a closing duplicate adds
        /// a zero-length edge that contributes nothing. Example: square (0,0),(2,0),(2,2),(0,2)
        /// gives s1 8, s2 0, area 4.
        /// </summary>
        private static double RingAreaAbs(Coordinate[] r)
        {
            double s1 = 0;
            double s2 = 0;
            int nn = r.Length;
            for (int k = 0; k < nn; k++)
            {
                var a = r[k];
                var b = r[(k + 1) % nn];
                s1 += a.X * b.Y;
                s2 += a.Y * b.X;
            }
            return 0.5 * Math.Abs(s1 - s2);
        }

        /// <summary>Open ring (no duplicate closing vertex), consecutive near-duplicate vertices removed.</summary>
        private static Coordinate[] CleanRing(Coordinate[] coords, double tol)
        {
            // At least four coordinates (a triangle plus closing point) are needed; any non-finite
            // coordinate or one beyond ±100000 rejects the whole ring.
            if (coords == null || coords.Length < 4) return null;

            int n = coords.Length;
            if (coords[0].Distance(coords[n - 1]) <= tol) n--;

            var outList = new System.Collections.Generic.List<Coordinate>();
            for (int i = 0; i < n; i++)
            {
                var c = coords[i];
                if (!IsFiniteCoord(c.X, c.Y)) return null;
                if (Math.Abs(c.X) > 100000 || Math.Abs(c.Y) > 100000) return null;
                if (outList.Count > 0 &&
                    outList[outList.Count - 1].Distance(c) <= tol) continue;
                outList.Add(new Coordinate(c.X, c.Y));
            }

            // Dropping close neighbours can leave the last point near the first, so the
            // wrap-around pair is checked again. Example: A, A', B, C, A with A' near A gives A,
            // B, C.
            if (outList.Count > 1 &&
                outList[0].Distance(outList[outList.Count - 1]) <= tol)
                outList.RemoveAt(outList.Count - 1);

            return outList.Count >= 3 ? outList.ToArray() : null;
        }
    }
}
