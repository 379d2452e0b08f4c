/*
 * Implements SP 63 reinforced-concrete checks in consistent units of N, mm and MPa, so MPa × mm²
 * gives N and N × mm gives N·mm. TryGetConcrete and TryGetRebar turn class and grade text into
 * design strengths; XiR and AlphaR turn Rs into the compression-zone limits fed to the flexure,
 * capacity and column methods. BeamRequiredAsFlanged falls back to BeamRequiredAs, RequiredQsw
 * searches stirrup intensity by calling ShearCheck repeatedly, and ColumnCheckRectSymmetric uses
 * RandomEccentricity plus an eta the caller supplies, for example from Eta. No method keeps state.
 */
using System;

namespace MIBEZO
{
    /// <summary>
    /// SP 63.13330 strength formulas for reinforced concrete members.
    /// Table 8.1 rebar values are in MPa; function results are in N and N·mm.
    /// </summary>
    public static class Sp63Design
    {
        /// <summary>
        /// Steel modulus in MPa; together with EpsB2 it sets the yield-strain ratio inside XiR.
        /// </summary>
        public const double Es = 200000.0;
        public const double EpsB2 = 0.0035;
        // SP 63 armature-side phi(B2)/phi(B1), not the anchor phi coefficient.
        public const double PhiB1 = 0.30;
        /// <summary>
        /// Also the upper clamp on relative eccentricity in Eta, just as PhiB1 also enters Eta's
        /// beta.
        /// </summary>
        public const double PhiB2 = 1.50;
        public const double PhiSw = 0.75;

        public static bool TryGetConcrete(string cls, out double Rb, out double Rbt)
        {
            Rb = 0.0;
            Rbt = 0.0;
            if (string.IsNullOrEmpty(cls)) return false;
            // Strips Latin B and Cyrillic В and turns a decimal comma into a point, so "b25"
            // becomes "25" and "В12,5" becomes "12.5"; an unmatched class returns false with both
            // strengths zero.
            string key = cls.Trim().ToUpperInvariant().Replace("B", "").Replace("В", "").Replace(",", ".");
            switch (key)
            {
                case "10": Rb = 6.0; Rbt = 0.56; return true;
                case "12.5": Rb = 7.5; Rbt = 0.66; return true;
                case "15": Rb = 8.5; Rbt = 0.75; return true;
                case "20": Rb = 11.5; Rbt = 0.90; return true;
                case "25": Rb = 14.5; Rbt = 1.05; return true;
                case "30": Rb = 17.0; Rbt = 1.15; return true;
                case "35": Rb = 19.5; Rbt = 1.30; return true;
                case "40": Rb = 22.0; Rbt = 1.40; return true;
                case "45": Rb = 25.0; Rbt = 1.50; return true;
                case "50": Rb = 27.5; Rbt = 1.60; return true;
                case "55": Rb = 30.0; Rbt = 1.70; return true;
                case "60": Rb = 33.0; Rbt = 1.80; return true;
                default: return false;
            }
        }

        public static bool TryGetRebar(string grade, bool useAmendment1, out double Rs, out double Rsc, out double Rsw)
        {
            Rs = 0.0; Rsc = 0.0; Rsw = 0.0;
            if (string.IsNullOrEmpty(grade)) return false;
            // Maps Cyrillic А to Latin A and removes spaces, so "а 400" becomes "A400"; only three
            // grades are known, and A400 takes 340 MPa with useAmendment1 and 350 MPa without.
            string key = grade.Trim().ToUpperInvariant().Replace("А", "A").Replace(" ", "");
            switch (key)
            {
                case "A240":
                    Rs = 210.0; Rsc = 210.0; Rsw = 170.0; return true;
                case "A400":
                    Rs = Rsc = useAmendment1 ? 340.0 : 350.0; Rsw = 280.0; return true;
                case "A500":
                    Rs = Rsc = 435.0; Rsw = 300.0; return true;
                default:
                    return false;
            }
        }

        /// <summary>SP 63.13330.2012 rectangular-section flexural boundary (xi_R).</summary>
        public static double XiR(double Rs, double seismicFactor = 1.0)
        {
            // Example with A500 (Rs 435): 435/200000/0.0035 ≈ 0.621, so xiR = 0.8/1.621 ≈ 0.493
            // before the seismic factor.
            double denom = 1.0 + Rs / Es / EpsB2;
            return seismicFactor * 0.8 / denom;
        }

