using System;
using System.Collections.Generic;

namespace MIBEZO
{
    public partial class Modify_Show_PropertyForm
    {
        /// <summary>
        /// Section properties of a parametric shape from its dimensions. Designations: R
        /// rectangle, CR solid circle, P pipe, B box, I/W I-section (bottom flange BFB x TFB), C
        /// channel, 2C back-to-back channels (BFB is the gap), T tee, L angle (leg D with
        /// thickness TW, leg B with thickness TF), 2L back-to-back angles (BFB is the gap).
        /// Axis 3 is horizontal (bending about it uses the depth), axis 2 vertical; X and Y are
        /// the centroid measured from the bottom-left corner of the bounding box. Returns null
        /// for an unknown designation; an impossible set of dimensions gives a result whose
        /// IsValid is false.
        /// </summary>
        internal static SectionCalcResult CalculateForApi(string designation, double D, double B,
            double BF, double TF, double BFB, double TFB, double TW, double TWB)
        {
            string d = (designation ?? string.Empty).Trim().ToUpperInvariant();
            if (d == "CR") return SolidCircle(D);
            if (d == "P") return Pipe(D, TF > 0 ? TF : TW);

            var rects = new List<double[]>(); // x0, y0, x1, y1
            double J;
            double as2, as3;
            switch (d)
            {
                case "R":
                    rects.Add(new[] { 0.0, 0.0, B, D });
                    J = RectTorsion(B, D);
                    as2 = as3 = 5.0 / 6.0 * B * D;
                    break;
                case "B":
                    rects.Add(new[] { 0.0, 0.0, BF, TF });
                    rects.Add(new[] { 0.0, D - TF, BF, D });
                    rects.Add(new[] { 0.0, TF, TW, D - TF });
                    rects.Add(new[] { BF - TW, TF, BF, D - TF });
                    {
                        // Closed thin-walled box (Bredt): centre-line sides b-tw and d-tf.
                        double bm = BF - TW, hm = D - TF;
                        double den = BF * TW + D * TF - TW * TW - TF * TF;
                        J = den > 0 ? 2.0 * TW * TF * bm * bm * hm * hm / den : 0.0;
                    }
                    as2 = 2.0 * D * TW;
                    as3 = 2.0 * BF * TF;
                    break;
                case "I":
                case "W":
                    {
                        if (BFB <= 0) BFB = BF;
                        if (TFB <= 0) TFB = TF;
                        double w = Math.Max(BF, BFB);
                        rects.Add(new[] { (w - BFB) / 2.0, 0.0, (w + BFB) / 2.0, TFB });
                        rects.Add(new[] { (w - TW) / 2.0, TFB, (w + TW) / 2.0, D - TF });
                        rects.Add(new[] { (w - BF) / 2.0, D - TF, (w + BF) / 2.0, D });
                        J = (BF * TF * TF * TF + BFB * TFB * TFB * TFB + (D - TF - TFB) * TW * TW * TW) / 3.0;
                        as2 = D * TW;
                        as3 = 5.0 / 6.0 * (BF * TF + BFB * TFB);
                    }
                    break;
                case "C":
                    rects.Add(new[] { 0.0, 0.0, TW, D });
                    rects.Add(new[] { TW, 0.0, BF, TF });
                    rects.Add(new[] { TW, D - TF, BF, D });
                    J = (2.0 * BF * TF * TF * TF + (D - 2.0 * TF) * TW * TW * TW) / 3.0;
                    as2 = D * TW;
                    as3 = 5.0 / 3.0 * BF * TF;
                    break;
                case "2C":
                    {
                        double g = Math.Max(0.0, BFB);
                        // Left channel mirrored, webs facing each other across the gap.
                        rects.Add(new[] { BF - TW, 0.0, BF, D });
                        rects.Add(new[] { 0.0, 0.0, BF - TW, TF });
                        rects.Add(new[] { 0.0, D - TF, BF - TW, D });
                        double o = BF + g;
                        rects.Add(new[] { o, 0.0, o + TW, D });
                        rects.Add(new[] { o + TW, 0.0, o + BF, TF });
                        rects.Add(new[] { o + TW, D - TF, o + BF, D });
                        J = 2.0 * (2.0 * BF * TF * TF * TF + (D - 2.0 * TF) * TW * TW * TW) / 3.0;
                        as2 = 2.0 * D * TW;
                        as3 = 2.0 * 5.0 / 3.0 * BF * TF;
                    }
                    break;
                case "T":
                    rects.Add(new[] { 0.0, D - TF, BF, D });
                    rects.Add(new[] { (BF - TW) / 2.0, 0.0, (BF + TW) / 2.0, D - TF });
                    J = (BF * TF * TF * TF + (D - TF / 2.0) * TW * TW * TW) / 3.0;
                    as2 = D * TW;
                    as3 = 5.0 / 6.0 * BF * TF;
                    break;
                case "L":
                    {
                        double b = B > 0 ? B : BF;
                        rects.Add(new[] { 0.0, 0.0, TW, D });
                        rects.Add(new[] { TW, 0.0, b, TF });
                        J = ((D - TF / 2.0) * TW * TW * TW + (b - TW / 2.0) * TF * TF * TF) / 3.0;
                        as2 = D * TW;
                        as3 = b * TF;
                    }
                    break;
                case "2L":
                    {
                        double b = B > 0 ? B : BF;
                        double g = Math.Max(0.0, BFB);
                        // Left angle mirrored, vertical legs back to back across the gap.
                        rects.Add(new[] { b - TW, 0.0, b, D });
                        rects.Add(new[] { 0.0, 0.0, b - TW, TF });
                        double o = b + g;
                        rects.Add(new[] { o, 0.0, o + TW, D });
                        rects.Add(new[] { o + TW, 0.0, o + b, TF });
                        J = 2.0 * ((D - TF / 2.0) * TW * TW * TW + (b - TW / 2.0) * TF * TF * TF) / 3.0;
                        as2 = 2.0 * D * TW;
                        as3 = 2.0 * b * TF;
                    }
                    break;
                default:
                    return null;
            }

            foreach (double[] r in rects)
            {
                // A thickness that does not fit gives an empty or inverted part: report it as an
                // invalid result rather than summing negative areas.
                if (!(r[2] > r[0]) || !(r[3] > r[1]))
                    return new SectionCalcResult { A = 0.0 };
            }
            return FromRectangles(rects, J, as2, as3);
        }

