/*
 * Provides the small math the simulation relies on: a double-precision quaternion for poses, a
 * seeded random generator, and helpers that measure and cut polygons. Quat values compose with Mul
 * and turn vectors with Rotate. They are built from an axis and an angle or from a frame of axes,
 * and Slerp blends two of them. Polygons turns 3-D loops into an area or a local plane frame and
 * clips 2-D loops to a rectangle in four successive half-plane passes. None of the types share
 * state; Rng keeps its state inside the struct, so a copy continues the sequence independently.
 */
using System;

namespace DRADEREX.AddIns.CollapseSim
{
    /// <summary>
    /// Stored as W plus the vector part X, Y, Z. Rotate assumes unit length, which FromAxisAngle,
    /// FromAxes and Normalized provide.
    /// </summary>
    public struct Quat
    {
        public double W, X, Y, Z;
        public Quat(double w, double x, double y, double z) { W = w; X = x; Y = y; Z = z; }

        public static Quat Identity { get { return new Quat(1, 0, 0, 0); } }

        public Quat Normalized()
        {
            double n = Math.Sqrt(W * W + X * X + Y * Y + Z * Z);
            // A length under 1e-12 cannot be divided safely, so the identity rotation is returned
            // instead of components that would be NaN.
            return n < 1e-12 ? Identity : new Quat(W / n, X / n, Y / n, Z / n);
        }

        /// <summary>
        /// Hamilton product. Rotating by Mul(a, b) turns a vector by b first and then by a, so the
        /// order of the arguments matters.
        /// </summary>
        public static Quat Mul(Quat a, Quat b)
        {
            return new Quat(a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z,
                            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
                            a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
                            a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W);
        }

        /// <summary>
        /// Uses t = 2 (q.xyz × v) and v' = v + W t + q.xyz × t, which holds only for a unit
        /// quaternion. The identity gives t = 0 and returns v unchanged.
        /// </summary>
        public Vec3 Rotate(Vec3 v)
        {
            // v' = q v q*, expanded once for speed.
            double ux = 2.0 * (Y * v.Z - Z * v.Y);
            double uy = 2.0 * (Z * v.X - X * v.Z);
            double uz = 2.0 * (X * v.Y - Y * v.X);
            return new Vec3(v.X + W * ux + (Y * uz - Z * uy),
                            v.Y + W * uy + (Z * ux - X * uz),
                            v.Z + W * uz + (X * uy - Y * ux));
        }

        /// <summary>
        /// Half-angle form: a quarter turn of π/2 about Z gives W = cos(π/4) ≈ 0.7071 and Z ≈
        /// 0.7071.
        /// </summary>
        public static Quat FromAxisAngle(Vec3 axis, double radians)
        {
            axis = axis.Normalized();
            double h = radians * 0.5, s = Math.Sin(h);
            return new Quat(Math.Cos(h), axis.X * s, axis.Y * s, axis.Z * s);
        }

