/*
 * Lets the user move either end of one selected arch wall's axis in the 3D view, and shows a live
 * rubber-band with object snaps while a new wall segment or a roof footprint is picked on a
 * horizontal working plane. Mouse input runs from TryHandleLeftClick, UpdateHover or
 * TryUpdatePreview into a ray cast onto the working Z plane. It then passes through
 * RebuildSamePlaneAxisGuides and TrySnapToAxisGuides, an ortho lock and any typed length or angle,
 * and ends in _previewX/_previewY, which TryCommit writes back to the wall before recommitting and
 * redrawing. All state is static and shared by the grip edit, the draw-segment session and the
 * idle plane-guide session, so Begin/End calls must be paired and Cancel resets everything. Draw
 * reads that state each frame to paint guides, wall box previews, the dimension and angle overlay
 * and the snap marker, projecting with either the live GL matrices or the Camara model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Grip + preview for editing one selected arch wall's base (axis) by dragging either end,
    /// plus live rubber-band preview and OSNAP guides while a new wall segment is drawn in 3D.
    /// Snaps to same-plane wall axis ends, midpoints, nearest points, intersections and model joints;
    /// without a priority snap the point is locked orthogonally to the fixed end when close to X or Y.
    /// </summary>
    public static class GlArchWallBaseGrip
    {
        // ----------------------------------------------------------------- tuning (screen px)
        private const float GripHitRadiusPx = 18f;        // hover/click hit radius for an end
        private const float EndGripPx = 4f;               // drawn end grip radius
        /// <summary>
        /// These radii are squared before use (8 px becomes 64, 12 px becomes 144) and compared
        /// with squared pixel distances. Because the leave radius is larger than the capture
        /// radius, a held target does not flicker on and off at the capture edge.
        /// </summary>
        private const float SnapHitRadiusPx = 8f;         // capture radius toward an OSNAP target
        private const float SnapLeaveRadiusPx = 12f;      // keep locked target until cursor exceeds this
        private const float EndGlyphPx = 4.5f;            // end-of-line OSNAP marker half size
        private const float MidGlyphPx = 4.5f;            // midpoint marker half size
        /// <summary>
        /// Shared threshold: a commit shorter than this leaves the wall unchanged, and guides,
        /// outline boxes and the length/angle overlay shorter than this are skipped.
        /// </summary>
        private const float MinWallLen = 0.01f;           // m, below which a wall counts as a gizmo/noise
        /// <summary>AMS distance tolerance for clipping / exact-extent matching on an axis (m).</summary>
        private const float AxisExtentTol = 1f;
        /// <summary>Stipple repeat for wall / drawn-segment axis strokes.</summary>
        private const int AxisStippleFactor = 1;
        /// <summary>Stipple pattern: alternating four-pixel dashes and gaps.</summary>
        private const short AxisStipplePattern = unchecked((short)0xF0F0);
        /// <summary>Wall / drawn-segment axis and rubber-band width.</summary>
        private const float AxisLineWidth = 1.6f;
        /// <summary>Same plane: axis endpoint <c>Z</c> vs working plane (m).</summary>
        private const double SamePlaneTol = 0.002;
        // Ortho angle tolerance: +/-1 deg around the fixed end, 1.5 deg to leave a held lock.
        private const double OrthoAngleTolDeg = 1.0;
        private const double OrthoAngleLeaveDeg = 1.5;
        private const double OrthoAxisTol = 0.01;         // AMS world units
        /// <summary>
        /// Slice count for the end-grip disc and its outline ring in DrawEndGripScreen.
        /// </summary>
        private const int CircleSegs = 20;
        private const int SnapNone = 0;
        private const int SnapEnd = 1;        // a wall axis end
        private const int SnapMid = 2;        // a wall axis midpoint
        private const int SnapNear = 3;       // projection onto a wall axis (NEA)
        private const int SnapInt = 4;        // intersection (axis x axis, or with another line)
        private const int SnapOrtho = 5;      // origin-relative X/Y lock
        private const int SnapJoint = 6;      // exact joint (3D model point)
        /// <summary>Snap line source kinds (grip build).</summary>
        private const int LineKindAxis = 0;
        private const int LineKindEdge = 1;
        private const int LineKindOther = 2;
        /// <summary>Ortho lock states.</summary>
        private const int OrthoNone = 0;
        private const int OrthoAlongX = 1;
        private const int OrthoAlongY = 2;

        // ------------------------------------------------------------- snap targets (same plane)

        private struct AxisGuide
        {
            /// <summary>
            /// Store index of the wall the axis came from. One wall can contribute two guides, one
            /// for points 1-2 and one for points 4-3, and both carry the same index.
            /// </summary>
            public int WallIndex;
            public double X1, Y1, Z1, X2, Y2, Z2;
        }

        /// <summary>
        /// Rebuilt from the wall store on every preview, snap and draw call. A guide's list
        /// position is kept as _stickGuide and bestGuide, so it only stays meaningful while
        /// rebuilds walk the walls in the same order.
        /// </summary>
        private static readonly List<AxisGuide> _axisGuides = new List<AxisGuide>(128);

        /// <summary>
        /// Plan-only segment used for intersection snaps. The list holds every axis guide
        /// (LineKindAxis, Tag = wall index) plus frames, grid lines and graphic lines
        /// (LineKindOther, Tag 0); these carry no Z, so their intersections are placed on _baseZ.
        /// </summary>
        private struct SnapLine
        {
            public int Tag;          // wall index, or 0
            public int Kind;         // grip line kind
            public double X1, Y1, X2, Y2;
        }

        private static readonly List<SnapLine> _snapLines = new List<SnapLine>(256);
        /// <summary>
        /// Only read when the held snap is SnapNear, where it lets the held point slide along that
        /// guide. It is bounds-checked before use because the list may have been rebuilt shorter
        /// since it was stored.
        /// </summary>
        private static int _stickGuide = -1;     // sticky guide index for NEA

        // ------------------------------------------------------------- session state

        private static int _wall;              // wall index being edited, 0 = idle
        private static int _dragEnd;           // 1..2: the end following the cursor; fixed end is the other
        /// <summary>
        /// Set by TryHandleLeftClick and cleared by TryCommit or Cancel. While it is set, the wall
        /// shows Selected 2 and hover updates are suppressed.
        /// </summary>
        private static bool _editing;
        private static int _hoverEnd;          // 1..2, or 0
        /// <summary>
        /// Last accepted end point in AMS plan coordinates. It is kept when the ray misses the
        /// plane, and it is the value TryCommit writes to the wall.
        /// </summary>
        private static double _previewX, _previewY;
        /// <summary>Working base Z for wall axis-end drag (AMS Z).</summary>
        private static double _baseZ;
        /// <summary>
        /// One-shot flag set when a grip is armed, so the mouse-up of that same click does not act
        /// as the second, committing click. Cleared by TryConsumeActivatingMouseUp, TryCommit and
        /// Cancel.
        /// </summary>
        private static bool _ignoreNextLeftUp;

        // End-drag / draw OSNAP state.
        private static bool _snapActive;
        /// <summary>
        /// Describes the snap accepted on the current update only. TrySnapToAxisGuides resets it on
        /// entry, and the draw code reads it to place the marker and to colour the snapped wall's
        /// guides.
        /// </summary>
        private static double _snapX, _snapY, _snapZ;
        private static int _snapKind;
        private static int _snapWall;
        /// <summary>Sticky snap memory: last accepted snap candidate.</summary>
        private static int _stickKind;
        private static int _stickWall;
        private static double _stickX, _stickY, _stickZ;
        /// <summary>Ortho state: 0 = none, 1 = along X (horizontal, pointed Y held), 2 = along Y (vertical, pointed X held).</summary>
        private static int _orthoAxis;
        /// <summary>
        /// Copied from the session's fixed end on every ApplyOrthoConstraint call; DrawOrthoGuide
        /// anchors its line here.
        /// </summary>
        private static double _orthoOx, _orthoOy;    // pointed/fixed vertex captured at entry
        /// <summary>True when the last overlay projection used live GL matrices.</summary>
        private static bool _glProjLive;

        /// <summary>
        /// Returns the same value as IsDragging; both report the grip edit session, not the
        /// draw-segment session.
        /// </summary>
        public static bool IsEditing { get { return _editing; } }

        /// <summary>True while new-wall polyline draw is active.</summary>
        public static bool IsDrawSegmentActive { get { return _drawSegActive; } }

        /// <summary>True while wall / slab / roof plane guides are active in 3D.</summary>
        public static bool IsDrawPlaneGuidesActive { get { return _drawPlaneGuidesActive; } }

        /// <summary>
        /// True while roof footprint pick is active in 3D (subset of plane guides).
        /// </summary>
        public static bool IsRoofFootprintGuidesActive => _roofFootprintGuidesActive;

        /// <summary>Drawing a new segment or editing an existing wall &mdash; shares the same guide/OSNAP rules.</summary>
        private static bool IsSegmentSessionActive => _editing || _drawSegActive;

        /// <summary>Any wall segment draw/edit, or idle wall / slab / roof plane guides.</summary>
        private static bool IsAxisGuideSessionActive =>
            IsSegmentSessionActive || _drawPlaneGuidesActive;

        /// <summary>True while a grip edit is in progress.</summary>
        public static bool IsDragging { get { return _editing; } }

        /// <summary>1 or 2 when idle and the cursor hovers an end grip; otherwise 0.</summary>
        public static int HoverEnd { get { return _hoverEnd; } }

        // ----------------------------------------------------------------- draw segment OSNAP (same guides as grip edit)

        /// <summary>
        /// Start same-plane guides on the horizontal plane <paramref name="planeZ"/> (AMS Z).
        /// </summary>
        public static void BeginDrawPlaneGuides(double planeZ)
        {
            // The flag must be on before the rebuild, because RebuildSamePlaneAxisGuides leaves
            // both lists empty unless some guide session is active.
            _drawPlaneGuidesActive = true;
            // _baseZ is only replaced when no segment draw or wall edit owns it, so calling this
            // during such a session keeps that session's plane.
            if (!_drawSegActive && !_editing)
                _baseZ = planeZ;
            RebuildSamePlaneAxisGuides();
        }

        /// <summary>
        /// Start plane guides for a roof footprint pick on <paramref name="planeZ"/>
        /// (ends any active draw segment first).
        /// </summary>
        public static void BeginRoofFootprintGuides(double planeZ)
        {
            // A roof footprint pick never runs alongside a wall rubber-band; ending the segment
            // also closes its length input UI.
            EndDrawSegment();
            // The roof flag is set before BeginDrawPlaneGuides so the rebuild inside it already
            // sees roof mode, which decides whether walls at every height are offered.
            _roofFootprintGuidesActive = true;
            BeginDrawPlaneGuides(planeZ);
        }

        /// <summary>Pair with <see cref="BeginDrawPlaneGuides"/>, or <see cref="EndRoofFootprintGuides"/>.</summary>
        public static void EndDrawPlaneGuides()
        {
            // Cleared even when plane guides were already off, so EndRoofFootprintGuides always
            // leaves roof mode.
            _roofFootprintGuidesActive = false;
            if (!_drawPlaneGuidesActive) return;
            _drawPlaneGuidesActive = false;
            // Snap memory is kept while a segment draw or an edit is still running, because those
            // sessions use the same guides and stick state.
            if (!_drawSegActive && !_editing)
                ClearSnapState();
        }

        /// <summary>Historical name; same as <see cref="EndDrawPlaneGuides"/>.</summary>
        public static void EndRoofFootprintGuides() => EndDrawPlaneGuides();

        /// <summary>Refresh idle-pick plane guides when the active layer changes.</summary>
        public static void RefreshDrawPlaneGuides(double planeZ)
        {
            // A layer change while guides are off does nothing; otherwise the same _baseZ
            // ownership rule as BeginDrawPlaneGuides applies.
            if (!_drawPlaneGuidesActive) return;
            if (!_drawSegActive && !_editing)
                _baseZ = planeZ;
            RebuildSamePlaneAxisGuides();
        }

        /// <summary>
        /// Plan pick: ray vs planeZ, then axis guide snaps (no origin ortho).
        /// Returns false if the ray misses the plane (caller should keep last point).
        /// <paramref name="geomSnap"/> is true only for a snapped/intersected geometry point,
        /// not for the raw cursor projection.
        /// </summary>
        public static bool TryUpdateDrawPlaneSnap(
            int mouseX, int mouseY, int viewW, int viewH, double planeZ,
            out double amsX, out double amsY, out double amsZ, out bool geomSnap)
        {
            // Outputs are zeroed first so callers get defined values even on the early false
            // returns.
            amsX = amsY = amsZ = 0;
            geomSnap = false;
            // Runs during idle plane guides or a draw segment; a grip edit on its own does not
            // enable this path.
            if (!_drawPlaneGuidesActive && !_drawSegActive)
                return false;

            // During a draw segment the plane stays at the segment's base Z and the planeZ
            // argument is ignored.
            if (!_drawSegActive)
                _baseZ = planeZ;
            amsZ = _baseZ;

            // On a miss, the current snap and ortho state are dropped so no marker is drawn for a
            // stale target, but the stick memory is kept for the next hit.
            if (!TryRayHitBasePlane(mouseX, mouseY, viewW, viewH, _baseZ, out amsX, out amsY))
            {
                _snapActive = false;
                _snapKind = SnapNone;
                _orthoAxis = OrthoNone;
                return false;
            }

            RebuildSamePlaneAxisGuides();
            // Unlike TryUpdatePreview, there is no ortho or typed length step here; only guide
            // snaps move the point.
            TrySnapToAxisGuides(mouseX, mouseY, viewW, viewH, ref amsX, ref amsY);
            // The returned Z follows the snap target. In the pick-walls mode of
            // RebuildSamePlaneAxisGuides, guides at any height are offered, so amsZ can then
            // differ from the plane Z.
            geomSnap = _snapActive && _snapKind != SnapNone;
            if (geomSnap)
                amsZ = _snapZ;

            // Stored so the OSNAP overlay has a position to draw at.
            _previewX = amsX;
            _previewY = amsY;
            return true;
        }

        /// <summary>Latest wall-edge snap (while any guide session is active).</summary>
        public static bool TryGetActiveWallEdgeSnap(out double x, out double y, out double z, out int kind)
        {
            // The out values are always filled from the last snap, even when the method returns
            // false, so callers must check the return value.
            x = _snapX;
            y = _snapY;
            z = _snapZ;
            kind = _snapKind;
            return IsAxisGuideSessionActive && _snapActive && _snapKind != SnapNone;
        }

        // ------------------------------------------------------------- draw segment

        private static bool _drawSegActive;
        /// <summary>
        /// Anchored start of the rubber-band. TryGetSessionFixedEnd and TryGetLiveWorldEnds return
        /// it as the fixed end while _drawSegActive is set.
        /// </summary>
        private static double _drawFixedX, _drawFixedY;
        private static bool _drawPlaneGuidesActive;
        private static bool _roofFootprintGuidesActive;

        /// <summary>Start a live segment rubber-band (no wall record until commit).</summary>
        public static void BeginDrawSegment(double fixedX, double fixedY, double baseZ)
        {
            // Ending any previous segment first closes its length UI and clears its snap memory
            // before the new session's state is written.
            EndDrawSegment();
            // Plane guides are switched on together with the segment, so ending the segment later
            // leaves idle guides running until EndDrawPlaneGuides is called.
            _drawPlaneGuidesActive = true;
            _drawSegActive = true;
            _drawFixedX = fixedX;
            _drawFixedY = fixedY;
            _baseZ = baseZ;
            // The preview starts on the fixed point, so the first length reported to the length UI
            // is zero.
            _previewX = fixedX;
            _previewY = fixedY;
            ClearSnapState();
            RebuildSamePlaneAxisGuides();
            // Called last because it reads the live ends through TryGetLiveWorldEnds, which needs
            // _drawSegActive and the fixed point already set.
            NotifyLengthUiBegin();
        }

        public static void EndDrawSegment()
        {
            // Does nothing when no segment is active, which BeginDrawSegment and
            // BeginRoofFootprintGuides rely on when they call it first.
            if (!_drawSegActive) return;
            _drawSegActive = false;
            ClearSnapState();
            NotifyLengthUiEnd();
            // Remaining idle guides are rebuilt at once, because dropping the segment can switch
            // RebuildSamePlaneAxisGuides into pick-walls mode, which offers walls at any height.
            if (_drawPlaneGuidesActive)
                RebuildSamePlaneAxisGuides();
        }

        /// <summary>Live V-end during <see cref="BeginDrawSegment"/>.</summary>
        public static bool TryGetDrawSegmentEnd(out double x, out double y, out double z)
        {
            // The preview is returned even when no segment is active; only the return value tells
            // whether it belongs to a live segment.
            x = _previewX;
            y = _previewY;
            z = _baseZ;
            return _drawSegActive;
        }

        public static void Cancel()
        {
            // Ends the guide and segment sessions, then the grip edit. TryCommit is never called
            // here, so the wall keeps its last committed points.
            EndDrawPlaneGuides();
            EndDrawSegment();
            // Only the amber edit tint (Selected 2) is turned back into a plain selection; any
            // other selection value is left alone.
            if (_wall > 0
                && ShellArchStoreAccess.TryGetShellArch(_wall, out var w)
                && w != null
                && w.Selected == 2)
                w.Selected = 1;
            _wall = 0;
            _dragEnd = 0;
            _editing = false;
            _hoverEnd = 0;
            _ignoreNextLeftUp = false;
            ClearSnapState();
            NotifyLengthUiEnd();
        }

        /// <summary>
        /// Clears both guide lists and the stick memory. The next rebuild refills the lists, but
        /// any held snap target is forgotten.
        /// </summary>
        private static void ClearSnapState()
        {
            _axisGuides.Clear();
            _snapLines.Clear();
            _snapActive = false;
            _snapKind = SnapNone;
            _snapWall = 0;
            _stickKind = SnapNone;
            _stickWall = 0;
            _stickGuide = -1;
            _orthoAxis = OrthoNone;
        }

        /// <summary>
        /// Esc while editing: drop the in-flight drag before AMS clears the whole selection.
        /// The wall record keeps its last committed base; restore Selected to full (1).
        /// </summary>
        public static bool TryCancelEditing()
        {
            // Returns false when no edit is active, so the caller can run its own Esc handling.
            if (!_editing) return false;
            Cancel();
            return true;
        }

        /// <summary>
        /// Single-click grip hit test (left mouse-down): idle + sole selected wall + cursor over an end
        /// -&gt; begin dragging that end. Returns true if the pick was consumed.
        /// </summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            // When architectural edits are locked, a click during an edit ends the session and is
            // consumed, while an idle click is passed on.
            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
            {
                if (_editing)
                {
                    // The edit session must not survive a lock — drop it; the pick itself
                    // is just deselection from here.
                    Cancel();
                    return true;
                }
                return false;
            }

            // While editing, this click is the second click of hover-click-move-click: the preview
            // is refreshed at the click position and then committed.
            if (_editing)
            {
                // Safety net: finish first, then let AMS treat this as a normal click.
                TryUpdatePreview(mouseX, mouseY, viewW, viewH);
                TryCommit();
                return true;
            }

            // An opening grip edit in progress takes precedence, so the two grips never edit at
            // the same time.
            if (GlArchOpeningGrip.IsEditing)
                return false;

            // Arming needs exactly one selected visible wall, nothing else selected, and the
            // cursor within GripHitRadiusPx of end 1 or end 2.
            if (!TryGetSoleSelectedWall(out int wallIdx, out StructuralShellArchElement wall)) return false;
            if (!TryHitEnd(wall, mouseX, mouseY, viewW, viewH, out int end)) return false;

            _wall = wallIdx;
            _dragEnd = end;
            _editing = true;
            _hoverEnd = end;
            // The working plane is the Z of the grabbed end, so the dragged end keeps its own
            // height and guides are gathered at that level.
            _baseZ = wall.PointZReal[end];
            _previewX = wall.PointXReal[end];
            _previewY = wall.PointYReal[end];
            // The mouse-up of this arming click is then swallowed through
            // TryConsumeActivatingMouseUp.
            _ignoreNextLeftUp = true;
            wall.Selected = 2;                     // amber edit tint
            // Starts the length UI with the wall's current length, because the preview still
            // equals the grabbed end at this point.
            NotifyLengthUiBegin();

            return true;
        }

        /// <summary>
        /// Consume the first MouseUp after activating a grip.
        /// Returns true if this mouse-up should be swallowed.
        /// </summary>
        public static bool TryConsumeActivatingMouseUp()
        {
            // One-shot: only the first mouse-up after arming is swallowed.
            if (!_ignoreNextLeftUp) return false;
            _ignoreNextLeftUp = false;
            return true;
        }

        /// <summary>Hover highlight when idle; returns true if redraw is needed.</summary>
        public static bool UpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            // Hover is frozen during any session. The return value asks for a repaint only on
            // change; for example, leaving end 2 returns true once and false on later moves.
            if (_editing || _drawSegActive || _drawPlaneGuidesActive || GlArchOpeningGrip.IsEditing) return false;

            // When edits are locked, any hover highlight is removed, and a repaint is requested
            // only if a highlight was shown.
            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
            {
                int old0 = _hoverEnd;
                _hoverEnd = 0;
                return old0 != 0;
            }

            int oldHover = _hoverEnd;
            _hoverEnd = 0;

            if (!TryGetSoleSelectedWall(out _, out StructuralShellArchElement wall))
                return oldHover != 0;

            if (!TryHitEnd(wall, mouseX, mouseY, viewW, viewH, out int end))
                return oldHover != 0;

            _hoverEnd = end;
            return oldHover != _hoverEnd;
        }

        /// <summary>Update preview endpoint from screen during an active edit or draw segment.</summary>
        /// <returns>True while a segment session is active (repaint needed).</returns>
        public static bool TryUpdatePreview(int mouseX, int mouseY, int viewW, int viewH)
        {
            // The edit branch also requires a wall index, since an edit with _wall 0 has nothing
            // to preview.
            if (!IsSegmentSessionActive) return false;
            if (_editing && !(_wall > 0)) return false;

            // The ray is intersected with the session plane _baseZ. On a miss the preview stays
            // where it was, but the current snap and ortho state are dropped.
            if (!TryRayHitBasePlane(mouseX, mouseY, viewW, viewH, _baseZ, out double x, out double y))
            {
                _snapActive = false;
                _snapKind = SnapNone;
                _orthoAxis = OrthoNone;
                return true;               // keep last preview; still repaint
            }

            // Order matters: guides are rebuilt, then object snaps are tried, then ortho, then
            // typed length and angle, so typed values override everything before them.
            RebuildSamePlaneAxisGuides();
            TrySnapToAxisGuides(mouseX, mouseY, viewW, viewH, ref x, ref y);

            // Ortho applies only when no end, mid, intersection, NEA or joint snap was taken;
            // otherwise the lock is released so DrawOrthoGuide draws nothing.
            if (!HasPriorityObjectSnap())
            {
                ApplyOrthoConstraint(ref x, ref y);
            }
            else
            {
                _orthoAxis = OrthoNone;
            }

            // Without a fixed end, for example when the wall has vanished from the store, the
            // snapped point is not stored as the preview.
            if (!TryGetSessionFixedEnd(out double fx, out double fy))
                return true;

            // The main form may replace the point using a typed length and angle measured from the
            // fixed end.
            TryApplyTypedLengthAngle(fx, fy, ref x, ref y);

            _previewX = x;
            _previewY = y;
            return true;
        }

        private static bool HasPriorityObjectSnap()
        {
            // SnapOrtho is the only non-None kind that does not count here. TrySnapToAxisGuides
            // never sets it as _snapKind; only DrawOsnapOverlay uses it, as a marker kind.
            if (!_snapActive) return false;
            return _snapKind == SnapEnd
                || _snapKind == SnapMid
                || _snapKind == SnapInt
                || _snapKind == SnapNear
                || _snapKind == SnapJoint;
        }

        /// <summary>Drag update (mouse held while editing) &mdash; identical to preview.</summary>
        public static bool TryDrag(int mouseX, int mouseY, int viewW, int viewH)
        {
            return TryUpdatePreview(mouseX, mouseY, viewW, viewH);
        }

        /// <summary>
        /// Old direct-drag entry, kept for compatibility. The new workflow intentionally uses
        /// hover -&gt; click -&gt; move -&gt; click, so left mouse-down just arms the grip and
        /// MouseUp is consumed once.
        /// </summary>
        public static bool TryBeginDrag(int mouseX, int mouseY, int viewW, int viewH)
        {
            // True only when the click actually armed an edit; a click that committed or cancelled
            // an edit leaves _editing false and returns false.
            return TryHandleLeftClick(mouseX, mouseY, viewW, viewH) && _editing;
        }

        /// <summary>
        /// End the session: move the dragged end (and its mirrored point) to the preview point,
        /// commit the wall and refresh the views.
        /// Returns false when no edit session was active.
        /// </summary>
        public static bool TryCommit()
        {
            // Session state is copied to locals and cleared before any store access, so the
            // session ends even when the wall is missing, editing is locked or the recommit
            // throws.
            if (!_editing) return false;

            int wallIdx = _wall;
            int dragEnd = _dragEnd;
            double px = _previewX;
            double py = _previewY;

            _editing = false;
            _dragEnd = 0;
            _hoverEnd = 0;
            _wall = 0;
            _ignoreNextLeftUp = false;
            ClearSnapState();
            NotifyLengthUiEnd();

            // Editing is locked: the session is closed without changing the wall.
            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
                return true;

            // A wall removed in the meantime ends the session quietly with true.
            if (!ShellArchStoreAccess.TryGetShellArch(wallIdx, out StructuralShellArchElement wall)
                || wall == null)
                return true;

            // Example: dragging end 1 keeps end 2 fixed. A preview 5 mm from the fixed end is
            // below MinWallLen, so the wall is left unchanged and only reselected.
            int fixedEnd = dragEnd == 1 ? 2 : 1;
            double fx = wall.PointXReal[fixedEnd];
            double fy = wall.PointYReal[fixedEnd];

            double dx = Math.Sqrt((px - fx) * (px - fx) + (py - fy) * (py - fy));
            if (dx < MinWallLen)
            {
                wall.Selected = 1;
                return true;
            }

            // The mirrored face point paired with the dragged end (1 with 4, 2 with 3) moves to
            // the same plan point, but only when the wall has that many points; Z values are not
            // touched.
            int doubledEnd = dragEnd == 1 ? 4 : 3;
            wall.PointXReal[dragEnd] = px;
            wall.PointYReal[dragEnd] = py;
            if (wall.PointNumbers >= doubledEnd)
            {
                wall.PointXReal[doubledEnd] = px;
                wall.PointYReal[doubledEnd] = py;
            }

            wall.Selected = 1;
            ShellArchStoreAccess.MarkDirty();

            try
            {
                var archIds = new HashSet<int> { wallIdx };
                // When the recommit helper succeeds, only the temp files are refreshed. When it
                // returns false or throws, the fall-through below redraws the 2D, 3D and elevation
                // views itself and then refreshes the temp files.
                if (ArchOpeningSupport.CommitEditedArchWalls(archIds))
                {
                    try
                    {
                        MainForm mainForm = MainForm.TryGetMainForm();
                        if (mainForm != null && !mainForm.IsDisposed)
                            mainForm.MakeTempFiles(false);
                    }
                    catch { }
                    return true;
                }
            }
            catch { }

            try
            {
                MainForm mainForm = MainForm.TryGetMainForm();
                if (mainForm != null && !mainForm.IsDisposed)
                {
                    DROWcls drw = new DROWcls();
                    drw.Render2d();
                    drw.Render3d();
                    drw.Renderelev();
                    mainForm.MakeTempFiles(false);
                }
            }
            catch { }

            return true;
        }

        // ------------------------------------------------------------- overlay draw + OSNAP

        /// <summary>
        /// Draw the fixed end, the live base preview (idle or edit) and the
        /// projected end grips for the sole wall.
        /// </summary>
        public static void Draw()
        {
            // Draw chooses one of three modes: the rubber-band segment, idle plane guides, or the
            // selected wall's grip view (idle grips or edit previews).
            if (_drawSegActive)
            {
                DrawLiveDrawSegmentPreview();
                return;
            }

            // Idle guides only show when no grip edit is active; an edit draws its own guides
            // further down.
            if (_drawPlaneGuidesActive && !_editing)
            {
                DrawDrawPlaneGuidesOnly();
                return;
            }

            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
                return;
            // With no sole selection, drawing continues only for an edit in progress, which takes
            // its wall from _wall below.
            if (!TryGetSoleSelectedWall(out int wallIdx, out StructuralShellArchElement wall))
            {
                if (!_editing) return;
            }

            if (_editing)
            {
                if (!ShellArchStoreAccess.TryGetShellArch(_wall, out wall) || wall == null) return;
                wallIdx = _wall;
            }

            // Points 1 and 2 are the committed axis ends and their Z values are the base; the
            // dragged end is swapped for the preview below.
            double fx = wall.PointXReal[1];
            double fy = wall.PointYReal[1];
            double fz = wall.PointZReal[1];
            double hx = wall.PointXReal[2];
            double hy = wall.PointYReal[2];
            double hz = wall.PointZReal[2];
            // The mirrored second face is stored at points 4 (paired with 1) and 3 (paired with 2).
            double qz = wall.PointNumbers >= 4 ? wall.PointZReal[4] : fz;
            // qz and qy are the top Z values for ends 1 and 2. If the wall has fewer points, each
            // falls back to the base Z of its end, giving a flat box.
            double qy = wall.PointNumbers >= 3 ? wall.PointZReal[3] : hz;

            double probeX = fx;
            double probeY = fy;
            double probeZ = fz;
            double probeX2 = hx;
            double probeY2 = hy;
            double probeZ2 = hz;
            // Only the plan position of the dragged end follows the preview; its Z stays at the
            // wall's stored value.
            if (_editing && _dragEnd == 1)
            {
                probeX = _previewX;
                probeY = _previewY;
            }
            if (_editing && _dragEnd == 2)
            {
                probeX2 = _previewX;
                probeY2 = _previewY;
            }

            double probeQz = qz;
            double probeQy = qy;

            // Attributes are pushed so the blend, smoothing and lighting changes below do not leak
            // into the main scene draw.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_COLOR_BUFFER_BIT
                | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_POLYGON_BIT | Gl.GL_POINT_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_POINT_SMOOTH);

            if (_editing)
            {
                // Guides are rebuilt at draw time as well, so they match the store even when the
                // mouse has not moved since the last change.
                RebuildSamePlaneAxisGuides();
                DrawSamePlaneAxisGuides();
                // The ortho guide is hidden whenever an object snap holds priority, matching
                // TryUpdatePreview, which drops the lock in that case.
                if (!HasPriorityObjectSnap()) DrawOrthoGuide();

                // Half thickness defaults to 0.1 and never drops below 0.02; a failing section
                // lookup keeps the default.
                double half = 0.1;
                try { if (ArchWallStoreAccess.IsValidSection(wall.SectionIndex)) half = Math.Max(0.02, ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex)); } catch { }
                // First box: the wall at the preview position, drawn in a fixed blue.
                DrawWallOutlinePreview(probeX, probeY, probeZ, probeX2, probeY2, probeZ2,
                    probeQz, probeQy, half,
                    0.05f, 0.3f, 0.95f);

                DrawLiveWallAxisPreview(probeX, probeY, probeZ, probeX2, probeY2, probeZ2);
            }

            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);

            // Idle view: a plain cyan line between the two ends, in place of the edit previews.
            if (!_editing)
            {
                Gl.glLineWidth(1.5f);
                Gl.glColor4f(0.2f, 0.78f, 0.95f, 0.75f); // cyan baseline
                Gl.glBegin(Gl.GL_LINES);
                Gl.glVertex3f((float)probeX, (float)probeZ, -(float)probeY);
                Gl.glVertex3f((float)probeX2, (float)probeZ2, -(float)probeY2);
                Gl.glEnd();
                Gl.glLineWidth(1f);
            }

            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glPopAttrib();

            // Grips are drawn only while idle. The 8-pixel margin lets a grip lying just outside
            // the viewport edge still show in part.
            if (!_editing)
            {
                // Screen-space matches TryHitEnd (view-offset projector), not the stale GL matrices.
                bool p1 = GlPick.TryProjectDraderexToClient(probeX, probeY, probeZ, out float s1x, out float s1y);
                bool p2 = GlPick.TryProjectDraderexToClient(probeX2, probeY2, probeZ2, out float s2x, out float s2y);
                if ((p1 || p2) && TryBeginScreenOverlay(out float vpW, out float vpH))
                {
                    try
                    {
                        if (p1 && s1x >= -8f && s1y >= -8f && s1x <= vpW + 8f && s1y <= vpH + 8f)
                            DrawEndGripScreen(s1x, s1y, EndGripPx, _hoverEnd == 1);
                        if (p2 && s2x >= -8f && s2y >= -8f && s2x <= vpW + 8f && s2y <= vpH + 8f)
                            DrawEndGripScreen(s2x, s2y, EndGripPx, _hoverEnd == 2);
                    }
                    finally
                    {
                        EndScreenOverlay();
                    }
                }
            }

            // End-drag OSNAP + typed length + angle (screen projection).
            if (_editing)
            {
                try
                {
                    DrawLengthAngleOverlay();
                    DrawOsnapOverlay();

                    // Outline of the wall at its committed position (after OSNAP/text).
                    double half = 0.1;
                    try
                    {
                        if (ArchWallStoreAccess.IsValidSection(wall.SectionIndex))
                            half = Math.Max(0.02, ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex));
                    }
                    catch { }

                    // Second box uses the stored ends, that is, the wall as last committed, in the
                    // plan style's edit outline colour, so the old and new positions show
                    // together.
                    Color gripEditOutline = Classes.PlanView.PlanVisualStyle.ArchWallGripEditOutline;
                    DrawWallOutlinePreview(fx, fy, fz, hx, hy, hz,
                        qz, qy, half,
                        gripEditOutline.R / 255f,
                        gripEditOutline.G / 255f,
                        gripEditOutline.B / 255f);
                }
                finally
                {
                    // Texture and depth state are reset in finally because the overlays bind a
                    // texture and disable depth; an exception must not leave them that way for the
                    // next frame.
                    Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                    Gl.glDisable(Gl.GL_TEXTURE_2D);
                    Gl.glDepthMask(Gl.GL_TRUE);
                    Gl.glEnable(Gl.GL_DEPTH_TEST);
                }
            }
        }

        /// <summary>
        /// Selected-style 3D stroke box between two plan points.
        /// </summary>
        internal static void DrawWallOutlinePreview(
            double x1, double y1, double zBot1,
            double x2, double y2, double zBot2,
            double zTop1, double zTop2,
            double half,
            float cr, float cg, float cb)
        {
            // u is the unit axis direction and n its left-hand normal; the corners are offset by
            // half along n. Example: axis (0,0)-(4,0) with half 0.1 gives n = (0,1) and corners
            // (0,0.1), (0,-0.1), (4,0.1), (4,-0.1).
            double wdx = x2 - x1;
            double wdy = y2 - y1;
            double wlen = Math.Sqrt(wdx * wdx + wdy * wdy);
            // An axis this short has no defined direction, so nothing is drawn.
            if (wlen < MinWallLen) return;
            double ux = wdx / wlen;
            double uy = wdy / wlen;
            double nx = -uy;
            double ny = ux;

            double e1x1 = x1 + nx * half, e1y1 = y1 + ny * half;
            double e1x2 = x1 - nx * half, e1y2 = y1 - ny * half;
            double e2x1 = x2 + nx * half, e2y1 = y2 + ny * half;
            double e2x2 = x2 - nx * half, e2y2 = y2 - ny * half;

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_POINT_BIT
                | Gl.GL_POLYGON_BIT | Gl.GL_LIGHTING_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_TRANSFORM_BIT
                | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_HINT_BIT | Gl.GL_TEXTURE_BIT);
            // Both matrices are pushed and popped around the draw, so the caller's transforms come
            // back unchanged even if drawing throws.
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
                // Stipple is disabled and its pattern set to solid, so a later enable does not
                // inherit the dashed axis pattern.
                Gl.glLineStipple(1, unchecked(-1));
                Gl.glEnable(Gl.GL_LINE_SMOOTH);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glLineWidth(2f);
                Gl.glColor4f(cr, cg, cb, 1f);

                // Twelve box edges: four long edges at bottom and top, four verticals at the
                // corners, and two end caps each at bottom and top.
                Gl.glBegin(Gl.GL_LINES);
                Edge(e1x1, e1y1, zBot1, e2x1, e2y1, zBot2);
                Edge(e1x2, e1y2, zBot1, e2x2, e2y2, zBot2);
                Edge(e1x1, e1y1, zTop1, e2x1, e2y1, zTop2);
                Edge(e1x2, e1y2, zTop1, e2x2, e2y2, zTop2);
                Edge(e1x1, e1y1, zBot1, e1x1, e1y1, zTop1);
                Edge(e1x2, e1y2, zBot1, e1x2, e1y2, zTop1);
                Edge(e2x1, e2y1, zBot2, e2x1, e2y1, zTop2);
                Edge(e2x2, e2y2, zBot2, e2x2, e2y2, zTop2);
                Edge(e1x1, e1y1, zBot1, e1x2, e1y2, zBot1);
                Edge(e2x1, e2y1, zBot2, e2x2, e2y2, zBot2);
                Edge(e1x1, e1y1, zTop1, e1x2, e1y2, zTop1);
                Edge(e2x1, e2y1, zTop2, e2x2, e2y2, zTop2);
                Gl.glEnd();
            }
            finally
            {
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPopMatrix();
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPopMatrix();
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPopAttrib();
                // Depth state is forced back on after the attribute pop as well.
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }

        /// <summary>
        /// Reorders into GL space, giving plan X, then Z as height, then negated plan Y, the same
        /// mapping TryRayHitBasePlane uses.
        /// </summary>
        private static void Edge(double ax, double ay, double az, double bx, double by, double bz)
        {
            Gl.glVertex3f((float)ax, (float)az, -(float)ay);
            Gl.glVertex3f((float)bx, (float)bz, -(float)by);
        }

        /// <summary>
        /// Smoothing is turned off while dashing so the stipple reads crisply. ClearWallAxisStipple
        /// restores smoothing and width 1, so the two calls must bracket the dashed strokes.
        /// </summary>
        private static void ApplyWallAxisStipple()
        {
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(AxisStippleFactor, unchecked(AxisStipplePattern));
            Gl.glLineWidth(AxisLineWidth);
        }

        private static void ClearWallAxisStipple()
        {
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(1f);
        }

        private static void DrawLiveWallAxisPreview(
            double x1, double y1, double z1,
            double x2, double y2, double z2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            // Skips axes shorter than about 0.01 (a squared length under 1e-4).
            if (dx * dx + dy * dy < 1e-4f) return;

            try
            {
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glDisable(Gl.GL_CULL_FACE);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                ApplyWallAxisStipple();
                Gl.glColor4f(0.72f, 0.52f, 0.08f, 0.95f); // amber edit base

                Gl.glBegin(Gl.GL_LINES);
                Gl.glVertex3f((float)x1, (float)z1, -(float)y1);
                Gl.glVertex3f((float)x2, (float)z2, -(float)y2);
                Gl.glEnd();

                ClearWallAxisStipple();
            }
            finally
            {
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }

        /// <summary>Fixed segment V-end: rubber-band start or active edit fixed end.</summary>
        private static bool TryGetSessionFixedEnd(out double fx, out double fy)
        {
            // An active rubber-band takes priority over an edit. For an edit, the fixed end is the
            // wall's other stored end, read fresh from the store.
            if (_drawSegActive)
            {
                fx = _drawFixedX;
                fy = _drawFixedY;
                return true;
            }

            if (!_editing || !(_wall > 0))
            {
                fx = fy = 0;
                return false;
            }

            if (!ShellArchStoreAccess.TryGetShellArch(_wall, out StructuralShellArchElement wall) || wall == null)
            {
                fx = fy = 0;
                return false;
            }

            int fixedEnd = _dragEnd == 1 ? 2 : 1;
            fx = wall.PointXReal[fixedEnd];
            fy = wall.PointYReal[fixedEnd];
            return true;
        }

        /// <summary>Half thickness of the wall section selected for drawing.</summary>
        private static double GetDrawSegmentHalfThickness()
        {
            // Half of the section's AllThickness, with a floor of 0.02; 0.1 if the section to draw
            // is missing or the lookup throws.
            try
            {
                if (ArchWallStoreAccess.TryGetArchWall(ArchWallS.SelectedToDraw, out StructuralArchWallSection ws)
                    && ws != null)
                    return Math.Max(0.02, ws.AllThickness * 0.5);
            }
            catch { }
            return 0.1;
        }

        /// <summary>Top Z of the wall being drawn, as reported by the main form.</summary>
        private static void TryGetDrawSegmentTopZ(out double zTop)
        {
            // Starts at the base Z, so a missing main form or a failed call yields a zero-height,
            // flat box.
            zTop = _baseZ;
            try
            {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null && !mf.IsDisposed)
                    mf.TryGetGlArchWallDrawTopZ(_baseZ, out zTop);
            }
            catch { }
        }

        private static void DrawLiveDrawSegmentPreview()
        {
            // Both ends sit on _baseZ and share the same top Z, so the rubber-band box has a level
            // top and bottom.
            double fx = _drawFixedX, fy = _drawFixedY, fz = _baseZ;
            double vx = _previewX, vy = _previewY, vz = _baseZ;
            TryGetDrawSegmentTopZ(out double qz);

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_COLOR_BUFFER_BIT
                | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_POLYGON_BIT | Gl.GL_POINT_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_POINT_SMOOTH);
            // Guides are rebuilt before drawing so the snap colours match the current store.
            RebuildSamePlaneAxisGuides();
            DrawSamePlaneAxisGuides();
            if (!HasPriorityObjectSnap())
                DrawOrthoGuide();

            double half = GetDrawSegmentHalfThickness();
            DrawWallOutlinePreview(fx, fy, fz, vx, vy, vz, qz, qz, half,
                0.05f, 0.3f, 0.95f);

            DrawLiveWallAxisPreview(fx, fy, fz, vx, vy, vz);

            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glPopAttrib();

            // The length/angle overlay and the snap marker draw after the attributes are popped,
            // and each manages its own GL state.
            try
            {
                DrawLengthAngleOverlay();
                DrawOsnapOverlay();
            }
            finally
            {
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }

        /// <summary>
        /// Idle guide mode draws only the guides and the marker; there is no fixed end, so no ortho
        /// guide, box or dimension is drawn.
        /// </summary>
        private static void DrawDrawPlaneGuidesOnly()
        {
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_COLOR_BUFFER_BIT
                | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_POLYGON_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            RebuildSamePlaneAxisGuides();
            DrawSamePlaneAxisGuides();
            Gl.glPopAttrib();
            try
            {
                DrawOsnapOverlay();
            }
            finally
            {
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }

        /// <summary>
        /// Both lists are cleared first, so with no active session they stay empty and every snap
        /// search finds nothing.
        /// </summary>
        private static void RebuildSamePlaneAxisGuides()
        {
            _axisGuides.Clear();
            _snapLines.Clear();
            if (!IsAxisGuideSessionActive) return;

            // Pick-walls mode applies to idle guides without a segment or edit, except roof
            // picking while Myglobals.drowclick equals 1. In this mode walls at any height are
            // offered and non-wall lines are skipped.
            bool pickWalls = _drawPlaneGuidesActive && !_drawSegActive
                && !_editing
                && !(_roofFootprintGuidesActive && MIBEZO.Myglobals.drowclick == 1);

            for (int i = 1; i <= ShellArch.Number; i++)
            {
                // The edited wall is excluded so its own ends cannot capture the end being
                // dragged.
                if (_editing && i == _wall) continue;
                if (!ShellArchStoreAccess.TryGetShellArch(i, out StructuralShellArchElement w) || w == null)
                    continue;
                // Records with a nonzero Visible, and walls with fewer than two points, are
                // skipped.
                if (w.Visible != 0) continue;
                if (w.PointNumbers < 2) continue;

                // Outside pick-walls mode, both axis ends must lie within SamePlaneTol of _baseZ.
                // Example: with the plane at 3.000, ends at 3.001 and 2.999 qualify, but an end at
                // 3.003 does not.
                if (pickWalls
                    || (Math.Abs(w.PointZReal[1] - _baseZ) <= SamePlaneTol
                        && Math.Abs(w.PointZReal[2] - _baseZ) <= SamePlaneTol))
                {
                    AddAxisGuide(i,
                        w.PointXReal[1], w.PointYReal[1], w.PointZReal[1],
                        w.PointXReal[2], w.PointYReal[2], w.PointZReal[2]);
                }

                // The second face (points 4 to 3) is tested and added separately, so one wall can
                // give zero, one or two guides.
                if (w.PointNumbers < 4)
                    continue;

                if (pickWalls
                    || (Math.Abs(w.PointZReal[4] - _baseZ) <= SamePlaneTol
                        && Math.Abs(w.PointZReal[3] - _baseZ) <= SamePlaneTol))
                {
                    AddAxisGuide(i,
                        w.PointXReal[4], w.PointYReal[4], w.PointZReal[4],
                        w.PointXReal[3], w.PointYReal[3], w.PointZReal[3]);
                }
            }

            // Frames, grid lines and graphic lines are added only as intersection partners, never
            // as end, mid or NEA targets.
            if (!pickWalls)
                AddOtherSamePlaneSnapLines();
        }

        private static void AddAxisGuide(
            int wallIndex,
            double ax1, double ay1, double az1,
            double ax2, double ay2, double az2)
        {
            // Guides shorter than MinWallLen are dropped, and the snap line is added only for a
            // kept guide, so the two lists stay in step for axes.
            double len = Math.Sqrt((ax2 - ax1) * (ax2 - ax1) + (ay2 - ay1) * (ay2 - ay1));
            if (len < MinWallLen) return;

            _axisGuides.Add(new AxisGuide
            {
                WallIndex = wallIndex,
                X1 = ax1, Y1 = ay1, Z1 = az1,
                X2 = ax2, Y2 = ay2, Z2 = az2
            });
            AddSnapLine(wallIndex, LineKindAxis, ax1, ay1, ax2, ay2);
        }

        private static void AddSnapLine(int tag, int kind, double x1, double y1, double x2, double y2)
        {
            double sx = x2 - x1;
            double sy = y2 - y1;
            // Drops segments shorter than about 0.01 in plan.
            if (sx * sx + sy * sy < 1e-4f) return;
            _snapLines.Add(new SnapLine
            {
                Tag = tag,
                Kind = kind,
                X1 = x1,
                Y1 = y1,
                X2 = x2,
                Y2 = y2
            });
        }

        /// <summary>
        /// Non-wall plan lines on the working base-Z plane for grip/wall-draw snaps
        /// (frames, grid lines, graphic lines on visible layers).
        /// </summary>
        private static void AddOtherSamePlaneSnapLines()
        {
            try
            {
                // Frames count only when Myglobals.NotInVeiwBeam is 0; if reading it throws,
                // frames are still included.
                bool view3d = true;
                try { view3d = MIBEZO.Myglobals.NotInVeiwBeam == 0; }
                catch { }

                if (view3d)
                {
                    int nf = StructuralModelAnalysisBridge.GetFrameCount();
                    for (int i = 1; i <= nf; i++)
                    {
                        if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0) continue;

                        int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                        int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                        // Frames with a non-positive joint index are skipped, and both joints must
                        // lie on the plane.
                        if (j1 <= 0 || j2 <= 0) continue;

                        double z1 = StructuralModelAnalysisBridge.GetZ(j1);
                        double z2 = StructuralModelAnalysisBridge.GetZ(j2);
                        if (Math.Abs(z1 - _baseZ) > SamePlaneTol) continue;
                        if (Math.Abs(z2 - _baseZ) > SamePlaneTol) continue;

                        AddSnapLine(
                            0, LineKindOther,
                            StructuralModelAnalysisBridge.GetX(j1), StructuralModelAnalysisBridge.GetY(j1),
                            StructuralModelAnalysisBridge.GetX(j2), StructuralModelAnalysisBridge.GetY(j2));
                    }
                }
            }
            catch { }

            // Each source has its own try, so a failure in one still leaves the lines gathered
            // from the others.
            try
            {
                // Grid lines are counted as OnX + OnY + OnXY and use only plan X/Y with no Z
                // filter, so they act as plan-wide lines on any working plane.
                int nGrid = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
                for (int g = 1; g <= nGrid; g++)
                {
                    if (!GridStoreAccess.TryGetGridLine(g, out StructuralGridLine gl) || gl == null)
                        continue;
                    if (gl.Visible != 0) continue;
                    AddSnapLine(
                        0, LineKindOther,
                        gl.X1Real, gl.Y1Real,
                        gl.X2Real, gl.Y2Real);
                }
            }
            catch { }

            try
            {
                var graphicLines = StructuralModelStore.Instance.Model.GraphicLines;
                for (int gi = 1; gi <= graphicLines.Count; gi++)
                {
                    if (!graphicLines.TryGet(gi, out StructuralGraphicLine gl) || gl == null)
                        continue;
                    if (gl.Visible != 0) continue;
                    // Graphic lines marked as reinforcement lines, and those on a hidden layer
                    // numbered 1 or above, are left out; layer values below 1 are not checked.
                    if (gl.InReinforcementLine != 0) continue;
                    if (gl.InLayer >= 1 && !LayerObject.Visible[gl.InLayer]) continue;
                    if (Math.Abs(gl.Z1Real - _baseZ) > SamePlaneTol) continue;
                    if (Math.Abs(gl.Z2Real - _baseZ) > SamePlaneTol) continue;

                    AddSnapLine(
                        0, LineKindOther,
                        gl.X1Real, gl.Y1Real,
                        gl.X2Real, gl.Y2Real);
                }
            }
            catch { }
        }

        /// <summary>
        /// Ortho lock toward the session's fixed end: when the direction from the fixed end is within
        /// the angle tolerance of X or Y, the point is moved onto that line. Active only when
        /// <c>Snap.Prallels</c> is 1; a held lock uses the wider leave tolerance.
        /// </summary>
        private static void ApplyOrthoConstraint(ref double amsX, ref double amsY)
        {
            // The previous lock is remembered and then cleared, so every exit without a match
            // leaves no lock; prev only widens the tolerance.
            int prev = _orthoAxis;
            _orthoAxis = OrthoNone;
            if (!IsSegmentSessionActive) return;

            // Ortho is opt-in through Snap.Prallels; a read failure counts as off.
            int prall = 0;
            try { prall = Snap.Prallels; } catch { }
            if (prall != 1) return;

            if (!TryGetSessionFixedEnd(out double fx, out double fy))
                return;

            _orthoOx = fx;
            _orthoOy = fy;

            double px = amsX - _orthoOx;
            double py = amsY - _orthoOy;
            // A cursor sitting on the fixed end has no direction, so no lock is taken.
            if (Math.Abs(px) < 1e-9 && Math.Abs(py) < 1e-9) return;

            double ang = AmsDraw.Angulo(_orthoOx, _orthoOy, amsX, amsY);
            // Hysteresis: an axis already locked uses OrthoAngleLeaveDeg. Example: a direction 1.2
            // degrees off 0 is not locked fresh (tolerance 1), but an existing along-X lock keeps
            // it (tolerance 1.5).
            double horTol = prev == OrthoAlongX ? OrthoAngleLeaveDeg : OrthoAngleTolDeg;
            double verTol = prev == OrthoAlongY ? OrthoAngleLeaveDeg : OrthoAngleTolDeg;
            // Directions near 90 or 270 degrees set X to the fixed end's X (lock along Y);
            // directions near 0, 180 or 360 set Y to the fixed end's Y (lock along X).
            bool horizontal = AngleNear(ang, 90, verTol) || AngleNear(ang, 270, verTol);
            bool vertical = AngleNear(ang, 0, horTol) || AngleNear(ang, 180, horTol)
                || AngleNear(ang, 360, horTol);
            if (!vertical && !horizontal) return;
            if (vertical && horizontal)
            {
                if (prev == OrthoAlongY) vertical = false;
                else horizontal = false;
            }

            // Along X keeps the cursor's X and takes the fixed end's Y; along Y does the opposite.
            if (vertical)
            {
                amsY = _orthoOy;
                _orthoAxis = OrthoAlongX;
            }
            else
            {
                amsX = _orthoOx;
                _orthoAxis = OrthoAlongY;
            }
        }

        private static bool AngleNear(double angDeg, double targetDeg)
        {
            return AngleNear(angDeg, targetDeg, 1.0);
        }

        /// <summary>
        /// The angular difference is folded to at most 180. Example: 359.5 against 0 gives 359.5,
        /// folded to 0.5, which is within 1.
        /// </summary>
        private static bool AngleNear(double angDeg, double targetDeg, double tolDeg)
        {
            double d = Math.Abs(angDeg - targetDeg);
            if (d > 180.0) d = 360.0 - d;
            return d < tolDeg;
        }

        /// <summary>True when the point still lies on the current ortho axis.</summary>
        private static bool OnOrthoAxis(double x, double y)
        {
            if (_orthoAxis == OrthoAlongX) return Math.Abs(y - _orthoOy) <= OrthoAxisTol;
            if (_orthoAxis == OrthoAlongY) return Math.Abs(x - _orthoOx) <= OrthoAxisTol;
            return true;
        }

        /// <summary>
        /// Preview-only snap to other walls' axes by priority: visible 3D joints and wall ends,
        /// wall midpoints, intersections, then NEA.
        /// On target: sets <paramref name="amsX"/> <paramref name="amsY"/> and snap effect state.
        /// Off target: hold last stick target until cursor exceeds <see cref="SnapLeaveRadiusPx"/>.
        /// </summary>
        private static void TrySnapToAxisGuides(
            int mouseX, int mouseY, int viewW, int viewH, ref double amsX, ref double amsY)
        {
            // The current-frame snap is reset on entry; the stick memory survives across calls and
            // decides below whether the previous target is kept.
            _snapActive = false;
            _snapKind = SnapNone;
            _snapWall = 0;

            bool anyObjectSnap = false;
            // Snap.Enabled controls end, joint, mid and NEA candidates, while Snap.Intersections
            // controls INT on its own, so intersections can snap with object snap off. Read
            // failures leave Enabled off and Intersections on.
            try { anyObjectSnap = Snap.Enabled == 1; } catch { }
            bool intersections = true;
            try { intersections = Snap.Intersections == 1; } catch { }
            // With both off, the stick memory is dropped so re-enabling snaps starts fresh.
            if (!anyObjectSnap && !intersections)
            {
                _stickKind = SnapNone;
                _stickWall = 0;
                _stickGuide = -1;
                return;
            }

            // Reads the live GL matrices so the candidate projections below match the last
            // rendered frame; if that fails, the Camara model is used instead.
            TryLoadLiveGlProjection();

            // Squared radii: 64 to capture a candidate, 144 to keep holding a stick target.
            float hitR2 = SnapHitRadiusPx * SnapHitRadiusPx;
            float stickR2 = SnapLeaveRadiusPx * SnapLeaveRadiusPx;

            float bestDist = float.MaxValue;
            int bestKind = SnapNone;
            double bestX = 0, bestY = 0, bestZ = _baseZ;
            int bestWall = 0;
            int bestGuide = -1;

            // ConsiderSnapCandidateDist keeps the best candidate by rank first and squared pixel
            // distance second. The gathering order therefore matters only on exact ties, where the
            // earlier candidate wins.
            if (anyObjectSnap)
            {
                for (int gi = 0; gi < _axisGuides.Count; gi++)
                {
                    AxisGuide g = _axisGuides[gi];

                    ConsiderSnapCandidate(mouseX, mouseY, viewW, viewH,
                        g.X1, g.Y1, g.Z1,
                        SnapEnd, g.WallIndex, gi, hitR2, requireOrtho: false,
                        ref bestDist, ref bestKind, ref bestX, ref bestY, ref bestZ, ref bestWall,
                        ref bestGuide);
                    ConsiderSnapCandidate(mouseX, mouseY, viewW, viewH,
                        g.X2, g.Y2, g.Z2,
                        SnapEnd, g.WallIndex, gi, hitR2, requireOrtho: false,
                        ref bestDist, ref bestKind, ref bestX, ref bestY, ref bestZ, ref bestWall,
                        ref bestGuide);
                }

                // Joints carry the joint number as their wall index and guide index -1, and share
                // rank 0 with wall ends.
                OfferSamePlaneJointSnaps(mouseX, mouseY, viewW, viewH, hitR2,
                    ref bestDist, ref bestKind, ref bestX, ref bestY, ref bestZ, ref bestWall,
                    ref bestGuide);
            }

            if (anyObjectSnap)
            {
                for (int gi = 0; gi < _axisGuides.Count; gi++)
                {
                    AxisGuide g = _axisGuides[gi];
                    double mx = 0.5 * (g.X1 + g.X2);
                    double my = 0.5 * (g.Y1 + g.Y2);
                    double mz = 0.5 * (g.Z1 + g.Z2);
                    ConsiderSnapCandidate(mouseX, mouseY, viewW, viewH,
                        mx, my, mz,
                        SnapMid, g.WallIndex, gi, hitR2, requireOrtho: false,
                        ref bestDist, ref bestKind, ref bestX, ref bestY, ref bestZ, ref bestWall,
                        ref bestGuide);
                }
            }

            if (intersections)
                OfferWallAxisIntersections(mouseX, mouseY, viewW, viewH, hitR2,
                    ref bestDist, ref bestKind, ref bestX, ref bestY, ref bestZ, ref bestWall,
                    ref bestGuide);

            if (anyObjectSnap)
            {
                for (int gi = 0; gi < _axisGuides.Count; gi++)
                {
                    AxisGuide g = _axisGuides[gi];
                    // NEA uses the point on each guide closest to the cursor in screen space
                    // rather than a fixed point, so it is available anywhere along a line near the
                    // cursor.
                    if (!TryClosestPointOnGuideScreen(mouseX, mouseY, viewW, viewH, g,
                            out double px, out double py, out double pz, out float dist2))
                        continue;
                    if (dist2 > hitR2) continue;

                    ConsiderSnapCandidateDist(px, py, pz, SnapNear, g.WallIndex, gi, dist2,
                        ref bestDist, ref bestKind, ref bestX, ref bestY, ref bestZ, ref bestWall,
                        ref bestGuide);
                }
            }

            // A held target is kept unless a new candidate outranks it or, at equal rank, is
            // closer by more than 0.25 squared pixels, and only while the cursor stays within
            // SnapLeaveRadiusPx. Example: a held end at 10 px (100) beats a new midpoint at 2 px
            // because mid ranks lower, and is kept since 100 <= 144.
            bool stickValid = false;
            if (_stickKind != SnapNone)
            {
                float stickDist = ScreenDist2ToMouse(mouseX, mouseY, viewW, viewH,
                    _stickX, _stickY, _stickZ);
                // A held NEA point slides to the cursor's closest point on the same guide, so it
                // follows along the axis instead of freezing.
                if (_stickKind == SnapNear && _stickGuide >= 0 && _stickGuide < _axisGuides.Count)
                {
                    if (TryClosestPointOnGuideScreen(mouseX, mouseY, viewW, viewH, _axisGuides[_stickGuide],
                            out double sx, out double sy, out double sz, out float sd2))
                    {
                        _stickX = sx;
                        _stickY = sy;
                        _stickZ = sz;
                        stickDist = sd2;
                    }
                }

                int stickRank = SnapKindRank(_stickKind);
                int bestRank = SnapKindRank(bestKind);
                bool bestWins = bestKind != SnapNone
                    && (bestRank < stickRank
                        || (bestRank == stickRank && bestDist + 0.25f < stickDist));
                if (!bestWins && stickDist <= stickR2)
                    stickValid = true;
            }

            // A kept stick fills the _snap fields exactly like a fresh hit.
            if (stickValid)
            {
                // Keep the locked stick point.
                amsX = _stickX;
                amsY = _stickY;
                _snapActive = true;
                _snapX = _stickX;
                _snapY = _stickY;
                _snapZ = _stickZ;
                _snapKind = _stickKind;
                _snapWall = _stickWall;
                return;
            }

            // With no candidate and no valid stick, the memory is cleared and the ray point is
            // left as it is.
            if (bestKind == SnapNone)
            {
                _stickKind = SnapNone;
                _stickWall = 0;
                _stickGuide = -1;
                return;
            }

            // A new winner becomes the stick memory for the next update.
            _stickKind = bestKind;
            _stickWall = bestWall;
            _stickGuide = bestGuide;
            _stickX = bestX;
            _stickY = bestY;
            _stickZ = bestZ;

            amsX = bestX;
            amsY = bestY;
            _snapActive = true;
            _snapX = bestX;
            _snapY = bestY;
            _snapZ = bestZ;
            _snapKind = bestKind;
            _snapWall = bestWall;
        }

        /// <summary>
        /// Offer visible model joints lying on the working plane (only when joint snap is on).
        /// </summary>
        private static void OfferSamePlaneJointSnaps(
            int mouseX, int mouseY, int viewW, int viewH, float hitR2,
            ref float bestDist, ref int bestKind,
            ref double bestX, ref double bestY, ref double bestZ, ref int bestWall, ref int bestGuide)
        {
            // Joint snaps default to on when reading Snap.Joints fails.
            int joints = 1;
            try { joints = Snap.Joints; } catch { }
            if (joints != 1) return;

            int jointCount = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= jointCount; j++)
            {
                // A failing visibility check leaves the joint included.
                try
                {
                    if (StructuralModelAnalysisBridge.GetVisible(j) != 0)
                        continue;
                }
                catch { }

                double jz = StructuralModelAnalysisBridge.GetZ(j);
                // Only joints within SamePlaneTol of the working plane are offered.
                if (Math.Abs(jz - _baseZ) > SamePlaneTol) continue;

                ConsiderSnapCandidate(mouseX, mouseY, viewW, viewH,
                    StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), jz,
                    SnapJoint, j, -1, hitR2, requireOrtho: false,
                    ref bestDist, ref bestKind, ref bestX, ref bestY, ref bestZ, ref bestWall,
                    ref bestGuide);
            }
        }

        /// <summary>
        /// Closest point on a finite guide in CURSOR (screen) space, plus its screen distance.
        /// </summary>
        private static bool TryClosestPointOnGuideScreen(int mouseX, int mouseY, int viewW, int viewH,
            AxisGuide g, out double amsX, out double amsY, out double amsZ, out float dist2)
        {
            amsZ = amsY = amsX = 0;
            dist2 = float.MaxValue;

            if (!TryProjectAmsToClient(g.X1, g.Y1, g.Z1, viewW, viewH, out float ax, out float ay))
                return false;
            if (!TryProjectAmsToClient(g.X2, g.Y2, g.Z2, viewW, viewH, out float bx, out float by))
                return false;

            // t is the cursor's projection parameter in screen space, clamped to 0..1 so the point
            // stays on the segment; a guide that collapses to a point on screen gives t = 0.
            float sdx = bx - ax, sdy = by - ay;
            float slen2 = sdx * sdx + sdy * sdy;
            float t;
            if (slen2 < 1e-8f) t = 0f;
            else
            {
                t = ((mouseX - ax) * sdx + (mouseY - ay) * sdy) / slen2;
                if (t < 0f) t = 0f; else if (t > 1f) t = 1f;
            }

            float qx = ax + t * sdx, qy = ay + t * sdy;
            float ddx = qx - mouseX, ddy = qy - mouseY;
            dist2 = ddx * ddx + ddy * ddy;

            // The same t then interpolates the world endpoints to give the AMS point.
            amsX = g.X1 + t * (g.X2 - g.X1);
            amsY = g.Y1 + t * (g.Y2 - g.Y1);
            amsZ = g.Z1 + t * (g.Z2 - g.Z1);
            return true;
        }

        /// <summary>
        /// Intersections of same-plane wall axes with each other, then of all other snap line pairs
        /// (axis-axis pairs are skipped in the second pass).
        /// </summary>
        private static void OfferWallAxisIntersections(
            int mouseX, int mouseY, int viewW, int viewH, float hitR2,
            ref float bestDist, ref int bestKind,
            ref double bestX, ref double bestY, ref double bestZ, ref int bestWall,
            ref int bestGuide)
        {
            // First pass: axis-axis pairs, each unordered pair once (j starts at i + 1), and only
            // when their mean Z values agree within SamePlaneTol. The first guide's wall and index
            // are recorded.
            int nAxis = _axisGuides.Count;
            for (int i = 0; i < nAxis; i++)
            {
                AxisGuide a = _axisGuides[i];
                if (_editing && a.WallIndex == _wall) continue;

                for (int j = i + 1; j < nAxis; j++)
                {
                    AxisGuide b = _axisGuides[j];
                    if (_editing && b.WallIndex == _wall) continue;

                    double iz = 0.5 * (a.Z1 + a.Z2);
                    double bz = 0.5 * (b.Z1 + b.Z2);
                    if (Math.Abs(iz - bz) > SamePlaneTol) continue;

                    OfferIntOfTwoSegments(mouseX, mouseY, viewW, viewH, hitR2,
                        a.X1, a.Y1, a.X2, a.Y2,
                        b.X1, b.Y1, b.X2, b.Y2,
                        iz, a.WallIndex, i,
                        ref bestDist, ref bestKind, ref bestX, ref bestY, ref bestZ, ref bestWall,
                        ref bestGuide);
                }
            }

            // Second pass: every other pair from _snapLines. Pairs of two axes are skipped because
            // the first pass covered them, and the intersection is placed on _baseZ.
            int nLines = _snapLines.Count;
            for (int i = 0; i < nLines; i++)
            {
                SnapLine a = _snapLines[i];
                if (IsEditedWallSnapOperand(a)) continue;

                for (int j = i + 1; j < nLines; j++)
                {
                    SnapLine b = _snapLines[j];
                    if (IsEditedWallSnapOperand(b)) continue;
                    if (a.Kind == LineKindAxis && b.Kind == LineKindAxis) continue;

                    // The wall tag is taken from whichever line has one; two non-wall lines give
                    // 0.
                    int tag = a.Tag != 0 ? a.Tag : b.Tag;
                    OfferIntOfTwoSegments(mouseX, mouseY, viewW, viewH, hitR2,
                        a.X1, a.Y1, a.X2, a.Y2,
                        b.X1, b.Y1, b.X2, b.Y2,
                        _baseZ, tag, -1,
                        ref bestDist, ref bestKind, ref bestX, ref bestY, ref bestZ, ref bestWall,
                        ref bestGuide);
                }
            }
        }

        private static bool IsEditedWallSnapOperand(SnapLine line)
        {
            return _editing && line.Tag == _wall && line.Kind == LineKindAxis;
        }

        /// <summary>
        /// XY intersection of two line defs (must run along the working plane).
        /// Accepted when within 1 model m of both segments; when off either segment the point is
        /// moved to the segment projection nearer the cursor.
        /// </summary>
        private static void OfferIntOfTwoSegments(
            int mouseX, int mouseY, int viewW, int viewH, float hitR2,
            double ax1, double ay1, double ax2, double ay2,
            double bx1, double by1, double bx2, double by2,
            double iz, int tagWall, int guideIndex,
            ref float bestDist, ref int bestKind,
            ref double bestX, ref double bestY, ref double bestZ, ref int bestWall,
            ref int bestGuide)
        {
            if (!TryIntersectInfiniteLines2D(ax1, ay1, ax2, ay2, bx1, by1, bx2, by2, out double ix, out double iy))
                return;

            // nearTol lets lines that miss their segments by up to 1 m still give a point, and
            // onSegTol treats anything within 0.02 as on the segment. Example: a (0,0)-(2,0) and b
            // (2.5,-1)-(2.5,1) meet at (2.5,0) with da 0.5 and db 0. Since da exceeds 0.02, the
            // point is projected onto a as (2,0) and onto b as (2.5,0), and whichever lies nearer
            // the cursor on screen is offered.
            const double nearTol = 1.0;
            const double onSegTol = 0.02;
            double da = DistPointToSeg2D(ix, iy, ax1, ay1, ax2, ay2);
            double db = DistPointToSeg2D(ix, iy, bx1, by1, bx2, by2);
            if (da > nearTol || db > nearTol) return;

            if (da > onSegTol || db > onSegTol)
            {
                ProjectPointToSegment(ix, iy, ax1, ay1, ax2, ay2, out double pax, out double pay);
                ProjectPointToSegment(ix, iy, bx1, by1, bx2, by2, out double pbx, out double pby);
                float sa = ScreenDist2ToMouse(mouseX, mouseY, viewW, viewH, pax, pay, iz);
                float sb = ScreenDist2ToMouse(mouseX, mouseY, viewW, viewH, pbx, pby, iz);
                if (sa <= sb) { ix = pax; iy = pay; }
                else { ix = pbx; iy = pby; }
            }

            // Offered as an intersection, which ranks below ends, joints and midpoints.
            ConsiderSnapCandidate(mouseX, mouseY, viewW, viewH,
                ix, iy, iz,
                SnapInt, tagWall, guideIndex, hitR2, requireOrtho: false,
                ref bestDist, ref bestKind, ref bestX, ref bestY, ref bestZ, ref bestWall,
                ref bestGuide);
        }

        /// <summary>
        /// Intersection of two infinite 2D lines (straddling both segments handled by caller).
        /// </summary>
        private static bool TryIntersectInfiniteLines2D(
            double ax1, double ay1, double ax2, double ay2,
            double bx1, double by1, double bx2, double by2,
            out double ix, out double iy)
        {
            // Solves for the parameter t along line a where it crosses line b, using the 2D cross
            // product; parallel lines (cross near zero) return false. Example: a (0,0)-(2,0) and b
            // (1,-1)-(1,1) give r1 (2,0), r2 (0,2), cross 4 and t 0.5, so the result is (1,0).
            ix = iy = 0;
            double r1x = ax2 - ax1, r1y = ay2 - ay1;
            double r2x = bx2 - bx1, r2y = by2 - by1;
            double cross = r1x * r2y - r1y * r2x;
            if (Math.Abs(cross) < 1e-12) return false;

            double t = ((bx1 - ax1) * r2y - (by1 - ay1) * r2x) / cross;
            ix = ax1 + t * r1x;
            iy = ay1 + t * r1y;
            // Infinite or NaN results are rejected.
            return !double.IsNaN(ix) && !double.IsNaN(iy) && !double.IsInfinity(ix) && !double.IsInfinity(iy);
        }

        private static double DistPointToSeg2D(double px, double py, double ax, double ay, double bx, double by)
        {
            ProjectPointToSegment(px, py, ax, ay, bx, by, out double qx, out double qy);
            double dx = px - qx, dy = py - qy;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>Squared screen distance from cursor to an AMS point.</summary>
        private static float ScreenDist2ToMouse(int mouseX, int mouseY, int viewW, int viewH,
            double amsX, double amsY, double amsZ)
        {
            // A point that cannot be projected counts as infinitely far, so it never wins and
            // never holds a stick.
            if (!TryProjectAmsToClient(amsX, amsY, amsZ, viewW, viewH, out float sx, out float sy))
                return float.MaxValue;
            float dx = sx - mouseX, dy = sy - mouseY;
            return dx * dx + dy * dy;
        }

        private static void ConsiderSnapCandidate(int mouseX, int mouseY, int viewW, int viewH,
            double amsX, double amsY, double amsZ,
            int kind, int wallIndex, int guideIndex, float hitR2, bool requireOrtho,
            ref float bestDist, ref int bestKind,
            ref double bestX, ref double bestY, ref double bestZ, ref int bestWall,
            ref int bestGuide)
        {
            if (requireOrtho && !OnOrthoAxis(amsX, amsY)) return;

            // Points behind the camera or outside the depth range fail projection and are skipped,
            // and candidates farther than hitR2 are dropped before ranking.
            if (!TryProjectAmsToClient(amsX, amsY, amsZ, viewW, viewH, out float sx, out float sy))
                return;

            float dx = sx - mouseX, dy = sy - mouseY;
            float d2 = dx * dx + dy * dy;
            if (d2 > hitR2)
                return;

            ConsiderSnapCandidateDist(amsX, amsY, amsZ, kind, wallIndex, guideIndex, d2,
                ref bestDist, ref bestKind, ref bestX, ref bestY, ref bestZ, ref bestWall,
                ref bestGuide);
        }

        private static void ConsiderSnapCandidateDist(double amsX, double amsY, double amsZ,
            int kind, int wallIndex, int guideIndex, float d2,
            ref float bestDist, ref int bestKind,
            ref double bestX, ref double bestY, ref double bestZ, ref int bestWall,
            ref int bestGuide)
        {
            int newRank = SnapKindRank(kind);
            int oldRank = SnapKindRank(bestKind);
            // Entity priority first (end/mid beat NEA/INT); then closer cursor pick.
            if (bestKind != SnapNone && newRank > oldRank) return;
            // At equal rank the earlier candidate wins a tie because the test uses >=.
            if (bestKind != SnapNone && newRank == oldRank && d2 >= bestDist) return;

            bestDist = d2;
            bestKind = kind;
            bestX = amsX;
            bestY = amsY;
            bestZ = amsZ;
            bestWall = wallIndex;
            bestGuide = guideIndex;
        }

        /// <summary>
        /// Lower = higher target priority (independent of cursor distance):
        /// visible 3D joint &amp; wall end; wall midpoint; intersection; NEA.
        /// </summary>
        private static int SnapKindRank(int kind)
        {
            if (kind == SnapEnd || kind == SnapJoint) return 0;
            if (kind == SnapMid) return 1;
            if (kind == SnapInt) return 2;
            if (kind == SnapNear) return 3;
            // Any other kind, including SnapNone, ranks 9, below every real target.
            return 9;
        }

        private static void ProjectPointToSegment(double px, double py,
            double ax, double ay, double bx, double by,
            out double qx, out double qy)
        {
            double sdx = bx - ax, sdy = by - ay;
            double slen2 = sdx * sdx + sdy * sdy;
            // A zero-length segment projects to its start point.
            if (slen2 < 1e-16)
            {
                qx = ax;
                qy = ay;
                return;
            }

            double t = ((px - ax) * sdx + (py - ay) * sdy) / slen2;
            if (t < 0) t = 0;
            else if (t > 1) t = 1;

            qx = ax + t * sdx;
            qy = ay + t * sdy;
        }

        private static void DrawSamePlaneAxisGuides()
        {
            if (_axisGuides.Count == 0) return;

            try
            {
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_FALSE);
                ApplyWallAxisStipple();

                for (int i = 0; i < _axisGuides.Count; i++)
                {
                    AxisGuide g = _axisGuides[i];
                    // Every guide of the wall that owns the current snap is drawn orange,
                    // including its second-face guide; all other guides are grey.
                    bool snapped = _snapActive && g.WallIndex == _snapWall;
                    if (snapped)
                        Gl.glColor4f(1f, 0.55f, 0.08f, 0.95f);
                    else
                        Gl.glColor4f(0.55f, 0.55f, 0.6f, 0.75f);
                    Gl.glBegin(Gl.GL_LINES);
                    Gl.glVertex3f((float)g.X1, (float)g.Z1, -(float)g.Y1);
                    Gl.glVertex3f((float)g.X2, (float)g.Z2, -(float)g.Y2);
                    Gl.glEnd();
                }

                ClearWallAxisStipple();
            }
            finally
            {
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }

        /// <summary>
        /// Guide across the model while ortho is locked, anchored at the captured pointed/fixed point.
        /// Length grows with the camera distance.
        /// </summary>
        private static void DrawOrthoGuide()
        {
            if (_orthoAxis == OrthoNone) return;

            // Span is 1000 by default, or eight times the summed absolute eye components when that
            // sum exceeds 20; for example, a sum of 200 gives 1600.
            float span = 1000f;
            try
            {
                float camDist = Math.Abs(MIBEZO.Camara.eyex) + Math.Abs(MIBEZO.Camara.eyey) + Math.Abs(MIBEZO.Camara.eyez);
                if (camDist > 20f) span = Math.Max(span, camDist * 8f);
            }
            catch { }

            double ax, ay, bx, by;
            if (_orthoAxis == OrthoAlongX)
            {
                ax = _orthoOx - span; ay = _orthoOy;
                bx = _orthoOx + span; by = _orthoOy;
                Gl.glColor4f(0.9f, 0.18f, 0.14f, 0.92f);          // along X (eastwest) = red
            }
            else
            {
                ax = _orthoOx; ay = _orthoOy - span;
                bx = _orthoOx; by = _orthoOy + span;
                Gl.glColor4f(0.16f, 0.7f, 0.28f, 0.92f);          // along Y (northsouth) = green
            }

            try
            {
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glDisable(Gl.GL_LINE_STIPPLE);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glEnable(Gl.GL_LINE_SMOOTH);
                Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);
                Gl.glLineWidth(1.0f);
                Gl.glBegin(Gl.GL_LINE_STRIP);
                // Drawn as a 33-vertex strip on the plane _baseZ, centred on the captured point.
                for (int i = 0; i <= 32; i++)
                {
                    double t = i / 32.0;
                    float x = (float)(ax + t * (bx - ax));
                    float y = (float)(ay + t * (by - ay));
                    Gl.glVertex3f(x, (float)_baseZ, -y);
                }
                Gl.glEnd();
            }
            finally
            {
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }

        /// <summary>
        /// Live fixed and dragged ends in AMS XY (draw segment or active wall edit).
        /// </summary>
        private static bool TryGetLiveWorldEnds(out double fx, out double fy, out double dx, out double dy)
        {
            // Same rule as TryGetSessionFixedEnd, but it also returns the dragged end, which is
            // always the preview point.
            if (_drawSegActive)
            {
                fx = _drawFixedX;
                fy = _drawFixedY;
                dx = _previewX;
                dy = _previewY;
                return true;
            }

            fx = fy = dx = dy = 0;
            if (!_editing || !(_wall > 0)) return false;
            if (!ShellArchStoreAccess.TryGetShellArch(_wall, out StructuralShellArchElement wall) || wall == null)
                return false;

            int fixedEnd = _dragEnd == 1 ? 2 : 1;
            fx = wall.PointXReal[fixedEnd];
            fy = wall.PointYReal[fixedEnd];
            dx = _previewX;
            dy = _previewY;
            return true;
        }

        /// <summary>Fixed/dragged ends, length, shown angle and parallel offset points.</summary>
        private static bool TryGetGripAngleGeom(out double fx, out double fy, out double dx, out double dy,
            out double len, out double shownDeg, out bool ccw,
            out double ox1, out double oy1, out double ox2, out double oy2)
        {
            fx = fy = dx = dy = len = shownDeg = ox1 = oy1 = ox2 = oy2 = 0;
            ccw = true;
            if (!TryGetLiveWorldEnds(out fx, out fy, out dx, out dy)) return false;

            double vx = dx - fx, vy = dy - fy;
            len = Math.Sqrt(vx * vx + vy * vy);
            if (len < MinWallLen) return false;

            // The angle is measured from +X and folded to 0..180, with ccw telling which side.
            // Example: direction (0,-1) gives atan2 of -90, shifted to 270, shown as 90 with ccw
            // false.
            double math1 = Math.Atan2(vy, vx) * 180.0 / Math.PI;
            if (math1 < 0) math1 += 360.0;
            shownDeg = math1 <= 180.0 ? math1 : 360.0 - math1;
            ccw = math1 <= 180.0;

            // The dimension line is offset along the left normal by 12% of the length, clamped to
            // 0.12..0.75: length 3 gives 0.36, length 10 gives 0.75, and length 0.5 gives 0.12.
            double nx = -vy / len, ny = vx / len;
            double offLen = len * 0.12;
            if (offLen < 0.12) offLen = 0.12;
            if (offLen > 0.75) offLen = 0.75;
            ox1 = fx + nx * offLen; oy1 = fy + ny * offLen;
            ox2 = dx + nx * offLen; oy2 = dy + ny * offLen;
            return true;
        }

        /// <summary>
        /// Places a vertex at an AMS plan point on the working plane _baseZ.
        /// </summary>
        private static void AmsVertex(double amsX, double amsY)
        {
            Gl.glVertex3f((float)amsX, (float)_baseZ, -(float)amsY);
        }

        private static void AmsSeg(double x1, double y1, double x2, double y2)
        {
            Gl.glBegin(Gl.GL_LINES);
            AmsVertex(x1, y1);
            AmsVertex(x2, y2);
            Gl.glEnd();
        }

        /// <summary>Apply typed length/angle from the main form during edit or live rubber-band.</summary>
        private static void TryApplyTypedLengthAngle(double fx, double fy, ref double x, ref double y)
        {
            // Failures in the main form are swallowed, leaving the point unchanged.
            try
            {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf == null || mf.IsDisposed) return;
                mf.ApplyGlArchWallGripLengthAngle(fx, fy, ref x, ref y);
            }
            catch { }
        }

        /// <summary>Apply pending typed length after Enter (keep last computed point).</summary>
        public static void TryApplyTypedLengthNow()
        {
            // Uses the current preview as input, so pressing Enter applies a pending typed length
            // without needing a mouse move.
            if (!TryGetLiveWorldEnds(out double fx, out double fy, out double ex, out double ey)) return;
            TryApplyTypedLengthAngle(fx, fy, ref ex, ref ey);
            _previewX = ex;
            _previewY = ey;
        }

        /// <summary>Length input box centred on the offset dimension line midpoint (client px).</summary>
        public static bool TryGetLengthInputLayout(int viewW, int viewH, int boxW, int boxH,
            out int left, out int top, out double length)
        {
            left = top = 0;
            length = 0;
            if (!TryGetGripAngleGeom(out _, out _, out _, out _, out length, out _, out _,
                    out double ox1, out double oy1, out double ox2, out double oy2))
                return false;

            // Live matrices are loaded so the box lines up with the drawn dimension line; both
            // offset points are projected at _baseZ.
            TryLoadLiveGlProjection();
            if (!TryProjectAmsToClient(ox1, oy1, viewW, viewH, out float ux1, out float uy1))
                return false;
            if (!TryProjectAmsToClient(ox2, oy2, viewW, viewH, out float ex, out float ey2))
                return false;

            // Centres the box on the midpoint of the two projected offset points. Example: offset
            // ends at x 100 and 300 with boxW 60 give left = 170, which centres the box at 200.
            left = Convert.ToInt32((ux1 + ex - boxW) / 2f);
            top = Convert.ToInt32((uy1 + ey2 - boxH) / 2f);
            return true;
        }

        private static void NotifyLengthUiBegin()
        {
            try
            {
                // Reports the current length to the main form. At session start this is the wall's
                // own length for an edit and 0 for a new segment.
                if (!TryGetLiveWorldEnds(out double fx, out double fy, out double ex, out double ey)) return;
                double len = Math.Sqrt((ex - fx) * (ex - fx) + (ey - fy) * (ey - fy));
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null && !mf.IsDisposed) mf.BeginGlArchWallGripLengthUi(len);
            }
            catch { }
        }

        private static void NotifyLengthUiEnd()
        {
            try
            {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null && !mf.IsDisposed) mf.EndGlArchWallGripLengthUi();
            }
            catch { }
        }

        /// <summary>
        /// Filled by TryLoadLiveGlProjection and read by TryProjectAmsToClient while _glProjLive is
        /// set; shared by every overlay in a frame.
        /// </summary>
        private static readonly double[] _glModel = new double[16];
        private static readonly double[] _glProj = new double[16];
        private static readonly int[] _glViewport = new int[4];

        /// <summary>Dashed dimension extension lines, reference line, angle arc and angle label.</summary>
        private static void DrawLengthAngleOverlay()
        {
            if (!TryGetGripAngleGeom(out double fx, out double fy, out double dx, out double dy,
                    out double len, out double shownDeg, out bool ccw,
                    out double ox1, out double oy1, out double ox2, out double oy2))
                return;

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT
                | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, unchecked(0x0F0F));
            Gl.glLineWidth(1.2f);
            Gl.glColor4f(0.5f, 0.5f, 0.5f, 0.95f);
            // Dashed grey lines: two extension lines from the ends to the offset line, the offset
            // dimension line itself, and a reference line of the same length along +X from the
            // fixed end.
            AmsSeg(fx, fy, ox1, oy1);
            AmsSeg(dx, dy, ox2, oy2);
            AmsSeg(ox1, oy1, ox2, oy2);
            AmsSeg(fx, fy, fx + len, fy);

            // Arc resolution is about one step per 2 degrees, clamped to 16..96; 90 degrees gives
            // 45 steps and 10 degrees gives 16.
            int steps = Math.Max(16, Math.Min(96, (int)(shownDeg / 2.0)));
            Gl.glBegin(Gl.GL_LINE_STRIP);
            for (int i = 0; i <= steps; i++)
            {
                // The arc sweeps from the +X reference line to the segment direction at radius
                // len; it is negated when ccw is false so it sweeps clockwise.
                double t = shownDeg * i / steps;
                if (!ccw) t = -t;
                double aa = t * Math.PI / 180.0;
                AmsVertex(fx + len * Math.Cos(aa), fy + len * Math.Sin(aa));
            }
            Gl.glEnd();

            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glPopAttrib();

            // The label needs live matrices and a viewport of at least 8 px in each direction.
            if (!TryLoadLiveGlProjection()) return;
            int vpW = _glViewport[2], vpH = _glViewport[3];
            if (vpW < 8 || vpH < 8) return;
            if (!TryProjectAmsToClient(fx, fy, vpW, vpH, out float px, out float py))
                return;

            // Decimal places come from Myglobals.RoundingL, defaulting to 3 if it cannot be read;
            // a fixed suffix is appended after the number.
            int ndp = 3;
            try { ndp = MIBEZO.Myglobals.RoundingL; } catch { }
            string degText = Math.Round(shownDeg, ndp).ToString() + " ْ";
            // Placed 32 px to the right of and 15 px above the projected fixed point.
            BlitAngleLabel(degText, (int)px + 32, (int)py - 15, vpW, vpH);
        }

        /// <summary>
        /// A single GL texture reused for every angle label. An id of 0 means it is not created
        /// yet, and the stored size decides whether the next upload reallocates.
        /// </summary>
        private static int _angleTexId;
        private static int _angleTexW;
        private static int _angleTexH;

        private static void BlitAngleLabel(string text, int x, int y, int vw, int vh)
        {
            if (string.IsNullOrEmpty(text) || vw < 8 || vh < 8) return;

            // The text is measured on a scratch bitmap and padded by 2 px, with a minimum size of
            // 8 x 12.
            int bw = 8, bh = 16;
            Bitmap bmp = null;
            try
            {
                using (var probe = new Bitmap(8, 8))
                using (var g = Graphics.FromImage(probe))
                using (var font = new Font("Tahoma", 11f, FontStyle.Regular, GraphicsUnit.Pixel))
                {
                    SizeF sz = g.MeasureString(text, font);
                    bw = Math.Max(8, (int)Math.Ceiling(sz.Width) + 2);
                    bh = Math.Max(12, (int)Math.Ceiling(sz.Height) + 2);
                }

                bmp = new Bitmap(bw, bh, PixelFormat.Format32bppArgb);
                using (var g = Graphics.FromImage(bmp))
                using (var font = new Font("Tahoma", 11f, FontStyle.Regular, GraphicsUnit.Pixel))
                using (var brush = new SolidBrush(Color.Blue))
                {
                    g.Clear(Color.Transparent);
                    g.TextRenderingHint = TextRenderingHint.AntiAlias;
                    g.DrawString(text, font, brush, 0, 0);
                }
            }
            catch
            {
                // A GDI failure skips the label without touching any GL state.
                return;
            }

            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                if (_angleTexId == 0)
                    Gl.glGenTextures(1, out _angleTexId);

                Gl.glBindTexture(Gl.GL_TEXTURE_2D, _angleTexId);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP);
                // Storage is reallocated only when the size changes; otherwise the pixels are
                // overwritten in place.
                if (_angleTexW != bmp.Width || _angleTexH != bmp.Height)
                {
                    Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, bmp.Width, bmp.Height, 0,
                        Gl.GL_BGRA_EXT, Gl.GL_UNSIGNED_BYTE, data.Scan0);
                    _angleTexW = bmp.Width;
                    _angleTexH = bmp.Height;
                }
                else
                {
                    Gl.glTexSubImage2D(Gl.GL_TEXTURE_2D, 0, 0, 0, bmp.Width, bmp.Height,
                        Gl.GL_BGRA_EXT, Gl.GL_UNSIGNED_BYTE, data.Scan0);
                }
            }
            finally
            {
                // The bitmap is released right after the upload.
                bmp.UnlockBits(data);
                bmp.Dispose();
            }

            // These flags record which pushes happened, so the finally block pops only what was
            // pushed.
            bool texPushed = false, projPushed = false, modelPushed = false;
            try
            {
                Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_TEXTURE_BIT);
                texPushed = true;
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glEnable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, _angleTexId);
                Gl.glColor4f(1f, 1f, 1f, 1f);

                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPushMatrix();
                projPushed = true;
                Gl.glLoadIdentity();
                // Pixel ortho with y growing downward and the origin at the top left, matching
                // client coordinates.
                Gl.glOrtho(0.0, vw, vh, 0.0, -1.0, 1.0);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPushMatrix();
                modelPushed = true;
                Gl.glLoadIdentity();

                // The quad matches the bitmap's pixel size, so the text is drawn unscaled.
                float x0 = x, y0 = y, x1 = x + bw, y1 = y + bh;
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0f, 0f); Gl.glVertex2f(x0, y0);
                Gl.glTexCoord2f(1f, 0f); Gl.glVertex2f(x1, y0);
                Gl.glTexCoord2f(1f, 1f); Gl.glVertex2f(x1, y1);
                Gl.glTexCoord2f(0f, 1f); Gl.glVertex2f(x0, y1);
                Gl.glEnd();
            }
            finally
            {
                if (modelPushed)
                {
                    Gl.glMatrixMode(Gl.GL_MODELVIEW);
                    Gl.glPopMatrix();
                }
                if (projPushed)
                {
                    Gl.glMatrixMode(Gl.GL_PROJECTION);
                    Gl.glPopMatrix();
                    Gl.glMatrixMode(Gl.GL_MODELVIEW);
                }
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                if (texPushed) Gl.glPopAttrib();
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }

        /// <summary>
        /// Red snap markers drawn into the client GL context after walls.
        /// End / joint: square. Mid: triangle. NEA: hourglass. Intersection: X. Ortho: cross.
        /// </summary>
        private static void DrawOsnapOverlay()
        {
            if (!IsAxisGuideSessionActive) return;

            int kind = SnapNone;
            // The default position is the preview on the plane; a real snap replaces it with the
            // snap point and its Z. With only an ortho lock, the marker sits on the preview.
            double ax = _previewX, ay = _previewY, az = _baseZ;
            if (_snapActive)
            {
                kind = _snapKind;
                ax = _snapX;
                ay = _snapY;
                az = _snapZ;
            }
            else if (_orthoAxis != OrthoNone)
            {
                kind = SnapOrtho;
            }

            if (kind == SnapNone) return;

            // Live matrices are needed both for the projection and for sizing the pixel overlay.
            if (!TryLoadLiveGlProjection())
                return;

            float vpW = _glViewport[2], vpH = _glViewport[3];
            if (!TryProjectAmsToClient(ax, ay, az, (int)vpW, (int)vpH, out float cx, out float cy))
                return;

            // Pixel centers keep 1.5px glyph lines from reading as a 2px vertical smear.
            cx = (float)Math.Floor(cx) + 0.5f;
            cy = (float)Math.Floor(cy) + 0.5f;

            // Capture size comes from Snap.CapturePixels when it is positive, otherwise 4; it is
            // used only for the ortho cross and the fallback square.
            float capturePx = 4f;
            try { if (Snap.CapturePixels > 0) capturePx = Snap.CapturePixels; } catch { }

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT
                | Gl.GL_HINT_BIT | Gl.GL_POINT_BIT | Gl.GL_POLYGON_BIT | Gl.GL_LIGHTING_BIT
                | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_TRANSFORM_BIT | Gl.GL_TEXTURE_BIT);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glOrtho(0.0, vpW, vpH, 0.0, -1.0, 1.0);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, unchecked(-1));
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glDisable(Gl.GL_POINT_SMOOTH);
            Gl.glDisable(Gl.GL_POLYGON_SMOOTH);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_FOG);
            Gl.glDisable(Gl.GL_CULL_FACE);
            // With blending and smoothing off, the glyphs are hard-edged, pure red lines.
            Gl.glDisable(Gl.GL_BLEND);
            Gl.glDisable(Gl.GL_ALPHA_TEST);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_FASTEST);
            Gl.glLineWidth(2.0f);
            Gl.glColor3f(1f, 0f, 0f);

            if (kind == SnapInt)
            {
                float w = 5f;
                Seg2(cx + w, cy + w, cx - w, cy - w);
                Seg2(cx - w, cy + w, cx + w, cy - w);
            }
            else if (kind == SnapEnd || kind == SnapJoint)
            {
                float w = EndGlyphPx;
                Gl.glBegin(Gl.GL_LINE_LOOP);
                Gl.glVertex2f(cx - w, cy - w);
                Gl.glVertex2f(cx + w, cy - w);
                Gl.glVertex2f(cx + w, cy + w);
                Gl.glVertex2f(cx - w, cy + w);
                Gl.glEnd();
            }
            else if (kind == SnapMid)
            {
                float w = MidGlyphPx;
                Gl.glBegin(Gl.GL_LINE_LOOP);
                Gl.glVertex2f(cx + w, cy + w);
                Gl.glVertex2f(cx - w, cy + w);
                Gl.glVertex2f(cx, cy - w);
                Gl.glEnd();
            }
            else if (kind == SnapNear)
            {
                float w = 5f;
                Seg2(cx + w, cy + w, cx - w, cy + w);
                Seg2(cx + w, cy - w, cx - w, cy - w);
                Seg2(cx + w, cy + w, cx - w, cy - w);
                Seg2(cx - w, cy + w, cx + w, cy - w);
            }
            else if (kind == SnapOrtho)
            {
                float r = capturePx;
                Seg2(cx + r, cy, cx - r, cy);
                Seg2(cx, cy + r, cx, cy - r);
            }
            else
            {
                // Any other kind: plain square at capture size.
                float r = capturePx;
                Gl.glBegin(Gl.GL_LINE_LOOP);
                Gl.glVertex2f(cx - r, cy - r);
                Gl.glVertex2f(cx + r, cy - r);
                Gl.glVertex2f(cx + r, cy + r);
                Gl.glVertex2f(cx - r, cy + r);
                Gl.glEnd();
            }

            // Pops in reverse order of the pushes above; the matrix mode is still modelview at
            // this point.
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glPopAttrib();
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
        }

        private static void Seg2(float x1, float y1, float x2, float y2)
        {
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex2f(x1, y1);
            Gl.glVertex2f(x2, y2);
            Gl.glEnd();
        }

        /// <summary>Save the GL state that <see cref="DrawEndGripScreen"/> touches; always balance.</summary>
        private static bool TryBeginScreenOverlay(out float vpW, out float vpH)
        {
            // Returns false without pushing anything when the viewport is under 2 px, so
            // EndScreenOverlay may only be called after a true return.
            vpW = vpH = 0;
            int[] vp = new int[4];
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);
            vpW = vp[2];
            vpH = vp[3];
            if (vpW < 2f || vpH < 2f) return false;

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_LINE_BIT
                | Gl.GL_HINT_BIT | Gl.GL_TRANSFORM_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glOrtho(0.0, vpW, vpH, 0.0, -1.0, 1.0);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glDisable(Gl.GL_DEPTH_TEST);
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

        private static void EndScreenOverlay()
        {
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glPopAttrib();
        }

        /// <summary>
        /// Filled end grip with dark ring, drawn in client-pixel ortho.
        /// </summary>
        private static void DrawEndGripScreen(float sx, float sy, float r, bool active)
        {
            // Snapping to pixel centres keeps the disc symmetric from frame to frame.
            sx = (float)Math.Floor(sx) + 0.5f;
            sy = (float)Math.Floor(sy) + 0.5f;

            if (active)
                Gl.glColor4f(1.0f, 0.82f, 0.12f, 0.98f);
            else
                Gl.glColor4f(0.3f, 0.88f, 1f, 0.95f);

            // A filled disc drawn as a fan of CircleSegs slices, then a dark ring; the hovered end
            // is yellow, otherwise cyan.
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            Gl.glVertex2f(sx, sy);
            for (int i = 0; i <= CircleSegs; i++)
            {
                double a = 2.0 * Math.PI * i / CircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(a), sy + r * (float)Math.Sin(a));
            }
            Gl.glEnd();

            Gl.glLineWidth(1.2f);
            Gl.glColor4f(0.05f, 0.08f, 0.12f, 0.85f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int i = 0; i < CircleSegs; i++)
            {
                double a = 2.0 * Math.PI * i / CircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(a), sy + r * (float)Math.Sin(a));
            }
            Gl.glEnd();
            Gl.glLineWidth(1f);
        }

        // ------------------------------------------------------------- selection / hit test

        /// <summary>True when exactly one visible wall-arch is selected and nothing else is.</summary>
        private static bool TryGetSoleSelectedWall(out int wallIndex, out StructuralShellArchElement wall)
        {
            wallIndex = 0;
            wall = null;

            // Counts visible walls with Selected 1 or 2 (2 being the edit tint) and stops as soon
            // as a second one is found.
            int selCount = 0;
            int soleIndex = 0;
            StructuralShellArchElement soleWall = null;

            for (int i = 1; i <= ShellArch.Number; i++)
            {
                if (!ShellArchStoreAccess.TryGetShellArch(i, out StructuralShellArchElement w) || w == null)
                    continue;
                if (w.Visible != 0) continue;
                if (w.Selected != 1 && w.Selected != 2) continue;
                selCount++;
                soleIndex = i;
                soleWall = w;
                if (selCount > 1) return false;
            }

            if (selCount != 1) return false;
            // Any selected frame, shell or roof (Selected == 1) disqualifies the wall, so a mixed
            // selection shows no grips.
            if (HasOtherSelectionKinds(soleIndex)) return false;

            wallIndex = soleIndex;
            wall = soleWall;
            return true;
        }

        private static bool HasOtherSelectionKinds(int soleWall)
        {
            int nFrame = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= nFrame; i++)
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1) return true;

            int nShell = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= nShell; i++)
                if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1) return true;

            for (int i = 1; i <= Roof.Number; i++)
            {
                if (!RoofStoreAccess.TryGet(i, out StructuralRoofElement r) || r == null) continue;
                if (r.Selected == 1) return true;
            }

            return false;
        }

        /// <summary>End 1 or 2 nearest the cursor within grip radius; false if none.</summary>
        private static bool TryHitEnd(StructuralShellArchElement wall,
            int mouseX, int mouseY, int viewW, int viewH, out int end)
        {
            end = 0;
            float best = float.MaxValue;
            // Uses the Camara-based projector, not the live GL matrices. When both ends are within
            // GripHitRadiusPx the nearer one wins, and an end behind the camera is ignored.
            for (int pi = 1; pi <= 2; pi++)
            {
                float wx = (float)wall.PointXReal[pi];
                float wy = (float)wall.PointZReal[pi];
                float wz = -(float)wall.PointYReal[pi];

                if (!TryProjectToScreen(wx, wy, wz, viewW, viewH, out float sx, out float sy))
                    continue;

                float dx = sx - mouseX;
                float dy = sy - mouseY;
                float d2 = dx * dx + dy * dy;
                if (d2 <= GripHitRadiusPx * GripHitRadiusPx && d2 < best)
                {
                    best = d2;
                    end = pi;
                }
            }

            return end > 0;
        }

        // ------------------------------------------------------------- ray (matches GlPick)

        /// <summary>
        /// Intersect the screen ray with horizontal plane AMS-Z = amsBaseZ.
        /// Outputs are AMS plan (X, Y); world X = AMS X, world Y = AMS Z, world Z = -AMS Y.
        /// </summary>
        private static bool TryRayHitBasePlane(int mouseX, int mouseY, int viewW, int viewH, double amsBaseZ,
            out double amsX, out double amsY)
        {
            amsX = amsY = 0;
            // The GL-based ray is preferred; when it cannot be built, the camera-model ray is used
            // instead.
            if (!GlPick.BuildRayFromGl(mouseX, mouseY, viewW, viewH, out float ox, out float oy, out float oz,
                    out float dx, out float dy, out float dz))
                GlPick.BuildRay(mouseX, mouseY, viewW, viewH, out ox, out oy, out oz, out dx, out dy, out dz);

            // A ray parallel to the plane never meets it.
            if (Math.Abs(dy) < 1e-8f) return false; // ray parallel to the ground plane

            // Ray parameter to reach world height amsBaseZ. Example: origin height 10 with
            // direction y -0.5 and plane 0 gives t = 20. Hits with t below 0.02, behind or right
            // at the eye, are rejected.
            float t = (float)((amsBaseZ - oy) / dy);
            if (t < 0.02f) return false;

            float hitX = ox + t * dx;              // world X = AMS X
            float hitZ = oz + t * dz;              // world Z = -AMS Y
            amsX = hitX;
            amsY = -hitZ;
            return true;
        }

        private static bool TryLoadLiveGlProjection()
        {
            // Cleared first so a failed load sends later projections to the Camara fallback; the
            // arrays keep their last values.
            _glProjLive = false;
            try
            {
                Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, _glModel);
                Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, _glProj);
                Gl.glGetIntegerv(Gl.GL_VIEWPORT, _glViewport);
                if (_glViewport[2] < 2 || _glViewport[3] < 2) return false;
                _glProjLive = true;
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool TryProjectAmsToClient(double amsX, double amsY, int viewW, int viewH,
            out float sx, out float sy)
        {
            // Projects a plan point lying on the working plane _baseZ.
            return TryProjectAmsToClient(amsX, amsY, _baseZ, viewW, viewH, out sx, out sy);
        }

        private static bool TryProjectAmsToClient(double amsX, double amsY, double amsZ, int viewW, int viewH,
            out float sx, out float sy)
        {
            sx = sy = 0;
            // The path is chosen by _glProjLive, which keeps its value from the last
            // TryLoadLiveGlProjection call, so results depend on whether a load has run in this
            // frame.
            if (_glProjLive)
            {
                double wx = amsX, wy = amsZ, wz = -amsY;
                int res = Glu.gluProject(wx, wy, wz, _glModel, _glProj, _glViewport,
                    out double screenX, out double screenY, out double screenZ);
                if (res == 0) return false;
                // Points outside the depth range, behind the eye or past the far plane, are
                // rejected.
                if (screenZ < 0d || screenZ > 1d) return false;
                // gluProject uses a bottom-left origin; this converts to top-left client pixels
                // relative to the viewport.
                sx = (float)(screenX - _glViewport[0]);
                sy = (float)(_glViewport[3] - (screenY - _glViewport[1]));
                return true;
            }

            return TryProjectToScreen((float)amsX, (float)amsZ, -(float)amsY, viewW, viewH, out sx, out sy);
        }

        /// <summary>Project a world point to client pixel coordinates (same convention as GlPick).</summary>
        private static bool TryProjectToScreen(float wx, float wy, float wz, int viewW, int viewH,
            out float sx, out float sy)
        {
            sx = sy = 0;
            float ex, ey, ez;
            float camX, camY, camZ, nX, nY, nZ, upx, upy, upz;
            float rx, ry, rz, fx, fy, fz;
            // In orbit mode the eye is the orbit centre plus the eye offset, otherwise the negated
            // eye values; both paths take the right, up and forward axes from Camara.
            if (Camara.HasOrbitCenter && Camara.EyeIsRelativeToOrbit)
            {
                ex = Camara.OrbitCenterX + Camara.eyex;
                ey = Camara.OrbitCenterY + Camara.eyey;
                ez = Camara.OrbitCenterZ + Camara.eyez;
                Camara.GetViewAxes(out rx, out ry, out rz, out upx, out upy, out upz, out fx, out fy, out fz);
            }
            else
            {
                ex = -Camara.eyex;
                ey = -Camara.eyey;
                ez = -Camara.eyez;
                Camara.GetViewAxes(out rx, out ry, out rz, out upx, out upy, out upz, out fx, out fy, out fz);
            }
            camX = ex;
            camY = ey;
            camZ = ez;
            nX = rx;
            nY = ry;
            nZ = rz;

            float dx = wx - camX, dy = wy - camY, dz = wz - camZ;
            float camZAxis = dx * fx + dy * fy + dz * fz;
            // Points less than 0.05 in front of the camera are treated as not visible.
            if (camZAxis < 0.05f)
                return false;

            float camXAxis = dx * nX + dy * nY + dz * nZ;
            float camYAxis = dx * upx + dy * upy + dz * upz;

            // Writes the viewport size into Camara before reading the frustum half extents, which
            // depend on it.
            Camara.ViewportWidth = Math.Max(1, viewW);
            Camara.ViewportHeight = Math.Max(1, viewH);
            Camara.GetFrustumHalfExtents(out float halfW, out float halfH);
            if (halfW < 1e-4f || halfH < 1e-4f) return false;

            float scaleX = halfW;
            float scaleY = halfH;
            // In perspective the half extents scale with depth; in orthographic mode they are used
            // as they are.
            if (Myglobals.View3dGlPerspective != 0)
            {
                scaleX *= camZAxis;
                scaleY *= camZAxis;
            }

            // Maps camera-space X and Y to pixels, with y growing downward.
            sx = 0.5f * viewW * (1f + camXAxis / scaleX);
            sy = 0.5f * viewH * (1f - camYAxis / scaleY);
            return true;
        }
    }
}
