/*
 * Draws text and ellipse objects onto the plan and elevation images, and works out the screen
 * positions and grip points those drawings use. The Calculate methods turn each object's real
 * coordinates into screen coordinates in X2d/Y2d and, for ellipses, into four rotated axis-end
 * points. The Draw methods only read the stored X2d/Y2d, so the matching Calculate step has to run
 * first whenever the view changes. The text Draw methods also write back the measured box size and
 * the rotated corners. Plan drawing keeps objects whose Z is close to the selected story level,
 * and elevation drawing keeps objects whose AtElevation equals the selected elevation. Every
 * object array is read from index 1 up to its count, so slot 0 is never used.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using CsvHelper;
using CsvHelper.Configuration;
using System.Drawing.Drawing2D;
namespace MIBEZO
{
    partial class DROWcls
    {
        /// <summary>
        /// Short alias used for every object-array access in this file, so all the arrays are read
        /// from the same instance that F returns.
        /// </summary>
        private MainForm Main => F;

        /// <summary>
        /// Draws each plan text object at its stored screen anchor and writes its measured size and
        /// rotated corners back onto the object. Only X2d/Y2d are read as position, so those must
        /// already be current for the present zoom and pan.
        /// </summary>
        public void DrawTextObject2d()
        {
            // One Graphics object on the plan base image is shared by every text object in the
            // loop and disposed after the loop ends.
            Graphics g = Core.Model.GraphicDrawStyle.FromPlanImage(Classes.ViewHosting.ViewRenderTargets.PlanBaseOr(Main).Image);

            for (int i = 1; i <= Myglobals.TextObjectNumber; i++)
            {
                // A hidden layer skips the object before any level test, measuring or write-back,
                // so its stored Width, Height and corners keep their older values.
                bool visible = LayerObject.Visible[Main.TextObject[i].InLayer];
                if (visible == false) continue;

                // A text belongs to the current story when its Z differs from that story's level
                // by no more than tollerance. For example, level 3.00 and Z 3.02 give Lerror 0.02,
                // so the text is drawn only if tollerance is at least 0.02.
                double Lerror = Math.Abs(Main.TextObject[i].ZReal - levelValue[Myglobals.SelectedStory]);

                if (Lerror <= tollerance)
                {
                    SolidBrush objectBrush = Core.Model.GraphicDrawStyle.CreateFill(Main.TextObject[i].Color, Main.TextObject[i].InLayer);

                    // The font uses pixel units, so the on-screen text height scales directly with
                    // zoom. For example, Size 0.5 at Zoom2d 40 gives a 20 px font.
                    float fontHeight = (float)(Main.TextObject[i].Size * Myglobals.Zoom2d);
                    System.Drawing.Font fontObject = new System.Drawing.Font(Main.TextObject[i].FontName, fontHeight, FontStyle.Regular, GraphicsUnit.Pixel);
                    String strObject = Main.TextObject[i].Val.ToString();
                    // The string is measured with the same font it is drawn with, and
                    // Convert.ToInt32 rounds each float to the nearest integer. The size is stored
                    // on the object, and WidthHeight keeps the larger of the two sides.
                    int WidthObject = Convert.ToInt32(g.MeasureString(strObject, fontObject).Width);
                    int HeightObject = Convert.ToInt32(g.MeasureString(strObject, fontObject).Height);
                    Main.TextObject[i].Width = WidthObject;
                    Main.TextObject[i].Height = HeightObject;
                    Main.TextObject[i].WidthHeight = WidthObject;
                    if (HeightObject > WidthObject) Main.TextObject[i].WidthHeight = HeightObject;
                    float x2d = Main.TextObject[i].X2d;
                    float y2d = Main.TextObject[i].Y2d;
                    // The angle is negated because GDI+ rotates clockwise on a y-down screen. With
                    // the sign flipped, a positive RotatedAngle turns the text counterclockwise as
                    // it appears on screen.
                    float dRotAngle1 = (float)Main.TextObject[i].RotatedAngle * -1;
                    double xAngle1 = dRotAngle1 * Math.PI / 180;
                    float xDrawCenter = x2d;
                    float yDrawCenter = y2d;

                    //subPoint
                    Main.TextObject[i].X2dSub[1] = x2d;
                    Main.TextObject[i].Y2dSub[1] = y2d;
                    // The unrotated box corners are built clockwise from the anchor: 1 top-left
                    // (the anchor itself), 2 top-right, 3 bottom-right and 4 bottom-left.
                    Main.TextObject[i].X2dSub[2] = x2d + WidthObject;
                    Main.TextObject[i].Y2dSub[2] = y2d;
                    Main.TextObject[i].X2dSub[3] = x2d + WidthObject;
                    Main.TextObject[i].Y2dSub[3] = y2d + HeightObject;
                    Main.TextObject[i].X2dSub[4] = x2d;
                    Main.TextObject[i].Y2dSub[4] = y2d + HeightObject;
                    // Each corner is rotated about the anchor by the same angle RotateTransform
                    // uses below, so the stored corners lie on the drawn box. For example,
                    // RotatedAngle 90 moves corner 2 from (x2d + W, y2d) to (x2d, y2d − W), which
                    // is straight up from the anchor.
                    for (int j = 1; j <= 4; j++)
                    {
                        float dist1 = Main.TextObject[i].X2dSub[j] - xDrawCenter;
                        float dist2 = Main.TextObject[i].Y2dSub[j] - yDrawCenter;
                        float xDistanceR = (float)(dist1 * Math.Cos(-xAngle1) + dist2 * Math.Sin(-xAngle1));
                        float yDistanceR = (float)(dist1 * (-1) * Math.Sin(-xAngle1) + dist2 * Math.Cos(-xAngle1));
                        Main.TextObject[i].X2dSub[j] = xDistanceR + xDrawCenter;
                        Main.TextObject[i].Y2dSub[j] = yDistanceR + yDrawCenter;
                    }

                    // The reset clears the previous object's transform, which would otherwise add
                    // up from one object to the next. Rotating first and then appending the
                    // translation turns the text about its own anchor before moving it to (x2d,
                    // y2d).
                    g.ResetTransform(); // Restore graphics to identity state
                    g.RotateTransform(dRotAngle1);
                    g.TranslateTransform(x2d, y2d, MatrixOrder.Append);

                    // The highlight colour and box follow IsSelected, while the grip below checks
                    // Selected for the exact values 1 and 2.
                    bool isselectedObject = Core.Model.GraphicDrawStyle.IsSelected(Main.TextObject[i].Selected);
                    Brush brushObject = isselectedObject
                        ? new SolidBrush(Core.Model.GraphicDrawStyle.Selection)
                        : objectBrush;
                    // The text is drawn at the origin because the transform already places and
                    // rotates it at the anchor.
                    g.DrawString(Main.TextObject[i].Val, fontObject, brushObject, 0, 0);
                    if (isselectedObject)
                    {
                        Pen boxPen = Core.Model.GraphicDrawStyle.SelectionStroke(1.5f);
                        // The selection box is drawn in the same rotated space as the text, so it
                        // lines up with the corners stored in X2dSub/Y2dSub.
                        g.DrawRectangle(boxPen, 0, 0, WidthObject, HeightObject);
                        boxPen.Dispose();
                    }
                    // An anchor grip is drawn only while TahreekMaskat2d is 0. Selected 1 uses the
                    // Grip colour and Selected 2 uses GripActive. It is a fixed 6 px square
                    // centred on the anchor and does not scale with zoom.
                    if (Myglobals.TahreekMaskat2d == 0 && (Main.TextObject[i].Selected == 1))
                    {
                        Brush b = new SolidBrush(Classes.PlanView.PlanVisualStyle.Grip);
                        Pen p = new Pen(Color.Black, 1);
                        float size = 6f;
                        g.FillRectangle(b, 0 - size / 2, 0 - size / 2, size, size);
                        g.DrawRectangle(p, 0 - size / 2, 0 - size / 2, size, size);
                    }
                    if (Myglobals.TahreekMaskat2d == 0 && (Main.TextObject[i].Selected == 2))
                    {
                        Brush b = new SolidBrush(Classes.PlanView.PlanVisualStyle.GripActive);
                        Pen p = new Pen(Color.Black, 1);
                        float size = 6f;
                        g.FillRectangle(b, 0 - size / 2, 0 - size / 2, size, size);
                        g.DrawRectangle(p, 0 - size / 2, 0 - size / 2, size, size);
                    }
                }
            }
            // The Graphics object is disposed only after every text object has been drawn.
            g.Dispose();
        }
        /// <summary>
        /// Projects each elevation text's real XYZ into screen X2d/Y2d for the selected elevation
        /// view, and DrawTextObjectelev reads those values. Rotation, size and corners are worked
        /// out later, while drawing.
        /// </summary>
        public void CalculateTextObjectelev()
        {
            // The elevation text cache is asked to hold at least as many entries as there are
            // elevation texts.
            Core.Model.ElevViewportCache.Texts.EnsureCapacity(Myglobals.TextObjectNumberE);
            var PB = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
            var PY = Myglobals.elevPointY[Myglobals.Selectedelev, 1];

            for (int i = 1; i <= Myglobals.TextObjectNumberE; i++)
            {
                var X = Main.TextObjectE[i].XReal;
                var Y = Main.TextObjectE[i].YReal;
                var Z = Main.TextObjectE[i].ZReal;

                // The projection result is read from AmsDraw.Xdouble/Ydouble after the call and
                // not from a return value, so the call and the two reads below must stay together
                // and in this order.
                AmsDraw.getElevationPoint(X, Y, Z);

                Main.TextObjectE[i].X2d = (float)AmsDraw.Xdouble;
                Main.TextObjectE[i].Y2d = (float)AmsDraw.Ydouble;
            }
        }
        /// <summary>
        /// Does the same work as DrawTextObject2d for elevation texts, with two differences. It
        /// uses Zoomelev for the font size, and it keeps only texts placed on the selected
        /// elevation instead of testing a Z tolerance.
        /// </summary>
        public void DrawTextObjectelev()
        {
            Graphics g = Core.Model.GraphicDrawStyle.FromElevImage(Classes.ViewHosting.ViewRenderTargets.ElevBaseOr(Main).Image);

            for (int i = 1; i <= Myglobals.TextObjectNumberE; i++)
            {
                if (LayerObject.Visible[Main.TextObjectE[i].InLayer] == false) continue;
                // An elevation text is drawn only on the elevation it was placed at, so a matching
                // AtElevation is the whole visibility rule after the layer check.
                if (Main.TextObjectE[i].AtElevation != Myglobals.SelectedelevN) continue;

                SolidBrush brush = Core.Model.GraphicDrawStyle.CreateFill(Main.TextObjectE[i].Color, Main.TextObjectE[i].InLayer);

                // For example, Size 0.3 at Zoomelev 50 gives a 15 px font.
                float fontHeight = (float)(Main.TextObjectE[i].Size * Myglobals.Zoomelev);
                System.Drawing.Font font = new System.Drawing.Font(Main.TextObjectE[i].FontName, fontHeight, FontStyle.Regular, GraphicsUnit.Pixel);

                String labelText = Main.TextObjectE[i].Val.ToString();
                // The measured size is written back onto the object, and WidthHeight keeps the
                // larger side, in the same way as in the plan version.
                int Width = Convert.ToInt32(g.MeasureString(labelText, font).Width);
                int Height = Convert.ToInt32(g.MeasureString(labelText, font).Height);
                Main.TextObjectE[i].Width = Width;
                Main.TextObjectE[i].Height = Height;
                Main.TextObjectE[i].WidthHeight = Width;
                if (Height > Width) Main.TextObjectE[i].WidthHeight = Height;

                float x2d = Main.TextObjectE[i].X2d;
                float y2d = Main.TextObjectE[i].Y2d;
                float dRotAngle1 = (float)Main.TextObjectE[i].RotatedAngle * -1;
                double xAngle1 = dRotAngle1 * Math.PI / 180;
                float xDrawCenter = x2d;
                float yDrawCenter = y2d;

                // SubPoints
                Main.TextObjectE[i].X2dSub[1] = x2d;
                Main.TextObjectE[i].Y2dSub[1] = y2d; 
                Main.TextObjectE[i].X2dSub[2] = x2d + Width;
                Main.TextObjectE[i].Y2dSub[2] = y2d; 
                Main.TextObjectE[i].X2dSub[3] = x2d + Width;
                Main.TextObjectE[i].Y2dSub[3] = y2d + Height; 
                Main.TextObjectE[i].X2dSub[4] = x2d;
                Main.TextObjectE[i].Y2dSub[4] = y2d + Height;

                // The corners are rotated about the anchor with the same formula as in the plan
                // version, so they match the rotated box drawn below.
                for (int j = 1; j <= 4; j++)
                {
                    float distX = Main.TextObjectE[i].X2dSub[j] - xDrawCenter;
                    float distY = Main.TextObjectE[i].Y2dSub[j] - yDrawCenter;
                    float xDistanceR = (float)(distX * Math.Cos(-xAngle1) + distY * Math.Sin(-xAngle1));
                    float yDistanceR = (float)(distX * (-1) * Math.Sin(-xAngle1) + distY * Math.Cos(-xAngle1));
                    Main.TextObjectE[i].X2dSub[j] = xDistanceR + xDrawCenter;
                    Main.TextObjectE[i].Y2dSub[j] = yDistanceR + yDrawCenter;
                }

                // Reset, rotate, then append the translation, so each text turns about its own
                // anchor and no earlier transform carries over.
                g.ResetTransform();
                g.RotateTransform(dRotAngle1);
                g.TranslateTransform(x2d, y2d, MatrixOrder.Append);

                bool isSelectedObject = Core.Model.GraphicDrawStyle.IsSelected(Main.TextObjectE[i].Selected);
                Brush brushObject = isSelectedObject
                    ? new SolidBrush(Core.Model.GraphicDrawStyle.Selection)
                    : brush;
                // The text is drawn at the origin of the transformed space, so the anchor sits at
                // the text's top-left corner.
                g.DrawString(Main.TextObjectE[i].Val, font, brushObject, 0, 0);
                if (isSelectedObject)
                {
                    Pen boxPen = Core.Model.GraphicDrawStyle.SelectionStroke(1.5f);
                    g.DrawRectangle(boxPen, 0, 0, Width, Height);
                    boxPen.Dispose();
                }

                // Unlike the plan version, the elevation grips do not check TahreekMaskat2d. A
                // text with Selected 1 or 2 always gets its 6 px anchor grip.
                if (Main.TextObjectE[i].Selected == 1)
                {
                    Brush b = new SolidBrush(Classes.PlanView.PlanVisualStyle.Grip);
                    Pen p = new Pen(Color.Black, 1);
                    float size = 6f;
                    g.FillRectangle(b, 0 - size / 2, 0 - size / 2, size, size);
                    g.DrawRectangle(p, 0 - size / 2, 0 - size / 2, size, size);
                }
                if (Main.TextObjectE[i].Selected == 2)
                {
                    Brush b = new SolidBrush(Classes.PlanView.PlanVisualStyle.GripActive);
                    Pen p = new Pen(Color.Black, 1);
                    float size = 6f;
                    g.FillRectangle(b, 0 - size / 2, 0 - size / 2, size, size);
                    g.DrawRectangle(p, 0 - size / 2, 0 - size / 2, size, size);
                }
            }
            g.Dispose();
        }
        /// <summary>
        /// Computes each plan ellipse's screen centre and four grip points at the ends of its two
        /// axes, rotated by RotatedAngle. DrawEllipseObject2d reads these to draw the ellipse and
        /// its grips.
        /// </summary>
        public void CalculateEllipseObject2d()
        {
            Core.Model.PlanViewportCache.Ellipses.EnsureCapacity(Myglobals.EllipseObjectNumber);
            // i < count + 1 runs the same indices as i <= count, from 1 through
            // EllipseObjectNumber.
            for (int i = 1; i < Myglobals.EllipseObjectNumber + 1; i++)
            {               
                var x1 = Main.EllipseObject[i].XReal;
                var y1 = Main.EllipseObject[i].YReal;
                double dRotAngle1 = Main.EllipseObject[i].RotatedAngle;     
                double xAngle1 = dRotAngle1 * Math.PI / 180;                 
                // The diameters are scaled to pixels. For example, Diameter1 2.0 at Zoom2d 50
                // gives 100 px, which puts grip 1 fifty pixels from the centre.
                float Diameter1=(float)(Main.EllipseObject[i].Diameter1* Myglobals.Zoom2d);
                float Diameter2 = (float)(Main.EllipseObject[i].Diameter2 * Myglobals.Zoom2d);
                Main.EllipseObject[i].X2d = Core.Model.GraphicCurveMath.PlanToScreenX(x1);
                Main.EllipseObject[i].Y2d = Core.Model.GraphicCurveMath.PlanToScreenY(y1);
                float xDrawCenter = Main.EllipseObject[i].X2d;
                float yDrawCenter = Main.EllipseObject[i].Y2d;
                float xDistance;float yDistance;float xDistanceR;float yDistanceR;

                // Grip 1 is the +Diameter1/2 end of the first axis. The formula gives (r·cos a,
                // −r·sin a), which on a y-down screen is counterclockwise by a and matches
                // RotateTransform(−angle) in the draw method. At 90°, a 100 px Diameter1 puts grip
                // 1 at (cx, cy − 50).
                xDistance = Diameter1 / 2;
                yDistance = 0;
                xDistanceR = (float)(xDistance * Math.Cos(xAngle1) + yDistance * Math.Sin(xAngle1));
                yDistanceR = (float)(xDistance * (-1) * Math.Sin(xAngle1) + yDistance * Math.Cos(xAngle1));
                Main.EllipseObject[i].X2dsub[1] = xDistanceR+xDrawCenter;
                Main.EllipseObject[i].Y2dsub[1] = yDistanceR+yDrawCenter;
                // Grip 2 is the +Diameter2/2 end of the second axis, rotated the same way.
                xDistance = 0;
                yDistance = Diameter2 / 2;
                xDistanceR = (float)(xDistance * Math.Cos(xAngle1) + yDistance * Math.Sin(xAngle1));
                yDistanceR = (float)(xDistance * (-1) * Math.Sin(xAngle1) + yDistance * Math.Cos(xAngle1));
                Main.EllipseObject[i].X2dsub[2] = xDistanceR + xDrawCenter;
                Main.EllipseObject[i].Y2dsub[2] = yDistanceR + yDrawCenter;
                // Grip 3 is opposite grip 1, at the −Diameter1/2 end.
                xDistance = (-1) * Diameter1 / 2;
                yDistance = 0;
                xDistanceR = (float)(xDistance * Math.Cos(xAngle1) + yDistance * Math.Sin(xAngle1));
                yDistanceR = (float)(xDistance * (-1) * Math.Sin(xAngle1) + yDistance * Math.Cos(xAngle1));
                Main.EllipseObject[i].X2dsub[3] = xDistanceR + xDrawCenter;
                Main.EllipseObject[i].Y2dsub[3] = yDistanceR + yDrawCenter;
                // Grip 4 is opposite grip 2, at the −Diameter2/2 end. The four grips go round the
                // ellipse in the order 1, 2, 3, 4.
                xDistance = 0;
                yDistance =(-1)* Diameter2 / 2;
                xDistanceR = (float)(xDistance * Math.Cos(xAngle1) + yDistance * Math.Sin(xAngle1));
                yDistanceR = (float)(xDistance * (-1) * Math.Sin(xAngle1) + yDistance * Math.Cos(xAngle1));
                Main.EllipseObject[i].X2dsub[4] = xDistanceR + xDrawCenter;
                Main.EllipseObject[i].Y2dsub[4] = yDistanceR + yDrawCenter;
            }
        }

        /// <summary>
        /// Draws plan ellipses on the current story with their layer stroke, or with a selection
        /// stroke and grips when selected. It reads the centre and grip points stored by
        /// CalculateEllipseObject2d.
        /// </summary>
        public void DrawEllipseObject2d()
        {
            Graphics g = Core.Model.GraphicDrawStyle.FromPlanImage(Classes.ViewHosting.ViewRenderTargets.PlanBaseOr(Main).Image);
            SolidBrush b = new SolidBrush(Color.Black);

            for (int i = 1; i <= Myglobals.EllipseObjectNumber; i++)
            {
                if (LayerObject.Visible[Main.EllipseObject[i].InLayer]==false) continue;
                // Uses the same story test as the text objects: the Z difference from the selected
                // story level must be no more than tollerance.
                double Lerror = Math.Abs(Main.EllipseObject[i].ZReal - levelValue[Myglobals.SelectedStory]);

                if (Lerror <= tollerance)
                {
                    // The stroke comes from the object's colour, layer, width and style at the
                    // current zoom. Its width is also the lower bound for the selection stroke
                    // below.
                    Pen pen = Core.Model.GraphicDrawStyle.CreateStroke(Main.EllipseObject[i].Color,Main.EllipseObject[i].InLayer, Main.EllipseObject[i].Width, Main.EllipseObject[i].Style,Myglobals.Zoom2d);
                    
                    float x2d = Main.EllipseObject[i].X2d;
                    float y2d = Main.EllipseObject[i].Y2d;
                    double dRotAngle1 = Main.EllipseObject[i].RotatedAngle;                                   
                    double xAngle1 = dRotAngle1 * Math.PI / 180;
                    float Diameter1 = (float)(Main.EllipseObject[i].Diameter1*Myglobals.Zoom2d);
                    float Diameter2 = (float)(Main.EllipseObject[i].Diameter2 * Myglobals.Zoom2d);
                    // Selected values 1 and 2 both get the highlighted outline. Any other value
                    // takes the plain branch at the end.
                    if (Main.EllipseObject[i].Selected == 1 || Main.EllipseObject[i].Selected == 2)
                    {
                        // The selection stroke is never thinner than 1.5 and never thinner than
                        // the object's own stroke.
                        pen = Core.Model.GraphicDrawStyle.SelectionStroke(Math.Max(pen.Width, 1.5f));
                        g.ResetTransform(); // Restore graphics to identity state
                        // The ellipse turns by −RotatedAngle about the origin and is then moved to
                        // its centre. Drawing its bounding box centred on the origin keeps the
                        // rotation about the ellipse centre.
                        g.RotateTransform((float)(-dRotAngle1));
                        g.TranslateTransform(x2d, y2d,  MatrixOrder.Append);
                        g.DrawEllipse(pen, 0-Diameter1/2, 0-Diameter2/2, Diameter1, Diameter2);


                        // Grips are drawn only when every listed move, rotate, mirror, scale,
                        // extend, trim and offset flag is 0 and TahreekMaskat2d is 0.
                        if (Myglobals.TahreekMaskat2d == 0 && Myglobals.MoveElements == 0 && Myglobals.RotateElements == 0 && Myglobals.MirrorElements == 0 && Myglobals.ScaleElements == 0)
                        {
                            if (Myglobals.ToExtendFactor == 0 && Myglobals.ToTrimFactor == 0 && Myglobals.ToOffsetFactor == 0)
                            {
                                Color ColorSub1 = Classes.PlanView.PlanVisualStyle.Grip;
                                Color ColorSub2 = Classes.PlanView.PlanVisualStyle.GripActive;

                                Pen gripPen = new Pen(Color.Black, 1);
                                float dSized = (float)(4 * Myglobals.Zoom2d);
                                dSized = 6;
                                Brush brushsub = new SolidBrush(ColorSub1);
                                //Selected
                                if (Main.EllipseObject[i].Selected == 1)
                                {
                                    // The transform is reset because the stored grip points are
                                    // already rotated screen coordinates, so the grip squares stay
                                    // upright and axis-aligned.
                                    g.ResetTransform(); 
                                    g.FillRectangle(brushsub, x2d-dSized/2, y2d-dSized/2, dSized, dSized);
                                    g.DrawRectangle(gripPen, x2d-dSized/2, y2d-dSized / 2, dSized, dSized);

                                    // x2d/y2d are reused for each grip position. The Selected 2
                                    // block below still sees the centre, because it cannot run
                                    // when Selected is 1.
                                    for (int j=1;j<=4;j++)
                                    {
                                      
                                        x2d =Main.EllipseObject[i].X2dsub[j];
                                        y2d =Main.EllipseObject[i].Y2dsub[j];
                                        g.FillRectangle(brushsub, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        g.DrawRectangle(gripPen, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                    }

                               
                                }
                                if (Main.EllipseObject[i].Selected == 2)
                                {
                                    // AnyPoint 1 marks the centre grip as active, and it is drawn
                                    // in GripActive while the four axis grips use Grip.
                                    if (Main.EllipseObject[i].AnyPoint == 1)
                                    {
                                        brushsub = new SolidBrush(ColorSub2);
                                        g.ResetTransform(); 
                                        g.FillRectangle(brushsub, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        g.DrawRectangle(gripPen, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        brushsub = new SolidBrush(ColorSub1);
                                        for (int j = 1; j <= 4; j++)
                                        {

                                            x2d = Main.EllipseObject[i].X2dsub[j];
                                            y2d = Main.EllipseObject[i].Y2dsub[j];
                                            g.FillRectangle(brushsub, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                            g.DrawRectangle(gripPen, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        }
                                    }
                                    else
                                    { 
                                        brushsub = new SolidBrush(ColorSub1);
                                        g.ResetTransform(); 
                                        g.FillRectangle(brushsub, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        g.DrawRectangle(gripPen, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        // Here AnyPoint j + 1 marks axis grip j as active. For
                                        // example, AnyPoint 3 highlights grip 2, the +Diameter2/2
                                        // end. A value matching no grip, such as 0, leaves every
                                        // grip in the plain colour.
                                        for (int j = 1; j <= 4; j++)
                                        {
                                            brushsub = new SolidBrush(ColorSub1);
                                            if(Main.EllipseObject[i].AnyPoint == j+1) brushsub = new SolidBrush(ColorSub2);
                                            x2d = Main.EllipseObject[i].X2dsub[j];
                                            y2d = Main.EllipseObject[i].Y2dsub[j];
                                            g.FillRectangle(brushsub, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                            g.DrawRectangle(gripPen, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        }
                                    }


                                }
                            }
                        }
                    }
                    else
                    {
                        // An unselected ellipse uses the same rotate-then-translate placement,
                        // with its layer stroke.
                        g.ResetTransform(); // Restore graphics to identity state
                        g.RotateTransform((float)(-dRotAngle1));
                        g.TranslateTransform(x2d, y2d, MatrixOrder.Append);
                        g.DrawEllipse(pen, 0 - Diameter1 / 2, 0 - Diameter2 / 2, Diameter1, Diameter2);
                    }
                }
            }
            // The transform is reset and the Graphics object disposed once all ellipses have been
            // drawn.
            g.ResetTransform();
            g.Dispose();          
        }
        /// <summary>
        /// Does the same work as CalculateEllipseObject2d for elevation ellipses. The centre comes
        /// from AmsDraw's projection, and the diameters are scaled by Zoomelev.
        /// </summary>
        public void CalculateEllipseObjectelev()
        {
            Core.Model.ElevViewportCache.Ellipses.EnsureCapacity(Myglobals.EllipseObjectNumberE);
            var PB = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
            var PY = Myglobals.elevPointY[Myglobals.Selectedelev, 1];

            for (int i = 1; i <= Myglobals.EllipseObjectNumberE; i++)
            {
                var X1 = Main.EllipseObjectE[i].XReal;
                var Y1 = Main.EllipseObjectE[i].YReal;
                var Z1 = Main.EllipseObjectE[i].ZReal;

                // The projected centre is read from AmsDraw.Xdouble/Ydouble right after the call,
                // so nothing may run between the call and these reads.
                AmsDraw.getElevationPoint(X1, Y1, Z1);

                Main.EllipseObjectE[i].X2d = (float)AmsDraw.Xdouble;
                Main.EllipseObjectE[i].Y2d = (float)AmsDraw.Ydouble;

                double dRotAngle1 = Main.EllipseObjectE[i].RotatedAngle;
                double xAngle1 = dRotAngle1 * Math.PI / 180;
                // For example, Diameter1 1.2 at Zoomelev 50 gives 60 px, so grips 1 and 3 sit 30
                // px either side of the centre.
                float Diameter1 = (float)(Main.EllipseObjectE[i].Diameter1 * Myglobals.Zoomelev);
                float Diameter2 = (float)(Main.EllipseObjectE[i].Diameter2 * Myglobals.Zoomelev);
                
                float xDrawCenter = Main.EllipseObjectE[i].X2d;
                float yDrawCenter = Main.EllipseObjectE[i].Y2d;
                float xDistance; float yDistance; float xDistanceR; float yDistanceR;

                // The four axis-end grips use the same rotation and numbering as in the plan
                // version, so the elevation draw code can show them the same way.
                xDistance = Diameter1 / 2;
                yDistance = 0;
                xDistanceR = (float)(xDistance * Math.Cos(xAngle1) + yDistance * Math.Sin(xAngle1));
                yDistanceR = (float)(xDistance * (-1) * Math.Sin(xAngle1) + yDistance * Math.Cos(xAngle1));
                Main.EllipseObjectE[i].X2dsub[1] = xDistanceR + xDrawCenter;
                Main.EllipseObjectE[i].Y2dsub[1] = yDistanceR + yDrawCenter;

                xDistance = 0;
                yDistance = Diameter2 / 2;
                xDistanceR = (float)(xDistance * Math.Cos(xAngle1) + yDistance * Math.Sin(xAngle1));
                yDistanceR = (float)(xDistance * (-1) * Math.Sin(xAngle1) + yDistance * Math.Cos(xAngle1));
                Main.EllipseObjectE[i].X2dsub[2] = xDistanceR + xDrawCenter;
                Main.EllipseObjectE[i].Y2dsub[2] = yDistanceR + yDrawCenter;

                xDistance = (-1) * Diameter1 / 2;
                yDistance = 0;
                xDistanceR = (float)(xDistance * Math.Cos(xAngle1) + yDistance * Math.Sin(xAngle1));
                yDistanceR = (float)(xDistance * (-1) * Math.Sin(xAngle1) + yDistance * Math.Cos(xAngle1));
                Main.EllipseObjectE[i].X2dsub[3] = xDistanceR + xDrawCenter;
                Main.EllipseObjectE[i].Y2dsub[3] = yDistanceR + yDrawCenter;

                xDistance = 0;
                yDistance = (-1) * Diameter2 / 2;
                xDistanceR = (float)(xDistance * Math.Cos(xAngle1) + yDistance * Math.Sin(xAngle1));
                yDistanceR = (float)(xDistance * (-1) * Math.Sin(xAngle1) + yDistance * Math.Cos(xAngle1));
                Main.EllipseObjectE[i].X2dsub[4] = xDistanceR + xDrawCenter;
                Main.EllipseObjectE[i].Y2dsub[4] = yDistanceR + yDrawCenter;
            }
        }

        /// <summary>
        /// Draws elevation ellipses that sit on the selected elevation. The outline, selection
        /// stroke and grip rules are the same as in DrawEllipseObject2d, except that
        /// TahreekMaskat2d is not checked.
        /// </summary>
        public void DrawEllipseObjectelev()
        {
            Graphics g = Core.Model.GraphicDrawStyle.FromElevImage(Classes.ViewHosting.ViewRenderTargets.ElevBaseOr(Main).Image);
            SolidBrush b = new SolidBrush(Color.Black);

            for (int i = 1; i <= Myglobals.EllipseObjectNumberE; i++)
            {
                if (LayerObject.Visible[Main.EllipseObjectE[i].InLayer] == false) continue;

                // An ellipse matches the view only when its AtElevation equals SelectedelevN. No Z
                // tolerance is used here.
                if (Main.EllipseObjectE[i].AtElevation == Myglobals.SelectedelevN)
                {
                    Pen pen = Core.Model.GraphicDrawStyle.CreateStroke(Main.EllipseObjectE[i].Color, Main.EllipseObjectE[i].InLayer, Main.EllipseObjectE[i].Width, Main.EllipseObjectE[i].Style, Myglobals.Zoomelev);

                    float x2d = Main.EllipseObjectE[i].X2d;
                    float y2d = Main.EllipseObjectE[i].Y2d;
                    double dRotAngle1 = Main.EllipseObjectE[i].RotatedAngle;
                    double xAngle1 = dRotAngle1 * Math.PI / 180;
                    float Diameter1 = (float)(Main.EllipseObjectE[i].Diameter1 * Myglobals.Zoomelev);
                    float Diameter2 = (float)(Main.EllipseObjectE[i].Diameter2 * Myglobals.Zoomelev);
                    if (Main.EllipseObjectE[i].Selected == 1 || Main.EllipseObjectE[i].Selected == 2)
                    {
                        // As in the plan view, the selection outline is at least 1.5 wide and
                        // never thinner than the object's own stroke.
                        pen = Core.Model.GraphicDrawStyle.SelectionStroke(Math.Max(pen.Width, 1.5f));
                        g.ResetTransform();
                        g.RotateTransform((float)(-dRotAngle1));
                        g.TranslateTransform(x2d, y2d, MatrixOrder.Append);
                        g.DrawEllipse(pen, 0 - Diameter1 / 2, 0 - Diameter2 / 2, Diameter1, Diameter2);

                        // The elevation grips depend only on the edit-mode flags, so
                        // TahreekMaskat2d does not hide them here.
                        if (Myglobals.MoveElements == 0 && Myglobals.RotateElements == 0 && Myglobals.MirrorElements == 0 && Myglobals.ScaleElements == 0)
                        {
                            if (Myglobals.ToExtendFactor == 0 && Myglobals.ToTrimFactor == 0 && Myglobals.ToOffsetFactor == 0)
                            {
                                Color ColorSub1 = Classes.PlanView.PlanVisualStyle.Grip;
                                Color ColorSub2 = Classes.PlanView.PlanVisualStyle.GripActive;

                                Pen gripPen = new Pen(Color.Black, 1);
                                float dSized = (float)(4 * Myglobals.Zoomelev);
                                dSized = 6;
                                Brush brushsub = new SolidBrush(ColorSub1);
                                //Selected
                                if (Main.EllipseObjectE[i].Selected == 1)
                                {
                                    // The transform is cleared because X2dsub/Y2dsub already hold
                                    // rotated screen points. The centre grip is drawn first, and
                                    // then the four axis grips.
                                    g.ResetTransform();
                                    g.FillRectangle(brushsub, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                    g.DrawRectangle(gripPen, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);

                                    for (int j = 1; j <= 4; j++)
                                    {
                                        x2d = Main.EllipseObjectE[i].X2dsub[j];
                                        y2d = Main.EllipseObjectE[i].Y2dsub[j];
                                        g.FillRectangle(brushsub, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        g.DrawRectangle(gripPen, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                    }
                                }
                                if (Main.EllipseObjectE[i].Selected == 2)
                                {
                                    // AnyPoint 1 highlights the centre grip, and AnyPoint 2 to 5
                                    // highlight axis grips 1 to 4 in the branch below.
                                    if (Main.EllipseObjectE[i].AnyPoint == 1)
                                    {
                                        brushsub = new SolidBrush(ColorSub2);
                                        g.ResetTransform();
                                        g.FillRectangle(brushsub, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        g.DrawRectangle(gripPen, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        brushsub = new SolidBrush(ColorSub1);
                                        for (int j = 1; j <= 4; j++)
                                        {
                                            x2d = Main.EllipseObjectE[i].X2dsub[j];
                                            y2d = Main.EllipseObjectE[i].Y2dsub[j];
                                            g.FillRectangle(brushsub, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                            g.DrawRectangle(gripPen, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        }
                                    }
                                    else
                                    {
                                        brushsub = new SolidBrush(ColorSub1);
                                        g.ResetTransform();
                                        g.FillRectangle(brushsub, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        g.DrawRectangle(gripPen, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        for (int j = 1; j <= 4; j++)
                                        {
                                            brushsub = new SolidBrush(ColorSub1);
                                            // The brush is set back to Grip on each pass, so only
                                            // the one grip whose index plus one equals AnyPoint
                                            // gets GripActive.
                                            if (Main.EllipseObjectE[i].AnyPoint == j + 1) brushsub = new SolidBrush(ColorSub2);
                                            x2d = Main.EllipseObjectE[i].X2dsub[j];
                                            y2d = Main.EllipseObjectE[i].Y2dsub[j];
                                            g.FillRectangle(brushsub, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                            g.DrawRectangle(gripPen, x2d - dSized / 2, y2d - dSized / 2, dSized, dSized);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // An unselected ellipse is drawn with its layer stroke, rotated about its
                        // centre the same way as the selected outline.
                        g.ResetTransform();
                        g.RotateTransform((float)(-dRotAngle1));
                        g.TranslateTransform(x2d, y2d, MatrixOrder.Append);
                        g.DrawEllipse(pen, 0 - Diameter1 / 2, 0 - Diameter2 / 2, Diameter1, Diameter2);
                    }
                }
            }
            // The transform is reset before the shared Graphics object is disposed.
            g.ResetTransform();
            g.Dispose();
        }


        /// <summary>
        /// Converts each arch ellipse's centre and its two defining points from plan coordinates to
        /// screen coordinates. Unlike the other ellipse methods, it computes no rotation and no
        /// grip points.
        /// </summary>
        public void CalculateArchEllipseObject2d()
        {
            Core.Model.PlanViewportCache.ArchEllipses.EnsureCapacity(Myglobals.ArchEllipseObjectNumber);
            for (int i = 1; i < Myglobals.ArchEllipseObjectNumber + 1; i++)
            {
                Main.ArchEllipseObject[i].X2d = Core.Model.GraphicCurveMath.PlanToScreenX(Main.ArchEllipseObject[i].XReal);
                Main.ArchEllipseObject[i].Y2d = Core.Model.GraphicCurveMath.PlanToScreenY(Main.ArchEllipseObject[i].YReal);
                Main.ArchEllipseObject[i].Point1X2d = Core.Model.GraphicCurveMath.PlanToScreenX(Main.ArchEllipseObject[i].Point1XReal);
                Main.ArchEllipseObject[i].Point1Y2d = Core.Model.GraphicCurveMath.PlanToScreenY(Main.ArchEllipseObject[i].Point1YReal);
                Main.ArchEllipseObject[i].Point2X2d = Core.Model.GraphicCurveMath.PlanToScreenX(Main.ArchEllipseObject[i].Point2XReal);
                Main.ArchEllipseObject[i].Point2Y2d = Core.Model.GraphicCurveMath.PlanToScreenY(Main.ArchEllipseObject[i].Point2YReal);
            }
        }
    }
}
