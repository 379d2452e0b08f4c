/*
 * Computes the lowest free-vibration modes of a configuration by block subspace iteration on the
 * stiffness and the lumped mass vector Mvector, then post-processes them. ApplyK forms K v
 * matrix-free from frame, shell and joint-spring matrices. CaptureModalKr stores a reduced
 * stiffness snapshot that StiffnessInner uses when it is present. EigenVectorsSparseSubspace seeds
 * a block with SeedSubspaceRhs and repeats SolveStiffness followed by an alglib generalized eigen
 * solve on projected matrices. It writes normalized shapes and frequencies into
 * ModeVectorMatrixALL and Modals, then runs band filtering, mass-participation truncation and the
 * static-correction append in that order, each reading the slots the previous step left, and
 * finally updates ModesN and ModesNumberAll.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Analysis;
using MIBEZO.Classes;

namespace MIBEZO
{
    partial class AnalysisModel
    {
        // ------------------------------------------------------------------
        // Stiffness operator K on the free DOFs.
        // ------------------------------------------------------------------
        private void ApplyK(double[] v, double[] w)
        {
            // Null vectors or an empty system leave w untouched. Otherwise w must hold NEq
            // entries, and v is indexed by equation number minus one.
            if (v == null || w == null || NEq <= 0) return;
            if (w.Length < NEq) throw new ArgumentException("ApplyK: w too short");

            // The three blocks below only add into w, so it is cleared first; entries past NEq are
            // not touched.
            Array.Clear(w, 0, NEq);

            // Frame elements: LMMatrix maps each of an element's 14 local DOFs to a 1-based
            // equation number, with zero or negative meaning restrained. Each free pair adds k_ij
            // v[eqJ-1] into w[eqI-1], forming K v element by element without assembling K.
            if (KLineElement_G_F != null && LMMatrix != null)
            {
                for (int elem = 0; elem < ElementNumberALL; elem++)
                {
                    for (int i = 0; i < 14; i++)
                    {
                        int eqI = LMMatrix[elem, i];
                        if (eqI <= 0) continue;
                        double sum = 0.0;
                        for (int j = 0; j < 14; j++)
                        {
                            int eqJ = LMMatrix[elem, j];
                            if (eqJ <= 0) continue;
                            sum += KLineElement_G_F[elem, i, j] * v[eqJ - 1];
                        }
                        w[eqI - 1] += sum;
                    }
                }
            }

            // Shell elements enter the product only for non-beam analyses that are not frame
            // static-linear-only, and only when the shell matrices and the joint table exist.
            if (itIsBeamAnalysis == 0 && !FrameStaticLinearOnly
                && shellkglobal != null && ElementJoint != null)
            {
                // Elements are numbered from 1, so the row count of ElementJoint minus one bounds
                // the element number alongside ShellMesh.Number.
                int nQuad = Math.Min(ShellMesh.Number, ElementJoint.GetLength(0) - 1);
                // For each of the 24 element DOF indices, the equation terms of its node DOF.
                var nodeTerms = new KeyValuePair<int, double>[24][];
                for (int el = 1; el <= nQuad; el++)
                {
                    bool allOk = true;
                    for (int a = 0; a < 4 && allOk; a++)
                    {
                        // A negative node index skips the whole element rather than applying a
                        // partial matrix; nodeTerms slots filled before the failure are
                        // overwritten by the next element.
                        int n = ShellElementNode(el, a + 1);
                        if (n < 0) { allOk = false; break; }
                        // A node DOF can map to several equations with coefficients. Its local
                        // value is a weighted sum of v entries, and its result is spread back with
                        // the same weights, giving Tᵀ K T v. Example: terms {(5, 1.0), (9, -0.5)}
                        // give v_local = v[4] - 0.5 v[8], and a local result r adds r to w[4] and
                        // -0.5 r to w[8].
                        for (int m = 0; m < 6; m++) nodeTerms[6 * a + m] = NodeDofTerms(n, m);
                    }
                    if (!allOk) continue;
                    // shellkglobal is indexed from 0 while shell elements are numbered from 1.
                    int E = el - 1;
                    for (int a = 0; a < 24; a++)
                    {
                        var Ia = nodeTerms[a];
                        // A node DOF with no equation terms contributes nothing in either
                        // direction.
                        if (Ia == null || Ia.Length == 0) continue;
                        double acc = 0.0;
                        for (int b = 0; b < 24; b++)
                        {
                            var Ib = nodeTerms[b];
                            if (Ib == null || Ib.Length == 0) continue;
                            double vb = 0.0;
                            for (int q = 0; q < Ib.Length; q++)
                            {
                                int eq = Ib[q].Key;
                                // Equation numbers of zero or less inside a term list are
                                // restrained and read as zero.
                                if (eq > 0) vb += Ib[q].Value * v[eq - 1];
                            }
                            acc += shellkglobal[E, a, b] * vb;
                        }
                        for (int q = 0; q < Ia.Length; q++)
                        {
                            int eq = Ia[q].Key;
                            if (eq > 0) w[eq - 1] += Ia[q].Value * acc;
                        }
                    }
                }
            }

            // Frame joint springs: condensed 6x6 patch matrices.
            if (TJointMatrixJ != null && JointLM != null)
            {
                // Joint springs follow the frame pattern, with one 6×6 matrix per spring joint and
                // JointLM giving the 1-based equation of each of its six DOFs.
                for (int spj = 0; spj < SpringJoints; spj++)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        int eqI = JointLM[spj, i];
                        if (eqI <= 0) continue;
                        double sum = 0.0;
                        for (int j = 0; j < 6; j++)
                        {
                            int eqJ = JointLM[spj, j];
                            if (eqJ <= 0) continue;
                            sum += TJointMatrixJ[spj, i, j] * v[eqJ - 1];
                        }
                        w[eqI - 1] += sum;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the upper-triangle CSR snapshot (_modalKrN, _modalKrPtr, _modalKrCol,
        /// _modalKrVal) read by MatvecModalKr and StiffnessInner. The old snapshot is cleared
        /// first, so a null or empty accumulator leaves _modalKrN at zero and StiffnessInner falls
        /// back to ApplyK.
        /// </summary>
        private void CaptureModalKr(ReducedStiffnessAccumulator acc)
        {
            _modalKrN = 0;
            _modalKrPtr = null;
            _modalKrCol = null;
            _modalKrVal = null;
            if (acc == null || acc.Count <= 0) return;

            int n = acc.Count;
            int nnz = 0;
            // The first pass counts the kept entries so the arrays can be sized exactly. The
            // second pass must see the same rows, so the accumulator must not change between the
            // passes.
            for (int row = 1; row <= n; row++)
            {
                foreach (KeyValuePair<int, double> kv in acc.Row(row))
                {
                    // Row and column keys are 1-based. Only the diagonal and the entries right of
                    // it within n are kept, because the product mirrors each off-diagonal entry.
                    // Example with n = 3: row 2 holding keys 1, 2 and 3 keeps keys 2 and 3 as
                    // columns 1 and 2.
                    if (kv.Key < row || kv.Key > n) continue;
                    double val = kv.Value;
                    // Zero, NaN and infinite values are dropped by the same test in both passes,
                    // so the count and the fill agree.
                    if (val == 0.0 || double.IsNaN(val) || double.IsInfinity(val)) continue;
                    nnz++;
                }
            }

            int[] ptr = new int[n + 1];
            // The arrays get at least one slot, so a matrix with no kept entries still has
            // storage; ptr then stays all zero.
            int[] col = new int[Math.Max(nnz, 1)];
            double[] val2 = new double[Math.Max(nnz, 1)];
            int p = 0;

            for (int row = 1; row <= n; row++)
            {
                // ptr[r] is where row r begins in col and val2, and ptr[n] ends the last row, so
                // row r spans ptr[r] to ptr[r+1]-1.
                ptr[row - 1] = p;
                foreach (KeyValuePair<int, double> kv in acc.Row(row))
                {
                    int cj = kv.Key;
                    if (cj < row || cj > n) continue;
                    double val = kv.Value;
                    if (val == 0.0 || double.IsNaN(val) || double.IsInfinity(val))
                    {
                        continue;
                    }

                    // Columns are stored 0-based to match the reduced vector indexing.
                    col[p] = cj - 1;
                    val2[p] = val;
                    p++;
                }
            }
            ptr[n] = p;

            _modalKrN = n;
            _modalKrPtr = ptr;
            _modalKrCol = col;
            _modalKrVal = val2;
        }

        // ------------------------------------------------------------------
        // Reduced-space modal helpers.
        //
        // The reduced stiffness is held as an upper-triangle CSR of length _modalKrN.
        // Mechanism DOFs (_mechDof) are held at zero in every reduced vector and product.

        /// <summary>Reduce a full free-DOF vector into the reduced eq-space (Z^T v).</summary>
        private double[] ToReducedModal(double[] full)
        {
            double[] sol;
            // With equation constraints, the constraint object reduces the vector, and a null
            // input becomes a zero vector of NEq. Otherwise the reduced space is the first
            // _modalKrN free DOFs, copied directly and zero-padded when full is shorter.
            if (_eqConstraints != null) sol = _eqConstraints.ReduceVector(full ?? new double[NEq]);
            else
            {
                sol = new double[_modalKrN];
                if (full != null) Array.Copy(full, sol, Math.Min(full.Length, sol.Length));
            }
            if (_mechDof != null)
            {
                // Mechanism DOFs are zeroed so they add nothing to any later product.
                for (int i = 0; i < _mechDof.Length && i < sol.Length; i++) if (_mechDof[i]) sol[i] = 0.0;
            }
            return sol;
        }

        /// <summary>w = reduced K q using the captured symmetric upper-triangle CSR.</summary>
        private void MatvecModalKr(double[] q, double[] w)
        {
            // w must have at least _modalKrN entries; q may be null or shorter, and missing
            // entries read as zero.
            int n = _modalKrN;
            Array.Clear(w, 0, n);
            for (int rowIdx = 0; rowIdx < n; rowIdx++)
            {
                // Skipping a mechanism row also drops its stored entries as column contributions,
                // and the column test below does the same, so mechanism rows and columns of the
                // product stay zero.
                if (_mechDof != null && rowIdx < _mechDof.Length && _mechDof[rowIdx]) continue;
                double qi = (q != null && rowIdx < q.Length) ? q[rowIdx] : 0.0;
                int a = _modalKrPtr[rowIdx];
                int b = _modalKrPtr[rowIdx + 1];
                for (int kk = a; kk < b; kk++)
                {
                    int colIdx = _modalKrCol[kk];
                    if (colIdx < 0 || colIdx >= n) continue;
                    if (_mechDof != null && colIdx < _mechDof.Length && _mechDof[colIdx]) continue;
                    double v = _modalKrVal[kk];
                    w[rowIdx] += v * (q != null && colIdx < q.Length ? q[colIdx] : 0.0);
                    // Each stored off-diagonal entry stands for both (i,j) and (j,i), so it also
                    // adds to row j. Example: entry (0,1) = k with q = [1, 2] gives w[0] += 2k and
                    // w[1] += k, while a diagonal entry is added once.
                    if (colIdx != rowIdx)
                        w[colIdx] += v * qi;
                }
            }
        }

        /// <summary>
        /// Returns aᵀ K b. It uses the reduced CSR when a snapshot exists and either constraints
        /// are defined or the reduced size equals NEq; otherwise it uses ApplyK on the full free
        /// DOFs.
        /// </summary>
        private double StiffnessInner(double[] a, double[] b)
        {
            if (a == null || b == null || NEq <= 0) return 0.0;
            if (_modalKrN > 0 && _modalKrPtr != null && (_eqConstraints != null || _modalKrN == NEq))
            {
                double[] qa = ToReducedModal(a);
                double[] qb = ToReducedModal(b);
                // When a reduced vector does not match the snapshot size, the CSR is bypassed and
                // the ApplyK path below runs.
                if (qa.Length == _modalKrN && qb.Length == _modalKrN)
                {
                    double[] kq = new double[_modalKrN];
                    MatvecModalKr(qb, kq);
                    double dotRed = 0.0;
                    for (int i = 0; i < _modalKrN; i++) dotRed += qa[i] * kq[i];
                    return dotRed;
                }
            }
            double[] Kb = new double[NEq];
            ApplyK(b, Kb);
            double dot = 0.0;
            for (int i = 0; i < NEq && i < a.Length; i++) dot += a[i] * Kb[i];
            return dot;
        }

        /// <summary>
        /// Mass is lumped, so aᵀ M b is a weighted dot product over the shortest of a, b and NEq; a
        /// and b must be non-null.
        /// </summary>
        private double MassInner(double[] a, double[] b)
        {
            double dot = 0.0;
            for (int i = 0; i < Math.Min(NEq, Math.Min(a.Length, b.Length)); i++)
                dot += a[i] * Mvector[i] * b[i];
            return dot;
        }

        /// <summary>
        /// Rayleigh numerator φᵀ K φ, always through ApplyK whether or not a reduced snapshot
        /// exists; phi needs NEq entries.
        /// </summary>
        private double ModalStiffness(double[] phi)
        {
            if (phi == null || NEq <= 0) return 0.0;
            double[] Kp = new double[NEq];
            ApplyK(phi, Kp);
            double rq = 0.0;
            for (int i = 0; i < NEq; i++) rq += phi[i] * Kp[i];
            return rq;
        }

        /// <summary>
        /// Builds the r×r projection Xᵀ K X of the first r columns of X (n rows) through
        /// StiffnessInner. Each pair with l ≤ j is computed once and written to both mirrored
        /// entries, so r(r+1)/2 inner products are evaluated.
        /// </summary>
        private double[,] ProjectStiffness(double[,] X, int n, int r)
        {
            double[,] H = new double[r, r];
            double[] v = new double[n];
            double[] u = new double[n];
            for (int j = 0; j < r; j++)
            {
                for (int i = 0; i < n; i++) u[i] = X[i, j];
                for (int l = 0; l <= j; l++)
                {
                    for (int i = 0; i < n; i++) v[i] = X[i, l];
                    double val = StiffnessInner(v, u);
                    H[l, j] = val;
                    H[j, l] = val;
                }
            }

            for (int j = 0; j < r; j++)
                for (int l = j + 1; l < r; l++)
                {
                    double val = 0.5 * (H[j, l] + H[l, j]);
                    H[j, l] = val;
                    H[l, j] = val;
                }
            return H;
        }

        // ------------------------------------------------------------------
        // Sparse-grid mode extraction for ModalNo.
        // ------------------------------------------------------------------
        private void EigenVectorsSparseSubspace(int ModalNo)
        {
            // Works on configuration ModalNo; a non-positive mode count or an empty system leaves
            // every result untouched.
            int requested = Modals.ModesN[ModalNo];
            if (requested <= 0 || NEq <= 0) return;
            if (requested > NEq) requested = NEq;

            // Counts the global directions X, Y and Z that will get a static-correction residual;
            // these take slots from the requested count.
            int numLateral = 0;
            if (StaticCorrection != null && StaticCorrection[ModalNo] == 1)
            {
                if (StaticCorrX != null && StaticCorrX[ModalNo] == 1) numLateral++;
                if (StaticCorrY != null && StaticCorrY[ModalNo] == 1) numLateral++;
                if (StaticCorrZ != null && StaticCorrZ[ModalNo] == 1) numLateral++;
            }

            int modMin = 1;
            if (ModalModMin != null && ModalNo < ModalModMin.Length) modMin = Math.Max(1, ModalModMin[ModalNo]);

            // Eigen modes requested: slots left after the static-correction directions,
            // but never fewer than modMin.
            int p_target = requested - numLateral;
            // Example: 12 requested, 3 correction directions and modMin 1 give p_target 9; with
            // modMin 10 it becomes 10 instead.
            if (p_target < modMin) p_target = Math.Min(requested, modMin);
            if (p_target < 1) p_target = 1;
            if (p_target > requested) p_target = requested;
            if (p_target > NEq) p_target = NEq;
            // Only DOFs with more than the floor mass (TcAbsFloorN) have finite modes; a subspace
            // wider than their count makes the projected mass Gm singular, so both are capped.
            int massDof = 0;
            for (int i = 0; i < NEq; i++) if (Mvector[i] > TcAbsFloorN) massDof++;
            if (p_target > massDof) p_target = massDof;

            // Subspace width: a few extra vectors guard clustered near-degenerate modes.
            int eigBlockMax = Math.Min(8, Math.Max(2, p_target / 2));
            // Example: p_target 9 gives eigBlockMax = min(8, max(2, 4)) = 4, and p = 13 when at
            // least 13 DOFs carry mass; p_target 30 caps the extra at 8, so p = 38.
            int p = Math.Min(massDof, p_target + eigBlockMax);
            if (p < p_target) p = p_target;

            // Q holds the current load block M X, one column per subspace vector, and KQ receives
            // Z = K⁻¹ Q on each iteration.
            var Q = new double[NEq, p];
            var KQ = new double[NEq, p];
            var v = new double[NEq];
            var lam = new double[p_target];
            // A negative entry marks a mode with no previous estimate, so the first iteration is
            // never judged converged.
            for (int i = 0; i < p_target; i++) lam[i] = -1.0;
            SeedSubspaceRhs(Q, p);

            // Convergence is tested on the relative change of each circular frequency between
            // iterations; a positive per-configuration value replaces the default.
            double tol = 1e-9;
            if (ModalConvTol != null && ModalNo < ModalConvTol.Length && ModalConvTol[ModalNo] > 0.0)
                tol = ModalConvTol[ModalNo];
            double umf = ModalFreqShiftHz != null && ModalNo < ModalFreqShiftHz.Length ? ModalFreqShiftHz[ModalNo] : 0.0;
            double cutOff = ModalCutoffFreqHz != null && ModalNo < ModalCutoffFreqHz.Length ? ModalCutoffFreqHz[ModalNo] : 0.0;
            // Auto shifting defaults to on when no setting exists for ModalNo; in this method it
            // only affects what is logged.
            bool autoShift = ModalAutoFreqShift == null || ModalNo >= ModalAutoFreqShift.Length || ModalAutoFreqShift[ModalNo] != 0;
            if (umf != 0.0)
                DiagLog("EigenSparse: Frequency Shift=" + umf.ToString("0.###") + " cyc/sec used as band center for cutoff filter (shifted K−σ²M solve not yet applied).");
            bool prevConverged = false;
            bool solved = false;
            int shiftRetry = 0;
            for (int iter = 0; iter < TcMaxIter; iter++)
            {
                for (int s = 0; s < p; s++)
                {
                    for (int i = 0; i < NEq; i++) v[i] = Q[i, s];
                    double[] sol;
                    // A failed solve zeroes that column of KQ and the iteration continues. The
                    // zero column then gives a zero diagonal in Gm, which is floored below.
                    SolveStiffness(v, out sol);
                    if (sol == null || sol.Length < NEq)
                    {
                        shiftRetry++;
                        if (autoShift && shiftRetry == 1)
                            DiagLog("EigenSparse: Auto Frequency Shifting noted (stiffness solve returned null); continuing.");
                        for (int i = 0; i < NEq; i++) KQ[i, s] = 0.0;
                        continue;
                    }
                    for (int i = 0; i < NEq; i++) KQ[i, s] = sol[i];
                }

                // Projected matrices with Z = K^-1 X: H = Z^T X, Gm = Z^T M Z (symmetrized).
                var H = new double[p, p];
                var Gm = new double[p, p];
                for (int a = 0; a < p; a++)
                    for (int b = 0; b < p; b++)
                    {
                        double sH = 0.0, sG = 0.0;
                        for (int i = 0; i < NEq; i++)
                        {
                            sH += KQ[i, a] * Q[i, b];
                            sG += KQ[i, a] * Mvector[i] * KQ[i, b];
                        }
                        H[a, b] = sH;
                        Gm[a, b] = sG;
                    }
                // Mirrored entries are averaged so both matrices are exactly symmetric for the
                // symmetric solver.
                for (int a = 0; a < p; a++)
                    for (int b = a + 1; b < p; b++)
                    {
                        double sym = 0.5 * (H[a, b] + H[b, a]);
                        H[a, b] = sym; H[b, a] = sym;
                        double sgm = 0.5 * (Gm[a, b] + Gm[b, a]);
                        Gm[a, b] = sgm; Gm[b, a] = sgm;
                    }
                for (int a = 0; a < p; a++)
                {
                    // The comparison is negated so a NaN diagonal is floored too; a non-positive
                    // diagonal would keep Gm from being positive definite.
                    if (!(Gm[a, a] > 1e-30)) Gm[a, a] = 1e-30;
                }

                double[] eig = new double[0];
                double[,] Cm = new double[0, 0];
                bool gevdOk = false;
                try
                {
                    // The arguments pass the upper triangles of H and Gm, request eigenvectors and
                    // select the form A x = λ B x. eig receives the λ values and Cm the vectors as
                    // columns, and any exception counts as failure.
                    gevdOk = alglib.smatrixgevd(H, p, true, Gm, true, 1, 1, out eig, out Cm);
                }
                catch
                {
                    gevdOk = false;
                }
                // On failure the loop ends without storing anything, so solved stays false and the
                // method returns with ModesN unchanged.
                if (!gevdOk || eig == null || eig.Length < p_target || Cm == null)
                {
                    DiagLog("EigenSparse: smatrixgevd failed at iter " + iter.ToString());
                    break;
                }

                // Sort Ritz pairs ascending.
                var idx = new int[p];
                for (int i = 0; i < p; i++) idx[i] = i;
                // idx orders the Ritz pairs by λ, so slot i in lam, XZ and the stored results is
                // the i-th lowest mode.
                Array.Sort<int>(idx, delegate (int i1, int i2) { return eig[i1].CompareTo(eig[i2]); });

                // The flag starts true from the second iteration on and is cleared by any target
                // mode whose frequency moved too much or had no previous value.
                prevConverged = iter > 0;
                for (int i = 0; i < p_target; i++)
                {
                    double l = eig[idx[i]];
                    // Negative or NaN eigenvalues are clamped to zero before the square root.
                    if (!(l > 0.0)) l = 0.0;
                    double omega1 = Math.Sqrt(l);
                    if (lam[i] >= 0.0)
                    {
                        // Example: with tol 1e-9, a previous ω of 10 and a new ω of 10.00000002
                        // differ by 2e-8, which is above 1e-9 × 10 = 1e-8, so the block is not yet
                        // converged. A scale below MechPivotTol becomes 1, which makes near-zero
                        // frequencies use an absolute test.
                        double scale = Math.Max(omega1, lam[i]);
                        if (scale < MechPivotTol) scale = 1.0;
                        if (Math.Abs(omega1 - lam[i]) > tol * scale) prevConverged = false;
                    }
                    else
                    {
                        prevConverged = false;
                    }
                    lam[i] = omega1;
                }

                // XZ = Z C with columns in ascending eigenvalue order, giving the improved Ritz
                // vectors. The extra p - p_target columns are carried through the iteration but
                // never stored.
                var XZ = new double[NEq, p];
                for (int l = 0; l < p; l++)
                {
                    int sortedIdx = idx[l];
                    for (int j = 0; j < NEq; j++)
                    {
                        double s = 0.0;
                        for (int i = 0; i < p; i++) s += KQ[j, i] * Cm[i, sortedIdx];
                        XZ[j, l] = s;
                    }
                }
                for (int s = 0; s < p; s++)
                {
                    // The next block is M XZ, so the following solve forms K⁻¹ M X, one step of
                    // inverse iteration.
                    for (int i = 0; i < NEq; i++) Q[i, s] = Mvector[i] * XZ[i, s];
                }

                // Results are stored only on convergence or on the last permitted iteration, and
                // both cases set solved.
                if (prevConverged)
                {
                    StoreSparseEigenResults(ModalNo, p_target, XZ, lam);
                    solved = true;
                    break;
                }
                if (iter == TcMaxIter - 1)
                {
                    DiagLog("EigenSparse: max iterations reached; storing last approximation.");
                    StoreSparseEigenResults(ModalNo, p_target, XZ, lam);
                    solved = true;
                }
            }

            // Without stored results, the band filter, the truncation and the mode count updates
            // are all skipped.
            if (!solved) return;

            // Frequency band: with a cutoff radius, keep only the converged modes within
            // [shift - cutOff, shift + cutOff] (cyc/sec).
            if (cutOff > 0.0)
            {
                // Filtering works on the slots just stored, so it must follow
                // StoreSparseEigenResults. When no mode is kept, the method returns with ModesN
                // still at the requested count.
                int filteredN = FilterEigenByFrequencyBand(ModalNo, p_target, umf, cutOff);
                if (filteredN < p_target)
                    DiagLog("CutoffFreq: kept " + filteredN.ToString() + "/" + p_target.ToString() + " modes in band center=" + umf.ToString("0.###") + " radius=" + cutOff.ToString("0.###") + " cyc/sec");
                if (filteredN < 1) return;
                p_target = filteredN;
            }

            // Mass-participation truncation: keep the smallest mode count (at least modMin)
            // that reaches the target X/Y/Z mass participation. Static-correction modes are
            // appended after this truncation.
            int eigenBeforeTrunc = p_target;
            // Truncation reads mass participation from the stored and filtered shapes. It only
            // lowers p_target, so later slots keep their data but are no longer counted.
            p_target = TruncateEigenToTargetMass(ModalNo, p_target, modMin);
            if (p_target < eigenBeforeTrunc)
                DiagLog("TargetMass: truncated eigen " + eigenBeforeTrunc.ToString() + " → " + p_target.ToString() + " targetsXYZ=(" + (TargetMassX != null ? TargetMassX[ModalNo] : 0.0).ToString("0.###") + "," + (TargetMassY != null ? TargetMassY[ModalNo] : 0.0).ToString("0.###") + "," + (TargetMassZ != null ? TargetMassZ[ModalNo] : 0.0).ToString("0.###") + ")");

            // Append static-correction residual modes after the eigen modes, limited by the
            // original ModesN slot allocation.
            int correctionAdded = 0;
            // Residuals are written into slots starting at p_target and are capped by the original
            // requested count.
            if (StaticCorrection != null && StaticCorrection[ModalNo] == 1 && p_target < NEq)
                correctionAdded = AppendEtabsStaticCorrectionModes(ModalNo, p_target, requested);
            int finalModes = p_target + correctionAdded;
            if (finalModes > requested) finalModes = requested;
            int prevModes = Modals.ModesN[ModalNo];
            Modals.ModesN[ModalNo] = finalModes;
            // Adding the change keeps ModesNumberAll equal to the total over all configurations.
            // Example: 12 requested and 10 final subtract 2.
            Modals.ModesNumberAll += finalModes - prevModes;

            if (numLateral > 0)
                DiagLog("StaticCorrection ETABS: eigen=" + p_target.ToString() + " corrAdded=" + correctionAdded.ToString() + " wantXYZ=(" + StaticCorrX[ModalNo].ToString() + "," + StaticCorrY[ModalNo].ToString() + "," + StaticCorrZ[ModalNo].ToString() + ") ModesN=" + finalModes.ToString());

            string tList = "";
            int show = Math.Min(finalModes, 6);
            // Logs the periods of at most the first six modes; static-correction slots have period
            // 0.
            for (int k = 0; k < show; k++) tList += (k == 0 ? "" : " ") + Modals.Tsec[ModalNo, k].ToString("0.####");
            DiagLog("EigenSparse: ModesN=" + finalModes.ToString() + " T=" + tList);
        }

        /// <summary>
        /// Frequency-band mode filter, running AFTER the Ritz subspace has converged. Drops
        /// any eigen entry whose frequency (cyc/sec) falls outside [centerHz − radiusHz,
        /// centerHz + radiusHz] and packs the kept modes to the front.
        /// Returns the number of modes retained. A radiusHz ≤ 0 is a no-op.
        /// </summary>
        private int FilterEigenByFrequencyBand(int ModalNo, int nEigen, double centerHz, double radiusHz)
        {
            // A non-positive or NaN radius keeps every mode.
            if (nEigen <= 0 || !(radiusHz > 0.0)) return nEigen;
            int kept = 0;
            for (int k = 0; k < nEigen; k++)
            {
                double fk = Modals.FHertz[ModalNo, k];
                // Example: frequencies of 1, 5 and 9 Hz with center 5 and radius 3 keep only the 5
                // Hz mode, move it to slot 0 and return 1. The tiny tolerance keeps a mode that
                // lies exactly on a band edge.
                if (Math.Abs(fk - centerHz) <= radiusHz + 1e-15)
                {
                    // kept never exceeds k, so copying down only overwrites slots that have
                    // already been read.
                    if (kept != k)
                    {
                        // Shift kept eigenpair down; storage shape is [ModalNo, mode, NEq].
                        for (int i = 0; i < NEq; i++)
                            ModeVectorMatrixALL[ModalNo, kept, i] = ModeVectorMatrixALL[ModalNo, k, i];
                        Modals.Womega[ModalNo, kept] = Modals.Womega[ModalNo, k];
                        Modals.FHertz[ModalNo, kept] = Modals.FHertz[ModalNo, k];
                        Modals.Tsec[ModalNo, kept] = Modals.Tsec[ModalNo, k];
                    }
                    kept++;
                }
            }
            return kept;
        }

        /// <summary>
        /// Smallest mode count (at least modMin) whose cumulative X/Y/Z mass participation
        /// reaches the target ratios; nEigen when no target is set or none is reached.
        /// </summary>
        private int TruncateEigenToTargetMass(int ModalNo, int nEigen, int modMin)
        {
            if (nEigen <= 0) return nEigen;
            double targetX = TargetMassX != null && ModalNo < TargetMassX.Length ? TargetMassX[ModalNo] : 0.0;
            double targetY = TargetMassY != null && ModalNo < TargetMassY.Length ? TargetMassY[ModalNo] : 0.0;
            double targetZ = TargetMassZ != null && ModalNo < TargetMassZ.Length ? TargetMassZ[ModalNo] : 0.0;
            // With no positive target in any direction, every mode is kept.
            if (targetX <= 0.0 && targetY <= 0.0 && targetZ <= 0.0) return nEigen;

            int start = Math.Max(1, modMin);
            if (start > nEigen) start = nEigen;
            // Each count recomputes the cumulative sums from scratch, and CbPdTol is added as
            // slack so a sum just below its target still passes. Example: targets of 0.9 in X and
            // Y with sums of 0.92 and 0.85 after 4 modes fail there, and pass at 5 modes once Y
            // reaches 0.9.
            for (int count = start; count <= nEigen; count++)
            {
                MassParticipationSums(ModalNo, count, out double sumX, out double sumY, out double sumZ);
                bool okX = targetX <= 0.0 || sumX + CbPdTol >= targetX;
                bool okY = targetY <= 0.0 || sumY + CbPdTol >= targetY;
                bool okZ = targetZ <= 0.0 || sumZ + CbPdTol >= targetZ;
                if (okX && okY && okZ) return count;
            }
            // When no count meets every target, all nEigen modes are kept.
            return nEigen;
        }

        /// <summary>
        /// Given the converged eigen subspace for ModalNo, extend the mode basis with up to one
        /// 'static-correction' residual vector per requested direction (StaticCorrX/Y/Z) whose
        /// mass participation is still incomplete, then one per selected load pattern. Each
        /// residual is taken from SolveStiffness(MvectorX/Y/Z) or the pattern load, then
        /// M-orthogonalized (modified Gram-Schmidt) against the converged eigenbasis + all
        /// previously stored residuals.
        /// Returns the number of residual modes appended; the caller updates ModalNo modal
        /// counter and Modals.ModesNumberAll. modeBudget is the original ModesN[ModalNo] cap;
        /// appended count never exceeds remaining slot capacity.
        /// </summary>
        private int AppendEtabsStaticCorrectionModes(int ModalNo, int nEigen, int modeBudget)
        {
            // With no free slot left, or no room within the DOF count, nothing is appended.
            if (nEigen >= modeBudget || nEigen >= NEq) return 0;

            MassParticipationSums(ModalNo, nEigen, out double sumX, out double sumY, out double sumZ);

            // SC residuals only when the requested direction is still not fully captured by
            // the eigenbasis.
            bool wantX = StaticCorrX != null && StaticCorrX[ModalNo] == 1 && Mtotalx != 0.0 && sumX < 0.999999;
            bool wantY = StaticCorrY != null && StaticCorrY[ModalNo] == 1 && Mtotaly != 0.0 && sumY < 0.999999;
            bool wantZ = StaticCorrZ != null && StaticCorrZ[ModalNo] == 1 && Mtotalz != 0.0 && sumZ < 0.999999;
            bool wantPatterns = StaticCorrLoadPatterns != null && ModalNo < StaticCorrLoadPatterns.Length
                && StaticCorrLoadPatterns[ModalNo] != null && StaticCorrLoadPatterns[ModalNo].Count > 0;
            if (!wantX && !wantY && !wantZ && !wantPatterns)
            {
                DiagLog("StaticCorrection: skipped (mass participation already ≥100% for requested dirs, no pattern SC). sumXYZ=(" + sumX.ToString("0.###") + "," + sumY.ToString("0.###") + "," + sumZ.ToString("0.###") + ")");
                return 0;
            }

            double[] uX = null;
            double[] uY = null;
            double[] uZ = null;
            if (wantX)
                SolveStiffness(MvectorX, out uX);
            if (wantY)
                SolveStiffness(MvectorY, out uY);
            if (wantZ)
                SolveStiffness(MvectorZ, out uZ);

            int slot = nEigen;
            int appended = 0;

            // The order is X, Y, Z, then patterns. slot advances only when a residual is stored,
            // so a vanished residual leaves no gap.
            if (wantX && slot < modeBudget)
            {
                if (TryStoreStaticCorrectionMode(ModalNo, slot, uX)) { slot++; appended++; }
            }
            if (wantY && slot < modeBudget)
            {
                if (TryStoreStaticCorrectionMode(ModalNo, slot, uY)) { slot++; appended++; }
            }
            if (wantZ && slot < modeBudget)
            {
                if (TryStoreStaticCorrectionMode(ModalNo, slot, uZ)) { slot++; appended++; }
            }

            // Load Patterns phase: each selected pattern's static displacement is stored as an
            // extra residual mode while slots remain.
            if (StaticCorrLoadPatterns != null && ModalNo < StaticCorrLoadPatterns.Length
                && StaticCorrLoadPatterns[ModalNo] != null)
            {
                foreach (int patIdx in StaticCorrLoadPatterns[ModalNo])
                {
                    if (slot >= modeBudget) break;
                    // A pattern with no load falls back to a mass-weighted right-hand side here,
                    // while a non-positive index is skipped.
                    if (!TryBuildPatternStartRhs(patIdx, out var patternRhs, allowMassSeed: true)) continue;
                    SolveStiffness(patternRhs, out var uPatternStatic);
                    if (TryStoreStaticCorrectionMode(ModalNo, slot, uPatternStatic))
                    {
                        DiagLog("StaticCorrection: Load Pattern #" + patIdx.ToString() + " residual stored at slot " + slot.ToString());
                        slot++; appended++;
                    }
                }
            }
            return appended;
        }

        /// <summary>Cumulative X/Y/Z mass participation ratios for modes 0..nModes-1.</summary>
        private void MassParticipationSums(int ModalNo, int nModes, out double sumX, out double sumY, out double sumZ)
        {
            // The participation factor of mode m in a direction is φᵀ M r, with r the influence
            // vector for that direction. Its square divided by the direction's total mass adds to
            // the ratio, and directions with zero total mass stay at zero.
            sumX = sumY = sumZ = 0.0;
            if (nModes <= 0 || NEq <= 0) return;

            // UnitAcceleration runs before UinitIx, UinitIy and UinitIz are read.
            UnitAcceleration();
            for (int m = 0; m < nModes; m++)
            {
                double qix = 0, qiy = 0, qiz = 0;
                for (int j = 0; j < NEq; j++)
                {
                    double jm = ModeVectorMatrixALL[ModalNo, m, j] * Mvector[j];
                    qix += jm * UinitIx[j];
                    qiy += jm * UinitIy[j];
                    qiz += jm * UinitIz[j];
                }
                if (Mtotalx != 0.0) sumX += qix * qix / Mtotalx;
                if (Mtotaly != 0.0) sumY += qiy * qiy / Mtotaly;
                if (Mtotalz != 0.0) sumZ += qiz * qiz / Mtotalz;
            }
        }

        /// <summary>
        /// Orthogonalizes a static displacement against the stored slots, normalizes it on the
        /// eigen-mode scale and writes it with a frequency into slot. It returns false for a
        /// missing input or for a residual with no mass-weighted length.
        /// </summary>
        private bool TryStoreStaticCorrectionMode(int ModalNo, int slot, double[] uStatic)
        {
            if (uStatic == null || uStatic.Length < NEq || slot < 0) return false;
            var r = new double[NEq];
            // The input is copied so the caller's displacement is left unchanged.
            Array.Copy(uStatic, r, NEq);

            // M-orthogonalize against the stored modes in slots [0..slot-1] via modified
            // Gram-Schmidt: r <- r - (TcProbeRatio * Phi_k^T M r) * Phi_k.
            for (int j = 0; j < slot; j++)
            {
                double gamma = 0.0;
                for (int i = 0; i < NEq; i++) gamma += ModeVectorMatrixALL[ModalNo, j, i] * Mvector[i] * r[i];
                // Stored modes satisfy φᵀ M φ = 1/TcProbeRatio, so the projection coefficient φᵀ M
                // r / φᵀ M φ equals TcProbeRatio · φᵀ M r. Each mode is subtracted from the
                // already updated r, which is the modified Gram-Schmidt order.
                gamma *= TcProbeRatio;
                for (int i = 0; i < NEq; i++) r[i] -= gamma * ModeVectorMatrixALL[ModalNo, j, i];
            }

            double stored = 0.0;
            for (int i = 0; i < NEq; i++) stored += r[i] * r[i] * Mvector[i];
            if (!(stored > 1e-30))
            {
                DiagLog("StaticCorrection: residual vanished after orthogonalization (slot " + slot.ToString() + ").");
                return false;
            }

            // Apply the same TcProbeRatio normalization used at the eigen extraction step.
            double invSqrtS = Math.Sqrt(TcProbeRatio) / TcProbeRatio / Math.Sqrt(stored);
            for (int i = 0; i < NEq; i++)
            {
                r[i] *= invSqrtS;
                ModeVectorMatrixALL[ModalNo, slot, i] = r[i];
            }

            double rq = ModalStiffness(r);
            double mass = 0.0;
            for (int i = 0; i < NEq; i++) mass += r[i] * r[i] * Mvector[i];
            // ω² is the Rayleigh quotient of the stored residual; a non-positive stiffness term
            // gives zero.
            double omegaSeed = (mass > 1e-30 && rq > 0.0) ? rq / mass : 0.0;
            double omega = Math.Sqrt(omegaSeed);
            double ritzTopOmega = 628.3185307179587; // 100 Hz floor
            // Record at least the floor as the residual mode's circular frequency.
            Modals.Womega[ModalNo, slot] = Math.Max(omega, ritzTopOmega);
            Modals.FHertz[ModalNo, slot] = omega > 1e-30 ? omega / (2.0 * Math.PI) : 0.0;
            Modals.Tsec[ModalNo, slot] = 0.0;
            // The flag is set only when the flag array exists and covers both indices.
            if (IsStaticCorrectionMode != null && ModalNo >= 0 && ModalNo < IsStaticCorrectionMode.GetLength(0)
                && slot >= 0 && slot < IsStaticCorrectionMode.GetLength(1))
                IsStaticCorrectionMode[ModalNo, slot] = true;
            return true;
        }

        /// <summary>
        /// True only for a slot flagged by TryStoreStaticCorrectionMode; an out-of-range index or a
        /// missing flag array gives false.
        /// </summary>
        private bool ModeIsStaticCorrection(int ModalNo, int mode)
        {
            return IsStaticCorrectionMode != null
                && ModalNo >= 0 && ModalNo < IsStaticCorrectionMode.GetLength(0)
                && mode >= 0 && mode < IsStaticCorrectionMode.GetLength(1)
                && IsStaticCorrectionMode[ModalNo, mode];
        }

        // ------------------------------------------------------------------
        // Initial subspace seed for EigenVectorsSparseSubspace.
        // ------------------------------------------------------------------
        private void SeedSubspaceRhs(double[,] Q, int p)
        {
            // The first columns are the mass-direction load vectors (X / Y / Z / XX / YY / ZZ)
            // for every direction with nonzero total mass.
            int col = 0;
            // Each direction with nonzero total mass claims the next column in a fixed order,
            // stopping once p columns are filled.
            if (col < p && Mtotalx != 0.0) { for (int i = 0; i < NEq; i++) Q[i, col] = MvectorX[i]; col++; }
            if (col < p && Mtotaly != 0.0) { for (int i = 0; i < NEq; i++) Q[i, col] = MvectorY[i]; col++; }
            if (col < p && Mtotalz != 0.0) { for (int i = 0; i < NEq; i++) Q[i, col] = MvectorZ[i]; col++; }
            if (col < p && Mtotalxx != 0.0) { for (int i = 0; i < NEq; i++) Q[i, col] = MvectorXX[i]; col++; }
            if (col < p && Mtotalyy != 0.0) { for (int i = 0; i < NEq; i++) Q[i, col] = MvectorYY[i]; col++; }
            if (col < p && Mtotalzz != 0.0) { for (int i = 0; i < NEq; i++) Q[i, col] = MvectorZZ[i]; col++; }
            // Smooth mass-weighted seeds for the remaining columns.
            for (; col < p; col++)
            {
                for (int i = 0; i < NEq; i++)
                {
                    // The remaining columns get sine patterns whose phase depends on both row and
                    // column. They are scaled by the DOF mass, so massless DOFs stay zero.
                    double s = Math.Sin(0.5 + 0.173 * (i + 1) * (col + 3));
                    Q[i, col] = Mvector[i] * s;
                }
            }
            for (int c = 0; c < p; c++)
            {
                double s = 0.0;
                for (int i = 0; i < NEq; i++) s += Q[i, c] * Q[i, c];
                // A column of near-zero length, such as a direction load that is zero on every
                // free DOF, is replaced by an alternating mass-weighted pattern so that no start
                // vector is empty.
                if (s < 1e-30)
                {
                    for (int i = 0; i < NEq; i++)
                        Q[i, c] = Mvector[i] * (((i + c) % 2 == 0) ? 1.0 : -0.5);
                }
            }
        }

        /// <summary>
        /// Store normalized mode shapes ModeVectorMatrixALL[ModalNo, j, :] and their
        /// frequencies and periods from the first ModeNo columns of the Ritz block XZ.
        /// </summary>
        private void StoreSparseEigenResults(int ModalNo, int ModeNo, double[,] XZ, double[] omega)
        {
            // Each column is scaled to φᵀ M φ = 1/TcProbeRatio, the scale the Gram-Schmidt step in
            // TryStoreStaticCorrectionMode relies on; a massless column is stored as zeros.
            for (int j = 0; j < ModeNo; j++)
            {
                double mstar = 0.0;
                for (int i = 0; i < NEq; i++) mstar += XZ[i, j] * XZ[i, j] * Mvector[i];
                double Loadvectornew = (mstar > 1e-30) ? Math.Sqrt(TcProbeRatio) / TcProbeRatio / Math.Sqrt(mstar) : 0.0;

                for (int i = 0; i < NEq; i++)
                    ModeVectorMatrixALL[ModalNo, j, i] = XZ[i, j] * Loadvectornew;

                double ww = omega[j];
                // A non-positive or NaN Ritz frequency is recomputed from the stored shape as
                // sqrt(φᵀKφ / φᵀMφ).
                if (!(ww > 0.0))
                {
                    var Phi = new double[NEq];
                    for (int i = 0; i < NEq; i++) Phi[i] = ModeVectorMatrixALL[ModalNo, j, i];
                    double rq = ModalStiffness(Phi);
                    double mphi = 0.0;
                    for (int i = 0; i < NEq; i++) mphi += Phi[i] * Phi[i] * Mvector[i];
                    ww = (mphi > 1e-30 && rq > 0.0) ? Math.Sqrt(rq / mphi) : 0.0;
                }
                Modals.Womega[ModalNo, j] = ww;
                Modals.FHertz[ModalNo, j] = ww / (2.0 * Math.PI);
                // A zero frequency gets period 0 instead of an infinite value.
                if (Modals.FHertz[ModalNo, j] > 1e-30)
                    Modals.Tsec[ModalNo, j] = 1.0 / Modals.FHertz[ModalNo, j];
                else
                    Modals.Tsec[ModalNo, j] = 0.0;
            }
        }

        /// <summary>
        /// Number of Ritz start columns for a static load case: one per mass-direction load
        /// (with nonzero total mass) and one per load that resolves to a Dead/Live pattern.
        ///
        /// Pass requireMass=false to count the mass-direction loads without checking the
        /// total masses.
        /// </summary>
        private int CountRitzStartColumns(StructuralLoadCase lc, bool requireMass = true)
        {
            // Load entries are 1-based. Type 1 entries name a mass direction, with LoadName 1 to 6
            // standing for X, Y, Z, XX, YY and ZZ, and type 2 entries give a Dead/Live pattern
            // ordinal.
            if (lc == null) return 0;
            int n = 0;
            for (int i2 = 1; i2 <= lc.LoadsAppliedN; i2++)
            {
                if (lc.LoadType[i2] == 1)
                {
                    int ln = lc.LoadName[i2];
                    // Example: entries (type 1, X), (type 1, Z) and (type 2, ordinal 2) with zero
                    // Z mass count 2 when the second Dead/Live pattern exists, or 3 with
                    // requireMass false.
                    bool ok = (ln == 1 && (!requireMass || Mtotalx != 0.0)) ||
                              (ln == 2 && (!requireMass || Mtotaly != 0.0)) ||
                              (ln == 3 && (!requireMass || Mtotalz != 0.0)) ||
                              (ln == 4 && (!requireMass || Mtotalxx != 0.0)) ||
                              (ln == 5 && (!requireMass || Mtotalyy != 0.0)) ||
                              (ln == 6 && (!requireMass || Mtotalzz != 0.0));
                    if (ok) n++;
                }
                else if (lc.LoadType[i2] == 2)
                {
                    if (ResolveDeadLivePatternIndex(lc.LoadName[i2]) > 0) n++;
                }
            }
            return n;
        }

        /// <summary>
        /// Convert a 1-based ordinal among the Dead/Live load patterns into the pattern index
        /// used by EnsureLoadPattern; 0 if out of range.
        /// </summary>
        internal static int ResolveDeadLivePatternIndex(int loadNameOrdinal)
        {
            // Scans patterns 1 to Loads.Number in order, counting only those of type Dead or Live.
            // Example: types Dead, Wind and Live map ordinal 1 to 1 and ordinal 2 to 3, while
            // ordinal 3 returns 0.
            if (loadNameOrdinal <= 0) return 0;
            int k = 0;
            for (int i = 1; i <= Loads.Number; i++)
            {
                string t = Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Type;
                if (t == "Dead" || t == "Live")
                {
                    k++;
                    if (k == loadNameOrdinal) return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Build a static-load start RHS for a load pattern from its self-weight and its
        /// joint forces. Used for the load-pattern static residual in the static correction phase.
        /// When allowMassSeed is false and a pattern produces no RHS, false is returned;
        /// otherwise a mass-weighted start vector is substituted.
        /// </summary>
        private bool TryBuildPatternStartRhs(int patternIndex, out double[] rhs, bool allowMassSeed = true)
        {
            // rhs is always allocated, even when false is returned.
            rhs = new double[NEq];
            if (patternIndex <= 0 || NEq <= 0 || Mvector == null) return false;

            var sPat = Core.Model.LoadsStoreAccess.EnsureLoadPattern(patternIndex);
            double sw = sPat.SelfWeight;
            // Self-weight contributes its factor times the Z mass-direction load, and the
            // pattern's joint forces are then added on top.
            if (Math.Abs(sw) > 1e-15 && MvectorZ != null)
            {
                for (int j = 0; j < NEq; j++) rhs[j] = sw * MvectorZ[j];
            }
            AppendPatternJointForcesToRhs(patternIndex, rhs);

            double len2 = 0.0;
            for (int j = 0; j < NEq; j++) len2 += rhs[j] * rhs[j];
            // Any nonzero load returns true without using the fallback.
            if (len2 > 1e-30) return true;
            if (!allowMassSeed)
            {
                DiagLog("Ritz: Load Pattern '" + sPat.Name + "' has no SelfWeight/joint load — start skipped.");
                return false;
            }

            DiagLog("Ritz/SC: Load Pattern '" + sPat.Name + "' has no SelfWeight/joint load — mass-weighted start.");
            // The fallback weights each DOF's mass by a factor between 0.5 and 0.6 that depends on
            // the pattern and DOF index. Massless DOFs stay zero, so false is returned only when
            // every DOF is massless.
            for (int j = 0; j < NEq; j++) rhs[j] = Mvector[j] * (0.5 + 0.01 * ((patternIndex * 17 + j) % 11));
            len2 = 0.0;
            for (int j = 0; j < NEq; j++) len2 += rhs[j] * rhs[j];
            return len2 > 1e-30;
        }
    }
}
