/*
 * Builds load-dependent Ritz vectors for one modal case and turns them into mode shapes, circular
 * frequencies, frequencies and periods. It also holds the correlation and combination helpers used
 * for response-spectrum results. Start vectors come from direction mass vectors or from pattern
 * joint loads. Pattern loads are scattered into equation order through IDModifiedMatrix. Each
 * start is solved against stiffness repeatedly, and every result is mass-orthonormalized into one
 * block. That block is reduced by a Rayleigh–Ritz generalized eigenproblem solved with alglib, and
 * the results go into Modals and ModeVectorMatrixALL before frequency-band and target-mass
 * filtering. The _rs fields form per-load-case combination state: BeginRsCombination resets it,
 * and it is prepared once, lazily, by the first qualifying NoteRsDirection call, so Begin must
 * precede Note for each case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    partial class AnalysisModel
    {
        // Pattern joint yüklerini (kuvvet ve momentler) equation vektörüne ekler.
        private void AppendPatternJointForcesToRhs(int patternIndex, double[] rhs)
        {
            // Returns without touching rhs when the vector, the equation count or the
            // equation-number map is missing.
            if (rhs == null || NEq <= 0 || IDModifiedMatrix == null) return;
            // Joints are fetched 1-based from the bridge (j0 + 1) but addressed 0-based as columns
            // of IDModifiedMatrix.
            int jCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
            if (jCount <= 0) return;
            for (int j0 = 0; j0 < jCount; j0++)
            {
                MIBEZO.Classes.StructuralJoint joint;
                // A missing joint, or one with no loads for this pattern, is skipped so the
                // remaining joints still contribute.
                if (!MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetJoint(j0 + 1, out joint) || joint == null) continue;
                if (joint.LoadsByPattern == null) continue;
                MIBEZO.Classes.StructuralJointLoadValues v;
                if (!joint.LoadsByPattern.TryGetValue(patternIndex, out v) || v == null) continue;
                // Every component is multiplied by TcProbeRatio before assembly; the same factor
                // reappears in the mode-vector scaling of RitzVectorsSparse.
                double gFx = v.ForceX * TcProbeRatio;
                double gFy = v.ForceY * TcProbeRatio;
                double gFz = v.ForceZ * TcProbeRatio;
                double gMx = v.MomentXX * TcProbeRatio;
                double gMy = v.MomentYY * TcProbeRatio;
                double gMz = v.MomentZZ * TcProbeRatio;
                // The DOF argument 0..5 selects the IDModifiedMatrix row: three forces followed by
                // three moments.
                AddJointForceToRhs(rhs, 0, j0, gFx);
                AddJointForceToRhs(rhs, 1, j0, gFy);
                AddJointForceToRhs(rhs, 2, j0, gFz);
                AddJointForceToRhs(rhs, 3, j0, gMx);
                AddJointForceToRhs(rhs, 4, j0, gMy);
                AddJointForceToRhs(rhs, 5, j0, gMz);
            }
        }

        // Tek bir global kuvveti equation vektörüne yerleştirir.
        private void AddJointForceToRhs(double[] rhs, int dof, int joint0, double value)
        {
            // Values with magnitude at or below 1e-30 are ignored, so zero load components add
            // nothing.
            if (Math.Abs(value) <= 1e-30 || IDModifiedMatrix == null) return;
            // Out-of-range DOF or joint indices are dropped quietly instead of throwing.
            if (dof < 0 || dof > 5 || joint0 < 0) return;
            if (joint0 >= IDModifiedMatrix.GetLength(1)) return;
            // IDModifiedMatrix holds 1-based equation numbers, and zero or negative means the DOF
            // has no equation, so the load is discarded; e.g. eqN1 = 7 writes to rhs[6].
            int eqN1 = IDModifiedMatrix[dof, joint0];
            if (eqN1 <= 0) return;
            int idx = eqN1 - 1;
            if (idx < 0 || idx >= rhs.Length) return;
            // Adds with += so several loads landing on the same equation accumulate.
            rhs[idx] += value;
        }

        // Ritz vektörleri: başlangıç yüklerinden kütleye göre ortonormal bir blok üretilir,
        // ardından Rayleigh–Ritz projeksiyonu ile mod şekilleri ve periyotlar hesaplanır.
        private void RitzVectorsSparse(int ModalNo)
        {
            // The requested mode count is clamped to the equation count and to 200; e.g. 300
            // requested with n = 150 gives gens = 150.
            int n = NEq;
            if (!(n > 0 && Modals.ModesN != null && ModalNo >= 0 && ModalNo < Modals.ModesN.Length)) return;
            int gens = Modals.ModesN[ModalNo];
            if (gens <= 0) return;
            if (gens > n) gens = n;
            if (gens > 200) gens = 200;

            // starts and startMaxCycles are parallel lists, and entry i of one always describes
            // entry i of the other.
            List<double[]> starts = new List<double[]>();        // besleme (St) vektörleri
            List<int> startMaxCycles = new List<int>();          // her kaynak için kendi MaxCycles
            // Copies only the first n entries, so later work never alters the source mass vector;
            // null or short vectors are skipped, and negative cycle counts become 0, meaning "use
            // the even share".
            void AddStart(double[] massVector, string label, int maxCycles)
            {
                if (massVector == null || massVector.Length < n) return;
                double[] fvec = new double[n];
                Array.Copy(massVector, fvec, n);
                starts.Add(fvec);
                startMaxCycles.Add(maxCycles < 0 ? 0 : maxCycles);
            }
            // A direction whose flag equals 1 adds its mass vector; its cycle count is taken from
            // the matching RitzMaxCycles array, or 0 when that array is absent or too short.
            if (StartingLoadX != null && ModalNo < StartingLoadX.Length && StartingLoadX[ModalNo] == 1) AddStart(MvectorX, "UX", RitzMaxCyclesX != null && ModalNo < RitzMaxCyclesX.Length ? RitzMaxCyclesX[ModalNo] : 0);
            if (StartingLoadY != null && ModalNo < StartingLoadY.Length && StartingLoadY[ModalNo] == 1) AddStart(MvectorY, "UY", RitzMaxCyclesY != null && ModalNo < RitzMaxCyclesY.Length ? RitzMaxCyclesY[ModalNo] : 0);
            if (StartingLoadZ != null && ModalNo < StartingLoadZ.Length && StartingLoadZ[ModalNo] == 1) AddStart(MvectorZ, "UZ", RitzMaxCyclesZ != null && ModalNo < RitzMaxCyclesZ.Length ? RitzMaxCyclesZ[ModalNo] : 0);
            if (StartingLoadRX != null && ModalNo < StartingLoadRX.Length && StartingLoadRX[ModalNo] == 1) AddStart(MvectorXX, "RX", RitzMaxCyclesRX != null && ModalNo < RitzMaxCyclesRX.Length ? RitzMaxCyclesRX[ModalNo] : 0);
            if (StartingLoadRY != null && ModalNo < StartingLoadRY.Length && StartingLoadRY[ModalNo] == 1) AddStart(MvectorYY, "RY", RitzMaxCyclesRY != null && ModalNo < RitzMaxCyclesRY.Length ? RitzMaxCyclesRY[ModalNo] : 0);
            if (StartingLoadRZ != null && ModalNo < StartingLoadRZ.Length && StartingLoadRZ[ModalNo] == 1) AddStart(MvectorZZ, "RZ", RitzMaxCyclesRZ != null && ModalNo < RitzMaxCyclesRZ.Length ? RitzMaxCyclesRZ[ModalNo] : 0);

            // Pattern starts follow the directional ones, each paired with the cycle count at the
            // same list position, or 0.
            if (RitzPatternStarts != null && ModalNo < RitzPatternStarts.Length && RitzPatternStarts[ModalNo] != null)
            {
                List<int> patterns = RitzPatternStarts[ModalNo];
                List<int> patternCycles = (RitzPatternMaxCycles != null && ModalNo < RitzPatternMaxCycles.Length) ? RitzPatternMaxCycles[ModalNo] : null;
                for (int p = 0; p < patterns.Count; p++)
                {
                    int pat = patterns[p];
                    int mc = (patternCycles != null && p < patternCycles.Count) ? patternCycles[p] : 0;
                    double[] fvec;
                    // A pattern whose right-hand side cannot be built adds no entry to either
                    // list, keeping them aligned.
                    if (TryBuildPatternStartRhs(pat, out fvec, false)) { starts.Add(fvec); startMaxCycles.Add(mc < 0 ? 0 : mc); }
                }
            }

            int colF = starts.Count;
            // When no start was requested, the translational mass vectors of every direction with
            // nonzero total mass are used instead.
            if (colF == 0)
            {
                if (Mtotalx != 0) AddStart(MvectorX, "UX-default", 0);
                if (Mtotaly != 0) AddStart(MvectorY, "UY-default", 0);
                if (Mtotalz != 0) AddStart(MvectorZ, "UZ-default", 0);
                colF = starts.Count;
            }
            // Still no start: ModesN for this case is set to 0 so later stages see no modes.
            if (colF == 0) { DiagLog("Ritz: no starting loads — aborted."); Modals.ModesN[ModalNo] = 0; return; }

            // The default cycle count is the integer share of the target per start, at least 1;
            // e.g. gens = 12 and colF = 5 gives 2.
            int perColMaxCycles = gens / colF;
            if (perColMaxCycles < 1) perColMaxCycles = 1;

            int[] colCycles = new int[colF];
            int maxGenerations = 1;
            for (int i = 0; i < colF; i++)
            {
                // A positive explicit count overrides the default; maxGenerations tracks the
                // largest so the outer loop runs long enough for every start.
                int cyc = startMaxCycles[i] > 0 ? startMaxCycles[i] : perColMaxCycles;
                if (cyc < 1) cyc = 1;
                colCycles[i] = cyc;
                if (cyc > maxGenerations) maxGenerations = cyc;
            }

            int targetBlock = gens;
            if (targetBlock > n) targetBlock = n;
            int totalRequested = 0;
            for (int i = 0; i < colF; i++) totalRequested += colCycles[i];
            // When the counts together exceed the block size, they are scaled proportionally with
            // floor (each kept ≥ 1) and then trimmed from the largest; e.g. target 10 with {8,6,2}
            // gives scale 0.625 and {5,3,1}, total 9.
            if (totalRequested > targetBlock)
            {
                double scale = (double)targetBlock / totalRequested;
                int total = 0;
                for (int i = 0; i < colF; i++)
                {
                    int c = Math.Max(1, (int)Math.Floor(colCycles[i] * scale));
                    colCycles[i] = c;
                    total += c;
                }
                while (total > targetBlock)
                {
                    // Because maxC starts at 1, only counts above 1 are decremented; if every
                    // count is already 1 the loop stops even when the total still exceeds the
                    // target.
                    int argmax = -1, maxC = 1;
                    for (int i = 0; i < colF; i++) if (colCycles[i] > maxC) { maxC = colCycles[i]; argmax = i; }
                    if (argmax < 0) break;
                    colCycles[argmax]--; total--;
                }
                // maxGenerations is recomputed because scaling may have lowered the largest count.
                maxGenerations = 1;
                for (int i = 0; i < colF; i++) if (colCycles[i] > maxGenerations) maxGenerations = colCycles[i];
            }

            // SN collects accepted vectors in acceptance order; SNew[s] is the latest accepted
            // vector of start s and seeds its next generation.
            List<double[]> SN = new List<double[]>();                // ortonormal Snew vektörleri (n)
            double[][] SNew = new double[colF][];                     // her kaynağın son Snew'i

            // A start is retired permanently once its solve fails or its new vector turns out
            // dependent.
            bool[] colAlive = new bool[colF];
            for (int i = 0; i < colF; i++) colAlive[i] = true;

            // Generations are interleaved: every start's generation g comes before any generation
            // g + 1, and both loops stop as soon as targetBlock vectors exist.
            for (int g = 0; g < maxGenerations && SN.Count < targetBlock; g++)
            {
                for (int s = 0; s < colF && SN.Count < targetBlock; s++)
                {
                    if (!colAlive[s] || g >= colCycles[s]) continue;
                    double[] fsnb = new double[n];
                    // Generation 0 solves against the start load itself; later generations solve
                    // against the lumped mass (Mvector, applied entrywise) times the previous
                    // vector of the same start.
                    if (g == 0) Array.Copy(starts[s], fsnb, n);
                    else { for (int k = 0; k < n; k++) fsnb[k] = Mvector[k] * SNew[s][k]; }

                    double[] Snew;
                    // SolveStiffness returns the displacement for the given load; a null or short
                    // result retires this start only.
                    SolveStiffness(fsnb, out Snew);
                    if (Snew == null || Snew.Length < n) {
                        DiagLog("Ritz: SolveStiffness failed on col " + s + " gen " + g);
                        colAlive[s] = false; continue;
                    }

                    // Works on a copy so the solver's output array is not modified by the
                    // orthogonalization.
                    double[] snew = new double[n];
                    Array.Copy(Snew, snew, n);

                    // den is the squared mass norm before orthogonalization; a non-positive value
                    // means no mass participation, and the start is retired.
                    double den = MassInner(snew, snew);
                    if (den <= 0) { colAlive[s] = false; continue; }

                    // Gram–Schmidt against all accepted vectors runs twice to curb rounding loss;
                    // since each SN vector has unit mass norm, alpha is the projection coefficient
                    // without division.
                    for (int pass = 0; pass < 2; pass++)
                        for (int j = 0; j < SN.Count; j++) {
                            double[] u_j = SN[j];
                            double alpha = MassInner(u_j, snew);
                            for (int k = 0; k < n; k++) snew[k] -= alpha * u_j[k];
                        }

                    // If at most a CbTight fraction of the original mass norm survives, the vector
                    // is treated as dependent on the block and its start is retired.
                    double den2 = MassInner(snew, snew);
                    if (den2 <= CbTight * den) {
                        DiagLog("Ritz: drop dependent col " + s + " gen " + g + " massRatio=" + (den2/den).ToString("0.###E0"));
                        colAlive[s] = false; continue;
                    }

                    // Normalizing to unit mass norm keeps later projections division-free.
                    double sq = 1.0 / Math.Sqrt(den2);
                    for (int t = 0; t < n; t++) snew[t] *= sq;

                    SN.Add(snew);
                    SNew[s] = snew;
                }
            }

            int colU = 0;

            // Without any independent vector, ModesN is set to 0 and the case produces no modes.
            if (SN.Count == 0) { DiagLog("Ritz: no independent vectors — aborted."); Modals.ModesN[ModalNo] = 0; return; }
            int colFAll = SN.Count;
            colU = colFAll;
            // Diagnostic only: the stiffness product of the first vector through the factored
            // stiffness is compared with an element-level value and logged as a ratio, with no
            // effect on results.
            double kcheckFact = StiffnessInner(SN[0], SN[0]);
            double kcheckElem = ModalStiffness(SN[0]);
            DiagLog("Ritz Kcheck: factored=" + kcheckFact.ToString("0.####E0") + " element=" + kcheckElem.ToString("0.####E0") + " ratio=" + (Math.Abs(kcheckElem) > 0 ? (kcheckFact / kcheckElem).ToString("0.######") : "n/a"));

            // Ortonormal SN uzayında stiffness/kütle projeksiyonu (Rayleigh–Ritz).
            double[,] Uvec = new double[n, colU];
            // Uvec stores the block column by column (n × colU) for the stiffness projection and
            // for back-transforming eigenvectors.
            for (int c = 0; c < colU; c++)
                for (int i = 0; i < n; i++) Uvec[i, c] = SN[c][i];
            // Pr is the stiffness matrix projected onto the block, colU × colU.
            double[,] Pr = ProjectStiffness(Uvec, n, colU);
            // Qmat is the projected mass matrix; only its upper triangle is computed and mirrored,
            // and it is near identity because SN is mass-orthonormal.
            double[,] Qmat = new double[colU, colU];
            for (int a = 0; a < colU; a++)
            for (int t = a; t < colU; t++)
            {
                double val = MassInner(SN[a], SN[t]);
                Qmat[a, t] = val; Qmat[t, a] = val;
            }
            // Diagonal entries are floored at MechPivotTol so the mass matrix given to the solver
            // keeps a positive diagonal.
            for (int i = 0; i < colU; i++) if (Qmat[i, i] <= MechPivotTol) Qmat[i, i] = MechPivotTol;

            double Qmax = 0.0;
            for (int i = 0; i < colU; i++) if (Qmat[i, i] > Qmax) Qmax = Qmat[i, i];
            if (Qmax <= 0) Qmax = 1.0;
            // Off-diagonal terms below CbTight times the largest diagonal are zeroed, removing
            // orthonormalization noise.
            for (int i = 0; i < colU; i++)
                for (int j = i+1; j < colU; j++)
                    if (Math.Abs(Qmat[i,j]) < CbTight * Qmax) { Qmat[i,j] = 0.0; Qmat[j,i] = 0.0; }

            double[] evOut; double[,] evMat;
            bool okEig;
            // Solves Pr·x = λ·Qmat·x with upper triangles and eigenvectors requested; an exception
            // counts as failure.
            try { okEig = alglib.smatrixgevd(Pr, colU, true, Qmat, true, 1, 1, out evOut, out evMat); }
            catch { okEig = false; evOut = null; evMat = null; }
            if (!okEig || evOut == null || evMat == null || evOut.Length < colU)
            {
                // Retries with identity mass, which turns the problem into a standard eigenproblem
                // and is consistent with the mass-orthonormal block.
                for (int i = 0; i < colU; i++) for (int j = 0; j < colU; j++) Qmat[i,j] = (i == j) ? 1.0 : 0.0;
                try { okEig = alglib.smatrixgevd(Pr, colU, true, Qmat, true, 1, 1, out evOut, out evMat); }
                catch { okEig = false; evOut = null; evMat = null; }
            }
            // If the retry also fails, ModesN is set to 0.
            if (!okEig || evOut == null || evMat == null || evOut.Length < colU) { DiagLog("Ritz: final smatrixgevd failed."); Modals.ModesN[ModalNo] = 0; return; }

            // Indices are sorted by ascending eigenvalue, so mode k is the k-th lowest λ and, for
            // positive values, the k-th longest period.
            int[] mOrder = new int[colU];
            for (int i = 0; i < colU; i++) mOrder[i] = i;
            Array.Sort<int>(mOrder, (a, b) => evOut[a].CompareTo(evOut[b]));

            for (int k = 0; k < colU; k++)
            {
                int src = mOrder[k];
                double[] Snew = new double[n];
                for (int i = 0; i < n; i++)
                {
                    double sum = 0.0;
                    // Back-transform: each full mode shape is Uvec times eigenvector column src.
                    for (int t2 = 0; t2 < colU; t2++) sum += Uvec[i, t2] * evMat[t2, src];
                    Snew[i] = sum;
                }
                // pmv and pmk are the generalized mass and stiffness of the recovered shape.
                double pmv = MassInner(Snew, Snew);  double pmk = StiffnessInner(Snew, Snew);
                // Normalizes to unit mass norm, then multiplies by
                // sqrt(TcProbeRatio)/TcProbeRatio; e.g. pmv = 4 with a ratio of 1 gives scale 0.5.
                // Near-massless shapes get scale 0.
                double scale = (pmv > 1e-30) ? (Math.Sqrt(TcProbeRatio)/TcProbeRatio / Math.Sqrt(pmv)) : 0.0;
                for (int j = 0; j < n; j++) ModeVectorMatrixALL[ModalNo, k, j] = Snew[j] * scale;
                // ω is the Rayleigh quotient root; e.g. pmk = 400 and pmv = 1 give ω = 20 rad/s, f
                // ≈ 3.183 Hz and T ≈ 0.314 s. Non-positive stiffness gives ω = 0 and T = 0.
                double w = (pmv > 1e-30 && pmk > 0) ? Math.Sqrt(pmk / pmv) : 0.0;
                Modals.Womega[ModalNo, k] = w; Modals.FHertz[ModalNo, k] = w / (2.0*Math.PI); Modals.Tsec[ModalNo, k] = (Modals.FHertz[ModalNo, k] > 1e-30) ? 1.0 / Modals.FHertz[ModalNo, k] : 0.0;
            }

            int modeNoOut = colU;

            // Shift and cutoff are per modal case and default to 0 when their arrays are missing
            // or too short.
            double ritzShiftHz = (ModalFreqShiftHz != null && ModalNo < ModalFreqShiftHz.Length) ? ModalFreqShiftHz[ModalNo] : 0.0;
            double ritzCutoffHz = (ModalCutoffFreqHz != null && ModalNo < ModalCutoffFreqHz.Length) ? ModalCutoffFreqHz[ModalNo] : 0.0;
            // The band filter runs only for a positive cutoff and returns how many modes remain.
            if (ritzCutoffHz > 0) { int before = modeNoOut; modeNoOut = this.FilterEigenByFrequencyBand(ModalNo, modeNoOut, ritzShiftHz, ritzCutoffHz); if (modeNoOut < before) DiagLog("Ritz CutoffFreq: kept " + modeNoOut + "/" + before); }

            // Target-mass truncation keeps at least ritzModMin modes, never fewer than 1
            // requested.
            int ritzModMin = 1;
            if (ModalModMin != null && ModalNo < ModalModMin.Length) ritzModMin = Math.Max(1, ModalModMin[ModalNo]);
            int ritzPre = modeNoOut;
            modeNoOut = this.TruncateEigenToTargetMass(ModalNo, modeNoOut, ritzModMin);
            if (modeNoOut < ritzPre) DiagLog("Ritz TargetMass: truncated " + ritzPre + " → " + modeNoOut);
            if (modeNoOut < 1) modeNoOut = 0;
            // The global mode count changes by the difference from this case's previous ModesN,
            // keeping the running total consistent when a case is recomputed.
            int oldRitzModes = Modals.ModesN[ModalNo];
            Modals.ModesN[ModalNo] = modeNoOut;
            Modals.ModesNumberAll += (modeNoOut - oldRitzModes);
            // At most the first six periods are logged.
            string tsecInfo = ""; int tsecN = Math.Min(modeNoOut, 6);
            for (int ti = 0; ti < tsecN; ti++) tsecInfo += (ti==0?"":" ") + Modals.Tsec[ModalNo, ti].ToString("0.####");
            DiagLog("RitzSparse: colF=" + colF + " generations=" + maxGenerations + " packed=" + colU + " ModesN=" + modeNoOut + " Kr=" + _modalKrN + " T=" + tsecInfo);
        }

        // Blok vektörlerin kütle matrisini kurar, özdeğer çözümüyle [VV] = [λ]^-0.5 köşegenini hazırlar.
        private bool RitzOrthonormalizeBlock(double[,] UB, int colF, double[,] V, double[,] VV, out double[] q, out double[,] Nmat)
        {
            // Both outputs are set to null first, so every early return leaves them defined.
            q = null; Nmat = null;
            bool success;
            // V <- B^T M B
            for (int a = 0; a < colF; a++)
                for (int b = 0; b < colF; b++)
                {
                    double val = 0.0;
                    // V is the block mass Gram matrix BᵀMB, with the lumped mass applied
                    // entrywise.
                    for (int i = 0; i < NEq; i++) val += UB[i, a] * Mvector[i] * UB[i, b];
                    V[a, b] = val;
                }
            // Each off-diagonal pair is averaged so V is exactly symmetric before the symmetric
            // eigen-solve.
            for (int i = 0; i < colF; i++)
                for (int j = i + 1; j < colF; j++)
                { double s = 0.5 * (V[i, j] + V[j, i]); V[i, j] = s; V[j, i] = s; }
            // Requests all colF eigenpairs (indices 0..colF-1) with eigenvectors from the upper
            // triangle; q holds eigenvalues and Nmat holds eigenvectors as columns.
            try { success = alglib.smatrixevdi(V, colF, 1, true, 0, colF - 1, out q, out Nmat); }
            catch { success = false; }
            if (!success || q == null || Nmat == null || q.Length < colF) return false;

            // [VV] = [λ]^-0.5
            for (int i = 0; i < colF; i++) for (int j = 0; j < colF; j++) VV[i, j] = 0.0;
            for (int a = 0; a < colF; a++)
            {
                // Any eigenvalue at or below 1e-18 means the block is nearly dependent, and the
                // whole block is rejected with VV partly filled.
                if (q[a] <= 1e-18) { DiagLog("Ritz: singular mass block eigenvalue q=" + q[a].ToString("G6") + " — rejecting column."); return false; }
                // Inverse root scaling makes B·Nmat·VV mass-orthonormal; e.g. q = 4 gives 0.5.
                VV[a, a] = 1.0 / Math.Sqrt(q[a]);
            }
            return true;
        }

        // B [Nmat][VV] çarpımını ModeVector'un gen katmanına yazar.
        private void RitzApplyBasis(double[,] UB, int colF, double[,] Nmat, double[,] VV, double[,,] ModeVector, int gen)
        {
            // The product is formed in two steps; UN = B·Nmat is an NEq × colF intermediate.
            double[,] UN = new double[NEq, colF];
            for (int i = 0; i < NEq; i++)
            {
                for (int j = 0; j < colF; j++)
                {
                    double sum = 0.0;
                    for (int t = 0; t < colF; t++) sum += UB[i, t] * Nmat[t, j];
                    UN[i, j] = sum;
                }
            }
            for (int i = 0; i < NEq; i++)
            {
                for (int j = 0; j < colF; j++)
                {
                    double sum = 0.0;
                    for (int t = 0; t < colF; t++) sum += UN[i, t] * VV[t, j];
                    // Only layer gen of ModeVector is written, and the other layers keep their
                    // values.
                    ModeVector[gen, i, j] = sum;
                }
            }
        }

        // Verilen spektrumlardan ilk pozitif sönüm oranını döndürür; bulunamazsa %5.
        private static double ResolveRsDamping(int rx, int ry, int rz, int rxx, int ryy, int rzz) {
            // The argument order sets priority, and the first id with a damping ratio above 1e-8
            // wins; e.g. rx = 0 and ry = 2 with ratio 0.03 give 0.03. Ids below 1 or past the
            // table are skipped.
            int[] ids = { rx, ry, rz, rxx, ryy, rzz };
            for (int k = 0; k < ids.Length; k++) {
                int id = ids[k];
                if (id < 1 || id >= Spectrum.DampingRatio.Length) continue;
                double xi = Spectrum.DampingRatio[id];
                if (xi > 1e-8) return xi;
            }
            return 0.05;
        }

        // CQC: sqrt(Σ_i Σ_j rho_ij R_i R_j).
        private static double CqcCombine(double[,] rho, int ModeNo, Func<int, double> Ri)
        {
            // Ri is evaluated ModeNo² + ModeNo times. E.g. R = (3, 4) gives 5 when the
            // off-diagonal rho is 0 and 7 when it is 1. A non-positive sum returns 0 instead of
            // the root of a negative value.
            double sum = 0.0;
            for (int i = 0; i < ModeNo; i++)
            {
                double ri = Ri(i);
                for (int j = 0; j < ModeNo; j++) sum += rho[i, j] * ri * Ri(j);
            }
            return sum > 0.0 ? Math.Sqrt(sum) : 0.0;
        }

        // CQC ile modal birleştirme: düğüm, çubuk ve kat büyüklükleri.
        private void ModalCombinationCqc(int ModalNo, int ModeNo, int SelectedDOF, double damping)
        {
            if (ModeNo <= 0) return;
            // rho is built once and reused for every joint, frame and story quantity of this
            // direction.
            double[,] rho = BuildCqcRho(ModalNo, ModeNo, damping);

            int jCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
            int fCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
            int numStories = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers();

            // Per joint, the two JDD components and all six JD and JR DOFs are combined into slot
            // SelectedDOF.
            for (int j = 0; j < jCount; j++)
            {
                JDDdir[j, SelectedDOF, 0] = CqcCombine(rho, ModeNo, m => JDD[j, m, 0]);
                JDDdir[j, SelectedDOF, 1] = CqcCombine(rho, ModeNo, m => JDD[j, m, 1]);
                for (int gDOF = 0; gDOF < 6; gDOF++)
                {
                    int jj = gDOF;
                    JDdir[j, SelectedDOF, gDOF] = CqcCombine(rho, ModeNo, m => JD[j, m, jj]);
                    JRdir[j, SelectedDOF, gDOF] = CqcCombine(rho, ModeNo, m => JR[j, m, jj]);
                }
            }

            for (int f = 0; f < fCount; f++)
            {
                int secNum = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(f + 1);
                // The station loop includes secNum, so each frame has secNum + 1 stations
                // (0..secNum).
                for (int sec = 0; sec <= secNum; sec++)
                {
                    int s = sec;
                    FD1dir[f, SelectedDOF, sec] = CqcCombine(rho, ModeNo, m => FD1[f, m, s]);
                    FD2dir[f, SelectedDOF, sec] = CqcCombine(rho, ModeNo, m => FD2[f, m, s]);
                    FD3dir[f, SelectedDOF, sec] = CqcCombine(rho, ModeNo, m => FD3[f, m, s]);
                    FD4dir[f, SelectedDOF, sec] = CqcCombine(rho, ModeNo, m => FD4[f, m, s]);
                    FD5dir[f, SelectedDOF, sec] = CqcCombine(rho, ModeNo, m => FD5[f, m, s]);
                    FD6dir[f, SelectedDOF, sec] = CqcCombine(rho, ModeNo, m => FD6[f, m, s]);
                    FD7dir[f, SelectedDOF, sec] = CqcCombine(rho, ModeNo, m => FD7[f, m, s]);
                    FD8dir[f, SelectedDOF, sec] = CqcCombine(rho, ModeNo, m => FD8[f, m, s]);
                    FD9dir[f, SelectedDOF, sec] = CqcCombine(rho, ModeNo, m => FD9[f, m, s]);
                    FD7Ldir[f, SelectedDOF, sec] = CqcCombine(rho, ModeNo, m => FD7L[f, m, s]);
                    FD8Ldir[f, SelectedDOF, sec] = CqcCombine(rho, ModeNo, m => FD8L[f, m, s]);
                    FD9Ldir[f, SelectedDOF, sec] = CqcCombine(rho, ModeNo, m => FD9L[f, m, s]);
                }
            }

            // Stories are indexed 1..numStories, with top (T) and bottom (B) story forces combined
            // separately.
            for (int s = 1; s <= numStories; s++)
            {
                int ss = s;
                PTdir[s, SelectedDOF] = CqcCombine(rho, ModeNo, m => PStoryForcesT[m, ss]);
                VxTdir[s, SelectedDOF] = CqcCombine(rho, ModeNo, m => VxStoryForcesT[m, ss]);
                VyTdir[s, SelectedDOF] = CqcCombine(rho, ModeNo, m => VyStoryForcesT[m, ss]);
                TTdir[s, SelectedDOF] = CqcCombine(rho, ModeNo, m => TStoryForcesT[m, ss]);
                MxTdir[s, SelectedDOF] = CqcCombine(rho, ModeNo, m => MxStoryForcesT[m, ss]);
                MyTdir[s, SelectedDOF] = CqcCombine(rho, ModeNo, m => MyStoryForcesT[m, ss]);
                PBdir[s, SelectedDOF] = CqcCombine(rho, ModeNo, m => PStoryForcesB[m, ss]);
                VxBdir[s, SelectedDOF] = CqcCombine(rho, ModeNo, m => VxStoryForcesB[m, ss]);
                VyBdir[s, SelectedDOF] = CqcCombine(rho, ModeNo, m => VyStoryForcesB[m, ss]);
                TBdir[s, SelectedDOF] = CqcCombine(rho, ModeNo, m => TStoryForcesB[m, ss]);
                MxBdir[s, SelectedDOF] = CqcCombine(rho, ModeNo, m => MxStoryForcesB[m, ss]);
                MyBdir[s, SelectedDOF] = CqcCombine(rho, ModeNo, m => MyStoryForcesB[m, ss]);
            }
        }

        // CQC korelasyon matrisi; sönüm girilmemişse %5 kullanılır.
        private double[,] BuildCqcRho(int ModalNo, int ModeNo, double damping)
        {
            double[,] rho = new double[ModeNo, ModeNo];
            // Damping at or below 1e-8 falls back to 0.05, and the same ratio is used for both
            // modes of every pair.
            double xi = (damping > 1e-8) ? damping : 0.05;
            for (int i = 0; i < ModeNo; i++)
            {
                // The diagonal is 1; only the upper triangle is computed, and each value is
                // mirrored.
                rho[i, i] = 1.0;
                double wi = Modals.Womega[ModalNo, i];
                for (int j = i + 1; j < ModeNo; j++)
                {
                    double val = CqcCorrelation(wi, Modals.Womega[ModalNo, j], xi, xi);
                    rho[i, j] = val;
                    rho[j, i] = val;
                }
            }
            return rho;
        }

        // İki mod arasındaki CQC korelasyon katsayısı; frekans oranı 50'yi aşarsa 0, eşit frekanslarda 1.
        private static double CqcCorrelation(double wi, double wj, double xi, double xj)
        {
            // A zero or negative frequency makes the pair uncorrelated.
            if (wi <= 1e-30 || wj <= 1e-30) return 0.0;
            double ratioMax = wi / wj;
            // Pairs whose frequency ratio exceeds 50 in either direction are treated as
            // uncorrelated.
            if (ratioMax > 50.0 || (wj / wi) > 50.0) return 0.0;
            if (xi < 1e-8) xi = 1e-8;
            if (xj < 1e-8) xj = 1e-8;
            double beta = wi / wj;
            // Frequencies within CbPdTol of each other (β ≈ 1) are fully correlated.
            if (Math.Abs(beta - 1.0) < CbPdTol) return 1.0;
            double bSq = beta * beta;
            double sqxx = Math.Sqrt(xi * xj);
            // E.g. ξ = 0.05 and β = 0.5: numerator ≈ 0.010607, denominator = 0.5625 + 0.00625 +
            // 0.005 = 0.57375, rho ≈ 0.0185.
            double numer = 8.0 * sqxx * (xi + beta * xj) * Math.Pow(beta, 1.5);
            double denom = (1.0 - bSq) * (1.0 - bSq)
                         + 4.0 * xi * xj * beta * (1.0 + bSq)
                         + 4.0 * (xi * xi + xj * xj) * bSq;
            if (denom <= 1e-30) return 0.0;
            double rho = numer / denom;
            // The result is clamped to [-1, 1].
            if (rho > 1.0) rho = 1.0;
            if (rho < -1.0) rho = -1.0;
            return rho;
        }

        // Spektrum eğrisinden T periyodu için doğrusal enterpolasyonla Sa; EffectiveScale ile ölçeklenir.
        private static double InterpolateSpectrumSa(int spectrumIndex, double T)
        {
            // Spectrum ids are 1-based, and an invalid id or an empty curve yields 0.
            if (spectrumIndex < 1 || spectrumIndex >= Spectrum.CoorNo.Length) return 0.0;
            int pts = Spectrum.CoorNo[spectrumIndex];
            if (pts < 1) return 0.0;
            double scale = Spectrum.EffectiveScale(spectrumIndex);

            // A one-point curve is constant for every period.
            if (pts == 1) return Spectrum.Coor2[spectrumIndex, 0] * scale;

            double T0 = Spectrum.Coor1[spectrumIndex, 0];
            double T1 = Spectrum.Coor1[spectrumIndex, pts - 1];
            // Periods outside the curve take the first or last ordinate (flat extrapolation).
            if (T <= T0) return Spectrum.Coor2[spectrumIndex, 0] * scale;
            if (T >= T1) return Spectrum.Coor2[spectrumIndex, pts - 1] * scale;

            // Expects ascending periods and uses the first point with period ≥ T; e.g. (0.5, 1.0),
            // (1.0, 0.5) and T = 0.8 give 0.7 times scale.
            for (int i = 1; i < pts; i++)
            {
                double ti = Spectrum.Coor1[spectrumIndex, i];
                if (ti < T) continue;
                double t0 = Spectrum.Coor1[spectrumIndex, i - 1];
                double s0 = Spectrum.Coor2[spectrumIndex, i - 1];
                double s1 = Spectrum.Coor2[spectrumIndex, i];
                double dt = ti - t0;
                // Two points at the same period return the right-hand ordinate.
                if (Math.Abs(dt) < 1e-30) return s1 * scale;
                return (s0 + (s1 - s0) * (T - t0) / dt) * scale;
            }
            return Spectrum.Coor2[spectrumIndex, pts - 1] * scale;
        }

        // Tüm modal durumlar içindeki en büyük mod sayısı (en az 1).
        private static int MaxModalModeCount()
        {
            // The result is never below 1, and only the first NumberAll cases that have an entry
            // are scanned.
            int maxMode = 1;
            if (Modals.ModesN == null || Modals.NumberAll < 1) return maxMode;
            for (int t = 0; t < Modals.NumberAll && t < Modals.ModesN.Length; t++)
            {
                int modes = Modals.ModesN[t];
                if (modes > maxMode) maxMode = modes;
            }
            return maxMode;
        }

        // Aktif yük durumunda rijit/esnek mod ayrımı (RsIncludeRigid, geçerli F1 < F2) açık mı.
        private bool RsRigidSplitActive()
        {
            // With no active case the split is off; otherwise it needs RsIncludeRigid set and 0 <
            // F1 < F2.
            if (_rsCase < 1) return false;
            MIBEZO.Classes.StructuralLoadCase loadCase = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(_rsCase);
            return loadCase.RsIncludeRigid != 0 && loadCase.RsRigidF2 > loadCase.RsRigidF1 && loadCase.RsRigidF1 > 0.0;
        }

        // Yük durumu için spektrum birleştirme durumunu sıfırlar; orantılı spektrumlarda yön anlık görüntüleri istenir.
        private void BeginRsCombination(int loadCase, int modeNo, int directionalCode) {
            // Clears all per-case state, so data from a previous case cannot leak into this one.
            this._rsCase = loadCase;
            this._rsModeNo = modeNo;
            this._rsDirectional = directionalCode;
            this._rsSnap = null;
            this._rsRho = null;
            this._rsAlpha = null;
            this._rsPerScale = null;
            this._rsRhoReady = false;
            this._rsNoCross = false;
            this._rsUseAbs = false;
            this._rsWantCross = false;
            // Cross-direction snapshots are considered only for directional code 0 and a valid
            // case number.
            if (directionalCode != 0 || loadCase < 1) return;
            double _rsPA;
            int _, _2;
            MIBEZO.Classes.StructuralLoadCase _rsLdc = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(loadCase);
            // Proportional spectra in the U1/U2 or R1/R2 pair enable a six-slot snapshot array
            // indexed by DOF; the ratio outputs are not used here.
            if (TryProportionalSpectra(_rsLdc, "U1", "U2", out _rsPA, out _, out _2)
                || TryProportionalSpectra(_rsLdc, "R1", "R2", out _rsPA, out _, out _2)) {
                this._rsWantCross = true;
                this._rsSnap = new RsDirSnap[6];
            }
        }

        // İlk çağrıda modal durumu hazırlar; U1/U2/R1/R2 yönleri için anlık görüntü alır.
        private void NoteRsDirection(int modalNo, int modeNo, int method, double damping, int selectedDof)
        {
            if (_rsCase < 1) return;
            // Methods 3, 4 and 5 always need prepared state; the other methods except 2 need it
            // only while the rigid split is active.
            bool splitEnabled = (method == 3 || method == 4 || method == 5) || (method != 2 && RsRigidSplitActive());
            // _rsRhoReady makes preparation happen once per case, using the modal case, mode count
            // and damping of the first qualifying call.
            if (!_rsRhoReady && (splitEnabled || _rsWantCross)) { _rsRhoReady = true; PrepareRsModalState(modalNo, modeNo, method, damping); }
            if (!_rsWantCross || _rsSnap == null) return;
            // Only DOFs 0, 1, 3 and 4 are captured, and a later call for the same DOF overwrites
            // its snapshot.
            if (selectedDof != 0 && selectedDof != 1 && selectedDof != 3 && selectedDof != 4) return;
            _rsSnap[selectedDof] = CaptureRsSnap();
        }

        // Yönteme göre korelasyon matrisini ve rijit ayrım katsayılarını hazırlar.
        private void PrepareRsModalState(int modalNo, int modeNo, int method, double damping) {
            this._rsModeNo = modeNo;
            // Methods 4 and 5 use absolute values; method 2 has no cross terms and builds no
            // matrices.
            this._rsUseAbs = (method == 4 || method == 5);
            this._rsNoCross = (method == 2);
            this._rsRho = null;
            this._rsAlpha = null;
            this._rsPerScale = null;
            if (modeNo <= 0 || this._rsNoCross) return;
            bool rigidSplit = RsRigidSplitActive();
            // alpha is all zeros without a rigid split. Method 3 passes alpha into its rho, and 4,
            // 5 and 0 build their own rho. Any other method leaves _rsRho null.
            double[] alpha = rigidSplit ? BuildRigidAlpha(modalNo, modeNo) : new double[modeNo];
            if (method == 3) this._rsRho = this.BuildGmcRho(modalNo, modeNo, damping, alpha);
            else if (method == 4) this._rsRho = this.BuildNrcRho(modalNo, modeNo);
            else if (method == 5) { double td = (this._rsCase >= 1) ? MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(this._rsCase).RsDurationTd : 0.0; this._rsRho = this.BuildDoubleSumRho(modalNo, modeNo, damping, td); }
            else if (method == 0) this._rsRho = this.BuildCqcRho(modalNo, modeNo, damping);
            // For a rigid split outside method 3, alpha is clamped in place to [0, 1], and each
            // mode gets scale √(1−α²); e.g. α = 0.6 gives 0.8.
            if (!rigidSplit || method == 3) return;
            this._rsAlpha = alpha;
            this._rsPerScale = new double[modeNo];
            for (int t = 0; t < modeNo; t++) {
                double a = alpha[t];
                if (a < 0.0) a = 0.0;
                if (a > 1.0) a = 1.0;
                this._rsAlpha[t] = a;
                this._rsPerScale[t] = Math.Sqrt(Math.Max(0.0, 1.0 - a * a));
            }
        }
    }
}
