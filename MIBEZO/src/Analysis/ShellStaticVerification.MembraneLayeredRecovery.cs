/*
 * Closed-form and parity checks for quad shell force recovery, each result appended to the
 * caller's list as a named case. Case R1 applies uniform stretch and pure shear displacement
 * fields to one quad. It compares the node-averaged forces from ShellForceKernel.RecoverQuadNodal
 * with plane-stress formulas, then checks principal and von Mises values from
 * ShellForceKernel.Component. Case L1 gets plate and shear flags from
 * ShellForceRecovery.WallPlateFlags for wall types 2, 4 and 3. It then recovers the same random
 * displacements with the type 2 and type 4 flags and requires identical output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MIBEZO.Analysis
{
    // Verification cases for the shell force recovery: closed-form membrane states
    // and parity between the Layered and Thick wall types.
    public static partial class ShellStaticVerification
    {
        /// <summary>
        /// Maps corner index n to signed coordinates in the order (+dx,+dy), (+dx,-dy), (-dx,-dy),
        /// (-dx,+dy); n outside 0..3 throws IndexOutOfRangeException.
        /// </summary>
        private static void CornerXY(int n, double dx, double dy, out double x, out double y)
        {
            double[] sx = new[] { 1.0, 1.0, -1.0, -1.0 };
            double[] sy = new[] { 1.0, -1.0, -1.0, 1.0 };
            x = sx[n] * dx;
            y = sy[n] * dy;
        }

        // ---- Case R1: closed-form shell force recovery ---------------------------
        private static void CaseR1MembraneRecovery(List<FrameVerifyCase> list)
        {
            // Uniaxial stretch ux=eps*x, closed forms:
            //   F11=Et/(1-v2) eps, F22=v F11, F12=M11=0.
            double a = 1.2, b = 0.8, E = 3.0e10, nu = 0.2, t = 0.25;
            // Plane-stress modulus and shear modulus; with E=3e10 and nu=0.2, E1 = 3e10/0.96 =
            // 3.125e10 and Gm = 3e10/2.4 = 1.25e10.
            double E1 = E / (1.0 - nu * nu), Gm = E / (2.0 * (1.0 + nu));
            double eps = 1.0e-4;
            double[] d = new double[24];
            // Nodes carry six DOFs each, so d[6*n] is the first DOF of node n; only it is set,
            // giving ux = eps*x at every corner.
            for (int n = 0; n < 4; n++) { double cx, cy; CornerXY(n, a, b, out cx, out cy); d[6 * n] = eps * cx; }
            var f = new double[4, 8];
            ShellForceKernel.RecoverQuadNodal(a, b, E, nu, t, true, d, f, -1, true, -1, 1, 1, 1, 1, 1, 1, 1, 1, 0, null);
            // Expected F11 = 3.125e10 * 1e-4 * 0.25 = 781250 N/m, so the F22 target below is 0.2
            // of that, 156250 N/m.
            double F11 = E1 * eps * t;
            double f11m = 0, f22m = 0, r12m = 0, r33m = 0;
            // Columns 0 to 3 are checked as F11, F22, F12 and M11; the last two are averaged in
            // absolute value so opposite-signed corner values cannot cancel to a false zero.
            for (int n = 0; n < 4; n++) { f11m += f[n, 0] / 4.0; f22m += f[n, 1] / 4.0; r12m += Math.Abs(f[n, 2]) / 4.0; r33m += Math.Abs(f[n, 3]) / 4.0; }
            Add(list, "R1a", "Recovery uniaxial ux=epsР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·x", "F11 (N/m)", f11m, F11, "tР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·D11Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·eps", PassLimit);
            Add(list, "R1b", "Recovery uniaxial ux=epsР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·x", "F22 (N/m)", f22m, E1 * nu * eps * t, "tР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·D12Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·eps", PassLimit);
            // The reference is zero, so a fixed 1e-06 limit is passed instead of PassLimit.
            Add(list, "R1c", "Recovery uniaxial ux=epsР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·x", "|F12|", r12m, 0.0, "no shear", 1e-06);
            Add(list, "R1d", "Recovery uniaxial ux=epsР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·x", "|M11|", r33m, 0.0, "no plate action", 1e-06);
            // pure membrane shear ux=gam*y -> F12 = G t gam, F11 = 0
            double gam = 2.0e-4;
            // A fresh zeroed array, so no stretch DOFs from the first field carry over.
            d = new double[24];
            // The sixth DOF gets -gam/2, which equals the rotation (dv/dx - du/dy)/2 of the field
            // ux = gam*y.
            for (int n = 0; n < 4; n++) { double cx, cy; CornerXY(n, a, b, out cx, out cy); d[6 * n] = gam * cy; d[6 * n + 5] = 1.0 * (-gam / 2.0); }
            ShellForceKernel.RecoverQuadNodal(a, b, E, nu, t, true, d, f, -1, true, -1, 1, 1, 1, 1, 1, 1, 1, 1, 0, null);
            f11m = 0; r12m = 0;
            // Here F12 is averaged with its sign, since the target is positive, and F11 in
            // absolute value, since it should vanish.
            for (int n = 0; n < 4; n++) { r12m += f[n, 2] / 4.0; f11m += Math.Abs(f[n, 0]) / 4.0; }
            // Expected F12 = 1.25e10 * 0.25 * 2e-4 = 625000 N/m.
            Add(list, "R1e", "Recovery pure shear ux=gamР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·y", "F12 (N/m)", r12m, Gm * t * gam, "tР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·GР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·gam", PassLimit);
            Add(list, "R1f", "Recovery pure shear ux=gamР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·y", "|F11|", f11m, 0.0, "", 1e-06);
            // principal and von Mises forces of a given membrane state
            double[] wk = new double[8];
            // Only the three membrane slots are filled; slots 3 to 7 stay zero.
            wk[0] = 300; wk[1] = -100; wk[2] = 150;   // F11, F22, F12
            // Components 3 and 4 are the values checked as FMax and FMin, held in Fx and My.
            double Fx = ShellForceKernel.Component(wk, 3), My = ShellForceKernel.Component(wk, 4);
            // Mohr circle: centre (300-100)/2 = 100, radius sqrt(200^2 + 150^2) = 250, so FMax =
            // 350 and FMin below is -150.
            double f1 = 0.5 * (300.0 - 100) + Math.Sqrt(0.25 * 400.0 * 400 + 150.0 * 150);
            double f2 = 0.5 * (300.0 - 100) - Math.Sqrt(0.25 * 400.0 * 400 + 150.0 * 150);
            Add(list, "R1g", "Principal membrane force", "FMax", Fx, f1, "", PassLimit);
            Add(list, "R1h", "Principal membrane force", "FMin", My, f2, "", PassLimit);
            // Component 5 is checked against the von Mises combination sqrt(F11^2 + F22^2 -
            // F11*F22 + 3*F12^2) = sqrt(197500), about 444.4.
            double vm = ShellForceKernel.Component(wk, 5);
            Add(list, "R1i", "Von Mises membrane force", "FVM", vm, Math.Sqrt(300.0 * 300 + 100.0 * 100 - 300.0 * (-100) + 3 * 150.0 * 150), "", PassLimit);
        }

        // ---- Case L1: layered recovery parity -------------------------------------
        private static void CaseL1LayeredRecovery(List<FrameVerifyCase> list)
        {
            // Layered and Thick recovery from the same nodal displacements must agree,
            // and the Layered one must give plate resultants; Membrane (MType 3) omits the plate.
            double a = 0.6, b = 0.45, E = 2.5e10, nu = 0.2, t = 0.3;
            // A fixed seed makes the random displacements, and so the case results, the same on
            // every run.
            var rnd = new Random(1405);
            var d = new double[24];
            // All 24 DOFs get values in [-5e-4, 5e-4), so membrane and plate parts are both
            // excited.
            for (int i = 0; i < 24; i++) d[i] = (rnd.NextDouble() - 0.5) * 1.0e-3;
            var fT = new double[4, 8];
            var fL = new double[4, 8];
            bool pT, sT, pL, sL, pM, sM;
            ShellForceRecovery.WallPlateFlags(2, out pT, out sT);   // Thick
            ShellForceRecovery.WallPlateFlags(4, out pL, out sL);   // Layered
            ShellForceRecovery.WallPlateFlags(3, out pM, out sM);   // Membrane
            // Scores 1 only when both flags match between Thick and Layered and the plate flag is
            // on.
            Add(list, "L1a", "Layered flags = Thick flags (plate on, Mindlin)", "match", (pT == pL && sT == sL) && pL ? 1 : 0, 1.0, "stiffness: plate for MType!=3; Mindlin for 2,4", PassLimit);
            // Scores 1 only when the Membrane type reports no plate.
            Add(list, "L1b", "Membrane (3) still omits plate", "ok", pM ? 0 : 1, 1.0, "", PassLimit);
            // The two recoveries differ only in the flags from WallPlateFlags, so any difference
            // in fT and fL comes from them.
            ShellForceKernel.RecoverQuadNodal(a, b, E, nu, t, pT, d, fT, -1, sT, -1, 1, 1, 1, 1, 1, 1, 1, 1, 0, null);
            ShellForceKernel.RecoverQuadNodal(a, b, E, nu, t, pL, d, fL, -1, sL, -1, 1, 1, 1, 1, 1, 1, 1, 1, 0, null);
            double scale = 0, diff = 0, platev = 0;
            // scale is the largest Thick magnitude, diff the largest Thick minus Layered gap, and
            // platev the largest Layered magnitude in columns 3 to 7.
            for (int n = 0; n < 4; n++)
                for (int k = 0; k < 8; k++) { scale = Math.Max(scale, Math.Abs(fT[n, k])); diff = Math.Max(diff, Math.Abs(fT[n, k] - fL[n, k]));
                    if (k >= 3) platev = Math.Max(platev, Math.Abs(fL[n, k])); }
            // Reports the gap relative to scale; if all Thick outputs were zero it reports 1.0,
            // which fails the 1e-12 limit.
            Add(list, "L1c", "Layered vs Thick recovery F11..V23", "max|diff|/max|ref|", scale > 0 ? diff / scale : 1.0, 0.0, "same u, same section", 1e-12);
            // platev is printed with InvariantCulture and G4 so the note reads the same under any
            // locale.
            Add(list, "L1d", "Layered plate resultants present", "max|M,V|>0", platev > 0 ? 1 : 0, 1.0, string.Format(CultureInfo.InvariantCulture, "max|M,V|={0:G4}", platev), PassLimit);
        }
    }
}
