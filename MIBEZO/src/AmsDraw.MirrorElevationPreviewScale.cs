/*
 * Two static routines act on the selected drawing elements. MirrorElementDrawE only draws. It
 * projects two 3D points onto the current elevation with getElevationPoint and finds the direction
 * of the line through them. It then paints a black outline of each selected element at the
 * selected elevation onto the elevation overlay image, with every point moved along that line's
 * normal by twice the value DistanceCalc leaves in Thedistance. The stored elements are left
 * unchanged. ScaleElement instead rewrites the real-world coordinates and sizes of selected plan
 * elements on the current story about a centre point, and only when something changed does it
 * re-render the 2D view and refresh IDs and temporary files. Both walk the main form's element
 * arrays from index 1 up to counts kept in Myglobals, and treat Selected values 1 and 2 alike.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Point = System.Drawing.Point;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Reads the elevation element arrays (LineObjectE, CircleObjectE and the rest) and writes
        /// only to the overlay image, so calling it repeatedly does not move anything. Each element
        /// type is handled by its own loop, and all loops share the mirror line (X1, Y1, X2, Y2
        /// after projection) and its direction angle ang. Every point goes through the same
        /// pattern: call DistanceCalc, then move the point by 2 * Thedistance along the normal.
        /// </summary>
        public static void MirrorElementDrawE(double X1, double Y1, double Z1, double X2, double Y2, double Z2)
        {
            int Transparency = 4;
            int TypicalFactor = 3;

            // Every later access casts f1 to MainForm, so the form returned here must be a
            // MainForm, or each cast and member access fails.
            Form f1 = MainForm.TryGetMainForm();

            // Transforms set on g by the ellipse, text and elliptical-arc loops stay on g until
            // reset. For that reason each rotated drawing resets first, and plain drawings run
            // only after an explicit ResetTransform.
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(Classes.ViewHosting.ViewRenderTargets.ElevOverlayOr(((MainForm)f1)).Image);
            System.Drawing.Pen p = new System.Drawing.Pen(System.Drawing.Color.Black, 1);

            int selectedelement = 0;
            // getElevationPoint returns its result through the shared statics Xdouble and Ydouble.
            // Each pair is copied before the next call, because that call overwrites them.
            getElevationPoint(X1, Y1, Z1);
            X1 = Xdouble;
            Y1 = Ydouble;
            getElevationPoint(X2, Y2, Z2);
            X2 = Xdouble;
            Y2 = Ydouble;
            double angee;
            double ang = 0, angtemp = 0;
            // Used as the degrees-to-radians factor. Dividing an Atan result by it gives degrees,
            // and multiplying an angle in degrees by it gives the radians Math.Cos and Math.Sin
            // expect.
            angee = 0.0174532925199433;
            ang = 0;
            angtemp = 0;
            // ang becomes the direction of the vector from point 1 to point 2, in degrees, using x
            // and y as stored. A vertical line is set to 90 directly, which avoids dividing by a
            // zero x difference.
            if (X2 == X1)
            {
                ang = 90;
                angtemp = 90;
            }
            else
            {
                // Taking the absolute values of both differences gives a first-quadrant angle
                // between 0 and 90. The branches below move it into the quadrant the two points
                // actually lie in.
                ang = Math.Atan(Math.Abs(Y2 - Y1) / Math.Abs(X2 - X1)) / angee;
                angtemp = Math.Atan(Math.Abs(Y2 - Y1) / Math.Abs(X2 - X1)) / angee;
                if (Y2 == Y1)
                {
                    // A horizontal line gets 180 whichever way it runs. Only the line, not its
                    // direction, is needed to find the normal.
                    ang = 180;
                }
                else
                    if (X1 > X2 & Y1 > Y2)
                {
                    // Example: point 1 at (10,10) and point 2 at (0,0) give Atan(10/10) = 45, so
                    // ang = 225, which points down-left.
                    ang = 180 + Math.Abs(ang);
                }
                else
                        if (X2 > X1 & Y2 > Y1)
                {
                    // Example: point 1 at (0,0) and point 2 at (10,10) keep ang = 45.
                    ang = Math.Abs(ang);
                }
                else
                            if (X1 < X2 & Y1 > Y2)
                {
                    // Example: point 1 at (0,10) and point 2 at (10,0) give ang = -45.
                    ang = -Math.Abs(ang);
                }
                else
                                if (X2 < X1 & Y2 > Y1)
                {
                    // Example: point 1 at (10,0) and point 2 at (0,10) give ang = 135.
                    ang = 180 - Math.Abs(ang);
                }
            }

            for (int i = 1; i <= Myglobals.LineObjectNumberE; i++)
            {
                if (((MainForm)f1).LineObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f1).LineObjectE[i].Selected == 1 | ((MainForm)f1).LineObjectE[i].Selected == 2)
                    {
                        selectedelement = 1;

                        double X1P = ((MainForm)f1).LineObjectE[i].X12d;
                        double Y1P = ((MainForm)f1).LineObjectE[i].Y12d;
                        double X2P = ((MainForm)f1).LineObjectE[i].X22d;
                        double Y2P = ((MainForm)f1).LineObjectE[i].Y22d;

                        // The move applies (-cos(90-ang), sin(90-ang)), which equals (-sin ang,
                        // cos ang). That vector is perpendicular to the line direction (cos ang,
                        // sin ang). With ang = 90 the point moves only in x, by -2 * Thedistance.
                        // Thedistance is a shared static set by DistanceCalc, so it is used right
                        // after each call.
                        DistanceCalc(X1P, Y1P, X1, Y1, X2, Y2);
                        X1P = X1P - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                        Y1P = Y1P + 2 * Thedistance * Math.Sin((90 - ang) * angee);
                        DistanceCalc(X2P, Y2P, X1, Y1, X2, Y2);
                        X2P = X2P - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                        Y2P = Y2P + 2 * Thedistance * Math.Sin((90 - ang) * angee);

                        float XX1p = (float)(X1P);
                        float YY1p = (float)(Y1P);
                        float XX2p = (float)(X2P);
                        float YY2p = (float)(Y2P);

                        g.DrawLine(p, XX1p, YY1p, XX2p, YY2p);
                    }
                }
            }

            for (int i = 1; i <= Myglobals.CircleObjectNumberE; i++)
            {
                if (((MainForm)f1).CircleObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f1).CircleObjectE[i].Selected == 1 | ((MainForm)f1).CircleObjectE[i].Selected == 2)
                    {
                        selectedelement = 1;

                        double X1P = ((MainForm)f1).CircleObjectE[i].X2d;
                        double Y1P = ((MainForm)f1).CircleObjectE[i].Y2d;
                        // The centre is taken as already stored in 2D view units, while the
                        // diameter is a stored size scaled here by the elevation zoom. Only the
                        // centre is moved, because a circle keeps its size when mirrored.
                        double diameter = ((MainForm)f1).CircleObjectE[i].Diameter * Myglobals.Zoomelev;

                        DistanceCalc(X1P, Y1P, X1, Y1, X2, Y2);
                        X1P = X1P - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                        Y1P = Y1P + 2 * Thedistance * Math.Sin((90 - ang) * angee);

                        float dd = (float)diameter;
                        float XX1p = (float)(X1P);
                        float YY1p = (float)(Y1P);

                        // DrawEllipse takes a bounding box, so half the diameter is subtracted to
                        // centre the circle on the moved point.
                        g.DrawEllipse(p, XX1p - dd / 2, YY1p - dd / 2, dd, dd);
                    }
                }
            }

            for (int i = 1; i <= Myglobals.ArchObjectNumberE; i++)
            {
                if (((MainForm)f1).ArchObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f1).ArchObjectE[i].Selected == 1 | ((MainForm)f1).ArchObjectE[i].Selected == 2)
                    {

                        selectedelement = 1;

                        double XX = ((MainForm)f1).ArchObjectE[i].X2d;
                        double Yy = ((MainForm)f1).ArchObjectE[i].Y2d; ;
                        double diameter = ((MainForm)f1).ArchObjectE[i].Diameter * Myglobals.Zoomelev;
                        double angle1 = ((MainForm)f1).ArchObjectE[i].Angle1;
                        double angle2 = ((MainForm)f1).ArchObjectE[i].Angle2;
                        // End angle = start + sweep, wrapped once. Example: 300 + 90 = 390 becomes
                        // 30.
                        double angle22 = angle1 + angle2;
                        if (angle22 >= 360) angle22 -= 360;

                        // Points on the circle subtract the sine from y, because screen y grows
                        // downward. This way angles count counter-clockwise as seen on screen.
                        double firstX = XX + (diameter / 2) * Math.Cos(angle1 * angee);
                        double firstY = Yy - (diameter / 2) * Math.Sin(angle1 * angee);
                        double secondX = XX + (diameter / 2) * Math.Cos(angle22 * angee);
                        double secondY = Yy - (diameter / 2) * Math.Sin(angle22 * angee);

                        DistanceCalc(firstX, firstY, X1, Y1, X2, Y2);
                        double X1PP = firstX - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                        double Y1PP = firstY + 2 * Thedistance * Math.Sin((90 - ang) * angee);
                        DistanceCalc(secondX, secondY, X1, Y1, X2, Y2);
                        double X2PP = secondX - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                        double Y2PP = secondY + 2 * Thedistance * Math.Sin((90 - ang) * angee);


                        DistanceCalc(XX, Yy, X1, Y1, X2, Y2);
                        XX = XX - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                        Yy = Yy + 2 * Thedistance * Math.Sin((90 - ang) * angee);

                        // The new start angle is taken from the moved centre to the moved end
                        // point, and the sweep angle2 is kept. The moved end therefore becomes the
                        // new start. The y difference is reversed to match screen y. Example:
                        // centre (0,0) and moved end (0,-5) give Atan2(5,0) = 90 degrees.
                        double Aa = Math.Atan2(Yy - Y2PP, X2PP - XX);
                        double AA = (Aa * 180) / Math.PI;
                        // Brings the angle into 0 to 360. Example: -90 becomes 270.
                        if (AA < 0) AA = 360 + AA;
                        angle1 = AA;

                        float dd = (float)diameter;
                        float XX11 = (float)(XX);
                        float Yy11 = (float)(Yy);

                        // GDI+ DrawArc measures angles clockwise on screen. Negating both angles
                        // makes them counter-clockwise, matching how the start and end points were
                        // computed.
                        g.DrawArc(p, XX11 - dd / 2, Yy11 - dd / 2, dd, dd, -(float)angle1, -(float)angle2);
                    }
                }
            }

            for (int i = 1; i <= Myglobals.EllipseObjectNumberE; i++)
            {
                if (((MainForm)f1).EllipseObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f1).EllipseObjectE[i].Selected == 1 | ((MainForm)f1).EllipseObjectE[i].Selected == 2)
                    {
                        selectedelement = 1;

                        double X1P = ((MainForm)f1).EllipseObjectE[i].X2d;
                        double Y1P = ((MainForm)f1).EllipseObjectE[i].Y2d;
                        double Diameter1 = ((MainForm)f1).EllipseObjectE[i].Diameter1 * Myglobals.Zoomelev;
                        double Diameter2 = ((MainForm)f1).EllipseObjectE[i].Diameter2 * Myglobals.Zoomelev;
                        double cangle = ((MainForm)f1).EllipseObjectE[i].RotatedAngle;

                        // This is the end of the first axis at the stored rotation. After it is
                        // moved, its direction from the moved centre gives the new rotation of the
                        // ellipse.
                        double firstX = X1P + (Diameter1 / 2) * Math.Cos(cangle * angee);
                        double firstY = Y1P - (Diameter1 / 2) * Math.Sin(cangle * angee);

                        DistanceCalc(firstX, firstY, X1, Y1, X2, Y2);
                        double X1PP = firstX - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                        double Y1PP = firstY + 2 * Thedistance * Math.Sin((90 - ang) * angee);


                        DistanceCalc(X1P, Y1P, X1, Y1, X2, Y2);
                        X1P = X1P - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                        Y1P = Y1P + 2 * Thedistance * Math.Sin((90 - ang) * angee);

                        // New rotation = direction from the moved centre to the moved axis end, in
                        // degrees, with y reversed for the screen. Example: a moved axis end
                        // straight to the right of the moved centre gives 0.
                        double Aa = Math.Atan2(Y1P - Y1PP, X1PP - X1P);
                        double AA = (Aa * 180) / Math.PI;
                        if (AA < 0) AA = 360 + AA;
                        cangle = AA;

                        float dx = (float)(Diameter1);
                        float dy = (float)(Diameter2);
                        float XX1p = (float)(X1P);
                        float YY1p = (float)(Y1P);

                        // The rotation is applied about the origin first, and the translation is
                        // appended after it. An ellipse drawn centred at the origin therefore ends
                        // up rotated about its own centre at the moved point. The angle is negated
                        // so that positive values turn counter-clockwise on screen.
                        g.ResetTransform();
                        g.RotateTransform(-(float)cangle);
                        g.TranslateTransform(XX1p, YY1p, System.Drawing.Drawing2D.MatrixOrder.Append);
                        g.DrawEllipse(p, 0 + 0 - dx / 2, 0 + 0 - dy / 2, dx, dy);
                    }
                }
            }

            for (int i = 1; i <= Myglobals.TextObjectNumberE; i++)
            {
                if (((MainForm)f1).TextObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f1).TextObjectE[i].Selected == 1 | ((MainForm)f1).TextObjectE[i].Selected == 2)
                    {
                        selectedelement = 1;

                        double X1P = ((MainForm)f1).TextObjectE[i].X2d;
                        double Y1P = ((MainForm)f1).TextObjectE[i].Y2d;
                        string Val1 = ((MainForm)f1).TextObjectE[i].Val;
                        // Only the text anchor is moved. The stored rotation is used as it is, so
                        // the mirrored text keeps its original angle and is not reversed.
                        double cangle = ((MainForm)f1).TextObjectE[i].RotatedAngle;

                        DistanceCalc(X1P, Y1P, X1, Y1, X2, Y2);
                        X1P = X1P - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                        Y1P = Y1P + 2 * Thedistance * Math.Sin((90 - ang) * angee);

                        System.Drawing.SolidBrush sb = new System.Drawing.SolidBrush(Color.FromName(((MainForm)f1).TextObjectE[i].Color));
                        float SSize = (float)(((MainForm)f1).TextObjectE[i].Size * Myglobals.Zoomelev);
                        // The font size is in pixels and scales with the elevation zoom, in the
                        // same way as the diameters above.
                        Font fontt = new Font(((MainForm)f1).TextObjectE[i].FontName, SSize, FontStyle.Regular, GraphicsUnit.Pixel);

                        float XX1p = (float)(X1P);
                        float YY1p = (float)(Y1P);

                        g.ResetTransform();
                        g.RotateTransform(-(float)cangle);
                        g.TranslateTransform(XX1p, YY1p, System.Drawing.Drawing2D.MatrixOrder.Append);
                        // Drawing at (0,0) in the rotated and translated frame puts the text's
                        // top-left corner at the moved anchor.
                        g.DrawString(Val1, fontt, sb, 0, 0);
                    }
                }
            }

            // Clears the transform left by the last ellipse or text, so that dimension lines draw
            // in plain overlay coordinates.
            g.ResetTransform();

            for (int i = 1; i <= Myglobals.DimensionObjectNumberE; i++)
            {
                if (((MainForm)f1).DimensionObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f1).DimensionObjectE[i].Selected == 1 | ((MainForm)f1).DimensionObjectE[i].Selected == 2)
                    {
                        // Only dimensions of Type 0 are previewed. Other types are skipped and do
                        // not set selectedelement.
                        if (((MainForm)f1).DimensionObjectE[i].Type == 0)
                        {
                            selectedelement = 1;

                            int LineNumber = ((MainForm)f1).DimensionObjectE[i].LineNumber;

                            // The segment arrays are 1-based, so index 0 is allocated but never
                            // used.
                            double[] X1P = new double[LineNumber + 1];
                            double[] Y1P = new double[LineNumber + 1];
                            double[] X2P = new double[LineNumber + 1];
                            double[] Y2P = new double[LineNumber + 1];
                            double[] MMMX1 = new double[LineNumber + 1];
                            double[] MMMY1 = new double[LineNumber + 1];
                            double[] MMMX2 = new double[LineNumber + 1];
                            double[] MMMY2 = new double[LineNumber + 1];
                            double Val = ((MainForm)f1).DimensionObjectE[i].Val;
                            // The label shows the value rounded to three decimals. Example:
                            // 2.34567 is shown as 2.346.
                            double Val2 = System.Math.Round(((MainForm)f1).DimensionObjectE[i].Val, 3);

                            for (int k = 1; k <= LineNumber; k++)
                            {
                                X1P[k] = ((MainForm)f1).DimensionObjectE[i].X12d[k];
                                Y1P[k] = ((MainForm)f1).DimensionObjectE[i].Y12d[k];
                                X2P[k] = ((MainForm)f1).DimensionObjectE[i].X22d[k];
                                Y2P[k] = ((MainForm)f1).DimensionObjectE[i].Y22d[k];
                            }

                            for (int k = 1; k <= LineNumber; k++)
                            {
                                DistanceCalc(X1P[k], Y1P[k], X1, Y1, X2, Y2);
                                X1P[k] = X1P[k] - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                                Y1P[k] = Y1P[k] + 2 * Thedistance * Math.Sin((90 - ang) * angee);
                                DistanceCalc(X2P[k], Y2P[k], X1, Y1, X2, Y2);
                                X2P[k] = X2P[k] - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                                Y2P[k] = Y2P[k] + 2 * Thedistance * Math.Sin((90 - ang) * angee);
                            }
                            double fnt = ((MainForm)f1).DimensionObjectE[i].TextSize;
                            float fnt1 = (float)(fnt * Myglobals.Zoomelev);
                            Font fontt1 = new Font("Tahoma", fnt1, FontStyle.Regular, GraphicsUnit.Pixel);
                            Size TXTsize = TextRenderer.MeasureText(Val2.ToString(), fontt1);
                            // Width / 2 is integer division before conversion to double. Example:
                            // a width of 25 gives 12, not 12.5.
                            double TXTX = TXTsize.Width / 2;
                            double TXTY = TXTsize.Height / 2;

                            // The label is centred between the start of segment 1 and the end of
                            // segment 2, both after moving. This needs LineNumber to be at least
                            // 2, since index 2 is read.
                            float TXTX1 = (float)((X1P[1] + X2P[2]) / 2 - TXTX);
                            float TXTY1 = (float)((Y1P[1] + Y2P[2]) / 2 - TXTY);
                            System.Drawing.SolidBrush sb = new System.Drawing.SolidBrush(Color.FromName(((MainForm)f1).DimensionObjectE[i].Color));
                            string txt = Val2.ToString();

                            for (int k = 1; k <= ((MainForm)f1).DimensionObjectE[i].LineNumber; k++)
                            {
                                g.DrawLine(p, (float)X1P[k], (float)Y1P[k], (float)X2P[k], (float)Y2P[k]);
                            }
                            g.DrawString(txt, fontt1, sb, TXTX1, TXTY1);
                        }
                    }
                }
            }

            for (int i = 1; i <= Myglobals.ArchEllipseObjectNumberE; i++)
            {
                if (((MainForm)f1).ArchEllipseObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f1).ArchEllipseObjectE[i].Selected == 1 | ((MainForm)f1).ArchEllipseObjectE[i].Selected == 2)
                    {
                        selectedelement = 1;

                        double x11p = ((MainForm)f1).ArchEllipseObjectE[i].X2d;
                        double y11p = ((MainForm)f1).ArchEllipseObjectE[i].Y2d;
                        double diam1 = ((MainForm)f1).ArchEllipseObjectE[i].Diameter1 * Myglobals.Zoomelev;
                        double diam2 = ((MainForm)f1).ArchEllipseObjectE[i].Diameter2 * Myglobals.Zoomelev;
                        double angle1 = ((MainForm)f1).ArchEllipseObjectE[i].Angle1;
                        double angle2 = ((MainForm)f1).ArchEllipseObjectE[i].Angle2;
                        double Cangle = ((MainForm)f1).ArchEllipseObjectE[i].RotatedAngle;


                        // As with the plain ellipse, this end of the first axis, once moved, gives
                        // the new rotation.
                        double firstX = x11p + (diam1 / 2) * Math.Cos(Cangle * angee);
                        double firstY = y11p - (diam1 / 2) * Math.Sin(Cangle * angee);

                        DistanceCalc(firstX, firstY, X1, Y1, X2, Y2);
                        double X1PP = firstX - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                        double Y1PP = firstY + 2 * Thedistance * Math.Sin((90 - ang) * angee);


                        DistanceCalc(x11p, y11p, X1, Y1, X2, Y2);
                        x11p = x11p - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                        y11p = y11p + 2 * Thedistance * Math.Sin((90 - ang) * angee);

                        double Aa = Math.Atan2(y11p - Y1PP, X1PP - x11p);
                        double AA = (Aa * 180) / Math.PI;
                        if (AA < 0) AA = 360 + AA;
                        Cangle = AA;

                        // Point1 and Point2 are stored 2D points of the arc. Only Point2, after
                        // moving, sets the new start angle below.
                        double secondPointX = ((MainForm)f1).ArchEllipseObjectE[i].Point1X2d;
                        double secondPointY = ((MainForm)f1).ArchEllipseObjectE[i].Point1Y2d;
                        double thirdPointX = ((MainForm)f1).ArchEllipseObjectE[i].Point2X2d;
                        double thirdPointY = ((MainForm)f1).ArchEllipseObjectE[i].Point2Y2d;

                        DistanceCalc(secondPointX, secondPointY, X1, Y1, X2, Y2);
                        double X1PP2 = secondPointX - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                        double Y1PP2 = secondPointY + 2 * Thedistance * Math.Sin((90 - ang) * angee);
                        DistanceCalc(thirdPointX, thirdPointY, X1, Y1, X2, Y2);
                        double X2PP2 = thirdPointX - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                        double Y2PP2 = thirdPointY + 2 * Thedistance * Math.Sin((90 - ang) * angee);

                        // The start angle is measured from the moved centre to the moved Point2
                        // and then made relative to the new rotation, because the arc is drawn in
                        // the rotated frame. Example: AA = 100 and Cangle = 30 give 70, while AA =
                        // 10 and Cangle = 30 give -20, which becomes 340.
                        Aa = Math.Atan2(y11p - Y2PP2, X2PP2 - x11p);
                        AA = (Aa * 180) / Math.PI;
                        if (AA < 0) AA = 360 + AA;
                        angle1 = AA - Cangle;
                        if (angle1 < 0) angle1 += 360;
                        if (angle1 > 360) angle1 -= 360;

                        float dx = (float)(diam1);
                        float dy = (float)(diam2);
                        float XX1p = (float)(x11p);
                        float YY1p = (float)(y11p);

                        g.ResetTransform();
                        g.RotateTransform(-(float)Cangle);
                        g.TranslateTransform(XX1p, YY1p, System.Drawing.Drawing2D.MatrixOrder.Append);
                        // The arc is drawn in the rotated and translated frame, centred at the
                        // origin, with angles negated for GDI+'s clockwise direction. The sweep
                        // angle2 keeps its stored value.
                        g.DrawArc(p, 0 + 0 - dx / 2, 0 + 0 - dy / 2, dx, dy, -(float)angle1, -(float)angle2);
                    }
                }
            }

            // Clears the last elliptical-arc transform so that regions draw in plain overlay
            // coordinates.
            g.ResetTransform();

            for (int i = 1; i <= Myglobals.RegionObjectNumberE; i++)
            {
                if (((MainForm)f1).RegionObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    if (((MainForm)f1).RegionObjectE[i].Selected == 1 | ((MainForm)f1).RegionObjectE[i].Selected == 2)
                    {
                        selectedelement = 1;

                        // Regions store PointNumbers vertices, 1-based, in X2d and Y2d.
                        int number = ((MainForm)f1).RegionObjectE[i].PointNumbers;
                        double[] X1P = new double[number + 1];
                        double[] Y1P = new double[number + 1];
                        double[] Xx = new double[number + 1];
                        double[] Yy = new double[number + 1];

                        for (int ii = 1; ii <= number; ii++)
                        {
                            X1P[ii] = ((MainForm)f1).RegionObjectE[i].X2d[ii];
                            Y1P[ii] = ((MainForm)f1).RegionObjectE[i].Y2d[ii];
                        }


                        // Sized number+2 so that slot number+1 can repeat the first vertex and
                        // close the ring. Slot 0 is also set to the first vertex, so it adds no
                        // extra point to FillPolygon.
                        PointF[] poi = new PointF[number + 2];
                        for (int ii = 1; ii <= number; ii++)
                        {
                            DistanceCalc(X1P[ii], Y1P[ii], X1, Y1, X2, Y2);
                            X1P[ii] = X1P[ii] - 2 * Thedistance * Math.Cos((90 - ang) * angee);
                            Y1P[ii] = Y1P[ii] + 2 * Thedistance * Math.Sin((90 - ang) * angee);

                            poi[ii].X = (float)(X1P[ii]);
                            poi[ii].Y = (float)(Y1P[ii]);
                        }

                        poi[number + 1].X = poi[1].X;
                        poi[number + 1].Y = poi[1].Y;
                        poi[0] = poi[1];


                        int transp = 100;
                        // Alpha 100 out of 255 makes the filled region partly see-through, so the
                        // lines beneath it stay visible.
                        System.Drawing.Brush bru = new System.Drawing.SolidBrush(Color.FromArgb(transp, Color.FromName("LightGray")));
                        g.FillPolygon(bru, poi);
                        // The outline is drawn edge by edge, and the last edge wraps back to
                        // vertex 1. This leaves out slot 0, which only repeats vertex 1.
                        for (int ii = 1; ii <= number; ii++)
                        {
                            if (ii != number)
                            {
                                g.DrawLine(p, poi[ii].X, poi[ii].Y, poi[ii + 1].X, poi[ii + 1].Y);
                            }
                            else
                                g.DrawLine(p, poi[ii].X, poi[ii].Y, poi[1].X, poi[1].Y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scales every selected plan element whose height matches the current story level about
        /// the centre (X, Y). Each point p becomes centre + (p - centre) * ScaleFactor, and sizes
        /// are multiplied by the factor's absolute value. Unlike the mirror preview, this changes
        /// the stored real coordinates. A factor of 1 leaves points as they are, and 0 collapses
        /// them onto the centre.
        /// </summary>
        public static void ScaleElement(double X, double Y, double ScaleFactor)
        {
            int Transparency = 4;

            Form f1 = MainForm.TryGetMainForm();

            int selectedelement = 0;

            for (int i = 1; i <= Myglobals.LineObjectNumber; i++)
            {
                // The story match is an exact double comparison with levelValue, and for lines
                // only the first end's Z is tested.
                if (((MainForm)f1).LineObject[i].Z1Real == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f1).LineObject[i].Selected == 1 | ((MainForm)f1).LineObject[i].Selected == 2)
                    {
                        selectedelement = 1;

                        double X1P = ((MainForm)f1).LineObject[i].X1Real;
                        double Y1P = ((MainForm)f1).LineObject[i].Y1Real;
                        double X2P = ((MainForm)f1).LineObject[i].X2Real;
                        double Y2P = ((MainForm)f1).LineObject[i].Y2Real;

                        // Example: centre (10,0), ScaleFactor 2 and a point at (14,3) give (10 +
                        // 4*2, 0 + 3*2) = (18,6).
                        X1P = X + (X1P - X) * ScaleFactor;
                        Y1P = Y + (Y1P - Y) * ScaleFactor;
                        X2P = X + (X2P - X) * ScaleFactor;
                        Y2P = Y + (Y2P - Y) * ScaleFactor;

                        ((MainForm)f1).LineObject[i].X1Real = X1P;
                        ((MainForm)f1).LineObject[i].Y1Real = Y1P;
                        ((MainForm)f1).LineObject[i].X2Real = X2P;
                        ((MainForm)f1).LineObject[i].Y2Real = Y2P;
                    }
                }
            }

            for (int i = 1; i <= Myglobals.CircleObjectNumber; i++)
            {
                if (((MainForm)f1).CircleObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f1).CircleObject[i].Selected == 1 | ((MainForm)f1).CircleObject[i].Selected == 2)
                    {
                        selectedelement = 1;

                        double X1P = ((MainForm)f1).CircleObject[i].XReal;
                        double Y1P = ((MainForm)f1).CircleObject[i].YReal;
                        double diameter = ((MainForm)f1).CircleObject[i].Diameter;

                        X1P = X + (X1P - X) * ScaleFactor;
                        Y1P = Y + (Y1P - Y) * ScaleFactor;
                        // Abs keeps the diameter non-negative when the factor is negative. A
                        // negative factor still turns the centre through the scale point.
                        diameter = System.Math.Abs(diameter * ScaleFactor);

                        ((MainForm)f1).CircleObject[i].XReal = X1P;
                        ((MainForm)f1).CircleObject[i].YReal = Y1P;
                        ((MainForm)f1).CircleObject[i].Diameter = diameter;
                    }
                }
            }

            for (int i = 1; i <= Myglobals.ArchObjectNumber; i++)
            {
                if (((MainForm)f1).ArchObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f1).ArchObject[i].Selected == 1 | ((MainForm)f1).ArchObject[i].Selected == 2)
                    {
                        selectedelement = 1;

                        double XX = ((MainForm)f1).ArchObject[i].XReal;
                        double Yy = ((MainForm)f1).ArchObject[i].YReal;
                        // Only the centre and diameter change. Angle1 and Angle2 are left as
                        // stored.
                        double diameter = ((MainForm)f1).ArchObject[i].Diameter;

                        XX = X + (XX - X) * ScaleFactor;
                        Yy = Y + (Yy - Y) * ScaleFactor;
                        diameter = System.Math.Abs(diameter * ScaleFactor);

                        ((MainForm)f1).ArchObject[i].XReal = XX;
                        ((MainForm)f1).ArchObject[i].YReal = Yy;
                        ((MainForm)f1).ArchObject[i].Diameter = diameter;
                    }
                }
            }

            for (int i = 1; i <= Myglobals.EllipseObjectNumber; i++)
            {
                if (((MainForm)f1).EllipseObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f1).EllipseObject[i].Selected == 1 | ((MainForm)f1).EllipseObject[i].Selected == 2)
                    {
                        selectedelement = 1;

                        double X1P = ((MainForm)f1).EllipseObject[i].XReal;
                        double Y1P = ((MainForm)f1).EllipseObject[i].YReal;
                        double Diameter1 = ((MainForm)f1).EllipseObject[i].Diameter1;
                        double Diameter2 = ((MainForm)f1).EllipseObject[i].Diameter2;


                        X1P = X + (X1P - X) * ScaleFactor;
                        Y1P = Y + (Y1P - Y) * ScaleFactor;
                        Diameter1 = System.Math.Abs(Diameter1 * ScaleFactor);
                        Diameter2 = System.Math.Abs(Diameter2 * ScaleFactor);

                        ((MainForm)f1).EllipseObject[i].XReal = X1P;
                        ((MainForm)f1).EllipseObject[i].YReal = Y1P;
                        ((MainForm)f1).EllipseObject[i].Diameter1 = Diameter1;
                        ((MainForm)f1).EllipseObject[i].Diameter2 = Diameter2;
                    }
                }
            }

            for (int i = 1; i <= Myglobals.ArchEllipseObjectNumber; i++)
            {
                if (((MainForm)f1).ArchEllipseObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f1).ArchEllipseObject[i].Selected == 1 | ((MainForm)f1).ArchEllipseObject[i].Selected == 2)
                    {
                        selectedelement = 1;

                        double X1P = ((MainForm)f1).ArchEllipseObject[i].XReal;
                        double Y1P = ((MainForm)f1).ArchEllipseObject[i].YReal;
                        double Diameter1 = ((MainForm)f1).ArchEllipseObject[i].Diameter1;
                        double Diameter2 = ((MainForm)f1).ArchEllipseObject[i].Diameter2;
                        double cangle = ((MainForm)f1).ArchEllipseObject[i].RotatedAngle;
                        double angle1 = ((MainForm)f1).ArchEllipseObject[i].Angle1;
                        double angle2 = ((MainForm)f1).ArchEllipseObject[i].Angle2;


                        X1P = X + (X1P - X) * ScaleFactor;
                        Y1P = Y + (Y1P - Y) * ScaleFactor;
                        Diameter1 = System.Math.Abs(Diameter1 * ScaleFactor);
                        Diameter2 = System.Math.Abs(Diameter2 * ScaleFactor);

                        ((MainForm)f1).ArchEllipseObject[i].XReal = X1P;
                        ((MainForm)f1).ArchEllipseObject[i].YReal = Y1P;
                        ((MainForm)f1).ArchEllipseObject[i].Diameter1 = Diameter1;
                        ((MainForm)f1).ArchEllipseObject[i].Diameter2 = Diameter2;
                        // Called with the same new centre, half of each new diameter, and the
                        // unchanged angles and rotation that were just stored. This lets the arc's
                        // derived points follow the scaled shape.
                        CalculateArchEllipseTwoPoints(i, X1P, Y1P, Diameter1 / 2, Diameter2 / 2, angle1, angle2, cangle);
                    }
                }
            }

            for (int i = 1; i <= Myglobals.RegionObjectNumber; i++)
            {
                // For a region, only the first vertex's Z decides whether it belongs to the
                // current story.
                if (((MainForm)f1).RegionObject[i].ZReal[1] == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f1).RegionObject[i].Selected == 1 | ((MainForm)f1).RegionObject[i].Selected == 2)
                    {
                        selectedelement = 1;

                        int number = ((MainForm)f1).RegionObject[i].PointNumbers;
                        double[] X1P = new double[number + 1];
                        double[] Y1P = new double[number + 1];

                        // All scaled vertices are computed first and written back in a second
                        // pass. The stored values stay unchanged until every new value is known.
                        for (int ii = 1; ii <= number; ii++)
                        {
                            X1P[ii] = X + (((MainForm)f1).RegionObject[i].XReal[ii] - X) * ScaleFactor;
                            Y1P[ii] = Y + (((MainForm)f1).RegionObject[i].YReal[ii] - Y) * ScaleFactor;
                        }

                        for (int ii = 1; ii <= number; ii++)
                        {
                            ((MainForm)f1).RegionObject[i].XReal[ii] = X1P[ii];
                            ((MainForm)f1).RegionObject[i].YReal[ii] = Y1P[ii];
                        }
                    }
                }
            }

            for (int i = 1; i <= Myglobals.TextObjectNumber; i++)
            {
                if (((MainForm)f1).TextObject[i].ZReal == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (((MainForm)f1).TextObject[i].Selected == 1 | ((MainForm)f1).TextObject[i].Selected == 2)
                    {
                        selectedelement = 1;

                        double X1P = ((MainForm)f1).TextObject[i].XReal;
                        double Y1P = ((MainForm)f1).TextObject[i].YReal;
                        // Z is read and written back unchanged. Scaling acts only in the plan's x
                        // and y.
                        double Z1P = ((MainForm)f1).TextObject[i].ZReal;
                        double size1 = ((MainForm)f1).TextObject[i].Size;


                        X1P = X + (X1P - X) * ScaleFactor;
                        Y1P = Y + (Y1P - Y) * ScaleFactor;
                        // Abs keeps the text size non-negative when the factor is negative, like
                        // the diameters above.
                        size1 = System.Math.Abs(size1 * ScaleFactor);

                        ((MainForm)f1).TextObject[i].XReal = X1P;
                        ((MainForm)f1).TextObject[i].YReal = Y1P;
                        ((MainForm)f1).TextObject[i].ZReal = Z1P;
                        ((MainForm)f1).TextObject[i].Size = size1;
                    }
                }
            }
            // Only when at least one element was scaled is the 2D view re-rendered, followed by
            // SetIDValues and then MakeTempFilesArch(true). With no match the call returns without
            // redrawing.
            if (selectedelement == 1)
            {
                DROWcls newRender = new DROWcls();
                newRender.Render2d();

                ((MainForm)f1).SetIDValues();
                ((MainForm)f1).MakeTempFilesArch(true);
            }
        }
    }
}
