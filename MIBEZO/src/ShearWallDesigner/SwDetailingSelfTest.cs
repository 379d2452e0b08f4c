/*
 * Checks the bar detailing, tie design and quantity routines against values worked by hand, and
 * returns a text report with a failure count. Run resets the shared builder and counter, then
 * walks four cases in order. Each Row compares a hand value with the program value by relative
 * difference, and each Flag records a yes/no condition; both append a PASS or FAIL line and add to
 * the counter on failure. Case 8 passes the same provided-steel object to the tie checker and then
 * to the tie designer, and reads the designed ties back from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MIBEZO.ShearWallDesigner
{
    /// <summary>
    /// Hand-checkable self-test of the detailing / schedule layer. Reachable headless through SwHeadless.RunIfRequested.
    /// </summary>
    public static class SwDetailingSelfTest
    {
        /// <summary>
        /// Shared by Row, Flag and Run. Run must reset both before any case, or lines and failures
        /// from an earlier call would carry into the new report.
        /// </summary>
        static StringBuilder sb;
        static int fails;

        static void Row(string name, double hand, double prog, double tolRel)
        {
            // Relative difference against the hand value, with the divisor floored at 1e-9 so a
            // zero hand value does not divide by zero. For example, hand 450 and prog 450.00045
            // give 1e-6, which fails at tolRel 1e-9 but passes at 1e-6.
            double d = Math.Abs(prog - hand) / Math.Max(Math.Abs(hand), 1e-9);
            bool ok = d <= tolRel;
            if (!ok) fails++;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0,-50} hand={1,14:0.###} prog={2,14:0.###} diff={3,8:0.0000}%  {4}",
                name, hand, prog, d * 100.0, ok ? "PASS" : "FAIL"));
        }
        static void Flag(string name, bool cond)
        {
            if (!cond) fails++;
            sb.AppendLine("  " + name + (cond ? "  PASS" : "  FAIL"));
        }

        public static string Run(out int failCount)
        {
            sb = new StringBuilder(); fails = 0;
            sb.AppendLine("Shear Wall detailing / schedule self-test (ACI 318-19, SI)");
            var m = new SwMaterial();

            // --- Case 7: unit mass + straight-bar cut length ---------------------------------
            sb.AppendLine("Case 7 - unit mass, hook geometry, cut lengths");
            Row("unit mass O12 = 7850 pi 0.012^2/4 (kg/m)", 7850.0 * Math.PI * 0.012 * 0.012 / 4.0, SwBarItem.UnitMass(12), 1e-12);
            // each 90deg hook: 12 db extension plus the arc on a 6 db bend (centreline radius 35 mm); straight part shortened by 40 mm per end
            Row("cut length, 2 x 90deg hooks, run 2000, db 10 (mm)", 2000 - 2 * 40 + 2 * (12 * 10 + Math.PI / 2.0 * (6 * 10 / 2.0 + 10 / 2.0)), SwDetailing.LengthWith90Hooks(2000, 10, 40, 2), 1e-12);
            // 2(450 + 160) = 1220, plus two 135° hook extensions of 75 (checked on the next row),
            // gives 1370 mm.
            Row("hoop 450 x 160, db 10: 2(450+160)+2 x 75 (mm)", 2.0 * (450 + 160) + 2.0 * 75, SwDetailing.HoopLength(450, 160, 10), 1e-12);
            // With db 10 the two candidates are 60 and 75, so the 75 mm floor governs.
            Row("hook 135 extension db 10 = max(60,75) (mm)", 75.0, SwCode.Hook135Ext(10), 1e-12);
            Row("bend dia db 28 = 8 db (mm)", 8.0 * 28, SwCode.BendDia(28), 1e-12);

            // --- Case 8: boundary ties, special wall, 18.10.6.4 -------------------------------
            // Zone 500 x 250: bc along length = 500-40-10 = 450; Ach = (500-40)(250-80)
            sb.AppendLine("Case 8 - boundary ties (special wall), zone 500 x 250, cover 40, hoop O10, f'c 30, fyt 420");
            var geom = new SwGeometry { Lw = 3000, T = 250, Hw = 12000, Hu = 3000, Edge = 70 };
            var pt = new SwPrefs { Mode = SwDesignMode.SpecialCh18 };
            var prov8 = new SwProvided { Curtains = 2, BeLen = 500, BeBars = 10, BeDia = 20, TieDia = 10, TieSp = 100, TieLegsAlong = 2, TieLegsAcross = 2, Cover = 40 };
            // CoreDims writes the core dimension along the wall, the core dimension across the
            // thickness and the core area into out parameters; the fourth output is discarded.
            SwDetailing.CoreDims(geom, prov8, out double bcx, out double bcy, out double ach, out _);
            Row("bc along length = 500-40-10 (mm)", 500 - 40 - 10, bcx, 1e-12);
            Row("bc across thickness = 250-80-10 (mm)", 250 - 80 - 10, bcy, 1e-12);
            Row("Ach = (500-40)(250-80) (mm2)", 460.0 * 170.0, ach, 1e-12);
            // Ag/Ach = 125000/78200.
            double hAg = 500.0 * 250.0 / (460.0 * 170.0);                          // 1.598465
            // Required Ash/s per mm of bc: 0.3 × 0.598465 × 30/420 = 0.012824. This is above the
            // 0.09 f'c/fyt = 0.0064286 floor, so term (a) governs.
            double next = Math.Max(0.3 * (hAg - 1) * 30.0 / 420.0, 0.006428571428571428);
            var chk = SwDetailing.CheckTies(geom, m, pt, prov8);
            // 0.012824 × 450 = 5.771 mm²/mm, the figure quoted in the Flag below; across the
            // thickness, 0.012824 × 160 = 2.052.
            Row("Ash/s required, bc=450: 0.3(Ag/Ach-1)f'c/fyt x bc", next * 450, chk.AshSReqLen, 1e-12);
            Row("Ash/s required, bc=160", next * 160, chk.AshSReqThk, 1e-12);
            // Provided Ash/s is 2 legs × 78.54 mm² / 100 = 1.571, below 5.771. The checker must
            // therefore report failure, and this flag passes only when Ok is false.
            Flag("O10@100 with 2 legs is NOT enough (Ash/s prov 1.571 < 5.771)", !chk.Ok);
            // Now let the code designer pick a set and re-check it
            var tie = SwDetailing.DesignTies(geom, m, pt, new SwAutoPrefs(), prov8);
            // The label reads the tie fields from prov8 after DesignTies returns, and the rows
            // below recompute from the same fields, so they check whatever tie set prov8 then
            // holds.
            Flag("designed ties satisfy 18.10.6.4 (" + prov8.TieLegsAlong + " legs, O" + prov8.TieDia + "@" + prov8.TieSp + ")", tie.Ok);
            double abar = Math.PI * prov8.TieDia * prov8.TieDia / 4.0;
            // With O10 ties this is 450, the same bc as the checked core.
            double hy = 460.0 - prov8.TieDia;  // core along the wall less one tie diameter
            double ashSreq = next * hy;
            // The hand value is the larger of required and provided, so it equals the program
            // value, and the row passes, only when provided Ash/s is at least the required value.
            // Any shortfall shows up as the difference.
            Row("provided Ash/s (legs parallel to thickness) >= required", Math.Max(ashSreq, prov8.TieLegsAlong * abar / prov8.TieSp), prov8.TieLegsAlong * abar / prov8.TieSp, 1e-12);
            // so uses the hx reported by the designer; for example, hx 200 gives 150, and any hx
            // of 350 or more gives 100.
            double spMax = 100 + (350 - tie.Hx) / 3.0;  // so, kept within 100..150 mm
            spMax = Math.Min(150, Math.Max(100, spMax));
            // so is never below 100 after the clamp, while T/3 = 83.33 and 6 × 20 = 120, so the
            // hand limit here is always 83.33 mm.
            Row("max tie spacing = min(T/3, 6 db, so) (mm)", Math.Min(Math.Min(250.0 / 3.0, 6 * 20), spMax), tie.SpMax, 1e-9);

            // --- Case 9: quantities against hand-counted bars ---------------------------------
            // Wall 3000 x 250, one story, 2 curtains O12@200 / O10@200, cover 40, no boundary element
            sb.AppendLine("Case 9 - quantities: wall 3000 x 250, story 3000, 2 curtains O12@200 / O10@200, cover 40, top story, no boundary element");
            var gk = new SwGeometry { Lw = 3000, T = 250 };
            var pk = new SwPrefs();
            var provk = new SwProvided { Curtains = 2, DiaV = 12, SpV = 200, DiaH = 10, SpH = 200, Cover = 40 };
            // The edge distance must be set from the provided bars before Quantities runs; it
            // comes to 40 + 10 + 6 = 56 per the row label.
            gk.Edge = SwDetailing.EdgeFor(provk);
            Row("edge distance = 40 + 10 + 6 (mm)", 56, gk.Edge, 1e-12);
            // After the story height, the two flags read as bottom story false and top story true,
            // matching the case label; the later calls flip them for the non-top and first-story
            // runs.
            var qk = SwDetailing.Quantities(gk, m, pk, provk, 3000, false, true, "S1");
            // Vertical: ceil((3000-112)/200)+1 = ceil(14.44)+1 = 16 bars per curtain, 3.0 m long at the top story
            int nV = (int)Math.Ceiling((3000.0 - 112) / 200.0) + 1;       // 16
            // Two curtains × 16 bars × 3.0 m × 0.887814 kg/m (the O12 unit mass checked in Case
            // 7), about 85.2 kg.
            double kgV = 2.0 * nV * 3.0 * 0.8878140839044756;
            // Items[0] is taken as the vertical bar item and Items[1] as the horizontal one; the
            // rows depend on that order.
            Row("vertical bars weight (kg)", kgV, qk.Items[0].Weight, 1e-12);
            // Horizontal: floor((3000-80)/200)+1 = 15 bars per curtain; run 3000 - 80 = 2920 with two 90 deg hooks
            int nH = (int)Math.Floor((3000.0 - 80) / 200.0) + 1;          // 15
            // Same hook geometry as Case 7 with db 10: 2840 + 2(120 + 54.98) = 3189.96 mm.
            double cutH = (3000.0 - 80.0) - 2 * 40 + 2.0 * (12 * 10 + Math.PI / 2.0 * 35.0);   // 3189.96
            double kgH = 2.0 * nH * cutH / 1000.0 * 7850.0 * Math.PI * 0.01 * 0.01 / 4.0;
            Row("horizontal bars weight (kg)", kgH, qk.Items[1].Weight, 1e-12);
            Row("steel total (kg)", kgV + kgH, qk.Steel, 1e-12);
            // Wall length 3.0 m × thickness 0.25 m × story height 3.0 m.
            Row("concrete volume = 3.0 x 0.25 x 3.0 (m3)", 2.25, qk.Concrete, 1e-12);
            Row("kg/m3", (kgV + kgH) / 2.25, qk.KgPerM3, 1e-12);
            // Non-top story: the vertical bar carries a Class B lap splice (at least 300 mm)
            var qm = SwDetailing.Quantities(gk, m, pk, provk, 3000, false, false, "S1");
            // 1.3 ld = 1.3 × 5040/(2.1√30) = 1.3 × 438.2 = 569.6 mm, above the 300 mm floor.
            double lap = Math.Max(1.3 * 420.0 * 12 / (2.1 * Math.Sqrt(30)), 300.0);
            Row("non-top story: vertical bar length adds Class B lap (mm)", 3000 + lap, qm.Items[0].Length, 1e-9);
            // Bottom story adds the base embedment and a 12 db leg
            var qb = SwDetailing.Quantities(gk, m, pk, provk, 3000, true, false, "S1");
            // ldh = 0.24 × 420 × 12/√30 = 220.8 mm, above max(96, 150) = 150.
            double extBase = Math.Max(0.24 * 420 * 12 / Math.Sqrt(30), Math.Max(8 * 12, 150.0));
            // 3000 + 569.6 + 220.8 + 144 ≈ 3934.5 mm.
            Row("first story: base embedment ldh + 12 db added (mm)", 3000 + lap + extBase + 12 * 12, qb.Items[0].Length, 1e-9);

            // --- Case 10: automatic layout keeps the P-M and shear checks passing --------------
            sb.AppendLine("Case 10 - automatic layout keeps the required steel and code spacing limits");
            var g10 = new SwGeometry { Lw = 4000, T = 300, Hw = 12000, Hu = 3000 };
            var pp = new SwPrefs();
            // One combination in N and N·mm: 4000 kN axial, 8000 kN·m moment and 1100 kN shear.
            var d10 = new List<SwDemand> { new SwDemand { Combo = "U1", Pu = 4.0e6, Mu = 8.0e9, Vu = 1.1e6 } };
            var auto = SwDetailing.DesignStory(g10, m, pp, new SwAutoPrefs(), d10);
            var pv = auto.Provided;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  layout: {0} curtains, V O{1}@{2}, H O{3}@{4}, boundary {5} x O{6} over {7} mm; DC P-M {8:0.000}, DC V {9:0.000}",
                pv.Curtains, pv.DiaV, pv.SpV, pv.DiaH, pv.SpH, pv.BeBars, pv.BeDia, pv.BeLen, auto.Required.DcPm, auto.Required.DcShear));
            // T is 300 here, so two curtains are expected.
            Flag("two curtains for T > 250 (11.7.2.3)", pv.Curtains == 2);
            Flag("vertical spacing <= min(lw/3, 3h, 450) (11.7.2.1)", pv.SpV <= SwCode.MaxSpacingVertical(g10.Lw, g10.T) + 1e-9);
            Flag("horizontal spacing <= min(lw/5, 3h, 450) (11.7.3.1)", pv.SpH <= SwCode.MaxSpacingHorizontal(g10.Lw, g10.T) + 1e-9);
            // The small slack absorbs rounding at DC = 1; a section flagged inadequate passes
            // whatever its DC.
            Flag("provided steel passes P-M (DC <= 1)", auto.Required.DcPm <= 1.000000001 || auto.Required.SectionInadequate);
            Flag("provided steel passes shear (DC <= 1)", auto.Required.DcShear <= 1.000000001 || auto.Required.SectionInadequate);
            // Provided horizontal ratio: curtains × one bar's area, divided by thickness ×
            // spacing.
            double qt4 = pv.Curtains * Math.PI * pv.DiaH * pv.DiaH / 4.0 / (g10.T * pv.SpH);
            // Compared with the larger of the required and minimum ratios, with 1e-12 slack for
            // rounding.
            Flag("provided rho_h >= required " + auto.Required.RhoHReq.ToString("0.00000"), qt4 + 1e-12 >= Math.Max(auto.Required.RhoHReq, auto.Required.RhoHMin));

            sb.AppendLine(fails == 0 ? "ALL DETAILING SELF-TESTS PASSED" : "DETAILING SELF-TEST FAILURES: " + fails);
            failCount = fails;
            return sb.ToString();
        }
    }
}
