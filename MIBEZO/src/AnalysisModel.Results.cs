using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MIBEZO;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using ETABSv1;
using MIBEZO.Classes.ViewHosting;
using LibTessDotNet;
using Newtonsoft.Json;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Draws analysis results onto the elevation image that is already rendered, in the order:
        /// frame force diagrams, piers, deformed shapes, joint reactions, shell contours.
        /// DrawDiagram picks the mode: 1 force diagrams, 2 reactions, 3 deformed shape, 20 shell
        /// contours. Piers are drawn in every mode. Any exception is swallowed, so a failed pass
        /// leaves the image partly drawn and does not stop the caller.
        /// </summary>
        public static void DrawResultselev()
        {
            try
            {
                // The plane coefficients are prepared before any slice test that may rely on them.
                // A failure here is ignored so the rest of the drawing still runs.
                try { DROWcls.EnsureElevationPlaneCoefficients(); } catch { }
                Form form = MainForm.TryGetMainForm();
                // Points 1 and 2 of the selected elevation give the first two vertices of the
                // plane. A third vertex is searched for from point 3 onward.
                double num = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
                double num2 = Myglobals.elevPointY[Myglobals.Selectedelev, 1];
                double elevPointZ1 = Myglobals.elevPointZ[Myglobals.Selectedelev, 1];
                double num3 = Myglobals.elevPointX[Myglobals.Selectedelev, 2];
                double num4 = Myglobals.elevPointY[Myglobals.Selectedelev, 2];
                double elevPointZ = Myglobals.elevPointZ[Myglobals.Selectedelev, 2];
                double num5 = 0.0;
                double num6 = 0.0;
                double num7 = 0.0;
                int num8 = 3;
                while (num8 <= Myglobals.elevPointNumbers[Myglobals.Selectedelev])
                {
                    double num9 = Myglobals.elevPointX[Myglobals.Selectedelev, num8];
                    double num10 = Myglobals.elevPointY[Myglobals.Selectedelev, num8];
                    _ = Myglobals.elevPointY[Myglobals.Selectedelev, num8];
                    // The third point is skipped when it matches point 1 in plan, because such a
                    // point adds no direction within the elevation line.
                    if (Myglobals.elevPointX[Myglobals.Selectedelev, num8] != num || Myglobals.elevPointY[Myglobals.Selectedelev, num8] != num2)
                    {
                        num5 = Myglobals.elevPointX[Myglobals.Selectedelev, num8];
                        num6 = Myglobals.elevPointY[Myglobals.Selectedelev, num8];
                        num7 = Myglobals.elevPointZ[Myglobals.Selectedelev, num8];
                        // The third point is accepted only if all three coordinates are nonzero
                        // and it lies at least 1 unit from point 2 in plan. If no point qualifies,
                        // num5..num7 remain 0 and the plane is built through the origin instead.
                        if (num5 != 0.0 && num6 != 0.0 && num7 != 0.0 && Math.Sqrt(Math.Pow(num5 - num3, 2.0) + Math.Pow(num6 - num4, 2.0)) >= 1.0)
                        {
                            break;
                        }
                    }
                    num8++;
                }
                // The two edge vectors run from point 1 to point 2 and from point 1 to the third
                // point. Their cross product (num17, num18, num19) is the plane normal, and num20
                // is the offset d in a·x + b·y + c·z + d = 0. For example, with P1 = (0,0,0), P2 =
                // (1,0,0) and P3 = (0,0,1), the normal is (0,-1,0) and d is 0.
                double num11 = num3 - num;
                double num12 = num5 - num;
                double num13 = num4 - num2;
                double num14 = num6 - num2;
                double num15 = elevPointZ - elevPointZ1;
                double num16 = num7 - elevPointZ1;
                double num17 = num13 * num16 - num15 * num14;
                double num18 = num15 * num12 - num11 * num16;
                double num19 = num11 * num14 - num13 * num12;
                double num20 = 0.0 - num17 * num - num18 * num2 - num19 * elevPointZ1;
                // Drawing goes straight onto the backing image. Nothing is drawn if no picture box
                // or image is available.
                PictureBox pictureBox = MIBEZO.Classes.ViewHosting.ViewRenderTargets.ElevBaseOr((MainForm)form);
                if (pictureBox?.Image == null)
                {
                    return;
                }
                Graphics graphics = Graphics.FromImage(pictureBox.Image);
                Pen pen = new Pen(Color.Green, 1f);
                Font font = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
                SolidBrush brush = new SolidBrush(Color.Black);
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                float num21 = 0f;
                float num22 = 0f;
                float num23 = 0f;
                float num24 = 0f;
                int num25 = 0;
                int num26 = 0;
                int num27 = 0;
                int num28 = 0;
                int num29 = 0;
                int num30 = 0;
                double num31 = 0.0;
                double num32 = 0.0;
                if (Myglobals.DrawDiagram == 1 && Myglobals.DiagramIncludeFrames != 0)
                {
                    // The first pass finds the largest absolute value of the selected result over
                    // every visible frame in the slice, so all diagrams share one scale.
                    double num33 = -1000000000.0;
                    double num34 = 2.0;
                    // Frames and stations are indexed from 1 and from 0 respectively. Stations run
                    // 0..GetFrameAnalisesSecNumbers inclusive, so each frame has count+1 values.
                    for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
                    {
                        if (!AmsDraw.IsFrameEffectivelyShown(i) || !DROWcls.FrameCrossesElevationDiagramSlice(i, 0.01))
                        {
                            continue;
                        }
                        for (int j = 0; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i); j++)
                        {
                            if (Myglobals.AnyDiagram == 1)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 2)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 3)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 4)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 5)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 6)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 71)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 72)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 71)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 72)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3D[i, j];
                            }
                            if (Math.Abs(num32) > num33)
                            {
                                num33 = Math.Abs(num32);
                            }
                        }
                    }
                    // When every value is zero, the divisor is set to 1 to avoid dividing by zero.
                    // If no frame is in the slice, num33 stays at -1e9 and the scale comes out
                    // negative and tiny.
                    if (num33 == 0.0)
                    {
                        num33 = 1.0;
                    }
                    // The largest value is mapped to 1.6 units before zoom (2 × 0.8). For example,
                    // a peak of 400 gives a scale of 0.004 per unit of result. Diagram 1 is scaled
                    // up a further 20%.
                    num34 = num34 * 0.8 / num33;
                    if (Myglobals.AnyDiagram == 1)
                    {
                        num34 *= 1.2;
                    }
                    for (int k = 1; k <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); k++)
                    {
                        if (!AmsDraw.IsFrameEffectivelyShown(k) || !DROWcls.FrameCrossesElevationDiagramSlice(k, 0.01))
                        {
                            continue;
                        }
                        num32 = 0.0;
                        double num35 = 0.0;
                        int frameFirstJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(k);
                        int frameSecondJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(k);
                        num21 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(frameFirstJoint);
                        num22 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(frameFirstJoint);
                        num23 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(frameSecondJoint);
                        num24 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(frameSecondJoint);
                        double num36 = 0.0;
                        // The member direction is folded into [0, 180). This way both joint orders
                        // give the same perpendicular, and the sin/cos sign choice below only has
                        // to split at 90 degrees.
                        num36 = (float)Angulo(num21, num22, num23, num24);
                        if (num36 >= 180.0)
                        {
                            num36 -= 180.0;
                        }
                        double num37 = num36 * Math.PI / 180.0;
                        num31 = Math.Sqrt(Math.Pow(num21 - num23, 2.0) + Math.Pow(num22 - num24, 2.0));
                        double num38 = num31 / MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(k);
                        int frameAnalisesSecNumbers = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(k);
                        // The three arrays hold, for each station, the base point on the member,
                        // the diagram tip, and the raw value. All three are shared by the fill and
                        // the labels that follow.
                        Point[] array = new Point[frameAnalisesSecNumbers + 1];
                        Point[] array2 = new Point[frameAnalisesSecNumbers + 1];
                        double[] array3 = new double[frameAnalisesSecNumbers + 1];
                        for (int l = 0; l <= frameAnalisesSecNumbers; l++)
                        {
                            if (Myglobals.AnyDiagram == 1)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 2)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 3)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 4)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 5)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 6)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 71)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 72)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 71)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 72)
                            {
                                num32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3D[k, l];
                            }
                            array3[l] = num32;
                            // Diagrams 2, 3 and 71 are drawn on the opposite side of the member
                            // from the others.
                            int num39 = ((Myglobals.AnyDiagram == 2 || Myglobals.AnyDiagram == 3 || Myglobals.AnyDiagram == 71 || Myglobals.AnyDiagram == 71) ? (-1) : 1);
                            num35 = l * num38 / num31;
                            // The station position comes from the result's own distance ResultL,
                            // divided by the screen length of the member. The line above that
                            // computes it from equal spacing is overwritten.
                            num35 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[k, l] / num31 * Myglobals.Zoomelev;
                            // The last station is forced to the far joint so the diagram always
                            // closes exactly on the member end.
                            if (l == frameAnalisesSecNumbers)
                            {
                                num35 = 1.0;
                            }
                            num25 = (int)((double)num21 + num35 * (double)(num23 - num21));
                            num26 = (int)((double)num22 + num35 * (double)(num24 - num22));
                            // The tip is offset perpendicular to the member by value × shared
                            // scale × zoom. For members steeper than 90 degrees the sin/cos signs
                            // are swapped so the offset stays on a consistent side.
                            double num40 = num39 * (num34 * num32) * Myglobals.Zoomelev;
                            if (num36 > 90.0)
                            {
                                num27 = (int)(num25 + num40 * Math.Sin(num37));
                                num28 = (int)(num26 - num40 * Math.Cos(num37));
                            }
                            else
                            {
                                num27 = (int)(num25 - num40 * Math.Sin(num37));
                                num28 = (int)(num26 + num40 * Math.Cos(num37));
                            }
                            array[l] = new Point(num25, num26);
                            array2[l] = new Point(num27, num28);
                        }
                        // The quads are filled before the outlines are drawn, so the lines stay
                        // visible on top of the fill.
                        FillForceDiagramQuads(graphics, array, array2, array3);
                        for (int m = 0; m <= frameAnalisesSecNumbers; m++)
                        {
                            num25 = array[m].X;
                            num26 = array[m].Y;
                            num27 = array2[m].X;
                            num28 = array2[m].Y;
                            // Station ordinates are drawn only for the basic diagrams 1–6. Codes
                            // 71 and 72 show only the outline.
                            if (Myglobals.AnyDiagram <= 6)
                            {
                                graphics.DrawLine(pen, num25, num26, num27, num28);
                            }
                            if (m > 0)
                            {
                                graphics.DrawLine(pen, array2[m - 1].X, array2[m - 1].Y, num27, num28);
                            }
                        }
                        DrawForceDiagramValueLabels(graphics, font, brush, array2, array3, frameAnalisesSecNumbers);
                    }
                }
                ElevationAnalysisReadout.DrawPiers(graphics, font, brush);
                if (Myglobals.DrawDiagram == 3)
                {
                    // Each deformed frame is rebuilt from real 3D coordinates rather than display
                    // coordinates. This is done so the scaled displacement can be added before
                    // projecting.
                    double deformationScale = Myglobals.DeformationScale;
                    for (int n = 1; n <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); n++)
                    {
                        if (!AmsDraw.IsFrameEffectivelyShown(n) || !DROWcls.FrameCrossesElevationDiagramSlice(n, 0.01))
                        {
                            continue;
                        }
                        double num41 = 0.0;
                        int frameFirstJoint2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(n);
                        int frameSecondJoint2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(n);
                        double x = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(frameFirstJoint2);
                        double y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(frameFirstJoint2);
                        double z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(frameFirstJoint2);
                        double x2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(frameSecondJoint2);
                        double y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(frameSecondJoint2);
                        double z2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(frameSecondJoint2);
                        num31 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(n);
                        double num42 = num31 / MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(n);
                        PointF[] array4 = new PointF[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(n) + 1];
                        double num43 = 1.0;
                        StructuralGridLine gridLine = null;
                        // If the selected grid line is not found, its end points default to 0. In
                        // that case distances are measured from the origin.
                        MIBEZO.Core.Model.GridStoreAccess.TryGetGridLine(Myglobals.SelectedelevN, out gridLine);
                        double num44 = gridLine != null ? gridLine.X1Real : 0.0;
                        double num45 = gridLine != null ? gridLine.Y1Real : 0.0;
                        double num46 = gridLine != null ? gridLine.X2Real : 0.0;
                        double num47 = gridLine != null ? gridLine.Y2Real : 0.0;
                        for (int num50 = 0; num50 <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(n); num50++)
                        {
                            num41 = num50 * num42 / num31;
                            // As above, the station fraction is ResultL over the frame length, and
                            // the last station is pinned to 1.0.
                            num41 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[n, num50] / num31;
                            if (num50 == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(n))
                            {
                                num41 = 1.0;
                            }
                            double num51 = x + num41 * (x2 - x);
                            double num52 = y + num41 * (y2 - y);
                            double num53 = z + num41 * (z2 - z);
                            double num54;
                            double num55;
                            double num56;
                            ScaleDeformedOffset(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7D[n, num50], MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8D[n, num50], MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9D[n, num50], deformationScale, out num54, out num55, out num56);
                            double num57 = num51 + num54;
                            double num58 = num52 + num55;
                            double num59 = num53 + num56;
                            // The horizontal screen position is the distance from the start of the
                            // grid line, taken along the line. It is the plan distance times the
                            // cosine of the angle between that distance and the line.
                            double num60 = Math.Sqrt(Math.Pow(num44 - num57, 2.0) + Math.Pow(num45 - num58, 2.0));
                            AmsDraw.DistanceFromPointToLine2d(num57, num58, num44, num45, num46, num47);
                            double num61 = Math.Sqrt(Math.Pow(num44 - AmsDraw.Xdouble, 2.0) + Math.Pow(num45 - AmsDraw.Ydouble, 2.0));
                            double num62 = Math.Atan2(AmsDraw.Distance, num61);
                            num43 = 1.0;
                            // Points that lie behind the start of the grid line get a negative
                            // position. For a line that is not vertical in plan this is tested on
                            // X; for a line parallel to the Y axis it is tested on Y.
                            if (num44 != num46 && num57 < num44)
                            {
                                num43 = -1.0;
                            }
                            if (num44 == num46 && num58 < num45)
                            {
                                num43 = -1.0;
                            }
                            num60 = num60 * num43 * Math.Cos(num62);
                            // Vertical screen position uses the deformed Z directly, with screen Y
                            // pointing down.
                            array4[num50].X = (float)(Myglobals.startXelev + num60 * Myglobals.Zoomelev);
                            array4[num50].Y = (float)(Myglobals.startYelev - num59 * Myglobals.Zoomelev);
                        }
                        for (int num63 = 0; num63 < MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(n); num63++)
                        {
                            graphics.DrawLine(pen, array4[num63], array4[num63 + 1]);
                        }
                    }
                    Brush brush3 = new SolidBrush(Color.FromArgb(80, Color.Red));
                    Pen pen2 = new Pen(Color.White, 1f);
                    double planeNormalLength = Math.Sqrt(num17 * num17 + num18 * num18 + num19 * num19);
                    // Shell panels are drawn only when every corner joint lies within
                    // ElevationTollerance of the elevation plane. Panels that cross the view are
                    // skipped entirely.
                    for (int num64 = 1; num64 <= ShellMesh.Number; num64++)
                    {
                        if (!AmsDraw.IsShellEffectivelyShown(ShellMesh.InShell[num64]))
                        {
                            continue;
                        }
                        int num65 = ShellMesh.PointNumbers[num64];
                        bool onPlane = true;
                        for (int num66 = 1; num66 <= num65; num66++)
                        {
                            int num67 = ShellMesh.JointNo[num64, num66];
                            double num68 = num17 * JointMesh.XReal[num67];
                            double num69 = num18 * JointMesh.YReal[num67];
                            double num70 = num19 * JointMesh.ZReal[num67];
                            double num71 = num68 + num69 + num70;
                            if (Math.Abs(num71 + num20) / planeNormalLength > Myglobals.ElevationTollerance)
                            {
                                onPlane = false;
                                break;
                            }
                        }
                        if (!onPlane)
                        {
                            continue;
                        }
                        PointF[] array5 = new PointF[num65 + 1];
                        for (int num72 = 1; num72 <= num65; num72++)
                        {
                            int num73 = ShellMesh.JointNo[num64, num72];
                            double num74 = JointMesh.XReal[num73];
                            double num75 = JointMesh.YReal[num73];
                            double num76 = JointMesh.ZReal[num73];
                            double num77;
                            double num78;
                            double num79;
                            // The shell displacement arrays are indexed from 0, while joint
                            // numbers start at 1, so num73 - 1 is used here.
                            ScaleDeformedOffset(Globals.UDispAll_Shell[0, num73 - 1], Globals.UDispAll_Shell[1, num73 - 1], Globals.UDispAll_Shell[2, num73 - 1], deformationScale, out num77, out num78, out num79);
                            double xreal = num74 + num77;
                            double yreal = num75 + num78;
                            double zreal = num76 + num79;
                            AmsDraw.getElevationPoint(xreal, yreal, zreal);
                            array5[num72 - 1].X = (float)AmsDraw.Xdouble;
                            array5[num72 - 1].Y = (float)AmsDraw.Ydouble;
                        }
                        // The polygon is closed by repeating the first corner at index num65. The
                        // edge loop depends on that extra slot.
                        array5[num65].X = array5[0].X;
                        array5[num65].Y = array5[0].Y;
                        // The fill is translucent red (alpha 80) so the model stays visible
                        // underneath. Edges are drawn in white.
                        graphics.FillPolygon(brush3, array5);
                        for (int num80 = 0; num80 < num65; num80++)
                        {
                            graphics.DrawLine(pen2, array5[num80], array5[num80 + 1]);
                        }
                    }
                }
                if (Myglobals.DrawDiagram == 2)
                {
                    for (int num81 = 1; num81 <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); num81++)
                    {
                        if (!AmsDraw.IsJointEffectivelyShown(num81))
                        {
                            continue;
                        }
                        if (DROWcls.PointInElevationDiagramSlice(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(num81), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(num81), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(num81), 0.01))
                        {
                            num21 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(num81);
                            num22 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(num81);
                            // The reaction arrays are indexed from 0 by joint, with rows 0–5
                            // holding Fx, Fy, Fz, Mx, My, Mz.
                            int num82 = num81 - 1;
                            // Each value is divided by 1000 and rounded to RoundingP places. A
                            // component that rounds to zero is not shown, even when its toggle is
                            // on.
                            num32 = Math.Round(Globals.PNodeReactionsD[0, num82] / 1000.0, Myglobals.RoundingP);
                            if (Myglobals.ShowFxReaction == 1 && num32 != 0.0)
                            {
                                // Every label that is shown moves down 15 pixels, so the enabled
                                // components stack under the joint in a fixed order.
                                num22 += 15f;
                                graphics.DrawString("Fx= " + num32, font, brush, num21 - 10f, num22);
                            }
                            num32 = Math.Round(Globals.PNodeReactionsD[1, num82] / 1000.0, Myglobals.RoundingP);
                            if (Myglobals.ShowFyReaction == 1 && num32 != 0.0)
                            {
                                num22 += 15f;
                                graphics.DrawString("Fy= " + num32, font, brush, num21 - 10f, num22);
                            }
                            num32 = Math.Round(Globals.PNodeReactionsD[2, num82] / 1000.0, Myglobals.RoundingP);
                            if (Myglobals.ShowFzReaction == 1 && num32 != 0.0)
                            {
                                num22 += 15f;
                                graphics.DrawString("Fz= " + num32, font, brush, num21 - 10f, num22);
                            }
                            num32 = Math.Round(Globals.PNodeReactionsD[3, num82] / 1000.0, Myglobals.RoundingP);
                            if (Myglobals.ShowMxReaction == 1 && num32 != 0.0)
                            {
                                num22 += 15f;
                                graphics.DrawString("Mx= " + num32, font, brush, num21 - 10f, num22);
                            }
                            num32 = Math.Round(Globals.PNodeReactionsD[4, num82] / 1000.0, Myglobals.RoundingP);
                            if (Myglobals.ShowMyReaction == 1 && num32 != 0.0)
                            {
                                num22 += 15f;
                                graphics.DrawString("My= " + num32, font, brush, num21 - 10f, num22);
                            }
                            num32 = Math.Round(Globals.PNodeReactionsD[5, num82] / 1000.0, Myglobals.RoundingP);
                            if (Myglobals.ShowMzReaction == 1 && num32 != 0.0)
                            {
                                num22 += 15f;
                                graphics.DrawString("Mz= " + num32, font, brush, num21 - 10f, num22);
                            }
                        }
                    }
                }
                if (Myglobals.DrawDiagram == 20)
                {
                    // The plane coefficients are passed on so the contour routine can use the same
                    // plane test as the shell pass above.
                    ShellForceContourGdi.DrawElev(graphics, font, brush, pictureBox.Image.Width, pictureBox.Image.Height, num17, num18, num19, num20);
                }
            }
            catch
            {
            }
        }
    }
}
