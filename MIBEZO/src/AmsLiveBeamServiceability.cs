using System;

namespace MIBEZO
{
    /// <summary>
    /// Beam serviceability checks:
    ///
    ///   Δ_i   = 5·M·ℓ²/(48·Ec·I_e)
    ///   I_g   = b·h³/12
    ///   M_cr  = 0.62·√f_c · I_g / (h/2)          (N·mm)
    ///   I_cr  = b·kd³/3 + n·As·(d−kd)²,  n = 200000/Ec
    ///   I_e   = (M_cr/M_a)³·I_g + (1−(M_cr/M_a)³)·I_cr, kept within [I_cr, I_g]
    ///   Δ_lt  = Δ_i·(1 + λΔ·sustained),  λΔ = ξ/(1+50·ρ′)
    ///
    /// Limits: ℓ/LimitRatio (default 250); ACI uses ℓ/360 short-term and
    /// ℓ/240 long-term.
    /// </summary>
    public static class AmsLiveBeamServiceability
    {
        public static double EcMPa(double fcMPa)
        {
            if (fcMPa < 1.0) return 0.0;
            return 4700.0 * Math.Sqrt(fcMPa);
        }

        /// <summary>λΔ = ξ/(1+50ρ′) with ρ′ = A′s/(b·d); returns
        /// 1 + λΔ·sustained ratio (ξ defaults to 2, the ratio to 0.5).</summary>
        public static double LongTermMultiplier(double asCompMm2, double bMm, double dMm,
            double xi, double sustainedRatio)
        {
            // Degenerate geometry gives no long-term amplification.
            if (bMm < 1.0 || dMm < 1.0) return 1.0;
            double rho = Math.Max(0.0, asCompMm2) / (bMm * dMm);
            double x = xi > 0.0 ? xi : 2.0;
            double lambda = x / (1.0 + 50.0 * rho);
            // Ratios outside [0, 1] fall back to 0.5.
            double sus = (sustainedRatio >= 0.0 && sustainedRatio <= 1.0)
                ? sustainedRatio : 0.5;
            return 1.0 + lambda * sus;
        }

        public static AmsLiveBeamDeflectionResult InstantDeflection(
            AmsLiveBeamDeflectionInput input)
        {
            AmsLiveBeamDeflectionResult r = new AmsLiveBeamDeflectionResult();
            double l = input.SpanMm;
            double hH = input.HeightMm;
            double bW = input.WidthMm;
            double mAbs = Math.Abs(input.MomentKNm);
            // Tiny or missing inputs return an uncomputed result (Computed false) rather than zero
            // deflection being reported as passing.
            if (l < 50.0 || hH < 50.0 || bW < 20.0 || mAbs < 1e-6 || input.FcMPa < 1.0)
                return r;
            double ec = EcMPa(input.FcMPa);
            if (ec < 1.0) return r;

            double ig = bW * (hH * hH * hH) / 12.0;
            double yT = hH / 2.0;
            double fr = 0.62 * Math.Sqrt(input.FcMPa);
            double mcr = fr * ig / yT; // N·mm
            double mcrKNm = mcr / 1e6;
            r.IgMm4 = ig;
            r.McrKNm = mcrKNm;

            // effective depth from bottom reinforcement (fallback typical)
            double d = hH - (input.CoverBotMm > 0.0 ? input.CoverBotMm : 50.0);
            // An effective depth under half the height is replaced by 0.85·h.
            if (d < hH * 0.5) d = hH * 0.85;
            double n = 200000.0 / ec;
            // Missing tension steel assumes 1% of b·d.
            double asT = input.AsBotMm2 > 0.0 ? input.AsBotMm2 : Math.Max(0.01 * bW * d, 1.0);
            double rho = asT / (bW * d);
            // Cracked neutral-axis ratio k = √(2nρ + (nρ)²) − nρ, clamped to [0.05, 0.7].
            double kd = (Math.Sqrt(2.0 * n * rho + (n * rho) * (n * rho))) - (n * rho);
            if (kd < 0.05) kd = 0.05;
            if (kd > 0.7) kd = 0.7;
            double xCr = kd * d;
            double iCr = bW * (xCr * xCr * xCr) / 3.0
                       + n * asT * (d - xCr) * (d - xCr);

            double mStar = (mAbs * 1e6);
            double ratio = mcr / mStar;
            // Moments below cracking give ratio 1, so Ie = Ig.
            if (ratio > 1.0) ratio = 1.0;
            double rp = Math.Pow(ratio, 3.0);
            double ie = rp * ig + (1.0 - rp) * iCr;
            if (ie < iCr) ie = iCr;
            if (ie > ig) ie = ig;
            r.IeMm4 = ie;

            // Example: M = 100 kN·m, ℓ = 6000 mm, Ec·Ie = 1e14 N·mm² gives 5/48·1e8·3.6e7/1e14 ≈
            // 3.75 mm.
            double delta = (5.0 / 48.0) * mStar * l * l / (ec * ie);
            r.DeltaMm = delta;

            // limit
            double ratioLim = input.LimitRatio > 1.0 ? input.LimitRatio : 250.0;
            // Limit ratios of 1 or less fall back to ℓ/250.
            r.LimitMm = l / ratioLim;
            r.Ok = delta <= r.LimitMm + 1e-6;
            r.Computed = true;
            return r;
        }

