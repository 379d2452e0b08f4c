/*
 * Builds and draws an interactive OpenGL view of one stair: a compiled display list for the
 * concrete body and supports, plus a pool of cylinder segments for every rebar group, all in Y-up
 * GL coordinates converted from the Z-up model. Rebuild reads the selected stair and the
 * reinforcement lists from the form, maps each developed (along-flight, elevation) point onto the
 * 3D polyline, and groups segments under pick tags with label text for a HUD. Render is driven by
 * Paint, WM_PAINT, resize and mouse navigation, and switches to a cheap line-based draft while the
 * camera moves. Clicks ray-pick the nearest tagged bar and highlight every segment sharing its
 * tag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Real OpenGL 3D panel for the Stair Designer.
    /// Renders the stair's solid concrete body + reinforcement rebar cylinders
    /// using fixed-pipeline OpenGL (Tao.OpenGl). The user can
    /// orbit/pan/zoom with the mouse to inspect the 3D solid.
    /// </summary>
    public sealed class StairDesignerGlView : IDisposable
    {
        #region Fields

        /// <summary>
        /// Source of the stair geometry and all reinforcement data; every build step reads it
        /// again, so nothing here is cached between rebuilds.
        /// </summary>
        private readonly StairForm _form;
        /// <summary>
        /// Window the GL context renders into; it also receives all mouse, key, resize and paint
        /// events.
        /// </summary>
        private readonly Control _host;
        /// <summary>
        /// Subclass of the host window that suppresses background erasing and triggers Render on
        /// WM_PAINT.
        /// </summary>
        private readonly GlSurfaceGuard _glHostGuard;
        /// <summary>
        /// Device context handle passed to the native SwapBuffers call at the end of each full
        /// render.
        /// </summary>
        private uint _hdc;
        private GlContextBinder _glContext;
        /// <summary>
        /// Set only when the context was created and bound successfully; every public entry point
        /// checks it through IsReady.
        /// </summary>
        private bool _glReady;
        private bool _disposed;
        /// <summary>
        /// Guard against re-entry, so a paint arriving during a render returns at once instead of
        /// nesting GL calls.
        /// </summary>
        private bool _painting;
        /// <summary>
        /// Counter behind NextPickTag; Rebuild resets it to 0 so tags restart at 1 for each build.
        /// </summary>
        private int _pickSeq;
        /// <summary>
        /// Pick tag of the highlighted group, with 0 meaning nothing is selected.
        /// </summary>
        private int _selectedTag;
        /// <summary>
        /// Overlay label that shows the label text of the selected bar group; it is hidden when the
        /// selection is cleared.
        /// </summary>
        private Label _barHud;

        // Camera state (orbit + pan + zoom)
        private float _yaw = 40f;          // horizontal angle (deg)
        /// <summary>
        /// Positive pitch puts the eye above the target, and mouse orbit clamps it to ±89 degrees.
        /// </summary>
        private float _pitch = 28f;        // vertical angle (deg)
        /// <summary>
        /// Eye-to-target distance in GL units, which also sets the orthographic half-height in
        /// ApplyProjection.
        /// </summary>
        private float _distance = 8f;      // distance from target
        /// <summary>
        /// Radius of the sphere around the model center that is used for fitting, zoom limits and
        /// far-plane reach; it never drops below 1.
        /// </summary>
        private float _fitRadius = 4f;     // bounding radius for fit
        private bool _orthographic = true; // default stair view

        // Rebar bars (cylinders)
        private readonly List<BarGL> _bars = new List<BarGL>(256);
        /// <summary>
        /// Maps each pick tag to the label text shown in the HUD; groups that end up with no drawn
        /// piece get no entry.
        /// </summary>
        private readonly Dictionary<int, string> _barSpecs = new Dictionary<int, string>();
        /// <summary>
        /// OpenGL display list id for the concrete body and supports, with 0 meaning no list
        /// exists.
        /// </summary>
        private int _concreteList;

        // State
        private float _tx, _ty, _tz;        // target (pan offset)
        /// <summary>
        /// Center of the concrete bounding box in GL axes (model Z becomes GL Y, negated model Y
        /// becomes GL Z); the camera targets it on fit.
        /// </summary>
        private float _cx, _cy, _cz;        // model center (for fit + rendering offset)
        /// <summary>
        /// False until the first rebar endpoint is recorded, so NoteGlPoint can seed the box with
        /// that point.
        /// </summary>
        private bool _barBounds;
        /// <summary>
        /// Axis-aligned GL-space box around every rebar endpoint passed to AddSeg, read by
        /// GrowFitToBars.
        /// </summary>
        private float _bMinX, _bMinY, _bMinZ, _bMaxX, _bMaxY, _bMaxZ;
        /// <summary>
        /// Once true, Rebuild keeps the user's camera; ResetCamera clears it to force a new fit.
        /// </summary>
        private bool _cameraFitted;

        /// <summary>
        /// True during wheel zoom until the settle timer fires, so Render keeps drawing the draft
        /// view.
        /// </summary>
        private bool _navActive;
        private bool _orbitDrag;
        private bool _panDrag;

        #endregion

        #region Construction

        /// <summary>
        /// Wires the view to the host: it makes the surface opaque, creates and binds the GL
        /// context, adds the hidden HUD and hooks events. On failure the object still exists but
        /// IsReady stays false, and every render path returns early.
        /// </summary>
        public StairDesignerGlView(StairForm form, Control host)
        {
            // Both arguments are required, because every later method dereferences them without
            // checking.
            if (form == null) throw new ArgumentNullException("form");
            if (host == null) throw new ArgumentNullException("host");
            _form = form;
            _host = host;
            TryMakeOpaqueGlSurface(_host);
            _host.BackColor = Color.FromArgb(199, 199, 204);

            // Client sizes below 2 pixels are raised to 2 so the viewport is never empty and the
            // aspect ratio is never divided by zero.
            int gw = Math.Max(2, _host.ClientSize.Width);
            int gh = Math.Max(2, _host.ClientSize.Height);

            _glContext = GlContextBinder.CreateForWindow(_host, gw, gh);
            _hdc = (uint)(_glContext != null ? (int)_glContext.Hdc : 0);
            _glReady = _glContext != null && _glContext.IsReady;

            try
            {
                // The context must be current before glViewport, so a failed bind marks the view
                // as not ready.
                if (BindGl())
                    Gl.glViewport(0, 0, gw, gh);
                else
                    _glReady = false;
            }
            catch
            {
                _glReady = false;
            }

            _barHud = new Label();
            _barHud.AutoSize = true;
            _barHud.MaximumSize = new Size(560, 0);
            _barHud.BackColor = Color.FromArgb(236, 255, 248, 220);
            _barHud.ForeColor = Color.FromArgb(25, 40, 28);
            _barHud.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            _barHud.Padding = new Padding(8, 4, 8, 4);
            _barHud.Visible = false;
            // The HUD goes into the host's parent when there is one, so it floats over the GL
            // surface instead of being painted over by it; PlaceBarHud then offsets it by the host
            // position.
            Control hudParent = _host.Parent != null ? _host.Parent : _host;
            hudParent.Controls.Add(_barHud);
            PlaceBarHud();

            // TabStop and the focus taken in MouseDown let the host receive keyboard input, so
            // Escape can clear the selection.
            _host.TabStop = true;
            _host.MouseDown += Host_MouseDown;
            _host.MouseMove += Host_MouseMove;
            _host.MouseUp += Host_MouseUp;
            _host.MouseWheel += Host_MouseWheel;
            _host.PreviewKeyDown += Host_PreviewKeyDown;
            _host.KeyDown += Host_KeyDown;
            _host.Resize += Host_Resize;
            _host.Paint += Host_Paint;
            // The guard is created last, after all handlers exist, because it can call Render as
            // soon as it gets the window handle.
            _glHostGuard = new GlSurfaceGuard(_host, Render);
        }

        /// <remarks>SetStyle is protected, so it is reached via reflection;
        /// any failure is ignored.</remarks>
        private static void TryMakeOpaqueGlSurface(Control c)
        {
            try
            {
                // Opaque and AllPaintingInWmPaint keep WinForms from filling the background over
                // the GL image between frames.
                typeof(Control).InvokeMember(
                    "SetStyle",
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.InvokeMethod,
                    null,
                    c,
                    new object[]
                    {
                        ControlStyles.UserPaint | ControlStyles.Opaque
                            | ControlStyles.AllPaintingInWmPaint,
                        true
                    });
                // WinForms double buffering is turned off because GL swaps its own back buffer,
                // and a GDI buffer would cover the GL image.
                typeof(Control).InvokeMember(
                    "SetStyle",
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.InvokeMethod,
                    null,
                    c,
                    new object[] { ControlStyles.OptimizedDoubleBuffer, false });
            }
            catch { }
        }

        #endregion

        #region Public API

        public bool IsReady
        {
            // False after Dispose even if the context had been ready, so late events do nothing.
            get { return _glReady && !_disposed; }
        }

        public bool Orthographic
        {
            get { return _orthographic; }
            // A change takes effect on the next Render; it does not repaint by itself.
            set { _orthographic = value; }
        }

        #endregion

        #region GL context

        /// <summary>
        /// Makes this view's context current before any GL call, because other GL views may share
        /// the thread; it returns false when disposed, not ready or the bind fails.
        /// </summary>
        private bool BindGl()
        {
            if (_disposed || !_glReady || _glContext == null) return false;
            if (!_glContext.MakeCurrent()) return false;
            try
            {
                // Any exception from this extra setup call is ignored, so it can never make the
                // bind fail.
                ShadowEngine.OpenGL.OpenGLControl.SetOpenGL();
            }
            catch { }
            return true;
        }

        #endregion

        #region Build & Render

        /// <summary>Re-build concrete body + rebar bars from the stair form.</summary>
        public void Rebuild()
        {
            // Order matters here: binding first makes list deletion hit this context, and concrete
            // is built before bars because BuildConcrete sets the center and fit radius that
            // GrowFitToBars then widens.
            if (!IsReady) return;
            try
            {
                if (!BindGl()) return;
                DisposeBars();
                _barSpecs.Clear();
                // Old tags and label text are dropped together, so a tag from the previous build
                // can never match a new bar.
                _pickSeq = 0;
                _selectedTag = 0;
                if (_barHud != null) _barHud.Visible = false;
                DisposeConcreteList();
                BuildConcrete();
                BuildBars();
                // The camera is fitted only on the first build, or after ResetCamera, so editing
                // the stair keeps the user's view.
                FitCameraIfNeeded(!_cameraFitted);
                // Always a full-quality frame, even during navigation, because the geometry just
                // changed.
                RenderCore(false);
            }
            catch { }
        }

        /// <summary>Reset camera to a default fitted view.</summary>
        public void ResetCamera()
        {
            // Clearing the flag and forcing the fit recenters on _cx/_cy/_cz and restores yaw 40,
            // pitch 28 and distance from the fit radius.
            _cameraFitted = false;
            FitCameraIfNeeded(true);
            Render();
        }

        /// <summary>Force a repaint of the GL panel (safe no-op if not ready).</summary>
        public void Render()
        {
            // Any active drag or zoom selects the draft path, which is flat shaded with rebar
            // drawn as centerlines, to keep navigation responsive.
            RenderCore(_navActive || _orbitDrag || _panDrag);
        }

        /// <summary>
        /// Draws one frame: it sets the viewport and clears, then loads the projection and camera,
        /// draws the scene in draft or full mode, and swaps buffers. Exceptions are swallowed and
        /// _painting is always reset in finally.
        /// </summary>
        private void RenderCore(bool draft)
        {
            if (!IsReady || _painting) return;
            // A minimized or collapsed host is skipped entirely instead of being drawn at the
            // clamped 2-pixel size.
            if (_host.ClientSize.Width < 2 || _host.ClientSize.Height < 2) return;
            _painting = true;
            try
            {
                if (!BindGl()) return;
                int w = Math.Max(2, _host.ClientSize.Width);
                int h = Math.Max(2, _host.ClientSize.Height);
                Gl.glViewport(0, 0, w, h);

                Gl.glClearColor(0.78f, 0.78f, 0.80f, 1f);
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                // GL_NORMALIZE re-normalizes normals after any scaling in the display lists, so
                // lighting stays correct.
                Gl.glEnable(Gl.GL_NORMALIZE);
                Gl.glShadeModel(draft ? Gl.GL_FLAT : Gl.GL_SMOOTH);

                // Projection
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                ApplyProjection((double)w / h);

                // Model view
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                // The camera is applied before SetupLights, so the light position is transformed
                // by the view and stays fixed in world space while orbiting.
                ApplyCamera();

                // Disable textures so rebar + concrete read as plain surfaces.
                Gl.glDisable(Gl.GL_TEXTURE_2D);

                // The draft pass draws the concrete list with lighting and blending off, then a
                // single GL_LINES batch for all bar axes.
                if (draft)
                {
                    Gl.glDisable(Gl.GL_LIGHTING);
                    Gl.glDisable(Gl.GL_BLEND);
                    if (_concreteList != 0) Gl.glCallList(_concreteList);
                    DrawBarsCenterlines();
                }
                else
                {
                    // In the full pass the rebar comes first and is opaque with depth writes. The
                    // concrete is then blended over it with depth writes off, so it tints the bars
                    // but never hides them through the depth test.
                    SetupLights();
                    Gl.glEnable(Gl.GL_LIGHTING);
                    Gl.glEnable(Gl.GL_COLOR_MATERIAL);
                    Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT_AND_DIFFUSE);

                    // Rebar pass — depth write ON, no blend (opaque rebar always visible).
                    Gl.glDepthMask(Gl.GL_TRUE);
                    for (int i = 0; i < _bars.Count; i++)
                        if (_bars[i] != null) _bars[i].Draw();

                    // Concrete pass — translucent, depth write OFF so bars show through.
                    Gl.glDisable(Gl.GL_LIGHTING);
                    Gl.glEnable(Gl.GL_BLEND);
                    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                    Gl.glDepthMask(Gl.GL_FALSE);
                    if (_concreteList != 0) Gl.glCallList(_concreteList);
                    // Depth writes are turned back on so the next frame's glClear clears depth;
                    // with the mask off, the clear would leave depth unchanged.
                    Gl.glDepthMask(Gl.GL_TRUE);
                    Gl.glDisable(Gl.GL_BLEND);
                }

                // Presents the back buffer through the native device context.
                SwapBuffers(_hdc);
            }
            catch { }
            finally
            {
                _painting = false;
            }
        }

        /// <summary>
        /// Each bar emits its axis between a single glBegin(GL_LINES)/glEnd pair, so DrawCenterline
        /// may only issue vertex-level calls. Line width and smoothing are restored afterwards.
        /// </summary>
        private void DrawBarsCenterlines()
        {
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(2f);
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i < _bars.Count; i++)
                if (_bars[i] != null) _bars[i].DrawCenterline();
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(1f);
        }

        /// <summary>
        /// W is 0 in the position, so GL_LIGHT0 is a directional light coming from up, right and
        /// toward +Z, independent of distance.
        /// </summary>
        private static void SetupLights()
        {
            Gl.glEnable(Gl.GL_LIGHT0);
            float[] lightPos = { 0.45f, 0.9f, 0.35f, 0f };
            float[] ambient = { 0.28f, 0.28f, 0.3f, 1f };
            float[] diffuse = { 0.85f, 0.85f, 0.82f, 1f };
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, lightPos);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_AMBIENT, ambient);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, diffuse);
        }

        private void ApplyProjection(double aspect)
        {
            // The aspect ratio is clamped at 0.05 so a very tall, narrow host cannot produce a
            // nearly zero-width frustum.
            if (aspect < 0.05) aspect = 0.05;
            double reach = SceneReach();
            double nearP = 0.01;
            // The far plane grows with zoom and pan: for example distance 8 and reach 4 give
            // max(30, 8 + 24) = 32.
            double farP = Math.Max(30.0, _distance + reach * 6.0);
            if (!_orthographic)
            {
                double farPersp = Math.Max(farP, _distance + reach * 8.0);
                Glu.gluPerspective(40.0, aspect, nearP, farPersp);
            }
            else
            {
                // The orthographic half-height matches what a 40° perspective frustum shows at the
                // target distance: distance 8 gives 8·tan 20° ≈ 2.91, and aspect 1.5 makes the
                // half-width ≈ 4.37.
                double halfH = Math.Max(0.15, _distance * Math.Tan(20.0 * Math.PI / 180.0));
                double halfW = halfH * aspect;
                // The depth range is symmetric (-farP to farP), so geometry behind the eye is not
                // clipped in orthographic mode.
                Gl.glOrtho(-halfW, halfW, -halfH, halfH, -farP, farP);
            }
        }

        /// <summary>
        /// Radius that must stay visible around the target: the fit radius plus how far the target
        /// has been panned from the model center, but at least 1.
        /// </summary>
        private double SceneReach()
        {
            double dx = _tx - _cx;
            double dy = _ty - _cy;
            double dz = _tz - _cz;
            double panDist = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            return Math.Max(1.0, _fitRadius + panDist);
        }

        /// <summary>Side elevation: look along stair span (horizontal),
        /// filling the GL panel with floor-to-floor rise.</summary>
        public void ShowSideElevation()
        {
            // Centers the target, levels the pitch and turns the eye perpendicular to the longest
            // plan segment. It then sets the distance so the orthographic frame holds the model
            // horizontally.
            if (!IsReady) return;
            _tx = _cx;
            _ty = _cy;
            _tz = _cz;
            _pitch = 0f;
            _yaw = SideYawDegrees();
            double aspect = _host.ClientSize.Height > 2
                ? (double)_host.ClientSize.Width / _host.ClientSize.Height
                : 1.0;
            // A minimum aspect of 0.2 keeps halfH from growing without bound in very narrow
            // panels.
            if (aspect < 0.2) aspect = 0.2;
            double halfSpan = Math.Max(0.8, _fitRadius * 1.12);
            // Horizontal half-span must fit in X after ortho aspect ratio.
            double halfH = halfSpan;
            // Example: with fit radius 4, halfSpan is 4.48; at aspect 2 the width already fits, so
            // distance = 4.48/tan 20° ≈ 12.3, while at aspect 0.5 halfH doubles to 8.96 and
            // distance becomes ≈ 24.6.
            if (halfH * aspect < halfSpan)
                halfH = halfSpan / aspect;
            _distance = (float)(halfH / Math.Tan(20.0 * Math.PI / 180.0));
            if (_distance < 0.5f) _distance = 0.5f;
            _cameraFitted = true;
            Render();
        }

        /// <summary>
        /// Returns a yaw whose eye direction is perpendicular to the longest plan segment, viewing
        /// the flight from the side. It falls back to 90° when no stair is selected, there are too
        /// few points, the segments have no length, or anything throws.
        /// </summary>
        private float SideYawDegrees()
        {
            try
            {
                int stairTag = _form.GlSelectedStair;
                if (stairTag <= 0) return 90f;
                StairElements se = ((MainForm)_form.GlMainForm).StairElement[stairTag];
                int nPts = se.PointNumbers;
                if (nPts < 2) return 90f;
                double sx = 0, sy = 0, best = 0;
                // Point arrays are 1-based here, so segment i runs from point i to point i+1.
                for (int i = 1; i < nPts; i++)
                {
                    double dx = se.PointXR[i + 1] - se.PointXR[i];
                    double dy = se.PointYR[i + 1] - se.PointYR[i];
                    double len2 = dx * dx + dy * dy;
                    if (len2 > best) { best = len2; sx = dx; sy = dy; }
                }
                if (best < 1e-8) return 90f;
                // With cos yaw = sy/L and sin yaw = sx/L, the eye direction (cos, sin) in GL XZ
                // dotted with the segment (sx, -sy) in GL XZ gives 0, so the camera looks straight
                // across the segment.
                return (float)(Math.Atan2(sx, sy) * 180.0 / Math.PI);
            }
            catch { return 90f; }
        }

        /// <summary>
        /// Places the eye on a sphere of radius _distance around the target: yaw turns in the GL XZ
        /// plane from +X toward +Z, and pitch lifts toward +Y.
        /// </summary>
        private void ApplyCamera()
        {
            double yaw = _yaw * Math.PI / 180.0;
            double pitch = _pitch * Math.PI / 180.0;

            float cp = (float)Math.Cos(pitch);
            float sp = (float)Math.Sin(pitch);
            float cy = (float)Math.Cos(yaw);
            float sy = (float)Math.Sin(yaw);

            float dirX = cp * cy;
            float dirY = sp;
            float dirZ = cp * sy;

            float ex = _tx + _distance * dirX;
            float ey = _ty + _distance * dirY;
            float ez = _tz + _distance * dirZ;

            // Y-up world.
            Glu.gluLookAt(ex, ey, ez, _tx, _ty, _tz, 0, 1, 0);
        }

        /// <summary>
        /// Recenters on the model center with default angles, but only if no fit has happened yet
        /// or force is set. The distance is 1.35 times the fit radius, at least 1.2; a radius of 4
        /// gives 5.4.
        /// </summary>
        private void FitCameraIfNeeded(bool force)
        {
            if (_cameraFitted && !force) return;
            _tx = _cx;
            _ty = _cy;
            _tz = _cz;
            _distance = Math.Max(_fitRadius * 1.35f, 1.2f);
            _yaw = 40f;
            _pitch = 28f;
            _cameraFitted = true;
        }

        #endregion

        #region Geometry build

        /// <summary>
        /// Model coordinates are Z-up and GL is Y-up: model (2, 3, 1) becomes GL (2, 1, -3). Every
        /// point sent to GL passes through this mapping, and _cx/_cy/_cz use it too.
        /// </summary>
        private static void ToGl(double x, double y, double z,
            out float gx, out float gy, out float gz)
        {
            // Z-up model -> Y-up GL.
            gx = (float)x;
            gy = (float)z;
            gz = (float)(-y);
        }

        /// <summary>
        /// Compiles the concrete body, and optionally the supports, into a new display list. It
        /// also computes their bounding box to set the model center and fit radius; it returns
        /// early without a list when no stair is selected or it has fewer than 2 points.
        /// </summary>
        private void BuildConcrete()
        {
            int stairTag = _form.GlSelectedStair;
            if (stairTag <= 0) return;
            StairElements se = ((MainForm)_form.GlMainForm).StairElement[stairTag];
            int nPts = se.PointNumbers;
            if (nPts < 2) return;

            // Width and thickness are floored at 0.4 and 0.12 so a zero or missing value still
            // yields a visible solid.
            double width = Math.Max(0.4, _form.GlStairWidth);
            double thickness = Math.Max(0.12, _form.GlStairThickness);
            int nSteps = Math.Max(1, _form.GlStepsNumber);

            double half = width * 0.5;
            double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
            // The box is approximated by growing each axis point by half the width in plan and by
            // the thickness up and down, not by the exact solid.
            for (int pt = 1; pt <= nPts; pt++)
            {
                double cx = se.PointXR[pt];
                double cy = se.PointYR[pt];
                double bz = se.PointZR[pt];
                minX = Math.Min(minX, cx - half); maxX = Math.Max(maxX, cx + half);
                minY = Math.Min(minY, cy - half); maxY = Math.Max(maxY, cy + half);
                minZ = Math.Min(minZ, bz - thickness); maxZ = Math.Max(maxZ, bz + thickness);
            }

            _concreteList = Gl.glGenLists(1);
            Gl.glNewList(_concreteList, Gl.GL_COMPILE);
            GlStairDraw.DrawSolidFromElement(se, nSteps, width, thickness, false);

            // Support drawing is recorded into the same list and may widen the box; any exception
            // there is ignored, so the stair body is still kept.
            if (_form.GlShowSupports)
            {
                try
                {
                    double sMinX, sMinY, sMinZ, sMaxX, sMaxY, sMaxZ;
                    if (StairSupportGl.DrawConcrete((MainForm)_form.GlMainForm, se, width, thickness,
                        _form.GlShowColumns, _form.GlShowBeams,
                        out sMinX, out sMinY, out sMinZ, out sMaxX, out sMaxY, out sMaxZ))
                    {
                        minX = Math.Min(minX, sMinX);
                        minY = Math.Min(minY, sMinY);
                        minZ = Math.Min(minZ, sMinZ);
                        maxX = Math.Max(maxX, sMaxX);
                        maxY = Math.Max(maxY, sMaxY);
                        maxZ = Math.Max(maxZ, sMaxZ);
                    }
                }
                catch { }
            }

            // The list is closed outside the try, so it is closed even if support drawing throws.
            Gl.glEndList();

            // minX < maxX holds whenever at least one point was read, so this guard only skips the
            // no-data case.
            if (minX < maxX)
            {
                _cx = (float)((minX + maxX) * 0.5);
                _cy = (float)((minZ + maxZ) * 0.5);
                _cz = (float)(-(minY + maxY) * 0.5);
                double dx = maxX - minX, dy = maxY - minY, dz = maxZ - minZ;
                // Half the box diagonal: for a 4 × 3 × 0 box that is 2.5. Values under 1 are
                // raised to 1.
                _fitRadius = (float)(0.5 * Math.Sqrt(dx * dx + dy * dy + dz * dz));
                if (_fitRadius < 1f) _fitRadius = 1f;
                // The target follows the new center only before the first fit, so a user's pan
                // survives rebuilds.
                if (!_cameraFitted)
                {
                    _tx = _cx;
                    _ty = _cy;
                    _tz = _cz;
                }
            }
        }

        /// <summary>
        /// Creates cylinder segments for the longitudinal lines, top and bottom distribution bars,
        /// step bars and nosing bars, and optionally for support rebar. Each group gets one pick
        /// tag and a label entry, and the fit radius is widened by the bar bounds at the end.
        /// </summary>
        private void BuildBars()
        {
            int stairTag = _form.GlSelectedStair;
            if (stairTag <= 0) return;
            StairElements se = ((MainForm)_form.GlMainForm).StairElement[stairTag];
            int nPts = se.PointNumbers;
            if (nPts < 2) return;
            // The bar box is rebuilt from scratch for each build.
            _barBounds = false;

            double width = Math.Max(0.4, _form.GlStairWidth);
            double cover = Math.Max(0.015, _form.GlCoverSide);
            // Bars are spread inside the concrete minus the side cover on each side, but never
            // across less than 0.1.
            double innerWidth = Math.Max(0.1, width - 2 * cover);

            // ---------- Longitudinal lines (developed → 3D via vertical normal) ----------
            int lineCount = _form.GlLongitudinalBarsNumber;
            for (int i = 1; i <= lineCount; i++)
            {
                int pc = _form.GlLongitudinalBarPoints(i);
                if (pc < 2) continue;
                int bars = Math.Max(1, _form.GlLongitudinalBarN(i));
                // At most 60 bars per line are drawn, but the label still reports the full count.
                int barsToDraw = bars > 60 ? 60 : bars;
                double diamM = Math.Max(0.006, _form.GlLongitudinalBarD(i));
                // Diameters above 0.05 are treated as millimetres: 12 becomes 0.012 m.
                if (diamM > 0.05) diamM /= 1000.0;
                float[] baseRgb = _form.GlLongitudinalBarType(i) == 2
                    ? new float[] { 0.85f, 0.25f, 0.2f }
                    : new float[] { 0.2f, 0.45f, 0.85f };

                // Selection info (total length along plan development)
                double lLen = 0;
                // The label length is measured on the developed 2D polyline (along-flight distance
                // and elevation), not on the mapped 3D path.
                for (int p = 1; p < pc; p++)
                {
                    double dx = _form.GlLongitudinalBarX(i, p + 1) - _form.GlLongitudinalBarX(i, p);
                    double dy = _form.GlLongitudinalBarY(i, p + 1) - _form.GlLongitudinalBarY(i, p);
                    lLen += Math.Sqrt(dx * dx + dy * dy);
                }
                bool lTop = _form.GlLongitudinalBarType(i) == 2;
                int lDiam = DiamMm(diamM);
                int lTag = NextPickTag();
                _barSpecs[lTag] = UiLang.T("Longitudinal", "طولي", "Продольный") + " (" + i + ")   "
                    + (lTop ? UiLang.T("Top", "علوي", "Верх") : UiLang.T("Bottom", "سفلي", "Низ"))
                    + "   " + bars + "∅" + lDiam
                    + "   L=" + Math.Round(lLen, 2).ToString("0.##") + " m";

                for (int b = 0; b < barsToDraw; b++)
                {
                    // Bars are spaced evenly from edge to edge of the inner width: with 1.1 inner
                    // width and 3 bars, the offsets are -0.55, 0 and 0.55; a single bar sits in
                    // the middle.
                    double position = barsToDraw == 1 ? 0.5 : (double)b / (barsToDraw - 1);
                    double wOff = -innerWidth * 0.5 + position * innerWidth;
                    for (int p = 1; p < pc; p++)
                    {
                        double sDev1 = _form.GlLongitudinalBarX(i, p);
                        double z1 = _form.GlLongitudinalBarY(i, p);
                        double sDev2 = _form.GlLongitudinalBarX(i, p + 1);
                        double z2 = _form.GlLongitudinalBarY(i, p + 1);
                        double xw1, yw1, zw1, xw2, yw2, zw2;
                        // A segment whose end cannot be mapped is skipped, and the rest of the
                        // line is still drawn.
                        if (!TryMapDevelopedToWorld(sDev1, z1, se, nPts, wOff, out xw1, out yw1, out zw1)) continue;
                        if (!TryMapDevelopedToWorld(sDev2, z2, se, nPts, wOff, out xw2, out yw2, out zw2)) continue;
                        AddSeg(xw1, yw1, zw1, xw2, yw2, zw2, diamM,
                            BarGL.Kind.Longitudinal, baseRgb, lTag);
                    }
                }
            }

            // ---------- Distribution bars run across the stair WIDTH (horizontal,
            // perpendicular to the flight) at the drawn distribution positions.
            double distDiamM = Math.Max(_form.GlDiameterUP, _form.GlDiameterDN);
            // The distribution diameter is the larger of the top and bottom values, converted from
            // millimetres if above 0.05; anything under 6 mm falls back to 12 mm.
            if (distDiamM > 0.05) distDiamM /= 1000.0;
            if (distDiamM < 0.006) distDiamM = 0.012;
            // Half-length of a distribution or nosing bar: half the inner width minus half the bar
            // diameter, so the bar ends stay inside the cover, with a floor of 0.05.
            double widthHalf = Math.Max(0.05, innerWidth * 0.5 - distDiamM * 0.5);
            AddDistributionAcrossWidth(true, se, nPts, widthHalf);
            AddDistributionAcrossWidth(false, se, nPts, widthHalf);

            // ---------- Step / tread stirrup bars (transverse across width) ----------
            int stepsBarsPerMeter = Math.Max(1, _form.GlStepsBarsPerMeter);
            // The count across the width is ceil(bars per metre × inner width), at least 2: 5 per
            // metre over 1.1 m gives ceil(5.5) = 6 copies of each step bar.
            int across = Math.Max(2, (int)Math.Ceiling(stepsBarsPerMeter * innerWidth));
            int stepBarsCount = _form.GlStepsBarCount;
            float[] stirrupRgb = { 0.20f, 0.75f, 0.25f };
            float[] nosingRgb = { 0.15f, 0.35f, 0.90f };

            // All step bars share one tag and all nosing bars share another, so a click highlights
            // the whole group.
            int iiTag = NextPickTag();
            int iiCount = 0;
            int iiDiam = 0;
            double iiLen = 0;
            int nosTag = NextPickTag();
            int nosCount = 0;
            int nosDiam = 0;
            double nosLen = 0;

            for (int i = 1; i <= stepBarsCount; i++)
            {
                int pc = _form.GlStepsBarPoints(i);
                if (pc < 2) continue;
                double linearDiamM = Math.Max(0.006, _form.GlStepBarD(i));
                if (linearDiamM > 0.05) linearDiamM /= 1000.0;
                // Corners are rounded with a diameter of twice the bar diameter, at least 12 mm.
                double loopDiamM = Math.Max(2.0 * linearDiamM, 0.012);
                double loopCrossM = Math.Max(distDiamM, linearDiamM);
                // Since across is always at least 2, the outermost copies are pulled inward by the
                // larger of the distribution and step diameters, so they sit inside the
                // distribution bars.
                double wLo = -innerWidth * 0.5 + (across > 1 ? loopCrossM : 0);
                double wHi = innerWidth * 0.5 - (across > 1 ? loopCrossM : 0);

                for (int k = 0; k < across; k++)
                {
                    double position = across == 1 ? 0.5 : (double)k / (across - 1);
                    double wOff = wLo + position * (wHi - wLo);
                    // Trace the step bar's drawn points as they are.
                    var rawPath = new List<double[]>(pc);
                    bool mapOk = true;
                    for (int p = 1; p <= pc; p++)
                    {
                        double sDev = _form.GlStepsBarX(i, p);
                        double z = _form.GlStepsBarY(i, p);
                        double x, y, zw;
                        // If any point of this copy fails to map, the whole copy is dropped, so no
                        // partial loop is drawn.
                        if (!TryMapDevelopedToWorld(sDev, z, se, nPts, wOff, out x, out y, out zw))
                        { mapOk = false; break; }
                        rawPath.Add(new double[] { x, y, zw });
                    }
                    if (!mapOk || rawPath.Count < 2) continue;

                    // Round sharp corners with short arcs
                    // (only corners, keeps the laid straight lines identical).
                    List<double[]> path = pc >= 3
                        ? GlRebarGeometry.SmoothPolylineCorners(rawPath, loopDiamM, 10)
                        : rawPath;
                    // If smoothing returns nothing usable, the drawn straight polyline is used as
                    // it is.
                    if (path == null || path.Count < 2) path = rawPath;

                    double pathLen = 0;
                    for (int s = 0; s < path.Count - 1; s++)
                    {
                        double dx = path[s + 1][0] - path[s][0];
                        double dy = path[s + 1][1] - path[s][1];
                        double dz = path[s + 1][2] - path[s][2];
                        pathLen += Math.Sqrt(dx * dx + dy * dy + dz * dz);
                    }
                    // The label reports the length and diameter of the first drawn copy only, with
                    // the count of all copies.
                    if (iiCount == 0)
                    {
                        iiLen = pathLen;
                        iiDiam = DiamMm(linearDiamM);
                    }
                    iiCount++;

                    for (int s = 0; s < path.Count - 1; s++)
                    {
                        AddSeg(path[s][0], path[s][1], path[s][2],
                               path[s + 1][0], path[s + 1][1], path[s + 1][2],
                               linearDiamM, BarGL.Kind.Stirrup, stirrupRgb, iiTag);
                    }
                }

                double nx = _form.GlStepsBarNosingX(i);
                double ny = _form.GlStepsBarNosingY(i);
                double nd = Math.Max(0.006, _form.GlStepsBarNosingD(i));
                if (nd > 0.05) nd /= 1000.0;
                double nxw, nyw, nzw;
                // Each nosing bar is a straight horizontal bar centered on the flight axis (offset
                // 0), running along the local width direction at the nosing elevation.
                if (TryMapDevelopedToWorld(nx, ny, se, nPts, 0.0, out nxw, out nyw, out nzw))
                {
                    double nwx, nwy;
                    GetWidthDirAtDeveloped(nx, se, nPts, out nwx, out nwy);
                    if (nosCount == 0)
                    {
                        nosDiam = DiamMm(nd);
                        // The nosing label length is the full bar length, twice widthHalf.
                        nosLen = widthHalf * 2;
                    }
                    nosCount++;
                    AddSeg(nxw - widthHalf * nwx, nyw - widthHalf * nwy, nzw,
                           nxw + widthHalf * nwx, nyw + widthHalf * nwy, nzw,
                           nd, BarGL.Kind.Stirrup, nosingRgb, nosTag);
                }
            }
            if (iiCount > 0)
            {
                _barSpecs[iiTag] = UiLang.T("Step bars", "قضبان الدرجات", "Стержни ступеней") + "   "
                    + iiCount + "∅" + iiDiam + "   L=" + Math.Round(iiLen, 2).ToString("0.##") + " m";
            }
            if (nosCount > 0)
            {
                _barSpecs[nosTag] = UiLang.T("Nosing", "أنف الدرجة", "Носик") + "   "
                    + nosCount + "∅" + nosDiam + "   L=" + Math.Round(nosLen, 2).ToString("0.##") + " m";
            }

            // ---------- Supports: column + beam rebar ----------
            if (_form.GlShowSupports)
            {
                try
                {
                    double supThickness = Math.Max(0.12, _form.GlStairThickness);
                    // AddSeg is passed as a callback, so support bars go through the same GL
                    // conversion and bounds tracking as the stair bars.
                    StairSupportGl.DrawRebar((MainForm)_form.GlMainForm, se, width, supThickness,
                        _form.GlShowColumnRebar, _form.GlShowBeamRebar, AddSeg);
                }
                catch { }
            }

            // Runs after all AddSeg calls, so every endpoint is already recorded in the bar box.
            GrowFitToBars();
        }

        /// <summary>Distribution / stirrup bars that run ACROSS the width (horizontal,
        /// perpendicular to flight) at fixed positions sDev along the development.
        /// Called once for the top layer and once for the bottom layer.</summary>
        private void AddDistributionAcrossWidth(bool top, StairElements se, int nPts, double widthHalf)
        {
            // Entries with a non-positive count are skipped. Each bar is centered on the flight
            // axis at its developed position and extends widthHalf each way along the local width
            // direction, at one elevation.
            int tag = NextPickTag();
            int dCount = 0;
            int dDiam = 0;
            int segs = _form.GlShearSegCount;
            for (int i = 1; i <= segs; i++)
            {
                int n = top ? _form.GlShearBarsT(i) : _form.GlShearBarsB(i);
                if (n <= 0) continue;
                for (int k = 0; k < n; k++)
                {
                    // Honour the exported point per distribution entry.
                    double sDev = top ? _form.GlShearBarXT(i, k) : _form.GlShearBarXB(i, k);
                    double z = top ? _form.GlShearBarYT(i, k) : _form.GlShearBarYB(i, k);
                    double diamM = top ? _form.GlShearBarDT(i, k) : _form.GlShearBarDB(i, k);
                    // A missing per-bar diameter uses the layer's default, with values above 0.05
                    // read as millimetres and anything under 6 mm becoming 8 mm.
                    if (diamM <= 0) diamM = top ? _form.GlDiameterUP : _form.GlDiameterDN;
                    if (diamM > 0.05) diamM /= 1000.0;
                    if (diamM < 0.006) diamM = 0.008;

                    double xw, yw, zw;
                    if (!TryMapDevelopedToWorld(sDev, z, se, nPts, 0.0, out xw, out yw, out zw)) continue;
                    double wx, wy;
                    GetWidthDirAtDeveloped(sDev, se, nPts, out wx, out wy);
                    // The label shows the first drawn bar's diameter and the count of all drawn
                    // bars in this layer.
                    if (dCount == 0) dDiam = DiamMm(diamM);
                    dCount++;
                    AddSeg(xw - widthHalf * wx, yw - widthHalf * wy, zw,
                           xw + widthHalf * wx, yw + widthHalf * wy, zw,
                           diamM, BarGL.Kind.Stirrup, null, tag);
                }
            }
            if (dCount > 0)
            {
                _barSpecs[tag] = UiLang.T("Distribution", "توزيع", "Распределение") + "   "
                    + (top ? UiLang.T("Top", "علوي", "Верх") : UiLang.T("Bottom", "سفلي", "Низ")) + "   "
                    + dCount + "∅" + dDiam + "   L=" + Math.Round(widthHalf * 2, 2).ToString("0.##") + " m";
            }
        }

        // ---------------- Geometry helpers ----------------

        /// <summary>Maps developed stair coordinates (sDev along stair, zElev relative to
        /// lowest stair elevation) onto the real 3D model. wOff moves horizontally
        /// perpendicular to the development (used to place bars across the width).</summary>
        private bool TryMapDevelopedToWorld(double sDev, double zElev,
            StairElements se, int nPts, double wOff,
            out double x, out double y, out double z)
        {
            // Finds the plan segment containing sDev by walking cumulative segment lengths,
            // interpolates the point, sets the elevation, then offsets sideways by wOff along the
            // segment's left normal. It fails only when the span lengths are missing or too short
            // for nPts.
            x = y = z = 0;
            double[] seg = _form.GlSpanLength2d;
            // seg is read at indices 1 to nPts-1, so it needs at least nPts entries.
            if (seg == null || nPts < 2 || seg.Length < nPts) return false;
            double minZ = _form.GlMinZ;
            int k = 1;
            double cum = 0;
            double segLen = 1e-9;
            bool found = false;
            for (int s = 1; s < nPts; s++)
            {
                segLen = seg[s];
                if (segLen < 1e-9) segLen = 1e-9;
                // Negative positions land on the first segment, and positions past the end land on
                // the last, so t can fall outside 0 to 1 and the point is extrapolated.
                if (s == 1 && sDev < cum) { k = s; found = true; break; }
                // Example: span lengths 2 and 3 with sDev 3.5 skip the first segment (3.5 > 2),
                // pick the second, and give t = (3.5 - 2)/3 = 0.5.
                if (sDev <= cum + segLen + 1e-9 || s == nPts - 1) { k = s; found = true; break; }
                cum += segLen;
            }
            if (!found) return false;
            double t = (sDev - cum) / segLen;
            double x1 = se.PointXR[k], y1 = se.PointYR[k], z1 = se.PointZR[k];
            double x2 = se.PointXR[k + 1], y2 = se.PointYR[k + 1], z2 = se.PointZR[k + 1];
            x = x1 + (x2 - x1) * t;
            y = y1 + (y2 - y1) * t;
            double wantZW = minZ + zElev;
            z = z1 + (z2 - z1) * t;
            // The requested elevation (lowest stair elevation plus zElev) replaces the
            // interpolated one only when it lies within the segment's rise plus 0.5 of it;
            // otherwise the axis elevation is kept.
            if (Math.Abs(wantZW - z) < Math.Abs(z2 - z1) + 0.5) z = wantZW;

            double dxs = x2 - x1;
            double dys = y2 - y1;
            double dlen = Math.Sqrt(dxs * dxs + dys * dys);
            double wx = 1, wy = 0;
            // (-dy, dx)/len is the plan direction rotated 90° to the left. Zero-length segments
            // fall back to +X.
            if (dlen > 1e-9) { wx = -dys / dlen; wy = dxs / dlen; }
            x = x + wOff * wx;
            y = y + wOff * wy;
            return true;
        }

        /// <summary>Unit horizontal direction perpendicular to the stair flight (across width).</summary>
        private void GetWidthDirAtDeveloped(double sDev, StairElements se, int nPts,
            out double wx, out double wy)
        {
            // Uses the same segment search as TryMapDevelopedToWorld and returns that segment's
            // left normal in plan, or +X when the span lengths are missing or the segment has no
            // length.
            wx = 1; wy = 0;
            double[] seg = _form.GlSpanLength2d;
            if (seg == null) return;
            double cum = 0;
            for (int s = 1; s < nPts; s++)
            {
                double segLen = Math.Max(seg[s], 1e-9);
                if (sDev <= cum + segLen + 1e-9 || s == nPts - 1)
                {
                    double dxs = se.PointXR[s + 1] - se.PointXR[s];
                    double dys = se.PointYR[s + 1] - se.PointYR[s];
                    double dlen = Math.Sqrt(dxs * dxs + dys * dys);
                    if (dlen > 1e-9) { wx = -dys / dlen; wy = dxs / dlen; }
                    return;
                }
                cum += segLen;
            }
        }

        /// <summary>Add a rebar segment to the pool without a pick tag.</summary>
        private void AddSeg(double x1, double y1, double z1, double x2, double y2, double z2,
            double diamM, BarGL.Kind kind, float[] rgb)
        {
            // Tag 0 makes the pieces unpickable, because TryPickBar skips tags of 0 or less.
            AddSeg(x1, y1, z1, x2, y2, z2, diamM, kind, rgb, 0);
        }

        /// <summary>Add a rebar segment; pickTag groups all pieces of one bar (loop / line) for click-select.</summary>
        private void AddSeg(double x1, double y1, double z1, double x2, double y2, double z2,
            double diamM, BarGL.Kind kind, float[] rgb, int pickTag)
        {
            // Converts both ends to GL axes, records them in the bar bounds, and builds a
            // cylinder. Segments that come back null or with a non-positive radius are not added,
            // but their ends stay in the bounds.
            float gx1, gy1, gz1, gx2, gy2, gz2;
            ToGl(x1, y1, z1, out gx1, out gy1, out gz1);
            ToGl(x2, y2, z2, out gx2, out gy2, out gz2);
            NoteGlPoint(gx1, gy1, gz1);
            NoteGlPoint(gx2, gy2, gz2);
            var seg = BarGL.FromEndpoints(gx1, gy1, gz1, gx2, gy2, gz2, diamM, kind);
            if (seg == null || seg.Radius <= 0) return;
            if (rgb != null && rgb.Length >= 3) seg.SetBaseColor(rgb[0], rgb[1], rgb[2]);
            // Every bar gets the same yellow highlight, which ApplyBarSelection switches on by
            // tag.
            seg.SetHighlightColor(1.0f, 0.92f, 0.05f);
            seg.PickTag = pickTag;
            seg.Create();
            _bars.Add(seg);
        }

        /// <summary>
        /// Tags start at 1 after each Rebuild, keeping 0 free to mean "no tag" and "no selection".
        /// </summary>
        private int NextPickTag()
        {
            _pickSeq++;
            return _pickSeq;
        }

        /// <summary>
        /// The first call sets the box to the point; later calls only widen it.
        /// </summary>
        private void NoteGlPoint(float x, float y, float z)
        {
            if (!_barBounds)
            {
                _bMinX = _bMaxX = x;
                _bMinY = _bMaxY = y;
                _bMinZ = _bMaxZ = z;
                _barBounds = true;
                return;
            }
            if (x < _bMinX) _bMinX = x;
            if (x > _bMaxX) _bMaxX = x;
            if (y < _bMinY) _bMinY = y;
            if (y > _bMaxY) _bMaxY = y;
            if (z < _bMinZ) _bMinZ = z;
            if (z > _bMaxZ) _bMaxZ = z;
        }

        /// <summary>Camera fit uses full model extents — orbit stays centered on the whole flight.</summary>
        private void GrowFitToBars()
        {
            // Tests the 8 corners of the bar box against the current center, keeps the farthest
            // distance if it exceeds the concrete radius, and adds a 12% margin. The center itself
            // does not move.
            if (!_barBounds) return;
            float[] xs = { _bMinX, _bMaxX };
            float[] ys = { _bMinY, _bMaxY };
            float[] zs = { _bMinZ, _bMaxZ };
            double r = _fitRadius;
            for (int ix = 0; ix < 2; ix++)
                for (int iz = 0; iz < 2; iz++)
                    for (int iy = 0; iy < 2; iy++)
                    {
                        double dx = xs[ix] - _cx;
                        double dy = ys[iy] - _cy;
                        double dz = zs[iz] - _cz;
                        double d = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                        if (d > r) r = d;
                    }
            _fitRadius = (float)(r * 1.12);
            if (_fitRadius < 1f) _fitRadius = 1f;
        }

        /// <summary>
        /// Converts a metre diameter to rounded millimetres for labels (0.012 gives 12); values
        /// above 0.05 are taken as millimetres already. The result is at least 1.
        /// </summary>
        private static int DiamMm(double diamM)
        {
            if (diamM > 0.05) return Math.Max(1, (int)Math.Round(diamM));
            return Math.Max(1, (int)Math.Round(diamM * 1000.0));
        }

        /// <summary>PreviewKeyDown for Esc (KeyDown alone often misses it).</summary>
        private void Host_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Marking Escape as an input key makes the following KeyDown reach Host_KeyDown.
            if (e.KeyCode == Keys.Escape)
                e.IsInputKey = true;
        }

        private void Host_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape is handled; SuppressKeyPress stops the key from reaching other handlers
            // after the selection is cleared.
            if (e.KeyCode != Keys.Escape) return;
            ClearBarSelection();
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        /// <summary>Public API to deselect (ESC) — returns true if something was cleared.</summary>
        public bool ClearBarSelection()
        {
            // Returns false and does not re-render when nothing is selected.
            if (_disposed || _selectedTag == 0) return false;
            ApplyBarSelection(0);
            return true;
        }

        /// <summary>
        /// A click that misses every bar selects tag 0, which clears the current highlight.
        /// </summary>
        private void SelectBarAt(int mouseX, int mouseY)
        {
            int hit;
            if (!TryPickBar(mouseX, mouseY, out hit))
                hit = 0;
            ApplyBarSelection(hit);
        }

        /// <summary>
        /// Highlights exactly the segments whose tag equals the selected one, shows or hides the
        /// HUD from the label map, then re-renders. A tag of 0 or less highlights nothing.
        /// </summary>
        private void ApplyBarSelection(int tag)
        {
            _selectedTag = tag;
            int bi = 0;
            while (bi < _bars.Count)
            {
                BarGL bar = _bars[bi];
                if (bar != null)
                    bar.SetHighlighted(tag > 0 && bar.PickTag == tag);
                bi++;
            }

            if (_barHud != null)
            {
                string spec;
                // A tag with no label entry leaves its bars highlighted but hides the HUD.
                if (tag > 0 && _barSpecs.TryGetValue(tag, out spec) && !string.IsNullOrEmpty(spec))
                {
                    _barHud.Text = spec;
                    _barHud.Visible = true;
                    _barHud.BringToFront();
                }
                else
                    _barHud.Visible = false;
            }
            Render();
        }

        /// <summary>Pick the rebar piece nearest to the mouse ray using the same projection as the viewport.</summary>
        private bool TryPickBar(int mouseX, int mouseY, out int pickTag)
        {
            // Loads the same projection and camera as RenderCore so the mouse ray matches what is
            // on screen. It then keeps the tagged segment closest to that ray within its hit
            // radius.
            pickTag = 0;
            if (!IsReady || _bars.Count == 0) return false;
            try
            {
                if (!BindGl()) return false;
                int w = Math.Max(2, _host.ClientSize.Width);
                int h = Math.Max(2, _host.ClientSize.Height);
                Gl.glViewport(0, 0, w, h);
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                double aspect = h > 2 ? (double)w / h : 1.0;
                ApplyProjection(aspect);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                ApplyCamera();

                float ox, oy, oz, dx, dy, dz;
                if (!GlPick.BuildRayFromGl(mouseX, mouseY, w, h, out ox, out oy, out oz, out dx, out dy, out dz))
                    return false;

                float bestT = float.MaxValue;
                float bestNear = float.MaxValue;
                int bestTag = 0;
                int bi = 0;
                while (bi < _bars.Count)
                {
                    BarGL bar = _bars[bi];
                    if (bar == null || bar.PickTag <= 0) { bi++; continue; }
                    float ax, ay, az, bx, by, bz;
                    bar.GetEndpoints(out ax, out ay, out az, out bx, out by, out bz);
                    // The hit radius is six times the bar radius, at least 0.03, so thin bars are
                    // still easy to click.
                    float hitRadius = Math.Max(bar.Radius * 6f, 0.03f);
                    float dist, along;
                    if (!RaySegmentDistance(ox, oy, oz, dx, dy, dz,
                            ax, ay, az, bx, by, bz, out dist, out along)) { bi++; continue; }
                    if (dist > hitRadius) { bi++; continue; }
                    // The smaller ray distance wins; near-equal distances (within 1e-5) go to the
                    // smaller ray parameter, which is the bar nearer the eye.
                    if (dist < bestNear - 1e-5f || (Math.Abs(dist - bestNear) < 1e-5f && along < bestT))
                    {
                        bestNear = dist;
                        bestT = along;
                        bestTag = bar.PickTag;
                    }
                    bi++;
                }
                if (bestTag <= 0) return false;
                pickTag = bestTag;
                return true;
            }
            catch { return false; }
        }

        /// <summary>Ray vs cylinder-segment (distance + ray parameter along segment).</summary>
        private static bool RaySegmentDistance(
            float ox, float oy, float oz, float dx, float dy, float dz,
            float ax, float ay, float az, float bx, float by, float bz,
            out float dist, out float along)
        {
            // Closest points between segment A + s·u (s from 0 to 1) and ray O + t·d (t ≥ 0). The
            // formula for t takes d·d as 1, so the ray direction is expected to be unit length. It
            // returns false only for a zero-length segment.
            dist = float.MaxValue;
            along = float.MaxValue;
            float ux = bx - ax, uy = by - ay, uz = bz - az;
            float a = ux * ux + uy * uy + uz * uz;
            if (a < 1e-12f) return false;
            float wx = ax - ox, wy = ay - oy, wz = az - oz;
            float b = dx * ux + dy * uy + dz * uz;
            float c = dx * wx + dy * wy + dz * wz;
            float e = ux * wx + uy * wy + uz * wz;
            // D = a - b² is near zero when the segment is parallel to the ray; then s is set to 0
            // and t to the projection of A onto the ray.
            float D = a - b * b;
            float sc, tc;
            if (Math.Abs(D) < 1e-10f)
            {
                sc = 0f;
                tc = c;
            }
            else
            {
                // s is clamped to the segment, then t is recomputed from the clamped s.
                sc = (b * c - e) / D;
                if (sc < 0f) sc = 0f;
                else if (sc > 1f) sc = 1f;
                tc = b * sc + c;
            }
            // Points behind the ray origin are measured from the origin itself.
            if (tc < 0f) tc = 0f;
            float px = ax + sc * ux, py = ay + sc * uy, pz = az + sc * uz;
            float qx = ox + tc * dx, qy = oy + tc * dy, qz = oz + tc * dz;
            float fx = px - qx, fy = py - qy, fz = pz - qz;
            dist = (float)Math.Sqrt(fx * fx + fy * fy + fz * fz);
            along = tc;
            return true;
        }

        /// <summary>
        /// Each bar's GL list is released on its own, and a failure is ignored so the rest are
        /// still freed before the pool is cleared.
        /// </summary>
        private void DisposeBars()
        {
            int i = 0;
            while (i < _bars.Count)
            {
                try { if (_bars[i] != null) _bars[i].DisposeList(); } catch { }
                i++;
            }
            _bars.Clear();
        }

        private void DisposeConcreteList()
        {
            // The context is bound before deletion; the id is reset to 0 even if deletion failed,
            // so it is never used again.
            if (_concreteList != 0)
            {
                try
                {
                    if (BindGl()) Gl.glDeleteLists(_concreteList, 1);
                }
                catch { }
                _concreteList = 0;
            }
        }

        #endregion

        #region Host event handlers

        private void Host_Paint(object sender, PaintEventArgs e)
        {
            if (!IsReady) return;
            Render();
        }

        private void Host_Resize(object sender, EventArgs e)
        {
            if (!IsReady) return;
            try
            {
                // The viewport follows the new client size, and the HUD is moved with the host
                // before redrawing.
                if (!BindGl()) return;
                int w = Math.Max(2, _host.ClientSize.Width);
                int h = Math.Max(2, _host.ClientSize.Height);
                Gl.glViewport(0, 0, w, h);
                PlaceBarHud();
                Render();
            }
            catch { }
        }

        private void PlaceBarHud()
        {
            if (_barHud == null) return;
            // In the host the HUD sits 8 pixels from the corner; in the parent the offset is added
            // to the host's position.
            if (_barHud.Parent == _host)
                _barHud.Location = new Point(8, 8);
            else
                _barHud.Location = new Point(_host.Left + 8, _host.Top + 8);
            _barHud.BringToFront();
        }

        /// <summary>
        /// Press position and button, used in MouseUp to tell a click from a drag.
        /// </summary>
        private int _pressX, _pressY;
        private bool _pressLeft;

        /// <summary>
        /// Focuses the host, records the press, and starts navigation for the middle button:
        /// Shift+middle orbits and plain middle pans. Left and right presses only set _dragging,
        /// which moves nothing.
        /// </summary>
        private void Host_MouseDown(object sender, MouseEventArgs e)
        {
            // Ensure ESC key down reaches this control for deselect.
            try { if (!_host.Focused) _host.Focus(); } catch { }
            _dragging = true;
            _dragButton = e.Button;
            _pressX = e.X;
            _pressY = e.Y;
            _pressLeft = e.Button == MouseButtons.Left;
            _lastMx = e.X;
            _lastMy = e.Y;

            if (e.Button == MouseButtons.Middle && (Control.ModifierKeys & Keys.Shift) != 0)
            {
                _orbitDrag = true;
                _navActive = true;
                return;
            }
            if (e.Button == MouseButtons.Middle)
            {
                _panDrag = true;
                _navActive = true;
            }
        }

        /// <summary>
        /// _lastMx/_lastMy hold the previous mouse position for per-move deltas; _lastNavRenderTick
        /// throttles redraws.
        /// </summary>
        private bool _dragging;
        private MouseButtons _dragButton;
        private int _lastMx, _lastMy;
        private int _lastNavRenderTick;
        private Timer _navSettleTimer;

        /// <summary>
        /// A redraw needs at least 15 ms since the last one, and zoom counts as settled after 400
        /// ms without another wheel notch.
        /// </summary>
        private const int NavRenderMinMs = 15;
        private const int ZoomSettleMs = 400;
        // Orbit speed in degrees per pixel.
        private const float OrbitDegPerPixel = 0.28f;
        /// <summary>
        /// Pan distance per pixel as a fraction of camera distance: at distance 8 each pixel moves
        /// the target about 0.0176.
        /// </summary>
        private const float PanScale = 0.0022f;

        /// <summary>
        /// Turns mouse movement into yaw/pitch or target motion and renders in draft mode. Deltas
        /// are taken before the throttle check, so a throttled event drops its motion.
        /// </summary>
        private void Host_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_dragging) return;
            int dx = e.X - _lastMx;
            int dy = e.Y - _lastMy;
            _lastMx = e.X;
            _lastMy = e.Y;

            // Throttle orbit/pan redraws.
            int tick = Environment.TickCount;
            // Subtracting TickCount values stays correct when the counter wraps.
            if (tick - _lastNavRenderTick < NavRenderMinMs) return;
            _lastNavRenderTick = tick;

            if (_orbitDrag)
            {
                _yaw += dx * OrbitDegPerPixel;
                _pitch += dy * OrbitDegPerPixel;
                // Pitch stops short of ±90° so the view direction never lines up with the Y-up
                // vector given to gluLookAt.
                if (_pitch > 89f) _pitch = 89f;
                if (_pitch < -89f) _pitch = -89f;
                Render();
                return;
            }
            if (_panDrag)
            {
                double yaw = _yaw * Math.PI / 180.0;
                double pitch = _pitch * Math.PI / 180.0;
                float cppitch = (float)Math.Cos(pitch);
                float cyaw = (float)Math.Cos(yaw);
                float syaw = (float)Math.Sin(yaw);
                // (-sin yaw, 0, cos yaw) is the camera's horizontal right axis, and the dy terms
                // follow the camera's up axis (-sin p·cos y, cos p, -sin p·sin y), so the target
                // slides in the screen plane.
                float scX = -syaw;
                float scZ = cyaw;
                float panScale = _distance * PanScale;
                _tx += (dx * scX - dy * (float)Math.Sin(pitch) * cyaw) * panScale;
                _ty += dy * cppitch * panScale;
                _tz += (dx * scZ - dy * (float)Math.Sin(pitch) * syaw) * panScale;
                Render();
            }
        }

        private void Host_MouseUp(object sender, MouseEventArgs e)
        {
            // A left press and release within 4 pixels on each axis counts as a click and triggers
            // a pick; larger moves do not.
            bool wasLeftClick = _pressLeft && e.Button == MouseButtons.Left
                && Math.Abs(e.X - _pressX) <= 4 && Math.Abs(e.Y - _pressY) <= 4;
            _pressLeft = false;
            _dragging = false;
            _orbitDrag = false;
            _panDrag = false;
            // Ending navigation redraws at full quality before any pick re-renders the selection.
            EndCameraNav();
            if (wasLeftClick)
                SelectBarAt(e.X, e.Y);
        }

        private void Host_MouseWheel(object sender, MouseEventArgs e)
        {
            ApplyWheelDelta(e.Delta);
            // Marking the event handled stops the wheel message from also scrolling a parent
            // container.
            if (e is HandledMouseEventArgs h) h.Handled = true;
        }

        /// <summary>One mouse-wheel notch: positive Delta zooms in, negative zooms out. Live redraw + settle pass.</summary>
        public void ApplyWheelDelta(int delta)
        {
            // Each notch scales the distance by 0.9 (in) or 1.1 (out), clamped to 0.3 to 30 times
            // the fit radius: radius 4 allows 1.2 to 120.
            if (_disposed || delta == 0) return;
            _navActive = true;
            float factor = delta > 0 ? 0.9f : 1.1f;
            _distance *= factor;
            if (_distance < _fitRadius * 0.3f) _distance = _fitRadius * 0.3f;
            if (_distance > _fitRadius * 30f) _distance = _fitRadius * 30f;
            Render();
            // Every notch restarts the settle timer, so the full-quality frame comes 400 ms after
            // the last notch.
            ScheduleZoomSettle();
        }

        private void EndCameraNav()
        {
            // Clears the wheel flag and stops the timer, so the timer ends after one tick, then
            // draws a full frame.
            _navActive = false;
            StopNavSettleTimer();
            Render();
        }

        private void ScheduleZoomSettle()
        {
            if (_navSettleTimer == null)
            {
                _navSettleTimer = new Timer();
                // The handler is attached only once, when the timer is first created.
                _navSettleTimer.Tick += (s, e) => EndCameraNav();
            }
            _navSettleTimer.Stop();
            _navSettleTimer.Interval = ZoomSettleMs;
            _navSettleTimer.Start();
        }

        private void StopNavSettleTimer()
        {
            if (_navSettleTimer != null)
                _navSettleTimer.Stop();
        }

        #endregion

        #region Marshalling + dispose

        /// <summary>
        /// Runs once: it unhooks host events, removes and disposes the HUD, releases the window
        /// subclass, then disposes the GL context. Each stage is wrapped so a failure does not stop
        /// the later ones.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            StopNavSettleTimer();
            try
            {
                _host.MouseDown -= Host_MouseDown;
                _host.MouseMove -= Host_MouseMove;
                _host.MouseUp -= Host_MouseUp;
                _host.MouseWheel -= Host_MouseWheel;
                _host.PreviewKeyDown -= Host_PreviewKeyDown;
                _host.KeyDown -= Host_KeyDown;
                _host.Resize -= Host_Resize;
                _host.Paint -= Host_Paint;
            }
            catch { }

            try
            {
                if (_barHud != null)
                {
                    if (_barHud.Parent != null) _barHud.Parent.Controls.Remove(_barHud);
                    _barHud.Dispose();
                    _barHud = null;
                }
            }
            catch { }

            try
            {
                if (_glHostGuard != null) _glHostGuard.Dispose();
            }
            catch { }

            try
            {
                if (BindGl())
                {
                    DisposeBars();
                    DisposeConcreteList();
                }
            }
            catch { }

            try
            {
                if (_glContext != null) _glContext.Dispose();
            }
            catch { }
            _glContext = null;
            _glReady = false;
        }

        #endregion

        #region Native helpers

        /// <summary>GDI SwapBuffers on the GL window's device context.</summary>
        [System.Runtime.InteropServices.DllImport("GDI32.dll", EntryPoint = "SwapBuffers")]
        private static extern bool SwapBuffers(uint hdc);

        /// <summary>
        /// Subclasses the host window: suppresses background erasing and redraws
        /// the GL scene on WM_PAINT.
        /// </summary>
        private sealed class GlSurfaceGuard : NativeWindow, IDisposable
        {
            /// <summary>
            /// Win32 message ids handled by the subclass.
            /// </summary>
            private const int WM_PAINT = 0x0F;
            private const int WM_ERASEBKGND = 0x14;
            private readonly Control _host;
            private readonly Action _redraw;

            /// <summary>
            /// If the host has no handle yet, the subclass attaches as soon as the handle is
            /// created.
            /// </summary>
            public GlSurfaceGuard(Control host, Action redraw)
            {
                _host = host;
                _redraw = redraw;
                if (host.IsHandleCreated)
                    AssignHandle(host.Handle);
                else
                    host.HandleCreated += (_, __) => AssignHandle(host.Handle);
            }

            protected override void WndProc(ref Message m)
            {
                // Returning 1 for WM_ERASEBKGND reports the background as erased, so GDI never
                // fills over the GL image.
                if (m.Msg == WM_ERASEBKGND)
                {
                    m.Result = (IntPtr)1;
                    return;
                }
                // The redraw runs before default processing, which then validates the window and
                // raises the control's Paint event.
                if (m.Msg == WM_PAINT && _redraw != null)
                    _redraw();
                base.WndProc(ref m);
            }

            public void Dispose()
            {
                // Detaches the subclass from the host window; errors such as an already released
                // handle are ignored.
                try { ReleaseHandle(); } catch { }
            }
        }
        #endregion
    }
}
