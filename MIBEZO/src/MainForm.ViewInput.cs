/*
 * Turns mouse input on the plan, elevation and 3D viewports into panning, wheel zoom, draw-tool
 * clicks and selection, and shows the pointer's model coordinates in three labels. All three views
 * share one set of pan and rubber-band fields. A press either starts a pan, is taken by a tool or
 * grip, or arms a band. Moves shift the view origin held in Myglobals or stretch the band. A
 * release ends the pan, or turns the band into a point pick or a window or crossing selection.
 * Plan and elevation picking use a ScreenProjector that maps model points to pixels and drops
 * those off the view's plane, while the 3D tab loads GL matrices so that GlPick rays line up with
 * its picture. After any selection the selected list is refilled, the view is re-rendered and the
 * authoring views are refreshed, in that order.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.View3D;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Mouse input of the hosted plan, elevation and 3D viewports: coordinates in the status
    /// strip, wheel zoom about the pointer, pan with the middle button, and in plan the pick /
    /// window / crossing selection of joints and frames of the shown story.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>
        /// Plan and elevation use only the sign of the wheel delta, so every wheel event multiplies
        /// or divides the zoom by exactly this step: 1.0 → 1.2 → 1.44, or 1.0 → 0.833.
        /// </summary>
        const double WheelZoomStep = 1.2;
        /// <summary>
        /// Pixel radius shared by point picks, the shell edge test and joint snapping; the tests
        /// use &lt;=, so a joint exactly 6 px away still counts.
        /// </summary>
        const int PickTolerancePx = 6;
        /// <summary>Degrees the 3D tab turns a pixel of Shift + middle drag, about the Rendered 3D View's rate.</summary>
        const double OrbitDegPerPixel = 0.4;

        /// <summary>
        /// Pointer position at the previous pan or orbit move; each move applies only the delta
        /// since this point and then stores the new one.
        /// </summary>
        Point panLast;
        /// <summary>
        /// One flag for all three views: BeginPan sets it and EndPan clears it, so only one view
        /// pans at a time.
        /// </summary>
        bool panning;
        /// <summary>
        /// Set by a left press that no tool took; a release with this flag set becomes a pick or a
        /// rectangle selection. It is shared by the views, so rubberBox records which control owns
        /// the band.
        /// </summary>
        bool rubberBandPending;
        /// <summary>
        /// Client pixels of rubberBox; the start stays fixed while the end follows the pointer.
        /// </summary>
        Point rubberStart, rubberEnd;
        /// <summary>
        /// Control the selection band or the tool rubber line belongs to; the paint methods draw
        /// only when their sender is this exact control.
        /// </summary>
        PictureBox rubberBox;

        // ---- Plan ----

        public void DocumentView_PlanMouseDown(object sender, MouseEventArgs e)
        {
            // The middle button always pans, before any tool or grip sees the press.
            if (e.Button == MouseButtons.Middle)
            {
                // 1 marks the plan, so only the plan's pan flag in Myglobals is raised.
                BeginPan(e, 1);
                return;
            }
            // A left press goes to the underlay first, then to the draw tools; whichever takes it
            // ends the handler, so no band is armed.
            if (e.Button == MouseButtons.Left && (PlanUnderlayMouseDown(e) || PlanToolMouse(sender, e, true)))
                return;
            // A right click ends the clicked path of a stair, railing or polyline; the render
            // shows the result.
            if (e.Button == MouseButtons.Right && PlanToolFinish())
            {
                new DROWcls().Render2d();
                return;
            }
            // The slab opening grip is tried only when Myglobals.drowclick is 0. It gets world
            // coordinates for the hit and pixels for the grip size.
            if (e.Button == MouseButtons.Left && Myglobals.drowclick == 0
                && GlSlabOpeningGrip.TryHandlePlanDown(GraphicCurveMath.PlanToWorldX(e.X), GraphicCurveMath.PlanToWorldY(e.Y), CurrentPlanLevel(), e.X, e.Y))
                return;
            // Arch elements get the press next, also only when drowclick is 0.
            if (Myglobals.drowclick == 0 && PlanArchMouseDown(sender, e))
                return;
            // Nothing took the press: a band is armed. A release without a real drag still picks
            // the element under the pointer.
            if (e.Button == MouseButtons.Left && Myglobals.drowclick == 0)
            {
                rubberBandPending = true;
                // Start and end are equal, so a plain click classifies as Mode.None.
                rubberStart = rubberEnd = e.Location;
                rubberBox = sender as PictureBox;
            }
        }

        public void DocumentView_PlanMouseMove(object sender, MouseEventArgs e)
        {
            // The coordinates update first, so they stay live during pans and tool moves.
            ShowCursorCoordinates(GraphicCurveMath.PlanToWorldX(e.X), GraphicCurveMath.PlanToWorldY(e.Y), CurrentPlanLevel());
            if (panning)
            {
                // Panning shifts the screen origin by the pixel delta. With the origin at 100 and
                // the pointer moving from 50 to 70, the origin becomes 120 and the drawing moves
                // 20 px with the pointer.
                Myglobals.startX2d = (int)Math.Round(Myglobals.startX2d + (double)(e.X - panLast.X));
                Myglobals.startY2d = (int)Math.Round(Myglobals.startY2d + (double)(e.Y - panLast.Y));
                // Storing the position makes the next delta relative to this move, not to the
                // press.
                panLast = e.Location;
                new DROWcls().Render2d();
                return;
            }
            // Order matters here: an active underlay placement, underlay drag or calibration takes
            // the move before the tools and the band.
            if (PlanUnderlayPlace.Active)
            {
                PlanUnderlayPlace.Move(e.X, e.Y);
                new DROWcls().Render2d();
                return;
            }
            if (PlanUnderlayDragMove(e))
                return;
            if (PlanUnderlayCalibrator.Active)
            {
                // The calibrator cursor lives on the overlay, so an invalidate is enough and no
                // full render is needed.
                PlanUnderlayCalibrator.SetCursor(GraphicCurveMath.PlanToWorldX(e.X), GraphicCurveMath.PlanToWorldY(e.Y));
                (sender as Control)?.Invalidate();
                return;
            }
            // The link and cable tip follows every move that is not a pan or an underlay action;
            // true marks the plan.
            UpdateLinkCableTip(sender, e.X, e.Y, true);
            // With down false the tools only update their hover point.
            if (PlanToolMouse(sender, e, false))
                return;
            // A grip drag moves the opening and needs a full render, since the opening is part of
            // the drawn model.
            if (GlSlabOpeningGrip.TryUpdatePlanDrag(GraphicCurveMath.PlanToWorldX(e.X), GraphicCurveMath.PlanToWorldY(e.Y), CurrentPlanLevel(), e.X, e.Y))
            {
                new DROWcls().Render2d();
                return;
            }
            // The band is shown only after Classify sees more than a click-sized drag, so small
            // jitter still ends as a point pick.
            if (rubberBandPending)
            {
                rubberEnd = e.Location;
                bool band = PlanSelectionRect.Classify(rubberStart.X, rubberStart.Y, rubberEnd.X, rubberEnd.Y) != PlanSelectionRect.Mode.None;
                // This flag gates PaintRubberBand, so a band too small to count is never drawn.
                DocumentSelectionRubberBandActive = band;
                if (band) (sender as Control)?.Invalidate();
            }
        }

        public void DocumentView_PlanMouseUp(object sender, MouseEventArgs e)
        {
            // Release order follows the press: pan first, then underlay drag, then grip drag, and
            // only then the band.
            if (panning)
            {
                EndPan();
                return;
            }
            if (PlanUnderlayDragEnd())
                return;
            if (GlSlabOpeningGrip.IsPlanDragging)
            {
                GlSlabOpeningGrip.TryFinishPlanDrag();
                new DROWcls().Render2d();
                return;
            }
            // No band was armed when the press went to a tool, grip or arch element, so nothing is
            // picked.
            if (!rubberBandPending) return;
            rubberBandPending = false;
            rubberEnd = e.Location;
            // Mode.None picks at the release point; Window or Crossing selects by the rectangle.
            var mode = PlanSelectionRect.Classify(rubberStart.X, rubberStart.Y, rubberEnd.X, rubberEnd.Y);
            // Shift or Ctrl makes the action additive: a pick toggles the element under the
            // pointer, and a rectangle adds to the current selection.
            bool additive = (ModifierKeys & Keys.Shift) == Keys.Shift || (ModifierKeys & Keys.Control) == Keys.Control;
            if (mode == PlanSelectionRect.Mode.None)
                PickInView(PlanProjector(), e.X, e.Y, additive, true);
            else
                SelectInViewRect(PlanProjector(), mode, additive, true);
            // The flag is cleared and the control repainted so that the band disappears.
            DocumentSelectionRubberBandActive = false;
            (sender as Control)?.Invalidate();
            // The selected list is filled before the render, and the other authoring views are
            // refreshed last.
            FillSellectedList();
            new DROWcls().Render2d();
            DocumentViewService.RefreshAuthoringViewsAfterGlSelection();
        }

        public void DocumentView_PlanMouseClick(object sender, MouseEventArgs e)
        {
            // Picking is done on mouse-up, which also sees drags.
        }

        public void DocumentView_PlanMouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Only a middle double click acts: it recenters the plan (0) and renders.
            if (e.Button != MouseButtons.Middle) return;
            MakeViewAtCenter(0);
            new DROWcls().Render2d();
        }

        /// <summary>
        /// Zooms about the pointer. With startX2d = 100, zoom 2 and e.X = 300, the world x is 100;
        /// at zoom 2.4 the origin becomes 300 − 240 = 60, and 60 + 100 · 2.4 = 300 again.
        /// </summary>
        public void DocumentView_PlanMouseWheel(PictureBox box, MouseEventArgs e)
        {
            double factor = e.Delta > 0 ? WheelZoomStep : 1.0 / WheelZoomStep;
            double old = Myglobals.Zoom2d;
            // A zoom of 0 or less would divide by zero below, so the wheel is ignored.
            if (old <= 1e-12) return;
            double wx = (e.X - Myglobals.startX2d) / old;
            // Screen y grows downward while world y grows upward, hence startY − e.Y. With
            // startY2d = 500, e.Y = 300 and zoom 2, wy = 100.
            double wy = (Myglobals.startY2d - e.Y) / old;
            double zoom = old * factor;
            Myglobals.Zoom2d = zoom;
            // The world point under the pointer stays under it.
            Myglobals.startX2d = (int)Math.Round(e.X - wx * zoom);
            // Continuing the example at zoom 2.4: startY2d = 300 + 240 = 540, and 540 − 100 · 2.4
            // = 300. Rounding to whole pixels can shift the point by up to half a pixel per step.
            Myglobals.startY2d = (int)Math.Round(e.Y + wy * zoom);
            new DROWcls().Render2d();
        }

        public void DocumentView_PlanMouseLeave(object sender, EventArgs e)
        {
            // Leaving the viewport hides the X, Y and Z labels.
            HideCursorCoordinates();
        }

        public void DocumentView_PlanPaint(object sender, PaintEventArgs e)
        {
            // Paint order sets the stacking: tool rubber line, link and cable bands, selection
            // band, calibration marker, opening grip, then the opening preview on top.
            PaintPlanToolRubber(sender, e.Graphics);
            PaintLinkCableRubberBands(e.Graphics, true);
            PaintRubberBand(sender, e.Graphics);
            PlanUnderlayCalibrator.PaintMarker(e.Graphics);
            GlSlabOpeningGrip.DrawPlan(e.Graphics);
            GlSlabOpeningPlace.DrawPlanOverlay(e.Graphics);
        }

        /// <summary>Repaints the overlay of the active plan view (rubber band, previews).</summary>
        public void DocumentView_RefreshPlanOverlay()
        {
            // PlanOverlayOr may give null, and then nothing is invalidated.
            ViewRenderTargets.PlanOverlayOr(this)?.Invalidate();
        }

        /// <summary>Repaints the plan overlay (the classic name of the same refresh).</summary>
        public void pictureBox3Draw()
        {
            // Kept as a second entry point to the same overlay refresh.
            DocumentView_RefreshPlanOverlay();
        }

        /// <summary>Keeps the plan pointer in step with the world hover point of the live GL draw.</summary>
        public void SyncPlanPointerFromWorldHover()
        {
            double x, y, z;
            // Without a GL hover point the labels and rubberBox keep their values.
            if (!TryGetActiveGlHover(out x, out y, out z)) return;
            ShowCursorCoordinates(x, y, z);
            // The rubber line of the GL draw is painted on the active plan overlay as well.
            rubberBox = ViewRenderTargets.PlanOverlayOr(this);
        }

        // ---- Elevation ----

        public void DocumentView_ElevMouseDown(object sender, MouseEventArgs e)
        {
            // 2 marks the elevation in BeginPan.
            if (e.Button == MouseButtons.Middle)
            {
                BeginPan(e, 2);
                return;
            }
            // A left press goes to transform editing first, then to the elevation mode clicks;
            // either one ends the handler.
            if (e.Button == MouseButtons.Left && (EditTransformElevClick(e.X, e.Y) || ElevModeClick(e.X, e.Y)))
                return;
            // Unlike the plan, a band is armed only when no GL draw tool is active.
            if (e.Button == MouseButtons.Left && Myglobals.drowclick == 0 && glDrawTool == GlDrawTool.None)
            {
                rubberBandPending = true;
                rubberStart = rubberEnd = e.Location;
                rubberBox = sender as PictureBox;
            }
        }

        public void DocumentView_ElevMouseMove(object sender, MouseEventArgs e)
        {
            // Any exception while converting the pointer hides the labels instead of leaving the
            // mouse handler.
            try
            {
                // At zero zoom no conversion is tried and the labels keep their last values.
                if (Myglobals.Zoomelev > 1e-12)
                {
                    // The conversion leaves its result in AmsDraw.Xdouble, Ydouble and Zdouble,
                    // which are read straight after.
                    AmsDraw.getRealFromElevationPoint(e.X, e.Y);
                    ShowCursorCoordinates(AmsDraw.Xdouble, AmsDraw.Ydouble, AmsDraw.Zdouble);
                }
            }
            catch { HideCursorCoordinates(); }
            // Transform hover runs on every move, even during a pan.
            EditTransformElevHover(e.X, e.Y);
            if (panning)
            {
                // Same origin shift as the plan pan, on the elevation's origin.
                Myglobals.startXelev = (int)Math.Round(Myglobals.startXelev + (double)(e.X - panLast.X));
                Myglobals.startYelev = (int)Math.Round(Myglobals.startYelev + (double)(e.Y - panLast.Y));
                panLast = e.Location;
                new DROWcls().Renderelev();
                return;
            }
            // false marks the elevation for the link and cable tip.
            UpdateLinkCableTip(sender, e.X, e.Y, false);
            // The band handling matches the plan.
            if (rubberBandPending)
            {
                rubberEnd = e.Location;
                bool band = PlanSelectionRect.Classify(rubberStart.X, rubberStart.Y, rubberEnd.X, rubberEnd.Y) != PlanSelectionRect.Mode.None;
                DocumentSelectionRubberBandActive = band;
                if (band) (sender as Control)?.Invalidate();
            }
        }

        public void DocumentView_ElevMouseUp(object sender, MouseEventArgs e)
        {
            // Same release order as the plan, without underlay or grip steps.
            if (panning)
            {
                EndPan();
                return;
            }
            if (!rubberBandPending) return;
            rubberBandPending = false;
            rubberEnd = e.Location;
            var mode = PlanSelectionRect.Classify(rubberStart.X, rubberStart.Y, rubberEnd.X, rubberEnd.Y);
            bool additive = (ModifierKeys & Keys.Shift) == Keys.Shift || (ModifierKeys & Keys.Control) == Keys.Control;
            // The projector is null when the shown grid line is missing. The pick or rectangle
            // then returns without touching the selection, but the list fill and render still run.
            var project = ElevProjector();
            if (mode == PlanSelectionRect.Mode.None)
                PickInView(project, e.X, e.Y, additive, false);
            else
                SelectInViewRect(project, mode, additive, false);
            DocumentSelectionRubberBandActive = false;
            (sender as Control)?.Invalidate();
            FillSellectedList();
            new DROWcls().Renderelev();
            DocumentViewService.RefreshAuthoringViewsAfterGlSelection();
        }

        public void DocumentView_ElevMouseClick(object sender, MouseEventArgs e)
        {
        }

        public void DocumentView_ElevMouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A middle double click recenters the elevation (1).
            if (e.Button != MouseButtons.Middle) return;
            MakeViewAtCenter(1);
            new DROWcls().Renderelev();
        }

        /// <summary>
        /// Same zoom-about-pointer math as the plan, applied to the elevation's zoom and origin.
        /// </summary>
        public void DocumentView_ElevMouseWheel(PictureBox box, MouseEventArgs e)
        {
            double factor = e.Delta > 0 ? WheelZoomStep : 1.0 / WheelZoomStep;
            double old = Myglobals.Zoomelev;
            if (old <= 1e-12) return;
            double wx = (e.X - Myglobals.startXelev) / old;
            double wy = (Myglobals.startYelev - e.Y) / old;
            double zoom = old * factor;
            Myglobals.Zoomelev = zoom;
            Myglobals.startXelev = (int)Math.Round(e.X - wx * zoom);
            Myglobals.startYelev = (int)Math.Round(e.Y + wy * zoom);
            new DROWcls().Renderelev();
        }

        public void DocumentView_ElevMouseLeave(object sender, EventArgs e)
        {
            HideCursorCoordinates();
        }

        public void DocumentView_ElevPaint(object sender, PaintEventArgs e)
        {
            // The selection band is drawn under the link and cable rubber lines.
            PaintRubberBand(sender, e.Graphics);
            PaintLinkCableRubberBands(e.Graphics, false);
        }

        /// <summary>Repaints the overlay of the active elevation view.</summary>
        public void DocumentView_RefreshElevOverlay()
        {
            ViewRenderTargets.ElevOverlayOr(this)?.Invalidate();
        }

        // ---- 3D ----

        public void DocumentView_View3DMouseDown(object sender, MouseEventArgs e)
        {
            // An active zoom window takes every 3D event first: phase 0 for a press, 1 for a move,
            // 2 for a release.
            if (View3DZoomWindowMouse(sender, e, 0)) return;
            // A left press on the view cube never starts a band or reaches a tool.
            if (e.Button == MouseButtons.Left && View3DCubeClick((Control)sender, e)) return;
            // Shift + middle drag turns the view about its pivot; a plain middle drag pans.
            if (e.Button == MouseButtons.Middle)
            {
                // 3 raises the 3D pan flag. Rotate3DVeiw = 1 makes the move handler orbit instead
                // of pan until EndPan clears it.
                BeginPan(e, 3);
                if ((ModifierKeys & Keys.Shift) == Keys.Shift) Myglobals.Rotate3DVeiw = 1;
            }
            // The tab takes no keys, so a right click ends a railing (as in the Rendered 3D View)
            // or a stair (there by Escape) from the clicked points.
            else if (e.Button == MouseButtons.Right && (GlRailingDraw.TryFinishOrCancelOnRightClick() || GlStairDraw.TryFinishOrCancelOnEscape()))
                new DROWcls().Render3d();
            else if (e.Button == MouseButtons.Left && !View3DToolMouse(sender, e, true))
            {
                rubberBandPending = true;
                rubberStart = rubberEnd = e.Location;
                rubberBox = sender as PictureBox;
            }
        }

        public void DocumentView_View3DMouseMove(object sender, MouseEventArgs e)
        {
            // Zoom window moves take priority over hover, pan and orbit.
            if (View3DZoomWindowMouse(sender, e, 1)) return;
            if (!panning)
            {
                var box = (Control)sender;
                // Math.Max(1, …) keeps the cube layout away from a zero-sized client area, such as
                // a minimized window.
                if (View3DViewCube.UpdateHover(e.X, e.Y, Math.Max(1, box.ClientSize.Width), Math.Max(1, box.ClientSize.Height)))
                    RefreshView3dCubeOverlay();
                // While a band is armed, tool hover is skipped. The 3D paint draws only the zoom
                // window, so the band is not drawn here, only tracked.
                if (rubberBandPending) rubberEnd = e.Location;
                else View3DToolMouse(sender, e, false);
                return;
            }
            // Orbit: yaw turns with horizontal movement and pitch against vertical movement, 0.4°
            // per pixel from Myglobals.valDX and valDY. Pitch is clamped to 0–180, so a 50 px drag
            // to the right adds 20° of yaw.
            if (Myglobals.Rotate3DVeiw == 1)
                View3DOrbitCamera.ApplyAngles(Myglobals.valDX + (e.X - panLast.X) * OrbitDegPerPixel,
                    Math.Max(0, Math.Min(180, Myglobals.valDY - (e.Y - panLast.Y) * OrbitDegPerPixel)));
            else
            {
                // A plain middle drag shifts the 3D origin by the pixel delta.
                Myglobals.startX3d = (int)Math.Round(Myglobals.startX3d + (double)(e.X - panLast.X));
                Myglobals.startY3d = (int)Math.Round(Myglobals.startY3d + (double)(e.Y - panLast.Y));
            }
            // Both orbit and pan use the delta since this stored point.
            panLast = e.Location;
            new DROWcls().Render3d();
        }

        /// <summary>
        /// A left press on the view cube of the 3D tab: its rebuild button rebuilds the model's
        /// meshes, a face, an edge or a corner turns the view to it, as in the Rendered 3D View;
        /// false when the press is not on the cube.
        /// </summary>
        bool View3DCubeClick(Control box, MouseEventArgs e)
        {
            // Sizes are clamped to at least 1, as in the hover test, so the cube bounds match the
            // ones drawn.
            int vw = Math.Max(1, box.ClientSize.Width), vh = Math.Max(1, box.ClientSize.Height);
            Rectangle cube = View3DViewCube.GetBounds(vw, vh);
            // false lets the caller go on to pan, tool or band handling.
            if (!cube.Contains(e.X, e.Y)) return false;
            // The rebuild button lies inside the cube bounds, so it is tested before the faces.
            if (View3DViewCube.GetRebuildRect(cube).Contains(e.X, e.Y))
                View3DViewCube.RequestEmergencyModelRebuild();
            else if (View3DViewCube.TryResolveClick(e.X, e.Y, vw, vh, Myglobals.valDX, Myglobals.valDY, out double yaw, out double pitch, out _))
                View3DCubeTransition.AnimateToAngles(yaw, pitch);
            // true even when no face resolved, so any press inside the cube bounds is used up.
            return true;
        }

        public void DocumentView_View3DMouseUp(object sender, MouseEventArgs e)
        {
            if (View3DZoomWindowMouse(sender, e, 2)) return;
            // The handler does not return after a pan: a middle press never arms a band, so the
            // next check returns.
            if (panning) EndPan();
            if (!rubberBandPending) return;
            rubberBandPending = false;
            // A click picks as in the Rendered 3D View; a drag selects by window or crossing.
            var box = (Control)sender;
            int vw = Math.Max(1, box.ClientSize.Width), vh = Math.Max(1, box.ClientSize.Height);
            bool additive = (ModifierKeys & Keys.Shift) == Keys.Shift || (ModifierKeys & Keys.Control) == Keys.Control;
            // GlPick reads the current GL matrices, so they must be loaded for this tab before the
            // rectangle or ray test.
            Load3DTabPickMatrices(vw, vh);
            GlPick.Hit hit;
            // The release point is used directly, since rubberEnd only follows moves and may lag
            // the release.
            if (PlanSelectionRect.Classify(rubberStart.X, rubberStart.Y, e.X, e.Y) != PlanSelectionRect.Mode.None)
                GlPick.SelectInScreenRect(rubberStart.X, rubberStart.Y, e.X, e.Y, additive);
            else if (GlPick.TryHit(e.X, e.Y, vw, vh, out hit))
                GlSelection.ApplyHit(hit, additive);
            else if (!additive)
                GlSelection.ClearAll();
            FillSellectedList();
            new DROWcls().Render3d();
            DocumentViewService.RefreshAuthoringViewsAfterGlSelection();
        }

        /// <summary>
        /// Hands a left click (down) or a move in the 3D tab on to the active 3D tool, the same
        /// tools the Rendered 3D View serves; false when none is active.
        /// </summary>
        bool View3DToolMouse(object sender, MouseEventArgs e, bool down)
        {
            // The first active mode in this chain wins, so the order is the priority when more
            // than one mode reports itself active.
            Func<int, int, int, int, bool> click, hover;
            if (GlCopyPaste.IsActive) { click = GlCopyPaste.TryHandleLeftClick; hover = GlCopyPaste.TryUpdateHover; }
            else if (GlElementMove.IsPickingPoints) { click = (x, y, w, h) => GlElementMove.TryHandleLeftClick(x, y, w, h); hover = GlElementMove.TryUpdateHover; }
            else if (GlArchOpeningPlace.IsDrawMode) { click = GlArchOpeningPlace.TryHandleLeftClick; hover = GlArchOpeningPlace.TryUpdateHover; }
            else if (GlPileFoundationDraw.IsDrawMode) { click = GlPileFoundationDraw.TryHandleLeftClick; hover = GlPileFoundationDraw.TryUpdateHover; }
            else if (GlFrameDraw.IsDrawMode) { click = GlFrameDraw.TryHandleLeftClick; hover = GlFrameDraw.TryUpdateHover; }
            else if (GlStairDraw.IsDrawMode) { click = GlStairDraw.TryHandleLeftClick; hover = GlStairDraw.TryUpdateHover; }
            else if (GlRailingDraw.IsDrawMode) { click = GlRailingDraw.TryHandleLeftClick; hover = GlRailingDraw.TryUpdateHover; }
            else if (Myglobals.ToTrimFactor != 0 || Myglobals.ToExtendFactor != 0) { click = TrimExtend3DClick; hover = (x, y, w, h) => false; }
            else return false;
            var box = (Control)sender;
            int vw = Math.Max(1, box.ClientSize.Width), vh = Math.Max(1, box.ClientSize.Height);
            // The tools project and cast rays through GL, so the tab's matrices are loaded before
            // each call.
            Load3DTabPickMatrices(vw, vh);
            if (down) click(e.X, e.Y, vw, vh);
            else hover(e.X, e.Y, vw, vh);
            // Only presses trigger a render here; hover calls do not.
            if (down) new DROWcls().Render3d();
            // The return values of the tool calls are ignored: any active tool counts as having
            // taken the event.
            return true;
        }

        /// <summary>
        /// Loads GL matrices that take a model point to the 3D tab's pixels (its projection,
        /// taken as linear about the rotation pivot), so GlPick rays and projections in the tab
        /// meet what it shows. GL coordinates are model (X, Z, -Y).
        /// </summary>
        static void Load3DTabPickMatrices(int vw, int vh)
        {
            // The shared camera is pushed into AmsDraw first, so the projections below reflect the
            // current view.
            ViewCamera3D.Shared.ApplyToAmsDraw();
            // The pivot and three points 10 model units away along X, Y and Z are projected,
            // giving a finite-difference screen gradient per axis.
            double px = Myglobals.RotatePointX3d, py = Myglobals.RotatePointY3d, pz = Myglobals.RotatePointZ3d, d = 10;
            float x0, y0, xx, yx, xy, yy, xz, yz;
            AmsDraw.Get3DCoordinateF(px, py, pz, out x0, out y0);
            AmsDraw.Get3DCoordinateF(px + d, py, pz, out xx, out yx);
            AmsDraw.Get3DCoordinateF(px, py + d, pz, out xy, out yy);
            AmsDraw.Get3DCoordinateF(px, py, pz + d, out xz, out yz);
            // Screen gradients along GL x (model X), GL y (model Z) and GL z (model -Y).
            double[] r1 = { (xx - x0) / d, (xz - x0) / d, -(xy - x0) / d };
            double[] r2 = { (yx - y0) / d, (yz - y0) / d, -(yy - y0) / d };
            // Depth runs along r1 x r2, away from the viewer; GL eye z points toward the viewer.
            double[] n = { r1[1] * r2[2] - r1[2] * r2[1], r1[2] * r2[0] - r1[0] * r2[2], r1[0] * r2[1] - r1[1] * r2[0] };
            double len = Math.Sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
            // When the rows are parallel or zero, no matrices are loaded and GL keeps its previous
            // ones.
            if (len < 1e-12) return;
            // The pivot in GL coordinates (X, Z, −Y), used to anchor the offsets.
            double[] g = { px, pz, -py };
            // Solves r1·g + t1 = x0, so the pivot lands on its projected screen column.
            double t1 = x0 - (r1[0] * g[0] + r1[1] * g[1] + r1[2] * g[2]);
            // Eye y counts rows up from the bottom: −r2·g + t2 = vh − 1 − y0, which puts the pivot
            // on its projected row.
            double t2 = vh - 1 - y0 + (r2[0] * g[0] + r2[1] * g[1] + r2[2] * g[2]);
            // Solves −n·g/len + t3 = 0, so the pivot sits at eye depth 0 and the ±1e6 depth range
            // reaches both ways.
            double t3 = (n[0] * g[0] + n[1] * g[1] + n[2] * g[2]) / len;
            // The orthographic box is one eye unit per pixel, with (0, 0) at the bottom left of
            // the tab.
            Tao.OpenGl.Gl.glViewport(0, 0, vw, vh);
            Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_PROJECTION);
            Tao.OpenGl.Gl.glLoadIdentity();
            Tao.OpenGl.Gl.glOrtho(0, vw, 0, vh, -1e6, 1e6);
            Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_MODELVIEW);
            // Column-major: eye x = screen x, eye y = rows up from the bottom, eye z = -depth.
            Tao.OpenGl.Gl.glLoadMatrixd(new double[] {
                r1[0], -r2[0], -n[0] / len, 0,
                r1[1], -r2[1], -n[1] / len, 0,
                r1[2], -r2[2], -n[2] / len, 0,
                t1, t2, t3, 1 });
        }

        public void DocumentView_View3DMouseClick(object sender, MouseEventArgs e)
        {
        }

        public void DocumentView_View3DMouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A middle double click fits the model's extents in the 3D view.
            if (e.Button != MouseButtons.Middle) return;
            View3DCubeTransition.FitExtents3d(this);
            new DROWcls().Render3d();
        }

        public void DocumentView_View3DMouseWheel(PictureBox box, MouseEventArgs e)
        {
            // Unlike plan and elevation, the 3D factor is derived from the delta itself by
            // View3DZoom.
            double factor = View3DZoom.FactorFromWheelDelta(e.Delta, WheelZoomStep);
            // Renders only when the zoom reports a change.
            if (View3DZoom.ZoomAtScreenPoint(factor, e.X, e.Y))
                new DROWcls().Render3d();
        }

        public void DocumentView_View3DMouseLeave(object sender, EventArgs e)
        {
            HideCursorCoordinates();
            // The cube overlay is redrawn only when a hover highlight was actually cleared.
            if (View3DViewCube.ClearHover()) RefreshView3dCubeOverlay();
        }

        public void DocumentView_View3DPaint(object sender, PaintEventArgs e)
        {
            View3DZoom.DrawZoomWindowOverlay(e.Graphics);
        }

        /// <summary>Repaints the overlay of the active 3D view.</summary>
        public void DocumentView_RefreshView3DOverlay()
        {
            ViewRenderTargets.View3DOverlayOr(this)?.Invalidate();
        }

        /// <summary>
        /// Draws the view cube on the 3D overlay only, leaving the base picture as it is (used
        /// while the view is navigated, when the base is not redrawn).
        /// </summary>
        public void DrawView3dCubeOnOverlayOnly()
        {
            var overlay = ViewRenderTargets.View3DOverlayOr(this);
            // No overlay, or a disposed one, means nothing to draw on.
            if (overlay == null || overlay.IsDisposed) return;
            int w = overlay.ClientSize.Width, h = overlay.ClientSize.Height;
            // Viewports under 40 px draw no cube.
            if (w < 40 || h < 40) return;
            // A fresh transparent ARGB bitmap per call, so only the cube covers the base picture.
            var bmp = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // The cube follows the shared camera's orbit yaw and pitch.
                View3DViewCube.Draw(g, w, h, ViewCamera3D.Shared.OrbitYaw, ViewCamera3D.Shared.OrbitPitch);
            }
            // The new image is set before the old one is disposed, so a repaint never sees a
            // disposed image.
            var old = overlay.Image;
            overlay.Image = bmp;
            old?.Dispose();
        }

        /// <summary>Redraws the view cube of the 3D view after the camera changed.</summary>
        public void RefreshView3dCubeOverlay()
        {
            // The bitmap is rebuilt first and the overlay invalidated after, so the repaint shows
            // the new cube.
            DrawView3dCubeOnOverlayOnly();
            DocumentView_RefreshView3DOverlay();
        }

        /// <summary>Repaints the overlays that show the copy / paste preview.</summary>
        public void RefreshCopyPasteOverlay()
        {
            // The copy/paste preview can show in any view, so all three overlays are invalidated.
            DocumentView_RefreshPlanOverlay();
            DocumentView_RefreshElevOverlay();
            DocumentView_RefreshView3DOverlay();
        }

        // ---- Helpers ----

        void BeginPan(MouseEventArgs e, int view)
        {
            // view 1 is the plan, 2 the elevation, and any other value the 3D tab; only that
            // view's TahreekMaskat flag is raised.
            panning = true;
            panLast = e.Location;
            if (view == 1) Myglobals.TahreekMaskat2d = 1;
            else if (view == 2) Myglobals.TahreekMaskatelev = 1;
            else Myglobals.TahreekMaskat3d = 1;
        }

        void EndPan()
        {
            // Every view's flag and Rotate3DVeiw are cleared whichever view began the pan, then
            // every open view is refreshed.
            panning = false;
            Myglobals.TahreekMaskat2d = 0;
            Myglobals.TahreekMaskatelev = 0;
            Myglobals.TahreekMaskat3d = 0;
            Myglobals.Rotate3DVeiw = 0;
            DocumentViewService.RefreshAllOpenViews();
        }

        /// <summary>
        /// Draw tools in the plan: two-click tools (beam, shear wall, arch wall) take a segment
        /// per click; slab and roof outlines take a vertex per click and close on the first
        /// vertex; the other tools take their click in <see cref="PlanModeClick"/>. Points snap
        /// to joints of the shown story.
        /// </summary>
        bool PlanToolMouse(object sender, MouseEventArgs e, bool down)
        {
            // Without a valid story level no plan tool handles the event.
            double z = CurrentPlanLevel();
            if (double.IsNaN(z)) return false;
            double wx = GraphicCurveMath.PlanToWorldX(e.X), wy = GraphicCurveMath.PlanToWorldY(e.Y);
            // Snapping happens before any tool sees the point, so tools receive joint or grid
            // coordinates.
            SnapToPlanJoint(e.X, e.Y, z, ref wx, ref wy);
            // On a press the one-point tools of PlanModeClick come first; a hit repaints the
            // overlay.
            if (down && PlanModeClick(sender, e, wx, wy, z))
            {
                (sender as Control)?.Invalidate();
                return true;
            }
            // Hover order: transform editing, then the slab opening preview, then the GL draw
            // tools.
            if (!down && EditTransformHover(wx, wy, z, false)) return true;
            if (!down && GlSlabOpeningPlace.IsDrawMode)
            {
                GlSlabOpeningPlace.TryUpdatePlanHover(wx, wy, z);
                (sender as Control)?.Invalidate();
                return true;
            }
            if (glDrawTool == GlDrawTool.None) return false;
            // Setting rubberBox lets PaintPlanToolRubber draw on this control.
            rubberBox = sender as PictureBox;
            // Two-click segment tools are served here; a false result leaves the outline and path
            // tools.
            bool handled = InjectSegmentTool(wx, wy, z, down);
            // Stair and railing presses are taken by PlanModeClick first, so for them this branch
            // only records the hover point.
            if (!handled && (glDrawTool == GlDrawTool.ShellPolygon || glDrawTool == GlDrawTool.Roof || glDrawTool == GlDrawTool.Stair || glDrawTool == GlDrawTool.Railing))
            {
                handled = true;
                SetGlHover(wx, wy, z);
                if (down)
                {
                    int n = Myglobals.PointNumbersTemp;
                    // With no click in progress, or no points yet, the press starts a new outline.
                    if (Myglobals.drowclick == 0 || n == 0)
                        BeginTempPoints(wx, wy, z);
                    else if (n >= 3 && Math.Abs(wx - Myglobals.PointXTemp[1]) < 1e-3 && Math.Abs(wy - Myglobals.PointYTemp[1]) < 1e-3)
                    {
                        // A roof outline commits as a roof; any other outline reaching here
                        // commits as a shell polygon.
                        if (glDrawTool == GlDrawTool.Roof) GlRoofDrawCommitPolygon();
                        else GlShellDrawCommitPolygon();
                        RefreshView();
                    }
                    else
                        AppendTempPoint(wx, wy, z);
                }
            }
            // Returns false when no tool took the event.
            if (!handled) return false;
            // A press during a click-in-progress renders so the placed points appear.
            if (down && Myglobals.drowclick == 1) new DROWcls().Render2d();
            (sender as Control)?.Invalidate();
            return true;
        }

        /// <summary>
        /// Base point of the move tool, kept between its first and second click.
        /// </summary>
        double planMoveX, planMoveY;

        /// <summary>
        /// A plan click of the tools that take one point at a time: move, copy / paste, slab
        /// opening, link, cable, door / window / opening, pile, quick column, quick floor, the
        /// points of a stair or railing, and the graphics. False when none of them is armed.
        /// </summary>
        bool PlanModeClick(object sender, MouseEventArgs e, double wx, double wy, double z)
        {
            if (GlElementMove.IsPickingPoints)
            {
                // First click: base point; second: the selection moves by base → point.
                if (Myglobals.PickNumber == 1)
                {
                    planMoveX = wx;
                    planMoveY = wy;
                    // PickNumber 2 marks that the base point is set; the next click gives the
                    // target.
                    Myglobals.PickNumber = 2;
                    return true;
                }
                // The move is applied in the plan only, with a zero z offset.
                StructuralMoveRefresh.TryApplyAndCommit(wx - planMoveX, wy - planMoveY, 0, this);
                FinishMoveToolAfterCommit();
                new DROWcls().Render2d();
                return true;
            }
            // Transform editing clicks come after the move tool and before copy/paste.
            if (EditTransformPlanClick(wx, wy, z)) return true;
            if (StructuralCopyPaste.IsActive)
            {
                // With PasteVariable 1 the click inserts the copy at the point; otherwise it sets
                // the copy's base point.
                if (Myglobals.PasteVariable == 1)
                    StructuralCopyPaste.CommitInsert(wx, wy, z, StructuralCopyPaste.CopyHost.Plan);
                else
                    StructuralCopyPaste.CommitBasePoint(wx, wy, z, StructuralCopyPaste.CopyHost.Plan);
                RefreshCopyPasteOverlay();
                new DROWcls().Render2d();
                return true;
            }
            if (GlSlabOpeningPlace.TryHandlePlanClick(wx, wy, z)) return true;
            // Trim and extend take pixels, not the snapped world point.
            if (TrimExtendPlanClick(e.X, e.Y, z)) return true;
            // Link and cable drawing also take pixels; the link wins when both report active.
            if (LinkDrawController.IsActive || CableDrawController.IsActive)
            {
                if (LinkDrawController.IsActive) LinkDrawController.HandlePlanClick(e.X, e.Y);
                else CableDrawController.HandlePlanClick(e.X, e.Y);
                new DROWcls().Render2d();
                return true;
            }
            if (GlArchOpeningPlace.IsDrawMode)
            {
                int wall;
                double offset;
                // Hit-tests a wall, then adds a door, an opening or a window by the mode flags, in
                // that priority.
                if (ArchOpeningSupport.TryHitWall(wx, wy, z, out wall, out offset)
                    && (Myglobals.DrawArchDoorMode > 0 ? ArchOpeningSupport.AddArchDoor(wall, offset)
                        : Myglobals.DrawArchOpeningMode > 0 ? ArchOpeningSupport.AddArchOpening(wall, offset)
                        : ArchOpeningSupport.AddArchWindow(wall, offset)))
                    RefreshView();
                // true even when no wall was hit, so a missed click is still used up.
                return true;
            }
            switch (glDrawTool)
            {
                case GlDrawTool.PileFoundation:
                    // A failed placement leaves the view unchanged; the error text is not shown
                    // here.
                    string error;
                    if (PileFoundationPlacement.PlaceAt(wx, wy, z, out error)) RefreshView();
                    return true;
                case GlDrawTool.QuickColumn:
                    GlFrameDrawCommitQuickColumn(wx, wy, z);
                    RefreshView();
                    return true;
                case GlDrawTool.ShellAtPoint:
                    GlShellDrawCommitAtPoint(wx, wy, z);
                    RefreshView();
                    return true;
                case GlDrawTool.Stair:
                case GlDrawTool.Railing:
                    // The path ends with a right click (PlanToolFinish).
                    if (Myglobals.drowclick == 0 || Myglobals.PointNumbersTemp == 0) BeginTempPoints(wx, wy, z);
                    else AppendTempPoint(wx, wy, z);
                    SetGlHover(wx, wy, z);
                    return true;
                case GlDrawTool.GraphicText:
                    // Text placement gets both world and pixel positions and its own result
                    // decides.
                    return HandleGlGraphicTextClick(wx, wy, z, sender as Control, e.X, e.Y);
            }
            // Graphics are tried only when a graphic kind is chosen.
            return graphicDrawKind != SheetPaperDrawKind.None && PlanGraphicClick(wx, wy, z);
        }

        /// <summary>A right click on the plan ends the clicked path: a stair or railing is added from it, a polyline ends.</summary>
        bool PlanToolFinish()
        {
            // Stair and railing pass on their own finish result.
            if (glDrawTool == GlDrawTool.Stair) return GlStairDraw.TryFinishOrCancelOnEscape();
            if (glDrawTool == GlDrawTool.Railing) return GlRailingDraw.TryFinishOrCancelOnRightClick();
            // Of the graphic kinds, only a polyline ends on a right click; the reset below
            // discards its temporary points.
            if (graphicDrawKind != SheetPaperDrawKind.Polyline) return false;
            Myglobals.drowclick = 0;
            Myglobals.PointNumbersTemp = 0;
            return true;
        }

        /// <summary>
        /// Plan graphics: a line or dimension takes two points, a rectangle two corners, a circle
        /// or polygon the centre and a point on the circle, an arc the centre, its start and its
        /// end; a polyline goes on from each point until a right click.
        /// </summary>
        bool PlanGraphicClick(double wx, double wy, double z)
        {
            // The first click only stores the first point.
            if (Myglobals.drowclick == 0 || Myglobals.PointNumbersTemp == 0)
            {
                BeginTempPoints(wx, wy, z);
                return true;
            }
            int n = Myglobals.PointNumbersTemp;
            // The temp point arrays are indexed from 1: index 1 is the first click, and index n
            // the latest.
            double x1 = Myglobals.PointXTemp[1], y1 = Myglobals.PointYTemp[1];
            double lx = Myglobals.PointXTemp[n], ly = Myglobals.PointYTemp[n];
            // r is the distance from the first point, used as radius, half-diameter or dimension
            // length.
            double r = Math.Sqrt((wx - x1) * (wx - x1) + (wy - y1) * (wy - y1));
            // A repeated click at the last point is ignored, so no zero-length segment is made.
            if (Math.Abs(wx - lx) < 1e-6 && Math.Abs(wy - ly) < 1e-6) return true;
            switch (graphicDrawKind)
            {
                case SheetPaperDrawKind.Line:
                    // A line runs from the first point to this click.
                    AmsDraw.AddLineObjectel(z, x1, y1, wx, wy);
                    break;
                case SheetPaperDrawKind.Polyline:
                    // Each polyline segment runs from the previous point, not from the first.
                    AmsDraw.AddLineObjectel(z, lx, ly, wx, wy);
                    // The segments form one polyline: the first segment opens it.
                    if (n == 1) PolyLineObject.InLayer[++PolyLineObject.Number] = 1;
                    LineObject[Myglobals.LineObjectNumber].InPolyLine = PolyLineObject.Number;
                    GraphicPolyLineGeom.NoteSegmentAdded(PolyLineObject.Number, false, lx, ly, z, wx, wy, z, false);
                    // The point is appended and committed, but drowclick is left as is, so the
                    // polyline goes on.
                    AppendTempPoint(wx, wy, z);
                    CommitPlanGraphics();
                    return true;
                case SheetPaperDrawKind.Rectangle:
                    // An axis-aligned rectangle from two opposite corners, drawn as four lines.
                    AmsDraw.AddLineObjectel(z, x1, y1, wx, y1);
                    AmsDraw.AddLineObjectel(z, wx, y1, wx, wy);
                    AmsDraw.AddLineObjectel(z, wx, wy, x1, wy);
                    AmsDraw.AddLineObjectel(z, x1, wy, x1, y1);
                    break;
                case SheetPaperDrawKind.Polygon:
                    // When SheetPolygonCase is 2, the click marks an edge midpoint and the vertex
                    // radius is r / cos(π / edges): a square with r = 1 gets about 1.414.
                    // Otherwise the click marks a vertex.
                    int edges = SheetPolygonEdgeNumber();
                    double pr = SheetPolygonCase() == 2 ? r / Math.Cos(Math.PI / edges) : r;
                    // The first vertex lies along the direction from the centre to the click.
                    double a0 = Math.Atan2(wy - y1, wx - x1);
                    for (int k = 0; k < edges; k++)
                    {
                        double a = a0 + 2 * Math.PI * k / edges, b = a0 + 2 * Math.PI * (k + 1) / edges;
                        AmsDraw.AddLineObjectel(z, x1 + pr * Math.Cos(a), y1 + pr * Math.Sin(a), x1 + pr * Math.Cos(b), y1 + pr * Math.Sin(b));
                    }
                    break;
                case SheetPaperDrawKind.Circle:
                    // The circle's diameter is 2r, centred on the first click.
                    Myglobals.CircleObjectNumber++;
                    CircleObject.EnsureCapacity(Myglobals.CircleObjectNumber + 1);
                    CircleObject[Myglobals.CircleObjectNumber] = new CircleObjects
                    {
                        XReal = x1, YReal = y1, ZReal = z, Diameter = 2 * r, Color = Myglobals.SelectedColorToDraw,
                        Width = 1, Style = 1, InLayer = Myglobals.SelectedLayerToDraw
                    };
                    break;
                case SheetPaperDrawKind.Arc:
                    // An arc needs three points; the second click only stores its start.
                    if (n < 2)
                    {
                        AppendTempPoint(wx, wy, z);
                        return true;
                    }
                    // Counter-clockwise from the start point to the end direction, in degrees.
                    double sx = Myglobals.PointXTemp[2], sy = Myglobals.PointYTemp[2];
                    // The start angle is brought into 0–360°, and the sweep runs counter-clockwise
                    // from it to the end direction. Start 90° with the end at 0° gives a sweep of
                    // 270°.
                    double start = (Math.Atan2(sy - y1, sx - x1) * 180 / Math.PI + 360) % 360;
                    double sweep = ((Math.Atan2(wy - y1, wx - x1) * 180 / Math.PI - start) % 360 + 360) % 360;
                    Myglobals.ArchObjectNumber++;
                    ArchObject.EnsureCapacity(Myglobals.ArchObjectNumber + 1);
                    ArchObject[Myglobals.ArchObjectNumber] = new ArchObjects
                    {
                        XReal = x1, YReal = y1, ZReal = z, Diameter = 2 * Math.Sqrt((sx - x1) * (sx - x1) + (sy - y1) * (sy - y1)),
                        Angle1 = start, Angle2 = sweep, Color = Myglobals.SelectedColorToDraw, Width = 1, Style = 1,
                        InLayer = Myglobals.SelectedLayerToDraw
                    };
                    break;
                case SheetPaperDrawKind.Dimension:
                    Myglobals.DimensionObjectNumber++;
                    DimensionObject.EnsureCapacity(Myglobals.DimensionObjectNumber + 1);
                    var dim = new DimensionObjects
                    {
                        LineNumber = 1, TextXReal = (x1 + wx) / 2, TextYReal = (y1 + wy) / 2, TextZReal = z, Val = r,
                        TextSize = SheetPaperTextHeightMm() / 10.0, Color = Myglobals.SelectedColorToDraw, InLayer = Myglobals.SelectedLayerToDraw
                    };
                    // The dimension's point arrays are filled at index 1, matching LineNumber = 1.
                    dim.X1Real[1] = x1; dim.Y1Real[1] = y1; dim.Z1Real[1] = z;
                    dim.X2Real[1] = wx; dim.Y2Real[1] = wy; dim.Z2Real[1] = z;
                    DimensionObject[Myglobals.DimensionObjectNumber] = dim;
                    break;
            }
            // Shapes other than the polyline end here, ready for a fresh first click.
            Myglobals.drowclick = 0;
            Myglobals.PointNumbersTemp = 0;
            CommitPlanGraphics();
            return true;
        }

        void CommitPlanGraphics()
        {
            // Every commit marks the file changed, then runs MakeTempFilesArch and SetIDValues
            // before the render.
            Myglobals.TheFileIsChanged = 1;
            MakeTempFilesArch(true);
            SetIDValues();
            new DROWcls().Render2d();
        }

        /// <summary>
        /// Moves a plan point onto the grid intersection or the joint of the shown story within the
        /// pick tolerance; a joint wins over a grid point at the same distance.
        /// </summary>
        static void SnapToPlanJoint(int sx, int sy, double level, ref double wx, ref double wy)
        {
            // best starts at the tolerance, so with no candidate within 6 px the point stays as
            // clicked.
            double best = PickTolerancePx, bx = wx, by = wy;
            void Consider(double x, double y)
            {
                int px, py;
                PlanSelectionRect.WorldToScreen(x, y, out px, out py);
                double d = Math.Sqrt((px - sx) * (double)(px - sx) + (py - sy) * (double)(py - sy));
                // Ties replace the current best, and joints are tested after grid points, so a
                // joint wins at equal distance.
                if (d > best) return;
                best = d;
                bx = x;
                by = y;
            }
            for (int i = 1; i <= GridPoint.Number2d; i++)
            {
                // Grid points are visited from 1 to Number2d.
                var gp = GridStoreAccess.EnsureGridPoint(i);
                Consider(gp.XReal, gp.YReal);
            }
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= nj; j++)
                if (OnPlanLevel(StructuralModelAnalysisBridge.GetZ(j), level))
                    Consider(StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j));
            wx = bx;
            wy = by;
        }

        /// <summary>Rubber line of the plan draw tool: start → pointer, or the clicked outline → pointer.</summary>
        void PaintPlanToolRubber(object sender, Graphics g)
        {
            // The rubber line shows only while a click is in progress, a hover point is known and
            // the paint is for rubberBox.
            if (glDrawTool == GlDrawTool.None || Myglobals.drowclick != 1 || !glHasHover || !ReferenceEquals(sender, rubberBox)) return;
            int hx, hy;
            PlanSelectionRect.WorldToScreen(glHoverX, glHoverY, out hx, out hy);
            using (var pen = new Pen(Color.OrangeRed, 1.5f) { DashStyle = DashStyle.Dash })
            {
                if (glDrawTool == GlDrawTool.ShellPolygon || glDrawTool == GlDrawTool.Roof || glDrawTool == GlDrawTool.Stair || glDrawTool == GlDrawTool.Railing)
                {
                    int n = Myglobals.PointNumbersTemp;
                    // One slot per clicked point plus the pointer. With no points the array holds
                    // only the pointer and nothing is drawn.
                    var pts = new Point[n + 1];
                    for (int i = 1; i <= n; i++)
                    {
                        int px, py;
                        PlanSelectionRect.WorldToScreen(Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], out px, out py);
                        pts[i - 1] = new Point(px, py);
                    }
                    pts[n] = new Point(hx, hy);
                    if (pts.Length >= 2) g.DrawLines(pen, pts);
                    return;
                }
                int sx, sy;
                PlanSelectionRect.WorldToScreen(glStartX, glStartY, out sx, out sy);
                // Segment tools draw from their start point to the pointer.
                g.DrawLine(pen, sx, sy, hx, hy);
            }
        }

        void PaintRubberBand(object sender, Graphics g)
        {
            // Draws only when a band is armed, large enough to count and owned by the painting
            // control.
            if (!rubberBandPending || !DocumentSelectionRubberBandActive || !ReferenceEquals(sender, rubberBox)) return;
            int minX, maxX, minY, maxY;
            PlanSelectionRect.Normalize(rubberStart.X, rubberStart.Y, rubberEnd.X, rubberEnd.Y, out minX, out maxX, out minY, out maxY);
            var mode = PlanSelectionRect.Classify(rubberStart.X, rubberStart.Y, rubberEnd.X, rubberEnd.Y);
            // Window: solid blue; crossing: dashed green.
            Color c = mode == PlanSelectionRect.Mode.Window ? Color.RoyalBlue : Color.SeaGreen;
            // A fill with alpha 40 keeps the model visible under the band.
            using (var fill = new SolidBrush(Color.FromArgb(40, c)))
            using (var pen = new Pen(c, 1f))
            {
                if (mode == PlanSelectionRect.Mode.Crossing) pen.DashStyle = DashStyle.Dash;
                g.FillRectangle(fill, minX, minY, maxX - minX, maxY - minY);
                g.DrawRectangle(pen, minX, minY, maxX - minX, maxY - minY);
            }
        }

        void ShowCursorCoordinates(double x, double y, double z)
        {
            // Returns while LBLX is null.
            if (LBLX == null) return;
            int roundN = 3;
            // Values are rounded to 3 decimals, and NaN shows as an empty label, as with no valid
            // story level.
            LBLX.Text = double.IsNaN(x) ? "" : "X= " + Math.Round(x, roundN);
            LBLY.Text = double.IsNaN(y) ? "" : "Y= " + Math.Round(y, roundN);
            LBLZ.Text = double.IsNaN(z) ? "" : "Z= " + Math.Round(z, roundN);
            LBLX.Visible = LBLY.Visible = LBLZ.Visible = true;
        }

        void HideCursorCoordinates()
        {
            if (LBLX == null) return;
            LBLX.Visible = LBLY.Visible = LBLZ.Visible = false;
        }

        static double CurrentPlanLevel()
        {
            // NaN when no level array exists or the selected story is outside it.
            var levels = DROWcls.levelValue;
            int s = Myglobals.SelectedStory;
            return levels != null && s >= 0 && s < levels.Length ? levels[s] : double.NaN;
        }

        static bool OnPlanLevel(double z, double level)
        {
            // A 1e-4 tolerance; a NaN level never matches, so nothing counts as on the plan.
            return !double.IsNaN(level) && Math.Abs(z - level) < 1e-4;
        }

        /// <summary>
        /// Screen point of a model point in a 2D view; false when the point does not lie in the
        /// view's plane (the story level of a plan, the grid line of an elevation).
        /// </summary>
        delegate bool ScreenProjector(double x, double y, double z, out double sx, out double sy);

        static ScreenProjector PlanProjector()
        {
            // The level is read once, so the projector keeps the story it was made for.
            double level = CurrentPlanLevel();
            return (double x, double y, double z, out double sx, out double sy) =>
            {
                // The same mapping the wheel zoom keeps: sx = startX2d + x · zoom and sy =
                // startY2d − y · zoom, with y flipped.
                sx = Myglobals.startX2d + x * Myglobals.Zoom2d;
                sy = Myglobals.startY2d - y * Myglobals.Zoom2d;
                // Points off the shown story still get screen values, but report false.
                return OnPlanLevel(z, level);
            };
        }

        /// <summary>Projector of the shown elevation; null when its grid line is missing.</summary>
        static ScreenProjector ElevProjector()
        {
            Classes.StructuralGridLine grid;
            // A missing or null grid line gives no projector, and callers treat null as nothing to
            // pick.
            if (!GridStoreAccess.TryGetGridLine(Myglobals.SelectedelevN, out grid) || grid == null) return null;
            return (double x, double y, double z, out double sx, out double sy) =>
            {
                // getElevationPoint leaves its result in AmsDraw.Xdouble, Ydouble and Distance,
                // read just after.
                AmsDraw.getElevationPoint(x, y, z);
                sx = AmsDraw.Xdouble;
                sy = AmsDraw.Ydouble;
                // A point counts as in the elevation when |AmsDraw.Distance| is at most 0.01.
                return Math.Abs(AmsDraw.Distance) <= 0.01;
            };
        }

        /// <summary>
        /// Selects (or with Shift/Ctrl toggles) the joint, frame, link, cable, graphic or shell of
        /// the view nearest to the pointer (a shell when the pointer is inside it or on its edge).
        /// </summary>
        static void PickInView(ScreenProjector project, int sx, int sy, bool additive, bool plan)
        {
            // With no projector the selection is left as it was.
            if (project == null) return;
            int bestJoint = 0, bestFrame = 0;
            // Both searches start at the tolerance and use <=, so among equal distances the later
            // element wins.
            double bestJointD = PickTolerancePx, bestFrameD = PickTolerancePx;
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= nj; j++)
            {
                // Only joints whose GetVisible is 0 can be picked.
                if (StructuralModelAnalysisBridge.GetVisible(j) != 0) continue;
                double px, py;
                if (!project(StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), StructuralModelAnalysisBridge.GetZ(j), out px, out py)) continue;
                double d = Math.Sqrt((px - sx) * (px - sx) + (py - sy) * (py - sy));
                if (d <= bestJointD) { bestJointD = d; bestJoint = j; }
            }
            int nf = StructuralModelAnalysisBridge.GetFrameCount();
            for (int f = 1; f <= nf; f++)
            {
                if (StructuralModelAnalysisBridge.GetFrameVisible(f) != 0) continue;
                double ax, ay, bx, by;
                if (!ProjectFrame(project, f, out ax, out ay, out bx, out by)) continue;
                double d = DistanceToSegment(sx, sy, ax, ay, bx, by);
                if (d <= bestFrameD) { bestFrameD = d; bestFrame = f; }
            }
            // A non-additive pick clears the whole selection first, even when nothing is hit.
            if (!additive) SellectStructurQuiet();
            // Priority: joint, frame, link, cable, arch element, graphic, then shell. When
            // additive and already selected, the element is toggled off.
            if (bestJoint > 0)
                StructuralModelAnalysisBridge.SetSelected(bestJoint, additive && StructuralModelAnalysisBridge.GetSelected(bestJoint) == 1 ? 0 : 1);
            else if (bestFrame > 0)
                StructuralModelAnalysisBridge.SetFrameSelected(bestFrame, additive && StructuralModelAnalysisBridge.GetFrameSelected(bestFrame) == 1 ? 0 : 1);
            else if (!LinkElementDraw.TrySelectProjected(sx, sy, 1, plan) && !CableElementDraw.TrySelectProjected(sx, sy, plan) && !PickArchInView(sx, sy, plan)
                && !(plan ? SheetModelGraphicEdit.TryPickPlanAt(GraphicCurveMath.PlanToWorldX(sx), GraphicCurveMath.PlanToWorldY(sy), PickTolerancePx / Math.Max(1e-9, Myglobals.Zoom2d), additive)
                    : PickElevGraphic(project, sx, sy, additive)))
            {
                // Shells are tried from last to first, and only the first hit is taken.
                int ns = StructuralModelAnalysisBridge.GetShellCount();
                for (int s = ns; s >= 1; s--)
                {
                    float[] px, py;
                    int n = ProjectShell(project, s, out px, out py);
                    // Three or more in-plane corners use a point-in-polygon test; two use the
                    // distance to their edge, as for a wall seen edge-on.
                    bool hit = n >= 3 ? PlanSelectionRect.PointInPolygon(sx, sy, px, py, n)
                        : n == 2 && DistanceToSegment(sx, sy, px[0], py[0], px[1], py[1]) <= PickTolerancePx;
                    if (!hit) continue;
                    StructuralModelAnalysisBridge.SetShellSelected(s, additive && StructuralModelAnalysisBridge.GetShellSelected(s) == 1 ? 0 : 1);
                    break;
                }
            }
        }

        /// <summary>Window: joints, frames, shells, links, cables and graphics fully inside; crossing: also those that cross the rectangle.</summary>
        void SelectInViewRect(ScreenProjector project, PlanSelectionRect.Mode mode, bool additive, bool plan)
        {
            if (project == null) return;
            int minX, maxX, minY, maxY;
            PlanSelectionRect.Normalize(rubberStart.X, rubberStart.Y, rubberEnd.X, rubberEnd.Y, out minX, out maxX, out minY, out maxY);
            // Unlike the point pick, a rectangle only adds, and never toggles off, even when
            // additive.
            if (!additive) SellectStructurQuiet();
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= nj; j++)
            {
                if (StructuralModelAnalysisBridge.GetVisible(j) != 0) continue;
                double px, py;
                if (!project(StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), StructuralModelAnalysisBridge.GetZ(j), out px, out py)) continue;
                // Joints count when their screen point lies inside the rectangle, in both modes.
                if (PlanSelectionRect.PointInside((float)px, (float)py, minX, maxX, minY, maxY))
                    StructuralModelAnalysisBridge.SetSelected(j, 1);
            }
            bool window = mode == PlanSelectionRect.Mode.Window;
            int nf = StructuralModelAnalysisBridge.GetFrameCount();
            for (int f = 1; f <= nf; f++)
            {
                if (StructuralModelAnalysisBridge.GetFrameVisible(f) != 0) continue;
                double ax, ay, bx, by;
                if (!ProjectFrame(project, f, out ax, out ay, out bx, out by)) continue;
                // Window needs both frame ends inside; crossing takes a frame whose segment bounds
                // overlap the rectangle.
                bool hit = window
                    ? PlanSelectionRect.SegmentFullyInside((float)ax, (float)ay, (float)bx, (float)by, minX, maxX, minY, maxY)
                    : PlanSelectionRect.SegmentAabbOverlapsRect((float)ax, (float)ay, (float)bx, (float)by, minX, maxX, minY, maxY);
                if (hit) StructuralModelAnalysisBridge.SetFrameSelected(f, 1);
            }
            int ns = StructuralModelAnalysisBridge.GetShellCount();
            for (int s = 1; s <= ns; s++)
            {
                float[] px, py;
                int n = ProjectShell(project, s, out px, out py);
                // Shells with fewer than two in-plane corners are skipped.
                if (n < 2) continue;
                bool hit = window ? PlanSelectionRect.PolygonFullyInside(px, py, n, minX, maxX, minY, maxY)
                    : PlanSelectionRect.PolygonCrosses(px, py, n, minX, maxX, minY, maxY);
                if (hit) StructuralModelAnalysisBridge.SetShellSelected(s, 1);
            }
            if (plan)
            {
                LinkElementDraw.SelectInPlanRect(minX, maxX, minY, maxY, window);
                CableElementDraw.SelectInPlanRect(minX, maxX, minY, maxY, window);
                GlSlabOpeningGrip.SelectInPlanRect(minX, maxX, minY, maxY, window, CurrentPlanLevel());
                // Plan graphics are selected in world coordinates, with !window passed for
                // crossing.
                SheetModelGraphicEdit.SelectPlanInRect(GraphicCurveMath.PlanToWorldX(minX), GraphicCurveMath.PlanToWorldY(minY), GraphicCurveMath.PlanToWorldX(maxX), GraphicCurveMath.PlanToWorldY(maxY), !window, true);
            }
            else
            {
                LinkElementDraw.SelectInElevRect(minX, maxX, minY, maxY, window);
                CableElementDraw.SelectInElevRect(minX, maxX, minY, maxY, window);
                // Elevation graphics use the 3D graphic pick, run through the elevation's
                // projector.
                InElevation(project, () => GlGraphicPick.SelectInScreenRect(rubberStart.X, rubberStart.Y, rubberEnd.X, rubberEnd.Y, true));
            }
            // Railings are selected in both views by the same rectangle.
            SelectRailingsInViewRect(minX, maxX, minY, maxY, window, plan);
        }

        /// <summary>The elevation's graphic nearest the pointer is selected (joins the selection when additive); false when none is near.</summary>
        static bool PickElevGraphic(ScreenProjector project, int sx, int sy, bool additive)
        {
            GlGraphicPick.Hit hit = default(GlGraphicPick.Hit);
            // Returns false when the pick finds no graphic near the pointer.
            if (!InElevation(project, () => GlGraphicPick.TryHit(sx, sy, out hit))) return false;
            GlGraphicPick.ApplyHit(hit, additive);
            return true;
        }

        /// <summary>A graphics pick of the 3D view (<see cref="GlGraphicPick"/>) run on the elevation shown, through its projection.</summary>
        static bool InElevation(ScreenProjector project, Func<bool> pick)
        {
            // The projector is set only for this call and reset in finally even if the pick
            // throws, so later 3D picks use their own projection.
            GlGraphicPick.InView = new GlGraphicPick.ViewProjector(project);
            try { return pick(); }
            finally { GlGraphicPick.InView = null; }
        }

        /// <summary>Screen points of the shown corners of a shell that lie in the view's plane; their count.</summary>
        static int ProjectShell(ScreenProjector project, int s, out float[] px, out float[] py)
        {
            // The arrays are sized to all corners, but n counts only those in the view's plane.
            int np = StructuralModelAnalysisBridge.GetShellPointNumbers(s), n = 0;
            px = new float[Math.Max(np, 0)];
            py = new float[px.Length];
            // Hidden shells return 0 after the arrays exist, so callers always get valid out
            // arrays.
            if (StructuralModelAnalysisBridge.GetShellVisible(s) != 0) return 0;
            for (int k = 1; k <= np; k++)
            {
                int j = StructuralModelAnalysisBridge.GetShellJointNo(s, k);
                double x, y;
                if (!project(StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), StructuralModelAnalysisBridge.GetZ(j), out x, out y)) continue;
                px[n] = (float)x;
                py[n] = (float)y;
                n++;
            }
            return n;
        }

        /// <summary>Screen ends of a frame that has at least one end in the view's plane.</summary>
        static bool ProjectFrame(ScreenProjector project, int f, out double ax, out double ay, out double bx, out double by)
        {
            int a = StructuralModelAnalysisBridge.GetFrameFirstJoint(f), b = StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
            bool onA = project(StructuralModelAnalysisBridge.GetX(a), StructuralModelAnalysisBridge.GetY(a), StructuralModelAnalysisBridge.GetZ(a), out ax, out ay);
            bool onB = project(StructuralModelAnalysisBridge.GetX(b), StructuralModelAnalysisBridge.GetY(b), StructuralModelAnalysisBridge.GetZ(b), out bx, out by);
            // Both ends get screen values from the projector even when one is off the plane. In
            // plan a column ending on the shown story projects to a zero-length segment at its x
            // and y.
            return onA || onB;
        }

        /// <summary>Clears the joint, frame, shell, link, cable, opening, railing and plan graphics selection without redrawing.</summary>
        static void SellectStructurQuiet()
        {
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            // Joints, frames and shells are cleared by index from 1, then the other stores clear
            // their own selections.
            for (int i = 1; i <= nj; i++) StructuralModelAnalysisBridge.SetSelected(i, 0);
            int nf = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= nf; i++) StructuralModelAnalysisBridge.SetFrameSelected(i, 0);
            int ns = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= ns; i++) StructuralModelAnalysisBridge.SetShellSelected(i, 0);
            LinkElementStoreAccess.ClearSelection();
            CableUi.ClearSelection();
            ClearArchSelection();
            SheetModelGraphicEdit.ClearPlanSelection();
            GraphicStore.ClearElevSelection();
        }

        static double DistanceToSegment(double px, double py, double ax, double ay, double bx, double by)
        {
            double dx = bx - ax, dy = by - ay;
            double len2 = dx * dx + dy * dy;
            // t is the clamped projection of the point on the segment; a segment shorter than 1e-6
            // uses t = 0, the distance to a. For a from (0, 0) to (10, 0) and point (15, 3), t =
            // 1, and the distance is from (10, 0), about 5.83.
            double t = len2 < 1e-12 ? 0 : Math.Max(0, Math.Min(1, ((px - ax) * dx + (py - ay) * dy) / len2));
            double cx = ax + t * dx - px, cy = ay + t * dy - py;
            return Math.Sqrt(cx * cx + cy * cy);
        }
    }
}
