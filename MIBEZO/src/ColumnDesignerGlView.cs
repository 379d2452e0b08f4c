/*
 * Renders a column's reinforcement model on an OpenGL surface inside a WinForms control, and turns
 * mouse and keyboard input on that control into camera moves, rebar selection and bar-point edits.
 * Geometry comes from ColumnDesignerForm: BuildConcrete compiles the story boxes and sets the
 * model centre and fit radius, and BuildBars turns bar and stirrup point pairs into BarGL
 * segments; RenderCore replays the resulting display lists each frame. While the camera moves,
 * frames are drawn in a cheap draft mode paced by TryBeginNavRender, and a settle timer or
 * mouse-up brings back a full-detail frame. Connected beams and their rebar are read from the
 * structural model and MainForm's Jaez data, and are built lazily on the first frame that shows
 * them. GL work happens only after BindGl has made the context current, and most public entry
 * points return quietly when IsReady is false or a step throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    public sealed class ColumnDesignerGlView : IDisposable
    {
        /// <summary>
        /// Presents the back buffer of the window's device context. RenderCore calls it once for
        /// each finished frame, passing the handle stored in _hdc.
        /// </summary>
        [DllImport("GDI32.dll", EntryPoint = "SwapBuffers")]
        private static extern bool SwapBuffers(uint hdc);

        /// <summary>
        /// Source of all model data: story boxes, bar and stirrup points, selection and hidden
        /// state, and the edit callbacks for grip drags and nudges.
        /// </summary>
        private readonly ColumnDesignerForm _form;
        /// <summary>
        /// Control whose window hosts the GL surface. Its mouse, key, resize and paint events drive
        /// the view.
        /// </summary>
        private readonly Control _host;
        /// <summary>
        /// Subclasses the host window so background erases are swallowed and WM_PAINT triggers
        /// Render; it is released in Dispose.
        /// </summary>
        private readonly GlSurfaceGuard _guard;
        /// <summary>
        /// Device context handle passed to SwapBuffers. It is taken from the context binder at
        /// construction and is 0 when no context was created.
        /// </summary>
        private uint _hdc;
        private GlContextBinder _glContext;
        /// <summary>
        /// False when context creation, MakeCurrent or the first viewport call failed; IsReady
        /// combines it with _disposed.
        /// </summary>
        private bool _glReady;
        private bool _disposed;
        /// <summary>
        /// Re-entrancy guard for RenderCore. It is set for the length of one frame, so a paint or
        /// navigation render that arrives meanwhile returns at once.
        /// </summary>
        private bool _painting;

        /// <summary>
        /// Column rebar as BarGL segments: one per consecutive point pair of each visible bar, plus
        /// one per stirrup edge or rounded-polyline piece. Longitudinal bars carry PickTag = bar
        /// number (positive) and stirrups carry minus the stirrup number, so picking and
        /// highlighting skip stirrups.
        /// </summary>
        private readonly List<BarGL> _bars = new List<BarGL>(512);
        /// <summary>
        /// Display list of the story boxes compiled by BuildConcrete; 0 means none exists.
        /// </summary>
        private int _concreteList;
        // Single GL list of the whole rebar set; while navigating only bar centerlines are drawn.
        private int _barsBatchList;
        // Connected beams are drawn as a translucent solid plus a wire outline. These lists are built
        // lazily on the first render that shows them.
        private int _connectedBeamsSolidList;
        private int _connectedBeamsEdgeList;
        // Rebar of the connected Jaez members.
        private readonly List<BarGL> _connectedBeamBars = new List<BarGL>(512);
        /// <summary>
        /// Display list that replays every BarGL in _connectedBeamBars. It stays 0 until those bars
        /// are built, and again after they are dropped for navigation.
        /// </summary>
        private int _connectedBeamBarsBatchList;
        // Jaez members drawn by DrawConnectedBeams, kept so their rebar can be emitted in the same frame.
        private struct ConnectedJaezOrigin
        {
            /// <summary>
            /// JaezIndex indexes MainForm.JaezElement. ColWx/ColWy are the plan position of the
            /// story column's first joint and Dx/Dy the story offset; together they shift member
            /// coordinates into the column's drawing frame.
            /// </summary>
            public int JaezIndex;
            public double ColWx, ColWy, Dx, Dy;
        }
        /// <summary>
        /// Filled while the solid connected-beam list is compiled and cleared together with the
        /// lists, so it describes the members in the current solid list.
        /// </summary>
        private readonly List<ConnectedJaezOrigin> _connectedJaezOrigins = new List<ConnectedJaezOrigin>(8);

        private bool _showConnectedBeams;
        public bool ShowConnectedBeams
        {
            get { return _showConnectedBeams; }
            // Toggling deletes the connected-beam lists and rebar so they are rebuilt when next
            // shown. A failed bind or GL error is ignored and the flag stays changed. The setter
            // does not trigger a render.
            set { if (_showConnectedBeams == value) return; _showConnectedBeams = value; try { if (BindGl()) DisposeConnectedBeamsList(); } catch { } }
        }

        /// <summary>
        /// When set, full-detail frames draw a thick translucent line along each bar that the form
        /// reports as a cover clash.
        /// </summary>
        public bool ShowCoverClash;
        /// <summary>
        /// Turns the per-story A1/A2/A3 arrows drawn by DrawColumnLocalAxes on or off in
        /// full-detail frames.
        /// </summary>
        public bool ShowLocalAxes = true;

        /// <summary>
        /// Yaw and pitch that FitCameraIfNeeded restores for the default isometric view.
        /// </summary>
        private const float IsoYawDeg = 35f;
        private const float IsoPitchDeg = 40f;

        /// <summary>
        /// Orbit angles in degrees. Wherever orbiting changes pitch it is clamped to ±89, which
        /// keeps the forward vector off the vertical.
        /// </summary>
        private float _yaw = 35f;
        private float _pitch = 25f;
        /// <summary>
        /// Distance from eye to target. ApplyProjection also sets the orthographic half-height to
        /// 0.45 × this value, so in practice it is the zoom level.
        /// </summary>
        private float _distance = 10f;
        /// <summary>
        /// Radius enclosing the model, set by BuildConcrete with a minimum of 1. It drives the zoom
        /// limits, the default distances and the column-axis pick tolerance.
        /// </summary>
        private float _fitRadius = 4f;

        private struct StoryBoxGl
        {
            /// <summary>
            /// Axis-aligned bounds of one story box in GL coordinates, read by
            /// TryPickConcreteAlongRay.
            /// </summary>
            public float X0, X1, Y0, Y1, Z0, Z1;
        }
        private readonly List<StoryBoxGl> _storyBoxes = new List<StoryBoxGl>(32);
        /// <summary>
        /// Time of the previous plain middle-button press. A second press within MiddleDblClickMs
        /// resets the camera.
        /// </summary>
        private DateTime _lastMiddleClickUtc = DateTime.MinValue;
        private const int MiddleDblClickMs = 350;

        /// <summary>
        /// Camera target (orbit pivot) in GL space. Zoom, pan and retargeting move it.
        /// </summary>
        private float _tx, _ty, _tz;
        /// <summary>
        /// Model centre set by BuildConcrete: x and z are 0, and y is half the total height above
        /// _zBase.
        /// </summary>
        private float _cx, _cy, _cz;
        /// <summary>
        /// GL Y range of the model, from 0 to the total height; TryClosestOnColumnAxis clamps to
        /// it.
        /// </summary>
        private float _modelY0, _modelY1;
        /// <summary>
        /// Once set, Rebuild keeps the current camera instead of refitting.
        /// </summary>
        private bool _cameraFitted;
        /// <summary>
        /// Set by ShowFrontElevation so that ApplySideViewCamera re-applies the elevation yaw.
        /// Orbiting or a camera fit clears it.
        /// </summary>
        private bool _frontElevation;

        // Navigation renders are paced to NavRenderMinMs; a full-detail render follows ZoomSettleMs
        // after the last navigation input.
        private int _lastNavRenderTick;
        // Hover grip hit-testing runs at most every HoverGripMinMs; mouse-down always resolves fresh.
        private int _lastHoverGripTick;
        private const int HoverGripMinMs = 40;
        private const int NavRenderMinMs = 15;
        /// <summary>
        /// EndCameraNav fires this long after the last ScheduleZoomSettle call; only wheel zoom
        /// arms the timer, while orbit and pan end on mouse-up.
        /// </summary>
        private const int ZoomSettleMs = 500;

        /// <summary>
        /// Created on the first zoom. Each zoom restarts it, and its Tick ends navigation with a
        /// full-detail render.
        /// </summary>
        private System.Windows.Forms.Timer _navSettleTimer;
        /// <summary>
        /// Set by BeginCameraNav and cleared only in EndCameraNav. If this flag or either drag flag
        /// is set, Render draws in draft mode.
        /// </summary>
        private bool _navActive;
        private bool _orbitDrag;
        private bool _panDrag;

        /// <summary>
        /// The order matters. Opaque styles and the background colour are applied before the
        /// context is created, and the context gets at least 2×2 pixels. Event handlers and the
        /// surface guard are attached even when GL setup fails; in that case IsReady stays false
        /// and the rendering paths return early.
        /// </summary>
        public ColumnDesignerGlView(ColumnDesignerForm form, Control host)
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
            // The context's device context handle, converted for the SwapBuffers import; 0 when no
            // context exists.
            _hdc = (uint)(_glContext != null ? (int)_glContext.Hdc : 0);
            _glReady = _glContext != null && _glContext.IsReady;
            try
            {
                // If the context cannot be made current, the view is marked unusable instead of
                // throwing.
                if (BindGl()) Gl.glViewport(0, 0, w, h);
                else _glReady = false;
            }
            catch
            {
                _glReady = false;
            }
            _host.MouseDown += Host_MouseDown;
            _host.MouseMove += Host_MouseMove;
            _host.MouseUp += Host_MouseUp;
            _host.MouseWheel += Host_MouseWheel;
            _host.Resize += Host_Resize;
            _host.Paint += Host_Paint;
            _host.PreviewKeyDown += Host_PreviewKeyDown;
            _host.KeyDown += Host_KeyDown;
            // Created last, so WM_PAINT redraws reach Render only after the context and handlers
            // are in place.
            _guard = new GlSurfaceGuard(_host, Render);
        }

        public bool IsReady
        {
            get { return _glReady && !_disposed; }
        }

        /// <summary>
        /// Sets the protected Control styles through reflection: user painting, opaque, all
        /// painting in WM_PAINT, and no built-in double buffering. This stops WinForms from
        /// clearing or buffering over the GL frame. If reflection fails, the host keeps its current
        /// styles.
        /// </summary>
        private static void TryMakeOpaqueGlSurface(Control c)
        {
            try
            {
                typeof(Control).InvokeMember("SetStyle",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                    null, c,
                    new object[] { ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true });
                typeof(Control).InvokeMember("SetStyle",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                    null, c,
                    new object[] { ControlStyles.OptimizedDoubleBuffer, false });
            }
            catch { }
        }

        /// <summary>
        /// Makes the context current for the GL calls that follow. Returns false after disposal,
        /// when setup failed, or when MakeCurrent fails. The SetOpenGL call on ShadowEngine's
        /// OpenGLControl follows each successful bind, and its exceptions are ignored.
        /// </summary>
        private bool BindGl()
        {
            if (_disposed || !_glReady || _glContext == null) return false;
            if (!_glContext.MakeCurrent()) return false;
            try { ShadowEngine.OpenGL.OpenGLControl.SetOpenGL(); } catch { }
            return true;
        }

        /// <summary>
        /// Full rebuild. It deletes the bar, concrete and connected-beam lists, then rebuilds
        /// concrete first, which sets the centre and fit radius that the camera fit uses. Next come
        /// the bars, then highlighting (which recompiles the bar batch list), a camera fit only if
        /// none was done before, and one full-detail frame. Any exception aborts quietly.
        /// </summary>
        public void Rebuild()
        {
            if (!IsReady) return;
            try
            {
                if (!BindGl()) return;
                DisposeBars();
                DisposeConcreteList();
                DisposeConnectedBeamsList();
                BuildConcrete();
                BuildBars();
                ApplyHighlightFromForm();
                FitCameraIfNeeded(!_cameraFitted);
                RenderCore(false);
            }
            catch { }
        }

        /// <summary>
        /// Bar-only rebuild used during grip drags, nudges and grip release. Concrete, connected
        /// beams and camera are left unchanged, and the frame is drawn at full detail whatever the
        /// navigation flags say.
        /// </summary>
        public void RebuildBarsKeepCamera()
        {
            if (!IsReady) return;
            try
            {
                if (!BindGl()) return;
                DisposeBars();
                BuildBars();
                ApplyHighlightFromForm();
                RenderCore(false);
            }
            catch { }
        }

        /// <summary>
        /// Refreshes highlight colours, the bar batch list and the grip cache from the form's
        /// selection, then renders. Call it after the form's selection changes.
        /// </summary>
        public void SyncSelectionHighlight()
        {
            if (!IsReady) return;
            try
            {
                if (!BindGl()) return;
                ApplyHighlightFromForm();
                RebuildGripCache();
                Render();
            }
            catch { }
        }

        /// <summary>
        /// Forces the isometric fit even if the camera was fitted before, using the centre and
        /// radius from the last BuildConcrete.
        /// </summary>
        public void ResetCamera()
        {
            _cameraFitted = false;
            FitCameraIfNeeded(true);
            Render();
        }

        /// <summary>
        /// Elevation view looking horizontally (pitch 0) at the model centre from the side the form
        /// selects: side 2 gives yaw 0, side 4 gives 180, side 3 gives 270 and any other value
        /// gives 90. Distance is 1.4 × fit radius with a minimum of 2, which is closer than the
        /// 2.25 × used by the isometric fit.
        /// </summary>
        public void ShowFrontElevation()
        {
            if (!IsReady) return;
            _frontElevation = true;
            int side = _form.AnySideView;
            if (side == 2) _yaw = 0f;
            else if (side == 4) _yaw = 180f;
            else if (side == 3) _yaw = 270f;
            else _yaw = 90f;
            _pitch = 0f;
            _tx = _cx;
            _ty = _cy;
            _tz = _cz;
            _distance = Math.Max(_fitRadius * 1.4f, 2f);
            _cameraFitted = true;
            Render();
        }

        /// <summary>
        /// Called when the form's side selection changes. It re-aims only while the elevation view
        /// is active; otherwise it just redraws.
        /// </summary>
        public void ApplySideViewCamera()
        {
            if (!IsReady) return;
            if (_frontElevation) ShowFrontElevation();
            else Render();
        }

        /// <summary>
        /// Zooms toward the centre of the client area.
        /// </summary>
        public void ZoomByFactor(float factor)
        {
            if (!IsReady) return;
            int w = Math.Max(2, _host.ClientSize.Width);
            int h = Math.Max(2, _host.ClientSize.Height);
            ZoomByFactor(factor, w / 2, h / 2);
        }

        /// <summary>
        /// Clamps the new distance to [max(0.25, 0.08·r), max(40, 12·r)], where r is _fitRadius. It
        /// then moves the target toward the world point under the cursor by the same ratio, so that
        /// point stays fixed on screen. Example: distance 10 and factor 0.88 give 8.8, a ratio of
        /// 0.88, so a target 1 unit from the picked point ends 0.88 units from it. If no point
        /// resolves, the zoom is about the current target.
        /// </summary>
        public void ZoomByFactor(float factor, int mouseX, int mouseY)
        {
            if (!IsReady || factor < 0.001f) return;
            float oldDistance = _distance;
            float minDistance = Math.Max(0.25f, _fitRadius * 0.08f);
            float maxDistance = Math.Max(40f, _fitRadius * 12f);
            float newDistance = oldDistance * factor;
            if (newDistance < minDistance) newDistance = minDistance;
            if (newDistance > maxDistance) newDistance = maxDistance;
            float ratio = newDistance / oldDistance;
            // A clamped zoom that changes nothing returns before navigation starts, so no draft
            // frame or settle timer follows.
            if (Math.Abs(ratio - 1f) < 1e-06f) return;
            float px, py, pz;
            if (TryResolveWorldPointAtScreen(mouseX, mouseY, out px, out py, out pz))
            {
                _tx = px + (_tx - px) * ratio;
                _ty = py + (_ty - py) * ratio;
                _tz = pz + (_tz - pz) * ratio;
            }
            _distance = newDistance;
            // Draft frames are rate-limited, and the restarted settle timer guarantees a
            // full-detail frame ZoomSettleMs after the last wheel step.
            BeginCameraNav();
            if (TryBeginNavRender()) Render();
            ScheduleZoomSettle();
        }

        /// <summary>
        /// One call multiplies the distance by 0.88 for a positive delta or by 1/0.88 for a
        /// negative one; with Ctrl held the step is 0.94, for finer zoom. Only the sign of delta is
        /// used, so a delta of several notches still zooms a single step.
        /// </summary>
        public void ApplyWheelDelta(int delta, int mouseX, int mouseY)
        {
            if (!IsReady || delta == 0) return;
            try
            {
                // Taking focus lets later arrow-key nudges reach Host_KeyDown. Focus failures are
                // ignored.
                if (!_host.Focused) _host.Focus();
            }
            catch { }
            float step = (Control.ModifierKeys & Keys.Control) != 0 ? 0.94f : 0.88f;
            float factor = delta > 0 ? step : 1f / step;
            ZoomByFactor(factor, mouseX, mouseY);
        }

        /// <summary>
        /// Leaves elevation mode without changing the angles; the orbit drag that calls this then
        /// adjusts them.
        /// </summary>
        private void ExitFrontElevationToOrbit()
        {
            if (!_frontElevation) return;
            _frontElevation = false;
        }

        /// <summary>
        /// Chooses draft mode while any navigation is in progress.
        /// </summary>
        public void Render()
        {
            bool draft = _navActive || _orbitDrag || _panDrag;
            RenderCore(draft);
        }

        /// <summary>
        /// Draws one frame. Draft mode skips lighting and blending and shows bars as centerlines.
        /// Full mode draws translucent concrete with depth writes off, so bars behind it stay
        /// visible. It then draws lit bars, connected beams with their rebar, local axes, story
        /// outlines, grips, the selection rectangle and the axis inset. Exceptions are swallowed,
        /// and _painting is reset in finally.
        /// </summary>
        private void RenderCore(bool draft)
        {
            // Skips re-entrant calls and windows smaller than 2 pixels in either direction.
            if (!IsReady || _painting) return;
            if (_host.ClientSize.Width < 2 || _host.ClientSize.Height < 2) return;
            _painting = true;
            try
            {
                if (!BindGl()) return;
                int w = Math.Max(2, _host.ClientSize.Width);
                int h = Math.Max(2, _host.ClientSize.Height);
                Gl.glViewport(0, 0, w, h);
                Gl.glClearColor(0.78f, 0.78f, 0.8f, 1f);
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glEnable(Gl.GL_NORMALIZE);
                // Flat shading in draft frames reduces per-vertex work while navigating.
                Gl.glShadeModel(draft ? Gl.GL_FLAT : Gl.GL_SMOOTH);
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                // Projection and camera are rebuilt from the current state on every frame. The
                // grip, pick and drag helpers rebuild the same matrices, so their screen positions
                // match what was drawn.
                ApplyProjection(w, h);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                ApplyCamera();
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                if (draft)
                {
                    // Draft frames draw only the concrete list, the connected-beam lists, the bar
                    // centerlines and the axis inset, all without lighting or blending.
                    Gl.glDisable(Gl.GL_LIGHTING);
                    Gl.glDisable(Gl.GL_BLEND);
                    Gl.glDepthMask(Gl.GL_TRUE);
                    if (_concreteList != 0) Gl.glCallList(_concreteList);
                    if (ShowConnectedBeams)
                    {
                        // The connected-beam lists can be compiled during a draft frame, but BarGL
                        // rebar for those beams is built only in full frames.
                        EnsureConnectedBeamsGeometryBuilt();
                        if (_connectedBeamsSolidList != 0) Gl.glCallList(_connectedBeamsSolidList);
                        Gl.glDepthMask(Gl.GL_TRUE);
                        Gl.glDisable(Gl.GL_BLEND);
                        if (_connectedBeamsEdgeList != 0) Gl.glCallList(_connectedBeamsEdgeList);
                    }
                    DrawColumnBarsCenterlinesLod();
                    DrawWorldAxesHud(w, h);
                }
                else
                {
                    SetupLights();
                    Gl.glEnable(Gl.GL_BLEND);
                    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                    // Depth writes are off while the translucent concrete and the clash overlay
                    // draw, so they do not hide the bars drawn afterwards. Writes are turned back
                    // on before the bars.
                    Gl.glDepthMask(Gl.GL_FALSE);
                    if (_concreteList != 0) Gl.glCallList(_concreteList);
                    if (ShowCoverClash) DrawCoverClashOverlay();
                    Gl.glDepthMask(Gl.GL_TRUE);
                    Gl.glDisable(Gl.GL_BLEND);
                    Gl.glEnable(Gl.GL_LIGHTING);
                    Gl.glEnable(Gl.GL_COLOR_MATERIAL);
                    Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT_AND_DIFFUSE);
                    // Uses the compiled batch when one exists; otherwise the loop draws the same
                    // BarGL objects one by one.
                    if (_barsBatchList != 0)
                        Gl.glCallList(_barsBatchList);
                    else
                    {
                        for (int i = 0; i < _bars.Count; i++)
                        {
                            if (_bars[i] != null) _bars[i].Draw();
                        }
                    }
                    Gl.glDisable(Gl.GL_LIGHTING);
                    if (ShowConnectedBeams)
                    {
                        // Compiles the beam lists if needed and draws them. On a still frame it
                        // also builds the beam rebar from the members recorded during compilation.
                        EnsureConnectedBeamsDrawn();
                        DrawConnectedBeamBarsFull();
                    }
                    if (ShowLocalAxes) DrawColumnLocalAxes();
                    DrawStoryPlanes();
                    DrawGripsOverlay(w, h);
                    DrawSelectionRectOverlay(w, h);
                    DrawWorldAxesHud(w, h);
                }
                // Presents the frame. This is reached only when binding succeeded and nothing
                // above threw.
                SwapBuffers(_hdc);
            }
            catch { }
            finally
            {
                _painting = false;
            }
        }

        /// <summary>
        /// Draft-mode bars: each BarGL's DrawCenterline runs inside a single GL_LINES block, which
        /// is much cheaper than replaying its cylinder list. Smoothing and line width are reset
        /// afterwards.
        /// </summary>
        private void DrawColumnBarsCenterlinesLod()
        {
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);
            Gl.glLineWidth(2f);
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
        /// Allows a navigation render only if at least NavRenderMinMs have passed since the last
        /// one. Environment.TickCount can wrap, so a negative elapsed value counts as enough time,
        /// and a stored tick of 0 also allows the render. Example: last render at 1000, now 1010
        /// gives 10 ms and is skipped; now 1016 is drawn and stored.
        /// </summary>
        private bool TryBeginNavRender()
        {
            int now = Environment.TickCount;
            int elapsed = now - _lastNavRenderTick;
            if (_lastNavRenderTick != 0 && elapsed >= 0 && elapsed < NavRenderMinMs) return false;
            _lastNavRenderTick = now;
            return true;
        }

        /// <summary>
        /// Marks navigation as active and cancels a pending settle, so a full-detail frame cannot
        /// interrupt a drag in progress.
        /// </summary>
        private void BeginCameraNav()
        {
            _navActive = true;
            StopNavSettleTimer();
            // Drop the connected beams' BarGL objects while navigating; they are rebuilt on the next
            // full-detail render.
            DisposeConnectedBeamBars();
        }

        /// <summary>
        /// Ends navigation with one full-detail frame, and returns without rendering if navigation
        /// was not active. Called by the settle timer and on mouse-up.
        /// </summary>
        private void EndCameraNav()
        {
            StopNavSettleTimer();
            if (!_navActive) return;
            _navActive = false;
            _orbitDrag = false;
            _panDrag = false;
            RenderCore(false);
        }

        // Re-arm the settle timer on every nav event so a full-detail render follows the last one.
        private void ScheduleZoomSettle()
        {
            // This is a WinForms timer, so its Tick runs on the UI thread, where the GL context is
            // used.
            if (_navSettleTimer == null)
            {
                _navSettleTimer = new System.Windows.Forms.Timer();
                _navSettleTimer.Tick += delegate { EndCameraNav(); };
            }
            // Stopping and restarting resets the countdown, so only the last wheel step of a burst
            // leads to EndCameraNav.
            _navSettleTimer.Stop();
            _navSettleTimer.Interval = ZoomSettleMs;
            _navSettleTimer.Start();
        }

        private void StopNavSettleTimer()
        {
            if (_navSettleTimer != null) _navSettleTimer.Stop();
        }

        // Compiles all bar draws into one display list.
        private void RebuildBarsBatchList()
        {
            // Deletes the previous list first, so repeated highlight syncs do not pile up lists.
            // BarGL.Draw calls are recorded at compile time, which is why the list is recompiled
            // after highlights change. With no bars, _barsBatchList stays 0.
            DisposeBarsBatchList();
            if (_bars.Count == 0) return;
            _barsBatchList = Gl.glGenLists(1);
            Gl.glNewList(_barsBatchList, Gl.GL_COMPILE);
            for (int i = 0; i < _bars.Count; i++)
            {
                if (_bars[i] != null) _bars[i].Draw();
            }
            Gl.glEndList();
        }

        private void DisposeBarsBatchList()
        {
            if (_barsBatchList != 0)
            {
                try { Gl.glDeleteLists(_barsBatchList, 1); } catch { }
                _barsBatchList = 0;
            }
        }

        /// <summary>
        /// Compiles the connected beams from two walks over the model: one with blending on and
        /// depth writes off for the translucent solids, and one for the opaque edges. _zBase is
        /// refreshed first because ToGl uses it, and the origin list is cleared so only the solid
        /// pass refills it. Returns at once while the solid list exists.
        /// </summary>
        private void EnsureConnectedBeamsGeometryBuilt()
        {
            if (_connectedBeamsSolidList != 0) return;
            _zBase = _form.GetGlZBase();
            _connectedJaezOrigins.Clear();
            _connectedBeamsSolidList = Gl.glGenLists(1);
            Gl.glNewList(_connectedBeamsSolidList, Gl.GL_COMPILE);
            DrawConnectedBeams(true, false);
            Gl.glEndList();
            _connectedBeamsEdgeList = Gl.glGenLists(1);
            Gl.glNewList(_connectedBeamsEdgeList, Gl.GL_COMPILE);
            DrawConnectedBeams(false, true);
            Gl.glEndList();
        }

        // Full-quality connected beams: solid tint + wire edges.
        private void EnsureConnectedBeamsDrawn()
        {
            EnsureConnectedBeamsGeometryBuilt();
            if (_connectedBeamsSolidList != 0) Gl.glCallList(_connectedBeamsSolidList);
            if (_connectedBeamsEdgeList != 0) Gl.glCallList(_connectedBeamsEdgeList);
            // Beam rebar is built only on a still frame, only when _connectedBeamBars is empty,
            // and only when the solid pass recorded at least one Jaez member.
            if (!_navActive && !_orbitDrag && !_panDrag && _connectedBeamBars.Count == 0 && _connectedJaezOrigins.Count > 0)
                BuildConnectedBeamRebars();
        }

        /// <summary>
        /// Draws nothing during navigation or before BuildConnectedBeamRebars has produced bars.
        /// Lighting is switched on only around these cylinders.
        /// </summary>
        private void DrawConnectedBeamBarsFull()
        {
            if (_navActive || _orbitDrag || _panDrag || _connectedBeamBars.Count == 0) return;
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_COLOR_MATERIAL);
            Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT_AND_DIFFUSE);
            if (_connectedBeamBarsBatchList != 0)
                Gl.glCallList(_connectedBeamBarsBatchList);
            else
            {
                for (int i = 0; i < _connectedBeamBars.Count; i++)
                {
                    if (_connectedBeamBars[i] != null) _connectedBeamBars[i].Draw();
                }
            }
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Deletes both beam lists and the beam rebar and forgets the recorded members, so the next
        /// frame that shows connected beams recompiles everything from the current model.
        /// </summary>
        private void DisposeConnectedBeamsList()
        {
            if (_connectedBeamsSolidList != 0)
            {
                try { Gl.glDeleteLists(_connectedBeamsSolidList, 1); } catch { }
                _connectedBeamsSolidList = 0;
            }
            if (_connectedBeamsEdgeList != 0)
            {
                try { Gl.glDeleteLists(_connectedBeamsEdgeList, 1); } catch { }
                _connectedBeamsEdgeList = 0;
            }
            DisposeConnectedBeamBars();
            _connectedJaezOrigins.Clear();
        }

        /// <summary>
        /// Frees the batch list and each BarGL's own list. BeginCameraNav calls this, so navigation
        /// shows beams without rebar until the next still full frame rebuilds it.
        /// </summary>
        private void DisposeConnectedBeamBars()
        {
            if (_connectedBeamBarsBatchList != 0)
            {
                try { Gl.glDeleteLists(_connectedBeamBarsBatchList, 1); } catch { }
                _connectedBeamBarsBatchList = 0;
            }
            for (int i = 0; i < _connectedBeamBars.Count; i++)
            {
                if (_connectedBeamBars[i] != null) _connectedBeamBars[i].DisposeList();
            }
            _connectedBeamBars.Clear();
        }

        /// <summary>
        /// Resets to the isometric view at 2.25 × fit radius (minimum 3), looking at the model
        /// centre. With force false it acts only the first time, which is how Rebuild keeps a
        /// camera the user has moved. Example: fit radius 4 gives distance 9.
        /// </summary>
        private void FitCameraIfNeeded(bool force)
        {
            if (!force && _cameraFitted) return;
            _frontElevation = false;
            _distance = Math.Max(_fitRadius * 2.25f, 3f);
            _tx = _cx;
            _ty = _cy;
            _tz = _cz;
            _yaw = IsoYawDeg;
            _pitch = IsoPitchDeg;
            _cameraFitted = true;
        }

        /// <summary>
        /// Orthographic projection with half-height 0.45 × _distance (minimum 0.05) and width
        /// scaled by the aspect ratio, so changing _distance zooms. Near and far planes sit at ±500
        /// from the eye. Example: distance 10 in an 800×400 window gives x in ±9 and y in ±4.5.
        /// </summary>
        private void ApplyProjection(int w, int h)
        {
            double aspect = Math.Max(w, 1) / (double)Math.Max(h, 1);
            double half = _distance * 0.45;
            if (half < 0.05) half = 0.05;
            Gl.glOrtho(-half * aspect, half * aspect, -half, half, -500d, 500d);
        }

        /// <summary>
        /// Derives the camera frame from yaw and pitch. fwd points from the target toward the eye,
        /// right is horizontal and perpendicular to fwd, and up = right × (−fwd), normalised.
        /// Example: yaw 0 and pitch 0 give fwd (1,0,0), right (0,0,−1) and up (0,1,0). When fwd is
        /// vertical, right falls back to +X.
        /// </summary>
        private void GetCameraAxes(out float rightX, out float rightY, out float rightZ,
            out float upX, out float upY, out float upZ,
            out float fwdX, out float fwdY, out float fwdZ)
        {
            double yawRad = _yaw * Math.PI / 180d;
            double pitchRad = _pitch * Math.PI / 180d;
            float cp = (float)Math.Cos(pitchRad);
            float sp = (float)Math.Sin(pitchRad);
            float cy = (float)Math.Cos(yawRad);
            float sy = (float)Math.Sin(yawRad);
            fwdX = cp * cy;
            fwdY = sp;
            fwdZ = cp * sy;
            float horiz = (float)Math.Sqrt(fwdX * fwdX + fwdZ * fwdZ);
            if (horiz > 0.0001f)
            {
                rightX = fwdZ / horiz;
                rightY = 0f;
                rightZ = -fwdX / horiz;
            }
            else
            {
                rightX = 1f;
                rightY = 0f;
                rightZ = 0f;
            }
            float viewX = -fwdX;
            float viewY = -fwdY;
            float viewZ = -fwdZ;
            upX = rightY * viewZ - rightZ * viewY;
            upY = rightZ * viewX - rightX * viewZ;
            upZ = rightX * viewY - rightY * viewX;
            float len = (float)Math.Sqrt(upX * upX + upY * upY + upZ * upZ);
            if (len < 0.0001f)
            {
                upX = 0f;
                upY = 1f;
                upZ = 0f;
            }
            else
            {
                upX /= len;
                upY /= len;
                upZ /= len;
            }
        }

        /// <summary>
        /// Places the eye at target + distance × fwd and looks at the target using the derived up
        /// vector.
        /// </summary>
        private void ApplyCamera()
        {
            float rx, ry, rz, ux, uy, uz, fx, fy, fz;
            GetCameraAxes(out rx, out ry, out rz, out ux, out uy, out uz, out fx, out fy, out fz);
            float eyeX = _tx + _distance * fx;
            float eyeY = _ty + _distance * fy;
            float eyeZ = _tz + _distance * fz;
            Glu.gluLookAt(eyeX, eyeY, eyeZ, _tx, _ty, _tz, ux, uy, uz);
        }

        /// <summary>
        /// Called after ApplyCamera, so the position is transformed by the view matrix and the
        /// light direction stays fixed relative to the model as the camera turns. A w of 0 makes
        /// the light directional.
        /// </summary>
        private static void SetupLights()
        {
            Gl.glEnable(Gl.GL_LIGHT0);
            float[] position = new float[] { 0.5f, 0.85f, 0.4f, 0f };
            float[] ambient = new float[] { 0.28f, 0.28f, 0.3f, 1f };
            float[] diffuse = new float[] { 0.85f, 0.85f, 0.82f, 1f };
            float[] specular = new float[] { 0.35f, 0.35f, 0.35f, 1f };
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, position);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_AMBIENT, ambient);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, diffuse);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, specular);
        }

        // Z offset subtracted by ToGl (bottom of the lowest story).
        private double _zBase;

        /// <summary>
        /// Maps design coordinates (x and y in plan, z as elevation) to GL space: GL x = x, GL y =
        /// elevation above _zBase, GL z = −y, a Y-up right-handed frame. Example: design (1, 2, 5)
        /// with _zBase 3 gives GL (1, 2, −2). TryMapGripDrag reverses this mapping.
        /// </summary>
        private void ToGl(double x, double y, double zAbs, out float gx, out float gy, out float gz)
        {
            gx = (float)x;
            gy = (float)(zAbs - _zBase);
            gz = (float)(-y);
        }

        // Build full Jaez rebar of the connected members as BarGL cylinders in one display list.
        private void BuildConnectedBeamRebars()
        {
            // Discards any previous beam rebar so bars are not duplicated, then creates one BarGL
            // per emitted segment and compiles them all into one batch list.
            DisposeConnectedBeamBars();
            EnumerateConnectedBeamSegments(delegate(
                float gx1, float gy1, float gz1,
                float gx2, float gy2, float gz2,
                double diamM, BarGL.Kind kind)
            {
                BarGL b = BarGL.FromEndpoints(gx1, gy1, gz1, gx2, gy2, gz2, diamM, kind);
                b.Create();
                _connectedBeamBars.Add(b);
            });
            // When nothing was emitted, no list is created and DrawConnectedBeamBarsFull draws
            // nothing.
            if (_connectedBeamBars.Count == 0) return;
            _connectedBeamBarsBatchList = Gl.glGenLists(1);
            Gl.glNewList(_connectedBeamBarsBatchList, Gl.GL_COMPILE);
            for (int i = 0; i < _connectedBeamBars.Count; i++)
            {
                if (_connectedBeamBars[i] != null) _connectedBeamBars[i].Draw();
            }
            Gl.glEndList();
        }

        // Emits one segment per consecutive bar point pair and per stirrup edge of every connected Jaez member.
        private delegate void ConnectedBeamSegAction(
            float gx1, float gy1, float gz1,
            float gx2, float gy2, float gz2,
            double diamM, BarGL.Kind kind);

        /// <summary>
        /// Walks each recorded Jaez member. Longitudinal bars are emitted as smoothed polylines and
        /// stirrups as rounded or straight loops, each mapped through the member's frame basis and
        /// then offset into the column's drawing frame. Members without span data or a first beam
        /// frame are skipped, as is everything when MainForm data is missing. All arrays are
        /// indexed from 1.
        /// </summary>
        private void EnumerateConnectedBeamSegments(ConnectedBeamSegAction emit)
        {
            if (emit == null || _connectedJaezOrigins.Count == 0) return;
            MainForm main = MainForm.TryGetMainForm();
            if (main == null || main.JaezElement == null) return;
            _zBase = _form.GetGlZBase();
            for (int oi = 0; oi < _connectedJaezOrigins.Count; oi++)
            {
                ConnectedJaezOrigin origin = _connectedJaezOrigins[oi];
                JaezElements jaez = main.JaezElement[origin.JaezIndex];
                if (jaez == null) continue;
                if (jaez.SpanBeams == null || jaez.SpanBeamsNumber == null || jaez.SpanNumber < 1) continue;
                if (jaez.SpanBeamsNumber[1] < 1) continue;
                // The local basis comes from the first beam frame of the first span and the
                // member's start value, which is 0 when it cannot be read.
                int firstFrame = jaez.SpanBeams[1, 1];
                if (firstFrame < 1) continue;
                int start = 0;
                try
                {
                    if (jaez.anystart != null) start = jaez.anystart[1];
                }
                catch { }
                GlJaezRebarMap.FrameBasis basis = GlJaezRebarMap.Build(firstFrame, start);

                int barCount = jaez.ReinforcementBarNumberD;
                for (int bar = 1; bar <= barCount; bar++)
                {
                    // Diameters are in millimetres with a 6 mm floor, converted to metres: 16
                    // becomes 0.016.
                    double diamM = Math.Max(jaez.ReinforcementDiameterD[bar], 6) / 1000d;
                    int pointCount = jaez.ReinforcementPointNumbersD != null ? jaez.ReinforcementPointNumbersD[bar] : 0;
                    // A count below two is raised to two, so points 1 and 2 are read even when the
                    // stored count is 0 or 1.
                    if (pointCount < 2) pointCount = 2;
                    List<double[]> points = new List<double[]>(pointCount);
                    for (int p = 1; p <= pointCount; p++)
                    {
                        points.Add(new double[]
                        {
                            jaez.ReinforcementPointXRD[bar, p],
                            jaez.ReinforcementPointYRD[bar, p],
                            jaez.ReinforcementPointZRD[bar, p]
                        });
                    }
                    // Corner fillets use a radius of twice the bar diameter, at least 12 mm. If
                    // smoothing returns fewer than two points, the raw polyline is used.
                    double bendRadius = Math.Max(2d * diamM, 0.012);
                    List<double[]> smooth = GlRebarGeometry.SmoothPolylineCorners(points, bendRadius, 10);
                    if (smooth == null || smooth.Count < 2) smooth = points;
                    for (int s = 0; s < smooth.Count - 1; s++)
                    {
                        EmitConnectedJaezGlSegment(ref basis, origin, emit,
                            smooth[s][0], smooth[s][1], smooth[s][2],
                            smooth[s + 1][0], smooth[s + 1][1], smooth[s + 1][2],
                            diamM, BarGL.Kind.Longitudinal);
                    }
                }

                int stirrupCount = jaez.stirrupsNumber;
                for (int st = 1; st <= stirrupCount; st++)
                {
                    double stirrupDiamM = Math.Max(jaez.stirrupDiameter[st], 6) / 1000d;
                    int stirrupPoints = jaez.stirrupPointNumbers != null ? jaez.stirrupPointNumbers[st] : 0;
                    bool rounded = false;
                    // Four or more points take the rounded path, which reads only points 1–4 (x
                    // from point 1 only) and adds closing hooks. With fewer points, or when the
                    // rounded polyline is too short, each edge is emitted straight.
                    if (stirrupPoints >= 4)
                    {
                        double x1 = jaez.stirrupPointXR[st, 1];
                        double y1 = jaez.stirrupPointYR[st, 1];
                        double y2 = jaez.stirrupPointYR[st, 2];
                        double y3 = jaez.stirrupPointYR[st, 3];
                        double y4 = jaez.stirrupPointYR[st, 4];
                        double z1 = jaez.stirrupPointZR[st, 1];
                        double z2 = jaez.stirrupPointZR[st, 2];
                        double z3 = jaez.stirrupPointZR[st, 3];
                        double z4 = jaez.stirrupPointZR[st, 4];
                        List<double[]> poly = GlRebarGeometry.BuildRoundedStirrupPolyline(x1, y1, y2, y3, y4, z1, z2, z3, z4, stirrupDiamM);
                        if (poly != null && poly.Count >= 2)
                        {
                            for (int s = 0; s < poly.Count - 1; s++)
                            {
                                EmitConnectedJaezGlSegment(ref basis, origin, emit,
                                    poly[s][0], poly[s][1], poly[s][2],
                                    poly[s + 1][0], poly[s + 1][1], poly[s + 1][2],
                                    stirrupDiamM, BarGL.Kind.Stirrup);
                            }
                            double[] hook1A, hook1B, hook2A, hook2B;
                            if (GlRebarGeometry.TryBuildStirrupClosingHooks(x1, y1, y2, y3, y4, z1, z2, z3, z4, stirrupDiamM,
                                out hook1A, out hook1B, out hook2A, out hook2B))
                            {
                                EmitConnectedJaezGlSegment(ref basis, origin, emit,
                                    hook1A[0], hook1A[1], hook1A[2], hook1B[0], hook1B[1], hook1B[2],
                                    stirrupDiamM, BarGL.Kind.Stirrup);
                                EmitConnectedJaezGlSegment(ref basis, origin, emit,
                                    hook2A[0], hook2A[1], hook2A[2], hook2B[0], hook2B[1], hook2B[2],
                                    stirrupDiamM, BarGL.Kind.Stirrup);
                            }
                            rounded = true;
                        }
                    }
                    if (!rounded)
                    {
                        for (int p = 1; p <= stirrupPoints; p++)
                        {
                            // Wraps the last point back to point 1 to close the loop.
                            int next = p < stirrupPoints ? p + 1 : 1;
                            EmitConnectedJaezGlSegment(ref basis, origin, emit,
                                jaez.stirrupPointXR[st, p], jaez.stirrupPointYR[st, p], jaez.stirrupPointZR[st, p],
                                jaez.stirrupPointXR[st, next], jaez.stirrupPointYR[st, next], jaez.stirrupPointZR[st, next],
                                stirrupDiamM, BarGL.Kind.Stirrup);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps both ends from member-local to world coordinates, then shifts plan coordinates by
        /// (Dx − ColWx, Dy − ColWy) so the column's first joint lands at the story offset. World z
        /// is kept as elevation before conversion to GL. Example: ColWx 10, Dx 0 and world x 12
        /// give drawing x 2.
        /// </summary>
        private void EmitConnectedJaezGlSegment(ref GlJaezRebarMap.FrameBasis basis, ConnectedJaezOrigin origin,
            ConnectedBeamSegAction emit,
            double xl1, double yl1, double zl1, double xl2, double yl2, double zl2,
            double diamM, BarGL.Kind kind)
        {
            double wx1, wy1, wz1;
            GlJaezRebarMap.ToWorld(ref basis, xl1, yl1, zl1, out wx1, out wy1, out wz1);
            double wx2, wy2, wz2;
            GlJaezRebarMap.ToWorld(ref basis, xl2, yl2, zl2, out wx2, out wy2, out wz2);
            double x1 = origin.Dx + (wx1 - origin.ColWx);
            double y1 = origin.Dy + (wy1 - origin.ColWy);
            double x2 = origin.Dx + (wx2 - origin.ColWx);
            double y2 = origin.Dy + (wy2 - origin.ColWy);
            float gx1, gy1, gz1;
            ToGl(x1, y1, wz1, out gx1, out gy1, out gz1);
            float gx2, gy2, gz2;
            ToGl(x2, y2, wz2, out gx2, out gy2, out gz2);
            emit(gx1, gy1, gz1, gx2, gy2, gz2, diamM, kind);
        }

        /// <summary>
        /// For each story the form describes, draws every frame not of type 2 that shares a joint
        /// with the story's column frame. A frame belonging to a Jaez member pulls in the whole
        /// member once (drawnJaez); other frames are drawn as a stub from the shared joint.
        /// drawnFrames stops a frame from being drawn twice across stories. Attributes are pushed
        /// so the blend and depth settings do not leak into later drawing.
        /// </summary>
        private void DrawConnectedBeams(bool drawSolids, bool drawEdges)
        {
            if (!drawSolids && !drawEdges) return;
            int storyCount = _form.GetGlStoryCount();
            if (storyCount < 1) return;
            int frameCount;
            try
            {
                // If the structural model cannot report a frame count, nothing is drawn.
                frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            }
            catch
            {
                return;
            }
            if (frameCount < 1) return;
            MainForm main = MainForm.TryGetMainForm();
            HashSet<int> drawnFrames = new HashSet<int>();
            HashSet<int> drawnJaez = new HashSet<int>();
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT | Gl.GL_CURRENT_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            if (drawSolids)
            {
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glDepthMask(Gl.GL_FALSE);
            }
            else
            {
                Gl.glDisable(Gl.GL_BLEND);
                Gl.glDepthMask(Gl.GL_TRUE);
            }
            for (int s = 1; s <= storyCount; s++)
            {
                int columnFrame;
                if (!_form.TryGetGlStoryFrame(s, out columnFrame)) continue;
                double z0, z1, bw, bh, sdx, sdy;
                if (!_form.TryGetGlStoryBox(s, out z0, out z1, out bw, out bh, out sdx, out sdy)) continue;
                int colJoint1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(columnFrame);
                int colJoint2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(columnFrame);
                double colWx = StructuralModelAnalysisBridge.GetX(colJoint1);
                double colWy = StructuralModelAnalysisBridge.GetY(colJoint1);
                for (int frame = 1; frame <= frameCount; frame++)
                {
                    if (frame == columnFrame) continue;
                    if (StructuralModelAnalysisBridge.GetFrameType(frame) == 2) continue;
                    int joint1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frame);
                    int joint2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frame);
                    // Only frames that touch either joint of the column frame count as connected.
                    if (joint1 != colJoint1 && joint1 != colJoint2 && joint2 != colJoint1 && joint2 != colJoint2) continue;
                    int jaezIndex;
                    if (main != null && TryFindJaezContainingFrame(main, frame, out jaezIndex))
                    {
                        if (drawnJaez.Add(jaezIndex))
                        {
                            DrawEntireJaezSolids(main, jaezIndex, colWx, colWy, sdx, sdy, drawnFrames, drawSolids, drawEdges);
                            if (drawSolids)
                            {
                                // Origins are recorded only during the solid pass, so the edge
                                // pass over the same members adds no duplicates.
                                _connectedJaezOrigins.Add(new ConnectedJaezOrigin { JaezIndex = jaezIndex, ColWx = colWx, ColWy = colWy, Dx = sdx, Dy = sdy });
                            }
                        }
                    }
                    else
                    {
                        if (drawnFrames.Contains(frame)) continue;
                        // The stub runs from the joint shared with the column toward the frame's
                        // other end.
                        int nearJoint = (joint1 == colJoint1 || joint1 == colJoint2) ? joint1 : joint2;
                        int farJoint = nearJoint == joint1 ? joint2 : joint1;
                        if (DrawConnectedBeamStub(frame, nearJoint, farJoint, colWx, colWy, sdx, sdy, drawSolids, drawEdges))
                            drawnFrames.Add(frame);
                    }
                }
            }
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glPopAttrib();
        }

        /// <summary>
        /// Linear search of every span and beam slot of members 1 to Jaez.Number; returns the first
        /// member that lists the frame. Cost grows with members × spans × beams, and the search
        /// runs for each connected frame on each story.
        /// </summary>
        private static bool TryFindJaezContainingFrame(MainForm main, int beamFrame, out int jaezIndex)
        {
            jaezIndex = 0;
            if (main == null || main.JaezElement == null || beamFrame < 1) return false;
            int count = Jaez.Number;
            for (int j = 1; j <= count; j++)
            {
                JaezElements element = main.JaezElement[j];
                if (element == null || element.SpanNumber < 1 || element.SpanBeams == null || element.SpanBeamsNumber == null) continue;
                for (int span = 1; span <= element.SpanNumber; span++)
                {
                    int beams = element.SpanBeamsNumber[span];
                    for (int b = 1; b <= beams; b++)
                    {
                        if (element.SpanBeams[span, b] == beamFrame)
                        {
                            jaezIndex = j;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Draws each beam frame of the member, skipping frames already drawn, all with one column
        /// offset: the one from the story on which the member was first reached.
        /// </summary>
        private void DrawEntireJaezSolids(MainForm main, int jaezIndex, double colWx, double colWy, double dx, double dy,
            HashSet<int> drawnFrames, bool drawSolids, bool drawEdges)
        {
            JaezElements element = main.JaezElement[jaezIndex];
            if (element == null || element.SpanNumber < 1 || element.SpanBeams == null || element.SpanBeamsNumber == null) return;
            for (int span = 1; span <= element.SpanNumber; span++)
            {
                int beams = element.SpanBeamsNumber[span];
                for (int b = 1; b <= beams; b++)
                {
                    int frame = element.SpanBeams[span, b];
                    if (frame < 1 || drawnFrames.Contains(frame)) continue;
                    if (StructuralModelAnalysisBridge.GetFrameType(frame) == 2) continue;
                    int joint1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frame);
                    int joint2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frame);
                    if (DrawConnectedBeamStub(frame, joint1, joint2, colWx, colWy, dx, dy, drawSolids, drawEdges))
                        drawnFrames.Add(frame);
                }
            }
        }

        /// <summary>
        /// Draws one frame as a prism along its plan direction, from the near joint to the far
        /// joint. Top faces sit at each joint's elevation, with the section hanging below. Section
        /// size defaults to 0.3 × 0.5 m, comes from the section store when available, and is
        /// floored at 0.15 wide and 0.2 deep. Frames shorter than 0.05 m in plan are skipped, and
        /// an exception returns false so the frame is not marked as drawn.
        /// </summary>
        private bool DrawConnectedBeamStub(int beamFrame, int nearJoint, int farJoint, double colWx, double colWy,
            double dx, double dy, bool drawSolids, bool drawEdges)
        {
            try
            {
                double nx = StructuralModelAnalysisBridge.GetX(nearJoint);
                double ny = StructuralModelAnalysisBridge.GetY(nearJoint);
                double nz = StructuralModelAnalysisBridge.GetZ(nearJoint);
                double fx = StructuralModelAnalysisBridge.GetX(farJoint);
                double fy = StructuralModelAnalysisBridge.GetY(farJoint);
                double fz = StructuralModelAnalysisBridge.GetZ(farJoint);
                double ux = fx - nx;
                double uy = fy - ny;
                double len = Math.Sqrt(ux * ux + uy * uy);
                if (len < 0.05) return false;
                ux /= len;
                uy /= len;
                double width = 0.3;
                double depth = 0.5;
                double bf = 0d;
                double tf = 0d;
                double tw = 0d;
                double twb = 0d;
                string designation = "";
                int rot22 = 0;
                int sectionId = StructuralModelAnalysisBridge.GetFrameSection(beamFrame);
                StructuralSection section;
                if (SectionStoreAccess.TryGetSection(sectionId, out section) && section != null)
                {
                    designation = section.Designation ?? "";
                    if (section.B > 1e-06) width = SecDimM(section.B);
                    if (section.D > 1e-06) depth = SecDimM(section.D);
                    else if (section.HT > 1e-06) depth = SecDimM(section.HT);
                    bf = SecDimM(section.BF);
                    tf = SecDimM(section.TF);
                    tw = SecDimM(section.TW);
                    twb = SecDimM(section.TWB);
                    rot22 = section.Rotated22;
                }
                width = Math.Max(width, 0.15);
                depth = Math.Max(depth, 0.2);
                double x0 = dx + (nx - colWx);
                double y0 = dy + (ny - colWy);
                double x1 = dx + (fx - colWx);
                double y1 = dy + (fy - colWy);
                // (px, py) is the plan unit normal to the beam axis, (ux, uy) turned 90°; the
                // section's lateral offsets are applied along it.
                double px = -uy;
                double py = ux;
                double[] lat, zDown;
                int n;
                BuildBeamSectionOutline(designation, width, depth, bf, tf, tw, twb, rot22, out lat, out zDown, out n);
                if (drawSolids)
                {
                    // Translucent fill for the solid pass; the edge pass draws opaque lines.
                    Gl.glColor4f(0.62f, 0.58f, 0.52f, 0.45f);
                    DrawBeamPrismSolid(x0, y0, x1, y1, px, py, nz, fz, lat, zDown, n);
                }
                if (drawEdges)
                {
                    Gl.glColor4f(0.22f, 0.2f, 0.18f, 1f);
                    Gl.glLineWidth(1.6f);
                    DrawBeamPrismWire(x0, y0, x1, y1, px, py, nz, fz, lat, zDown, n);
                    Gl.glLineWidth(1f);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        // Section dimensions larger than 5 are taken as millimetres.
        private static double SecDimM(double v)
        {
            // Example: 300 becomes 0.3, 0.3 stays 0.3, and −400 becomes −0.4.
            if (Math.Abs(v) > 5d) return v / 1000d;
            return v;
        }

        /// <summary>
        /// Builds a closed section outline as parallel arrays: lat is the offset across the beam
        /// and zDown the depth below its top. A T with a flange thickness gives 8 points, flange on
        /// top and web below, with web widths defaulting to B. An L gives 6 points anchored at the
        /// web's left edge, mirrored when rot22 is 1. Anything else becomes a B × D rectangle of 4
        /// points.
        /// </summary>
        private static void BuildBeamSectionOutline(string des, double B, double D, double BF, double TF, double TW, double TWB,
            int rot22, out double[] lat, out double[] zDown, out int n)
        {
            if (string.Equals(des, "T", StringComparison.OrdinalIgnoreCase) && (BF > 0.0001 || B > 0.0001) && TF > 0.0001)
            {
                double flange = BeamSectionOutlineHelper.FlangeWidthM("T", B, B, BF);
                double webTop = TW > 1e-06 ? TW : B;
                double webBottom = TWB > 1e-06 ? TWB : webTop;
                lat = new double[] { -flange / 2d, flange / 2d, flange / 2d, webTop / 2d, webBottom / 2d, -webBottom / 2d, -webTop / 2d, -flange / 2d };
                zDown = new double[] { 0d, 0d, TF, TF, D, D, TF, TF };
                n = 8;
            }
            else if (string.Equals(des, "L", StringComparison.OrdinalIgnoreCase) && TF > 0.0001)
            {
                double flange = BeamSectionOutlineHelper.FlangeWidthM("L", B, B, BF);
                double webTop = TW > 1e-06 ? TW : BeamSectionOutlineHelper.WebWidthM(TW, TWB, B);
                double webBottom = TWB > 1e-06 ? TWB : webTop;
                double left = -webTop / 2d;
                lat = new double[] { left, left, left + webBottom, left + webTop, left + flange, left + flange };
                zDown = new double[] { 0d, D, D, TF, TF, 0d };
                if (rot22 == 1)
                {
                    for (int i = 0; i < lat.Length; i++) lat[i] = -lat[i];
                }
                n = 6;
            }
            else
            {
                double half = B * 0.5;
                lat = new double[] { half, -half, -half, half };
                zDown = new double[] { D, D, 0d, 0d };
                n = 4;
            }
        }

        /// <summary>
        /// Builds the outline at both ends (a at the near joint, b at the far joint). It draws n
        /// side quads between consecutive outline points, then a fan for each end cap, with the far
        /// cap wound in reverse order.
        /// </summary>
        private void DrawBeamPrismSolid(double x0, double y0, double x1, double y1, double px, double py,
            double z0Top, double z1Top, double[] lat, double[] zDown, int n)
        {
            if (lat == null || zDown == null || n < 3) return;
            float[] ax = new float[n];
            float[] ay = new float[n];
            float[] az = new float[n];
            float[] bx = new float[n];
            float[] by = new float[n];
            float[] bz = new float[n];
            for (int i = 0; i < n; i++)
            {
                // Each outline point's elevation is the joint's top minus its depth below the top,
                // so sloping beams follow their joints.
                ToGl(x0 + px * lat[i], y0 + py * lat[i], z0Top - zDown[i], out ax[i], out ay[i], out az[i]);
                ToGl(x1 + px * lat[i], y1 + py * lat[i], z1Top - zDown[i], out bx[i], out by[i], out bz[i]);
            }
            Gl.glBegin(Gl.GL_QUADS);
            for (int i = 0; i < n; i++)
            {
                int k = (i + 1) % n;
                Gl.glVertex3f(ax[i], ay[i], az[i]);
                Gl.glVertex3f(ax[k], ay[k], az[k]);
                Gl.glVertex3f(bx[k], by[k], bz[k]);
                Gl.glVertex3f(bx[i], by[i], bz[i]);
            }
            Gl.glEnd();
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            for (int i = 0; i < n; i++) Gl.glVertex3f(ax[i], ay[i], az[i]);
            Gl.glEnd();
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            for (int i = n - 1; i >= 0; i--) Gl.glVertex3f(bx[i], by[i], bz[i]);
            Gl.glEnd();
        }

        /// <summary>
        /// Uses the same outline as the solid. Each i emits the cap edge at both ends and the
        /// longitudinal edge at point i, so every outline edge and corner line is drawn once.
        /// </summary>
        private void DrawBeamPrismWire(double x0, double y0, double x1, double y1, double px, double py,
            double z0Top, double z1Top, double[] lat, double[] zDown, int n)
        {
            if (lat == null || zDown == null || n < 3) return;
            float[] ax = new float[n];
            float[] ay = new float[n];
            float[] az = new float[n];
            float[] bx = new float[n];
            float[] by = new float[n];
            float[] bz = new float[n];
            for (int i = 0; i < n; i++)
            {
                ToGl(x0 + px * lat[i], y0 + py * lat[i], z0Top - zDown[i], out ax[i], out ay[i], out az[i]);
                ToGl(x1 + px * lat[i], y1 + py * lat[i], z1Top - zDown[i], out bx[i], out by[i], out bz[i]);
            }
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i < n; i++)
            {
                int k = (i + 1) % n;
                Gl.glVertex3f(ax[i], ay[i], az[i]);
                Gl.glVertex3f(ax[k], ay[k], az[k]);
                Gl.glVertex3f(bx[i], by[i], bz[i]);
                Gl.glVertex3f(bx[k], by[k], bz[k]);
                Gl.glVertex3f(ax[i], ay[i], az[i]);
                Gl.glVertex3f(bx[i], by[i], bz[i]);
            }
            Gl.glEnd();
        }

        // Column-local axes per story: A1 red, A2 green, A3 blue. Falls back to the story rotation
        // when the frame's local axes cannot be read.
        private void DrawColumnLocalAxes()
        {
            int storyCount = _form.GetGlStoryCount();
            if (storyCount < 1) return;
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT | Gl.GL_CURRENT_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            // Depth testing is off, so the arrows show through concrete and bars.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glLineWidth(2f);
            for (int s = 1; s <= storyCount; s++)
            {
                int frame;
                if (!_form.TryGetGlStoryFrame(s, out frame)) continue;
                double z0, z1, bw, bh, sdx, sdy;
                if (!_form.TryGetGlStoryBox(s, out z0, out z1, out bw, out bh, out sdx, out sdy)) continue;
                double ox, oy, oz, a1x, a1y, a1z, a2x, a2y, a2z, a3x, a3y, a3z;
                if (!TryReadFrameLocalAxes(frame, out ox, out oy, out oz, out a1x, out a1y, out a1z,
                    out a2x, out a2y, out a2z, out a3x, out a3y, out a3z))
                {
                    // Fallback frame from the story rotation: A1 vertical, A2 and A3 horizontal at
                    // angle 90° − rotation. Example: rotation 0 gives A2 (0, −1, 0) and A3 (1, 0,
                    // 0).
                    double rotDeg = _form.GetGlStoryRotateDeg(s);
                    double ang = -rotDeg * Math.PI / 180d + Math.PI / 2d;
                    double c = Math.Cos(ang);
                    double sn = Math.Sin(ang);
                    a1x = 0d;
                    a1y = 0d;
                    a1z = 1d;
                    a2x = c;
                    a2y = -sn;
                    a2z = 0d;
                    a3x = sn;
                    a3y = c;
                    a3z = 0d;
                }
                // Arrow length is half of max(0.45, 0.85 × the larger box side). Example: a 0.6 ×
                // 0.4 box gives 0.255.
                float len = (float)(Math.Max(0.45, Math.Max(bw, bh) * 0.85) * 0.5);
                // Arrows start at the story's plan offset and mid-height, in design coordinates;
                // DrawAmsAxisSegment converts them to GL.
                double x = sdx;
                double y = sdy;
                double z = 0.5 * (z0 + z1);
                DrawAmsAxisSegment(x, y, z, x + a1x * len, y + a1y * len, z + a1z * len, 1f, 0f, 0f);
                DrawAmsAxisSegment(x, y, z, x + a2x * len, y + a2y * len, z + a2z * len, 0f, 0.7f, 0f);
                DrawAmsAxisSegment(x, y, z, x + a3x * len, y + a3y * len, z + a3z * len, 0f, 0f, 1f);
            }
            Gl.glLineWidth(1f);
            Gl.glPopAttrib();
        }

        /// <summary>
        /// Reads each local axis 1, 2 and 3 as the difference between its two end points and
        /// normalises it. Returns false if any read throws or any axis has near-zero length, so the
        /// caller uses the fallback. The origin of axis 1 is returned, but the caller draws from
        /// the story centre.
        /// </summary>
        private static bool TryReadFrameLocalAxes(int frame, out double ox, out double oy, out double oz,
            out double a1x, out double a1y, out double a1z,
            out double a2x, out double a2y, out double a2z,
            out double a3x, out double a3y, out double a3z)
        {
            ox = oy = oz = 0d;
            a1x = a1y = a1z = 0d;
            a2x = a2y = a2z = 0d;
            a3x = a3y = a3z = 0d;
            try
            {
                ox = StructuralModelAnalysisBridge.GetFrameAxisX1(frame, 1);
                oy = StructuralModelAnalysisBridge.GetFrameAxisY1(frame, 1);
                oz = StructuralModelAnalysisBridge.GetFrameAxisZ1(frame, 1);
                a1x = StructuralModelAnalysisBridge.GetFrameAxisX2(frame, 1) - ox;
                a1y = StructuralModelAnalysisBridge.GetFrameAxisY2(frame, 1) - oy;
                a1z = StructuralModelAnalysisBridge.GetFrameAxisZ2(frame, 1) - oz;
                double o2x = StructuralModelAnalysisBridge.GetFrameAxisX1(frame, 2);
                double o2y = StructuralModelAnalysisBridge.GetFrameAxisY1(frame, 2);
                double o2z = StructuralModelAnalysisBridge.GetFrameAxisZ1(frame, 2);
                a2x = StructuralModelAnalysisBridge.GetFrameAxisX2(frame, 2) - o2x;
                a2y = StructuralModelAnalysisBridge.GetFrameAxisY2(frame, 2) - o2y;
                a2z = StructuralModelAnalysisBridge.GetFrameAxisZ2(frame, 2) - o2z;
                double o3x = StructuralModelAnalysisBridge.GetFrameAxisX1(frame, 3);
                double o3y = StructuralModelAnalysisBridge.GetFrameAxisY1(frame, 3);
                double o3z = StructuralModelAnalysisBridge.GetFrameAxisZ1(frame, 3);
                a3x = StructuralModelAnalysisBridge.GetFrameAxisX2(frame, 3) - o3x;
                a3y = StructuralModelAnalysisBridge.GetFrameAxisY2(frame, 3) - o3y;
                a3z = StructuralModelAnalysisBridge.GetFrameAxisZ2(frame, 3) - o3z;
                return Normalize3(ref a1x, ref a1y, ref a1z)
                    && Normalize3(ref a2x, ref a2y, ref a2z)
                    && Normalize3(ref a3x, ref a3y, ref a3z);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false and leaves the vector unchanged when its length is below 1e-12.
        /// </summary>
        private static bool Normalize3(ref double x, ref double y, ref double z)
        {
            double len = Math.Sqrt(x * x + y * y + z * z);
            if (len < 1e-12) return false;
            x /= len;
            y /= len;
            z /= len;
            return true;
        }

        // Colored arrow between two points in design coordinates.
        private void DrawAmsAxisSegment(double x1, double y1, double z1, double x2, double y2, double z2, float r, float g, float b)
        {
            double vx = x2 - x1;
            double vy = y2 - y1;
            double vz = z2 - z1;
            double len = Math.Sqrt(vx * vx + vy * vy + vz * vz);
            if (len < 1e-09) return;
            double ux = vx / len;
            double uy = vy / len;
            double uz = vz / len;
            // Head length is min(0.14, 0.28 × length), or min(0.4 × length, 0.05) when that is
            // under 0.02, and the barbs spread 0.45 × head. Example: length 0.255 gives head
            // 0.0714 and spread ≈ 0.032.
            double head = Math.Min(0.14, len * 0.28);
            if (head < 0.02) head = Math.Min(len * 0.4, 0.05);
            double spread = head * 0.45;
            double px, py, pz;
            // Builds a vector perpendicular to the axis, then q = u × p completes a frame, so four
            // barbs are drawn around the tip.
            if (Math.Abs(ux) < 0.9)
            {
                px = 0d;
                py = uz;
                pz = -uy;
            }
            else
            {
                px = -uz;
                py = 0d;
                pz = ux;
            }
            double plen = Math.Sqrt(px * px + py * py + pz * pz);
            if (plen < 1e-12) return;
            px /= plen;
            py /= plen;
            pz /= plen;
            double qx = uy * pz - uz * py;
            double qy = uz * px - ux * pz;
            double qz = ux * py - uy * px;
            double bx = x2 - ux * head;
            double by = y2 - uy * head;
            double bz = z2 - uz * head;
            Gl.glColor3f(r, g, b);
            Gl.glBegin(Gl.GL_LINES);
            EmitAmsVertex(x1, y1, z1);
            EmitAmsVertex(x2, y2, z2);
            EmitAmsVertex(x2, y2, z2);
            EmitAmsVertex(bx + px * spread, by + py * spread, bz + pz * spread);
            EmitAmsVertex(x2, y2, z2);
            EmitAmsVertex(bx - px * spread, by - py * spread, bz - pz * spread);
            EmitAmsVertex(x2, y2, z2);
            EmitAmsVertex(bx + qx * spread, by + qy * spread, bz + qz * spread);
            EmitAmsVertex(x2, y2, z2);
            EmitAmsVertex(bx - qx * spread, by - qy * spread, bz - qz * spread);
            Gl.glEnd();
        }

        /// <summary>
        /// Emits one vertex after converting design coordinates to GL.
        /// </summary>
        private void EmitAmsVertex(double x, double y, double z)
        {
            float gx, gy, gz;
            ToGl(x, y, z, out gx, out gy, out gz);
            Gl.glVertex3f(gx, gy, gz);
        }

        // GL rebar graph-line pick distance.
        private const int GlGripHalfPx = 5;  // filled square half-size
        private const int GlGripHitPx = 10;  // click pick distance

        // Mouse:
        //   RMB        : click opens the detailing view menu, drag pans
        //   MMB        : pan, double-click resets the camera
        //   MMB+Shift  : orbit
        //   LMB        : select a rebar, area rectangle, or drag a selected bar point grip
        //   LMB+Shift/Ctrl : add to the selection
        //   Wheel      : zoom toward the cursor (Ctrl = finer steps)
        private bool _dragging;
        /// <summary>
        /// Button that started the current press; the move handler branches on it.
        /// </summary>
        private MouseButtons _dragButton;
        /// <summary>
        /// Previous cursor position, used for the per-move deltas of orbit and pan.
        /// </summary>
        private int _lastMx;
        private int _lastMy;

        // Left-button press anchor for classifying click vs drag for area selection.
        private int _downMx;
        private int _downMy;
        /// <summary>
        /// Set once the cursor moves more than 3 px from the press point, which turns a left press
        /// into an area selection.
        /// </summary>
        private bool _leftMoved;

        // Live area-select rubber band (screen px) while LMB is held without hitting a selected grip.
        private bool _selRectActive;
        private bool _selRectMoved;
        private int _selRectX0;
        private int _selRectY0;
        private int _selRectX1;
        private int _selRectY1;

        // Points of the selected bars. BarIndex is the 1-based rebar index; PointIndex is the
        // 1-based bar point index from ColumnDesignerForm.
        private struct GlVertexGrip
        {
            public int BarIndex;
            public int PointIndex;
            public bool VerticalEdit; // bar end points: dragging changes elevation only
            public float Gx, Gy, Gz;
        }
        /// <summary>
        /// Rebuilt by RebuildGripCache from the selected, visible bars. Hit tests and grip drawing
        /// read it, so it must be refreshed after the selection or the geometry changes.
        /// </summary>
        private readonly List<GlVertexGrip> _gripCache = new List<GlVertexGrip>(128);
        /// <summary>
        /// A left press landed on a grip; moves then edit that bar point live.
        /// </summary>
        private bool _gripDragging;
        /// <summary>
        /// Set when a grip drag has moved more than 1 px from the press point; passed to
        /// FinishGlVertexGrip on release.
        /// </summary>
        private bool _gripDidMove;
        /// <summary>
        /// Grip captured at press time. Its cached GL position is not updated during the drag;
        /// TryMapGripDrag re-reads the point from the form on every move.
        /// </summary>
        private GlVertexGrip _activeGrip;

        // Story boxes: translucent faces first, then edges.
        private void BuildConcrete()
        {
            // A first pass over the stories finds the lowest bottom, the highest top and the
            // largest plan half-extent including offsets (at least 0.15).
            int st = _form.GetGlStoryCount();
            if (st < 1) return;

            double bottomZ = double.MaxValue, topZ = double.MinValue, maxHalf = 0.15;
            for (int s = 1; s <= st; s++)
            {
                double z0, z1, bw, bh, sdx, sdy;
                if (!_form.TryGetGlStoryBox(s, out z0, out z1, out bw, out bh, out sdx, out sdy)) continue;
                if (z0 < bottomZ) bottomZ = z0;
                if (z1 > topZ) topZ = z1;
                if (bw / 2 + Math.Abs(sdx) > maxHalf) maxHalf = bw / 2 + Math.Abs(sdx);
                if (bh / 2 + Math.Abs(sdy) > maxHalf) maxHalf = bh / 2 + Math.Abs(sdy);
            }
            // Also true when no story yielded a box; in that case no list is created.
            if (bottomZ > topZ) return;

            // Elevations are measured from the lowest bottom, so GL y = 0 is the foot of the
            // bottom story and the centre sits at half the total height.
            _zBase = bottomZ;
            _cx = 0;
            _cy = (float)(0.5 * (topZ - bottomZ));
            _cz = 0;
            _modelY0 = 0;
            _modelY1 = (float)(topZ - bottomZ);

            // The target moves to the new centre only before the first fit, so the user's view
            // survives later rebuilds.
            if (!_cameraFitted)
            {
                _tx = _cx;
                _ty = _cy;
                _tz = _cz;
            }

            float height = (float)(topZ - bottomZ);
            // Radius is half the diagonal of a height × (2 × maxHalf) rectangle plus 0.4, at least
            // 1. Example: 3 m tall with maxHalf 0.3 gives 0.5·√(9 + 0.36) + 0.4 ≈ 1.93.
            _fitRadius = (float)(0.5 * Math.Sqrt(height * height + 4 * maxHalf * maxHalf)) + 0.4f;
            if (_fitRadius < 1f) _fitRadius = 1f;

            // Story bounds are recorded while the fill pass compiles, so ray picking uses the same
            // boxes that are drawn.
            _storyBoxes.Clear();
            _concreteList = Gl.glGenLists(1);
            Gl.glNewList(_concreteList, Gl.GL_COMPILE);
            // The list also records state changes, so replaying it turns off lighting and, in the
            // second pass, blending; RenderCore re-enables what it needs afterwards.
            Gl.glDisable(Gl.GL_LIGHTING);

            // Pass 1 — semi-transparent faces.
            Gl.glColor4f(0.55f, 0.62f, 0.72f, 0.28f);
            for (int s = 1; s <= st; s++)
            {
                double z0, z1, bw, bh, sdx, sdy;
                if (!_form.TryGetGlStoryBox(s, out z0, out z1, out bw, out bh, out sdx, out sdy)) continue;
                double rotDeg = _form.GetGlStoryRotateDeg(s);
                float bx0, bx1, by0, by1, bz0, bz1;
                DrawRotatedStoryBox(sdx, sdy, bw, bh, z0, z1, rotDeg, true, false, out bx0, out bx1, out by0, out by1, out bz0, out bz1);
                _storyBoxes.Add(new StoryBoxGl { X0 = bx0, X1 = bx1, Y0 = by0, Y1 = by1, Z0 = bz0, Z1 = bz1 });
            }

            // Pass 2 — edges only, drawn on top of faces.
            Gl.glDisable(Gl.GL_BLEND);
            Gl.glColor4f(0.18f, 0.22f, 0.28f, 1f);
            Gl.glLineWidth(1.6f);
            for (int s = 1; s <= st; s++)
            {
                double z0, z1, bw, bh, sdx, sdy;
                if (!_form.TryGetGlStoryBox(s, out z0, out z1, out bw, out bh, out sdx, out sdy)) continue;
                double rotDeg = _form.GetGlStoryRotateDeg(s);
                float bx0, bx1, by0, by1, bz0, bz1;
                DrawRotatedStoryBox(sdx, sdy, bw, bh, z0, z1, rotDeg, false, true, out bx0, out bx1, out by0, out by1, out bz0, out bz1);
            }
            Gl.glLineWidth(1f);

            Gl.glEndList();
        }

        /// <summary>
        /// Rotates a w × h rectangle about its centre by the story angle, offsets it by (dx, dy)
        /// and extrudes it from z0 to z1. Corners 0–3 form the bottom and 4–7 the top. Returns the
        /// GL bounding box of all eight corners, so picking gets an axis-aligned box even for
        /// rotated stories.
        /// </summary>
        private void DrawRotatedStoryBox(double dx, double dy, double w, double h, double z0, double z1, double rotDeg,
            bool drawFill, bool drawEdges,
            out float bbX0, out float bbX1, out float bbY0, out float bbY1, out float bbZ0, out float bbZ1)
        {
            // Same angle convention as the local-axis fallback: with rotation 0, local x maps to
            // design −y and local y to design x.
            double ang = -rotDeg * Math.PI / 180d + Math.PI / 2d;
            double c = Math.Cos(ang);
            double s = Math.Sin(ang);
            double hw = w / 2d;
            double hh = h / 2d;
            double[] lx = new double[] { -hw, hw, hw, -hw };
            double[] ly = new double[] { -hh, -hh, hh, hh };
            float[] gx = new float[8];
            float[] gy = new float[8];
            float[] gz = new float[8];
            bbX0 = bbY0 = bbZ0 = float.MaxValue;
            bbX1 = bbY1 = bbZ1 = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                double rx = lx[i] * c + ly[i] * s;
                double ry = -lx[i] * s + ly[i] * c;
                ToGl(dx + rx, dy + ry, z0, out gx[i], out gy[i], out gz[i]);
                ToGl(dx + rx, dy + ry, z1, out gx[i + 4], out gy[i + 4], out gz[i + 4]);
                for (int k = 0; k < 2; k++)
                {
                    int v = i + k * 4;
                    if (gx[v] < bbX0) bbX0 = gx[v];
                    if (gx[v] > bbX1) bbX1 = gx[v];
                    if (gy[v] < bbY0) bbY0 = gy[v];
                    if (gy[v] > bbY1) bbY1 = gy[v];
                    if (gz[v] < bbZ0) bbZ0 = gz[v];
                    if (gz[v] > bbZ1) bbZ1 = gz[v];
                }
            }
            // The fill draws the bottom, the top in reverse order, and four side quads.
            if (drawFill)
            {
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glVertex3f(gx[0], gy[0], gz[0]);
                Gl.glVertex3f(gx[1], gy[1], gz[1]);
                Gl.glVertex3f(gx[2], gy[2], gz[2]);
                Gl.glVertex3f(gx[3], gy[3], gz[3]);
                Gl.glVertex3f(gx[4], gy[4], gz[4]);
                Gl.glVertex3f(gx[7], gy[7], gz[7]);
                Gl.glVertex3f(gx[6], gy[6], gz[6]);
                Gl.glVertex3f(gx[5], gy[5], gz[5]);
                for (int i = 0; i < 4; i++)
                {
                    int n = (i + 1) % 4;
                    Gl.glVertex3f(gx[i], gy[i], gz[i]);
                    Gl.glVertex3f(gx[n], gy[n], gz[n]);
                    Gl.glVertex3f(gx[n + 4], gy[n + 4], gz[n + 4]);
                    Gl.glVertex3f(gx[i + 4], gy[i + 4], gz[i + 4]);
                }
                Gl.glEnd();
            }
            // Each i draws the bottom edge, top edge and vertical edge at corner i, which covers
            // all 12 edges.
            if (drawEdges)
            {
                Gl.glBegin(Gl.GL_LINES);
                for (int i = 0; i < 4; i++)
                {
                    int n = (i + 1) % 4;
                    Gl.glVertex3f(gx[i], gy[i], gz[i]);
                    Gl.glVertex3f(gx[n], gy[n], gz[n]);
                    Gl.glVertex3f(gx[i + 4], gy[i + 4], gz[i + 4]);
                    Gl.glVertex3f(gx[n + 4], gy[n + 4], gz[n + 4]);
                    Gl.glVertex3f(gx[i], gy[i], gz[i]);
                    Gl.glVertex3f(gx[i + 4], gy[i + 4], gz[i + 4]);
                }
                Gl.glEnd();
            }
        }

        // World XYZ triad in a corner viewport.
        private void DrawWorldAxesHud(int w, int h)
        {
            int x = 8;
            int y = 8;
            // Skipped when the window is under 112 px in either direction, the 96 px inset plus an
            // 8 px margin on each side.
            if (w < 112 || h < 112) return;
            // Everything the inset changes, including viewport and matrix mode, is saved and
            // restored so the main view's state survives.
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_TRANSFORM_BIT | Gl.GL_VIEWPORT_BIT
                | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT | Gl.GL_CURRENT_BIT);
            Gl.glViewport(x, y, 96, 96);
            Gl.glScissor(x, y, 96, 96);
            Gl.glEnable(Gl.GL_SCISSOR_TEST);
            // The scissor limits this depth clear to the inset area.
            Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glOrtho(-1.6, 1.6, -1.6, 1.6, -20d, 20d);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            float rx, ry, rz, ux, uy, uz, fx, fy, fz;
            GetCameraAxes(out rx, out ry, out rz, out ux, out uy, out uz, out fx, out fy, out fz);
            // Same orientation as the main camera, but centred on the origin at a fixed distance,
            // so the triad turns with the view without moving.
            Glu.gluLookAt(3.2f * fx, 3.2f * fy, 3.2f * fz, 0d, 0d, 0d, ux, uy, uz);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(4f);
            // A wide, dark, translucent stroke under each axis outlines the coloured arrows drawn
            // next.
            Gl.glColor4f(0.08f, 0.08f, 0.1f, 0.5f);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex3f(0f, 0f, 0f);
            Gl.glVertex3f(0.86f, 0f, 0f);
            Gl.glVertex3f(0f, 0f, 0f);
            Gl.glVertex3f(0f, 0f, -0.86f);
            Gl.glVertex3f(0f, 0f, 0f);
            Gl.glVertex3f(0f, 0.86f, 0f);
            Gl.glEnd();
            Gl.glLineWidth(2.4f);
            // Axes in GL terms: design X along +x, design Y along −z (as in ToGl), elevation along
            // +y.
            DrawInsetAxisSegment(0f, 0f, 0f, 0.86f, 0f, 0f, 0.9f, 0.18f, 0.14f);
            DrawInsetAxisSegment(0f, 0f, 0f, 0f, 0f, -0.86f, 0.16f, 0.7f, 0.28f);
            DrawInsetAxisSegment(0f, 0f, 0f, 0f, 0.86f, 0f, 0.18f, 0.4f, 0.92f);
            Gl.glLineWidth(1f);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
            Gl.glDisable(Gl.GL_SCISSOR_TEST);
            Gl.glViewport(0, 0, Math.Max(w, 1), Math.Max(h, 1));
            Gl.glPopAttrib();
        }

        /// <summary>
        /// Float version of DrawAmsAxisSegment that works directly in GL coordinates, with a head
        /// of min(0.18, 0.28 × length). Example: length 0.86 gives head 0.18 and spread 0.081.
        /// </summary>
        private static void DrawInsetAxisSegment(float x1, float y1, float z1, float x2, float y2, float z2, float r, float g, float b)
        {
            float vx = x2 - x1;
            float vy = y2 - y1;
            float vz = z2 - z1;
            float len = (float)Math.Sqrt(vx * vx + vy * vy + vz * vz);
            if (len < 1e-06f) return;
            float ux = vx / len;
            float uy = vy / len;
            float uz = vz / len;
            float head = Math.Min(0.18f, len * 0.28f);
            float spread = head * 0.45f;
            float px, py, pz;
            if (Math.Abs(ux) < 0.9f)
            {
                px = 0f;
                py = uz;
                pz = -uy;
            }
            else
            {
                px = -uz;
                py = 0f;
                pz = ux;
            }
            float plen = (float)Math.Sqrt(px * px + py * py + pz * pz);
            if (plen < 1e-06f) return;
            px /= plen;
            py /= plen;
            pz /= plen;
            float qx = uy * pz - uz * py;
            float qy = uz * px - ux * pz;
            float qz = ux * py - uy * px;
            float bx = x2 - ux * head;
            float by = y2 - uy * head;
            float bz = z2 - uz * head;
            Gl.glColor3f(r, g, b);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex3f(x1, y1, z1);
            Gl.glVertex3f(x2, y2, z2);
            Gl.glVertex3f(x2, y2, z2);
            Gl.glVertex3f(bx + px * spread, by + py * spread, bz + pz * spread);
            Gl.glVertex3f(x2, y2, z2);
            Gl.glVertex3f(bx - px * spread, by - py * spread, bz - pz * spread);
            Gl.glVertex3f(x2, y2, z2);
            Gl.glVertex3f(bx + qx * spread, by + qy * spread, bz + qz * spread);
            Gl.glVertex3f(x2, y2, z2);
            Gl.glVertex3f(bx - qx * spread, by - qy * spread, bz - qz * spread);
            Gl.glEnd();
        }

        /// <summary>
        /// Appends a BarGL segment for each consecutive point pair of every visible bar that the
        /// form can supply, plus the stirrup segments, then refreshes the grip cache. Expects _bars
        /// to have been emptied by DisposeBars. Missing diameters default to 14 mm for bars and 8
        /// mm for stirrups, and every diameter has a 6 mm floor.
        /// </summary>
        private void BuildBars()
        {
            _zBase = _form.GetGlZBase();
            int barCount = _form.ReinforcementBarNumberD;
            for (int bar = 1; bar <= barCount; bar++)
            {
                if (_form.IsGlBarHidden(bar)) continue;
                // Arrays are indexed from 1; the length check guards against a bar number past the
                // end of the array.
                int pointCount = (_form.ReinforcementPointNumbersD != null && bar < _form.ReinforcementPointNumbersD.Length)
                    ? _form.ReinforcementPointNumbersD[bar] : 0;
                // Bars with fewer than two points produce no segment.
                if (pointCount < 2) continue;
                double diamMm = (_form.ReinforcementDiameterD != null && bar < _form.ReinforcementDiameterD.Length)
                    ? _form.ReinforcementDiameterD[bar] : 14;
                double diamM = Math.Max(diamMm, 6d) / 1000d;
                for (int p = 1; p < pointCount; p++)
                {
                    double x1, y1, z1;
                    // A point the form cannot supply skips only the segments that touch it.
                    if (!_form.TryGetGlBarPoint(bar, p, out x1, out y1, out z1)) continue;
                    double x2, y2, z2;
                    if (!_form.TryGetGlBarPoint(bar, p + 1, out x2, out y2, out z2)) continue;
                    float gx1, gy1, gz1, gx2, gy2, gz2;
                    ToGl(x1, y1, z1, out gx1, out gy1, out gz1);
                    ToGl(x2, y2, z2, out gx2, out gy2, out gz2);
                    BarGL b = BarGL.FromEndpoints(gx1, gy1, gz1, gx2, gy2, gz2, diamM, BarGL.Kind.Longitudinal);
                    // PickTag and BarDIndex both hold the 1-based bar number, used by picking and
                    // highlighting.
                    b.PickTag = bar;
                    b.BarDIndex = bar;
                    b.Create();
                    _bars.Add(b);
                }
            }

            int stirrupCount = _form.stirrupsNumber;
            for (int st = 1; st <= stirrupCount; st++)
            {
                int stirrupPoints = (_form.stirrupPointNumbers != null && st < _form.stirrupPointNumbers.Length)
                    ? _form.stirrupPointNumbers[st] : 0;
                // Stirrups with fewer than three points are skipped.
                if (stirrupPoints < 3) continue;
                double diamM = ((_form.stirrupDiameter != null && st < _form.stirrupDiameter.Length)
                    ? Math.Max(_form.stirrupDiameter[st], 6) : 8) / 1000d;
                // The negative tag keeps stirrup segments out of picking and highlighting.
                int pickTag = -st;
                bool rounded = false;
                if (stirrupPoints >= 4)
                {
                    double x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4;
                    if (_form.TryGetGlStirrupPoint(st, 1, out x1, out y1, out z1)
                        && _form.TryGetGlStirrupPoint(st, 2, out x2, out y2, out z2)
                        && _form.TryGetGlStirrupPoint(st, 3, out x3, out y3, out z3)
                        && _form.TryGetGlStirrupPoint(st, 4, out x4, out y4, out z4))
                    {
                        // The rounded shape is a horizontal loop at the first point's elevation.
                        double z = z1;
                        List<double[]> poly = GlRebarGeometry.BuildRoundedHorizontalStirrupPolyline(x1, y1, x2, y2, x3, y3, x4, y4, z, diamM);
                        if (poly != null && poly.Count >= 2)
                        {
                            for (int s = 0; s < poly.Count - 1; s++) AddStirrupSegmentGl(poly[s], poly[s + 1], diamM, pickTag);
                            rounded = true;
                            double[] hook1A, hook1B, hook2A, hook2B;
                            if (GlRebarGeometry.TryBuildHorizontalStirrupClosingHooks(x1, y1, x2, y2, x3, y3, x4, y4, z, diamM,
                                out hook1A, out hook1B, out hook2A, out hook2B))
                            {
                                AddStirrupSegmentGl(hook1A, hook1B, diamM, pickTag);
                                AddStirrupSegmentGl(hook2A, hook2B, diamM, pickTag);
                            }
                        }
                    }
                }
                // Straight fallback: one segment per edge, closing from the last point back to the
                // first; edges with an unavailable point are skipped.
                if (!rounded)
                {
                    for (int p = 1; p <= stirrupPoints; p++)
                    {
                        int next = p < stirrupPoints ? p + 1 : 1;
                        double ax, ay, az;
                        if (!_form.TryGetGlStirrupPoint(st, p, out ax, out ay, out az)) continue;
                        double bx, by, bz;
                        if (!_form.TryGetGlStirrupPoint(st, next, out bx, out by, out bz)) continue;
                        AddStirrupSegmentGl(ax, ay, az, bx, by, bz, diamM, pickTag);
                    }
                }
            }
            RebuildGripCache();
        }

        private void AddStirrupSegmentGl(double[] a, double[] b, double diamM, int pickTag)
        {
            AddStirrupSegmentGl(a[0], a[1], a[2], b[0], b[1], b[2], diamM, pickTag);
        }

        /// <summary>
        /// Converts both ends to GL and appends a stirrup BarGL with the given tag.
        /// </summary>
        private void AddStirrupSegmentGl(double x1, double y1, double z1, double x2, double y2, double z2, double diamM, int pickTag)
        {
            float gx1, gy1, gz1;
            ToGl(x1, y1, z1, out gx1, out gy1, out gz1);
            float gx2, gy2, gz2;
            ToGl(x2, y2, z2, out gx2, out gy2, out gz2);
            BarGL b = BarGL.FromEndpoints(gx1, gy1, gz1, gx2, gy2, gz2, diamM, BarGL.Kind.Stirrup);
            b.PickTag = pickTag;
            b.Create();
            _bars.Add(b);
        }

        /// <summary>
        /// Highlights the bars whose positive tag the form reports as selected and clears the rest.
        /// It then recompiles the batch list so the compiled draws match the new highlight state.
        /// </summary>
        private void ApplyHighlightFromForm()
        {
            for (int i = 0; i < _bars.Count; i++)
            {
                BarGL b = _bars[i];
                if (b == null) continue;
                bool selected = b.PickTag > 0 && _form.IsGlBarSelected(b.PickTag);
                b.SetHighlighted(selected);
            }
            RebuildBarsBatchList();
        }

        /// <summary>
        /// One grip per point of each selected, visible bar, placed at the point's GL position.
        /// First and last points are marked VerticalEdit.
        /// </summary>
        private void RebuildGripCache()
        {
            _gripCache.Clear();
            int barCount = _form.ReinforcementBarNumberD;
            for (int bar = 1; bar <= barCount; bar++)
            {
                if (!_form.IsGlBarSelected(bar) || _form.IsGlBarHidden(bar)) continue;
                int pointCount = _form.ReinforcementPointNumbersD[bar];
                for (int p = 1; p <= pointCount; p++)
                {
                    double x, y, z;
                    if (!_form.TryGetGlBarPoint(bar, p, out x, out y, out z)) continue;
                    float gx, gy, gz;
                    ToGl(x, y, z, out gx, out gy, out gz);
                    bool isEnd = p == 1 || p == pointCount;
                    _gripCache.Add(new GlVertexGrip { BarIndex = bar, PointIndex = p, Gx = gx, Gy = gy, Gz = gz, VerticalEdit = isEnd });
                }
            }
        }

        /// <summary>
        /// Outlines a rectangle at each story's top elevation, spanning sdx ± bw and sdy ± bh in
        /// plan. Lighting is left off, and blending is on only for the loops.
        /// </summary>
        private void DrawStoryPlanes()
        {
            int storyCount = _form.GetGlStoryCount();
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glColor4f(0.2f, 0.35f, 0.55f, 0.35f);
            Gl.glEnable(Gl.GL_BLEND);
            for (int s = 1; s <= storyCount; s++)
            {
                double z0, z1, bw, bh, sdx, sdy;
                if (!_form.TryGetGlStoryBox(s, out z0, out z1, out bw, out bh, out sdx, out sdy)) continue;
                float ax, ay, az;
                ToGl(sdx - bw, sdy - bh, z1, out ax, out ay, out az);
                float bx, by, bz;
                ToGl(sdx + bw, sdy + bh, z1, out bx, out by, out bz);
                Gl.glBegin(Gl.GL_LINE_LOOP);
                Gl.glVertex3f(ax, ay, az);
                Gl.glVertex3f(bx, ay, az);
                Gl.glVertex3f(bx, ay, bz);
                Gl.glVertex3f(ax, ay, bz);
                Gl.glEnd();
            }
            Gl.glDisable(Gl.GL_BLEND);
        }

        /// <summary>
        /// Draws a thick translucent line strip through each clash bar's points. It runs while
        /// depth writes are off in RenderCore's concrete pass, so it tints without hiding what
        /// follows.
        /// </summary>
        private void DrawCoverClashOverlay()
        {
            Gl.glColor4f(0.95f, 0.25f, 0.15f, 0.12f);
            for (int bar = 1; bar <= _form.ReinforcementBarNumberD; bar++)
            {
                if (!_form.IsGlBarCoverClash(bar)) continue;
                int pointCount = _form.ReinforcementPointNumbersD[bar];
                if (pointCount < 2) continue;
                Gl.glLineWidth(4f);
                Gl.glBegin(Gl.GL_LINE_STRIP);
                for (int p = 1; p <= pointCount; p++)
                {
                    double x, y, z;
                    if (!_form.TryGetGlBarPoint(bar, p, out x, out y, out z)) continue;
                    float gx, gy, gz;
                    ToGl(x, y, z, out gx, out gy, out gz);
                    Gl.glVertex3f(gx, gy, gz);
                }
                Gl.glEnd();
                Gl.glLineWidth(1f);
            }
        }

        /// <summary>
        /// Projects each cached grip to window coordinates using the frame's projection and camera.
        /// A filled square of half-size GlGripHalfPx is drawn there in a pixel-space ortho, with
        /// depth testing off so grips stay visible. Grips whose projection fails are skipped.
        /// </summary>
        private void DrawGripsOverlay(int w, int h)
        {
            if (_gripCache.Count < 1) return;
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glOrtho(0d, w, h, 0d, -1d, 1d);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);
            double[] modelView = new double[16];
            double[] projection = new double[16];
            int[] viewport = new int[4];
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            ApplyProjection(w, h);
            Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, projection);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            ApplyCamera();
            Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, modelView);
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // A y-up ortho matches gluProject's window coordinates, so no y flip is needed here,
            // unlike in the mouse tests.
            Gl.glOrtho(0d, w, 0d, h, -1d, 1d);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            for (int i = 0; i < _gripCache.Count; i++)
            {
                GlVertexGrip g = _gripCache[i];
                double sx, sy, sz;
                if (Glu.gluProject(g.Gx, g.Gy, g.Gz, modelView, projection, viewport, out sx, out sy, out sz) == 0) continue;
                float px = (float)sx;
                float py = (float)sy;
                Gl.glColor3f(1f, 0.85f, 0.1f);
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glVertex2f(px - GlGripHalfPx, py - GlGripHalfPx);
                Gl.glVertex2f(px + GlGripHalfPx, py - GlGripHalfPx);
                Gl.glVertex2f(px + GlGripHalfPx, py + GlGripHalfPx);
                Gl.glVertex2f(px - GlGripHalfPx, py + GlGripHalfPx);
                Gl.glEnd();
            }
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Shown only after the left drag passed the 3 px threshold. It is drawn in a y-down pixel
        /// ortho so mouse coordinates can be used directly.
        /// </summary>
        private void DrawSelectionRectOverlay(int w, int h)
        {
            if (!_selRectActive || !_selRectMoved) return;
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glOrtho(0d, w, h, 0d, -1d, 1d);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glColor3f(0.1f, 0.4f, 0.95f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            Gl.glVertex2f(_selRectX0, _selRectY0);
            Gl.glVertex2f(_selRectX1, _selRectY0);
            Gl.glVertex2f(_selRectX1, _selRectY1);
            Gl.glVertex2f(_selRectX0, _selRectY1);
            Gl.glEnd();
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        // Returns the cached grip nearest to the cursor within GlGripHitPx.
        private bool TryHitVertexGrip(int mx, int my, out GlVertexGrip grip)
        {
            grip = default(GlVertexGrip);
            int w = Math.Max(2, _host.ClientSize.Width);
            int h = Math.Max(2, _host.ClientSize.Height);
            if (!BindGl()) return false;
            // The matrices are rebuilt as in RenderCore, read back, and popped, so the GL matrix
            // stacks end unchanged.
            double[] modelView = new double[16];
            double[] projection = new double[16];
            int[] viewport = new int[4];
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            ApplyProjection(w, h);
            Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, projection);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            ApplyCamera();
            Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, modelView);
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();

            double best = GlGripHitPx;
            bool found = false;
            for (int i = 0; i < _gripCache.Count; i++)
            {
                GlVertexGrip g = _gripCache[i];
                double sx, sy, sz;
                if (Glu.gluProject(g.Gx, g.Gy, g.Gz, modelView, projection, viewport, out sx, out sy, out sz) == 0) continue;
                // gluProject measures y up from the bottom; subtracting it from the height gives
                // the mouse's y-down coordinate.
                double gyTop = h - sy;
                double d = Math.Sqrt((sx - mx) * (sx - mx) + (gyTop - my) * (gyTop - my));
                // best starts at GlGripHitPx and the test is <=, so a grip exactly that far away
                // still hits and the later grip wins a tie.
                if (d <= best)
                {
                    best = d;
                    grip = g;
                    found = true;
                }
            }
            return found;
        }

        // Projects every pickable bar to the screen (Y down): { PickTag, x1, y1, x2, y2 } each.
        private List<double[]> ProjectPickableBars()
        {
            List<double[]> segments = new List<double[]>();
            if (!IsReady || !BindGl()) return segments;
            int w = Math.Max(2, _host.ClientSize.Width);
            int h = Math.Max(2, _host.ClientSize.Height);

            double[] modelView = new double[16];
            double[] projection = new double[16];
            int[] viewport = new int[4];
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            ApplyProjection(w, h);
            Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, projection);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            ApplyCamera();
            Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, modelView);
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();

            // Stirrups (negative tag) and untagged segments are skipped. Each entry holds the tag
            // followed by both projected ends in y-down pixels.
            for (int i = 0; i < _bars.Count; i++)
            {
                BarGL b = _bars[i];
                if (b == null || b.PickTag <= 0) continue;
                float ax, ay, az, bx, by, bz;
                b.GetEndpoints(out ax, out ay, out az, out bx, out by, out bz);
                double sx1, sy1, sz1, sx2, sy2, sz2;
                if (Glu.gluProject(ax, ay, az, modelView, projection, viewport, out sx1, out sy1, out sz1) == 0) continue;
                if (Glu.gluProject(bx, by, bz, modelView, projection, viewport, out sx2, out sy2, out sz2) == 0) continue;
                segments.Add(new double[] { b.PickTag, sx1, h - sy1, sx2, h - sy2 });
            }
            return segments;
        }

        // Picks the bar closest to the cursor in screen space and returns its PickTag
        // (0 or negative == not pickable).
        private bool TryPickRebar(int mx, int my, out int pickTag)
        {
            // The nearest segment within 14 px by point-to-segment distance wins; the strict <
            // keeps the first one on ties.
            pickTag = 0;
            double best = 14.0; // max click→segment screen distance (pixels)
            foreach (double[] seg in ProjectPickableBars())
            {
                double d = DistPointToSegment(mx, my, seg[1], seg[2], seg[3], seg[4]);
                if (d < best)
                {
                    best = d;
                    pickTag = (int)seg[0];
                }
            }
            return pickTag > 0;
        }

        /// <summary>
        /// Projects the point onto the segment, clamps the parameter to [0, 1] and measures to that
        /// foot; a degenerate segment uses the distance to its first end. Example: point (5, 3) and
        /// segment (0,0)–(10,0) give t 0.5 and distance 3; point (12, 0) clamps to (10,0), distance
        /// 2.
        /// </summary>
        private static double DistPointToSegment(double px, double py, double x1, double y1, double x2, double y2)
        {
            double vx = x2 - x1;
            double vy = y2 - y1;
            double wx = px - x1;
            double wy = py - y1;
            double c1 = vx * vx + vy * vy;
            if (c1 < 1e-8) return Math.Sqrt(wx * wx + wy * wy);
            double t = (wx * vx + wy * vy) / c1;
            if (t < 0) t = 0;
            else if (t > 1) t = 1;
            double dx = x1 + t * vx;
            double dy = y1 + t * vy;
            double ex = px - dx;
            double ey = py - dy;
            return Math.Sqrt(ex * ex + ey * ey);
        }

        // Returns the PickTags of bars with a segment fully inside the screen rectangle (Y down).
        private List<int> PickRebarsInRect(int x0, int y0, int x1, int y1)
        {
            List<int> tags = new List<int>();
            // The rectangle can be dragged in any direction, so its corners are normalised first.
            int minX = Math.Min(x0, x1), maxX = Math.Max(x0, x1);
            int minY = Math.Min(y0, y1), maxY = Math.Max(y0, y1);
            foreach (double[] seg in ProjectPickableBars())
            {
                // A bar is added once even if several of its segments qualify; a segment counts
                // only when both of its ends lie inside.
                if (tags.Contains((int)seg[0])) continue;
                if (seg[1] >= minX && seg[1] <= maxX && seg[2] >= minY && seg[2] <= maxY
                    && seg[3] >= minX && seg[3] <= maxX && seg[4] >= minY && seg[4] <= maxY)
                    tags.Add((int)seg[0]);
            }
            return tags;
        }

        // Maps the cursor to design coordinates: end-point grips keep their plan position and change
        // elevation; other grips move in plan at their elevation.
        private bool TryMapGripDrag(int mx, int my, GlVertexGrip grip, out double xDes, out double yDes, out double zDes)
        {
            double hx, hy, hz;
            xDes = yDes = zDes = 0;
            // Starts from the bar point's current design position as the form reports it, not from
            // the cached grip position.
            if (!_form.TryGetGlBarPoint(grip.BarIndex, grip.PointIndex, out hx, out hy, out hz)) return false;
            int w = Math.Max(2, _host.ClientSize.Width);
            int h = Math.Max(2, _host.ClientSize.Height);
            if (!BindGl()) return false;
            double[] modelView = new double[16], projection = new double[16];
            int[] viewport = new int[4];
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            ApplyProjection(w, h);
            Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, projection);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            ApplyCamera();
            Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, modelView);
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
            // Mouse y converted to GL window coordinates, which run upward.
            double gy = h - my;
            double ux, uy, uz;
            // The cursor is unprojected at the window depth of the bar point, so the result lies on
            // the view plane through the point being dragged.
            float cgx, cgy, cgz;
            ToGl(hx, hy, hz, out cgx, out cgy, out cgz);
            double psx, psy, psz;
            if (Glu.gluProject(cgx, cgy, cgz, modelView, projection, viewport, out psx, out psy, out psz) == 0) return false;
            // With an orthographic projection, the unprojected point lies directly under the
            // cursor at the point's depth.
            if (Glu.gluUnProject(mx, gy, psz, modelView, projection, viewport, out ux, out uy, out uz) == 0) return false;
            if (grip.VerticalEdit)
            {
                // GL Y is elevation relative to _zBase.
                xDes = hx; yDes = hy; zDes = uy + _zBase;
            }
            else
            {
                // GL Z is the negated design Y.
                xDes = ux; yDes = -uz; zDes = hz;
            }
            return true;
        }

        /// <summary>
        /// Resets all per-press state. A left press on a grip starts a grip drag and returns; any
        /// other left press starts a possible area rectangle. Middle with Shift starts an orbit,
        /// and a plain middle press either resets the camera (quick second press) or starts a pan.
        /// A right press only records its position; panning is decided on move and the menu on
        /// release.
        /// </summary>
        private void Host_MouseDown(object sender, MouseEventArgs e)
        {
            _dragging = true;
            _dragButton = e.Button;
            _lastMx = e.X;
            _lastMy = e.Y;
            _downMx = e.X;
            _downMy = e.Y;
            _leftMoved = false;
            _selRectActive = false;
            _selRectMoved = false;
            _gripDragging = false;
            _gripDidMove = false;
            _orbitDrag = false;
            _panDrag = false;
            if (e.Button == MouseButtons.Left)
            {
                GlVertexGrip grip;
                if (TryHitVertexGrip(e.X, e.Y, out grip))
                {
                    _gripDragging = true;
                    _activeGrip = grip;
                    // The cursor shows the allowed drag: vertical only for end points, any
                    // direction for the rest.
                    _host.Cursor = grip.VerticalEdit ? Cursors.SizeNS : Cursors.SizeAll;
                    try { _host.Focus(); } catch { }
                    return;
                }
                _selRectActive = true;
                _selRectX0 = _selRectX1 = e.X;
                _selRectY0 = _selRectY1 = e.Y;
            }
            bool shift = (Control.ModifierKeys & Keys.Shift) != 0;
            if (e.Button == MouseButtons.Middle && shift)
            {
                _orbitDrag = true;
                BeginCameraNav();
                Render();
                try { _host.Focus(); } catch { }
            }
            else
            {
                if (e.Button == MouseButtons.Middle && !shift)
                {
                    DateTime now = DateTime.UtcNow;
                    // A second plain middle press within MiddleDblClickMs resets the camera. The
                    // stored time is then cleared, so a third press does not count as another
                    // double click.
                    if ((now - _lastMiddleClickUtc).TotalMilliseconds <= MiddleDblClickMs)
                    {
                        ResetCamera();
                        _lastMiddleClickUtc = DateTime.MinValue;
                        _dragging = false;
                        return;
                    }
                    _lastMiddleClickUtc = now;
                    _panDrag = true;
                    BeginCameraNav();
                    Render();
                }
                try { _host.Focus(); } catch { }
            }
        }

        /// <summary>
        /// During a grip drag, every move maps the cursor to a new design position, writes it to
        /// the form and rebuilds the bars. With no button held, it updates the hover cursor at most
        /// every HoverGripMinMs. Otherwise it updates the area rectangle for the left button,
        /// orbits for Shift+middle, and pans for middle or for a right drag beyond 3 px.
        /// </summary>
        private void Host_MouseMove(object sender, MouseEventArgs e)
        {
            if (_gripDragging && _dragButton == MouseButtons.Left)
            {
                // Counts the drag as a real move once the cursor leaves a 1 px box around the
                // press point.
                if (Math.Abs(e.X - _downMx) > 1 || Math.Abs(e.Y - _downMy) > 1) _gripDidMove = true;
                double xDes, yDes, zDes;
                if (TryMapGripDrag(e.X, e.Y, _activeGrip, out xDes, out yDes, out zDes))
                {
                    _form.ApplyGlVertexGrip(_activeGrip.BarIndex, _activeGrip.PointIndex, xDes, yDes, zDes);
                    // Each move rebuilds every bar's BarGL and list, so drag cost grows with the
                    // number of bars.
                    RebuildBarsKeepCamera();
                }
                _lastMx = e.X;
                _lastMy = e.Y;
            }
            else if (!_dragging)
            {
                int now = Environment.TickCount;
                int elapsed = now - _lastHoverGripTick;
                // Same wrap-safe throttle as TryBeginNavRender: allowed on the first call, after a
                // tick-counter wrap, or once HoverGripMinMs has passed.
                if (_lastHoverGripTick == 0 || elapsed < 0 || elapsed >= HoverGripMinMs)
                {
                    _lastHoverGripTick = now;
                    GlVertexGrip grip;
                    if (TryHitVertexGrip(e.X, e.Y, out grip))
                        _host.Cursor = grip.VerticalEdit ? Cursors.SizeNS : Cursors.SizeAll;
                    else
                        _host.Cursor = Cursors.Default;
                }
            }
            else
            {
                int dx = e.X - _lastMx;
                int dy = e.Y - _lastMy;
                // Zero-length moves are ignored, so they neither pan nor count as a drag.
                if (dx == 0 && dy == 0) return;
                _lastMx = e.X;
                _lastMy = e.Y;
                if (_dragButton == MouseButtons.Left)
                {
                    if (Math.Abs(e.X - _downMx) > 3 || Math.Abs(e.Y - _downMy) > 3) _leftMoved = true;
                    if (_selRectActive)
                    {
                        _selRectX1 = e.X;
                        _selRectY1 = e.Y;
                        if (_leftMoved) _selRectMoved = true;
                        // Rubber-band frames are full-detail renders and are not throttled.
                        RenderCore(false);
                    }
                }
                else
                {
                    bool shift = (Control.ModifierKeys & Keys.Shift) != 0;
                    if (_dragButton == MouseButtons.Middle && shift)
                    {
                        _orbitDrag = true;
                        BeginCameraNav();
                        ExitFrontElevationToOrbit();
                        // 0.35° per pixel of drag, with pitch clamped to ±89° so GetCameraAxes
                        // never gets a vertical view. Example: a 100 px drag to the right adds 35°
                        // of yaw.
                        _yaw += dx * 0.35f;
                        _pitch += dy * 0.35f;
                        if (_pitch > 89f) _pitch = 89f;
                        if (_pitch < -89f) _pitch = -89f;
                        if (TryBeginNavRender()) Render();
                    }
                    else if (_dragButton == MouseButtons.Middle
                        || (_dragButton == MouseButtons.Right && (Math.Abs(e.X - _downMx) > 3 || Math.Abs(e.Y - _downMy) > 3)))
                    {
                        _panDrag = true;
                        BeginCameraNav();
                        // Pan speed is 0.0028 × distance per pixel, so at any zoom a pixel of drag
                        // moves a similar share of the view. Dragging right moves the target
                        // against the camera's right axis, and dragging down moves it up, so the
                        // model follows the cursor.
                        float scale = _distance * 0.0028f;
                        float rx, ry, rz, ux, uy, uz, fx, fy, fz;
                        GetCameraAxes(out rx, out ry, out rz, out ux, out uy, out uz, out fx, out fy, out fz);
                        float moveRight = -dx * scale;
                        float moveUp = dy * scale;
                        _tx += rx * moveRight + ux * moveUp;
                        _ty += ry * moveRight + uy * moveUp;
                        _tz += rz * moveRight + uz * moveUp;
                        if (TryBeginNavRender()) Render();
                    }
                }
            }
        }

        /// <summary>
        /// Three cases. Ending a grip drag commits it through FinishGlVertexGrip and rebuilds the
        /// bars. A right release within 3 px of its press opens the form's context menu; otherwise
        /// it ends the pan. Any other release ends navigation or, for the left button, applies a
        /// rectangle or click selection.
        /// </summary>
        private void Host_MouseUp(object sender, MouseEventArgs e)
        {
            if (_gripDragging && e.Button == MouseButtons.Left)
            {
                bool moved = _gripDidMove;
                _gripDragging = false;
                _gripDidMove = false;
                _dragging = false;
                _selRectActive = false;
                _host.Cursor = Cursors.Default;
                _form.FinishGlVertexGrip(moved);
                RebuildBarsKeepCamera();
            }
            else if (e.Button == MouseButtons.Right && _dragButton == MouseButtons.Right)
            {
                // Within 3 px on both axes counts as a click, the same threshold that starts a
                // right-button pan.
                bool isClick = Math.Abs(e.X - _downMx) <= 3 && Math.Abs(e.Y - _downMy) <= 3;
                bool wasPanning = _panDrag;
                _dragging = false;
                _panDrag = false;
                if (isClick)
                {
                    try { _form.ShowDetailingViewContextMenu(_host, e.Location); } catch { }
                    RenderCore(false);
                }
                else if (wasPanning || _navActive) EndCameraNav();
                else RenderCore(false);
            }
            else
            {
                bool wasNav = _navActive || _orbitDrag || _panDrag;
                _orbitDrag = false;
                _panDrag = false;
                bool wasLeft = _dragButton == MouseButtons.Left;
                bool leftMoved = _leftMoved;
                bool rectDrawn = _selRectActive && _selRectMoved;
                _dragging = false;
                _selRectActive = false;
                _selRectMoved = false;
                if (!wasLeft || e.Button != MouseButtons.Left)
                {
                    if (wasNav) EndCameraNav();
                    else RenderCore(false);
                }
                else
                {
                    // Ctrl or Shift adds to the current selection instead of replacing it.
                    bool additive = (Control.ModifierKeys & Keys.Control) != 0 || (Control.ModifierKeys & Keys.Shift) != 0;
                    if (rectDrawn)
                    {
                        // A finished rectangle selects every bar with a segment inside it.
                        List<int> tags = PickRebarsInRect(_selRectX0, _selRectY0, e.X, e.Y);
                        // The first tag replaces the selection unless the release is additive, and
                        // later tags are always added, so the rectangle's whole content ends up
                        // selected.
                        for (int i = 0; i < tags.Count; i++) _form.ApplyGlBarSelection(tags[i], additive || i > 0);
                        SyncSelectionHighlight();
                        Render();
                    }
                    else if (leftMoved)
                    {
                        Render();
                    }
                    else
                    {
                        int tag;
                        // A hit selects that bar. A click on empty space without a modifier clears
                        // the selection by passing tag 0.
                        if (TryPickRebar(e.X, e.Y, out tag)) _form.ApplyGlBarSelection(tag, additive);
                        else if (!additive) _form.ApplyGlBarSelection(0, false);
                        SyncSelectionHighlight();
                    }
                }
            }
        }

        private void Host_MouseWheel(object sender, MouseEventArgs e)
        {
            ApplyWheelDelta(e.Delta, e.X, e.Y);
        }

        /// <summary>
        /// Moves the orbit pivot to the point under the cursor, or to the model centre when none
        /// resolves, while keeping the eye where it is.
        /// </summary>
        private void CaptureOrbitPivotAt(int mouseX, int mouseY)
        {
            if (!IsReady) return;
            float px, py, pz;
            if (!TryResolveWorldPointAtScreen(mouseX, mouseY, out px, out py, out pz))
            {
                px = _cx;
                py = _cy;
                pz = _cz;
            }
            RetargetOrbitKeepingEye(px, py, pz);
        }

        /// <summary>
        /// Finds the world point under the cursor by trying, in order, the nearest bar, the nearest
        /// story box, the closest point on the column axis, and the plane through the target facing
        /// the camera. It first loads the frame's viewport, projection and camera into the current
        /// matrices, then builds the ray with GlPick.BuildRayFromGl.
        /// </summary>
        private bool TryResolveWorldPointAtScreen(int mouseX, int mouseY, out float px, out float py, out float pz)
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
                if (!GlPick.BuildRayFromGl(mouseX, mouseY, w, h, out ox, out oy, out oz, out dx, out dy, out dz)) return false;
                if (TryPickBarAlongRay(ox, oy, oz, dx, dy, dz, out px, out py, out pz)) return true;
                if (TryPickConcreteAlongRay(ox, oy, oz, dx, dy, dz, out px, out py, out pz)) return true;
                if (TryClosestOnColumnAxis(ox, oy, oz, dx, dy, dz, out px, out py, out pz)) return true;
                return TryIntersectLookAtPlaneFromRay(ox, oy, oz, dx, dy, dz, out px, out py, out pz);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tests every bar segment, stirrups included, against the ray with a tolerance of 10 × bar
        /// radius (at least 0.05). The smallest distance wins, and ties within 1e-5 go to the
        /// segment nearer the eye along the ray. The hit point lies on the bar's centerline.
        /// </summary>
        private bool TryPickBarAlongRay(float ox, float oy, float oz, float dx, float dy, float dz, out float hx, out float hy, out float hz)
        {
            hx = hy = hz = 0f;
            float bestDist = float.MaxValue;
            float bestAlong = float.MaxValue;
            bool found = false;
            for (int i = 0; i < _bars.Count; i++)
            {
                BarGL b = _bars[i];
                if (b == null) continue;
                float ax, ay, az, bx, by, bz;
                b.GetEndpoints(out ax, out ay, out az, out bx, out by, out bz);
                float tolerance = Math.Max(b.Radius * 10f, 0.05f);
                float dist, along, sx, sy, sz;
                if (!RaySegmentDistance(ox, oy, oz, dx, dy, dz, ax, ay, az, bx, by, bz, out dist, out along, out sx, out sy, out sz)) continue;
                if (dist > tolerance) continue;
                if (dist < bestDist - 1e-05f || (Math.Abs(dist - bestDist) < 1e-05f && along < bestAlong))
                {
                    bestDist = dist;
                    bestAlong = along;
                    hx = sx;
                    hy = sy;
                    hz = sz;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Picks the nearest story box whose axis-aligned bounds the ray enters at t ≥ 0, and
        /// returns the entry point, or the exit point when the ray starts inside.
        /// </summary>
        private bool TryPickConcreteAlongRay(float ox, float oy, float oz, float dx, float dy, float dz, out float hx, out float hy, out float hz)
        {
            hx = hy = hz = 0f;
            float bestT = float.MaxValue;
            bool found = false;
            for (int i = 0; i < _storyBoxes.Count; i++)
            {
                StoryBoxGl box = _storyBoxes[i];
                float t;
                if (!RayAabbHit(ox, oy, oz, dx, dy, dz, box.X0, box.X1, box.Y0, box.Y1, box.Z0, box.Z1, out t)) continue;
                if (t < 0f || t >= bestT) continue;
                bestT = t;
                hx = ox + t * dx;
                hy = oy + t * dy;
                hz = oz + t * dz;
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Closest approach between the ray and the vertical line x = _cx, z = _cz, treating the
        /// ray direction as unit length (a = 1). The axis point is clamped to the model's height
        /// range and accepted only if it lies within max(1.5, 0.35 × fit radius) of the ray.
        /// </summary>
        private bool TryClosestOnColumnAxis(float ox, float oy, float oz, float dx, float dy, float dz, out float hx, out float hy, out float hz)
        {
            hx = hy = hz = 0f;
            float y0 = _modelY0;
            float y1 = Math.Max(_modelY1, y0 + 0.1f);
            float wx = _cx - ox;
            float wy = y0 - oy;
            float wz = _cz - oz;
            float b = dy;
            float a = 1f;
            float denom = a - b * b;
            float tRay, sAxis;
            // A ray parallel to the axis falls back to axis parameter 0 and to the ray point
            // nearest the axis base.
            if (Math.Abs(denom) < 1e-08f)
            {
                sAxis = 0f;
                tRay = dx * wx + dy * wy + dz * wz;
            }
            else
            {
                float d = dx * wx + dy * wy + dz * wz;
                float e = wy;
                sAxis = (b * d - e) / denom;
                tRay = b * sAxis + d;
            }
            if (tRay < 0f) tRay = 0f;
            float axisY = y0 + sAxis;
            if (axisY < y0) axisY = y0;
            if (axisY > y1) axisY = y1;
            hx = _cx;
            hy = axisY;
            hz = _cz;
            float rx = ox + tRay * dx;
            float ry = oy + tRay * dy;
            float rz = oz + tRay * dz;
            float ex = rx - hx;
            float ey = ry - hy;
            float ez = rz - hz;
            float dist = (float)Math.Sqrt(ex * ex + ey * ey + ez * ez);
            float maxDist = Math.Max(1.5f, _fitRadius * 0.35f);
            return dist <= maxDist;
        }

        /// <summary>
        /// Intersects the ray with the plane through the target whose normal is the camera's
        /// forward axis. Fails for a ray parallel to that plane or when the plane lies behind the
        /// ray origin.
        /// </summary>
        private bool TryIntersectLookAtPlaneFromRay(float ox, float oy, float oz, float dx, float dy, float dz, out float px, out float py, out float pz)
        {
            px = py = pz = 0f;
            float rx, ry, rz, ux, uy, uz, fx, fy, fz;
            GetCameraAxes(out rx, out ry, out rz, out ux, out uy, out uz, out fx, out fy, out fz);
            float denom = dx * fx + dy * fy + dz * fz;
            if (Math.Abs(denom) < 1e-08f) return false;
            float t = ((_tx - ox) * fx + (_ty - oy) * fy + (_tz - oz) * fz) / denom;
            if (t < 0f) return false;
            px = ox + t * dx;
            py = oy + t * dy;
            pz = oz + t * dz;
            return true;
        }

        /// <summary>
        /// Slab test: each axis narrows [tmin, tmax], and the box is hit when the interval stays
        /// non-empty. Returns the entry distance, or the exit distance when the origin is inside.
        /// </summary>
        private static bool RayAabbHit(float ox, float oy, float oz, float dx, float dy, float dz,
            float x0, float x1, float y0, float y1, float z0, float z1, out float tHit)
        {
            tHit = 0f;
            float tmin = 0f;
            float tmax = float.MaxValue;
            if (!Slab(ox, dx, x0, x1, ref tmin, ref tmax)) return false;
            if (!Slab(oy, dy, y0, y1, ref tmin, ref tmax)) return false;
            if (!Slab(oz, dz, z0, z1, ref tmin, ref tmax)) return false;
            if (tmax < tmin) return false;
            tHit = tmin >= 0f ? tmin : tmax;
            return tHit >= 0f;
        }

        /// <summary>
        /// For a ray parallel to this slab, the origin must lie between its planes. Otherwise the
        /// plane distances are ordered and intersected with the running interval. Example: o 0, d 1
        /// and slab 2..5 give t in [2, 5].
        /// </summary>
        private static bool Slab(float o, float d, float min, float max, ref float tmin, ref float tmax)
        {
            if (Math.Abs(d) < 1e-12f) return o >= min && o <= max;
            float t1 = (min - o) / d;
            float t2 = (max - o) / d;
            if (t1 > t2)
            {
                float tmp = t1;
                t1 = t2;
                t2 = tmp;
            }
            if (t1 > tmin) tmin = t1;
            if (t2 < tmax) tmax = t2;
            return tmax >= tmin;
        }

        /// <summary>
        /// Moves the target to (nx, ny, nz) and recomputes distance, yaw and pitch so the eye stays
        /// put. Distance has a 0.2 floor, which pushes the eye out when the new target is closer
        /// than that. Pitch is the asin of the unit vector's y and yaw is atan2(z, x), matching
        /// GetCameraAxes.
        /// </summary>
        private void RetargetOrbitKeepingEye(float nx, float ny, float nz)
        {
            float rx, ry, rz, ux, uy, uz, fx, fy, fz;
            GetCameraAxes(out rx, out ry, out rz, out ux, out uy, out uz, out fx, out fy, out fz);
            float eyeX = _tx + _distance * fx;
            float eyeY = _ty + _distance * fy;
            float eyeZ = _tz + _distance * fz;
            _tx = nx;
            _ty = ny;
            _tz = nz;
            float vx = eyeX - _tx;
            float vy = eyeY - _ty;
            float vz = eyeZ - _tz;
            float len = (float)Math.Sqrt(vx * vx + vy * vy + vz * vz);
            if (len < 0.2f) len = 0.2f;
            _distance = len;
            float nfx = vx / len;
            float nfy = vy / len;
            float nfz = vz / len;
            if (nfy > 1f) nfy = 1f;
            else if (nfy < -1f) nfy = -1f;
            _pitch = (float)(Math.Asin(nfy) * 180d / Math.PI);
            _yaw = (float)(Math.Atan2(nfz, nfx) * 180d / Math.PI);
            if (_pitch > 89f) _pitch = 89f;
            if (_pitch < -89f) _pitch = -89f;
        }

        /// <summary>
        /// Closest points between a ray and a segment, using the two-line minimisation with the ray
        /// direction taken as unit length. The segment parameter is clamped to [0, 1] and the ray
        /// parameter to ≥ 0. Returns the gap, the distance along the ray and the closest point on
        /// the segment; degenerate segments return false.
        /// </summary>
        private static bool RaySegmentDistance(float ox, float oy, float oz, float dx, float dy, float dz,
            float ax, float ay, float az, float bx, float by, float bz,
            out float dist, out float along, out float hx, out float hy, out float hz)
        {
            dist = float.MaxValue;
            along = float.MaxValue;
            hx = hy = hz = 0f;
            float sx = bx - ax;
            float sy = by - ay;
            float sz = bz - az;
            float segLen2 = sx * sx + sy * sy + sz * sz;
            if (segLen2 < 1e-12f) return false;
            float wx = ax - ox;
            float wy = ay - oy;
            float wz = az - oz;
            float b = dx * sx + dy * sy + dz * sz;
            float d = dx * wx + dy * wy + dz * wz;
            float e = sx * wx + sy * wy + sz * wz;
            float denom = segLen2 - b * b;
            float tRay, sSeg;
            // When the ray and segment are parallel, the segment start is used.
            if (Math.Abs(denom) < 1e-10f)
            {
                sSeg = 0f;
                tRay = d;
            }
            else
            {
                sSeg = (b * d - e) / denom;
                if (sSeg < 0f) sSeg = 0f;
                else if (sSeg > 1f) sSeg = 1f;
                tRay = b * sSeg + d;
            }
            if (tRay < 0f) tRay = 0f;
            float px = ax + sSeg * sx;
            float py = ay + sSeg * sy;
            float pz = az + sSeg * sz;
            float qx = ox + tRay * dx;
            float qy = oy + tRay * dy;
            float qz = oz + tRay * dz;
            float ex = qx - px;
            float ey = qy - py;
            float ez = qz - pz;
            dist = (float)Math.Sqrt(ex * ex + ey * ey + ez * ez);
            along = tRay;
            hx = px;
            hy = py;
            hz = pz;
            return true;
        }

        /// <summary>
        /// Keeps the viewport matched to the host's client size and redraws; nothing happens while
        /// GL is not ready.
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
        /// Paint redraws through Render, which picks draft or full detail from the navigation
        /// flags.
        /// </summary>
        private void Host_Paint(object sender, PaintEventArgs e)
        {
            Render();
        }

        /// <summary>
        /// Marks arrow keys as input keys so they reach KeyDown instead of moving focus.
        /// </summary>
        private void Host_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
                e.IsInputKey = true;
        }

        /// <summary>
        /// Arrow keys nudge the selected bars in design units: left and right along x, up and down
        /// along y, or along z with Shift. Ctrl reduces the step from 0.02 to 0.005. Bars are
        /// rebuilt only when the form reports a change, and other keys are left unhandled.
        /// </summary>
        private void Host_KeyDown(object sender, KeyEventArgs e)
        {
            double step = e.Control ? 0.005 : 0.02;
            double dx = 0d;
            double dy = 0d;
            double dz = 0d;
            if (e.KeyCode == Keys.Left) dx = -step;
            else if (e.KeyCode == Keys.Right) dx = step;
            else if (e.KeyCode == Keys.Up)
            {
                if (e.Shift) dz = step; else dy = step;
            }
            else if (e.KeyCode == Keys.Down)
            {
                if (e.Shift) dz = -step; else dy = -step;
            }
            else return;
            if (_form.NudgeSelectedGlBars(dx, dy, dz)) RebuildBarsKeepCamera();
            e.Handled = true;
        }

        /// <summary>
        /// Frees the batch list and each bar's own list, then empties _bars; the context must be
        /// current.
        /// </summary>
        private void DisposeBars()
        {
            DisposeBarsBatchList();
            for (int i = 0; i < _bars.Count; i++)
            {
                if (_bars[i] != null) _bars[i].DisposeList();
            }
            _bars.Clear();
        }

        private void DisposeConcreteList()
        {
            if (_concreteList != 0)
            {
                try { Gl.glDeleteLists(_concreteList, 1); } catch { }
                _concreteList = 0;
            }
        }

        /// <summary>
        /// Repeat calls return at once. Teardown stops and frees the settle timer, detaches every
        /// host handler, releases the window subclass, attempts list cleanup through BindGl, and
        /// disposes the context. Setting _disposed first makes IsReady false, so handlers that
        /// still arrive return early. Each step's exceptions are swallowed, so one failure does not
        /// block the rest.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            StopNavSettleTimer();
            try
            {
                if (_navSettleTimer != null)
                {
                    _navSettleTimer.Dispose();
                    _navSettleTimer = null;
                }
            }
            catch { }
            try
            {
                _host.MouseDown -= Host_MouseDown;
                _host.MouseMove -= Host_MouseMove;
                _host.MouseUp -= Host_MouseUp;
                _host.MouseWheel -= Host_MouseWheel;
                _host.Resize -= Host_Resize;
                _host.Paint -= Host_Paint;
                _host.PreviewKeyDown -= Host_PreviewKeyDown;
                _host.KeyDown -= Host_KeyDown;
            }
            catch { }
            try
            {
                if (_guard != null) _guard.Dispose();
            }
            catch { }
            try
            {
                if (BindGl())
                {
                    DisposeBars();
                    DisposeConcreteList();
                    DisposeConnectedBeamsList();
                }
            }
            catch { }
            try
            {
                // The context is disposed last; afterwards _glContext is null and IsReady stays
                // false.
                if (_glContext != null) _glContext.Dispose();
            }
            catch { }
            _glContext = null;
            _glReady = false;
        }

        // Suppresses background erase on the GL host and redraws on WM_PAINT.
        private sealed class GlSurfaceGuard : NativeWindow, IDisposable
        {
            private const int WM_PAINT = 15;
            private const int WM_ERASEBKGND = 20;
            private readonly Control _host;
            private readonly Action _redraw;

            /// <summary>
            /// Subclasses the host's window now if its handle exists, otherwise as soon as the
            /// handle is created.
            /// </summary>
            public GlSurfaceGuard(Control host, Action redraw)
            {
                _host = host;
                _redraw = redraw;
                if (host.IsHandleCreated) AssignHandle(host.Handle);
                else host.HandleCreated += delegate { AssignHandle(host.Handle); };
            }

            /// <summary>
            /// Erase requests are reported as handled (result 1) without painting, which avoids a
            /// background flash between GL frames. For WM_PAINT the redraw runs first, and the
            /// message is then passed on so the default handling, including the host's Paint event,
            /// still happens.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_ERASEBKGND)
                {
                    m.Result = (IntPtr)1;
                    return;
                }
                if (m.Msg == WM_PAINT)
                {
                    if (_redraw != null) _redraw();
                }
                base.WndProc(ref m);
            }

            /// <summary>
            /// Detaches from the host window; errors are ignored.
            /// </summary>
            public void Dispose()
            {
                try { ReleaseHandle(); } catch { }
            }
        }
    }
}
