/*
 * Computes column tie limits for the live grid. SoMm and EstimateHxMm turn a tie-leg spacing hx
 * into the So cap. AshOverSRequired and AshOverSProvided compare confinement steel per unit tie
 * spacing. SeismicTieSpacing combines these into one result with separate spacing and Ash
 * verdicts. ClampSpacingM wraps SeismicTieSpacing for callers working in metres, lowering a
 * spacing to the computed maximum. The methods hold no state and, for missing or non-positive
 * inputs, substitute defaults or return zero rather than throwing.
 */
using System;

namespace MIBEZO
{
    /// <summary>
    /// Deterministic serviceability formulas used by the Column Designer live grid.
    /// Covers Hx, So, Ash/s and tie spacing (2800-309 seismic provisions).
    /// </summary>
    public static class AmsLiveColumnServiceability
    {
        /// <summary>So = 100 + (350 - hx) / 3, clamped to 100–150 mm.</summary>
        public static double SoMm(double hxMm)
        {
            // A non-positive hx falls back to 200 mm, which gives So = 100 + 150 / 3 = 150 mm;
            // capping hx at 350 mm gives the lower end, 100 + 0 / 3 = 100 mm.
            double hx = hxMm > 0 ? hxMm : 200.0;
            if (hx > 350.0) hx = 350.0;
            if (hx < 0.0) hx = 0.0;
            double so = 100.0 + (350.0 - hx) / 3.0;
            if (so > 150.0) so = 150.0;
            if (so < 100.0) so = 100.0;
            return so;
        }

        /// <summary>Estimate governing core least dimension hx when not stored per story.</summary>
        public static double EstimateHxMm(double coreLeastMm, int longBarCount)
        {
            // A core under 50 mm returns the same 200 mm default that SoMm uses for missing hx.
            if (coreLeastMm < 50.0) return 200.0;
            // Bars are assumed spread evenly over four faces, rounding up, with at least two per
            // face and at least four bars. For example, 12 bars give (12 + 3) / 4 = 3 per face, so
            // a 300 mm core gives hx = 300 / 2 = 150 mm; 8 bars give 2 per face and hx equals the
            // core.
            int nBarsPerFace = Math.Max(2, (Math.Max(4, longBarCount) + 3) / 4);
            double hx = coreLeastMm / Math.Max(1, nBarsPerFace - 1);
            if (hx > 350.0) hx = 350.0;
            if (hx < 50.0) hx = 50.0;
            return hx;
        }

        /// <summary>Required Ash/s (mm) from 2800-309 (C21.6.4.4a.3 & C21.6.4.4a.4) when Ag, Ach, bc, fc, fyt known.</summary>
        public static double AshOverSRequired(double bcMm, double agMm2, double achMm2, double fcMPa, double fytMPa)
        {
            // Ag is not tested here. If bc, fc, fyt or Ach is below 1, the method returns 0, so
            // any provided Ash/s passes the later comparison.
            if (bcMm < 1.0 || fcMPa < 1.0 || fytMPa < 1.0 || achMm2 < 1.0) return 0.0;
            // Raising the ratio to at least 1 keeps termA from going negative, and termB then
            // governs. Example: Ag 160000, Ach 90000, fc 25, fyt 420 give termA 0.0139 and termB
            // 0.0054, so bc 300 yields 4.17 mm.
            double ratioX = agMm2 / achMm2;
            if (ratioX < 1.0) ratioX = 1.0;
            double termA = 0.30 * (ratioX - 1.0) * fcMPa / fytMPa;
            double termB = 0.09 * fcMPa / fytMPa;
            return Math.Max(termA, termB) * bcMm;
        }

        /// <summary>Provided Ash/s (mm) = number of tie legs × tie bar area / spacing.</summary>
        public static double AshOverSProvided(double tieDiaMm, int legs, double spacingMm)
        {
            if (tieDiaMm < 1.0 || spacingMm < 1.0) return 0.0;
            int nLeg = legs > 0 ? legs : 2;
            // Example: two legs of 10 mm ties at 100 mm spacing give 2 × 78.54 / 100 = 1.57 mm.
            double barArea = Math.PI * tieDiaMm * tieDiaMm / 4.0;
            return nLeg * barArea / spacingMm;
        }

