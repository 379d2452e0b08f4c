/*
 * Models one elastic catenary cable between two 3D nodes and finds its end force, tangent
 * stiffness, unstressed length, mid-span sag and drawn shape. Frame reduces the nodes to a
 * vertical plane with horizontal span l and rise h. SolveHV runs Newton on the end forces H and V,
 * using Compat for the projections and flexibility each pair gives. Evaluate turns the solution
 * into a force and a 6x6 stiffness, and the other public helpers go through it. A CableCache
 * passed by reference holds the last converged H and V so later solves can start from it.
 */
using System;
using System.Linq;

namespace DRADEREX.Analysis
{
    public static class CatenaryCable
    {
        /// <summary>
        /// Tol, scaled by the larger of chord and L0, gives SolveHV's residual limit; MaxIt caps
        /// the Newton loops in SolveHV and Sag.
        /// </summary>
        private const double Tol = 1e-10;
        private const int MaxIt = 100;
        /// <summary>
        /// Fraction of the axial stiffness EA/L0 that a slack weightless cable keeps, so its
        /// stiffness matrix is not all zero.
        /// </summary>
        private const double SlackFactor = 1e-6;

        /// <summary>
        /// Public entry to Frame for callers outside the class.
        /// </summary>
        public static void LocalFrame(double[] xI, double[] xJ,
            out double l, out double h, out double[] e, out double[] p)
        {
            Frame(xI, xJ, out l, out h, out e, out p);
        }

        private static void Frame(double[] xI, double[] xJ,
            out double l, out double h, out double[] e, out double[] p)
        {
            double dx = xJ[0] - xI[0];
            double dy = xJ[1] - xI[1];
            h = xJ[2] - xI[2];
            l = System.Math.Sqrt(dx * dx + dy * dy);
            double chord = System.Math.Sqrt(l * l + h * h);
            e = new double[3];
            // A near-vertical cable has no usable horizontal direction, so e falls back to the x
            // axis and l is set to exactly zero.
            if (l > 1e-12 * System.Math.Max(chord, 1e-300))
            {
                e[0] = dx / l;
                e[1] = dy / l;
            }
            else
            {
                e[0] = 1.0;
                e[1] = 0.0;
                l = 0.0;
            }
            p = new double[] { -e[1], e[0], 0.0 };
        }

        /// <summary>
        /// Elastic catenary compatibility: for horizontal force H and vertical force V at node J,
        /// gives the projections lc and hc that unstressed length L0 takes. Fll, Flh and Fhh are
        /// the partial derivatives of (lc, hc) with respect to (H, V). H must be positive because
        /// it divides the asinh arguments.
        /// </summary>
        private static void Compat(double H, double V, double L0, double EA, double w,
            out double lc, out double hc, out double Fll, out double Flh, out double Fhh)
        {
            // Va is the vertical force at node I, V less the total weight w*L0; Tj and Ta are the
            // tensions at J and I.
            double Va = V - w * L0;
            double Tj = System.Math.Sqrt(H * H + V * V);
            double Ta = System.Math.Sqrt(H * H + Va * Va);
            double d = Asinh(V / H) - Asinh(Va / H);
            lc = H * L0 / EA + (H / w) * d;
            hc = (V * L0 - 0.5 * w * L0 * L0) / EA + (Tj - Ta) / w;
            Fll = L0 / EA + (1.0 / w) * (d - (V / Tj - Va / Ta));
            Flh = (H / w) * (1.0 / Tj - 1.0 / Ta);
            Fhh = L0 / EA + (1.0 / w) * (V / Tj - Va / Ta);
        }

        /// <summary>
        /// Computed on |x| and sign-restored. Above 1e8 it uses log(2|x|)+1/(4x²), so ax*ax is
        /// never formed for huge arguments, where it could overflow.
        /// </summary>
        private static double Asinh(double x)
        {
            double ax = System.Math.Abs(x);
            double r = (ax > 1e8) ? System.Math.Log(2.0 * ax) + 1.0 / (4.0 * ax * ax)
                                  : System.Math.Log(ax + System.Math.Sqrt(ax * ax + 1.0));
            return (x < 0.0) ? -r : r;
        }

