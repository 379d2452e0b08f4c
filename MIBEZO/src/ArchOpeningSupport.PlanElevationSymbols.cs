/*
 * Draws door, window and void opening symbols for shell arch walls in elevation and in plan, along
 * with the offset dimension and door flip buttons used for editing. Both drawing entry points
 * count the openings that are visible and selected, and they allow gadgets only when exactly one
 * opening of one kind is selected. PreferOffsetEditOnElev decides whether the elevation pass or
 * the plan pass draws those gadgets. Drawing a gadget writes shared static state (EditDoorIndex,
 * EditWindowIndex, EditVoidIndex, HasOpeningEditGadgets, OffsetEditScreen, HitFlipHinge,
 * HitFlipSwing), which HitTestDoorGadgets and FlipSelectedDoorHinge read later, so they act on
 * whatever the last draw recorded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Plan symbols for DOOR / WINDOW / VOID openings on shell arcs.</summary>
    public static partial class ArchOpeningSupport
    {
        /// <summary>
        /// Paints every opening cut into each shell arch shown in elevation: it blanks the opening,
        /// then draws its frame and infill. When elevation editing is preferred and the selection
        /// is a single opening, it also draws that opening's offset dimension.
        /// </summary>
        public static void DrawElevationSymbols(Graphics g)
        {
            // These guards return before any drawing and before any change to gadget state.
            if (g == null) { return; }
            if (SuppressArchGraphicsForDiagrams()) { return; }
            if (!HasAnyInstances()) { return; }

            // Counts doors that are shown (Visible 0) and selected (Selected 1); doorIdx holds the
            // last one found, which identifies the door only when the count is 1.
            var selDoorN = 0;
            var doorIdx = 0;
            for (var i = 1; i <= ShellArchDoor.Number; i++)
            {
                if (ArchOpeningStoreAccess.TryGetDoor(i, out var dd) && dd != null && dd.Visible == 0 && dd.Selected == 1)
                {
                    selDoorN++;
                    doorIdx = i;
                }
            }

            var selWinN = 0;
            var winIdx = 0;
            for (var i = 1; i <= ShellArchWindow.Number; i++)
            {
                if (ArchOpeningStoreAccess.TryGetWindow(i, out var ww) && ww != null && ww.Visible == 0 && ww.Selected == 1)
                {
                    selWinN++;
                    winIdx = i;
                }
            }

            var selVoidN = 0;
            var voidIdx = 0;
            for (var i = 1; i <= ShellArchOpening.Number; i++)
            {
                if (ArchOpeningStoreAccess.TryGetOpening(i, out var vv) && vv != null && vv.Visible == 0 && vv.Selected == 1)
                {
                    selVoidN++;
                    voidIdx = i;
                }
            }

            // Gadgets need exactly one selected opening in total: one selected door plus one
            // selected window gives selDoorN 1 and selWinN 1, so all three flags are false.
            var allowDoorOffsetGadgets = PreferOffsetEditOnElev && selDoorN == 1 && selWinN == 0 && selVoidN == 0;
            var allowWindowOffsetGadgets = PreferOffsetEditOnElev && selWinN == 1 && selDoorN == 0 && selVoidN == 0;
            var allowVoidOffsetGadgets = PreferOffsetEditOnElev && selVoidN == 1 && selDoorN == 0 && selWinN == 0;

            for (var w = 1; w <= ShellArch.Number; w++)
            {
                if (!ShellArchStoreAccess.TryGetShellArch(w, out var wall) || wall == null) { continue; }
                // Points 1 to 4 are read below, so walls with fewer points are skipped, as are
                // hidden walls and walls not flagged for elevation.
                if (wall.Visible != 0 || wall.InElev == 0 || wall.PointNumbers < 4) { continue; }

                var cuts = CollectOpenings(w);
                if (cuts.Count == 0) { continue; }

                var len = WallLength(wall);
                // A wall of near-zero length is skipped; len is passed to every projection helper
                // for this wall.
                if (len < 1e-9) { continue; }

                // The base is the lower of points 1 and 2 and the top is the higher of points 3
                // and 4; the swap keeps zBase <= zTop, so base 3.0 with top 0.0 becomes 0.0 and
                // 3.0.
                var zBase = Math.Min(wall.PointZReal[1], wall.PointZReal[2]);
                var zTop = Math.Max(wall.PointZReal[3], wall.PointZReal[4]);
                if (zTop < zBase) { var t = zBase; zBase = zTop; zTop = t; }

                foreach (var op in cuts)
                {
                    // The corners come back in the order (s0,z0), (s1,z0), (s1,z1), (s0,z1), which
                    // makes a closed quad.
                    var corners = ProjectOpeningElev(wall, len, zBase, zTop, op.S0, op.S1, op.Z0, op.Z1);
                    if (corners == null) { continue; }
                    // This is non-null only for a partial slice of a shape 1 or 2 window;
                    // otherwise the rectangular corners stand for the opening.
                    var shaped = ProjectShapedSliceElev(wall, len, zBase, zTop, op);
                    var selected = OpeningIsSelected(op);
                    using (var clearBrush = new SolidBrush(Classes.ElevationView.ElevVisualStyle.ClearColor))
                    {
                        // Filling with the elevation clear colour first blanks the opening area,
                        // so the frame and infill drawn next sit on an empty background.
                        g.FillPolygon(clearBrush, shaped ?? corners);
                    }

                    // Selection overrides the per-kind colour: brown for doors, grey for voids,
                    // blue for windows.
                    var frameCol = selected
                        ? Color.OrangeRed
                        : op.IsDoor
                            ? Color.FromArgb(90, 50, 20)
                            : op.IsVoid
                                ? Color.FromArgb(70, 70, 80)
                                : Color.FromArgb(40, 90, 150);

                    if (op.IsDoor)
                    {
                        // The leaf is the frame quad with each corner pulled 12% toward the
                        // centre, so it draws as an inner outline.
                        var leaf = InsetQuadElev(corners, 0.12f);
                        using (var leafFill = new SolidBrush(Color.FromArgb(selected ? 200 : 170, 120, 70, 30)))
                            g.FillPolygon(leafFill, leaf);
                        using (var pen = new Pen(frameCol, selected ? 2.4f : 1.6f))
                        {
                            // A selected opening gets a thicker pen with a 5-on, 2-off dash.
                            if (selected) pen.DashPattern = new float[] { 5, 2 };
                            g.DrawPolygon(pen, corners);
                            g.DrawPolygon(pen, leaf);
                        }
                        // Only the one selected door gets the dimension. Setting the edit indices
                        // here zeroes any window or void edit, so later hit tests target this
                        // door. The dimension is drawn at the opening's mid-height.
                        if (allowDoorOffsetGadgets && op.InstanceIndex == doorIdx)
                        {
                            EditDoorIndex = op.InstanceIndex;
                            EditWindowIndex = 0;
                            EditVoidIndex = 0;
                            DrawOpeningOffsetDimensionElev(g, wall, len, zBase, zTop, op.S0, op.S1, (op.Z0 + op.Z1) * 0.5);
                        }
                    }
                    else if (op.IsVoid)
                    {
                        using (var pen = new Pen(frameCol, selected ? 2.2f : 1.4f))
                        {
                            if (selected) pen.DashPattern = new float[] { 5, 2 };
                            g.DrawPolygon(pen, corners);
                        }
                        if (allowVoidOffsetGadgets && op.InstanceIndex == voidIdx)
                        {
                            EditVoidIndex = op.InstanceIndex;
                            EditDoorIndex = 0;
                            EditWindowIndex = 0;
                            DrawOpeningOffsetDimensionElev(g, wall, len, zBase, zTop, op.S0, op.S1, (op.Z0 + op.Z1) * 0.5);
                        }
                    }
                    else
                    {
                        // wt stays null when the window instance or its type cannot be found,
                        // which leads to the plain glazing fallback below.
                        StructuralArchWindowType wt = null;
                        if (ArchOpeningStoreAccess.TryGetWindow(op.InstanceIndex, out var winInst) && winInst != null)
                            ArchOpeningStoreAccess.TryGetWindowType(winInst.WindowTypeIndex, out wt);

                        // There are three cases: a shaped partial slice is filled along its
                        // sampled loop; otherwise a known window type draws its own sketch;
                        // otherwise a generic frame with inset glass is drawn.
                        if (shaped != null)
                        {
                            using (var glassFill = new SolidBrush(Color.FromArgb(selected ? 140 : 95, 120, 190, 235)))
                                g.FillPolygon(glassFill, shaped);
                            using (var pen = new Pen(frameCol, selected ? 2.2f : 1.4f))
                            {
                                if (selected) pen.DashPattern = new float[] { 5, 2 };
                                // The outline leaves out edges that lie on open top or bottom
                                // seams, so a slice cut by the wall edge shows no chord there.
                                DrawLoopSkipOpenSeam(g, pen, shaped, op);
                            }
                        }
                        else if (wt != null)
                        {
                            ArchWindowTypeSketch.DrawInElevQuad(g, corners, wt, selected);
                        }
                        else
                        {
                            // The glass is the frame pulled 10% toward its centre.
                            var glass = InsetQuadElev(corners, 0.1f);
                            using (var glassFill = new SolidBrush(Color.FromArgb(selected ? 140 : 95, 120, 190, 235)))
                                g.FillPolygon(glassFill, glass);
                            using (var frame = new Pen(frameCol, selected ? 2.2f : 1.4f))
                            {
                                if (selected) frame.DashPattern = new float[] { 5, 2 };
                                g.DrawPolygon(frame, corners);
                                g.DrawPolygon(frame, glass);
                            }
                        }

                        // This is the same single-selection rule as for doors, applied to the one
                        // selected window.
                        if (allowWindowOffsetGadgets && op.InstanceIndex == winIdx)
                        {
                            EditWindowIndex = op.InstanceIndex;
                            EditDoorIndex = 0;
                            EditVoidIndex = 0;
                            DrawOpeningOffsetDimensionElev(g, wall, len, zBase, zTop, op.S0, op.S1, (op.Z0 + op.Z1) * 0.5);
                        }
                    }
                }
            }
        }

        /// <summary>Overall offset dimension on elevation; records the in-place edit anchor.</summary>
        static void DrawOpeningOffsetDimensionElev(Graphics g, StructuralShellArchElement wall, double len, double zBase, double zTop, double s0, double s1, double zDim)
        {
            // The dimension runs from the wall start (s = 0) to the opening centre, clamped to [0,
            // len]; for example, s0 1.2 and s1 2.0 give sMid 1.6.
            var sMid = (s0 + s1) * 0.5;
            var sMidClamp = Math.Max(0.0, Math.Min(len, sMid));

            var p0 = PointOnWallCenter(wall, len, zBase, zTop, 0.0, zDim);
            var pMid = PointOnWallCenter(wall, len, zBase, zTop, sMidClamp, zDim);
            var sp0 = ProjectElev(p0);
            var spMid = ProjectElev(pMid);

            const float edgeLift = -20f;
            var dim0Edge = new PointF(sp0.X, sp0.Y + edgeLift);
            var dimMidEdge = new PointF(spMid.X, spMid.Y + edgeLift);

            using (var guide = new Pen(Color.FromArgb(200, 30, 90, 160), 1.4f))
            {
                guide.DashPattern = new float[] { 3, 2 };
                g.DrawLine(guide, sp0, dim0Edge);
                g.DrawLine(guide, spMid, dimMidEdge);
                // The extension lines are dashed, the dimension line is solid, and each end gets a
                // 45° tick 8 pixels across.
                guide.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                g.DrawLine(guide, dim0Edge, dimMidEdge);
                g.DrawLine(guide, dim0Edge.X - 4, dim0Edge.Y - 4, dim0Edge.X + 4, dim0Edge.Y + 4);
                g.DrawLine(guide, dimMidEdge.X - 4, dimMidEdge.Y - 4, dimMidEdge.X + 4, dimMidEdge.Y + 4);
            }

            // This records that gadgets are shown and belong to the elevation, and stores the edit
            // anchor 28 pixels left of and 10 pixels above the dimension midpoint.
            HasOpeningEditGadgets = true;
            OpeningOffsetGadgetsOnElev = true;
            OffsetEditScreen = new Point((int)((dim0Edge.X + dimMidEdge.X) * 0.5f) - 28, (int)((dim0Edge.Y + dimMidEdge.Y) * 0.5f) - 10);
        }

        /// <summary>
        /// A slice is partial when a side is open or either cut height differs from the full height
        /// by more than 0.01; Z0 1.000 against FullZ0 1.005 still counts as whole.
        /// </summary>
        static bool WindowSliceIsPartial(OpeningRect op)
        {
            if (op.OpenTop || op.OpenBottom) return true;
            return Math.Abs(op.FullZ0 - op.Z0) > 0.01 || Math.Abs(op.FullZ1 - op.Z1) > 0.01;
        }

        /// <summary>
        /// Returns null for non-windows, for shapes other than 1 and 2, for whole windows, and for
        /// fewer than 3 samples; every caller then falls back to the rectangle. The 36 is only the
        /// starting capacity.
        /// </summary>
        static List<ArchWindowTypeSketch.CutLoopPoint> SampleShapedSlice(OpeningRect op)
        {
            if (!op.IsWindow) return null;
            if (op.WindowShape != 1 && op.WindowShape != 2) return null;
            if (!WindowSliceIsPartial(op)) return null;
            var loop = new List<ArchWindowTypeSketch.CutLoopPoint>(36);
            ArchWindowTypeSketch.SampleCutLoopForSlice(op.WindowShape,
                op.S0, op.S1, op.Z0, op.Z1, op.FullZ0, op.FullZ1,
                op.ArchRise, op.ArchRadius, loop);
            return loop.Count >= 3 ? loop : null;
        }

        /// <summary>
        /// Returns false without drawing when there is no shaped loop, leaving the caller to draw
        /// its own symbol. Points are projected through ProjectPoint, which takes useNav.
        /// </summary>
        static bool TryDrawShapedSlice3d(Graphics g, StructuralShellArchElement wall, double len,
            double zBase, double zTop, OpeningRect op, bool useNav, bool selected, Color frameCol)
        {
            var loop = SampleShapedSlice(op);
            if (loop == null) return false;
            var pts = new Point[loop.Count];
            for (var i = 0; i < loop.Count; i++)
            {
                var pt = PointOnWallCenter(wall, len, zBase, zTop, loop[i].S, loop[i].Z);
                pts[i] = ProjectPoint(pt, useNav);
            }
            using (var glassFill = new SolidBrush(Color.FromArgb(selected ? 140 : 95, 120, 190, 235)))
                g.FillPolygon(glassFill, pts);
            using (var frame = new Pen(frameCol, selected ? 2.8f : 1.6f))
                DrawLoopSkipOpenSeam(g, frame, pts, loop, op);
            return true;
        }

        /// <summary>Closed perimeter; omits chords on top/bottom open seams.</summary>
        static void DrawLoopSkipOpenSeam(Graphics g, Pen pen, Point[] pts,
            IList<ArchWindowTypeSketch.CutLoopPoint> loop, OpeningRect op)
        {
            // pts and loop must match index for index. If the counts differ, the code draws the
            // full closed polygon instead, and only when there are at least 2 points.
            if (g == null || pen == null || pts == null || loop == null) return;
            var n = pts.Length;
            if (n < 2 || loop.Count != n)
            {
                if (n >= 2) g.DrawPolygon(pen, pts);
                return;
            }
            for (var i = 0; i < n; i++)
            {
                // j wraps to 0 so the last point joins the first; an edge is skipped when
                // IsOpenSeamEdge, with tolerance 0.002, reports that the Z values of its two ends
                // lie on an open seam.
                var j = (i + 1) % n;
                if (op.IsOpenSeamEdge(loop[i].Z, loop[j].Z, 0.002)) continue;
                g.DrawLine(pen, pts[i], pts[j]);
            }
        }

        /// <summary>
        /// This overload resamples the loop to recover each vertex's Z, so pts must come from the
        /// same sampling, as ProjectShapedSliceElev produces it. A count mismatch falls back to a
        /// full outline.
        /// </summary>
        static void DrawLoopSkipOpenSeam(Graphics g, Pen pen, PointF[] pts, OpeningRect op)
        {
            if (g == null || pen == null || pts == null) return;
            var loop = SampleShapedSlice(op);
            if (loop == null || loop.Count != pts.Length)
            {
                if (pts.Length >= 2) g.DrawPolygon(pen, pts);
                return;
            }
            var n = pts.Length;
            for (var i = 0; i < n; i++)
            {
                var j = (i + 1) % n;
                if (op.IsOpenSeamEdge(loop[i].Z, loop[j].Z, 0.002)) continue;
                g.DrawLine(pen, pts[i], pts[j]);
            }
        }

        /// <summary>
        /// Maps each sampled (S, Z) point onto the wall centre and projects it to the elevation;
        /// returns null when SampleShapedSlice gives no loop.
        /// </summary>
        static PointF[] ProjectShapedSliceElev(StructuralShellArchElement wall, double len,
            double zBase, double zTop, OpeningRect op)
        {
            var loop = SampleShapedSlice(op);
            if (loop == null) return null;
            var pts = new PointF[loop.Count];
            for (var i = 0; i < loop.Count; i++)
            {
                var pt = PointOnWallCenter(wall, len, zBase, zTop, loop[i].S, loop[i].Z);
                pts[i] = ProjectElev(pt);
            }
            return pts;
        }

        static PointF[] ProjectOpeningElev(StructuralShellArchElement wall, double len, double zBase, double zTop,
            double s0, double s1, double z0, double z1)
        {
            // Each corner is placed on the wall centre at its distance along the wall and its
            // height before projection.
            var p00 = PointOnWallCenter(wall, len, zBase, zTop, s0, z0);
            var p10 = PointOnWallCenter(wall, len, zBase, zTop, s1, z0);
            var p11 = PointOnWallCenter(wall, len, zBase, zTop, s1, z1);
            var p01 = PointOnWallCenter(wall, len, zBase, zTop, s0, z1);
            return new[]
            {
                ProjectElev(p00),
                ProjectElev(p10),
                ProjectElev(p11),
                ProjectElev(p01)
            };
        }

        /// <summary>
        /// getElevationPoint leaves its result in AmsDraw.Xdouble and Ydouble, which are read
        /// straight away, before any other projection call can overwrite them.
        /// </summary>
        static PointF ProjectElev(Point3 p)
        {
            AmsDraw.getElevationPoint(p.X, p.Y, p.Z);
            return new PointF((float)AmsDraw.Xdouble, (float)AmsDraw.Ydouble);
        }

        static PointF MidElev(PointF a, PointF b)
        {
            return new PointF((a.X + b.X) * 0.5f, (a.Y + b.Y) * 0.5f);
        }

        /// <summary>
        /// Moves each of the first four corners the fraction t toward their average. With corners
        /// (0,0), (100,0), (100,200), (0,200) and t 0.1, the centre is (50,100) and (0,0) becomes
        /// (5,10). Null input or fewer than 4 points is returned unchanged.
        /// </summary>
        static PointF[] InsetQuadElev(PointF[] q, float t)
        {
            if (q == null || q.Length < 4) return q;
            var c = new PointF(
                (q[0].X + q[1].X + q[2].X + q[3].X) * 0.25f,
                (q[0].Y + q[1].Y + q[2].Y + q[3].Y) * 0.25f);
            PointF I(PointF p) => new PointF(
                p.X + (c.X - p.X) * t,
                p.Y + (c.Y - p.Y) * t);
            return new[] { I(q[0]), I(q[1]), I(q[2]), I(q[3]) };
        }

        /// <summary>
        /// Draws plan symbols for openings whose wall base lies on the story height storyZ. When
        /// elevation editing is not preferred, it first clears all offset-gadget state so only
        /// gadgets drawn in this pass remain. The flip hit rectangles are cleared in every case, so
        /// stale buttons from an earlier frame cannot be hit.
        /// </summary>
        public static void DrawPlanSymbols(Graphics g, double storyZ)
        {
            if (SuppressArchGraphicsForDiagrams()) { return; }
            if (!PreferOffsetEditOnElev)
            {
                HasOpeningEditGadgets = false;
                OpeningOffsetGadgetsOnElev = false;
                OffsetEditScreen = Point.Empty;
                EditDoorIndex = 0;
                EditWindowIndex = 0;
                EditVoidIndex = 0;
            }
            HitFlipHinge = Rectangle.Empty;
            HitFlipSwing = Rectangle.Empty;

            var selDoorN = 0;
            var doorIdx = 0;
            for (var i = 1; i <= ShellArchDoor.Number; i++)
            {
                if (ArchOpeningStoreAccess.TryGetDoor(i, out var dd) && dd != null && dd.Visible == 0 && dd.Selected == 1)
                {
                    selDoorN++;
                    doorIdx = i;
                }
            }

            var selWinN = 0;
            var winIdx = 0;
            for (var i = 1; i <= ShellArchWindow.Number; i++)
            {
                if (ArchOpeningStoreAccess.TryGetWindow(i, out var ww) && ww != null && ww.Visible == 0 && ww.Selected == 1)
                {
                    selWinN++;
                    winIdx = i;
                }
            }

            var selVoidN = 0;
            var voidIdx = 0;
            for (var i = 1; i <= ShellArchOpening.Number; i++)
            {
                if (ArchOpeningStoreAccess.TryGetOpening(i, out var vv) && vv != null && vv.Visible == 0 && vv.Selected == 1)
                {
                    selVoidN++;
                    voidIdx = i;
                }
            }

            // These are the reverse of the elevation flags: plan gadgets appear only when
            // elevation editing is not preferred, so just one view draws them.
            var allowDoorOffsetGadgets = !PreferOffsetEditOnElev && selDoorN == 1 && selWinN == 0 && selVoidN == 0;
            var allowWindowOffsetGadgets = !PreferOffsetEditOnElev && selWinN == 1 && selDoorN == 0 && selVoidN == 0;
            var allowVoidOffsetGadgets = !PreferOffsetEditOnElev && selVoidN == 1 && selDoorN == 0 && selWinN == 0;

            for (var i = 1; i <= ShellArchDoor.Number; i++)
            {
                if (!ArchOpeningStoreAccess.TryGetDoor(i, out var d) || d == null || d.Visible != 0) { continue; }
                if (!ShellArchStoreAccess.TryGetShellArch(d.ShellArchIndex, out var wall) || wall == null) { continue; }
                if (wall.Visible != 0) { continue; }
                // A wall is kept when either base point 1 or 2 lies within EndMargin of storyZ,
                // and skipped only when both are farther away. With storyZ 3.0 and bases 3.02 and
                // 6.0, any margin above 0.02 keeps the wall.
                if (Math.Abs(wall.PointZReal[1] - storyZ) > EndMargin && Math.Abs(wall.PointZReal[2] - storyZ) > EndMargin) { continue; }
                // A door whose type cannot be found is not drawn at all.
                if (!ArchOpeningStoreAccess.TryGetDoorType(d.DoorTypeIndex, out var t) || t == null) { continue; }

                using (var pen = new Pen(d.Selected == 1 ? Color.OrangeRed : Color.FromArgb(90, 50, 20), d.Selected == 1 ? 2.4f : 1.5f))
                {
                    if (d.Selected == 1) pen.DashPattern = new float[] { 5, 2 };
                    // The gadget flag is true only for the one selected door, found by comparing
                    // its index with doorIdx.
                    DrawDoorPlan(g, wall, d, t, pen, i, allowDoorOffsetGadgets && i == doorIdx);
                }
            }

            for (var i = 1; i <= ShellArchWindow.Number; i++)
            {
                if (!ArchOpeningStoreAccess.TryGetWindow(i, out var w) || w == null || w.Visible != 0) { continue; }
                if (!ShellArchStoreAccess.TryGetShellArch(w.ShellArchIndex, out var wall) || wall == null) { continue; }
                if (wall.Visible != 0) { continue; }
                if (Math.Abs(wall.PointZReal[1] - storyZ) > EndMargin && Math.Abs(wall.PointZReal[2] - storyZ) > EndMargin) { continue; }
                if (!ArchOpeningStoreAccess.TryGetWindowType(w.WindowTypeIndex, out var t) || t == null) { continue; }

                using (var pen = new Pen(w.Selected == 1 ? Color.OrangeRed : Color.FromArgb(40, 80, 140), w.Selected == 1 ? 2.2f : 1.2f))
                {
                    if (w.Selected == 1) pen.DashPattern = new float[] { 5, 2 };
                    DrawWindowPlan(g, wall, w, t, pen, i, allowWindowOffsetGadgets && i == winIdx);
                }
            }

            for (var i = 1; i <= ShellArchOpening.Number; i++)
            {
                if (!ArchOpeningStoreAccess.TryGetOpening(i, out var v) || v == null || v.Visible != 0) { continue; }
                if (!ShellArchStoreAccess.TryGetShellArch(v.ShellArchIndex, out var wall) || wall == null) { continue; }
                if (wall.Visible != 0) { continue; }
                if (Math.Abs(wall.PointZReal[1] - storyZ) > EndMargin && Math.Abs(wall.PointZReal[2] - storyZ) > EndMargin) { continue; }
                if (!ArchOpeningStoreAccess.TryGetOpeningType(v.OpeningTypeIndex, out var t) || t == null) { continue; }

                using (var pen = new Pen(v.Selected == 1 ? Color.OrangeRed : Color.FromArgb(70, 70, 80), v.Selected == 1 ? 2.2f : 1.2f))
                {
                    if (v.Selected == 1) pen.DashPattern = new float[] { 5, 2 };
                    DrawVoidPlan(g, wall, v, t, pen, i, allowVoidOffsetGadgets && i == voidIdx);
                }
            }
        }

        static void DrawDoorPlan(Graphics g, StructuralShellArchElement wall, StructuralShellArchDoor d,
            StructuralArchDoorType t, Pen pen, int doorIndex, bool drawEditGadgets)
        {
            var len = WallLength(wall);
            if (len < 1e-9) { return; }

            // The door spans its width centred on OffsetAlong, clipped to the wall. A door 0.9
            // wide at offset 0.3 gives s0 = max(0, -0.15) = 0 and s1 = 0.75.
            var halfW = t.Width * 0.5;
            var s0 = Math.Max(0.0, d.OffsetAlong - halfW);
            var s1 = Math.Min(len, d.OffsetAlong + halfW);
            // (dx, dy) is the step from point 1 toward point 2 divided by len, and (nx, ny) is
            // that vector turned 90° counter-clockwise. A wall along +X gives (1,0) and (0,1).
            var dx = (wall.PointXReal[2] - wall.PointXReal[1]) / len;
            var dy = (wall.PointYReal[2] - wall.PointYReal[1]) / len;
            var nx = -dy;
            var ny = dx;

            // ToScreen is passed in so the sketch can map its world coordinates to screen space
            // itself.
            ArchDoorTypeSketch.DrawPlanSymbol(g, ToScreen,
                wall.PointXReal[1], wall.PointYReal[1],
                s0, s1, dx, dy, nx, ny,
                d.SwingSide, d.SwingOut, t.SwingDegrees, ArchDoorTypeSketch.NormalizedLeafCount(t.LeafCount), pen);

            if (!drawEditGadgets) { return; }

            DrawDoorEditGadgets(g, wall, d, t, doorIndex, len, dx, dy, nx, ny, s0, s1);
        }

        /// <summary>Draws dependent overall offset dimension + two arrow flip controls when this door is selected.</summary>
        static void DrawDoorEditGadgets(Graphics g, StructuralShellArchElement wall, StructuralShellArchDoor d,
            StructuralArchDoorType t, int doorIndex,
            double len, double ux, double uy, double nx, double ny, double s0, double s1)
        {
            // Claiming the edit for this door zeroes any window or void edit.
            EditDoorIndex = doorIndex;
            EditWindowIndex = 0;
            EditVoidIndex = 0;
            DrawOpeningOffsetDimension(g, wall, d.OffsetAlong, len, ux, uy, nx, ny);

            // The buttons sit at the door centre, offset by sc along the wall (hinge) and along
            // the normal (swing). A 0.9 wide door gives sc 0.585; a very narrow one still uses
            // 0.25.
            var midX = wall.PointXReal[1] + (s0 + s1) * 0.5 * ux;
            var midY = wall.PointYReal[1] + (s0 + s1) * 0.5 * uy;
            var sc = Math.Max(0.25, (s1 - s0) * 0.65);

            var hingeCenter = ToScreen(midX + ux * sc, midY + uy * sc);
            var swingCenter = ToScreen(midX + nx * sc, midY + ny * sc);

            // The returned rectangles are what HitTestDoorGadgets checks against.
            HitFlipHinge = DrawFlipArrowButton(g, hingeCenter, ux, uy, Color.FromArgb(220, 180, 90, 20), true);
            HitFlipSwing = DrawFlipArrowButton(g, swingCenter, nx, ny, Color.FromArgb(220, 20, 100, 170), false);
        }

        static void DrawWindowEditGadgets(Graphics g, StructuralShellArchElement wall, StructuralShellArchWindow w,
            int windowIndex, double len, double ux, double uy, double nx, double ny)
        {
            EditWindowIndex = windowIndex;
            EditDoorIndex = 0;
            EditVoidIndex = 0;
            // Windows have no flip buttons, so the hinge and swing hit areas are emptied.
            HitFlipHinge = Rectangle.Empty;
            HitFlipSwing = Rectangle.Empty;
            DrawOpeningOffsetDimension(g, wall, w.OffsetAlong, len, ux, uy, nx, ny);
        }

        /// <summary>Overall-size dimension along the wall edge from start node to the opening's left edge.</summary>
        static void DrawOpeningOffsetDimension(Graphics g, StructuralShellArchElement wall,
            double offsetAlong, double len, double ux, double uy, double nx, double ny)
        {
            HasOpeningEditGadgets = true;
            // OffsetAlong is clamped to [0, len]. The dimension stands off the wall by 2.2 times
            // its half thickness, but never less than 0.18; a half thickness of 0.1 gives 0.22.
            var off = Math.Max(0.0, Math.Min(len, offsetAlong));
            var offset = Math.Max(0.18, ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex) * 2.2);

            var ox = wall.PointXReal[1];
            var oy = wall.PointYReal[1];
            var dimBase = ox + off * ux;
            var dimBaseY = oy + off * uy;

            // Both ends of the dimension line are shifted along the normal by the same distance,
            // so the line runs parallel to the wall.
            var endStart = ox + nx * offset;
            var endStartY = oy + ny * offset;
            var endEnd = dimBase + nx * offset;
            var endEndY = dimBaseY + ny * offset;

            var pStart = ToScreen(ox, oy);
            var pBase = ToScreen(dimBase, dimBaseY);
            var dimStart = ToScreen(endStart, endStartY);
            var dimEnd = ToScreen(endEnd, endEndY);

            using (var linePen = new Pen(Color.FromArgb(200, 30, 90, 160), 1.4f))
            {
                linePen.DashPattern = new float[] { 3, 2 };
                g.DrawLine(linePen, pStart, dimStart);
                g.DrawLine(linePen, pBase, dimEnd);
                linePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                g.DrawLine(linePen, dimStart, dimEnd);
                g.DrawLine(linePen, dimStart.X - 4, dimStart.Y - 4, dimStart.X + 4, dimStart.Y + 4);
                g.DrawLine(linePen, dimEnd.X - 4, dimEnd.Y - 4, dimEnd.X + 4, dimEnd.Y + 4);
            }

            // The anchor is the integer midpoint of the dimension line, moved 28 pixels left and
            // 10 pixels up.
            var textAnchor = new Point((dimStart.X + dimEnd.X) / 2, (dimStart.Y + dimEnd.Y) / 2);
            OffsetEditScreen = new Point(textAnchor.X - 28, textAnchor.Y - 10);
        }

        static Rectangle DrawFlipArrowButton(Graphics g, Point center, double dirX, double dirY, Color fill, bool alongWall)
        {
            var len = Math.Sqrt(dirX * dirX + dirY * dirY);
            // A zero-length direction falls back to +X so the normalisation below never divides by
            // zero.
            if (len < 1e-9) { dirX = 1; dirY = 0; len = 1; }
            var ux = (float)(dirX / len);
            // World Y points up and screen Y points down, so the Y component is negated; (px, py)
            // is the screen perpendicular used for arrowhead width.
            var uy = (float)(-dirY / len); // screen Y down
            var px = -uy;
            var py = ux;
            // The button is an 18-pixel circle centred on center.
            const int size = 18;
            var rect = new Rectangle(center.X - size / 2, center.Y - size / 2, size, size);

            using (var fillBrush = new SolidBrush(fill))
            using (var pen = new Pen(Color.White, 1.2f))
            {
                g.FillEllipse(fillBrush, rect);
                g.DrawEllipse(pen, rect);

                // The shaft reaches 0.32 × 18 = 5.76 pixels each side of the centre, with a head
                // at both ends to show a two-way flip.
                var arm = size * 0.32f;
                var c = new PointF(center.X, center.Y);
                var tip = new PointF(c.X + ux * arm, c.Y + uy * arm);
                var tail = new PointF(c.X - ux * arm, c.Y - uy * arm);
                DrawArrowHead(g, pen, tail, tip, px, py, 4.0f);
                DrawArrowHead(g, pen, tip, tail, px, py, 4.0f);
                g.DrawLine(pen, tip, tail);
            }

            using (var font = new Font("Segoe UI", 6.5f, FontStyle.Bold))
            using (var textBrush = new SolidBrush(Color.White))
            {
                // The label is H for the button along the wall (hinge) and S for the one along the
                // normal (swing).
                var label = alongWall ? "H" : "S";
                var sz = g.MeasureString(label, font);
                g.DrawString(label, font, textBrush, center.X - sz.Width * 0.5f, center.Y - sz.Height * 0.5f);
            }

            // The hit area is 3 pixels larger on each side than the drawn circle, so 24 by 24.
            return Rectangle.Inflate(rect, 3, 3);
        }

        static void DrawArrowHead(Graphics g, Pen pen, PointF from, PointF to, float px, float py, float size)
        {
            // The head is a filled triangle: its tip at to, its base 15% of the shaft back toward
            // from, and half-width size along the perpendicular.
            var pts = new[]
            {
                to,
                new PointF(to.X - (to.X - from.X) * 0.15f + px * size, to.Y - (to.Y - from.Y) * 0.15f + py * size),
                new PointF(to.X - (to.X - from.X) * 0.15f - px * size, to.Y - (to.Y - from.Y) * 0.15f - py * size)
            };
            using (var brush = new SolidBrush(pen.Color))
                g.FillPolygon(brush, pts);
        }

        public static DoorGadgetHit HitTestDoorGadgets(int screenX, int screenY)
        {
            // There is no hit unless gadgets were drawn and a door is being edited, so window and
            // void edits never report flip hits.
            if (!HasOpeningEditGadgets || EditDoorIndex <= 0) return DoorGadgetHit.None;

            // The hinge button is tested first, so a point where the two areas overlap counts as a
            // hinge hit.
            if (HitFlipHinge.Contains(screenX, screenY)) return DoorGadgetHit.FlipHinge;
            if (HitFlipSwing.Contains(screenX, screenY)) return DoorGadgetHit.FlipSwing;
            return DoorGadgetHit.None;
        }

        /// <summary>Toggles the swing side of the door being edited.</summary>
        public static bool FlipSelectedDoorHinge()
        {
            // Fails without change when openings may not be modified or when the edited door index
            // no longer resolves to a door.
            if (!CanMutateOpenings()) { return false; }
            if (EditDoorIndex < 1 || !ArchOpeningStoreAccess.TryGetDoor(EditDoorIndex, out var d) || d == null)
                return false;

            // SwingSide toggles between 0 and 1; any other value becomes 0.
            d.SwingSide = d.SwingSide == 0 ? 1 : 0;
            // Both the opening store and the document are marked as changed so the edit gets
            // saved.
            ArchOpeningStoreAccess.MarkDirty();
            Myglobals.TheFileIsChanged = 1;
            return true;
        }
    }
}