        public struct TorsionDemand
        {
            /// <summary>True when T exceeds B_max.</summary>
            public bool SectionFail;
            public double TransverseFaceMm2;   // A_sw / s on the b2-direction faces
            public double LongitudinalFaceMm2; // A_l on the b1-direction faces
        }

        /// <summary>
        /// Torsion demand and cross-section check.
        /// T is N·mm, N is N, dimensions are mm, concrete strengths are MPa.
        /// z1/z2 are centre-line dimensions of the perpendicular perimeters.
        /// </summary>
        public static TorsionDemand RequiredTorsion(double tNmm, double rb, double rs, double rsw,
            double spacingMm, double z1, double z2, double bSmall, double hLarge)
        {
            var d = new TorsionDemand();
            // Torque at or below 1 N·mm, or any lever arm, steel strength or spacing under 1,
            // yields zero demand rather than a failure.
            if (tNmm <= 1.0 || z1 < 1.0 || z2 < 1.0 || rs < 1.0 || rsw < 1.0 || spacingMm < 1.0)
                return d;

            // Example: rb 14.5, b 300, h 500 gives 0.1·14.5·300²·500 = 65.25e6 N·mm; invalid
            // concrete strength or section sizes are also reported as SectionFail.
            double bMax = 0.1 * rb * bSmall * bSmall * hLarge;
            if (rb < 1.0 || bSmall < 1.0 || hLarge < 1.0 || tNmm > bMax)
            {
                d.SectionFail = true;
                return d;
            }

            // Example z1 240, z2 440, T 20e6, s 100, rsw 300, rs 435: lambda = 240/1120 ≈ 0.214,
            // swShare ≈ 1e7/22629 ≈ 442 N/mm, transverse area ≈ 147 mm² per spacing and
            // longitudinal area ≈ 20e6/(435·440) ≈ 104 mm².
            double lambda = z1 / (2.0 * z2 + z1);
            if (lambda < 1e-8) lambda = 1e-8;
            double swShare = 0.5 * tNmm / (lambda * z1 * z2);
            d.TransverseFaceMm2 = swShare * spacingMm / rsw;
            d.LongitudinalFaceMm2 = tNmm / (rs * z2);
            if (d.TransverseFaceMm2 < 0.0) d.TransverseFaceMm2 = 0.0;
            if (d.LongitudinalFaceMm2 < 0.0) d.LongitudinalFaceMm2 = 0.0;
            return d;
        }

        /// <summary>SP 63 Formula 6.9: area of flexural compression.</summary>
        public static double AlphaR(double xiR)
        {
            return xiR * (1.0 - 0.5 * xiR);
        }

        /// <summary>Approximate minimum flexural percentage from slenderness lambda.</summary>
        public static double MuMin(double slenderness)
        {
            // Linear between 0.1% at slenderness 17 and 0.25% at 87; for example 52 gives 0.001 +
            // 35·0.0015/70 = 0.00175.
            if (slenderness <= 17.0) return 0.001;
            if (slenderness >= 87.0) return 0.0025;
            return 0.001 + (slenderness - 17.0) * (0.0025 - 0.001) / 70.0;
        }

        /// <summary>
        /// Ok stays false and Message says why when inputs are invalid or the section cannot be
        /// designed; As, AsComp and AsMin are mm², X is mm.
        /// </summary>
        public sealed class FlexureResult
        {
            public bool Ok;
            public double AlphaM;
            public double AlphaR;
            public double XiR;
            public double Xi;
            public double X;
            public double As;
            public double AsComp;
            public double AsMin;
            public string Message = "";
        }

