using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MIBEZO.ShearWallDesigner
{
    /// <summary>
    /// Hand-checkable self-test (ACI 318-19, SI units: mm, N, MPa). Every number is computed independently by hand.
    /// Headless: set AMS_SW_OUT to an output path and SwHeadless.RunIfRequested writes the report.
    /// </summary>
    public static class SwSelfTest
    {
        /// <summary>
        /// Shared by every Row call in one Run; Run resets both, so two Run calls at once would mix
        /// their reports and counts.
        /// </summary>
        static StringBuilder sb;
        static int fails;

        /// <summary>
        /// Relative error against the hand value. The denominator is floored at 1e-9 so a zero hand
        /// value does not divide by zero, which turns the check into an absolute one.
        /// </summary>
        static void Row(string name, double hand, double prog, double tolRel)
        {
            double d = Math.Abs(prog - hand) / Math.Max(Math.Abs(hand), 1e-9);
            bool ok = d <= tolRel;
            if (!ok) fails++;
            // Invariant culture keeps the decimal point fixed, so reports stay comparable across
            // machine locales.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0,-46} hand={1,16:0.###} prog={2,16:0.###} diff={3,8:0.0000}%  {4}",
                name, hand, prog, d * 100.0, ok ? "PASS" : "FAIL"));
        }

        /// <summary>
        /// Builds the whole report from scratch and returns it; failCount is the number of failed
        /// rows and checks, and zero means all passed.
        /// </summary>
        public static string Run(out int failCount)
        {
            sb = new StringBuilder(); fails = 0;
            sb.AppendLine("Shear Wall Designer self-test (ACI 318-19, SI; N, mm, MPa)");

            // --- Case 1: pure compression, generic section --------------------------------------
            // Wall 3000 x 250; f'c = 30 MPa; fy = 420 MPa; vertical steel smeared: rho_v = 0.0025 -> Ast = 1875 mm2.
            // Pure-axial path: Pn = 0.85 f'c (Ag - Ast) + fy Ast = 25.5*(750000-1875) + 420*1875 = 19105875 + 787500 = 19893375 N
            sb.AppendLine("Case 1 - pure axial wall 3000 x 250, f'c 30, fy 420, rho_v = 0.0025 (Ast = 1875 mm2)");
            var gX = new SwGeometry { Lw = 3000, T = 250 };
            var mX = new SwMaterial();
            var pX = new SwPrefs();
            // Only the smeared ratio is set, with zero boundary area and length, so Ast is the
            // rho_v part alone: 0.0025 x 250 x 3000 = 1875 mm2.
            var barsX = SwSteel.Smeared(gX, 0.0025, 0, 0);
            var ix = SwPM.Build(gX, mX, pX, barsX);
            double astH = 0.0025 * 250 * 3000;                       // 1875
            double p0H = 0.85 * 30 * (750000 - astH) + 420 * astH;  // 19893375
            Row("Ast (mm2)", astH, ix.Ast, 1e-9);
            Row("P0 = 0.85fc(Ag-Ast)+fy Ast  [22.4.2.2] (N)", p0H, ix.P0, 1e-9);
            // 0.8 x 0.65 x 19893375 = 10344555 N, the compression cap the interaction diagram must
            // use.
            Row("phiPn,max = 0.8*0.65*P0  [22.4.2.1] (N)", 0.8 * 0.65 * p0H, ix.PhiPnMax, 1e-9);
            Row("phiPt = -0.9 fy Ast  [22.4.3.1] (N)", -0.9 * 420 * astH, ix.PhiPtMax, 1e-9);
            {
                // With Mu = 0 the ratio should be Pu over the axial cap, 5e6 / 10344555 = 0.4834.
                double dc = SwPM.Ratio(ix, 5e6, 0);                  // Pu = 5.0e6 N, Mu = 0
                Row("D/C for Pu = 5.0e6 N, M = 0", 5e6 / (0.8 * 0.65 * p0H), dc, 1e-6);
            }

            // --- Case 2: two bar groups at the ends ----------------------------------------------
            // Wall 2000 x 200, bars y = 100 and 1900 (2 x 1000 mm2, End 100), f'c 30, fy 420, c = 400 mm
            // beta1 = 0.85 - 0.05*(30-28)/7 = 0.8357142857
            sb.AppendLine("Case 2 - P-M point, wall 2000 x 200, f'c 30, fy 420, two 1000 mm2 bar groups at 100 mm from each end face, c = 400 mm");
            var g2 = new SwGeometry { Lw = 2000, T = 200, Edge = 100 };
            var m2 = new SwMaterial();
            var p2 = new SwPrefs();
            // The bars are listed top first on purpose; the result must not depend on list order.
            var bars2 = new List<SwBar> { new SwBar { Y = 1900, As = 1000 }, new SwBar { Y = 100, As = 1000 } };
            double c = 400;
            SwPM.Nominal(g2, m2, bars2, c, out double pn, out double mn, out double et);
            double beta = 0.85 - 0.05 * (30.0 - 28.0) / 7.0;           // 0.8357142857
            double a = beta * c;                                        // 334.28571
            // concrete resultant force = 0.85 f'c a b; compression bars yield (less the displaced concrete), tension bars yield
            double fsC = 420.0 - 0.85 * 30.0;                           // 394.5
            double fsT = -420.0;
            double F1 = 0.85 * 30 * (200 * a), z1 = 1000 - a / 2.0;
            double pnH2 = F1 + 1000 * fsC + 1000 * fsT;
            // Moments are taken about mid-length (y = 1000), so each bar group has a 900 mm lever
            // arm and the concrete resultant has 1000 - a/2.
            double mnH = F1 * z1 + 1000 * fsC * 900.0 + 1000 * fsT * -900.0;
            Row("a = beta1 c, beta1 = 0.85-0.05(30-28)/7 (mm)", a, m2.Beta1 * c, 1e-12);
            Row("Pn (N)", pnH2, pn, 1e-9);
            Row("Mn about mid-length (N*mm)", mnH, mn, 1e-9);
            Row("eps_t (tension +)", (1900.0 - c) / c * 0.003, et, 1e-9);
            // Governing strain eps_t = (1900-c)/c*0.003 = 0.01125 >= 0.0051 -> phi [Table 21.2.2]
            Row("phi (eps_t = 0.01125 >= 0.0051 -> 0.90)  [Table 21.2.2]", 0.90, SwPM.Phi(m2, p2, et), tolRel: 1e-12);
            // Contour consistency: scale the point by phi -> demand sits on the curve -> D/C ~ 1.0
            var it2 = SwPM.Build(g2, m2, p2, bars2);
            // phi = 0.9, so 0.81 = 0.9 x phi, which is 90 % of the design point. A ratio near 0.9
            // shows the ratio scales radially; the 0.01 tolerance allows for polygon chord error.
            double dc0 = SwPM.Ratio(it2, 0.81 * pnH2, 0.81 * mnH);
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  D/C of a demand at 0.90 x (phi Pn, phi Mn) of this point: {0:0.0000} (expected ~0.900; polygon chord error)", dc0));
            if (Math.Abs(dc0 - 0.9) > 0.01) fails++;
            double dc1 = SwPM.Ratio(it2, 0.90 * pnH2, 0.90 * mnH);
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  D/C of a demand exactly on (phi Pn, phi Mn): {0:0.0000} (expected ~1.000)", dc1));
            if (Math.Abs(dc1 - 1.0) > 0.01) fails++;
            // phiMn of the two-group section at P = 0 by hand, both groups yielding:
            // 0.85*30*200 a + 1000*394.5 - 1000*420 = 0 -> a = 25500/5100 = 5 mm
            double ap = 1000.0 * (-fsT - fsC) / (0.85 * 30.0 * 200.0);
            double mn0 = 0.85 * 30 * (200 * ap) * (1000 - ap / 2) + 1000 * fsC * 900 + 1000 * fsT * -900;
            // Reported only and never counted as a failure, because the program's curve
            // interpolates between grid points in c and need not pass through this exact point.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  (hand phiMn at P=0, two-group section) = {0:0.###} N*mm (shown for reference; program polygon interpolates between c-grid points)", 0.9 * mn0));

            // --- Case 3: shear, ordinary --------------------------------------------------------
            // Wall 3000 x 250 x hw 12000; f'c = 30; fyt = 420; phi_shear = 0.75
            sb.AppendLine("Case 3 - shear only, wall 3000 x 250 x hw 12000, f'c 30, fyt 420");
            var g3 = new SwGeometry { Lw = 3000, T = 250, Hw = 12000 };
            var m3 = new SwMaterial();
            var p3 = new SwPrefs { Mode = SwDesignMode.OrdinaryCh11 };
            double l3 = Math.Sqrt(30.0), Acv3 = 250 * 3000, d3 = 0.8 * 3000;
            double vu3 = 8.0e5;                              // N
            // Mu/Vu = hw = 12000, so in equation (b) Mu/Vu - lw/2 = 10500 stays positive.
            double mu3 = vu3 * 12000.0;                      // N*mm, Mu/Vu = hw
            double vn1 = 0.27 * l3 * 250 * d3;               // (a)
            // 3000 is lw, which multiplies the term 0.1 sqrt(f'c) in equation (b); the 3000/2 is
            // lw/2.
            double vn2 = (0.05 * l3 + 3000 * (0.1 * l3) / (mu3 / vu3 - 3000 / 2.0)) * 250 * d3;  // (b), Mu/Vu - lw/2 = 10500
            double vcH = Math.Min(vn1, vn2);
            // Can be negative when Vc alone is enough; the program is expected to return the same
            // raw value.
            double rhotH = (vu3 / 0.75 - vcH) / (250 * d3 * 420.0);
            Row("Vc = min[(a),(b)]  [11.5.4.6] (N)", vcH, SwCode.Vc(g3, m3, p3, 0.0, mu3, vu3), 1e-9);
            Row("rho_t,req = (Vu/phi - Vc)/(h d fyt)  [11.5.4.8]", rhotH, SwCode.RhoTShear(g3, m3, p3, vcH, vu3), 1e-9);
            Row("Vn,max = 0.83 sqrt(fc) h d  [11.5.4.4] (N)", 0.83 * l3 * 250 * d3, SwCode.VnMax(g3, m3, p3), 1e-9);
            // Special wall: Vc = alpha_c sqrt(fc) Acv with alpha_c at hw/lw = 4 -> 0.17 (18.10.4.1)
            var pS = new SwPrefs { Mode = SwDesignMode.SpecialCh18 };
            Row("Special: Vc = alpha_c sqrt(fc) Acv, hw/lw = 4 -> 0.17  [18.10.4.1] (N)", 0.17 * l3 * Acv3, SwCode.Vc(g3, m3, pS, 0.0, mu3, vu3), 1e-9);
            // Linear interpolation between 0.25 at hw/lw = 1.5 and 0.17 at 2.0 gives 0.21 at 1.75.
            Row("alpha_c at hw/lw = 1.75 (linear 0.25..0.17)", 0.25 - 0.08 * (1.75 - 1.5) / (2.0 - 1.5), SwCode.AlphaC(1.75), 1e-12);

            // --- Case 3b: phiVn with distributed steel {qt, phi = 0.75} --------------------------
            // Two curtains of O12 at 200 mm each way: qt = 2*113.097/(250*200) = 0.004523893  [11.5.4.8 term]
            var prov = new SwProvided { Curtains = 2, DiaH = 12, SpH = 200 };
            // Two bars of area 113.097 mm2 over a 250 x 200 area give qt = 0.004524.
            double qt3 = Math.PI * 12 * 12 / 4.0 * 2 / (250.0 * 200);
            double phV = 0.75 * Math.Min(vcH + qt3 * 250 * d3 * 420, 0.83 * l3 * 250 * d3);
            Row("phiVn for 2 x O12@200  [21.2.1, 11.5.4.8] (N)", phV, SwCode.PhiVn(g3, m3, p3, SwCode.Vc(g3, m3, p3, 0.0, mu3, vu3), qt3), 1e-9);

            // --- Case 4: development / splice / hooks / ties ------------------------------------
            sb.AppendLine("Case 4 - development / splice / hooks (f'c 30, fy 420)");
            var m4 = new SwMaterial();
            Row("ld #16 (db<=19, spacing/cover ok) = fy db/(2.1 sqrt fc)", 420.0 * 16 / (2.1 * Math.Sqrt(30)), SwCode.Ld(16, m4, true), 1e-9);
            Row("lap class B #16 = 1.3 ld", 420.0 * 16 / (2.1 * Math.Sqrt(30)) * 1.3, SwCode.LapClassB(16, m4, true), 1e-9);
            Row("ldh #16 = 0.24 fy db/sqrt(fc)", 0.24 * 420 * 16 / Math.Sqrt(30), SwCode.Ldh(16, m4), 1e-9);
            // 18.10.6.4(a): Ash/s >= 0.3 (Ag/Ach - 1) f'c/fyt = 0.3*(1.44-1)*30/420 = 0.009428571 (governing)
            // and 18.10.6.4(b): Ash/s >= 0.09 f'c/fyt = 0.09*30/420 = 0.006428571
            Row("min tie Ash/s (bc=400,Ag/Ach=1.44) mm2/mm", Math.Max(0.009428571428571427, 0.006428571428571428) * 400.0, SwCode.AshOverS(400, 1.44, 1.0, m4) * 1.0 * 0 + SwCode.AshOverS(400, 1.44, 1.0, m4) * 1.0, 1e-9);

            // --- Case 5: required design a priori -----------------------------------------------
            // Wall 4000 x 250, hw 12000, one demand Pu = 3.0e6 N, Mu = 6.0e9 N*mm, Vu = 9.0e5 N (ordinary Ch.11)
            sb.AppendLine("Case 5 - required design, wall 4000 x 250, Hw 12000, Pu = 3000 kN, Mu = 6000 kN.m, Vu = 900 kN (ordinary Ch.11)");
            var g5 = new SwGeometry { Lw = 4000, T = 250, Hw = 12000, Hu = 3000 };
            var m5 = new SwMaterial();
            var pp5 = new SwPrefs();
            var dem5 = new List<SwDemand> { new SwDemand { Combo = "1.2D+1.6L", Pu = 3.0e6, Mu = 6.0e9, Vu = 9.0e5 } };
            // 16.0 is passed through as it stands; only the returned ratios and areas are checked
            // here.
            var st5 = SwDesigner.Required(g5, m5, pp5, dem5, 16.0);
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "  rho_v,req = {0:0.00000}  rho_h,req = {1:0.00000}  boundary As/end = {2:0.0} mm2  DC(P-M) = {3:0.000}  DC(V,section) = {4:0.000}  c = {5:0.0} mm",
                st5.RhoVReq, st5.RhoHReq, st5.BeAsReq, st5.DcPm, st5.DcShear, st5.C_NeutralAxis));
            // A demand ratio above 1 is allowed only when the designer also flags the section as
            // inadequate.
            if (st5.DcPm > 1.000001 && !st5.SectionInadequate) fails++;
            // Back-check: the returned steel must give DC <= 1
            var barsRC = SwSteel.Smeared(g5, st5.RhoVReq, st5.BeAsReq, st5.BeLenReq);
            var itRC = SwPM.Build(g5, m5, pp5, barsRC);
            double dcRC = SwPM.Ratio(itRC, 3.0e6, 6.0e9);
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  back-check DC with the returned steel: {0:0.0000} (must be <= 1.000)", dcRC));
            if (dcRC > 1.000001) fails++;
            // Unless the steel is at the code minimum, 2 % less steel must fail
            bool atMin = Math.Abs(st5.RhoVReq - st5.RhoVMin) < 1e-9 && st5.BeAsReq == 0.0;
            if (!atMin)
            {
                // Only one component is cut by 2 %: boundary steel if there is any, otherwise the
                // smeared ratio.
                var barsRC2 = SwSteel.Smeared(g5, st5.RhoVReq * (st5.BeAsReq > 0 ? 1.0 : 0.98), st5.BeAsReq * 0.98, st5.BeLenReq);
                double dcRC2 = SwPM.Ratio(SwPM.Build(g5, m5, pp5, barsRC2), 3.0e6, 6.0e9);
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "  2 % less steel -> DC = {0:0.0000} (must exceed 1.000 => required steel is minimal)", dcRC2));
                // The check passes only if the cut steel fails, which proves the returned amount
                // is not oversized.
                if (dcRC2 <= 1.0) fails++;
            }
            else sb.AppendLine("  required steel is at the code minimum (P-M does not govern)");

            sb.AppendLine(fails == 0 ? "ALL SELF-TESTS PASSED" : "SELF-TEST FAILURES: " + fails);
            failCount = fails;
            return sb.ToString();
        }
    }
}
