/*
 * Computes span-load effects for a Timoshenko frame member in its local axes: work-equivalent
 * fixed-end forces for point and linearly varying loads, and the particular displacements and
 * rotations those loads cause inside the span. AddFixedEnd turns each load into one or more
 * concentrated contributions, and AddPoint spreads each contribution onto the 12 end-force slots
 * through the DispN or ThetaN shape functions. AddParticular first calls AddFixedEnd to get the
 * end-I shear and moment. It then builds the internal moment and shear from them plus the load
 * resultants from Resultant, and integrates these with IntegrateTo. All quadrature shares the
 * four-point Gauss-Legendre table Gx/Gw.
 */
using System;

namespace MIBEZO.Analysis
{
    public static class FrameConsistentField
    {
        /// <summary>
        /// Four-point Gauss-Legendre abscissas on [-1, 1], with their weights on the next line; the
        /// weights sum to 2, and the rule integrates polynomials up to degree seven exactly.
        /// </summary>
        private static readonly double[] Gx = { -0.8611363115940526, -0.3399810435848563, 0.3399810435848563, 0.8611363115940526 };
        private static readonly double[] Gw = { 0.3478548451374538, 0.6521451548625461, 0.6521451548625461, 0.3478548451374538 };

        /// <summary>
        /// One load on a member in local coordinates. Kind 1 is handled as a force and Kind 2 as a
        /// moment; Axis 0 goes to the axial/torsion slots, and Axes 1 and 2 go to the two bending
        /// planes. A point load uses X1 and Q1 only; a distributed load varies linearly from Q1 at
        /// X1 to Q2 at X2.
        /// </summary>
        public struct SpanLoad
        {
            public int Axis;
            public int Kind;
            public bool Point;
            public bool FromPoint;
            public int Tag;
            public double X1;
            public double X2;
            public double Q1;
            public double Q2;
        }

        /// <summary>
        /// Returns the shear parameter 12·E·I/(G·As·L²), or 0 when G, As or L is zero or the ratio
        /// is NaN or infinite, so callers get the phi = 0 case of DispN and ThetaN. Example: E =
        /// 200, I = 1, G = 80, As = 0.3, L = 10 gives 2400/2400 = 1.
        /// </summary>
        public static double Phi(double e, double inertia, double g, double shearArea, double length)
        {
            double a;
            if (shearArea == 0d || g == 0d || length == 0d) return 0d;
            a = 12d * e * inertia / (g * shearArea * length * length);
            if (double.IsNaN(a) || double.IsInfinity(a)) return 0d;
            return a;
        }

        /// <summary>
        /// Adds the load's equivalent end forces into f (0-5 at end I, 6-11 at end J) without
        /// clearing it, so several loads can be summed into one array.
        /// </summary>
        public static void AddFixedEnd(double[] f, double length, double phiY, double phiZ, SpanLoad load)
        {
            if (f == null || f.Length < 12 || length <= 0d) return;
            if (load.Point)
            {
                if (load.Q1 == 0d) return;
                AddPoint(f, length, phiY, phiZ, load.Axis, load.Kind, load.X1, load.Q1);
                return;
            }
            // Empty or reversed spans and an all-zero load add nothing.
            if (load.X2 <= load.X1) return;
            if (load.Q1 == 0d && load.Q2 == 0d) return;
            double span = load.X2 - load.X1;
            // Each Gauss point becomes a concentrated load of intensity × weight × half-span. The
            // integrand is a linear intensity times a cubic shape function, which is degree four,
            // so four points are exact. Example: a uniform Q = 2 on [0, 4] gives four loads whose
            // magnitudes add up to 2·4 = 8.
            for (int gaussPt = 0; gaussPt < 4; gaussPt++)
            {
                double x = load.X1 + 0.5d * span * (1d + Gx[gaussPt]);
                double kernel = 0.5d * span * Gw[gaussPt];
                double intensity = load.Q1 + (load.Q2 - load.Q1) * (x - load.X1) / span;
                AddPoint(f, length, phiY, phiZ, load.Axis, load.Kind, x, intensity * kernel);
            }
        }

