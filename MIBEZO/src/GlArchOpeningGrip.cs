/*
 * Lets the user slide one selected door, window or void along its host wall by dragging a round
 * grip drawn at the opening's centre. UpdateHover tests the cursor against the grip's projected
 * screen position. A first left click on the grip copies the opening's data into the static fields
 * and starts editing. TryUpdatePreview then turns each cursor position into a clamped offset along
 * the wall, and a second left click commits it and rebuilds and refreshes the views. All methods
 * share this static state, so only one opening can be grip-edited at a time, and starting here
 * cancels any active wall-base grip edit.
 */
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Core.Model;
using Tao.OpenGl;
using System;
using System.Drawing;

namespace MIBEZO {

    /// <summary>
    /// Selected arch opening: draggable AMS grip along the host wall. The new offset is committed
    /// on the next left click.
    /// </summary>
    internal static class GlArchOpeningGrip {

        /// <summary>
        /// Click tolerance in pixels around the projected grip centre. It is larger than the drawn
        /// radius EndGripPx, so the click target is wider than the dot.
        /// </summary>
        private const float GripHitRadiusPx = 18f;
        /// <summary>
        /// Radius in pixels of the drawn grip dot.
        /// </summary>
        private const float EndGripPx = 4f;
        /// <summary>
        /// Number of segments used to approximate the grip circle.
        /// </summary>
        private const int CircleSegs = 16;

        /// <summary>
        /// While true, the fields below hold a copy of the grabbed opening taken on the first
        /// click; outside edit mode they are stale.
        /// </summary>
        private static bool _editing;
        private static bool _hover;
        /// <summary>
        /// Set when the grip is grabbed so the mouse-up of that same click is swallowed by
        /// TryConsumeActivatingMouseUp.
        /// </summary>
        private static bool _ignoreNextLeftUp;
        private static ArchOpeningSupport.ArchOpeningKind _kind;
        private static int _index;
        /// <summary>
        /// Store index of the host wall. Zero means no wall, and TryUpdatePreview bails out when it
        /// is zero or less.
        /// </summary>
        private static int _wall;
        /// <summary>
        /// Offset at grab time. TryCommit compares against it to skip unchanged commits, and Draw
        /// uses it for the outline at the old position.
        /// </summary>
        private static double _origOffset;
        /// <summary>
        /// Offset under the cursor; only TryCommit writes it into the model.
        /// </summary>
        private static double _previewOffset;
        private static double _width;
        private static double _height;
        private static double _sill;
        private static int _windowShape;
        private static double _archRise;
        private static double _archRadius;
        /// <summary>
        /// Dimension midpoint written by DrawSimpleOpeningPreview on each Draw while editing;
        /// TryGetLengthInputLayout positions the typed-length box from it.
        /// </summary>
        private static double _dimMidX;
        private static double _dimMidY;
        private static double _dimMidZ;

        /// <summary>True while dragging an AMS opening grip.</summary>
        public static bool IsEditing { get { return _editing; } }

        /// <summary>True when the cursor hovers the sole selected opening's grip.</summary>
        public static bool HoverGrip { get { return _hover && !_editing; } }

        /// <summary>True while grip edit is active for this sole-selected opening (hide selection wash).</summary>
        public static bool SuppressSelectionWash(bool isDoor, int index) {
            // Only maps to Door or Window, so a void selection can never match through this
            // overload.
            return SuppressSelectionWash(isDoor ? ArchOpeningSupport.ArchOpeningKind.Door
                : ArchOpeningSupport.ArchOpeningKind.Window, index);
        }

        /// <summary>True while grip edit is active for this sole-selected opening (hide selection wash).</summary>
        public static bool SuppressSelectionWash(ArchOpeningSupport.ArchOpeningKind kind, int index) {
            // Both the kind and the index must match the grabbed opening.
            return _editing && _kind == kind && _index == index;
        }

        /// <summary>Escape / exit grip edit without committing.</summary>
        public static void Cancel() {
            // Nothing to do when idle; this also keeps NotifyLengthUiEnd from being called without
            // a matching begin. The model is untouched because the preview lives only in these
            // fields.
            if (!_editing && !_hover)
                return;
            _editing = false;
            _hover = false;
            _ignoreNextLeftUp = false;
            _index = 0;
            _wall = 0;
            NotifyLengthUiEnd();
        }

