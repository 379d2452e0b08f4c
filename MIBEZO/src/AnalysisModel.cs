/*
 * Solves cable load cases with a Newton–Raphson iteration, and turns prescribed support
 * displacements into right-hand-side loads. For a cable case,
 * calculateNodalGlobalDisplacementDirect hands off to CbNewtonCase. In each pass, that method
 * rebuilds geometric stiffness from the previous pass's displacements, finds the self-weight state
 * with CbInit, and ramps the joint loads in ten steps through CbIterate, stopping once element
 * axial forces settle between passes. Every linear solve goes through CbSolve, which writes cbKt,
 * cbUseKt and PNode and reads UDispAll, so these shared fields change as a side effect; CbEndRun
 * later restores the element stiffness saved in cbKe. The prescribed-displacement part first
 * classifies each joint DOF into masks, then adds stiffness-times-displacement terms from frames,
 * shells and springs to PNode, moving in-plane forces on diaphragm slaves to the diaphragm center.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DRADEREX.Analysis;
using MIBEZO.Core.Model;
using Clipper2Lib;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using NetTopologySuite.IO;
using Tao.OpenGl;
using Timer = System.Windows.Forms.Timer;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Solves the linearized system for rhs through shared fields: the cable tangent is
        /// installed in cbKt and enabled by cbUseKt before factorizing, and rhs is copied into
        /// PNode, which the core solve reads. PNode is left overwritten, which is why CbNewtonCase
        /// saves and restores it. Returns null if the factorization or the solve fails; the result
        /// is cloned so it does not alias UDispAll.
        /// </summary>
        private double[,] CbSolve(double[][,] kt, double[,] rhs)
        {
            cbKt = kt;
            cbUseKt = true;
            // Factorize K together with the cable tangent, then solve for the given right-hand side.
            SolvingequationsDirect1();
            if (!LastStiffnessFactorizationOk) return null;
            PNode = (double[,])rhs.Clone();
            calculateNodalGlobalDisplacementDirectCore();
            if (!LastStiffnessFactorizationOk || UDispAll == null) return null;
            return (double[,])UDispAll.Clone();
        }
        /// <summary>
        /// Returns the element-wise a*x + b*y in a new array; y must be at least as large as x in
        /// both dimensions. For example, a = 1 and b = -1 give x - y, and b = 0 gives a scaled copy
        /// of x.
        /// </summary>
        private static double[,] CbLin(double a, double[,] x, double b, double[,] y)
        {
            int nr = x.GetLength(0), nc = x.GetLength(1);
            var o = new double[nr, nc];
            for (int i = 0; i < nr; i++) for (int j = 0; j < nc; j++) o[i, j] = a * x[i, j] + b * y[i, j];
            return o;
        }
        /// <summary>
        /// Plain Euclidean norm over all entries, used for displacement sizes; residuals are
        /// measured with CbNorm instead.
        /// </summary>
        private static double CbAbsNorm(double[,] x)
        {
            double s = 0;
            foreach (double v in x) s += v * v;
            return Math.Sqrt(s);
        }
        // Newton-Raphson with line search.
        // Converged when ||h + R|| / max(||lam*F||, largest end tension, total cable
        // weight, 1) <= CbTight, or when both the displacement step and the scaled
        // residual have become small. After CbMaxIt iterations the residual test
        // is relaxed to 1e-4.
        private bool CbIterate(double[,] F, double lambda, ref double[,] u, ref double[,] h, DRADEREX.Analysis.CableCache[] caches, List<string> warn, ref int iters, out double rel)
        {
            // rel stays infinite when the first evaluation fails, so no finite residual is
            // reported for a run that never started.
            rel = double.PositiveInfinity;
            // With lambda = 0, as in the self-weight initialization, this term is zero and the
            // scale falls back to the tension, weight or 1 terms.
            double jointLoadNorm = CbNorm(F) * Math.Abs(lambda);
            double totalCableWeight = 0;
            // Total weight is the sum of W * L0; for example, two cables with W = 0.5 and L0 = 20
            // give 20.
            foreach (var ce in cbEls) totalCableWeight += ce.W * ce.L0;
            double[,] R;
            double[][,] kt; DRADEREX.Analysis.CableState[] st; double[] ti, tj;
            // The evaluation works on a copy of the cache array, and the caller's array is
            // overwritten only after success, so a failed first evaluation leaves it as it was.
            var iterCacheReusable = (DRADEREX.Analysis.CableCache[])caches.Clone();
            // Newton
            if (!CbEval(u, iterCacheReusable, out R, out kt, out st, out ti, out tj))
            {
                warn.Add("cable element evaluation failed");
                return false;
            }
            System.Array.Copy(iterCacheReusable, caches, caches.Length);
            // Each iteration tests the residual h + R against the scale, solves for a full Newton
            // step and then backtracks along it.
            for (int n = 0; n < CbMaxIt; n++)
            {
                double forceRef = 0;
                foreach (double t in ti) forceRef = Math.Max(forceRef, t);
                foreach (double t in tj) forceRef = Math.Max(forceRef, t);
                // For example, a joint-load norm of 50, a largest end tension of 120 and a weight
                // of 20 give scale = 120, so rel = ||h + R|| / 120.
                double scale = Math.Max(jointLoadNorm, Math.Max(forceRef, Math.Max(totalCableWeight, 1.0)));
                var g = CbLin(1.0, h, 1.0, R);
                double rn = CbNorm(g);
                rel = rn / scale;
                if (rel <= CbTight) return true;
                // iters counts Newton steps, not residual checks, and keeps adding up across every
                // call because it is passed by ref.
                iters++;
                // The right-hand side s = lambda*F + R is passed with kt and the current u through
                // CbKcU before the solve.
                var s = CbLin(lambda, F, 1.0, R);
                CbKcU(kt, u, s, 1.0);
                var du = CbSolve(kt, s);
                // A singular tangent ends the iteration; it still counts as success when this
                // iteration's residual is already within the relaxed 1e-4 limit.
                if (du == null) { warn.Add("tangent stiffness singular"); return rel <= 1e-4; }
                // v = du - u is the full step from the current field to the solved field du, and w
                // = -R is the full-step target for h.
                var v = CbLin(1, du, -1, u);
                var w = CbLin(-1, R, 0, R);
                CbKcU(kt, v, w, 1.0);
                double a = 1.0;
                double[,] un = null, hn = null, Rn = null; double[][,] ktn = null; DRADEREX.Analysis.CableState[] stn = null; double[] tin = null, tjn = null;
                DRADEREX.Analysis.CableCache[] trialCaches = null;
                double gnn = double.PositiveInfinity;
                bool slackFlipGuarded = false;
                // Backtracking allows at most 12 trials, halving a after each rejection, so the
                // smallest step reached is 1/2048 of the full step.
                for (int k = 0; k < 12; k++)
                {
                    // A trial moves u by a*v and blends h as (1-a)*h + a*w; a = 1 sets h to -R of
                    // the accepted state, and a = 0.5 takes it halfway.
                    un = CbLin(1, u, a, v);
                    hn = CbLin(1 - a, h, a, w);
                    // Every trial starts from a fresh copy of the accepted caches, so rejected
                    // trials leave nothing behind.
                    trialCaches = (DRADEREX.Analysis.CableCache[])caches.Clone();
                    if (!CbEval(un, trialCaches, out Rn, out ktn, out stn, out tin, out tjn))
                    {
                        a *= 0.5;  // evaluation failed: halve the step
                        continue;
                    }
                    bool slackFlip = false;
                    // A flip is any element that changes between slack and not slack compared with
                    // the accepted state.
                    for (int e = 0; e < st.Length; e++)
                        if ((st[e] == CableState.Slack) != (stn[e] == CableState.Slack)) slackFlip = true;
                    if (slackFlip && a > 0.5 && !slackFlipGuarded)
                    {   // a slack/taut change limits the step to one half (once per iteration)
                        slackFlipGuarded = true;
                        a = 0.5;
                        continue;
                    }
                    gnn = CbNorm(CbLin(1, hn, 1, Rn));
                    // The first trial that lowers the residual norm below rn is accepted, and the
                    // twelfth trial is taken regardless of its residual.
                    if (gnn < rn || k == 11)
                    {
                        break;
                    }
                    a *= 0.5;
                }
                // Rn is still null only when every trial evaluation failed.
                if (Rn == null)
                {
                    warn.Add("cable element evaluation failed in line search");
                    return false;
                }
                // This is the length of the displacement step actually taken, which the early-exit
                // test compares with the size of the new field.
                double relUStep = CbAbsNorm(v) * a;
                double scaleU = CbAbsNorm(un);
                // The accepted trial becomes the current state, and its caches replace the
                // caller's.
                u = un; h = hn; R = Rn; kt = ktn; st = stn; ti = tin; tj = tjn;
                System.Array.Copy(trialCaches, caches, caches.Length);
                // Early exit requires a step no larger than CbPdTol times max(||u||, CbPdTol)
                // together with a scaled residual of at most 1e-4.
                if (relUStep <= CbPdTol * Math.Max(scaleU, CbPdTol) && gnn / scale <= 1e-4)
                {
                    rel = gnn / scale;
                    return true;
                }
            }
            // scale2 uses the tensions of the last accepted state rather than those tested at the
            // start of the final iteration.
            double forceRef2 = 0;
            foreach (double t in ti) forceRef2 = Math.Max(forceRef2, t);
            foreach (double t in tj) forceRef2 = Math.Max(forceRef2, t);
            double scale2 = Math.Max(jointLoadNorm, Math.Max(forceRef2, Math.Max(totalCableWeight, 1.0)));
            rel = CbNorm(CbLin(1, h, 1, R)) / scale2;
            return rel <= 1e-4;
        }
        // Cable initial state under self-weight only. If the direct solve fails,
        // the cable weights are ramped up in ten steps and the full weight is solved again.
        private bool CbInit(List<string> warn, ref int iters)
        {
            int n = cbEls.Count;
            var u = new double[6, JointNumber]; var h = new double[6, JointNumber];
            var caches = new DRADEREX.Analysis.CableCache[n];
            var F = new double[6, JointNumber];
            double rel;
            // With F zero and lambda = 0, only cable self-weight drives the residual; u and h
            // start at zero and the caches start empty.
            bool ok = CbIterate(F, 0, ref u, ref h, caches, warn, ref iters, out rel);
            if (!ok)
            {
                // For the fallback ramp, the original weights are saved and the state is reset;
                // step k solves with W scaled by k/10, and u, h and caches carry forward as the
                // start of the next step.
                double[] W0 = new double[n];
                for (int e = 0; e < n; e++) W0[e] = cbEls[e].W;
                u = new double[6, JointNumber]; h = new double[6, JointNumber];
                caches = new DRADEREX.Analysis.CableCache[n];
                ok = true;
                for (int step = 1; step <= 10 && ok; step++)
                {
                    for (int e = 0; e < n; e++) cbEls[e].W = W0[e] * step / 10.0;
                    ok = CbIterate(F, 0, ref u, ref h, caches, warn, ref iters, out rel);
                }
                // Weights are restored even when a ramp step failed, so cbEls never keeps a
                // reduced W.
                for (int e = 0; e < n; e++) cbEls[e].W = W0[e];
                // The closing full-weight solve runs only if all ten ramp steps converged.
                if (ok) ok = CbIterate(F, 0, ref u, ref h, caches, warn, ref iters, out rel);
            }
            if (!ok) return false;
            // CbNewtonCase clones this stored state as the starting point of every load ramp.
            cbUInit = u; cbHInit = h; cbCInit = caches;
            var cachesForTangent = (DRADEREX.Analysis.CableCache[])caches.Clone();
            // The tangent is stored only if this evaluation succeeds; otherwise cbKtInit keeps its
            // previous value.
            if (CbEval(u, cachesForTangent, out _, out var ktInit, out _, out _, out _)) cbKtInit = ktInit;
            // The baseline is taken only while cbMech0 is negative, so later passes compare
            // against the first initial state recorded.
            if (cbMech0 < 0) cbMech0 = TcMechCount();   // mechanism baseline at the initial state
            cbInitDone = true;
            return true;
        }
        // Cable cases replace the direct displacement solve with the Newton cable solve.
        private void calculateNodalGlobalDisplacementDirect()
        {
            // Uses the plain direct solve when cables are off, the element list is null, or it is
            // empty.
            if (!(cbOn && cbEls != null) || cbEls.Count == 0)
            {
                calculateNodalGlobalDisplacementDirectCore();
            }
            else
            {
                CbNewtonCase();
            }
        }
        /// <summary>
        /// Restores element stiffness from the saved copy cbKe and, when u is given, adds P-Delta
        /// effects from the element forces at u before StiffnessMatrixE assembles. With u = null,
        /// as in the first pass, only the saved stiffness is restored; nothing happens if no copy
        /// was saved.
        /// </summary>
        private void CbAssembleKg(double[,] u)
        {
            if (cbKe == null) return;
            System.Array.Copy(cbKe, KLineElement_L0, cbKe.Length);
            if (u != null)
            {                  // geometric stiffness at the current (u, P)
                // The element force routines read displacements from UDispAll, so u is installed
                // there first and remains there afterwards.
                UDispAll = u;
                calculateelementNodalLocalforces();
                AnalysisResultsPDelta();
                pdRLArmP = null;
                PDeltaEffect();
            }
            StiffnessMatrixE();
        }
        private void CbNewtonCase()
        {
            CbApplyWeightScale(cbWScale);
            string plab = "CABLE " + (cbCaseIsCombo ? "combo " : "pattern ") + (cbCaseName ?? "?") + ": ";
            // The joint loads are saved because every CbSolve overwrites PNode; they are put back
            // near the end of the case.
            var PNodeReactions = (double[,])PNode.Clone();
            var res = new CableCaseResult { Name = cbCaseName ?? "", IsCombination = cbCaseIsCombo };
            var caseWarn = new List<string>();
            int iters = 0;
            int nel = cbEls.Count;
            double[,] u = null, h = null;
            DRADEREX.Analysis.CableCache[] caches = null;
            bool done = false;
            // The undisturbed element stiffness is saved once per run; CbEndRun copies it back and
            // clears it.
            if (cbKe == null && KLineElement_L0 != null) cbKe = (double[,,])KLineElement_L0.Clone();
            double[] prevE = null;      // axial forces of the previous pass
            double[,] u1 = null;
            // Each P-Delta pass rebuilds geometric stiffness from the previous pass's
            // displacements (none in the first pass), re-solves the self-weight state and the ten
            // load steps, then compares element axial forces with those of the previous pass.
            for (int pass = 0; pass < CbPdMax; pass++)
            {
                CbAssembleKg(u1);
                u = null; h = null; caches = null;
                done = CbInit(caseWarn, ref iters);      // self-weight init with current Kg
                if (!done) { caseWarn.Add("initial state (cable self-weight) not converged"); break; }
                u = (double[,])cbUInit.Clone(); h = (double[,])cbHInit.Clone();
                caches = (DRADEREX.Analysis.CableCache[])cbCInit.Clone();
                double rel = 0;
                // Each load step adds a tenth of the joint loads to h and solves at lam = step/10;
                // for example, step 3 solves at 0.3. The loop stops at the first step that fails.
                for (int step = 1; step <= 10 && done; step++)
                {
                    double lam = step / 10.0;
                    h = CbLin(1, h, 0.1, PNodeReactions);
                    done = CbIterate(PNodeReactions, lam, ref u, ref h, caches, caseWarn, ref iters, out rel);
                    if (!done) caseWarn.Add("load step " + step + "/" + 10 + " not converged (residual/scale " + rel.ToString("0.###E0", cbCi) + ")");
                }
                // Without a saved stiffness there is nothing to update for P-Delta, so only one
                // pass is made.
                if (!done || cbKe == null) break;
                UDispAll = u;
                calculateelementNodalLocalforces();
                AnalysisResultsPDelta();
                var eP = PDeltaAxialForces();
                double dmax = 0, pmax = 0;
                for (int e = 0; e < eP.Length; e++) { pmax = Math.Max(pmax, Math.Abs(eP[e])); if (prevE != null) dmax = Math.Max(dmax, Math.Abs(eP[e] - prevE[e])); }
                // A pass is converged when all axial forces are zero, or when the largest change
                // since the previous pass is within CbPdTol times the largest force; for example,
                // pmax = 200 and dmax = 0.01 give a ratio of 5e-5. On the first pass prevE is
                // null, so only the all-zero case can stop the loop.
                if (pmax == 0 || prevE != null && dmax <= CbPdTol * pmax)
                {
                    DiagLog("CABLE_PD " + (cbCaseName ?? "?") + " passes=" + (pass + 1) + " dP/P=" + (pmax > 0 ? dmax / pmax : 0.0).ToString("0.###E0", cbCi));
                    break;
                }
                if (pass == 29) caseWarn.Add("P-Delta (own axial forces) not converged in " + CbPdMax + " passes (max|dP|/max|P| = " + (dmax / pmax).ToString("0.###E0", cbCi) + ")");
                prevE = eP;
                // This pass's displacements feed CbAssembleKg at the start of the next pass.
                u1 = (double[,])u.Clone();
            }
            // final cable element results (recomputed from the last displacement field)
            res.Converged = done; res.Iterations = iters;
            // Arrays are indexed by cable ordinal, and index 0 stays unused. Tensions and sag
            // start as NaN, so a cable with no element, or whose sag computation throws, keeps
            // NaN; if several elements share an ordinal, the values of the last one remain.
            int ncab = cbNCable + 1;          // cable ordinals are 1..cbNCable
            res.TI = new double[ncab]; res.TJ = new double[ncab]; res.State = new DRADEREX.Analysis.CableState[ncab];
            res.Sag = new double[ncab]; res.L0 = new double[ncab]; res.EA = new double[ncab]; res.W = new double[ncab];
            res.XI = new double[ncab][]; res.XJ = new double[ncab][];
            for (int c = 0; c < ncab; c++) res.TJ[c] = res.TI[c] = res.Sag[c] = double.NaN;
            // u is null only when the self-weight state failed in the last pass that ran; zero
            // displacements and no stored cable forces are then reported.
            if (u != null)
            {
                double[,] RF; double[][,] kt; DRADEREX.Analysis.CableState[] st; double[] ti, tj;
                // The read-back works on a copy of the cache array, so the stored caches are not
                // advanced by it.
                var cloned = (DRADEREX.Analysis.CableCache[])caches.Clone();
                if (CbEval(u, cloned, out RF, out kt, out st, out ti, out tj))
                {
                    for (int e = 0; e < nel; e++)
                    {
                        var q = cbEls[e]; int c = q.Cable;
                        double[] xi = CbX(q.NI, u), xj = CbX(q.NJ, u);
                        res.TI[c] = ti[e]; res.TJ[c] = tj[e]; res.State[c] = st[e];
                        res.L0[c] = q.L0; res.EA[c] = q.EA; res.W[c] = q.W; res.XI[c] = xi; res.XJ[c] = xj;
                        try { res.Sag[c] = CatenaryCable.Sag(xi, xj, q.L0, q.EA, q.W); } catch { }
                        if (st[e] == CableState.Slack && q.W == 0) caseWarn.Add("cable " + c + " slack with w = 0: carried at 1e-6*EA/L0");
                    }
                    // cbLastG keeps the cable end-force vector for CbAddReactions, and the
                    // factorization with the final tangent stays in place after the case.
                    cbLastG = RF; cbKt = kt; cbUseKt = true;
                    SolvingequationsDirect1();                  // factorize with the cable tangent
                }
                UDispAll = u;
                // A count of pinned equations above the initial-state baseline is reported as a
                // mechanism under load.
                if (cbMech0 >= 0 && TcMechCount() > cbMech0) caseWarn.Add("mechanism: " + (TcMechCount() - cbMech0) + " more pinned equation(s) than at the initial state");
            }
            else { UDispAll = new double[6, JointNumber]; cbLastG = null; }
            PNode = PNodeReactions;        // restore the load vector
            foreach (var wmsg in caseWarn) { string wtag = plab + wmsg; res.Warnings.Add(wtag); CbWarn(wtag); }
            CableResults.Put(res);
            DiagLog("CABLE_CASE " + res.Name + " combo=" + res.IsCombination + " converged=" + res.Converged + " iterations=" + iters);
        }
        // Subtracts the cable end forces of the last cable case from the translational reaction components.
        private void CbAddReactions(double[,] PNodeReactions)
        {
            // The adjustment applies only to static, non-pushover runs with cables on and a stored
            // force vector. Only the three translational rows are changed, over the joints that
            // both arrays cover.
            if (!(Myglobals.ItIsModalResaults == 0 && ItIsPushOver == 0 && cbOn && cbLastG != null) || PNodeReactions == null) return;
            int nc = Math.Min(PNodeReactions.GetLength(1), cbLastG.GetLength(1));
            for (int k = 0; k < 3; k++)
                for (int i = 0; i < nc; i++)
                    PNodeReactions[k, i] -= cbLastG[k, i];
        }
        // Lumps half of each cable's self-weight mass at each end joint, in the
        // directions included by the mass source.
        private void AddCableMass()
        {
            if (JointMass == null) return;
            List<CableDef> cl;
            try { if (!MIBEZO.Core.Model.ElementTagStore.HasAny) return; cl = CableStore.All(); }
            catch { return; }
            if (cl.Count == 0) return;
            // Standard gravity is used when GravityF is zero or negligible.
            double g = GravityF > 1e-9 ? GravityF : 9.80665;
            bool lat = MassSource.IncludeLateral == 1, ver = MassSource.IncludeVertical == 1;
            if (!lat && !ver) return;
            foreach (var cd in cl)
            {
                if (!CableStore.Props(cd.Section, out var a, out var w) || cd.L0 <= 0) continue;
                // Valid joint numbers run from 1 to JointMass.GetLength(0) - 1; cables outside
                // that range add no mass.
                if (cd.JointI < 1 || cd.JointJ < 1 || cd.JointI >= JointMass.GetLength(0) || cd.JointJ >= JointMass.GetLength(0)) continue;
                // For example, w = 0.2, L0 = 30 and g = 9.80665 give 0.5 * 6 / 9.80665, about
                // 0.306, at each end.
                double m = 0.5 * w * cd.L0 / g;      // half of the cable weight to each end
                if (m == 0 || Double.IsNaN(m) || Double.IsInfinity(m)) continue;
                AddLinkEndMass(cd.JointI, m, lat, ver);
                AddLinkEndMass(cd.JointJ, m, lat, ver);
            }
        }
        // Restores the element stiffness after a cable case and keeps the initial-state
        // cable tangent for later passes.
        private void CbEndRun()
        {
            if (!cbOn) return;
            // Copying the original element stiffness back and reassembling removes the P-Delta
            // stiffness of the last cable pass.
            if (cbKe != null)
            {
                System.Array.Copy(cbKe, KLineElement_L0, cbKe.Length);
                cbKe = null;
                StiffnessMatrixE();
            }
            // Later solves use the tangent of the initial self-weight state, not that of the last
            // case; without one, cbUseKt is switched off.
            cbKt = cbKtInit;
            cbUseKt = cbKtInit != null;
            if (cbKtInit == null) CbWarn("CABLE: no initial-state tangent; modal / later passes use K without cables.");
            cbOn = false;
        }

        // Native handling of prescribed support displacements is on unless
        // AMS_LEGACY_SUPPORTDISP is set to 1/true/yes/on.
        private bool NativePrescribedDisplacementEnabled()
        {
            string v = Environment.GetEnvironmentVariable("AMS_LEGACY_SUPPORTDISP");
            if (string.IsNullOrEmpty(v)) return true;
            v = v.Trim();
            return !(v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase) || v.Equals("yes", StringComparison.OrdinalIgnoreCase) || v.Equals("on", StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Returns the fixity flag of DOF d (0..5) for a 0-based joint. A negative or out-of-range
        /// joint, a missing array, or d outside 0..5 gives 0.
        /// </summary>
        private int NodeFixDof(int joint0, int d)
        {
            if (joint0 < 0) return 0;
            switch (d)
            {
                case 0: return NodeFixX != null && joint0 < NodeFixX.Length ? NodeFixX[joint0] : 0;
                case 1: return NodeFixY != null && joint0 < NodeFixY.Length ? NodeFixY[joint0] : 0;
                case 2: return NodeFixZ != null && joint0 < NodeFixZ.Length ? NodeFixZ[joint0] : 0;
                case 3: return NodeFixRX != null && joint0 < NodeFixRX.Length ? NodeFixRX[joint0] : 0;
                case 4: return NodeFixRY != null && joint0 < NodeFixRY.Length ? NodeFixRY[joint0] : 0;
                case 5: return NodeFixRZ != null && joint0 < NodeFixRZ.Length ? NodeFixRZ[joint0] : 0;
            }
            return 0;
        }
        private bool IsRigidDiaphragmSlave(int joint0)
        {
            // A joint counts as a slave only when its diaphragm index is positive.
            return NodeDiaphindex != null && joint0 >= 0 && joint0 < NodeDiaphindex.Length && NodeDiaphindex[joint0] > 0;
        }
        // In-plane DOFs (UX, UY, RZ) of an unrestrained rigid-diaphragm slave follow the diaphragm.
        private bool IsKinematicDiaphragmDof(int joint0, int d)
        {
            if (!IsRigidDiaphragmSlave(joint0)) return false;
            if (d != 0 && d != 1 && d != 5) return false;
            // A DOF with a nonzero fix flag is not kinematic, even on a slave.
            return NodeFixDof(joint0, d) == 0;
        }
        // Mask per joint DOF: 1 = restrained with prescribed value, 2 = ground
        // displacement of a spring, 3 = prescribed at a fixed DOF or in local axes.
        private void BuildPrescribedDisplacements()
        {
            ReactSupportDispKd = null;
            ReactSupportDispPattern = -1;
            if (JointNumber <= 0 || JointOrder == null || IDMatrix == null) return;
            // NodeAssignedD is reallocated only when missing or too short; all three arrays are
            // then zeroed, so values from an earlier pattern never carry over.
            if (NodeAssignedD == null || NodeAssignedD.GetLength(0) < JointNumber) NodeAssignedD = new double[JointNumber, 6];
            NodePrescribedMask = new byte[JointNumber, 6];
            NodeGroundD = new double[JointNumber, 6];
            for (int i = 0; i < JointNumber; i++)
                for (int d = 0; d < 6; d++) { NodeAssignedD[i, d] = 0; NodePrescribedMask[i, d] = 0; NodeGroundD[i, d] = 0; }
            int pat = selectedLoadDPattern;
            // Only the selected pattern is read; an invalid pattern index or a missing translation
            // array leaves every mask at zero.
            if (JointTranslationX == null || pat < 0 || pat >= JointTranslationX.GetLength(1)) return;
            int ignored = 0;
            // j is the 1-based input joint, which JointOrder maps to the 0-based solver joint k.
            for (int j = 1; j <= JointNumber && j < JointOrder.Length; j++)
            {
                int k = JointOrder[j] - 1;
                if (k < 0 || k >= JointNumber) continue;
                double[] val = new double[6];
                val[0] = JointTranslationX[j, pat];
                val[1] = JointTranslationY[j, pat];
                val[2] = JointTranslationZ[j, pat];
                // Rotational values enter with reversed sign, and a missing rotation array gives
                // zero.
                val[3] = JointRotationX != null ? -JointRotationX[j, pat] : 0;
                val[4] = JointRotationY != null ? -JointRotationY[j, pat] : 0;
                val[5] = JointRotationZ != null ? -JointRotationZ[j, pat] : 0;
                int[] fix = new int[6];
                for (int d = 0; d < 6; d++) fix[d] = NodeFixDof(k, d);
                bool spring = NodeSpring != null && k < NodeSpring.Length && NodeSpring[k] != 0;
                bool localAxes = NodeLocalAxesMode != null && k < NodeLocalAxesMode.Length && NodeLocalAxesMode[k] != 0;
                bool slave = IsRigidDiaphragmSlave(k);
                // The first matching rule wins: a kinematic slave DOF is prescribed only if
                // explicitly fixed; otherwise a restrained DOF gets mask 1; a spring joint with a
                // free, nonzero DOF gets mask 2; a fixed or local-axes joint gets mask 3; anything
                // else that is nonzero is ignored.
                for (int d = 0; d < 6; d++)
                {
                    bool restrained = IDMatrix[d, k] == 1;
                    double w = val[d];
                    bool nonZero = Math.Abs(w) > 0;
                    bool kinematic = slave && (d == 0 || d == 1 || d == 5);
                    if (kinematic)
                    {
                        if (fix[d] == 1) { NodeAssignedD[k, d] = w; NodePrescribedMask[k, d] = 1; }
                        else if (nonZero)
                        {
                            // Only the first eight ignored values are logged one by one; the total
                            // count is logged at the end.
                            ignored++;
                            if (ignored <= 8) DiagLog(string.Format(CultureInfo.InvariantCulture, "PRESCRIBE_IGNORE joint={0} dof={1} val={2:G6} (kinematic RD slave)", j, d, w));
                        }
                    }
                    else if (restrained) { NodeAssignedD[k, d] = w; NodePrescribedMask[k, d] = 1; }
                    else if (spring && nonZero && fix[d] == 0) { NodeGroundD[k, d] = w; NodePrescribedMask[k, d] = 2; }
                    else if (nonZero && (fix[d] == 1 || localAxes)) { NodeAssignedD[k, d] = w; NodePrescribedMask[k, d] = 3; }
                    else if (nonZero)
                    {
                        ignored++;
                        if (ignored <= 8) DiagLog(string.Format(CultureInfo.InvariantCulture, "PRESCRIBE_IGNORE joint={0} dof={1} val={2:G6} (free DOF, no spring)", j, d, w));
                    }
                }
            }
            if (ignored > 8) DiagLog("PRESCRIBE_IGNORE count=" + ignored + " (free DOFs without spring / kinematic RD)");
        }
        private void PreparePrescribedDisplacementsForSolve()
        {
            // With the native path off, assigned displacements are converted into equivalent joint
            // loads instead of masks.
            if (NativePrescribedDisplacementEnabled()) BuildPrescribedDisplacements();
            else ConvertAssignedJointDisplacementToJointLoads();
        }
        private void ApplyPrescribedDisplacementToRhs()
        {
            // Must run after BuildPrescribedDisplacements so that NodeAssignedD and the masks
            // match the current pattern. The frame and shell parts subtract K times the prescribed
            // values, while the spring part adds the spring matrix times the ground values.
            if (!NativePrescribedDisplacementEnabled()) return;
            if (PNode == null || JointNumber <= 0) return;
            DiagLog("PRESCRIBE_NATIVE pattern=" + selectedLoadDPattern + " (Ff -= Kfp·up; RD slaves → CM via T^T)");
            ApplyFramePrescribedToRhs();
            ApplyShellPrescribedToRhs();
            ApplySpringGroundPrescribedToRhs();
        }
        // Subtracts a force from a free DOF; kinematic diaphragm DOFs pass it to the diaphragm center.
        private void ScatterPrescribedForceToReduced(int joint0, int d, double fe)
        {
            // Out-of-range joints or DOFs, and forces below 1e-30 in size, are dropped.
            if (PNode == null || joint0 < 0 || joint0 >= JointNumber || d < 0 || d > 5) return;
            if (Math.Abs(fe) < 1e-30) return;
            // A free DOF (IDMatrix 0) takes the force directly. A kinematic slave DOF passes it to
            // the diaphragm center, and a translation also adds a moment about Z from the plan
            // offset.
            if (IDMatrix != null && IDMatrix[d, joint0] == 0) PNode[d, joint0] -= fe;
            else if (IsKinematicDiaphragmDof(joint0, d))
            {
                int cm = DiaphragmCenterNode(joint0);
                if (cm < 0) return;
                // For example, dx = 2, dy = 3 and an X force fe = 10 subtract 10 from the center's
                // UX load and add 30 to its RZ load.
                double dx = NodeX[joint0] - NodeX[cm], dy = NodeY[joint0] - NodeY[cm];
                if (d == 0)
                {
                    if (IDMatrix[0, cm] == 0) PNode[0, cm] -= fe;
                    if (IDMatrix[5, cm] == 0) PNode[5, cm] += dy * fe;
                }
                else if (d == 1)
                {
                    if (IDMatrix[1, cm] == 0) PNode[1, cm] -= fe;
                    if (IDMatrix[5, cm] == 0) PNode[5, cm] -= dx * fe;
                }
                else if (d == 5)
                {
                    if (IDMatrix[5, cm] == 0) PNode[5, cm] -= fe;
                }
            }
        }
        private void ApplyFramePrescribedToRhs()
        {
            // For every frame element with a nonzero prescribed DOF, fe = Ke * ue over the 12 end
            // DOFs, and each component is then scattered to free or diaphragm DOFs.
            if (KLineElement_G == null || ElementInode == null || ElementJnode == null || NodeAssignedD == null || IDMatrix == null) return;
            int ne = Math.Min(ElementNumberALL, KLineElement_G.GetLength(0));
            double[] ue = new double[12], fe = new double[12];
            for (int e = 0; e < ne; e++)
            {
                int ni = ElementInode[e] - 1, nj = ElementJnode[e] - 1;
                if (ni < 0 || ni >= JointNumber || nj < 0 || nj >= JointNumber) continue;
                bool any = false;
                for (int d = 0; d < 6; d++)
                {
                    // Only restrained, non-kinematic DOFs contribute their prescribed value; every
                    // other DOF enters as zero.
                    ue[d] = !IsKinematicDiaphragmDof(ni, d) && IDMatrix[d, ni] == 1 ? NodeAssignedD[ni, d] : 0;
                    ue[d + 6] = !IsKinematicDiaphragmDof(nj, d) && IDMatrix[d, nj] == 1 ? NodeAssignedD[nj, d] : 0;
                    if (ue[d] != 0 || ue[d + 6] != 0) any = true;
                }
                if (!any) continue;
                // The packing conversion around the product is skipped when AMS_SKIP_SOLVER_PACK
                // is set to any non-empty value.
                bool pack = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AMS_SKIP_SOLVER_PACK"));
                if (pack) MIBEZO.Analysis.ShellFrameRotationPack.PhysForceToPacked12(ue, ElementInode[e], ElementJnode[e]);
                for (int r = 0; r < 12; r++)
                {
                    double s = 0;
                    for (int t = 0; t < 12; t++) s += KLineElement_G[e, r, t] * ue[t];
                    fe[r] = s;
                }
                if (pack) MIBEZO.Analysis.ShellFrameRotationPack.PackedForceToPhys12(fe, ElementInode[e], ElementJnode[e]);
                for (int d = 0; d < 6; d++)
                {
                    ScatterPrescribedForceToReduced(ni, d, fe[d]);
                    ScatterPrescribedForceToReduced(nj, d, fe[d + 6]);
                }
            }
        }
        private void ApplyShellPrescribedToRhs()
        {
            // Beam-only and frame-linear-only runs are skipped.
            if (itIsBeamAnalysis != 0 || FrameStaticLinearOnly) return;
            if (ShellMesh.Number <= 0 || shellkglobal == null || ElementJoint == null || JointOrder == null) return;
            if (NodeAssignedD == null || IDMatrix == null || PNode == null) return;
            double[] ue = new double[24], fe = new double[24];
            int[] nodes = new int[4];
            int ns = Math.Min(ShellMesh.Number, shellkglobal.GetLength(0));
            bool pack = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AMS_SKIP_SOLVER_PACK"));
            for (int s = 0; s < ns; s++)
            {
                // ElementJoint is 1-based in both indices; the loop stops at the first shell
                // beyond its rows, while a bad joint skips only that shell.
                if (s + 1 >= ElementJoint.GetLength(0)) return;
                bool ok = true, any = false;
                for (int m = 0; m < 4; m++)
                {
                    int jt = ElementJoint[s + 1, m + 1];
                    if (jt <= 0 || jt >= JointOrder.Length) { ok = false; break; }
                    nodes[m] = JointOrder[jt] - 1;
                    if (nodes[m] < 0 || nodes[m] >= JointNumber) { ok = false; break; }
                }
                if (!ok) continue;
                for (int m = 0; m < 4; m++)
                {
                    int jn = nodes[m];
                    for (int d = 0; d < 6; d++)
                    {
                        double w = !IsKinematicDiaphragmDof(jn, d) && IDMatrix[d, jn] == 1 ? NodeAssignedD[jn, d] : 0;
                        ue[6 * m + d] = w;
                        if (w != 0) any = true;
                    }
                }
                if (!any) continue;
                // Only the rotation entries (3..5) of each node are replaced by the converted
                // values, and translations are kept.
                if (pack)
                {
                    double[] nd = new double[6];
                    for (int m = 0; m < 4; m++)
                    {
                        for (int d = 0; d < 6; d++) nd[d] = ue[6 * m + d];
                        MIBEZO.Analysis.ShellFrameRotationPack.PackedNodalDispToPhys6(nd, nodes[m] + 1);
                        for (int d = 3; d < 6; d++) ue[6 * m + d] = nd[d];
                    }
                }
                for (int r = 0; r < 24; r++)
                {
                    double sum = 0;
                    for (int t = 0; t < 24; t++) sum += shellkglobal[s, r, t] * ue[t];
                    // Non-finite products are set to zero so they never reach PNode.
                    fe[r] = double.IsNaN(sum) || double.IsInfinity(sum) ? 0 : sum;
                }
                if (pack)
                {
                    double[] nf = new double[6];
                    for (int m = 0; m < 4; m++)
                    {
                        for (int d = 0; d < 6; d++) nf[d] = fe[6 * m + d];
                        MIBEZO.Analysis.ShellFrameRotationPack.PackedNodalDispToPhys6(nf, nodes[m] + 1);
                        for (int d = 3; d < 6; d++) fe[6 * m + d] = nf[d];
                    }
                }
                for (int m = 0; m < 4; m++)
                {
                    int jn = nodes[m];
                    for (int d = 0; d < 6; d++) ScatterPrescribedForceToReduced(jn, d, fe[6 * m + d]);
                }
            }
        }
        /// <summary>
        /// For each spring joint, the ground value (mask 2) or prescribed value (mask 3) is
        /// multiplied by the spring matrix TJointMatrixJ and added to the load of each unrestrained
        /// DOF of that joint.
        /// </summary>
        private void ApplySpringGroundPrescribedToRhs()
        {
            if (TJointMatrixJ == null || SpringJointNode == null || PNode == null) return;
            if (NodeGroundD == null && NodeAssignedD == null) return;
            int ns = Math.Min(SpringJoints, Math.Min(TJointMatrixJ.GetLength(0), SpringJointNode.Length));
            double[] ug = new double[6];
            for (int e = 0; e < ns; e++)
            {
                int jn = SpringJointNode[e];
                if (jn < 0 || jn >= JointNumber) continue;
                bool any = false;
                for (int d = 0; d < 6; d++)
                {
                    ug[d] = 0;
                    byte mask = NodePrescribedMask != null && jn < NodePrescribedMask.GetLength(0) ? NodePrescribedMask[jn, d] : (byte)0;
                    if (mask == 2 && NodeGroundD != null) ug[d] = NodeGroundD[jn, d];
                    else if (mask == 3 && NodeAssignedD != null) ug[d] = NodeAssignedD[jn, d];
                    if (ug[d] != 0) any = true;
                }
                if (!any) continue;
                for (int p = 0; p < 6; p++)
                {
                    // Rows of DOFs that are restrained in IDMatrix are skipped.
                    if (IDMatrix != null && IDMatrix[p, jn] == 1) continue;
                    double f = 0;
                    for (int s = 0; s < 6; s++) f += TJointMatrixJ[e, p, s] * ug[s];
                    PNode[p, jn] += f;
                }
            }
        }
        /// <summary>
        /// Spring ground unpacking follows the same switch as the native prescribed displacements.
        /// </summary>
        private bool UseNativeSpringGroundUnpack()
        {
            return NativePrescribedDisplacementEnabled();
        }
        /// <summary>
        /// Converts a joint's prescribed values from packed to physical components and writes the
        /// rotations into UDispAll, but only for rotation DOFs restrained in IDMatrix. Nothing
        /// happens when packing is skipped, the joint has no restrained rotation, or no congruence
        /// is available for it.
        /// </summary>
        private void PackPrescribedRotationsIntoUDispAll(int joint0)
        {
            if (UDispAll == null || NodeAssignedD == null || IDMatrix == null) return;
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AMS_SKIP_SOLVER_PACK"))) return;
            if (joint0 < 0 || joint0 >= JointNumber) return;
            bool anyRot = false;
            for (int d = 3; d < 6; d++) if (IDMatrix[d, joint0] == 1) { anyRot = true; break; }
            if (!anyRot) return;
            if (!MIBEZO.Analysis.ShellFrameRotationPack.TryGetPackCongruence(joint0 + 1, out double[,] congruence) || congruence == null) return;
            double[] nd = new double[6];
            for (int d = 0; d < 6; d++) nd[d] = NodeAssignedD[joint0, d];
            MIBEZO.Analysis.ShellFrameRotationPack.PackedNodalDispToPhys6(nd, joint0 + 1);
            for (int d = 3; d < 6; d++) if (IDMatrix[d, joint0] == 1) UDispAll[d, joint0] = nd[d];
        }
    }
}