        public static AmsLiveBeamCrackResult CrackWidth(AmsLiveBeamCrackInput input)
        {
            AmsLiveBeamCrackResult r = new AmsLiveBeamCrackResult();
            double hH = input.HeightMm;
            double bW = input.WidthMm;
            double asBot = input.AsBotMm2;
            double mAbs = Math.Abs(input.MomentKNm);
            if (hH < 50.0 || bW < 20.0 || asBot < 1.0 || mAbs < 1e-6) return r;
            // An unset cover takes 50 mm for the depth, the bar spacing and dc alike.
            double cover = input.CoverBotMm > 0.0 ? input.CoverBotMm : 50.0;
            double d = hH - cover;
            if (d < 1.0) return r;

            double jd = 0.9 * d;
            double fsMpa = (mAbs * 1e6) / (asBot * jd);
            // service stress capped at 0.6·fy
            if (input.FyMPa > 1.0 && fsMpa > 0.6 * input.FyMPa) fsMpa = 0.6 * input.FyMPa;
            r.FsMPa = fsMpa;

            double barD = input.BarDiamMm > 0.0 ? input.BarDiamMm : 14.0;
            // Without a bar count it is derived from area and diameter, at least one.
            double barCount = input.BarCount > 0.0 ? input.BarCount
                : Math.Max(1.0, asBot / (Math.PI * barD * barD / 4.0));
            double sE = (bW - 2.0 * cover) / Math.Max(1.0, barCount - 1.0);
            // If the computed spacing is under one bar diameter, width per bar is used instead.
            if (sE < barD) sE = bW / Math.Max(1.0, barCount);
            r.SpacingMm = sE;

            double dc = cover + 0.5 * barD;
            // Example: dc = 47, bw = 300, 3 bars gives A = 9400 mm², dc·A ≈ 441800, cube root ≈
            // 76.
            double a = 2.0 * dc * bW / Math.Max(1.0, barCount);
            // w = 0.0912·f_s·(dc·A)^(1/3)·1e-3 holds f_s in ksi; with f_s in MPa it is divided by
            // 6.895 (MPa per ksi). A is the per-bar tension area 2·dc·b_w/N_bars.
            double w = 0.09119999999999999 / 6.895 * fsMpa
                       * Math.Pow(dc * a, 1.0 / 3.0) / 1000.0;
            r.Wmm = w;

            double wmax = input.WmaxMm > 0.0 ? input.WmaxMm : 0.3;
            r.Ok = w <= wmax + 1e-9;
            r.Computed = true;
            return r;
        }

