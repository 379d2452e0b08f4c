/*
 * Draws analysis results onto the bitmap behind the elevation view, using a plane through the
 * selected elevation's points and the mode in Myglobals.DrawDiagram. Mode 1 scales force diagrams
 * on the frames that cross the elevation slice to one common peak. Mode 3 draws the deformed
 * frames and the deformed shells that lie on the plane, mode 2 writes joint reaction labels, and
 * mode 20 passes the plane to ShellForceContourGdi. Piers are drawn in every mode. Several steps
 * call an AmsDraw helper and then read its results back from AmsDraw.Xdouble, Ydouble or Distance,
 * so each read must directly follow its call. Any exception ends the drawing with no message.
 */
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
        /// Draws straight onto pictureBox.Image in place. Nothing in this method refreshes or
        /// invalidates the control.
        /// </summary>
        public static void DrawResultselev()
        {
            try
            {
                // An exception from EnsureElevationPlaneCoefficients is swallowed, so the slice
                // tests and drawing below still run.
                try { DROWcls.EnsureElevationPlaneCoefficients(); } catch { }
                Form form = MainForm.TryGetMainForm();
                // The elevation point arrays start at index 1. Points 1 and 2 of the selected
                // elevation fix the first edge of the plane.
                double firstPointX = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
                double firstPointY = Myglobals.elevPointY[Myglobals.Selectedelev, 1];
                double elevPointZ1 = Myglobals.elevPointZ[Myglobals.Selectedelev, 1];
                double secondPointX = Myglobals.elevPointX[Myglobals.Selectedelev, 2];
                double secondPointY = Myglobals.elevPointY[Myglobals.Selectedelev, 2];
                double elevPointZ = Myglobals.elevPointZ[Myglobals.Selectedelev, 2];
                double thirdPointX = 0.0;
                double thirdPointY = 0.0;
                double thirdPointZ = 0.0;
                int thirdPointIndex = 3;
                // Points from index 3 up to elevPointNumbers are searched. If the loop ends
                // without a break, the third point holds the last candidate that differed from
                // point 1 in plan. It stays (0,0,0) only if no candidate differed.
                while (thirdPointIndex <= Myglobals.elevPointNumbers[Myglobals.Selectedelev])
                {
                    double candidateX = Myglobals.elevPointX[Myglobals.Selectedelev, thirdPointIndex];
                    double candidateY = Myglobals.elevPointY[Myglobals.Selectedelev, thirdPointIndex];
                    _ = Myglobals.elevPointY[Myglobals.Selectedelev, thirdPointIndex];
                    // A candidate with the same X and Y as point 1, such as a point straight above
                    // it, is skipped because it adds no horizontal direction to the plane.
                    if (Myglobals.elevPointX[Myglobals.Selectedelev, thirdPointIndex] != firstPointX || Myglobals.elevPointY[Myglobals.Selectedelev, thirdPointIndex] != firstPointY)
                    {
                        thirdPointX = Myglobals.elevPointX[Myglobals.Selectedelev, thirdPointIndex];
                        thirdPointY = Myglobals.elevPointY[Myglobals.Selectedelev, thirdPointIndex];
                        thirdPointZ = Myglobals.elevPointZ[Myglobals.Selectedelev, thirdPointIndex];
                        // The third point is accepted only if all three coordinates are nonzero
                        // and it lies at least 1 unit from point 2 in plan. If no point qualifies,
                        // thirdPointX..thirdPointZ remain 0 and the plane is built through the origin instead.
                        if (thirdPointX != 0.0 && thirdPointY != 0.0 && thirdPointZ != 0.0 && Math.Sqrt(Math.Pow(thirdPointX - secondPointX, 2.0) + Math.Pow(thirdPointY - secondPointY, 2.0)) >= 1.0)
                        {
                            break;
                        }
                    }
                    thirdPointIndex++;
                }
                // The two edge vectors run from point 1 to point 2 and from point 1 to the third
                // point. Their cross product (normalX, normalY, normalZ) is the plane normal, and planeOffset
                // is the offset d in a·x + b·y + c·z + d = 0. For example, with P1 = (0,0,0), P2 =
                // (1,0,0) and P3 = (0,0,1), the normal is (0,-1,0) and d is 0.
                double edgeToSecondX = secondPointX - firstPointX;
                double edgeToThirdX = thirdPointX - firstPointX;
                double edgeToSecondY = secondPointY - firstPointY;
                double edgeToThirdY = thirdPointY - firstPointY;
                double edgeToSecondZ = elevPointZ - elevPointZ1;
                double edgeToThirdZ = thirdPointZ - elevPointZ1;
                // The normal is the cross product of the edge to point 2 with the edge to the
                // third point. If the three points are collinear, all three components come out 0.
                double normalX = edgeToSecondY * edgeToThirdZ - edgeToSecondZ * edgeToThirdY;
                double normalY = edgeToSecondZ * edgeToThirdX - edgeToSecondX * edgeToThirdZ;
                double normalZ = edgeToSecondX * edgeToThirdY - edgeToSecondY * edgeToThirdX;
                // Here d = -(n·P1), so every point on the plane gives n·P + d = 0.
                double planeOffset = 0.0 - normalX * firstPointX - normalY * firstPointY - normalZ * elevPointZ1;
                PictureBox pictureBox = MIBEZO.Classes.ViewHosting.ViewRenderTargets.ElevBaseOr((MainForm)form);
                // Without a picture box or an image, nothing is drawn: no diagrams, piers or
                // reactions.
                if (pictureBox?.Image == null)
                {
                    return;
                }
                Graphics graphics = Graphics.FromImage(pictureBox.Image);
                Pen pen = new Pen(Color.Green, 1f);
                // The font size is given in pixels from TheFontSize, so label text keeps its size
                // at any zoom.
                Font font = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
                SolidBrush brush = new SolidBrush(Color.Black);
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                float startScreenX = 0f;
                float startScreenY = 0f;
                float endScreenX = 0f;
                float endScreenY = 0f;
                int baseX = 0;
                int baseY = 0;
                int tipX = 0;
                int tipY = 0;
                int num29 = 0;
                int num30 = 0;
                // memberLength and resultValue are shared by the diagram, deformation and reaction
                // branches. Each branch sets them before it reads them.
                double memberLength = 0.0;
                double resultValue = 0.0;
                // The force diagram takes two passes. The first finds the largest absolute value
                // over all shown frames in the slice. The second draws every frame with one shared
                // scale, so diagrams on different frames can be compared.
                if (Myglobals.DrawDiagram == 1 && Myglobals.DiagramIncludeFrames != 0)
                {
                    // The start value is far below zero, so the first absolute value always
                    // replaces it.
                    double peakValue = -1000000000.0;
                    double diagramScale = 2.0;
                    for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
                    {
                        if (!AmsDraw.IsFrameEffectivelyShown(i) || !DROWcls.FrameCrossesElevationDiagramSlice(i, 0.01))
                        {
                            continue;
                        }
                        // Stations run from 0 to the section count inclusive, so a frame with N
                        // sections has N+1 result values.
                        for (int j = 0; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i); j++)
                        {
                            // AnyDiagram picks the result array: 1→1D, 2→2D, 3→4D, 4→5D, 5→3D,
                            // 6→6D, 71→2D and 72→3D. Any other code leaves resultValue as it was.
                            if (Myglobals.AnyDiagram == 1)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 2)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 3)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 4)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 5)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 6)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 71)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 72)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 71)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2D[i, j];
                            }
                            if (Myglobals.AnyDiagram == 72)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3D[i, j];
                            }
                            if (Math.Abs(resultValue) > peakValue)
                            {
                                peakValue = Math.Abs(resultValue);
                            }
                        }
                    }
                    // When every value is zero, the divisor is set to 1 to avoid dividing by zero.
                    // If no frame is in the slice, peakValue stays at -1e9 and the scale comes out
                    // negative and tiny.
                    if (peakValue == 0.0)
                    {
                        peakValue = 1.0;
                    }
                    // Worked example: with a peak of 50, the scale is 2 × 0.8 / 50 = 0.032, or
                    // 0.0384 for diagram 1. At Zoomelev 10, a value of 50 then reaches 0.032 × 50
                    // × 10 = 16 pixels from the member.
                    diagramScale = diagramScale * 0.8 / peakValue;
                    if (Myglobals.AnyDiagram == 1)
                    {
                        diagramScale *= 1.2;
                    }
                    // Second pass: each frame in the slice is drawn using the shared diagramScale.
                    for (int k = 1; k <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); k++)
                    {
                        if (!AmsDraw.IsFrameEffectivelyShown(k) || !DROWcls.FrameCrossesElevationDiagramSlice(k, 0.01))
                        {
                            continue;
                        }
                        // resultValue is reset for each frame, so an unmatched AnyDiagram code
                        // gives zero instead of the previous frame's last value.
                        resultValue = 0.0;
                        double stationFraction = 0.0;
                        int frameFirstJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(k);
                        int frameSecondJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(k);
                        // The end joints are taken in elevation screen coordinates, so all
                        // geometry in this branch is in pixels.
                        startScreenX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(frameFirstJoint);
                        startScreenY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(frameFirstJoint);
                        endScreenX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(frameSecondJoint);
                        endScreenY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(frameSecondJoint);
                        double angleDegrees = 0.0;
                        // Angles at or above 180 are reduced by 180. A member gives the same angle
                        // whichever joint comes first, which keeps its diagram on a consistent
                        // side.
                        angleDegrees = (float)Angulo(startScreenX, startScreenY, endScreenX, endScreenY);
                        if (angleDegrees >= 180.0)
                        {
                            angleDegrees -= 180.0;
                        }
                        double angleRadians = angleDegrees * Math.PI / 180.0;
                        // Here memberLength is the on-screen length in pixels, not the model
                        // length used in the deformation branch.
                        memberLength = Math.Sqrt(Math.Pow(startScreenX - endScreenX, 2.0) + Math.Pow(startScreenY - endScreenY, 2.0));
                        double stationSpacing = memberLength / MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(k);
                        int frameAnalisesSecNumbers = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(k);
                        // The three arrays hold one entry per station, indexed 0 to
                        // frameAnalisesSecNumbers, and are passed together to the fill and label
                        // helpers.
                        Point[] basePoints = new Point[frameAnalisesSecNumbers + 1];
                        Point[] tipPoints = new Point[frameAnalisesSecNumbers + 1];
                        double[] stationValues = new double[frameAnalisesSecNumbers + 1];
                        for (int l = 0; l <= frameAnalisesSecNumbers; l++)
                        {
                            if (Myglobals.AnyDiagram == 1)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 2)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 3)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 4)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 5)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 6)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 71)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 72)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 71)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2D[k, l];
                            }
                            if (Myglobals.AnyDiagram == 72)
                            {
                                resultValue = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3D[k, l];
                            }
                            stationValues[l] = resultValue;
                            // Codes 2, 3 and 71 get sign -1, which flips their diagram to the
                            // other side of the member. All other codes, including 72, draw with
                            // +1.
                            int sideSign = ((Myglobals.AnyDiagram == 2 || Myglobals.AnyDiagram == 3 || Myglobals.AnyDiagram == 71 || Myglobals.AnyDiagram == 71) ? (-1) : 1);
                            stationFraction = l * stationSpacing / memberLength;
                            // ResultL is divided by the on-screen length and multiplied by
                            // Zoomelev, giving the station position as a fraction of the drawn
                            // member.
                            stationFraction = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[k, l] / memberLength * Myglobals.Zoomelev;
                            // The last station is forced to 1.0, so the diagram always ends
                            // exactly on the second joint.
                            if (l == frameAnalisesSecNumbers)
                            {
                                stationFraction = 1.0;
                            }
                            // The base point is interpolated along the screen segment. For
                            // example, fraction 0.5 from (100,200) to (300,200) gives (200,200).
                            baseX = (int)((double)startScreenX + stationFraction * (double)(endScreenX - startScreenX));
                            baseY = (int)((double)startScreenY + stationFraction * (double)(endScreenY - startScreenY));
                            // tipOffset is the signed distance in pixels of the diagram tip from
                            // the member line.
                            double tipOffset = sideSign * (diagramScale * resultValue) * Myglobals.Zoomelev;
                            // The tip moves at right angles to the member. For example, at angle 0
                            // with offset 16, the else branch puts the tip 16 px below the base
                            // (screen Y grows downward). At angle 90, it puts the tip 16 px to the
                            // left.
                            if (angleDegrees > 90.0)
                            {
                                tipX = (int)(baseX + tipOffset * Math.Sin(angleRadians));
                                tipY = (int)(baseY - tipOffset * Math.Cos(angleRadians));
                            }
                            else
                            {
                                tipX = (int)(baseX - tipOffset * Math.Sin(angleRadians));
                                tipY = (int)(baseY + tipOffset * Math.Cos(angleRadians));
                            }
                            basePoints[l] = new Point(baseX, baseY);
                            tipPoints[l] = new Point(tipX, tipY);
                        }
                        // The fill is painted first, so the ordinates and outline drawn after it
                        // sit on top.
                        FillForceDiagramQuads(graphics, basePoints, tipPoints, stationValues);
                        for (int m = 0; m <= frameAnalisesSecNumbers; m++)
                        {
                            baseX = basePoints[m].X;
                            baseY = basePoints[m].Y;
                            tipX = tipPoints[m].X;
                            tipY = tipPoints[m].Y;
                            // Vertical ordinates from member to tip are drawn only for codes up to
                            // 6. Codes 71 and 72 get just the outline through the tips.
                            if (Myglobals.AnyDiagram <= 6)
                            {
                                graphics.DrawLine(pen, baseX, baseY, tipX, tipY);
                            }
                            // Each tip is joined to the one before it, which forms the diagram
                            // outline from station 0 to the last station.
                            if (m > 0)
                            {
                                graphics.DrawLine(pen, tipPoints[m - 1].X, tipPoints[m - 1].Y, tipX, tipY);
                            }
                        }
                        DrawForceDiagramValueLabels(graphics, font, brush, tipPoints, stationValues, frameAnalisesSecNumbers);
                    }
                }
                // Piers are drawn whatever DrawDiagram is: after the force diagrams and before the
                // deformed shape, shells and reactions.
                ElevationAnalysisReadout.DrawPiers(graphics, font, brush);
                // The deformed shape works from model coordinates. Each deformed station is
                // projected onto the selected grid line to get its horizontal screen position, and
                // its Z gives the vertical position.
                if (Myglobals.DrawDiagram == 3)
                {
                    double deformationScale = Myglobals.DeformationScale;
                    for (int n = 1; n <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); n++)
                    {
                        if (!AmsDraw.IsFrameEffectivelyShown(n) || !DROWcls.FrameCrossesElevationDiagramSlice(n, 0.01))
                        {
                            continue;
                        }
                        double frameStationFraction = 0.0;
                        int frameFirstJoint2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(n);
                        int frameSecondJoint2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(n);
                        double x = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(frameFirstJoint2);
                        double y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(frameFirstJoint2);
                        double z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(frameFirstJoint2);
                        double x2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(frameSecondJoint2);
                        double y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(frameSecondJoint2);
                        double z2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(frameSecondJoint2);
                        memberLength = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(n);
                        double frameStationSpacing = memberLength / MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(n);
                        PointF[] deformedPoints = new PointF[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(n) + 1];
                        double positionSign = 1.0;
                        StructuralGridLine gridLine = null;
                        // If the grid line is not found, all four grid coordinates are 0 and the
                        // projection below is measured from the origin.
                        MIBEZO.Core.Model.GridStoreAccess.TryGetGridLine(Myglobals.SelectedelevN, out gridLine);
                        double gridStartX = gridLine != null ? gridLine.X1Real : 0.0;
                        double gridStartY = gridLine != null ? gridLine.Y1Real : 0.0;
                        double gridEndX = gridLine != null ? gridLine.X2Real : 0.0;
                        double gridEndY = gridLine != null ? gridLine.Y2Real : 0.0;
                        for (int stationIndex = 0; stationIndex <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(n); stationIndex++)
                        {
                            frameStationFraction = stationIndex * frameStationSpacing / memberLength;
                            // Here memberLength is the model length, so ResultL / memberLength is
                            // the station fraction with no zoom factor. The last station is then
                            // forced to 1.0.
                            frameStationFraction = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[n, stationIndex] / memberLength;
                            if (stationIndex == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(n))
                            {
                                frameStationFraction = 1.0;
                            }
                            double stationX = x + frameStationFraction * (x2 - x);
                            double stationY = y + frameStationFraction * (y2 - y);
                            double stationZ = z + frameStationFraction * (z2 - z);
                            double frameOffsetX;
                            double frameOffsetY;
                            double frameOffsetZ;
                            // The displacement components from 7D, 8D and 9D and deformationScale
                            // give the three offsets that are added to the undeformed station
                            // position.
                            ScaleDeformedOffset(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7D[n, stationIndex], MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8D[n, stationIndex], MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9D[n, stationIndex], deformationScale, out frameOffsetX, out frameOffsetY, out frameOffsetZ);
                            double deformedX = stationX + frameOffsetX;
                            double deformedY = stationY + frameOffsetY;
                            double deformedZ = stationZ + frameOffsetZ;
                            // The horizontal position is the distance from the grid start to the
                            // foot of the perpendicular. The next calls set AmsDraw.Xdouble,
                            // Ydouble and Distance, which are used as that foot and the
                            // perpendicular length. Example: grid (0,0)–(10,0) and point (3,4)
                            // give a point distance of 5, a foot distance of 3 and a perpendicular
                            // of 4. So cos(atan2(4,3)) = 0.6, and 5 × 0.6 = 3.
                            double alongGridDistance = Math.Sqrt(Math.Pow(gridStartX - deformedX, 2.0) + Math.Pow(gridStartY - deformedY, 2.0));
                            AmsDraw.DistanceFromPointToLine2d(deformedX, deformedY, gridStartX, gridStartY, gridEndX, gridEndY);
                            double footDistance = Math.Sqrt(Math.Pow(gridStartX - AmsDraw.Xdouble, 2.0) + Math.Pow(gridStartY - AmsDraw.Ydouble, 2.0));
                            double offLineAngle = Math.Atan2(AmsDraw.Distance, footDistance);
                            positionSign = 1.0;
                            // For a grid line whose X changes, points with X below the grid start
                            // are negative. For a line of constant X, Y is compared instead. For
                            // example, with the grid start at X = 5, a point at X = 2 gets -1.
                            if (gridStartX != gridEndX && deformedX < gridStartX)
                            {
                                positionSign = -1.0;
                            }
                            if (gridStartX == gridEndX && deformedY < gridStartY)
                            {
                                positionSign = -1.0;
                            }
                            alongGridDistance = alongGridDistance * positionSign * Math.Cos(offLineAngle);
                            // Screen Y is startYelev minus Z times zoom, because screen Y grows
                            // downward. For example, Z = 3, zoom 20 and startYelev 500 give 440.
                            deformedPoints[stationIndex].X = (float)(Myglobals.startXelev + alongGridDistance * Myglobals.Zoomelev);
                            deformedPoints[stationIndex].Y = (float)(Myglobals.startYelev - deformedZ * Myglobals.Zoomelev);
                        }
                        // N sections give N line segments, each joining consecutive stations.
                        for (int segmentIndex = 0; segmentIndex < MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(n); segmentIndex++)
                        {
                            graphics.DrawLine(pen, deformedPoints[segmentIndex], deformedPoints[segmentIndex + 1]);
                        }
                    }
                    // Deformed shells are filled in red at alpha 80 so lines beneath stay visible,
                    // and are outlined in white.
                    Brush brush3 = new SolidBrush(Color.FromArgb(80, Color.Red));
                    Pen pen2 = new Pen(Color.White, 1f);
                    // The normal length turns |n·P + d| into the true distance from the plane.
                    double planeNormalLength = Math.Sqrt(normalX * normalX + normalY * normalY + normalZ * normalZ);
                    for (int shellIndex = 1; shellIndex <= ShellMesh.Number; shellIndex++)
                    {
                        // Visibility is checked on the parent shell given by InShell, so all mesh
                        // pieces of a hidden shell are skipped.
                        if (!AmsDraw.IsShellEffectivelyShown(ShellMesh.InShell[shellIndex]))
                        {
                            continue;
                        }
                        int cornerCount = ShellMesh.PointNumbers[shellIndex];
                        bool onPlane = true;
                        // A mesh shell is drawn only if every undeformed corner lies within
                        // ElevationTollerance of the plane. For example, with normal (0,-1,0), d =
                        // 0 and a joint at y = 0.05, the distance is 0.05, which passes a
                        // tolerance of 0.1.
                        for (int planeCornerIndex = 1; planeCornerIndex <= cornerCount; planeCornerIndex++)
                        {
                            int planeCornerJoint = ShellMesh.JointNo[shellIndex, planeCornerIndex];
                            double dotTermX = normalX * JointMesh.XReal[planeCornerJoint];
                            double dotTermY = normalY * JointMesh.YReal[planeCornerJoint];
                            double dotTermZ = normalZ * JointMesh.ZReal[planeCornerJoint];
                            double normalDotJoint = dotTermX + dotTermY + dotTermZ;
                            if (Math.Abs(normalDotJoint + planeOffset) / planeNormalLength > Myglobals.ElevationTollerance)
                            {
                                onPlane = false;
                                break;
                            }
                        }
                        if (!onPlane)
                        {
                            continue;
                        }
                        PointF[] polygonPoints = new PointF[cornerCount + 1];
                        for (int polygonCornerIndex = 1; polygonCornerIndex <= cornerCount; polygonCornerIndex++)
                        {
                            int cornerJoint = ShellMesh.JointNo[shellIndex, polygonCornerIndex];
                            double jointX = JointMesh.XReal[cornerJoint];
                            double jointY = JointMesh.YReal[cornerJoint];
                            double jointZ = JointMesh.ZReal[cornerJoint];
                            double shellOffsetX;
                            double shellOffsetY;
                            double shellOffsetZ;
                            // The shell displacement arrays are indexed from 0, while joint
                            // numbers start at 1, so cornerJoint - 1 is used here.
                            ScaleDeformedOffset(Globals.UDispAll_Shell[0, cornerJoint - 1], Globals.UDispAll_Shell[1, cornerJoint - 1], Globals.UDispAll_Shell[2, cornerJoint - 1], deformationScale, out shellOffsetX, out shellOffsetY, out shellOffsetZ);
                            double xreal = jointX + shellOffsetX;
                            double yreal = jointY + shellOffsetY;
                            double zreal = jointZ + shellOffsetZ;
                            // getElevationPoint projects the deformed corner, and its screen
                            // result is read right away from AmsDraw.Xdouble and Ydouble, before
                            // another AmsDraw call can overwrite them.
                            AmsDraw.getElevationPoint(xreal, yreal, zreal);
                            polygonPoints[polygonCornerIndex - 1].X = (float)AmsDraw.Xdouble;
                            polygonPoints[polygonCornerIndex - 1].Y = (float)AmsDraw.Ydouble;
                        }
                        // The polygon is closed by repeating the first corner at index cornerCount. The
                        // edge loop depends on that extra slot.
                        polygonPoints[cornerCount].X = polygonPoints[0].X;
                        polygonPoints[cornerCount].Y = polygonPoints[0].Y;
                        // FillPolygon gets all cornerCount + 1 points, and the repeated first
                        // point closes the shape.
                        graphics.FillPolygon(brush3, polygonPoints);
                        for (int edgeIndex = 0; edgeIndex < cornerCount; edgeIndex++)
                        {
                            graphics.DrawLine(pen2, polygonPoints[edgeIndex], polygonPoints[edgeIndex + 1]);
                        }
                    }
                }
                // Reaction mode: each shown joint inside the slice gets up to six labels, stacked
                // 15 px apart below the joint. A component is skipped when its rounded value is
                // zero.
                if (Myglobals.DrawDiagram == 2)
                {
                    for (int jointIndex = 1; jointIndex <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); jointIndex++)
                    {
                        if (!AmsDraw.IsJointEffectivelyShown(jointIndex))
                        {
                            continue;
                        }
                        if (DROWcls.PointInElevationDiagramSlice(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jointIndex), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jointIndex), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jointIndex), 0.01))
                        {
                            startScreenX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(jointIndex);
                            startScreenY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(jointIndex);
                            // The reaction array is indexed from 0, while joints start at 1. Rows
                            // 0 to 5 are labelled Fx, Fy, Fz, Mx, My and Mz.
                            int reactionColumn = jointIndex - 1;
                            // Values are divided by 1000 and then rounded to RoundingP decimals.
                            // For example, 12345.6 becomes 12.35 with RoundingP 2, while 4 becomes
                            // 0.004, rounds to 0 and is not shown.
                            resultValue = Math.Round(Globals.PNodeReactionsD[0, reactionColumn] / 1000.0, Myglobals.RoundingP);
                            if (Myglobals.ShowFxReaction == 1 && resultValue != 0.0)
                            {
                                // Y is advanced before drawing, so the first label already sits 15
                                // px below the joint. All labels are shifted 10 px left.
                                startScreenY += 15f;
                                graphics.DrawString("Fx= " + resultValue, font, brush, startScreenX - 10f, startScreenY);
                            }
                            resultValue = Math.Round(Globals.PNodeReactionsD[1, reactionColumn] / 1000.0, Myglobals.RoundingP);
                            if (Myglobals.ShowFyReaction == 1 && resultValue != 0.0)
                            {
                                startScreenY += 15f;
                                graphics.DrawString("Fy= " + resultValue, font, brush, startScreenX - 10f, startScreenY);
                            }
                            resultValue = Math.Round(Globals.PNodeReactionsD[2, reactionColumn] / 1000.0, Myglobals.RoundingP);
                            if (Myglobals.ShowFzReaction == 1 && resultValue != 0.0)
                            {
                                startScreenY += 15f;
                                graphics.DrawString("Fz= " + resultValue, font, brush, startScreenX - 10f, startScreenY);
                            }
                            resultValue = Math.Round(Globals.PNodeReactionsD[3, reactionColumn] / 1000.0, Myglobals.RoundingP);
                            if (Myglobals.ShowMxReaction == 1 && resultValue != 0.0)
                            {
                                startScreenY += 15f;
                                graphics.DrawString("Mx= " + resultValue, font, brush, startScreenX - 10f, startScreenY);
                            }
                            resultValue = Math.Round(Globals.PNodeReactionsD[4, reactionColumn] / 1000.0, Myglobals.RoundingP);
                            if (Myglobals.ShowMyReaction == 1 && resultValue != 0.0)
                            {
                                startScreenY += 15f;
                                graphics.DrawString("My= " + resultValue, font, brush, startScreenX - 10f, startScreenY);
                            }
                            resultValue = Math.Round(Globals.PNodeReactionsD[5, reactionColumn] / 1000.0, Myglobals.RoundingP);
                            if (Myglobals.ShowMzReaction == 1 && resultValue != 0.0)
                            {
                                startScreenY += 15f;
                                graphics.DrawString("Mz= " + resultValue, font, brush, startScreenX - 10f, startScreenY);
                            }
                        }
                    }
                }
                if (Myglobals.DrawDiagram == 20)
                {
                    // The plane coefficients and image size are passed so the contour code can
                    // pick the shells on this elevation and fit its drawing to the bitmap.
                    ShellForceContourGdi.DrawElev(graphics, font, brush, pictureBox.Image.Width, pictureBox.Image.Height, normalX, normalY, normalZ, planeOffset);
                }
            }
            catch
            {
            }
        }
    }
}
