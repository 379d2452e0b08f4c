/*
 * Runs the interactive shear-wall draw tool in the 3D OpenGL view: it tracks a snapped hover
 * point, takes two clicks to define a wall segment, and draws a translucent wall preview.
 * TryUpdateHover resolves the mouse through object snap, free pick and a plane ray, stores the
 * result in the static hover fields, and pushes it to MainForm, which holds the start point and
 * applies typed length/angle constraints. TryHandleLeftClick snaps the first click to a story
 * level and commits the wall on the second. A small host state decides whether the OpenGL view or
 * an open plan view shows the live preview.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>Shear wall draw mode (3D OpenGL) — preview + osnap.</summary>
    internal static class GlShearWallDraw
    {
        /// <summary>
        /// Preview colour: the wall outline and solid use this RGB and vary only in alpha.
        /// </summary>
        private const float LineR = 0.85f, LineG = 0.25f, LineB = 0.2f;

        /// <summary>
        /// True once TryUpdateHover has resolved a point; ClearHoverPreview resets it together with
        /// every snap field below.
        /// </summary>
        private static bool _hasHover;
        private static bool _geomSnap;
        /// <summary>
        /// Last hover point in model coordinates (Z up); ApplyConstraintFromLengthCell may
        /// overwrite X and Y with the constrained point read back from MainForm.
        /// </summary>
        private static double _hoverX, _hoverY, _hoverZ;
        private static string _snapType = string.Empty;
        private static int _snapEntity;
        /// <summary>
        /// Client-pixel position of the snap marker, copied from the osnap result.
        /// </summary>
        private static float _snapScreenX, _snapScreenY;
        /// <summary>
        /// Which view owns the rubber-band preview while mid-draw; it is set to OpenGl on the first
        /// click and back to Auto on commit or cancel.
        /// </summary>
        private static LivePreviewHost _livePreviewHost = LivePreviewHost.Auto;

        /// <summary>
        /// Auto means no owner has been chosen yet, so neither PreferPlanLivePreview nor
        /// OpenGlOwnsLivePreview is true.
        /// </summary>
        private enum LivePreviewHost
        {
            Auto = 0,
            OpenGl = 1,
            Plan = 2
        }

        /// <summary>
        /// The tool counts as inactive while an analysis diagram is shown, even if MainForm reports
        /// the shear-wall tool as active.
        /// </summary>
        public static bool IsDrawMode => !GlAnalysisDiagram.IsActive && MainForm.TryGetMainForm() is { IsDisposed: false } mf && mf.IsGlShearWallDrawActive();

        public static bool HasHover => IsDrawMode && _hasHover;

        /// <summary>
        /// A drowclick of 1 means the start point is placed and the next click will commit the
        /// wall.
        /// </summary>
        public static bool IsMidDraw => IsDrawMode && Myglobals.drowclick == 1;

        /// <summary>After LYT/PLN live preview, keep using the open plan until the tool is cancelled.</summary>
        public static bool PreferPlanLivePreview =>
            IsMidDraw && _livePreviewHost == LivePreviewHost.Plan;

        /// <summary>
        /// True only after the first click in this view or after TakeLivePreviewOnOpenGl ran
        /// mid-draw.
        /// </summary>
        public static bool OpenGlOwnsLivePreview =>
            IsMidDraw && _livePreviewHost == LivePreviewHost.OpenGl;

        /// <summary>Rubber-band World overlay while drawing (plan or 3D canvas).</summary>
        public static bool IsLengthOverlayActive()
        {
            // The overlay needs both a placed start point and a current hover point, because the
            // segment runs from one to the other.
            if (!IsDrawMode || Myglobals.drowclick != 1 || !_hasHover)
                return false;
            return true;
        }

        /// <summary>
        /// The length input cell stays on the GL canvas unless the plan view has taken over the
        /// preview.
        /// </summary>
        public static bool ShouldHostLengthCellOnGl()
            => IsLengthOverlayActive() && !PreferPlanLivePreview;

        public static void TakeLivePreviewOnOpenGl()
        {
            if (!IsDrawMode) return;
            // Remember the previous owner so that a plan view that had the preview can be
            // refreshed and can drop its overlay.
            bool wasPlan = _livePreviewHost == LivePreviewHost.Plan;
            // Outside mid-draw there is no segment to own, so the host falls back to Auto.
            _livePreviewHost = Myglobals.drowclick == 1 ? LivePreviewHost.OpenGl : LivePreviewHost.Auto;
            if (wasPlan)
            {
                try { DocumentViewService.RefreshOpenPlanOverlayForLiveDraw(); } catch { /* ignore */ }
            }
        }

        /// <summary>Keep drawing on the open GL plan instead of 3D OpenGL.</summary>
        public static void TakeLivePreviewOnPlan()
        {
            if (!IsMidDraw)
                return;
            // Repeated calls are no-ops, so the 3D hover is not cleared and the hosts are not
            // redrawn each time.
            if (_livePreviewHost == LivePreviewHost.Plan)
                return;
            _livePreviewHost = LivePreviewHost.Plan;
            // Clearing the 3D hover and redrawing every GL host removes the 3D rubber band while
            // the plan shows the preview.
            ClearHoverPreview();
            try { MainClass.InteractivePreview = false; } catch { /* ignore */ }
            try { RenderForm.SoftRedrawAllOpenGlHosts(); } catch { /* ignore */ }
        }

        private static void ResetLivePreviewHost() => _livePreviewHost = LivePreviewHost.Auto;

        public static void ClearLivePreviewHost() => ResetLivePreviewHost();

        private static void RefreshPlanLivePreviewIfPreferred()
        {
            if (!PreferPlanLivePreview)
                return;
            try { DocumentViewService.RefreshOpenPlanOverlayForLiveDraw(); } catch { /* ignore */ }
        }

        public static bool TryGetDrawSegment(out double x1, out double y1, out double z1, out double x2, out double y2, out double z2)
        {
            // Out parameters are zeroed first, so callers get defined values even when the method
            // returns false.
            x1 = y1 = z1 = x2 = y2 = z2 = 0;
            if (!IsLengthOverlayActive())
                return false;
            MainForm? mf = MainForm.TryGetMainForm();
            if (mf == null || mf.IsDisposed)
                return false;
            mf.GlShearWallDrawGetStart(out x1, out y1, out z1);
            x2 = _hoverX;
            y2 = _hoverY;
            // The end point takes the start elevation, which keeps the segment horizontal whatever
            // Z the hover carried.
            z2 = z1;
            return true;
        }

        public static void ApplyConstraintFromLengthCell()
        {
            MainForm? mf = MainForm.TryGetMainForm();
            if (mf == null || mf.IsDisposed)
                return;
            if (!IsLengthOverlayActive())
                return;
            // MainForm applies the typed length/angle to its own hover point, and the constrained
            // result is read back into the local hover fields.
            mf.ApplyDrawLengthAngleConstraintGl();
            mf.GlShearWallDrawGetHover(out _hoverX, out _hoverY, out _hoverZ);
        }

        /// <summary>Snap marker for the 3D viewport (screen + world).</summary>
        public static bool TryGetSnapOverlay(out string legacyType, out int entityIndex, out float screenX, out float screenY)
        {
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            // The out values are always filled, but they are only meaningful when a hover exists
            // and a snap type was recorded.
            return HasHover && !string.IsNullOrEmpty(_snapType);
        }

        public static void ClearHoverPreview()
        {
            _hasHover = false;
            _geomSnap = false;
            _snapType = string.Empty;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0;
            // Polar/ortho guides belong to the same hover state, so they are cleared with it.
            GlFrameOsnap.ClearPolarOrthoAssist();
        }

        public static void CancelDraw()
        {
            ClearHoverPreview();
            ResetLivePreviewHost();
            MainForm? mf = MainForm.TryGetMainForm();
            if (mf != null && !mf.IsDisposed)
            {
                // With a live form, the form resets its own draw state and switches to the select
                // tool.
                mf.GlShearWallDrawReset();
                mf.ActivateSelectTool();
            }
            else
            {
                // Without a form, the global draw flags are cleared directly so that IsMidDraw and
                // the 3D rubber line turn off.
                Myglobals.drowclick = 0;
                Myglobals.LineMove3dVisible = 0;
            }
        }

        public static bool TryCancelDrawOnEscape()
        {
            if (!IsDrawMode)
                return false;
            CancelDraw();
            return true;
        }

        private static bool TryResolvePlaneZ(out double planeZ)
        {
            planeZ = 0;
            try
            {
                // Priority order: an enabled work plane with a valid rectangle, then the selected
                // story's Z, then the level of SelectedStory. The method returns false only if the
                // last lookup throws.
                if (GlWorkPlan.Enabled && GlWorkPlan.HasValidRect())
                {
                    // The work plane's PlaneY value is used as the model Z of the drawing plane.
                    planeZ = GlWorkPlan.PlaneY;
                    return true;
                }
            }
            catch { /* ignore */ }

            if (DROWcls.TryGetSelectedStoryZ(out planeZ))
                return true;

            try
            {
                // Story 0 is never chosen here; a SelectedStory below 1 is raised to 1.
                int sel = Math.Max(1, Myglobals.SelectedStory);
                planeZ = StructuralModelAnalysisBridge.GetStoryLevel(sel);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool TrySnapZToStoryLevel(double z, out double storyZ, out bool aboveBase)
        {
            storyZ = z;
            aboveBase = false;
            double baseZ = 0;
            // The base level is story 0; if its lookup throws, 0 is used.
            try { baseZ = StructuralModelAnalysisBridge.GetStoryLevel(0); } catch { /* ignore */ }

            double best = double.MaxValue;
            try
            {
                int nst = StructuralModelAnalysisBridge.GetStoryNumbers();
                // Story levels 0 through nst are scanned for the one nearest z. For example, with
                // levels 0, 3 and 6 and z = 4.2, the gaps are 4.2, 1.2 and 1.8, so storyZ becomes
                // 3.
                for (int i = 0; i <= nst; i++)
                {
                    double lv = StructuralModelAnalysisBridge.GetStoryLevel(i);
                    double dz = Math.Abs(lv - z);
                    if (dz < best)
                    {
                        best = dz;
                        storyZ = lv;
                    }
                }
            }
            catch
            {
                // Fallback when the bridge throws: scan DROWcls.levelValue from index 1, bounded
                // by both AllLevels and the array length.
                if (DROWcls.levelValue != null)
                {
                    for (int i = 1; i <= DROWcls.AllLevels && i < DROWcls.levelValue.Length; i++)
                    {
                        double dz = Math.Abs(DROWcls.levelValue[i] - z);
                        if (dz < best)
                        {
                            best = dz;
                            storyZ = DROWcls.levelValue[i];
                        }
                    }
                }
            }

            // A tolerance of 1e-9 keeps a level equal to the base from counting as above it, so
            // walls cannot start at the base.
            aboveBase = storyZ > baseZ + 1e-9;
            // If no level was examined, best stays at MaxValue and the method returns false.
            return best < 1e6;
        }

        /// <summary>When multiple CO grid lines share the same plan XY, snap to the node nearest the camera.</summary>
        private static void PreferCoVerticalGridClosestToCamera(int mouseX, int mouseY, int viewW, int viewH,
            ref GlFrameOsnap.Result snap)
        {
            // Only grid-intersection snaps are reconsidered; several 3D grid points can share one
            // plan XY at different Z.
            if (!snap.Hit)
                return;
            if (!string.Equals(snap.LegacyType, "GridIntersections", StringComparison.Ordinal))
                return;
            if (!GlPick.BuildRayFromGl(mouseX, mouseY, viewW, viewH,
                    out float ox, out float oy, out float oz,
                    out float dx, out float dy, out float dz))
                return;

            // Squared pixel distance of the original snap from the mouse, used as the
            // screen-closeness budget for candidates.
            double bestScr2 = (snap.ScreenX - mouseX) * (snap.ScreenX - mouseX) +
                              (snap.ScreenY - mouseY) * (snap.ScreenY - mouseY);
            // Converts model coordinates to GL space the same way Vertex does: x stays, model Z
            // becomes GL Y, and model Y becomes negative GL Z.
            float wx = (float)snap.X;
            float wy = (float)snap.Z;
            float wz = (float)-snap.Y;
            // t is the offset from the ray origin projected onto the ray direction; a smaller
            // positive t is nearer the camera.
            float bestRayT = (wx - ox) * dx + (wy - oy) * dy + (wz - oz) * dz;
            // A snap behind or almost at the eye gets an infinite t, so any valid candidate in
            // front replaces it.
            if (bestRayT < 0.02f)
                bestRayT = float.MaxValue;

            int bestEnt = snap.EntityIndex;
            double bestX = snap.X;
            double bestY = snap.Y;
            double bestZ = snap.Z;
            float bestSx = snap.ScreenX;
            float bestSy = snap.ScreenY;

            int nm;
            try
            {
                nm = GridPoint.Number3d;
            }
            catch
            {
                return;
            }

            for (int i = 1; i <= nm; i++)
            {
                StructuralGridPoint? sgp;
                try
                {
                    sgp = GridStoreAccess.EnsureGridPoint(i);
                }
                catch
                {
                    continue;
                }

                if (sgp == null)
                    continue;
                // Candidates must match the snap's plan XY within 0.02 model units.
                if (Math.Abs(sgp.XReal - snap.X) > 0.02 || Math.Abs(sgp.YReal - snap.Y) > 0.02)
                    continue;
                if (!GlPick.TryProjectDraderexToClient(sgp.XReal, sgp.YReal, sgp.ZReal, out float sx, out float sy))
                    continue;
                double dm2 = (sx - mouseX) * (sx - mouseX) + (sy - mouseY) * (sy - mouseY);
                // The 9.0 slack lets a candidate be slightly farther on screen. For example, a
                // snap 4 px from the mouse (16) accepts candidates up to 5 px away (25).
                if (dm2 > bestScr2 + 9.0)
                    continue;

                float pw = (float)sgp.XReal;
                float py = (float)sgp.ZReal;
                float pz = (float)-sgp.YReal;
                float t = (pw - ox) * dx + (py - oy) * dy + (pz - oz) * dz;
                // Points behind or at the eye are skipped.
                if (t < 0.02f)
                    continue;

                // A candidate must be nearer by more than 0.0001, so the first of two near-equal
                // points is kept.
                if (t + 0.0001f >= bestRayT)
                    continue;

                bestRayT = t;
                bestEnt = i;
                bestX = sgp.XReal;
                bestY = sgp.YReal;
                bestZ = sgp.ZReal;
                bestSx = sx;
                bestSy = sy;
            }

            // Without a better candidate, these assignments write back the original values
            // unchanged.
            snap.X = bestX;
            snap.Y = bestY;
            snap.Z = bestZ;
            snap.EntityIndex = bestEnt;
            snap.ScreenX = bestSx;
            snap.ScreenY = bestSy;
        }

        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
            {
                // Returning whether a hover existed tells the caller if a redraw is needed to
                // erase the old preview.
                bool hadHover = _hasHover;
                ClearHoverPreview();
                return hadHover;
            }

            MainForm? mf = MainForm.TryGetMainForm();
            if (mf == null)
                return false;

            bool midDraw = Myglobals.drowclick == 1;
            mf.GlShearWallDrawGetStart(out double startX, out double startY, out double startZ);
            // Before the first click there is no start point, so the snap origin is the plan
            // origin at the resolved drawing-plane Z.
            if (!midDraw)
            {
                startX = startY = 0;
                if (!TryResolvePlaneZ(out startZ))
                    startZ = 0;
            }

            double drawPlaneZ = startZ;
            // The filter is cleared before it is set and again in the finally block, so no filter
            // from an earlier call or exception leaks into other osnap users.
            GlFrameOsnap.ClearPlaneFilter();
            bool usingCutPlaneFilter = false;
            bool hit;
            GlFrameOsnap.Result snap;
            try
            {
                if (midDraw)
                {
                    // Mid-draw snaps are limited to a horizontal plane at the start elevation,
                    // with 0.02 tolerance, so the wall end stays on the wall's story.
                    GlFrameOsnap.SetPlaneFilter(0, 0, drawPlaneZ, 0, 0, 1, 0.02);
                }
                else if (GlExplorerSectionNav.TryGetElevationCutPlaneDefinition(
                             out double cutAx, out double cutAy, out double cutAz,
                             out double cutBx, out double cutBy, out double cutBz))
                {
                    // Before the first click, an active elevation section restricts snapping to
                    // that cut plane.
                    GlFrameOsnap.SetPlaneFilter(cutAx, cutAy, cutAz, cutBx, cutBy, cutBz, 0.02);
                    usingCutPlaneFilter = true;
                }

                hit = GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH,
                    startX, startY, startZ, midDraw, out snap);

                // On a snap miss, free pick is tried next; the horizontal plane filter is added
                // only when no cut-plane filter is already active.
                if (!hit)
                {
                    if (!midDraw && !usingCutPlaneFilter)
                        GlFrameOsnap.SetPlaneFilter(0, 0, drawPlaneZ, 0, 0, 1, 0.02);
                    hit = GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out snap);
                }
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }

            if (!hit)
            {
                // Last resort: intersect the mouse ray with the drawing plane and tag the point
                // "WorkPlane", which later enables polar/ortho assist and marks it as a
                // non-geometric snap.
                if (GlPick.TryRayHitDraderexZPlane(mouseX, mouseY, viewW, viewH, drawPlaneZ, out double wallX, out double wallY))
                    snap = new GlFrameOsnap.Result { Hit = true, X = wallX, Y = wallY, Z = drawPlaneZ, LegacyType = "WorkPlane" };
                else
                {
                    bool hadHover = _hasHover;
                    ClearHoverPreview();
                    return hadHover;
                }

                hit = true;
            }

            if (hit)
            {
                // Mid-draw, Z is forced to the start elevation; otherwise, stacked grid points are
                // resolved toward the camera.
                if (midDraw)
                    snap.Z = drawPlaneZ;
                else
                    PreferCoVerticalGridClosestToCamera(mouseX, mouseY, viewW, viewH, ref snap);

                // Polar/ortho assist adjusts only free work-plane picks, so a snapped grid, joint
                // or wall point is never moved off its target.
                if (midDraw && AllowsPolarOrthoAssist(snap.LegacyType))
                    GlFrameOsnap.TryApplyPolarOrthoAssist(startX, startY, drawPlaneZ, ref snap, false);
                else
                    GlFrameOsnap.ClearPolarOrthoAssist();

                double hz = midDraw ? drawPlaneZ : snap.Z;
                bool geom = IsGeomSnap(snap.LegacyType);
                string legStr = snap.LegacyType ?? string.Empty;
                // Changes below 1e-6 are ignored, so sub-pixel jitter does not trigger redraws.
                bool changed = !_hasHover || _geomSnap != geom ||
                               Math.Abs(_hoverX - snap.X) > 1e-6 ||
                               Math.Abs(_hoverY - snap.Y) > 1e-6 ||
                               Math.Abs(_hoverZ - hz) > 1e-6 ||
                               _snapType != legStr ||
                               _snapEntity != snap.EntityIndex;

                _hasHover = true;
                _geomSnap = geom;
                _hoverX = snap.X;
                _hoverY = snap.Y;
                _hoverZ = hz;
                _snapType = legStr;
                _snapEntity = snap.EntityIndex;
                _snapScreenX = snap.ScreenX;
                _snapScreenY = snap.ScreenY;

                // Order matters: the hover must reach MainForm before the length-cell constraint
                // is applied and read back into the hover fields.
                mf.GlShearWallDrawSetHover(_hoverX, _hoverY, _hoverZ);
                ApplyConstraintFromLengthCell();

                if (changed)
                    RefreshPlanLivePreviewIfPreferred();

                // The change flag is computed before the constraint runs, so it reflects the raw
                // snap.
                return changed;
            }

            bool hoverCleared = _hasHover;
            ClearHoverPreview();
            return hoverCleared;
        }

        private static bool IsGeomSnap(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType)) return false;
            // An empty type is not geometric; every other type except "WorkPlane" counts as a
            // geometric snap for the marker style.
            return legacyType != "WorkPlane";
        }

        /// <summary>Polar/ortho assist only for free work-plane picks, not grid/joint/wall snaps.</summary>
        private static bool AllowsPolarOrthoAssist(string legacyType)
        {
            // An empty type allows assist, like a work-plane pick.
            if (string.IsNullOrEmpty(legacyType)) return true;
            return legacyType == "WorkPlane";
        }

        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
                return false;

            MainForm? mf = MainForm.TryGetMainForm();
            if (mf == null || mf.IsDisposed)
                return true;

            // The hover is refreshed at the click position, so the click uses the point under the
            // mouse rather than a stale one.
            TryUpdateHover(mouseX, mouseY, viewW, viewH);
            if (!_hasHover)
                return true;

            // First click: the hover Z is snapped to the nearest story level, and points at or
            // below the base level are ignored.
            if (Myglobals.drowclick == 0)
            {
                if (!TrySnapZToStoryLevel(_hoverZ, out double storyZ, out bool aboveBase))
                    return true;
                if (!aboveBase)
                    return true;
                mf.GlShearWallDrawBeginPoint(_hoverX, _hoverY, storyZ);
                // Starting in this view makes OpenGL the owner of the live preview.
                _livePreviewHost = LivePreviewHost.OpenGl;
                return true;
            }

            // Re-applies any typed length/angle so that the committed end point matches the
            // constrained preview.
            ApplyConstraintFromLengthCell();
            mf.GlShearWallDrawGetStart(out double startX, out double startY, out double startZ);
            double dx = _hoverX - startX;
            double dy = _hoverY - startY;
            double len = Math.Sqrt(dx * dx + dy * dy);
            // A plan length of 0.01 or less is ignored, and the tool stays mid-draw.
            if (len <= 0.01)
                return true;

            // The shell count before commit lets RefreshAfterCommit list the new shells as the
            // indices after it.
            int shellCountBefore = StructuralModelAnalysisBridge.GetShellCount();
            mf.GlShearWallDrawCommit(_hoverX, _hoverY, startZ);
            ClearHoverPreview();
            // The host is reset after commit, so the next wall starts with no owner.
            ResetLivePreviewHost();
            RefreshAfterCommit(shellCountBefore);
            // Every path after the draw-mode check returns true, so the click is consumed even
            // when nothing was placed.
            return true;
        }

        public static void Draw()
        {
            if (!IsDrawMode)
                return;

            // When the plan owns the preview, only the polar/ortho guide is drawn here.
            if (PreferPlanLivePreview)
            {
                if (GlFrameOsnap.HasPolarOrthoAssist)
                    GlFrameOsnap.DrawPolarOrthoGuide();
                return;
            }

            MainForm? mf = MainForm.TryGetMainForm();
            if (mf == null)
                return;

            // The pushed attributes cover every state changed below, including line width;
            // glPopAttrib restores them before the guide is drawn.
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_POLYGON_BIT | Gl.GL_LINE_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Gl.glLineWidth(2.2f);
            if (Myglobals.drowclick == 1 && _hasHover)
            {
                ApplyConstraintFromLengthCell();
                mf.GlShearWallDrawGetStart(out double x1, out double y1, out double topZ);
                double x2 = _hoverX;
                double y2 = _hoverY;
                // MainForm derives the wall bottom from the top elevation, and the start point's Z
                // is treated as the wall top.
                double bottomZ = mf.GlShearWallResolveBottomZ(topZ);
                // A thickness of 0.25 is used when the wall type selected for drawing cannot be
                // read.
                double thick = 0.25;
                try
                {
                    if (WallStoreAccess.TryGetWall(Wall.SelectedToDraw, out var ws) && ws != null)
                        thick = ws.Thickness;
                }
                catch { /* ignore */ }

                // Top edge is drawn more opaque (0.95) than the bottom edge and end verticals
                // (0.75).
                DrawWorldLine(x1, y1, topZ, x2, y2, topZ, LineR, LineG, LineB, 0.95f);
                DrawWorldLine(x1, y1, bottomZ, x2, y2, bottomZ, LineR, LineG, LineB, 0.75f);
                DrawWorldLine(x1, y1, topZ, x1, y1, bottomZ, LineR, LineG, LineB, 0.75f);
                DrawWorldLine(x2, y2, topZ, x2, y2, bottomZ, LineR, LineG, LineB, 0.75f);
                DrawSolidPreview(x1, y1, x2, y2, topZ, bottomZ, thick);
            }

            Gl.glPopAttrib();
            if (GlFrameOsnap.HasPolarOrthoAssist)
                GlFrameOsnap.DrawPolarOrthoGuide();
        }

        public static void DrawLengthOverlay(int vw, int vh)
        {
            if (PreferPlanLivePreview)
                return;
            // Viewports smaller than 2 px in either dimension are skipped.
            if (vw < 2 || vh < 2)
                return;
            if (!TryGetDrawSegment(out double x1, out double y1, out double z1,
                    out double x2, out double y2, out double z2))
                return;
            GlFrameDrawAngleOverlay.DrawHorizontalSegmentWorldOverlay(x1, y1, z1, x2, y2, z2, vw, vh);
        }

        public static bool TryGetLengthInputLayout(int vw, int vh, int boxW, int boxH,
            out int left, out int top, out double length)
        {
            left = top = 0;
            length = 0;
            // Layout comes from the same start-to-hover segment that DrawLengthOverlay draws, so
            // the input box follows the overlay.
            if (!TryGetDrawSegment(out double x1, out double y1, out double z1,
                    out double x2, out double y2, out double z2))
                return false;
            return GlFrameDrawAngleOverlay.TryGetHorizontalSegmentLengthLayout(x1, y1, z1, x2, y2, z2,
                vw, vh, boxW, boxH, out left, out top, out length);
        }

        public static void DrawSnapMarkers()
        {
            if (!IsDrawMode || !_hasHover)
                return;
            // The marker is drawn at the stored hover point, with its style chosen by the snap
            // type and the geometric-snap flag.
            GlSnapMarkers.Draw(_hoverX, _hoverY, _hoverZ, _snapType, _geomSnap);
        }

        private static void RefreshAfterCommit(int shellCountBefore)
        {
            // Marks the document as modified.
            Myglobals.TheFileIsChanged = 1;

            int shellCountAfter = 0;
            try
            {
                shellCountAfter = StructuralModelAnalysisBridge.GetShellCount();
            }
            catch { /* ignore */ }

            // Display surfaces are ensured before any refresh is attempted.
            try { RenderForm.EnsureGlDisplaySurfaces(); } catch { /* ignore */ }

            if (shellCountAfter > shellCountBefore)
            {
                // New shells are assumed to have consecutive indices after the old count. For
                // example, a count going from 10 to 12 gives ids [11, 12].
                var newShellIds = new List<int>(Math.Max(1, shellCountAfter - shellCountBefore));
                for (int s = shellCountBefore + 1; s <= shellCountAfter; s++)
                    newShellIds.Add(s);

                try
                {
                    // A successful targeted refresh returns early; if it throws, control falls
                    // through to the full refresh.
                    RenderForm.RefreshAllOpenAfterSlabAdds(newShellIds);
                    RenderForm.ScheduleDeferredGdiViewsRefresh();
                    return;
                }
                catch { /* fall through */ }
            }

            // Full refresh, used when no new shell appeared or the targeted refresh failed.
            try
            {
                RenderForm.RefreshAllOpenAfterModelChange();
                RenderForm.ScheduleDeferredGdiViewsRefresh();
            }
            catch { /* ignore */ }
        }

        private static void DrawSolidPreview(double x1, double y1, double x2, double y2, double zTop, double zBot, double thick)
        {
            double dx = x2 - x1, dy = y2 - y1;
            double len = Math.Sqrt(dx * dx + dy * dy);
            // A zero-length or zero-thickness wall, or one with equal top and bottom, draws
            // nothing and avoids dividing by a zero length.
            if (len < 1e-9 || thick < 1e-9) return;
            if (Math.Abs(zTop - zBot) < 1e-9) return;

            // (nx, ny) is the unit plan normal, and h is half the thickness along it. For example,
            // from (0,0) to (4,0) with thickness 0.25, n = (0,1) and h = (0,0.125), so the side
            // faces lie at y = ±0.125.
            double nx = -dy / len, ny = dx / len;
            double hx = nx * thick * 0.5, hy = ny * thick * 0.5;

            // Index 0 of the corner array is unused; corners 1–4 form the bottom and 5–8 the top,
            // in the same order.
            double[,] c = new double[9, 3];
            c[1, 0] = x1 - hx; c[1, 1] = y1 - hy; c[1, 2] = zBot;
            c[2, 0] = x1 + hx; c[2, 1] = y1 + hy; c[2, 2] = zBot;
            c[3, 0] = x2 + hx; c[3, 1] = y2 + hy; c[3, 2] = zBot;
            c[4, 0] = x2 - hx; c[4, 1] = y2 - hy; c[4, 2] = zBot;
            c[5, 0] = x1 - hx; c[5, 1] = y1 - hy; c[5, 2] = zTop;
            c[6, 0] = x1 + hx; c[6, 1] = y1 + hy; c[6, 2] = zTop;
            c[7, 0] = x2 + hx; c[7, 1] = y2 + hy; c[7, 2] = zTop;
            c[8, 0] = x2 - hx; c[8, 1] = y2 - hy; c[8, 2] = zTop;

            // Six quads: bottom, top, the two long sides and the two end caps.
            int[,] face =
            {
                { 1, 2, 3, 4 }, { 5, 6, 7, 8 }, { 1, 5, 8, 4 },
                { 2, 6, 7, 3 }, { 1, 2, 6, 5 }, { 4, 3, 7, 8 }
            };

            // Culling is off so that every face shows whatever its winding; the polygon offset
            // pushes the fill back, so the outline loops drawn later are not hidden by it.
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
            Gl.glPolygonOffset(1f, 1f);
            Gl.glColor4f(LineR, LineG, LineB, 0.28f);
            for (int i = 0; i < 6; i++)
            {
                Gl.glBegin(Gl.GL_QUADS);
                for (int j = 0; j < 4; j++)
                {
                    int v = face[i, j];
                    Vertex(c[v, 0], c[v, 1], c[v, 2]);
                }
                Gl.glEnd();
            }
            Gl.glDisable(Gl.GL_POLYGON_OFFSET_FILL);

            // Outlines reuse the face list, so shared edges are drawn more than once.
            Gl.glColor4f(LineR, LineG, LineB, 0.85f);
            Gl.glLineWidth(1.4f);
            for (int i = 0; i < 6; i++)
            {
                Gl.glBegin(Gl.GL_LINE_LOOP);
                for (int j = 0; j < 4; j++)
                {
                    int v = face[i, j];
                    Vertex(c[v, 0], c[v, 1], c[v, 2]);
                }
                Gl.glEnd();
            }
        }

        private static void DrawWorldLine(double x1, double y1, double z1, double x2, double y2, double z2,
            float r, float g, float b, float alpha)
        {
            Gl.glColor4f(r, g, b, alpha);
            Gl.glBegin(Gl.GL_LINES);
            Vertex(x1, y1, z1);
            Vertex(x2, y2, z2);
            Gl.glEnd();
        }

        private static void Vertex(double x, double y, double z)
        {
            // Maps model (x, y, z) with Z up to GL (x, z, -y), so model Z becomes the GL vertical
            // axis.
            Gl.glVertex3f((float)x, (float)z, (float)(-y));
        }
    }
}
