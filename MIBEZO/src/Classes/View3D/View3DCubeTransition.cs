using System;
using System.Windows.Forms;

namespace MIBEZO.Classes.View3D
{
    public static class View3DCubeTransition
    {
        /// <summary>
        /// Nominal animation length; at 16 ms per tick the last frame lands on the 24th tick (24 ×
        /// 16 = 384 ms), because ticks are counted rather than clock time measured.
        /// </summary>
        private const int DurationMs = 380;
        private const int TickMs = 16;

        private static Timer _timer;
        private static int _elapsed;
        private static bool _running;

        /// <summary>
        /// Start pose, captured before the target is probed. ProbeEndPose restores it and the
        /// interpolation begins from it.
        /// </summary>
        private static double _yaw0, _pitch0, _zoom0;
        private static int _sx0, _sy0;
        private static double _px0, _py0, _pz0;

        /// <summary>
        /// End pose, captured while the target view was applied with painting suspended. It is
        /// written back exactly on the last tick.
        /// </summary>
        private static double _yaw1, _pitch1, _zoom1;
        private static int _sx1, _sy1;
        private static double _px1, _py1, _pz1;

        public static bool IsRunning => _running;

        /// <summary>
        /// Leaves the camera unchanged when it already shows the requested aligned face, or when it
        /// is within one degree of the Iso angles. Otherwise it records history, probes the fitted
        /// target pose and animates toward it.
        /// </summary>
        public static void AnimateToView(View3DViewCube.Face view)
        {
            MainForm mf = MainForm.TryGetMainForm();
            // Without a main form there is no timer-driven animation, so the view is applied and
            // fitted at once, then rendered.
            if (mf == null)
            {
                View3DViewCube.ApplyCameraViewInstant(view);
                FitExtents3d(null);
                View3DRenderer.RenderOnce();
                View3DGlPreview.SyncFromAuthoringIfOpen();
                return;
            }

            // Stops any transition already in progress before the current camera values are read
            // as the new start.
            Cancel();

            if (view != View3DViewCube.Face.Iso &&
                View3DViewCube.TryGetAlignedView(Myglobals.valDX, Myglobals.valDY, out View3DViewCube.Face cur) &&
                cur == view)
                return;

            if (view == View3DViewCube.Face.Iso)
            {
                View3DViewCube.GetFaceCameraAnglesPublic(View3DViewCube.Face.Iso, out double toYaw, out double toPitch);
                if (AngleDelta(Myglobals.valDX, toYaw) < 1.0 && AngleDelta(Myglobals.valDY, toPitch) < 1.0)
                    return;
            }

            View3DViewHistory.PushCurrent();
            // Must come before ProbeEndPose, whose finally block restores the _yaw0.._pz0 values
            // captured here.
            CaptureStartPose();
            ProbeEndPose(() =>
            {
                View3DViewCube.ApplyCameraViewInstant(view);
                FitExtents3d(mf, false);
            });
            StartAnimation();
        }

        /// <summary>
        /// Same flow as AnimateToView, but for free angles, with a one-degree tolerance on both yaw
        /// and pitch before skipping.
        /// </summary>
        public static void AnimateToAngles(double yawDeg, double pitchDeg)
        {
            MainForm mf = MainForm.TryGetMainForm();
            if (mf == null)
            {
                View3DOrbitCamera.ApplyAngles(yawDeg, pitchDeg, 8f, true, true);
                FitExtents3d(null);
                View3DRenderer.RenderOnce();
                View3DGlPreview.SyncFromAuthoringIfOpen();
                return;
            }

            Cancel();

            if (AngleDelta(Myglobals.valDX, yawDeg) < 1.0 && AngleDelta(Myglobals.valDY, pitchDeg) < 1.0)
                return;

            View3DViewHistory.PushCurrent();
            CaptureStartPose();
            ProbeEndPose(() =>
            {
                View3DOrbitCamera.ApplyAngles(yawDeg, pitchDeg, 8f, true, true);
                FitExtents3d(mf, false);
            });
            StartAnimation();
        }