        public static AmsLiveColumnSeismicTieResult SeismicTieSpacing(AmsLiveColumnSeismicTieInput input)
        {
            var result = new AmsLiveColumnSeismicTieResult();
            double hnet = input.LeastDimMm;
            // A least dimension under 50 mm returns with Computed false, which makes ClampSpacingM
            // leave its spacing unchanged.
            if (hnet < 50.0) return result;
            double barDb = input.LongBarDiamMm > 0 ? input.LongBarDiamMm : 14.0;
            double barDt = input.TieDiamMm > 0 ? input.TieDiamMm : 8.0;
            int code = input.CodeNo;
            // Codes outside 0–2 are treated as 0. Code 2 uses 8 bar diameters and a 200 mm cap
            // outside the hinge zone; the other codes use 6 bar diameters and So.
            if (code < 0 || code > 2) code = 0;
            result.HxUsedMm = input.HxMm > 0 ? input.HxMm : 200.0;
            result.SoMm = SoMm(result.HxUsedMm);

            double maxSpacing;
            if (code == 2)
            {
                // Example: hnet 400, 16 mm bars, hinge zone, code 0, hx 200 gives min(100, 96,
                // 150) = 96 mm.
                if (input.InPlasticHingeZone)
                    maxSpacing = Math.Min(Math.Min(hnet / 4.0, 8.0 * barDb), result.SoMm);
                else
                    maxSpacing = Math.Min(Math.Min(hnet / 2.0, 8.0 * barDb), 200.0);
            }
            else
            {
                if (input.InPlasticHingeZone)
                    maxSpacing = Math.Min(Math.Min(hnet / 4.0, 6.0 * barDb), result.SoMm);
                else
                    maxSpacing = Math.Min(Math.Min(hnet / 2.0, 6.0 * barDb), result.SoMm);
            }
            // Outside the hinge zone, spacing is also limited to 25 tie diameters; 8 mm ties give
            // 200 mm.
            if (!input.InPlasticHingeZone)
                maxSpacing = Math.Min(maxSpacing, 25.0 * barDt);

            result.MaxSpacingMm = maxSpacing;
            result.Computed = true;
            double spacing = input.ProvidedSpacingMm;
            // A zero or negative provided spacing counts as passing. The 0.5 mm tolerance absorbs
            // rounding, such as ClampSpacingM's rounding to the nearest millimetre.
            result.SpacingOk = spacing <= 0.0 || spacing <= maxSpacing + 0.5;

            // If any section value or the spacing is missing, AshOk stays true, so only the
            // spacing limit decides Ok.
            if (input.AgMm2 > 1.0 && input.AchMm2 > 1.0 && input.FcMPa > 1.0
                && input.FytMPa > 1.0 && input.BcMm > 1.0 && spacing > 0.0)
            {
                result.AshComputed = true;
                result.AshSReq = AshOverSRequired(input.BcMm, input.AgMm2, input.AchMm2, input.FcMPa, input.FytMPa);
                result.AshSProv = AshOverSProvided(barDt, input.TieLegs > 0 ? input.TieLegs : 2, spacing);
                // The 1e-9 margin lets provided values equal to required pass despite
                // floating-point error.
                result.AshOk = result.AshSProv + 1e-9 >= result.AshSReq;
            }
            else
            {
                result.AshOk = true;
            }
            result.Ok = result.SpacingOk && result.AshOk;
            return result;
        }

        /// <summary>Clamp a tie spacing in metres to the 2800-309 maximum.</summary>
        public static double ClampSpacingM(double spacingM, double leastDimMm, double longBarDiamMm,
            double tieDiamMm, bool hingeZone, int codeNo, double hxMm = 0.0)
        {
            // Non-positive spacings are returned unchanged. The built input has no Ag, Ach, fc,
            // fyt or bc, so only the spacing limit applies.
            if (spacingM <= 0.0) return spacingM;
            var input = new AmsLiveColumnSeismicTieInput
            {
                LeastDimMm = leastDimMm,
                LongBarDiamMm = longBarDiamMm,
                TieDiamMm = tieDiamMm,
                ProvidedSpacingMm = spacingM * 1000.0,
                InPlasticHingeZone = hingeZone,
                CodeNo = codeNo,
                HxMm = hxMm
            };
            var result = SeismicTieSpacing(input);
            if (!result.Computed || result.MaxSpacingMm <= 0.0) return spacingM;
            double maxM = result.MaxSpacingMm / 1000.0;
            // Rounding to three decimals in metres snaps to the millimetre, for example 96 mm
            // becomes 0.096. This can land up to 0.5 mm above the limit, which SeismicTieSpacing's
            // tolerance still accepts.
            if (spacingM > maxM) return Math.Round(maxM, 3);
            return spacingM;
        }
    }
}
