/*
 * Draws analysis results onto the bitmap behind the plan view and the 3-D view, using settings
 * from Myglobals, frame and joint geometry and results read through StructuralModelAnalysisBridge,
 * and reaction and displacement arrays held in Globals. Myglobals.DrawDiagram picks the kind of
 * result: 1 draws force diagrams, 2 draws joint reaction labels, and 3 draws the deformed shape.
 * In force-diagram mode, both methods first scan every shown frame station for the largest
 * absolute value to fix a scale, then make a second pass that draws the diagram. Every projection
 * call leaves its result in AmsDraw.Xint and AmsDraw.Yint, which are copied out at once before the
 * next call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Draws on the plan image for the selected storey only. It has three independent blocks,
        /// each guarded by its own Myglobals.DrawDiagram test, and each is wrapped in its own try
        /// so that a failure stops just that block.
        /// </summary>
        public static void DrawResults2D()
        {
            // 2D force diagram of the frames lying on the selected storey.
            if (Myglobals.DrawDiagram == 1 && Myglobals.DiagramIncludeFrames != 0)
            {
                try
                {
                    // The form is cast to MainForm for PlanBaseOr, so a host form of another type
                    // ends up in the empty catch and nothing is drawn.
                    Form f = MainForm.TryGetMainForm();
                    PictureBox plan = ViewRenderTargets.PlanBaseOr((MainForm)f);
                    // This return ends the whole method, not just this block, so a plan without an
                    // image draws nothing at all.
                    if (plan?.Image == null) return;
                    // The storey index must be at least 1 and inside levelValue, because
                    // levelValue[SelectedStory] gives the elevation that both passes below compare
                    // frames against.
                    if ((DROWcls.levelValue != null && Myglobals.SelectedStory >= 1 && Myglobals.SelectedStory < DROWcls.levelValue.Length))
                    {
                        Graphics g = PlanVisualStyle.FromPlanImage(plan.Image);
                        Pen p1 = new Pen(Color.Green, 1);
                        Font font1 = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
                        SolidBrush sbStr = new SolidBrush(Color.Black);
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        double theValue;
                        theValue = 0;
                        // The start value sits far below any magnitude, so the first Math.Abs
                        // result replaces it.
                        double maxValue = -1000000000;
                        // Base scale factor, which is reduced in relation to the largest value
                        // once the scan finishes.
                        double theScale = 2;
                        //find maximun
                        for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                        {
                            // Respect the frame effective display state (restricts + floor).
                            if (!AmsDraw.IsFrameEffectivelyShown(i))
                                continue;
                            // This filter must match the one in the drawing pass. If it differed,
                            // the maximum would come from frames that are not drawn, and the
                            // diagrams would be scaled wrongly.
                            if (!FrameLiesOnPlanStory(i, DROWcls.levelValue[Myglobals.SelectedStory], TcAbsFloorN))
                                continue;
                            // Stations run from 0 to the section count inclusive, so a frame with
                            // N sections has N+1 result points.
                            for (int j = 0; j <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i); j++)
                            {
                                theValue = GetPlanForceDiagramValue(i, j);
                                if (Math.Abs(theValue) > maxValue)
                                    maxValue = Math.Abs(theValue);
                            }
                        }
                        // When every station value is zero, the divisor becomes 1, which avoids
                        // division by zero. The diagram then lies flat on the member.
                        if (maxValue == 0) maxValue = 1;
                        // With a maximum of 50, the scale is 2*0.8/50 = 0.032, so the largest
                        // ordinate becomes 0.032*50 = 1.6 times Zoom2d in pixels. With AnyDiagram
                        // 1 the factor of 1.2 raises this to 1.92.
                        theScale = (theScale * 0.8) / maxValue;
                        if (Myglobals.AnyDiagram == 1) theScale = theScale * 1.2;
                        // The drawing pass repeats the same frame filters as the scan above.
                        for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                        {
                            // Respect the frame effective display state (restricts + floor).
                            if (!AmsDraw.IsFrameEffectivelyShown(i))
                                continue;
                            if (!FrameLiesOnPlanStory(i, DROWcls.levelValue[Myglobals.SelectedStory], TcAbsFloorN))
                                continue;
                            theValue = 0;
                            // The member is drawn from its first joint to its second, and station
                            // 0 lies at the first joint.
                            int jb = StructuralModelAnalysisBridge.GetFrameFirstJoint(i); //a is I end of i
                            int jc = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                            // These are screen coordinates already held by the bridge, not model
                            // coordinates, so Zoom2d appears only in the ordinate length.
                            float x1 = StructuralModelAnalysisBridge.GetDisplay2dX(jb);
                            float y1 = StructuralModelAnalysisBridge.GetDisplay2dY(jb);
                            float x2 = StructuralModelAnalysisBridge.GetDisplay2dX(jc);
                            float y2 = StructuralModelAnalysisBridge.GetDisplay2dY(jc);

                            // Angulo gives the member direction in degrees. Reducing angles of 180
                            // or more by 180 makes both directions along a line give one angle, so
                            // the diagram side does not depend on which joint comes first.
                            double an = Angulo(x1, y1, x2, y2);
                            if (an >= 180) an = an - 180;
                            // Converts degrees to radians for Math.Sin and Math.Cos.
                            double deg = (an * Math.PI) / 180.0;

                            // Zero-length members on screen are skipped.
                            double dx = x1 - x2;
                            double dy = y1 - y2;
                            double beamLen = Math.Sqrt(dx * dx + dy * dy);
                            if (beamLen < 1e-6) continue;

                            int an2 = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i);
                            // A frame with no analysis sections has no segment to draw and is
                            // skipped.
                            if (an2 < 1) continue;
                            // Thepoint1 holds the station points on the member, ThePoints2 the
                            // tips of the ordinates, and TandThePoints the raw values used to fill
                            // and label them.
                            Point[] Thepoint1 = new Point[an2 + 1];
                            Point[] ThePoints2 = new Point[an2 + 1];
                            double[] TandThePoints = new double[an2 + 1];
                            for (int j = 0; j <= an2; j++)
                            {
                                theValue = GetPlanForceDiagramValue(i, j);
                                TandThePoints[j] = theValue;

                                // PlanStationT gives the station's position along the member as a
                                // fraction. For example, 0.5 puts the point halfway between (x1,
                                // y1) and (x2, y2).
                                double Adim = PlanStationT(i, j, an2);
                                int xd = (int)(x1 + (Adim * (x2 - x1)));
                                int yd = (int)(y1 + (Adim * (y2 - y1)));
                                // Sy is the signed length of the ordinate in pixels. A negative
                                // value places the tip on the opposite side of the member.
                                double Sy = theScale * theValue * Myglobals.Zoom2d;

                                int xd2, yd2;
                                // The tip is moved at right angles to the member. At an = 0 the
                                // else branch moves it by +Sy in screen y, and at an = 90 by -Sy
                                // in x. At an = 120 this branch moves it by +0.866*Sy in x and
                                // +0.5*Sy in y, which is the reverse of what the else branch would
                                // give.
                                if (an > 90)
                                {
                                    xd2 = (int)(xd + (Sy * Math.Sin(deg)));
                                    yd2 = (int)(yd - (Sy * Math.Cos(deg)));
                                }
                                else
                                {
                                    xd2 = (int)(xd - (Sy * Math.Sin(deg)));
                                    yd2 = (int)(yd + (Sy * Math.Cos(deg)));
                                }
                                // The station point and its tip together form one ordinate of the
                                // diagram.
                                Thepoint1[j].X = xd;
                                Thepoint1[j].Y = yd;
                                ThePoints2[j].X = xd2;
                                ThePoints2[j].Y = yd2;
                            }
                            // The filled bands are drawn first, so the lines are drawn on top of them.
                            FillForceDiagramQuads(g, Thepoint1, ThePoints2, TandThePoints);
                            // The ordinate lines and the outline are drawn after the filled bands,
                            // so the fill does not cover them.
                            for (int j = 0; j <= an2; j++)
                            {
                                // Ordinate lines are drawn only for AnyDiagram codes up to 6.
                                // Higher codes get just the outline along the tips.
                                if (Myglobals.AnyDiagram <= 6)
                                    g.DrawLine(p1, Thepoint1[j].X, Thepoint1[j].Y, ThePoints2[j].X, ThePoints2[j].Y);
                                // close off quad
                                if (j > 0) g.DrawLine(p1, ThePoints2[j - 1].X, ThePoints2[j - 1].Y, ThePoints2[j].X, ThePoints2[j].Y);
                            }
                            // Values are labelled at the tip points, in the black brush.
                            DrawForceDiagramValueLabels(g, font1, sbStr, ThePoints2, TandThePoints, an2);
                        }
                    }
                }
                catch { }
            }
            // 2D reactions of the joints on the selected storey; the joint number is drawn in blue.
            if (Myglobals.DrawDiagram == 2)
            {
                // The reaction block draws a joint's number in blue only when at least one of its
                // reaction labels was drawn.
                try
                {
                    Form f = MainForm.TryGetMainForm();
                    PictureBox plan = ViewRenderTargets.PlanBaseOr((MainForm)f);
                    if (plan?.Image == null) return;
                    Graphics g = PlanVisualStyle.FromPlanImage(plan.Image);
                    Pen p1 = new Pen(Color.Blue, 1);
                    Font font1 = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
                    SolidBrush sbStr = new SolidBrush(Color.Blue);
                    SolidBrush sbStr2 = new SolidBrush(Color.Black);
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    float x1; x1 = 0;
                    float y1; y1 = 0;
                    double ThetheValue; ThetheValue = 0;
                    for (int i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
                    {
                        // Respect the joint effective display state (restricts + floor).
                        if (!AmsDraw.IsJointEffectivelyShown(i))
                            continue;
                        // Joints are matched to the storey by exact equality of Z with the level
                        // value.
                        if (StructuralModelAnalysisBridge.GetZ(i) == DROWcls.levelValue[Myglobals.SelectedStory])
                        {
                            // hw records whether any reaction label was drawn for this joint.
                            int hw; hw = 0;
                            x1 = StructuralModelAnalysisBridge.GetDisplay2dX(i);
                            y1 = StructuralModelAnalysisBridge.GetDisplay2dY(i);
                            // The reaction arrays are indexed from zero, while joint numbers start
                            // at 1, hence i - 1.
                            int j1 = i - 1;
                            // Each component is divided by TcProbeRatio and rounded to RoundingP
                            // decimal places. A value that rounds to zero is never shown.
                            ThetheValue = System.Math.Round(Globals.PNodeReactionsD[0, j1] / TcProbeRatio, Myglobals.RoundingP);
                            // Each label shifts y1 down by 15 pixels before it is drawn, so the
                            // labels stack below the joint in the order Fx, Fy, Fz, Mx, My, Mz,
                            // with no gaps for skipped ones.
                            if (Myglobals.ShowFxReaction == 1 & ThetheValue != 0) { hw = 1; y1 += 15; g.DrawString("Fx= " + ThetheValue, font1, sbStr2, x1 - 10, y1); }
                            ThetheValue = System.Math.Round(Globals.PNodeReactionsD[1, j1] / TcProbeRatio, Myglobals.RoundingP);
                            if (Myglobals.ShowFyReaction == 1 & ThetheValue != 0) { hw = 1; y1 += 15; g.DrawString("Fy= " + ThetheValue, font1, sbStr2, x1 - 10, y1); }
                            ThetheValue = System.Math.Round(Globals.PNodeReactionsD[2, j1] / TcProbeRatio, Myglobals.RoundingP);
                            if (Myglobals.ShowFzReaction == 1 & ThetheValue != 0) { hw = 1; y1 += 15; g.DrawString("Fz= " + ThetheValue, font1, sbStr2, x1 - 10, y1); }
                            ThetheValue = System.Math.Round(Globals.PNodeReactionsD[3, j1] / TcProbeRatio, Myglobals.RoundingP);
                            if (Myglobals.ShowMxReaction == 1 & ThetheValue != 0) { hw = 1; y1 += 15; g.DrawString("Mx= " + ThetheValue, font1, sbStr2, x1 - 10, y1); }
                            ThetheValue = System.Math.Round(Globals.PNodeReactionsD[4, j1] / TcProbeRatio, Myglobals.RoundingP);
                            if (Myglobals.ShowMyReaction == 1 & ThetheValue != 0) { hw = 1; y1 += 15; g.DrawString("My= " + ThetheValue, font1, sbStr2, x1 - 10, y1); }
                            ThetheValue = System.Math.Round(Globals.PNodeReactionsD[5, j1] / TcProbeRatio, Myglobals.RoundingP);
                            if (Myglobals.ShowMzReaction == 1 & ThetheValue != 0) { hw = 1; y1 += 15; g.DrawString("Mz= " + ThetheValue, font1, sbStr2, x1 - 10, y1); }
                            // The number is drawn at the joint's own position, above the stack of
                            // labels.
                            if (hw == 1)
                                g.DrawString(i.ToString(), font1, sbStr, StructuralModelAnalysisBridge.GetDisplay2dX(i), StructuralModelAnalysisBridge.GetDisplay2dY(i));
                        }
                    }
                }
                catch { }
            }

            // 2D deformed shape of the frames starting on the selected storey.
            switch (Myglobals.DrawDiagram)
            {
                // The deformed shape is drawn only for frames of type 1 whose first joint lies at
                // the selected storey's level. This case has no try, so an exception here reaches
                // the caller.
                case 3:
                    {
                        // Displacements are multiplied by this user scale, with no normalisation
                        // to the largest value.
                        double tEscala; tEscala = Myglobals.DeformationScale;
                        Form f = MainForm.TryGetMainForm();
                        PictureBox plan = ViewRenderTargets.PlanBaseOr((MainForm)f);
                        if (plan?.Image == null) return;
                        Graphics g = PlanVisualStyle.FromPlanImage(plan.Image);
                        Pen p1 = new Pen(Color.Green, 1);
                        for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                            if (AmsDraw.IsFrameEffectivelyShown(i) && StructuralModelAnalysisBridge.GetFrameType(i) == 1)
                            {
                                int ia = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                                int ib = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                                double eX1; eX1 = StructuralModelAnalysisBridge.GetX(ia);
                                double eY1; eY1 = StructuralModelAnalysisBridge.GetY(ia);
                                double eZ1; eZ1 = StructuralModelAnalysisBridge.GetZ(ia);
                                double eX2; eX2 = StructuralModelAnalysisBridge.GetX(ib);
                                double eY2; eY2 = StructuralModelAnalysisBridge.GetY(ib);
                                double eZ2; eZ2 = StructuralModelAnalysisBridge.GetZ(ib);
                                // Only the first joint's Z is tested, so a frame rising from this
                                // storey is included even though its second joint lies higher.
                                if (eZ1 == DROWcls.levelValue[Myglobals.SelectedStory])
                                {
                                    double Adim; Adim = 0;
                                    double LFrame1; LFrame1 = StructuralModelAnalysisBridge.GetFrameLength(i);
                                    // This is the length of one section. Because of the division
                                    // below, the station fraction reduces to j divided by the
                                    // section count.
                                    double LFrame2; LFrame2 = LFrame1 / StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i);
                                    Point[] Thepoint1 = new Point[StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i) + 1];
                                    for (int j = 0; j <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i); j++)
                                    {
                                        // With 4 sections, j = 2 gives 2*(L/4)/L = 0.5, the
                                        // midpoint of the member.
                                        Adim = (j * LFrame2) / LFrame1;
                                        // The last station is set to exactly 1 so that
                                        // floating-point rounding cannot leave the polyline short
                                        // of the second joint.
                                        if (j == StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i)) Adim = 1;
                                        double dX; dX = eX1 + (Adim * (eX2 - eX1));
                                        double dY; dY = eY1 + (Adim * (eY2 - eY1));
                                        double dZ; dZ = eZ1 + (Adim * (eZ2 - eZ1));
                                        double defX, defY, defZ;
                                        // The three displacement results at this station are
                                        // scaled by tEscala into a model-space offset.
                                        ScaleDeformedOffset(
                                            StructuralModelAnalysisBridge.FrameResults.ResultValue7D[i, j],
                                            StructuralModelAnalysisBridge.FrameResults.ResultValue8D[i, j],
                                            StructuralModelAnalysisBridge.FrameResults.ResultValue9D[i, j],
                                            tEscala, out defX, out defY, out defZ);
                                        dX = dX + defX;
                                        dY = dY + defY;
                                        dZ = dZ + defZ;
                                        // The displaced model point is projected into plan screen
                                        // space.
                                        AmsDraw.Get2DCoordinate(dX, dY, dZ);
                                        Thepoint1[j].X = AmsDraw.Xint;
                                        Thepoint1[j].Y = AmsDraw.Yint;
                                    }
                                    // The section count gives the number of segments, which join
                                    // consecutive displaced stations into a polyline.
                                    for (int j = 0; j <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i) - 1; j++)
                                        g.DrawLine(p1, Thepoint1[j].X, Thepoint1[j].Y, Thepoint1[j + 1].X, Thepoint1[j + 1].Y);
                                }
                            }
                        break;
                    }
            }
        }

        /// <summary>Reaction labels, force diagrams and deformed shape in the 3-D view.</summary>
        public static void DrawResults3D0()
        {
            // theValue is shared by all the result lookups below. If AnyDiagram matches none of
            // the codes listed, it keeps the value from the previous station.
            double theValue = 0;
            // Colours: frame green/white, panel red, text blue/black.
            try
            {
                Form f = MainForm.TryGetMainForm();
                // This draws onto the 3-D view image, using a plain Graphics instead of the plan's
                // style.
                PictureBox plan = ViewRenderTargets.View3DBaseOr((MainForm)f);
                if (plan?.Image == null) return;
                // The Graphics comes straight from the image of the 3-D picture box.
                Graphics g = Graphics.FromImage(plan.Image);
                Pen p1 = new Pen(Color.Green, 1);
                Pen p2 = new Pen(Color.White, 1);
                Font font1 = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
                SolidBrush sbStr = new SolidBrush(Color.Blue);
                SolidBrush sbStr2 = new SolidBrush(Color.Black);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                // In 3-D, reactions are labelled at every shown joint, with no storey filter and
                // without the joint number.
                if (Myglobals.DrawDiagram == 2)
                {
                    for (int i = 1; i <= StructuralModelAnalysisBridge.GetJointCount(); i++)
                    {
                        // Respect the joint effective display state (restricts + floor).
                        if (!AmsDraw.IsJointEffectivelyShown(i))
                            continue;
                        // These are the joint's projected 3-D screen coordinates, held by the
                        // bridge.
                        int x1; x1 = StructuralModelAnalysisBridge.GetDisplay3dX(i);
                        int y1; y1 = StructuralModelAnalysisBridge.GetDisplay3dY(i);
                        int i1 = i - 1;
                        // Here each component is divided by 1000, not by TcProbeRatio as in the
                        // plan view, and then rounded to RoundingP decimal places.
                        theValue = System.Math.Round(Globals.PNodeReactionsD[0, i1] / 1000, Myglobals.RoundingP);
                        if (Myglobals.ShowFxReaction == 1 & theValue != 0) { y1 += 15; g.DrawString("Fx= " + theValue, font1, sbStr2, x1 - 10, y1); }
                        theValue = System.Math.Round(Globals.PNodeReactionsD[1, i1] / 1000, Myglobals.RoundingP);
                        if (Myglobals.ShowFyReaction == 1 & theValue != 0) { y1 += 15; g.DrawString("Fy= " + theValue, font1, sbStr2, x1 - 10, y1); }
                        theValue = System.Math.Round(Globals.PNodeReactionsD[2, i1] / 1000, Myglobals.RoundingP);
                        if (Myglobals.ShowFzReaction == 1 & theValue != 0) { y1 += 15; g.DrawString("Fz= " + theValue, font1, sbStr2, x1 - 10, y1); }
                        theValue = System.Math.Round(Globals.PNodeReactionsD[3, i1] / 1000, Myglobals.RoundingP);
                        if (Myglobals.ShowMxReaction == 1 & theValue != 0) { y1 += 15; g.DrawString("Mx= " + theValue, font1, sbStr2, x1 - 10, y1); }
                        theValue = System.Math.Round(Globals.PNodeReactionsD[4, i1] / 1000, Myglobals.RoundingP);
                        if (Myglobals.ShowMyReaction == 1 & theValue != 0) { y1 += 15; g.DrawString("My= " + theValue, font1, sbStr2, x1 - 10, y1); }
                        theValue = System.Math.Round(Globals.PNodeReactionsD[5, i1] / 1000, Myglobals.RoundingP);
                        if (Myglobals.ShowMzReaction == 1 & theValue != 0) { y1 += 15; g.DrawString("Mz= " + theValue, font1, sbStr2, x1 - 10, y1); }
                    }
                }
                // 3D force diagrams are scaled by 2/maxValue; deformed shapes use the deformation scale.
                if (Myglobals.DrawDiagram == 1 || Myglobals.DrawDiagram == 3)
                {
                    // tEscala starts as the deformation scale. It is replaced only in
                    // force-diagram mode, so in mode 3 the deformed frames and shells use the user
                    // scale unchanged.
                    double tEscala; tEscala = Myglobals.DeformationScale;
                    double maxValue; maxValue = 0;
                    if (Myglobals.DrawDiagram == 1 && Myglobals.DiagramIncludeFrames != 0)
                    {
                        {
                            // In force-diagram mode, the scale becomes 2 divided by the largest
                            // absolute value. If every value is zero, it stays at 2.
                            tEscala = 2;
                            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                            {
                                // Respect the frame effective display state (restricts + floor).
                                if (!AmsDraw.IsFrameEffectivelyShown(i))
                                    continue;
                                for (int j = 0; j <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i); j++)
                                {
                                    // AnyDiagram selects the result array: 1, 2, 3, 4, 5 and 6
                                    // read ResultValue1D, 2D, 4D, 5D, 3D and 6D respectively, 71
                                    // reads 2D, and 72 reads 3D.
                                    if (Myglobals.AnyDiagram == 1) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue1D[i, j];
                                    if (Myglobals.AnyDiagram == 2) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue2D[i, j];
                                    if (Myglobals.AnyDiagram == 3) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue4D[i, j];
                                    if (Myglobals.AnyDiagram == 4) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue5D[i, j];
                                    if (Myglobals.AnyDiagram == 5) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue3D[i, j];
                                    if (Myglobals.AnyDiagram == 6) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue6D[i, j];
                                    if (Myglobals.AnyDiagram == 71) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue2D[i, j];
                                    if (Myglobals.AnyDiagram == 72) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue3D[i, j];
                                    if (Myglobals.AnyDiagram == 71) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue2D[i, j];
                                    if (Myglobals.AnyDiagram == 72) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue3D[i, j];
                                    if (System.Math.Abs(theValue) > maxValue)
                                        maxValue = System.Math.Abs(theValue);
                                }
                            }
                            // With a maximum of 20, tEscala becomes 0.1, so the largest ordinate
                            // is drawn 2 times the length of the axis vector away from the member.
                            if (maxValue > 0) tEscala = tEscala / maxValue;
                        }
                    }
                    // Force diagrams are drawn only when the maximum, rounded to 3 decimals, is
                    // not zero. When DiagramIncludeFrames is 0 the maximum stays 0, so no diagram
                    // is drawn. Deformed shapes are drawn in every case.
                    if (Myglobals.DrawDiagram == 3 || System.Math.Round(maxValue, 3) != 0)
                    {
                        for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                        {
                            // Respect the frame effective display state (restricts + floor).
                            if (!AmsDraw.IsFrameEffectivelyShown(i))
                                continue;
                            // theValue2 holds the station's fraction along the member, from 0 to
                            // 1.
                            double theValue2; theValue2 = 0;
                            int ia = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                            int ib = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                            double x1; x1 = StructuralModelAnalysisBridge.GetX(ia);
                            double y1; y1 = StructuralModelAnalysisBridge.GetY(ia);
                            double z1; z1 = StructuralModelAnalysisBridge.GetZ(ia);
                            double x2; x2 = StructuralModelAnalysisBridge.GetX(ib);
                            double y2; y2 = StructuralModelAnalysisBridge.GetY(ib);
                            double z2; z2 = StructuralModelAnalysisBridge.GetZ(ib);
                            // As in the plan view, the station fraction works out to j divided by
                            // the section count.
                            double FrameLength1 = StructuralModelAnalysisBridge.GetFrameLength(i);
                            double FrameLength2 = FrameLength1 / StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i);

                            // This force-diagram branch builds the base points and tip points of
                            // each frame's ordinates in 3-D.
                            if (Myglobals.DrawDiagram == 1 && Myglobals.DiagramIncludeFrames != 0)
                            {
                                int NoOfAnalysisSections = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i);
                                Point[] Thepoint1 = new Point[NoOfAnalysisSections + 1];
                                Point[] ThePoints2 = new Point[NoOfAnalysisSections + 1];
                                double[] FInitialEnd = new double[NoOfAnalysisSections + 1];
                                for (int j = 0; j <= NoOfAnalysisSections; j++)
                                {
                                    // The station point is interpolated in model space, and the
                                    // last station is set to 1 exactly.
                                    theValue2 = j * FrameLength2 / FrameLength1;
                                    if (j == NoOfAnalysisSections) theValue2 = 1;
                                    double dX; dX = x1 + (theValue2 * (x2 - x1));
                                    double dY; dY = y1 + (theValue2 * (y2 - y1));
                                    double dZ; dZ = z1 + (theValue2 * (z2 - z1));
                                    // Projects the undisplaced station point, which becomes the
                                    // base of its ordinate.
                                    AmsDraw.Get3DCoordinate(dX, dY, dZ);
                                    Thepoint1[j].X = AmsDraw.Xint;
                                    Thepoint1[j].Y = AmsDraw.Yint;
                                    double theValue4; theValue4 = 0;
                                    double Axis1; Axis1 = 0;
                                    double Axis2; Axis2 = 0;
                                    double Axis3; Axis3 = 0;
                                    // The same mapping from AnyDiagram to result array as in the
                                    // scan for the maximum, so the scale matches the values drawn.
                                    if (Myglobals.AnyDiagram == 1) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue1D[i, j];
                                    if (Myglobals.AnyDiagram == 2) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue2D[i, j];
                                    if (Myglobals.AnyDiagram == 3) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue4D[i, j];
                                    if (Myglobals.AnyDiagram == 4) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue5D[i, j];
                                    if (Myglobals.AnyDiagram == 5) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue3D[i, j];
                                    if (Myglobals.AnyDiagram == 6) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue6D[i, j];
                                    if (Myglobals.AnyDiagram == 71) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue2D[i, j];
                                    if (Myglobals.AnyDiagram == 72) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue3D[i, j];
                                    if (Myglobals.AnyDiagram == 71) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue2D[i, j];
                                    if (Myglobals.AnyDiagram == 72) theValue = StructuralModelAnalysisBridge.FrameResults.ResultValue3D[i, j];
                                    // The raw, unsigned-flipped value is kept for the fill colour
                                    // and the labels.
                                    FInitialEnd[j] = theValue;
                                    // The codes 1, 2, 5, 6, 71 and 72 draw along the difference
                                    // between the frame's two axis-2 points. Any code not covered
                                    // here or in the next test leaves the axis at zero, so every
                                    // tip falls on its station point.
                                    if (!(Myglobals.AnyDiagram != 1 && Myglobals.AnyDiagram != 6 && Myglobals.AnyDiagram != 2 && Myglobals.AnyDiagram != 5 && Myglobals.AnyDiagram != 71) || Myglobals.AnyDiagram == 72)
                                    {
                                        Axis1 = StructuralModelAnalysisBridge.GetFrameAxisX2(i, 2) - StructuralModelAnalysisBridge.GetFrameAxisX1(i, 2);
                                        Axis2 = StructuralModelAnalysisBridge.GetFrameAxisY2(i, 2) - StructuralModelAnalysisBridge.GetFrameAxisY1(i, 2);
                                        Axis3 = StructuralModelAnalysisBridge.GetFrameAxisZ2(i, 2) - StructuralModelAnalysisBridge.GetFrameAxisZ1(i, 2);
                                    }
                                    // Codes 3 and 4 draw along the axis-3 direction instead.
                                    if (Myglobals.AnyDiagram == 3 || Myglobals.AnyDiagram == 4)
                                    {
                                        Axis1 = StructuralModelAnalysisBridge.GetFrameAxisX2(i, 3) - StructuralModelAnalysisBridge.GetFrameAxisX1(i, 3);
                                        Axis2 = StructuralModelAnalysisBridge.GetFrameAxisY2(i, 3) - StructuralModelAnalysisBridge.GetFrameAxisY1(i, 3);
                                        Axis3 = StructuralModelAnalysisBridge.GetFrameAxisZ2(i, 3) - StructuralModelAnalysisBridge.GetFrameAxisZ1(i, 3);
                                    }
                                    theValue4 = theValue;
                                    // Codes 2, 3 and 71 are negated, so their positive values plot
                                    // on the side the axis vector points to, while other codes
                                    // plot on the opposite side.
                                    if (!(Myglobals.AnyDiagram != 2 && Myglobals.AnyDiagram != 3 && Myglobals.AnyDiagram != 71)) theValue4 = -theValue;
                                    // The tip equals the station minus value times scale times
                                    // axis. For a value of 10 and a scale of 0.1, a negated code
                                    // gives station + axis, and any other code gives station -
                                    // axis.
                                    dX = dX - (theValue4 * tEscala * Axis1);
                                    dY = dY - (theValue4 * tEscala * Axis2);
                                    dZ = dZ - (theValue4 * tEscala * Axis3);
                                    AmsDraw.Get3DCoordinate(dX, dY, dZ);
                                    ThePoints2[j].X = AmsDraw.Xint;
                                    ThePoints2[j].Y = AmsDraw.Yint;
                                }
                                // The bands are filled before any lines are drawn, so the lines
                                // stay visible on top of them.
                                FillForceDiagramQuads(g, Thepoint1, ThePoints2, FInitialEnd);
                                // Joint lines + quad close, separate loops AFTER fill:
                                // drawing them inside the build loop would paint
                                // neighbouring sub-bands' boundary lines over the new band.
                                for (int j = 0; j <= NoOfAnalysisSections; j++)
                                    g.DrawLine(p1, Thepoint1[j].X, Thepoint1[j].Y, ThePoints2[j].X, ThePoints2[j].Y);
                                // The outline joins consecutive tips, with one line fewer than the
                                // number of stations.
                                for (int j = 0; j < NoOfAnalysisSections; j++)
                                    g.DrawLine(p1, ThePoints2[j].X, ThePoints2[j].Y, ThePoints2[j + 1].X, ThePoints2[j + 1].Y);
                                // Labels are drawn at the tips in black.
                                DrawForceDiagramValueLabels(g, font1, sbStr2, ThePoints2, FInitialEnd, NoOfAnalysisSections);
                            }
                            // The deformed-shape branch uses the same station fractions as the
                            // force diagram, but adds the scaled displacement before projecting.
                            if (Myglobals.DrawDiagram == 3)
                            {
                                // Deformed shape: each station moved by its scaled displacement.
                                Point[] Thepoint1 = new Point[StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i) + 1];
                                // Each station is interpolated between the end joints, the last
                                // one set to 1, moved by its scaled displacement, and then
                                // projected.
                                for (int j = 0; j <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i); j++)
                                {
                                    theValue2 = j * FrameLength2 / FrameLength1;
                                    if (j == StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i)) theValue2 = 1;
                                    double dX; dX = x1 + (theValue2 * (x2 - x1));
                                    double dY; dY = y1 + (theValue2 * (y2 - y1));
                                    double dZ; dZ = z1 + (theValue2 * (z2 - z1));
                                    double defX, defY, defZ;
                                    ScaleDeformedOffset(
                                        StructuralModelAnalysisBridge.FrameResults.ResultValue7D[i, j],
                                        StructuralModelAnalysisBridge.FrameResults.ResultValue8D[i, j],
                                        StructuralModelAnalysisBridge.FrameResults.ResultValue9D[i, j],
                                        tEscala, out defX, out defY, out defZ);
                                    dX = dX + defX;
                                    dY = dY + defY;
                                    dZ = dZ + defZ;
                                    AmsDraw.Get3DCoordinate(dX, dY, dZ);
                                    Thepoint1[j].X = AmsDraw.Xint;
                                    Thepoint1[j].Y = AmsDraw.Yint;
                                }
                                // The displaced stations are joined into a polyline of one segment
                                // per section.
                                for (int n = 0; n <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i) - 1; n++)
                                    g.DrawLine(p1, Thepoint1[n].X, Thepoint1[n].Y, Thepoint1[n + 1].X, Thepoint1[n + 1].Y);
                            }
                        }
                        // Deformed shell panels: translucent red fill with a white border.
                        if (Myglobals.DrawDiagram == 3)
                        {
                            // An alpha of 80 out of 255 keeps the panels translucent, so the
                            // frames behind them stay visible.
                            Brush panelBrush = new SolidBrush(Color.FromArgb(80, Color.Red));
                            // Shells are numbered from 1 to ShellMesh.Number, and each gives its
                            // corner count in PointNumbers.
                            for (int i = 1; i <= ShellMesh.Number; i++)
                            {
                                // The array has one slot more than the corner count, so the first
                                // corner can be repeated at the end to close the ring.
                                int nd = ShellMesh.PointNumbers[i];
                                Point[] q = new Point[nd + 1];
                                for (int j = 1; j <= nd; j++)
                                {
                                    // JointNo gives the mesh joint id, which indexes JointMesh
                                    // coordinates directly. The displacement array is indexed from
                                    // zero, so it uses id - 1.
                                    int id = ShellMesh.JointNo[i, j];
                                    double tx = JointMesh.XReal[id];
                                    double ty = JointMesh.YReal[id];
                                    double tz = JointMesh.ZReal[id];
                                    double defX, defY, defZ;
                                    // tEscala is still the deformation scale here, because this
                                    // block runs only in mode 3, which never enters the force
                                    // rescaling.
                                    ScaleDeformedOffset(
                                        Globals.UDispAll_Shell[0, id - 1],
                                        Globals.UDispAll_Shell[1, id - 1],
                                        Globals.UDispAll_Shell[2, id - 1],
                                        tEscala, out defX, out defY, out defZ);
                                    double rx = tx + defX;
                                    double ry = ty + defY;
                                    double rz = tz + defZ;
                                    AmsDraw.Get3DCoordinate(rx, ry, rz);
                                    q[j - 1].X = AmsDraw.Xint;
                                    q[j - 1].Y = AmsDraw.Yint;
                                }
                                // Close the ring back to its first point.
                                q[nd].X = q[0].X;
                                q[nd].Y = q[0].Y;
                                // The fill is drawn first and the white border over it. The
                                // repeated closing point gives the border its last edge, back to
                                // the first corner.
                                g.FillPolygon(panelBrush, q);
                                for (int n = 0; n < nd; n++)
                                    g.DrawLine(p2, q[n].X, q[n].Y, q[n + 1].X, q[n + 1].Y);
                            }
                        }
                    }
                }
                // Asks the picture box to repaint, so that the lines drawn into its image appear.
                plan.Invalidate();
            }
            catch { }
        }
    }
}
