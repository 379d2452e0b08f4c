/*
 * Holds a single cached EnhancedArchMesh together with the flags that drive its rebuilds.
 * Invalidate and GetOrBuild start full rebuilds. When a UI SynchronizationContext is captured, the
 * build runs on a thread-pool thread and its result is applied through that context. Otherwise the
 * build runs on the calling thread. Each cancellation or new request advances _rebuildEpoch, so
 * queued callbacks compare it with their snapshot and drop stale results. The Try* methods edit
 * the existing mesh in place instead, and every successful edit bumps the revision, clears the
 * selection hold, releases the interaction lock and invalidates section caps. Because frames and
 * slabs are routed to the soup renderer, their Try* methods report success without touching the
 * mesh.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO.OpenGL.Enhanced
{
    /// <summary>
    /// Cached architectural mesh with background rebuilds and in-place incremental edits.
    /// Frames and slabs are owned by the soup renderer and never emitted by EnhancedArchMesh.
    /// </summary>
    internal static class EnhancedArchMeshCache
    {
        /// <summary>Always false: EnhancedArchMesh never owns frame/slab triangles.</summary>
        internal const bool EnhancedOwnsFramesAndSlabs = false;

        /// <summary>
        /// Constant true, so every frame and slab Try* method returns true right after its argument
        /// and render-mode checks.
        /// </summary>
        internal static bool FramesAndSlabsUseSoup { get { return true; } }

        /// <summary>
        /// True only in Enhanced render mode with the full preview scope.
        /// </summary>
        internal static bool SkipSoupArchitecture
        {
            get
            {
                return MainClass.RenderMode == GlRenderMode.Enhanced && GlPreviewScope.IsFull;
            }
        }

        /// <summary>
        /// True only for StructuralFrame and Slab, and only while FramesAndSlabsUseSoup holds.
        /// </summary>
        internal static bool SoupOwnsEnhancedMaterial(EnhancedArchMaterial material)
        {
            if (!FramesAndSlabsUseSoup) return false;
            return material == EnhancedArchMaterial.StructuralFrame
                || material == EnhancedArchMaterial.Slab;
        }

        /// <summary>
        /// Returns an existing WinForms context unchanged, and returns null when there is no
        /// context. The base SynchronizationContext posts work to the thread pool rather than back
        /// to the calling thread. So when it is current on an STA thread, a fresh
        /// WindowsFormsSynchronizationContext is created instead. Any other context type yields
        /// null, which sends later builds down the synchronous path.
        /// </summary>
        internal static SynchronizationContext CaptureUiContext()
        {
            var ctx = SynchronizationContext.Current;
            if (ctx == null || ctx is WindowsFormsSynchronizationContext) return ctx;
            if (ctx.GetType() == typeof(SynchronizationContext)
                && Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                return new WindowsFormsSynchronizationContext();
            return null;
        }
        /// <summary>
        /// Null until a build succeeds; CancelPendingRebuild also sets it back to null.
        /// </summary>
        private static EnhancedArchMesh _mesh;
        /// <summary>
        /// Starts true so the first GetOrBuild builds a mesh.
        /// </summary>
        private static bool _dirty = true;
        /// <summary>
        /// Single-flight guard: while it is set, KickBackgroundRebuild returns at once and
        /// GetOrBuild returns the current mesh.
        /// </summary>
        private static bool _building;
        /// <summary>
        /// Incremented on every mesh swap or successful in-place edit; exposed through
        /// GeometryRevision.
        /// </summary>
        private static int _revision;
        /// <summary>
        /// Each queued rebuild callback snapshots this value, and a mismatch later marks its work
        /// as superseded.
        /// </summary>
        private static int _rebuildEpoch;
        /// <summary>
        /// Captured lazily by Invalidate and the synchronous builds; once non-null it is never
        /// reset here.
        /// </summary>
        private static SynchronizationContext _ui;
        private static EnhancedDeleteSelectionHold _selectionHold;
        private static bool _interactionLocked;
        private static Form _disabledShell;
        private static bool _disabledShellWasEnabled;


        internal static bool IsDirty
        {
            get
            {
                return _dirty;
            }
        }

        internal static bool IsInteractionLocked
        {
            get { return _interactionLocked; }
        }

        internal static bool IsRebuildPending
        {
            get { return _building; }
        }

        /// <summary>
        /// Idempotent. Every completed build or in-place edit in this class calls
        /// UnlockInteraction. Exceptions from the cursor and form calls are ignored so the flag
        /// change still stands.
        /// </summary>
        internal static void LockInteractionUntilRebuild()
        {
            if (_interactionLocked) return;
            _interactionLocked = true;
            _disabledShell = null;
            _disabledShellWasEnabled = true;
            try { Application.UseWaitCursor = true; } catch { }
            try { RenderForm.ApplyMutationInteractionLock(true); } catch { }
        }

        /// <summary>
        /// A no-op when not locked. Otherwise it mirrors the lock steps in reverse and ignores
        /// failures the same way.
        /// </summary>
        internal static void UnlockInteraction()
        {
            if (!_interactionLocked) return;
            _interactionLocked = false;
            try { Application.UseWaitCursor = false; } catch { }
            _disabledShell = null;
            try { RenderForm.ApplyMutationInteractionLock(false); } catch { }
        }

        /// <summary>
        /// Records the 1-based indices of elements that are hidden (Visible == 0) and still
        /// selected, one set per category. The hold stores null when nothing qualifies. The hold is
        /// dropped at the next mesh swap or successful edit, so it survives only until the geometry
        /// changes.
        /// </summary>
        internal static void CaptureSelectionHold()
        {
            if (MainClass.RenderMode != GlRenderMode.Enhanced)
            {
                _selectionHold = null;
                return;
            }

            var hold = new EnhancedDeleteSelectionHold();

            for (int i = 1; i <= ShellArch.Number; i++)
            {
                if (ShellArchStoreAccess.TryGetShellArch(i, out var s) && s != null)
                {
                    if (s.Visible == 0 && s.Selected == 1)
                        hold.Walls.Add(i);
                }
            }

            for (int i = 1; i <= ShellArchDoor.Number; i++)
            {
                if (ArchOpeningStoreAccess.TryGetDoor(i, out var d) && d != null)
                {
                    if (d.Visible == 0 && d.Selected == 1)
                        hold.Doors.Add(i);
                }
            }
            for (int i = 1; i <= ShellArchWindow.Number; i++)
            {
                if (ArchOpeningStoreAccess.TryGetWindow(i, out var w) && w != null)
                {
                    if (w.Visible == 0 && w.Selected == 1)
                        hold.Windows.Add(i);
                }
            }

            // Slabs are limited to shell types 1, 2 and 4 and must also be hidden before their
            // selection is checked.
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= shellCount; i++)
            {
                int st = StructuralModelAnalysisBridge.GetShellType(i);
                if (st != 1 && st != 2 && st != 4) continue;
                if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;
                if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1)
                    hold.Slabs.Add(i);
            }

            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= frameCount; i++)
            {
                // Frames outside the current preview scope are skipped before their visibility is
                // read.
                if (!GlPreviewScope.IsFrameAllowed(i)) continue;
                if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0) continue;
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1)
                    hold.Frames.Add(i);
            }

            for (int i = 1; i <= Roof.Number; i++)
            {
                if (RoofStoreAccess.TryGet(i, out var r) && r != null
                    && r.Visible == 0 && r.Selected == 1)
                    hold.Roofs.Add(i);
            }

            try
            {
                var main = MainForm.TryGetMainForm();
                if (main != null)
                {
                    // Stairs are taken from the main form's element array by selection alone, with
                    // no visibility test. The index is kept below the array length, and any
                    // exception in this block is ignored.
                    for (int i = 1; i <= Stair.Number; i++)
                    {
                        if (i < main.StairElement.Length && main.StairElement[i].Selected == 1)
                            hold.Stairs.Add(i);
                    }
                }
            }
            catch { }

            for (int i = 1; i <= Railing.Number; i++)
            {
                if (RailingStoreAccess.TryGet(i, out var rl) && rl != null
                    && rl.Visible == 0 && rl.Selected == 1)
                    hold.Railings.Add(i);
            }

            _selectionHold = hold.IsEmpty ? null : hold;
        }

        internal static EnhancedDeleteSelectionHold PeekSelectionHold()
        {
            return _selectionHold;
        }

        internal static bool HasSelectionHold()
        {
            return _selectionHold != null && !_selectionHold.IsEmpty;
        }

        /// <summary>
        /// Adds every held id to owners. Null sets or an empty held set leave owners unchanged.
        /// </summary>
        internal static void MergeSelectionHold(HashSet<int> owners, HashSet<int> held)
        {
            if (owners == null || held == null || held.Count == 0) return;
            foreach (int id in held) owners.Add(id);
        }

        private static void ClearSelectionHold()
        {
            _selectionHold = null;
        }

        /// <summary>
        /// Discards the mesh and marks it dirty but does not start a build; the next Invalidate or
        /// GetOrBuild does. Advancing the epoch makes any queued callback discard its result.
        /// Clearing _building lets a new build start while the old work is still in flight.
        /// </summary>
        internal static void CancelPendingRebuild()
        {
            _dirty = true;
            _mesh = null;
            _building = false;
            _rebuildEpoch++;
            ClearSelectionHold();
            UnlockInteraction();
        }

        /// <summary>
        /// Drops any in-flight rebuild (posted handlers discard stale results by epoch) and keeps the
        /// current mesh without marking it dirty.
        /// </summary>
        private static void AbortPendingRebuildKeepMesh()
        {
            _rebuildEpoch++;
            // An earlier model change that is not yet built keeps the mesh dirty, so the
            // stale-epoch handler starts a full rebuild that includes it and this edit.
            if (_dirty && _building) return;
            _building = false;
            // Otherwise the edit leaves the mesh current. Clearing dirty stops the stale-epoch
            // handler from kicking a new full rebuild.
            _dirty = false;
        }

        /// <summary>
        /// Copies and sorts the indices, so a caller's order does not matter to the mesh call. The
        /// abort runs before the edit, so a false return from the mesh still leaves the in-flight
        /// build superseded.
        /// </summary>
        internal static bool TryRemoveStairs(IList<int> deletedOriginalIndicesSortedAsc)
        {
            if (deletedOriginalIndicesSortedAsc == null || deletedOriginalIndicesSortedAsc.Count == 0) return false;
            if (_mesh == null) return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced) return false;

            AbortPendingRebuildKeepMesh();

            var deleted = new int[deletedOriginalIndicesSortedAsc.Count];
            for (int i = 0; i < deleted.Length; i++) deleted[i] = deletedOriginalIndicesSortedAsc[i];
            Array.Sort(deleted);

            if (!_mesh.RemoveOwnersAndRemap(EnhancedArchMaterial.Stair, deleted))
                return false;

            // The shared success tail: the revision bump lets GeometryRevision readers notice the
            // change, the hold and lock are released, and section caps are invalidated. Caps
            // failures are ignored.
            _revision++;
            ClearSelectionHold();
            UnlockInteraction();
            try { GlSectionCaps.Invalidate(); } catch { }
            return true;
        }

        internal static bool TryAppendStairs(IList<int> stairIndices, bool surfacesAlreadyReady = false)
        {
            if (stairIndices == null || stairIndices.Count == 0) return false;
            if (_mesh == null) return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced) return false;
            // Returns false when stairs are hidden, before any cache state changes.
            if (!GlVisibility.Stairs) return false;

            AbortPendingRebuildKeepMesh();

            if (!_mesh.AppendStairs(stairIndices, surfacesAlreadyReady)) return false;

            _revision++;
            ClearSelectionHold();
            UnlockInteraction();
            try { GlSectionCaps.Invalidate(); } catch { }
            return true;
        }

        internal static bool TryAppendRailings(IList<int> railingIndices)
        {
            if (railingIndices == null || railingIndices.Count == 0) return false;
            if (_mesh == null) return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced) return false;
            // As with stairs, hidden railings return false before the abort.
            if (!GlVisibility.Railings) return false;

            AbortPendingRebuildKeepMesh();

            if (!_mesh.AppendRailings(railingIndices)) return false;

            _revision++;
            ClearSelectionHold();
            UnlockInteraction();
            try { GlSectionCaps.Invalidate(); } catch { }
            return true;
        }

        internal static bool TryReplaceRailings(IList<int> railingIndices)
        {
            if (railingIndices == null || railingIndices.Count == 0) return false;
            if (_mesh == null) return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced) return false;

            AbortPendingRebuildKeepMesh();

            if (!_mesh.ReplaceRailings(railingIndices)) return false;

            _revision++;
            ClearSelectionHold();
            UnlockInteraction();
            try { GlSectionCaps.Invalidate(); } catch { }
            return true;
        }

        internal static bool TryAppendFrames(IList<int> frameIndices, bool surfacesAlreadyReady = false)
        {
            if (frameIndices == null || frameIndices.Count == 0) return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced) return false;
            // Checked before the null-mesh test, so this returns true even when no mesh exists
            // yet.
            if (FramesAndSlabsUseSoup) return true;
            if (_mesh == null) return false;
            // Fails only when beams, columns and braces are all hidden.
            if (!GlVisibility.Beams && !GlVisibility.Columns && !GlVisibility.Braces) return false;

            AbortPendingRebuildKeepMesh();

            if (!_mesh.AppendFrames(frameIndices, surfacesAlreadyReady)) return false;

            _revision++;
            ClearSelectionHold();
            UnlockInteraction();
            try { GlSectionCaps.Invalidate(); } catch { }
            return true;
        }

        internal static bool TryRemoveFrames(IList<int> deletedOriginalIndicesSortedAsc)
        {
            if (deletedOriginalIndicesSortedAsc == null || deletedOriginalIndicesSortedAsc.Count == 0) return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced) return false;
            if (FramesAndSlabsUseSoup) return true;
            if (_mesh == null) return false;

            AbortPendingRebuildKeepMesh();

            var deleted = new int[deletedOriginalIndicesSortedAsc.Count];
            for (int i = 0; i < deleted.Length; i++) deleted[i] = deletedOriginalIndicesSortedAsc[i];
            Array.Sort(deleted);

            if (!_mesh.RemoveOwnersAndRemap(EnhancedArchMaterial.StructuralFrame, deleted))
                return false;

            _revision++;
            ClearSelectionHold();
            UnlockInteraction();
            try { GlSectionCaps.Invalidate(); } catch { }
            return true;
        }

        internal static bool TryAppendSlabs(IList<int> shellIndices)
        {
            if (shellIndices == null || shellIndices.Count == 0) return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced) return false;
            if (FramesAndSlabsUseSoup) return true;
            if (_mesh == null) return false;
            if (!GlVisibility.Floors && !GlVisibility.Footings && !GlVisibility.ShearWalls) return false;

            AbortPendingRebuildKeepMesh();

            if (!_mesh.AppendSlabs(shellIndices)) return false;

            _revision++;
            ClearSelectionHold();
            UnlockInteraction();
            try { GlSectionCaps.Invalidate(); } catch { }
            return true;
        }

        /// <summary>
        /// Both wall entry points share TryRebuildWallsInPlace, so a false return from the scene
        /// builder becomes a false result here.
        /// </summary>
        internal static bool TryRebuildWallsForOpenings(HashSet<int> hostWallIds)
        {
            return TryRebuildWallsInPlace(hostWallIds);
        }

        internal static bool TryAddArchWalls(HashSet<int> wallIds)
        {
            return TryRebuildWallsInPlace(wallIds);
        }

        private static bool TryRebuildWallsInPlace(HashSet<int> wallIds)
        {
            if (_mesh == null) return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced) return false;
            if (wallIds == null || wallIds.Count == 0) return false;

            AbortPendingRebuildKeepMesh();

            if (!EnhancedArchSceneBuilder.RebuildWalls(_mesh, wallIds)) return false;

            _revision++;
            ClearSelectionHold();
            UnlockInteraction();
            try { GlSectionCaps.Invalidate(); } catch { }
            return true;
        }

        /// <summary>
        /// Door ids remove DoorLeaf triangles, while window ids remove both Frame and Glass
        /// triangles. Exceptions from each removal are ignored. Only the host wall rebuild decides
        /// the return value.
        /// </summary>
        internal static bool TryRemoveOpenings(
            IList<int> deletedDoorIndicesSortedAsc,
            IList<int> deletedWindowIndicesSortedAsc,
            HashSet<int> hostWallIds)
        {
            if (_mesh == null) return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced) return false;
            if (hostWallIds == null || hostWallIds.Count == 0) return false;

            AbortPendingRebuildKeepMesh();

            if (deletedDoorIndicesSortedAsc != null && deletedDoorIndicesSortedAsc.Count > 0)
            {
                var d = new int[deletedDoorIndicesSortedAsc.Count];
                for (int i = 0; i < d.Length; i++) d[i] = deletedDoorIndicesSortedAsc[i];
                Array.Sort(d);
                try
                {
                    _mesh.RemoveOwnersAndRemap(EnhancedArchMaterial.DoorLeaf, d, false);
                }
                catch { }
            }

            if (deletedWindowIndicesSortedAsc != null && deletedWindowIndicesSortedAsc.Count > 0)
            {
                var w = new int[deletedWindowIndicesSortedAsc.Count];
                for (int i = 0; i < w.Length; i++) w[i] = deletedWindowIndicesSortedAsc[i];
                Array.Sort(w);
                try
                {
                    _mesh.RemoveOwnersAndRemap(EnhancedArchMaterial.Frame, w, false);
                }
                catch { }
                try
                {
                    _mesh.RemoveOwnersAndRemap(EnhancedArchMaterial.Glass, w, false);
                }
                catch { }
            }

            if (!EnhancedArchSceneBuilder.RebuildWalls(_mesh, hostWallIds)) return false;

            _revision++;
            ClearSelectionHold();
            UnlockInteraction();
            try { GlSectionCaps.Invalidate(); } catch { }
            return true;
        }

        internal static bool TryRemoveArchWalls(
            IList<int> deletedWallIndicesSortedAsc,
            IList<int> deletedDoorIndicesSortedAsc,
            IList<int> deletedWindowIndicesSortedAsc,
            HashSet<int> partnerWallIdsAfterRemap)
        {
            if (_mesh == null) return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced) return false;
            if (deletedWallIndicesSortedAsc == null || deletedWallIndicesSortedAsc.Count == 0) return false;

            int partners = partnerWallIdsAfterRemap != null ? partnerWallIdsAfterRemap.Count : 0;
            // Gives up before touching the epoch or the mesh once 8 or more walls are deleted or
            // 20 or more partner walls are listed. For example, 7 walls with 19 partners proceed,
            // while 8 walls with none return false.
            if (deletedWallIndicesSortedAsc.Count >= 8 || partners >= 20) return false;

            AbortPendingRebuildKeepMesh();

            var deleted = new int[deletedWallIndicesSortedAsc.Count];
            for (int i = 0; i < deleted.Length; i++) deleted[i] = deletedWallIndicesSortedAsc[i];
            Array.Sort(deleted);

            if (deletedDoorIndicesSortedAsc != null && deletedDoorIndicesSortedAsc.Count > 0)
            {
                var d = new int[deletedDoorIndicesSortedAsc.Count];
                for (int i = 0; i < d.Length; i++) d[i] = deletedDoorIndicesSortedAsc[i];
                Array.Sort(d);
                try { _mesh.RemoveOwnersAndRemap(EnhancedArchMaterial.DoorLeaf, d, false); } catch { }
            }

            if (deletedWindowIndicesSortedAsc != null && deletedWindowIndicesSortedAsc.Count > 0)
            {
                var w = new int[deletedWindowIndicesSortedAsc.Count];
                for (int i = 0; i < w.Length; i++) w[i] = deletedWindowIndicesSortedAsc[i];
                Array.Sort(w);
                try { _mesh.RemoveOwnersAndRemap(EnhancedArchMaterial.Frame, w, false); } catch { }
                try { _mesh.RemoveOwnersAndRemap(EnhancedArchMaterial.Glass, w, false); } catch { }
            }

            // An exception while removing wall triangles returns false. At that point door and
            // window triangles may already have been removed and the epoch has already advanced.
            try
            {
                if (!_mesh.RemoveOwnersAndRemap(EnhancedArchMaterial.Wall, deleted, false))
                {
                    _mesh.RebuildTriangleKeySetPublic();
                    _mesh.PruneStaleFeatureEdgeMarksPublic();
                }
            }
            catch { return false; }

            // Runs on every path that reaches here, so the key set and feature-edge marks match
            // the stripped mesh before the partner walls are rebuilt.
            _mesh.RebuildTriangleKeySetPublic();
            _mesh.PruneStaleFeatureEdgeMarksPublic();

            // If partner walls rebuild successfully, no light finalize is done. If they fail, or
            // none are given, the light finalize runs instead, and the method returns true in both
            // cases.
            if (partnerWallIdsAfterRemap != null && partnerWallIdsAfterRemap.Count > 0)
            {
                if (!EnhancedArchSceneBuilder.RebuildWalls(_mesh, partnerWallIdsAfterRemap))
                {
                    FinalizeWallFamilyAfterStrip(_mesh);
                }
            }
            else
            {
                FinalizeWallFamilyAfterStrip(_mesh);
            }

            _revision++;
            ClearSelectionHold();
            UnlockInteraction();
            try { GlSectionCaps.Invalidate(); } catch { }
            return true;
        }

        /// <summary>
        /// Runs a light finalize for seven materials in a fixed order and then records one
        /// wall-family GPU mutation.
        /// </summary>
        private static void FinalizeWallFamilyAfterStrip(EnhancedArchMesh mesh)
        {
            if (mesh == null) return;
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.Wall);
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.DoorLeaf);
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.Frame);
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.Glass);
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.StructuralFrame);
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.Slab);
            mesh.FinalizeMaterialMutationLightPublic(EnhancedArchMaterial.Stair);
            mesh.NoteWallFamilyGpuMutationPublic();
        }

        /// <summary>
        /// Maps a pre-delete 1-based index to its post-delete index, or -1 when the owner itself
        /// was deleted. The early break relies on the list being sorted ascending. Owner 8 with
        /// deleted [2,5,9] counts 2 and 5, stops at 9, and returns 6. Owner 5 with the same list
        /// returns -1. An owner of 0 or less, or an empty list, comes back unchanged.
        /// </summary>
        internal static int RemapOwnerIndexAfterDeletes(int owner, int[] deletedSortedAsc)
        {
            if (owner <= 0 || deletedSortedAsc == null || deletedSortedAsc.Length == 0) return owner;
            int shift = 0;
            for (int i = 0; i < deletedSortedAsc.Length; i++)
            {
                int d = deletedSortedAsc[i];
                if (d == owner) return -1;
                if (d < owner) shift++;
                else break;
            }
            return owner - shift;
        }

        internal static bool TryRemoveSlabs(IList<int> deletedOriginalIndicesSortedAsc)
        {
            if (deletedOriginalIndicesSortedAsc == null || deletedOriginalIndicesSortedAsc.Count == 0) return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced) return false;
            // As with frames, soup ownership makes this report success without any mesh edit.
            if (FramesAndSlabsUseSoup) return true;
            if (_mesh == null) return false;

            AbortPendingRebuildKeepMesh();

            var deleted = new int[deletedOriginalIndicesSortedAsc.Count];
            for (int i = 0; i < deleted.Length; i++) deleted[i] = deletedOriginalIndicesSortedAsc[i];
            Array.Sort(deleted);

            if (!_mesh.RemoveOwnersAndRemap(EnhancedArchMaterial.Slab, deleted))
                return false;

            _revision++;
            ClearSelectionHold();
            UnlockInteraction();
            try { GlSectionCaps.Invalidate(); } catch { }
            return true;
        }

        internal static bool TryReplaceSlabs(IList<int> shellIndices)
        {
            if (shellIndices == null || shellIndices.Count == 0) return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced) return false;
            if (FramesAndSlabsUseSoup) return true;
            if (_mesh == null) return false;
            if (!GlVisibility.Floors && !GlVisibility.Footings && !GlVisibility.ShearWalls) return false;

            AbortPendingRebuildKeepMesh();

            if (!_mesh.ReplaceSlabs(shellIndices)) return false;

            _revision++;
            ClearSelectionHold();
            UnlockInteraction();
            try { GlSectionCaps.Invalidate(); } catch { }
            return true;
        }

        internal static bool TryReplaceStairs(IList<int> stairIndices, bool surfacesAlreadyReady = false)
        {
            if (stairIndices == null || stairIndices.Count == 0) return false;
            if (_mesh == null) return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced) return false;
            if (!GlVisibility.Stairs) return false;

            AbortPendingRebuildKeepMesh();

            if (!_mesh.ReplaceStairs(stairIndices, surfacesAlreadyReady)) return false;

            _revision++;
            ClearSelectionHold();
            UnlockInteraction();
            try { GlSectionCaps.Invalidate(); } catch { }
            return true;
        }

        /// <summary>
        /// If a build is already running, KickBackgroundRebuild returns at once. That build's
        /// callback then sees the new epoch, finds _dirty set and kicks a fresh build.
        /// </summary>
        internal static void Invalidate()
        {
            _dirty = true;
            _rebuildEpoch++;
            if (_ui == null) _ui = CaptureUiContext();
            KickBackgroundRebuild();
        }

        /// <summary>
        /// Never builds; the result may be null or older than the model.
        /// </summary>
        internal static EnhancedArchMesh TryGet()
        {
            return _mesh;
        }

        /// <summary>
        /// Returns a clean mesh directly. While a build is running it returns the current mesh,
        /// which may be stale or null. Without a UI context it builds synchronously on the caller's
        /// thread. With one it queues a background build and returns the current mesh at once.
        /// </summary>
        internal static EnhancedArchMesh GetOrBuild()
        {
            if (_mesh != null && !_dirty)
                return _mesh;

            if (_building)
                return _mesh;

            if (_ui == null)
            {
                _building = true;
                try
                {
                    try { RenderForm.EnsureGlDisplaySurfaces(); } catch { }
                    _mesh = EnhancedArchSceneBuilder.Build();
                    _dirty = false;
                    _revision++;
                    // The hold is cleared only when the build produced a mesh, so it survives a
                    // failed first build.
                    if (_mesh != null) ClearSelectionHold();
                    UnlockInteraction();
                    try { GlSectionCaps.Invalidate(); } catch { }
                }
                finally
                {
                    _building = false;
                }

                return _mesh;
            }

            KickBackgroundRebuild();
            return _mesh;
        }

        /// <summary>
        /// With a UI context the work runs in three stages. Surfaces are ensured on the context,
        /// the scene is built on the thread pool, and the result is posted back to be applied.
        /// Every stage compares the epoch snapshot with _rebuildEpoch. On a mismatch it clears
        /// _building and, if the mesh is still dirty, starts one new build for the latest state.
        /// </summary>
        private static void KickBackgroundRebuild()
        {
            if (_building) return;

            _building = true;
            int epoch = _rebuildEpoch;

            if (_ui != null)
            {
                _ui.Post(_ =>
                {
                    if (epoch != _rebuildEpoch)
                    {
                        _building = false;
                        if (_dirty) KickBackgroundRebuild();
                        return;
                    }
                    try { RenderForm.EnsureGlDisplaySurfaces(); } catch { }
                    // Checked again because the epoch may have moved while surfaces were being
                    // ensured.
                    if (epoch != _rebuildEpoch)
                    {
                        _building = false;
                        if (_dirty) KickBackgroundRebuild();
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(__ =>
                    {
                        EnhancedArchMesh built = null;
                        try
                        {
                            // A build already superseded before it starts is skipped, leaving
                            // built null for the stale check to handle.
                            if (epoch == _rebuildEpoch)
                                built = EnhancedArchSceneBuilder.Build();
                        }
                        catch { }

                        // Without a context the same decisions are applied directly on the pool
                        // thread.
                        if (_ui != null)
                            _ui.Post(___ =>
                            {
                                if (epoch != _rebuildEpoch)
                                {
                                    _building = false;
                                    if (_dirty) KickBackgroundRebuild();
                                    return;
                                }
                                if (built == null)
                                {
                                    _building = false;
                                    // With no previous mesh it stays dirty so the next request
                                    // retries. With an old mesh, clearing dirty keeps the old mesh
                                    // and stops a rebuild loop on a build that keeps failing.
                                    if (_mesh == null) _dirty = true;
                                    else _dirty = false;
                                    UnlockInteraction();
                                    return;
                                }
                                _mesh = built;
                                _dirty = false;
                                _building = false;
                                _revision++;
                                ClearSelectionHold();
                                UnlockInteraction();
                                try { GlSectionCaps.Invalidate(); } catch { }
                                try { RenderForm.NotifyEnhancedMeshReady(); } catch { }
                            }, null);
                        else
                        {
                            if (epoch != _rebuildEpoch)
                            {
                                _building = false;
                                if (_dirty) KickBackgroundRebuild();
                            }
                            else if (built == null)
                            {
                                _building = false;
                                if (_mesh == null) _dirty = true;
                                else _dirty = false;
                                UnlockInteraction();
                            }
                            else
                            {
                                _mesh = built;
                                _dirty = false;
                                _building = false;
                                _revision++;
                                ClearSelectionHold();
                                UnlockInteraction();
                                try { GlSectionCaps.Invalidate(); } catch { }
                                try { RenderForm.NotifyEnhancedMeshReady(); } catch { }
                            }
                        }
                    });
                }, null);
            }
            else
            {
                // No UI context: the whole build runs synchronously inside this call. A superseded
                // result re-kicks while still dirty.
                try { RenderForm.EnsureGlDisplaySurfaces(); } catch { }

                EnhancedArchMesh built = null;
                try
                {
                    if (epoch == _rebuildEpoch)
                        built = EnhancedArchSceneBuilder.Build();
                }
                catch { }

                if (epoch != _rebuildEpoch || built == null)
                {
                    _building = false;
                    if (epoch != _rebuildEpoch)
                    {
                        if (_dirty) KickBackgroundRebuild();
                    }
                    else if (built == null)
                    {
                        if (_mesh == null) _dirty = true;
                        else _dirty = false;
                        UnlockInteraction();
                    }
                    return;
                }

                _mesh = built;
                _dirty = false;
                _building = false;
                _revision++;
                ClearSelectionHold();
                UnlockInteraction();
                try { GlSectionCaps.Invalidate(); } catch { }
                try { RenderForm.NotifyEnhancedMeshReady(); } catch { }
            }
        }

        /// <summary>
        /// Blocking foreground build (project open). Not smooth on huge models; also invalidates section GPU cache.
        /// </summary>
        internal static void BuildSynchronouslyForProjectOpen()
        {
            // CancelPendingRebuild runs first, so the previous mesh is gone and any queued
            // callback becomes stale. If Build returns null, _mesh stays null with _dirty false,
            // and GetOrBuild will still build because it requires a non-null mesh. An exception
            // from Build is not caught here; the finally block still resets _building, and _dirty
            // stays true from the cancel.
            CancelPendingRebuild();
            _building = true;
            try
            {
                if (_ui == null) _ui = CaptureUiContext();
                try { RenderForm.EnsureGlDisplaySurfaces(); } catch { }
                _mesh = EnhancedArchSceneBuilder.Build();
                _dirty = false;
                _revision++;
                ClearSelectionHold();
                UnlockInteraction();
                try { GlSectionCaps.Invalidate(); } catch { }
            }
            finally
            {
                _building = false;
            }
        }

        /// <summary>
        /// Blocking mesh build on the current thread once the display surfaces are ready. Supersedes any
        /// pending rebuild and keeps the previous mesh when the build fails.
        /// </summary>
        internal static void BuildSynchronouslyAfterSurfacesReady()
        {
            // Advancing the epoch makes queued callbacks stale. Because _dirty is false after a
            // success, they only clear _building and do not re-kick. Setting _dirty to true up
            // front means a failed build with no previous mesh leaves the cache dirty for a later
            // retry.
            _rebuildEpoch++;
            _building = true;
            _dirty = true;
            try
            {
                if (_ui == null) _ui = CaptureUiContext();
                EnhancedArchMesh built = null;
                try
                {
                    built = EnhancedArchSceneBuilder.Build();
                }
                catch
                {
                    built = null;
                }
                if (built != null)
                {
                    _mesh = built;
                    _dirty = false;
                    _revision++;
                    ClearSelectionHold();
                }
                else if (_mesh != null)
                {
                    // Build failed: keep the previous mesh and stop the rebuild loop.
                    _dirty = false;
                }

                // Unlocks and invalidates caps whether or not the build succeeded.
                UnlockInteraction();
                try { GlSectionCaps.Invalidate(); } catch { }
            }
            finally
            {
                _building = false;
            }
        }

        /// <summary>
        /// Callers can store this value and compare it later to detect any mesh swap or in-place
        /// edit.
        /// </summary>
        internal static int GeometryRevision()
        {
            return _revision;
        }
    }
}
