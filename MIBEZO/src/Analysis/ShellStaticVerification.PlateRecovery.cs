/*
 * Adds two verification cases for quad shell force recovery. The first prescribes a
 * cylindrical-bending displacement on one element and calls ShellForceKernel.RecoverQuadNodal with
 * and without plate output. It checks the corner-averaged moments against plate theory, and checks
 * that twist, shear and membrane forces come out as zero. The second prescribes a linear in-plane
 * field and compares the strain energy from the recovered membrane forces with ½uᵀKu from
 * ShellLocalStiffness.FillMembraneDrilling12. It also checks two force components against
 * closed-form values. Both cases pack six displacement slots per corner, in CornerXY corner order,
 * and read a 4×8 per-corner result array; results go into the shared list through Add.
 */
using System;
using System.Collections.Generic;
namespace MIBEZO.Analysis {
    public static partial class ShellStaticVerification {
        /// <summary>
        /// The field w = ½κX² has constant curvature κ along X and none along Y. Plate theory then
        /// gives M11 = Dκ, M22 = νDκ, and zero twist and transverse shear over the whole element.
        /// </summary>
        private static void CaseR2PlateRecovery(List<FrameVerifyCase> list)
        {
            double a = 1.0, b = 0.75, Evar = 3.0e10, nu = 0.2, tc = 0.25;
            // Bending stiffness D = E·t³/(12(1−ν²)) = 3e10·0.015625/11.52 ≈ 4.069e7. The R2a and
            // R2b expected values are built from it: Dκ ≈ 40690 and νDκ ≈ 8138.
            double Db = Evar * tc * tc * tc / (12.0 * (1.0 - nu * nu));
            double kap = 0.001;
            // Six slots per corner, 24 in all. Only slot 2 (w) and slot 4 are set, so in-plane
            // displacements and the drilling slot stay zero; R2e's zero-membrane check relies on
            // this.
            var de = new double[24];
            for (int i = 0; i < 4; i++)
            {
                double X, Y;
                CornerXY(i, a, b, out X, out Y);
                de[6 * i + 2] = 0.5 * kap * X * X; // w
                // −κX is minus the slope dw/dX = κX at each corner, so the rotation matches the
                // deflection. This match is what lets R2d expect no transverse shear.
                de[6 * i + 4] = -kap * X;          // θy, θx=-w'=0
            }
            // Rows are corners. Columns, going by the Add labels and by R3's use of column 2, are:
            // 0–1 F11/F22, 2 F12, 3–4 M11/M22, 5 M12, 6–7 V13/V23.
            var outN = new double[4, 8];
            // The sixth argument true requests plate moments and shears. The ninth argument is 1
            // here and −1 in the two membrane-only calls; the other trailing arguments are the
            // same in all three calls.
            ShellForceKernel.RecoverQuadNodal(a, b, Evar, nu, tc, true, de, outN, 1, true, -1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 0.0, null);
            double mxx = 0, myy = 0, mxy = 0, vxz = 0, nxx = 0;
            for (int i = 0; i < 4; i++)
            {
                // M11 and M22 are signed averages, so their sign convention is tested too. M12 is
                // averaged by absolute value, so opposite-sign corner values cannot cancel into a
                // false zero.
                mxx += outN[i, 3] / 4; myy += outN[i, 4] / 4; mxy += Math.Abs(outN[i, 5]) / 4;
                // Shear and membrane checks also sum absolute values. nxx covers only F11 and F22;
                // the F12 column is not checked in this case.
                vxz += (Math.Abs(outN[i, 6]) + Math.Abs(outN[i, 7])) / 4; nxx += (Math.Abs(outN[i, 0]) + Math.Abs(outN[i, 1])) / 4;
            }
            // R2a and R2b use PassLimit as their limit, while the zero-expected checks below use a
            // fixed 1e-6.
            Add(list, "R2a", "Recovery cylindrical bending w=kР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·xР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0/2", "M11 (NР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·m/m)", mxx, Db * kap, "DР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·kappa", PassLimit);
            Add(list, "R2b", "Recovery cylindrical bending w=kР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·xР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0/2", "M22 (NР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·m/m)", myy, nu * Db * kap, "nuР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·DР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·kappa", PassLimit);
            Add(list, "R2c", "Recovery cylindrical bending w=kР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·xР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0/2", "|M12|", mxy, 0.0, "", 1e-6);
            Add(list, "R2d", "Recovery cylindrical bending w=kР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·xР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0/2", "|V13|+|V23|", vxz, 0.0, "Kirchhoff mode Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚С”Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІР‚С” no shear", 1e-6);
            Add(list, "R2e", "Recovery cylindrical bending w=kР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·xР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0/2", "|F11|+|F22|", nxx, 0.0, "membrane untouched", 1e-6);

            // не плита — M,V не выдаются
            ShellForceKernel.RecoverQuadNodal(a, b, Evar, nu, tc, false, de, outN, -1, true, -1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 0.0, null);
            // outN still holds the bending results from the first call, with M11 averaging about
            // 40690. R2f therefore passes only if the membrane-only call writes zeros into columns
            // 3–7 rather than leaving them as they were.
            double noPlate = 0;
            for (int i = 0; i < 4; i++)
            {
                for (int k = 3; k <= 7; k++) noPlate += Math.Abs(outN[i, k]); // M+V суммарно ~0
            }
            // A limit of 1e-12 demands essentially exact zeros for every moment and shear column.
            Add(list, "R2f", "Membrane-only recovery", "Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ№Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚СњР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В¬|M|,|V|", noPlate, 0.0, "includePlate=false", 1e-12);
        }

