/*
 * Computes the equivalent lateral force base shear coefficient Cs for a load pattern by switching
 * on the integer code held in its ASCE settings. Each branch reads fields of the pattern's ASCE
 * and Euro parameter objects, often using a field under a meaning other than its name, and
 * delegates spectrum shapes to SpectrumFunctionBuilders. The result also says how to spread the
 * shear over height: a power law with exponent K, or a concentrated top force given as a fraction
 * of the base shear. Small helpers map site-class strings to soil factors or shape indices.
 * SelfCheck runs worked cases through Near and returns the joined failure messages.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// Equivalent lateral force base shear coefficient Cs = V / W per seismic code,
    /// together with the vertical distribution exponent and top-force fraction.
    /// </summary>
    internal static class SeismicElf
    {
        /// <summary>ELF for a load pattern: base shear coefficient plus how to spread it.</summary>
        public static ElfForces Evaluate(StructuralLoadPattern lp, double T)
        {
            // The period is clamped to 0.01 so that the later divisions by T and by T squared stay
            // finite; a period of zero is treated as a very stiff structure.
            if (T < 0.01) T = 0.01;
            StructuralQuakeAsce s = lp.Asce;
            StructuralQuakeEuro e = lp.Euro;
            int code = s.ReqCode;
            // These defaults are a power-law spread with K = 1. Branches override Cs, K and the
            // spread mode only where their code needs it.
            var f = new ElfForces { K = 1.0, Spread = ElfSpread.Power };
            // Code 6 returns a zero coefficient at once, with the default spread.
            if (code == 6) { f.Cs = 0; return f; }

            // Codes that the catalog flags go through the ASCE formula, with MinCs001 deciding
            // whether the 0.01 floor applies. Codes 1 and 2 skip this branch, match no later
            // branch, and so end with Cs = 0.
            if (SeismicAutoCatalog.UsesTwoThirdsSds(code) && code != 1
                && code != 2)
            {
                f.Cs = AsceCs(s.SDS, s.SD1, s.TL, s.R, s.I, s.S1, T, SeismicAutoCatalog.MinCs001(code));
                f.K = AsceK(T);
                return f;
            }
            if (code == 24)
            {
                // Here Ss carries the zone factor and the site string is turned into a soil factor
                // by SoilS.
                f.Cs = Ubc94Cs(s.Ss, SoilS(s.Siteclass), s.I, s.R, T);
                f.Spread = ElfSpread.TopForce;
                f.FtFraction = UbcFtFraction(T);
                return f;
            }
            if (code == 15)
            {
                f.Cs = Ec8Cs(e.GroundAcc, e.SoilFactor, e.SpectrumTb, e.SpectrumTc, e.SpectrumTd,
                    e.q, e.Beta, e.Lambda, T);
                return f;
            }
            if (code == 11)
            {
                // The Ss field is passed as the plateau amplification f0, and the importance
                // factor comes from the ASCE object rather than the Euro one.
                f.Cs = NtcCs(e.GroundAcc, e.SoilFactor, s.Ss, e.SpectrumTb, e.SpectrumTc, e.SpectrumTd,
                    e.q, e.Beta, e.Lambda, s.I, T);
                return f;
            }
            if (code == 19)
            {
                double sa = SpectrumFunctionBuilders.Is1893SaOverG(T, SoilIndex(s.Siteclass), false);
                double Rr = s.R > 1e-6 ? s.R : 1;
                double Iind = s.I > 1e-6 ? s.I : 1;
                f.Cs = (s.Ss / 2.0) * (Iind / Rr) * sa;
                f.K = 2.0;
                return f;
            }
            if (code == 10)
            {
                double sa = SpectrumFunctionBuilders.Is1893SaOverG(T, SoilIndex(s.Siteclass), true);
                double Rr = s.R > 1e-6 ? s.R : 1;
                double Iind = s.I > 1e-6 ? s.I : 1;
                f.Cs = (s.Ss / 2.0) * (Iind / Rr) * sa;
                f.K = 2.0;
                return f;
            }
            if (code == 8)
            {
                double alpha = SpectrumFunctionBuilders.ChineseAlpha(s.Ss, s.S1, s.TL, T);
                // The R field is used as a multiplier, so Cs = alpha times Rr; for example, 0.16
                // times 0.85 gives 0.136. S1 is passed to ChineseDelta as the characteristic
                // period Tg.
                double Rr = s.R > 1e-6 ? s.R : 0.85; // repurposed Rd
                f.Cs = alpha * Rr;
                f.Spread = ElfSpread.TopForce;
                f.FtFraction = ChineseDelta(T, s.S1);
                return f;
            }
            if (code == 7)
            {
                // S1 is read as Z, Fa as Sp and Ss as a further multiplier, so Cs = Z times Ss
                // times C(T) times Sp, all over R.
                int index = AsSite(s.Siteclass);
                double c = SpectrumFunctionBuilders.As1170Shape(index, T);
                double Z = s.S1 > 1e-8 ? s.S1 : 1;
                double Sp = s.Fa > 1e-8 ? s.Fa : 1;
                double Rr = s.R > 1e-6 ? s.R : 1;
                f.Cs = Z * s.Ss * c * Sp / Rr;
                f.K = AsceK(T);
                return f;
            }
            if (code == 14)
            {
                // S1 is read as Z, TL as R and Fa as Np (default 0.7). The ductility mu ramps
                // linearly from 1 at T = 0 up to Rr at T = 0.7; for example, Rr = 4 and T = 0.35
                // give mu = 1 + 3 × 0.5 = 2.5.
                int index = NzsSite(s.Siteclass);
                double c = SpectrumFunctionBuilders.NzsShape(index, T);
                double Z = s.S1 > 1e-8 ? s.S1 : 1;
                double R = s.TL > 1e-8 ? s.TL : 1;
                double Np = s.Fa > 1e-8 ? s.Fa : 0.7;
                double Rr = s.R > 1e-6 ? s.R : 1;
                double mu = T >= 0.7 ? Rr : 1 + (Rr - 1) * T / 0.7;
                if (mu < 1) mu = 1;
                f.Cs = c * s.Ss * Z * R * Np / mu;
                f.Spread = ElfSpread.TopForce;
                // A fixed 8% top force applies only above 0.7 s.
                f.FtFraction = T > 0.7 ? 0.08 : 0;
                return f;
            }
            if (code == 22 || code == 13)
            {
                // Both codes share NbccCs, which picks the ordinate builder by code, and both use
                // the UBC top-force fraction.
                f.Cs = NbccCs(code, s, T);
                f.Spread = ElfSpread.TopForce;
                f.FtFraction = UbcFtFraction(T);
                return f;
            }
            if (code == 21)
            {
                double a = SpectrumFunctionBuilders.Nbcc95Ordinate(s.Ss, s.S1, s.Fa, T);
                double Rr = s.R > 1e-6 ? s.R : 1;
                double Iind = s.I > 1e-6 ? s.I : 1;
                f.Cs = a * Iind / Rr;
                f.Spread = ElfSpread.TopForce;
                f.FtFraction = UbcFtFraction(T);
                return f;
            }
            if (code == 16)
            {
                // The O field is passed as the short-period reduction factor d.
                f.Cs = TscCs(s.SDS, s.SD1, s.TL, s.R, s.O, s.I, T);
                return f;
            }
            // Any code not matched above gets a zero coefficient.
            f.Cs = 0;
            return f;
        }

        /// <summary>Distribution exponent k: 1 up to T = 0.5, 2 from T = 2.5, linear between.</summary>
        public static double AsceK(double T)
        {
            if (T <= 0.5) return 1;
            if (T >= 2.5) return 2;
            // For example, T = 1.5 gives 1 + 1/2 = 1.5.
            return 1 + (T - 0.5) / 2;
        }

        /// <summary>Cs = SDS*I/R capped at SD1*I/(R*T) up to TL and
        /// SD1*TL*I/(R*T*T) beyond. Floor: 0.044 SDS I, optionally at least 0.01,
        /// and 0.5 S1 I/R for S1 >= 0.6.</summary>
        public static double AsceCs(double sds, double sd1, double tl, double r,
            double ie, double s1, double t, bool floor001)
        {
            // Non-positive inputs fall back to neutral values (r and ie to 1, tl to 8), so the
            // divisions below never hit zero.
            if (r < 1e-6) r = 1;
            if (ie < 1e-6) ie = 1;
            if (t < 1e-6) t = 1e-6;
            if (tl < 1e-6) tl = 8;
            double cs = sds * ie / r;
            // Worked case: SDS 1, SD1 0.4, R 8, T 0.5 gives cs = 0.125 and cap = 0.4/(8 × 0.5) =
            // 0.1, so the result is 0.1.
            double cap = t <= tl ? sd1 * ie / (r * t) : sd1 * tl * ie / (r * t * t);
            if (cs > cap) cs = cap;
            double floor = 0.044 * sds * ie;
            if (floor001 && floor < 0.01) floor = 0.01;
            if (s1 >= 0.6)
            {
                double f18 = 0.5 * s1 * ie / r;
                if (floor < f18) floor = f18;
            }
            // The floors are applied after the cap, so a floor wins when it exceeds the cap. For
            // example, SDS 0.1 gives 0.0044, which is raised to 0.01 when floor001 is set.
            if (cs < floor) cs = floor;
            if (cs < 0) cs = 0;
            return cs;
        }

        /// <summary>
        /// C = 1.25 S / T^(2/3) is capped at 2.75. For example, S = 1.2 and T = 0.5 give C ≈ 2.381,
        /// so Z 0.4 with Rw 8 yields about 0.119.
        /// </summary>
        private static double Ubc94Cs(double z, double soil, double ii, double rw, double t)
        {
            if (rw < 1e-6) rw = 1;
            if (ii < 1e-6) ii = 1;
            if (soil < 0.5) soil = 1.0;
            double c = 1.25 * soil / Math.Pow(Math.Max(t, 0.001), 2.0 / 3.0);
            if (c > 2.75) c = 2.75;
            double vmax = z * ii * c / rw;
            double vmin = 0.075 * z * ii;
            // Base shear never drops below 0.075 Z I, whatever the period.
            if (vmax < vmin) vmax = vmin;
            return vmax;
        }

        /// <summary>
        /// S1, S3 and S4 map to 1.0, 1.5 and 2.0. Any other string, including S2 or null, gets 1.2.
        /// </summary>
        private static double SoilS(string site)
        {
            if (site == "S1") return 1.0;
            if (site == "S3") return 1.5;
            if (site == "S4") return 2.0;
            return 1.2;
        }

        /// <summary>EC8 design spectrum Sd(T), times Lambda.
        /// Plateau ag*S*2.5/q; the descending branches are floored at beta*ag.</summary>
        private static double Ec8Cs(double ag, double soil, double tb, double tc, double td,
            double q, double beta, double lambda, double t)
        {
            // These guards give q and lambda a default of 1 and tb a default of 0.15. They then
            // push tc and td up so that tb <= tc <= td, which keeps the four branches in order. At
            // t = 0 the rising branch starts from ag·S·2/3.
            if (q < 1e-6) q = 1;
            if (lambda < 1e-8) lambda = 1;
            if (tb < 1e-6) tb = 0.15;
            if (tc < tb) tc = tb;
            if (td < tc) td = tc;
            double sd;
            if (t <= tb)
                sd = ag * soil * (2.0 / 3.0 + t / tb * (2.5 / q - 2.0 / 3.0));
            else if (t <= tc)
                sd = ag * soil * 2.5 / q;
            else if (t <= td)
            {
                // For example, ag 0.4, S 1.2, q 2, tc 0.5 and t 1 give 0.6 × 0.5 = 0.3, which is
                // above a floor of 0.2 × 0.4 = 0.08.
                sd = ag * soil * 2.5 / q * (tc / t);
                double floor = beta * ag;
                if (sd < floor) sd = floor;
            }
            else
            {
                sd = ag * soil * 2.5 / q * (tc * td / (t * t));
                double floor = beta * ag;
                if (sd < floor) sd = floor;
            }
            if (sd < 0) sd = 0;
            return sd * lambda;
        }

        /// <summary>NTC 2018: plateau ag*S*fo/q; the descending branches are floored
        /// at beta*ag. The result is scaled by Lambda and the importance factor.</summary>
        private static double NtcCs(double ag, double soil, double f0, double tb, double tc, double td,
            double q, double beta, double lambda, double ii, double t)
        {
            // Here f0 below 0.5 falls back to 2.5 and tb to 0.05. The rising branch runs from
            // ag·S/q at t = 0 up to the plateau at tb.
            if (q < 1e-6) q = 1;
            if (f0 < 0.5) f0 = 2.5;
            if (lambda < 1e-8) lambda = 1;
            if (ii < 1e-6) ii = 1;
            if (tb < 1e-6) tb = 0.05;
            if (tc < tb) tc = tb;
            if (td < tc) td = tc;
            double plateau = ag * soil * f0 / q;
            double sd;
            if (t <= tb)
                sd = ag * soil / q * (1 + t / tb * (f0 - 1));
            else if (t <= tc)
                sd = plateau;
            else if (t <= td)
            {
                sd = plateau * (tc / t);
                if (sd < beta * ag) sd = beta * ag;
            }
            else
            {
                sd = plateau * (tc * td / (t * t));
                if (sd < beta * ag) sd = beta * ag;
            }
            if (sd < 0) sd = 0;
            return sd * lambda * ii;
        }

        /// <summary>
        /// The fraction is zero up to 0.7 s and 0.07T above that, capped at 0.25, which is reached
        /// near T = 3.57. For example, T = 1 gives 0.07.
        /// </summary>
        public static double UbcFtFraction(double T)
        {
            if (T <= 0.7) return 0;
            double ft = 0.07 * T;
            if (ft > 0.25) ft = 0.25;
            return ft;
        }

        /// <summary>GB 50011 top additional force fraction delta_n by characteristic period Tg.</summary>
        private static double ChineseDelta(double t, double tg)
        {
            // There is no top force until T exceeds 1.4 Tg (0.49 s for Tg 0.35). For example, Tg
            // 0.55 and T = 1 give 0.08 + 0.01 = 0.09.
            if (tg < 0.05) tg = 0.05;
            if (t <= 1.4 * tg) return 0;
            double d;
            if (tg <= 0.35) d = 0.08 * t + 0.07;
            else if (tg <= 0.55) d = 0.08 * t + 0.01;
            else d = 0.08 * t - 0.02;
            if (d < 0) d = 0;
            return d;
        }

        /// <summary>TBDY 2018 design spectral ordinate divided by the period-dependent
        /// reduction factor.</summary>
        private static double TscCs(double sds, double sd1, double tl, double r, double d, double ii, double t)
        {
            // A near-zero SDS returns 0 before t0 = SD1/SDS is formed. The ascending branch ends
            // at ta = 0.2 t0.
            if (sds < 1e-8) return 0;
            if (ii < 1e-6) ii = 1;
            if (r < 1e-6) r = 1;
            if (d < 1e-6) d = 1;
            if (tl < 1e-6) tl = 6;
            double t0 = sd1 / sds;
            if (t0 < 1e-4) t0 = 1e-4;
            double ta = 0.2 * t0;
            double sd;
            if (t <= ta) sd = (0.4 + 0.6 * t / ta) * sds;
            else if (t <= t0) sd = sds;
            else if (t <= tl) sd = sd1 / t;
            else sd = sd1 * tl / (t * t);
            double rd = r / ii;
            // The reduction factor interpolates from d at T = 0 to R/I at t0. For example, SDS 1,
            // SD1 0.5, R 8, I 1, d 3 and T 0.25 give delta = 5.5 and v ≈ 0.182.
            double delta = t >= t0 ? rd : d + (rd - d) * (t / t0);
            if (delta < 1) delta = 1;
            double v = sd / delta;
            if (v < 0) v = 0;
            return v;
        }

        /// <summary>NBCC-style Cs = Sa(T)*Cd*I/(Rd*Ro), floored at Sa(4.0) and, for Rd >= 1.5,
        /// capped at 2/3 Sa(0.2)*I/(Rd*Ro).</summary>
        private static double NbccCs(int code, StructuralQuakeAsce s, double t)
        {
            // The ordinate is evaluated three times: at the period, at 4.0 s for the floor, and at
            // 0.2 s for the cap.
            double r = s.R > 1e-6 ? s.R : 1;
            double o = s.O > 1e-6 ? s.O : 1;
            double ie = s.I > 1e-6 ? s.I : 1;
            double cd = s.cd > 1e-8 ? s.cd : 1;
            double sa, sa4, sa02;
            if (code == 13)
            {
                sa = SpectrumFunctionBuilders.Nbcc2015Ordinate(s.Ss, s.S1, s.SDS, s.SD1, s.TL, s.Fa, s.Fv, s.Fv, s.Fv, s.Fv, t);
                sa4 = SpectrumFunctionBuilders.Nbcc2015Ordinate(s.Ss, s.S1, s.SDS, s.SD1, s.TL, s.Fa, s.Fv, s.Fv, s.Fv, s.Fv, 4.0);
                sa02 = SpectrumFunctionBuilders.Nbcc2015Ordinate(s.Ss, s.S1, s.SDS, s.SD1, s.TL, s.Fa, s.Fv, s.Fv, s.Fv, s.Fv, 0.2);
            }
            else
            {
                sa = SpectrumFunctionBuilders.Nbcc2010Ordinate(s.Ss, s.S1, s.SDS, s.SD1, s.Fa, s.Fv, t);
                sa4 = SpectrumFunctionBuilders.Nbcc2010Ordinate(s.Ss, s.S1, s.SDS, s.SD1, s.Fa, s.Fv, 4.0);
                sa02 = SpectrumFunctionBuilders.Nbcc2010Ordinate(s.Ss, s.S1, s.SDS, s.SD1, s.Fa, s.Fv, 0.2);
            }
            // The floor carries Cd but the cap does not.
            double divisor = r * o; // sa/(Rd*Ro)
            double cs = sa * cd * ie / divisor;
            double floor = sa4 * cd * ie / divisor;
            if (cs < floor) cs = floor;
            if (r >= 1.5) // cap at 2/3 Sa(0.2)
            {
                double hi = (2.0 / 3.0) * sa02 * ie / divisor;
                if (cs > hi) cs = hi;
                // The floor is re-applied after the cap, so it wins whenever the cap falls below
                // it.
                if (cs < floor) cs = floor;
            }
            if (cs < 0) cs = 0;
            return cs;
        }

        /// <summary>
        /// "III" or "3" maps to 2, "I" or "1" maps to 0, and anything else maps to 1.
        /// </summary>
        private static int SoilIndex(string site)
        {
            if (site == "III" || site == "3") return 2;
            if (site == "I" || site == "1") return 0;
            return 1;
        }

        /// <summary>
        /// Unrecognised strings, including null, map to index 1.
        /// </summary>
        private static int AsSite(string site)
        {
            if (site == "Ae") return 0;
            if (site == "Ce") return 2;
            if (site == "De") return 3;
            if (site == "Ee") return 4;
            return 1;
        }

        /// <summary>
        /// Unrecognised strings map to index 0.
        /// </summary>
        private static int NzsSite(string site)
        {
            if (site == "C") return 1;
            if (site == "D") return 2;
            if (site == "E") return 3;
            return 0;
        }

        /// <summary>Hand-computable worked checks; returns the failures, empty when all pass.</summary>
        public static string SelfCheck()
        {
            // The failure messages are appended, so several can be reported in one run.
            string fail = "";
            // ASCE 7-05: SDS*I/R capped at SD1*I/(R*T)
            fail += Near("ASCE 7-05", AsceCs(1.0, 0.4, 8, 8, 1, 0.2, 0.5, true), 0.1);
            // ASCE 7-02 without the 0.01 floor, ASCE 7-05 with it
            fail += Near("ASCE 7-02 floor", AsceCs(0.1, 0.02, 8, 8, 1, 0.1, 2.0, false), 0.0044);
            fail += Near("ASCE 7-05 floor", AsceCs(0.1, 0.02, 8, 8, 1, 0.1, 2.0, true), 0.01);
            // IS 1893 plateau Sa/g = 2.5 => 0.036 * 2.5 = 0.09
            fail += Near("IS 2016", 0.036 * SpectrumFunctionBuilders.Is1893SaOverG(0.2, 0, true), 0.09);
            // GB50011 plateau alpha_max = 0.16, Rd = 0.85 => Cs = 0.136
            fail += Near("Chinese", SpectrumFunctionBuilders.ChineseAlpha(0.16, 0.35, 0.05, 0.2) * 0.85, 0.136);
            // UBC 94: S2, Ss 0.4, Rw 8, T 0.5 => 0.4 * (1.5/0.5^(2/3)) / 8
            StructuralLoadPattern lp = new StructuralLoadPattern();
            lp.Asce.ReqCode = 24;
            lp.Asce.Ss = 0.4; lp.Asce.Siteclass = "S2"; lp.Asce.I = 1; lp.Asce.R = 8;
            double don = 1.5 / Math.Pow(0.5, 2.0 / 3.0);
            // This goes through the Evaluate dispatch. The S2 site string falls to SoilS's default
            // of 1.2, so 1.25 × 1.2 gives the 1.5 used for the expected value.
            fail += Near("UBC 94", Evaluate(lp, 0.5).Cs, 0.4 * don / 8);
            // EC8 plateau: ag*S*2.5/q = 0.4*1.2*2.5/2 = 0.6
            fail += Near("EC8", Ec8Cs(0.4, 1.2, 0.15, 0.5, 2.0, 2.0, 0.2, 1.0, 0.3), 0.6);
            // NTC 2018 plateau ag*S*fo/q = 0.15*1.0*2.5/3 = 0.125
            fail += Near("NTC", NtcCs(0.15, 1.0, 2.5, 0.133, 0.4, 2.2, 3.0, 0.2, 1.0, 1.0, 0.3), 0.125);
            // GB50011: delta = 0.08T+0.07 for Tg=0.35, T=1 => 0.15
            fail += Near("delta", ChineseDelta(1.0, 0.35), 0.15);
            // k for T=1 => 1+0.5/2 = 1.25
            fail += Near("k", AsceK(1.0), 1.25);
            // AS 1170.4 plateau shape 2.94
            double ch = SpectrumFunctionBuilders.As1170Shape(1, 0.2);
            fail += Near("AS Ch", ch, 2.94);
            // The expected value is 0.08 × 2.94 × 0.77 / 2.
            fail += Near("AS Cd", 0.08 * ch * 0.77 / 2, 0.090552);
            return fail;
        }

        private static string Near(string name, double got, double want)
        {
            // The tolerance is relative (1e-4 × |want|) above magnitude 1 and an absolute 1e-4
            // below it, so small expected values such as 0.0044 are compared to within 1e-4.
            if (Math.Abs(got - want) <= 1e-4 * Math.Max(1, Math.Abs(want))) return "";
            return name + " got " + got.ToString("G6") + " want " + want.ToString("G6") + "; ";
        }
    }
}
