/*
 * Renders a multi-span reinforced-concrete beam in an OpenGL view on a WinForms control and turns
 * mouse input into camera moves, selection and vertex edits on the owning form. All geometry comes
 * from the form's 1-based arrays. Concrete, supports and axes are compiled into one display list,
 * while every rebar or stirrup segment becomes its own BarGL object, tagged so that picking can
 * map it back to a bar group, a detail bar or a stirrup. Optional column rebar above and below
 * each support is read from the structural model and the Aamood elements. Rebuild must run in a
 * fixed order: bind the context, free the old GL objects, build the concrete (this also sets the
 * scene centre and fit extents), build the bars, apply highlights, fit the camera, then render.
 * The camera fields (yaw, pitch, target, distance, elevation flag) are shared by drawing, picking,
 * grip dragging and zoom. Each picking path reapplies the same projection and camera before it
 * casts a ray, so hits line up with the last frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Tao.OpenGl;
using ShadowEngine.OpenGL;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// نمای سه‌بعدی تعاملی تیر طرح شده: بتن و میلگرد/خاموت عمودی در مختصات جهانی پروژه.
    /// </summary>
    public sealed class BeamDesignerGlView : IDisposable
    {
        /// <summary>
        /// Presents the back buffer after each frame. The device context is passed as the uint held
        /// in _hdc.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("GDI32.dll", EntryPoint = "SwapBuffers")]
        static extern bool SwapBuffers(uint hdc);

        /// <summary>
        /// Supplies every model array the view reads, and receives the selection, grip-edit and
        /// context-menu calls the view makes.
        /// </summary>
        private readonly BeamDesignerForm _form;
        /// <summary>
        /// WinForms control whose window the GL context is bound to. The view subscribes to its
        /// mouse, resize and paint events and unsubscribes in Dispose.
        /// </summary>
        private readonly Control _host;
        /// <summary>
        /// Subclasses the host window so background erasing is suppressed and a frame is drawn on
        /// every WM_PAINT.
        /// </summary>
        private readonly GlSurfaceGuard _guard;

        /// <summary>
        /// Device context of the GL context, narrowed through int to uint. It is zero when no
        /// context was created.
        /// </summary>
        private uint _hdc;
        private GlContextBinder _glContext;
        /// <summary>
        /// Set once in the constructor. When false, IsReady is false and every public entry point
        /// returns early.
        /// </summary>
        private bool _glReady;
        private bool _disposed;
        /// <summary>
        /// Re-entrancy flag: a RenderCore call that arrives while a frame is being drawn returns at
        /// once instead of nesting GL calls.
        /// </summary>
        private bool _painting;

        /// <summary>
        /// Name of the compiled concrete display list. Zero means no list exists, so both render
        /// paths skip glCallList.
        /// </summary>
        private int _concreteList;
        /// <summary>
        /// One entry per drawn segment. A positive PickTag is a bar group, a negative one is a
        /// negated stirrup index, and zero is not pickable (column rebar, and bars whose InGroup is
        /// not positive).
        /// </summary>
        private readonly List<BarGL> _bars = new List<BarGL>(256);

        /// <summary>
        /// Orbit angles in degrees. GetCameraAxes turns them into the forward, right and up
        /// vectors, and orbit dragging limits pitch to plus or minus 89.
        /// </summary>
        private float _yaw = 35f, _pitch = 25f;
        /// <summary>
        /// Look-at target in GL coordinates. Pan, zoom-to-cursor and fitting move it; the eye
        /// always sits _distance away along the forward vector.
        /// </summary>
        private float _tx, _ty, _tz;
        /// <summary>
        /// Eye-to-target distance. In perspective mode it places the eye; in elevation mode
        /// ApplyProjection also derives the orthographic half-height from it, so zoom works the
        /// same way in both.
        /// </summary>
        private float _distance = 8f;
        /// <summary>
        /// Half the diagonal of the scene bounding box from BuildConcrete, never below 1. The
        /// perspective fit uses 2.4 times this value.
        /// </summary>
        private float _fitRadius = 4f;
        private float _cx, _cy, _cz; // centre in historical CAD world (for camera target)

        /// <summary>
        /// False until the first fit. Rebuild refits while it is false, and ResetCamera clears it
        /// to force a full reset of orientation.
        /// </summary>
        private bool _cameraFitted;
        private bool _frontElevation;   // orthographic elevation view along planimetry X (Look East / West)
        private float _elevHalfLen = 2f; // half length along X in GL (for zoom-to-fit elevation)
        private float _elevHalfH = 1f;   // half height (Z + stacked columns) in GL

        /// <summary>
        /// True between a button press and its release for every button except the right one.
        /// Mouse-move handling uses it to tell dragging from hovering.
        /// </summary>
        private bool _dragging;
        private MouseButtons _dragButton;
        /// <summary>
        /// _lastMx/_lastMy hold the previous move position for per-event deltas; _downMx/_downMy
        /// hold the press point for the click-versus-drag thresholds.
        /// </summary>
        private int _lastMx, _lastMy;
        private int _downMx, _downMy;
        /// <summary>
        /// _leftMoved is set once a left drag passes 3 px from the press point. _rightMoved is only
        /// ever reset.
        /// </summary>
        private bool _leftMoved, _rightMoved;
        private bool _navActive;   // نمایش شتابدار در حین چرخش / جابجایی دوربین
        private bool _orbitDrag;   // Shift + Middle = چرخش
        private bool _panDrag;     // Middle = جابجایی (Pan)
        /// <summary>
        /// TickCount of the last throttled navigation frame. Zero is treated as "no frame yet".
        /// </summary>
        private int _lastNavRenderTick;
        /// <summary>
        /// TickCount of the last grip hover hit-test, used to limit hover checks to one every
        /// HoverGripMinMs.
        /// </summary>
        private int _lastHoverGripTick;

        // Selection / grips
        private int _selectedGroup;
        /// <summary>
        /// Rubber-band state. The rectangle is drawn and evaluated only once _selRectMoved is true,
        /// that is, after the left drag has passed 3 px.
        /// </summary>
        private bool _selRectActive;
        private bool _selRectMoved;
        /// <summary>
        /// Start and current corners in client pixels. The corner order matters: ending left of the
        /// start gives a crossing selection.
        /// </summary>
        private int _selRectX0, _selRectY0, _selRectX1, _selRectY1;
        /// <summary>
        /// Tag and UTC time of the last successful pick. A second pick of the same tag within
        /// GlDoubleClickMs counts as a double click.
        /// </summary>
        private int _lastPickTag;
        private DateTime _lastPickUtc = DateTime.MinValue;
        /// <summary>
        /// Double-click window in milliseconds for repeated picks of the same tag, measured by the
        /// view rather than by Windows.
        /// </summary>
        private const int GlDoubleClickMs = 400;

        /// <summary>
        /// Grip squares are drawn 2 × 5 = 10 px wide (sx−5 to sx+5) around each projected vertex.
        /// </summary>
        private const int GlGripHalfPx = 5;
        /// <summary>
        /// Largest cursor-to-grip distance in pixels that still hits. TryHitVertexGrip starts its
        /// search at 11 and then rejects anything above 10.
        /// </summary>
        private const int GlGripHitPx = 10;
        /// <summary>
        /// True while a left press that landed on a grip is held; mouse moves then edit the vertex
        /// instead of dragging a rectangle.
        /// </summary>
        private bool _gripDragging;
        private bool _gripDidMove;
        /// <summary>
        /// The grip captured at press time. Its stored GL position is the reference for every drag
        /// mapping until release.
        /// </summary>
        private GlVertexGrip _activeGrip;
        /// <summary>
        /// Reused buffer refilled by CollectVertexGrips on every full frame and on every grip
        /// hit-test.
        /// </summary>
        private readonly List<GlVertexGrip> _gripCache = new List<GlVertexGrip>(64);

        /// <remarks>
        /// Minimum ms between nav render passes while orbit/pan dragging.
        /// Keeps mouse-move handling off the redraw path.
        /// </remarks>
        private const int NavRenderMinMs = 15;

        /// <summary>Minimum ms between grip hover hit-tests while the mouse moves without dragging.</summary>
        private const int HoverGripMinMs = 40;

        /// <summary>Minimum ms between WM_MOUSEWHEEL GL redraws.</summary>
        private const int WheelMinMs = 16;
        /// <summary>
        /// TickCount of the last wheel step. A step within WheelMinMs of the previous one is
        /// flagged as throttled, which switches the zoom anchor to the cheaper plane intersection.
        /// </summary>
        private int _lastWheelTick;
        /// <summary>
        /// Application-wide wheel filter, installed by the constructor and removed in Dispose; null
        /// when installation failed.
        /// </summary>
        private WheelFilter _wheelFilter;

        /// <summary>
        /// Orbit sensitivity: a 100 px horizontal drag adds 28 degrees of yaw.
        /// </summary>
        private const float OrbitDegPerPixel = 0.28f;
        /// <summary>
        /// Pan sensitivity base. At distance 8 in a 900 px tall view, one pixel moves the target 8
        /// × 0.0018 × 1 = 0.0144 GL units.
        /// </summary>
        private const float PanScale = 0.0018f;

        /// <summary>
        /// Makes the host opaque, creates and binds a GL context at the current client size, then
        /// hooks input and paint events and installs the wheel filter. If the context fails, the
        /// view stays alive but IsReady is false.
        /// </summary>
        public BeamDesignerGlView(BeamDesignerForm form, Control host)
        {
            if (form == null) throw new ArgumentNullException("form");
            if (host == null) throw new ArgumentNullException("host");
            _form = form;
            _host = host;
            // Styles are changed before the context is created, so WinForms never paints a
            // background over the GL surface.
            TryMakeOpaqueGlSurface(_host);
            _host.BackColor = System.Drawing.Color.Black;

            // Sizes are clamped to at least 2 px so the context and viewport are never created
            // with a zero dimension while the host is still collapsed.
            int cw = Math.Max(2, _host.ClientSize.Width);
            int ch = Math.Max(2, _host.ClientSize.Height);
            _glContext = GlContextBinder.CreateForWindow(_host, cw, ch);
            // A null context leaves _hdc at zero and _glReady false, and BindGl then refuses every
            // later call.
            _hdc = (uint)(_glContext != null ? (int)_glContext.Hdc : 0);
            _glReady = _glContext != null && _glContext.IsReady;
            try
            {
                // BindGl also checks _glReady, so the initial viewport is set only when the
                // context really became current; any failure here disables the view.
                if (BindGl())
                    Gl.glViewport(0, 0, cw, ch);
                else
                    _glReady = false;
            }
            catch { _glReady = false; }

            // Handlers are attached even when GL is not ready; each one checks IsReady or BindGl
            // itself.
            _host.MouseDown += Host_MouseDown;
            _host.MouseMove += Host_MouseMove;
            _host.MouseUp += Host_MouseUp;
            _host.MouseWheel += Host_MouseWheel;
            _host.Resize += Host_Resize;
            _host.Paint += Host_Paint;
            // The guard gets Render as its redraw delegate, so a WM_PAINT redraws with whatever
            // camera and draft state is current.
            _guard = new GlSurfaceGuard(_host, Render);
            TryInstallWheelFilter();
        }

        public bool IsReady { get { return _glReady && !_disposed; } }

        /// <summary>
        /// Makes this view's context current before any GL call, because GL commands act on
        /// whichever context is current on the thread. It returns false after Dispose, when GL is
        /// not ready, or when MakeCurrent fails. A failure in SetOpenGL is ignored and does not
        /// change the result.
        /// </summary>
        private bool BindGl()
        {
            if (_disposed || !_glReady || _glContext == null)
                return false;
            if (!_glContext.MakeCurrent())
                return false;
            try { OpenGLControl.SetOpenGL(); }
            catch { }
            return true;
        }

        public void Rebuild()
        {
            Rebuild(false);
        }

        /// <summary>
        /// The order is required: old bars and the list are freed while the context is current;
        /// BuildConcrete sets the centre, fit radius and elevation extents that FitCameraIfNeeded
        /// reads; ApplyHighlightFromForm walks the freshly built _bars. Any exception stops the
        /// rebuild without a render.
        /// </summary>
        public void Rebuild(bool refitCamera)
        {
            if (!IsReady) return;
            try
            {
                if (!BindGl()) return;
                DisposeBars();
                DisposeConcreteList();
                BuildConcrete();
                BuildBars();
                ApplyHighlightFromForm();
                // Passing false keeps the user's camera across rebuilds once a first fit has
                // happened. True recentres and refits.
                FitCameraIfNeeded(refitCamera || !_cameraFitted);
                Render();
            }
            catch { }
        }

        /// <summary>
        /// Draws a draft frame while orbit or pan navigation is active, and a full frame otherwise.
        /// </summary>
        public void Render()
        {
            RenderCore(_navActive);
        }

        /// <summary>
        /// Draws one frame. Draft mode (during navigation) shows opaque unlit concrete plus one
        /// line per bar. Full mode shows translucent concrete, lit bar solids, the vertex grips and
        /// the rubber band. Any GL exception drops the frame silently.
        /// </summary>
        private void RenderCore(bool draft)
        {
            // Also skips nested calls that a paint message could trigger while a frame is in
            // progress.
            if (!IsReady || _painting) return;
            // A host smaller than 2 px in either direction is not drawn at all, rather than drawn
            // at the clamped size.
            if (_host.ClientSize.Width < 2 || _host.ClientSize.Height < 2)
                return;

            // Set before the try so that the finally block clears it even on the early return when
            // BindGl fails.
            _painting = true;
            try
            {
                try 
                {
                    if (!BindGl()) return;
                    int w = Math.Max(2, _host.ClientSize.Width);
                    int h = Math.Max(2, _host.ClientSize.Height);
                    Gl.glViewport(0, 0, w, h);
                    Gl.glClearColor(0.78f, 0.78f, 0.80f, 1f);
                    Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                    Gl.glEnable(Gl.GL_DEPTH_TEST);
                    Gl.glEnable(Gl.GL_NORMALIZE);
                    // Flat shading in draft mode is a cheaper path while the camera moves. The
                    // viewport is reset every frame, so resizes need no extra handling.
                    Gl.glShadeModel(draft ? Gl.GL_FLAT : Gl.GL_SMOOTH);

                    // Projection first, then the model-view with only the camera applied.
                    // DrawGripsOverlay later reads these exact matrices back.
                    Gl.glMatrixMode(Gl.GL_PROJECTION);
                    Gl.glLoadIdentity();
                    ApplyProjection(w, h);
                    Gl.glMatrixMode(Gl.GL_MODELVIEW);
                    Gl.glLoadIdentity();
                    ApplyCamera();

                    Gl.glDisable(Gl.GL_TEXTURE_2D);

                    // Blending is off here, so the alpha baked into the concrete list has no
                    // effect and the concrete draws opaque, writing depth in front of the bar
                    // centrelines.
                    if (draft)
                    {
                        Gl.glDisable(Gl.GL_LIGHTING);
                        Gl.glDisable(Gl.GL_BLEND);
                        Gl.glDepthMask(Gl.GL_TRUE);
                        if (_concreteList != 0) Gl.glCallList(_concreteList);
                        DrawBarsCenterlinesLod();
                    }
                    else
                    {
                        // The light is set after ApplyCamera, so its direction is transformed by
                        // the camera matrix and stays fixed relative to the scene.
                        SetupLights();
                        Gl.glEnable(Gl.GL_BLEND);
                        Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                        // The translucent concrete is drawn without depth writes, so bars behind
                        // or inside it still pass the depth test and show through. Depth writes
                        // are restored before the bars.
                        Gl.glDepthMask(Gl.GL_FALSE);
                        if (_concreteList != 0) Gl.glCallList(_concreteList);
                        Gl.glDepthMask(Gl.GL_TRUE);
                        Gl.glDisable(Gl.GL_BLEND);
                        Gl.glEnable(Gl.GL_LIGHTING);
                        // With COLOR_MATERIAL, each bar's glColor becomes its ambient and diffuse
                        // material under the light.
                        Gl.glEnable(Gl.GL_COLOR_MATERIAL);
                        Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT_AND_DIFFUSE);
                        for (int i = 0; i < _bars.Count; i++)
                            if (_bars[i] != null) _bars[i].Draw();
                        // Lighting is turned off before the pixel-space overlays so grips and the
                        // rubber band keep their flat colours.
                        Gl.glDisable(Gl.GL_LIGHTING);
                        DrawGripsOverlay(w, h);
                        DrawSelectionRectOverlay(w, h);
                    }

                    // SwapBuffers with a zero _hdc (no context) is never reached, because BindGl
                    // fails first.
                    SwapBuffers(_hdc);
                }
                catch { }
            }
            finally
            {
                _painting = false;
            }
        }

        /// <summary>Low-res orbit/pan frame: spine line per bar.</summary>
        private void DrawBarsCenterlinesLod()
        {
            // Emits every bar's spine inside a single GL_LINES batch, so DrawCenterline must add
            // vertices in pairs only. Line width and smoothing are restored afterwards.
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_FASTEST);
            Gl.glLineWidth(2f);
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i < _bars.Count; i++)
                if (_bars[i] != null) _bars[i].DrawCenterline();
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(1f);
        }

        /// <returns>true = رسم فریم نمایش داده شود</returns>
        private bool TryBeginNavRender()
        {
            // Returns true at most once per NavRenderMinMs. With a last tick of 1000, a tick of
            // 1010 returns false and 1016 returns true and is recorded.
            int tick = Environment.TickCount;
            // A negative difference means TickCount wrapped around; it is treated as "enough time
            // passed" rather than blocking frames for about 49 days.
            if (_lastNavRenderTick != 0 &&
                unchecked(tick - _lastNavRenderTick) >= 0 &&
                unchecked(tick - _lastNavRenderTick) < NavRenderMinMs)
                return false;
            _lastNavRenderTick = tick;
            return true;
        }

        /// <summary>
        /// From here on, Render produces draft frames and wheel zoom renders only through the
        /// navigation throttle.
        /// </summary>
        private void BeginCameraNav()
        {
            _navActive = true;
        }

        /// <summary>
        /// Ends orbit or pan mode and draws one full-quality frame so the final view replaces the
        /// last draft frame. A second call does nothing.
        /// </summary>
        private void EndCameraNav()
        {
            if (!_navActive) return;
            _navActive = false;
            _orbitDrag = false;
            _panDrag = false;
            RenderCore(false);
        }

        /// <summary>
        /// Recentres the target on the scene centre and sets the distance. In elevation mode the
        /// distance fits the orthographic extents; otherwise it is 2.4 × _fitRadius (at least 3).
        /// On the first fit, orientation is also reset to yaw 35, pitch 22 and perspective.
        /// </summary>
        private void FitCameraIfNeeded(bool force)
        {
            if (!force && _cameraFitted)
                return;
            _tx = _cx;
            _ty = _cy;
            _tz = _cz;
            // Elevation fit trace: half length 5, half height 1, client 800 × 400 (aspect 2) gives
            // halfV = max(1.2, 5 × 1.15 / 2) = 2.875, and distance = 2.875 / tan 22.5° ≈ 6.94.
            // ApplyProjection turns that back into halfV 2.875.
            if (_frontElevation && _cameraFitted)
            {
                int cw = Math.Max(2, _host.ClientSize.Width);
                int ch = Math.Max(2, _host.ClientSize.Height);
                double aspect = (double)Math.Max(cw, 1) / Math.Max(ch, 1);
                double halfV = Math.Max(_elevHalfH * 1.2, _elevHalfLen * 1.15 / aspect);
                double tanHalfV = Math.Tan(45d * Math.PI / 180d * 0.5);
                _distance = (float)(halfV / Math.Max(tanHalfV, 1e-6));
                if (_distance < 0.5f) _distance = 0.5f;
                if (_distance > 200f) _distance = 200f;
            }
            else
            {
                // A fit radius of 4 gives distance 9.6. A tiny scene still gets at least 3.
                _distance = Math.Max(_fitRadius * 2.4f, 3f);
                // Orientation is reset only on the very first fit, so a later forced refit keeps
                // the user's yaw and pitch.
                if (!_cameraFitted)
                {
                    _frontElevation = false;
                    _yaw = 35f;
                    _pitch = 22f;
                }
            }
            _cameraFitted = true;
        }

        /// <summary>
        /// Clearing the flag makes the refit take the first-fit path, which also leaves elevation
        /// mode and restores the default angles.
        /// </summary>
        public void ResetCamera()
        {
            _cameraFitted = false;
            FitCameraIfNeeded(true);
            Render();
        }

        /// <summary>نمای روبروی تیر: دید عمود بر صفحه شمال–جنوب (هم‌جهت با ستون‌های پلان در این جهت دیده می‌شوند).</summary>
        public void ShowFrontElevation()
        {
            // Yaw 90 and pitch 0 give forward (0, 0, 1): the eye sits on the +Z GL side (CAD −Y)
            // looking along −Z, so beam X runs across the screen. The distance uses the same
            // elevation fit as FitCameraIfNeeded.
            if (!IsReady) return;
            _frontElevation = true;
            _yaw = 90f;
            _pitch = 0f;
            _tx = _cx;
            _ty = _cy;
            _tz = _cz;
            // کل TB + ستون‌های بالا/پایین در دید اولیه دیده شود
            int cw = Math.Max(2, _host.ClientSize.Width);
            int ch = Math.Max(2, _host.ClientSize.Height);
            double aspect = (double)Math.Max(cw, 1) / Math.Max(ch, 1);
            double halfV = Math.Max(_elevHalfH * 1.2, _elevHalfLen * 1.15 / aspect);
            double tanHalfV = Math.Tan(45d * Math.PI / 180d * 0.5);
            _distance = (float)(halfV / Math.Max(tanHalfV, 1e-6));
            if (_distance < 0.5f) _distance = 0.5f;
            if (_distance > 200f) _distance = 200f;
            // Marking the camera as fitted stops the next Rebuild from resetting the angles and
            // leaving elevation.
            _cameraFitted = true;
            Render();
        }

        /// <summary>
        /// True while the orthographic elevation projection is in effect. Orbit dragging clears it.
        /// </summary>
        public bool IsFrontElevation { get { return _frontElevation; } }

        /// <summary>
        /// Switches back to perspective while keeping the current angles and distance. Orbit
        /// dragging calls it on every move.
        /// </summary>
        private void ExitFrontElevationToPerspective()
        {
            if (!_frontElevation) return;
            _frontElevation = false;
        }

        /// <summary>
        /// Orthographic in elevation mode, with a half-height of distance × tan 22.5° (at least
        /// 0.05), so zoom changes of _distance scale the ortho view as they would a 45°
        /// perspective. Depth runs from −500 to 500. Otherwise a 45° perspective with near 0.05 and
        /// far 500.
        /// </summary>
        private void ApplyProjection(int w, int h)
        {
            if (_frontElevation)
            {
                // Width and height are clamped to 1 so the aspect ratio is never a division by
                // zero.
                double aspect = (double)Math.Max(w, 1) / Math.Max(h, 1);
                const double fovDeg = 45d;
                double halfV = _distance * Math.Tan(fovDeg * Math.PI / 180d * 0.5);
                if (halfV < 0.05) halfV = 0.05;
                Gl.glOrtho(-halfV * aspect, halfV * aspect, -halfV, halfV, -500d, 500d);
            }
            else
            {
                Glu.gluPerspective(45, (double)Math.Max(w, 1) / Math.Max(h, 1), 0.05, 500d);
            }
        }

        /// <summary>Camera basis (rows used by GL view matrix).</summary>
        private void GetCameraAxes(
            out float rightX, out float rightY, out float rightZ,
            out float upX, out float upY, out float upZ,
            out float fwdX, out float fwdY, out float fwdZ)
        {
            // Spherical angles to unit vectors. Forward points from the target toward the eye. At
            // yaw 0 and pitch 0: forward (1, 0, 0), right (0, 0, 1), up (0, 1, 0). Up stays
            // perpendicular to both forward and right for any pitch.
            double yr = _yaw * Math.PI / 180.0, pr = _pitch * Math.PI / 180.0;
            float cp = (float)Math.Cos(pr), sp = (float)Math.Sin(pr);
            float cy = (float)Math.Cos(yr), sy = (float)Math.Sin(yr);
            // Forward keeps unit length because cos² + sin² = 1 in both angle pairs.
            fwdX = cp * cy; fwdY = sp; fwdZ = cp * sy;
            rightX = -sy; rightY = 0f; rightZ = cy;
            upX = -sp * cy; upY = cp; upZ = -sp * sy;
        }

        /// <summary>
        /// Places the eye at target + distance × forward. The up hint is fixed at world +Y, which
        /// is valid because orbit clamps pitch below 90 degrees.
        /// </summary>
        private void ApplyCamera()
        {
            float rx, ry, rz, ux, uy, uz, fx, fy, fz;
            GetCameraAxes(out rx, out ry, out rz, out ux, out uy, out uz, out fx, out fy, out fz);
            float ex = _tx + _distance * fx;
            float ey = _ty + _distance * fy;
            float ez = _tz + _distance * fz;
            Glu.gluLookAt(ex, ey, ez, _tx, _ty, _tz, 0, 1, 0);
        }

        /// <summary>
        /// Configures LIGHT0 as a directional light (w = 0) with a grey ambient term, a slightly
        /// warm diffuse term and moderate specular.
        /// </summary>
        private static void SetupLights()
        {
            Gl.glEnable(Gl.GL_LIGHT0);
            float[] pos = { 0.5f, 0.85f, 0.4f, 0f };
            float[] amb = { 0.28f, 0.28f, 0.30f, 1f };
            float[] diff = { 0.85f, 0.85f, 0.82f, 1f };
            float[] spec = { 0.35f, 0.35f, 0.35f, 1f };
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, pos);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_AMBIENT, amb);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, diff);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, spec);
        }

        /// <summary>CAD plan/elevation: (X along beam, Z down from section top, Y across) → GL (X, sectionH − Z, −Y).</summary>
        private void ToGl(double x, double y, double z, double sectionH, out float gx, out float gy, out float gz)
        {
            // Swaps CAD axes into GL: X is kept, Z (measured down from the section top) becomes
            // height above the bottom, and Y is negated into Z. With x = 2, y = 0.1, z = 0.05, H =
            // 0.6 the result is (2, 0.55, −0.1). FromGl is the exact inverse.
            gx = (float)x;
            gy = (float)(sectionH - z);
            gz = (float)(-y);
        }

        /// <summary>True for detail-strip rows (|Y| &gt; 5) drawn beside the beam.</summary>
        private static bool IsDetailStripY(double y)
        {
            // Any |Y| above 5 m counts as a detail-strip row. Callers skip such rows or collapse
            // them onto Y = 0.
            return Math.Abs(y) > 5.0;
        }

        /// <summary>
        /// Section depth is the largest span height, bar Z or stirrup Z, with Z values of 20 or
        /// more ignored, and the result is never below 0.15. Spans of 0.5 and 0.6 with a bar point
        /// at Z 0.62 give 0.62. At least points 1 and 2 of each detail bar are read, even when
        /// PointNumbers is smaller.
        /// </summary>
        private double ComputeSectionHeight()
        {
            double d = 0.05;
            for (int s = 1; s <= _form.Spans; s++)
            {
                if (_form.SpanHeight[s] > d) d = _form.SpanHeight[s];
            }
            for (int i = 1; i <= _form.ReinforcementBarNumberD; i++)
            {
                ReinforcementBarsD r = _form.ReinforcementBarD[i];
                if (r == null) continue;
                int np = Math.Max(2, r.PointNumbers);
                for (int j = 1; j <= np; j++)
                    if (r.PointZR[j] > d && r.PointZR[j] < 20.0) d = r.PointZR[j];
            }
            for (int i = 1; i <= _form.stirrupsNumber; i++)
            {
                Stirrups st = _form.Stirrup[i];
                if (st == null) continue;
                for (int j = 1; j <= st.PointNumbers; j++)
                    if (st.PointZR[j] > d && st.PointZR[j] < 20.0) d = st.PointZR[j];
            }
            // This floor keeps the concrete and bar clamping usable when there are no spans or all
            // heights are zero.
            if (d < 0.15) d = 0.15;
            return d;
        }

        /// <summary>
        /// Width used for fitting and for clamping bar Y: the largest layout width or span width
        /// over all spans, widened by any detail bar whose first point lies further out. The floor
        /// is 0.15.
        /// </summary>
        private double ComputeSectionWidth()
        {
            double d = 0.15;
            for (int s = 1; s <= _form.Spans; s++)
            {
                string sec = (_form.SpanSEC != null && s < _form.SpanSEC.Length) ? _form.SpanSEC[s] : "";
                double spanW = _form.SpanWidth[s];
                double ws = (_form.SpanWidth0 != null && s < _form.SpanWidth0.Length) ? _form.SpanWidth0[s] : 0;
                double bf = (_form.SpanBF != null && s < _form.SpanBF.Length) ? _form.SpanBF[s] : 0;
                // Layout width comes from the shared section helper, so T and L flanges widen the
                // scene extent; missing arrays pass zeros.
                double layoutW = BeamSectionOutlineHelper.LayoutWidthM(sec, spanW, ws, bf);
                if (layoutW > d) d = layoutW;
                if (spanW > d) d = spanW;
            }
            for (int i = 1; i <= _form.ReinforcementBarNumberD; i++)
            {
                ReinforcementBarsD r = _form.ReinforcementBarD[i];
                if (r == null) continue;
                // Only the first point of each bar is tested. A bar at |Y| 0.2 with the width at
                // 0.3 gives 0.4 > 0.3, so the width becomes 0.45.
                double yAbs = Math.Abs(r.PointYR[1]);
                if (IsDetailStripY(yAbs)) continue;
                if (yAbs * 2.0 > d) d = yAbs * 2.0 + 0.05;
            }
            return d;
        }

        // ---------------------------------------------------------- concrete

        private void BuildConcrete()
        {
            // With no spans nothing is compiled, and _concreteList stays zero after the disposal
            // that ran before this call.
            if (_form.Spans < 1) return;
            double H = ComputeSectionHeight();
            double W = ComputeSectionWidth();

            // Total beam length runs between the first and last support centrelines. The drawn
            // extent then adds half of each end support width.
            double totalL = 0.0;
            for (int s = 1; s <= _form.Spans; s++) totalL += _form.BeamLength[s];

            // Example: spans of 4 and 5 with end supports 0.4 and 0.5 wide give xL = −0.2 and xR =
            // 9.25, so the centre X is 4.525 and the centre height is half the section depth.
            double sw0 = _form.SupportWeidth != null ? _form.SupportWeidth[1] : 0.0;
            double swE = _form.SupportWeidth != null ? _form.SupportWeidth[_form.Spans + 1] : 0.0;
            if (sw0 < 0) sw0 = 0;
            if (swE < 0) swE = 0;
            double xL = -sw0 / 2.0, xR = totalL + swE / 2.0;
            _cx = (float)(0.5 * (xL + xR));
            _cy = (float)(0.5 * H);
            _cz = 0f;
            // The target follows the new centre only before the first fit, so rebuilding after a
            // pan keeps the view where the user left it.
            if (!_cameraFitted)
            {
                _tx = _cx;
                _ty = _cy;
                _tz = _cz;
            }

            // Support boxes hang at least 0.45 (or 0.6 × depth) below the beam.
            // EstimateColumnFitExtents may enlarge this to the column heights so the fit includes
            // them.
            double supportDepth = Math.Max(0.45, H * 0.6);
            float stackAboveH = 0f;
            EstimateColumnFitExtents(H, ref supportDepth, ref stackAboveH);

            float beamSpan = (float)(xR - xL);
            float visH = (float)(H + supportDepth + stackAboveH);
            float depth = (float)W;
            // These extents feed the elevation fit. Spans of 4 and 5 with an end at 9.45 wide give
            // a half length of 4.725.
            _elevHalfLen = Math.Max(0.5f, beamSpan * 0.5f);
            _elevHalfH = Math.Max(0.25f, visH * 0.5f);
            // Half the diagonal of the beam-span × visible-height × width box, never below 1,
            // which gives the perspective fit distance.
            _fitRadius = (float)(0.5 * Math.Sqrt(
                beamSpan * beamSpan + visH * visH + depth * depth));
            if (_fitRadius < 1f) _fitRadius = 1f;

            // The list must be compiled while this context is current. DisposeConcreteList frees
            // it before each rebuild.
            _concreteList = Gl.glGenLists(1);
            Gl.glNewList(_concreteList, Gl.GL_COMPILE);
            Gl.glDisable(Gl.GL_LIGHTING);

            // First pass: translucent fill of each span. Every span piece extends half a support
            // width beyond both of its ends, so neighbouring pieces overlap over interior
            // supports.
            Gl.glColor4f(0.55f, 0.62f, 0.72f, 0.28f);
            double x = 0.0;
            for (int s = 1; s <= _form.Spans; s++)
            {
                double x0 = x - _form.SupportWeidth[s] / 2.0;
                double x1 = x + _form.BeamLength[s] + _form.SupportWeidth[s + 1] / 2.0;
                DrawSpanSolid(s, x0, x1, H, W, false);
                x += _form.BeamLength[s];
            }

            // Second pass: the same spans as darker outlines, so edges stay readable through the
            // translucent fill.
            Gl.glColor4f(0.25f, 0.32f, 0.42f, 0.85f);
            Gl.glLineWidth(1.2f);
            x = 0.0;
            for (int s = 1; s <= _form.Spans; s++)
            {
                double x0 = x - _form.SupportWeidth[s] / 2.0;
                double x1 = x + _form.BeamLength[s] + _form.SupportWeidth[s + 1] / 2.0;
                DrawSpanSolid(s, x0, x1, H, W, true);
                x += _form.BeamLength[s];
            }

            // Supports and axes are compiled into the same list, so they inherit the
            // draft-versus-full blending choice made in RenderCore.
            DrawSupports(H, W);
            DrawAxes(xL, H, W);
            Gl.glEndList();
        }

        /// <summary>Full concrete depth on each support, plus ETABS-stacked column(s) above/below.</summary>
        private void DrawSupports(double sectionH, double maxW)
        {
            // Walks the Spans + 1 support centrelines. For each it draws a box under the beam
            // (sized from the support or column section, deepened to the column height when the
            // column below is shown) and, when the column above is shown, a fainter box above the
            // section top.
            JaezElements jz = TryGetActiveJaez();
            double x = 0.0;
            // x is the support's centreline along the beam: 0 for support 1, then the running sum
            // of span lengths.
            for (int s = 1; s <= _form.Spans + 1; s++)
            {
                double supW = (_form.SupportWeidth != null) ? _form.SupportWeidth[s] : 0.0;
                int colBelow, colAbove;
                ResolveSupportColumns(jz, s, out colBelow, out colAbove);

                // A support narrower than 5 cm with no shown column is skipped, but x still
                // advances so later supports stay aligned.
                if (supW < 0.05
                    && !(_form.ShowSupportColumnRebarBelow && colBelow > 0)
                    && !(_form.ShowSupportColumnRebarAbove && colAbove > 0))
                {
                    if (s <= _form.Spans) x += _form.BeamLength[s];
                    continue;
                }

                // Across width: the span to the right if it is wider than 5 cm, else the span to
                // the left, else the scene width. The last support therefore uses the last span.
                double spanW = maxW;
                if (s <= _form.Spans && _form.SpanWidth[s] > 0.05) spanW = _form.SpanWidth[s];
                else if (s > 1 && _form.SpanWidth[s - 1] > 0.05) spanW = _form.SpanWidth[s - 1];

                double plateAlong, plateAcross;
                // Footprint fallbacks: at least 0.30 along the beam, and across at least the
                // larger of the span width, the along width and 0.3.
                GetSupportFootprint(s, supW > 0.05 ? supW : 0.0, spanW, out plateAlong, out plateAcross);
                if (plateAlong < 0.05) plateAlong = Math.Max(supW, 0.30);
                if (plateAcross < 0.05) plateAcross = Math.Max(spanW, Math.Max(plateAlong, 0.3));

                double halfL = plateAlong * 0.5;
                double halfA = plateAcross * 0.5;
                double x0 = x - halfL, x1 = x + halfL;
                // Without a column below, the box starts at the section bottom (design z = H, GL y
                // = 0) and hangs down by supportDepth.
                double zTop = sectionH;
                double supportDepth = Math.Max(0.45, sectionH * 0.6);
                // With a column below, the box starts at the top of the taller neighbouring span
                // (GL y = hAtSup) and reaches down at least the column's joint-to-joint height, so
                // the column appears to run through the beam.
                if (_form.ShowSupportColumnRebarBelow && colBelow > 0)
                {
                    double hAtSup = BeamHeightAtSupport(s, sectionH);
                    zTop = sectionH - hAtSup;
                    if (zTop < 0) zTop = 0;
                    supportDepth = Math.Max(supportDepth, ColumnClearHeight(colBelow));
                }
                // zBot is larger than zTop because design z grows downward, so the box extends
                // below the beam in GL.
                double zBot = zTop + supportDepth;

                if (supW >= 0.05 || (_form.ShowSupportColumnRebarBelow && colBelow > 0))
                {
                    Gl.glColor4f(0.62f, 0.58f, 0.52f, 0.55f);
                    DrawBox(x0, x1, -halfA, halfA, zTop, zBot, sectionH);
                    Gl.glColor4f(0.35f, 0.32f, 0.28f, 0.95f);
                    Gl.glLineWidth(1.5f);
                    DrawBoxWire(x0, x1, -halfA, halfA, zTop, zBot, sectionH);
                }

                // The column above spans design z from −height (at least −0.45) to 0, which is
                // above the section top in GL.
                if (_form.ShowSupportColumnRebarAbove && colAbove > 0)
                {
                    double aboveH = -ColumnClearHeight(colAbove);
                    if (aboveH > -0.45) aboveH = -0.45;
                    Gl.glColor4f(0.62f, 0.58f, 0.52f, 0.40f);
                    DrawBox(x0, x1, -halfA, halfA, aboveH, 0, sectionH);
                    Gl.glColor4f(0.35f, 0.32f, 0.28f, 0.85f);
                    DrawBoxWire(x0, x1, -halfA, halfA, aboveH, 0, sectionH);
                }

                if (s <= _form.Spans) x += _form.BeamLength[s];
            }
        }

        /// <summary>
        /// Returns the Jaez element chosen for design on the main form, or null in strip-designer
        /// mode, when nothing is selected, when no main form exists, or when the lookup throws.
        /// </summary>
        private JaezElements TryGetActiveJaez()
        {
            if (Myglobals.ItIsStripDesigner != 0) return null;
            int idx = _form != null ? _form.SelectedJaezForDesign : 0;
            if (idx < 1) return null;
            MainForm main = MainForm.TryGetMainForm();
            if (main == null || main.JaezElement == null) return null;
            try { return main.JaezElement[idx]; }
            catch { return null; }
        }

        /// <summary>
        /// Vertical distance between the column frame's two joints. Missing frames, lengths up to 5
        /// cm and model errors all return 0.45.
        /// </summary>
        private static double ColumnClearHeight(int columnFrame)
        {
            if (columnFrame < 1) return 0.45;
            try
            {
                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(columnFrame);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(columnFrame);
                double z1 = StructuralModelAnalysisBridge.GetZ(j1);
                double z2 = StructuralModelAnalysisBridge.GetZ(j2);
                double len = Math.Abs(z2 - z1);
                return len > 0.05 ? len : 0.45;
            }
            catch { return 0.45; }
        }

        /// <summary>
        /// Returns the support's plan size along and across the beam. Defaults come from the
        /// support width (0.30 when narrower than 5 cm) and the span width. A column frame replaces
        /// them with its section B and D, oriented by the beam and column angles. A user support
        /// width above 5 cm always wins along the beam.
        /// </summary>
        private void GetSupportFootprint(
            int supportIndex, double supportWeidth, double spanW,
            out double alongBeam, out double acrossBeam)
        {
            alongBeam = supportWeidth > 0.05 ? supportWeidth : 0.30;
            acrossBeam = Math.Max(spanW, alongBeam);

            // Strip-designer mode has no model frames, so it keeps the defaults.
            if (Myglobals.ItIsStripDesigner != 0)
                return;

            JaezElements jz = TryGetActiveJaez();
            if (jz == null || jz.SupportNO == null)
                return;

            try
            {
                // SupportNO holds a frame number per support; indexing past its end is caught by
                // the surrounding catch and leaves the defaults.
                int suppFrame = jz.SupportNO[supportIndex];
                if (suppFrame > 0 && IsColumnFrame(suppFrame))
                {
                    int secIndex = StructuralModelAnalysisBridge.GetFrameSection(suppFrame);
                    MIBEZO.Classes.StructuralSection stSec;
                    if (!Core.Model.SectionStoreAccess.TryGetSection(secIndex, out stSec)) return;
                    if (stSec == null) return;
                    double b = stSec.B;
                    double d = stSec.D;
                    // D falls back to HT for sections whose depth is stored there. A section with
                    // neither B nor D keeps the defaults.
                    if (d < 1e-6) d = stSec.HT;
                    if (b < 1e-6 && d < 1e-6) return;

                    int beamFrame = BeamAtSupport(jz, supportIndex);
                    // Example: B = 0.3, D = 0.6 with B along the beam gives along 0.3 and across
                    // 0.6; with a support width of 0.4, along becomes 0.4.
                    bool prefBAlongBeam = PreferColumnBAlongBeam(beamFrame, suppFrame);
                    if (prefBAlongBeam)
                    {
                        alongBeam = b > 1e-6 ? b : alongBeam;
                        acrossBeam = d > 1e-6 ? d : acrossBeam;
                    }
                    else
                    {
                        alongBeam = d > 1e-6 ? d : alongBeam;
                        acrossBeam = b > 1e-6 ? b : acrossBeam;
                    }
                    if (supportWeidth > 0.05)
                        alongBeam = supportWeidth;
                    return;
                }

                // A negative support entry keeps the along width and sets across to the span
                // width, at least 0.30.
                if (suppFrame < 0)
                {
                    alongBeam = supportWeidth > 0.05 ? supportWeidth : alongBeam;
                    acrossBeam = Math.Max(spanW, 0.30);
                }
            }
            catch { }
        }

        /// <summary>
        /// Beam frame next to a support: the first beam of the span with the same index, or for the
        /// support after the last span, the last beam of the last span. Returns 0 when no beam is
        /// listed.
        /// </summary>
        private static int BeamAtSupport(JaezElements jz, int supportIndex)
        {
            if (jz == null || jz.SpanNumber < 1) return 0;
            if (supportIndex <= jz.SpanNumber && jz.SpanBeamsNumber[supportIndex] >= 1)
                return jz.SpanBeams[supportIndex, 1];
            // Reached for support SpanNumber + 1, and for a lower support whose span lists no
            // beams.
            int last = jz.SpanNumber;
            int nLast = jz.SpanBeamsNumber[last];
            if (nLast >= 1) return jz.SpanBeams[last, nLast];
            return 0;
        }

        /// <summary>
        /// Decides whether the column's B side runs along the beam. The beam's plan angle in 0–360
        /// degrees is shifted by the column's rotation, and angles strictly between 45 and 135 or
        /// 225 and 315 mean B lies along the beam. Missing frames or model errors return true.
        /// </summary>
        private static bool PreferColumnBAlongBeam(int beamFrame, int columnFrame)
        {
            if (beamFrame < 1 || columnFrame < 1) return true;
            try
            {
                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(beamFrame);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(beamFrame);
                double angBeam = Math.Atan2(
                    StructuralModelAnalysisBridge.GetY(j2) - StructuralModelAnalysisBridge.GetY(j1),
                    StructuralModelAnalysisBridge.GetX(j2) - StructuralModelAnalysisBridge.GetX(j1));
                angBeam = angBeam * 180.0 / Math.PI;
                // Example: a beam along +X gives 0 degrees, so with no column rotation the result
                // is false and D runs along the beam; a column rotated 90 degrees gives 90 and
                // true.
                if (angBeam < 0) angBeam += 360.0;
                double rot = StructuralModelAnalysisBridge.GetFrameRotateAngle(columnFrame);
                // Only one wrap is removed, so the rotation is expected to lie within a single
                // turn for the ranges to apply.
                angBeam += rot;
                if (angBeam > 360.0) angBeam -= 360.0;
                return (angBeam > 45.0 && angBeam < 135.0) ||
                       (angBeam > 225.0 && angBeam < 315.0);
            }
            catch { return true; }
        }

        /// <summary>
        /// Draws a short axis triad at the left end of the concrete at section-bottom height: red
        /// +X along the beam, green +Y up, blue toward −Z GL (which is +Y in CAD). Length is 0.55 ×
        /// the larger of depth and width, at least 0.6.
        /// </summary>
        private void DrawAxes(double xOrigin, double sectionH, double maxW)
        {
            float ox = (float)xOrigin, oy = 0f, oz = 0f;
            float len = (float)Math.Max(0.6, Math.Max(sectionH, maxW) * 0.55);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glLineWidth(2.5f);
            // One GL_LINES batch with a colour change before each pair; line width is restored to
            // 1 afterwards.
            Gl.glBegin(Gl.GL_LINES);
            Gl.glColor3f(0.9f, 0.15f, 0.12f);
            Gl.glVertex3f(ox, oy, oz);
            Gl.glVertex3f(ox + len, oy, oz);
            Gl.glColor3f(0.15f, 0.75f, 0.2f);
            Gl.glVertex3f(ox, oy, oz);
            Gl.glVertex3f(ox, oy + len, oz);
            Gl.glColor3f(0.2f, 0.4f, 0.95f);
            Gl.glVertex3f(ox, oy, oz);
            Gl.glVertex3f(ox, oy, oz - len);
            Gl.glEnd();
            Gl.glLineWidth(1.0f);
        }
        // ---------------------------------------------------------- per-segment section shapes

        /// <summary>
        /// Same per-span section logic as BeamDesignerForm.DrawSpanSectionSolid, but emits
        /// GL geometry in the project's world layout.
        /// 3D shape per segment:
        ///   T → 8-pt stem profile (lower) + taller flange profile (upper), extruded along X.
        ///   L → 6-pt single L-prism with the web centered at CAD Y=0.
        ///   else → rectangle from SpanHeight for the entire span width.
        /// CAD-strip rebar rows (|Y| > 5.0) are excluded by ComputeSectionWidth.
        /// </summary>
        private void DrawSpanSolid(int span, double x0, double x1, double sectionH, double maxW, bool wire)
        {
            // sectionH from ComputeSectionHeight is at least every SpanHeight, so with that
            // argument every span is drawn at the full section depth.
            double spanH = (_form.SpanHeight[span] > 0.05) ? _form.SpanHeight[span] : sectionH;
            if (spanH < sectionH) spanH = sectionH;

            string sec = (_form.SpanSEC != null && span < _form.SpanSEC.Length) ? _form.SpanSEC[span] : "";
            double tw = (_form.SpanTW != null) ? _form.SpanTW[span] : 0;
            double twb = (_form.SpanTWB != null) ? _form.SpanTWB[span] : 0;
            double tf = (_form.SpanTF != null) ? _form.SpanTF[span] : 0;
            double ws = (_form.SpanWidth0 != null && span < _form.SpanWidth0.Length) ? _form.SpanWidth0[span] : 0;
            double bf = (_form.SpanBF != null) ? _form.SpanBF[span] : 0;
            // tfChord is the span's own width when it is above 5 cm, otherwise the scene width. It
            // is the fallback for every flange and web width below.
            double tfChord = (_form.SpanWidth[span] > 0.05) ? _form.SpanWidth[span] : maxW;

            // The T branch needs a flange thickness and either a flange or an overall width;
            // otherwise the span falls through to the rectangle.
            if (string.Equals(sec, "T", StringComparison.OrdinalIgnoreCase) &&
                (bf > 1e-4 || ws > 1e-4) && tf > 1e-4)
            {
                double stemT = BeamSectionOutlineHelper.FlangeWidthM("T", tfChord, ws, bf);
                double webT = tw > 1e-6 ? tw : tfChord;
                double flaT = twb > 1e-6 ? twb : webT;

                // Outline trace with z measured down from the top: a band from 0 to tf, stemT
                // wide, then a web that goes from webT wide at tf to flaT wide at the bottom. With
                // stemT 1.0, webT 0.3, tf 0.12 and spanH 0.6, the top 0.12 is 1.0 wide and the
                // rest 0.3 wide.
                double[] yT =
                {
                    -stemT / 2.0,  stemT / 2.0,
                     stemT / 2.0,  webT / 2.0,
                     flaT / 2.0, -flaT / 2.0,
                    -webT / 2.0, -stemT / 2.0
                };
                // The z values pair index-for-index with yT; the eight points walk the outline
                // once, so the prism closes back to point 0.
                double[] zT = { 0.0, 0.0, tf, tf, spanH, spanH, tf, tf };

                if (wire) DrawPrismWire(x0, x1, yT, zT, 8, sectionH);
                else DrawPrismSolid(x0, x1, yT, zT, 8, sectionH);
            }
            else if (string.Equals(sec, "L", StringComparison.OrdinalIgnoreCase) && tf > 1e-4)
            {
                // The L outline starts at the web's left face (−webT/2): down to the bottom,
                // across webTop, up to tf at webT, out to the flange edge at webLo + flangeT, and
                // back to the top. The flange therefore extends on one side only.
                double flangeT = BeamSectionOutlineHelper.FlangeWidthM("L", tfChord, ws, bf);
                double webT = tw > 1e-6 ? tw : BeamSectionOutlineHelper.WebWidthM(tw, twb, tfChord);
                double webTop = twb > 1e-6 ? twb : webT;
                double webLo = -webT / 2.0;
                double[] yC =
                {
                    webLo,
                    webLo,
                    webLo + webTop,
                    webLo + webT,
                    webLo + flangeT,
                    webLo + flangeT
                };
                double[] zC = { 0.0, spanH, spanH, tf, tf, 0.0 };
                // A span flagged as rotated is mirrored across Y = 0, which moves the L flange to
                // the other side of the web.
                if (_form.SpanRotated22 != null && span < _form.SpanRotated22.Length &&
                    _form.SpanRotated22[span] == 1)
                {
                    for (int i = 0; i < yC.Length; i++) yC[i] = -yC[i];
                }
                if (wire) DrawPrismWire(x0, x1, yC, zC, 6, sectionH);
                else DrawPrismSolid(x0, x1, yC, zC, 6, sectionH);
            }
            else
            {
                // Plain rectangle centred on Y = 0, tfChord wide and spanH deep.
                double hChord = tfChord * 0.5;
                if (wire) DrawBoxWire(x0, x1, -hChord, hChord, 0.0, spanH, sectionH);
                else DrawBox(x0, x1, -hChord, hChord, 0.0, spanH, sectionH);
            }
        }

        /// <summary>
        /// Draws a prism (translational sweep of an N-polygonal cross-section) between x0 and x1.
        /// </summary>
        private void DrawPrismSolid(double x0, double x1, double[] y, double[] z, int n, double sectionH)
        {
            // Side faces are one quad per outline edge i → j (with wrap-around). Both end caps are
            // triangle fans, the far cap in reverse order so its winding faces the other way. No
            // normals are emitted; the concrete list is drawn unlit.
            if (y == null || z == null || n < 3) return;
            // Needs at least three points, and the arrays must hold n entries; the callers pass 8
            // and 6 for their own arrays.
            Gl.glBegin(Gl.GL_QUADS);
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                float a, b2, c;
                ToGl(x0, y[i], z[i], sectionH, out a, out b2, out c);
                float d1, e1, f1;
                ToGl(x0, y[j], z[j], sectionH, out d1, out e1, out f1);
                float a2, b3, c2;
                ToGl(x1, y[j], z[j], sectionH, out a2, out b3, out c2);
                float d2, e2, f2;
                ToGl(x1, y[i], z[i], sectionH, out d2, out e2, out f2);
                Gl.glVertex3f(a, b2, c);
                Gl.glVertex3f(d1, e1, f1);
                Gl.glVertex3f(a2, b3, c2);
                Gl.glVertex3f(d2, e2, f2);
            }
            Gl.glEnd();
            // Near cap at x0 in outline order.
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            for (int i = 0; i < n; i++)
            {
                float a, b2, c;
                ToGl(x0, y[i], z[i], sectionH, out a, out b2, out c);
                Gl.glVertex3f(a, b2, c);
            }
            Gl.glEnd();
            // Far cap at x1 in reverse order.
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            for (int i = n - 1; i >= 0; i--)
            {
                float a, b2, c;
                ToGl(x1, y[i], z[i], sectionH, out a, out b2, out c);
                Gl.glVertex3f(a, b2, c);
            }
            Gl.glEnd();
        }

        /// <summary>
        /// For each outline edge it adds the edge at both ends plus the longitudinal edge from
        /// vertex i, so n edges give 3n lines.
        /// </summary>
        private void DrawPrismWire(double x0, double x1, double[] y, double[] z, int n, double sectionH)
        {
            if (y == null || z == null || n < 3) return;
            // All lines are emitted inside one GL_LINES batch through Line, which adds exactly two
            // vertices per call.
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                float aA, bA, cA;
                ToGl(x0, y[i], z[i], sectionH, out aA, out bA, out cA);
                float bB, dB, eB;
                ToGl(x0, y[j], z[j], sectionH, out bB, out dB, out eB);
                float aC, bC, cC;
                ToGl(x1, y[i], z[i], sectionH, out aC, out bC, out cC);
                float bD, dD, eD;
                ToGl(x1, y[j], z[j], sectionH, out bD, out dD, out eD);
                Line(aA, bA, cA, bB, dB, eB);
                Line(aC, bC, cC, bD, dD, eD);
                Line(aA, bA, cA, aC, bC, cC);
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Axis-aligned box between two X, Y and design-Z values. Corners are numbered 1–4 around
        /// the zTop face (A) and the zBot face (B). Each face gets a normal along a GL axis. The
        /// normals assume zTop &lt; zBot, which every caller keeps.
        /// </summary>
        private void DrawBox(double x0, double x1, double y0, double y1, double zTop, double zBot, double sectionH)
        {
            float x1A, y1A, z1A, x2A, y2A, z2A, x3A, y3A, z3A, x4A, y4A, z4A;
            ToGl(x0, y0, zTop, sectionH, out x1A, out y1A, out z1A);
            ToGl(x1, y0, zTop, sectionH, out x2A, out y2A, out z2A);
            ToGl(x1, y1, zTop, sectionH, out x3A, out y3A, out z3A);
            ToGl(x0, y1, zTop, sectionH, out x4A, out y4A, out z4A);
            float x1B, y1B, z1B, x2B, y2B, z2B, x3B, y3B, z3B, x4B, y4B, z4B;
            ToGl(x0, y0, zBot, sectionH, out x1B, out y1B, out z1B);
            ToGl(x1, y0, zBot, sectionH, out x2B, out y2B, out z2B);
            ToGl(x1, y1, zBot, sectionH, out x3B, out y3B, out z3B);
            ToGl(x0, y1, zBot, sectionH, out x4B, out y4B, out z4B);
            // Six quads, one per face: top, bottom, the two Y sides, then the two X ends.
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glNormal3f(0, 1, 0);
            Gl.glVertex3f(x1A, y1A, z1A); Gl.glVertex3f(x2A, y2A, z2A);
            Gl.glVertex3f(x3A, y3A, z3A); Gl.glVertex3f(x4A, y4A, z4A);
            Gl.glNormal3f(0, -1, 0);
            Gl.glVertex3f(x1B, y1B, z1B); Gl.glVertex3f(x4B, y4B, z4B);
            Gl.glVertex3f(x3B, y3B, z3B); Gl.glVertex3f(x2B, y2B, z2B);
            Gl.glNormal3f(0, 0, 1);
            Gl.glVertex3f(x1A, y1A, z1A); Gl.glVertex3f(x1B, y1B, z1B);
            Gl.glVertex3f(x2B, y2B, z2B); Gl.glVertex3f(x2A, y2A, z2A);
            Gl.glNormal3f(0, 0, -1);
            Gl.glVertex3f(x4A, y4A, z4A); Gl.glVertex3f(x3A, y3A, z3A);
            Gl.glVertex3f(x3B, y3B, z3B); Gl.glVertex3f(x4B, y4B, z4B);
            Gl.glNormal3f(-1, 0, 0);
            Gl.glVertex3f(x1A, y1A, z1A); Gl.glVertex3f(x4A, y4A, z4A);
            Gl.glVertex3f(x4B, y4B, z4B); Gl.glVertex3f(x1B, y1B, z1B);
            Gl.glNormal3f(1, 0, 0);
            Gl.glVertex3f(x2A, y2A, z2A); Gl.glVertex3f(x2B, y2B, z2B);
            Gl.glVertex3f(x3B, y3B, z3B); Gl.glVertex3f(x3A, y3A, z3A);
            Gl.glEnd();
        }

        /// <summary>
        /// The twelve box edges as GL lines: four around each face and four connecting the faces.
        /// </summary>
        private void DrawBoxWire(double x0, double x1, double y0, double y1, double zTop, double zBot, double sectionH)
        {
            float x1A, y1A, z1A, x2A, y2A, z2A, x3A, y3A, z3A, x4A, y4A, z4A;
            ToGl(x0, y0, zTop, sectionH, out x1A, out y1A, out z1A);
            ToGl(x1, y0, zTop, sectionH, out x2A, out y2A, out z2A);
            ToGl(x1, y1, zTop, sectionH, out x3A, out y3A, out z3A);
            ToGl(x0, y1, zTop, sectionH, out x4A, out y4A, out z4A);
            float x1B, y1B, z1B, x2B, y2B, z2B, x3B, y3B, z3B, x4B, y4B, z4B;
            ToGl(x0, y0, zBot, sectionH, out x1B, out y1B, out z1B);
            ToGl(x1, y0, zBot, sectionH, out x2B, out y2B, out z2B);
            ToGl(x1, y1, zBot, sectionH, out x3B, out y3B, out z3B);
            ToGl(x0, y1, zBot, sectionH, out x4B, out y4B, out z4B);
            Gl.glBegin(Gl.GL_LINES);
            Line(x1A, y1A, z1A, x2A, y2A, z2A); Line(x2A, y2A, z2A, x3A, y3A, z3A);
            Line(x3A, y3A, z3A, x4A, y4A, z4A); Line(x4A, y4A, z4A, x1A, y1A, z1A);
            Line(x1B, y1B, z1B, x2B, y2B, z2B); Line(x2B, y2B, z2B, x3B, y3B, z3B);
            Line(x3B, y3B, z3B, x4B, y4B, z4B); Line(x4B, y4B, z4B, x1B, y1B, z1B);
            Line(x1A, y1A, z1A, x1B, y1B, z1B); Line(x2A, y2A, z2A, x2B, y2B, z2B);
            Line(x3A, y3A, z3A, x3B, y3B, z3B); Line(x4A, y4A, z4A, x4B, y4B, z4B);
            Gl.glEnd();
        }

        /// <summary>
        /// Emits one line's two vertices; it must be called inside a glBegin(GL_LINES) block.
        /// </summary>
        private static void Line(float x1, float y1, float z1, float x2, float y2, float z2)
        {
            Gl.glVertex3f(x1, y1, z1);
            Gl.glVertex3f(x2, y2, z2);
        }

        // ---------------------------------------------------------- bars

        private void BuildBars()
        {
            // Section depth and width are recomputed here from the same form data, so bar clamping
            // matches the concrete built in the same rebuild.
            double sectionH = ComputeSectionHeight();
            // Bars may lie up to 15 cm beyond half the section width before Y is clamped.
            double sideHalf = ComputeSectionWidth() * 0.5 + 0.15;

            for (int i = 1; i <= _form.ReinforcementBarNumberD; i++)
            {
                ReinforcementBarsD r = _form.ReinforcementBarD[i];
                if (r == null || r.PointNumbers < 2) continue;
                // Diameters are in millimetres, with 12 used when none is set, and are converted
                // to metres for the segment radius and fillet size.
                double diamM = (r.Diameter > 0 ? r.Diameter : 12) / 1000.0;
                int np = Math.Max(2, r.PointNumbers);
                // Bars without a positive group get PickTag 0 and cannot be picked or
                // rectangle-selected.
                int pickGroup = r.InGroup > 0 ? r.InGroup : 0;

                // Build clean CAD-centerline polyline (Z clamped, strip-row Y suppressed).
                List<double[]> raw = new List<double[]>(np);
                for (int j = 1; j <= np; j++)
                {
                    double px = r.PointXR[j], py = r.PointYR[j], pz = r.PointZR[j];
                    // Detail-strip points are pulled onto the beam axis rather than dropped, so
                    // the polyline keeps every vertex. Z is then clamped to 0..sectionH.
                    if (IsDetailStripY(py)) py = 0;
                    if (pz < 0) pz = 0;
                    if (pz > sectionH) pz = sectionH;
                    // Example: a Y of 0.5 with sideHalf 0.3 becomes 0.3, keeping the sign.
                    if (Math.Abs(py) > sideHalf) py = Math.Sign(py) * sideHalf;
                    raw.Add(new double[] { px, py, pz });
                }

                // Apply ETABS-like filleted corners (10 segments per arc), zoom-independent.
                double cornerRadiusM = Math.Max(2.0 * diamM, 0.012);
                List<double[]> pl = SmoothPolylineCorners(raw, cornerRadiusM, 10);
                // If smoothing returns fewer than two points, the clamped polyline is drawn
                // unsmoothed.
                if (pl == null || pl.Count < 2) pl = raw;

                // Every polyline step becomes its own BarGL. All of them carry the same group tag
                // and detail-bar index, so a hit on any piece selects the whole bar.
                for (int j = 0; j < pl.Count - 1; j++)
                {
                    float gx0, gy0, gz0, gx1, gy1, gz1;
                    ToGl(pl[j][0], pl[j][1], pl[j][2], sectionH, out gx0, out gy0, out gz0);
                    ToGl(pl[j + 1][0], pl[j + 1][1], pl[j + 1][2], sectionH, out gx1, out gy1, out gz1);
                    BarGL bar = BarGL.FromEndpoints(gx0, gy0, gz0, gx1, gy1, gz1, diamM,
                                                   BarGL.Kind.Longitudinal);
                    bar.PickTag = pickGroup;
                    bar.BarDIndex = i;
                    bar.Create();
                    _bars.Add(bar);
                }
            }

            // Stirrups use 8 mm when no diameter is set. The stirrup index is passed so its
            // segments get a negative pick tag.
            for (int s = 1; s <= _form.stirrupsNumber; s++)
            {
                Stirrups st = _form.Stirrup[s];
                if (st == null || st.PointNumbers < 2) continue;
                double diamM = (st.Diameter > 0 ? st.Diameter : 8) / 1000.0;
                AddStirrupGl(st, diamM, sectionH, s);
            }

            // Column rebar is added last, after the beam bars, and only when at least one of the
            // two column toggles is on.
            if (_form.ShowSupportColumnRebarBelow || _form.ShowSupportColumnRebarAbove)
                BuildSupportColumnRebar(sectionH);
        }

        /// <summary>
        /// ETABS-stacked column rebar at each beam support, drawn in CAD/GL planimetry X/Y.
        /// Column storeys are mapped to beam-local AAM coordinates via support joint geometry.
        /// Vertical extent uses world Z relative to the beam level at that support.
        /// </summary>
        private void BuildSupportColumnRebar(double sectionH)
        {
            // Adds column rebar at each support. The column is found from the model, its Aamood
            // element and rebar group are located, and every bar is mapped into beam-local X/Y
            // using the beam's plan axes and the support's distance along the beam. Strip-designer
            // mode and a missing Aamood list draw nothing.
            if (Myglobals.ItIsStripDesigner != 0)
                return;
            if (!_form.ShowSupportColumnRebarBelow && !_form.ShowSupportColumnRebarAbove)
                return;

            MainForm main = MainForm.TryGetMainForm();
            if (main == null || main.AamoodElement == null)
                return;

            JaezElements jz = TryGetActiveJaez();
            double ux, uy, vx, vy;
            // Without a usable first beam, the column rebar plan offsets are used unrotated (X
            // along the beam, Y across).
            if (!TryGetBeamPlanBasis(jz, out ux, out uy, out vx, out vy))
            {
                ux = 1; uy = 0; vx = 0; vy = 1;
            }

            // Distance from the first support to the current one along the beam; it offsets each
            // column's bars in X.
            double beamSum = 0.0;
            int nSup = _form.Spans + 1;
            for (int s = 1; s <= nSup; s++)
            {
                int colBelow, colAbove;
                ResolveSupportColumns(jz, s, out colBelow, out colAbove);
                if (colBelow > 0 || colAbove > 0)
                {
                    double zBeamTop;
                    // When no world Z can be found for the beam level, 0 is used, which places the
                    // column bars relative to world Z = 0.
                    if (!TryGetBeamTopWorldZ(jz, s, colBelow, colAbove, out zBeamTop))
                        zBeamTop = 0.0;

                    // The bars below are raised by the beam depth at that support (see
                    // TryDrawColumnStoreyAtSupport), while the bars above keep their plain offset
                    // from the beam top.
                    double hAtSup = BeamHeightAtSupport(s, sectionH);
                    if (_form.ShowSupportColumnRebarBelow && colBelow > 0)
                        TryDrawColumnStoreyAtSupport(main, colBelow, beamSum, sectionH,
                            zBeamTop, hAtSup, ux, uy, vx, vy, true);
                    if (_form.ShowSupportColumnRebarAbove && colAbove > 0)
                        TryDrawColumnStoreyAtSupport(main, colAbove, beamSum, sectionH,
                            zBeamTop, hAtSup, ux, uy, vx, vy, false);
                }

                if (s <= _form.Spans)
                    beamSum += _form.BeamLength[s];
            }
        }

        /// <summary>
        /// Grows the fit extents so shown columns stay in view: supportDepth becomes the tallest
        /// column below and aboveH the tallest column above. Strip-designer mode has no model and
        /// assumes 2.5 m for each toggled side.
        /// </summary>
        private void EstimateColumnFitExtents(
            double sectionH,
            ref double supportDepth, ref float aboveH)
        {
            supportDepth = Math.Max(supportDepth, Math.Max(0.45, sectionH * 0.6));
            if (!_form.ShowSupportColumnRebarBelow && !_form.ShowSupportColumnRebarAbove)
                return;

            // The fixed 2.5 is applied only to the side whose toggle is on.
            if (Myglobals.ItIsStripDesigner != 0)
            {
                if (_form.ShowSupportColumnRebarBelow)
                    supportDepth = Math.Max(supportDepth, 2.5);
                if (_form.ShowSupportColumnRebarAbove)
                    aboveH = Math.Max(aboveH, 2.5f);
                return;
            }

            // ResolveSupportColumns scans every model frame, and it runs per support here, in
            // DrawSupports and in BuildSupportColumnRebar, so a rebuild repeats the same lookups.
            JaezElements jz = TryGetActiveJaez();
            int nSup = _form.Spans + 1;
            for (int s = 1; s <= nSup; s++)
            {
                int colBelow, colAbove;
                ResolveSupportColumns(jz, s, out colBelow, out colAbove);
                if (_form.ShowSupportColumnRebarBelow && colBelow > 0)
                    supportDepth = Math.Max(supportDepth, ColumnClearHeight(colBelow));
                if (_form.ShowSupportColumnRebarAbove && colAbove > 0)
                    aboveH = Math.Max(aboveH, (float)ColumnClearHeight(colAbove));
            }
        }

        /// <summary>Column below and above a beam support (column-only frames, not beam bars).</summary>
        private static void ResolveSupportColumns(
            JaezElements jz, int supportIndex,
            out int colBelow, out int colAbove)
        {
            // Finds the columns below and above a support. If the Jaez support entry is itself a
            // column, that frame is the column below and its upper joint is the beam joint.
            // Otherwise the beam joint comes from the span beams and the column below is searched
            // for. The column above is always searched for, excluding the column below. Both stay
            // 0 when nothing matches.
            colBelow = 0;
            colAbove = 0;
            if (supportIndex < 1) return;
            int beamJoint = 0;
            if (jz != null && jz.SupportNO != null && supportIndex <= jz.SpanNumber + 1)
            {
                int suppFrame = 0;
                try { suppFrame = jz.SupportNO[supportIndex]; } catch { }
                // An out-of-range support entry throws inside the try and leaves suppFrame at 0,
                // which falls through to the beam-joint path.
                if (suppFrame > 0 && IsColumnFrame(suppFrame))
                {
                    colBelow = suppFrame;
                    try
                    {
                        int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(suppFrame);
                        int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(suppFrame);
                        double z1 = StructuralModelAnalysisBridge.GetZ(j1);
                        double z2 = StructuralModelAnalysisBridge.GetZ(j2);
                        // The higher joint of the column below is taken as the joint where the
                        // beam sits.
                        beamJoint = z2 >= z1 ? j2 : j1;
                    }
                    catch { }
                }
            }

            // Used when the support is not a column frame or its joints could not be read.
            if (beamJoint < 1)
                beamJoint = TryGetBeamSupportJoint(jz, supportIndex);

            if (beamJoint > 0)
            {
                if (colBelow < 1)
                    colBelow = FindColumnBelowAtJoint(beamJoint, 0);
                // Excluding colBelow keeps a single column from being reported both below and
                // above.
                colAbove = FindColumnAboveAtJoint(beamJoint, colBelow);
            }
        }

        /// <summary>
        /// A frame counts as a column when the model types it as 2, or when it rises more than 0.4
        /// m and its rise is more than 1.5 × its plan length. A 3 m rise over 0.5 m of plan
        /// qualifies; 0.5 m over 1 m does not. Model errors return false.
        /// </summary>
        private static bool IsColumnFrame(int frame)
        {
            if (frame < 1) return false;
            try
            {
                if (StructuralModelAnalysisBridge.GetFrameType(frame) == 2) return true;
                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frame);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frame);
                double dx = StructuralModelAnalysisBridge.GetX(j2) - StructuralModelAnalysisBridge.GetX(j1);
                double dy = StructuralModelAnalysisBridge.GetY(j2) - StructuralModelAnalysisBridge.GetY(j1);
                double dz = Math.Abs(StructuralModelAnalysisBridge.GetZ(j2) - StructuralModelAnalysisBridge.GetZ(j1));
                double plan = Math.Sqrt(dx * dx + dy * dy);
                return dz > 0.4 && dz > plan * 1.5;
            }
            catch { return false; }
        }

        /// <summary>
        /// Joint of the first beam at a support. For supports up to SpanNumber it is the start
        /// joint (j1) of that span's first beam, or j2 when the anystart entry is non-zero. For the
        /// final support it is the end joint (j2) of the last beam, or j1 when flagged. Missing
        /// data or errors return 0.
        /// </summary>
        private static int TryGetBeamSupportJoint(JaezElements jz, int supportIndex)
        {
            if (jz == null || jz.SpanNumber < 1) return 0;
            try
            {
                // The second condition also protects the fallback below from a null
                // SpanBeamsNumber only when it is not null; a null array there throws into the
                // catch.
                if (supportIndex <= jz.SpanNumber && jz.SpanBeamsNumber != null &&
                    jz.SpanBeamsNumber[supportIndex] >= 1)
                {
                    int beamFrame = jz.SpanBeams[supportIndex, 1];
                    int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(beamFrame);
                    int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(beamFrame);
                    // A non-zero anystart swaps which end of the frame counts as the span's start.
                    if (jz.anystart != null && jz.anystart[supportIndex] != 0)
                        return j2;
                    return j1;
                }
                // The final support takes the far end of the last span's last beam.
                int last = jz.SpanNumber;
                int nLast = jz.SpanBeamsNumber[last];
                if (nLast >= 1)
                {
                    int beamFrame = jz.SpanBeams[last, nLast];
                    int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(beamFrame);
                    int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(beamFrame);
                    if (jz.anystart != null && jz.anystart[last] != 0)
                        return j1;
                    return j2;
                }
            }
            catch { }
            return 0;
        }

        /// <summary>World Z of the beam level at this support (for vertical offset).</summary>
        private static bool TryGetBeamTopWorldZ(JaezElements jz, int supportIndex,
            int colBelow, int colAbove, out double zBeamTop)
        {
            // Beam level at a support in world Z: the top of the column below if there is one,
            // else the bottom of the column above, else the beam joint's Z. The value stays 0 and
            // false is returned when none of these is available or the model throws.
            zBeamTop = 0.0;
            try
            {
                // The column below is checked first; its upper joint is the beam's level even when
                // a column above also exists.
                if (colBelow > 0)
                {
                    int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(colBelow);
                    int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(colBelow);
                    double za = StructuralModelAnalysisBridge.GetZ(j1);
                    double zb = StructuralModelAnalysisBridge.GetZ(j2);
                    zBeamTop = Math.Max(za, zb);
                    return true;
                }
                if (colAbove > 0)
                {
                    int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(colAbove);
                    int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(colAbove);
                    double za = StructuralModelAnalysisBridge.GetZ(j1);
                    double zb = StructuralModelAnalysisBridge.GetZ(j2);
                    zBeamTop = Math.Min(za, zb);
                    return true;
                }
                int bj = TryGetBeamSupportJoint(jz, supportIndex);
                if (bj > 0)
                {
                    zBeamTop = StructuralModelAnalysisBridge.GetZ(bj);
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Column whose upper end meets the joint from below; excludeFrame 0 excludes nothing.
        /// </summary>
        private static int FindColumnBelowAtJoint(int beamJoint, int excludeFrame)
        {
            return FindColumnAtJoint(beamJoint, excludeFrame, false);
        }

        /// <summary>
        /// Column whose lower end meets the joint from above, skipping excludeFrame.
        /// </summary>
        private static int FindColumnAboveAtJoint(int beamJoint, int excludeFrame)
        {
            return FindColumnAtJoint(beamJoint, excludeFrame, true);
        }

        /// <summary>
        /// Returns the first column frame whose matching end lies within 2 cm of the joint in X, Y
        /// and Z. Above: the lower end is at the joint and the upper end is more than 1 mm higher.
        /// Below: the upper end is at the joint and the lower end is more than 1 mm lower. Every
        /// frame in the model is scanned; errors return 0.
        /// </summary>
        private static int FindColumnAtJoint(int beamJoint, int excludeFrame, bool wantAbove)
        {
            if (beamJoint < 1) return 0;
            try
            {
                double bx = StructuralModelAnalysisBridge.GetX(beamJoint);
                double by = StructuralModelAnalysisBridge.GetY(beamJoint);
                double bz = StructuralModelAnalysisBridge.GetZ(beamJoint);
                // Frame numbers run 1..count, matching the model's 1-based frame indexing.
                int nFrames = StructuralModelAnalysisBridge.GetFrameCount();
                for (int f = 1; f <= nFrames; f++)
                {
                    if (f == excludeFrame) continue;
                    if (!IsColumnFrame(f)) continue;
                    int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(f);
                    int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
                    double z1 = StructuralModelAnalysisBridge.GetZ(j1);
                    double z2 = StructuralModelAnalysisBridge.GetZ(j2);
                    // end and zEnd are the lower joint and its Z, farEnd and zFar the upper ones,
                    // whichever order the frame stores them in.
                    int end = z1 <= z2 ? j1 : j2;
                    int farEnd = z1 <= z2 ? j2 : j1;
                    double zEnd = Math.Min(z1, z2);
                    double zFar = Math.Max(z1, z2);
                    // For wantAbove the loop continues past non-matching frames and returns on the
                    // first match, so with duplicates the lowest-numbered frame wins.
                    if (wantAbove)
                    {
                        if (zFar <= bz + 0.001) continue;
                        if (Math.Abs(zEnd - bz) > 0.02) continue;
                        if (Math.Abs(StructuralModelAnalysisBridge.GetX(end) - bx) > 0.02) continue;
                        if (Math.Abs(StructuralModelAnalysisBridge.GetY(end) - by) > 0.02) continue;
                        return f;
                    }
                    // Reached only when wantAbove is false.
                    if (zEnd >= bz - 0.001) continue;
                    if (Math.Abs(zFar - bz) > 0.02) continue;
                    if (Math.Abs(StructuralModelAnalysisBridge.GetX(farEnd) - bx) > 0.02) continue;
                    if (Math.Abs(StructuralModelAnalysisBridge.GetY(farEnd) - by) > 0.02) continue;
                    return f;
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Depth at a support is the larger of the spans on either side, checked against the array
        /// bounds. Between spans of 0.5 and 0.7 it is 0.7. The last support sees only the span
        /// before it. When both are 5 cm or less, fallbackH is returned.
        /// </summary>
        private double BeamHeightAtSupport(int supportIndex, double fallbackH)
        {
            double hAtSup = 0.0;
            if (_form.SpanHeight != null)
            {
                if (supportIndex <= _form.Spans && supportIndex < _form.SpanHeight.Length &&
                    _form.SpanHeight[supportIndex] > hAtSup)
                    hAtSup = _form.SpanHeight[supportIndex];
                if (supportIndex > 1 && (supportIndex - 1) <= _form.Spans &&
                    (supportIndex - 1) < _form.SpanHeight.Length &&
                    _form.SpanHeight[supportIndex - 1] > hAtSup)
                    hAtSup = _form.SpanHeight[supportIndex - 1];
            }
            // The fallback is the full section depth passed by the caller.
            return hAtSup > 0.05 ? hAtSup : fallbackH;
        }

        /// <summary>
        /// Draws the rebar of one column storey at a support. It finds the Aamood element holding
        /// the column and the column's span index, then emits bars from the mirrored span group,
        /// then from the span's own group, and finally from any bars whose Z range overlaps the
        /// column when no group produced anything.
        /// </summary>
        private void TryDrawColumnStoreyAtSupport(MainForm main, int columnFrame,
            double beamSum, double sectionH, double zBeamTop, double hAtSupport,
            double ux, double uy, double vx, double vy, bool raiseByBeamHeight)
        {
            if (columnFrame < 1 || main == null) return;
            // Without an Aamood element for the column, nothing is drawn for this storey.
            int amIndex = ResolveAamoodIndexForColumn(main, columnFrame);
            if (amIndex < 1) return;

            AamoodElements am = main.AamoodElement[amIndex];
            if (am == null || am.SpanNumber < 1) return;
            int amSpans = am.SpanNumber;
            int amCol = FindAamoodSpanIndexForFrame(am, columnFrame);
            if (amCol < 1) return;
            // Mirrored index: with 4 spans, column span 1 maps to group 4. This is the first group
            // tried.
            int amSec = amSpans - amCol + 1;

            // For the column below, the bars are raised by the beam depth at the support, or by
            // the Aamood support width at the next index when that is above 5 cm; index errors
            // keep the beam depth.
            double hRaise = hAtSupport;
            if (raiseByBeamHeight && am.SupportWeidth != null)
            {
                try
                {
                    double wSup = am.SupportWeidth[amCol + 1];
                    if (wSup > 0.05) hRaise = wSup;
                }
                catch { }
            }
            // The column above is not raised, so its bars keep their offset from the beam level.
            if (!raiseByBeamHeight) hRaise = 0.0;

            // The count covers longitudinal bars plus stirrup segments, and only a total of zero
            // triggers the fallbacks below.
            int drawn = AddColumnLongBarsAtSupport(am, amSec, beamSum, sectionH,
                zBeamTop, hRaise, ux, uy, vx, vy);
            drawn += AddColumnStirrupsAtSupport(am, amSec, beamSum, sectionH,
                zBeamTop, hRaise, ux, uy, vx, vy);
            // The same-index group is tried only when it differs from the mirrored one.
            if (drawn == 0 && amSec != amCol)
            {
                drawn += AddColumnLongBarsAtSupport(am, amCol, beamSum, sectionH,
                    zBeamTop, hRaise, ux, uy, vx, vy);
                drawn += AddColumnStirrupsAtSupport(am, amCol, beamSum, sectionH,
                    zBeamTop, hRaise, ux, uy, vx, vy);
            }
            // Last resort: select bars by world-Z overlap with the column frame instead of by
            // group.
            if (drawn == 0)
            {
                AddColumnLongBarsByZOverlap(am, columnFrame, beamSum, sectionH,
                    zBeamTop, hRaise, ux, uy, vx, vy);
                AddColumnStirrupsByZOverlap(am, columnFrame, beamSum, sectionH,
                    zBeamTop, hRaise, ux, uy, vx, vy);
            }
        }

        /// <summary>
        /// Looks up the Aamood element first by the name the model stores for the frame, then by
        /// scanning every element's span beam lists for the frame. Returns 0 when neither finds it.
        /// </summary>
        private static int ResolveAamoodIndexForColumn(MainForm main, int columnFrame)
        {
            if (main == null || columnFrame < 1) return 0;
            try
            {
                // A lookup failure here falls through to the linear scan.
                string aamName = StructuralModelAnalysisBridge.GetFrameInAamood(columnFrame);
                if (!string.IsNullOrEmpty(aamName))
                {
                    int idx = GlPreviewScope.FindAamoodByName(main, aamName);
                    if (idx >= 1) return idx;
                }
            }
            catch { }

            // The scan covers elements 1..Aamood.Number and skips empty ones.
            if (main.AamoodElement == null) return 0;
            for (int i = 1; i <= Aamood.Number; i++)
            {
                AamoodElements am = main.AamoodElement[i];
                if (am == null || am.SpanNumber < 1) continue;
                if (FindAamoodSpanIndexForFrame(am, columnFrame) >= 1)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// First Aamood span (1-based) whose beam list contains the frame, or 0 when none does or
        /// the lists are missing.
        /// </summary>
        private static int FindAamoodSpanIndexForFrame(AamoodElements am, int columnFrame)
        {
            if (am == null || columnFrame < 1 || am.SpanNumber < 1) return 0;
            if (am.SpanBeams == null || am.SpanBeamsNumber == null) return 0;
            for (int c = 1; c <= am.SpanNumber; c++)
            {
                int n = am.SpanBeamsNumber[c];
                for (int k = 1; k <= n; k++)
                {
                    if (am.SpanBeams[c, k] == columnFrame)
                        return c;
                }
            }
            return 0;
        }

        /// <summary>
        /// Converts a world Z to design Z (downward from the section top, beam-local). With no
        /// raise, design z = zBeamTop − zW: a point 1.5 above a beam top at 3.0 gives −1.5, which
        /// is above the section. With a raise, a point exactly at zBeamTop lands at design z =
        /// sectionH − hRaise, which is GL height hRaise, the top of the beam at that support.
        /// </summary>
        private static double ColumnWorldZToDesignZ(double zW, double zBeamTop, double sectionH,
            double hRaise)
        {
            // A raise of 1e-6 or less is treated as zero.
            if (hRaise <= 1e-6) return zBeamTop - zW;
            return sectionH + (zBeamTop - zW) - hRaise;
        }

        /// <summary>
        /// Emits every longitudinal bar of the Aamood element whose group equals groupId and
        /// returns how many were emitted.
        /// </summary>
        private int AddColumnLongBarsAtSupport(AamoodElements am, int groupId, double beamSum,
            double sectionH, double zBeamTop, double hRaise, double ux, double uy, double vx, double vy)
        {
            int nBars = 0;
            if (am == null || am.ReinforcementBarNumberD < 1) return 0;
            for (int j = 1; j <= am.ReinforcementBarNumberD; j++)
            {
                if (am.ReinforcementInGroupD == null || am.ReinforcementInGroupD[j] != groupId)
                    continue;
                if (EmitColumnLongBar(am, j, beamSum, sectionH, zBeamTop, hRaise, ux, uy, vx, vy))
                    nBars++;
            }
            return nBars;
        }

        private int AddColumnStirrupsAtSupport(AamoodElements am, int groupId, double beamSum,
            double sectionH, double zBeamTop, double hRaise, double ux, double uy, double vx, double vy)
        {
            int nBars = 0;
            if (am == null || am.stirrupsNumber < 1) return 0;
            for (int j = 1; j <= am.stirrupsNumber; j++)
            {
                if (am.stirrupInSpan == null || am.stirrupInSpan[j] != groupId)
                    continue;
                nBars += EmitColumnStirrup(am, j, beamSum, sectionH, zBeamTop, hRaise,
                    ux, uy, vx, vy);
            }
            return nBars;
        }

        /// <summary>
        /// Fallback selection: bars whose first-two-point Z range overlaps the column's world Z
        /// range with 5 cm of slack. It returns nothing, so its caller does not count these.
        /// </summary>
        private void AddColumnLongBarsByZOverlap(AamoodElements am, int columnFrame,
            double beamSum, double sectionH, double zBeamTop, double hRaise,
            double ux, double uy, double vx, double vy)
        {
            if (am == null || am.ReinforcementBarNumberD < 1) return;
            double zLo, zHi;
            if (!TryColumnWorldZRange(columnFrame, out zLo, out zHi)) return;
            for (int j = 1; j <= am.ReinforcementBarNumberD; j++)
            {
                if (am.ReinforcementPointNumbersD == null || am.ReinforcementPointNumbersD[j] < 2)
                    continue;
                double b1 = am.ReinforcementPointZRD[j, 1];
                double b2 = am.ReinforcementPointZRD[j, 2];
                double barLo = Math.Min(b1, b2), barHi = Math.Max(b1, b2);
                // A bar from 2.9 to 6.1 overlaps a column from 3.0 to 6.0; one from 6.1 to 9.0
                // lies beyond the 5 cm slack and is skipped.
                if (barHi < zLo - 0.05 || barLo > zHi + 0.05) continue;
                EmitColumnLongBar(am, j, beamSum, sectionH, zBeamTop, hRaise, ux, uy, vx, vy);
            }
        }

        /// <summary>
        /// Stirrups are selected by their first point's Z alone, with the same 5 cm slack.
        /// </summary>
        private void AddColumnStirrupsByZOverlap(AamoodElements am, int columnFrame,
            double beamSum, double sectionH, double zBeamTop, double hRaise,
            double ux, double uy, double vx, double vy)
        {
            if (am == null || am.stirrupsNumber < 1) return;
            double zLo, zHi;
            if (!TryColumnWorldZRange(columnFrame, out zLo, out zHi)) return;
            for (int j = 1; j <= am.stirrupsNumber; j++)
            {
                int np = am.stirrupPointNumbers != null ? am.stirrupPointNumbers[j] : 0;
                if (np < 2) continue;
                double z1 = am.stirrupPointZR[j, 1];
                // Only point 1 is tested, so a stirrup is kept or dropped as a whole.
                if (z1 < zLo - 0.05 || z1 > zHi + 0.05) continue;
                EmitColumnStirrup(am, j, beamSum, sectionH, zBeamTop, hRaise, ux, uy, vx, vy);
            }
        }

        /// <summary>
        /// World Z range of a column frame; false when it is 5 cm or shorter, missing, or the model
        /// throws.
        /// </summary>
        private static bool TryColumnWorldZRange(int columnFrame, out double zLo, out double zHi)
        {
            zLo = zHi = 0;
            if (columnFrame < 1) return false;
            try
            {
                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(columnFrame);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(columnFrame);
                double z1 = StructuralModelAnalysisBridge.GetZ(j1);
                double z2 = StructuralModelAnalysisBridge.GetZ(j2);
                zLo = Math.Min(z1, z2);
                zHi = Math.Max(z1, z2);
                // Lows and highs are ordered, so callers need not care about the joint order.
                return zHi - zLo > 0.05;
            }
            catch { return false; }
        }

        /// <summary>
        /// Emits one straight vertical segment from point 1's plan position, running between the
        /// design Z of points 1 and 2. Any further points are not read. The result is not pickable
        /// (tag 0) and, unlike beam bars, its Z is not clamped to the section.
        /// </summary>
        private bool EmitColumnLongBar(AamoodElements am, int j, double beamSum, double sectionH,
            double zBeamTop, double hRaise, double ux, double uy, double vx, double vy)
        {
            if (am.ReinforcementPointNumbersD == null || am.ReinforcementPointNumbersD[j] < 2)
                return false;

            double diamM = (am.ReinforcementDiameterD != null && am.ReinforcementDiameterD[j] > 0
                ? am.ReinforcementDiameterD[j] : 12) / 1000.0;
            // Plan offset of the bar inside the column section, in the Aamood element's own plan
            // axes.
            double dx = am.ReinforcementPointXRD[j, 1];
            double dy = am.ReinforcementPointYRD[j, 1];
            // Projection onto the beam basis. With u = (0, 1), v = (−1, 0), offset (0.1, 0.2) and
            // beamSum 4: localX = 4 + 0.2 = 4.2 and localY = −0.1.
            double localX = beamSum + dx * ux + dy * uy;
            double localY = dx * vx + dy * vy;
            // Both ends use the same beam level and raise, so the segment keeps its world length.
            double zTop = ColumnWorldZToDesignZ(am.ReinforcementPointZRD[j, 1], zBeamTop, sectionH, hRaise);
            double zBot = ColumnWorldZToDesignZ(am.ReinforcementPointZRD[j, 2], zBeamTop, sectionH, hRaise);
            float gx0, gy0, gz0, gx1, gy1, gz1;
            ToGl(localX, localY, zTop, sectionH, out gx0, out gy0, out gz0);
            ToGl(localX, localY, zBot, sectionH, out gx1, out gy1, out gz1);
            BarGL bar = BarGL.FromEndpoints(gx0, gy0, gz0, gx1, gy1, gz1, diamM,
                BarGL.Kind.Longitudinal);
            // Tag 0 and detail index 0 keep column rebar out of picking, rectangle selection and
            // highlighting.
            bar.PickTag = 0;
            bar.BarDIndex = 0;
            bar.Create();
            _bars.Add(bar);
            return true;
        }

        /// <summary>
        /// Emits a stirrup as a closed loop of straight segments, each point joined to the next and
        /// the last back to the first, and returns the segment count. Points are mapped like
        /// longitudinal bars, but every point keeps its own Z.
        /// </summary>
        private int EmitColumnStirrup(AamoodElements am, int j, double beamSum, double sectionH,
            double zBeamTop, double hRaise, double ux, double uy, double vx, double vy)
        {
            int np = am.stirrupPointNumbers != null ? am.stirrupPointNumbers[j] : 0;
            if (np < 2) return 0;
            double diamM = (am.stirrupDiameter != null && am.stirrupDiameter[j] > 0
                ? am.stirrupDiameter[j] : 8) / 1000.0;
            int segs = 0;
            for (int k = 1; k <= np; k++)
            {
                // Wrap-around: for np = 4, edges are 1-2, 2-3, 3-4 and 4-1.
                int k2 = (k < np) ? k + 1 : 1;
                double x1p, y1p, x2p, y2p;
                MapColumnPlanToBeamLocal(am.stirrupPointXR[j, k], am.stirrupPointYR[j, k],
                    beamSum, ux, uy, vx, vy, out x1p, out y1p);
                MapColumnPlanToBeamLocal(am.stirrupPointXR[j, k2], am.stirrupPointYR[j, k2],
                    beamSum, ux, uy, vx, vy, out x2p, out y2p);
                double z1 = ColumnWorldZToDesignZ(am.stirrupPointZR[j, k], zBeamTop, sectionH, hRaise);
                double z2 = ColumnWorldZToDesignZ(am.stirrupPointZR[j, k2], zBeamTop, sectionH, hRaise);
                float gx0, gy0, gz0, gx1, gy1, gz1;
                ToGl(x1p, y1p, z1, sectionH, out gx0, out gy0, out gz0);
                ToGl(x2p, y2p, z2, sectionH, out gx1, out gy1, out gz1);
                BarGL bar = BarGL.FromEndpoints(gx0, gy0, gz0, gx1, gy1, gz1, diamM,
                    BarGL.Kind.Stirrup);
                // Column stirrups are not pickable and are not clamped to the beam section.
                bar.PickTag = 0;
                bar.BarDIndex = 0;
                bar.Create();
                _bars.Add(bar);
                segs++;
            }
            return segs;
        }

        /// <summary>
        /// Projects a plan offset onto the beam's u/v basis and shifts it by the support's distance
        /// along the beam; the same arithmetic as in EmitColumnLongBar.
        /// </summary>
        private static void MapColumnPlanToBeamLocal(double dx, double dy, double beamSum,
            double ux, double uy, double vx, double vy,
            out double localX, out double localY)
        {
            localX = beamSum + dx * ux + dy * uy;
            localY = dx * vx + dy * vy;
        }

        /// <summary>World planimetry axis along beam AAM (+AAM X) and cross-beam (+AAM Y).</summary>
        private static bool TryGetBeamPlanBasis(JaezElements jz,
            out double ux, out double uy, out double vx, out double vy)
        {
            // Unit plan direction of the first beam of the first span (u) and its left
            // perpendicular (v). Example: a beam from (0, 0) to (3, 4) gives u = (0.6, 0.8) and v
            // = (−0.8, 0.6). With no beam, a zero-length beam or a model error, the identity basis
            // is kept and false is returned.
            ux = 1; uy = 0; vx = 0; vy = 1;
            if (jz == null) return false;

            // Only span 1's first beam is used, so a beam that changes direction along its spans
            // is mapped with one basis throughout.
            int beamFrame = 0;
            if (jz.SpanNumber >= 1 && jz.SpanBeamsNumber != null &&
                jz.SpanBeamsNumber[1] >= 1)
                beamFrame = jz.SpanBeams[1, 1];
            if (beamFrame < 1) return false;

            try
            {
                int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(beamFrame);
                int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(beamFrame);
                double dx = StructuralModelAnalysisBridge.GetX(j2) - StructuralModelAnalysisBridge.GetX(j1);
                double dy = StructuralModelAnalysisBridge.GetY(j2) - StructuralModelAnalysisBridge.GetY(j1);
                double len = Math.Sqrt(dx * dx + dy * dy);
                if (len < 1e-9) return false;
                ux = dx / len;
                uy = dy / len;
                // Left perpendicular to beam axis in plan: (-uy, ux).
                vx = -uy;
                vy = ux;

                // An anystart value of 2 on span 1 reverses both axes, which matches a beam
                // entered from its end joint.
                if (jz.anystart != null && jz.anystart[1] == 2)
                {
                    ux = -ux; uy = -uy;
                    vx = -vx; vy = -vy;
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>Replaces corners with short filleted arcs (ETABS-like beam-bar drawing).</summary>
        private static List<double[]> SmoothPolylineCorners(List<double[]> pts, double radius, int arcSegs)
        {
            // Delegates to the shared rebar geometry helper; the returned list may be null or
            // shorter than two points, which the caller handles.
            return GlRebarGeometry.SmoothPolylineCorners(pts, radius, arcSegs);
        }

        /// <summary>Draws stirrup centerline with filleted corners at bend angles.</summary>
        private void AddStirrupGl(Stirrups st, double diamM, double sectionH, int stirrupIndex)
        {
            // Stirrup segments carry the negated stirrup index as their pick tag, so picking can
            // tell them from bar groups; index 0 gives 0 and is not pickable.
            int pickTag = stirrupIndex > 0 ? -stirrupIndex : 0;

            bool drawn = false;
            // The rounded path is tried only when the first four points are all off the detail
            // strip, because the helper builds the loop from those four points alone.
            if (st.PointNumbers >= 4 &&
                !IsDetailStripY(st.PointYR[1]) && !IsDetailStripY(st.PointYR[2]) &&
                !IsDetailStripY(st.PointYR[3]) && !IsDetailStripY(st.PointYR[4]))
            {
                List<double[]> smooth = BuildRoundedStirrupPolyline(st, diamM);
                if (smooth != null && smooth.Count >= 2)
                {
                    for (int p = 0; p < smooth.Count - 1; p++)
                        AddStirrupSegmentGl(smooth[p], smooth[p + 1], diamM, sectionH, pickTag);
                    drawn = true;
                }
            }

            // Fallback: straight segments between consecutive points, skipping any segment with an
            // end on the detail strip, plus a closing segment from the last point to the first
            // when there are at least three points.
            if (!drawn)
            {
                for (int i = 1; i < st.PointNumbers; i++)
                {
                    if (IsDetailStripY(st.PointYR[i]) || IsDetailStripY(st.PointYR[i + 1])) continue;
                    AddStirrupSegmentGl(st.PointXR[i], st.PointYR[i], st.PointZR[i],
                                        st.PointXR[i + 1], st.PointYR[i + 1], st.PointZR[i + 1],
                                        diamM, sectionH, pickTag);
                }
                // The closing segment is also skipped when either of its ends is on the detail
                // strip.
                if (st.PointNumbers >= 3)
                {
                    int last = st.PointNumbers;
                    if (!IsDetailStripY(st.PointYR[last]) && !IsDetailStripY(st.PointYR[1]))
                    {
                        AddStirrupSegmentGl(st.PointXR[last], st.PointYR[last], st.PointZR[last],
                                            st.PointXR[1], st.PointYR[1], st.PointZR[1],
                                            diamM, sectionH, pickTag);
                    }
                }
            }

            // Hooks are added from the first four points whenever there are at least four,
            // whichever path drew the loop.
            if (st.PointNumbers >= 4)
                AddStirrupClosingHooksGl(st, diamM, sectionH, pickTag);
        }

        /// <summary>
        /// Adds the two closing-hook legs from the shared geometry helper, or nothing when the
        /// helper declines.
        /// </summary>
        private void AddStirrupClosingHooksGl(Stirrups st, double diamM, double sectionH, int pickTag)
        {
            double[] a0, a1, b0, b1;
            if (!GlRebarGeometry.TryBuildStirrupClosingHooks(
                    st.PointXR[1], st.PointYR[1], st.PointYR[2], st.PointYR[3], st.PointYR[4],
                    st.PointZR[1], st.PointZR[2], st.PointZR[3], st.PointZR[4],
                    diamM, out a0, out a1, out b0, out b1))
                return;

            AddStirrupSegmentGl(a0, a1, diamM, sectionH, pickTag);
            AddStirrupSegmentGl(b0, b1, diamM, sectionH, pickTag);
        }

        /// <summary>
        /// Clamps both ends' Z into 0..sectionH (Y is left as is), converts them to GL and appends
        /// one stirrup BarGL with the given pick tag.
        /// </summary>
        private void AddStirrupSegmentGl(double xA, double yA, double zA,
                                         double xB, double yB, double zB,
                                         double diamM, double sectionH, int pickTag)
        {
            // Clamping keeps stirrup ends inside the drawn concrete depth, matching the clamp
            // applied to longitudinal bars.
            if (zA < 0) zA = 0;
            if (zB < 0) zB = 0;
            if (zA > sectionH) zA = sectionH;
            if (zB > sectionH) zB = sectionH;
            float gx0, gy0, gz0, gx1, gy1, gz1;
            ToGl(xA, yA, zA, sectionH, out gx0, out gy0, out gz0);
            ToGl(xB, yB, zB, sectionH, out gx1, out gy1, out gz1);
            BarGL bar = BarGL.FromEndpoints(gx0, gy0, gz0, gx1, gy1, gz1, diamM, BarGL.Kind.Stirrup);
            bar.PickTag = pickTag;
            bar.Create();
            _bars.Add(bar);
        }

        private void AddStirrupSegmentGl(double[] a, double[] b, double diamM, double sectionH, int pickTag)
        {
            AddStirrupSegmentGl(a[0], a[1], a[2], b[0], b[1], b[2], diamM, sectionH, pickTag);
        }

        /// <summary>
        /// Passes points 1–4 to the helper; the caller has already checked that the stirrup has at
        /// least four points.
        /// </summary>
        private static List<double[]> BuildRoundedStirrupPolyline(Stirrups st, double diamM)
        {
            return GlRebarGeometry.BuildRoundedStirrupPolyline(
                st.PointXR[1], st.PointYR[1], st.PointYR[2], st.PointYR[3], st.PointYR[4],
                st.PointZR[1], st.PointZR[2], st.PointZR[3], st.PointZR[4], diamM);
        }

        /// <summary>
        /// Frees each segment's GL list and empties the collection. Callers make the context
        /// current first, and the list is cleared even if some entries were null.
        /// </summary>
        private void DisposeBars()
        {
            for (int i = 0; i < _bars.Count; i++)
                if (_bars[i] != null) _bars[i].DisposeList();
            _bars.Clear();
        }

        /// <summary>
        /// Deletes the concrete list when one exists and always resets the field to zero, so a
        /// second call does nothing.
        /// </summary>
        private void DisposeConcreteList()
        {
            if (_concreteList != 0)
            {
                try { Gl.glDeleteLists(_concreteList, 1); }
                catch { }
                _concreteList = 0;
            }
        }

        // ---------------------------------------------------------- input

        private void Host_MouseDown(object sender, MouseEventArgs e)
        {
            // Tells the hosting viewport that this view is active; failures are ignored. All drag,
            // rectangle and grip state is then reset so nothing carries over from an earlier
            // gesture.
            try { Classes.ViewHosting.ViewportControl.ActivateFromEmbeddedTool(_form); }
            catch { }
            // _dragging is set first and cleared again below for a right press, whose menu is
            // handled on release.
            _dragging = true;
            _dragButton = e.Button;
            _lastMx = e.X;
            _lastMy = e.Y;
            _downMx = e.X;
            _downMy = e.Y;
            _leftMoved = false;
            _rightMoved = false;
            _selRectActive = false;
            _selRectMoved = false;
            _gripDragging = false;
            _gripDidMove = false;
            _orbitDrag = false;
            _panDrag = false;

            // The modifier is read at press time; releasing Shift mid-drag does not switch the
            // mode.
            bool shift = (Control.ModifierKeys & Keys.Shift) != 0;

            // Right press only focuses the host. ShowGlRightClickContextMenu runs on release when
            // the mouse has not moved.
            if (e.Button == MouseButtons.Right)
            {
                _dragging = false;
                try { _host.Focus(); }
                catch { }
            }
            else if (e.Button == MouseButtons.Middle && shift)
            {
                // Shift + middle starts an orbit. The mode is set here, but draft rendering starts
                // only on the first real move.
                _orbitDrag = true;
                _host.Cursor = Cursors.SizeAll;
                try { _host.Focus(); }
                catch { }
            }
            else if (e.Button == MouseButtons.Middle)
            {
                // Middle without Shift starts a pan.
                _panDrag = true;
                _host.Cursor = Cursors.Hand;
                try { _host.Focus(); }
                catch { }
            }
            else
            {
                // A left press on a grip captures it and returns before any rectangle starts. The
                // cursor shows vertical arrows for tip grips (Z edits) and horizontal arrows
                // otherwise (X edits).
                if (e.Button == MouseButtons.Left)
                {
                    GlVertexGrip hookGrip;
                    // Hit-testing recollects grips and rebuilds the projection matrices on every
                    // press.
                    if (TryHitVertexGrip(e.X, e.Y, out hookGrip))
                    {
                        _gripDragging = true;
                        _activeGrip = hookGrip;
                        _host.Cursor = hookGrip.IsTip ? Cursors.SizeNS : Cursors.SizeWE;
                        try { _host.Focus(); }
                        catch { }
                        return;
                    }

                    // Any other left press starts a zero-size rubber band at the press point; it
                    // becomes visible only after a 3 px drag.
                    _selRectActive = true;
                    _selRectX0 = _selRectX1 = e.X;
                    _selRectY0 = _selRectY1 = e.Y;
                }
                try { _host.Focus(); }
                catch { }
            }
        }

        /// <summary>
        /// Dispatches moves by state. A grip drag edits the model live. Without a button held it
        /// runs a throttled grip hover test. Otherwise it orbits, pans, or grows the rubber band
        /// from the pixel delta.
        /// </summary>
        private void Host_MouseMove(object sender, MouseEventArgs e)
        {
            // A grip drag maps the cursor back to a design X or Z, pushes it to the form, and
            // rebuilds all bar geometry on each move event.
            if (_gripDragging && _dragButton == MouseButtons.Left)
            {
                // A 1 px threshold decides whether the release counts as an edit for
                // FinishGlVertexGrip.
                if (Math.Abs(e.X - _downMx) > 1 || Math.Abs(e.Y - _downMy) > 1)
                    _gripDidMove = true;
                double xDes, zDes;
                // The mapping fails when the ray is parallel to the constraint plane; the model is
                // then left unchanged for this event.
                if (TryMapGripDragToDesign(e.X, e.Y, _activeGrip, out xDes, out zDes))
                {
                    _form.ApplyGlVertexGrip(_activeGrip.GroupIndex, _activeGrip.BarDIndex,
                        _activeGrip.PointIndex, xDes, zDes, _activeGrip.BarDOnly);
                    // Only bars are rebuilt; the concrete list and the camera stay as they are.
                    RebuildBarsKeepCamera();
                }
                _lastMx = e.X;
                _lastMy = e.Y;
                return;
            }

            // Hover path: at most one grip hit-test per 40 ms, with the same wrap-around handling
            // as TryBeginNavRender; only the cursor shape changes.
            if (!_dragging)
            {
                int tick = Environment.TickCount;
                // A zero tick means "never tested", so the first hover always runs.
                if (_lastHoverGripTick != 0 &&
                    unchecked(tick - _lastHoverGripTick) >= 0 &&
                    unchecked(tick - _lastHoverGripTick) < HoverGripMinMs)
                    return;
                _lastHoverGripTick = tick;
                GlVertexGrip grip;
                if (TryHitVertexGrip(e.X, e.Y, out grip))
                    _host.Cursor = grip.IsTip ? Cursors.SizeNS : Cursors.SizeWE;
                else
                    _host.Cursor = Cursors.Default;
                return;
            }

            // Deltas are taken from the last handled move, so skipped events do not lose motion.
            int dx = e.X - _lastMx;
            int dy = e.Y - _lastMy;
            if (dx == 0 && dy == 0)
                return;
            _lastMx = e.X;
            _lastMy = e.Y;

            // Orbit always leaves elevation mode, because an orthographic front view has no
            // meaning once yaw and pitch change.
            if (_orbitDrag)
            {
                BeginCameraNav();
                ExitFrontElevationToPerspective();
                // A rightward drag raises yaw; a downward drag raises pitch, which lifts the eye
                // because forward Y = sin(pitch).
                _yaw += dx * OrbitDegPerPixel;
                _pitch += dy * OrbitDegPerPixel;
                // The ±89 degree clamp keeps forward away from the fixed +Y up hint in gluLookAt.
                if (_pitch > 89f) _pitch = 89f;
                if (_pitch < -89f) _pitch = -89f;
                if (TryBeginNavRender())
                    Render();
                return;
            }

            // The pan applies every move immediately, while redraws are throttled to one per 15
            // ms.
            if (_panDrag)
            {
                BeginCameraNav();
                ApplyPanPixels(dx, dy);
                if (TryBeginNavRender())
                    Render();
                return;
            }

            // The left-drag threshold is 3 px from the press point; after that the rectangle
            // counts as moved and is redrawn on every move.
            if (_dragButton == MouseButtons.Left)
            {
                // Once set, _leftMoved stays true even if the cursor returns to the press point,
                // so the release is no longer treated as a click.
                if (Math.Abs(e.X - _downMx) > 3 || Math.Abs(e.Y - _downMy) > 3)
                    _leftMoved = true;
                if (_selRectActive)
                {
                    _selRectX1 = e.X;
                    _selRectY1 = e.Y;
                    if (_leftMoved) _selRectMoved = true;
                    // Each rectangle move triggers a full-quality render, not a throttled one.
                    Render();
                }
                return;
            }
        }

        /// <summary>Pan: middle-drag moves the view with the cursor.</summary>
        private void ApplyPanPixels(int dx, int dy)
        {
            // Moves the target so the scene follows the cursor. Speed scales with the distance and
            // is normalised to a 900 px tall view: at distance 8 and height 450, each pixel moves
            // 8 × 0.0018 × 2 = 0.0288 units.
            int ch = Math.Max(2, _host.ClientSize.Height);
            // ch is clamped to at least 2, so the height ratio never divides by zero.
            float scale = _distance * PanScale * (900f / ch);
            float rx, ry, rz, ux2, uy2, uz, fx, fy, fz;
            GetCameraAxes(out rx, out ry, out rz, out ux2, out uy2, out uz, out fx, out fy, out fz);
            // The double negation adds +dx × scale along the right vector and +dy × scale along
            // the up vector.
            float panX = -dx;
            float panY = -dy;
            // All three target coordinates move together; the eye follows because ApplyCamera
            // derives it from the target.
            _tx -= rx * (panX * scale) + ux2 * (panY * scale);
            _ty -= ry * (panX * scale) + uy2 * (panY * scale);
            _tz -= rz * (panX * scale) + uz * (panY * scale);
        }

        /// <summary>
        /// Ends the current gesture. It finishes a grip edit, ends camera navigation, shows the
        /// right-click menu, applies rectangle selection, or treats a short left click as a pick
        /// with double-click, Ctrl (add), Shift (single detail bar) and clear-on-miss handling.
        /// </summary>
        private void Host_MouseUp(object sender, MouseEventArgs e)
        {
            // A grip release tells the form whether anything moved, then rebuilds the bars from
            // the form's final data.
            if (_gripDragging && e.Button == MouseButtons.Left)
            {
                bool moved = _gripDidMove;
                _gripDragging = false;
                _gripDidMove = false;
                _dragging = false;
                _selRectActive = false;
                _host.Cursor = Cursors.Default;
                // FinishGlVertexGrip runs before the rebuild so the bars reflect the form's
                // committed state.
                _form.FinishGlVertexGrip(moved);
                RebuildBarsKeepCamera();
                return;
            }

            // Read before the flags are cleared; EndCameraNav relies on _navActive to decide
            // whether a final full-quality frame is needed.
            bool wasNavDrag = _navActive || _orbitDrag || _panDrag;
            _orbitDrag = false;
            _panDrag = false;
            _host.Cursor = Cursors.Default;

            // Right release: the menu appears only if the cursor stayed within 3 px of the press
            // point, and a frame is rendered in either case.
            if (e.Button == MouseButtons.Right)
            {
                // The same 3 px tolerance is used for left clicks.
                bool noPaneMove = Math.Abs(e.X - _downMx) <= 3 && Math.Abs(e.Y - _downMy) <= 3;
                _dragging = false;
                _rightMoved = false;
                if (noPaneMove)
                    ShowGlRightClickContextMenu(e.X, e.Y);
                try { Render(); }
                catch { }
                return;
            }

            // Everything needed for selection is copied before the drag fields are reset, because
            // the selection handlers below may cause re-renders.
            bool prevDragButtonLeft = _dragButton == MouseButtons.Left;
            bool leftMoved = _leftMoved;
            bool selRectMoved = _selRectActive && _selRectMoved;
            int sx0 = _selRectX0, sy0 = _selRectY0, sx1 = _selRectX1, sy1 = _selRectY1;

            _dragging = false;
            _selRectActive = false;
            _selRectMoved = false;

            // An orbit or pan release never selects anything.
            if (wasNavDrag)
            {
                EndCameraNav();
                return;
            }
            // Releases of other buttons, or a left release after a non-left press, only redraw.
            if (!prevDragButtonLeft || e.Button != MouseButtons.Left)
            {
                Render();
                return;
            }

            bool ctrl = (Control.ModifierKeys & Keys.Control) != 0;
            bool shift = (Control.ModifierKeys & Keys.Shift) != 0;
            // Ctrl adds to the selection only without Shift; Ctrl + Shift acts as a replacing
            // click.
            bool selAdd = ctrl && !shift;

            // A rubber band that passed the threshold selects by rectangle and skips point
            // picking.
            if (selRectMoved)
            {
                List<int> groups = CollectGroupsInScreenRect(sx0, sy0, sx1, sy1);
                _form.ApplyGlBarRectSelection(groups, selAdd);
                Render();
                return;
            }

            // A left drag without a rectangle (for example a grip press that captured nothing) is
            // not treated as a click.
            if (leftMoved)
            {
                Render();
                return;
            }

            int pickTag, barDIdx;
            // Example: clicking the same group twice within 400 ms opens its specs on the second
            // click; the first click still applies the normal selection.
            if (TryPickRebar(e.X, e.Y, out pickTag, out barDIdx))
            {
                DateTime now = DateTime.UtcNow;
                // The last tag and time are updated on every pick, so a third quick click on the
                // same tag also counts as a double click.
                bool isDouble = pickTag == _lastPickTag &&
                    (now - _lastPickUtc).TotalMilliseconds <= GlDoubleClickMs;
                _lastPickTag = pickTag;
                _lastPickUtc = now;

                // Positive tags are bar groups. Shift without Ctrl selects just the hit detail
                // bar, replacing the current selection.
                if (pickTag > 0)
                {
                    // The double-click check runs first, so Shift or Ctrl are ignored on a double
                    // click.
                    if (isDouble)
                        _form.OpenGlBarSpecs(pickTag);
                    else if (shift && !ctrl && barDIdx > 0)
                        _form.ApplyGlBarDSelection(barDIdx, false);
                    else
                        _form.ApplyGlBarSelection(pickTag, selAdd);
                }
                else
                {
                    // Negative tags are stirrups; the index is restored by negation.
                    int stIdx = -pickTag;
                    if (isDouble)
                        _form.OpenGlStirrupSpecs(stIdx);
                    else
                        _form.ApplyGlStirrupSelection(stIdx, selAdd);
                }
            }
            else if (!selAdd)
            {
                // A click on empty space without Ctrl clears both bar and stirrup selections; with
                // Ctrl it only refreshes the selection display.
                _form.ApplyGlBarSelection(0, false);
                _form.ApplyGlStirrupSelection(0, false);
            }
            else
                _form.UpdateGlSelectionHud();
        }

        /// <summary>
        /// Right-click on a bar selects its group alone and opens the form's hook menu at the click
        /// point. Right-click on a stirrup only selects it. A miss does nothing.
        /// </summary>
        private void ShowGlRightClickContextMenu(int mx, int my)
        {
            if (_form == null || _host == null) return;
            try
            {
                int pickTag, barDIdx;
                if (!TryPickRebar(mx, my, out pickTag, out barDIdx))
                    return;

                // pickTag is never 0 here, because TryPickRebar returns false when nothing is hit.
                if (pickTag > 0)
                {
                    _form.ApplyGlBarSelection(pickTag, false);
                    _form.ShowBarHookContextMenu(_host, new Point(mx, my));
                }
                else if (pickTag < 0)
                    _form.ApplyGlStirrupSelection(-pickTag, false);
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds only bar segments and highlights after a data edit, keeping the concrete list
        /// and the camera; it needs a current context to free and create lists.
        /// </summary>
        private void RebuildBarsKeepCamera()
        {
            if (!IsReady) return;
            try
            {
                if (!BindGl()) return;
                DisposeBars();
                BuildBars();
                ApplyHighlightFromForm();
                Render();
            }
            catch { }
        }

        /// <summary>
        /// Called after the form changes selection elsewhere, so the highlights and grips match
        /// without rebuilding geometry.
        /// </summary>
        public void SyncSelectionHighlight()
        {
            ApplyHighlightFromForm();
            Render();
        }

        /// <summary>
        /// Sets each segment's highlight from the form. When any detail bar is selected, only
        /// segments whose detail index is selected light up (stirrups included in that mode only
        /// through that index). Otherwise bar segments follow their group's Selected flag and
        /// stirrup segments their stirrup's flag.
        /// </summary>
        private void ApplyHighlightFromForm()
        {
            _selectedGroup = 0;
            bool anyBarD = false;
            // One selected detail bar is enough to switch the whole view into detail-bar mode.
            for (int i = 1; i <= _form.ReinforcementBarNumberD; i++)
            {
                ReinforcementBarsD rd = _form.ReinforcementBarD[i];
                if (rd != null && rd.Selected == 1) { anyBarD = true; break; }
            }

            // Runs over every segment, so the cost grows with the number of drawn segments.
            for (int i = 0; i < _bars.Count; i++)
            {
                if (_bars[i] == null) continue;
                int tag = _bars[i].PickTag;
                bool sel = false;
                // In detail-bar mode the stirrup branch below is not reached, so stirrup
                // highlights follow only the detail-index check.
                if (anyBarD)
                {
                    int did = _bars[i].BarDIndex;
                    if (did >= 1 && did <= _form.ReinforcementBarNumberD &&
                        _form.ReinforcementBarD[did] != null &&
                        _form.ReinforcementBarD[did].Selected == 1)
                    {
                        sel = true;
                        if (_selectedGroup == 0 && tag > 0) _selectedGroup = tag;
                    }
                }
                else if (tag >= 1 && tag <= _form.ReinforcementBarNumber &&
                         _form.ReinforcementBar[tag] != null &&
                         _form.ReinforcementBar[tag].Selected == 1)
                {
                    sel = true;
                    if (_selectedGroup == 0) _selectedGroup = tag;
                }
                else if (tag < 0)
                {
                    int stIdx = -tag;
                    if (stIdx >= 1 && stIdx <= _form.stirrupsNumber &&
                        _form.Stirrup[stIdx] != null && _form.Stirrup[stIdx].Selected == 1)
                        sel = true;
                }
                // Every segment is set explicitly each time, which also clears highlights left
                // over from an earlier selection.
                _bars[i].SetHighlighted(sel);
            }
        }

        /// <summary>Rich selection / grips</summary>
        private struct GlVertexGrip
        {
            /// <summary>
            /// Bar group the vertex belongs to, as passed back to the form's grip calls.
            /// </summary>
            public int GroupIndex;
            /// <summary>
            /// Detail bar index, or 0 when the grip comes from the group's own polyline.
            /// </summary>
            public int BarDIndex;
            public int PointIndex;
            /// <summary>
            /// True when the grip was collected in detail-bar mode; the form then edits only that
            /// detail bar.
            /// </summary>
            public bool BarDOnly;
            /// <summary>
            /// Tip grips move in design Z, the others in design X (see TryMapGripDragToDesign).
            /// </summary>
            public bool IsTip;
            public float Gx, Gy, Gz;
        }

        /// <summary>
        /// Fills dest with one grip per vertex of the selected bars, using the same two modes as
        /// ApplyHighlightFromForm. Positions are the raw points, with detail-strip Y collapsed to 0
        /// but without the clamping and filleting applied in BuildBars.
        /// </summary>
        private void CollectVertexGrips(List<GlVertexGrip> dest)
        {
            dest.Clear();
            // The section depth is recomputed on every call; it converts design Z to GL height
            // exactly as the bars do.
            double jH = ComputeSectionHeight();
            bool anyBarD = false;
            for (int i = 1; i <= _form.ReinforcementBarNumberD; i++)
            {
                if (_form.ReinforcementBarD[i] != null && _form.ReinforcementBarD[i].Selected == 1)
                { anyBarD = true; break; }
            }
            // Detail-bar mode: grips only for the selected detail bars, flagged BarDOnly, and the
            // group loop below is skipped.
            if (anyBarD)
            {
                for (int i = 1; i <= _form.ReinforcementBarNumberD; i++)
                {
                    ReinforcementBarsD rd = _form.ReinforcementBarD[i];
                    if (rd == null || rd.Selected != 1 || rd.PointNumbers < 2) continue;
                    int grp = rd.InGroup;
                    int np = rd.PointNumbers;
                    for (int p = 1; p <= np; p++)
                    {
                        double yr = rd.PointYR[p];
                        if (IsDetailStripY(yr)) yr = 0;
                        float gx, gy, gz;
                        ToGl(rd.PointXR[p], yr, rd.PointZR[p], jH, out gx, out gy, out gz);
                        dest.Add(new GlVertexGrip
                        {
                            GroupIndex = grp,
                            BarDIndex = i,
                            PointIndex = p,
                            BarDOnly = true,
                            IsTip = _form.IsGlGripHookTip(grp, i, p, true),
                            Gx = gx, Gy = gy, Gz = gz
                        });
                    }
                }
                return;
            }

            // Group mode: for each selected group, grips for all of its detail bars; when the
            // group has none, grips for the group's own points instead.
            for (int g = 1; g <= _form.ReinforcementBarNumber; g++)
            {
                ReinforcementBars r = _form.ReinforcementBar[g];
                if (r == null || r.Selected != 1) continue;
                for (int i = 1; i <= _form.ReinforcementBarNumberD; i++)
                {
                    ReinforcementBarsD rd = _form.ReinforcementBarD[i];
                    if (rd == null || rd.InGroup != g || rd.PointNumbers < 2) continue;
                    for (int p = 1; p <= rd.PointNumbers; p++)
                    {
                        double yr = rd.PointYR[p];
                        if (IsDetailStripY(yr)) yr = 0;
                        float gx, gy, gz;
                        ToGl(rd.PointXR[p], yr, rd.PointZR[p], jH, out gx, out gy, out gz);
                        dest.Add(new GlVertexGrip
                        {
                            GroupIndex = g,
                            BarDIndex = i,
                            PointIndex = p,
                            BarDOnly = false,
                            IsTip = _form.IsGlGripHookTip(g, i, p, false),
                            Gx = gx, Gy = gy, Gz = gz
                        });
                    }
                }
                // This check scans the whole list so far, so the group fallback runs only when no
                // detail-bar grip was added for this group.
                if (!HasGripForGroup(dest, g) && r.PointNumbers >= 2)
                {
                    for (int p = 1; p <= r.PointNumbers; p++)
                    {
                        double yr = r.PointYR[p];
                        if (IsDetailStripY(yr)) yr = 0;
                        float gx, gy, gz;
                        ToGl(r.PointXR[p], yr, r.PointZR[p], jH, out gx, out gy, out gz);
                        dest.Add(new GlVertexGrip
                        {
                            GroupIndex = g,
                            BarDIndex = 0,
                            PointIndex = p,
                            BarDOnly = false,
                            IsTip = _form.IsGlGripHookTip(g, 0, p, false),
                            Gx = gx, Gy = gy, Gz = gz
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Linear search for any grip of the given group.
        /// </summary>
        private static bool HasGripForGroup(List<GlVertexGrip> list, int groupIndex)
        {
            for (int i = 0; i < list.Count; i++)
                if (list[i].GroupIndex == groupIndex) return true;
            return false;
        }

        /// <summary>
        /// Rebuilds the frame's viewport, projection and camera matrices outside RenderCore and
        /// reads them back, so projections match what was drawn. Returns false when GL is not ready
        /// or any call throws.
        /// </summary>
        private bool TryGetProjectionMatrices(
            out double[] model, out double[] proj, out int[] viewport,
            out int w, out int h)
        {
            model = new double[16];
            proj = new double[16];
            viewport = new int[4];
            w = h = 0;
            if (!IsReady) return false;
            try
            {
                // Binding is required because the matrices are read from the current context.
                if (!BindGl()) return false;
                w = Math.Max(2, _host.ClientSize.Width);
                h = Math.Max(2, _host.ClientSize.Height);
                Gl.glViewport(0, 0, w, h);
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                ApplyProjection(w, h);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                ApplyCamera();
                Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, model);
                Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, proj);
                Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Finds the grip whose projected centre is nearest the cursor, within 10 px. Grips that do
        /// not project (behind the eye or outside the depth range) are ignored.
        /// </summary>
        private bool TryHitVertexGrip(int mx, int my, out GlVertexGrip grip)
        {
            grip = default(GlVertexGrip);
            // The grips are recollected on every test so they follow the current selection without
            // extra bookkeeping.
            CollectVertexGrips(_gripCache);
            if (_gripCache.Count == 0) return false;
            double[] model, proj;
            int[] vp;
            int vw, vh;
            if (!TryGetProjectionMatrices(out model, out proj, out vp, out vw, out vh))
                return false;
            // The starting bound of 11 and the later check against GlGripHitPx together keep only
            // grips at 10 px or less; on ties the earlier grip wins.
            double best = 11.0;
            int bestIdx = -1;
            for (int i = 0; i < _gripCache.Count; i++)
            {
                GlVertexGrip gv = _gripCache[i];
                float sx, sy;
                // Projection uses the same client-space flip as DrawGripsOverlay, so hit-tests
                // match the drawn squares.
                if (!ProjectGlToClient(gv.Gx, gv.Gy, gv.Gz, model, proj, vp, out sx, out sy))
                    continue;
                double d = Math.Sqrt((double)(mx - sx) * (mx - sx) + (my - sy) * (my - sy));
                if (d < best)
                {
                    best = d;
                    bestIdx = i;
                }
            }
            // bestIdx stays −1 when every grip failed to project.
            if (bestIdx < 0 || best > GlGripHitPx) return false;
            grip = _gripCache[bestIdx];
            return true;
        }

        /// <summary>
        /// Turns the cursor into a new design coordinate for the grip by intersecting the view ray
        /// with a constraint. Tip grips slide along the vertical line through the grip and change
        /// only design Z. Other grips slide in the horizontal plane at the grip's height and change
        /// only design X, with design Y discarded. The outputs start at the grip's current
        /// position.
        /// </summary>
        private bool TryMapGripDragToDesign(
            int mx, int my, GlVertexGrip grip,
            out double xDesign, out double zDesign)
        {
            xDesign = 0;
            zDesign = 0;
            double jH = ComputeSectionHeight();
            double unused;
            // Initialising from the grip keeps the unconstrained coordinate at its current value
            // when the mapping later fails.
            FromGl(grip.Gx, grip.Gy, grip.Gz, jH, out xDesign, out unused, out zDesign);
            int vw = Math.Max(2, _host.ClientSize.Width);
            int vh = Math.Max(2, _host.ClientSize.Height);
            try
            {
                if (!BindGl()) return false;
                Gl.glViewport(0, 0, vw, vh);
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                ApplyProjection(vw, vh);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                ApplyCamera();
                float ox, oy, oz, dx, dy, dz;
                // The ray is built from the matrices set just above, so it matches the current
                // camera.
                if (!GlPick.BuildRayFromGl(mx, my, vw, vh, out ox, out oy, out oz, out dx, out dy, out dz))
                    return false;
                // Tip mapping picks the ray point horizontally closest to the grip's vertical
                // axis: t = −((o − g)·d_xz) / |d_xz|². Its height then gives the new Z.
                if (grip.IsTip)
                {
                    // For a ray looking straight down the vertical axis, the height intersection
                    // is used instead; a fully degenerate ray fails.
                    float denX = dx * dx + dz * dz;
                    float t;
                    if (denX > 1e-10f)
                        t = -((ox - grip.Gx) * dx + (oz - grip.Gz) * dz) / denX;
                    else if (Math.Abs(dy) > 1e-6f)
                        t = (grip.Gy - oy) / dy;
                    else
                        return false;
                    // Example: a grip at GL (2, 0.5, 0) with a ray whose closest approach to that
                    // axis is at height 0.3 gives design z = H − 0.3.
                    float gy = oy + t * dy;
                    FromGl(grip.Gx, gy, grip.Gz, jH, out xDesign, out unused, out zDesign);
                }
                else
                {
                    // Other grips intersect the ray with the horizontal plane y = Gy, so for a
                    // camera looking down, the grip follows the cursor along the beam.
                    float t;
                    if (Math.Abs(dy) > 1e-5f)
                        t = (grip.Gy - oy) / dy;
                    else
                    {
                        // A nearly horizontal ray is intersected with the vertical plane through
                        // the grip whose normal is the camera's horizontal forward, which is the
                        // case in elevation view (pitch 0).
                        float rx, ry, rz, ux, uy, uz, fwdX, fwdY, fwdZ;
                        GetCameraAxes(out rx, out ry, out rz, out ux, out uy, out uz,
                            out fwdX, out fwdY, out fwdZ);
                        // A ray parallel to that plane cannot be mapped, and false is returned.
                        float cross = fwdX * dx + fwdZ * dz;
                        if (Math.Abs(cross) < 1e-6f) return false;
                        t = ((grip.Gx - ox) * fwdX + (grip.Gz - oz) * fwdZ) / cross;
                    }
                    float wx = ox + t * dx;
                    float wz = oz + t * dz;
                    FromGl(wx, grip.Gy, wz, jH, out xDesign, out unused, out zDesign);
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Inverse of ToGl: GL (gx, gy, gz) becomes CAD (gx, −gz, H − gy).
        /// </summary>
        private void FromGl(float gx, float gy, float gz, double sectionH,
            out double x, out double y, out double z)
        {
            x = gx;
            y = -gz;
            z = sectionH - gy;
        }

        /// <summary>
        /// Draws every grip as a white square with a blue outline in client pixels. The 3D matrices
        /// still active from RenderCore are read first, then a top-left-origin pixel projection is
        /// pushed. Depth testing is off so grips show through the solids, and all matrices and
        /// attributes are restored afterwards.
        /// </summary>
        private void DrawGripsOverlay(int vw, int vh)
        {
            CollectVertexGrips(_gripCache);
            if (_gripCache.Count == 0) return;
            double[] model = new double[16], proj = new double[16];
            int[] vp = new int[4];
            // These are the matrices RenderCore just set, so this method must run inside a frame,
            // after the camera is applied.
            Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, model);
            Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, proj);
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);

            // Saving enable, colour, depth and line state lets the overlay change them freely
            // without affecting the next frame.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            // Y runs downward from the top edge, matching the flipped coordinates from
            // ProjectGlToClient.
            Gl.glOrtho(0, vw, vh, 0, -1, 1);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            // Each square spans sx ± 5 and sy ± 5.
            int h = GlGripHalfPx;
            for (int i = 0; i < _gripCache.Count; i++)
            {
                GlVertexGrip gv = _gripCache[i];
                float sx, sy;
                if (!ProjectGlToClient(gv.Gx, gv.Gy, gv.Gz, model, proj, vp, out sx, out sy))
                    continue;
                Gl.glColor4ub(255, 255, 255, 230);
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glVertex2f(sx - h, sy - h);
                Gl.glVertex2f(sx + h, sy - h);
                Gl.glVertex2f(sx + h, sy + h);
                Gl.glVertex2f(sx - h, sy + h);
                Gl.glEnd();
                Gl.glColor3ub(30, 144, 255);
                Gl.glLineWidth(1.5f);
                Gl.glBegin(Gl.GL_LINE_LOOP);
                Gl.glVertex2f(sx - h, sy - h);
                Gl.glVertex2f(sx + h, sy - h);
                Gl.glVertex2f(sx + h, sy + h);
                Gl.glVertex2f(sx - h, sy + h);
                Gl.glEnd();
            }

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopAttrib();
        }

        /// <summary>
        /// Draws the rubber band in client pixels as a faint fill with a dashed outline, green for
        /// crossing and blue for window, with the same push/restore pattern as DrawGripsOverlay.
        /// Nothing is drawn until the drag has passed the threshold.
        /// </summary>
        private void DrawSelectionRectOverlay(int vw, int vh)
        {
            if (!_selRectActive || !_selRectMoved) return;
            int sx0 = _selRectX0, sy0 = _selRectY0, sx1 = _selRectX1, sy1 = _selRectY1;
            // Dragging right-to-left (end X less than start X) means crossing selection;
            // CollectGroupsInScreenRect uses the same rule.
            bool crossing = sx1 < sx0;

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glOrtho(0, vw, vh, 0, -1, 1);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            float x0 = Math.Min(sx0, sx1), x1 = Math.Max(sx0, sx1);
            float y0 = Math.Min(sy0, sy1), y1 = Math.Max(sy0, sy1);
            if (crossing) Gl.glColor4ub(40, 180, 80, 40);
            else Gl.glColor4ub(40, 120, 220, 40);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glVertex2f(x0, y0); Gl.glVertex2f(x1, y0);
            Gl.glVertex2f(x1, y1); Gl.glVertex2f(x0, y1);
            Gl.glEnd();
            if (crossing) Gl.glColor3ub(30, 160, 70);
            else Gl.glColor3ub(30, 90, 200);
            Gl.glLineWidth(1.5f);
            // Stipple gives the outline its dashes; it is disabled again before the attribute pop
            // as well.
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, unchecked((short)0xF0F0));
            Gl.glBegin(Gl.GL_LINE_LOOP);
            Gl.glVertex2f(x0, y0); Gl.glVertex2f(x1, y0);
            Gl.glVertex2f(x1, y1); Gl.glVertex2f(x0, y1);
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_STIPPLE);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopAttrib();
        }

        /// <summary>
        /// Returns the distinct positive bar groups hit by the rectangle, in order of first hit.
        /// Window mode needs both projected ends of a segment inside. Crossing mode accepts a
        /// segment with an end inside or a segment that crosses the rectangle. Stirrups and column
        /// rebar are never collected.
        /// </summary>
        private List<int> CollectGroupsInScreenRect(int x0, int y0, int x1, int y1)
        {
            List<int> groups = new List<int>();
            if (!IsReady || _bars.Count == 0) return groups;
            bool crossing = x1 < x0;
            int minX = Math.Min(x0, x1), maxX = Math.Max(x0, x1);
            int minY = Math.Min(y0, y1), maxY = Math.Max(y0, y1);
            // A rectangle under 2 px in both directions selects nothing.
            if (maxX - minX < 2 && maxY - minY < 2) return groups;
            try
            {
                if (!BindGl()) return groups;
                int vw = Math.Max(2, _host.ClientSize.Width);
                int vh = Math.Max(2, _host.ClientSize.Height);
                Gl.glViewport(0, 0, vw, vh);
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                ApplyProjection(vw, vh);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                ApplyCamera();
                double[] model = new double[16], proj = new double[16];
                int[] vp = new int[4];
                Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, model);
                Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, proj);
                Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);

                // Once a group is added, its remaining segments are skipped without projecting.
                HashSet<int> added = new HashSet<int>();
                for (int i = 0; i < _bars.Count; i++)
                {
                    BarGL b = _bars[i];
                    if (b == null || b.PickTag < 1) continue;
                    if (added.Contains(b.PickTag)) continue;
                    float gx0, gy0, gz0, gx1, gy1, gz1;
                    // A segment with either end failing to project is skipped, even in crossing
                    // mode.
                    b.GetEndpoints(out gx0, out gy0, out gz0, out gx1, out gy1, out gz1);
                    float sx0f, sy0f, sx1f, sy1f;
                    if (!ProjectGlToClient(gx0, gy0, gz0, model, proj, vp, out sx0f, out sy0f))
                        continue;
                    if (!ProjectGlToClient(gx1, gy1, gz1, model, proj, vp, out sx1f, out sy1f))
                        continue;
                    bool hit;
                    // Example: dragging from (300, 100) to (100, 200) is crossing, so a bar
                    // touching the box at any point selects its group.
                    if (crossing)
                    {
                        bool aIn = sx0f >= minX && sx0f <= maxX && sy0f >= minY && sy0f <= maxY;
                        bool bIn = sx1f >= minX && sx1f <= maxX && sy1f >= minY && sy1f <= maxY;
                        hit = aIn || bIn || MIBEZO.Classes.PlanView.PlanSelectionRect.SegmentCrosses(
                            sx0f, sy0f, sx1f, sy1f, minX, maxX, minY, maxY);
                    }
                    else
                    {
                        // Window mode is tested per segment, so one segment fully inside selects
                        // the whole group even when the rest of the bar lies outside.
                        hit = sx0f >= minX && sx0f <= maxX && sy0f >= minY && sy0f <= maxY &&
                              sx1f >= minX && sx1f <= maxX && sy1f >= minY && sy1f <= maxY;
                    }
                    if (!hit) continue;
                    added.Add(b.PickTag);
                    groups.Add(b.PickTag);
                }
            }
            catch { }
            return groups;
        }

        /// <summary>
        /// Projects a GL point to client pixels with the top-left origin WinForms uses. It fails
        /// when gluProject fails or the depth lies outside 0..1 (behind the near plane or beyond
        /// the far plane).
        /// </summary>
        private static bool ProjectGlToClient(
            float x, float y, float z,
            double[] model, double[] proj, int[] viewport,
            out float sx, out float sy)
        {
            sx = sy = 0f;
            double wx, wy, wz;
            // gluProject returns window coordinates with the origin at the bottom left.
            int r = Glu.gluProject(x, y, z, model, proj, viewport, out wx, out wy, out wz);
            if (r == 0) return false;
            if (wz < 0 || wz > 1) return false;
            sx = (float)wx;
            // Flip to client Y: in a 600 px tall viewport, window Y 0 becomes 599.
            sy = (float)(viewport[3] - wy - 1.0);
            return true;
        }

        /// <summary>
        /// Nearest point on any bar's axis under the cursor, used as the zoom anchor. Unlike
        /// TryPickRebar it includes untagged bars and uses a wider tolerance of 8 × Radius or 4 cm.
        /// </summary>
        private bool TryPickWorldPointAtScreen(int mouseX, int mouseY, out float hx, out float hy, out float hz)
        {
            hx = hy = hz = 0f;
            if (!IsReady || _bars.Count == 0) return false;
            try
            {
                if (!BindGl()) return false;
                int w = Math.Max(2, _host.ClientSize.Width);
                int h = Math.Max(2, _host.ClientSize.Height);
                Gl.glViewport(0, 0, w, h);
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                ApplyProjection(w, h);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                ApplyCamera();
                float ox, oy, oz, dx, dy, dz;
                if (!GlPick.BuildRayFromGl(mouseX, mouseY, w, h, out ox, out oy, out oz, out dx, out dy, out dz))
                    return false;

                float best = float.MaxValue;
                float bestAlong = float.MaxValue;
                float bestX = 0, bestY = 0, bestZ = 0;
                bool found = false;

                for (int i = 0; i < _bars.Count; i++)
                {
                    BarGL b = _bars[i];
                    if (b == null) continue;
                    float gx0, gy0, gz0, gx1, gy1, gz1;
                    b.GetEndpoints(out gx0, out gy0, out gz0, out gx1, out gy1, out gz1);
                    // A tolerance in world units means hits get easier in pixels as the camera
                    // moves closer.
                    float maxDist = Math.Max(b.Radius * 8f, 0.04f);
                    float dist, alongSeg, hitX, hitY, hitZ;
                    if (!RaySegmentDistance(ox, oy, oz, dx, dy, dz,
                                            gx0, gy0, gz0, gx1, gy1, gz1,
                                            out dist, out alongSeg, out hitX, out hitY, out hitZ))
                        continue;
                    if (dist > maxDist) continue;
                    // Among equal distances (within 1e-5) the hit nearer the eye along the ray
                    // wins.
                    if (dist < best - 1e-5f || (Math.Abs(dist - best) < 1e-5f && alongSeg < bestAlong))
                    {
                        best = dist;
                        bestAlong = alongSeg;
                        bestX = hitX;
                        bestY = hitY;
                        bestZ = hitZ;
                        found = true;
                    }
                }

                if (!found) return false;
                hx = bestX;
                hy = bestY;
                hz = bestZ;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns the tag and detail index of the tagged segment nearest the cursor ray, within 5
        /// × Radius or 2 cm. Untagged segments are ignored, and ties go to the segment nearer the
        /// eye.
        /// </summary>
        private bool TryPickRebar(int mouseX, int mouseY, out int pickTag, out int barDIndex)
        {
            pickTag = 0;
            barDIndex = 0;
            if (!IsReady || _bars.Count == 0) return false;
            try
            {
                if (!BindGl()) return false;
                int w = Math.Max(2, _host.ClientSize.Width);
                int h = Math.Max(2, _host.ClientSize.Height);
                Gl.glViewport(0, 0, w, h);
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                ApplyProjection(w, h);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                ApplyCamera();
                float ox, oy, oz, dx, dy, dz;
                if (!GlPick.BuildRayFromGl(mouseX, mouseY, w, h, out ox, out oy, out oz, out dx, out dy, out dz))
                    return false;

                float best = float.MaxValue;
                float bestAlong = float.MaxValue;
                int foundTag = 0;
                int foundBarD = 0;

                for (int i = 0; i < _bars.Count; i++)
                {
                    BarGL b = _bars[i];
                    // Tag 0 (column rebar, ungrouped bars) can never be picked here.
                    if (b == null || b.PickTag == 0) continue;
                    float gx0, gy0, gz0, gx1, gy1, gz1;
                    b.GetEndpoints(out gx0, out gy0, out gz0, out gx1, out gy1, out gz1);
                    // The tolerance is in world units, so a picked bar must pass within max(5 ×
                    // Radius, 0.02) of the ray.
                    float maxDist = Math.Max(b.Radius * 5f, 0.02f);
                    float dist, alongSeg, hitX, hitY, hitZ;
                    if (!RaySegmentDistance(ox, oy, oz, dx, dy, dz,
                                            gx0, gy0, gz0, gx1, gy1, gz1,
                                            out dist, out alongSeg, out hitX, out hitY, out hitZ))
                        continue;
                    if (dist > maxDist) continue;
                    // The same tie rule as TryPickWorldPointAtScreen, so the front bar wins when
                    // two overlap on screen.
                    if (dist < best - 1e-5f || (Math.Abs(dist - best) < 1e-5f && alongSeg < bestAlong))
                    {
                        best = dist;
                        bestAlong = alongSeg;
                        foundTag = b.PickTag;
                        foundBarD = b.BarDIndex;
                    }
                }

                if (foundTag == 0) return false;
                pickTag = foundTag;
                barDIndex = foundBarD;
                return true;
            }
            catch { return false; }
        }

        private bool TryPickBarGroup(int mouseX, int mouseY, out int groupIndex)
        {
            groupIndex = 0;
            int tag;
            int barDIdx;
            if (!TryPickRebar(mouseX, mouseY, out tag, out barDIdx)) return false;
            if (tag < 1) return false; // stirrups use negative pick tag
            groupIndex = tag;
            return true;
        }

        /// <summary>
        /// Closest approach between a ray O + s·d (s ≥ 0) and a segment A + t·u (t in 0..1). The
        /// formulas take d·d as 1, so the ray direction must be unit length. Outputs are the gap, s
        /// along the ray, and the closest point on the segment.
        /// </summary>
        private static bool RaySegmentDistance(
            float ox, float oy, float oz, float dx, float dy, float dz,
            float ax, float ay, float az, float bx, float by, float bz,
            out float dist, out float along,
            out float hx, out float hy, out float hz)
        {
            dist = float.MaxValue;
            along = float.MaxValue;
            hx = hy = hz = 0f;
            // A degenerate segment shorter than about 1e-6 is rejected.
            float ux = bx - ax, uy = by - ay, uz = bz - az;
            float uu = ux * ux + uy * uy + uz * uz;
            // Example: segment (0, 0.1, −1)–(0, 0.1, 1) and ray from (5, 0, 0) along (−1, 0, 0):
            // uu = 4, ab = 0, db = 5, eb = −2, so t = 0.5, s = 5 and dist = 0.1.
            if (uu < 1e-12f) return false;
            float wx = ax - ox, wy = ay - oy, wz = az - oz;
            float ab = dx * ux + dy * uy + dz * uz;
            float db = dx * wx + dy * wy + dz * wz;
            float eb = ux * wx + uy * wy + uz * wz;
            // den = |u|² − (d·u)² is zero when the ray runs parallel to the segment.
            float den = uu - ab * ab;
            float t, s;
            // In the parallel case the segment start is used, with s = d·(A − O).
            if (Math.Abs(den) < 1e-10f) { t = 0f; s = db; }
            else
            {
                // t is clamped first and s is then recomputed for the clamped t, which gives the
                // ray point closest to that segment point.
                t = (ab * db - eb) / den;
                if (t < 0f) t = 0f; else if (t > 1f) t = 1f;
                s = ab * t + db;
            }
            // Hits behind the ray origin are pulled back to the origin rather than rejected.
            if (s < 0f) s = 0f;
            float pax = ax + t * ux, pay = ay + t * uy, paz = az + t * uz;
            float rdx = ox + s * dx, rdy = oy + s * dy, rdz = oz + s * dz;
            float qx = pax - rdx, qy = pay - rdy, qz = paz - rdz;
            dist = (float)Math.Sqrt(qx * qx + qy * qy + qz * qz);
            // along is the ray parameter, which both pickers use for front-most tie-breaking.
            along = s;
            hx = pax;
            hy = pay;
            hz = paz;
            return true;
        }

        /// <summary>
        /// Wheel events raised on the host itself take the same zoom path as wheel messages caught
        /// by the filter.
        /// </summary>
        private void Host_MouseWheel(object sender, MouseEventArgs e)
        {
            ApplyWheelDelta(e.Delta, e.X, e.Y);
        }

        /// <summary>
        /// Converts a wheel delta into a zoom factor. Each notch of 120 multiplies the distance by
        /// 0.88 when rolling forward (zoom in) and by 1/0.88 when rolling back. Steps are clamped
        /// to 0.25..4 notches: a delta of 240 gives 0.88² = 0.7744. Rapid steps within 16 ms use
        /// the cheaper anchor.
        /// </summary>
        public void ApplyWheelDelta(int delta, int mouseX, int mouseY)
        {
            if (!IsReady || delta == 0) return;
            try { if (!_host.Focused) _host.Focus(); }
            catch { }

            // Throttling here does not drop zoom steps; it only chooses TryIntersectLookAtPlane
            // over bar picking as the anchor.
            int tick = Environment.TickCount;
            bool throttle = _lastWheelTick != 0 &&
                unchecked(tick - _lastWheelTick) >= 0 &&
                unchecked(tick - _lastWheelTick) < WheelMinMs;
            _lastWheelTick = tick;

            // A fractional delta of 30 (0.25 notch) gives a factor of about 0.968.
            float step = Math.Abs(delta) / 120f;
            if (step < 0.25f) step = 0.25f;
            if (step > 4f) step = 4f;
            float factor = (float)Math.Pow(0.88, step);
            // Factors for the same magnitude are exact reciprocals, so one notch in and one notch
            // out return to the starting distance.
            float mult = (delta > 0) ? factor : 1f / factor;
            // The pixel position is in host client coordinates in both the event and filter paths.
            ZoomByFactor(mult, mouseX, mouseY, throttle);
        }

        /// <summary>
        /// True only when the host is live, visible and the screen point falls inside its client
        /// area; the wheel filter uses it to claim wheel messages.
        /// </summary>
        public bool ContainsScreenPoint(Point screen)
        {
            if (_disposed || _host == null || !_host.IsHandleCreated || !_host.Visible)
                return false;
            try
            {
                Point c = _host.PointToClient(screen);
                return c.X >= 0 && c.Y >= 0 && c.X < _host.ClientSize.Width && c.Y < _host.ClientSize.Height;
            }
            catch { return false; }
        }

        /// <summary>
        /// A message filter sees wheel messages for the whole application thread, so the view can
        /// zoom whenever the cursor is over it, even without focus. A failed installation leaves
        /// the field null.
        /// </summary>
        private void TryInstallWheelFilter()
        {
            if (_wheelFilter != null || _disposed) return;
            _wheelFilter = new WheelFilter(this);
            // Dispose removes the filter again; until then it keeps a reference to this view.
            try { Application.AddMessageFilter(_wheelFilter); }
            catch { _wheelFilter = null; }
        }

        private void TryRemoveWheelFilter()
        {
            if (_wheelFilter == null) return;
            try { Application.RemoveMessageFilter(_wheelFilter); }
            catch { }
            _wheelFilter = null;
        }

        /// <summary>
        /// Zoom anchored at the client centre, with bar picking allowed for the anchor.
        /// </summary>
        public void ZoomByFactor(float factor)
        {
            if (!IsReady) return;
            int w = Math.Max(2, _host.ClientSize.Width);
            int h = Math.Max(2, _host.ClientSize.Height);
            ZoomByFactor(factor, w / 2, h / 2, false);
        }

        public void ZoomByFactor(float factor, int mouseX, int mouseY)
        {
            ZoomByFactor(factor, mouseX, mouseY, false);
        }

        /// <summary>
        /// Zoom along the view axis; zoom toward cursor (ETABS-like).
        /// preferFastAnchor = true برای چرخش ماوس (فقط صفحه دید، بدون انتخاب میلگرد)
        /// </summary>
        private void ZoomByFactor(float factor, int mouseX, int mouseY, bool preferFastAnchor)
        {
            // Scales the camera distance and pulls the target toward an anchor under the cursor by
            // the same ratio, so the anchored point stays near the cursor. The new distance is
            // clamped to 0.35..250; when the clamp leaves it unchanged, nothing happens.
            if (!IsReady || factor < 0.001f) return;
            float d0 = _distance;
            float d1 = d0 * factor;
            // These limits are wider than the 0.5..200 used when fitting, so users can zoom past a
            // fitted view.
            if (d1 < 0.35f) d1 = 0.35f;
            if (d1 > 250f) d1 = 250f;
            float ratio = d1 / d0;
            // At a limit the ratio is 1, so the target does not drift and no frame is drawn.
            if (Math.Abs(ratio - 1f) < 1e-6f) return;

            float px, py, pz;
            // The fast anchor intersects only the view plane; the normal anchor first tries to hit
            // a bar and falls back to the plane.
            bool hasAnchor = preferFastAnchor
                ? TryIntersectLookAtPlane(mouseX, mouseY, out px, out py, out pz)
                : TryGetZoomAnchorAtScreen(mouseX, mouseY, out px, out py, out pz);
            if (hasAnchor)
            {
                // Example: target (0, 0, 0), anchor (2, 0, 0) and ratio 0.5 move the target to (1,
                // 0, 0), halving its offset from the anchor. Without an anchor only the distance
                // changes.
                _tx = px + (_tx - px) * ratio;
                _ty = py + (_ty - py) * ratio;
                _tz = pz + (_tz - pz) * ratio;
            }
            _distance = d1;

            // During an orbit or pan, zoom frames are throttled drafts; otherwise a full frame is
            // drawn at once.
            if (_navActive)
            {
                if (TryBeginNavRender())
                    Render();
            }
            else
                RenderCore(false);
        }

        /// <summary>
        /// Prefers a point on a bar under the cursor and falls back to the plane through the
        /// target.
        /// </summary>
        private bool TryGetZoomAnchorAtScreen(int mouseX, int mouseY, out float px, out float py, out float pz)
        {
            if (TryPickWorldPointAtScreen(mouseX, mouseY, out px, out py, out pz))
                return true;
            return TryIntersectLookAtPlane(mouseX, mouseY, out px, out py, out pz);
        }

        /// <summary>
        /// Intersects the cursor ray with the plane through the target that faces the camera. It
        /// fails when the ray is parallel to that plane or GL is unavailable.
        /// </summary>
        private bool TryIntersectLookAtPlane(int mouseX, int mouseY, out float px, out float py, out float pz)
        {
            px = py = pz = 0f;
            if (!IsReady) return false;
            try
            {
                if (!BindGl()) return false;
                int w = Math.Max(2, _host.ClientSize.Width);
                int h = Math.Max(2, _host.ClientSize.Height);
                Gl.glViewport(0, 0, w, h);
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                ApplyProjection(w, h);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                ApplyCamera();
                float ox, oy, oz, dx, dy, dz;
                if (!GlPick.BuildRayFromGl(mouseX, mouseY, w, h, out ox, out oy, out oz, out dx, out dy, out dz))
                    return false;
                float rx, ry, rz, ux2, uy2, uz2, fx, fy, fz;
                GetCameraAxes(out rx, out ry, out rz, out ux2, out uy2, out uz2, out fx, out fy, out fz);
                // den is the cosine between the ray and the plane normal.
                float den = dx * fx + dy * fy + dz * fz;
                if (Math.Abs(den) < 1e-8f) return false;
                // t = ((T − O)·f) / (d·f) is the standard ray–plane parameter for the plane
                // through T with normal f.
                float t = ((_tx - ox) * fx + (_ty - oy) * fy + (_tz - oz) * fz) / den;
                px = ox + t * dx;
                py = oy + t * dy;
                pz = oz + t * dz;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// One step in, the same as one forward wheel notch, anchored at the client centre.
        /// </summary>
        public void ZoomIn()
        {
            ZoomByFactor(0.88f);
        }

        /// <summary>
        /// 1.1363636 is about 1 / 0.88, so ZoomOut undoes one ZoomIn.
        /// </summary>
        public void ZoomOut()
        {
            ZoomByFactor(1.1363636f);
        }

        /// <summary>
        /// Only re-renders; RenderCore sets the viewport from the client size on every frame.
        /// </summary>
        private void Host_Resize(object sender, EventArgs e)
        {
            if (!IsReady) return;
            Render();
        }

        /// <summary>
        /// Every paint event draws a full frame through Render.
        /// </summary>
        private void Host_Paint(object sender, PaintEventArgs e)
        {
            Render();
        }

        /// <summary>
        /// Makes the host opaque and turns off WinForms double buffering so GL owns the surface.
        /// </summary>
        private static void TryMakeOpaqueGlSurface(Control c)
        {
            try
            {
                // SetStyle is protected on Control, so it is invoked through reflection.
                // UserPaint, Opaque and AllPaintingInWmPaint stop WinForms from painting a
                // background; turning off OptimizedDoubleBuffer leaves GL's own back buffer as the
                // only buffer. Failures are ignored.
                typeof(Control).InvokeMember("SetStyle",
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.InvokeMethod,
                    null, c,
                    new object[] {
                        ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint,
                        true
                    });
                // Turn off WinForms software double-buffer; only one buffer — GL BackBuffer.
                typeof(Control).InvokeMember("SetStyle",
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.InvokeMethod,
                    null, c,
                    new object[] { ControlStyles.OptimizedDoubleBuffer, false });
            }
            catch { }
        }

        /// <summary>
        /// Tears down in dependency order and is safe to call twice. The wheel filter goes first so
        /// no wheel message reaches a half-disposed view. Then the event handlers are removed, GL
        /// objects are freed only if the context can still be made current, the context is
        /// disposed, and finally the guard releases the window. The host control itself is not
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // Setting _disposed first makes IsReady false, so any message still in flight returns
            // early.
            TryRemoveWheelFilter();
            try
            {
                _host.MouseDown -= Host_MouseDown;
                _host.MouseMove -= Host_MouseMove;
                _host.MouseUp -= Host_MouseUp;
                _host.MouseWheel -= Host_MouseWheel;
                _host.Resize -= Host_Resize;
                _host.Paint -= Host_Paint;
            }
            catch { }
            try
            {
                // Lists are deleted only through their own context; if MakeCurrent fails they are
                // left to go away with the context.
                if (_glContext != null && _glContext.MakeCurrent())
                {
                    DisposeBars();
                    DisposeConcreteList();
                }
            }
            catch { }
            // The context is disposed even if freeing the lists threw.
            try { if (_glContext != null) _glContext.Dispose(); }
            catch { }
            _glContext = null;
            // Releasing the handle restores the host's original window procedure.
            try { if (_guard != null) _guard.Dispose(); }
            catch { }
        }

        /// <summary>
        /// Routes application-wide WM_MOUSEWHEEL messages to the view while the cursor is over the host.
        /// </summary>
        private sealed class WheelFilter : IMessageFilter
        {
            /// <summary>
            /// Win32 mouse-wheel message id.
            /// </summary>
            private const int WmMouseWheel = 0x020A;
            /// <summary>
            /// The view this filter serves; every call checks its disposed and ready state first.
            /// </summary>
            private readonly BeamDesignerGlView _view;

            public WheelFilter(BeamDesignerGlView view)
            {
                _view = view;
            }

            /// <summary>
            /// Claims a wheel message only when the cursor is over the view, turns it into a zoom,
            /// and returns true so no other control also scrolls. Every other message, or any
            /// failure, returns false and continues normally.
            /// </summary>
            public bool PreFilterMessage(ref Message m)
            {
                // Non-wheel messages are passed through at once, keeping the filter cheap on the
                // message loop.
                if (m.Msg != WmMouseWheel) return false;
                BeamDesignerGlView v = _view;
                if (v == null || v._disposed || !v.IsReady) return false;
                try
                {
                    Point scr = Control.MousePosition;
                    // The cursor position is read when the filter runs, not taken from the
                    // message's own coordinates.
                    if (!v.ContainsScreenPoint(scr)) return false;
                    // The delta is the signed high word of WParam: a high word of 0xFF88 gives
                    // −120, one notch toward the user.
                    int delta = unchecked((short)((m.WParam.ToInt64() >> 16) & 0xFFFF));
                    Point cl = v._host.PointToClient(scr);
                    v.ApplyWheelDelta(delta, cl.X, cl.Y);
                    // Returning true also stops the host's own MouseWheel event, so each notch
                    // zooms once.
                    return true;
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Suppresses background erasing on the host HWND and redraws GL on WM_PAINT.
        /// </summary>
        private sealed class GlSurfaceGuard : NativeWindow, IDisposable
        {
            /// <summary>
            /// Win32 message ids handled by the guard.
            /// </summary>
            private const int WM_PAINT = 0x000F;
            private const int WM_ERASEBKGND = 0x0014;
            private readonly Control _host;
            private readonly Action _redraw;

            /// <summary>
            /// Attaches to the host's window now, or as soon as it is created when the handle does
            /// not exist yet.
            /// </summary>
            public GlSurfaceGuard(Control host, Action redraw)
            {
                _host = host;
                _redraw = redraw;
                // Without a handle, a HandleCreated handler is registered to attach once the
                // window exists.
                if (host.IsHandleCreated)
                    AssignHandle(host.Handle);
                else
                    host.HandleCreated += (_, __) => AssignHandle(host.Handle);
            }

            /// <summary>
            /// Answers background erasing as already done, and redraws GL before default processing
            /// of each paint message. All other messages pass through unchanged.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                // Returning 1 tells Windows the background was erased, so nothing clears the
                // surface between GL frames.
                if (m.Msg == WM_ERASEBKGND)
                {
                    m.Result = new IntPtr(1);
                    return;
                }
                // The redraw runs before base processing, which then handles the paint message as
                // usual.
                if (m.Msg == WM_PAINT)
                {
                    if (_redraw != null) _redraw();
                }
                // Default handling must still run, so WM_PAINT is validated and the control's own
                // processing continues.
                base.WndProc(ref m);
            }

            /// <summary>
            /// Detaches from the host window; errors during release are ignored.
            /// </summary>
            public void Dispose()
            {
                try { ReleaseHandle(); }
                catch { }
            }
        }
    }
}