        /// <summary>
        /// Transverse-reinforcement index Ktr (mm) per ACI 318-25 §25.4.2.3:
        /// Ktr = 40·A_tr / (s·n), where A_tr = total area of effective
        /// transverse reinforcement crossing a potential splitting plane
        /// within the projected splice length (mm²), s = spacing along the
        /// bar (mm), and n = number of bars being developed along the
        /// splitting plane. Pass n = 0 when unknown (→ Ktr = 0).
        /// </summary>
        public static double TransverseIndexKtrMm(double stirrupDiamMm,
            double stirrupSpacingMm, int nLegs, int barsAlongSplitPlane)
        {
            if (stirrupDiamMm < 1.0 || stirrupSpacingMm < 1.0 || nLegs < 1)
                return 0.0;
            // Unknown bars along the splitting plane give Ktr = 0 rather than dividing by zero.
            if (barsAlongSplitPlane < 1) return 0.0; // unknown → assume 0
            double aTr = nLegs * Math.PI * stirrupDiamMm * stirrupDiamMm / 4.0;
            return 40.0 * aTr / (stirrupSpacingMm * barsAlongSplitPlane);
        }

        /// <summary>
        /// Development length ℓd (mm): ℓd = f_y·d_b/(4·√f_c)·ψt·ψe/λ,
        /// with ℓd ≥ 300 mm. The 3-arg overload uses all modification factors
        /// at 1.0; the 6-arg overload applies the top-bar, epoxy-coated, and
        /// lightweight-concrete factors (ψt, ψe, λ).
        /// </summary>
        public static double DevelopmentLengthMm(double fyMPa, double fcMPa,
            double barDiamMm)
        {
            return DevelopmentLengthMm(fyMPa, fcMPa, barDiamMm, false, false, false);
        }

        public static double DevelopmentLengthMm(double fyMPa, double fcMPa,
            double barDiamMm, bool topBar, bool epoxyCoated, bool lightweightConcrete)
        {
            if (barDiamMm < 1.0 || fyMPa < 1.0 || fcMPa < 1.0) return 0.0;
            double ld = (fyMPa * barDiamMm) / (4.0 * Math.Sqrt(fcMPa));
            double psiT = topBar ? 1.3 : 1.0;
            double psiE = epoxyCoated ? 1.2 : 1.0;
            double lambda = lightweightConcrete ? 0.75 : 1.0;
            // Never triggers with the values above; it keeps the divisor positive.
            if (lambda < 0.1) lambda = 1.0;
            ld = ld * psiT * psiE / lambda;
            // Example: fy 420, db 16, fc 25 gives 336 mm, above the 300 mm floor.
            if (ld < 300.0) ld = 300.0;
            return ld;
        }

        /// <summary>Development length ℓd = (f_y/(1.1·λ·√f_c))·(ψt·ψe·ψs)/((cb + Ktr)/db)·db,
        /// with (cb + Ktr)/db kept within [0.5, 2.5], ℓd ≥ 300 mm and splice = 1.3·ℓd.
        /// </summary>
        public static AmsLiveBeamServiceability.AmsLiveBeamLdResult DevelopmentLengthDetailed(
            AmsLiveBeamServiceability.AmsLiveBeamLdInput input)
        {
            AmsLiveBeamServiceability.AmsLiveBeamLdResult r =
                new AmsLiveBeamServiceability.AmsLiveBeamLdResult();
            double db = input.BarDiamMm;
            double fy = input.FyMPa;
            double fc = input.FcMPa;
            if (db < 1.0 || fy < 1.0 || fc < 1.0) return r;

            r.PsiT = input.TopBar ? 1.3 : 1.0;
            r.PsiE = input.EpoxyCoated ? 1.2 : 1.0;
            // Bars of 19 mm or less get ψs = 0.8.
            r.PsiS = (db <= 19.0) ? 0.8 : 1.0;
            r.Lambda = input.LightweightConcrete ? 0.75 : 1.0;
            if (r.Lambda < 0.1) r.Lambda = 1.0;

            double cb0 = input.ClearCoverMm > 0.0 ? input.ClearCoverMm : 40.0;
            double s0 = input.ClearSpacingMm > 0.0 ? input.ClearSpacingMm : db;
            // cb is the smaller of cover and half the clear spacing, plus half a bar, both falling
            // back to 40 mm and db.
            double csMin = Math.Min(cb0, 0.5 * s0) + 0.5 * db;
            double ktr = input.KtrMm > 0.0 ? input.KtrMm : 0.0;
            r.KtrUsedMm = ktr;
            double cbKtr = (csMin + ktr) / db;
            if (cbKtr > 2.5) cbKtr = 2.5;
            if (cbKtr < 0.5) cbKtr = 0.5;
            r.CbKtrOverDb = cbKtr;

            double coefStd = (fy / (1.1 * r.Lambda * Math.Sqrt(fc)));
            double factorPsi = (r.PsiT * r.PsiE * r.PsiS);
            double ldBase = coefStd * factorPsi / cbKtr;
            double ld = ldBase * db;
            if (ld < 300.0) ld = 300.0;
            r.LdMm = ld;
            r.SpliceMm = 1.3 * ld;
            r.Computed = true;
            return r;
        }

