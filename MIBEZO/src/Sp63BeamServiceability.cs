/*
 * Computes immediate and long-term midspan deflection and crack width for a rectangular beam
 * section under a service moment, working in millimetres, N·mm and MPa. Both public checks first
 * validate the input, then map concrete strength to service tensile strength and modulus through
 * TryServiceConcrete. They then estimate the cracking moment from the gross section and call
 * CrackedSection for neutral-axis depth, lever arm and ψs. Deflection turns the curvature from
 * Curvature into Δ, while CrackWidth derives a bar spacing and steel stress. On rejected input
 * each check returns its result object without setting Computed.
 */
using System;

namespace MIBEZO
{
    /// <summary>
    /// SP 63.13330 beam serviceability checks for the AMS Live beam solver.
    /// Self-contained: formulas, no external project files.
    ///
    /// Deflection uses the curvature of the section:
    ///   uncracked  φ = M / (Eb·Ig)
    ///   cracked    φ = M·ψs / (Es·As·z·(h₀ − x))
    ///   Δ = (5/48)·φ·L²
    /// The long-term value repeats this with the concrete modulus divided by 3.5.
    /// Crack width:
    ///   Wk = 0.7·ψs·σs·s / Es,  σs = M / (As·z)
    /// </summary>
    public static class Sp63BeamServiceability
    {
        public const double PhiBcr = 2.5;
        /// <summary>
        /// Crack-width limit used when the input gives no positive WmaxMm.
        /// </summary>
        public const double CrackLimitMm = 0.30;

        public static AmsLiveBeamDeflectionResult Deflection(AmsLiveBeamDeflectionInput input)
        {
            var result = new AmsLiveBeamDeflectionResult();
            double L = input.SpanMm;
            double h = input.HeightMm;
            double b = input.WidthMm;
            // Converts the moment from kN·m to N·mm and takes its magnitude, so sagging and
            // hogging moments are treated alike.
            double mAbs = Math.Abs(input.MomentKNm) * 1e6;

            if (L < 50.0 || h < 50.0 || b < 20.0 || mAbs < 1.0 || input.FcMPa < 1.0)
                return result;

            double rbtSer, eb;
            if (!TryServiceConcrete(input.FcMPa, out rbtSer, out eb))
                return result;

            double es = input.EsMPa > 1.0 ? input.EsMPa : 2.0e5;
            double cover = input.CoverBotMm > 0.0 ? input.CoverBotMm : 50.0;
            double h0 = h - cover;
            // When the cover leaves less than half the height, h0 falls back to 0.85·h. For
            // example, h=300 with cover 200 gives 100 < 150, so h0 = 255.
            if (h0 < h * 0.5) h0 = h * 0.85;
            // Without bottom steel the check assumes 0.1% of b·h0, floored at 1 mm². For example,
            // b=300 and h0=450 give 135 mm².
            double asTen = input.AsBotMm2 > 0.0 ? input.AsBotMm2 : Math.Max(0.001 * b * h0, 1.0);

            double ig = b * h * h * h / 12.0;
            double wy = b * h * h / 6.0;
            double fbt = rbtSer * 1.3;
            // Cracking moment is 1.3·Rbt,ser·W of the gross rectangle. For example, fc=20 gives
            // Rbt,ser 1.55, and b=300, h=500 give W=12.5e6 mm³, so Mcrc ≈ 25.2 kN·m.
            double mcrc = fbt * wy;
            result.IgMm4 = ig;
            result.McrKNm = mcrc / 1e6;

            double x, z, psi;
            CrackedSection(es, eb, b, h0, asTen, mAbs, mcrc, out x, out z, out psi);

            // Curvatures at service and at the long-term modulus; deflection
            // coefficient = K·L² with K = 5/48.
            double phi = Curvature(mAbs, psi, es, asTen, z, h0 - x,
                                    eb, ig, mAbs <= mcrc);
            double delta = (5.0 / 48.0) * phi * L * L;
            result.DeltaMm = delta;
            // Back-computes the effective inertia from the chosen curvature; for an uncracked
            // section it equals Ig.
            result.IeMm4 = phi > 1e-12 ? mAbs / (eb * phi) : ig;

            double psiCreep = 3.5;
            double ebLong = eb / psiCreep;
            double xL, zL, psiL;
            // The long-term pass repeats the cracked-section analysis with the reduced modulus,
            // which raises αE and deepens the neutral axis. Its curvature then takes ψs as 1.0.
            CrackedSection(es, ebLong, b, h0, asTen, mAbs, mcrc, out xL, out zL, out psiL);
            double phiP = Curvature(mAbs, 1.0, es, asTen, zL, h0 - xL,
                                    ebLong, ig, mAbs <= mcrc);
            result.DeltaLongTermMm = (5.0 / 48.0) * phiP * L * L;

            // The limit ratio defaults to 250 when it is not above 1. The same L/ratio is reported
            // as the long-term limit, and Ok compares only the immediate deflection.
            double limitRatio = input.LimitRatio > 1.0 ? input.LimitRatio : 250.0;
            result.LimitMm = L / limitRatio;
            result.LongTermLimitMm = result.LimitMm;
            result.Ok = result.DeltaMm <= result.LimitMm + 1e-6;
            result.Computed = true;
            return result;
        }