        /// <summary>Escape handler: cancel an active grip edit. Returns true if it consumed the press.</summary>
        public static bool TryCancelEditing() {
            if (!_editing)
                return false;
            Cancel();
            return true;
        }

        /// <summary>Left mouse down — grab grip or commit.</summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH) {
            // While the placement tool is drawing, it owns left clicks.
            if (GlArchOpeningPlace.IsDrawMode)
                return false;
            // If openings can no longer be changed, an active edit is dropped and the click is
            // consumed.
            if (!ArchOpeningSupport.CanMutateOpenings()) {
                if (_editing) {
                    Cancel();
                    return true;
                }
                return false;
            }

            // Second click: the preview is refreshed from this exact click position before
            // committing, so the commit matches where the user clicked.
            if (_editing) {
                TryUpdatePreview(mouseX, mouseY, viewW, viewH);
                TryCommit();
                return true;
            }

            ArchOpeningSupport.ArchOpeningKind kind;
            int index;
            StructuralShellArchElement wall;
            double offset;
            double width;
            double height;
            double sill;
            int windowShape;
            double archRise;
            double archRadius;
            // Not yet editing: a grab needs exactly one selected opening on a usable wall.
            if (!TryGetSoleSelectedOpening(out kind, out index, out wall, out offset, out width, out height,
                    out sill, out windowShape, out archRise, out archRadius))
                return false;

            bool isDoor = kind == ArchOpeningSupport.ArchOpeningKind.Door;
            // The click must fall within GripHitRadiusPx of the grip's screen position.
            if (!TryHitGrip(wall, offset, isDoor, width, height, sill, mouseX, mouseY, viewW, viewH))
                return false;

            int wallIdx;
            // The host index is looked up again because TryGetSoleSelectedOpening returns the wall
            // object but not its index, and _wall needs the index.
            if (!TryHostWallIndex(kind, index, out wallIdx))
                return false;

            // Only one grip edit may run at a time.
            if (GlArchWallBaseGrip.IsEditing)
                GlArchWallBaseGrip.Cancel();

            _kind = kind;
            _index = index;
            _wall = wallIdx;
            _origOffset = offset;
            _previewOffset = offset;
            _width = width;
            _height = height;
            _sill = sill;
            _windowShape = windowShape;
            _archRise = archRise;
            _archRadius = archRadius;
            _editing = true;
            _hover = false;
            // Makes the mouse-up of this activating click a no-op, so a single click grabs and a
            // later click commits.
            _ignoreNextLeftUp = true;
            NotifyLengthUiBegin(offset);
            return true;
        }

        /// <summary>Swallow the triggering mouse-up after activating grip edit (single-click).</summary>
        public static bool TryConsumeActivatingMouseUp() {
            // One-shot: the flag is cleared by the first mouse-up that reads it.
            if (!_ignoreNextLeftUp)
                return false;
            _ignoreNextLeftUp = false;
            return true;
        }

        /// <summary>Update hover + pointer. True if redraw needed.</summary>
        public static bool UpdateHover(int mouseX, int mouseY, int viewW, int viewH) {
            // Hover is not tracked while dragging, placing or editing a wall base; returning false
            // means no repaint is needed.
            if (_editing || GlArchOpeningPlace.IsDrawMode || GlArchWallBaseGrip.IsEditing)
                return false;
            // The return value reports a change, for example false to true when the cursor enters
            // the grip radius.
            bool prev = _hover;
            _hover = false;
            // Returning the old value makes a grip that was lit repaint as unlit.
            if (!ArchOpeningSupport.CanMutateOpenings())
                return prev;
            ArchOpeningSupport.ArchOpeningKind kind;
            int index;
            StructuralShellArchElement wall;
            double offset;
            double width;
            double height;
            double sill;
            if (!TryGetSoleSelectedOpening(out kind, out index, out wall, out offset, out width, out height,
                    out sill, out _, out _, out _))
                return prev;
            bool isDoor = kind == ArchOpeningSupport.ArchOpeningKind.Door;
            _hover = TryHitGrip(wall, offset, isDoor, width, height, sill, mouseX, mouseY, viewW, viewH);
            return prev != _hover;
        }

