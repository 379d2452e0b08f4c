/*
 * Lets the user drag the path vertices of one selected stair in the OpenGL view, one vertex per
 * edit. UpdateHover and TryHandleLeftClick find the only selected stair and the projected vertex
 * nearest the cursor. A click sets the shared static edit state, snapshots the path, and picks one
 * of two modes: a single-vertex move, or, for either end of the one sloping flight, a plan
 * rotation of the whole path about the flight's other end. Each mouse move resolves an osnap point
 * in TryUpdatePreview and writes it into the stair for a live solid; the next click goes through
 * TryCommit, and Cancel restores the snapshot. A commit is kept only if the path still has exactly
 * one sloping segment with enough horizontal run; otherwise the original coordinates are written
 * back before the surfaces are rebuilt.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.OpenGL.Enhanced;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Grip-edit stair path vertices. Click a grip of the sole selected stair to edit; one vertex at a time.
    /// </summary>
    internal static class GlStairPathGrip
    {
        /// <summary>
        /// Pick radius in client pixels around a projected vertex; TryHitVertex compares squared
        /// distances, so the limit is 22 * 22 = 484.
        /// </summary>
        private const float GripHitRadiusPx = 22f;
        /// <summary>
        /// Radius in pixels of the grip disc drawn by DrawEndGripScreen.
        /// </summary>
        private const float EndGripPx = 4f;
        /// <summary>
        /// Number of segments in each grip circle; 16 gives a rim point every 22.5 degrees.
        /// </summary>
        private const int CircleSegs = 16;
        /// <summary>
        /// 3D distance below which a committed vertex counts as lying on its neighbour, which sends
        /// TryCommit into its merge branch.
        /// </summary>
        private const double MinSegLen = 0.01;
        /// <summary>
        /// RGB of the dashed idle path outline drawn by DrawIdleGrips.
        /// </summary>
        private const float EdgeR = 0.55f;
        private const float EdgeG = 0.35f;
        private const float EdgeB = 0.15f;
        /// <summary>
        /// Legacy type of the last osnap hit. "WorkPlane" marks a free cursor point, and the value
        /// is empty when no edit is active.
        /// </summary>
        private static string _snapType = string.Empty;

        /// <summary>
        /// True from BeginVertexEdit until ClearEditState runs, whether through a commit or a
        /// cancel.
        /// </summary>
        private static bool _editing;
        /// <summary>
        /// Set when an edit begins, so that TryConsumeActivatingMouseUp can swallow the mouse-up of
        /// the click that started it.
        /// </summary>
        private static bool _ignoreNextLeftUp;
        /// <summary>
        /// 1-based path index under the cursor, or 0 for none. During an edit it holds the edited
        /// vertex.
        /// </summary>
        private static int _hoverVertex;

        /// <summary>
        /// 1-based store index of the edited stair. RebuildSurfaces reads its target from this
        /// field, so callers set it briefly around each rebuild.
        /// </summary>
        private static int _stairIndex;
        /// <summary>
        /// 1-based path index of the vertex being moved.
        /// </summary>
        private static int _vertex;

        /// <summary>
        /// Position of the vertex when the edit began. It is used to restore the vertex and as the
        /// reference Z for free picks and plane filters.
        /// </summary>
        private static double _origX, _origY, _origZ;
        /// <summary>
        /// Current candidate position of the grip. In pivot mode ApplyFlightPivotPreview fills it
        /// from the rotated path.
        /// </summary>
        private static double _previewX, _previewY, _previewZ;
        /// <summary>
        /// Base point passed to osnap and polar/ortho assist: the pivot vertex in pivot mode,
        /// otherwise a neighbour of the edited vertex.
        /// </summary>
        private static double _fixedX, _fixedY, _fixedZ;
        /// <summary>
        /// True when the preview came from real geometry rather than the WorkPlane fallback. The
        /// snap marker and overlay are gated on it.
        /// </summary>
        private static bool _geomSnap;

        /// <summary>
        /// Entity index and projected client position of the last snap, handed out by
        /// TryGetSnapOverlay.
        /// </summary>
        private static int _snapEntity;
        private static float _snapScreenX, _snapScreenY;

        private static bool _liveSolidShowsPreview;

        /// <summary>
        /// Largest Z difference at which a segment still counts as level. For example 0.03 is level
        /// and 0.06 is sloping.
        /// </summary>
        private const double SlopeZTol = 0.05;
        /// <summary>
        /// Minimum plan length for the sloping segment. The pivot preview also uses it as the
        /// smallest flight radius.
        /// </summary>
        private const double MinHorizontalRun = 0.05;

        /// <summary>
        /// True while a vertex edit is live.
        /// </summary>
        public static bool IsEditing => _editing;

        /// <summary>
        /// Stair index being edited; 0 while hover-only (<see cref="HoverGrip"/>).
        /// </summary>
        public static int EditingStairIndex => _editing ? _stairIndex : 0;

        /// <summary>
        /// Mouse over an idle grip (not editing).
        /// </summary>
        public static bool HoverGrip => !_editing && _hoverVertex > 0;

        /// <summary>
        /// OSNAP marker overlay for Build tab (same pattern as roof/slab footprint grip).
        /// </summary>
        public static bool TryGetSnapOverlay(out string legacyType, out int entityIndex,
            out float screenX, out float screenY)
        {
            // The out values are filled even when the method returns false, so callers must check
            // the result first. True requires an active edit, a geometry snap and a non-empty snap
            // type.
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            return _editing && _geomSnap && !string.IsNullOrEmpty(_snapType);
        }

        /// <summary>
        /// Draw selection badge at the grip snap point.
        /// </summary>
        public static void DrawSnapMarkers()
        {
            // Draws at the preview's world position under the same conditions as
            // TryGetSnapOverlay.
            if (!_editing || !_geomSnap || string.IsNullOrEmpty(_snapType)) return;
            GlSnapMarkers.Draw(_previewX, _previewY, _previewZ, _snapType, true);
        }

        /// <summary>
        /// Escape cancel — restore path and re-render if solid was tessellated.
        /// </summary>
        public static void Cancel()
        {
            // The stair index is captured here because ClearEditState zeroes _stairIndex and the
            // rebuild below still needs it.
            var restoreCanvas = 0;

            // Restores only if the stair still exists and the edited vertex is still inside its
            // point count; otherwise this method only clears state and nothing is rebuilt.
            if (_editing && _stairIndex > 0 && _vertex > 0 &&
                StairStoreAccess.TryGetStair(_stairIndex, out var stair) &&
                stair != null &&
                _vertex <= stair.PointNumbers)
            {
                restoreCanvas = _stairIndex;
                // Restores the whole snapshot rather than one vertex, because a pivot preview
                // rewrites every vertex and a single-vertex preview writes the moved one.
                RestorePathFromSnapshot(stair);
                // Selected value 2 is the edit mark set by BeginVertexEdit; 1 returns the stair to
                // plain selection.
                if (stair.Selected == 2)
                    stair.Selected = 1;
            }

            ClearEditState();

            if (restoreCanvas > 0)
            {
                // RebuildSurfaces reads _stairIndex, so the index is put back briefly and zeroed
                // again in finally, leaving the state idle even if the rebuild throws.
                _stairIndex = restoreCanvas;
                try { RebuildSurfaces(fullRefresh: true); }
                finally { _stairIndex = 0; }
            }
        }

        /// <summary>
        /// Returns true only when an edit was actually cancelled, so a caller can treat the key as
        /// consumed.
        /// </summary>
        public static bool TryCancelEditing()
        {
            if (!_editing) return false;
            Cancel();
            return true;
        }

        /// <summary>
        /// Returns true once after an edit starts and then false, so the mouse-up of the activating
        /// click is not taken as the commit click.
        /// </summary>
        public static bool TryConsumeActivatingMouseUp()
        {
            if (!_ignoreNextLeftUp) return false;
            _ignoreNextLeftUp = false;
            return true;
        }

        /// <summary>
        /// Resets the edit flags, indices, snap data and snapshot arrays to idle, and clears the
        /// polar/ortho assist and line filter that TryUpdatePreview can leave set on the osnap
        /// module.
        /// </summary>
        private static void ClearEditState()
        {
            _editing = false;
            _ignoreNextLeftUp = false;
            _hoverVertex = 0;
            _stairIndex = 0;
            _vertex = 0;
            _snapType = string.Empty;
            _geomSnap = false;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0f;
            _liveSolidShowsPreview = false;
            _flightPivotEdit = false;
            _slopeStart = 0;
            _slopeEnd = 0;
            _pivotVertex = 0;
            _pathCount = 0;
            _origPathX = null;
            _origPathY = null;
            _origPathZ = null;
            _segLenXy = null;
            _previewPathX = null;
            _previewPathY = null;
            GlFrameOsnap.ClearPolarOrthoAssist();
            GlFrameOsnap.ClearXyLineFilter();
        }

        /// <summary>
        /// Click starts vertex edit when a grip of the selected stair is under the cursor.
        /// Preview while moving; next click commits.
        /// </summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            // While any of these drawing or placement tools is active, the click is left to that
            // tool.
            if (GlStairDraw.IsDrawMode || GlRoofDraw.IsDrawMode || GlShellDraw.IsDrawMode || GlFrameDraw.IsDrawMode
                || GlArchWallDraw.IsDrawMode || GlArchOpeningPlace.IsDrawMode)
                return false;

            // When elements cannot be changed, a live edit is cancelled and the click consumed;
            // with no edit the click is not handled here.
            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
            {
                if (_editing)
                {
                    Cancel();
                    return true;
                }
                return false;
            }

            // The second click refreshes the preview from the exact click position before
            // committing, so the commit uses the clicked point rather than the last mouse-move
            // point.
            if (_editing)
            {
                TryUpdatePreview(mouseX, mouseY, viewW, viewH);
                TryCommit();
                return true;
            }

            // An edit starts only when exactly one stair and no other element is selected and the
            // click lands within the grip radius of one of its vertices.
            var si = 0;
            StairElements stair;
            if (!TryGetSoleSelectedStair(out si, out stair))
                return false;

            int vert;
            if (!TryHitVertex(stair, mouseX, mouseY, out vert))
                return false;

            BeginVertexEdit(si, stair, vert);
            return true;
        }

        /// <summary>
        /// Only one grip editor should hold an edit at a time, so any live roof, slab, wall,
        /// opening or railing grip edit is cancelled first.
        /// </summary>
        private static void BeginVertexEdit(int si, StairElements stair, int vert)
        {
            if (GlRoofFootprintGrip.IsEditing)
                GlRoofFootprintGrip.Cancel();
            if (GlSlabFootprintGrip.IsEditing)
                GlSlabFootprintGrip.Cancel();
            if (GlArchWallBaseGrip.IsEditing)
                GlArchWallBaseGrip.Cancel();
            if (GlArchOpeningGrip.IsEditing)
                GlArchOpeningGrip.Cancel();
            if (GlRailingPathGrip.IsEditing)
                GlRailingPathGrip.Cancel();

            _stairIndex = si;
            _vertex = vert;
            _editing = true;
            _hoverVertex = vert;

            // The start position is kept for cancel and rejected commits. The preview starts
            // there, so committing without moving writes the same values back.
            _origX = stair.PointXR[vert];
            _origY = stair.PointYR[vert];
            _origZ = stair.PointZR[vert];
            _previewX = _origX;
            _previewY = _origY;
            _previewZ = _origZ;

            _flightPivotEdit = false;
            _slopeStart = 0;
            _slopeEnd = 0;
            _pivotVertex = 0;
            // The snapshot is taken before the mode is chosen, because both pivot mode and
            // TryGetAlignmentAxis read the _origPath arrays.
            SnapshotPath(stair);

            // End of the sloping flight: rotate the path about the other end of the flight.
            int segA, segB;
            if (TryGetSlopingSegment(stair, out segA, out segB) && (vert == segA || vert == segB))
            {
                // Example: in a 4-point path that slopes only between vertices 2 and 3, gripping 3
                // pivots about 2 and gripping 2 pivots about 3. Gripping 1 or 4 uses single-vertex
                // mode.
                _flightPivotEdit = true;
                _slopeStart = segA;
                _slopeEnd = segB;
                _pivotVertex = vert == segA ? segB : segA;
                _fixedX = stair.PointXR[_pivotVertex];
                _fixedY = stair.PointYR[_pivotVertex];
                _fixedZ = stair.PointZR[_pivotVertex];
                // The preview path starts equal to the original, so DrawEditing shows the
                // unchanged path until the first mouse move.
                for (int i = 1; i <= _pathCount; i++)
                {
                    _previewPathX[i] = _origPathX[i];
                    _previewPathY[i] = _origPathY[i];
                }
            }
            else
            {
                // The base point is the previous vertex, or vertex 2 when vertex 1 is gripped. For
                // example, gripping vertex 4 uses vertex 3 and gripping vertex 1 uses 2.
                // TryUpdatePreview recomputes this on every move.
                var fixedV = vert > 1 ? vert - 1 : (stair.PointNumbers >= 2 ? 2 : vert);
                _fixedX = stair.PointXR[fixedV];
                _fixedY = stair.PointYR[fixedV];
                _fixedZ = stair.PointZR[fixedV];
            }

            // Marks the stair as being edited; Cancel and TryCommit set it back to 1.
            stair.Selected = 2;
            _ignoreNextLeftUp = true;
            _liveSolidShowsPreview = false;
        }

        /// <summary>
        /// Returns true when the hovered vertex changed, so the caller knows a repaint is needed.
        /// Hover is not tracked during any grip edit or drawing tool.
        /// </summary>
        public static bool UpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (_editing || GlArchWallBaseGrip.IsEditing ||
                GlArchOpeningGrip.IsEditing || GlRoofFootprintGrip.IsEditing ||
                GlSlabFootprintGrip.IsEditing || GlRailingPathGrip.IsEditing)
                return false;

            if (GlStairDraw.IsDrawMode || GlRoofDraw.IsDrawMode || GlShellDraw.IsDrawMode || GlFrameDraw.IsDrawMode
                || GlArchWallDraw.IsDrawMode || GlArchOpeningPlace.IsDrawMode || GlRailingDraw.IsDrawMode)
                return false;

            // When elements cannot be changed, the hover is cleared, and a change is reported only
            // if something was hovered before.
            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
            {
                var d = _hoverVertex;
                _hoverVertex = 0;
                return d != 0;
            }

            // The previous value is kept to report changes. For example, moving from vertex 2 to 3
            // returns true, and staying on 2 returns false.
            var prev = _hoverVertex;
            _hoverVertex = 0;

            int si;
            StairElements stair;
            if (!TryGetSoleSelectedStair(out si, out stair))
                return prev != 0;

            int vert;
            if (TryHitVertex(stair, mouseX, mouseY, out vert))
            {
                _hoverVertex = vert;
                return prev != _hoverVertex;
            }

            return prev != 0;
        }

        /// <summary>
        /// Returns false only when there is no valid edit. When no point can be found it still
        /// returns true and leaves the preview where it was.
        /// </summary>
        public static bool TryUpdatePreview(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!_editing || _stairIndex <= 0) return false;
            StairElements stair;
            if (!StairStoreAccess.TryGetStair(_stairIndex, out stair) || stair == null) return false;
            if (_vertex < 1 || _vertex > stair.PointNumbers) return false;

            // In pivot mode the base point is the pivot's snapshot position, so osnap and polar
            // assist measure from the fixed end of the flight.
            if (_flightPivotEdit && _pivotVertex >= 1 && _pivotVertex <= _pathCount)
            {
                _fixedX = _origPathX[_pivotVertex];
                _fixedY = _origPathY[_pivotVertex];
                _fixedZ = _origPathZ[_pivotVertex];
            }
            else
            {
                // Otherwise the base is the previous vertex, or the next one for vertex 1. It is
                // read from the stair, where live preview only overwrites the edited vertex, so
                // the neighbour is still at its original place.
                var fv = _vertex > 1 ? _vertex - 1 : (_vertex < stair.PointNumbers ? _vertex + 1 : _vertex);
                _fixedX = stair.PointXR[fv];
                _fixedY = stair.PointYR[fv];
                _fixedZ = stair.PointZR[fv];
            }

            // Filters are cleared and set again on each move so stale ones from earlier moves do
            // not apply. Pivot mode filters by a plane at the original Z; single-vertex mode
            // filters to the alignment line.
            GlFrameOsnap.ClearPlaneFilter();
            GlFrameOsnap.ClearXyLineFilter();
            if (_flightPivotEdit)
                GlFrameOsnap.SetPlaneFilter(0, 0, _origZ, 0, 0, 1, 0.05);
            else
                TryApplyAlignmentOsnapFilter(stair);

            GlFrameOsnap.Result hit;
            bool got;
            // A regular resolve is tried first, then a free pick under a plane filter at the
            // original Z. The finally block clears both filters even if resolving throws.
            try
            {
                got = GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH, _fixedX, _fixedY, _fixedZ,
                    true, out hit);
                if (!got)
                {
                    GlFrameOsnap.SetPlaneFilter(0, 0, _origZ, 0, 0, 1, 0.05);
                    got = GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out hit);
                }
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
                GlFrameOsnap.ClearXyLineFilter();
            }
            // Last fallback: the cursor ray against the horizontal plane at the original Z. If
            // that also fails, the preview and live solid are left unchanged.
            if (!got)
            {
                double wx, wy;
                if (!GlPick.TryRayHitDraderexZPlane(mouseX, mouseY, viewW, viewH, _origZ, out wx, out wy))
                    return true;
                // The synthetic hit is tagged WorkPlane, so IsGeomSnap treats it as a free point
                // and its Z is not taken.
                hit = new GlFrameOsnap.Result
                {
                    Hit = true,
                    X = wx,
                    Y = wy,
                    Z = _origZ,
                    LegacyType = "WorkPlane",
                };
                got = true;
            }

            if (got)
            {
                // Polar/ortho assist only bends free cursor points lying within 0.05 of the
                // original Z, so a real geometry snap is never moved by it.
                if (AllowsPolarOrthoAssist(hit.LegacyType) && Math.Abs(hit.Z - _origZ) <= 0.05)
                    GlFrameOsnap.TryApplyPolarOrthoAssist(_fixedX, _fixedY, _fixedZ, ref hit, true);
                else
                    GlFrameOsnap.ClearPolarOrthoAssist();

                // In single-vertex mode, a geometry snap off the alignment line is downgraded to
                // WorkPlane. With an axis through (0,0) along (1,0), a snap at (3,0.04) is kept
                // and one at (3,0.2) becomes WorkPlane.
                if (!_flightPivotEdit && IsGeomSnap(hit.LegacyType) && !IsOnAlignment(hit.X, hit.Y))
                    hit.LegacyType = "WorkPlane";

                // In pivot mode the hit only gives a direction from the pivot;
                // ApplyFlightPivotPreview sets the preview fields from the rotated path.
                if (_flightPivotEdit)
                {
                    ApplyFlightPivotPreview(hit.X, hit.Y);
                    _snapType = hit.LegacyType ?? string.Empty;
                    _geomSnap = IsGeomSnap(_snapType);
                }
                else
                {
                    _previewX = hit.X;
                    _previewY = hit.Y;
                    // Only a geometry snap may change the vertex height; a free point keeps the
                    // original Z. The XY position is then projected onto the first-segment line.
                    _previewZ = IsGeomSnap(hit.LegacyType) ? hit.Z : _origZ;
                    ApplyFirstSegmentCollinearConstraint(stair, ref _previewX, ref _previewY);
                    _snapType = hit.LegacyType ?? string.Empty;
                    _geomSnap = IsGeomSnap(_snapType);
                }
                // The preview's client position is cached for TryGetSnapOverlay.
                _snapEntity = hit.EntityIndex;
                GlPick.TryProjectDraderexToClient(_previewX, _previewY, _previewZ, out _snapScreenX, out _snapScreenY);
            }

            // The live solid is refreshed after every move that produced a hit.
            UpdateLiveSolidPreview(stair);
            return true;
        }

        /// <summary>
        /// Writes the preview into the stair only when it keeps exactly one sloping flight;
        /// otherwise the original coordinates stay in place. The stair is then recalculated so
        /// DrawEditing's solid matches.
        /// </summary>
        private static void UpdateLiveSolidPreview(StairElements stair)
        {
            if (stair == null || _vertex < 1 || _vertex > stair.PointNumbers)
                return;

            bool slopeOk;
            if (_flightPivotEdit)
            {
                WritePreviewToStair(stair);
                slopeOk = HasExactlyOneSlopingFlight(stair);
                if (!slopeOk)
                    RestorePathFromSnapshot(stair);
            }
            else
            {
                // Single-vertex mode tests a temporary write before writing. On failure it puts
                // the start position back, replacing any earlier valid preview.
                slopeOk = PreviewHasExactlyOneSlopingFlight(stair, _vertex, _previewX, _previewY, _previewZ);
                if (slopeOk)
                    WritePreviewToStair(stair);
                else
                {
                    stair.PointXR[_vertex] = _origX;
                    stair.PointYR[_vertex] = _origY;
                    stair.PointZR[_vertex] = _origZ;
                }
            }

            // Exceptions from recalculation are swallowed, so an awkward intermediate shape does
            // not end the mouse-move handling.
            try
            {
                AmsDraw.RecalculateStairFlightMetrics(_stairIndex);
                AmsDraw.CalculatStairPoints(_stairIndex);
            }
            catch
            {
            }

            _liveSolidShowsPreview = true;
        }

        /// <summary>
        /// Writes the candidate into the stair, tests it and puts the old values back, so the stair
        /// is unchanged on return. Invalid vertices and paths under two points give false.
        /// </summary>
        private static bool PreviewHasExactlyOneSlopingFlight(
            StairElements stair, int vertex, double x, double y, double z)
        {
            if (stair == null)
                return false;
            int n = stair.PointNumbers;
            if (n < 2 || vertex < 1 || vertex > n)
                return false;

            double ox = stair.PointXR[vertex];
            double oy = stair.PointYR[vertex];
            double oz = stair.PointZR[vertex];
            stair.PointXR[vertex] = x;
            stair.PointYR[vertex] = y;
            stair.PointZR[vertex] = z;
            bool ok = HasExactlyOneSlopingFlight(stair);
            stair.PointXR[vertex] = ox;
            stair.PointYR[vertex] = oy;
            stair.PointZR[vertex] = oz;
            return ok;
        }

        /// <summary>
        /// Prefers the axis from the snapshot, which stays fixed during the drag, and falls back to
        /// the stair's current first segment. The 0.05 tolerance matches IsOnAlignment.
        /// </summary>
        private static void TryApplyAlignmentOsnapFilter(StairElements stair)
        {
            double ax, ay, dx, dy;
            if (TryGetAlignmentAxis(out ax, out ay, out dx, out dy))
            {
                GlFrameOsnap.SetXyLineFilter(ax, ay, dx, dy, 0.05);
                return;
            }

            if (TryGetFirstSegmentAxis(stair, out ax, out ay, out dx, out dy))
                GlFrameOsnap.SetXyLineFilter(ax, ay, dx, dy, 0.05);
        }

        /// <summary>
        /// Project the point onto the first segment axis and keep the grip between its neighbours.
        /// </summary>
        private static void ApplyFirstSegmentCollinearConstraint(StairElements stair, ref double x, ref double y)
        {
            // Every single-vertex preview is projected onto this line, whichever vertex is edited.
            // t is the projection parameter along the axis.
            if (stair == null || stair.PointNumbers < 2) return;
            double ax, ay, dx, dy;
            if (!TryGetFirstSegmentAxis(stair, out ax, out ay, out dx, out dy)) return;
            double len2 = dx * dx + dy * dy;
            if (len2 < 1e-10) return;
            // Example: axis from (0,0) with direction (4,0) and point (2,1): t = (2*4 + 1*0) / 16
            // = 0.5, giving (2,0).
            double t = ((x - ax) * dx + (y - ay) * dy) / len2;
            x = ax + t * dx;
            y = ay + t * dy;
            ClampVertexAgainstReverse(stair, _vertex, ref x, ref y, dx, dy);
        }

        /// <summary>
        /// Do not let the grip pass its neighbor in the reverse direction (along flight axis).
        /// </summary>
        private static void ClampVertexAgainstReverse(
            StairElements stair, int vertex, ref double x, ref double y, double dx, double dy)
        {
            // Compares the dot product with the axis direction against each neighbour. With
            // direction (1,0), a previous vertex at x=2 and a candidate at x=1.5, (1.5-2)*1 < 0
            // moves the candidate onto that vertex. Landing on a neighbour can then trigger the
            // merge check in TryCommit.
            int n = stair.PointNumbers;
            if (vertex < 1 || vertex > n) return;

            if (vertex > 1)
            {
                double px = stair.PointXR[vertex - 1];
                double py = stair.PointYR[vertex - 1];
                if ((x - px) * dx + (y - py) * dy < 0d)
                {
                    x = px;
                    y = py;
                }
            }

            if (vertex < n)
            {
                double nx = stair.PointXR[vertex + 1];
                double ny = stair.PointYR[vertex + 1];
                if ((nx - x) * dx + (ny - y) * dy < 0d)
                {
                    x = nx;
                    y = ny;
                }
            }
        }

        /// <summary>
        /// Returns false for paths under two points or when no segment with a nonzero plan length
        /// is found among the first three vertices.
        /// </summary>
        private static bool TryGetFirstSegmentAxis(StairElements stair, out double x0, out double y0,
            out double dx, out double dy)
        {
            x0 = y0 = dx = dy = 0d;
            int n = stair.PointNumbers;
            if (n < 2) return false;
            double p1x = stair.PointXR[1], p1y = stair.PointYR[1];
            double p2x = stair.PointXR[2], p2y = stair.PointYR[2];
            // While vertex 1 or 2 is being edited, its start position replaces the stair value,
            // which live preview may have overwritten. This keeps the axis fixed during the drag.
            if (_editing && _vertex == 1)
            {
                p1x = _origX;
                p1y = _origY;
                p2x = stair.PointXR[2];
                p2y = stair.PointYR[2];
            }
            else if (_editing && _vertex == 2)
            {
                p1x = stair.PointXR[1];
                p1y = stair.PointYR[1];
                p2x = _origX;
                p2y = _origY;
            }
            dx = p2x - p1x;
            dy = p2y - p1y;
            // A first segment with a squared plan length under 1e-10, such as a duplicated start
            // point, falls back to the segment from vertex 2 to 3.
            if (dx * dx + dy * dy < 1e-10)
            {
                if (n >= 3)
                {
                    p1x = stair.PointXR[2];
                    p1y = stair.PointYR[2];
                    p2x = stair.PointXR[3];
                    p2y = stair.PointYR[3];
                    dx = p2x - p1x;
                    dy = p2y - p1y;
                }
            }
            if (dx * dx + dy * dy < 1e-10) return false;
            x0 = p1x;
            y0 = p1y;
            return true;
        }

        /// <summary>
        /// Returns true whenever an edit was active, whether the change was kept or reverted.
        /// Everything the commit needs is copied first, because ClearEditState zeroes the fields
        /// and drops the arrays.
        /// </summary>
        public static bool TryCommit()
        {
            if (!_editing) return false;

            var stairIndex = _stairIndex;
            var vertex = _vertex;
            var pivotEdit = _flightPivotEdit;
            double px = _previewX, py = _previewY, pz = _previewZ;
            double ox = _origX, oy = _origY, oz = _origZ;
            double[] previewPathX = null;
            double[] previewPathY = null;
            double[] origPathX = null;
            double[] origPathY = null;
            double[] origPathZ = null;
            var pathCount = _pathCount;
            if (_origPathX != null && _pathCount >= 2)
            {
                origPathX = (double[])_origPathX.Clone();
                origPathY = (double[])_origPathY.Clone();
                origPathZ = (double[])_origPathZ.Clone();
            }
            if (pivotEdit && _previewPathX != null && pathCount >= 2)
            {
                previewPathX = (double[])_previewPathX.Clone();
                previewPathY = (double[])_previewPathY.Clone();
            }

            ClearEditState();

            // When elements cannot be changed or the stair is gone, the edit state is already
            // cleared and nothing further is written.
            if (!ArchOpeningSupport.CanMutateArchitecturalElements()) return true;
            StairElements stair;
            if (!StairStoreAccess.TryGetStair(stairIndex, out stair) || stair == null) return true;

            int n = stair.PointNumbers;
            // If the path no longer has the edited vertex, only the edit mark is removed.
            if (n < 2 || vertex < 1 || vertex > n)
            {
                stair.Selected = 1;
                return true;
            }

            // Pivot commit needs the snapshot length to equal the current point count. It writes
            // the preview XY and the original Z for every vertex.
            if (pivotEdit && previewPathX != null && previewPathY != null && origPathX != null && pathCount == n)
            {
                for (int i = 1; i <= n; i++)
                {
                    stair.PointXR[i] = previewPathX[i];
                    stair.PointYR[i] = previewPathY[i];
                    stair.PointZR[i] = origPathZ[i];
                }

                // An invalid pivot result is undone from the snapshot and the stair is still
                // rebuilt, so the solid drops any preview shape.
                if (!HasExactlyOneSlopingFlight(stair))
                {
                    for (int i = 1; i <= n; i++)
                    {
                        stair.PointXR[i] = origPathX[i];
                        stair.PointYR[i] = origPathY[i];
                        stair.PointZR[i] = origPathZ[i];
                    }
                    stair.Selected = 1;
                    _stairIndex = stairIndex;
                    try { RebuildSurfaces(fullRefresh: true); }
                    finally { _stairIndex = 0; }
                    return true;
                }

                stair.Selected = 1;
                StructuralModelStore.Instance.MarkDirty();
                _stairIndex = stairIndex;
                try { RebuildSurfaces(fullRefresh: true); }
                finally { _stairIndex = 0; }
                return true;
            }

            // Coincidence is measured in 3D against the stair's current neighbours. Example:
            // neighbour (5,0,0) and preview (5.004,0.003,0) are 0.005 apart, which is under 0.01,
            // so a merge is tried.
            var coincidePrev = vertex > 1 &&
                Dist3(px, py, pz,
                    stair.PointXR[vertex - 1], stair.PointYR[vertex - 1], stair.PointZR[vertex - 1]) < MinSegLen;
            var coincideNext = vertex < n &&
                Dist3(px, py, pz,
                    stair.PointXR[vertex + 1], stair.PointYR[vertex + 1], stair.PointZR[vertex + 1]) < MinSegLen;

            if (coincidePrev || coincideNext)
            {
                // A two-point path cannot lose a vertex, so a coinciding move is reverted.
                if (n <= 2)
                {
                    RestoreVertex(stairIndex, stair, vertex, ox, oy, oz);
                    return true;
                }

                // The previous neighbour wins when both coincide. A merge is allowed only if the
                // neighbour is level with the new or the old Z; for example neighbour 3.00 and
                // preview 3.02 pass.
                var neighbor = coincidePrev ? vertex - 1 : vertex + 1;
                var nz = stair.PointZR[neighbor];
                if (!IsHorizontalZ(nz, pz) && !IsHorizontalZ(nz, oz))
                {
                    RestoreVertex(stairIndex, stair, vertex, ox, oy, oz);
                    return true;
                }

                // The full path is backed up because RemoveVertexAt shifts entries down and lowers
                // the count.
                var backupX = new double[n + 1];
                var backupY = new double[n + 1];
                var backupZ = new double[n + 1];
                for (int i = 1; i <= n; i++)
                {
                    backupX[i] = stair.PointXR[i];
                    backupY[i] = stair.PointYR[i];
                    backupZ[i] = stair.PointZR[i];
                }

                var snapX = stair.PointXR[neighbor];
                var snapY = stair.PointYR[neighbor];
                var snapZ = stair.PointZR[neighbor];
                // The vertex takes the neighbour's exact coordinates and is then removed, so the
                // path continues through the neighbour.
                stair.PointXR[vertex] = snapX;
                stair.PointYR[vertex] = snapY;
                stair.PointZR[vertex] = snapZ;
                RemoveVertexAt(stair, vertex);

                // Restoring sets the count back to n. RemoveVertexAt only shifted entries, so
                // indices up to n can be written back directly.
                if (!HasExactlyOneSlopingFlight(stair))
                {
                    // Merge would leave 0 or 2+ slopes: restore the pre-merge path.
                    stair.PointNumbers = n;
                    for (int i = 1; i <= n; i++)
                    {
                        stair.PointXR[i] = backupX[i];
                        stair.PointYR[i] = backupY[i];
                        stair.PointZR[i] = backupZ[i];
                    }
                    stair.Selected = 1;
                    _stairIndex = stairIndex;
                    try { RebuildSurfaces(fullRefresh: true); }
                    finally { _stairIndex = 0; }
                    return true;
                }

                stair.Selected = 1;
                StructuralModelStore.Instance.MarkDirty();
                _stairIndex = stairIndex;
                try { RebuildSurfaces(fullRefresh: true, topologyChanged: true); }
                finally { _stairIndex = 0; }
                return true;
            }

            // Plain move: write the preview, then keep it only if the path still has exactly one
            // valid sloping flight.
            stair.PointXR[vertex] = px;
            stair.PointYR[vertex] = py;
            stair.PointZR[vertex] = pz;

            if (!HasExactlyOneSlopingFlight(stair))
            {
                RestoreVertex(stairIndex, stair, vertex, ox, oy, oz);
                return true;
            }

            stair.Selected = 1;
            StructuralModelStore.Instance.MarkDirty();
            _stairIndex = stairIndex;
            try { RebuildSurfaces(fullRefresh: true); }
            finally { _stairIndex = 0; }
            return true;
        }

        /// <summary>
        /// The comparison is inclusive, so 2.00 and 2.05 still count as level.
        /// </summary>
        private static bool IsHorizontalZ(double z1, double z2)
        {
            return Math.Abs(z1 - z2) <= SlopeZTol;
        }

        /// <summary>
        /// Remove path index <paramref name="vertex"/> (1..n) and decrement PointNumbers.
        /// </summary>
        private static void RemoveVertexAt(StairElements stair, int vertex)
        {
            // Shifts the 1-based entries after the vertex down by one. For n=4, removing 2 moves
            // entries 3 and 4 to 2 and 3 and sets the count to 3. Calls with an invalid index or
            // at most two points do nothing.
            int n = stair.PointNumbers;
            if (vertex < 1 || vertex > n || n <= 2)
                return;

            for (int i = vertex; i < n; i++)
            {
                stair.PointXR[i] = stair.PointXR[i + 1];
                stair.PointYR[i] = stair.PointYR[i + 1];
                stair.PointZR[i] = stair.PointZR[i + 1];
            }
            stair.PointNumbers = n - 1;
        }

        /// <summary>
        /// Puts the start position back and removes the edit mark. The rebuild is skipped when no
        /// positive stair index is given.
        /// </summary>
        private static void RestoreVertex(int stairIndex, StairElements stair, int vertex,
            double ox, double oy, double oz)
        {
            stair.PointXR[vertex] = ox;
            stair.PointYR[vertex] = oy;
            stair.PointZR[vertex] = oz;
            stair.Selected = 1;
            if (stairIndex <= 0) return;
            _stairIndex = stairIndex;
            try { RebuildSurfaces(fullRefresh: true); }
            finally { _stairIndex = 0; }
        }

        /// <summary>
        /// Counts segments whose end Zs differ by more than SlopeZTol; exactly one must slope and
        /// its plan length must be at least MinHorizontalRun. For Z 0,0,3,3 only segment 2 to 3
        /// slopes; for 0,1.5,3 two slope, so the result is false.
        /// </summary>
        private static bool HasExactlyOneSlopingFlight(StairElements stair)
        {
            if (stair == null) return false;
            int n = stair.PointNumbers;
            if (n < 2) return false;

            int slopeCount = 0;
            int slopeSegStart = 0;
            for (int i = 1; i < n; i++)
            {
                if (Math.Abs(stair.PointZR[i] - stair.PointZR[i + 1]) > SlopeZTol)
                {
                    slopeCount++;
                    slopeSegStart = i;
                }
            }

            if (slopeCount != 1) return false;

            var dx = stair.PointXR[slopeSegStart] - stair.PointXR[slopeSegStart + 1];
            var dy = stair.PointYR[slopeSegStart] - stair.PointYR[slopeSegStart + 1];
            return Math.Sqrt(dx * dx + dy * dy) >= MinHorizontalRun;
        }

        /// <summary>
        /// Same slope count without the plan-length check.
        /// </summary>
        private static int CountSlopingSegments(StairElements stair)
        {
            if (stair == null) return 0;
            int n = stair.PointNumbers;
            if (n < 2) return 0;

            int count = 0;
            for (int i = 1; i < n; i++)
            {
                if (Math.Abs(stair.PointZR[i] - stair.PointZR[i + 1]) > SlopeZTol)
                    count++;
            }
            return count;
        }

        /// <summary>Vertex delete is not supported for stair paths.</summary>
        public static bool TryDeleteHoveredVertex() => false;

        /// <summary>
        /// Nothing is drawn when elements cannot be changed. During an edit the preview is drawn;
        /// otherwise the grips of the only selected stair are drawn.
        /// </summary>
        public static void Draw()
        {
            if (!ArchOpeningSupport.CanMutateArchitecturalElements()) return;
            if (_editing)
            {
                DrawEditing();
                return;
            }

            int si;
            StairElements stair;
            if (!TryGetSoleSelectedStair(out si, out stair))
                return;
            DrawIdleGrips(stair);
        }

        /// <summary>
        /// The dashed outline is drawn with depth testing and depth writes off so it shows through
        /// the solid; the pushed attributes are popped before the overlay starts.
        /// </summary>
        private static void DrawIdleGrips(StairElements stair)
        {
            int n = stair.PointNumbers;
            if (n < 2) return;

            Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(0);

            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, 0x00FF);

            Gl.glLineWidth(2f);
            Gl.glColor4f(EdgeR, EdgeG, EdgeB, 0.95f);
            Gl.glBegin(Gl.GL_LINE_STRIP);
            for (int i = 1; i <= n; i++)
                Vertex(stair.PointXR[i], stair.PointYR[i], stair.PointZR[i]);
            Gl.glEnd();

            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glDepthMask(1);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glPopAttrib();

            // Every vertex is projected before TryBeginScreenOverlay replaces the projection and
            // modelview matrices. Vertices whose projection fails are marked and skipped.
            var pxs = new float[n + 1];
            var pys = new float[n + 1];
            var ok = new bool[n + 1];
            for (var i = 1; i <= n; i++)
            {
                ok[i] = GlPick.TryProjectDraderexToClient(
                    stair.PointXR[i], stair.PointYR[i], stair.PointZR[i], out pxs[i], out pys[i]);
            }

            float vpW, vpH;
            if (!TryBeginScreenOverlay(out vpW, out vpH))
                return;
            try
            {
                for (var i = 1; i <= n; i++)
                {
                    if (!ok[i]) continue;
                    float sx = pxs[i], sy = pys[i];
                    // Grips up to 8 pixels outside the viewport are still drawn so edge grips stay
                    // partly visible; farther ones are skipped.
                    if (sx < -8f || sy < -8f || sx > vpW + 8f || sy > vpH + 8f) continue;

                    DrawEndGripScreen(sx, sy, EndGripPx, _hoverVertex == i);
                }
            }
            finally
            {
                EndScreenOverlay();
            }
        }

        /// <summary>
        /// The stair arrays may already hold the live preview. The outline still takes the moving
        /// vertex, or the whole pivot path, from the preview fields, so it follows the cursor even
        /// when the solid shows a rejected preview.
        /// </summary>
        private static void DrawEditing()
        {
            StairElements stair;
            if (!StairStoreAccess.TryGetStair(_stairIndex, out stair) || stair == null) return;

            int n = stair.PointNumbers;
            if (n < 2) return;

            Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(0);

            // The polar/ortho guide is drawn first, under the dashed preview outline.
            if (GlFrameOsnap.HasPolarOrthoAssist)
                GlFrameOsnap.DrawPolarOrthoGuide();

            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, 0x00FF);

            // Preview outline while dragging.
            Gl.glLineWidth(2.2f);
            Gl.glColor4f(0.05f, 0.40f, 0.95f, 0.95f);
            Gl.glBegin(Gl.GL_LINE_STRIP);
            for (int i = 1; i <= n; i++)
            {
                double x, y, z;
                // Pivot mode pairs the preview XY with the snapshot Z, since a rotation never
                // changes heights.
                if (_flightPivotEdit && _previewPathX != null && i <= _pathCount)
                {
                    x = _previewPathX[i];
                    y = _previewPathY[i];
                    z = _origPathZ != null ? _origPathZ[i] : stair.PointZR[i];
                }
                else
                {
                    x = (i == _vertex) ? _previewX : stair.PointXR[i];
                    y = (i == _vertex) ? _previewY : stair.PointYR[i];
                    z = (i == _vertex) ? _previewZ : stair.PointZR[i];
                }
                Vertex(x, y, z);
            }
            Gl.glEnd();

            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glDepthMask(1);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glPopAttrib();

            // Only the moving grip gets a marker, always in the highlight colour.
            float sx = 0, sy = 0;
            if (GlPick.TryProjectDraderexToClient(_previewX, _previewY, _previewZ, out sx, out sy))
            {
                float vpW, vpH;
                if (TryBeginScreenOverlay(out vpW, out vpH))
                {
                    try
                    {
                        if (sx >= -8f && sy >= -8f && sx <= vpW + 8f && sy <= vpH + 8f)
                            DrawEndGripScreen(sx, sy, EndGripPx, true);
                    }
                    finally
                    {
                        EndScreenOverlay();
                    }
                }
            }

            // The solid comes from the stair's current data, which UpdateLiveSolidPreview has
            // recalculated.
            GlStairDraw.DrawSolidFromElement(stair);
            GlStairDraw.DrawExistingStairEdgeGuides(_stairIndex);
        }

        /// <summary>
        /// Pivot mode writes the whole preview path only when the snapshot length still matches the
        /// point count; otherwise the single vertex is written.
        /// </summary>
        private static void WritePreviewToStair(StairElements stair)
        {
            if (_vertex < 1 || _vertex > stair.PointNumbers) return;
            if (_flightPivotEdit && _previewPathX != null && _origPathZ != null && _pathCount == stair.PointNumbers)
            {
                for (int i = 1; i <= _pathCount; i++)
                {
                    stair.PointXR[i] = _previewPathX[i];
                    stair.PointYR[i] = _previewPathY[i];
                    stair.PointZR[i] = _origPathZ[i];
                }
                return;
            }
            stair.PointXR[_vertex] = _previewX;
            stair.PointYR[_vertex] = _previewY;
            stair.PointZR[_vertex] = _previewZ;
        }

        /// <summary>
        /// The sole sloping segment with a horizontal run, as path indices start and start + 1.
        /// </summary>
        private static bool TryGetSlopingSegment(StairElements stair, out int start, out int end)
        {
            // Unlike HasExactlyOneSlopingFlight, a sloping segment with a plan run under
            // MinHorizontalRun is skipped before counting. A near-vertical step next to a real
            // flight therefore still yields the real flight.
            start = end = 0;
            if (stair == null) return false;
            int n = stair.PointNumbers;
            if (n < 2) return false;

            int slopeCount = 0;
            int slopeSegStart = 0;
            for (var i = 1; i < n; i++)
            {
                if (Math.Abs(stair.PointZR[i] - stair.PointZR[i + 1]) <= SlopeZTol)
                    continue;
                var dx = stair.PointXR[i] - stair.PointXR[i + 1];
                var dy = stair.PointYR[i] - stair.PointYR[i + 1];
                if (Math.Sqrt(dx * dx + dy * dy) < MinHorizontalRun)
                    continue;
                slopeCount++;
                slopeSegStart = i;
            }

            if (slopeCount != 1) return false;

            start = slopeSegStart;
            end = slopeSegStart + 1;
            return true;
        }

        /// <summary>
        /// The target comes from _stairIndex. A positive index recalculates and resurfaces that
        /// stair and refreshes its views; zero rebuilds all stair surfaces and the arch mesh cache.
        /// Each step has its own catch, so one failure does not skip the later refreshes.
        /// </summary>
        private static void RebuildSurfaces(bool fullRefresh, bool topologyChanged = false)
        {
            var exitIdx = _stairIndex;
            try
            {
                if (exitIdx > 0)
                {
                    AmsDraw.RecalculateStairFlightMetrics(exitIdx);
                    AmsDraw.CalculatStairPoints(exitIdx);
                    AmsDraw.MakeSurfaceStairs(exitIdx, 1);
                }
                else
                    AmsDraw.MakeAllSurfaceStairs();
            }
            catch
            {
            }

            if (exitIdx > 0)
            {
                try
                {
                    RenderForm.RefreshAllOpenAfterStairUpdates(new System.Collections.Generic.List<int> { exitIdx }, true);
                }
                catch { }
                try
                {
                    MIBEZO.Core.Model.StructuralModelStore.Instance.MarkDirty();
                }
                catch { }
                // Regenerate plan, 3D and elevation views on the UI thread.
                Myglobals.TheFileIsChanged = 1;
                // BeginInvoke queues the 2D, 3D and elevation rendering on the form's thread.
                // IsDisposed is checked again inside because the form may close before the
                // delegate runs.
                try
                {
                    var mf = MainForm.TryGetMainForm();
                    if (mf != null && !mf.IsDisposed)
                    {
                        mf.BeginInvoke(() =>
                        {
                            try
                            {
                                if (mf.IsDisposed) return;
                                var r = new DROWcls();
                                r.Render2d();
                                r.Render3d();
                                r.Renderelev();
                                mf.MakeTempFilesIfNotYetThisTurn(false);
                            }
                            catch { }
                        });
                    }
                }
                catch { }
            }
            else
            {
                try
                {
                    MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.Invalidate();
                }
                catch { }
                try
                {
                    RenderForm.RefreshAllOpenAfterModelChange();
                }
                catch { }
            }

            // Without a full refresh, only the selection display is refreshed.
            if (!fullRefresh)
            {
                try
                {
                    RenderForm.RefreshAllOpenSelectionDisplay();
                }
                catch { }
            }
        }

        /// <summary>
        /// Counts stairs with Visible equal to 0 and Selected 1 or 2, and stops at the second one.
        /// A single stair still fails if any other element kind is selected.
        /// </summary>
        private static bool TryGetSoleSelectedStair(out int stairIndex, out StairElements stair)
        {
            stairIndex = 0;
            stair = null;

            int selected = 0;
            int anyIdx = 0;
            StairElements anyStair = null;

            for (var i = 1; i <= Stair.Number; i++)
            {
                StairElements s;
                if (!StairStoreAccess.TryGetStair(i, out s) || s == null) continue;
                if (s.Visible != 0) continue;
                if (s.Selected != 1 && s.Selected != 2) continue;
                selected++;
                anyIdx = i;
                anyStair = s;
                if (selected > 1) return false;
            }

            if (selected != 1) return false;
            if (HasOtherSelectionKinds()) return false;

            stairIndex = anyIdx;
            stair = anyStair;
            return true;
        }

        /// <summary>
        /// Shell-arch and roof elements count under the same Visible and Selected rule as stairs;
        /// frames and shells count when their bridge selection is 1.
        /// </summary>
        private static bool HasOtherSelectionKinds()
        {
            for (var i = 1; i <= ShellArch.Number; i++)
            {
                StructuralShellArchElement a;
                if (!ShellArchStoreAccess.TryGetShellArch(i, out a) || a == null) continue;
                if (a.Visible == 0 && (a.Selected == 1 || a.Selected == 2)) return true;
            }

            for (var i = 1; i <= Roof.Number; i++)
            {
                StructuralRoofElement r;
                if (!RoofStoreAccess.TryGet(i, out r) || r == null) continue;
                if (r.Visible == 0 && (r.Selected == 1 || r.Selected == 2)) return true;
            }

            var frames = StructuralModelAnalysisBridge.GetFrameCount();
            for (var i = 1; i <= frames; i++)
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1) return true;

            var shells = StructuralModelAnalysisBridge.GetShellCount();
            for (var i = 1; i <= shells; i++)
                if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1) return true;

            return false;
        }

        /// <summary>
        /// Picks the projected vertex nearest the cursor by squared pixel distance; on ties the
        /// lower index wins. Example: vertices at 10 and 30 pixels give the first; a nearest vertex
        /// at 25 pixels gives none, because 625 &gt; 484.
        /// </summary>
        private static bool TryHitVertex(StairElements stair, int mouseX, int mouseY, out int vertex)
        {
            vertex = 0;
            var n = stair.PointNumbers;
            if (n < 2) return false;

            float bestD2 = float.MaxValue;
            var best = 0;
            for (var i = 1; i <= n; i++)
            {
                float sx, sy;
                if (!GlPick.TryProjectDraderexToClient(stair.PointXR[i], stair.PointYR[i], stair.PointZR[i], out sx, out sy))
                    continue;
                var gx = sx - mouseX;
                var gy = sy - mouseY;
                var d2 = gx * gx + gy * gy;
                if (d2 < bestD2)
                {
                    bestD2 = d2;
                    best = i;
                }
            }

            if (best <= 0 || bestD2 > GripHitRadiusPx * GripHitRadiusPx) return false;
            vertex = best;
            return true;
        }

        private static double Dist3(double x1, double y1, double z1,
            double x2, double y2, double z2)
        {
            var dx = x1 - x2;
            var dy = y1 - y2;
            var dz = z1 - z2;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>Real geometry snap — excludes the WorkPlane cursor fallback.</summary>
        private static bool IsGeomSnap(string legacyType)
        {
            // Any non-empty type other than WorkPlane counts as geometry.
            if (string.IsNullOrEmpty(legacyType))
                return false;
            return legacyType != "WorkPlane";
        }

        /// <summary>
        /// The opposite test, except that an empty type also allows the assist.
        /// </summary>
        private static bool AllowsPolarOrthoAssist(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType))
                return true;
            return legacyType == "WorkPlane";
        }

        /// <summary>Direction from path vertex 1 along the drawn alignment (second vertex, or third if duplicate start).</summary>
        private static bool TryGetAlignmentAxis(out double x0, out double y0, out double dx, out double dy)
        {
            // Reads only the snapshot, so outside an edit the arrays are null and the result is
            // false. A duplicate start point moves the axis to segment 2 to 3.
            x0 = y0 = dx = dy = 0d;
            if (_origPathX == null || _origPathY == null || _pathCount < 2)
                return false;
            x0 = _origPathX[1];
            y0 = _origPathY[1];
            dx = _origPathX[2] - x0;
            dy = _origPathY[2] - y0;
            if (dx * dx + dy * dy < 1e-10 && _pathCount >= 3)
            {
                x0 = _origPathX[2];
                y0 = _origPathY[2];
                dx = _origPathX[3] - x0;
                dy = _origPathY[3] - y0;
            }
            return dx * dx + dy * dy >= 1e-10;
        }

        /// <summary>
        /// Perpendicular plan distance from the axis, computed with the unit direction. When no
        /// axis exists, every point counts as on the alignment.
        /// </summary>
        private static bool IsOnAlignment(double x, double y)
        {
            double ax, ay, dx, dy;
            if (!TryGetAlignmentAxis(out ax, out ay, out dx, out dy))
                return true;
            var len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-12) return true;
            var d = Math.Abs((x - ax) * (dy / len) - (y - ay) * (dx / len));
            return d <= 0.05;
        }

        /// <summary>
        /// Pivot-mode state: the mode flag, the path indices of the sloping segment, and the vertex
        /// that stays fixed.
        /// </summary>
        private static bool _flightPivotEdit;
        private static int _slopeStart;
        private static int _slopeEnd;
        private static int _pivotVertex;

        /// <summary>
        /// 1-based snapshot arrays of length n+1 taken at edit start. _segLenXy[i] is the plan
        /// length from vertex i to i+1, and the preview path arrays hold the pivot-mode layout.
        /// </summary>
        private static int _pathCount;
        private static double[] _origPathX;
        private static double[] _origPathY;
        private static double[] _origPathZ;
        private static double[] _segLenXy;
        private static double[] _previewPathX;
        private static double[] _previewPathY;

        /// <summary>
        /// Example: vertices (0,0) and (3,4) give _segLenXy[1] = 5. The preview path starts as a
        /// copy of the original.
        /// </summary>
        private static void SnapshotPath(StairElements stair)
        {
            int n = stair.PointNumbers;
            _pathCount = n;
            _origPathX = new double[n + 1];
            _origPathY = new double[n + 1];
            _origPathZ = new double[n + 1];
            _segLenXy = new double[n + 1];
            _previewPathX = new double[n + 1];
            _previewPathY = new double[n + 1];
            for (int i = 1; i <= n; i++)
            {
                _origPathX[i] = stair.PointXR[i];
                _origPathY[i] = stair.PointYR[i];
                _origPathZ[i] = stair.PointZR[i];
                _previewPathX[i] = _origPathX[i];
                _previewPathY[i] = _origPathY[i];
            }
            for (int i = 1; i < n; i++)
            {
                double dx = _origPathX[i + 1] - _origPathX[i];
                double dy = _origPathY[i + 1] - _origPathY[i];
                _segLenXy[i] = Math.Sqrt(dx * dx + dy * dy);
            }
        }

        /// <summary>
        /// Copies back only up to the smaller of the current and snapshot counts and leaves
        /// PointNumbers as it is.
        /// </summary>
        private static void RestorePathFromSnapshot(StairElements stair)
        {
            if (stair == null || _origPathX == null || _pathCount < 1) return;
            int n = Math.Min(stair.PointNumbers, _pathCount);
            for (int i = 1; i <= n; i++)
            {
                stair.PointXR[i] = _origPathX[i];
                stair.PointYR[i] = _origPathY[i];
                stair.PointZR[i] = _origPathZ[i];
            }
        }

        /// <summary>
        /// The pivot stays at its original position; the grip moves in plan along the direction
        /// from the pivot to the cursor. The other vertices keep their plan segment lengths and
        /// are laid out along that direction; all Z values stay unchanged.
        /// </summary>
        private static void ApplyFlightPivotPreview(double mouseX, double mouseY)
        {
            // Example: path (-2,0),(0,0),(5,0),(7,0) with pivot 2 and grip 3, cursor at (0,10).
            // The direction is (0,1) and the length 10, so the grip goes to (0,10), vertex 4 to
            // (0,12) and vertex 1 to (0,-2). The flight's run follows the cursor distance, other
            // segments keep their lengths, and the whole path is laid out on one line.
            if (_origPathX == null || _previewPathX == null || _pathCount < 2) return;

            int pivot = _pivotVertex;
            int grip = _vertex;
            if (!(pivot >= 1 && grip >= 1 && pivot <= _pathCount && grip <= _pathCount)) return;

            double px = _origPathX[pivot];
            double py = _origPathY[pivot];

            double xyDx = mouseX - px;
            double xyDy = mouseY - py;
            double xyLen = Math.Sqrt(xyDx * xyDx + xyDy * xyDy);

            // With the cursor within 0.05 of the pivot, the original grip direction is used at the
            // minimum run. If the grip itself sat on the pivot, the preview is left unchanged.
            if (xyLen < MinHorizontalRun)
            {
                xyDx = _origPathX[grip] - px;
                xyDy = _origPathY[grip] - py;
                double fallbackLen = Math.Sqrt(xyDx * xyDx + xyDy * xyDy);
                if (fallbackLen < 1e-12)
                {
                    _previewX = _previewPathX[grip];
                    _previewY = _previewPathY[grip];
                    _previewZ = _origPathZ[grip];
                    return;
                }
                xyDx /= fallbackLen;
                xyDy /= fallbackLen;
                xyLen = MinHorizontalRun;
            }
            else
            {
                xyDx /= xyLen;
                xyDy /= xyLen;
            }

            // The preview starts from the original plan positions on every call, so no rounding
            // builds up across mouse moves.
            for (int i = 1; i <= _pathCount; i++)
            {
                _previewPathX[i] = _origPathX[i];
                _previewPathY[i] = _origPathY[i];
            }

            _previewPathX[pivot] = px;
            _previewPathY[pivot] = py;

            _previewPathX[grip] = px + xyDx * xyLen;
            _previewPathY[grip] = py + xyDy * xyLen;

            // When the grip precedes the pivot, vertices before the grip continue outward along
            // the direction and vertices after the pivot run the opposite way. The else branch
            // mirrors this for a grip after the pivot.
            if (grip == _slopeStart)
            {
                for (int i = grip - 1; i >= 1; i--)
                {
                    _previewPathX[i] = _previewPathX[i + 1] + xyDx * _segLenXy[i];
                    _previewPathY[i] = _previewPathY[i + 1] + xyDy * _segLenXy[i];
                }
                for (int i = pivot + 1; i <= _pathCount; i++)
                {
                    _previewPathX[i] = _previewPathX[i - 1] - xyDx * _segLenXy[i - 1];
                    _previewPathY[i] = _previewPathY[i - 1] - xyDy * _segLenXy[i - 1];
                }
            }
            else
            {
                for (int i = grip + 1; i <= _pathCount; i++)
                {
                    _previewPathX[i] = _previewPathX[i - 1] + xyDx * _segLenXy[i - 1];
                    _previewPathY[i] = _previewPathY[i - 1] + xyDy * _segLenXy[i - 1];
                }
                for (int i = pivot - 1; i >= 1; i--)
                {
                    _previewPathX[i] = _previewPathX[i + 1] - xyDx * _segLenXy[i];
                    _previewPathY[i] = _previewPathY[i + 1] - xyDy * _segLenXy[i];
                }
            }

            _previewX = _previewPathX[grip];
            _previewY = _previewPathY[grip];
            _previewZ = _origPathZ[grip];
        }

        // ── Screen-space overlay ──

        private static bool TryBeginScreenOverlay(out float vpW, out float vpH)
        {
            // The ortho projection has top 0, so Y grows downward like client coordinates. On a
            // viewport under 2 pixels nothing is pushed, so EndScreenOverlay must only follow a
            // true result.
            vpW = vpH = 0f;
            int[] vp = new int[4];
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);
            vpW = vp[2];
            vpH = vp[3];
            if (vpW < 2f || vpH < 2f) return false;

            Gl.glPushAttrib(Gl.GL_LINE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_TEXTURE_BIT | Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_HINT_BIT);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glOrtho(0, vpW, vpH, 0, -1, 1);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(0);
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
        /// Pops in reverse order of TryBeginScreenOverlay and leaves the modelview matrix current.
        /// </summary>
        private static void EndScreenOverlay()
        {
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glDepthMask(1);
            Gl.glPopAttrib();
        }

        private static void DrawEndGripScreen(float sx, float sy, float r, bool highlight)
        {
            // Flooring and adding 0.5 centres the disc on a pixel centre.
            sx = (float)Math.Floor(sx) + 0.5f;
            sy = (float)Math.Floor(sy) + 0.5f;

            if (highlight)
                Gl.glColor4f(1f, 0.82f, 0.12f, 0.95f);
            else
                Gl.glColor4f(0.2f, 0.7f, 0.95f, 0.92f);

            // The fan has 17 rim points because k runs to 16 and closes the circle; the outline
            // loop below uses 16, since a line loop closes by itself.
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            Gl.glVertex2f(sx, sy);
            for (var k = 0; k <= CircleSegs; k++)
            {
                var ang = 2.0 * Math.PI * k / CircleSegs;
                Gl.glVertex2f(
                    sx + r * (float)Math.Cos(ang),
                    sy + r * (float)Math.Sin(ang));
            }
            Gl.glEnd();

            Gl.glLineWidth(1.2f);
            Gl.glColor4f(0.05f, 0.08f, 0.12f, 0.85f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (var k = 0; k < CircleSegs; k++)
            {
                var ang = 2.0 * Math.PI * k / CircleSegs;
                Gl.glVertex2f(
                    sx + r * (float)Math.Cos(ang),
                    sy + r * (float)Math.Sin(ang));
            }
            Gl.glEnd();

            Gl.glLineWidth(1f);
        }

        private static void Vertex(double x, double y, double z)
        {
            // The model is Z-up. GL receives (x, z, -y), so model height becomes GL Y and model Y
            // becomes negative GL Z, in single precision.
            Gl.glVertex3f((float)x, (float)z, (float)(-y));
        }
    }
}
