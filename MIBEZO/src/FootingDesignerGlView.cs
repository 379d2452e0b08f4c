/*
 * Builds and draws an interactive 3D preview of a footing block, its column stub and its
 * reinforcement inside a WinForms control, using OpenGL through Tao. Rebuild reads dimensions and
 * bar settings from the owning form. It compiles the translucent concrete into one display list
 * and turns every bar into a BarGL tube, after mapping model coordinates (z up) to OpenGL
 * coordinates (y up). RenderCore draws either a full lit frame or, while the camera is orbited,
 * panned or zoomed, a cheap draft showing only bar centrelines. Mouse handlers change yaw, pitch,
 * distance and target, limit how often draft frames are drawn, and return to a full frame on
 * mouse-up or once the wheel stops. GlSurfaceGuard subclasses the host window so the background is
 * never erased and a redraw runs on each paint message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Tao.OpenGl;
using ShadowEngine.OpenGL;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// WinForms OpenGL viewport for footing solid preview.
    /// OpenGL context via <see cref="GlContextBinder"/>.
    /// </summary>
    public sealed class FootingDesignerGlView : IDisposable
    {
        /// <summary>
        /// The form is the only source of geometry and bar settings; BuildConcrete and BuildBars
        /// read its Gl* properties on every Rebuild.
        /// </summary>
        private readonly FoundationDesignForm _form;
        private readonly Control _host;
        private readonly GlSurfaceGuard _guard;
        /// <summary>
        /// Device-context handle passed to SwapBuffers at the end of each frame; it is taken from
        /// the context binder at construction.
        /// </summary>
        private uint _hdc;
        private GlContextBinder _glContext;
        /// <summary>
        /// False whenever the context could not be created or bound; IsReady combines it with
        /// _disposed, and every public entry point checks IsReady first.
        /// </summary>
        private bool _glReady;
        private bool _disposed;
        /// <summary>
        /// Re-entrancy flag: RenderCore returns at once while a frame is already being drawn, so a
        /// paint message raised during a render cannot start a nested one.
        /// </summary>
        private bool _painting;
        /// <summary>
        /// Every rebar tube built by AddSeg; each one owns GL resources that DisposeBars releases
        /// before a rebuild.
        /// </summary>
        private readonly List<BarGL> _bars = new List<BarGL>(128);
        /// <summary>
        /// Display-list id of the compiled concrete, or 0 when none exists; DisposeConcreteList
        /// deletes it and resets it to 0.
        /// </summary>
        private int _concreteList;
        /// <summary>
        /// Orbit angles in degrees; FitCameraIfNeeded resets them to 40 and 28, and Host_MouseMove
        /// keeps pitch within ±89.
        /// </summary>
        private float _yaw = 40f;
        private float _pitch = 28f;
        /// <summary>
        /// Eye-to-target distance in GL units; the wheel scales it and clamps it relative to
        /// _fitRadius.
        /// </summary>
        private float _distance = 6f;
        /// <summary>
        /// Look-at target in OpenGL coordinates; panning moves it, and fitting resets it to the fit
        /// centre held in _cx/_cy/_cz.
        /// </summary>
        private float _tx;
        private float _ty;
        private float _tz;
        /// <summary>
        /// Fit centre, set by BuildConcrete to the middle of the footing thickness on the GL up
        /// axis.
        /// </summary>
        private float _cx;
        private float _cy;
        private float _cz;
        /// <summary>
        /// Half the diagonal of the footing plus column envelope, at least 1; it scales the fit
        /// distance, the clip planes and the zoom limits.
        /// </summary>
        private float _fitRadius = 3f;
        /// <summary>
        /// Once true, Rebuild keeps the user's camera instead of refitting; ResetCamera clears it.
        /// </summary>
        private bool _cameraFitted;
        /// <summary>
        /// True from the start of any orbit, pan or zoom until EndCameraNav; while set, Render
        /// produces draft frames.
        /// </summary>
        private bool _navActive;
        private bool _orbitDrag;
        private bool _panDrag;
        private bool _dragging;
        private MouseButtons _dragButton;
        private int _lastMx;
        private int _lastMy;
        /// <summary>
        /// Environment.TickCount of the last draft frame drawn during navigation; 0 means none yet.
        /// </summary>
        private int _lastNavRenderTick;
        /// <summary>
        /// Restarted on each wheel step; when it fires, EndCameraNav draws the full-quality frame.
        /// </summary>
        private System.Windows.Forms.Timer _navSettleTimer;
        /// <summary>
        /// Draft frames during navigation are drawn at most once per 15 ms; later mouse events
        /// inside that window only update the camera.
        /// </summary>
        private const int NavRenderMinMs = 15;
        private const int ZoomSettleMs = 400;
        /// <summary>
        /// One screen pixel of drag turns the view by 0.28°, so a 100-pixel drag gives 28°.
        /// </summary>
        private const float OrbitDegPerPixel = 0.28f;
        /// <summary>
        /// Pan speed per pixel is _distance * 0.0022, so the target moves farther per pixel when
        /// zoomed out.
        /// </summary>
        private const float PanScale = 0.0022f;
        /// <summary>
        /// 0.05 m serves as the footing bar cover, the lower bound of the near clip plane, the
        /// extra margin when filtering column bars and the minimum drawn hook length.
        /// </summary>
        private const double CoverM = 0.05;
        /// <summary>
        /// Distance from a column rebar's CENTRELINE to the column concrete FACE.
        /// </summary>
        private const double ColumnFaceCoverM = 0.04;
        /// <summary>
        /// Bar diameter for the chairs between the two bottom layers, added only in code-cage mode.
        /// </summary>
        private const double ChairDiamM = 0.008;

        /// <summary>
        /// Presents the back buffer of the window's device context once a frame is complete.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("GDI32.dll", EntryPoint = "SwapBuffers")]
        private static extern bool SwapBuffers(uint hdc);

        /// <summary>
        /// Creates the context at the host's current size (at least 2×2), hooks mouse, resize and
        /// paint events, and finally subclasses the host window. Any failure leaves IsReady false
        /// instead of throwing; only null arguments throw.
        /// </summary>
        public FootingDesignerGlView(FoundationDesignForm form, Control host)
        {
            if (form == null) throw new ArgumentNullException("form");
            if (host == null) throw new ArgumentNullException("host");

            _form = form;
            _host = host;
            TryMakeOpaqueGlSurface(_host);
            _host.BackColor = Color.FromArgb(199, 199, 204);

            int w = Math.Max(2, _host.ClientSize.Width);
            int h = Math.Max(2, _host.ClientSize.Height);
            _glContext = GlContextBinder.CreateForWindow(_host, w, h);
            // The binder's Hdc is stored as a uint because that is the parameter type of the
            // SwapBuffers import.
            _hdc = unchecked((uint)(_glContext != null ? (int)_glContext.Hdc : 0));
            _glReady = _glContext != null && _glContext.IsReady;
            try
            {
                // The context must be current before glViewport; if binding fails, the view stays
                // inert for its whole life.
                if (BindGl())
                    Gl.glViewport(0, 0, w, h);
                else _glReady = false;
            }
            catch { _glReady = false; }

            _host.MouseDown += new MouseEventHandler(Host_MouseDown);
            _host.MouseMove += new MouseEventHandler(Host_MouseMove);
            _host.MouseUp += new MouseEventHandler(Host_MouseUp);
            _host.MouseWheel += new MouseEventHandler(Host_MouseWheel);
            _host.Resize += new EventHandler(Host_Resize);
            _host.Paint += new PaintEventHandler(Host_Paint);
            // The guard is created last, once the context and handlers exist, because its paint
            // hook calls Render.
            _guard = new GlSurfaceGuard(_host, new Action(Render));
        }

        public bool IsReady
        {
            get { return _glReady && !_disposed; }
        }

        #region GL context

        /// <summary>
        /// SetStyle is protected on Control, so reflection calls it on an arbitrary host. User
        /// paint, opaque and all-painting-in-WM_PAINT keep WinForms from painting over the GL
        /// surface, and double buffering is turned off because OpenGL does its own. Any reflection
        /// failure is ignored.
        /// </summary>
        private static void TryMakeOpaqueGlSurface(Control c)
        {
            try
            {
                typeof(Control).InvokeMember("SetStyle",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                    null, c, new object[] { ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true });
                typeof(Control).InvokeMember("SetStyle",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                    null, c, new object[] { ControlStyles.OptimizedDoubleBuffer, false });
            }
            catch { }
        }

        /// <summary>
        /// Makes this view's context current before any GL call; every method that issues GL
        /// commands calls it first. It returns false once disposed, not ready or when MakeCurrent
        /// fails, and callers then skip their GL work.
        /// </summary>
        private bool BindGl()
        {
            if (_disposed || !_glReady || _glContext == null) return false;
            if (!_glContext.MakeCurrent()) return false;
            try { OpenGLControl.SetOpenGL(); } catch { }
            return true;
        }

        #endregion

        #region Public actions

        /// <summary>
        /// Order matters: old bars and the old list are freed first, then BuildConcrete sets the
        /// fit centre and _fitRadius that FitCameraIfNeeded reads. The camera is fitted only when
        /// it has never been fitted, so the user's view survives edits to the design. Exceptions
        /// are swallowed, leaving whatever geometry was built so far.
        /// </summary>
        public void Rebuild()
        {
            if (!IsReady) return;
            try
            {
                if (!BindGl()) return;
                DisposeBars();
                DisposeConcreteList();
                BuildConcrete();
                BuildBars();
                FitCameraIfNeeded(!_cameraFitted);
                RenderCore(false);
            }
            catch { }
        }

        /// <summary>
        /// Clears the fitted flag and refits at once, snapping target, distance and angles back to
        /// defaults for the current geometry.
        /// </summary>
        public void ResetCamera()
        {
            _cameraFitted = false;
            FitCameraIfNeeded(true);
            Render();
        }

        /// <summary>
        /// Draft while any navigation or drag is under way, full quality otherwise; paint, resize
        /// and mouse handlers all go through here.
        /// </summary>
        public void Render()
        {
            RenderCore(_navActive || _orbitDrag || _panDrag);
        }

        /// <summary>
        /// Draws one frame: viewport, clear, perspective projection, camera, then concrete and
        /// bars. It returns early when not ready, when a frame is already in progress or when the
        /// client area is under 2 pixels in either direction. _painting is reset in finally even
        /// when a GL call throws.
        /// </summary>
        private void RenderCore(bool draft)
        {
            if (!IsReady || _painting) return;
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
                Gl.glEnable(Gl.GL_CULL_FACE);
                Gl.glShadeModel(draft ? Gl.GL_FLAT : Gl.GL_SMOOTH);

                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                double aspect = w / (double)h;
                // Clip planes follow the model size: with _fitRadius 3 the near plane is 0.06 and
                // the far plane 80; with _fitRadius 5 they are 0.1 and 100.
                Glu.gluPerspective(40.0, aspect,
                    Math.Max(CoverM, _fitRadius * 0.02),
                    Math.Max(80.0, _fitRadius * 20.0));

                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                ApplyCamera();

                Gl.glDisable(Gl.GL_TEXTURE_2D);

                // Draft path: no lighting, no shaded tubes, and flat shading set above, so each
                // frame stays cheap while the mouse moves.
                if (draft)
                {
                    Gl.glDisable(Gl.GL_LIGHTING);
                    Gl.glDisable(Gl.GL_BLEND);
                    // The concrete writes no depth, so bars drawn after it are never hidden by the
                    // translucent faces and the cage stays visible through the concrete.
                    Gl.glDepthMask(Gl.GL_FALSE);
                    if (_concreteList != 0) Gl.glCallList(_concreteList);
                    Gl.glDepthMask(Gl.GL_TRUE);
                    // Centrelines of the rebar cage during navigation (rotate /
                    // pan / zoom).  Cheap thin lines; the full shaded lights +
                    // tubes are restored when navigation ends via RenderCore(false).
                    DrawBarsCenterlines();
                }
                else
                {
                    // Full path: the concrete is blended first without writing depth, then the
                    // bars are lit, with glColorMaterial letting each bar's current colour drive
                    // its diffuse material.
                    SetupLights();
                    Gl.glEnable(Gl.GL_BLEND);
                    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                    Gl.glDepthMask(Gl.GL_FALSE);
                    if (_concreteList != 0) Gl.glCallList(_concreteList);
                    Gl.glDepthMask(Gl.GL_TRUE);
                    Gl.glDisable(Gl.GL_BLEND);
                    Gl.glEnable(Gl.GL_LIGHTING);
                    Gl.glEnable(Gl.GL_COLOR_MATERIAL);
                    Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE);
                    for (int k = 0; k < _bars.Count; k++)
                    {
                        if (_bars[k] != null) _bars[k].Draw();
                    }
                    Gl.glDisable(Gl.GL_LIGHTING);
                }

                // The frame becomes visible only here; the draft and full branches both reach this
                // swap.
                SwapBuffers(_hdc);
            }
            catch { }
            finally
            {
                _painting = false;
            }
        }

        /// <summary>
        /// Draw each rebar's CENTRELINE as a thin line — the on-screen
        /// "טיוטת זיון" (rebar-cage schematic).  Used during fast draft
        /// renders so the user can survey the rebar layout while rotating
        /// / panning / zooming, without paying for lighting + tube math
        /// on every frame.  Colours ride the same per-bar map set by
        /// <see cref="BarGL.SetBaseColor"/> as the shaded render.
        /// </summary>
        private void DrawBarsCenterlines()
        {
            // Anti-aliased thin lines read as a clean cage schematic at
            // drag speed; the per-bar colours tell the user which aamood
            // span each bar belongs to (line-color-by-aamood convention).
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            // Lines are emitted inside a single glBegin/glEnd, so DrawCenterline on each bar must
            // only supply vertices.
            Gl.glLineWidth(2.0f);
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i < _bars.Count; i++)
            {
                if (_bars[i] != null) _bars[i].DrawCenterline();
            }
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(1f);
        }

        /// <summary>
        /// One directional light (w = 0) from above and slightly in front, plus ambient. It is set
        /// after ApplyCamera, so its direction is fixed relative to the model, not to the eye.
        /// </summary>
        private static void SetupLights()
        {
            Gl.glEnable(Gl.GL_LIGHTING);
            float[] pos0 = { 0.45f, 0.9f, 0.35f, 0f };
            float[] ambient = { 0.28f, 0.28f, 0.30f, 1f };
            float[] diffuse = { 0.85f, 0.85f, 0.82f, 1f };
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, pos0);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_AMBIENT, ambient);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, diffuse);
            Gl.glEnable(Gl.GL_LIGHT0);
        }

        /// <summary>
        /// Places the eye on a sphere around the target. Direction = (cos pitch·cos yaw, sin pitch,
        /// cos pitch·sin yaw); at yaw 40 and pitch 28 that is about (0.68, 0.47, 0.57), scaled by
        /// _distance. World y is up, which is why pitch is kept short of ±90.
        /// </summary>
        private void ApplyCamera()
        {
            double radYaw = _yaw * Math.PI / 180.0;
            double radPitch = _pitch * Math.PI / 180.0;
            float cos = (float)Math.Cos(radPitch);
            float sin = (float)Math.Sin(radPitch);
            float cy = (float)Math.Cos(radYaw);
            float sy = (float)Math.Sin(radYaw);
            float dirx = cos * cy;
            float diry = sin;
            float dirz = cos * sy;
            float eyex = _tx + _distance * dirx;
            float eyey = _ty + _distance * diry;
            float eyez = _tz + _distance * dirz;
            Glu.gluLookAt(eyex, eyey, eyez, _tx, _ty, _tz, 0.0, 1.0, 0.0);
        }

        /// <summary>
        /// Resets target, distance and angles when forced or when not yet fitted. Distance is 2.2 ×
        /// _fitRadius but at least 2, so _fitRadius 3 gives 6.6.
        /// </summary>
        private void FitCameraIfNeeded(bool force)
        {
            if (_cameraFitted && !force) return;
            _tx = _cx;
            _ty = _cy;
            _tz = _cz;
            _distance = Math.Max(_fitRadius * 2.2f, 2.0f);
            _yaw = 40f;
            _pitch = 28f;
            _cameraFitted = true;
        }

        #endregion

        #region Geometry — mirror ConcreteGL / CoreSteelGL transform

        /// <summary>Model (x, y, z) up → OpenGL (x, z, -y) up.</summary>
        private static void ToGl(double x, double y, double z, out float gx, out float gy, out float gz)
        {
            // Model (x, y, z) maps to GL (x, z, −y), a rotation about x, so handedness is kept
            // while z-up model data becomes y-up.
            gx = (float)x;
            gy = (float)z;
            gz = (float)(-y);
        }

        /// <summary>
        /// Compiles the footing block and column stub into a display list as translucent faces plus
        /// darker wire edges. It also sets the fit centre and _fitRadius, so it must run before
        /// FitCameraIfNeeded. Dimensions are clamped to minimums (footing 0.2 m, thickness 0.15 m,
        /// column 0.1 m) so a zero or missing input still yields visible boxes.
        /// </summary>
        private void BuildConcrete()
        {
            double a = Math.Max(0.2, _form.GlFootingLength);
            double b = Math.Max(0.2, _form.GlFootingWidth);
            double t = Math.Max(0.15, _form.GlFootingThickness);
            double hc = Math.Max(0.1, _form.GlColumnDepth);
            double bc = Math.Max(0.1, _form.GlColumnWidth);
            double ex = _form.GlExtensionLeft;
            double ey = _form.GlExtensionTop;

            double hx = a * 0.5;
            double hy = b * 0.5;
            // The drawn column stub is 2.5 times the footing thickness tall, with a minimum of 1
            // m.
            double colTopM = Math.Max(1.0, t * 2.5);

            _cx = 0f;
            _cy = (float)(t * 0.5);
            _cz = 0f;
            // Before the first fit, the target follows the new centre; after fitting, it is left
            // where the user put it.
            if (!_cameraFitted)
            {
                _tx = _cx;
                _ty = _cy;
                _tz = _cz;
            }

            // Example: a = 2, b = 1.5, t = 0.5 gives a column of 1.25, radY 1.75 and _fitRadius =
            // 0.5·√(4 + 3.06 + 2.25) ≈ 1.53.
            float radX = (float)a;
            float radY = (float)(t + colTopM);
            float radZ = (float)b;
            _fitRadius = (float)(0.5 * Math.Sqrt(radX * radX + radY * radY + radZ * radZ));
            if (_fitRadius < 1f) _fitRadius = 1f;

            // Column centre in model coordinates, taking the extensions as distances from the
            // footing's left and top edges to the column faces. With a = 2, ex = 0.6 and hc = 0.4:
            // cX = −1 + 0.6 + 0.2 = −0.2.
            double cX = -hx + ex + hc * 0.5;
            double cY = -hy + ey + bc * 0.5;

            // The list stores blend and colour state along with the geometry, so calling it
            // changes those states in whichever render branch uses it.
            _concreteList = Gl.glGenLists(1);
            Gl.glNewList(_concreteList, Gl.GL_COMPILE);

            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Gl.glColor4f(0.55f, 0.62f, 0.72f, 0.32f);
            // The footing spans model z from 0 to t and the column sits on top, from t to t plus
            // the column height.
            DrawBox(-hx, hx, -hy, hy, 0, t);
            Gl.glColor4f(0.62f, 0.58f, 0.52f, 0.45f);
            DrawBox(cX - hc * 0.5, cX + hc * 0.5, cY - bc * 0.5, cY + bc * 0.5, t, t + colTopM);

            Gl.glDisable(Gl.GL_BLEND);

            Gl.glColor4f(0.25f, 0.32f, 0.42f, 0.95f);
            Gl.glLineWidth(1.3f);
            DrawBoxWire(-hx, hx, -hy, hy, 0, t);
            Gl.glColor4f(0.35f, 0.32f, 0.28f, 0.95f);
            DrawBoxWire(cX - hc * 0.5, cX + hc * 0.5, cY - bc * 0.5, cY + bc * 0.5, t, t + colTopM);
            Gl.glLineWidth(1f);

            Gl.glEndList();
        }

        /// <summary>
        /// Builds every bar tube from the form's settings. It lays out the bottom mesh (uniform, or
        /// banded in code-cage mode), the optional top mesh, edge bent-ups and chairs, then the
        /// column starters, longitudinal bars and ties found through the column's aamood. Diameters
        /// are given in mm and clamped to at least 6 mm before conversion to metres.
        /// </summary>
        private void BuildBars()
        {
            double a = Math.Max(0.2, _form.GlFootingLength);
            double b = Math.Max(0.2, _form.GlFootingWidth);
            double t = Math.Max(0.15, _form.GlFootingThickness);
            double lC = Math.Max(0.1, _form.GlColumnDepth);
            double bC = Math.Max(0.1, _form.GlColumnWidth);
            double ex = _form.GlExtensionLeft;
            double ey = _form.GlExtensionTop;

            int n1 = Math.Max(0, _form.GlBarCountDir1);
            int n2 = Math.Max(0, _form.GlBarCountDir2);
            double d1 = Math.Max(6, _form.GlBarDiamDir1Mm) / 1000.0;
            double d2 = Math.Max(6, _form.GlBarDiamDir2Mm) / 1000.0;
            bool showCol = _form.GlShowColumnRebar;
            bool code = _form.GlCodeCageMode;
            bool topMesh = _form.GlShowTopMesh;
            bool cutoff = _form.GlBarCutoff;
            int t1 = Math.Max(0, _form.GlBarCountTop1);
            int t2 = Math.Max(0, _form.GlBarCountTop2);
            double dt1 = Math.Max(6, _form.GlBarDiamTop1Mm) / 1000.0;
            double dt2 = Math.Max(6, _form.GlBarDiamTop2Mm) / 1000.0;

            double hx = a * 0.5;
            double hy = b * 0.5;
            double legQ = CoverM;
            if (legQ > t * 0.35) legQ = Math.Max(ColumnFaceCoverM, t * 0.15);
            // Bar lengths stop at cover on both ends and leave room for the crossing layer's
            // diameter. With a = 2, legQ = 0.05 and d2 = 0.012: 2 − 0.1 − 0.012 = 1.888 m.
            double lenD1 = Math.Max(0.1, a - 2.0 * legQ - d2);
            double lenD2 = Math.Max(0.1, b - 2.0 * legQ - d1);
            // The first layer lies at cover plus half its diameter, and the second rests on it:
            // with d1 = d2 = 0.012, z is 0.056 and 0.068.
            double zDir1 = legQ + d1 * 0.5;
            double zDir2 = legQ + d1 + d2 * 0.5;
            if (zDir2 > t - legQ) zDir2 = Math.Max(zDir1 + d2, t - legQ);

            // The top mesh mirrors the bottom one downward from the top face. If its lower layer
            // would clash with the bottom mesh, it is moved just under the upper top layer.
            double zBotTop1 = t - legQ - dt1 * 0.5;
            double zBotTop2 = t - legQ - dt1 - dt2 * 0.5;
            if (zBotTop2 < zDir2 + dt2) zBotTop2 = Math.Min(zBotTop1 - dt2, t - legQ);
            // A top mesh is drawn only when there is at least 20 mm of clear height above the
            // bottom mesh and both top counts are positive. zTop is the height the bent-up edge
            // legs rise to.
            bool topFits = topMesh && zBotTop1 > zDir2 + 0.02;
            bool topActive = topFits && t1 > 0 && t2 > 0;
            double zTop = topFits ? zBotTop1 : Math.Max(zDir2 + CoverM, t - legQ);

            double cX = -hx + ex + lC * 0.5;
            double cY = -hy + ey + bC * 0.5;

            // Code-cage mode may concentrate the short-direction bars under the column. Otherwise
            // both layers are spaced evenly across the full net width.
            if (code)
                AddMatWithCentralBand(n1, n2, a, b, lenD1, lenD2, zDir1, zDir2, d1, d2, cX, cY, lC, bC);
            else
            {
                AddMatDir1(n1, lenD1, lenD2, zDir1, d1);
                AddMatDir2(n2, lenD1, lenD2, zDir2, d2);
            }

            if (topActive)
            {
                float[] gold = { 0.55f, 0.35f, 0.75f };
                AddMatDir1Colored(t1, lenD1, lenD2, zBotTop1, dt1, gold);
                AddMatDir2Colored(t2, lenD1, lenD2, zBotTop2, dt2, gold);
            }

            if (cutoff) AddEdgeBentUps(n1, n2, lenD1, lenD2, zDir1, zDir2, zTop, d1, d2);

            if (code) AddEdgeChairs(lenD1, lenD2, zDir1, zDir2, ChairDiamM);

            // Fallback diameter for column bars that carry no diameter of their own, at least 12
            // mm.
            double dia = Math.Max(d1, d2);
            if (dia < 0.012) dia = 0.012;

            AamoodElements am;
            int spanIdx;
            int columnFrame;
            double columnFrameH;
            // frameH may already be filled when this returns false, so the real column height is
            // used even when no aamood was found.
            bool haveAamood = TryResolveColumnAamood(out am, out spanIdx, out columnFrame, out columnFrameH);
            // A frame height of 0.3 m or less counts as missing, and the display height falls back
            // to the stub height. The top is capped 3.5 m above the footing top.
            double zTop_top = (columnFrameH > 0.3) ? columnFrameH : Math.Max(1.0, t * 2.5);
            double zTop_col = t + zTop_top;
            if (zTop_col > (t + 3.5)) zTop_col = t + 3.5;

            List<double[]> aamoodPts = new List<double[]>();
            if (haveAamood && (code || showCol))
                CollectAamoodBarPoints(am, spanIdx, cX, cY, lC, bC, aamoodPts);
            // Without aamood bar points no starters, column bars or ties are drawn; ties are only
            // reached after this check.
            if (aamoodPts.Count == 0) return;

            if (code || showCol)
                AddStartersOnly(aamoodPts, cX, cY, zDir1, t, dia, true);

            if (showCol)
            {
                AddColumnLongsOnly(aamoodPts, t, zTop_col, dia);
                AddAamoodTies(am, spanIdx, cX, cY, lC, bC, t, zTop_col);
            }
        }

        /// <summary>Collect aamood rebar points as horizontal points.</summary>
        private void CollectAamoodBarPoints(AamoodElements am, int spanIdx,
            double colCx, double colCy, double lC, double bC, List<double[]> pts)
        {
            // Spans and bars are 1-based. Each kept point is {x, y, diameter in metres}, with
            // BarYR added to the column centre's x and BarXR to its y. Points farther than
            // 0.75·max(lC, bC) + 0.05 from the centre in either axis are dropped, as are bars
            // whose diameter, after falling back to the span diameter, is still under 6 mm. A
            // failure on one bar skips only that bar.
            if (am == null || spanIdx < 1) return;
            int n = 0;
            try { n = am.BarsNumber[spanIdx]; } catch { return; }
            double marginM = Math.Max(lC, bC) * 0.75 + CoverM;
            for (int b = 1; b <= n; b++)
            {
                try
                {
                    double pyM = SectionToMetres(am.BarXR[spanIdx, b]);
                    double pzM = SectionToMetres(am.BarYR[spanIdx, b]);
                    if (Math.Abs(pyM) > marginM || Math.Abs(pzM) > marginM) continue;
                    int d = am.BarDiR[spanIdx, b];
                    if (d < 6) d = am.BarsDiameter[spanIdx];
                    if (d < 6) continue;
                    pts.Add(new double[] { colCx + pzM, colCy + pyM, d / 1000.0 });
                }
                catch { }
            }
        }

        /// <summary>
        /// Each starter rises from the bottom-mesh level to 40 diameters (at least 0.4 m) above the
        /// footing top. With withHooks, it gets a horizontal foot of 12 diameters (at least 0.1 m)
        /// pointing away from the column centre. For 16 mm bars that is 0.64 m above the top and a
        /// 0.192 m hook. A bar exactly at the centre has no direction, so it gets no hook.
        /// </summary>
        private void AddStartersOnly(List<double[]> pts, double colCx, double colCy,
            double zBot, double HF, double defaultDd, bool withHooks)
        {
            float[] starter = { 0.72f, 0.42f, 0.18f };
            for (int i = 0; i < pts.Count; i++)
            {
                double px = pts[i][0], py = pts[i][1];
                double dd = (pts[i].Length > 2 && pts[i][2] > 0.0001) ? pts[i][2] : defaultDd;
                double starterH = Math.Max(0.4, 40.0 * dd);
                AddSeg(px, py, zBot, px, py, HF + starterH, dd, BarGL.Kind.Longitudinal, starter);

                if (!withHooks) continue;
                double hook = Math.Max(0.1, 12.0 * dd);
                double rx = px - colCx, ry = py - colCy;
                double rlen = Math.Sqrt(rx * rx + ry * ry);
                if (rlen < 1e-6) continue;
                rx /= rlen; ry /= rlen;
                AddSeg(px, py, zBot, px + rx * hook, py + ry * hook, zBot, dd, BarGL.Kind.Longitudinal, starter);
            }
        }

        /// <summary>
        /// Each column bar runs from the footing top to the column top; nothing is drawn when the
        /// column is 20 mm tall or less.
        /// </summary>
        private void AddColumnLongsOnly(List<double[]> pts, double HF, double zColTop, double defaultDd)
        {
            if (zColTop <= HF + 0.02) return;
            float[] aamoodLong = { 0.18f, 0.55f, 0.72f };
            for (int i = 0; i < pts.Count; i++)
            {
                double px = pts[i][0], py = pts[i][1];
                double dd = (pts[i].Length > 2 && pts[i][2] > 0.0001) ? pts[i][2] : defaultDd;
                AddSeg(px, py, HF, px, py, zColTop, dd, BarGL.Kind.Longitudinal, aamoodLong);
            }
        }

        /// <summary>
        /// A value larger than 2.5 in magnitude is read as millimetres, anything else as metres:
        /// 150 becomes 0.15 while 0.2 stays 0.2.
        /// </summary>
        private static double SectionToMetres(double v)
        {
            if (Math.Abs(v) > 2.5) return v / 1000.0;
            return v;
        }

        /// <summary>
        /// For plans with a long/short ratio of 1.5 or less, or when both counts are under 3, both
        /// layers stay uniform. Otherwise the layer whose bars span the short direction is banded
        /// around the column and the other stays uniform. Example: LF = 3 and BF = 1.5 give ratio 2
        /// and bandFrac 2/3.
        /// </summary>
        private void AddMatWithCentralBand(int N1, int N2, double LF, double BF,
            double LFnet, double BFnet, double z1, double z2, double D1, double D2,
            double colCx, double colCy, double lC, double bC)
        {
            double longSide = Math.Max(LF, BF);
            double shortSide = Math.Min(LF, BF);
            double ratio = shortSide > 1e-6 ? longSide / shortSide : 1.0;

            if (ratio <= 1.5 || (N1 < 3 && N2 < 3))
            {
                // Square / near-square → uniform matrix.
                AddMatDir1(N1, LFnet, BFnet, z1, D1);
                AddMatDir2(N2, LFnet, BFnet, z2, D2);
                return;
            }

            // Tay Zui: band = closest 2B/(L+B) fraction of the short-direction bars,
            // width B around the column along the LONG axis; the rest are distributed evenly outside.
            double bandFrac = 2.0 / (ratio + 1.0);
            // When LF ≥ BF the short side is along y, so the Dir2 bars (spanning y, spaced along
            // x) are the ones banded around colCx.
            bool shortIsB = LF >= BF;   // B = short (intermediate col axis y)

            if (shortIsB)
            {
                // Short axis along y → long-direction bars (Dir1) stay uniform.
                AddMatDir1(N1, LFnet, BFnet, z1, D1);
                // d2 (short-direction) bars: dense within x-band ±(shortSide/2) around colCx,
                // uniform outside along x.
                AddBandedDir2(N2, LFnet, BFnet, z2, D2, colCx, shortSide, bandFrac);
            }
            else
            {
                AddMatDir2(N2, LFnet, BFnet, z2, D2);
                AddBandedDir1(N1, LFnet, BFnet, z1, D1, colCy, shortSide, bandFrac);
            }
        }

        /// <summary>
        /// Dir1 bars: N1 bars along Dir1 with x fixed (D1) across the
        /// width range −BF/2..BF/2. About floor(N1*bandFrac) of them are dense in
        /// y ∈ [colCy − shortSide/2, colCy + shortSide/2]; the remaining bars
        /// allocated to the outside y-bands are distributed evenly there.
        /// </summary>
        private void AddBandedDir1(int N1, double LFnet, double BFnet, double z1, double D1,
            double colCy, double shortSide, double bandFrac)
        {
            if (N1 <= 0) return;
            // At least 2 and at most N1 bars go in the band; with Math.Round's to-even rounding,
            // N1 = 12 and bandFrac 2/3 give 8 in the band and 4 outside.
            int nBand = Math.Max(2, (int)Math.Round(N1 * bandFrac));
            if (nBand > N1) nBand = N1;
            int nOut = N1 - nBand;

            // The band is shortSide wide, centred on the column and clipped to the net width. If
            // the clipped band is 20 mm or narrower, all bars revert to a uniform layout.
            double bandHalf = Math.Min(shortSide * 0.5, BFnet * 0.5);
            double yMin = Math.Max(-BFnet * 0.5, colCy - bandHalf);
            double yMax = Math.Min(BFnet * 0.5, colCy + bandHalf);
            if (yMax <= yMin + 0.02)
            {
                AddMatDir1(N1, LFnet, BFnet, z1, D1);
                return;
            }

            for (int i = 0; i < nBand; i++)
            {
                double y = nBand == 1 ? 0.5 * (yMin + yMax) : yMin + i * (yMax - yMin) / (nBand - 1);
                AddSeg(-LFnet * 0.5, y, z1, +LFnet * 0.5, y, z1, D1, BarGL.Kind.Longitudinal, null);
            }
            // Outside bars split between the two outer y-bands, uniform within each band.
            PlaceOutsideBarsAlongB(nOut, LFnet, BFnet, yMin, yMax, z1, D1);
        }

        /// <summary>
        /// Outside bars split as evenly as possible, with the extra one going above the band: nOut
        /// = 5 gives 2 below and 3 above. Each side is filled by FillSlots.
        /// </summary>
        private void PlaceOutsideBarsAlongB(int nOut, double LFnet, double BFnet,
            double yBand0, double yBand1, double z1, double D1)
        {
            if (nOut <= 0) return;
            List<double> yslots = new List<double>();
            double y0 = -BFnet * 0.5, y1 = yBand0;      // below band
            double y2 = yBand1, y3 = BFnet * 0.5;      // above band
            int nLow = nOut / 2;
            int nHigh = nOut - nLow;
            FillSlots(yslots, nLow, y0, y1);
            FillSlots(yslots, nHigh, y2, y3);
            for (int i = 0; i < yslots.Count; i++)
                AddSeg(-LFnet * 0.5, yslots[i], z1, +LFnet * 0.5, yslots[i], z1, D1, BarGL.Kind.Longitudinal, null);
        }

        /// <summary>Short-axis bars (Dir2) dense around colCx along x.</summary>
        private void AddBandedDir2(int N2, double LFnet, double BFnet, double z2, double D2,
            double colCx, double shortSide, double bandFrac)
        {
            if (N2 <= 0) return;
            // Same band rule as AddBandedDir1, applied along x. With LFnet = 2.888, shortSide 1.5
            // and a column at the centre, 8 band bars span −0.75..0.75 about 0.214 apart, and the
            // 4 outside bars fill −1.444..−0.75 and 0.75..1.444.
            int nBand = Math.Max(2, (int)Math.Round(N2 * bandFrac));
            if (nBand > N2) nBand = N2;
            int nOut = N2 - nBand;

            double bandHalf = Math.Min(shortSide * 0.5, LFnet * 0.5);
            double xMin = Math.Max(-LFnet * 0.5, colCx - bandHalf);
            double xMax = Math.Min(LFnet * 0.5, colCx + bandHalf);
            if (xMax <= xMin + 0.02)
            {
                AddMatDir2(N2, LFnet, BFnet, z2, D2);
                return;
            }

            for (int i = 0; i < nBand; i++)
            {
                double x = nBand == 1 ? 0.5 * (xMin + xMax) : xMin + i * (xMax - xMin) / (nBand - 1);
                AddSeg(x, -BFnet * 0.5, z2, x, +BFnet * 0.5, z2, D2, BarGL.Kind.Stirrup, null);
            }
            // Outside bars split between the two outer x-bands.
            List<double> xslots = new List<double>();
            FillSlots(xslots, nOut / 2, -LFnet * 0.5, xMin);
            FillSlots(xslots, nOut - nOut / 2, xMax, LFnet * 0.5);
            for (int i = 0; i < xslots.Count; i++)
                AddSeg(xslots[i], -BFnet * 0.5, z2, xslots[i], +BFnet * 0.5, z2, D2, BarGL.Kind.Stirrup, null);
        }

        /// <summary>
        /// With n ≥ 2 the slots include both range ends; with n = 1 the single slot is the
        /// midpoint. A range under 20 mm or n ≤ 0 adds nothing, so those bars are not placed.
        /// </summary>
        private static void FillSlots(List<double> slots, int n, double a, double b)
        {
            if (n <= 0 || (b - a) < 0.02) return;
            for (int i = 0; i < n; i++)
                slots.Add(n == 1 ? 0.5 * (a + b) : a + i * (b - a) / (n - 1));
        }

        /// <summary>
        /// A null colour leaves the bar's base colour unset in AddSeg.
        /// </summary>
        private void AddMatDir1(int N1, double LFnet, double BFnet, double z1, double D1)
        {
            AddMatDir1Colored(N1, LFnet, BFnet, z1, D1, null);
        }

        private void AddMatDir2(int N2, double LFnet, double BFnet, double z2, double D2)
        {
            AddMatDir2Colored(N2, LFnet, BFnet, z2, D2, null);
        }

        /// <summary>
        /// N1 bars running along x across the net length, spaced evenly across y from edge to edge
        /// of the net width; a single bar lies on y = 0.
        /// </summary>
        private void AddMatDir1Colored(int N1, double LFnet, double BFnet, double z1, double D1, float[] rgb)
        {
            if (N1 <= 0) return;
            for (int i = 1; i <= N1; i++)
            {
                double y = N1 == 1 ? 0.0 : (-BFnet * 0.5 + (i - 1) * (BFnet / (N1 - 1)));
                AddSeg(-LFnet * 0.5, y, z1, +LFnet * 0.5, y, z1, D1, BarGL.Kind.Longitudinal, rgb);
            }
        }

        /// <summary>
        /// N2 bars running along y, spaced evenly along x. They are added with the Stirrup kind,
        /// while Dir1 bars use Longitudinal.
        /// </summary>
        private void AddMatDir2Colored(int N2, double LFnet, double BFnet, double z2, double D2, float[] rgb)
        {
            if (N2 <= 0) return;
            for (int i = 1; i <= N2; i++)
            {
                double x = N2 == 1 ? 0.0 : (-LFnet * 0.5 + (i - 1) * (LFnet / (N2 - 1)));
                AddSeg(x, -BFnet * 0.5, z2, x, +BFnet * 0.5, z2, D2, BarGL.Kind.Stirrup, rgb);
            }
        }

        /// <summary>
        /// At both ends of every bottom bar, adds a vertical leg up to zTop and a horizontal hook
        /// back inward. The hook is 12 times the larger diameter, at least 0.12 m. Nothing is added
        /// unless zTop is more than 0.04 above the first layer.
        /// </summary>
        private void AddEdgeBentUps(int N1, int N2, double LFnet, double BFnet,
            double zBot1, double zBot2, double zTop, double D1, double D2)
        {
            if (zTop <= zBot1 + ColumnFaceCoverM) return;
            float[] edgeBar = { 0.78f, 0.48f, 0.16f };
            double hookLen = Math.Max(0.12, Math.Max(12.0 * D1, 12.0 * D2));
            double xL = -LFnet * 0.5, xR = LFnet * 0.5;
            double yF = -BFnet * 0.5, yB = BFnet * 0.5;

            for (int i = 1; i <= N1; i++)
            {
                double y = N1 == 1 ? 0.0 : (yF + (i - 1) * (BFnet / Math.Max(1, N1 - 1)));
                // The inward direction flips at each end: +x at the left end, −x at the right, and
                // likewise ±y for the Dir2 ends.
                AddBentUpEnd(xL, y, zBot1, zTop, +1, 0, hookLen, D1, edgeBar);
                AddBentUpEnd(xR, y, zBot1, zTop, -1, 0, hookLen, D1, edgeBar);
            }
            for (int j = 1; j <= N2; j++)
            {
                double x = N2 == 1 ? 0.0 : (xL + (j - 1) * (LFnet / Math.Max(1, N2 - 1)));
                AddBentUpEnd(x, yF, zBot2, zTop, 0, +1, hookLen, D2, edgeBar);
                AddBentUpEnd(x, yB, zBot2, zTop, 0, -1, hookLen, D2, edgeBar);
            }
        }

        /// <summary>
        /// The hook is turned along (inX, inY) at the top of the leg; a hook shorter than 0.05 is
        /// left off.
        /// </summary>
        private void AddBentUpEnd(double x, double y, double zBot, double zTop,
            double inX, double inY, double hook, double diam, float[] rgb)
        {
            AddSeg(x, y, zBot, x, y, zTop, diam, BarGL.Kind.Longitudinal, rgb);
            if (hook < CoverM) return;
            AddSeg(x, y, zTop, x + inX * hook, y + inY * hook, zTop, diam, BarGL.Kind.Longitudinal, rgb);
        }

        /// <summary>
        /// Locate the column aamood end bars via the ETABS column instance.
        /// Outputs the aamood + span; returns false when none found.
        /// (The column height and every aamood rebar point come straight from ETABS.)
        /// </summary>
        private bool TryResolveColumnAamood(out AamoodElements am, out int spanIdx,
            out int columnFrame, out double frameH)
        {
            // Out values are reset first, and each failure returns false, leaving earlier values
            // such as columnFrame and frameH in place. The chain runs: selected footing (1-based)
            // → its joint → the column frame at that joint → the frame's end-joint heights → the
            // aamood. The aamood is looked up by name unless the name is empty or equals the
            // literal checked below. Otherwise it is the first aamood with a span listing the
            // frame. Any exception yields false.
            am = null;
            spanIdx = 0;
            columnFrame = 0;
            frameH = 0d;
            try
            {
                int ifo = _form.GlSelectedFootingIndex;
                if (ifo < 1 || forFootingDesigner.JointInFooting == null) return false;
                if (ifo > forFootingDesigner.FootingNumber || ifo >= forFootingDesigner.JointInFooting.Length) return false;
                int lEnd = forFootingDesigner.JointInFooting[ifo];
                if (lEnd < 1) return false;
                columnFrame = forFootingDesigner.FindColumnFrame(lEnd);
                if (columnFrame < 1) return false;
                int ji = StructuralModelAnalysisBridge.GetFrameFirstJoint(columnFrame);
                int jj = StructuralModelAnalysisBridge.GetFrameSecondJoint(columnFrame);
                if (ji > 0 && jj > 0) frameH = Math.Abs(StructuralModelAnalysisBridge.GetZ(ji) - StructuralModelAnalysisBridge.GetZ(jj));

                MainForm mf = MainForm.TryGetMainForm();
                if (mf == null || mf.AamoodElement == null) return false;

                int aam = 0;
                string aamNames = StructuralModelAnalysisBridge.GetFrameInAamood(columnFrame);
                if (!string.IsNullOrEmpty(aamNames) && aamNames != "JAEZ")
                    aam = GlPreviewScope.FindAamoodByName(mf, aamNames);
                if (aam < 1)
                {
                    for (int k = 1; k <= Aamood.Number; k++)
                    {
                        AamoodElements t = mf.AamoodElement[k];
                        if (t == null || t.SpanNumber < 1) continue;
                        int s = FindAamoodSpanIndexForFrame(t, columnFrame);
                        if (s < 1) continue;
                        aam = k; break;
                    }
                }
                if (aam < 1) return false;
                am = mf.AamoodElement[aam];
                if (am == null) return false;
                spanIdx = FindAamoodSpanIndexForFrame(am, columnFrame);
                // When the chosen aamood lists no span for this frame, span 1 is used.
                if (spanIdx < 1) spanIdx = 1;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns the first 1-based span whose beam list contains the frame, or 0 when none does
        /// or the arrays are missing.
        /// </summary>
        private static int FindAamoodSpanIndexForFrame(AamoodElements am, int columnFrame)
        {
            if (am == null || columnFrame < 1 || am.SpanNumber < 1) return 0;
            if (am.SpanBeams == null || am.SpanBeamsNumber == null) return 0;
            for (int b = 1; b <= am.SpanNumber; b++)
            {
                int n = am.SpanBeamsNumber[b];
                for (int i = 1; i <= n; i++)
                {
                    if (am.SpanBeams[b, i] == columnFrame) return b;
                }
            }
            return 0;
        }

        /// <summary>
        /// Draw the column confining ties (the COLUMN aamood asawer) as QUADRILATERAL
        /// rings over the column height. Ring corners come from AsawerX/Y; if the saved
        /// model holds no usable ties, synthesize the standard rectangular core
        /// perimeter ties so the preview always reflects the real column confinement.
        /// </summary>
        private void AddAamoodTies(AamoodElements am, int spanIdx,
            double colCx, double colCy, double lC, double bC, double zFrom, double zTo)
        {
            // Tie diameter falls back to 8 mm and pitch to 0.15 m. A stored pitch above 2.5 is
            // converted from mm, and it is used only when it lies strictly between 0.04 and 0.6 m.
            int diam = 8;
            double pitch = 0.15;
            try
            {
                diam = am.AsawerDiameter[spanIdx];
                if (diam < 6) diam = 8;
                double sp = am.AsawerSBottom[spanIdx];
                if (sp > 2.5) sp = SectionToMetres(sp);   // mm→m if stored in mm
                if (sp > ColumnFaceCoverM && sp < 0.6) pitch = sp;
            }
            catch { }
            double dia = diam / 1000.0;
            float[] tie = { 0.52f, 0.34f, 0.28f };

            // Ring count is ceil(height/pitch), between 2 and 24, and the loop also stops past zTo
            // + 0.01. A 1.25 m column at 0.15 m pitch gives nz 9, but only rings 0..8 (z up to
            // 1.2) are drawn.
            int nz = Math.Max(2, (int)Math.Ceiling((zTo - zFrom) / pitch));
            if (nz > 24) nz = 24;
            bool any = false;
            for (int i = 0; i <= nz; i++)
            {
                double z = zFrom + i * pitch;
                if (z > zTo + 0.01) break;
                try
                {
                    // The same four corners at index [spanIdx, 0, 1..4] are used for every ring;
                    // AsawerY offsets x from colCx and AsawerX offsets y from colCy.
                    double y1 = colCx + SectionToMetres(am.AsawerY[spanIdx, 0, 1]);
                    double z1 = colCy + SectionToMetres(am.AsawerX[spanIdx, 0, 1]);
                    double y2 = colCx + SectionToMetres(am.AsawerY[spanIdx, 0, 2]);
                    double z2 = colCy + SectionToMetres(am.AsawerX[spanIdx, 0, 2]);
                    double y3 = colCx + SectionToMetres(am.AsawerY[spanIdx, 0, 3]);
                    double z3 = colCy + SectionToMetres(am.AsawerX[spanIdx, 0, 3]);
                    double y4 = colCx + SectionToMetres(am.AsawerY[spanIdx, 0, 4]);
                    double z4 = colCy + SectionToMetres(am.AsawerX[spanIdx, 0, 4]);
                    double marg = Math.Max(lC, bC) + 0.1;
                    // A first corner more than max(lC, bC) + 0.1 from the centre ends the loop;
                    // when no ring was drawn by then, the synthetic ties below take over.
                    if (Math.Abs(y1 - colCx) > marg || Math.Abs(z1 - colCy) > marg) break;
                    // 12, 23, 34, 41
                    AddSeg(y1, z1, z, y2, z2, z, dia, BarGL.Kind.Stirrup, tie);
                    AddSeg(y2, z2, z, y3, z3, z, dia, BarGL.Kind.Stirrup, tie);
                    AddSeg(y3, z3, z, y4, z4, z, dia, BarGL.Kind.Stirrup, tie);
                    AddSeg(y4, z4, z, y1, z1, z, dia, BarGL.Kind.Stirrup, tie);
                    any = true;
                }
                catch { break; }
            }
            if (!any) AddSyntheticColumnTies(colCx, colCy, lC, bC, zFrom, zTo, dia);
        }

        /// <summary>
        /// Synthesize rectangular quad ties at the column core perimeter when the model's
        /// column confinement bars are empty/missing (aamood not yet generated/saved).
        /// </summary>
        private void AddSyntheticColumnTies(double colCx, double colCy,
            double lC, double bC, double zFrom, double zTo, double diam)
        {
            // The rectangle is inset 0.04 from each column face, keeping at least 0.02 per
            // half-side, and rings are 0.15 m apart with up to 41 levels.
            double hy = Math.Max(0.02, lC * 0.5 - ColumnFaceCoverM);
            double hz = Math.Max(0.02, bC * 0.5 - ColumnFaceCoverM);
            float[] tie = { 0.52f, 0.34f, 0.28f };
            double pitch = 0.15;
            int n = Math.Max(2, (int)Math.Ceiling((zTo - zFrom) / pitch));
            if (n > 40) n = 40;
            for (int i = 0; i <= n; i++)
            {
                double z = zFrom + i * pitch;
                if (z > zTo + 0.01) break;
                double a1 = colCx - hy, b1 = colCx + hy, c1 = colCy - hz, c2 = colCy + hz;
                AddSeg(a1, c1, z, b1, c1, z, diam, BarGL.Kind.Stirrup, tie);
                AddSeg(b1, c1, z, b1, c2, z, diam, BarGL.Kind.Stirrup, tie);
                AddSeg(b1, c2, z, a1, c2, z, diam, BarGL.Kind.Stirrup, tie);
                AddSeg(a1, c2, z, a1, c1, z, diam, BarGL.Kind.Stirrup, tie);
            }
        }

        /// <summary>Vertical chairs between the two bottom layers at the corners and edge midpoints.</summary>
        private void AddEdgeChairs(double LFnet, double BFnet, double z1, double z2, double diam)
        {
            // Posts run from the first-layer level to the second-layer level at the four net-mesh
            // corners and at the midpoints of the four edges.
            if (z2 <= z1 + 0.002) return;   // top == bottom layer (1-way) → no distinct chair position
            double xL = -LFnet * 0.5, xR = LFnet * 0.5;
            double yF = -BFnet * 0.5, yB = BFnet * 0.5;
            float[] chairRgb = { 0.45f, 0.38f, 0.32f };
            double[,] corners = {
                { xL, yF }, { xR, yF }, { xR, yB }, { xL, yB },         // 4 corners
                { 0.0, yF }, { 0.0, yB },                                // centerline short edges
                { xL, 0.0 }, { xR, 0.0 }                                 // centerline long edges
            };
            for (int i = 0; i < corners.GetLength(0); i++)
                AddSeg(corners[i, 0], corners[i, 1], z1, corners[i, 0], corners[i, 1], z2,
                    diam, BarGL.Kind.Stirrup, chairRgb);
        }

        /// <summary>Add a rebar: model coordinates → OpenGL coordinates at build time.</summary>
        private void AddSeg(double x1, double y1, double z1, double x2, double y2, double z2,
            double diamM, BarGL.Kind kind, float[] rgb)
        {
            // Endpoints are converted to GL coordinates here, so every bar in _bars is already in
            // the same space as the concrete list. A bar that BarGL rejects (null or non-positive
            // radius) is dropped before Create. The colour is set before Create.
            float gx1, gy1, gz1, gx2, gy2, gz2;
            ToGl(x1, y1, z1, out gx1, out gy1, out gz1);
            ToGl(x2, y2, z2, out gx2, out gy2, out gz2);
            BarGL bar = BarGL.FromEndpoints(gx1, gy1, gz1, gx2, gy2, gz2, diamM, kind);
            if (bar == null || bar.Radius <= 0f) return;
            if (rgb != null && rgb.Length >= 3) bar.SetBaseColor(rgb[0], rgb[1], rgb[2]);
            bar.Create();
            _bars.Add(bar);
        }

        /// <summary>
        /// Emits the six faces as separate GL_QUADS batches. GL_CULL_FACE is enabled during
        /// rendering, so each quad's vertex order decides the side it is visible from.
        /// </summary>
        private static void DrawBox(double x0, double x1, double y0, double y1, double z0, double z1)
        {
            float ax, ay, az;
            ToGl(x0, y0, z0, out ax, out ay, out az);
            float bx, by, bzz;
            ToGl(x1, y0, z0, out bx, out by, out bzz);
            float cx, cy, cz;
            ToGl(x1, y1, z0, out cx, out cy, out cz);
            float dx, dy, dz;
            ToGl(x0, y1, z0, out dx, out dy, out dz);
            Quad(ax, ay, az, bx, by, bzz, cx, cy, cz, dx, dy, dz);

            ToGl(x0, y0, z1, out ax, out ay, out az);
            ToGl(x1, y0, z1, out bx, out by, out bzz);
            ToGl(x1, y1, z1, out cx, out cy, out cz);
            ToGl(x0, y1, z1, out dx, out dy, out dz);
            Quad(ax, ay, az, bx, by, bzz, cx, cy, cz, dx, dy, dz);

            ToGl(x0, y0, z0, out ax, out ay, out az);
            ToGl(x1, y0, z0, out bx, out by, out bzz);
            ToGl(x1, y0, z1, out cx, out cy, out cz);
            ToGl(x0, y0, z1, out dx, out dy, out dz);
            Quad(ax, ay, az, bx, by, bzz, cx, cy, cz, dx, dy, dz);

            ToGl(x0, y1, z0, out ax, out ay, out az);
            ToGl(x1, y1, z0, out bx, out by, out bzz);
            ToGl(x1, y1, z1, out cx, out cy, out cz);
            ToGl(x0, y1, z1, out dx, out dy, out dz);
            Quad(ax, ay, az, bx, by, bzz, cx, cy, cz, dx, dy, dz);

            ToGl(x0, y0, z0, out ax, out ay, out az);
            ToGl(x0, y1, z0, out bx, out by, out bzz);
            ToGl(x0, y1, z1, out cx, out cy, out cz);
            ToGl(x0, y0, z1, out dx, out dy, out dz);
            Quad(ax, ay, az, bx, by, bzz, cx, cy, cz, dx, dy, dz);

            ToGl(x1, y0, z0, out ax, out ay, out az);
            ToGl(x1, y1, z0, out bx, out by, out bzz);
            ToGl(x1, y1, z1, out cx, out cy, out cz);
            ToGl(x1, y0, z1, out dx, out dy, out dz);
            Quad(ax, ay, az, bx, by, bzz, cx, cy, cz, dx, dy, dz);
        }

        /// <summary>
        /// The 2×2 loop emits three edges per pass, along x, y and z, giving all 12 box edges as
        /// one GL_LINES batch.
        /// </summary>
        private static void DrawBoxWire(double x0, double x1, double y0, double y1, double z0, double z1)
        {
            float[] xs = { (float)x0, (float)x1 };
            float[] ys = { (float)y0, (float)y1 };
            float[] zs = { (float)z0, (float)z1 };
            Gl.glBegin(Gl.GL_LINES);
            for (int iy = 0; iy < 2; iy++)
            {
                for (int iz = 0; iz < 2; iz++)
                {
                    float ax, ay, az, bx, by, bzz;
                    ToGl(xs[0], ys[iy], zs[iz], out ax, out ay, out az);
                    ToGl(xs[1], ys[iy], zs[iz], out bx, out by, out bzz);
                    Gl.glVertex3f(ax, ay, az);
                    Gl.glVertex3f(bx, by, bzz);

                    ToGl(xs[iy], ys[0], zs[iz], out ax, out ay, out az);
                    ToGl(xs[iy], ys[1], zs[iz], out bx, out by, out bzz);
                    Gl.glVertex3f(ax, ay, az);
                    Gl.glVertex3f(bx, by, bzz);

                    ToGl(xs[iy], ys[iz], zs[0], out ax, out ay, out az);
                    ToGl(xs[iy], ys[iz], zs[1], out bx, out by, out bzz);
                    Gl.glVertex3f(ax, ay, az);
                    Gl.glVertex3f(bx, by, bzz);
                }
            }
            Gl.glEnd();
        }

        private static void Quad(float ax, float ay, float az, float bx, float by, float bzz,
            float cx, float cy, float cz, float dx, float dy, float dz)
        {
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glVertex3f(ax, ay, az);
            Gl.glVertex3f(bx, by, bzz);
            Gl.glVertex3f(cx, cy, cz);
            Gl.glVertex3f(dx, dy, dz);
            Gl.glEnd();
        }

        #endregion

        /// <summary>
        /// Frees each bar's GL list, ignoring individual failures, then empties the list. The
        /// caller must have the context bound.
        /// </summary>
        private void DisposeBars()
        {
            for (int i = 0; i < _bars.Count; i++)
            {
                try { if (_bars[i] != null) _bars[i].DisposeList(); }
                catch { }
            }
            _bars.Clear();
        }

        /// <summary>
        /// Binds the context itself before deleting, and resets the id to 0 even when the delete
        /// fails.
        /// </summary>
        private void DisposeConcreteList()
        {
            if (_concreteList != 0)
            {
                try { if (BindGl()) Gl.glDeleteLists(_concreteList, 1); }
                catch { }
                _concreteList = 0;
            }
        }

        #region Events

        private void Host_Paint(object sender, PaintEventArgs e)
        {
            if (!IsReady) return;
            Render();
        }

        /// <summary>
        /// Resets the viewport to the new size, at least 2×2, and redraws at the current quality.
        /// </summary>
        private void Host_Resize(object sender, EventArgs e)
        {
            if (!IsReady) return;
            try
            {
                if (!BindGl()) return;
                int w = Math.Max(2, _host.ClientSize.Width);
                int h = Math.Max(2, _host.ClientSize.Height);
                Gl.glViewport(0, 0, w, h);
                Render();
            }
            catch { }
        }

        /// <summary>
        /// Focus is taken so the host receives wheel events. Middle+Shift orbits; middle or right
        /// alone pans. A left press only records the position, so moving with it changes nothing.
        /// </summary>
        private void Host_MouseDown(object sender, MouseEventArgs e)
        {
            try { if (!_host.Focused) _host.Focus(); } catch { }
            _dragging = true;
            _dragButton = e.Button;
            _lastMx = e.X;
            _lastMy = e.Y;
            if (e.Button == MouseButtons.Middle && (Control.ModifierKeys & Keys.Shift) != 0)
            {
                _orbitDrag = true;
                BeginCameraNav();
            }
            else if (e.Button == MouseButtons.Middle || e.Button == MouseButtons.Right)
            {
                _panDrag = true;
                BeginCameraNav();
            }
        }

        /// <summary>
        /// Position deltas are taken from the previous event, so each move applies only the motion
        /// since the last one, whether or not a frame was drawn.
        /// </summary>
        private void Host_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_dragging) return;
            int dx = e.X - _lastMx;
            int dy = e.Y - _lastMy;
            _lastMx = e.X;
            _lastMy = e.Y;

            if (_orbitDrag)
            {
                _yaw += dx * OrbitDegPerPixel;
                _pitch += dy * OrbitDegPerPixel;
                if (_pitch > 89f) _pitch = 89f;
                if (_pitch < -89f) _pitch = -89f;
                if (TryBeginNavRender()) Render();
            }
            else if (_panDrag)
            {
                // Pan axes are perpendicular to the view direction: n = (−sin yaw, 0, cos yaw) is
                // the horizontal screen axis and u = (−sin pitch·cos yaw, cos pitch, −sin
                // pitch·sin yaw) is the screen-up axis. At distance 6, each pixel moves the target
                // 0.0132.
                double radYaw = _yaw * Math.PI / 180.0;
                double radPitch = _pitch * Math.PI / 180.0;
                float cos = (float)Math.Cos(radPitch);
                float sin = (float)Math.Sin(radPitch);
                float cy = (float)Math.Cos(radYaw);
                float sy = (float)Math.Sin(radYaw);
                float nx = -sy, nz = cy;
                float ux = -sin * cy, uy = cos, uz = -sin * sy;
                float zoom = _distance * PanScale;
                _tx += nx * dx * zoom;
                _tz += nz * dx * zoom;
                _tx += ux * dy * zoom;
                _ty += uy * dy * zoom;
                _tz += uz * dy * zoom;
                if (TryBeginNavRender()) Render();
            }
        }

        /// <summary>
        /// Any button release ends every drag mode and, when navigation was active, draws the full
        /// frame at once.
        /// </summary>
        private void Host_MouseUp(object sender, MouseEventArgs e)
        {
            _dragging = false;
            _orbitDrag = false;
            _panDrag = false;
            EndCameraNav();
        }

        private void Host_MouseWheel(object sender, MouseEventArgs e)
        {
            if (!IsReady || e.Delta == 0) return;
            // Each wheel notch scales the distance by 0.88 (0.94 with Ctrl, for finer steps) and
            // its inverse for the other direction: 6 becomes 5.28 going in. The result is clamped
            // between max(0.4, 0.1·_fitRadius) and max(40, 12·_fitRadius).
            float zoomStep = (Control.ModifierKeys & Keys.Control) != 0 ? 0.94f : 0.88f;
            float step = e.Delta > 0 ? zoomStep : (1f / zoomStep);
            float minD = Math.Max(0.4f, _fitRadius * 0.1f);
            float maxD = Math.Max(40f, _fitRadius * 12f);
            _distance *= step;
            if (_distance < minD) _distance = minD;
            if (_distance > maxD) _distance = maxD;
            BeginCameraNav();
            if (TryBeginNavRender()) Render();
            // The wheel has no release event, so the full-quality frame comes from the settle
            // timer 400 ms after the last notch.
            ScheduleZoomSettle();
        }

        /// <summary>
        /// Unchecked subtraction keeps the gap correct across a TickCount wrap. A negative gap is
        /// allowed through, and so is the first call. Example: last frame at 1000 and now 1010
        /// gives 10 &lt; 15, so no frame is drawn.
        /// </summary>
        private bool TryBeginNavRender()
        {
            int now = Environment.TickCount;
            if (_lastNavRenderTick != 0 && unchecked(now - _lastNavRenderTick) >= 0 &&
                unchecked(now - _lastNavRenderTick) < NavRenderMinMs)
                return false;
            _lastNavRenderTick = now;
            return true;
        }

        /// <summary>
        /// Stopping the timer keeps a pending zoom settle from drawing a full frame in the middle
        /// of a new drag.
        /// </summary>
        private void BeginCameraNav()
        {
            _navActive = true;
            StopNavSettleTimer();
        }

        /// <summary>
        /// Always stops the timer, but draws the full frame only when navigation was active, so
        /// repeated calls do not repeat the render.
        /// </summary>
        private void EndCameraNav()
        {
            StopNavSettleTimer();
            if (!_navActive) return;
            _navActive = false;
            RenderCore(false);
        }

        /// <summary>
        /// The timer is created lazily and restarted on every call, so only a 400 ms pause after
        /// the last wheel step ends navigation.
        /// </summary>
        private void ScheduleZoomSettle()
        {
            if (_navSettleTimer == null)
            {
                _navSettleTimer = new System.Windows.Forms.Timer();
                _navSettleTimer.Tick += new EventHandler((s, e) => EndCameraNav());
            }
            _navSettleTimer.Stop();
            _navSettleTimer.Interval = ZoomSettleMs;
            _navSettleTimer.Start();
        }

        private void StopNavSettleTimer()
        {
            if (_navSettleTimer != null) _navSettleTimer.Stop();
        }

        #endregion

        /// <summary>
        /// Order: mark disposed, stop the timer, unhook events, release the window subclass, free
        /// GL objects while the context is still current, and only then dispose the context.
        /// Unhooking with new delegate instances works because delegates compare equal by target
        /// and method. A second call returns at once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            StopNavSettleTimer();
            try
            {
                _host.MouseDown -= new MouseEventHandler(Host_MouseDown);
                _host.MouseMove -= new MouseEventHandler(Host_MouseMove);
                _host.MouseUp -= new MouseEventHandler(Host_MouseUp);
                _host.MouseWheel -= new MouseEventHandler(Host_MouseWheel);
                _host.Resize -= new EventHandler(Host_Resize);
                _host.Paint -= new PaintEventHandler(Host_Paint);
            }
            catch { }

            try { if (_guard != null) _guard.Dispose(); }
            catch { }

            try
            {
                // BindGl is tried before _glReady is cleared at the end; if binding fails, the
                // bars and list are not freed here.
                if (BindGl())
                {
                    DisposeBars();
                    DisposeConcreteList();
                }
            }
            catch { }

            try { if (_glContext != null) _glContext.Dispose(); }
            catch { }
            _glContext = null;
            _glReady = false;
        }

        /// <summary>
        /// Subclasses the host's native window to act on paint-related messages before the control
        /// sees them. If the handle does not exist yet, it attaches when the handle is created.
        /// </summary>
        private sealed class GlSurfaceGuard : NativeWindow, IDisposable
        {
            private const int WM_PAINT = 0x000F;
            private const int WM_ERASEBKGND = 0x0014;

            private readonly Control _host;
            private readonly Action _redraw;

            public GlSurfaceGuard(Control host, Action redraw)
            {
                _host = host;
                _redraw = redraw;
                if (host.IsHandleCreated)
                    AssignHandle(host.Handle);
                else
                    host.HandleCreated += new EventHandler((_, __) => AssignHandle(host.Handle));
            }

            protected override void WndProc(ref Message m)
            {
                // Returning 1 tells Windows the background is already erased, so nothing is
                // painted over the GL surface between frames.
                if (m.Msg == WM_ERASEBKGND)
                {
                    m.Result = (IntPtr)1;
                    return;
                }
                // Redraws first, then passes the message on, so the normal paint handling still
                // validates the window.
                if (m.Msg == WM_PAINT && _redraw != null)
                    _redraw();
                base.WndProc(ref m);
            }

            /// <summary>
            /// Detaches from the host handle; failures are ignored, since this runs during the
            /// owner's Dispose.
            /// </summary>
            public void Dispose()
            {
                try { ReleaseHandle(); }
                catch { }
            }
        }
    }
}
