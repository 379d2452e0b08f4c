/*
 * Lets the user move single vertices of one selected structural railing's path by dragging
 * screen-space grips. When exactly one visible railing is selected, idle drawing shows its path,
 * vertical lines and round grips, and hover tracking highlights the grip under the cursor. A left
 * click on a grip starts an edit that records the vertex's original position. Mouse moves then
 * resolve a snapped or work-plane preview point, the next left click commits it, and Cancel puts
 * the original back. All edit state lives in static fields, so one railing vertex is edited at a
 * time, and starting an edit cancels the other grip editors.
 */
using System;
using System.Collections.Generic;

using Tao.OpenGl;

using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.OpenGL.Enhanced;

namespace MIBEZO
{
    /// <summary>
    /// Selection grips (screen-space end-caps) + per-vertex edit of structural railing path.
    /// </summary>
    internal static class GlRailingPathGrip
    {
        /// <summary>
        /// Largest client-pixel distance from the cursor to a projected vertex that still counts as
        /// a hit; it is compared squared, so 22 px becomes 484.
        /// </summary>
        private const float GripHitRadiusPx = 22f;
        /// <summary>
        /// Radius in pixels of each drawn grip disc.
        /// </summary>
        private const float EndGripPx = 4f;
        /// <summary>
        /// Segments per grip circle; the filled fan repeats the first rim point to close, while the
        /// outline loop does not.
        /// </summary>
        private const int CircleSegs = 16;
        /// <summary>
        /// Shortest plan (XY) length allowed for either edge touching the moved vertex; a commit
        /// that would make an edge shorter puts the vertex back instead.
        /// </summary>
        private const double MinEdgeLen = 0.01;

        /// <summary>
        /// True from the click that grabs a grip until commit or cancel.
        /// </summary>
        private static bool _editing;
        /// <summary>
        /// Set when an edit starts so the caller can swallow the mouse-up that belongs to the
        /// grabbing click.
        /// </summary>
        private static bool _ignoreNextLeftUp;
        /// <summary>
        /// 1-based vertex under the cursor, or 0 for none; it also picks which idle grip is drawn
        /// highlighted.
        /// </summary>
        private static int _hoverVertex;
        /// <summary>
        /// Snap type name from the last resolved preview; empty when there is none.
        /// </summary>
        private static string _snapType = string.Empty;
        /// <summary>
        /// 1-based store index of the railing being edited; 0 when idle.
        /// </summary>
        private static int _railingIndex;
        /// <summary>
        /// 1-based index of the vertex being moved.
        /// </summary>
        private static int _vertex;
        /// <summary>
        /// Vertex position when the edit began; used to restore it on cancel or a rejected commit,
        /// and as the height of the pick plane.
        /// </summary>
        private static double _origX;
        private static double _origY;
        private static double _origZ;
        /// <summary>
        /// Candidate position while dragging. The railing arrays are not written until commit, so
        /// drawing substitutes these values at _vertex.
        /// </summary>
        private static double _previewX;
        private static double _previewY;
        private static double _previewZ;
        /// <summary>
        /// Neighbour vertex used as the base point for snapping and polar/ortho assist.
        /// </summary>
        private static double _fixedX;
        private static double _fixedY;
        private static double _fixedZ;
        /// <summary>
        /// Snap details kept for the overlay; _geomSnap is true only for a snap onto geometry
        /// rather than the plain work plane.
        /// </summary>
        private static int _snapEntity;
        private static bool _geomSnap;
        private static float _snapScreenX;
        private static float _snapScreenY;

        public static bool IsEditing
        {
            get { return _editing; }
        }

        public static int EditingRailingIndex
        {
            // Reports 0 when no edit is in progress, which never equals a real 1-based store
            // index.
            get { return _editing ? _railingIndex : 0; }
        }

        /// <summary>True when hoverVertex grip is armed (not while dragging).</summary>
        public static bool HoverGrip
        {
            // During a drag the hover vertex equals the dragged vertex, but this still reports
            // false.
            get { return !_editing && _hoverVertex > 0; }
        }

        /// <summary>
        /// The outputs are always filled with the latest snap values; the return value says whether
        /// they belong to a live geometry snap worth drawing.
        /// </summary>
        public static bool TryGetSnapOverlay(out string legacyType, out int entityIndex,
            out float screenX, out float screenY)
        {
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            return _editing && _geomSnap && !string.IsNullOrEmpty(_snapType);
        }

