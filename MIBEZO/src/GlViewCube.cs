/*
 * Draws a navigation cube over the OpenGL viewport and turns clicks on it into animated camera
 * moves. A click is resolved to a target yaw and pitch. The fitted end pose is computed on the
 * shared Camara state and then rolled back, and a WinForms timer blends from start to end over
 * about 380 ms. On each draw the cube is painted with GDI+ into a bitmap, uploaded into a reused
 * GL texture and drawn as a screen-space quad. All state is static, so one animation and one
 * texture exist at a time.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using MIBEZO.Classes.View3D;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// View3D view cube overlay and camera application.
    /// </summary>
    public static class GlViewCube
    {
        /// <summary>
        /// With TickMs steps the end pose is reached on the 24th tick, since 24 × 16 = 384 is the
        /// first multiple not below 380.
        /// </summary>
        private const int DurationMs = 380;
        private const int TickMs = 16;
        private static Timer _timer;
        private static int _elapsed;
        private static bool _running;
        /// <summary>
        /// Start (0) and end (1) yaw and pitch in degrees. Together with the float pairs below,
        /// they are captured by AnimateToAngles and read by every interpolated frame.
        /// </summary>
        private static double _y0, _p0, _y1, _p1;
        private static float _d0, _d1, _ortho0, _ortho1, _panX0, _panY0, _panZ0, _panX1, _panY1, _panZ1;

        /// <summary>
        /// GL texture name for the last cube image; 0 means none, and UploadAndBlit generates one
        /// on demand. _texW and _texH hold the size last allocated with glTexImage2D.
        /// </summary>
        private static int _texId;
        private static int _texW;
        private static int _texH;
        /// <summary>
        /// Weak, so this static class does not keep a closed form alive. InvalidateOverlay checks
        /// IsAlive and IsDisposed before using it.
        /// </summary>
        private static WeakReference _host;

        public static bool IsAnimating => _running;

        public static void AttachHost(RenderForm form)
        {
            // Re-attaching the same live form keeps the texture. Any other non-null form zeroes
            // the name and size without deleting, so the next upload generates a new texture. A
            // null form leaves the texture state alone and only clears the host.
            if (form != null && _host != null && _host.IsAlive && _host.Target == form)
            {
                // same host — keep GL texture
            }
            else if (form != null)
            {
                _texId = 0;
                _texW = 0;
                _texH = 0;
            }

            _host = form == null ? null : new WeakReference(form);
        }

        public static void InvalidateOverlay()
        {
            // Exceptions from repainting are swallowed, so an animation tick cannot throw out of
            // the timer handler.
            try
            {
                if (_host != null && _host.IsAlive && _host.Target is RenderForm f && !f.IsDisposed)
                    f.InvalidateCubeOverlay();
            }
            catch { }
        }

        /// <summary>
        /// Reads the eye offset, which is stored Y-up, as Z-up (x, -z, y). Pitch is the angle from
        /// the up axis, 0 above and 180 below. Yaw comes from atan2 and is shifted into [0, 360).
        /// </summary>
        public static void GetCamaraYawPitch(out double yawDeg, out double pitchDeg)
        {
            float dx = Camara.eyex, dy = Camara.eyey, dz = Camara.eyez;
            double ex = dx, ey = -dz, ez = dy;
            double hx = Math.Sqrt(ex * ex + ey * ey);
            double len = Math.Sqrt(ex * ex + ey * ey + ez * ez);
            // A zero-length offset would divide by zero; using 1 keeps pitch finite.
            if (len < 1e-8) len = 1.0;

            // Within about 5.7° of vertical (horizontal part at most a tenth of the length) atan2
            // is unstable, so the stored yaw is reused, corrected by one wrap step.
            if (hx <= 0.10f * len)
            {
                yawDeg = Camara.OrbitYawDeg;
                if (yawDeg < 0)
                    yawDeg += 360;
                if (yawDeg >= 360)
                    yawDeg -= 360;
            }
            else
            {
                // Example: ex = -10, ey = 0 gives atan2(10, 0) = 90°. It is stored so later
                // near-vertical reads keep it.
                yawDeg = Math.Atan2(-ex, -ey) * 180.0 / Math.PI;
                if (yawDeg < 0)
                    yawDeg += 360;
                Camara.OrbitYawDeg = yawDeg;
            }

            // Rounding can push the ratio just past ±1, where Acos returns NaN.
            double ct = ez / len;
            if (ct > 1) ct = 1;
            if (ct < -1) ct = -1;
            pitchDeg = Math.Acos(ct) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Inverse of GetCamaraYawPitch: writes an eye offset of length dist relative to the orbit
        /// center. Example: yaw 90, pitch 90, dist 10 gives h = 10, z ≈ 0 and eye ≈ (-10, 0, 0),
        /// which reads back as yaw 90, pitch 90.
        /// </summary>
        public static void SetCamaraYawPitch(double yawDeg, double pitchDeg, float dist)
        {
            if (!Camara.HasOrbitCenter)
                Camara.ComputeOrbitCenterFromModel();

            Camara.EyeIsRelativeToOrbit = true;

            if (dist < 5f) dist = 5f;

            yawDeg = View3DOrbitCamera.WrapDeg360(yawDeg);
            pitchDeg = View3DOrbitCamera.WrapDeg360(pitchDeg);

            // Pitch past 180 would carry the eye over the pole. Values in (180, 359) snap to the
            // nearer pole, e.g. 300 becomes 0 and 200 becomes 180; 359 or more becomes 0.
            if (pitchDeg > 180 && pitchDeg < 359)
            {
                if (pitchDeg > 270) pitchDeg = 0; else pitchDeg = 180;
            }

            if (pitchDeg >= 359) pitchDeg = 0;

            Camara.OrbitYawDeg = yawDeg;

            // Within 1° of either pole the eye sits exactly on the vertical axis, and yaw survives
            // only in OrbitYawDeg, matching the near-vertical branch of GetCamaraYawPitch.
            if (pitchDeg <= 1.0)
            {
                Camara.eyex = 0f;
                Camara.eyey = dist;
                Camara.eyez = 0f;
            }
            else if (Math.Abs(pitchDeg - 180) <= 1.0)
            {
                Camara.eyex = 0f;
                Camara.eyey = -dist;
                Camara.eyez = 0f;
            }
            else
            {
                const double rad = Math.PI / 180.0;
                double pr = pitchDeg * rad;
                double yr = yawDeg * rad;
                double h = Math.Sin(pr) * dist;
                double z = Math.Cos(pr) * dist;
                double ex = -Math.Sin(yr) * h;
                double ey = -Math.Cos(yr) * h;
                Camara.eyex = (float)ex;
                Camara.eyey = (float)z;
                Camara.eyez = (float)(-ey);
            }
        }

        /// <summary>
        /// Returns true when the click is consumed. The rebuild area is tested first. Otherwise the
        /// click is resolved against the current orientation, and on a hit the labels and draw
        /// plane are updated before the animation starts.
        /// </summary>
        public static bool TryHandleClick(int x, int y, int vw, int vh)
        {
            Rectangle sq = View3DViewCube.GetBounds(vw, vh);
            if (View3DViewCube.GetRebuildRect(sq).Contains(x, y))
            {
                View3DViewCube.RequestEmergencyModelRebuild();
                return true;
            }

            GetCamaraYawPitch(out double cy, out double cp);
            if (!View3DViewCube.TryResolveClick(x, y, vw, vh, cy, cp, out double yaw, out double pitch, out View3DViewCube.Face? face))
                return false;

            GlAxesAndGrid.SetCubeFaceAxisLabels(face);
            GlCubeFaceDrawPlane.NoteCubeFaceClicked(face);
            AnimateToAngles(yaw, pitch);
            GlSectionBox.SetShowRotateGrips(true);
            return true;
        }

        public static bool HitTest(int x, int y, int vw, int vh)
        {
            return View3DViewCube.GetBounds(vw, vh).Contains(x, y);
        }

        public static bool UpdateHover(int x, int y, int vw, int vh)
        {
            return View3DViewCube.UpdateHover(x, y, vw, vh);
        }

        /// <summary>
        /// Any running animation is stopped first, so its current frame becomes the new start. The
        /// end pose is found by actually fitting the camera; it is then recorded and the start eye,
        /// pan and ortho are restored.
        /// </summary>
        public static void AnimateToAngles(double yawDeg, double pitchDeg)
        {
            Cancel();

            GetCamaraYawPitch(out _y0, out _p0);
            if (!Camara.HasOrbitCenter || !Camara.EyeIsRelativeToOrbit)
                Camara.SwitchToLookAtMode();

            _d0 = Camara.EyeOffsetLength();
            // A degenerate distance is replaced by 20, not clamped to 5. The ortho fallback is
            // 0.36 of it, e.g. 7.2 for 20.
            if (_d0 < 5f) _d0 = 20f;
            _ortho0 = Camara.OrthographicHalfHeight > 0.001f ? Camara.OrthographicHalfHeight : Math.Max(0.001f, _d0 * 0.36f);
            _panX0 = Camara.PanOffsetX;
            _panY0 = Camara.PanOffsetY;
            _panZ0 = Camara.PanOffsetZ;

            _y1 = yawDeg;
            _p1 = pitchDeg;

            float ex0 = Camara.eyex, ey0 = Camara.eyey, ez0 = Camara.eyez;
            FitPreserveAngles(yawDeg, pitchDeg);
            _d1 = Camara.EyeOffsetLength();
            if (_d1 < 5f) _d1 = 20f;
            _ortho1 = Camara.OrthographicHalfHeight > 0.001f ? Camara.OrthographicHalfHeight : Math.Max(0.001f, _d1 * 0.36f);
            _panX1 = Camara.PanOffsetX;
            _panY1 = Camara.PanOffsetY;
            _panZ1 = Camara.PanOffsetZ;

            Camara.PanOffsetX = _panX0;
            Camara.PanOffsetY = _panY0;
            Camara.PanOffsetZ = _panZ0;
            Camara.OrthographicHalfHeight = _ortho0;
            Camara.eyex = ex0;
            Camara.eyey = ey0;
            Camara.eyez = ez0;

            // Restoring the start yaw and resyncing the orbit center undo what FitPreserveAngles
            // left on the camera.
            Camara.OrbitYawDeg = _y0;
            Camara.SyncOrbitCenterFromModelAndPan();
            Camara.EyeIsRelativeToOrbit = true;

            // When nothing would visibly move, the target is applied at once, with no timer and no
            // preview mode.
            if (NearlySamePose())
            {
                ApplyPose(_y1, _p1, _d1, _ortho1, _panX1, _panY1, _panZ1);
                InvalidateOverlay();
                return;
            }

            _elapsed = 0;
            _running = true;
            GlAnalysisDiagramOverlay.ClearHover();
            // Stays on until Cancel runs, at the end or on interruption.
            MainClass.InteractivePreview = true;

            // Created once and reused; Tick is subscribed only here, so never twice.
            if (_timer == null)
            {
                _timer = new Timer();
                _timer.Interval = TickMs;
                _timer.Tick += Timer_Tick;
            }

            // Applying u = 0 puts the camera into the interpolated setup before the first tick.
            ApplyInterpolatedFrame(0);
            _timer.Start();
            InvalidateOverlay();
        }

        /// <summary>
        /// The fit may change the eye distance. Applying the angles before the fit and again with
        /// the new distance keeps the requested direction.
        /// </summary>
        private static void FitPreserveAngles(double yaw, double pitch)
        {
            float dist = Camara.EyeOffsetLength();
            if (dist < 5f) dist = 20f;
            SetCamaraYawPitch(yaw, pitch, dist);
            Camara.FitViewToModel();
            dist = Camara.EyeOffsetLength();
            if (dist < 5f) dist = 20f;
            SetCamaraYawPitch(yaw, pitch, dist);
            Camara.EyeIsRelativeToOrbit = true;
        }

        /// <summary>
        /// Thresholds are under 0.75° per angle, under 0.5 for distance and ortho half-height, and
        /// under 0.02 per pan axis.
        /// </summary>
        private static bool NearlySamePose()
        {
            return AngleDelta(_y0, _y1) < 0.75 && AngleDelta(_p0, _p1) < 0.75 &&
                   Math.Abs(_d0 - _d1) < 0.5f && Math.Abs(_ortho0 - _ortho1) < 0.5f &&
                   Math.Abs(_panX0 - _panX1) < 0.02f && Math.Abs(_panY0 - _panY1) < 0.02f &&
                   Math.Abs(_panZ0 - _panZ1) < 0.02f;
        }

        /// <summary>
        /// Pan and ortho are set and the orbit center resynced before the eye is written, because
        /// the eye offset is relative to that center.
        /// </summary>
        private static void ApplyPose(double yaw, double pitch, float dist, float ortho, float panX, float panY, float panZ)
        {
            Camara.PanOffsetX = panX;
            Camara.PanOffsetY = panY;
            Camara.PanOffsetZ = panZ;
            Camara.OrthographicHalfHeight = Math.Max(0.001f, ortho);
            Camara.SyncOrbitCenterFromModelAndPan();
            SetCamaraYawPitch(yaw, pitch, dist);
            Camara.EyeIsRelativeToOrbit = true;
        }

        private static void ApplyInterpolatedFrame(double u)
        {
            // Smoothstep easing: u = 0.25 gives s = 0.15625 and u = 0.5 gives 0.5, so motion
            // starts and ends slowly. Yaw takes the shorter way round, while pitch is linear.
            double s = u * u * (3.0 - 2.0 * u);
            double y = LerpAngle(_y0, _y1, s);
            double p = _p0 + (_p1 - _p0) * s;
            float d = _d0 + (_d1 - _d0) * (float)s;
            float o = _ortho0 + (_ortho1 - _ortho0) * (float)s;
            float panX = _panX0 + (_panX1 - _panX0) * (float)s;
            float panY = _panY0 + (_panY1 - _panY0) * (float)s;
            float panZ = _panZ0 + (_panZ1 - _panZ0) * (float)s;
            ApplyPose(y, p, d, o, panX, panY, panZ);
        }

        private static void Timer_Tick(object sender, EventArgs e)
        {
            // Progress counts nominal ticks, not clock time, so a slow UI thread stretches the
            // animation rather than skipping frames.
            _elapsed += TickMs;
            double u = _elapsed / (double)DurationMs;
            // The last frame applies the exact target instead of the eased value.
            if (u >= 1.0)
            {
                ApplyPose(_y1, _p1, _d1, _ortho1, _panX1, _panY1, _panZ1);
                Cancel();
                InvalidateOverlay();
                return;
            }

            ApplyInterpolatedFrame(u);
            InvalidateOverlay();
        }

        /// <summary>
        /// InteractivePreview is cleared only if an animation was running, so calling this while
        /// idle leaves it unchanged.
        /// </summary>
        public static void Cancel()
        {
            bool wasRunning = _running;
            _running = false;
            if (_timer != null) _timer.Stop();
            if (wasRunning)
                MainClass.InteractivePreview = false;
        }

        private static double LerpAngle(double from, double to, double t)
        {
            double delta = ShortestAngleDelta(from, to);
            return View3DOrbitCamera.WrapDeg360(from + delta * t);
        }

        /// <summary>
        /// Example: from 350 to 10 gives 20 rather than -340.
        /// </summary>
        private static double ShortestAngleDelta(double from, double to)
        {
            double delta = to - from;
            while (delta > 180) delta -= 360;
            while (delta < -180) delta += 360;
            return delta;
        }

        /// <summary>
        /// Distance on the circle, at most 180: 350 and 10 give 340, then 20.
        /// </summary>
        private static double AngleDelta(double a, double b)
        {
            double d = Math.Abs(View3DOrbitCamera.WrapDeg360(a) - View3DOrbitCamera.WrapDeg360(b));
            if (d > 180)
                d = 360 - d;
            return d;
        }

        /// <summary>GDI-rendered cube overlay uploaded as a GL texture and drawn over the viewport.</summary>
        public static void DrawOverlay(int vw, int vh)
        {
            // Viewports under 40 pixels in either direction get no cube.
            if (vw < 40 || vh < 40) return;

            Rectangle bounds = View3DViewCube.GetBounds(vw, vh);
            GetCamaraYawPitch(out double yawDeg, out double pitchDeg);

            using (Bitmap bmp = new Bitmap(Math.Max(1, bounds.Width), Math.Max(1, bounds.Height), PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // The shift lets View3DViewCube.Draw work in viewport coordinates while
                    // painting into a bitmap only the size of the cube area.
                    g.TranslateTransform(-bounds.X, -bounds.Y);
                    View3DViewCube.Draw(g, vw, vh, yawDeg, pitchDeg);
                }

                UploadAndBlit(bmp, bounds.X, bounds.Y, vw, vh);
            }
        }

        private static void UploadAndBlit(Bitmap bmp, int x, int y, int vw, int vh)
        {
            BitmapData data = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format32bppArgb);

            try
            {
                // A new name has no storage yet, so the recorded size is reset to force
                // glTexImage2D.
                if (_texId == 0)
                {
                    Gl.glGenTextures(1, out _texId);
                    _texW = _texH = 0;
                }

                Gl.glBindTexture(Gl.GL_TEXTURE_2D, _texId);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP);

                // Storage is reallocated only when the bitmap size changes; otherwise
                // glTexSubImage2D overwrites the existing pixels.
                if (_texW != bmp.Width || _texH != bmp.Height)
                {
                    // Format32bppArgb lies in memory as blue, green, red, alpha, hence GL_BGRA as
                    // the source format.
                    Gl.glTexImage2D(
                        Gl.GL_TEXTURE_2D,
                        0,
                        Gl.GL_RGBA,
                        bmp.Width,
                        bmp.Height,
                        0,
                        Gl.GL_BGRA,
                        Gl.GL_UNSIGNED_BYTE,
                        data.Scan0);
                    _texW = bmp.Width;
                    _texH = bmp.Height;
                }
                else
                {
                    Gl.glTexSubImage2D(
                        Gl.GL_TEXTURE_2D,
                        0,
                        0,
                        0,
                        bmp.Width,
                        bmp.Height,
                        Gl.GL_BGRA,
                        Gl.GL_UNSIGNED_BYTE,
                        data.Scan0);
                }
            }
            finally
            {
                // Runs even if a GL call throws, before DrawOverlay disposes the bitmap.
                bmp.UnlockBits(data);
            }

            // Saves enable, texture, color and depth state so the changes below are undone by
            // glPopAttrib.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_TEXTURE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, _texId);
            Gl.glColor4f(1f, 1f, 1f, 1f);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            // Top and bottom are swapped so y grows downward as in GDI, and texture row 0, the
            // bitmap's first row, lands at the top.
            Gl.glOrtho(0, vw, vh, 0, -1, 1);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            float x0 = x, y0 = y, x1 = x + bmp.Width, y1 = y + bmp.Height;
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0, 0); Gl.glVertex2f(x0, y0);
            Gl.glTexCoord2f(1, 0); Gl.glVertex2f(x1, y0);
            Gl.glTexCoord2f(1, 1); Gl.glVertex2f(x1, y1);
            Gl.glTexCoord2f(0, 1); Gl.glVertex2f(x0, y1);
            Gl.glEnd();

            // Matrices are popped in reverse order, and modelview is left current.
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glPopAttrib();
        }

        public static void DisposeGl()
        {
            Cancel();
            if (_texId != 0)
            {
                // A failing delete is ignored; the name is zeroed either way.
                try { Gl.glDeleteTextures(1, ref _texId); }
                catch { }
                _texId = 0;
            }

            _texW = 0;
            _texH = 0;
        }
    }
}