        /// <summary>Project cursor onto host wall; clamp opening on the slab. Preview only.</summary>
        public static bool TryUpdatePreview(int mouseX, int mouseY, int viewW, int viewH) {
            // _wall is zero after Cancel, so stale calls do nothing.
            if (!_editing || _wall <= 0)
                return false;
            StructuralShellArchElement wall;
            if (!ShellArchStoreAccess.TryGetShellArch(_wall, out wall) || wall == null)
                return false;

            // This value is replaced by the block below. The ray is hit against the plane at the
            // opening's mid-height, for example wall z 0 to 3, window sill 0.9, height 1.2 gives
            // base 0.9, top 2.1, zRef 1.5.
            double zRef = wall.PointZReal[1];
            {
                double wallZb, wallZt;
                WallZExtents(wall, out wallZb, out wallZt);
                double openingBase = wallZb +
                    (_kind == ArchOpeningSupport.ArchOpeningKind.Door ? 0.0 : Math.Max(0.0, _sill));
                // Height has a floor of 0.05, and the top is capped at the wall top.
                double openingTop = Math.Min(wallZt, openingBase + Math.Max(0.05, _height));
                zRef = 0.5 * (openingBase + openingTop);
            }
            double hitX, hitY;
            // When the ray misses the plane, the previous preview is kept but true is still
            // returned.
            if (!GlPick.TryRayHitDraderexZPlane(mouseX, mouseY, viewW, viewH, zRef, out hitX, out hitY))
                return true;

            // Order matters: project onto the wall, snap, let a typed value override both, then
            // clamp last so even a typed value stays within the wall.
            double projected = ArchOpeningSupport.ProjectOffsetOnWall(_wall, hitX, hitY);
            GlArchOpeningPlace.TrySnapOffsetOnWall(_wall, mouseX, mouseY, ref projected);
            ApplyTypedOffsetIfAny(ref projected);
            _previewOffset = ArchOpeningSupport.ClampPlaceOffset(wall, _width, projected);
            return true;
        }

        /// <summary>
        /// Applies typed input without mouse movement. It returns true only if the preview moved by
        /// more than 1e-6, so the caller can skip a redraw. If the wall lookup fails, the typed
        /// value is left unclamped.
        /// </summary>
        public static bool TryApplyTypedOffsetNow() {
            if (!_editing)
                return false;
            double prev = _previewOffset;
            ApplyTypedOffsetIfAny(ref _previewOffset);
            StructuralShellArchElement wall;
            if (ShellArchStoreAccess.TryGetShellArch(_wall, out wall) && wall != null)
                _previewOffset = ArchOpeningSupport.ClampPlaceOffset(wall, _width, _previewOffset);
            return Math.Abs(prev - _previewOffset) > 1e-6;
        }

        /// <summary>Commit the previewed offset, rebuild walls and repaint.</summary>
        public static bool TryCommit() {
            // Edit state is cleared before the model changes, so the edit has ended even if a
            // later step fails.
            if (!_editing)
                return false;

            int index = _index;
            ArchOpeningSupport.ArchOpeningKind kind = _kind;
            double newOffset = _previewOffset;
            double origOffset = _origOffset;
            _editing = false;
            _hover = false;
            _ignoreNextLeftUp = false;
            NotifyLengthUiEnd();

            // Permission is checked again because it may have changed since the grab; the click is
            // still consumed.
            if (!ArchOpeningSupport.CanMutateOpenings())
                return true;
            // An unchanged offset writes nothing and skips the rebuild.
            if (Math.Abs(newOffset - origOffset) < 1e-9)
                return true;
            // If the offset setter refuses, no rebuild or refresh happens.
            if (!ArchOpeningSupport.TrySetOpeningOffset(kind, index, newOffset))
                return true;

            // Wall surfaces are rebuilt first so the cut follows the new offset, then the cached
            // meshes are invalidated. Exceptions are swallowed so the refresh steps below still
            // run.
            try {
                AmsDraw.MakeAllSurfaceArchWalls();
                MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.Invalidate();
            } catch {
            }

            // Runs the 2D, 3D and elevation render passes and the temp-file and plan-overlay
            // refresh, only if the main form exists and is not disposed.
            try {
                MainForm m = MainForm.TryGetMainForm();
                if (m != null && !m.IsDisposed) {
                    DROWcls draw = new DROWcls();
                    draw.Render2d();
                    draw.Render3d();
                    draw.Renderelev();
                    m.MakeTempFiles(true);
                    try { m.DocumentView_RefreshPlanOverlay(); } catch { }
                }
            } catch {
            }

            try {
                MIBEZO.Classes.ViewHosting.DocumentViewService.RefreshAfterModelChange();
            } catch {
            }

            // This last refresh is outside any try, so an exception here reaches the caller.
            RenderForm.RefreshAllOpenAfterModelChange();
            return true;
        }

