/*
 * Modifies a shell mesh element's 24x24 local stiffness matrix (4 nodes × 6 DOF) in place to
 * reflect edge releases stored for its parent shell. TryApplyToLocalKl walks the shell's boundary
 * edges, finds which element sides lie on a released edge and merges their values into one per-DOF
 * vector for ApplyDofReleases. That method first folds in spring releases, then removes fully
 * released DOFs by static condensation. A singular block shows up as InvalidOperationException
 * from Invert and becomes a false return.
 */
using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO.Analysis
{
    public static class ShellEdgeReleaseAnalysis
    {
        /// <summary>
        /// Corner pairs for the element's four sides, in cycle order 0-1, 1-2, 2-3, 3-0.
        /// </summary>
        private static readonly int[,] SideNodes =
        {
            { 0, 1 },
            { 1, 2 },
            { 2, 3 },
            { 3, 0 }
        };

        /// <summary>
        /// For each side, gives the DOF offset within a node (0..5 = ux,uy,uz,rx,ry,rz) that
        /// receives V1, F2, V3, M1 and M2. Sides 0 and 2 swap the two translations and the two
        /// rotations compared with sides 1 and 3; for example, V1 lands on uy for side 0 but on ux
        /// for side 1.
        /// </summary>
        private static readonly int[,] SideDofComp =
        {
            { 1, 0, 2, 4, 3 },
            { 0, 1, 2, 3, 4 },
            { 1, 0, 2, 4, 3 },
            { 0, 1, 2, 3, 4 }
        };

        /// <summary>
        /// Absolute distance within which a mesh corner counts as lying on a shell edge.
        /// </summary>
        private const double EdgeTol = 2e-2;

        /// <summary>
        /// Applies the shell's edge releases to the sides of the mesh element that lie on a released edge,
        /// condensing the local 24-DOF stiffness matrix.
        /// </summary>
        public static bool TryApplyToLocalKl(
            double[,] k24,
            int shellIndex,
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            double x3, double y3, double z3,
            double x4, double y4, double z4)
        {
            // Returns false with k24 untouched for an invalid index, a shell with no stored
            // release, or fewer than three shell points.
            if (k24 == null || shellIndex <= 0) return false;
            if (!ShellEdgeReleaseStore.ShellHasAnyRelease(shellIndex)) return false;

            int nP = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            if (nP < 3) return false;

            double[] x = { x1, x2, x3, x4 };
            double[] y = { y1, y2, y3, y4 };
            double[] z = { z1, z2, z3, z4 };
            // Each DOF starts at -1, meaning fixed; merging can only replace that with 0
            // (released) or a positive spring.
            var release = new double[24];
            for (int i = 0; i < 24; i++) release[i] = -1.0;

            bool matched = false;
            for (int jIdx = 1; jIdx <= nP; jIdx++)
            {
                if (!ShellEdgeReleaseStore.TryGetRelease(shellIndex, jIdx, out var rel) || rel == null)
                    continue;
                if (!rel.HasAnyRelease) continue;

                int analysis1 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, jIdx);
                // Each release record belongs to the shell edge from corner jIdx to the next
                // corner, wrapping from the last corner back to 1.
                int analysis2Corner = jIdx == nP ? 1 : jIdx + 1;
                int analysis2 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, analysis2Corner);
                if (analysis1 <= 0 || analysis2 <= 0)
                    continue;

                double Xa = StructuralModelAnalysisBridge.GetX(analysis1);
                double Ya = StructuralModelAnalysisBridge.GetY(analysis1);
                double Za = StructuralModelAnalysisBridge.GetZ(analysis1);
                double Xb = StructuralModelAnalysisBridge.GetX(analysis2);
                double Yb = StructuralModelAnalysisBridge.GetY(analysis2);
                double Zb = StructuralModelAnalysisBridge.GetZ(analysis2);

                // A side is released only when both of its corners lie on this edge, so an element
                // touching the edge at a single corner is left alone; different edges may match
                // different sides.
                for (int side = 0; side < 4; side++)
                {
                    int meshA = SideNodes[side, 0];
                    int meshB = SideNodes[side, 1];
                    if (!PointOnSegment(x[meshA], y[meshA], z[meshA], Xa, Ya, Za, Xb, Yb, Zb, EdgeTol))
                        continue;
                    if (!PointOnSegment(x[meshB], y[meshB], z[meshB], Xa, Ya, Za, Xb, Yb, Zb, EdgeTol))
                        continue;

                    MergeSideRelease(release, side, rel);
                    matched = true;
                }
            }

            // If no side matched, k24 is untouched and false is returned; otherwise the result
            // comes from ApplyDofReleases.
            if (!matched) return false;
            return ApplyDofReleases(k24, release);
        }

        private static void MergeSideRelease(double[] release, int side, StructuralShellEdgeRelease rel)
        {
            // Values below -0.5 mean the component is not released. Each other value goes to the
            // mapped DOF at both end nodes of the side; for example, side 1 with M1 = 0 sets
            // release[9] and release[15] to 0.
            double[] values =
            {
                rel.V1, rel.F2, rel.V3, rel.M1, rel.M2
            };
            for (int u = 0; u < 5; u++)
            {
                double value = values[u];
                if (value < -0.5)
                    continue;

                int comp = SideDofComp[side, u];
                for (int endPair = 0; endPair < 2; endPair++)
                {
                    int local = 6 * SideNodes[side, endPair] + comp;
                    release[local] = MergeRelease(release[local], value);
                }
            }
        }

        /// <summary>
        /// A fixed side defers to the other value, a full release beats any spring, and of two
        /// springs the smaller is kept. Examples: (-1, 500) gives 500, (200, 500) gives 200 and (0,
        /// 500) gives 0.
        /// </summary>
        private static double MergeRelease(double a, double b)
        {
            if (a < -0.5)
                return b;
            if (b < -0.5)
                return a;
            if (a == 0.0 || b == 0.0)
                return 0.0;
            return Math.Min(a, b);
        }

        private static bool PointOnSegment(double px, double py, double pz,
            double ax, double ay, double az, double bx, double by, double bz, double tol)
        {
            double ux = bx - ax;
            double uy = by - ay;
            double uz = bz - az;
            double vx = px - ax;
            double vy = py - ay;
            double vz = pz - az;
            double len2 = ux * ux + uy * uy + uz * uz;
            // A segment of near-zero length falls back to a distance test against its start point.
            if (len2 < 1e-20)
            {
                double ex = px - ax;
                double ey = py - ay;
                double ez = pz - az;
                return ex * ex + ey * ey + ez * ez <= tol * tol;
            }

            // t is p's position along a→b. Points more than 2% of the edge length past either end
            // are rejected before the distance check. Example: a=(0,0,0), b=(10,0,0),
            // p=(10.1,0,0.01) give t=1.01 and distance 0.01, which passes.
            double t = (vx * ux + vy * uy + vz * uz) / len2;
            if (t < -2e-2 || t > 1.0 + 2e-2) return false;
            double cx = ax + t * ux - px;
            double cy = ay + t * uy - py;
            double cz = az + t * uz - pz;
            return cx * cx + cy * cy + cz * cz <= tol * tol;
        }

        /// <summary>
        /// Applies DOF releases to a 24x24 stiffness matrix (6 DOF per node: ux,uy,uz,rx,ry,rz).
        /// Negative entries are fixed, zero is fully released, positive values are spring stiffnesses.
        /// </summary>
        public static bool ApplyDofReleases(double[,] k, double[] release)
        {
            // Unlike TryApplyToLocalKl, invalid arguments here throw instead of returning false.
            if (k == null || release == null) throw new ArgumentNullException();
            if (release.Length < 24) throw new ArgumentException("Release vector must be 24 DOF.", nameof(release));

            var r = new bool[24];
            var diagInv = new double[24];
            bool anyDiag = false;
            bool anyRigid = false;

            // Sorts DOFs into fixed (ignored), fully released (the mask r) and springs (stored as
            // the compliance 1/value).
            for (int g = 0; g < 24; g++)
            {
                double rg = release[g];
                if (rg < 0) continue;
                if (rg == 0)
                {
                    r[g] = true;
                    anyRigid = true;
                    continue;
                }

                diagInv[g] = 1.0 / rg;
                anyDiag = true;
            }

            // With nothing released, k is returned unchanged.
            if (!anyDiag && !anyRigid)
                return true;

            try
            {
                if (anyDiag)
                {
                    // Springs are applied as K(I + D⁻¹K)⁻¹, where D holds the spring stiffnesses,
                    // putting each spring in series at its DOF. One-DOF example: K = 300 with
                    // spring 100 gives 300/(1+3) = 75.
                    var aSpring = new double[24, 24];
                    for (int i = 0; i < 24; i++)
                    {
                        for (int j = 0; j < 24; j++)
                            aSpring[i, j] = (i == j ? 1.0 : 0.0) + diagInv[i] * k[i, j];
                    }

                    var ainv = Invert(aSpring, 24);
                    var tmp = new double[24, 24];
                    Multiply(24, k, ainv, tmp);
                    for (int i = 0; i < 24; i++)
                    {
                        for (int j = 0; j < 24; j++)
                            k[i, j] = tmp[i, j];
                    }
                }

                // Full releases act on the spring-modified matrix. If the released block is
                // singular, released DOFs are admitted one at a time, and any that would make the
                // block singular go to fixedPart instead.
                if (anyRigid)
                {
                    var releasedFiner = r;
                    bool fallbackFixed = false;
                    var fixedPart = new bool[24];

                    if (!ReleasedBlockRegular(k, r))
                    {
                        fallbackFixed = true;
                        releasedFiner = new bool[24];
                        for (int i = 0; i < 24; i++)
                        {
                            if (!r[i])
                                continue;
                            releasedFiner[i] = true;
                            if (!ReleasedBlockRegular(k, releasedFiner))
                            {
                                releasedFiner[i] = false;
                                fixedPart[i] = true;
                            }
                        }
                    }

                    // T is the identity on kept DOFs and −K_rr⁻¹K_rf on released rows, so K·T
                    // holds the Schur complement on the kept block and zeros in every released row
                    // and column.
                    var T = CondensationMap(k, releasedFiner);
                    // Zeroing the fixedPart columns here, then their rows and columns in k below,
                    // drops those DOFs as well.
                    if (fallbackFixed)
                    {
                        for (int i = 0; i < 24; i++)
                        {
                            if (fixedPart[i])
                            {
                                for (int row = 0; row < 24; row++)
                                    T[row, i] = 0.0;
                            }
                        }
                    }

                    var tmp = new double[24, 24];
                    Multiply(24, k, T, tmp);
                    for (int i = 0; i < 24; i++)
                    {
                        for (int j = 0; j < 24; j++)
                        {
                            if (fallbackFixed && (fixedPart[i] || fixedPart[j]))
                                k[i, j] = 0.0;
                            else
                                k[i, j] = tmp[i, j];
                        }
                    }

                    // In the fallback, false is returned even though k has already been rewritten.
                    return !fallbackFixed;
                }

                return true;
            }
            catch (InvalidOperationException)
            {
                // If the spring inversion fails, k has not yet been written.
                return false;
            }
        }

        /// <summary>
        /// Tests whether the released submatrix can be inverted, using the same Invert and
        /// threshold as the condensation; an empty set counts as regular.
        /// </summary>
        private static bool ReleasedBlockRegular(double[,] k, bool[] released)
        {
            int nr = 0;
            for (int i = 0; i < 24; i++)
            {
                if (released[i])
                    nr++;
            }

            if (nr == 0)
                return true;

            var rl = new int[nr];
            int t = 0;
            for (int i = 0; i < 24; i++)
            {
                if (released[i])
                    rl[t++] = i;
            }

            var a = new double[nr, nr];
            for (int i = 0; i < nr; i++)
            {
                for (int j = 0; j < nr; j++)
                    a[i, j] = k[rl[i], rl[j]];
            }

            try
            {
                Invert(a, nr);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Maps kept-DOF displacements to all 24 DOFs, solving released ones from K_rr u_r + K_rf
        /// u_f = 0; released columns stay zero.
        /// </summary>
        private static double[,] CondensationMap(double[,] k, bool[] released)
        {
            int nr = 0;
            for (int i = 0; i < 24; i++)
            {
                if (released[i])
                    nr++;
            }

            var t = new double[24, 24];
            if (nr == 0)
            {
                for (int i = 0; i < 24; i++)
                    t[i, i] = 1.0;
                return t;
            }

            int nf = 24 - nr;
            var rl = new int[nr];
            var ft = new int[nf];
            int a1 = 0, a2 = 0;
            for (int i = 0; i < 24; i++)
            {
                if (released[i])
                    rl[a1++] = i;
                else
                    ft[a2++] = i;
            }

            var krr = new double[nr, nr];
            var krf = new double[nr, nf];
            for (int i = 0; i < nr; i++)
            {
                for (int j = 0; j < nr; j++)
                    krr[i, j] = k[rl[i], rl[j]];
            }

            for (int i = 0; i < nr; i++)
            {
                for (int j = 0; j < nf; j++)
                    krf[i, j] = k[rl[i], ft[j]];
            }

            var krrInv = Invert(krr, nr);

            for (int i = 0; i < nf; i++)
                t[ft[i], ft[i]] = 1.0;

            for (int i = 0; i < nr; i++)
            {
                for (int colF = 0; colF < nf; colF++)
                {
                    double q = 0.0;
                    for (int j = 0; j < nr; j++)
                        q += krrInv[i, j] * krf[j, colF];

                    t[rl[i], ft[colF]] = -q;
                }
            }

            return t;
        }

        /// <summary>
        /// Computes c = a·b; c must be a separate array, because it is written while a and b are
        /// still being read.
        /// </summary>
        private static void Multiply(int n, double[,] a, double[,] b, double[,] c)
        {
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    double sum = 0.0;
                    for (int kk = 0; kk < n; kk++)
                        sum += a[i, kk] * b[kk, j];
                    c[i, j] = sum;
                }
            }
        }

        /// <summary>
        /// Gauss-Jordan inversion with partial pivoting on a copy, so a is not modified.
        /// </summary>
        private static double[,] Invert(double[,] a, int n)
        {
            var matrix = new double[n, n];
            var inv = new double[n, n];
            double scale = 0.0;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    matrix[i, j] = a[i, j];
                    scale = Math.Max(scale, Math.Abs(a[i, j]));
                }
                inv[i, i] = 1.0;
            }

            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                double best = Math.Abs(matrix[col, col]);
                for (int r = col + 1; r < n; r++)
                {
                    double v = Math.Abs(matrix[r, col]);
                    if (v > best)
                    {
                        best = v;
                        pivot = r;
                    }
                }

                // The singularity threshold scales with the largest entry of the original matrix
                // rather than with each column. It throws InvalidOperationException, which the
                // callers catch as their failure path.
                if (best < 1e-14 * (1.0 + scale))
                    throw new InvalidOperationException("Singular release block.");

                // Rows are swapped in both matrices so that inv stays in step with matrix.
                if (pivot != col)
                {
                    for (int j = 0; j < n; j++)
                    {
                        double t = matrix[col, j];
                        matrix[col, j] = matrix[pivot, j];
                        matrix[pivot, j] = t;

                        t = inv[col, j];
                        inv[col, j] = inv[pivot, j];
                        inv[pivot, j] = t;
                    }
                }

                double pv = matrix[col, col];
                for (int j = 0; j < n; j++)
                {
                    matrix[col, j] /= pv;
                    inv[col, j] /= pv;
                }

                // Clears the pivot column from every other row; after the last column, matrix is
                // the identity and inv holds a⁻¹.
                for (int r = 0; r < n; r++)
                {
                    if (r == col) continue;
                    double factor = matrix[r, col];
                    if (factor == 0.0) continue;

                    for (int j = 0; j < n; j++)
                    {
                        matrix[r, j] -= factor * matrix[col, j];
                        inv[r, j] -= factor * inv[col, j];
                    }
                }
            }

            return inv;
        }
    }
}
