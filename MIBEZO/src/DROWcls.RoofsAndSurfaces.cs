/*
 * Draws roofs, railing grips and arch-wall surfaces into the plan and elevation images, and
 * appends roof faces to the shared 3D face buffers of DROWcls. The roof entry points first call
 * AmsDraw.MakeAllSurfaceRoofs when roofs exist but no surface roofs have been built yet. Plan
 * drawing maps model coordinates to pixels as startX2d + x * Zoom2d and startY2d - y * Zoom2d, so
 * model Y points up on screen. The elevation routines keep a surface only when all of its vertices
 * lie on the plane VarA·x + VarB·y + VarC·z + VarD = 0 within ElevationTollerance, then store
 * projected coordinates for later drawing. Model collections here are indexed from 1, and Visible
 * == 0 means shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.ElevationView;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Classes.View3D;

namespace MIBEZO
{
    partial class DROWcls
    {

        /// <summary>
        /// Paints roofs that belong to the selected story in three passes over the same plan image:
        /// fills and outlines, then numbered vertex grips for selected roofs, then ridge segments.
        /// The later passes draw over the fills of earlier ones, so the order decides what stays
        /// visible.
        /// </summary>
        public void DrawRoofs2d()
        {
            // Nothing is drawn while DrawDiagram is nonzero.
            if (Myglobals.DrawDiagram != 0) return;
            // Builds surface roofs on demand when roofs exist but none have been generated yet.
            if (Roof.Number > 0 && SurfaceRoof.Number <= 0) AmsDraw.MakeAllSurfaceRoofs();
            if (Roof.Number <= 0 && SurfaceRoof.Number <= 0) return;
            // levelValue is indexed by SelectedStory. Story 0, a missing array and any index past
            // its end are rejected here, so levelValue[SelectedStory] below stays in range.
            if (levelValue == null || Myglobals.SelectedStory < 1 || Myglobals.SelectedStory >= levelValue.Length) return;

            Graphics g = PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
            Pen pen = new Pen(Color.FromArgb(90, 90, 100), 1.5f);
            Pen selPen = PlanVisualStyle.SelectionOutlinePen(2f);
            // Fill opacity grows with the transparency degree. For example, a degree of 2 gives 35
            // + 25 * 2 = 85.
            int fillAlpha = 35 + 25 * Myglobals.transparencyDegreeS;
            double storyZ = levelValue[Myglobals.SelectedStory];
            for (int r = 1; r <= Roof.Number; r++)
            {
                // Lookup failures and null entries are skipped. A nonzero Visible hides the roof.
                if (!MIBEZO.Core.Model.RoofStoreAccess.TryGet(r, out var roof) || roof == null) continue;
                if (roof.Visible != 0) continue;
                // A roof is drawn on this story when its ReferenceStory matches or its resolved
                // base level is within 0.05 of the story elevation. For example, a story at 3.00
                // accepts a base of 2.96 but not 3.06.
                bool storyOk = roof.ReferenceStory == Myglobals.SelectedStory || Math.Abs(MIBEZO.Core.Model.RoofStoreAccess.ResolveBaseLevel(roof) - storyZ) <= 0.05;
                if (!storyOk) continue;

                int n = roof.PointNumbers;
                // A polygon needs at least three vertices. Shorter roofs are skipped without
                // drawing anything.
                if (n < 3) continue;
                Point[] poly = new Point[n];
                // Roof points are 1-based and poly is 0-based, hence k - 1. Y is subtracted
                // because screen Y grows downward. For example, startY2d 500, y 2 and zoom 50 give
                // pixel 400.
                for (int k = 1; k <= n; k++)
                {
                    poly[k - 1].X = (int)(Myglobals.startX2d + roof.PointX[k] * Myglobals.Zoom2d);
                    poly[k - 1].Y = (int)(Myglobals.startY2d - roof.PointY[k] * Myglobals.Zoom2d);
                }

                using (Brush fill = new SolidBrush(Color.FromArgb(fillAlpha, 46, 160, 70)))
                {
                    g.FillPolygon(fill, poly);
                }

                // Selected values 1 and 2 both count as selected and get a gold overlay. Only 2
                // also enables the active-grip colour in the grip pass.
                if (roof.Selected == 1 || roof.Selected == 2)
                {
                    using (Brush selFill = new SolidBrush(Color.FromArgb(70, Color.Gold)))
                    {
                        g.FillPolygon(selFill, poly);
                    }
                }

                Pen usePen = (roof.Selected == 1 || roof.Selected == 2) ? selPen : pen;
                // Edges are drawn one by one, and (k + 1) % n closes the last vertex back to the
                // first. With n = 4 the edges are 0-1, 1-2, 2-3 and 3-0.
                for (int k = 0; k < n; k++)
                {
                    int kp = (k + 1) % n;
                    g.DrawLine(usePen, poly[k], poly[kp]);
                }
            }

            // Grips appear only when TahreekMaskat2d is 0, toolStripButton1 is checked and no
            // extend, trim or offset mode is active. The same conditions gate
            // DrawRailingPlanGrips.
            if (Myglobals.TahreekMaskat2d == 0 && F.toolStripButton1.Checked &&
                Myglobals.ToExtendFactor == 0 && Myglobals.ToTrimFactor == 0 && Myglobals.ToOffsetFactor == 0)
            {
                Color gripFill = PlanVisualStyle.Grip;
                Color gripActiveFill = PlanVisualStyle.GripActive;
                float hs = 5f;
                using (Pen gripEdge = new Pen(Color.Black, 1f))
                {
                    using (Font font = new Font("Tahoma", 11, FontStyle.Bold, GraphicsUnit.Pixel))
                    {
                        using (Brush textBrush = new SolidBrush(Color.FromArgb(20, 90, 40)))
                        {
                            for (int r = 1; r <= Roof.Number; r++)
                            {
                                if (!MIBEZO.Core.Model.RoofStoreAccess.TryGet(r, out var roof) || roof == null) continue;
                                if (roof.Visible != 0) continue;
                                if (roof.Selected != 1 && roof.Selected != 2) continue;
                                bool storyOk = roof.ReferenceStory == Myglobals.SelectedStory || Math.Abs(MIBEZO.Core.Model.RoofStoreAccess.ResolveBaseLevel(roof) - storyZ) <= 0.05;
                                if (!storyOk) continue;
                                int n = roof.PointNumbers;
                                if (n < 3) continue;
                                for (int k = 1; k <= n; k++)
                                {
                                    float px = (float)(Myglobals.startX2d + roof.PointX[k] * Myglobals.Zoom2d);
                                    float py = (float)(Myglobals.startY2d - roof.PointY[k] * Myglobals.Zoom2d);
                                    // A grip uses the active colour only if the roof is in
                                    // Selected state 2 and the form reports vertex k of roof r as
                                    // active.
                                    bool active = roof.Selected == 2 && F.IsRoofFootprintGripVertexActive(r, k);
                                    using (Brush hb = new SolidBrush(active ? gripActiveFill : gripFill))
                                    {
                                        g.FillEllipse(hb, px - hs, py - hs, 2f * hs, 2f * hs);
                                    }
                                    g.DrawEllipse(gripEdge, px - hs, py - hs, 2f * hs, 2f * hs);
                                    // Labels show the 1-based vertex number, placed above and to
                                    // the right of the grip.
                                    g.DrawString("(" + k + ")", font, textBrush, px + 6f, py - 14f);
                                }
                            }
                        }
                    }
                }
            }

            // Ridge segments use the same visibility and story filter, applied to their own roof
            // index s.Roof. They are always drawn with the plain pen, whatever the selection
            // state.
            foreach (var s in MIBEZO.GeometryCore.RoofOutlineSupport.TopCreaseSegments())
            {
                if (!MIBEZO.Core.Model.RoofStoreAccess.TryGet(s.Roof, out var ridgeRoof) || ridgeRoof == null) continue;
                if (ridgeRoof.Visible != 0) continue;
                if (ridgeRoof.ReferenceStory != Myglobals.SelectedStory &&
                    Math.Abs(MIBEZO.Core.Model.RoofStoreAccess.ResolveBaseLevel(ridgeRoof) - storyZ) > 0.05)
                    continue;
                g.DrawLine(pen,
                    (int)(Myglobals.startX2d + s.Ax * Myglobals.Zoom2d), (int)(Myglobals.startY2d - s.Ay * Myglobals.Zoom2d),
                    (int)(Myglobals.startX2d + s.Bx * Myglobals.Zoom2d), (int)(Myglobals.startY2d - s.By * Myglobals.Zoom2d));
            }
        }

        /// <summary>
        /// Draws circular grips on every vertex of selected, visible railings, with the same guard
        /// conditions as the roof grips. Railings need only two points because the path is drawn as
        /// a series of points, not a closed polygon. No vertex labels are drawn.
        /// </summary>
        private void DrawRailingPlanGrips()
        {
            if (Railing.Number < 1) return;
            if (Myglobals.TahreekMaskat2d != 0) return;
            if (!F.toolStripButton1.Checked) return;
            if (Myglobals.ToExtendFactor != 0 || Myglobals.ToTrimFactor != 0 || Myglobals.ToOffsetFactor != 0) return;

            Graphics g = PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
            Color gripFill = PlanVisualStyle.Grip;
            Color gripActiveFill = PlanVisualStyle.GripActive;
            float hs = 5f;
            using (Pen gripEdge = new Pen(Color.Black, 1f))
            {
                for (int r = 1; r <= Railing.Number; r++)
                {
                    if (!MIBEZO.Core.Model.RailingStoreAccess.TryGet(r, out var rail) || rail == null) continue;
                    if (rail.Visible != 0) continue;
                    if (rail.Selected != 1 && rail.Selected != 2) continue;

                    int n = rail.PointNumbers;
                    if (n < 2) continue;
                    for (int k = 1; k <= n; k++)
                    {
                        float px = (float)(Myglobals.startX2d + rail.PointX[k] * Myglobals.Zoom2d);
                        float py = (float)(Myglobals.startY2d - rail.PointY[k] * Myglobals.Zoom2d);
                        // The active colour needs Selected == 2 and the form marking vertex k of
                        // railing r as active.
                        bool active = rail.Selected == 2 && F.IsRailingPathGripVertexActive(r, k);
                        using (Brush hb = new SolidBrush(active ? gripActiveFill : gripFill))
                        {
                            g.FillEllipse(hb, px - hs, py - hs, 2f * hs, 2f * hs);
                        }
                        g.DrawEllipse(gripEdge, px - hs, py - hs, 2f * hs, 2f * hs);
                    }
                }
            }
        }

        /// <summary>
        /// Fills and outlines elevation roof surfaces that are visible, flagged InElev and of Type
        /// 8. Their Xelev/Yelev values are used directly as pixel coordinates, with no zoom or
        /// offset applied. Unlike the plan view, there is no story filter.
        /// </summary>
        public void DrawRoofsElev()
        {
            if (Myglobals.DrawDiagram != 0) return;
            if (Roof.Number > 0 && SurfaceRoof.Number <= 0) AmsDraw.MakeAllSurfaceRoofs();
            // Only the surface roof count matters here. Roofs without generated surfaces draw
            // nothing.
            if (SurfaceRoof.Number <= 0) return;

            Graphics g = ElevVisualStyle.FromElevImage(ViewRenderTargets.ElevBaseOr(F).Image);
            Pen pen = new Pen(Color.FromArgb(90, 90, 100), 1.5f);
            int fillAlpha = 35 + 25 * Myglobals.transparencyDegreeS;
            for (int s = 1; s <= SurfaceRoof.Number; s++)
            {
                if (SurfaceRoof.Visible[s] != 0 || SurfaceRoof.InElev[s] == 0) continue;
                if (SurfaceRoof.Type[s] != 8) continue;

                int n = SurfaceRoof.PointNumbers[s];
                if (n < 3) continue;
                Point[] poly = new Point[n];
                for (int k = 1; k <= n; k++)
                {
                    poly[k - 1].X = SurfaceRoof.Xelev[s, k];
                    poly[k - 1].Y = SurfaceRoof.Yelev[s, k];
                }

                using (Brush fill = new SolidBrush(Color.FromArgb(fillAlpha, 46, 160, 70)))
                {
                    g.FillPolygon(fill, poly);
                }
                for (int k = 0; k < n; k++)
                {
                    int kp = (k + 1) % n;
                    g.DrawLine(pen, poly[k], poly[kp]);
                }
            }
        }

        //3d
        public void CalculateRoofFaces3d()
        {
            if (Roof.Number > 0 && SurfaceRoof.Number <= 0) AmsDraw.MakeAllSurfaceRoofs();
            for (int s = 1; s <= SurfaceRoof.Number; s++)
            {
                if (SurfaceRoof.Visible[s] != 0) continue;
                int n = SurfaceRoof.PointNumbers[s];
                if (n < 3) continue;
                // The distance is read from the real coordinates of the surface before the face
                // slot is claimed.
                double d = CalculateDistanceRoof(s);
                FaceNumber++;
                FaceMember[FaceNumber] = s;
                int iSel = 0;
                if (MIBEZO.Core.Model.RoofStoreAccess.TryGet(SurfaceRoof.InRoof[s], out var roof) && roof != null)
                    iSel = roof.Selected;
                FaceIsSelected[FaceNumber] = iSel;
                FaceOrder[FaceNumber] = SurfaceRoof.Order[s];
                for (int k = 1; k <= n; k++)
                {
                    FaceP3D[FaceNumber, k].X = SurfaceRoof.X3d[s, k];
                    FaceP3D[FaceNumber, k].Y = SurfaceRoof.Y3d[s, k];
                }
                // Slot n + 1 repeats vertex 1 to close the ring. Each face row in FaceP3D must
                // therefore have room for n + 1 points.
                FaceP3D[FaceNumber, n + 1].X = FaceP3D[FaceNumber, 1].X;
                FaceP3D[FaceNumber, n + 1].Y = FaceP3D[FaceNumber, 1].Y;
                DistanceP0[FaceNumber] = d;
                FacePNumbers[FaceNumber] = n;
                FaceShellType[FaceNumber] = 8;
                FaceColorR[FaceNumber] = SurfaceRoof.ColorR[s];
                FaceColorG[FaceNumber] = SurfaceRoof.ColorG[s];
                FaceColorB[FaceNumber] = SurfaceRoof.ColorB[s];
                FaceTransparency[FaceNumber] = SurfaceRoof.Transparency[s];
                // Vertex depths come from the world coordinates of surface s through lambdas that
                // capture s for this call.
                View3DFaceBuffers.Shared.StampVertexDepthsFromWorld(FaceNumber, n,
                    k => SurfaceRoof.XReal[s, k], k => SurfaceRoof.YReal[s, k], k => SurfaceRoof.ZReal[s, k]);
            }
        }
        /// <summary>
        /// Returns the negated Euclidean distance from the eye to the centroid of the surface's
        /// real vertices, so farther faces get smaller values. For example, a centroid at (3,4,0)
        /// with the eye at the origin gives -5. A surface with no points returns 0.
        /// </summary>
        private double CalculateDistanceRoof(int SelectedSurface)
        {
            int n = SurfaceRoof.PointNumbers[SelectedSurface];
            if (n <= 0) return 0;
            double sumX = 0, sumY = 0, sumZ = 0;
            for (int k = 1; k <= n; k++)
            {
                sumX += SurfaceRoof.XReal[SelectedSurface, k];
                sumY += SurfaceRoof.YReal[SelectedSurface, k];
                sumZ += SurfaceRoof.ZReal[SelectedSurface, k];
            }
            double xp = sumX / n;
            double yp = sumY / n;
            double zp = sumZ / n;
            return -Math.Sqrt(Math.Pow(xp - Myglobals.EyeX, 2) + Math.Pow(yp - Myglobals.EyeY, 2) + Math.Pow(zp - Myglobals.EyeZ, 2));
        }
        /// <summary>
        /// Projects every arch-wall surface vertex into 3D view pixels. Get3DCoordinate leaves its
        /// result in AmsDraw.Xint/Yint, which are read immediately after each call. Nothing is done
        /// while NotInVeiwAW is nonzero.
        /// </summary>
        public void CalculateSurfacesPoint3d()
        {
            if (Myglobals.NotInVeiwAW == 0)
            {
                for (int s = 1; s <= SurfaceArchWall.Number; s++)
                {
                    for (int k = 1; k <= SurfaceArchWall.PointNumbers[s]; k++)
                    {
                        AmsDraw.Get3DCoordinate(SurfaceArchWall.XReal[s, k], SurfaceArchWall.YReal[s, k], SurfaceArchWall.ZReal[s, k]);
                        SurfaceArchWall.X3d[s, k] = AmsDraw.Xint;
                        SurfaceArchWall.Y3d[s, k] = AmsDraw.Yint;
                    }
                }
            }
        }
        /// <summary>
        /// For each shell arch, InElev is first reset to 0. A visible shell is set to 1 only if
        /// every vertex lies on the elevation plane, and then its float elevation coordinates are
        /// stored from getElevationPoint's Xdouble/Ydouble outputs. A visible shell with zero
        /// points passes the test and is flagged with nothing stored.
        /// </summary>
        public void CalculateSurfacesPointELEV()
        {
            if (Myglobals.NotInVeiwAW == 0)
            {
                for (int s = 1; s <= ShellArch.Number; s++)
                {
                    // Shells that cannot be fetched are skipped without touching InElev.
                    if (!MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(s, out var e)) continue;
                    e.InElev = 0;
                    if (e.Visible == 0)
                    {
                        bool allInPlain = true;
                        for (int k = 1; k <= e.PointNumbers; k++)
                        {
                            int m_in_plar_ = 0;
                            int n_in_plar_ = 0;
                            int i_in_plar_ = 0;
                            double a = VarA * e.PointXReal[k];
                            double b = VarB * e.PointYReal[k];
                            double c = VarC * e.PointZReal[k];
                            double d = a + b + c;
                            // This tests the plane equation at vertex k. For example, with VarB =
                            // 1, VarD = -5 and the other coefficients 0, the plane is y = 5, and y
                            // = 5.004 passes a tolerance of 0.01.
                            if (Math.Abs(d + VarD) <= Myglobals.ElevationTollerance) m_in_plar_ = 1;
                            // The second endpoint is the next vertex, wrapping from the last
                            // vertex back to the first. The pairs overlap, so every vertex ends up
                            // being tested.
                            if (k < e.PointNumbers)
                            {
                                a = VarA * e.PointXReal[k + 1];
                                b = VarB * e.PointYReal[k + 1];
                                c = VarC * e.PointZReal[k + 1];
                            }
                            else
                            {
                                a = VarA * e.PointXReal[1];
                                b = VarB * e.PointYReal[1];
                                c = VarC * e.PointZReal[1];
                            }
                            d = a + b + c;
                            if (Math.Abs(d + VarD) <= Myglobals.ElevationTollerance) n_in_plar_ = 1;
                            // Both endpoints must be on the plane. The first edge that fails stops
                            // the loop and leaves InElev at 0.
                            if ((m_in_plar_ == 1) & (n_in_plar_ == 1)) i_in_plar_ = 1;
                            if (i_in_plar_ == 0)
                            {
                                allInPlain = false;
                                break;
                            }
                        }
                        if (!allInPlain) continue;
                        e.InElev = 1;
                        for (int k = 1; k <= e.PointNumbers; k++)
                        {
                            double X2 = e.PointXReal[k];
                            double Y2 = e.PointYReal[k];
                            double Z2 = e.PointZReal[k];
                            AmsDraw.getElevationPoint(X2, Y2, Z2);
                            e.PointXelev[k] = (float)AmsDraw.Xdouble;
                            e.PointYelev[k] = (float)AmsDraw.Ydouble;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same all-vertices-on-plane test to Type 20 arch-wall surfaces. Projected
        /// coordinates are stored as integers in Xelev/Yelev, and every surface's InElev is reset
        /// first.
        /// </summary>
        public void CalculateSurfacesPointELEV0()
        {
            for (int s = 1; s <= SurfaceArchWall.Number; s++)
            {
                SurfaceArchWall.InElev[s] = 0;
                if (SurfaceArchWall.Visible[s] == 0 && SurfaceArchWall.Type[s] == 20)
                {
                    bool allInPlain = true;
                    for (int k = 1; k <= SurfaceArchWall.PointNumbers[s]; k++)
                    {
                        int m_in_plar_ = 0;
                        int n_in_plar_ = 0;
                        int i_in_plar_ = 0;
                        double a = VarA * SurfaceArchWall.XReal[s, k];
                        double b = VarB * SurfaceArchWall.YReal[s, k];
                        double c = VarC * SurfaceArchWall.ZReal[s, k];
                        double d = a + b + c;
                        if (Math.Abs(d + VarD) <= Myglobals.ElevationTollerance) m_in_plar_ = 1;
                        if (k < SurfaceArchWall.PointNumbers[s])
                        {
                            a = VarA * SurfaceArchWall.XReal[s, k + 1];
                            b = VarB * SurfaceArchWall.YReal[s, k + 1];
                            c = VarC * SurfaceArchWall.ZReal[s, k + 1];
                        }
                        else
                        {
                            a = VarA * SurfaceArchWall.XReal[s, 1];
                            b = VarB * SurfaceArchWall.YReal[s, 1];
                            c = VarC * SurfaceArchWall.ZReal[s, 1];
                        }
                        d = a + b + c;
                        if (Math.Abs(d + VarD) <= Myglobals.ElevationTollerance) n_in_plar_ = 1;
                        if ((m_in_plar_ == 1) & (n_in_plar_ == 1)) i_in_plar_ = 1;
                        if (i_in_plar_ == 0)
                        {
                            allInPlain = false;
                            break;
                        }
                    }
                    if (!allInPlain) continue;
                    SurfaceArchWall.InElev[s] = 1;
                    for (int k = 1; k <= SurfaceArchWall.PointNumbers[s]; k++)
                    {
                        double X2 = SurfaceArchWall.XReal[s, k];
                        double Y2 = SurfaceArchWall.YReal[s, k];
                        double Z2 = SurfaceArchWall.ZReal[s, k];
                        AmsDraw.getElevationPoint(X2, Y2, Z2);
                        // The int cast truncates toward zero. For example, 12.9 becomes 12 and
                        // -12.9 becomes -12.
                        SurfaceArchWall.Xelev[s, k] = (int)AmsDraw.Xdouble;
                        SurfaceArchWall.Yelev[s, k] = (int)AmsDraw.Ydouble;
                    }
                }
            }
        }
        /// <summary>
        /// Draws Type 10 arch-wall surfaces whose first vertex sits at the selected story level,
        /// then opening symbols, then endpoint crosses for selected shells. It returns at once when
        /// diagram graphics are suppressed, NotInVeiwAW is set or a diagram is being drawn.
        /// </summary>
        public void DrawSurfaces2d()
        {
            if (ArchOpeningSupport.SuppressArchGraphicsForDiagrams()) return;
            if (Myglobals.NotInVeiwAW == 0)
            {
                if (Myglobals.DrawDiagram == 0)
                {
                    // With corner merging on and TahreekMaskat2d at 0, drawing is handed to
                    // DrawSurfaces2dMergedCorners and nothing below runs.
                    if (Myglobals.MergeArchWallCorners == 1 && Myglobals.TahreekMaskat2d == 0)
                    {
                        DrawSurfaces2dMergedCorners();
                        return;
                    }

                    Graphics g = PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
                    Pen pen = new Pen(PlanVisualStyle.ArchWallEdge, 1f);
                    Pen redPen = new Pen(Color.Brown, 2.0F);

                    int X1 = 0;
                    int Y1 = 0;
                    int X2 = 0;
                    int Y2 = 0;
                    int iGroup = 0;
                    // Wall fill alpha is 10 + 30 * degree. For example, degree 1 gives 40.
                    int painttrans = 10 + 30 * Myglobals.transparencyDegreeS;
                    // Every shell's In2d is cleared first, so only shells drawn in this pass are
                    // marked for the selected story. The cross pass at the end relies on this
                    // mark.
                    for (int i = 1; i <= ShellArch.Number; i++) MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).In2d = 0;
                    for (int s = 1; s <= SurfaceArchWall.Number; s++)
                    {
                        // The first vertex Z must be within tollerance of the story elevation.
                        if (SurfaceArchWall.Visible[s] == 0 && SurfaceArchWall.Type[s] == 10 && Math.Abs(SurfaceArchWall.ZReal[s, 1] - levelValue[Myglobals.SelectedStory]) <= tollerance)
                        {
                            int iAW2 = SurfaceArchWall.InShellArch[s];
                            bool belowStory = false;
                            // The surface is skipped when any vertex of its shell lies below the
                            // story after rounding both values to RoundingL digits. For example,
                            // with RoundingL 2, 2.999 rounds to 3.00 and is not below a 3.00
                            // story.
                            for (int k = 1; k <= MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(iAW2).PointNumbers; k++)
                            {
                                if (Math.Round(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(iAW2).PointZReal[k], Myglobals.RoundingL) < Math.Round(levelValue[Myglobals.SelectedStory], Myglobals.RoundingL))
                                {
                                    belowStory = true;
                                    break;
                                }
                            }
                            if (belowStory) continue;

                            // Marks the shell as drawn on this story and caches plan pixels for
                            // its first two points. Convert.ToInt32 rounds to the nearest integer,
                            // with halves going to even. The endpoint crosses below read these
                            // cached values.
                            MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(iAW2).In2d = Myglobals.SelectedStory;
                            MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(iAW2).PointX2d[1] = Myglobals.startX2d + Convert.ToInt32(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(iAW2).PointXReal[1] * Myglobals.Zoom2d);
                            MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(iAW2).PointY2d[1] = Myglobals.startY2d - Convert.ToInt32(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(iAW2).PointYReal[1] * Myglobals.Zoom2d);
                            MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(iAW2).PointX2d[2] = Myglobals.startX2d + Convert.ToInt32(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(iAW2).PointXReal[2] * Myglobals.Zoom2d);
                            MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(iAW2).PointY2d[2] = Myglobals.startY2d - Convert.ToInt32(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(iAW2).PointYReal[2] * Myglobals.Zoom2d);

                            // The array has n + 2 slots. Index 0 and index n + 1 both copy point
                            // 1, so the whole array forms a closed ring that FillPolygon and the
                            // visibility test receive.
                            Point[] pointsL = new Point[SurfaceArchWall.PointNumbers[s] + 2];

                            for (int k = 1; k <= SurfaceArchWall.PointNumbers[s]; k++)
                            {
                                pointsL[k].X = SurfaceArchWall.X2d[s, k];
                                pointsL[k].Y = SurfaceArchWall.Y2d[s, k];
                            }
                            pointsL[SurfaceArchWall.PointNumbers[s] + 1].X = pointsL[1].X;
                            pointsL[SurfaceArchWall.PointNumbers[s] + 1].Y = pointsL[1].Y;
                            pointsL[0] = pointsL[1];
                            // Surfaces whose screen bounding box falls outside the plan viewport
                            // are skipped before filling.
                            if (!PlanViewportBounds.PointsAabbVisible(pointsL, SurfaceArchWall.PointNumbers[s])) continue;

                            {
                                int colR = SurfaceArchWall.ColorR[s];
                                int colG = SurfaceArchWall.ColorG[s];
                                int colB = SurfaceArchWall.ColorB[s];
                                // With colour-by-groups on and the shell in at least one group,
                                // the colour of its first group replaces the surface colour. Both
                                // branches fill with the same alpha.
                                if ((MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(iAW2).GroupInCount > 0) & (Myglobals.ColorbyGroups == 1))
                                {
                                    iGroup = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(iAW2).GroupIn[1];
                                    colR = GroupsElements.ColorR[iGroup];
                                    colG = GroupsElements.ColorG[iGroup];
                                    colB = GroupsElements.ColorB[iGroup];
                                    using (Brush cellBrush = new SolidBrush(Color.FromArgb(painttrans, (byte)colR, (byte)colG, (byte)colB)))
                                    {
                                        g.FillPolygon(cellBrush, pointsL);
                                    }
                                }

                                else
                                {
                                    using (Brush cellBrush = new SolidBrush(Color.FromArgb(painttrans, (byte)colR, (byte)colG, (byte)colB)))
                                    {
                                        g.FillPolygon(cellBrush, pointsL);
                                    }
                                }
                            }
                            // Selected surfaces get the selection outline pen, and the rest get
                            // the plain arch-wall edge pen.
                            if (SurfaceArchWall.Selected[s] == 1)
                            {
                                pen = PlanVisualStyle.SelectionOutlinePen(2f);
                            }
                            else
                            {
                                pen = new Pen(PlanVisualStyle.ArchWallEdge, 1f);
                            }

                            // Outline edges run vertex to vertex, with the last vertex joined back
                            // to the first.
                            for (int k = 1; k <= SurfaceArchWall.PointNumbers[s]; k++)

                            {
                                X1 = SurfaceArchWall.X2d[s, k];
                                Y1 = SurfaceArchWall.Y2d[s, k];
                                if (k != SurfaceArchWall.PointNumbers[s])
                                {
                                    X2 = SurfaceArchWall.X2d[s, k + 1];
                                    Y2 = SurfaceArchWall.Y2d[s, k + 1];
                                }
                                else
                                {
                                    X2 = SurfaceArchWall.X2d[s, 1];
                                    Y2 = SurfaceArchWall.Y2d[s, 1];
                                }
                                g.DrawLine(pen, X1, Y1, X2, Y2);
                            }

                         
                        }
                    }

                    // Opening symbols for the story elevation are drawn after the wall fills, so
                    // they appear on top of them.
                    ArchOpeningSupport.DrawPlanSymbols(g, levelValue[Myglobals.SelectedStory]);

                    // When toolStripButton59 is checked and TahreekMaskat2d is 0, a brown 10-pixel
                    // X marks each selected endpoint (1 or 2) of visible shells marked for this
                    // story. Each X uses the PointX2d/PointY2d values cached above.
                    if (Myglobals.TahreekMaskat2d == 0 & F.toolStripButton59.Checked)
                    {
                        for (int AW = 1; AW <= ShellArch.Number; AW++)
                        {
                            if ((MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(AW).Visible == 0) & (MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(AW).In2d == Myglobals.SelectedStory))
                            {
                                for (int k = 1; k <= 2; k++)
                                {
                                    if (MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(AW).PointSelected[k] == 1)
                                    {
                                        X1 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(AW).PointX2d[k] - 5;
                                        Y1 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(AW).PointY2d[k] - 5;
                                        X2 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(AW).PointX2d[k] + 5;
                                        Y2 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(AW).PointY2d[k] + 5;
                                        g.DrawLine(redPen, X1, Y1, X2, Y2);
                                        X1 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(AW).PointX2d[k] + 5;
                                        Y1 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(AW).PointY2d[k] - 5;
                                        X2 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(AW).PointX2d[k] - 5;
                                        Y2 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(AW).PointY2d[k] + 5;
                                        g.DrawLine(redPen, X1, Y1, X2, Y2);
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
