/*
 * Implements shear wall design rules as pure functions over SwGeometry, SwMaterial and SwPrefs.
 * These cover minimum ratios, spacing limits, curtain count, concrete and nominal shear strength
 * with its cap, the shear steel ratio, development and lap lengths, hooks, bends and confinement.
 * Most shear checks branch on SwDesignMode: SpecialCh18 uses the full length Lw as the effective
 * depth, other modes use 0.8 Lw. SwSteel turns either a required ratio or a provided layout into
 * SwBar positions and areas along the wall, which Total sums.
 */
using System;
using System.Collections.Generic;
using MIBEZO.ShearWallDesigner;

namespace MIBEZO.ShearWallDesigner
{
    public static class SwCode
    {
        public static readonly double[] BarSizes = { 10, 12, 14, 16, 18, 20, 22, 25, 28, 32 };

        public static void MinRatios_Table1161(double dbMax, double fy, out double rhoL, out double rhoT)
        {
            // Small bars with fy of at least 420 get the lower ratios: dbMax 16 with fy 420 gives
            // 0.0012 and 0.0020, while dbMax 20 gives 0.0015 and 0.0025.
            bool loDia = dbMax <= 16.0 && fy >= 420.0;
            rhoL = loDia ? 0.0012 : 0.0015;
            rhoT = loDia ? 0.0020 : 0.0025;
        }

        public static double MaxSpacingVertical(double lw, double t)
        {
            // For example, lw 3000 and t 250 give min(1000, 750, 450) = 450.
            return Math.Min(Math.Min(lw / 3.0, 3.0 * t), 450.0);
        }

        public static double MaxSpacingHorizontal(double lw, double t)
        {
            // Same as the vertical limit but with lw/5; lw 1500 and t 150 give min(300, 450, 450)
            // = 300.
            return Math.Min(Math.Min(lw / 5.0, 3.0 * t), 450.0);
        }

        /// <summary>
        /// Walls thicker than 250 always get two curtains. In SpecialCh18 mode, a shear above 0.17
        /// Ag lambda root fc, or an hw/lw of 2 or more, also requires two.
        /// </summary>
        public static int CurtainsRequired(SwGeometry g, SwMaterial m, SwPrefs p, double vuMax)
        {
            if (g.T > 250.0) return 2;
            if (p.Mode == SwDesignMode.SpecialCh18)
            {
                double ag = g.Lw * g.T;
                if (vuMax > 0.17 * ag * m.Lambda * Math.Sqrt(m.Fc) || g.Hw / g.Lw >= 2.0) return 2;
            }
            return 1;
        }

        /// <summary>
        /// Linear between 0.25 at hw/lw 1.5 and 0.17 at 2.0; for example, 1.75 gives 0.25 - 0.08 ×
        /// 0.25 / 0.5 = 0.21.
        /// </summary>
        public static double AlphaC(double hwOverLw)
        {
            if (hwOverLw <= 1.5) return 0.25;
            if (hwOverLw >= 2.0) return 0.17;
            return 0.25 - (0.25 - 0.17) * (hwOverLw - 1.5) / 0.5;
        }

        /// <summary>
        /// nu and mu are the axial force and moment acting with vu; SpecialCh18 ignores them and
        /// uses AlphaC over the gross area.
        /// </summary>
        public static double Vc(SwGeometry g, SwMaterial m, SwPrefs p, double nu, double mu, double vu)
        {
            double sl = Math.Sqrt(m.Fc);
            double lw = 0.8 * g.Lw;
            if (p.Mode == SwDesignMode.SpecialCh18) return AlphaC(g.Hw / g.Lw) * m.Lambda * sl * g.Lw * g.T;
            // The axial term nu × d / (4 lw) raises vc under compression and lowers it when nu is
            // negative.
            double basic = 0.27 * m.Lambda * sl * g.T * lw + nu * lw / (4.0 * g.Lw);
            double vc = basic;
            if (vu > 1e-9)
            {
                // h is the moment-to-shear ratio less half the wall length. The second expression
                // is used only when h is positive, and the lower of the two governs; the 1e-9
                // tests avoid dividing by zero.
                double h = mu / vu - g.Lw / 2.0;
                if (h > 1e-9)
                {
                    double occ = (0.05 * m.Lambda * sl + g.Lw * (0.10 * m.Lambda * sl + 0.20 * nu / (g.Lw * g.T)) / h) * g.T * lw;
                    if (occ < vc) vc = occ;
                }
            }
            // Clamped at zero, since a large negative nu could otherwise make vc negative.
            return Math.Max(vc, 0.0);
        }

        public static double VnMax(SwGeometry g, SwMaterial m, SwPrefs p)
        {
            double sl = Math.Sqrt(m.Fc);
            if (p.Mode == SwDesignMode.SpecialCh18) return 0.83 * sl * g.Lw * g.T;
            return 0.83 * sl * g.T * 0.8 * g.Lw;
        }