        internal static SectionCalcResult FromRectangles(List<double[]> rects, double J, double as2, double as3)
        {
            double A = 0, sx = 0, sy = 0, xmin = double.MaxValue, xmax = double.MinValue, ymin = double.MaxValue, ymax = double.MinValue;
            foreach (double[] r in rects)
            {
                double a = (r[2] - r[0]) * (r[3] - r[1]);
                A += a;
                sx += a * (r[0] + r[2]) / 2.0;
                sy += a * (r[1] + r[3]) / 2.0;
                xmin = Math.Min(xmin, r[0]); xmax = Math.Max(xmax, r[2]);
                ymin = Math.Min(ymin, r[1]); ymax = Math.Max(ymax, r[3]);
            }
            var p = new SectionCalcResult();
            if (!(A > 0)) return p;
            double xc = sx / A, yc = sy / A;
            double i33 = 0, i22 = 0;
            foreach (double[] r in rects)
            {
                double w = r[2] - r[0], h = r[3] - r[1];
                double dx = (r[0] + r[2]) / 2.0 - xc, dy = (r[1] + r[3]) / 2.0 - yc;
                i33 += w * h * h * h / 12.0 + w * h * dy * dy;
                i22 += h * w * w * w / 12.0 + w * h * dx * dx;
            }
            p.A = A;
            p.I33 = i33;
            p.I22 = i22;
            p.X = xc - xmin;
            p.Y = yc - ymin;
            p.S33Pos = ymax > yc ? i33 / (ymax - yc) : 0.0;
            p.S33Neg = yc > ymin ? i33 / (yc - ymin) : 0.0;
            p.S22Pos = xmax > xc ? i22 / (xmax - xc) : 0.0;
            p.S22Neg = xc > xmin ? i22 / (xc - xmin) : 0.0;
            p.R33 = Math.Sqrt(i33 / A);
            p.R22 = Math.Sqrt(i22 / A);
            p.Z33 = PlasticModulus(rects, A, 1, ymin, ymax);
            p.Z22 = PlasticModulus(rects, A, 0, xmin, xmax);
            p.J = J;
            p.AS2 = as2;
            p.AS3 = as3;
            return p;
        }

