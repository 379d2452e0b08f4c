/*
 * Draws a dimension-style overlay for a frame segment being drawn flat in the 3D rendered view:
 * dashed guide lines, an arc from the +X direction to the segment, a screen-space angle label, and
 * a screen position for a length input box. IsActive gates both public entry points on draw-mode
 * flags, the active view, and a start height that matches the segment end height. DrawOverlay and
 * TryGetLengthInputLayout both read the current segment from GlFrameDraw and share
 * TryGetHorizontalAngleGeom, so the arc, the offset line and the input box stay aligned. The label
 * texture and its size persist in static fields between frames.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using Tao.OpenGl;

namespace MIBEZO
{
    internal static class GlFrameDrawAngleOverlay
    {
        /// <summary>
        /// Texture name for the angle label; 0 means none has been generated yet, so the first
        /// BlitAngleLabel call creates it and later calls reuse it.
        /// </summary>
        private static int _angleTexId;
        /// <summary>
        /// Pixel size of the storage last allocated for _angleTexId; BlitAngleLabel reallocates
        /// only when a new label bitmap differs from it.
        /// </summary>
        private static int _angleTexW;
        private static int _angleTexH;

        /// <summary>
        /// Checks cheap flags first, then the view session, the main form and the segment; any
        /// failure returns false, which turns off both the overlay and the input-box layout.
        /// </summary>
        public static bool IsActive()
        {
            if (!GlFrameDraw.IsDrawMode)
                return false;

            if (!IsOpenGlDocumentActive())
                return false;

            MainForm mf = MainForm.TryGetMainForm();
            if (mf == null || mf.IsDisposed || !mf.IsGlBeamFrameDrawActive())
                return false;

            if (Myglobals.drowclick != 1 || Myglobals.LineMove3dVisible != 1)
                return false;

            double x1, y1, z1, x2, y2, z2;
            if (!GlFrameDraw.TryGetDrawSegment(out x1, out y1, out z1, out x2, out y2, out z2))
                return false;

            // The segment counts as horizontal when the main form's start height and the segment's
            // end height differ by at most 0.02; for example, 1.00 and 1.015 pass, while 1.00 and
            // 1.03 do not.
            double fx, fy, fz;
            mf.GlFrameDrawGetStart(out fx, out fy, out fz);
            return IsHorizontalZ(fz, z2);
        }

        /// <summary>
        /// Prefers the session manager's active session and falls back to the last activated
        /// document view only when there is none; an exception while reading either counts as not
        /// active.
        /// </summary>
        private static bool IsOpenGlDocumentActive()
        {
            try
            {
                var as1 = MIBEZO.Classes.ViewHosting.ViewSessionManager.Shared.ActiveSession;
                if (as1 != null)
                    return as1.Kind == MIBEZO.Classes.ViewHosting.ViewKind.View3DRendered;

                var last = MIBEZO.Classes.ViewHosting.DocumentViewService.LastActivated;
                return last?.Session != null &&
                       last.Session.Kind == MIBEZO.Classes.ViewHosting.ViewKind.View3DRendered;
            }
            catch { return false; }
        }

        private static bool IsHorizontalZ(double z1, double z2)
        {
            const double eps = 0.02;
            return Math.Abs(z1 - z2) <= eps;
        }

        /// <summary>
        /// Views smaller than 2 pixels in either direction draw nothing.
        /// </summary>
        public static void DrawOverlay(int vw, int vh)
        {
            if (vw < 2 || vh < 2 || !IsActive())
                return;

            double x1, y1, z1, x2, y2, z2;
            if (!GlFrameDraw.TryGetDrawSegment(out x1, out y1, out z1, out x2, out y2, out z2))
                return;

            DrawHorizontalSegmentWorldOverlay(x1, y1, z1, x2, y2, z2, vw, vh);
        }

        /// <summary>
        /// Maps model coordinates, where the third value is height, into GL space as (x, height,
        /// -y), which is the same mapping GlFrameDrawPreview uses for its quads.
        /// </summary>
        private static void AmsVertex(double amsX, double amsY, double amsZ)
        {
            Gl.glVertex3f(
                (float)amsX,
                (float)amsZ,
                -(float)amsY);
        }

        private static void AmsSeg(
            double x1, double y1, double z1,
            double x2, double y2, double z2)
        {
            Gl.glBegin(Gl.GL_LINES);
            AmsVertex(x1, y1, z1);
            AmsVertex(x2, y2, z2);
            Gl.glEnd();
        }

        public static bool TryGetLengthInputLayout(int vw, int vh, int boxW, int boxH, out int left, out int top, out double length)
        {
            left = 0;
            top = 0;
            length = 0.0;
            if (!IsActive())
                return false;

            double x1, y1, z1, x2, y2, z2;
            if (!GlFrameDraw.TryGetDrawSegment(out x1, out y1, out z1, out x2, out y2, out z2))
                return false;

            return TryGetHorizontalSegmentLengthLayout(
                x1, y1, z1, x2, y2, z2, vw, vh, boxW, boxH,
                out left, out top, out length);
        }

        /// <summary>
        /// Draws in world space with the caller's matrices and switches to screen space only for
        /// the label; nothing is drawn when the segment's plan length is below 1e-6.
        /// </summary>
        public static void DrawHorizontalSegmentWorldOverlay(
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            int vw, int vh)
        {
            double length;
            double shownDeg;
            bool ccw;
            double ox1, oy1, ox2, oy2;
            if (!TryGetHorizontalAngleGeom(
                x1, y1, x2, y2,
                out length, out shownDeg, out ccw,
                out ox1, out oy1, out ox2, out oy2))
                return;

            // Every guide is drawn in one plane at the mean height of the endpoints, so a segment
            // whose ends differ slightly in height still gets a flat arc.
            double zAngle = (z1 + z2) * 0.5;

            // Attributes are pushed so the dashed gray style and the disabled depth test do not
            // leak into later scene drawing; with depth test and depth writes off, the guides show
            // through geometry.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            // Pattern 0x0F0F with factor 1 alternates four pixels on and four pixels off.
            Gl.glLineStipple(1, unchecked(0x0F0F));
            Gl.glLineWidth(1.2f);
            Gl.glColor4f(0.5f, 0.5f, 0.5f, 0.95f);

            // Extension lines run from each endpoint to its offset point, and the segment between
            // the two offset points is the dimension line for the length.
            AmsSeg(x1, y1, zAngle, ox1, oy1, zAngle);
            AmsSeg(x2, y2, zAngle, ox2, oy2, zAngle);
            // Connect the offset endpoints.
            AmsSeg(ox1, oy1, zAngle, ox2, oy2, zAngle);
            // Reference ray of the segment's length along +X from the start point; the arc below
            // begins at its tip.
            AmsSeg(x1, y1, zAngle, x1 + length, y1, zAngle);

            // About one step per 2 degrees, clamped to the range 16 to 96: 90 degrees gives 45
            // steps, 10 degrees gives 16, and 180 degrees gives 90.
            int steps = Math.Max(16, Math.Min(96, (int)(shownDeg / 2.0)));
            Gl.glBegin(Gl.GL_LINE_STRIP);
            for (int i = 0; i <= steps; i++)
            {
                // The arc is centred on the start point with a radius equal to the segment length.
                // It sweeps counterclockwise when ccw is true and clockwise otherwise, so it ends
                // on the segment's far endpoint. For example, a raw angle of 270 gives a sweep of
                // -90.
                double t = shownDeg * i / steps;
                double sweep = ccw ? t : -t;
                double angle = sweep * Math.PI / 180.0;
                double px = x1 + length * Math.Cos(angle);
                double py = y1 + length * Math.Sin(angle);
                AmsVertex(px, py, zAngle);
            }
            Gl.glEnd();

            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glPopAttrib();

            // The label is anchored at the projected start point in client pixels; if projection
            // fails, the lines stay but no label is drawn.
            float labelCx, labelCy;
            if (!GlPick.TryProjectDraderexToClient(x1, y1, z1, out labelCx, out labelCy))
                return;

            // Decimal places come from Myglobals.RoundingL, with 3 as the fallback if reading it
            // throws.
            int shownL = 3;
            try { shownL = Myglobals.RoundingL; } catch { }
            string txLabel = Math.Round(shownDeg, shownL).ToString() + " ْ";
            {
                // Places the label 32 pixels right of and 15 pixels above the projected start
                // point.
                const float glLblOffsetPx = 32f;
                BlitAngleLabel(txLabel, (int)labelCx + (int)glLblOffsetPx, (int)labelCy - 15, vw, vh);
            }
        }

        /// <summary>
        /// Centres a box of boxW by boxH pixels on the projected midpoint of the offset dimension
        /// line, then clamps it into the viewport; length returns the segment's plan length. For
        /// example, vw 800, boxW 100 and midpoint x 780 give left 730, which overflows and becomes
        /// 700. A box wider than the viewport gets left 0.
        /// </summary>
        public static bool TryGetHorizontalSegmentLengthLayout(
            double x1, double y1, double z1, double x2, double y2, double z2,
            int vw, int vh, int boxW, int boxH,
            out int left, out int top, out double length)
        {
            left = 0;
            top = 0;
            length = 0.0;

            double shownDeg;
            bool ccw;
            double ox1, oy1, ox2, oy2;
            if (!TryGetHorizontalAngleGeom(x1, y1, x2, y2, out length, out shownDeg, out ccw, out ox1, out oy1, out ox2, out oy2))
                return false;

            double zAngle = (z1 + z2) * 0.5;
            float cx1, cy1, cx2, cy2;
            if (!GlPick.TryProjectDraderexToClient(ox1, oy1, zAngle, out cx1, out cy1) ||
                !GlPick.TryProjectDraderexToClient(ox2, oy2, zAngle, out cx2, out cy2))
                return false;

            float mx = (cx1 + cx2) * 0.5f;
            float my = (cy1 + cy2) * 0.5f;
            left = Convert.ToInt32(mx - boxW / 2.0f);
            top = Convert.ToInt32(my - boxH / 2.0f);
            if (left < 0) left = 0;
            if (top < 0) top = 0;
            if (left + boxW > vw) left = Math.Max(0, vw - boxW);
            if (top + boxH > vh) top = Math.Max(0, vh - boxH);
            return true;
        }

        /// <summary>
        /// Works only in plan, so heights are ignored. For a segment shorter than 1e-6 it returns
        /// false and leaves every output at zero, with ccw true.
        /// </summary>
        private static bool TryGetHorizontalAngleGeom(
            double fx, double fy, double dx, double dy,
            out double len, out double shownDeg, out bool ccw,
            out double ox1, out double oy1, out double ox2, out double oy2)
        {
            ox1 = ox2 = oy1 = oy2 = shownDeg = len = 0.0;
            ccw = true;
            double ax = dx - fx;
            double ay = dy - fy;
            len = Math.Sqrt(ax * ax + ay * ay);
            if (len < 1e-6)
                return false;

            // The segment's angle from +X is normalized to [0, 360) and then folded into shownDeg
            // in [0, 180]. For example, direction (0, -1) gives 270, which is shown as 90 with ccw
            // false.
            double angle = Math.Atan2(ay, ax) * 180.0 / Math.PI;
            if (angle < 0) angle += 360.0;
            shownDeg = angle <= 180.0 ? angle : 360.0 - angle;
            ccw = angle <= 180.0;

            // Unit normal rotated 90 degrees counterclockwise from the segment direction, so the
            // offset points lie to the left when looking from start to end.
            double nx = -ay / len;
            double ny = ax / len;
            // The offset is 12% of the length, clamped to [0.12, 0.75]: length 2 gives 0.24,
            // length 0.5 gives 0.12, and length 10 gives 0.75.
            double o = len * 0.12;
            if (o < 0.12) o = 0.12;
            if (o > 0.75) o = 0.75;
            ox1 = fx + nx * o;
            oy1 = fy + ny * o;
            ox2 = dx + nx * o;
            oy2 = dy + ny * o;
            return true;
        }

        /// <summary>
        /// Renders the text to a bitmap with GDI+, uploads it into the shared texture, and draws it
        /// as a screen-space quad. The quad's top-left corner sits at (x, y) in client pixels, with
        /// y growing downward. A GDI+ failure returns before any GL call.
        /// </summary>
        private static void BlitAngleLabel(string text, int x, int y, int vw, int vh)
        {
            if (string.IsNullOrEmpty(text) || vw < 8 || vh < 8)
                return;

            // Fallback size only; it is replaced by the measured text size plus a 2-pixel margin,
            // with a minimum of 8 by 12.
            int w = 8;
            int h = 16;
            Bitmap bmp;
            try
            {
                using (Bitmap probe = new Bitmap(8, 8))
                using (Graphics g = Graphics.FromImage(probe))
                using (Font f = new Font("Tahoma", 11, FontStyle.Regular, GraphicsUnit.Pixel))
                {
                    SizeF sz = g.MeasureString(text, f);
                    w = Math.Max(8, (int)Math.Ceiling(sz.Width) + 2);
                    h = Math.Max(12, (int)Math.Ceiling(sz.Height) + 2);
                }

                // On little-endian machines, 32bpp ARGB pixels sit in memory as B, G, R, A bytes,
                // which matches the GL_BGRA_EXT upload format.
                bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bmp))
                using (Font f = new Font("Tahoma", 11, FontStyle.Regular, GraphicsUnit.Pixel))
                using (SolidBrush br = new SolidBrush(Color.Blue))
                {
                    g.Clear(Color.Transparent);
                    g.TextRenderingHint = TextRenderingHint.AntiAlias;
                    g.DrawString(text, f, br, 0, 0);
                }
            }
            catch
            {
                return;
            }

            BitmapData data = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format32bppArgb);
            try
            {
                if (_angleTexId == 0)
                    Gl.glGenTextures(1, out _angleTexId);

                Gl.glBindTexture(Gl.GL_TEXTURE_2D, _angleTexId);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_REPEAT);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_REPEAT);

                // If the size matches the last upload, the existing storage is updated in place; a
                // new size reallocates it, so a change in label width costs one reallocation.
                if (_angleTexW != bmp.Width || _angleTexH != bmp.Height)
                {
                    Gl.glTexImage2D(
                        Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA,
                        bmp.Width, bmp.Height, 0,
                        Gl.GL_BGRA_EXT, Gl.GL_UNSIGNED_BYTE,
                        data.Scan0);
                    _angleTexW = bmp.Width;
                    _angleTexH = bmp.Height;
                }
                else
                {
                    Gl.glTexSubImage2D(
                        Gl.GL_TEXTURE_2D, 0,
                        0, 0, bmp.Width, bmp.Height,
                        Gl.GL_BGRA_EXT, Gl.GL_UNSIGNED_BYTE,
                        data.Scan0);
                }
            }
            finally
            {
                bmp.UnlockBits(data);
                bmp.Dispose();
            }

            bool attribPushed = false;
            bool projPushed = false;
            bool modelPushed = false;
            double[] restorePjSnap = null;
            double[] restoreMvSnap = null;
            try
            {
                Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_TEXTURE_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                attribPushed = true;
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glEnable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, _angleTexId);
                Gl.glColor4f(1f, 1f, 1f, 1f);

                // A pixel-space orthographic projection with top 0 and bottom vh matches client
                // coordinates, so the bitmap's first row lands at y.
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                int[] pjDepth = new int[1];
                Gl.glGetIntegerv(Gl.GL_PROJECTION_STACK_DEPTH, pjDepth);
                // GL guarantees a projection stack depth of only 2, so when the stack is already
                // that deep, the current matrix is copied out and reloaded in the finally block
                // instead of being pushed.
                if (pjDepth[0] < 2)
                {
                    Gl.glPushMatrix();
                    projPushed = true;
                }
                else
                {
                    restorePjSnap = new double[16];
                    Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, restorePjSnap);
                }
                Gl.glLoadIdentity();
                Gl.glOrtho(0, vw, vh, 0, -1, 1);

                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                int[] mvDepth = new int[1];
                Gl.glGetIntegerv(Gl.GL_MODELVIEW_STACK_DEPTH, mvDepth);
                // The same scheme applies to the modelview stack, whose guaranteed depth is 32.
                if (mvDepth[0] < 32)
                {
                    Gl.glPushMatrix();
                    modelPushed = true;
                }
                else
                {
                    restoreMvSnap = new double[16];
                    Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, restoreMvSnap);
                }
                Gl.glLoadIdentity();

                float qx = x, qy = y, qw = x + w, qh = y + h;

                Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0f, 0f); Gl.glVertex2f(qx, qy);
                Gl.glTexCoord2f(1f, 0f); Gl.glVertex2f(qw, qy);
                Gl.glTexCoord2f(1f, 1f); Gl.glVertex2f(qw, qh);
                Gl.glTexCoord2f(0f, 1f); Gl.glVertex2f(qx, qh);
                Gl.glEnd();
            }
            finally
            {
                // Restores the modelview matrix first and then the projection matrix, ending in
                // modelview mode either way.
                if (modelPushed)
                {
                    Gl.glMatrixMode(Gl.GL_MODELVIEW);
                    Gl.glPopMatrix();
                }
                else if (restoreMvSnap != null)
                {
                    Gl.glMatrixMode(Gl.GL_MODELVIEW);
                    Gl.glLoadMatrixd(restoreMvSnap);
                }

                if (projPushed)
                {
                    Gl.glMatrixMode(Gl.GL_PROJECTION);
                    Gl.glPopMatrix();
                    Gl.glMatrixMode(Gl.GL_MODELVIEW);
                }
                else if (restorePjSnap != null)
                {
                    Gl.glMatrixMode(Gl.GL_PROJECTION);
                    Gl.glLoadMatrixd(restorePjSnap);
                    Gl.glMatrixMode(Gl.GL_MODELVIEW);
                }
                // These resets run both before and after glPopAttrib, so after the call texturing
                // is off, no texture is bound, and depth testing and depth writes are on,
                // regardless of the earlier state.
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                if (attribPushed)
                    Gl.glPopAttrib();
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }
    }
}
