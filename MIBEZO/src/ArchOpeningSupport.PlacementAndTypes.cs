/*
 * Places doors, windows and plain openings on straight arch walls and keeps their instances in
 * step with the type catalogs. A plan point becomes a wall index plus a distance from the wall's
 * first point through TryHitWall or ProjectOffsetOnWall. The Add methods check that the cut fits,
 * append a record at the new last index and pass the wall to CommitNewOpeningOnWall. The commit
 * paths try an incremental mesh patch in Enhanced mode and otherwise fall back to a full surface
 * rebuild and an OpenGL refresh, with GDI surfaces rebuilt later on the UI thread. All stores are
 * 1-based and are walked up to their static Number counters, and records with a nonzero Visible
 * are skipped by most lookups.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.OpenGL.Enhanced;

namespace MIBEZO
{
    /// <summary>Insert doors/windows on recatangular arch story walls.</summary>
    public static partial class ArchOpeningSupport
    {
        /// <summary>
        /// Computes the plan segment and vertical range cut by one door, window or opening
        /// instance: the wall-space interval along the wall is mapped onto points 1 and 2 of its
        /// wall. Returns false when the instance, its type or its wall is missing or hidden, or
        /// when the clamped cut is thinner than EndMargin.
        /// </summary>
        public static bool TryGetInstanceCutBox(
            ArchOpeningKind kind, int index,
            out int wallIndex,
            out double x0, out double y0, out double x1, out double y1,
            out double z0, out double z1)
        {
            // Outputs are zeroed first, so every false return leaves them at zero.
            wallIndex = 0;
            x0 = y0 = x1 = y1 = z0 = z1 = 0;
            if (!TryReadInstanceCut(kind, index, out wallIndex, out var offset, out var width, out var height, out var sill))
                return false;
            // Points are read at indices 1 and 2, so the wall needs at least two points.
            if (!ShellArchStoreAccess.TryGetShellArch(wallIndex, out var ae) || ae == null || ae.PointNumbers < 2)
                return false;
            if (ae.Visible != 0)
                return false;

            double L = WallLength(ae);
            // L is the divisor for the unit direction below, so a zero-length wall is rejected
            // here.
            if (L < 1e-9)
                return false;

            GetWallZExtents(ae, out var wz0, out var wz1);
            // The cut is centred on the offset: offset 2.0 and width 0.9 give the interval 1.55 to
            // 2.45 before ClampOpening adjusts it against L.
            double hw = width * 0.5;
            double a0 = offset - hw;
            double a1 = offset + hw;
            ClampOpening(ref a0, ref a1, L);

            // A negative sill counts as 0, the height is at least EndMargin, and the top is capped
            // at the wall top; wall z 0..3, sill 1.0 and height 2.5 give z0 1.0, z2 3.5 and z1
            // 3.0.
            z0 = wz0 + Math.Max(0.0, sill);
            double z2 = z0 + Math.Max(EndMargin, height);
            z1 = Math.Min(wz1, z2);
            // Also rejects a cut whose clamping left it narrower or lower than EndMargin.
            if (a1 - a0 < EndMargin || z1 - z0 < EndMargin)
                return false;

            // Unit vector from point 1 to point 2; the corners are point 1 moved a0 and a1 along
            // it.
            double ux = (ae.PointXReal[2] - ae.PointXReal[1]) / L;
            double uy = (ae.PointYReal[2] - ae.PointYReal[1]) / L;
            x0 = ae.PointXReal[1] + ux * a0;
            y0 = ae.PointYReal[1] + uy * a0;
            x1 = ae.PointXReal[1] + ux * a1;
            y1 = ae.PointYReal[1] + uy * a1;
            return true;
        }

        /// <summary>
        /// Loads an instance and its type and returns the wall index, centre offset and cut size.
        /// Any kind other than Door or Window is read from the plain opening store. True only if
        /// the stored wall index is positive, but the outputs are filled either way once both
        /// records load.
        /// </summary>
        private static bool TryReadInstanceCut(ArchOpeningKind kind, int index, out int wallIndex,
            out double offset, out double width, out double height, out double sill)
        {
            wallIndex = 0;
            offset = width = height = sill = 0;
            // Stores are 1-based, so zero and negative indices never match.
            if (index <= 0)
                return false;

            if (kind == ArchOpeningKind.Door)
            {
                if (!ArchOpeningStoreAccess.TryGetDoor(index, out var ad) || ad == null)
                    return false;
                if (!ArchOpeningStoreAccess.TryGetDoorType(ad.DoorTypeIndex, out var adt) || adt == null)
                    return false;
                wallIndex = ad.ShellArchIndex;
                offset = ad.OffsetAlong;
                // Type dimensions not above EndMargin fall back to 0.9 by 2.1; a door's sill comes
                // only from the instance.
                width = adt.Width > EndMargin ? adt.Width : 0.9;
                height = adt.Height > EndMargin ? adt.Height : 2.1;
                sill = ad.SillHeight;
                return wallIndex > 0;
            }

            if (kind == ArchOpeningKind.Window)
            {
                if (!ArchOpeningStoreAccess.TryGetWindow(index, out var aw) || aw == null)
                    return false;
                if (!ArchOpeningStoreAccess.TryGetWindowType(aw.WindowTypeIndex, out var awt) || awt == null)
                    return false;
                // Window cut size comes from the sketch helper rather than straight from the type
                // fields.
                ArchWindowTypeSketch.GetCutSize(awt, out width, out height);
                wallIndex = aw.ShellArchIndex;
                offset = aw.OffsetAlong;
                // A positive instance sill wins; otherwise the type's sill is used.
                sill = aw.SillHeight > 0 ? aw.SillHeight : awt.SillHeight;
                return wallIndex > 0;
            }

            if (!ArchOpeningStoreAccess.TryGetOpening(index, out var ao) || ao == null)
                return false;
            if (!ArchOpeningStoreAccess.TryGetOpeningType(ao.OpeningTypeIndex, out var aot) || aot == null)
                return false;
            wallIndex = ao.ShellArchIndex;
            offset = ao.OffsetAlong;
            // Plain openings fall back to 1.0 by 1.2 and use the same sill rule as windows.
            width = aot.Width > EndMargin ? aot.Width : 1.0;
            height = aot.Height > EndMargin ? aot.Height : 1.2;
            sill = ao.SillHeight > 0 ? ao.SillHeight : aot.SillHeight;
            return wallIndex > 0;
        }
        /// <summary>
        /// Finds the wall whose centreline is nearest to a plan point on the given story, within a
        /// tolerance tied to the wall's thickness. Also returns the distance along that wall from
        /// its first point to the foot of the perpendicular.
        /// </summary>
        public static bool TryHitWall(double x, double y, double storyZ, out int wallIndex, out double offsetAlong)
        {
            wallIndex = 0;
            offsetAlong = 0;
            // Sentinel larger than any accepted distance, since accepted hits are limited to the
            // tolerance below.
            double best = 1e9;

            for (int i = 1; i <= ShellArch.Number; i++)
            {
                if (!ShellArchStoreAccess.TryGetShellArch(i, out var ae) || ae == null)
                    continue;
                if (ae.Visible != 0 || ae.PointNumbers < 2)
                    continue;
                // A wall belongs to the story when either end point's z lies within EndMargin of
                // storyZ.
                if (Math.Abs(ae.PointZReal[1] - storyZ) > EndMargin &&
                    Math.Abs(ae.PointZReal[2] - storyZ) > EndMargin)
                    continue;

                double px1 = ae.PointXReal[1], py1 = ae.PointYReal[1];
                double px2 = ae.PointXReal[2], py2 = ae.PointYReal[2];
                double dx = px2 - px1, dy = py2 - py1;
                double len2 = dx * dx + dy * dy;
                if (len2 < 1e-12)
                    continue;

                // Projection parameter clamped to the segment: wall (0,0)-(4,0) and point (1,0.1)
                // give t 0.25, foot (1,0), dist 0.1 and offsetAlong 1.0.
                double t = ((x - px1) * dx + (y - py1) * dy) / len2;
                if (t < 0) t = 0;
                if (t > 1) t = 1;
                double hx = px1 + t * dx, hy = py1 + t * dy;
                double dist = Math.Sqrt((x - hx) * (x - hx) + (y - hy) * (y - hy));
                double half = ArchWallStoreAccess.GetHalfThickness(ae.SectionIndex);
                // Tolerance is half the section thickness plus EndMargin, but never less than
                // 0.15.
                double need = Math.Max(0.15, half + EndMargin);
                if (dist > need)
                    continue;
                // The strict comparison keeps the lower-indexed wall when distances tie.
                if (dist < best)
                {
                    best = dist;
                    wallIndex = i;
                    offsetAlong = t * Math.Sqrt(len2);
                }
            }

            return wallIndex > 0;
        }

        /// <summary>
        /// Same clamped projection as TryHitWall for a known wall; the result lies between 0 and
        /// the wall length, and a degenerate wall gives 0.
        /// </summary>
        public static double ProjectOffsetOnWall(int wallIndex, double x, double y)
        {
            var ae = ShellArchStoreAccess.EnsureShellArch(wallIndex);
            double px1 = ae.PointXReal[1], py1 = ae.PointYReal[1];
            double px2 = ae.PointXReal[2], py2 = ae.PointYReal[2];
            double dx = px2 - px1, dy = py2 - py1;
            double len2 = dx * dx + dy * dy;
            if (len2 < 1e-12)
                return 0;
            double t = ((x - px1) * dx + (y - py1) * dy) / len2;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            return t * Math.Sqrt(len2);
        }

        /// <summary>
        /// Adds a door of the current draw type at offsetAlong on the wall. Returns false if
        /// mutation is blocked or the door does not fit. After a door is added, the return is the
        /// commit result, which is false when the full-rebuild fallback ran.
        /// </summary>
        public static bool AddArchDoor(int wallIndex, double offsetAlong)
        {
            if (!CanMutateOpenings())
                return false;
            // Default types are ensured before the range check so ArchDoorS.Number is populated.
            ArchOpeningStoreAccess.EnsureDefaultDoorTypes();

            int typeIdx = ArchDoorS.SelectedToDraw;
            // An out-of-range draw selection falls back to type 1.
            if (typeIdx < 1 || typeIdx > ArchDoorS.Number)
                typeIdx = 1;

            var dt = ArchOpeningStoreAccess.EnsureDoorType(typeIdx);
            var ae = ShellArchStoreAccess.EnsureShellArch(wallIndex);

            // The fit check uses the type's Width as stored, without the 0.9 fallback used when
            // cutting.
            if (!IsOpeningFullyOnWall(ae, dt.Width, offsetAlong))
                return false;

            // The count is raised first so EnsureDoor yields the record at the new last index.
            ShellArchDoor.Number++;
            var d = ArchOpeningStoreAccess.EnsureDoor(ShellArchDoor.Number);
            d.DoorTypeIndex = typeIdx;
            d.ShellArchIndex = wallIndex;
            d.OffsetAlong = offsetAlong;
            // New doors always sit on the floor; swing side and direction come from the current
            // draw settings.
            d.SillHeight = 0;
            d.SwingSide = ArchDoorS.SwingSideToDraw;
            d.SwingOut = ArchDoorS.SwingOutToDraw;
            d.Selected = 0;
            d.Visible = 0;

            return CommitNewOpeningOnWall(wallIndex);
        }
        /// <summary>
        /// Window counterpart of AddArchDoor; the fit check uses the sketch cut width and the new
        /// window copies its type's sill.
        /// </summary>
        public static bool AddArchWindow(int wallIndex, double offsetAlong)
        {
            if (!CanMutateOpenings())
                return false;
            ArchOpeningStoreAccess.EnsureDefaultWindowTypes();

            int typeIdx = ArchWindowS.SelectedToDraw;
            if (typeIdx < 1 || typeIdx > ArchWindowS.Number)
                typeIdx = 1;

            var wt = ArchOpeningStoreAccess.EnsureWindowType(typeIdx);
            var ae = ShellArchStoreAccess.EnsureShellArch(wallIndex);
            ArchWindowTypeSketch.GetCutSize(wt, out var cutW, out _);

            if (!IsOpeningFullyOnWall(ae, cutW, offsetAlong))
                return false;

            ShellArchWindow.Number++;
            var w = ArchOpeningStoreAccess.EnsureWindow(ShellArchWindow.Number);
            w.WindowTypeIndex = typeIdx;
            w.ShellArchIndex = wallIndex;
            w.OffsetAlong = offsetAlong;
            w.SillHeight = wt.SillHeight;
            w.Selected = 0;
            w.Visible = 0;

            return CommitNewOpeningOnWall(wallIndex);
        }

        /// <summary>
        /// Marks one visible door as selected for the type menu. When it was not already selected,
        /// every other door, window and opening is deselected first; when it already was, existing
        /// multi-selection is kept.
        /// </summary>
        public static bool SelectDoorForTypeMenu(int index)
        {
            if (!ArchOpeningStoreAccess.TryGetDoor(index, out var d) || d == null || d.Visible != 0)
                return false;

            if (d.Selected != 1)
            {
                for (int i = 1; i <= ShellArchDoor.Number; i++)
                {
                    if (ArchOpeningStoreAccess.TryGetDoor(i, out var o) && o != null)
                        o.Selected = i == index ? 1 : 0;
                }
                for (int i = 1; i <= ShellArchWindow.Number; i++)
                {
                    if (ArchOpeningStoreAccess.TryGetWindow(i, out var o) && o != null)
                        o.Selected = 0;
                }
                for (int i = 1; i <= ShellArchOpening.Number; i++)
                {
                    if (ArchOpeningStoreAccess.TryGetOpening(i, out var o) && o != null)
                        o.Selected = 0;
                }
            }

            d.Selected = 1;
            ArchOpeningStoreAccess.MarkDirty();
            return true;
        }

        /// <summary>Apply catalog entry <paramref name="typeIndex"/> to all selected doors and to the hover door.</summary>
        public static bool AssignSelectedDoorsType(int typeIndex, int cursorIndex)
        {
            if (!CanMutateOpenings())
                return false;
            ArchOpeningStoreAccess.EnsureDefaultDoorTypes();
            // Checked after the defaults are ensured, since ensuring may populate
            // ArchDoorS.Number.
            if (typeIndex < 1 || typeIndex > ArchDoorS.Number)
                return false;
            var draft = ArchOpeningStoreAccess.EnsureDoorType(typeIndex);
            if (draft == null)
                return false;

            // Same 0.9 width fallback as TryReadInstanceCut, used to re-clamp each offset.
            double cutW = draft.Width > EndMargin ? draft.Width : 0.9;
            bool any = false;
            bool hoverDone = false;
            for (int i = 1; i <= ShellArchDoor.Number; i++)
            {
                if (!ArchOpeningStoreAccess.TryGetDoor(i, out var d) || d == null || d.Visible != 0)
                    continue;
                // The hovered door is processed even if it is not selected.
                if (d.Selected != 1 && i != cursorIndex)
                    continue;
                if (!ApplyDoorTypeToInstance(d, draft, cutW, typeIndex))
                    continue;
                any = true;
                if (i == cursorIndex)
                    hoverDone = true;
            }

            // Second chance for the hover door when the loop did not apply it, for example when
            // its Visible is nonzero, which this path does not check.
            if (!hoverDone && cursorIndex >= 1 &&
                ArchOpeningStoreAccess.TryGetDoor(cursorIndex, out var dHover) &&
                dHover != null)
            {
                if (ApplyDoorTypeToInstance(dHover, draft, cutW, typeIndex))
                    any = true;
            }

            if (!any)
                return false;

            // The assigned type becomes the default for the next door drawn.
            ArchDoorS.Selected = typeIndex;
            ArchDoorS.SelectedToDraw = typeIndex;
            ArchOpeningStoreAccess.MarkDirty();
            // Type changes take the full surface rebuild path, not the incremental mesh patch.
            if (ShellArch.Number > 0)
                AmsDraw.MakeAllSurfaceArchWalls();
            InvalidateOpenGlBuilding();
            Myglobals.TheFileIsChanged = 1;
            return true;
        }

        /// <summary>
        /// The type index is written before the wall lookup, so a door whose wall is missing still
        /// gets the new type but reports false.
        /// </summary>
        private static bool ApplyDoorTypeToInstance(StructuralShellArchDoor d, StructuralArchDoorType t, double cutW, int typeIndex)
        {
            if (d == null || t == null || typeIndex < 1)
                return false;

            d.DoorTypeIndex = typeIndex;
            if (!ShellArchStoreAccess.TryGetShellArch(d.ShellArchIndex, out var ae) || ae == null)
                return false;

            // Offset re-clamped so the new width still fits on the wall.
            d.OffsetAlong = ClampOffsetOnWall(ae, cutW, d.OffsetAlong);
            return true;
        }

        /// <summary>
        /// Window counterpart of SelectDoorForTypeMenu, with the same exclusive-or-keep selection
        /// rule.
        /// </summary>
        public static bool SelectWindowForTypeMenu(int index)
        {
            if (!ArchOpeningStoreAccess.TryGetWindow(index, out var w) || w == null || w.Visible != 0)
                return false;

            if (w.Selected != 1)
            {
                for (int i = 1; i <= ShellArchDoor.Number; i++)
                {
                    if (ArchOpeningStoreAccess.TryGetDoor(i, out var o) && o != null)
                        o.Selected = 0;
                }
                for (int i = 1; i <= ShellArchWindow.Number; i++)
                {
                    if (ArchOpeningStoreAccess.TryGetWindow(i, out var o) && o != null)
                        o.Selected = i == index ? 1 : 0;
                }
                for (int i = 1; i <= ShellArchOpening.Number; i++)
                {
                    if (ArchOpeningStoreAccess.TryGetOpening(i, out var o) && o != null)
                        o.Selected = 0;
                }
            }

            w.Selected = 1;
            ArchOpeningStoreAccess.MarkDirty();
            return true;
        }

        /// <summary>Apply catalog entry <paramref name="typeIndex"/> to all selected windows and to the hover window.</summary>
        public static bool AssignSelectedWindowsType(int typeIndex, int cursorIndex)
        {
            if (!CanMutateOpenings())
                return false;
            ArchOpeningStoreAccess.EnsureDefaultWindowTypes();
            if (typeIndex < 1 || typeIndex > ArchWindowS.Number)
                return false;
            var draft = ArchOpeningStoreAccess.EnsureWindowType(typeIndex);
            if (draft == null)
                return false;

            // Window widths come from the sketch cut size, with no fallback value here.
            ArchWindowTypeSketch.GetCutSize(draft, out var cutW, out _);
            bool any = false;
            bool hoverDone = false;
            for (int i = 1; i <= ShellArchWindow.Number; i++)
            {
                if (!ArchOpeningStoreAccess.TryGetWindow(i, out var w) || w == null || w.Visible != 0)
                    continue;
                if (w.Selected != 1 && i != cursorIndex)
                    continue;
                if (!ApplyWindowTypeToInstance(w, draft, cutW, typeIndex))
                    continue;
                any = true;
                if (i == cursorIndex)
                    hoverDone = true;
            }

            // Same second chance for the hover window as on the door side.
            if (!hoverDone && cursorIndex >= 1 &&
                ArchOpeningStoreAccess.TryGetWindow(cursorIndex, out var wHover) &&
                wHover != null)
            {
                if (ApplyWindowTypeToInstance(wHover, draft, cutW, typeIndex))
                    any = true;
            }

            if (!any)
                return false;

            ArchWindowS.Selected = typeIndex;
            ArchWindowS.SelectedToDraw = typeIndex;
            ArchOpeningStoreAccess.MarkDirty();
            if (ShellArch.Number > 0)
                AmsDraw.MakeAllSurfaceArchWalls();
            InvalidateOpenGlBuilding();
            Myglobals.TheFileIsChanged = 1;
            return true;
        }

        /// <summary>
        /// Besides type and clamped offset, the instance sill is reset to the type's sill,
        /// replacing any per-instance value.
        /// </summary>
        private static bool ApplyWindowTypeToInstance(StructuralShellArchWindow w, StructuralArchWindowType t, double cutW, int typeIndex)
        {
            if (w == null || t == null || typeIndex < 1)
                return false;

            w.WindowTypeIndex = typeIndex;
            if (!ShellArchStoreAccess.TryGetShellArch(w.ShellArchIndex, out var ae) || ae == null)
                return false;

            w.OffsetAlong = ClampOffsetOnWall(ae, cutW, w.OffsetAlong);
            w.SillHeight = t.SillHeight;
            return true;
        }
        /// <summary>
        /// Plain-opening counterpart of AddArchDoor; the fit check uses the type's stored Width and
        /// the sill is copied from the type.
        /// </summary>
        public static bool AddArchOpening(int wallIndex, double offsetAlong)
        {
            if (!CanMutateOpenings())
                return false;
            ArchOpeningStoreAccess.EnsureDefaultOpeningTypes();

            int typeIdx = ArchOpeningS.SelectedToDraw;
            if (typeIdx < 1 || typeIdx > ArchOpeningS.Number)
                typeIdx = 1;

            var ot = ArchOpeningStoreAccess.EnsureOpeningType(typeIdx);
            var ae = ShellArchStoreAccess.EnsureShellArch(wallIndex);

            if (!IsOpeningFullyOnWall(ae, ot.Width, offsetAlong))
                return false;

            ShellArchOpening.Number++;
            var o = ArchOpeningStoreAccess.EnsureOpening(ShellArchOpening.Number);
            o.OpeningTypeIndex = typeIdx;
            o.ShellArchIndex = wallIndex;
            o.OffsetAlong = offsetAlong;
            o.SillHeight = ot.SillHeight;
            o.Selected = 0;
            o.Visible = 0;

            return CommitNewOpeningOnWall(wallIndex);
        }

        /// <summary>
        /// Marks the store dirty and refreshes the wall together with any walls
        /// ExpandStackedPlanPartners adds to the set. Returns true only when the Enhanced mesh
        /// cache was patched in place. Otherwise it rebuilds all wall surfaces and refreshes
        /// OpenGL, returning false even though the new record stays in the store.
        /// </summary>
        private static bool CommitNewOpeningOnWall(int wallIndex)
        {
            ArchOpeningStoreAccess.MarkDirty();
            var affected = new HashSet<int>();
            if (wallIndex > 0)
                affected.Add(wallIndex);
            ExpandStackedPlanPartners(affected);

            bool patched = false;
            try
            {
                // Incremental patching is tried only in Enhanced mode; an exception counts as not
                // patched.
                if (MainClass.RenderMode == GlRenderMode.Enhanced && affected.Count > 0)
                    patched = EnhancedArchMeshCache.TryRebuildWallsForOpenings(affected);
            }
            catch
            {
                patched = false;
            }

            if (patched)
            {
                try
                {
                    RenderForm.RefreshAllOpenAfterIncrementalMeshEdit();
                }
                catch
                {
                }

                // GDI surfaces are rebuilt later on the UI thread, here without an undo snapshot.
                DeferGdiArchWallSurfacesAfterOpeningEdit(false);
                return true;
            }

            try
            {
                AmsDraw.MakeAllSurfaceArchWalls();
            }
            catch
            {
            }

            // Fallback: full rebuild followed by the model-change refresh.
            InvalidateOpenGlBuilding();
            return false;
        }

        /// <summary>Splice arch walls in <paramref name="wallIds"/> into the OpenGL cache (no full rebuild).</summary>
        public static bool CommitNewArchWalls(HashSet<int> wallIds)
        {
            return CommitArchWallMeshUpdate(wallIds);
        }

        /// <summary>Rebuild dragged arch walls + shared-model faces (fast path after plan/elevation arch moves).</summary>
        public static bool CommitEditedArchWalls(HashSet<int> wallIds)
        {
            return CommitArchWallMeshUpdate(wallIds);
        }

        /// <summary>
        /// Null or empty sets return false with no refresh at all.
        /// </summary>
        public static bool CommitArchWallMeshUpdate(HashSet<int> wallIds)
        {
            if (wallIds == null || wallIds.Count == 0)
                return false;

            bool patched = false;
            try
            {
                if (MainClass.RenderMode == GlRenderMode.Enhanced)
                    patched = EnhancedArchMeshCache.TryAddArchWalls(wallIds);
            }
            catch
            {
                patched = false;
            }

            if (patched)
            {
                try
                {
                    RenderForm.RefreshAllOpenAfterIncrementalMeshEdit();
                }
                catch
                {
                }

                // Unlike the opening commit, this fast path requests an undo snapshot in the
                // deferred step.
                DeferGdiArchWallSurfacesAfterOpeningEdit(true);
                return true;
            }

            try
            {
                AmsDraw.MakeAllSurfaceArchWalls();
            }
            catch
            {
            }

            // Fallback rebuilds surfaces, then builds the mesh cache synchronously and redraws; if
            // either throws, the full model refresh runs instead.
            try
            {
                EnhancedArchMeshCache.BuildSynchronouslyAfterSurfacesReady();
                RenderForm.SoftRedrawAllOpenGlHosts();
            }
            catch
            {
                InvalidateOpenGlBuilding();
            }

            return false;
        }

        /// <summary>
        /// A wall counts as selected when the whole wall is selected or when any of its points is
        /// selected.
        /// </summary>
        public static HashSet<int> CollectSelectedArchWallIds()
        {
            var ids = new HashSet<int>();
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                if (!ShellArchStoreAccess.TryGetShellArch(i, out var ae) || ae == null)
                    continue;
                if (ae.Selected == 1)
                {
                    ids.Add(i);
                    continue;
                }
                int n = ae.PointNumbers;
                if (n < 1)
                    continue;
                for (int p = 1; p <= n; p++)
                {
                    // The length check guards PointSelected against having fewer slots than
                    // PointNumbers.
                    if (ae.PointSelected != null && p < ae.PointSelected.Length && ae.PointSelected[p] == 1)
                    {
                        ids.Add(i);
                        break;
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Queues the GDI wall surface rebuild, optional undo snapshot and the 2D and elevation
        /// redraws onto the main form's UI thread. Without a usable main form, or if queuing
        /// throws, surfaces are rebuilt immediately on the calling thread with no redraw.
        /// </summary>
        private static void DeferGdiArchWallSurfacesAfterOpeningEdit(bool snapshotUndo = true)
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                if (mf == null || mf.IsDisposed)
                {
                    try
                    {
                        AmsDraw.MakeAllSurfaceArchWalls();
                    }
                    catch
                    {
                    }
                    return;
                }

                mf.BeginInvoke(() =>
                {
                    try
                    {
                        // Checked again inside the callback because the form may be disposed
                        // before the queued work runs.
                        if (mf.IsDisposed)
                            return;
                        AmsDraw.MakeAllSurfaceArchWalls();
                        if (snapshotUndo)
                            mf.MakeTempFilesIfNotYetThisTurn(false);
                        var doDraw = new DROWcls();
                        doDraw.Render2d();
                        doDraw.Renderelev();
                    }
                    catch
                    {
                    }
                });
            }
            catch
            {
                try
                {
                    AmsDraw.MakeAllSurfaceArchWalls();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Model-change refresh that swallows any exception from the render hosts.
        /// </summary>
        private static void InvalidateOpenGlBuilding()
        {
            try
            {
                RenderForm.RefreshAllOpenAfterModelChange();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-clamps every door, window and opening to its wall using the current type widths, then
        /// rebuilds all surfaces. Instances whose wall or type cannot be loaded are left unchanged.
        /// </summary>
        public static void ApplyTypeCatalogToModel()
        {
            if (!CanMutateOpenings())
                return;
            for (int i = 1; i <= ShellArchDoor.Number; i++)
            {
                if (!ArchOpeningStoreAccess.TryGetDoor(i, out var d) || d == null)
                    continue;
                if (!ShellArchStoreAccess.TryGetShellArch(d.ShellArchIndex, out var ae) || ae == null)
                    continue;
                if (!ArchOpeningStoreAccess.TryGetDoorType(d.DoorTypeIndex, out var dt) || dt == null)
                    continue;
                // Doors use the type Width as stored and keep their own sill.
                d.OffsetAlong = ClampOffsetOnWall(ae, dt.Width, d.OffsetAlong);
            }
            for (int i = 1; i <= ShellArchWindow.Number; i++)
            {
                if (!ArchOpeningStoreAccess.TryGetWindow(i, out var w) || w == null)
                    continue;
                if (!ShellArchStoreAccess.TryGetShellArch(w.ShellArchIndex, out var ae) || ae == null)
                    continue;
                if (!ArchOpeningStoreAccess.TryGetWindowType(w.WindowTypeIndex, out var wt) || wt == null)
                    continue;
                ArchWindowTypeSketch.GetCutSize(wt, out var cutW, out _);
                w.OffsetAlong = ClampOffsetOnWall(ae, cutW, w.OffsetAlong);
                // Windows and plain openings both take the type's sill.
                w.SillHeight = wt.SillHeight;
            }
            for (int i = 1; i <= ShellArchOpening.Number; i++)
            {
                if (!ArchOpeningStoreAccess.TryGetOpening(i, out var o) || o == null)
                    continue;
                if (!ShellArchStoreAccess.TryGetShellArch(o.ShellArchIndex, out var ae) || ae == null)
                    continue;
                if (!ArchOpeningStoreAccess.TryGetOpeningType(o.OpeningTypeIndex, out var ot) || ot == null)
                    continue;
                o.OffsetAlong = ClampOffsetOnWall(ae, ot.Width, o.OffsetAlong);
                o.SillHeight = ot.SillHeight;
            }
            ArchOpeningStoreAccess.MarkDirty();
            if (ShellArch.Number > 0)
                AmsDraw.MakeAllSurfaceArchWalls();
            InvalidateOpenGlBuilding();
            Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>Count door instances that reference <paramref name="typeIndex"/>.</summary>
        public static int CountDoorsUsingType(int typeIndex)
        {
            // Type indices are 1-based, so zero or negative never match.
            if (typeIndex < 1)
                return 0;
            int n = 0;
            for (int i = 1; i <= ShellArchDoor.Number; i++)
            {
                if (!ArchOpeningStoreAccess.TryGetDoor(i, out var d) || d == null)
                    continue;
                if (d.DoorTypeIndex == typeIndex)
                    n++;
            }
            return n;
        }

        /// <summary>Re-point door instances after the draft door catalog was saved (e.g. indices shift after a delete).</summary>
        public static void RemapDoorInstancesFromDraftCatalog(IList<StructuralArchDoorType> draft)
        {
            if (draft == null || draft.Count == 0)
                return;
            // Maps each draft entry's stored Index to its new 1-based position; the first entry
            // wins when two share an old index. Entries with Index 1, 3 and 4 give 1 to 1, 3 to 2
            // and 4 to 3.
            var oldToNew = new Dictionary<int, int>();
            for (int i = 0; i < draft.Count; i++)
            {
                if (draft[i] == null)
                    continue;
                int oldIdx = draft[i].Index;
                if (oldIdx < 1)
                    continue;
                if (!oldToNew.ContainsKey(oldIdx))
                    oldToNew[oldIdx] = i + 1;
            }
            if (oldToNew.Count == 0)
                return;
            for (int j = 1; j <= ShellArchDoor.Number; j++)
            {
                if (!ArchOpeningStoreAccess.TryGetDoor(j, out var d) || d == null)
                    continue;
                // Doors whose type is absent from the map, such as one pointing at a deleted type,
                // keep their old index.
                if (oldToNew.TryGetValue(d.DoorTypeIndex, out int ni) && ni >= 1)
                    d.DoorTypeIndex = ni;
            }
            ArchOpeningStoreAccess.MarkDirty();
        }

        /// <summary>Count window instances that reference <paramref name="typeIndex"/>.</summary>
        public static int CountWindowsUsingType(int typeIndex)
        {
            if (typeIndex < 1)
                return 0;
            int n = 0;
            for (int i = 1; i <= ShellArchWindow.Number; i++)
            {
                if (!ArchOpeningStoreAccess.TryGetWindow(i, out var w) || w == null)
                    continue;
                if (w.WindowTypeIndex == typeIndex)
                    n++;
            }
            return n;
        }

        /// <summary>Re-point window instances after the draft window catalog was saved (e.g. indices shift after a delete).</summary>
        public static void RemapWindowInstancesFromDraftCatalog(IList<StructuralArchWindowType> draft)
        {
            if (draft == null || draft.Count == 0)
                return;
            // Same first-wins old-to-new map as for doors, built from the window draft.
            var oldToNew = new Dictionary<int, int>();
            for (int i = 0; i < draft.Count; i++)
            {
                if (draft[i] == null)
                    continue;
                int oldIdx = draft[i].Index;
                if (oldIdx < 1)
                    continue;
                if (!oldToNew.ContainsKey(oldIdx))
                    oldToNew[oldIdx] = i + 1;
            }
            if (oldToNew.Count == 0)
                return;
            for (int j = 1; j <= ShellArchWindow.Number; j++)
            {
                if (!ArchOpeningStoreAccess.TryGetWindow(j, out var w) || w == null)
                    continue;
                if (oldToNew.TryGetValue(w.WindowTypeIndex, out int ni) && ni >= 1)
                    w.WindowTypeIndex = ni;
            }
            ArchOpeningStoreAccess.MarkDirty();
        }

        /// <summary>
        /// The bool overload maps true to Door and false to Window; it never targets plain
        /// openings.
        /// </summary>
        public static void RemapTypesAfterCatalogDelete(bool doors, int deletedIndex)
        {
            RemapTypesAfterCatalogDelete(doors ? ArchOpeningKind.Door : ArchOpeningKind.Window, deletedIndex);
        }
    }
}
