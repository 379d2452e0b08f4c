/*
 * Lets the user draw a polygonal slab opening by clicking corners on a slab, in either the OpenGL
 * view or the 2D plan view, and commits it to SlabOpeningStore once the outline is closed. Each
 * click or hover is first mapped to the slab's UV parameter square, and corners are kept there,
 * not in model coordinates. The in-progress corners, the shell they belong to and the hover point
 * live in static fields shared by both views, so either view can continue a polygon the other
 * started. The draw routines read that state and map UV back to model coordinates with
 * SlabOpeningGeometry.CornerAms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO;
using MIBEZO.Analysis;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    internal static class GlSlabOpeningPlace
    {
        /// <summary>
        /// A click within this UV distance of the first corner closes the polygon once it has at
        /// least three corners. For example, a first corner at (0.2, 0.2) and a click at (0.215,
        /// 0.22) gives 0.015² + 0.02² = 0.000625 = 0.025², which counts as a close because the test
        /// uses &lt;=.
        /// </summary>
        private const double CloseUvTol = 0.025;

        /// <summary>
        /// The U and V values of the placed corners, as parallel lists that always grow and clear
        /// together.
        /// </summary>
        private static readonly List<double> _us = new List<double>();
        private static readonly List<double> _vs = new List<double>();
        private static bool _hasHover;
        private static int _hoverShell;
        private static double _hoverU;
        private static double _hoverV;
        /// <summary>
        /// Shell that owns the in-progress polygon, set by the first corner; it is reset to 0 when
        /// the points are cleared.
        /// </summary>
        private static int _shell;

        public static bool IsDrawMode { get { return Myglobals.DrawSlabOpeningMode > 0; } }
        public static bool HasHover { get { return IsDrawMode && _hasHover && _hoverShell > 0; } }
        public static bool HasFirstCorner { get { return _us.Count > 0; } }
        public static bool HasInProgressPoints { get { return _us.Count > 0; } }

        /// <summary>
        /// Leaves draw mode entirely and drops corners and hover. The cursor reset and the toolbar
        /// sync each sit in their own try, so a failure in one does not skip the other.
        /// </summary>
        public static void CancelDraw()
        {
            Myglobals.DrawSlabOpeningMode = 0;
            Myglobals.drowclick = 0;
            ClearPoints();
            ClearHover();
            try
            {
                MainForm m = MainForm.TryGetMainForm();
                if (m != null) m.SetDocumentCursors(Cursors.Default);
            }
            catch { }
            try
            {
                MainForm m = MainForm.TryGetMainForm();
                if (m != null) m.SyncSlabOpeningToolbarCheck();
            }
            catch { }
        }

        /// <summary>
        /// Escape works in two stages: with corners placed it only discards them and stays in draw
        /// mode; a second Escape with no corners leaves the mode. It returns false only when not
        /// drawing, so the caller can handle Escape in some other way.
        /// </summary>
        public static bool TryCancelDrawOnEscape()
        {
            if (!IsDrawMode) return false;
            if (_us.Count > 0)
            {
                ClearPoints();
                Myglobals.drowclick = 0;
                return true;
            }
            CancelDraw();
            return true;
        }

        public static void ClearHoverPreview() { ClearHover(); }

        private static void ClearHover()
        {
            _hasHover = false;
            _hoverShell = 0;
        }

        private static void ClearPoints()
        {
            _us.Clear();
            _vs.Clear();
            _shell = 0;
        }

        /// <summary>
        /// Refreshes the hover point from a 3D mouse position. Once a polygon is started, hovering
        /// over any other shell clears the hover, so the preview never joins corners from two
        /// shells.
        /// </summary>
        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
            {
                ClearHover();
                return false;
            }
            int sh;
            double u, v;
            if (!TryHitSlabUv(mouseX, mouseY, viewW, viewH, out sh, out u, out v))
            {
                ClearHover();
                return false;
            }
            if (_us.Count > 0 && sh != _shell)
            {
                ClearHover();
                return false;
            }
            _hasHover = true;
            _hoverShell = sh;
            _hoverU = Clamp01(u);
            _hoverV = Clamp01(v);
            return true;
        }

        /// <summary>
        /// Handles a click in the 3D view. It returns true whenever draw mode is active, which
        /// means the click is consumed even when it is ignored.
        /// </summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode) return false;
            if (Myglobals.IfAnalysis != 0 || Myglobals.StructureIsBlocked != 0)
            {
                MessageBox.Show("Unlock / clear analysis results before editing openings.", "AMS");
                CancelDraw();
                return true;
            }

            int sh;
            double u, v;
            if (!TryHitSlabUv(mouseX, mouseY, viewW, viewH, out sh, out u, out v))
            {
                // A click that misses every slab before any corner exists clears the grip
                // selection; once a polygon is started, a miss is ignored.
                if (_us.Count == 0) GlSlabOpeningGrip.ClearSelection();
                return true;
            }
            // Hits are accepted up to 0.05 outside the unit square and then clamped, so a click
            // just past an edge snaps onto it; for example, u = 1.03 becomes 1.
            u = Clamp01(u);
            v = Clamp01(v);

            if (_us.Count == 0)
            {
                _shell = sh;
                _us.Add(u);
                _vs.Add(v);
                Myglobals.drowclick = 1;
                return true;
            }

            // Corners on a different shell from the first corner are ignored silently.
            if (sh != _shell)
                return true;

            if (_us.Count >= 3 && UvNear(u, v, _us[0], _vs[0], CloseUvTol))
            {
                CommitPolygon();
                return true;
            }

            // A click within 0.001 UV of any existing corner adds nothing, which keeps repeated
            // clicks from creating zero-length edges.
            for (int i = 0; i < _us.Count; i++)
            {
                if (UvNear(u, v, _us[i], _vs[i], 0.001))
                    return true;
            }
            _us.Add(u);
            _vs.Add(v);
            Myglobals.drowclick = 1;
            return true;
        }

        /// <summary>
        /// On rejection the message is shown and the corners are kept, so the user can keep editing
        /// the outline. On success the corners are cleared, all slabs are remeshed, the file is
        /// marked changed and the 2D, elevation and 3D views are re-rendered.
        /// </summary>
        private static void CommitPolygon()
        {
            string err;
            if (!SlabOpeningStore.TryAddPolygon(_shell, _us, _vs, out err, null))
            {
                MessageBox.Show(err ?? "Invalid opening.", "AMS");
                return;
            }
            ClearPoints();
            Myglobals.drowclick = 0;
            ClearHover();
            try
            {
                SlabOpeningAddForm.RemeshAllSlabs();
                Myglobals.TheFileIsChanged = 1;
                MainForm m = MainForm.TryGetMainForm();
                if (m != null)
                {
                    m.MakeTempFiles(true);
                    new DROWcls().Render2d();
                    new DROWcls().Renderelev();
                    new DROWcls().Render3d();
                }
            }
            catch { }
            // The draw mode is set back to 1 after a commit, so the tool stays active for the next
            // opening.
            Myglobals.DrawSlabOpeningMode = 1;
        }

        public static void Draw()
        {
            if (!IsDrawMode) return;
            if (!_hasHover && _us.Count == 0) return;

            // glPopAttrib is called only if glPushAttrib succeeded, so the saved GL state stays
            // balanced even when drawing throws.
            bool pushed = false;
            try
            {
                Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_LINE_BIT | Gl.GL_POINT_BIT);
                pushed = true;
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glLineWidth(2.5f);
                Gl.glColor3f(0.15f, 0.55f, 0.95f);

                // With corners placed, the preview uses the polygon's shell; otherwise it uses the
                // shell under the cursor.
                int draw = (_us.Count > 0) ? _shell : _hoverShell;
                if (_us.Count >= 1)
                {
                    // The placed corners are drawn as a line strip. The hover point is added as a
                    // trailing segment that follows the cursor, and when the hover is close enough
                    // to close, the first corner is repeated so the preview shows the closed
                    // outline.
                    Gl.glBegin(Gl.GL_LINE_STRIP);
                    for (int i = 0; i < _us.Count; i++)
                        EmitVertex(draw, _us[i], _vs[i]);
                    if (_hasHover && _hoverShell == draw)
                        EmitVertex(draw, _hoverU, _hoverV);
                    if (_us.Count >= 3 && _hasHover && _hoverShell == draw && UvNear(_hoverU, _hoverV, _us[0], _vs[0], CloseUvTol))
                        EmitVertex(draw, _us[0], _vs[0]);
                    Gl.glEnd();

                    Gl.glPointSize(7f);
                    Gl.glBegin(Gl.GL_POINTS);
                    for (int i = 0; i < _us.Count; i++)
                        EmitVertex(draw, _us[i], _vs[i]);
                    Gl.glEnd();
                }
                else if (_hasHover)
                {
                    DrawCrossGl(_hoverShell, _hoverU, _hoverV);
                }
            }
            finally
            {
                if (pushed)
                {
                    try { Gl.glPopAttrib(); } catch { }
                }
            }
        }

        /// <summary>
        /// Draws a cross with arms of 0.03 in UV on each side of the point, clamped so the arms
        /// stay inside the slab.
        /// </summary>
        private static void DrawCrossGl(int shell, double u, double v)
        {
            EmitEdge(shell, Clamp01(u - 0.03), v, Clamp01(u + 0.03), v);
            EmitEdge(shell, u, Clamp01(v - 0.03), u, Clamp01(v + 0.03));
        }

        /// <summary>
        /// Model (x, y, z) is sent to GL as (x, z, -y), with model Z as GL up and model Y along
        /// negative GL Z. TryHitSlabUv applies the inverse of this mapping.
        /// </summary>
        private static void EmitEdge(int shell, double u0, double v0, double u1, double v1)
        {
            double x0, y0, z0, x1, y1, z1;
            SlabOpeningGeometry.CornerAms(shell, u0, v0, out x0, out y0, out z0);
            SlabOpeningGeometry.CornerAms(shell, u1, v1, out x1, out y1, out z1);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex3d(x0, z0, -y0);
            Gl.glVertex3d(x1, z1, -y1);
            Gl.glEnd();
        }

        private static void EmitVertex(int shell, double u, double v)
        {
            double x, y, z;
            SlabOpeningGeometry.CornerAms(shell, u, v, out x, out y, out z);
            Gl.glVertex3d(x, z, -y);
        }

        /// <summary>
        /// Plan-view counterpart of TryHandleLeftClick, with the same corner rules; only the hit
        /// test differs, taking world X/Y and the story elevation.
        /// </summary>
        public static bool TryHandlePlanClick(double worldX, double worldY, double storyZ)
        {
            if (!IsDrawMode) return false;
            if (Myglobals.IfAnalysis != 0 || Myglobals.StructureIsBlocked != 0)
            {
                MessageBox.Show("Unlock / clear analysis results before editing openings.", "AMS");
                CancelDraw();
                return true;
            }

            int sh;
            double u, v;
            if (!TryHitSlabUvPlan(worldX, worldY, storyZ, out sh, out u, out v))
            {
                if (_us.Count == 0) GlSlabOpeningGrip.ClearSelection();
                return true;
            }
            u = Clamp01(u);
            v = Clamp01(v);

            if (_us.Count == 0)
            {
                _shell = sh;
                _us.Add(u);
                _vs.Add(v);
                Myglobals.drowclick = 1;
                return true;
            }

            if (sh != _shell) return true;

            if (_us.Count >= 3 && UvNear(u, v, _us[0], _vs[0], CloseUvTol))
            {
                CommitPolygon();
                return true;
            }

            for (int i = 0; i < _us.Count; i++)
            {
                if (UvNear(u, v, _us[i], _vs[i], 0.001))
                    return true;
            }
            _us.Add(u);
            _vs.Add(v);
            Myglobals.drowclick = 1;
            return true;
        }

        public static bool TryUpdatePlanHover(double worldX, double worldY, double storyZ)
        {
            if (!IsDrawMode)
            {
                ClearHover();
                return false;
            }
            int sh;
            double u, v;
            if (!TryHitSlabUvPlan(worldX, worldY, storyZ, out sh, out u, out v))
            {
                ClearHover();
                return false;
            }
            if (_us.Count > 0 && sh != _shell)
            {
                ClearHover();
                return false;
            }
            _hasHover = true;
            _hoverShell = sh;
            _hoverU = Clamp01(u);
            _hoverV = Clamp01(v);
            return true;
        }

        /// <summary>
        /// Paints the plan preview with GDI+. Model x and y map to pixels as startX2d + x·Zoom2d
        /// and startY2d − y·Zoom2d, with y flipped because screen Y grows downward; for example,
        /// startX2d = 100, Zoom2d = 20 and x = 3 give pixel 160.
        /// </summary>
        public static void DrawPlanOverlay(Graphics g)
        {
            if (!IsDrawMode || g == null) return;
            if (!_hasHover && _us.Count == 0) return;
            int sh = (_us.Count > 0) ? _shell : _hoverShell;
            // sh below 1 means there is no shell to draw on, since shell indices start at 1.
            if (sh < 1) return;
            using (Pen pen = new Pen(Color.FromArgb(220, 40, 140, 240), 2f))
            using (Pen closePen = new Pen(Color.FromArgb(240, 20, 180, 80), 2.5f))
            using (SolidBrush vtx = new SolidBrush(Color.FromArgb(200, 40, 140, 240)))
            {
                List<Point> pts = new List<Point>();
                for (int i = 0; i < _us.Count; i++)
                {
                    double x, y, z;
                    SlabOpeningGeometry.CornerAms(sh, _us[i], _vs[i], out x, out y, out z);
                    pts.Add(new Point(Myglobals.startX2d + Convert.ToInt32(x * Myglobals.Zoom2d),
                        Myglobals.startY2d - Convert.ToInt32(y * Myglobals.Zoom2d)));
                }
                if (_hasHover && _hoverShell == sh)
                {
                    double x, y, z;
                    SlabOpeningGeometry.CornerAms(sh, _hoverU, _hoverV, out x, out y, out z);
                    pts.Add(new Point(Myglobals.startX2d + Convert.ToInt32(x * Myglobals.Zoom2d),
                        Myglobals.startY2d - Convert.ToInt32(y * Myglobals.Zoom2d)));
                }
                if (pts.Count >= 2)
                {
                    // When the cursor is within the close tolerance of the first corner, the whole
                    // outline switches to the green pen and a closing segment back to the first
                    // point is added.
                    bool closing = _us.Count >= 3 && _hasHover && _hoverShell == sh
                        && UvNear(_hoverU, _hoverV, _us[0], _vs[0], CloseUvTol);
                    g.DrawLines(closing ? closePen : pen, pts.ToArray());
                    if (closing && pts.Count >= 2)
                        g.DrawLine(closePen, pts[pts.Count - 1], pts[0]);
                }
                for (int i = 0; i < _us.Count; i++)
                {
                    double x, y, z;
                    SlabOpeningGeometry.CornerAms(sh, _us[i], _vs[i], out x, out y, out z);
                    int px = Myglobals.startX2d + Convert.ToInt32(x * Myglobals.Zoom2d);
                    int py = Myglobals.startY2d - Convert.ToInt32(y * Myglobals.Zoom2d);
                    g.FillEllipse(vtx, px - 4, py - 4, 8, 8);
                }
                // Before any corner is placed, a 16-pixel cross marks the hover point.
                if (_us.Count == 0 && _hasHover)
                {
                    double x, y, z;
                    SlabOpeningGeometry.CornerAms(sh, _hoverU, _hoverV, out x, out y, out z);
                    int px = Myglobals.startX2d + Convert.ToInt32(x * Myglobals.Zoom2d);
                    int py = Myglobals.startY2d - Convert.ToInt32(y * Myglobals.Zoom2d);
                    g.DrawLine(pen, px - 8, py, px + 8, py);
                    g.DrawLine(pen, px, py - 8, px, py + 8);
                }
            }
        }

        /// <summary>
        /// Picks the slab that a plan point lies on by scanning every shell with type code 1 and
        /// visibility code 0 that is active in plan view. If that activity check throws, the shell
        /// is still considered.
        /// </summary>
        private static bool TryHitSlabUvPlan(double worldX, double worldY, double storyZ,
            out int shell, out double u, out double v)
        {
            shell = 0;
            u = v = 0;
            int n = StructuralModelAnalysisBridge.GetShellCount();
            double bestZ = 0.15;
            bool any = false;
            double bu = 0, bv = 0;
            int bsh = 0;
            for (int s = 1; s <= n; s++)
            {
                if (StructuralModelAnalysisBridge.GetShellType(s) != 1) continue;
                if (StructuralModelAnalysisBridge.GetShellVisible(s) != 0) continue;
                try
                {
                    if (!StructuralModelAnalysisBridge.IsShellFloorOrFootingActiveInPlanView(s, 0.001))
                        continue;
                }
                catch { }
                double su, sv, sd;
                if (!SlabOpeningGeometry.TryProjectAmsToUv(s, worldX, worldY, storyZ, out su, out sv, out sd))
                    continue;
                // Candidates more than 0.05 outside the UV square are rejected.
                if (su < -0.05 || su > 1.05 || sv < -0.05 || sv > 1.05) continue;
                // The score is the projection distance sd, plus 0.05 if the point falls in the
                // margin outside the square. For example, shell A with sd = 0.10 inside beats
                // shell B with sd = 0.07 at u = 1.02, which scores 0.12.
                double score = sd + (su < 0 || su > 1 || sv < 0 || sv > 1 ? 0.05 : 0);
                // The first candidate is taken whatever its score, so the initial 0.15 in bestZ
                // never excludes anything; each later candidate must score strictly lower to
                // replace it.
                if (!any || score < bestZ)
                {
                    any = true;
                    bestZ = score;
                    bsh = s;
                    bu = su;
                    bv = sv;
                }
            }
            if (!any) return false;
            shell = bsh;
            u = bu;
            v = bv;
            return true;
        }

        /// <summary>
        /// Uses the GL pick: only a hit on a shell with type code 1 counts. The GL hit point is
        /// converted back to model coordinates before projecting it onto the shell's UV.
        /// </summary>
        private static bool TryHitSlabUv(int mouseX, int mouseY, int viewW, int viewH,
            out int shell, out double u, out double v)
        {
            shell = 0;
            u = v = 0;
            GlPick.Hit hit;
            if (!GlPick.TryHit(mouseX, mouseY, viewW, viewH, out hit)) return false;
            if (hit.Kind != GlPick.Kind.Shell) return false;
            if (StructuralModelAnalysisBridge.GetShellType(hit.Index) != 1) return false;

            double gx = hit.GlX;
            double amsY = -hit.GlZ;
            double amsZ = hit.GlY;
            double hd;
            if (!SlabOpeningGeometry.TryProjectAmsToUv(hit.Index, gx, amsY, amsZ, out u, out v, out hd))
                return false;
            if (u < -0.05 || u > 1.05 || v < -0.05 || v > 1.05) return false;
            shell = hit.Index;
            return true;
        }

        /// <summary>
        /// Compares squared distances, which avoids a square root; the boundary is inclusive.
        /// </summary>
        private static bool UvNear(double u0, double v0, double u1, double v1, double tol)
        {
            double du = u0 - u1;
            double dv = v0 - v1;
            return du * du + dv * dv <= tol * tol;
        }

        private static double Clamp01(double x)
        {
            if (x < 0) return 0;
            if (x > 1) return 1;
            return x;
        }
    }
}