        // ── Draw ────────────────────────────────────────────────────────

        /// <summary>
        /// Opening preview and stored outline while editing; otherwise a round grip for the sole selected opening.
        /// </summary>
        public static void Draw() {
            // Nothing is drawn while placing openings, editing a wall base, or when openings
            // cannot be changed.
            if (GlArchOpeningPlace.IsDrawMode)
                return;
            if (GlArchWallBaseGrip.IsEditing)
                return;
            if (!ArchOpeningSupport.CanMutateOpenings())
                return;

            bool isDoor;
            int index;
            StructuralShellArchElement wall;
            double offset, width, height, sill;
            int windowShape = 0;
            double archRise = 0, archRadius = 0;

            // While editing, the grabbed copy and the preview offset are used; otherwise the
            // selection is read again on every frame.
            if (_editing) {
                isDoor = _kind == ArchOpeningSupport.ArchOpeningKind.Door;
                index = _index;
                offset = _previewOffset;
                width = _width;
                height = _height;
                sill = _sill;
                windowShape = _windowShape;
                archRise = _archRise;
                archRadius = _archRadius;
                if (!ShellArchStoreAccess.TryGetShellArch(_wall, out wall) || wall == null)
                    return;
            }
            else {
                ArchOpeningSupport.ArchOpeningKind kind;
                if (!TryGetSoleSelectedOpening(out kind, out index, out wall, out offset, out width,
                        out height, out sill, out windowShape, out archRise, out archRadius))
                    return;
                isDoor = kind == ArchOpeningSupport.ArchOpeningKind.Door;
            }

            // Draws the moved preview, which also yields the dimension midpoint, plus an outline
            // at the original offset in the edit outline colour; colour bytes are divided by 255
            // to get GL floats.
            if (_editing) {
                GlArchOpeningPlace.DrawSimpleOpeningPreview(wall, offset, isDoor, width, height, sill,
                    out _dimMidX, out _dimMidY, out _dimMidZ, windowShape, archRise, archRadius);

                System.Drawing.Color outline = MIBEZO.Classes.PlanView.PlanVisualStyle.ArchWallGripEditOutline;
                GlArchOpeningPlace.DrawOpeningStoredOutline(wall, _origOffset, isDoor, width, height,
                    sill, outline.R / 255f, outline.G / 255f, outline.B / 255f, windowShape, archRise,
                    archRadius);
            } else {
                // Idle grip; a hovered grip is drawn in the active colour.
                DrawGripHandle(wall, offset, isDoor, width, height, sill, _hover);
            }

        }

        /// <summary>Layout for HostAmsText while movement edit is active.</summary>
        public static bool TryGetLengthInputLayout(int viewW, int viewH, int boxW, int boxH,
            out int left, out int top, out double length) {
            // Outputs are zeroed so callers get defined values when the method returns false.
            left = top = 0;
            length = 0.0;
            if (!_editing)
                return false;
            // The length shown is the preview offset along the wall; the box is anchored to the
            // midpoint from the last Draw.
            length = _previewOffset;
            return GlArchOpeningPlace.TryLayoutOffsetCell(_dimMidX, _dimMidY, _dimMidZ, viewW, viewH,
                boxW, boxH, out left, out top);
        }

        // ── Selection + geometry ─────────────────────────────────────────

