/*
 * Moves, checks and reads the along-wall position of doors, windows and voids, draws windows and
 * voids in plan, and writes opening types and instances to a project stream. Mutators pass
 * CanMutateOpenings, fetch the instance, its host wall and its type, and test the footprint with
 * IsOpeningFullyOnWall. They then store OffsetAlong, call MarkDirty and set TheFileIsChanged to 1,
 * and any failed step returns false with nothing changed. Selection helpers report an opening only
 * when exactly one is selected across all kinds. Drawing a void with edit gadgets makes it the
 * edited opening, which steers TryApplyOpeningOffset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Model = MIBEZO.Core.Model;

namespace MIBEZO
{
    public static partial class ArchOpeningSupport
    {
        /// <summary>Inverte o sentido de abertura da porta em edição.</summary>
        public static bool FlipSelectedDoorSwing()
        {
            // Every mutator here starts with this gate and returns false without side effects when
            // it fails.
            if (!CanMutateOpenings())
                return false;

            // Edit indices are 1-based, so a value below 1 means no door is being edited and the
            // store lookup is skipped.
            if (EditDoorIndex < 1
                || !Model.ArchOpeningStoreAccess.TryGetDoor(EditDoorIndex, out var door)
                || door == null)
                return false;

            // Any nonzero value becomes 0 and 0 becomes 1, so a stored 2 flips to 0 rather than to
            // 1.
            door.SwingOut = (door.SwingOut == 0) ? 1 : 0;
            // The dirty mark and the file-changed flag are set only after the value is written, so
            // a false return leaves both untouched.
            Model.ArchOpeningStoreAccess.MarkDirty();
            Myglobals.TheFileIsChanged = 1;
            return true;
        }

        /// <summary>Aplica o deslocamento ao longo da parede à porta ou janela indicada.</summary>
        /// <param name="isDoor">Compatibilidade: true = porta.</param>
        public static bool TrySetOpeningOffset(bool isDoor, int index, double offsetAlong)
        {
            // The boolean form cannot reach voids: false always maps to a window.
            return TrySetOpeningOffset(isDoor ? ArchOpeningKind.Door : ArchOpeningKind.Window, index, offsetAlong);
        }

        /// <summary>
        /// Each kind is checked against the width it uses for its footprint: door type Width, void
        /// type Width, and for windows the cut width from GetCutSize. An offset outside the allowed
        /// centre range returns false and keeps the old OffsetAlong. Any kind other than Door or
        /// Void is treated as a window.
        /// </summary>
        public static bool TrySetOpeningOffset(ArchOpeningKind kind, int index, double offsetAlong)
        {
            if (!CanMutateOpenings())
                return false;

            if (kind == ArchOpeningKind.Door)
            {
                if (!Model.ArchOpeningStoreAccess.TryGetDoor(index, out var door) || door == null)
                    return false;
                // The wall comes from the opening's own ShellArchIndex, so the range check uses
                // the host wall's length, not a wall chosen by the caller.
                if (!Model.ShellArchStoreAccess.TryGetShellArch(door.ShellArchIndex, out var wall) || wall == null)
                    return false;
                if (!Model.ArchOpeningStoreAccess.TryGetDoorType(door.DoorTypeIndex, out var dt) || dt == null)
                    return false;

                if (!IsOpeningFullyOnWall(wall, dt.Width, offsetAlong))
                    return false;

                door.OffsetAlong = offsetAlong;
                Model.ArchOpeningStoreAccess.MarkDirty();
                Myglobals.TheFileIsChanged = 1;
                return true;
            }

            if (kind == ArchOpeningKind.Void)
            {
                if (!Model.ArchOpeningStoreAccess.TryGetOpening(index, out var op) || op == null)
                    return false;
                if (!Model.ShellArchStoreAccess.TryGetShellArch(op.ShellArchIndex, out var wall2) || wall2 == null)
                    return false;
                if (!Model.ArchOpeningStoreAccess.TryGetOpeningType(op.OpeningTypeIndex, out var ot) || ot == null)
                    return false;

                if (!IsOpeningFullyOnWall(wall2, ot.Width, offsetAlong))
                    return false;

                op.OffsetAlong = offsetAlong;
                Model.ArchOpeningStoreAccess.MarkDirty();
                Myglobals.TheFileIsChanged = 1;
                return true;
            }

            if (!Model.ArchOpeningStoreAccess.TryGetWindow(index, out var win) || win == null)
                return false;
            if (!Model.ShellArchStoreAccess.TryGetShellArch(win.ShellArchIndex, out var wallW) || wallW == null)
                return false;
            if (!Model.ArchOpeningStoreAccess.TryGetWindowType(win.WindowTypeIndex, out var wtCut) || wtCut == null)
                return false;

            // Windows are measured by their cut width, the same value DrawWindowPlan uses for the
            // drawn span.
            double cutW, cutH;
            ArchWindowTypeSketch.GetCutSize(wtCut, out cutW, out cutH);
            if (!IsOpeningFullyOnWall(wallW, cutW, offsetAlong))
                return false;

            win.OffsetAlong = offsetAlong;
            Model.ArchOpeningStoreAccess.MarkDirty();
            Myglobals.TheFileIsChanged = 1;
            return true;
        }

        /// <summary>
        /// Aplica o deslocamento ao vão em edição, validado com a geometria da parede e do tipo.
        /// </summary>
        public static bool TryApplyOpeningOffset(double offsetAlong)
        {
            if (!CanMutateOpenings())
                return false;

            // The edit indices are tried in the order door, window, void, and only the first that
            // is at least 1 is used. If that lookup fails the method returns false without falling
            // back to a later kind. DrawVoidEditGadgets zeroes the door and window indices, which
            // is how a void drawn with gadgets reaches its branch.
            if (EditDoorIndex >= 1)
            {
                if (!Model.ArchOpeningStoreAccess.TryGetDoor(EditDoorIndex, out var door) || door == null)
                    return false;
                if (!Model.ShellArchStoreAccess.TryGetShellArch(door.ShellArchIndex, out var wall) || wall == null)
                    return false;
                if (!Model.ArchOpeningStoreAccess.TryGetDoorType(door.DoorTypeIndex, out var dt) || dt == null)
                    return false;

                if (!IsOpeningFullyOnWall(wall, dt.Width, offsetAlong))
                    return false;

                door.OffsetAlong = offsetAlong;
                Model.ArchOpeningStoreAccess.MarkDirty();
                Myglobals.TheFileIsChanged = 1;
                return true;
            }

            if (EditWindowIndex >= 1)
            {
                if (!Model.ArchOpeningStoreAccess.TryGetWindow(EditWindowIndex, out var win) || win == null)
                    return false;
                if (!Model.ShellArchStoreAccess.TryGetShellArch(win.ShellArchIndex, out var wall) || wall == null)
                    return false;
                if (!Model.ArchOpeningStoreAccess.TryGetWindowType(win.WindowTypeIndex, out var wt) || wt == null)
                    return false;

                // Same cut-size width as TrySetOpeningOffset uses for windows, so both entry
                // points accept the same offsets.
                double ow, oh;
                ArchWindowTypeSketch.GetCutSize(wt, out ow, out oh);
                if (!IsOpeningFullyOnWall(wall, ow, offsetAlong))
                    return false;

                win.OffsetAlong = offsetAlong;
                Model.ArchOpeningStoreAccess.MarkDirty();
                Myglobals.TheFileIsChanged = 1;
                return true;
            }

            if (EditVoidIndex >= 1)
            {
                if (!Model.ArchOpeningStoreAccess.TryGetOpening(EditVoidIndex, out var op) || op == null)
                    return false;
                if (!Model.ShellArchStoreAccess.TryGetShellArch(op.ShellArchIndex, out var wall2) || wall2 == null)
                    return false;
                if (!Model.ArchOpeningStoreAccess.TryGetOpeningType(op.OpeningTypeIndex, out var ot) || ot == null)
                    return false;

                if (!IsOpeningFullyOnWall(wall2, ot.Width, offsetAlong))
                    return false;

                op.OffsetAlong = offsetAlong;
                Model.ArchOpeningStoreAccess.MarkDirty();
                Myglobals.TheFileIsChanged = 1;
                return true;
            }

            return false;
        }

        /// <summary>True if opening footprint lies entirely within center range (includes 5 cm end margins).</summary>
        public static bool IsOpeningFullyOnWall(Classes.StructuralShellArchElement wall, double width, double offsetAlong)
        {
            // A null wall is reported as not fitting instead of throwing.
            if (wall == null)
                return false;
            // Example with end margin m: a 4.0 long wall and a 0.9 wide opening give minC = m +
            // 0.45 and maxC = 3.55 − m; the offset is the opening centre measured from the wall's
            // first point.
            GetOpeningCenterRange(wall, width, out var minC, out var maxC);
            // An empty range, where the wall is shorter than the opening plus both margins,
            // rejects every offset; the 1e-9 slack keeps a range that has shrunk to a single point
            // usable.
            if (maxC < minC - 1e-9)
                return false;
            // The 0.0001 tolerance on each side lets an offset that lands on a bound after
            // rounding still pass.
            return offsetAlong >= minC - 0.0001 && offsetAlong <= maxC + 0.0001;
        }

        /// <summary>
        /// Placement code gets a clamped value instead of a rejection: the result lies inside the
        /// range IsOpeningFullyOnWall accepts, or at the wall midpoint when no range exists.
        /// </summary>
        public static double ClampPlaceOffset(Classes.StructuralShellArchElement wall, double width, double offsetAlong)
        {
            return ClampOffsetOnWall(wall, width, offsetAlong);
        }

        /// <summary>
        /// Valid center range: footprint [c−W/2, c+W/2] inside [5 cm, L−5 cm].
        /// </summary>
        private static void GetOpeningCenterRange(Classes.StructuralShellArchElement wall, double width, out double minCenter, out double maxCenter)
        {
            var len = WallLength(wall);
            // Widths below EndMargin are widened to EndMargin, so a zero or negative width still
            // reserves a footprint of EndMargin around the centre.
            var half = Math.Max(EndMargin, width) * 0.5;
            minCenter = EndMargin + half;
            maxCenter = len - EndMargin - half;
        }

        private static double ClampOffsetOnWall(Classes.StructuralShellArchElement wall, double width, double offsetAlong)
        {
            GetOpeningCenterRange(wall, width, out var minC, out var maxC);
            // Example: a 0.5 long wall with a 0.9 opening gives maxC below minC for any
            // non-negative margin, so both become 0.25 and every offset clamps to the wall
            // midpoint.
            if (maxC < minC)
            {
                var mid = WallLength(wall) * 0.5;
                minC = mid;
                maxC = mid;
            }

            // Min then Max keeps the offset between minC and maxC; with a range of [1, 3], 5
            // becomes 3 and 0.2 becomes 1.
            return Math.Max(minC, Math.Min(maxC, offsetAlong));
        }

        /// <summary>
        /// Returns the 1-based index of the one selected door, or 0 when none or several are
        /// selected; only doors with Visible equal to 0 and Selected equal to 1 count.
        /// </summary>
        public static int GetSingleSelectedDoorIndex()
        {
            var picked = 0;
            for (int k = 1; k <= ShellArchDoor.Number; k++)
            {
                if (!Model.ArchOpeningStoreAccess.TryGetDoor(k, out var d) || d == null || d.Visible != 0)
                    continue;
                if (d.Selected != 1)
                    continue;
                // A second match ends the scan at once with 0.
                if (picked != 0)
                    return 0;
                picked = k;
            }

            return picked;
        }

        /// <summary>
        /// Same rule as GetSingleSelectedDoorIndex, applied to windows.
        /// </summary>
        public static int GetSingleSelectedWindowIndex()
        {
            var picked = 0;
            for (int k = 1; k <= ShellArchWindow.Number; k++)
            {
                if (!Model.ArchOpeningStoreAccess.TryGetWindow(k, out var w) || w == null || w.Visible != 0)
                    continue;
                if (w.Selected != 1)
                    continue;
                if (picked != 0)
                    return 0;
                picked = k;
            }

            return picked;
        }

        /// <summary>
        /// Same rule as GetSingleSelectedDoorIndex, applied to voids.
        /// </summary>
        public static int GetSingleSelectedVoidIndex()
        {
            var picked = 0;
            for (int k = 1; k <= ShellArchOpening.Number; k++)
            {
                if (!Model.ArchOpeningStoreAccess.TryGetOpening(k, out var o) || o == null || o.Visible != 0)
                    continue;
                if (o.Selected != 1)
                    continue;
                if (picked != 0)
                    return 0;
                picked = k;
            }

            return picked;
        }

        /// <summary>
        /// Counts doors, windows and voids with the same Visible 0 and Selected 1 filter the
        /// single-index scanners use, so a total of 1 means exactly one of those scanners returns a
        /// nonzero index.
        /// </summary>
        private static int CountSelectedOpenings()
        {
            var n = 0;
            for (int k = 1; k <= ShellArchDoor.Number; k++)
                if (Model.ArchOpeningStoreAccess.TryGetDoor(k, out var d) && d != null && d.Visible == 0 && d.Selected == 1)
                    n++;
            for (int k = 1; k <= ShellArchWindow.Number; k++)
                if (Model.ArchOpeningStoreAccess.TryGetWindow(k, out var w) && w != null && w.Visible == 0 && w.Selected == 1)
                    n++;
            for (int k = 1; k <= ShellArchOpening.Number; k++)
                if (Model.ArchOpeningStoreAccess.TryGetOpening(k, out var o) && o != null && o.Visible == 0 && o.Selected == 1)
                    n++;
            return n;
        }

        /// <summary>
        /// Determina o vão seleccionado. Devolve false também se houver portas/janelas/aberturas
        /// selecccionadas em simultâneo, sem assumir "sempre a porta tem prioridade".
        /// </summary>
        public static bool TryGetSingleSelectedOpening(out bool isDoor, out int index)
        {
            // A selected void returns true with isDoor false, so callers of this boolean form see
            // it the same as a window; the ArchOpeningKind overload tells them apart.
            if (!TryGetSingleSelectedOpening(out ArchOpeningKind kind, out index))
            {
                isDoor = false;
                return false;
            }

            if (kind == ArchOpeningKind.Void)
            {
                isDoor = false;
                return true;
            }

            isDoor = kind == ArchOpeningKind.Door;
            return true;
        }

        public static bool TryGetSingleSelectedOpening(out ArchOpeningKind kind, out int index)
        {
            // On a false return kind stays Door and index stays 0, so callers must test the result
            // before using either.
            kind = ArchOpeningKind.Door;
            index = 0;
            // Each scan returns 0 on a tie within its own kind; the total count below then settles
            // ties across kinds.
            var d = GetSingleSelectedDoorIndex();
            var w = GetSingleSelectedWindowIndex();
            var o = GetSingleSelectedVoidIndex();
            // Exactly one opening of any kind must be selected, so then exactly one of d, w and o
            // is set. A door plus a window yields false rather than a preferred kind.
            if (CountSelectedOpenings() != 1)
                return false;

            if (d > 0)
            {
                kind = ArchOpeningKind.Door;
                index = d;
                return true;
            }

            if (w > 0)
            {
                kind = ArchOpeningKind.Window;
                index = w;
                return true;
            }

            // Reaching here means the single selection is a void, so o holds its index.
            kind = ArchOpeningKind.Void;
            index = o;
            return true;
        }

        /// <summary>Compatibilidade: true = porta.</summary>
        public static bool TryGetOpeningOffset(bool isDoor, int index, out double offsetAlong)
        {
            return TryGetOpeningOffset(isDoor ? ArchOpeningKind.Door : ArchOpeningKind.Window, index, out offsetAlong);
        }

        /// <summary>
        /// Reads the stored offset with no CanMutateOpenings gate and no range test; offsetAlong is
        /// 0 whenever it returns false, and any kind other than Door or Void reads a window.
        /// </summary>
        public static bool TryGetOpeningOffset(ArchOpeningKind kind, int index, out double offsetAlong)
        {
            offsetAlong = 0;
            if (kind == ArchOpeningKind.Door)
            {
                if (!Model.ArchOpeningStoreAccess.TryGetDoor(index, out var d) || d == null)
                    return false;
                offsetAlong = d.OffsetAlong;
                return true;
            }

            if (kind == ArchOpeningKind.Void)
            {
                if (!Model.ArchOpeningStoreAccess.TryGetOpening(index, out var o) || o == null)
                    return false;
                offsetAlong = o.OffsetAlong;
                return true;
            }

            if (!Model.ArchOpeningStoreAccess.TryGetWindow(index, out var w) || w == null)
                return false;
            offsetAlong = w.OffsetAlong;
            return true;
        }

        #region Plan — janela

        /// <summary>
        /// Directions come from the wall's first and second points: u runs along the wall and n =
        /// (−uy, ux) is u turned a quarter turn counter-clockwise, across the wall.
        /// </summary>
        private static void DrawWindowPlan(Graphics g, Classes.StructuralShellArchElement wall, Classes.StructuralShellArchWindow w, Classes.StructuralArchWindowType t, Pen pen, int windowIndex, bool drawEditGadgets)
        {
            var len = WallLength(wall);
            // A zero-length wall has no direction, so it is skipped before the division by len
            // below.
            if (len < 1e-9)
                return;

            double cutW, cutH;
            ArchWindowTypeSketch.GetCutSize(t, out cutW, out cutH);

            double half = cutW * 0.5;
            // Clipping to [0, len] keeps the drawn strip on the wall even if the stored offset
            // reaches past an end. Example: a wall from (0,0) to (4,0), offset 1.0 and cut width
            // 0.8 give s0 = 0.6 and s1 = 1.4, so the strip spans x 0.6 to 1.4 and y −halfT to
            // +halfT.
            double s0 = Math.Max(0, w.OffsetAlong - half);
            double s1 = Math.Min(len, w.OffsetAlong + half);

            var ux = (wall.PointXReal[2] - wall.PointXReal[1]) / len;
            var uy = (wall.PointYReal[2] - wall.PointYReal[1]) / len;
            var nx = -uy;
            var ny = ux;
            // Half the section thickness sets how far the strip extends on each side of the wall
            // axis.
            var halfT = Model.ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex);

            double x0 = wall.PointXReal[1] + s0 * ux;
            double y0 = wall.PointYReal[1] + s0 * uy;
            double x1 = wall.PointXReal[1] + s1 * ux;
            double y1 = wall.PointYReal[1] + s1 * uy;

            DrawWindowPlanCut(g, pen, x0, y0, x1, y1, nx, ny, halfT, t);

            if (drawEditGadgets)
                DrawWindowEditGadgets(g, wall, w, windowIndex, len, ux, uy, nx, ny);
        }

        /// <summary>
        /// Corners run along one face and back along the other, so the outline does not cross
        /// itself; DrawPolygon closes it back to the first corner.
        /// </summary>
        private static Point[] WallStripPolygon(double x0, double y0, double x1, double y1, double nx, double ny, double halfT)
        {
            return new[]
            {
                ToScreen(x0 + nx * halfT, y0 + ny * halfT),
                ToScreen(x1 + nx * halfT, y1 + ny * halfT),
                ToScreen(x1 - nx * halfT, y1 - ny * halfT),
                ToScreen(x0 - nx * halfT, y0 - ny * halfT)
            };
        }

        /// <summary>
        /// Janela em planta: contorno da faixa de parede no vão e as duas linhas do caixilho.
        /// </summary>
        private static void DrawWindowPlanCut(Graphics g, Pen pen, double x0, double y0, double x1, double y1,
            double nx, double ny, double halfT, Classes.StructuralArchWindowType t)
        {
            g.DrawPolygon(pen, WallStripPolygon(x0, y0, x1, y1, nx, ny, halfT));

            // Frame depth falls back to EndMargin when the type is missing or no thicker than
            // 0.005.
            var depth = t != null && t.Thickness > 0.005 ? t.Thickness : EndMargin;
            // Depth is capped 0.01 short of the full wall thickness but never below 0.008.
            // Example: halfT 0.1 and type thickness 0.25 give maxD 0.19, so the frame lines sit
            // 0.095 either side of the axis.
            var maxD = Math.Max(0.008, 2.0 * halfT - 0.01);
            if (depth > maxD)
                depth = maxD;

            // The two frame lines are offset along n by −depth/2 and +depth/2, parallel to the
            // wall axis.
            double off = -depth * 0.5;
            g.DrawLine(pen,
                ToScreen(x0 + nx * off, y0 + ny * off),
                ToScreen(x1 + nx * off, y1 + ny * off));
            off = depth * 0.5;
            g.DrawLine(pen,
                ToScreen(x0 + nx * off, y0 + ny * off),
                ToScreen(x1 + nx * off, y1 + ny * off));
        }

        #endregion

        #region Plan — vão (void)

        /// <summary>
        /// Uses the void type's Width directly rather than a cut size, with the same clipping and
        /// direction vectors as DrawWindowPlan.
        /// </summary>
        private static void DrawVoidPlan(Graphics g, Classes.StructuralShellArchElement wall, Classes.StructuralShellArchOpening o,
            Classes.StructuralArchOpeningType t, Pen pen, int openingIndex, bool drawEditGadgets)
        {
            var len = WallLength(wall);
            if (len < 1e-9)
                return;

            double half = t.Width * 0.5;
            double s0 = Math.Max(0, o.OffsetAlong - half);
            double s1 = Math.Min(len, o.OffsetAlong + half);

            var ux = (wall.PointXReal[2] - wall.PointXReal[1]) / len;
            var uy = (wall.PointYReal[2] - wall.PointYReal[1]) / len;
            var nx = -uy;
            var ny = ux;
            var halfT = Model.ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex);

            double x0 = wall.PointXReal[1] + s0 * ux;
            double y0 = wall.PointYReal[1] + s0 * uy;
            double x1 = wall.PointXReal[1] + s1 * ux;
            double y1 = wall.PointYReal[1] + s1 * uy;

            // The first corner is repeated to close the outline explicitly, and no frame lines are
            // drawn inside it.
            Point[] pts =
            {
                ToScreen(x0 + nx * halfT, y0 + ny * halfT),
                ToScreen(x1 + nx * halfT, y1 + ny * halfT),
                ToScreen(x1 - nx * halfT, y1 - ny * halfT),
                ToScreen(x0 - nx * halfT, y0 - ny * halfT),
                ToScreen(x0 + nx * halfT, y0 + ny * halfT)
            };
            g.DrawPolygon(pen, pts);

            // Drawing with gadgets also changes edit state; see DrawVoidEditGadgets.
            if (drawEditGadgets)
                DrawVoidEditGadgets(g, wall, o, openingIndex, len, ux, uy, nx, ny);
        }

        /// <summary>
        /// Marca o vão em edição e desenha a cota do seu deslocamento ao longo da parede.
        /// </summary>
        private static void DrawVoidEditGadgets(Graphics g, Classes.StructuralShellArchElement wall, Classes.StructuralShellArchOpening o,
            int openingIndex, double len, double ux, double uy, double nx, double ny)
        {
            // Drawing has side effects: this void becomes the edited opening and the door and
            // window indices drop to 0, so TryApplyOpeningOffset then acts on this void.
            EditVoidIndex = openingIndex;
            EditDoorIndex = 0;
            EditWindowIndex = 0;
            // Empty rectangles replace any hinge and swing hit areas left over from an edited
            // door.
            HitFlipHinge = Rectangle.Empty;
            HitFlipSwing = Rectangle.Empty;
            DrawOpeningOffsetDimension(g, wall, o.OffsetAlong, len, ux, uy, nx, ny);
        }

        #endregion

        /// <summary>
        /// Maps world coordinates to pixels, with y flipped so world up is screen up. Example:
        /// Zoom2d 50, startX2d 100, startY2d 400 and the point (1.5, 1.0) give pixel (175, 350).
        /// Convert.ToInt32 rounds halves to even.
        /// </summary>
        private static Point ToScreen(double x, double y)
        {
            return new Point(
                Myglobals.startX2d + Convert.ToInt32(x * Myglobals.Zoom2d),
                Myglobals.startY2d - Convert.ToInt32(y * Myglobals.Zoom2d));
        }

        #region Door gaps for walls

        /// <summary>Door openings on wall whose sill is at the wall base, sorted by start.</summary>
        public static List<(double s0, double s1)> DoorGapsOnWall(int wallIndex)
        {
            // Each entry is a door's start and end distance along the wall; the list is empty when
            // no door qualifies.
            var list = new List<(double s0, double s1)>();
            foreach (var o in CollectOpenings(wallIndex))
            {
                if (!o.IsDoor)
                    continue;
                // The wall is fetched for each door, and its lower end height is the base that the
                // door's Z0 is compared with.
                var wall = Model.ShellArchStoreAccess.EnsureShellArch(wallIndex);
                var z = Math.Min(wall.PointZReal[1], wall.PointZReal[2]);
                // A door counts as a gap only when its bottom is within EndMargin of that base, so
                // raised doors are left out.
                if (Math.Abs(o.Z0 - z) < EndMargin)
                    list.Add((o.S0, o.S1));
            }

            // Sorting by start puts the gaps in order along the wall from its first point.
            list.Sort((a, b) => a.s0.CompareTo(b.s0));
            return list;
        }

        #endregion

        #region Project save / load (lean)

        /// <summary>
        /// Writes one value per line: ProjectMarkerV6, then door types, window types, doors,
        /// windows, void types and voids, each section preceded by its count. A reader must take
        /// the same lines in the same order, because adding or reordering a field shifts every
        /// later value. Numbers pass through the writer's format provider and reading uses Convert,
        /// so both sides follow the culture in effect when they run.
        /// </summary>
        public static void WriteToProject(System.IO.StreamWriter sw)
        {
            sw.WriteLine(ProjectMarkerV6);

            sw.WriteLine(ArchDoorS.Number);
            for (int i = 1; i <= ArchDoorS.Number; i++)
            {
                var dt = Model.ArchOpeningStoreAccess.EnsureDoorType(i);
                // A null name is written as an empty line, so each record keeps a fixed number of
                // lines.
                sw.WriteLine(dt.Name ?? "");
                sw.WriteLine(dt.Width);
                sw.WriteLine(dt.Height);
                sw.WriteLine(dt.Thickness);
                sw.WriteLine(dt.Depth);
                sw.WriteLine(dt.SwingDegrees);
                // The leaf count is normalised on the way out, so the file holds the normalised
                // value, not the raw field.
                sw.WriteLine(ArchDoorTypeSketch.NormalizedLeafCount(dt.LeafCount));
            }

            sw.WriteLine(ArchWindowS.Number);
            for (int i = 1; i <= ArchWindowS.Number; i++)
            {
                var wt = Model.ArchOpeningStoreAccess.EnsureWindowType(i);
                // EnsureSegs is called on each type before its fields are written; the fourteen
                // fixed lines are followed by two bar lists and one segment list, each with its
                // own count.
                ArchWindowTypeSketch.EnsureSegs(wt);
                sw.WriteLine(wt.Name ?? "");
                sw.WriteLine(wt.Width);
                sw.WriteLine(wt.Height);
                sw.WriteLine(wt.Thickness);
                sw.WriteLine(wt.Depth);
                sw.WriteLine(wt.SillHeight);
                sw.WriteLine(wt.Shape);
                sw.WriteLine(wt.Diameter);
                sw.WriteLine(wt.ArchRise);
                sw.WriteLine(wt.ArchRadius);
                sw.WriteLine(wt.MuntinCols);
                sw.WriteLine(wt.MuntinRows);
                sw.WriteLine(wt.DivideArch);
                sw.WriteLine(wt.MuntinThickness);
                WriteBarList(sw, wt.MuntinV);
                WriteBarList(sw, wt.MuntinH);
                WriteSegList(sw, wt.MuntinSegs);
            }

            sw.WriteLine(ShellArchDoor.Number);
            for (int i = 1; i <= ShellArchDoor.Number; i++)
            {
                var o = Model.ArchOpeningStoreAccess.EnsureDoor(i);
                // Seven lines per door. DoorTypeIndex and ShellArchIndex are stored as indices, so
                // types and walls must load with the same numbering.
                sw.WriteLine(o.DoorTypeIndex);
                sw.WriteLine(o.ShellArchIndex);
                sw.WriteLine(o.OffsetAlong);
                sw.WriteLine(o.SillHeight);
                sw.WriteLine(o.SwingSide);
                sw.WriteLine(o.SwingOut);
                sw.WriteLine(o.Visible);
            }

            sw.WriteLine(ShellArchWindow.Number);
            for (int i = 1; i <= ShellArchWindow.Number; i++)
            {
                // Five lines per window, with no swing fields.
                var o = Model.ArchOpeningStoreAccess.EnsureWindow(i);
                sw.WriteLine(o.WindowTypeIndex);
                sw.WriteLine(o.ShellArchIndex);
                sw.WriteLine(o.OffsetAlong);
                sw.WriteLine(o.SillHeight);
                sw.WriteLine(o.Visible);
            }

            sw.WriteLine(ArchOpeningS.Number);
            for (int i = 1; i <= ArchOpeningS.Number; i++)
            {
                // Void types come from the ArchOpeningS count and void instances from
                // ShellArchOpening, two separate counters.
                var ot = Model.ArchOpeningStoreAccess.EnsureOpeningType(i);
                sw.WriteLine(ot.Name ?? "");
                sw.WriteLine(ot.Width);
                sw.WriteLine(ot.Height);
                sw.WriteLine(ot.Thickness);
                sw.WriteLine(ot.Depth);
                sw.WriteLine(ot.SillHeight);
            }

            sw.WriteLine(ShellArchOpening.Number);
            for (int i = 1; i <= ShellArchOpening.Number; i++)
            {
                var o = Model.ArchOpeningStoreAccess.EnsureOpening(i);
                sw.WriteLine(o.OpeningTypeIndex);
                sw.WriteLine(o.ShellArchIndex);
                sw.WriteLine(o.OffsetAlong);
                sw.WriteLine(o.SillHeight);
                sw.WriteLine(o.Visible);
            }
        }

        private static void WriteBarList(System.IO.StreamWriter sw, List<double> bars)
        {
            // Null and empty lists both write a count of 0, so ReadBarList returns an empty list
            // in either case.
            if (bars == null || bars.Count == 0)
            {
                sw.WriteLine(0);
                return;
            }

            sw.WriteLine(bars.Count);
            for (int i = 0; i < bars.Count; i++)
                sw.WriteLine(bars[i]);
        }

        private static void WriteSegList(System.IO.StreamWriter sw, List<Classes.StructuralArchMuntinSeg> segs)
        {
            if (segs == null || segs.Count == 0)
            {
                sw.WriteLine(0);
                return;
            }

            sw.WriteLine(segs.Count);
            for (int i = 0; i < segs.Count; i++)
            {
                var s = segs[i];
                // A null segment is written as four zeros so the line count still matches; read
                // back, it becomes a segment with all fields zero.
                if (s == null)
                    sw.WriteLine("0 0 0 0");
                else
                    sw.WriteLine(s.Vertical + " " + s.U + " " + s.A + " " + s.B);
            }
        }

        /// <summary>
        /// Reads a count line and then that many values. A negative count gives an empty list and
        /// reads no further lines, and a missing line converts to 0.
        /// </summary>
        private static List<double> ReadBarList(System.IO.StreamReader sw)
        {
            int ct = Convert.ToInt32(sw.ReadLine());
            var list = new List<double>(Math.Max(0, ct));
            for (int i = 0; i < ct; i++)
                list.Add(Convert.ToDouble(sw.ReadLine()));
            return list;
        }

        private static List<Classes.StructuralArchMuntinSeg> ReadSegList(System.IO.StreamReader sw)
        {
            int ct = Convert.ToInt32(sw.ReadLine());
            var list = new List<Classes.StructuralArchMuntinSeg>(Math.Max(0, ct));
            for (int i = 0; i < ct; i++)
            {
                // A missing line is treated as empty, which falls through to a default segment.
                var line = sw.ReadLine() ?? "";
                var p = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var s = new Classes.StructuralArchMuntinSeg();
                // Lines with fewer than four tokens still add a segment with default fields, so
                // one segment is added per counted line.
                if (p.Length >= 4)
                {
                    s.Vertical = Convert.ToInt32(p[0]);
                    s.U = Convert.ToDouble(p[1]);
                    s.A = Convert.ToDouble(p[2]);
                    s.B = Convert.ToDouble(p[3]);
                }

                list.Add(s);
            }

            return list;
        }

        #endregion
    }
}