        // Rotation matrix (columns are the axes) to quaternion.
        public static Quat FromAxes(Vec3 x, Vec3 y, Vec3 z)
        {
            // The frame is rebuilt from x and y only. x is normalized, y loses its part along x,
            // and the z argument is replaced by x × y, so the result is always right-handed.
            x = x.Normalized();
            y = (y - x * Vec3.Dot(x, y)).Normalized();
            z = Vec3.Cross(x, y);
            double m00 = x.X, m01 = y.X, m02 = z.X;
            double m10 = x.Y, m11 = y.Y, m12 = z.Y;
            double m20 = x.Z, m21 = y.Z, m22 = z.Z;
            // The branch picks the largest of the trace and the three diagonal terms, so s stays
            // well away from zero. Axes equal to the world axes give t = 3, s = 4 and the identity
            // quaternion.
            double t = m00 + m11 + m22;
            Quat q;
            if (t > 0)
            {
                double s = Math.Sqrt(t + 1.0) * 2;
                q = new Quat(0.25 * s, (m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2;
                q = new Quat((m21 - m12) / s, 0.25 * s, (m01 + m10) / s, (m02 + m20) / s);
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2;
                q = new Quat((m02 - m20) / s, (m01 + m10) / s, 0.25 * s, (m12 + m21) / s);
            }
            else
            {
                double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2;
                q = new Quat((m10 - m01) / s, (m02 + m20) / s, (m12 + m21) / s, 0.25 * s);
            }
            return q.Normalized();
        }

        /// <summary>
        /// Blends two rotations at fraction t: t = 0 gives a, and t = 1 gives b or its negation.
        /// </summary>
        public static Quat Slerp(Quat a, Quat b, double t)
        {
            double dot = a.W * b.W + a.X * b.X + a.Y * b.Y + a.Z * b.Z;
            // q and -q describe the same rotation. Flipping b when the dot product is negative
            // makes the blend take the shorter arc.
            if (dot < 0) { b = new Quat(-b.W, -b.X, -b.Y, -b.Z); dot = -dot; }
            // When the two rotations are almost equal, sin(th) is close to zero, so a normalized
            // straight-line blend is used instead of the division.
            if (dot > 0.9995)
                return new Quat(a.W + (b.W - a.W) * t, a.X + (b.X - a.X) * t,
                                a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t).Normalized();
            // Min stops rounding just above 1 from making Acos return NaN.
            double th = Math.Acos(Math.Min(1.0, dot)), s = Math.Sin(th);
            double k0 = Math.Sin((1 - t) * th) / s, k1 = Math.Sin(t * th) / s;
            // The result is not renormalized; for unit inputs the spherical weights keep it at
            // unit length apart from rounding.
            return new Quat(a.W * k0 + b.W * k1, a.X * k0 + b.X * k1, a.Y * k0 + b.Y * k1, a.Z * k0 + b.Z * k1);
        }
    }

    /// <summary>Deterministic xorshift32, so a check always runs the same way.</summary>
    public struct Rng
    {
        /// <summary>
        /// The whole generator state. Xorshift stays at zero forever once it reaches zero, which is
        /// why the constructor replaces a zero state with 1.
        /// </summary>
        private uint _s;
        /// <summary>
        /// The seed goes through an unchecked multiply and subtract, which wraps instead of
        /// throwing, and the result becomes the 32-bit state.
        /// </summary>
        public Rng(int seed) { _s = unchecked((uint)(seed * 747796405 - 1403630843)); if (_s == 0) _s = 1; }
        public double Next()
        {
            // Shifts of 13, 17 and 5 on the uint state. Each call changes _s, so Next must run on
            // the stored struct, not on a copy of it.
            _s ^= _s << 13; _s ^= _s >> 17; _s ^= _s << 5;
            // Keeps the low 24 bits and divides by 2^24, which gives values from 0 up to but not
            // including 1.
            return (_s & 0xFFFFFF) / 16777216.0;
        }
        /// <summary>
        /// Maps Next onto [a, b): with a = 2 and b = 4, a draw of 0.25 gives 2.5.
        /// </summary>
        public double Range(double a, double b) { return a + (b - a) * Next(); }
    }

    /// <summary>
    /// Stateless helpers. A loop is passed as a list of points, and its closing edge is implied.
    /// </summary>
    public static class Polygons
    {
        /// <summary>Newell normal of a 3-D loop; magnitude is twice the area.</summary>
        public static Vec3 Newell(System.Collections.Generic.IList<Vec3> p)
        {
            double nx = 0, ny = 0, nz = 0;
            int n = p.Count;
            for (int i = 0; i < n; i++)
            {
                // The modulo adds the closing edge from the last point back to the first. A
                // repeated first point only adds a zero-length edge, which contributes nothing.
                Vec3 a = p[i], b = p[(i + 1) % n];
                nx += (a.Y - b.Y) * (a.Z + b.Z);
                ny += (a.Z - b.Z) * (a.X + b.X);
                nz += (a.X - b.X) * (a.Y + b.Y);
            }
            return new Vec3(nx, ny, nz);
        }

        public static double Area(System.Collections.Generic.IList<Vec3> p)
        {
            // Fewer than three points enclose nothing, so 0 is returned before Newell runs. A unit
            // square in any plane gives a normal of length 2 and an area of 1.
            if (p == null || p.Count < 3) return 0;
            return Newell(p).Length * 0.5;
        }

        /// <summary>
        /// Vertical plane basis from the first edge of a loop. The edge must run
        /// near horizontal; v points upward and n is the plan normal.
        /// </summary>
        public static bool TryWallBasis(System.Collections.Generic.IList<Vec3> pts,
            out Vec3 origin, out Vec3 u, out Vec3 v, out Vec3 n)
        {
            origin = Vec3.Zero; u = Vec3.Zero; v = Vec3.Zero; n = Vec3.Zero;
            if (pts == null || pts.Count < 2) return false;
            Vec3 d = pts[1] - pts[0];
            if (d.Length2 < 1e-8) return false;
            u = d.Normalized();
            // Rejects an edge whose direction rises more than 0.35 per unit length, because the
            // horizontal plan normal is built from this edge.
            if (Math.Abs(u.Z) > 0.35) return false;
            // u × Z is horizontal: for u = (1,0,0) it is (0,-1,0), and v = n × u is then (0,0,1),
            // so no flip is needed.
            n = Vec3.Cross(u, Vec3.UnitZ);
            if (n.Length2 < 1e-8) return false;
            n = n.Normalized();
            v = Vec3.Cross(n, u);
            // Flipping both v and n keeps the frame's handedness while making v point upward.
            if (v.Z < 0) { v = -v; n = -n; }
            origin = pts[0];
            return v.Length2 > 1e-8;
        }

        /// <summary>
        /// Plane basis of a 3-D loop: n is the Newell normal, u follows the
        /// first edge that is not parallel to n, v completes the frame.
        /// </summary>
        public static bool TryPlaneBasis(System.Collections.Generic.IList<Vec3> pts,
            out Vec3 origin, out Vec3 u, out Vec3 v, out Vec3 n)
        {
            origin = Vec3.Zero; u = Vec3.Zero; v = Vec3.Zero; n = Vec3.Zero;
            // Three points are needed before the Newell normal can be non-zero. A collinear loop
            // fails at the length check that follows.
            if (pts == null || pts.Count < 3) return false;
            n = Newell(pts);
            if (n.Length2 < 1e-12) return false;
            n = n.Normalized();
            u = pts[1] - pts[0];
            // Only the part of the first edge that lies in the plane is kept, so u is
            // perpendicular to n even for a slightly non-planar loop.
            u = u - n * Vec3.Dot(n, u);
            // If the first edge runs along n, the edge from point 0 to point 2 is tried instead.
            // No later point is examined.
            if (u.Length2 < 1e-10)
            {
                u = pts[2] - pts[0];
                u = u - n * Vec3.Dot(n, u);
            }
            if (u.Length2 < 1e-10) return false;
            u = u.Normalized();
            v = Vec3.Cross(n, u).Normalized();
            origin = pts[0];
            return true;
        }

        /// <summary>
        /// Shoelace sum over the 2-D loop. The absolute value makes the area the same for either
        /// winding; a unit square gives s = ±2 and an area of 1.
        /// </summary>
        public static double Area2(System.Collections.Generic.List<Vec2> p)
        {
            if (p == null || p.Count < 3) return 0;
            double s = 0;
            for (int i = 0; i < p.Count; i++)
            {
                Vec2 a = p[i], b = p[(i + 1) % p.Count];
                s += a.X * b.Y - b.X * a.Y;
            }
            return Math.Abs(s) * 0.5;
        }

        /// <summary>Clip a polygon to an axis-aligned rectangle.</summary>
        public static System.Collections.Generic.List<Vec2> ClipRect(
            System.Collections.Generic.List<Vec2> poly, double minX, double minY, double maxX, double maxY)
        {
            // The four passes keep x ≥ minX, x ≤ maxX, y ≥ minY and y ≤ maxY in turn, each pass
            // feeding the next. A polygon lying wholly outside the rectangle comes back as an
            // empty list.
            poly = Clip(poly, true, minX, true);
            poly = Clip(poly, true, maxX, false);
            poly = Clip(poly, false, minY, true);
            poly = Clip(poly, false, maxY, false);
            return poly;
        }

        private static System.Collections.Generic.List<Vec2> Clip(
            System.Collections.Generic.List<Vec2> src, bool vertical, double limit, bool keepGreater)
        {
            var dst = new System.Collections.Generic.List<Vec2>(src == null ? 0 : src.Count + 2);
            // A null or empty input gives an empty list, never null, so each later pass in
            // ClipRect receives an empty list and returns it.
            if (src == null || src.Count == 0) return dst;
            for (int i = 0; i < src.Count; i++)
            {
                Vec2 a = src[i], b = src[(i + 1) % src.Count];
                double av = vertical ? a.X : a.Y, bv = vertical ? b.X : b.Y;
                // The 1e-9 tolerance counts points on the clip line as inside, so a vertex lying
                // exactly on the boundary is kept and is not replaced by a crossing point.
                bool aOk = keepGreater ? av >= limit - 1e-9 : av <= limit + 1e-9;
                bool bOk = keepGreater ? bv >= limit - 1e-9 : bv <= limit + 1e-9;
                // For each edge a to b: both inside adds b; leaving adds the crossing; entering
                // adds the crossing and then b; both outside adds nothing. Each kept vertex
                // therefore enters once, as the end of its incoming edge.
                if (aOk && bOk) dst.Add(b);
                else if (aOk && !bOk) dst.Add(Hit(a, b, vertical, limit));
                else if (!aOk && bOk) { dst.Add(Hit(a, b, vertical, limit)); dst.Add(b); }
            }
            return dst;
        }

        private static Vec2 Hit(Vec2 a, Vec2 b, bool vertical, double limit)
        {
            double d = (vertical ? b.X : b.Y) - (vertical ? a.X : a.Y);
            // t is the fraction along a to b at which the clip line is met, clamped to [0, 1], and
            // a zero-length difference returns a. For example, a.X = 0, b.X = 4 and limit 1 give t
            // = 0.25.
            double t = Math.Abs(d) < 1e-12 ? 0 : (limit - (vertical ? a.X : a.Y)) / d;
            if (t < 0) t = 0; if (t > 1) t = 1;
            return new Vec2(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
        }
    }
}
