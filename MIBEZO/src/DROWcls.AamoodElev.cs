/*
 * Draws annotations for every entry of F.AamoodElement onto the image of the selected elevation,
 * working in three stages. First it finds the plan angle of the elevation and a plane through its
 * stored points. Next it tests each element's beams against that plane. For each element with a
 * match it then draws name labels, stirrup zone marks, section and bar text, grouped bar lines,
 * longitudinal bars with end hooks and stirrup segments. All input is shared state read from
 * Myglobals, F, Aamood and StructuralModelAnalysisBridge. Each drawing step is gated by its own
 * Aamood show flag, and everything is drawn onto the Graphics taken from the elevation image once
 * at the start.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MIBEZO
{
    partial class DROWcls
    {
        public void DrawAamoodelev()
        {
            // The whole method does nothing when Myglobals.DrawDiagram equals 3; every other value
            // runs the full drawing.
            if (Myglobals.DrawDiagram != 3)
            {
                // محاسبه زاویه
                double Xa = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
                // The plan angle comes from elevation point 1 and point 1 + AllLevels of the
                // selected elevation, using only their X and Y.
                double Ya = Myglobals.elevPointY[Myglobals.Selectedelev, 1];
                double Xb = Myglobals.elevPointX[Myglobals.Selectedelev, 1 + AllLevels];
                double Yb = Myglobals.elevPointY[Myglobals.Selectedelev, 1 + AllLevels];
                // Atan2 returns radians in (-π, π], which are converted to degrees and then
                // shifted into [0, 360). For example, Xa=0, Ya=0, Xb=0, Yb=-5 gives -90°, which
                // becomes 270.
                double theta = Math.Atan2((Yb - Ya), (Xb - Xa));
                theta = theta * 180 / Math.PI;

                if (theta < 0)
                    theta += 360;

                // محاسبه صفحه دوران
                double x1, y1, z1, x2, y2, z2, x3, y3, z3;
                // Points 1 and 2 of the selected elevation fix two of the three points of the
                // plane; the third is searched for below.
                x1 = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
                y1 = Myglobals.elevPointY[Myglobals.Selectedelev, 1];
                z1 = Myglobals.elevPointZ[Myglobals.Selectedelev, 1];
                x2 = Myglobals.elevPointX[Myglobals.Selectedelev, 2];
                y2 = Myglobals.elevPointY[Myglobals.Selectedelev, 2];
                z2 = Myglobals.elevPointZ[Myglobals.Selectedelev, 2];
                // If no later point qualifies, the third point stays at the origin and the plane
                // is built from that.
                x3 = 0;
                y3 = 0;
                z3 = 0;

                // Scans points 3 to elevPointNumbers for a third point. A point is a candidate
                // only if its X or its Y differs from point 1.
                for (int i = 3; i <= Myglobals.elevPointNumbers[Myglobals.Selectedelev]; i++)
                {
                    double x0 = Myglobals.elevPointX[Myglobals.Selectedelev, i];
                    double y0 = Myglobals.elevPointY[Myglobals.Selectedelev, i];
                    double z0 = Myglobals.elevPointY[Myglobals.Selectedelev, i];

                    // The single | evaluates both comparisons; the result is true when either X or
                    // Y differs from point 1.
                    if (Myglobals.elevPointX[Myglobals.Selectedelev, i] != x1 | Myglobals.elevPointY[Myglobals.Selectedelev, i] != y1)
                    {
                        x3 = Myglobals.elevPointX[Myglobals.Selectedelev, i];
                        y3 = Myglobals.elevPointY[Myglobals.Selectedelev, i];
                        z3 = Myglobals.elevPointZ[Myglobals.Selectedelev, i];
                        // The search stops at the first candidate whose X, Y and Z are all
                        // non-zero and whose plan distance from point 2 is at least 1. Otherwise
                        // the last candidate seen is kept.
                        if ((x3 != 0) & (y3 != 0) & (z3 != 0) & Math.Sqrt(Math.Pow(x3 - x2, 2) + Math.Pow(y3 - y2, 2)) >= 1)
                            break;
                    }
                }

                double P1, P2, Q1, Q2, R1, R2, Pa, Pb, Pc;
                // P, Q and R hold the X, Y and Z components of the two edge vectors from point 1
                // to point 2 and from point 1 to point 3.
                P1 = x2 - x1;
                P2 = x3 - x1;
                Q1 = y2 - y1;
                Q2 = y3 - y1;
                R1 = z2 - z1;
                R2 = z3 - z1;
                // (Pa, Pb, Pc) is the cross product of the two edge vectors, which gives the plane
                // normal. For example, points (0,0,0), (1,0,0) and (0,0,1) give edges (1,0,0) and
                // (0,0,1), and the normal is (0,-1,0).
                Pa = Q1 * R2 - R1 * Q2;
                Pb = R1 * P2 - P1 * R2;
                Pc = P1 * Q2 - Q1 * P2;
                // Pd places the plane through point 1, so Pa·x + Pb·y + Pc·z + Pd is zero on the
                // plane. In the example above Pd = 0 and the plane is y = 0.
                double Pd = -Pa * x1 - Pb * y1 - Pc * z1;

                double x, z, ys, yj, yd, yk, y, yz, m;
                x = 0;
                z = 0;
                ys = 0;
                yj = 0;
                yd = 0;
                yk = 0;
                y = 0;
                yz = 0;
                m = 0;
                float startX = 0, startY = 0, endX = 0, endY = 0, zoneStartY = 0, zoneEndY = 0;

                string text = "";
                // Every line and string in this method is drawn on this one Graphics object, which
                // comes from the image of the elevation base for F.
                Graphics g = Classes.ElevationView.ElevVisualStyle.FromElevImage(Classes.ViewHosting.ViewRenderTargets.ElevBaseOr(F).Image);
                // Pen2 (green, width 1) is used for bar groups, thin bars and stirrups. Pen3
                // (green, width 2) is used for bar kinds above 8, and Pen4 (dark gray) for the
                // stirrup zone lines.
                Pen Pen1 = new Pen(Color.Blue, 1);
                Pen Pen2 = new Pen(Color.Green, 1);
                Pen Pen3 = new Pen(Color.Green, 2);
                Pen Pen4 = new Pen(Color.DarkGray, 1);
                float[] dashValues = { 5, 3, 5, 3 };

                // The name labels use a fixed pixel size from Myglobals.TheFontSize, so they do
                // not scale with zoom.
                Font DrawFont = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Bold, GraphicsUnit.Pixel);

                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                SolidBrush DrawBrush = new SolidBrush(Color.Black);
                // The annotation fonts scale with zoom at 0.08 pixels per zoom unit, so a Zoomelev
                // of 100 gives 8-pixel text. DrawFontSF is also used as the line height when the
                // Dis and S labels are stacked.
                float DrawFontS = (float)(0.08 * Myglobals.Zoomelev);
                Font DrawFontSS = new Font("Tahoma", DrawFontS, FontStyle.Regular, GraphicsUnit.Pixel);
                float DrawFontSF = (float)(0.08 * Myglobals.Zoomelev);
                Font DrawFontS2 = new Font("Tahoma", DrawFontSF, FontStyle.Regular, GraphicsUnit.Pixel);

                // si receives the first beam of a matched element.
                int si = 0;
                // Elements are indexed from 1 through Aamood.Number. Each one gets a fresh brush,
                // which is red for Type 2 and black otherwise.
                for (int rnum = 1; rnum <= Aamood.Number; rnum++)
                {
                    DrawBrush = new SolidBrush(Color.Black);
                    if (F.AamoodElement[rnum].Type == 2)
                        DrawBrush = new SolidBrush(Color.Red);                
                    
                    // T starts at 1 and is set to 0 once any beam of this element passes the plane
                    // test below. Every later drawing step for the element depends on that.
                    int T = 1;
                    for (int i = 1; i <= F.AamoodElement[rnum].SpanNumber; i++)     // پیدا کردن قاب مورد نظر
                    {
                        // Walks each beam of each span. N is the frame index that is passed to
                        // StructuralModelAnalysisBridge.
                        for (int k = 1; k <= F.AamoodElement[rnum].SpanBeamsNumber[i]; k++)
                        {
                            int OK1 = 0;
                            int OK2 = 0;
                            int OK3 = 0;
                            int N = F.AamoodElement[rnum].SpanBeams[i, k];

                            // Substitutes the first joint's coordinates into the plane expression.
                            // OK1 is set when its absolute value is within ElevationTollerance.
                            // The expression equals the point's distance from the plane multiplied
                            // by the length of (Pa, Pb, Pc), so the tolerance is compared against
                            // that scaled value.
                            x = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(N));
                            y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(N));
                            z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(N));
                            ys = Pa * x;
                            yj = Pb * y;
                            yd = Pc * z;
                            yk = ys + yj + yd;
                            if (Math.Abs(yk + Pd) <= Myglobals.ElevationTollerance)
                                OK1 = 1;

                            // Runs the same plane test for the second joint of the frame, which
                            // sets OK2.
                            x = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(N));
                            y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(N));
                            z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(N));
                            ys = Pa * x;
                            yj = Pb * y;
                            yd = Pc * z;
                            yk = ys + yj + yd;
                            if (Math.Abs(yk + Pd) <= Myglobals.ElevationTollerance)
                                OK2 = 1;

                            // A beam counts as lying in the plane only when both of its end joints
                            // pass the test.
                            if ((OK1 == 1) & (OK2 == 1))
                                OK3 = 1;

                            // A match needs both an in-plane beam and a frame visibility value of
                            // 0. The first such beam ends both loops through T = 0.
                            if ((StructuralModelAnalysisBridge.GetFrameVisible(N) == 0) & (OK3 == 1))
                            {
                                si = F.AamoodElement[rnum].SpanBeams[1, 1];
                                T = 0;
                                break;
                            }
                        }
                        if (T == 0)
                            break;
                    }

                    // The element is drawn only if a beam matched. Elements with no in-plane beam
                    // of visibility 0 are skipped entirely.
                    if (T == 0)  // قابی که نقاط ابتدا و انتهای آن کسر شود
                    {
                        int spaannumber = F.AamoodElement[rnum].SpanNumber;
                        // When UniqueNamesShow is 1, each span gets a label of the form Name_j,
                        // placed at the midpoint between its first joint and its last joint.
                        if (Aamood.UniqueNamesShow == 1)
                        {
                            for (int j = 1; j <= spaannumber; j++)
                            {
                                // Num1 is the first beam of span j. Num2 starts as the last beam
                                // of the span and is then replaced by that beam's second joint, so
                                // the label covers the whole span.
                                int Num1 = F.AamoodElement[rnum].SpanBeams[j, 1];
                                int firstJoint = StructuralModelAnalysisBridge.GetFrameFirstJoint(Num1);
                                int Num2 = F.AamoodElement[rnum].SpanBeams[j, F.AamoodElement[rnum].SpanBeamsNumber[j]];
                                Num2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(Num2);
                                int rotatef = 0;
                                double framerotate1 = StructuralModelAnalysisBridge.GetFrameRotateAngle(Num1);
                                // Adds the frame's own rotation to the plan angle of the elevation
                                // and subtracts 360 once when the sum is above 360. rotatef is 1
                                // for sums in (45, 135) or (225, 315). For example, theta 90 with
                                // a rotation of 0 gives 90, so rotatef is 1.
                                double framerotate2 = theta + framerotate1;
                                if (framerotate2 > 360)
                                    framerotate2 -= 360;
                                if ((framerotate2 > 45 & framerotate2 < 135) || (framerotate2 > 225 & framerotate2 < 315))
                                    rotatef = 1;

                                // When rotatef is 1, the horizontal offsets come from the frame's
                                // DeltaY values; otherwise they come from DeltaX. Both are
                                // multiplied by Zoomelev to convert them to pixels.
                                if (rotatef == 1)
                                {
                                    startX = StructuralModelAnalysisBridge.GetDisplayElevX(firstJoint) + (float)(StructuralModelAnalysisBridge.GetFrameDeltaY1(Num1) * Myglobals.Zoomelev);
                                    endX = StructuralModelAnalysisBridge.GetDisplayElevX(Num2) + (float)(StructuralModelAnalysisBridge.GetFrameDeltaY2(Num1) * Myglobals.Zoomelev);
                                }
                                else
                                {
                                    startX = StructuralModelAnalysisBridge.GetDisplayElevX(firstJoint) + (float)(StructuralModelAnalysisBridge.GetFrameDeltaX1(Num1) * Myglobals.Zoomelev);
                                    endX = StructuralModelAnalysisBridge.GetDisplayElevX(Num2) + (float)(StructuralModelAnalysisBridge.GetFrameDeltaX2(Num1) * Myglobals.Zoomelev);
                                }
                                startY = StructuralModelAnalysisBridge.GetDisplayElevY(firstJoint);
                                endY = StructuralModelAnalysisBridge.GetDisplayElevY(Num2);
                                float midpointX = (startX + endX) / 2;
                                float midpointY = (startY + endY) / 2;

                                string Text1 = F.AamoodElement[rnum].Name + "_" + j.ToString();
                                int textheight = Convert.ToInt32(g.MeasureString(Text1, DrawFont).Width / 2);
                                // The label is placed 5 pixels to the right of the span midpoint,
                                // with its top at the midpoint's Y.
                                g.DrawString(Text1, DrawFont, DrawBrush, midpointX + 5, midpointY);

                            }
                        }
                        // All reinforcement drawing below, including the stirrup segments, runs
                        // only when the element has at least one entry in ReinforcementBarNumberD.
                        if (F.AamoodElement[rnum].ReinforcementBarNumberD > 0)
                        {
                            // نمایش کدهای آرماتوری
                            if ((Aamood.SubReinforcementSShow == 1) || (Aamood.SubReinforcementShow == 1) || (Aamood.UniqueNamesShow == 1))
                            {
                                // bmax and hmax are the largest section B and D over the first
                                // beams of all spans. A missing section counts as 0. One of them
                                // becomes m, which moves the text columns clear of the widest
                                // section.
                                double bmax = 0, hmax = 0;
                                for (int j = 1; j <= spaannumber; j++)
                                {
                                    int N1 = F.AamoodElement[rnum].SpanBeams[j, 1];
                                    double B;
                                    if (SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(N1), out var secB) && secB != null)
                                        B = secB.B;
                                    else
                                        B = 0;
                                    double H;
                                    if (SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(N1), out var secH) && secH != null)
                                        H = secH.D;
                                    else
                                        H = 0;
                                    if (B > bmax) bmax = B;
                                    if (H > hmax) hmax = H;
                                }
                                // esopm alternates between +1 and -1 from one span to the next,
                                // shifting the bar group columns by ±0.3 zoom units.
                                int esopm = 1;
                                // The loop runs from 0, so span j+1 is drawn while the per-span
                                // data arrays are read at index spaannumber - j, in reverse order.
                                // With 3 spans, j=0 reads index 3 and j=2 reads index 1.
                                for (int j = 0; j < spaannumber; j++)
                                {
                                    int N1 = F.AamoodElement[rnum].SpanBeams[j + 1, 1];
                                    double B = 0;
                                    if (SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(N1), out var secB) && secB != null)
                                        B = secB.B;
                                    double H = 0;
                                    if (SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(N1), out var secH) && secH != null)
                                        H = secH.D;
                                    int Num1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(N1);
                                    int Num2 = F.AamoodElement[rnum].SpanBeams[j + 1, F.AamoodElement[rnum].SpanBeamsNumber[(j + 1)]];
                                    Num2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(Num2);
                                    // Span end points in display coordinates. yz is the real Z of
                                    // the first joint, and it is the base for the stirrup zones.
                                    startX = StructuralModelAnalysisBridge.GetDisplayElevX(Num1);
                                    startY = StructuralModelAnalysisBridge.GetDisplayElevY(Num1);
                                    endX = StructuralModelAnalysisBridge.GetDisplayElevX(Num2);
                                    endY = StructuralModelAnalysisBridge.GetDisplayElevY(Num2);
                                    yz = StructuralModelAnalysisBridge.GetZ(Num1);
                                    int rotatef = 0;
                                    double framerotate1 = StructuralModelAnalysisBridge.GetFrameRotateAngle(N1);
                                    // Uses the same orientation rule as for the labels, this time
                                    // applied to the span's first beam N1.
                                    double framerotate2 = theta + framerotate1;
                                    if (framerotate2 > 360)
                                        framerotate2 -= 360;
                                    if ((framerotate2 > 45 & framerotate2 < 135) || (framerotate2 > 225 & framerotate2 < 315))
                                        rotatef = 1;
                                    float startX1 = startX;
                                    float endX1 = 0;
                                    m = 0;

                                    // startX1 becomes the section centre line, found from the
                                    // joint X plus DeltaY2 when rotatef is 1 or DeltaX2 otherwise.
                                    // The drawn half width uses B in the first case and H in the
                                    // second, and m is set to match.
                                    if (rotatef == 1)
                                    {
                                        startX1 += (float)(StructuralModelAnalysisBridge.GetFrameDeltaY2(N1) * Myglobals.Zoomelev);
                                        startX = startX1 - (float)((B / 2) * Myglobals.Zoomelev);
                                        endX = startX1 + (float)((B / 2) * Myglobals.Zoomelev);
                                        endX1 = endX;
                                        m = bmax;
                                    }
                                    else
                                    {
                                        startX1 += (float)(StructuralModelAnalysisBridge.GetFrameDeltaX2(N1) * Myglobals.Zoomelev);
                                        startX = startX1 - (float)((H / 2) * Myglobals.Zoomelev);
                                        endX = startX1 + (float)((H / 2) * Myglobals.Zoomelev);
                                        endX1 = endX;
                                        m = hmax;
                                    }

                                    // Draws three stacked zones called bottom, middle and top.
                                    // Each starts where the previous one ended, beginning at yz,
                                    // and each is as long as its AsawerDis value. Screen Y is
                                    // startYelev minus z times zoom. For example, with startYelev
                                    // 500, zoom 20, yz 3 and a bottom Dis of 0.5, the zone runs
                                    // from Y 440 to Y 430.
                                    if (Aamood.SubReinforcementSShow == 1)
                                    {
                                        // The zone ticks sit 0.25 zoom units outside half of m,
                                        // measured from the section centre line.
                                        startX = startX1 + (float)((m / 2 + 0.25) * Myglobals.Zoomelev);

                                        // u and w are equal here, so the first line drawn is a
                                        // horizontal base line at the level of yz, reaching to
                                        // endX1.
                                        double u = yz;
                                        double w = u;
                                        zoneStartY = Myglobals.startYelev - (float)(u * Myglobals.Zoomelev);
                                        zoneEndY = Myglobals.startYelev - (float)(w * Myglobals.Zoomelev);

                                        g.DrawLine(Pen4, startX + (float)(0.2 * Myglobals.Zoomelev), zoneEndY, endX1, zoneEndY);

                                        u = yz;
                                        w = u + F.AamoodElement[rnum].AsawerDisBottom[spaannumber - j];
                                        zoneStartY = Myglobals.startYelev - (float)(u * Myglobals.Zoomelev);
                                        zoneEndY = Myglobals.startYelev - (float)(w * Myglobals.Zoomelev);

                                        // Each zone draws a vertical tick over its height and a
                                        // horizontal line at its top edge, running from 0.2 zoom
                                        // units past the tick to endX1.
                                        g.DrawLine(Pen4, startX, zoneStartY, startX, zoneEndY);
                                        g.DrawLine(Pen4, startX + (float)(0.2 * Myglobals.Zoomelev), zoneEndY, endX1, zoneEndY);

                                        text = "Dis= " + Math.Round(F.AamoodElement[rnum].AsawerDisBottom[spaannumber - j], 3).ToString();
                                        // The Dis label is centred vertically in the zone by
                                        // subtracting half the font height from the zone midpoint.
                                        // The S label is placed 1.2 font heights below it.
                                        zoneStartY = (zoneStartY + zoneEndY) / 2 - DrawFontSF / 2;
                                        g.DrawString(text, DrawFontS2, DrawBrush, startX - 0, zoneStartY);

                                        text = "S= " + Math.Round(F.AamoodElement[rnum].AsawerSBottom[spaannumber - j], 3).ToString();
                                        zoneStartY += (float)(1.2 * DrawFontSF);
                                        g.DrawString(text, DrawFontS2, DrawBrush, startX - 0, zoneStartY);

                                        // The middle zone starts where the bottom zone ended,
                                        // because u takes the previous w.
                                        u = w;
                                        w = u + F.AamoodElement[rnum].AsawerDisMiddle[spaannumber - j];
                                        zoneStartY = Myglobals.startYelev - (float)(u * Myglobals.Zoomelev);
                                        zoneEndY = Myglobals.startYelev - (float)(w * Myglobals.Zoomelev);

                                        g.DrawLine(Pen4, startX, zoneStartY, startX, zoneEndY);
                                        g.DrawLine(Pen4, startX + (float)(0.2 * Myglobals.Zoomelev), zoneEndY, endX1, zoneEndY);

                                        text = "Dis= " + Math.Round(F.AamoodElement[rnum].AsawerDisMiddle[spaannumber - j], 3).ToString();
                                        zoneStartY = (zoneStartY + zoneEndY) / 2 - DrawFontSF / 2;
                                        g.DrawString(text, DrawFontS2, DrawBrush, startX - 0, zoneStartY);

                                        text = "S= " + Math.Round(F.AamoodElement[rnum].AsawerSMiddle[spaannumber - j], 3).ToString();
                                        zoneStartY += (float)(1.2 * DrawFontSF);
                                        g.DrawString(text, DrawFontS2, DrawBrush, startX - 0, zoneStartY);

                                        // The top zone is stacked on the middle zone in the same
                                        // way.
                                        u = w;
                                        w = u + F.AamoodElement[rnum].AsawerDisTop[spaannumber - j];
                                        zoneStartY = Myglobals.startYelev - (float)(u * Myglobals.Zoomelev);
                                        zoneEndY = Myglobals.startYelev - (float)(w * Myglobals.Zoomelev);

                                        g.DrawLine(Pen4, startX, zoneStartY, startX, zoneEndY);
                                        g.DrawLine(Pen4, startX + (float)(0.2 * Myglobals.Zoomelev), zoneEndY, endX1, zoneEndY);

                                        text = "Dis= " + Math.Round(F.AamoodElement[rnum].AsawerDisTop[spaannumber - j], 3).ToString();
                                        zoneStartY = (zoneStartY + zoneEndY) / 2 - DrawFontSF / 2;
                                        g.DrawString(text, DrawFontS2, DrawBrush, startX - 0, zoneStartY);

                                        text = "S= " + Math.Round(F.AamoodElement[rnum].AsawerSTop[spaannumber - j], 3).ToString();
                                        zoneStartY += (float)(1.2 * DrawFontSF);
                                        g.DrawString(text, DrawFontS2, DrawBrush, startX - 0, zoneStartY);
                                    }

                                    // Writes three lines of text 0.8 zoom units outside half of m,
                                    // each 1.2 font heights apart: the section size, the bar count
                                    // with its diameter, and the stirrup count with its diameter.
                                    if (Aamood.UniqueNamesShow == 1)
                                    {
                                        startY = (startY + endY) / 2;
                                        startX = startX1 + (float)((m / 2 + 0.8) * Myglobals.Zoomelev);
                                        text = "Section: (Width= " + B.ToString() + " x " + "Height= " + H.ToString() + ")";
                                        g.DrawString(text, DrawFontSS, DrawBrush, startX, startY);
                                        startY = startY + (float)(1.2 * DrawFontS);
                                        text = "Bars: " + F.AamoodElement[rnum].BarsNumber[spaannumber - j].ToString() + " D " + F.AamoodElement[rnum].BarsDiameter[spaannumber - j].ToString();
                                        g.DrawString(text, DrawFontSS, DrawBrush, startX, startY);
                                        startY = startY + (float)(1.2 * DrawFontS);
                                        // The stirrup figure shown is AsawerNumber plus 1.
                                        text = "Stirrups: " + (F.AamoodElement[rnum].AsawerNumber[spaannumber - j] + 1).ToString() + " D " + F.AamoodElement[rnum].AsawerDiameter[spaannumber - j].ToString();
                                        g.DrawString(text, DrawFontSS, DrawBrush, startX, startY);
                                    }

                                    // Groups the bars of this span by their length, rounded to 3
                                    // decimals, and their diameter. Each group is then drawn once
                                    // as a count.
                                    if (Aamood.SubReinforcementShow == 1)
                                    {
                                        int reinforcenumber = F.AamoodElement[rnum].ReinforcementBarNumberD;
                                        List<int> readydia = new List<int>();
                                        List<int> readynum = new List<int>();
                                        List<double> readylen = new List<double>();
                                        List<double> readyz1 = new List<double>();
                                        List<double> readyz2 = new List<double>();

                                        for (int i = 1; i <= reinforcenumber; i++)
                                        {
                                            // A bar belongs to this span when its
                                            // ReinforcementInGroupD value equals j + 1. This
                                            // compares against the span number directly rather
                                            // than the reversed index used for the other span
                                            // arrays.
                                            int numset = F.AamoodElement[rnum].ReinforcementInGroupD[i];
                                            if (numset == j + 1)
                                            {
                                                double zStart = F.AamoodElement[rnum].ReinforcementPointZRD[i, 1];
                                                double zEnd = F.AamoodElement[rnum].ReinforcementPointZRD[i, 2];
                                                double l = Math.Round((zEnd - zStart), 3);
                                                int d = F.AamoodElement[rnum].ReinforcementDiameterD[i];
                                                bool found = false;
                                                // Lengths are compared for exact equality after
                                                // rounding, so 2.0004 and 2.0001 both become 2 and
                                                // share a group, while 2.0006 becomes 2.001 and
                                                // starts a new group.
                                                for (int k = 0; k < readydia.Count; k++)
                                                {
                                                    if ((l == readylen[k]) & (d == readydia[k]))
                                                    {
                                                        readynum[k] = readynum[k] + 1;
                                                        found = true;
                                                        break;
                                                    }
                                                }
                                                // A new group keeps the Z start and end of its first
                                                // bar. Later bars that match it only raise the
                                                // count.
                                                if (!found)
                                                {
                                                    readynum.Add(1);
                                                    readydia.Add(d);
                                                    readylen.Add(l);
                                                    readyz1.Add(zStart);
                                                    readyz2.Add(zEnd);
                                                }
                                            }
                                        }
                                        for (int i = 0; i < readyz1.Count; i++)
                                        {
                                            // Each group gets its own vertical line, placed (m/2 +
                                            // 1 + 0.5·i + 0.3·esopm) zoom units from the section
                                            // centre line. For example, m = 0.6, i = 1 and esopm =
                                            // -1 give 1.5 zoom units.
                                            startX = startX1 + (float)((m / 2 + 1 + 0.5 * i + 0.3 * esopm) * Myglobals.Zoomelev);
                                            startY = Myglobals.startYelev - (float)(Math.Round(readyz1[i], 3) * Myglobals.Zoomelev);
                                            endX = startX;
                                            endY = Myglobals.startYelev - (float)(Math.Round(readyz2[i], 3) * Myglobals.Zoomelev);
                                            g.DrawLine(Pen2, startX, startY, endX, endY);
                                            text = readynum[i].ToString() + " D " + readydia[i].ToString() + " L= " + readylen[i].ToString() + " m";
                                            // The group text is written at the vertical middle of
                                            // its line.
                                            g.DrawString(text, DrawFontSS, DrawBrush, startX, (startY + endY) / 2);
                                        }
                                    }
                                    // Switches the column shift for the next span.
                                    esopm = -esopm;
                                }
                            }
                            // نمایش فولاد طولی
                            if (Aamood.LReinforcementShow == 1)
                            {
                                // Draws each longitudinal bar of the element. Group numset is
                                // mapped to span spaannumber - numset + 1, so with 3 spans, group
                                // 1 uses the first beam of span 3.
                                for (int j = 1; j <= F.AamoodElement[rnum].ReinforcementBarNumberD; j++)
                                {
                                    int numset = F.AamoodElement[rnum].ReinforcementInGroupD[j];
                                    int N1 = F.AamoodElement[rnum].SpanBeams[spaannumber - numset + 1, 1];
                                    int num1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(N1);

                                    float A1 = StructuralModelAnalysisBridge.GetDisplayElevX(num1);
                                    float A2 = StructuralModelAnalysisBridge.GetDisplayElevY(num1);
                                    // A3 and A4 are the section centre lines from DeltaY2 and
                                    // DeltaX2. The hooks are turned toward whichever of these the
                                    // current branch uses.
                                    float A3 = A1 + (float)(Math.Round(StructuralModelAnalysisBridge.GetFrameDeltaY2(N1), 3) * Myglobals.Zoomelev);
                                    float A4 = A1 + (float)(Math.Round(StructuralModelAnalysisBridge.GetFrameDeltaX2(N1), 3) * Myglobals.Zoomelev);


                                    // A5 is the frame rotation converted to radians plus π/2. A8
                                    // and A9 are the bar's X and Y after rotating into this angle.
                                    // With a rotation of 0 this gives A8 = Y and A9 = X.
                                    double A5 = StructuralModelAnalysisBridge.GetFrameRotateAngle(N1) * Math.PI / 180 + Math.PI / 2;
                                    double A6 = F.AamoodElement[rnum].ReinforcementPointXRD[j, 1];
                                    double A7 = F.AamoodElement[rnum].ReinforcementPointYRD[j, 1];


                                    double A8 = A6 * Math.Cos(A5) + A7 * Math.Sin(A5);   // نقاط چرخیده در مختصه انتهای قاب برای پیدا کردن طول گیردار
                                    double A9 = A6 * Math.Sin(A5) - A7 * Math.Cos(A5); // نقاط چرخیده در مختصه انتهای قاب برای پیدا کردن طول گیردار

                                    int rotatef = 0;
                                    double framerotate1 = StructuralModelAnalysisBridge.GetFrameRotateAngle(N1);
                                    double framerotate2 = theta + framerotate1;
                                    if (framerotate2 > 360)
                                        framerotate2 -= 360;
                                    if ((framerotate2 > 45 & framerotate2 < 135) || (framerotate2 > 225 & framerotate2 < 315))
                                        rotatef = 1;

                                    // The vertical extent of the bar is its ReinforcementPointZRD
                                    // start and end added to the frame's DeltaZ1 and DeltaZ2. Each
                                    // sum is rounded to 3 decimals and then converted to screen Y.
                                    startY = Myglobals.startYelev - (float)(Math.Round(StructuralModelAnalysisBridge.GetFrameDeltaZ1(N1) + F.AamoodElement[rnum].ReinforcementPointZRD[j, 1], 3) * Myglobals.Zoomelev);  // مختصه بتدای میله گرد به صورت عمودی از روی محور
                                    endY = Myglobals.startYelev - (float)(Math.Round(StructuralModelAnalysisBridge.GetFrameDeltaZ2(N1) + F.AamoodElement[rnum].ReinforcementPointZRD[j, 2], 3) * Myglobals.Zoomelev);  // مختصه انتهای میله گرد به صورت عمودی از روی محور


                                    // When rotatef is 1, only bar kinds 1, 5, 6, 9, 13 and 14 are
                                    // drawn, placed at the DeltaY2 centre line plus A8.
                                    if (rotatef == 1)// چنانچه قاب با محور اصلی موازی نباشد و نسبت به آن چرخیده باشد
                                    {
                                        if ((F.AamoodElement[rnum].ReinforcementKindD[j] == 1) || (F.AamoodElement[rnum].ReinforcementKindD[j] == 5)
                                             || (F.AamoodElement[rnum].ReinforcementKindD[j] == 6) || (F.AamoodElement[rnum].ReinforcementKindD[j] == 9)
                                             || (F.AamoodElement[rnum].ReinforcementKindD[j] == 13) || (F.AamoodElement[rnum].ReinforcementKindD[j] == 14))
                                        {
                                            startX = A1 + (float)(Math.Round(StructuralModelAnalysisBridge.GetFrameDeltaY2(N1) + A8, 3) * Myglobals.Zoomelev);
                                            endX = startX;  // مختصه انتهای میله گرد به صورت عرضی از روی محور

                                            Pen barPen = Pen2;
                                            // Bar kinds above 8 are drawn with the 2-pixel pen,
                                            // and the others with the 1-pixel pen.
                                            if (F.AamoodElement[rnum].ReinforcementKindD[j] > 8)
                                                barPen = Pen3;
                                            g.DrawLine(barPen, startX, startY, endX, endY);

                                            // gdir turns both end strokes toward the centre line
                                            // A3. Each stroke is 0.05 zoom units long diagonally:
                                            // at the start it goes down the screen, and at the end
                                            // it goes up.
                                            int gdir = 1;
                                            if (startX > A3) gdir = -1;

                                            float A10 = (float)(startX + gdir * (0.05 * Myglobals.Zoomelev));                        //  یک لکه در ابتدای میله گرد
                                            float A11 = (float)(startY + 0.05 * Myglobals.Zoomelev);
                                            g.DrawLine(barPen, startX, startY, A10, A11);

                                            A10 = (float)(endX + gdir * (0.05 * Myglobals.Zoomelev));                                 // یک لکه در انتهای میله گرد
                                            A11 = (float)(endY - 0.05 * Myglobals.Zoomelev);
                                            g.DrawLine(barPen, endX, endY, A10, A11);

                                        }
                                    }
                                    else// چنانچه  قاب با محور اصلی موازی باشد
                                    {
                                        // Otherwise only bar kinds 4, 5, 8, 12, 13 and 16 are
                                        // drawn, placed at the DeltaX2 centre line plus A9, with
                                        // the end strokes turned toward A4.
                                        if ((F.AamoodElement[rnum].ReinforcementKindD[j] == 4) || (F.AamoodElement[rnum].ReinforcementKindD[j] == 5)
                                            || (F.AamoodElement[rnum].ReinforcementKindD[j] == 8) || (F.AamoodElement[rnum].ReinforcementKindD[j] == 12)
                                            || (F.AamoodElement[rnum].ReinforcementKindD[j] == 13) || (F.AamoodElement[rnum].ReinforcementKindD[j] == 16))
                                        {
                                            startX = A1 + (float)(Math.Round(StructuralModelAnalysisBridge.GetFrameDeltaX2(N1) + A9, 3) * Myglobals.Zoomelev);
                                            endX = startX;

                                            Pen barPen = Pen2;
                                            if (F.AamoodElement[rnum].ReinforcementKindD[j] > 8)
                                                barPen = Pen3;
                                            g.DrawLine(barPen, startX, startY, endX, endY);

                                            int gdir = 1;
                                            if (startX > A4) gdir = -1;

                                            float A10 = (float)(startX + gdir * (0.05 * Myglobals.Zoomelev));                        //  یک لکه در ابتدای میله گرد
                                            float A11 = (float)(startY + 0.05 * Myglobals.Zoomelev);
                                            g.DrawLine(barPen, startX, startY, A10, A11);


                                            A10 = (float)(endX + gdir * (0.05 * Myglobals.Zoomelev));                                 // یک لکه در انتهای میله گرد
                                            A11 = (float)(endY - 0.05 * Myglobals.Zoomelev);
                                            g.DrawLine(barPen, endX, endY, A10, A11);
                                        }
                                    }
                                }
                            }
                            // نمایش قلاب ها
                            if (Aamood.SReinforcementShow == 1)
                            {
                                // Draws one straight segment for each entry counted by
                                // stirrupsNumber, using the first beam of span spaannumber - n +
                                // 1, where n is taken from stirrupInSpan.
                                if (F.AamoodElement[rnum].stirrupsNumber > 0)
                                {
                                    for (int k = 1; k <= F.AamoodElement[rnum].stirrupsNumber; k++)
                                    {
                                        int n = F.AamoodElement[rnum].stirrupInSpan[k];
                                        int N1 = F.AamoodElement[rnum].SpanBeams[spaannumber - n + 1, 1];


                                        // Rotates stirrup points 1, 2 and 4 with the same A5 angle
                                        // used for the bars.
                                        double A5 = StructuralModelAnalysisBridge.GetFrameRotateAngle(N1) * Math.PI / 180 + Math.PI / 2;

                                        double A6 = F.AamoodElement[rnum].stirrupPointXR[k, 1];
                                        double A7 = F.AamoodElement[rnum].stirrupPointYR[k, 1];
                                        double A8 = A6 * Math.Cos(A5) + A7 * Math.Sin(A5);   // نقاط اول چرخیده در مختصه انتهای قاب برای پیدا کردن طول گیردار
                                        double A9 = A6 * Math.Sin(A5) - A7 * Math.Cos(A5); // نقاط اول چرخیده در مختصه انتهای قاب برای پیدا کردن طول گیردار


                                        A6 = F.AamoodElement[rnum].stirrupPointXR[k, 2];
                                        A7 = F.AamoodElement[rnum].stirrupPointYR[k, 2];
                                        double B8 = A6 * Math.Cos(A5) + A7 * Math.Sin(A5);   // نقاط دوم چرخیده در مختصه انتهای قاب برای پیدا کردن طول گیردار
                                        double B9 = A6 * Math.Sin(A5) - A7 * Math.Cos(A5); // نقاط دوم چرخیده در مختصه انتهای قاب برای پیدا کردن طول گیردار


                                        A6 = F.AamoodElement[rnum].stirrupPointXR[k, 4];
                                        A7 = F.AamoodElement[rnum].stirrupPointYR[k, 4];
                                        double A10 = A6 * Math.Cos(A5) + A7 * Math.Sin(A5);   // نقاط چهارم چرخیده در مختصه انتهای قاب برای پیدا کردن طول گیردار
                                        double A11 = A6 * Math.Sin(A5) - A7 * Math.Cos(A5); // نقاط چهارم چرخیده در مختصه انتهای قاب برای پیدا کردن طول گیردار

                                        int rotatef = 0;
                                        double framerotate1 = StructuralModelAnalysisBridge.GetFrameRotateAngle(N1);
                                        double framerotate2 = theta + framerotate1;
                                        if (framerotate2 > 360)
                                            framerotate2 -= 360;
                                        if ((framerotate2 > 45 & framerotate2 < 135) || (framerotate2 > 225 & framerotate2 < 315))
                                            rotatef = 1;

                                        int nom = StructuralModelAnalysisBridge.GetFrameFirstJoint(N1);
                                        float A1 = StructuralModelAnalysisBridge.GetDisplayElevX(nom);
                                        float A2 = StructuralModelAnalysisBridge.GetDisplayElevY(nom);

                                        // When rotatef is 1, the segment joins point 1 to point 2
                                        // through their rotated first components, offset by
                                        // DeltaY2. Otherwise it joins point 1 to point 4 through
                                        // their rotated second components, offset by DeltaX2. The
                                        // Z of each point comes from stirrupPointZR at the same
                                        // index.
                                        if (rotatef == 1)
                                        {
                                            startX = A1 + (float)(Math.Round(A8 + StructuralModelAnalysisBridge.GetFrameDeltaY2(N1), 3) * Myglobals.Zoomelev);
                                            startY = Myglobals.startYelev - (float)(Math.Round(F.AamoodElement[rnum].stirrupPointZR[k, 1], 3) * Myglobals.Zoomelev);
                                            endX = A1 + (float)(Math.Round(B8 + StructuralModelAnalysisBridge.GetFrameDeltaY2(N1), 3) * Myglobals.Zoomelev);
                                            endY = Myglobals.startYelev - (float)(Math.Round(F.AamoodElement[rnum].stirrupPointZR[k, 2], 3) * Myglobals.Zoomelev);
                                            g.DrawLine(Pen2, startX, startY, endX, endY);
                                        }
                                        else
                                        {
                                            startX = A1 + (float)(Math.Round(A9 + StructuralModelAnalysisBridge.GetFrameDeltaX2(N1), 3) * Myglobals.Zoomelev);
                                            startY = Myglobals.startYelev - (float)(Math.Round(F.AamoodElement[rnum].stirrupPointZR[k, 1], 3) * Myglobals.Zoomelev);
                                            endX = A1 + (float)(Math.Round(A11 + StructuralModelAnalysisBridge.GetFrameDeltaX2(N1), 3) * Myglobals.Zoomelev);
                                            endY = Myglobals.startYelev - (float)(Math.Round(F.AamoodElement[rnum].stirrupPointZR[k, 4], 3) * Myglobals.Zoomelev);
                                            g.DrawLine(Pen2, startX, startY, endX, endY);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
