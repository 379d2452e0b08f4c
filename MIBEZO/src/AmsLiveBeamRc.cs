/*
 * Sizes reinforcement for reinforced-concrete beams. For flexure it returns top and bottom steel
 * areas (mm²) from a factored moment in kN·m. For shear and torsion it returns stirrup and
 * longitudinal steel per stirrup spacing. TryFlexure dispatches on a section-type code, and each
 * shape ends up in one of three designs: rectangular, tee (compression flange plus web) or
 * circular stress-block. MapTopBottom then assigns the tension and compression steel to top or
 * bottom by the sign of the moment. Shear, ShearAndTorsion and TrySectionCore share
 * DesignWebWidthMm and OuterPerimeter for geometry, and a result of -1 marks a section that cannot
 * be designed. All members are static and keep no state between calls.
 */
using System;

namespace MIBEZO
{
    /// <summary>
    /// RC flexure + shear (ETABS beams) — no WinForms.
    /// </summary>
    public static class AmsLiveBeamRc
    {
        private const double Alfa = 0.5;
        /// <summary>
        /// Used as the strength factor in every steel-from-moment formula (Mu / (Phi·fy·lever
        /// arm)). The literal 0.765 used elsewhere equals Phi·Beta1.
        /// </summary>
        private const double Phi = 0.9;
        /// <summary>
        /// Scales f_c in concrete block forces, divides the shear force when forming nominal shear
        /// stress, and scales the torsion core area Aoh.
        /// </summary>
        private const double Beta1 = 0.85;

