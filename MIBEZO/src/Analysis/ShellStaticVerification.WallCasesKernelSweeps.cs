using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// Cases W2, W3, W4, W10 and M1, the shared section helpers, and the Test-3 kernel sweeps
    /// that Program prints for the --kernel-* switches.
    /// </summary>
    public static partial class ShellStaticVerification
    {
        /// <summary>
        /// One rectangular shell centred on the origin in the XY plane, 2a wide and 2b high. The
        /// nodes follow the CornerXY order (+,+), (+,-), (-,-), (-,+), so nodes 0 and 1 form the
        /// +x edge and nodes 2 and 3 the -x edge.
        /// </summary>
        private static ShellStaticModel Rectangle(double a, double b, ShellSectionProps sec)
        {
            var m = new ShellStaticModel();
            for (int n = 0; n < 4; n++)
            {
                double x, y;
                CornerXY(n, a, b, out x, out y);
                m.AddNode(x, y, 0);
            }
            m.AddRectangleXy(0, 1, 2, 3, sec);
            return m;
        }

        /// <summary>
        /// Solid b by d rectangle frame section with Poisson ratio 0.2, so G = E/2.4, and the
        /// rectangular shear area 5/6 A in both directions. I33 bends about the b side
        /// (b d³/12), and J is the torsion constant of a solid rectangle.
        /// </summary>
        private static FrameSectionProps RectFrame(double e, double b, double d)
        {
            double A = b * d;
            double lo = Math.Min(b, d), hi = Math.Max(b, d);
            // Torsion constant of a solid rectangle, hi·lo³·(1/3 − 0.21·(lo/hi)·(1 − lo⁴/(12·hi⁴))).
            double J = hi * lo * lo * lo * (1.0 / 3.0 - 0.21 * (lo / hi) * (1.0 - Math.Pow(lo / hi, 4) / 12.0));
            return new FrameSectionProps
            {
                E = e,
                G = e / (2.0 * (1.0 + 0.2)),
                A = A,
                As2 = A * 5.0 / 6.0,
                As3 = A * 5.0 / 6.0,
                I22 = d * b * b * b / 12.0,
                I33 = b * d * d * d / 12.0,
                J = J
            };
        }

        // ---- W2 in-plane cantilever wall ------------------------------------------
        private static void CaseW2CantileverInPlane(List<FrameVerifyCase> list)
        {
            // Wall 2 wide and 6 high, t = 0.2, loaded in its own plane at the top. With nu = 0
            // the shear modulus is E/2, and the rectangle shear factor is 5/6:
            //   u = F H³/(3 E I) + F H/(κ G A), I = t b³/12, A = b t.
            double b = 2.0, h = 6.0, t = 0.2, E = 3.0e10, F = 1.0e5;
            double I = t * b * b * b / 12.0;
            double A = b * t;
            double G = E / 2.0;
            double kappa = 5.0 / 6.0;
            double uBend = F * h * h * h / (3.0 * E * I);
            double uShear = F * h / (kappa * G * A);
            double refU = uBend + uShear;
            double u2 = CantileverUx(2, 6, b, h, t, E, F, false);
            double u4 = CantileverUx(4, 12, b, h, t, E, F, false);
            Add(list, "W2a", "In-plane cantilever 2x6 vs Timoshenko", "ux top", u2, refU,
                string.Format(CultureInfo.InvariantCulture, "bend={0:E3} shear={1:E3}", uBend, uShear), 0.15);
            Add(list, "W2b", "In-plane cantilever 4x12 vs Timoshenko", "ux top", u4, refU,
                string.Format(CultureInfo.InvariantCulture, "bend={0:E3} shear={1:E3}", uBend, uShear), 0.1);
            // Refining must not move the result away from the reference.
            Add(list, "W2c", "In-plane mesh refinement converges", "ok",
                Math.Abs(u4 - refU) <= Math.Abs(u2 - refU) + 1e-3 * Math.Abs(refU) ? 1 : 0, 1,
                string.Format(CultureInfo.InvariantCulture, "2x6={0:E4} 4x12={1:E4} ref={2:E4}", u2, u4, refU), 1e-12);
            // Plate on or off must not change a pure in-plane answer, because DOFs 2 to 4 are
            // pinned above the base.
            double u4p = CantileverUx(4, 12, b, h, t, E, F, true);
            Add(list, "W2d", "In-plane answer independent of plate flag", "ux top", u4p, u4, "plate DOFs pinned", 1e-6);
        }

        // ---- W3 thin shell out-of-plane cantilever --------------------------------
        private static void CaseW3ShellThinOutOfPlane(List<FrameVerifyCase> list)
        {
            // Strip 1 wide, 4 long and 0.1 thick, clamped at the base and loaded out of plane
            // along the top edge. With nu = 0 there is no anticlastic stiffening, so the thin
            // plate should follow the beam tip deflection F H³/(3 E I), I = b t³/12.
            double b = 1.0, h = 4.0, t = 0.1, E = 3.0e10, F = 1000.0;
            double I = b * t * t * t / 12.0;
            double refW = F * h * h * h / (3.0 * E * I);
            double w2 = CantileverUz(2, 8, b, h, t, E, F, true);
            double w4 = CantileverUz(2, 16, b, h, t, E, F, true);
            Add(list, "W3a", "Shell-Thin OOP cantilever 2x8 vs FH³/3EI", "uz top", w2, refW, "Kirchhoff plate", 0.1);
            Add(list, "W3b", "Shell-Thin OOP cantilever 2x16 vs FH³/3EI", "uz top", w4, refW, "Kirchhoff plate", 0.05);
            Add(list, "W3c", "OOP deflection follows the load sign", "sign", w4 > 0 ? 1 : 0, 1, "+F in DOF 2", 1e-12);
        }

        // ---- W4 wall on sparse base supports --------------------------------------
        private static void CaseW4SparseBaseSupports(List<FrameVerifyCase> list)
        {
            // Membrane wall 6 wide and 3 high on a 6x3 grid, but only base nodes 0, 3 and 6 are
            // supported. The other base nodes are free, so the load must find its way to the
            // three supports through the mesh.
            double b = 6.0, h = 3.0, Fx = 60000.0, Fy = -90000.0;
            int nx = 6, ny = 3;
            int[] supports = { 0, 3, 6 };
            double uxSparse, uxFull;
            double[] sum = SolveSparseBaseWall(b, h, nx, ny, supports, Fx, Fy, out uxSparse);
            int[] all = new int[nx + 1];
            for (int i = 0; i <= nx; i++) all[i] = i;
            SolveSparseBaseWall(b, h, nx, ny, all, Fx, Fy, out uxFull);

            bool finite = !(double.IsNaN(uxSparse) || double.IsInfinity(uxSparse)) && uxSparse != 0;
            Add(list, "W4a", "Sparse-base wall solves", "ok", finite ? 1 : 0, 1,
                "supports=" + supports.Length.ToString(CultureInfo.InvariantCulture) + " of " + (nx + 1).ToString(CultureInfo.InvariantCulture), 1e-12);
            // The reactions are the internal forces at the supported DOFs; with the loads they
            // must add to zero, so the reaction sum equals minus the applied load.
            Add(list, "W4b", "Sparse-base sum Rx = applied Fx", "-sum Rx", -sum[0], Fx, "", 1e-6);
            Add(list, "W4c", "Sparse-base sum Ry = applied Fy", "-sum Ry", -sum[1], Fy, "", 1e-6);
            // Moment about the base origin: the top loads give x·Fy − h·Fx, the supports their
            // own x·Ry plus the drilling reactions.
            double appliedMz = 0;
            for (int i = 0; i <= nx; i++) appliedMz += (b * i / nx) * (Fy / (nx + 1)) - h * (Fx / (nx + 1));
            Add(list, "W4d", "Sparse-base moment balance", "-sum Mz", -sum[2], appliedMz, "about base origin", 1e-6);
            // Fewer supports can only make the wall softer.
            Add(list, "W4e", "Sparse base is not stiffer than full base", "ok", uxSparse >= uxFull * (1.0 - 1e-9) ? 1 : 0, 1,
                string.Format(CultureInfo.InvariantCulture, "ux sparse={0:E4} full={1:E4}", uxSparse, uxFull), 1e-12);
        }

        /// <summary>
        /// Membrane wall in the XY plane with only the listed base nodes clamped. The load is
        /// shared over the top row in DOF 0 and DOF 1. Returns the summed support reactions
        /// {Rx, Ry, Mz about the origin} and the mean top ux.
        /// </summary>
        private static double[] SolveSparseBaseWall(double b, double h, int nx, int ny, int[] supports,
            double fx, double fy, out double uxTop)
        {
            var sec = Conc(false);
            var m = new ShellStaticModel();
            int[,] v = m.AddWallGrid(0, 0, b, h, nx, ny, sec);
            var isSupport = new bool[nx + 1];
            foreach (int s in supports) isSupport[s] = true;
            for (int j = 0; j <= ny; j++)
                for (int i = 0; i <= nx; i++)
                {
                    int id = v[i, j];
                    if (j == 0 && isSupport[i])
                        m.Fix(id, true, true, true, true, true, true);
                    else
                    {
                        // Membrane only: the plate DOFs carry no stiffness and are pinned.
                        m.PinDof(id, 2); m.PinDof(id, 3); m.PinDof(id, 4);
                    }
                }
            for (int i = 0; i <= nx; i++)
            {
                m.AddNodalForce(v[i, ny], 0, fx / (nx + 1));
                m.AddNodalForce(v[i, ny], 1, fy / (nx + 1));
            }
            m.Solve();
            double rx = 0, ry = 0, mz = 0;
            foreach (int s in supports)
            {
                int id = v[s, 0];
                double fxs = m.SumInternalForce(id, 0);
                double fys = m.SumInternalForce(id, 1);
                rx += fxs;
                ry += fys;
                // The base row lies on y = 0, so only x·Ry and the drilling reaction count.
                mz += (b * s / nx) * fys + m.SumInternalForce(id, 5);
            }
            uxTop = 0;
            for (int i = 0; i <= nx; i++) uxTop += m.U(v[i, ny], 0) / (nx + 1);
            return new[] { rx, ry, mz };
        }

        // ---- W10 frame and shell pack congruence ----------------------------------
        private static void CaseW10FrameShellPackCongruence(List<FrameVerifyCase> list)
        {
            // A 3 m column of 0.4 x 0.4, clamped at the base with a lateral tip load. The frame
            // solver, the combined solver alone, and the combined solver with a wall beside it
            // must all give the same tip displacement.
            var col = RectFrame(3.0e10, 0.4, 0.4);
            double L = 3.0, F = 10000.0;
            var fm = new FrameStaticModel();
            int f0 = fm.AddNode(0, 8, 0);
            int f1 = fm.AddNode(0, 8, L);
            fm.Fix(f0, true, true, true, true, true, true);
            fm.AddFrame(f0, f1, col, 0, 0, 1);
            fm.AddNodalForce(f1, 0, F);
            fm.Solve();
            double uFrame = fm.U(f1, 0);

            var cm = new CombinedStaticModel();
            int c0 = cm.AddNode(0, 8, 0);
            int c1 = cm.AddNode(0, 8, L);
            cm.Fix(c0, true, true, true, true, true, true);
            cm.AddFrame(c0, c1, col, 0, 0, 1);
            cm.AddNodalForce(c1, 0, F);
            cm.Solve();
            double uComb = cm.U(c1, 0);

            // Tip load on a Timoshenko cantilever: bending plus shear.
            double refU = F * L * L * L / (3.0 * col.E * col.I33) + F * L / (col.G * col.As2);
            Add(list, "W10a", "Frame solver column vs Timoshenko", "ux tip", uFrame, refU, "FL³/3EI + FL/GAs", 1e-6);
            Add(list, "W10b", "Combined solver frame alone = frame solver", "ux tip", uComb, uFrame, "same element", 1e-9);

            var wallSect = new ShellSectionProps { E = 3.0E10, Nu = 0.2, Thickness = 0.2, IncludePlate = true };
            var cw = new CombinedStaticModel();
            int[,] grid = cw.AddWallGridXz(0, 4, 0, 4, 3, 4, 4, wallSect);
            for (int k = 0; k <= 4; k++) cw.Fix(grid[k, 0], true, true, true, true, true, true);
            int w0 = cw.GetOrAddNode(0, 8, 0, 1e-6);
            int w1 = cw.GetOrAddNode(0, 8, L, 1e-6);
            cw.Fix(w0, true, true, true, true, true, true);
            cw.AddFrame(w0, w1, col, 0, 0, 1);
            cw.AddNodalForce(w1, 0, F);
            cw.Solve();
            Add(list, "W10c", "Frame beside a shell wall keeps its answer", "ux tip", cw.U(w1, 0), uFrame,
                "no shared node, pack must not touch the frame", 1e-9);

            // Beam framing into the wall: the plate pack is a change of rotation basis applied to
            // shells, frame ends and loads together, so switching both packs off must give the
            // same translations and the same physical beam end forces.
            int eOn, eOff;
            var on = BuildBeamOnWallModel(4, 0.5, true, out eOn);
            var off = BuildBeamOnWallModel(4, 0.5, true, out eOff);
            off.ApplyShellPlatePack = false;
            off.ApplyFramePlatePack = false;
            on.Solve();
            off.Solve();
            int hitOn = on.FindNode(2, 4, 3, 1e-6);
            int hitOff = off.FindNode(2, 4, 3, 1e-6);
            double uyOn = on.U(hitOn, 1), uyOff = off.U(hitOff, 1);
            double uzOn = on.U(hitOn, 2), uzOff = off.U(hitOff, 2);
            Add(list, "W10d", "Beam-on-wall Uy packed = unpacked", "Uy hit", uyOn, uyOff,
                string.Format(CultureInfo.InvariantCulture, "packed={0:E5} unpacked={1:E5}", uyOn, uyOff), 1e-6);
            Add(list, "W10e", "Beam-on-wall Uz packed = unpacked", "Uz hit", uzOn, uzOff,
                string.Format(CultureInfo.InvariantCulture, "packed={0:E5} unpacked={1:E5}", uzOn, uzOff), 1e-6);
            double[] fOn = on.FrameEndForcePhysical(eOn, true);
            double[] fOff = off.FrameEndForcePhysical(eOff, true);
            double scale = 0, diff = 0;
            for (int k = 0; k < 6; k++)
            {
                scale = Math.Max(scale, Math.Abs(fOff[k]));
                diff = Math.Max(diff, Math.Abs(fOn[k] - fOff[k]));
            }
            Add(list, "W10f", "Beam end forces packed = unpacked", "max|dF|/max|F|", scale > 0 ? diff / scale : 1.0, 0.0,
                string.Format(CultureInfo.InvariantCulture, "FY={0:F1}/{1:F1} MX={2:F1}/{3:F1}", fOn[1], fOff[1], fOn[3], fOff[3]), 1e-6);
        }

        // ---- M1 membrane formulation ----------------------------------------------
        private static void CaseM1MembraneFormulation(List<FrameVerifyCase> list)
        {
            // Patch test on one element: a linear displacement field with its rigid rotation in
            // the drilling slot is a constant stress state, so K·d must give exactly the
            // consistent edge loads of that stress, and no drilling moments.
            double a = 0.9, b = 0.6, E = 3.0e10, nu = 0.2, t = 0.25;
            var sec = new ShellSectionProps { E = E, Nu = nu, Thickness = t, IncludePlate = false };
            ShellStaticModel one = Rectangle(a, b, sec);
            double[,] K = one.ElementK(0);
            double exx = 2.0e-5, eyy = -1.0e-5, gxy = 3.0e-5, rot = 1.0e-5;
            var d = new double[24];
            for (int n = 0; n < 4; n++)
            {
                double x, y;
                CornerXY(n, a, b, out x, out y);
                // u = exx x + (gxy/2 − rot) y, v = (gxy/2 + rot) x + eyy y, rotation = rot.
                d[6 * n + 0] = exx * x + (0.5 * gxy - rot) * y;
                d[6 * n + 1] = (0.5 * gxy + rot) * x + eyy * y;
                d[6 * n + 5] = rot;
            }
            double c = E / (1.0 - nu * nu);
            double sx = c * (exx + nu * eyy), sy = c * (eyy + nu * exx), txy = E / (2.0 * (1.0 + nu)) * gxy;
            double maxF = 0, errF = 0, errM = 0;
            for (int n = 0; n < 4; n++)
            {
                double x, y;
                CornerXY(n, a, b, out x, out y);
                double signX = Math.Sign(x), signY = Math.Sign(y);
                // Each corner takes half of each adjoining edge: the x edge (length 2b) carries
                // sx and txy, the y edge (length 2a) carries txy and sy.
                double fx = t * (sx * signX * b + txy * signY * a);
                double fy = t * (txy * signX * b + sy * signY * a);
                double kx = 0, ky = 0, kz = 0;
                for (int j = 0; j < 24; j++)
                {
                    kx += K[6 * n + 0, j] * d[j];
                    ky += K[6 * n + 1, j] * d[j];
                    kz += K[6 * n + 5, j] * d[j];
                }
                maxF = Math.Max(maxF, Math.Max(Math.Abs(fx), Math.Abs(fy)));
                errF = Math.Max(errF, Math.Max(Math.Abs(kx - fx), Math.Abs(ky - fy)));
                errM = Math.Max(errM, Math.Abs(kz));
            }
            Add(list, "M1a", "Membrane patch: K·d = constant-stress loads", "max|dF|/max|F|", errF / maxF, 0.0,
                string.Format(CultureInfo.InvariantCulture, "sx={0:F0} sy={1:F0} txy={2:F0} Pa", sx, sy, txy), 1e-6);
            Add(list, "M1b", "Membrane patch: no drilling moments", "max|Mz|/(max|F|·a)", errM / (maxF * a), 0.0,
                "rotation = rigid rotation of the field", 1e-6);

            // Solved patch: one element under a uniform x traction on the +x edge, held only
            // against rigid motion. The uniform stress state gives ux = σ·2a/E at the loaded
            // edge and the Poisson contraction uy = −ν·σ·2b/E at the top.
            ShellStaticModel m = Rectangle(a, b, sec);
            double sigma = 2.0e6;
            for (int n = 0; n < 4; n++)
            {
                m.PinDof(n, 2); m.PinDof(n, 3); m.PinDof(n, 4);
            }
            m.Fix(2, true, true, true, true, true, true);   // (-a,-b)
            m.PinDof(3, 0);                                  // (-a,+b) ux
            m.AddNodalForce(0, 0, sigma * t * b);
            m.AddNodalForce(1, 0, sigma * t * b);
            m.Solve();
            double uxRight = 0.5 * (m.U(0, 0) + m.U(1, 0));
            double uyTop = m.U(3, 1);
            Add(list, "M1c", "Single element uniform tension", "ux +x edge", uxRight, sigma * 2.0 * a / E, "σ·2a/E", 1e-6);
            Add(list, "M1d", "Single element Poisson contraction", "uy top", uyTop, -nu * sigma * 2.0 * b / E, "−ν·σ·2b/E", 1e-6);
        }

        // ---- Test 3 kernel sweeps (Program --kernel-* switches) -----------------------

        /// <summary>
        /// Beam framing into the XZ wall of Test 3 with a rotational M33 spring at the wall end.
        /// For each mesh and spring stiffness it lists the beam end M33 and M22 at the wall, the
        /// wall Uy at the hit point and the fully fixed reference from BeamWallEndMoments.
        /// </summary>
        public static string RunTest3M33SpringSweep()
        {
            var sb = new StringBuilder();
            var beamSect = RectFrame(3.0E10, 0.3, 0.5);
            double[] rigid = BeamWallEndMoments();
            double[,] r3 = new double[3, 3];
            // Beam from the column top (0,8,3) to the wall hit (2,4,3), local axes as AddFrame.
            FrameLocalStiffness.LocalAxesFromElement(0, 8, 3, 2, 4, 3, 0, 0, 1, r3);
            double rigidM33 = r3[2, 0] * rigid[3] + r3[2, 1] * rigid[4] + r3[2, 2] * rigid[5];
            double rigidM22 = r3[1, 0] * rigid[3] + r3[1, 1] * rigid[4] + r3[1, 2] * rigid[5];
            sb.AppendLine("TEST3 M33 spring sweep (beam 0.3x0.5 into XZ wall t=0.2 at mid top, self-weight)");
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "fixed-end reference: M33={0:F1} M22={1:F1} N*m", rigidM33, rigidM22));
            // A released wall end (k33 = 0) must carry no M33; the member fixed-end moment
            // w L²/12 is printed beside it so a load that skipped the release shows up.
            double beamLen = Math.Sqrt(2.0 * 2.0 + 4.0 * 4.0);
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "beam fixed-end moment wL^2/12={0:F1} N*m (k33=0 should give M33=0)",
                25000.0 * beamSect.A * beamLen * beamLen / 12.0));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "{0,5} {1,12} {2,14} {3,14} {4,12} {5,12}", "nDiv", "k33", "M33 (N*m)", "M22 (N*m)", "Uy hit mm", "Uz hit mm"));
            int[] meshes = { 4, 6, 8 };
            double[] springs = { 0.0, 1.0e5, 1.0e6, 1.0e7, 1.0e8, -1.0 };
            foreach (int nDiv in meshes)
            {
                foreach (double k in springs)
                {
                    int eBeam;
                    var m = BuildBeamOnWallModel(nDiv, 0.5, true, out eBeam);
                    if (k >= 0)
                    {
                        // The spring call rebuilds the beam and clears its member loads, so the
                        // self-weight is put back afterwards.
                        m.SetFrameJMoment33Spring(eBeam, k);
                        m.AddFrameSelfWeight(eBeam, 25000.0 * beamSect.A);
                    }
                    m.Solve();
                    double[] fe = m.FrameEndForcePhysical(eBeam, true);
                    double m33 = r3[2, 0] * fe[3] + r3[2, 1] * fe[4] + r3[2, 2] * fe[5];
                    double m22 = r3[1, 0] * fe[3] + r3[1, 1] * fe[4] + r3[1, 2] * fe[5];
                    int hit = m.FindNode(2, 4, 3, 1e-6);
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                        "{0,5} {1,12} {2,14:F1} {3,14:F1} {4,12:F4} {5,12:F4}",
                        nDiv, k < 0 ? "rigid" : k.ToString("E1", CultureInfo.InvariantCulture),
                        m33, m22, m.U(hit, 1) * 1000.0, m.U(hit, 2) * 1000.0));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Frame-to-wall join figures of Test 3: the beam-on-wall runs for a mid and a corner
        /// hit, the dual-node run, the out-of-plane YZ wall and the coplanar beam, at nDiv 6.
        /// </summary>
        public static string RunTest3FrameWallJoin()
        {
            var sb = new StringBuilder();
            sb.AppendLine("TEST3 frame-wall join (nDiv=6; translations mm, rotations rad, end forces N / N*m)");
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "{0,-22} {1,10} {2,10} {3,10} {4,11} {5,11} {6,10} {7,10} {8,10} {9,10}",
                "run", "Ux", "Uy", "Uz", "Rx", "Ry", "FendFy", "FendFz", "FendMx", "FendMy"));
            AppendJoinRow(sb, "mid, wall self-weight", RunBeamOnWallAt(6, 0.5, true));
            AppendJoinRow(sb, "mid, beam only", RunBeamOnWallAt(6, 0.5, false));
            AppendJoinRow(sb, "corner, beam only", RunBeamOnWallAt(6, 1.0, false));
            AppendJoinRow(sb, "dual node (no link)", RunBeamOnWallDualHit(6));
            AppendJoinRow(sb, "YZ wall OOP", RunYzOopBeamOnWall(6, false));
            AppendJoinRow(sb, "coplanar XZ corner", RunCoplanarBeamOnWall(6, false));
            double[] rigid = BeamWallEndMoments();
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "fixed-end reference (global): FX={0:F1} FY={1:F1} FZ={2:F1} MX={3:F1} MY={4:F1} MZ={5:F1}",
                rigid[0], rigid[1], rigid[2], rigid[3], rigid[4], rigid[5]));
            var mid = RunBeamOnWallAt(6, 0.5, false);
            sb.AppendLine("mid note: " + mid.Note);
            return sb.ToString();
        }

        private static void AppendJoinRow(StringBuilder sb, string name, BeamOnWallResult r)
        {
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "{0,-22} {1,10:F4} {2,10:F4} {3,10:F4} {4,11:E3} {5,11:E3} {6,10:F1} {7,10:F1} {8,10:F1} {9,10:F1}",
                name, r.UxHit, r.UyHit, r.UzHit, r.RxHit, r.RyHit, r.FendFy, r.FendFz, r.FendMx, r.FendMy));
        }

        /// <summary>
        /// Wall-only mesh sweep: the in-plane cantilever of W2 and the out-of-plane strip of W3
        /// against their closed forms, and the Test-3 wall under a unit +FY at the mid top.
        /// </summary>
        public static string RunTest3WallOnlyMeshSweep()
        {
            var sb = new StringBuilder();
            double E = 3.0e10;
            // In-plane: 2 x 6 wall, t 0.2, F 1e5 (Timoshenko with nu = 0, κ = 5/6).
            double refIn = 1.0e5 * 216.0 / (3.0 * E * (0.2 * 8.0 / 12.0)) + 1.0e5 * 6.0 / (5.0 / 6.0 * E / 2.0 * 0.4);
            // Out of plane: 1 x 4 strip, t 0.1, F 1000.
            double refOop = 1000.0 * 64.0 / (3.0 * E * (0.1 * 0.1 * 0.1 / 12.0));
            sb.AppendLine("TEST3 wall-only mesh sweep (nDiv along the short side; the long side has 3x/4x as many)");
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "{0,5} {1,14} {2,8} {3,14} {4,8} {5,16}", "nDiv", "inplane ux m", "/ref", "OOP uz m", "/ref", "XZ wall Uy mm"));
            // Even divisions only, so the Test-3 wall has a node at its mid top.
            int[] meshes = { 2, 4, 6, 8 };
            foreach (int n in meshes)
            {
                double uIn = CantileverUx(n, 3 * n, 2.0, 6.0, 0.2, E, 1.0e5, false);
                double uOop = CantileverUz(n, 4 * n, 1.0, 4.0, 0.1, E, 1000.0, true);
                double uyWall = WallHitMomentUyMm(n, 1, 1000.0);
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                    "{0,5} {1,14:E5} {2,8:F4} {3,14:E5} {4,8:F4} {5,16:F6}",
                    n, uIn, uIn / refIn, uOop, uOop / refOop, uyWall));
            }
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "reference: inplane {0:E5} m, OOP {1:E5} m", refIn, refOop));
            return sb.ToString();
        }

        /// <summary>
        /// Uy mesh sweep of the XZ cantilever (corner load and shared edge load), the YZ wall
        /// out-of-plane Ux under +FX at its mid top, and the XZ wall Uy under +FY.
        /// </summary>
        public static string RunTest3UyMeshSweep()
        {
            var sb = new StringBuilder();
            // XZ cantilever 3 wide, 12 high, t 0.25, F 1000: beam reference F H³/(3 E I).
            double refMm = 1000.0 * 1728.0 / (3.0 * 3e10 * (3.0 * 0.25 * 0.25 * 0.25 / 12.0)) * 1000.0;
            sb.AppendLine("TEST3 Uy mesh sweep (mm; load 1000 N)");
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "{0,8} {1,14} {2,14} {3,8} {4,6} {5,16} {6,16}", "nx x ny", "corner Uy", "edge Uy", "edge/ref", "nDiv", "YZ wall Ux(FX)", "XZ wall Uy(FY)"));
            int[,] meshes = { { 1, 4, 2 }, { 2, 8, 4 }, { 3, 12, 6 }, { 4, 16, 8 } };
            for (int r = 0; r < meshes.GetLength(0); r++)
            {
                int nx = meshes[r, 0], ny = meshes[r, 1], nDiv = meshes[r, 2];
                double corner = CantileverCornerUyXzMm(nx, ny);
                double edge = CantileverEdgeUyXzMm(nx, ny);
                double yz = YzWallHitDisp(nDiv, 0, 1000.0)[0] * 1000.0;
                double xz = WallHitMomentUyMm(nDiv, 1, 1000.0);
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                    "{0,8} {1,14:F5} {2,14:F5} {3,8:F4} {4,6} {5,16:F6} {6,16:F6}",
                    nx.ToString(CultureInfo.InvariantCulture) + "x" + ny.ToString(CultureInfo.InvariantCulture),
                    corner, edge, edge / refMm, nDiv, yz, xz));
            }
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "beam reference FH^3/3EI = {0:F5} mm", refMm));
            return sb.ToString();
        }

        /// <summary>
        /// Test 3 through the same shell path the product uses (FillQuad24 with the CSI local
        /// axes, the global transform and the plate pack in CombinedStaticModel): beam on the XZ
        /// wall with wall self-weight, over several meshes, with the settings that shape it.
        /// </summary>
        public static string RunTest3ProductClone()
        {
            var sb = new StringBuilder();
            sb.AppendLine("TEST3 product clone (XZ wall y=4, 4 x 3, t=0.2; column (0,8); beam 0.3x0.5 to mid top; self-weight)");
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "settings: ITW={0:G4} drillGamma/G={1:G4} Allman={2:G4} tan={3} enr={4} coplanarMode={5}",
                ShellLocalStiffness.IncompatibleModeScale, ShellLocalStiffness.DrillingPenaltyGammaOverG,
                ShellLocalStiffness.AllmanScale, ShellLocalStiffness.AllmanTangentMode,
                ShellLocalStiffness.IncompatibleEnrichment, CombinedStaticModel.CoplanarJoinMode));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "{0,5} {1,10} {2,10} {3,10} {4,11} {5,10} {6,10} {7,10} {8,10} {9,10}",
                "nDiv", "Ux hit", "Uy hit", "Uz hit", "Rx hit", "Uy corner", "Uy col", "FendFy", "FendMx", "residual"));
            int[] meshes = { 2, 4, 6, 8 };
            foreach (int nDiv in meshes)
            {
                int eBeam;
                var m = BuildBeamOnWallModel(nDiv, 0.5, true, out eBeam);
                m.Solve();
                int hit = m.FindNode(2, 4, 3, 1e-6);
                int corner = m.FindNode(4, 4, 3, 1e-6);
                int colTop = m.FindNode(0, 8, 3, 1e-6);
                double[] fe = m.FrameEndForcePhysical(eBeam, true);
                double[] res = m.LastResidualResultant;
                double resMax = 0;
                for (int k = 0; k < res.Length; k++) resMax = Math.Max(resMax, Math.Abs(res[k]));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                    "{0,5} {1,10:F4} {2,10:F4} {3,10:F4} {4,11:E3} {5,10:F4} {6,10:F4} {7,10:F1} {8,10:F1} {9,10:E2}",
                    nDiv, m.U(hit, 0) * 1000.0, m.U(hit, 1) * 1000.0, m.U(hit, 2) * 1000.0, m.U(hit, 3),
                    m.U(corner, 1) * 1000.0, m.U(colTop, 1) * 1000.0, fe[1], fe[3], resMax));
            }
            return sb.ToString();
        }
    }
}
