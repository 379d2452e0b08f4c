/*
 * Draws a rotation preview on the elevation overlay: every object on the selected elevation whose
 * Selected flag is 1 or 2 is redrawn in black as it would look turned by Angle degrees about the
 * given center. The center first becomes a 2D pivot through getElevationPoint and the static
 * Xdouble and Ydouble. Then one loop per object kind (lines, circles, arcs, ellipses, text,
 * dimensions, elliptic arcs, regions) converts each anchor point to polar form about that pivot,
 * adds the angle and converts back. The loops share one Graphics on the overlay image, one pen,
 * the counts and zoom in Myglobals and the form's 1-based object arrays. Ellipse, text and
 * elliptic-arc drawing set a rotate-then-translate transform, so the transform is reset before
 * each such object and before the kinds drawn in plain coordinates.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Path = System.IO.Path;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Takes Angle in degrees and a 3D pivot; it only reads the object arrays and never writes
        /// back to them, so the preview leaves the stored geometry as it was.
        /// </summary>
        public static void RotateElementDrawE(double CenterX, double CenterY, double CenterZ, double Angle)
        {
            // Negating once here means every later step adds Angle to polar angles and subtracts
            // it from stored arc and ellipse angles; with input 30, points are turned by -30 in
            // the cos/sin formula and start angles grow by 30.
            Angle = -Angle;
            // f supplies the per-kind object arrays and the overlay image that all loops below
            // draw on.
            var f = MainForm.TryGetMainForm();
            int is_draw = 0;
            // All angles here are kept in degrees; d2r converts them only on the way into Math.Cos
            // and Math.Sin or out of Math.Atan.
            double d2r = Math.PI / 180.0;
            // The pivot is read from the static Xdouble and Ydouble after this call, so the passed
            // X and Y are replaced and CenterZ serves only as an argument to getElevationPoint.
            getElevationPoint(CenterX, CenterY, CenterZ);
            CenterX = Xdouble;
            CenterY = Ydouble;
            // Everything is drawn onto the image of the elevation overlay chosen for f, on top of
            // what that image already holds.
            Graphics graphics = Graphics.FromImage(MIBEZO.Classes.ViewHosting.ViewRenderTargets.ElevOverlayOr(f).Image);
            Pen pen;
            // This one black pen of width 1 outlines every object kind, dimension lines and region
            // edges included.
            pen = new Pen(Color.Black, 1);
            {
                // Object arrays are walked from index 1 up to and including the count in
                // Myglobals; slot 0 is never visited.
                for (int b = 1; b <= Myglobals.LineObjectNumberE; b++)
                {
                    // Only objects on the currently selected elevation and marked with Selected 1
                    // or 2 are previewed; all others are skipped.
                    if ((f.LineObjectE[b].AtElevation == Myglobals.SelectedelevN))
                    {
                        if ((f.LineObjectE[b].Selected == 1) | (f.LineObjectE[b].Selected == 2))
                        {
                            is_draw = 1;
                            double x1, y1;
                            double x2, y2;
                            // Lines are moved by their two end points; the 2D coordinates are used
                            // as stored, with no Zoomelev scaling.
                            x1 = f.LineObjectE[b].X12d;
                            y1 = f.LineObjectE[b].Y12d;
                            x2 = f.LineObjectE[b].X22d;
                            y2 = f.LineObjectE[b].Y22d;
                            // ---坐标旋转angle度，先由polar坐标转换为相对标准坐标系的极坐标
                            double r1, r2, a1, a2;
                            // Polar radius of each end about the pivot; rotation keeps it
                            // unchanged.
                            r1 = Math.Sqrt(Math.Pow(x1 - CenterX, 2) + Math.Pow(y1 - CenterY, 2));
                            r2 = Math.Sqrt(Math.Pow(x2 - CenterX, 2) + Math.Pow(y2 - CenterY, 2));
                            a1 = 0;
                            a2 = 0;
                            // The vertical case is handled first so the Atan ratio never divides
                            // by zero. A point below the pivot in y gets -90, which Cos and Sin
                            // treat the same as 270; a point on the pivot itself gets -90 with
                            // radius 0 and does not move.
                            if (x1 == CenterX)
                            {
                                if (y1 > CenterY)
                                { a1 = 90; }
                                else
                                { a1 = -90; }
                            }
                            else
                            {
                                // Atan of the absolute ratio gives 0 to 90, and the quadrant tests
                                // map it onto 0 to 360. Example: x - CenterX = -3 and y - CenterY
                                // = 3 give 45, the second branch matches, so a1 = 135. Ties on y
                                // go to the first matching branch, so a point on the +x side with
                                // equal y gets 0 and one on the -x side gets 180.
                                a1 = Math.Atan(Math.Abs(y1 - CenterY) / Math.Abs(x1 - CenterX)) / d2r;
                                if ((x1 >= CenterX) & (y1 >= CenterY)) { a1 = Math.Abs(a1); }
                                else if ((x1 <= CenterX) & (y1 >= CenterY)) { a1 = 180 - Math.Abs(a1); }
                                else if ((x1 <= CenterX) & (y1 <= CenterY)) { a1 = 180 + Math.Abs(a1); }
                                else if ((x1 >= CenterX) & (y1 <= CenterY)) { a1 = 360 - Math.Abs(a1); }
                            }

                            // Same polar conversion for the second end point.
                            if (x2 == CenterX)
                            {
                                if (y2 > CenterY)
                                { a2 = 90; }
                                else
                                { a2 = -90; }
                            }
                            else
                            {
                                a2 = Math.Atan(Math.Abs(y2 - CenterY) / Math.Abs(x2 - CenterX)) / d2r;
                                if ((x2 >= CenterX) & (y2 >= CenterY)) { a2 = Math.Abs(a2); }
                                else if ((x2 <= CenterX) & (y2 >= CenterY)) { a2 = 180 - Math.Abs(a2); }
                                else if ((x2 <= CenterX) & (y2 <= CenterY)) { a2 = 180 + Math.Abs(a2); }
                                else if ((x2 >= CenterX) & (y2 <= CenterY)) { a2 = 360 - Math.Abs(a2); }
                            }
                            // ---坐标旋转angle度，然后再转换回polar坐标
                            double X1_rotated, Y1_rotated, X2_rotated, Y2_rotated;
                            // Back to Cartesian at angle a + Angle. Example: r1 = 5, a1 = 0, input
                            // 90 so Angle = -90; cos(-90°) = 0 and sin(-90°) = -1, so the point
                            // lands at (CenterX, CenterY - 5).
                            X1_rotated = CenterX + r1 * Math.Cos(d2r * (a1 + 1 * Angle));
                            Y1_rotated = CenterY + r1 * Math.Sin(d2r * (a1 + 1 * Angle));
                            X2_rotated = CenterX + r2 * Math.Cos(d2r * (a2 + 1 * Angle));
                            Y2_rotated = CenterY + r2 * Math.Sin(d2r * (a2 + 1 * Angle));
                            // Narrowed to float only here, at the GDI+ call; all rotation math
                            // above runs in double.
                            float sx = (float)X1_rotated;//屏幕坐标
                            float sy = (float)Y1_rotated;
                            float ex = (float)X2_rotated;
                            float ey = (float)Y2_rotated;
                            graphics.DrawLine(pen, sx, sy, ex, ey);
                        }
                    }
                }
            }

            {
                // Circles: only the center is moved, since a circle looks the same at any
                // rotation.
                for (int b = 1; b <= Myglobals.CircleObjectNumberE; b++)
                {
                    if ((f.CircleObjectE[b].AtElevation == Myglobals.SelectedelevN))
                    {
                        if ((f.CircleObjectE[b].Selected == 1) | (f.CircleObjectE[b].Selected == 2))
                        {
                            is_draw = 1;
                            double Xc, Yc;
                            double Diameter;
                            Xc = f.CircleObjectE[b].X2d;
                            Yc = f.CircleObjectE[b].Y2d;
                            // The diameter is multiplied by Zoomelev while the center is used as
                            // stored, so sizes are zoom-scaled here and positions are not.
                            Diameter = f.CircleObjectE[b].Diameter * Myglobals.Zoomelev;

                            // ---坐标旋转angle度，先由polar坐标转换为相对标准坐标系的极坐标
                            double rc;
                            double ac;
                            // Same polar-rotate steps as for line ends, applied to the center.
                            rc = Math.Sqrt(Math.Pow(Xc - CenterX, 2) + Math.Pow(Yc - CenterY, 2));
                            ac = 0;
                            if (Xc == CenterX)
                            {
                                if (Yc > CenterY)
                                { ac = 90; }
                                else
                                { ac = -90; }
                            }
                            else
                            {
                                ac = Math.Atan(Math.Abs(Yc - CenterY) / Math.Abs(Xc - CenterX)) / d2r;
                                if ((Xc >= CenterX) & (Yc >= CenterY)) { ac = Math.Abs(ac); }
                                else if ((Xc <= CenterX) & (Yc >= CenterY)) { ac = 180 - Math.Abs(ac); }
                                else if ((Xc <= CenterX) & (Yc <= CenterY)) { ac = 180 + Math.Abs(ac); }
                                else if ((Xc >= CenterX) & (Yc <= CenterY)) { ac = 360 - Math.Abs(ac); }
                            }
                            // ---坐标旋转angle度，然后再转换回polar坐标
                            double Xc_rotated, Yc_rotated;
                            Xc_rotated = CenterX + rc * Math.Cos(d2r * (ac + 1 * Angle));
                            Yc_rotated = CenterY + rc * Math.Sin(d2r * (ac + 1 * Angle));
                            float Diameter1 = (float)(Diameter);//屏幕坐标
                            float xc = (float)(Xc_rotated);//屏幕坐标
                            float yc = (float)(Yc_rotated);
                            // DrawEllipse takes the top-left of the bounding box, so half the
                            // diameter is subtracted from the rotated center on both axes.
                            graphics.DrawEllipse(pen, xc - Diameter1 / 2, yc - Diameter1 / 2, Diameter1, Diameter1);
                        }
                    }
                }
            }

            {
                // Arcs: the center is rotated like a circle's and the start angle is shifted so
                // the arc turns with it.
                for (int b = 1; b <= Myglobals.ArchObjectNumberE; b++)
                {
                    if ((f.ArchObjectE[b].AtElevation == Myglobals.SelectedelevN))
                    {
                        if ((f.ArchObjectE[b].Selected == 1) | (f.ArchObjectE[b].Selected == 2))
                        {
                            is_draw = 1;
                            double Xc, Yc;
                            double Diameter;
                            double startAngle, sweepAngle;

                            Xc = f.ArchObjectE[b].X2d;
                            Yc = f.ArchObjectE[b].Y2d;
                            Diameter = f.ArchObjectE[b].Diameter * Myglobals.Zoomelev;
                            // Angle1 is the start and Angle2 the sweep, both in degrees; the sweep
                            // is a length along the arc and stays the same under rotation.
                            startAngle = f.ArchObjectE[b].Angle1;
                            sweepAngle = f.ArchObjectE[b].Angle2;

                            // ---坐标旋转angle度，先由polar坐标转换为相对标准坐标系的极坐标
                            double rc;
                            double ac;
                            rc = Math.Sqrt(Math.Pow(Xc - CenterX, 2) + Math.Pow(Yc - CenterY, 2));
                            ac = 0;
                            if (Xc == CenterX)
                            {
                                if (Yc > CenterY)
                                { ac = 90; }
                                else
                                { ac = -90; }
                            }
                            else
                            {
                                ac = Math.Atan(Math.Abs(Yc - CenterY) / Math.Abs(Xc - CenterX)) / d2r;
                                if ((Xc >= CenterX) & (Yc >= CenterY)) { ac = Math.Abs(ac); }
                                else if ((Xc <= CenterX) & (Yc >= CenterY)) { ac = 180 - Math.Abs(ac); }
                                else if ((Xc <= CenterX) & (Yc <= CenterY)) { ac = 180 + Math.Abs(ac); }
                                else if ((Xc >= CenterX) & (Yc <= CenterY)) { ac = 360 - Math.Abs(ac); }
                            }
                            // ---坐标旋转angle度，然后再转换回polar坐标
                            double Xc_rotated, Yc_rotated;
                            Xc_rotated = CenterX + rc * Math.Cos(d2r * (ac + 1 * Angle));
                            Yc_rotated = CenterY + rc * Math.Sin(d2r * (ac + 1 * Angle));
                            // Subtracting the negated Angle adds the input angle. The wrap runs
                            // once each way, so the result lands in [0, 360) only while stored
                            // angle plus input stay within one turn of that range; 350 with input
                            // 30 gives 380, then 20.
                            startAngle = startAngle - Angle;
                            if (startAngle >= 360) { startAngle = startAngle - 360; }
                            if (startAngle < 0) { startAngle = startAngle + 360; }

                            float Diameter1 = (float)(Diameter);//屏幕坐标
                            float xc = (float)(Xc_rotated);//屏幕坐标
                            float yc = (float)(Yc_rotated);
                            // GDI+ DrawArc measures angles clockwise from the +x axis; negating
                            // start and sweep makes positive stored values run counterclockwise on
                            // screen.
                            graphics.DrawArc(pen, xc - Diameter1 / 2, yc - Diameter1 / 2, Diameter1, Diameter1, (float)-startAngle, (float)-sweepAngle);
                        }
                    }
                }
            }

            {
                // Ellipses: the center is rotated, and the ellipse's own tilt RotatedAngle is
                // shifted by the same amount so its axes turn with it.
                for (int b = 1; b <= Myglobals.EllipseObjectNumberE; b++)
                {
                    if ((f.EllipseObjectE[b].AtElevation == Myglobals.SelectedelevN))
                    {
                        if ((f.EllipseObjectE[b].Selected == 1) | (f.EllipseObjectE[b].Selected == 2))
                        {
                            is_draw = 1;
                            double Xc, Yc;
                            double Diameter1, Diameter2;
                            double RotatedAngle;

                            Xc = f.EllipseObjectE[b].X2d;
                            Yc = f.EllipseObjectE[b].Y2d;
                            Diameter1 = f.EllipseObjectE[b].Diameter1 * Myglobals.Zoomelev;
                            Diameter2 = f.EllipseObjectE[b].Diameter2 * Myglobals.Zoomelev;
                            RotatedAngle = f.EllipseObjectE[b].RotatedAngle;

                            // ---坐标旋转angle度，先由polar坐标转换为相对标准坐标系的极坐标
                            double rc;
                            double ac;
                            rc = Math.Sqrt(Math.Pow(Xc - CenterX, 2) + Math.Pow(Yc - CenterY, 2));
                            ac = 0;
                            if (Xc == CenterX)
                            {
                                if (Yc > CenterY)
                                { ac = 90; }
                                else
                                { ac = -90; }
                            }
                            else
                            {
                                ac = Math.Atan(Math.Abs(Yc - CenterY) / Math.Abs(Xc - CenterX)) / d2r;
                                if ((Xc >= CenterX) & (Yc >= CenterY)) { ac = Math.Abs(ac); }
                                else if ((Xc <= CenterX) & (Yc >= CenterY)) { ac = 180 - Math.Abs(ac); }
                                else if ((Xc <= CenterX) & (Yc <= CenterY)) { ac = 180 + Math.Abs(ac); }
                                else if ((Xc >= CenterX) & (Yc <= CenterY)) { ac = 360 - Math.Abs(ac); }
                            }
                            // ---坐标旋转angle度，然后再转换回polar坐标
                            double Xc_rotated, Yc_rotated;
                            Xc_rotated = CenterX + rc * Math.Cos(d2r * (ac + 1 * Angle));
                            Yc_rotated = CenterY + rc * Math.Sin(d2r * (ac + 1 * Angle));
                            // Same single wrap into [0, 360) as for arc start angles.
                            RotatedAngle = RotatedAngle - Angle;
                            if (RotatedAngle >= 360) { RotatedAngle = RotatedAngle - 360; }
                            if (RotatedAngle < 0) { RotatedAngle = RotatedAngle + 360; }

                            float diameter1 = (float)(Diameter1);//屏幕坐标
                            float diameter2 = (float)(Diameter2);//屏幕坐标
                            float xc = (float)(Xc_rotated);//屏幕坐标
                            float yc = (float)(Yc_rotated);//屏幕坐标
                            // Clears the transform left by the previous ellipse or text; without
                            // it, rotations and offsets would pile up from one object to the next.
                            graphics.ResetTransform();
                            // Rotating first and then appending the translation turns the ellipse
                            // about its own center and then moves that center to (xc, yc), which
                            // is why the ellipse is drawn around (0, 0) below.
                            graphics.RotateTransform((float)(-RotatedAngle));
                            graphics.TranslateTransform(xc, yc, MatrixOrder.Append);
                            // Diameter1 spans the local x axis and Diameter2 the local y axis
                            // before the tilt is applied.
                            graphics.DrawEllipse(pen, -diameter1 / 2, -diameter2 / 2, diameter1, diameter2);
                        }
                    }
                }
            }

            {
                // Text: the anchor is rotated about the pivot and the string is drawn with its
                // stored RotatedAngle.
                for (int b = 1; b <= Myglobals.TextObjectNumberE; b++)
                {
                    if ((f.TextObjectE[b].AtElevation == Myglobals.SelectedelevN))
                    {
                        if ((f.TextObjectE[b].Selected == 1) | (f.TextObjectE[b].Selected == 2))
                        {
                            is_draw = 1;
                            double Xc, Yc;
                            string Val;
                            double RotatedAngle;
                            Xc = f.TextObjectE[b].X2d;
                            Yc = f.TextObjectE[b].Y2d;
                            Val = f.TextObjectE[b].Val;
                            RotatedAngle = f.TextObjectE[b].RotatedAngle;

                            // ---坐标旋转angle度，先由polar坐标转换为相对标准坐标系的极坐标
                            double rc;
                            double ac;
                            rc = Math.Sqrt(Math.Pow(Xc - CenterX, 2) + Math.Pow(Yc - CenterY, 2));
                            ac = 0;
                            if (Xc == CenterX)
                            {
                                if (Yc > CenterY)
                                { ac = 90; }
                                else
                                { ac = -90; }
                            }
                            else
                            {
                                ac = Math.Atan(Math.Abs(Yc - CenterY) / Math.Abs(Xc - CenterX)) / d2r;
                                if ((Xc >= CenterX) & (Yc >= CenterY)) { ac = Math.Abs(ac); }
                                else if ((Xc <= CenterX) & (Yc >= CenterY)) { ac = 180 - Math.Abs(ac); }
                                else if ((Xc <= CenterX) & (Yc <= CenterY)) { ac = 180 + Math.Abs(ac); }
                                else if ((Xc >= CenterX) & (Yc <= CenterY)) { ac = 360 - Math.Abs(ac); }
                            }
                            // ---坐标旋转angle度，然后再转换回polar坐标
                            double Xc_rotated, Yc_rotated;
                            Xc_rotated = CenterX + rc * Math.Cos(d2r * (ac + 1 * Angle));
                            Yc_rotated = CenterY + rc * Math.Sin(d2r * (ac + 1 * Angle));

                            // The brush colour comes from the stored colour name through
                            // Color.FromName.
                            SolidBrush sb1 = new SolidBrush(Color.FromName(f.TextObjectE[b].Color));//设置字体颜色
                            // Size is in pixels (GraphicsUnit.Pixel below) and scaled by Zoomelev
                            // like the other sizes.
                            float fontSize = (float)((f.TextObjectE[b].Size) * Myglobals.Zoomelev);//设置字体大小
                            System.Drawing.Font font = new System.Drawing.Font(f.TextObjectE[b].FontName, fontSize, FontStyle.Regular, GraphicsUnit.Pixel);
                            float Xaems = (float)(Xc_rotated);//屏幕坐标
                            float Yams = (float)(Yc_rotated);//屏幕坐标
                            graphics.ResetTransform();
                            // Same rotate-then-translate pattern as for ellipses; the string's
                            // top-left corner sits at the rotated anchor and the text turns about
                            // that corner.
                            graphics.RotateTransform((float)(-RotatedAngle));
                            graphics.TranslateTransform(Xaems, Yams, MatrixOrder.Append);
                            graphics.DrawString(Val, font, sb1, 0, 0);
                        }
                    }
                }
            }
            // The text loop leaves its last transform in place; clearing it here lets dimension
            // lines be drawn in the plain rotated coordinates.
            graphics.ResetTransform();
            // ---绘制标注线
            {
                for (int b = 1; b <= Myglobals.DimensionObjectNumberE; b++)
                {
                    if ((f.DimensionObjectE[b].AtElevation == Myglobals.SelectedelevN))
                    {
                        if ((f.DimensionObjectE[b].Selected == 1) | (f.DimensionObjectE[b].Selected == 2))
                        {
                            // Only Type 0 dimensions are previewed; other types are passed over.
                            if ((f.DimensionObjectE[b].Type == 0))
                            {
                                is_draw = 1;
                                int LineN;
                                // Per-line arrays are sized LineNumber + 1 and filled from index
                                // 1, matching the 1-based storage.
                                double[] X1 = new double[(f.DimensionObjectE[b].LineNumber) + 1];
                                double[] Y1 = new double[(f.DimensionObjectE[b].LineNumber) + 1];
                                double[] X2 = new double[(f.DimensionObjectE[b].LineNumber) + 1];
                                double[] Y2 = new double[(f.DimensionObjectE[b].LineNumber) + 1];
                                double[] A0x = new double[(f.DimensionObjectE[b].LineNumber) + 1];
                                double[] A0y = new double[(f.DimensionObjectE[b].LineNumber) + 1];
                                double[] A0 = new double[(f.DimensionObjectE[b].LineNumber) + 1];
                                double[] A1 = new double[(f.DimensionObjectE[b].LineNumber) + 1];

                                double Val = f.DimensionObjectE[b].Val;
                                // The shown label is the value rounded to three decimals, so
                                // 12.34567 becomes 12.346.
                                double ValStr = Math.Round(f.DimensionObjectE[b].Val, 3);
                                LineN = f.DimensionObjectE[b].LineNumber;
                                for (int i = 1; i <= LineN; i++)
                                {
                                    X1[i] = f.DimensionObjectE[b].X12d[i];
                                    Y1[i] = f.DimensionObjectE[b].Y12d[i];
                                    X2[i] = f.DimensionObjectE[b].X22d[i];
                                    Y2[i] = f.DimensionObjectE[b].Y22d[i];
                                }
                                double X0, Y0;
                                X0 = f.DimensionObjectE[b].TextX2d; Y0 = f.DimensionObjectE[b].TextY2d;
                                double x1, y1;
                                x1 = 0; y1 = 0;
                                // For each line, j = 1 handles the start point and j = 2 the end
                                // point with the polar conversion used above; A0x and A0 take the
                                // start's radius and angle, A0y and A1 the end's.
                                for (int i = 1; i <= LineN; i++)
                                {
                                    for (int j = 1; j <= 2; j++)
                                    {
                                        if (j == 1)
                                        {
                                            x1 = X1[i]; y1 = Y1[i];
                                            A0x[i] = Math.Sqrt(Math.Pow(x1 - CenterX, 2) + Math.Pow(y1 - CenterY, 2));
                                        }
                                        if (j == 2)
                                        {
                                            x1 = X2[i]; y1 = Y2[i];
                                            A0y[i] = Math.Sqrt(Math.Pow(x1 - CenterX, 2) + Math.Pow(y1 - CenterY, 2));
                                        }

                                        double a1 = 0;
                                        if (x1 == CenterX)
                                        {
                                            if (y1 > CenterY)
                                            { a1 = 90; }
                                            else
                                            { a1 = -90; }
                                        }
                                        else
                                        {
                                            a1 = Math.Atan(Math.Abs(y1 - CenterY) / Math.Abs(x1 - CenterX)) / d2r;
                                            if ((x1 >= CenterX) & (y1 >= CenterY)) { a1 = Math.Abs(a1); }
                                            else if ((x1 <= CenterX) & (y1 >= CenterY)) { a1 = 180 - Math.Abs(a1); }
                                            else if ((x1 <= CenterX) & (y1 <= CenterY)) { a1 = 180 + Math.Abs(a1); }
                                            else if ((x1 >= CenterX) & (y1 <= CenterY)) { a1 = 360 - Math.Abs(a1); }
                                        }
                                        if (j == 1) A0[i] = a1;
                                        if (j == 2) A1[i] = a1;
                                    }
                                }
                                for (int i = 1; i <= LineN; i++)
                                {
                                    // Rotated ends overwrite X1, Y1, X2, Y2 in place, since only
                                    // the polar values are needed from here on.
                                    X1[i] = CenterX + A0x[i] * Math.Cos(d2r * (A0[i] + 1 * Angle));
                                    Y1[i] = CenterY + A0x[i] * Math.Sin(d2r * (A0[i] + 1 * Angle));
                                    X2[i] = CenterX + A0y[i] * Math.Cos(d2r * (A1[i] + 1 * Angle));
                                    Y2[i] = CenterY + A0y[i] * Math.Sin(d2r * (A1[i] + 1 * Angle));
                                }

                                float TextSize;
                                float FontSize;
                                TextSize = (float)(f.DimensionObjectE[b].TextSize);
                                FontSize = (float)(TextSize * Myglobals.Zoomelev);
                                // The label font is Tahoma in pixels, its size the stored TextSize
                                // times Zoomelev.
                                Font font1 = new Font("Tahoma", FontSize, FontStyle.Regular, GraphicsUnit.Pixel); ;
                                // MeasureText gives the label's size in whole pixels, which is
                                // used to center it.
                                Size size1 = System.Windows.Forms.TextRenderer.MeasureText(ValStr.ToString(), font1);
                                double S0, S1;
                                // Halves are taken on ints before becoming double, so an odd width
                                // of 45 gives 22, not 22.5.
                                S0 = size1.Width / 2;
                                S1 = size1.Height / 2;
                                // Centers the label on the midpoint between the start of the first
                                // line and the end of the second. This reads index 2, so it needs
                                // LineNumber of at least 2, and it replaces the TextX2d/TextY2d
                                // position read above. Example: ends at (100, 50) and (200, 50)
                                // with a 40 by 14 label give (130, 43).
                                X0 = (X1[1] + X2[2]) / 2 - S0;
                                Y0 = (Y1[1] + Y2[2]) / 2 - S1;

                                SolidBrush sb1 = new SolidBrush(Color.FromName(f.DimensionObjectE[b].Color));

                                string val1 = ValStr.ToString();

                                // Every line of the dimension is drawn with the shared pen, then
                                // the label once on top.
                                for (int LLL = 1; LLL <= f.DimensionObjectE[b].LineNumber; LLL++)
                                {
                                    graphics.DrawLine(pen, (float)(X1[LLL]), (float)(Y1[LLL]), (float)(X2[LLL]), (float)(Y2[LLL]));
                                }
                                graphics.DrawString(val1, font1, sb1, (float)X0, (float)(Y0));

                            }
                        }
                    }
                }
            }
            {
                // Elliptic arcs combine the ellipse tilt with the arc's start and sweep angles.
                for (int c = 1; c <= Myglobals.ArchEllipseObjectNumberE; c++)
                {
                    if ((f.ArchEllipseObjectE[c].AtElevation == Myglobals.SelectedelevN))
                    {
                        if ((f.ArchEllipseObjectE[c].Selected == 1) | (f.ArchEllipseObjectE[c].Selected == 2))
                        {
                            is_draw = 1;
                            double Xc, Yc;
                            double Diameter1, Diameter2;
                            double RotatedAngle;
                            double startAngle, sweepAngle;

                            Xc = f.ArchEllipseObjectE[c].X2d;
                            Yc = f.ArchEllipseObjectE[c].Y2d;
                            Diameter1 = f.ArchEllipseObjectE[c].Diameter1 * Myglobals.Zoomelev;
                            Diameter2 = f.ArchEllipseObjectE[c].Diameter2 * Myglobals.Zoomelev;
                            // Start and sweep are not shifted; the rotation is carried wholly by
                            // RotatedAngle, because the arc is drawn under the tilted transform
                            // and its angles apply in that local frame.
                            startAngle = f.ArchEllipseObjectE[c].Angle1;
                            sweepAngle = f.ArchEllipseObjectE[c].Angle2;
                            RotatedAngle = f.ArchEllipseObjectE[c].RotatedAngle;

                            // ---坐标旋转angle度，先由polar坐标转换为相对标准坐标系的极坐标
                            double rc;
                            double ac;
                            rc = Math.Sqrt(Math.Pow(Xc - CenterX, 2) + Math.Pow(Yc - CenterY, 2));
                            ac = 0;
                            if (Xc == CenterX)
                            {
                                if (Yc > CenterY)
                                { ac = 90; }
                                else
                                { ac = -90; }
                            }
                            else
                            {
                                ac = Math.Atan(Math.Abs(Yc - CenterY) / Math.Abs(Xc - CenterX)) / d2r;
                                if ((Xc >= CenterX) & (Yc >= CenterY)) { ac = Math.Abs(ac); }
                                else if ((Xc <= CenterX) & (Yc >= CenterY)) { ac = 180 - Math.Abs(ac); }
                                else if ((Xc <= CenterX) & (Yc <= CenterY)) { ac = 180 + Math.Abs(ac); }
                                else if ((Xc >= CenterX) & (Yc <= CenterY)) { ac = 360 - Math.Abs(ac); }
                            }
                            // ---坐标旋转angle度，然后再转换回polar坐标
                            double Xc_rotated, Yc_rotated;
                            Xc_rotated = CenterX + rc * Math.Cos(d2r * (ac + 1 * Angle));
                            Yc_rotated = CenterY + rc * Math.Sin(d2r * (ac + 1 * Angle));
                            // Same shift and single wrap as for plain ellipses.
                            RotatedAngle = RotatedAngle - Angle;
                            if (RotatedAngle >= 360) { RotatedAngle = RotatedAngle - 360; }
                            if (RotatedAngle < 0) { RotatedAngle = RotatedAngle + 360; }

                            float xc = (float)(Xc_rotated);//屏幕坐标
                            float yc = (float)(Yc_rotated);//屏幕坐标
                            float diameter1 = (float)(Diameter1);//屏幕坐标
                            float diameter2 = (float)(Diameter2);//屏幕坐标
                            graphics.ResetTransform();
                            graphics.RotateTransform(-(float)RotatedAngle);
                            graphics.TranslateTransform(xc, yc, MatrixOrder.Append);
                            // Local-frame arc: the bounding box is centered on (0, 0), the angles
                            // are negated as for circular arcs, and the transform then turns and
                            // moves it.
                            graphics.DrawArc(pen, -diameter1 / 2, -diameter2 / 2, diameter1, diameter2, (float)-startAngle, (float)-sweepAngle);
                        }
                    }
                }
            }
            // Clears the last elliptic arc's transform so region points are drawn untransformed.
            graphics.ResetTransform();

            {
                // Regions: every vertex is rotated about the pivot, then the polygon is filled
                // translucently and outlined.
                for (int d = 1; d <= Myglobals.RegionObjectNumberE; d++)
                {
                    if ((f.RegionObjectE[d].AtElevation == Myglobals.SelectedelevN))
                    {
                        if ((f.RegionObjectE[d].Selected == 1) | (f.RegionObjectE[d].Selected == 2))
                        {
                            is_draw = 1;
                            int PointNumbers;
                            PointNumbers = f.RegionObjectE[d].PointNumbers;
                            // Arrays are sized PointNumbers + 1 and used from index 1.
                            double[] X = new double[(PointNumbers) + 1];
                            double[] Y = new double[(PointNumbers) + 1];
                            int[] X1 = new int[(PointNumbers) + 1];
                            int[] Y1 = new int[(PointNumbers) + 1];
                            double[] r0 = new double[(PointNumbers) + 1];
                            double[] a0 = new double[(PointNumbers) + 1];
                            for (int t1 = 1; t1 <= PointNumbers; t1++)
                            {
                                X[t1] = f.RegionObjectE[d].X2d[t1];
                                Y[t1] = f.RegionObjectE[d].Y2d[t1];
                            }
                            double x1, y1;
                            x1 = 0; y1 = 0;
                            for (int i = 1; i <= PointNumbers; i++)
                            {
                                x1 = X[i]; y1 = Y[i];
                                // Same polar conversion per vertex; r0 and a0 keep radius and
                                // angle for the rebuild below.
                                r0[i] = Math.Sqrt(Math.Pow(x1 - CenterX, 2) + Math.Pow(y1 - CenterY, 2));
                                double a1 = 0;
                                if (x1 == CenterX)
                                {
                                    if (y1 > CenterY)
                                    { a1 = 90; }
                                    else
                                    { a1 = -90; }
                                }
                                else
                                {
                                    a1 = Math.Atan(Math.Abs(y1 - CenterY) / Math.Abs(x1 - CenterX)) / d2r;
                                    if ((x1 >= CenterX) & (y1 >= CenterY)) { a1 = Math.Abs(a1); }
                                    else if ((x1 <= CenterX) & (y1 >= CenterY)) { a1 = 180 - Math.Abs(a1); }
                                    else if ((x1 <= CenterX) & (y1 <= CenterY)) { a1 = 180 + Math.Abs(a1); }
                                    else if ((x1 >= CenterX) & (y1 <= CenterY)) { a1 = 360 - Math.Abs(a1); }
                                }
                                a0[i] = a1;
                            }
                            // Two extra slots, index 0 and index PointNumbers + 1, are filled
                            // below.
                            PointF[] points = new PointF[PointNumbers + 2];
                            for (int t1 = 1; t1 <= PointNumbers; t1++)
                            {
                                X[t1] = CenterX + r0[t1] * Math.Cos(d2r * (a0[t1] + 1 * Angle));
                                Y[t1] = CenterY + r0[t1] * Math.Sin(d2r * (a0[t1] + 1 * Angle));
                                points[t1].X = (float)(X[t1]);
                                points[t1].Y = (float)(Y[t1]);
                            }
                            // The first vertex is copied to slot 0 and to the end so the polygon
                            // starts and ends on it.
                            points[0].X = points[1].X;
                            points[0].Y = points[1].Y;
                            points[PointNumbers + 1].X = points[1].X;
                            points[PointNumbers + 1].Y = points[1].Y;

                            // Alpha 100 out of 255 gives a light gray fill that lets the drawing
                            // beneath show through.
                            int alpha = 100; // 设置透明度
                            Brush brush1 = new SolidBrush(Color.FromArgb(alpha, Color.FromName("LightGray")));
                            // FillPolygon uses the whole array, slot 0 included; because slots 0,
                            // 1 and the last hold the same point, the extra entries add no area.
                            graphics.FillPolygon(brush1, points);
                            // The outline is drawn edge by edge from index 1, and the last edge
                            // joins the final vertex back to the first.
                            for (int t1 = 1; t1 <= PointNumbers; t1++)
                            {
                                if (t1 != PointNumbers)
                                {
                                    graphics.DrawLine(pen, points[t1].X, points[t1].Y,
                                        points[t1 + 1].X, points[t1 + 1].Y);
                                }
                                else
                                {
                                    graphics.DrawLine(pen, points[t1].X, points[t1].Y,
                                        points[1].X, points[1].Y);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