        private static bool TryGetSoleSelectedOpening(out ArchOpeningSupport.ArchOpeningKind kind,
            out int index, out StructuralShellArchElement wall,
            out double offset, out double width, out double height, out double sill,
            out int windowShape, out double archRise, out double archRadius) {
            kind = ArchOpeningSupport.ArchOpeningKind.Door;
            index = 0;
            wall = null;
            offset = width = height = sill = 0.0;
            windowShape = 0;
            archRise = 0.0;
            archRadius = 0.0;
            // Indices below 1 are treated as invalid.
            if (!ArchOpeningSupport.TryGetSingleSelectedOpening(out kind, out index) || index < 1)
                return false;

            int wallIdx;
            if (!TryHostWallIndex(kind, index, out wallIdx))
                return false;
            if (!ShellArchStoreAccess.TryGetShellArch(wallIdx, out wall) || wall == null)
                return false;
            // Only walls whose Visible equals 0 and that have at least two points get a grip,
            // because the geometry uses points 1 and 2.
            if (wall.Visible != 0 || wall.PointNumbers < 2)
                return false;
            if (!TryGetInstanceSize(kind, index, out width, out height, out sill, out offset,
                    out windowShape, out archRise, out archRadius))
                return false;

            return true;
        }

        /// <summary>
        /// Door and Void are checked explicitly; any other kind is looked up as a window. The
        /// result is false when the host index is zero or less.
        /// </summary>
        private static bool TryHostWallIndex(ArchOpeningSupport.ArchOpeningKind kind, int index, out int wallIndex) {
            wallIndex = 0;
            if (kind == ArchOpeningSupport.ArchOpeningKind.Door) {
                StructuralShellArchDoor d;
                if (!ArchOpeningStoreAccess.TryGetDoor(index, out d) || d == null)
                    return false;
                wallIndex = d.ShellArchIndex;
                return wallIndex > 0;
            }
            if (kind == ArchOpeningSupport.ArchOpeningKind.Void) {
                StructuralShellArchOpening o;
                if (!ArchOpeningStoreAccess.TryGetOpening(index, out o) || o == null)
                    return false;
                wallIndex = o.ShellArchIndex;
                return wallIndex > 0;
            }
            StructuralShellArchWindow w;
            if (!ArchOpeningStoreAccess.TryGetWindow(index, out w) || w == null)
                return false;
            wallIndex = w.ShellArchIndex;
            return wallIndex > 0;
        }

        private static bool TryGetInstanceSize(ArchOpeningSupport.ArchOpeningKind kind, int index,
            out double width, out double height, out double sill, out double offset,
            out int windowShape, out double archRise, out double archRadius) {
            offset = sill = height = width = 0.0;
            windowShape = 0;
            archRise = 0.0;
            archRadius = 0.0;
            // Doors fall back to 0.9 by 2.1 when type sizes are not positive, and their sill is
            // fixed at 0.
            if (kind == ArchOpeningSupport.ArchOpeningKind.Door) {
                StructuralShellArchDoor d;
                if (!ArchOpeningStoreAccess.TryGetDoor(index, out d) || d == null)
                    return false;
                StructuralArchDoorType dt;
                if (!ArchOpeningStoreAccess.TryGetDoorType(d.DoorTypeIndex, out dt) || dt == null)
                    return false;
                width = dt.Width > 0 ? dt.Width : 0.9;
                height = dt.Height > 0 ? dt.Height : 2.1;
                sill = 0.0;
                offset = d.OffsetAlong;
                return true;
            }
            // Voids fall back to 1.0 by 1.2; the sill comes from the instance, then the type, then
            // 0.9.
            if (kind == ArchOpeningSupport.ArchOpeningKind.Void) {
                StructuralShellArchOpening o;
                if (!ArchOpeningStoreAccess.TryGetOpening(index, out o) || o == null)
                    return false;
                StructuralArchOpeningType ot;
                if (!ArchOpeningStoreAccess.TryGetOpeningType(o.OpeningTypeIndex, out ot) || ot == null)
                    return false;
                width = ot.Width > 0 ? ot.Width : 1.0;
                height = ot.Height > 0 ? ot.Height : 1.2;
                sill = o.SillHeight > 0 ? o.SillHeight : (ot.SillHeight > 0 ? ot.SillHeight : 0.9);
                offset = o.OffsetAlong;
                return true;
            }
            StructuralShellArchWindow win;
            if (!ArchOpeningStoreAccess.TryGetWindow(index, out win) || win == null)
                return false;
            StructuralArchWindowType wt;
            if (!ArchOpeningStoreAccess.TryGetWindowType(win.WindowTypeIndex, out wt) || wt == null)
                return false;
            // The window cut size comes from the type sketch. Only shape 2 gets an arch rise and a
            // derived radius; other shapes keep zeros.
            ArchWindowTypeSketch.GetCutSize(wt, out width, out height);
            sill = win.SillHeight > 0 ? win.SillHeight : (wt.SillHeight > 0 ? wt.SillHeight : 0.9);
            offset = win.OffsetAlong;
            windowShape = wt.Shape;
            if (windowShape == 2) {
                archRise = wt.ArchRise;
                archRadius = ArchWindowTypeSketch.DerivedArchRadius(width, archRise, wt.ArchRadius);
            }
            return true;
        }

