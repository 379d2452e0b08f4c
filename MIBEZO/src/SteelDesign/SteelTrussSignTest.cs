/*
 * Self-checks the steel design path. It verifies the design-code catalog, solves a three-bar roof
 * truss under an apex load with a small stiffness solver, and feeds the bottom-chord axial result
 * into an AISC 360 evaluation that must report tension under clause D2. Each check appends a PASS
 * or FAIL line to a shared StringBuilder. Run adds a summary at the top and returns true only when
 * all three checks pass.
 */
using System;
using System.Globalization;
using System.Text;
using MIBEZO.Core.Model;

namespace MIBEZO.SteelDesign
{
    public static class SteelTrussSignTest
    {
        public static bool Run(out string report)
        {
            StringBuilder sb = new StringBuilder();
            int failures = 0;
            failures += CheckCatalog(sb) ? 0 : 1;
            double bottom;
            double left;
            double right;
            // If the solve fails, bottom is still 0 when CheckDesign runs.
            failures += SolveTruss(out bottom, out left, out right, sb) ? 0 : 1;
            failures += CheckDesign(bottom, sb) ? 0 : 1;
            // The summary is inserted at position 0 after all checks, so it heads the report above
            // the per-check lines.
            sb.Insert(0, failures == 0 ? "Steel truss sign: PASS" + Environment.NewLine : "Steel truss sign: FAIL (" + failures.ToString(CultureInfo.InvariantCulture) + ")" + Environment.NewLine);
            report = sb.ToString();
            return failures == 0;
        }

        private static bool CheckCatalog(StringBuilder sb)
        {
            bool ok = DesignCodeCatalog.Aisc360.IsImplemented
                && DesignCodeCatalog.Sp16.IsImplemented
                && !DesignCodeCatalog.En1993.IsImplemented
                && DesignCodeCatalog.Get("SP16.13330").Id == "SP16.13330"
                && DesignCodeCatalog.Get("EN1993-1-1").Id == "EN1993-1-1"
                && !DesignCodeCatalog.Get("en1993-1-1").IsImplemented;
            SteelDesignResult en = DesignCodeCatalog.En1993.Evaluate(new SteelDesignInput());
            // A registered but unimplemented code must answer even an empty input with Unsupported
            // and a CODE_LATER note.
            ok = ok && en.Status == SteelCheckStatus.Unsupported && en.NoteKeys.Contains("CODE_LATER");
            Line(sb, ok, "catalog: AISC 360-16 and SP 16.13330 implemented, EN 1993-1-1 registered for later");
            return ok;
        }

        private static bool SolveTruss(out double bottom, out double left, out double right, StringBuilder sb)
        {
            bottom = left = right = 0;
            // Three free DOFs: 0 is the right support's x, and 1 and 2 are the apex x and y.
            double[,] k = new double[3, 3];
            double[] f = new double[3];
            // A 10 kN downward load at the apex. By statics, each rafter carries about 8333 N of
            // compression and the bottom chord about 6667 N of tension; the test checks only
            // signs.
            f[2] = -10000;
            // Each dof array is [ux1, uy1, ux2, uy2], with -1 marking a fixed direction; the left
            // support is pinned and the right one rolls in x.
            AddBar(k, 0, 0, 8, 0, 200e9, 0.004, new int[] { -1, -1, 0, -1 });
            AddBar(k, 0, 0, 4, 3, 200e9, 0.004, new int[] { -1, -1, 1, 2 });
            AddBar(k, 8, 0, 4, 3, 200e9, 0.004, new int[] { 0, -1, 1, 2 });
            double[] u;
            if (!Solve(k, f, out u)) { Line(sb, false, "truss stiffness did not solve"); return false; }
            // Both rafters are 3-4-5 triangles, so their length is 5 m.
            double L = Math.Sqrt(25);
            double ux = u[0], uxr = u[1], uy = u[2];
            bottom = SteelAxialConvention.DiagramAxial(200e9, 0.004, 8, 0, ux);
            left = SteelAxialConvention.DiagramAxial(200e9, 0.004, L, 0, AxialOf(0, 0, 4, 3, 0, 0, uxr, uy));
            right = SteelAxialConvention.DiagramAxial(200e9, 0.004, L, 0, AxialOf(8, 0, 4, 3, ux, 0, uxr, uy));
            // Also requires the apex to move downward, which confirms the load sign reached the
            // solution.
            bool ok = bottom > 0 && left < 0 && right < 0 && uy < 0;
            Line(sb, ok, "bottom chord tension P=" + bottom.ToString("G6", CultureInfo.InvariantCulture) + "  rafters P=" + left.ToString("G6", CultureInfo.InvariantCulture) + ", " + right.ToString("G6", CultureInfo.InvariantCulture));
            return ok;
        }