        /// <summary>
        /// Adds the displacement or rotation at distance x that the load causes with both member
        /// ends held fixed. Only the axial term or one bending plane is updated per call; the other
        /// outputs keep their values.
        /// </summary>
        public static void AddParticular(ref double du, ref double dv2, ref double dv3,
            ref double dr2, ref double dr3,
            double length, double x, double phiY, double phiZ,
            double ea, double ei22, double ei33, double ga22, double ga33,
            SpanLoad load, bool snapEnds = true)
        {
            if (length <= 1e-15) return;
            // With snapEnds, points within 1e-12·L of either end return at once and leave the
            // outputs unchanged; x outside (0, L] is ignored in every case.
            if (snapEnds && (x <= 1e-12 * length || x >= length - 1e-12 * length)) return;
            if (x <= 0d || x > length) return;

            double[] f = new double[12];
            // The fixed-end forces supply the start values of the internal force diagrams: f[0]
            // for axial force, and f[1]/f[5] or f[2]/f[4] for the end-I shear and moment.
            AddFixedEnd(f, length, phiY, phiZ, load);

            bool moment = load.Kind == 2;

            // Axial case: integrates (end-I force minus load resultant up to s)/EA. Axis 0 with
            // Kind 2 matches neither this branch nor the bending branches, so it adds nothing.
            if (load.Axis == 0 && load.Kind == 1 && ea > 0d)
            {
                du += IntegrateTo(x, load, s =>
                {
                    double a0, d0;
                    Resultant(load, s, out a0, out d0);
                    return (f[0] - a0) / ea;
                });
                return;
            }

            // Each bending plane collects the transverse force along one axis and the moment given
            // with the other axis index, the same pairing AddPoint uses.
            bool bendS33 = (load.Axis == 1 && load.Kind == 1) || (load.Axis == 2 && load.Kind == 2);
            bool bendS22 = (load.Axis == 2 && load.Kind == 1) || (load.Axis == 1 && load.Kind == 2);

            if (bendS33 && ei33 > 0d)
            {
                double vi = f[1];
                double mi = f[5];
                // Rotation is the integral of M/EI from 0 to x. Deflection integrates that
                // rotation again, with each outer Gauss point running its own inner integration,
                // and adds the shear strain V/GA.
                dr3 += IntegrateTo(x, load, s => Moment33(load, s, moment, vi, mi) / ei33);
                dv2 += IntegrateTo(x, load, s =>
                {
                    double bend = IntegrateTo(s, load, t => Moment33(load, t, moment, vi, mi) / ei33);
                    double q = ShearOf(load, s, moment, vi);
                    // A zero, negative or infinite GA drops the shear term, which leaves pure
                    // bending deflection.
                    double sh = (ga22 > 0d && !double.IsInfinity(ga22)) ? q / ga22 : 0d;
                    return bend + sh;
                });
            }
            else if (bendS22 && ei22 > 0d)
            {
                double vi = f[2];
                double mi = f[4];
                dr2 += IntegrateTo(x, load, s => Moment22Qx(load, s, moment, vi, mi) / ei22);
                dv3 += IntegrateTo(x, load, s =>
                {
                    double bend = IntegrateTo(s, load, t => Moment22Qx(load, t, moment, vi, mi) / ei22);
                    double q = ShearOf(load, s, moment, vi);
                    double sh = (ga33 > 0d && !double.IsInfinity(ga33)) ? q / ga33 : 0d;
                    // In this plane the bending part enters with the opposite sign from the S33
                    // plane.
                    return -bend + sh;
                });
            }
        }

        /// <summary>
        /// Internal moment in the S33 plane at s, built from the end-I moment and shear plus the
        /// load effect returned by Split.
        /// </summary>
        private static double Moment33(SpanLoad load, double s, bool moment, double vi, double mi)
        {
            double q1, momForce, mDist;
            Split(load, s, moment, out q1, out momForce, out mDist);
            return mi - vi * s + momForce - mDist;
        }

