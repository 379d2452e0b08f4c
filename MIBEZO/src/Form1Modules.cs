/*
 * Deletes selected model content, then keeps the model, groups, meshes and views consistent, and
 * copies a drawn element onto other storeys. The static helpers rebuild frame and shell joint
 * connectivity, push the legacy data into the store while keeping surviving assignments, and
 * renumber group ids. The instance methods do the removal and then call those helpers. A typical
 * delete removes elements with restart-on-shift scans, compacts JointSEC, rebuilds connections,
 * drops unconnected joints, compacts groups and re-persists. It then rebuilds surfaces, writes
 * temp files and renders, and three static flags record what the last delete changed.
 */
using Clipper2Lib;
using ETABSv1;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace MIBEZO
{
    /// <summary>
    /// Of the static members, only UpdateGroups, RemoveGroups and AddGroup need the form, and each
    /// fetches its own reference through TryGetMainForm. The delete and copy methods are instance
    /// methods because they reach the form through the F field.
    /// </summary>
    internal class Form1Modules
    {
        /// <summary>
        /// A delete method sets this to 1 when it removed structure and to 0 otherwise.
        /// DeleteMembers, DeleteShells, DeleteBeams0 and DeleteBeams clear it before deciding.
        /// ApiDeleteFrames sets it to 1 whenever its list is non-empty, even if every index in the
        /// list was skipped.
        /// </summary>
        public static int structuralisdeleted;

        /// <summary>
        /// Mirrors planGraphicsDeleted from DeleteMembers. That flag also becomes 1 when
        /// reinforcement bars or shapes are removed, not only plan lines, circles and other
        /// graphics. The other delete methods write 0 here.
        /// </summary>
        public static int arcisdeleted1;

        /// <summary>
        /// Mirrors elevGraphicsDeleted from DeleteMembers and is 0 after every other delete method.
        /// Reinforcement deletion never sets it.
        /// </summary>
        public static int arcisdeleted2;

        /// <summary>
        /// Fetched once when the instance is constructed. Every later use in the instance methods
        /// goes through this stored reference instead of calling TryGetMainForm again.
        /// </summary>
        private MainForm F = MainForm.TryGetMainForm();

        public static void GetJointsConnectionsFrames()
        {
            // DeleteMembers, DeleteBeams and ApiDeleteFrames call this right after compacting
            // JointSEC, so the frame connections are rebuilt against the final JointSEC.Number.
            MIBEZO.Core.Model.StructuralModelMutationService.RebuildJointFrameConnections();
        }

        public static void GetJointsConnectionsShells()
        {
            // DeleteMembers calls this after the shell mesh has been recomputed for every
            // remaining shell. The connections are therefore built from the new mesh and not from
            // the one that existed before removal.
            MIBEZO.Core.Model.StructuralModelMutationService.RebuildJointShellConnections();
        }

        /// <summary>
        /// Joint connections must be rebuilt for frames and then shells before the legacy data is
        /// imported into the store, so the import sees up-to-date connectivity.
        /// </summary>
        public static void PrepareModelForPersistence()
        {
            // In this class, PrepareModelForPersistenceKeepingAssignments is the only caller, and
            // it wraps this sequence in its snapshot and restore steps.
            Form1Modules.GetJointsConnectionsFrames();
            Form1Modules.GetJointsConnectionsShells();
            MIBEZO.Core.Model.StructuralModelCoordinator.ImportLegacyIntoStore();
        }

        /// <summary>
        /// Like <see cref="PrepareModelForPersistence"/> but preserves remaining shell/frame/joint assignments.
        /// </summary>
        internal static void PrepareModelForPersistenceKeepingAssignments()
        {
            // The snapshots must be taken before PrepareModelForPersistence and restored after it.
            // The shell, frame and joint assignments that survive are written back over whatever
            // the rebuild and import produce.
            var snapshot = MIBEZO.Core.Model.StructuralModelMutationService.SnapshotRemainingShellAssignments();
            var frameSnapshot = MIBEZO.Core.Model.StructuralModelMutationService.SnapshotRemainingFrameAssignments();
            var jointSnapshot = MIBEZO.Core.Model.StructuralModelMutationService.SnapshotRemainingJointAssignments();
            PrepareModelForPersistence();
            // The restores run only if PrepareModelForPersistence returns normally. If it throws,
            // the three snapshots go out of scope with their locals and no assignment is written
            // back.
            MIBEZO.Core.Model.StructuralModelMutationService.RestoreRemainingShellAssignments(snapshot);
            MIBEZO.Core.Model.StructuralModelMutationService.RestoreRemainingFrameAssignments(frameSnapshot);
            MIBEZO.Core.Model.StructuralModelMutationService.RestoreRemainingJointAssignments(jointSnapshot);
        }

        /// <summary>
        /// When frames and slabs are drawn from the soup cache, refreshes the open views
        /// if the frame or shell cache no longer covers every element of the model.
        /// </summary>
        private static void RedrawSoupIfDisplayCacheStale()
        {
            // This check only applies when frames and slabs are drawn from the soup cache. In any
            // other mode it returns without doing anything.
            if (!MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.FramesAndSlabsUseSoup)
                return;

            // Any exception from the counts, the cache checks or the refresh is swallowed, so a
            // failed check leaves the views as they were. DeleteMembers calls this only from its
            // deferred and synchronous-fallback redraw paths, after surfaces and temp files have
            // been rebuilt.
            try
            {
                // A cache counts as stale only if the model actually has frames (or shells) and
                // the cache does not cover all of them. An empty model never triggers a refresh.
                bool framesStale = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() > 0 &&
                                   !AmsDraw.SurfaceFrameCacheCoversAllFrames();
                bool shellsStale = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount() > 0 &&
                                   !AmsDraw.SurfaceShellCacheCoversAllShells();
                // One refresh covers both kinds, so stale frames and stale shells together still
                // cause a single RefreshAllOpenAfterSoupStructuralEdit call.
                if (framesStale || shellsStale)
                    RenderForm.RefreshAllOpenAfterSoupStructuralEdit();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Renumbers group ids densely from 1, in order of first appearance: frames first, then
        /// stairs, then shells, then arch walls. For example, frame groups 7, 3, 7 and a shell
        /// group 9 become 1, 2, 1 and 3. Group 0 means "no group" and is left as is.
        /// </summary>
        public static void UpdateGroups()
        {
            // The form is read only in the stair loop. Frames and shells go through the analysis
            // bridge, and arch walls go through the shell-arch store.
            MainForm form = MainForm.TryGetMainForm();
            // groupCount is both the number of new ids handed out so far and the highest filled
            // slot of oldGroups. The search loops below therefore scan slots 1 to groupCount.
            int groupCount = 0;
            int oldGroup = 0;
            // oldGroups[n] holds the old id that now maps to n. Slot 0 is unused, so at most 499
            // distinct groups fit.
            int[] oldGroups = new int[500];
            bool found;
            // Frames are visited first, so their groups get the lowest new ids. The fixed order of
            // the four loops (frames, stairs, shells, arch walls) decides the final numbering. The
            // frame count is read again on every iteration.
            for (int frame = 1; frame <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); frame++)
            {
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroup(frame) != 0)
                {
                    oldGroup = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroup(frame);
                    found = false;
                    // This lookup is a linear scan, so the cost grows with the number of distinct
                    // groups times the number of elements.
                    for (int group = 1; group <= groupCount; group++)
                    {
                        // Each element is visited once and still holds its old id when it is
                        // reached, so comparing against oldGroups never mixes old and new ids.
                        // Trace for frame groups 7, 3, 7: 7 takes slot 1, 3 takes slot 2, and the
                        // second 7 matches slot 1 and gets id 1.
                        if (oldGroups[group] == oldGroup)
                        {
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameGroup(frame, group);
                            found = true;
                            break;
                        }
                    }

                    // No slot holds this old id yet, so the next id is opened and the old id is
                    // stored in its slot. Any later element of any kind with the same old id then
                    // matches it.
                    if (!found)
                    {
                        groupCount++;
                        oldGroups[groupCount] = oldGroup;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameGroup(frame, groupCount);
                    }
                }
            }

            // Stairs share the same oldGroups table. A stair whose old id equals a frame's old id
            // joins that frame's new group and does not get a new one.
            for (int stair = 1; stair <= Stair.Number; stair++)
            {
                if (form.StairElement[stair].Group != 0)
                {
                    oldGroup = form.StairElement[stair].Group;
                    found = false;
                    for (int group = 1; group <= groupCount; group++)
                    {
                        if (oldGroups[group] == oldGroup)
                        {
                            form.StairElement[stair].Group = group;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        groupCount++;
                        oldGroups[groupCount] = oldGroup;
                        form.StairElement[stair].Group = groupCount;
                    }
                }
            }

            for (int shell = 1; shell <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); shell++)
            {
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroup(shell) != 0)
                {
                    oldGroup = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroup(shell);
                    found = false;
                    for (int group = 1; group <= groupCount; group++)
                    {
                        if (oldGroups[group] == oldGroup)
                        {
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellGroup(shell, group);
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        groupCount++;
                        oldGroups[groupCount] = oldGroup;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellGroup(shell, groupCount);
                    }
                }
            }

            for (int wall = 1; wall <= ShellArch.Number; wall++)
            {
                // The wall is fetched again through EnsureShellArch for each read and each write
                // of GroupIndex in this loop.
                if (MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(wall).GroupIndex != 0)
                {
                    oldGroup = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(wall).GroupIndex;
                    found = false;
                    for (int group = 1; group <= groupCount; group++)
                    {
                        if (oldGroups[group] == oldGroup)
                        {
                            MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(wall).GroupIndex = group;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        groupCount++;
                        oldGroups[groupCount] = oldGroup;
                        MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(wall).GroupIndex = groupCount;
                    }
                }
            }

            // Groups.Number becomes the count of distinct non-zero groups still in use, so emptied
            // groups disappear.
            Groups.Number = groupCount;
            // Commits every frame so the renumbered groups reach the model store.
            for (int frame = 1; frame <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); frame++)
            {
                // Runs once per frame index after all four loops, so each commit sees the frame's
                // final renumbered group.
                MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(frame);
            }
        }

        /// <summary>
        /// Clears the group of each selected element of every kind. Group ids are compacted, and
        /// temp files are written, only when at least one group was actually cleared.
        /// </summary>
        public static void RemoveGroups()
        {
            // changed becomes 1 only when some selected element had a non-zero group. If every
            // selected element is ungrouped, nothing changes and no temp files are written.
            int changed = 0;
            MainForm form = MainForm.TryGetMainForm();
            for (int frame = 1; frame <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); frame++)
            {
                // The single & evaluates both sides, so the group is read even for frames that are
                // not selected. The result is the same as with &&.
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(frame) == 1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroup(frame) != 0)
                {
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameGroup(frame, 0);
                    changed = 1;
                }
            }

            for (int stair = 1; stair <= Stair.Number; stair++)
            {
                if (form.StairElement[stair].Selected == 1 & form.StairElement[stair].Group != 0)
                {
                    form.StairElement[stair].Group = 0;
                    changed = 1;
                }
            }

            for (int shell = 1; shell <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); shell++)
            {
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(shell) == 1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroup(shell) != 0)
                {
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellGroup(shell, 0);
                    changed = 1;
                }
            }

            for (int wall = 1; wall <= ShellArch.Number; wall++)
            {
                if (MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(wall).Selected == 1 & MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(wall).GroupIndex != 0)
                {
                    MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(wall).GroupIndex = 0;
                    changed = 1;
                }
            }

            // UpdateGroups then drops the emptied ids. Example: with groups 1, 2 and 3 and every
            // member of group 2 cleared, the old group 3 becomes id 2 and Groups.Number becomes 2.
            if (changed == 1)
            {
                UpdateGroups();
                // Runs after UpdateGroups, so the temp files hold the compacted ids.
                form.MakeTempFiles(true);
            }
        }

        /// <summary>
        /// Opens a new group id and assigns it to every selected element, replacing any earlier
        /// group. If nothing is selected, the counter still advances. UpdateGroups is not called in
        /// that case, so the counter can exceed the number of used groups until the next
        /// compaction.
        /// </summary>
        public static void AddGroup()
        {
            int changed = 0;
            MainForm form = MainForm.TryGetMainForm();
            // The new id is one past the current count. Example: with Groups.Number at 3, the
            // selected elements get 4, even if group 3 no longer has any members.
            Groups.Number++;
            for (int frame = 1; frame <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); frame++)
            {
                // A selected element's earlier group is overwritten without any check, so this can
                // take an element out of its previous group.
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(frame) == 1)
                {
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameGroup(frame, Groups.Number);
                    changed = 1;
                }
            }

            for (int stair = 1; stair <= Stair.Number; stair++)
            {
                if (form.StairElement[stair].Selected == 1)
                {
                    form.StairElement[stair].Group = Groups.Number;
                    changed = 1;
                }
            }

            for (int shell = 1; shell <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); shell++)
            {
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(shell) == 1)
                {
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellGroup(shell, Groups.Number);
                    changed = 1;
                }
            }

            for (int wall = 1; wall <= ShellArch.Number; wall++)
            {
                if (MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(wall).Selected == 1)
                {
                    MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(wall).GroupIndex = Groups.Number;
                    changed = 1;
                }
            }

            // UpdateGroups renumbers the new id as well. Example: groups 1, 2, 3 where the
            // selection is all of group 2. The selected elements get 4 and group 2 becomes empty.
            // After compaction by first appearance, 4 may end up as 2 or 3, depending on whether a
            // member of old group 3 or of group 4 is met first.
            if (changed == 1)
            {
                UpdateGroups();
                form.MakeTempFiles(true);
            }
        }

        /// <summary>
        /// Removes joints no longer used by any element, then re-persists while keeping the
        /// surviving assignments.
        /// </summary>
        public static void DeleteJoints()
        {
            // Unconnected joints are removed before PrepareModelForPersistenceKeepingAssignments
            // takes its snapshots, so the snapshots and the restore both see the reduced joint
            // set.
            MIBEZO.Core.Model.StructuralModelMutationService.RemoveUnconnectedJoints();
            PrepareModelForPersistenceKeepingAssignments();
        }

        /// <summary>
        /// Deletes everything that is selected and visible in the active context. That covers
        /// structural elements, arch walls and openings, plan or elevation graphics on the current
        /// level, and reinforcement. It then refreshes the mesh caches, using incremental removal
        /// where possible and a full rebuild otherwise.
        /// </summary>
        public void DeleteMembers()
        {
            // Returns without doing anything while the mesh cache is locked, so a second delete
            // cannot run against a model that is waiting to be rebuilt.
            if (MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.IsInteractionLocked)
                return;

            // Active-sheet graphics take priority over structural deletion.
            try
            {
                // A null F falls through to the structural and graphic steps. So does an exception
                // from the sheet check: it is swallowed and deletion continues as if the sheet had
                // not handled it.
                MainForm sheetTarget = F;
                if (sheetTarget != null && sheetTarget.TryDeleteActiveSheetGraphics())
                    return; // Sheet handled the delete; do NOT fall through.
            }
            catch { }

            // While an analysis result exists or the structure is blocked, structural and
            // reinforcement deletion is skipped. Plan and elevation graphics can still be deleted.
            bool analysisLocked = Myglobals.IfAnalysis != 0 || Myglobals.StructureIsBlocked != 0;
            // The active view is prepared before anything changes: the elevation when an elevation
            // session is active, otherwise the plan.
            var elevSession = MIBEZO.Classes.ViewHosting.ViewSessionManager.Shared.ActiveSession?.Kind;
            // ActiveSession can be null, which makes Kind null. Null compares unequal to Elev, so
            // with no active session the plan is prepared.
            if (elevSession == MIBEZO.Classes.ViewHosting.ViewKind.Elev)
                MIBEZO.Classes.ViewHosting.DocumentViewService.PrepareActiveElevForMutation();
            else
                MIBEZO.Classes.ViewHosting.DocumentViewService.PrepareActivePlanForMutation();
            // Holds the current selection so the cache can still relate to it after indices shift.
            try { MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.CaptureSelectionHold(); } catch { }
            // drow computes shell mesh lines and mesh joints while shells are removed, and renders
            // the 2D, 3D and elevation views at the end.
            DROWcls drow = new DROWcls();
            // These are integer flags holding 0 or 1. planGraphicsDeleted also records
            // reinforcement removal further down, and that removal runs only when analysisLocked
            // is false.
            int structureChanged = 0;
            int planGraphicsDeleted = 0;
            int elevGraphicsDeleted = 0;
            int count = 0;
            // count, pass, index and resume are reused by every restart loop in this method. Each
            // later loop resets pass to 0 and resume to 1 before it starts. The first frame loop
            // relies on these initial values.
            int pass = 0;
            int index = 1;
            int resume = 1;
            int framesDeleted = 0;
            int archWallsDeleted = 0;
            // These lists stay null until the first matching element is found. Later code
            // therefore tests both for null and for Count before using them.
            List<int> deletedStairs = null;
            List<int> deletedFrames = null;
            List<int> deletedSlabs = null;
            List<int> deletedDoors = null;
            List<int> deletedWindows = null;
            List<int> deletedWalls = null;
            List<int> wallDoors = null;
            List<int> wallWindows = null;
            // survivingWallOwners holds remapped indices of neighbouring walls that remain after
            // the wall deletion. openingOwners holds wall indices, taken after wall removal, of
            // walls that host a selected door, window or opening.
            HashSet<int> survivingWallOwners = null;
            HashSet<int> openingOwners = null;
            // Set by non-slab shells, strips, roofs, railings, links, cables and the opening case
            // at the end of the arch block. Once set, it disables the whole incremental mesh path.
            bool needsFullRebuild = false;
            bool slabType2Deleted = false;
            bool openingsChanged = false;
            bool wallsRemoved = false;
            int shellsDeleted = 0;
            bool restart;
            // When analysisLocked is true this whole block is skipped: no frames, shells, strips,
            // stairs, roofs, railings, links, cables, arch walls or openings are removed.
            if (!analysisLocked)
            {
                // count is fixed here at the original frame count. It serves both as the scan
                // bound and as the pass cap, even as removals shrink the model.
                count = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                // Records the original indices of the frames to delete, before any removal. The
                // incremental mesh removal below needs indices from before the shift.
                for (index = 1; index <= count; index++)
                {
                    // A frame qualifies only if its type is shown (1 beam, 2 column, 3 brace, each
                    // with its NotInVeiw flag at 0), it is selected (1), and its Visible flag is
                    // 0.
                    if (((Myglobals.NotInVeiwBeam == 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(index) == 1) || (Myglobals.NotInVeiwColumn == 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(index) == 2) || (Myglobals.NotInVeiwBrace == 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(index) == 3)) && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(index) == 1 && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(index) == 0)
                    {
                        if (deletedFrames == null)
                        {
                            deletedFrames = new List<int>();
                        }

                        // Indices are stored in their original numbering. Example: with frames 2
                        // and 5 selected the list is [2, 5], although once frame 2 is removed the
                        // second frame sits at index 4.
                        deletedFrames.Add(index);
                    }
                }

                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    // Pattern used throughout this method: after each removal the scan restarts at
                    // the same index, because the next element shifts down into that slot. pass
                    // caps the number of restarts at count + 1.
                    for (index = resume; index <= count; index++)
                    {
                        // Repeats the test used when collecting deletedFrames, now checked against
                        // the shifted numbering, so the frames removed here are the frames listed
                        // there.
                        if (((Myglobals.NotInVeiwBeam == 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(index) == 1) || (Myglobals.NotInVeiwColumn == 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(index) == 2) || (Myglobals.NotInVeiwBrace == 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(index) == 3)) && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(index) == 1 && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(index) == 0)
                        {
                            structureChanged = 1;
                            framesDeleted = 1;
                            resume = index;
                            // Must run before RemoveFrame, because it reads this frame's Jaez and
                            // Aamood names by index.
                            DetachFrameFromJaezAamood(index);
                            MIBEZO.Core.Model.StructuralModelMutationService.RemoveFrame(index);
                            // Once pass reaches count + 1, a removal no longer restarts the scan,
                            // and the for loop continues with the next index.
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                // Compaction and the connection rebuild run once, after the whole frame loop, not
                // once per removed frame.
                if (framesDeleted == 1)
                {
                    int kept = 0;
                    // Compacts JointSEC in place and keeps only entries that still reference a
                    // frame, in their original order. For example, Frame values [4, 0, 2] become
                    // [4, 2] with Number 2.
                    for (int joint = 1; joint <= JointSEC.Number; joint++)
                    {
                        if (JointSEC.Frame[joint] != 0)
                        {
                            kept++;
                            JointSEC.Frame[kept] = JointSEC.Frame[joint];
                            JointSEC.XReal[kept] = JointSEC.XReal[joint];
                            JointSEC.YReal[kept] = JointSEC.YReal[joint];
                            JointSEC.ZReal[kept] = JointSEC.ZReal[joint];
                        }
                    }

                    JointSEC.Number = kept;
                    // Connections are rebuilt only once JointSEC.Number is final, so they never
                    // include the dropped entries.
                    Form1Modules.GetJointsConnectionsFrames();
                }

                // shellCount is fixed at the original count for both the collection pass and the
                // removal pass, as count is for frames.
                int shellCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
                shellsDeleted = 0;
                for (index = 1; index <= shellCount; index++)
                {
                    // Only shells that are active in the 3D view and selected (1) are candidates.
                    // Types 1, 2 and 4 count as slabs and can be removed incrementally from the
                    // mesh.
                    if (!MIBEZO.Core.Model.StructuralModelAnalysisBridge.IsShellActiveIn3dView(index) || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(index) != 1)
                    {
                        continue;
                    }

                    int type = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(index);
                    // deletedSlabs receives original indices of types 1, 2 and 4 only. Other
                    // selected shell types are removed below but appear in no list, and that is
                    // why they set needsFullRebuild.
                    bool isSlab = type == 1 || type == 2 || type == 4;
                    if (isSlab)
                    {
                        if (deletedSlabs == null)
                        {
                            deletedSlabs = new List<int>();
                        }

                        deletedSlabs.Add(index);
                        // Deleting a type 2 slab still allows the incremental path. Once
                        // TryRemoveSlabs succeeds, though, it also forces MakeAllSurfaceShells and
                        // invalidates the building lists.
                        if (type == 2)
                        {
                            slabType2Deleted = true;
                        }
                    }
                }

                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= shellCount; index++)
                    {
                        // Same filter as in the collection pass: a shell that is not active in the
                        // 3D view, or not selected (1), stays.
                        if (!MIBEZO.Core.Model.StructuralModelAnalysisBridge.IsShellActiveIn3dView(index) || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(index) != 1)
                            continue;
                        structureChanged = 1;
                        int type = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(index);
                        if (!(type == 1 || type == 2 || type == 4))
                        {
                            // Any other shell type forces a full rebuild instead of incremental
                            // mesh removal.
                            needsFullRebuild = true;
                        }
                        resume = index;
                        shellsDeleted = 1;
                        // resume was set to this index just before, so the next pass first tests
                        // the shell that moved into this slot.
                        MIBEZO.Core.Model.StructuralModelMutationService.RemoveShell(index);
                        if (pass < shellCount + 1)
                        {
                            restart = true;
                            break;
                        }
                    }
                }

                if (shellsDeleted == 1)
                {
                    // The mesh joint and mesh shell counts are reset, then the mesh is rebuilt for
                    // every remaining shell, because removal shifts the shell indices that the
                    // mesh refers to.
                    JointMesh.Number = 0;
                    ShellMesh.Number = 0;
                    for (int shell = 1; shell <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); shell++)
                    {
                        // For each remaining shell in order, this runs properties, then mesh
                        // lines, then mesh joints, starting from zero JointMesh and ShellMesh
                        // counts. The mesh arrays are therefore refilled in shell order.
                        AmsDraw.CalculatePropertiesShell(shell);
                        drow.CalculateShellMeshLines(shell, 1);
                        drow.CalculateMeshJoints(shell);
                    }

                    Form1Modules.GetJointsConnectionsShells();
                }

                if (structureChanged == 1)
                {
                    // Runs only after both frame and shell removal, so a joint shared by both
                    // kinds is removed only if neither kind still uses it.
                    MIBEZO.Core.Model.StructuralModelMutationService.RemoveUnconnectedJoints();
                }

                // Strips are shifted by hand in the Strip arrays and in F.StripElement, and
                // removing any strip forces a full rebuild.
                count = Strip.Number;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        // A strip is removed when it is selected (1) and its Visible flag is 0.
                        // The single & evaluates both tests.
                        if (Strip.Selected[index] == 1 & Strip.Visible[index] == 0)
                        {
                            // Closes the gap at index. Every parallel Strip array is shifted down
                            // by one, and the vacated last slot is then reset.
                            Strip.Number--;
                            structureChanged = 1;
                            needsFullRebuild = true;
                            resume = index;
                            // Points are copied for SegmentNumber + 1 entries and segment data for
                            // SegmentNumber entries, using the source strip's segment count, which
                            // was copied just before.
                            for (int i = index; i <= Strip.Number; i++)
                            {
                                Strip.Selected[i] = Strip.Selected[i + 1];
                                Strip.Visible[i] = Strip.Visible[i + 1];
                                Strip.Name[i] = Strip.Name[i + 1];
                                Strip.Type[i] = Strip.Type[i + 1];
                                Strip.SegmentNumber[i] = Strip.SegmentNumber[i + 1];
                                for (int point = 1; point <= Strip.SegmentNumber[i] + 1; point++)
                                {
                                    Strip.PointX[i, point] = Strip.PointX[i + 1, point];
                                    Strip.PointY[i, point] = Strip.PointY[i + 1, point];
                                    Strip.PointZ[i, point] = Strip.PointZ[i + 1, point];
                                }

                                for (int segment = 1; segment <= Strip.SegmentNumber[i]; segment++)
                                {
                                    Strip.AutoW[i, segment] = Strip.AutoW[i + 1, segment];
                                    Strip.stWL[i, segment] = Strip.stWL[i + 1, segment];
                                    Strip.stWR[i, segment] = Strip.stWR[i + 1, segment];
                                    Strip.enWL[i, segment] = Strip.enWL[i + 1, segment];
                                    Strip.enWR[i, segment] = Strip.enWR[i + 1, segment];
                                    Strip.SegmentL[i, segment] = Strip.SegmentL[i + 1, segment];
                                }

                                Strip.designMe[i] = Strip.designMe[i + 1];
                                Strip.designType[i] = Strip.designType[i + 1];
                                Strip.Rebar[i] = Strip.Rebar[i + 1];
                                Strip.CoverType[i] = Strip.CoverType[i + 1];
                                Strip.CoverTop[i] = Strip.CoverTop[i + 1];
                                Strip.CoverBottom[i] = Strip.CoverBottom[i + 1];
                                Strip.RedusedLive[i] = Strip.RedusedLive[i + 1];
                                Strip.Type[i] = Strip.Type[i + 1];
                                Strip.duplicated[i] = Strip.duplicated[i + 1];
                                // Copies load slots 1 to 19 only. Slot 0 and any slot from 20 up
                                // are not moved.
                                for (int load = 1; load < 20; load++)
                                {
                                    Strip.PartLoadF[i, load] = Strip.PartLoadF[i + 1, load];
                                }
                            }

                            for (int i = index; i <= Strip.Number; i++)
                            {
                                // StripElement entries are moved by reference. After this loop,
                                // each slot from index to Number holds the object that was one
                                // slot higher.
                                this.F.StripElement[i] = this.F.StripElement[i + 1];
                            }

                            // The freed top slot gets a fresh StripElements object, so it does not
                            // share a reference with the shifted entry.
                            this.F.StripElement[Strip.Number + 1] = new StripElements();
                            // The scan bound count is still the original strip count, so a later
                            // pass can reach this vacated slot. Because Selected is now 0, the
                            // slot is not removed again.
                            Strip.Selected[Strip.Number + 1] = 0;
                            Strip.Visible[Strip.Number + 1] = 0;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                if (Myglobals.NotInVeiwST == 0)
                {
                    var sdToRemove = new List<int>();
                    for (index = 1; index <= Stair.Number; index++)
                    {
                        // Indices are collected first and removed afterwards, so the test always
                        // reads the indices from before removal.
                        if (this.F.StairElement[index].Selected == 1 & this.F.StairElement[index].Visible == 0)
                            sdToRemove.Add(index);
                    }
                    if (sdToRemove.Count > 0)
                    {
                        // Remove from the highest index down so earlier indices stay valid.
                        for (int r = sdToRemove.Count - 1; r >= 0; r--)
                            MIBEZO.Core.Model.StairStoreAccess.RemoveStairAt(sdToRemove[r]);
                        structureChanged = 1;
                        // deletedStairs keeps the original indices in ascending order, as
                        // collected, and TryRemoveStairs receives them later. The store removal
                        // above already ran in descending order.
                        deletedStairs = sdToRemove;
                    }
                }

                int roofsDeleted = 0;
                index = 1;
                // The index only advances when nothing was removed, because RemoveAt moves the
                // next roof into the current slot. Slots that cannot be read are stepped over.
                while (index <= Roof.Number)
                {
                    MIBEZO.Classes.StructuralRoofElement roofEl;
                    // A slot that TryGet cannot read, or that holds null, is stepped over without
                    // being removed.
                    if (!MIBEZO.Core.Model.RoofStoreAccess.TryGet(index, out roofEl) || roofEl == null)
                    {
                        index++;
                    }
                    else if (roofEl.Selected == 1 & roofEl.Visible == 0)
                    {
                        // index is not advanced, so the roof that moved into this slot is tested
                        // next. The loop condition reads Roof.Number again each time.
                        MIBEZO.Core.Model.RoofStoreAccess.RemoveAt(index);
                        structureChanged = 1;
                        needsFullRebuild = true;
                        roofsDeleted = 1;
                    }
                    else
                    {
                        index++;
                    }
                }

                if (roofsDeleted == 1)
                {
                    // Roof surfaces are rebuilt all at once, and section caps are invalidated
                    // because their geometry has changed.
                    AmsDraw.MakeAllSurfaceRoofs();
                    // Exceptions from the invalidation are swallowed, so a failure here does not
                    // stop the rest of the delete.
                    try { GlSectionCaps.Invalidate(); } catch { }
                }

                int railingsDeleted = 0;
                int rModelIdx = 1;
                // Walks the railings the same way as the roofs. The railing test uses && where the
                // roof test uses the single &, which gives the same result for these int
                // comparisons.
                while (rModelIdx <= Railing.Number)
                {
                    MIBEZO.Classes.StructuralRailingElement railEl;
                    if (!MIBEZO.Core.Model.RailingStoreAccess.TryGet(rModelIdx, out railEl) || railEl == null)
                    {
                        rModelIdx++;
                    }
                    else if (railEl.Selected == 1 && railEl.Visible == 0)
                    {
                        MIBEZO.Core.Model.RailingStoreAccess.RemoveAt(rModelIdx);
                        structureChanged = 1;
                        needsFullRebuild = true;
                        railingsDeleted = 1;
                    }
                    else
                    {
                        rModelIdx++;
                    }
                }

                if (railingsDeleted == 1)
                {
                    try { GlSectionCaps.Invalidate(); } catch { }
                }

                // ---- Cables + Links (3D-only) cleanup ----
                int linksDeleted = MIBEZO.Core.Model.LinkElementStoreAccess.DeleteSelected();
                // Links and cables report how many were removed. Any positive count marks a
                // structural change and forces a full rebuild, because neither has an incremental
                // mesh path in this method.
                if (linksDeleted > 0)
                {
                    structureChanged = 1;
                    needsFullRebuild = true;
                }

                string _delEps;
                int cablesDeleted = CableUi.DeleteSelected(out _delEps);
                if (cablesDeleted > 0)
                {
                    structureChanged = 1;
                    needsFullRebuild = true;
                }

                // When NotInVeiwAW is not 0, arch walls and all three kinds of openings are left
                // untouched, and openingsChanged stays false.
                if (Myglobals.NotInVeiwAW == 0)
                {
                    int wall = 1;
                    while (wall <= ShellArch.Number)
                    {
                        MIBEZO.Classes.StructuralShellArchElement archEl;
                        // For each deleted wall, the doors and windows hosted on it are recorded
                        // by their current indices, before any wall is removed.
                        if (MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(wall, out archEl) && archEl != null && archEl.Selected == 1 && archEl.Visible == 0)
                        {
                            if (deletedWalls == null)
                            {
                                deletedWalls = new List<int>();
                            }

                            deletedWalls.Add(wall);
                            // Every door and window is scanned once for each deleted wall. An
                            // opening has a single ShellArchIndex, so it can be listed for at most
                            // one wall.
                            for (int door = 1; door <= ShellArchDoor.Number; door++)
                            {
                                MIBEZO.Classes.StructuralShellArchDoor doorTmp;
                                if (MIBEZO.Core.Model.ArchOpeningStoreAccess.TryGetDoor(door, out doorTmp) && doorTmp != null && doorTmp.ShellArchIndex == wall)
                                {
                                    if (wallDoors == null)
                                    {
                                        wallDoors = new List<int>();
                                    }

                                    wallDoors.Add(door);
                                }
                            }

                            for (int window = 1; window <= ShellArchWindow.Number; window++)
                            {
                                MIBEZO.Classes.StructuralShellArchWindow winTmp;
                                if (MIBEZO.Core.Model.ArchOpeningStoreAccess.TryGetWindow(window, out winTmp) && winTmp != null && winTmp.ShellArchIndex == wall)
                                {
                                    if (wallWindows == null)
                                    {
                                        wallWindows = new List<int>();
                                    }

                                    wallWindows.Add(window);
                                }
                            }
                        }

                        wall++;
                    }

                    if (deletedWalls != null && deletedWalls.Count > 0)
                    {
                        // The set of affected walls is the deleted walls plus their neighbours. If
                        // the scene builder fails, stacked-plan partners are used as a fallback.
                        // The deleted walls themselves are then removed from the set, leaving only
                        // the survivors.
                        var walled = new HashSet<int>(deletedWalls);

                        // Include geometric neighbours and stacked-plan partners of the deleted walls.
                        try
                        {
                            // walled is passed in to be grown. If the scene builder throws, the
                            // stacked-plan expansion is tried instead. If that also throws, walled
                            // keeps only the deleted walls, and survivingWallOwners ends up empty.
                            MIBEZO.OpenGL.Enhanced.EnhancedArchSceneBuilder.ExpandNeighborsForWallDelete(walled);
                        }
                        catch
                        {
                            try { ArchOpeningSupport.ExpandStackedPlanPartners(walled); }
                            catch { }
                        }

                        for (int w = 0; w < deletedWalls.Count; w++)
                            walled.Remove(deletedWalls[w]);

                        // The survivors are renumbered against the sorted list of deleted indices.
                        // Only results above 0 are kept, which drops any survivor that cannot be
                        // mapped.
                        int[] delSortedShellArch = deletedWalls.ToArray();
                        // RemapOwnerIndexAfterDeletes receives the deleted indices as a sorted
                        // array, so the array is sorted before any survivor is mapped.
                        Array.Sort(delSortedShellArch);

                        survivingWallOwners = new HashSet<int>();
                        foreach (int surv in walled)
                        {
                            int adj = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.RemapOwnerIndexAfterDeletes(
                                surv, delSortedShellArch);
                            if (adj > 0)
                                survivingWallOwners.Add(adj);
                        }

                        // Sorting ascending and walking from the end removes the highest index
                        // first, so each RemoveAt leaves the lower indices still waiting to be
                        // removed where they were.
                        deletedWalls.Sort();
                        // Walls are removed from the highest index down. Openings are remapped
                        // before each RemoveAt, so their wall references still point at the right
                        // walls.
                        for (int w = deletedWalls.Count - 1; w >= 0; w--)
                        {
                            int removedWall = deletedWalls[w];
                            structureChanged = 1;
                            archWallsDeleted = 1;
                            wallsRemoved = true;
                            MIBEZO.Core.Model.ArchOpeningStoreAccess.RemapAfterWallRemoved(removedWall);
                            // Walls are removed directly from the store's ShellArchElements list.
                            // MarkDirty is called once after the last removal, not once per wall.
                            MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ShellArchElements.RemoveAt(removedWall);
                        }
                        MIBEZO.Core.Model.ShellArchStoreAccess.MarkDirty();
                    }

                    // The opening counts are captured here so that openingsChanged can reflect any
                    // removal, including removals made inside DeleteSelectedOpenings.
                    int doorCountBefore = ShellArchDoor.Number;
                    int windowCountBefore = ShellArchWindow.Number;
                    int openingCountBefore = ShellArchOpening.Number;
                    for (int door = 1; door <= ShellArchDoor.Number; door++)
                    {
                        MIBEZO.Classes.StructuralShellArchDoor doorEl;
                        if (!MIBEZO.Core.Model.ArchOpeningStoreAccess.TryGetDoor(door, out doorEl) || doorEl == null)
                            continue;

                        if (doorEl.Selected == 1 && doorEl.Visible == 0)
                        {
                            if (deletedDoors == null)
                            {
                                deletedDoors = new List<int>();
                            }

                            // deletedDoors stores door indices as they stand after the wall
                            // removal above, because this scan runs after it.
                            deletedDoors.Add(door);
                            // Only a door hosted on a wall (ShellArchIndex above 0) adds an owner.
                            // A door with no host is still listed in deletedDoors.
                            if (doorEl.ShellArchIndex > 0)
                            {
                                if (openingOwners == null)
                                {
                                    openingOwners = new HashSet<int>();
                                }

                                openingOwners.Add(doorEl.ShellArchIndex);
                            }
                        }
                    }

                    for (int window = 1; window <= ShellArchWindow.Number; window++)
                    {
                        MIBEZO.Classes.StructuralShellArchWindow winEl;
                        if (!MIBEZO.Core.Model.ArchOpeningStoreAccess.TryGetWindow(window, out winEl) || winEl == null)
                            continue;

                        if (winEl.Selected == 1 && winEl.Visible == 0)
                        {
                            if (deletedWindows == null)
                            {
                                deletedWindows = new List<int>();
                            }

                            deletedWindows.Add(window);
                            if (winEl.ShellArchIndex > 0)
                            {
                                if (openingOwners == null)
                                {
                                    openingOwners = new HashSet<int>();
                                }

                                openingOwners.Add(winEl.ShellArchIndex);
                            }
                        }
                    }

                    // Generic openings add only their owning wall to openingOwners and are listed
                    // nowhere else. A selected opening with ShellArchIndex 0 adds nothing in this
                    // loop.
                    for (int opening = 1; opening <= ShellArchOpening.Number; opening++)
                    {
                        MIBEZO.Classes.StructuralShellArchOpening opgEl;
                        if (!MIBEZO.Core.Model.ArchOpeningStoreAccess.TryGetOpening(opening, out opgEl) || opgEl == null)
                            continue;

                        if (opgEl.Selected == 1 && opgEl.Visible == 0 && opgEl.ShellArchIndex > 0)
                        {
                            if (openingOwners == null)
                            {
                                openingOwners = new HashSet<int>();
                            }

                            openingOwners.Add(opgEl.ShellArchIndex);
                        }
                    }

                    // Stacked-plan partners of the walls that own the openings are included, so
                    // the walls to rebuild cover every wall linked to the same opening.
                    if (openingOwners != null && openingOwners.Count > 0)
                        ArchOpeningSupport.ExpandStackedPlanPartners(openingOwners);

                    // The actual removal of doors, windows and openings happens in
                    // DeleteSelectedOpenings. structureChanged is passed by ref so the call can
                    // set it.
                    ArchOpeningSupport.DeleteSelectedOpenings(ref structureChanged, false);

                    // Each of the three counts is compared with its value from just before the
                    // opening scans, which is after the wall removal. Any difference makes
                    // openingsChanged true.
                    openingsChanged = (ShellArchDoor.Number != doorCountBefore) || (ShellArchWindow.Number != windowCountBefore)
                            || (ShellArchOpening.Number != openingCountBefore);
                    // Forces a full rebuild when openings changed and arch walls were deleted, but
                    // the wall-removal path did not record the walls as removed.
                    if (openingsChanged && archWallsDeleted == 1 && !wallsRemoved)
                        needsFullRebuild = true;
                }
            }

            // Plan graphics are deleted even when analysisLocked is true. The plan window must be
            // shown (1) and SelectedPlan must equal "Plan" exactly; the string comparison is
            // case-sensitive.
            if (Myglobals.ShowPlaneWindow == 1 & Myglobals.SelectedPlan == "Plan")
            {
                // count keeps the line count from before any removal, as scan bound and pass cap.
                // After each RemoveAt, the live count is re-read into LineObjectNumber.
                count = Myglobals.LineObjectNumber;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        // Plan deletion applies only to lines on the selected storey's level and
                        // on enabled layers.
                        if (this.F.LineObject[index].Selected == 1 & this.F.LineObject[index].Z1Real == DROWcls.levelValue[Myglobals.SelectedStory] & LayerObject.Enabled[this.F.LineObject[index].InLayer])
                        {
                            planGraphicsDeleted = 1;
                            resume = index;
                            // Deleting a line that belongs to a reinforcement line deletes that
                            // reinforcement line entry. Lines and arcs that point at it lose the
                            // link, and links to higher entries are decremented so they still
                            // match the shifted array.
                            int owner = this.F.LineObject[index].InReinforcementLine;
                            if (owner > 0)
                            {
                                Myglobals.ReinforcementLineNumber--;
                                for (int k = owner; k <= Myglobals.ReinforcementLineNumber; k++)
                                {
                                    this.F.ReinforcementLineG[k] = this.F.ReinforcementLineG[k + 1];
                                }

                                for (int k = 1; k <= Myglobals.LineObjectNumber; k++)
                                {
                                    // Order matters. A link of owner + 1 fails the equality test
                                    // and is then decremented to owner, so it is kept. With the
                                    // two tests reversed, it would first drop to owner and then be
                                    // cleared.
                                    if (this.F.LineObject[k].InReinforcementLine == owner)
                                        this.F.LineObject[k].InReinforcementLine = 0;
                                    if (this.F.LineObject[k].InReinforcementLine > owner)
                                        this.F.LineObject[k].InReinforcementLine = this.F.LineObject[k].InReinforcementLine - 1;
                                }

                                for (int k = 1; k <= Myglobals.ArchObjectNumber; k++)
                                {
                                    if (this.F.ArchObject[k].InReinforcementLine == owner)
                                        this.F.ArchObject[k].InReinforcementLine = 0;
                                    if (this.F.ArchObject[k].InReinforcementLine > owner)
                                        this.F.ArchObject[k].InReinforcementLine = this.F.ArchObject[k].InReinforcementLine - 1;
                                }
                            }

                            // For the polyline the line belongs to, only the count is decremented,
                            // and references on lines and arcs are renumbered in the same way.
                            owner = this.F.LineObject[index].InPolyLine;
                            if (owner > 0)
                            {
                                PolyLineObject.Number--;
                                for (int k = 1; k <= Myglobals.LineObjectNumber; k++)
                                {
                                    if (this.F.LineObject[k].InPolyLine == owner)
                                        this.F.LineObject[k].InPolyLine = 0;
                                    if (this.F.LineObject[k].InPolyLine > owner)
                                        this.F.LineObject[k].InPolyLine = this.F.LineObject[k].InPolyLine - 1;
                                }

                                for (int k = 1; k <= Myglobals.ArchObjectNumber; k++)
                                {
                                    if (this.F.ArchObject[k].InPolyLine == owner)
                                        this.F.ArchObject[k].InPolyLine = 0;
                                    if (this.F.ArchObject[k].InPolyLine > owner)
                                        this.F.ArchObject[k].InPolyLine = this.F.ArchObject[k].InPolyLine - 1;
                                }
                            }

                            // The reinforcement-line and polyline links are settled before
                            // RemoveAt, because both are read from the line at index, which
                            // RemoveAt discards.
                            this.F.LineObject.RemoveAt(index);
                            // The counter is re-read from the store after each removal, because
                            // RemoveAt shrinks the store directly.
                            Myglobals.LineObjectNumber = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicLines.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.CircleObjectNumber;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        // Circles, ellipses, arcs and texts compare their single ZReal with the
                        // storey level using exact double equality, together with selection and
                        // layer state.
                        if (this.F.CircleObject[index].Selected == 1 & this.F.CircleObject[index].ZReal == DROWcls.levelValue[Myglobals.SelectedStory] & LayerObject.Enabled[this.F.CircleObject[index].InLayer])
                        {
                            planGraphicsDeleted = 1;
                            resume = index;
                            this.F.CircleObject.RemoveAt(index);
                            Myglobals.CircleObjectNumber = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicCircles.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.EllipseObjectNumber;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        if (this.F.EllipseObject[index].Selected == 1 & this.F.EllipseObject[index].ZReal == DROWcls.levelValue[Myglobals.SelectedStory] & LayerObject.Enabled[this.F.EllipseObject[index].InLayer])
                        {
                            planGraphicsDeleted = 1;
                            resume = index;
                            this.F.EllipseObject.RemoveAt(index);
                            Myglobals.EllipseObjectNumber = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicEllipses.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.ArchObjectNumber;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        if (this.F.ArchObject[index].Selected == 1 & this.F.ArchObject[index].ZReal == DROWcls.levelValue[Myglobals.SelectedStory] & LayerObject.Enabled[this.F.ArchObject[index].InLayer])
                        {
                            planGraphicsDeleted = 1;
                            resume = index;
                            this.F.ArchObject.RemoveAt(index);
                            Myglobals.ArchObjectNumber = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicArches.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.TextObjectNumber;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        if (this.F.TextObject[index].Selected == 1 & this.F.TextObject[index].ZReal == DROWcls.levelValue[Myglobals.SelectedStory] & LayerObject.Enabled[this.F.TextObject[index].InLayer])
                        {
                            planGraphicsDeleted = 1;
                            resume = index;
                            this.F.TextObject.RemoveAt(index);
                            Myglobals.TextObjectNumber = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicTexts.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.DimensionObjectNumber;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        // Dimensions are matched to the storey by their TextZReal value.
                        if (this.F.DimensionObject[index].Selected == 1 & this.F.DimensionObject[index].TextZReal == DROWcls.levelValue[Myglobals.SelectedStory] & LayerObject.Enabled[this.F.DimensionObject[index].InLayer])
                        {
                            planGraphicsDeleted = 1;
                            resume = index;
                            this.F.DimensionObject.RemoveAt(index);
                            Myglobals.DimensionObjectNumber = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicDimensions.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.RegionObjectNumber;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        // Regions are matched to the storey by ZReal[1] only.
                        if (this.F.RegionObject[index].Selected == 1 & this.F.RegionObject[index].ZReal[1] == DROWcls.levelValue[Myglobals.SelectedStory] & LayerObject.Enabled[this.F.RegionObject[index].InLayer])
                        {
                            planGraphicsDeleted = 1;
                            resume = index;
                            this.F.RegionObject.RemoveAt(index);
                            Myglobals.RegionObjectNumber = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicRegions.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.ArchEllipseObjectNumber;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        if (this.F.ArchEllipseObject[index].Selected == 1 & this.F.ArchEllipseObject[index].ZReal == DROWcls.levelValue[Myglobals.SelectedStory] & LayerObject.Enabled[this.F.ArchEllipseObject[index].InLayer])
                        {
                            planGraphicsDeleted = 1;
                            resume = index;
                            this.F.ArchEllipseObject.RemoveAt(index);
                            Myglobals.ArchEllipseObjectNumber = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicArchEllipses.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }
            }

            // SelectedPlan cannot equal both "Plan" and "ELEV", so at most one of the two graphics
            // blocks runs in a single call.
            if (Myglobals.ShowEleveWindow == 1 & Myglobals.SelectedPlan == "ELEV")
            {
                count = Myglobals.LineObjectNumberE;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        // Elevation deletion applies only to objects on the selected elevation and
                        // on enabled layers.
                        if (this.F.LineObjectE[index].Selected == 1 & this.F.LineObjectE[index].AtElevation == Myglobals.SelectedelevN & LayerObject.Enabled[this.F.LineObjectE[index].InLayer])
                        {
                            elevGraphicsDeleted = 1;
                            resume = index;
                            // Elevation lines carry only a polyline link here. There is no
                            // reinforcement-line handling as in the plan block.
                            int owner = this.F.LineObjectE[index].InPolyLine;
                            if (owner > 0)
                            {
                                PolyLineObjectE.Number--;
                                for (int k = 1; k <= Myglobals.LineObjectNumberE; k++)
                                {
                                    if (this.F.LineObjectE[k].InPolyLine == owner)
                                        this.F.LineObjectE[k].InPolyLine = 0;
                                    if (this.F.LineObjectE[k].InPolyLine > owner)
                                        this.F.LineObjectE[k].InPolyLine = this.F.LineObjectE[k].InPolyLine - 1;
                                }

                                for (int k = 1; k <= Myglobals.ArchObjectNumberE; k++)
                                {
                                    if (this.F.ArchObjectE[k].InPolyLine == owner)
                                        this.F.ArchObjectE[k].InPolyLine = 0;
                                    if (this.F.ArchObjectE[k].InPolyLine > owner)
                                        this.F.ArchObjectE[k].InPolyLine = this.F.ArchObjectE[k].InPolyLine - 1;
                                }
                            }

                            this.F.LineObjectE.RemoveAt(index);
                            Myglobals.LineObjectNumberE = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicLinesE.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.CircleObjectNumberE;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        if (this.F.CircleObjectE[index].Selected == 1 & this.F.CircleObjectE[index].AtElevation == Myglobals.SelectedelevN & LayerObject.Enabled[this.F.CircleObjectE[index].InLayer])
                        {
                            elevGraphicsDeleted = 1;
                            resume = index;
                            this.F.CircleObjectE.RemoveAt(index);
                            Myglobals.CircleObjectNumberE = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicCirclesE.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.EllipseObjectNumberE;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        if (this.F.EllipseObjectE[index].Selected == 1 & this.F.EllipseObjectE[index].AtElevation == Myglobals.SelectedelevN & LayerObject.Enabled[this.F.EllipseObjectE[index].InLayer])
                        {
                            elevGraphicsDeleted = 1;
                            resume = index;
                            this.F.EllipseObjectE.RemoveAt(index);
                            Myglobals.EllipseObjectNumberE = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicEllipsesE.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.ArchObjectNumberE;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        if (this.F.ArchObjectE[index].Selected == 1 & this.F.ArchObjectE[index].AtElevation == Myglobals.SelectedelevN & LayerObject.Enabled[this.F.ArchObjectE[index].InLayer])
                        {
                            elevGraphicsDeleted = 1;
                            resume = index;
                            this.F.ArchObjectE.RemoveAt(index);
                            Myglobals.ArchObjectNumberE = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicArchesE.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.TextObjectNumberE;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        if (this.F.TextObjectE[index].Selected == 1 & this.F.TextObjectE[index].AtElevation == Myglobals.SelectedelevN & LayerObject.Enabled[this.F.TextObjectE[index].InLayer])
                        {
                            elevGraphicsDeleted = 1;
                            resume = index;
                            this.F.TextObjectE.RemoveAt(index);
                            Myglobals.TextObjectNumberE = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicTextsE.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.DimensionObjectNumberE;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        if (this.F.DimensionObjectE[index].Selected == 1 & this.F.DimensionObjectE[index].AtElevation == Myglobals.SelectedelevN & LayerObject.Enabled[this.F.DimensionObjectE[index].InLayer])
                        {
                            elevGraphicsDeleted = 1;
                            resume = index;
                            this.F.DimensionObjectE.RemoveAt(index);
                            Myglobals.DimensionObjectNumberE = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicDimensionsE.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.RegionObjectNumberE;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        if (this.F.RegionObjectE[index].Selected == 1 & this.F.RegionObjectE[index].AtElevation == Myglobals.SelectedelevN & LayerObject.Enabled[this.F.RegionObjectE[index].InLayer])
                        {
                            elevGraphicsDeleted = 1;
                            resume = index;
                            this.F.RegionObjectE.RemoveAt(index);
                            Myglobals.RegionObjectNumberE = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicRegionsE.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                count = Myglobals.ArchEllipseObjectNumberE;
                pass = 0;
                resume = 1;
                restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= count; index++)
                    {
                        if (this.F.ArchEllipseObjectE[index].Selected == 1 & this.F.ArchEllipseObjectE[index].AtElevation == Myglobals.SelectedelevN & LayerObject.Enabled[this.F.ArchEllipseObjectE[index].InLayer])
                        {
                            elevGraphicsDeleted = 1;
                            resume = index;
                            this.F.ArchEllipseObjectE.RemoveAt(index);
                            Myglobals.ArchEllipseObjectNumberE = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.GraphicArchEllipsesE.Count;
                            if (pass < count + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }
            }

            // The block selection is always cleared, whether or not anything else was deleted.
            for (index = 1; index <= BlockObject.Number; index++)
            {
                BlockObject.Selected[index] = 0;
            }

            // arrangeBlocks runs after every block selection has been cleared, whether or not
            // anything was deleted.
            this.F.arrangeBlocks();
            if (!analysisLocked)
            {
                restart = true;
                while (restart)
                {
                    restart = false;
                    // The rebar scan restarts from 1 after each removal. It restarts only if the
                    // removed slot still holds an element.
                    for (index = 1; index <= Myglobals.BarsNumber; index++)
                    {
                        // A bar is deleted when its ZR equals the current storey level and it is
                        // selected (1). Bars are shifted down by reference.
                        if (this.F.BarG[index].ZR == DROWcls.levelValue[Myglobals.SelectedStory] && this.F.BarG[index].Selected == 1)
                        {
                            Myglobals.BarsNumber--;
                            planGraphicsDeleted = 1;
                            for (int k = index; k <= Myglobals.BarsNumber; k++)
                                this.F.BarG[k] = this.F.BarG[k + 1];
                            // When the removed bar was the last one, index exceeds BarsNumber and
                            // the for loop ends without a restart. Example: with 3 bars, removing
                            // bar 3 leaves BarsNumber at 2 and the scan stops.
                            if (index <= Myglobals.BarsNumber)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                restart = true;
                while (restart)
                {
                    restart = false;
                    for (index = 1; index <= Myglobals.LineBarsNumber; index++)
                    {
                        // A line bar is deleted when its Z1R equals the current storey level and
                        // it is selected (1).
                        if (this.F.LineBarG[index].Z1R == DROWcls.levelValue[Myglobals.SelectedStory] && this.F.LineBarG[index].Selected == 1)
                        {
                            // Child bars of the deleted line bar are removed first. Higher InLine
                            // references are then decremented to match the shifted line-bar array.
                            bool restartBars = true;
                            while (restartBars)
                            {
                                restartBars = false;
                                for (int bar = 1; bar <= Myglobals.BarsNumber; bar++)
                                {
                                    // Bars are compared with the line-bar index before the line
                                    // bars are shifted, so only bars belonging to this line bar
                                    // are removed. The inner scan restarts from bar 1 after each
                                    // removal.
                                    if (this.F.BarG[bar].InLine == index)
                                    {
                                        Myglobals.BarsNumber--;
                                        for (int k = bar; k <= Myglobals.BarsNumber; k++)
                                            this.F.BarG[k] = this.F.BarG[k + 1];
                                        if (bar <= Myglobals.BarsNumber)
                                        {
                                            restartBars = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Example: removing line bar 2 of 4 turns the remaining InLine values
                            // 3 and 4 into 2 and 3, in step with the line-bar shift below.
                            for (int bar = 1; bar <= Myglobals.BarsNumber; bar++)
                            {
                                if (this.F.BarG[bar].InLine > index)
                                {
                                    this.F.BarG[bar].InLine = this.F.BarG[bar].InLine - 1;
                                }
                            }

                            Myglobals.LineBarsNumber--;
                            planGraphicsDeleted = 1;
                            for (int k = index; k <= Myglobals.LineBarsNumber; k++)
                                this.F.LineBarG[k] = this.F.LineBarG[k + 1];
                            if (index <= Myglobals.LineBarsNumber)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                restart = true;
                while (restart)
                {
                    restart = false;
                    for (index = 1; index <= Myglobals.RecBarsNumber; index++)
                    {
                        // A rec-bar set is tested on element 1 of its EDZ1R and EDSelected arrays.
                        if (this.F.MultiLineBarsG[index].EDZ1R[1] == DROWcls.levelValue[Myglobals.SelectedStory] && this.F.MultiLineBarsG[index].EDSelected[1] == 1)
                        {
                            bool restartBars = true;
                            while (restartBars)
                            {
                                restartBars = false;
                                for (int bar = 1; bar <= Myglobals.BarsNumber; bar++)
                                {
                                    if (this.F.BarG[bar].InREC == index)
                                    {
                                        Myglobals.BarsNumber--;
                                        for (int k = bar; k <= Myglobals.BarsNumber; k++)
                                            this.F.BarG[k] = this.F.BarG[k + 1];
                                        if (bar <= Myglobals.BarsNumber)
                                        {
                                            restartBars = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            for (int bar = 1; bar <= Myglobals.BarsNumber; bar++)
                            {
                                if (this.F.BarG[bar].InREC > index)
                                {
                                    this.F.BarG[bar].InREC = this.F.BarG[bar].InREC - 1;
                                }
                            }

                            Myglobals.RecBarsNumber--;
                            planGraphicsDeleted = 1;
                            for (int k = index; k <= Myglobals.RecBarsNumber; k++)
                                this.F.MultiLineBarsG[k] = this.F.MultiLineBarsG[k + 1];

                            // Shapes that point at rec-bar sets above the deleted one are
                            // decremented. Tee and flanged-wall shapes decrement all of their
                            // slots based only on the first one.
                            for (int k = 1; k <= Myglobals.RecShapeNumber; k++)
                            {
                                // Example: deleting set 2 turns a shape's ApplyedToRecBars value
                                // of 5 into 4, in step with the MultiLineBarsG shift above.
                                if (this.F.RecShapeG[k].ApplyedToRecBars > index)
                                {
                                    this.F.RecShapeG[k].ApplyedToRecBars = this.F.RecShapeG[k].ApplyedToRecBars - 1;
                                }
                            }

                            for (int k = 1; k <= Myglobals.TeeShapeNumber; k++)
                            {
                                if (this.F.TeeShapeG[k].ApplyedToRecBars[1] > index)
                                {
                                    this.F.TeeShapeG[k].ApplyedToRecBars[1] = this.F.TeeShapeG[k].ApplyedToRecBars[1] - 1;
                                    this.F.TeeShapeG[k].ApplyedToRecBars[2] = this.F.TeeShapeG[k].ApplyedToRecBars[2] - 1;
                                }
                            }

                            for (int k = 1; k <= Myglobals.FlangedWallShapeNumber; k++)
                            {
                                if (this.F.FlangedWallShapeG[k].ApplyedToRecBars[1] > index)
                                {
                                    this.F.FlangedWallShapeG[k].ApplyedToRecBars[1] = this.F.FlangedWallShapeG[k].ApplyedToRecBars[1] - 1;
                                    this.F.FlangedWallShapeG[k].ApplyedToRecBars[2] = this.F.FlangedWallShapeG[k].ApplyedToRecBars[2] - 1;
                                    this.F.FlangedWallShapeG[k].ApplyedToRecBars[3] = this.F.FlangedWallShapeG[k].ApplyedToRecBars[3] - 1;
                                }
                            }

                            if (index <= Myglobals.RecBarsNumber)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                restart = true;
                while (restart)
                {
                    restart = false;
                    for (index = 1; index <= Myglobals.CircleBarsNumber; index++)
                    {
                        // Circle bars, circle shapes, flanged-wall shapes and tee shapes are
                        // deleted on selection alone, with no storey-level test.
                        if (this.F.CircleLineBarG[index].Selected == 1)
                        {
                            bool restartBars = true;
                            while (restartBars)
                            {
                                restartBars = false;
                                for (int bar = 1; bar <= Myglobals.BarsNumber; bar++)
                                {
                                    if (this.F.BarG[bar].InCircle == index)
                                    {
                                        Myglobals.BarsNumber--;
                                        for (int k = bar; k <= Myglobals.BarsNumber; k++)
                                            this.F.BarG[k] = this.F.BarG[k + 1];
                                        if (bar <= Myglobals.BarsNumber)
                                        {
                                            restartBars = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            for (int bar = 1; bar <= Myglobals.BarsNumber; bar++)
                            {
                                if (this.F.BarG[bar].InCircle > index)
                                {
                                    this.F.BarG[bar].InCircle = this.F.BarG[bar].InCircle - 1;
                                }
                            }

                            Myglobals.CircleBarsNumber--;
                            planGraphicsDeleted = 1;
                            for (int k = index; k <= Myglobals.CircleBarsNumber; k++)
                                this.F.CircleLineBarG[k] = this.F.CircleLineBarG[k + 1];

                            for (int k = 1; k <= Myglobals.CircleShapeNumber; k++)
                            {
                                if (this.F.CircleShapeG[k].ApplyedToCircleBars > index)
                                {
                                    this.F.CircleShapeG[k].ApplyedToCircleBars = this.F.CircleShapeG[k].ApplyedToCircleBars - 1;
                                }
                            }

                            if (index <= Myglobals.CircleBarsNumber)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                restart = true;
                while (restart)
                {
                    restart = false;
                    for (index = 1; index <= Myglobals.RecShapeNumber; index++)
                    {
                        // After a shape is removed, rec bars that point at higher shapes are
                        // decremented so their references stay aligned.
                        if (this.F.RecShapeG[index].CenterZ == DROWcls.levelValue[Myglobals.SelectedStory] && this.F.RecShapeG[index].EDSelected[1] == 1)
                        {
                            // A rec shape is deleted when its CenterZ equals the storey level and
                            // element 1 of its EDSelected array is 1.
                            Myglobals.RecShapeNumber--;
                            planGraphicsDeleted = 1;
                            for (int k = index; k <= Myglobals.RecShapeNumber; k++)
                                this.F.RecShapeG[k] = this.F.RecShapeG[k + 1];
                            for (int k = 1; k <= Myglobals.RecBarsNumber; k++)
                            {
                                if (this.F.MultiLineBarsG[k].InRecShape > index)
                                {
                                    this.F.MultiLineBarsG[k].InRecShape = this.F.MultiLineBarsG[k].InRecShape - 1;
                                }
                            }

                            if (index <= Myglobals.RecShapeNumber)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                restart = true;
                while (restart)
                {
                    restart = false;
                    for (index = 1; index <= Myglobals.CircleShapeNumber; index++)
                    {
                        if (this.F.CircleShapeG[index].Selected == 1)
                        {
                            Myglobals.CircleShapeNumber--;
                            planGraphicsDeleted = 1;
                            for (int k = index; k <= Myglobals.CircleShapeNumber; k++)
                                this.F.CircleShapeG[k] = this.F.CircleShapeG[k + 1];
                            for (int k = 1; k <= Myglobals.CircleBarsNumber; k++)
                            {
                                if (this.F.CircleLineBarG[k].InCircleShape > index)
                                {
                                    this.F.CircleLineBarG[k].InCircleShape = this.F.CircleLineBarG[k].InCircleShape - 1;
                                }
                            }

                            if (index <= Myglobals.CircleShapeNumber)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                restart = true;
                while (restart)
                {
                    restart = false;
                    for (index = 1; index <= Myglobals.FlangedWallShapeNumber; index++)
                    {
                        if (this.F.FlangedWallShapeG[index].Selected == 1)
                        {
                            Myglobals.FlangedWallShapeNumber--;
                            planGraphicsDeleted = 1;
                            for (int k = index; k <= Myglobals.FlangedWallShapeNumber; k++)
                                this.F.FlangedWallShapeG[k] = this.F.FlangedWallShapeG[k + 1];
                            for (int k = 1; k <= Myglobals.RecBarsNumber; k++)
                            {
                                if (this.F.MultiLineBarsG[k].InFlangedWallShape > index)
                                {
                                    this.F.MultiLineBarsG[k].InFlangedWallShape = this.F.MultiLineBarsG[k].InFlangedWallShape - 1;
                                }
                            }

                            if (index <= Myglobals.FlangedWallShapeNumber)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                restart = true;
                while (restart)
                {
                    restart = false;
                    for (index = 1; index <= Myglobals.TeeShapeNumber; index++)
                    {
                        if (this.F.TeeShapeG[index].Selected == 1)
                        {
                            Myglobals.TeeShapeNumber--;
                            planGraphicsDeleted = 1;
                            for (int k = index; k <= Myglobals.TeeShapeNumber; k++)
                                this.F.TeeShapeG[k] = this.F.TeeShapeG[k + 1];
                            for (int k = 1; k <= Myglobals.RecBarsNumber; k++)
                            {
                                if (this.F.MultiLineBarsG[k].InTeeShape > index)
                                {
                                    this.F.MultiLineBarsG[k].InTeeShape = this.F.MultiLineBarsG[k].InTeeShape - 1;
                                }
                            }

                            if (index <= Myglobals.TeeShapeNumber)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }
            }

            // These static flags tell the rest of the program what this delete changed:
            // structural, plan (1) and elevation (2) graphics.
            Form1Modules.structuralisdeleted = 0;
            Form1Modules.arcisdeleted1 = planGraphicsDeleted;
            Form1Modules.arcisdeleted2 = elevGraphicsDeleted;
            // Each flag becomes true only when the matching incremental removal succeeded. All of
            // them are cleared again if any step in the chain fails.
            bool stairsIncremental = false;
            bool framesIncremental = false;
            bool slabsIncremental = false;
            bool openingsIncremental = false;
            bool wallsIncremental = false;
            // The incremental mesh update is attempted only for a structural change that does not
            // need a full rebuild. The steps run in order and stop at the first failure.
            if (structureChanged == 1 && !needsFullRebuild)
            {
                bool hasStairs = deletedStairs != null && deletedStairs.Count > 0;
                bool hasFrames = framesDeleted == 1 && deletedFrames != null && deletedFrames.Count > 0;
                bool hasSlabs = deletedSlabs != null && deletedSlabs.Count > 0;
                // Openings count only if the counts actually changed and some owner wall, deleted
                // door or deleted window is known. A change made only through generic openings
                // counts through openingOwners.
                bool hasOpenings = openingsChanged &&
                    ((openingOwners != null && openingOwners.Count > 0) ||
                     (deletedDoors != null && deletedDoors.Count > 0) ||
                     (deletedWindows != null && deletedWindows.Count > 0));
                bool hasWalls = wallsRemoved && deletedWalls != null && deletedWalls.Count > 0;
                if (hasStairs || hasFrames || hasSlabs || hasOpenings || hasWalls)
                {
                    // The chain runs stairs, frames, slabs, walls, openings in that order. Once ok
                    // is false the later steps are skipped, and an exception counts as a failure.
                    bool ok = true;
                    if (hasStairs)
                    {
                        try { ok = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryRemoveStairs(deletedStairs); }
                        catch { ok = false; }
                        stairsIncremental = ok;
                    }

                    if (ok && hasFrames)
                    {
                        try { ok = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryRemoveFrames(deletedFrames); }
                        catch { ok = false; }
                        framesIncremental = ok;
                    }

                    if (ok && hasSlabs)
                    {
                        try { ok = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryRemoveSlabs(deletedSlabs); }
                        catch { ok = false; }
                        slabsIncremental = ok;
                        // Deleting a type 2 slab still requires a full rebuild of shell surfaces
                        // and building lists, even on the incremental path.
                        if (ok && slabType2Deleted)
                        {
                            // Each of these two calls swallows its own exceptions, and neither
                            // affects ok.
                            try { AmsDraw.MakeAllSurfaceShells(); } catch { }
                            try { RenderForm.InvalidateAllOpenBuildingLists(); } catch { }
                        }
                    }

                    if (ok && hasWalls)
                    {
                        // Receives the door and window indices recorded before wall removal,
                        // together with survivingWallOwners as remapped against the sorted deleted
                        // walls.
                        try { ok = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryRemoveArchWalls(deletedWalls, wallDoors, wallWindows, survivingWallOwners); }
                        catch { ok = false; }
                        wallsIncremental = ok;
                    }

                    if (ok && hasOpenings)
                    {
                        try { ok = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.TryRemoveOpenings(deletedDoors, deletedWindows, openingOwners); }
                        catch { ok = false; }
                        openingsIncremental = ok;
                    }

                    // If any incremental step fails, every incremental flag is cleared, so the
                    // full rebuild path below handles all kinds together.
                    if (!ok)
                    {
                        stairsIncremental = false;
                        framesIncremental = false;
                        slabsIncremental = false;
                        openingsIncremental = false;
                        wallsIncremental = false;
                    }
                }
            }

            // Arch wall surfaces are rebuilt whenever openings or walls changed and were not
            // handled incrementally.
            if (openingsChanged && !openingsIncremental && !wallsIncremental)
            {
                // When openingsChanged and wallsRemoved are both set and neither was handled
                // incrementally, MakeAllSurfaceArchWalls runs from this block and again from the
                // next.
                try { AmsDraw.MakeAllSurfaceArchWalls(); } catch { }
            }

            if (wallsRemoved && !wallsIncremental)
            {
                try { AmsDraw.MakeAllSurfaceArchWalls(); } catch { }
            }

            // Every flag is cleared on failure, so anyIncremental is true only when the whole
            // attempted chain succeeded.
            bool anyIncremental = stairsIncremental || framesIncremental || slabsIncremental || openingsIncremental || wallsIncremental;
            // When stairs were removed without incremental success, points are recomputed for
            // every remaining stair and all stair surfaces are rebuilt at once.
            if (deletedStairs != null && deletedStairs.Count > 0 && !stairsIncremental)
            {
                try
                {
                    for (index = 1; index <= Stair.Number; index++)
                        AmsDraw.CalculatStairPoints(index);
                    AmsDraw.MakeAllSurfaceStairs();
                }
                catch { }
            }

            // Soup mode is read once and then drives both the refresh choice and the deferred
            // rebuild flags.
            bool useSoup = MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.FramesAndSlabsUseSoup;
            if (structureChanged == 1)
            {
                // Locks interaction when no incremental path succeeded, until the full rebuild
                // finishes.
                if (!anyIncremental)
                {
                    // If interaction is locked here, the final block of this method sees the lock
                    // and does not take it again.
                    MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.LockInteractionUntilRebuild();
                }

                structuralisdeleted = 1;
                // UpdateGroups runs before persistence, so the snapshots taken in
                // PrepareModelForPersistenceKeepingAssignments capture the compacted group ids.
                Form1Modules.UpdateGroups();
                Form1Modules.PrepareModelForPersistenceKeepingAssignments();
                // Resets the undo-type combo box to its first entry before the selected list is
                // refilled.
                F.UndoTypeCmb.SelectedIndex = 0;
                F.FillSellectedList();
                this.F.HideArchOpeningOffsetEditor();
                if (anyIncremental)
                {
                    // In soup mode, frame and slab changes are refreshed through the soup cache.
                    // Without soup, they count as incremental mesh edits. If neither flag is set,
                    // an incremental refresh still runs.
                    bool incrementalRefresh = stairsIncremental || wallsIncremental || openingsIncremental ||
                                              (!useSoup && (framesIncremental || slabsIncremental));
                    // Examples: in soup mode with only frames incremental, incrementalRefresh is
                    // false and soupRefresh is true, so only the soup refresh runs. Without soup,
                    // the same case gives incrementalRefresh true and soupRefresh false, so only
                    // the incremental refresh runs.
                    bool soupRefresh = useSoup &&
                                       (framesIncremental || slabsIncremental || wallsIncremental || openingsIncremental ||
                                        framesDeleted == 1 || shellsDeleted == 1);
                    try
                    {
                        if (incrementalRefresh)
                            RenderForm.RefreshAllOpenAfterIncrementalMeshEdit();
                        if (soupRefresh)
                            RenderForm.RefreshAllOpenAfterSoupStructuralEdit();
                        else if (!incrementalRefresh)
                            RenderForm.RefreshAllOpenAfterIncrementalMeshEdit();
                    }
                    catch
                    {
                    }

                    try
                    {
                        // Defer the remaining surface rebuilds and the redraw to the UI message loop.
                        MainForm mfForDel = F;
                        bool deferStairs = stairsIncremental;
                        bool deferFrames = false;
                        bool deferSlabs = false;
                        // In soup mode deferFrames and deferSlabs stay false, so frame and shell
                        // surfaces are not rebuilt in the deferred step.
                        if (!useSoup)
                        {
                            deferFrames = framesIncremental;
                            deferSlabs = slabsIncremental;
                        }
                        bool deferOpenings = openingsIncremental;
                        bool deferWalls = wallsIncremental;
                        // When only walls or openings changed, the 3D render is skipped because
                        // the incremental mesh already covers it.
                        bool archSurfaceOnly = (deferOpenings || deferWalls) && !deferStairs && !framesIncremental && !slabsIncremental;
                        // BeginInvoke only queues the work. The rest of DeleteMembers, including
                        // the plan and elevation temp files and the final refresh check, runs
                        // before the deferred rebuild and render.
                        mfForDel.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                // If the form has been disposed by the time the queued work runs,
                                // nothing is rebuilt or rendered.
                                if (mfForDel.IsDisposed)
                                    return;
                                if (deferStairs)
                                {
                                    for (int stair = 1; stair <= Stair.Number; stair++)
                                        AmsDraw.CalculatStairPoints(stair);
                                    AmsDraw.MakeAllSurfaceStairs();
                                }
                                if (deferFrames)
                                    AmsDraw.MakeAllSurfaceFrames();
                                if (deferSlabs)
                                    AmsDraw.MakeAllSurfaceShells();
                                if (deferOpenings || deferWalls)
                                    AmsDraw.MakeAllSurfaceArchWalls();
                                // Here temp files are written with false, after the surface
                                // rebuilds. The full path below passes true.
                                mfForDel.MakeTempFiles(false);
                                RedrawSoupIfDisplayCacheStale();
                                DROWcls dROWclsForDel = new DROWcls();
                                dROWclsForDel.Render2d();
                                if (!archSurfaceOnly)
                                    dROWclsForDel.Render3d();
                                dROWclsForDel.Renderelev();
                            }
                            catch { }
                        }));
                    }
                    catch
                    {
                        // Runs the same work synchronously if BeginInvoke throws.
                        try
                        {
                            // The synchronous copy renders through drow instead of a new DROWcls,
                            // and reuses index as the stair counter.
                            if (stairsIncremental)
                            {
                                for (index = 1; index <= Stair.Number; index++)
                                    AmsDraw.CalculatStairPoints(index);
                                AmsDraw.MakeAllSurfaceStairs();
                            }
                            if (!useSoup && framesIncremental)
                            {
                                AmsDraw.MakeAllSurfaceFrames();
                            }
                            if (!useSoup && slabsIncremental)
                            {
                                AmsDraw.MakeAllSurfaceShells();
                            }
                            if (openingsIncremental || wallsIncremental)
                                AmsDraw.MakeAllSurfaceArchWalls();
                            F.MakeTempFiles(false);
                            RedrawSoupIfDisplayCacheStale();
                            drow.Render2d();
                            // This 3D test differs from archSurfaceOnly because slabsIncremental
                            // forces the render. Trace: walls alone make the test false, so
                            // Render3d is skipped. Walls plus slabs make it true through the slab
                            // term.
                            if (!((openingsIncremental || wallsIncremental) && !stairsIncremental && !framesIncremental) || slabsIncremental)
                                drow.Render3d();
                            drow.Renderelev();
                        }
                        catch { }
                    }
                }
                else
                {
                    // Full path: frame and shell surfaces are rebuilt only for the kinds that lost
                    // elements. Temp files are then written with true and all three views are
                    // rendered.
                    if (framesDeleted == 1)
                    {
                        try { AmsDraw.MakeAllSurfaceFrames(); } catch { }
                    }

                    if (shellsDeleted == 1)
                    {
                        try { AmsDraw.MakeAllSurfaceShells(); } catch { }
                    }

                    F.MakeTempFiles(true);
                    drow.Render2d();
                    drow.Render3d();
                    drow.Renderelev();
                }
            }
            else
            {
                // Without a structural change, only the affected 2D views are rendered; the 3D
                // view is not redrawn.
                if (planGraphicsDeleted == 1)
                    drow.Render2d();
                if (elevGraphicsDeleted == 1)
                    drow.Renderelev();
            }

            // Arch temp files and ID values are refreshed even when only reinforcement was
            // removed, because reinforcement removal also sets planGraphicsDeleted.
            if (planGraphicsDeleted == 1)
            {
                F.MakeTempFilesArch(true);
                F.SetIDValues();
            }

            if (elevGraphicsDeleted == 1)
            {
                F.MakeTempFilesArchE(true);
                F.SetIDValuesE();
            }

            if (planGraphicsDeleted == 1 || elevGraphicsDeleted == 1)
            {
                try
                {
                    MainForm panelTarget = F;
                    // The panel is shown only when the form exists and is not disposed. Any
                    // exception is swallowed.
                    if (panelTarget != null && !panelTarget.IsDisposed)
                        panelTarget.ShowGraphicPropertyPanelIfSelection();
                }
                catch { }
            }

            // Any non-incremental change locks interaction, if it is not already locked, and
            // refreshes every open view from the model.
            if ((structureChanged == 1 || planGraphicsDeleted == 1 || elevGraphicsDeleted == 1) && !anyIncremental)
            {
                // The check skips a second lock when the structural branch above already took one.
                if (!MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.IsInteractionLocked)
                    MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.LockInteractionUntilRebuild();
                try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
            }
        }

        /// <summary>
        /// Deletes shells whose selection value is 3, rebuilds the shell mesh, removes unconnected
        /// joints, then compacts groups and redraws. Nothing happens while the structure is
        /// blocked.
        /// </summary>
        public void DeleteShells()
        {
            DROWcls drow = new DROWcls();
            int deleted = 0;
            int pass = 0;
            int index = 1;
            int resume = 1;
            // Only StructureIsBlocked gates this method. IfAnalysis is not checked, unlike in
            // DeleteMembers.
            if (Myglobals.StructureIsBlocked == 0)
            {
                int shellCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
                int meshChanged = 0;
                pass = 0;
                index = 1;
                resume = 1;
                bool restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= shellCount; index++)
                    {
                        // The selection value 3 alone decides removal. There is no test of 3D
                        // view, type or visibility.
                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(index) == 3)
                        {
                            deleted = 1;
                            resume = index;
                            meshChanged = 1;
                            MIBEZO.Core.Model.StructuralModelMutationService.RemoveShell(index);
                            if (pass < shellCount + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                // After the mesh is recomputed for every remaining shell, all shell surfaces are
                // rebuilt at once.
                if (meshChanged == 1)
                {
                    JointMesh.Number = 0;
                    ShellMesh.Number = 0;
                    for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); i++)
                    {
                        AmsDraw.CalculatePropertiesShell(i);
                        drow.CalculateShellMeshLines(i, 1);
                        drow.CalculateMeshJoints(i);
                    }

                    AmsDraw.MakeAllSurfaceShells();
                }

                if (deleted == 1)
                {
                    MIBEZO.Core.Model.StructuralModelMutationService.RemoveUnconnectedJoints();
                }
            }

            // The flags are cleared even when the structure is blocked, so they report no change
            // for this call.
            Form1Modules.structuralisdeleted = 0;
            Form1Modules.arcisdeleted1 = 0;
            Form1Modules.arcisdeleted2 = 0;
            if (deleted != 1)
            {
                return;
            }

            Form1Modules.structuralisdeleted = 1;
            // The tail matches the full path of DeleteMembers: groups are compacted, the model is
            // re-persisted, temp files are written, all views are rendered and the selected list
            // is refilled.
            Form1Modules.UpdateGroups();
            Form1Modules.PrepareModelForPersistenceKeepingAssignments();
            F.MakeTempFiles(true);
            drow.Render2d();
            drow.Render3d();
            drow.Renderelev();
            F.UndoTypeCmb.SelectedIndex = 0;
            F.FillSellectedList();
        }

        /// <summary>
        /// Deletes frames whose selection value is 3, detaching their Jaez and Aamood links inline,
        /// then removes unconnected joints and redraws.
        /// </summary>
        public void DeleteBeams0()
        {
            DROWcls drow = new DROWcls();
            int deleted = 0;
            int frameCount = 0;
            int pass = 0;
            int index = 1;
            int resume = 1;
            int framesDeleted = 0;
            if (Myglobals.StructureIsBlocked == 0)
            {
                frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                bool restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= frameCount; index++)
                    {
                        // Frames qualify by the same type and visibility rule as in DeleteMembers,
                        // but with selection value 3 instead of 1.
                        if (((Myglobals.NotInVeiwBeam == 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(index) == 1) || (Myglobals.NotInVeiwColumn == 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(index) == 2) || (Myglobals.NotInVeiwBrace == 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(index) == 3)) && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(index) == 3 && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(index) == 0)
                        {
                            deleted = 1;
                            framesDeleted = 1;
                            resume = index;
                            int jaezIndex = 0;
                            // The Jaez and Aamood detachment below repeats
                            // DetachFrameFromJaezAamood inline, step for step.
                            for (int i = 1; i <= Jaez.Number; i++)
                            {
                                // Frames are matched to a Jaez entry by name. Every frame carrying
                                // that name is cleared before the entry is removed.
                                if (this.F.JaezElement[i].Name == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInJaez(index))
                                {
                                    jaezIndex = i;
                                    break;
                                }
                            }

                            if (jaezIndex != 0)
                            {
                                string name = this.F.JaezElement[jaezIndex].Name;
                                for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); j++)
                                {
                                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInJaez(j) == name)
                                    {
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameInJaez(j, "");
                                    }
                                }

                                // Example: with Jaez.Number at 4 and a match at 2, the count
                                // becomes 3, entries 3 and 4 move to 2 and 3, and the store is
                                // trimmed to 3 entries.
                                Jaez.Number--;
                                for (int k = jaezIndex; k <= Jaez.Number; k++)
                                {
                                    this.F.JaezElement[k] = this.F.JaezElement[k + 1];
                                }

                                MIBEZO.Core.Model.JaezAamoodStoreAccess.TrimJaezesToCount(Jaez.Number);
                            }

                            int aamoodIndex = 0;
                            for (int l = 1; l <= Aamood.Number; l++)
                            {
                                if (this.F.AamoodElement[l].Name == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInAamood(index))
                                {
                                    aamoodIndex = l;
                                    break;
                                }
                            }

                            if (aamoodIndex != 0)
                            {
                                // Every span beam of the Aamood loses its Aamood name. The
                                // SpanBeams values are used as frame indices.
                                for (int m = 1; m <= this.F.AamoodElement[aamoodIndex].SpanNumber; m++)
                                {
                                    for (int n = 1; n <= this.F.AamoodElement[aamoodIndex].SpanBeamsNumber[m]; n++)
                                    {
                                        int spanBeam = this.F.AamoodElement[aamoodIndex].SpanBeams[m, n];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameInAamood(spanBeam, "");
                                    }
                                }

                                Aamood.Number--;
                                for (int k = aamoodIndex; k <= Aamood.Number; k++)
                                {
                                    this.F.AamoodElement[k] = this.F.AamoodElement[k + 1];
                                }

                                MIBEZO.Core.Model.JaezAamoodStoreAccess.TrimAamoodsToCount(Aamood.Number);
                            }

                            // RemoveFrame runs only after both detach steps, because they read
                            // this frame's names by index.
                            MIBEZO.Core.Model.StructuralModelMutationService.RemoveFrame(index);
                            if (pass < frameCount + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                // Frame surfaces are rebuilt once after the loop. This method does no JointSEC
                // compaction, connection rebuild or group compaction.
                if (framesDeleted == 1)
                {
                    AmsDraw.MakeAllSurfaceFrames();
                }

                if (deleted == 1)
                {
                    MIBEZO.Core.Model.StructuralModelMutationService.RemoveUnconnectedJoints();
                }
            }

            Form1Modules.structuralisdeleted = 0;
            Form1Modules.arcisdeleted1 = 0;
            Form1Modules.arcisdeleted2 = 0;
            if (deleted != 1)
            {
                return;
            }

            Form1Modules.structuralisdeleted = 1;
            Form1Modules.PrepareModelForPersistenceKeepingAssignments();
            F.MakeTempFiles(true);
            drow.Render2d();
            drow.Render3d();
            drow.Renderelev();
            F.UndoTypeCmb.SelectedIndex = 0;
            F.FillSellectedList();
        }

        /// <summary>
        /// Same frame-selection rule as DeleteBeams0, with JointSEC compaction, joint-connection
        /// rebuild and group compaction added.
        /// </summary>
        public void DeleteBeams()
        {
            DROWcls drow = new DROWcls();
            int deleted = 0;
            int frameCount = 0;
            int pass = 0;
            int index = 1;
            int resume = 1;
            int framesDeleted = 0;
            if (Myglobals.StructureIsBlocked == 0)
            {
                frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                bool restart = true;
                while (restart)
                {
                    restart = false;
                    pass++;
                    for (index = resume; index <= frameCount; index++)
                    {
                        if (((Myglobals.NotInVeiwBeam == 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(index) == 1) || (Myglobals.NotInVeiwColumn == 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(index) == 2) || (Myglobals.NotInVeiwBrace == 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(index) == 3)) && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(index) == 3 && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(index) == 0)
                        {
                            deleted = 1;
                            framesDeleted = 1;
                            resume = index;
                            // Uses the shared helper for the steps that DeleteBeams0 writes
                            // inline.
                            DetachFrameFromJaezAamood(index);
                            MIBEZO.Core.Model.StructuralModelMutationService.RemoveFrame(index);
                            if (pass < frameCount + 1)
                            {
                                restart = true;
                                break;
                            }
                        }
                    }
                }

                if (framesDeleted == 1)
                {
                    // Same JointSEC compaction as in DeleteMembers. Here the frame surfaces are
                    // rebuilt before the connection rebuild.
                    int kept = 0;
                    for (int i = 1; i <= JointSEC.Number; i++)
                    {
                        if (JointSEC.Frame[i] != 0)
                        {
                            kept++;
                            JointSEC.Frame[kept] = JointSEC.Frame[i];
                            JointSEC.XReal[kept] = JointSEC.XReal[i];
                            JointSEC.YReal[kept] = JointSEC.YReal[i];
                            JointSEC.ZReal[kept] = JointSEC.ZReal[i];
                        }
                    }

                    JointSEC.Number = kept;
                    AmsDraw.MakeAllSurfaceFrames();
                    Form1Modules.GetJointsConnectionsFrames();
                }

                if (deleted == 1)
                {
                    MIBEZO.Core.Model.StructuralModelMutationService.RemoveUnconnectedJoints();
                }
            }

            Form1Modules.structuralisdeleted = 0;
            Form1Modules.arcisdeleted1 = 0;
            Form1Modules.arcisdeleted2 = 0;
            if (deleted != 1)
            {
                return;
            }

            Form1Modules.structuralisdeleted = 1;
            Form1Modules.UpdateGroups();
            Form1Modules.PrepareModelForPersistenceKeepingAssignments();
            F.MakeTempFiles(true);
            drow.Render2d();
            drow.Render3d();
            drow.Renderelev();
            F.UndoTypeCmb.SelectedIndex = 0;
            F.FillSellectedList();
        }

        /// <summary>
        /// Unlinks frame i from its Jaez and Aamood. Each is found by name, cleared on every member
        /// frame, removed from the form array by shifting down, and trimmed in the store. If no
        /// Jaez or Aamood matches, nothing changes.
        /// </summary>
        private void DetachFrameFromJaezAamood(int i)
        {
            int jaezIndex = 0;
            for (int j = 1; j <= Jaez.Number; j++)
            {
                // Takes the first Jaez whose Name equals the frame's Jaez name. Any later entry
                // with the same name stays in place.
                if (this.F.JaezElement[j].Name == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInJaez(i))
                {
                    jaezIndex = j;
                    break;
                }
            }

            if (jaezIndex != 0)
            {
                string name = this.F.JaezElement[jaezIndex].Name;
                // Scans every frame, frame i included, so every frame sharing the name loses it
                // before the entry is removed.
                for (int k = 1; k <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); k++)
                {
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInJaez(k) == name)
                    {
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameInJaez(k, "");
                    }
                }

                // The count is decremented before the shift, so the loop copies up to the new
                // count while reading the old last slot. TrimJaezesToCount then receives the new
                // count.
                Jaez.Number--;
                for (int l = jaezIndex; l <= Jaez.Number; l++)
                {
                    this.F.JaezElement[l] = this.F.JaezElement[l + 1];
                }

                MIBEZO.Core.Model.JaezAamoodStoreAccess.TrimJaezesToCount(Jaez.Number);
            }

            int aamoodIndex = 0;
            for (int m = 1; m <= Aamood.Number; m++)
            {
                // As for Jaez, the first Aamood with a matching Name is taken.
                if (this.F.AamoodElement[m].Name == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInAamood(i))
                {
                    aamoodIndex = m;
                    break;
                }
            }

            if (aamoodIndex != 0)
            {
                // Iterates spans 1 to SpanNumber and beams 1 to SpanBeamsNumber of each span, and
                // treats every SpanBeams value as a frame index.
                for (int n = 1; n <= this.F.AamoodElement[aamoodIndex].SpanNumber; n++)
                {
                    for (int beam = 1; beam <= this.F.AamoodElement[aamoodIndex].SpanBeamsNumber[n]; beam++)
                    {
                        int spanBeam = this.F.AamoodElement[aamoodIndex].SpanBeams[n, beam];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameInAamood(spanBeam, "");
                    }
                }

                Aamood.Number--;
                for (int k = aamoodIndex; k <= Aamood.Number; k++)
                {
                    this.F.AamoodElement[k] = this.F.AamoodElement[k + 1];
                }

                MIBEZO.Core.Model.JaezAamoodStoreAccess.TrimAamoodsToCount(Aamood.Number);
            }
        }

        /// <summary>
        /// Optimized API path: delete multiple frames in one batch with one mesh invalidation.
        /// Sorts indices descending so removals don't shift remaining indices.
        /// </summary>
        internal void ApiDeleteFrames(List<int> frames)
        {
            // A null or empty list returns before any flag or state changes.
            if (frames == null || frames.Count == 0) return;
            // Sort descending so removals don't shift earlier indices
            var sorted = new List<int>(frames);
            // Example: [3, 7, 3, 12] with 10 frames sorts to [12, 7, 3, 3]. 12 is out of range and
            // skipped, 7 and 3 are removed, and the second 3 is skipped as a duplicate.
            sorted.Sort();
            sorted.Reverse();
            // Starting at int.MaxValue means the first index is never treated as a duplicate.
            // Indices skipped as out of range do not update it.
            int lastRemoved = int.MaxValue;
            foreach (int fi in sorted)
            {
                // Duplicates and indices outside 1 to the frame count are skipped. The count is
                // re-read each time, because it shrinks after each removal.
                if (fi == lastRemoved || fi < 1 || fi > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount()) continue;
                lastRemoved = fi;
                // Working from the highest index down keeps the indices still to be processed
                // pointing at the same frames as in the caller's list.
                DetachFrameFromJaezAamood(fi);
                MIBEZO.Core.Model.StructuralModelMutationService.RemoveFrame(fi);
            }
            // Rebuild joint arrays ONCE for the batch
            int kept = 0;
            // JointSEC is compacted once for the whole batch, even when every index was skipped.
            for (int i = 1; i <= JointSEC.Number; i++)
            {
                if (JointSEC.Frame[i] != 0)
                {
                    kept++;
                    JointSEC.Frame[kept] = JointSEC.Frame[i];
                    JointSEC.XReal[kept] = JointSEC.XReal[i];
                    JointSEC.YReal[kept] = JointSEC.YReal[i];
                    JointSEC.ZReal[kept] = JointSEC.ZReal[i];
                }
            }
            JointSEC.Number = kept;
            // Surfaces, frame connections and unconnected-joint removal run in that order, once
            // per call.
            AmsDraw.MakeAllSurfaceFrames();
            Form1Modules.GetJointsConnectionsFrames();
            MIBEZO.Core.Model.StructuralModelMutationService.RemoveUnconnectedJoints();
            // No rendering or temp-file writing happens here. The flags are set and groups
            // compacted before the model is re-persisted.
            Form1Modules.structuralisdeleted = 1;
            Form1Modules.arcisdeleted1 = 0;
            Form1Modules.arcisdeleted2 = 0;
            Form1Modules.UpdateGroups();
            Form1Modules.PrepareModelForPersistenceKeepingAssignments();
        }

        internal static void ApiDeleteFreeJoint(int jointIndex)
        {
            // Compacts the joint arrays at jointIndex, then re-persists while keeping the
            // remaining assignments.
            MIBEZO.Core.Model.LegacyModelBridge.CompactJointAt(jointIndex);
            Form1Modules.PrepareModelForPersistenceKeepingAssignments();
        }

        /// <summary>
        /// Copies the element held in the temporary point buffer (Myglobals.PointZTemp and related
        /// buffers) to every other storey. hala selects the adder: 0 adds shells, 1 adds arch
        /// walls, 2 adds stairs. Each copy overwrites PointZTemp, so after this call the buffer
        /// holds the Z values of the last copy, not the drawn ones.
        /// </summary>
        public void CreateShellInAllStory(int hala, bool rebuildArchWallSurfaces = true)
        {
            // Adds one storey entry above the top storey, with the same height as the top storey,
            // so height and level lookups at index storyCount + 1 stay in range.
            Myglobals.StoryHight[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryHeight(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers());
            // The extra level is the top level plus the top height. For example, a top level of
            // 12.0 with a height of 3.0 gives 15.0.
            Myglobals.StoryLevel[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers()) + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryHeight(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers());
            // storyContain is the first storey, from 0 upward, whose level exactly equals the Z of
            // any point. It stays -1 when no point lies on a storey level.
            int storyContain = -1;
            // Matching uses exact double equality over levels 0 to storyCount. Example: levels 0,
            // 3 and 6 with points at Z 3, 3 and 5 give storyContain 1.
            for (int i4SC = 0; i4SC <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() && storyContain == -1; i4SC++)
            {
                for (int i = 1; i <= Myglobals.PointNumbersTemp; i++)
                {
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i4SC) == Myglobals.PointZTemp[i])
                    {
                        storyContain = i4SC;
                        break;
                    }
                }
            }

            // x keeps the drawn Z values, 1-based like PointZTemp. Every copy is computed from x,
            // so copies never build on earlier copies.
            double[] x = new double[Myglobals.PointNumbersTemp + 1];
            // x[0] stays at 0 and is never read.
            for (int l = 1; l <= Myglobals.PointNumbersTemp; l++)
                x[l] = Myglobals.PointZTemp[l];

            if (storyContain != -1)
            {
                // crossed is set when any point lies above the matched level, meaning the element
                // rises from that level rather than lying flat on it.
                bool crossed = false;
                // Example: with storyContain 1 at level 3 and points at 3, 3 and 5, the point at 5
                // sets crossed. Points at 3, 3 and 2.8 leave it false.
                for (int j = 1; j <= Myglobals.PointNumbersTemp; j++)
                {
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(storyContain) < Myglobals.PointZTemp[j] && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(storyContain) != Myglobals.PointZTemp[j])
                    {
                        crossed = true;
                        break;
                    }
                }

                if (crossed)
                {
                    // Covers storeys 0 to storyCount - 1 and pairs storey i with the height at i +
                    // 1. The source storey is skipped so the drawn element is not added twice.
                    for (int i3 = 0; i3 < MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i3++)
                    {
                        if (i3 == storyContain)
                            continue;
                        // Each pass overwrites PointZTemp from x before calling the adder, so the
                        // adder reads the Z values for this target storey only.
                        for (int k = 1; k <= Myglobals.PointNumbersTemp; k++)
                        {
                            // Scales the height above the source level by the ratio of storey
                            // heights, rounded to 3 decimals. For example, with a source level of
                            // 0, a source height of 3, a target level of 6 and a target height of
                            // 4, a point at Z 3 becomes 6 + 3 * 4/3 = 10.
                            Myglobals.PointZTemp[k] = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i3) + (x[k] - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(storyContain)) * (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryHeight(i3 + 1) / MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryHeight(storyContain + 1)), 3);
                        }

                        // A value of hala other than 0, 1 or 2 adds nothing, though PointZTemp is
                        // still overwritten for each target storey.
                        if (hala == 0)
                            AmsDraw.addshells(0, 0, 0, Myglobals.RotateAngelDrawS);
                        if (hala == 1)
                            AmsDraw.addArchWall(0, rebuildArchWallSurfaces);
                        if (hala == 2)
                        {
                            // Uses the parameters of the highest-numbered stair. Each added stair
                            // reuses the same values.
                            int section_s = F.StairElement[Stair.Number].Section;
                            // Section, width, steps and heights are read again from
                            // StairElement[Stair.Number] for each target storey.
                            double width_s = F.StairElement[Stair.Number].Width;
                            int steps_s = F.StairElement[Stair.Number].StepsNumber;
                            double stepHeight_s = F.StairElement[Stair.Number].StepHeight;
                            double stepWidth_s = F.StairElement[Stair.Number].StepWidth;
                            double height_s = F.StairElement[Stair.Number].Height;
                            AmsDraw.addStair(0, section_s, width_s, height_s, steps_s, stepHeight_s, stepWidth_s);
                        }
                    }
                }
                else
                {
                    // Flat case: the loop covers storeys 1 to storyCount and pairs storey m with
                    // its own height, unlike the crossed case.
                    for (int m = 1; m <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); m++)
                    {
                        // In this branch storey 0 is never a target, and the source storey is
                        // skipped.
                        if (m == storyContain)
                            continue;
                        for (int n = 1; n <= Myglobals.PointNumbersTemp; n++)
                        {
                            // When the source is storey 0, the reference height is the target's
                            // own, so the ratio is 1 and the copy becomes a pure offset. For
                            // example, a point at Z 0.2 on level 0 copied to level 6 becomes 6.2.
                            double heightRef_n = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryHeight(storyContain);
                            if (storyContain == 0)
                                heightRef_n = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryHeight(m);
                            // Example with a source that is not storey 0: source storey 1 at level
                            // 3 with height 3, target storey 2 at level 6 with height 4. A point
                            // at 2.7 becomes 6 + (-0.3) * 4/3 = 5.6.
                            Myglobals.PointZTemp[n] = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(m) + (x[n] - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(storyContain)) * (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryHeight(m) / heightRef_n), 3);
                        }

                        if (hala == 0)
                            AmsDraw.addshells(0, 0, 0, Myglobals.RotateAngelDrawS);
                        if (hala == 1)
                            AmsDraw.addArchWall(0, rebuildArchWallSurfaces);
                        if (hala == 2)
                        {
                            int section_s = F.StairElement[Stair.Number].Section;
                            double width_s = F.StairElement[Stair.Number].Width;
                            int steps_s = F.StairElement[Stair.Number].StepsNumber;
                            double stepHeight_s = F.StairElement[Stair.Number].StepHeight;
                            double stepWidth_s = F.StairElement[Stair.Number].StepWidth;
                            double height_s = F.StairElement[Stair.Number].Height;
                            AmsDraw.addStair(0, section_s, width_s, height_s, steps_s, stepHeight_s, stepWidth_s);
                        }
                    }
                }
            }
            else
            {
                // No point lies on a storey level. The source storey becomes the first storey
                // whose level band, from its level up to the next level, contains some point. If
                // none does, storey 0 is used.
                F.SelectedStorytodrowallstory = 0;
                // storyFound stops the outer loop as soon as the first band holding a point is
                // found.
                bool storyFound = false;
                for (int i2 = 0; i2 < MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() && !storyFound; i2++)
                {
                    for (int j2 = 1; j2 <= Myglobals.PointNumbersTemp; j2++)
                    {
                        // Example: levels 0, 3 and 6 with a point at 4.5 select storey 1, since 3
                        // <= 4.5 < 6. The top storey's band is never tested, because i2 stays
                        // below storyCount.
                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i2) <= Myglobals.PointZTemp[j2] && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i2 + 1) > Myglobals.PointZTemp[j2])
                        {
                            F.SelectedStorytodrowallstory = i2;
                            storyFound = true;
                            break;
                        }
                    }
                }

                // Here copies keep the source offset with no height scaling. Storey k gets
                // level(k) + (z - source level).
                for (int k2 = 0; k2 <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); k2++)
                {
                    // outOfRange is decided separately for each target storey. Only storey 0 and
                    // the top storey can be skipped by this test.
                    bool outOfRange = false;
                    for (int l2 = 1; l2 <= Myglobals.PointNumbersTemp; l2++)
                    {
                        double levelDelta = x[l2] - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(F.SelectedStorytodrowallstory);
                        // On the top storey, a copy whose points would rise above the top level is
                        // skipped.
                        if (k2 == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k2) + levelDelta > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers()))
                        {
                            outOfRange = true;
                            break;
                        }
                        // On storey 0, a copy whose points would fall below 0 is skipped. For
                        // example, with a source level of 3 and a point at 2.5, the offset is
                        // -0.5, so copying to level 0 gives -0.5 and that copy is skipped.
                        if (k2 == 0 && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k2) + levelDelta < 0.0)
                        {
                            outOfRange = true;
                            break;
                        }
                    }

                    if (outOfRange)
                        continue;

                    // The source storey is not copied. Every other storey that passes the range
                    // test gets exactly one copy.
                    if (k2 != F.SelectedStorytodrowallstory)
                    {
                        for (int m2 = 1; m2 <= Myglobals.PointNumbersTemp; m2++)
                        {
                            double levelDelta = x[m2] - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(F.SelectedStorytodrowallstory);
                            // Not rounded, unlike the two level-matched branches.
                            Myglobals.PointZTemp[m2] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k2) + levelDelta;
                        }

                        if (hala == 0)
                            AmsDraw.addshells(0, 0, 0, Myglobals.RotateAngelDrawS);
                        if (hala == 1)
                            AmsDraw.addArchWall(0, rebuildArchWallSurfaces);
                        if (hala == 2)
                        {
                            int section = F.StairElement[Stair.Number].Section;
                            double width = F.StairElement[Stair.Number].Width;
                            int steps = F.StairElement[Stair.Number].StepsNumber;
                            double stepHeight = F.StairElement[Stair.Number].StepHeight;
                            double stepWidth = F.StairElement[Stair.Number].StepWidth;
                            double height = F.StairElement[Stair.Number].Height;
                            AmsDraw.addStair(0, section, width, height, steps, stepHeight, stepWidth);
                        }
                    }
                }
            }
        }
    }
}