        /// <summary>
        /// Newton solve for H and V so that Compat reproduces span lEff and rise h, starting from
        /// the cache when valid, otherwise from an estimate. On convergence it stores H and V in
        /// the cache and returns true. After MaxIt iterations it clears the cache and returns
        /// false, leaving H and V at the last iterate.
        /// </summary>
        private static bool SolveHV(double l, double h, double L0, double EA,
            double w, ref CableCache cache, out double H, out double V)
        {
            double chord = System.Math.Sqrt(l * l + h * h);
            double wChord = System.Math.Max(chord, L0);   // weight length referred to
            // The span is floored at a tiny fraction of wChord, so a vertical cable still has a
            // positive horizontal distance to match.
            double lEff = System.Math.Max(l, 1e-9 * wChord);

            if (cache.Valid && cache.H > 0.0)
            {
                H = cache.H; V = cache.V;
            }
            else
            {
                double lam;
                // When L0² - h² exceeds l², the cable has excess length and lam grows with that
                // excess; otherwise it is near taut and a fixed small lam is used.
                double span = L0 * L0 - h * h;
                if (span > lEff * lEff)
                    lam = System.Math.Sqrt(System.Math.Max(3.0 * (span / (lEff * lEff) - 1.0), 1e-12));
                else
                    lam = 0.2;
                // Capping lam keeps Cosh and Sinh finite. Then H = w*l/(2*lam); for example w=1,
                // l=100 and lam=0.2 give H=250.
                lam = System.Math.Min(lam, 300.0);
                H = System.Math.Abs(w * lEff / (2.0 * lam));
                double Va0 = -0.5 * w * (-h * System.Math.Cosh(lam) / System.Math.Sinh(lam) + L0);
                V = Va0 + w * L0;
                // If the chord exceeds L0 the cable must stretch. H and V are raised to at least
                // the straight-bar tension EA*(chord-L0)/L0 resolved along the chord, with V also
                // carrying half the weight.
                if (chord > L0)
                {
                    double Tslack = EA * (chord - L0) / L0;
                    H = System.Math.Max(H, Tslack * lEff / chord);
                    V = System.Math.Max(V, Tslack * h / chord + 0.5 * w * L0);
                }
            }

            for (int it = 0; it < MaxIt; it++)
            {
                Compat(H, V, L0, EA, w, out double lc, out double hc,
                       out double Fll, out double Flh, out double Fhh);
                double r1 = lc - lEff;
                double r2 = hc - h;
                double rn = System.Math.Sqrt(r1 * r1 + r2 * r2);
                // J is the determinant of the 2x2 flexibility matrix; dH and dV solve F*[dH,dV] =
                // -[r1,r2].
                double J = Fll * Fhh - Flh * Flh;
                double dH = -(Fhh * r1 - Flh * r2) / J;
                double dV = -(-Flh * r1 + Fll * r2) / J;
                // Once converged, the final Newton step is still applied if it keeps H positive.
                if (rn <= Tol * wChord)
                {
                    if (H + dH > 0.0) { H += dH; V += dV; }
                    cache.Valid = true; cache.H = H; cache.V = V;
                    return true;
                }

                // Backtracking line search: the step is halved until the residual drops, skipping
                // trials with non-positive or NaN H. After 50 halvings any finite residual is
                // accepted.
                double alpha = 1.0;
                for (int ls = 0; ls < 60; ls++)
                {
                    double Ht = H + alpha * dH;
                    double Vt = V + alpha * dV;
                    if (Ht > 0.0 && !double.IsNaN(Ht))
                    {
                        Compat(Ht, Vt, L0, EA, w,
                               out double lt, out double ht, out _, out _, out _);
                        double rnt = System.Math.Sqrt(
                            (lt - lEff) * (lt - lEff) + (ht - h) * (ht - h));
                        if (!double.IsNaN(rnt) && (rnt < rn || ls > 50))
                        { H = Ht; V = Vt; break; }
                    }
                    alpha *= 0.5;
                    // If every trial fails, H is halved (floored at 1e-300 to stay positive) and
                    // the outer loop retries from there.
                    if (ls == 59) { H = System.Math.Max(H * 0.5, 1e-300); }
                }
            }
            cache.Valid = false;
            return false;
        }

