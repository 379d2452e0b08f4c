/*
 * Manages one shared RenderForm preview window that runs either visible beside an owner form or as
 * a hidden, fully transparent, off-screen engine. ShowOrFocus creates the visible window or
 * reveals an existing hidden one, while EnsureEngine creates only the hidden one.
 * TryComposeUnderlay first closes any hidden engine, then, while a visible window exists, captures
 * a frame into a cached bitmap at most once per 48 ms and draws it scaled into the caller's
 * Graphics. All state is static and shared, and the FormClosed handler clears the instance and
 * bitmap when the window closes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MIBEZO
{
    public static class View3DGlPreview
    {
        /// <summary>
        /// Holds the single window; Current treats a disposed instance as absent.
        /// </summary>
        private static RenderForm _instance;
        /// <summary>
        /// True while the window exists only as the hidden engine, so IsOpen is false even though
        /// HasEngine is true.
        /// </summary>
        private static bool _hiddenEngine;
        private static Bitmap _underlay;
        /// <summary>
        /// Environment.TickCount at the last capture, compared by wrap-safe subtraction.
        /// </summary>
        private static int _lastCaptureTick;
        /// <summary>
        /// Size requested by the latest TryComposeUnderlay, passed on to each capture.
        /// </summary>
        private static int _preferW;
        private static int _preferH;
        private const int MinCaptureIntervalMs = 48;

        public static RenderForm Current
        {
            get
            {
                if (_instance == null || _instance.IsDisposed)
                    return null;
                return _instance;
            }
        }

        public static bool IsOpen => Current != null && !_hiddenEngine;

        public static bool HasEngine => Current != null;

        public static void ShowOrFocus(Form owner)
        {
            var f = Current;
            if (f != null)
            {
                // An existing hidden engine becomes the visible preview here, so no second window
                // is created.
                RevealIfHidden(owner, f);
                if (f.WindowState == FormWindowState.Minimized)
                    f.WindowState = FormWindowState.Normal;
                f.RebuildSceneAndRefit(true);
                f.Activate();
                return;
            }

            f = CreateEngine(owner, visible: true);
            _instance = f;
            // The handler resets the shared state if the user closes the window.
            f.FormClosed += OnFormClosed;
            PlaceBesideAuthoring(owner, f);
            if (owner != null)
                f.Show(owner);
            else
                f.Show();
            _hiddenEngine = false;
        }

        public static bool EnsureEngine(Form owner)
        {
            if (HasEngine)
                return true;
            try
            {
                RenderForm f = CreateEngine(owner, visible: false);
                _instance = f;
                f.FormClosed += OnFormClosed;
                // Zero opacity, no taskbar entry and a far off-screen location keep the window out
                // of sight while Show still creates its handle.
                f.Opacity = 0d;
                f.ShowInTaskbar = false;
                f.StartPosition = FormStartPosition.Manual;
                f.Location = new Point(-8000, -8000);
                if (owner != null)
                    f.Show(owner);
                else
                    f.Show();
                // Pumps pending messages so the window can finish showing before focus goes back
                // to the owner.
                Application.DoEvents();
                if (owner != null && owner.IsHandleCreated)
                    owner.Activate();
                _hiddenEngine = true;
                // Returns HasEngine rather than true, so a window disposed during the message pump
                // reports failure.
                return HasEngine;
            }
            catch
            {
                // Any exception leaves no instance and reports failure.
                _instance = null;
                _hiddenEngine = false;
                return false;
            }
        }

        public static void SyncFromAuthoringIfOpen()
        {
            if (!IsOpen)
                return;
            var f = Current;
            if (f == null) return;
            f.SyncCameraFromAuthoring(true);
        }

        public static bool TryComposeUnderlay(Graphics g, int destW, int destH)
        {
            if (g == null || destW < 2 || destH < 2)
                return false;
            // Closes a hidden engine first, so only a visible window can supply the underlay; an
            // engine made by EnsureEngine is discarded here.
            ShutdownHiddenEngine();

            if (!IsOpen)
                return false;

            _preferW = destW;
            _preferH = destH;
            RefreshUnderlayThrottled();
            if (_underlay == null)
                return false;

            // The caller's interpolation and compositing modes are saved and restored around the
            // draw.
            var prevI = g.InterpolationMode;
            var prevC = g.CompositingMode;
            g.InterpolationMode = InterpolationMode.Bilinear;
            // SourceCopy overwrites destination pixels, alpha included, instead of blending.
            g.CompositingMode = CompositingMode.SourceCopy;
            g.DrawImage(_underlay, new Rectangle(0, 0, destW, destH));
            g.InterpolationMode = prevI;
            g.CompositingMode = prevC;
            return true;
        }

        public static void ShutdownHiddenEngine()
        {
            if (!_hiddenEngine)
                return;
            var f = _instance;
            if (f == null || f.IsDisposed)
            {
                _hiddenEngine = false;
                _instance = null;
                DisposeUnderlay();
                return;
            }

            try
            {
                // The handler is detached first so OnFormClosed does not run during this close;
                // the state is reset below instead.
                f.FormClosed -= OnFormClosed;
                f.Close();
                f.Dispose();
            }
            catch
            {
            }

            _instance = null;
            _hiddenEngine = false;
            DisposeUnderlay();
            // Also resets the global GLopened value, which the close-event path leaves alone.
            Myglobals.GLopened = 0;
        }

        private static RenderForm CreateEngine(Form owner, bool visible)
        {
            return new RenderForm();
        }

        private static void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            // The instance is cleared only if the closing form is the current one, but the hidden
            // flag and bitmap are reset either way.
            if (_instance == sender)
                _instance = null;
            _hiddenEngine = false;
            DisposeUnderlay();
        }

        private static void RevealIfHidden(Form owner, RenderForm form)
        {
            if (!_hiddenEngine)
                return;
            form.Opacity = 1d;
            form.ShowInTaskbar = true;
            PlaceBesideAuthoring(owner, form);
            _hiddenEngine = false;
        }

        private static void RefreshUnderlayThrottled()
        {
            var f = Current;
            if (f == null)
                return;
            var now = Environment.TickCount;
            unchecked
            {
                // Unchecked subtraction stays correct when TickCount wraps. With the last capture
                // at 1000, a call at 1030 gives elapsed 30, under 48, so the cached bitmap is
                // reused; at 1050 elapsed is 50 and a new frame is captured.
                var elapsed = now - _lastCaptureTick;
                // A missing bitmap or a negative elapsed value always triggers a capture.
                if (_underlay != null && elapsed >= 0 && elapsed < MinCaptureIntervalMs)
                    return;
            }

            _lastCaptureTick = now;
            // Passed by ref so the form can reuse or replace the cached bitmap.
            f.CaptureUnderlayFrame(ref _underlay, _preferW, _preferH);
        }

        private static void DisposeUnderlay()
        {
            if (_underlay != null)
            {
                try { _underlay.Dispose(); } catch { }
                _underlay = null;
            }
        }

        private static void PlaceBesideAuthoring(Form owner, Form preview)
        {
            preview.StartPosition = FormStartPosition.Manual;
            // With no usable owner, a preview that already has a handle is centred in its screen's
            // working area; otherwise Windows chooses the location.
            if (owner == null || !owner.IsHandleCreated)
            {
                if (preview.IsHandleCreated)
                {
                    var area = Screen.FromControl(preview).WorkingArea;
                    // Math.Max(0, …) pins a preview larger than the working area to its top-left
                    // corner.
                    preview.Location = new Point(area.Left + Math.Max(0, (area.Width - preview.Width) / 2),
                        area.Top + Math.Max(0, (area.Height - preview.Height) / 2));
                    return;
                }
                preview.StartPosition = FormStartPosition.WindowsDefaultLocation;
                return;
            }

            const int gap = 8;
            var x = owner.Right + gap;
            var y = owner.Top + 24;
            var wa = Screen.FromControl(owner).WorkingArea;
            // Only up to 640 pixels of width must fit on the right. With owner.Right at 1500, x is
            // 1508; if the working area ends at 1920, 1508 + 640 passes it, so the preview moves
            // to the owner's left, clamped to wa.Left.
            if (x + Math.Min(preview.Width, 640) > wa.Right)
                x = Math.Max(wa.Left, owner.Left - preview.Width - gap);
            // If under 100 pixels remain below y, the preview is raised so its bottom meets the
            // working area's bottom, but never above its top.
            if (y + 100 > wa.Bottom)
                y = Math.Max(wa.Top, wa.Bottom - preview.Height);
            preview.Location = new Point(x, y);
        }
    }

}
