/*
 * Keeps a stack of at most 32 saved 3D camera poses: angles, zoom, pan and rotate pivot.
 * PushCurrent copies the pose from Myglobals. TryRestorePrevious pops the newest pose and writes
 * it back through Apply.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Classes.View3D
{
    /// <summary>3D plan view history (yaw/pitch/pan/zoom) for Previous.</summary>
    public static class View3DViewHistory
    {
        public const int MaxDepth = 32;
        private static readonly List<Pose> _stack = new List<Pose>(MaxDepth);
        public struct Pose
        {
            public double Yaw, Pitch, Zoom;
            public int StartX, StartY;
            public double PivotX, PivotY, PivotZ;
        }
        public static int Count => _stack.Count;
        public static Pose CaptureCurrent()
        {
            return new Pose
            {
                Yaw = Myglobals.valDX,
                Pitch = Myglobals.valDY,
                Zoom = Myglobals.Zoom3d,
                StartX = Myglobals.startX3d,
                StartY = Myglobals.startY3d,
                PivotX = Myglobals.RotatePointX3d,
                PivotY = Myglobals.RotatePointY3d,
                PivotZ = Myglobals.RotatePointZ3d,
            };
        }
        /// <summary>
        /// Pivot, zoom and pan are written first. The angles are applied last through
        /// View3DOrbitCamera.ApplyAngles, with the eye update and the AmsDraw push enabled.
        /// </summary>
        public static void Apply(Pose p)
        {
            Myglobals.RotatePointX3d = p.PivotX;
            Myglobals.RotatePointY3d = p.PivotY;
            Myglobals.RotatePointZ3d = p.PivotZ;
            Myglobals.Zoom3d = p.Zoom;
            Myglobals.startX3d = p.StartX;
            Myglobals.startY3d = p.StartY;
            View3DOrbitCamera.ApplyAngles(p.Yaw, p.Pitch, 8f, updateEye: true, pushToAmsDraw: true);
        }

        public static void PushCurrent()
        {
            var pose = CaptureCurrent();
            // A pose nearly equal to the top entry is not pushed again. The comparison ignores the
            // pivot.
            if (_stack.Count > 0 && NearlyEqual(_stack[_stack.Count - 1], pose))
                return;
            // Once full, the oldest pose at index 0 is dropped to make room.
            if (_stack.Count >= MaxDepth)
                _stack.RemoveAt(0);
            _stack.Add(pose);
        }

        public static bool TryRestorePrevious()
        {
            if (_stack.Count == 0)
                return false;
            var pose = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            Apply(pose);
            return true;
        }

        public static void Clear()
        {
            _stack.Clear();
        }

        private static bool NearlyEqual(Pose a, Pose b)
        {
            // Angle and zoom differences under 0.5 count as equal, and pan must differ by at most
            // 1 pixel on each axis.
            const double eps = 0.5;
            return Math.Abs(a.Yaw - b.Yaw) < eps
                && Math.Abs(a.Pitch - b.Pitch) < eps
                && Math.Abs(a.Zoom - b.Zoom) < eps
                && Math.Abs(a.StartX - b.StartX) < 2
                && Math.Abs(a.StartY - b.StartY) < 2;
        }
    }
}
