/*
 * Keeps every open OpenGL view host in step with model, selection and view changes. Hosts are
 * gathered from three places: the popup preview, the split-view viewports showing a 3D rendered
 * session, and any other open RenderForm. They are deduplicated so each host is visited once. Most
 * static entry points first try to patch EnhancedArchMeshCache in place and fall back to a full
 * model-change refresh when the patch returns false or throws. Per-host instance methods re-post
 * themselves through BeginInvoke when called off the UI thread, make the GL context current and
 * call callUpdate. Exceptions are swallowed step by step, so one failing step does not stop the
 * later ones.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Tao.OpenGl;
using System.Threading;
using System.Linq;
using MIBEZO.Classes;
using MIBEZO.OpenGL;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// OpenGL view: embeds inside the document-view split viewport (by default)
    /// and can run as a popup until the user closes it.
    /// Ribbon tools and navigation keep working in both modes.
    /// </summary>
    public partial class RenderForm : System.Windows.Forms.Form
    {
        /// <summary>Immediate GL redraw of this host.</summary>
        void ForceRedrawGlView()
        {
            // Skips if the view isn't ready yet, GL context isn't open,
            // or another paint is already running on this thread.
            if (IsDisposed || !IsHandleCreated || Myglobals.GLopened == 0) return;
            // A nested call returns at once instead of painting twice. The finally block clears
            // the flag even when callUpdate throws, so an exception can never leave the host
            // unable to paint again.
            if (glPainting) return;
            glPainting = true;
            try
            {
                // MainClass.InteractivePreview is static, so clearing it here affects every host,
                // not only this one.
                MainClass.InteractivePreview = false;
                callUpdate();
            }
            catch { }
            finally { glPainting = false; }
        }

        /// <summary>
        /// Frame and shell surfaces are always rebuilt. Roof, arch-wall and stair surfaces are
        /// built only when their source count is above zero; otherwise the matching surface count
        /// is reset to 0, so surfaces from an earlier model are not counted. For example, with
        /// Roof.Number == 0, SurfaceRoof.Number becomes 0. One try wraps all the steps, so an
        /// exception partway leaves the later categories unbuilt.
        /// </summary>
        public static void EnsureGlDisplaySurfaces()
        {
            try
            {
                AmsDraw.MakeAllSurfaceFrames();
                AmsDraw.MakeAllSurfaceShells();
                if (Roof.Number > 0) AmsDraw.MakeAllSurfaceRoofs();
                else SurfaceRoof.Number = 0;
                // This runs after the roof step, so it sees the roof surfaces made in this same
                // pass.
                if (ShellArch.Number > 0) AmsDraw.EnsureArchWallSurfacesMatchRoofs();
                else SurfaceArchWall.Number = 0;
                if (Stair.Number > 0) AmsDraw.MakeAllSurfaceStairs();
                else SurfaceStair.Number = 0;
            }
            catch { }
        }

        /// <summary>
        /// Re-applies section-box state to every embedded/popup host after Clear.
        /// </summary>
        public static void SyncSectionBoxAfterDocumentReset()
        {
            // Unlike SyncSectionBoxUiOnAllHosts, the per-host notify also resyncs the embedded
            // menu and the work-plan button and repaints.
            ForEachOpenGlHost(gl => gl.NotifySectionBoxStateChanged());
        }

        /// <summary>
        /// Updates only the section-box menu item and toolbar button on each host, with no repaint.
        /// </summary>
        public static void SyncSectionBoxUiOnAllHosts()
        {
            ForEachOpenGlHost(gl => gl.SyncSectionBoxUiFromState());
        }

        /// <summary>
        /// When called off the UI thread, the method queues itself and returns. A failed
        /// BeginInvoke, for example when the handle is gone, is ignored.
        /// </summary>
        void NotifySectionBoxStateChanged()
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                try { BeginInvoke(new Action(NotifySectionBoxStateChanged)); } catch { }
                return;
            }
            // The UI toggles are synced before the repaint, so they already match the state the
            // frame is drawn with.
            SyncEmbeddedMenuFromState();
            SyncWorkPlanToolbarButton();
            SyncSectionBoxToolbarButton();
            try
            {
                MainClass.InteractivePreview = false;
                callUpdate();
            }
            catch { }
        }

        void SyncSectionBoxUiFromState()
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                try { BeginInvoke(new Action(SyncSectionBoxUiFromState)); } catch { }
                return;
            }
            // Not every host has the section-box menu item, hence the null guard. The item is
            // re-enabled regardless of the current box state.
            if (_miSectionBox != null)
            {
                _miSectionBox.Checked = GlSectionBox.Enabled;
                _miSectionBox.Enabled = true;
            }
            SyncSectionBoxToolbarButton();
        }

        void SyncWorkPlanToolbarButton()
        {
            // The toolbar toggle mirrors the static GlWorkPlan.Enabled, which is shared by all
            // hosts.
            SyncToggleButton(_btnWorkPlan, GlWorkPlan.Enabled);
        }

        void SyncSectionBoxToolbarButton()
        {
            SyncToggleButton(_btnSectionBox, GlSectionBox.Enabled);
            // The button stays enabled whether the box is on or off; only its checked state
            // follows GlSectionBox.Enabled.
            if (_btnSectionBox != null) _btnSectionBox.Enabled = true;
        }

        /// <summary>
        /// Rebuilds display surfaces, invalidates the enhanced mesh cache and
        /// soft-redraws every open host.
        /// </summary>
        public static void RefreshAllOpenAfterModelChange()
        {
            // Surfaces must exist before the GL build.
            try { EnsureGlDisplaySurfaces(); }
            catch { }
            // If Invalidate throws, every host gets a full scene refresh instead of a soft one,
            // and the interaction lock is released. IsMutationInputBlocked reads that same lock,
            // so releasing it keeps input from staying blocked. On success only a soft redraw is
            // done. The first argument is true because surfaces were rebuilt just above.
            try { MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.Invalidate(); }
            catch { RefreshAllOpenGlHosts(true); try { MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.UnlockInteraction(); } catch { } return; }
            RefreshAllOpenGlHosts(true, true);
        }

        /// <summary>
        /// Visibility / hide / recolor: retargets the orbit pivot after the next
        /// paint, then refreshes as a model change.
        /// </summary>
        public static void RefreshAllOpenAfterVisibilityChange()
        {
            ForEachOpenGlHost(gl =>
            {
                // Setting the flag makes SoftRedrawAfterModelChange skip its immediate orbit
                // retarget, so retargeting happens after the next paint instead.
                try { gl._retargetOrbitPivotAfterPaint = true; }
                catch { }
            });
            // The flag must be set before this call, because the model-change refresh is what
            // triggers the soft redraw that reads it.
            RefreshAllOpenAfterModelChange();
        }

        /// <summary>
        /// Last-resort repair when the normal rebuild left the model empty.
        /// Uses one synchronous enhanced build.
        /// </summary>
        public static void EmergencyFullModelRebuild()
        {
            // Surfaces are rebuilt first because the synchronous build below depends on them.
            try { EnsureGlDisplaySurfaces(); }
            catch { }
            // If the synchronous build throws, the cache is invalidated instead.
            try { MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.BuildSynchronouslyAfterSurfacesReady(); }
            catch { try { MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.Invalidate(); } catch { } }
            // Section caps are dropped before the hosts repaint against the rebuilt mesh.
            try { GlSectionCaps.Invalidate(); }
            catch { }
            ForEachOpenGlHost(gl =>
            {
                try { gl.SoftRedrawAfterModelChange(); }
                catch { }
            });
            // Refresh analysis diagrams too.
            try
            {
                // The GDI analysis diagrams are re-rendered only while the main form exists and is
                // not disposed; otherwise the GL rebuild above still counts.
                var mf = MainForm.TryGetMainForm();
                if (mf != null && !mf.IsDisposed)
                {
                    DROWcls d = new DROWcls();
                    d.Render2d();
                    d.Renderelev();
                    d.Render3d();
                }
            }
            catch { }
        }

        /// <summary>Repaint after an incremental enhanced-mesh edit.</summary>
        public static void RefreshAllOpenAfterIncrementalMeshEdit()
        {
            // Unlike the model-change path, the enhanced mesh cache is kept as it is. Only the
            // section caps are dropped, and each host re-warms and repaints.
            try { GlSectionCaps.Invalidate(); }
            catch { }
            ForEachOpenGlHost(gl =>
            {
                try { gl.SoftRepaintAfterEnhancedMeshEdit(); }
                catch { }
            });
        }

        /// <summary>
        /// Wall opening add/remove. Tries to keep the existing enhanced mesh and
        /// patch only the host wall(s) — far faster than a full rebuild.
        /// </summary>
        public static bool RefreshAllOpenAfterOpeningAdds(HashSet<int> hostWallIds)
        {
            // An exception from the patch counts as failure, the same as a false result. Either
            // way the code falls back to the full model-change path.
            bool surgical = false;
            try { surgical = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryRebuildWallsForOpenings(hostWallIds); }
            catch { surgical = false; }
            if (surgical)
            {
                // Patched in place, so a soft repaint is enough; do not
                // regenerate wall surfaces.
                RefreshAllOpenAfterIncrementalMeshEdit();
                // True tells the caller the mesh was patched in place; false means the full
                // rebuild path ran instead.
                return true;
            }
            RefreshAllOpenAfterModelChange();
            return false;
        }

        /// <summary>
        /// Wall add / extend without tearing down openings on unrelated wall vertices.
        /// </summary>
        public static bool RefreshAllOpenAfterArchWallAdds(HashSet<int> wallIds)
        {
            // TryAddArchWalls either patches only the listed walls or the code falls back to a
            // full model-change refresh. The return value reports which of the two happened.
            bool surgical = false;
            try { surgical = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryAddArchWalls(wallIds); }
            catch { surgical = false; }
            if (surgical)
            {
                RefreshAllOpenAfterIncrementalMeshEdit();
                return true;
            }
            RefreshAllOpenAfterModelChange();
            return false;
        }

        public static bool RefreshAllOpenAfterArchWallUpdates(HashSet<int> wallIds)
        {
            // Updates use the same path as adds, so both go through TryAddArchWalls with the same
            // fallback.
            return RefreshAllOpenAfterArchWallAdds(wallIds);
        }

        public static void RefreshAllOpenAfterStairAdds(IList<int> addedIndices, bool surfacesAlreadyReady = false)
        {
            bool surgical = false;
            // surfacesAlreadyReady is passed straight to the cache. Unlike the wall variants, the
            // caller gets no result back.
            try { surgical = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryAppendStairs(addedIndices, surfacesAlreadyReady); }
            catch { surgical = false; }
            if (surgical) RefreshAllOpenAfterIncrementalMeshEdit(); else RefreshAllOpenAfterModelChange();
        }

        public static void RefreshAllOpenAfterRailingAdds(IList<int> addedIndices)
        {
            bool surgical = false;
            // New railings are appended to the cached mesh. Failure or an exception falls back to
            // a full model-change refresh.
            try { surgical = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryAppendRailings(addedIndices); }
            catch { surgical = false; }
            if (surgical) RefreshAllOpenAfterIncrementalMeshEdit(); else RefreshAllOpenAfterModelChange();
        }

        public static void RefreshAllOpenAfterRailingUpdates(IList<int> railingIndices)
        {
            bool surgical = false;
            // Existing railings are replaced in the cache rather than appended. The fallback is
            // the same.
            try { surgical = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryReplaceRailings(railingIndices); }
            catch { surgical = false; }
            if (surgical) RefreshAllOpenAfterIncrementalMeshEdit(); else RefreshAllOpenAfterModelChange();
        }

        /// <summary>New frames must appear in the viewport immediately.</summary>
        public static void RefreshAllOpenAfterFrameAdds(IList<int> addedIndices, bool surfacesAlreadyReady = false)
        {
            // Soup-built frames and slabs are never spliced into the enhanced cache.
            if (MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.FramesAndSlabsUseSoup)
            {
                // In soup mode, addedIndices and surfacesAlreadyReady are ignored. The soup
                // refresh rebuilds display surfaces without touching the enhanced cache.
                RefreshAllOpenAfterSoupStructuralEdit();
                return;
            }
            bool surgical = false;
            // This is reached only when frames are not soup-built. Frames are then spliced into
            // the cached mesh when possible.
            try { surgical = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryAppendFrames(addedIndices, surfacesAlreadyReady); }
            catch { surgical = false; }
            if (surgical) RefreshAllOpenAfterIncrementalMeshEdit(); else RefreshAllOpenAfterModelChange();
        }

        public static void RefreshAllOpenAfterSlabAdds(IList<int> addedIndices)
        {
            // The same soup check as for frames: slabs are never appended to the enhanced cache in
            // soup mode.
            if (MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.FramesAndSlabsUseSoup)
            {
                RefreshAllOpenAfterSoupStructuralEdit();
                return;
            }
            bool surgical = false;
            try { surgical = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryAppendSlabs(addedIndices); }
            catch { surgical = false; }
            if (surgical) RefreshAllOpenAfterIncrementalMeshEdit(); else RefreshAllOpenAfterModelChange();
        }

        /// <summary>
        /// Display surfaces are rebuilt, section caps dropped and every host soft-redrawn. The
        /// enhanced mesh cache is not invalidated on this path.
        /// </summary>
        public static void RefreshAllOpenAfterSoupStructuralEdit()
        {
            try { EnsureGlDisplaySurfaces(); }
            catch { }
            try { GlSectionCaps.Invalidate(); }
            catch { }
            ForEachOpenGlHost(gl =>
            {
                try { gl.SoftRedrawAfterModelChange(); }
                catch { }
            });
        }

        public static void RefreshAllOpenAfterSlabUpdates(IList<int> shellIndices)
        {
            if (MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.FramesAndSlabsUseSoup)
            {
                // The displayed soup must be rebuilt now, not on the next rebuild.
                try { EnsureGlDisplaySurfaces(); }
                catch { }
                // The soup refresh called here runs EnsureGlDisplaySurfaces again as its own first
                // step.
                RefreshAllOpenAfterSoupStructuralEdit();
                return;
            }
            // Shell types 2 and 3 need rebuilt surfaces and invalidated building lists.
            bool hasEdittableTrueArchSlab = false;
            // A null list skips the scan, and indices of 0 or below are skipped. The loop stops at
            // the first shell of type 2 or 3; a GetShellType exception only skips that index.
            // Example: [0, 5, 7], where shell 5 is type 1 and shell 7 is type 3. Here 0 is
            // skipped, 5 does not match, and 7 sets the flag.
            if (shellIndices != null)
            {
                for (int i = 0; i < shellIndices.Count; i++)
                {
                    int idx = shellIndices[i];
                    if (idx <= 0) continue;
                    try
                    {
                        int st = StructuralModelAnalysisBridge.GetShellType(idx);
                        if (st == 2 || st == 3) { hasEdittableTrueArchSlab = true; break; }
                    }
                    catch { }
                }
            }
            // The type 2 or 3 path rebuilds surfaces before trying TryReplaceSlabs. On failure it
            // builds the whole cache synchronously, or invalidates it if that throws. It then
            // drops every host's building display list and repaints incrementally. It never falls
            // through to RefreshAllOpenAfterModelChange.
            if (hasEdittableTrueArchSlab)
            {
                try { EnsureGlDisplaySurfaces(); }
                catch { }
                bool surgicalSlab = false;
                try { surgicalSlab = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryReplaceSlabs(shellIndices); }
                catch { surgicalSlab = false; }
                if (!surgicalSlab)
                {
                    try { MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.BuildSynchronouslyAfterSurfacesReady(); }
                    catch { try { MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.Invalidate(); } catch { } }
                }
                try { InvalidateAllOpenBuildingLists(); }
                catch { }
                try { RefreshAllOpenAfterIncrementalMeshEdit(); }
                catch { }
                return;
            }
            // Other shell types go straight to the replace attempt without rebuilding surfaces
            // first.
            bool surgical = false;
            try { surgical = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryReplaceSlabs(shellIndices); }
            catch { surgical = false; }
            if (surgical) RefreshAllOpenAfterIncrementalMeshEdit(); else RefreshAllOpenAfterModelChange();
        }

        public static void RefreshAllOpenAfterStairUpdates(IList<int> stairIndices, bool surfacesAlreadyReady = false)
        {
            bool surgical = false;
            // surfacesAlreadyReady is passed through so the cache can skip its own surface step
            // when the caller already did it.
            try { surgical = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryReplaceStairs(stairIndices, surfacesAlreadyReady); }
            catch { surgical = false; }
            if (surgical) RefreshAllOpenAfterIncrementalMeshEdit(); else RefreshAllOpenAfterModelChange();
        }

        /// <summary>Load / result change on an already-materialized Extruded View 3D.</summary>
        public static void RefreshAllOpenAfterExtrudedViewChange()
        {
            // The section box is synced to the elevation-plane filter before the cache and caps
            // are dropped. Hosts then get a full RefreshSceneAfterModelChange rather than a soft
            // redraw.
            try { GlExplorerSectionNav.SyncSectionBoxForElevationPlaneFilter(); }
            catch { }
            try { MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.Invalidate(); }
            catch { }
            try { GlSectionCaps.Invalidate(); }
            catch { }
            RefreshAllOpenGlHosts(true, false);
        }

        public static void NotifyEnhancedMeshReady()
        {
            // The interaction lock is released before the repaint, so hosts accept wheel and zoom
            // input again once the mesh is ready. The repaint itself only re-warms the GPU and
            // updates.
            try { MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.UnlockInteraction(); }
            catch { }
            ForEachOpenGlHost(gl =>
            {
                try { gl.SoftRepaintAfterEnhancedMeshEdit(); }
                catch { }
            });
        }

        /// <summary>
        /// Queues one GDI views refresh on the main form; a later request
        /// supersedes an earlier one still in the queue.
        /// </summary>
        public static void ScheduleDeferredGdiViewsRefresh()
        {
            // The default variant also writes an undo snapshot after rendering.
            ScheduleDeferredGdiViewsRefresh(includeUndoSnapshot: true);
        }

        /// <summary>
        /// Undo/redo only needs a visual refresh. Does not write another
        /// MakeTempFilesIfNotYetThisTurn snapshot.
        /// </summary>
        public static void ScheduleDeferredGdiViewsRefreshOnly()
        {
            // Same queued refresh, but the MakeTempFilesIfNotYetThisTurn call is skipped.
            ScheduleDeferredGdiViewsRefresh(includeUndoSnapshot: false);
        }

        static void ScheduleDeferredGdiViewsRefresh(bool includeUndoSnapshot)
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                // Without a live main form nothing is queued and the epoch is not advanced.
                if (mf == null || mf.IsDisposed) return;
                // Interlocked.Increment returns the new value, which the queued lambda captures.
                // When the lambda runs, it renders only if no later call has advanced the counter.
                // Example: three quick calls queue epochs 1, 2 and 3. Callbacks 1 and 2 see
                // _deferredGdiEpoch == 3 and return, so only callback 3 renders.
                int epoch = System.Threading.Interlocked.Increment(ref _deferredGdiEpoch);
                mf.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // The main form can be disposed between queueing and running, so this is
                        // checked again inside the callback.
                        if (mf.IsDisposed) return;
                        if (epoch != _deferredGdiEpoch) return;
                        DROWcls d = new DROWcls();
                        d.Render2d();
                        d.Render3d();
                        d.Renderelev();

                        // The snapshot is taken only after the views have re-rendered.
                        if (includeUndoSnapshot) mf.MakeTempFilesIfNotYetThisTurn(false);

                        // The document-view refresh runs last in its own try, so its failure does
                        // not affect the renders or the snapshot above.
                        try { MIBEZO.Classes.ViewHosting.DocumentViewService.RefreshAfterModelChange(); }
                        catch { }
                    }
                    catch { }
                }));
            }
            catch { }
        }

        // ─── MUTATION INPUT LOCK ──────────────────────────────────────────────
        // While a model mutation is in flight, GL wheel / click input is blocked
        // on every open host.

        public static void ApplyMutationInteractionLock(bool locked)
        {
            // Hosts are gathered from the same three sources as ForEachOpenGlHost, with a separate
            // seen set so each host gets the lock state once. This only cancels in-flight
            // interaction and sets the cursor. The input blocking itself is read from
            // EnhancedArchMeshCache.IsInteractionLocked.
            HashSet<RenderForm> seen = new HashSet<RenderForm>();
            void Apply(RenderForm gl)
            {
                if (gl == null || gl.IsDisposed || !seen.Add(gl)) return;
                gl.SetLocalMutationInteractionLock(locked);
            }
            try { Apply(View3DGlPreview.Current); }
            catch { }
            try
            {
                var vsh = MIBEZO.Classes.ViewHosting.DocumentViewService.SplitHost;
                if (vsh != null)
                {
                    foreach (var vp in vsh.AllViewports())
                    {
                        // Viewports with no session, or a session that is not a 3D rendered view,
                        // hold no GL host to lock.
                        if (vp?.Session == null) continue;
                        if (vp.Session.Kind != MIBEZO.Classes.ViewHosting.ViewKind.View3DRendered) continue;
                        Apply(vp.EmbeddedRenderForm);
                    }
                }
            }
            catch { }
            try
            {
                // OpenForms catches popups not found through the other two sources. Hosts already
                // seen are skipped by the set.
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                {
                    if (form is RenderForm gl) Apply(gl);
                }
            }
            catch { }
        }

        void SetLocalMutationInteractionLock(bool locked)
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                try { BeginInvoke(new Action(() => SetLocalMutationInteractionLock(locked))); }
                catch { }
                return;
            }
            // Only locking cancels active interaction. Unlocking restores just the cursor, not any
            // drag that was dropped.
            if (locked) CancelActiveGlInteraction();
            // Locked shows the wait cursor. Unlocked shows the hand in Manipulate mode and the
            // default cursor in every other mode.
            pictureBox1.Cursor = locked ? System.Windows.Forms.Cursors.WaitCursor
                : navMode == ViewNavMode.Manipulate ? System.Windows.Forms.Cursors.Hand : System.Windows.Forms.Cursors.Default;
        }

        /// <summary>Drops half-finished drags, overlays, and wall/opening grips.</summary>
        void CancelActiveGlInteraction()
        {
            // Every drag, orbit, pan, zoom, fly and selection-rectangle state is reset, together
            // with the pending right-click menu, lookArmed, moviendo and iskeyDown. A later mouse
            // event then cannot resume a half-finished gesture.
            dragActive = false;
            SetDragOrbit(false);
            SetDragPan(false);
            ClearZoomActive();
            SetFpsNav(false);
            dragLeftButton = false;
            selRectActive = false;
            selRectMoved = false;
            _rightClickMenuPending = false;
            lookArmed = false;
            moviendo = 0;
            iskeyDown = 0;
            MainClass.InteractivePreview = false;
            // Capture release, the two grip cancels and the paint timer each have their own try,
            // so one failure does not skip the rest. Only the wall-base and opening grips are
            // cancelled here.
            try { pictureBox1.Capture = false; } catch { }
            try { GlArchWallBaseGrip.Cancel(); } catch { }
            try { GlArchOpeningGrip.Cancel(); } catch { }
            try { tmrPaint.Enabled = false; } catch { }
        }

        static bool IsMutationInputBlocked
        {
            // This reads the lock in the enhanced mesh cache, not the per-host cursor state set by
            // ApplyMutationInteractionLock.
            get => MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.IsInteractionLocked;
        }

        /// <summary>
        /// Repaints every open host: soft redraw, or a full scene refresh.
        /// </summary>
        static void RefreshAllOpenGlHosts(bool surfacesAlreadyReady, bool softOnly = false)
        {
            var seen = new HashSet<RenderForm>();
            ForEachOpenGlHost(gl =>
            {
                if (gl == null || gl.IsDisposed || !seen.Add(gl)) return;
                // softOnly keeps the enhanced cache and calls SoftRedrawAfterModelChange.
                // Otherwise each host runs RefreshSceneAfterModelChange with surfacesAlreadyReady.
                if (softOnly)
                    gl.SoftRedrawAfterModelChange();
                else
                    gl.RefreshSceneAfterModelChange(surfacesAlreadyReady);
            });
        }

        /// <summary>
        /// Hosts are visited in order: the popup first, then the 3D rendered split viewports, then
        /// any open RenderForm. A null, disposed or already-visited host is skipped. Each source
        /// runs in its own try, and an exception from the action ends the rest of that source's
        /// loop, which is why callers wrap their lambda bodies in try/catch. The action runs on the
        /// caller's thread; the instance methods marshal themselves.
        /// </summary>
        static void ForEachOpenGlHost(Action<RenderForm> action)
        {
            if (action == null) return;
            HashSet<RenderForm> seen = new HashSet<RenderForm>();
            void Visit(RenderForm gl)
            {
                if (gl == null || gl.IsDisposed || !seen.Add(gl)) return;
                action(gl);
            }

            try { Visit(View3DGlPreview.Current); }
            catch { }

            try
            {
                var vsh = MIBEZO.Classes.ViewHosting.DocumentViewService.SplitHost;
                if (vsh != null)
                {
                    foreach (var vp in vsh.AllViewports())
                    {
                        if (vp == null || vp.Session == null) continue;
                        if (vp.Session.Kind != MIBEZO.Classes.ViewHosting.ViewKind.View3DRendered) continue;
                        Visit(vp.EmbeddedRenderForm);
                    }
                }
            }
            catch { }

            try
            {
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                {
                    if (form is RenderForm gl) Visit(gl);
                }
            }
            catch { }
        }

        public static void FitAllOpenGlHostsToModel()
        {
            // Each host fits itself on its own UI thread through FitViewToModelAfterLoad's
            // BeginInvoke.
            ForEachOpenGlHost(gl => gl.FitViewToModelAfterLoad());
        }

        /// <summary>
        /// Toolbar Zoom in/out on the active Model view. The ribbon is clicked
        /// outside the GL control, so resolve which host you're watching.
        /// </summary>
        public static bool ZoomActiveHostFromToolbar(bool zoomIn)
        {
            RenderForm gl = null;
            try
            {
                // The active 3D rendered viewport is preferred, because a ribbon click gives no GL
                // control focus to go by.
                var act = MIBEZO.Classes.ViewHosting.DocumentViewService
                    .GetActiveView3DRenderedViewport();
                gl = act?.EmbeddedRenderForm;
            }
            catch { }
            if (gl == null || gl.IsDisposed)
            {
                try
                {
                    // The fallback takes the first visible, live host in ForEachOpenGlHost order,
                    // so the popup wins if it is visible. Later hosts are ignored once gl is set.
                    ForEachOpenGlHost(host =>
                    {
                        if (gl == null && host != null && !host.IsDisposed && host.Visible)
                            gl = host;
                    });
                }
                catch { }
            }
            // False tells the caller no host was available to zoom.
            if (gl == null || gl.IsDisposed) return false;
            gl.ZoomStepFromToolbar(zoomIn);
            return true;
        }

        /// <summary>One wheel-notch zoom step; pivots on the cursor when it is over the view, else on the view center.</summary>
        public void ZoomStepFromToolbar(bool zoomIn)
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                try { BeginInvoke(new Action(() => ZoomStepFromToolbar(zoomIn))); }
                catch { }
                return;
            }
            // No zoom step is taken while a model mutation holds the interaction lock.
            if (IsMutationInputBlocked) return;
            try
            {
                ActivateEmbeddedDocumentTab();
                EnsureGlContextCurrentForInteraction();
                // The client size is clamped to at least 1, so a collapsed control still yields a
                // valid centre and viewport size.
                int w = Math.Max(1, pictureBox1.ClientSize.Width);
                int h = Math.Max(1, pictureBox1.ClientSize.Height);
                // The default pivot is the centre, for example (400, 300) for an 800×600 control.
                // It is replaced by the cursor position only when the cursor lies inside the
                // client rectangle.
                int cx = w / 2, cy = h / 2;
                try
                {
                    // Zoom on whichever point the cursor is over.
                    var cp = pictureBox1.PointToClient(Cursor.Position);
                    if (pictureBox1.ClientRectangle.Contains(cp)) { cx = cp.X; cy = cp.Y; }
                }
                catch { }
                // ZoomPreviewIntervalMs is used as the step magnitude, with its sign chosen by
                // zoom direction.
                int delta = zoomIn ? ZoomPreviewIntervalMs : -ZoomPreviewIntervalMs;
                // Manipulate mode clears the diagram hover and queues a deferred wheel zoom. Other
                // modes go through the external wheel handler with a synthetic event at the pivot.
                if (navMode == ViewNavMode.Manipulate)
                {
                    GlAnalysisDiagramOverlay.ClearHover();
                    QueueDeferredWheelZoom(cx, cy, w, h, delta);
                }
                else
                    HandleExternalMouseWheel(new MouseEventArgs(MouseButtons.None, 0, cx, cy, delta));
            }
            catch { }
        }

        /// <summary>
        /// Resumes every open GL host, builds the enhanced mesh for the opened
        /// project, then refreshes and fits all hosts.
        /// </summary>
        public static void PrepareAllOpenGlHostsForProjectOpen()
        {
            // Order matters: hosts are resumed and the section-box state resynced before the
            // synchronous mesh build. Then each host gets a full scene refresh, and only after
            // that is each host fitted to the model.
            ForEachOpenGlHost(gl =>
            {
                try { gl.EnsureEmbeddedHostActive(); }
                catch { }
            });
            try { SyncSectionBoxAfterDocumentReset(); } catch { }
            try { MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.BuildSynchronouslyForProjectOpen(); }
            catch { }
            RefreshAllOpenGlHosts(true, softOnly: false);
            FitAllOpenGlHostsToModel();
        }

        public void FitViewToModelAfterLoad()
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                try { BeginInvoke(new Action(FitViewToModelAfterLoad)); }
                catch { }
                return;
            }

            try
            {
                // Resume this host's GL context before any build/warm.
                glViewReady = true;
                EnsureGlContextCurrentForInteraction();

                int w = Math.Max(1, pictureBox1.ClientSize.Width);
                int h = Math.Max(1, pictureBox1.ClientSize.Height);
                // The camera is placed from the clamped client size before objects are created and
                // the view is fitted.
                mainClass.Camara.PlaceCamera(w, h);

                // Surface lists can be empty when this host attached late.
                EnsureGlDisplaySurfaces();

                // This runs after surfaces are ensured, so objects are built from current surface
                // lists.
                mainClass.CrearObjects();
                FitViewPreservingNavMode();
                WriteEyeVal();
                callUpdate();
            }
            catch { }
        }

        /// <summary>
        /// Soft repaint on this host's GL control.
        /// Used after undo/redo and other model refreshes.
        /// </summary>
        public void SoftRedrawAfterModelChange()
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                try { BeginInvoke(new Action(SoftRedrawAfterModelChange)); }
                catch { }
                return;
            }
            try
            {
                // Soup builds: rebuild display surfaces only when a loaded frame
                // or shell has no display entry.
                if (MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.FramesAndSlabsUseSoup)
                {
                    try
                    {
                        // The non-short-circuit | evaluates both coverage checks. Either one being
                        // true triggers the rebuild. Example: 10 frames fully covered but 3 shells
                        // not covered gives needEnsure = true.
                        bool needEnsure =
                            (StructuralModelAnalysisBridge.GetFrameCount() > 0
                                && !AmsDraw.SurfaceFrameCacheCoversAllFrames())
                            | (StructuralModelAnalysisBridge.GetShellCount() > 0
                                && !AmsDraw.SurfaceShellCacheCoversAllShells());
                        if (needEnsure) EnsureGlDisplaySurfaces();
                    }
                    catch { }
                }
                // The GL context is made current on this thread before the building invalidation
                // and GPU warm run against it.
                EnsureGlContextCurrentForInteraction();
                // Soft only — do not clear EnhancedArchMeshCache or
                // invalidate GlSectionCaps here.
                try { mainClass.InvalidateBuilding(); }
                catch { }
                try { mainClass.WarmEnhancedGpu(); }
                catch { }
                // When a visibility change set the flag, the retarget is left until after the
                // paint instead of running here.
                if (!_retargetOrbitPivotAfterPaint) RetargetOrbitCenterAfterLayout();
                callUpdate();
            }
            catch { }
        }

        /// <summary>
        /// Repaint after an in-place enhanced-mesh edit. Never drops the mesh
        /// or switches nav mode.
        /// </summary>
        public void SoftRepaintAfterEnhancedMeshEdit()
        {
            // Lighter than SoftRedrawAfterModelChange: there is no surface check and no building
            // invalidation, only a GPU warm and an update.
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                try { BeginInvoke(new Action(SoftRepaintAfterEnhancedMeshEdit)); }
                catch { }
                return;
            }
            try
            {
                EnsureGlContextCurrentForInteraction();
                try { mainClass.WarmEnhancedGpu(); }
                catch { }
                callUpdate();
            }
            catch { }
        }

        /// <summary>
        /// Undo/redo — cancels in-flight grips, rebuilds the enhanced cache and
        /// soft-redraws all open hosts (embedded dock and popup alike).
        /// </summary>
        public static void RefreshAllOpenAfterUndoRedo(bool surfacesAlreadyReady = true)
        {
            try
            {
                // Any grip still in an edit is cancelled before the cache rebuild. One try covers
                // all six checks, so a throwing Cancel skips the checks after it.
                if (GlArchWallBaseGrip.IsEditing) GlArchWallBaseGrip.Cancel();
                if (GlArchOpeningGrip.IsEditing) GlArchOpeningGrip.Cancel();
                if (GlRoofFootprintGrip.IsEditing) GlRoofFootprintGrip.Cancel();
                if (GlSlabFootprintGrip.IsEditing) GlSlabFootprintGrip.Cancel();
                if (GlStairPathGrip.IsEditing) GlStairPathGrip.Cancel();
                if (GlRailingPathGrip.IsEditing) GlRailingPathGrip.Cancel();
            }
            catch { }
            try { GlSectionCaps.Invalidate(); }
            catch { }
            try
            {
                // Surfaces are rebuilt only when the caller says they are stale; the synchronous
                // build always runs. If it throws, every host still gets its soft redraw.
                if (!surfacesAlreadyReady)
                    EnsureGlDisplaySurfaces();
                MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.BuildSynchronouslyAfterSurfacesReady();
            }
            catch { }
            ForEachOpenGlHost(gl =>
            {
                try { gl.SoftRedrawAfterModelChange(); }
                catch { }
            });
        }

        /// <summary>
        /// Toolbar / GL selection change: repaints the split Model views and the
        /// popup, then retargets the orbit pivots.
        /// </summary>
        public static void RefreshAllOpenSelectionDisplay()
        {
            // splitGl becomes true only when at least one live embedded form sits in a 3D rendered
            // split viewport.
            bool splitGl = false;
            try
            {
                var vsh = MIBEZO.Classes.ViewHosting.DocumentViewService.SplitHost;
                if (vsh != null)
                {
                    foreach (var vp in vsh.AllViewports())
                    {
                        if (vp?.Session == null || vp.Session.Kind != MIBEZO.Classes.ViewHosting.ViewKind.View3DRendered)
                            continue;
                        var gl = vp.EmbeddedRenderForm;
                        if (gl == null || gl.IsDisposed) continue;
                        splitGl = true;
                        gl.RefreshSelectionDisplay();
                    }
                }
            }
            catch { }

            // With split views and no open popup, the popup is left alone and only the orbit
            // pivots are retargeted.
            if (splitGl && !View3DGlPreview.IsOpen)
            {
                RetargetOrbitsAfterSelectionChange();
                return;
            }
            // All three branches end with the orbit retarget. Other RenderForms found only in
            // OpenForms are not repainted by this method.
            if (splitGl)
            {
                // Popup may still exist while split Model tabs are open — refresh it too.
                try
                {
                    RenderForm popup = View3DGlPreview.Current;
                    if (popup != null && !popup.IsDisposed)
                        popup.RefreshSelectionDisplay();
                }
                catch { }
                RetargetOrbitsAfterSelectionChange();
                return;
            }
            // Popup-only path.
            try
            {
                RenderForm popup = View3DGlPreview.Current;
                if (popup != null && !popup.IsDisposed)
                    popup.RefreshSelectionDisplay();
            }
            catch { }
            RetargetOrbitsAfterSelectionChange();
        }

        /// <summary>Snaps the orbit pivots to the visible model after a selection change.</summary>
        public static void RetargetOrbitsAfterSelectionChange()
        {
            // The two steps have separate tries, so the GDI pivot update still runs if snapping
            // fails.
            try { SnapAllOrbitsToVisibleModel(); }
            catch { }
            try { new DROWcls().UpdateOrbitPivot3d(); }
            catch { }
        }

        /// <summary>Repaint on this host's GL context.</summary>
        public void RefreshSelectionDisplay()
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                try { BeginInvoke(new Action(RefreshSelectionDisplay)); }
                catch { }
                return;
            }
            try { callUpdate(); }
            catch { }
        }

        // Move tool: cancels in-flight grips, switches every host to
        // Manipulate (hand) and repaints.
        public static void PrepareOpenGlForMoveTool()
        {
            // All six grip kinds are cancelled if editing, the same as before an undo or redo.
            try
            {
                if (GlArchWallBaseGrip.IsEditing) GlArchWallBaseGrip.Cancel();
                if (GlArchOpeningGrip.IsEditing) GlArchOpeningGrip.Cancel();
                if (GlRoofFootprintGrip.IsEditing) GlRoofFootprintGrip.Cancel();
                if (GlSlabFootprintGrip.IsEditing) GlSlabFootprintGrip.Cancel();
                if (GlStairPathGrip.IsEditing) GlStairPathGrip.Cancel();
                if (GlRailingPathGrip.IsEditing) GlRailingPathGrip.Cancel();
            }
            catch { }

            ForEachOpenGlHost(gl =>
            {
                try
                {
                    // The nav switch comes before the repaint, so the frame is drawn in Manipulate
                    // mode.
                    gl.EnsureManipulateNavForEdit();
                    gl.RefreshSelectionDisplay();
                }
                catch { }
            });
        }

        /// <summary>Switch GL host to Manipulate (hand) if in Camera (fly) mode.</summary>
        void EnsureManipulateNavForEdit()
        {
            // Only Camera mode is switched; any other mode is left as it is.
            if (navMode == ViewNavMode.Camera)
                SetNavMode(ViewNavMode.Manipulate);
        }

        public static void SoftRedrawAllOpenGlHosts()
        {
            ForEachOpenGlHost(gl =>
            {
                try { gl.SoftRedrawAfterModelChange(); }
                catch { }
            });
        }

        public static void ActivateCopyPastePreviewOnAllHosts()
        {
            // Nothing is done unless PasteVariable is exactly 1.
            if (Myglobals.PasteVariable != 1) return;
            ForEachOpenGlHost(gl =>
            {
                try
                {
                    // Skip hosts that have no client area yet.
                    int pw = gl.ClientSize.Width;
                    // This uses the form's client size, not the picture box's. ActivatePasteMode
                    // is called once for each host with a positive size, in ForEachOpenGlHost
                    // order.
                    int ph = gl.ClientSize.Height;
                    if (pw > 0 && ph > 0)
                        GlCopyPaste.ActivatePasteMode(pw, ph);
                }
                catch { }
            });
        }

        /// <summary>
        /// LoadAnalys / plane change / reopen committed GDI buffers. Does NOT
        /// call MakeTemp* (undo snapshot).
        ///
        /// <paramref name="focusedViewport"/> is the docked 3D View tab the click came from,
        /// or <c>null</c> when the change is view-level only. In split mode only the
        /// focused viewport's host is refreshed.
        /// </summary>
        public static void RefreshAfterDiagramChange(
            MIBEZO.Classes.ViewHosting.ViewportControl focusedViewport = null)
        {
            // Caches, working buffers and hover are all cleared before any host repaints, so the
            // next paint renders the diagram afresh.
            try { GlExplorerSectionNav.SyncSectionBoxForElevationPlaneFilter(); }
            catch { }

            try { GlAnalysisDiagram.InvalidateCaches(); }
            catch { }
            // Drop the diagram working buffers so the next paint re-renders a
            // fresh diagram at the current size.
            try { MIBEZO.Classes.ViewHosting.DocumentViewService.InvalidateDiagramWorkingBuffers(); }
            catch { }
            try { GlAnalysisDiagramOverlay.ClearHover(); }
            catch { }
            try { MainClass.InteractivePreview = false; }
            catch { }

            // Split mode needs document views enabled and a focused viewport with a 3D rendered
            // session. A null focusedViewport always takes the popup path.
            bool splitMode = MIBEZO.Classes.ViewHosting.DocumentViewService.DocumentViewsEnabled
                && focusedViewport?.Session != null
                && focusedViewport.Session.Kind == MIBEZO.Classes.ViewHosting.ViewKind.View3DRendered;

            if (splitMode)
            {
                // Only the host the user just changed.
                RefreshHost(focusedViewport.EmbeddedRenderForm);
                return;
            }

            // Popup host.
            RefreshHost(View3DGlPreview.Current);
            // Other popup forms that may exist too — refresh those.
            try
            {
                // Embedded forms are excluded on this path, so only popup-style RenderForms from
                // OpenForms are refreshed.
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                {
                    if (form is RenderForm popup && !popup.EmbeddedMode)
                        RefreshHost(popup);
                }
            }
            catch { }
        }

        /// <summary>
        /// Switches Camera (fly) navigation back to Manipulate and repaints.
        /// </summary>
        public void EnsureManipulateAndRedraw()
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                try { BeginInvoke(new Action(EnsureManipulateAndRedraw)); }
                catch { }
                return;
            }
            try
            {
                // Only Camera mode is switched to Manipulate; the repaint runs in every mode.
                if (navMode == ViewNavMode.Camera)
                    SetNavMode(ViewNavMode.Manipulate);
                callUpdate();
            }
            catch { }
        }

        /// <summary>Forces the scene display list to rebuild on the next paint.</summary>
        public void InvalidateSceneDisplayList()
        {
            // A null mainClass is skipped by the null-conditional operator. Nothing is redrawn
            // here; only the next paint picks up the change.
            try { mainClass?.InvalidateBuilding(); }
            catch { }
        }

        public static void InvalidateAllOpenBuildingLists()
        {
            try
            {
                // Uses the split viewports and then OpenForms, without ForEachOpenGlHost's seen
                // set. The popup is not looked up through View3DGlPreview.
                var vsh = MIBEZO.Classes.ViewHosting.DocumentViewService.SplitHost;
                if (vsh != null)
                {
                    foreach (var vp in vsh.AllViewports())
                    {
                        if (vp?.Session == null || vp.Session.Kind != MIBEZO.Classes.ViewHosting.ViewKind.View3DRendered)
                            continue;
                        var gl = vp.EmbeddedRenderForm;
                        if (gl == null || gl.IsDisposed) continue;
                        gl.InvalidateSceneDisplayList();
                    }
                }
            }
            catch { }
            try
            {
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                {
                    // Only forms that are not disposed are invalidated.
                    if (form is RenderForm gl && !gl.IsDisposed)
                        gl.InvalidateSceneDisplayList();
                }
            }
            catch { }
        }
    }
}
