/*
 * Shows an OpenGL 3D line view of all structural frames in the model, with the frames tied to the
 * owner form's current design selection drawn in red on top of the rest. When the form is first
 * shown, it creates a GL context on a picture box, then Rebuild reads the frame count, marks
 * highlighted frame ids and caches every frame's endpoints. After that it fits the camera to the
 * model's bounding box and renders. Later redraws (paint, resize, orbit, pan, wheel zoom) only
 * read the cached endpoints and the camera fields. A message filter sends wheel messages over the
 * window to the zoom code. The volatile _alive flag, cleared by Shutdown, stops every later draw,
 * rebuild and wheel action.
 */
using Gl = Tao.OpenGl.Gl;
using Glu = Tao.OpenGl.Glu;

using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>Structural location plan: ALL building frames in blue, selected design elements highlighted in red.</summary>
    internal sealed class BeamLocationGlForm : Form
    {
        /// <summary>
        /// The designer form that supplies the selection; CollectFrames marks nothing and builds no
        /// cache when it is null.
        /// </summary>
        private readonly BeamDesignerForm _owner;
        private readonly PictureBox _view;
        /// <summary>
        /// Subclasses the picture box's window so WM_PAINT also redraws through Render and
        /// background erase is suppressed while the form is live.
        /// </summary>
        private readonly GlSurfaceGuard _guard;

        private GlContextBinder _glContext;
        /// <summary>
        /// Device context taken from the GL context at creation; SwapBuffers presents each finished
        /// frame on it.
        /// </summary>
        private uint _hdc;
        /// <summary>
        /// True only after a context was created, reported ready and made current; Render does
        /// nothing until then.
        /// </summary>
        private bool _glReady;
        /// <summary>
        /// Set while Render is running so that nested Render calls arriving during a draw return at
        /// once.
        /// </summary>
        private bool _painting;

        /// <summary>
        /// Camera orbit angles in degrees around the target (_tx,_ty,_tz), with the eye _distance
        /// away; FitCamera resets all of them on every rebuild.
        /// </summary>
        private float _yaw = 35f;
        private float _pitch = 25f;
        private float _distance = 40f;
        private float _tx;
        private float _ty;
        private float _tz;
        /// <summary>
        /// Half the bounding-box diagonal of the model, at least 1; FitCamera sets the start
        /// distance from it.
        /// </summary>
        private float _fitRadius = 20f;

        private bool _dragging;
        private MouseButtons _dragButton;
        private int _lastMx;
        private int _lastMy;
        // Navigation mode: orbit (middle & shift) or pan (middle).
        private bool _orbitDrag;
        private bool _panDrag;
        /// <summary>
        /// Volatile because the wheel filter and the surface guard's callback read it to drop work
        /// after Shutdown.
        /// </summary>
        private volatile bool _alive = true;

        // Viewport navigation throttle – skip second full redraw within this many ms.
        private bool _navActive;
        /// <summary>
        /// Environment.TickCount of the last nav render that was allowed; zero means no render yet,
        /// so the next one always passes.
        /// </summary>
        private int  _lastNavRenderTick;
        private const int NavRenderMinMs = 15;

        // Degrees of orbit for every mouse pixel dragged.
        private const float OrbitDegPerPixel = 0.28f;
        // Pan speed factor, scaled by camera distance and view height.
        private const float PanScale = 0.0018f;

        /// <summary>
        /// Indexed by 1-based frame id (length frame count + 1, slot 0 unused); true means draw the
        /// frame in red.
        /// </summary>
        private bool[] _highlight;
        private int _frameCount;

        // ── Line geometry cache ───────────────────────────────────────────────
        // (x,y,z) per frame: col0=x, col1=z, col2=-y. Built on rebuild,
        // drawn on every redraw without any model call.
        private float[]  _lineCache;
        /// <summary>
        /// Number of frames whose endpoints are in _lineCache; it stays zero unless the whole cache
        /// build finished, and DrawFrames draws nothing at zero.
        /// </summary>
        private int      _lineCacheCount;

        /// <summary>
        /// Builds a fixed tool window with no taskbar entry, holding only the GL picture box. GL
        /// setup is deferred to Shown, because the context needs the view's window handle and a
        /// real client size.
        /// </summary>
        public BeamLocationGlForm(BeamDesignerForm owner)
        {
            _owner = owner;
            Text = UiLang.T("Beam location in building", "موقع الجائز في المبنى", "Расположение балки в здании");
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Size = new Size(400, 460);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            TopMost = false;
            KeyPreview = true;

            _view = new PictureBox
            {
                Dock      = DockStyle.Fill,
                BackColor = Color.FromArgb(200, 200, 204)
            };
            // Runs before the control is added, so the opaque styles are in place before the first
            // paint.
            TryMakeOpaqueGlSurface(_view);
            Controls.Add(_view);
            _view.MouseDown += View_MouseDown;
            _view.MouseMove += View_MouseMove;
            _view.MouseUp   += View_MouseUp;
            _view.MouseWheel += View_MouseWheel;
            // Request keyboard/mouse focus as soon as the cursor enters so the
            // wheel event reaches BeamLocationGlForm.View_MouseWheel rather than
            // the underlying BeamDesignerForm.
            _view.MouseEnter += (_, __) => { try { _view.Focus(); } catch { } };
            // Lets the picture box hold focus, which the MouseEnter and MouseDown handlers rely
            // on.
            _view.TabStop = true;
            _view.Resize += (_, __) => Render();
            _view.Paint  += (_, __) => Render();
            // Order matters: InitGl must come first so that the Render at the end of Rebuild has a
            // context. The wheel filter is installed last, once the form is on screen.
            Shown        += (_, __) =>
            {
                if (!_alive) return;
                InitGl();
                Rebuild();
                TryInstallWheelFilter();
            };
            // KeyPreview is on, so Escape closes the window even when the picture box has focus.
            KeyDown      += (_, e) =>
            {
                if (e.KeyCode == Keys.Escape) Close();
            };

            // Created last; if the view's handle does not exist yet, the guard attaches when
            // HandleCreated fires.
            _guard = new GlSurfaceGuard(_view, () => Render(), () => _alive);
        }

        public bool IsLive { get { return _alive; } }

        /// <summary>
        /// Can be called many times; only the first call does anything. It removes the
        /// application-wide wheel filter and frees the GL context. The guard is left in place, but
        /// it passes every message through unchanged once _alive is false.
        /// </summary>
        public void Shutdown()
        {
            if (!_alive) return;
            _alive = false;
            _glReady = false;
            TryRemoveWheelFilter();
            DisposeGl(releaseNativeWindow: false);
        }

        /// <summary>
        /// Calls Shutdown first so GL and the filter are gone before the window handles are
        /// destroyed. The cross-thread check is turned off only around base.Dispose and is restored
        /// in finally, even when the exception is swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) Shutdown();
            // Destroying the GL picture / parent while the host still references the
            // handle throws InvalidOperationException — ignore that at shutdown.
            bool prevCheck = Control.CheckForIllegalCrossThreadCalls;
            Control.CheckForIllegalCrossThreadCalls = false;
            try
            {
                base.Dispose(disposing);
            }
            catch (InvalidOperationException) { }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = prevCheck;
            }
        }

        /// <summary>
        /// Public so the owner can refresh after its selection changes. It recollects highlights
        /// and geometry, then refits the camera, which also resets yaw, pitch and distance, and
        /// redraws.
        /// </summary>
        public void Rebuild()
        {
            if (!_alive) return;
            CollectFrames();
            FitCamera();
            Render();
        }

        /// <summary>
        /// Runs once per live form; a failure at any step leaves _glReady false, and every later
        /// Render is then skipped.
        /// </summary>
        private void InitGl()
        {
            if (!_alive || _glReady) return;
            try
            {
                if (!_view.IsHandleCreated) _view.CreateControl();
                // Clamps the client size to at least 2×2 so the context is never created for an
                // empty surface.
                int w = Math.Max(2, _view.ClientSize.Width);
                int h = Math.Max(2, _view.ClientSize.Height);
                _glContext = GlContextBinder.CreateForWindow(_view, w, h);
                _hdc = _glContext == null ? 0u : _glContext.Hdc;
                _glReady = _glContext != null && _glContext.IsReady && BindGl();
            }
            catch { _glReady = false; }
        }

        /// <summary>
        /// GL calls act on whichever context is current on the thread, so this is called before
        /// every draw as well as at setup. The SetOpenGL call's own errors are ignored and do not
        /// affect the result.
        /// </summary>
        private bool BindGl()
        {
            if (_glContext == null || !_glContext.MakeCurrent()) return false;
            try { ShadowEngine.OpenGL.OpenGLControl.SetOpenGL(); } catch { }
            return true;
        }

        /// <summary>
        /// Clears the highlight and cache state first, so any early return leaves a state where
        /// nothing is drawn. A strip design session marks frames by geometry; otherwise the owner's
        /// selected beams and the selected element's frames are marked. The line cache is built
        /// only after marking, and only when there is an owner.
        /// </summary>
        private void CollectFrames()
        {
            _frameCount = 0;
            _highlight = null;
            _lineCache = null;
            _lineCacheCount = 0;
            try { _frameCount = Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); }
            catch { return; }
            if (_frameCount < 1) return;
            _highlight = new bool[_frameCount + 1];

            if (_owner == null) return;
            if (_owner.IsStripDesignerSession)
                MarkStripFrames(_owner.SelectedJaezForDesign);
            else
            {
                MarkOwnerSelectedFrames();
                MarkJaezFrames(_owner.SelectedJaezForDesign);
            }
            BuildLineCache();
        }

        /// <summary>
        /// Reads the owner's selected frame ids from positions 1..n (bounded by the array length).
        /// It also marks position 0 when that holds an id in range. Ids outside 1.._frameCount are
        /// ignored, and any exception leaves the marks made so far.
        /// </summary>
        private void MarkOwnerSelectedFrames()
        {
            if (_owner == null || _highlight == null) return;
            try
            {
                int[] frms;
                int n;
                _owner.GetSelectedBeamFrameIds(out frms, out n);
                if (frms == null || n < 1) return;
                for (int i = 1; i <= n && i < frms.Length; i++)
                {
                    int fid = frms[i];
                    if (fid >= 1 && fid <= _frameCount) _highlight[fid] = true;
                }
                // For example, with frms = {7, 3, 9} and n = 2, positions 1 and 2 mark frames 3
                // and 9, and this check adds frame 7.
                if (n > 0 && frms.Length >= n && frms[0] >= 1 && frms[0] <= _frameCount)
                    _highlight[frms[0]] = true;
            }
            catch { }
        }

        // ── Line cache builder ───────────────────────────────────────────────
        // Pre-compute (x, y, z) for every frame so redraws never call the model.
        // Layout per frame: _lineCache[(fid-1)*6 + 0..5] = {ax, az, -ay, bx, bz, -by}
        // i.e. [x, z, -y] per endpoint.
        private void BuildLineCache()
        {
            // Reallocates only when the array is missing or too short; CollectFrames clears it
            // first, so each rebuild gets a new array.
            _lineCacheCount = 0;
            if (_frameCount < 1) { _lineCache = null; return; }
            if (_lineCache == null || _lineCache.Length < _frameCount * 6)
                _lineCache = new float[_frameCount * 6];

            try
            {
                for (int fid = 1; fid <= _frameCount; fid++)
                {
                    int j1 = Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(fid);
                    int j2 = Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(fid);
                    // A frame without two valid joints gets all six values set to zero, a
                    // zero-length line at the origin, so the fixed (fid-1)*6 layout stays aligned.
                    if (j1 < 1 || j2 < 1)
                    {
                        int o6 = (fid - 1) * 6;
                        _lineCache[o6]     = _lineCache[o6+1] = _lineCache[o6+2] =
                        _lineCache[o6+3]   = _lineCache[o6+4] = _lineCache[o6+5] = 0f;
                        continue;
                    }
                    float ax = (float)Core.Model.StructuralModelAnalysisBridge.GetX(j1);
                    float ay = (float)Core.Model.StructuralModelAnalysisBridge.GetY(j1);
                    float az = (float)Core.Model.StructuralModelAnalysisBridge.GetZ(j1);
                    float bx = (float)Core.Model.StructuralModelAnalysisBridge.GetX(j2);
                    float by = (float)Core.Model.StructuralModelAnalysisBridge.GetY(j2);
                    float bz = (float)Core.Model.StructuralModelAnalysisBridge.GetZ(j2);
                    int o = (fid - 1) * 6;
                    // Model Z becomes GL Y, which is the up axis for gluLookAt in ApplyCamera, and
                    // model Y becomes -GL Z. For example, joint (2, 5, 3) is stored as (2, 3, -5).
                    _lineCache[o]   = ax; _lineCache[o+1] = az; _lineCache[o+2] = -ay;
                    _lineCache[o+3] = bx; _lineCache[o+4] = bz; _lineCache[o+5] = -by;
                }
                // Set only after every frame is stored; an exception part way through leaves the
                // count at zero, so no partial geometry is ever drawn.
                _lineCacheCount = _frameCount;
            }
            catch { _lineCacheCount = 0; }
        }

        /// <summary>
        /// Marks frames from two sources for the element at jaezIndex: the frame ids listed in each
        /// span's beam table, and every model frame whose GetFrameInJaez name matches the element's
        /// name, ignoring surrounding spaces and case. The MainForm found among the open forms is
        /// tried first, then TryGetMainForm.
        /// </summary>
        private void MarkJaezFrames(int jaezIndex)
        {
            MainForm mf = FindMainForm();
            if (mf == null)
                mf = MainForm.TryGetMainForm();
            if (mf == null || jaezIndex < 1 || mf.JaezElement == null) return;
            JaezElements je = null;
            try { je = mf.JaezElement[jaezIndex]; } catch { }
            if (je == null) return;

            string jname;
            try
            {
                int spans = je.SpanNumber;
                // Spans and beams are read 1-based; a failed read of one count or id gives 0 and
                // just skips that entry.
                for (int si = 1; si <= spans; si++)
                {
                    int nb = 0;
                    try { nb = je.SpanBeamsNumber[si]; } catch { }
                    for (int k = 1; k <= nb; k++)
                    {
                        int fid = 0;
                        try { fid = je.SpanBeams[si, k]; } catch { }
                        if (fid >= 1 && fid <= _frameCount) _highlight[fid] = true;
                    }
                }
            }
            catch { }

            jname = je.Name;
            // Without a name only the span beam ids count; the name comparison below is skipped.
            if (string.IsNullOrEmpty(jname)) return;
            try
            {
                for (int fid = 1; fid <= _frameCount; fid++)
                {
                    string fj = Core.Model.StructuralModelAnalysisBridge.GetFrameInJaez(fid);
                    if (!string.IsNullOrEmpty(fj) && string.Equals(fj.Trim(), jname.Trim(), StringComparison.OrdinalIgnoreCase))
                        _highlight[fid] = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Highlights a frame only when both of its joints lie on the strip: within 0.12 in plan of
        /// one of its segments, and within 0.25 in height of that segment's start or end point.
        /// Frames with a missing joint are skipped.
        /// </summary>
        private void MarkStripFrames(int stripIndex)
        {
            if (stripIndex < 1) return;
            int nseg = 0;
            try { nseg = Strip.SegmentNumber[stripIndex]; } catch { return; }
            if (nseg < 1) return;

            try
            {
                for (int fid = 1; fid <= _frameCount; fid++)
                {
                    int j1 = Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(fid);
                    int j2 = Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(fid);
                    if (j1 < 1 || j2 < 1) continue;
                    double ax = Core.Model.StructuralModelAnalysisBridge.GetX(j1);
                    double ay = Core.Model.StructuralModelAnalysisBridge.GetY(j1);
                    double az = Core.Model.StructuralModelAnalysisBridge.GetZ(j1);
                    double bx = Core.Model.StructuralModelAnalysisBridge.GetX(j2);
                    double by = Core.Model.StructuralModelAnalysisBridge.GetY(j2);
                    double bz = Core.Model.StructuralModelAnalysisBridge.GetZ(j2);
                    if (!PointOnStrip(stripIndex, nseg, ax, ay, az, 0.12, 0.25)) continue;
                    if (!PointOnStrip(stripIndex, nseg, bx, by, bz, 0.12, 0.25)) continue;
                    _highlight[fid] = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Segment s runs from strip point s to point s+1, so nseg segments read nseg+1 points. The
        /// height test comes first, so a segment is only measured in plan when the point is near
        /// the height of one of its ends.
        /// </summary>
        private static bool PointOnStrip(int stripIndex, int nseg, double x, double y, double z, double xyTol, double zTol)
        {
            for (int s = 1; s <= nseg; s++)
            {
                double x1 = Strip.PointX[stripIndex, s], y1 = Strip.PointY[stripIndex, s], z1 = Strip.PointZ[stripIndex, s];
                double x2 = Strip.PointX[stripIndex, s + 1], y2 = Strip.PointY[stripIndex, s + 1], z2 = Strip.PointZ[stripIndex, s + 1];
                if (Math.Abs(z - z1) > zTol && Math.Abs(z - z2) > zTol) continue;
                if (DistPointSeg2d(x, y, x1, y1, x2, y2) <= xyTol) return true;
            }
            return false;
        }

        /// <summary>
        /// Projects the point onto segment a-b and clamps the parameter t to [0,1]. For example,
        /// point (1,1) with segment (0,0)-(2,0) gives t = 0.5 and distance 1; point (3,1) gives t =
        /// 1.5, clamped to 1, and distance √2 ≈ 1.41. A segment shorter than about 1e-6 keeps t = 0
        /// and measures to a.
        /// </summary>
        private static double DistPointSeg2d(double px, double py, double ax, double ay, double bx, double by)
        {
            double vx = bx - ax, vy = by - ay, wx = px - ax, wy = py - ay;
            double c1 = wx * vx + wy * vy;
            double c2 = vx * vx + vy * vy;
            double t = 0;
            if (c2 > 1e-12) { t = c1 / c2; if (t < 0) t = 0; else if (t > 1) t = 1; }
            double qx = ax + t * vx, qy = ay + t * vy;
            double dx = px - qx, dy = py - qy;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Returns the first open form of type MainForm, or null when none is open or the
        /// enumeration throws.
        /// </summary>
        private static MainForm FindMainForm()
        {
            try
            {
                foreach (Form f in Application.OpenForms)
                {
                    MainForm mf = f as MainForm;
                    if (mf != null) return mf;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Takes the bounding box of all valid frame joints from the model, sets the orbit target
        /// to its centre in GL axes, and sets the radius to half its diagonal. For example, a
        /// 10×6×3 box gives √145/2 ≈ 6.02 and a start distance of about 14.45. The 8-unit floor
        /// only matters for radii below about 3.33.
        /// </summary>
        private void FitCamera()
        {
            float mnx = float.MaxValue, mny = float.MaxValue, mnz = float.MaxValue;
            float mxx = float.MinValue, mxy = float.MinValue, mxz = float.MinValue;
            int n = 0;
            try
            {
                for (int fid = 1; fid <= _frameCount; fid++)
                {
                    int j1 = Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(fid);
                    int j2 = Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(fid);
                    if (j1 < 1 || j2 < 1) continue;
                    Accumulate(
                        Core.Model.StructuralModelAnalysisBridge.GetX(j1), Core.Model.StructuralModelAnalysisBridge.GetY(j1), Core.Model.StructuralModelAnalysisBridge.GetZ(j1),
                        ref mnx, ref mny, ref mnz, ref mxx, ref mxy, ref mxz, ref n);
                    Accumulate(
                        Core.Model.StructuralModelAnalysisBridge.GetX(j2), Core.Model.StructuralModelAnalysisBridge.GetY(j2), Core.Model.StructuralModelAnalysisBridge.GetZ(j2),
                        ref mnx, ref mny, ref mnz, ref mxx, ref mxy, ref mxz, ref n);
                }
            }
            catch { }
            // Each valid frame adds two points, so n < 2 means no frame had two joints; the view
            // then centres on the origin with radius 10.
            if (n < 2)
            {
                _tx = _ty = _tz = 0;
                _fitRadius = 10;
            }
            else
            {
                float cx = 0.5f * (mnx + mxx);
                // World_y => GL_z = -y (Z up in plan). Negate tz in camera + drawing.
                float gy = 0.5f * (mny + mxy);
                float gz = 0.5f * (mnz + mxz);
                _tx = cx;
                _ty = gz;
                _tz = -gy;
                float dx = mxx - mnx, dy = mxy - mny, dz = mxz - mnz;
                _fitRadius = (float)(0.5 * Math.Sqrt(dx * dx + dy * dy + dz * dz));
                if (_fitRadius < 1f) _fitRadius = 1f;
            }
            _distance = Math.Max(_fitRadius * 2.4f, 8f);
            _yaw = 40f;
            _pitch = 28f;
        }

        /// <summary>
        /// Widens the running min/max box by one point and counts it; the float casts match the
        /// precision used by the camera fields.
        /// </summary>
        private static void Accumulate(double x, double y, double z, ref float minX, ref float minY, ref float minZ, ref float maxX, ref float maxY, ref float maxZ, ref int n)
        {
            float fx = (float)x, fy = (float)y, fz = (float)z;
            if (fx < minX) minX = fx;
            if (fy < minY) minY = fy;
            if (fz < minZ) minZ = fz;
            if (fx > maxX) maxX = fx;
            if (fy > maxY) maxY = fy;
            if (fz > maxZ) maxZ = fz;
            n++;
        }

        /// <summary>
        /// Draws one full frame: viewport, clear, projection, camera, blue frames, then red frames,
        /// then the buffer swap. Any GL exception drops that frame silently, and _painting is
        /// always reset in finally.
        /// </summary>
        private void Render()
        {
            if (!_alive || !_glReady || _painting) return;
            _painting = true;
            try
            {
                if (_view == null || !_view.IsHandleCreated) return;
                if (_view.ClientSize.Width < 2 || _view.ClientSize.Height < 2) return;
                if (!BindGl()) return;

                int w = Math.Max(2, _view.ClientSize.Width);
                int h = Math.Max(2, _view.ClientSize.Height);
                Gl.glViewport(0, 0, w, h);
                Gl.glClearColor(0.82f, 0.82f, 0.84f, 1f);
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDisable(Gl.GL_BLEND);
                Gl.glDepthMask(Gl.GL_TRUE);

                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                // The near and far planes scale with the camera distance. For example, distance 40
                // gives near 0.8 and far 800, while distance 5 gives near 0.2 (the floor) and far
                // 200.
                double zfar = Math.Max(200.0, _distance * 20.0);
                Glu.gluPerspective(40.0, Math.Max(w, 1) / (double)Math.Max(h, 1),
                    Math.Max(0.2, _distance * 0.02), zfar);

                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                ApplyCamera();

                DrawFrames(selected: false);
                // Unselected frames are drawn with depth testing. Selected frames are then drawn
                // with it turned off, so red lines stay visible even behind blue frames. Depth
                // testing is turned back on afterwards.
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                DrawFrames(selected: true);
                Gl.glEnable(Gl.GL_DEPTH_TEST);

                SwapBuffers(_hdc);
            }
            catch { }
            finally
            {
                _painting = false;
            }
        }

        /// <summary>
        /// Puts the eye on a sphere of radius _distance around the target. Yaw turns it around the
        /// vertical GL Y axis and pitch raises it. For example, yaw 0 and pitch 0 place the eye at
        /// target + (distance, 0, 0). The pitch clamp of ±89° in View_MouseMove keeps the view
        /// direction from lining up with the (0,1,0) up vector.
        /// </summary>
        private void ApplyCamera()
        {
            double yaw = _yaw * Math.PI / 180.0, pitch = _pitch * Math.PI / 180.0;
            float cx = (float)(Math.Cos(pitch) * Math.Cos(yaw));
            float cy = (float)Math.Sin(pitch);
            float cz = (float)(Math.Cos(pitch) * Math.Sin(yaw));
            float ex = _tx + _distance * cx;
            float ey = _ty + _distance * cy;
            float ez = _tz + _distance * cz;
            Glu.gluLookAt(ex, ey, ez, _tx, _ty, _tz, 0, 1, 0);
        }

        /// <summary>
        /// Draws all cached frames whose highlight flag equals selected, in one GL_LINES batch with
        /// that pass's colour and width. A highlight array shorter than the cache treats the
        /// missing ids as unselected.
        /// </summary>
        private void DrawFrames(bool selected)
        {
            if (_lineCacheCount < 1 || _lineCache == null) return;
            if (selected)
            {
                Gl.glColor3f(0.92f, 0.12f, 0.10f);
                Gl.glLineWidth(3.5f);
            }
            else
            {
                Gl.glColor3f(0.18f, 0.38f, 0.82f);
                Gl.glLineWidth(1.4f);
            }
            Gl.glBegin(Gl.GL_LINES);
            for (int fid = 1; fid <= _lineCacheCount; fid++)
            {
                bool hl = _highlight != null && fid < _highlight.Length && _highlight[fid];
                if (hl != selected) continue;
                int o = (fid - 1) * 6;
                Gl.glVertex3f(_lineCache[o],     _lineCache[o + 1], _lineCache[o + 2]);
                Gl.glVertex3f(_lineCache[o + 3], _lineCache[o + 4], _lineCache[o + 5]);
            }
            Gl.glEnd();
        }


        // ── Mouse navigation ──────────────────────────────────────────────────
        // MIDDLE + SHIFT drag          → free orbit  (yaw = horizontal, pitch = vertical)
        // MIDDLE drag                  → pan  (camera target follows mouse)
        // Wheel                        → zoom
        private void View_MouseDown(object sender, MouseEventArgs e)
        {
            // Always focus the view on click so keyboard + wheel go here.
            try { if (!_view.Focused) _view.Focus(); } catch { }
            // Only the middle button starts navigation: with Shift it orbits, without Shift it
            // pans. Left and right clicks just clear both drag modes.
            bool shift = (ModifierKeys & Keys.Shift) != 0;

            _orbitDrag = false;
            _panDrag   = false;

            if (e.Button == MouseButtons.Right)
            {
                // Right button does not navigate.
                return;
            }
            else if (e.Button == MouseButtons.Middle && shift)
            {
                _dragging   = true; _dragButton = e.Button;
                _orbitDrag  = true;
                _lastMx     = e.X; _lastMy = e.Y;
                _view.Cursor = Cursors.SizeAll;
            }
            else if (e.Button == MouseButtons.Middle)
            {
                _dragging = true; _dragButton = e.Button;
                _panDrag  = true;
                _lastMx   = e.X; _lastMy = e.Y;
                _view.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Each move applies only the change since the last recorded position. Redraws are limited
        /// by TryBeginNavRender, and the camera fields keep every update even when a redraw is
        /// skipped.
        /// </summary>
        private void View_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_dragging) return;
            int dx = e.X - _lastMx, dy = e.Y - _lastMy;
            if (dx == 0 && dy == 0) return;
            _lastMx = e.X; _lastMy = e.Y;

            if (_orbitDrag)
            {
                _navActive = true;
                // At 0.28° per pixel, a 100-pixel horizontal drag turns the yaw by 28°.
                _yaw   += dx * OrbitDegPerPixel;
                _pitch += dy * OrbitDegPerPixel;
                if (_pitch >  89f) _pitch =  89f;
                if (_pitch < -89f) _pitch = -89f;
                if (TryBeginNavRender()) Render();
            }
            else if (_panDrag)
            {
                _navActive = true;
                int ch = Math.Max(2, _view.ClientSize.Height);
                // Pan speed grows with distance and shrinks with view height. For example,
                // distance 40 in a 450-pixel-high view moves 40 × 0.0018 × 2 = 0.144 units per
                // pixel.
                float speed = _distance * PanScale * (900f / ch);
                double yaw = _yaw * Math.PI / 180.0;
                double pitch = _pitch * Math.PI / 180.0;
                float cosP = (float)Math.Cos(pitch), sinP = (float)Math.Sin(pitch);
                float cosY = (float)Math.Cos(yaw),   sinY = (float)Math.Sin(yaw);
                // r is a horizontal vector perpendicular to the view direction and u is the
                // camera's up vector, both from the current yaw and pitch; the scaled drag is
                // applied to the target along them.
                float rx = -sinY,          ry = 0,     rz =  cosY;
                float ux = -sinP * cosY,   uy = cosP,  uz = -sinP * sinY;
                float mdx = -dx, mdy = -dy;
                _tx -= rx * (mdx * speed) + ux * (-mdy * speed);
                _ty -= ry * (mdx * speed) + uy * (-mdy * speed);
                _tz -= rz * (mdx * speed) + uz * (-mdy * speed);
                if (TryBeginNavRender()) Render();
            }
        }

        private void View_MouseUp(object sender, MouseEventArgs e)
        {
            // If a nav render was throttled during the drag, the last camera state would not be on
            // screen; this final Render draws it.
            bool wasDragging = _navActive;
            _dragging    = false;
            _orbitDrag   = false;
            _panDrag     = false;
            _navActive   = false;
            try { _view.Cursor = Cursors.Default; } catch { }
            if (wasDragging) Render();
        }

        /// <summary>
        /// Allows at most one nav render per 15 ms. A negative tick difference after TickCount
        /// wraps lets the render through instead of blocking it.
        /// </summary>
        private bool TryBeginNavRender()
        {
            int now = Environment.TickCount;
            if (_lastNavRenderTick != 0 && now - _lastNavRenderTick >= 0 && now - _lastNavRenderTick < NavRenderMinMs)
                return false;
            _lastNavRenderTick = now;
            return true;
        }

        /// <summary>
        /// Only reached when the message filter has not already consumed the wheel message.
        /// </summary>
        private void View_MouseWheel(object sender, MouseEventArgs e)
        {
            ApplyWheelZoom(e.Delta);
        }

        // ── Wheel: message filter ────────────────────────────────────────────
        // Captures WM_MOUSEWHEEL over this window before any other control handles it.
        private const int WM_MOUSEWHEEL_VAL = 0x020A;

        private WheelFilter _wheelFilter;
        private int _lastWheelTick;

        /// <summary>
        /// Checks the client area plus a strip of tool-window caption height directly above it, so
        /// wheeling over the title bar also zooms.
        /// </summary>
        public bool ContainsScreenPoint(Point screen)
        {
            if (!_alive || !IsHandleCreated) return false;
            try
            {
                Rectangle r = RectangleToScreen(ClientRectangle);
                if (r.Contains(screen)) return true;
                int cap = SystemInformation.ToolWindowCaptionHeight;
                Rectangle caption = new Rectangle(r.X, r.Y - cap, r.Width, cap);
                return caption.Contains(screen);
            }
            catch { return false; }
        }

        /// <summary>
        /// Wheel events closer than 16 ms apart are dropped. Each 120 units of delta is one step,
        /// clamped to 0.25–4 steps, and each step scales the distance by 0.88. For example, +120
        /// moves distance 40 to 35.2, and −240 divides it by 0.7744, giving about 51.65. The result
        /// is kept within 1–5000.
        /// </summary>
        public void ApplyWheelZoom(int delta)
        {
            if (!_alive || delta == 0) return;
            // Sequential wheel events from PreFilterMessage — do NOT tick-filter
            // heavily or fast zooming becomes sluggish. Keep a short guard only.
            int now = Environment.TickCount;
            if (now - _lastWheelTick >= 0 && now - _lastWheelTick < 16) return;
            _lastWheelTick = now;

            float steps = Math.Abs(delta) / 120f;
            if (steps < 0.25f) steps = 0.25f;
            if (steps > 4f) steps = 4f;
            float zoom = (float)Math.Pow(0.88, steps);
            _distance *= (delta > 0) ? zoom : (1f / zoom);
            if (_distance < 1f) _distance = 1f;
            if (_distance > 5000f) _distance = 5000f;
            Render();
        }

        /// <summary>
        /// Runs once, from Shown; the filter is application-wide, so Shutdown must remove it with
        /// TryRemoveWheelFilter.
        /// </summary>
        private void TryInstallWheelFilter()
        {
            if (!_alive || _wheelFilter != null) return;
            _wheelFilter = new WheelFilter(this);
            try { Application.AddMessageFilter(_wheelFilter); } catch { }
        }

        private void TryRemoveWheelFilter()
        {
            if (_wheelFilter == null) return;
            try { Application.RemoveMessageFilter(_wheelFilter); } catch { }
            _wheelFilter = null;
        }

        /// <summary>Intercepts WM_MOUSEWHEEL on the Application message loop.</summary>
        private sealed class WheelFilter : IMessageFilter
        {
            private readonly BeamLocationGlForm _form;

            public WheelFilter(BeamLocationGlForm form) { _form = form; }

            /// <summary>
            /// Looks only at wheel messages while the form is live and the cursor is over it. The
            /// signed delta is the high word of WParam. Returning true stops the message from
            /// reaching any control, including the designer form underneath.
            /// </summary>
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg != WM_MOUSEWHEEL_VAL) return false;
                BeamLocationGlForm f = _form;
                if (f == null || !f.IsLive) return false;
                try
                {
                    if (!f.ContainsScreenPoint(Control.MousePosition)) return false;
                    int delta = unchecked((short)((m.WParam.ToInt64() >> 16) & 0xFFFF));
                    f.ApplyWheelZoom(delta);
                    return true; // consumed — blocks further wheel handling
                }
                catch { return false; }
            }
        }

        // ── Win32 SwapBuffers on the view's device context ───────
        [DllImport("GDI32.dll")] private static extern bool SwapBuffers(uint hdc);

        /// <summary>
        /// Frees the GL context. The guard is disposed only when releaseNativeWindow is true;
        /// Shutdown passes false, so the guard stays attached until the window is destroyed.
        /// </summary>
        private void DisposeGl(bool releaseNativeWindow)
        {
            _glReady = false;
            try
            {
                if (_glContext != null) { _glContext.Dispose(); _glContext = null; }
            }
            catch { }
            if (!releaseNativeWindow) return;
            try { if (_guard != null) _guard.Dispose(); } catch { }
        }

        // OpenGL (Tao) draws directly in WM_PAINT. Windows must not erase the client
        // first or sizing shows through to the desktop. Also disable .NET's internal
        // double-buffer backbuffer so only the GL path paints the view.
        private static void TryMakeOpaqueGlSurface(Control c)
        {
            // SetStyle is protected on Control, so it is called through reflection; if that fails,
            // the control keeps its default styles.
            try
            {
                typeof(Control).InvokeMember("SetStyle", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, c,
                    new object[] { ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true });
                typeof(Control).InvokeMember("SetStyle", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, c,
                    new object[] { ControlStyles.OptimizedDoubleBuffer, false });
            }
            catch { }
        }

        /// <summary>
        /// Keeps WM_PAINT redirected to Render while GL is alive and suppresses
        /// background erase so WGL draws alone. Stops redrawing on
        /// WM_DESTROY / WM_NCDESTROY before the handle/device dies.
        /// </summary>
        private sealed class GlSurfaceGuard : NativeWindow, IDisposable
        {
            /// <summary>
            /// Windows message ids that WndProc handles.
            /// </summary>
            private const int WM_DESTROY = 0x02, WM_NCDESTROY = 0x82, WM_PAINT = 0x0F, WM_ERASEBKGND = 0x14;
            private readonly Control _host;
            private readonly Func<bool> _isAlive;
            private Action _redraw;
            private EventHandler _onCreated;
            private bool _disposed;

            /// <summary>
            /// Attaches to the host's window at once if its handle exists. Otherwise it waits for
            /// HandleCreated, and that handler does nothing once the guard is disposed.
            /// </summary>
            public GlSurfaceGuard(Control host, Action redraw, Func<bool> isAlive)
            {
                _host = host;
                _redraw = redraw;
                _isAlive = isAlive;
                _onCreated = (_, __) =>
                {
                    if (_disposed) return;
                    try { AssignHandle(host.Handle); } catch { }
                };
                if (host.IsHandleCreated) AssignHandle(host.Handle);
                else host.HandleCreated += _onCreated;
            }

            /// <summary>
            /// Destroy messages are checked first, so redraw stops before the device context goes
            /// away. After dispose or shutdown, every message goes to the default handling
            /// unchanged. While live, erase is reported as done without painting, and WM_PAINT runs
            /// the redraw before the normal paint handling.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_DESTROY || m.Msg == WM_NCDESTROY)
                {
                    _redraw = null;
                    try { base.WndProc(ref m); } catch { }
                    return;
                }
                if (_disposed || (_isAlive != null && !_isAlive()))
                {
                    try { base.WndProc(ref m); } catch { }
                    return;
                }
                if (m.Msg == WM_ERASEBKGND)
                {
                    m.Result = (IntPtr)1; // we redraw whole client every frame
                    return;
                }
                if (m.Msg == WM_PAINT && _redraw != null)
                {
                    try { _redraw(); } catch { }
                }
                try { base.WndProc(ref m); } catch { }
            }

            /// <summary>
            /// Marks the guard disposed and drops the redraw callback before detaching, so no
            /// message arriving during release can draw. It also unhooks the HandleCreated handler
            /// so a later handle is not adopted.
            /// </summary>
            public void Dispose()
            {
                _disposed = true;
                _redraw = null;
                try
                {
                    if (_host != null && _onCreated != null) _host.HandleCreated -= _onCreated;
                }
                catch { }
                try { ReleaseHandle(); } catch { }
            }
        }
    }
}