        // =====================================================================
        // Case R3: энергетическое согласование восстановленных N с Allman-жёсткостью;
        // порог 2 %.
        // =====================================================================
        private static void CaseR3RecoveryEnergyConsistency(List<FrameVerifyCase> list)
        {
            // a and b are half-sides: the area at A is taken as 4ab.
            double a = 0.9, b = 1.1, Evar = 2.5e10, nu = 0.15, tc = 0.3;
            // These are the coefficients of u = k11·X + k22·Y and v = k12·X + drill·Y. The strains
            // are then constant: εx = k11 = 3e-5, εy = drill = 4e-5, γxy = k22 + k12 = −1e-5.
            double k11 = 3e-5, k22 = -2e-5, k12 = 1e-5, drill = 4e-5;
            var de = new double[24];
            // act holds the same field in 12-slot order (u, v, rotation per corner) to match the
            // 12×12 membrane–drilling stiffness, so it can be multiplied with Ke directly.
            var act = new double[12];
            for (int i = 0; i < 4; i++)
            {
                double X, Y;
                CornerXY(i, a, b, out X, out Y);
                // gz = ½(∂v/∂X − ∂u/∂Y) = ½(1e-5 + 2e-5) = 1.5e-5, the in-plane rotation of this
                // field. It is the same at every corner.
                double gz = 0.5 * (k12 - k22);
                // u goes into slot 0 and v into slot 1. Slots 2–4 stay zero, so the element
                // carries no bending.
                de[6 * i + 0] = k11 * X + k22 * Y;
                de[6 * i + 1] = k12 * X + drill * Y;
                de[6 * i + 5] = 1.0 * gz;           // drill-double фактором 1
                // act must mirror de exactly. If the field is changed in only one of them, the two
                // energies describe different states and R3a fails.
                act[3 * i + 0] = de[6 * i + 0];
                act[3 * i + 1] = de[6 * i + 1];
                act[3 * i + 2] = gz;
            }
            var outN = new double[4, 8];
            // Plate output is off because only membrane forces enter this comparison.
            ShellForceKernel.RecoverQuadNodal(a, b, Evar, nu, tc, false, de, outN, -1, true, -1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 0.0, null);
            // линейное поле: энергия = A 0.5 (ef1 Nx + ef2 Ny + gz Nxy)
            double ef1 = k11, ef2 = drill, gz2 = k22 + k12;
            double nxm = 0, nym = 0, nxym = 0;
            // Signed corner averages of F11, F22 and F12. For a constant-strain field these should
            // equal the element-wide values.
            for (int i = 0; i < 4; i++) { nxm += outN[i, 0] / 4; nym += outN[i, 1] / 4; nxym += outN[i, 2] / 4; }
            // Full element area: 4·0.9·1.1 = 3.96.
            double A = 4.0 * a * b;
            // Energy from the recovered forces is ½A(F11·εx + F22·εy + F12·γxy), using the
            // constant strains set above.
            double gorbacheska = 0.5 * (nxm * ef1 + nym * ef2 + nxym * gz2) * A;
            var Ke = new double[12, 12];
            // Ke is built with the same a, b, E, ν and thickness as the recovery call, so both
            // energies refer to the same element.
            ShellLocalStiffness.FillMembraneDrilling12(Ke, a, b, Evar, nu, tc, -1, -1, 1, 1, 1);
            double ks = 0;
            for (int i = 0; i < 12; i++)
            {
                // ks = ½·actᵀ·Ke·act, summed over all 144 entries.
                for (int j = 0; j < 12; j++) ks += 0.5 * act[i] * Ke[i, j] * act[j];
            }
            // Passes when the recovered-force energy and the stiffness energy agree within 2e-2.
            Add(list, "R3a", "Recovery vs stiffness energy (linear field)",
                "Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В¦uР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В±Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’ВµР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0Р†РІР‚С›РЎС›Ku", gorbacheska, ks, "Allman exact on linear fields", 2e-2);

            // линейное поле: F11,F12 — точные
            double F = Evar / (1.0 - nu * nu);
            // Expected F11 = t·E/(1−ν²)·(εx + ν·εy) = 0.3·2.5575e10·(3e-5 + 0.15·4e-5) ≈
            // 7.673e9·3.6e-5 ≈ 2.762e5. F22 has no separate check and enters only through the
            // energy.
            Add(list, "R3b", "Recovery linear field", "F11", nxm,
                tc * F * (k11 + nu * drill), "", PassLimit);
            // Expected F12 = t·F·(1−ν)/2·γxy ≈ 7.673e9·0.425·(−1e-5) ≈ −3.261e4. nxym is a signed
            // average, so the sign of the shear force is checked as well.
            Add(list, "R3c", "Recovery linear field", "F12", nxym,
                tc * F * (1.0 - nu) / 2.0 * (k22 + k12), "", PassLimit);
        }

    }
}
