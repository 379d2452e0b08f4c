/*
 * Draws the reinforcement plan for the selected story onto the plan image, and computes screen, 3D
 * and elevation coordinates for arch, wall and roof surfaces. DrowBarsShapes2D reads precomputed
 * 2D coordinates from the F shape and bar arrays and paints them in a fixed order: section
 * outlines with hatched fills, then tie lines, circular ties, selected line bars and point bars,
 * so later layers sit on top. The Calculate methods fill shared 2D, 3D and elevation arrays from
 * real coordinates using Myglobals.startX2d, startY2d and Zoom2d or the AmsDraw projection
 * helpers. All arrays are read from index 1, and the drawing method expects the 2D coordinates to
 * have been computed before it runs.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Paints every shape group with one Graphics object. Each shape gets a pen chosen by its
        /// selection flag, then an outline, then a hatched fill, then a small blue cross at its
        /// center. The rectangle shapes and the rect, line and point bars are drawn only when their
        /// Z value is within tollerance of the selected story's level.
        /// </summary>
        private void DrowBarsShapes2D()
        {
            // Nothing is drawn while either global flag is nonzero. The single & evaluates both
            // comparisons, but the result is the same as with &&.
            if (Myglobals.DrawDiagram == 0 & Myglobals.TahreekMaskat2d == 0)
            {
                Graphics g;
                // All drawing goes to the image returned by ViewRenderTargets.PlanBaseOr(F), with
                // the styling that PlanVisualStyle.FromPlanImage applies.
                g = PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
                Font DimFont = new Font("Tahoma", 14, FontStyle.Bold, GraphicsUnit.Pixel);
                SolidBrush MyBrush = new SolidBrush(Color.Black);
                Pen MyPen = new Pen(Color.LightGray, 1);

                float X1Rec = 0;
                float Y1Rec = 0;
                float X2Rec = 0;
                float Y2Rec = 0;

                // Rectangle shapes are stored as four edges, indices 1 to 4, in EDX12D/EDY12D
                // (start) and EDX22D/EDY22D (end).
                for (int I = 1; I <= Myglobals.RecShapeNumber; I++)
                {
                    // A shape is kept only when its CenterZ is within tollerance of the selected
                    // story. For example, with level 3.0 and tollerance 0.01, a CenterZ of 3.005
                    // is drawn and 3.02 is skipped.
                    if (Math.Abs(F.RecShapeG[I].CenterZ - levelValue[Myglobals.SelectedStory]) <= tollerance)
                    {
                        // Slots 1 to 4 receive the start point of each edge, slot 5 repeats point
                        // 1 to close the ring, and slot 0 is also set to point 1. This gives
                        // FillPolygon six points, all of them on the outline.
                        PointF[] RecPoint = new PointF[6];
                        MyPen = new Pen(Color.Black, 1);
                        // Each edge has its own selection flag, so a single side can be shown as
                        // navy, 2 px wide and dashed while the other sides stay black, 1 px.
                        if (F.RecShapeG[I].EDSelected[1] == 1)
                        {
                            MyPen = new Pen(Color.Navy, 2);
                            MyPen.DashPattern = new float[] { 5, 3, 5, 3 };
                        }
                        X1Rec = F.RecShapeG[I].EDX12D[1];
                        Y1Rec = F.RecShapeG[I].EDY12D[1];
                        X2Rec = F.RecShapeG[I].EDX22D[1];
                        Y2Rec = F.RecShapeG[I].EDY22D[1];
                        g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                        RecPoint[1].X = X1Rec;
                        RecPoint[1].Y = Y1Rec;
                        MyPen = new Pen(Color.Black, 1);
                        if (F.RecShapeG[I].EDSelected[2] == 1)
                        {
                            MyPen = new Pen(Color.Navy, 2);
                            MyPen.DashPattern = new float[] { 5, 3, 5, 3 };
                        }

                        X1Rec = F.RecShapeG[I].EDX12D[2];
                        Y1Rec = F.RecShapeG[I].EDY12D[2];
                        X2Rec = F.RecShapeG[I].EDX22D[2];
                        Y2Rec = F.RecShapeG[I].EDY22D[2];
                        g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                        RecPoint[2].X = X1Rec;
                        RecPoint[2].Y = Y1Rec;
                        MyPen = new Pen(Color.Black, 1);
                        if (F.RecShapeG[I].EDSelected[3] == 1)
                        {
                            MyPen = new Pen(Color.Navy, 2);
                            MyPen.DashPattern = new float[] { 5, 3, 5, 3 };
                        }

                        X1Rec = F.RecShapeG[I].EDX12D[3];
                        Y1Rec = F.RecShapeG[I].EDY12D[3];
                        X2Rec = F.RecShapeG[I].EDX22D[3];
                        Y2Rec = F.RecShapeG[I].EDY22D[3];
                        g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                        RecPoint[3].X = X1Rec;
                        RecPoint[3].Y = Y1Rec;

                        MyPen = new Pen(Color.Black, 1);
                        if (F.RecShapeG[I].EDSelected[4] == 1)
                        {
                            MyPen = new Pen(Color.Navy, 2);
                            MyPen.DashPattern = new float[] { 5, 3, 5, 3 };
                        }
                        X1Rec = F.RecShapeG[I].EDX12D[4];
                        Y1Rec = F.RecShapeG[I].EDY12D[4];
                        X2Rec = F.RecShapeG[I].EDX22D[4];
                        Y2Rec = F.RecShapeG[I].EDY22D[4];
                        g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                        RecPoint[4].X = X1Rec;
                        RecPoint[4].Y = Y1Rec;
                        // The start of edge 1 is copied to close the polygon. The fill outline is
                        // built only from edge start points, so it follows the drawn edges only if
                        // each edge ends where the next one begins.
                        RecPoint[5].X = RecPoint[1].X;
                        RecPoint[5].Y = RecPoint[1].Y;
                        RecPoint[0] = RecPoint[1];

                        // A 25% gray hatch over white at alpha 30 lets lines drawn earlier on the
                        // image show through the fill.
                        HatchBrush hatchBrush = new HatchBrush(
                                           HatchStyle.Percent25,
                                           Color.Gray, Color.FromArgb(30,Color.White));
                        g.FillPolygon(hatchBrush, RecPoint);



                        float Scale = F.RecShapeG[I].Scale;
                        //meshands in 2d
                        MyPen = new Pen(Color.Blue, 1);
                        // The half-length of the center cross is 0.03 * Zoom2d * Scale. With
                        // Zoom2d = 100 and Scale = 1, that is 3 px each way, so each arm is 6 px
                        // long.
                        X1Rec = (float)(F.RecShapeG[I].CenterX2D + 0.03 * Myglobals.Zoom2d * Scale);
                        Y1Rec = F.RecShapeG[I].CenterY2D;
                        X2Rec = (float)(F.RecShapeG[I].CenterX2D - 0.03 * Myglobals.Zoom2d * Scale);
                        Y2Rec = Y1Rec;
                        g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                        X1Rec = F.RecShapeG[I].CenterX2D;
                        Y1Rec = (float)(F.RecShapeG[I].CenterY2D + 0.03 * Myglobals.Zoom2d * Scale);
                        X2Rec = X1Rec;
                        Y2Rec = (float)(F.RecShapeG[I].CenterY2D - 0.03 * Myglobals.Zoom2d * Scale);
                        g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                    }
                }
                //mokavem2d
                for (int i = 1; i <= Myglobals.CircleShapeNumber; i++)
                {
                    // Slots 1 to 32 hold the 32 outline vertices, and slot 33 and slot 0 repeat
                    // vertex 1. The array therefore needs 34 entries.
                    PointF[] PointArray = new PointF[34];
                    double Diameter = F.CircleShapeG[i].Diameter;
                    MyPen = new Pen(Color.Black, 1);
                    if (F.CircleShapeG[i].Selected == 1)
                    {
                        // Selected circles use a thicker, denser dash than the other shapes: 3 px
                        // wide with a 2/1 pattern.
                        MyPen = new Pen(Color.Navy, 3);
                        MyPen.DashPattern = new float[] { 2, 1, 2, 1 };
                    }
                    // Draws segments 1→2 through 31→32 and records each start vertex. The closing
                    // segment 32→1 is drawn after the loop. This loop has no level test, so every
                    // circle shape up to CircleShapeNumber is drawn.
                    for (int j = 1; j < 32; j++)
                    {
                        X1Rec = F.CircleShapeG[i].PointX2D[j];
                        Y1Rec = F.CircleShapeG[i].PointY2D[j];
                        X2Rec = F.CircleShapeG[i].PointX2D[j + 1];
                        Y2Rec = F.CircleShapeG[i].PointY2D[j + 1];
                        g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                        PointArray[j].X = X1Rec;
                        PointArray[j].Y = Y1Rec;
                    }
                    // Closes the 32-gon by joining the last vertex back to vertex 1.
                    X1Rec = F.CircleShapeG[i].PointX2D[32];
                    Y1Rec = F.CircleShapeG[i].PointY2D[32];
                    X2Rec = F.CircleShapeG[i].PointX2D[1];
                    Y2Rec = F.CircleShapeG[i].PointY2D[1];
                    g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                    PointArray[32].X = X1Rec;
                    PointArray[32].Y = Y1Rec;

                    // X2Rec/Y2Rec still hold vertex 1 from the closing segment, so slot 33 repeats
                    // the first vertex.
                    PointArray[33].X = X2Rec;
                    PointArray[33].Y = Y2Rec;
                    PointArray[0] = PointArray[1];

                    HatchBrush hatchBrush = new HatchBrush(
                                          HatchStyle.Percent25,
                                          Color.Gray, Color.FromArgb(30, Color.White));
                    g.FillPolygon(hatchBrush, PointArray);

                    float Scale = F.CircleShapeG[i].Scale;
                    //meshands in 2d
                    MyPen = new Pen(Color.Blue, 1);
                    X1Rec = (float)(F.CircleShapeG[i].CenterX2D + 0.03 * Myglobals.Zoom2d * Scale);
                    Y1Rec = F.CircleShapeG[i].CenterY2D;
                    X2Rec = Convert.ToInt32(F.CircleShapeG[i].CenterX2D - 0.03 * Myglobals.Zoom2d * Scale);
                    Y2Rec = Y1Rec;
                    g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                    X1Rec = F.CircleShapeG[i].CenterX2D;
                    Y1Rec = (float)(F.CircleShapeG[i].CenterY2D + 0.03 * Myglobals.Zoom2d * Scale);
                    X2Rec = X1Rec;
                    Y2Rec = (float)(F.CircleShapeG[i].CenterY2D - 0.03 * Myglobals.Zoom2d * Scale);
                    g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                }

                //TEE
                for (int i = 1; i <= Myglobals.TeeShapeNumber; i++)
                {
                    // Tee shapes have 8 vertices. Slots 1 to 8 hold them, and slots 9 and 0 repeat
                    // vertex 1, giving 10 entries.
                    PointF[] PointArray = new PointF[10];
                    MyPen = new Pen(Color.Black, 1);
                    if (F.TeeShapeG[i].Selected == 1)
                    {
                        MyPen = new Pen(Color.Navy, 2);
                        MyPen.DashPattern = new float[] { 5, 3, 5, 3 };
                    }
                    // Iterations 1 to 7 join vertex j to j+1, and iteration 8 joins vertex 8 back
                    // to vertex 1. The two ifs set the coordinates before each DrawLine.
                    for (int j = 1; j < 9; j++)
                    {
                        if (j < 8)
                        {
                            X1Rec = F.TeeShapeG[i].PointX2D[j];
                            Y1Rec = F.TeeShapeG[i].PointY2D[j];
                            X2Rec = F.TeeShapeG[i].PointX2D[j + 1];
                            Y2Rec = F.TeeShapeG[i].PointY2D[j + 1];
                        }
                        if (j == 8)
                        {
                            X1Rec = F.TeeShapeG[i].PointX2D[8];
                            Y1Rec = F.TeeShapeG[i].PointY2D[8];
                            X2Rec = F.TeeShapeG[i].PointX2D[1];
                            Y2Rec = F.TeeShapeG[i].PointY2D[1];
                        }
                        g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                        PointArray[j].X = X1Rec;
                        PointArray[j].Y = Y1Rec;
                    }
                    PointArray[9].X = PointArray[1].X;
                    PointArray[9].Y = PointArray[1].Y;
                    PointArray[0] = PointArray[1];

                    HatchBrush hatchBrush = new HatchBrush(
                                          HatchStyle.Percent25,
                                          Color.Gray, Color.FromArgb(30, Color.White));
                    g.FillPolygon(hatchBrush, PointArray);

                    //meshands in 2d
                    MyPen = new Pen(Color.Blue, 1);
                    // The cross for Tee shapes omits Scale, so its half-length is just 0.03 *
                    // Zoom2d. For example, 3 px at Zoom2d = 100.
                    X1Rec = (float)(F.TeeShapeG[i].CenterX2D + 0.03 * Myglobals.Zoom2d);
                    Y1Rec = F.TeeShapeG[i].CenterY2D;
                    X2Rec = (float)(F.TeeShapeG[i].CenterX2D - 0.03 * Myglobals.Zoom2d);
                    Y2Rec = Y1Rec;
                    g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                    X1Rec = F.TeeShapeG[i].CenterX2D;
                    Y1Rec = (float)(F.TeeShapeG[i].CenterY2D + 0.03 * Myglobals.Zoom2d);
                    X2Rec = X1Rec;
                    Y2Rec = (float)(F.TeeShapeG[i].CenterY2D - 0.03 * Myglobals.Zoom2d);
                    g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                }

                //FLANGED WALL
                for (int i = 1; i <= Myglobals.FlangedWallShapeNumber; i++)
                {
                    // Flanged walls have 12 vertices. Slots 1 to 12 hold them, and slots 13 and 0
                    // repeat vertex 1, giving 14 entries.
                    PointF[] PointArray = new PointF[14];
                    MyPen = new Pen(Color.Black, 1);
                    if (F.FlangedWallShapeG[i].Selected == 1)
                    {
                        MyPen = new Pen(Color.Navy, 2);
                        MyPen.DashPattern = new float[] { 5, 3, 5, 3 };
                    }
                    // Iterations 1 to 11 join consecutive vertices, and iteration 12 closes vertex
                    // 12 back to vertex 1.
                    for (int j = 1; j < 13; j++)
                    {
                        if (j < 12)
                        {
                            X1Rec = F.FlangedWallShapeG[i].PointX2D[j];
                            Y1Rec = F.FlangedWallShapeG[i].PointY2D[j];
                            X2Rec = F.FlangedWallShapeG[i].PointX2D[j + 1];
                            Y2Rec = F.FlangedWallShapeG[i].PointY2D[j + 1];
                        }
                        if (j == 12)
                        {
                            X1Rec = F.FlangedWallShapeG[i].PointX2D[12];
                            Y1Rec = F.FlangedWallShapeG[i].PointY2D[12];
                            X2Rec = F.FlangedWallShapeG[i].PointX2D[1];
                            Y2Rec = F.FlangedWallShapeG[i].PointY2D[1];
                        }
                        g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                        PointArray[j].X = X1Rec;
                        PointArray[j].Y = Y1Rec;
                    }
                    PointArray[13].X = PointArray[1].X;
                    PointArray[13].Y = PointArray[1].Y;
                    PointArray[0] = PointArray[1];

                    HatchBrush hatchBrush = new HatchBrush(
                                          HatchStyle.Percent25,
                                          Color.Gray, Color.FromArgb(30, Color.White));
                    g.FillPolygon(hatchBrush, PointArray);


                    //meshands in 2d
                    MyPen = new Pen(Color.Blue, 1);
                    // As with Tee shapes, the cross size does not use a Scale factor.
                    X1Rec = (float)(F.FlangedWallShapeG[i].CenterX2D + 0.03 * Myglobals.Zoom2d);
                    Y1Rec = F.FlangedWallShapeG[i].CenterY2D;
                    X2Rec = (float)(F.FlangedWallShapeG[i].CenterX2D - 0.03 * Myglobals.Zoom2d);
                    Y2Rec = Y1Rec;
                    g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                    X1Rec = F.FlangedWallShapeG[i].CenterX2D;
                    Y1Rec = (float)(F.FlangedWallShapeG[i].CenterY2D + 0.03 * Myglobals.Zoom2d);
                    X2Rec = X1Rec;
                    Y2Rec = (float)(F.FlangedWallShapeG[i].CenterY2D - 0.03 * Myglobals.Zoom2d);
                    g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                }


                //RECT BARS
                //rebar in 2d
                for (int I = 1; I <= Myglobals.RecBarsNumber; I++)
                {
                    // The level test uses the Z of the first segment only. Out-of-level bars fall
                    // into the empty branch and are not drawn.
                    if (Math.Abs(F.MultiLineBarsG[I].EDZ1R[1] - levelValue[Myglobals.SelectedStory]) > tollerance)
                    {

                    }
                    else
                    {
                        // TIED2D is used directly as the pen width in pixels, so ties are drawn
                        // with their on-screen thickness.
                        float TieDish = F.MultiLineBarsG[I].TIED2D;
                        float TieDishR = TieDish / 2;

                        Pen TiePen = new Pen(Color.Gray, TieDish);
                        MyPen = new Pen(Color.Black, 1);
                        int PointNumbers;
                        PointNumbers = F.MultiLineBarsG[I].PointNumbers;
                        // Runs PointNumbers + 1 times, so the segment and corner arrays must hold
                        // valid entries up to index PointNumbers + 1.
                        for (int J = 1; J <= (PointNumbers + 1); J++)
                        {
                            // Only the first segment's selection flag is checked, on every pass.
                            // Once it is set, the navy dashed 2 px pen replaces the tie-width pen
                            // for all segments of that bar.
                            if (F.MultiLineBarsG[I].EDSelected[1] == 1)
                            {
                                TiePen = new Pen(Color.Navy, 2);
                                TiePen.DashPattern = new float[] { 5, 3, 5, 3 };
                            }
                            X1Rec = F.MultiLineBarsG[I].EDX12D[J];
                            Y1Rec = F.MultiLineBarsG[I].EDY12D[J];
                            X2Rec = F.MultiLineBarsG[I].EDX22D[J];
                            Y2Rec = F.MultiLineBarsG[I].EDY22D[J];
                            g.DrawLine(TiePen, X1Rec, Y1Rec, X2Rec, Y2Rec);

                            // The corner bend is converted from radius to on-screen diameter. For
                            // example, CornerDR = 0.02 at Zoom2d = 100 gives 4 px and an arc is
                            // drawn. At Zoom2d = 50 it gives 2 px, which is under the 3 px limit,
                            // so no arc is drawn.
                            float CornerDiameter = (float)(F.MultiLineBarsG[I].CornerDR[J] * 2 * Myglobals.Zoom2d);
                            if (CornerDiameter >= 3)
                            {
                                // The arc is widened by 2° at each end so that it overlaps the
                                // straight segments it joins. For example, CornerAngle1 = 90 and
                                // CornerAngle2 = 90 give a start of 88 and a sweep of 94.
                                float StartAngle = F.MultiLineBarsG[I].CornerAngle1[J] - 2;
                                float ArcAngle = F.MultiLineBarsG[I].CornerAngle2[J] + 4;

                                X1Rec = F.MultiLineBarsG[I].CornerX2D[J];
                                Y1Rec = F.MultiLineBarsG[I].CornerY2D[J];
                                // GDI+ measures arc angles clockwise from the x-axis. Negating
                                // both start and sweep makes the arc run counterclockwise on
                                // screen. The bounding square is centered on CornerX2D/CornerY2D.
                                g.DrawArc(TiePen, X1Rec - CornerDiameter / 2, Y1Rec - CornerDiameter / 2, CornerDiameter, CornerDiameter, -StartAngle, -ArcAngle);
                            }
                        }
                    }
                }
                //cirbar
                //rebar in 2d

                MyBrush = new SolidBrush(Color.Black);

                // Circular ties have no level test in this loop, so each entry up to
                // CircleBarsNumber is drawn. The 32-point outline is drawn first, then the tie
                // ring, then the center cross.
                for (int I = 1; I <= Myglobals.CircleBarsNumber; I++)
                {
                    double Diameter = F.CircleLineBarG[I].Diameter;
                    float Scale = F.CircleLineBarG[I].Scale;
                    float TieDish = F.CircleLineBarG[I].TIED2D;
                    double TieDR = F.CircleLineBarG[I].TIEDR;
                    double DR = F.CircleLineBarG[I].DR;

                    MyPen = new Pen(Color.Black, 1);
                    if (F.CircleLineBarG[I].Selected == 1)
                    {
                        MyPen = new Pen(Color.Navy, 3);
                        MyPen.DashPattern = new float[] { 2, 1, 2, 1 };
                    }
                    for (int J = 1; J < 32; J++)
                    {
                        X1Rec = F.CircleLineBarG[I].PointX2D[J];
                        Y1Rec = F.CircleLineBarG[I].PointY2D[J];
                        X2Rec = F.CircleLineBarG[I].PointX2D[J + 1];
                        Y2Rec = F.CircleLineBarG[I].PointY2D[J + 1];
                        g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                    }
                    X1Rec = F.CircleLineBarG[I].PointX2D[32];
                    Y1Rec = F.CircleLineBarG[I].PointY2D[32];
                    X2Rec = F.CircleLineBarG[I].PointX2D[1];
                    Y2Rec = F.CircleLineBarG[I].PointY2D[1];
                    g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);

                    // The ring diameter is reduced by TIEDR before the ring is drawn with a pen
                    // TIED2D wide.
                    Diameter = Diameter - TieDR;

                    X1Rec = (float)(Myglobals.startX2d + (F.CircleLineBarG[I].CenterX - (Diameter / 2)) * Myglobals.Zoom2d);
                    Y1Rec = (float)(Myglobals.startY2d - (F.CircleLineBarG[I].CenterY + (Diameter / 2)) * Myglobals.Zoom2d);

                    // The ring's bounding box is centered on CenterX2D/CenterY2D. For example,
                    // Diameter 0.5 less TIEDR 0.02 gives 0.48; at Zoom2d = 100 and Scale = 1 the
                    // box is 48 × 48 px with its corner 24 px up and left of the center.
                    X1Rec = (float)(F.CircleLineBarG[I].CenterX2D - (Diameter / 2 * Myglobals.Zoom2d) * Scale);
                    Y1Rec = (float)(F.CircleLineBarG[I].CenterY2D - (Diameter / 2 * Myglobals.Zoom2d) * Scale);
                    X2Rec = (float)((Diameter) * Myglobals.Zoom2d * Scale);
                    Y2Rec = (float)((Diameter) * Myglobals.Zoom2d * Scale);
                    Pen MyPenTie;
                    MyPenTie = new Pen(Color.Gray, TieDish);
                    g.DrawEllipse(MyPenTie, X1Rec, Y1Rec, X2Rec, Y2Rec);

                    //meshands in 2d
                    MyPen = new Pen(Color.Blue, 1);
                    X1Rec = (float)(F.CircleLineBarG[I].CenterX2D + 0.03 * Myglobals.Zoom2d * Scale);
                    Y1Rec = F.CircleLineBarG[I].CenterY2D;
                    X2Rec = (float)(F.CircleLineBarG[I].CenterX2D - 0.03 * Myglobals.Zoom2d * Scale);
                    Y2Rec = Y1Rec;
                    g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                    X1Rec = F.CircleLineBarG[I].CenterX2D;
                    Y1Rec = (float)(F.CircleLineBarG[I].CenterY2D + 0.03 * Myglobals.Zoom2d * Scale);
                    X2Rec = X1Rec;
                    Y2Rec = (float)(F.CircleLineBarG[I].CenterY2D - 0.03 * Myglobals.Zoom2d * Scale);
                    g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                }

                //LINE BARS
                for (int I = 1; I <= Myglobals.LineBarsNumber; I++)
                {
                    // Only line bars at the selected level and with Selected == 1 are drawn, as a
                    // 2 px dashed black line. Unselected line bars draw nothing here.
                    if (Math.Abs(F.LineBarG[I].Z1R - levelValue[Myglobals.SelectedStory]) > tollerance)
                    {
                    }
                    else
                    {
                        MyPen = new Pen(Color.Black, 1);
                        if (F.LineBarG[I].Selected == 1)
                        {
                            MyPen = new Pen(Color.Black, 2);
                            MyPen.DashPattern = new float[] { 5, 3, 5, 3 };
                            X1Rec = F.LineBarG[I].X12D;
                            Y1Rec = F.LineBarG[I].Y12D;
                            X2Rec = F.LineBarG[I].X22D;
                            Y2Rec = F.LineBarG[I].Y22D;
                            g.DrawLine(MyPen, X1Rec, Y1Rec, X2Rec, Y2Rec);
                        }
                    }
                }

                //rebar in 2d

                MyBrush = new SolidBrush(Color.Black);


                // Point bars are kept when ZR is within tollerance of the selected story's level.
                for (int I = 1; I <= Myglobals.BarsNumber; I++)
                {
                    if (Math.Abs(F.BarG[I].ZR - levelValue[Myglobals.SelectedStory]) > tollerance)
                    {

                    }
                    else
                    {
                        MyPen = new Pen(Color.Red, 1);
                        X1Rec = F.BarG[I].X2D;
                        Y1Rec = F.BarG[I].Y2D;
                        // A solid black disc of diameter D2D is drawn, centered on X2D/Y2D.
                        g.FillEllipse(MyBrush, X1Rec - F.BarG[I].D2D / 2, Y1Rec - F.BarG[I].D2D / 2, F.BarG[I].D2D, F.BarG[I].D2D);
                        float XY1;
                        float XY2;
                        // The red cross extends D2D on each side of the center. For example, with
                        // D2D = 8 the disc is 8 px wide and each cross arm is 16 px long.
                        XY2 = F.BarG[I].D2D;
                        XY1 = -XY2;
                        g.DrawLine(MyPen, X1Rec + XY1, Y1Rec, X1Rec + XY2, Y1Rec);
                        g.DrawLine(MyPen, X1Rec, Y1Rec + XY1, X1Rec, Y1Rec + XY2);
                        // A selected bar also gets a 2 px diagonal X inside the same 2·D2D square,
                        // drawn over the red cross.
                        if (F.BarG[I].Selected == 1)
                        {
                            MyPen = new Pen(Color.MidnightBlue, 2);
                            g.DrawLine(MyPen, X1Rec + XY1, Y1Rec + XY1, X1Rec + XY2, Y1Rec + XY2);
                            g.DrawLine(MyPen, X1Rec + XY2, Y1Rec + XY1, X1Rec + XY1, Y1Rec + XY2);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Projects each stored shell arch's real points into 3D screen coordinates, only when
        /// NotInVeiwAW is 0.
        /// </summary>
        public void CalculateShellArchPoint3d()
        {
            if (Myglobals.NotInVeiwAW == 0)
            {
                for (int i = 1; i <= ShellArch.Number; i++)
                {
                    // Indices with no stored arch are skipped and keep whatever 3D coordinates
                    // they had.
                    if (!ShellArchStoreAccess.TryGetShellArch(i, out var shellArch))
                    {
                        continue;
                    }

                    for (int J = 1; J <= shellArch.PointNumbers; J++)
                    {
                        // Get3DCoordinate leaves its result in AmsDraw.Xint/Yint. Those values
                        // must be read before the next call overwrites them.
                        AmsDraw.Get3DCoordinate(shellArch.PointXReal[J], shellArch.PointYReal[J], shellArch.PointZReal[J]);
                        shellArch.PointX3d[J] = AmsDraw.Xint;
                        shellArch.PointY3d[J] = AmsDraw.Yint;
                    }
                }
            }
        }
        /// <summary>
        /// Converts arch-wall surface points from real to 2D plan coordinates, only when
        /// NotInVeiwAW is 0.
        /// </summary>
        public void CalculateSurfacesPoint2d()
        {
            if (Myglobals.NotInVeiwAW == 0)
            {
                for (int i = 1; i <= SurfaceArchWall.Number; i++)
                {
                    for (int J = 1; J <= SurfaceArchWall.PointNumbers[i]; J++)
                    {
                        // Y is subtracted because screen y grows downward. For example, with
                        // startX2d = 100, startY2d = 500, Zoom2d = 40 and a point at (2.5, 2.5),
                        // the result is (200, 400). The cast to int truncates toward zero.
                        SurfaceArchWall.X2d[i, J] = (int)(Myglobals.startX2d + SurfaceArchWall.XReal[i, J] * Myglobals.Zoom2d);
                        SurfaceArchWall.Y2d[i, J] = (int)(Myglobals.startY2d - SurfaceArchWall.YReal[i, J] * Myglobals.Zoom2d);
                    }
                }
            }
        }

        /// <summary>
        /// If roofs exist but no roof surfaces have been built yet, they are built first. Otherwise
        /// the existing surfaces are reused.
        /// </summary>
        public void CalculateSurfacesRoofPoint2d()
        {
            if (Roof.Number > 0 && SurfaceRoof.Number <= 0)
            {
                AmsDraw.MakeAllSurfaceRoofs();
            }

            for (int i = 1; i <= SurfaceRoof.Number; i++)
            {
                for (int J = 1; J <= SurfaceRoof.PointNumbers[i]; J++)
                {
                    // Uses the same real-to-plan formula as the arch-wall surfaces, with Y flipped
                    // and truncated to int.
                    SurfaceRoof.X2d[i, J] = (int)(Myglobals.startX2d + SurfaceRoof.XReal[i, J] * Myglobals.Zoom2d);
                    SurfaceRoof.Y2d[i, J] = (int)(Myglobals.startY2d - SurfaceRoof.YReal[i, J] * Myglobals.Zoom2d);
                }
            }
        }

        /// <summary>
        /// Builds roof surfaces on demand, then projects every roof surface point into 3D screen
        /// coordinates.
        /// </summary>
        public void CalculateSurfacesRoofPoint3d()
        {
            if (Roof.Number > 0 && SurfaceRoof.Number <= 0)
            {
                AmsDraw.MakeAllSurfaceRoofs();
            }

            for (int i = 1; i <= SurfaceRoof.Number; i++)
            {
                for (int J = 1; J <= SurfaceRoof.PointNumbers[i]; J++)
                {
                    // As for shell arches, AmsDraw.Xint/Yint are read immediately after each
                    // Get3DCoordinate call.
                    AmsDraw.Get3DCoordinate(SurfaceRoof.XReal[i, J], SurfaceRoof.YReal[i, J], SurfaceRoof.ZReal[i, J]);
                    SurfaceRoof.X3d[i, J] = AmsDraw.Xint;
                    SurfaceRoof.Y3d[i, J] = AmsDraw.Yint;
                }
            }
        }

        /// <summary>
        /// Computes elevation-view coordinates for roof surfaces and marks which ones are cut by
        /// the current elevation plane VarA·x + VarB·y + VarC·z + VarD = 0.
        /// </summary>
        public void CalculateSurfacesRoofPointELEV()
        {
            if (Roof.Number > 0 && SurfaceRoof.Number <= 0)
            {
                AmsDraw.MakeAllSurfaceRoofs();
            }

            for (int i = 1; i <= SurfaceRoof.Number; i++)
            {
                // InElev is cleared for every surface first. Surfaces skipped below are therefore
                // always reported as outside the elevation.
                SurfaceRoof.InElev[i] = 0;
                // Only surfaces whose Visible value is 0 are processed. Any other value leaves
                // InElev at 0 and Xelev/Yelev unchanged.
                if (SurfaceRoof.Visible[i] != 0)
                {
                    continue;
                }

                int pointCount = SurfaceRoof.PointNumbers[i];
                // Surfaces with fewer than three points are skipped and remain outside the
                // elevation.
                if (pointCount < 3)
                {
                    continue;
                }

                // The extremes start at the opposite limits so that the first vertex sets both of
                // them.
                double minPlane = double.MaxValue;
                double maxPlane = double.MinValue;
                for (int J = 1; J <= pointCount; J++)
                {
                    // Plane distance from current camera plane (A,B,C,D).
                    double planeValue = (VarA * SurfaceRoof.XReal[i, J]) + (VarB * SurfaceRoof.YReal[i, J]) + (VarC * SurfaceRoof.ZReal[i, J]) + VarD;
                    if (planeValue < minPlane) minPlane = planeValue;
                    if (planeValue > maxPlane) maxPlane = planeValue;

                    // getElevationPoint returns its result in AmsDraw.Xdouble/Ydouble, which are
                    // truncated to int and stored per vertex.
                    AmsDraw.getElevationPoint(SurfaceRoof.XReal[i, J], SurfaceRoof.YReal[i, J], SurfaceRoof.ZReal[i, J]);
                    SurfaceRoof.Xelev[i, J] = (int)AmsDraw.Xdouble;
                    SurfaceRoof.Yelev[i, J] = (int)AmsDraw.Ydouble;
                }

                // If roof surface straddles the camera plane, it is inside elevation window.
                if (minPlane <= Myglobals.ElevationTollerance && maxPlane >= -Myglobals.ElevationTollerance)
                {
                    // The vertex range [min, max] must overlap [-tol, tol]. For example, with a
                    // tolerance of 0.1, values from -2 to 3 are marked. Values from 0.05 to 2 are
                    // also marked. Values from 0.5 to 2 are not, because min is above 0.1.
                    SurfaceRoof.InElev[i] = 1;
                }
            }
        }
    }


}
