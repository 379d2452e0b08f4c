/*
 * Estimates the shear carried by inclined (bent-up) longitudinal bars so it can be subtracted from
 * section shear before stirrups are designed. AmsLiveBeamBentUpParams holds the on/off flag,
 * resistance factor, permitted angle window and cap share, and its presets differ only in Enabled
 * and φ. ComputeVbKN turns bar area, yield strength and angle into a capped Vb, and ReduceVuKN,
 * called from Aci318BeamStrength.ShearAndTorsion, removes it from Vu. AreaMm2, AlphaDegFromDelta
 * and EstimateAutoBentUp prepare the area and angle inputs.
 */
using System;

namespace MIBEZO
{
    /// <summary>
    /// Beam bent-up (inclined) flexural bars — Shadow “INCLINED REBARS”:
    /// Vb = φ·Av·Fy·sin(α), with α limited to [30°, 60°].
    /// Reduces section shear Vu before transverse reinforcement design.
    /// </summary>
    public struct AmsLiveBeamBentUpParams
    {
        public bool Enabled;
        public double Phi;
        public double AlphaMinDeg;
        public double AlphaMaxDeg;
        public double MaxShareOfSteelShear;

        /// <summary>
        /// Disabled carries the same values as the ACI/Syrian preset, so turning on Enabled alone
        /// gives working defaults.
        /// </summary>
        public static AmsLiveBeamBentUpParams Disabled
        {
            get
            {
                return new AmsLiveBeamBentUpParams
                {
                    Enabled = false,
                    Phi = 0.90,
                    AlphaMinDeg = 30.0,
                    AlphaMaxDeg = 60.0,
                    MaxShareOfSteelShear = 2.0 / 3.0
                };
            }
        }

        public static AmsLiveBeamBentUpParams AciOrSyrianDefault()
        {
            return new AmsLiveBeamBentUpParams
            {
                Enabled = true,
                Phi = 0.90,
                AlphaMinDeg = 30.0,
                AlphaMaxDeg = 60.0,
                MaxShareOfSteelShear = 2.0 / 3.0
            };
        }

        /// <summary>SP 63.13330 preset with <c>φ = 1.0</c>.</summary>
        public static AmsLiveBeamBentUpParams Sp63Default()
        {
            return new AmsLiveBeamBentUpParams
            {
                Enabled = true,
                Phi = 1.0,
                AlphaMinDeg = 30.0,
                AlphaMaxDeg = 60.0,
                MaxShareOfSteelShear = 2.0 / 3.0
            };
        }
    }

    public static class AmsLiveBeamBentUpShear
    {
        public static double AreaMm2(int nBars, double diameterMm)
        {
            if (nBars < 1 || diameterMm < 1.0) return 0.0;
            return nBars * Math.PI * diameterMm * diameterMm / 4.0;
        }

        /// <summary>α = atan(|dz|/|dx|) in degrees, typical 30°–60°.</summary>
        public static double AlphaDegFromDelta(double dxM, double dzM)
        {
            double adx = Math.Abs(dxM);
            double adz = Math.Abs(dzM);
            // Zero length gives 0° and a vertical delta gives 90°, both outside the default
            // 30°–60° window, so ComputeVbKN returns 0 for them.
            if (adx < 1e-9 && adz < 1e-9) return 0.0;
            if (adx < 1e-9) return 90.0;
            return Math.Atan(adz / adx) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Vb in kN, capped at MaxShareOfSteelShear·(0.65√f_c − 0.35·f_ct)·0.85·bw·d.
        /// </summary>
        public static double ComputeVbKN(
            double avMm2,
            double fyMPa,
            double alphaDeg,
            AmsLiveBeamBentUpParams p,
            double fcMPa,
            double widthMm,
            double effectiveDepthMm)
        {
            if (!p.Enabled || avMm2 < 1.0 || fyMPa < 1.0) return 0.0;
            // Angles outside the window (1e-6° slack) give no contribution instead of being
            // clamped.
            if (alphaDeg + 1e-6 < p.AlphaMinDeg || alphaDeg - 1e-6 > p.AlphaMaxDeg)
                return 0.0;

            double alpha = alphaDeg * Math.PI / 180.0;
            double s = Math.Sin(alpha);
            if (s < 1e-6) return 0.0;

            double phi = p.Phi > 0.0 ? p.Phi : 0.90;
            // Two 16 mm bars (402 mm²), fy = 420, 45°, φ = 0.9: 0.9·402·420·0.707 ≈ 107 500 N.
            double vbNewton = phi * avMm2 * fyMPa * s; // N
            double vbKN = vbNewton / 1000.0;
            if (vbKN < 0.0) vbKN = 0.0;

            double bw = widthMm > 1.0 ? widthMm : 1.0;
            double d = effectiveDepthMm > 1.0 ? effectiveDepthMm : 1.0;
            // Unset width or depth fall back to 1 mm, shrinking the cap to nearly zero; unset fc
            // takes 20 MPa.
            double fc = fcMPa > 1.0 ? fcMPa : 20.0;
            double ftMPa = 0.65 * Math.Sqrt(fc);
            double fctMPa = 0.23 * Math.Sqrt(fc);
            // fc = 25, bw = 300, d = 500: (3.25 − 0.35·1.15)·0.85·150 000 ≈ 363 kN, times 2/3
            // gives a 242 kN cap, so the 107.5 kN above passes unchanged.
            double vuMax = (ftMPa - 0.35 * fctMPa) * 0.85 * bw * d; // N
            double vuMaxKN = vuMax / 1000.0;
            if (vuMaxKN < 0.0) vuMaxKN = 0.0;

            double cap = p.MaxShareOfSteelShear > 0.0 ? p.MaxShareOfSteelShear : 2.0 / 3.0;
            double maxVb = cap * vuMaxKN;
            if (vbKN > maxVb) vbKN = maxVb;

            return vbKN;
        }

        /// <summary>Design section shear after subtracting Vb (same sign as Vu).</summary>
        public static double ReduceVuKN(double vuKN, double vbKN)
        {
            if (vbKN < 0.0) vbKN = 0.0;
            // Vb only reduces the magnitude: Vu = −150, Vb = 40 gives −110, and Vb beyond |Vu|
            // gives zero.
            double sgn = vuKN < 0.0 ? -1.0 : 1.0;
            double rem = Math.Abs(vuKN) - vbKN;
            if (rem < 0.0) rem = 0.0;
            return sgn * rem;
        }

        /// <summary>Rule-of-thumb area for UI preview (2 bars, 45°).</summary>
        public static void EstimateAutoBentUp(
            int nBars,
            double diameterMm,
            out double avMm2,
            out double alphaDeg)
        {
            int n = nBars;
            // Counts below 1 or above 2 become 2, so only 1 or 2 bars are used; diameter defaults
            // to 12 mm and the angle is fixed at 45°.
            if (n < 1) n = 2;
            if (n > 2) n = 2;
            double d = diameterMm > 0 ? diameterMm : 12.0;
            avMm2 = AreaMm2(n, d);
            alphaDeg = 45.0;
        }
    }
}
