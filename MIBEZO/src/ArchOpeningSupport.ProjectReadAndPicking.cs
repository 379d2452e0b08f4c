/*
 * Loads door, window and void types and their placed instances from a project text stream into the
 * arch-opening store. It also selects, deletes and picks those openings in plan, elevation and 3D
 * views. The reader is gated by a marker line: later markers add fields, and parsing stops
 * silently on the first bad value. Plan picking measures world distance against a zoom-scaled
 * tolerance. Elevation and 3D picking project each opening to a screen quad and prefer the
 * smallest quad under the cursor. Every selection path toggles through ToggleOpeningSelected, then
 * clears the shared static edit-gadget flags unless exactly one opening stays selected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    public static partial class ArchOpeningSupport
    {
        /// <summary>
        /// Reads one line per value in a fixed order: door types, window types, door instances,
        /// window instances, then void types and void instances for newer markers. All collections
        /// are 1-based, and each Number is set before its loop fills slots 1..Number.
        /// </summary>
        public static void TryReadFromProject(StreamReader sw)
        {
            long marker = sw.BaseStream.CanSeek ? sw.BaseStream.Position : -1;
            // The marker line is consumed even when it is not recognised and the method returns
            // early.
            string ifthereareopenings = sw.ReadLine();
            // The flags cascade: a V6 marker also sets v5 and v4, and V5 sets v4. V3 and V2 stand
            // alone. For example, a V5 file reads window shape, muntin bars and segments, but not
            // door leaf counts.
            bool v6 = ifthereareopenings == ProjectMarkerV6;
            bool v5 = ifthereareopenings == ProjectMarkerV5 || v6;
            bool v4 = ifthereareopenings == ProjectMarkerV4 || v5;
            bool v3 = ifthereareopenings == ProjectMarkerV3;
            bool v2 = ifthereareopenings == ProjectMarkerV2;
            // Only the base marker and V2 to V6 are accepted. A base-marker file has no void
            // section and no window shape block.
            if (ifthereareopenings != ProjectMarker && !v2 && !v3 && !v4)
                return;

            // Any conversion failure or read error ends parsing in the empty catch. Entries filled
            // before the failure keep their values, and MarkDirty is not reached.
            try
            {
                // Convert.ToInt32 of a null line (end of stream) yields 0, so a truncated file
                // produces zero-count sections instead of an exception here.
                int door_types = Convert.ToInt32(sw.ReadLine());
                ArchDoorS.Number = door_types;
                for (int i = 1; i <= door_types; i++)
                {
                    StructuralArchDoorType t = ArchOpeningStoreAccess.EnsureDoorType(i);
                    t.Name = sw.ReadLine() ?? "";
                    t.Width = Convert.ToDouble(sw.ReadLine());
                    t.Height = Convert.ToDouble(sw.ReadLine());
                    t.Thickness = Convert.ToDouble(sw.ReadLine());
                    t.Depth = Convert.ToDouble(sw.ReadLine());
                    t.SwingDegrees = Convert.ToDouble(sw.ReadLine());
                    // Only V6 files carry a leaf-count line. It is passed through
                    // NormalizedLeafCount, and older files get a single leaf.
                    t.LeafCount = v6 ? ArchDoorTypeSketch.NormalizedLeafCount(Convert.ToInt32(sw.ReadLine())) : 1;
                }

                int win_types = Convert.ToInt32(sw.ReadLine());
                ArchWindowS.Number = win_types;
                for (int i = 1; i <= win_types; i++)
                {
                    StructuralArchWindowType t = ArchOpeningStoreAccess.EnsureWindowType(i);
                    t.Name = sw.ReadLine() ?? "";
                    t.Width = Convert.ToDouble(sw.ReadLine());
                    t.Height = Convert.ToDouble(sw.ReadLine());
                    t.Thickness = Convert.ToDouble(sw.ReadLine());
                    t.Depth = Convert.ToDouble(sw.ReadLine());
                    t.SillHeight = Convert.ToDouble(sw.ReadLine());
                    // The shape and muntin block exists for V3 and for V4 or later, which always
                    // includes V5 and V6.
                    if (v3 || v4)
                    {
                        t.Shape = Convert.ToInt32(sw.ReadLine());
                        t.Diameter = Convert.ToDouble(sw.ReadLine());
                        t.ArchRise = Convert.ToDouble(sw.ReadLine());
                        t.ArchRadius = Convert.ToDouble(sw.ReadLine());
                        t.MuntinCols = Convert.ToInt32(sw.ReadLine());
                        t.MuntinRows = Convert.ToInt32(sw.ReadLine());
                        t.DivideArch = Convert.ToInt32(sw.ReadLine());
                        // V4 adds muntin thickness and the vertical and horizontal bar lists. The
                        // segment list is read only from V5 or later; V4 sets it to null.
                        if (v4)
                        {
                            t.MuntinThickness = Convert.ToDouble(sw.ReadLine());
                            t.MuntinV = ReadBarList(sw);
                            t.MuntinH = ReadBarList(sw);
                            t.MuntinSegs = v5 ? ReadSegList(sw) : null;
                        }
                        else
                        {
                            // V3 files have no muntin thickness line, so the same 0.04 default
                            // used for base files is applied.
                            t.MuntinThickness = 0.04;
                            t.MuntinV = null;
                            t.MuntinH = null;
                            t.MuntinSegs = null;
                        }
                        // Normalize runs only after every shape field is read, so it sees the
                        // complete window type.
                        ArchWindowTypeSketch.Normalize(t);
                    }
                    else
                    {
                        // Base and V2 files describe plain windows: shape 0, a single 1 by 1 pane,
                        // no arch, and no custom bars.
                        t.Shape = 0;
                        t.Diameter = 0;
                        t.ArchRise = 0;
                        t.ArchRadius = 0;
                        t.MuntinCols = 1;
                        t.MuntinRows = 1;
                        t.DivideArch = 0;
                        t.MuntinThickness = 0.04;
                        t.MuntinV = null;
                        t.MuntinH = null;
                        t.MuntinSegs = null;
                    }
                }

                // Each door instance takes seven lines. Selection is never stored in the file and
                // is reset to 0, so a loaded project starts with no doors selected.
                int shell_doors = Convert.ToInt32(sw.ReadLine());
                ShellArchDoor.Number = shell_doors;
                for (int i = 1; i <= shell_doors; i++)
                {
                    StructuralShellArchDoor d = ArchOpeningStoreAccess.EnsureDoor(i);
                    d.DoorTypeIndex = Convert.ToInt32(sw.ReadLine());
                    d.ShellArchIndex = Convert.ToInt32(sw.ReadLine());
                    d.OffsetAlong = Convert.ToDouble(sw.ReadLine());
                    d.SillHeight = Convert.ToDouble(sw.ReadLine());
                    d.SwingSide = Convert.ToInt32(sw.ReadLine());
                    d.SwingOut = Convert.ToInt32(sw.ReadLine());
                    d.Visible = Convert.ToInt32(sw.ReadLine());
                    d.Selected = 0;
                }

                // Window instances take five lines each, with no swing fields, and also start
                // unselected.
                int shell_windows = Convert.ToInt32(sw.ReadLine());
                ShellArchWindow.Number = shell_windows;
                for (int i = 1; i <= shell_windows; i++)
                {
                    StructuralShellArchWindow w = ArchOpeningStoreAccess.EnsureWindow(i);
                    w.WindowTypeIndex = Convert.ToInt32(sw.ReadLine());
                    w.ShellArchIndex = Convert.ToInt32(sw.ReadLine());
                    w.OffsetAlong = Convert.ToDouble(sw.ReadLine());
                    w.SillHeight = Convert.ToDouble(sw.ReadLine());
                    w.Visible = Convert.ToInt32(sw.ReadLine());
                    w.Selected = 0;
                }

                // Void types and void instances exist only in V2 or later files. For base files
                // the void collections keep their previous contents and counts.
                if (v2 || v3 || v4)
                {
                    int voidTypes = Convert.ToInt32(sw.ReadLine());
                    ArchOpeningS.Number = voidTypes;
                    for (int i = 1; i <= voidTypes; i++)
                    {
                        StructuralArchOpeningType t = ArchOpeningStoreAccess.EnsureOpeningType(i);
                        t.Name = sw.ReadLine() ?? "";
                        t.Width = Convert.ToDouble(sw.ReadLine());
                        t.Height = Convert.ToDouble(sw.ReadLine());
                        t.Thickness = Convert.ToDouble(sw.ReadLine());
                        t.Depth = Convert.ToDouble(sw.ReadLine());
                        t.SillHeight = Convert.ToDouble(sw.ReadLine());
                    }

                    // Void instances mirror window instances: type index, wall index, offset, sill
                    // height and visibility, five lines each.
                    int shellVoids = Convert.ToInt32(sw.ReadLine());
                    ShellArchOpening.Number = shellVoids;
                    for (int i = 1; i <= shellVoids; i++)
                    {
                        StructuralShellArchOpening o = ArchOpeningStoreAccess.EnsureOpening(i);
                        o.OpeningTypeIndex = Convert.ToInt32(sw.ReadLine());
                        o.ShellArchIndex = Convert.ToInt32(sw.ReadLine());
                        o.OffsetAlong = Convert.ToDouble(sw.ReadLine());
                        o.SillHeight = Convert.ToDouble(sw.ReadLine());
                        o.Visible = Convert.ToInt32(sw.ReadLine());
                        o.Selected = 0;
                    }
                }

                // The store is marked dirty only after the whole stream parsed without an
                // exception.
                ArchOpeningStoreAccess.MarkDirty();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes every door, window and void that is selected (state 1) and deletable. When at
        /// least one was removed, it resets the shared edit state and sets ifselected to 1. Passing
        /// rebuildSurfaces as false skips the wall surface rebuild, leaving it to the caller.
        /// </summary>
        public static void DeleteSelectedOpenings(ref int ifselected, bool rebuildSurfaces = true)
        {
            // When CanMutateOpenings refuses, nothing changes and ifselected is left untouched.
            if (!CanMutateOpenings()) return;
            bool deleted = false;
            // Each list is walked from its highest index down to 1. A RemoveAt at index i shifts
            // only the entries above i, and those have already been visited, so no entry is
            // skipped.
            for (int i = ShellArchDoor.Number; i >= 1; i--)
            {
                StructuralShellArchDoor d;
                if (!ArchOpeningStoreAccess.TryGetDoor(i, out d) || d == null) continue;
                // Both tests must hold: the entry must be in selected state 1 (state 2 is not
                // deleted here) and in the CanDelete visibility state.
                if (d.Selected == 1 && d.Visible == (int)Enums.DeleteMode.CanDelete)
                {
                    StructuralModelStore.Instance.Model.ShellArchDoors.RemoveAt(i);
                    deleted = true;
                }
            }
            for (int i = ShellArchWindow.Number; i >= 1; i--)
            {
                StructuralShellArchWindow w;
                if (!ArchOpeningStoreAccess.TryGetWindow(i, out w) || w == null) continue;
                if (w.Selected == 1 && w.Visible == (int)Enums.DeleteMode.CanDelete)
                {
                    StructuralModelStore.Instance.Model.ShellArchWindows.RemoveAt(i);
                    deleted = true;
                }
            }
            for (int i = ShellArchOpening.Number; i >= 1; i--)
            {
                StructuralShellArchOpening o;
                if (!ArchOpeningStoreAccess.TryGetOpening(i, out o) || o == null) continue;
                if (o.Selected == 1 && o.Visible == (int)Enums.DeleteMode.CanDelete)
                {
                    StructuralModelStore.Instance.Model.ShellArchOpenings.RemoveAt(i);
                    deleted = true;
                }
            }
            if (deleted)
            {
                // These resets run only when something was removed. Edit indices and gadget flags
                // could otherwise point at shifted or removed entries.
                ifselected = 1;
                EditDoorIndex = 0;
                EditWindowIndex = 0;
                EditVoidIndex = 0;
                HasOpeningEditGadgets = false;
                PreferOffsetEditOnElev = false;
                OpeningOffsetGadgetsOnElev = false;
                Myglobals.EditArchOpeningOffset = 0;
                ArchOpeningStoreAccess.MarkDirty();
                // Surfaces are rebuilt after MarkDirty, so the rebuild sees the opening lists with
                // deletions already made.
                if (rebuildSurfaces)
                    AmsDraw.MakeAllSurfaceArchWalls();
            }
        }

        /// <summary>
        /// Writes hala into Selected for every deletable door, window and void. It returns true if
        /// any of them was in state 1 or 2 before the overwrite, so callers learn whether the call
        /// changed a prior selection.
        /// </summary>
        public static bool SelectAllOpenings(int hala)
        {
            bool found = false;
            for (int i = 1; i <= ShellArchDoor.Number; i++)
            {
                StructuralShellArchDoor d;
                if (ArchOpeningStoreAccess.TryGetDoor(i, out d) && d != null && d.Visible == (int)Enums.DeleteMode.CanDelete)
                {
                    // The test reads the old state before it is replaced by hala. Reversing the
                    // two lines would make the result reflect hala instead.
                    if (d.Selected == 1 || d.Selected == 2) found = true;
                    d.Selected = hala;
                }
            }
            for (int i = 1; i <= ShellArchWindow.Number; i++)
            {
                StructuralShellArchWindow w;
                if (ArchOpeningStoreAccess.TryGetWindow(i, out w) && w != null && w.Visible == (int)Enums.DeleteMode.CanDelete)
                {
                    if (w.Selected == 1 || w.Selected == 2) found = true;
                    w.Selected = hala;
                }
            }
            for (int i = 1; i <= ShellArchOpening.Number; i++)
            {
                StructuralShellArchOpening o;
                if (ArchOpeningStoreAccess.TryGetOpening(i, out o) && o != null && o.Visible == (int)Enums.DeleteMode.CanDelete)
                {
                    if (o.Selected == 1 || o.Selected == 2) found = true;
                    o.Selected = hala;
                }
            }
            // Deselecting all also drops the edit gadgets and the elevation offset preferences,
            // because no single opening remains to edit.
            if (hala == (int)Enums.IfSelected.NoSelected)
            {
                PreferOffsetEditOnElev = false;
                OpeningOffsetGadgetsOnElev = false;
                HasOpeningEditGadgets = false;
            }
            // MarkDirty runs even when no opening matched.
            ArchOpeningStoreAccess.MarkDirty();
            return found;
        }

        /// <summary>
        /// Kind starts as Door, so on a miss isDoor is true as well; callers must check the return
        /// value first.
        /// </summary>
        public static bool TryHitOpening(double x, double y, double storyZ, out bool isDoor, out int index)
        {
            bool r = TryHitOpening(x, y, storyZ, out ArchOpeningKind kind, out index);
            isDoor = kind == ArchOpeningKind.Door;
            return r;
        }

        /// <summary>
        /// Plan-view pick at world point (x, y) on the story at storyZ. It scans doors, then
        /// windows, then voids, and keeps the smallest distance. Because the comparison is strict,
        /// an earlier kind wins ties; every footprint hit scores 0, so a door footprint hit beats a
        /// window footprint hit.
        /// </summary>
        public static bool TryHitOpening(double x, double y, double storyZ, out ArchOpeningKind kind, out int index)
        {
            kind = ArchOpeningKind.Door;
            index = 0;
            double best = 1e9;
            // The tolerance shrinks as the plan zoom grows and is floored at 0.02. For example,
            // Zoom2d 50 gives 3/50 = 0.06, Zoom2d 200 gives 0.015, which is raised to 0.02, and
            // any Zoom2d up to 1 gives 3.
            double tolerance = Math.Max(0.02, 3.0 / Math.Max(1.0, Myglobals.Zoom2d));

            for (int i = 1; i <= ShellArchDoor.Number; i++)
            {
                StructuralShellArchDoor d;
                if (!ArchOpeningStoreAccess.TryGetDoor(i, out d) || d == null || d.Visible != (int)Enums.DeleteMode.CanDelete)
                    continue;
                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(d.ShellArchIndex, out wall) || wall == null)
                    continue;
                // A wall belongs to the story when either of its first two points has a Z within
                // EndMargin of storyZ. A wall is skipped only when both are farther away.
                if (Math.Abs(wall.PointZReal[1] - storyZ) > EndMargin && Math.Abs(wall.PointZReal[2] - storyZ) > EndMargin)
                    continue;
                StructuralArchDoorType t;
                if (!ArchOpeningStoreAccess.TryGetDoorType(d.DoorTypeIndex, out t) || t == null)
                    continue;
                // DistanceToDoorHit returns 1e9 for a near-zero-length wall. Since best also
                // starts at 1e9 and the comparison is strict, such a door is never chosen.
                double dist = DistanceToDoorHit(wall, d, t, x, y);
                if (dist < best)
                {
                    best = dist;
                    kind = ArchOpeningKind.Door;
                    index = i;
                }
            }
            for (int i = 1; i <= ShellArchWindow.Number; i++)
            {
                StructuralShellArchWindow w;
                if (!ArchOpeningStoreAccess.TryGetWindow(i, out w) || w == null || w.Visible != (int)Enums.DeleteMode.CanDelete)
                    continue;
                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(w.ShellArchIndex, out wall) || wall == null)
                    continue;
                if (Math.Abs(wall.PointZReal[1] - storyZ) > EndMargin && Math.Abs(wall.PointZReal[2] - storyZ) > EndMargin)
                    continue;
                StructuralArchWindowType t;
                if (!ArchOpeningStoreAccess.TryGetWindowType(w.WindowTypeIndex, out t) || t == null)
                    continue;
                double dist = DistanceToWindowHit(wall, w, t, x, y);
                if (dist < best)
                {
                    best = dist;
                    kind = ArchOpeningKind.Window;
                    index = i;
                }
            }
            for (int i = 1; i <= ShellArchOpening.Number; i++)
            {
                StructuralShellArchOpening o;
                if (!ArchOpeningStoreAccess.TryGetOpening(i, out o) || o == null || o.Visible != (int)Enums.DeleteMode.CanDelete)
                    continue;
                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(o.ShellArchIndex, out wall) || wall == null)
                    continue;
                if (Math.Abs(wall.PointZReal[1] - storyZ) > EndMargin && Math.Abs(wall.PointZReal[2] - storyZ) > EndMargin)
                    continue;
                StructuralArchOpeningType t;
                if (!ArchOpeningStoreAccess.TryGetOpeningType(o.OpeningTypeIndex, out t) || t == null)
                    continue;
                double dist = DistanceToVoidHit(wall, o, t, x, y);
                if (dist < best)
                {
                    best = dist;
                    kind = ArchOpeningKind.Void;
                    index = i;
                }
            }
            // A candidate must exist and also lie within the zoom tolerance. The closest opening
            // is still rejected if it is farther than that.
            return index > 0 && best <= tolerance;
        }

        /// <summary>
        /// Plan click: toggles the picked opening and clears the elevation preferences, so any edit
        /// gadgets appear in plan. When TryGetSingleSelectedOpening reports false after the toggle,
        /// the gadgets are switched off.
        /// </summary>
        public static bool TryToggleSelectAt(double x, double y, double storyZ)
        {
            if (!TryHitOpening(x, y, storyZ, out ArchOpeningKind kind, out int index))
                return false;
            PreferOffsetEditOnElev = false;
            OpeningOffsetGadgetsOnElev = false;
            ToggleOpeningSelected(kind, index);
            if (!TryGetSingleSelectedOpening(out ArchOpeningKind _, out _))
            {
                PreferOffsetEditOnElev = false;
                HasOpeningEditGadgets = false;
            }
            return true;
        }

        /// <summary>
        /// Elevation click: PreferOffsetEditOnElev is set before the toggle so a single selection
        /// edits its offset on the elevation. When TryGetSingleSelectedOpening then reports false,
        /// all three flags are cleared again.
        /// </summary>
        public static bool TryToggleSelectAtElev(int screenX, int screenY)
        {
            if (!TryHitOpeningElev(screenX, screenY, out ArchOpeningKind kind, out int index))
                return false;
            PreferOffsetEditOnElev = true;
            ToggleOpeningSelected(kind, index);
            if (!TryGetSingleSelectedOpening(out ArchOpeningKind _, out _))
            {
                PreferOffsetEditOnElev = false;
                OpeningOffsetGadgetsOnElev = false;
                HasOpeningEditGadgets = false;
            }
            return true;
        }

        /// <summary>
        /// 3D click: same as the plan path, but when TryGetSingleSelectedOpening reports false only
        /// HasOpeningEditGadgets is cleared, because the elevation flags were already cleared
        /// before the toggle.
        /// </summary>
        public static bool TryToggleSelectAt3d(int screenX, int screenY, bool useNavProjection = false)
        {
            if (!TryHitOpening3d(screenX, screenY, useNavProjection, out ArchOpeningKind kind, out int index))
                return false;
            PreferOffsetEditOnElev = false;
            OpeningOffsetGadgetsOnElev = false;
            ToggleOpeningSelected(kind, index);
            if (!TryGetSingleSelectedOpening(out ArchOpeningKind _, out _))
                HasOpeningEditGadgets = false;
            return true;
        }

        public static bool TryHitOpening3d(int screenX, int screenY, bool useNavProjection, out bool isDoor, out int index)
        {
            bool r = TryHitOpening3d(screenX, screenY, useNavProjection, out ArchOpeningKind kind, out index);
            isDoor = kind == ArchOpeningKind.Door;
            return r;
        }

        /// <summary>
        /// Screen-space pick in 3D. For each visible wall with at least four points, every opening
        /// rectangle along the wall is projected to a screen quad. Among the quads that contain the
        /// cursor or pass within pad pixels of it, the one with the smallest screen area wins, so a
        /// small opening overlapping a larger one is preferred.
        /// </summary>
        public static bool TryHitOpening3d(int screenX, int screenY, bool useNavProjection, out ArchOpeningKind kind, out int index)
        {
            kind = ArchOpeningKind.Door;
            index = 0;
            float best = float.MaxValue;
            float mx = screenX;
            float my = screenY;
            // The expression always evaluates to 8, so the 3D pick margin is a fixed 8 pixels at
            // every zoom.
            float pad = Math.Max(5f, 8f);

            for (int w = 1; w <= ShellArch.Number; w++)
            {
                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(w, out wall) || wall == null) continue;
                if (wall.Visible != (int)Enums.DeleteMode.CanDelete || wall.PointNumbers < 4) continue;
                List<OpeningRect> openings = CollectOpenings(w);
                if (openings.Count == 0) continue;
                double len = WallLength(wall);
                if (len < 1e-9) continue;
                // The base Z comes from the lower of the first two points and the top Z from the
                // higher of points 3 and 4. The swap guards against walls stored with the top
                // below the base.
                double zBase = Math.Min(wall.PointZReal[1], wall.PointZReal[2]);
                double zTop = Math.Max(wall.PointZReal[3], wall.PointZReal[4]);
                if (zTop < zBase) { double t = zBase; zBase = zTop; zTop = t; }
                // u is the unit vector from point 1 to point 2 along the wall, and n = (-uy, ux)
                // is its left-hand normal. The leaf projection uses both to swing door leaves off
                // the wall.
                double ux = (wall.PointXReal[2] - wall.PointXReal[1]) / len;
                double uy = (wall.PointYReal[2] - wall.PointYReal[1]) / len;
                double nx = -uy;
                double ny = ux;
                foreach (OpeningRect op in openings)
                {
                    Point[] quad = ProjectOpeningQuad(wall, len, zBase, zTop, op.S0, op.S1, op.Z0, op.Z1, useNavProjection);
                    if (quad == null || quad.Length < 4) continue;
                    PointF[] q = ToPointF(quad);
                    bool inside = PointNearOrInQuad(q, mx, my, pad);
                    float area = QuadScreenArea(q);

                    // Door leaves are tested too, so a click on an open leaf standing away from
                    // the wall still picks the door. When a leaf is hit, the smaller of the leaf
                    // area and the opening area is used for ranking.
                    if (op.IsDoor)
                    {
                        float leafBest = float.MaxValue;
                        if (ArchDoorTypeSketch.NormalizedLeafCount(op.DoorLeafCount) <= 1)
                        {
                            PointF[] leaf = ProjectDoorLeaf3d(wall, len, zBase, zTop, ux, uy, nx, ny, op, useNavProjection);
                            if (leaf != null && PointNearOrInQuad(leaf, mx, my, pad))
                            {
                                inside = true;
                                leafBest = QuadScreenArea(leaf);
                            }
                        }
                        else
                        {
                            // A double door is split at the midpoint: leaf 0 hinges at S0 and leaf
                            // 1 hinges at S1, and both leaves reach to the middle.
                            double mid = 0.5 * (op.S0 + op.S1);
                            var leaves = new[]
                            {
                                (0, op.S0, mid),
                                (1, op.S1, mid),
                            };
                            foreach (var leaf in leaves)
                            {
                                PointF[] q2 = ProjectOneDoorLeaf3d(wall, len, zBase, zTop, ux, uy, nx, ny, op, leaf.Item1, leaf.Item2, leaf.Item3, useNavProjection);
                                if (q2 != null && PointNearOrInQuad(q2, mx, my, pad))
                                {
                                    inside = true;
                                    float la = QuadScreenArea(q2);
                                    if (la < leafBest) leafBest = la;
                                }
                            }
                        }
                        // leafBest stays at MaxValue when no leaf was hit, so the opening quad's
                        // own area is kept in that case.
                        if (inside && leafBest < area) area = leafBest;
                    }
                    if (!inside) continue;
                    if (area < best)
                    {
                        best = area;
                        kind = op.Kind;
                        index = op.InstanceIndex;
                    }
                }
            }
            // Unlike the plan pick there is no distance tolerance here. The pad margin alone
            // decides whether a quad counts.
            return index > 0;
        }

        /// <summary>
        /// Converts integer screen points to PointF so the float geometry helpers can use them.
        /// </summary>
        private static PointF[] ToPointF(Point[] pts)
        {
            var q = new PointF[pts.Length];
            for (int i = 0; i < pts.Length; i++)
                q[i] = new PointF(pts[i].X, pts[i].Y);
            return q;
        }

        /// <summary>
        /// Chooses the hinge edge from SwingSide: 0 hinges at S0, and any other value hinges at S1.
        /// The leaf is then projected as a single full-width leaf.
        /// </summary>
        private static PointF[] ProjectDoorLeaf3d(
            StructuralShellArchElement wall,
            double len,
            double zBase,
            double zTop,
            double ux,
            double uy,
            double nx,
            double ny,
            OpeningRect op,
            bool useNav)
        {
            int hingeSide = op.SwingSide;
            double hingeS = hingeSide == 0 ? op.S0 : op.S1;
            double freeS = hingeSide == 0 ? op.S1 : op.S0;
            return ProjectOneDoorLeaf3d(wall, len, zBase, zTop, ux, uy, nx, ny, op, hingeSide, hingeS, freeS, useNav);
        }

        /// <summary>
        /// Builds the screen quad of one open leaf in this order: hinge bottom, tip bottom, tip
        /// top, hinge top. The tip lies leafLen from the hinge along a direction rotated from the
        /// wall toward the swing side.
        /// </summary>
        private static PointF[] ProjectOneDoorLeaf3d(
            StructuralShellArchElement wall,
            double len,
            double zBase,
            double zTop,
            double ux,
            double uy,
            double nx,
            double ny,
            OpeningRect op,
            int hingeSide,
            double hingeS,
            double freeS,
            bool useNav)
        {
            // Leaf length is floored at 0.05, so a degenerate opening still yields a pickable
            // quad.
            double leafLen = Math.Max(0.05, Math.Abs(freeS - hingeS));
            double openDeg = op.SwingDegrees <= 0 ? 90 : op.SwingDegrees;
            // The leaf is drawn at 80% of the swing angle, and a non-positive swing is read as
            // 90°. For a 90° door, sweep is 72° (1.257 rad), giving cos 0.309 and sin 0.951. The
            // leaf therefore points mostly along the normal, with a little travel along the wall.
            double sweep = openDeg * Math.PI / 180.0 * 0.8;
            double outx = ux;
            double outy = uy;
            // For hinge side 1 the along-wall direction is reversed, so the leaf still leans from
            // its hinge toward the free edge.
            if (hingeSide == 1) { outx = -ux; outy = -uy; }
            double openNx = nx;
            double openNy = ny;
            // SwingOut 0 flips the normal, so the leaf opens to the wall's right-hand side instead
            // of its left.
            if (op.SwingOut == 0) { openNx = -nx; openNy = -ny; }
            double cosA = Math.Cos(sweep);
            double sinA = Math.Sin(sweep);
            double ex = outx * cosA + openNx * sinA;
            double ey = outy * cosA + openNy * sinA;

            var p0 = PointOnWallCenter(wall, len, zBase, zTop, hingeS, op.Z0);
            var p1 = PointOnWallCenter(wall, len, zBase, zTop, hingeS, op.Z1);
            var t0 = new Point3(p0.X + ex * leafLen, p0.Y + ey * leafLen, p0.Z);
            var t1 = new Point3(p1.X + ex * leafLen, p1.Y + ey * leafLen, p1.Z);
            Point a = ProjectPoint(p0, useNav);
            Point b = ProjectPoint(t0, useNav);
            Point c = ProjectPoint(t1, useNav);
            Point d = ProjectPoint(p1, useNav);
            return new[]
            {
                new PointF(a.X, a.Y),
                new PointF(b.X, b.Y),
                new PointF(c.X, c.Y),
                new PointF(d.X, d.Y),
            };
        }

        /// <summary>
        /// Flips one instance between Selected and NoSelected. Any state other than Selected,
        /// including 2, becomes Selected. Every kind that is not Door or Void is treated as a
        /// window.
        /// </summary>
        private static void ToggleOpeningSelected(ArchOpeningKind kind, int index)
        {
            if (kind == ArchOpeningKind.Door)
            {
                StructuralShellArchDoor d = ArchOpeningStoreAccess.EnsureDoor(index);
                d.Selected = d.Selected == (int)Enums.IfSelected.Selected
                    ? (int)Enums.IfSelected.NoSelected
                    : (int)Enums.IfSelected.Selected;
            }
            else if (kind == ArchOpeningKind.Void)
            {
                StructuralShellArchOpening o = ArchOpeningStoreAccess.EnsureOpening(index);
                o.Selected = o.Selected == (int)Enums.IfSelected.Selected
                    ? (int)Enums.IfSelected.NoSelected
                    : (int)Enums.IfSelected.Selected;
            }
            else
            {
                StructuralShellArchWindow w = ArchOpeningStoreAccess.EnsureWindow(index);
                w.Selected = w.Selected == (int)Enums.IfSelected.Selected
                    ? (int)Enums.IfSelected.NoSelected
                    : (int)Enums.IfSelected.Selected;
            }
            ArchOpeningStoreAccess.MarkDirty();
        }

        public static bool TryHitOpeningElev(int screenX, int screenY, out bool isDoor, out int index)
        {
            bool r = TryHitOpeningElev(screenX, screenY, out ArchOpeningKind kind, out index);
            isDoor = kind == ArchOpeningKind.Door;
            return r;
        }

        /// <summary>
        /// Elevation pick: same ranking as the 3D pick, taking the smallest projected area under
        /// the cursor. Only walls flagged InElev are included, and no door-leaf test is made, since
        /// quads come from ProjectOpeningElev.
        /// </summary>
        public static bool TryHitOpeningElev(int screenX, int screenY, out ArchOpeningKind kind, out int index)
        {
            kind = ArchOpeningKind.Door;
            index = 0;
            float best = float.MaxValue;
            float mx = screenX;
            float my = screenY;
            // The pad stays between 4 and 6 pixels. For example, Zoomelev up to 1 gives 6,
            // Zoomelev 1.2 gives 5, and Zoomelev 3 gives 2, which is raised to 4.
            float pad = Math.Max(4f, (float)(6.0 / Math.Max(1.0, Myglobals.Zoomelev)));

            for (int w = 1; w <= ShellArch.Number; w++)
            {
                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(w, out wall) || wall == null) continue;
                if (wall.Visible != (int)Enums.DeleteMode.CanDelete || wall.InElev == 0) continue;
                if (wall.PointNumbers < 4) continue;
                List<OpeningRect> openings = CollectOpenings(w);
                if (openings.Count == 0) continue;
                double len = WallLength(wall);
                if (len < 1e-9) continue;
                double zBase = Math.Min(wall.PointZReal[1], wall.PointZReal[2]);
                double zTop = Math.Max(wall.PointZReal[3], wall.PointZReal[4]);
                if (zTop < zBase) { double t = zBase; zBase = zTop; zTop = t; }
                foreach (OpeningRect op in openings)
                {
                    PointF[] q = ProjectOpeningElev(wall, len, zBase, zTop, op.S0, op.S1, op.Z0, op.Z1);
                    if (q == null || q.Length < 4) continue;
                    if (!PointNearOrInQuad(q, mx, my, pad)) continue;
                    float area = QuadScreenArea(q);
                    if (area < best)
                    {
                        best = area;
                        kind = op.Kind;
                        index = op.InstanceIndex;
                    }
                }
            }
            return index > 0;
        }

        /// <summary>
        /// True when the point lies inside the quad or within pad of any of its four edges. Only
        /// the first four points are used, so callers pass quads of at least four points.
        /// </summary>
        private static bool PointNearOrInQuad(PointF[] q, float x, float y, float pad)
        {
            if (PointInPolygonF(q, x, y)) return true;
            for (int i = 0; i < 4; i++)
            {
                PointF a = q[i];
                PointF b = q[(i + 1) % 4];
                if (DistPointToSegF(x, y, a.X, a.Y, b.X, b.Y) <= pad) return true;
            }
            return false;
        }

        /// <summary>
        /// Even-odd ray cast toward +X. Each edge whose Y span straddles y and whose crossing X
        /// lies to the right of the point flips the result.
        /// </summary>
        private static bool PointInPolygonF(PointF[] poly, float x, float y)
        {
            bool inside = false;
            int n = poly.Length;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                if ((poly[i].Y > y) != (poly[j].Y > y) &&
                    x < (poly[j].X - poly[i].X) * (y - poly[i].Y) / (poly[j].Y - poly[i].Y + 1e-12f) + poly[i].X)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// Distance to a segment. The point is projected onto the segment line, the parameter t is
        /// clamped to [0, 1], and the distance to that closest point is returned. For example,
        /// segment (0,0)-(10,0) and point (15,3) give t = 1.5, clamped to 1, so the distance is the
        /// square root of 34, about 5.83.
        /// </summary>
        private static float DistPointToSegF(float px, float py, float x1, float y1, float x2, float y2)
        {
            float vx = x2 - x1;
            float vy = y2 - y1;
            float len2 = vx * vx + vy * vy;
            // A segment shorter than about 0.001 is treated as a point, which avoids dividing by a
            // near-zero length.
            if (len2 < 1e-6f) return (float)Math.Sqrt((px - x1) * (px - x1) + (py - y1) * (py - y1));
            float t = ((px - x1) * vx + (py - y1) * vy) / len2;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            float cx = x1 + t * vx;
            float cy = y1 + t * vy;
            return (float)Math.Sqrt((px - cx) * (px - cx) + (py - cy) * (py - cy));
        }

        /// <summary>
        /// Shoelace area of the four points, made positive so winding order does not matter. For
        /// example, the square (0,0), (10,0), (10,10), (0,10) sums to 200, giving 100.
        /// </summary>
        private static float QuadScreenArea(PointF[] q)
        {
            float sum = 0;
            for (int i = 0; i < 4; i++)
            {
                PointF a = q[i];
                PointF b = q[(i + 1) % 4];
                sum += a.X * b.Y - b.X * a.Y;
            }
            return Math.Abs(sum) * 0.5f;
        }

        /// <summary>
        /// Tests whether a plan point lies on the wall band between distances s0 and s1 along the
        /// line from point 1 to point 2, within the half wall thickness on either side. Both bounds
        /// are widened by a zoom tolerance.
        /// </summary>
        private static bool PointInOpeningFootprint(
            StructuralShellArchElement wall,
            double s0,
            double s1,
            double x,
            double y)
        {
            double len = WallLength(wall);
            // An empty or inverted span (s1 at or below s0) never contains the point.
            if (len < 1e-9 || s1 <= s0) return false;
            double ux = (wall.PointXReal[2] - wall.PointXReal[1]) / len;
            double uy = (wall.PointYReal[2] - wall.PointYReal[1]) / len;
            double dx = x - wall.PointXReal[1];
            double dy = y - wall.PointYReal[1];
            double along = dx * ux + dy * uy;
            double nx = -uy;
            double ny = ux;
            double offsetPerp = dx * nx + dy * ny;
            // Half thickness is floored at EndMargin, so very thin walls remain clickable.
            double half = Math.Max(EndMargin, ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex));
            // At Zoom2d 100 the tolerance is 0.02. It falls toward the 0.002 floor only at zoom
            // 1000 and above.
            double tol = Math.Max(0.002, 2.0 / Math.Max(1.0, Myglobals.Zoom2d));
            if (along < s0 - tol || along > s1 + tol) return false;
            if (Math.Abs(offsetPerp) > half + tol) return false;
            return true;
        }

        /// <summary>
        /// Plan distance from (x, y) to a door. A click inside the door's wall footprint scores 0.
        /// Otherwise the result is the distance to the drawn leaf line, or to the nearer of two
        /// leaf lines for a double door.
        /// </summary>
        private static double DistanceToDoorHit(
            StructuralShellArchElement wall,
            StructuralShellArchDoor d,
            StructuralArchDoorType t,
            double x,
            double y)
        {
            double len = WallLength(wall);
            if (len < 1e-9) return 1e9;
            double w = t.Width * 0.5;
            // The door span is clamped to the wall. For example, width 0.9 at offset 0.2 gives w =
            // 0.45, s0 = max(0, -0.25) = 0 and s1 = 0.65 on a longer wall.
            double s0 = Math.Max(0.0, d.OffsetAlong - w);
            double s1 = Math.Min(len, d.OffsetAlong + w);
            if (PointInOpeningFootprint(wall, s0, s1, x, y))
                return 0.0;

            double ux = (wall.PointXReal[2] - wall.PointXReal[1]) / len;
            double uy = (wall.PointYReal[2] - wall.PointYReal[1]) / len;
            double nx = -uy;
            double ny = ux;
            double best = 1e9;
            // Leaf count is normalised first, so values of 1 or below take the single-leaf branch,
            // which uses the instance's own SwingSide.
            int n = ArchDoorTypeSketch.NormalizedLeafCount(t.LeafCount);
            if (n <= 1)
            {
                ArchDoorTypeSketch.GetLeafEnds(wall.PointXReal[1], wall.PointYReal[1], s0, s1,
                    ux, uy, nx, ny, d.SwingSide, d.SwingOut, t.SwingDegrees,
                    out double lx0, out double ly0, out double lx1, out double ly1);
                best = DistanceToSegment(lx0, ly0, lx1, ly1, x, y);
            }
            else
            {
                // The double door is split at the span midpoint. The left half is hinged on side 0
                // and the right half on side 1, matching the 3D leaf projection.
                double mid = 0.5 * (s0 + s1);
                ArchDoorTypeSketch.GetLeafEnds(wall.PointXReal[1], wall.PointYReal[1], s0, mid,
                    ux, uy, nx, ny, 0, d.SwingOut, t.SwingDegrees,
                    out double lx0, out double ly0, out double lx1, out double ly1);
                ArchDoorTypeSketch.GetLeafEnds(wall.PointXReal[1], wall.PointYReal[1], mid, s1,
                    ux, uy, nx, ny, 1, d.SwingOut, t.SwingDegrees,
                    out double rx0, out double ry0, out double rx1, out double ry1);
                best = Math.Min(DistanceToSegment(lx0, ly0, lx1, ly1, x, y),
                    DistanceToSegment(rx0, ry0, rx1, ry1, x, y));
            }
            return best;
        }
    }
}
