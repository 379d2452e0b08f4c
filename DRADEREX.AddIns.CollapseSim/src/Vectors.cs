using System;

namespace DRADEREX.AddIns.CollapseSim
{
    /// <summary>
    /// World point or direction in metres, Z up. A mutable struct: callers change single
    /// components in place (for example EndPos.Z or Vel.Z).
    /// </summary>
    public struct Vec3
    {
        public double X, Y, Z;
        public Vec3(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Vec3 Zero { get { return new Vec3(0, 0, 0); } }
        public static Vec3 UnitX { get { return new Vec3(1, 0, 0); } }
        public static Vec3 UnitY { get { return new Vec3(0, 1, 0); } }
        public static Vec3 UnitZ { get { return new Vec3(0, 0, 1); } }

        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }

        /// <summary>
        /// Squared length, for distance comparisons without a square root.
        /// </summary>
        public double Length2 { get { return X * X + Y * Y + Z * Z; } }

        /// <summary>
        /// Unit vector in the same direction. A vector too short to have a direction gives Zero,
        /// so no NaN can come out of it.
        /// </summary>
        public Vec3 Normalized()
        {
            double n = Length;
            return n < 1e-12 ? Zero : new Vec3(X / n, Y / n, Z / n);
        }

        /// <summary>
        /// False when any component is NaN or infinite.
        /// </summary>
        public bool Finite()
        {
            return !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z) &&
                   !double.IsInfinity(X) && !double.IsInfinity(Y) && !double.IsInfinity(Z);
        }

        public static double Dot(Vec3 a, Vec3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public static Vec3 Cross(Vec3 a, Vec3 b)
        {
            return new Vec3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static Vec3 operator +(Vec3 a, Vec3 b) { return new Vec3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vec3 operator -(Vec3 a, Vec3 b) { return new Vec3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vec3 operator -(Vec3 a) { return new Vec3(-a.X, -a.Y, -a.Z); }
        public static Vec3 operator *(Vec3 a, double s) { return new Vec3(a.X * s, a.Y * s, a.Z * s); }
    }

    /// <summary>
    /// Point in a plane's (u, v) coordinates, used by the polygon clipping of SurfaceBuilder.
    /// </summary>
    public struct Vec2
    {
        public double X, Y;
        public Vec2(double x, double y) { X = x; Y = y; }
    }
}