        /// <summary>Apply target pose without painting, capture it, then restore.</summary>
        private static void ProbeEndPose(Action applyTarget)
        {
            // Keeps the renderer from painting the temporary target pose while it is applied and
            // read back.
            View3DRenderer.SuspendPaintForCubeProbe = true;
            try
            {
                applyTarget();
                CaptureEndPose();
            }
            finally
            {
                // Runs even if applying the target throws, so the camera returns to the start pose
                // and painting is re-enabled.
                RestorePose(_yaw0, _pitch0, _zoom0, _sx0, _sy0, _px0, _py0, _pz0);
                View3DRenderer.SuspendPaintForCubeProbe = false;
            }
        }

        private static void CaptureStartPose()
        {
            _yaw0 = Myglobals.valDX;
            _pitch0 = Myglobals.valDY;
            _zoom0 = Myglobals.Zoom3d;
            _sx0 = Myglobals.startX3d;
            _sy0 = Myglobals.startY3d;
            _px0 = Myglobals.RotatePointX3d;
            _py0 = Myglobals.RotatePointY3d;
            _pz0 = Myglobals.RotatePointZ3d;
        }

        private static void CaptureEndPose()
        {
            _yaw1 = Myglobals.valDX;
            _pitch1 = Myglobals.valDY;
            _zoom1 = Myglobals.Zoom3d;
            _sx1 = Myglobals.startX3d;
            _sy1 = Myglobals.startY3d;
            _px1 = Myglobals.RotatePointX3d;
            _py1 = Myglobals.RotatePointY3d;
            _pz1 = Myglobals.RotatePointZ3d;
        }

        private static void StartAnimation()
        {
            // When start and end are nearly equal, the end pose is set directly and drawn once
            // instead of running a timer.
            if (NearlySamePose())
            {
                RestorePose(_yaw1, _pitch1, _zoom1, _sx1, _sy1, _px1, _py1, _pz1);
                Myglobals.TahreekMaskat3d = 0.0;
                Classes.ViewHosting.DocumentViewService.SyncSessionsOfKindFromMyglobals(
                    Classes.ViewHosting.ViewKind.View3D);
                View3DRenderer.RenderOnce();
                View3DGlPreview.SyncFromAuthoringIfOpen();
                return;
            }

            _elapsed = 0;
            _running = true;
            Myglobals.TahreekMaskat3d = 1.0;

            // The timer is created once and reused, so the Tick handler is attached only a single
            // time.
            if (_timer == null)
            {
                _timer = new Timer();
                _timer.Interval = TickMs;
                _timer.Tick += Timer_Tick;
            }

            // Draws the start pose immediately so the first visible frame does not wait for a
            // tick.
            ApplyInterpolatedFrame(0.0);
            _timer.Start();
        }

        public static void Cancel()
        {
            if (_timer != null)
                _timer.Stop();
            if (_running)
            {
                _running = false;
                Myglobals.TahreekMaskat3d = 0.0;
            }
            // Cleared unconditionally so an interrupted probe cannot leave painting suspended.
            View3DRenderer.SuspendPaintForCubeProbe = false;
        }

        private static void Timer_Tick(object sender, EventArgs e)
        {
            // Elapsed time advances by the nominal interval, so a slow UI thread stretches the
            // animation instead of skipping frames.
            _elapsed += TickMs;
            double t = _elapsed / (double)DurationMs;
            if (t >= 1.0)
            {
                _timer.Stop();
                _running = false;
                Myglobals.TahreekMaskat3d = 0.0;
                // Applies the captured end pose exactly, removing rounding left by interpolation,
                // before the 3D view sessions are synced.
                RestorePose(_yaw1, _pitch1, _zoom1, _sx1, _sy1, _px1, _py1, _pz1);
                Classes.ViewHosting.DocumentViewService.SyncSessionsOfKindFromMyglobals(
                    Classes.ViewHosting.ViewKind.View3D);
                View3DRenderer.RenderOnce();
                View3DGlPreview.SyncFromAuthoringIfOpen();
                return;
            }

            ApplyInterpolatedFrame(t);
        }

