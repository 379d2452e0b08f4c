/*
 * Coordinates several document tabs (Plan, Elev, 3D and embedded tools) that all draw through one
 * shared set of global state in Myglobals and shared render targets. Each ViewportControl carries
 * a ViewSession. Before a tab is drawn or edited, its session is applied to Myglobals and its
 * boxes are bound through ViewRenderTargets; after a classic DROWcls render, the result is
 * captured back into the session. Because that global state belongs to one tab at a time, every
 * path that draws a non-focused tab ends by rebinding the focused session and rebuilding its pick
 * geometry. Static flags and counters stop refresh paths from re-entering each other, and a cached
 * key skips recomputing diagram result buffers when nothing relevant changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Classes.View3D;
using MIBEZO.OpenGL.Enhanced;

namespace MIBEZO.Classes.ViewHosting
{
    /// <summary>Shared session cameras, per-tab independent Plan/Elev/3D, and dirty refresh.</summary>
    public static class DocumentViewService
    {
        /// <summary>
        /// Set only by NotifyViewportActivated. The viewport lookups and the rebind paths use it as
        /// a fallback focus when the session manager has no matching active session.
        /// </summary>
        private static ViewportControl _lastActivated;
        /// <summary>
        /// Re-entrancy guard. While it is true, RefreshAllOpenViews and OnClassicRenderCompleted
        /// return at once, and the story and elevation change methods stop after updating the
        /// title. Renders they trigger therefore cannot start another sibling refresh pass.
        /// </summary>
        private static bool _refreshing;
        /// <summary>
        /// Key of the diagram result buffers last filled. int.MinValue means none, so the first
        /// EnsureDiagramWorkingBuffersForSession call does the work instead of matching a real key.
        /// </summary>
        private static int _liveDiagramBufferKey = int.MinValue;
        /// <summary>
        /// Nesting depth of owned renders. While it is above zero,
        /// TryRedirectClassicRenderToOwnedSessions declines. RenderViewport and
        /// RefreshOpenPlanOverlayForLiveDraw restore the focused session only when the count falls
        /// back to zero, so a batch of renders restores once at the end rather than once per tab.
        /// </summary>
        private static int _ownedViewportRenderDepth;
        /// <summary>
        /// Generation counter folded into every buffer key. InvalidateDiagramWorkingBuffers bumps
        /// it, so keys built afterwards differ from the stored one even when a session's diagram
        /// settings are unchanged.
        /// </summary>
        private static int _diagramBufferGeneration;

        /// <summary>
        /// Container of every open viewport. Nearly every public method here treats a null host, or
        /// DocumentViewsEnabled being false, as classic single-window mode: it either returns or
        /// falls back to direct DROWcls calls.
        /// </summary>
        public static ViewSplitHost SplitHost { get; set; }
        public static bool DocumentViewsEnabled { get; set; }
        /// <summary>When true, section designer modeless Forms open as document tabs inside the main window.</summary>
        public static bool OpenSectionDesignerAsDocumentTab { get; set; }
        /// <summary>When true, the beam section designer opens as a document tab.</summary>
        public static bool OpenBeamDesignerAsDocumentTab { get; set; }
        /// <summary>When true, owned document tabs are not rendered.</summary>
        public static bool SuppressAutoRender { get; set; }

        public static bool SuppressTabUi { get; set; }

        /// <summary>Viewport that last received Activated (for section selection routing).</summary>
        public static ViewportControl LastActivated => _lastActivated;

        /// <summary>Ensures <see cref="DROWcls.levelValue"/> is valid before owning Plan/Elev renders.</summary>
        public static void EnsurePlanLevelsReady()
        {
            // Fast path: at least two level entries and a story index in 1..Length-1. Index 0 is
            // never accepted as a story, so with five entries only stories 1 to 4 are valid.
            if (DROWcls.levelValue != null && DROWcls.levelValue.Length >= 2
                && Myglobals.SelectedStory >= 1
                && Myglobals.SelectedStory < DROWcls.levelValue.Length)
                return;
            // Recomputes the level table. Any exception is swallowed, and the checks below decide
            // what to do with whatever table results.
            try
            {
                var calc = new DROWcls();
                calc.CalculateGridPointReal();
            }
            catch { }

            // Still fewer than two levels: SelectedStory is left as it is. RenderViewport checks
            // the same condition and skips Plan and Elev drawing.
            if (DROWcls.levelValue == null || DROWcls.levelValue.Length < 2)
                return;
            // An out-of-range story is replaced by the default story, and a default outside
            // 1..Length-1 becomes 1. Example: with AllLevels below 1 the core returns Max(1,
            // SelectedStory), say 9, and with Length 4 that is clamped to 1.
            if (Myglobals.SelectedStory < 1 || Myglobals.SelectedStory >= DROWcls.levelValue.Length)
            {
                // Uses the core variant, not ResolveDefaultPlanStoryIndex, because the public
                // method calls this one first and would recurse.
                int pick = ResolveDefaultPlanStoryIndexCore();
                if (pick < 1 || pick >= DROWcls.levelValue.Length)
                    pick = 1;
                Myglobals.SelectedStory = pick;
            }
        }

        /// <summary>Resets 3D orbit to the default angles (DX 35, DY 50, sector 8) for a fresh model.</summary>
        public static void ApplyDefault3DOrbitAngles()
        {
            // If the orbit camera throws, only the two angles are written to Myglobals. The sector
            // and the two boolean arguments are not applied on that path.
            try
            {
                View3DOrbitCamera.ApplyAngles(
                    35d,
                    50d,
                    8f,
                    true,
                    true);
            }
            catch
            {
                Myglobals.valDX = 35d;
                Myglobals.valDY = 50d;
            }
        }

        /// <summary>Planned default story for a fresh model when no per-tab story is stored yet.</summary>
        public static int ResolveDefaultPlanStoryIndex()
        {
            // Levels are prepared first so the search in the core sees a filled table.
            EnsurePlanLevelsReady();
            return ResolveDefaultPlanStoryIndexCore();
        }

        /// <summary>
        /// Picks the level index whose elevation matches story 1 as reported by
        /// StructuralModelAnalysisBridge. If none matches, it takes the level at elevation zero,
        /// and otherwise 1. Matches use a 0.001 tolerance, and index 0 is never searched.
        /// </summary>
        private static int ResolveDefaultPlanStoryIndexCore()
        {
            // No level table: keep the current story but never go below 1, so SelectedStory 0
            // gives 1.
            if (DROWcls.levelValue == null || DROWcls.AllLevels < 1)
                return Math.Max(1, Myglobals.SelectedStory);
            try
            {
                if (StructuralModelAnalysisBridge.GetStoryNumbers() >= 1)
                {
                    double plannedElev = StructuralModelAnalysisBridge.GetStoryLevel(1);
                    // Both bounds keep n a valid array index even if AllLevels and Length
                    // disagree. Example: levels at indices 1..3 of -3.0, 0.0 and 3.0, with story 1
                    // at -3.0, returns 1.
                    for (int n = 1; n <= DROWcls.AllLevels && n < DROWcls.levelValue.Length; n++)
                    {
                        if (Math.Abs(DROWcls.levelValue[n] - plannedElev) <= 0.001)
                            return n;
                    }
                }
            }
            catch { }
            // Fallback when the bridge has no stories, has no matching level, or throws: the first
            // level within 0.001 of zero. In the example above that is index 2.
            for (int n = 1; n <= DROWcls.AllLevels && n < DROWcls.levelValue.Length; n++)
            {
                if (Math.Abs(DROWcls.levelValue[n]) <= 0.001)
                    return n;
            }
            // No level at zero either, so the lowest story index is used.
            return 1;
        }

        /// <summary>
        /// Records the viewport as last activated and binds its render targets. It then mirrors the
        /// view kind into the legacy Myglobals window flags and the SelectedPlan string, which
        /// IsActivePlanView and IsActiveElevView fall back to outside document mode.
        /// </summary>
        public static void NotifyViewportActivated(ViewportControl vp)
        {
            if (vp == null) return;
            // The previous kind is read before _lastActivated is overwritten, so the length-entry
            // overlay can be hidden for the view being left.
            var prevKind = _lastActivated?.Session?.Kind;
            // A switch is a change of session by reference, not of kind. Moving between two Plan
            // tabs is a switch; re-activating the same tab is not. On the first activation
            // _lastActivated is null, so it counts as a switch.
            bool viewSwitch = !ReferenceEquals(_lastActivated?.Session, vp.Session);
            _lastActivated = vp;
            ViewRenderTargets.BindViewport(vp);
            var mainForm = MainForm.TryGetMainForm();
            // 3D navigation level-of-detail is aborted only on an actual switch.
            if (viewSwitch)
                mainForm?.Abort3dNavigationLodForTabSwitch();
            switch (vp.Session.Kind)
            {
                case ViewKind.Plan:
                    Myglobals.ShowPlaneWindow = 1;
                    Myglobals.SelectedPlan = "Plan";
                    break;
                case ViewKind.Elev:
                    Myglobals.ShowEleveWindow = 1;
                    Myglobals.SelectedPlan = "ELEV";
                    break;
                case ViewKind.View3D:
                    Myglobals.Show3DWindow = 1;
                    Myglobals.SelectedPlan = "3D";
                    break;
                // Both 3D kinds map to the same legacy flag and string.
                case ViewKind.View3DRendered:
                    Myglobals.Show3DWindow = 1;
                    Myglobals.SelectedPlan = "3D";
                    break;
                // Designer, sheet and other tool kinds leave the legacy flags and SelectedPlan as
                // they were.
                case ViewKind.SectionDesigner:
                    break;
                case ViewKind.BeamDesigner:
                    break;
                case ViewKind.Sheet:
                    break;
                case ViewKind.ColumnDesigner:
                    break;
                case ViewKind.ShearWallDesigner:
                    break;
                case ViewKind.ShearWallPier:
                    break;
                case ViewKind.StairDesigner:
                    break;
                case ViewKind.FoundationDesigner:
                    break;
            }

            // Only Plan and Elev tabs restore the extruded display flags from the menus on
            // activation.
            if ((vp.Session.Kind == ViewKind.Plan || vp.Session.Kind == ViewKind.Elev))
            {
                mainForm?.RestoreExtrudedDisplayFlagsFromMenus();
            }

            // Hide the length-entry overlay when switching to another view.
            if (viewSwitch && mainForm != null && !mainForm.IsDisposed)
                mainForm.HideLengthInputCellsOnLeaveDocumentView(prevKind, vp.Session.Kind);
        }

        /// <summary>
        /// Per-kind switches read by OnClassicRenderCompleted. When one is set, sibling tabs of
        /// that kind are not re-rendered after a classic render. Callers such as
        /// RedrawActiveViewsForDiagram save the previous value and restore it in finally, so an
        /// outer setting survives.
        /// </summary>
        public static bool SuppressSiblingPlanRefresh { get; set; }
        public static bool SuppressSiblingElevRefresh { get; set; }
        public static bool SuppressSibling3dRefresh { get; set; }
        /// <summary>
        /// This flag also sends OnClassicRenderCompleted down its early path. There it rebinds and
        /// reapplies the last activated session, when that session is of the rendered kind, instead
        /// of rendering siblings.
        /// </summary>
        public static bool SuppressSiblingRefreshForSelectionDrag { get; set; }

        /// <summary>Rubber-band / window selection in progress — keep other open tabs parked on session backups.</summary>
        public static bool IsInteractiveDrawPreviewActive()
        {
            // Returns true as soon as any of these global flags shows an ongoing interactive
            // operation, or the main form reports a document rubber band. OnClassicRenderCompleted
            // and TryOverlayDraw use the result to hold back sibling renders and blank overlays.
            if (Myglobals.drowclick == 1) return true;
            if (Myglobals.LineMove2dVisible == 1 || Myglobals.LineMove2dFVisible == 1) return true;
            if (Myglobals.LineMoveelevVisible == 1 || Myglobals.LineMoveelevFVisible == 1) return true;
            if (Myglobals.LineMove3dVisible == 1) return true;
            // Only paste values 1, 2 and 3 count; any other value falls through to the next check.
            if (Myglobals.PasteVariable == 1 || Myglobals.PasteVariable == 2 || Myglobals.PasteVariable == 3) return true;
            if (Myglobals.AriaSelected != 0 || Myglobals.AriaSelectedELEV != 0) return true;
            if (Myglobals.ClickOnPicture1ToEdit == 1) return true;
            var main = MainForm.TryGetMainForm();
            if (main != null && main.DocumentSelectionRubberBandActive) return true;
            return false;
        }

        /// <summary>Plan / 3D GL overlay is the same control for every tab of that kind — only draw for the active session.</summary>
        public static bool IsOverlayForFocusedSession(ViewKind kind, PictureBox overlay)
        {
            // Outside document mode, or with no overlay, the answer is true. It is also true when
            // there is no focused session.
            if (!DocumentViewsEnabled || overlay == null)
                return true;
            var focused = GetFocusedDocumentViewport();
            if (focused?.Session == null) return true;
            // A focused tab of another kind means this overlay is not the focused one. Example:
            // with an Elev tab focused, asking about a Plan overlay gives false.
            if (focused.Session.Kind != kind) return false;
            // Same kind: only the focused viewport's own overlay box qualifies, since tabs of one
            // kind may share the control.
            return ReferenceEquals(overlay, focused.OverlayBox);
        }

        /// <summary>Inactive viewports keep empty overlays during rubber-band draw (active tab draws).</summary>
        public static void ClearInactiveOverlaysExceptActive()
        {
            if (!DocumentViewsEnabled || SplitHost == null) return;
            // With no active session the second skip never applies, so every overlay is blanked.
            var active = ViewSessionManager.Shared.ActiveSession;
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session == null || vp.OverlayBox == null || vp.OverlayBox.IsDisposed) continue;
                if (active != null && ReferenceEquals(vp.Session, active)) continue;
                BlankViewportOverlay(vp);
            }
        }

        /// <summary>
        /// Replaces a viewport's overlay image with a fully transparent 32-bit ARGB bitmap of the
        /// overlay size.
        /// </summary>
        private static void BlankViewportOverlay(ViewportControl vp)
        {
            if (vp?.OverlayBox == null || vp.OverlayBox.IsDisposed) return;
            int w = vp.OverlayBox.ClientSize.Width;
            int h = vp.OverlayBox.ClientSize.Height;
            // A collapsed overlay borrows the base box size, with a 2 px floor. Example: an
            // overlay of 0x0 over a base of 800x600 gives 800x600; with no base box it gives 2x2.
            if (w < 2) w = Math.Max(2, vp.BaseBox?.ClientSize.Width ?? 2);
            if (h < 2) h = Math.Max(2, vp.BaseBox?.ClientSize.Height ?? 2);
            // Any exception, such as a failed bitmap allocation, is swallowed and the previous
            // image stays.
            try
            {
                var blank = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (var g = Graphics.FromImage(blank))
                    g.Clear(Color.Transparent);
                // The old image is disposed only after the new one is assigned, so the box never
                // holds a disposed image.
                var old = vp.OverlayBox.Image;
                vp.OverlayBox.Image = blank;
                old?.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Draws one viewport through the classic DROWcls renderer. Its session is pushed into
        /// Myglobals, the matching render call runs against the bound targets, and the resulting
        /// state is captured back into the session.
        /// </summary>
        public static void RenderViewport(ViewportControl vp)
        {
            if (vp?.Session == null) return;
            // Skipped when auto-render is suppressed, for embedded tool tabs, and further down for
            // base boxes smaller than 20 px in either direction.
            if (SuppressAutoRender) return;
            if (ViewKindUtil.IsEmbeddedTool(vp.Session.Kind)) return;
            // Plan and Elev need a level table; with fewer than two levels nothing is drawn.
            if (vp.Session.Kind == ViewKind.Plan || vp.Session.Kind == ViewKind.Elev)
            {
                EnsurePlanLevelsReady();
                if (DROWcls.levelValue == null || DROWcls.levelValue.Length < 2)
                    return;
            }
            if (vp.BaseBox.Width < 20 || vp.BaseBox.Height < 20) return;

            // Counting this render as owned makes TryRedirectClassicRenderToOwnedSessions decline
            // while the draw calls below run.
            _ownedViewportRenderDepth++;
            try
            {
            // The order matters: size the bitmap from layout, bind the targets, then apply the
            // session. That way the renderer reads this tab's camera and draws into bitmaps of
            // this tab's size.
            vp.SyncBitmapSizeFromLayout();
            ViewRenderTargets.BindViewport(vp);
            vp.Session.ApplyToMyglobals();
            // Diagram buffer failures are swallowed, so a missing result set does not stop the
            // geometry draw.
            try { EnsureDiagramWorkingBuffersForSession(vp.Session); } catch { }
            if (vp.Session.Kind == ViewKind.Plan)
            {
                // Clears the Plan Tahreek flag before drawing. OnClassicRenderCompleted sends a
                // set flag down its early path, which skips sibling refresh.
                Myglobals.TahreekMaskat2d = 0;
                var mf = MainForm.TryGetMainForm();
                mf?.RestoreExtrudedDisplayFlagsFromMenus();
                ForSchemes.EnsurePlanArchLoadedForSelectedStory();
            }
            else if (vp.Session.Kind == ViewKind.Elev)
            {
                Myglobals.TahreekMaskatelev = 0;
                var mf = MainForm.TryGetMainForm();
                mf?.RestoreExtrudedDisplayFlagsFromMenus();
                ForSchemes.EnsureElevArchLoadedForSelectedElev();
            }
            // Only Plan, Elev and View3D issue a draw. Other non-embedded kinds still go through
            // apply, capture and the overlay step.
            var draw = new DROWcls();
            switch (vp.Session.Kind)
            {
                case ViewKind.Plan:
                    Myglobals.ShowPlaneWindow = 1;
                    draw.Render2d();
                    break;
                case ViewKind.Elev:
                    Myglobals.ShowEleveWindow = 1;
                    draw.Renderelev();
                    break;
                case ViewKind.View3D:
                    Myglobals.Show3DWindow = 1;
                    draw.Render3d();
                    break;
            }
            // Captures what the render left in Myglobals back into this tab's session, with all
            // three flags clear.
            vp.Session.CaptureFromMyglobals(false, false, false);
            TryOverlayDraw(vp);
            }
            finally
            {
                // Only the outermost owned render restores the focused session; renders nested
                // inside a batch leave that to the batch.
                _ownedViewportRenderDepth--;
                if (_ownedViewportRenderDepth == 0)
                    RestoreActiveSessionAfterInactiveRender(vp);
            }
        }

        /// <summary>After rendering an inactive tab, rebind <see cref="Myglobals"/> to the focused model view.</summary>
        private static void RestoreActiveSessionAfterInactiveRender(ViewportControl painted)
        {
            // Restores only when the painted tab is not the active session. Painting the focused
            // tab already left Myglobals bound to it.
            if (painted?.Session == null) return;
            var focused = ViewSessionManager.Shared.ActiveSession;
            if (focused == null || ReferenceEquals(painted.Session, focused)) return;
            RestoreFocusedSessionAfterCrossKindRender();
        }

        /// <summary>Redirects classic <see cref="DROWcls.Render2d"/>/Render3d/Renderelev when another model kind is focused.</summary>
        public static bool TryRedirectClassicRenderToOwnedSessions(ViewKind kind)
        {
            // Returns false outside document mode, during an owned render, while auto-render is
            // suppressed, with no focused tab, or when the focused tab is already of this kind.
            // Otherwise every open tab of the kind is rendered through its own session, and the
            // method returns true.
            if (!DocumentViewsEnabled || SplitHost == null) return false;
            if (_ownedViewportRenderDepth > 0) return false;
            if (SuppressAutoRender) return false;

            var focused = GetFocusedDocumentViewport();
            if (focused?.Session == null) return false;
            if (focused.Session.Kind == kind) return false;

            // The depth increment makes each RenderViewport below skip its own restore. The
            // finally block restores once, even if a render throws.
            _ownedViewportRenderDepth++;
            try
            {
                foreach (var vp in SplitHost.AllViewports())
                {
                    if (vp?.Session == null) continue;
                    if (vp.Session.Kind != kind) continue;
                    RenderViewport(vp);
                }
            }
            finally
            {
                _ownedViewportRenderDepth--;
                RestoreFocusedSessionAfterCrossKindRender();
            }
            return true;
        }

        /// <summary>
        /// Prefers _lastActivated over the manager's active session. It rebinds that tab, applies
        /// its session to Myglobals, reloads arch data for its story or elevation, and rebuilds
        /// pick geometry for its kind.
        /// </summary>
        private static void RestoreFocusedSessionAfterCrossKindRender()
        {
            var focused = _lastActivated ?? GetFocusedDocumentViewport();
            if (focused?.Session == null) return;
            ViewRenderTargets.BindViewport(focused);
            focused.Session.ApplyToMyglobals();
            if (focused.Session.Kind == ViewKind.Plan)
            {
                ForSchemes.EnsurePlanArchLoadedForSelectedStory();
                RebuildPlanPickGeometryFromLiveCamera();
            }
            else if (focused.Session.Kind == ViewKind.Elev)
            {
                ForSchemes.EnsureElevArchLoadedForSelectedElev();
                RebuildElevPickGeometryFromLiveCamera();
            }
            else if (focused.Session.Kind == ViewKind.View3D)
            {
                Rebuild3dPickGeometryFromLiveCamera();
            }
        }

        /// <summary>
        /// Draws the overlay for a freshly rendered viewport. During a live draw preview only one
        /// viewport may draw; the others get blank overlays.
        /// </summary>
        private static void TryOverlayDraw(ViewportControl vp)
        {
            var mf = MainForm.TryGetMainForm();
            if (mf == null || vp == null || vp.Session == null) return;
            if (IsInteractiveDrawPreviewActive())
            {
                // Plan-preview mode: only the active Plan viewport keeps its overlay, and every
                // other viewport of any kind is blanked.
                if (GlShearWallDraw.PreferPlanLivePreview)
                {
                    var activePlan = GetActivePlanViewport();
                    if (vp.Session.Kind != ViewKind.Plan || activePlan == null || !ReferenceEquals(vp, activePlan))
                    {
                        BlankViewportOverlay(vp);
                        return;
                    }
                }
                else if (GlShearWallDraw.OpenGlOwnsLivePreview)
                {
                    // GL-preview mode: every Plan overlay is blanked, and of the other kinds only
                    // the active session's viewport draws.
                    if (vp.Session.Kind == ViewKind.Plan)
                    {
                        BlankViewportOverlay(vp);
                        return;
                    }
                    var previewSession = ViewSessionManager.Shared.ActiveSession;
                    if (previewSession == null || !ReferenceEquals(vp.Session, previewSession))
                    {
                        BlankViewportOverlay(vp);
                        return;
                    }
                }
                else
                {
                    // Default preview mode: only the active session's viewport draws.
                    var previewSession = ViewSessionManager.Shared.ActiveSession;
                    if (previewSession == null || !ReferenceEquals(vp.Session, previewSession))
                    {
                        BlankViewportOverlay(vp);
                        return;
                    }
                }
            }
            // Outside a preview, each Plan, Elev and View3D viewport refreshes its overlay through
            // the main form; other kinds have no overlay here.
            switch (vp.Session.Kind)
            {
                case ViewKind.Plan:
                    mf.DocumentView_RefreshPlanOverlay();
                    break;
                case ViewKind.Elev:
                    mf.DocumentView_RefreshElevOverlay();
                    break;
                case ViewKind.View3D:
                    mf.DocumentView_RefreshView3DOverlay();
                    break;
            }
        }

        /// <summary>
        /// Re-renders every open tab, then restores the session that was active before the pass.
        /// </summary>
        public static void RefreshAllOpenViews()
        {
            if (!DocumentViewsEnabled || SplitHost == null) return;
            if (_refreshing) return;
            _refreshing = true;
            try
            {
                var activeSession = ViewSessionManager.Shared.ActiveSession;
                // The viewport list is snapshotted once and reused for the rebind pass, so both
                // passes see the same viewports.
                var list = new List<ViewportControl>();
                foreach (var vp in SplitHost.AllViewports())
                    list.Add(vp);
                foreach (var vp in list)
                    RenderViewport(vp);

                // Rendering each tab left Myglobals bound to the last one drawn. The active tab is
                // rebound, reapplied and set active again. Only Plan and Elev pick geometry is
                // rebuilt here.
                if (activeSession != null)
                {
                    foreach (var vp in list)
                    {
                        if (ReferenceEquals(vp.Session, activeSession))
                        {
                            ViewRenderTargets.BindViewport(vp);
                            vp.Session.ApplyToMyglobals();
                            if (activeSession.Kind == ViewKind.Plan)
                                ForSchemes.EnsurePlanArchLoadedForSelectedStory();
                            else if (activeSession.Kind == ViewKind.Elev)
                                ForSchemes.EnsureElevArchLoadedForSelectedElev();
                            ViewSessionManager.Shared.SetActive(vp.Session);
                            break;
                        }
                    }
                    if (activeSession.Kind == ViewKind.Plan)
                        RebuildPlanPickGeometryFromLiveCamera();
                    else if (activeSession.Kind == ViewKind.Elev)
                        RebuildElevPickGeometryFromLiveCamera();
                }
            }
            finally
            {
                _refreshing = false;
            }
        }

        /// <summary>
        /// Runs after a classic render of the given kind to bring sibling tabs of that kind up to
        /// date. A classic render draws into the kind's shared base box, so the tab that owns that
        /// box is treated as live and its session is captured first.
        /// </summary>
        public static void OnClassicRenderCompleted(ViewKind kind)
        {
            if (!DocumentViewsEnabled || SplitHost == null) return;
            if (_refreshing) return;

            bool liveDrawPreview = IsInteractiveDrawPreviewActive();
            // While any of these camera flags is 1, the early path below runs and no sibling is
            // rendered.
            bool viewChanged = Myglobals.TahreekMaskat2d == 1
                || Myglobals.TahreekMaskat3d == 1
                || Myglobals.TahreekMaskatelev == 1
                || Myglobals.MoveVeiw == 1
                || Myglobals.Rotate3DVeiw == 1;

            if (viewChanged || liveDrawPreview || SuppressSiblingRefreshForSelectionDrag)
            {
                // During a live preview, only the viewport owning the shared base box captures
                // state, and overlays of every tab but the active one are blanked.
                if (liveDrawPreview)
                {
                    var refreshBase = kind == ViewKind.Plan ? ViewRenderTargets.PlanBase
                        : kind == ViewKind.Elev ? ViewRenderTargets.ElevBase
                        : ViewRenderTargets.View3DBase;
                    foreach (var vp in SplitHost.AllViewports())
                    {
                        if (vp?.Session == null || vp.Session.Kind != kind) continue;
                        if (!ReferenceEquals(vp.BaseBox, refreshBase)) continue;
                        vp.Session.CaptureFromMyglobals(false, false, false);
                        break;
                    }
                    ClearInactiveOverlaysExceptActive();
                }

                // Selection drag on a tab of this kind: it is rebound and reapplied and its pick
                // geometry is rebuilt. Otherwise the last activated tab only has its targets
                // rebound.
                if (SuppressSiblingRefreshForSelectionDrag && _lastActivated != null
                    && _lastActivated.Session != null && _lastActivated.Session.Kind == kind)
                {
                    ViewRenderTargets.BindViewport(_lastActivated);
                    _lastActivated.Session.ApplyToMyglobals();
                    if (kind == ViewKind.Plan)
                        RebuildPlanPickGeometryFromLiveCamera();
                    else if (kind == ViewKind.Elev)
                        RebuildElevPickGeometryFromLiveCamera();
                    else if (kind == ViewKind.View3D)
                        Rebuild3dPickGeometryFromLiveCamera();
                }
                else if (_lastActivated != null)
                    ViewRenderTargets.BindViewport(_lastActivated);
                return;
            }

            _refreshing = true;
            try
            {
                // Each Plan or Elev session's story or elevation index is recorded before
                // rendering, so it can be put back if a render changes it.
                var storedIndices = new Dictionary<ViewSession, int>();
                if (kind == ViewKind.Plan || kind == ViewKind.Elev)
                {
                    foreach (var vp in SplitHost.AllViewports())
                    {
                        if (vp?.Session == null || vp.Session.Kind != kind) continue;
                        storedIndices[vp.Session] = kind == ViewKind.Plan
                            ? vp.Session.SelectedStory
                            : vp.Session.SelectedElevN;
                    }
                }

                // The live viewport is the one whose base box is the kind's shared render target;
                // its session takes the classic render's result.
                var liveBase = kind == ViewKind.Plan ? ViewRenderTargets.PlanBase
                    : kind == ViewKind.Elev ? ViewRenderTargets.ElevBase
                    : ViewRenderTargets.View3DBase;
                ViewportControl liveViewport = null;
                foreach (var vp in SplitHost.AllViewports())
                {
                    if (vp.Session.Kind != kind) continue;
                    if (!ReferenceEquals(vp.BaseBox, liveBase)) continue;
                    liveViewport = vp;
                    vp.Session.CaptureFromMyglobals(false, false, false);
                    break;
                }

                // liveIndex selects which siblings show the same story or elevation. It comes from
                // the live viewport, else the last activated tab of this kind, else Myglobals. It
                // stays -1 for View3D.
                int liveIndex = -1;
                if (kind == ViewKind.Plan)
                {
                    if (liveViewport?.Session != null)
                        liveIndex = liveViewport.Session.SelectedStory;
                    else if (_lastActivated?.Session != null && _lastActivated.Session.Kind == ViewKind.Plan)
                        liveIndex = _lastActivated.Session.SelectedStory;
                    else
                        liveIndex = Myglobals.SelectedStory;
                }
                else if (kind == ViewKind.Elev)
                {
                    if (liveViewport?.Session != null)
                        liveIndex = liveViewport.Session.SelectedElevN;
                    else if (_lastActivated?.Session != null && _lastActivated.Session.Kind == ViewKind.Elev)
                        liveIndex = _lastActivated.Session.SelectedElevN;
                    else
                        liveIndex = Myglobals.SelectedelevN;
                }

                // Siblings render only when no suppression flag is set. For Plan and Elev with
                // liveIndex of at least 1, they must also show that index. Example: with live
                // story 3 and siblings on stories 3 and 5, only the story-3 sibling renders;
                // View3D siblings all render.
                foreach (var vp in SplitHost.AllViewports())
                {
                    if (vp.Session.Kind != kind) continue;
                    if (ReferenceEquals(vp.BaseBox, liveBase)) continue;
                    if (kind == ViewKind.Plan && SuppressSiblingPlanRefresh) continue;
                    if (kind == ViewKind.Elev && SuppressSiblingElevRefresh) continue;
                    if (kind == ViewKind.View3D && SuppressSibling3dRefresh) continue;
                    if (SuppressSiblingRefreshForSelectionDrag) continue;
                    if (kind == ViewKind.Plan && liveIndex >= 1 && vp.Session.SelectedStory != liveIndex) continue;
                    if (kind == ViewKind.Elev && liveIndex >= 1 && vp.Session.SelectedElevN != liveIndex) continue;
                    RenderViewport(vp);
                }

                // Recorded indices that changed are put back when the recorded value is at least
                // 1, and the tab title is updated to match.
                if (storedIndices.Count > 0)
                {
                    foreach (var vp in SplitHost.AllViewports())
                    {
                        int stored;
                        if (vp?.Session == null || !storedIndices.TryGetValue(vp.Session, out stored)) continue;
                        if (kind == ViewKind.Plan && vp.Session.SelectedStory != stored && stored >= 1)
                        {
                            vp.Session.SelectedStory = stored;
                            vp.Session.RefreshTitle();
                            SplitHost.HostContaining(vp)?.UpdateTabTitle(vp);
                        }
                        else if (kind == ViewKind.Elev && vp.Session.SelectedElevN != stored && stored >= 1)
                        {
                            vp.Session.SelectedElevN = stored;
                            vp.Session.RefreshTitle();
                            SplitHost.HostContaining(vp)?.UpdateTabTitle(vp);
                        }
                    }
                }

                // Rebinding: a last activated tab of this kind is reapplied fully. One of another
                // kind only gets its diagram state applied. With no activated tab, the live
                // viewport is reapplied.
                if (_lastActivated != null && _lastActivated.Session.Kind == kind)
                {
                    ViewRenderTargets.BindViewport(_lastActivated);
                    _lastActivated.Session.ApplyToMyglobals();
                    if (kind == ViewKind.Plan)
                    {
                        ForSchemes.EnsurePlanArchLoadedForSelectedStory();
                        RebuildPlanPickGeometryFromLiveCamera();
                    }
                    else if (kind == ViewKind.Elev)
                    {
                        ForSchemes.EnsureElevArchLoadedForSelectedElev();
                        RebuildElevPickGeometryFromLiveCamera();
                    }
                    else if (kind == ViewKind.View3D)
                    {
                        Rebuild3dPickGeometryFromLiveCamera();
                    }
                }
                else if (_lastActivated != null)
                {
                    ViewRenderTargets.BindViewport(_lastActivated);
                    _lastActivated.Session.ApplyDiagramStateToMyglobals();
                }
                else if (liveViewport != null)
                {
                    ViewRenderTargets.BindViewport(liveViewport);
                    liveViewport.Session.ApplyToMyglobals();
                    if (kind == ViewKind.Plan)
                    {
                        ForSchemes.EnsurePlanArchLoadedForSelectedStory();
                        RebuildPlanPickGeometryFromLiveCamera();
                    }
                    else if (kind == ViewKind.Elev)
                    {
                        ForSchemes.EnsureElevArchLoadedForSelectedElev();
                        RebuildElevPickGeometryFromLiveCamera();
                    }
                    else if (kind == ViewKind.View3D)
                    {
                        Rebuild3dPickGeometryFromLiveCamera();
                    }
                }

                // GL selection displays are refreshed only when no suppression flag is set, and
                // their failures are swallowed.
                if (!SuppressSiblingPlanRefresh && !SuppressSiblingElevRefresh
                    && !SuppressSibling3dRefresh && !SuppressSiblingRefreshForSelectionDrag)
                {
                    try { RenderForm.RefreshAllOpenSelectionDisplay(); } catch { }
                }
            }
            finally
            {
                _refreshing = false;
            }
        }

        /// <summary>
        /// After a GL selection, refreshes the selected list and redraws every open model view,
        /// then rebinds the focused one.
        /// </summary>
        public static void RefreshAuthoringViewsAfterGlSelection()
        {
            // Select By Piers: a wall shell picked (or dropped, with Ctrl) takes its whole pier along.
            MIBEZO.ShearWallDesigner.PierViewOptions.SyncSelectionToPiers((Control.ModifierKeys & Keys.Control) == Keys.Control);
            // Refreshes the main form's selected list; any failure is swallowed so the redraws
            // still run.
            try { MainForm.TryGetMainForm()?.FillSellectedList(); } catch { }

            // Classic mode: redraw all three views directly, swallowing failures.
            if (!DocumentViewsEnabled || SplitHost == null)
            {
                try
                {
                    var draw = new DROWcls();
                    draw.Render2d();
                    draw.Render3d();
                    draw.Renderelev();
                }
                catch { }
                return;
            }

            // The focused tab is saved before the loop, because each render rebinds Myglobals to
            // the tab it draws.
            ViewportControl savedViewport = null;
            try { savedViewport = GetFocusedDocumentViewport() ?? _lastActivated; }
            catch { }

            // The raised depth keeps each RenderViewport from restoring per tab; the saved tab is
            // restored once below.
            _ownedViewportRenderDepth++;
            try
            {
                foreach (var vp in SplitHost.AllViewports())
                {
                    if (vp?.Session == null) continue;
                    if (ViewKindUtil.IsEmbeddedTool(vp.Session.Kind)) continue;
                    RenderViewport(vp);
                }
            }
            finally
            {
                _ownedViewportRenderDepth--;
            }

            try
            {
                // Embedded tool tabs are not reapplied to Myglobals. Plan, Elev and View3D also
                // get their arch data and pick geometry rebuilt.
                if (savedViewport?.Session != null
                    && !ViewKindUtil.IsEmbeddedTool(savedViewport.Session.Kind))
                {
                    ViewRenderTargets.BindViewport(savedViewport);
                    savedViewport.Session.ApplyToMyglobals();
                    if (savedViewport.Session.Kind == ViewKind.Plan)
                    {
                        ForSchemes.EnsurePlanArchLoadedForSelectedStory();
                        RebuildPlanPickGeometryFromLiveCamera();
                    }
                    else if (savedViewport.Session.Kind == ViewKind.Elev)
                    {
                        ForSchemes.EnsureElevArchLoadedForSelectedElev();
                        RebuildElevPickGeometryFromLiveCamera();
                    }
                    else if (savedViewport.Session.Kind == ViewKind.View3D)
                        Rebuild3dPickGeometryFromLiveCamera();
                }
            }
            catch { }
        }

        /// <summary>
        /// Redraws the active Plan tab after a tool mode change without refreshing sibling Plan tabs.
        /// </summary>
        public static void RedrawActivePlanAfterToolModeChange()
        {
            // The active Plan tab is prepared first, so the Render2d below draws with its session.
            var vp = GetActivePlanViewport();
            if (vp != null)
                PreparePlanViewportForInteraction(vp);
            ClearInactiveOverlaysExceptActive();
            // Sibling refresh is suppressed only for this call; the previous value is restored
            // even on exceptions.
            bool siblingSuppress = SuppressSiblingPlanRefresh;
            SuppressSiblingPlanRefresh = true;
            try
            {
                new DROWcls().Render2d();
            }
            finally
            {
                SuppressSiblingPlanRefresh = siblingSuppress;
            }
        }

        /// <summary>Rendered 3D tab — GL-only scope, no classic render.</summary>
        public static void PrepareView3DRenderedForInteraction(ViewportControl vp)
        {
            // Binds the targets and a full GL preview scope for a rendered 3D tab. Each step's
            // failure is swallowed on its own.
            if (vp?.Session == null || vp.Session.Kind != ViewKind.View3DRendered) return;
            ViewRenderTargets.BindViewport(vp);
            try { GlPreviewScope.SetFull(); } catch { }
            try { vp.EmbeddedRenderForm?.EnsureEmbeddedHostActive(); } catch { }
        }

        /// <summary>Before any plan/elev/3d draw tool — GL cling must not depend on which window was last painted.</summary>
        public static void NotifyDrawToolActivated()
        {
            if (!DocumentViewsEnabled || SplitHost == null) return;
            // Works on the tab chosen by GetActiveView3DRenderedViewport, so it can run while
            // another kind is focused.
            var active = GetActiveView3DRenderedViewport();
            if (active == null) return;
            PrepareView3DRenderedForInteraction(active);
            try
            {
                var rf = active.EmbeddedRenderForm;
                if (rf == null || rf.IsDisposed) return;
                // When the arch mesh cache is empty, the GL display surfaces are ensured and the
                // cache is built synchronously before the soft redraw.
                if (EnhancedArchMeshCache.TryGet() == null)
                {
                    try { RenderForm.EnsureGlDisplaySurfaces(); }
                    catch { }
                    try { EnhancedArchMeshCache.BuildSynchronouslyAfterSurfacesReady(); }
                    catch { }
                }
                rf.SoftRedrawAfterModelChange();
            }
            catch { }
        }

        /// <summary>Focused document tab only (does not create tabs).</summary>
        public static ViewportControl GetFocusedDocumentViewport()
        {
            // Lookup order: the viewport holding the manager's active session, then
            // _lastActivated, then null.
            if (!DocumentViewsEnabled || SplitHost == null) return null;
            var active = ViewSessionManager.Shared.ActiveSession;
            if (active != null)
            {
                foreach (var vp in SplitHost.AllViewports())
                {
                    if (vp?.Session != null && ReferenceEquals(vp.Session, active))
                        return vp;
                }
            }
            if (_lastActivated?.Session != null)
                return _lastActivated;
            return null;
        }

        /// <summary>
        /// Copies <see cref="Myglobals.DrawDiagram"/> and pushover/result fields onto the focused
        /// model tab without redrawing GL. Call before ensuring working buffers or redrawing.
        /// </summary>
        public static void CommitDiagramStateToActiveSessions()
        {
            // The focused tab takes the diagram state, then every tab takes the include flags.
            if (!DocumentViewsEnabled || SplitHost == null) return;
            CommitDiagramToViewport(GetFocusedDocumentViewport());
            StampDiagramIncludeFlags();
        }

        /// <summary>Stamps <see cref="Myglobals.DiagramIncludeFrames"/> / piers onto all model sessions.</summary>
        public static void StampDiagramIncludeFlags()
        {
            // Unlike the diagram selection, which goes only to the focused tab, the include flags
            // are copied to every viewport session.
            if (!DocumentViewsEnabled || SplitHost == null) return;
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session == null) continue;
                vp.Session.DiagramIncludeFrames = Myglobals.DiagramIncludeFrames;
                vp.Session.DiagramIncludePiers = Myglobals.DiagramIncludePiers;
            }
        }

        public static void EnsureDiagramWorkingBuffersForActiveSession()
        {
            EnsureDiagramWorkingBuffersForSession(ViewSessionManager.Shared.ActiveSession);
        }

        /// <summary>Call after mesh rebuild or ordinate edits — next Ensure refills buffers even if signature matches.</summary>
        public static void InvalidateDiagramWorkingBuffers()
        {
            // Bumping the generation changes every future key, and resetting the stored key forces
            // a mismatch on the next ensure.
            _diagramBufferGeneration++;
            _liveDiagramBufferKey = int.MinValue;
        }

        /// <summary>Cheap signature — avoids recompute on every OnPaint.</summary>
        private static int BuildDiagramBufferKey(ViewSession session)
        {
            // A session without a diagram has key 0. EnsureDiagramWorkingBuffersForSession returns
            // before building a key in that case.
            if (session == null || session.DrawDiagram == 0)
                return 0;
            // Multiplication binds tighter than XOR, so this is (generation * 397) ^ DrawDiagram.
            // Each later field folds in as key * 31 + value, wrapping in the default unchecked
            // context. Example: generation 0, DrawDiagram 2 and push-over 0 give 0 ^ 2 = 2, then 2
            // * 31 + 0 = 62 before the case fields.
            int key = _diagramBufferGeneration * 397 ^ session.DrawDiagram;
            key = key * 31 + session.ItIsPushOverResaults;
            // Only the fields of the active diagram type enter the key. Any other DrawDiagram
            // value keeps just the generation, type and push-over flag.
            switch (session.DrawDiagram)
            {
                case 1:
                    key = key * 31 + session.PatternOrCompination;
                    key = key * 31 + session.SelectedLoadPattern;
                    key = key * 31 + session.SelectedLoadPattern1;
                    key = key * 31 + session.SelectedLoadCompination;
                    key = key * 31 + session.SelectedLoadCompinationRES;
                    key = key * 31 + session.SelectedLoadPatternPush;
                    break;
                case 2:
                    key = key * 31 + session.PatternOrCompinationR;
                    key = key * 31 + session.SelectedLoadPatternR;
                    key = key * 31 + session.SelectedLoadPatternR1;
                    key = key * 31 + session.SelectedLoadCompinationR;
                    key = key * 31 + session.SelectedLoadCompinationRRES;
                    break;
                case 3:
                    key = key * 31 + session.PatternOrCompinationD;
                    key = key * 31 + session.SelectedLoadPatternD;
                    key = key * 31 + session.SelectedLoadPatternD1;
                    key = key * 31 + session.SelectedLoadCompinationD;
                    key = key * 31 + session.SelectedLoadCompinationDRES;
                    key = key * 31 + session.SelectedLoadPatternDPush;
                    break;
                case 20:
                    key = key * 31 + session.PatternOrCompinationS;
                    key = key * 31 + session.SelectedLoadPatternS;
                    key = key * 31 + session.SelectedLoadPatternS1;
                    key = key * 31 + session.SelectedLoadCompinationS;
                    key = key * 31 + session.SelectedLoadCompinationSRES;
                    key = key * 31 + session.ShellForceComponent;
                    break;
            }
            return key;
        }

        /// <summary>
        /// Recomputes frame result buffers (moment, reaction, deformation) for the tab's diagram.
        /// </summary>
        public static void EnsureDiagramWorkingBuffersForSession(ViewSession session)
        {
            // Nothing happens outside document mode, with no diagram, or for kinds that do not own
            // independent display state.
            if (!DocumentViewsEnabled) return;
            if (session == null || session.DrawDiagram == 0) return;
            if (!ViewKindUtil.OwnsIndependentDisplayState(session.Kind)) return;

            int key = BuildDiagramBufferKey(session);
            // A matching key means the shared result buffers already hold this tab's diagram.
            if (key == _liveDiagramBufferKey) return;
            try
            {
                // Push-over results for diagram types 1 and 3 use a step index, and a negative
                // step asks AnalysisModel for its preferred step. If filling fails, the key is not
                // stored, so the next call tries again.
                if (session.ItIsPushOverResaults == 1
                    && (session.DrawDiagram == 1
                        || session.DrawDiagram == 3))
                {
                    int step = session.DrawDiagram == 3
                        ? session.SelectedLoadPatternDPush
                        : session.SelectedLoadPatternPush;
                    if (step < 0)
                        step = AnalysisModel.GetPreferredPushOverDisplayStep();
                    if (!AnalysisModel.FillPushOverWorkingBuffers(session.DrawDiagram, step))
                        return;
                    _liveDiagramBufferKey = key;
                    return;
                }

                // Linear path: load indices are read from Myglobals and clamped to at least 1, so
                // a SelectedLoadPattern1 of 0 becomes 1.
                AnalysisModel.EnterLinearResultsDisplay();
                var sel = Math.Max(1, Myglobals.SelectedLoadPattern1);
                var selR = Math.Max(1, Myglobals.SelectedLoadPatternR1);
                var selD = Math.Max(1, Myglobals.SelectedLoadPatternD1);
                switch (session.DrawDiagram)
                {
                    case 1:
                        AnalysisModel.CalculateInternalForces(sel, Myglobals.SelectedLoadCompinationRES);
                        break;
                    case 2:
                        AnalysisModel.CalculateReactions(selR, Myglobals.SelectedLoadCompinationRRES);
                        break;
                    case 3:
                        AnalysisModel.CalculateDeformedShape(selD, Myglobals.SelectedLoadCompinationDRES);
                        break;
                }
                // Types other than 1, 2 and 3, such as 20, compute nothing here but still store
                // the key. An exception skips this line, so the next call retries.
                _liveDiagramBufferKey = key;
            }
            catch { }
        }

        /// <summary>
        /// Copies the load-display choices from Myglobals onto the focused tab.
        /// </summary>
        public static void CommitLoadDisplayStateToFocusedSession()
        {
            // Deformed-shape display is cleared first, even outside document mode.
            ExitDeformedShapeForAssignedLoadDisplay();
            if (!DocumentViewsEnabled || SplitHost == null) return;
            var vp = GetFocusedDocumentViewport();
            if (vp?.Session == null) return;
            vp.Session.CaptureLoadDisplayStateFromMyglobals();
            vp.Session.RefreshTitle();
            SplitHost.HostContaining(vp)?.UpdateTabTitle(vp);
        }

        /// <summary>
        /// Assigned point/frame/shell loads must not inherit active deformed-shape drawing from
        /// the prior analysis case; clear the diagram state before the normal redraw.
        /// </summary>
        public static void ExitDeformedShapeForAssignedLoadDisplay()
        {
            // Acts only when diagram type 3 is active and frame, joint or shell loads are shown.
            // The focused tab's diagram state is then cleared and two main form buttons are
            // hidden.
            if (Myglobals.DrawDiagram != 3) return;
            bool hasAssignedLoads = Frame.ShowPower == 1
                || Joint.ShowPower != 0
                || StructuralModelAnalysisBridge.GetShellShowPower() != 0;
            if (!hasAssignedLoads) return;
            ClearDiagramStateOnFocusedSession();
            try
            {
                var main = MainForm.TryGetMainForm();
                if (main != null && !main.IsDisposed)
                {
                    main.button21.Visible = false;
                    main.button22.Visible = false;
                }
            }
            catch { }
        }

        /// <summary>Call after a frame load has been assigned.</summary>
        public static void ShowFrameLoadsAfterAssign(int patternIndex)
        {
            // Negative pattern indices are clamped to 0. Order: set the globals, copy them into
            // the focused tab, then redraw.
            if (patternIndex < 0) patternIndex = 0;
            Myglobals.SelectedLoadPatterntoShow = patternIndex;
            Frame.ShowPower = 1;
            CommitLoadDisplayStateToFocusedSession();
            RedrawActiveViewsForLoadDisplay();
        }

        /// <summary>Call after a shell temperature load has been assigned.</summary>
        public static void ShowShellTemperatureLoadsAfterAssign(int patternIndex)
        {
            if (patternIndex < 0) patternIndex = 0;
            Myglobals.SelectedLoadPatterntoShow = patternIndex;
            // Frame and joint load display are switched off so only shell loads show, with shell
            // load display mode 3.
            Joint.ShowPower = 0;
            Frame.ShowPower = 0;
            StructuralModelAnalysisBridge.SetShellShowPower(1);
            Shell.LoadDisplayMode = 3;
            CommitLoadDisplayStateToFocusedSession();
            RedrawActiveViewsForLoadDisplay();
        }

        /// <summary>Call after Add Assigned Joint Load has committed.</summary>
        public static void ShowJointLoadsAfterAssign(int patternIndex)
        {
            if (patternIndex < 0) patternIndex = 0;
            Myglobals.SelectedLoadPatterntoShow = patternIndex;
            Joint.ShowPower = 1;
            CommitLoadDisplayStateToFocusedSession();
            RedrawActiveViewsForLoadDisplay();
        }

        public static void ClearDiagramStateOnFocusedSession()
        {
            // The global diagram type is cleared even in classic mode; the session part needs
            // document mode and a focused tab.
            Myglobals.DrawDiagram = 0;
            if (!DocumentViewsEnabled || SplitHost == null) return;
            var vp = GetFocusedDocumentViewport();
            if (vp?.Session == null) return;
            vp.Session.ClearDiagramState();
            vp.Session.RefreshTitle();
            SplitHost.HostContaining(vp)?.UpdateTabTitle(vp);
        }

        public static void ClearLoadDisplayStateOnFocusedSession()
        {
            // The global load flags are cleared even in classic mode; the session part needs
            // document mode and a focused tab.
            Frame.ShowPower = 0;
            Joint.ShowPower = 0;
            StructuralModelAnalysisBridge.SetShellShowPower(0);
            if (!DocumentViewsEnabled || SplitHost == null) return;
            var vp = GetFocusedDocumentViewport();
            if (vp?.Session == null) return;
            vp.Session.ClearLoadDisplayState();
            vp.Session.RefreshTitle();
            SplitHost.HostContaining(vp)?.UpdateTabTitle(vp);
        }

        private static void CommitDiagramToViewport(ViewportControl vp)
        {
            // Copies the diagram state from Myglobals into one tab and updates its title; a null
            // host skips only the tab update.
            if (vp?.Session == null) return;
            vp.Session.CaptureDiagramStateFromMyglobals();
            vp.Session.RefreshTitle();
            SplitHost?.HostContaining(vp)?.UpdateTabTitle(vp);
        }

        public static void ClearDiagramStateOnAllSessions()
        {
            // Buffers are invalidated before the document-mode check, so classic mode also
            // recomputes on the next ensure.
            InvalidateDiagramWorkingBuffers();
            if (!DocumentViewsEnabled || SplitHost == null) return;
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session == null) continue;
                vp.Session.ClearDiagramState();
                vp.Session.RefreshTitle();
                SplitHost.HostContaining(vp)?.UpdateTabTitle(vp);
            }
            // The second loop reaches every session the manager lists; these get a title refresh
            // but no tab update.
            foreach (var session in ViewSessionManager.Shared.Sessions)
            {
                if (session == null) continue;
                session.ClearDiagramState();
                session.RefreshTitle();
            }
        }

        public static void ClearLoadDisplayStateOnAllSessions()
        {
            // The global load flags are cleared first, in classic mode too.
            Frame.ShowPower = 0;
            Joint.ShowPower = 0;
            StructuralModelAnalysisBridge.SetShellShowPower(0);
            if (!DocumentViewsEnabled || SplitHost == null) return;
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session == null) continue;
                vp.Session.ClearLoadDisplayState();
                vp.Session.RefreshTitle();
                SplitHost.HostContaining(vp)?.UpdateTabTitle(vp);
            }
            foreach (var session in ViewSessionManager.Shared.Sessions)
            {
                if (session == null) continue;
                session.ClearLoadDisplayState();
                session.RefreshTitle();
            }
        }

        /// <summary>
        /// Redraws only the focused tab after a diagram change, with siblings of every kind kept
        /// from refreshing. Without document mode or a focused tab, all three classic views are
        /// renamed and redrawn instead.
        /// </summary>
        public static void RedrawActiveViewsForDiagram()
        {
            var draw = new DROWcls();
            if (!DocumentViewsEnabled || SplitHost == null)
            {
                draw.RenameElevation();
                draw.RenamePlan();
                draw.Rename3D();
                draw.Render3d();
                draw.Renderelev();
                draw.Render2d();
                RenderForm.RefreshAfterDiagramChange(null);
                return;
            }

            var vp = GetFocusedDocumentViewport();
            if (vp?.Session == null)
            {
                draw.RenameElevation();
                draw.RenamePlan();
                draw.Rename3D();
                draw.Render3d();
                draw.Renderelev();
                draw.Render2d();
                RenderForm.RefreshAfterDiagramChange(null);
                return;
            }

            // Previous suppression values are saved and restored in finally, so nested callers
            // keep theirs.
            bool siblingSuppress = SuppressSiblingPlanRefresh;
            bool elevSuppress = SuppressSiblingElevRefresh;
            bool view3dSuppress = SuppressSibling3dRefresh;
            SuppressSiblingPlanRefresh = true;
            SuppressSiblingElevRefresh = true;
            SuppressSibling3dRefresh = true;
            try
            {
                switch (vp.Session.Kind)
                {
                    case ViewKind.View3D:
                        Prepare3dViewportForInteraction(vp);
                        draw.Render3d();
                        break;
                    case ViewKind.Elev:
                        PrepareElevViewportForInteraction(vp);
                        draw.Renderelev();
                        break;
                    case ViewKind.Plan:
                        PreparePlanViewportForInteraction(vp);
                        draw.Render2d();
                        break;
                    // Rendered 3D tabs skip the classic renderer and refresh through RenderForm
                    // for this viewport.
                    case ViewKind.View3DRendered:
                        ViewRenderTargets.BindViewport(vp);
                        vp.Session.ApplyToMyglobals();
                        RenderForm.RefreshAfterDiagramChange(vp);
                        break;
                }
                // State is captured, titles of the kind are refreshed, then the tab is reapplied,
                // so Myglobals ends bound to the focused tab.
                vp.Session.CaptureFromMyglobals(false, false, false);
                RefreshTitlesOfKind(vp.Session.Kind);
                ViewRenderTargets.BindViewport(vp);
                vp.Session.ApplyToMyglobals();
            }
            finally
            {
                SuppressSiblingPlanRefresh = siblingSuppress;
                SuppressSiblingElevRefresh = elevSuppress;
                SuppressSibling3dRefresh = view3dSuppress;
            }
        }

        public static void RedrawActiveViewsForLoadDisplay()
        {
            // Leaves deformed shape first, redraws the focused tab, then soft-redraws all GL
            // hosts, swallowing their failures.
            ExitDeformedShapeForAssignedLoadDisplay();
            RedrawActiveViewsForDiagram();
            try { RenderForm.SoftRedrawAllOpenGlHosts(); } catch { }
        }

        /// <summary>
        /// Ensures Plan drawing/edit commands operate on the focused Plan session.
        /// </summary>
        public static void PrepareActivePlanForMutation()
        {
            if (!DocumentViewsEnabled || SplitHost == null) return;
            var active = ViewSessionManager.Shared.ActiveSession;
            // Returns when another kind is active. With no active session it still prepares
            // whichever Plan tab GetActivePlanViewport's fallbacks find.
            if (active != null && active.Kind != ViewKind.Plan)
                return;
            var vp = GetActivePlanViewport();
            if (vp != null)
                PreparePlanViewportForInteraction(vp);
        }

        /// <summary>Edits on an active Elev document must target that session.</summary>
        public static void PrepareActiveElevForMutation()
        {
            if (!DocumentViewsEnabled || SplitHost == null) return;
            var active = ViewSessionManager.Shared.ActiveSession;
            if (active != null && active.Kind != ViewKind.Elev)
                return;
            var vp = GetActiveElevViewport();
            if (vp != null)
                PrepareElevViewportForInteraction(vp);
        }

        /// <summary>
        /// Captures Myglobals into every session of the given kind; inactive tabs keep their own
        /// camera when <paramref name="preservePlanStory"/> is true.
        /// </summary>
        public static void SyncSessionsOfKindFromMyglobals(ViewKind kind, bool preservePlanStory = true)
        {
            // Both viewport sessions and the manager's sessions are visited, so a session in both
            // lists is captured twice.
            if (!DocumentViewsEnabled || SplitHost == null) return;
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session == null || vp.Session.Kind != kind) continue;
                CaptureSessionFromMyglobals(vp.Session, preservePlanStory);
            }
            foreach (var session in ViewSessionManager.Shared.Sessions)
            {
                if (session == null || session.Kind != kind) continue;
                CaptureSessionFromMyglobals(session, preservePlanStory);
            }
        }

        /// <summary>
        /// When preserving, an inactive Plan, Elev or View3D session takes Myglobals but keeps its
        /// own camera. The fields are saved, the capture runs, and then they are written back.
        /// </summary>
        private static void CaptureSessionFromMyglobals(ViewSession session, bool preserveIndependentPlanCamera)
        {
            if (session == null) return;
            if (session.Kind == ViewKind.Plan && preserveIndependentPlanCamera)
            {
                bool activeSession = ReferenceEquals(session, ViewSessionManager.Shared.ActiveSession);
                if (!activeSession)
                {
                    int sx2 = session.StartX2d;
                    int sy2 = session.StartY2d;
                    double z2 = session.Zoom2d;
                    int bw2 = session.BitampWidth2d;
                    int bh2 = session.BitampHight2d;
                    session.CaptureFromMyglobals(false, false, false);
                    session.StartX2d = sx2;
                    session.StartY2d = sy2;
                    // Saved zoom is restored only above 0.01 and bitmap sizes only when positive.
                    // An unset saved value therefore takes the captured one; for example, a saved
                    // zoom of 0 keeps the zoom from Myglobals.
                    if (z2 > 0.01) session.Zoom2d = z2;
                    if (bw2 > 0) session.BitampWidth2d = bw2;
                    if (bh2 > 0) session.BitampHight2d = bh2;
                }
                else
                    session.CaptureFromMyglobals(true, false, false);
            }
            else if (session.Kind == ViewKind.Elev && preserveIndependentPlanCamera)
            {
                bool activeSession = ReferenceEquals(session, ViewSessionManager.Shared.ActiveSession);
                if (!activeSession)
                {
                    int sxe = session.StartXElev;
                    int sye = session.StartYElev;
                    double ze = session.ZoomElev;
                    int bwe = session.BitampWidthElev;
                    int bhe = session.BitampHightElev;
                    session.CaptureFromMyglobals(false, false, false);
                    session.StartXElev = sxe;
                    session.StartYElev = sye;
                    if (ze > 0.01) session.ZoomElev = ze;
                    if (bwe > 0) session.BitampWidthElev = bwe;
                    if (bhe > 0) session.BitampHightElev = bhe;
                }
                else
                    session.CaptureFromMyglobals(true, false, false);
            }
            else if (session.Kind == ViewKind.View3D && preserveIndependentPlanCamera)
            {
                bool activeSession = ReferenceEquals(session, ViewSessionManager.Shared.ActiveSession);
                if (!activeSession)
                {
                    int sx3 = session.StartX3d;
                    int sy3 = session.StartY3d;
                    int sz3 = session.StartZ3d;
                    double z3 = session.Zoom3d;
                    float tx3 = session.TXValue;
                    float ty3 = session.TYValue;
                    float tz3 = session.TZValue;
                    double eye3x = session.EyeX;
                    double eye3y = session.EyeY;
                    double eye3z = session.EyeZ;
                    double rot3x = session.RotatePointX3d;
                    double rot3y = session.RotatePointY3d;
                    double rot3z = session.RotatePointZ3d;
                    double orbitYaw3 = session.OrbitYaw;
                    double orbitPitch3 = session.OrbitPitch;
                    int tad3 = session.Tadweer;
                    int bw3 = session.BitampWidth3d;
                    int bh3 = session.BitampHight3d;
                    // The 3D camera fields saved above are written back after this capture.
                    session.CaptureFromMyglobals(false, false, false);
                    session.StartX3d = sx3;
                    session.StartY3d = sy3;
                    session.StartZ3d = sz3;
                    if (z3 > 0.01) session.Zoom3d = z3;
                    session.TXValue = tx3;
                    session.TYValue = ty3;
                    session.TZValue = tz3;
                    session.EyeX = eye3x;
                    session.EyeY = eye3y;
                    session.EyeZ = eye3z;
                    session.RotatePointX3d = rot3x;
                    session.RotatePointY3d = rot3y;
                    session.RotatePointZ3d = rot3z;
                    session.OrbitYaw = orbitYaw3;
                    session.OrbitPitch = orbitPitch3;
                    // The saved sector is restored only when it is in 1..4; anything else keeps
                    // the captured value.
                    if (tad3 >= 1 && tad3 <= 4) session.Tadweer = tad3;
                    if (bw3 > 0) session.BitampWidth3d = bw3;
                    if (bh3 > 0) session.BitampHight3d = bh3;
                }
                else
                    session.CaptureFromMyglobals(false, false, false);
            }
            else
                session.CaptureFromMyglobals(true, true, true);
        }

        /// <summary>Rebuilds Plan hit-test segments from the live camera.</summary>
        public static void RebuildPlanPickGeometryFromLiveCamera()
        {
            try
            {
                // The level table is ensured first, and any exception from the rebuild is
                // swallowed.
                EnsurePlanLevelsReady();
                new DROWcls().RebuildPlanScreenGeometryForPicking();
            }
            catch { }
        }

        /// <summary>Rebuilds Elevation hit-test segments from the live camera.</summary>
        public static void RebuildElevPickGeometryFromLiveCamera()
        {
            try
            {
                new DROWcls().RebuildElevScreenGeometryForPicking();
            }
            catch { }
        }

        public static void Rebuild3dPickGeometryFromLiveCamera()
        {
            try
            {
                new DROWcls().Rebuild3dScreenGeometryForPicking();
            }
            catch { }
        }

        /// <summary>
        /// Binds a Plan tab for editing in this order: targets, bitmap size, session state, arch
        /// data for its story, then pick geometry. Hit tests then use this tab's camera.
        /// </summary>
        public static void PreparePlanViewportForInteraction(ViewportControl vp)
        {
            if (vp?.Session == null || vp.Session.Kind != ViewKind.Plan) return;
            ViewRenderTargets.BindViewport(vp);
            vp.SyncBitmapSizeFromLayout();
            vp.Session.ApplyToMyglobals();
            ForSchemes.EnsurePlanArchLoadedForSelectedStory();
            RebuildPlanPickGeometryFromLiveCamera();
        }

        public static void PrepareElevViewportForInteraction(ViewportControl vp)
        {
            if (vp?.Session == null || vp.Session.Kind != ViewKind.Elev) return;
            ViewRenderTargets.BindViewport(vp);
            vp.SyncBitmapSizeFromLayout();
            vp.Session.ApplyToMyglobals();
            ForSchemes.EnsureElevArchLoadedForSelectedElev();
            RebuildElevPickGeometryFromLiveCamera();
        }

        /// <summary>Makes the active 3D tab's orbit/picking bounds authoritative before hit tests.</summary>
        public static void Prepare3dViewportForInteraction(ViewportControl vp)
        {
            if (vp?.Session == null || vp.Session.Kind != ViewKind.View3D) return;
            ViewRenderTargets.BindViewport(vp);
            vp.SyncBitmapSizeFromLayout();
            vp.Session.ApplyToMyglobals();
            // Keep the eye sector consistent with the current orbit yaw.
            bool needSector = !(Myglobals.Tadweer >= 1 && Myglobals.Tadweer <= 4)
                || Myglobals.Tadweer != View3DOrbitCamera.SectorForYaw(Myglobals.valDX);
            // Example: a Tadweer of 0, or of 2 while SectorForYaw(valDX) returns 3, is reset to
            // the computed sector, and the session is updated to match.
            if (needSector)
            {
                Myglobals.Tadweer = View3DOrbitCamera.SectorForYaw(Myglobals.valDX);
                if (vp.Session.Tadweer != Myglobals.Tadweer)
                    vp.Session.Tadweer = Myglobals.Tadweer;
            }
            try
            {
                // Failures pushing the camera to AmsDraw are swallowed; pick geometry is rebuilt
                // regardless.
                ViewCamera3D.Shared.ApplyToAmsDraw();
            }
            catch { }
            Rebuild3dPickGeometryFromLiveCamera();
        }

        public static void PrepareActive3dForMutation()
        {
            if (!DocumentViewsEnabled || SplitHost == null) return;
            var vp = GetActiveView3DViewport();
            if (vp != null)
                Prepare3dViewportForInteraction(vp);
        }
        /// <summary>
        /// Lookup order: the active session if it is View3D, then _lastActivated if it is View3D,
        /// then the View3D tab on the shared 3D base box, then the first View3D tab, else null.
        /// </summary>
        public static ViewportControl GetActiveView3DViewport()
        {
            if (!DocumentViewsEnabled || SplitHost == null) return null;
            var active = ViewSessionManager.Shared.ActiveSession;
            if (active != null && active.Kind == ViewKind.View3D)
            {
                foreach (var vp in SplitHost.AllViewports())
                {
                    if (vp?.Session != null && ReferenceEquals(vp.Session, active))
                        return vp;
                }
            }
            if (_lastActivated?.Session != null && _lastActivated.Session.Kind == ViewKind.View3D)
                return _lastActivated;
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session != null && vp.Session.Kind == ViewKind.View3D
                    && ReferenceEquals(vp.BaseBox, ViewRenderTargets.View3DBase))
                    return vp;
            }
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session != null && vp.Session.Kind == ViewKind.View3D)
                    return vp;
            }
            return null;
        }

        /// <summary>
        /// Same order as GetActiveView3DViewport but without the shared base box step.
        /// </summary>
        public static ViewportControl GetActiveView3DRenderedViewport()
        {
            if (!DocumentViewsEnabled || SplitHost == null) return null;
            var active = ViewSessionManager.Shared.ActiveSession;
            if (active != null && active.Kind == ViewKind.View3DRendered)
            {
                foreach (var vp in SplitHost.AllViewports())
                {
                    if (vp?.Session != null && ReferenceEquals(vp.Session, active))
                        return vp;
                }
            }
            if (_lastActivated?.Session != null && _lastActivated.Session.Kind == ViewKind.View3DRendered)
                return _lastActivated;
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session != null && vp.Session.Kind == ViewKind.View3DRendered)
                    return vp;
            }
            return null;
        }

        /// <summary>
        /// Refreshes stored camera/story settings on open model views without issuing a classic
        /// render.
        /// </summary>
        public static void SyncOpenSessionsFromMyglobals()
        {
            // Passing false captures every field into each session of these kinds, so inactive
            // tabs also take the current camera.
            SyncSessionsOfKindFromMyglobals(ViewKind.Plan, false);
            SyncSessionsOfKindFromMyglobals(ViewKind.Elev, false);
            SyncSessionsOfKindFromMyglobals(ViewKind.View3D, false);
            SyncSessionsOfKindFromMyglobals(ViewKind.View3DRendered, false);
        }
        /// <summary>
        /// Lookup order: the active session if it is Plan, then _lastActivated if it is Plan, then
        /// the Plan tab on the shared Plan base box, then the first Plan tab, else null.
        /// </summary>
        public static ViewportControl GetActivePlanViewport()
        {
            if (!DocumentViewsEnabled || SplitHost == null) return null;
            var active = ViewSessionManager.Shared.ActiveSession;
            if (active != null && active.Kind == ViewKind.Plan)
            {
                foreach (var vp in SplitHost.AllViewports())
                {
                    if (vp?.Session != null && ReferenceEquals(vp.Session, active))
                        return vp;
                }
            }
            if (_lastActivated?.Session != null && _lastActivated.Session.Kind == ViewKind.Plan)
                return _lastActivated;
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session != null && vp.Session.Kind == ViewKind.Plan
                    && ReferenceEquals(vp.BaseBox, ViewRenderTargets.PlanBase))
                    return vp;
            }
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session != null && vp.Session.Kind == ViewKind.Plan)
                    return vp;
            }
            return null;
        }

        /// <summary>
        /// Same order as GetActivePlanViewport, using Elev sessions and the shared Elev base box.
        /// </summary>
        public static ViewportControl GetActiveElevViewport()
        {
            if (!DocumentViewsEnabled || SplitHost == null) return null;
            var active = ViewSessionManager.Shared.ActiveSession;
            if (active != null && active.Kind == ViewKind.Elev)
            {
                foreach (var vp in SplitHost.AllViewports())
                {
                    if (vp?.Session != null && ReferenceEquals(vp.Session, active))
                        return vp;
                }
            }
            if (_lastActivated?.Session != null && _lastActivated.Session.Kind == ViewKind.Elev)
                return _lastActivated;
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session != null && vp.Session.Kind == ViewKind.Elev
                    && ReferenceEquals(vp.BaseBox, ViewRenderTargets.ElevBase))
                    return vp;
            }
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session != null && vp.Session.Kind == ViewKind.Elev)
                    return vp;
            }
            return null;
        }

        /// <summary>Updates focused Plan tab story from <see cref="Myglobals.SelectedStory"/> (tool navigation).</summary>
        public static void SyncPlanStoryAndTitles(string legacyTitle = null, bool allPlanTabs = false)
        {
            if (!DocumentViewsEnabled || SplitHost == null) return;
            EnsurePlanLevelsReady();
            // With allPlanTabs, every Plan tab takes Myglobals' story; otherwise only a focused
            // Plan tab does.
            if (allPlanTabs)
            {
                foreach (var vp in SplitHost.AllViewports())
                {
                    if (vp?.Session == null || vp.Session.Kind != ViewKind.Plan) continue;
                    vp.Session.SelectedStory = Myglobals.SelectedStory;
                    vp.Session.RefreshTitle();
                    SplitHost.HostContaining(vp)?.UpdateTabTitle(vp);
                }
                return;
            }
            var vpActive = GetFocusedDocumentViewport();
            if (vpActive?.Session?.Kind != ViewKind.Plan) return;
            vpActive.Session.SelectedStory = Myglobals.SelectedStory;
            vpActive.Session.RefreshTitle();
            SplitHost.HostContaining(vpActive)?.UpdateTabTitle(vpActive);
        }

        public static void RefreshOpenGlHostsAfterDocumentReset()
        {
            // Each RenderForm step is isolated, so one failure does not skip the rest.
            try { RenderForm.SyncSectionBoxAfterDocumentReset(); } catch { }
            try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
            try { RenderForm.FitAllOpenGlHostsToModel(); } catch { }
        }

        public static void FitOpenGlHostsAfterDocumentShown()
        {
            try { RenderForm.FitAllOpenGlHostsToModel(); } catch { }
        }

        /// <summary>New model / blank default file: default plan story and 3D orbit defaults.</summary>
        public static void ApplyNewModelPlanAndCameraDefaults()
        {
            // Order: ensure levels, pick the default story, reset the orbit, push the full
            // Myglobals state into every Plan and 3D session, give every Plan tab the story, then
            // refresh titles and GL hosts.
            if (!DocumentViewsEnabled || SplitHost == null) return;
            EnsurePlanLevelsReady();
            Myglobals.SelectedStory = ResolveDefaultPlanStoryIndex();
            ApplyDefault3DOrbitAngles();
            SyncSessionsOfKindFromMyglobals(ViewKind.Plan, preservePlanStory: false);
            SyncSessionsOfKindFromMyglobals(ViewKind.View3D, preservePlanStory: false);
            SyncPlanStoryAndTitles(allPlanTabs: true);
            RefreshTitlesOfKind(ViewKind.Plan);
            RefreshOpenGlHostsAfterDocumentReset();
        }

        /// <summary>Updates focused Elev tab from <see cref="Myglobals.Selectedelev"/>.</summary>
        public static void SyncElevStoryAndTitles(string legacyTitle = null)
        {
            if (!DocumentViewsEnabled || SplitHost == null) return;
            var vpActive = GetFocusedDocumentViewport();
            // Does nothing unless the focused tab is Elev.
            if (vpActive?.Session?.Kind != ViewKind.Elev) return;
            vpActive.Session.SelectedElev = Myglobals.Selectedelev;
            vpActive.Session.SelectedElevN = Myglobals.SelectedelevN;
            vpActive.Session.RefreshTitle();
            SplitHost.HostContaining(vpActive)?.UpdateTabTitle(vpActive);
        }

        public static void RefreshTitlesOfKind(ViewKind kind)
        {
            if (!DocumentViewsEnabled || SplitHost == null) return;
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session == null || vp.Session.Kind != kind) continue;
                vp.Session.RefreshTitle();
                SplitHost.HostContaining(vp)?.UpdateTabTitle(vp);
            }
        }

        /// <summary>Story change on the focused Plan tab only — other Plan tabs keep their own story.</summary>
        public static void ApplyPlanStoryChangeAndRefresh()
        {
            if (!DocumentViewsEnabled || SplitHost == null) return;
            EnsurePlanLevelsReady();
            var vpActive = GetActivePlanViewport();
            if (vpActive?.Session == null) return;

            vpActive.Session.SelectedStory = Myglobals.SelectedStory;
            vpActive.Session.RefreshTitle();
            SplitHost.HostContaining(vpActive)?.UpdateTabTitle(vpActive);

            // The focused tab's title is updated even when a refresh is already running; only the
            // render pass below is skipped.
            if (_refreshing) return;
            _refreshing = true;
            try
            {
                // Every Plan tab is rendered with its own stored story, so the other tabs keep
                // theirs. The active tab is then rebound and made active again.
                foreach (var vp in SplitHost.AllViewports())
                {
                    if (vp?.Session == null || vp.Session.Kind != ViewKind.Plan) continue;
                    RenderViewport(vp);
                }
                ViewRenderTargets.BindViewport(vpActive);
                vpActive.Session.ApplyToMyglobals();
                ForSchemes.EnsurePlanArchLoadedForSelectedStory();
                RebuildPlanPickGeometryFromLiveCamera();
                ViewSessionManager.Shared.SetActive(vpActive.Session);
            }
            finally
            {
                _refreshing = false;
            }

            SplitHost.HostContaining(vpActive)?.RefreshActiveTabChrome();
        }

        /// <summary>Elevation change on the focused Elev tab only — other Elev tabs keep their own elevation.</summary>
        public static void ApplyElevChangeAndRefresh()
        {
            if (!DocumentViewsEnabled || SplitHost == null) return;
            var vpActive = GetActiveElevViewport();
            if (vpActive?.Session == null) return;
            vpActive.Session.SelectedElev = Myglobals.Selectedelev;
            vpActive.Session.SelectedElevN = Myglobals.SelectedelevN;
            vpActive.Session.RefreshTitle();
            SplitHost.HostContaining(vpActive)?.UpdateTabTitle(vpActive);

            // As in the Plan variant, the title update above always happens and only the render
            // pass is skipped during a refresh.
            if (_refreshing) return;
            _refreshing = true;
            try
            {
                foreach (var vp in SplitHost.AllViewports())
                {
                    if (vp?.Session == null || vp.Session.Kind != ViewKind.Elev) continue;
                    RenderViewport(vp);
                }
                ViewRenderTargets.BindViewport(vpActive);
                vpActive.Session.ApplyToMyglobals();
                ForSchemes.EnsureElevArchLoadedForSelectedElev();
                RebuildElevPickGeometryFromLiveCamera();
                ViewSessionManager.Shared.SetActive(vpActive.Session);
            }
            finally
            {
                _refreshing = false;
            }

            SplitHost.HostContaining(vpActive)?.RefreshActiveTabChrome();
        }

        public static bool HasOpenPlanView()
        {
            if (!DocumentViewsEnabled || SplitHost == null) return false;
            foreach (var vp in SplitHost.AllViewports())
            {
                if (vp?.Session != null && vp.Session.Kind == ViewKind.Plan)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Redraws only the active Plan overlay during live drawing, without a classic render. The
        /// depth counter marks this as owned; at depth zero the focused session is restored if this
        /// Plan tab was not it.
        /// </summary>
        public static void RefreshOpenPlanOverlayForLiveDraw()
        {
            var main = MainForm.TryGetMainForm();
            if (main == null || main.IsDisposed) return;
            if (!DocumentViewsEnabled || SplitHost == null)
            {
                // Classic mode: sync the pointer and refresh the single Plan overlay.
                main.SyncPlanPointerFromWorldHover();
                main.DocumentView_RefreshPlanOverlay();
                return;
            }
            var vp = GetActivePlanViewport();
            if (vp?.Session == null || vp.Session.Kind != ViewKind.Plan) return;

            _ownedViewportRenderDepth++;
            try
            {
                ViewRenderTargets.BindViewport(vp);
                vp.SyncBitmapSizeFromLayout();
                vp.Session.ApplyToMyglobals();
                main.RestoreExtrudedDisplayFlagsFromMenus();
                main.SyncPlanPointerFromWorldHover();
                main.DocumentView_RefreshPlanOverlay();
            }
            finally
            {
                _ownedViewportRenderDepth--;
                if (_ownedViewportRenderDepth == 0)
                    RestoreActiveSessionAfterInactiveRender(vp);
            }
        }

        public static bool IsActivePlanView()
        {
            // Classic mode falls back to the SelectedPlan strings written by
            // NotifyViewportActivated.
            if (!DocumentViewsEnabled)
                return Myglobals.SelectedPlan == "Plan";
            var active = ViewSessionManager.Shared.ActiveSession;
            return active != null && active.Kind == ViewKind.Plan;
        }

        public static bool IsActiveElevView()
        {
            if (!DocumentViewsEnabled)
                return Myglobals.SelectedPlan == "ELEV";
            var active = ViewSessionManager.Shared.ActiveSession;
            return active != null && active.Kind == ViewKind.Elev;
        }

        /// <summary>After a new model is loaded from disk, redraw every open Plan/Elev/3D tab.</summary>
        public static void RefreshAfterModelChange()
        {
            // Classic mode does nothing here.
            if (DocumentViewsEnabled && SplitHost != null)
                RefreshAllOpenViews();
        }
    }
}