        /// <summary>
        /// First moment of both halves about the equal-area axis. axis 1 measures along y (Z33),
        /// axis 0 along x (Z22).
        /// </summary>
        private static double PlasticModulus(List<double[]> rects, double A, int axis, double lo, double hi)
        {
            int a0 = axis == 1 ? 1 : 0, a1 = axis == 1 ? 3 : 2;
            int b0 = axis == 1 ? 0 : 1, b1 = axis == 1 ? 2 : 3;
            // Area below a line is monotonic, so bisection finds the plastic neutral axis.
            double l = lo, h = hi;
            for (int it = 0; it < 100; it++)
            {
                double m = (l + h) / 2.0;
                double below = 0;
                foreach (double[] r in rects)
                {
                    double t = Math.Min(Math.Max(m, r[a0]), r[a1]) - r[a0];
                    below += t * (r[b1] - r[b0]);
                }
                if (below < A / 2.0) l = m; else h = m;
            }
            double pna = (l + h) / 2.0;
            double z = 0;
            foreach (double[] r in rects)
            {
                double w = r[b1] - r[b0];
                double s0 = r[a0] - pna, s1 = r[a1] - pna;
                // Integral of |s| ds over [s0, s1], times the width.
                double integral = s0 >= 0 ? (s1 * s1 - s0 * s0) / 2.0
                    : s1 <= 0 ? (s0 * s0 - s1 * s1) / 2.0
                    : (s0 * s0 + s1 * s1) / 2.0;
                z += w * integral;
            }
            return z;
        }

        /// <summary>Saint-Venant torsion constant of a solid rectangle.</summary>
        internal static double RectTorsion(double b, double h)
        {
            double a = Math.Max(b, h), t = Math.Min(b, h);
            if (!(a > 0) || !(t > 0)) return 0.0;
            return a * t * t * t * (1.0 / 3.0 - 0.21 * t / a * (1.0 - Math.Pow(t / a, 4) / 12.0));
        }

        private static SectionCalcResult SolidCircle(double D)
        {
            var p = new SectionCalcResult();
            if (!(D > 0)) return p;
            double r = D / 2.0;
            p.A = Math.PI * r * r;
            p.I33 = p.I22 = Math.PI * Math.Pow(D, 4) / 64.0;
            p.S33Pos = p.S33Neg = p.S22Pos = p.S22Neg = p.I33 / r;
            p.R33 = p.R22 = D / 4.0;
            p.Z33 = p.Z22 = D * D * D / 6.0;
            p.J = 2.0 * p.I33;
            p.AS2 = p.AS3 = 0.9 * p.A;
            p.X = p.Y = r;
            return p;
        }

        private static SectionCalcResult Pipe(double D, double t)
        {
            var p = new SectionCalcResult();
            if (!(D > 0) || !(t > 0) || 2.0 * t >= D) return p;
            double ro = D / 2.0, ri = ro - t, di = D - 2.0 * t;
            p.A = Math.PI * (ro * ro - ri * ri);
            p.I33 = p.I22 = Math.PI * (Math.Pow(D, 4) - Math.Pow(di, 4)) / 64.0;
            p.S33Pos = p.S33Neg = p.S22Pos = p.S22Neg = p.I33 / ro;
            p.R33 = p.R22 = Math.Sqrt(p.I33 / p.A);
            p.Z33 = p.Z22 = (D * D * D - di * di * di) / 6.0;
            p.J = 2.0 * p.I33;
            p.AS2 = p.AS3 = p.A / 2.0;
            p.X = p.Y = ro;
            return p;
        }
    }
}
