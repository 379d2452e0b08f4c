/*
 * Draws analysis results onto the bitmap of the main form's 3D view and writes the full result set
 * to a text file beside the model file. DrawResults3D branches on Myglobals.DrawDiagram: 2 labels
 * joint reactions, 1 draws frame force diagrams offset along frame local axes, 3 draws deformed
 * frames and shell meshes, and 20 hands off to shell force contours. Every branch projects model
 * coordinates through AmsDraw.Get3DCoordinate, which leaves its result in AmsDraw.Xint and
 * AmsDraw.Yint. SaveResaults first refreshes the Diaphragms arrays through DiaphragmsValues, then
 * writes one value per line in a fixed order that any reader has to follow exactly.
 */
using System;
using System.Linq;
using System.IO;
using ETABSv1;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    partial class AnalysisModel
    {
        /// <summary>
        /// Draws straight into pb.Image, so the results stay in the bitmap until something redraws
        /// it. Several DrawDiagram values can match in one call; modes 1 and 3 share their setup.
        /// Any exception ends drawing silently and also skips the final Invalidate.
        /// </summary>
        public static void DrawResults3D()
        {
            // Holds whichever result value was read last; every branch below reuses it.
            double ResultValue = 0;
            try
            {
                var form = MainForm.TryGetMainForm();
                var pb = MIBEZO.Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(form);
                // There is nothing to draw on without a bitmap, so the method returns before
                // creating any GDI objects.
                if (pb?.Image == null) return;

                // The Graphics object wraps the image itself, not the control, so the picture box
                // only shows the new marks after the Invalidate at the end.
                Graphics g = Graphics.FromImage(pb.Image);
                Pen Pen1 = new Pen(Color.Green, 1);
                Pen Pen2 = new Pen(Color.Green, 2);
                Pen PenW = new Pen(Color.White, 1);
                // Sizes the font in pixels from Myglobals.TheFontSize, so label height does not
                // depend on screen DPI.
                Font Font0 = new Font("Tahoma", Myglobals.TheFontSize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
                SolidBrush MyBrush1 = new SolidBrush(Color.Blue);
                SolidBrush BlackBrush = new SolidBrush(Color.Black);
                g.TextRenderingHint = TextRenderingHint.AntiAlias;

                // Reaction mode: below each shown joint it stacks one text line per reaction
                // component that is enabled and nonzero.
                if (Myglobals.DrawDiagram == 2)
                {
                    for (int J = 1; J <= StructuralModelAnalysisBridge.GetJointCount(); J++)
                    {
                        if (!AmsDraw.IsJointEffectivelyShown(J)) continue;
                        // These are the joint's screen coordinates taken from the bridge, so this
                        // branch does no projection of its own.
                        int XP = StructuralModelAnalysisBridge.GetDisplay3dX(J);
                        int YP = StructuralModelAnalysisBridge.GetDisplay3dY(J);
                        // Joints are numbered from 1, but the reaction array's second index starts
                        // at 0.
                        int j = J - 1;
                        // Each value is divided by TcProbeRatio and rounded to RoundingP decimals
                        // before the zero test, so a value that rounds to zero gets no label; with
                        // RoundingP 3, a reaction of 0.0004 becomes 0 and is skipped.
                        ResultValue = Math.Round(Globals.PNodeReactionsD[0, j] / AnalysisModel.TcProbeRatio, Myglobals.RoundingP);
                        if (Myglobals.ShowFxReaction == 1 & ResultValue != 0)
                        {
                            // YP moves down before each label, so the first label sits 15 px below
                            // the joint and each later one 15 px lower. Skipped components leave
                            // no gap.
                            YP += 15;
                            g.DrawString("Fx= " + ResultValue.ToString(), Font0, BlackBrush, XP - 10, YP);
                        }
                        ResultValue = Math.Round(Globals.PNodeReactionsD[1, j] / AnalysisModel.TcProbeRatio, Myglobals.RoundingP);
                        if (Myglobals.ShowFyReaction == 1 & ResultValue != 0)
                        {
                            YP += 15;
                            g.DrawString("Fy= " + ResultValue.ToString(), Font0, BlackBrush, XP - 10, YP);
                        }
                        ResultValue = Math.Round(Globals.PNodeReactionsD[2, j] / AnalysisModel.TcProbeRatio, Myglobals.RoundingP);
                        if (Myglobals.ShowFzReaction == 1 & ResultValue != 0)
                        {
                            YP += 15;
                            g.DrawString("Fz= " + ResultValue.ToString(), Font0, BlackBrush, XP - 10, YP);
                        }
                        ResultValue = Math.Round(Globals.PNodeReactionsD[3, j] / AnalysisModel.TcProbeRatio, Myglobals.RoundingP);
                        if (Myglobals.ShowMxReaction == 1 & ResultValue != 0)
                        {
                            YP += 15;
                            g.DrawString("Mx= " + ResultValue.ToString(), Font0, BlackBrush, XP - 10, YP);
                        }
                        ResultValue = Math.Round(Globals.PNodeReactionsD[4, j] / AnalysisModel.TcProbeRatio, Myglobals.RoundingP);
                        if (Myglobals.ShowMyReaction == 1 & ResultValue != 0)
                        {
                            YP += 15;
                            g.DrawString("My= " + ResultValue.ToString(), Font0, BlackBrush, XP - 10, YP);
                        }
                        ResultValue = Math.Round(Globals.PNodeReactionsD[5, j] / AnalysisModel.TcProbeRatio, Myglobals.RoundingP);
                        if (Myglobals.ShowMzReaction == 1 & ResultValue != 0)
                        {
                            YP += 15;
                            g.DrawString("Mz= " + ResultValue.ToString(), Font0, BlackBrush, XP - 10, YP);
                        }
                    }
                }

                if (Myglobals.DrawDiagram == 1 || Myglobals.DrawDiagram == 3)
                {
                    double maxD = 0, minD = 0;
                    // Mode 3 keeps the user's deformation scale; mode 1 replaces it below with a
                    // scale derived from the largest value.
                    double dScaleD = Myglobals.DeformationScale;
                    double maxDeformD = 0;

                    // First pass in force-diagram mode: it scans every station of every shown
                    // frame to find the peak absolute value of the selected component, then sets
                    // dScaleD = 2.0 / peak. With a peak of 50 the scale is 0.04, so the peak
                    // station is offset by 2.0 times the local axis vector and every other station
                    // by less.
                    if (Myglobals.DrawDiagram == 1 && Myglobals.DiagramIncludeFrames != 0)
                    {
                        dScaleD = 2.0;
                        for (int frame = 1; frame <= StructuralModelAnalysisBridge.GetFrameCount(); frame++)
                        {
                            if (!AmsDraw.IsFrameEffectivelyShown(frame)) continue;
                            for (int i = 0; i <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame); i++)
                            {
                                // Maps AnyDiagram to a result array: 1→1D, 2→2D, 3→4D, 4→5D, 5→3D,
                                // 6→6D, 71→2D, 72→3D. The same mapping is repeated in the drawing
                                // pass and has to stay in step with this one.
                                if (Myglobals.AnyDiagram == 1) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue1D[frame, i];
                                if (Myglobals.AnyDiagram == 2) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue2D[frame, i];
                                if (Myglobals.AnyDiagram == 3) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue4D[frame, i];
                                if (Myglobals.AnyDiagram == 4) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue5D[frame, i];
                                if (Myglobals.AnyDiagram == 5) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue3D[frame, i];
                                if (Myglobals.AnyDiagram == 6) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue6D[frame, i];
                                if (Myglobals.AnyDiagram == 71) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue2D[frame, i];
                                if (Myglobals.AnyDiagram == 72) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue3D[frame, i];
                                {
                                    if (Myglobals.AnyDiagram == 71) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue2D[frame, i];
                                    if (Myglobals.AnyDiagram == 72) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue3D[frame, i];
                                    if (Math.Abs(ResultValue) > maxDeformD) maxDeformD = Math.Abs(ResultValue);
                                    // maxD and minD start at 0, so the range they describe always
                                    // includes zero; values that all lie between 5 and 20 give
                                    // maxD 20 and minD 0.
                                    if (ResultValue > maxD) maxD = ResultValue;
                                    if (ResultValue < minD) minD = ResultValue;
                                }
                            }
                        }
                        // If every value is zero, this divides by zero and gives an infinite
                        // scale, but the check below then skips drawing for mode 1.
                        dScaleD /= maxDeformD;
                    }

                    var range = maxD - minD;
                    int MaxColorRedR = Color.Red.R;
                    int MinColorGreenR = Color.Green.R;
                    int MaxColorRedB = Color.Red.B;
                    int MinColorGreenB = Color.Green.B;
                    int MaxColorRedG = Color.Red.G;
                    int MinColorGreenG = Color.Green.G;
                    int RAlfaR = MaxColorRedR - MinColorGreenR;
                    int GAlfaR = MaxColorRedB - MinColorGreenB;
                    int BAlfaR = MaxColorRedG - MinColorGreenG;

                    // Rounding to 3 decimals means near-zero peaks draw nothing. The
                    // deformed-shape mode (3) does not use maxDeformD and always passes
                    // this check.
                    if (Myglobals.DrawDiagram == 3 || Math.Round(maxDeformD, 3) != 0)
                    {

                        // Second pass, once per shown frame: draws either the force diagram or the
                        // deformed shape between the frame's two end joints.
                        for (int frame = 1; frame <= StructuralModelAnalysisBridge.GetFrameCount(); frame++)
                        {
                            if (!AmsDraw.IsFrameEffectivelyShown(frame)) continue;
                            double DL = 0;
                            var JNFirst = StructuralModelAnalysisBridge.GetFrameFirstJoint(frame);
                            var JNLast = StructuralModelAnalysisBridge.GetFrameSecondJoint(frame);
                            // The end joints' model coordinates are read once per frame; each
                            // station is placed by linear interpolation between them.
                            double XIFrameDia = StructuralModelAnalysisBridge.GetX(JNFirst);
                            double YIFrameDia = StructuralModelAnalysisBridge.GetY(JNFirst);
                            double ZIFrameDia = StructuralModelAnalysisBridge.GetZ(JNFirst);
                            double XJFrameDia = StructuralModelAnalysisBridge.GetX(JNLast);
                            double YJFrameDia = StructuralModelAnalysisBridge.GetY(JNLast);
                            double ZJFrameDia = StructuralModelAnalysisBridge.GetZ(JNLast);

                            double lengthDia = StructuralModelAnalysisBridge.GetFrameLength(frame);
                            double DeltaLDia = lengthDia / StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame);

                            if (Myglobals.DrawDiagram == 1 && Myglobals.DiagramIncludeFrames != 0)
                            {
                                int nDia = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame);
                                // A frame with nDia sections has nDia + 1 stations, indexed 0 to
                                // nDia, so each array has nDia + 1 entries.
                                Point[] CurvePntArrayDia = new Point[nDia + 1];
                                Point[] CurvePntArray2Dia = new Point[nDia + 1];
                                double[] arrVDia = new double[nDia + 1];
                                for (int i = 0; i <= nDia; i++)
                                {
                                    // The station's position comes from ResultL as a fraction of
                                    // the frame length. The last station is forced to exactly 1,
                                    // so the curve ends on the end joint even if the stored
                                    // position differs slightly from the length.
                                    DL = StructuralModelAnalysisBridge.FrameResults.ResultL[frame, i] / lengthDia;
                                    if (i == nDia) DL = 1;
                                    double XIDia = XIFrameDia + DL * (XJFrameDia - XIFrameDia);
                                    double YIDia = YIFrameDia + DL * (YJFrameDia - YIFrameDia);
                                    double ZIDia = ZIFrameDia + DL * (ZJFrameDia - ZIFrameDia);
                                    // Get3DCoordinate returns its result through the shared
                                    // AmsDraw.Xint and AmsDraw.Yint, so they must be read before
                                    // the next projection call.
                                    AmsDraw.Get3DCoordinate(XIDia, YIDia, ZIDia);
                                    CurvePntArrayDia[i].X = AmsDraw.Xint;
                                    CurvePntArrayDia[i].Y = AmsDraw.Yint;

                                    double aAxDia = 0, bAxDia = 0, cAxDia = 0;
                                    double valDia = 0;
                                    if (Myglobals.AnyDiagram == 1) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue1D[frame, i];
                                    if (Myglobals.AnyDiagram == 2) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue2D[frame, i];
                                    if (Myglobals.AnyDiagram == 3) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue4D[frame, i];
                                    if (Myglobals.AnyDiagram == 4) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue5D[frame, i];
                                    if (Myglobals.AnyDiagram == 5) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue3D[frame, i];
                                    if (Myglobals.AnyDiagram == 6) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue6D[frame, i];
                                    if (Myglobals.AnyDiagram == 71) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue2D[frame, i];
                                    if (Myglobals.AnyDiagram == 72) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue3D[frame, i];
                                    {
                                        if (Myglobals.AnyDiagram == 71) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue2D[frame, i];
                                        if (Myglobals.AnyDiagram == 72) ResultValue = StructuralModelAnalysisBridge.FrameResults.ResultValue3D[frame, i];
                                        valDia = ResultValue;
                                        // arrVDia keeps the value before the sign flip below; the
                                        // fill and the labels use these raw values.
                                        arrVDia[i] = valDia;
                                        // The condition reduces to: codes 1, 2, 5, 6, 71 and 72
                                        // offset along local axis 2, and codes 3 and 4 along local
                                        // axis 3. Each axis is the difference between its two end
                                        // points. For any other code the axis stays zero and the
                                        // offset curve lies on the frame.
                                        if (!(Myglobals.AnyDiagram != 1 && Myglobals.AnyDiagram != 6 && Myglobals.AnyDiagram != 2 && Myglobals.AnyDiagram != 5 && Myglobals.AnyDiagram != 71) || Myglobals.AnyDiagram == 72)
                                        {
                                            aAxDia = StructuralModelAnalysisBridge.GetFrameAxisX2(frame, 2) - StructuralModelAnalysisBridge.GetFrameAxisX1(frame, 2);
                                            bAxDia = StructuralModelAnalysisBridge.GetFrameAxisY2(frame, 2) - StructuralModelAnalysisBridge.GetFrameAxisY1(frame, 2);
                                            cAxDia = StructuralModelAnalysisBridge.GetFrameAxisZ2(frame, 2) - StructuralModelAnalysisBridge.GetFrameAxisZ1(frame, 2);
                                        }
                                        if (Myglobals.AnyDiagram == 3 || Myglobals.AnyDiagram == 4)
                                        {
                                            aAxDia = StructuralModelAnalysisBridge.GetFrameAxisX2(frame, 3) - StructuralModelAnalysisBridge.GetFrameAxisX1(frame, 3);
                                            bAxDia = StructuralModelAnalysisBridge.GetFrameAxisY2(frame, 3) - StructuralModelAnalysisBridge.GetFrameAxisY1(frame, 3);
                                            cAxDia = StructuralModelAnalysisBridge.GetFrameAxisZ2(frame, 3) - StructuralModelAnalysisBridge.GetFrameAxisZ1(frame, 3);
                                        }
                                        // Codes 2, 3 and 71 are negated, which puts their diagrams
                                        // on the opposite side of the frame from the other codes.
                                        if (Myglobals.AnyDiagram == 2 || Myglobals.AnyDiagram == 3 || Myglobals.AnyDiagram == 71) valDia = -valDia;
                                        // Subtracts value × scale × axis. For example, a value of
                                        // 10 with scale 0.04 along axis (0, 0, 1) lowers the point
                                        // by 0.4 in Z.
                                        XIDia -= valDia * dScaleD * aAxDia;
                                        YIDia -= valDia * dScaleD * bAxDia;
                                        ZIDia -= valDia * dScaleD * cAxDia;
                                        AmsDraw.Get3DCoordinate(XIDia, YIDia, ZIDia);
                                        CurvePntArray2Dia[i].X = AmsDraw.Xint;
                                        CurvePntArray2Dia[i].Y = AmsDraw.Yint;
                                    }
                                }

                                // The fill is drawn first so that the ordinates, the outline curve
                                // and the labels drawn next stay visible on top of it.
                                FillForceDiagramQuads(g, CurvePntArrayDia, CurvePntArray2Dia, arrVDia);
                                // One ordinate line per station joins the point on the frame to
                                // its offset point.
                                for (int i = 0; i <= nDia; i++) g.DrawLine(Pen1, CurvePntArrayDia[i], CurvePntArray2Dia[i]);
                                for (int i = 0; i < nDia; i++) g.DrawLine(Pen1, CurvePntArray2Dia[i], CurvePntArray2Dia[i + 1]);
                                DrawForceDiagramValueLabels(g, Font0, BlackBrush, CurvePntArray2Dia, arrVDia, nDia);
                            }

                            // Deformed-shape mode: each station is moved by its 7D/8D/9D
                            // displacement components, scaled through ScaleDeformedOffset by the
                            // user's DeformationScale.
                            if (Myglobals.DrawDiagram == 3)
                            {
                                Point[] CurveDefDia = new Point[StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame) + 1];
                                for (int i = 0; i <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame); i++)
                                {
                                    DL = i * DeltaLDia / lengthDia;
                                    // This assignment sets the station's position from ResultL; as
                                    // in the diagram branch, the last station is pinned to the
                                    // frame's end joint.
                                    DL = StructuralModelAnalysisBridge.FrameResults.ResultL[frame, i] / lengthDia;
                                    if (i == StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame)) DL = 1;
                                    double XIDia = XIFrameDia + DL * (XJFrameDia - XIFrameDia);
                                    double YIDia = YIFrameDia + DL * (YJFrameDia - YIFrameDia);
                                    double ZIDia = ZIFrameDia + DL * (ZJFrameDia - ZIFrameDia);
                                    ScaleDeformedOffset(
                                        StructuralModelAnalysisBridge.FrameResults.ResultValue7D[frame, i],
                                        StructuralModelAnalysisBridge.FrameResults.ResultValue8D[frame, i],
                                        StructuralModelAnalysisBridge.FrameResults.ResultValue9D[frame, i],
                                        dScaleD,
                                        out var dxDia,
                                        out var dyDia,
                                        out var dzDia);
                                    XIDia += dxDia;
                                    YIDia += dyDia;
                                    ZIDia += dzDia;
                                    AmsDraw.Get3DCoordinate(XIDia, YIDia, ZIDia);
                                    CurveDefDia[i].X = AmsDraw.Xint;
                                    CurveDefDia[i].Y = AmsDraw.Yint;
                                }
                                // Only the deformed polyline is drawn here; the undeformed frame
                                // is not redrawn by this method.
                                for (int i = 0; i < StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frame); i++) g.DrawLine(Pen1, CurveDefDia[i], CurveDefDia[i + 1]);
                            }
                        }
                        // Deformed shell meshes are filled in translucent red (alpha 80) and
                        // outlined in white, after all frames have been drawn.
                        if (Myglobals.DrawDiagram == 3)
                        {
                            Brush MyBrush9 = new SolidBrush(Color.FromArgb(80, Color.Red));
                            for (int shell = 1; shell <= ShellMesh.Number; shell++)
                            {
                                // Visibility is decided for the parent shell given by InShell, so
                                // all mesh elements of a hidden shell are skipped together.
                                if (AmsDraw.IsShellEffectivelyShown(ShellMesh.InShell[shell]))
                                {
                                    int NLP = ShellMesh.PointNumbers[shell]; //NLP: Number of layer's points
                                    // One extra slot holds a copy of the first point, which closes
                                    // the white outline.
                                    Point[] PntArrayDia = new Point[NLP + 1];
                                    for (int i = 1; i <= NLP; i++)
                                    {
                                        // Mesh corner numbers from JointNo start at 1;
                                        // UDispAll_Shell is read at JN3 - 1, while JointMesh
                                        // coordinates are read at JN3 directly.
                                        var JN3 = ShellMesh.JointNo[shell, i];
                                        double Xi = JointMesh.XReal[JN3];
                                        double Yi = JointMesh.YReal[JN3];
                                        double Zi = JointMesh.ZReal[JN3];
                                        ScaleDeformedOffset(
                                            Globals.UDispAll_Shell[0, JN3 - 1],
                                            Globals.UDispAll_Shell[1, JN3 - 1],
                                            Globals.UDispAll_Shell[2, JN3 - 1],
                                            dScaleD,
                                            out var sdxDia,
                                            out var sdyDia,
                                            out var sdzDia);
                                        Xi += sdxDia;
                                        Yi += sdyDia;
                                        Zi += sdzDia;
                                        AmsDraw.Get3DCoordinate(Xi, Yi, Zi);
                                        PntArrayDia[i - 1].X = AmsDraw.Xint;
                                        PntArrayDia[i - 1].Y = AmsDraw.Yint;
                                    }
                                    // Copies the first point into the last slot, so the loop below
                                    // draws the closing edge as well.
                                    PntArrayDia[NLP].X = PntArrayDia[0].X;
                                    PntArrayDia[NLP].Y = PntArrayDia[0].Y;
                                    g.FillPolygon(MyBrush9, PntArrayDia);
                                    for (int i = 0; i < NLP; i++) g.DrawLine(PenW, PntArrayDia[i], PntArrayDia[i + 1]);
                                }
                            }
                        }
                    }

                }

                if (Myglobals.DrawDiagram == 20)
                {
                    // Contour mode needs the image size, so the drawing code can lay out its own
                    // elements on the bitmap.
                    ShellForceContourGdi.Draw3D(g, Font0, BlackBrush, pb.Image.Width, pb.Image.Height);
                }

                // Makes the picture box repaint with the modified bitmap.
                pb.Invalidate();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies position, translation, rotation, centre coordinates and mass for each assigned
        /// diaphragm into the Diaphragms arrays, which SaveResaults writes out. An unassigned
        /// diaphragm only has Assigned reset to 0; its other fields keep whatever they held before.
        /// </summary>
        private void DiaphragmsValues()
        {
            for (int i = 1; i <= Diaphragms.Number; i++)
            {
                Diaphragms.Assigned[i] = 0;
                if (DisAssigned[i] == 1)
                {
                    var jointId = AnyJointDiaph[i];
                    // AnyJointDiaph gives a joint id, and JointOrder turns it into a 1-based
                    // position; subtracting one gives the index into the node, displacement and
                    // mass arrays.
                    int j = JointOrder[jointId] - 1;
                    Diaphragms.Assigned[i] = DisAssigned[i];
                    Diaphragms.Joint[i] = jointId;
                    Diaphragms.X[i] = NodeX[j];
                    Diaphragms.Y[i] = NodeY[j];
                    Diaphragms.Z[i] = NodeZ[j];
                    // Only the in-plane translations (components 0 and 1) and the rotation about Z
                    // (component 5) are stored, together with the X and Y mass columns.
                    Diaphragms.DX[i] = UDispAll[0, j];
                    Diaphragms.DY[i] = UDispAll[1, j];
                    Diaphragms.RZ[i] = UDispAll[5, j];
                    Diaphragms.CrX[i] = DiaphramCrX[i];
                    Diaphragms.CrY[i] = DiaphramCrY[i];
                    Diaphragms.MassX[i] = NodeMass[j, 0];
                    Diaphragms.MassY[i] = NodeMass[j, 1];
                }
            }
        }

        /// <summary>
        /// Writes every result block in a fixed sequence, one value per line. Counts appear only as
        /// the first two lines, each frame's section count, and the tagged "MESHJOINTS",
        /// "DIAPHRAGMS" and "MESHREACT_V1" headers, so a reader has to know the rest of the layout.
        /// </summary>
        private void SaveResaults()
        {
            // Must run first so that the diaphragm section reflects the current analysis results.
            DiaphragmsValues();
            string a = Myglobals.TheFileName;
            // The output path replaces the model's extension text with "Results", so "model.edb"
            // becomes "modelResults". A name with no dot makes LastIndexOf return -1, Substring
            // then throws, and nothing is written.
            int ind = a.LastIndexOf(".");
            string ext = a.Substring(ind, a.Length - ind);
            string b = "Results";
            string d = a.Replace(ext, b);
            StreamWriter f = new StreamWriter(d);
            // These two counts are written first; every per-case block below repeats
            // CasesNumberAll times.
            f.WriteLine(Globals.CasesNumberAll);
            f.WriteLine(Globals.PatternsNumberAll);
            #region (Frame's Results)
            // For each frame: its section count, then one position per station, then for each case
            // and each station 12 values in a fixed order. A frame with 4 sections and 3 cases
            // takes 1 + 5 + 3 × 5 × 12 = 186 lines.
            for (int I = 1; I <= StructuralModelAnalysisBridge.GetFrameCount(); I++)
            {
                f.WriteLine(StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(I));
                for (int M = 0; M <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(I); M++)
                {
                    f.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultL[I, M]);
                }
                for (int J = 0; J < Globals.CasesNumberAll; J++)
                {

                    for (int M = 0; M <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(I); M++)
                    {
                        f.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultValue1[I, J, M]);
                        f.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultValue2[I, J, M]);
                        f.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultValue3[I, J, M]);
                        f.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultValue4[I, J, M]);
                        f.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultValue5[I, J, M]);
                        f.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultValue6[I, J, M]);
                        f.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultValue7[I, J, M]);
                        f.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultValue8[I, J, M]);
                        f.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultValue9[I, J, M]);
                        f.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultValue7L[I, J, M]);
                        f.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultValue8L[I, J, M]);
                        f.WriteLine(StructuralModelAnalysisBridge.FrameResults.ResultValue9L[I, J, M]);
                    }
                }
            }
            #endregion
            #region (Joint Results)
            // Joints are looped from 0, but GetMassNodeR takes I + 1. For each case a joint writes
            // 2 drifts and then its 6 displacements and 6 reactions interleaved, followed by 3
            // mass values, for a total of cases × 14 + 3 lines per joint.
            for (int I = 0; I < StructuralModelAnalysisBridge.GetJointCount(); I++)
            {
                for (int J = 0; J < Globals.CasesNumberAll; J++)
                {
                    f.WriteLine(Globals.UDriftAllPattern[0, J, I]);
                    f.WriteLine(Globals.UDriftAllPattern[1, J, I]);
                    for (int K = 0; K < 6; K++)
                    {
                        f.WriteLine(Globals.UDispAllPattern[K, J, I]);
                        f.WriteLine(Globals.PNodeReactions[K, J, I]);
                    }
                }
                f.WriteLine(StructuralModelAnalysisBridge.GetMassNodeR(I + 1, 0));
                f.WriteLine(StructuralModelAnalysisBridge.GetMassNodeR(I + 1, 1));
                f.WriteLine(StructuralModelAnalysisBridge.GetMassNodeR(I + 1, 2));
            }

            // Each mesh joint writes its global mapping and then 6 displacements per case.
            f.WriteLine("MESHJOINTS " + JointMesh.Number.ToString());
            for (int I = 0; I < JointMesh.Number; I++)
            {
                f.WriteLine(JointMesh.InGlobal[I + 1]);
                for (int j = 0; j < Globals.CasesNumberAll; j++)
                {
                    for (int k = 0; k < 6; k++)
                    {
                        f.WriteLine(Globals.UDispAllPattern_Shell[k, j, I]);
                    }
                }
            }
            #endregion
            #region (Diaphragm Results)
            // The diaphragm block has 12 lines per diaphragm, written in the same field order in
            // which DiaphragmsValues fills them.
            f.WriteLine("DIAPHRAGMS " + Diaphragms.Number.ToString());
            for (int I = 1; I <= Diaphragms.Number; I++)
            {
                f.WriteLine(Diaphragms.Assigned[I]);
                f.WriteLine(Diaphragms.Joint[I]);
                f.WriteLine(Diaphragms.X[I]);
                f.WriteLine(Diaphragms.Y[I]);
                f.WriteLine(Diaphragms.Z[I]);
                f.WriteLine(Diaphragms.DX[I]);
                f.WriteLine(Diaphragms.DY[I]);
                f.WriteLine(Diaphragms.RZ[I]);
                f.WriteLine(Diaphragms.CrX[I]);
                f.WriteLine(Diaphragms.CrY[I]);
                f.WriteLine(Diaphragms.MassX[I]);
                f.WriteLine(Diaphragms.MassY[I]);
            }
            #endregion

            #region StoryForces
            // Story forces start at story 1 and write six top values and then six bottom values
            // per case.
            for (int I = 1; I <= StructuralModelAnalysisBridge.GetStoryNumbers(); I++)
            {
                for (int J = 0; J < Globals.CasesNumberAll; J++)
                {
                    f.WriteLine(Globals.PStoryForcesT[J, I]);
                    f.WriteLine(Globals.VxStoryForcesT[J, I]);
                    f.WriteLine(Globals.VyStoryForcesT[J, I]);
                    f.WriteLine(Globals.TStoryForcesT[J, I]);
                    f.WriteLine(Globals.MxStoryForcesT[J, I]);
                    f.WriteLine(Globals.MyStoryForcesT[J, I]);
                    f.WriteLine(Globals.PStoryForcesB[J, I]);
                    f.WriteLine(Globals.VxStoryForcesB[J, I]);
                    f.WriteLine(Globals.VyStoryForcesB[J, I]);
                    f.WriteLine(Globals.TStoryForcesB[J, I]);
                    f.WriteLine(Globals.MxStoryForcesB[J, I]);
                    f.WriteLine(Globals.MyStoryForcesB[J, I]);
                }
            }
            #endregion


            #region StoryDisplacement
            // Unlike the story forces loop, this one starts at index 0, so it writes one more
            // story row. Each row holds 6 drift values plus 18 displacement values per case.
            for (int I = 0; I <= StructuralModelAnalysisBridge.GetStoryNumbers(); I++)
            {
                for (int J = 0; J < Globals.CasesNumberAll; J++)
                {
                    f.WriteLine(Globals.StoryDriftN[J, I, 0]);
                    f.WriteLine(Globals.StoryDrift[J, I, 0]);
                    f.WriteLine(Globals.StoryDriftN[J, I, 1]);
                    f.WriteLine(Globals.StoryDrift[J, I, 1]);
                    f.WriteLine(Globals.StoryAvgDrift[J, I, 0]);
                    f.WriteLine(Globals.StoryAvgDrift[J, I, 1]);

                    for (int K = 0; K < 6; K++)
                    {
                        f.WriteLine(Globals.StoryMaxDisN[J, I, K]);
                        f.WriteLine(Globals.StoryMaxDis[J, I, K]);
                        f.WriteLine(Globals.StoryAvgDis[J, I, K]);
                    }
                }
            }
            #endregion

            try
            {
                // The mesh reaction section is written only when all four arrays exist and at
                // least one joint is present; otherwise the file ends after the story section.
                if (MeshReactJoint != null && MeshReact != null && MeshReactXYZ != null && MeshReactCaseFilled != null
                    && MeshReactJoint.Length > 0)
                {
                    // Limits the case count to what MeshReact holds, so a case count larger than
                    // the array does not index past its second dimension.
                    int nCaseOut = Math.Min(Globals.CasesNumberAll, MeshReact.GetLength(1));
                    f.WriteLine("MESHREACT_V1 " + MeshReactJoint.Length.ToString() + " " + nCaseOut.ToString());
                    for (int ri = 0; ri < MeshReactJoint.Length; ri++)
                    {
                        f.WriteLine(MeshReactJoint[ri]);
                        f.WriteLine(MeshReactXYZ[ri, 0]);
                        f.WriteLine(MeshReactXYZ[ri, 1]);
                        f.WriteLine(MeshReactXYZ[ri, 2]);
                    }
                    for (int ic = 0; ic < nCaseOut; ic++)
                    {
                        // Each case writes a 1/0 flag; an unfilled case writes only its flag, so a
                        // reader checks the flag before reading 6 values per joint.
                        f.WriteLine(MeshReactCaseFilled[ic] ? 1 : 0);
                        if (!MeshReactCaseFilled[ic])
                        {
                            continue;
                        }
                        for (int ri = 0; ri < MeshReactJoint.Length; ri++)
                        {
                            for (int c = 0; c < 6; c++)
                                f.WriteLine(MeshReact[c, ic, ri]);
                        }
                    }
                }
            }
            catch
            {
            }

            // The writer is closed even if the mesh reaction section failed partway, since that
            // failure is caught above.
            f.Close();

            try
            {
                // Receives the model file name, not the results path. Any error in the cable
                // companion save is ignored.
                CableResults.SaveCompanion(a);
            }
            catch { }
        }
    }
}
