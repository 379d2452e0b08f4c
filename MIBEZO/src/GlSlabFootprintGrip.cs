/*
 * Lets the user drag one corner of a single selected floor, wall, shear wall or footing shell in
 * the OpenGL view. Hovering shows grips, a click on a grip starts an edit, mouse moves update a
 * preview, and a second click commits while a cancel restores. All state lives in static fields
 * shared by the input, preview and drawing methods, so only one edit exists at a time and
 * ClearEditState must run whenever it ends. While dragging, the preview is written straight into
 * the joints' model X/Y without committing; on commit those joints are first put back to their
 * grab-time position and then moved through AmsDraw.MoveNode. Preview points are in display space
 * (model XY plus the shell's DX/DY offset), and every write back to a joint subtracts that offset
 * again.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.GeometryCore;
using MIBEZO.OpenGL.Enhanced;
using Tao.OpenGl;

namespace MIBEZO
{
    internal static class GlSlabFootprintGrip
    {
        /// <summary>
        /// Largest screen distance in pixels between the cursor and a projected corner for
        /// TryHitVertex to count it as hit; it is compared squared (484) against squared distances.
        /// </summary>
        private const float GripHitRadiusPx = 22f;
        /// <summary>
        /// Radius in pixels of the round grip marker drawn by DrawEndGripScreen.
        /// </summary>
        private const float EndGripPx = 4f;
        /// <summary>
        /// Number of segments used to approximate each grip circle.
        /// </summary>
        private const int CircleSegs = 16;
        private const double MinEdgeLen = 0.01;
        /// <summary>
        /// Tolerance in model units for deciding that two joints share the same plan XY, or that a
        /// joint lies at the highest Z of a vertical shell.
        /// </summary>
        private const double PlanXyTol = 1e-3;

        // Snap gravitacional / preservação do osnap do grip (P7)
        private const float GripSnapEnterPx = 8f;
        private const float GripSnapLeavePx = 12f;

        // Grip snap angular — paralelismo com lados do piso (alinhado ao roof/stair/shell grip).
        private const double GripOrthoAngleTolDeg = 1.0;
        /// <summary>
        /// Ortho lock tolerances in degrees. A line from an anchor corner locks when it is within
        /// 1.0 degree of the X or Y axis. Once locked on the same anchor and axis, it stays locked
        /// until it drifts past 1.5 degrees, so the lock does not flicker at the boundary.
        /// </summary>
        private const double GripOrthoAngleLeaveDeg = 1.5;
        /// <summary>
        /// Axis codes kept in _gripOrthoAxis: none, a line parallel to X (Y held), or a line
        /// parallel to Y (X held).
        /// </summary>
        private const int GripOrthoNone = 0;
        private const int GripOrthoAlongX = 1;
        private const int GripOrthoAlongY = 2;
        /// <summary>
        /// Anchor codes kept in _gripOrthoAnchor: which neighbouring corner the ortho lock is
        /// measured from, the previous or the next one around the outline.
        /// </summary>
        private const int GripOrthoAnchorNone = 0;
        private const int GripOrthoAnchorPrev = 1;
        private const int GripOrthoAnchorNext = 2;

        /// <summary>
        /// True from the click that grabs a grip until commit or cancel; most public entry points
        /// check it first.
        /// </summary>
        private static bool _editing;
        /// <summary>
        /// Set when a click starts an edit, so that the matching mouse-up is swallowed by
        /// TryConsumeActivatingMouseUp instead of being read as a second click.
        /// </summary>
        private static bool _ignoreNextLeftUp;

        /// <summary>
        /// 1-based outline vertex under the cursor while idle, or 0 for none; DrawIdleGrips draws
        /// it highlighted.
        /// </summary>
        private static int _hoverVertex;
        /// <summary>
        /// Shell, 1-based outline vertex and model joint of the grip being edited; 0 in any of them
        /// means no edit.
        /// </summary>
        private static int _shellIndex;
        private static int _vertex;
        private static int _jointIndex;

        /// <summary>
        /// _origX/_origY are the dragged joint's model XY at grab time, without the offset.
        /// _previewX/_previewY are the current target in display space. _baseZ is the joint Z plus
        /// _dz and is the plane where all picking and drawing of the edit happen.
        /// </summary>
        private static double _origX, _origY;
        private static double _previewX, _previewY;
        private static double _baseZ;
        /// <summary>
        /// Display offset of the shell, read at grab time. Display equals model plus offset, so "x
        /// - _dx" turns a preview point back into a model coordinate.
        /// </summary>
        private static double _dx, _dy, _dz;

        /// <summary>
        /// Start of the segment whose length the overlay shows and from which MainForm applies a
        /// typed length or angle; set by ResolveAdjacentPlanPoints and SyncGripLengthFixedEnd.
        /// </summary>
        private static double _fixedX, _fixedY;   // âncora do LengthEdit (adjacente)
        /// <summary>
        /// Display-space neighbours of the dragged corner, used for rubber-band lines and as ortho
        /// anchors. _hasDualAdjacent says whether the next neighbour is a separate point to draw
        /// and test.
        /// </summary>
        private static double _adjPrevX, _adjPrevY; // vértice j-1 (AMS)
        private static double _adjNextX, _adjNextY; // vértice j+1 (AMS)
        private static bool _hasDualAdjacent;

        /// <summary>
        /// Legacy snap type of the current preview point, "WorkPlane" when no object snap applies;
        /// passed to GlSnapMarkers.
        /// </summary>
        private static string _snapType = string.Empty;
        /// <summary>
        /// Active ortho lock: axis code, anchor code, and the anchor's display XY that the
        /// constrained line passes through.
        /// </summary>
        private static int _gripOrthoAxis;
        private static int _gripOrthoAnchor;
        private static double _gripOrthoOx;
        private static double _gripOrthoOy;
        /// <summary>
        /// _snapEntity is the model index reported by the object snap. _geomSnap tells whether the
        /// preview point came from an object snap rather than from the work plane.
        /// </summary>
        private static int _snapEntity;
        private static bool _geomSnap;
        /// <summary>
        /// Sticky object snap. Once the cursor comes close to a snap point, that point's position,
        /// type and entity are remembered and reused on later moves until the cursor leaves a wider
        /// radius.
        /// </summary>
        private static bool _stickySnap;
        private static double _stickyX, _stickyY;
        private static string _stickyType = string.Empty;
        private static int _stickyEntity;
        /// <summary>
        /// Model joints of the edited shell that lie at the same plan XY as the dragged joint, the
        /// dragged joint included. All of them are moved together during preview, so coincident
        /// joints such as the top and bottom of a vertical shell stay aligned.
        /// </summary>
        private static int[] _coplanarOnShell;

        // Footing retangular — par ortogonal coordenado (preview local; commit via FootingRectConstraint)
        private static bool _footingRectActive;
        /// <summary>
        /// Rectangular footing corners: outline vertex numbers and joints of the neighbours before
        /// and after the dragged corner, and of the opposite corner, as returned by
        /// FootingRectConstraint.TryCaptureCornerEdit.
        /// </summary>
        private static int _footingPrevVertex;
        private static int _footingNextVertex;
        private static int _footingOppVertex;
        private static int _footingPrevJoint;
        private static int _footingNextJoint;
        private static int _footingOppJoint;
        /// <summary>
        /// Edge direction vectors captured by TryCaptureCornerEdit and passed back unchanged to
        /// ComputeAdjacentFromDragged.
        /// </summary>
        private static double _footingUx, _footingUy;
        private static double _footingVx, _footingVy;
        /// <summary>
        /// Opposite corner in model XY; it does not move during the edit.
        /// </summary>
        private static double _footingOppX, _footingOppY;
        /// <summary>
        /// Model XY of the two neighbouring corners at grab time. Used to restore them on cancel,
        /// on a rejected commit and before the final move.
        /// </summary>
        private static double _footingOrigPrevX, _footingOrigPrevY;
        private static double _footingOrigNextX, _footingOrigNextY;
        /// <summary>
        /// Current display-space preview of the two neighbouring corners, recomputed from the
        /// dragged point on every update.
        /// </summary>
        private static double _footingPreviewPrevX, _footingPreviewPrevY;
        private static double _footingPreviewNextX, _footingPreviewNextY;

        /// <summary>
        /// EditingShellIndex is 0 when idle. HoverGrip is true only while idle with a grip under
        /// the cursor.
        /// </summary>
        public static bool IsEditing => _editing;
        public static int EditingShellIndex => _editing ? _shellIndex : 0;
        public static bool HoverGrip => !_editing && _hoverVertex > 0;

        /// <summary>
        /// True when the length overlay and input box should show: editing is allowed and an edit
        /// with a valid shell and vertex is running.
        /// </summary>
        public static bool IsLengthOverlayActive()
        {
            return ArchOpeningSupport.CanMutateArchitecturalElements()
                && _editing && _shellIndex > 0 && _vertex > 0;
        }

        /// <summary>
        /// Ends an edit without applying it. If the edit was valid, previewed joints are written
        /// back to their grab-time XY and committed, and a shell still marked grip-selected returns
        /// to plain selection. The state is then cleared and the length input closed. A full
        /// rebuild and refresh run only when a joint actually changed; otherwise only the selection
        /// display is refreshed. When not editing, it only clears state and refreshes the selection
        /// display.
        /// </summary>
        public static void Cancel()
        {
            var mutated = false;
            if (_editing && _shellIndex > 0 && _jointIndex > 0 && _vertex > 0)
            {
                mutated = RestoreOrigPlanXy();
                // Only a shell still marked as grip-selected is demoted, so a selection changed
                // elsewhere is left alone.
                if (StructuralModelAnalysisBridge.GetShellSelected(_shellIndex) == (int)eSelection.eGripSlected)
                    StructuralModelAnalysisBridge.SetShellSelected(_shellIndex, (int)eSelection.eYesSelected);
            }

            ClearEditState();
            NotifyLengthUiEnd();
            if (mutated)
            {
                // The edit state is already cleared here; exceptions from the rebuild and the
                // refresh are swallowed.
                try { AmsDraw.MakeAllSurfaceShells(); } catch { }
                try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
            }
            else
            {
                try { RenderForm.RefreshAllOpenSelectionDisplay(); } catch { }
            }
        }

        /// <summary>
        /// Returns true only when an edit was running and has now been cancelled.
        /// </summary>
        public static bool TryCancelEditing()
        {
            if (!_editing)
                return false;
            Cancel();
            return true;
        }

        /// <summary>
        /// Returns true once, right after the click that began an edit, and resets the flag so the
        /// next mouse-up is handled normally.
        /// </summary>
        public static bool TryConsumeActivatingMouseUp()
        {
            if (!_ignoreNextLeftUp) return false;
            _ignoreNextLeftUp = false;
            return true;
        }

        /// <summary>
        /// Resets every edit field to idle, including sticky snap, ortho lock and footing data. It
        /// does not restore joints. Cancel restores them before calling this, and TryCommit copies
        /// what it needs to locals before calling it.
        /// </summary>
        private static void ClearEditState()
        {
            _editing = false;
            _ignoreNextLeftUp = false;
            _hoverVertex = 0;
            _shellIndex = 0;
            _vertex = 0;
            _jointIndex = 0;
            _snapType = string.Empty;
            _snapEntity = 0;
            _geomSnap = false;
            _coplanarOnShell = null;
            ClearStickySnap();
            _gripOrthoAxis = GripOrthoNone;
            _gripOrthoAnchor = GripOrthoAnchorNone;
            ClearFootingRectState();
        }

        /// <summary>
        /// Clears the footing rectangle data; called before each capture and from ClearEditState.
        /// </summary>
        private static void ClearFootingRectState()
        {
            _footingRectActive = false;
            _footingPrevVertex = _footingNextVertex = _footingOppVertex = 0;
            _footingPrevJoint = _footingNextJoint = _footingOppJoint = 0;
            _footingUx = _footingUy = _footingVx = _footingVy = 0.0;
            _footingOppX = _footingOppY = 0.0;
            _footingOrigPrevX = _footingOrigPrevY = 0.0;
            _footingOrigNextX = _footingOrigNextY = 0.0;
            _footingPreviewPrevX = _footingPreviewPrevY = 0.0;
            _footingPreviewNextX = _footingPreviewNextY = 0.0;
        }

        /// <summary>
        /// Forgets the remembered object snap. Its position fields are left as they are because
        /// every read of them is gated by _stickySnap.
        /// </summary>
        private static void ClearStickySnap()
        {
            _stickySnap = false;
            _stickyType = string.Empty;
            _stickyEntity = 0;
        }

        /// <summary>
        /// True while any drawing tool is active; grips then ignore clicks and hover.
        /// </summary>
        private static bool IsDrawBlocked()
        {
            return GlRoofDraw.IsDrawMode || GlShellDraw.IsDrawMode || GlStairDraw.IsDrawMode
                || GlFrameDraw.IsDrawMode || GlShearWallDraw.IsDrawMode || GlArchWallDraw.IsDrawMode
                || GlArchOpeningPlace.IsDrawMode || GlRailingDraw.IsDrawMode;
        }

        /// <summary>
        /// Wall and shear wall shells are treated as vertical: only their two top plan ends are
        /// grips, and the edit changes one segment instead of a polygon corner.
        /// </summary>
        private static bool IsVerticalFootprintShell(int shellType)
        {
            return shellType == (int)eShellType.eWall || shellType == (int)eShellType.eShearWall;
        }

        /// <summary>
        /// Shell types whose corners can be dragged; a selected shell of any other type blocks the
        /// grips.
        /// </summary>
        private static bool IsFootprintEditableType(int shellType)
        {
            return shellType == (int)eShellType.eFloor
                || shellType == (int)eShellType.eWall
                || shellType == (int)eShellType.eShearWall
                || shellType == (int)eShellType.eFooting;
        }

        /// <summary>
        /// Handles a left click in the 3D view and returns true when it consumed the click. While
        /// editing, the click updates the preview to the click position and then commits. While
        /// idle, it starts an edit when exactly one editable shell is selected and the click lands
        /// within GripHitRadiusPx of one of its grips. If editing becomes disallowed, a running
        /// edit is cancelled and the click consumed.
        /// </summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (IsDrawBlocked())
                return false;

            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
            {
                if (_editing)
                {
                    Cancel();
                    return true;
                }
                return false;
            }

            if (_editing)
            {
                // Commit at the click position rather than at the last mouse-move position.
                TryUpdatePreview(mouseX, mouseY, viewW, viewH);
                TryCommit();
                return true;
            }

            int shell;
            if (!TryGetSoleSelectedSlab(out shell))
                return false;

            int vert;
            if (!TryHitVertex(shell, mouseX, mouseY, out vert))
                return false;

            // Other grip editors are cancelled before this one takes over, so only one edit is
            // active.
            if (GlRoofFootprintGrip.IsEditing)
                GlRoofFootprintGrip.Cancel();
            if (GlStairPathGrip.IsEditing)
                GlStairPathGrip.Cancel();
            if (GlRailingPathGrip.IsEditing)
                GlRailingPathGrip.Cancel();
            if (GlArchWallBaseGrip.IsEditing)
                GlArchWallBaseGrip.Cancel();
            if (GlArchOpeningGrip.IsEditing)
                GlArchOpeningGrip.Cancel();

            // Outline vertices map to model joints; a vertex without a joint cannot be dragged.
            int joint = StructuralModelAnalysisBridge.GetShellJointNo(shell, vert);
            if (joint <= 0)
                return false;

            _shellIndex = shell;
            _vertex = vert;
            _jointIndex = joint;
            _editing = true;
            _hoverVertex = vert;
            // The preview starts exactly on the corner's current display position, so the first
            // frame shows no movement.
            _dx = StructuralModelAnalysisBridge.GetShellDX(shell);
            _dy = StructuralModelAnalysisBridge.GetShellDY(shell);
            _dz = StructuralModelAnalysisBridge.GetShellDZ(shell);
            _origX = StructuralModelAnalysisBridge.GetX(joint);
            _origY = StructuralModelAnalysisBridge.GetY(joint);
            _previewX = _origX + _dx;
            _previewY = _origY + _dy;
            _baseZ = StructuralModelAnalysisBridge.GetZ(joint) + _dz;

            // Order matters: the footing capture must come before ResolveAdjacentPlanPoints, which
            // reads _footingRectActive to choose the rectangle neighbours as adjacent points.
            CaptureCoplanarOnShell(shell, joint);
            CaptureFootingRectState(shell, vert);
            ResolveAdjacentPlanPoints(shell, vert);
            // Grip-selected shells still pass TryGetSoleSelectedSlab, and Cancel recognises this
            // mark when demoting the selection.
            StructuralModelAnalysisBridge.SetShellSelected(shell, (int)eSelection.eGripSlected);

            // NotifyLengthUiBegin opens MainForm's length input using _fixedX/_fixedY, which
            // ResolveAdjacentPlanPoints has just set.
            _ignoreNextLeftUp = true;
            NotifyLengthUiBegin();
            return true;
        }

        /// <summary>
        /// Asks FootingRectConstraint whether the grabbed corner can be edited as a rectangle
        /// corner. If not, footing mode stays off and the shell is edited as a free polygon. On
        /// success it stores the neighbour and opposite-corner data and starts the neighbour
        /// previews at their current display positions.
        /// </summary>
        private static void CaptureFootingRectState(int shell, int vert)
        {
            ClearFootingRectState();

            int prevVert;
            int nextVert;
            int oppVert;
            int prevJoint;
            int nextJoint;
            int oppJoint;
            double ux;
            double uy;
            double vx;
            double vy;
            double oppX;
            double oppY;
            double origPrevX;
            double origPrevY;
            double origNextX;
            double origNextY;
            if (!FootingRectConstraint.TryCaptureCornerEdit(
                shell,
                vert,
                out prevVert,
                out nextVert,
                out oppVert,
                out prevJoint,
                out nextJoint,
                out oppJoint,
                out ux,
                out uy,
                out vx,
                out vy,
                out oppX,
                out oppY,
                out origPrevX,
                out origPrevY,
                out origNextX,
                out origNextY))
                return;

            _footingRectActive = true;
            _footingPrevVertex = prevVert;
            _footingNextVertex = nextVert;
            _footingOppVertex = oppVert;
            _footingPrevJoint = prevJoint;
            _footingNextJoint = nextJoint;
            _footingOppJoint = oppJoint;
            _footingUx = ux;
            _footingUy = uy;
            _footingVx = vx;
            _footingVy = vy;
            _footingOppX = oppX;
            _footingOppY = oppY;
            _footingOrigPrevX = origPrevX;
            _footingOrigPrevY = origPrevY;
            _footingOrigNextX = origNextX;
            _footingOrigNextY = origNextY;

            _footingPreviewPrevX = origPrevX + _dx;
            _footingPreviewPrevY = origPrevY + _dy;
            _footingPreviewNextX = origNextX + _dx;
            _footingPreviewNextY = origNextY + _dy;
        }

        /// <summary>
        /// Rebuilds the two neighbour corners from the dragged corner, with the opposite corner
        /// held fixed. The dragged point goes in as model XY (offset removed) and the results come
        /// back as display XY (offset added). The computed neighbours also become the adjacent
        /// points for the rubber lines and the ortho anchors; the two edge outputs are not used
        /// here.
        /// </summary>
        private static void ApplyFootingRectToPreview()
        {
            if (!_footingRectActive)
                return;

            double pX;
            double pY;
            double nX;
            double nY;
            double edgeU;
            double edgeV;
            FootingRectConstraint.ComputeAdjacentFromDragged(
                _previewX - _dx,
                _previewY - _dy,
                _footingOppX,
                _footingOppY,
                _footingUx,
                _footingUy,
                _footingVx,
                _footingVy,
                out pX,
                out pY,
                out nX,
                out nY,
                out edgeU,
                out edgeV);
            _footingPreviewPrevX = pX + _dx;
            _footingPreviewPrevY = pY + _dy;
            _footingPreviewNextX = nX + _dx;
            _footingPreviewNextY = nY + _dy;
            _adjPrevX = _footingPreviewPrevX;
            _adjPrevY = _footingPreviewPrevY;
            _adjNextX = _footingPreviewNextX;
            _adjNextY = _footingPreviewNextY;
            _hasDualAdjacent = true;
        }

        /// <summary>
        /// Updates the hovered grip while idle and returns true when the hovered vertex changed,
        /// which tells the caller to repaint. During any grip edit or drawing tool it returns false
        /// without touching hover. When editing is not allowed, it clears hover and reports a
        /// change only if a grip was showing.
        /// </summary>
        public static bool UpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (_editing
                || GlArchWallBaseGrip.IsEditing
                || GlArchOpeningGrip.IsEditing
                || GlRoofFootprintGrip.IsEditing
                || GlStairPathGrip.IsEditing
                || GlRailingPathGrip.IsEditing)
                return false;
            if (IsDrawBlocked())
                return false;

            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
            {
                var wasHover = _hoverVertex;
                _hoverVertex = 0;
                return wasHover != 0;
            }

            // Hover is cleared first so every early return below leaves no grip hovered; the
            // result compares against the previous value.
            int prev = _hoverVertex;
            _hoverVertex = 0;

            int shell;
            if (!TryGetSoleSelectedSlab(out shell))
                return prev != 0;

            int vert;
            if (!TryHitVertex(shell, mouseX, mouseY, out vert))
                return prev != 0;

            _hoverVertex = vert;
            return prev != _hoverVertex;
        }

        /// <summary>
        /// Moves the preview to the cursor during an edit. First the neighbours and base Z are
        /// refreshed from the model and a point is picked on the horizontal plane at _baseZ. A
        /// nearby object snap replaces that point when snapping is on, and the ortho lock applies
        /// unless an object snap has priority. Typed length, the footing rectangle and the joint
        /// write follow. Returns true while editing even when no plane point could be picked; the
        /// preview then keeps its last position.
        /// </summary>
        public static bool TryUpdatePreview(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!_editing || _shellIndex <= 0 || _jointIndex <= 0)
                return false;

            int pc = StructuralModelAnalysisBridge.GetShellPointNumbers(_shellIndex);
            if (pc < 3 || _vertex < 1 || _vertex > pc)
                return false;

            // Neighbours and the fixed length end are reset on every move. In footing mode they
            // start from the grab-time corners, and ApplyFootingRectToPreview replaces them later
            // in this call.
            ResolveAdjacentPlanPoints(_shellIndex, _vertex);
            _baseZ = StructuralModelAnalysisBridge.GetZ(_jointIndex) + _dz;

            GlFrameOsnap.ClearPlaneFilter();
            // Snapping is restricted to the horizontal plane through _baseZ (normal +Z, tolerance
            // 0.02) so picks stay at the grip's height; the finally block removes the filter
            // again.
            GlFrameOsnap.SetPlaneFilter(0, 0, _baseZ, 0, 0, 1, 0.02);
            try
            {
                GlFrameOsnap.Result snap;
                if (!TryResolveFreePlanPick(mouseX, mouseY, viewW, viewH, out snap))
                    return true;

                var x = snap.X;
                var y = snap.Y;
                // Default to a plain work-plane point; the snap code below overrides these values
                // when it locks onto an object.
                _snapType = "WorkPlane";
                _snapEntity = 0;
                _geomSnap = false;
                bool snapOn = false;
                // Reading the snap setting can throw; it then counts as off.
                try { snapOn = Snap.Enabled == (int)AmsEnum.OnOff.On; } catch { }
                if (!snapOn)
                {
                    ClearStickySnap();
                }
                else
                {
                // Both thresholds are compared with squared pixel distances from ScreenDist2ToAms,
                // so 64 is a radius of 8 px to grab a snap point and 144 a radius of 12 px to
                // release it. Example: a snap point 10 px from the cursor (100) is not grabbed,
                // but one grabbed at 7 px (49) is kept until the cursor moves beyond 12 px.
                const float enterPx = 64f;
                const float leavePx = 144f;
                GlFrameOsnap.Result geomSnap;
                // A hit counts only when it is an object snap and not one of the edited shell's
                // own joints, which would pin the grip to its own corner.
                var osnapHit = GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH, _fixedX, _fixedY, _baseZ, false, out geomSnap)
                           && IsExternalGripSnap(geomSnap.LegacyType ?? string.Empty, geomSnap.EntityIndex);

                // With a remembered snap, a new candidate replaces it only when it is inside the
                // grab radius and closer by more than 0.25 squared pixels. This keeps two nearby
                // candidates from alternating.
                if (_stickySnap)
                {
                    var stickyD = ScreenDist2ToAms(mouseX, mouseY, _stickyX, _stickyY, _baseZ);
                    if (osnapHit)
                    {
                        var newD = ScreenDist2ToAms(mouseX, mouseY, geomSnap.X, geomSnap.Y, _baseZ);
                        if (newD <= enterPx && newD + 0.25f < stickyD)
                        {
                            _stickyX = geomSnap.X;
                            _stickyY = geomSnap.Y;
                            _stickyType = geomSnap.LegacyType ?? string.Empty;
                            _stickyEntity = geomSnap.EntityIndex;
                        }
                    }

                    // The remembered point is kept while the cursor stays within the release
                    // radius, even if the current osnap reports nothing or something else.
                    if (ScreenDist2ToAms(mouseX, mouseY, _stickyX, _stickyY, _baseZ) <= leavePx)
                    {
                        x = _stickyX;
                        y = _stickyY;
                        _snapType = _stickyType;
                        _snapEntity = _stickyEntity;
                        _geomSnap = true;
                    }
                    else
                        ClearStickySnap();
                }

                // With no remembered snap, or one just released, a fresh candidate is grabbed only
                // inside the smaller radius.
                if (!_stickySnap && osnapHit)
                {
                    var d0 = ScreenDist2ToAms(mouseX, mouseY, geomSnap.X, geomSnap.Y, _baseZ);
                    if (d0 <= enterPx)
                    {
                        _stickySnap = true;
                        _stickyX = geomSnap.X;
                        _stickyY = geomSnap.Y;
                        _stickyType = geomSnap.LegacyType ?? string.Empty;
                        _stickyEntity = geomSnap.EntityIndex;
                        x = geomSnap.X;
                        y = geomSnap.Y;
                        _snapType = _stickyType;
                        _snapEntity = _stickyEntity;
                        _geomSnap = true;
                    }
                }
                }

                // Endpoint, intersection, frame and joint snaps on other objects win over the
                // ortho lock, and the lock is cleared when such a snap applies.
                if (!HasPriorityGripObjectSnap())
                    ApplyGripOrthoConstraint(ref x, ref y);
                else
                {
                    _gripOrthoAxis = GripOrthoNone;
                    _gripOrthoAnchor = GripOrthoAnchorNone;
                }

                // Must follow the ortho step, so that the length overlay measures from the lock's
                // anchor when a lock is active.
                SyncGripLengthFixedEnd();
                _previewX = x;
                _previewY = y;
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }

            // These run after the plane filter is removed. Typed length comes first, then the
            // footing neighbours from the possibly corrected point, then the joint write that
            // makes the model show the preview.
            ApplyTypedLengthAngle();
            ApplyFootingRectToPreview();
            WritePreviewToJoint();
            return true;
        }

        /// <summary>
        /// Gets the cursor's point on the work plane, trying GlFrameOsnap's free pick first. If
        /// that misses, it casts a ray against the horizontal plane at _baseZ. The fallback result
        /// is tagged "WorkPlane" so it is never taken for an object snap.
        /// </summary>
        private static bool TryResolveFreePlanPick(int mouseX, int mouseY, int viewW, int viewH, out GlFrameOsnap.Result snap)
        {
            snap = default(GlFrameOsnap.Result);
            if (GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out snap) && snap.Hit)
                return true;

            double x;
            double y;
            if (!GlPick.TryRayHitDraderexZPlane(mouseX, mouseY, viewW, viewH, _baseZ, out x, out y))
                return false;

            snap = new GlFrameOsnap.Result
            {
                Hit = true,
                X = x,
                Y = y,
                Z = _baseZ,
                LegacyType = "WorkPlane"
            };
            return true;
        }

        /// <summary>
        /// Squared screen distance in pixels between the cursor and a display-space point. Returns
        /// float.MaxValue when the point cannot be projected, so it never passes a radius test.
        /// Example: a point projected at (110,205) with the cursor at (100,200) gives 100 + 25 =
        /// 125.
        /// </summary>
        private static float ScreenDist2ToAms(int mouseX, int mouseY, double ax, double ay, double az)
        {
            float px, py;
            if (!GlPick.TryProjectDraderexToClient(ax, ay, az, out px, out py))
                return float.MaxValue;
            float dx = px - mouseX;
            float dy = py - mouseY;
            return dx * dx + dy * dy;
        }

        // ------------------------------------------------------------------
        // API para MainForm (LengthEdit)
        // ------------------------------------------------------------------
        public static bool TryApplyTypedLengthNow()
        {
            if (!_editing)
                return false;
            ApplyTypedLengthAngle();
            ApplyFootingRectToPreview();
            WritePreviewToJoint();
            return true;
        }

        /// <summary>
        /// Finishes an edit. Every field it needs is copied to locals first, because ClearEditState
        /// wipes them before the model is changed. If the move would make an edge shorter than 0.01
        /// model units, the joints are put back and committed and nothing else changes. Otherwise
        /// the preview writes are undone without committing, and the final move goes through
        /// CommitFootingRectReshape or CommitReshapeLikePlan; the file is then marked changed and
        /// views refreshed. Returns true whenever an edit was running, even when the change is
        /// rejected.
        /// </summary>
        public static bool TryCommit()
        {
            if (!_editing)
                return false;

            var shell = _shellIndex;
            var vert = _vertex;
            var joint = _jointIndex;
            var x = _previewX;
            var y = _previewY;
            var ox = _origX;
            var oy = _origY;
            var dx = _dx;
            var dy = _dy;
            var coplanarJoints = _coplanarOnShell;
            var footingMaster = _footingRectActive;
            var footingPrevJoint = _footingPrevJoint;
            var footingNextJoint = _footingNextJoint;
            var footingOrigPrevX = _footingOrigPrevX;
            var footingOrigPrevY = _footingOrigPrevY;
            var footingOrigNextX = _footingOrigNextX;
            var footingOrigNextY = _footingOrigNextY;
            var footingUx = _footingUx;
            var footingUy = _footingUy;
            var footingVx = _footingVx;
            var footingVy = _footingVy;
            var footingOppX = _footingOppX;
            var footingOppY = _footingOppY;

            // Typed length and the footing constraint are applied once more, so the committed
            // point matches the typed input even if it changed after the last mouse move.
            ApplyTypedLengthAngle();
            ApplyFootingRectToPreview();
            x = _previewX;
            y = _previewY;
            // Neighbour targets in model XY; they are recomputed below in footing mode.
            var footingCommitPrevX = _footingPreviewPrevX - dx;
            var footingCommitPrevY = _footingPreviewPrevY - dy;
            var footingCommitNextX = _footingPreviewNextX - dx;
            var footingCommitNextY = _footingPreviewNextY - dy;

            ClearEditState();
            NotifyLengthUiEnd();

            // Returns without moving nodes when editing is not allowed at commit time.
            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
                return true;

            if (shell <= 0 || joint <= 0)
                return true;

            // If the shell no longer has a valid outline or the vertex is out of range, the edit
            // is dropped and the shell only returns to plain selection.
            int pc = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            if (pc < 3 || vert < 1 || vert > pc)
            {
                StructuralModelAnalysisBridge.SetShellSelected(shell, (int)eSelection.eYesSelected);
                return true;
            }

            int shellType = StructuralModelAnalysisBridge.GetShellType(shell);
            const double minEdgeLen = 0.01;
            bool tooShort;
            // The degeneracy check depends on the kind of shell. A footing uses the two rectangle
            // edge lengths returned with the recomputed neighbours, in the slots
            // ApplyFootingRectToPreview names edgeU/edgeV. A vertical wall checks the length
            // between its two plan grips. Any other shell checks the two outline edges that meet
            // at the dragged vertex.
            if (footingMaster)
            {
                double prevX;
                double prevY;
                FootingRectConstraint.ComputeAdjacentFromDragged(
                    x - dx,
                    y - dy,
                    footingOppX,
                    footingOppY,
                    footingUx,
                    footingUy,
                    footingVx,
                    footingVy,
                    out footingCommitPrevX,
                    out footingCommitPrevY,
                    out footingCommitNextX,
                    out footingCommitNextY,
                    out prevX,
                    out prevY);
                tooShort = FootingRectConstraint.EdgesTooShort(prevX, prevY, minEdgeLen);
            }
            else if (IsVerticalFootprintShell(shellType))
            {
                // Starts at the threshold itself, so when the other grip cannot be found the wall
                // passes the check, since 0.01 is not less than 0.01.
                var tooShortVertical = minEdgeLen;
                int otherVert;
                if (TryGetOtherPlanGripVertex(shell, vert, out otherVert))
                {
                    int otherJoint = StructuralModelAnalysisBridge.GetShellJointNo(shell, otherVert);
                    var otherX = StructuralModelAnalysisBridge.GetX(otherJoint) + dx;
                    var otherY = StructuralModelAnalysisBridge.GetY(otherJoint) + dy;
                    tooShortVertical = Math.Sqrt((x - otherX) * (x - otherX) + (y - otherY) * (y - otherY));
                }

                tooShort = tooShortVertical < minEdgeLen;
            }
            else
            {
                // Neighbour vertices wrap around the outline: with 4 corners, vertex 1 has
                // neighbours 4 and 2, and vertex 4 has neighbours 3 and 1.
                var prev0 = vert == 1 ? pc : vert - 1;
                var next0 = vert == pc ? 1 : vert + 1;
                int jPrev = StructuralModelAnalysisBridge.GetShellJointNo(shell, prev0);
                int jNext = StructuralModelAnalysisBridge.GetShellJointNo(shell, next0);
                var pX = StructuralModelAnalysisBridge.GetX(jPrev) + dx;
                var pY = StructuralModelAnalysisBridge.GetY(jPrev) + dy;
                var nX = StructuralModelAnalysisBridge.GetX(jNext) + dx;
                var nY = StructuralModelAnalysisBridge.GetY(jNext) + dy;
                var lenPrev = Math.Sqrt((x - pX) * (x - pX) + (y - pY) * (y - pY));
                var lenNext = Math.Sqrt((x - nX) * (x - nX) + (y - nY) * (y - nY));
                tooShort = lenPrev < minEdgeLen || lenNext < minEdgeLen;
            }

            // Rejected: restore the grab-time XY and commit it, so the model ends where it
            // started.
            if (tooShort)
            {
                RestorePlanXyOnJoints(coplanarJoints, joint, ox, oy, true);
                if (footingMaster)
                    RestoreFootingAdjacentOrig(footingPrevJoint, footingNextJoint,
                        footingOrigPrevX, footingOrigPrevY, footingOrigNextX, footingOrigNextY, true);
                StructuralModelAnalysisBridge.SetShellSelected(shell, (int)eSelection.eYesSelected);
                try { AmsDraw.MakeAllSurfaceShells(); } catch { }
                try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
                return true;
            }

            // Accepted: the preview writes are undone without committing, so the following
            // MoveNode calls start from the original positions.
            RestorePlanXyOnJoints(coplanarJoints, joint, ox, oy, false);
            if (footingMaster)
            {
                RestoreFootingAdjacentOrig(footingPrevJoint, footingNextJoint,
                    footingOrigPrevX, footingOrigPrevY, footingOrigNextX, footingOrigNextY, false);
                CommitFootingRectReshape(
                    shell,
                    joint,
                    x - dx,
                    y - dy,
                    footingPrevJoint,
                    footingCommitPrevX,
                    footingCommitPrevY,
                    footingNextJoint,
                    footingCommitNextX,
                    footingCommitNextY);
            }
            else
            {
                CommitReshapeLikePlan(shell, joint, x - dx, y - dy);
            }

            StructuralModelAnalysisBridge.SetShellSelected(shell, (int)eSelection.eYesSelected);
            // Marks the document as changed and writes temp files; exceptions there are swallowed
            // so the commit still refreshes the views.
            Myglobals.TheFileIsChanged = 1;
            try
            {
                var mf = MainForm.TryGetMainForm();
                if (mf != null && !mf.IsDisposed)
                    mf.MakeTempFiles(false);
            }
            catch { }
            try
            {
                // Targeted refresh for the edited shell only; if it throws, a full refresh is
                // tried instead.
                RenderForm.RefreshAllOpenAfterSlabUpdates(new List<int> { shell });
                RenderForm.ScheduleDeferredGdiViewsRefreshOnly();
            }
            catch
            {
                try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
            }
            return true;
        }

        /// <summary>
        /// Writes the footing neighbour joints back to the given model XY, committing each one when
        /// asked. A joint of 0 is skipped, and the next joint is skipped when it equals the
        /// previous one so it is not written twice.
        /// </summary>
        private static void RestoreFootingAdjacentOrig(
            int prevJoint,
            int nextJoint,
            double prevX,
            double prevY,
            double nextX,
            double nextY,
            bool commit)
        {
            if (prevJoint > 0)
            {
                StructuralModelAnalysisBridge.SetX(prevJoint, prevX);
                StructuralModelAnalysisBridge.SetY(prevJoint, prevY);
                if (commit)
                    StructuralModelMutationService.CommitJoint(prevJoint);
            }

            if (nextJoint > 0 && nextJoint != prevJoint)
            {
                StructuralModelAnalysisBridge.SetX(nextJoint, nextX);
                StructuralModelAnalysisBridge.SetY(nextJoint, nextY);
                if (commit)
                    StructuralModelMutationService.CommitJoint(nextJoint);
            }
        }

        /// <summary>
        /// Applies a footing move. The dragged corner and its two neighbours are moved in plan,
        /// each keeping its own Z, and repeated joints are skipped. The shell is marked
        /// watch-selected before the moves. Afterwards the joint cleanup and the surface frame and
        /// shell rebuilds run, each guarded against exceptions.
        /// </summary>
        private static void CommitFootingRectReshape(
            int shellIndex,
            int dragJoint,
            double dragX,
            double dragY,
            int prevJoint,
            double prevX,
            double prevY,
            int nextJoint,
            double nextX,
            double nextY)
        {
            if (shellIndex <= 0 || dragJoint <= 0)
                return;

            StructuralModelAnalysisBridge.SetShellSelected(shellIndex, (int)eSelection.eWatchSlected);
            AmsDraw.MoveNode(dragJoint, dragX, dragY, StructuralModelAnalysisBridge.GetZ(dragJoint));
            if (prevJoint > 0 && prevJoint != dragJoint)
                AmsDraw.MoveNode(prevJoint, prevX, prevY, StructuralModelAnalysisBridge.GetZ(prevJoint));
            if (nextJoint > 0 && nextJoint != dragJoint && nextJoint != prevJoint)
                AmsDraw.MoveNode(nextJoint, nextX, nextY, StructuralModelAnalysisBridge.GetZ(nextJoint));
            try { Form1Modules.DeleteJoints(); } catch { }
            try { AmsDraw.MakeAllSurfaceFrames(); } catch { }
            try { AmsDraw.MakeAllSurfaceShells(); } catch { }
        }

        /// <summary>
        /// Moves the dragged joint to model XY (x, y) and carries along joints of connected walls
        /// at the same plan position. It counts connected frames and shells marked watch-selected;
        /// the edited shell is marked just before. If that count is nonzero and differs from twice
        /// the frame count, the selected-walls branch runs; otherwise the search branch runs.
        /// </summary>
        private static void CommitReshapeLikePlan(int shellIndex, int joint, double x, double y)
        {
            if (shellIndex <= 0 || joint <= 0)
                return;

            StructuralModelAnalysisBridge.SetShellSelected(shellIndex, (int)eSelection.eWatchSlected);

            var selectedSlabPlan = 0;
            var connectedSlabPlan = 0;
            for (var b = 1; b <= StructuralModelAnalysisBridge.GetBeamConnectionCount(joint); b++)
            {
                var fr = StructuralModelAnalysisBridge.GetConnectedFrameIndex(joint, b);
                if (StructuralModelAnalysisBridge.GetFrameSelected(fr) == (int)eSelection.eWatchSlected)
                    connectedSlabPlan++;
            }

            for (var rs = 1; rs <= StructuralModelAnalysisBridge.GetShellConnectionCount(joint); rs++)
            {
                var shs = StructuralModelAnalysisBridge.GetConnectedShellIndex(joint, rs);
                if (StructuralModelAnalysisBridge.GetShellSelected(shs) == (int)eSelection.eWatchSlected)
                    connectedSlabPlan++;
            }

            // Example: a joint with 2 connected frames and 1 watch-selected shell gives a count of
            // 1, which differs from 4, so the selected-walls branch runs. With no watch-selected
            // elements the count is 0 and the search branch runs.
            var nJointShell = StructuralModelAnalysisBridge.GetBeamConnectionCount(joint);
            if (connectedSlabPlan != 0 && connectedSlabPlan != nJointShell * 2)
                selectedSlabPlan = 1;

            // Search branch: a breadth-first walk from the dragged joint over connected wall
            // shells. It collects joints that share the dragged joint's plan position within 1e-3,
            // taking at most one new joint per wall for each visited joint. qj is a 1-based queue
            // and qn is its length.
            if (selectedSlabPlan == 0)
            {
                var nObSlost = StructuralModelAnalysisBridge.GetShellConnectionCount(joint) > 0 ? 1 : 0;
                var qn = 1;
                var qj = new int[StructuralModelAnalysisBridge.GetJointCount() + 1];
                qj[1] = joint;
                for (var qh = 1; qh <= qn; qh++)
                {
                    var th = qj[qh];
                    var dj = StructuralModelAnalysisBridge.GetShellConnectionCount(th);
                    for (var i = 1; i <= dj; i++)
                    {
                        var wl = StructuralModelAnalysisBridge.GetConnectedShellIndex(th, i);
                        // Only wall shells carry coincident joints along.
                        if (StructuralModelAnalysisBridge.GetShellType(wl) != (int)eShellType.eWall)
                            continue;
                        for (var j = 1; j <= StructuralModelAnalysisBridge.GetShellPointNumbers(wl); j++)
                        {
                            var neighbor = StructuralModelAnalysisBridge.GetShellJointNo(wl, j);
                            if (neighbor == joint)
                                continue;
                            // Coincidence is tested against the dragged joint's own plan position,
                            // which was restored to its grab-time XY before this call.
                            if (Math.Abs(StructuralModelAnalysisBridge.GetX(joint) - StructuralModelAnalysisBridge.GetX(neighbor)) >= 1e-3
                                || Math.Abs(StructuralModelAnalysisBridge.GetY(joint) - StructuralModelAnalysisBridge.GetY(neighbor)) >= 1e-3)
                                continue;
                            var dup = false;
                            for (var k = 1; k <= qn; k++)
                            {
                                if (qj[k] == neighbor)
                                {
                                    dup = true;
                                    break;
                                }
                            }

                            if (dup)
                                continue;
                            qn++;
                            qj[qn] = neighbor;
                            // Stops at the first new coincident joint found on this wall.
                            break;
                        }
                    }
                }

                // When the joint has any connected shell, all collected joints move to the same
                // plan point, each keeping its Z; otherwise only the dragged joint moves.
                if (nObSlost == 1)
                {
                    for (var n = 1; n <= qn; n++)
                    {
                        var ilost = qj[n];
                        AmsDraw.MoveNode(ilost, x, y, StructuralModelAnalysisBridge.GetZ(ilost));
                    }
                }
                else
                {
                    AmsDraw.MoveNode(joint, x, y, StructuralModelAnalysisBridge.GetZ(joint));
                }
            }
            else
            {
                // Selected-walls branch: for each connected wall that is watch-selected, find its
                // first other joint at the same plan position. Every other shell attached to that
                // joint is deselected, and the joint is moved. The dragged joint is moved last.
                for (var r = 1; r <= StructuralModelAnalysisBridge.GetShellConnectionCount(joint); r++)
                {
                    var ws = StructuralModelAnalysisBridge.GetConnectedShellIndex(joint, r);
                    if (StructuralModelAnalysisBridge.GetShellType(ws) != (int)eShellType.eWall ||
                        StructuralModelAnalysisBridge.GetShellSelected(ws) != (int)eSelection.eWatchSlected)
                        continue;

                    for (var thn = 1; thn <= StructuralModelAnalysisBridge.GetShellPointNumbers(ws); thn++)
                    {
                        var thnp = StructuralModelAnalysisBridge.GetShellJointNo(ws, thn);
                        if (thnp == joint)
                            continue;

                        if (Math.Abs(StructuralModelAnalysisBridge.GetX(joint) - StructuralModelAnalysisBridge.GetX(thnp)) >= 1e-3
                            || Math.Abs(StructuralModelAnalysisBridge.GetY(joint) - StructuralModelAnalysisBridge.GetY(thnp)) >= 1e-3)
                            continue;

                        for (var nyh = 1; nyh <= StructuralModelAnalysisBridge.GetShellConnectionCount(thnp); nyh++)
                        {
                            var shyh = StructuralModelAnalysisBridge.GetConnectedShellIndex(thnp, nyh);
                            if (ws != shyh)
                                StructuralModelAnalysisBridge.SetShellSelected(shyh, (int)eSelection.eNoSelected);
                        }

                        AmsDraw.MoveNode(thnp, x, y, StructuralModelAnalysisBridge.GetZ(thnp));
                        break;
                    }
                }

                AmsDraw.MoveNode(joint, x, y, StructuralModelAnalysisBridge.GetZ(joint));
            }

            // Cleanup and rebuild after the moves; each step swallows its own exceptions so the
            // later steps still run.
            try { Form1Modules.DeleteJoints(); } catch { }
            try { AmsDraw.MakeAllSurfaceFrames(); } catch { }
            try { AmsDraw.MakeAllSurfaceShells(); } catch { }
        }

        /// <summary>
        /// Draws the length readout along the segment from the fixed end to the preview point at
        /// _baseZ. Does nothing for viewports smaller than 2 px or when the overlay is inactive.
        /// </summary>
        public static void DrawLengthOverlay(int vw, int vh)
        {
            if (vw < 2 || vh < 2 || !IsLengthOverlayActive())
                return;
            GlFrameDrawAngleOverlay.DrawHorizontalSegmentWorldOverlay(
                _fixedX, _fixedY, _baseZ, _previewX, _previewY, _baseZ, vw, vh);
        }

        /// <summary>
        /// Gives MainForm the screen position for its length input box and the current segment
        /// length, for the same segment DrawLengthOverlay shows. Outputs are 0 and the result is
        /// false when the overlay is inactive.
        /// </summary>
        public static bool TryGetLengthInputLayout(
            int vw,
            int vh,
            int boxW,
            int boxH,
            out int left,
            out int top,
            out double length)
        {
            left = top = 0;
            length = 0;
            if (!IsLengthOverlayActive())
                return false;
            return GlFrameDrawAngleOverlay.TryGetHorizontalSegmentLengthLayout(
                _fixedX, _fixedY, _baseZ, _previewX, _previewY, _baseZ, vw, vh, boxW, boxH, out left, out top, out length);
        }

        /// <summary>
        /// Per-frame drawing entry. Draws the edit preview while editing, otherwise the grips of
        /// the sole selected editable shell, and nothing when editing is not allowed.
        /// </summary>
        public static void Draw()
        {
            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
                return;

            if (_editing)
            {
                DrawEditing();
                return;
            }

            int shell;
            if (!TryGetSoleSelectedSlab(out shell))
                return;
            DrawIdleGrips(shell);
        }

        /// <summary>
        /// Idle grips: a dashed outline through all corners in world space, then round markers in a
        /// screen-space overlay. Vertical walls get markers only on their two plan grip vertices,
        /// and nothing at all if those cannot be found. Corners that do not project, or that lie
        /// more than 8 px outside the viewport, get no marker.
        /// </summary>
        private static void DrawIdleGrips(int shell)
        {
            int pc = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            if (pc < 3)
                return;

            double dx = StructuralModelAnalysisBridge.GetShellDX(shell);
            double dy = StructuralModelAnalysisBridge.GetShellDY(shell);
            double dz = StructuralModelAnalysisBridge.GetShellDZ(shell);

            var commitShellType = StructuralModelAnalysisBridge.GetShellType(shell);
            bool isVerticalWall = IsVerticalFootprintShell(commitShellType);
            int vA = 0, vB = 0;
            if (isVerticalWall && !TryGetPlanGripVertices(shell, out vA, out vB))
                return;

            // Display-space corner arrays, indexed from 1 to match vertex numbers.
            double[] wx = new double[pc + 1];
            double[] wy = new double[pc + 1];
            double[] wz = new double[pc + 1];
            for (int i = 1; i <= pc; i++)
            {
                int jn = StructuralModelAnalysisBridge.GetShellJointNo(shell, i);
                wx[i] = StructuralModelAnalysisBridge.GetX(jn) + dx;
                wy[i] = StructuralModelAnalysisBridge.GetY(jn) + dy;
                wz[i] = StructuralModelAnalysisBridge.GetZ(jn) + dz;
            }

            // Depth test and depth writes are off inside the pushed attributes, so the outline
            // shows through the model.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);

            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, 0x00FF);
            Gl.glLineWidth(1.6f);
            Gl.glColor4f(0.2f, 0.55f, 0.3f, 0.85f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int i = 1; i <= pc; i++)
                Vertex(wx[i], wy[i], wz[i]);
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glLineWidth(1f);

            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glPopAttrib();

            // Only vertices that get markers are projected; ok[i] stays false for the others and
            // for failed projections.
            float[] sxs = new float[pc + 1];
            float[] sys = new float[pc + 1];
            bool[] ok = new bool[pc + 1];
            for (int i = 1; i <= pc; i++)
            {
                if (isVerticalWall && i != vA && i != vB)
                    continue;
                ok[i] = GlPick.TryProjectDraderexToClient(wx[i], wy[i], wz[i], out sxs[i], out sys[i]);
            }

            float vpW, vpH;
            if (!TryBeginScreenOverlay(out vpW, out vpH))
                return;
            try
            {
                for (int i = 1; i <= pc; i++)
                {
                    if (!ok[i])
                        continue;
                    float sx = sxs[i];
                    float sy = sys[i];
                    if (sx < -8f || sy < -8f || sx > vpW + 8f || sy > vpH + 8f)
                        continue;

                    // The vertex under the cursor is drawn in the highlight colour.
                    DrawEndGripScreen(sx, sy, EndGripPx, _hoverVertex == i);
                }
            }
            finally
            {
                EndScreenOverlay();
            }
        }

        /// <summary>
        /// Chooses the edit preview by shell type: vertical walls draw as a wall segment with
        /// thickness, other shells as a slab solid.
        /// </summary>
        private static void DrawEditing()
        {
            if (_shellIndex <= 0)
                return;

            int pc = StructuralModelAnalysisBridge.GetShellPointNumbers(_shellIndex);
            if (pc < 3)
                return;

            int editShellType = StructuralModelAnalysisBridge.GetShellType(_shellIndex);
            if (IsVerticalFootprintShell(editShellType))
            {
                DrawEditingShearWall();
                return;
            }

            DrawEditingSlab();
        }

        /// <summary>
        /// Slab edit preview. It draws the ortho guide and the solid outline twice, purple at the
        /// original position and blue at the preview. Dashed orange rubber lines run from the
        /// neighbours to the dragged point. The snap marker appears when an external object snap
        /// applies, and the grip is drawn highlighted at the preview point.
        /// </summary>
        private static void DrawEditingSlab()
        {
            if (_shellIndex <= 0)
                return;

            int pc = StructuralModelAnalysisBridge.GetShellPointNumbers(_shellIndex);
            if (pc < 3)
                return;

            DrawGripOrthoGuide();
            DrawSlabOutlinePreview(true, 0.55f, 0.35f, 0.85f);
            DrawSlabOutlinePreview(false, 0.05f, 0.30f, 0.95f);

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);

            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, 0x00FF);
            Gl.glLineWidth(2f);
            Gl.glColor4f(0.95f, 0.55f, 0.08f, 0.95f);
            Gl.glBegin(Gl.GL_LINES);
            // The previous neighbour always gets a line; the next one only when it is a distinct
            // point.
            Vertex(_adjPrevX, _adjPrevY, _baseZ);
            Vertex(_previewX, _previewY, _baseZ);
            if (_hasDualAdjacent)
            {
                Vertex(_adjNextX, _adjNextY, _baseZ);
                Vertex(_previewX, _previewY, _baseZ);
            }
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glLineWidth(1f);

            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glPopAttrib();

            if (ShouldDrawOsnapMarker())
                GlSnapMarkers.Draw(_previewX, _previewY, _baseZ, _snapType, true);

            float psx, psy;
            if (GlPick.TryProjectDraderexToClient(_previewX, _previewY, _baseZ, out psx, out psy))
            {
                float vpW, vpH;
                if (TryBeginScreenOverlay(out vpW, out vpH))
                {
                    try
                    {
                        // The grip is skipped when it falls more than 8 px outside the viewport.
                        if (psx >= -8f && psy >= -8f && psx <= vpW + 8f && psy <= vpH + 8f)
                            DrawEndGripScreen(psx, psy, EndGripPx, true);
                    }
                    finally { EndScreenOverlay(); }
                }
            }
        }

        /// <summary>
        /// Draws the shell as a solid outline. Each corner comes from GetCornerForOutline, which
        /// gives the original or preview position for the edited corners. EnhancedSlabSolidBuilder
        /// then turns the plan loop into bottom and top face loops using the shell's thickness and
        /// mapping. Draws nothing when the thickness or the face loops cannot be built.
        /// </summary>
        private static void DrawSlabOutlinePreview(bool useOrigForDragged, float cr, float cg, float cb)
        {
            double thickness;
            int mapping;
            if (!EnhancedSlabSolidBuilder.TryGetThickness(_shellIndex, out thickness, out mapping))
                return;

            int corners = StructuralModelAnalysisBridge.GetShellPointNumbers(_shellIndex);
            if (corners < 3)
                return;

            var planXy = new List<GeometryPoint3>(corners);
            for (int i = 1; i <= corners; i++)
            {
                double px;
                double py;
                double pz;
                GetCornerForOutline(i, useOrigForDragged, out px, out py, out pz);
                planXy.Add(new GeometryPoint3(px, py, pz));
            }

            List<GeometryPoint3> bottom;
            List<GeometryPoint3> top;
            if (!EnhancedSlabSolidBuilder.TryBuildFaceLoops(mapping, thickness, planXy, out bottom, out top))
                return;

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_HINT_BIT);
            try
            {
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDisable(Gl.GL_LINE_STIPPLE);
                Gl.glEnable(Gl.GL_LINE_SMOOTH);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glLineWidth(2f);
                Gl.glColor4f(cr, cg, cb, 1f);
                DrawFaceLoop(bottom);
                DrawFaceLoop(top);
                // Vertical edges join bottom and top points with the same index.
                Gl.glBegin(Gl.GL_LINES);
                for (int i = 0; i < bottom.Count; i++)
                {
                    var bp = bottom[i];
                    var tp = top[i];
                    Vertex(bp.X, bp.Y, bp.Z);
                    Vertex(tp.X, tp.Y, tp.Z);
                }
                Gl.glEnd();
            }
            finally
            {
                // Depth state is restored explicitly in finally, before the attributes are popped.
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glPopAttrib();
            }
        }

        /// <summary>
        /// Draws a closed loop through a face's points; loops of fewer than 3 points are skipped.
        /// </summary>
        private static void DrawFaceLoop(IList<GeometryPoint3> face)
        {
            if (face == null || face.Count < 3)
                return;
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int i = 0; i < face.Count; i++)
            {
                var p = face[i];
                Vertex(p.X, p.Y, p.Z);
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Display-space position of outline corner pointIndex for the outline preview. The dragged
        /// vertex gives its grab-time or preview position. In footing mode the two neighbours do
        /// the same. Every other corner is read from the model. The dragged and footing corners use
        /// _baseZ as their Z.
        /// </summary>
        private static void GetCornerForOutline(
            int pointIndex,
            bool useOrigForDragged,
            out double x,
            out double y,
            out double z)
        {
            if (pointIndex == _vertex && useOrigForDragged)
            {
                x = _origX + _dx;
                y = _origY + _dy;
                z = _baseZ;
            }
            else if (pointIndex == _vertex)
            {
                x = _previewX;
                y = _previewY;
                z = _baseZ;
            }
            else
            {
                if (_footingRectActive)
                {
                    if (pointIndex == _footingPrevVertex)
                    {
                        if (useOrigForDragged)
                        {
                            x = _footingOrigPrevX + _dx;
                            y = _footingOrigPrevY + _dy;
                        }
                        else
                        {
                            x = _footingPreviewPrevX;
                            y = _footingPreviewPrevY;
                        }

                        z = _baseZ;
                        return;
                    }

                    if (pointIndex == _footingNextVertex)
                    {
                        if (useOrigForDragged)
                        {
                            x = _footingOrigNextX + _dx;
                            y = _footingOrigNextY + _dy;
                        }
                        else
                        {
                            x = _footingPreviewNextX;
                            y = _footingPreviewNextY;
                        }

                        z = _baseZ;
                        return;
                    }
                }

                GetCorner(pointIndex, out x, out y, out z);
            }
        }

        /// <summary>
        /// Wall edit preview: the ortho guide, then the wall outline at the original and at the
        /// preview position, drawn by GlArchWallBaseGrip with half the wall thickness. A dashed
        /// rubber line runs from the other grip end to the preview point, then the snap marker and
        /// the highlighted grip are drawn as for slabs.
        /// </summary>
        private static void DrawEditingShearWall()
        {
            DrawGripOrthoGuide();

            double x1;
            double y1;
            double zBot1;
            double zTop1;
            double x2;
            double y2;
            double zBot2;
            double zTop2;
            double half;
            if (TryGetVerticalShellOutlineEnds(
                    _shellIndex,
                    true,
                    out x1,
                    out y1,
                    out zBot1,
                    out zTop1,
                    out x2,
                    out y2,
                    out zBot2,
                    out zTop2,
                    out half))
            {
                GlArchWallBaseGrip.DrawWallOutlinePreview(
                    x1, y1, zBot1, x2, y2, zBot2, zTop1, zTop2, half,
                    0.55f, 0.35f, 0.85f);
            }

            if (TryGetVerticalShellOutlineEnds(
                    _shellIndex,
                    false,
                    out x1,
                    out y1,
                    out zBot1,
                    out zTop1,
                    out x2,
                    out y2,
                    out zBot2,
                    out zTop2,
                    out half))
            {
                GlArchWallBaseGrip.DrawWallOutlinePreview(
                    x1, y1, zBot1, x2, y2, zBot2, zTop1, zTop2, half,
                    0.05f, 0.30f, 0.95f);
            }

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);

            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, 0x00FF);
            Gl.glLineWidth(2f);
            Gl.glColor4f(0.95f, 0.55f, 0.08f, 0.95f);
            Gl.glBegin(Gl.GL_LINES);
            Vertex(_adjPrevX, _adjPrevY, _baseZ);
            Vertex(_previewX, _previewY, _baseZ);
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glLineWidth(1f);

            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glPopAttrib();

            if (ShouldDrawOsnapMarker())
                GlSnapMarkers.Draw(_previewX, _previewY, _baseZ, _snapType, true);

            float psx, psy;
            if (GlPick.TryProjectDraderexToClient(_previewX, _previewY, _baseZ, out psx, out psy))
            {
                float vpW, vpH;
                if (TryBeginScreenOverlay(out vpW, out vpH))
                {
                    try
                    {
                        if (psx >= -8f && psy >= -8f && psx <= vpW + 8f && psy <= vpH + 8f)
                            DrawEndGripScreen(psx, psy, EndGripPx, true);
                    }
                    finally { EndScreenOverlay(); }
                }
            }
        }

        /// <summary>
        /// Display-space position of an outline corner read from the model, adding the shell offset
        /// captured at grab time.
        /// </summary>
        private static void GetCorner(int pointIndex, out double x, out double y, out double z)
        {
            int jn = StructuralModelAnalysisBridge.GetShellJointNo(_shellIndex, pointIndex);
            x = StructuralModelAnalysisBridge.GetX(jn) + _dx;
            y = StructuralModelAnalysisBridge.GetY(jn) + _dy;
            z = StructuralModelAnalysisBridge.GetZ(jn) + _dz;
        }

        /// <summary>
        /// Writes the preview into the model without committing, so the rest of the view shows the
        /// moved corner live. All coplanar joints of the dragged corner get the same model XY, and
        /// in footing mode the two neighbour joints get their preview positions too. Z is never
        /// changed here.
        /// </summary>
        private static void WritePreviewToJoint()
        {
            if (_jointIndex <= 0)
                return;
            var px = _previewX - _dx;
            var py = _previewY - _dy;
            if (_coplanarOnShell != null && _coplanarOnShell.Length > 0)
            {
                for (int i = 0; i < _coplanarOnShell.Length; i++)
                {
                    var joint = _coplanarOnShell[i];
                    if (joint <= 0)
                        continue;
                    StructuralModelAnalysisBridge.SetX(joint, px);
                    StructuralModelAnalysisBridge.SetY(joint, py);
                }
            }
            else
            {
                StructuralModelAnalysisBridge.SetX(_jointIndex, px);
                StructuralModelAnalysisBridge.SetY(_jointIndex, py);
            }

            if (!_footingRectActive)
                return;

            if (_footingPrevJoint > 0)
            {
                StructuralModelAnalysisBridge.SetX(_footingPrevJoint, _footingPreviewPrevX - _dx);
                StructuralModelAnalysisBridge.SetY(_footingPrevJoint, _footingPreviewPrevY - _dy);
            }

            if (_footingNextJoint > 0 && _footingNextJoint != _footingPrevJoint)
            {
                StructuralModelAnalysisBridge.SetX(_footingNextJoint, _footingPreviewNextX - _dx);
                StructuralModelAnalysisBridge.SetY(_footingNextJoint, _footingPreviewNextY - _dy);
            }
        }

        /// <summary>
        /// Lets MainForm adjust the preview point by a typed length or angle measured from
        /// _fixedX/_fixedY; the point is passed by ref and copied back. A missing form or any
        /// exception leaves the preview unchanged.
        /// </summary>
        private static void ApplyTypedLengthAngle()
        {
            try
            {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf == null || mf.IsDisposed)
                    return;
                double px = _previewX;
                double py = _previewY;
                mf.ApplyGlRoofGripLengthAngle(_fixedX, _fixedY, ref px, ref py);
                _previewX = px;
                _previewY = py;
            }
            catch { }
        }

        /// <summary>
        /// Opens MainForm's length input with the current segment length. Example: fixed end (0,0)
        /// and preview (3,4) give 5.
        /// </summary>
        private static void NotifyLengthUiBegin()
        {
            try
            {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf == null || mf.IsDisposed) return;
                double currentLen = Math.Sqrt(
                    (_previewX - _fixedX) * (_previewX - _fixedX) +
                    (_previewY - _fixedY) * (_previewY - _fixedY));
                mf.BeginGlRoofGripLengthUi(currentLen);
            }
            catch { }
        }

        /// <summary>
        /// Closes the length input; exceptions are ignored so ending an edit does not fail here.
        /// </summary>
        private static void NotifyLengthUiEnd()
        {
            try
            {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null)
                    mf.EndGlRoofGripLengthUi();
            }
            catch { }
        }

        /// <summary>Um único slab/parede/footing selecionado (ou ghost); sem misturar com outros tipos.</summary>
        private static bool TryGetSoleSelectedSlab(out int shellIndex)
        {
            // Scans visible shells selected as yes or grip. A selected shell of a non-editable
            // type ends the scan with false at once, and a second match also fails. A single match
            // is then checked against selections of other kinds.
            shellIndex = 0;
            var matches = 0;
            var pick = 0;
            var n = StructuralModelAnalysisBridge.GetShellCount();
            for (var i = 1; i <= n; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(i) != (int)eVisible.eVisible)
                    continue;
                var sel = StructuralModelAnalysisBridge.GetShellSelected(i);
                if (sel != (int)eSelection.eYesSelected && sel != (int)eSelection.eGripSlected)
                    continue;
                var st = StructuralModelAnalysisBridge.GetShellType(i);
                if (!IsFootprintEditableType(st))
                    return false;
                matches++;
                pick = i;
                if (matches > 1)
                    return false;
            }

            if (matches != 1)
                return false;

            if (HasOtherSelectionKinds(pick))
                return false;

            shellIndex = pick;
            return true;
        }

        /// <summary>
        /// True when anything besides ignoreShell is selected. That means a visible architectural
        /// shell, roof or stair selected or grip-selected, any frame marked selected (grip state is
        /// not checked for frames), or another structural shell selected or grip-selected, with no
        /// visibility check for these.
        /// </summary>
        private static bool HasOtherSelectionKinds(int ignoreShell)
        {
            for (var s = 1; s <= ShellArch.Number; s++)
            {
                if (!ShellArchStoreAccess.TryGetShellArch(s, out var sa) || sa == null)
                    continue;
                if (sa.Visible == (int)eVisible.eVisible
                    && (sa.Selected == (int)eSelection.eYesSelected || sa.Selected == (int)eSelection.eGripSlected))
                    return true;
            }

            for (var r = 1; r <= Roof.Number; r++)
            {
                if (!RoofStoreAccess.TryGet(r, out var ro) || ro == null)
                    continue;
                if (ro.Visible == (int)eVisible.eVisible
                    && (ro.Selected == (int)eSelection.eYesSelected || ro.Selected == (int)eSelection.eGripSlected))
                    return true;
            }

            for (var st = 1; st <= Stair.Number; st++)
            {
                if (!StairStoreAccess.TryGetStair(st, out var stair) || stair == null)
                    continue;
                if (stair.Visible == (int)eVisible.eVisible
                    && (stair.Selected == (int)eSelection.eYesSelected || stair.Selected == (int)eSelection.eGripSlected))
                    return true;
            }

            var nf = StructuralModelAnalysisBridge.GetFrameCount();
            for (var f = 1; f <= nf; f++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(f) == (int)eSelection.eYesSelected)
                    return true;
            }

            var ns = StructuralModelAnalysisBridge.GetShellCount();
            for (var s = 1; s <= ns; s++)
            {
                if (s == ignoreShell)
                    continue;
                var sh = StructuralModelAnalysisBridge.GetShellSelected(s);
                if (sh == (int)eSelection.eYesSelected || sh == (int)eSelection.eGripSlected)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the grip nearest the cursor on screen by projecting each candidate vertex, and
        /// succeeds only within GripHitRadiusPx. Example: a corner projected 15 px away gives 225,
        /// under 484, and is hit; at 23 px (529) it is not. For vertical walls only the two plan
        /// grip vertices are candidates.
        /// </summary>
        private static bool TryHitVertex(int shell, int mouseX, int mouseY, out int vertex)
        {
            vertex = 0;
            int pc = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            if (pc < 3)
                return false;

            double dx = StructuralModelAnalysisBridge.GetShellDX(shell);
            double dy = StructuralModelAnalysisBridge.GetShellDY(shell);
            double dz = StructuralModelAnalysisBridge.GetShellDZ(shell);

            var hitShellType = StructuralModelAnalysisBridge.GetShellType(shell);
            bool isVerticalWall = IsVerticalFootprintShell(hitShellType);
            int vA = 0, vB = 0;
            if (isVerticalWall && !TryGetPlanGripVertices(shell, out vA, out vB))
                return false;

            float bestD2 = float.MaxValue;
            int best = 0;

            for (int i = 1; i <= pc; i++)
            {
                if (isVerticalWall && i != vA && i != vB)
                    continue;
                int jn = StructuralModelAnalysisBridge.GetShellJointNo(shell, i);
                float spx, spy;
                if (!GlPick.TryProjectDraderexToClient(
                        StructuralModelAnalysisBridge.GetX(jn) + dx,
                        StructuralModelAnalysisBridge.GetY(jn) + dy,
                        StructuralModelAnalysisBridge.GetZ(jn) + dz,
                        out spx, out spy))
                    continue;

                float dx2 = spx - mouseX;
                float dy2 = spy - mouseY;
                float d2 = dx2 * dx2 + dy2 * dy2;
                // Strict less-than keeps the lower vertex number when two corners project at the
                // same distance.
                if (d2 < bestD2)
                {
                    bestD2 = d2;
                    best = i;
                }
            }

            if (best <= 0 || bestD2 > GripHitRadiusPx * GripHitRadiusPx)
                return false;

            vertex = best;
            return true;
        }

        /// <summary>
        /// Sets the display-space neighbours of the dragged corner and resets the fixed length end
        /// to the previous neighbour. Footing mode uses the grab-time rectangle neighbours. A
        /// vertical wall uses its other plan grip as its only neighbour. Other shells use the
        /// previous and next outline vertices, with wrap-around.
        /// </summary>
        private static void ResolveAdjacentPlanPoints(int shell, int vert)
        {
            if (_footingRectActive)
            {
                _adjPrevX = _footingOrigPrevX + _dx;
                _adjPrevY = _footingOrigPrevY + _dy;
                _adjNextX = _footingOrigNextX + _dx;
                _adjNextY = _footingOrigNextY + _dy;
                _hasDualAdjacent = true;
                _fixedX = _adjPrevX;
                _fixedY = _adjPrevY;
                return;
            }

            const int shellTypeWall = 2;
            const int shellTypeShearWall = 3;
            int shellType = StructuralModelAnalysisBridge.GetShellType(shell);
            bool isVerticalWall = shellType == shellTypeWall || shellType == shellTypeShearWall;

            int otherVert;
            if (isVerticalWall && TryGetOtherPlanGripVertex(shell, vert, out otherVert))
            {
                int jOther = StructuralModelAnalysisBridge.GetShellJointNo(shell, otherVert);
                _adjPrevX = StructuralModelAnalysisBridge.GetX(jOther) + _dx;
                _adjPrevY = StructuralModelAnalysisBridge.GetY(jOther) + _dy;
                _adjNextX = _adjPrevX;
                _adjNextY = _adjPrevY;
                _hasDualAdjacent = false;
                _fixedX = _adjPrevX;
                _fixedY = _adjPrevY;
                return;
            }

            int pc = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            int prevVert = vert == 1 ? pc : vert - 1;
            int nextVert = vert == pc ? 1 : vert + 1;
            int jPrev = StructuralModelAnalysisBridge.GetShellJointNo(shell, prevVert);
            int jNext = StructuralModelAnalysisBridge.GetShellJointNo(shell, nextVert);

            _adjPrevX = StructuralModelAnalysisBridge.GetX(jPrev) + _dx;
            _adjPrevY = StructuralModelAnalysisBridge.GetY(jPrev) + _dy;
            _adjNextX = StructuralModelAnalysisBridge.GetX(jNext) + _dx;
            _adjNextY = StructuralModelAnalysisBridge.GetY(jNext) + _dy;
            // When the previous and next vertices map to the same joint, only one neighbour is
            // used.
            _hasDualAdjacent = jPrev != jNext;

            _fixedX = _adjPrevX;
            _fixedY = _adjPrevY;
        }

        /// <summary>
        /// While a lock is active the length overlay measures from the ortho anchor, otherwise from
        /// the previous neighbour.
        /// </summary>
        private static void SyncGripLengthFixedEnd()
        {
            if (_gripOrthoAxis != GripOrthoNone)
            {
                _fixedX = _gripOrthoOx;
                _fixedY = _gripOrthoOy;
                return;
            }

            _fixedX = _adjPrevX;
            _fixedY = _adjPrevY;
        }

        /// <summary>
        /// Collects the shell's joints whose model XY lies within PlanXyTol of the dragged joint,
        /// without duplicates, and always adds the dragged joint itself. The result is null only
        /// when no valid joint index is involved.
        /// </summary>
        private static void CaptureCoplanarOnShell(int shell, int joint)
        {
            var list = new List<int>();
            if (shell > 0 && joint > 0)
            {
                double ox = StructuralModelAnalysisBridge.GetX(joint);
                double oy = StructuralModelAnalysisBridge.GetY(joint);
                int pc = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
                for (int i = 1; i <= pc; i++)
                {
                    int j = StructuralModelAnalysisBridge.GetShellJointNo(shell, i);
                    if (j <= 0)
                        continue;
                    if (Math.Abs(StructuralModelAnalysisBridge.GetX(j) - ox) >= PlanXyTol
                        || Math.Abs(StructuralModelAnalysisBridge.GetY(j) - oy) >= PlanXyTol)
                        continue;
                    if (!list.Contains(j))
                        list.Add(j);
                }
            }

            if (joint > 0 && !list.Contains(joint))
                list.Add(joint);

            _coplanarOnShell = list.Count > 0 ? list.ToArray() : null;
        }

        /// <summary>
        /// Undo for Cancel: puts the coplanar joints, or the single joint, back to their grab-time
        /// XY and commits; in footing mode the two neighbours too. Returns true when something may
        /// have changed, and footing mode always counts as a change.
        /// </summary>
        private static bool RestoreOrigPlanXy()
        {
            bool restored = RestorePlanXyOnJoints(_coplanarOnShell, _jointIndex, _origX, _origY, true);
            if (_footingRectActive)
            {
                RestoreFootingAdjacentOrig(
                    _footingPrevJoint,
                    _footingNextJoint,
                    _footingOrigPrevX,
                    _footingOrigPrevY,
                    _footingOrigNextX,
                    _footingOrigNextY,
                    true);
                restored = true;
            }

            return restored;
        }

        /// <summary>
        /// Writes the grab-time plan position back to the coplanar joints, or to the single joint
        /// when there is no list, skipping joints already within 1e-9 of it. With commit set, each
        /// written joint is committed. Returns true when at least one joint was written.
        /// </summary>
        private static bool RestorePlanXyOnJoints(int[] coplanar, int joint, double ox, double oy, bool commit)
        {
            bool any = false;
            if (coplanar != null && coplanar.Length > 0)
            {
                for (int i = 0; i < coplanar.Length; i++)
                {
                    int j = coplanar[i];
                    if (j <= 0)
                        continue;
                    double cx = StructuralModelAnalysisBridge.GetX(j);
                    double cy = StructuralModelAnalysisBridge.GetY(j);
                    if (Math.Abs(cx - ox) <= 1e-9 && Math.Abs(cy - oy) <= 1e-9)
                        continue;
                    StructuralModelAnalysisBridge.SetX(j, ox);
                    StructuralModelAnalysisBridge.SetY(j, oy);
                    if (commit)
                        StructuralModelMutationService.CommitJoint(j);
                    any = true;
                }
                return any;
            }

            if (joint <= 0)
                return false;

            double x = StructuralModelAnalysisBridge.GetX(joint);
            double y = StructuralModelAnalysisBridge.GetY(joint);
            if (Math.Abs(x - ox) <= 1e-9 && Math.Abs(y - oy) <= 1e-9)
                return false;

            StructuralModelAnalysisBridge.SetX(joint, ox);
            StructuralModelAnalysisBridge.SetY(joint, oy);
            if (commit)
                StructuralModelMutationService.CommitJoint(joint);
            return true;
        }

        /// <summary>
        /// Finds the two plan grips of a vertical shell among the vertices at the highest model Z
        /// (within PlanXyTol). vA is the first such vertex and vB the first later one at a
        /// different plan position. Example: a wall with corners 1 and 2 at the bottom and 3 and 4
        /// on top at different XY gives vA=3, vB=4. Fails when fewer than two distinct top
        /// positions exist.
        /// </summary>
        private static bool TryGetPlanGripVertices(int shell, out int vA, out int vB)
        {
            vA = 0;
            vB = 0;
            int pc = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            if (pc < 2)
                return false;

            double topZ = double.MinValue;
            for (int i = 1; i <= pc; i++)
            {
                int ji = StructuralModelAnalysisBridge.GetShellJointNo(shell, i);
                double z = StructuralModelAnalysisBridge.GetZ(ji);
                if (z > topZ)
                    topZ = z;
            }

            for (int i = 1; i <= pc; i++)
            {
                int ji = StructuralModelAnalysisBridge.GetShellJointNo(shell, i);
                if (Math.Abs(StructuralModelAnalysisBridge.GetZ(ji) - topZ) > PlanXyTol)
                    continue;

                if (vA == 0)
                {
                    vA = i;
                    continue;
                }

                {
                    int jA = StructuralModelAnalysisBridge.GetShellJointNo(shell, vA);
                    if (Math.Abs(StructuralModelAnalysisBridge.GetX(ji) - StructuralModelAnalysisBridge.GetX(jA)) < PlanXyTol
                        && Math.Abs(StructuralModelAnalysisBridge.GetY(ji) - StructuralModelAnalysisBridge.GetY(jA)) < PlanXyTol)
                        continue;
                }

                vB = i;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the partner of a plan grip vertex; fails when vert is neither of the two grips.
        /// </summary>
        private static bool TryGetOtherPlanGripVertex(int shell, int vert, out int other)
        {
            other = 0;
            int vA;
            int vB;
            if (!TryGetPlanGripVertices(shell, out vA, out vB))
                return false;

            if (vert == vA)
            {
                other = vB;
                return true;
            }

            if (vert == vB)
            {
                other = vA;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reduces a vertical shell to its two plan ends by grouping corners at the same display XY
        /// and recording each group's lowest and highest Z. Fails unless exactly two groups exist.
        /// With useOrigForDragged, the end that matches the current preview point is moved back to
        /// its grab-time position, because the model already holds the preview.
        /// </summary>
        private static bool TryGetVerticalShellOutlineEnds(
            int shell,
            bool useOrigForDragged,
            out double x1,
            out double y1,
            out double zBot1,
            out double zTop1,
            out double x2,
            out double y2,
            out double zBot2,
            out double zTop2,
            out double half)
        {
            x1 = y1 = zBot1 = zTop1 = x2 = y2 = zBot2 = zTop2 = half = 0.0;
            int pc = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            if (pc < 2)
                return false;

            double dx = StructuralModelAnalysisBridge.GetShellDX(shell);
            double dy = StructuralModelAnalysisBridge.GetShellDY(shell);
            double dz = StructuralModelAnalysisBridge.GetShellDZ(shell);

            var seenX = new List<double>();
            var seenY = new List<double>();
            var seenZmin = new List<double>();
            var seenZmax = new List<double>();
            for (int i = 1; i <= pc; i++)
            {
                int ji = StructuralModelAnalysisBridge.GetShellJointNo(shell, i);
                double px = StructuralModelAnalysisBridge.GetX(ji) + dx;
                double py = StructuralModelAnalysisBridge.GetY(ji) + dy;
                double pz = StructuralModelAnalysisBridge.GetZ(ji) + dz;

                int found = -1;
                for (int k = 0; k < seenX.Count; k++)
                {
                    if (Math.Abs(seenX[k] - px) < PlanXyTol && Math.Abs(seenY[k] - py) < PlanXyTol)
                    {
                        found = k;
                        break;
                    }
                }

                if (found < 0)
                {
                    seenX.Add(px);
                    seenY.Add(py);
                    seenZmin.Add(pz);
                    seenZmax.Add(pz);
                }
                else
                {
                    if (pz < seenZmin[found]) seenZmin[found] = pz;
                    if (pz > seenZmax[found]) seenZmax[found] = pz;
                }
            }

            if (seenX.Count != 2)
                return false;

            x1 = seenX[0]; y1 = seenY[0]; zBot1 = seenZmin[0]; zTop1 = seenZmax[0];
            x2 = seenX[1]; y2 = seenY[1]; zBot2 = seenZmin[1]; zTop2 = seenZmax[1];

            if (useOrigForDragged)
            {
                double ox = _origX + dx;
                double oy = _origY + dy;
                double px = _previewX;
                double py = _previewY;
                bool firstDragged = Math.Abs(x1 - px) < PlanXyTol && Math.Abs(y1 - py) < PlanXyTol;
                bool secondDragged = Math.Abs(x2 - px) < PlanXyTol && Math.Abs(y2 - py) < PlanXyTol;
                if (firstDragged)
                {
                    x1 = ox; y1 = oy;
                }
                else if (secondDragged)
                {
                    x2 = ox; y2 = oy;
                }
            }

            // half is half the wall section's thickness, at least 0.02, or 0.10 when no wall
            // section is found.
            int section = StructuralModelAnalysisBridge.GetShellSection(shell);
            StructuralWall wall;
            if (WallStoreAccess.TryGetWall(section, out wall) && wall != null)
                half = Math.Max(0.02, wall.Thickness * 0.5);
            else
                half = 0.10;

            return true;
        }

        /// <summary>
        /// Any non-empty snap type other than "WorkPlane" counts as an object snap.
        /// </summary>
        private static bool IsGeomSnap(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType))
                return false;
            return legacyType != "WorkPlane";
        }

        /// <summary>
        /// Object snaps of these kinds onto other objects take precedence over the ortho lock;
        /// other snap kinds still allow it.
        /// </summary>
        private static bool HasPriorityGripObjectSnap()
        {
            if (!_geomSnap || string.IsNullOrEmpty(_snapType))
                return false;
            switch (_snapType)
            {
                case "EndPoints":
                case "LineEndsandMidpoints":
                case "Intersections":
                case "LinesandFrames":
                case "Joints":
                    return IsExternalGripSnap(_snapType, _snapEntity);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Pulls the point onto a line parallel to X or Y through one of the neighbouring corners
        /// when the parallels snap setting is on. An existing lock is kept first if the cursor
        /// stays within the wider release tolerance of the same anchor. Otherwise both neighbours
        /// are scored, and the one with the smaller angular deviation under 1 degree wins. The lock
        /// fields are cleared at the start, so afterwards they describe only the lock applied in
        /// this call.
        /// </summary>
        private static void ApplyGripOrthoConstraint(ref double amsX, ref double amsY)
        {
            var prevAxis = _gripOrthoAxis;
            var prevAnchor = _gripOrthoAnchor;
            _gripOrthoAxis = GripOrthoNone;
            _gripOrthoAnchor = GripOrthoAnchorNone;

            int parallelLine = 0;
            // Reading the setting can throw; it then counts as off and no lock is applied.
            try { parallelLine = Snap.Prallels; } catch { }
            if (parallelLine != (int)AmsEnum.OnOff.On)
                return;

            if (prevAnchor != GripOrthoAnchorNone && prevAxis != GripOrthoNone)
            {
                if (prevAnchor == GripOrthoAnchorPrev
                    && TryLockGripOrthoFrom(_adjPrevX, _adjPrevY, 1, prevAxis, prevAnchor, ref amsX, ref amsY, sticky: true))
                    return;
                if (prevAnchor == GripOrthoAnchorNext
                    && _hasDualAdjacent
                    && TryLockGripOrthoFrom(_adjNextX, _adjNextY, 2, prevAxis, prevAnchor, ref amsX, ref amsY, sticky: true))
                    return;
            }

            int bestAxis = GripOrthoNone;
            int bestAnchor = GripOrthoAnchorNone;
            double bestOx = 0;
            double bestOy = 0;
            var bestDev = double.MaxValue;

            int axis;
            double dev;
            TryScoreGripOrthoAnchor(_adjPrevX, _adjPrevY, amsX, amsY, out axis, out dev);
            if (axis != GripOrthoNone && dev < bestDev)
            {
                bestDev = dev;
                bestAxis = axis;
                bestAnchor = GripOrthoAnchorPrev;
                bestOx = _adjPrevX;
                bestOy = _adjPrevY;
            }

            if (_hasDualAdjacent)
            {
                int axisNext;
                double devNext;
                TryScoreGripOrthoAnchor(_adjNextX, _adjNextY, amsX, amsY, out axisNext, out devNext);
                if (axisNext != GripOrthoNone && devNext < bestDev)
                {
                    bestDev = devNext;
                    bestAxis = axisNext;
                    bestAnchor = GripOrthoAnchorNext;
                    bestOx = _adjNextX;
                    bestOy = _adjNextY;
                }
            }

            if (bestAxis == GripOrthoNone)
                return;

            CommitGripOrthoLock(bestOx, bestOy, bestAxis, bestAnchor, ref amsX, ref amsY);
        }

        /// <summary>
        /// Measures how far the direction from an anchor to the cursor is from horizontal and from
        /// vertical, treating AmsDraw.Angulo as degrees. It picks the X axis when horizontal is
        /// within 1 degree and not worse than vertical, else the Y axis when vertical is within 1
        /// degree. Example: anchor (0,0) and cursor (10,0.1) are about 0.57 degrees off horizontal,
        /// giving the X axis with deviation 0.57. A cursor exactly on the anchor gets no axis.
        /// </summary>
        private static void TryScoreGripOrthoAnchor(
            double ox,
            double oy,
            double cx,
            double cy,
            out int axis,
            out double dev)
        {
            axis = GripOrthoNone;
            dev = double.MaxValue;
            if (Math.Abs(cx - ox) < 1e-9 && Math.Abs(cy - oy) < 1e-9)
                return;

            var ang = AmsDraw.Angulo(ox, oy, cx, cy);
            // Both 0 and 360 are tried so angles reported near either end count as horizontal.
            var devHoriz = GripOrthoAxisDeviation(ang, 0.0);
            devHoriz = Math.Min(devHoriz, GripOrthoAxisDeviation(ang, 180.0));
            devHoriz = Math.Min(devHoriz, GripOrthoAxisDeviation(ang, 360.0));
            var devVert = GripOrthoAxisDeviation(ang, 90.0);
            devVert = Math.Min(devVert, GripOrthoAxisDeviation(ang, 270.0));

            if (devHoriz <= GripOrthoAngleTolDeg && devHoriz <= devVert)
            {
                axis = GripOrthoAlongX;
                dev = devHoriz;
            }
            else if (devVert <= GripOrthoAngleTolDeg)
            {
                axis = GripOrthoAlongY;
                dev = devVert;
            }
        }

        /// <summary>
        /// Absolute angular difference folded down when it exceeds 180. Example: 350 against 0
        /// gives 350, which folds to 10.
        /// </summary>
        private static double GripOrthoAxisDeviation(double angDeg, double targetDeg)
        {
            var d = Math.Abs(angDeg - targetDeg);
            if (d > 180.0)
                d = 360.0 - d;
            return d;
        }

        /// <summary>
        /// Re-checks an existing lock against one anchor with hysteresis. The axis already locked
        /// on this same anchor uses the 1.5-degree release tolerance, and the other axis the
        /// 1-degree entry tolerance. Example: locked along X, a cursor at 1.2 degrees stays locked,
        /// whereas a fresh lock would need less than 1 degree. When both axes qualify, the previous
        /// axis wins, defaulting to X.
        /// </summary>
        private static bool TryLockGripOrthoFrom(
            double ox,
            double oy,
            int anchorId,
            int prevAxis,
            int prevAnchor,
            ref double amsX,
            ref double amsY,
            bool sticky)
        {
            if (Math.Abs(amsX - ox) < 1e-9 && Math.Abs(amsY - oy) < 1e-9)
                return false;

            var ang = AmsDraw.Angulo(ox, oy, amsX, amsY);
            var keep = sticky && prevAnchor == anchorId && prevAxis != GripOrthoNone;
            var horizTol = keep && prevAxis == GripOrthoAlongX ? GripOrthoAngleLeaveDeg : GripOrthoAngleTolDeg;
            var vertTol = keep && prevAxis == GripOrthoAlongY ? GripOrthoAngleLeaveDeg : GripOrthoAngleTolDeg;

            var lockVert = GripAngleNear(ang, 90.0, vertTol) || GripAngleNear(ang, 270.0, vertTol);
            var lockHoriz = GripAngleNear(ang, 0.0, horizTol) || GripAngleNear(ang, 180.0, horizTol) || GripAngleNear(ang, 360.0, horizTol);

            if (!lockHoriz && !lockVert)
                return false;

            int axis;
            if (lockHoriz && lockVert)
            {
                if (keep && prevAxis == GripOrthoAlongY)
                    axis = GripOrthoAlongY;
                else if (keep && prevAxis == GripOrthoAlongX)
                    axis = GripOrthoAlongX;
                else
                    axis = GripOrthoAlongX;
            }
            else
                axis = lockHoriz ? GripOrthoAlongX : GripOrthoAlongY;

            CommitGripOrthoLock(ox, oy, axis, anchorId, ref amsX, ref amsY);
            return true;
        }

        /// <summary>
        /// Stores the lock and constrains the point: along X keeps the anchor's Y, along Y keeps
        /// its X. Example: anchor (2,5) and cursor (8,5.05) locked along X give (8,5).
        /// </summary>
        private static void CommitGripOrthoLock(
            double ox,
            double oy,
            int axis,
            int anchorId,
            ref double amsX,
            ref double amsY)
        {
            _gripOrthoOx = ox;
            _gripOrthoOy = oy;
            _gripOrthoAxis = axis;
            _gripOrthoAnchor = anchorId;
            if (axis == GripOrthoAlongX)
                amsY = oy;
            else
                amsX = ox;
        }

        /// <summary>
        /// Same folding as GripOrthoAxisDeviation, with a strict less-than test against the
        /// tolerance.
        /// </summary>
        private static bool GripAngleNear(double angDeg, double targetDeg, double tolDeg)
        {
            var d = Math.Abs(angDeg - targetDeg);
            if (d > 180.0)
                d = 360.0 - d;
            return d < tolDeg;
        }

        /// <summary>
        /// Draws the active ortho lock as a long smooth line through the anchor at _baseZ, red
        /// along X and green along Y. Its half-length is 1000 units, or eight times the sum of the
        /// camera eye's absolute coordinates when that sum exceeds 20 and gives more. It is drawn
        /// as 32 segments.
        /// </summary>
        private static void DrawGripOrthoGuide()
        {
            if (_gripOrthoAxis == GripOrthoNone)
                return;

            float span = 1000f;
            try
            {
                var md = Math.Abs(Camara.eyex) + Math.Abs(Camara.eyey) + Math.Abs(Camara.eyez);
                if (md > 20f)
                    span = Math.Max(span, md * 8f);
            }
            catch { }

            double gx0, gy0, gx1, gy1;
            if (_gripOrthoAxis == GripOrthoAlongX)
            {
                gx0 = _gripOrthoOx - span;
                gy0 = _gripOrthoOy;
                gx1 = _gripOrthoOx + span;
                gy1 = _gripOrthoOy;
                Gl.glColor4f(0.9f, 0.18f, 0.14f, 0.92f);
            }
            else
            {
                gx0 = _gripOrthoOx;
                gy0 = _gripOrthoOy - span;
                gx1 = _gripOrthoOx;
                gy1 = _gripOrthoOy + span;
                Gl.glColor4f(0.16f, 0.70f, 0.28f, 0.92f);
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
                const int segs = 32;
                for (int i = 0; i <= segs; i++)
                {
                    double u = (double)i / segs;
                    float gx = (float)(gx0 + u * (gx1 - gx0));
                    float gy = (float)(gy0 + u * (gy1 - gy0));
                    // Same axis mapping as Vertex: model Z goes to GL Y, and model Y to negative
                    // GL Z.
                    Gl.glVertex3f(gx, (float)_baseZ, -gy);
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
        /// The snap marker is drawn only for object snaps onto something other than the edited
        /// shell.
        /// </summary>
        private static bool ShouldDrawOsnapMarker()
        {
            return _geomSnap && IsExternalGripSnap(_snapType, _snapEntity);
        }

        /// <summary>
        /// Accepts only object snaps. For joint snaps it also rejects the dragged joint, any of its
        /// coplanar joints and any joint of the edited shell.
        /// </summary>
        private static bool IsExternalGripSnap(string legacyType, int entity)
        {
            if (!IsGeomSnap(legacyType))
                return false;
            if (legacyType == "Joints" && entity > 0)
            {
                if (entity == _jointIndex)
                    return false;
                if (_coplanarOnShell != null)
                {
                    for (int i = 0; i < _coplanarOnShell.Length; i++)
                    {
                        if (_coplanarOnShell[i] == entity)
                            return false;
                    }
                }
                if (_shellIndex > 0 && IsJointOnShell(entity, _shellIndex))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Linear scan of the shell's outline joints.
        /// </summary>
        private static bool IsJointOnShell(int joint, int shell)
        {
            if (shell <= 0 || joint <= 0)
                return false;
            int nj = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            for (int i = 1; i <= nj; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellJointNo(shell, i) == joint)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Sets up a pixel-space overlay: pushes attributes and both matrices, then loads an
        /// orthographic projection with the origin at the top left and Y growing down, matching
        /// client coordinates. When the viewport is smaller than 2 px it fails without pushing
        /// anything. Every true return must be paired with EndScreenOverlay.
        /// </summary>
        private static bool TryBeginScreenOverlay(out float vpW, out float vpH)
        {
            vpW = vpH = 0;
            var viewport = new int[4];
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);
            vpW = viewport[2];
            vpH = viewport[3];
            if (vpW < 2 || vpH < 2)
                return false;

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_LINE_BIT | Gl.GL_TRANSFORM_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_HINT_BIT);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glOrtho(0, vpW, vpH, 0, -1, 1);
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

        /// <summary>
        /// Undoes TryBeginScreenOverlay in reverse order. Model-view is current, so that stack is
        /// popped first, then projection, and model-view is left current before the attributes are
        /// restored.
        /// </summary>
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
        /// Draws a filled disc of radius r pixels with a dark rim at a screen point. The centre is
        /// moved to the pixel centre (floor plus 0.5). The fan repeats the first rim point to close
        /// the disc, while the line loop closes itself.
        /// </summary>
        private static void DrawEndGripScreen(float sx, float sy, float r, bool highlight)
        {
            sx = (float)Math.Floor(sx) + 0.5f;
            sy = (float)Math.Floor(sy) + 0.5f;

            if (highlight)
                Gl.glColor4f(1f, 0.82f, 0.12f, 0.95f);
            else
                Gl.glColor4f(0.2f, 0.7f, 0.95f, 0.92f);

            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            Gl.glVertex2f(sx, sy);
            for (int s = 0; s <= CircleSegs; s++)
            {
                double a = 2.0 * Math.PI * s / CircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(a), sy + r * (float)Math.Sin(a));
            }
            Gl.glEnd();

            Gl.glLineWidth(1.2f);
            Gl.glColor4f(0.05f, 0.08f, 0.12f, 0.85f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int s = 0; s < CircleSegs; s++)
            {
                double a = 2.0 * Math.PI * s / CircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(a), sy + r * (float)Math.Sin(a));
            }
            Gl.glEnd();
            Gl.glLineWidth(1f);
        }

        /// <summary>
        /// Model-to-GL axis mapping used by every world-space drawing here: GL X is model X, GL Y
        /// is model Z, and GL Z is negative model Y.
        /// </summary>
        private static void Vertex(double x, double y, double z)
        {
            Gl.glVertex3f((float)x, (float)z, (float)(-y));
        }
    }
}