        /// <summary>
        /// Tension splice length ℓ_ST (ACI 318-25 §25.5.2.1: lap splice =
        /// 1.3·ℓ_d for tension bars). Same 6-arg
        /// modifier overload as <see cref="DevelopmentLengthMm(double, double, double, bool, bool, bool)"/>.
        /// </summary>
        public static double TensionSpliceMm(double fyMPa, double fcMPa, double barDiamMm)
        {
            return 1.3 * DevelopmentLengthMm(fyMPa, fcMPa, barDiamMm);
        }

        public static double TensionSpliceMm(double fyMPa, double fcMPa, double barDiamMm,
            bool topBar, bool epoxyCoated, bool lightweightConcrete)
        {
            return 1.3 * DevelopmentLengthMm(fyMPa, fcMPa, barDiamMm,
                topBar, epoxyCoated, lightweightConcrete);
        }

        /// <summary>
        /// Seismic stirrup spacing:
        ///   So = min(d/4, 8·db_long, 24·db_stirrup, 300)  in plastic-hinge zone
        ///   So = min(d/2, 300)                            outside hinge zone
        /// </summary>
        public static AmsLiveBeamSeismicStirrupResult SeismicStirrupSpacing(
            AmsLiveBeamSeismicStirrupInput input)
        {
            AmsLiveBeamSeismicStirrupResult r = new AmsLiveBeamSeismicStirrupResult();
            // Effective depth here subtracts the top cover, unlike the deflection check.
            double dEff = input.HeightMm - (input.CoverTopMm > 0.0 ? input.CoverTopMm : 50.0);
            if (dEff < 50.0) return r;
            double dbLong = input.LongBarDiamMm > 0.0 ? input.LongBarDiamMm : 14.0;
            double dbSt = input.StirrupDiamMm > 0.0 ? input.StirrupDiamMm : 8.0;
            double soAbs;
            if (input.InPlasticHingeZone)
                soAbs = Math.Min(Math.Min(dEff / 4.0, 8.0 * dbLong), Math.Min(24.0 * dbSt, 300.0));
            else
                soAbs = Math.Min(dEff / 2.0, 300.0);
            r.MaxSpacingMm = soAbs;
            r.Computed = true;
            // No provided spacing reports only the limit and passes.
            if (input.ProvidedSpacingMm <= 0.0)
            {
                r.Ok = true;
                return r;
            }
            // 0.5 mm slack absorbs rounding of the provided spacing.
            r.Ok = input.ProvidedSpacingMm <= soAbs + 0.5;
            return r;
        }