        private static void ApplyInterpolatedFrame(double u)
        {
            // Smoothstep easing: u = 0.5 gives 0.5, while u = 0.25 gives 0.0625 × 2.5 = 0.15625,
            // so motion starts and ends slowly.
            double t = u * u * (3.0 - 2.0 * u);

            double yaw = LerpAngle(_yaw0, _yaw1, t);
            double pitch = LerpAngle(_pitch0, _pitch1, t);
            double zoom = _zoom0 + (_zoom1 - _zoom0) * t;
            // Screen offsets are integers, so each frame rounds the interpolated value; for
            // example 100 → 110 at t = 0.5 gives 105.
            int sx = (int)Math.Round(_sx0 + (_sx1 - _sx0) * t);
            int sy = (int)Math.Round(_sy0 + (_sy1 - _sy0) * t);
            double px = _px0 + (_px1 - _px0) * t;
            double py = _py0 + (_py1 - _py0) * t;
            double pz = _pz0 + (_pz1 - _pz0) * t;

            Myglobals.RotatePointX3d = px;
            Myglobals.RotatePointY3d = py;
            Myglobals.RotatePointZ3d = pz;
            Myglobals.Zoom3d = zoom;
            Myglobals.startX3d = sx;
            Myglobals.startY3d = sy;
            View3DOrbitCamera.ApplyAngles(yaw, pitch, 8f, true, true);

            View3DRenderer.RenderOnce();
        }

        /// <summary>
        /// Compares only angles, zoom and screen offsets; the rotation point is not checked, so a
        /// change in pivot alone is snapped rather than animated.
        /// </summary>
        private static bool NearlySamePose()
        {
            return AngleDelta(_yaw0, _yaw1) < 0.75 &&
                   AngleDelta(_pitch0, _pitch1) < 0.75 &&
                   Math.Abs(_zoom0 - _zoom1) < 1.0 &&
                   Math.Abs(_sx0 - _sx1) < 3 &&
                   Math.Abs(_sy0 - _sy1) < 3;
        }

        private static void RestorePose(
            double yaw, double pitch, double zoom,
            int sx, int sy, double px, double py, double pz)
        {
            Myglobals.RotatePointX3d = px;
            Myglobals.RotatePointY3d = py;
            Myglobals.RotatePointZ3d = pz;
            Myglobals.Zoom3d = zoom;
            Myglobals.startX3d = sx;
            Myglobals.startY3d = sy;
            View3DOrbitCamera.ApplyAngles(yaw, pitch, 8f, true, true);
        }

        public static void FitExtents3d(MainForm mf, bool syncSessions = true)
        {
            View3DZoom.FitExtentsFromMainForm(mf, syncSessions);
        }

        /// <summary>
        /// Normalises the difference into [-180, 180] to take the short way round: from 350 to 10
        /// gives d = -340 → 20, so t = 0.5 yields 360 before wrapping.
        /// </summary>
        private static double LerpAngle(double from, double to, double t)
        {
            double d = to - from;
            while (d > 180.0) d -= 360.0;
            while (d < -180.0) d += 360.0;
            return View3DOrbitCamera.WrapDeg360(from + d * t);
        }

        /// <summary>
        /// Returns the unsigned shortest angular distance; for wrapped values 359 and 1 the raw
        /// difference of 358 folds to 2.
        /// </summary>
        private static double AngleDelta(double a, double b)
        {
            double d = Math.Abs(View3DOrbitCamera.WrapDeg360(a) - View3DOrbitCamera.WrapDeg360(b));
            if (d > 180.0) d = 360.0 - d;
            return d;
        }
    }
}
