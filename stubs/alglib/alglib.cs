// Stand-in for the ALGLIB numerical library (C# edition). It holds only the members the
// structural analysis calls: a sparse matrix, sparse LDLT and Cholesky with a fill-reducing
// ordering and the solves that go with them, and the dense symmetric (generalized) eigensolvers.
// The ordering and the Cholesky factor are handed to CSparse, the dense eigenproblems to
// MathNet.Numerics; the LDLT is computed here because its pivots (D) must be returned.
using System;
using System.Collections.Generic;
using CSparse.Double.Factorization;
using CSparse.Ordering;
using CSparse.Storage;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

public partial class alglib
{
    /// <summary>Call parameters of the internal routines; the analysis passes null.</summary>
    public class xparams
    {
    }

    /// <summary>
    /// Sparse matrix. Entries set with sparseset are kept per row; a matrix that holds a
    /// factor keeps it in compressed-column form instead.
    /// </summary>
    public class sparsematrix
    {
        internal int m;
        internal int n;
        internal Dictionary<int, double>[] rows;

        // Compressed-column content (a factor returned by sparsecholeskyfactorize).
        internal int[] colptr;
        internal int[] rowidx;
        internal double[] values;

        // Cholesky factor computed by sparsecholeskyp, used by sparsespdsolveANAS.
        internal SparseCholesky cholesky;

        public sparsematrix()
        {
        }

        internal void Init(int m, int n)
        {
            this.m = m;
            this.n = n;
            rows = new Dictionary<int, double>[m];
            colptr = null;
            rowidx = null;
            values = null;
            cholesky = null;
        }

        /// <summary>
        /// Builds the full symmetric matrix in compressed-column form from one triangle of the
        /// stored entries (the upper one when isupper is true).
        /// </summary>
        internal CompressedColumnStorage<double> SymmetricCsc(bool isupper)
        {
            if (m != n) throw new InvalidOperationException("alglib: matrix is not square.");
            var entries = new List<(int, int, double)>();
            for (int r = 0; r < m; r++)
            {
                var row = rows[r];
                if (row == null) continue;
                foreach (KeyValuePair<int, double> kv in row)
                {
                    int c = kv.Key;
                    if (isupper ? c < r : c > r) continue;
                    entries.Add((r, c, kv.Value));
                    if (c != r) entries.Add((c, r, kv.Value));
                }
            }
            return CompressedColumnStorage<double>.OfIndexed(n, n, entries);
        }
    }

    /// <summary>Result of sparsecholeskyanalyze: ordering, elimination tree and (after factorize) the factor.</summary>
    public class sparsedecompositionanalysis
    {
        public trfac.sparsedecompositionanalysis innerobj = new trfac.sparsedecompositionanalysis();
    }

    public class trfac
    {
        public class sparsedecompositionanalysis
        {
            public spchol.spcholanalysis analysis = new spchol.spcholanalysis();
            public bool isupper;
        }
    }

    public class spchol
    {
        /// <summary>
        /// Symbolic and numeric LDLT data of P*A*P' = L*D*L'. effectiveperm[i] is the position
        /// of original row i in the elimination order; inveffectiveperm[k] is the original row
        /// eliminated k-th.
        /// </summary>
        public class spcholanalysis
        {
            public int n;
            public int[] effectiveperm;
            public int[] inveffectiveperm;
            public bool unitd;
            internal CompressedColumnStorage<double> a;
            internal int[] parent;
            internal int[] lp;
            internal int[] li;
            internal double[] lx;
            internal double[] d;
            internal bool factorized;
        }

        /// <summary>Solves A*x = b in place with the factor held by the analysis (b in original order).</summary>
        public static void spsymmsolve(spcholanalysis analysis, double[] b, xparams _params)
        {
            if (analysis == null || !analysis.factorized)
                throw new InvalidOperationException("alglib: spsymmsolve called before factorization.");
            int n = analysis.n;
            int[] p = analysis.inveffectiveperm;
            var x = new double[n];
            for (int k = 0; k < n; k++) x[k] = b[p[k]];

            int[] lp = analysis.lp;
            int[] li = analysis.li;
            double[] lx = analysis.lx;
            double[] d = analysis.d;
            // L y = b
            for (int j = 0; j < n; j++)
            {
                double xj = x[j];
                for (int q = lp[j]; q < lp[j + 1]; q++) x[li[q]] -= lx[q] * xj;
            }
            // D z = y
            for (int j = 0; j < n; j++) x[j] = d[j] != 0.0 ? x[j] / d[j] : 0.0;
            // L' x = z
            for (int j = n - 1; j >= 0; j--)
            {
                double s = x[j];
                for (int q = lp[j]; q < lp[j + 1]; q++) s -= lx[q] * x[li[q]];
                x[j] = s;
            }

            for (int k = 0; k < n; k++) b[p[k]] = x[k];
        }
    }