        /// <summary>Design flexural reinforcement (mm² output from kN·m moment input).</summary>
        public static bool TryFlexure(AmsLiveBeamFlexureInput input, out AmsLiveBeamFlexureResult result)
        {
            result = default(AmsLiveBeamFlexureResult);
            // A null type is treated as empty, so it reaches default and the method returns false
            // with a default result.
            switch (input.SectionType ?? "")
            {
                case "R":
                    result = FlexureRectangular(input);
                    return true;
                case "T":
                    // A tee needs a flange width, a flange thickness and some web thickness
                    // (values below 1 mm count as absent); otherwise it is designed as a rectangle
                    // of WidthMm.
                    if (input.BfMm < 1 || input.TfMm < 1 || input.TwMm + input.TwbMm < 1)
                    {
                        result = FlexureRectangular(input);
                        return true;
                    }

                    result = FlexureTee(input);
                    return true;
                case "L":
                case "I":
                case "W":
                case "C":
                case "B":
                case "CR":
                case "P":
                case "2L":
                case "2C":
                    // These shapes are first converted to an equivalent tee, doubly flanged, box
                    // or circular section inside FlexureExtended.
                    result = FlexureExtended(input);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Whether the section type has a flexural design path.</summary>
        public static bool IsFlexureSupported(string sectionType)
        {
            // Must list the same codes as TryFlexure's switch, so a type added to one needs adding
            // to the other.
            switch (sectionType ?? "")
            {
                case "R":
                case "T":
                case "L":
                case "I":
                case "W":
                case "C":
                case "B":
                case "CR":
                case "P":
                case "2L":
                case "2C":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Shear reinforcement per spacing (mm²); -1 when the section is inadequate.</summary>
        public static AmsLiveBeamShearResult Shear(AmsLiveBeamShearInput input)
        {
            // Converts kN to N, so with mm dimensions every stress below is in N/mm².
            double vuc = input.ShearKN * 1000.0;
            double fyt = input.Fy;
            double fck = input.Fc;
            double h = input.HeightMm;
            double bw = WebWidthMm(input);
            // The tension-side cover, when given, sets the effective depth; otherwise the top
            // cover is used.
            double d2 = input.CoverToTensionMm > 0 ? input.CoverToTensionMm : input.CoverTopMm;
            double db = h - d2;
            double s = input.SpacingMm;

            // Nominal shear stress. Example: 200 kN on bw 300, h 500 and cover 50 (db 450) gives
            // 200000/(0.85·300·450) ≈ 1.743 N/mm².
            double vi = vuc / (Beta1 * bw * db);
            double viu = 0.65 * Math.Sqrt(fck);
            double vic = 0.23 * Math.Sqrt(fck);
            double vco = 0.35 * vic;

            double s3 = 0;
            // Stirrups are computed from stress only between the lower limit vic and the cap viu.
            // With f_c 25, vic is 1.15 and vco ≈ 0.4025, so the example gives (1.743 −
            // 0.4025)·300·100/400 ≈ 100.5 mm² at s 100, fy 400. Stress at or below vic, including
            // negative shear, leaves s3 at 0.
            if (vi > vic & vi < viu)
                s3 = (vi - vco) * bw * s / fyt;
            // Minimum stirrup area, 0.35·bw·s/fy; 26.25 mm² in the example. It is applied even
            // when no shear steel was computed.
            double otzr = 0.35 * bw * s / fyt;
            if (s3 < otzr)
                s3 = otzr;
            // Stress above 0.65·√f_c overrides everything with -1, so callers test for a negative
            // Ast rather than a small one.
            if (vi > viu)
                s3 = -1;

            AmsLiveBeamShearResult r;
            r.Ast = s3;
            return r;
        }

        public static AmsLiveBeamVTResult ShearAndTorsion(AmsLiveBeamShearInput input)
        {
            // No bent-up bars, so the full shear goes to the stirrup design.
            return ShearAndTorsion(input, 0);
        }

        /// <summary>
        /// Shear plus torsion: shear Ast, torsion threshold, At/Al,
        /// combined shear–torsion stress check (0.65·√fc cap), and final combined Ast.
        /// Ast/At/Al in mm² per spacing mm.
        /// </summary>
        public static AmsLiveBeamVTResult ShearAndTorsion(AmsLiveBeamShearInput input, double bentUpVbKN)
        {
            // The unreduced shear is kept so that the combined shear–torsion stress check below
            // uses the full Vu, while only the stirrup design sees the bent-up reduction.
            double savedVu = input.ShearKN;
            AmsLiveBeamShearInput reduced = input;
            reduced.ShearKN = AmsLiveBeamBentUpShear.ReduceVuKN(savedVu, bentUpVbKN);
            AmsLiveBeamShearResult shear = Shear(reduced);

            AmsLiveBeamVTResult r;
            r = default(AmsLiveBeamVTResult);
            r.AstShear = shear.Ast;
            // AstTotal starts as the shear-only result and is replaced with -1 or with shear plus
            // torsion steel on the paths below.
            r.AstTotal = shear.Ast;
            r.At = 0;
            r.Al = 0;
            r.TorsionRequired = false;

            // Only the magnitude of torsion matters; the sign is dropped here.
            double torsionKNm = Math.Abs(input.TorsionKNm);
            double outerB, outerH, Acp, Pcp;
            OuterPerimeter(input, out outerB, out outerH, out Acp, out Pcp);
            double fc = input.Fc;
            // Without a usable f_c or outer area/perimeter, torsion is not checked and only the
            // shear result is returned, still marked -1 when shear failed.
            if (fc < 1 || Acp < 1 || Pcp < 1)
            {
                if (shear.Inadequate)
                    r.AstTotal = -1;
                return r;
            }

            // Threshold torsion in N·mm. Example: a 300×500 rectangle with f_c 25 has Acp 150000
            // and Pcp 1600, giving 0.33·5·150000²/1600 ≈ 2.32e7 N·mm (23.2 kN·m).
            double torsionThreshold = 0.33 * Math.Sqrt(fc) * (Acp * Acp) / Pcp;
            r.ThresholdTorsionKNm = torsionThreshold / 1e6;

            // Torsion up to the threshold (with a 1e-6 N·mm tolerance) needs no torsion steel, and
            // the shear-only result stands.
            if (torsionKNm * 1e6 <= torsionThreshold + 1e-6)
            {
                if (shear.Inadequate)
                    r.AstTotal = -1;
                return r;
            }

            r.TorsionRequired = true;

            // Core cover: side cover first, then the larger of top and bottom cover, then 25 mm.
            double cover = input.CoverSideMm;
            if (cover < 1)
                cover = Math.Max(input.CoverTopMm, input.CoverBottomMm);
            if (cover < 1)
                cover = 25;

            double Ao;
            double Ph;
            string st2 = input.SectionType ?? "";
            // Round sections use a circular core of diameter (outer − 2·cover), clamped to at
            // least 1 mm.
            if (st2 == "CR" || st2 == "P")
            {
                double dx = outerH > 1 ? outerH : outerB;
                double cx = Math.Max(1, dx - 2 * cover);
                Ao = Math.PI * cx * cx / 4.0;
                Ph = Math.PI * cx;
            }
            else
            {
                // Other shapes use the rectangle inside the outer bounding box. With 300×500 and
                // cover 40 this gives cx 220, cy 420, Ao 92400 and Ph 1280.
                double cx = Math.Max(1, outerB - 2 * cover);
                double cy = Math.Max(1, outerH - 2 * cover);
                Ao = cx * cy;
                Ph = 2 * (cx + cy);
            }

            double Aoh = Beta1 * Ao;
            // Missing spacing or yield strength fall back to 100 mm and 400 N/mm², so At is always
            // finite here.
            double s = input.SpacingMm > 0 ? input.SpacingMm : 100;
            double fyt = input.Fy > 1 ? input.Fy : 400;
            double torsionNmm = torsionKNm * 1e6;
            // Steel area per leg per spacing. Example: 30 kN·m on the 92400 mm² core (Aoh 78540)
            // at s 100 and fy 400 gives 3e9/(2·78540·0.85·400) ≈ 56.2 mm².
            double At = torsionNmm * s / (2.0 * Aoh * Beta1 * fyt);
            if (At < 0)
                At = 0;
            r.At = At;
            // Longitudinal torsion steel is At per mm times the core perimeter; the example gives
            // 0.5617·1280 ≈ 719 mm².
            r.Al = At / s * Ph;

            double beff = WebWidthMm(input);
            double d2 = input.CoverToTensionMm > 0 ? input.CoverToTensionMm : input.CoverTopMm;
            double d = input.HeightMm - d2;
            // With no positive depth after subtracting cover, depth falls back to 0.9·h.
            if (d < 1)
                d = input.HeightMm * Phi;

            double vu = Math.Abs(savedVu) * 1000.0;
            double v1 = vu / (Beta1 * beff * d);
            // Torsional shear stress on the core, combined with the shear stress as a square-root
            // sum and compared with the same 0.65·√f_c cap used in Shear.
            double vt = torsionNmm * Ph / (1.7 * Ao * Ao);
            double vc = 0.65 * Math.Sqrt(fc);
            double dedSum = Math.Sqrt(v1 * v1 + vt * vt);
            if (dedSum > vc)
            {
                r.AstTotal = -1;
                return r;
            }

            // The crushing check runs before the shear-adequacy check; both lead to -1, so their
            // order only matters for which early return is taken.
            if (shear.Inadequate)
            {
                r.AstTotal = -1;
                return r;
            }

            double shearPart = shear.Ast < 0 ? 0 : shear.Ast;
            // Total stirrup area is shear steel plus two torsion legs. A negative shear value is
            // counted as 0, although inadequate shear has already returned above.
            r.AstTotal = shearPart + 2.0 * At;
            return r;
        }

        /// <summary>
        /// Effective web width used for shear stress and torsion. Each shape returns a value only
        /// when its thickness data exceed 1 mm; otherwise it falls through to WidthMm, which is
        /// also the width for "R" and unknown codes.
        /// </summary>
        public static double DesignWebWidthMm(AmsLiveBeamShearInput input)
        {
            switch (input.SectionType ?? "")
            {
                case "T":
                case "L":
                {
                    // For T and L the two web thicknesses are averaged directly, so the result is
                    // the plain mean of both fields.
                    double web = (input.TwMm + input.TwbMm) / 2.0;
                    if (web > 1) return web;
                    break;
                }
                case "I":
                case "W":
                case "C":
                {
                    double web = ResolvedWeb(input.TwMm, input.TwbMm);
                    if (web > 1) return web;
                    break;
                }
                case "B":
                {
                    double twt = ResolvedWeb(input.TwMm, input.TwbMm);
                    if (twt > 1)
                    {
                        // A box counts both side walls, capped at the overall width (WidthMm, or
                        // BfMm when width is missing).
                        double bw = 2.0 * twt;
                        double limit = input.WidthMm > 1 ? input.WidthMm : input.BfMm;
                        if (limit > 1 && bw > limit) return limit;
                        return bw;
                    }

                    break;
                }
                case "P":
                {
                    // A pipe takes its wall from TfMm, else from the web fields. Two walls are
                    // counted, capped at the diameter.
                    double wall = input.TfMm > 1 ? input.TfMm : ResolvedWeb(input.TwMm, input.TwbMm);
                    if (wall > 1)
                    {
                        double bw = 2.0 * wall;
                        double limit = input.HeightMm > 1 ? input.HeightMm : input.WidthMm;
                        if (limit > 1 && bw > limit) return limit;
                        return bw;
                    }

                    break;
                }
                // A solid circle uses its full diameter as web width.
                case "CR":
                    if (input.HeightMm > 1) return input.HeightMm;
                    if (input.WidthMm > 1) return input.WidthMm;
                    break;
                case "2L":
                case "2C":
                {
                    double web = ResolvedWeb(input.TwMm, input.TwbMm);
                    // Double angles and channels count two webs side by side.
                    if (web > 1) return 2.0 * web;
                    break;
                }
            }

            return input.WidthMm;
        }

        private static double WebWidthMm(AmsLiveBeamShearInput input)
        {
            return DesignWebWidthMm(input);
        }

        /// <summary>
        /// Merges the two web thickness fields, treating values up to 1 mm as not given. It
        /// averages both when present, otherwise returns the one present, or 0 when neither is.
        /// </summary>
        private static double ResolvedWeb(double tw, double twb)
        {
            if (tw > 1 && twb > 1) return (tw + twb) / 2.0;
            if (tw > 1) return tw;
            if (twb > 1) return twb;
            return 0;
        }

        /// <summary>Acp/Pcp outer perimeter — area enclosed by outside faces.</summary>
        private static void OuterPerimeter(AmsLiveBeamShearInput input, out double bOut, out double hOut, out double acp, out double pcp)
        {
            // Also returns the outer width and height, so the torsion core can be derived from the
            // same dimensions.
            hOut = input.HeightMm;
            string st = input.SectionType ?? "";
            if (st == "CR" || st == "P")
            {
                double dx = hOut > 1 ? hOut : input.WidthMm;
                hOut = dx;
                bOut = dx;
                double wall = st == "P"
                    ? (input.TfMm > 1 ? input.TfMm : ResolvedWeb(input.TwMm, input.TwbMm))
                    : 0;
                double inner = dx - 2 * wall;
                if (st == "P" && wall > 1 && inner > 1)
                {
                    // A hollow pipe uses the ring area, π/4·(D² − inner²), with inner and outer
                    // circumferences summed. Example: D 400 and wall 50 give about 54978 mm² and
                    // 2199 mm.
                    acp = 0.7853981633974483 * (dx * dx - inner * inner);
                    pcp = Math.PI * (dx + inner);
                }
                else
                {
                    acp = Math.PI * dx * dx / 4.0;
                    pcp = Math.PI * dx;
                }

                return;
            }

            if (st == "B")
            {
                double x = input.WidthMm > 1 ? input.WidthMm : input.BfMm;
                double twt = ResolvedWeb(input.TwMm, input.TwbMm);
                double tf = input.TfMm > 1 ? input.TfMm : input.TfbMm;
                double tfb = input.TfbMm > 1 ? input.TfbMm : tf;
                bOut = x;
                // Clear inside width and height of the box void, between the two webs and between
                // the two flanges.
                double xh = x - 2 * twt;
                double hw = hOut - tf - tfb;
                if (twt > 1 && tf > 1 && xh > 1 && hw > 1)
                {
                    acp = x * hOut - xh * hw;
                    // With a valid void, the void area is removed and its perimeter is added to
                    // the outer one; otherwise the box is treated as solid.
                    pcp = 2 * (x + hOut) + 2 * (xh + hw);
                }
                else
                {
                    acp = x * hOut;
                    pcp = 2 * (x + hOut);
                }

                return;
            }

            // Flanged shapes need a top flange width and thickness, otherwise they drop to the tee
            // or rectangular cases below.
            if ((st == "I" || st == "W" || st == "C" || st == "2C") && input.BfMm > 1 && input.TfMm > 1)
            {
                double twt = ResolvedWeb(input.TwMm, input.TwbMm);
                if (st == "2C" && twt > 1)
                    twt = 2.0 * twt;
                if (twt < 1)
                    twt = input.WidthMm > 1 ? input.WidthMm : input.BfMm;
                double bt = input.BfMm;
                double tf = input.TfMm;
                double bb = st == "2C" ? bt : (input.BfbMm > 1 ? input.BfbMm : bt);
                double tfb = st == "2C" ? tf : (input.TfbMm > 1 ? input.TfbMm : tf);
                bOut = Math.Max(bt, bb);
                double hw = hOut - tf - tfb;
                if (hw < 0)
                    hw = 0;
                acp = bt * tf + bb * tfb + hw * twt;
                // Full outline perimeter of the flanged shape. Example: flanges 300×20 top and
                // bottom with h 600 and web 10 give acp 17600 mm² and pcp 2·(300+300+600−10) =
                // 2380 mm.
                pcp = 2 * (bt + bb + hOut - twt);
                if (acp < 1)
                    acp = bOut * hOut;
                if (pcp < 1)
                    pcp = 2 * (bOut + hOut);
                return;
            }

            double bFlange = input.BfMm;
            if ((st == "L" || st == "2L") && bFlange < 1 && input.WidthMm > 1)
                bFlange = input.WidthMm;
            if ((st == "T" || st == "L" || st == "2L") && bFlange > 1 && input.TfMm > 1)
            {
                // The web width comes from DesignWebWidthMm, so 2L already counts two webs here.
                double tw = WebWidthMm(input);
                bOut = bFlange;
                acp = tw * hOut + (bFlange - tw) * input.TfMm;
                if (acp < 1)
                    acp = bFlange * hOut;
                // Tee and angle perimeter 2(h + bf) includes the flange overhang undersides and
                // their vertical edges.
                pcp = 2 * (hOut + bFlange);
                return;
            }

            // Rectangular and unrecognised codes use WidthMm by HeightMm.
            bOut = input.WidthMm;
            acp = bOut * hOut;
            pcp = 2 * (bOut + hOut);
        }

        /// <summary>
        /// Maps the non-R, non-T codes onto the core designs, rewriting the thickness and flange
        /// fields of input so that the tee, doubly flanged, box or circle routine reads them in the
        /// form it expects.
        /// </summary>
        private static AmsLiveBeamFlexureResult FlexureExtended(AmsLiveBeamFlexureInput input)
        {
            switch (input.SectionType ?? "")
            {
                case "L":
                case "2L":
                {
                    // An angle with no flange width uses WidthMm as flange width. A double angle
                    // doubles the resolved web before the tee check.
                    if (input.BfMm < 1 && input.WidthMm > 1)
                        input.BfMm = input.WidthMm;
                    double web = ResolvedWeb(input.TwMm, input.TwbMm);
                    if (input.SectionType == "2L" && web > 1)
                        web = 2.0 * web;
                    if (web > 1)
                    {
                        input.TwMm = web;
                        input.TwbMm = web;
                    }

                    if (input.BfMm < 1 || input.TfMm < 1 || input.TwMm + input.TwbMm < 1)
                        return FlexureRectangular(input);
                    return FlexureTee(input);
                }
                case "2C":
                {
                    // Double channel: two webs side by side, and the bottom flange is set equal to
                    // the top flange.
                    double web = ResolvedWeb(input.TwMm, input.TwbMm);
                    if (web > 1)
                    {
                        input.TwMm = 2.0 * web;
                        input.TwbMm = input.TwMm;
                    }

                    if (input.BfMm > 1)
                        input.BfbMm = input.BfMm;
                    if (input.TfMm > 1)
                        input.TfbMm = input.TfMm;
                    return FlexureDoublyFlanged(input);
                }
                case "I":
                case "W":
                case "C":
                    return FlexureDoublyFlanged(input);
                case "B":
                    return FlexureBox(input);
                case "P":
                {
                    double wall = input.TfMm > 1 ? input.TfMm : ResolvedWeb(input.TwMm, input.TwbMm);
                    return FlexureCircle(input, wall);
                }
                default:
                    // Reached only by "CR", designed as a solid circle with no wall.
                    return FlexureCircle(input, 0);
            }
        }

        /// <summary>
        /// The flange on the compression side of the moment becomes a tee flange: the top flange
        /// for positive moment, the bottom one for negative.
        /// </summary>
        private static AmsLiveBeamFlexureResult FlexureDoublyFlanged(AmsLiveBeamFlexureInput input)
        {
            double web = ResolvedWeb(input.TwMm, input.TwbMm);
            double bf = input.BfMm > 1 ? input.BfMm : input.WidthMm;
            double tf = input.TfMm;
            double bfb = input.BfbMm > 1 ? input.BfbMm : bf;
            double tfb = input.TfbMm > 1 ? input.TfbMm : tf;

            if (input.MomentKNm > 0)
                return FlexureFlangeCompression(input, bf, tf, web, true);
            if (input.MomentKNm < 0)
                return FlexureFlangeCompression(input, bfb, tfb, web, false);

            // With zero moment, the top flange is used for a tee if all dimensions exist;
            // otherwise the section is designed as rectangular.
            if (web < 1 || bf < 1 || tf < 1)
                return FlexureRectangular(input);

            AmsLiveBeamFlexureInput t = input;
            if (web > 1)
            {
                t.TwMm = web;
                t.TwbMm = web;
            }

            t.BfMm = bf;
            if (tf > 1)
                t.TfMm = tf;
            return FlexureTee(t);
        }

        /// <summary>
        /// Recasts a box as a doubly flanged section with both flanges as wide as the box and a web
        /// of twice the wall thickness, capped at the box width.
        /// </summary>
        private static AmsLiveBeamFlexureResult FlexureBox(AmsLiveBeamFlexureInput input)
        {
            double x = input.WidthMm > 1 ? input.WidthMm : input.BfMm;
            double web = ResolvedWeb(input.TwMm, input.TwbMm);
            double tf = input.TfMm > 1 ? input.TfMm : input.TfbMm;
            double tfb = input.TfbMm > 1 ? input.TfbMm : tf;
            double horizXh = 2.0 * web;
            if (x > 1 && horizXh > x)
                horizXh = x;

            AmsLiveBeamFlexureInput b = input;
            b.WidthMm = x;
            b.BfMm = x;
            b.BfbMm = x;
            b.TfMm = tf;
            b.TfbMm = tfb;
            b.TwMm = horizXh;
            b.TwbMm = horizXh;
            return FlexureDoublyFlanged(b);
        }

        /// <summary>
        /// Builds a tee from the chosen flange and web, always with positive moment. The web
        /// defaults to WidthMm (or the flange width) and is never wider than the flange. Missing
        /// dimensions fall back to a rectangle.
        /// </summary>
        private static AmsLiveBeamFlexureResult FlexureFlangeCompression(AmsLiveBeamFlexureInput input, double bf, double tf, double bw, bool tensionAtBottom)
        {
            if (bw < 1)
                bw = input.WidthMm > 1 ? input.WidthMm : bf;
            if (bf < 1)
                bf = input.WidthMm;
            if (bf > 1 && bw > bf)
                bw = bf;
            if (bf < 1 || tf < 1 || bw < 1)
                return FlexureRectangular(input);

            AmsLiveBeamFlexureInput t = input;
            t.SectionType = "T";
            t.BfMm = bf;
            t.TfMm = tf;
            t.TwMm = bw;
            t.TwbMm = bw;
            t.WidthMm = bf;
            // FlexureTee always sees a positive moment, so it takes its flange-in-compression
            // branch.
            t.MomentKNm = Math.Abs(input.MomentKNm);

            if (tensionAtBottom)
            {
                t.CoverBottomMm = input.CoverBottomMm;
                t.CoverTopMm = input.CoverTopMm;
                return FlexureTee(t);
            }

            // For the bottom flange the covers are swapped, so the flipped section is designed
            // upside down as a tee. The two steel areas are then exchanged to put them back on the
            // real faces.
            t.CoverBottomMm = input.CoverTopMm;
            t.CoverTopMm = input.CoverBottomMm;
            AmsLiveBeamFlexureResult flip = FlexureTee(t);
            AmsLiveBeamFlexureResult r;
            r.AsTop = flip.AsBot;
            r.AsBot = flip.AsTop;
            return r;
        }

        /// <summary>
        /// Circular stress-block design for solid ("CR") or hollow ("P") round sections. The
        /// concrete cap depth is solved numerically and capped at a limit depth, and the remaining
        /// moment goes to compression steel. Any invalid input or geometry returns -1 for both
        /// faces.
        /// </summary>
        private static AmsLiveBeamFlexureResult FlexureCircle(AmsLiveBeamFlexureInput input, double wallMm)
        {
            double D = input.HeightMm > 1 ? input.HeightMm : input.WidthMm;
            double fyt = input.Fy;
            double Es = input.Es;
            double fck = input.Fc;

            double cover, coverOther;
            if (input.MomentKNm > 0)
            {
                cover = input.CoverBottomMm;
                coverOther = input.CoverTopMm;
            }
            else
            {
                cover = input.CoverTopMm;
                coverOther = input.CoverBottomMm;
            }

            // Effective depth from the tension-face cover picked by moment sign, with the diameter
            // as overall depth.
            double d = D - cover;
            double asTopEx = -1;
            double asBotEx = -1;

            if (fyt > 1 && fck > 1 && D > 1 && d > 1 && Es > 1)
            {
                double Mu = Math.Abs(input.MomentKNm) * 1e6;
                double asMin = AsMinMm2(input, D, d, D);

                // Limit block depth, a1 = 0.5·cb with cb = 0.0025·Es·d/(0.003·Es + fy). Example:
                // Es 200000, fy 400 and d 450 give cb 225 and a1 112.5 mm. It is clamped to the
                // range 0.001 mm to D.
                double es = Es * 0.005 / 2.0;
                double esy = Es * 0.003;
                double cb = es * d / (esy + fyt);
                double a1 = 0.5 * cb;
                if (a1 > D)
                    a1 = D;
                if (a1 < 0.001)
                    a1 = 0.001;

                // Depth of concrete cap that alone resists Mu. A value beyond a1, including the
                // diameter + 1 signal from SolveCapDepth, switches to the limited block plus
                // compression steel.
                double Federgerek = SolveCapDepth(D, wallMm, d, fck, Mu);
                bool yielding = Federgerek > a1 + 0.0001;
                double a = yielding ? a1 : Federgerek;

                double Ac;
                double Eps;
                RingOrSolidCap(D, wallMm, a, out Ac, out Eps);

                // Lever arm from the tension steel to the centroid of the compressed cap. A
                // non-positive arm makes the design fail.
                double c = d - Eps;
                if (c <= 1)
                {
                    asTopEx = -1;
                    asBotEx = -1;
                }
                else
                {
                    // Tension steel balances the cap force 0.85·f_c·Ac; MuConc is the moment that
                    // force supplies.
                    double FConc = Beta1 * fck * Ac;
                    double Tall = FConc / fyt;
                    double MuConc = Phi * FConc * c;

                    asTopEx = Tall;
                    asBotEx = 0;

                    // When the block is limited, or the cap cannot reach Mu, the shortfall is
                    // carried by compression steel at depth d − other cover. The tension steel
                    // grows by the same area.
                    if (yielding || Mu > MuConc + 1.0)
                    {
                        double Fek = Mu - MuConc;
                        if (Fek < 0) Fek = 0;

                        double cprime = d - coverOther;
                        if (cprime <= 1)
                        {
                            asTopEx = -1;
                            asBotEx = -1;
                        }
                        else
                        {
                            asBotEx = Fek / (Phi * fyt * cprime);
                            asTopEx = Tall + asBotEx;

                            // Compression steel above half the concrete-balancing tension steel
                            // marks the section as not designable.
                            if (asBotEx > 0.5 * Tall)
                            {
                                asTopEx = -1;
                                asBotEx = -1;
                            }
                        }
                    }

                    // A positive tension area is raised to the minimum. A zero compression area is
                    // raised to the minimum as well.
                    if (asTopEx > 0 && asTopEx < asMin) asTopEx = asMin;
                    if (asBotEx >= 0 && asBotEx < asMin) asBotEx = asMin;
                }
            }

            return MapTopBottom(input.MomentKNm, asTopEx, asBotEx);
        }

        /// <summary>Smallest cap depth (mm from full extreme) that supplies Mu with 0.85·φ·f_ck·A_c·(d − e_c) = Mu; diameter + 1 when the full section cannot.</summary>
        private static double SolveCapDepth(double diameter, double wall, double d, double fc, double targetNmm)
        {
            // A zero or tiny moment needs no cap.
            if (targetNmm <= 1)
                return 0;
            double Ac;
            double e;
            RingOrSolidCap(diameter, wall, diameter, out Ac, out e);
            double c = d - e;
            // Capacity with the whole section compressed; 0.765 is Phi·Beta1. A moment at or above
            // it returns diameter + 1, which the caller always treats as exceeding the limit
            // depth.
            double max = c > 0 ? 0.765 * fc * Ac * c : 0;
            if (targetNmm >= max)
                return diameter + 1;

            double lo = 0;
            double hi = diameter;
            // Bisection over [0, D]. Each of 48 steps halves the bracket and moves lo up while the
            // capacity at mid falls short, so the result lies within about D/2^48 of the crossing.
            for (int i = 0; i < 48; i++)
            {
                double mid = 0.5 * (lo + hi);
                RingOrSolidCap(diameter, wall, mid, out Ac, out e);
                double cm = d - e;
                double val = cm > 0 ? 0.765 * fc * Ac * cm : 0;
                if (val < targetNmm)
                    lo = mid;
                else
                    hi = mid;
            }

            return 0.5 * (lo + hi);
        }

        /// <summary>
        /// Cap of a ring: the outer circular segment of depth a minus the segment of the hole. A
        /// wall of 1 mm or less, or no hole left, falls back to a solid circle.
        /// </summary>
        private static void RingOrSolidCap(double outerD, double wall, double a, out double area, out double yFromTop)
        {
            if (wall <= 1 || outerD - 2.0 * wall <= 1)
            {
                CircularCap(outerD, a, out area, out yFromTop);
                return;
            }

            double innerD = outerD - 2.0 * wall;
            double aOut = a;
            if (aOut > outerD)
                aOut = outerD;
            if (aOut < 0)
                aOut = 0;

            double Aout;
            double Eout;
            CircularCap(outerD, aOut, out Aout, out Eout);

            // The hole starts a wall thickness below the outer extreme fibre. Until the cap passes
            // that depth, the whole cap is solid concrete.
            double aIn = aOut - wall;
            if (aIn <= 1e-9)
            {
                area = Aout;
                yFromTop = Eout;
                return;
            }

            double Ain;
            double Ein;
            CircularCap(innerD, aIn, out Ain, out Ein);

            area = Aout - Ain;
            if (area < 1e-6)
            {
                area = Aout;
                yFromTop = Eout;
                return;
            }

            // The centroid comes from subtracting first moments. The hole's centroid is measured
            // from its own top, so the wall is added to place it from the outer extreme fibre.
            yFromTop = (Aout * Eout - Ain * (wall + Ein)) / area;
        }

        /// <summary>
        /// Area and centroid depth of a circular segment of depth a measured from the extreme
        /// fibre. A zero depth gives nothing, and a depth reaching the diameter gives the full
        /// circle with its centroid at the centre.
        /// </summary>
        private static void CircularCap(double diameter, double a, out double area, out double yFromTop)
        {
            double r = diameter / 2.0;
            if (a <= 1e-8 || diameter <= 1e-8)
            {
                area = 0;
                yFromTop = 0;
                return;
            }

            if (a >= diameter - 1e-8)
            {
                area = Math.PI * r * r;
                yFromTop = r;
                return;
            }

            double c = (r - a) / r;
            if (c > 1) c = 1;
            if (c < -1) c = -1;
            // Central angle subtended by the chord. For a = r, c is 0 and theta is π (half
            // circle).
            double theta = 2.0 * Math.Acos(c);
            double sinT = Math.Sin(theta);
            double twoTheta = theta - sinT;
            area = 0.5 * r * r * twoTheta;
            if (twoTheta < 1e-12)
            {
                yFromTop = a / 2.0;
                return;
            }

            // Centroid offset from the centre is 4r·sin³(θ/2)/(3(θ − sin θ)). For a half circle
            // this is 0.424r, so yFromTop ≈ 0.576r. The result is kept between 0 and a.
            double yCircular = 4.0 * r * Math.Pow(Math.Sin(theta / 2.0), 3.0) / (3.0 * twoTheta);
            yFromTop = r - yCircular;
            if (yFromTop < 0) yFromTop = 0;
            if (yFromTop > a) yFromTop = a;
        }

        /// <summary>
        /// Builds a short dimension label. An empty type is shown as a rectangle, and codes without
        /// their own layout (such as 2L and 2C) use the rectangle format too.
        /// </summary>
        public static string FormatSectionDims(string sectionType, double widthMm, double heightMm, double bfMm, double tfMm, double twMm)
        {
            string st = string.IsNullOrEmpty(sectionType) ? "R" : sectionType;
            if (st == "CR" || st == "P")
            {
                double d = heightMm > 1 ? heightMm : widthMm;
                return string.Format("{0}  D={1:0} mm", st, d);
            }

            if (st == "B")
            {
                double wBox = widthMm > 1 ? widthMm : bfMm;
                return string.Format("B  {0:0}×{1:0}  tw={2:0}  tf={3:0} mm", wBox, heightMm, twMm, tfMm);
            }

            if (st == "T" || st == "L" || st == "I" || st == "W" || st == "C")
            {
                double tw = twMm > 1 ? twMm : widthMm;
                double bf = bfMm > 1 ? bfMm : widthMm;
                return string.Format("{0}  bw={1:0}×h={2:0}  bf={3:0}  tf={4:0} mm", st, tw, heightMm, bf, tfMm);
            }

            return string.Format("R  {0:0}×{1:0} mm", widthMm, heightMm);
        }

        /// <summary>
        /// Solves Mu = 0.765·f_c·b·a·(d − a/2) for the block depth a. If Mu exceeds the capacity at
        /// the limit depth a1, compression steel is added. The first value is tension steel and the
        /// second compression steel; MapTopBottom places them.
        /// </summary>
        private static AmsLiveBeamFlexureResult FlexureRectangular(AmsLiveBeamFlexureInput input)
        {
            double Mu = Math.Abs(input.MomentKNm) * 1e6;
            double fyt = input.Fy;
            double Es = input.Es;
            double fck = input.Fc;
            double D = input.HeightMm;
            double b = input.WidthMm;

            double cover, coverOther;
            if (input.MomentKNm > 0)
            {
                cover = input.CoverBottomMm;
                coverOther = input.CoverTopMm;
            }
            else
            {
                cover = input.CoverTopMm;
                coverOther = input.CoverBottomMm;
            }

            double d = D - cover;
            double asMin = AsMinMm2(input, b, d, D);

            // Same limit depth as in FlexureCircle; asTest and muTest are the tension steel and
            // moment when the block reaches it. Example with b 300, d 450 and f_c 25: a1 112.5
            // gives asTest ≈ 1793 mm² and muTest ≈ 254 kN·m.
            double es = Es * 0.005 / 2.0;
            double esy = Es * 0.003;
            double cb = es * d / (esy + fyt);
            double a1 = 0.5 * cb;
            double asTest = Beta1 * fck * b * a1 / fyt;
            double muTest = 0.765 * fck * a1 * b * (d - 0.5 * a1);

            double asTopEx = 0;
            double asBotEx = 0;

            // The quadratic gives a = d − √(d² − 2·Mu/(0.765·f_c·b)). A negative discriminant
            // means no block depth in a singly reinforced section can resist Mu.
            double ratio = fck > 1 && b > 1 ? Mu / (0.765 * fck * b) : 0;
            double disc = d * d - 2.0 * ratio;

            if (disc < 0 || b < 1 || d < 1 || fyt < 1 || fck < 1)
            {
                asTopEx = -1;
                asBotEx = -1;
            }
            else
            {
                // Example: 150 kN·m on the section above gives disc ≈ 150212, a2 ≈ 62.4 mm and
                // tension steel ≈ 995 mm².
                double a2 = d - Math.Sqrt(disc);
                asTopEx = Beta1 * fck * b * a2 / fyt;
                if (asTopEx >= 0 && asTopEx < asMin) asTopEx = asMin;

                // Only when the moment exceeds the limit-depth capacity does compression steel
                // take the excess. The tension steel then becomes asTest plus that area instead of
                // the quadratic result.
                if (muTest < Mu)
                {
                    asBotEx = (Mu - muTest) / (Phi * fyt * (d - coverOther));
                    asTopEx = asTest + asBotEx;
                }

                // Compression steel is always raised to at least asMin. In the example
                // 0.9/400·300·450 = 303.75 mm² ends up on the compression face.
                if (asBotEx >= 0 && asBotEx < asMin) asBotEx = asMin;

                // Compression steel beyond half of asTest rejects the section with -1 on both
                // faces.
                if (asBotEx > 0.5 * asTest)
                {
                    asTopEx = -1;
                    asBotEx = -1;
                }
            }

            return MapTopBottom(input.MomentKNm, asTopEx, asBotEx);
        }

        /// <summary>
        /// Minimum steel area. MemberKind 2 uses 0.0018·b·h, falling back to d when h is missing.
        /// Other kinds use 0.9/fy·b·d, which is 0 when fy or d is missing.
        /// </summary>
        private static double AsMinMm2(AmsLiveBeamFlexureInput input, double b, double d, double h)
        {
            if (b < 1)
                return 0;
            if (input.MemberKind == 2)
                return 0.0018 * b * (h > 1 ? h : d);
            if (input.Fy < 1 || d < 1)
                return 0;
            return Phi / input.Fy * b * d;
        }

        /// <summary>
        /// Tee design. A positive moment puts the flange in compression: the block either stays in
        /// the flange (designed as a rectangle of width bf) or enters the web (overhang moment plus
        /// web moment). Negative or zero moment designs a rectangle on the web width with the top
        /// cover on the tension side.
        /// </summary>
        private static AmsLiveBeamFlexureResult FlexureTee(AmsLiveBeamFlexureInput input)
        {
            double Mu = Math.Abs(input.MomentKNm) * 1e6;
            double fyt = input.Fy;
            double Es = input.Es;
            double fck = input.Fc;
            double D = input.HeightMm;
            double bf = input.BfMm;
            double tf = input.TfMm;
            double bw = (input.TwMm + input.TwbMm) / 2.0;

            double cover, coverOther;
            int reverseTop = 0;
            if (input.MomentKNm > 0)
            {
                cover = input.CoverBottomMm;
                coverOther = input.CoverTopMm;
            }
            else
            {
                cover = input.CoverTopMm;
                coverOther = input.CoverBottomMm;
                reverseTop = 1;
            }

            double asTopEx = 0;
            double asBotEx = 0;

            if (reverseTop == 0)
            {
                double d = D - cover;
                double es = Es * 0.005 / 2.0;
                double esy = Es * 0.003;
                double cb = es * d / (esy + fyt);
                double a1 = 0.5 * cb;
                // Compressed area at the limit depth a1 across the web plus the full flange
                // overhangs. Its half, anTest, is the reference area. Example: bf 1000, tf 120, bw
                // 300 and a1 112.5 give aEff 117750 and anTest 58875.
                double aEff = a1 * bw + (bf - bw) * tf;
                double anTest = 0.5 * aEff;
                double ah = bf * tf;

                // If the flange area (120000 in the example) exceeds anTest, the reference block
                // fits in the flange. Its depth is anTest/bf (58.9 mm), and the section is
                // designed like a rectangle of width bf.
                if (ah > anTest)
                {
                    double a = anTest / bf;
                    double muaTest = 0.765 * fck * a * bf * (d - 0.5 * a);
                    double asTest = Beta1 * fck * bf * a / fyt;
                    double asMin = AsMinMm2(input, bw, d, D);
                    double muK = Mu - muaTest;
                    asTopEx = 0;
                    asBotEx = 0;

                    double ratio = fck > 1 && bf > 1 ? Mu / (0.765 * fck * bf) : 0;
                    double disc = d * d - 2.0 * ratio;
                    if (disc < 0 || bf < 1 || d < 1 || fyt < 1 || fck < 1)
                    {
                        asTopEx = -1;
                        asBotEx = -1;
                    }
                    else
                    {
                        double a2 = d - Math.Sqrt(disc);
                        asTopEx = Beta1 * fck * bf * a2 / fyt;
                        if (asTopEx >= 0 && asTopEx < asMin) asTopEx = asMin;

                        if (muK > 0)
                        {
                            asBotEx = muK / (Phi * fyt * (d - coverOther));
                            asTopEx = asTest + asBotEx;
                        }

                        if (asBotEx >= 0 && asBotEx < asMin) asBotEx = asMin;
                        if (asBotEx > 0.5 * asTest)
                        {
                            asTopEx = -1;
                            asBotEx = -1;
                        }
                    }
                }
                else if (bw < 1 || d < 1 || fyt < 1 || fck < 1)
                {
                    asTopEx = -1;
                    asBotEx = -1;
                }
                else
                {
                    // The reference block reaches into the web. atw is its depth once the overhang
                    // area is taken out, and muw and asw are the matching limit moment and steel.
                    double atw = (anTest - (bf - bw) * tf) / bw;
                    double muw = 0.765 * fck * atw * bf * (d - 0.5 * atw);
                    double asw = Beta1 * fck * bf * atw / fyt;
                    double asMin = AsMinMm2(input, bw, d, D);
                    double muKw = Mu - muw;

                    // Moment given to the flange overhangs (mur) and the rest left for the web
                    // (muk). Kc is the web's normalised moment, and a negative 1 − 2Kc means the
                    // web cannot carry it.
                    double mur = 0.765 * fck * 0.5 * tf * (bf - bw) * (d - 0.5 * tf);
                    double muk = Mu - mur;
                    double Kc = muk / (0.765 * fck * bw * d * d);
                    double Disc = 1.0 - 2.0 * Kc;
                    asTopEx = 0;
                    asBotEx = 0;

                    if (Disc < 0)
                    {
                        asTopEx = -1;
                        asBotEx = -1;
                    }
                    else
                    {
                        // J is the lever-arm ratio from the web quadratic. Tension steel sums the
                        // overhang part at arm d − tf/2 and the web part at arm J·d.
                        double Inner = 1.0 - Math.Sqrt(Disc);
                        double J = 1.0 - Inner / 2.0;
                        double asr = mur / (Phi * fyt * (d - 0.5 * tf));
                        double asbTest = muk / (Phi * fyt * d * J);
                        asTopEx = asr + asbTest;

                        if (asTopEx >= 0 && asTopEx < asMin) asTopEx = asMin;

                        if (muKw > 0)
                        {
                            asBotEx = muKw / (Phi * fyt * (d - coverOther));
                            asTopEx = asw + asBotEx;
                        }

                        if (asBotEx >= 0 && asBotEx < asMin) asBotEx = asMin;
                        if (asBotEx > 0.5 * asw)
                        {
                            asTopEx = -1;
                            asBotEx = -1;
                        }
                    }
                }
            }
            else
            {
                // Flange on the tension side: only the web width is used, with the same steps as
                // FlexureRectangular.
                double bws = bw;
                double d = D - cover;
                double asMin = AsMinMm2(input, bws, d, D);

                double es = Es * 0.005 / 2.0;
                double esy = Es * 0.003;
                double cb = es * d / (esy + fyt);
                double a1 = 0.5 * cb;
                double asTest = Beta1 * fck * bws * a1 / fyt;
                double muTest = 0.765 * fck * a1 * bws * (d - 0.5 * a1);

                double ratio = fck > 1 && bws > 1 ? Mu / (0.765 * fck * bws) : 0;
                double disc = d * d - 2.0 * ratio;

                if (disc < 0 || bws < 1 || d < 1 || fyt < 1 || fck < 1)
                {
                    asTopEx = -1;
                    asBotEx = -1;
                }
                else
                {
                    double a2 = d - Math.Sqrt(disc);
                    asTopEx = Beta1 * fck * bws * a2 / fyt;
                    if (asTopEx >= 0 && asTopEx < asMin) asTopEx = asMin;

                    if (muTest < Mu)
                    {
                        asBotEx = (Mu - muTest) / (Phi * fyt * (d - coverOther));
                        asTopEx = asTest + asBotEx;
                    }

                    if (asBotEx >= 0 && asBotEx < asMin) asBotEx = asMin;
                    if (asBotEx > 0.5 * asTest)
                    {
                        asTopEx = -1;
                        asBotEx = -1;
                    }
                }
            }

            return MapTopBottom(input.MomentKNm, asTopEx, asBotEx);
        }

        /// <summary>
        /// Same as the full overload, with the core box dimensions discarded.
        /// </summary>
        public static bool TrySectionCore(AmsLiveBeamShearInput input,
            out double bw, out double d, out double acp, out double pcp,
            out double aoh, out double ph)
        {
            return TrySectionCore(input, out bw, out d, out acp, out pcp, out aoh, out ph, out double _, out double _);
        }

        /// <summary>
        /// Section core for torsion design. For CR/P, <paramref name="boxB"/> / <paramref name="boxH"/> return
        /// the core diameter.
        /// </summary>
        public static bool TrySectionCore(AmsLiveBeamShearInput input,
            out double bw, out double d, out double acp, out double pcp,
            out double aoh, out double ph,
            out double boxB, out double boxH)
        {
            // Web width, effective depth, outer area and perimeter, and torsion core are derived
            // with the same rules as in ShearAndTorsion.
            bw = DesignWebWidthMm(input);

            double d2 = input.CoverToTensionMm > 0 ? input.CoverToTensionMm : input.CoverTopMm;
            d = input.HeightMm - d2;
            if (d < 1.0)
                d = input.HeightMm * 0.9;

            double outerB;
            double outerH;
            OuterPerimeter(input, out outerB, out outerH, out acp, out pcp);

            double cover = input.CoverSideMm;
            if (cover < 1)
                cover = Math.Max(input.CoverTopMm, input.CoverBottomMm);
            if (cover < 1)
                cover = 25;

            string st = input.SectionType ?? "";
            if (st == "CR" || st == "P")
            {
                double dx = outerH > 1 ? outerH : outerB;
                double cx = Math.Max(1, dx - 2 * cover);
                aoh = Math.PI * cx * cx / 4.0;
                ph = Math.PI * cx;
                boxB = cx;
                boxH = cx;
            }
            else
            {
                boxB = Math.Max(1, outerB - 2 * cover);
                boxH = Math.Max(1, outerH - 2 * cover);
                // Unlike ShearAndTorsion, aoh here is the full core area without the 0.85 factor.
                aoh = boxB * boxH;
                ph = 2 * (boxB + boxH);
            }

            // True only when every returned quantity exceeds 1, so callers can skip torsion design
            // on false.
            return bw > 1 && d > 1 && acp > 1 && pcp > 1 && aoh > 1 && ph > 1;
        }

        /// <summary>Stress-block area and depth from extreme fiber of a solid or hollow circle (mm).</summary>
        public static void ConcreteCap(double outerDiameter, double wall, double depthFromExtreme,
            out double area, out double yFromExtreme)
        {
            RingOrSolidCap(outerDiameter, wall, depthFromExtreme, out area, out yFromExtreme);
        }

        /// <summary>Raises top and bottom steel equally so that their sum reaches the torsion longitudinal steel Al.</summary>
        public static void MergeTorsionLongitudinal(double asTop, double asBot, double al,
            out double top, out double bot)
        {
            top = asTop;
            bot = asBot;
            if (al <= 0 || asTop < 0 || asBot < 0)
                return;
            double theor = asTop + asBot;
            if (theor >= al)
                return;
            // The shortfall is split evenly between faces. Example: top 300, bottom 995 and Al
            // 1600 give a share of 152.5, so top becomes 452.5 and bottom 1147.5. Negative
            // (failed) inputs are passed through unchanged.
            double share = (al - theor) / 2.0;
            top = asTop + share;
            bot = asBot + share;
        }

        /// <summary>
        /// ass is the tension steel and asp the compression steel. A positive moment puts tension
        /// at the bottom; zero or negative puts it at the top.
        /// </summary>
        private static AmsLiveBeamFlexureResult MapTopBottom(double momentKNm,
            double ass, double asp)
        {
            AmsLiveBeamFlexureResult r;
            if (momentKNm <= 0)
            {
                r.AsTop = ass;
                r.AsBot = asp;
            }
            else
            {
                r.AsTop = asp;
                r.AsBot = ass;
            }
            return r;
        }
    }
}
