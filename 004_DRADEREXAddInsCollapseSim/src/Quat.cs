/*
 * Supplies the math the collapse simulation builds on: a quaternion for turning member frames and
 * blending between them, a seeded xorshift generator that repeats its sequence for a given seed,
 * and static polygon helpers. Quat values come from an axis and angle or from three local axes,
 * combine through Mul, turn vectors with Rotate and blend with Slerp. The polygon helpers take
 * area vectors by Newell's method, build in-plane bases on vertical walls or on any plane, measure
 * 2D area, and clip convex 2D polygons to an axis-aligned box one side at a time.
 */
using System;

namespace DRADEREX.AddIns.CollapseSim
{
    /// <summary>Unit quaternion for interpolating built structural frames.</summary>
    public struct Quat
    {
        /// <summary>
        /// W is the scalar part and X, Y, Z the vector part; Rotate gives a true rotation only at
        /// unit length, so build values through the factories or Normalized.
        /// </summary>
        public double W, X, Y, Z;

        public Quat(double w, double x, double y, double z) { W = w; X = x; Y = y; Z = z; }

        public static Quat Identity
        {
            get { return new Quat(1, 0, 0, 0); }
        }

        public Quat Normalized()
        {
            double l = Math.Sqrt(W * W + X * X + Y * Y + Z * Z);
            // A length below 1e-12 has no usable direction, so this returns Identity rather than
            // dividing by almost zero.
            if (l < 1e-12) return Identity;
            return new Quat(W / l, X / l, Y / l, Z / l);
        }

        /// <summary>
        /// Hamilton product; with Rotate, Mul(a, b) turns a vector by b first and then by a, so
        /// operand order matters.
        /// </summary>
        public static Quat Mul(Quat a, Quat b)
        {
            return new Quat(
                a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z,
                a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
                a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
                a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W);
        }

        /// <summary>
        /// Rotates without a matrix: r is twice the vector part crossed with v, and the result is v
        /// + W*r + (vector part × r).
        /// </summary>
        public Vec3 Rotate(Vec3 v)
        {
            double rx = 2 * (Y * v.Z - Z * v.Y);
            double ry = 2 * (Z * v.X - X * v.Z);
            double rz = 2 * (X * v.Y - Y * v.X);
            return new Vec3(
                v.X + W * rx + (Y * rz - Z * ry),
                v.Y + W * ry + (Z * rx - X * rz),
                v.Z + W * rz + (X * ry - Y * rx));
        }

        /// <summary>
        /// Works with half the angle: a quarter turn (pi/2) about Z gives W = cos(pi/4) and Z =
        /// sin(pi/4), about 0.7071 each; the axis is normalized first, so its length does not
        /// matter.
        /// </summary>
        public static Quat FromAxisAngle(Vec3 axis, double radians)
        {
            axis = axis.Normalized();
            double h = radians * 0.5, s = Math.Sin(h);
            return new Quat(Math.Cos(h), axis.X * s, axis.Y * s, axis.Z * s);
        }