        /// <summary>
        /// Walks from point 1 toward point 2 (the arrays are 1-based) with the offset clamped to
        /// the wall length. For example, a wall from (0,0) to (4,0) with offset 5 gives (4,0).
        /// </summary>
        private static bool TryOpeningCenter(StructuralShellArchElement wall, double offset, bool isDoor,
            double width, double height, double sill,
            out double amsX, out double amsY, out double amsZ) {
            amsX = amsY = amsZ = 0.0;
            double wallLen = ArchOpeningSupport.WallLength(wall);
            if (wallLen < 1e-9)
                return false;
            double ux = (wall.PointXReal[2] - wall.PointXReal[1]) / wallLen;
            double uy = (wall.PointYReal[2] - wall.PointYReal[1]) / wallLen;
            double along = Math.Max(0.0, Math.Min(wallLen, offset));
            amsX = wall.PointXReal[1] + ux * along;
            amsY = wall.PointYReal[1] + uy * along;

            {
                double wallZb, wallZt;
                WallZExtents(wall, out wallZb, out wallZt);
                double openingBase = wallZb + (isDoor ? 0.0 : Math.Max(0.0, sill));
                double openingTop = Math.Min(wallZt, openingBase + Math.Max(0.05, height));
                amsZ = 0.5 * (openingBase + openingTop);
            }
            return true;
        }

        /// <summary>
        /// Compares squared distances. For example, grip (100,100) and mouse (110,112) give
        /// 100+144=244, which is within 324 (18 squared), so it is a hit.
        /// </summary>
        private static bool TryHitGrip(StructuralShellArchElement wall, double offset, bool isDoor,
            double width, double height, double sill,
            int mouseX, int mouseY, int viewW, int viewH) {
            double ax, ay, az;
            if (!TryOpeningCenter(wall, offset, isDoor, width, height, sill, out ax, out ay, out az))
                return false;

            float gx, gy;
            if (!GlPick.TryProjectDraderexToClient(ax, ay, az, out gx, out gy))
                return false;

            float dx = gx - mouseX;
            float dy = gy - mouseY;
            return dx * dx + dy * dy <= GripHitRadiusPx * GripHitRadiusPx;
        }

        /// <summary>
        /// Draws the grip dot in screen space at the projected opening centre.
        /// </summary>
        private static void DrawGripHandle(StructuralShellArchElement wall, double offset, bool isDoor,
            double width, double height, double sill, bool active) {
            double ax, ay, az;
            if (!TryOpeningCenter(wall, offset, isDoor, width, height, sill, out ax, out ay, out az))
                return;

            float gx, gy;
            if (!GlPick.TryProjectDraderexToClient(ax, ay, az, out gx, out gy))
                return;

            float vpW, vpH;
            if (!TryBeginScreenOverlay(out vpW, out vpH))
                return;

            try {
                // Grips more than 8 pixels outside the viewport are skipped; finally still ends
                // the overlay.
                if (gx < -8f || gy < -8f || gx > vpW + 8f || gy > vpH + 8f)
                    return;
                DrawEndGripScreen(gx, gy, EndGripPx, active);
            } finally {
                EndScreenOverlay();
            }
        }

