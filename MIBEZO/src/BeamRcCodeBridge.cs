/*
 * Picks a beam design path from the global code number and runs flexure and shear/torsion sizing
 * for it. Code kinds other than Sp63 are passed straight to AmsLiveBeamRc, and shear for Aci318
 * goes to Aci318BeamStrength. For Sp63, concrete strength and steel yield are first mapped to the
 * nearest concrete class and rebar grade. Required tension and compression steel is then found for
 * rectangular, flanged or circular sections, and MapTopBottom places those areas on the top or
 * bottom face by moment sign. A returned area of -1 marks a section that could not be designed,
 * and that is kept apart from a false return, which means the input was not handled.
 */
using System;

namespace MIBEZO
{
    public static class BeamRcCodeBridge
    {
        /// <summary>
        /// Any exception thrown while reading Globals.codeNo yields Aci318, so design can still go
        /// on with a default code.
        /// </summary>
        public static ColumnDesignCodeKind ActiveKind
        {
            get
            {
                try
                {
                    return (ColumnDesignCodeKind)Globals.codeNo;
                }
                catch
                {
                    return ColumnDesignCodeKind.Aci318;
                }
            }
        }

        public static bool UsesSp63Strength => ActiveKind == ColumnDesignCodeKind.Sp63;

        /// <summary>
        /// Returns false only when the materials or shape cannot be handled. A section that fails
        /// to design still returns true, with -1 areas.
        /// </summary>
        public static bool TryFlexure(AmsLiveBeamFlexureInput input, out AmsLiveBeamFlexureResult result)
        {
            if (!UsesSp63Strength)
                return AmsLiveBeamRc.TryFlexure(input, out result);

            string shape = input.SectionType ?? "";
            // Non-rectangular shapes that the live solver supports go to the flanged or circular
            // Sp63 path, and any other non-"R" shape is rejected.
            if (shape != "R" && AmsLiveBeamRc.IsFlexureSupported(shape))
                return TrySp63ShapedFlexure(input, out result);

            if (shape != "R")
            {
                result = default(AmsLiveBeamFlexureResult);
                return false;
            }

            double Rb, Rbt, Rs, Rsc, Rsw;
            if (!TryMapMaterials(input.Fc, input.Fy, out Rb, out Rbt, out Rs, out Rsc, out Rsw))
            {
                result = default(AmsLiveBeamFlexureResult);
                return false;
            }

            double coverComp, coverTen;
            // A positive moment takes h0 from the bottom cover and passes the top cover on as
            // coverTen, and a zero or negative moment swaps the two.
            if (input.MomentKNm > 0.0)
            {
                coverComp = input.CoverBottomMm;
                coverTen = input.CoverTopMm;
            }
            else
            {
                coverComp = input.CoverTopMm;
                coverTen = input.CoverBottomMm;
            }

            double h0 = input.HeightMm - coverComp;
            // A cover as deep as the section gives no usable h0, so both faces are flagged -1 and
            // the call still returns true.
            if (h0 < 1.0)
            {
                result = default(AmsLiveBeamFlexureResult);
                result.AsTop = -1.0;
                result.AsBot = -1.0;
                return true;
            }

            double xiR = Sp63Design.XiR(Rs, 1.0);
            // This converts kN·m to N·mm, so 120 kN·m becomes 1.2e8.
            double M = Math.Abs(input.MomentKNm) * 1e6;
            Sp63Design.FlexureResult sp = Sp63Design.BeamRequiredAs(
                M, input.WidthMm, h0, coverTen, Rb, Rs, Rsc, xiR);

            // The tension area is -1 when the solver fails. The other face gets the compression
            // steel if any is needed, otherwise AsMin, and in every successful case it is at least
            // AsMin.
            double ass = sp.Ok ? sp.As : -1.0;
            double asp = sp.Ok ? (sp.AsComp > 0.0 ? sp.AsComp : sp.AsMin) : -1.0;
            if (sp.Ok && asp < sp.AsMin) asp = sp.AsMin;

            result = MapTopBottom(input.MomentKNm, ass, asp);
            return true;
        }