        /// <summary>
        /// Returns the ratio the horizontal steel needs to carry what vu / phi leaves after vc, or
        /// 0 when concrete alone suffices.
        /// </summary>
        public static double RhoTShear(SwGeometry g, SwMaterial m, SwPrefs p, double vc, double vu)
        {
            double need = vu / p.Phi_Shear - vc;
            if (need <= 0.0) return 0.0;
            double bd = (p.Mode == SwDesignMode.SpecialCh18) ? g.Lw * g.T : g.T * 0.8 * g.Lw;
            return need / (bd * m.Fyt);
        }

        public static double PhiVn(SwGeometry g, SwMaterial m, SwPrefs p, double vc, double rhoT)
        {
            double bd = (p.Mode == SwDesignMode.SpecialCh18) ? g.Lw * g.T : g.T * 0.8 * g.Lw;
            // The steel term uses the provided rhoT, and the total is capped at VnMax before phi
            // is applied.
            double vn = vc + rhoT * bd * m.Fyt;
            double cap = VnMax(g, m, p);
            if (vn > cap) vn = cap;
            return p.Phi_Shear * vn;
        }

        /// <summary>
        /// Returns the minimum vertical and horizontal ratios, with rhoT raised to at least the
        /// shear requirement rhoTReqShear.
        /// </summary>
        public static void MinRatios(SwGeometry g, SwMaterial m, SwPrefs p, double vu, double vc,
            double dbMax, double rhoTReqShear, out double rhoL, out double rhoT)
        {
            double ag = g.Lw * g.T;
            double aspect = g.Hw / g.Lw;
            if (p.Mode == SwDesignMode.SpecialCh18)
            {
                if (vu > 0.083 * ag * m.Lambda * Math.Sqrt(m.Fc))
                {
                    rhoL = 0.0025;
                    rhoT = 0.0025;
                }
                else
                {
                    MinRatios_Table1161(dbMax, m.Fy, out rhoL, out rhoT);
                }
                rhoT = Math.Max(rhoT, rhoTReqShear);
                // For walls with an aspect up to 2, the vertical ratio is kept at least equal to
                // the horizontal one.
                if (aspect <= 2.0) rhoL = Math.Max(rhoL, rhoT);
                return;
            }
            // Low shear, at most half of phi × vc, allows the table ratios.
            if (vu <= 0.5 * p.Phi_Shear * vc)
            {
                MinRatios_Table1161(dbMax, m.Fy, out rhoL, out rhoT);
                rhoT = Math.Max(rhoT, rhoTReqShear);
            }
            else
            {
                rhoT = Math.Max(0.0025, rhoTReqShear);
                // Interpolates on aspect: rhoT 0.003 with aspect 1.5 gives 0.0025 + 0.5 × 1.0 ×
                // 0.0005 = 0.00275, and aspects of 2.5 or more fall to the 0.0025 floor.
                rhoL = 0.0025 + 0.5 * (2.5 - aspect) * (rhoT - 0.0025);
                if (rhoL < 0.0025) rhoL = 0.0025;
            }
        }

        public static double Ld(double db, SwMaterial m, bool goodSpacingCover)
        {
            double sl = Math.Sqrt(m.Fc);
            double d;
            if (db <= 19.0) d = goodSpacingCover ? 2.1 : 1.4;
            else d = goodSpacingCover ? 1.7 : 1.1;
            // For example, db 16, fy 420, fc 30, lambda 1 and good cover give 420 / (2.1 × 5.477)
            // × 16 ≈ 584, above the 300 floor.
            return Math.Max(m.Fy / (d * m.Lambda * sl) * db, 300.0);
        }

        public static double LapClassB(double db, SwMaterial m, bool goodSpacingCover)
        {
            return Math.Max(1.3 * Ld(db, m, goodSpacingCover), 300.0);
        }

        public static double Ldh(double db, SwMaterial m)
        {
            // Takes the largest of the strength-based length, 8 db and 150.
            return Math.Max(0.24 * m.Fy * db / (m.Lambda * Math.Sqrt(m.Fc)), Math.Max(8.0 * db, 150.0));
        }

        public static double Hook90Ext(double db)
        {
            return 12.0 * db;
        }

        public static double Hook135Ext(double db)
        {
            return Math.Max(6.0 * db, 75.0);
        }

        public static double BendDia(double db)
        {
            // Bars up to 25 bend around 6 db; larger bars use 8 db.
            return db <= 25.0 ? 6.0 * db : 8.0 * db;
        }

        public static double AshOverS(double bc, double ag, double ach, SwMaterial m)
        {
            // Required confinement area per unit spacing: the larger of the two expressions times
            // the core dimension bc; the first grows as ag/ach rises above 1.
            double a = 0.3 * (ag / ach - 1.0) * m.Fc / m.Fyt;
            double b = 0.09 * m.Fc / m.Fyt;
            return Math.Max(a, b) * bc;
        }

