/*
 * Lets the user place a rectangular wall opening by clicking two corners on the same wall shell in
 * the 3D view. Mouse moves go to TryUpdateHover and clicks go to TryHandleLeftClick, and both turn
 * a pick into the wall's (u, v) parameters through TryHitWallUv. The static fields hold the hover
 * point and the pending first corner between calls. The second click hands both corners to
 * WallOpeningStore.TryAdd and then remeshes and redraws, while Draw shows the preview as a cross
 * or a rectangle. Escape or CancelDraw leave the mode by clearing DrawWallOpeningMode and the
 * shared drowclick flag.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Wall opening placement by two corner clicks on a wall.</summary>
    internal static class GlWallOpeningPlace
    {
        /// <summary>
        /// Hover point from the last successful TryUpdateHover, with u and v clamped to the range
        /// 0–1.
        /// </summary>
        private static bool _hasHover;
        private static int _hoverShell;
        private static double _hoverU;
        private static double _hoverV;
        /// <summary>
        /// First corner of the pending opening, kept until a successful add or CancelDraw.
        /// </summary>
        private static bool _hasCorner1;
        private static int _shell1;
        private static double _u1;
        private static double _v1;

        public static bool IsDrawMode => Myglobals.DrawWallOpeningMode > 0;

        public static bool HasHover => IsDrawMode && _hasHover && _hoverShell > 0;

        public static bool HasFirstCorner => _hasCorner1;

        /// <summary>
        /// Resets the global mode and click flag, drops the pending corner and hover, and restores
        /// the default cursor; a failure while reaching the main form is ignored.
        /// </summary>
        public static void CancelDraw()
        {
            Myglobals.DrawWallOpeningMode = 0;
            Myglobals.drowclick = 0;
            _hasCorner1 = false;
            ClearHover();
            try
            {
                MainForm main = MainForm.TryGetMainForm();
                if (main != null)
                    main.SetDocumentCursors(Cursors.Default);
            }
            catch { }
        }

        /// <summary>
        /// Returns false when not drawing, so the caller can handle Escape some other way.
        /// </summary>
        public static bool TryCancelDrawOnEscape()
        {
            if (!IsDrawMode) return false;
            CancelDraw();
            return true;
        }

        public static void ClearHoverPreview() { ClearHover(); }

        private static void ClearHover()
        {
            _hasHover = false;
            _hoverShell = 0;
        }

        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
            {
                ClearHover();
                return false;
            }

            int shell;
            double u;
            double v;
            if (!TryHitWallUv(mouseX, mouseY, viewW, viewH, out shell, out u, out v))
            {
                ClearHover();
                return false;
            }

            // Once a first corner exists, the preview follows only that wall; hovering over
            // another shell hides it.
            if (_hasCorner1 && shell != _shell1)
            {
                ClearHover();
                return false;
            }

            _hasHover = true;
            _hoverShell = shell;
            _hoverU = Clamp01(u);
            _hoverV = Clamp01(v);
            return true;
        }

        /// <summary>
        /// Returns true for every click while the mode is on, marking it handled, and false
        /// otherwise. A locked structure or existing analysis results cancel the mode. The first
        /// hit stores the corner and sets drowclick to 1. A second hit on another shell is ignored
        /// and the first corner is kept.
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

            int shell;
            double u;
            double v;
            if (!TryHitWallUv(mouseX, mouseY, viewW, viewH, out shell, out u, out v))
            {
                // A miss before any corner also clears the opening grip selection; a miss after a
                // first corner is ignored.
                if (!_hasCorner1)
                    GlWallOpeningGrip.ClearSelection();
                return true;
            }

            u = Clamp01(u);
            v = Clamp01(v);

            if (!_hasCorner1)
            {
                _hasCorner1 = true;
                _shell1 = shell;
                _u1 = u;
                _v1 = v;
                Myglobals.drowclick = 1;
                return true;
            }

            if (shell != _shell1) return true;

            string err;
            // On rejection the message is shown and the first corner stays, so the user can pick a
            // different second corner.
            if (!WallOpeningStore.TryAdd(_shell1, _u1, _v1, u, v, out err, null))
            {
                MessageBox.Show(err ?? "Invalid opening.", "AMS");
                return true;
            }

            // Pending state is cleared before remeshing, so even if the rebuild below throws, the
            // exception is swallowed and the tool is ready for a new opening.
            _hasCorner1 = false;
            Myglobals.drowclick = 0;
            ClearHover();
            try
            {
                WallOpeningAddForm.RemeshAllWalls();
                Myglobals.TheFileIsChanged = 1;
                MainForm main = MainForm.TryGetMainForm();
                if (main != null)
                {
                    main.MakeTempFiles(true);
                    new DROWcls().Render2d();
                    new DROWcls().Renderelev();
                    new DROWcls().Render3d();
                }
            }
            catch { }
            // The mode is set back to 1, which keeps the tool active for the next opening.
            Myglobals.DrawWallOpeningMode = 1;
            return true;
        }

        /// <summary>
        /// Draws in green at width 2.5 with depth testing on. It draws a rectangle when the hover
        /// is on the corner's wall, otherwise a cross at the hover, otherwise a cross at the stored
        /// corner.
        /// </summary>
        public static void Draw()
        {
            if (!IsDrawMode) return;
            if (!_hasHover && !_hasCorner1) return;

            bool attribPushed = false;
            try
            {
                Tao.OpenGl.Gl.glPushAttrib(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_ENABLE_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT | Tao.OpenGl.Gl.GL_LINE_BIT);
                attribPushed = true;
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_LIGHTING);
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
                Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
                Tao.OpenGl.Gl.glLineWidth(2.5f);
                Tao.OpenGl.Gl.glColor3f(0.10f, 0.85f, 0.25f);

                if (_hasCorner1 && _hasHover && _hoverShell == _shell1)
                    DrawRectGl(_shell1, _u1, _v1, _hoverU, _hoverV);
                else if (_hasHover)
                    DrawCrossGl(_hoverShell, _hoverU, _hoverV);
                else if (_hasCorner1)
                    DrawCrossGl(_shell1, _u1, _v1);
            }
            finally
            {
                if (attribPushed)
                {
                    try { Tao.OpenGl.Gl.glPopAttrib(); } catch { }
                }
            }
        }

        /// <summary>
        /// Sorts each axis so click order does not matter: corners (0.8, 0.2) and (0.3, 0.6) give u
        /// 0.3–0.8 and v 0.2–0.6, drawn as the bottom, right, top and left edges.
        /// </summary>
        private static void DrawRectGl(int shell, double u0, double v0, double u1, double v1)
        {
            double lu = Math.Min(u0, u1);
            double hu = Math.Max(u0, u1);
            double lv = Math.Min(v0, v1);
            double hv = Math.Max(v0, v1);
            EmitEdge(shell, lu, lv, hu, lv);
            EmitEdge(shell, hu, lv, hu, hv);
            EmitEdge(shell, hu, hv, lu, hv);
            EmitEdge(shell, lu, hv, lu, lv);
        }

        /// <summary>
        /// Arms reach 0.03 on either side in u and v and are clamped to the wall, so at u = 0.01
        /// the horizontal arm spans 0 to 0.04.
        /// </summary>
        private static void DrawCrossGl(int shell, double u, double v)
        {
            const double seg = 0.03;
            EmitEdge(shell, Clamp01(u - seg), v, Clamp01(u + seg), v);
            EmitEdge(shell, u, Clamp01(v - seg), u, Clamp01(v + seg));
        }

        /// <summary>
        /// Maps each (u, v) to model coordinates with CornerAms and then to OpenGL as (x, z, -y);
        /// each edge is its own GL_LINES batch.
        /// </summary>
        private static void EmitEdge(int shell, double u0, double v0, double u1, double v1)
        {
            double ax;
            double ay;
            double az;
            MIBEZO.Analysis.WallOpeningGeometry.CornerAms(shell, u0, v0, out ax, out ay, out az);
            double bx;
            double by;
            double bz;
            MIBEZO.Analysis.WallOpeningGeometry.CornerAms(shell, u1, v1, out bx, out by, out bz);
            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_LINES);
            Tao.OpenGl.Gl.glVertex3d(ax, az, -ay);
            Tao.OpenGl.Gl.glVertex3d(bx, bz, -by);
            Tao.OpenGl.Gl.glEnd();
        }

        /// <summary>
        /// Accepts only a picked shell of type 2 and projects the hit back into model axes as (GlX,
        /// -GlZ, GlY), the inverse of the (x, z, -y) drawing map, so GL (1, 3, -2) becomes model
        /// (1, 2, 3). Hits up to 0.05 outside 0–1 in u or v still count, so clicks at the rim work;
        /// callers then clamp them.
        /// </summary>
        private static bool TryHitWallUv(int mouseX, int mouseY, int viewW, int viewH,
            out int shell, out double u, out double v)
        {
            shell = 0;
            u = v = 0;
            GlPick.Hit hit;
            if (!GlPick.TryHit(mouseX, mouseY, viewW, viewH, out hit)) return false;
            if (hit.Kind != GlPick.Kind.Shell) return false;
            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(hit.Index) != 2) return false;

            double distance;
            if (!MIBEZO.Analysis.WallOpeningGeometry.TryProjectAmsToUv(hit.Index,
                    hit.GlX, -hit.GlZ, hit.GlY,
                    out u, out v, out distance))
                return false;

            if (u < -0.05 || u > 1.05 || v < -0.05 || v > 1.05) return false;
            shell = hit.Index;
            return true;
        }

        private static double Clamp01(double x)
        {
            if (x < 0) return 0;
            if (x > 1) return 1;
            return x;
        }
    }
}