        /// <summary>
        /// SP 63 Chapter 6.2 Formula 6.9 only. aComp is the distance from the
        /// compression bar axis to the compressed edge.
        /// </summary>
        public static FlexureResult BeamRequiredAs(double M, double b, double h0, double aComp,
            double Rb, double Rs, double Rsc, double xiR)
        {
            var r = new FlexureResult();
            r.XiR = xiR;
            r.AlphaR = AlphaR(xiR);
            // MuMin(0) is always 0.1%, and it is set before validation, so even a rejected result
            // carries AsMin.
            r.AsMin = MuMin(0.0) * b * h0;
            if (b <= 0.0 || h0 <= 0.0 || Rb <= 0.0 || Rs <= 0.0) { r.Message = "invalid input"; return r; }
            double absM = Math.Abs(M);
            // Example: M 150e6, b 300, h0 460, Rb 14.5: alphaM = 150e6/920.46e6 ≈ 0.163, below
            // alphaR ≈ 0.372 for xiR 0.493, so xi = 1 − √(1 − 0.326) ≈ 0.179, x ≈ 82 mm and As ≈
            // 4350·82.3/435 ≈ 823 mm². Taking |M| gives hogging and sagging the same area.
            r.AlphaM = absM / (Rb * b * h0 * h0);
            if (r.AlphaM <= r.AlphaR)
            {
                r.Xi = 1.0 - Math.Sqrt(1.0 - 2.0 * r.AlphaM);
                r.X  = r.Xi * h0;
                r.As = Rb * b * r.X / Rs;
                r.AsComp = 0.0;
            }
            else
            {
                if (aComp <= 0.0 || aComp >= h0 || Rsc <= 0.0)
                { r.Message = "alpha_m > alpha_R and no valid compression steel position"; return r; }
                // Past alphaR the zone is held at xiR·h0; the moment beyond alphaR·Rb·b·h0² goes
                // to compression steel on the lever h0 − aComp, and As balances the concrete block
                // plus that steel force.
                r.Xi = xiR; r.X = xiR * h0;
                r.AsComp = (absM - r.AlphaR * Rb * b * h0 * h0) / (Rsc * (h0 - aComp));
                r.As = (xiR * Rb * b * h0 + Rsc * r.AsComp) / Rs;
                if (r.AsComp > r.As)
                { r.Message = "compression steel exceeds tension steel - enlarge section"; return r; }
            }
            if (r.As < r.AsMin) r.As = r.AsMin; // minimum flexural reinforcement
            r.Ok = true;
            return r;
        }

        /// <summary>
        /// SP 63 flexural design for a T/Г beam when flange and web are meaningfully
        /// different. If the flange can resist M, equivalent rectangle is bf x h0.
        /// Otherwise the flange part is subtracted and the web (bw) is designed.
        /// </summary>
        public static FlexureResult BeamRequiredAsFlanged(double M, double bf, double bw, double h0,
            double hf, double aComp, double Rb, double Rs, double Rsc, double xiR,
            bool flangeInCompression)
        {
            double bw2 = bw > 1.0 ? bw : bf;
            if (!flangeInCompression || bf <= bw2 + 1.0 || hf <= 1.0)
                return BeamRequiredAs(M, bw2, h0, aComp, Rb, Rs, Rsc, xiR);

            if (h0 <= hf)
                return BeamRequiredAs(M, bf, h0, aComp, Rb, Rs, Rsc, xiR);

            // First try the full flange width; if that needs no compression steel and the zone
            // stays within hf plus a small tolerance, the neutral axis lies in the flange and the
            // rectangle bf × h0 is the answer.
            var rr = BeamRequiredAs(M, bf, h0, aComp, Rb, Rs, Rsc, xiR);
            if (rr.Ok && rr.AsComp <= 1e-6 && rr.X <= hf + 1e-3)
                return rr;

            var r = new FlexureResult();
            r.XiR = xiR;
            r.AlphaR = AlphaR(xiR);
            r.AsMin = MuMin(0.0) * bw2 * h0;
            if (bw2 <= 0.0 || h0 <= 0.0 || Rb <= 0.0 || Rs <= 0.0)
            { r.Message = "invalid flanged input"; return r; }

            double absM = Math.Abs(M);
            // Overhang force and its moment about the tension steel; e.g. bf 800, bw 300, hf 100,
            // h0 460, Rb 14.5 give mf = 14.5·500·100·410 ≈ 297.25e6 N·mm and asFlange = 725000/435
            // ≈ 1667 mm².
            double mf = Rb * (bf - bw2) * hf * (h0 - 0.5 * hf);
            double asFlange = Rb * (bf - bw2) * hf / Rs;
            double mw = absM - mf;

            if (mw <= 0.0)
            {
                double arm = h0 - 0.5 * hf;
                r.As = arm > 1.0 ? absM / (Rs * arm) : asFlange;
                if (r.As > asFlange) r.As = asFlange;
                if (r.As < r.AsMin) r.As = r.AsMin;
                r.X = hf;
                r.Ok = true;
                return r;
            }

            // The web carries only the remaining moment mw on width bw2, and asFlange is added to
            // As in both branches below.
            r.AlphaM = mw / (Rb * bw2 * h0 * h0);
            if (r.AlphaM <= r.AlphaR)
            {
                r.Xi = 1.0 - Math.Sqrt(1.0 - 2.0 * r.AlphaM);
                r.X  = r.Xi * h0;
                r.As = Rb * bw2 * r.X / Rs + asFlange;
                r.AsComp = 0.0;
            }
            else
            {
                if (aComp <= 0.0 || aComp >= h0 || Rsc <= 0.0)
                { r.Message = "flanged alpha_m > alpha_R and no valid compression steel"; return r; }
                r.Xi = xiR; r.X = xiR * h0;
                r.AsComp = (mw - r.AlphaR * Rb * bw2 * h0 * h0) / (Rsc * (h0 - aComp));
                r.As = (xiR * Rb * bw2 * h0 + Rsc * r.AsComp) / Rs + asFlange;
                if (r.AsComp > r.As)
                { r.Message = "compression steel exceeds tension steel - enlarge section"; return r; }
            }
            if (r.As < r.AsMin) r.As = r.AsMin;
            r.Ok = true;
            return r;
        }

