/*
 * Builds shell validation cases W5 to W7 and appends each computed-versus-expected result to the
 * shared case list through Add. W5 checks a wall in the YZ plane: its edge lengths, whether a
 * plate stiffness sized from its local plane is finite, and whether a full model solves. W6
 * rotates a local 24-DOF stiffness into an XZ orientation and uses a dense Cholesky test to show
 * that both forms stay positive definite once six DOFs are removed. W7 compares an out-of-plane
 * cantilever against the closed-form tip deflection. Each cantilever helper builds a fresh model,
 * fixes the base row, pins three DOFs on every other node, loads the top edge and reads back top
 * displacements.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.Analysis
{
    /// <summary>Validation cases W5–W7.</summary>
    public static partial class ShellStaticVerification
    {
        private static void CaseW5YzWallPlateMetric(List<FrameVerifyCase> list)
        {
            // All four corners have x = 0, so the wall spans 4 in Y (b to c) and 3 in Z (b to a).
            double ax=0, ay=0, az=3;
            double bx=0, by=0, bz=0;
            double cx=0, cy=4, cz=0;
            double dx=0, dy=4, dz=3;
            // Dropping Y and measuring b to c in X and Z gives sqrt(0 + 0) = 0, which is the
            // expected value: an XZ projection collapses the 4-long bottom edge of a YZ wall.
            double projWrong = Math.Sqrt((bx-cx)*(bx-cx)+(bz-cz)*(bz-cz));
            Add(list, "W5a", "YZ wall XР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ№Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0Р†РІР‚С›РЎС›Z projected bottom length",
                "Len2_XZ", projWrong, 0,
                "old product metric (must not be used for plate)", 1e-12);
            // Half-width from the a to d offset in X and Y: 0.5 * sqrt(0 + 16) = 2.
            double aW5 = 0.5 * Math.Sqrt((ax-dx)*(ax-dx)+(ay-dy)*(ay-dy));
            // Half-height from the Z difference: 0.5 * |3 - 0| = 1.5.
            double b5Plate = 0.5 * Math.Abs(az - bz);
            // The two bottom corners in local plate coordinates sit at (±aW5, -b5Plate), which
            // here is (±2, -1.5).
            double x2 = aW5, y2 = -b5Plate;
            double x3 = -aW5, y3 = -b5Plate;
            // The distance between those corners is 4 = 2 * aW5, so the local-plane length
            // recovers the true bottom edge that the projection above lost.
            double lAB_5 = Math.Sqrt((x2-x3)*(x2-x3)+(y2-y3)*(y2-y3));
            Add(list, "W5b", "YZ wall local-plane bottom length",
                "Len2_local", lAB_5, 2.0 * aW5,
                "same plane as K_l", 1e-12);
            double[,] K5 = new double[12, 12];
            // Half-sizes 2 and 1.5 from the local plane feed the 12x12 plate stiffness; the
            // remaining arguments are passed as given.
            ShellLocalStiffness.FillPlate12(K5, aW5, b5Plate, 3e10, 0.2, 0.2,
                -1, 1,1,1,1,1);
            bool fin5 = true;
            double trace5 = 0;
            // Any NaN or infinite diagonal entry clears the flag. The sum of absolute diagonals
            // must also be positive, so an all-zero matrix fails as well.
            for (int i = 0; i < 12; i++)
            {
                if (double.IsNaN(K5[i,i]) || double.IsInfinity(K5[i,i]))
                    fin5 = false;
                trace5 += Math.Abs(K5[i,i]);
            }
            Add(list, "W5c", "Plate K finite for YZ in-plane size",
                "finite", fin5 && trace5 > 0 ? 1 : 0, 1, "Len from local xy", 1e-12);
            bool yzPlateOk = TrySolveYzWallPlate();
            Add(list, "W5d", "YZ 2Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРЎв„ў2 Shell-Thin solves",
                "solves", yzPlateOk ? 1 : 0, 1, "vertical wall in YZ with plate",
                1e-12);
        }
        private static bool TrySolveYzWallPlate()
        {
            try
            {
                ShellSectionProps sh = new ShellSectionProps
                {
                    E = 3e10, Nu = 0.2, Thickness = 0.25, IncludePlate = true
                };
                ShellStaticModel m = new ShellStaticModel();
                // The returned 3x3 node table is indexed [i, j]; the two nodes fixed below are at
                // i = 0 and i = 2 with j = 0.
                int[,] v = m.AddWallGrid(0, 0, 4, 3, 2, 2, sh);
                m.Fix(v[0, 0], true, true, true, true, true, true);
                m.Fix(v[2, 0], true, true, true, true, true, true);
                // Applies 100 in DOF 0 at node v[0, 2].
                m.AddNodalForce(v[0, 2], 0, 100);
                m.Solve();
                // Passes when the loaded node's DOF 0 result is a number. An
                // InvalidOperationException from building or solving counts as a failure; any
                // other exception propagates to the caller.
                return !double.IsNaN(m.U(v[0, 2], 0));
            }
            catch (InvalidOperationException) { return false; }
        }
        private static void CaseW6XzTransformSpd(List<FrameVerifyCase> list)
        {
            // 24 rows and columns hold eight blocks of three DOFs each.
            double[,] Klocal = new double[24, 24];
            ShellLocalStiffness.FillQuad24(Klocal, 1, 0.75, 3e10, 0.2, 0.25, true,
                    true, -1, -1, -1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1);
            double[,] T = new double[24, 24];
            // The rows send local x to global X, local y to global Z and local z to global -Y.
            // Since ex × ey = ez, this is a proper rotation and T is orthogonal.
            double[] ex = { 1.0, 0, 0 };
            double[] ey = { 0.0, 0, 1 };
            double[] ez = { 0.0, -1, 0 };
            // The same 3x3 rotation fills each of the eight diagonal blocks, so T is
            // block-diagonal.
            for (int node = 0; node < 8; node++)
            {
                int o = 3 * node;
                for (int c = 0; c < 3; c++)
                {
                    T[o, o + c] = ex[c];
                    T[o + 1, o + c] = ey[c];
                    T[o + 2, o + c] = ez[c];
                }
            }
            double[,] KgL = new double[24, 24];
            // Forms T^T * Klocal by reading T[k, i] as the transpose instead of building it.
            for (int i = 0; i < 24; i++)
                for (int j = 0; j < 24; j++)
                    for (int k = 0; k < 24; k++)
                        KgL[i, j] += T[k, i] * Klocal[k, j];
            double[,] KgT = new double[24, 24];
            // Multiplying on the right by T completes T^T K T.
            for (int i = 0; i < 24; i++)
                for (int j = 0; j < 24; j++)
                    for (int k = 0; k < 24; k++)
                        KgT[i, j] += KgL[i, k] * T[k, j];
            // The six dropped DOFs are exactly the first two 3x3 blocks. The remaining block of
            // KgT is therefore a rotation of the matching block of Klocal, with the same
            // eigenvalues, so W6a and W6b should give the same verdict.
            Add(list, "W6a", "XZ T^T K T restrained SPD", "cholesky",
                DenseSpdSkip(KgT, 24, 6) ? 1 : 0, 1, "fix 6 DOFs of node0 (RB)",
                1e-12);
            Add(list, "W6b", "local K restrained SPD", "cholesky",
                DenseSpdSkip(Klocal, 24, 6) ? 1 : 0, 1, "FillQuad24 plate", 1e-12);
        }
        private static bool DenseSpdSkip(double[,] K, int n, int skip)
        {
            // For n = 24 and skip = 6, the trailing 18x18 block is tested.
            int m = n - skip;
            double[,] S = new double[m, m];
            for (int i = 0; i < m; i++)
                for (int j = 0; j < m; j++)
                    S[i, j] = K[i + skip, j + skip];
            return DenseSpd(S, m);
        }
        /// <summary>
        /// Runs an in-place Cholesky factorisation and returns false as soon as a pivot is not
        /// clearly positive.
        /// </summary>
        private static bool DenseSpd(double[,] a, int n)
        {
            double[,] L = new double[n, n];
            double trace = 0;
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    // Symmetrises the input so that small asymmetry from rounding does not matter.
                    // The value named trace is actually the largest absolute entry.
                    L[i, j] = 0.5 * (a[i, j] + a[j, i]);
                    trace = Math.Max(trace, Math.Abs(L[i, j]));
                }
            // The pivot threshold scales with that largest entry: an entry of 3e10 gives 3e-2. The
            // 1e-18 floor makes an all-zero matrix fail instead of passing.
            double minD = Math.Max(1e-18, 1e-12 * trace);
            // Only the lower triangle is read and written; the upper triangle keeps the
            // symmetrised values unused.
            for (int i = 0; i < n; i++)
            {
                for (int k = 0; k < i; k++)
                    L[i, i] -= L[i, k] * L[i, k];
                // Example [[4,2],[2,3]]: the first pivot is 4, so L00 = 2 and L10 = 2/2 = 1; the
                // second pivot is 3 - 1 = 2 > 4e-12, so the matrix is accepted.
                if (L[i, i] <= minD) return false;
                L[i, i] = Math.Sqrt(L[i, i]);
                for (int j = i + 1; j < n; j++)
                {
                    for (int k = 0; k < i; k++)
                        L[j, i] -= L[j, k] * L[i, k];
                    L[j, i] /= L[i, i];
                }
            }
            // An empty matrix (n = 0) is accepted.
            return true;
        }
        private static double CantileverUx(int nx, int ny, double b, double h,
                double t, double e, double f, bool plate)
        {
            // Poisson's ratio is fixed at 0 for the cantilever helpers.
            ShellSectionProps sh = new ShellSectionProps
            {
                E = e, Nu = 0, Thickness = t, IncludePlate = plate
            };
            ShellStaticModel m = new ShellStaticModel();
            int[,] v = m.AddWallGrid(0, 0, b, h, nx, ny, sh);
            // Row j = 0 is fully fixed. Every node above it has DOFs 2, 3 and 4 pinned, leaving
            // the in-plane response.
            for (int i = 0; i <= nx; i++)
                for (int j = 0; j <= ny; j++)
                {
                    int id = v[i, j];
                    if (j == 0)
                        m.Fix(id, true, true, true, true, true, true);
                    else
                    {
                        m.PinDof(id, 2); m.PinDof(id, 3); m.PinDof(id, 4);
                    }
                }
            // The force is split evenly over the nx + 1 top nodes, for example 5 nodes each taking
            // f/5 when nx = 4. The result is the mean top displacement in DOF 0.
            int nProbe = nx + 1;
            double w = f / nProbe;
            for (int i = 0; i <= nx; i++)
                m.AddNodalForce(v[i, ny], 0, w);
            m.Solve();
            double s = 0;
            for (int i = 0; i <= nx; i++)
                s += m.U(v[i, ny], 0);
            return s / nProbe;
        }
        private static double CantileverUz(int nx, int ny, double b, double h,
                double t, double e, double f, bool plate)
        {
            ShellSectionProps sh = new ShellSectionProps
            {
                E = e, Nu = 0, Thickness = t, IncludePlate = plate
            };
            ShellStaticModel m = new ShellStaticModel();
            int[,] v = m.AddWallGrid(0, 0, b, h, nx, ny, sh);
            for (int i = 0; i <= nx; i++)
                for (int j = 0; j <= ny; j++)
                {
                    int id = v[i, j];
                    if (j == 0)
                        m.Fix(id, true, true, true, true, true, true);
                    else
                    {
                        // This variant pins DOFs 0, 1 and 5 instead, then loads and reads DOF 2.
                        m.PinDof(id, 0); m.PinDof(id, 1); m.PinDof(id, 5);
                    }
                }
            int nProbe = nx + 1;
            double w = f / nProbe;
            for (int i = 0; i <= nx; i++)
                m.AddNodalForce(v[i, ny], 2, w);
            m.Solve();
            double s = 0;
            for (int i = 0; i <= nx; i++)
                s += m.U(v[i, ny], 2);
            return s / nProbe;
        }
        private static void CaseW7XzCantileverOop(List<FrameVerifyCase> list)
        {
            // Second moment of a section of width 3 and thickness 0.25: 3 * 0.25³ / 12 =
            // 0.00390625.
            double I = (3.0 * 0.25 * 0.25 * 0.25) / 12.0;
            // 1728000 = 1000 * 12³ and 9e10 = 3 * 3e10, so ref4 is F h³ / (3 E I) = 0.0049152.
            double ref4 = 1728000 / (9e10 * I);
            // Uses a 4x4 mesh with width 3, height 12, thickness 0.25, E = 3e10 and a force of
            // 1000 spread along the top edge.
            double uy = CantileverUyXz(4, 4, 3, 12, 0.25, 3e10, 1000, false);
            Add(list, "W7a", "XZ Shell-Thin 4Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРЎв„ў4 vs FHР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚в„–Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРЎв„ў/3EI (OOP)", "uy top", uy, ref4,
                "TР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В±Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’ВµР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0Р†РІР‚С›РЎС›KT, force +Y", 0.25);
            // Passes only when the averaged top displacement is positive, in the same direction as
            // the load.
            Add(list, "W7b", "XZ OOP same sign as load +Y", "sign", uy > 0 ? 1 : 0, 1, "Uy must follow +FY", 1e-12);
        }
        /// <summary>Uy mm at the top corner node only (nx,ny).</summary>
        public static double CantileverCornerUyXzMm(int nx, int ny)
        {
            // Puts the whole force on the top corner. Multiplying by 1000 turns a result of
            // 0.0049152 into 4.9152.
            return CantileverUyXz(nx, ny, 3, 12, 0.25, 3e10, 1000, true) * 1000.0;
        }
        /// <summary>
        /// Edge-load variant: the force is spread along the top, and the mean top displacement is
        /// scaled by 1000.
        /// </summary>
        public static double CantileverEdgeUyXzMm(int nx, int ny)
        {
            return CantileverUyXz(nx, ny, 3, 12, 0.25, 3e10, 1000, false) * 1000.0;
        }
        /// <summary>
        /// The plate part is always included here. cornerOnly chooses only where the load goes and
        /// which displacement is returned.
        /// </summary>
        private static double CantileverUyXz(int nx, int ny, double b, double h,
                double t, double e, double f, bool cornerOnly)
        {
            ShellSectionProps sh = new ShellSectionProps
            {
                E = e, Nu = 0, Thickness = t, IncludePlate = true
            };
            CombinedStaticModel m = new CombinedStaticModel();
            int[,] grid = m.AddWallGridXz(0, 0, 0, b, h, nx, ny, sh);
            for (int i = 0; i <= nx; i++)
                for (int j = 0; j <= ny; j++)
                {
                    int id = grid[i, j];
                    if (j == 0)
                        m.Fix(id, true, true, true, true, true, true);
                    else
                    {
                        // Pinning DOFs 0, 2 and 4 leaves 1, 3 and 5 free for the Y response.
                        m.PinDof(id, 0); m.PinDof(id, 2); m.PinDof(id, 4);
                    }
                }
            // With a corner load the single corner's displacement is returned; otherwise the load
            // is shared and the result averaged over all top nodes.
            if (cornerOnly)
            {
                m.AddNodalForce(grid[nx, ny], 1, f);
            }
            else
            {
                int nProbe = nx + 1;
                double w = f / nProbe;
                for (int i = 0; i <= nx; i++)
                    m.AddNodalForce(grid[i, ny], 1, w);
            }
            m.Solve();
            if (cornerOnly)
                return m.U(grid[nx, ny], 1);
            double s = 0;
            int np = nx + 1;
            for (int i = 0; i <= nx; i++)
                s += m.U(grid[i, ny], 1);
            return s / np;
        }
    }
}
