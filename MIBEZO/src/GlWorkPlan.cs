/*
 * Keeps one horizontal work rectangle in world X/Z at the selected story's elevation, draws it,
 * and lets the mouse select it and drag its edges. Every method reads and writes the same static
 * fields, so bounds, selection and drag state are global. Enabling fits the bounds to the model
 * AABB; Draw runs each frame and re-syncs the elevation; UpdateHover runs on mouse move when not
 * dragging; TryHandleLeftDown may start a drag; TryDrag then moves the grabbed edge on each move
 * until EndDrag. Hit tests project world points to pixels with the camera pose rather than with
 * the GL matrices.
 */
using System;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Work plan: a single rectangular plane at the current story elevation with edges that can be selected and dragged.
    /// </summary>
    public static class GlWorkPlan
    {
        /// <summary>
        /// Draw, UpdateHover and TryHandleLeftDown do nothing while this is false. Writing it
        /// directly skips the fitting that SetEnabled does.
        /// </summary>
        public static bool Enabled;

        /// <summary>
        /// World bounds of the rectangle. TryDrag keeps each span at least MinSize, but the fields
        /// are public, so HasValidRect guards drawing and clicks.
        /// </summary>
        public static float MinX;
        public static float MaxX;
        public static float MinZ;
        public static float MaxZ;

        /// <summary>World Y of the plane.</summary>
        public static float PlaneY;

        /// <summary>
        /// Values 0..3 double as loop indices in DrawGripsScreen and TryHitGrip. The cast
        /// (EdgeId)(-1) is the "no edge" value, tested with (int)e &lt; 0.
        /// </summary>
        public enum EdgeId : int { MinX = 0, MaxX = 1, MinZ = 2, MaxZ = 3 }

        private static bool _gripsVisible;
        public static bool GripsVisible { get { return _gripsVisible; } }

        /// <summary>
        /// Being selected and showing grips are the same state.
        /// </summary>
        public static bool IsSelected { get { return _gripsVisible; } }
        public static bool IsDragging { get { return _dragging; } }
        public static EdgeId HoverEdge { get { return _hoverEdge; } }

        /// <summary>
        /// Returns whether anything changed, so a caller can skip a redraw. When neither grips nor
        /// a drag are active, the hover edge is left as it is.
        /// </summary>
        public static bool ClearSelection()
        {
            if (!_gripsVisible && !_dragging) return false;
            _gripsVisible = false;
            _dragging = false;
            _hoverEdge = (EdgeId)(-1);
            return true;
        }

        /// <summary>
        /// _lastMx/_lastMy hold the previous mouse position, so TryDrag applies per-move deltas
        /// rather than offsets from the press point.
        /// </summary>
        private static bool _dragging;
        private static EdgeId _dragEdge;
        private static int _lastMx;
        private static int _lastMy;

        /// <summary>
        /// Set once bounds have been fitted since the last ResetForNewDocument; it stops SetEnabled
        /// from overwriting edges the user has dragged.
        /// </summary>
        private static bool _fitted;

        /// <summary>
        /// MinSize is in world units and is the smallest width or depth allowed. PadFraction is a
        /// 4% margin per side added by FitToModel.
        /// </summary>
        private const float MinSize = 0.5f;
        private const float PadFraction = 0.04f;
        private static EdgeId _hoverEdge = (EdgeId)(-1);

        // Edge/grip thresholds (screen pixels).
        // Edge hit radius : on edges of rectangle.
        // Grip hit radius : a little bigger, takes priority over edge hits near grips.
        // Grip visual radius : filled dot.
        private const float EdgeHitRadiusPx = 10f;
        /// <summary>
        /// The grip hit radius (9 px) is much larger than the drawn dot (3.5 px), so small grips
        /// are still easy to grab.
        /// </summary>
        private const float GripRadiusPx = 3.5f;
        private const float GripHitRadiusPx = 9f;
        private const int GripCircleSegs = 16;

        public static void SetEnabled(bool on)
        {
            Enabled = on;

            // Refits only when bounds were never fitted or are degenerate; otherwise the existing
            // rectangle is kept and only its elevation is updated.
            if (on)
            {
                // FitToModel also syncs PlaneY. If the document was already laid out, only refresh the elevation.
                if (!_fitted || !HasValidRect())
                    FitToModel();
                else
                    SyncPlaneToSelectedStory();
            }
            else
            {
                // Disabling drops selection and drag state but keeps the bounds and _fitted, so
                // enabling again brings back the same rectangle.
                _gripsVisible = false;
                _dragging = false;
                _hoverEdge = (EdgeId)(-1);
            }
        }

        /// <summary>Call when a new document is created. Workplane belongs to the old model.</summary>
        public static void ResetForNewDocument()
        {
            // Zeroed bounds fail HasValidRect, and _fitted false makes the next SetEnabled(true)
            // refit to the new model.
            Enabled = false;
            _gripsVisible = false;
            _dragging = false;
            _hoverEdge = (EdgeId)(-1);
            _fitted = false;
            MinX = MaxX = MinZ = MaxZ = PlaneY = 0f;
        }

        public static bool HasValidRect()
        {
            // Example: MinX=0, MaxX=0.4 gives a 0.4 span, below 0.5, so the result is false. The
            // all-zero state after a reset is also false.
            return (MaxX - MinX) >= MinSize && (MaxZ - MinZ) >= MinSize;
        }

        public static void FitToModel()
        {
            float minX, maxX, minY, maxY, minZ, maxZ;
            // When there is no model box, falls back to a 40 by 40 square centred on the origin.
            // The box's Y range is never used; the height comes from the story.
            if (!Camara.TryGetModelAabb(out minX, out minY, out minZ, out maxX, out maxY, out maxZ, false))
            {
                MinX = -20f; MaxX = 20f; MinZ = -20f; MaxZ = 20f;
                SyncPlaneToSelectedStory();
                _fitted = true;
                return;
            }

            // Example: X from 0 to 10 gives px = 10*0.04+0.25 = 0.65, so the bounds are
            // -0.65..10.65. A model flat in Z (minZ=maxZ=3) gets dz clamped to 0.5 and pz=0.27, a
            // 0.54 span. The +0.25 keeps a fitted span at or above MinSize.
            float dx = Math.Max(maxX - minX, MinSize);
            float dz = Math.Max(maxZ - minZ, MinSize);
            float px = dx * PadFraction + 0.25f;
            float pz = dz * PadFraction + 0.25f;
            MinX = minX - px; MaxX = maxX + px;
            MinZ = minZ - pz; MaxZ = maxZ + pz;
            SyncPlaneToSelectedStory();
            _fitted = true;
        }

        /// <summary>Keep PlaneY at selected story elevation(not ground + levelValue[story]).</summary>
        public static void SyncPlaneToSelectedStory()
        {
            PlaneY = ResolveSelectedStoryElevation();
        }

        /// <summary>
        /// On story / ribbon change while work plan is active.
        /// Syncs Y and refreshes the open displays.
        /// </summary>
        public static void OnSelectedStoryChanged()
        {
            // PlaneY is updated even while disabled so it is current on the next enable. Only the
            // display refresh depends on Enabled, and any exception it throws is swallowed.
            SyncPlaneToSelectedStory();
            if (!Enabled) return;
            try { RenderForm.RefreshAllOpenSelectionDisplay(); }
            catch { }
        }

        private static float ResolveSelectedStoryElevation()
        {
            try
            {
                int story = Myglobals.SelectedStory;
                // Story numbers start at 1, so index 0 of levelValue is never read. A missing
                // array, an out-of-range story or any exception gives elevation 0.
                if (DROWcls.levelValue != null && story >= 1 && story < DROWcls.levelValue.Length)
                    return (float)DROWcls.levelValue[story];
            }
            catch { }
            return 0f;
        }

        /// <summary>Fill + quad edge in 3D(no depth test). Grips drawn separately in screen space, see DrawGripsScreen.</summary>
        public static void Draw()
        {
            // Re-syncing every frame makes the plane follow story changes even when
            // OnSelectedStoryChanged was not called.
            if (!Enabled || !HasValidRect()) return;
            SyncPlaneToSelectedStory();

            // The pushed attributes are restored by glPopAttrib below. Depth test and depth writes
            // are off, so the translucent plane shows through the model and does not hide geometry
            // drawn later.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_LINE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_POLYGON_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_CULL_FACE);

            float y = PlaneY;
            float x0 = MinX, x1 = MaxX, z0 = MinZ, z1 = MaxZ;

            // Plane fill: faint blue.
            Gl.glColor4f(0.55f, 0.72f, 0.92f, 0.18f);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glVertex3f(x0, y, z0);
            Gl.glVertex3f(x1, y, z0);
            Gl.glVertex3f(x1, y, z1);
            Gl.glVertex3f(x0, y, z1);
            Gl.glEnd();

            // Selection boundary: thicker blue. No frame: thin dark.
            if (_gripsVisible) { Gl.glLineWidth(2.25f); Gl.glColor4f(0.12f, 0.42f, 0.95f, 1f); }
            else { Gl.glLineWidth(1.25f); Gl.glColor4f(0.05f, 0.05f, 0.05f, 0.95f); }

            Gl.glBegin(Gl.GL_LINE_LOOP);
            Gl.glVertex3f(x0, y, z0);
            Gl.glVertex3f(x1, y, z0);
            Gl.glVertex3f(x1, y, z1);
            Gl.glVertex3f(x0, y, z1);
            Gl.glEnd();

            Gl.glLineWidth(1f);
            Gl.glPopAttrib();

            // Grips are drawn after the pop because the overlay sets up its own projection and
            // state.
            if (_gripsVisible)
                DrawGripsScreen(y);
        }

        /// <summary>
        /// 2D circle in screen space over everything. With DepthMask FALSE circle itself doesn't pollute depth buffer.
        /// Radius fixed pixels, regardless of zoom.
        /// </summary>
        private static void DrawGripsScreen(float y)
        {
            // Projection uses the viewport size held by Camara, while the overlay's ortho uses the
            // size queried from GL.
            int vpW = Math.Max(1, Camara.ViewportWidth);
            int vpH = Math.Max(1, Camara.ViewportHeight);
            float w, h;
            // When this returns false nothing was pushed, which is why the try/finally starting
            // EndScreenOverlay only begins afterwards.
            if (!TryBeginScreenOverlay(out w, out h)) return;
            try
            {
                for (int i = 0; i < 4; i++)
                {
                    EdgeId e = (EdgeId)i;
                    float mx, mz;
                    EdgeMidpoint(e, out mx, out mz);
                    float sx, sy;
                    if (!TryProjectToScreen(mx, y, mz, vpW, vpH, out sx, out sy))
                        continue;

                    // A highlighted grip is the hovered one or the one being dragged. It is drawn
                    // 15% larger: 3.5*1.15 = 4.025 px.
                    bool highlight = _hoverEdge == e || (_dragging && _dragEdge == e);
                    float r = highlight ? (GripRadiusPx * 1.15f) : GripRadiusPx;
                    DrawGripDiscScreen(sx, sy, r, highlight);
                }
            }
            finally
            {
                EndScreenOverlay();
            }
        }

        /// <summary>
        /// Returns false before pushing any state when the viewport is under 2 px, so callers must
        /// call EndScreenOverlay only after a true result. The ortho has top=0 and bottom=vpH, so y
        /// grows downward, matching the sy produced by TryProjectToScreen.
        /// </summary>
        private static bool TryBeginScreenOverlay(out float vpW, out float vpH)
        {
            vpW = vpH = 0f;
            int[] vp = new int[4];
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);
            vpW = vp[2]; vpH = vp[3];
            if (vpW < 2f || vpH < 2f) return false;

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_LINE_BIT | Gl.GL_TRANSFORM_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_HINT_BIT);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glOrtho(0, vpW, vpH, 0, -1.0, 1.0);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            return true;
        }

        /// <summary>
        /// Pops in reverse order of the begin: modelview first (the current mode), then projection,
        /// and leaves modelview current. glPopAttrib then restores the enable, depth and transform
        /// state.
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

        /// <summary>Filled dot + thin dark ring. Half pixel coords for crisp edges.</summary>
        private static void DrawGripDiscScreen(float sx, float sy, float r, bool highlight)
        {
            // Snaps the centre to a pixel centre, for example 100.7 becomes 100.5.
            sx = (float)Math.Floor(sx) + 0.5f;
            sy = (float)Math.Floor(sy) + 0.5f;

            if (highlight)
                Gl.glColor4f(1f, 0.85f, 0.2f, 0.98f);
            else
                Gl.glColor4f(0.95f, 0.95f, 0.98f, 0.95f);

            // The fan uses the centre plus 17 rim vertices (i runs to 16 inclusive), so the last
            // vertex repeats the first and closes the disc. The outline loop below uses 16 because
            // a line loop closes itself.
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            Gl.glVertex2f(sx, sy);
            for (int i = 0; i <= GripCircleSegs; i++)
            {
                double ang = (2.0 * Math.PI * i) / GripCircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(ang), sy + r * (float)Math.Sin(ang));
            }
            Gl.glEnd();

            Gl.glLineWidth(1.2f);
            Gl.glColor4f(0.05f, 0.05f, 0.05f, 0.9f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int i = 0; i < GripCircleSegs; i++)
            {
                double ang = (2.0 * Math.PI * i) / GripCircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(ang), sy + r * (float)Math.Sin(ang));
            }
            Gl.glEnd();
            Gl.glLineWidth(1f);
        }

        /// <summary>Edge midpoint in 3D: grip sits there.</summary>
        private static void EdgeMidpoint(EdgeId edge, out float x, out float z)
        {
            // The MinX edge is the line x=MinX running along Z, so its midpoint is (MinX, cz).
            // Example: X -1..3, Z 0..4 puts the MinZ grip at (1, 0).
            float cx = 0.5f * (MinX + MaxX);
            float cz = 0.5f * (MinZ + MaxZ);
            switch (edge)
            {
                case EdgeId.MinX: x = MinX; z = cz; break;
                case EdgeId.MaxX: x = MaxX; z = cz; break;
                case EdgeId.MinZ: x = cx; z = MinZ; break;
                default: x = cx; z = MaxZ; break;
            }
        }

        /// <summary>Hover over nearest edge or grip. Returns true if highlight changed, redraw.</summary>
        public static bool UpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            // Hover is frozen while dragging, so the highlight set by BeginDrag stays on the
            // grabbed edge.
            if (!Enabled || _dragging) return false;
            EdgeId prev = _hoverEdge;

            // Grips (only when visible) get priority over edges.
            EdgeId hitGrip;
            // Grips are tested only when visible. Each grip sits on its edge midpoint, so without
            // grips the edge test still catches that spot.
            if (_gripsVisible && TryHitGrip(mouseX, mouseY, viewW, viewH, out hitGrip))
                _hoverEdge = hitGrip;
            else
            {
                EdgeId hit;
                if (TryHitEdge(mouseX, mouseY, viewW, viewH, out hit))
                    _hoverEdge = hit;
                else
                    _hoverEdge = (EdgeId)(-1);
            }
            return prev != _hoverEdge;
        }

        /// <summary>
        /// Left button press. Returns true if work plan handled it(grip or first edge click).
        /// Click on plane interior passes to model, like gridline interior selection.
        /// </summary>
        public static bool TryHandleLeftDown(int mouseX, int mouseY, int viewW, int viewH)
        {
            // Click order: a visible grip, then an edge, then the interior when no model element
            // is under the cursor, then a model element, then empty space.
            if (!Enabled || !HasValidRect()) return false;

            // Second click: drag grips.
            EdgeId edge;
            if (_gripsVisible && TryHitGrip(mouseX, mouseY, viewW, viewH, out edge))
            {
                BeginDrag(edge, mouseX, mouseY);
                return true;
            }

            // First click on edge: show grips and drag edge.
            EdgeId picked;
            if (TryHitEdge(mouseX, mouseY, viewW, viewH, out picked))
            {
                // Selecting the work plan clears the model selection first. Exceptions there are
                // ignored so the click still selects.
                try { GlSelection.ClearAll(); } catch { }
                _gripsVisible = true;
                BeginDrag(picked, mouseX, mouseY);
                return true;
            }

            // Interior click model member has priority.
            bool modelUnder = HasModelElementUnderCursor(mouseX, mouseY, viewW, viewH);
            if (TryHitInterior(mouseX, mouseY, viewW, viewH) && !modelUnder)
            {
                // Selection for work plan = grips; frame selection cleared.
                try { GlSelection.ClearAll(); } catch { }
                _gripsVisible = true;
                _hoverEdge = (EdgeId)(-1);
                return true;
            }

            if (modelUnder)
            {
                ClearSelection();
                return false;
            }

            // Click in empty space while grips shown clears selection.
            if (_gripsVisible)
            {
                // Returning true consumes the click, so deselecting the plane does not also reach
                // the model.
                ClearSelection();
                return true;
            }

            return false;
        }

        private static bool HasModelElementUnderCursor(int mouseX, int mouseY, int viewW, int viewH)
        {
            try
            {
                GlPick.Hit hit;
                // A hit of kind None counts as nothing under the cursor, and so does any
                // exception.
                if (GlPick.TryHit(mouseX, mouseY, viewW, viewH, out hit) && hit.Kind != GlPick.Kind.None)
                    return true;
            }
            catch { }
            return false;
        }

        private static bool TryHitInterior(int mouseX, int mouseY, int viewW, int viewH)
        {
            float ox, oy, oz, dx, dy, dz;
            // Prefers a ray built from the GL matrices and falls back to BuildRay. It then
            // intersects the ray with y = PlaneY: origin y=10, dy=-0.5 and PlaneY=3 give t=14.
            // Nearly horizontal rays and t below 0.05 are rejected, and the bounds test allows
            // 0.0001 of slack.
            if (!GlPick.BuildRayFromGl(mouseX, mouseY, viewW, viewH, out ox, out oy, out oz, out dx, out dy, out dz))
                GlPick.BuildRay(mouseX, mouseY, viewW, viewH, out ox, out oy, out oz, out dx, out dy, out dz);
            if (Math.Abs(dy) < 1e-8f) return false;
            float t = (PlaneY - oy) / dy;
            if (t < 0.05f) return false; // Behind camera.
            float wx = ox + t * dx;
            float wz = oz + t * dz;
            return wx >= MinX - 0.0001f && wx <= MaxX + 0.0001f &&
                   wz >= MinZ - 0.0001f && wz <= MaxZ + 0.0001f;
        }

        /// <summary>
        /// Setting the hover edge to the grabbed edge keeps its grip highlighted for the whole
        /// drag.
        /// </summary>
        private static void BeginDrag(EdgeId edge, int mouseX, int mouseY)
        {
            _dragging = true;
            _dragEdge = edge;
            _lastMx = mouseX;
            _lastMy = mouseY;
            _hoverEdge = edge;
            _gripsVisible = true;
        }

        /// <summary>
        /// Grips stay visible after a drag, and the next UpdateHover recomputes the hover edge.
        /// </summary>
        public static void EndDrag()
        {
            _dragging = false;
        }

        /// <summary>Mouse move: screen delta converted to world X/Z with the camera's pan scale and view axes.</summary>
        public static bool TryDrag(int mouseX, int mouseY, int viewW, int viewH)
        {
            // The last position is stored before the zero check, so each call measures only the
            // motion since the previous call.
            if (!_dragging) return false;
            int dmx = mouseX - _lastMx;
            int dmy = mouseY - _lastMy;
            _lastMx = mouseX;
            _lastMy = mouseY;
            if (dmx == 0 && dmy == 0) return true;

            // Writes this view's size into Camara's shared state before the pan scale is read.
            Camara.ViewportWidth = Math.Max(1, viewW);
            Camara.ViewportHeight = Math.Max(1, viewH);

            float worldPerPixelX, worldPerPixelY;
            Camara.GetPanWorldPerPixel(out worldPerPixelX, out worldPerPixelY);
            float ex, ey, ez, ux, uy, uz, vx, vy, vz;
            Camara.GetViewAxes(out ex, out ey, out ez, out ux, out uy, out uz, out vx, out vy, out vz);

            // The first view-axis triple maps to screen x and the second to screen y (subtracted
            // because screen y grows downward). Only the X and Z parts are used because the plane
            // is horizontal. Example: dmx=10, first axis (1,0,0), 0.02 world per pixel gives
            // panX=0.2.
            float panX = dmx * ex * worldPerPixelX - dmy * ux * worldPerPixelY;
            float panZ = dmx * ez * worldPerPixelX - dmy * uz * worldPerPixelY;

            switch (_dragEdge)
            {
                case EdgeId.MinX:
                    MinX += panX;
                    // Stops an edge from crossing the opposite one. Example: MaxX=5 and MinX
                    // dragged to 4.8 gives a span of 0.2, so MinX is set to 4.5.
                    if (MaxX - MinX < MinSize) MinX = MaxX - MinSize;
                    break;
                case EdgeId.MaxX:
                    MaxX += panX;
                    if (MaxX - MinX < MinSize) MaxX = MinX + MinSize;
                    break;
                case EdgeId.MinZ:
                    MinZ += panZ;
                    if (MaxZ - MinZ < MinSize) MinZ = MaxZ - MinSize;
                    break;
                case EdgeId.MaxZ:
                    MaxZ += panZ;
                    if (MaxZ - MinZ < MinSize) MaxZ = MinZ + MinSize;
                    break;
            }
            return true;
        }

        // Screen hits.

        /// <summary>Hit test for grips(tighter than edges).</summary>
        private static bool TryHitGrip(int mouseX, int mouseY, int viewW, int viewH, out EdgeId edge)
        {
            // Picks the projected grip nearest the mouse within 9 px, comparing squared distances
            // (81 px²). Grips that fail projection are skipped.
            edge = (EdgeId)(-1);
            float best = float.MaxValue;
            EdgeId bestE = (EdgeId)(-1);
            float y = PlaneY;
            float radiusSq = GripHitRadiusPx * GripHitRadiusPx;

            for (int i = 0; i < 4; i++)
            {
                EdgeId e = (EdgeId)i;
                float mx, mz;
                EdgeMidpoint(e, out mx, out mz);
                float sx, sy;
                if (!TryProjectToScreen(mx, y, mz, viewW, viewH, out sx, out sy))
                    continue;
                float dx = sx - mouseX, dy = sy - mouseY;
                float d2 = dx * dx + dy * dy;
                if (d2 <= radiusSq && d2 < best)
                {
                    best = d2;
                    bestE = e;
                }
            }

            if ((int)bestE < 0) return false;
            edge = bestE;
            return true;
        }

        /// <summary>Nearest edge to mouse in screen pixels.</summary>
        private static bool TryHitEdge(int mouseX, int mouseY, int viewW, int viewH, out EdgeId edge)
        {
            // An edge is tested only when both of its endpoints project, so an edge with one end
            // behind the camera or beyond the 1.4 NDC margin cannot be picked.
            edge = (EdgeId)(-1);
            float best = float.MaxValue;
            EdgeId bestE = (EdgeId)(-1);
            float y = PlaneY;
            float radiusPx = EdgeHitRadiusPx;

            // Edge: world endpoints to screen, distance mouse point to segment.
            TryEdge(EdgeId.MinX, MinX, y, MinZ, MinX, y, MaxZ, mouseX, mouseY, viewW, viewH, radiusPx, ref best, ref bestE);
            TryEdge(EdgeId.MaxX, MaxX, y, MinZ, MaxX, y, MaxZ, mouseX, mouseY, viewW, viewH, radiusPx, ref best, ref bestE);
            TryEdge(EdgeId.MinZ, MinX, y, MinZ, MaxX, y, MinZ, mouseX, mouseY, viewW, viewH, radiusPx, ref best, ref bestE);
            TryEdge(EdgeId.MaxZ, MinX, y, MaxZ, MaxX, y, MaxZ, mouseX, mouseY, viewW, viewH, radiusPx, ref best, ref bestE);

            if ((int)bestE < 0) return false;
            edge = bestE;
            return true;
        }

        /// <summary>
        /// Updates the running best through ref. Ties keep the earlier edge because of the strict
        /// &lt;, and the call order is MinX, MaxX, MinZ, MaxZ.
        /// </summary>
        private static void TryEdge(EdgeId id,
            float ax, float ay, float az, float bx, float by, float bz,
            int mouseX, int mouseY, int viewW, int viewH,
            float radiusPx, ref float best, ref EdgeId bestE)
        {
            float sx0, sy0, sx1, sy1;
            if (!TryProjectToScreen(ax, ay, az, viewW, viewH, out sx0, out sy0)) return;
            if (!TryProjectToScreen(bx, by, bz, viewW, viewH, out sx1, out sy1)) return;

            float d = DistPointToSegment(mouseX, mouseY, sx0, sy0, sx1, sy1);
            if (d <= radiusPx && d < best)
            {
                best = d;
                bestE = id;
            }
        }

        /// <summary>
        /// Projects the point onto the segment with t clamped to 0..1. Example: a=(0,0), b=(10,0),
        /// p=(12,3) gives t=1.2, clamped to 1, closest point (10,0), distance sqrt(4+9) ≈ 3.61. A
        /// segment shorter than about 0.001 px falls back to the distance to a.
        /// </summary>
        private static float DistPointToSegment(float px, float py, float ax, float ay, float bx, float by)
        {
            float abx = bx - ax, aby = by - ay;
            float apx = px - ax, apy = py - ay;
            float abLenSq = abx * abx + aby * aby;
            if (abLenSq < 1e-6f)
            {
                float dx = px - ax, dy = py - ay;
                return (float)Math.Sqrt(dx * dx + dy * dy);
            }
            float t = (apx * abx + apy * aby) / abLenSq;
            if (t < 0f) t = 0f;
            else if (t > 1f) t = 1f;
            float cx = ax + t * abx, cy = ay + t * aby;
            float ddx = px - cx, ddy = py - cy;
            return (float)Math.Sqrt(ddx * ddx + ddy * ddy);
        }

        /// <summary>Projects a world point to screen pixels using the camera eye pose and view axes.</summary>
        private static bool TryProjectToScreen(float wx, float wy, float wz, int viewW, int viewH, out float sx, out float sy)
        {
            // The out parameters are named so the first axis triple becomes screen-right (u), the
            // second screen-up (v) and the third forward (e). These are the same triples TryDrag
            // names e and u. In orbit-relative mode the eye is the orbit centre plus the eye
            // offset; otherwise it is the negated eye fields.
            sx = sy = 0f;

            float eyeX, eyeY, eyeZ;
            float ex, ey, ez, ux, uy, uz, vx, vy, vz;
            if (Camara.HasOrbitCenter && Camara.EyeIsRelativeToOrbit)
            {
                eyeX = Camara.OrbitCenterX + Camara.eyex;
                eyeY = Camara.OrbitCenterY + Camara.eyey;
                eyeZ = Camara.OrbitCenterZ + Camara.eyez;
                Camara.GetViewAxes(out ux, out uy, out uz, out vx, out vy, out vz, out ex, out ey, out ez);
            }
            else
            {
                eyeX = -Camara.eyex;
                eyeY = -Camara.eyey;
                eyeZ = -Camara.eyez;
                Camara.GetViewAxes(out ux, out uy, out uz, out vx, out vy, out vz, out ex, out ey, out ez);
            }

            float dx = wx - eyeX, dy = wy - eyeY, dz = wz - eyeZ;
            // Depth along the forward axis. Points under 0.05 ahead are rejected, which also
            // rejects points behind the eye.
            float viewZ = dx * ex + dy * ey + dz * ez;
            if (viewZ < 0.05f) return false; // Behind camera, near clip.

            float viewX = dx * ux + dy * uy + dz * uz;
            float viewY = dx * vx + dy * vy + dz * vz;

            // Updates Camara's shared viewport size before reading the frustum extents.
            Camara.ViewportWidth = Math.Max(1, viewW);
            Camara.ViewportHeight = Math.Max(1, viewH);
            float halfW, halfH;
            Camara.GetFrustumHalfExtents(out halfW, out halfH);
            if (halfW < 1e-4f || halfH < 1e-4f) return false;

            float frustumHalfW = halfW;
            float frustumHalfH = halfH;
            // In perspective the half extents grow with depth relative to the eye distance.
            // Example: halfW=10, eyeDist=20, viewZ=40 gives a scale of 2 and a half width of 20,
            // so viewX=10 maps to ndcX=0.5. The 0.15 floor limits how fast very near points spread
            // out.
            if (Myglobals.View3dGlPerspective != 0)
            {
                float eyeDist = Camara.EyeOffsetLength();
                if (eyeDist < 1e-3f) eyeDist = 1f;
                float perspScale = viewZ / eyeDist;
                if (perspScale < 0.15f) perspScale = 0.15f;
                frustumHalfW *= perspScale;
                frustumHalfH *= perspScale;
            }

            float ndcX = viewX / frustumHalfW;
            float ndcY = viewY / frustumHalfH;
            // Allow a little outside range so off screen grips still interact.
            if (ndcX < -1.4f || ndcX > 1.4f || ndcY < -1.4f || ndcY > 1.4f) return false;

            // NDC to pixels with y flipped. Example: ndcX=0.5 with W=800 gives sx=600; ndcY=0.5
            // with H=600 gives sy=150.
            sx = (ndcX * 0.5f + 0.5f) * viewW;
            sy = (0.5f - ndcY * 0.5f) * viewH;
            return true;
        }
    }
}
