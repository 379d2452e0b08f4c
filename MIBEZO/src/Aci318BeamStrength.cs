/*
 * Sizes beam transverse steel for combined shear and torsion, and longitudinal steel for circular
 * or pipe sections in flexure, working in N and mm after converting kN and kN·m inputs.
 * ShearAndTorsion takes section dimensions from AmsLiveBeamRc.TrySectionCore and lowers the shear
 * demand by any bent-up bar force through AmsLiveBeamBentUpShear.ReduceVuKN. TryCircleFlexure
 * bisects the compression depth using AmsLiveBeamRc.ConcreteCap. Unusable or overstressed sections
 * are reported with −1 steel areas, or with false for unusable flexure inputs, rather than by
 * throwing.
 */
using System;

namespace MIBEZO
{
    /// <summary>
    /// Kernel‑direct ACI 318‑14 beam checks.
    /// </summary>
    public static class Aci318BeamStrength
    {
        /// <summary>ACI 318‑14 §21.2.1 flexure/shear strength‑reduction factor.</summary>
        public const double Phi = 0.75;

        /// <summary>λ = 1 (normal‑weight concrete) — folded into every equation.</summary>
        public const double Lambda = 1.0;

        /// <summary>
        /// Combined ACI 318‑14 shear + torsion of record
        /// (ACI §22.5.10.5 + §9.3.4.3 + §9.5.2 + §22.7 + §9.3.5.2).
        /// Av,min = max(0.062·√fc, 0.35)·b_w·s/fy, plus the §22.7
        /// thin‑walled equivalent‑tube torsion check.
        /// </summary>
        public static AmsLiveBeamVTResult ShearAndTorsion(AmsLiveBeamShearInput input, double bentUpVbKN)
        {
            // Every early exit sets AstShear and AstTotal to −1 as the failure signal; fields not
            // yet assigned keep their defaults.
            AmsLiveBeamVTResult r = default(AmsLiveBeamVTResult);

            double bw, d, acp, pcp, aOh, pOh;
            if (!AmsLiveBeamRc.TrySectionCore(input, out bw, out d, out acp, out pcp, out aOh, out pOh))
            {
                r.AstShear = -1.0;
                r.AstTotal = -1.0;
                return r;
            }

            double fc = input.Fc;
            // A yield strength of 1 MPa or less becomes 0 so the check below rejects it; an unset
            // spacing defaults to 100 mm, and every area below is per that spacing.
            double fy = input.Fy > 1.0 ? input.Fy : 0.0;
            double s = input.SpacingMm > 0.0 ? input.SpacingMm : 100.0;
            if (fc < 1.0 || fy < 1.0)
            {
                r.AstShear = -1.0;
                r.AstTotal = -1.0;
                return r;
            }
            double srtc = Math.Sqrt(fc);
            // vu, with bent-up force removed, drives the steel demand; vuNet keeps the full shear
            // for the combined shear–torsion stress check further down.
            double vu = Math.Abs(AmsLiveBeamBentUpShear.ReduceVuKN(input.ShearKN, bentUpVbKN)) * 1000.0;
            double vuNet = Math.Abs(input.ShearKN) * 1000.0;

            // Example: bw = 300, d = 500, fc = 25 MPa gives vc = 0.17·5·300·500 = 127 500 N; vs is
            // the steel-shear ceiling used only in the section-size limit.
            double vc = 0.17 * srtc * bw * d;
            double vs = 0.66 * srtc * bw * d;
            // Same example with s = 100 and fy = 420: max(0.31, 0.35)·300·100/420 = 25 mm².
            double avMin = Math.Max(0.062 * srtc, 0.35) * bw * s / fy;

            if (vu > Phi * (vc + vs) + 0.001)
            {
                r.AstShear = -1.0;
                r.AstTotal = -1.0;
                return r;
            }

            double astShear;
            // Steel is needed only above φ·Vc; Vu = 150 kN gives (200 000 − 127 500)·100/(420·500)
            // ≈ 34.5 mm² per 100 mm.
            if (vu > Phi * vc)
                astShear = (vu / Phi - vc) * s / (fy * d);
            else
                astShear = 0.0;
            if (astShear < 0.0) astShear = 0.0;

            // §22.7 — threshold torsion and equivalent‑tube torsion design.
            double tu = Math.Abs(input.TorsionKNm) * 1.0e6;
            double tcr = 0.083 * srtc * (acp * acp) / pcp;
            r.ThresholdTorsionKNm = Phi * tcr / 1.0e6;
            bool torsionRequired = tu > Phi * tcr + 0.001;
            r.TorsionRequired = torsionRequired;

            double at = 0.0;
            if (torsionRequired)
            {
                // A0 = 0.85·Aoh; at is per stirrup leg over spacing s, which is why the total
                // later adds 2·at.
                double a0 = 0.85 * aOh;
                at = tu * s / (2.0 * a0 * Phi * fy);
                if (at < 0.0) at = 0.0;
                r.At = at;
                double atS = at / s;
                double al = atS * pOh;
                double s6 = 0.175 * bw / fy;
                // Al is raised to this minimum, itself floored at zero, with At/s in it taken no
                // lower than 0.175·bw/fy.
                double s7raw = 0.42 * srtc * acp / fy - Math.Max(atS, s6) * pOh;
                if (s7raw < 0.0) s7raw = 0.0;
                if (al < s7raw) al = s7raw;
                r.Al = al;

                // Uses the unreduced shear; exceeding the limit fails the section with −1 markers,
                // while At, Al and the threshold torsion stay filled in.
                double vTor = Math.Sqrt(Sq(vuNet / (bw * d)) + Sq(tu * pOh / (1.7 * aOh * aOh)));
                if (vTor > Phi * (vc / (bw * d) + 0.66 * srtc) + 1.0e-6)
                {
                    r.AstShear = -1.0;
                    r.AstTotal = -1.0;
                    return r;
                }
            }

            // Without torsion, a shear of 50 N or less leaves both results at zero.
            bool needStirrup = torsionRequired || vu > 50.0;
            double astM = astShear;
            // Without torsion AstShear is raised to Av,min; with torsion AstShear stays the pure
            // shear demand and only the total astShear + 2·at is checked against Av,min.
            if (!torsionRequired && needStirrup && astM < avMin)
                astM = avMin;
            r.AstShear = astM;
            double astDesign = torsionRequired ? astShear + 2.0 * at : astM;
            if (needStirrup && astDesign < avMin) astDesign = avMin;
            r.AstTotal = astDesign;
            return r;
        }

