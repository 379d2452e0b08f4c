/*
 * Applies a translation to selected frames, nodes, shells, architectural walls, stairs and
 * railings, then rebuilds everything derived from their positions. TryApplyAndCommit checks the
 * analysis and blocked flags, ApplyDelta moves each category and records in MoveFlags which ones
 * moved, and CommitAfterMove uses those flags to reconnect joints, rebuild surfaces and refresh
 * the views. Architectural changes refresh OpenGL through a deferred callback guarded by a shared
 * epoch counter, so only the newest scheduled refresh does any work; purely structural changes
 * refresh at once.
 */
using System;
using Tao.OpenGl;
using MIBEZO.Core.Model;
using MIBEZO.OpenGL.Enhanced;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Rebuilds analysis connectivity, editable mesh caches, and OpenGL soup after a structural translate.
    /// </summary>
    internal static class StructuralMoveRefresh
    {
        private static int _deferredArchRefreshEpoch;

        public static bool TryApplyAndCommit(double dx, double dy, double dz, MainForm mf, RenderForm glHost = null)
        {
            // Nothing is moved while IfAnalysis or StructureIsBlocked is non-zero; returning false
            // here, or when nothing moved, tells the caller the model is unchanged.
            if (Myglobals.IfAnalysis != 0 || Myglobals.StructureIsBlocked != 0) return false;

            var flags = ApplyDelta(dx, dy, dz);
            if (!flags.AnyStructural) return false;
            CommitAfterMove(flags, mf, glHost);
            return true;
        }

        public struct MoveFlags
        {
            public bool Frames, Nodes, Shells, ArchWalls, ArchWallNodes, Stairs, Railings;

            public bool AnyStructural =>
                Frames || Nodes || Shells || ArchWalls || ArchWallNodes || Stairs || Railings;

            /// <summary>
            /// Frames, nodes and shells are left out, so a move that touched only those skips the
            /// deferred arch refresh.
            /// </summary>
            public bool AnyArch => ArchWalls || ArchWallNodes || Stairs || Railings;
        }

        public static MoveFlags ApplyDelta(double dx, double dy, double dz)
        {
            // Every mover runs in order whatever the earlier results, because object-initializer
            // assignments do not short-circuit; an AmsDraw mover counts as moved only when it
            // returns 1.
            var flags = new MoveFlags
            {
                Frames = AmsDraw.MoveFrames(dx, dy, dz) == 1,
                Nodes = AmsDraw.MoveNodes(dx, dy, dz) == 1,
                Shells = AmsDraw.Moveshells(dx, dy, dz) == 1,
                ArchWalls = AmsDraw.MovesArchWalls(dx, dy, dz) == 1,
                ArchWallNodes = AmsDraw.MoveNodesArchWalls(dx, dy, dz) == 1,
                Stairs = MoveSelectedStairs(dx, dy, dz),
                Railings = MoveSelectedRailings(dx, dy, dz)
            };
            return flags;
        }

        public static void CommitAfterMove(MoveFlags flags, MainForm mf, RenderForm glHost = null)
        {
            if (!flags.AnyStructural) return;

            // Wall ids and stair indices are gathered before the joint and surface rebuilds so the
            // later refresh targets the same items.
            System.Collections.Generic.HashSet<int> movedArchWalls = null;
            if (flags.ArchWalls || flags.ArchWallNodes)
                movedArchWalls = ArchOpeningSupport.CollectSelectedArchWallIds();
            System.Collections.Generic.List<int> selectedStairIndices = null;
            if (flags.Stairs)
                selectedStairIndices = CollectSelectedStairIndices();

            // Joint connectivity is recomputed from frames and then from shells before
            // DeleteJoints runs.
            Form1Modules.GetJointsConnectionsFrames();
            Form1Modules.GetJointsConnectionsShells();
            Form1Modules.DeleteJoints();
            Myglobals.TheFileIsChanged = 1;

            // A node move triggers both shell and frame surface rebuilds, while a frame-only or
            // shell-only move rebuilds just its own kind.
            if (flags.Shells || flags.Nodes)
                AmsDraw.MakeAllSurfaceShells();
            if (flags.Frames || flags.Nodes)
                AmsDraw.MakeAllSurfaceFrames();

            if (selectedStairIndices != null)
            {
                for (int k = 0; k < selectedStairIndices.Count; k++)
                {
                    AmsDraw.MakeSurfaceStairs(selectedStairIndices[k], 1);
                }
            }
            if (flags.ArchWalls || flags.ArchWallNodes)
            {
                if (movedArchWalls != null && movedArchWalls.Count > 0)
                {
                    // Roof clipping is synced before the wall surfaces are rebuilt; failures in
                    // either are swallowed so the rest of the commit still runs.
                    try { RoofWallClip.SyncIntentAfterWallTranslate(movedArchWalls); } catch { }
                }
                try { AmsDraw.MakeAllSurfaceArchWalls(); } catch { }
            }

            // When any arch flag is set, only the deferred arch refresh is scheduled, even if
            // frames, nodes or shells also moved; RefreshOpenGlStructuralOnly runs only for
            // structural-only moves.
            bool structural = flags.Frames || flags.Nodes || flags.Shells;
            if (flags.AnyArch)
                ScheduleArchOpenGlRefresh(mf, glHost, movedArchWalls, selectedStairIndices);
            else if (structural)
                RefreshOpenGlStructuralOnly(flags);

            try
            {
                // Regenerates temporary files on the given form, or on a main form found among the
                // open forms when none was passed; errors are ignored.
                var mainForm = mf ?? FindMainForm();
                mainForm?.MakeTempFiles(false);
            }
            catch { }
        }

        private static void ScheduleArchOpenGlRefresh(MainForm mf, RenderForm glHost,
                                                      System.Collections.Generic.HashSet<int> wallIds,
                                                      System.Collections.Generic.List<int> stairIndices)
        {
            // Bump epoch first so any older deferred callback that was still queued sees
            // its own number != current and bails out.
            int epoch = System.Threading.Interlocked.Increment(ref _deferredArchRefreshEpoch);
            // The captured epoch makes a callback queued by an earlier move return without doing
            // any work once a newer move has bumped the counter.
            Action work = () =>
            {
                try
                {
                    if (epoch != _deferredArchRefreshEpoch) return;
                    RefreshArchOpenGlNow(wallIds, stairIndices);
                }
                catch { }
            };

            // Dispatch falls through from BeginInvoke on a live form, to Post on the captured UI
            // synchronization context, to running the work inline on the calling thread.
            if (TryBeginInvokeAny(mf, glHost, work)) return;

            try
            {
                var uiContext = EnhancedArchMeshCache.CaptureUiContext();
                if (uiContext != null)
                {
                    uiContext.Post(_ => work(), null);
                    return;
                }
            }
            catch { }

            work();
        }

        /// <summary>
        /// Repeats the roof sync and wall-surface rebuild already done in CommitAfterMove, replaces
        /// the moved stairs and rebuilds the arch mesh cache, then falls back to a full model
        /// rebuild if that throws or a moved wall is missing from the mesh.
        /// </summary>
        private static void RefreshArchOpenGlNow(System.Collections.Generic.HashSet<int> wallIds,
                                                 System.Collections.Generic.List<int> stairIndices)
        {
            try { RenderForm.EnsureGlDisplaySurfaces(); } catch { }

            if (wallIds != null && wallIds.Count > 0)
            {
                try { RoofWallClip.SyncIntentAfterWallTranslate(wallIds); } catch { }
                try { AmsDraw.MakeAllSurfaceArchWalls(); } catch { }
            }

            try
            {
                if (stairIndices != null && stairIndices.Count > 0)
                {
                    try { EnhancedArchMeshCache.TryReplaceStairs(stairIndices, true); } catch { }
                }
                EnhancedArchMeshCache.BuildSynchronouslyAfterSurfacesReady();
                // Null or empty wall ids count as present, so a stair-only or railing-only move
                // never forces the full rebuild.
                bool wallsPresent = wallIds == null || wallIds.Count == 0 || MovedWallsPresentInMesh(wallIds);
                if (!wallsPresent)
                    RenderForm.EmergencyFullModelRebuild();
            }
            catch
            {
                try { RenderForm.EmergencyFullModelRebuild(); } catch { }
            }

            try { GlSectionCaps.Invalidate(); } catch { }

            try
            {
                // If the soft redraw throws, the refresh of all open views after an incremental
                // mesh edit is tried instead.
                RenderForm.SoftRedrawAllOpenGlHosts();
            }
            catch
            {
                try { RenderForm.RefreshAllOpenAfterIncrementalMeshEdit(); } catch { }
            }
        }

        /// <summary>
        /// Returns false when no mesh exists, or when a listed wall with Visible 0 and at least
        /// three points owns no wall triangle; non-positive ids, missing walls and other walls are
        /// ignored.
        /// </summary>
        private static bool MovedWallsPresentInMesh(System.Collections.Generic.HashSet<int> wallIds)
        {
            if (wallIds == null || wallIds.Count == 0) return true;

            var mesh = EnhancedArchMeshCache.TryGet();
            if (mesh == null) return false;

            foreach (int wallId in wallIds)
            {
                if (wallId <= 0) continue;
                if (!ShellArchStoreAccess.TryGetShellArch(wallId, out var wall) || wall == null) continue;
                if (wall.Visible != 0 || wall.PointNumbers < 3) continue;
                if (!MeshHasWallOwner(mesh, wallId)) return false;
            }
            return true;
        }

        /// <summary>
        /// A linear scan of the wall submesh's triangle owners, so checking many walls costs walls
        /// times triangles.
        /// </summary>
        private static bool MeshHasWallOwner(EnhancedArchMesh mesh, int owner)
        {
            if (mesh == null || owner <= 0) return false;
            if (!mesh.Submeshes.TryGetValue(EnhancedArchMaterial.Wall, out var submesh) || submesh == null) return false;

            for (int k = 0; k < submesh.TriangleOwners.Count; k++)
            {
                if (submesh.TriangleOwners[k] == owner) return true;
            }
            return false;
        }

        /// <summary>
        /// Tries the given GL host, then the given or found main form, then the first open
        /// RenderForm, using each only if it is not disposed and has a window handle, which
        /// BeginInvoke needs; returns false when none qualifies.
        /// </summary>
        private static bool TryBeginInvokeAny(MainForm mf, RenderForm glHost, Action work)
        {
            try
            {
                if (glHost != null && !glHost.IsDisposed && glHost.IsHandleCreated)
                {
                    glHost.BeginInvoke(work);
                    return true;
                }
            }
            catch { }

            try
            {
                var mainForm = mf ?? FindMainForm();
                if (mainForm != null && !mainForm.IsDisposed && mainForm.IsHandleCreated)
                {
                    mainForm.BeginInvoke(work);
                    return true;
                }
            }
            catch { }

            try
            {
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                {
                    if (form is RenderForm renderForm && !renderForm.IsDisposed && renderForm.IsHandleCreated)
                    {
                        renderForm.BeginInvoke(work);
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Prefers an undisposed MainForm from Application.OpenForms and falls back to
        /// MainForm.TryGetMainForm; returns null if both fail.
        /// </summary>
        private static MainForm FindMainForm()
        {
            try
            {
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                {
                    if (form is MainForm mainForm && !mainForm.IsDisposed) return mainForm;
                }
            }
            catch { }

            try
            {
                return MainForm.TryGetMainForm();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Shifts the stored points of every selected stair, writes the stair back and recomputes
        /// its derived points. Indices 1 to pts+1 are shifted, and a count below 1 is treated as 1.
        /// Example: pts 3 moves indices 1 to 4, and pts 0 moves 1 and 2.
        /// </summary>
        private static bool MoveSelectedStairs(double dx, double dy, double dz)
        {
            bool moved = false;
            for (int i = 1; i <= Stair.Number; i++)
            {
                var st = StairStoreAccess.EnsureStair(i);
                if (st == null || st.Selected != 1) continue;

                moved = true;
                int pts = st.PointNumbers;
                if (pts < 1) pts = 1;
                for (int j = 1; j <= pts + 1; j++)
                {
                    st.PointXR[j] += dx;
                    st.PointYR[j] += dy;
                    st.PointZR[j] += dz;
                }
                StairStoreAccess.SetStair(i, st);
                AmsDraw.CalculatStairPoints(i);
            }
            return moved;
        }

        /// <summary>
        /// Moves the points of each selected railing in place on the object from TryGet, with no
        /// write-back per railing, then calls MarkDirty once if any railing was selected. A
        /// selected railing with no points still counts as moved.
        /// </summary>
        private static bool MoveSelectedRailings(double dx, double dy, double dz)
        {
            bool moved = false;
            for (int i = 1; i <= Railing.Number; i++)
            {
                if (!RailingStoreAccess.TryGet(i, out var railing) || railing == null) continue;
                if (railing.Selected != 1) continue;

                moved = true;
                int pts = railing.PointNumbers;
                if (pts < 1) continue;
                for (int j = 1; j <= pts; j++)
                {
                    railing.PointX[j] += dx;
                    railing.PointY[j] += dy;
                    railing.PointZ[j] += dz;
                }
            }
            if (moved) RailingStoreAccess.MarkDirty();
            return moved;
        }

        /// <summary>
        /// Runs after the move, so it lists in index order the stairs whose Selected is 1 at commit
        /// time.
        /// </summary>
        private static System.Collections.Generic.List<int> CollectSelectedStairIndices()
        {
            var ids = new System.Collections.Generic.List<int>();
            for (int i = 1; i <= Stair.Number; i++)
            {
                var st = StairStoreAccess.EnsureStair(i);
                if (st != null && st.Selected == 1) ids.Add(i);
            }
            return ids;
        }

        private static void RefreshOpenGlStructuralOnly(MoveFlags flags)
        {
            bool structural = flags.Frames || flags.Nodes || flags.Shells;
            if (!structural) return;

            try
            {
                // Uses the soup refresh when frames and slabs are drawn from the soup mesh, and
                // otherwise the general model-change refresh; errors are ignored.
                if (MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.FramesAndSlabsUseSoup)
                    RenderForm.RefreshAllOpenAfterSoupStructuralEdit();
                else
                    RenderForm.RefreshAllOpenAfterModelChange();
            }
            catch { }
        }
    }
}