        public static AmsLiveBeamCrackResult CrackWidth(AmsLiveBeamCrackInput input)
        {
            var result = new AmsLiveBeamCrackResult();
            double h = input.HeightMm;
            double b = input.WidthMm;
            double asBot = input.AsBotMm2;
            double mAbs = Math.Abs(input.MomentKNm) * 1e6;

            if (h < 50.0 || b < 20.0 || asBot < 1.0 || mAbs < 1.0 || input.FcMPa < 1.0)
                return result;

            double rbtSer, eb;
            if (!TryServiceConcrete(input.FcMPa, out rbtSer, out eb))
                return result;

            double es = input.EsMPa > 1.0 ? input.EsMPa : 2.0e5;
            double cover = input.CoverBotMm > 0.0 ? input.CoverBotMm : 40.0;
            double h0 = h - cover;
            // Default cover here is 40 mm, against 50 mm in Deflection. A cover that leaves h0
            // below 1 mm returns the result uncomputed.
            if (h0 < 1.0) return result;

            double wx = b * h * h / 6.0;
            double fbt = rbtSer * 1.3;
            double mcrc = fbt * wx;

            double x, z, psi;
            CrackedSection(es, eb, b, h0, asBot, mAbs, mcrc, out x, out z, out psi);
            // Service steel stress is σs = M/(As·z), using the lever arm from the cracked-section
            // analysis.
            double fst = mAbs / (asBot * z);
            result.FsMPa = fst;

            // Effective area of concrete in tension: rectangle below the
            // neutral axis, at least twice the cover, capped at h/2.
            double barD = input.BarDiamMm > 0.0 ? input.BarDiamMm : 14.0;
            double hEff = h - x;
            double minLift = 2.0 * cover;
            if (minLift < 1.0) minLift = 2.0 * barD;
            if (hEff < minLift) hEff = minLift;
            // The h/2 cap runs after the 2·cover floor, so it wins when the two conflict. The
            // 2·barD floor applies only when 2·cover is below 1 mm.
            if (hEff > 0.5 * h) hEff = 0.5 * h;
            double actEff = b * hEff;
            double sMax = 0.5 * (actEff / asBot) * barD;
            if (sMax < 10.0 * barD) sMax = 10.0 * barD;
            if (sMax < 100.0) sMax = 100.0;
            // Spacing is floored at 10 bar diameters and 100 mm, and the 400 mm cap is applied
            // last. For example, b=300, h=500, x=120 gives hEff 380, capped to 250, so Act =
            // 75000. With As 942 and d 20, 0.5·79.6·20 ≈ 796 is capped to 400.
            if (sMax > 400.0) sMax = 400.0;
            result.SpacingMm = sMax;

            double crackWidth = 0.7 * psi * fst * sMax / es;
            result.Wmm = crackWidth;

            double wmax = input.WmaxMm > 0.0 ? input.WmaxMm : CrackLimitMm;
            result.Ok = crackWidth <= wmax + 1e-9;
            result.Computed = true;
            return result;
        }