        /// <summary>Reverse of the above: moment capacity of the provided reinforcement.</summary>
        public static double BeamCapacity(double As, double AsComp, double b, double h0, double aComp,
            double Rb, double Rs, double Rsc, double xiR)
        {
            if (As <= 0.0 || b <= 0.0 || h0 <= 0.0) return 0.0;
            // x comes from force balance of the given steel; e.g. As 823, no compression steel, b
            // 300, Rb 14.5, Rs 435 gives x ≈ 82.3 mm and M ≈ 4350·82.3·418.85 ≈ 150e6 N·mm,
            // recovering the moment of the BeamRequiredAs example.
            double x = (Rs * As - Rsc * AsComp) / (Rb * b);
            double xMax = xiR * h0;
            // When compression steel is present but x is under 2·aComp, capacity is the larger of
            // the tension force on the arm to the compression bars and a concrete-only block sized
            // from As.
            if (AsComp > 0.0 && x < 2.0 * aComp)
            {
                // Double/compression reinforcement SP 63.13330 ch.6.2:
                // use the larger of tension-steel capacity and concrete-only capacity.
                double m1 = Rs * As * (h0 - aComp);
                double xLim = Math.Min(Rs * As / (Rb * b), xMax);
                double m2 = Rb * b * xLim * (h0 - 0.5 * xLim);
                return Math.Max(m1, m2);
            }
            if (x > xMax) x = xMax;
            if (x < 0.0) x = 0.0;
            return Rb * b * x * (h0 - 0.5 * x) + Rsc * AsComp * (h0 - aComp);
        }

        /// <summary>
        /// SP 63 Formula 8.50: strut capacity and inclined-crack capacity.
        /// Q/Qsw/q are N and N/mm.
        /// </summary>
        public sealed class ShearResult
        {
            public bool Ok;
            public bool StrutOk;
            public bool InclinedOk;
            public bool SpacingOk;
            public bool QswCounted;
            public double StrutCapacity;   // phi_b1 * Rb * b * h0
            public double Qsw_q;           // Rsw * Asw / sw [N/mm]
            public double GoverningC;      // projection of the most critical crack [mm]
            public double Qb;              // concrete contribution [N]
            public double Qsw;             // stirrup contribution [N]
            public double QAtC;            // shear at the critical crack [N]
            public double Capacity;        // Qb + Qsw
            public double Utilisation;
            public double SwMax;
            public double SwDetailingMax;
        }