        private static bool CheckDesign(double bottomAxial, StringBuilder sb)
        {
            // Section properties are in SI units: metres and pascals.
            SteelSectionProfile sec = new SteelSectionProfile
            {
                Kind = SteelShapeKind.WideFlange, Name = "W", Ag = 0.009, Fy = 345e6, E = 200e9, G = 77e9,
                Depth = 0.35, FlangeWidth = 0.17, Tf = 0.014, Tw = 0.008,
                I33 = 2.0e-4, I22 = 2.0e-5, S33 = 1.1e-3, S22 = 2.4e-4, Z33 = 1.3e-3, Z22 = 3.6e-4,
                R33 = 0.15, R22 = 0.04, J = 5.0e-7, Cw = 1.0e-6
            };
            SteelDesignInput input = new SteelDesignInput
            {
                Section = sec, Length = 8, K22 = 1.0, K33 = 1.0, Lb = 8, CalculateCb = false, Cb = 1.0
            };
            // A single station at mid-span carries the bottom-chord axial as the demand.
            SteelStationDemand dem = new SteelStationDemand { X = 4.0, P = bottomAxial };
            input.Combos.Add(new SteelComboDemand { Name = "Gravity", Stations = { dem } });
            SteelDesignResult r = DesignCodeCatalog.Aisc360.Evaluate(input);
            bool tensionLine = false;
            // Looks for a D2 line with positive demand whose capacity equals PhiTension to within
            // a relative 1e-6.
            if (r.Limits != null)
                foreach (SteelLimitLine l in r.Limits)
                    if (l.Clause == "D2" && l.Demand > 0 && r.PhiTension > 0
                        && Math.Abs(l.Capacity - r.PhiTension) <= 1e-6 * r.PhiTension) tensionLine = true;
            bool ok = r.GoverningAxialIsTension && tensionLine && r.GovP > 0 && r.Status != SteelCheckStatus.Unsupported
                && r.Status != SteelCheckStatus.InsufficientData;
            Line(sb, ok, "design classifies bottom-chord axial as tension (D2), GovP=" + r.GovP.ToString("G6", CultureInfo.InvariantCulture) + " clause=" + r.Clause + " status=" + r.Status.ToString());
            return ok;
        }

        private static double AxialOf(double x1, double y1, double x2, double y2, double ux1, double uy1, double ux2, double uy2)
        {
            double dx = x2 - x1, dy = y2 - y1;
            double L = Math.Sqrt(dx * dx + dy * dy);
            double cx = dx / L, cy = dy / L;
            // Projects the relative end displacement onto the bar's unit vector, so a positive
            // value means elongation; for the left rafter this is 0.8·uxr + 0.6·uy.
            return cx * (ux2 - ux1) + cy * (uy2 - uy1);
        }

        // Truss bar assembly in global DOFs: dof[i] is global index or -1 for fixed.
        private static void AddBar(double[,] k, double x1, double y1, double x2, double y2, double e, double area, int[] dof)
        {
            double dx = x2 - x1, dy = y2 - y1;
            double L = Math.Sqrt(dx * dx + dy * dy);
            double cx = dx / L, cy = dy / L;
            // For the bottom chord, 200e9 × 0.004 / 8 = 1e8 N/m.
            double ea = e * area / L;
            double[] dir = new double[] { cx, cy, -cx, -cy };
            for (int i = 0; i < 4; i++)
            {
                if (dof[i] < 0) continue;
                for (int j = 0; j < 4; j++)
                {
                    if (dof[j] < 0) continue;
                    // Adds the outer product of the direction vector scaled by EA/L, skipping
                    // fixed ends, so only free DOFs are assembled.
                    k[dof[i], dof[j]] += ea * dir[i] * dir[j];
                }
            }
        }

        private static bool Solve(double[,] k, double[] f, out double[] u)
        {
            int n = f.Length;
            u = new double[n];
            // Augmented matrix [k | f]; k and f are left unchanged.
            double[,] a = new double[n, n + 1];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++) a[i, j] = k[i, j];
                a[i, n] = f[i];
            }
            for (int i = 0; i < n; i++)
            {
                int p = i;
                // Partial pivoting picks the row with the largest magnitude in this column.
                for (int r = i + 1; r < n; r++) if (Math.Abs(a[r, i]) > Math.Abs(a[p, i])) p = r;
                // A near-zero pivot means the system is singular, as for an unstable truss, so the
                // solve reports failure.
                if (Math.Abs(a[p, i]) < 1e-12) return false;
                if (p != i) for (int c = i; c <= n; c++) { double t = a[i, c]; a[i, c] = a[p, c]; a[p, c] = t; }
                double pv = a[i, i];
                for (int c = i; c <= n; c++) a[i, c] /= pv;
                // Gauss-Jordan eliminates above and below the pivot, so the last column ends up
                // holding the solution with no back-substitution.
                for (int r = 0; r < n; r++)
                {
                    if (r == i) continue;
                    double factor = a[r, i];
                    for (int c = i; c <= n; c++) a[r, c] -= factor * a[i, c];
                }
            }
            for (int i = 0; i < n; i++) u[i] = a[i, n];
            return true;
        }

        private static void Line(StringBuilder sb, bool ok, string text)
        {
            sb.Append(ok ? "PASS  " : "FAIL  ").AppendLine(text);
        }
    }
}
