/*
 * Runs a fixed list of self-checks on the angle design routines and builds a text report of PASS
 * and FAIL lines. Each check method makes its own section profile and design input from the
 * fixtures at the end. It then calls Aisc360Angles, Aisc360DesignCode, SteelMemberInputs or
 * DesignCodeCatalog. It returns an empty string on success, or a short message naming the first
 * value that missed. Check turns each message into a report line and a 0 or 1, and Run returns
 * true only when these add up to zero. Fixture values given in inches, ksi and kips are converted
 * to SI through the unit constants. Each fixture call builds a new object, so a change one check
 * makes to its profile does not carry into another check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace MIBEZO.SteelDesign
{
    /// <summary>
    /// Self-checks for the single- and double-angle steel design routines.
    /// </summary>
    public static class SteelAngleTests
    {
        private const double Inch = 0.0254;               // m per in
        private const double Ksi = 6894757.293168361;     // Pa per ksi
        private const double Kip = 4448.2216152605;       // N per kip
        /// <summary>
        /// Invariant culture keeps the decimal point in failure messages the same whatever the
        /// machine's regional settings.
        /// </summary>
        private static readonly IFormatProvider Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Every check runs, even after an earlier one fails, so the report lists each result. The
        /// out report is always set before returning.
        /// </summary>
        public static bool Run(out string report)
        {
            StringBuilder log = new StringBuilder();
            int fail = 0;
            fail += Check(log, "E5 L6x6x5/8", E5Published());
            fail += Check(log, "E5 short-leg rz floor", E5ShortLegFloor());
            fail += Check(log, "E5(b) anchors", E5b());
            fail += Check(log, "rz calculated L80x8", RzCalculated());
            fail += Check(log, "rz library kept", RzLibraryKept());
            fail += Check(log, "E6 formulas", E6Formulas());
            fail += Check(log, "E6 governs", E6Governs());
            fail += Check(log, "E6 spacing", E6Spacing());
            fail += Check(log, "F10 equal leg", F10Equal());
            fail += Check(log, "Lcr source", LcrSource());
            fail += Check(log, "future codes do not run", FutureCodes());
            report = log.ToString();
            return fail == 0;
        }

        /// <summary>
        /// A null or empty error counts as a pass; any other text is written after the check name
        /// as the failure reason. Returning 0 or 1 lets Run add up failures directly.
        /// </summary>
        private static int Check(StringBuilder log, string name, string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                log.Append("PASS ").AppendLine(name);
                return 0;
            }
            log.Append("FAIL ").Append(name).Append(" — ").AppendLine(error);
            return 1;
        }

        /// <summary>L6x6x5/8, L = 12 ft, E = 29000 ksi, Fy = 36 ksi.</summary>
        private static string E5Published()
        {
            double lr = 78.26086956521739;             // L/r = 144 in / 1.84 in
            // Hand value of the E5 slenderness: 72 + 0.75 × 78.26 = 130.70, which the first
            // comparison below pins within 0.5%.
            double slen = 72.0 + 0.75 * lr;
            // Fe = pi^2 E / (KL/r)^2 with E = 29000 ksi.
            double fe = 286218.52763159137 / (slen * slen);
            // Fcr = 0.658^(Fy/Fe) Fy with Fy = 36 ksi.
            double fcr = Math.Pow(0.658, 36.0 / fe) * 36.0;
            double pn = fcr * 7.13;                   // A = 7.13 in^2
            // Hand values are compared with relative tolerances, 0.5% for KL/r and 1% for the
            // rest. With the numbers above, Fe = 286218.53 / 130.70² ≈ 16.76 ksi and Fcr ≈
            // 0.658^2.148 × 36 ≈ 14.65 ksi. Pn = 14.65 × 7.13 ≈ 104.45 kip.
            if (Math.Abs(slen - 130.7) / 130.7 > 0.005)
                return "KL/r hand " + slen.ToString("0.00", Inv);
            if (Math.Abs(fe - 16.76) / 16.76 > 0.01)
                return "Fe " + fe.ToString("0.00", Inv);
            if (Math.Abs(fcr - 14.65) / 14.65 > 0.01)
                return "Fcr " + fcr.ToString("0.00", Inv);
            if (Math.Abs(pn - 104.45) / 104.45 > 0.01)
                return "Pn " + pn.ToString("0.00", Inv);

            // A library rz must be kept as given.
            SteelSectionProfile sp = L6();
            sp.Rz = 0.02971800; sp.RzFromLibrary = true;
            // Length is 144 in in metres (144 × 0.0254 = 3.6576), the same L used for lr, so the
            // engine's slenderness can be compared with the hand value.
            SteelDesignInput i = new SteelDesignInput
            {
                Section = sp,
                Length = 3.6576000000000004,
                K22 = 1, K33 = 1,
                Connection = AngleConnectionKind.OneLegPlanar,
                ConnectedLeg = AngleLegKind.Longer,
            };
            Aisc360Engine.Available a = Aisc360Angles.Compression(sp, i);
            if (a.Clause != "E5") return "clause " + a.Clause;
            if (Math.Abs(a.Slenderness - slen) / slen > 0.005)
                return "engine KL/r " + a.Slenderness.ToString("0.00", Inv);
            // Compression receives the profile object itself, so reading Rz and its flag back
            // after the call shows whether the engine overwrote the library value.
            if (Math.Abs(sp.Rz - 0.02971800) > 1e-9 || !sp.RzFromLibrary)
                return "library rz replaced";
            // Backs Fcr out of the design strength by dividing by 0.9·Ag and converting Pa to ksi,
            // so it meets the same 14.65 ksi hand value.
            double engineFcr = a.Value / (0.9 * sp.Ag) / Ksi;
            if (Math.Abs(engineFcr - 14.65) / 14.65 > 0.01)
                return "engine Fcr ksi " + engineFcr.ToString("0.00", Inv);
            // 94.005 kip is 0.9 × 104.45, the hand Pn times the factor used just above.
            double phiPn = a.Value / Kip;
            if (Math.Abs(phiPn - 94.005) / 94.005 > 0.01)
                return "phiPn kip " + phiPn.ToString("0.00", Inv);

            // Half the design strength is applied as compression, made negative because axial is
            // tension positive, and run through the full member evaluation. That evaluation must
            // still report E5, the same strength within 1%, and compression as governing.
            i.Combos.Add(AxialCombo(-0.5 * a.Value));
            SteelDesignResult r = new Aisc360DesignCode().Evaluate(i);
            if (r.Clause != "E5") return "member clause " + r.Clause;
            if (Math.Abs(r.PhiCompression - a.Value) / a.Value > 1e-2) return "phiPn drift";
            if (r.GoverningAxialIsTension) return "compression reported as tension";
            return "";
        }

        /// <summary>
        /// Unequal angle connected by the shorter leg: the library rz stays as given
        /// and the slenderness matches the expected value.
        /// </summary>
        private static string E5ShortLegFloor()
        {
            // The 6 × 5 legs and the Shorter connected leg turn the L6 fixture into an unequal
            // angle connected by its short leg. The library rz set here must survive the call
            // unchanged before the slenderness is compared at 0.2%.
            const double ruleRz = 0.02971800;
            SteelSectionProfile sp = L6();
            sp.LegDepth = 6.0 * Inch;
            sp.LegWidth = 5.0 * Inch;
            sp.R33 = 0.36576;
            sp.R22 = 1.84 * Inch;
            sp.Rz = ruleRz; sp.RzFromLibrary = true;
            SteelDesignInput i = new SteelDesignInput
            {
                Section = sp, Length = 3.6576, K22 = 1, K33 = 1,
                Connection = AngleConnectionKind.OneLegPlanar,
                ConnectedLeg = AngleLegKind.Shorter,
            };
            Aisc360Engine.Available a = Aisc360Angles.Compression(sp, i);
            const double expected = 116.92307692307692;
            if (Math.Abs(sp.Rz - ruleRz) > 1e-9) return "floor used a recalculated rz";
            if (Math.Abs(a.Slenderness - expected) / expected > 2e-3)
                return "KL/r " + a.Slenderness.ToString("0.00", Inv) + " expected " +
                    expected.ToString("0.00", Inv);
            return "";
        }

        /// <summary>Two anchor values of the E5 slenderness equation.</summary>
        private static string E5b()
        {
            double fcr;
            // Each call must both succeed and return the anchor value; a false return or an error
            // above 1e-6 fails with the tested slenderness as the message.
            if (!Aisc360Angles.TryE5(true, false, 75.0, 1.0, 0.0, out fcr) ||
                Math.Abs(fcr - 120.0) > 1e-6) return "75";
            if (!Aisc360Angles.TryE5(true, false, 100.0, 1.0, 0.0, out fcr) ||
                Math.Abs(fcr - 145.0) > 1e-6) return "100";
            return "";
        }

        /// <summary>rz calculated for an L80x8 when no library value is given.</summary>
        private static string RzCalculated()
        {
            // Only leg sizes, thicknesses and material are given, with no area, inertia or Rz, so
            // Prepare has to compute Rz itself. It must land within 1% of 0.01573 m and leave
            // RzFromLibrary false.
            SteelSectionProfile sp = new SteelSectionProfile
            {
                Kind = SteelShapeKind.SingleAngle,
                LegDepth = 0.080, LegWidth = 0.080, Tf = 0.008, Tw = 0.008,
                Fy = 2.5e8, E = 2.0e11,
            };
            Aisc360Angles.Prepare(sp);
            if (sp.RzFromLibrary) return "flagged as library";
            if (Math.Abs(sp.Rz - 0.01573) / 0.01573 > 0.01)
                return "rz " + sp.Rz.ToString("0.00000", Inv);
            return "";
        }

        private static string RzLibraryKept()
        {
            // Area and inertias are supplied alongside a library Rz of 0.020. Prepare must leave
            // both the value (to 1e-12) and the library flag as they are.
            SteelSectionProfile sp = new SteelSectionProfile
            {
                Kind = SteelShapeKind.SingleAngle,
                LegDepth = 0.080, LegWidth = 0.080, Tf = 0.008, Tw = 0.008,
                Ag = 0.001216, I33 = 7.373e-7, I22 = 7.373e-7,
                Fy = 2.5e8, E = 2.0e11,
                Rz = 0.020, RzFromLibrary = true,
            };
            Aisc360Angles.Prepare(sp);
            if (!sp.RzFromLibrary || Math.Abs(sp.Rz - 0.020) > 1e-12)
                return "sentinel rz was replaced";
            return "";
        }

        /// <summary>E6 modified slenderness for snug-tight and welded connectors.</summary>
        private static string E6Formulas()
        {
            // With a = 0.4 and ri = 0.010, a/ri = 40, so snug-tight gives √(80² + 40²) = √8000.
            // Welded at a/ri = 40 leaves 80 unchanged. Welded at a = 0.5 (a/ri = 50) gives √(6400
            // + 625) = √7025, where 625 = (0.5 × 50)².
            double snug = Aisc360Angles.E6Slenderness(80.0, 0.4, 0.010, true);
            if (Math.Abs(snug - Math.Sqrt(8000.0)) > 1e-6) return "snug";
            double weld = Aisc360Angles.E6Slenderness(80.0, 0.4, 0.010, false);
            if (Math.Abs(weld - 80.0) > 1e-9) return "weld 40";
            double loose = Aisc360Angles.E6Slenderness(80.0, 0.5, 0.010, false);
            if (Math.Abs(loose - Math.Sqrt(7025.0)) > 1e-6) return "weld 50";
            return "";
        }

        /// <summary>E6 versus E3 for a double-angle pair with snug-tight and welded connectors.</summary>
        private static string E6Governs()
        {
            // Over 2.4 m the Pair fixture has KL/r = 2.4 / 0.04 = 60 about axis 3 and 2.4 /
            // 0.04364 ≈ 55.0 about axis 2. Snug-tight at a = 0.5 (a/ri = 50) raises the latter to
            // √(55² + 50²) = √5525 ≈ 74.3, above 60, so E6 must govern.
            SteelSectionProfile snug = Pair();
            SteelDesignInput i = new SteelDesignInput
            {
                Section = snug, Length = 2.4, K22 = 1, K33 = 1,
                ConnectorSpacing = 0.5, SnugTight = true,
            };
            Aisc360Engine.Available a = Aisc360Angles.Compression(snug, i);
            double expSnug = Math.Sqrt(5525.0);
            if (a.Clause != "E6") return "snug clause " + a.Clause + " KL/r " + a.Slenderness.ToString("0.00", Inv);
            if (Math.Abs(a.Slenderness - expSnug) > 0.15)
                return "snug KL/r " + a.Slenderness.ToString("0.00", Inv);

            SteelSectionProfile welded = Pair();
            SteelDesignInput w = new SteelDesignInput
            {
                Section = welded, Length = 2.4, K22 = 1, K33 = 1,
                ConnectorSpacing = 0.30, SnugTight = false,
            };
            // Welded at a = 0.30 gives a/ri = 30, so the axis-2 value stays near 55 and the plain
            // 60 about axis 3 governs under E3.
            a = Aisc360Angles.Compression(welded, w);
            if (a.Clause != "E3") return "welded a/ri=30 clause " + a.Clause;
            if (Math.Abs(a.Slenderness - 60.0) > 0.05)
                return "welded KL/r " + a.Slenderness.ToString("0.00", Inv);

            SteelSectionProfile loose = Pair();
            // The input w is reused with only its section and spacing changed. Welded at a = 0.50
            // gives √(55² + (0.5 × 50)²) = √3650 ≈ 60.4, just above 60, so E6 governs again.
            w.Section = loose; w.ConnectorSpacing = 0.50;
            Aisc360Engine.Available b = Aisc360Angles.Compression(loose, w);
            double expLoose = Math.Sqrt(3650.0);
            if (Math.Abs(b.Slenderness - expLoose) > 0.2)
                return "welded 50 KL/r " + b.Slenderness.ToString("0.00", Inv);
            if (b.Clause != "E6") return "welded 50 clause " + b.Clause;
            return "";
        }

        private static string E6Spacing()
        {
            // Spacing 0.8 gives a/ri = 80 with the Pair fixture. Zero axial demand leaves the
            // spacing check alone, and the result must still be non-Ok, with clause E6 and the
            // E6_SPACING note.
            SteelSectionProfile sp = Pair();
            SteelDesignInput i = new SteelDesignInput
            {
                Section = sp, Length = 2.4, K22 = 1, K33 = 1,
                ConnectorSpacing = 0.8, SnugTight = true,
                Lb = 2.4, CalculateCb = false, Cb = 1,
            };
            i.Combos.Add(AxialCombo(0));
            SteelDesignResult r = new Aisc360DesignCode().Evaluate(i);
            if (r.Status == SteelCheckStatus.Ok) return "spacing passed";
            if (r.Clause != "E6") return "clause " + r.Clause;
            if (r.NoteKeys == null || !r.NoteKeys.Contains("E6_SPACING")) return "missing E6_SPACING";

            sp = Pair();
            // A zero spacing is treated as blank, and the result must carry SPACING_ASSUMED and
            // still not be Ok.
            i.Section = sp; i.ConnectorSpacing = 0;
            r = new Aisc360DesignCode().Evaluate(i);
            if (r.NoteKeys == null || !r.NoteKeys.Contains("SPACING_ASSUMED"))
                return "missing SPACING_ASSUMED";
            if (r.Status == SteelCheckStatus.Ok) return "blank spacing passed";
            return "";
        }

        /// <summary>Equal-leg toe Mcr and F10 flexure for L6x6x5/8; Lb = 6 ft under Cb = 1.</summary>
        private static string F10Equal()
        {
            double e = 29000.0 * Ksi;
            double l = 6.0 * Inch;
            double t = 0.625 * Inch;
            double lb = 72.0 * Inch;
            // E, leg, thickness and Lb are converted to SI. Mcr here and φMn below are divided by
            // the same factor and each compared with a 1% tolerance.
            double mcrFt = Aisc360Angles.EqualLegToeMcr(e, l, t, lb, 1.0) / 112.98482902761668;
            if (Math.Abs(mcrFt - 1422.13) / 1422.13 > 0.01)
                return "Mcr " + mcrFt.ToString("0.0", Inv);

            SteelSectionProfile sp = L6();
            // F10 needs S33 and the equal-leg and major-axis flags, which the L6 fixture leaves
            // unset.
            sp.EqualLegs = true; sp.S33 = 9.242304095999999E-05; sp.MajorIs33 = true;
            Aisc360Engine.Available a = Aisc360Angles.FlexureMajor(sp, lb, 1.0);
            double phiMnFt = a.Value / 112.98482902761668;
            if (a.Clause != "F10") return "clause " + a.Clause;
            if (Math.Abs(phiMnFt - 219.28) / 219.28 > 0.01) return "phiMn " + phiMnFt.ToString("0.0", Inv);
            return "";
        }

        private static string LcrSource()
        {
            SteelDesignSettings s = new SteelDesignSettings();
            SteelPrepared p = new SteelPrepared();
            Dictionary<string, string> named = new Dictionary<string, string>();
            named["AMS.Lcr.Y"] = "3.5"; named["AMS.Mu.Z"] = "0.8";
            // For a member 7.0 long, the test expects AMS.Lcr.Y to be read as a length, giving K22
            // = 3.5 / 7.0 = 0.5. It expects AMS.Mu.Z to be read as a factor, giving K33 = 0.8 with
            // LcrZ left at the member length 7.0. Both come out marked as tag sources.
            SteelMemberInputs.Apply(p, 7.0, 3, 0, s, null, named);
            if (p.K22From != "tag" || p.Input.LcrYIsFactor) return "Lcr.Y should be a tag length";
            if (Math.Abs(p.Input.LcrY - 3.5) > 1e-9) return "Lcr.Y";
            if (Math.Abs(p.Input.K22 - 0.5) > 1e-9) return "K22";
            if (p.K33From != "tag" || !p.Input.LcrZIsFactor) return "Mu.Z should be a K factor";
            if (Math.Abs(p.Input.K33 - 0.8) > 1e-9) return "K33";
            if (Math.Abs(p.Input.LcrZ - 7.0) > 1e-9) return "Mu length";

            // A UI override replaces the tag value.
            SteelMemberOverride o = new SteelMemberOverride { HasK22 = true, K22 = 1.4 };
            // The same prepared object is reused. With the override, LcrY is expected to be the
            // member length 7.0, not the tag's 3.5, with K22 = 1.4 and the source marked ui.
            SteelMemberInputs.Apply(p, 7.0, 3, 0, s, o, named);
            if (p.K22From != "ui" || p.Input.LcrYIsFactor) return "UI K";
            if (Math.Abs(p.Input.LcrY - 7.0) > 1e-9 || Math.Abs(p.Input.K22 - 1.4) > 1e-9)
                return "UI length";
            return "";
        }

        private static string FutureCodes()
        {
            IDesignCode sp = DesignCodeCatalog.Get("SP16.13330");
            IDesignCode en = DesignCodeCatalog.Get("EN1993-1-1");
            // SP16.13330 and AISC360-16 must report themselves implemented. EN1993-1-1 must not,
            // and its Evaluate must return Unsupported with the CODE_LATER note even for an empty
            // input.
            if (!sp.IsImplemented || sp.Id != "SP16.13330") return "SP16 should be implemented";
            if (en.IsImplemented) return "future code looks implemented";
            SteelDesignResult r = en.Evaluate(new SteelDesignInput());
            if (r.Status != SteelCheckStatus.Unsupported) return "EN status";
            if (r.NoteKeys == null || !r.NoteKeys.Contains("CODE_LATER")) return "EN note";
            if (!DesignCodeCatalog.Get("AISC360-16").IsImplemented) return "AISC";
            return "";
        }

        // ---- fixtures ----

        private static SteelSectionProfile L6()
        {
            // Equal 6 × 6 × 5/8 in angle with A = 7.13 in² and r = 1.84 in about both axes,
            // converted to SI. Rz and S33 are left at zero for each test to set.
            return new SteelSectionProfile
            {
                Kind = SteelShapeKind.SingleAngle,
                LegDepth = 6.0 * Inch, LegWidth = 6.0 * Inch,
                Tf = 0.625 * Inch, Tw = 0.625 * Inch,
                Ag = 7.13 * Inch * Inch,
                R33 = 1.84 * Inch, R22 = 1.84 * Inch,
                Fy = 36.0 * Ksi, E = 29000.0 * Ksi,
                EqualLegs = true,
            };
        }

        private static SteelSectionProfile Pair()
        {
            // ComponentRi = 0.01 makes a/ri equal to the connector spacing times 100 in the E6
            // tests.
            return new SteelSectionProfile
            {
                Kind = SteelShapeKind.DoubleAngle,
                LegDepth = 0.05, LegWidth = 0.05,
                Tf = 0.005, Tw = 0.005,
                Gap = 0.01, Ag = 0.001,
                Fy = 3.45e8, E = 2.0e11,
                R33 = 0.04, R22 = 0.04364,
                ComponentRi = 0.01,
            };
        }

        private static SteelComboDemand AxialCombo(double p)
        {
            // Two stations at X = 0 and X = 1 carry the same axial force, so the demand is
            // constant along the member; a negative p is compression.
            SteelComboDemand c = new SteelComboDemand { Name = "D" };
            c.Stations.Add(new SteelStationDemand { X = 0, P = p });
            c.Stations.Add(new SteelStationDemand { X = 1, P = p });
            return c;
        }
    }
}
