/*
 * Draws a wireframe preview of a pier's bar centrelines inside a double-buffered panel, which it
 * adds to the host control. SetData stores the pier and story and runs Rebuild. Rebuild collects
 * bar paths from SwRebar3D and grows one bounding box over the wall outlines and every bar point.
 * Paint then projects each point through the shared yaw, pitch and zoom and draws the box and the
 * polylines. Mouse drag and the wheel change only those view fields and repaint, while the bar
 * filters take effect at the next Rebuild.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MIBEZO.ShearWallDesigner
{
    /// <summary>
    /// Panel whose painting is done by the PaintFn delegate (double-buffered).
    /// </summary>
    public class SwCanvas : Panel
    {
        /// <summary>
        /// Called on every paint with the whole client rectangle rather than the clip area, so the
        /// delegate redraws everything; when it is null only the background is painted.
        /// </summary>
        public Action<Graphics, Rectangle> PaintFn;

        public SwCanvas()
        {
            // Double buffering avoids flicker while orbiting, and ResizeRedraw repaints the whole
            // client on resize, which is needed because the drawing scale depends on the client
            // size.
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = Color.White;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (PaintFn != null) PaintFn(e.Graphics, ClientRectangle);
        }
    }

    /// <summary>
    /// 3-D preview of a pier's reinforcement: the bar centrelines from SwRebar3D for one story
    /// (or all), with the concrete outline, drawn as a projected wireframe into a canvas placed
    /// in the host panel. Drag to orbit, wheel to zoom.
    /// </summary>
    public sealed class SwGlView : IDisposable
    {
        /// <summary>
        /// May be null; then the canvas is never shown, IsReady stays false and Rebuild does
        /// nothing.
        /// </summary>
        private readonly Control _host;
        private readonly SwCanvas _canvas;
        /// <summary>
        /// Filled only by Rebuild and cleared at its start; Paint only reads it.
        /// </summary>
        private readonly List<SwRebarPath> _paths = new List<SwRebarPath>();
        private SwPierRecord _pier;
        /// <summary>
        /// Story number to show; 0 shows every story that has provided steel.
        /// </summary>
        private int _story;
        /// <summary>
        /// Orbit angles in degrees and a zoom factor applied on top of the fit scale; ViewIso
        /// restores these starting values.
        /// </summary>
        private double _yaw = -35.0, _pitch = 25.0, _zoom = 1.0;
        /// <summary>
        /// Last mouse position during a drag; each move turns the view by the offset from this
        /// point and then replaces it.
        /// </summary>
        private Point _last;
        private bool _drag;
        private bool _disposed;
        // Extents of the drawn model, wall frame (x length, y thickness, z height), metres.
        private double _minX, _maxX, _minY, _maxY, _minZ, _maxZ;

        /// <summary>
        /// ShowTies and ShowHooks are read only in Rebuild, so changing them needs a Rebuild;
        /// ShowConcrete is read in Paint and needs only a repaint.
        /// </summary>
        public bool ShowTies = true;
        public bool ShowHooks = true;
        public bool ShowConcrete = true;

        public SwGlView(Control host)
        {
            _host = host;
            _canvas = new SwCanvas { Dock = DockStyle.Fill, BackColor = Color.FromArgb(32, 36, 44) };
            _canvas.PaintFn = Paint;
            // Any mouse button starts an orbit, because the button is not checked.
            _canvas.MouseDown += (s, e) => { _drag = true; _last = e.Location; };
            _canvas.MouseUp += (s, e) => _drag = false;
            _canvas.MouseMove += (s, e) =>
            {
                if (!_drag) return;
                // Half a degree per pixel, so a 100-pixel horizontal drag turns the yaw by 50
                // degrees. Yaw is unbounded, but pitch is held within ±89 so the view never passes
                // over the top or bottom.
                _yaw += (e.X - _last.X) * 0.5;
                _pitch = Math.Max(-89.0, Math.Min(89.0, _pitch + (e.Y - _last.Y) * 0.5));
                _last = e.Location;
                _canvas.Invalidate();
            };
            _canvas.MouseWheel += (s, e) => ZoomByWheel(e.Delta);
            if (_host != null) _host.Controls.Add(_canvas);
        }

        public bool IsReady { get { return !_disposed && _host != null && !_canvas.IsDisposed; } }

        /// <summary>
        /// Shows <paramref name="pier"/>; <paramref name="storyOne"/> is the story number, 0 for
        /// all stories.
        /// </summary>
        public void SetData(SwPierRecord pier, int storyOne)
        {
            _pier = pier;
            _story = storyOne;
            // Rebuild recomputes the extents before Fit resets the zoom to 1; the orbit angles are
            // kept.
            Rebuild();
            Fit();
        }

        /// <summary>Recomputes the bar paths with the current display switches.</summary>
        public void Rebuild()
        {
            if (!IsReady) return;
            _paths.Clear();
            // The extents start inverted so the first Grow call sets them; if nothing grows them,
            // the check after the loop puts in a unit box.
            _minX = _minY = _minZ = double.MaxValue;
            _maxX = _maxY = _maxZ = double.MinValue;
            if (_pier != null)
            {
                SwMaterial mat = _pier.Material();
                foreach (SwStoryRecord r in _pier.Stories)
                {
                    // Stories without provided reinforcement are skipped and add neither bars nor
                    // outline.
                    if (r == null || r.Provided == null) continue;
                    if (_story != 0 && r.Story != _story) continue;
                    // A story without its own geometry takes the pier's wall length and thickness,
                    // both in millimetres.
                    SwGeometry g = r.Geo ?? new SwGeometry { Lw = _pier.LwMm, T = _pier.TMm };
                    try
                    {
                        // ShowHooks is handed to the bar builder, while ties are filtered here
                        // afterwards by kind, hoops and cross ties alike.
                        foreach (SwRebarPath p in SwRebar3D.Story(g, mat, r.Provided, r.ZLo, r.ZHi, r.First, r.Top, r.Story, ShowHooks))
                        {
                            if (!ShowTies && (p.Kind == SwRebar3D.KindHoop || p.Kind == SwRebar3D.KindCross)) continue;
                            _paths.Add(p);
                        }
                    }
                    catch (ArgumentException) { }
                    // The outline is added even when building the bars threw an ArgumentException,
                    // so such a story still shows its concrete. For example, a 3000 mm by 200 mm
                    // wall spans x 0 to 3 and y −0.1 to 0.1.
                    double lw = g.Lw / 1000.0, t = g.T / 1000.0;
                    Grow(0, -t / 2, r.ZLo); Grow(lw, t / 2, r.ZHi);
                }
                // Bar points also widen the box, so bars reaching past the concrete stay in view.
                foreach (SwRebarPath p in _paths)
                    foreach (double[] q in p.Pts) Grow(q[0], q[1], q[2]);
            }
            // With nothing drawn, a unit box gives Paint a finite centre and span.
            if (_minX > _maxX) { _minX = _minY = _minZ = 0; _maxX = _maxY = _maxZ = 1; }
            _canvas.Invalidate();
        }

        private void Grow(double x, double y, double z)
        {
            _minX = Math.Min(_minX, x); _maxX = Math.Max(_maxX, x);
            _minY = Math.Min(_minY, y); _maxY = Math.Max(_maxY, y);
            _minZ = Math.Min(_minZ, z); _maxZ = Math.Max(_maxZ, z);
        }

        public void ZoomByWheel(int delta)
        {
            // Only the sign of delta counts. Each event multiplies or divides the zoom by 1.15,
            // and the result is held between 0.05 and 50.
            _zoom *= delta > 0 ? 1.15 : 1.0 / 1.15;
            _zoom = Math.Max(0.05, Math.Min(50.0, _zoom));
            _canvas.Invalidate();
        }

        /// <summary>
        /// Only the zoom is reset, because the view is always centred on the extents box and there
        /// is no pan.
        /// </summary>
        public void Fit() { _zoom = 1.0; _canvas.Invalidate(); }
        public void ViewIso() { _yaw = -35.0; _pitch = 25.0; Fit(); }
        public void ViewElevation() { _yaw = 0.0; _pitch = 0.0; Fit(); }
        /// <summary>
        /// A pitch of 89 stays inside the drag clamp and looks almost straight down.
        /// </summary>
        public void ViewPlan() { _yaw = 0.0; _pitch = 89.0; Fit(); }

        // Wall frame (x, y, z-up) to view coordinates: yaw about z, then pitch about the view x.
        private PointF Project(double x, double y, double z, double scale, double cx, double cy, double cz, Rectangle r)
        {
            // Rotates about the box centre and drops the depth w, giving an orthographic view.
            // With yaw and pitch 0, u is x and v is z, an elevation; at pitch 89, v is about −dy,
            // so the wall thickness runs up the screen, a plan.
            double a = _yaw * Math.PI / 180.0, b = _pitch * Math.PI / 180.0;
            double dx = x - cx, dy = y - cy, dz = z - cz;
            double u = dx * Math.Cos(a) - dy * Math.Sin(a);
            double w = dx * Math.Sin(a) + dy * Math.Cos(a);
            double v = dz * Math.Cos(b) - w * Math.Sin(b);
            // Screen y grows downward, so v is subtracted from the rectangle centre.
            return new PointF((float)(r.Left + r.Width / 2.0 + u * scale), (float)(r.Top + r.Height / 2.0 - v * scale));
        }

        private void Paint(Graphics g, Rectangle r)
        {
            if (_disposed || r.Width < 4 || r.Height < 4) return;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            double cx = (_minX + _maxX) / 2, cy = (_minY + _maxY) / 2, cz = (_minZ + _maxZ) / 2;
            // The largest extent sets the scale, so the model fits at zoom 1 whatever the orbit.
            // For example, a 6 m wall in a 400 × 300 canvas gets 0.85 · 300 / 6 = 42.5 pixels per
            // metre.
            double span = Math.Max(_maxX - _minX, Math.Max(_maxY - _minY, _maxZ - _minZ));
            if (span <= 0) span = 1;
            double scale = 0.85 * Math.Min(r.Width, r.Height) / span * _zoom;

            if (ShowConcrete && _pier != null)
            {
                // The concrete is drawn as the whole extents box, including bar overhang and all
                // shown stories, as 12 edges: each (i, j) pair gives one edge along x, one along y
                // and one along z.
                double[] xs = { _minX, _maxX }, ys = { _minY, _maxY }, zs = { _minZ, _maxZ };
                using (Pen p = new Pen(Color.FromArgb(140, 170, 170, 170), 1f))
                {
                    for (int i = 0; i < 2; i++)
                        for (int j = 0; j < 2; j++)
                        {
                            g.DrawLine(p, Project(xs[0], ys[i], zs[j], scale, cx, cy, cz, r), Project(xs[1], ys[i], zs[j], scale, cx, cy, cz, r));
                            g.DrawLine(p, Project(xs[i], ys[0], zs[j], scale, cx, cy, cz, r), Project(xs[i], ys[1], zs[j], scale, cx, cy, cz, r));
                            g.DrawLine(p, Project(xs[i], ys[j], zs[0], scale, cx, cy, cz, r), Project(xs[i], ys[j], zs[1], scale, cx, cy, cz, r));
                        }
                }
            }
            foreach (SwRebarPath path in _paths)
            {
                if (path.Pts.Count < 2) continue;
                // Colours by kind are boundary verticals, web verticals and horizontals; every
                // other kind, ties included, is light green.
                Color c = path.Kind == SwRebar3D.KindBndV ? Color.OrangeRed
                        : path.Kind == SwRebar3D.KindWebV ? Color.Gold
                        : path.Kind == SwRebar3D.KindHoriz ? Color.DeepSkyBlue
                        : Color.LightGreen;
                // The pen width is the bar diameter times the pixel scale, at least one pixel, so
                // bars thicken as you zoom in.
                using (Pen p = new Pen(c, Math.Max(1f, (float)(path.DiaM * scale))))
                {
                    PointF[] pts = new PointF[path.Pts.Count];
                    for (int i = 0; i < pts.Length; i++)
                        pts[i] = Project(path.Pts[i][0], path.Pts[i][1], path.Pts[i][2], scale, cx, cy, cz, r);
                    g.DrawLines(p, pts);
                }
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // Removes the canvas from a live host before disposing of it; a second call returns at
            // once.
            if (_host != null && !_host.IsDisposed) _host.Controls.Remove(_canvas);
            _canvas.Dispose();
        }
    }
}