        public static ShearResult ShearCheck(double Q, double q, double b, double h0,
            double Rb, double Rbt, double Rsw, double Asw, double sw,
            double cMaxFactor = 3.0)
        {
            var r = new ShearResult();
            double absQ = Math.Abs(Q);
            // Example: 0.3·14.5·300·460 = 600300 N for a 300 × 460 section with Rb 14.5.
            r.StrutCapacity = PhiB1 * Rb * b * h0;
            r.StrutOk = absQ <= r.StrutCapacity;
            r.Qsw_q = (sw > 0.0 && Asw > 0.0) ? Rsw * Asw / sw : 0.0;
            // SP 63 only counts Qsw when q_sw >= 0.25 * Rbt * b.
            r.QswCounted = r.Qsw_q >= 0.25 * Rbt * b;
            // With Rbt 1.05 and b 300 the threshold is 78.75 N/mm; below it stirrups add nothing
            // to Capacity, though Qsw_q is still reported.
            double qswForCapacity = r.QswCounted ? r.Qsw_q : 0.0;

            // SP 63 inclined-crack service limits Qb between 0.5 Rbt b h0
            // and 2.5 Rbt b h0.
            double qbMin = 0.5 * Rbt * b * h0;
            double qbMax = 2.5 * Rbt * b * h0;

            // Find the crack projection that minimizes demand - capacity.
            double minMargin = double.MaxValue;
            const int steps = 200;
            // Scans 201 projections from h0 to cMaxFactor·h0; a factor at or below 1 puts every
            // step at c = h0.
            double cEnd = Math.Max(1.0, cMaxFactor) * h0;
            for (int i = 0; i <= steps; i++)
            {
                double c = h0 + (cEnd - h0) * i / steps;
                // qb falls as 1/c: at c = 2·h0 = 920 with Rbt 1.05 and b 300 it is 472.5·230 ≈
                // 108675 N, inside the clamp from 72450 to 362250; the stirrup length cw stays
                // between h0 and 2·h0, and distributed load q lowers the shear at c.
                double qb = PhiB2 * Rbt * b * h0 * h0 / c;
                if (qb < qbMin) qb = qbMin;
                if (qb > qbMax) qb = qbMax;
                double cw = Math.Min(Math.Max(c, h0), 2.0 * h0);
                double qsw = PhiSw * qswForCapacity * cw;
                double shearAtC = absQ - Math.Abs(q) * c;
                double margin = qb + qsw - shearAtC;
                if (margin < minMargin)
                {
                    minMargin = margin;
                    r.GoverningC = c;
                    r.Qb = qb;
                    r.Qsw = qsw;
                    r.QAtC = shearAtC;
                    r.Capacity = qb + qsw;
                }
            }
            r.InclinedOk = minMargin >= 0.0;
            // All reported components come from the single least-margin projection kept by the
            // scan.
            r.Utilisation = r.Capacity > 0.0 ? Math.Max(0.0, r.QAtC) / r.Capacity : double.PositiveInfinity;
            r.SwMax = absQ > 0.0 ? Rbt * b * h0 * h0 / absQ : double.PositiveInfinity;
            bool shearReinForceRequired = absQ > qbMin;
            r.SwDetailingMax = MaxStirrupSpacing(h0, shearReinForceRequired);
            r.SpacingOk = sw <= 0.0 || (sw <= r.SwMax && sw <= r.SwDetailingMax);
            r.Ok = r.StrutOk && r.InclinedOk && r.SpacingOk;
            return r;
        }

        /// <summary>Stirrup demand q_sw [N/mm] so inclined-crack capacity covers Q.</summary>
        public static double RequiredQsw(double Q, double q, double b, double h0, double Rb, double Rbt)
        {
            double absQ = Math.Abs(Q);
            if (absQ > PhiB1 * Rb * b * h0) return double.PositiveInfinity; // strut failure
            // Rsw 1, Asw 0 and sw 1 give q_sw = 0, so this tests concrete alone; the later calls
            // pass the trial value as Rsw with Asw = sw = 1 so q_sw equals it directly.
            if (ShearCheck(absQ, q, b, h0, Rb, Rbt, 1.0, 0.0, 1.0).InclinedOk) return 0.0;
            // The first SP 63 stirrup condition requires Qsw >= 0.25 * Rbt * b.
            double lo = 0.25 * Rbt * b, hi = Math.Max(lo * 2.0, 10.0 * absQ / h0);
            if (ShearCheck(absQ, q, b, h0, Rb, Rbt, lo, 1.0, 1.0).InclinedOk) return lo;
            for (int iter = 0; iter < 100; iter++)
            {
                double mid = 0.5 * (lo + hi);
                // hi only moves to values that passed, narrowing toward the smallest passing q_sw
                // until the bracket is within one millionth of hi or 100 halvings are done.
                if (ShearCheck(absQ, q, b, h0, Rb, Rbt, mid, 1.0, 1.0).InclinedOk) hi = mid; else lo = mid;
                if (hi - lo < 1e-6 * hi) break;
            }
            return hi;
        }

