/*
 * Rebuilds screen coordinates for the Plan, Elevation and 3D views without painting, runs the
 * in-class 3D render pipeline, and computes the load display scales PowerScale2d and
 * PowerScaleElev. The rebuild and render methods call fixed sequences of Calculate* steps. Those
 * steps read shared Myglobals view state, such as the selected story or elevation, zoom, origin
 * and rotations, and write screen coordinates back into model stores. The two scale methods scan
 * the selected load pattern's frame span loads and joint results that lie on the current story or
 * elevation plane. They set the scale to 1.5 divided by the largest magnitude found, and to 1 when
 * nothing is found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.View3D;
using MIBEZO.Classes.ViewHosting;
using Math3DP;

namespace MIBEZO
{
    // Partial class holding PowerScale-related methods (rendering + scale computations).
    partial class DROWcls
    {
        // Recomputes the Plan-view screen geometry without drawing, so the
        // pick buffers can search current objects.
        public void RebuildPlanScreenGeometryForPicking()
        {
            // With fewer than two entries there is no valid story index in 1..Length-1.
            // CalculateGridPointReal is then tried once to fill levelValue, and any exception is
            // discarded, so the recheck below decides whether to continue.
            if (levelValue == null || levelValue.Length < 2)
            {
                try { CalculateGridPointReal(); } catch { }
            }
            if (levelValue == null || levelValue.Length < 2) return;
            // A SelectedStory outside 1..levelValue.Length-1 returns early, leaving every cached
            // screen coordinate as it was.
            if (Myglobals.SelectedStory < 1 || Myglobals.SelectedStory >= levelValue.Length) return;

            // One try block covers the whole sequence. An exception in any step silently skips
            // every later step, and those objects keep their previous screen coordinates.
            try
            {
                // The steps run in this fixed order, each updating the plan screen coordinates of
                // one object family. The shell arch step at the end is the picking variant defined
                // below.
                CalculateGridPoint2d();
                CalculateGridLine2d();
                CalculateJoint2d();
                CalculateSurfacesPoint2d();
                CalculateSurfacesArchPoint2d();
                CalculateSurfacesRoofPoint2d();
                CalculateTextObject2d();
                CalculateLineObject2d();
                CalculateCircleObject2d();
                CalculateDimensionObject2d();
                CalculateArchObject2d();
                CalculateEllipseObject2d();
                CalculateArchEllipseObject2d();
                CalculatStairPoints2d();
                Calculatestrip2d();
                CalculateShellArchPoint2dForPicking();

                // Frame ids run from 1 to GetFrameCount. A frame needs at least three shape points
                // to form an outline, so frames with fewer are not reprojected from
                // PlanFrameShapeCache.
                int FrameNumber = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                for (int i = 1; i <= FrameNumber; i++)
                {
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameShapePointNumber(i) < 3) continue;
                    MIBEZO.Classes.PlanView.PlanFrameShapeCache.ReprojectToScreen(i);
                }
            }
            catch { }
        }

        /// <summary>
        /// Projects the two end points of each visible shell arch wall on the selected story into
        /// plan screen coordinates and tags the wall with the story number in In2d. Every other
        /// wall is left with In2d = 0.
        /// </summary>
        public void CalculateShellArchPoint2dForPicking()
        {
            // Uses the same story range check as the plan rebuild and returns before any In2d is
            // touched.
            if (levelValue == null || Myglobals.SelectedStory < 1 ||
                Myglobals.SelectedStory >= levelValue.Length) return;

            // lvlTol holds the selected story's elevation, not a tolerance;
            // IsArchWallOnSelectedStory compares each wall against it.
            double lvlTol = levelValue[Myglobals.SelectedStory];

            // The first pass clears In2d on every wall, so walls tagged for a previously selected
            // story no longer count as shown.
            for (int ArchNo = 1; ArchNo <= ShellArch.Number; ArchNo++)
                ShellArchStoreAccess.EnsureShellArch(ArchNo).In2d = 0;

            for (int ArchNo = 1; ArchNo <= ShellArch.Number; ArchNo++)
            {
                MIBEZO.Classes.StructuralShellArchElement arch = ShellArchStoreAccess.EnsureShellArch(ArchNo);
                // Only walls with Visible == 0 are projected; any other value skips the wall.
                if (arch.Visible != 0) continue;
                if (!IsArchWallOnSelectedStory(ArchNo, lvlTol)) continue;

                // X grows right from startX2d, while Y is subtracted from startY2d because screen
                // Y grows downward. Example: startX2d 100, PointXReal 2.5 and Zoom2d 20 give 150;
                // startY2d 400 and PointYReal 3 give 340. Convert.ToInt32 rounds halves to the
                // even integer.
                arch.In2d = Myglobals.SelectedStory;
                arch.PointX2d[1] = Myglobals.startX2d + Convert.ToInt32(arch.PointXReal[1] * Myglobals.Zoom2d);
                arch.PointY2d[1] = Myglobals.startY2d - Convert.ToInt32(arch.PointYReal[1] * Myglobals.Zoom2d);
                arch.PointX2d[2] = Myglobals.startX2d + Convert.ToInt32(arch.PointXReal[2] * Myglobals.Zoom2d);
                arch.PointY2d[2] = Myglobals.startY2d - Convert.ToInt32(arch.PointYReal[2] * Myglobals.Zoom2d);
            }
        }

        // Recomputes the Elevation-view screen geometry without drawing.
        public void RebuildElevScreenGeometryForPicking()
        {
            // Both the selected elevation index and SelectedelevN must be at least 1; otherwise
            // nothing is recomputed.
            if (Myglobals.Selectedelev < 1 || Myglobals.SelectedelevN < 1) return;

            // As in the plan rebuild, one exception skips all later steps silently.
            try
            {
                // The grid points step runs first and GetElevationVariants second, ahead of every
                // element projection.
                CalculateGridPointelev();
                GetElevationVariants();
                CalculateJointelev();
                CalculateSurfacesPointELEV();
                CalculateSurfacesRoofPointELEV();
                CalculatStairPointselev();
                CalculateLineObjectelev();
                CalculateCircleObjectelev();
                CalculateTextObjectelev();
                CalculateArchObjectelev();
                CalculateSurfacesArchPointelev();
                CalculateDimensionObjectelev();
                CalculateEllipseObjectelev();
                CalculateArchEllipseObjectelev();
                // Frame section shapes are rebuilt only when ExtrudedFrame is 1, and only for
                // frames with visibility 0.
                if (Myglobals.ExtrudedFrame == 1)
                {
                    int FrameNumber = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                    for (int ii = 1; ii <= FrameNumber; ii++)
                    {
                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(ii) != 0) continue;
                        // Each frame has its own try, so one failing frame does not stop the rest
                        // of the loop.
                        try { CalculateFrameShapeRealHE(ii); } catch { }
                    }
                }
            }
            catch { }
        }

        // 3D view screen geometry for picking.
        public void Rebuild3dScreenGeometryForPicking()
        {
            try
            {
                // ApplyToAmsDraw on the shared camera runs before the projection steps. Then
                // joints, shell arches, surfaces, roofs and stairs are projected in that order,
                // and any exception ends the sequence silently.
                ViewCamera3D.Shared.ApplyToAmsDraw();
                CalculateJoint3d();
                CalculateShellArchPoint3d();
                CalculateSurfacesPoint3d();
                CalculateSurfacesRoofPoint3d();
                CalculatStairPoints3d();
            }
            catch { }
        }

        //Render 3d
        public void Render3d00()
        {
            // Nothing happens unless Show3DWindow is 1. All 3D geometry is computed first, then
            // layers are drawn in sequence, so each later Draw call paints over earlier ones.
            if (Myglobals.Show3DWindow == 1)
            {
                //+++++++++++++++++++++++++++++++++++++Transparency
                Beamtransparency = 10 + (30 * Myglobals.transparencyDegreeF);
                // Both transparencies map the degree setting linearly as 10 + 30 × degree. For
                // example, transparencyDegreeF 2 gives Beamtransparency 70, and degree 0 gives 10.
                Shelltransparency = 10 + (30 * Myglobals.transparencyDegreeS);
                //+++++++++++++++++++++++++++++++++++++


                penBorder = new System.Drawing.Pen(System.Drawing.Color.Gray, 1f);

                // Geometry pass: the plane area, grid, joints, special axes, surfaces, roofs,
                // shells, shell arches and stairs are projected. SetFramesOrder3d and
                // PowerScale3Dview then run before any drawing, so frame order and load scale are
                // set when the draw calls read them.
                PlaneAria3d();
                CalculateGridPoint3d();
                CalculateGridLine3d();
                CalculateJoint3d();
                CalculateSpecialAxisFrame();
                CalculateSurfacesPoint3d();
                CalculateSurfacesRoofPoint3d();
                CalculateShellSurfacesPoint3d();
                CalculateShellArchPoint3d();
                CalculatStairPoints3d();
                SetFramesOrder3d();
                PowerScale3Dview();

                // FaceNumber restarts at zero on every pass, before this pass's CalculateFaces*
                // calls.
                FaceNumber = 0;

                // The selected floor overlay is drawn only in Plan mode. It comes before the
                // horizon and grid, so those paint over it.
                if (Myglobals.SelectedPlan == "Plan")
                    DrawSelectedFloor();
                if (Myglobals.ShowHorizon == 1)
                    DrawHorizon3d();

                DrawGrid3d();

                // This branch and the analysis branch below never both run. The second needs
                // IfAnalysis 1 and a nonzero DrawDiagram, which makes this condition false.
                if ((Myglobals.IfAnalysis == 0) || (Myglobals.DrawDiagram == 0))
                {
                    {
                        // The non-extruded face builder is used only when all four extrusion flags
                        // (shell, arch wall, roof, stair) are zero; setting any one of them
                        // switches to the extruded builder.
                        if ((Myglobals.ExtrudedShell == 0) && (Myglobals.ExtrudedArchWall == 0) && (Myglobals.ExtrudedRoof == 0) && (Myglobals.ExtrudedStair == 0))
                            CalculateFacesForSurfaceNotExtruded();
                        else
                            CalculateFacesForSurfaceExtruded();

                        CalculateFacesForFrames3d();
                        CalculateStairFaces3d();
                        CalculateRoofFaces3d();

                    }

                    // Faces go down first, so frames, cables, links, joints and labels all paint
                    // over the surfaces.
                    DrawFaces3d();

                    DrawFrame3d();
                    // Cable + Link render before joints (joints stay topmost).
                    try { CableElementDraw.Paint3d(); LinkElementDraw.Paint3d(); } catch { }


                    // Joints are skipped while TahreekMaskat3d is nonzero, and also when
                    // DrowRealShape and ExtrudedFrame are both nonzero.
                    if ((Myglobals.TahreekMaskat3d == 0) && (Myglobals.DrowRealShape == 0 || Myglobals.ExtrudedFrame == 0))
                        DrawJoint3d();
                    // Frame local axes also need Frame.Localaxis == 1. The single & evaluates both
                    // operands but gives the same result as &&.
                    if ((Frame.Localaxis == 1) & (Myglobals.TahreekMaskat3d == 0) && (Myglobals.DrowRealShape == 0 || Myglobals.ExtrudedFrame == 0))
                        DrawSpecialaxesFrame3d();

                    // Joint local axes and properties are drawn with no flag check at this level.
                    DrawJointLocalAxesProps3d();


                    if ((Myglobals.TahreekMaskat3d == 0) && (Myglobals.DrowRealShape == 0 || Myglobals.ExtrudedFrame == 0))
                        DrawNotationsAndAxesShells3d();

                    // The shell mesh is drawn only when ShllAnalysisMeshVeiw is 1 and
                    // TahreekMaskat3d is 0.
                    if ((Myglobals.ShllAnalysisMeshVeiw == 1) & (Myglobals.TahreekMaskat3d == 0))
                        DrawMeshShell3d();

                    // Mesh-node labels.
                    if ((Myglobals.ShllAnalysisMeshLabelVeiw == 1) & (Myglobals.TahreekMaskat3d == 0))
                    {
                        // Label joints are ensured first, with errors discarded, then projected,
                        // then drawn; the projection must precede the drawing.
                        try { GlShellMesh.EnsureJointsForLabels(); } catch { }
                        CalculateMeshJoint3d();
                        DrawJointMesh3d();
                    }
                }
                //
                if ((Myglobals.IfAnalysis == 1) & (Myglobals.DrawDiagram != 0))
                {
                    if (Myglobals.TahreekMaskat3d == 0)
                    {
                        // DrawDiagram 3 skips face, frame and joint drawing and only projects mesh
                        // joints before the results. Any other diagram value draws the model
                        // underneath the results.
                        if (Myglobals.DrawDiagram != 3)
                        {
                            CalculateFacesForSurfaceNotExtruded();
                            CalculateRoofFaces3d();
                            DrawFaces3d();
                            DrawFrame3d();
                            // Cable + Link render before joints (joints stay topmost).
                            try { CableElementDraw.Paint3d(); LinkElementDraw.Paint3d(); } catch { }
                            DrawJoint3d();
                        }
                        else
                        {
                            CalculateMeshJoint3d();
                        }
                        // Results are drawn after the model layers of this branch, so they sit
                        // above them.
                        AnalysisModel.DrawResults3D();
                    }//
                    else
                    {
                        // While TahreekMaskat3d is nonzero, the analysis branch draws only faces,
                        // frames, cables and links, with no joints and no results.
                        CalculateFacesForSurfaceNotExtruded();
                        DrawFaces3d();
                        DrawFrame3d();
                        try { CableElementDraw.Paint3d(); LinkElementDraw.Paint3d(); } catch { }
                    }
                }
                // Reinforcement is drawn last in both branches, and not at all while
                // TahreekMaskat3d is nonzero.
                if (Myglobals.TahreekMaskat3d == 0)
                {
                    // Paint rebar above the faces.
                    DrawReinforcement3d();
                    // Both reinforcement passes run back to back, so the second paints over the
                    // first where they overlap.
                    DrawReinforcement3dC();
                }
            }
        }

        //Render 3d
        public void Render3d()
        {
            // Delegate into the hosted 3D renderer.
            MIBEZO.Classes.View3D.View3DRenderer.RenderOnce();
        }

        /// <summary>
        /// Prepares per-pass 3D state without rendering. It resolves F from MainForm.TryGetMainForm
        /// while F is still null, recomputes both transparencies with the same 10 + 30 × degree
        /// mapping as Render3d00, and creates a new 1-pixel gray border pen on every call.
        /// </summary>
        public void BeginView3dPass()
        {
            if (F == null) F = MainForm.TryGetMainForm();
            {
                //+++++++++++++++++++++++++++++++++++++Transparency
                Beamtransparency = 10 + (30 * Myglobals.transparencyDegreeF);
                Shelltransparency = 10 + (30 * Myglobals.transparencyDegreeS);
                //+++++++++++++++++++++++++++++++++++++
                penBorder = new System.Drawing.Pen(System.Drawing.Color.Gray, 1f);

            }
        }

        /// <summary>
        /// Fills the selected story's outer area as a translucent cyan quadrilateral on the 3D base
        /// image.
        /// </summary>
        public void DrawSelectedFloor()
        {
            {
                // The image comes from ViewRenderTargets.View3DBaseOr(F), and the Graphics object
                // is disposed at the end of the block.
                Graphics Graph3 = Graphics.FromImage(ViewRenderTargets.View3DBaseOr(F).Image);
                // There are six slots: 1–4 take the projected corners, and 5 and 0 repeat corner 1
                // so the outline closes; FillPolygon accepts the repeated points.
                Point[] pionts = new Point[6];
                for (int i = 1; i < 5; i++)
                {
                    // Model Y and Z are negated before projection. Z comes from the selected
                    // story's level, so all four corners lie in that story's plane.
                    double x = Myglobals.OutAriaX[i];
                    double y = -1 * Myglobals.OutAriaY[i];
                    double z = -1 * levelValue[Myglobals.SelectedStory];

                    // PointG: Math3DP 3D point
                    var point3d = new Math3DP.PointG(x, y, z);
                    {
                        point3d.RotateX = Myglobals.tXValue;   // Rotation about X-axis (theta in degree)
                        point3d.RotateY = Myglobals.tYValue;   // Rotation about Y-axis (theta in degree)
                        point3d.RotateZ = Myglobals.tZValue;   // Rotation about Z-axis (theta in degree)
                    }
                    // The screen position is read from Myglobals.TheX3d and TheY3d right after
                    // DrawPoint, once per corner; the loop relies on that call order.
                    point3d.DrawPoint();

                    pionts[i].X = Myglobals.TheX3d;
                    pionts[i].Y = Myglobals.TheY3d;
                }
                // The closing copies let the polygon end where it started.
                pionts[5].X = pionts[1].X;
                pionts[5].Y = pionts[1].Y;
                pionts[0] = pionts[1];
                // Alpha 70 out of 255 keeps the fill translucent, so elements behind it stay
                // visible.
                using (Brush Brush1 = new SolidBrush(Color.FromArgb(70, Color.Cyan)))
                {
                    Graph3.FillPolygon(Brush1, pionts);
                }
                Graph3.Dispose();
            }
        }

        /// <summary>
        /// Sets PowerScaleElev so that the largest load or result magnitude on the selected
        /// elevation plane, multiplied by the scale, equals 1.5.
        /// </summary>
        public void PowerScaleElevation()
        {
            // Runs only when TahreekMaskatelev is 0, DrawDiagram is not 3, and joint or frame
            // loads are shown; otherwise PowerScaleElev keeps its previous value.
            if ((Myglobals.TahreekMaskatelev == 0) & (Myglobals.DrawDiagram != 3))
                if ((Joint.ShowPower != 0) || (Frame.ShowPower == 1))
                {
                    // Points 1 and 2 of the selected elevation definition fix two points of the
                    // plane.
                    double x1 = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
                    double y1 = Myglobals.elevPointY[Myglobals.Selectedelev, 1];
                    double z1 = Myglobals.elevPointZ[Myglobals.Selectedelev, 1];
                    double x2 = Myglobals.elevPointX[Myglobals.Selectedelev, 2];
                    double y2 = Myglobals.elevPointY[Myglobals.Selectedelev, 2];
                    double z2 = Myglobals.elevPointZ[Myglobals.Selectedelev, 2];

                    // The third point is the first point from index 3 on that differs from point 1
                    // in X or Y, has nonzero X, Y and Z, and lies at least 1 unit from point 2 in
                    // plan. If no point passes, the last point that differs from point 1 in X or Y
                    // is kept, or zeros when none differs.
                    double x3 = 0, y3 = 0, z3 = 0;
                    for (int p1 = 3; p1 <= Myglobals.elevPointNumbers[Myglobals.Selectedelev]; p1++)
                    {
                        if ((Myglobals.elevPointX[Myglobals.Selectedelev, p1] != x1) || (Myglobals.elevPointY[Myglobals.Selectedelev, p1] != y1))
                        {
                            x3 = Myglobals.elevPointX[Myglobals.Selectedelev, p1];
                            y3 = Myglobals.elevPointY[Myglobals.Selectedelev, p1];
                            z3 = Myglobals.elevPointZ[Myglobals.Selectedelev, p1];
                            if (((x3 != 0) & (y3 != 0) & (z3 != 0)) & (Math.Sqrt(Math.Pow((x3 - x2), 2) + Math.Pow((y3 - y2), 2)) >= 1))
                            {
                                break;
                            }
                        }
                    }

                    double x21 = x2 - x1;
                    double x31 = x3 - x1;
                    double y21 = y2 - y1;
                    double y31 = y3 - y1;
                    double z21 = z2 - z1;
                    double z31 = z3 - z1;

                    // The cross product of the two edge vectors gives the plane normal
                    // (secondTerm, thirdTerm, fourthTerm), and forthTerm is the constant. Example:
                    // points (0,2,0), (10,2,0) and (5,2,3) give 0, −30, 0 and 60, that is −30y +
                    // 60 = 0. A joint at y 2.1 then gives |−63 + 60| = 3, which is compared
                    // against ElevationTollerance. The residual is not divided by the normal's
                    // length, so it grows with the spacing of the defining points.
                    double secondTerm = (y21 * z31) - (z21 * y31);
                    double thirdTerm = (z21 * x31) - (x21 * z31);
                    double fourthTerm = (x21 * y31) - (y21 * x31);
                    double forthTerm = (-1 * secondTerm * x1) - (thirdTerm * y1) - (fourthTerm * z1);

                    // The 1.5 numerator is restored on every run before scanning, and ForceMax
                    // starts at 0.
                    double ForceMax = 0;
                    PowerScaleElev = 1.5;
                    if (Frame.ShowPower == 1)
                    {
                        // NonNeededFrames collects frames with visibility 0, a type of 1, 2 or 3
                        // whose NotInVeiw flag is 0, and both end joints on the plane. Only these
                        // frames are scanned for loads below.
                        List<int> NonNeededFrames = new List<int>();
                        for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
                        {
                            if (((Myglobals.NotInVeiwBeam == 0) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(i) == 1)) || ((Myglobals.NotInVeiwColumn == 0) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(i) == 2)) || ((Myglobals.NotInVeiwBrace == 0) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(i) == 3)))
                            {
                                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(i) == 0)
                                {
                                    int FirstJOintonthePlane = 0;
                                    int SecondJOintonthePlane = 0;
                                    int doesOnthePlane = 0;

                                    double x01 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(i));
                                    double y01 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(i));
                                    double z01 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(i));
                                    double d11 = (secondTerm * x01);
                                    double d12 = (thirdTerm * y01);
                                    double d13 = (fourthTerm * z01);
                                    double d1Total = d11 + d12 + d13;
                                    // The first and second joints are tested separately; the frame
                                    // is added only when both residuals are within
                                    // ElevationTollerance.
                                    if (Math.Abs(d1Total + forthTerm) <= Myglobals.ElevationTollerance)
                                        FirstJOintonthePlane = 1;

                                    x01 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(i));
                                    y01 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(i));
                                    z01 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(i));
                                    d11 = (secondTerm * x01);
                                    d12 = (thirdTerm * y01);
                                    d13 = (fourthTerm * z01);
                                    d1Total = d11 + d12 + d13;
                                    if (Math.Abs(d1Total + forthTerm) <= Myglobals.ElevationTollerance)
                                        SecondJOintonthePlane = 1;

                                    if ((FirstJOintonthePlane == 1) & (SecondJOintonthePlane == 1))
                                        doesOnthePlane = 1;
                                    if (doesOnthePlane == 1)
                                    {
                                        NonNeededFrames.Add(i);
                                    }
                                }
                            }
                        }
                        // Point loads of the selected pattern count at their absolute value.
                        // Frame.IncludeSpanLoad receives whether the load type is 2 and decides
                        // whether the load is included.
                        for (int j = 0; j < NonNeededFrames.Count; j++)
                        {
                            int i = NonNeededFrames[j];
                            for (int ii = 1; ii <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPNumber(i); ii++)
                            {
                                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPPattern(i, ii) == Myglobals.SelectedLoadPatterntoShow && Frame.IncludeSpanLoad(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPType(i, ii) == 2))
                                {
                                    if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPValue(i, ii)) > ForceMax)
                                        ForceMax = Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPValue(i, ii));
                                }
                            }
                            // Each of the four ordinates plus the uniform part is multiplied by
                            // DistributedDisplayScale for the load's direction before the absolute
                            // value is taken. Example: Value1 2, uniform 3 and scale 0.5 give |(2
                            // + 3) × 0.5| = 2.5.
                            for (int ii = 1; ii <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDNumber(i); ii++)
                            {
                                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDPattern(i, ii) == Myglobals.SelectedLoadPatterntoShow && Frame.IncludeSpanLoad(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDType(i, ii) == 2))
                                {
                                    double sScale = FrameLoadDirections.DistributedDisplayScale(i,
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(i, ii));
                                    double unif = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDUniform(i, ii);
                                    if (Math.Abs((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue1(i, ii) + unif) * sScale) > ForceMax)
                                        ForceMax = Math.Abs((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue1(i, ii) + unif) * sScale);
                                    if (Math.Abs((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue2(i, ii) + unif) * sScale) > ForceMax)
                                        ForceMax = Math.Abs((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue2(i, ii) + unif) * sScale);
                                    if (Math.Abs((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue3(i, ii) + unif) * sScale) > ForceMax)
                                        ForceMax = Math.Abs((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue3(i, ii) + unif) * sScale);
                                    if (Math.Abs((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue4(i, ii) + unif) * sScale) > ForceMax)
                                        ForceMax = Math.Abs((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue4(i, ii) + unif) * sScale);
                                }
                            }
                        }
                    }
                    // Joints are tested against the same plane. ShowPower 1 scans forces and
                    // moments, and ShowPower 2 scans translations and rotations, all for the
                    // selected pattern. Both kinds feed the same maximum as the frame loads.
                    if (Joint.ShowPower != 0)
                        for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); i++)
                        {
                            int doesOnthePlane = 0;
                            double d11 = (secondTerm * MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(i));
                            double d12 = (thirdTerm * MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(i));
                            double d13 = (fourthTerm * MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(i));
                            double d1Total = d11 + d12 + d13;
                            if (Math.Abs(d1Total + forthTerm) <= Myglobals.ElevationTollerance)
                                doesOnthePlane = 1;
                            if (doesOnthePlane == 1)
                            {
                                int Loadtshow2 = Myglobals.SelectedLoadPatterntoShow;
                                if (Joint.ShowPower == 1)
                                {
                                    if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerX(i, Loadtshow2)) > ForceMax)
                                        ForceMax = Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerX(i, Loadtshow2));
                                    if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerY(i, Loadtshow2)) > ForceMax)
                                        ForceMax = Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerY(i, Loadtshow2));
                                    if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerZ(i, Loadtshow2)) > ForceMax)
                                        ForceMax = Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerZ(i, Loadtshow2));

                                    if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentXx(i, Loadtshow2)) > ForceMax)
                                        ForceMax = Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentXx(i, Loadtshow2));
                                    if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentYy(i, Loadtshow2)) > ForceMax)
                                        ForceMax = Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentYy(i, Loadtshow2));
                                    if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentZz(i, Loadtshow2)) > ForceMax)
                                        ForceMax = Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentZz(i, Loadtshow2));
                                }
                                if (Joint.ShowPower == 2)
                                {
                                    if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationX(i, Loadtshow2)) > ForceMax)
                                        ForceMax = Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationX(i, Loadtshow2));
                                    if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationY(i, Loadtshow2)) > ForceMax)
                                        ForceMax = Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationY(i, Loadtshow2));
                                    if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationZ(i, Loadtshow2)) > ForceMax)
                                        ForceMax = Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationZ(i, Loadtshow2));

                                    if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationX(i, Loadtshow2)) > ForceMax)
                                        ForceMax = Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationX(i, Loadtshow2));
                                    if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationY(i, Loadtshow2)) > ForceMax)
                                        ForceMax = Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationY(i, Loadtshow2));
                                    if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationZ(i, Loadtshow2)) > ForceMax)
                                        ForceMax = Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationZ(i, Loadtshow2));
                                }
                            }
                        }

                    // Example: a ForceMax of 30 gives PowerScaleElev 1.5 / 30 = 0.05. A maximum of
                    // 1e-12 or less, including the case with no loads, sets the scale to 1 instead
                    // of dividing.
                    if (ForceMax > 1.0e-12)
                        PowerScaleElev = PowerScaleElev / ForceMax;
                    else
                        PowerScaleElev = 1;
                }
        }

        /// <summary>
        /// Plan counterpart: sets PowerScale2d so that the largest frame span load or joint result
        /// on the selected story, multiplied by the scale, equals 1.5.
        /// </summary>
        public void PowerScalePlan()
        {
            // Any early return leaves PowerScale2d at its previous value. That happens when
            // TahreekMaskat2d is nonzero, DrawDiagram is 3, no loads are shown, or SelectedStory
            // lies outside 1..levelValue.Length-1.
            if (Myglobals.TahreekMaskat2d != 0 || Myglobals.DrawDiagram == 3) return;
            if (Joint.ShowPower == 0 && !(Frame.ShowPower == 1)) return;
            if (levelValue == null || Myglobals.SelectedStory < 1 ||
                Myglobals.SelectedStory >= levelValue.Length) return;

            double ForceMax = 0;
            PowerScale2d = 1.5;
            // lvlTol is the selected story's elevation. Joints and frame ends count as on the
            // story when their Z is within tollerance of it.
            double lvlTol = levelValue[Myglobals.SelectedStory];

            if (Frame.ShowPower == 1)
            {
                {
                    int FrameNumber = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                    for (int framei = 1; framei <= FrameNumber; framei++)
                    {
                        // Hidden frames and frames whose type has its NotInVeiw flag set are
                        // skipped; a type other than 1, 2 or 3 passes these filters.
                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(framei) != 0) continue;

                        int frameType = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(framei);
                        if (frameType == 1 && Myglobals.NotInVeiwBeam != 0) continue;
                        if (frameType == 2 && Myglobals.NotInVeiwColumn != 0) continue;
                        if (frameType == 3 && Myglobals.NotInVeiwBrace != 0) continue;

                        // Frame endpoints mostly follow the plan joint stories, but columns must also accept sloped/offset
                        // ends that actually touch this story.
                        double fz1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(framei));
                        double fz2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(framei));
                        // Beams and braces need both end Z values within tollerance of the story.
                        // For columns that test is replaced, and a column counts only when
                        // ColumnPlanCut returns PlanColumnCut.EndsAtStory.
                        bool onPlan = System.Math.Abs(fz1 - lvlTol) <= tollerance && System.Math.Abs(fz2 - lvlTol) <= tollerance;
                        if (frameType == 2) onPlan = ColumnPlanCut(fz1, fz2, lvlTol, tollerance) == PlanColumnCut.EndsAtStory;
                        if (!onPlan) continue;

                        // As in the elevation scan, a point load counts only for the selected
                        // pattern and only when Frame.IncludeSpanLoad accepts its type-2 flag.
                        for (int ii = 1; ii <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPNumber(framei); ii++)
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPPattern(framei, ii) == Myglobals.SelectedLoadPatterntoShow)
                                if (Frame.IncludeSpanLoad(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPType(framei, ii) == 2))
                                {
                                    double cv = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPValue(framei, ii));
                                    if (cv > ForceMax) ForceMax = cv;
                                }

                        for (int ii = 1; ii <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDNumber(framei); ii++)
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDPattern(framei, ii) == Myglobals.SelectedLoadPatterntoShow)
                                if (Frame.IncludeSpanLoad(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDType(framei, ii) == 2))
                                {
                                    // Here the uniform part is scaled before it is added, (v × s)
                                    // + (u × s), which equals the elevation form (v + u) × s.
                                    // Example: v 2, u 3 and s 0.5 give |1 + 1.5| = 2.5.
                                    double sScale = FrameLoadDirections.DistributedDisplayScale(framei,
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(framei, ii));
                                    double unif = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDUniform(framei, ii) * sScale;
                                    double cv1 = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue1(framei, ii) * sScale + unif);
                                    double cv2 = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue2(framei, ii) * sScale + unif);
                                    double cv3 = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue3(framei, ii) * sScale + unif);
                                    double cv4 = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue4(framei, ii) * sScale + unif);
                                    if (cv1 > ForceMax) ForceMax = cv1;
                                    if (cv2 > ForceMax) ForceMax = cv2;
                                    if (cv3 > ForceMax) ForceMax = cv3;
                                    if (cv4 > ForceMax) ForceMax = cv4;
                                }
                    }
                }
            }

            if (Joint.ShowPower != 0)
            {
                int Loadtshow = Myglobals.SelectedLoadPatterntoShow;
                int jointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
                for (int jI = 1; jI <= jointCount; jI++)
                {
                    // Joints whose Z lies more than tollerance away from the story elevation are
                    // ignored.
                    if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jI) - lvlTol) > tollerance) continue;

                    // ShowPower 1 compares the absolute force and moment components of the
                    // selected pattern.
                    if (Joint.ShowPower == 1)
                    {
                        if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerX(jI, Loadtshow)) > ForceMax)
                            ForceMax = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerX(jI, Loadtshow));
                        if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerY(jI, Loadtshow)) > ForceMax)
                            ForceMax = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerY(jI, Loadtshow));
                        if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerZ(jI, Loadtshow)) > ForceMax)
                            ForceMax = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerZ(jI, Loadtshow));

                        if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentXx(jI, Loadtshow)) > ForceMax)
                            ForceMax = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentXx(jI, Loadtshow));
                        if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentYy(jI, Loadtshow)) > ForceMax)
                            ForceMax = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentYy(jI, Loadtshow));
                        if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentZz(jI, Loadtshow)) > ForceMax)
                            ForceMax = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentZz(jI, Loadtshow));
                    }
                    // ShowPower 2 compares the absolute translation and rotation components
                    // instead.
                    if (Joint.ShowPower == 2)
                    {
                        if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationX(jI, Loadtshow)) > ForceMax)
                            ForceMax = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationX(jI, Loadtshow));
                        if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationY(jI, Loadtshow)) > ForceMax)
                            ForceMax = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationY(jI, Loadtshow));
                        if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationZ(jI, Loadtshow)) > ForceMax)
                            ForceMax = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationZ(jI, Loadtshow));

                        if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationX(jI, Loadtshow)) > ForceMax)
                            ForceMax = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationX(jI, Loadtshow));
                        if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationY(jI, Loadtshow)) > ForceMax)
                            ForceMax = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationY(jI, Loadtshow));
                        if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationZ(jI, Loadtshow)) > ForceMax)
                            ForceMax = System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationZ(jI, Loadtshow));
                    }
                }
                // Displacement maxima are multiplied by 1000 before the scale is computed. With a
                // largest translation of 0.004, ForceMax becomes 4 and PowerScale2d becomes 1.5 /
                // 4 = 0.375. This also multiplies any frame load maximum already held in ForceMax.
                if (Joint.ShowPower == 2)
                    ForceMax = ForceMax * 1000;
            }
            // Load-diagram scale.
            if (ForceMax > 1.0e-12)
                PowerScale2d = PowerScale2d / ForceMax;
            else
                PowerScale2d = 1;
        }
    }
}