        public static bool Evaluate(double[] xI, double[] xJ, double L0, double EA, double w,
            double[] fJ, double[,] Kt6, out double TI, out double TJ, out CableState st,
            ref CableCache cache)
        {
            Frame(xI, xJ, out double l, out double h, out double[] e, out double[] p);
            double chord = System.Math.Sqrt(l * l + h * h);
            var K = new double[3, 3];
            bool ok = true;

            if (w == 0.0)
            {
                // Weightless cable: tension-only elastic bar along the chord.
                var ev = new double[3];
                for (int i = 0; i < 3; i++) ev[i] = (xJ[i] - xI[i]) / chord;
                double T = 0.0, kax = 0.0, kpar = 0.0;
                if (chord > L0)
                {
                    st = CableState.Straight;
                    // Taut bar: T is the linear elastic tension, kax the axial stiffness and kpar
                    // = T/chord the geometric stiffness across the chord. For example, EA=1000,
                    // L0=10 and chord=10.1 give T=10, kax=100, kpar≈0.99.
                    T = EA * (chord - L0) / L0; kax = EA / L0; kpar = T / chord;
                }
                else
                {
                    st = CableState.Slack;
                    // A slack weightless cable carries no force; only a small axial stiffness is
                    // kept.
                    kax = SlackFactor * EA / L0;
                }
                for (int i = 0; i < 3; i++)
                {
                    fJ[i] = -T * ev[i];
                    for (int j = 0; j < 3; j++)
                        K[i, j] = kax * ev[i] * ev[j]
                                + kpar * ((i == j ? 1.0 : 0.0) - ev[i] * ev[j]);
                }
                TI = TJ = T;
                // No H, V solution applies here, so the cache is marked invalid and a later
                // weighted solve starts fresh.
                cache.Valid = false;
            }
            else
            {
                ok = SolveHV(l, h, L0, EA, w, ref cache, out double H, out double V);
                // Projected span floored so that the lateral stiffness H / l stays finite.
                double lProj = System.Math.Max(l, 1e-9 * System.Math.Max(chord, L0));
                Compat(H, V, L0, EA, w, out double lc, out double hc,
                       out double Fll, out double Flh, out double Fhh);
                // Local tangent stiffness is the inverse of the flexibility matrix F.
                double det = Fll * Fhh - Flh * Flh;
                double kHH = Fhh / det, kHV = -Flh / det, kVV = Fll / det;
                // u is the geometric stiffness for sideways motion along p, the horizontal
                // direction normal to the span.
                double u = H / lProj;
                var ep = new double[] { 0.0, 0.0, 1.0 };
                for (int i = 0; i < 3; i++)
                {
                    // ep is the vertical unit vector; H acts along e and V vertically, both
                    // reversed to give the pull on node J.
                    fJ[i] = -(H * e[i] + V * ep[i]);
                    for (int j = 0; j < 3; j++)
                        K[i, j] = kHH * e[i] * e[j] + kHV * (e[i] * ep[j] + ep[i] * e[j])
                                + kVV * ep[i] * ep[j]
                                + u * p[i] * p[j];
                }
                // TJ uses V at J and TI uses Va at I, so the end tensions differ by the weight
                // carried.
                TJ = System.Math.Sqrt(H * H + V * V);
                double Va = V - w * L0;
                TI = System.Math.Sqrt(H * H + Va * Va);
                st = CableState.Taut;
            }

            // Kt6 is assembled as [K, -K; -K, K]: rows and columns 0-2 for node I, 3-5 for node J.
            if (Kt6 != null)
            {
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                    {
                        Kt6[i, j] = K[i, j];
                        Kt6[i + 3, j + 3] = K[i, j];
                        Kt6[i, j + 3] = -K[i, j];
                        Kt6[i + 3, j] = -K[i, j];
                    }
            }
            return ok;
        }

        // End tension magnitude at unstressed length L0 (end: 0 = I, 1 = J).
        private static double TensionAt(double[] xI, double[] xJ, double L0, double EA,
            double w, int end, ref CableCache cc)
        {
            var f = new double[3];
            // Only tensions are needed, so no stiffness array is passed; cc goes by reference so
            // each call can start from the last solution.
            Evaluate(xI, xJ, L0, EA, w, f, null, out double TI, out double TJ, out CableState _, ref cc);
            return end == 0 ? TI : TJ;
        }

        /// <summary>
        /// Unstressed length from a measured end tension T. Invert
        /// Tension(L0) = T by Newton with a finite-difference dT/dL0.
        /// </summary>
        public static double L0FromTension(double[] xI, double[] xJ, double EA, double w,
            double T, int end)
        {
            double chord = Dist(xI, xJ);
            // Taut initial guess: nearly straight, small stretch below the chord.
            double L0 = chord / (1.0 + T / EA);
            var cc = new CableCache();
            for (int it = 0; it < 200; it++)
            {
                double f = TensionAt(xI, xJ, L0, EA, w, end, ref cc) - T;
                if (System.Math.Abs(f) <= 1e-12 * System.Math.Max(T, 1.0)) return L0;
                // The derivative is a forward difference with step 1e-7*L0.
                double dL = 1e-7 * L0;
                var ccp = cc;
                double fp = TensionAt(xI, xJ, L0 + dL, EA, w, end, ref ccp) - T;
                double dfdL = (fp - f) / dL;
                double step = -f / dfdL;
                // Each step is clipped to 5% of L0, so a poor derivative cannot throw L0 far; for
                // L0=100 the step is at most 5.
                if (System.Math.Abs(step) > 5e-2 * L0) step = System.Math.Sign(step) * 5e-2 * L0;
                L0 += step;
                if (System.Math.Abs(step) <= 1e-14 * L0) return L0;
            }
            // After 200 iterations the current estimate is returned as is.
            return L0;
        }

