/*
 * Tracks selection flags for model elements picked in the graphics view. ClearAll and AnySelected
 * walk the same stores in the same order: joints, frames and shells through the analysis bridge,
 * then arch walls, doors, windows, openings, stairs, roofs, railings, links and cables. ApplyHit
 * handles one pick. A miss clears the selection unless the pick is additive, and a hit rejected by
 * the visibility or section-box filters is ignored. Otherwise a non-additive pick clears first,
 * then the element is set to selected, or toggled off when additive and already selected. Frame
 * picks can spread to frames in the same Jaez or Aamood group, and IsSurfaceSelectedArch decides
 * whether a wall surface is drawn as selected.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;
using MIBEZO.Classes;
using MIBEZO.ShearWallDesigner;

namespace MIBEZO
{
    public static class GlSelection
    {
        public static void ClearAll()
        {
            // Bridge indices are 1-based, so each loop runs from 1 up to and including the count;
            // a count of zero skips the loop.
            int n = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= n; i++)
                StructuralModelAnalysisBridge.SetSelected(i, 0);

            int f = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= f; i++)
                StructuralModelAnalysisBridge.SetFrameSelected(i, 0);

            int s = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= s; i++)
            {
                StructuralModelAnalysisBridge.SetShellSelected(i, 0);
                // Each shell's per-edge flags are cleared along with the shell flag, so
                // ApplyShellHit never finds edge flags left over from an earlier selection.
                SetAllShellSelectedLines(i, 0);
            }

            // Store lookups that fail or return null are skipped, so an index with no element
            // costs nothing and raises no error.
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                StructuralShellArchElement wall;
                if (ShellArchStoreAccess.TryGetShellArch(i, out wall) && wall != null)
                    wall.Selected = 0;
            }
            for (int i = 1; i <= ShellArchDoor.Number; i++)
            {
                StructuralShellArchDoor d;
                if (ArchOpeningStoreAccess.TryGetDoor(i, out d) && d != null)
                    d.Selected = 0;
            }
            for (int i = 1; i <= ShellArchWindow.Number; i++)
            {
                StructuralShellArchWindow w;
                if (ArchOpeningStoreAccess.TryGetWindow(i, out w) && w != null)
                    w.Selected = 0;
            }
            for (int i = 1; i <= ShellArchOpening.Number; i++)
            {
                StructuralShellArchOpening o;
                if (ArchOpeningStoreAccess.TryGetOpening(i, out o) && o != null)
                    o.Selected = 0;
            }
            for (int i = 1; i <= Stair.Number; i++)
            {
                // A stair lookup that throws is swallowed per index, so one bad stair does not
                // stop the rest of the stairs or the later stores from being cleared.
                try
                {
                    StairElements stair;
                    if (StairStoreAccess.TryGetStair(i, out stair) && stair != null)
                        stair.Selected = 0;
                }
                catch { }
            }
            for (int i = 1; i <= Roof.Number; i++)
            {
                StructuralRoofElement roof;
                if (RoofStoreAccess.TryGet(i, out roof) && roof != null)
                    roof.Selected = 0;
            }
            for (int i = 1; i <= Railing.Number; i++)
            {
                StructuralRailingElement rail;
                if (RailingStoreAccess.TryGet(i, out rail) && rail != null)
                    rail.Selected = 0;
            }
            LinkElementStoreAccess.ClearSelection();
            // Any exception from the cable UI is ignored, so the MarkDirty call below still runs.
            try { CableUi.ClearSelection(); } catch { }

            // MarkDirty is called once, after all opening flags have been reset, rather than once
            // per element.
            ArchOpeningStoreAccess.MarkDirty();
        }

        /// <summary>
        /// Returns at the first selected element it finds. A joint counts with value 1 or 5, a roof
        /// with 1 or 2, and every other bridge or store element only with 1. Links count when their
        /// selected count is positive, and cables when either their selected count or Highlight is
        /// non-zero.
        /// </summary>
        public static bool AnySelected()
        {
            int n = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= n; i++)
            {
                int v = StructuralModelAnalysisBridge.GetSelected(i);
                if (v == 1 || v == 5) return true;
            }
            int f = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= f; i++)
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1) return true;
            int s = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= s; i++)
                if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1) return true;
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                StructuralShellArchElement wall;
                if (ShellArchStoreAccess.TryGetShellArch(i, out wall) && wall != null && wall.Selected == 1) return true;
            }
            for (int i = 1; i <= ShellArchDoor.Number; i++)
            {
                StructuralShellArchDoor d;
                if (ArchOpeningStoreAccess.TryGetDoor(i, out d) && d != null && d.Selected == 1) return true;
            }
            for (int i = 1; i <= ShellArchWindow.Number; i++)
            {
                StructuralShellArchWindow w;
                if (ArchOpeningStoreAccess.TryGetWindow(i, out w) && w != null && w.Selected == 1) return true;
            }
            for (int i = 1; i <= ShellArchOpening.Number; i++)
            {
                StructuralShellArchOpening o;
                if (ArchOpeningStoreAccess.TryGetOpening(i, out o) && o != null && o.Selected == 1) return true;
            }
            try
            {
                // Stairs are read here through the main form's StairElement array, not
                // StairStoreAccess as in ClearAll. With no main form, stairs are skipped. An
                // exception ends only the stair check and is swallowed, so roofs and the later
                // stores are still checked.
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null)
                {
                    for (int i = 1; i <= Stair.Number; i++)
                        if (mf.StairElement[i].Selected == 1) return true;
                }
            }
            catch { }
            for (int i = 1; i <= Roof.Number; i++)
            {
                StructuralRoofElement roof;
                if (RoofStoreAccess.TryGet(i, out roof) && roof != null &&
                    (roof.Selected == 1 || roof.Selected == 2)) return true;
            }
            for (int i = 1; i <= Railing.Number; i++)
            {
                StructuralRailingElement rail;
                if (RailingStoreAccess.TryGet(i, out rail) && rail != null &&
                    rail.Selected == 1) return true;
            }
            if (LinkElementStoreAccess.SelectedCount() > 0) return true;
            try { if (CableUi.SelectedCount() > 0 || CableUi.Highlight > 0) return true; } catch { }
            return false;
        }

        private static void SetAllShellSelectedLines(int shellIndex, int value)
        {
            // The number of edges is taken as the shell's point count, and edges are numbered 1
            // through that count.
            int count = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            for (int line = 1; line <= count; line++)
                StructuralModelAnalysisBridge.SetShellSelectedLine(shellIndex, line, value);
        }

        /// <summary>
        /// An EdgeIndex above zero means a single edge was picked. An additive click on an edge
        /// that is already flagged clears that edge and then scans the rest. The shell flag is
        /// dropped only when no edge remains, and the linked pier follows with 1 or 0. Example: a
        /// four-edge shell has edges 2 and 3 flagged and edge 2 is clicked additively. Edge 2 is
        /// cleared, edge 3 keeps any true, the shell stays 1 and the pier gets 1.
        /// </summary>
        private static void ApplyShellHit(GlPick.Hit hit, bool additive)
        {
            int s = hit.Index;
            int edge = hit.EdgeIndex;
            // Read before any change; only the whole-shell branch below uses it.
            int shellSelected = StructuralModelAnalysisBridge.GetShellSelected(s);

            if (edge > 0)
            {
                if (additive && StructuralModelAnalysisBridge.GetShellSelectedLine(s, edge) == 1)
                {
                    StructuralModelAnalysisBridge.SetShellSelectedLine(s, edge, 0);
                    bool any = false;
                    int count = StructuralModelAnalysisBridge.GetShellPointNumbers(s);
                    for (int line = 1; line <= count; line++)
                    {
                        if (StructuralModelAnalysisBridge.GetShellSelectedLine(s, line) == 1)
                        {
                            any = true;
                            break;
                        }
                    }
                    if (!any)
                        StructuralModelAnalysisBridge.SetShellSelected(s, 0);
                    PierViewOptions.ApplyLinkedPierSelection(s, any ? 1 : 0);
                }
                else
                {
                    // In a non-additive pick ClearAll has already run, so only this edge ends up
                    // flagged. An additive pick adds this edge to the ones already set.
                    StructuralModelAnalysisBridge.SetShellSelected(s, 1);
                    StructuralModelAnalysisBridge.SetShellSelectedLine(s, edge, 1);
                    PierViewOptions.ApplyLinkedPierSelection(s, 1);
                }
            }
            else
            {
                // This is a whole-shell toggle. It gives 0 only when the pick is additive and the
                // shell is already 1; otherwise it gives 1. The value is then copied to every edge
                // and to the linked pier.
                int val = additive && shellSelected == 1 ? 0 : 1;
                StructuralModelAnalysisBridge.SetShellSelected(s, val);
                SetAllShellSelectedLines(s, val);
                PierViewOptions.ApplyLinkedPierSelection(s, val);
            }
        }

        public static void ApplyHit(GlPick.Hit hit, bool additive)
        {
            if (hit.Kind == GlPick.Kind.None)
            {
                if (!additive) ClearAll();
                return;
            }
            // Both filters run before any clearing, so a pick on a hidden or filtered-out element
            // leaves the current selection untouched, even when the pick is not additive.
            if (!GlVisibility.IsHitPickable(hit.Kind, hit.Index)) return;
            if (!GlPick.PassesSectionBoxElementFilter(hit.Kind, hit.Index)) return;

            if (!additive) ClearAll();

            switch (hit.Kind)
            {
                case GlPick.Kind.Joint: {
                    // An additive pick deselects a joint whose value is the current select value,
                    // 1 or 5. Example: with the toolbar button off, sel is 1, and an additive pick
                    // on a joint holding 5 sets it to 0 instead of 1.
                    int sel = JointSelectValue();
                    int cur = StructuralModelAnalysisBridge.GetSelected(hit.Index);
                    if (additive && (cur == sel || cur == 1 || cur == 5))
                        StructuralModelAnalysisBridge.SetSelected(hit.Index, 0);
                    else
                        StructuralModelAnalysisBridge.SetSelected(hit.Index, sel);
                    break;
                }
                case GlPick.Kind.Frame: {
                    int fs = StructuralModelAnalysisBridge.GetFrameSelected(hit.Index);
                    int fNew = additive && fs == 1 ? 0 : 1;
                    StructuralModelAnalysisBridge.SetFrameSelected(hit.Index, fNew);
                    // The new value is passed on, so deselecting a frame also deselects the other
                    // frames in its group.
                    ApplyLinkedFrameGroupSelection(hit.Index, fNew);
                    break;
                }
                case GlPick.Kind.Shell:
                    ApplyShellHit(hit, additive);
                    break;
                case GlPick.Kind.ArchWall: {
                    StructuralShellArchElement wall;
                    if (ShellArchStoreAccess.TryGetShellArch(hit.Index, out wall) && wall != null)
                        wall.Selected = additive && wall.Selected == 1 ? 0 : 1;
                    break;
                }
                case GlPick.Kind.Door: {
                    // A door hit tries a door at this index first and falls back to a window at
                    // the same index; a window hit does the reverse.
                    SelectOpeningHit(hit.Index, additive, preferDoor: true);
                    break;
                }
                case GlPick.Kind.Window: {
                    SelectOpeningHit(hit.Index, additive, preferDoor: false);
                    break;
                }
                case GlPick.Kind.Opening: {
                    TryToggleVoid(hit.Index, additive);
                    break;
                }
                case GlPick.Kind.Stair: {
                    // Out-of-range indices are rejected before the store lookup, and lookup
                    // exceptions are swallowed like those in ClearAll.
                    if (hit.Index < 1 || hit.Index > Stair.Number) break;
                    try
                    {
                        StairElements stair;
                        if (StairStoreAccess.TryGetStair(hit.Index, out stair) && stair != null)
                        {
                            int sel = stair.Selected;
                            stair.Selected = additive && sel == 1 ? 0 : 1;
                        }
                    }
                    catch { }
                    break;
                }
                case GlPick.Kind.Roof: {
                    StructuralRoofElement roof;
                    if (RoofStoreAccess.TryGet(hit.Index, out roof) && roof != null)
                        roof.Selected = additive && roof.Selected == 1 ? 0 : 1;
                    break;
                }
                case GlPick.Kind.Railing: {
                    StructuralRailingElement rail;
                    if (RailingStoreAccess.TryGet(hit.Index, out rail) && rail != null)
                        rail.Selected = additive && rail.Selected == 1 ? 0 : 1;
                    break;
                }
                case GlPick.Kind.Link: {
                    StructuralLinkElement link;
                    if (LinkElementStoreAccess.TryGet(hit.Index, out link) && link != null)
                        link.Selected = additive && link.Selected == 1 ? 0 : 1;
                    break;
                }
                case GlPick.Kind.Cable: {
                    // The new state is true unless the pick is additive and the cable is already
                    // selected. ClearSelection is called again for non-additive picks because
                    // ClearAll swallows any cable failure. Highlight becomes this cable's index
                    // when selected and 0 when it is deselected.
                    bool nowSel = !(additive && CableUi.IsSelected(hit.Index));
                    if (!additive) CableUi.ClearSelection();
                    CableUi.SetSelected(hit.Index, nowSel);
                    CableUi.Highlight = nowSel ? hit.Index : 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns 5 when the main form exists and toolStripButton70 is checked. It returns 1
        /// otherwise, including when the form lookup throws.
        /// </summary>
        private static int JointSelectValue()
        {
            try
            {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null && mf.toolStripButton70 != null && mf.toolStripButton70.Checked)
                    return 5;
            }
            catch { }
            return 1;
        }

        public static void ApplyLinkedFrameGroupSelection(int frameIndex, int selected)
        {
            // Indices below 1 do nothing. When both group modes are on, both kinds of group
            // spreading are applied to the same frame.
            if (frameIndex < 1) return;
            if (Jaez.SelectByJawaez == 1)
                SelectFramesSharingJaez(frameIndex, selected);
            if (Aamood.SelectByAamood == 1)
                SelectFramesSharingAamood(frameIndex, selected);
        }

        /// <summary>
        /// After selection marks frames, expand by Jaez/Aamood group membership.
        /// </summary>
        public static void ExpandSelectedFramesByLinkedGroups()
        {
            // Works in two passes. The first collects the group names of every frame already
            // marked 1, and the second marks 1 on every frame whose group name is in those sets.
            // The sets are fixed after the first pass, so a frame selected in the second pass does
            // not add its own group. This method only selects and never clears. Example: if frames
            // 3 and 7 share group "A" and only frame 3 is selected, frame 7 becomes 1.
            if (Jaez.SelectByJawaez != 1 && Aamood.SelectByAamood != 1)
                return;

            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            if (frameCount < 1) return;

            HashSet<string> jaezGroups = null;
            HashSet<string> aamoodGroups = null;
            if (Jaez.SelectByJawaez == 1)
                jaezGroups = new HashSet<string>(StringComparer.Ordinal);
            if (Aamood.SelectByAamood == 1)
                aamoodGroups = new HashSet<string>(StringComparer.Ordinal);

            for (int f = 1; f <= frameCount; f++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(f) != 1) continue;
                if (jaezGroups != null)
                {
                    string j = TryGetFrameInJaez(f);
                    if (IsJaezGroupName(j)) jaezGroups.Add(j);
                }
                if (aamoodGroups != null)
                {
                    string m = TryGetFrameInAamood(f);
                    if (IsAamoodGroupName(m)) aamoodGroups.Add(m);
                }
            }

            // With no valid group names collected, the second pass would change nothing, so it is
            // skipped.
            if ((jaezGroups == null || jaezGroups.Count == 0) &&
                (aamoodGroups == null || aamoodGroups.Count == 0))
                return;

            for (int f = 1; f <= frameCount; f++)
            {
                if (jaezGroups != null && jaezGroups.Count > 0)
                {
                    string j = TryGetFrameInJaez(f);
                    if (IsJaezGroupName(j) && jaezGroups.Contains(j))
                        StructuralModelAnalysisBridge.SetFrameSelected(f, 1);
                }
                if (aamoodGroups != null && aamoodGroups.Count > 0)
                {
                    string m = TryGetFrameInAamood(f);
                    if (IsAamoodGroupName(m) && aamoodGroups.Contains(m))
                        StructuralModelAnalysisBridge.SetFrameSelected(f, 1);
                }
            }
        }

        public static bool IsJaezGroupFrame(int frameIndex)
        {
            return IsJaezGroupName(TryGetFrameInJaez(frameIndex));
        }

        public static bool IsAamoodGroupFrame(int frameIndex)
        {
            return IsAamoodGroupName(TryGetFrameInAamood(frameIndex));
        }

        private static void SelectFramesSharingJaez(int frameIndex, int selected)
        {
            // Compares names with ordinal string equality. The picked frame is skipped because
            // ApplyHit has already set it.
            string group = TryGetFrameInJaez(frameIndex);
            if (!IsJaezGroupName(group)) return;
            int n = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= n; i++)
            {
                if (i == frameIndex) continue;
                string g = TryGetFrameInJaez(i);
                if (g == group)
                    StructuralModelAnalysisBridge.SetFrameSelected(i, selected);
            }
        }

        private static void SelectFramesSharingAamood(int frameIndex, int selected)
        {
            // Same as the Jaez version, but keyed on the frame's Aamood name, with its own
            // reserved name excluded.
            string member = TryGetFrameInAamood(frameIndex);
            if (!IsAamoodGroupName(member)) return;
            int n = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= n; i++)
            {
                if (i == frameIndex) continue;
                string m = TryGetFrameInAamood(i);
                if (m == member)
                    StructuralModelAnalysisBridge.SetFrameSelected(i, selected);
            }
        }

        /// <summary>
        /// Any exception from the bridge becomes null, which the name checks below treat as "no
        /// group".
        /// </summary>
        private static string TryGetFrameInJaez(int frameIndex)
        {
            try { return StructuralModelAnalysisBridge.GetFrameInJaez(frameIndex); }
            catch { return null; }
        }

        private static string TryGetFrameInAamood(int frameIndex)
        {
            try { return StructuralModelAnalysisBridge.GetFrameInAamood(frameIndex); }
            catch { return null; }
        }

        private static bool IsJaezGroupName(string name)
        {
            // An empty name, or the literal "COLUMN", is not a group, so such frames never pull in
            // other frames.
            return !string.IsNullOrEmpty(name) && name != "COLUMN";
        }

        private static bool IsAamoodGroupName(string name)
        {
            // An empty name, or the literal "JAEZ", is not an Aamood group.
            return !string.IsNullOrEmpty(name) && name != "JAEZ";
        }

        private static void SelectOpeningHit(int index, bool additive, bool preferDoor)
        {
            if (preferDoor)
            {
                if (TryToggleDoor(index, additive)) return;
                TryToggleWindow(index, additive);
            }
            else
            {
                if (TryToggleWindow(index, additive)) return;
                TryToggleDoor(index, additive);
            }
        }

        /// <summary>
        /// Returns false when no door exists at the index, so SelectOpeningHit can try the other
        /// kind; MarkDirty runs only when a flag was written.
        /// </summary>
        private static bool TryToggleDoor(int index, bool additive)
        {
            StructuralShellArchDoor d;
            if (!ArchOpeningStoreAccess.TryGetDoor(index, out d) || d == null) return false;
            d.Selected = additive && d.Selected == 1 ? 0 : 1;
            ArchOpeningStoreAccess.MarkDirty();
            return true;
        }

        private static bool TryToggleWindow(int index, bool additive)
        {
            StructuralShellArchWindow w;
            if (!ArchOpeningStoreAccess.TryGetWindow(index, out w) || w == null) return false;
            w.Selected = additive && w.Selected == 1 ? 0 : 1;
            ArchOpeningStoreAccess.MarkDirty();
            return true;
        }

        private static bool TryToggleVoid(int index, bool additive)
        {
            StructuralShellArchOpening o;
            if (!ArchOpeningStoreAccess.TryGetOpening(index, out o) || o == null) return false;
            o.Selected = additive && o.Selected == 1 ? 0 : 1;
            ArchOpeningStoreAccess.MarkDirty();
            return true;
        }

        public static bool IsSurfaceSelectedArch(int surfaceIndex)
        {
            // Returns true straight away when the surface's owning wall is selected. A wallIndex
            // of 0 or less skips this check.
            int wallIndex = SurfaceArchWall.InShellArch[surfaceIndex];
            StructuralShellArchElement wall;
            if (wallIndex > 0 && ShellArchStoreAccess.TryGetShellArch(wallIndex, out wall) && wall != null &&
                wall.Selected == 1)
                return true;

            // Only surfaces with Texture 1 or 2 go on to the opening test; any other surface of an
            // unselected wall is not selected.
            if (SurfaceArchWall.Texture[surfaceIndex] != 1 && SurfaceArchWall.Texture[surfaceIndex] != 2)
                return false;

            StructuralShellArchElement wall2;
            // The wall is looked up again without the wallIndex > 0 guard, so a missing wall makes
            // the lookup fail and the method returns false.
            if (!ShellArchStoreAccess.TryGetShellArch(wallIndex, out wall2) || wall2 == null) return false;
            double wallLength = ArchOpeningSupport.WallLength(wall2);
            // A wall of zero length has no direction to project onto, and it would divide by zero
            // below.
            if (wallLength < 1e-9) return false;

            int np = SurfaceArchWall.PointNumbers[surfaceIndex];
            // A surface with no points has no centroid, and np would be a zero divisor.
            if (np < 1) return false;
            double cx = 0, cy = 0, cz = 0;
            for (int p = 1; p <= np; p++)
            {
                cx += SurfaceArchWall.XReal[surfaceIndex, p];
                cy += SurfaceArchWall.YReal[surfaceIndex, p];
                cz += SurfaceArchWall.ZReal[surfaceIndex, p];
            }
            cx /= np; cy /= np; cz /= np;

            // The unit direction runs from the wall's point 1 to its point 2. cs is the centroid's
            // distance along that line, and cz is used directly as the height. Example: a wall
            // from (0,0) to (4,0) has length 4, wx = 1 and wy = 0, so a centroid at x = 1.5 gives
            // cs = 1.5.
            double wx = (wall2.PointXReal[2] - wall2.PointXReal[1]) / wallLength;
            double wy = (wall2.PointYReal[2] - wall2.PointYReal[1]) / wallLength;
            double cs = (cx - wall2.PointXReal[1]) * wx + (cy - wall2.PointYReal[1]) * wy;

            // An opening counts only if it is selected, its Visible value is 0 and its selection
            // wash is not suppressed. The door, void and window cases differ only in the store and
            // the kind passed to the suppression check.
            foreach (var o in ArchOpeningSupport.CollectOpenings(wallIndex))
            {
                bool selected;
                if (o.IsDoor)
                {
                    StructuralShellArchDoor d;
                    selected = ArchOpeningStoreAccess.TryGetDoor(o.InstanceIndex, out d) && d != null &&
                               d.Selected == 1 && d.Visible == 0 &&
                               !GlArchOpeningGrip.SuppressSelectionWash(ArchOpeningSupport.ArchOpeningKind.Door, o.InstanceIndex);
                }
                else if (o.IsVoid)
                {
                    StructuralShellArchOpening vo;
                    selected = ArchOpeningStoreAccess.TryGetOpening(o.InstanceIndex, out vo) && vo != null &&
                               vo.Selected == 1 && vo.Visible == 0 &&
                               !GlArchOpeningGrip.SuppressSelectionWash(ArchOpeningSupport.ArchOpeningKind.Void, o.InstanceIndex);
                }
                else
                {
                    StructuralShellArchWindow w;
                    selected = ArchOpeningStoreAccess.TryGetWindow(o.InstanceIndex, out w) && w != null &&
                               w.Selected == 1 && w.Visible == 0 &&
                               !GlArchOpeningGrip.SuppressSelectionWash(ArchOpeningSupport.ArchOpeningKind.Window, o.InstanceIndex);
                }
                if (!selected) continue;

                // The opening's span is widened by 0.02 on every side, so a centroid on or just
                // outside an edge still matches. Example: with S0 = 1, S1 = 2 and cs = 2.01, the
                // surface counts as inside.
                const double eps = 0.02;
                if (cs >= o.S0 - eps && cs <= o.S1 + eps && cz >= o.Z0 - eps && cz <= o.Z1 + eps)
                    return true;
            }
            return false;
        }
    }
}
