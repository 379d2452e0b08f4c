/*
 * Builds and queries axial-load/moment interaction for a rectangular wall section with discrete
 * bars. It uses a 0.003 crushing strain, an equivalent rectangular stress block and steel clipped
 * at ±fy, with compression positive. Nominal gives the resultants for one neutral-axis depth.
 * Build sweeps that depth, applies the strain-dependent φ, caps axial load and closes the points
 * into a polygon mirrored about M = 0. Ratio measures a demand against that polygon along a ray
 * from the origin, and NeutralAxisAtPu bisects Nominal for the depth matching an axial load.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.ShearWallDesigner
{
    public static class SwPM
    {
        // equilibrium at c, nominal (unfactored) resultants taken about section mid-depth
        public static void Nominal(SwGeometry g, SwMaterial m, List<SwBar> bars, double c, out double pn, out double mn, out double et)
        {
            // Block depth β1·c is capped at the full length. Bar depth y is measured from the
            // compression face as lw − Y.
            double a = Math.Min(m.Beta1 * c, g.Lw);
            double cc = 0.85 * m.Fc * g.T * a;
            pn = cc;
            mn = cc * (g.Lw / 2 - a / 2);
            double dt = 0;
            for (int i = 0; i < bars.Count; i++)
            {
                double y = g.Lw - bars[i].Y;
                if (y > dt) dt = y;
                // A bar inside the block has 0.85f'c subtracted because the concrete force already
                // counts that area. et uses the deepest bar; with no bars dt stays 0 and et is
                // −0.003.
                double eps = 0.003 * (c - y) / c;
                double fs = eps * m.Es;
                if (fs > m.Fy) fs = m.Fy; else if (fs < -m.Fy) fs = -m.Fy;
                if (y <= a) fs -= 0.85 * m.Fc;
                double f = bars[i].As * fs;
                pn += f; mn += f * (g.Lw / 2 - y);
            }
            et = -0.003 * (c - dt) / c;     // tension positive
        }

        public static double Phi(SwMaterial m, SwPrefs p, double et)
        {
            // φ rises linearly from Phi_Comp at εy to Phi_Tens at εy + 0.003; e.g. εy = 0.0021, et
            // = 0.0036, 0.65 and 0.9 give 0.65 + 0.25·0.5 = 0.775.
            double ey = m.EpsYield;
            if (et <= ey) return p.Phi_Comp;
            if (et >= ey + 0.003) return p.Phi_Tens;
            return p.Phi_Comp + (p.Phi_Tens - p.Phi_Comp) * (et - ey) / 0.003;
        }

        public static SwInteraction Build(SwGeometry g, SwMaterial m, SwPrefs p, List<SwBar> bars)
        {
            var ic = new SwInteraction();
            double ast = SwSteel.Total(bars);
            ic.Ast = ast;
            // P0 deducts steel area from the concrete. The compression cap is 0.80·φ·P0, and pure
            // tension is −φ·fy·Ast.
            ic.P0 = 0.85 * m.Fc * (g.Ag - ast) + m.Fy * ast;
            ic.PhiPnMax = 0.80 * p.Phi_Comp * ic.P0;
            ic.PhiPtMax = -p.Phi_Tens * m.Fy * ast;

            const int np = 240;
            // 240 depths are spaced geometrically from 0.002lw to 40lw, a factor of 20000, so
            // shallow depths are sampled densely.
            double cMin = 0.002 * g.Lw, cMax = 40 * g.Lw;
            var raw = new List<SwPoint>(np);
            for (int i = 0; i < np; i++)
            {
                double c = cMin * Math.Exp(Math.Log(cMax / cMin) * i / (np - 1));
                double pn, mn, et;
                Nominal(g, m, bars, c, out pn, out mn, out et);
                double u = Phi(m, p, et);
                raw.Add(new SwPoint { P = u * pn, M = u * mn, Phi = u, C = c, Et = et });
            }
            double mr = 0;
            // This is the moment of all bars yielding in tension about mid-length, which sets the
            // pure-tension vertex; it is zero for a layout symmetric about mid-length.
            for (int i = 0; i < bars.Count; i++) mr += (-m.Fy) * bars[i].As * (g.Lw / 2 - (g.Lw - bars[i].Y));
            var poly = new List<double[]>();
            poly.Add(new double[] { ic.PhiPtMax, Math.Abs(p.Phi_Tens * mr) });
            for (int i = 0; i < raw.Count; i++)
            {
                // Points above the cap are flattened to it, and once one capped point is in, later
                // points at or above the cap are skipped. Curve keeps uncapped P with |M|.
                double pc = Math.Min(raw[i].P, ic.PhiPnMax);
                double am = Math.Abs(raw[i].M);
                if (raw[i].P >= ic.PhiPnMax && poly.Count > 0 && poly[poly.Count - 1][0] >= ic.PhiPnMax - 1e-9) continue;
                poly.Add(new double[] { pc, am });
                ic.Curve.Add(new SwPoint { P = raw[i].P, M = am, Phi = raw[i].Phi, C = raw[i].C, Et = raw[i].Et });
            }
            // The half polygon ends on the axis at the cap. It is then mirrored with negative
            // moments in reverse order, without repeating that vertex, to form a closed loop.
            poly.Add(new double[] { ic.PhiPnMax, 0 });
            var pol = new List<double[]>(poly);
            for (int i = poly.Count - 2; i >= 0; i--) pol.Add(new double[] { poly[i][0], -poly[i][1] });
            ic.Polygon = pol;
            return ic;
        }

        // demand/capacity on the PM polygon via ray
        public static double Ratio(SwInteraction ic, double pu, double mu)
        {
            mu = Math.Abs(mu);
            if (Math.Abs(pu) < 1e-9 && mu < 1e-9) return 0;
            double best = double.MaxValue;
            var pol = ic.Polygon;

            // Each edge is solved for demand·t = a + q(b − a). The smallest positive t with q in
            // [0, 1] is where the ray leaves the polygon, so 1/t is the ratio; a crossing at t = 2
            // means half the capacity is used. This assumes the origin lies inside, and 99 is
            // returned when nothing is crossed.
            for (int i = 0; i < pol.Count; i++)
            {
                var a = pol[i]; var b = pol[(i + 1) % pol.Count];
                double dx = b[0] - a[0], dy = b[1] - a[1];
                double den = pu * dy - mu * dx;
                if (Math.Abs(den) < 1e-12) continue;
                double t = (a[0] * dy - a[1] * dx) / den;
                double q = (a[0] * mu - a[1] * pu) / den;
                if (t > 1e-12 && q >= -1e-9 && q <= 1 + 1e-9 && t < best) best = t;
            }

            return best == double.MaxValue ? 99.0 : 1.0 / best;
        }

        // neutral axis depth (mm) where nominal axial capacity equals the required axial load
        public static double NeutralAxisAtPu(SwGeometry g, SwMaterial m, List<SwBar> bars, double pu)
        {
            // Uses unfactored Pn and assumes it grows with c. After the end checks, 80 halvings of
            // the [0.001lw, 40lw] bracket keep the root between cMin and cMax.
            double cMin = 0.001 * g.Lw, cMax = 40 * g.Lw;
            double pn, mn, et;
            Nominal(g, m, bars, cMin, out pn, out mn, out et);
            if (pu <= pn) return cMin;           // load beyond the tension end of the range: take the minimum depth
            Nominal(g, m, bars, cMax, out pn, out mn, out et);
            if (pu >= pn) return cMax;           // load beyond the compression end of the range: NA far away
            for (int i = 0; i < 80; i++)
            {
                double mid = 0.5 * (cMin + cMax);
                Nominal(g, m, bars, mid, out pn, out mn, out et);
                if (pn < pu) cMin = mid; else cMax = mid;
            }
            return 0.5 * (cMin + cMax);
        }
    }
}