    public static void sparsecreate(int m, int n, out sparsematrix s)
    {
        s = new sparsematrix();
        s.Init(m, n);
    }

    /// <summary>Sets S[i,j] = v (overwrites any previous value).</summary>
    public static void sparseset(sparsematrix s, int i, int j, double v)
    {
        if (s.rows == null) throw new InvalidOperationException("alglib: matrix is not in a writable format.");
        if (i < 0 || i >= s.m || j < 0 || j >= s.n) throw new ArgumentOutOfRangeException("alglib: sparseset index out of range.");
        var row = s.rows[i];
        if (row == null)
        {
            if (v == 0.0) return;
            row = new Dictionary<int, double>();
            s.rows[i] = row;
        }
        if (v == 0.0) row.Remove(j);
        else row[j] = v;
    }

    /// <summary>
    /// Symbolic phase of the sparse Cholesky/LDLT of the symmetric matrix whose isupper
    /// triangle is stored in a: fill-reducing ordering (approximate minimum degree on A+A'
    /// unless permtype is -1) and elimination tree. facttype 0 asks for Cholesky, 1 for LDLT;
    /// both are computed as L*D*L' here and factorize returns D.
    /// </summary>
    public static bool sparsecholeskyanalyze(sparsematrix a, bool isupper, int facttype, int permtype, out sparsedecompositionanalysis analysis)
    {
        analysis = new sparsedecompositionanalysis();
        int n = a.n;
        CompressedColumnStorage<double> c = a.SymmetricCsc(isupper);
        int[] p = permtype == -1 ? Identity(n) : AMD.Generate(c, CSparse.ColumnOrdering.MinimumDegreeAtPlusA);
        var inv = new int[n];
        for (int k = 0; k < n; k++) inv[p[k]] = k;

        spchol.spcholanalysis an = analysis.innerobj.analysis;
        analysis.innerobj.isupper = isupper;
        an.n = n;
        an.a = c;
        an.inveffectiveperm = Copy(p, n);
        an.effectiveperm = inv;
        an.unitd = facttype == 0;

        // Elimination tree and column counts of L (up-looking LDL symbolic phase).
        int[] ap = c.ColumnPointers, ai = c.RowIndices;
        var parent = new int[n];
        var flag = new int[n];
        var lnz = new int[n];
        for (int k = 0; k < n; k++)
        {
            parent[k] = -1;
            flag[k] = k;
            int kk = p[k];
            for (int q = ap[kk]; q < ap[kk + 1]; q++)
            {
                int i = inv[ai[q]];
                if (i >= k) continue;
                for (; flag[i] != k; i = parent[i])
                {
                    if (parent[i] == -1) parent[i] = k;
                    lnz[i]++;
                    flag[i] = k;
                }
            }
        }
        var lp = new int[n + 1];
        for (int k = 0; k < n; k++) lp[k + 1] = lp[k] + lnz[k];
        an.parent = parent;
        an.lp = lp;
        an.factorized = false;
        return true;
    }