        public static double MaxTieSpacing(double leastDim, double dbLong, double hx)
        {
            // The hx limit is clamped to 100..150: hx 200 gives 150, hx 350 gives 100, and hx 500
            // gives 50, raised to 100.
            double a = 100.0 + (350.0 - hx) / 3.0;
            if (a > 150.0) a = 150.0;
            if (a < 100.0) a = 100.0;
            return Math.Min(Math.Min(leastDim / 3.0, 6.0 * dbLong), a);
        }
    }

    public static class SwSteel
    {
        /// <summary>
        /// Spreads rhoV over 40 equal slices, each becoming a bar at the slice centre. When a
        /// boundary element is given, slices centred within lbe of either end are skipped and
        /// replaced by four bars per end.
        /// </summary>
        public static List<SwBar> Smeared(SwGeometry g, double rhoV, double asBePerEnd, double lbe)
        {
            var bars = new List<SwBar>();
            // For example, lw 3000 gives 75-wide slices centred at 37.5, 112.5 and so on.
            double slice = g.Lw / 40.0;
            for (int k = 0; k < 40; k++)
            {
                double y = (k + 0.5) * slice;
                if (asBePerEnd > 0.0 && lbe > 0.0 && (y < lbe || y > g.Lw - lbe)) continue;
                double a = rhoV * g.T * slice;
                if (a > 0.0) bars.Add(new SwBar { Y = y, As = a });
            }
            if (asBePerEnd > 0.0 && lbe > 0.0)
            {
                double y0 = g.Edge;
                // When lbe is below 2 × Edge, y1 is raised to Edge and all four bars sit at one
                // position.
                double y1 = Math.Max(lbe - g.Edge, g.Edge);
                for (int k = 0; k < 4; k++)
                {
                    // The bars run evenly from Edge to lbe - Edge, each carrying a quarter of
                    // asBePerEnd and mirrored at lw - y for the other end.
                    double y = y0 + (y1 - y0) * k / 3.0;
                    bars.Add(new SwBar { Y = y, As = asBePerEnd / 4.0 });
                    bars.Add(new SwBar { Y = g.Lw - y, As = asBePerEnd / 4.0 });
                }
            }
            return bars;
        }

        public static List<double> DistributedY(SwGeometry g, SwProvided p)
        {
            var ys = new List<double>();
            double span = g.Lw - 2.0 * g.Edge;
            // Lw 3000, Edge 60 and SpV 200 give a span of 2880 and ceil(14.4) + 1 = 16 bars, 192
            // apart. The 1e-9 keeps an exact multiple from rounding up, and n of at least 2 keeps
            // n - 1 nonzero.
            int n = Math.Max(2, (int)Math.Ceiling(span / Math.Max(p.SpV, 1.0) - 1e-9) + 1);
            bool bounded = p.BeBars > 0 && p.BeLen > 0.0;
            for (int i = 0; i < n; i++)
            {
                double y = g.Edge + span * i / (n - 1);
                // Positions inside BeLen at either end are dropped, because BoundaryY places the
                // boundary bars there.
                if (bounded && (y < p.BeLen || y > g.Lw - p.BeLen)) continue;
                ys.Add(y);
            }
            return ys;
        }

        public static int BoundaryColumns(SwProvided p)
        {
            // Curtains is clamped to 1 or 2; 6 or 5 boundary bars in 2 curtains both make 3
            // columns.
            int curt = Math.Max(1, Math.Min(p.Curtains, 2));
            return Math.Max(1, (int)Math.Ceiling((double)p.BeBars / curt));
        }

        public static List<double> BoundaryY(SwGeometry g, SwProvided p)
        {
            var ys = new List<double>();
            if (p.BeBars <= 0 || !(p.BeLen > 0.0)) return ys;
            int cols = BoundaryColumns(p);
            double y0 = g.Edge;
            double y1 = Math.Max(p.BeLen - g.Edge, g.Edge);
            for (int i = 0; i < cols; i++)
                ys.Add(cols == 1 ? 0.5 * (y0 + y1) : y0 + (y1 - y0) * i / (cols - 1));
            return ys;
        }

        public static List<SwBar> Actual(SwGeometry g, SwProvided p)
        {
            var bars = new List<SwBar>();
            double aV = SwProvided.BarArea(p.DiaV);

            foreach (double y in DistributedY(g, p))
                bars.Add(new SwBar { Y = y, As = p.Curtains * aV });

            var colY = BoundaryY(g, p);
            if (colY.Count > 0)
            {
                double aBe = SwProvided.BarArea(p.BeDia);
                // Each end's BeBars are split evenly over the columns and mirrored, so the wall
                // holds 2 × BeBars boundary bars.
                double perCol = p.BeBars * aBe / colY.Count;
                foreach (double y in colY)
                {
                    bars.Add(new SwBar { Y = y, As = perCol });
                    bars.Add(new SwBar { Y = g.Lw - y, As = perCol });
                }
            }
            return bars;
        }

        public static double Total(List<SwBar> bars)
        {
            double s = 0.0;
            foreach (var b in bars) s += b.As;
            return s;
        }
    }
}