        /// <summary>
        /// Same as Moment33, but the shear and load-moment terms have the opposite sign, matching
        /// the negated rotation slots this plane uses in AddPoint.
        /// </summary>
        private static double Moment22Qx(SpanLoad load, double s, bool moment, double vi, double mi)
        {
            double q1, momForce, mDist;
            Split(load, s, moment, out q1, out momForce, out mDist);
            return mi + vi * s - momForce - mDist;
        }

        /// <summary>
        /// Shear at s: a moment load leaves it at the end-I value, and a force load reduces it by
        /// the load resultant already passed.
        /// </summary>
        private static double ShearOf(SpanLoad load, double s, bool moment, double vi)
        {
            if (moment) return vi;
            double q1, q2;
            Resultant(load, s, out q1, out q2);
            return vi - q1;
        }

        /// <summary>
        /// For a force load, momForce = s·q1 − q2 is the moment about s of the load left of s; for
        /// a moment load, mDist is the applied moment already passed. Example: point force 5 at 2
        /// with s = 3 gives q1 = 5, q2 = 10 and momForce = 15 − 10 = 5 = 5·(3 − 2).
        /// </summary>
        private static void Split(SpanLoad load, double s, bool moment, out double q1, out double momForce, out double mDist)
        {
            double q2;
            Resultant(load, s, out q1, out q2);
            if (moment)
            {
                momForce = 0d;
                mDist = q1;
            }
            else
            {
                momForce = s * q1 - q2;
                mDist = 0d;
            }
        }

        /// <summary>
        /// Spreads one concentrated force or moment p at x onto f. Example for the S33 plane with
        /// phi = 0 and force P at midspan: f[1] and f[7] each get P/2, f[5] gets P·L/8 and f[11]
        /// gets −P·L/8.
        /// </summary>
        private static void AddPoint(double[] f, double L, double phiY, double phiZ,
            int axis, int kind, double x, double p)
        {
            if (p == 0d || L <= 0d) return;

            if (axis == 0)
            {
                double n1 = 1d - x / L;
                double n2 = x / L;
                if (kind == 1) { f[0] += p * n1; f[6] += p * n2; }
                else if (kind == 2) { f[3] += p * n1; f[9] += p * n2; }
                return;
            }

            bool bendS33 = (axis == 1 && kind == 1) || (axis == 2 && kind == 2);
            bool bendS22 = (axis == 2 && kind == 1) || (axis == 1 && kind == 2);

            if (bendS33 && kind == 1)
            {
                double n1, n2, n3, n4;
                DispN(L, phiY, x, out n1, out n2, out n3, out n4);
                f[1] += p * n1; f[5] += p * n2; f[7] += p * n3; f[11] += p * n4;
            }
            else if (bendS22 && kind == 1)
            {
                double n1, n2, n3, n4;
                DispN(L, phiZ, x, out n1, out n2, out n3, out n4);
                // The rotation slots of this plane take the opposite sign from those of the S33
                // plane.
                f[2] += p * n1; f[4] -= p * n2; f[8] += p * n3; f[10] -= p * n4;
            }
            else if (bendS33 && kind == 2)
            {
                double t1, t2, t3, t4;
                ThetaN(L, phiY, x, out t1, out t2, out t3, out t4);
                f[1] += p * t1; f[5] += p * t2; f[7] += p * t3; f[11] += p * t4;
            }
            else if (bendS22 && kind == 2)
            {
                double t1, t2, t3, t4;
                ThetaN(L, phiZ, x, out t1, out t2, out t3, out t4);
                f[2] -= p * t1; f[4] += p * t2; f[8] -= p * t3; f[10] += p * t4;
            }
        }