    /// <summary>
    /// Numeric phase: P*A*P' = L*D*L'. d receives the pivots in elimination order, p the
    /// ordering written as successive row/column swaps (p[i] >= i), l the unit lower factor.
    /// A pivot that is exactly zero is returned as zero and its column of L is left empty.
    /// </summary>
    public static bool sparsecholeskyfactorize(sparsedecompositionanalysis analysis, bool needupper, out sparsematrix l, out double[] d, out int[] p)
    {
        l = null;
        d = null;
        p = null;
        spchol.spcholanalysis an = analysis.innerobj.analysis;
        int n = an.n;
        int[] perm = an.inveffectiveperm, inv = an.effectiveperm, parent = an.parent, lp = an.lp;
        int[] ap = an.a.ColumnPointers, ai = an.a.RowIndices;
        double[] ax = an.a.Values;
        var li = new int[lp[n]];
        var lx = new double[lp[n]];
        var dd = new double[n];
        var y = new double[n];
        var pattern = new int[n];
        var flag = new int[n];
        var lnz = new int[n];

        for (int k = 0; k < n; k++)
        {
            y[k] = 0.0;
            int top = n;
            flag[k] = k;
            lnz[k] = 0;
            int kk = perm[k];
            for (int q = ap[kk]; q < ap[kk + 1]; q++)
            {
                int i = inv[ai[q]];
                if (i > k) continue;
                y[i] += ax[q];
                int len;
                for (len = 0; flag[i] != k; i = parent[i])
                {
                    pattern[len++] = i;
                    flag[i] = k;
                }
                while (len > 0) pattern[--top] = pattern[--len];
            }
            dd[k] = y[k];
            y[k] = 0.0;
            for (; top < n; top++)
            {
                int i = pattern[top];
                double yi = y[i];
                y[i] = 0.0;
                int q2 = lp[i] + lnz[i];
                for (int q = lp[i]; q < q2; q++) y[li[q]] -= lx[q] * yi;
                double lki = dd[i] != 0.0 ? yi / dd[i] : 0.0;
                dd[k] -= lki * yi;
                li[q2] = k;
                lx[q2] = lki;
                lnz[i]++;
            }
        }

        an.li = li;
        an.lx = lx;
        an.d = dd;
        an.factorized = true;

        if (an.unitd)
        {
            // Cholesky requested: fold sqrt(D) into L and return D = 1; fails on a non-positive pivot.
            for (int k = 0; k < n; k++)
                if (!(dd[k] > 0.0) || double.IsInfinity(dd[k])) return false;
        }

        l = new sparsematrix();
        l.m = n;
        l.n = n;
        l.colptr = lp;
        l.rowidx = li;
        l.values = lx;
        if (an.unitd)
        {
            var cx = new double[lx.Length];
            for (int j = 0; j < n; j++)
            {
                double s = Math.Sqrt(dd[j]);
                for (int q = lp[j]; q < lp[j + 1]; q++) cx[q] = lx[q] * s;
            }
            l.values = cx;
            d = new double[n];
            for (int j = 0; j < n; j++) d[j] = 1.0;
        }
        else
        {
            d = (double[])dd.Clone();
        }
        p = PermutationToSwaps(perm, n);
        return true;
    }

    /// <summary>
    /// Cholesky factorization of the symmetric positive definite matrix whose isupper triangle
    /// is stored in a, with a fill-reducing ordering. The factor is kept with a; p receives the
    /// ordering (p[k] = original row eliminated k-th). Returns false if a is not positive definite.
    /// </summary>
    public static bool sparsecholeskyp(sparsematrix a, bool isupper, out int[] p)
    {
        p = null;
        CompressedColumnStorage<double> c = a.SymmetricCsc(isupper);
        int n = a.n;
        int[] order = AMD.Generate(c, CSparse.ColumnOrdering.MinimumDegreeAtPlusA);
        try
        {
            a.cholesky = SparseCholesky.Create(c, Copy(order, n));
        }
        catch (Exception)
        {
            a.cholesky = null;
            return false;
        }
        p = Copy(order, n);
        return true;
    }

    /// <summary>
    /// Solves A*x = b with the Cholesky factor that sparsecholeskyp stored in a (p is the
    /// ordering it returned). x is a new array; b is not changed.
    /// </summary>
    public static void sparsespdsolveANAS(sparsematrix a, int[] p, double[] b, out double[] x)
    {
        if (a == null || a.cholesky == null)
            throw new InvalidOperationException("alglib: sparsespdsolveANAS called without a Cholesky factor.");
        x = new double[a.n];
        var rhs = new double[a.n];
        Array.Copy(b, rhs, Math.Min(b.Length, a.n));
        a.cholesky.Solve(rhs, x);
    }

    /// <summary>
    /// Eigenvalues with indices i1..i2 (ascending order) of the symmetric matrix whose isupper
    /// triangle is stored in a, and if zneeded is 1 the eigenvectors in the columns of z.
    /// </summary>
    public static bool smatrixevdi(double[,] a, int n, int zneeded, bool isupper, int i1, int i2, out double[] w, out double[,] z)
    {
        w = new double[0];
        z = new double[0, 0];
        if (n <= 0 || i1 < 0 || i2 >= n || i1 > i2) return false;
        Matrix<double> s = SymmetricDense(a, n, isupper);
        double[] ev;
        Matrix<double> vec;
        if (!SymmetricEig(s, out ev, out vec)) return false;
        int cnt = i2 - i1 + 1;
        w = new double[cnt];
        for (int k = 0; k < cnt; k++) w[k] = ev[i1 + k];
        if (zneeded != 0)
        {
            z = new double[n, cnt];
            for (int k = 0; k < cnt; k++)
                for (int i = 0; i < n; i++) z[i, k] = vec[i, i1 + k];
        }
        return true;
    }

