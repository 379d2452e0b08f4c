/*
 * Keeps the scheme list in step with three other stores: the live drawing slots on the main form,
 * the in-memory GraphicDocument, and one .arch cache file per plan storey or elevation. Type 1
 * schemes belong to a plan storey, matched by level Z. Type 2 schemes belong to an elevation
 * number. Changing storey or elevation captures the live slots, writes them to the cache and the
 * style-0 scheme, and empties the slots. It then restores the target from GraphicDocument, the
 * cache or the scheme file, and rebuilds the undo files. All instances share the static
 * loaded-storey, loaded-elevation, selection and undo flags.
 */
using MIBEZO.Core.Model;
using MIBEZO.Classes.ViewHosting;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Apart from F, instances hold no data of their own; all shared state is static. The static
    /// helpers create a throwaway ForSchemes only to reach the instance methods that go through the
    /// main form.
    /// </summary>
    class ForSchemes
    {
        /// <summary>
        /// A 1-based index into the Schemes arrays for the plan scheme treated as current; 0 means
        /// none. DeleteSchemes shifts it down when a lower slot is removed, and the switch methods
        /// set it to the storey's style-0 scheme.
        /// </summary>
        public static int selectedSchemPlane = 0;
        /// <summary>
        /// The elevation counterpart of selectedSchemPlane: a 1-based Schemes index of a type 2
        /// scheme, or 0. It is kept in step in the same places as the plan index.
        /// </summary>
        public static int selectedSchemElev = 0;
        /// <summary>Model story whose plan is live in Line/CircleObject arrays (0 = unknown).</summary>
        public static int LoadedPlanArchStory = 0;
        /// <summary>When true, OpenArch/OpenArchE rebuild live arrays without replacing arch .tmprecord undo slots.</summary>
        public static bool SuppressArchUndoTemp = false;
        /// <summary>When true, SwitchPlanArchToStory keeps the arch undo stack on a storey change (background round trips).</summary>
        private static bool KeepPlanUndoOnSwitch = false;
        /// <summary>
        /// Tolerance for treating two storey levels as equal, inclusive. For example, 3.0 and
        /// 3.0008 match, but 3.0 and 3.002 do not. FindStyle0SchemeIndexForElev reuses it against
        /// whole elevation numbers, where it acts as an exact match.
        /// </summary>
        private const double StoryZTol = 0.001;
        /// <summary>
        /// The elevation number whose objects currently sit in the E-suffixed live arrays; 0 when
        /// none is loaded. The elevation switch, flush and reconcile paths read it the way the plan
        /// code reads LoadedPlanArchStory.
        /// </summary>
        public static int LoadedElevArchN = 0;

        /// <summary>
        /// Storeys that EnsurePlanStoryCapturedInDocument has already tried to load in the
        /// background. HashSet.Add returning false stops a storey that stays empty from being
        /// round-tripped again on every call. ClearPlanWarmAttempts empties it.
        /// </summary>
        private static readonly HashSet<int> PlanWarmAttempted = new HashSet<int>();

        /// <summary>
        /// Holds whatever MainForm.TryGetMainForm returned when this instance was built. The save,
        /// open and empty methods cast it to MainForm, so they need that call to have returned the
        /// main form.
        /// </summary>
        private Form F = MainForm.TryGetMainForm();

        // -------------------------------------------------- Delete Schemes
        public void DeleteSchemes(int i)
        {
            // Schemes slots are 1-based and valid from 1 to Schemes.Number; any other index
            // returns without changing anything.
            if (i < 1 || i > Schemes.Number) return;

            // The type, location and style of slot i are read before the shift below overwrites
            // that slot. The later clean-up steps all work from these copies.
            int type = Schemes.Type[i];
            double zorZ = Schemes.ZorLevelValue[i];
            int style = Schemes.Style[i];
            // True when the scheme being deleted is the one selected for its own type. This is one
            // of the conditions that forces the storey or elevation graphics to be cleared further
            // down.
            bool wasSelected = (selectedSchemPlane == i && type == 1) ||
                               (selectedSchemElev == i && type == 2);

            // Selection indexes above the removed slot move down by one to follow the shift. For
            // example, with slot 3 deleted, a selection of 5 becomes 4. A selection equal to the
            // removed slot is reset to 0 only when the removed scheme has the matching type.
            if (selectedSchemPlane > i) selectedSchemPlane -= 1;
            else if (selectedSchemPlane == i && type == 1) selectedSchemPlane = 0;
            if (selectedSchemElev > i) selectedSchemElev -= 1;
            else if (selectedSchemElev == i && type == 2) selectedSchemElev = 0;

            // Both files recorded for the slot are removed before the arrays shift, because
            // afterwards slot i holds the next scheme's paths.
            string stalarxiono = Schemes.Direction[i];
            string alllarxio = Schemes.DirectionReal[i];
            TryDeleteFile(stalarxiono);
            TryDeleteFile(alllarxio);

            // The count is taken before Number is lowered, so the loop can read slot j + 1 up to
            // the old last slot.
            int count = Schemes.Number;
            // Shifts every later slot down by one. For example, with count 4 and i = 2, slot 2
            // takes slot 3 and slot 3 takes slot 4; slot 4 is then blanked and Number becomes 3.
            for (int j = i; j < count; j++)
            {
                Schemes.Direction[j] = Schemes.Direction[(j + 1)];
                Schemes.DirectionReal[j] = Schemes.DirectionReal[(j + 1)];
                Schemes.Name[j] = Schemes.Name[(j + 1)];
                Schemes.Style[j] = Schemes.Style[(j + 1)];
                Schemes.Type[j] = Schemes.Type[(j + 1)];
                Schemes.ZorLevelValue[j] = Schemes.ZorLevelValue[(j + 1)];
            }

            // The old last slot now duplicates the one before it, so it is reset to empty values
            // before the count is lowered.
            Schemes.Direction[count] = "";
            Schemes.DirectionReal[count] = "";
            Schemes.Name[count] = "";
            Schemes.Style[count] = 0;
            Schemes.Type[count] = 0;
            Schemes.ZorLevelValue[count] = 0;
            Schemes.Number = count - 1;

            // In this file, style 0 marks the scheme that stores a storey's or elevation's own
            // graphics; PersistCurrentPlanArch and PersistCurrentElevArch look it up. When that
            // scheme is deleted, the first remaining scheme of the same type at the same place
            // takes over the role.
            if (style == 0)
                PromoteFirstSchemeToStyle0(type, zorZ);

            // The remaining number of schemes at the same place decides, together with the
            // selection and style, whether the graphics there must be dropped.
            int countAt = CountSchemesAt(type, zorZ);
            // The graphics are cleared when the deleted scheme was selected, was style 0, or was
            // the last one at that place. For example, take plan schemes 1 (style 0) and 2 (style
            // 1), both at Z 3.0. Deleting unselected scheme 2 clears nothing. Deleting scheme 1
            // promotes the former scheme 2 and clears and reloads the storey.
            bool structuralClear = (wasSelected || style == 0) || countAt == 0;

            // Plan schemes store a level Z, used as is. Elevation schemes store the elevation
            // number as a double, rounded here to the integer key that the elevation helpers use.
            if (type == 1 && structuralClear) ClearPlanGraphicsForSchemeZ(zorZ);
            else if (type == 2 && structuralClear) ClearElevGraphicsForSchemeElevN((int)Math.Round(zorZ));

            // Counts the surviving schemes of each type. Zero plan or zero elevation schemes means
            // that whole side is reset, not just one storey or elevation.
            int archPlanScheme = 0;
            int archElevScheme = 0;
            for (int p = 1; p <= Schemes.Number; p++)
            {
                if (Schemes.Type[p] == 1) archPlanScheme++;
                if (Schemes.Type[p] == 2) archElevScheme++;
            }

            // The last plan scheme is gone, so the live plan, every stored plan storey and the
            // background warm-up record are wiped, and the loaded storey is reset to 0. Each
            // render sits in its own try, so a failing 2D render does not stop the 3D render.
            if (archPlanScheme == 0 && type == 1)
            {
                SetEmptyArch();
                GraphicDocument.ClearAllPlanStories();
                try { ClearPlanWarmAttempts(); } catch { }
                selectedSchemPlane = 0;
                LoadedPlanArchStory = 0;
                try { new DROWcls().Render2d(); } catch { }
                try { new DROWcls().Render3d(); } catch { }
            }
            // The same full reset for elevations when no type 2 scheme remains: live slots, stored
            // elevations, selection and loaded elevation are cleared, then the elevation and 3D
            // views are redrawn.
            if (archElevScheme == 0 && type == 2)
            {
                SetEmptyArchE();
                GraphicDocument.ClearAllElevs();
                selectedSchemElev = 0;
                LoadedElevArchN = 0;
                try { new DROWcls().Renderelev(); } catch { }
                try { new DROWcls().Render3d(); } catch { }
            }
        }

        private static void TryDeleteFile(string path)
        {
            // Blank paths and missing files are skipped, and any IO exception is swallowed. A
            // scheme whose file cannot be removed is still dropped from the list.
            try { if (!string.IsNullOrWhiteSpace(path) && File.Exists(path)) File.Delete(path); }
            catch { }
        }

        private static int CountSchemesAt(int type, double zor)
        {
            // Counts schemes of the given type at one place. Plan schemes compare Z within
            // StoryZTol; elevation schemes compare rounded integers, so stored values 2.4 and 2.0
            // both count for elevation 2.
            int n = 0;
            for (int j = 1; j <= Schemes.Number; j++)
            {
                if (Schemes.Type[j] != type) continue;
                if (type == 1 ? SameStoryZ(Schemes.ZorLevelValue[j], zor)
                              : ((int)Math.Round(Schemes.ZorLevelValue[j]) == (int)Math.Round(zor)))
                    n++;
            }
            return n;
        }

        private static void PromoteFirstSchemeToStyle0(int type, double zor)
        {
            // Scans in index order and gives style 0 to the first scheme of the type at the same
            // place, then stops. If there is no such scheme, nothing changes, and that place has
            // no style-0 scheme.
            for (int j = 1; j <= Schemes.Number; j++)
            {
                if (Schemes.Type[j] != type) continue;
                bool match = type == 1
                    ? SameStoryZ(Schemes.ZorLevelValue[j], zor)
                    : ((int)Math.Round(Schemes.ZorLevelValue[j]) == (int)Math.Round(zor));
                if (!match) continue;
                Schemes.Style[j] = 0;
                return;
            }
        }

        private static int ResolveStoryIndexFromZ(double z)
        {
            // Maps a level Z to a storey index. Slot 0 of levelValue is skipped, and the first
            // storey within tolerance wins. The result is 0 when the levels are not loaded or
            // nothing matches.
            if (DROWcls.levelValue == null) return 0;
            for (int s = 1; s < DROWcls.levelValue.Length; s++)
            {
                if (SameStoryZ(DROWcls.levelValue[s], z)) return s;
            }
            return 0;
        }

        private void ClearPlanGraphicsForSchemeZ(double zor)
        {
            // Finds the storey that owns the deleted scheme's Z. The two fallbacks accept the
            // selected or the loaded storey only when that storey's own level matches zor within
            // tolerance. If no storey is found, nothing is cleared.
            int story = ResolveStoryIndexFromZ(zor);
            if (story < 1 && Myglobals.SelectedStory > 0 && DROWcls.levelValue != null &&
                Myglobals.SelectedStory < DROWcls.levelValue.Length &&
                SameStoryZ(DROWcls.levelValue[Myglobals.SelectedStory], zor))
            {
                story = Myglobals.SelectedStory;
            }
            if (story < 1 && LoadedPlanArchStory > 0 && DROWcls.levelValue != null &&
                LoadedPlanArchStory < DROWcls.levelValue.Length &&
                SameStoryZ(DROWcls.levelValue[LoadedPlanArchStory], zor))
            {
                story = LoadedPlanArchStory;
            }
            if (story < 1) return;

            try
            {
                // The storey's cache file is deleted so a later switch cannot bring back the
                // removed graphics from disk. A failed delete is ignored.
                string cache = PlanArchCachePath(story);
                if (File.Exists(cache)) File.Delete(cache);
            }
            catch { }

            // Drops the storey from GraphicDocument, which the switch code checks first when it
            // restores a storey.
            GraphicDocument.RemovePlanStory(story);

            // The live slots are touched only when they hold this storey: it is the loaded or
            // selected storey, or the loaded storey sits at the same level. Otherwise, removing
            // the cache and the document entry is enough.
            bool liveMatchesDeletedStory = LoadedPlanArchStory == story ||
                Myglobals.SelectedStory == story ||
                (LoadedPlanArchStory > 0 && DROWcls.levelValue != null &&
                 LoadedPlanArchStory < DROWcls.levelValue.Length &&
                 SameStoryZ(DROWcls.levelValue[LoadedPlanArchStory], zor));
            if (!liveMatchesDeletedStory) return;

            // Empties the live slots but keeps the storey marked as loaded. The storey is then
            // refilled from the style-0 scheme that may have been promoted during the deletion,
            // but only if that scheme's file exists.
            SetEmptyArch();
            LoadedPlanArchStory = story;
            selectedSchemPlane = 0;
            int target = FindStyle0SchemeIndexForStory(story);
            if (target > 0 && !string.IsNullOrWhiteSpace(Schemes.Direction[target]) &&
                File.Exists(Schemes.Direction[target]))
            {
                // OpenArch with hala 1 creates fresh objects for every slot it reads. Unless
                // SuppressArchUndoTemp is set, it also rebuilds the plan undo files around the
                // newly loaded content.
                OpenArch(1, Schemes.Direction[target]);
                selectedSchemPlane = target;
                GraphicDocument.CapturePlanFromLive(story);
            }
            else
            {
                // Even with nothing reloaded, the now-empty live state is captured.
                // GraphicDocument then reflects the cleared storey rather than having no entry for
                // it.
                GraphicDocument.CapturePlanFromLive(story);
            }

            try
            {
                new DROWcls().Render2d();
                new DROWcls().Render3d();
            }
            catch { }
        }

        private void ClearElevGraphicsForSchemeElevN(int elevN)
        {
            // Elevation counterpart of ClearPlanGraphicsForSchemeZ. The elevation number is the
            // key directly, so no level lookup is needed, and values below 1 are ignored.
            if (elevN < 1) return;

            try
            {
                string cache = ElevArchCachePath(elevN);
                if (File.Exists(cache)) File.Delete(cache);
            }
            catch { }

            GraphicDocument.RemoveElev(elevN);

            // The live elevation slots are rebuilt only when they hold this elevation, either as
            // loaded or as selected in the UI.
            bool live = LoadedElevArchN == elevN || Myglobals.SelectedelevN == elevN;
            if (!live) return;

            SetEmptyArchE();
            LoadedElevArchN = elevN;
            selectedSchemElev = 0;
            // Reloads from a surviving style-0 elevation scheme when its file exists. Either way,
            // the result is captured back into GraphicDocument before the views are redrawn.
            int target = FindStyle0SchemeIndexForElev(elevN);
            if (target > 0 && !string.IsNullOrWhiteSpace(Schemes.Direction[target]) &&
                File.Exists(Schemes.Direction[target]))
            {
                OpenArchE(1, Schemes.Direction[target]);
                selectedSchemElev = target;
                GraphicDocument.CaptureElevFromLive(elevN);
            }
            else
            {
                GraphicDocument.CaptureElevFromLive(elevN);
            }

            try
            {
                new DROWcls().Renderelev();
                new DROWcls().Render3d();
            }
            catch { }
        }

        // -------------------------------------------------- On Form 1 Plan
        public void OnForm1Plan(int hala)
        {
            // The destination is always the storey selected in the UI. The live content is filed
            // under hala unless a storey is already marked as loaded, which takes precedence.
            // userNavigation true makes the switch run even when the target is already loaded.
            int targetStory = Myglobals.SelectedStory;
            int saveStory = hala;
            if (LoadedPlanArchStory > 0) saveStory = LoadedPlanArchStory;
            SwitchPlanArchToStory(targetStory, saveStory, userNavigation: true);
        }

        public static void EnsurePlanArchLoadedForSelectedStory()
        {
            // Loads the selected storey into the live slots when it is in range. Because
            // userNavigation is false, the call does nothing when that storey is already loaded. A
            // null save target makes the switch file the live content under the loaded storey.
            int target = Myglobals.SelectedStory;
            if (target < 1) return;
            if (DROWcls.levelValue == null || target >= DROWcls.levelValue.Length) return;
            SwitchPlanArchToStory(target, null, userNavigation: false);
        }

        public static void ClearPlanWarmAttempts()
        {
            // Forgets which storeys were warmed, so EnsurePlanStoryCapturedInDocument may
            // round-trip them again.
            PlanWarmAttempted.Clear();
        }

        /// <summary>
        /// Clears Schemes, live graphic slots, GraphicDocument and the
        /// plan/elevation arch cache files.
        /// </summary>
        public static void DiscardTransientGraphicSession()
        {
            // Resets the whole graphic session in memory. Only the object counters are zeroed; the
            // object arrays on the main form are left as they are and get overwritten by the next
            // load. A null application-data path makes the cache folders relative paths.
            GraphicDocument.ClearAll();
            LoadedPlanArchStory = 0;
            LoadedElevArchN = 0;
            selectedSchemPlane = 0;
            selectedSchemElev = 0;
            ClearPlanWarmAttempts();
            try { Schemes.Number = 0; } catch { }
            Myglobals.LineObjectNumber = 0;
            Myglobals.CircleObjectNumber = 0;
            Myglobals.ArchObjectNumber = 0;
            Myglobals.EllipseObjectNumber = 0;
            Myglobals.ArchEllipseObjectNumber = 0;
            Myglobals.TextObjectNumber = 0;
            Myglobals.DimensionObjectNumber = 0;
            Myglobals.RegionObjectNumber = 0;
            Myglobals.LineObjectNumberE = 0;
            Myglobals.CircleObjectNumberE = 0;
            Myglobals.ArchObjectNumberE = 0;
            Myglobals.EllipseObjectNumberE = 0;
            Myglobals.ArchEllipseObjectNumberE = 0;
            Myglobals.TextObjectNumberE = 0;
            Myglobals.DimensionObjectNumberE = 0;
            Myglobals.RegionObjectNumberE = 0;
            PolyLineObject.Number = 0;
            PolyLineObjectE.Number = 0;
            BlockObject.Number = 0;
            try { PlanViewportCache.Clear(); } catch { }
            try { ElevViewportCache.Clear(); } catch { }
            // Only the .arch files inside the two cache folders are removed; the folders
            // themselves stay.
            DeleteArchCacheFiles(Path.Combine(Myglobals.theApplicationData ?? "", "TempFiles", "PlanStoryArch"));
            DeleteArchCacheFiles(Path.Combine(Myglobals.theApplicationData ?? "", "TempFiles", "ElevArch"));
        }

        private static void DeleteArchCacheFiles(string dir)
        {
            // Deletes the *.arch files at the top level of dir. Each delete has its own try, so
            // one locked file does not stop the rest. A missing or empty dir does nothing.
            try
            {
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return;
                foreach (string f in Directory.GetFiles(dir, "*.arch"))
                {
                    try { File.Delete(f); }
                    catch { }
                }
            }
            catch { }
        }

        public static void EnsurePlanStoryCapturedInDocument(int story)
        {
            // Makes sure GraphicDocument holds content for a storey without leaving the user's
            // storey. If the storey is live, it is captured straight from the slots. Otherwise it
            // is loaded at most once per session in the background and captured, and the previous
            // storey is put back.
            if (story < 1) return;
            if (DROWcls.levelValue == null || story >= DROWcls.levelValue.Length) return;
            if (LoadedPlanArchStory == story)
            {
                if (!GraphicDocument.PlanStoryHasContent(story))
                {
                    try { GraphicDocument.CapturePlanFromLive(story); } catch { }
                }
                return;
            }
            // Storeys that already have content need no work. PlanWarmAttempted.Add returns false
            // for a storey tried before, which skips it.
            if (GraphicDocument.PlanStoryHasContent(story)) return;
            if (!PlanWarmAttempted.Add(story)) return;

            // Automatic rendering is suppressed for the round trip so the temporary storey is not
            // drawn. The previous value is restored in finally.
            bool prevRender = DocumentViewService.SuppressAutoRender;
            DocumentViewService.SuppressAutoRender = true;
            // The storey to return to: the loaded one, or the UI selection if nothing is loaded.
            int liveStory = LoadedPlanArchStory > 0 ? LoadedPlanArchStory : Myglobals.SelectedStory;
            bool prevKeepUndo = KeepPlanUndoOnSwitch;
            // When a storey is loaded, KeepPlanUndoOnSwitch makes both switches of the round trip
            // keep its undo files. The previous flag value is put back in finally.
            KeepPlanUndoOnSwitch = LoadedPlanArchStory > 0;
            try
            {
                // An entry with no content is removed before the switch. The switch tries
                // GraphicDocument first and uses the cache file or the style-0 scheme only when
                // that restore returns false.
                if (GraphicDocument.HasPlanStory(story) &&
                    !GraphicDocument.PlanStoryHasContent(story))
                {
                    GraphicDocument.RemovePlanStory(story);
                }
                // Loads the wanted storey and files the departing live content under liveStory,
                // then captures the loaded result into GraphicDocument.
                SwitchPlanArchToStory(story, liveStory > 0 ? liveStory : null, userNavigation: false);
                GraphicDocument.CapturePlanFromLive(story);
            }
            catch { }
            finally
            {
                // Runs even after an exception: if the live slots no longer hold liveStory, it
                // switches back. The warmed storey is given as the save target, so its live
                // content is persisted under its own number.
                if (liveStory > 0 && LoadedPlanArchStory != liveStory)
                {
                    try { SwitchPlanArchToStory(liveStory, story, userNavigation: false); }
                    catch { }
                }
                DocumentViewService.SuppressAutoRender = prevRender;
                KeepPlanUndoOnSwitch = prevKeepUndo;
            }
        }

        public static void SwitchPlanArchToStory(int targetStory, int? saveAsStory, bool userNavigation)
        {
            // Targets outside 1 to levelValue.Length - 1 are ignored. A background request for the
            // storey already loaded returns at once; user navigation reloads even the same storey.
            if (targetStory < 1) return;
            if (DROWcls.levelValue == null || targetStory >= DROWcls.levelValue.Length) return;
            if (!userNavigation && LoadedPlanArchStory == targetStory) return;

            int previousLive = LoadedPlanArchStory;
            var fs = new ForSchemes();

            // Chooses the storey that owns the departing live content: saveAsStory, else the
            // loaded storey. If that is out of range, it is inferred from the Z of the first live
            // element. For example, with nothing loaded, a first line at Z1Real 3.0 and
            // levelValue[2] = 3.0, save becomes 2.
            int save = saveAsStory ?? LoadedPlanArchStory;
            if (save < 1 || save >= DROWcls.levelValue.Length)
            {
                save = ResolveStoryIndexFromCurrentArchElements();
                if (save < 1) save = LoadedPlanArchStory > 0 ? LoadedPlanArchStory : targetStory;
            }

            // The departing content is handled only when there is a change of storey or a user
            // navigation. A background reload of the same storey skips this block.
            if ((save != targetStory || LoadedPlanArchStory != targetStory) || userNavigation)
            {
                // The loaded storey wins over save as the owner of the live slots, because the
                // slots are known to hold it.
                int departStory = LoadedPlanArchStory > 0 ? LoadedPlanArchStory : save;
                // Saves the departing storey: sheet viewport snapshots, a capture into
                // GraphicDocument, then the cache file and the style-0 scheme. This happens only
                // when the storey differs from the target and a storey is loaded or live elements
                // exist. Sheet snapshots must be taken before SetEmptyArch below erases the slots.
                if (departStory > 0 && departStory != targetStory &&
                    (LoadedPlanArchStory > 0 || fs.thereIsArchElements() == 1))
                {
                    try
                    {
                        SheetViewportPlanSnap.CaptureAllForLiveStory(departStory);
                    }
                    catch { }
                    GraphicDocument.CapturePlanFromLive(departStory);
                    try { PersistCurrentPlanArch(fs, departStory, userNavigation); }
                    catch { }
                }
                else if (save > 0 && save != targetStory &&
                         (LoadedPlanArchStory > 0 || fs.thereIsArchElements() == 1))
                {
                    // Reached when the loaded storey is the target but save names a different
                    // storey. The live content is filed under save instead. Unlike the branch
                    // above, an exception from PersistCurrentPlanArch here reaches the caller.
                    try
                    {
                        SheetViewportPlanSnap.CaptureAllForLiveStory(save);
                    }
                    catch { }
                    GraphicDocument.CapturePlanFromLive(save);
                    PersistCurrentPlanArch(fs, save, userNavigation);
                }
                // With no storey marked as loaded (as after File > Open), live elements that belong
                // to the target itself are kept for the restore below.
                else if (LoadedPlanArchStory < 1 && fs.thereIsArchElements() == 1)
                    GraphicDocument.CapturePlanFromLive(targetStory);
            }

            // Emptying the live slots has to follow the captures above; otherwise the departing
            // storey's content would be lost.
            fs.SetEmptyArch();
            selectedSchemPlane = 0;

            // OpenArch calls made during the restore must not rebuild the undo files, so the flag
            // is raised here. It is restored in finally even if loading fails, and the undo stack
            // is handled once at the end.
            bool prevTempLocal = SuppressArchUndoTemp;
            SuppressArchUndoTemp = true;
            try
            {
                // Restore order is GraphicDocument first, then the storey's cache file, then its
                // style-0 scheme file. After a cache or scheme load, the result is captured so the
                // next visit is served from memory. Persisting with userNavigation false never
                // deletes the scheme when the storey is empty.
                if (GraphicDocument.TryRestorePlanToLive(targetStory))
                {
                    try { PersistCurrentPlanArch(fs, targetStory, userNavigation: false); }
                    catch { }
                }
                else
                {
                    if (!TryLoadPlanArchCache(fs, targetStory))
                        TryLoadPlanArchStyle0Scheme(fs, targetStory);
                    GraphicDocument.CapturePlanFromLive(targetStory);
                    try { PersistCurrentPlanArch(fs, targetStory, userNavigation: false); }
                    catch { }
                }
            }
            finally
            {
                SuppressArchUndoTemp = prevTempLocal;
            }

            // The storey becomes the loaded one only after the restore. The selection points at
            // its style-0 scheme, or 0 when there is none.
            LoadedPlanArchStory = targetStory;
            selectedSchemPlane = FindStyle0SchemeIndexForStory(targetStory);
            try
            {
                // Refreshes the form's ID values for the newly filled slots; failures and a
                // missing form are ignored.
                MainForm f = MainForm.TryGetMainForm();
                f?.SetIDValues();
            }
            catch { }
            // Picking geometry is rebuilt from the current camera so hit-testing matches the
            // objects now in the slots.
            try { DocumentViewService.RebuildPlanPickGeometryFromLiveCamera(); }
            catch { }
            // Undo history is reset and the sheet geometry cache invalidated only on a real storey
            // change. Reloading the same storey, or a background round trip, keeps its undo history.
            if (previousLive != targetStory)
            {
                // A background round trip sets KeepPlanUndoOnSwitch, so it does not reset the undo
                // files.
                if (!KeepPlanUndoOnSwitch) ResetPlanArchUndoStackForLoadedStory();
                try { SheetViewGeomCache.InvalidateModel(); } catch { }
            }
        }

        public static void SyncLoadedPlanArchCacheAfterMutation(bool persistToDisk = true)
        {
            // Call after editing the live plan. It copies the loaded storey into GraphicDocument
            // and, unless persistToDisk is false, rewrites its cache file and style-0 scheme.
            // Nothing happens when no valid storey is loaded.
            if (LoadedPlanArchStory < 1) return;
            if (DROWcls.levelValue == null || LoadedPlanArchStory >= DROWcls.levelValue.Length) return;
            GraphicDocument.CapturePlanFromLive(LoadedPlanArchStory);
            if (persistToDisk)
                PersistCurrentPlanArch(new ForSchemes(), LoadedPlanArchStory, userNavigation: false);
        }

        private static void ResetPlanArchUndoStackForLoadedStory()
        {
            // Rebuilds the plan undo files for the newly loaded storey. The existing temp files 1
            // to TempFileArch are deleted, the counters reset, and MakeTempFilesArch(true) runs
            // with IWasLoaded at 0. IWasLoaded is then restored, and a previous 0 becomes 1.
            MainForm fm = MainForm.TryGetMainForm();
            if (fm == null) return;
            try
            {
                for (int t = 1; t <= Myglobals.TempFileArch; t++)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(Myglobals.TempFileNameArch[t]) &&
                            File.Exists(Myglobals.TempFileNameArch[t]))
                            File.Delete(Myglobals.TempFileNameArch[t]);
                    }
                    catch { }
                }
            }
            catch { }
            int wasLoaded = fm.IWasLoaded;
            fm.IWasLoaded = 0;
            Myglobals.TempFileArch = 0;
            Myglobals.TempSelectedFileArch = 0;
            try { fm.MakeTempFilesArch(true); }
            catch { }
            fm.IWasLoaded = wasLoaded != 0 ? wasLoaded : 1;
        }

        private static string PlanArchCacheDirectory()
        {
            // The folder is created on each call if missing; creation errors are swallowed and the
            // path is returned anyway.
            string dir = Path.Combine(Myglobals.theApplicationData ?? "", "TempFiles", "PlanStoryArch");
            try { Directory.CreateDirectory(dir); } catch { }
            return dir;
        }

        private static string PlanArchCachePath(int story)
        {
            // One cache file per storey index. Storey 3, for example, maps to story_3.arch in the
            // PlanStoryArch folder.
            return Path.Combine(PlanArchCacheDirectory(), "story_" + story + ".arch");
        }

        /// <summary>
        /// Inclusive comparison within StoryZTol, used for every plan storey match in this class.
        /// </summary>
        private static bool SameStoryZ(double a, double b) => Math.Abs(a - b) <= StoryZTol;

        /// <summary>
        /// Public access to the style-0 lookup for a plan storey; 0 means none.
        /// </summary>
        public static int FindStyle0SchemeForStory(int story) => FindStyle0SchemeIndexForStory(story);

        /// <summary>
        /// Public access to the style-0 lookup for an elevation number; 0 means none.
        /// </summary>
        public static int FindStyle0SchemeForElev(int elevN) => FindStyle0SchemeIndexForElev(elevN);

        /// <summary>
        /// Exposes the storey tolerance test so other code matches levels the same way.
        /// </summary>
        public static bool IsSameStoryZ(double a, double b) => SameStoryZ(a, b);

        private static int FindStyle0SchemeIndexForStory(int story)
        {
            // Returns the first type 1 scheme with style 0 whose Z matches the storey's level.
            // Later matches in index order are never returned. An out-of-range storey or unloaded
            // levels give 0.
            if (story < 1 || DROWcls.levelValue == null || story >= DROWcls.levelValue.Length)
                return 0;
            double z = DROWcls.levelValue[story];
            for (int s = 1; s <= Schemes.Number; s++)
            {
                if (Schemes.Type[s] == 1 && Schemes.Style[s] == 0 &&
                    SameStoryZ(Schemes.ZorLevelValue[s], z))
                    return s;
            }
            return 0;
        }

        private static void PersistCurrentPlanArch(ForSchemes fs, int story, bool userNavigation)
        {
            // Writes the live plan slots for a storey to disk. The cache file is written first,
            // even when empty, so it then holds zero counts. What happens to the style-0 scheme
            // depends on whether live elements exist and whether the call comes from user
            // navigation.
            if (story < 1 || DROWcls.levelValue == null || story >= DROWcls.levelValue.Length) return;

            string cachePath = PlanArchCachePath(story);
            try { fs.SaveArch(0, cachePath); } catch { }

            double z = DROWcls.levelValue[story];
            int existing = FindStyle0SchemeIndexForStory(story);
            bool hasContent = fs.thereIsArchElements() == 1;

            // With content, the existing style-0 scheme file is overwritten in place, or a new
            // style-0 scheme is appended at the storey's Z. The selection is looked up again
            // because an append creates a new index.
            if (hasContent)
            {
                try
                {
                    if (existing > 0)
                        fs.SaveScheme(1, z, Style: 0, ADD: existing);
                    else
                        fs.SaveScheme(1, z, Style: 0, ADD: 0);
                }
                catch { }
                selectedSchemPlane = FindStyle0SchemeIndexForStory(story);
            }
            else if (userNavigation)
            {
                // On user navigation away from an empty storey, its style-0 scheme and cache file
                // are removed. DeleteSchemes then runs its own clean-up, which for a style-0
                // scheme removes the storey from GraphicDocument.
                if (existing > 0)
                {
                    try { fs.DeleteSchemes(existing); }
                    catch { }
                    selectedSchemPlane = 0;
                }
                try { if (File.Exists(cachePath)) File.Delete(cachePath); }
                catch { }
            }
            else
            {
                // On a background save of an empty storey, an existing style-0 scheme is kept but
                // its file is rewritten with the empty content. No new scheme is added.
                if (existing > 0)
                {
                    try { fs.SaveScheme(1, z, Style: 0, ADD: existing); }
                    catch { }
                }
            }
        }

        private static bool TryLoadPlanArchCache(ForSchemes fs, int story)
        {
            // Returns false when the storey has no cache file or when OpenArch throws. Any
            // exception while reading is swallowed here.
            string path = PlanArchCachePath(story);
            if (!File.Exists(path)) return false;
            try
            {
                fs.OpenArch(1, path);
                return true;
            }
            catch { return false; }
        }

        private static bool TryLoadPlanArchStyle0Scheme(ForSchemes fs, int story)
        {
            // Loads the storey's style-0 scheme file and selects that scheme. It returns false
            // when there is no such scheme, its path is empty, or reading throws; a missing file
            // surfaces as that exception.
            int idx = FindStyle0SchemeIndexForStory(story);
            if (idx < 1) return false;
            string path = Schemes.Direction[idx];
            if (string.IsNullOrEmpty(path)) return false;
            try
            {
                fs.OpenArch(1, path);
                selectedSchemPlane = idx;
                return true;
            }
            catch { return false; }
        }

        private static int ResolveStoryIndexFromCurrentArchElements()
        {
            // Infers the storey of the live plan objects from one Z value. It takes the first
            // object of the first non-empty kind, in the order lines, texts, circles, dimensions,
            // arcs, ellipses, regions, and matches its Z to a level. Polylines, blocks and arc
            // ellipses are not consulted.
            if (DROWcls.levelValue == null || DROWcls.levelValue.Length < 2) return 0;
            double zHit = double.NaN;
            try
            {
                MainForm f = MainForm.TryGetMainForm();
                if (f == null) return 0;
                if (Myglobals.LineObjectNumber > 0) zHit = f.LineObject[1].Z1Real;
                else if (Myglobals.TextObjectNumber > 0) zHit = f.TextObject[1].ZReal;
                else if (Myglobals.CircleObjectNumber > 0) zHit = f.CircleObject[1].ZReal;
                else if (Myglobals.DimensionObjectNumber > 0) zHit = f.DimensionObject[1].Z1Real[1];
                else if (Myglobals.ArchObjectNumber > 0) zHit = f.ArchObject[1].ZReal;
                else if (Myglobals.EllipseObjectNumber > 0) zHit = f.EllipseObject[1].ZReal;
                else if (Myglobals.RegionObjectNumber > 0) zHit = f.RegionObject[1].ZReal[1];
                else return 0;
            }
            catch { return 0; }
            if (double.IsNaN(zHit)) return 0;
            for (int i = 1; i < DROWcls.levelValue.Length; i++)
            {
                if (SameStoryZ(DROWcls.levelValue[i], zHit)) return i;
            }
            return 0;
        }

        public void OnForm1Elev(int hala)
        {
            // Elevation switch driven by the UI. hala, when in range, is looked up in elevGridLine
            // to get the number to save under; a loaded elevation overrides it. The target is the
            // UI selection.
            int targetElevN = Myglobals.SelectedelevN;
            int saveElevN = 0;
            if (hala >= 1 && hala <= Myglobals.elevNumbers)
                saveElevN = Myglobals.elevGridLine[hala];
            if (LoadedElevArchN > 0)
                saveElevN = LoadedElevArchN;
            SwitchElevArchToElevN(targetElevN, saveElevN, userNavigation: true);
        }

        public static void EnsureElevArchLoadedForSelectedElev()
        {
            // Loads the selected elevation unless it is already loaded; no upper bound is checked
            // here.
            int target = Myglobals.SelectedelevN;
            if (target < 1) return;
            SwitchElevArchToElevN(target, null, userNavigation: false);
        }

        public static void SwitchElevArchToElevN(int targetElevN, int? saveAsElevN, bool userNavigation)
        {
            // Elevation version of SwitchPlanArchToStory with the same restore order. It has no
            // range check against levels and takes no sheet viewport snapshots. The departing
            // content is filed under save only when an elevation is loaded or live elevation
            // elements exist.
            if (targetElevN < 1) return;
            if (!userNavigation && LoadedElevArchN == targetElevN) return;

            int previousLive = LoadedElevArchN;
            var fs = new ForSchemes();

            // The owner of the departing content: saveAsElevN, else the loaded elevation, else the
            // AtElevation of the first live line, text or circle. When none of these gives a
            // number, the loaded elevation or the target is used.
            int save = saveAsElevN ?? LoadedElevArchN;
            if (save < 1)
            {
                save = ResolveElevNFromCurrentArchElements();
                if (save < 1) save = LoadedElevArchN > 0 ? LoadedElevArchN : targetElevN;
            }

            if ((save != targetElevN || LoadedElevArchN != targetElevN) || userNavigation)
            {
                if (LoadedElevArchN > 0 || fs.thereIsArchElementsE() == 1)
                {
                    if (save > 0) GraphicDocument.CaptureElevFromLive(save);
                    PersistCurrentElevArch(fs, save, userNavigation);
                }
            }

            // Empties the elevation slots only after the departing content has been captured and
            // persisted.
            fs.SetEmptyArchE();
            selectedSchemElev = 0;

            bool prevTempLocal = SuppressArchUndoTemp;
            SuppressArchUndoTemp = true;
            try
            {
                // Restores from GraphicDocument if possible, otherwise from the cache file or the
                // style-0 scheme. Undo rebuilding inside OpenArchE is suppressed, and the result
                // is captured and persisted.
                if (GraphicDocument.TryRestoreElevToLive(targetElevN))
                {
                    try { PersistCurrentElevArch(fs, targetElevN, userNavigation: false); }
                    catch { }
                }
                else
                {
                    if (!TryLoadElevArchCache(fs, targetElevN))
                        TryLoadElevArchStyle0Scheme(fs, targetElevN);
                    GraphicDocument.CaptureElevFromLive(targetElevN);
                    try { PersistCurrentElevArch(fs, targetElevN, userNavigation: false); }
                    catch { }
                }
            }
            finally
            {
                SuppressArchUndoTemp = prevTempLocal;
            }

            LoadedElevArchN = targetElevN;
            selectedSchemElev = FindStyle0SchemeIndexForElev(targetElevN);
            // Runs on the freshly loaded elevation slots before IDs and pick geometry are
            // refreshed.
            GraphicStore.NormalizeLiveElevAtElevation(targetElevN);
            try
            {
                MainForm f = MainForm.TryGetMainForm();
                f?.SetIDValuesE();
            }
            catch { }
            try { DocumentViewService.RebuildElevPickGeometryFromLiveCamera(); }
            catch { }
            // Unlike the plan switch, there is no keep-undo flag here: any real change of
            // elevation rebuilds the elevation undo files.
            if (previousLive != targetElevN)
                ResetElevArchUndoStackForLoadedElev();
        }

        public static void SyncLoadedElevArchCacheAfterMutation(bool persistToDisk = true)
        {
            // After editing the live elevation, copies it into GraphicDocument and, unless told
            // not to, rewrites its cache file and style-0 scheme.
            if (LoadedElevArchN < 1) return;
            GraphicDocument.CaptureElevFromLive(LoadedElevArchN);
            if (persistToDisk)
                PersistCurrentElevArch(new ForSchemes(), LoadedElevArchN, userNavigation: false);
        }

        public static void ReconcileOrphanGraphicsIntoSchemes()
        {
            // Each half runs in its own try, so a failure on the plan side does not skip the
            // elevation side.
            try { ReconcileOrphanPlanSchemes(); }
            catch { }
            try { ReconcileOrphanElevSchemes(); }
            catch { }
        }

        private static void ReconcileOrphanPlanSchemes()
        {
            // Gives a style-0 scheme to every storey that has graphics in GraphicDocument or a
            // cache file but no scheme. Each such storey is loaded through the switch, which
            // persists it and adds the scheme. Storeys that turn out empty are discarded. The
            // user's storey is restored at the end.
            if (DROWcls.levelValue == null || DROWcls.levelValue.Length < 2) return;
            var fs = new ForSchemes();

            // The live storey is handled first, straight from the slots, since they hold its
            // newest content.
            if (LoadedPlanArchStory > 0 && fs.thereIsArchElements() == 1 &&
                FindStyle0SchemeIndexForStory(LoadedPlanArchStory) < 1)
            {
                PersistCurrentPlanArch(fs, LoadedPlanArchStory, userNavigation: false);
            }

            // A storey counts as an orphan when it has no style-0 scheme yet still has content in
            // memory or a cache file on disk.
            var orphans = new List<int>();
            for (int story = 1; story < DROWcls.levelValue.Length; story++)
            {
                if (FindStyle0SchemeIndexForStory(story) > 0) continue;
                bool native = GraphicDocument.PlanStoryHasContent(story);
                bool disk = false;
                try { disk = File.Exists(PlanArchCachePath(story)); }
                catch { }
                if (native || disk) orphans.Add(story);
            }
            if (orphans.Count == 0) return;

            // The storey to end on: the loaded one, else the UI selection, else the first orphan.
            int returnStory = LoadedPlanArchStory > 0 ? LoadedPlanArchStory
                : Myglobals.SelectedStory > 0 ? Myglobals.SelectedStory : orphans[0];

            foreach (int story in orphans)
            {
                // The loaded storey is not switched to. It is persisted from the slots if it has
                // elements, or discarded if it is empty and still has no scheme.
                if (story == LoadedPlanArchStory)
                {
                    if (fs.thereIsArchElements() == 1 && FindStyle0SchemeIndexForStory(story) < 1)
                        PersistCurrentPlanArch(fs, story, userNavigation: false);
                    else if (fs.thereIsArchElements() == 0 && FindStyle0SchemeIndexForStory(story) < 1)
                        DiscardEmptyPlanOrphan(story);
                    continue;
                }

                // The switch files the departing content under the loaded storey and persists the
                // orphan, adding its style-0 scheme when it has elements. An orphan that loads
                // empty and still has no scheme is discarded.
                SwitchPlanArchToStory(story, LoadedPlanArchStory > 0 ? LoadedPlanArchStory : returnStory,
                    userNavigation: false);
                if (fs.thereIsArchElements() == 0 && FindStyle0SchemeIndexForStory(story) < 1)
                    DiscardEmptyPlanOrphan(story);
            }

            // Goes back to the storey the user had, filing the last orphan's live content under
            // itself.
            if (returnStory > 0 && LoadedPlanArchStory != returnStory)
                SwitchPlanArchToStory(returnStory, LoadedPlanArchStory, userNavigation: false);
        }

        private static void DiscardEmptyPlanOrphan(int story)
        {
            // Removes an empty orphan's cache file and its GraphicDocument entry, so later
            // reconciles stop finding it.
            try
            {
                string cache = PlanArchCachePath(story);
                if (File.Exists(cache)) File.Delete(cache);
            }
            catch { }
            GraphicDocument.RemovePlanStory(story);
        }

        private static void ReconcileOrphanElevSchemes()
        {
            // Elevation orphans are collected from three sources: GraphicDocument keys, the
            // elevation grid line numbers, and cache file names. The HashSet drops duplicates;
            // then each orphan is handled as in the plan version.
            var fs = new ForSchemes();
            if (LoadedElevArchN > 0 && fs.thereIsArchElementsE() == 1 &&
                FindStyle0SchemeIndexForElev(LoadedElevArchN) < 1)
            {
                PersistCurrentElevArch(fs, LoadedElevArchN, userNavigation: false);
            }

            var candidates = new HashSet<int>();
            foreach (int key in GraphicDocument.ElevKeys)
            {
                if (key > 0) candidates.Add(key);
            }
            if (Myglobals.elevNumbers > 0 && Myglobals.elevGridLine != null)
            {
                // Bounded both by elevNumbers and by the array length, so a count larger than the
                // array cannot index past its end.
                for (int i = 1; i <= Myglobals.elevNumbers && i < Myglobals.elevGridLine.Length; i++)
                {
                    int v = Myglobals.elevGridLine[i];
                    if (v > 0) candidates.Add(v);
                }
            }
            try
            {
                string dir = ElevArchCacheDirectory();
                if (Directory.Exists(dir))
                {
                    // Cache files are named elev_N.arch. For example, elev_12.arch gives the stem
                    // elev_12, and Substring(5) gives 12. Names whose tail is not a positive
                    // integer are skipped.
                    foreach (string f in Directory.GetFiles(dir, "elev_*.arch"))
                    {
                        string stem = Path.GetFileNameWithoutExtension(f);
                        if (stem == null || !stem.StartsWith("elev_", StringComparison.OrdinalIgnoreCase)) continue;
                        if (int.TryParse(stem.Substring(5), out int n) && n > 0) candidates.Add(n);
                    }
                }
            }
            catch { }

            var orphans = new List<int>();
            foreach (int elevN in candidates)
            {
                if (FindStyle0SchemeIndexForElev(elevN) > 0) continue;
                bool native = GraphicDocument.ElevHasContent(elevN);
                bool disk = false;
                try { disk = File.Exists(ElevArchCachePath(elevN)); }
                catch { }
                if (native || disk) orphans.Add(elevN);
            }
            if (orphans.Count == 0) return;

            // Elevation to end on: the loaded one, else the UI selection, else the first orphan.
            int returnElev = LoadedElevArchN > 0 ? LoadedElevArchN
                : Myglobals.SelectedelevN > 0 ? Myglobals.SelectedelevN : orphans[0];

            foreach (int elevN in orphans)
            {
                // The loaded elevation is persisted or discarded in place, as in the plan version.
                if (elevN == LoadedElevArchN)
                {
                    if (fs.thereIsArchElementsE() == 1 && FindStyle0SchemeIndexForElev(elevN) < 1)
                        PersistCurrentElevArch(fs, elevN, userNavigation: false);
                    else if (fs.thereIsArchElementsE() == 0 && FindStyle0SchemeIndexForElev(elevN) < 1)
                        DiscardEmptyElevOrphan(elevN);
                    continue;
                }

                // Loading an orphan elevation persists it and adds its scheme when it has
                // elements; an empty one without a scheme is discarded.
                SwitchElevArchToElevN(elevN, LoadedElevArchN > 0 ? LoadedElevArchN : returnElev, userNavigation: false);
                if (fs.thereIsArchElementsE() == 0 && FindStyle0SchemeIndexForElev(elevN) < 1)
                    DiscardEmptyElevOrphan(elevN);
            }

            // Restores the elevation the user had before the reconcile.
            if (returnElev > 0 && LoadedElevArchN != returnElev)
                SwitchElevArchToElevN(returnElev, LoadedElevArchN, userNavigation: false);
        }

        private static void DiscardEmptyElevOrphan(int elevN)
        {
            // Deletes the empty elevation's cache file and drops it from GraphicDocument.
            try
            {
                string cache = ElevArchCachePath(elevN);
                if (File.Exists(cache)) File.Delete(cache);
            }
            catch { }
            GraphicDocument.RemoveElev(elevN);
        }

        private static void ResetElevArchUndoStackForLoadedElev()
        {
            // Elevation counterpart of ResetPlanArchUndoStackForLoadedStory. It deletes the
            // elevation temp files, resets their counters, rebuilds them with IWasLoaded at 0, and
            // then restores that flag, forcing a previous 0 to 1.
            MainForm fm = MainForm.TryGetMainForm();
            if (fm == null) return;
            try
            {
                for (int t = 1; t <= Myglobals.TempFileArchE; t++)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(Myglobals.TempFileNameArchE[t]) &&
                            File.Exists(Myglobals.TempFileNameArchE[t]))
                            File.Delete(Myglobals.TempFileNameArchE[t]);
                    }
                    catch { }
                }
            }
            catch { }
            int wasLoaded = fm.IWasLoaded;
            fm.IWasLoaded = 0;
            Myglobals.TempFileArchE = 0;
            Myglobals.TempSelectedFileArchE = 0;
            try { fm.MakeTempFilesArchE(true); }
            catch { }
            fm.IWasLoaded = wasLoaded != 0 ? wasLoaded : 1;
        }

        private static string ElevArchCacheDirectory()
        {
            // Elevation cache folder under TempFiles; created if missing, with errors ignored.
            string dir = Path.Combine(Myglobals.theApplicationData ?? "", "TempFiles", "ElevArch");
            try { Directory.CreateDirectory(dir); } catch { }
            return dir;
        }

        private static string ElevArchCachePath(int elevN)
        {
            // One cache file per elevation number, e.g. elev_5.arch for elevation 5.
            // ReconcileOrphanElevSchemes parses these names.
            return Path.Combine(ElevArchCacheDirectory(), "elev_" + elevN + ".arch");
        }

        private static int FindStyle0SchemeIndexForElev(int elevN)
        {
            // Type 2 schemes store the elevation number in ZorLevelValue, as
            // PersistCurrentElevArch passes elevN to SaveScheme. Matching within StoryZTol finds
            // the first style-0 scheme for that number.
            if (elevN < 1) return 0;
            for (int s = 1; s <= Schemes.Number; s++)
            {
                if (Schemes.Type[s] == 2 && Schemes.Style[s] == 0 &&
                    Math.Abs(Schemes.ZorLevelValue[s] - elevN) < StoryZTol)
                    return s;
            }
            return 0;
        }

        private static int ResolveElevNFromCurrentArchElements()
        {
            // Infers the elevation from the AtElevation of the first line, text or circle, in that
            // order. Other kinds are not consulted, and no form or no such element gives 0.
            try
            {
                MainForm f = MainForm.TryGetMainForm();
                if (f == null) return 0;
                if (Myglobals.LineObjectNumberE >= 1 && f.LineObjectE[1] != null)
                    return f.LineObjectE[1].AtElevation;
                if (Myglobals.TextObjectNumberE >= 1 && f.TextObjectE[1] != null)
                    return f.TextObjectE[1].AtElevation;
                if (Myglobals.CircleObjectNumberE >= 1 && f.CircleObjectE[1] != null)
                    return f.CircleObjectE[1].AtElevation;
            }
            catch { }
            return 0;
        }

        private static void PersistCurrentElevArch(ForSchemes fs, int elevN, bool userNavigation)
        {
            // Mirrors PersistCurrentPlanArch. It writes the cache file, then updates or appends a
            // style-0 scheme when elements exist. On navigation away from an empty elevation it
            // deletes the scheme and cache; otherwise it rewrites an existing scheme's file.
            // Numbers below 1 are ignored.
            if (elevN < 1) return;

            string cachePath = ElevArchCachePath(elevN);
            try { fs.SaveArchE(0, cachePath); } catch { }

            int existing = FindStyle0SchemeIndexForElev(elevN);
            bool hasContent = fs.thereIsArchElementsE() == 1;

            if (hasContent)
            {
                try
                {
                    if (existing > 0)
                        fs.SaveScheme(2, elevN, Style: 0, ADD: existing);
                    else
                        fs.SaveScheme(2, elevN, Style: 0, ADD: 0);
                }
                catch { }
                selectedSchemElev = FindStyle0SchemeIndexForElev(elevN);
            }
            else if (userNavigation)
            {
                if (existing > 0)
                {
                    try { fs.DeleteSchemes(existing); }
                    catch { }
                    selectedSchemElev = 0;
                }
                try { if (File.Exists(cachePath)) File.Delete(cachePath); }
                catch { }
            }
            else if (existing > 0)
            {
                try { fs.SaveScheme(2, elevN, Style: 0, ADD: existing); }
                catch { }
            }
        }

        private static bool TryLoadElevArchCache(ForSchemes fs, int elevN)
        {
            // Returns false when the elevation has no cache file or when reading throws.
            string path = ElevArchCachePath(elevN);
            if (!File.Exists(path)) return false;
            try
            {
                fs.OpenArchE(1, path);
                return true;
            }
            catch { return false; }
        }

        private static bool TryLoadElevArchStyle0Scheme(ForSchemes fs, int elevN)
        {
            // Loads the elevation's style-0 scheme file and selects it. It returns false when
            // there is no such scheme, its path is empty, or reading throws.
            int idx = FindStyle0SchemeIndexForElev(elevN);
            if (idx < 1) return false;
            string path = Schemes.Direction[idx];
            if (string.IsNullOrEmpty(path)) return false;
            try
            {
                fs.OpenArchE(1, path);
                selectedSchemElev = idx;
                return true;
            }
            catch { return false; }
        }

        // -------------------------------------------------- SetEmptyArch
        public void SetEmptyArch()
        {
            // Empties the live plan by zeroing the object counters and the polyline and block
            // counts; the object arrays are not cleared. Later loads overwrite slots from index 1,
            // and SetIDValues refreshes the form for the empty state.
            selectedSchemPlane = 0;
            Myglobals.LineObjectNumber = 0;
            Myglobals.CircleObjectNumber = 0;
            Myglobals.ArchObjectNumber = 0;
            Myglobals.EllipseObjectNumber = 0;
            Myglobals.ArchEllipseObjectNumber = 0;
            Myglobals.TextObjectNumber = 0;
            Myglobals.DimensionObjectNumber = 0;
            PolyLineObject.Number = 0;
            BlockObject.Number = 0;
            Myglobals.RegionObjectNumber = 0;
            ((MainForm)F).SetIDValues();
        }

        // -------------------------------------------------- SetEmptyArchE
        public void SetEmptyArchE()
        {
            // Empties the live elevation counters, including the elevation polyline count. The
            // elevation side has no block counter to reset here.
            selectedSchemElev = 0;
            Myglobals.LineObjectNumberE = 0;
            Myglobals.CircleObjectNumberE = 0;
            Myglobals.ArchObjectNumberE = 0;
            Myglobals.EllipseObjectNumberE = 0;
            Myglobals.ArchEllipseObjectNumberE = 0;
            Myglobals.TextObjectNumberE = 0;
            Myglobals.DimensionObjectNumberE = 0;
            Myglobals.RegionObjectNumberE = 0;
            PolyLineObjectE.Number = 0;
            ((MainForm)F).SetIDValuesE();
        }

        // -------------------------------------------------- thereIsArchElements
        public int thereIsArchElements()
        {
            // Returns 1 when any plan object counter, including polylines and blocks, is positive,
            // and 0 otherwise. The switch and persist code use this flag to decide whether a
            // storey has content.
            int ret1Loop0 = 0;
            if (Myglobals.LineObjectNumber > 0) ret1Loop0 = 1;
            if (Myglobals.CircleObjectNumber > 0) ret1Loop0 = 1;
            if (Myglobals.ArchObjectNumber > 0) ret1Loop0 = 1;
            if (Myglobals.EllipseObjectNumber > 0) ret1Loop0 = 1;
            if (Myglobals.ArchEllipseObjectNumber > 0) ret1Loop0 = 1;
            if (Myglobals.TextObjectNumber > 0) ret1Loop0 = 1;
            if (Myglobals.DimensionObjectNumber > 0) ret1Loop0 = 1;
            if (Myglobals.RegionObjectNumber > 0) ret1Loop0 = 1;
            if (PolyLineObject.Number > 0) ret1Loop0 = 1;
            if (BlockObject.Number > 0) ret1Loop0 = 1;
            return ret1Loop0;
        }

        // -------------------------------------------------- thereIsArchElementsE
        public int thereIsArchElementsE()
        {
            // Elevation form of the content test; it covers the E counters and elevation
            // polylines, with no block count.
            int ret1Loop0 = 0;
            if (Myglobals.LineObjectNumberE > 0) ret1Loop0 = 1;
            if (Myglobals.CircleObjectNumberE > 0) ret1Loop0 = 1;
            if (Myglobals.ArchObjectNumberE > 0) ret1Loop0 = 1;
            if (Myglobals.EllipseObjectNumberE > 0) ret1Loop0 = 1;
            if (Myglobals.ArchEllipseObjectNumberE > 0) ret1Loop0 = 1;
            if (Myglobals.TextObjectNumberE > 0) ret1Loop0 = 1;
            if (Myglobals.DimensionObjectNumberE > 0) ret1Loop0 = 1;
            if (Myglobals.RegionObjectNumberE > 0) ret1Loop0 = 1;
            if (PolyLineObjectE.Number > 0) ret1Loop0 = 1;
            return ret1Loop0;
        }

        // -------------------------------------------------- setZeroArchElements
        public void setZeroArchElements()
        {
            // Unlike SetEmptyArch, this leaves the polyline and block counts, the selected scheme
            // and the form's IDs untouched.
            Myglobals.LineObjectNumber = 0;
            Myglobals.CircleObjectNumber = 0;
            Myglobals.ArchObjectNumber = 0;
            Myglobals.EllipseObjectNumber = 0;
            Myglobals.ArchEllipseObjectNumber = 0;
            Myglobals.TextObjectNumber = 0;
            Myglobals.DimensionObjectNumber = 0;
            Myglobals.RegionObjectNumber = 0;
        }

        // -------------------------------------------------- setZeroArchElementsE
        public void setZeroArchElementsE()
        {
            // Zeroes the elevation counters, including PolyLineObjectE.Number, without refreshing
            // the form's IDs.
            Myglobals.LineObjectNumberE = 0;
            Myglobals.CircleObjectNumberE = 0;
            Myglobals.ArchObjectNumberE = 0;
            Myglobals.EllipseObjectNumberE = 0;
            Myglobals.ArchEllipseObjectNumberE = 0;
            Myglobals.TextObjectNumberE = 0;
            Myglobals.DimensionObjectNumberE = 0;
            Myglobals.RegionObjectNumberE = 0;
            PolyLineObjectE.Number = 0;
        }

        /// <summary>
        /// Captures the live arch slots into GraphicDocument, then writes every
        /// plan story and elevation held there to its cache file and style-0 scheme.
        /// </summary>
        public static void FlushAllMemoryGraphicsToDisk()
        {
            // Writes every plan storey and elevation held in GraphicDocument to disk. Each one is
            // restored into the live slots in turn and persisted, and the user's storey and
            // elevation are put back. The live state is captured first so the loaded storey's
            // latest edits are in the document.
            var fs = new ForSchemes();
            if (LoadedPlanArchStory > 0)
                GraphicDocument.CapturePlanFromLive(LoadedPlanArchStory);
            if (LoadedElevArchN > 0)
                GraphicDocument.CaptureElevFromLive(LoadedElevArchN);

            // The loaded markers are saved because the restores below change the live slots. They
            // are written back in finally, even if a restore throws.
            int savedPlan = LoadedPlanArchStory;
            int savedElev = LoadedElevArchN;
            bool prevSuppress = SuppressArchUndoTemp;
            // Restoring and persisting many storeys must not rebuild the undo files each time.
            SuppressArchUndoTemp = true;
            try
            {
                // While no other storey has been restored, the live slots still hold savedPlan and
                // can be persisted directly. For keys [1, 2, 3] with savedPlan 2, storey 1 is
                // restored first, so storey 2 later comes back from the captured copy.
                bool livePlanIntact = true;
                // The keys are copied into a new list before the loop runs, so the restores and
                // persists inside it work against a fixed set of storeys.
                foreach (int story in new List<int>(GraphicDocument.PlanStoryKeys))
                {
                    // The loaded storey is persisted straight from the live slots while they still
                    // hold it; otherwise it is restored like any other storey.
                    if (story == savedPlan && livePlanIntact)
                    {
                        PersistCurrentPlanArch(fs, story, userNavigation: false);
                        continue;
                    }
                    livePlanIntact = false;
                    if (!GraphicDocument.TryRestorePlanToLive(story)) continue;
                    PersistCurrentPlanArch(fs, story, userNavigation: false);
                }
                // Puts the user's storey back into the live slots, or leaves them empty when none
                // was loaded.
                if (savedPlan > 0) GraphicDocument.TryRestorePlanToLive(savedPlan);
                else fs.SetEmptyArch();

                // The same pass for elevations, with the same flag that tracks whether the live
                // slots still hold the loaded elevation.
                bool liveElevIntact = true;
                foreach (int elevN in new List<int>(GraphicDocument.ElevKeys))
                {
                    if (elevN == savedElev && liveElevIntact)
                    {
                        PersistCurrentElevArch(fs, elevN, userNavigation: false);
                        continue;
                    }
                    liveElevIntact = false;
                    if (!GraphicDocument.TryRestoreElevToLive(elevN)) continue;
                    PersistCurrentElevArch(fs, elevN, userNavigation: false);
                }
                // Restores the loaded elevation, or empties the elevation slots when none was
                // loaded.
                if (savedElev > 0) GraphicDocument.TryRestoreElevToLive(savedElev);
                else fs.SetEmptyArchE();
            }
            finally
            {
                // Restores the undo flag, the loaded storey and elevation, and the selections,
                // whatever happened above.
                SuppressArchUndoTemp = prevSuppress;
                LoadedPlanArchStory = savedPlan;
                LoadedElevArchN = savedElev;
                selectedSchemPlane = FindStyle0SchemeIndexForStory(savedPlan);
                selectedSchemElev = FindStyle0SchemeIndexForElev(savedElev);
            }
        }

        // -------------------------------------------------- SaveArch
        public void SaveArch(int hala, string strpath)
        {
            // Writes the live plan as text, one value per line. The first line is the version
            // header ARCH 2. Each section is a # header, a count, then every object's fields in a
            // fixed order that OpenArch reads back. Numbers use the default ToString of the
            // current culture. hala is not read.
            System.IO.StreamWriter SW = new System.IO.StreamWriter(strpath);
            SW.WriteLine("ARCH " + 2);

            // LINES
            SW.WriteLine("#Lines");
            SW.WriteLine(Myglobals.LineObjectNumber);
            for (int Loop1 = 1; Loop1 <= Myglobals.LineObjectNumber; Loop1++)
            {
                SW.WriteLine(((MainForm)F).LineObject[Loop1].X1Real);
                SW.WriteLine(((MainForm)F).LineObject[Loop1].Y1Real);
                SW.WriteLine(((MainForm)F).LineObject[Loop1].Z1Real);
                SW.WriteLine(((MainForm)F).LineObject[Loop1].X2Real);
                SW.WriteLine(((MainForm)F).LineObject[Loop1].Y2Real);
                SW.WriteLine(((MainForm)F).LineObject[Loop1].Z2Real);
                SW.WriteLine(((MainForm)F).LineObject[Loop1].InReinforcementLine);
                SW.WriteLine(((MainForm)F).LineObject[Loop1].InPolyLine);
                SW.WriteLine(((MainForm)F).LineObject[Loop1].InClosedPolyLine);
                SW.WriteLine(((MainForm)F).LineObject[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).LineObject[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).LineObject[Loop1].Color);
                SW.WriteLine(((MainForm)F).LineObject[Loop1].Width);
                SW.WriteLine(((MainForm)F).LineObject[Loop1].Style);
            }

            // CIRCLES
            SW.WriteLine("#Circles");
            SW.WriteLine(Myglobals.CircleObjectNumber);
            for (int Loop1 = 1; Loop1 <= Myglobals.CircleObjectNumber; Loop1++)
            {
                SW.WriteLine(((MainForm)F).CircleObject[Loop1].XReal);
                SW.WriteLine(((MainForm)F).CircleObject[Loop1].YReal);
                SW.WriteLine(((MainForm)F).CircleObject[Loop1].ZReal);
                SW.WriteLine(((MainForm)F).CircleObject[Loop1].Diameter);
                SW.WriteLine(((MainForm)F).CircleObject[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).CircleObject[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).CircleObject[Loop1].Color);
                SW.WriteLine(((MainForm)F).CircleObject[Loop1].Width);
                SW.WriteLine(((MainForm)F).CircleObject[Loop1].Style);
            }

            // ARCHES
            SW.WriteLine("#Arches");
            SW.WriteLine(Myglobals.ArchObjectNumber);
            for (int Loop1 = 1; Loop1 <= Myglobals.ArchObjectNumber; Loop1++)
            {
                SW.WriteLine(((MainForm)F).ArchObject[Loop1].XReal);
                SW.WriteLine(((MainForm)F).ArchObject[Loop1].YReal);
                SW.WriteLine(((MainForm)F).ArchObject[Loop1].ZReal);
                SW.WriteLine(((MainForm)F).ArchObject[Loop1].Diameter);
                SW.WriteLine(((MainForm)F).ArchObject[Loop1].Angle1);
                SW.WriteLine(((MainForm)F).ArchObject[Loop1].Angle2);
                SW.WriteLine(((MainForm)F).ArchObject[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).ArchObject[Loop1].InPolyLine);
                SW.WriteLine(((MainForm)F).ArchObject[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).ArchObject[Loop1].Color);
                SW.WriteLine(((MainForm)F).ArchObject[Loop1].Width);
                SW.WriteLine(((MainForm)F).ArchObject[Loop1].Style);
                SW.WriteLine(((MainForm)F).ArchObject[Loop1].InReinforcementLine);
            }

            // ELLIPSES
            SW.WriteLine("#Ellipses");
            SW.WriteLine(Myglobals.EllipseObjectNumber);
            for (int Loop1 = 1; Loop1 <= Myglobals.EllipseObjectNumber; Loop1++)
            {
                SW.WriteLine(((MainForm)F).EllipseObject[Loop1].XReal);
                SW.WriteLine(((MainForm)F).EllipseObject[Loop1].YReal);
                SW.WriteLine(((MainForm)F).EllipseObject[Loop1].ZReal);
                SW.WriteLine(((MainForm)F).EllipseObject[Loop1].Diameter1);
                SW.WriteLine(((MainForm)F).EllipseObject[Loop1].Diameter2);
                SW.WriteLine(((MainForm)F).EllipseObject[Loop1].RotatedAngle);
                SW.WriteLine(((MainForm)F).EllipseObject[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).EllipseObject[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).EllipseObject[Loop1].Color);
                SW.WriteLine(((MainForm)F).EllipseObject[Loop1].Width);
                SW.WriteLine(((MainForm)F).EllipseObject[Loop1].Style);
            }

            // ARCH ELLIPSES
            SW.WriteLine("#ArchEllipses");
            SW.WriteLine(Myglobals.ArchEllipseObjectNumber);
            for (int Loop1 = 1; Loop1 <= Myglobals.ArchEllipseObjectNumber; Loop1++)
            {
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].XReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].YReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].ZReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].Point1XReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].Point1YReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].Point2XReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].Point2YReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].Diameter1);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].Diameter2);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].RotatedAngle);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].Angle1);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].Angle2);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].Color);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].Width);
                SW.WriteLine(((MainForm)F).ArchEllipseObject[Loop1].Style);
            }

            // TEXTS
            SW.WriteLine("#Texts");
            SW.WriteLine(Myglobals.TextObjectNumber);
            for (int Loop1 = 1; Loop1 <= Myglobals.TextObjectNumber; Loop1++)
            {
                SW.WriteLine(((MainForm)F).TextObject[Loop1].XReal);
                SW.WriteLine(((MainForm)F).TextObject[Loop1].YReal);
                SW.WriteLine(((MainForm)F).TextObject[Loop1].ZReal);
                SW.WriteLine(((MainForm)F).TextObject[Loop1].Val);
                SW.WriteLine(((MainForm)F).TextObject[Loop1].Size);
                SW.WriteLine(((MainForm)F).TextObject[Loop1].Width);
                SW.WriteLine(((MainForm)F).TextObject[Loop1].Height);
                SW.WriteLine(((MainForm)F).TextObject[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).TextObject[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).TextObject[Loop1].Color);
                SW.WriteLine(((MainForm)F).TextObject[Loop1].Style);
                SW.WriteLine(((MainForm)F).TextObject[Loop1].FontName);
                SW.WriteLine(((MainForm)F).TextObject[Loop1].RotatedAngle);
            }

            // DIMENSIONS
            SW.WriteLine("#Dimensions");
            SW.WriteLine(Myglobals.DimensionObjectNumber);
            for (int Loop1 = 1; Loop1 <= Myglobals.DimensionObjectNumber; Loop1++)
            {
                SW.WriteLine(((MainForm)F).DimensionObject[Loop1].LineNumber);
                // Each dimension writes its LineNumber, then six coordinates per dimension line,
                // then its text and style fields.
                for (int Loop2 = 1; Loop2 <= ((MainForm)F).DimensionObject[Loop1].LineNumber; Loop2++)
                {
                    SW.WriteLine(((MainForm)F).DimensionObject[Loop1].X1Real[Loop2]);
                    SW.WriteLine(((MainForm)F).DimensionObject[Loop1].Y1Real[Loop2]);
                    SW.WriteLine(((MainForm)F).DimensionObject[Loop1].Z1Real[Loop2]);
                    SW.WriteLine(((MainForm)F).DimensionObject[Loop1].X2Real[Loop2]);
                    SW.WriteLine(((MainForm)F).DimensionObject[Loop1].Y2Real[Loop2]);
                    SW.WriteLine(((MainForm)F).DimensionObject[Loop1].Z2Real[Loop2]);
                }
                SW.WriteLine(((MainForm)F).DimensionObject[Loop1].TextXReal);
                SW.WriteLine(((MainForm)F).DimensionObject[Loop1].TextYReal);
                SW.WriteLine(((MainForm)F).DimensionObject[Loop1].TextZReal);
                SW.WriteLine(((MainForm)F).DimensionObject[Loop1].Val);
                SW.WriteLine(((MainForm)F).DimensionObject[Loop1].Position);
                SW.WriteLine(((MainForm)F).DimensionObject[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).DimensionObject[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).DimensionObject[Loop1].TextSize);
                SW.WriteLine(((MainForm)F).DimensionObject[Loop1].Color);
                SW.WriteLine(((MainForm)F).DimensionObject[Loop1].Type);
            }

            // POLYLINES — vertices live on PolyLineObject (shared coordinator), not per-member copies
            SW.WriteLine("#PolyLines");
            // Each polyline writes its layer and closed flag, then a vertex count and four values
            // per vertex. Vertices are a format 2 addition that OpenArch reads only when the
            // header says version 2 or more.
            SW.WriteLine(PolyLineObject.Number);
            for (int Loop1 = 1; Loop1 <= PolyLineObject.Number; Loop1++)
            {
                SW.WriteLine(PolyLineObject.InLayer[Loop1]);
                SW.WriteLine(PolyLineObject.IsClosed[Loop1]);
                WritePolyLineVertices(SW, GraphicPolyLineGeom.Get(Loop1, false));
            }

            // BLOCKS
            SW.WriteLine("#Blocks");
            // Only the layer of each block is stored.
            SW.WriteLine(BlockObject.Number);
            for (int Loop1 = 1; Loop1 <= BlockObject.Number; Loop1++)
            {
                SW.WriteLine(BlockObject.InLayer[Loop1]);
            }

            // REGIONS
            SW.WriteLine("#Regions");
            SW.WriteLine(Myglobals.RegionObjectNumber);
            for (int Loop1 = 1; Loop1 <= Myglobals.RegionObjectNumber; Loop1++)
            {
                // Each region writes its point count, then X, Y and Z for each point, then its
                // layer, block, colours, transparency and hatch fields.
                SW.WriteLine(((MainForm)F).RegionObject[Loop1].PointNumbers);
                for (int Loop2 = 1; Loop2 <= ((MainForm)F).RegionObject[Loop1].PointNumbers; Loop2++)
                {
                    SW.WriteLine(((MainForm)F).RegionObject[Loop1].XReal[Loop2]);
                    SW.WriteLine(((MainForm)F).RegionObject[Loop1].YReal[Loop2]);
                    SW.WriteLine(((MainForm)F).RegionObject[Loop1].ZReal[Loop2]);
                }
                SW.WriteLine(((MainForm)F).RegionObject[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).RegionObject[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).RegionObject[Loop1].ForeColor);
                SW.WriteLine(((MainForm)F).RegionObject[Loop1].BackColor);
                SW.WriteLine(((MainForm)F).RegionObject[Loop1].Transparency);
                SW.WriteLine(((MainForm)F).RegionObject[Loop1].HatchType);
                SW.WriteLine(((MainForm)F).RegionObject[Loop1].HatchName);
                SW.WriteLine(((MainForm)F).RegionObject[Loop1].Type);
            }

            // The contour section is appended only when some polyline has a finite contour
            // elevation; otherwise the file ends after the regions.
            WriteContourElevations(SW, elevation: false);

            SW.Close();
        }

        private static string ReadArchDataLine(StreamReader sw)
        {
            // Returns the next line that does not start with #, so section headers are skipped.
            // Empty lines are returned as they are, and null means end of file.
            string line;
            while ((line = sw.ReadLine()) != null)
            {
                if (line.Length > 0 && line[0] == '#')
                    continue;
                return line;
            }
            return null;
        }

        private static bool TryConsumeArchVersionHeader(StreamReader sw, out string firstDataLine, out int formatVersion)
        {
            // A first line starting with "ARCH " marks a versioned file. The number after the last
            // space becomes the version; a tail that fails to parse leaves it at 0, because
            // TryParse sets its out value to 0. Headerless files return false with version 0, and
            // their first line is the line count itself.
            formatVersion = 0;
            firstDataLine = sw.ReadLine();
            if (firstDataLine != null && firstDataLine.StartsWith("ARCH ", StringComparison.Ordinal))
            {
                formatVersion = 1;
                int sp = firstDataLine.LastIndexOf(' ');
                if (sp >= 0 && sp + 1 < firstDataLine.Length)
                    int.TryParse(firstDataLine.Substring(sp + 1), out formatVersion);
                // For a versioned file, the #Lines header is skipped, so firstDataLine already
                // holds the line count when the caller reads it.
                firstDataLine = ReadArchDataLine(sw);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tag that opens the optional contour section; the reader checks it before reading any
        /// contour data.
        /// </summary>
        private const string ContourElevationSection = "#ContourElevations";

        private static void ClearContourElevation(int index, bool elevation)
        {
            // NaN marks a polyline with no contour elevation; OpenArch clears every polyline this
            // way before the contour section is read.
            var pl = GraphicPolyLineGeom.Get(index, elevation);
            if (pl != null) pl.ContourElevation = double.NaN;
        }

        private static bool AnyContourElevation(bool elevation)
        {
            // True when at least one polyline in the chosen set has a contour elevation that is
            // neither NaN nor infinite.
            int n = elevation ? PolyLineObjectE.Number : PolyLineObject.Number;
            for (int i = 1; i <= n; i++)
            {
                var pl = GraphicPolyLineGeom.Get(i, elevation);
                if (pl == null) continue;
                if (!double.IsNaN(pl.ContourElevation) && !double.IsInfinity(pl.ContourElevation))
                    return true;
            }
            return false;
        }

        private static void WriteContourElevations(StreamWriter sw, bool elevation)
        {
            // Writes the tag, the polyline count in invariant form, and one line per polyline. A
            // blank line stands for an unset value; other values use the round-trip R format, so
            // they read back exactly whatever the user's culture.
            if (!AnyContourElevation(elevation)) return;
            int n = elevation ? PolyLineObjectE.Number : PolyLineObject.Number;
            sw.WriteLine(ContourElevationSection);
            sw.WriteLine(n.ToString(CultureInfo.InvariantCulture));
            for (int i = 1; i <= n; i++)
            {
                var pl = GraphicPolyLineGeom.Get(i, elevation);
                double ce = pl == null ? double.NaN : pl.ContourElevation;
                if (double.IsNaN(ce) || double.IsInfinity(ce))
                    sw.WriteLine();
                else
                    sw.WriteLine(ce.ToString("R", CultureInfo.InvariantCulture));
            }
        }

        private static void ReadContourElevations(StreamReader sw, bool elevation)
        {
            // Skips blank lines until a tag appears. If the first non-blank line is not the
            // contour tag, the method returns and does nothing more; end of file also returns
            // quietly.
            while (sw.Peek() >= 0)
            {
                string tag = sw.ReadLine();
                if (tag == null) return;
                if (tag.Length == 0) continue;
                if (tag != ContourElevationSection) return;
                break;
            }
            string line = sw.ReadLine();
            // A missing, unparseable or negative count ends the read with all contours left as
            // NaN.
            if (!int.TryParse(line, NumberStyles.Integer, CultureInfo.InvariantCulture, out int count) || count < 0)
                return;

            int limit = elevation ? PolyLineObjectE.Number : PolyLineObject.Number;
            // Reads exactly count value lines, but applies only those up to the current polyline
            // number. For example, a count of 3 with 2 polylines reads the third line and drops
            // it. Blank, unparseable or infinite entries become NaN.
            for (int i = 1; i <= count; i++)
            {
                string val = sw.ReadLine();
                if (i > limit) continue;
                var pl = GraphicPolyLineGeom.Get(i, elevation);
                if (pl == null) continue;
                if (string.IsNullOrWhiteSpace(val) ||
                    !double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out double ce) ||
                    double.IsInfinity(ce))
                    pl.ContourElevation = double.NaN;
                else
                    pl.ContourElevation = ce;
            }
        }

        private static void WritePolyLineVertices(StreamWriter SW, StructuralGraphicPolyLine pl)
        {
            // A null polyline is written as a vertex count of 0 with no vertex lines. Vertex
            // arrays are 0-based, unlike the 1-based object slots.
            int nV = pl == null ? 0 : pl.VertexCount;
            SW.WriteLine(nV);
            for (int k = 0; k < nV; k++)
            {
                SW.WriteLine(pl.VertexX[k]);
                SW.WriteLine(pl.VertexY[k]);
                SW.WriteLine(pl.VertexZ[k]);
                SW.WriteLine(pl.Bulge[k]);
            }
        }

        private static void ReadPolyLineVertices(StreamReader SW, int polyId, bool elevation)
        {
            // Replaces the polyline's vertices with those in the file, in file order, each as X,
            // Y, Z and bulge.
            var pl = GraphicPolyLineGeom.Get(polyId, elevation);
            int nV = Convert.ToInt32(SW.ReadLine());
            if (pl == null) return;
            GraphicPolyLineGeom.ClearVertices(pl);
            for (int k = 0; k < nV; k++)
            {
                double x = Convert.ToDouble(SW.ReadLine());
                double y = Convert.ToDouble(SW.ReadLine());
                double z = Convert.ToDouble(SW.ReadLine());
                double b = Convert.ToDouble(SW.ReadLine());
                GraphicPolyLineGeom.AppendVertex(pl, x, y, z, b);
            }
        }

        private static int ReadArchCount(StreamReader sw, bool versioned, string alreadyRead = null)
        {
            // The first section's count may already have been read by the header check and is
            // passed in. Versioned files skip # header lines before a count; headerless files take
            // the next line as it is. Convert.ToInt32 of a null line gives 0, so a count past the
            // end of the file reads as 0.
            string line = alreadyRead ?? (versioned ? ReadArchDataLine(sw) : sw.ReadLine());
            if (versioned && line != null && line.Length > 0 && line[0] == '#')
                line = ReadArchDataLine(sw);
            return Convert.ToInt32(line);
        }

        // -------------------------------------------------- OpenArch
        public void OpenArch(int hala, String strpath)
        {
            // Rebuilds the live plan from a file written by SaveArch. hala 1 or 2 puts a new
            // object in every slot read; other values reuse the objects already in the slots. hala
            // 2 also moves every Z to the level of the storey selected in the UI.
            double zCurrent = DROWcls.levelValue[Myglobals.SelectedStory];
            System.IO.StreamReader SW = new System.IO.StreamReader(strpath);
            string first;
            int formatVersion;
            // Returns whether the file has an ARCH header and its version. This decides whether #
            // lines are skipped and whether polyline vertices follow.
            bool versioned = TryConsumeArchVersionHeader(SW, out first, out formatVersion);

            // LINES
            Myglobals.LineObjectNumber = ReadArchCount(SW, versioned, first);
            for (int Loop1 = 1; Loop1 <= Myglobals.LineObjectNumber; Loop1++)
            {
                if ((hala == 1) || (hala == 2))
                {
                    LineObjects Object = new LineObjects();
                    ((MainForm)F).LineObject[Loop1] = Object;
                }
                ((MainForm)F).LineObject[Loop1].Selected = 0;
                ((MainForm)F).LineObject[Loop1].X1Real = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).LineObject[Loop1].Y1Real = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).LineObject[Loop1].Z1Real = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).LineObject[Loop1].X2Real = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).LineObject[Loop1].Y2Real = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).LineObject[Loop1].Z2Real = Convert.ToDouble(SW.ReadLine());
                // With hala 2, the stored Z values are replaced by zCurrent. For example, a line
                // saved at Z 0.0 opened while the selected storey is at 6.0 ends up with Z1 and Z2
                // at 6.0.
                if (hala == 2)
                {
                    ((MainForm)F).LineObject[Loop1].Z1Real = zCurrent;
                    ((MainForm)F).LineObject[Loop1].Z2Real = zCurrent;
                }
                ((MainForm)F).LineObject[Loop1].InReinforcementLine = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).LineObject[Loop1].InPolyLine = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).LineObject[Loop1].InClosedPolyLine = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).LineObject[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).LineObject[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).LineObject[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).LineObject[Loop1].Width = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).LineObject[Loop1].Style = Convert.ToInt32(SW.ReadLine());
            }

            // CIRCLES
            Myglobals.CircleObjectNumber = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.CircleObjectNumber; Loop1++)
            {
                if ((hala == 1) || (hala == 2))
                {
                    CircleObjects Object = new CircleObjects();
                    ((MainForm)F).CircleObject[Loop1] = Object;
                }
                ((MainForm)F).CircleObject[Loop1].Selected = 0;
                ((MainForm)F).CircleObject[Loop1].XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).CircleObject[Loop1].YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).CircleObject[Loop1].ZReal = Convert.ToDouble(SW.ReadLine());
                if (hala == 2)
                {
                    ((MainForm)F).CircleObject[Loop1].ZReal = zCurrent;
                }
                ((MainForm)F).CircleObject[Loop1].Diameter = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).CircleObject[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).CircleObject[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).CircleObject[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).CircleObject[Loop1].Width = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).CircleObject[Loop1].Style = Convert.ToInt32(SW.ReadLine());
            }

            // ARCHES
            Myglobals.ArchObjectNumber = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.ArchObjectNumber; Loop1++)
            {
                if ((hala == 1) || (hala == 2))
                {
                    ArchObjects Object = new ArchObjects();
                    ((MainForm)F).ArchObject[Loop1] = Object;
                }
                ((MainForm)F).ArchObject[Loop1].Selected = 0;
                ((MainForm)F).ArchObject[Loop1].XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchObject[Loop1].YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchObject[Loop1].ZReal = Convert.ToDouble(SW.ReadLine());
                if (hala == 2)
                {
                    ((MainForm)F).ArchObject[Loop1].ZReal = zCurrent;
                }
                ((MainForm)F).ArchObject[Loop1].Diameter = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchObject[Loop1].Angle1 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchObject[Loop1].Angle2 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchObject[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchObject[Loop1].InPolyLine = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchObject[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchObject[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).ArchObject[Loop1].Width = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchObject[Loop1].Style = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchObject[Loop1].InReinforcementLine = Convert.ToInt32(SW.ReadLine());
            }

            // ELLIPSES
            Myglobals.EllipseObjectNumber = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.EllipseObjectNumber; Loop1++)
            {
                if ((hala == 1) || (hala == 2))
                {
                    EllipseObjects Object = new EllipseObjects();
                    ((MainForm)F).EllipseObject[Loop1] = Object;
                }
                ((MainForm)F).EllipseObject[Loop1].Selected = 0;
                ((MainForm)F).EllipseObject[Loop1].XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).EllipseObject[Loop1].YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).EllipseObject[Loop1].ZReal = Convert.ToDouble(SW.ReadLine());
                if (hala == 2)
                {
                    ((MainForm)F).EllipseObject[Loop1].ZReal = zCurrent;
                }
                ((MainForm)F).EllipseObject[Loop1].Diameter1 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).EllipseObject[Loop1].Diameter2 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).EllipseObject[Loop1].RotatedAngle = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).EllipseObject[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).EllipseObject[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).EllipseObject[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).EllipseObject[Loop1].Width = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).EllipseObject[Loop1].Style = Convert.ToInt32(SW.ReadLine());
            }

            // ARCH ELLIPSES
            Myglobals.ArchEllipseObjectNumber = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.ArchEllipseObjectNumber; Loop1++)
            {
                if ((hala == 1) || (hala == 2))
                {
                    ArchEllipseObjects Object = new ArchEllipseObjects();
                    ((MainForm)F).ArchEllipseObject[Loop1] = Object;
                }
                ((MainForm)F).ArchEllipseObject[Loop1].Selected = 0;
                ((MainForm)F).ArchEllipseObject[Loop1].XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].ZReal = Convert.ToDouble(SW.ReadLine());
                if (hala == 2)
                {
                    ((MainForm)F).ArchEllipseObject[Loop1].ZReal = zCurrent;
                }
                ((MainForm)F).ArchEllipseObject[Loop1].Point1XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].Point1YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].Point2XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].Point2YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].Diameter1 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].Diameter2 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].RotatedAngle = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].Angle1 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].Angle2 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].Width = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchEllipseObject[Loop1].Style = Convert.ToInt32(SW.ReadLine());
            }

            // TEXTS
            Myglobals.TextObjectNumber = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.TextObjectNumber; Loop1++)
            {
                if ((hala == 1) || (hala == 2))
                {
                    TextObjects Object = new TextObjects();
                    ((MainForm)F).TextObject[Loop1] = Object;
                }
                ((MainForm)F).TextObject[Loop1].Selected = 0;
                ((MainForm)F).TextObject[Loop1].XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).TextObject[Loop1].YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).TextObject[Loop1].ZReal = Convert.ToDouble(SW.ReadLine());
                if (hala == 2)
                {
                    ((MainForm)F).TextObject[Loop1].ZReal = zCurrent;
                }
                ((MainForm)F).TextObject[Loop1].Val = Convert.ToString(SW.ReadLine());
                ((MainForm)F).TextObject[Loop1].Size = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).TextObject[Loop1].Width = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).TextObject[Loop1].Height = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).TextObject[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).TextObject[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).TextObject[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).TextObject[Loop1].Style = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).TextObject[Loop1].FontName = Convert.ToString(SW.ReadLine());
                ((MainForm)F).TextObject[Loop1].RotatedAngle = Convert.ToDouble(SW.ReadLine());
            }

            // DIMENSIONS
            Myglobals.DimensionObjectNumber = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.DimensionObjectNumber; Loop1++)
            {
                if ((hala == 1) || (hala == 2))
                {
                    DimensionObjects Object = new DimensionObjects();
                    ((MainForm)F).DimensionObject[Loop1] = Object;
                }
                ((MainForm)F).DimensionObject[Loop1].Selected = 0;
                ((MainForm)F).DimensionObject[Loop1].LineNumber = Convert.ToInt32(SW.ReadLine());
                // Reads LineNumber groups of six coordinates. With hala 2, each group's Z values
                // are replaced by the current level, as for the other kinds.
                for (int Loop2 = 1; Loop2 <= ((MainForm)F).DimensionObject[Loop1].LineNumber; Loop2++)
                {
                    ((MainForm)F).DimensionObject[Loop1].X1Real[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).DimensionObject[Loop1].Y1Real[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).DimensionObject[Loop1].Z1Real[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).DimensionObject[Loop1].X2Real[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).DimensionObject[Loop1].Y2Real[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).DimensionObject[Loop1].Z2Real[Loop2] = Convert.ToDouble(SW.ReadLine());
                    if (hala == 2)
                    {
                        ((MainForm)F).DimensionObject[Loop1].Z1Real[Loop2] = zCurrent;
                        ((MainForm)F).DimensionObject[Loop1].Z2Real[Loop2] = zCurrent;
                    }
                }
                ((MainForm)F).DimensionObject[Loop1].TextXReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).DimensionObject[Loop1].TextYReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).DimensionObject[Loop1].TextZReal = Convert.ToDouble(SW.ReadLine());
                if (hala == 2)
                {
                    ((MainForm)F).DimensionObject[Loop1].TextZReal = zCurrent;
                }
                ((MainForm)F).DimensionObject[Loop1].Val = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).DimensionObject[Loop1].Position = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).DimensionObject[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).DimensionObject[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).DimensionObject[Loop1].TextSize = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).DimensionObject[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).DimensionObject[Loop1].Type = Convert.ToInt32(SW.ReadLine());
            }

            // POLYLINES — coordinator slots + vertices (v2) move with scheme undo / reopen
            {
                // The polyline loop runs to PolyLineObject.Number as left by
                // EnsureLegacyPolyLineSlots, not directly to the count read. Every contour
                // elevation is cleared first, so only the trailing section can set one.
                int nPoly = ReadArchCount(SW, versioned);
                StructuralModelCoordinator.EnsureLegacyPolyLineSlots(nPoly, elevation: false);
                for (int Loop1 = 1; Loop1 <= PolyLineObject.Number; Loop1++)
                {
                    PolyLineObject.InLayer[Loop1] = Convert.ToInt32(SW.ReadLine());
                    PolyLineObject.IsClosed[Loop1] = Convert.ToInt32(SW.ReadLine());
                    ClearContourElevation(Loop1, elevation: false);
                    if (formatVersion >= 2)
                        ReadPolyLineVertices(SW, Loop1, elevation: false);
                }
                // Files before format 2 carry no vertices, so polyline geometry is rebuilt from
                // the member lines and arcs that reference each polyline.
                if (formatVersion < 2)
                    GraphicPolyLineGeom.RebuildAllFromMembers(elevation: false);
            }

            // BLOCKS
            {
                // Block slots are ensured for the stored count, then each block's layer is read.
                int nBlock = ReadArchCount(SW, versioned);
                StructuralModelCoordinator.EnsureLegacyBlockSlots(nBlock);
                for (int Loop1 = 1; Loop1 <= BlockObject.Number; Loop1++)
                {
                    BlockObject.InLayer[Loop1] = Convert.ToInt32(SW.ReadLine());
                }
            }

            // REGIONS
            Myglobals.RegionObjectNumber = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.RegionObjectNumber; Loop1++)
            {
                if ((hala == 1) || (hala == 2))
                {
                    RegionObjects Object = new RegionObjects();
                    ((MainForm)F).RegionObject[Loop1] = Object;
                }
                ((MainForm)F).RegionObject[Loop1].Selected = 0;
                ((MainForm)F).RegionObject[Loop1].PointNumbers = Convert.ToInt32(SW.ReadLine());
                for (int Loop2 = 1; Loop2 <= ((MainForm)F).RegionObject[Loop1].PointNumbers; Loop2++)
                {
                    ((MainForm)F).RegionObject[Loop1].XReal[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).RegionObject[Loop1].YReal[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).RegionObject[Loop1].ZReal[Loop2] = Convert.ToDouble(SW.ReadLine());
                    if (hala == 2)
                    {
                        ((MainForm)F).RegionObject[Loop1].ZReal[Loop2] = zCurrent;
                    }
                }
                ((MainForm)F).RegionObject[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).RegionObject[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).RegionObject[Loop1].ForeColor = Convert.ToString(SW.ReadLine());
                ((MainForm)F).RegionObject[Loop1].BackColor = Convert.ToString(SW.ReadLine());
                ((MainForm)F).RegionObject[Loop1].Transparency = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).RegionObject[Loop1].HatchType = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).RegionObject[Loop1].HatchName = Convert.ToString(SW.ReadLine());
                ((MainForm)F).RegionObject[Loop1].Type = Convert.ToInt32(SW.ReadLine());
            }

            // Reads the optional contour section after the regions; a file without it leaves all
            // contours as NaN.
            ReadContourElevations(SW, elevation: false);

            SW.Close();

            // Skipped when SuppressArchUndoTemp is set, which lets the switch, flush and reconcile
            // code load content without touching the undo files. It also never runs for hala
            // values other than 1 and 2.
            if (((hala == 1) || (hala == 2)) && !SuppressArchUndoTemp)
            {
                // Opening a different scheme/floor replaces live slots outright.  Appending a
                // new tmprecord frame here lets the next Undo replay the previous scheme's rows
                // over the newly opened one.  Rebuild the stack around the loaded live state.
                ((MainForm)F).IWasLoaded = 0;
                Myglobals.TempFileArch = 0;
                Myglobals.TempSelectedFileArch = 0;
                ((MainForm)F).MakeTempFilesArch(true);
                ((MainForm)F).IWasLoaded = 1;
            }
            ((MainForm)F).SetIDValues();
        }

        // -------------------------------------------------- SaveArchE
        public void SaveArchE(int hala, string strpath)
        {
            // Writes the live elevation in the same header format. Only the lines section has a #
            // header; every other section is a bare count. Each object starts with its
            // AtElevation. Polylines come after regions, and arc ellipses also store Z for both
            // points.
            System.IO.StreamWriter SW = new System.IO.StreamWriter(strpath);
            SW.WriteLine("ARCH " + 2);

            // LINES
            SW.WriteLine("#Lines");
            SW.WriteLine(Myglobals.LineObjectNumberE);
            for (int Loop1 = 1; Loop1 <= Myglobals.LineObjectNumberE; Loop1++)
            {
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].AtElevation);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].X1Real);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].Y1Real);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].Z1Real);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].X2Real);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].Y2Real);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].Z2Real);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].InReinforcementLine);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].InPolyLine);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].InClosedPolyLine);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].Color);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].Width);
                SW.WriteLine(((MainForm)F).LineObjectE[Loop1].Style);
            }

            // CIRCLES
            SW.WriteLine(Myglobals.CircleObjectNumberE);
            for (int Loop1 = 1; Loop1 <= Myglobals.CircleObjectNumberE; Loop1++)
            {
                SW.WriteLine(((MainForm)F).CircleObjectE[Loop1].AtElevation);
                SW.WriteLine(((MainForm)F).CircleObjectE[Loop1].XReal);
                SW.WriteLine(((MainForm)F).CircleObjectE[Loop1].YReal);
                SW.WriteLine(((MainForm)F).CircleObjectE[Loop1].ZReal);
                SW.WriteLine(((MainForm)F).CircleObjectE[Loop1].Diameter);
                SW.WriteLine(((MainForm)F).CircleObjectE[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).CircleObjectE[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).CircleObjectE[Loop1].Color);
                SW.WriteLine(((MainForm)F).CircleObjectE[Loop1].Width);
                SW.WriteLine(((MainForm)F).CircleObjectE[Loop1].Style);
            }

            // ARCHES
            SW.WriteLine(Myglobals.ArchObjectNumberE);
            for (int Loop1 = 1; Loop1 <= Myglobals.ArchObjectNumberE; Loop1++)
            {
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].AtElevation);
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].XReal);
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].YReal);
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].ZReal);
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].Diameter);
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].Angle1);
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].Angle2);
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].InPolyLine);
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].Color);
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].Width);
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].Style);
                SW.WriteLine(((MainForm)F).ArchObjectE[Loop1].InReinforcementLine);
            }

            // ELLIPSES
            SW.WriteLine(Myglobals.EllipseObjectNumberE);
            for (int Loop1 = 1; Loop1 <= Myglobals.EllipseObjectNumberE; Loop1++)
            {
                SW.WriteLine(((MainForm)F).EllipseObjectE[Loop1].AtElevation);
                SW.WriteLine(((MainForm)F).EllipseObjectE[Loop1].XReal);
                SW.WriteLine(((MainForm)F).EllipseObjectE[Loop1].YReal);
                SW.WriteLine(((MainForm)F).EllipseObjectE[Loop1].ZReal);
                SW.WriteLine(((MainForm)F).EllipseObjectE[Loop1].Diameter1);
                SW.WriteLine(((MainForm)F).EllipseObjectE[Loop1].Diameter2);
                SW.WriteLine(((MainForm)F).EllipseObjectE[Loop1].RotatedAngle);
                SW.WriteLine(((MainForm)F).EllipseObjectE[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).EllipseObjectE[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).EllipseObjectE[Loop1].Color);
                SW.WriteLine(((MainForm)F).EllipseObjectE[Loop1].Width);
                SW.WriteLine(((MainForm)F).EllipseObjectE[Loop1].Style);
            }

            // ARCH ELLIPSES
            SW.WriteLine(Myglobals.ArchEllipseObjectNumberE);
            for (int Loop1 = 1; Loop1 <= Myglobals.ArchEllipseObjectNumberE; Loop1++)
            {
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].AtElevation);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].XReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].YReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].ZReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].Point1XReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].Point1YReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].Point1ZReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].Point2XReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].Point2YReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].Point2ZReal);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].Diameter1);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].Diameter2);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].RotatedAngle);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].Angle1);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].Angle2);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].Color);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].Width);
                SW.WriteLine(((MainForm)F).ArchEllipseObjectE[Loop1].Style);
            }

            // TEXTS
            SW.WriteLine(Myglobals.TextObjectNumberE);
            for (int Loop1 = 1; Loop1 <= Myglobals.TextObjectNumberE; Loop1++)
            {
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].AtElevation);
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].XReal);
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].YReal);
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].ZReal);
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].Val);
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].Size);
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].Width);
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].Height);
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].Color);
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].Style);
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].FontName);
                SW.WriteLine(((MainForm)F).TextObjectE[Loop1].RotatedAngle);
            }

            // DIMENSIONS
            SW.WriteLine(Myglobals.DimensionObjectNumberE);
            for (int Loop1 = 1; Loop1 <= Myglobals.DimensionObjectNumberE; Loop1++)
            {
                SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].AtElevation);
                SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].LineNumber);
                for (int Loop2 = 1; Loop2 <= ((MainForm)F).DimensionObjectE[Loop1].LineNumber; Loop2++)
                {
                    SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].X1Real[Loop2]);
                    SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].Y1Real[Loop2]);
                    SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].Z1Real[Loop2]);
                    SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].X2Real[Loop2]);
                    SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].Y2Real[Loop2]);
                    SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].Z2Real[Loop2]);
                }
                SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].TextXReal);
                SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].TextYReal);
                SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].TextZReal);
                SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].Val);
                SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].Position);
                SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].TextSize);
                SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].Color);
                SW.WriteLine(((MainForm)F).DimensionObjectE[Loop1].Type);
            }

            // REGIONS
            SW.WriteLine(Myglobals.RegionObjectNumberE);
            for (int Loop1 = 1; Loop1 <= Myglobals.RegionObjectNumberE; Loop1++)
            {
                SW.WriteLine(((MainForm)F).RegionObjectE[Loop1].AtElevation);
                SW.WriteLine(((MainForm)F).RegionObjectE[Loop1].PointNumbers);
                for (int Loop2 = 1; Loop2 <= ((MainForm)F).RegionObjectE[Loop1].PointNumbers; Loop2++)
                {
                    SW.WriteLine(((MainForm)F).RegionObjectE[Loop1].XReal[Loop2]);
                    SW.WriteLine(((MainForm)F).RegionObjectE[Loop1].YReal[Loop2]);
                    SW.WriteLine(((MainForm)F).RegionObjectE[Loop1].ZReal[Loop2]);
                }
                SW.WriteLine(((MainForm)F).RegionObjectE[Loop1].InLayer);
                SW.WriteLine(((MainForm)F).RegionObjectE[Loop1].InBlock);
                SW.WriteLine(((MainForm)F).RegionObjectE[Loop1].ForeColor);
                SW.WriteLine(((MainForm)F).RegionObjectE[Loop1].BackColor);
                SW.WriteLine(((MainForm)F).RegionObjectE[Loop1].Transparency);
                SW.WriteLine(((MainForm)F).RegionObjectE[Loop1].HatchType);
                SW.WriteLine(((MainForm)F).RegionObjectE[Loop1].HatchName);
                SW.WriteLine(((MainForm)F).RegionObjectE[Loop1].Type);
            }

            // POLYLINES — vertices on shared PolyLineObjectE coordinator slots
            SW.WriteLine(PolyLineObjectE.Number);
            // Elevation polylines write the layer, closed flag and vertices, the same as in the
            // plan file.
            for (int Loop1 = 1; Loop1 <= PolyLineObjectE.Number; Loop1++)
            {
                SW.WriteLine(PolyLineObjectE.InLayer[Loop1]);
                SW.WriteLine(PolyLineObjectE.IsClosed[Loop1]);
                WritePolyLineVertices(SW, GraphicPolyLineGeom.Get(Loop1, true));
            }

            // Appends the optional contour section for elevation polylines.
            WriteContourElevations(SW, elevation: true);

            SW.Close();
        }

        // -------------------------------------------------- OpenArchE
        public void OpenArchE(int hala, String strpath)
        {
            // Reads a SaveArchE file in the same field order. Only hala 1 creates new objects per
            // slot, and no Z values are changed. In versioned files, ReadArchCount skips the
            // single #Lines header, so the bare counts that follow are read directly.
            System.IO.StreamReader SW = new System.IO.StreamReader(strpath);
            string first;
            int formatVersion;
            bool versioned = TryConsumeArchVersionHeader(SW, out first, out formatVersion);

            // LINES
            Myglobals.LineObjectNumberE = ReadArchCount(SW, versioned, first);
            for (int Loop1 = 1; Loop1 <= Myglobals.LineObjectNumberE; Loop1++)
            {
                if (hala == 1)
                {
                    LineObjectsE Object = new LineObjectsE();
                    ((MainForm)F).LineObjectE[Loop1] = Object;
                }
                ((MainForm)F).LineObjectE[Loop1].Selected = 0;
                ((MainForm)F).LineObjectE[Loop1].AtElevation = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].X1Real = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].Y1Real = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].Z1Real = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].X2Real = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].Y2Real = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].Z2Real = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].InReinforcementLine = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].InPolyLine = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].InClosedPolyLine = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].Width = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).LineObjectE[Loop1].Style = Convert.ToInt32(SW.ReadLine());
            }

            // CIRCLES
            Myglobals.CircleObjectNumberE = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.CircleObjectNumberE; Loop1++)
            {
                if (hala == 1)
                {
                    CircleObjectsE Object = new CircleObjectsE();
                    ((MainForm)F).CircleObjectE[Loop1] = Object;
                }
                ((MainForm)F).CircleObjectE[Loop1].Selected = 0;
                ((MainForm)F).CircleObjectE[Loop1].AtElevation = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).CircleObjectE[Loop1].XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).CircleObjectE[Loop1].YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).CircleObjectE[Loop1].ZReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).CircleObjectE[Loop1].Diameter = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).CircleObjectE[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).CircleObjectE[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).CircleObjectE[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).CircleObjectE[Loop1].Width = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).CircleObjectE[Loop1].Style = Convert.ToInt32(SW.ReadLine());
            }

            // ARCHES
            Myglobals.ArchObjectNumberE = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.ArchObjectNumberE; Loop1++)
            {
                if (hala == 1)
                {
                    ArchObjectsE Object = new ArchObjectsE();
                    ((MainForm)F).ArchObjectE[Loop1] = Object;
                }
                ((MainForm)F).ArchObjectE[Loop1].Selected = 0;
                ((MainForm)F).ArchObjectE[Loop1].AtElevation = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchObjectE[Loop1].XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchObjectE[Loop1].YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchObjectE[Loop1].ZReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchObjectE[Loop1].Diameter = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchObjectE[Loop1].Angle1 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchObjectE[Loop1].Angle2 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchObjectE[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchObjectE[Loop1].InPolyLine = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchObjectE[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchObjectE[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).ArchObjectE[Loop1].Width = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchObjectE[Loop1].Style = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchObjectE[Loop1].InReinforcementLine = Convert.ToInt32(SW.ReadLine());
            }

            // ELLIPSES
            Myglobals.EllipseObjectNumberE = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.EllipseObjectNumberE; Loop1++)
            {
                if (hala == 1)
                {
                    EllipseObjectsE Object = new EllipseObjectsE();
                    ((MainForm)F).EllipseObjectE[Loop1] = Object;
                }
                ((MainForm)F).EllipseObjectE[Loop1].Selected = 0;
                ((MainForm)F).EllipseObjectE[Loop1].AtElevation = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).EllipseObjectE[Loop1].XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).EllipseObjectE[Loop1].YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).EllipseObjectE[Loop1].ZReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).EllipseObjectE[Loop1].Diameter1 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).EllipseObjectE[Loop1].Diameter2 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).EllipseObjectE[Loop1].RotatedAngle = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).EllipseObjectE[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).EllipseObjectE[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).EllipseObjectE[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).EllipseObjectE[Loop1].Width = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).EllipseObjectE[Loop1].Style = Convert.ToInt32(SW.ReadLine());
            }

            // ARCH ELLIPSES
            Myglobals.ArchEllipseObjectNumberE = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.ArchEllipseObjectNumberE; Loop1++)
            {
                if (hala == 1)
                {
                    ArchEllipseObjectsE Object = new ArchEllipseObjectsE();
                    ((MainForm)F).ArchEllipseObjectE[Loop1] = Object;
                }
                ((MainForm)F).ArchEllipseObjectE[Loop1].Selected = 0;
                ((MainForm)F).ArchEllipseObjectE[Loop1].AtElevation = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].ZReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].Point1XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].Point1YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].Point1ZReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].Point2XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].Point2YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].Point2ZReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].Diameter1 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].Diameter2 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].RotatedAngle = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].Angle1 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].Angle2 = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].Width = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).ArchEllipseObjectE[Loop1].Style = Convert.ToInt32(SW.ReadLine());
            }

            // TEXTS
            Myglobals.TextObjectNumberE = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.TextObjectNumberE; Loop1++)
            {
                if (hala == 1)
                {
                    TextObjectsE Object = new TextObjectsE();
                    ((MainForm)F).TextObjectE[Loop1] = Object;
                }
                ((MainForm)F).TextObjectE[Loop1].Selected = 0;
                ((MainForm)F).TextObjectE[Loop1].AtElevation = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).TextObjectE[Loop1].XReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).TextObjectE[Loop1].YReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).TextObjectE[Loop1].ZReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).TextObjectE[Loop1].Val = Convert.ToString(SW.ReadLine());
                ((MainForm)F).TextObjectE[Loop1].Size = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).TextObjectE[Loop1].Width = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).TextObjectE[Loop1].Height = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).TextObjectE[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).TextObjectE[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).TextObjectE[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).TextObjectE[Loop1].Style = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).TextObjectE[Loop1].FontName = Convert.ToString(SW.ReadLine());
                ((MainForm)F).TextObjectE[Loop1].RotatedAngle = Convert.ToDouble(SW.ReadLine());
            }

            // DIMENSIONS
            Myglobals.DimensionObjectNumberE = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.DimensionObjectNumberE; Loop1++)
            {
                if (hala == 1)
                {
                    DimensionObjectsE Object = new DimensionObjectsE();
                    ((MainForm)F).DimensionObjectE[Loop1] = Object;
                }
                ((MainForm)F).DimensionObjectE[Loop1].Selected = 0;
                ((MainForm)F).DimensionObjectE[Loop1].AtElevation = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).DimensionObjectE[Loop1].LineNumber = Convert.ToInt32(SW.ReadLine());
                for (int Loop2 = 1; Loop2 <= ((MainForm)F).DimensionObjectE[Loop1].LineNumber; Loop2++)
                {
                    ((MainForm)F).DimensionObjectE[Loop1].X1Real[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).DimensionObjectE[Loop1].Y1Real[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).DimensionObjectE[Loop1].Z1Real[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).DimensionObjectE[Loop1].X2Real[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).DimensionObjectE[Loop1].Y2Real[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).DimensionObjectE[Loop1].Z2Real[Loop2] = Convert.ToDouble(SW.ReadLine());
                }
                ((MainForm)F).DimensionObjectE[Loop1].TextXReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).DimensionObjectE[Loop1].TextYReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).DimensionObjectE[Loop1].TextZReal = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).DimensionObjectE[Loop1].Val = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).DimensionObjectE[Loop1].Position = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).DimensionObjectE[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).DimensionObjectE[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).DimensionObjectE[Loop1].TextSize = Convert.ToDouble(SW.ReadLine());
                ((MainForm)F).DimensionObjectE[Loop1].Color = Convert.ToString(SW.ReadLine());
                ((MainForm)F).DimensionObjectE[Loop1].Type = Convert.ToInt32(SW.ReadLine());
            }

            // REGIONS
            Myglobals.RegionObjectNumberE = ReadArchCount(SW, versioned);
            for (int Loop1 = 1; Loop1 <= Myglobals.RegionObjectNumberE; Loop1++)
            {
                if (hala == 1)
                {
                    RegionObjectsE Object = new RegionObjectsE();
                    ((MainForm)F).RegionObjectE[Loop1] = Object;
                }
                ((MainForm)F).RegionObjectE[Loop1].Selected = 0;
                ((MainForm)F).RegionObjectE[Loop1].AtElevation = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).RegionObjectE[Loop1].PointNumbers = Convert.ToInt32(SW.ReadLine());
                for (int Loop2 = 1; Loop2 <= ((MainForm)F).RegionObjectE[Loop1].PointNumbers; Loop2++)
                {
                    ((MainForm)F).RegionObjectE[Loop1].XReal[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).RegionObjectE[Loop1].YReal[Loop2] = Convert.ToDouble(SW.ReadLine());
                    ((MainForm)F).RegionObjectE[Loop1].ZReal[Loop2] = Convert.ToDouble(SW.ReadLine());
                }
                ((MainForm)F).RegionObjectE[Loop1].InLayer = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).RegionObjectE[Loop1].InBlock = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).RegionObjectE[Loop1].ForeColor = Convert.ToString(SW.ReadLine());
                ((MainForm)F).RegionObjectE[Loop1].BackColor = Convert.ToString(SW.ReadLine());
                ((MainForm)F).RegionObjectE[Loop1].Transparency = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).RegionObjectE[Loop1].HatchType = Convert.ToInt32(SW.ReadLine());
                ((MainForm)F).RegionObjectE[Loop1].HatchName = Convert.ToString(SW.ReadLine());
                ((MainForm)F).RegionObjectE[Loop1].Type = Convert.ToInt32(SW.ReadLine());
            }

            // POLYLINES (optional tail for older .scm that stopped after regions)
            PolyLineObjectE.Number = 0;
            // The polyline block is optional, so end of file means no elevation polylines. A
            // header line that does not parse as a number from 0 to 100000 is consumed and treated
            // as no polylines.
            if (!SW.EndOfStream)
            {
                string polyHdr = SW.ReadLine();
                int nPolyE;
                if (int.TryParse(polyHdr, out nPolyE) && nPolyE >= 0 && nPolyE <= 100000)
                {
                    StructuralModelCoordinator.EnsureLegacyPolyLineSlots(nPolyE, elevation: true);
                    for (int Loop1 = 1; Loop1 <= PolyLineObjectE.Number; Loop1++)
                    {
                        PolyLineObjectE.InLayer[Loop1] = Convert.ToInt32(SW.ReadLine());
                        PolyLineObjectE.IsClosed[Loop1] = Convert.ToInt32(SW.ReadLine());
                        ClearContourElevation(Loop1, elevation: true);
                        if (formatVersion >= 2)
                            ReadPolyLineVertices(SW, Loop1, elevation: true);
                    }
                    // Format 1 files carry no vertices, so geometry is rebuilt from member
                    // elements.
                    if (formatVersion < 2)
                        GraphicPolyLineGeom.RebuildAllFromMembers(elevation: true);
                }
            }

            // Infer elevation polylines from line polyline ids but reuse
            // coordinator slots. Never compact sparse ids.
            if (PolyLineObjectE.Number == 0)
            {
                // When no polylines were read, their number becomes the highest InPolyLine found
                // on lines and arcs. For example, ids 3 and 7 give 7 slots. Ids with no member,
                // like 1, 2, 4, 5 and 6 here, are not written. Layer and closed flag come from
                // lines only, and a closed flag is only ever set to 1.
                int maxPolyId = 0;
                for (int Loop1 = 1; Loop1 <= Myglobals.LineObjectNumberE; Loop1++)
                {
                    if (((MainForm)F).LineObjectE[Loop1] == null) continue;
                    int pid = ((MainForm)F).LineObjectE[Loop1].InPolyLine;
                    if (pid > maxPolyId) maxPolyId = pid;
                    if (pid > 0)
                    {
                        PolyLineObjectE.InLayer[pid] = ((MainForm)F).LineObjectE[Loop1].InLayer;
                        if (((MainForm)F).LineObjectE[Loop1].InClosedPolyLine == 1)
                            PolyLineObjectE.IsClosed[pid] = 1;
                    }
                }
                for (int Loop1 = 1; Loop1 <= Myglobals.ArchObjectNumberE; Loop1++)
                {
                    if (((MainForm)F).ArchObjectE[Loop1] == null) continue;
                    int pid = ((MainForm)F).ArchObjectE[Loop1].InPolyLine;
                    if (pid > maxPolyId) maxPolyId = pid;
                }
                PolyLineObjectE.Number = maxPolyId;
                GraphicPolyLineGeom.RebuildAllFromMembers(elevation: true);
            }

            // The contour section is read last, so it applies to the polyline set just read or
            // inferred.
            ReadContourElevations(SW, elevation: true);

            SW.Close();

            // As in OpenArch, the elevation undo files are rebuilt around the loaded content
            // unless a caller has suppressed it.
            if (hala == 1 && !SuppressArchUndoTemp)
            {
                ((MainForm)F).IWasLoaded = 0;
                Myglobals.TempFileArchE = 0;
                Myglobals.TempSelectedFileArchE = 0;
                ((MainForm)F).MakeTempFilesArchE(true);
                ((MainForm)F).IWasLoaded = 1;
            }
            ((MainForm)F).SetIDValuesE();
        }

        // -------------------------------------------------- SaveScheme
        public void SaveScheme(int Type, double ZorLevelValue, int Style, int ADD)
        {
            // Writes the live plan (Type 1) or elevation (Type 2) to a scheme file. ADD 0 appends
            // a new scheme; a positive ADD overwrites the file of that existing slot without
            // changing its type, location or style. The first argument passed to SaveArch or
            // SaveArchE is not read by them.
            String LocalListDir = "";
            String LocalWCOSDir = "";
            if (ADD == 0)
            {
                Schemes.Number = Schemes.Number + 1;
                // New schemes are named Scheme_ plus the new count. The file path is taken from
                // Directory.GetParent of TempFiles/<name>/ under the application data folder.
                LocalWCOSDir = "Scheme_" + Schemes.Number.ToString();
                bool nameTaken = true;
                // Appends _1 until neither the name nor the path matches an earlier slot. For
                // example, a taken Scheme_3 becomes Scheme_3_1, then Scheme_3_1_1. Only slots
                // below the new index are compared.
                while (nameTaken)
                {
                    nameTaken = false;
                    LocalListDir = System.Convert.ToString(
                        System.IO.Directory.GetParent(Myglobals.theApplicationData + @"/TempFiles/" + LocalWCOSDir + @"/"));
                    for (int Loop = 1; Loop < Schemes.Number; Loop++)
                    {
                        if ((LocalListDir == Schemes.Direction[Loop])
                            || (LocalWCOSDir == Schemes.Name[Loop]))
                        {
                            LocalWCOSDir = LocalWCOSDir + "_1";
                            nameTaken = true;
                            break;
                        }
                    }
                }
                // The new slot records the path, name, type, location and style given, so the
                // FindStyle0 lookups can find it right after this call.
                Schemes.Direction[Schemes.Number] = LocalListDir;
                Schemes.Name[Schemes.Number] = LocalWCOSDir;
                Schemes.Type[Schemes.Number] = Type;
                Schemes.ZorLevelValue[Schemes.Number] = ZorLevelValue;
                Schemes.Style[Schemes.Number] = Style;
            }
            else
            {
                // For an update, only the stored path is reused; the slot's other fields stay as
                // they were.
                LocalListDir = Schemes.Direction[ADD];
            }

            // ARCH
            if (Type == 1) SaveArch(1, LocalListDir);

            // ARCH ELEV
            if (Type == 2) SaveArchE(1, LocalListDir);
        }
    }
}
