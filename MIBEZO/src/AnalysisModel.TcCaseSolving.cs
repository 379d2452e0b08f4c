/*
 * Solves frames that have tension/compression (T/C) members nonlinearly: once per load pattern,
 * once per Linear Add combination and once per envelope, and stores each outcome in
 * FrameTcResults. TcSolvePattern runs one pattern through TcActiveSet and keeps its unmodified
 * nodal load in tcPatternLoads. TcComboLoad later scales and sums those loads into combination
 * loads, which TcSolveLoad solves. TcSolveCombinations solves combinations first and envelopes
 * after them. TcSolveEnvelope reuses or solves each leaf case and takes per-member max/min of
 * axial force and elongation. Patterns must be captured before combinations are solved, because a
 * combination row resolves only through tcPatternLoads or another combination.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        // ------------------------------------------------------------------
        //  Test-and-Compare blocks.
        //  Per T/C pattern: drive FramepointLoad / FramedistributedLoad onto
        //  that pattern, solve it, store the result, then solve the combos.
        // ------------------------------------------------------------------

        // ================= Test-and-Compare (T/C) nonlinear solver =================

        /// <summary>Solve ONE pure T/C pattern and store its result.</summary>
        private void TcSolvePattern(int ii)
        {
            // Pattern slots are 0-based but the store is asked for ii+1. A null name falls back to
            // "#" plus that number, so ii=2 gives "#3". This name is the key that combinations use
            // to find the pattern.
            string patName = Core.Model.LoadsStoreAccess.EnsureLoadPattern(ii + 1).Name
                          ?? ("#" + (ii + 1).ToString());
            // Lets TcComboLoad turn a combination row naming this pattern back into a slot index
            // for coefficients and prescribed displacements.
            tcPatternIndex[patName] = ii;
            // the pattern's own factor applies to its self weight
            cbWScale = CbPatternSelfWeight(ii);
            // If TcActiveSet invokes the delegate more than once, only the first invocation
            // records the pattern load and the prescribed flag.
            bool captured = false;
            FrameTcCaseResult r = TcActiveSet(patName, false, delegate
            {
                // Order matters: prescribed state first, then joint, point and distributed loads,
                // then stiffness and equivalent nodal loads, so PNode holds the full pattern load
                // before it is copied.
                PreparePrescribedDisplacementsForSolve();
                JointLoad(); FramepointLoad(); FramedistributedLoad();
                StiffnessMatrixP();
                calcaluteglobalequivalentNodalLoadforgeneralsolution();
                // The copy is taken before ApplyPrescribedDisplacementToRhs alters PNode.
                // Combinations therefore scale the pure applied load and rebuild any prescribed
                // part separately.
                var pnodeCopy = (double[,])PNode.Clone();   // unmodified pattern load
                tcCurLoad = pnodeCopy;
                ApplyPrescribedDisplacementToRhs();
                if (!captured)
                {
                    captured = true;
                    tcPatternLoads[patName] = pnodeCopy;
                    // Any entry that differs between the copy and PNode after the RHS step means
                    // this pattern's prescribed displacements changed the load vector.
                    // Combinations must then rebuild those displacements, scaled by the row
                    // factor.
                    bool nonZero = false;
                    for (int d = 0; d < 6 && !nonZero; d++)
                        for (int j = 0; j < JointNumber; j++)
                            if (pnodeCopy[d, j] != PNode[d, j]) { nonZero = true; break; }
                    if (nonZero)                  // pattern has its own prescribed displacements
                        tcPrescribedPatterns.Add(patName);
                }
                // Displacements are solved from the modified PNode, then element end forces are
                // recovered from them.
                calculateNodalGlobalDisplacementDirect();
                calculateelementNodalLocalforces();
            });
            if (r.Solved)
            {
                // Clones are needed because the next pattern or combination solve overwrites
                // ELforce and UDispAll.
                r.TcEL = ELforce == null ? null : (double[,])ELforce.Clone();
                r.TcU  = UDispAll == null ? null : (double[,])UDispAll.Clone();
                // A single coefficient of 1.0 on its own slot marks a pure pattern.
                // TcSolveCombinations puts cases carrying TcPat at the top of the station table.
                r.TcPat = new Dictionary<int, double> { { ii, 1.0 } };
                // keep each pattern's converged NONLINEAR ELforce/UDispAll
                tcPatEL[ii] = r.TcEL;
                tcPatU[ii] = r.TcU;
                tcPatSlot[ii] = EslStaticResultSlot(ii);
                tcLastPat = ii;
            }
            // Stored whether or not the solve succeeded, so unsolved patterns still appear with
            // their warnings.
            FrameTcResults.PutPattern(r);
        }

        /// <returns>true = the T/C P-Delta source was run; false = T/C is off.</returns>
        private bool TcPDeltaConverge(int ii, double tol)
        {
            tcPDeltaResult = null;   // fresh per solved pattern (error paths return without one)
            // When tcOn is off after TcBeginRun, no P-Delta run happens and the stiffness factor
            // is cleared, so no stale factor is reused.
            TcBeginRun();
            if (!tcOn) { TcStiffFactor = null; return false; }

            FrameTcCaseResult result = null;
            var passesLog = new List<string>();

            // P-Delta source: the loop below (at most 10 fixed-point steps) repeats the pattern's
            // solve until the axial forces and the active set stop changing. Non-converge is
            // reported, never solved around.
            try
            {
                // Drops any earlier elastic snapshot and takes a fresh one, which
                // RestoreElasticLocalStiffness returns to before each fixed-point step.
                KLineElement_L0Elastic = null;
                EnsureElasticLocalStiffnessSnapshot();
                LastPDeltaIterations = 0; LastPDeltaResidual = 0; LastPDeltaConverged = false; LastPDeltaWarning = "";

                double[] prevAxial = null;
                string   prevActive = null;
                // Pass 1 is the plain source solve, and every later pass follows one PDeltaEffect
                // step. The break at pass > 10 allows at most 11 solves and 10 steps. Convergence
                // can first be tested at pass 2, when a previous pass exists.
                for (int pass = 1; pass <= 11; pass++)
                {
                    tcProbeBase = null;
                    // A probe cached in an earlier pass would hold forces from a different
                    // stiffness and load state.
                    tcProbeCache.Clear();           // state changes every pass -> no stale probes
                    TcInvalidateK();                // cached K must track the new state
                    // With no tracked T/C members, the stiffness is built and solved here before
                    // the source solve.
                    if (tcMembers.Count == 0)
                    {
                        StiffnessMatrixE();
                        SolvingequationsDirect1();
                    }

                    // the P-Delta source is its pattern's OWN simple solve
                    cbWScale = CbPatternSelfWeight(ii);
                    // Same solve sequence as TcSolvePattern, except that it sets
                    // selectedLoadDPattern, stores P-Delta results each pass and captures no
                    // pattern load.
                    result = TcActiveSet("P-DELTA SOURCE pass " + pass, false, delegate
                    {
                        selectedLoadDPattern = ii;
                        PreparePrescribedDisplacementsForSolve();
                        JointLoad(); FramepointLoad(); FramedistributedLoad();
                        StiffnessMatrixP();
                        calcaluteglobalequivalentNodalLoadforgeneralsolution();
                        tcCurLoad = (double[,])PNode.Clone();
                        ApplyPrescribedDisplacementToRhs();
                        calculateNodalGlobalDisplacementDirect();
                        calculateelementNodalLocalforces();
                        AnalysisResultsPDelta();              // P-Delta stores per pass
                    });
                    LastPDeltaIterations = pass;

                    // A failed factorization ends the loop. The message it sets also stops the
                    // non-convergence message below from being added.
                    if (!LastStiffnessFactorizationOk)
                    {
                        LastPDeltaWarning = "P-Delta: the stiffness Ke+Kg is not positive definite - the P-Delta axial load exceeds the elastic critical (buckling) load of the structure (P > Pcr). P-Delta results are not valid; reduce the P-Delta load or stiffen the structure.";
                        break;
                    }

                    // the source's own internal axial forces and active set are the fixed-point measure
                    var axC = PDeltaAxialForces();
                    // One character per tracked member in tcMembers order, e.g. three members with
                    // the first and last active give "101". Equal strings mean an unchanged active
                    // set.
                    var actC = new System.Text.StringBuilder();
                    foreach (int m in tcMembers) actC.Append(result.Active[m] ? '1' : '0');
                    string actStr = actC.ToString();
                    if (prevAxial != null)
                    {
                        // The residual is relative: the largest change in axial force divided by
                        // the largest axial magnitude. Example: axial {100, -50} against previous
                        // {98, -50} gives 2/100 = 0.02. All-zero axial forces give 0.
                        double maxD = 0, maxV = 0;
                        for (int e = 0; e < axC.Length; e++)
                        { maxD = Math.Max(maxD, Math.Abs(axC[e] - prevAxial[e])); maxV = Math.Max(maxV, Math.Abs(axC[e])); }
                        LastPDeltaResidual = maxV > 0 ? maxD / maxV : 0;
                        // Both the axial residual and the active set must settle in the same pass.
                        if (LastPDeltaResidual <= tol && actStr == prevActive)
                        { LastPDeltaConverged = true; break; }
                    }
                    // Each active-set change between passes is kept for the case warnings.
                    if (prevActive != null && actStr != prevActive)
                        passesLog.Add("P-Delta pass " + pass + ": active set changed (" + prevActive + " -> " + actStr + ").");

                    // On pass 11 no further step is taken, and the loop leaves with
                    // LastPDeltaConverged still false.
                    if (pass > 10) break;   // fixed-point loop failed -> reported

                    // fixed-point step: restore K(L_0) and rebuild the P-Delta load term
                    RestoreElasticLocalStiffness();
                    pdRLArmP = null;
                    PDeltaEffect();

                    // The current pass becomes the reference for the next comparison.
                    prevAxial = axC; prevActive = actStr;
                }

                // Only added when no buckling message was set and the loop did not converge.
                if (LastPDeltaWarning.Length == 0 && !LastPDeltaConverged)
                    LastPDeltaWarning = "P-Delta (T/C): axial forces / active set did not converge in " + 10
                        + " passes (max|dP|/max|P| = " + LastPDeltaResidual.ToString("0.###E0") + ", tolerance " + tol.ToString("0.###E0") + ").";

                // result is the active-set outcome of the last pass that ran. Its active set and
                // forces are reported under TcPDeltaCaseName.
                if (result != null)
                {
                    var warns = new List<string>(result.Warnings);
                    // The case counts as converged only when both the inner active-set iteration
                    // and the outer P-Delta loop converged.
                    var fr = new FrameTcCaseResult
                    {
                        Name = TcPDeltaCaseName, IsCombination = false, Solved = true,
                        Converged = result.Converged && LastPDeltaConverged,
                        Iterations = LastPDeltaIterations,
                        Active = result.Active, Axial = result.Axial, Elongation = result.Elongation
                    };
                    // Warnings are ordered: the active-set solve's own warnings, then the pass
                    // log, then the overall P-Delta message.
                    foreach (string w in warns) fr.Warnings.Add(w);
                    foreach (string w in passesLog) fr.Warnings.Add(w);
                    if (LastPDeltaWarning.Length > 0) fr.Warnings.Add(LastPDeltaWarning);
                    tcPDeltaResult = fr;
                }

                DiagLog("TC_PDELTA passes=" + LastPDeltaIterations + " residual=" + LastPDeltaResidual.ToString("0.###E0") + " converged=" + LastPDeltaConverged);
            }
            finally
            {
                // The finally block also runs when a solve throws, so tcOn is cleared and CbEndRun
                // always closes the run.
                tcOn = false;   // pattern solve continues plain; combos restore via TcActiveSet
                CbEndRun();
            }
            // Returns true even when P-Delta failed to converge. The outcome is in tcPDeltaResult
            // and the LastPDelta fields.
            return true;
        }

        private static bool TcIsEnvelope(Classes.StructuralLoadCombination c)
        {
            // Case-insensitive substring test. A null type never counts as an envelope.
            string ty = c.Type ?? "";
            return ty.IndexOf("Envelope", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private FrameTcCaseResult TcSkip(string name, string why)
        {
            // Builds an unsolved combination result with one warning. That warning also goes to
            // the diagnostic log and the global warning list.
            var r = new FrameTcCaseResult { Name = name, IsCombination = true, Solved = false, Converged = false, Iterations = 0 };
            r.Warnings.Add("TC combo " + name + " not solved: " + why);
            DiagLog("TC_WARN " + r.Warnings[0]);
            FrameTcResults.AddGlobalWarning(r.Warnings[0]);
            return r;
        }

        private void TcSolveCombinations()
        {
            // Case-insensitive lookup for nested combination references. Null or unnamed entries
            // are skipped, and a duplicate name keeps the later entry.
            var comboByName = new Dictionary<string, Classes.StructuralLoadCombination>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in Core.Model.StructuralModelStore.Instance.Model.LoadCombinations)
                if (c != null && !string.IsNullOrEmpty(c.Name)) comboByName[c.Name] = c;

            // snapshot ground displacement state: TC per-pattern prescribed build
            // overwrites NodeGroundD and selectedLoadDPattern
            double[,] svdAssign = NodeAssignedD == null ? null : (double[,])NodeAssignedD.Clone();
            double[,] svdGround = NodeGroundD == null ? null : (double[,])NodeGroundD.Clone();
            byte[,]   svdMask   = NodePrescribedMask == null ? null : (byte[,])NodePrescribedMask.Clone();
            // Restored in the finally block, together with the three cloned arrays, so later
            // pattern-based code sees the state from before the combinations.
            int svdLoadDPattern = selectedLoadDPattern;
            try
            {
                var envs = new List<Classes.StructuralLoadCombination>();
                var realCombos = new List<FrameTcCaseResult>();

                // Non-envelope combinations are solved in declared order. Envelopes are set aside
                // until every real combination result exists, because they may reuse those
                // results.
                foreach (var c in Core.Model.StructuralModelStore.Instance.Model.LoadCombinations)
                {
                    if (c == null || string.IsNullOrEmpty(c.Name)) continue;
                    if (TcIsEnvelope(c)) { envs.Add(c); continue; }
                    // Laid out as [dof, joint], like the captured pattern loads, so rows can be
                    // summed entry by entry.
                    var acc = new double[6, JointNumber];
                    var presc = new List<KeyValuePair<int, double>>();
                    var coef = new Dictionary<int, double>();
                    // Returns null on success, or the reason the combination cannot be expanded,
                    // which becomes a skipped result.
                    string why = TcComboLoad(c, 1.0, comboByName, acc, presc, 0, coef);
                    if (why != null) { FrameTcResults.PutCombination(TcSkip(c.Name, why)); continue; }
                    var r = TcSolveLoad(c.Name, acc, presc, coef);
                    FrameTcResults.PutCombination(r);
                    realCombos.Add(r);
                }

                // envelopes in declared order (an envelope may reference another envelope)
                var virtualCache = new Dictionary<string, FrameTcCaseResult>(StringComparer.OrdinalIgnoreCase);
                var realEnvs = new List<FrameTcCaseResult>();
                foreach (var env in envs)
                {
                    var r = TcSolveEnvelope(env, comboByName, virtualCache);
                    FrameTcResults.PutCombination(r);
                    realEnvs.Add(r);
                }
                // Scaled leaf cases solved for envelopes also take part in the station table.
                realCombos.AddRange(virtualCache.Values);          // registered envelopes of virtual cases

                // cases with pattern coefficients join the station table at its top
                foreach (string pn in FrameTcResults.Names(false))
                {
                    var pc = FrameTcResults.Get(pn, false);
                    if (pc != null && pc.TcPat != null) realCombos.Insert(0, pc);
                }
                TcCaseStations(realCombos, realEnvs);
            }
            finally
            {
                // Ground, assigned and mask arrays and the selected pattern are put back even if a
                // combination solve throws.
                NodeAssignedD = svdAssign; NodeGroundD = svdGround; NodePrescribedMask = svdMask;
                selectedLoadDPattern = svdLoadDPattern;
            }
        }

        /// <summary>Per-pattern ground/assigned displacement state for a combination solve.</summary>
        private void TcBuildPrescribed(List<KeyValuePair<int, double>> presc,
            out double[,] ad, out double[,] gd, out byte[,] mk)
        {
            // Output arrays are [joint, dof], the transpose of the load layout. For each (pattern
            // slot, factor) entry, that pattern's prescribed state is built and added scaled:
            // ground 0.01 × 1.2 plus 0.02 × 0.5 gives 0.022. The mask keeps the largest flag seen.
            // A repeated slot adds again.
            int nj = JointNumber;
            ad = new double[nj, 6]; gd = new double[nj, 6]; mk = new byte[nj, 6];
            // BuildPrescribedDisplacements reads selectedLoadDPattern, so it is switched per entry
            // and restored in the finally block.
            int savedPatF = selectedLoadDPattern;
            try
            {
                foreach (var fp in presc)
                {
                    selectedLoadDPattern = fp.Key;
                    BuildPrescribedDisplacements();
                    for (int j = 0; j < nj; j++)
                        for (int d = 0; d < 6; d++)
                        {
                            // Bounds checks keep a shorter source array from throwing. Joints
                            // beyond its length simply get no contribution.
                            if (NodeAssignedD != null && j < NodeAssignedD.GetLength(0)) ad[j, d] += fp.Value * NodeAssignedD[j, d];
                            if (NodeGroundD != null && j < NodeGroundD.GetLength(0)) gd[j, d] += fp.Value * NodeGroundD[j, d];
                            if (NodePrescribedMask != null && j < NodePrescribedMask.GetLength(0) && NodePrescribedMask[j, d] > mk[j, d])
                                mk[j, d] = NodePrescribedMask[j, d];
                        }
                }
            }
            finally { selectedLoadDPattern = savedPatF; }
        }

        private FrameTcCaseResult TcSolveLoad(string name, double[,] load, List<KeyValuePair<int, double>> presc, Dictionary<int, double> coef)
        {
            // combo load + its prescribed displacements; captured ONCE, stays fixed through iterations.
            // Combo self-weight: count each pattern's gravity once.
            cbWScale = CbComboSelfWeight(coef);
            double[,] cAD, cGD; byte[,] cMk;
            // Prescribed state is built once, before iteration. Without the native prescribed
            // feature, or with no entries, zero arrays are used.
            if (presc.Count > 0 && NativePrescribedDisplacementEnabled()) TcBuildPrescribed(presc, out cAD, out cGD, out cMk);
            else { cAD = new double[JointNumber, 6]; cGD = new double[JointNumber, 6]; cMk = new byte[JointNumber, 6]; }
            bool hasPresc = presc.Count > 0;
            // PNode and the prescribed arrays are reloaded from clones on each invocation, so RHS
            // changes from one iteration never build up into the next.
            FrameTcCaseResult r = TcActiveSet(name, true, delegate
            {
                tcCurLoad = load;
                PNode = (double[,])load.Clone();
                NodeAssignedD = (double[,])cAD.Clone();
                NodeGroundD = (double[,])cGD.Clone();
                NodePrescribedMask = (byte[,])cMk.Clone();
                if (hasPresc) ApplyPrescribedDisplacementToRhs();
                calculateNodalGlobalDisplacementDirect();
            });
            // Element forces are recovered once, from the final converged state, for use in
            // envelope superposition.
            if (r.Solved && coef != null)
            {
                // final-state element forces for envelope superposition; keep the recovery snapshot alive
                bool keep = _recoverSnapValid;
                calculateelementNodalLocalforces();
                _recoverSnapValid = keep;
                r.TcEL = ELforce == null ? null : (double[,])ELforce.Clone();
                r.TcU = UDispAll == null ? null : (double[,])UDispAll.Clone();
                r.TcPat = coef;
            }
            return r;
        }

        /// <summary>Expand comboByName entry c into a nodal load acc[6,nj] + prescribed list (factor-accumulating).
        /// Supports Linear Add combinations of captured T/C patterns (and of other Linear Add combos).</summary>
        private string TcComboLoad(Classes.StructuralLoadCombination c, double scale, Dictionary<string, Classes.StructuralLoadCombination> combos,
            double[,] acc, List<KeyValuePair<int, double>> presc, int depth, Dictionary<int, double> coef)
        {
            // Only a direct self-reference is excluded below. Longer reference cycles end at this
            // depth limit with an error instead of recursing forever.
            if (depth > 10) return "combination nesting deeper than 10";
            string ty = (c.Type ?? "").Trim();
            if (TcIsEnvelope(c)) return "Envelope combination '" + c.Name + "' used inside a Linear Add combination (not defined for nonlinear cases)";
            // An empty type counts as Linear Add. Any other type must contain "Linear" or "Liear",
            // ignoring case.
            if (ty.Length > 0 && ty.IndexOf("Linear", StringComparison.OrdinalIgnoreCase) < 0
                              && ty.IndexOf("Liear", StringComparison.OrdinalIgnoreCase) < 0)
                return "type '" + ty + "' (only Linear Add and Envelope combinations are solved with T/C frames)";

            // row count: NumberRow, falling back to LoadFactorRows.Count when it is not set
            int nr = c.NumberRow;
            if (nr <= 0) nr = c.LoadFactorRows != null ? c.LoadFactorRows.Count : 0;
            // Rows are read from index 1 up to nr.
            for (int idx = 1; idx <= nr; idx++)
            {
                string pat = c.LoadName[idx]; double f = c.ScaleFactor[idx];
                // Empty names and zero factors contribute nothing and are skipped.
                if (string.IsNullOrEmpty(pat) || f == 0.0) continue;
                double[,] pl;
                // Pattern rows add scale*f times the pattern load. Example: A = 1.2*B and B =
                // 1.5*Dead adds Dead at 1.8. Coefficients for the same slot accumulate across rows
                // and nesting levels.
                if (tcPatternLoads.TryGetValue(pat, out pl))
                {
                    if (tcPrescribedPatterns.Contains(pat))
                    {
                        int pix;
                        if (!tcPatternIndex.TryGetValue(pat, out pix))
                            return "pattern '" + pat + "' has prescribed displacements but no pattern index";
                        presc.Add(new KeyValuePair<int, double>(pix, scale * f));
                    }
                    for (int i = 0; i < 6; i++)
                        for (int j = 0; j < JointNumber; j++)
                            acc[i, j] += scale * f * pl[i, j];
                    int patIx;
                    if (coef != null && tcPatternIndex.TryGetValue(pat, out patIx))
                    { double prev; coef.TryGetValue(patIx, out prev); coef[patIx] = prev + scale * f; }
                    continue;
                }
                Classes.StructuralLoadCombination sub;
                // A nested combination is expanded with the product of the scales. A nested
                // envelope is rejected by the check at the top of the recursive call.
                if (combos.TryGetValue(pat, out sub) && !object.ReferenceEquals(sub, c))
                {
                    string why = TcComboLoad(sub, scale * f, combos, acc, presc, depth + 1, coef);
                    if (why != null) return why;
                    continue;
                }
                // Any other name, such as a pattern never captured in this run, stops the whole
                // combination.
                return "'" + pat + "' is not a static (non-seismic) pattern solved in this run";
            }
            return null;
        }

        // ------------------------------------------------------------------
        //  T/C envelopes: per-member max/min inside the combination. Leaves
        //  are captured static patterns or coefficient-scaled Linear Add
        //  combinations. Each UNIQUE leaf is solved once as its own TC case
        //  and reused by all envelopes.
        // ------------------------------------------------------------------
        private string TcFlattenEnvelope(Classes.StructuralLoadCombination env, double scale,
            Dictionary<string, Classes.StructuralLoadCombination> combos, List<KeyValuePair<string, double>> leaves, int depth)
        {
            // Leaves are captured patterns or non-envelope combinations, each with its accumulated
            // scale. Nested envelopes are flattened with multiplied factors. Repeated leaves are
            // kept as separate entries.
            if (depth > 10) return "envelope nesting deeper than 10";
            int nr = env.NumberRow;
            if (nr <= 0) nr = env.LoadFactorRows != null ? env.LoadFactorRows.Count : 0;
            for (int idx = 1; idx <= nr; idx++)
            {
                string pat = env.LoadName[idx]; double f = env.ScaleFactor[idx];
                if (string.IsNullOrEmpty(pat) || f == 0.0) continue;
                if (tcPatternLoads.ContainsKey(pat)) { leaves.Add(new KeyValuePair<string, double>(pat, scale * f)); continue; }
                Classes.StructuralLoadCombination sub;
                if (combos.TryGetValue(pat, out sub) && !object.ReferenceEquals(sub, env))
                {
                    if (TcIsEnvelope(sub))
                    {
                        string why = TcFlattenEnvelope(sub, scale * f, combos, leaves, depth + 1);
                        if (why != null) return why;
                    }
                    else leaves.Add(new KeyValuePair<string, double>(pat, scale * f));
                    continue;
                }
                return "'" + pat + "' is not a static (non-seismic) pattern or combination solved in this run";
            }
            // An envelope whose rows are all empty or zero-factored cannot be built.
            if (leaves.Count == 0) return "envelope has no components";
            return null;
        }

        private FrameTcCaseResult TcSolveEnvelope(Classes.StructuralLoadCombination env,
            Dictionary<string, Classes.StructuralLoadCombination> combos, Dictionary<string, FrameTcCaseResult> virtualCache)
        {
            var leaves = new List<KeyValuePair<string, double>>();
            string flat = TcFlattenEnvelope(env, 1.0, combos, leaves, 0);
            if (flat != null) return TcSkip(env.Name, flat);

            var inv = System.Globalization.CultureInfo.InvariantCulture;
            var r = new FrameTcCaseResult
            {
                Name = env.Name, IsCombination = true, IsEnvelope = true,
                Solved = true, Converged = true, Iterations = 0
            };
            // Members are indexed 1 to nTcStore, so index 0 is unused and never set active.
            int nEl = nTcStore + 1;   // 1-based store indices
            r.Active = new bool[nEl]; r.Axial = new double[nEl]; r.AxialMin = new double[nEl];
            r.Elongation = new double[nEl]; r.ElongationMin = new double[nEl];
            r.AxialMaxCase = new string[nEl]; r.AxialMinCase = new string[nEl];

            bool[] tracked = new bool[nEl];
            foreach (int mi in tcMembers) tracked[mi] = true;
            // Tracked members start at -inf for max and +inf for min, so the first solved leaf
            // always replaces them. Untracked entries are NaN and reported as active.
            for (int se = 0; se < nEl; se++)
            {
                r.Active[se] = se > 0 && !tracked[se];
                if (tracked[se]) { r.Axial[se] = r.Elongation[se] = double.NegativeInfinity; r.AxialMin[se] = r.ElongationMin[se] = double.PositiveInfinity; }
                else { r.Axial[se] = r.Elongation[se] = r.AxialMin[se] = r.ElongationMin[se] = double.NaN; }
            }

            int solvedLeaves = 0;
            foreach (var kv0 in leaves)
            {
                string pln = kv0.Key; double fs = kv0.Value;
                bool isPattern = tcPatternLoads.ContainsKey(pln);
                // A factor of 1 keeps the plain name. Otherwise the round-trip invariant form is
                // used, e.g. 1.5 on "DL" gives "1.5*DL".
                string compName = fs == 1.0 ? pln : (fs.ToString("R", inv) + "*" + pln);
                // An unscaled leaf reuses the stored result, looked up among patterns or among
                // combinations.
                FrameTcCaseResult lr = fs == 1.0 ? FrameTcResults.Get(pln, !isPattern) : null;
                // A scaled leaf, or one with no stored result, is looked up in the cache and
                // solved only if it is absent.
                if (lr == null && !virtualCache.TryGetValue(compName, out lr))
                {
                    var acc = new double[6, JointNumber];
                    var presc = new List<KeyValuePair<int, double>>();
                    string fail = null;
                    var coef = new Dictionary<int, double>();
                    if (isPattern)
                    {
                        double[,] pure = tcPatternLoads[pln];
                        for (int i = 0; i < 6; i++)
                            for (int j = 0; j < JointNumber; j++)
                                acc[i, j] = fs * pure[i, j];
                        int patIx;
                        if (tcPrescribedPatterns.Contains(pln) && tcPatternIndex.TryGetValue(pln, out patIx))
                            presc.Add(new KeyValuePair<int, double>(patIx, fs));
                        if (tcPatternIndex.TryGetValue(pln, out patIx)) coef[patIx] = fs;
                    }
                    else fail = TcComboLoad(combos[pln], fs, combos, acc, presc, 1, coef);
                    if (fail != null) { lr = new FrameTcCaseResult { Name = compName, IsCombination = true, Solved = false }; lr.Warnings.Add(fail); }
                    else { lr = TcSolveLoad("envelope component " + compName, acc, presc, coef); lr.Name = compName; }
                    // Failed leaves are cached too, so other envelopes do not retry them.
                    virtualCache[compName] = lr;
                    foreach (string w in lr.Warnings) r.Warnings.Add("component " + compName + ": " + w);
                }
                // One unsolved leaf marks the envelope unsolved, but the loop goes on so each
                // failing component is reported.
                if (!lr.Solved || lr.Axial == null)
                {
                    r.Solved = false;
                    string msg = "TC envelope " + env.Name + ": component " + compName + " has no nonlinear result"
                                + (lr.Warnings.Count > 0 ? " (" + lr.Warnings[0] + ")" : "") + "; envelope not built.";
                    r.Warnings.Add(msg); DiagLog("TC_WARN " + msg); FrameTcResults.AddGlobalWarning(msg);
                    continue;
                }
                solvedLeaves++;
                if (!lr.Converged) r.Converged = false;
                r.Iterations = Math.Max(r.Iterations, lr.Iterations);
                r.Components.Add(compName);
                if (r.TcLeaves == null) r.TcLeaves = new List<FrameTcCaseResult>();
                r.TcLeaves.Add(lr);
                // Per tracked member: a member is active if it is active in any leaf, and each
                // extreme records the component that produced it.
                foreach (int se in tcMembers)
                {
                    // Skips members outside a leaf's result array instead of throwing.
                    if (se >= lr.Axial.Length) continue;
                    double ax = lr.Axial[se], el = lr.Elongation[se];
                    if (lr.Active[se]) r.Active[se] = true;
                    if (ax > r.Axial[se]) { r.Axial[se] = ax; r.AxialMaxCase[se] = compName; }
                    if (ax < r.AxialMin[se]) { r.AxialMin[se] = ax; r.AxialMinCase[se] = compName; }
                    if (el > r.Elongation[se]) r.Elongation[se] = el;
                    if (el < r.ElongationMin[se]) r.ElongationMin[se] = el;
                }
            }
            // A partly built envelope is not reported. All its tracked values are reset to NaN.
            if (!r.Solved || solvedLeaves == 0)
            {
                r.Solved = false; r.Converged = false;
                foreach (int se in tcMembers) { r.Axial[se] = r.AxialMin[se] = r.Elongation[se] = r.ElongationMin[se] = double.NaN; }
            }
            DiagLog("TC_ENVELOPE " + env.Name + " components=" + solvedLeaves + " solved=" + r.Solved + " converged=" + r.Converged);
            return r;
        }

        #region load-state backup (shared by the T/C probe and the T/C Ga solve)
        /// <summary>Backs up every primitive solver array up to maxLen elements before a T/C solve
        /// mutates them, in place so solver-held references survive; restored afterwards.</summary>
        private static void TcBackupFields(object owner, Type t, List<TcArrBk> bk, long maxLen, List<string> skipped)
        {
            // Reads only fields declared on t itself: static fields when owner is null, instance
            // fields otherwise.
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public
                      | System.Reflection.BindingFlags.DeclaredOnly
                      | (owner == null ? System.Reflection.BindingFlags.Static : System.Reflection.BindingFlags.Instance);
            foreach (var fi in t.GetFields(flags))
            {
                // Only non-constant array-typed fields that hold an array are considered.
                if (!typeof(Array).IsAssignableFrom(fi.FieldType) || fi.IsLiteral) continue;
                var a = fi.GetValue(owner) as Array;
                if (a == null) continue;
                Type et = a.GetType().GetElementType();
                // Arrays of non-primitive elements, or longer than maxLen, are not backed up.
                // Their names, with the length for oversized arrays, go to skipped.
                if (et == null || !et.IsPrimitive) { skipped.Add(t.Name + "." + fi.Name); continue; }
                if (a.LongLength > maxLen) { skipped.Add(t.Name + "." + fi.Name + "(" + a.LongLength + ")"); continue; }
                // Clone copies the primitive values, giving an independent snapshot.
                var copy = (Array)a.Clone();
                bk.Add(new TcArrBk { Owner = owner, F = fi, Orig = a, Copy = copy });
            }
        }

        private static void TcRestoreFields(List<TcArrBk> bk)
        {
            foreach (var b in bk)
            {
                // Values are written back into the original array object, so references captured
                // elsewhere see the restored data. The field is then pointed back at that object,
                // in case the solve replaced it. Readonly fields are left unchanged.
                Array.Copy(b.Copy, b.Orig, b.Orig.Length);   // keep original array object (statics + refs)
                if (!b.F.IsInitOnly) b.F.SetValue(b.Owner, b.Orig);
            }
        }
        #endregion

        #region T/C per-case result taking (one converged pattern-run at slot -> GUI arrays)

        /// <summary>
        /// Runs the result pipeline of a converged pattern-run at an arbitrary 0-based load slot
        /// and gathers the 6 frame result groups (each nF x nS) at that slot. When cap is given,
        /// the GUI result arrays at that slot are captured into it as well.
        /// </summary>
        private double[][,] TcRunStationsAt(int pat, int slot, double[,] el, double[,] u, int nF, int nS,
            Dictionary<string, double[,]> cap)
        {
            // The slot and pattern choose where the results pipeline reads and writes.
            // EslLoadReadPattern is reset to -1 afterwards.
            selectedLoadDPattern = slot;
            EslLoadReadPattern = pat;
            // The given arrays are cloned, so running the pipeline never changes the caller's
            // stored results.
            _rsELf = (double[,])el.Clone();
            ELforce = (double[,])el.Clone();
            UDispAll = (double[,])u.Clone();
            AnalysisResults();
            calculateJointsReactions();
            EslLoadReadPattern = -1;
            // Captures the GUI result arrays at this slot before another run overwrites them.
            if (cap != null) foreach (string key in TcGuiKeys()) cap[key] = TcSlice(TcGuiArr(key), slot);
            var fr = Core.Model.StructuralModelAnalysisBridge.FrameResults;
            // Each group is indexed [frame, slot, station]. Only the requested slot is copied out,
            // as an [nF, nS] array.
            double[][,,] live = new double[][,,] { fr.ResultValue1, fr.ResultValue2, fr.ResultValue3, fr.ResultValue4, fr.ResultValue5, fr.ResultValue6 };
            double[][,] outv = new double[6][,];
            for (int k = 0; k < 6; k++)
            {
                outv[k] = new double[nF, nS];
                // A missing group or a slot outside its range leaves that output as zeros.
                if (live[k] == null || slot >= live[k].GetLength(1)) continue;   // no throw into the caller
                for (int fi = 0; fi < nF && fi < live[k].GetLength(0); fi++)
                    for (int col = 0; col < nS && col < live[k].GetLength(2); col++)
                        outv[k][fi, col] = live[k][fi, slot, col];
            }
            return outv;
        }
        #endregion

        #region T/C probe micro-helpers (arrays)
        /// <summary>
        /// Adds a times x into y, element by element. Dimensions come from y, so x must be at least
        /// as large.
        /// </summary>
        private static void TcAxpy(double[,] y, double a, double[,] x)
        {
            for (int r = 0; r < y.GetLength(0); r++) for (int c = 0; c < y.GetLength(1); c++) y[r, c] += a * x[r, c];
        }
        /// <summary>
        /// A null argument gives false, so callers can use this as a guard before TcAxpy.
        /// </summary>
        private static bool TcSameDims(double[,] a, double[,] b)
        {
            return a != null && b != null && a.GetLength(0) == b.GetLength(0) && a.GetLength(1) == b.GetLength(1);
        }
        #endregion
    }
}