        public static void DrawSnapMarkers()
        {
            if (!_editing || !_geomSnap || string.IsNullOrEmpty(_snapType)) return;

            // Markers sit at the preview point, which for a geometry snap is the snapped position.
            GlSnapMarkers.Draw(_previewX, _previewY, _previewZ, _snapType, true);
        }

        /// <summary>
        /// Restores the dragged vertex only when the railing still exists and the vertex is still
        /// within its point count; otherwise only the edit state is cleared and the selection
        /// display refreshed.
        /// </summary>
        public static void Cancel()
        {
            int railingIdx = 0;
            if (_editing && _railingIndex > 0 && _vertex > 0)
            {
                StructuralRailingElement r;
                if (RailingStoreAccess.TryGet(_railingIndex, out r) && r != null
                    && _vertex <= r.PointNumbers)
                {
                    railingIdx = _railingIndex;
                    r.PointX[_vertex] = _origX;
                    r.PointY[_vertex] = _origY;
                    r.PointZ[_vertex] = _origZ;
                    // Selected 2 marks a railing under grip edit; dropping back to 1 keeps it
                    // selected.
                    if (r.Selected == 2) r.Selected = 1;
                }
            }

            // Cleared before the refresh, so any redraw it triggers draws idle grips instead of
            // the edit preview.
            ClearEditState();

            if (railingIdx > 0)
                RebuildSurfaces(railingIdx);
            else
            {
                // Nothing was restored, so no mesh rebuild is needed; refresh errors are ignored.
                try { RenderForm.RefreshAllOpenSelectionDisplay(); } catch { }
            }
        }

        /// <summary>
        /// Tells the caller whether an edit was active and has now been cancelled, so it knows
        /// whether the input was consumed.
        /// </summary>
        public static bool TryCancelEditing()
        {
            if (!_editing) return false;
            Cancel();
            return true;
        }

        /// <summary>
        /// One-shot: returns true once after an edit starts, then resets, so only the first
        /// mouse-up after the grabbing click is consumed.
        /// </summary>
        public static bool TryConsumeActivatingMouseUp()
        {
            if (!_ignoreNextLeftUp) return false;
            _ignoreNextLeftUp = false;
            return true;
        }

        private static void ClearEditState()
        {
            _editing = false;
            _ignoreNextLeftUp = false;
            _hoverVertex = 0;
            _railingIndex = 0;
            _vertex = 0;
            _snapType = string.Empty;
            _snapEntity = 0;
            _geomSnap = false;
            _snapScreenX = _snapScreenY = 0f;
            GlFrameOsnap.ClearPolarOrthoAssist();
        }

        /// <summary>
        /// Any drawing tool in progress takes priority over grip handling.
        /// </summary>
        private static bool IsDrawBlocked()
        {
            return GlRoofDraw.IsDrawMode || GlShellDraw.IsDrawMode || GlStairDraw.IsDrawMode
                || GlFrameDraw.IsDrawMode || GlRailingDraw.IsDrawMode || GlShearWallDraw.IsDrawMode
                || GlArchWallDraw.IsDrawMode || GlArchOpeningPlace.IsDrawMode;
        }

        /// <summary>
        /// Returns true when the click was consumed. While editing, the click position is first
        /// resolved into the preview and then committed; when idle, a click within GripHitRadiusPx
        /// of a vertex of the sole selected railing starts an edit.
        /// </summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (IsDrawBlocked()) return false;

            // When architectural edits are not allowed, an edit in progress is abandoned and its
            // vertex restored.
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
                TryUpdatePreview(mouseX, mouseY, viewW, viewH);
                TryCommit();
                return true;
            }

            int storeIndex;
            StructuralRailingElement r;
            if (!TryGetSoleSelectedRailing(out storeIndex, out r)) return false;

            int v;
            if (!TryHitVertex(r, mouseX, mouseY, out v)) return false;

            // One grip editor is active at a time, so the others are cancelled before this one
            // takes over.
            if (GlRoofFootprintGrip.IsEditing) GlRoofFootprintGrip.Cancel();
            if (GlSlabFootprintGrip.IsEditing) GlSlabFootprintGrip.Cancel();
            if (GlStairPathGrip.IsEditing) GlStairPathGrip.Cancel();
            if (GlArchWallBaseGrip.IsEditing) GlArchWallBaseGrip.Cancel();
            if (GlArchOpeningGrip.IsEditing) GlArchOpeningGrip.Cancel();