    /// <summary>
    /// Generalized symmetric-definite eigenproblem, problemtype 1: A*x = lambda*B*x (2: A*B*x =
    /// lambda*x, 3: B*A*x = lambda*x). B = L*L' (Cholesky); eigenvalues in ascending order and,
    /// if zneeded is 1, the B-normalized eigenvectors in the columns of z. Returns false if B
    /// is not positive definite.
    /// </summary>
    public static bool smatrixgevd(double[,] a, int n, bool isuppera, double[,] b, bool isupperb, int zneeded, int problemtype, out double[] d, out double[,] z)
    {
        d = new double[0];
        z = new double[0, 0];
        if (n <= 0 || problemtype < 1 || problemtype > 3) return false;
        Matrix<double> am = SymmetricDense(a, n, isuppera);
        Matrix<double> bm = SymmetricDense(b, n, isupperb);
        Cholesky<double> ch;
        try
        {
            ch = bm.Cholesky();
        }
        catch (Exception)
        {
            return false;
        }
        Matrix<double> lo = ch.Factor;
        for (int i = 0; i < n; i++)
            if (!(lo[i, i] > 0.0) || double.IsInfinity(lo[i, i]) || double.IsNaN(lo[i, i])) return false;
        Matrix<double> c;
        if (problemtype == 1)
        {
            // C = L^-1 A L^-T
            Matrix<double> t = lo.Solve(am);
            c = lo.Solve(t.Transpose());
        }
        else
        {
            // C = L' A L
            c = lo.Transpose() * am * lo;
        }
        c = 0.5 * (c + c.Transpose());
        double[] ev;
        Matrix<double> y;
        if (!SymmetricEig(c, out ev, out y)) return false;
        d = ev;
        if (zneeded != 0)
        {
            // problemtype 1, 2: x = L^-T y; problemtype 3: x = L y.
            Matrix<double> x = problemtype == 3 ? lo * y : lo.Transpose().Solve(y);
            z = x.ToArray();
        }
        return true;
    }

    private static Matrix<double> SymmetricDense(double[,] a, int n, bool isupper)
    {
        var m = Matrix<double>.Build.Dense(n, n);
        for (int i = 0; i < n; i++)
            for (int j = i; j < n; j++)
            {
                double v = isupper ? a[i, j] : a[j, i];
                m[i, j] = v;
                m[j, i] = v;
            }
        return m;
    }

    // Eigen-decomposition of a symmetric matrix, eigenvalues ascending.
    private static bool SymmetricEig(Matrix<double> s, out double[] ev, out Matrix<double> vec)
    {
        ev = null;
        vec = null;
        int n = s.RowCount;
        for (int i = 0; i < n; i++)
            for (int j = 0; j < n; j++)
                if (double.IsNaN(s[i, j]) || double.IsInfinity(s[i, j])) return false;
        Evd<double> evd = s.Evd(Symmetricity.Symmetric);
        var vals = new double[n];
        for (int i = 0; i < n; i++) vals[i] = evd.EigenValues[i].Real;
        var idx = new int[n];
        for (int i = 0; i < n; i++) idx[i] = i;
        Array.Sort(idx, (x, y) => vals[x].CompareTo(vals[y]));
        ev = new double[n];
        vec = Matrix<double>.Build.Dense(n, n);
        for (int k = 0; k < n; k++)
        {
            ev[k] = vals[idx[k]];
            for (int i = 0; i < n; i++) vec[i, k] = evd.EigenVectors[i, idx[k]];
        }
        return true;
    }

    private static int[] Identity(int n)
    {
        var p = new int[n];
        for (int i = 0; i < n; i++) p[i] = i;
        return p;
    }

    private static int[] Copy(int[] p, int n)
    {
        var c = new int[n];
        Array.Copy(p, c, n);
        return c;
    }

    // Writes the ordering perm (perm[k] = original row at position k) as swaps: position i is
    // exchanged with position r[i] >= i, in order i = 0..n-1.
    private static int[] PermutationToSwaps(int[] perm, int n)
    {
        var cur = Identity(n);
        var pos = Identity(n);
        var r = new int[n];
        for (int i = 0; i < n; i++)
        {
            int j = pos[perm[i]];
            r[i] = j;
            int a = cur[i], b = cur[j];
            cur[i] = b;
            cur[j] = a;
            pos[b] = i;
            pos[a] = j;
        }
        return r;
    }
}
