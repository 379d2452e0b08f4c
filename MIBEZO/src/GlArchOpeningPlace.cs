/*
 * Drives the click-to-place workflow for doors, windows and plain openings on arch walls in the GL
 * view. TryUpdateHover runs on mouse moves: it resolves a wall and an offset from the wall's first
 * end, lets a typed length replace that offset, and stores the result in static hover fields. Draw
 * reads those fields to render the wall outline, a ghost of the selected type and an offset
 * dimension. Draw also records the dimension midpoint, which TryGetLengthInputLayout uses to place
 * the length input box. TryHandleLeftClick resolves the wall again at the click point, adds the
 * element, returns the mode to its PickType state, clears hover and refreshes the views.
 */
using System;
using System.Windows.Forms;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// GL-first opening authoring on walls. Door / window / opening tools:
    /// 1) click a main arch wall to select it,
    /// 2) click where the opening belongs - offset along the wall in section Line 1->Line 2 order.
    /// Similar to tank drag: hover preview, single left click applies.
    /// </summary>
    internal static class GlArchOpeningPlace
    {
        /// <summary>
        /// Snap radius in client pixels. An end or midpoint snap candidate must project strictly
        /// closer to the mouse than this value to replace the raw offset.
        /// </summary>
        private const float SnapHitRadiusPx = 8f;
        /// <summary>
        /// Hover colour for the wall outline preview. HoverB is also reused as the alpha of the
        /// live ghost and of the door leaf lines.
        /// </summary>
        private const float HoverR = 0.05f;
        private const float HoverG = 0.30f;
        private const float HoverB = 0.95f;
        /// <summary>
        /// Colour of the opening trace in the live placement preview.
        /// </summary>
        private const float GhostR = 0.35f;
        private const float GhostG = 0.88f;
        private const float GhostB = 1.00f;
        /// <summary>
        /// Colour of the offset dimension lines, which are drawn with alpha 0.92.
        /// </summary>
        private const float DimR = 0.12f;
        private const float DimG = 0.35f;
        private const float DimB = 0.63f;

        /// <summary>
        /// Hover state written by TryUpdateHover and reset by ClearHover. _hoverWall is a 1-based
        /// wall index where 0 means none, and _hoverOffset is the distance along the wall from its
        /// first end.
        /// </summary>
        private static bool _hasHover;
        private static int _hoverWall;
        private static double _hoverOffset;

        /// <summary>World midpoint for centering the length cell on the chosen offset (AMS coords).</summary>
        private static double _dimMidX;
        /// <summary>
        /// These anchor fields are written both by UpdateDimAnchor and by Draw through the out
        /// parameters of DrawSimpleOpeningPreview. When the preview cannot compute them, Draw
        /// leaves them at zero.
        /// </summary>
        private static double _dimMidY;
        private static double _dimMidZ;

        public static bool IsDrawMode
        {
            get
            {
                // Draw mode is on while any of the three mode counters is positive. When more than
                // one is set, the click and size code give the door first priority, then the
                // opening, then the window.
                return Myglobals.DrawArchDoorMode > 0
                       || Myglobals.DrawArchWindowMode > 0
                       || Myglobals.DrawArchOpeningMode > 0;
            }
        }

        public static bool HasHover
        {
            // Requiring IsDrawMode means a hover left over from a mode that was switched off
            // elsewhere is never reported or drawn.
            get { return IsDrawMode && _hasHover && _hoverWall > 0; }
        }

        public static void ClearHoverPreview()
        {
            // The length cell is hidden only if a hover was actually cleared, and it is passed
            // false so any typed value survives.
            var had = _hasHover;
            ClearHover();
            if (had) HideLengthCell(false);
        }

        /// <summary>
        /// Exits opening draw only: activates the Select tool and clears hover and the length cell.
        /// </summary>
        public static void CancelDraw()
        {
            // Hover and the length UI are cleared before the mode changes, and true also discards
            // any typed length.
            ClearHover();
            HideLengthCell(true);
            try
            {
                // The preferred path activates the Select tool through MainForm and returns. If
                // there is no form, or the call throws, the mode globals below are zeroed directly
                // instead.
                var mf = MainForm.TryGetMainForm();
                if (mf != null && !mf.IsDisposed)
                {
                    mf.ActivateSelectTool();
                    return;
                }
            }
            catch { }

            // Fallback when no MainForm instance.
            Myglobals.DrawArchDoorMode = 0;
            // The host wall is cleared as well, so the next door, window or opening session starts
            // without a selected wall.
            Myglobals.DrawArchWindowMode = 0;
            Myglobals.DrawArchOpeningMode = 0;
            Myglobals.PlaceArchOpeningHostWall = 0;
        }

        /// <summary>First Esc only ends opening draw (does not OpenGLClose). Returns true if consumed.</summary>
        public static bool TryCancelDrawOnEscape()
        {
            // Returns false outside draw mode so the caller can handle Esc in its usual way.
            if (!IsDrawMode)
                return false;
            CancelDraw();
            return true;
        }

        /// <summary>
        /// Door draw mode: Tab / Space flip exit side; Shift+Tab / Shift+Space cycle hinge (Right/Left).
        /// </summary>
        public static bool TryHandleDoorSwingHotkey(bool shift)
        {
            // Only door mode consumes the key. In window or opening mode this returns false so the
            // key passes on.
            if (Myglobals.DrawArchDoorMode <= 0)
                return false;

            // With Shift, the hinge toggles: Right becomes Left, and any other value, including an
            // invalid one, becomes Right. Without Shift, the swing direction toggles the same way:
            // Outside becomes Inside, and anything else becomes Outside.
            if (shift)
            {
                ArchDoorS.SwingSideToDraw = ArchDoorS.SwingSideToDraw == (int)SwingSideMode.Right
                    ? (int)SwingSideMode.Left
                    : (int)SwingSideMode.Right;
            }
            else
            {
                ArchDoorS.SwingOutToDraw = ArchDoorS.SwingOutToDraw == (int)SwingOutMode.Outside
                    ? (int)SwingOutMode.Inside
                    : (int)SwingOutMode.Outside;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the caller should redraw: a hover was gained or lost, the wall
        /// changed, or the offset moved by more than 1e-6.
        /// </summary>
        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            // Once draw mode has ended, this reports a change only if there was a hover to clear.
            if (!IsDrawMode)
            {
                var had = _hasHover;
                ClearHover();
                if (had) HideLengthCell(false);
                return had;
            }

            int wall;
            double offsetAlong;
            // When no wall lies under the cursor, hover is dropped the same way, and the typed
            // length is kept.
            if (!TryResolveWallAndOffset(mouseX, mouseY, viewW, viewH, out wall, out offsetAlong))
            {
                var had = _hasHover;
                ClearHover();
                if (had) HideLengthCell(false);
                return had;
            }

            // A typed length replaces the mouse offset here, and for the preview the value is
            // clamped against the selected type's width.
            ApplyTypedOffsetIfAny(wall, ref offsetAlong, true);

            // The change test must run before the fields are overwritten below.
            var changed = !_hasHover || _hoverWall != wall || System.Math.Abs(_hoverOffset - offsetAlong) > 1e-6;
            _hasHover = true;
            _hoverWall = wall;
            _hoverOffset = offsetAlong;
            // The anchor is refreshed now so the length cell can be laid out before the next Draw
            // call updates it.
            UpdateDimAnchor();
            return changed;
        }

        /// <summary>Re-apply the typed length after the length cell changes.</summary>
        public static bool TryApplyTypedOffsetNow()
        {
            // Works on the stored hover wall without re-picking. When nothing is typed, the
            // current offset is just clamped again.
            if (!HasHover)
                return false;
            var before = _hoverOffset;
            // Because the field is passed by ref, _hoverOffset is updated in place.
            ApplyTypedOffsetIfAny(_hoverWall, ref _hoverOffset, true);
            UpdateDimAnchor();
            return System.Math.Abs(before - _hoverOffset) > 1e-6;
        }

        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            // Clicks outside draw mode are not consumed.
            if (!IsDrawMode)
                return false;
            // When openings cannot be changed, the click ends draw mode and is still consumed.
            if (!ArchOpeningSupport.CanMutateOpenings())
            {
                CancelDraw();
                return true;
            }

            int wall;
            double offsetAlong;
            // The wall is resolved again from the click position instead of reusing the hover. A
            // click that misses every wall is consumed and leaves the mode unchanged.
            if (TryResolveWallAndOffset(mouseX, mouseY, viewW, viewH, out wall, out offsetAlong))
            {
                // clampForPreview is false here, so a typed value is passed to the add call
                // without the preview clamp.
                ApplyTypedOffsetIfAny(wall, ref offsetAlong, false);
                bool placed = false;
                // This uses the same priority as TryGetDrawTypeSize: door first, then opening, and
                // window as the fallback when neither of the others is set.
                if (Myglobals.DrawArchDoorMode > 0)
                    placed = ArchOpeningSupport.AddArchDoor(wall, offsetAlong);
                else if (Myglobals.DrawArchOpeningMode > 0)
                    placed = ArchOpeningSupport.AddArchOpening(wall, offsetAlong);
                else
                    placed = ArchOpeningSupport.AddArchWindow(wall, offsetAlong);

                // When the add fails, hover and mode stay as they are, so the user can try again.
                if (placed)
                {
                    // After a successful placement, each active mode drops back to its PickType
                    // state, the host wall is cleared, and the hover and typed length are
                    // discarded.
                    Myglobals.PlaceArchOpeningHostWall = 0;
                    if (Myglobals.DrawArchDoorMode > 0)
                        Myglobals.DrawArchDoorMode = (int)DoorDrawMode.PickType;
                    if (Myglobals.DrawArchWindowMode > 0)
                        Myglobals.DrawArchWindowMode = (int)WindowDrawMode.PickType;
                    if (Myglobals.DrawArchOpeningMode > 0)
                        Myglobals.DrawArchOpeningMode = (int)OpeningDrawMode.PickType;
                    ClearHover();
                    HideLengthCell(true);
                    // placed is always true at this point, so the refresh runs in its incremental
                    // form, skipping Render3d and the RenderForm refresh.
                    RefreshAuthoringAfterPlace(placed);
                }
            }

            return true;
        }

        public static void Draw()
        {
            if (!HasHover)
                return;

            MIBEZO.Classes.StructuralShellArchElement wall;
            if (!MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(_hoverWall, out wall) || wall == null)
                return;
            // Walls whose Visible value is nonzero are skipped here, as they are in ClickIsOnWall
            // and TryHitWallAnyStory. Fewer than two points means there is no baseline.
            if (wall.Visible != 0 || wall.PointNumbers < 2)
                return;

            // Points 1 and 2 form the baseline and the arrays are 1-based. The fallbacks pair
            // point 3 with the end at point 2 and point 4 with the end at point 1, so a wall with
            // only two points draws a flat outline.
            var wx1 = wall.PointXReal[1];
            var wy1 = wall.PointYReal[1];
            var wz1 = wall.PointZReal[1];
            var wx2 = wall.PointXReal[2];
            var wy2 = wall.PointYReal[2];
            var wz2 = wall.PointZReal[2];
            var wz3 = wall.PointNumbers >= 3 ? wall.PointZReal[3] : wz2;
            var wz4 = wall.PointNumbers >= 4 ? wall.PointZReal[4] : wz1;
            // Half thickness defaults to 0.10 when the section is invalid or the lookup throws,
            // and a looked-up value is floored at 0.02.
            double wallHalfT = 0.10;
            try
            {
                if (MIBEZO.Core.Model.ArchWallStoreAccess.IsValidSection(wall.SectionIndex))
                    wallHalfT = System.Math.Max(0.02, MIBEZO.Core.Model.ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex));
            }
            catch { }

            try
            {
                // The top heights are passed end-1 first (wz4) and then end-2 (wz3), which matches
                // the pairing used by the fallbacks above.
                GlArchWallBaseGrip.DrawWallOutlinePreview(
                    wx1, wy1, wz1, wx2, wy2, wz2, wz4, wz3, wallHalfT, HoverR, HoverG, HoverB);
            }
            catch { }

            double width;
            double height;
            double sill;
            bool isDoor;
            int winShapeDraw;
            double winRiseDraw;
            double winArchRDraw;
            // If the selected type cannot be read, only the wall outline is drawn and the
            // dimension anchor keeps its previous value.
            if (!TryGetDrawTypeSize(out width, out height, out sill, out isDoor,
                                    out winShapeDraw, out winRiseDraw, out winArchRDraw))
                return;

            // The outputs go straight into the static anchor fields, so the length cell follows
            // the dimension exactly as it was drawn.
            DrawSimpleOpeningPreview(wall, _hoverOffset, isDoor, width, height, sill, out _dimMidX, out _dimMidY, out _dimMidZ,
                                     winShapeDraw, winRiseDraw, winArchRDraw);
        }

        /// <summary>
        /// Draws the ghost and the offset dimension for one opening on top of everything, restoring
        /// GL state afterwards. The dimension midpoint comes back through the out parameters, and
        /// all three are zero when the wall is null or has fewer than two points.
        /// </summary>
        internal static void DrawSimpleOpeningPreview(
            MIBEZO.Classes.StructuralShellArchElement wall,
            double offsetAlong,
            bool isDoor,
            double width,
            double height,
            double sill,
            out double dimMidX,
            out double dimMidY,
            out double dimMidZ,
            int windowShape = 0,
            double archRise = 0.0,
            double archRadius = 0.0)
        {
            // The outputs are set first so they are defined on every early return.
            dimMidX = dimMidY = dimMidZ = 0.0;
            if (wall == null || wall.PointNumbers < 2)
                return;

            var halfT = 0.10;
            try
            {
                if (MIBEZO.Core.Model.ArchWallStoreAccess.IsValidSection(wall.SectionIndex))
                    halfT = System.Math.Max(0.02, MIBEZO.Core.Model.ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex));
            }
            catch { }

            // Attributes and both matrices are saved so the state changes below do not leak. The
            // finally block restores them even if drawing throws.
            Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_POLYGON_BIT | Gl.GL_LIGHTING_BIT
                            | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT
                            | Gl.GL_HINT_BIT | Gl.GL_TEXTURE_BIT);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            try
            {
                // With depth testing and depth writes off, the ghost shows through the wall and
                // cannot hide geometry drawn later.
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDisable(Gl.GL_CULL_FACE);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glEnable(Gl.GL_LINE_SMOOTH);

                // Only the opening footprint - no wall slab/shell given opacity.
                DrawOpeningGhost(wall, halfT, offsetAlong, isDoor, width, height, sill,
                                 GhostR, GhostG, GhostB, HoverB, windowShape, archRise, archRadius);
                // The dimension is drawn after the ghost. It enables stipple for its own lines and
                // disables it again.
                DrawOffsetDimension(wall, halfT, offsetAlong, isDoor, width, height, sill,
                                    out dimMidX, out dimMidY, out dimMidZ);
            }
            finally
            {
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPopMatrix();
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPopMatrix();
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPopAttrib();
                // Whatever state was saved, depth writes and depth testing end up enabled after
                // the pop.
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }

        /// <summary>Layout expand cell so it stays visible near the offset dimension.</summary>
        public static bool TryGetLengthInputLayout(int viewW, int viewH, int boxW, int boxH,
                                                   out int left, out int top, out double length)
        {
            // All outputs are zero when there is no hover.
            left = top = 0;
            length = 0;
            if (!HasHover)
                return false;
            // The length shown is the current hover offset after any typed value or clamp has been
            // applied.
            length = _hoverOffset;
            return TryLayoutOffsetCell(_dimMidX, _dimMidY, _dimMidZ, viewW, viewH, boxW, boxH, out left, out top);
        }

        /// <summary>
        /// Projects the anchor into client pixels, centres the box on it, then keeps the box inside
        /// the view with a 4 px margin. For example, with viewW 800, boxW 120 and sx 790: left is
        /// 730, but 730 + 120 exceeds 796, so left becomes max(4, 676), which is 676.
        /// </summary>
        internal static bool TryLayoutOffsetCell(
            double dimMidX, double dimMidY, double dimMidZ,
            int viewW, int viewH, int boxW, int boxH,
            out int left, out int top)
        {
            left = top = 0;
            float sx, sy;
            // If the projection fails, the method returns false and the outputs stay at zero.
            if (!GlPick.TryProjectDraderexToClient(dimMidX, dimMidY, dimMidZ, out sx, out sy))
                return false;

            left = Convert.ToInt32(sx - boxW * 0.5f);
            top = Convert.ToInt32(sy - boxH * 0.5f);
            if (left < 4) left = 4;
            if (top < 4) top = 4;
            // The right and bottom checks run last, so a box wider than the view ends up at the 4
            // px margin on the left.
            if (left + boxW > viewW - 4) left = System.Math.Max(4, viewW - boxW - 4);
            if (top + boxH > viewH - 4) top = System.Math.Max(4, viewH - boxH - 4);
            return true;
        }

        /// <summary>Ghost outline of an existing opening in the given colour.</summary>
        internal static void DrawOpeningStoredOutline(
            MIBEZO.Classes.StructuralShellArchElement wall,
            double offsetAlong,
            bool isDoor,
            double width,
            double height,
            double sill,
            float cr, float cg, float cb,
            int windowShape = 0,
            double archRise = 0.0,
            double archRadius = 0.0)
        {
            if (wall == null || wall.PointNumbers < 2)
                return;
            var halfT = 0.10;
            try
            {
                if (MIBEZO.Core.Model.ArchWallStoreAccess.IsValidSection(wall.SectionIndex))
                    halfT = System.Math.Max(0.02, MIBEZO.Core.Model.ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex));
            }
            catch { }

            Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_POINT_BIT | Gl.GL_LINE_BIT | Gl.GL_POLYGON_BIT
                            | Gl.GL_LIGHTING_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_TRANSFORM_BIT
                            | Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_HINT_BIT | Gl.GL_TEXTURE_BIT);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            try
            {
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDisable(Gl.GL_CULL_FACE);
                Gl.glDisable(Gl.GL_LINE_STIPPLE);
                // The stipple pattern is part of the saved line attributes, so glPopAttrib
                // restores the caller's pattern.
                Gl.glLineStipple(1, unchecked((short)0xFFFF));
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glEnable(Gl.GL_LINE_SMOOTH);
                DrawOpeningGhost(wall, halfT, offsetAlong, isDoor, width, height, sill,
                                 cr, cg, cb, 1.0f, windowShape, archRise, archRadius);
            }
            finally
            {
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPopMatrix();
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPopMatrix();
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPopAttrib();
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }

        private static void DrawOpeningGhost(
            MIBEZO.Classes.StructuralShellArchElement wall,
            double halfT,
            double offsetAlong,
            bool isDoor,
            double width,
            double height,
            double sill,
            float cr, float cg, float cb, float ca,
            int windowShape = 0,
            double archRise = 0.0,
            double archRadius = 0.0)
        {
            var L = ArchOpeningSupport.WallLength(wall);
            if (L < 1e-9)
                return;
            var ux = (wall.PointXReal[2] - wall.PointXReal[1]) / L;
            var uy = (wall.PointYReal[2] - wall.PointYReal[1]) / L;
            var nx = -uy;
            var ny = ux;
            // The ghost is centred on ArchOpeningSupport.ClampPlaceOffset's result for this width,
            // not on the raw offset.
            var placed = ArchOpeningSupport.ClampPlaceOffset(wall, width, offsetAlong);
            // Width and height are each floored at 0.05 before use.
            var half = System.Math.Max(0.05, width) * 0.5;
            var s0 = placed - half;
            var s1 = placed + half;
            double zBase, zTop;
            WallZExtents(wall, out zBase, out zTop);
            // Doors start at the wall base. Windows and openings start at base plus sill, and a
            // negative sill is treated as 0.
            var zPlan = zBase + (isDoor ? 0.0 : System.Math.Max(0.0, sill));
            var zHigh = zPlan + System.Math.Max(0.05, height);
            // Both the clamped and the unclamped top are passed to the sampler below.
            var zHighClamped = System.Math.Min(zTop, zHigh);
            // Nothing is drawn when either span is under 0.02, for example when the sill sits at
            // or above the wall top.
            if (s1 - s0 < 0.02 || zHighClamped - zPlan < 0.02)
                return;

            // Trace the real door/window loop so the catalogued shape is previewed
            // instead of a generic rectangle.
            var loop = new System.Collections.Generic.List<ArchWindowTypeSketch.CutLoopPoint>(36);
            // Doors are always traced with shape 0, while windows use the shape of their type.
            int ghostShape = isDoor ? 0 : windowShape;
            ArchWindowTypeSketch.SampleCutLoopForSlice(ghostShape, s0, s1, zPlan, zHighClamped,
                                                       zPlan, zHigh, archRise, archRadius, loop);
            if (loop.Count < 2) return;

            Gl.glLineWidth(2.0f);
            Gl.glColor4f(cr, cg, cb, ca);
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            // Every edge is emitted as a vertex pair inside this single GL_LINES block. Vert,
            // Connect and LoopEdges only add vertices to it.
            Gl.glBegin(Gl.GL_LINES);
            // The same loop is drawn on both faces, offset by plus and minus halfT along n.
            LoopEdges(wall, ux, uy, nx, ny, loop, halfT);
            LoopEdges(wall, ux, uy, nx, ny, loop, -halfT);
            // Ties between the two faces at sampled loop points.
            var step = System.Math.Max(1, loop.Count / 8);
            for (int i = 0; i < loop.Count; i += step)
                Connect(wall, ux, uy, nx, ny, loop[i].S, loop[i].Z, halfT, -halfT);
            if ((loop.Count - 1) % step != 0)
                Connect(wall, ux, uy, nx, ny, loop[loop.Count - 1].S, loop[loop.Count - 1].Z, halfT, -halfT);
            Gl.glEnd();

            // The leaf is drawn after glEnd because DrawDoorLeafGhost opens its own GL_LINES
            // block.
            if (isDoor)
                DrawDoorLeafGhost(wall, ux, uy, nx, ny, s0, s1, zPlan);
        }

        private static void DrawDoorLeafGhost(
            MIBEZO.Classes.StructuralShellArchElement wall,
            double ux,
            double uy,
            double nx,
            double ny,
            double s0,
            double s1,
            double zPlan)
        {
            // Leaf count and swing angle come from the selected door type. They default to 1 leaf
            // and 90 degrees when the lookup throws, and the angle also defaults when the stored
            // value is not positive.
            int leafCount = 1;
            double swingDeg = 90.0;
            try
            {
                MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureDefaultDoorTypes();
                int tidx = ArchDoorS.SelectedToDraw;
                // A selection outside 1..Number falls back to door type 1.
                if (tidx < 1 || tidx > ArchDoorS.Number) tidx = 1;
                var type = MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureDoorType(tidx);
                if (type != null)
                {
                    leafCount = ArchDoorTypeSketch.NormalizedLeafCount(type.LeafCount);
                    swingDeg = type.SwingDegrees > 0.0 ? type.SwingDegrees : 90.0;
                }
            }
            catch { }

            int hingeSide = ArchDoorS.SwingSideToDraw;
            int swingOut = ArchDoorS.SwingOutToDraw;
            // Hinge and swing values that are not recognised are replaced with Right and Outside
            // before drawing.
            if (hingeSide != (int)SwingSideMode.Right && hingeSide != (int)SwingSideMode.Left)
                hingeSide = (int)SwingSideMode.Right;
            if (swingOut != (int)SwingOutMode.Outside && swingOut != (int)SwingOutMode.Inside)
                swingOut = (int)SwingOutMode.Outside;

            Gl.glLineWidth(2.2f);
            // HoverB serves as both the blue component and the alpha here.
            Gl.glColor4f(0.35f, 0.55f, HoverB, HoverB);
            Gl.glBegin(Gl.GL_LINES);

            // Any leaf count above one draws exactly two leaves that split at the centre: the
            // first half is hinged Right and the second half Left, and both swing the same way.
            if (leafCount <= 1)
            {
                DrawOneDoorLeafGhost(wall, ux, uy, nx, ny, s0, s1, zPlan, hingeSide, swingOut, swingDeg);
            }
            else
            {
                var sSplit = 0.5 * (s0 + s1);
                DrawOneDoorLeafGhost(wall, ux, uy, nx, ny, s0, sSplit, zPlan, (int)SwingSideMode.Right, swingOut, swingDeg);
                DrawOneDoorLeafGhost(wall, ux, uy, nx, ny, sSplit, s1, zPlan, (int)SwingSideMode.Left, swingOut, swingDeg);
            }

            Gl.glEnd();
        }

        /// <summary>
        /// Adds two segments at floor height zPlan: one along the wall axis from s0 to s1, and one
        /// from (ax, ay) to (ex, ey) as returned by GetLeafEnds. It must be called inside an open
        /// GL_LINES block.
        /// </summary>
        private static void DrawOneDoorLeafGhost(
            MIBEZO.Classes.StructuralShellArchElement wall,
            double ux,
            double uy,
            double nx,
            double ny,
            double s0,
            double s1,
            double zPlan,
            int hingeSide,
            int swingOut,
            double swingDeg)
        {
            double ax, ay, ex, ey;
            ArchDoorTypeSketch.GetLeafEnds(wall.PointXReal[1], wall.PointYReal[1], s0, s1,
                                           ux, uy, nx, ny, hingeSide, swingOut, swingDeg,
                                           out ax, out ay, out ex, out ey);
            var hx = wall.PointXReal[1] + s0 * ux;
            var hy = wall.PointYReal[1] + s0 * uy;
            var ox = wall.PointXReal[1] + s1 * ux;
            var oy = wall.PointYReal[1] + s1 * uy;
            // Model (x, y, z) maps to GL as (x, z, -y). This matches Vert, and
            // TryResolveWallAndOffset reverses it.
            Gl.glVertex3f((float)hx, (float)zPlan, (float)-hy);
            Gl.glVertex3f((float)ox, (float)zPlan, (float)-oy);
            Gl.glVertex3f((float)ax, (float)zPlan, (float)-ay);
            Gl.glVertex3f((float)ex, (float)zPlan, (float)-ey);
        }

        /// <summary>Emit the edges of one face's projected trace loop.</summary>
        private static void LoopEdges(
            MIBEZO.Classes.StructuralShellArchElement wall,
            double ux, double uy, double nx, double ny,
            System.Collections.Generic.List<ArchWindowTypeSketch.CutLoopPoint> loop,
            double faceOff)
        {
            // The modulo wraps the last point back to the first, which closes the loop.
            for (int i = 0; i < loop.Count; i++)
            {
                var a = loop[i];
                var b = loop[(i + 1) % loop.Count];
                Vert(wall, ux, uy, nx, ny, a.S, a.Z, faceOff);
                Vert(wall, ux, uy, nx, ny, b.S, b.Z, faceOff);
            }
        }

        /// <summary>
        /// Adds one segment across the wall thickness at a fixed (s, z), from face offset f0 to
        /// face offset f1.
        /// </summary>
        private static void Connect(
            MIBEZO.Classes.StructuralShellArchElement wall,
            double ux, double uy, double nx, double ny,
            double s, double z, double f0, double f1)
        {
            Vert(wall, ux, uy, nx, ny, s, z, f0);
            Vert(wall, ux, uy, nx, ny, s, z, f1);
        }

        private static void Vert(
            MIBEZO.Classes.StructuralShellArchElement wall,
            double ux, double uy, double nx, double ny,
            double s, double z, double faceOff)
        {
            // The point is the wall's first end plus s along u plus faceOff along n. Its height is
            // z as given, not relative to the wall.
            var x = wall.PointXReal[1] + ux * s + nx * faceOff;
            var y = wall.PointYReal[1] + uy * s + ny * faceOff;
            Gl.glVertex3f((float)x, (float)z, (float)-y);
        }

        /// <summary>
        /// Floating offset dimension from the wall's first end (Line1) to the opening offset.
        /// Outside the wall so it stays readable.
        /// </summary>
        private static void DrawOffsetDimension(
            MIBEZO.Classes.StructuralShellArchElement wall,
            double halfT,
            double offsetAlong,
            bool isDoor,
            double width,
            double height,
            double sill,
            out double dimMidX,
            out double dimMidY,
            out double dimMidZ)
        {
            // The outputs stay at zero when the wall length is degenerate.
            dimMidX = dimMidY = dimMidZ = 0.0;

            var L = ArchOpeningSupport.WallLength(wall);
            if (L < 1e-9)
                return;
            var ux = (wall.PointXReal[2] - wall.PointXReal[1]) / L;
            var uy = (wall.PointYReal[2] - wall.PointYReal[1]) / L;
            var nx = -uy;
            var ny = ux;
            // Here the offset is clamped only to the range 0..L, not by the type width, so the
            // dimension never runs past either wall end. For example, with L 5 an offset of 6
            // becomes 5.
            var off = System.Math.Max(0.0, System.Math.Min(L, offsetAlong));

            // Dimension sits outside the wall, at opening mid-height.
            var gap = System.Math.Max(0.18, halfT * 2.2);
            double zBase, zTop;
            WallZExtents(wall, out zBase, out zTop);
            var zPlan = zBase + (isDoor ? 0.0 : System.Math.Max(0.0, sill));
            var zHigh = System.Math.Min(zTop, zPlan + System.Math.Max(0.05, height));
            // The dimension sits at the opening's mid-height. For example, a window with sill 0.9
            // and height 1.2 on a wall from z 0 to 3 gives zPlan 0.9, zHigh 2.1 and zMid 1.5.
            var zMid = 0.5 * (zPlan + zHigh);

            var ax = wall.PointXReal[1];
            var ay = wall.PointYReal[1];
            var endX = ax + off * ux;
            var endY = ay + off * uy;

            var ox1 = ax + nx * gap;
            var oy1 = ay + ny * gap;
            var ox2 = endX + nx * gap;
            var oy2 = endY + ny * gap;
            // The midpoint of the offset dimension line becomes the anchor for the length cell.
            dimMidX = 0.5 * (ox1 + ox2);
            dimMidY = 0.5 * (oy1 + oy2);
            dimMidZ = zMid;

            // The stippled extension lines run from the wall's first end and from the offset point
            // out to the dimension line.
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, unchecked((short)0xF0F0));
            Gl.glLineWidth(1.4f);
            Gl.glColor4f(DimR, DimG, DimB, 0.92f);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex3f((float)ax, (float)zMid, (float)-ay);
            Gl.glVertex3f((float)ox1, (float)zMid, (float)-oy1);
            Gl.glVertex3f((float)endX, (float)zMid, (float)-endY);
            Gl.glVertex3f((float)ox2, (float)zMid, (float)-oy2);
            Gl.glEnd();

            // The dimension line and its end ticks are drawn solid.
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex3f((float)ox1, (float)zMid, (float)-oy1);
            Gl.glVertex3f((float)ox2, (float)zMid, (float)-oy2);
            // end ticks
            Tick(ox1, oy1, zMid, ux, uy, nx, ny);
            Tick(ox2, oy2, zMid, ux, uy, nx, ny);
            Gl.glEnd();
        }

        private static void Tick(double x, double y, double z, double ux, double uy, double nx, double ny)
        {
            // Draws a cross at the point from two strokes along u+n and u-n, each reaching 0.04
            // per axis either side. It adds four vertices and needs an open GL_LINES block.
            var L = 0.04;
            Gl.glVertex3f((float)(x - ux * L - nx * L), (float)z, (float)-(y - uy * L - ny * L));
            Gl.glVertex3f((float)(x + ux * L + nx * L), (float)z, (float)-(y + uy * L + ny * L));
            Gl.glVertex3f((float)(x - ux * L + nx * L), (float)z, (float)-(y - uy * L + ny * L));
            Gl.glVertex3f((float)(x + ux * L - nx * L), (float)z, (float)-(y + uy * L - ny * L));
        }

        private static void UpdateDimAnchor()
        {
            // Computes the same anchor that DrawOffsetDimension produces, without drawing, so the
            // length cell can be placed before a frame is drawn.
            if (!HasHover)
                return;
            MIBEZO.Classes.StructuralShellArchElement wall;
            if (!MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(_hoverWall, out wall) || wall == null)
                return;
            var L = ArchOpeningSupport.WallLength(wall);
            if (L < 1e-9)
                return;
            var ux = (wall.PointXReal[2] - wall.PointXReal[1]) / L;
            var uy = (wall.PointYReal[2] - wall.PointYReal[1]) / L;
            var nx = -uy;
            var ny = ux;
            var halfT = 0.10;
            try
            {
                if (MIBEZO.Core.Model.ArchWallStoreAccess.IsValidSection(wall.SectionIndex))
                    halfT = System.Math.Max(0.02, MIBEZO.Core.Model.ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex));
            }
            catch { }

            var gap = System.Math.Max(0.18, halfT * 2.2);
            var off = System.Math.Max(0.0, System.Math.Min(L, _hoverOffset));
            var ax = wall.PointXReal[1];
            var ay = wall.PointYReal[1];
            var endX = ax + off * ux;
            var endY = ay + off * uy;
            // The midpoint of the two axis points pushed out by gap along n equals the
            // dimension-line midpoint used in DrawOffsetDimension.
            _dimMidX = 0.5 * (ax + endX) + nx * gap;
            _dimMidY = 0.5 * (ay + endY) + ny * gap;
            double zBase, zTop;
            WallZExtents(wall, out zBase, out zTop);
            // The anchor height falls back to the wall base when the selected type's size cannot
            // be read.
            _dimMidZ = zBase;
            double typeW, typeH, typeSill;
            bool typeIsDoor;
            int typeShape;
            double typeRise, typeArchR;
            if (TryGetDrawTypeSize(out typeW, out typeH, out typeSill, out typeIsDoor,
                                   out typeShape, out typeRise, out typeArchR))
            {
                var zPlan = zBase + (typeIsDoor ? 0.0 : System.Math.Max(0.0, typeSill));
                var zHigh = System.Math.Min(zTop, zPlan + System.Math.Max(0.05, typeH));
                _dimMidZ = 0.5 * (zPlan + zHigh);
            }
        }

        /// <summary>
        /// A typed length from MainForm, when present, replaces the offset. Only preview calls
        /// clamp the result. If an exception occurs, preview calls still clamp the current offset
        /// and click calls leave it unchanged.
        /// </summary>
        private static void ApplyTypedOffsetIfAny(int wallIndex, ref double offsetAlong, bool clampForPreview)
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                double typed = 0;
                var hasTyped = mf != null && !mf.IsDisposed
                               && mf.TryGetGlOpeningPlaceTypedOffset(out typed);
                if (!hasTyped)
                {
                    if (clampForPreview)
                        ClampToType(wallIndex, ref offsetAlong);
                    return;
                }

                // The typed value replaces the mouse offset outright, even after snapping.
                offsetAlong = typed;
                if (clampForPreview)
                    ClampToType(wallIndex, ref offsetAlong);
            }
            catch
            {
                if (clampForPreview)
                    ClampToType(wallIndex, ref offsetAlong);
            }
        }

        /// <summary>
        /// Leaves the offset unchanged when the wall cannot be found. If the type size is
        /// unavailable, a width of 0.9 is assumed for the clamp.
        /// </summary>
        private static void ClampToType(int wallIndex, ref double offsetAlong)
        {
            MIBEZO.Classes.StructuralShellArchElement wall;
            if (!MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(wallIndex, out wall) || wall == null)
                return;
            double width, height, sill;
            bool isDoor;
            int shape; double rise, archR;
            if (!TryGetDrawTypeSize(out width, out height, out sill, out isDoor, out shape, out rise, out archR))
                width = 0.9;
            offsetAlong = ArchOpeningSupport.ClampPlaceOffset(wall, width, offsetAlong);
        }

        /// <summary>
        /// Fills in size and shape from the selected type for the current mode, and returns false
        /// if the type is null or an exception occurs. On a false return, the outputs hold whatever
        /// was assigned before the failure, starting from the 0.9 by 2.1 defaults with sill 0.
        /// </summary>
        private static bool TryGetDrawTypeSize(out double width, out double height, out double sill,
                                               out bool isDoor,
                                               out int windowShape, out double archRise, out double archRadius)
        {
            width = 0.9;
            height = 2.1;
            sill = 0.0;
            isDoor = Myglobals.DrawArchDoorMode > 0;
            windowShape = 0;
            archRise = 0.0;
            archRadius = 0.0;
            try
            {
                if (isDoor)
                {
                    MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureDefaultDoorTypes();
                    var idx = ArchDoorS.SelectedToDraw;
                    // A selection outside 1..Number falls back to type 1.
                    if (idx < 1 || idx > ArchDoorS.Number) idx = 1;
                    var type = MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureDoorType(idx);
                    if (type == null)
                        return false;
                    // Door width and height that are not positive fall back to 0.9 and 2.1. A
                    // door's sill is always 0.
                    width = type.Width > 0.0 ? type.Width : 0.9;
                    height = type.Height > 0.0 ? type.Height : 2.1;
                    sill = 0.0;
                    return true;
                }
                if (Myglobals.DrawArchOpeningMode > 0)
                {
                    MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureDefaultOpeningTypes();
                    var idx = ArchOpeningS.SelectedToDraw;
                    if (idx < 1 || idx > ArchOpeningS.Number) idx = 1;
                    var type = MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureOpeningType(idx);
                    if (type == null)
                        return false;
                    width = type.Width > 0.0 ? type.Width : 1.0;
                    height = type.Height > 0.0 ? type.Height : 1.2;
                    // A sill of exactly 0 is also replaced by 0.9, because the test is a strict >
                    // 0.0.
                    sill = type.SillHeight > 0.0 ? type.SillHeight : 0.9;
                    return true;
                }

                MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureDefaultWindowTypes();
                var widx = ArchWindowS.SelectedToDraw;
                if (widx < 1 || widx > ArchWindowS.Number) widx = 1;
                var wtype = MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureWindowType(widx);
                if (wtype == null)
                    return false;
                // A window's width and height come from GetCutSize, not straight from the type
                // fields.
                ArchWindowTypeSketch.GetCutSize(wtype, out width, out height);
                sill = wtype.SillHeight > 0.0 ? wtype.SillHeight : 0.9;
                windowShape = wtype.Shape;
                // Arch rise and radius are filled in only for the Arched shape and stay 0 for
                // other shapes.
                if (windowShape == (int)WindowShapeMode.Arched)
                {
                    archRise = wtype.ArchRise;
                    archRadius = ArchWindowTypeSketch.DerivedArchRadius(width, archRise, wtype.ArchRadius);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void WallZExtents(MIBEZO.Classes.StructuralShellArchElement wall, out double zBase, out double zTop)
        {
            // zBase and zTop become the minimum and maximum z over all points 1..PointNumbers, and
            // the loop covers points 1 and 2 again.
            zBase = System.Math.Min(wall.PointZReal[1], wall.PointZReal[2]);
            zTop = zBase;
            for (var i = 1; i <= wall.PointNumbers; i++)
            {
                if (wall.PointZReal[i] < zBase) zBase = wall.PointZReal[i];
                if (wall.PointZReal[i] > zTop) zTop = wall.PointZReal[i];
            }
        }

        private static void ClearHover()
        {
            // Only the hover fields are reset. The length cell and the dimension anchor are left
            // as they are.
            _hasHover = false;
            _hoverWall = 0;
            _hoverOffset = 0.0;
        }

        /// <summary>
        /// With clearTyped true, MainForm ends the length UI, which is used on cancel and after
        /// placement. With false, the box is only hidden and any typed value is kept for when the
        /// hover returns.
        /// </summary>
        private static void HideLengthCell(bool clearTyped)
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                if (mf == null || mf.IsDisposed) return;
                if (clearTyped)
                    mf.EndGlArchOpeningPlaceLengthUi();
                else if (mf.LengthInputBoxForGlGrip != null)
                    mf.LengthInputBoxForGlGrip.Visible = false;
            }
            catch { }
        }

        private static bool TryResolveWallAndOffset(
            int mouseX,
            int mouseY,
            int viewW,
            int viewH,
            out int wallIndex,
            out double offsetAlong)
        {
            wallIndex = 0;
            offsetAlong = 0.0;

            // Resolution order: a pick hit that yields a host wall, then the mouse ray on the
            // story plane, then a ClickIsOnWall check against that host, then
            // ArchOpeningSupport.TryHitWall. Only when the pick gave no host wall does a scan of
            // every wall on its own level follow. Each success snaps the offset.
            var ambiguousHost = 0;
            double worldX = 0.0, worldY = 0.0;
            var fromHit = false;
            var storyZ = StoryZ();
            GlPick.Hit hit;
            if (GlPick.TryHit(mouseX, mouseY, viewW, viewH, out hit) && hit.Kind != GlPick.Kind.None)
            {
                ambiguousHost = HostWallFromHit(hit);
                if (ambiguousHost > 0)
                {
                    worldX = hit.GlX;
                    // The GL hit point is converted back to model plan coordinates (x, -z).
                    worldY = -hit.GlZ;
                    fromHit = true;
                    MIBEZO.Classes.StructuralShellArchElement hostW;
                    if (MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(ambiguousHost, out hostW) && hostW != null)
                        storyZ = hostW.PointZReal[1];
                }
            }

            // fromHit is set only when the pick yields a host wall. Hits on other kinds still fall
            // through to the plane ray.
            if (!fromHit)
            {
                if (!GlPick.TryRayHitDraderexZPlane(mouseX, mouseY, viewW, viewH, storyZ, out worldX, out worldY))
                    return false;
            }

            // The host wall is accepted only if the hit point lies within its thickness tolerance.
            if (ambiguousHost > 0 && ClickIsOnWall(ambiguousHost, worldX, worldY, out offsetAlong))
            {
                wallIndex = ambiguousHost;
                TrySnapOffsetOnWall(wallIndex, mouseX, mouseY, ref offsetAlong);
                return true;
            }

            if (ArchOpeningSupport.TryHitWall(worldX, worldY, storyZ, out wallIndex, out offsetAlong))
            {
                TrySnapOffsetOnWall(wallIndex, mouseX, mouseY, ref offsetAlong);
                return true;
            }

            // The any-level scan is skipped when the pick already produced a host wall.
            if (!fromHit && TryHitWallAnyStory(mouseX, mouseY, viewW, viewH, out wallIndex, out offsetAlong))
            {
                TrySnapOffsetOnWall(wallIndex, mouseX, mouseY, ref offsetAlong);
                return true;
            }

            return false;
        }

        private static int HostWallFromHit(GlPick.Hit hit)
        {
            // A wall hit returns its own index. A door, window or opening hit looks up hit.Index
            // in the door, window and opening stores in that order, and the first with a positive
            // ShellArchIndex wins. The result is 0 when nothing matches.
            if (hit.Kind == GlPick.Kind.ArchWall && hit.Index > 0)
                return hit.Index;

            if (hit.Kind == GlPick.Kind.Door
                || hit.Kind == GlPick.Kind.Window
                || hit.Kind == GlPick.Kind.Opening)
            {
                MIBEZO.Classes.StructuralShellArchDoor door;
                if (MIBEZO.Core.Model.ArchOpeningStoreAccess.TryGetDoor(hit.Index, out door) && door != null && door.ShellArchIndex > 0)
                    return door.ShellArchIndex;
                MIBEZO.Classes.StructuralShellArchWindow window;
                if (MIBEZO.Core.Model.ArchOpeningStoreAccess.TryGetWindow(hit.Index, out window) && window != null && window.ShellArchIndex > 0)
                    return window.ShellArchIndex;
                MIBEZO.Classes.StructuralShellArchOpening opening;
                if (MIBEZO.Core.Model.ArchOpeningStoreAccess.TryGetOpening(hit.Index, out opening) && opening != null && opening.ShellArchIndex > 0)
                    return opening.ShellArchIndex;
            }

            return 0;
        }

        /// <summary>
        /// Projects the point onto the baseline, clamping t to 0..1, and accepts it within
        /// max(0.25, halfT + 0.15). For example, a wall from (0,0) to (4,0) with halfT 0.1 and a
        /// click at (1, 0.2) gives t 0.25, distance 0.2 and tolerance 0.25, so it is accepted at
        /// offset 1.0. A click at (5, 0.1) clamps to (4, 0), about 1.005 away, and is rejected.
        /// </summary>
        private static bool ClickIsOnWall(
            int wallIndex,
            double amsX,
            double amsY,
            out double offsetAlong)
        {
            offsetAlong = 0.0;
            MIBEZO.Classes.StructuralShellArchElement wall;
            if (!MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(wallIndex, out wall) || wall == null)
                return false;
            if (wall.Visible != 0 || wall.PointNumbers < 2)
                return false;

            var ax = wall.PointXReal[1];
            var ay = wall.PointYReal[1];
            var bx = wall.PointXReal[2];
            var by = wall.PointYReal[2];
            var dx = bx - ax;
            var dy = by - ay;
            var len2 = dx * dx + dy * dy;
            // Zero-length walls are rejected before the division.
            if (len2 < 1e-12)
                return false;

            var t = ((amsX - ax) * dx + (amsY - ay) * dy) / len2;
            if (t < 0.0) t = 0.0;
            if (t > 1.0) t = 1.0;
            var px = ax + t * dx;
            var py = ay + t * dy;
            var dist = System.Math.Sqrt((amsX - px) * (amsX - px) + (amsY - py) * (amsY - py));
            var halfT = MIBEZO.Core.Model.ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex);
            var tol = System.Math.Max(0.25, halfT + 0.15);
            if (dist > tol)
                return false;

            // The offset is t times the wall length, so it always lies within 0..length.
            offsetAlong = t * System.Math.Sqrt(len2);
            return true;
        }

        /// <summary>
        /// Snap authoring offset so wall first end / center / second end can all be captured in GL.
        /// </summary>
        internal static void TrySnapOffsetOnWall(int wallIndex, int mouseX, int mouseY, ref double offsetAlong)
        {
            // Projects the first end (offset 0), the second end (offset len) and the midpoint
            // (offset len/2), all at point 1's height, into client pixels. The nearest candidate
            // under the radius replaces the offset, and on a tie the earlier candidate is kept
            // because the comparison is strict.
            MIBEZO.Classes.StructuralShellArchElement wall;
            if (!MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(wallIndex, out wall) || wall == null)
                return;
            var wz = wall.PointZReal[1];
            var len = ArchOpeningSupport.WallLength(wall);
            if (len < 1e-9)
                return;

            float best = SnapHitRadiusPx;
            var snapped = offsetAlong;

            ConsiderSnap(wall.PointXReal[1], wall.PointYReal[1], wz, 0.0, mouseX, mouseY, ref best, ref snapped);
            ConsiderSnap(wall.PointXReal[2], wall.PointYReal[2], wz, len, mouseX, mouseY, ref best, ref snapped);
            var mx = 0.5 * (wall.PointXReal[1] + wall.PointXReal[2]);
            var my = 0.5 * (wall.PointYReal[1] + wall.PointYReal[2]);
            ConsiderSnap(mx, my, wz, 0.5 * len, mouseX, mouseY, ref best, ref snapped);

            // best drops below the radius only when at least one candidate was nearer than it.
            if (best < SnapHitRadiusPx)
                offsetAlong = snapped;
        }

        private static void ConsiderSnap(
            double ax, double ay, double az,
            double offset,
            int mouseX, int mouseY,
            ref float best, ref double snapped)
        {
            float sx, sy;
            // Points that cannot be projected are skipped.
            if (!GlPick.TryProjectDraderexToClient(ax, ay, az, out sx, out sy))
                return;
            var dx = sx - mouseX;
            var dy = sy - mouseY;
            var d = (float)System.Math.Sqrt(dx * dx + dy * dy);
            if (d < best)
            {
                best = d;
                snapped = offset;
            }
        }

        /// <summary>
        /// For each visible wall, casts the mouse ray onto that wall's first-point level and tests
        /// ClickIsOnWall, keeping the wall whose projected point is nearest. On equal distances the
        /// lower index is kept.
        /// </summary>
        private static bool TryHitWallAnyStory(
            int mouseX,
            int mouseY,
            int viewW,
            int viewH,
            out int wallIndex,
            out double offsetAlong)
        {
            wallIndex = 0;
            offsetAlong = 0.0;
            // 1e9 is the starting value for best, so any accepted wall beats it.
            var best = 1e9;
            var bestWall = 0;
            var bestOffset = 0.0;

            for (var w = 1; w <= ShellArch.Number; w++)
            {
                MIBEZO.Classes.StructuralShellArchElement wall;
                if (!MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(w, out wall) || wall == null)
                    continue;
                if (wall.Visible != 0 || wall.PointNumbers < 2)
                    continue;
                var wz = wall.PointZReal[1];
                double worldX, worldY;
                if (!GlPick.TryRayHitDraderexZPlane(mouseX, mouseY, viewW, viewH, wz, out worldX, out worldY))
                    continue;
                double off;
                if (!ClickIsOnWall(w, worldX, worldY, out off))
                    continue;
                var ax = wall.PointXReal[1];
                var ay = wall.PointYReal[1];
                var dx = wall.PointXReal[2] - ax;
                var dy = wall.PointYReal[2] - ay;
                var len = System.Math.Sqrt(dx * dx + dy * dy);
                if (len < 1e-9)
                    continue;
                // off is t times len with t already clamped, so this rebuilds the same clamped
                // foot point that ClickIsOnWall used.
                var t = off / len;
                var px = ax + t * dx;
                var py = ay + t * dy;
                var d = System.Math.Sqrt((worldX - px) * (worldX - px) + (worldY - py) * (worldY - py));
                if (d < best)
                {
                    best = d;
                    bestWall = w;
                    bestOffset = off;
                }
            }

            if (bestWall <= 0)
                return false;
            wallIndex = bestWall;
            offsetAlong = bestOffset;
            return true;
        }

        private static double StoryZ()
        {
            try
            {
                // Returns the level value for SelectedStory. It returns 0.0 when the array is
                // missing, the index is out of range, or the lookup throws.
                var story = Myglobals.SelectedStory;
                if (DROWcls.levelValue != null && story >= 0 && story < DROWcls.levelValue.Length)
                    return DROWcls.levelValue[story];
            }
            catch { }
            return 0.0;
        }

        /// <summary>
        /// Redraws after placement. With enhancedIncremental true, Render3d and the RenderForm
        /// refresh are skipped and MakeTempFiles gets false. The 2D and elevation renders and the
        /// DocumentViewService refresh always run. A failure inside the MainForm block skips the
        /// rest of that block but not the later steps.
        /// </summary>
        private static void RefreshAuthoringAfterPlace(bool enhancedIncremental = false)
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                if (mf != null && !mf.IsDisposed)
                {
                    // A new DROWcls is created for each refresh.
                    var draw = new DROWcls();
                    draw.Render2d();
                    if (!enhancedIncremental)
                        draw.Render3d();
                    draw.Renderelev();
                    mf.MakeTempFiles(!enhancedIncremental);
                    try { mf.DocumentView_RefreshPlanOverlay(); } catch { }
                }
            }
            catch { }

            try
            {
                MIBEZO.Classes.ViewHosting.DocumentViewService.RefreshAfterModelChange();
            }
            catch { }

            if (!enhancedIncremental)
            {
                try { RenderForm.RefreshAllOpenAfterModelChange(); }
                catch { }
            }
        }
    }
}
