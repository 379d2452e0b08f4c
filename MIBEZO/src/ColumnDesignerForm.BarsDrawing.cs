/*
 * Renders a reinforced-concrete column drawing onto pictureBox3's image: an optional fine and
 * coarse grid, a scaled elevation of every span with level marks, heights, section, bar and
 * stirrup labels, the longitudinal bar and stirrup lines, and then a cross-section strip of beam
 * outlines, sheaths and section bars. Every model value becomes a pixel as startX2d or startY2d
 * plus value times Zoom2d, with model Z subtracted so that up is up on screen. Per-span data comes
 * from the selected element's SpanBeams and the structural model bridge, while per-span arrays
 * such as WidthSec are read at index sx - i. The section pass first writes screen positions into
 * BarG and MultiLineBarsG and only then draws from them, so those fields reflect the latest zoom
 * and pan after each call.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class ColumnDesignerForm : Form
    {
        /// <summary>
        /// Draws into the existing pictureBox3.Image, which must already exist for
        /// Graphics.FromImage to succeed. Grid extents are taken from pictureBox4's size. The
        /// method updates the big-grid arrays, GridNumberSX/SY, TheMaxWidth and the 2D fields of
        /// BarG and MultiLineBarsG as it draws.
        /// </summary>
        void DrowBars()
        {
            Graphics g = Graphics.FromImage(pictureBox3.Image);
            // Text scales with zoom in pixel units: at Zoom2d = 50 labels are 5 px and dimension
            // text 4 px high.
            float fontSize = (float)(0.1 * Zoom2d);
            float dimFontSize = (float)(0.08 * Zoom2d);
            System.Drawing.Font myFont = new System.Drawing.Font("Tahoma", fontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            System.Drawing.Font myFontDim = new System.Drawing.Font("Tahoma", dimFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            System.Drawing.SolidBrush myBrushNavy = new System.Drawing.SolidBrush(Color.Black);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            int scrX = pictureBox4.Width;
            int scrY = pictureBox4.Height;
            float X1 = 0, Y1 = 0, X2 = 0, Y2 = 0;
            float X1Line = 0, valY2 = 0, X2Line = 0, valY3 = 0;
            string buffer = "";
            int xLine = 0;
            System.Drawing.Pen penLightGray = new System.Drawing.Pen(System.Drawing.Color.LightGray, 1);
            System.Drawing.Pen penBlack;
            // The grid is drawn only when DrowGrid is 1, and it goes in first so everything else
            // paints over it.
            if (DrowGrid == 1)
            {
                double gridSize1 = 1;
                double gridSize2 = 10;
                int pixDelta1 = Convert.ToInt32(gridSize1 * Zoom2d);
                int pixDelta2 = 10 * pixDelta1; 
                // Counts how many 1-unit lines fit left of the origin. For example, startX2d = 230
                // and Zoom2d = 50 give Convert.ToInt32(4.6) + 1 = 6, so the loop steps i = 0..6 to
                // x = 230, 180, … , -70, and the off-screen one is skipped. Convert.ToInt32 rounds
                // to nearest, so the +1 and the loop's extra step cover the remainder.
                int xInDel1 = Convert.ToInt32(startX2d / (gridSize1 * Zoom2d)) + 1;
                int xOutDel1 = Convert.ToInt32((scrX - startX2d) / (gridSize1 * Zoom2d)) + 1;
                // A negative count means the origin lies beyond that edge. Clamping to 0 still
                // lets the loop try i = 0, which the visibility test then rejects.
                if (xInDel1 < 0) { xInDel1 = 0; }
                if (xOutDel1 < 0) { xOutDel1 = 0; }
                int yInDel1 = Convert.ToInt32(startY2d / (gridSize1 * Zoom2d)) + 1;
                int yOutDel1 = Convert.ToInt32((scrY - startY2d) / (gridSize1 * Zoom2d)) + 1;
                if (yInDel1 < 0) { yInDel1 = 0; }
                if (yOutDel1 < 0) { yOutDel1 = 0; }
                for (int i = 0; i < xInDel1 + 1; i++)
                {
                    // Lines walk outward from the origin in each direction. The i = 0 line at the
                    // origin is produced by both the inward and outward loops.
                    float x = (float)(startX2d - i * gridSize1 * Zoom2d);
                    if (x >= 0 & x <= scrX)
                    {
                        X1 = x;
                        Y1 = 0;
                        X2 = X1;
                        Y2 = scrY;
                        g.DrawLine(penLightGray, X1, Y1, X2, Y2);
                    }
                }
                for (int i = 0; i < xOutDel1 + 1; i++)
                {
                    float x = (float)(startX2d + i * gridSize1 * Zoom2d);
                    if (x >= 0 & x <= scrX)
                    {
                        X1 = x;
                        Y1 = 0;
                        X2 = X1;
                        Y2 = scrY;
                        g.DrawLine(penLightGray, X1, Y1, X2, Y2);
                    }
                }
                for (int i = 0; i < yInDel1 + 1; i++)
                {
                    float y = (float)(startY2d - i * gridSize1 * Zoom2d);
                    if (y >= 0 & y <= scrY)
                    {
                        X1 = 0;
                        Y1 = y;
                        X2 = scrX;
                        Y2 = Y1;
                        g.DrawLine(penLightGray, X1, Y1, X2, Y2);
                    }
                }
                for (int i = 0; i < yOutDel1 + 1; i++)
                {
                    float y = (float)(startY2d + i * gridSize1 * Zoom2d);
                    if (y >= 0 & y <= scrY)
                    {
                        X1 = 0;
                        Y1 = y;
                        X2 = scrX;
                        Y2 = Y1;
                        g.DrawLine(penLightGray, X1, Y1, X2, Y2);
                    }
                }

                // draw BIG grid
                int xInDel2 = Convert.ToInt32(startX2d / (gridSize2 * Zoom2d)) + 1;
                // The coarse grid repeats the same counting with 10-unit spacing, and it also
                // records each visible line in model coordinates for use elsewhere.
                int xOutDel2 = Convert.ToInt32((scrX - startX2d) / (gridSize2 * Zoom2d)) + 1;
                if (xInDel2 < 0) { xInDel2 = 0; }
                if (xOutDel2 < 0) { xOutDel2 = 0; }
                int yInDel2 = Convert.ToInt32(startY2d / (gridSize2 * Zoom2d)) + 1;
                int yOutDel2 = Convert.ToInt32((scrY - startY2d) / (gridSize2 * Zoom2d)) + 1;
                if (yInDel2 < 0) { yInDel2 = 0; }
                if (yOutDel2 < 0) { yOutDel2 = 0; }
                // nns is a 1-based slot counter for the TX/TY arrays and ends as the number of
                // visible coarse lines in that direction.
                int nns = 0;
                penLightGray = new System.Drawing.Pen(System.Drawing.Color.LightGray, 1);
                // A large half-length so each recorded grid line spans from +1000000 to -1000000
                // along the other axis.
                double YYY = 1000000;
                double XXX = 1000000;
               

                for (int i = 0; i < xInDel2 + 1; i++)
                {
                    float x = (float)(startX2d - i * gridSize2 * Zoom2d);
                    if (x >= 0 & x <= scrX)
                    {
                        nns++;
                        X1 = x;
                        Y1 = 0;
                        X2 = X1;
                        Y2 = scrY;
                        g.DrawLine(penLightGray, X1, Y1, X2, Y2);
                        // A vertical line i steps left of the origin sits at model x = -i * 10. It
                        // is stored as the segment (x, 1000000) to (x, -1000000).
                        TX1Rx[nns] = -i * gridSize2;
                        TY1Rx[nns] = XXX;
                        TX2Rx[nns] = TX1Rx[nns];
                        TY2Rx[nns] = -TY1Rx[nns];
                    }
                }
                for (int i = 0; i < xOutDel2 + 1; i++)
                {
                    float x = (float)(startX2d + i * gridSize2 * Zoom2d);
                    if (x >= 0 & x <= scrX)
                    {
                        nns++;
                        X1 = x;
                        Y1 = 0;
                        X2 = X1;
                        Y2 = scrY;
                        g.DrawLine(penLightGray, X1, Y1, X2, Y2);
                        TX1Rx[nns] = i * gridSize2;
                        TY1Rx[nns] = XXX;
                        TX2Rx[nns] = TX1Rx[nns];
                        TY2Rx[nns] = -TY1Rx[nns];
                    }
                }
                GridNumberSX = nns;


                nns = 0;
                for (int i = 0; i < yInDel2 + 1; i++)
                {
                    float y = (float)(startY2d - i * gridSize2 * Zoom2d);
                    if (y >= 0 & y <= scrY)
                    {
                        nns++;
                        X1 = 0;
                        Y1 = y;
                        X2 = scrX;
                        Y2 = Y1;
                        g.DrawLine(penLightGray, X1, Y1, X2, Y2);
                        // Screen y decreases upward, so a horizontal line i steps above the
                        // origin, at startY2d - i*10*Zoom2d, is model y = +i * 10. The lines below
                        // it get -i * 10.
                        TX1Ry[nns] = YYY;
                        TY1Ry[nns] = i * gridSize2;
                        TX2Ry[nns] = -TX1Ry[nns];
                        TY2Ry[nns] = TY1Ry[nns];

                    }
                }
                for (int i = 0; i < yOutDel2 + 1; i++)
                {
                    float y = (float)(startY2d + i * gridSize2 * Zoom2d);
                    if (y >= 0 & y <= scrY)
                    {
                        nns++;
                        X1 = 0;
                        Y1 = y;
                        X2 = scrX;
                        Y2 = Y1;
                        g.DrawLine(penLightGray, X1, Y1, X2, Y2);
                        TX1Ry[nns] = YYY;
                        TY1Ry[nns] = -i * gridSize2;
                        TX2Ry[nns] = -TX1Ry[nns];
                        TY2Ry[nns] = TY1Ry[nns];
                    }
                }
                GridNumberSY = nns;
            }

            // sx is the span count of the selected element, and Z holds its sx + 1 levels from the
            // base up.
            int sx = F.AamoodElement[selectedAamood].SpanNumber;
            float valX = startX2d;
            float valY = startY2d;
            float valX3 = 0;
            float valX4 = 0;
            double[] Z = new double[sx + 1];
            int direction = 0;

            // Z[0] is the base joint's Z of span 1. Each Z[i] is the Z of the second joint of span
            // i's first beam (SpanBeams[i, 1]), so spans with joints at 0, 3.2 and 6.4 give Z =
            // {0, 3.2, 6.4}.
            int AamoodFirstBeam = F.AamoodElement[selectedAamood].SpanBeams[1, 1];
            int AamoodFirstJoint = StructuralModelAnalysisBridge.GetFrameFirstJoint(AamoodFirstBeam);
            double baseZ = StructuralModelAnalysisBridge.GetZ(AamoodFirstJoint);
            Z[0] = baseZ;
            int AamoodFirstJoint2 = 0;
            for (int i = 1; i <= sx; i++)
            {
                AamoodFirstBeam = F.AamoodElement[selectedAamood].SpanBeams[i, 1];
                AamoodFirstJoint2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(AamoodFirstBeam);
                double spanTopZ = StructuralModelAnalysisBridge.GetZ(AamoodFirstJoint2);
                Z[i] = spanTopZ;
            }

            System.Drawing.Pen penOrange = new System.Drawing.Pen(System.Drawing.Color.DarkGray, 1);
            System.Drawing.Pen penGreen = new System.Drawing.Pen(System.Drawing.Color.Green, 1);
            System.Drawing.Pen penGreen2 = new System.Drawing.Pen(System.Drawing.Color.Green, 2);
            System.Drawing.Pen penGray = new System.Drawing.Pen(System.Drawing.Color.Gray, 1);
            penBlack = new System.Drawing.Pen(System.Drawing.Color.Black, 1);

            // anySide selects the viewing side. Sides 2 and 4 use section widths and FrameDeltaY2,
            // while sides 1 and 3 use heights and FrameDeltaX2. SectionWidth is taken from index
            // sx, the entry the span loop reads for its first span.
            double SectionWidth = 0;
            if (anySide == 2 | anySide == 4) SectionWidth = WidthSec[sx];
            if (anySide == 1 | anySide == 3) SectionWidth = HeightSec[sx];
            TheMaxWidth = SectionWidth;
            // directXRight mirrors the elevation horizontally for sides 1 and 4. directXLeft
            // mirrors the section strip for sides 3 and 4.
            int directXRight = 1;
            if (anySide == 1 | anySide == 4) directXRight = -1;

            int directXLeft = 1;
            if (anySide == 3 | anySide == 4) directXLeft = -1;


            valX = startX2d;
            valY = startY2d;

            if (anySide == 2 | anySide == 4)
            {
                // Moves the column axis by span 1's frame offset along the chosen direction.
                valX = (float)(valX + directXRight * FrameDeltaY2[1] * Zoom2d);
            }
            else
            {
                valX = (float)(valX + directXRight * FrameDeltaX2[1] * Zoom2d);
            }

            // The level column sits half the section width plus 0.5 units left of the axis. For
            // example, SectionWidth 0.4 at Zoom2d 50 puts it 35 px left.
            X1 = valX - (float)((SectionWidth / 2 + 0.5) * Zoom2d);
            X2 = X1;
            Y2 = valY - (float)(Z[0] * Zoom2d);


            // A base level tick runs 0.2 units on each side of the level column, with its Z value
            // written just above it.
            g.DrawLine(penBlack, X1 - (float)(0.2 * Zoom2d), Y2, X2 + (float)(0.2 * Zoom2d), Y2);
            buffer = Z[0].ToString();
            g.DrawString(buffer, myFont, myBrushNavy, X1, Y2 - fontSize);


            // valX3 stays fixed at span 1's axis, so every span's labels line up in one column
            // even when span offsets differ. xLine alternates between 1 and -1 per span to stagger
            // bar dimension lines.
            valX3 = valX;
            xLine = 1;
            for (int i = 0; i < sx; i++)
            {


                AamoodFirstBeam = F.AamoodElement[selectedAamood].SpanBeams[i + 1, 1];

                valX = startX2d;
                valY = startY2d;

                if (anySide == 2 | anySide == 4)
                {
                    valX = (float)(valX + directXRight * FrameDeltaY2[i + 1] * Zoom2d);
                }
                else
                {
                    valX = (float)(valX + directXRight * FrameDeltaX2[i + 1] * Zoom2d);
                }

                // Y1 is the screen height of the span's lower level Z[i], and Y2 that of its upper
                // level Z[i + 1].
                X1 = valX3;
                Y1 = valY - (float)(Z[i] * Zoom2d);
                X2 = X1;
                Y2 = valY - (float)(Z[i + 1] * Zoom2d);


                X1 = valX3 - (float)((SectionWidth / 2 + 0.5) * Zoom2d);
                X2 = X1;
                g.DrawLine(penBlack, X1 - (float)(0.2 * Zoom2d), Y2, X2 + (float)(0.2 * Zoom2d), Y2);
                buffer = Z[i + 1].ToString();
                // The top-level label is lifted 1.2 font heights so it clears the tick and the
                // height text below it.
                g.DrawString(buffer, myFont, myBrushNavy, X1, Y2 - (float)(1.2 * fontSize));
      

                g.DrawLine(penBlack, X1, Y1, X2, Y2);
                // The span height is written at mid-height beside the dimension line. For example,
                // levels 0 and 3.2 give "3.2".
                buffer = (Z[i + 1] - Z[i]).ToString();
                valY2 = (Y1 + Y2) / 2;
                g.DrawString(buffer, myFont, myBrushNavy, X1, valY2);


                X1 = valX3 + (float)((SectionWidth / 2 + 1) * Zoom2d);
                // Span i (counted from the base) reads the per-span arrays at sx - i. Section, bar
                // and stirrup data are therefore stored in reverse span order, with index sx for
                // the lowest span and 1 for the top.
                buffer = "Section: " + "(Width= " + WidthSec[sx - i].ToString() + " x " + "Height= " + HeightSec[sx - i].ToString() + ")";
                g.DrawString(buffer, myFont, myBrushNavy, X1, valY2);

                valY2 += (float)(1.2 * fontSize);

                buffer = "Bars: " + ReinforcementNumber[sx - i].ToString() + " " + "D" + " " + ReinforcementDiameter[sx - i].ToString();
                g.DrawString(buffer, myFont, myBrushNavy, X1, valY2);

                valY2 += (float)(1.2 * fontSize);

                // The printed stirrup count is AsawerNumber + 1.
                buffer = "Stirrups: " + (AsawerNumber[sx - i] + 1).ToString() + " " + "D" + " " + AsawerDiameter[sx - i].ToString();
                g.DrawString(buffer, myFont, myBrushNavy, X1, valY2);



                // Outlines this span as a rectangle centred on its own offset axis valX, using the
                // width or height that matches the side. valX4 keeps the right edge for the
                // stirrup zone ticks.
                if (anySide == 2 | anySide == 4)
                {
                    X2 = valX - (float)(WidthSec[sx - i] / 2 * Zoom2d);
                    X1 = valX + (float)(WidthSec[sx - i] / 2 * Zoom2d);
                    valX4 = X1;
                }
                else
                {
                    X2 = valX - (float)(HeightSec[sx - i] / 2 * Zoom2d);
                    X1 = valX + (float)(HeightSec[sx - i] / 2 * Zoom2d);
                    valX4 = X1;
                }

                g.DrawLine(penBlack, X2, Y1, X1, Y1);
                g.DrawLine(penBlack, X2, Y2, X1, Y2);
                g.DrawLine(penBlack, X2, Y1, X2, Y2);
                g.DrawLine(penBlack, X1, Y1, X1, Y2);

                // Gathers bars whose group equals i + 1, merging those with the same length
                // (rounded to 3 decimals) and diameter. Each entry keeps the count and the Z range
                // of the first bar found.
                int barNumberInD = ReinforcementBarNumberD;
                List<int> tnum = new List<int>();
                List<int> tnumd = new List<int>();
                List<double> tL1 = new List<double>();
                List<double> tL3 = new List<double>();
                List<double> tL2 = new List<double>();

                for (int j = 1; j <= barNumberInD; j++)
                {
                    int infl = ReinforcementInGroupD[j];
                    if (infl == i + 1)
                    {
                        double zFrom = ReinforcementPointZRD[j, 1];
                        double zTo = ReinforcementPointZRD[j, 2];

                        // The key compares exact doubles after rounding. For example, three D16
                        // bars of length 3.25 and one D20 of 3.25 become "3 D 16 L= 3.25 m" and "1
                        // D 20 L= 3.25 m".
                        double dd12 = Math.Round(zTo - zFrom, 3);
                        int Di = ReinforcementDiameterD[j];
                        bool found = false;
                        for (int ii = 0; ii < tnum.Count; ii++)
                        {
                            if (dd12 == tL1[ii] && Di == tnumd[ii])
                            {
                                tnum[ii] = tnum[ii] + 1;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            tnum.Add(1);
                            tnumd.Add(Di);
                            tL1.Add(dd12);
                            tL2.Add(zFrom);
                            tL3.Add(zTo);
                        }
                    }
                }
                // Each group gets a green vertical line at SectionWidth/2 + 3.5 + 0.5*ii +
                // 0.3*xLine units right of the axis. With SectionWidth 0.4, the first group sits
                // at 3.9 on one span and 3.3 on the next.
                for (int ii = 0; ii < tnum.Count; ii++)
                {

                    X1 = valX3 + (float)((SectionWidth / 2 + 3.5 + 0.5 * ii + 0.3 * xLine) * Zoom2d);
                    Y1 = valY - (float)(Math.Round(tL2[ii], 3) * Zoom2d);
                    X2 = X1;
                    Y2 = valY - (float)(Math.Round(tL3[ii], 3) * Zoom2d);

                    g.DrawLine(penGreen, X1, Y1, X2, Y2);
                    buffer = tnum[ii].ToString() + " " + "D" + " " + tnumd[ii].ToString() + " " + "L=" + " " + tL1[ii].ToString() + " m";

                    g.DrawString(buffer, myFontDim, myBrushNavy, X1, ((Y1 + Y2) / 2));
                }


                // Stirrup zones are stacked upward from Z[i] as bottom, middle and top lengths,
                // each with a tick to the span's right edge and its length and spacing. For
                // example, Z[i] = 0 with 0.5, 2.0 and 0.5 gives ticks at 0, 0.5, 2.5 and 3.0.
                if(veiwRenforcementShear == 1)
                {

                    X1 = valX3 + (float)((SectionWidth / 2 + 0.25) * Zoom2d);

                    // A1 equals A2 here, so only a horizontal tick at the span's lower level is
                    // drawn before the zones start.
                    double A1 = Z[i];
                    double A2 = A1;

                    valY2 = valY - (float)(A1 * Zoom2d);
                    valY3 = valY - (float)(A2 * Zoom2d);

                    g.DrawLine(penOrange, X1 + (float)(0.2 * Zoom2d), valY3, valX4, valY3);


                    A1 = Z[i];
                    A2 = A1 + AsawerDisBottom[sx - i];

                    valY2 = valY - (float)(A1 * Zoom2d);
                    valY3 = valY - (float)(A2 * Zoom2d);

                    g.DrawLine(penOrange, X1, valY2, X1, valY3);
                    g.DrawLine(penOrange, X1 + (float)(0.2 * Zoom2d), valY3, valX4, valY3);


                    buffer = "Dis=" + " " + Math.Round(AsawerDisBottom[sx - i], 3).ToString();
                    // Centres the "Dis" text vertically in its zone and puts the "S" text one line
                    // below it.
                    valY2 = ((valY2 + valY3) / 2) - dimFontSize / 2;
                    g.DrawString(buffer, myFontDim, myBrushNavy, X1 - 0, valY2);
                    buffer = "S=" + " " + Math.Round(AsawerSBottom[sx - i], 3).ToString();
                    valY2 += (float)(1.2 * dimFontSize);
                    g.DrawString(buffer, myFontDim, myBrushNavy, X1 - 0, valY2);


                    A1 = A2;
                    A2 = A1 + AsawerDisMiddle[sx - i];

                    valY2 = valY - (float)(A1 * Zoom2d);
                    valY3 = valY - (float)(A2 * Zoom2d);

                    g.DrawLine(penOrange, X1, valY2, X1, valY3);
                    g.DrawLine(penOrange, X1 + (float)(0.2 * Zoom2d), valY3, valX4, valY3);


                    buffer = "Dis=" + " " + Math.Round(AsawerDisMiddle[sx - i], 3).ToString();
                    valY2 = ((valY2 + valY3) / 2) - dimFontSize / 2;
                    g.DrawString(buffer, myFontDim, myBrushNavy, X1 - 0, valY2);
                    buffer = "S=" + " " + Math.Round(AsawerSMiddle[sx - i], 3).ToString();
                    valY2 += (float)(1.2 * dimFontSize);

                    g.DrawString(buffer, myFontDim, myBrushNavy, X1 - 0, valY2);



                    A1 = A2;
                    A2 = A1 + AsawerDisTop[sx - i];

                    valY2 = valY - (float)(A1 * Zoom2d);
                    valY3 = valY - (float)(A2 * Zoom2d);

                    g.DrawLine(penOrange, X1, valY2, X1, valY3);
                    g.DrawLine(penOrange, X1 + (float)(0.2 * Zoom2d), valY3, valX4, valY3);


                    buffer = "Dis=" + " " + Math.Round(AsawerDisTop[sx - i], 3).ToString();
                    valY2 = ((valY2 + valY3) / 2) - dimFontSize / 2;
                    g.DrawString(buffer, myFontDim, myBrushNavy, X1 - 0, valY2);
                    buffer = "S=" + " " + Math.Round(AsawerSTop[sx - i], 3).ToString();
                    valY2 += (float)(1.2 * dimFontSize);
                    g.DrawString(buffer, myFontDim, myBrushNavy, X1 - 0, valY2);

                }

                // Flips the stagger so adjacent spans' bar lines do not overlap.
                xLine = -xLine;
            }


            valX = startX2d;
            valY = startY2d;
            // Draws each bar's actual path in elevation, projected through its span's frame
            // rotation.
            if (veiwRenforcement == 1)
            {
                System.Drawing.Pen penBarR = new System.Drawing.Pen(System.Drawing.Color.OrangeRed, 2.5f);
                int VisibleNumber = ReinforcementBarNumberD;
                bool isGraph3D = (anySide == 2 | anySide == 4);

                for (int barIndex = 1; barIndex <= VisibleNumber; barIndex++)
                {
                    // Hidden bars are skipped. The Length check allows ReinforcementHiddenD to be
                    // shorter than the bar count.
                    if (ReinforcementHiddenD != null && barIndex < ReinforcementHiddenD.Length && ReinforcementHiddenD[barIndex] == 1)
                        continue;

                    int pointNumber = ReinforcementPointNumbersD[barIndex];
                    // At least two points are needed to form a segment.
                    if (pointNumber < 2) continue;

                    int Int1 = ReinforcementInGroupD[barIndex];
                    // A group outside 1..sx would index past the span arrays. Valid groups map to
                    // span sx - Int1 + 1, so with sx = 3 group 1 uses span 3.
                    if (Int1 < 1 || Int1 > sx) continue;

                    AamoodFirstBeam = F.AamoodElement[selectedAamood].SpanBeams[sx - Int1 + 1, 1];
                    // Rotates plan offsets by 90° minus the frame angle. At a frame angle of 0, ca
                    // = 0 and sa = 1, so X1Kern = -ty and Y1Kern = tx.
                    double angle = -StructuralModelAnalysisBridge.GetFrameRotateAngle(AamoodFirstBeam) * Math.PI / 180.0 + Math.PI / 2.0;
                    double ca = Math.Cos(angle);
                    double sa = Math.Sin(angle);

                    // Check if this bar is selected
                    bool isSelected = ReinforcementSelectedD != null
                        && barIndex < ReinforcementSelectedD.Length
                        && ReinforcementSelectedD[barIndex] == 1;

                    // Selected bars use the thick OrangeRed pen. Unselected bars with a kind above
                    // 8 use the 2 px green pen, and the rest use the 1 px green pen.
                    Pen activePen = isSelected ? penBarR : penGreen;
                    if (!isSelected && ReinforcementKindD[barIndex] > 8)
                        activePen = penGreen2;

                    for (int i = 1; i < pointNumber; i++)
                    {

                        double tx = ReinforcementPointXRD[barIndex, i];
                        double ty = ReinforcementPointYRD[barIndex, i];
                        double X1Kern = tx * ca - ty * sa;
                        double Y1Kern = tx * sa + ty * ca;

                        tx = ReinforcementPointXRD[barIndex, i + 1];
                        ty = ReinforcementPointYRD[barIndex, i + 1];
                        double X2Kern = tx * ca - ty * sa;
                        double Y2Kern = tx * sa + ty * ca;


                        // Sides 2 and 4 show the rotated X component plus FrameDeltaY2, and the
                        // other sides the rotated Y component plus FrameDeltaX2. Coordinates are
                        // rounded to 3 decimals before scaling.
                        if (isGraph3D)
                        {

                            X1 = (float)(valX + Math.Round(directXRight * (X1Kern + FrameDeltaY2[sx - Int1 + 1]), 3) * Zoom2d);
                            Y1 = valY - (float)(Math.Round(ReinforcementPointZRD[barIndex, i], 3) * Zoom2d);

                            X2 = (float)(valX + Math.Round(directXRight * (X2Kern + FrameDeltaY2[sx - Int1 + 1]), 3) * Zoom2d);
                            Y2 = valY - (float)(Math.Round(ReinforcementPointZRD[barIndex, i + 1], 3) * Zoom2d);
                        }
                        else
                        {
                            X1 = (float)(valX + Math.Round(directXRight * (Y1Kern + FrameDeltaX2[sx - Int1 + 1]), 3) * Zoom2d);
                            Y1 = valY - (float)(Math.Round(ReinforcementPointZRD[barIndex, i], 3) * Zoom2d);
                            X2 = (float)(valX + Math.Round(directXRight * (Y2Kern + FrameDeltaX2[sx - Int1 + 1]), 3) * Zoom2d);
                            Y2 = valY - (float)(Math.Round(ReinforcementPointZRD[barIndex, i + 1], 3) * Zoom2d);
                        }

                        g.DrawLine(activePen, X1, Y1, X2, Y2);

                        // Adds a 0.05-unit hook at the bar's start, pointing toward the span axis
                        // and downward on screen. The end hook below points toward the axis and
                        // upward.
                        if (i == 1)
                        {
                            float sideX = isGraph3D
                                ? (float)(valX + Math.Round(directXRight * FrameDeltaY2[sx - Int1 + 1], 3) * Zoom2d)
                                : (float)(valX + Math.Round(directXRight * FrameDeltaX2[sx - Int1 + 1], 3) * Zoom2d);
                            int sideSign = X1 > sideX ? -1 : 1;
                            float startHookX = (float)(X1 + sideSign * 0.05 * Zoom2d);
                            float startHookY = (float)(Y1 + 0.05 * Zoom2d);
                            g.DrawLine(activePen, X1, Y1, startHookX, startHookY);
                        }

                        if (i == pointNumber - 1)
                        {
                            float sideX = isGraph3D
                                ? (float)(valX + Math.Round(directXRight * FrameDeltaY2[sx - Int1 + 1], 3) * Zoom2d)
                                : (float)(valX + Math.Round(directXRight * FrameDeltaX2[sx - Int1 + 1], 3) * Zoom2d);
                            int sideSign = X2 > sideX ? -1 : 1;
                            float endApproachX = (float)(X2 + sideSign * 0.05 * Zoom2d);
                            float endApproachY = (float)(Y2 - 0.05 * Zoom2d);
                            g.DrawLine(activePen, X2, Y2, endApproachX, endApproachY);
                        }
                    }
                }
            }


            // Each stirrup is drawn as one green line through the same rotation and span mapping
            // as bars. It runs from point 1 to point 2 on sides 2 and 4, and from point 1 to point
            // 4 otherwise.
            if (veiwRenforcementShear == 1)
            {

                for (int stirrupIndex = 1; stirrupIndex <= stirrupsNumber; stirrupIndex++)
                {
                    int stirrupIsSpan = stirrupInSpan[stirrupIndex];
                    AamoodFirstBeam = F.AamoodElement[selectedAamood].SpanBeams[(sx - stirrupIsSpan) + 1, 1];
                    double angle = -StructuralModelAnalysisBridge.GetFrameRotateAngle(AamoodFirstBeam) * Math.PI / 180 + (Math.PI / 2);
                    double ca = Math.Cos(angle);
                    double sa = Math.Sin(angle);

                    double tx = stirrupPointXR[stirrupIndex, 1];
                    double ty = stirrupPointYR[stirrupIndex, 1];
                    double X1Kern = tx * ca - ty * sa;
                    double Y1Kern = tx * sa + ty * ca;

                    tx = stirrupPointXR[stirrupIndex, 2];
                    ty = stirrupPointYR[stirrupIndex, 2];
                    double X2Kern = tx * ca - ty * sa;
                    double Y2Kern = tx * sa + ty * ca;


                    tx = stirrupPointXR[stirrupIndex, 4];
                    ty = stirrupPointYR[stirrupIndex, 4];
                    double X4Kern = tx * ca - ty * sa;
                    double Y4Kern = tx * sa + ty * ca;

                    if (anySide == 2 | anySide == 4)
                    {
                        X1 = (float)(valX + Math.Round(directXRight * (X1Kern + FrameDeltaY2[(sx - stirrupIsSpan) + 1]), 3) * Zoom2d);
                        Y1 = valY - (float)(Math.Round(stirrupPointZR[stirrupIndex, 1], 3) * Zoom2d);
                        X2 = (float)(valX + Math.Round(directXRight * (X2Kern + FrameDeltaY2[(sx - stirrupIsSpan) + 1]), 3) * Zoom2d);
                        Y2 = valY - (float)(Math.Round(stirrupPointZR[stirrupIndex, 2], 3) * Zoom2d);
                        g.DrawLine(penGreen, X1, Y1, X2, Y2);
                    }
                    else
                    {
                        X1 = (float)(valX + Math.Round(directXRight * (Y1Kern + FrameDeltaX2[(sx - stirrupIsSpan) + 1]), 3) * Zoom2d);
                        Y1 = valY - (float)(Math.Round(stirrupPointZR[stirrupIndex, 1], 3) * Zoom2d);
                        X2 = (float)(valX + Math.Round(directXRight * (Y4Kern + FrameDeltaX2[(sx - stirrupIsSpan) + 1]), 3) * Zoom2d);
                        Y2 = valY - (float)(Math.Round(stirrupPointZR[stirrupIndex, 4], 3) * Zoom2d);
                        g.DrawLine(penGreen, X1, Y1, X2, Y2);
                    }


                }


            }



            // Clamps the counts so the 1-based loops below never index past BarG or
            // MultiLineBarsG.
            if (theBarsNumber < 0) theBarsNumber = 0;
            if (RecBarsNumber < 0) RecBarsNumber = 0;
            if (theBarsNumber >= BarG.Length) theBarsNumber = BarG.Length - 1;
            if (RecBarsNumber >= MultiLineBarsG.Length) RecBarsNumber = MultiLineBarsG.Length - 1;
            int[] newBarNum = new int[theBarsNumber + 1];
            // xmin doubles the section strip's sizes relative to the elevation: bar diameters, tie
            // thickness, offsets inside sheaths and beam outlines.
            float xmin = 2f;
            for (int segment = 1; segment <= theBarsNumber; segment++)
            {
                if (BarG[segment] == null) continue;
                newBarNum[segment] = segment;
                // With directXLeft = 1 the bar sits at startX2d + XR*Zoom2d. With -1 it sits at
                // startX2d + (-6 - XR)*Zoom2d, a mirror about x = -3 units.
                double mx = BarG[segment].XR+3;
                X1 = (float)((startX2d + (-3 + (directXLeft * mx)) * Zoom2d));
                Y1 = (float)(startY2d - BarG[segment].YR * Zoom2d);
                BarG[segment].X2D = X1;
                BarG[segment].Y2D = Y1;
                BarG[segment].D2D = (float)(BarG[segment].DR * Zoom2d * xmin);
            }

            // Dimension MultiLineBars (like Recs)
            for (int segment = 1; segment <= RecBarsNumber; segment++)
            {
                // Null slots are skipped. The centre is placed without mirroring, and edge, point
                // and corner coordinates, which must have PointNumbers + 2 entries, are mapped
                // relative to it.
                if (this.MultiLineBarsG[segment] == null) continue;
                double cx = this.MultiLineBarsG[segment].CenterX;
                double cy = this.MultiLineBarsG[segment].CenterY;
                float centerX = (float)(startX2d + cx * Zoom2d);
                float centerY = (float)(startY2d - cy * Zoom2d);
                this.MultiLineBarsG[segment].CenterX2D = centerX;
                this.MultiLineBarsG[segment].CenterY2D = centerY;
                this.MultiLineBarsG[segment].TIED2D = (float)(this.MultiLineBarsG[segment].TIEDR * Zoom2d) * xmin;

                // Convert edge/vertex/corner coords to 2D
                for (int p = 1; p <= this.MultiLineBarsG[segment].PointNumbers + 2; p++)
                {
                    MapSectionPointTo2D(this.MultiLineBarsG[segment].EDX1R[p],
                        this.MultiLineBarsG[segment].EDY1R[p], cx, cy, centerX, centerY, directXLeft, xmin, out X1, out Y1);
                    MapSectionPointTo2D(this.MultiLineBarsG[segment].EDX2R[p],
                        this.MultiLineBarsG[segment].EDY2R[p], cx, cy, centerX, centerY, directXLeft, xmin, out X2, out Y2);
                    this.MultiLineBarsG[segment].EDX12D[p] = X1;
                    this.MultiLineBarsG[segment].EDY12D[p] = Y1;
                    this.MultiLineBarsG[segment].EDX22D[p] = X2;
                    this.MultiLineBarsG[segment].EDY22D[p] = Y2;
                    MapSectionPointTo2D(this.MultiLineBarsG[segment].PointXR[p],
                        this.MultiLineBarsG[segment].PointYR[p], cx, cy, centerX, centerY, directXLeft, xmin, out X1, out Y1);
                    this.MultiLineBarsG[segment].PointX2D[p] = X1;
                    this.MultiLineBarsG[segment].PointY2D[p] = Y1;
                    MapSectionPointTo2D(this.MultiLineBarsG[segment].CornerXR[p],
                        this.MultiLineBarsG[segment].CornerYR[p], cx, cy, centerX, centerY, directXLeft, xmin, out X1, out Y1);
                    this.MultiLineBarsG[segment].CornerX2D[p] = X1;
                    this.MultiLineBarsG[segment].CornerY2D[p] = Y1;
                }

                // Position inner bars for this MultiLineBar
                for (int segment2 = 1; segment2 <= theBarsNumber; segment2++)
                {
                    if (BarG[segment2] == null) continue;
                    if (BarG[segment2].InREC != segment) continue;
                    double barDx = BarG[segment2].XR - cx;
                    double barDy = BarG[segment2].YR - cy;
                    BarG[segment2].X2D = (float)(centerX + directXLeft * barDx * Zoom2d * xmin);
                    BarG[segment2].Y2D = (float)(centerY - directXLeft * barDy * Zoom2d * xmin);
                }
            }

            // Draw beams in section
            PointF[] A = new PointF[6];
            // Draws each span's section as a rectangle centred 3 units left of the origin at the
            // mid-height of its beam's joints. The rectangle is doubled by xmin, rotated by the
            // frame angle and sign-flipped by directXLeft. A[5] repeats A[1] to close the outline.
            for (int i = 0; i < sx; i++)
            {
                AamoodFirstBeam = F.AamoodElement[selectedAamood].SpanBeams[i + 1, 1];
                int firstJ = StructuralModelAnalysisBridge.GetFrameFirstJoint(AamoodFirstBeam);
                int secondJ = StructuralModelAnalysisBridge.GetFrameSecondJoint(AamoodFirstBeam);
                X1 = (float)(startX2d - 3 * Zoom2d);

                Y1 = (float)(startY2d - ((StructuralModelAnalysisBridge.GetZ(firstJ) + StructuralModelAnalysisBridge.GetZ(secondJ)) / 2) * Zoom2d);

                double ang = StructuralModelAnalysisBridge.GetFrameRotateAngle(AamoodFirstBeam);
                double angR = -(ang * Math.PI / 180);

                double tw = (WidthSec[sx - i] / 2 * xmin);
                double hw = (HeightSec[sx - i] / 2 * xmin);

                double[,] P = {{-tw, hw},{tw, hw},{tw, -hw},{-tw, -hw}};
                for (int j = 0; j < 4; j++)
                {
                    double F1 = P[j, 0];
                    double F2 = P[j, 1];

                    // Rotation by angR. At a frame angle of 90°, cos is 0 and sin is -1, so F3 =
                    // -F2 and F4 = F1, which swaps width and height.
                    double F3 = F1 * Math.Cos(angR) + F2 * Math.Sin(angR);
                    double F4 = -(F1 * Math.Sin(angR)) + (F2 * Math.Cos(angR));
                    F3 = F3 * directXLeft;
                    F4 = F4 * directXLeft;
                    A[j + 1].X = X1 + (float)(F3 * Zoom2d);
                    A[j + 1].Y = Y1 - (float)(F4 * Zoom2d);
                }

                A[5] = A[1];
                // Gray 25% hatch over a faint translucent white, so the grid shows through the
                // filled section.
                HatchBrush myHatch = new HatchBrush(HatchStyle.Percent25, Color.Gray, Color.FromArgb(30, Color.White));
                g.FillPolygon(myHatch, new PointF[] { A[1], A[2], A[3], A[4] });

                for (int j = 1; j <= 4; j++)
                    g.DrawLine(penBlack, A[j], A[j + 1]);

            }

            // Draw MultiLineBars (like Recs but with point files)
            // Outer shape drawn in gray, innermost bars drawn separately by BarG loop

            for (int segment = 1; segment <= RecBarsNumber; segment++)
            {
                if (this.MultiLineBarsG[segment] == null) continue;

                // Draw edge lines as thick gray lines (steel sheath representation)
                float lineW = this.MultiLineBarsG[segment].TIED2D;
                float halfLineW = lineW / 2;
                Pen mlbPen = new Pen(Color.Gray, (float)lineW);                
                Pen mlbPenEdge = new System.Drawing.Pen(System.Drawing.Color.Black, 1);


                int np = this.MultiLineBarsG[segment].PointNumbers;
                for (int p = 1; p <= np + 1; p++)
                {
                    // Only the first edge's selection flag is checked. When it is set, every edge
                    // of this sheath switches to a 2 px navy dashed pen.
                    if (this.MultiLineBarsG[segment].EDSelected[1] == 1)
                    {
                        mlbPen = new System.Drawing.Pen(System.Drawing.Color.Navy, 2);
                        float[] dashPattern = { 5f, 3f, 5f , 3f };
                        mlbPen.DashPattern = dashPattern;
                    }
                    X1 = this.MultiLineBarsG[segment].EDX12D[p];
                    Y1 = this.MultiLineBarsG[segment].EDY12D[p];
                    X2 = this.MultiLineBarsG[segment].EDX22D[p];
                    Y2 = this.MultiLineBarsG[segment].EDY22D[p];

                    // Draw as thick gray line to represent steel sheath
                    g.DrawLine(mlbPen, X1, Y1, X2, Y2);

                    // Corner arc
                    float cornerR = (float)(2 * this.MultiLineBarsG[segment].CornerDR[p] * Zoom2d * xmin);
                    // Corner arcs are drawn only when their diameter, 2 * CornerDR * Zoom2d * 2,
                    // reaches 3 px. The start angle is moved back 2° and the sweep lengthened by
                    // 4° so the arc overlaps the straight edges. Both values are negated because
                    // screen y points down.
                    if (cornerR >= 3)
                    {
                        float cc1 = this.MultiLineBarsG[segment].CornerAngle1[p] - 2;
                        float cc2 = this.MultiLineBarsG[segment].CornerAngle2[p] + 4;
                        X1 = this.MultiLineBarsG[segment].CornerX2D[p];
                        Y1 = this.MultiLineBarsG[segment].CornerY2D[p];
                        g.DrawArc(mlbPen,
                            X1 - cornerR / 2, Y1 - cornerR / 2,
                            cornerR, cornerR, -cc1, -cc2);
                    }
                }
            }

            // Draw BarG 
            myBrushNavy = new SolidBrush(Color.Black);
            SolidBrush mySelectedBrush = new SolidBrush(Color.OrangeRed);
            for (int segment = 1; segment <= theBarsNumber; segment++)
            {
                if (this.BarG[segment] == null) continue;

                // A linked selection is also written back to Selected, so the bar stays marked
                // after this draw.
                bool barLinkedSel = IsSectionBarLinkedSelected(segment);
                if (barLinkedSel) this.BarG[segment].Selected = 1;

                System.Drawing.Pen markPen = new System.Drawing.Pen(System.Drawing.Color.Red, 1);

                X1 = this.BarG[segment].X2D;
                Y1 = this.BarG[segment].Y2D;

                // Each bar is a filled circle of diameter D2D with a red cross of half-length D2D.
                // Selected bars get an extra OrangeRed diagonal cross.
                g.FillEllipse(barLinkedSel ? mySelectedBrush : myBrushNavy,
                    X1 - this.BarG[segment].D2D / 2,
                    Y1 - this.BarG[segment].D2D / 2,
                    this.BarG[segment].D2D, this.BarG[segment].D2D);

                float DD = this.BarG[segment].D2D;

                g.DrawLine(markPen, X1 - DD, Y1, X1 + DD, Y1);
                g.DrawLine(markPen, X1, Y1 - DD, X1, Y1 + DD);

                if (this.BarG[segment].Selected == 1 | barLinkedSel)
                {
                    markPen = new System.Drawing.Pen(System.Drawing.Color.OrangeRed, 2);
                    g.DrawLine(markPen, X1 - DD, Y1 - DD, X1 + DD, Y1 + DD);
                    g.DrawLine(markPen, X1 + DD, Y1 - DD, X1 - DD, Y1 + DD);
                }
            }
            // Axes are drawn last so they lie on top of all bars and sections.
            DrawElevationAxes(g, directXRight);
            DrawSectionStripAxes(g, directXLeft, xmin);
        }
    }
}