            _railingIndex = storeIndex;
            _vertex = v;
            _editing = true;
            _hoverVertex = v;
            _origX = r.PointX[v];
            _origY = r.PointY[v];
            _origZ = r.PointZ[v];
            _previewX = _origX;
            _previewY = _origY;
            _previewZ = _origZ;

            // The base point is the previous vertex, or vertex 2 when the first vertex is grabbed.
            // Example: grabbing vertex 1 of a 3-point path uses vertex 2, and grabbing vertex 3
            // also uses vertex 2.
            int fixedIdx = v > 1 ? v - 1 : (r.PointNumbers >= 2 ? 2 : v);
            _fixedX = r.PointX[fixedIdx];
            _fixedY = r.PointY[fixedIdx];
            _fixedZ = r.PointZ[fixedIdx];

            // TryGetSoleSelectedRailing still accepts Selected 2, so the railing stays found
            // during the drag.
            r.Selected = 2;
            _ignoreNextLeftUp = true;
            return true;
        }

        /// <summary>
        /// Returns true when the hovered vertex changed, signalling that a redraw is needed. While
        /// another grip editor is active it returns false and leaves the hover value unchanged.
        /// </summary>
        public static bool UpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (_editing || IsDrawBlocked()) return false;

            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
            {
                // Drops any hover so no grip stays highlighted while edits are not allowed.
                int wasArch = _hoverVertex;
                _hoverVertex = 0;
                return wasArch != 0;
            }
            if (GlRoofFootprintGrip.IsEditing || GlSlabFootprintGrip.IsEditing
                || GlStairPathGrip.IsEditing || GlArchWallBaseGrip.IsEditing
                || GlArchOpeningGrip.IsEditing) return false;

            int was = _hoverVertex;
            _hoverVertex = 0;

            int storeIndex;
            StructuralRailingElement r;
            if (!TryGetSoleSelectedRailing(out storeIndex, out r)) return was != 0;

            int v;
            if (!TryHitVertex(r, mouseX, mouseY, out v)) return was != 0;

            _hoverVertex = v;
            return was != _hoverVertex;
        }

        /// <summary>
        /// Resolves the cursor into a preview point without touching the railing arrays. Returns
        /// false only when there is no valid edit; a cursor that hits nothing still returns true
        /// and keeps the previous preview.
        /// </summary>
        public static bool TryUpdatePreview(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!_editing || _railingIndex <= 0) return false;

            StructuralRailingElement r;
            if (!RailingStoreAccess.TryGet(_railingIndex, out r) || r == null) return false;

            int count = r.PointNumbers;
            if (count < 2 || _vertex < 1 || _vertex > count) return false;

            // Recomputed on each move, since the path may have changed after the edit began.
            int fixedIdx = _vertex > 1 ? _vertex - 1 : (count >= 2 ? 2 : _vertex);
            _fixedX = r.PointX[fixedIdx];
            _fixedY = r.PointY[fixedIdx];
            _fixedZ = r.PointZ[fixedIdx];

            // The pick plane stays at the vertex's original height, so a free drag moves the
            // vertex only in plan.
            double pickZ = _origZ;

            GlFrameOsnap.Result res = new GlFrameOsnap.Result();
            GlFrameOsnap.ClearPlaneFilter();
            // Restricts snapping to a horizontal plane through pickZ with a +Z normal; the finally
            // block clears it even if resolving throws.
            GlFrameOsnap.SetPlaneFilter(0, 0, pickZ, 0, 0, 1, 0.02);
            bool geomHit;
            try
            {
                // Snapping relative to the fixed neighbour is tried first, then a free pick.
                geomHit = GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH,
                    _fixedX, _fixedY, pickZ, true, out res);
                if (!geomHit)
                    geomHit = GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out res);
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }

            // Fallback: intersect the cursor ray with the plane at pickZ and label the result
            // WorkPlane, which later counts as a non-geometry snap.
            if (!geomHit)
            {
                double ox, oy;
                if (!GlPick.TryRayHitDraderexZPlane(mouseX, mouseY, viewW, viewH, pickZ, out ox, out oy))
                    return true;

                res = new GlFrameOsnap.Result
                {
                    Hit = true,
                    X = ox,
                    Y = oy,
                    Z = pickZ,
                    LegacyType = "WorkPlane"
                };
                geomHit = true;
            }

            if (geomHit)
            {
                // Polar/ortho assist from the fixed neighbour applies only to work-plane or
                // untyped results, so it never pulls a point off snapped geometry.
                if (AllowsPolarOrthoAssist(res.LegacyType))
                    GlFrameOsnap.TryApplyPolarOrthoAssist(_fixedX, _fixedY, pickZ, ref res, true);
                else
                    GlFrameOsnap.ClearPolarOrthoAssist();

                _previewX = res.X;
                _previewY = res.Y;
                // Only a geometry snap may change the height. Example: snapping to a point at Z
                // 3.0 when the vertex started at 0.0 gives preview Z 3.0, while a work-plane drag
                // keeps 0.0.
                _previewZ = IsGeomSnap(res.LegacyType) ? res.Z : pickZ;
                _snapType = res.LegacyType ?? string.Empty;
                _snapEntity = res.EntityIndex;
                _geomSnap = IsGeomSnap(_snapType);
                _snapScreenX = res.ScreenX;
                _snapScreenY = res.ScreenY;
            }

            return true;
        }

        /// <summary>
        /// Writes the preview into the railing if both neighbouring edges stay at least MinEdgeLen
        /// long in plan, otherwise restores the original. Returns true whenever an edit was active,
        /// since the click is consumed either way.
        /// </summary>
        public static bool TryCommit()
        {
            if (!_editing) return false;

            // Fields are copied to locals first because the finally block clears them before any
            // return.
            int railingIndex = _railingIndex;
            int vertex = _vertex;
            double newX = _previewX;
            double newY = _previewY;
            double newZ = _previewZ;
            double origX = _origX;
            double origY = _origY;
            double origZ = _origZ;

            try
            {
                // Edits not allowed: nothing is written, but the finally block still ends the
                // edit.
                if (!ArchOpeningSupport.CanMutateArchitecturalElements()) return true;

                StructuralRailingElement r;
                if (!RailingStoreAccess.TryGet(railingIndex, out r) || r == null) return true;

                int count = r.PointNumbers;
                if (count < 2 || vertex < 1 || vertex > count)
                {
                    r.Selected = 1;
                    return true;
                }

                // Example: previous vertex at (1, 2) and preview at (1.005, 2) give a 0.005 edge,
                // below 0.01, so the vertex is put back.
                if (vertex > 1)
                {
                    double seg = AmsDraw.Length2D(newX, newY,
                        r.PointX[vertex - 1], r.PointY[vertex - 1]);
                    if (seg < MinEdgeLen)
                    {
                        r.PointX[vertex] = origX;
                        r.PointY[vertex] = origY;
                        r.PointZ[vertex] = origZ;
                        r.Selected = 1;
                        RebuildSurfaces(railingIndex);
                        return true;
                    }
                }
                // Same check for the edge to the next vertex; the last vertex has none.
                if (vertex < count)
                {
                    double seg = AmsDraw.Length2D(newX, newY,
                        r.PointX[vertex + 1], r.PointY[vertex + 1]);
                    if (seg < MinEdgeLen)
                    {
                        r.PointX[vertex] = origX;
                        r.PointY[vertex] = origY;
                        r.PointZ[vertex] = origZ;
                        r.Selected = 1;
                        RebuildSurfaces(railingIndex);
                        return true;
                    }
                }

                // Accepted: the new point, including any snapped Z, replaces the vertex.
                r.PointX[vertex] = newX;
                r.PointY[vertex] = newY;
                r.PointZ[vertex] = newZ;
                r.Selected = 1;

                RailingStoreAccess.MarkDirty();
                Myglobals.TheFileIsChanged = 1;

                RebuildSurfaces(railingIndex);
                return true;
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the edit state never
                // outlives this call; refresh failures are swallowed.
                ClearEditState();
                try { RenderForm.RefreshAllOpenAfterIncrementalMeshEdit(); } catch { }
                try { RenderForm.RefreshAllOpenSelectionDisplay(); } catch { }
            }
        }

        /// <summary>
        /// Draws nothing when architectural edits are not allowed; otherwise the edit preview or
        /// the idle grips.
        /// </summary>
        public static void Draw()
        {
            if (!ArchOpeningSupport.CanMutateArchitecturalElements()) return;

            if (_editing)
            {
                DrawEditing();
                return;
            }

            int storeIndex;
            StructuralRailingElement r;
            if (!TryGetSoleSelectedRailing(out storeIndex, out r)) return;
            DrawIdleGrips(r);
        }

        /// <summary>
        /// Height for the vertical lines and the preview solid: the element's own height if above
        /// 0.1, then its type's height if above 0.1, else 1.0. Example: element height 0 and type
        /// height 1.1 give 1.1.
        /// </summary>
        private static double ResolveHeight(StructuralRailingElement r)
        {
            if (r == null) return 1.0;
            if (r.Height > 0.1) return r.Height;
            try
            {
                StructuralRailingType type;
                if (RailingStoreAccess.TryResolveType(r, out type) && type != null && type.Height > 0.1)
                    return type.Height;
            }
            catch { }
            return 1.0;
        }

        /// <summary>
        /// Always-visible railing path helper: light guide line + small screen-space end-caps
        /// at each vertex.
        /// </summary>
        private static void DrawIdleGrips(StructuralRailingElement r)
        {
            int count = r.PointNumbers;
            if (count < 2) return;
            double h = ResolveHeight(r);

            // Attributes are pushed so glPopAttrib restores the changed lighting, blending, depth
            // and line state; depth testing is off so the guide shows through the model.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_LINE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_COLOR_BUFFER_BIT
                | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, unchecked(0x00FF));
            Gl.glLineWidth(1.6f);
            Gl.glColor4f(0.45f, 0.48f, 0.55f, 0.9f);
            Gl.glBegin(Gl.GL_LINE_STRIP);
            for (int i = 1; i <= count; i++)
                Vertex(r.PointX[i], r.PointY[i], r.PointZ[i]);
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_STIPPLE);

            Gl.glLineWidth(1f);
            Gl.glColor4f(0.55f, 0.58f, 0.62f, 0.45f);
            // Vertical lines from each vertex up by the railing height.
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 1; i <= count; i++)
            {
                Vertex(r.PointX[i], r.PointY[i], r.PointZ[i]);
                Vertex(r.PointX[i], r.PointY[i], r.PointZ[i] + h);
            }
            Gl.glEnd();

            Gl.glLineWidth(1f);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glPopAttrib();

            // Screen-space grips (same pattern as roof / stair / slab / wall).
            float[] sx = new float[count + 1];
            float[] sy = new float[count + 1];
            bool[] vis = new bool[count + 1];
            // Arrays are 1-based like the path; vis marks the vertices that project onto the
            // screen.
            for (int i = 1; i <= count; i++)
            {
                vis[i] = GlPick.TryProjectDraderexToClient(r.PointX[i], r.PointY[i], r.PointZ[i],
                    out sx[i], out sy[i]);
            }

            float vpW, vpH;
            // For a viewport that is too small nothing was pushed, so it returns before the
            // try/finally that would pop.
            if (!TryBeginScreenOverlay(out vpW, out vpH)) return;
            try
            {
                for (int i = 1; i <= count; i++)
                {
                    if (!vis[i]) continue;
                    // Grips more than 8 px outside the viewport are skipped; the margin keeps
                    // partly visible discs.
                    if (sx[i] < -8f || sy[i] < -8f || sx[i] > vpW + 8f || sy[i] > vpH + 8f) continue;
                    DrawEndGripScreen(sx[i], sy[i], EndGripPx, _hoverVertex == i);
                }
            }
            finally
            {
                EndScreenOverlay();
            }
        }

        /// <summary>
        /// Draws the railing as it would look with the dragged vertex at the preview point, without
        /// changing the stored path.
        /// </summary>
        private static void DrawEditing()
        {
            StructuralRailingElement r;
            if (!RailingStoreAccess.TryGet(_railingIndex, out r) || r == null) return;
            int count = r.PointNumbers;
            if (count < 2) return;

            double h = ResolveHeight(r);

            // Solid embedded mesh first.
            try
            {
                // Copies of the path with the preview substituted at _vertex, 1-based to match the
                // stored arrays.
                double[] px = new double[count + 1];
                double[] py = new double[count + 1];
                double[] pz = new double[count + 1];
                for (int i = 1; i <= count; i++)
                {
                    px[i] = (i == _vertex) ? _previewX : r.PointX[i];
                    py[i] = (i == _vertex) ? _previewY : r.PointY[i];
                    pz[i] = (i == _vertex) ? _previewZ : r.PointZ[i];
                }
                StructuralRailingType type = null;
                try { RailingStoreAccess.TryResolveType(r, out type); } catch { }
                // Post spacing falls back to 1.0 when the element's is 0.2 or less; any failure
                // drawing the solid is ignored so the lines and grip still draw.
                GlRailingDraw.DrawSolidFromPath(px, py, pz, count, h,
                    r.PostSpacing > 0.2 ? r.PostSpacing : 1.0, type);
            }
            catch
            {
            }

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_LINE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_COLOR_BUFFER_BIT
                | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);

            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, unchecked(0x00FF));
            Gl.glLineWidth(2f);
            // An orange dashed path sets the edit preview apart from the grey idle guide.
            Gl.glColor4f(0.95f, 0.55f, 0.12f, 0.95f);
            Gl.glBegin(Gl.GL_LINE_STRIP);
            for (int i = 1; i <= count; i++)
            {
                double px = (i == _vertex) ? _previewX : r.PointX[i];
                double py = (i == _vertex) ? _previewY : r.PointY[i];
                double pz = (i == _vertex) ? _previewZ : r.PointZ[i];
                Vertex(px, py, pz);
            }
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_STIPPLE);

            Gl.glLineWidth(1f);
            Gl.glColor4f(0.95f, 0.55f, 0.12f, 0.45f);
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 1; i <= count; i++)
            {
                double px = (i == _vertex) ? _previewX : r.PointX[i];
                double py = (i == _vertex) ? _previewY : r.PointY[i];
                double pz = (i == _vertex) ? _previewZ : r.PointZ[i];
                Vertex(px, py, pz);
                Vertex(px, py, pz + h);
            }
            Gl.glEnd();

            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glPopAttrib();

            float vpW, vpH;
            if (!TryBeginScreenOverlay(out vpW, out vpH)) return;
            try
            {
                float pvx, pvy;
                // Only the dragged vertex gets a grip, always highlighted, and only if it projects
                // within 8 px of the viewport.
                if (GlPick.TryProjectDraderexToClient(_previewX, _previewY, _previewZ, out pvx, out pvy)
                    && pvx > -8f && pvy > -8f && pvx < vpW + 8f && pvy < vpH + 8f)
                    DrawEndGripScreen(pvx, pvy, EndGripPx, true);
            }
            finally
            {
                EndScreenOverlay();
            }
        }

        /// <summary>
        /// Lets other code rebuild a railing's display after it changes that railing's path.
        /// </summary>
        internal static void RefreshSurfacesAfterPathEdit(int railingIndex)
        {
            RebuildSurfaces(railingIndex);
        }

        /// <summary>
        /// Tries a targeted refresh of one railing; if that throws, it falls back to invalidating
        /// the mesh cache and refreshing the whole model. Either way the store and file are marked
        /// changed and GDI views are scheduled, and every error is swallowed. An index of 0 or
        /// below does nothing.
        /// </summary>
        private static void RebuildSurfaces(int railingIndex)
        {
            if (railingIndex <= 0) return;
            try
            {
                try
                {
                    RenderForm.RefreshAllOpenAfterRailingUpdates(new List<int> { railingIndex });
                }
                catch
                {
                    try { EnhancedArchMeshCache.Invalidate(); } catch { }
                    try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
                }

                try { StructuralModelStore.Instance.MarkDirty(); } catch { }
                Myglobals.TheFileIsChanged = 1;

                try { RenderForm.ScheduleDeferredGdiViewsRefresh(); } catch { }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Succeeds only when exactly one railing with Visible 0 has Selected 1 or 2; the scan
        /// stops at the second match. Store indices run from 1 to Railing.Number.
        /// </summary>
        private static bool TryGetSoleSelectedRailing(out int railingIndex, out StructuralRailingElement railing)
        {
            railingIndex = 0;
            railing = null;
            int found = 0;
            int foundIdx = 0;
            StructuralRailingElement foundR = null;
            for (int i = 1; i <= Railing.Number; i++)
            {
                StructuralRailingElement r;
                if (!RailingStoreAccess.TryGet(i, out r) || r == null) continue;
                if (r.Visible != 0) continue;
                if (r.Selected != 1 && r.Selected != 2) continue;
                found++;
                foundIdx = i;
                foundR = r;
                if (found > 1) return false;
            }
            if (found != 1) return false;
            railingIndex = foundIdx;
            railing = foundR;
            return true;
        }

        /// <summary>
        /// Picks the vertex whose projection is nearest the cursor, then accepts it only within
        /// GripHitRadiusPx. Vertices that fail to project are skipped; if none project, best stays
        /// 0 and the hit fails. Example: a nearest grip 15 px away gives 225, under 484, so it
        /// hits.
        /// </summary>
        private static bool TryHitVertex(StructuralRailingElement r, int mouseX, int mouseY, out int vertex)
        {
            vertex = 0;
            int count = r.PointNumbers;
            if (count < 2) return false;

            float bestDsq = float.MaxValue;
            int best = 0;
            for (int i = 1; i <= count; i++)
            {
                float sx, sy;
                if (!GlPick.TryProjectDraderexToClient(r.PointX[i], r.PointY[i], r.PointZ[i], out sx, out sy))
                    continue;
                float dx = sx - mouseX;
                float dy = sy - mouseY;
                float dsq = dx * dx + dy * dy;
                if (dsq < bestDsq)
                {
                    bestDsq = dsq;
                    best = i;
                }
            }

            if (best <= 0 || bestDsq > GripHitRadiusPx * GripHitRadiusPx) return false;
            vertex = best;
            return true;
        }

        /// <summary>
        /// Any non-empty type except WorkPlane counts as a snap onto model geometry.
        /// </summary>
        private static bool IsGeomSnap(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType)) return false;
            return legacyType != "WorkPlane";
        }

        /// <summary>
        /// Complement of IsGeomSnap: an empty or WorkPlane type allows the assist.
        /// </summary>
        private static bool AllowsPolarOrthoAssist(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType)) return true;
            return legacyType == "WorkPlane";
        }

        /// <summary>
        /// Sets up a pixel-space orthographic view with Y pointing down, matching the client
        /// coordinates from TryProjectDraderexToClient. Returns false before pushing any state when
        /// the viewport is under 2 px, so EndScreenOverlay must only follow a true result.
        /// </summary>
        private static bool TryBeginScreenOverlay(out float vpW, out float vpH)
        {
            vpW = vpH = 0;
            int[] vp = new int[4];
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);
            vpW = vp[2];
            vpH = vp[3];
            if (vpW < 2 || vpH < 2) return false;

            Gl.glPushAttrib(Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT
                | Gl.GL_LINE_BIT | Gl.GL_HINT_BIT | Gl.GL_TRANSFORM_BIT);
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
        /// Pops in reverse of TryBeginScreenOverlay (modelview, projection, then attributes) and
        /// leaves the matrix mode at modelview.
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

        private static void DrawEndGripScreen(float sx, float sy, float r, bool highlight)
        {
            // Moves the centre to the middle of its pixel; for example, 10.7 becomes 10.5.
            sx = (float)Math.Floor(sx) + 0.5f;
            sy = (float)Math.Floor(sy) + 0.5f;
            if (highlight)
                Gl.glColor4f(1f, 0.82f, 0.12f, 0.95f);
            else
                Gl.glColor4f(0.15f, 0.75f, 0.95f, 0.92f);

            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            Gl.glVertex2f(sx, sy);
            // The fan's rim repeats the first point at i == CircleSegs to close the disc; the
            // outline below uses a line loop, which closes itself.
            for (int i = 0; i <= CircleSegs; i++)
            {
                double a = (Math.PI * 2.0) * i / CircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(a), sy + r * (float)Math.Sin(a));
            }
            Gl.glEnd();

            Gl.glLineWidth(1.2f);
            Gl.glColor4f(0.05f, 0.08f, 0.12f, 0.85f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int i = 0; i < CircleSegs; i++)
            {
                double a = (Math.PI * 2.0) * i / CircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(a), sy + r * (float)Math.Sin(a));
            }
            Gl.glEnd();
            Gl.glLineWidth(1f);
        }

        /// <summary>
        /// Maps model coordinates to GL axes: model Z becomes GL Y and model Y becomes negative GL
        /// Z. Example: (2, 5, 1) is sent as (2, 1, -5).
        /// </summary>
        private static void Vertex(double x, double y, double z)
        {
            Gl.glVertex3f((float)x, (float)z, (float)(-y));
        }
    }
}