        /// <summary>
        /// The Sp63 and Aci318 code-equation solvers are used only when BeamDesignRoute reports a
        /// CodeEquation source for this shape; every other combination uses the generic
        /// AmsLiveBeamRc solver.
        /// </summary>
        public static AmsLiveBeamVTResult ShearAndTorsion(AmsLiveBeamShearInput input, double bentUpVbKN)
        {
            ColumnDesignCodeKind kind = ActiveKind;
            string shape = input.SectionType ?? "";
            BeamCheckRoute shearRoute = BeamDesignRoute.Shear(kind, shape);
            if (shearRoute.Source == BeamFormulaSource.CodeEquation
                && kind == ColumnDesignCodeKind.Aci318)
                return Aci318BeamStrength.ShearAndTorsion(input, bentUpVbKN);
            if (shearRoute.Source == BeamFormulaSource.CodeEquation
                && kind == ColumnDesignCodeKind.Sp63)
                return Sp63ShearWithLiveTorsion(input, bentUpVbKN);
            return AmsLiveBeamRc.ShearAndTorsion(input, bentUpVbKN);
        }

        private static AmsLiveBeamVTResult Sp63ShearWithLiveTorsion(AmsLiveBeamShearInput input, double bentUpVbKN)
        {
            double vu = input.ShearKN;
            // Shear carried by bent-up bars is taken off the demand before the stirrups are sized.
            double vuNet = AmsLiveBeamBentUpShear.ReduceVuKN(vu, bentUpVbKN);
            double Rb, Rbt, Rs, Rsc, Rsw;
            // If the materials cannot be mapped, the generic solver is used instead of reporting a
            // failure.
            if (!TryMapMaterials(input.Fc, input.Fy, out Rb, out Rbt, out Rs, out Rsc, out Rsw))
                return AmsLiveBeamRc.ShearAndTorsion(input, bentUpVbKN);

            double bw = WebWidthMm(input);
            double h0 = input.HeightMm - input.CoverTopMm;
            // A cover as large as the height falls back to 0.9·h, so a 500 mm beam gets h0 = 450.
            if (h0 < 1.0) h0 = input.HeightMm * 0.9;

            double Vu = Math.Abs(vuNet) * 1000.0;
            double qsw = Sp63Design.RequiredQsw(Vu, 0.0, bw, h0, Rb, Rbt);
            // When the code formula asks for no stirrups but the net shear is above 50 N, a floor
            // of 0.25·Rbt·bw is used. With Rbt 1.05 and bw 300 that floor is 78.75 N/mm.
            if (qsw <= 0.0 && Vu > 50.0)
                qsw = 0.25 * Rbt * bw;

            AmsLiveBeamVTResult r = new AmsLiveBeamVTResult();
            // A spacing that is zero or negative is taken as 100 mm.
            double sp = input.SpacingMm > 0.0 ? input.SpacingMm : 100.0;
            // An infinite qsw means the section cannot carry the shear, so both the shear and
            // total areas are flagged -1.
            if (double.IsPositiveInfinity(qsw))
            {
                r.AstShear = -1.0;
                r.AstTotal = -1.0;
                return r;
            }

            // Stirrup area per spacing is qsw·s/Rsw. With qsw 78.75, s 150 and Rsw 300 this gives
            // about 39.4 mm².
            double AstShear = Rsw > 1.0 ? qsw * sp / Rsw : 0.0;
            if (AstShear < 0.0) AstShear = 0.0;
            r.AstShear = AstShear;
            r.AstTotal = AstShear;

            double Tu = Math.Abs(input.TorsionKNm) * 1e6;
            // Torsion of 1 N·mm or less leaves a result that covers shear only.
            if (Tu <= 1.0 || AstShear < 0.0) return r;

            double bSect, hSect, aOh, ph, pOh, skinProj, coreB, coreH;
            // If the core geometry fails, only AstTotal is flagged, and the shear area already
            // found is kept.
            if (!AmsLiveBeamRc.TrySectionCore(input, out bSect, out hSect, out aOh, out ph, out pOh,
                    out skinProj, out coreB, out coreH))
            {
                r.AstTotal = -1.0;
                return r;
            }

            // The core and overall dimensions are sorted into short and long sides. Overall sides
            // under 1 mm fall back to the matching core side.
            double bShort = Math.Min(coreB, coreH);
            double bLong = Math.Max(coreB, coreH);
            double hShort = Math.Min(bSect, input.HeightMm);
            double hLong = Math.Max(bSect, input.HeightMm);
            if (hShort < 1.0) hShort = bShort;
            if (hLong < 1.0) hLong = bLong;

            Sp63Design.TorsionDemand td = Sp63Design.RequiredTorsion(
                Tu, Rb, Rs, Rsw, sp, bShort, bLong, hShort, hLong);
            if (td.SectionFail)
            {
                r.AstShear = -1.0;
                r.AstTotal = -1.0;
                r.TorsionRequired = true;
                return r;
            }

            r.TorsionRequired = td.TransverseFaceMm2 > 0.0 || td.LongitudinalFaceMm2 > 0.0;
            r.At = td.TransverseFaceMm2;
            // At is the transverse area for one face, and Al is doubled from the single-face
            // longitudinal value. The total adds the transverse area for two faces to the shear
            // stirrups.
            r.Al = 2.0 * td.LongitudinalFaceMm2;
            r.AstTotal = AstShear + 2.0 * td.TransverseFaceMm2;
            return r;
        }

