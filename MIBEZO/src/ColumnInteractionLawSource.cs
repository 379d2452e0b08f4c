/*
 * Builds the concrete stress-block law for the P-M interaction diagram from the code pack selected
 * by Globals.codeNo, and sizes tie spacing for a shear demand. Sp63 uses a mapped concrete
 * strength with β and axial cap equal to 1, while the other codes use 0.85 f'c, a β that depends
 * on strength, and a cap of 0.80 or 0.85. TieSpacingM has a matching Sp63 branch and a basic
 * concrete-shear branch for the other codes.
 */
using System;

namespace MIBEZO
{
    /// <summary>
    /// Concrete law + simplified tied-column axial compression cap for the
    /// P-M interaction diagram (from calculation code pack).
    /// </summary>
    public static class ColumnInteractionLawSource
    {
        /// <summary>
        /// <paramref name="ties"/> = true → tied-column compression φ;
        /// false → spiral φ.
        /// </summary>
        public static ColumnInteractionLaw ForConcrete(double fcMPa, bool ties)
        {
            ColumnDesignCodePack code = ColumnDesignCodePack.FromGlobals();
            ColumnInteractionLaw law = default(ColumnInteractionLaw);
            law.PhiTension = code.PhiTension > 0 ? code.PhiTension : 0.9;
            law.PhiCompression = ties
                ? (code.PhiCompressionTies > 0 ? code.PhiCompressionTies : 0.65)
                : (code.PhiCompressionSpiral > 0 ? code.PhiCompressionSpiral : 0.75);
            law.StrainCu = code.ConcreteCrushingStrain > 0 ? code.ConcreteCrushingStrain : 0.003;
            law.UsesSp63Block = code.Kind == ColumnDesignCodeKind.Sp63;

            if (law.UsesSp63Block)
            {
                double rb, gb;
                // A strength of 1 MPa or less, or a failed mapping, falls back to 0.85 f'c, with
                // negative input treated as 0.
                if (fcMPa > 1.0 && BeamRcCodeBridge.TryMapConcrete(fcMPa, out rb, out gb))
                    law.ConcreteStress = rb;
                else
                    law.ConcreteStress = 0.85 * Math.Max(fcMPa, 0.0);
                law.Beta = 1.0;
                law.AxialCap = 1.0;
            }
            else
            {
                double beta = 0.85;
                // β falls linearly above 27.58 MPa and is held between 0.65 and 0.85: 35 MPa gives
                // 0.85 − 0.00727 × 7.42 ≈ 0.796, while 60 MPa computes ≈ 0.614 and is raised to
                // 0.65.
                if (fcMPa > 27.58) beta = 0.85 - 0.00727 * (fcMPa - 27.58);
                if (beta < 0.65) beta = 0.65;
                if (beta > 0.85) beta = 0.85;
                law.Beta = beta;
                law.ConcreteStress = 0.85 * Math.Max(fcMPa, 0.0);
                // axial cap: 0.80 for tied, 0.85 for spiral columns
                law.AxialCap = ties ? 0.80 : 0.85;
            }
            return law;
        }

        /// <summary>
        /// Required tie spacing (m) for a shear demand (kN); 0 when ties are not
        /// needed for shear.
        /// </summary>
        public static double TieSpacingM(double vuKn, double bMm, double dMm,
            double fcMPa, double fyMPa, double tieDiaMm, int legs)
        {
            // Non-positive shear, tie diameter, width or depth returns 0; non-positive legs count
            // as 2, and a yield strength of 1 MPa or less is taken as 420.
            if (vuKn <= 0 || tieDiaMm <= 0 || bMm <= 0 || dMm <= 0) return 0;
            int Av = legs > 0 ? legs : 2;
            double Ash = Av * Math.PI * tieDiaMm * tieDiaMm / 4.0;    // mm²
            double fyt = fyMPa > 1 ? fyMPa : 420;
            ColumnDesignCodeKind kind = ColumnDesignCodeKind.Aci318;
            try { kind = (ColumnDesignCodeKind)Globals.codeNo; } catch { kind = ColumnDesignCodeKind.Aci318; }

            if (kind == ColumnDesignCodeKind.Sp63)
            {
                double rb, gb;
                double rs, rsc, rsw;
                // If either mapping fails or the mapped stirrup strength is below 1, a fixed 0.05
                // m is returned; an infinite or NaN required qsw gives the same result.
                if (!(BeamRcCodeBridge.TryMapConcrete(fcMPa, out rb, out gb)
                    && BeamRcCodeBridge.TryMapRebar(fyt, out rs, out rsc, out rsw))
                    || rsw < 1.0)
                    return 0.05;
                double qSw = Sp63Design.RequiredQsw(Math.Abs(vuKn) * 1000.0, 0.0, bMm, dMm, rb, gb);
                if (double.IsPositiveInfinity(qSw) || double.IsNaN(qSw)) return 0.05;
                if (qSw <= 0) return 0;
                double sMm = Ash * rsw / qSw;
                if (double.IsNaN(sMm) || double.IsInfinity(sMm) || sMm < 50) sMm = 50;
                return Math.Round(sMm / 1000.0, 3);
            }

            // For Vu 200 kN, b 300, d 450, f'c 25, fy 420 and two 10 mm legs: Ash ≈ 157.1 mm² and
            // Vc = 114 750 N; 0.75·Vc < 200 000 N, so Vs ≈ 151 917 N and s ≈ 195 mm, returned as
            // 0.195 m.
            double cfc = fcMPa > 1 ? fcMPa : 25;
            double vc = 0.17 * Math.Sqrt(cfc) * bMm * dMm;            // N (ACI basic)
            if (vuKn * 1000 <= 0.75 * vc) return 0;
            double vs = vuKn * 1000 / 0.75 - vc;                      // N
            if (vs <= 0) return 0;
            double s = Ash * fyt * dMm / vs;                          // mm
            if (double.IsNaN(s) || double.IsInfinity(s) || s < 50) s = 50;
            return Math.Round(s / 1000.0, 3);
        }
    }
}
