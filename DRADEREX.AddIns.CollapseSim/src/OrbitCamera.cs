/*
 * Keeps an orbit around Target described by Yaw, Pitch and Distance and turns mouse drags and
 * wheel steps into changes of those fields; Basis derives the eye position and view axes from them
 * on each call.
 */
using System;

namespace DRADEREX.AddIns.CollapseSim
{
    // Orbit camera around a target with pan and wheel zoom.
    public sealed class OrbitCamera
    {
        public Vec3 Target;
        public double Yaw = 0.70;
        public double Pitch = 0.55;
        public double Distance = 24.0;

        public void Frame(Simulation sim)
        {
            if (sim == null) { Target = Vec3.Zero; Distance = 20.0; return; }
            Target = sim.ViewTarget;
            // Distance is 2.55 times the view radius, never below 4.
            Distance = Math.Max(4.0, sim.ViewRadius * 2.55);
            Yaw = 0.72;
            Pitch = 0.58;
        }

        public void Basis(out Vec3 eye, out Vec3 right, out Vec3 up, out Vec3 forward)
        {
            double cp = Math.Cos(Pitch), sp = Math.Sin(Pitch);
            // cy holds the sine and sy the cosine of Yaw, so Yaw 0 places the eye along +Y from
            // the target.
            double cy = Math.Sin(Yaw), sy = Math.Cos(Yaw);
            eye = new Vec3(Target.X + Distance * cp * cy,
                           Target.Y + Distance * cp * sy,
                           Target.Z + Distance * sp);
            forward = (Target - eye).Normalized();
            right = Vec3.Cross(forward, Vec3.UnitZ);
            if (right.Length2 < 1e-8) right = Vec3.UnitX;
            right = right.Normalized();
            up = Vec3.Cross(right, forward).Normalized();
        }

        public void Orbit(int dx, int dy)
        {
            Yaw += dx * 0.008;
            Pitch += dy * 0.008;
            // Pitch is clamped to [-0.25, 1.15] radians, about -14 to 66 degrees.
            if (Pitch < -0.25) Pitch = -0.25;
            if (Pitch > 1.15) Pitch = 1.15;
        }

        public void Pan(int dx, int dy, int viewHeight)
        {
            Vec3 eye, right, up, forward;
            Basis(out eye, out right, out up, out forward);
            // One pixel moves the target by Distance over view height, so panning speed follows
            // zoom.
            double scale = Distance / Math.Max(1, viewHeight);
            Target = Target - right * (dx * scale) + up * (dy * scale);
        }

        public void Zoom(int delta)
        {
            // Each wheel step scales distance by 0.88 inward or 1.14 outward, clamped to [0.8,
            // 8000].
            Distance *= delta > 0 ? 0.88 : 1.14;
            if (Distance < 0.8) Distance = 0.8;
            if (Distance > 8000.0) Distance = 8000.0;
        }
    }
}