        /// <summary>
        /// Sets up a pixel-space overlay with the origin at the top left, since bottom is vpH and
        /// top is 0, matching client mouse coordinates. It must be paired with EndScreenOverlay.
        /// </summary>
        private static bool TryBeginScreenOverlay(out float vpW, out float vpH) {
            vpW = vpH = 0f;
            int[] vp = new int[4];
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);
            vpW = vp[2];
            vpH = vp[3];
            if (vpW < 2f || vpH < 2f)
                return false;

            Gl.glPushAttrib(Gl.GL_HINT_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_TRANSFORM_BIT
                | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glOrtho(0.0, vpW, vpH, 0.0, -1.0, 1.0);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            // Depth testing and depth writes are off so the grip draws over the scene without
            // affecting later depth tests.
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            return true;
        }

        /// <summary>
        /// Pops modelview (the current mode) first, then projection, leaving modelview current, and
        /// finally restores the pushed attributes.
        /// </summary>
        private static void EndScreenOverlay() {
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glPopAttrib();
        }

        private static void DrawEndGripScreen(float sx, float sy, float r, bool active) {
            // Snaps the centre to a pixel centre so the dot does not shimmer between frames.
            sx = (float)Math.Floor(sx) + 0.5f;
            sy = (float)Math.Floor(sy) + 0.5f;

            if (active)
                Gl.glColor4f(1f, 0.82f, 0.12f, 0.98f);
            else
                Gl.glColor4f(0.3f, 0.88f, 1f, 0.95f);
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            Gl.glVertex2f(sx, sy);
            // The fan uses CircleSegs+1 rim vertices so the last repeats the first and closes the
            // disc.
            for (int s = 0; s <= CircleSegs; s++) {
                double a = 2.0 * Math.PI * s / CircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(a), sy + r * (float)Math.Sin(a));
            }
            Gl.glEnd();

            Gl.glLineWidth(1.2f);
            Gl.glColor4f(0.05f, 0.08f, 0.12f, 0.85f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            // A line loop closes by itself, so only CircleSegs vertices are needed for the dark
            // rim.
            for (int s = 0; s < CircleSegs; s++) {
                double a = 2.0 * Math.PI * s / CircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(a), sy + r * (float)Math.Sin(a));
            }
            Gl.glEnd();
            Gl.glLineWidth(1f);
        }

        private static void WallZExtents(StructuralShellArchElement wall, out double zBase, out double zTop) {
            // Min and max z over points 1 to PointNumbers, starting from the lower of the first
            // two points.
            zBase = Math.Min(wall.PointZReal[1], wall.PointZReal[2]);
            zTop = zBase;
            for (int p = 1; p <= wall.PointNumbers; p++) {
                if (wall.PointZReal[p] < zBase) zBase = wall.PointZReal[p];
                if (wall.PointZReal[p] > zTop) zTop = wall.PointZReal[p];
            }
        }

        /// <summary>
        /// A value typed in the main form's offset field overrides the projected offset; errors are
        /// ignored so dragging by mouse still works.
        /// </summary>
        private static void ApplyTypedOffsetIfAny(ref double offsetAlong) {
            try {
                MainForm m = MainForm.TryGetMainForm();
                double typed;
                if (m != null && !m.IsDisposed && m.TryGetGlOpeningPlaceTypedOffset(out typed))
                    offsetAlong = typed;
            } catch {
            }
        }

        /// <summary>
        /// Shows the length input UI with the starting offset; errors are ignored.
        /// </summary>
        private static void NotifyLengthUiBegin(double initial) {
            try {
                MainForm m = MainForm.TryGetMainForm();
                if (m != null && !m.IsDisposed)
                    m.BeginGlArchWallGripLengthUi(initial);
            } catch {
            }
        }

        /// <summary>
        /// Hides the length input UI; errors are ignored.
        /// </summary>
        private static void NotifyLengthUiEnd() {
            try {
                MainForm m = MainForm.TryGetMainForm();
                if (m != null && !m.IsDisposed)
                    m.EndGlArchOpeningPlaceLengthUi();
            } catch {
            }
        }
    }
}