        // ===================================================================
        //  Code-routed deflection + crack checks.
        // ===================================================================
        public static AmsLiveBeamDeflectionResult DeflectionForCode(
            ColumnDesignCodeKind kind, AmsLiveBeamDeflectionInput input)
        {
            if (kind == ColumnDesignCodeKind.Sp63)
                return Sp63BeamServiceability.Deflection(input);
            AmsLiveBeamDeflectionResult r = InstantDeflection(input);
            if (!r.Computed) return r;
            double d = input.HeightMm - (input.CoverBotMm > 0.0 ? input.CoverBotMm : 50.0);
            // Long-term factor uses ξ = 2 and a sustained ratio of 0.5; ACI checks only the
            // short-term value against Ok, long-term is reported.
            double lam = LongTermMultiplier(input.AsCompMm2, input.WidthMm, d, 2.0, 0.5);
            r.DeltaLongTermMm = r.DeltaMm * lam;
            if (kind == ColumnDesignCodeKind.Aci318)
            {
                r.LimitMm = input.SpanMm / 360.0;       // Table 24.2.2 short-term
                r.LongTermLimitMm = input.SpanMm / 240.0; // Table 24.2.2 total
                r.Ok = (r.DeltaMm <= r.LimitMm + 1e-6);
            }
            else r.LongTermLimitMm = r.LimitMm;
            return r;
        }

        public static AmsLiveBeamCrackResult CrackForCode(
            ColumnDesignCodeKind kind, AmsLiveBeamCrackInput input)
        {
            if (kind == ColumnDesignCodeKind.Aci318)
                return AciTensionBarSpacing(input);
            if (kind == ColumnDesignCodeKind.Sp63)
                return Sp63BeamServiceability.CrackWidth(input);
            return CrackWidth(input);
        }

        /// <summary>ACI 318 §24.3.2 crack control as a TENSION BAR SPACING:
        /// sz = min(380·(280/fs) − 2.5·cc, 300·(280/fs)), not less than 50 mm,
        /// with fs = 2/3·fy. Returned as sz (mm) with IsSpacingCheck = true and
        /// Wmm = 0, so the renderer can never mistake sz for a crack width.</summary>
        public static AmsLiveBeamCrackResult AciTensionBarSpacing(AmsLiveBeamCrackInput input)
        {
            AmsLiveBeamCrackResult r = new AmsLiveBeamCrackResult();
            double bW = input.WidthMm, hH = input.HeightMm;
            if (bW < 20.0 || hH < 50.0) return r;
            double fy = input.FyMPa > 1.0 ? input.FyMPa : 400.0;
            double fs = 0.6666666666666666 * fy; // ACI 24.3.2: 2/3·fy
            if (fs < 1.0) return r;
            double barD = input.BarDiamMm > 0.0 ? input.BarDiamMm : 14.0;
            double cover = input.CoverBotMm > 0.0 ? input.CoverBotMm : 40.0;
            // Cover is treated as to bar centre when larger than the bar, converted to clear
            // cover, floored at 20 mm.
            double clearCover = cover > barD ? cover - 0.5 * barD : cover;
            if (clearCover < 20.0) clearCover = 20.0;
            // Example: fy 420 gives fs 280, so sz = min(380 − 2.5·cc, 300); cc = 40 yields 280 mm.
            double sz = Math.Min(380.0 * (280.0 / fs) - 2.5 * clearCover, 300.0 * (280.0 / fs));
            if (sz < 50.0) sz = 50.0;
            double barCount = input.BarCount > 0.0 ? input.BarCount : 2.0;
            double spacing = barCount > 1.0
                ? (bW - 2.0 * cover) / (barCount - 1.0) : 0.0;
            if (spacing < 0.0) spacing = 0.0;
            r.FsMPa = fs;
            r.SpacingMm = spacing;
            r.SpacingLimitMm = sz;
            r.IsSpacingCheck = true;
            r.Wmm = 0.0;
            // A single bar has no spacing to check and always passes.
            r.Ok = (barCount < 2.0 || spacing <= sz + 1e-6);
            r.Computed = true;
            return r;
        }

        public struct AmsLiveBeamLdInput
        {
            public double FyMPa;
            public double FcMPa;
            public double BarDiamMm;
            public bool TopBar;
            public bool EpoxyCoated;
            public bool LightweightConcrete;
            public double ClearCoverMm;
            public double ClearSpacingMm;
            public double KtrMm;
        }

        public struct AmsLiveBeamLdResult
        {
            public double LdMm;
            public double SpliceMm;
            public double PsiT;
            public double PsiE;
            public double PsiS;
            public double Lambda;
            public double CbKtrOverDb;
            public double KtrUsedMm;
            public bool Computed;
        }
    }
}
