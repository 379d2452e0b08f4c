/*
 * Settles box-shaped bodies in a fixed-step loop. Each frame first moves every awake dynamic body
 * under gravity, with damping, speed caps and a sideways tether to its start point. It then pushes
 * each such body out of the ground and out of nearby boxes, applying normal and friction impulses.
 * Static bodies, and dynamic ones that have fallen asleep, act as immovable obstacles. A body
 * sleeps after more than 15 frames in a row of being supported and slow, and the loop ends when
 * none is awake or after 480 frames, with every body changed in place.
 */
using System;
using System.Collections.Generic;

namespace DRADEREX.AddIns.CollapseSim {
    // Settles debris as rigid boxes under gravity, with box-to-box and ground
    // contact, until each moving box rests on the ground or on another box.
    public static class ContactSim {
        /// <summary>
        /// Mutable state of one box. Settle reads and writes these fields directly, so callers fill
        /// them before the run and read Pos and Rot afterwards.
        /// </summary>
        public sealed class Body {
            public int Index = -1;           // chunk index
            /// <summary>
            /// Pos is the box centre and Half its half-sizes along its own axes; Lowest, Extent,
            /// Near and Hit all treat Half that way.
            /// </summary>
            public Vec3 Pos, Half;
            public Quat Rot = Quat.Identity;
            /// <summary>
            /// Linear and angular velocity in world axes; both are zeroed when the body falls
            /// asleep.
            /// </summary>
            public Vec3 Vel, Ang;
            public Vec3 InvI;                // inverse inertia about the box axes
            /// <summary>
            /// Zero makes Apply skip the body and gives it no share of the positional separation in
            /// Push.
            /// </summary>
            public double InvMass;
            public bool Dynamic;             // moves under gravity; the others hold
            public bool Asleep;
            /// <summary>
            /// Counts consecutive frames in which the body was supported and slow; any other frame
            /// resets it to zero.
            /// </summary>
            public int Calm;
            /// <summary>
            /// Cleared at the start of each frame's integration and set again by Ground or by a
            /// contact whose normal points mostly up.
            /// </summary>
            public bool Supported;
            public Vec3 Home;                // X and Y stay within half a metre of here
        }

        /// <summary>
        /// Fixed step of 1/120 s; with the 480-frame limit in Settle a run covers at most 4 s of
        /// simulated time.
        /// </summary>
        const double H = 1.0 / 120.0;
        const double Gravity = 9.81;
        const double MaxSpeed = 25.0;
        const double MaxSlide = 1.0;
        const double MaxSpin = 2.0;
        /// <summary>
        /// Penetration up to this depth is left in place, so resting contacts are not pushed apart
        /// every frame.
        /// </summary>
        const double ResolveSlop = 0.001;
        /// <summary>
        /// Used only for contacts whose normal points mostly up; side contacts get no bounce.
        /// </summary>
        const double Restitution = 0.04;
        const double Friction = 0.6;

