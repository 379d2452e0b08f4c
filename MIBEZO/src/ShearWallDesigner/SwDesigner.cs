/*
 * Sizes and checks the reinforcement of one wall storey against a list of factored demands.
 * Required finds the shear demand and minimum ratios. It then searches for the least distributed
 * vertical ratio, and after that the least boundary steel, that keeps every demand's P-M ratio at
 * or below 1, and decides whether special boundary elements are needed. Check evaluates a provided
 * layout and reuses the minimum ratios that Required stored on the same result object, so Required
 * must run on it first. Both rely on MaxDc, which rebuilds the interaction polygon for each trial
 * bar set.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.ShearWallDesigner
{
    public static class SwDesigner
    {
        /// <summary>
        /// Builds the interaction polygon once for the bar set and returns the largest
        /// demand/capacity ratio over all demands. gov is that demand's index, or -1 when the list
        /// is empty or every ratio is 0 (zero-load demands).
        /// </summary>
        static double MaxDc(SwGeometry g, SwMaterial m, SwPrefs p, List<SwBar> bars, IList<SwDemand> dem, out int gov)
        {
            var ic = SwPM.Build(g, m, p, bars);
            double mx = 0; gov = -1;
            for (int i = 0; i < dem.Count; i++)
            {
                double d = SwPM.Ratio(ic, dem[i].Pu, dem[i].Mu);
                if (d > mx) { mx = d; gov = i; }
            }
            return mx;
        }

        public static SwStoryResult Required(SwGeometry g, SwMaterial m, SwPrefs p, IList<SwDemand> dem, double dbVertMax)
        {
            var r = new SwStoryResult();

            // shear demand
            double vu = 0, pAtV = 0, mAtV = 0;
            string gov = "";
            double bestScore = 0;
            // Two selections run side by side. vu, pAtV and mAtV come from the demand with the
            // largest Vu and stay 0 if no Vu is positive. gov names the combo with the largest
            // shortfall Vu − φVc, with the first demand always seeding it.
            for (int i = 0; i < dem.Count; i++)
            {
                double vc = SwCode.Vc(g, m, p, dem[i].Pu, dem[i].Mu, dem[i].Vu);
                double d = dem[i].Vu - p.Phi_Shear * vc;
                if (dem[i].Vu > vu) { vu = dem[i].Vu; pAtV = dem[i].Pu; mAtV = dem[i].Mu; }
                if (i == 0 || d > bestScore) { bestScore = d; gov = dem[i].Combo; r.Vc = vc; }
            }
            r.VuMax = vu; r.PuAtVu = pAtV; r.MuAtVu = mAtV;
            // Vc is recomputed for the largest-Vu demand, so it and VuMax describe the same load
            // case that drives the required shear ratio.
            r.Vc = SwCode.Vc(g, m, p, pAtV, mAtV, vu);
            r.VnMax = SwCode.VnMax(g, m, p);

            // The shear-derived ratio is only an input to MinRatios, whose horizontal result is
            // stored as both the minimum and the required horizontal ratio.
            double rt = SwCode.RhoTShear(g, m, p, r.Vc, vu);
            double rv, rh; SwCode.MinRatios(g, m, p, vu, r.Vc, dbVertMax, rt, out rv, out rh);
            r.RhoVMin = rv; r.RhoHMin = rh; r.RhoHReq = rh; r.GovShear = gov;

            if (vu > p.Phi_Shear * r.VnMax)
            {
                r.SectionInadequate = true;
                r.Notes.Add("Vu exceeds phi*Vn,max (ACI 318-19 " + (p.Mode == SwDesignMode.SpecialCh18 ? "18.10.4.4" : "11.5.4.4") + "): increase thickness / length / f'c.");
            }
            // A value above 1 matches the inadequacy flag above; a nonpositive VnMax gives 0
            // instead of a division.
            r.DcShear = r.VnMax > 0 ? vu / (p.Phi_Shear * r.VnMax) : 0;

            // extreme fibre stress from P/Ag + M*c/Ig
            double ig = g.T * Math.Pow(g.Lw, 3) / 12.0;
            // Ig is the gross t·lw³/12 about the strong axis. Using |Mu| makes either moment sign
            // load the compressed fibre, and starting at 0 keeps StressMax nonnegative when every
            // combination is in net tension.
            double fmax = 0;
            for (int i = 0; i < dem.Count; i++)
            {
                double fc = dem[i].Pu / g.Ag + Math.Abs(dem[i].Mu) * (g.Lw / 2) / ig;
                if (fc > fmax) fmax = fc;
            }
            r.StressMax = fmax;

            // solve smeared vertical ratio against combined axial-flexure
            double rhoV = Math.Max(rv, 1e-6);
            // The minimum ratio is floored at 1e-6 so the section always carries some steel. Extra
            // steel is sought only when this distributed-only D/C exceeds 1.
            int gi;
            double dc = MaxDc(g, m, p, SwSteel.Smeared(g, rhoV, 0, 0), dem, out gi);
            double rOut = rhoV, beAsEach = 0;
            // Boundary zone length per end is the larger of BeLenFactor·lw and 2t; e.g. lw = 3000,
            // t = 200 and a factor of 0.1 give max(300, 400) = 400 mm.
            double lbe = Math.Max(p.BeLenFactor * g.Lw, 2 * g.T);

            if (dc > 1.0)
            {
                // If the largest distributed ratio passes, bisect between the minimum and
                // DistRhoMax. hi only ever takes values that pass, so the result satisfies D/C ≤
                // 1, assuming D/C falls as steel rises. 45 halvings shrink the bracket by 2^45.
                double rv2 = MaxDc(g, m, p, SwSteel.Smeared(g, p.DistRhoMax, 0, 0), dem, out gi);
                if (rv2 <= 1.0)
                {
                    double lo = rhoV, hi = p.DistRhoMax;
                    for (int i = 0; i < 45; i++)
                    {
                        double mid = 0.5 * (lo + hi);
                        int t;
                        if (MaxDc(g, m, p, SwSteel.Smeared(g, mid, 0, 0), dem, out t) <= 1.0) hi = mid; else lo = mid;
                    }
                    rOut = hi;
                }
                else
                {
                    // Distributed steel is held at its cap, and boundary area per end is added
                    // over lbe up to BeRatioMax·lbe·t. If even that fails, the cap is reported and
                    // the section is flagged.
                    rOut = p.DistRhoMax;
                    double beMax = p.BeRatioMax * lbe * g.T;
                    int t;
                    double dcBeMax = MaxDc(g, m, p, SwSteel.Smeared(g, rOut, beMax, lbe), dem, out t);
                    if (dcBeMax > 1.0)
                    {
                        beAsEach = beMax;
                        r.SectionInadequate = true;
                        r.Notes.Add("P-M capacity not reached with boundary steel ratio " + p.BeRatioMax.ToString("0.000") + ": increase section.");
                    }
                    else
                    {
                        // Same bisection as above, on the boundary area per end from 0 to the cap.
                        double lo = 0, hi = beMax;
                        for (int i = 0; i < 45; i++)
                        {
                            double mid = 0.5 * (lo + hi);
                            int t2;
                            if (MaxDc(g, m, p, SwSteel.Smeared(g, rOut, mid, lbe), dem, out t2) <= 1.0) hi = mid; else lo = mid;
                        }
                        beAsEach = hi;
                    }
                }
            }

            r.RhoVReq = rOut;
            r.BeAsReq = beAsEach;
            r.BeLenReq = beAsEach > 0 ? lbe : 0;

            // Final check with the chosen steel, placing boundary steel only if some is needed.
            // The neutral-axis depth is taken at the governing combination's Pu, so it stays unset
            // when no ratio is positive.
            var bars = SwSteel.Smeared(g, rOut, beAsEach, beAsEach > 0 ? lbe : 0);
            r.DcPm = MaxDc(g, m, p, bars, dem, out gi);
            r.GovPm = gi >= 0 ? dem[gi].Combo : "";
            if (gi >= 0) r.C_NeutralAxis = SwPM.NeutralAxisAtPu(g, m, bars, dem[gi].Pu);

            // special shear-wall boundary element tests governing code
            bool stressTest = fmax >= p.BoundaryStressLimit * m.Fc;
            // The drift test replaces the stress test whenever DriftRatio ≥ 0.007. It passes when
            // c reaches lw/(600·DriftRatio); e.g. lw = 3000 and 0.01 give 500 mm. Either test
            // demands boundary elements only in SpecialCh18 mode.
            bool driftTest = false;
            if (p.DriftRatio >= 0.007)
            {
                double cLim = g.Lw / (600.0 * p.DriftRatio);
                if (r.C_NeutralAxis >= cLim) driftTest = true;
            }
            bool sp = p.Mode == SwDesignMode.SpecialCh18;
            r.BoundaryRequired = sp && (p.DriftRatio >= 0.007 ? driftTest : stressTest);
            if (r.BoundaryRequired)
            {
                double c = r.C_NeutralAxis;
                // This can only lengthen the zone set by the P-M search; e.g. c = 800 and lw =
                // 3000 give max(500, 400) = 500 mm.
                double lMax = Math.Max(c - 0.1 * g.Lw, c / 2.0);
                if (lMax > r.BeLenReq) r.BeLenReq = Math.Max(lMax, 0);
                if (g.T < g.Hu / 16.0) r.Notes.Add("Thickness < hu/16 (ACI 318-19 18.10.6.4(b)): boundary width not satisfied.");
                if (c / g.Lw >= 0.375 && g.T < 300) r.Notes.Add("c/lw >= 3/8 and width < 300 mm (ACI 318-19 18.10.6.4(c)).");
            }
            else if (!sp && stressTest)
                r.Notes.Add("Extreme-fibre stress >= 0.2 f'c (ACI 318-19 18.10.6.3): provide boundary zone if this wall is a special structural wall.");

            // The squat-wall note is issued only when Mode equals the enum's default value.
            if (p.Mode == default(SwDesignMode) && g.Hw / g.Lw < 0.5)
                r.Notes.Add("hw/lw < 0.5: squat wall; strain compatibility is approximate (deep-beam behaviour).");

            return r;
        }

        public static void Check(SwGeometry g, SwMaterial m, SwPrefs p, SwProvided pv, IList<SwDemand> dem, SwStoryResult r)
        {
            // Re-evaluates P-M with the bars actually provided, overwriting the DcPm and GovPm
            // that Required stored.
            var bars = SwSteel.Actual(g, pv);
            int gi;
            r.DcPm = MaxDc(g, m, p, bars, dem, out gi);
            r.GovPm = gi >= 0 ? dem[gi].Combo : "";

            // Ratio is curtains × bar area / (t × spacing), with spacing floored at 1 mm; e.g. two
            // curtains of 113 mm² bars at 200 mm in a 200 mm wall give 226/40000 ≈ 0.0057.
            double rh = pv.Curtains * SwProvided.BarArea(pv.DiaH) / (g.T * Math.Max(pv.SpH, 1));
            double rv = pv.Curtains * SwProvided.BarArea(pv.DiaV) / (g.T * Math.Max(pv.SpV, 1));
            double maxDc = 0; string gov = "";
            // Shear D/C per demand uses the provided horizontal ratio, and φVn ≤ 0 gives 99. PhiVn
            // and Vc are kept from the governing demand; with no positive Vu, DcShear stays 0 and
            // GovShear stays empty.
            for (int i = 0; i < dem.Count; i++)
            {
                double vc = SwCode.Vc(g, m, p, dem[i].Pu, dem[i].Mu, dem[i].Vu);
                double phi = SwCode.PhiVn(g, m, p, vc, rh);
                double d = phi > 0 ? dem[i].Vu / phi : 99;
                if (d > maxDc) { maxDc = d; gov = dem[i].Combo; r.PhiVn = phi; r.Vc = vc; }
            }
            r.DcShear = maxDc; r.GovShear = gov;

            // The 1e-9 tolerance stops rounding from flagging a ratio that exactly meets the
            // minimum.
            if (rh + 1e-9 < r.RhoHMin) r.Notes.Add("Provided horizontal ratio " + rh.ToString("0.0000") + " < minimum " + r.RhoHMin.ToString("0.0000"));
            if (rv + 1e-9 < r.RhoVMin) r.Notes.Add("Provided vertical ratio " + rv.ToString("0.0000") + " < minimum " + r.RhoVMin.ToString("0.0000"));
            if (pv.SpV > SwCode.MaxSpacingVertical(g.Lw, g.T))
                r.Notes.Add("Vertical spacing exceeds ACI 318-19 11.7.2.1 limit " + SwCode.MaxSpacingVertical(g.Lw, g.T).ToString("0") + " mm");
            if (pv.SpH > SwCode.MaxSpacingHorizontal(g.Lw, g.T))
                r.Notes.Add("Horizontal spacing exceeds ACI 318-19 11.7.3.1 limit " + SwCode.MaxSpacingHorizontal(g.Lw, g.T).ToString("0") + " mm");
            if (g.T > 250 && pv.Curtains < 2)
                r.Notes.Add("Two curtains required for h > 250 mm (ACI 318-19 11.7.2.3)");
        }
    }
}