        /// <summary>SP 63 maximum transverse-reinforcement spacing for shear.</summary>
        public static double MaxStirrupSpacing(double h0, bool shearReinforcementRequired)
        {
            // Example h0 460: min(230, 300) = 230 mm when stirrups are required, else min(345,
            // 500) = 345 mm.
            return shearReinforcementRequired
                ? Math.Min(0.5 * h0, 300.0)
                : Math.Min(0.75 * h0, 500.0);
        }

        /// <summary>SP 63 Formula 8.21 random eccentricity factor.</summary>
        public static double RandomEccentricity(double l, double h)
        {
            // Example l 3000, h 400: max(5, 13.3, 10) = 13.3 mm.
            return Math.Max(Math.Max(l / 600.0, h / 30.0), 10.0);
        }

        /// <summary>SP 63 Formula 8.13 longitudinal buckling factor eta.</summary>
        public static double Eta(double N, double l0, double Eb, double I, double Is,
            double e0, double h, double phiL)
        {
            // e0/h is clamped to [0.15, 1.5] and phiL to [1, 2] before forming beta; e.g. e0/h
            // under 0.15 with phiL 1 gives beta = 0.15/0.45 ≈ 0.333. N = 0.5·Ncr gives eta = 2.
            double epsilon = e0 / h;
            if (epsilon < 0.15) epsilon = 0.15;
            if (epsilon > PhiB2) epsilon = PhiB2;
            if (phiL < 1.0) phiL = 1.0;
            if (phiL > 2.0) phiL = 2.0;
            double beta = 0.15 / (phiL * (PhiB1 + epsilon));
            double critical = beta * Eb * I + 140000.0 * Is;
            double ncr = Math.PI * Math.PI * critical / (l0 * l0);
            if (Math.Abs(N) >= ncr) return double.PositiveInfinity; // Euler failure
            return 1.0 / (1.0 - Math.Abs(N) / ncr);
        }

        public sealed class ColumnResult
        {
            public bool Ok;
            public double Ea;
            public double E0;
            public double Eta;
            public double E;
            public double X;
            public double Xi;
            public double XiR;
            public double NE;
            public double Capacity;
            public double Utilisation; // NE / Capacity, <= 1 OK
            public string Message = "";
        }

        /// <summary>
        /// Compression column check ONLY (if N<=0 the effect is too small relative to
        /// moment and you should verify as a bending member instead). Symmetric
        /// rectangular section.
        /// </summary>
        public static ColumnResult ColumnCheckRectSymmetric(double N, double M,
            double b, double h, double a, double AsFace, double Rb, double Rs, double Rsc,
            double l, double eta, double xiR)
        {
            var r = new ColumnResult();
            double h0 = h - a;
            if (N <= 0.0 || b <= 0.0 || h0 <= a) { r.Message = "only compression (N > 0) with valid geometry is handled"; return r; }
            r.XiR = xiR;
            r.Ea = RandomEccentricity(l, h);
            // The larger of actual and random eccentricity governs, and eta below 1 is raised to
            // 1; an infinite eta from Eta makes NE infinite, so Ok ends false.
            r.E0 = Math.Max(Math.Abs(M) / N, r.Ea);
            r.Eta = eta < 1.0 ? 1.0 : eta;
            // Adding half the distance between bar axes refers the eccentricity to the tension
            // steel, about which both NE and Capacity are taken.
            r.E = r.E0 * r.Eta + 0.5 * (h0 - a);
            // SP 63 Formula 8.22: large eccentricity, x comes from moment equilibrium.
            double x = (N + Rs * AsFace - Rsc * AsFace) / (Rb * b);
            if (x > xiR * h0)
            {
                x = (N + Rs * AsFace * (1.0 + xiR) / (1.0 - xiR) - Rsc * AsFace)
                    / (Rb * b + 2.0 * Rs * AsFace / (h0 * (1.0 - xiR)));
            }
            if (x > h0) x = h0; // fully compressed section
            r.X = x; r.Xi = x / h0;
            // Continuing with M 100e6 and eta 1: E0 = 100, E = 100 + 0.5·320 = 260 mm, NE = 260e6
            // N·mm, while the concrete block alone gives 5800·172.4·273.8 ≈ 274e6 N·mm.
            r.NE = N * r.E;
            r.Capacity = Rb * b * x * (h0 - 0.5 * x) + Rsc * AsFace * (h0 - a);
            r.Utilisation = r.Capacity > 0.0 ? r.NE / r.Capacity : double.PositiveInfinity;
            r.Ok = r.NE <= r.Capacity;
            return r;
        }
    }
}