        public static void Settle(IList<Body> bodies, double ground) {
            if (bodies == null || bodies.Count == 0) {
                return;
            }
            // Each frame finishes all integration before any contact work, so contacts see every
            // body at its new pose.
            for (int frame = 0; frame < 480; frame++) {
                int alive = 0;
                for (int i = 0; i < bodies.Count; i++) {
                    Body b = bodies[i];
                    if (b == null || !b.Dynamic || b.Asleep) {
                        continue;
                    }
                    alive++;
                    b.Supported = false;
                    // Gravity acts only on Z. Horizontal velocity loses 0.8% a frame and spin 6%,
                    // so 1 m/s sideways falls to about 0.38 m/s after 120 frames.
                    b.Vel.Z -= Gravity * H;
                    b.Vel = new Vec3(b.Vel.X * 0.992, b.Vel.Y * 0.992, b.Vel.Z);
                    b.Ang = b.Ang * 0.94;
                    // Cap runs before the position update, so no step moves a body further than
                    // the capped velocity times H.
                    Cap(b);
                    b.Pos = b.Pos + b.Vel * H;
                    b.Rot = Spin(b.Rot, b.Ang, H);
                    HoldBay(b);
                }
                // With no awake dynamic body nothing can move any more, so the run ends early.
                if (alive == 0) {
                    return;
                }
                for (int i = 0; i < bodies.Count; i++) {
                    Body a = bodies[i];
                    if (a == null || !a.Dynamic || a.Asleep) {
                        continue;
                    }
                    // Ground runs first, so box contacts start from a pose already clear of the
                    // floor.
                    Ground(a, ground);
                    for (int j = 0; j < bodies.Count; j++) {
                        if (j == i) {
                            continue;
                        }
                        Body b = bodies[j];
                        if (b == null) {
                            continue;
                        }
                        // A static or sleeping neighbour is passed to Push as null, so it takes no
                        // impulse and no push.
                        bool movable = b.Dynamic && !b.Asleep;
                        // An awake pair is handled once, from its lower index; static or sleeping
                        // neighbours are tested from every awake body.
                        if (movable && j < i) {
                            continue;        // test each pair once
                        }
                        Vec3 n;
                        double pen;
                        // A cheap bounding-sphere check before the separating-axis test.
                        if (!Near(a, b)) {
                            continue;
                        }
                        if (!Hit(a, b, out n, out pen)) {
                            continue;
                        }
                        Push(a, movable ? b : null, n, pen);
                    }
                    // Squared thresholds: about 0.055 m/s linear speed and 0.14 rad/s spin.
                    bool slow = a.Vel.Length2 < 0.003 && a.Ang.Length2 < 0.02;
                    if (a.Supported && slow) {
                        a.Calm++;
                    } else {
                        a.Calm = 0;
                    }
                    // Sleep needs 16 calm frames in a row, since Calm must pass 15.
                    if (a.Calm > 15) {
                        a.Asleep = true;
                        a.Vel = Vec3.Zero;
                        a.Ang = Vec3.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Horizontal speed is scaled down to 1 m/s with its direction kept, e.g. (3, 4) becomes
        /// (0.6, 0.8). Vertical speed is held between -25 and 6 m/s, and spin is cut to 2 rad/s
        /// about the same axis.
        /// </summary>
        static void Cap(Body b) {
            double h = System.Math.Sqrt(b.Vel.X * b.Vel.X + b.Vel.Y * b.Vel.Y);
            if (h > MaxSlide) {
                double scale = MaxSlide / h;
                b.Vel.X *= scale;
                b.Vel.Y *= scale;
            }
            if (b.Vel.Z < -MaxSpeed) {
                b.Vel.Z = -MaxSpeed;
            }
            if (b.Vel.Z > 6.0) {
                b.Vel.Z = 6.0;
            }
            if (b.Ang.Length2 > MaxSpin * MaxSpin) {
                b.Ang = b.Ang.Normalized() * MaxSpin;
            }
        }

        // Pieces fall nearly straight down: they may spin but do not drift far sideways.
        static void HoldBay(Body b) {
            // Beyond 0.5 m from Home the body is put back on that circle and its outward
            // horizontal velocity removed, while inward velocity is kept. An offset of (0.6, 0.8)
            // gives d = 1 and over = 0.5, so it moves back to (0.3, 0.4).
            double dx = b.Pos.X - b.Home.X;
            double dy = b.Pos.Y - b.Home.Y;
            double d2 = dx * dx + dy * dy;
            if (d2 < 0.25) {
                return;
            }
            double d = System.Math.Sqrt(d2);
            double over = d - 0.5;
            b.Pos.X -= dx / d * over;
            b.Pos.Y -= dy / d * over;
            double outward = (b.Vel.X * dx + b.Vel.Y * dy) / d;
            if (outward > 0) {
                b.Vel.X -= dx / d * outward;
                b.Vel.Y -= dy / d * outward;
            }
        }

        // The box is lifted by its lowest corner, not its centre.
        static void Ground(Body b, double ground) {
            double low = Lowest(b);
            if (low >= ground) {
                return;
            }
            b.Pos.Z += ground - low;
            // Only downward velocity is reversed and scaled to 4%, e.g. -5 m/s becomes 0.2 m/s;
            // upward velocity is left as it is.
            if (b.Vel.Z < 0) {
                b.Vel.Z *= -0.04;
            }
            b.Supported = true;
        }

        /// <summary>
        /// The box's half-height along world Z is each half-size times the Z component of its axis;
        /// for an unrotated box it is Half.Z.
        /// </summary>
        static double Lowest(Body b) {
            Vec3[] axes = Axes(b);
            double extent = b.Half.X * Math.Abs(axes[0].Z) + b.Half.Y * Math.Abs(axes[1].Z) + b.Half.Z * Math.Abs(axes[2].Z);
            return b.Pos.Z - extent;
        }

        /// <summary>
        /// Bounding spheres whose radius is the half-diagonal, plus a 0.05 m margin, compared as
        /// squared distances.
        /// </summary>
        static bool Near(Body a, Body b) {
            double ra = Math.Sqrt(a.Half.X * a.Half.X + a.Half.Y * a.Half.Y + a.Half.Z * a.Half.Z);
            double rb = Math.Sqrt(b.Half.X * b.Half.X + b.Half.Y * b.Half.Y + b.Half.Z * b.Half.Z);
            Vec3 d = a.Pos - b.Pos;
            double reach = ra + rb + 0.05;
            return d.Length2 <= reach * reach;
        }

        /// <summary>
        /// n points from b toward a, as Hit returns it, and a null b is immovable. ra and rb reach
        /// from each centre to its face along n and act as contact arms. A normal with Z over 0.45
        /// means a rests on top of b.
        /// </summary>
        static void Push(Body a, Body b, Vec3 n, double pen) {
            Vec3 ra = n * -Extent(a, n);
            Vec3 rb = b == null ? Vec3.Zero : n * Extent(b, n);
            Vec3 va = a.Vel + Vec3.Cross(a.Ang, ra);
            Vec3 vb = b == null ? Vec3.Zero : b.Vel + Vec3.Cross(b.Ang, rb);
            Vec3 rel = va - vb;
            double relN = Vec3.Dot(rel, n);
            bool floor = n.Z > 0.45;

            // Side contacts are handled only when closing faster than 0.05 m/s. Floor contacts are
            // always handled, so support is still recorded.
            bool closing = relN < -0.05;
            if (!floor && !closing) {
                return;
            }

            // Separate the pair in proportion to each body's inverse mass.
            if (pen > ResolveSlop) {
                double ia = a.InvMass;
                double ib = b == null ? 0.0 : b.InvMass;
                double total = ia + ib;
                if (total > 1e-12) {
                    // Removes 80% of the depth beyond the slop, split by inverse mass. For example
                    // pen 0.011 gives a total push of 0.008, all of it on a when b is immovable.
                    Vec3 push = n * ((pen - ResolveSlop) * 0.8);
                    a.Pos = a.Pos + push * (ia / total);
                    if (b != null) {
                        b.Pos = b.Pos - push * (ib / total);
                    }
                }
            }

            // An impulse is applied only while approaching. den combines linear and rotational
            // response at each contact arm and is floored at 1e-8 to avoid division by zero.
            if (relN < 0) {
                double e = floor ? Restitution : 0.0;
                Vec3 raXn = Vec3.Cross(ra, n);
                Vec3 rbXn = b == null ? Vec3.Zero : Vec3.Cross(rb, n);
                double den = a.InvMass + Vec3.Dot(n, Vec3.Cross(WorldInv(a, raXn), ra));
                if (b != null) {
                    den += b.InvMass + Vec3.Dot(n, Vec3.Cross(WorldInv(b, rbXn), rb));
                }
                if (den < 1e-8) {
                    den = 1e-8;
                }
                double jn = -(1.0 + e) * relN / den;
                Apply(a, n * jn, ra);
                if (b != null) {
                    Apply(b, n * -jn, rb);
                }

                // Friction applies on floor contacts only. The tangential relative velocity is
                // recomputed after the normal impulse, and the friction impulse opposes it and is
                // limited to Friction times jn.
                if (floor) {
                    va = a.Vel + Vec3.Cross(a.Ang, ra);
                    vb = b == null ? Vec3.Zero : b.Vel + Vec3.Cross(b.Ang, rb);
                    rel = va - vb;
                    Vec3 tangent = rel - n * Vec3.Dot(rel, n);
                    double tLen = tangent.Length;
                    if (tLen > 1e-4) {
                        Vec3 t = tangent * (-1.0 / tLen);
                        double jt = tLen / den;
                        double max = Friction * jn;
                        if (jt > max) {
                            jt = max;
                        }
                        Apply(a, t * jt, ra);
                        if (b != null) {
                            Apply(b, t * -jt, rb);
                        }
                    }
                }
            }

            if (floor) {
                a.Supported = true;
            }
        }

        /// <summary>
        /// Changes linear velocity by impulse times InvMass and spin by the world inverse inertia
        /// applied to r cross impulse. A body with InvMass of zero or less is untouched.
        /// </summary>
        static void Apply(Body b, Vec3 impulse, Vec3 r) {
            if (b.InvMass <= 0) {
                return;
            }
            b.Vel = b.Vel + impulse * b.InvMass;
            b.Ang = b.Ang + WorldInv(b, Vec3.Cross(r, impulse));
        }

        /// <summary>
        /// Rotates w into the box axes with the conjugate, which is the inverse of a unit
        /// quaternion, scales it by the diagonal InvI and rotates it back.
        /// </summary>
        static Vec3 WorldInv(Body b, Vec3 w) {
            Vec3 local = new Quat(b.Rot.W, -b.Rot.X, -b.Rot.Y, -b.Rot.Z).Rotate(w);
            local = new Vec3(local.X * b.InvI.X, local.Y * b.InvI.Y, local.Z * b.InvI.Z);
            return b.Rot.Rotate(local);
        }

        /// <summary>
        /// Half-length of the box's projection onto n, the same formula as Span.
        /// </summary>
        static double Extent(Body b, Vec3 n) {
            Vec3[] axes = Axes(b);
            return b.Half.X * Math.Abs(Vec3.Dot(axes[0], n))
                + b.Half.Y * Math.Abs(Vec3.Dot(axes[1], n))
                + b.Half.Z * Math.Abs(Vec3.Dot(axes[2], n));
        }

        /// <summary>
        /// Adds half a step of w times q, taken as a pure quaternion, then renormalises so the
        /// rotation stays unit length.
        /// </summary>
        static Quat Spin(Quat q, Vec3 w, double dt) {
            Quat dq = Quat.Mul(new Quat(0, w.X, w.Y, w.Z), q);
            return new Quat(q.W + dq.W * 0.5 * dt, q.X + dq.X * 0.5 * dt, q.Y + dq.Y * 0.5 * dt, q.Z + dq.Z * 0.5 * dt).Normalized();
        }

        // Separating-axis test over the 15 candidate axes, returning the least overlap.
        static bool Hit(Body a, Body b, out Vec3 normal, out double pen) {
            // Tests a's three face axes, b's three, then nine edge cross products, and returns
            // false at the first separating axis. pen keeps the smallest overlap and normal its
            // axis, turned to point from b toward a.
            Vec3[] ax = Axes(a);
            Vec3[] bx = Axes(b);
            Vec3 t = b.Pos - a.Pos;
            normal = Vec3.UnitZ;
            pen = double.MaxValue;

            if (!Axis(ax[0], t, a.Half.X, Span(bx, b.Half, ax[0]), ref normal, ref pen)) {
                return false;
            }
            if (!Axis(ax[1], t, a.Half.Y, Span(bx, b.Half, ax[1]), ref normal, ref pen)) {
                return false;
            }
            if (!Axis(ax[2], t, a.Half.Z, Span(bx, b.Half, ax[2]), ref normal, ref pen)) {
                return false;
            }
            if (!Axis(bx[0], t, Span(ax, a.Half, bx[0]), b.Half.X, ref normal, ref pen)) {
                return false;
            }
            if (!Axis(bx[1], t, Span(ax, a.Half, bx[1]), b.Half.Y, ref normal, ref pen)) {
                return false;
            }
            if (!Axis(bx[2], t, Span(ax, a.Half, bx[2]), b.Half.Z, ref normal, ref pen)) {
                return false;
            }
            for (int i = 0; i < 3; i++) {
                for (int j = 0; j < 3; j++) {
                    Vec3 axis = Vec3.Cross(ax[i], bx[j]);
                    if (axis.Length2 < 1e-8) {
                        continue;    // parallel edges: the face axes already cover it
                    }
                    axis = axis.Normalized();
                    if (!Axis(axis, t, Span(ax, a.Half, axis), Span(bx, b.Half, axis), ref normal, ref pen)) {
                        return false;
                    }
                }
            }
            // A zero-length normal falls back to straight up; otherwise it is normalised before it
            // is returned.
            if (normal.Length2 < 1e-8) {
                normal = Vec3.UnitZ;
            } else {
                normal = normal.Normalized();
            }
            // True only when some axis lowered pen below 1e6.
            return pen < 1e6;
        }

        /// <summary>
        /// For example gap 1.5 with ra = rb = 1 gives overlap -0.5 and a depth of 0.5. An overlap
        /// of exactly 0 counts as touching, with a depth of 0.
        /// </summary>
        static bool Axis(Vec3 axis, Vec3 t, double ra, double rb, ref Vec3 normal, ref double pen) {
            double gap = Vec3.Dot(t, axis);
            double overlap = Math.Abs(gap) - (ra + rb);
            if (overlap > 0) {
                return false;
            }
            double o = -overlap;
            if (o < pen) {
                pen = o;
                normal = gap >= 0 ? -axis : axis;
            }
            return true;
        }

        /// <summary>
        /// Half-length of a box's projection onto axis, given that box's world axes and half-sizes.
        /// </summary>
        static double Span(Vec3[] axes, Vec3 half, Vec3 axis) {
            return half.X * Math.Abs(Vec3.Dot(axes[0], axis)) + half.Y * Math.Abs(Vec3.Dot(axes[1], axis)) + half.Z * Math.Abs(Vec3.Dot(axes[2], axis));
        }

        /// <summary>
        /// World directions of the box's local X, Y and Z; each call allocates a new array.
        /// </summary>
        static Vec3[] Axes(Body b) {
            return new[] { b.Rot.Rotate(Vec3.UnitX), b.Rot.Rotate(Vec3.UnitY), b.Rot.Rotate(Vec3.UnitZ) };
        }
    }
}