        /// <summary>
        /// Timoshenko displacement shape functions. For any phi, n1 = 1 at x = 0 and n3 = 1 at x =
        /// L, and the other three are zero at each of those ends.
        /// </summary>
        private static void DispN(double L, double phi, double x, out double n1, out double n2, out double n3, out double n4)
        {
            double l2 = L * L;
            double l3 = l2 * L;
            double x2 = x * x;
            double x3 = x2 * x;
            double c = 1d / (l3 * (1d + phi));
            n1 = c * (2d * x3 - 3d * L * x2 - phi * l2 * x + l3 * (1d + phi));
            n2 = c * (L * x3 - l2 * (2d + phi / 2d) * x2 + l3 * (1d + phi / 2d) * x);
            n3 = c * (-2d * x3 + 3d * L * x2 + phi * l2 * x);
            n4 = c * (L * x3 - l2 * (1d - phi / 2d) * x2 - phi * l3 * x / 2d);
        }

        /// <summary>
        /// Timoshenko rotation shape functions paired with DispN (with phi=0 they equal the
        /// x-derivatives of DispN); these give the work-equivalent end forces for a concentrated moment.
        /// </summary>
        private static void ThetaN(double L, double phi, double x, out double tV, out double tI, out double tJ, out double tR)
        {
            double l2 = L * L;
            double l3 = l2 * L;
            double x2 = x * x;
            // Dividing by 1 + phi keeps tI = 1 at x = 0 and tR = 1 at x = L for any phi.
            double c = 1d / (l3 * (1d + phi));
            double t1n = 6d * x2 - 6d * L * x;
            double t2n = 3d * L * x2 - (4d + phi) * l2 * x + l3 * (1d + phi);
            double t3n = -6d * x2 + 6d * L * x;
            double t4n = 3d * L * x2 - (2d - phi) * l2 * x;
            tV = c * t1n; tI = c * t2n; tJ = c * t3n; tR = c * t4n;
        }

        /// <summary>
        /// q1 is the load resultant from the load start up to s, and q2 is its first moment about x
        /// = 0. Both are zero before the load starts, and a distributed load is cut off at X2.
        /// Example: uniform 2 on [1, 3] with s = 2 gives q1 = 2 and q2 = 3.
        /// </summary>
        private static void Resultant(SpanLoad load, double s, out double q1, out double q2)
        {
            q1 = q2 = 0d;
            if (load.Point)
            {
                if (s > load.X1) { q1 = load.Q1; q2 = load.Q1 * load.X1; }
                return;
            }
            double a = load.X1;
            double b = load.X2;
            if (s <= a || b <= a) return;
            double e = (s < b) ? s : b;
            double span = b - a;
            double slope = (load.Q2 - load.Q1) / span;
            double q0 = load.Q1 - slope * a;
            q1 = q0 * (e - a) + slope * (e * e - a * a) / 2d;
            q2 = q0 * (e * e - a * a) / 2d + slope * (e * e * e - a * a * a) / 3d;
        }

        /// <summary>
        /// Integrates g from 0 to x, splitting at the load's start and end so that no Gauss segment
        /// straddles a jump or kink. Knots are clamped into [0, x], and segments of 1e-15 or less
        /// are skipped. Example: x = 5 with a load on [2, 3] gives [0,2], [2,3], [3,5]; a point
        /// load at 2 with x = 1 gives only [0,1].
        /// </summary>
        private static double IntegrateTo(double x, SpanLoad load, Func<double, double> g)
        {
            if (x <= 0d) return 0d;

            double a = load.Point ? load.X1 : load.X1;
            double b = load.Point ? load.X1 : load.X2;
            double[] knots = { 0d, x, a, b };
            Array.Sort(knots);

            double total = 0d;
            double left = 0d;
            bool seen = false;
            for (int i = 0; i < knots.Length; i++)
            {
                double k = knots[i];
                if (k < 0d) k = 0d;
                if (k > x) k = x;
                if (!seen) { left = k; seen = true; continue; }
                if (k > left + 1e-15) total += Gauss(left, k, g);
                left = k;
            }
            return total;
        }

        /// <summary>
        /// Maps each node into [a, b] and scales the weights by half the width.
        /// </summary>
        private static double Gauss(double a, double b, Func<double, double> g)
        {
            double half = 0.5d * (b - a);
            double sum = 0d;
            for (int k = 0; k < 4; k++)
            {
                double xi = a + half * (1d + Gx[k]);
                sum += half * Gw[k] * g(xi);
            }
            return sum;
        }
    }
}
