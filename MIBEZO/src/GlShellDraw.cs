/*
 * Draws and places slab outlines in the OpenGL view. Mouse moves go to TryUpdateHover, which
 * resolves an object snap or a free pick, optionally limited to a work plane or to the plane of
 * the vertices so far. It then applies polar/ortho assist and any typed length, and keeps the
 * result in the static hover fields. TryHandleLeftClick refreshes that hover and turns it into a
 * MainForm call: one placement in at-point mode, or begin, append or close for a polygon outline.
 * Committed vertices are read from the 1-based Myglobals.PointXTemp/YTemp/ZTemp arrays up to
 * PointNumbersTemp, with drowclick equal to 1 marking an outline in progress. Draw renders the
 * outline, fill and closing edge or the at-point rectangle, and DrawSnapMarkers is a separate pass
 * meant to follow it.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using MIBEZO.GeometryCore;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Shell (slab) outline drawing and at-point placement in the OpenGL view.
    /// </summary>
    internal static class GlShellDraw
    {
        /// <summary>
        /// Equal red, green and blue components form the one stroke color shared by the polygon
        /// outline and the at-point rectangle; alpha is supplied at each use.
        /// </summary>
        private const float EdgeR = 0.55f, EdgeG = 0.55f, EdgeB = 0.55f;

        /// <summary>
        /// True only while a shell draw tool is active on a live main form and the analysis diagram
        /// is not shown. The public entry points check it first, so switching tools or showing the
        /// diagram makes hover, click and draw calls do nothing.
        /// </summary>
        public static bool IsDrawMode
        {
            get
            {
                if (GlAnalysisDiagram.IsActive) return false;
                MainForm f = MainForm.TryGetMainForm();
                return f != null && !f.IsDisposed && f.IsGlShellDrawToolActive();
            }
        }

        /// <summary>
        /// Unlike IsDrawMode, this and IsAtPointDrawMode do not look at the analysis diagram. Most
        /// callers reach them after IsDrawMode has passed; IsLengthOverlayActive gets that check
        /// through TryGetLiveEdge.
        /// </summary>
        private static bool IsPolygonDrawMode
        {
            get
            {
                MainForm f = MainForm.TryGetMainForm();
                return f != null && !f.IsDisposed && f.IsGlShellPolygonDrawActive();
            }
        }

        private static bool IsAtPointDrawMode
        {
            get
            {
                MainForm f = MainForm.TryGetMainForm();
                return f != null && !f.IsDisposed && f.IsGlShellAtPointDrawActive();
            }
        }

        /// <summary>
        /// Hover state is written by TryUpdateHover, TryHandleLeftClick and
        /// ApplyConstraintFromLengthCell and read by Draw, DrawSnapMarkers, the length overlay and
        /// TryGetSnapOverlay. Coordinates are model space and the screen pair is the snap's pixel
        /// position. ClearHoverPreview resets everything but the coordinates, which only count
        /// while _hasHover is true.
        /// </summary>
        private static bool _hasHover;
        private static bool _geomSnap;
        private static double _hoverX;
        private static double _hoverY;
        private static double _hoverZ;
        private static string _snapType = string.Empty;
        private static int _snapEntity;
        private static float _snapScreenX;
        private static float _snapScreenY;

        /// <summary>
        /// The raw flag is masked with IsDrawMode so a hover left over from an earlier tool is
        /// never reported.
        /// </summary>
        public static bool HasHover
        {
            get { return IsDrawMode && _hasHover; }
        }

        /// <summary>True when the horizontal length cell should show over the edge being drawn.</summary>
        public static bool IsLengthOverlayActive()
        {
            // The length cell needs polygon mode in the rendered 3D view, an outline with at least
            // one committed vertex, and a live hover.
            if (!IsPolygonDrawMode) return false;
            if (!IsOpenGlDocumentActive()) return false;
            if (!(Myglobals.drowclick == 1 && Myglobals.PointNumbersTemp >= 1) || !_hasHover) return false;

            double x1ʹ, y1ʹ, z1ʹ, x2ʹ, y2ʹ, z2ʹ;
            if (!TryGetLiveEdge(out x1ʹ, out y1ʹ, out z1ʹ, out x2ʹ, out y2ʹ, out z2ʹ)) return false;
            // The live edge must be level within 0.02 in model Z: from z 3.00 to 3.01 the cell
            // shows, from 3.00 to 3.05 it does not.
            return Math.Abs(z1ʹ - z2ʹ) <= 0.02;
        }

        private static bool IsOpenGlDocumentActive()
        {
            // The active view session decides when there is one; otherwise the last activated
            // document viewport is used. Any exception from either query counts as not active.
            try
            {
                ViewSession session = ViewSessionManager.Shared.ActiveSession;
                if (session != null)
                    return session.Kind == ViewKind.View3DRendered;

                ViewportControl laneViewport = DocumentViewService.LastActivated;
                return laneViewport?.Session != null && laneViewport.Session.Kind == ViewKind.View3DRendered;
            }
            catch { return false; }
        }

        /// <summary>Last committed vertex → live hover (model space).</summary>
        public static bool TryGetLiveEdge(
            out double x1, out double y1, out double z1,
            out double x2, out double y2, out double z2)
        {
            // Outputs are zeroed first so callers get defined values even when this returns false.
            x1 = y1 = z1 = x2 = y2 = z2 = 0;
            if (!IsDrawMode || Myglobals.drowclick != 1 || !_hasHover)
                return false;

            int n = Myglobals.PointNumbersTemp;
            if (n < 1) return false;

            // The edge starts at index PointNumbersTemp, the last committed vertex, because the
            // temp arrays are 1-based: every loop here runs from 1 to n.
            x1 = Myglobals.PointXTemp[n];
            y1 = Myglobals.PointYTemp[n];
            z1 = Myglobals.PointZTemp[n];
            x2 = _hoverX;
            y2 = _hoverY;
            z2 = _hoverZ;
            return true;
        }

        public static void DrawLengthOverlay(int vw, int vh)
        {
            // A viewport under 2 pixels in either direction is skipped before any projection work.
            if (vw < 2 || vh < 2) return;
            if (!IsLengthOverlayActive()) return;

            double x1, y1, z1, x2, y2, z2;
            if (!TryGetLiveEdge(out x1, out y1, out z1, out x2, out y2, out z2)) return;

            GlFrameDrawAngleOverlay.DrawHorizontalSegmentWorldOverlay(
                x1, y1, z1, x2, y2, z2, vw, vh);
        }

        public static bool TryGetLengthInputLayout(int vw, int vh, int boxW, int boxH,
            out int left, out int top, out double length)
        {
            // Places a boxW by boxH input box next to the live level edge and reports that edge's
            // length; left, top and length stay 0 when the overlay is inactive.
            left = top = 0;
            length = 0;
            if (!IsLengthOverlayActive()) return false;
            double x1, y1, z1, x2, y2, z2;
            if (!TryGetLiveEdge(out x1, out y1, out z1, out x2, out y2, out z2)) return false;
            return GlFrameDrawAngleOverlay.TryGetHorizontalSegmentLengthLayout(
                x1, y1, z1, x2, y2, z2, vw, vh, boxW, boxH, out left, out top, out length);
        }

        /// <summary>
        /// Applies the length/angle constraint to the live hover point during shell draw.
        /// </summary>
        public static void ApplyConstraintFromLengthCell()
        {
            MainForm f = MainForm.TryGetMainForm();
            if (f == null || f.IsDisposed) return;
            if (!IsLengthOverlayActive()) return;

            // After the form applies the typed length/angle, the hover is read back from it. The
            // preview, the snap marker and the next click then use the constrained point instead
            // of the raw cursor. TryUpdateHover calls this after every resolved hover, so the
            // typed value keeps overriding cursor moves while the cell is active.
            f.ApplyDrawLengthAngleConstraintGl();
            f.GlShellDrawGetHover(out _hoverX, out _hoverY, out _hoverZ);
            _hasHover = true;
        }

        /// <summary>Latest OSNAP glyph for the active draw tool — drawn after the tool pass so the shell marker is not clobbered.</summary>
        public static bool TryGetSnapOverlay(out string legacyType, out int entityIndex,
            out float screenX, out float screenY)
        {
            // Outputs are filled from the stored fields even when the result is false. They are
            // meaningful only with an active draw tool, a hover and a non-empty snap type.
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            return HasHover && !string.IsNullOrEmpty(_snapType);
        }

        public static void ClearHoverPreview()
        {
            // Clearing the polar/ortho assist as well keeps its guide line from being drawn with
            // no hover. Committed vertices are left as they are.
            _hasHover = false;
            _geomSnap = false;
            _snapType = string.Empty;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0;
            GlFrameOsnap.ClearPolarOrthoAssist();
        }

        public static void CancelDraw()
        {
            ClearHoverPreview();
            MainForm f = MainForm.TryGetMainForm();
            // With a live form, the outline reset and the switch to the select tool are handed to
            // it. Without one, the outline globals are zeroed directly so the next session starts
            // with no vertices.
            if (f != null && !f.IsDisposed)
            {
                f.GlShellDrawReset();
                f.ActivateSelectTool();
            }
            else
            {
                Myglobals.drowclick = 0;
                Myglobals.PointNumbersTemp = 0;
                Myglobals.LineMove3dVisible = 0;
            }
        }

        /// <summary>
        /// Escape while a shell draw tool is active must stay inside that tool:
        /// point-draw tools cancel, shell polygons drop the in-progress outline and stay ready.
        /// </summary>
        public static bool TryCancelDrawOnEscape()
        {
            // Returns true whenever a draw tool is active, so Escape is always consumed here and
            // never reaches other handlers.
            if (!IsDrawMode) return false;
            // At-point tools that are not also in polygon mode cancel outright.
            if (IsAtPointDrawMode && !IsPolygonDrawMode)
            {
                CancelDraw();
                return true;
            }

            GlCubeFaceDrawPlane.DrawPlane plane;
            // An outline with at least one vertex is only dropped in place, keeping the tool
            // ready, when a cube-face draw plane is active and the form is alive. Every other
            // case, including an empty outline, falls through to a full cancel.
            if (Myglobals.drowclick == 1 && Myglobals.PointNumbersTemp > 0 && GlCubeFaceDrawPlane.TryGetActivePlane(out plane))
            {
                MainForm f = MainForm.TryGetMainForm();
                if (f != null && !f.IsDisposed)
                {
                    ClearHoverPreview();
                    f.GlShellDrawReset();
                    return true;
                }
            }

            CancelDraw();
            return true;
        }

        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            // Returns whether the preview changed so the caller can decide whether to repaint.
            // Outside draw mode it reports true only when a stale hover had to be cleared.
            if (!IsDrawMode)
            {
                bool had = _hasHover;
                ClearHoverPreview();
                return had;
            }

            MainForm f = MainForm.TryGetMainForm();
            if (f == null) return false;

            // The previous point goes to the snap resolver only while a polygon outline is in
            // progress. prevX/Y/Z stay 0 when drowclick is 1 but no vertex exists yet.
            bool hasVertex = IsPolygonDrawMode && Myglobals.drowclick == 1;
            double prevX = 0, prevY = 0, prevZ = 0;
            if (hasVertex && Myglobals.PointNumbersTemp > 0)
            {
                int n = Myglobals.PointNumbersTemp;
                prevX = Myglobals.PointXTemp[n];
                prevY = Myglobals.PointYTemp[n];
                prevZ = Myglobals.PointZTemp[n];
            }

            // An active draw work plane takes precedence. Otherwise, in polygon mode, the
            // elevation cut plane or the plane of the committed vertices limits snaps within 0.02.
            // The filter is cleared before and, in the finally, after resolving, so it never leaks
            // into other picks even when resolution throws.
            GlFrameOsnap.ClearPlaneFilter();
            if (!GlFrameOsnap.TryApplyActiveDrawWorkPlane())
            {
                // If the polygon is coplanar already, keep a hint plane used by the assist tests.
                double hintPx, hintPy, hintPz, hintNx, hintNy, hintNz;
                if (IsPolygonDrawMode
                    && TryGetShellDrawPlane(out hintPx, out hintPy, out hintPz, out hintNx, out hintNy, out hintNz))
                    GlFrameOsnap.SetPlaneFilter(hintPx, hintPy, hintPz, hintNx, hintNy, hintNz, 0.02);
            }

            GlFrameOsnap.Result res;
            bool got;
            try
            {
                got = GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH, prevX, prevY, prevZ,
                    hasVertex, out res);
                // With no object snap found, a free pick still gives a point, so the hover follows
                // the cursor.
                if (!got)
                    got = GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out res);
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }

            if (got)
            {
                // Assist only adjusts free or work-plane points, because AllowsPolarOrthoAssist is
                // the exact inverse of IsGeomSnap. A snap to geometry keeps its exact location.
                if (hasVertex && AllowsPolarOrthoAssist(res.LegacyType))
                    GlFrameOsnap.TryApplyDrawOrthoAssist(prevX, prevY, prevZ, ref res);
                else
                    GlFrameOsnap.ClearPolarOrthoAssist();

                bool geomSnap = IsGeomSnap(res.LegacyType);
                string snapType = res.LegacyType ?? string.Empty;
                // Moves under 1e-06 on every axis with the same snap kind and entity count as
                // unchanged. A move from x 1.0000000 to 1.0000005 returns false and saves a
                // redraw. The comparison uses the resolved point, before any length-cell
                // constraint.
                bool changed = !_hasHover
                    || _geomSnap != geomSnap
                    || Math.Abs(_hoverX - res.X) > 1e-06
                    || Math.Abs(_hoverY - res.Y) > 1e-06
                    || Math.Abs(_hoverZ - res.Z) > 1e-06
                    || _snapType != snapType
                    || _snapEntity != res.EntityIndex;
                _hasHover = true;
                _geomSnap = geomSnap;
                _hoverX = res.X;
                _hoverY = res.Y;
                _hoverZ = res.Z;
                _snapType = snapType;
                _snapEntity = res.EntityIndex;
                _snapScreenX = res.ScreenX;
                _snapScreenY = res.ScreenY;
                // The form receives the resolved hover first; ApplyConstraintFromLengthCell may
                // then replace it with the constrained point.
                f.GlShellDrawSetHover(_hoverX, _hoverY, _hoverZ);
                ApplyConstraintFromLengthCell();
                return changed;
            }

            bool hadPrev = _hasHover;
            ClearHoverPreview();
            return hadPrev;
        }

        private static bool IsGeomSnap(string legacyType)
        {
            // Only a non-empty type other than "WorkPlane" counts as a geometry snap. This flag
            // goes with the hover marker in DrawSnapMarkers and turns assist off.
            if (string.IsNullOrEmpty(legacyType)) return false;
            return legacyType != "WorkPlane";
        }

        private static bool AllowsPolarOrthoAssist(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType)) return true;
            return legacyType == "WorkPlane";
        }

        /// <returns>True when the click was handled by shell drawing.</returns>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            // Returns false only when no draw tool is active. Once in draw mode every click counts
            // as handled, even if the form is gone or no point could be picked, so it never falls
            // through to selection.
            if (!IsDrawMode) return false;

            MainForm f = MainForm.TryGetMainForm();
            if (f == null || f.IsDisposed) return true;

            // The hover is refreshed at the click position so the click commits the same point the
            // preview shows, including any length-cell constraint.
            TryUpdateHover(mouseX, mouseY, viewW, viewH);
            // If hover resolution gave nothing, the plane filter is rebuilt the same way and a
            // free pick is taken. When an outline is in progress, ortho assist from the last
            // vertex is applied to that pick, and the result is stored as TryUpdateHover would
            // store it. The filter is cleared in the finally, and a failed pick still consumes the
            // click.
            if (!_hasHover)
            {
                GlFrameOsnap.ClearPlaneFilter();
                double fbPx, fbPy, fbPz, fbNx, fbNy, fbNz;
                if (!GlFrameOsnap.TryApplyActiveDrawWorkPlane()
                    && IsPolygonDrawMode
                    && TryGetShellDrawPlane(out fbPx, out fbPy, out fbPz, out fbNx, out fbNy, out fbNz))
                    GlFrameOsnap.SetPlaneFilter(fbPx, fbPy, fbPz, fbNx, fbNy, fbNz, 0.02);
                try
                {
                    GlFrameOsnap.Result res;
                    if (!GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out res))
                        return true;
                    if (IsPolygonDrawMode && Myglobals.drowclick == 1 && Myglobals.PointNumbersTemp > 0)
                    {
                        int nFb = Myglobals.PointNumbersTemp;
                        double prevXFb = Myglobals.PointXTemp[nFb];
                        double prevYFb = Myglobals.PointYTemp[nFb];
                        double prevZFb = Myglobals.PointZTemp[nFb];
                        GlFrameOsnap.TryApplyDrawOrthoAssist(prevXFb, prevYFb, prevZFb, ref res);
                    }
                    _hasHover = true;
                    _geomSnap = IsGeomSnap(res.LegacyType ?? string.Empty);
                    _hoverX = res.X;
                    _hoverY = res.Y;
                    _hoverZ = res.Z;
                    _snapType = res.LegacyType ?? string.Empty;
                    _snapEntity = res.EntityIndex;
                    _snapScreenX = res.ScreenX;
                    _snapScreenY = res.ScreenY;
                    f.GlShellDrawSetHover(_hoverX, _hoverY, _hoverZ);
                }
                finally
                {
                    GlFrameOsnap.ClearPlaneFilter();
                }
            }

            // At-point mode commits one placement at the hover and clears the preview; the outline
            // arrays play no part.
            if (f.IsGlShellAtPointDrawActive())
            {
                f.GlShellDrawCommitAtPoint(_hoverX, _hoverY, _hoverZ);
                ClearHoverPreview();
                return true;
            }

            // The first click of an outline (drowclick 0) starts it at the hover point.
            if (Myglobals.drowclick == 0)
            {
                f.GlShellDrawBeginPoint(_hoverX, _hoverY, _hoverZ);
                return true;
            }

            // A click within 0.001 of the first vertex closes the outline, but only once at least
            // two vertices exist.
            if (Myglobals.PointNumbersTemp > 1 && IsSamePoint(_hoverX, _hoverY, _hoverZ, 1))
            {
                f.GlShellDrawCommitPolygon();
                ClearHoverPreview();
                return true;
            }

            // A click on any committed vertex, including the first when it is the only one, is
            // swallowed, so a duplicate vertex is never appended.
            for (int i = 1; i <= Myglobals.PointNumbersTemp; i++)
            {
                if (IsSamePoint(_hoverX, _hoverY, _hoverZ, i))
                    return true;
            }

            f.GlShellDrawAppendPoint(_hoverX, _hoverY, _hoverZ);
            return true;
        }

        private static bool IsSamePoint(double x, double y, double z, int index)
        {
            // Points match when every axis differs by at most 0.001: (1.0005, 2, 0) matches vertex
            // (1, 2, 0), but (1.002, 2, 0) does not. The index is 1-based into the temp arrays.
            const double eps = 0.001;
            return Math.Abs(x - Myglobals.PointXTemp[index]) <= eps
                && Math.Abs(y - Myglobals.PointYTemp[index]) <= eps
                && Math.Abs(z - Myglobals.PointZTemp[index]) <= eps;
        }

        private static bool TryGetShellDrawPlane(out double px, out double py, out double pz,
            out double nx, out double ny, out double nz)
        {
            px = py = pz = nx = ny = nz = 0;
            // An elevation cut plane from the section navigation wins. Otherwise the plane comes
            // from the outline itself, which needs at least three committed vertices.
            if (GlExplorerSectionNav.TryGetElevationCutPlaneDefinition(out px, out py, out pz, out nx, out ny, out nz))
                return true;

            int n = Myglobals.PointNumbersTemp;
            if (Myglobals.drowclick != 1 || n < 3) return false;

            double ax = Myglobals.PointXTemp[1], ay = Myglobals.PointYTemp[1], az = Myglobals.PointZTemp[1];
            double bx = Myglobals.PointXTemp[2], by = Myglobals.PointYTemp[2], bz = Myglobals.PointZTemp[2];
            double cx = Myglobals.PointXTemp[3], cy = Myglobals.PointYTemp[3], cz = Myglobals.PointZTemp[3];
            // The normal is AB × AC, normalized and anchored at A. A(0,0,0), B(1,0,0), C(0,1,0)
            // give AB (1,0,0), AC (0,1,0) and normal (0,0,1). Collinear first vertices give a
            // near-zero cross product and no plane.
            double abx = bx - ax, aby = by - ay, abz = bz - az;
            double acx = cx - ax, acy = cy - ay, acz = cz - az;

            nx = aby * acz - abz * acy;
            ny = abz * acx - abx * acz;
            nz = abx * acy - aby * acx;
            double len = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (len < 1e-10) return false;
            nx /= len;
            ny /= len;
            nz /= len;
            px = ax;
            py = ay;
            pz = az;

            // Every later vertex must lie within 0.02 of that plane, measured as signed distance
            // along the unit normal. A single vertex off the plane means no filter is applied.
            const double tol = 0.02;
            for (int i = 4; i <= n; i++)
            {
                double off = nx * (Myglobals.PointXTemp[i] - px)
                    + ny * (Myglobals.PointYTemp[i] - py)
                    + nz * (Myglobals.PointZTemp[i] - pz);
                if (Math.Abs(off) > tol) return false;
            }

            return true;
        }

        public static void Draw()
        {
            if (!IsDrawMode) return;

            int n = Myglobals.PointNumbersTemp;
            // At-point mode draws only the rectangle preview and the assist guide, never the
            // outline, and draws nothing without a hover.
            if (IsAtPointDrawMode)
            {
                if (!_hasHover) return;
                DrawAtPointPreview();
                if (GlFrameOsnap.HasPolarOrthoAssist)
                    GlFrameOsnap.DrawPolarOrthoGuide();
                return;
            }

            // Nothing is drawn when there is no outline in progress and no hover, or when the
            // outline has no vertices yet and no hover.
            if (Myglobals.drowclick != 1 && !_hasHover) return;
            if (Myglobals.drowclick == 1 && n < 1 && !_hasHover) return;

            // Every GL setting changed below is saved here and restored by glPopAttrib, so
            // lighting, texturing, blending and line settings of later passes are unaffected.
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glLineWidth(2.5f);

            if (Myglobals.drowclick == 1 && n >= 1)
            {
                Gl.glEnable(Gl.GL_LINE_STIPPLE);
                Gl.glLineStipple(1, unchecked(0x00FF));
                Gl.glLineWidth(1.5f);
                // The fill needs at least three points: two committed vertices plus the hover.
                if (_hasHover && n >= 2)
                    DrawPolygonFill(n, includeHover: true);
                Gl.glDisable(Gl.GL_LINE_STIPPLE);
                Gl.glColor4f(EdgeR, EdgeG, EdgeB, 0.95f);
                // An open strip through vertices 1 to n and then the hover draws the committed
                // edges plus the rubber-band edge from the last vertex.
                Gl.glBegin(Gl.GL_LINE_STRIP);
                for (int i = 1; i <= n; i++)
                    Vertex(Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointZTemp[i]);
                if (_hasHover)
                    Vertex(_hoverX, _hoverY, _hoverZ);
                Gl.glEnd();

                // The extra segment from the first vertex to the hover previews the edge that
                // would close the polygon.
                if (n >= 1 && _hasHover)
                {
                    Gl.glBegin(Gl.GL_LINES);
                    Vertex(Myglobals.PointXTemp[1], Myglobals.PointYTemp[1], Myglobals.PointZTemp[1]);
                    Vertex(_hoverX, _hoverY, _hoverZ);
                    Gl.glEnd();
                }

                Gl.glLineWidth(2.5f);
            }

            Gl.glPopAttrib();
            // The assist guide is drawn after the attribute block is restored, with whatever GL
            // state it sets itself.
            if (GlFrameOsnap.HasPolarOrthoAssist)
                GlFrameOsnap.DrawPolarOrthoGuide();
        }

        private static void DrawAtPointPreview()
        {
            // Previews a FootingLX by FootingLY rectangle centred on the hover, turned by
            // FootingLAngle degrees in the model XY plane at the hover's Z. If either size is
            // below 1e-6, the preview is skipped.
            double xd = Myglobals.FootingLX;
            double yd = Myglobals.FootingLY;
            if (xd < 1e-6 || yd < 1e-6) return;

            double a = Myglobals.FootingLAngle * Math.PI / 180.0;
            double u = Math.Cos(a), v = Math.Sin(a);
            double z = _hoverZ;
            double x0 = _hoverX, y0 = _hoverY;

            // Corners are the centre plus or minus half sizes along (u, v) and its perpendicular
            // (v, -u). Sizes 2 by 1 at angle 0 (u 1, v 0) give (x0-1, y0-0.5), (x0+1, y0-0.5),
            // (x0+1, y0+0.5), (x0-1, y0+0.5) in loop order.
            double x1 = x0 + (-xd / 2.0) * u + (+yd / 2.0) * v;
            double y1 = y0 + (-xd / 2.0) * v - (+yd / 2.0) * u;
            double x2 = x0 + (+xd / 2.0) * u + (+yd / 2.0) * v;
            double y2 = y0 + (+xd / 2.0) * v - (+yd / 2.0) * u;
            double x3 = x0 + (+xd / 2.0) * u + (-yd / 2.0) * v;
            double y3 = y0 + (+xd / 2.0) * v - (-yd / 2.0) * u;
            double x4 = x0 + (-xd / 2.0) * u + (-yd / 2.0) * v;
            double y4 = y0 + (-xd / 2.0) * v - (-yd / 2.0) * u;

            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            // Fill corners go to GL axes through ToGeom before tessellating, and the outline goes
            // through Vertex, so both land in the same space.
            var pts = new List<GeometryPoint3>(4)
            {
                ToGeom(x1, y1, z),
                ToGeom(x2, y2, z),
                ToGeom(x3, y3, z),
                ToGeom(x4, y4, z)
            };
            List<GeometryTriangle> fillTris = PlanarTessellator.Tessellate(pts);
            // If tessellation yields no triangles, only the outline is drawn.
            if (fillTris.Count > 0)
            {
                Gl.glColor4f(0.53f, 0.81f, 0.98f, 0.30f);
                Gl.glBegin(Gl.GL_TRIANGLES);
                foreach (GeometryTriangle tri in fillTris)
                {
                    Gl.glVertex3f((float)tri.A.X, (float)tri.A.Y, (float)tri.A.Z);
                    Gl.glVertex3f((float)tri.B.X, (float)tri.B.Y, (float)tri.B.Z);
                    Gl.glVertex3f((float)tri.C.X, (float)tri.C.Y, (float)tri.C.Z);
                }
                Gl.glEnd();
            }

            Gl.glLineWidth(2.0f);
            Gl.glColor4f(EdgeR, EdgeG, EdgeB, 0.95f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            Vertex(x1, y1, z);
            Vertex(x2, y2, z);
            Vertex(x3, y3, z);
            Vertex(x4, y4, z);
            Gl.glEnd();
            Gl.glPopAttrib();
        }

        /// <summary>
        /// Symbol overlay pass — runs after the draw tool so the snap glyph cannot be
        /// overwritten by footing/shell tool preview lines.
        /// </summary>
        public static void DrawSnapMarkers()
        {
            if (!IsDrawMode) return;

            // Committed vertices always use the "EndPoints" marker style with the geometry flag
            // set, whatever snap placed them. The hover is drawn after them with its own snap type
            // and flag.
            const string colorMode = "EndPoints";
            int n = Myglobals.PointNumbersTemp;
            if (Myglobals.drowclick == 1 && n >= 1)
            {
                for (int i = 1; i <= n; i++)
                    GlSnapMarkers.Draw(Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointZTemp[i], colorMode, true);
            }

            if (_hasHover)
                GlSnapMarkers.Draw(_hoverX, _hoverY, _hoverZ, _snapType, _geomSnap);
        }

        /// <summary>Draw filled polygon, tessellated (committed vertices + optional hover).</summary>
        private static void DrawPolygonFill(int n, bool includeHover)
        {
            // Returns when there are fewer than three points in total, for example two vertices
            // without the hover.
            if (n < 2) return;
            int total = includeHover ? n + 1 : n;
            if (total < 3) return;

            var pts = new List<GeometryPoint3>(total);
            for (int i = 1; i <= n; i++)
                pts.Add(ToGeom(Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointZTemp[i]));
            if (includeHover)
                pts.Add(ToGeom(_hoverX, _hoverY, _hoverZ));

            // The tessellator gets GL-space points, so triangle corners are emitted as they are,
            // with no second axis conversion.
            List<GeometryTriangle> tris = PlanarTessellator.Tessellate(pts);
            if (tris.Count == 0) return;

            Gl.glColor4f(0.53f, 0.81f, 0.98f, 0.30f);
            Gl.glBegin(Gl.GL_TRIANGLES);
            foreach (GeometryTriangle tri in tris)
            {
                Gl.glVertex3f((float)tri.A.X, (float)tri.A.Y, (float)tri.A.Z);
                Gl.glVertex3f((float)tri.B.X, (float)tri.B.Y, (float)tri.B.Z);
                Gl.glVertex3f((float)tri.C.X, (float)tri.C.Y, (float)tri.C.Z);
            }
            Gl.glEnd();
        }

        /// <summary>Legacy (X,Y,Z) ETABS → GL: (x, z, -y).</summary>
        private static GeometryPoint3 ToGeom(double x, double y, double z)
        {
            // Model Z becomes the GL vertical axis: (3, 4, 5) maps to (3, 5, -4).
            return new GeometryPoint3(x, z, -y);
        }

        /// <summary>
        /// The mapping must match ToGeom, since outline strokes and tessellated fills of the same
        /// points are drawn together.
        /// </summary>
        private static void Vertex(double x, double y, double z)
        {
            // ETABS legacy (X,Y,Z) -> GL (x, z, -y).
            Gl.glVertex3f((float)x, (float)z, (float)(-y));
        }

        private static void RefreshAfterCommit(int shellCountBefore)
        {
            Myglobals.TheFileIsChanged = 1;
            int shellCountAfter = 0;
            try
            {
                shellCountAfter = StructuralModelAnalysisBridge.GetShellCount();
            }
            catch { }

            if (shellCountAfter > shellCountBefore)
            {
                var addedIdx = new List<int>(shellCountAfter - shellCountBefore);
                for (int si = shellCountBefore + 1; si <= shellCountAfter; si++)
                {
                    int st = StructuralModelAnalysisBridge.GetShellType(si);
                    if (st == 1 || st == 4) addedIdx.Add(si);
                }

                if (addedIdx.Count > 0)
                {
                    try { RenderForm.RefreshAllOpenAfterSlabAdds(addedIdx); }
                    catch { }
                }
                else
                {
                    try { RenderForm.RefreshAllOpenAfterModelChange(); }
                    catch { }
                }
            }
            else
            {
                try { RenderForm.RefreshAllOpenAfterModelChange(); }
                catch { }
            }

            RenderForm.ScheduleDeferredGdiViewsRefresh();
        }
    }
}