        private static bool TrySp63ShapedFlexure(AmsLiveBeamFlexureInput input, out AmsLiveBeamFlexureResult result)
        {
            string shape = input.SectionType ?? "";
            if (shape == "CR" || shape == "P")
                return TrySp63CircleFlexure(input, out result);

            double Rb, Rbt, Rs, Rsc, Rsw;
            if (!TryMapMaterials(input.Fc, input.Fy, out Rb, out Rbt, out Rs, out Rsc, out Rsw))
            {
                result = default(AmsLiveBeamFlexureResult);
                return false;
            }

            // The web width is the mean of the top and bottom web thicknesses, or the section
            // width when both are missing.
            double bw = (input.TwMm + input.TwbMm) * 0.5;
            if (bw < 1.0) bw = input.WidthMm;

            // These shapes have two webs, so the thickness is doubled. For "B" the sum is capped
            // at the overall width, so with webs of 2×200 and a width of 300, bw is 300.
            if (shape == "B" || shape == "2L" || shape == "2C")
            {
                double stemSum = 2.0 * bw;
                double b0 = input.WidthMm > 1.0 ? input.WidthMm : input.BfMm;
                bw = (shape == "B" && b0 > 1.0 && stemSum > b0) ? b0 : stemSum;
            }

            double Bf = input.BfMm;
            double tf = input.TfMm;
            bool posMoment = input.MomentKNm > 0.0;

            // For these shapes a negative moment uses the bottom flange, going to the top flange
            // and then the width when a value is missing. posMoment is forced true so the flanged
            // solver always treats the chosen flange as the one in compression.
            if (shape == "I" || shape == "W" || shape == "C" || shape == "2C" || shape == "B")
            {
                if (input.MomentKNm < 0.0)
                {
                    Bf = input.BfbMm > 1.0 ? input.BfbMm : (input.BfMm > 1.0 ? input.BfMm : input.WidthMm);
                    tf = input.TfbMm > 1.0 ? input.TfbMm : input.TfMm;
                }
                posMoment = true;
            }

            if (Bf < 1.0) Bf = input.WidthMm;

            double coverComp = input.MomentKNm > 0.0 ? input.CoverBottomMm : input.CoverTopMm;
            double coverTen = input.MomentKNm > 0.0 ? input.CoverTopMm : input.CoverBottomMm;
            double h0 = input.HeightMm - coverComp;
            if (h0 < 1.0)
            {
                result = default(AmsLiveBeamFlexureResult);
                result.AsTop = -1.0;
                result.AsBot = -1.0;
                return true;
            }

            double xiR = Sp63Design.XiR(Rs, 1.0);
            double M = Math.Abs(input.MomentKNm) * 1e6;
            Sp63Design.FlexureResult sp = Sp63Design.BeamRequiredAsFlanged(
                M, Bf, bw, h0, tf, coverTen, Rb, Rs, Rsc, xiR, posMoment);

            double ass = sp.Ok ? sp.As : -1.0;
            double asp = sp.Ok ? (sp.AsComp > 0.0 ? sp.AsComp : sp.AsMin) : -1.0;
            if (sp.Ok && asp < sp.AsMin) asp = sp.AsMin;

            result = MapTopBottom(input.MomentKNm, ass, asp);
            return true;
        }

