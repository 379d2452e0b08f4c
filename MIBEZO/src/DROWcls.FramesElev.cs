/*
 * Draws the frame members that lie in the current elevation plane onto the elevation image,
 * together with optional extruded sections, selection styling, result labels, local axes, end
 * releases and span loads. DrawFrameelev first checks every frame number from 1 to the frame
 * count. It keeps, in ascending order, each frame whose type is not hidden, whose visible flag is
 * 0, and whose two joints both pass the plane test built from VarA to VarD. A second pass runs
 * only when extrusion is on and several overlay flags are off; it fills and outlines each kept
 * member's section polygon. A third pass draws each kept member's line, then adds text, axis,
 * release, load and temperature glyphs according to the Frame and Myglobals display flags.
 * Geometry comes from StructuralModelAnalysisBridge. Screen projection goes through AmsDraw, whose
 * results are read back from its static fields straight after each call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace MIBEZO
{
    partial class DROWcls
    {

        /// <summary>
        /// The plane coefficients VarA to VarD must describe the elevation being shown before this
        /// runs, and so must Myglobals.startXelev, startYelev and Zoomelev, because every on-plane
        /// test and screen mapping below reads them. Drawing order matters. Extruded fills are
        /// painted first, so member lines, labels and load arrows from the later pass land on top
        /// of them. Nothing is returned; the result is pixels on the elevation image.
        /// </summary>
        public void DrawFrameelev()
        {
            float X1 = 0;
            float Y1 = 0;
            float X2 = 0;
            float Y2 = 0;
            int RR = 0;
            int GG = 0;
            int BB = 0;
            // Alpha for group-coloured fills grows in steps of 30 from 10. A degree of 0 gives 10,
            // 2 gives 70 and 8 gives 250. Color.FromArgb accepts alpha only up to 255, so a degree
            // above 8 would make the group-colour fill throw.
            int TransFF = 10 + Myglobals.transparencyDegreeF * 30;
            int GrNum = 0;

            // All drawing in this method goes onto this Graphics object, which is built from the
            // elevation image returned for F.
            Graphics g = MIBEZO.Classes.ElevationView.ElevVisualStyle.FromElevImage(MIBEZO.Classes.ViewHosting.ViewRenderTargets.ElevBaseOr(F).Image);
            // The font size is in pixels, so label size follows Myglobals.TheFontSize rather than
            // the screen DPI. The same font feeds every MeasureString call below, so the centring
            // offsets match the text that is drawn.
            Font drawFont = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            SolidBrush drawBrush = new SolidBrush(Color.Black);

            // Collects the 1-based numbers of members lying in the elevation plane. Both drawing
            // passes below only read this list, so a frame missing here is drawn nowhere in this
            // view.
            List<int> zz = new List<int>();

            int i;
            // The frame type code is paired with a hidden flag: 1 with NotInVeiwBeam, 2 with
            // NotInVeiwColumn and 3 with NotInVeiwBrace. A frame whose type flag is 0 and whose
            // visible flag is also 0 goes on to the plane test. Frames of any other type code
            // never pass. The non-short-circuit & and | operators evaluate every GetFrameType call
            // each time.
            for (i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
                if ((((Myglobals.NotInVeiwBeam == 0) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(i) == 1)) | ((Myglobals.NotInVeiwColumn == 0) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(i) == 2)) | ((Myglobals.NotInVeiwBrace == 0) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(i) == 3))) && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(i) == 0)
                {
                    // Each joint is tested separately, and the result is held as 0 or 1 flags.
                    // frameOnPlane becomes 1 only when both joint flags are 1.
                    int startOnPlane; startOnPlane = 0; int endOnPlane; endOnPlane = 0; int frameOnPlane; frameOnPlane = 0; double x; double y; double z; double xx; double yy; double zzz; double zmamad;
                    int frameJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                    x = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(frameJoint);
                    y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(frameJoint);
                    z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(frameJoint);

                    // The value A·x + B·y + C·z is built from the first joint's model coordinates;
                    // D is added in the comparison below.
                    xx = VarA * x;
                    yy = VarB * y;
                    zzz = VarC * z;
                    zmamad = xx + yy + zzz;
                    // The joint counts as on the plane when |A·x + B·y + C·z + D| is within
                    // ElevationTollerance. For example, with A=1, B=C=0, D=−5 and tolerance 0.001,
                    // a joint at x=5.0005 gives 0.0005 and passes, while x=5.01 gives 0.01 and
                    // fails.
                    if (Math.Abs(zmamad + VarD) <= Myglobals.ElevationTollerance) startOnPlane = 1;
                    // The same plane test is repeated for the second joint, reusing the x, y, z
                    // and partial-sum variables.
                    frameJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                    x = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(frameJoint);
                    y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(frameJoint);
                    z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(frameJoint);

                    xx = VarA * x;
                    yy = VarB * y;
                    zzz = VarC * z;
                    zmamad = xx + yy + zzz;
                    if (Math.Abs(zmamad + VarD) <= Myglobals.ElevationTollerance) endOnPlane = 1;
                    // A member that touches the plane at one joint but crosses it or leaves it at
                    // the other is excluded. Only members lying along the plane end to end are
                    // collected.
                    if ((startOnPlane == 1) & (endOnPlane == 1)) frameOnPlane = 1;
                    if (frameOnPlane == 1) zz.Add(i);
                }
            double PointX;
            double PointY;
            double SomX;
            double SomY;

            int j, jj, RRm;

            // Section extrusion is drawn only when extrusion is on and joint and frame load
            // display, TahreekMaskatelev and diagram display are all off. Otherwise the third pass
            // draws plain lines only.
            if (Joint.ShowPower == 0 & Frame.ShowPower == 0 & Myglobals.ExtrudedFrame == 1 & Myglobals.TahreekMaskatelev == 0 & Myglobals.DrawDiagram == 0)
            { //format Frame Extrude Section
                bool isCol;
                MIBEZO.Classes.StructuralFrameElement nod;
              for (i = 0; i < zz.Count; i++)
              { RRm = zz[i];
              // A frame number that cannot be fetched is skipped. The fetched element itself is
              // not read again in this pass.
              if (!MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetFrame(RRm, out nod)) continue;
              {
                       
                        X1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(RRm));
                        Y1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(RRm));
                        X2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(RRm));
                        Y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(RRm));
                        double PlanX1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(RRm));
                        double PlanY1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(RRm));
                        double PlanX2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(RRm));
                        double PlanY2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(RRm));
                        // Called before the shape getters below, so that the point count and the
                        // 2D points read next come from this frame's outline.
                        CalculateFrameShapeRealHE(RRm);
                        int SPN = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameShapePointNumberE(RRm);
                        // Fewer than three outline points cannot form an area, so the member is
                        // skipped in this pass. It still gets its line in the next pass.
                        if (SPN < 3) continue;
                        // The outline is stored from index 1 to SPN, and slot SPN+1 repeats point
                        // 1. With SPN=4 the array has 6 slots: points go in 1 to 4, slot 5 copies
                        // slot 1, and slot 0 keeps the default PointF.
                        PointF[] P = new PointF[SPN + 2];
                        for (j = 1; j <= SPN; j++)
                        { P[j].X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameShapePointX2DE(RRm, j);
                            P[j].Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameShapePointY2DE(RRm, j);

                        }
                        P[1 + SPN].X = P[1].X;
                        P[1 + SPN].Y = P[1].Y;

                        // Columns are type code 2. Type 2 picks the column fill and edge colours;
                        // beams and braces share the beam colours.
                        isCol = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(RRm) == 2;
                        // When colour-by-groups is on and the frame belongs to at least one group,
                        // the first group's number indexes the GroupsElements RGB arrays, and the
                        // result is blended with the TransFF alpha. Otherwise the fixed column
                        // extrude fill from PlanVisualStyle is used.
                        if (isCol) { if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroupNUM(RRm) > 0 & Myglobals.ColorbyGroups == 1) { GrNum = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroupIN(RRm, 1); RR = GroupsElements.ColorR[GrNum]; GG = GroupsElements.ColorG[GrNum]; BB = GroupsElements.ColorB[GrNum];
                                using (Brush backgroundBrush = new SolidBrush(Color.FromArgb(TransFF, (byte)RR, (byte)GG, (byte)BB)))
                                g.FillPolygon(backgroundBrush, P);
                            } else { using (Brush backgroundBrush = new SolidBrush(MIBEZO.Classes.PlanView.PlanVisualStyle.ColumnExtrudeFill)) g.FillPolygon(backgroundBrush, P); }
                        } else { if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroupNUM(RRm) > 0 & Myglobals.ColorbyGroups == 1) { GrNum = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroupIN(RRm, 1); RR = GroupsElements.ColorR[GrNum]; GG = GroupsElements.ColorG[GrNum]; BB = GroupsElements.ColorB[GrNum];
                                // Same rule for non-column members: first-group colour with
                                // TransFF alpha when grouping applies, else the beam extrude fill.
                                using (Brush backgroundBrush = new SolidBrush(Color.FromArgb(TransFF, (byte)RR, (byte)GG, (byte)BB)))
                                g.FillPolygon(backgroundBrush, P);
                            } else { using (Brush backgroundBrush = new SolidBrush(MIBEZO.Classes.PlanView.PlanVisualStyle.BeamExtrudeFill)) g.FillPolygon(backgroundBrush, P); }
                        }
                            // A selected frame, one whose selected value is 1, is outlined with
                            // the 2-pixel selection pen. Any other frame gets a 1-pixel pen in the
                            // column or beam edge colour. The using block disposes whichever pen
                            // was chosen after the outline is drawn.
                            using (Pen edgePen = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(RRm) == 1 ? MIBEZO.Classes.PlanView.PlanVisualStyle.SelectionOutlinePen(2.0f) : new Pen(isCol ? MIBEZO.Classes.PlanView.PlanVisualStyle.ColumnExtrudeEdge : MIBEZO.Classes.PlanView.PlanVisualStyle.BeamExtrudeEdge, 1))
                            {
                            // Edges join consecutive points 1→2 up to (SPN−1)→SPN. The next line
                            // closes the loop from point 1 to point SPN.
                            for (jj = 1; jj < SPN; jj++) g.DrawLine(edgePen, P[jj].X, P[jj].Y, P[jj + 1].X, P[jj + 1].Y);
                            g.DrawLine(edgePen, P[1].X, P[1].Y, P[SPN].X, P[SPN].Y);
                            }
                    }}}
                
            
            // Third pass: every collected member gets its line, then whichever annotations the
            // flags ask for. A fresh 1-pixel blue pen is the default style for an unselected
            // member.
            for (i = 0; i < zz.Count; i++)
           { Pen myPen = new Pen(Color.Blue, 1);
            RRm = zz[i];
            MIBEZO.Classes.StructuralFrameElement nodSection;
            // Frames that cannot be fetched are skipped entirely, including their line and loads.
            if (!MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetFrame(RRm, out nodSection)) continue;
            {
                
                    //for Show Selected Frame with Blue
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(RRm) == 1 && (Frame.SelectedforProp != RRm || Myglobals.PropHighlightBlinkOn != 0))
                    {
                        // Reached only for selected frames. The frame currently picked for
                        // properties enters here only while the blink flag is nonzero, so it
                        // alternates between selection styling and the default 1-pixel blue line
                        // as the flag toggles.
                        float[] dashValues = { 5, 3, 5, 3 };
                        int runJawazOrAamood = 0;
                        // The Jaez rule applies when SelectByJaez mode is on and the frame's Jaez
                        // tag is non-empty, non-null and not the literal "COLUMN". It gives a
                        // 2-pixel orange pen, or a 4-pixel red pen if the property highlight is
                        // visible for this frame.
                        if ((Jaez.SelectByJawaez == 1) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInJaez(RRm) != "") & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInJaez(RRm) != null) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInJaez(RRm) != "COLUMN"))
                        {
                            runJawazOrAamood = 1;
                            myPen = new Pen(Color.Orange, 2);
                            if (Myglobals.IsFramePropHighlightVisible(RRm))
                                myPen = new Pen(Color.Red, 4);
                        }
                        // The Aamood rule is checked after the Jaez rule. A frame meeting both
                        // ends with the magenta pen, or red when highlighted. The tag must not be
                        // the literal "JAEZ".
                        if ((Aamood.SelectByAamood == 1) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInAamood(RRm) != "") & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInAamood(RRm) != null) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInAamood(RRm) != "JAEZ"))
                        {
                            runJawazOrAamood = 1;
                            myPen = new Pen(Color.Magenta, 2);
                            if (Myglobals.IsFramePropHighlightVisible(RRm))
                                myPen = new Pen(Color.Red, 4);
                        }
                        // Plain selection with neither mode applying: a 4-pixel red pen when
                        // highlighted, otherwise a 2-pixel blue pen dashed 5 on, 3 off.
                        if (runJawazOrAamood == 0)
                        {
                            if (Myglobals.IsFramePropHighlightVisible(RRm))
                                myPen = new Pen(Color.Red, 4);
                            else
                            {
                                myPen = new Pen(Color.Blue, 2);
                                myPen.DashPattern = dashValues;
                            }
                        }
                    }

                    // Screen positions of the two ends in the elevation. These four values drive
                    // the member line, the midpoint anchor, the release circles and the label
                    // positions.
                    X1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(RRm));
                    Y1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(RRm));
                    X2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(RRm));
                    Y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(RRm));

                    // The screen midpoint anchors the O/S, name, spring, section and material
                    // labels. Most are placed 10 pixels left and 12 up from it.
                    float OntculoX = (X1 + X2) / 2;
                    float OntculoY = (Y1 + Y2) / 2;

                    double ghotr;
                    // ghotr is the on-screen member length in pixels, and zavie is its direction
                    // in radians from Atan2. Both place the release circles and orient arrowheads
                    // across or along the member.
                    ghotr = Math.Sqrt(Math.Pow(X1 - X2, 2) + Math.Pow(Y1 - Y2, 2));

                    double zavie, azav;
                    zavie = Math.Atan2(Y2 - Y1, X2 - X1);
                    azav = AmsDraw.Angulo(X1, Y1, X2, Y2);
                    // A value above 180 is reduced by 180. The perpendicular built later from sin
                    // and cos of azav then comes out the same whichever end of the member is
                    // first, since sin(a−180) = −sin(a).
                    if (azav > 180) azav = azav - 180;


                    double Aref1X;
                    double Aref1Y;
                    double Aref1Z;
                    double Aref2X;
                    double Aref2Y;
                    double Aref2Z;

                    // Model-space end coordinates. Load stations are interpolated between these
                    // before being projected with AmsDraw.getElevationPoint.
                    Aref1X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(RRm));
                    Aref1Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(RRm));
                    Aref1Z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(RRm));
                    Aref2X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(RRm));
                    Aref2Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(RRm));
                    Aref2Z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(RRm));

                    // The member line goes on top of any extruded fill from the earlier pass,
                    // using the pen chosen above.
                    g.DrawLine(myPen, X1, Y1, X2, Y2);
                    // A selected value of 5 adds blue square markers at both ends and a filled
                    // blue triangle at the midpoint. Its outline uses the member's current pen.
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(RRm) == 5)
                    { Color myColor = Color.FromName("Blue"); Brush myBrush = new SolidBrush(myColor);
                       Pen edgePen = new Pen(Color.Black, 1);
                        int mehvar = 6;
                        // mehvar/2 is integer division, so each 6-pixel square is offset by 3 and
                        // centred on its end point.
                        g.FillRectangle(myBrush, (X1 - mehvar / 2), (Y1 - mehvar / 2), mehvar, mehvar);
                            g.DrawRectangle(edgePen, (X1 - mehvar / 2), (Y1 - mehvar / 2), mehvar, mehvar);
                        g.FillRectangle(myBrush, (X2 - mehvar / 2), (Y2 - mehvar / 2), mehvar, mehvar);
                            g.DrawRectangle(edgePen, (X2 - mehvar / 2), (Y2 - mehvar / 2), mehvar, mehvar);
                        mehvar = 9;
                        float Mx = (X1 + X2) / 2;
                        float My = (Y1 + Y2) / 2;
                        // With mehvar 9 and integer division, the vertices are (Mx−4, My+3),
                        // (Mx+4, My+3) and (Mx, My−6): an upward triangle around the midpoint.
                        // Slot 3 repeats slot 0 so the three DrawLine calls close it.
                        Point[] curvePoints = new Point[4];
                        curvePoints[0].X = (int)(Mx - mehvar / 2);
                        curvePoints[0].Y = (int)(My + mehvar / 3);
                        curvePoints[1].X = (int)(Mx + mehvar / 2);
                        curvePoints[1].Y = (int)(My + mehvar / 3);
                        curvePoints[2].X = (int)(Mx);
                        curvePoints[2].Y = (int)(My - 2 * mehvar / 3);
                        curvePoints[3] = curvePoints[0];

                        g.FillPolygon(myBrush, curvePoints);
                        g.DrawLine(myPen, curvePoints[0].X, curvePoints[0].Y, curvePoints[1].X, curvePoints[1].Y);
                        g.DrawLine(myPen, curvePoints[1].X, curvePoints[1].Y, curvePoints[2].X, curvePoints[2].Y);
                        g.DrawLine(myPen, curvePoints[2].X, curvePoints[2].Y, curvePoints[3].X, curvePoints[3].Y);
                    
                    }

                    // All labels, local axes and end releases are drawn only while
                    // TahreekMaskatelev is 0.
                    if (Myglobals.TahreekMaskatelev == 0)
                    {

                        if (Myglobals.DrawDiagram == 4)//DrawReinforcement
                        {
                            // Sections with DesignType 1 show a single value at mid-span. All
                            // other design types show six values spread along the member.
                            int SectionN = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(RRm);

                            if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(SectionN).DesignType == 1)
                            {
                                // X1 and Y1 are overwritten with the screen midpoint. Later steps
                                // in this iteration that read X1 and Y1, such as local axes and
                                // end releases, see the midpoint rather than the first end.
                                X1 = (X1 + X2) / 2;
                                Y1 = (Y1 + Y2) / 2;
                                // The amount is rounded to a whole number. A value of 0 draws
                                // nothing, −1 draws "O/S" 10 pixels left of the midpoint, and any
                                // other value is centred by half its measured width, 20 pixels
                                // above.
                                double a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmount1[RRm], 0);
                                int Xp = Convert.ToInt32(g.MeasureString(a.ToString(), drawFont).Width / 2);
                                if (a != 0)
                                {
                                    if (a != -1)
                                        g.DrawString((a).ToString(), drawFont, drawBrush, X1 - Xp, Y1 - 20);
                                    if (a == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X1 - 10, Y1 - 20);

                                }
                            }
                            else
                            {
                                // dx and dy are the screen span of the member, used to place
                                // labels at fixed fractions of its length.
                                double dx = X2 - X1;
                                double dy = Y2 - Y1;

                                // One sixth of the span. For a member from x=0 to x=120 on screen,
                                // X1p sits at 20 and X2p at 100, so the end labels stay inside the
                                // member.
                                double lp = 0.1666666666666666666666666666;
                                float X1p;
                                float Y1p;
                                float X2p;
                                float Y2p;
                                X1p = (float)(X1 + lp * dx);
                                Y1p = (float)(Y1 + lp * dy);
                                X2p = (float)(X2 - lp * dx);
                                Y2p = (float)(Y2 - lp * dy);



                                // Beam11 and Beam12 sit near the second end, above at −20 and
                                // below at +5. Beam21 and Beam22 sit near the first end, and
                                // Beam31 and Beam32 at mid-span. Each follows the 0 = nothing, −1
                                // = "O/S" rule.
                                double a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam11[RRm], 0);
                                int Xpp = Convert.ToInt32(g.MeasureString(a.ToString(), drawFont).Width / 2);
                                if (a != 0)
                                {
                                    if (a != -1)
                                        g.DrawString((a).ToString(), drawFont, drawBrush, X2p - Xpp, Y2p - 20);
                                    if (a == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X2p - 5, Y2p - 20);

                                }
                                // Lower label near the second end, placed 5 pixels below the
                                // one-sixth point.
                                a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam12[RRm], 0);
                                Xpp = Convert.ToInt32(g.MeasureString(a.ToString(), drawFont).Width / 2);
                                if (a != 0)
                                {
                                    if (a != -1)
                                        g.DrawString((a).ToString(), drawFont, drawBrush, X2p - Xpp, Y2p + 5);
                                    if (a == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X2p - 5, Y2p + 5);

                                }
                                // Upper label near the first end, placed at the one-sixth point
                                // measured from X1.
                                a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam21[RRm], 0);
                                Xpp = Convert.ToInt32(g.MeasureString(a.ToString(), drawFont).Width / 2);
                                if (a != 0)
                                {
                                    if (a != -1)
                                        g.DrawString((a).ToString(), drawFont, drawBrush, X1p - Xpp, Y1p - 20);
                                    if (a == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X1p - 5, Y1p - 20);

                                }
                                // Lower label near the first end.
                                a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam22[RRm], 0);
                                Xpp = Convert.ToInt32(g.MeasureString(a.ToString(), drawFont).Width / 2);
                                if (a != 0)
                                {
                                    if (a != -1)
                                        g.DrawString((a).ToString(), drawFont, drawBrush, X1p - Xpp, Y1p + 5);
                                    if (a == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X1p - 5, Y1p + 5);

                                }
                                // X1p and Y1p are reused as the screen midpoint for the two
                                // mid-span values that follow.
                                X1p = (float)(X1 + X2) / 2;
                                Y1p = (float)(Y1 + Y2) / 2;
                                // Upper mid-span value, with the centring width re-measured for
                                // this text.
                                a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam31[RRm], 0);
                                Xpp = Convert.ToInt32(g.MeasureString(a.ToString(), drawFont).Width / 2);
                                if (a != 0)
                                {
                                    if (a != -1)
                                        g.DrawString((a).ToString(), drawFont, drawBrush, X1p - Xpp, Y1p - 20);
                                    if (a == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X1p - 5, Y1p - 20);

                                }
                                a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam32[RRm], 0);
                                Xpp = Convert.ToInt32(g.MeasureString(a.ToString(), drawFont).Width / 2);
                                if (a != 0)
                                {
                                    if (a != -1)
                                        g.DrawString((a).ToString(), drawFont, drawBrush, X1p - Xpp, Y1p + 5);
                                    if (a == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X1p - 5, Y1p + 5);

                                }
                            }
                        }
                        if (Myglobals.DrawDiagram == 6)//DrawReinforcement Support
                        {
                            // This diagram shows three support-related beam amounts. Sections with
                            // DesignType 1 show nothing here.
                            int SectionN = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(RRm);

                            if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(SectionN).DesignType == 1)
                            {

                            }
                            else
                            {
                                // Same one-sixth placement as the reinforcement diagram, but
                                // labels sit 15 pixels above the reference points instead of 20.
                                double dx = X2 - X1;
                                double dy = Y2 - Y1;

                                double lp = 0.1666666666666666666666666666;
                                float X1p;
                                float Y1p;
                                float X2p;
                                float Y2p;
                                X1p = (float)(X1 + lp * dx);
                                Y1p = (float)(Y1 + lp * dy);
                                X2p = (float)(X2 - lp * dx);
                                Y2p = (float)(Y2 - lp * dy);

                                double a; int Xpp;
                                // S1 is placed near the second end, S2 near the first end and S3
                                // at mid-span. Each uses the 0 = nothing, −1 = "O/S" rule.
                                a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS1[RRm], 0);
                                Xpp = Convert.ToInt32(g.MeasureString(a.ToString(), drawFont).Width / 2);
                                if (a != 0)
                                {
                                    if (a != -1)
                                        g.DrawString((a).ToString(), drawFont, drawBrush, X2p - Xpp, Y2p - 15);
                                    if (a == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X2p - 5, Y2p - 15);

                                }
                                // S2 reuses the Xpp value computed for S1 when centring its label.
                                a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS2[RRm], 0);
                                if (a != 0)
                                {
                                    if (a != -1)
                                        g.DrawString((a).ToString(), drawFont, drawBrush, X1p - Xpp, Y1p - 15);
                                    if (a == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X1p - 5, Y1p - 15);

                                }

                                // Midpoint reused for the S3 label.
                                X1p = (float)(X1 + X2) / 2;
                                Y1p = (float)(Y1 + Y2) / 2;
                                a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeamS3[RRm], 0);
                                Xpp = Convert.ToInt32(g.MeasureString(a.ToString(), drawFont).Width / 2);
                                if (a != 0)
                                {
                                    if (a != -1)
                                        g.DrawString((a).ToString(), drawFont, drawBrush, X1p - Xpp, Y1p - 15);
                                    if (a == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X1p - 5, Y1p - 15);

                                }

                            }
                        }
                        if (Myglobals.DrawDiagram == 5)    //Show Ratio Reinforcement
                        {
                            // Ratios are shown as percentages: a single value for DesignType 1
                            // sections, six values for others.
                            int SectionN = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(RRm);
                            if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(SectionN).DesignType == 1)
                            {
                                X1 = (X1 + X2) / 2;
                                Y1 = (Y1 + Y2) / 2;
                                // The displayed text multiplies the stored ratio by 100 and rounds
                                // to two places, so 0.0123 shows as "1.23 %". The 0 and −1 checks
                                // use the unscaled stored value, so those markers are detected
                                // before any scaling.
                                double ratioPercent = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementRatio1[RRm] * 100, 2);
                                double storedRatio = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementRatio1[RRm];
                                int Xp = Convert.ToInt32(g.MeasureString(ratioPercent.ToString() + " %", drawFont).Width / 2);
                                if (storedRatio != 0)
                                {
                                    if (storedRatio != -1)
                                        g.DrawString((ratioPercent).ToString() + " %", drawFont, drawBrush, X1 - Xp, Y1 - 20);
                                    if (storedRatio == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X1 - 5, Y1 - 20);

                                }
                            }
                            else
                            {

                                // Agg and Agd are the section's B and D scaled by 1000, and Atot
                                // is their product. With B=0.3 and D=0.5 that gives 300 × 500 =
                                // 150000. A section that cannot be fetched contributes 0 to both
                                // factors.
                                double Agg; MIBEZO.Classes.StructuralSection agg1;
                                Agg = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionN, out agg1) && agg1 != null ? agg1.B : 0d) * 1000;
                                double Agd; MIBEZO.Classes.StructuralSection agd1;
                                Agd = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SectionN, out agd1) && agd1 != null ? agd1.D : 0d) * 1000;
                                double Atot = Agg * Agd;

                                double dx = X2 - X1;
                                double dy = Y2 - Y1;

                                double lp = 0.1666666666666666666666666666;
                                float X1p;
                                float Y1p;
                                float X2p;
                                float Y2p;
                                X1p = (float)(X1 + lp * dx);
                                Y1p = (float)(Y1 + lp * dy);
                                X2p = (float)(X2 - lp * dx);
                                Y2p = (float)(Y2 - lp * dy);



                                // The percentage is the stored amount over Atot, times 100,
                                // rounded to two places. With 450 and Atot 150000 the label reads
                                // "0.3 %". The raw amount e decides the 0 and −1 cases, so a −1
                                // shows "O/S" rather than a tiny negative percentage.
                                double a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam11[RRm] / Atot * 100, 2);
                                double e = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam11[RRm];
                                int Xpp = Convert.ToInt32(g.MeasureString(a.ToString() + " %", drawFont).Width / 2);
                                if (e != 0)
                                {
                                    if (e != -1)
                                        g.DrawString((a).ToString() + " %", drawFont, drawBrush, X2p - Xpp, Y2p - 20);
                                    if (e == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X2p - 5, Y2p - 20);

                                }
                                // Lower value near the second end, same percentage rule.
                                a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam12[RRm] / Atot * 100, 2);
                                e = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam12[RRm];
                                Xpp = Convert.ToInt32(g.MeasureString(a.ToString() + " %", drawFont).Width / 2);
                                if (e != 0)
                                {
                                    if (e != -1)
                                        g.DrawString((a).ToString() + " %", drawFont, drawBrush, X2p - Xpp, Y2p + 5);
                                    if (e == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X2p - 5, Y2p + 5);

                                }
                                // Upper value near the first end.
                                a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam21[RRm] / Atot * 100, 2);
                                e = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam21[RRm];
                                Xpp = Convert.ToInt32(g.MeasureString(a.ToString() + " %", drawFont).Width / 2);
                                if (e != 0)
                                {
                                    if (e != -1)
                                        g.DrawString((a).ToString() + " %", drawFont, drawBrush, X1p - Xpp, Y1p - 20);
                                    if (e == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X1p - 5, Y1p - 20);

                                }
                                // Lower value near the first end.
                                a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam22[RRm] / Atot * 100, 2);
                                e = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam22[RRm];
                                Xpp = Convert.ToInt32(g.MeasureString(a.ToString() + " %", drawFont).Width / 2);
                                if (e != 0)
                                {
                                    if (e != -1)
                                        g.DrawString((a).ToString() + " %", drawFont, drawBrush, X1p - Xpp, Y1p + 5);
                                    if (e == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X1p - 5, Y1p + 5);

                                }
                                // Midpoint reused for the two mid-span percentages.
                                X1p = (float)(X1 + X2) / 2;
                                Y1p = (float)(Y1 + Y2) / 2;

                                a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam31[RRm] / Atot * 100, 2);
                                e = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam31[RRm];
                                Xpp = Convert.ToInt32(g.MeasureString(a.ToString() + " %", drawFont).Width / 2);
                                if (e != 0)
                                {
                                    if (e != -1)
                                        g.DrawString((a).ToString() + " %", drawFont, drawBrush, X1p - Xpp, Y1p - 20);
                                    if (e == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X1p - 5, Y1p - 20);

                                }
                                a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam32[RRm] / Atot * 100, 2);
                                e = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmountBeam32[RRm];
                                Xpp = Convert.ToInt32(g.MeasureString(a.ToString() + " %", drawFont).Width / 2);
                                if (e != 0)
                                {
                                    if (e != -1)
                                        g.DrawString((a).ToString() + " %", drawFont, drawBrush, X1p - Xpp, Y1p + 5);
                                    if (e == -1)
                                        g.DrawString(("O/S"), drawFont, drawBrush, X1p - 5, Y1p + 5);

                                }
                            }


                        }
                        // Only the −1 case of the rounded amount draws anything here: "O/S" at the
                        // midpoint anchor.
                        if (Myglobals.DrawDiagram == 8) //Show O/S
                        {  double a = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ReinforcementAmount1[RRm], 0);
                            if (a == -1)
                                g.DrawString("O/S", drawFont, drawBrush, OntculoX - 10, OntculoY - 12);
                        }
                        if (Frame.UniqueNamesFshow == 1)
                        {

                            // The frame's own number is drawn at the midpoint anchor.
                            g.DrawString(RRm.ToString(), drawFont, drawBrush, OntculoX - 10, OntculoY - 12);
                        }
                        if (Frame.SpringsShow == 1)
                        {
                            // The frame's spring index is looked up in the line-spring store. If
                            // no spring is found, an empty name is drawn.
                            int NName = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSpring(RRm);
                            MIBEZO.Classes.StructuralLineSpring n33lsp3000; bool _n33lsp30;
                            string stN = ((_n33lsp30 = MIBEZO.Core.Model.SpringStoreAccess.TryGetLineSpring(NName, out n33lsp3000)) && n33lsp3000 != null) ? n33lsp3000.Name : string.Empty;
                            g.DrawString(stN, drawFont, drawBrush, OntculoX - 10, OntculoY - 12);
                        }


                        if (Frame.SectionsShow == 1)
                        {
                            // The section label is shifted left of the midpoint by half of Xpp,
                            // which itself is half the measured text width. A missing section
                            // yields an empty label.
                            int SecN = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(RRm);
                            MIBEZO.Classes.StructuralSection n33Sec33sec; bool _n33sec9;
                            string st = ((_n33sec9 = MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SecN, out n33Sec33sec)) && n33Sec33sec != null) ? n33Sec33sec.Label : string.Empty;
                            int Xpp = Convert.ToInt32(g.MeasureString(st, drawFont).Width / 2);
                            g.DrawString(st, drawFont, drawBrush, OntculoX - (Xpp / 2), OntculoY - 12);
                        }
                        if (Frame.MaterialShow == 1)
                        {
                            // The material name is reached through the section: section → material
                            // index → material name. A missing section falls back to material
                            // index 0, and a missing material gives an empty string.
                            int SecN = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(RRm);
                            MIBEZO.Classes.StructuralSection _secMat;
                            MIBEZO.Classes.StructuralSection n33Sec33sec = MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(SecN, out _secMat) ? _secMat : null;
                            int RowM = n33Sec33sec != null ? n33Sec33sec.Material : 0;
                            MIBEZO.Classes.StructuralMaterial n33mat34mat; bool _n33mat9;
                            string stm = ((_n33mat9 = MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(RowM, out n33mat34mat)) && n33mat34mat != null) ? n33mat34mat.Name : string.Empty;
                            int Xpp = Convert.ToInt32(g.MeasureString(stm, drawFont).Width / 2);
                            g.DrawString(stm, drawFont, drawBrush, OntculoX - (Xpp / 2), OntculoY - 12);
                        }
                        if (Frame.Localaxis == 1)
                        {
                            // All three axis lines start at the member's screen midpoint, taken
                            // from the current X1, Y1, X2 and Y2.
                            float elev1x = (X1 + X2) / 2;
                            float elev1y = (Y1 + Y2) / 2;

                            // The end point of local axis 1 in model coordinates. Its projection
                            // onto the selected grid line gives the horizontal screen position
                            // below.
                            PointX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAxisX2(RRm, 1);
                            PointY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAxisY2(RRm, 1);
                            double PointZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAxisZ2(RRm, 1);

                            // The elevation's grid line supplies the reference line. If it is
                            // missing, all four end values are 0.
                            MIBEZO.Classes.StructuralGridLine nodLn; MIBEZO.Core.Model.GridStoreAccess.TryGetGridLine(Myglobals.SelectedelevN, out nodLn);
                            double ln_X1 = nodLn != null ? nodLn.X1Real : 0;
                            double ln_Y1 = nodLn != null ? nodLn.Y1Real : 0;
                            double ln_X2 = nodLn != null ? nodLn.X2Real : 0;
                            double ln_Y2 = nodLn != null ? nodLn.Y2Real : 0;
                            // The projection reads AmsDraw.Xdouble, Ydouble and Distance straight
                            // after DistanceFromPointToLine2d, because the next AmsDraw call
                            // overwrites them.
                            double pointerDistance = Math.Sqrt(Math.Pow(ln_X1 - PointX, 2) + Math.Pow(ln_Y1 - PointY, 2));
                            AmsDraw.DistanceFromPointToLine2d(PointX, PointY, ln_X1, ln_Y1, ln_X2, ln_Y2);
                            double PointDistance = Math.Sqrt(Math.Pow(ln_X1 - AmsDraw.Xdouble, 2) + Math.Pow(ln_Y1 - AmsDraw.Ydouble, 2));
                            double TetaForX1Y1 = Math.Atan2(AmsDraw.Distance, PointDistance);
                            double label_sign = 1;
                            // The sign is negative when the point lies before the line start: by x
                            // for a non-vertical grid line, by y when both x values are equal.
                            if ((ln_X1 != ln_X2) & (PointX < ln_X1)) label_sign = -1;
                            if ((ln_X1 == ln_X2) & (PointY < ln_Y1)) label_sign = -1;
                            pointerDistance = pointerDistance * label_sign * Math.Cos(TetaForX1Y1);
                            // Along-line distance and height become screen coordinates. Screen y
                            // grows downward, so Z is subtracted from startYelev.
                            float elev2px = (float)(Myglobals.startXelev + pointerDistance * Myglobals.Zoomelev);
                            float elev2py = (float)(Myglobals.startYelev - PointZ * Myglobals.Zoomelev);
                            // Axis 1 is drawn in red without any plane test. Axes 2 and 3 below
                            // are drawn only when their end point passes the same on-plane test
                            // used to collect members.
                            Pen myPen_L = new Pen(Color.Red, 2);
                            g.DrawLine(myPen_L, elev1x, elev1y, elev2px, elev2py);


                            // Axis 2, in green, is tested against the plane and drawn only if its
                            // end lies in it.
                            PointX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAxisX2(RRm, 2);
                            PointY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAxisY2(RRm, 2);
                            PointZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAxisZ2(RRm, 2);
                            SomX = VarA * PointX;
                            SomY = VarB * PointY;
                            double SomZ = VarC * PointZ;
                            double zmam = SomX + SomY + SomZ;
                            if (Math.Abs(zmam + VarD) <= Myglobals.ElevationTollerance)
                            {
                                pointerDistance = Math.Sqrt(Math.Pow(ln_X1 - PointX, 2) + Math.Pow(ln_Y1 - PointY, 2));
                                AmsDraw.DistanceFromPointToLine2d(PointX, PointY, ln_X1, ln_Y1, ln_X2, ln_Y2);
                                PointDistance = Math.Sqrt(Math.Pow(ln_X1 - AmsDraw.Xdouble, 2) + Math.Pow(ln_Y1 - AmsDraw.Ydouble, 2));
                                TetaForX1Y1 = Math.Atan2(AmsDraw.Distance, PointDistance);
                                label_sign = 1;
                                if ((ln_X1 != ln_X2) & (PointX < ln_X1)) label_sign = -1;
                                if ((ln_X1 == ln_X2) & (PointY < ln_Y1)) label_sign = -1;
                                pointerDistance = pointerDistance * label_sign * Math.Cos(TetaForX1Y1);
                                elev2px = (float)(Myglobals.startXelev + pointerDistance * Myglobals.Zoomelev);
                                elev2py = (float)(Myglobals.startYelev - PointZ * Myglobals.Zoomelev);
                                myPen_L = new Pen(Color.Green, 2);
                                g.DrawLine(myPen_L, elev1x, elev1y, elev2px, elev2py);
                            }


                            // Axis 3, in blue, gets the same plane test and projection.
                            PointX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAxisX2(RRm, 3);
                            PointY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAxisY2(RRm, 3);
                            PointZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAxisZ2(RRm, 3);
                            SomX = VarA * PointX;
                            SomY = VarB * PointY;
                            SomZ = VarC * PointZ;
                            zmam = SomX + SomY + SomZ;
                            if (Math.Abs(zmam + VarD) <= Myglobals.ElevationTollerance)
                            {
                                pointerDistance = Math.Sqrt(Math.Pow(ln_X1 - PointX, 2) + Math.Pow(ln_Y1 - PointY, 2));
                                AmsDraw.DistanceFromPointToLine2d(PointX, PointY, ln_X1, ln_Y1, ln_X2, ln_Y2);
                                PointDistance = Math.Sqrt(Math.Pow(ln_X1 - AmsDraw.Xdouble, 2) + Math.Pow(ln_Y1 - AmsDraw.Ydouble, 2));
                                TetaForX1Y1 = Math.Atan2(AmsDraw.Distance, PointDistance);
                                label_sign = 1;
                                if ((ln_X1 != ln_X2) & (PointX < ln_X1)) label_sign = -1;
                                if ((ln_X1 == ln_X2) & (PointY < ln_Y1)) label_sign = -1;
                                pointerDistance = pointerDistance * label_sign * Math.Cos(TetaForX1Y1);
                                elev2px = (float)(Myglobals.startXelev + pointerDistance * Myglobals.Zoomelev);
                                elev2py = (float)(Myglobals.startYelev - PointZ * Myglobals.Zoomelev);
                                myPen_L = new Pen(Color.Blue, 2);
                                g.DrawLine(myPen_L, elev1x, elev1y, elev2px, elev2py);
                            }

                        }
                        
                        // End releases are hidden while DrawDiagram is 3.
                        if ((Frame.EndReleasesShow == 1) & (Myglobals.DrawDiagram != 3))
                        {
                            Pen myPen_Re = new Pen(Color.Blue, 1);

                            if (!((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(RRm) == -1) &
                                (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(RRm) == -1) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(RRm) == -1) &
                                    (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(RRm) == -1) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(RRm) == -1) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(RRm) == -1)))
                            {
                                // The circle centre sits one eighth of the screen length in from
                                // the end, along zavie. On an 80-pixel member that is 10 pixels.
                                // Its width and height are 0.15 × Zoomelev, so it scales with
                                // zoom.
                                float elevxR = (float)(X1 + ghotr * Math.Cos(zavie) / 8);
                                float elevyR = (float)(Y1 + ghotr * Math.Sin(zavie) / 8);
                                float elevR = (float)(0.15 * Myglobals.Zoomelev);
                                g.DrawEllipse(myPen_Re, (float)(elevxR - elevR / 2), (float)(elevyR - elevR / 2), elevR, elevR);
                            }

                            // The same rule at end J, with the circle placed one eighth of the
                            // length back from the second end.
                            if (!((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(RRm) == -1) &
                                (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(RRm) == -1) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(RRm) == -1) &
                                    (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(RRm) == -1) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(RRm) == -1) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(RRm) == -1)))
                            {
                                float elevxR = (float)(X2 - ghotr * Math.Cos(zavie) / 8);
                                float elevyR = (float)(Y2 - ghotr * Math.Sin(zavie) / 8);
                                float elevR = (float)(0.15 * Myglobals.Zoomelev);
                                g.DrawEllipse(myPen_Re, (float)(elevxR - elevR / 2), (float)(elevyR - elevR / 2), elevR, elevR);
                            }
                        }
                    }

                    // Span loads are shown only when the frame display asks for them and
                    // TahreekMaskatelev is 0. Point loads are drawn first, then distributed loads.
                    if (Frame.WantsSpanMechanicalLoads & (Myglobals.TahreekMaskatelev == 0))
                    {
                        // A load is drawn when its pattern matches the selected pattern to show.
                        // Its type is also compared with 2, and the resulting bool goes to
                        // Frame.IncludeSpanLoad, which decides whether the load is included.
                        for (j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPNumber(RRm); j++)
                            if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPPattern(RRm, j) == Myglobals.SelectedLoadPatterntoShow) & (Frame.IncludeSpanLoad(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPType(RRm,j)==2)))
                            {
                                double loadValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPValue(RRm, j);
                                // The sign is +1 or −1 from the load value, and +1 for zero, so
                                // arrow direction follows the value's sign.
                                double pointLoadSign = (loadValue == 0) ? 1 : (int)(loadValue / Math.Abs(loadValue));
                                // The load distance scales the joint-to-joint difference. A
                                // distance of 0 is the first joint and 1 is the second.
                                double X1_main = (Aref1X + (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDistance(RRm, j) * (Aref2X - Aref1X)));
                                double Y1_main = (Aref1Y + (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDistance(RRm, j) * (Aref2Y - Aref1Y)));
                                double Z1_main = (Aref1Z + (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDistance(RRm, j) * (Aref2Z - Aref1Z)));
                                // AmsDraw.Xdouble and Ydouble are read immediately, because they
                                // hold only the latest projection.
                                AmsDraw.getElevationPoint(X1_main, Y1_main, Z1_main);
                                float LX1 = (float)AmsDraw.Xdouble;
                                float LY1 = (float)AmsDraw.Ydouble;
                                Pen myPen_Load = new Pen(Color.Magenta, 1);

                                float LX2 = 0;
                                float LY2 = 0;
                                // The value is divided by 1000 and rounded to three places. −2500
                                // becomes "-2.5", and a direction suffix is appended below.
                                string pointLoadLabel = Math.Round(loadValue / 1000, 3).ToString();

                                // curver picks the arrow layout. 0 is perpendicular to the member
                                // (Local2, Local3, or any unmatched direction), 1 is horizontal
                                // (Global X or Y), 2 is vertical (Gravity) and 3 is along the
                                // member (Local1). The checks run in sequence, so a later match
                                // overrides an earlier one.
                                int curver = 0;
                                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(RRm, j) == 0)
                                {
                                    pointLoadLabel = pointLoadLabel + " Local1"; curver = 3;
                                }
                                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(RRm, j) == 1)
                                {
                                    pointLoadLabel = pointLoadLabel + " Local2";
                                }
                                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(RRm, j) == 2)
                                {
                                    pointLoadLabel = pointLoadLabel + " Local3";
                                }
                                // The raw direction is first mapped through ToAnalysisDirection,
                                // and the codes 3, 4 and 5 are tested on the mapped value.
                                if (FrameLoadDirections.ToAnalysisDirection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(RRm, j)) == 3)
                                {
                                    pointLoadLabel = pointLoadLabel + " Global X"; curver = 1;
                                }
                                if (FrameLoadDirections.ToAnalysisDirection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(RRm, j)) == 4)
                                {
                                    pointLoadLabel = pointLoadLabel + " Global Y"; curver = 1;
                                }
                                if (FrameLoadDirections.ToAnalysisDirection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(RRm, j)) == 5)
                                {
                                    pointLoadLabel = pointLoadLabel + " Gravity"; curver = 2;
                                }
                                // For projected directions, the suffix is replaced. Only the
                                // number before the first space is kept and the direction's name
                                // is appended, so "-2.5 Gravity" becomes "-2.5 " followed by that
                                // name.
                                if (FrameLoadDirections.IsProjected(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(RRm, j)))
                                {
                                    int sp = pointLoadLabel.IndexOf(' ');
                                    string valueText = sp < 0 ? pointLoadLabel : pointLoadLabel.Substring(0, sp);
                                    pointLoadLabel = valueText + " " + FrameLoadDirections.Name(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(RRm, j));
                                }

                                // The shaft length is |value| × PowerScaleElev × Zoomelev. The
                                // head length (0.3) and half-width (0.15) are also multiplied by
                                // Zoomelev so the arrow scales with the view.
                                double spy = Math.Abs(loadValue) * PowerScaleElev * Myglobals.Zoomelev;
                                double head = 0.3d * Myglobals.Zoomelev;
                                double half = 0.15d * Myglobals.Zoomelev;

                                // Perpendicular arrows go to (+sin, −cos) of azav when azav is
                                // above 90 and to (−sin, +cos) otherwise, then flip again with the
                                // load sign. The shaft runs from the load point out to the tip,
                                // where the label sits.
                                if (curver == 0)
                                    if (azav > 90)
                                    {
                                        LX2 = (float)(LX1 + pointLoadSign * spy * Math.Sin(azav * Math.PI / 180));
                                        LY2 = (float)(LY1 - pointLoadSign * spy * Math.Cos(azav * Math.PI / 180));

                                        g.DrawLine(myPen_Load, LX1, LY1, LX2, LY2);
                                        if (Frame.ShowPowerValue == 1)
                                            g.DrawString(pointLoadLabel, drawFont, drawBrush, LX2 + 5, LY2 + 5);

                                        // The arrowhead has its point on the member. Two short
                                        // lines go from the load point to spots one head-length
                                        // out, offset by ±half along the member direction zavie.
                                        LX2 = (float)(LX1 + pointLoadSign * head * Math.Sin(azav * Math.PI / 180));
                                        LY2 = (float)(LY1 - pointLoadSign * head * Math.Cos(azav * Math.PI / 180));
                                        g.DrawLine(myPen_Load, LX1, LY1,
                                            (float)(LX2 + pointLoadSign * half * Math.Cos(zavie)),
                                            (float)(LY2 + pointLoadSign * half * Math.Sin(zavie)));
                                        g.DrawLine(myPen_Load, LX1, LY1,
                                            (float)(LX2 - pointLoadSign * half * Math.Cos(zavie)),
                                            (float)(LY2 - pointLoadSign * half * Math.Sin(zavie)));
                                    }
                                    else
                                    {
                                        // The mirrored perpendicular for azav up to 90, with the
                                        // same shaft, label and head construction.
                                        LX2 = (float)(LX1 - pointLoadSign * spy * Math.Sin(azav * Math.PI / 180));
                                        LY2 = (float)(LY1 + pointLoadSign * spy * Math.Cos(azav * Math.PI / 180));

                                        g.DrawLine(myPen_Load, LX1, LY1, LX2, LY2);
                                        if (Frame.ShowPowerValue == 1)
                                            g.DrawString(pointLoadLabel, drawFont, drawBrush, LX2 + 5, LY2 + 5);

                                        LX2 = (float)(LX1 - pointLoadSign * head * Math.Sin(azav * Math.PI / 180));
                                        LY2 = (float)(LY1 + pointLoadSign * head * Math.Cos(azav * Math.PI / 180));
                                        g.DrawLine(myPen_Load, LX1, LY1,
                                            (float)(LX2 + pointLoadSign * half * Math.Cos(zavie)),
                                            (float)(LY2 + pointLoadSign * half * Math.Sin(zavie)));
                                        g.DrawLine(myPen_Load, LX1, LY1,
                                            (float)(LX2 - pointLoadSign * half * Math.Cos(zavie)),
                                            (float)(LY2 - pointLoadSign * half * Math.Sin(zavie)));
                                    }
                                // Global X or Y loads use a horizontal shaft. A positive value
                                // puts the shaft to the left of the point, and the head opens with
                                // ±half vertical offsets.
                                if (curver == 1)
                                {
                                    LX2 = (float)(LX1 - pointLoadSign * spy);
                                    LY2 = LY1;
                                    g.DrawLine(myPen_Load, LX1, LY1, LX2, LY2);
                                    if (Frame.ShowPowerValue == 1)
                                        g.DrawString(pointLoadLabel, drawFont, drawBrush, LX2 + 5, LY2 + 5);

                                    LX2 = (float)(LX1 - pointLoadSign * head);
                                    LY2 = LY1;
                                    float X22 = LX2;
                                    float Y22 = (float)(LY2 + half);
                                    g.DrawLine(myPen_Load, LX1, LY1, X22, Y22);
                                    X22 = LX2;
                                    Y22 = (float)(LY2 - half);
                                    g.DrawLine(myPen_Load, LX1, LY1, X22, Y22);


                                }

                                // Gravity loads use a vertical shaft. A positive value extends it
                                // upward on screen from the member, with the head point on the
                                // member and ±half horizontal offsets.
                                if (curver == 2)
                                {
                                    LX2 = (float)(LX1);
                                    LY2 = (float)(LY1 - pointLoadSign * spy);
                                    g.DrawLine(myPen_Load, LX1, LY1, LX2, LY2);
                                    if (Frame.ShowPowerValue == 1)
                                        g.DrawString(pointLoadLabel, drawFont, drawBrush, LX2 + 5, LY2 + 5);

                                    LX2 = LX1;
                                    LY2 = (float)(LY1 - pointLoadSign * head);
                                    float X22 = (float)(LX2 + half);
                                    float Y22 = LY2;
                                    g.DrawLine(myPen_Load, LX1, LY1, X22, Y22);
                                    X22 = (float)(LX2 - half);
                                    Y22 = LY2;
                                    g.DrawLine(myPen_Load, LX1, LY1, X22, Y22);

                                }
                                // Local1 loads lie along the member direction zavie. The head's
                                // side offsets use the perpendicular from azav.
                                if (curver == 3) //for local axis
                                {
                                    LX2 = (float)(LX1 - pointLoadSign * spy * Math.Cos(zavie));
                                    LY2 = (float)(LY1 - pointLoadSign * spy * Math.Sin(zavie));
                                    g.DrawLine(myPen_Load, LX1, LY1, LX2, LY2);
                                    if (Frame.ShowPowerValue == 1)
                                        g.DrawString(pointLoadLabel, drawFont, drawBrush, LX2 + 5, LY2 + 5);

                                    LX2 = (float)(LX1 - pointLoadSign * head * Math.Cos(zavie));
                                    LY2 = (float)(LY1 - pointLoadSign * head * Math.Sin(zavie));

                                    float X22 = (float)(LX2 + pointLoadSign * half* Math.Sin(azav * Math.PI / 180));
                                    float Y22 = (float)(LY2 - pointLoadSign * half * Math.Cos(azav * Math.PI / 180));
                                    g.DrawLine(myPen_Load, LX1, LY1, X22, Y22);
                                    X22 = (float)(LX2 - pointLoadSign * half * Math.Sin(azav * Math.PI / 180));
                                    Y22 = (float)(LY2 + pointLoadSign * half * Math.Cos(azav * Math.PI / 180));
                                    g.DrawLine(myPen_Load, LX1, LY1, X22, Y22);

                                }
                            }

                        // Distributed loads use the same pattern and type filter as point loads.
                        // Each one becomes a row of arrows joined by an outline.
                        for (j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDNumber(RRm); j++)
                            if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDPattern(RRm, j) == Myglobals.SelectedLoadPatterntoShow) & (Frame.IncludeSpanLoad(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDType(RRm,j)==2)))
                            {
                                // The arrays are 1-based with 6 entries. Distances run 0, d1..d4,
                                // 1 and values run uniform, v1..v4 + uniform, uniform, all
                                // multiplied by the direction scale. With uniform 2, v1 3 and
                                // scale 1, entry 2 is 5.
                                double[] arrD = new double[7];
                                double[] arrV = new double[7];
                                double dirScale = FrameLoadDirections.DistributedDisplayScale(RRm, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(RRm, j));
                                double uniform = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDUniform(RRm, j) * dirScale;
                                arrV[1] = uniform;
                                arrV[2] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue1(RRm, j) * dirScale + uniform;
                                arrV[3] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue2(RRm, j) * dirScale + uniform;
                                arrV[4] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue3(RRm, j) * dirScale + uniform;
                                arrV[5] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue4(RRm, j) * dirScale + uniform;
                                arrV[6] = uniform;

                                arrD[1] = 0;
                                arrD[2] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance1(RRm, j);
                                arrD[3] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance2(RRm, j);
                                arrD[4] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance3(RRm, j);
                                arrD[5] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance4(RRm, j);
                                arrD[6] = 1;
                                double[] stations;
                                double[] arrow;
                                int stationCount;
                                // The member's 3D model length is passed so the station builder
                                // can space arrows by real length.
                                double planLength = Math.Sqrt(Math.Pow(Aref1X - Aref2X, 2) + Math.Pow(Aref1Y - Aref2Y, 2) + Math.Pow(Aref1Z - Aref2Z, 2));
                                // The builder returns stationCount arrow positions as fractions
                                // along the member, with their arrow values in arrow. Both arrays
                                // are read from index 1.
                                BuildDistributedLoadArrowStations(arrD, arrV, 6, planLength, out stations, out arrow, out stationCount);

                                // P holds the projected base points on the member, and PP holds
                                // the arrow tips. Both are indexed from 1 to stationCount.
                                PointF[] P = new PointF[stationCount + 1];
                                PointF[] PP = new PointF[stationCount + 1];
                                Pen myPen_Load = new Pen(Color.Tomato, 1);
                                float LX1 = 0;
                                float LY1 = 0;
                                float LX2 = 0;
                                float LY2 = 0;

                                for (jj = 1; jj <= stationCount; jj++)
                                {
                                    double SpLoac = arrow[jj];
                                    // The sign comes from each station's own value, so a load
                                    // changing sign along the span flips its arrows partway.
                                    int distLoadSign = (SpLoac == 0) ? 1 : (int)(SpLoac / Math.Abs(SpLoac));
                                    PointX = Aref1X + (stations[jj] * (Aref2X - Aref1X));
                                    PointY = Aref1Y + (stations[jj] * (Aref2Y - Aref1Y));
                                    double PointZ = Aref1Z + (stations[jj] * (Aref2Z - Aref1Z));
                                    // Each station is projected at once and the result copied into
                                    // P before the next AmsDraw call.
                                    AmsDraw.getElevationPoint(PointX, PointY, PointZ);
                                    LX1 = (float)AmsDraw.Xdouble;
                                    LY1 = (float)AmsDraw.Ydouble;
                                    P[jj].X = LX1;
                                    P[jj].Y = LY1;

                                    // Labels use the same divide-by-1000, three-place rounding and
                                    // direction suffix rules as point loads.
                                    string distLoadLabel = Math.Round(SpLoac / 1000, 3).ToString();

                                    int curver = 0;
                                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(RRm, j) == 0)
                                    {
                                        distLoadLabel = distLoadLabel + " Local1"; curver = 3;
                                    }
                                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(RRm, j) == 1)
                                    {
                                        distLoadLabel = distLoadLabel + " Local2";
                                    }
                                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(RRm, j) == 2)
                                    {
                                        distLoadLabel = distLoadLabel + " Local3";
                                    }
                                    if (FrameLoadDirections.ToAnalysisDirection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(RRm, j)) == 3)
                                    {
                                        distLoadLabel = distLoadLabel + " Global X"; curver = 1;
                                    }
                                    if (FrameLoadDirections.ToAnalysisDirection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(RRm, j)) == 4)
                                    {
                                        distLoadLabel = distLoadLabel + " Global Y"; curver = 1;
                                    }
                                    if (FrameLoadDirections.ToAnalysisDirection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(RRm, j)) == 5)
                                    {
                                        distLoadLabel = distLoadLabel + " Gravity"; curver = 2;
                                    }
                                    if (FrameLoadDirections.IsProjected(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(RRm, j)))
                                    {
                                        int sp = distLoadLabel.IndexOf(' ');
                                        string valueText = sp < 0 ? distLoadLabel : distLoadLabel.Substring(0, sp);
                                        distLoadLabel = valueText + " " + FrameLoadDirections.Name(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(RRm, j));
                                    }

                                    // Values are labelled only at the first and last stations, to
                                    // keep a dense row of arrows readable.
                                    bool showVal = (Frame.ShowPowerValue == 1) && ((jj == 1) || (jj == stationCount));
                                    // Arrow height and head size use the current zoom so the
                                    // distributed-load glyph shrinks/grows with the model.
                                    double SPL = PowerScaleElev * Math.Abs(SpLoac) * Myglobals.Zoomelev;
                                    double head = DistLoadArrowHeadLen * Myglobals.Zoomelev;
                                    double half = DistLoadArrowHeadHalfW * Myglobals.Zoomelev;

                                    // Arrow geometry matches the point-load cases. Each branch
                                    // also records the tip in PP, and it draws the shaft, label
                                    // and head only when the station value is non-zero.
                                    if (curver == 0)
                                        if (azav > 90)
                                        {
                                            LX2 = (float)(LX1 + distLoadSign * SPL * Math.Sin(azav * Math.PI / 180));
                                            LY2 = (float)(LY1 - distLoadSign * SPL * Math.Cos(azav * Math.PI / 180));
                                            PP[jj].X = LX2;
                                            PP[jj].Y = LY2;
                                            // A zero station draws no arrow. Its tip is reset to
                                            // the base point below.
                                            if (SpLoac != 0)
                                            {
                                                g.DrawLine(myPen_Load, LX1, LY1, LX2, LY2);
                                                if (showVal)
                                                    g.DrawString(distLoadLabel, drawFont, drawBrush, LX2 + 5, LY2 + 5);

                                                LX2 = (float)(LX1 + distLoadSign * head * Math.Sin(azav * Math.PI / 180));
                                                LY2 = (float)(LY1 - distLoadSign * head * Math.Cos(azav * Math.PI / 180));
                                                g.DrawLine(myPen_Load, LX1, LY1,
                                                    (float)(LX2 + distLoadSign * half * Math.Cos(zavie)),
                                                    (float)(LY2 + distLoadSign * half * Math.Sin(zavie)));
                                                g.DrawLine(myPen_Load, LX1, LY1,
                                                    (float)(LX2 - distLoadSign * half * Math.Cos(zavie)),
                                                    (float)(LY2 - distLoadSign * half * Math.Sin(zavie)));
                                            }
                                        }
                                        else
                                        {
                                            LX2 = (float)(LX1 - distLoadSign * SPL * Math.Sin(azav * Math.PI / 180));
                                            LY2 = (float)(LY1 + distLoadSign * SPL * Math.Cos(azav * Math.PI / 180));
                                            PP[jj].X = LX2;
                                            PP[jj].Y = LY2;
                                            if (SpLoac != 0)
                                            {
                                                g.DrawLine(myPen_Load, LX1, LY1, LX2, LY2);
                                                if (showVal)
                                                    g.DrawString(distLoadLabel, drawFont, drawBrush, LX2 + 5, LY2 + 5);

                                                LX2 = (float)(LX1 - distLoadSign * head * Math.Sin(azav * Math.PI / 180));
                                                LY2 = (float)(LY1 + distLoadSign * head * Math.Cos(azav * Math.PI / 180));
                                                g.DrawLine(myPen_Load, LX1, LY1,
                                                    (float)(LX2 + distLoadSign * half * Math.Cos(zavie)),
                                                    (float)(LY2 + distLoadSign * half * Math.Sin(zavie)));
                                                g.DrawLine(myPen_Load, LX1, LY1,
                                                    (float)(LX2 - distLoadSign * half * Math.Cos(zavie)),
                                                    (float)(LY2 - distLoadSign * half * Math.Sin(zavie)));
                                            }
                                        }
                                    // Horizontal layout for Global X or Y, recording the tip
                                    // before drawing.
                                    if (curver == 1)
                                    {
                                        LX2 = (float)(LX1 - distLoadSign * SPL);

                                        LY2 = LY1;
                                        PP[jj].X = LX2;
                                        PP[jj].Y = LY2;
                                        if (SpLoac != 0)
                                        {
                                            g.DrawLine(myPen_Load, LX1, LY1, LX2, LY2);
                                            if (showVal)
                                                g.DrawString(distLoadLabel, drawFont, drawBrush, LX2 + 5, LY2 + 5);

                                            LX2 = (float)(LX1 - distLoadSign * head);
                                            LY2 = LY1;
                                            float X22 = LX2;
                                            float Y22 = (float)(LY2 + half);
                                            g.DrawLine(myPen_Load, LX1, LY1, X22, Y22);
                                            X22 = LX2;
                                            Y22 = (float)(LY2 - half);
                                            g.DrawLine(myPen_Load, LX1, LY1, X22, Y22);
                                        }

                                    }

                                    // Vertical layout for Gravity, recording the tip before
                                    // drawing.
                                    if (curver == 2)
                                    {
                                        LX2 = (float)(LX1);
                                        LY2 = (float)(LY1 - distLoadSign * SPL);

                                        PP[jj].X = LX2;
                                        PP[jj].Y = LY2;
                                        if (SpLoac != 0)
                                        {
                                            g.DrawLine(myPen_Load, LX1, LY1, LX2, LY2);
                                            if (showVal)
                                                g.DrawString(distLoadLabel, drawFont, drawBrush, LX2 + 5, LY2 + 5);

                                            LX2 = LX1;
                                            LY2 = (float)(LY1 - distLoadSign * head);
                                            float X22 = (float)(LX2 + half);
                                            float Y22 = LY2;
                                            g.DrawLine(myPen_Load, LX1, LY1, X22, Y22);
                                            X22 = (float)(LX2 - half);
                                            Y22 = LY2;
                                            g.DrawLine(myPen_Load, LX1, LY1, X22, Y22);
                                        }
                                    }
                                    // Along-member layout for Local1, recording the tip before
                                    // drawing.
                                    if (curver == 3)
                                    {
                                        LX2 = (float)(LX1 - distLoadSign * SPL * Math.Cos(zavie));
                                        LY2 = (float)(LY1 - distLoadSign * SPL * Math.Sin(zavie));

                                        PP[jj].X = LX2;
                                        PP[jj].Y = LY2;
                                        if (SpLoac != 0)
                                        {
                                            g.DrawLine(myPen_Load, LX1, LY1, LX2, LY2);
                                            if (showVal)
                                                g.DrawString(distLoadLabel, drawFont, drawBrush, LX2 + 5, LY2 + 5);

                                            LX2 = (float)(LX1 - distLoadSign * head * Math.Cos(zavie));
                                            LY2 = (float)(LY1 - distLoadSign * head * Math.Sin(zavie));

                                            float X22 = (float)(LX2 + distLoadSign * half * Math.Sin(azav * Math.PI / 180));
                                            float Y22 = (float)(LY2 - distLoadSign * half * Math.Cos(azav * Math.PI / 180));
                                            g.DrawLine(myPen_Load, LX1, LY1, X22, Y22);
                                            X22 = (float)(LX2 - distLoadSign * half * Math.Sin(azav * Math.PI / 180));
                                            Y22 = (float)(LY2 + distLoadSign * half * Math.Cos(azav * Math.PI / 180));
                                            g.DrawLine(myPen_Load, LX1, LY1, X22, Y22);
                                        }
                                    }
                                    // A zero-value station collapses its tip onto the member, so
                                    // the outline touches the member there instead of stopping at
                                    // a stale point.
                                    if (SpLoac == 0)
                                    {
                                        PP[jj] = P[jj];
                                    }
                                }
                                // The envelope closes the outline: from the first base point up to
                                // its tip, along all tips in order, then down to the last base
                                // point.
                                g.DrawLine(myPen_Load, P[1], PP[1]);

                                for (jj = 1; jj < stationCount; jj++)
                                    g.DrawLine(myPen_Load, PP[jj], PP[jj + 1]);
                                g.DrawLine(myPen_Load, PP[stationCount], P[stationCount]);
                            }


                    }
                    // Temperature loads are drawn only when requested and TahreekMaskatelev is 0.
                    if (Frame.WantsTemperatureLoads & (Myglobals.TahreekMaskatelev == 0))
                    {
                        // One small temperature-delta marker and (optionally) its value at the member mid-span.
                        double temperatureDelta;
                        // Nothing is drawn when the frame has no temperature delta for the
                        // selected pattern.
                        if (TryGetFrameTemperatureDelta(RRm, Myglobals.SelectedLoadPatterntoShow, out temperatureDelta))
                        {
                            int temperatureJointI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(RRm);
                            int temperatureJointJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(RRm);
                            // The mid-span point is averaged in model coordinates, then projected,
                            // and AmsDraw's output is read at once.
                            double temperatureMidX = 0.5 * (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(temperatureJointI) + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(temperatureJointJ));
                            double temperatureMidY = 0.5 * (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(temperatureJointI) + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(temperatureJointJ));
                            double temperatureMidZ = 0.5 * (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(temperatureJointI) + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(temperatureJointJ));
                            AmsDraw.getElevationPoint(temperatureMidX, temperatureMidY, temperatureMidZ);
                            float temperatureX = (float)AmsDraw.Xdouble;
                            float temperatureY = (float)AmsDraw.Ydouble;

                            using (Pen temperaturePen = new Pen(Color.OrangeRed, 1.5f))
                            {
                                // The marker is a short diagonal rising to the right, 0.25 ×
                                // Zoomelev long on each axis. The optional value label is placed
                                // just past its upper end.
                                float markLen = (float)(0.25 * Myglobals.Zoomelev);
                                g.DrawLine(temperaturePen, temperatureX, temperatureY, temperatureX + markLen, temperatureY - markLen);
                                if (Frame.ShowPowerValue == 1)
                                    g.DrawString(FormatFrameTemperatureLabel(temperatureDelta),
                                        drawFont, drawBrush, temperatureX + markLen + 2, temperatureY - markLen - 2);
                            }
                        }
                    }
                }

            }
        }
    }
}
