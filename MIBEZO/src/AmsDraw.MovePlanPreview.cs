/*
 * Draws a preview of the selected plan elements shifted by an offset (dx, dy), in real units, onto
 * the main form's plan overlay image. MoveElementDraw goes through the form's element tables in
 * turn: single bars, line bar groups, multi-segment bar groups, rectangular shapes, flanged wall
 * shapes and tee shapes. For each selected element it adds the offset to the stored real
 * coordinates and maps them to pixels through the shared globals startX2d, startY2d and Zoom2d.
 * Every table is read from index 1 up to a count held in Myglobals, so those counts must match the
 * form's arrays before the call. The stored elements are only read; only pixels on the overlay
 * image change.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        //-----------Draw moved elements-----------

        public static void MoveElementDraw(double dx, double dy)
        {
            // The main form supplies every element table read below, and its overlay image is the
            // target of every drawing call.
            var F = MainForm.TryGetMainForm();
            var G = Graphics.FromImage(ViewRenderTargets.PlanOverlayOr(F).Image);
            float x1D = 0;
            float y1D = 0;
            float x2D = 0;
            float y2D = 0;
            float cdr = 0;
            float cornerAngle2 = 0;
            var p = new Pen(Color.Black);
            const int I = 1;
            // Table of bar indices that the line and multi-segment passes filter to find the bars
            // belonging to one group. It is sized BarsNumber + 1 so that index BarsNumber fits.
            int[] I2 = new int[Myglobals.BarsNumber + I];
            for (var i = I; i <= Myglobals.BarsNumber; i++)
                I2[i] = i;
            // Pixel positions are computed by hand below, so the graphics transform has to stay
            // the identity for them to land where intended.
            G.ResetTransform();

            var B = new SolidBrush(Color.Black);

            for (var i = I; i <= Myglobals.BarsNumber; i++)
            {
                // Only bars on the currently selected story are drawn, and the test is exact
                // equality with that story's level value.
                if (F.BarG[i].ZR == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (F.BarG[i].Type == 1)
                    {
                        // Selected values 1 and 2 both count as selected here.
                        if (F.BarG[i].Selected == 2 || F.BarG[i].Selected == 1)
                        {
                            var xc = F.BarG[i].XR + dx;
                            var yс = F.BarG[i].YR + dy;
                            var dr = F.BarG[i].DR;
                            // DR is in real units. For example, DR 0.02 at Zoom2d 500 gives a 10
                            // px circle.
                            var diameter = (float)(dr * Myglobals.Zoom2d);

                            // Real-to-screen mapping used by every pass: x grows right from
                            // startX2d, and y is subtracted from startY2d because screen y grows
                            // downward. With startX2d 100, startY2d 400, Zoom2d 20 and real point
                            // (2.5, 2.5), the pixel is (150, 350).
                            var x = (float)(Myglobals.startX2d + xc * Myglobals.Zoom2d);
                            var y = (float)(Myglobals.startY2d - yс * Myglobals.Zoom2d);
                            // The bounding box is moved back by half the diameter so the circle is
                            // centred on the bar position.
                            G.FillEllipse(B, (x - diameter / 2f), (y - diameter / 2f), diameter, diameter);
                        }
                    }
                }
            }


            // ---------Draw Lines moved elements

            for (var i = I; i <= Myglobals.LineBarsNumber; i++)
            {
                // The story test uses the level of the line's first end, Z1R.
                if (F.LineBarG[i].Z1R == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (F.LineBarG[i].Selected == 2 || F.LineBarG[i].Selected == 1)
                    {
                        // Bars whose InLine equals this line index are drawn at the same offset,
                        // so they move together with their line.
                        var I3 = I2.Where(x => F.BarG[x].InLine == i).ToArray();
                        double x1 = F.LineBarG[i].X1R;
                        double y1 = F.LineBarG[i].Y1R;
                        double x2 = F.LineBarG[i].X2R;
                        double y2 = F.LineBarG[i].Y2R;
                        double z = F.LineBarG[i].ZR;
                        double dr = F.LineBarG[i].DR;
                        var BarsNumbers = F.LineBarG[i].BarsNumbers;
                        var distance = F.LineBarG[i].Distance;
                        var hasEndbars = F.LineBarG[i].HasEndBars;
                        x1 = x1 + dx;
                        y1 = y1 + dy;
                        x2 = x2 + dx;
                        y2 = y2 + dy;


                        x1D = (float)(Myglobals.startX2d + x1 * Myglobals.Zoom2d);
                        y1D = (float)(Myglobals.startY2d - y1 * Myglobals.Zoom2d);
                        x2D = (float)(Myglobals.startX2d + x2 * Myglobals.Zoom2d);
                        y2D = (float)(Myglobals.startY2d - y2 * Myglobals.Zoom2d);

                        // The line itself is a thin black stroke between the two shifted end
                        // points.
                        G.DrawLine(p, x1D, y1D, x2D, y2D);

                        for (var j = 0; j < I3.Length; j++)
                        {
                            var i5 = I3[j];
                            var xc = F.BarG[i5].XR + dx;
                            var yс = F.BarG[i5].YR + dy;
                            dr = F.BarG[i5].DR;
                            var diameter = (float)(dr * Myglobals.Zoom2d);

                            var x = (float)(Myglobals.startX2d + xc * Myglobals.Zoom2d);
                            var y = (float)(Myglobals.startY2d - yс * Myglobals.Zoom2d);
                            G.FillEllipse(B, (x - diameter / 2f), (y - diameter / 2f), diameter, diameter);
                        }
                    }
                }
            }


            //-------Draw MultipleLines moved elements

            for (int i = I; i <= Myglobals.RecBarsNumber; i++)
            {
                // Level and selection are read only from the group's first entry, so the whole
                // group is drawn or skipped as one.
                if (F.MultiLineBarsG[i].EDZ1R[I] == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (F.MultiLineBarsG[i].EDSelected[I] == 2 || F.MultiLineBarsG[i].EDSelected[I] == 1)
                    {
                        // Bars whose InREC equals this group index move with the group.
                        int[] I3 = I2.Where(x => F.BarG[x].InREC == i).ToArray();
                        var pointNumbers = F.MultiLineBarsG[i].PointNumbers;
                        // The arrays are sized pointNumbers + 2 so that 1-based segments 1 to
                        // pointNumbers + 1 fit.
                        var X1R = new double[pointNumbers + 2];
                        var Y1R = new double[pointNumbers + 2];
                        var X2R = new double[pointNumbers + 2];
                        var Y2R = new double[pointNumbers + 2];
                        var CornerXR = new double[pointNumbers + 2];
                        var CornerYR = new double[pointNumbers + 2];

                        // There are pointNumbers + 1 segments, and each has its corner centre
                        // stored at the same index.
                        for (var j = 1; j <= pointNumbers + 1; j++)
                        {
                            X1R[j] = F.MultiLineBarsG[i].EDX1R[j] + dx;
                            Y1R[j] = F.MultiLineBarsG[i].EDY1R[j] + dy;
                            X2R[j] = F.MultiLineBarsG[i].EDX2R[j] + dx;
                            Y2R[j] = F.MultiLineBarsG[i].EDY2R[j] + dy;
                            CornerXR[j] = F.MultiLineBarsG[i].CornerXR[j] + dx;
                            CornerYR[j] = F.MultiLineBarsG[i].CornerYR[j] + dy;
                        }

                        for (var j = 1; j <= pointNumbers + 1; j++)
                        {
                            x1D = (float)(Myglobals.startX2d + X1R[j] * Myglobals.Zoom2d);
                            y1D = (float)(Myglobals.startY2d - Y1R[j] * Myglobals.Zoom2d);
                            x2D = (float)(Myglobals.startX2d + X2R[j] * Myglobals.Zoom2d);
                            y2D = (float)(Myglobals.startY2d - Y2R[j] * Myglobals.Zoom2d);

                            //  TIED lines
                            var TIED2D = F.MultiLineBarsG[i].TIED2D;
                            var AW = TIED2D / 2f;
                            // Segments and corner arcs share a pen whose width is TIED2D pixels.
                            var P1 = new Pen(Color.Black, TIED2D);

                            G.DrawLine(P1, x1D, y1D, x2D, y2D);
                            

                            // Corners
                            cdr = (float)(2d * F.MultiLineBarsG[i].CornerDR[j] * Myglobals.Zoom2d);
                            // cdr is the corner arc diameter in pixels, twice CornerDR times the
                            // zoom. Arcs are drawn only from 3 px up; smaller corners are left as
                            // the meeting point of the straight segments.
                            if (cdr >= 3f)
                            {
                                // Both angles are negated in DrawArc because the flipped y axis
                                // turns real counterclockwise angles into GDI+ clockwise ones.
                                // Moving the start back 2 degrees and widening the sweep by 4
                                // makes the arc overlap each neighbouring segment by 2 degrees.
                                // For example, angles 0 and 90 become start 2 and sweep -94,
                                // covering 2 to -92.
                                float cornerAngle1 = F.MultiLineBarsG[i].CornerAngle1[j] - 2f;
                                cornerAngle2 = F.MultiLineBarsG[i].CornerAngle2[j] + 4f;
                                // x1D and y1D are reused here for the corner centre in pixels.
                                x1D = (float)(Myglobals.startX2d + CornerXR[j] * Myglobals.Zoom2d);
                                y1D = (float)(Myglobals.startY2d - CornerYR[j] * Myglobals.Zoom2d);

                                G.DrawArc(P1, x1D - cdr / 2f, y1D - cdr / 2f, cdr, cdr , -cornerAngle1, -cornerAngle2);
                            }
                        }

                        // The member bars are drawn after all segments, so they end up on top of
                        // the bent lines.
                        for (var j = 0; j < I3.Length; j++)
                        {
                            var i5 = I3[j];
                            var xc = F.BarG[i5].XR + dx;
                            var yс = F.BarG[i5].YR + dy;
                            var dr = F.BarG[i5].DR;
                            var diameter = (float)(dr * Myglobals.Zoom2d);

                            var x = (float)(Myglobals.startX2d + xc * Myglobals.Zoom2d);
                            var y = (float)(Myglobals.startY2d - yс * Myglobals.Zoom2d);
                            G.FillEllipse(B, x - diameter / 2f, y - diameter / 2f, diameter, diameter);
                        }
                    }
                }
            }

            //------------Draw MultipleLinesShape Moved------------

            for (var i = I; i <= Myglobals.RecShapeNumber; i++)
            {
                // Rectangular shapes use their centre Z for the story test and their first entry
                // for selection.
                if (F.RecShapeG[i].CenterZ == DROWcls.levelValue[Myglobals.SelectedStory])
                {
                    if (F.RecShapeG[i].EDSelected[I] == 2 || F.RecShapeG[i].EDSelected[I] == 1)
                    {
                        const int PN = 4;
                        var X1R = new double[PN + 2];
                        var Y1R = new double[PN + 2];
                        var X2R = new double[PN + 2];
                        var Y2R = new double[PN + 2];

                        // Each of the four edges is shifted, and each edge's start point becomes
                        // the polygon vertex with the same index.
                        for (var j = 1; j <= PN; j++)
                        {
                            X1R[j] = F.RecShapeG[i].EDX1R[j] + dx;
                            Y1R[j] = F.RecShapeG[i].EDY1R[j] + dy;
                            X2R[j] = F.RecShapeG[i].EDX2R[j] + dx;
                            Y2R[j] = F.RecShapeG[i].EDY2R[j] + dy;
                        }

                        // Index 0 is never set and is left out of the fill. Slots 1..4 hold the
                        // corners and slot 5 repeats corner 1 to close the ring.
                        var PT = new PointF[PN+2];
                        for (var j = 1; j <= PN; j++)
                        {
                            x1D = (float)(Myglobals.startX2d + X1R[j] * Myglobals.Zoom2d);
                            y1D = (float)(Myglobals.startY2d - Y1R[j] * Myglobals.Zoom2d);
                            x2D = (float)(Myglobals.startX2d + X2R[j] * Myglobals.Zoom2d);
                            y2D = (float)(Myglobals.startY2d - Y2R[j] * Myglobals.Zoom2d);
                            G.DrawLine(p, x1D, y1D, x2D, y2D);
                            PT[j].X= x1D;
                            PT[j].Y = y1D;
                        }
                        PT[5].X = PT[1].X;
                        PT[5].Y = PT[1].Y;
                        // The fill is a 25 percent gray hatch over white with alpha 30, so the
                        // background stays mostly transparent over what is already drawn.
                        var HB1 = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
                        // Skip(1) drops the unset slot 0. FillPolygon closes the ring on its own
                        // as well, so the repeated first point adds no visible edge.
                        G.FillPolygon(HB1, PT.Skip(1).ToArray());
                    }
                }
            }


            //------------Draw FlangedWallShape Moved------------

            for (var i = I; i <= Myglobals.FlangedWallShapeNumber; i++)
            {
                // Flanged wall shapes have no story test here, so every selected one is drawn
                // whichever story is shown.
                if (F.FlangedWallShapeG[i].Selected == 2 || F.FlangedWallShapeG[i].Selected == 1)
                {
                    const int PN = 12;
                    // Index 0 is unused and left out of the filled polygon. Slots 1..12
                    // are the outline points and slot 13 repeats point 1.
                    var PT = new PointF[PN+2];
                    double[] PtXR = new double[PN + 2];
                    double[] PtYR = new double[PN + 2];

                    // The 12 outline points are shifted first and converted to pixels in the next
                    // loop.
                    for (var j = 1; j <= PN; j++)
                    {
                        PtXR[j] = F.FlangedWallShapeG[i].PointXReal[j] + dx;
                        PtYR[j] = F.FlangedWallShapeG[i].PointYReal[j] + dy;
                    }
                    
                    for (var j = 1; j <= PN; j++)
                    {
                        float x1 = (float)(Myglobals.startX2d + PtXR[j] * Myglobals.Zoom2d);
                        float y1 = (float)(Myglobals.startY2d - PtYR[j] * Myglobals.Zoom2d);
                        float x2 = 0;
                        float y2 = 0;
                        // Edge j runs to point j + 1, and the last edge wraps back to point 1 to
                        // close the outline; for example, point 12 connects to point 1.
                        if(j<PN)
                        {
                            x2 = (float)(Myglobals.startX2d + PtXR[j+1] * Myglobals.Zoom2d);
                            y2 = (float)(Myglobals.startY2d - PtYR[j+1] * Myglobals.Zoom2d);
                        }
                        else
                        {
                            x2 = (float)(Myglobals.startX2d + PtXR[1] * Myglobals.Zoom2d);
                            y2 = (float)(Myglobals.startY2d - PtYR[1] * Myglobals.Zoom2d);
                        }
                        
                        G.DrawLine(p, x1, y1, x2, y2);
                        // Each outline point is also kept as a vertex for the hatched fill.
                        PT[j].X = x1;
                        PT[j].Y = y1;
                    }
                    PT[13].X = PT[1].X;
                    PT[13].Y = PT[1].Y;
                    var HB1 = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
                    G.FillPolygon(HB1, PT.Skip(1).ToArray());
                }
            }

            //------------Draw TeeShape Moved------------

            for (var i = I; i <= Myglobals.TeeShapeNumber; i++)
            {
                // Tee shapes follow the same steps as flanged walls with 8 outline points and,
                // likewise, no story test.
                if (F.TeeShapeG[i].Selected == 2 || F.TeeShapeG[i].Selected == 1)
                {
                    const int PN = 8;
                    // Index 0 is unused and left out of the filled polygon. Slots 1..8 are
                    // the outline points and slot 9 repeats point 1.
                    var PT = new PointF[PN + 2];
                    double[] PtXR = new double[PN + 2];
                    double[] PtYR = new double[PN + 2];

                    for (var j = 1; j <= PN; j++)
                    {
                        PtXR[j] = F.TeeShapeG[i].PointXReal[j] + dx;
                        PtYR[j] = F.TeeShapeG[i].PointYReal[j] + dy;
                    }

                    for (var j = 1; j <= PN; j++)
                    {
                        float x1 = (float)(Myglobals.startX2d + PtXR[j] * Myglobals.Zoom2d);
                        float y1 = (float)(Myglobals.startY2d - PtYR[j] * Myglobals.Zoom2d);
                        float x2 = 0;
                        float y2 = 0;
                        // The last edge wraps from point 8 back to point 1.
                        if (j < PN)
                        {
                            x2 = (float)(Myglobals.startX2d + PtXR[j + 1] * Myglobals.Zoom2d);
                            y2 = (float)(Myglobals.startY2d - PtYR[j + 1] * Myglobals.Zoom2d);
                        }
                        else
                        {
                            x2 = (float)(Myglobals.startX2d + PtXR[1] * Myglobals.Zoom2d);
                            y2 = (float)(Myglobals.startY2d - PtYR[1] * Myglobals.Zoom2d);
                        }

                        G.DrawLine(p, x1, y1, x2, y2);
                        PT[j].X = x1;
                        PT[j].Y = y1;
                    }
                    PT[9].X = PT[1].X;
                    PT[9].Y = PT[1].Y;
                    var HB1 = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
                    G.FillPolygon(HB1, PT.Skip(1).ToArray());
                }
            }
            // Releases only the Graphics created here; the overlay image keeps the preview that
            // was drawn.
            G.Dispose();
        }
    }
}