        /// <summary>
        /// Flexure of a circular or pipe section by bisection on the compression
        /// depth; false when the inputs are unusable.
        /// </summary>
        public static bool TryCircleFlexure(AmsLiveBeamFlexureInput input, out AmsLiveBeamFlexureResult result)
        {
            result = default(AmsLiveBeamFlexureResult);
            double fc = input.Fc;
            double fy = input.Fy;
            if (fc < 1.0 || fy < 1.0) return false;
            double width = input.HeightMm > 1.0 ? input.HeightMm : input.WidthMm;
            if (width < 1.0) return false;

            double tf = 0.0;
            // A pipe ("P") takes TfMm, else TwMm, as wall thickness; a thickness under 1 mm or at
            // least half the diameter reverts to 0.
            if ((input.SectionType ?? "") == "P")
            {
                tf = input.TfMm > 1.0 ? input.TfMm : input.TwMm;
                if (tf < 1.0 || tf * 2.0 >= width) tf = 0.0;
            }

            bool moment = input.MomentKNm >= 0.0;
            // Positive moment puts tension at the bottom; tension-side cover sets d (40 mm when
            // unset), compression-side cover serves the compression steel.
            double coverD = moment ? input.CoverBottomMm : input.CoverTopMm;
            if (coverD < 1.0) coverD = 40.0;
            double dTens = width - coverD;
            if (dTens < 1.0) return false;

            double beta1 = 0.85;
            // fc = 35 MPa gives 0.85 − 0.00727·7.42 ≈ 0.796.
            if (fc > 27.58) beta1 = 0.85 - 0.00727 * (fc - 27.58);
            if (beta1 > 0.85) beta1 = 0.85;
            if (beta1 < 0.65) beta1 = 0.65;
            const double ey = 0.003;
            // cb = 0.003/0.008·d = 0.375·d.
            double cb = (ey / (ey + 0.005)) * dTens;
            double aBal = beta1 * cb;
            double my = Math.Abs(input.MomentKNm) * 1.0e6;

            double lo = 0.0, hi = width * 0.98, cU = 0.0, mcap = 0.0;
            // 48 halvings of [0, 0.98·diameter] move cU toward where mcap meets the demand; if
            // mcap stays short, cU ends near the upper bound.
            for (int it = 0; it < 48; it++)
            {
                cU = 0.5 * (lo + hi);
                double cc, alc;
                AmsLiveBeamRc.ConcreteCap(width, tf, cU, out cc, out alc);
                double zC = dTens - alc;
                if (zC < 1.0) zC = 1.0;
                mcap = 0.765 * cc * fc * zC; // 0.9·0.85·f_c·Ac·z_c
                if (mcap < my) lo = cU; else hi = cU;
            }

            double cuMin = BeamAsMin(1, fy, fc, width, dTens);
            bool doublyF = cU > aBal + 0.5 || mcap + 1.0 < my;

            double asTop, asBot;
            if (!doublyF)
            {
                double cc, alc;
                AmsLiveBeamRc.ConcreteCap(width, tf, cU, out cc, out alc);
                double zC = dTens - alc;
                if (zC < 1.0) zC = 1.0;
                asBot = my / (0.9 * fy * zC);
                asTop = cuMin;
            }
            else
            {
                double cc, alc;
                // Concrete is capped at the aBal depth; its moment m1L takes tension steel at
                // lever zCL, and the remainder m2L forms a compression/tension steel couple at
                // lever dPrime.
                AmsLiveBeamRc.ConcreteCap(width, tf, aBal, out cc, out alc);
                double zCL = dTens - alc;
                if (zCL < 1.0) zCL = 1.0;
                double m1L = 0.765 * cc * fc * zCL;
                double m2L = my - m1L;
                double coverC = moment ? input.CoverTopMm : input.CoverBottomMm;
                if (coverC < 1.0) coverC = coverD;
                double dPrime = dTens - coverC;
                double csby = aBal / beta1;
                // Compression steel stress comes from the strain at the compression cover with c =
                // aBal/β1, switching to Es·0.003 when Es is given and never above fy.
                double fy2 = 600.0 * ((csby - coverC) / csby);
                if (input.Es > 1.0) fy2 = input.Es * ey * ((csby - coverC) / csby);
                if (fy2 > fy) fy2 = fy;
                if (dPrime < 1.0 || fy2 < 1.0 || m2L < 0.0)
                {
                    asBot = -1.0;
                    asTop = -1.0;
                }
                else
                {
                    asTop = m2L / (0.9 * fy2 * dPrime);
                    double asBot1 = m1L / (0.9 * fy * zCL);
                    double asBot2 = m2L / (0.9 * fy * dPrime);
                    asBot = asBot1 + asBot2;
                }
            }

            // Only positive areas are lifted to the minimum, so the −1 failure marker survives.
            if (asBot > 0.0 && asBot < cuMin) asBot = cuMin;
            if (asTop > 0.0 && asTop < cuMin) asTop = cuMin;

            // For negative moment the tension and compression areas swap faces.
            if (input.MomentKNm >= 0.0) { result.AsTop = asTop; result.AsBot = asBot; }
            else { result.AsTop = asBot; result.AsBot = asTop; }
            return true;
        }

        private static double BeamAsMin(int isbeam, double fy, double fc, double b, double d)
        {
            // Other isbeam values take the larger ratio; fc = 25, fy = 420 gives max(0.00298,
            // 0.00328)·b·d.
            if (isbeam == 2) return 0.0018 * b * (d + 0.0);
            double eq211 = 0.25 * Math.Sqrt(fc) / fy;
            double eq212 = 1.3755 / fy;
            return Math.Max(eq211, eq212) * b * d;
        }

        private static double Sq(double x) { return x * x; }
    }
}