        /// <summary>From an orthonormal basis whose columns are the local axes, classic Shepperd method.</summary>
        public static Quat FromAxes(Vec3 x, Vec3 y, Vec3 z)
        {
            x = x.Normalized();
            // Gram-Schmidt step: y loses its part along x, and z is then rebuilt as x × y, so the
            // z argument is never used and the frame is always right-handed.
            y = (y - x * Vec3.Dot(x, y)).Normalized();
            z = Vec3.Cross(x, y);
            // The local axes are the matrix columns, so m01 is the X component of y.
            double m00 = x.X, m01 = y.X, m02 = z.X;
            double m10 = x.Y, m11 = y.Y, m12 = z.Y;
            double m20 = x.Z, m21 = y.Z, m22 = z.Z;
            // The trace picks the branch: when positive, W comes from the square root; otherwise
            // the largest diagonal entry decides whether X, Y or Z does, which keeps s well away
            // from zero. Identity axes give t = 3, s = 4 and q = (1, 0, 0, 0).
            double t = m00 + m11 + m22;
            Quat q;
            if (t > 0)
            {
                double s = Math.Sqrt(t + 1.0) * 2.0;
                q = new Quat(0.25 * s, (m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0;
                q = new Quat((m21 - m12) / s, 0.25 * s, (m01 + m10) / s, (m02 + m20) / s);
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0;
                q = new Quat((m02 - m20) / s, (m01 + m10) / s, 0.25 * s, (m12 + m21) / s);
            }
            else
            {
                double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0;
                q = new Quat((m10 - m01) / s, (m02 + m20) / s, (m12 + m21) / s, 0.25 * s);
            }
            // Renormalizing absorbs rounding left by the branch arithmetic.
            return q.Normalized();
        }

        public static Quat Slerp(Quat a, Quat b, double t)
        {
            double dot = a.W * b.W + a.X * b.X + a.Y * b.Y + a.Z * b.Z;
            // q and -q are the same rotation; flipping b when the dot is negative makes the blend
            // follow the shorter arc.
            if (dot < 0) { b = new Quat(-b.W, -b.X, -b.Y, -b.Z); dot = -dot; }
            // For almost equal inputs sin(om) is close to zero, so a normalized linear blend
            // replaces the division.
            if (dot > 0.9995)
                return new Quat(
                    a.W + (b.W - a.W) * t, a.X + (b.X - a.X) * t,
                    a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t).Normalized();
            // Min clamps rounding above 1, which would make Acos return NaN.
            double om = Math.Acos(Math.Min(1.0, dot));
            double so = Math.Sin(om);
            // Weights give a at t = 0 and b at t = 1.
            double ka = Math.Sin((1 - t) * om) / so, kb = Math.Sin(t * om) / so;
            return new Quat(a.W * ka + b.W * kb, a.X * ka + b.X * kb, a.Y * ka + b.Y * kb, a.Z * ka + b.Z * kb);
        }
    }

    /// <summary>Tiny xorshift PRNG so a seed gives the same collapse every run.</summary>
    public struct Rng
    {
        private uint _s;
        /// <summary>
        /// Seed mixing wraps into 32 bits; xorshift keeps a zero state at zero forever, so zero
        /// becomes 1.
        /// </summary>
        public Rng(int seed) { _s = unchecked((uint)(seed * 747796405 + 2891336453)); if (_s == 0) _s = 1; }
        public double Next()
        {
            // Shift-xor steps of 13, 17 and 5 advance the state; the low 24 bits divided by 2^24
            // give a value in [0, 1).
            _s ^= _s << 13; _s ^= _s >> 17; _s ^= _s << 5;
            return (_s & 0x00FFFFFF) / 16777216.0;
        }
        /// <summary>
        /// Maps Next onto [a, b); the same seed with the same call order gives the same values.
        /// </summary>
        public double Range(double a, double b) { return a + (b - a) * Next(); }
    }

    /// <summary>Geometry helpers for poly-line members and planar polygons.</summary>
    public static class Polygons
    {
        /// <summary>Area vector; its length is 2 * area of a (possibly non-convex) planar polygon.</summary>
        public static Vec3 Newell(System.Collections.Generic.IList<Vec3> p)
        {
            double nx = 0, ny = 0, nz = 0;
            int n = p.Count;
            // Sums over edges, wrapping the last vertex to the first; the direction follows the
            // winding by the right-hand rule. For the unit square (0,0,0), (1,0,0), (1,1,0),
            // (0,1,0) only the third edge adds, so nz = 2 and area 1.
            for (int i = 0; i < n; i++)
            {
                Vec3 a = p[i], b = p[(i + 1) % n];
                nx += (a.Y - b.Y) * (a.Z + b.Z);
                ny += (a.Z - b.Z) * (a.X + b.X);
                nz += (a.X - b.X) * (a.Y + b.Y);
            }
            return new Vec3(nx, ny, nz);
        }

        public static double Area(System.Collections.Generic.IList<Vec3> p)
        {
            // Fewer than three points enclose no area.
            if (p == null || p.Count < 3) return 0;
            return Newell(p).Length * 0.5;
        }

        /// <summary>
        /// Basis of a vertical plane through the first run of the points.
        /// Returns false when that run is too short or not close to horizontal.
        /// </summary>
        public static bool TryWallBasis(
            System.Collections.Generic.IList<Vec3> pts,
            out Vec3 origin, out Vec3 u, out Vec3 v, out Vec3 n)
        {
            origin = Vec3.Zero; u = Vec3.Zero; v = Vec3.Zero; n = Vec3.Zero;
            if (pts == null || pts.Count < 2) return false;
            Vec3 a = pts[1] - pts[0];
            if (a.Length2 < 1e-8) return false;
            u = a.Normalized();
            // With the slope capped at 0.35, u keeps a horizontal part of at least about 0.94, so
            // the cross with Z below stays well above zero length.
            if (Math.Abs(u.Z) > 0.35) return false;          // the run must be horizontal

            // Normal from the plan direction, so it never depends on authored plan winding.
            n = Vec3.Cross(u, Vec3.UnitZ);
            if (n.Length2 < 1e-8) return false;
            n = n.Normalized();

            // For a run along +X, n = (0, -1, 0) and v = (0, 0, 1); n and u are unit and
            // perpendicular, so v is unit.
            v = Vec3.Cross(n, u);
            // Flipping v and n together makes v point up while n × u still equals v.
            if (v.Z < 0) { v = -v; n = -n; }
            origin = pts[0];
            return v.Length2 > 1e-8;
        }

        /// <summary>Basis of an arbitrary planar polygon; the caller still owns any 2D polygon logic.</summary>
        public static bool TryPlaneBasis(
            System.Collections.Generic.IList<Vec3> pts,
            out Vec3 origin, out Vec3 u, out Vec3 v, out Vec3 n)
        {
            n = u = v = origin = Vec3.Zero;
            if (pts == null || pts.Count < 3) return false;
            // The Newell normal follows the winding of pts, so reversing the polygon flips n and
            // v.
            n = Newell(pts);
            if (n.Length2 < 1e-12) return false;
            n = n.Normalized();

            // u is the first edge with its off-plane part removed; a too-short edge falls back to
            // the chord from the first to the third point.
            u = pts[1] - pts[0];
            u = u - n * Vec3.Dot(n, u);
            if (u.Length2 < 1e-10)
            {
                u = pts[2] - pts[0];
                u = u - n * Vec3.Dot(n, u);
            }
            if (u.Length2 < 1e-10) return false;
            u = u.Normalized();

            // v = n × u completes a right-handed in-plane frame with origin at the first point.
            Vec3 rightHanded = Vec3.Cross(n, u);
            v = rightHanded.Normalized();
            origin = pts[0];
            return true;
        }

        public static double Area2(System.Collections.Generic.List<Vec2> p)
        {
            if (p == null || p.Count < 3) return 0;
            double sum = 0;
            for (int i = 0; i < p.Count; i++)
            {
                Vec2 a = p[i], b = p[(i + 1) % p.Count];
                // Shoelace sum; Abs makes the result independent of winding, so the unit square
                // gives 1 in either direction.
                sum += a.X * b.Y - b.X * a.Y;
            }
            return Math.Abs(sum) * 0.5;
        }

        /// <summary>Clip a convex polygon against the four planes of a box (x then y).</summary>
        public static System.Collections.Generic.List<Vec2> ClipRect(
            System.Collections.Generic.List<Vec2> poly, double minX, double minY, double maxX, double maxY)
        {
            // Four half-plane passes keep x ≥ minX, x ≤ maxX, y ≥ minY and y ≤ maxY; a polygon
            // wholly outside ends as an empty list.
            poly = Clip(poly, true, minX, true);
            poly = Clip(poly, true, maxX, false);
            poly = Clip(poly, false, minY, true);
            poly = Clip(poly, false, maxY, false);
            return poly;
        }

        private static System.Collections.Generic.List<Vec2> Clip(
            System.Collections.Generic.List<Vec2> src, bool vertical, double limit, bool keepGreater)
        {
            // Each edge emits at most two points; a null or empty input gives an empty list.
            var dst = new System.Collections.Generic.List<Vec2>(src == null ? 0 : src.Count + 2);
            if (src == null || src.Count == 0) return dst;
            for (int i = 0; i < src.Count; i++)
            {
                Vec2 a = src[i], b = src[(i + 1) % src.Count];
                double da = vertical ? a.X : a.Y;
                double db = vertical ? b.X : b.Y;
                // The 1e-9 slack counts points on the boundary as inside, so vertices lying on it
                // are kept.
                bool inA = keepGreater ? da >= limit - 1e-9 : da <= limit + 1e-9;
                bool inB = keepGreater ? db >= limit - 1e-9 : db <= limit + 1e-9;
                // Each edge a→b adds b when both ends are inside, the crossing when it leaves, the
                // crossing then b when it enters, and nothing when both are outside. For a =
                // (0,0), b = (2,0) against x ≤ 1 it leaves and adds (1,0).
                if (inA && inB) dst.Add(b);
                else if (inA && !inB) dst.Add(Hit(a, b, vertical, limit));
                else if (!inA && inB) { dst.Add(Hit(a, b, vertical, limit)); dst.Add(b); }
            }
            return dst;
        }

        private static Vec2 Hit(Vec2 a, Vec2 b, bool vertical, double limit)
        {
            double da = vertical ? a.X : a.Y;
            double db = vertical ? b.X : b.Y;
            double d = db - da;
            // t is the fraction along a→b where the coordinate reaches limit; a near-zero span
            // gives t = 0 and returns a, and clamping keeps the point on the segment when the
            // slack puts limit just past an end.
            double t = Math.Abs(d) < 1e-12 ? 0 : (limit - da) / d;
            if (t < 0) t = 0; if (t > 1) t = 1;
            return new Vec2(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
        }
    }
}