        /// <summary>
        /// Circular sections are designed directly by finding the depth of the concrete compression
        /// zone.
        /// </summary>
        private static bool TrySp63CircleFlexure(AmsLiveBeamFlexureInput input, out AmsLiveBeamFlexureResult result)
        {
            double Rb, Rbt, Rs, Rsc, Rsw;
            if (!TryMapMaterials(input.Fc, input.Fy, out Rb, out Rbt, out Rs, out Rsc, out Rsw))
            {
                result = default(AmsLiveBeamFlexureResult);
                return false;
            }

            double d = input.HeightMm > 1.0 ? input.HeightMm : input.WidthMm;
            double tf = 0.0;
            string shape = input.SectionType ?? "";
            if (shape == "P")
            {
                tf = input.TfMm > 1.0 ? input.TfMm : input.TwMm;
                // A pipe wall under 1 mm, or one at least half the diameter, is set to 0, the same
                // value that solid "CR" sections use.
                if (tf < 1.0 || tf * 2.0 >= d) tf = 0.0;
            }

            // Here a zero moment counts as positive, and a missing cover defaults to 40 mm.
            bool posMoment = input.MomentKNm >= 0.0;
            double ct = posMoment ? input.CoverBottomMm : input.CoverTopMm;
            if (ct < 1.0) ct = 40.0;
            double h0 = d - ct;
            if (h0 < 1.0 || d < 1.0)
            {
                result = default(AmsLiveBeamFlexureResult);
                result.AsTop = -1.0;
                result.AsBot = -1.0;
                return true;
            }

            double M = Math.Abs(input.MomentKNm) * 1e6;
            // Unlike the other paths, this limit is multiplied by h0, so it is a depth in mm.
            double xiR = Sp63Design.XiR(Rs, 1.0) * h0;

            // Bisection over 48 halvings of [0, 0.98d] finds the compression depth at which
            // Rb·a·lever reaches M. If M exceeds the capacity at every depth, xMax converges to
            // 0.98d.
            double lo = 0.0, hi = d * 0.98, xMax = 0.0;
            double cmax = 0.0;
            for (int it = 0; it < 48; it++)
            {
                xMax = 0.5 * (lo + hi);
                double a, z;
                AmsLiveBeamRc.ConcreteCap(d, tf, xMax, out a, out z);
                double lever = h0 - z;
                if (lever < 1.0) lever = 1.0;
                cmax = Rb * a * lever;
                if (cmax < M) lo = xMax;
                else hi = xMax;
            }

            // The minimum area is 0.1% of d·h0, so d 400 and h0 360 give 144 mm².
            double asMin = 0.001 * d * h0;
            double ass, asp;
            // Tension steel alone is enough when the depth stays within the limit (0.5 mm
            // tolerance) and the capacity reaches M. The steel then balances the concrete force
            // Rb·a/Rs.
            if (xMax <= xiR + 0.5 && cmax + 1.0 >= M)
            {
                double a, z;
                AmsLiveBeamRc.ConcreteCap(d, tf, xMax, out a, out z);
                ass = Rs > 1.0 ? Rb * a / Rs : 0.0;
                asp = asMin;
            }
            else
            {
                // Otherwise the depth is fixed at the limit and compression steel carries the
                // remaining moment over hTen. For example, 2e7 N·mm with Rsc 350 and hTen 300
                // gives As2 ≈ 190.5 mm².
                double aC, zC;
                AmsLiveBeamRc.ConcreteCap(d, tf, xiR, out aC, out zC);
                double leverC = h0 - zC;
                if (leverC < 1.0) leverC = 1.0;
                double coverTen = posMoment ? input.CoverTopMm : input.CoverBottomMm;
                if (coverTen < 1.0) coverTen = ct;
                double hTen = h0 - coverTen;
                double dMoment = M - Rb * aC * leverC;
                // No usable lever arm, a negative remaining moment, or a missing Rsc all give -1
                // on both faces.
                if (hTen < 1.0 || dMoment < 0.0 || Rsc < 1.0)
                {
                    ass = -1.0;
                    asp = -1.0;
                }
                else
                {
                    double As2 = dMoment / (Rsc * hTen);
                    ass = (Rb * aC + Rsc * As2) / Rs;
                    asp = As2 > asMin ? As2 : asMin;
                }
            }

            // A positive tension area is raised to asMin, and a -1 flag is left unchanged.
            if (ass > 0.0 && ass < asMin) ass = asMin;
            result = MapTopBottom(input.MomentKNm, ass, asp);
            return true;
        }