        /// <summary>
        /// Uses the elastic cracked-section ratio k = √(2αρ+(αρ)²) − αρ, the lever arm z = h0 − x/3
        /// and ψs = 1 − 0.8·Mcrc/M. For example, Es 200000, Eb 30000 and ρ 0.01 give αρ ≈ 0.0667
        /// and k ≈ 0.304.
        /// </summary>
        static void CrackedSection(double es, double eb, double b, double h0,
                                    double asTen, double moment, double mcrc,
                                    out double x, out double z, out double psi)
        {
            double alphaE = es / eb;
            double rho = asTen / (b * h0);
            double term = Math.Sqrt(2.0 * alphaE * rho + alphaE * rho * alphaE * rho) - alphaE * rho;
            // k is kept within 0.05..0.9 and z at least 0.5·h0, so a zero steel ratio or an
            // extreme modulus ratio still gives finite, positive geometry.
            if (term < 0.05) term = 0.05;
            if (term > 0.9) term = 0.9;
            x = term * h0;
            z = h0 - x / 3.0;
            if (z < 0.5 * h0) z = 0.5 * h0;

            psi = 1.0;
            if (moment > 1.0)
                psi = 1.0 - 0.8 * (mcrc / moment);
            // ψs is clamped to 0.2..1. At M = Mcrc it is exactly 0.2, and at M = 2·Mcrc it is 0.6.
            // A moment at or below 1 N·mm leaves it at 1.
            if (psi < 0.2) psi = 0.2;
            if (psi > 1.0) psi = 1.0;
        }

        static double Curvature(double moment, double psi, double es, double asTen,
                                  double z, double h0MinusX, double eb, double ig,
                                  bool uncracked)
        {
            // Uncracked sections use the gross stiffness Eb·Ig and return 0 if either factor is
            // below 1. Cracked sections use the steel stiffness Es·As·z·(h0−x), floored at 1 so
            // the division never fails.
            if (uncracked)
            {
                if (eb < 1.0 || ig < 1.0) return 0.0;
                return moment / (eb * ig);
            }
            double denom = es * asTen * z * h0MinusX;
            if (denom < 1.0) denom = 1.0;
            return moment * psi / denom;
        }

        /// <summary>
        /// Picks the tabled class nearest to 1.25·fc and returns its Rbt,ser and Eb. For example,
        /// fc=20 gives 25, index 2, so 1.55 and 30000. Ties keep the lower class because only a
        /// strictly smaller distance moves the index, so fc=22 gives 27.5 and resolves to 25.
        /// Values beyond the table take its end entries, and below 5 the method fails with both
        /// outputs zero.
        /// </summary>
        public static bool TryServiceConcrete(double fc, out double rbtSer, out double eb)
        {
            rbtSer = 0.0;
            eb = 0.0;
            if (fc < 5.0) return false;

            double fcm = fc * 1.25;
            double[] classes = new double[] { 15, 20, 25, 30, 35, 40, 45, 50, 55, 60 };
            double[] rbt = new double[]     { 1.10, 1.35, 1.55, 1.75, 1.95, 2.10, 2.25, 2.45, 2.60, 2.75 };
            double[] ebs = new double[]     { 24000, 27500, 30000, 32500, 34500, 36000, 37000, 38000, 39000, 39500 };

            int idx = 0;
            double best = Math.Abs(classes[0] - fcm);
            for (int i = 1; i < classes.Length; i++)
            {
                double d = Math.Abs(classes[i] - fcm);
                if (d < best) { best = d; idx = i; }
            }
            rbtSer = rbt[idx];
            eb = ebs[idx];
            return true;
        }
    }
}
