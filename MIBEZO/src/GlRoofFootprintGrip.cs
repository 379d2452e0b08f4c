/*
 * Lets the user drag one footprint vertex of the single selected roof in the rendered 3D view,
 * with a live preview, then commit or revert the move. A left click on a grip starts an edit. Each
 * mouse move goes through TryUpdatePreview, which snaps the cursor, applies any typed length or
 * angle from the main form, and writes the preview straight into the roof's point arrays. A second
 * click runs TryCommit, while Cancel restores the original coordinates. All edit state lives in
 * static fields shared by these calls, so this class holds at most one vertex edit at a time. Draw
 * renders either idle grips or the editing overlay.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    internal static class GlRoofFootprintGrip
    {
        /// <summary>
        /// Pick radius in client pixels, compared against squared distance, so the limit is 22 * 22
        /// = 484 px².
        /// </summary>
        private const float GripHitRadiusPx = 22f;
        /// <summary>
        /// Radius in pixels of the grip discs drawn by DrawEndGripScreen.
        /// </summary>
        private const float EndGripPx = 4f;
        /// <summary>
        /// Number of segments used to approximate each grip circle.
        /// </summary>
        private const int CircleSegs = 16;
        /// <summary>
        /// Minimum distance in model units between the committed vertex and either neighbour; a
        /// shorter edge makes TryCommit revert the vertex.
        /// </summary>
        private const double MinEdgeLen = 0.01;

        /// <summary>
        /// True from the activating click until TryCommit or Cancel resets it.
        /// </summary>
        private static bool _editing;
        /// <summary>
        /// Set by the click that starts an edit, so a caller can swallow that click's mouse-up once
        /// through TryConsumeActivatingMouseUp.
        /// </summary>
        private static bool _ignoreNextLeftUp;
        /// <summary>
        /// One-based index of the vertex under the cursor, or 0 for none; it is also set to the
        /// grabbed vertex when an edit starts.
        /// </summary>
        private static int _hoverVertex;

        /// <summary>
        /// One-based roof index being edited; 0 while idle.
        /// </summary>
        private static int _roofIndex;
        private static int _vertex;
        /// <summary>
        /// Vertex coordinates before the drag, restored by Cancel and by TryCommit when an edge
        /// would become too short.
        /// </summary>
        private static double _origX;
        private static double _origY;
        /// <summary>
        /// Current dragged position, which is also written into the roof during the preview.
        /// </summary>
        private static double _previewX;
        private static double _previewY;
        /// <summary>
        /// Base level of the roof, used as the plane for snapping, ray picking and drawing.
        /// </summary>
        private static double _baseZ;
        /// <summary>
        /// Anchor is the previous perimeter point; length display, polar/ortho assist and typed
        /// length are all measured from it.
        /// </summary>
        private static double _fixedX;
        private static double _fixedY;
        /// <summary>
        /// Legacy type of the last snap; _geomSnap is true for any non-empty type other than
        /// "WorkPlane" and controls whether a snap marker is drawn.
        /// </summary>
        private static string _snapType = string.Empty;
        private static bool _geomSnap;

        public static bool IsEditing { get { return _editing; } }
        /// <summary>
        /// Reports 0 rather than a stale index when no edit is active.
        /// </summary>
        public static int EditingRoofIndex { get { return _editing ? _roofIndex : 0; } }
        /// <summary>
        /// Hover is only reported while idle, because during an edit _hoverVertex holds the grabbed
        /// vertex.
        /// </summary>
        public static bool HoverGrip { get { return !_editing && _hoverVertex > 0; } }

        /// <summary>
        /// All four conditions must hold: editing is allowed, an edit is active with valid indices,
        /// and the active view is the rendered 3D kind.
        /// </summary>
        public static bool IsLengthOverlayActive()
        {
            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
                return false;
            if (!_editing || _roofIndex <= 0 || _vertex <= 0)
                return false;
            if (!IsOpenGlDocumentActive())
                return false;
            return true;
        }

        /// <summary>
        /// Prefers the active session; if there is none, falls back to the last activated
        /// viewport's session. Any exception counts as not active.
        /// </summary>
        private static bool IsOpenGlDocumentActive()
        {
            try
            {
                var session = ViewSessionManager.Shared.ActiveSession;
                if (session != null)
                    return session.Kind == ViewKind.View3DRendered;
                var viewport = DocumentViewService.LastActivated;
                return viewport?.Session != null && viewport.Session.Kind == ViewKind.View3DRendered;
            }
            catch { return false; }
        }

        /// <summary>
        /// Because the preview writes into the roof, Cancel must put the original point back.
        /// Surfaces are rebuilt only if the coordinates actually differ by more than 1e-9, and
        /// walls are not clipped.
        /// </summary>
        public static void Cancel()
        {
            bool geomChanged = false;
            if (_editing && _roofIndex > 0 && _vertex > 0)
            {
                StructuralRoofElement roof;
                if (RoofStoreAccess.TryGet(_roofIndex, out roof) && roof != null && _vertex <= roof.PointNumbers)
                {
                    if (Math.Abs(roof.PointX[_vertex] - _origX) > 1e-9 || Math.Abs(roof.PointY[_vertex] - _origY) > 1e-9)
                    {
                        roof.PointX[_vertex] = _origX;
                        roof.PointY[_vertex] = _origY;
                        RoofStoreAccess.ApplyLevelToPoints(roof);
                        geomChanged = true;
                    }
                    // Selected 2 marks the roof under edit (set when the edit starts); it returns
                    // to the plain selected state 1.
                    if (roof.Selected == 2)
                        roof.Selected = 1;
                }
            }
            _editing = false;
            _ignoreNextLeftUp = false;
            _hoverVertex = 0;
            _roofIndex = 0;
            _vertex = 0;
            _snapType = string.Empty;
            _geomSnap = false;
            GlFrameOsnap.ClearPolarOrthoAssist();
            NotifyLengthUiEnd();
            if (geomChanged)
                RebuildSurfaces(false, true);
        }

        /// <summary>
        /// Lets a caller tell whether there was an edit to cancel.
        /// </summary>
        public static bool TryCancelEditing()
        {
            if (!_editing)
                return false;
            Cancel();
            return true;
        }

        /// <summary>
        /// Returns true exactly once after the click that started an edit, then clears the flag.
        /// </summary>
        public static bool TryConsumeActivatingMouseUp()
        {
            if (!_ignoreNextLeftUp)
                return false;
            _ignoreNextLeftUp = false;
            return true;
        }

        /// <summary>
        /// Returns true when the click was consumed. Draw tools take precedence. If editing is not
        /// allowed, an active edit is cancelled. During an edit, the preview is first moved to the
        /// click position and then committed, so the commit uses the exact click point.
        /// </summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (GlRoofDraw.IsDrawMode || GlShellDraw.IsDrawMode || GlStairDraw.IsDrawMode
                || GlFrameDraw.IsDrawMode || GlArchWallDraw.IsDrawMode || GlArchOpeningPlace.IsDrawMode
                || GlRailingDraw.IsDrawMode)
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

            // Second click of the edit: update to this position, then commit.
            if (_editing)
            {
                TryUpdatePreview(mouseX, mouseY, viewW, viewH);
                TryCommit();
                return true;
            }

            int roofIndex;
            StructuralRoofElement roof;
            if (!TryGetSoleSelectedRoof(out roofIndex, out roof))
                return false;

            int vertex;
            if (!TryHitVertex(roof, mouseX, mouseY, viewW, viewH, out vertex))
                return false;

            // Ends any other grip tool's edit, so only this grip is editing once this edit begins.
            if (GlArchWallBaseGrip.IsEditing)
                GlArchWallBaseGrip.Cancel();
            if (GlArchOpeningGrip.IsEditing)
                GlArchOpeningGrip.Cancel();
            if (GlStairPathGrip.IsEditing)
                GlStairPathGrip.Cancel();
            if (GlRailingPathGrip.IsEditing)
                GlRailingPathGrip.Cancel();
            if (GlSlabFootprintGrip.IsEditing)
                GlSlabFootprintGrip.Cancel();

            _roofIndex = roofIndex;
            _vertex = vertex;
            _editing = true;
            _hoverVertex = vertex;
            // The preview starts at the grabbed point, so the first length shown is the current
            // length of the edge from the anchor.
            _origX = roof.PointX[vertex];
            _origY = roof.PointY[vertex];
            _previewX = _origX;
            _previewY = _origY;
            _baseZ = RoofStoreAccess.ResolveBaseLevel(roof);

            // Anchor = previous perimeter point, not the grabbed vertex.
            int fixedIdx = (vertex == 1) ? roof.PointNumbers : vertex - 1;
            // Index wraps around: on a 5-point roof, grabbing vertex 1 anchors at point 5, while
            // grabbing vertex 3 anchors at point 2.
            _fixedX = roof.PointX[fixedIdx];
            _fixedY = roof.PointY[fixedIdx];

            // TryGetSoleSelectedRoof accepts both 1 and 2, so the roof stays the sole selection
            // during the edit.
            roof.Selected = 2;
            _ignoreNextLeftUp = true;
            NotifyLengthUiBegin();
            return true;
        }

        /// <summary>
        /// Returns true when the hovered vertex changed. While any grip tool is editing, it returns
        /// false and leaves _hoverVertex untouched.
        /// </summary>
        public static bool UpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (_editing || GlArchWallBaseGrip.IsEditing || GlArchOpeningGrip.IsEditing
                || GlStairPathGrip.IsEditing || GlSlabFootprintGrip.IsEditing || GlRailingPathGrip.IsEditing)
                return false;
            if (GlRoofDraw.IsDrawMode || GlShellDraw.IsDrawMode || GlStairDraw.IsDrawMode
                || GlFrameDraw.IsDrawMode || GlArchWallDraw.IsDrawMode || GlArchOpeningPlace.IsDrawMode
                || GlRailingDraw.IsDrawMode)
                return false;

            // When editing is not permitted, hover is cleared, and a change is reported only if a
            // vertex was highlighted.
            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
            {
                int gone = _hoverVertex;
                _hoverVertex = 0;
                return gone != 0;
            }

            // Hover is recomputed from scratch; if nothing is hit, the result reports whether a
            // previous highlight disappeared.
            int old = _hoverVertex;
            _hoverVertex = 0;

            int roofIndex;
            StructuralRoofElement roof;
            if (!TryGetSoleSelectedRoof(out roofIndex, out roof))
                return old != 0;

            int vertex;
            if (!TryHitVertex(roof, mouseX, mouseY, viewW, viewH, out vertex))
                return old != 0;

            _hoverVertex = vertex;
            return old != _hoverVertex;
        }

        /// <summary>
        /// Returns false only when no edit is active or the roof or vertex is invalid. Snapping
        /// tries an object snap referenced to the anchor, then a free pick, then a ray hit on the
        /// horizontal plane at the base level.
        /// </summary>
        public static bool TryUpdatePreview(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!_editing || _roofIndex <= 0)
                return false;

            StructuralRoofElement roof;
            if (!RoofStoreAccess.TryGet(_roofIndex, out roof) || roof == null)
                return false;

            int n = roof.PointNumbers;
            // A footprint needs at least 3 points; _vertex must be a valid one-based index.
            if (n < 3 || _vertex < 1 || _vertex > n)
                return false;

            // Re-anchor to the current previous perimeter point.
            int fixedIdx = (_vertex == 1) ? n : _vertex - 1;
            _fixedX = roof.PointX[fixedIdx];
            _fixedY = roof.PointY[fixedIdx];
            // The base level is re-resolved on every move rather than reused from the start of the
            // edit.
            _baseZ = RoofStoreAccess.ResolveBaseLevel(roof);

            bool pointFound = false;
            GlFrameOsnap.Result snap = default(GlFrameOsnap.Result);
            // Restricts snapping to the horizontal plane at the base level, with a 0.02 tolerance.
            // The finally block clears this filter even if resolution throws.
            GlFrameOsnap.ClearPlaneFilter();
            GlFrameOsnap.SetPlaneFilter(0, 0, _baseZ, 0, 0, 1, 0.02);
            try
            {
                pointFound = GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH, _fixedX, _fixedY, _baseZ, true, out snap);
                if (!pointFound)
                    pointFound = GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out snap);
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }

            if (!pointFound)
            {
                double px, py;
                // Last fallback: if the ray also misses, the method returns true without moving
                // the preview or touching the roof.
                if (!GlPick.TryRayHitDraderexZPlane(mouseX, mouseY, viewW, viewH, _baseZ, out px, out py))
                    return true;
                snap = new GlFrameOsnap.Result { Hit = true, X = px, Y = py, Z = _baseZ, LegacyType = "WorkPlane" };
                pointFound = true;
            }

            if (pointFound)
            {
                // Only work-plane or untyped picks go through the assist, which can adjust snap by
                // ref; object snaps keep their exact position.
                if (AllowsPolarOrthoAssist(snap.LegacyType))
                    GlFrameOsnap.TryApplyPolarOrthoAssist(_fixedX, _fixedY, _baseZ, ref snap, true);
                else
                    GlFrameOsnap.ClearPolarOrthoAssist();

                _previewX = snap.X;
                _previewY = snap.Y;
                _snapType = snap.LegacyType ?? string.Empty;
                _geomSnap = IsGeomSnap(_snapType);
            }

            // The typed length or angle is applied after snapping so it overrides the mouse
            // position. The result is then written into the roof, so DrawEditing's solid reflects
            // it.
            ApplyTypedLengthAngle();
            WritePreviewToRoof(roof);
            return true;
        }

        /// <summary>
        /// Re-applies a typed value without mouse movement. It returns true during an edit even if
        /// the roof can no longer be found.
        /// </summary>
        public static bool TryApplyTypedLengthNow()
        {
            if (!_editing) return false;
            ApplyTypedLengthAngle();
            StructuralRoofElement roof;
            if (RoofStoreAccess.TryGet(_roofIndex, out roof) && roof != null)
                WritePreviewToRoof(roof);
            return true;
        }

        /// <summary>
        /// Returns true whenever an edit was active. All edit state is cleared before the roof is
        /// touched, so every early return below leaves the tool idle.
        /// </summary>
        public static bool TryCommit()
        {
            if (!_editing)
                return false;

            // Snapshot into locals, because the fields are reset below.
            int roofIndex = _roofIndex;
            int vertex = _vertex;
            double newX = _previewX;
            double newY = _previewY;
            double origX = _origX;
            double origY = _origY;

            // The typed length or angle wins over the last mouse preview, so the coordinates are
            // re-read after applying it.
            ApplyTypedLengthAngle();
            newX = _previewX;
            newY = _previewY;

            _editing = false;
            _ignoreNextLeftUp = false;
            _hoverVertex = 0;
            _roofIndex = 0;
            _vertex = 0;
            _snapType = string.Empty;
            _geomSnap = false;
            GlFrameOsnap.ClearPolarOrthoAssist();
            NotifyLengthUiEnd();

            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
                return true;

            StructuralRoofElement roof;
            if (!RoofStoreAccess.TryGet(roofIndex, out roof) || roof == null)
                return true;

            int n = roof.PointNumbers;
            // An invalid vertex only drops the editing mark.
            if (n < 3 || vertex < 1 || vertex > n)
            {
                roof.Selected = 1;
                return true;
            }

            // Neighbours wrap around: with n = 4 and vertex 4, prev is 3 and next is 1.
            int prevIdx = (vertex == 1) ? n : vertex - 1;
            int nextIdx = (vertex == n) ? 1 : vertex + 1;
            double dPrev = Math.Sqrt((newX - roof.PointX[prevIdx]) * (newX - roof.PointX[prevIdx])
                + (newY - roof.PointY[prevIdx]) * (newY - roof.PointY[prevIdx]));
            double dNext = Math.Sqrt((newX - roof.PointX[nextIdx]) * (newX - roof.PointX[nextIdx])
                + (newY - roof.PointY[nextIdx]) * (newY - roof.PointY[nextIdx]));
            // Degenerate-edge guard: if the new point lies within 0.01 of either neighbour, the
            // original is restored and surfaces are rebuilt. The model is not marked dirty in this
            // case.
            if (dPrev < MinEdgeLen || dNext < MinEdgeLen)
            {
                roof.PointX[vertex] = origX;
                roof.PointY[vertex] = origY;
                RoofStoreAccess.ApplyLevelToPoints(roof);
                roof.Selected = 1;
                RebuildSurfaces(false, true);
                return true;
            }

            // Successful move: mark the model dirty and rebuild with wall clipping, the only place
            // clipWalls is true.
            roof.PointX[vertex] = newX;
            roof.PointY[vertex] = newY;
            RoofStoreAccess.ApplyLevelToPoints(roof);
            roof.Selected = 1;
            RoofStoreAccess.MarkDirty();
            RebuildSurfaces(true, true);
            return true;
        }

        /// <summary>
        /// Length HUD while dragging one footprint vertex, measured from the fixed
        /// (previous) vertex to the moving grip.
        /// </summary>
        public static void DrawLengthOverlay(int vw, int vh)
        {
            // Tiny or collapsed viewports draw nothing.
            if (vw < 2 || vh < 2)
                return;
            if (!IsLengthOverlayActive())
                return;

            GlFrameDrawAngleOverlay.DrawHorizontalSegmentWorldOverlay(
                _fixedX, _fixedY, _baseZ,
                _previewX, _previewY, _baseZ,
                vw, vh);
        }

        /// <summary>Screen layout of the length input box for the fixed vertex → preview vertex segment.</summary>
        public static bool TryGetLengthInputLayout(int vw, int vh, int boxW, int boxH,
            out int left, out int top, out double length)
        {
            // Outputs are zeroed first, so a false result leaves 0 in all three.
            left = top = 0;
            length = 0;
            if (!IsLengthOverlayActive())
                return false;

            return GlFrameDrawAngleOverlay.TryGetHorizontalSegmentLengthLayout(
                _fixedX, _fixedY, _baseZ,
                _previewX, _previewY, _baseZ,
                vw, vh, boxW, boxH,
                out left, out top, out length);
        }

        /// <summary>
        /// Draw grips / overlay only for the single selected roof (Selected == 1/2).
        /// </summary>
        public static void Draw()
        {
            // Grips are hidden entirely when architectural elements may not be changed.
            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
                return;

            if (_editing)
            {
                DrawEditing();
                return;
            }

            StructuralRoofElement roof;
            int idx;
            if (!TryGetSoleSelectedRoof(out idx, out roof))
                return;

            DrawIdleGrips(roof);
        }

        /// <summary>
        /// Draws a dashed outline at the base level with depth test off, so it shows through the
        /// solid. It then projects every vertex to client pixels and draws the grips in screen
        /// space. The hovered grip is highlighted.
        /// </summary>
        private static void DrawIdleGrips(StructuralRoofElement roof)
        {
            int n = roof.PointNumbers;
            if (n < 3)
                return;
            double baseZ = RoofStoreAccess.ResolveBaseLevel(roof);

            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT
                | Gl.GL_LINE_BIT | Gl.GL_CURRENT_BIT);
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
            for (int i = 1; i <= n; i++)
                Vertex(roof.PointX[i], roof.PointY[i], baseZ);
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glLineWidth(1f);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glPopAttrib();

            // The arrays are one-based to match the roof point arrays, so index 0 is unused.
            float[] sx = new float[n + 1];
            float[] sy = new float[n + 1];
            bool[] okPt = new bool[n + 1];
            for (int i = 1; i <= n; i++)
            {
                float px, py;
                okPt[i] = GlPick.TryProjectDraderexToClient(roof.PointX[i], roof.PointY[i], baseZ, out px, out py);
                sx[i] = px;
                sy[i] = py;
            }

            float vpW, vpH;
            if (!TryBeginScreenOverlay(out vpW, out vpH))
                return;
            try
            {
                for (int i = 1; i <= n; i++)
                {
                    if (!okPt[i]) continue;
                    float x = sx[i], y = sy[i];
                    // Grips more than 8 px outside the viewport are skipped.
                    if (x < -8 || y < -8 || x > vpW + 8 || y > vpH + 8) continue;
                    DrawEndGripScreen(x, y, EndGripPx, _hoverVertex == i);
                }
            }
            finally
            {
                EndScreenOverlay();
            }
        }

        /// <summary>
        /// Draws the outline with the dragged vertex replaced by the preview, plus orange segments
        /// anchor → preview → next point. It then draws an optional snap marker, the grip, and
        /// finally the roof solid from the points that already hold the preview.
        /// </summary>
        private static void DrawEditing()
        {
            StructuralRoofElement roof;
            if (!RoofStoreAccess.TryGet(_roofIndex, out roof) || roof == null)
                return;
            int n = roof.PointNumbers;
            if (n < 3)
                return;

            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT
                | Gl.GL_POLYGON_BIT | Gl.GL_LINE_BIT | Gl.GL_CURRENT_BIT);

            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);

            if (GlFrameOsnap.HasPolarOrthoAssist)
                GlFrameOsnap.DrawPolarOrthoGuide();

            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, 0x00FF);
            Gl.glLineWidth(2f);
            Gl.glColor4f(0.05f, 0.35f, 0.95f, 0.95f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int i = 1; i <= n; i++)
            {
                double px = (i == _vertex) ? _previewX : roof.PointX[i];
                double py = (i == _vertex) ? _previewY : roof.PointY[i];
                Vertex(px, py, _baseZ);
            }
            Gl.glEnd();

            // Next point after the grabbed vertex, wrapping to 1 after the last.
            int sub = (_vertex == n) ? 1 : _vertex + 1;
            Gl.glColor4f(0.95f, 0.45f, 0.1f, 0.95f);
            Gl.glBegin(Gl.GL_LINES);
            Vertex(_fixedX, _fixedY, _baseZ);
            Vertex(_previewX, _previewY, _baseZ);
            Vertex(_previewX, _previewY, _baseZ);
            Vertex(roof.PointX[sub], roof.PointY[sub], _baseZ);
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_STIPPLE);

            // Markers are drawn only for geometry snaps, not for plain work-plane picks.
            if (_geomSnap && !string.IsNullOrEmpty(_snapType))
                GlSnapMarkers.Draw(_previewX, _previewY, _baseZ, _snapType, true);

            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glPopAttrib();

            float gx, gy;
            // The overlay is begun only if projection succeeded; the finally block pairs
            // EndScreenOverlay with that successful begin.
            if (GlPick.TryProjectDraderexToClient(_previewX, _previewY, _baseZ, out gx, out gy)
                && TryBeginScreenOverlay(out float vpW, out float vpH))
            {
                try
                {
                    if (gx >= -8 && gy >= -8 && gx <= vpW + 8 && gy <= vpH + 8)
                        DrawEndGripScreen(gx, gy, EndGripPx, true);
                }
                finally
                {
                    EndScreenOverlay();
                }
            }

            GlRoofDraw.DrawSolidFromElement(roof);
        }

        // ---- Helpers ---------------------------------------------------------

        private static void WritePreviewToRoof(StructuralRoofElement roof)
        {
            // Writes the preview into the live roof. Like every point write in this class, it is
            // followed by ApplyLevelToPoints.
            if (_vertex < 1 || _vertex > roof.PointNumbers)
                return;
            roof.PointX[_vertex] = _previewX;
            roof.PointY[_vertex] = _previewY;
            RoofStoreAccess.ApplyLevelToPoints(roof);
        }

        /// <summary>
        /// Each step has its own try, so one failure does not skip later steps. With fullRefresh,
        /// it re-renders 2D, 3D and elevation output, rebuilds temp files and refreshes all open
        /// views; otherwise only the selection display is refreshed.
        /// </summary>
        private static void RebuildSurfaces(bool clipWalls, bool fullRefresh)
        {
            try { AmsDraw.MakeAllSurfaceRoofs(clipWalls); }
            catch { }
            try { MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.Invalidate(); }
            catch { }

            if (fullRefresh)
            {
                try
                {
                    MainForm mf = MainForm.TryGetMainForm();
                    if (mf != null && !mf.IsDisposed)
                    {
                        DROWcls dr = new DROWcls();
                        dr.Render2d();
                        dr.Render3d();
                        dr.Renderelev();
                        mf.MakeTempFiles(true);
                    }
                }
                catch { }
                try { RenderForm.RefreshAllOpenAfterModelChange(); }
                catch { }
            }
            else
            {
                try { RenderForm.RefreshAllOpenSelectionDisplay(); }
                catch { }
            }
        }

        /// <summary>
        /// Passes the preview by ref, along with the anchor, to the main form. If the form is
        /// missing or disposed, or an exception occurs, the preview is left unchanged.
        /// </summary>
        private static void ApplyTypedLengthAngle()
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                if (mf == null || mf.IsDisposed) return;
                double nx = _previewX, ny = _previewY;
                mf.ApplyGlRoofGripLengthAngle(_fixedX, _fixedY, ref nx, ref ny);
                _previewX = nx;
                _previewY = ny;
            }
            catch { }
        }

        /// <summary>
        /// Starts the length input with the Euclidean anchor-to-preview distance; for example,
        /// anchor (0,0) and preview (3,4) give 5.
        /// </summary>
        private static void NotifyLengthUiBegin()
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                if (mf == null || mf.IsDisposed)
                    return;
                double len = Math.Sqrt(
                    (_previewX - _fixedX) * (_previewX - _fixedX) +
                    (_previewY - _fixedY) * (_previewY - _fixedY));
                mf.BeginGlRoofGripLengthUi(len);
            }
            catch { }
        }

        private static void NotifyLengthUiEnd()
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                mf?.EndGlRoofGripLengthUi();
            }
            catch { }
        }

        /// <summary>
        /// Scans roofs 1..Roof.Number and counts those with Visible == 0 and Selected 1 or 2,
        /// stopping at the second. It also fails if any other element kind is selected, so one roof
        /// plus one selected frame shows no grips.
        /// </summary>
        private static bool TryGetSoleSelectedRoof(out int roofIndex, out StructuralRoofElement roof)
        {
            roofIndex = 0;
            roof = null;

            int selectedCount = 0;
            int found = 0;
            StructuralRoofElement found_roof = null;

            for (int ri = 1; ri <= Roof.Number; ri++)
            {
                StructuralRoofElement ro;
                if (!RoofStoreAccess.TryGet(ri, out ro) || ro == null)
                    continue;
                if (ro.Visible != 0)
                    continue;
                if (ro.Selected != 1 && ro.Selected != 2)
                    continue;
                selectedCount++;
                found = ri;
                found_roof = ro;
                if (selectedCount > 1)
                    return false;
            }

            if (selectedCount != 1)
                return false;
            if (HasOtherSelectionKinds())
                return false;

            roofIndex = found;
            roof = found_roof;
            return true;
        }

        /// <summary>
        /// Shell arch elements count when Visible is 0 and Selected is 1 or 2; frames and shells
        /// count only when Selected == 1.
        /// </summary>
        private static bool HasOtherSelectionKinds()
        {
            for (int si = 1; si <= ShellArch.Number; si++)
            {
                StructuralShellArchElement sh;
                if (!ShellArchStoreAccess.TryGetShellArch(si, out sh) || sh == null)
                    continue;
                if (sh.Visible == 0
                    && (sh.Selected == 1 || sh.Selected == 2))
                    return true;
            }

            int fc = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= fc; i++)
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1) return true;

            int shc = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= shc; i++)
                if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1) return true;

            return false;
        }

        /// <summary>
        /// Finds the nearest projected vertex by squared pixel distance, skipping vertices that
        /// cannot be projected, and keeps the lower index on ties. A nearest distance of 20 px
        /// (400) is accepted, while 23 px (529) exceeds 484 and is rejected.
        /// </summary>
        private static bool TryHitVertex(StructuralRoofElement roof, int mouseX, int mouseY, int viewW, int viewH, out int vertex)
        {
            vertex = 0;
            int n = roof.PointNumbers;
            if (n < 3)
                return false;

            double baseZ = RoofStoreAccess.ResolveBaseLevel(roof);
            float bestD = float.MaxValue;
            int best = 0;
            for (int i = 1; i <= n; i++)
            {
                float sx, sy;
                if (!GlPick.TryProjectDraderexToClient(roof.PointX[i], roof.PointY[i], baseZ, out sx, out sy))
                    continue;
                float dx = sx - mouseX;
                float dy = sy - mouseY;
                float d = dx * dx + dy * dy;
                if (d < bestD)
                {
                    bestD = d;
                    best = i;
                }
            }
            if (best <= 0 || bestD > GripHitRadiusPx * GripHitRadiusPx)
                return false;
            vertex = best;
            return true;
        }

        /// <summary>
        /// Empty types and "WorkPlane" picks are not geometry snaps.
        /// </summary>
        private static bool IsGeomSnap(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType))
                return false;
            return legacyType != "WorkPlane";
        }

        /// <summary>
        /// Polar/ortho assist applies only to work-plane picks (or picks without a snap type).
        /// </summary>
        private static bool AllowsPolarOrthoAssist(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType))
                return true;
            return legacyType == "WorkPlane";
        }

        /// <summary>
        /// Sets up a pixel-space orthographic projection with the origin at the top left and y
        /// pointing down, matching client coordinates. When it returns false, nothing has been
        /// pushed, so EndScreenOverlay must only follow a true result.
        /// </summary>
        private static bool TryBeginScreenOverlay(out float vpW, out float vpH)
        {
            vpW = vpH = 0f;
            int[] vp = new int[4];
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);
            vpW = vp[2];
            vpH = vp[3];
            if (vpW < 2 || vpH < 2)
                return false;

            Gl.glPushAttrib(Gl.GL_HINT_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT
                | Gl.GL_TRANSFORM_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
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
        /// Pops modelview first (the current mode), then projection, leaving modelview current
        /// before restoring attributes.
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
        /// Centres the grip on a pixel centre, draws a filled fan whose loop runs to i ==
        /// CircleSegs so the rim closes, then draws a dark outline loop that closes itself.
        /// </summary>
        private static void DrawEndGripScreen(float sx, float sy, float r, bool highlight)
        {
            sx = (float)Math.Floor(sx) + 0.5f;
            sy = (float)Math.Floor(sy) + 0.5f;

            if (highlight)
                Gl.glColor4f(1f, 0.82f, 0.12f, 0.95f);
            else
                Gl.glColor4f(0.15f, 0.75f, 0.95f, 0.92f);
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            Gl.glVertex2f(sx, sy);
            for (int i = 0; i <= CircleSegs; i++)
            {
                double a = 2 * Math.PI * i / CircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(a), sy + r * (float)Math.Sin(a));
            }
            Gl.glEnd();

            Gl.glLineWidth(1.2f);
            Gl.glColor4f(0.05f, 0.08f, 0.12f, 0.85f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int i = 0; i < CircleSegs; i++)
            {
                double a = 2 * Math.PI * i / CircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(a), sy + r * (float)Math.Sin(a));
            }
            Gl.glEnd();
            Gl.glLineWidth(1f);
        }

        /// <summary>
        /// Maps model z-up coordinates to GL y-up with y negated: model (2,5,3) becomes (2,3,-5).
        /// </summary>
        private static void Vertex(double x, double y, double z)
        {
            Gl.glVertex3f((float)x, (float)z, (float)(-y));
        }
    }
}