        /// <summary>Vertical sag below the chord at mid-span for unstressed length L0.</summary>
        public static double Sag(double[] xI, double[] xJ, double L0, double EA, double w)
        {
            Frame(xI, xJ, out double l, out double h, out double[] e, out double[] p);
            if (w == 0.0) return 0.0;
            // Evaluate solution and midpoint by shooting from node I with Newton on
            // the midpoint abscissa to match l/2.
            var cc = new CableCache();
            var f = new double[3];
            // Evaluate is called only to fill cc with the H and V that the closed-form curve below
            // needs.
            Evaluate(xI, xJ, L0, EA, w, f, null, out _, out _, out CableState _, ref cc);
            double H = cc.H, V = cc.V;
            double half = 0.5 * l;
            // s is unstressed arc length from node I. Newton adjusts it from L0/2 until the
            // horizontal coordinate x1 reaches l/2.
            double s = 0.5 * L0;
            for (int it = 0; it < MaxIt; it++)
            {
                double x1 = H * s / EA + (H / w) * (Asinh((V - w * L0 + w * s) / H)
                                                  - Asinh((V - w * L0) / H));
                double r = x1 - half;
                // dxds is the derivative of x1 with respect to s: an elastic term plus a catenary
                // term.
                double dxds = H / EA + H / System.Math.Sqrt(H * H + (V - w * L0 + w * s) * (V - w * L0 + w * s));
                double step = -r / dxds;
                s += step;
                if (System.Math.Abs(step) < 1e-14 * L0) break;
            }
            double ym = ((V - w * L0) * s + 0.5 * w * s * s) / EA
                      + (System.Math.Sqrt(H * H + (V - w * L0 + w * s) * (V - w * L0 + w * s))
                         - System.Math.Sqrt(H * H + (V - w * L0) * (V - w * L0))) / w;
            // sag measured from the chord midpoint down to the curve
            double sag = 0.5 * h - ym;
            return sag;
        }

        /// <summary>Unstressed length from a measured midpoint sag (bisection).</summary>
        public static double L0FromSag(double[] xI, double[] xJ, double EA, double w, double sagMid)
        {
            double chord = Dist(xI, xJ);
            // The bracket starts at [chord/2, chord]. hi grows by 1.5 until its sag reaches the
            // target, which relies on sag increasing with L0.
            double lo = 0.5 * chord;
            double hi = chord;
            // bracket
            while (w != 0.0 && Sag(xI, xJ, hi, EA, w) < sagMid) hi *= 1.5;
            // Bisection keeps lo below the target sag and hi at or above it, and stops once the
            // interval is 1e-15 of hi wide.
            for (int it = 0; it < 200; it++)
            {
                double mid = 0.5 * (lo + hi);
                double fm = Sag(xI, xJ, mid, EA, w);
                if (fm < sagMid) lo = mid; else hi = mid;
                if (hi - lo <= 1e-15 * hi) break;
            }
            return 0.5 * (lo + hi);
        }

        /// <summary>Closed-form deformed shape at n uniform L0 stations (for drawing).</summary>
        public static void Shape(double[] xI, double[] xJ, double L0, double EA, double w,
            int n, double[][] pts)
        {
            Frame(xI, xJ, out double l, out double h, out double[] e, out double[] p);
            var f = new double[3];
            var cc = new CableCache();
            Evaluate(xI, xJ, L0, EA, w, f, null, out _, out _, out CableState _, ref cc);
            for (int i = 0; i < n; i++)
            {
                // Stations are spaced evenly in unstressed length, so n must be at least 2 and pts
                // must hold n entries; n=3 gives u = 0, L0/2, L0.
                double u = L0 * i / (n - 1);
                double x1, y1;
                if (w == 0.0)
                {
                    // A weightless cable is drawn as the straight chord.
                    double t = (double)i / (n - 1);
                    x1 = t * l;
                    y1 = t * h;
                }
                else
                {
                    double H = cc.H;
                    double Va = cc.V - w * L0;
                    x1 = H * u / EA + (H / w) * (Asinh((Va + w * u) / H) - Asinh(Va / H));
                    y1 = (Va * u + 0.5 * w * u * u) / EA
                       + (System.Math.Sqrt(H * H + (Va + w * u) * (Va + w * u)) - System.Math.Sqrt(H * H + Va * Va)) / w;
                }
                // A missing point array is allocated; an existing one is overwritten in place.
                if (pts[i] == null) pts[i] = new double[3];
                // In-plane coordinates map back to 3D: horizontally along e, and vertically along
                // z.
                pts[i][0] = xI[0] + x1 * e[0];
                pts[i][1] = xI[1] + x1 * e[1];
                pts[i][2] = xI[2] + y1;
            }
        }

        /// <summary>
        /// Straight-line distance between two 3D points.
        /// </summary>
        private static double Dist(double[] a, double[] b)
        {
            double dx = b[0] - a[0], dy = b[1] - a[1], dz = b[2] - a[2];
            return System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