        private static bool TryMapMaterials(double fc, double fy, out double Rb, out double Rbt,
            out double Rs, out double Rsc, out double Rsw)
        {
            // All outputs are zeroed first, so a failed concrete lookup leaves the rebar values at
            // 0.
            Rsw = Rsc = Rs = Rbt = Rb = 0.0;
            if (!TryMapConcrete(fc, out Rb, out Rbt)) return false;
            if (!TryMapRebar(fy, out Rs, out Rsc, out Rsw)) return false;
            return true;
        }

        /// <summary>
        /// fc is scaled by 1.25 and matched to the nearest class. fc 28 gives 35, so class "35".
        /// Ties keep the lower class, so fc 22 (27.5) gives "25", and anything above 60 gives "60".
        /// </summary>
        public static bool TryMapConcrete(double fc, out double Rb, out double Rbt)
        {
            Rb = 0.0;
            Rbt = 0.0;
            if (fc < 5.0) return false;
            double want = fc * 1.25;
            string[] names = { "15", "20", "25", "30", "35", "40", "45", "50", "55", "60" };
            double[] vals = { 15, 20, 25, 30, 35, 40, 45, 50, 55, 60 };
            int best = 0;
            double bestD = Math.Abs(vals[0] - want);
            for (int i = 1; i < vals.Length; i++)
            {
                double d = Math.Abs(vals[i] - want);
                if (d < bestD)
                {
                    bestD = d;
                    best = i;
                }
            }
            return Sp63Design.TryGetConcrete(names[best], out Rb, out Rbt);
        }

        /// <summary>
        /// Yield below 300 maps to A240 and below 450 to A400, so fy 420 gives A400. Anything
        /// higher gives A500.
        /// </summary>
        public static bool TryMapRebar(double fy, out double Rs, out double Rsc, out double Rsw)
        {
            string grade;
            if (fy < 300.0) grade = "A240";
            else if (fy < 450.0) grade = "A400";
            else grade = "A500";
            return Sp63Design.TryGetRebar(grade, true, out Rs, out Rsc, out Rsw);
        }

        private static double WebWidthMm(AmsLiveBeamShearInput input)
        {
            return AmsLiveBeamRc.DesignWebWidthMm(input);
        }

        /// <summary>
        /// A zero or negative moment puts the tension area on top and the other area on the bottom,
        /// and a positive moment reverses this.
        /// </summary>
        private static AmsLiveBeamFlexureResult MapTopBottom(double momentKNm, double ass, double asp)
        {
            AmsLiveBeamFlexureResult r;
            if (momentKNm <= 0.0)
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
