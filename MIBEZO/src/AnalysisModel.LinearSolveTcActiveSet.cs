/*
 * Solves the linear load cases with or without P-Delta stiffness, and runs an active-set iteration
 * for frames that carry only tension or only compression. SolveLinearCasesWithOptionalPDelta sorts
 * the static patterns into P-Delta and elastic groups. It copies the element matrices in
 * KLineElement_L0 in and out of saved snapshots, rebuilds and factors the stiffness, and calls
 * ArrangeLoads once per branch, with PDeltaPatternFilter choosing the patterns for each pass.
 * ArrangeLoads starts a run with TcBeginRun, which groups analysis elements by stored frame.
 * TcActiveSet then scales element stiffness through TcStiffFactor, refactors, solves and flips
 * members between active and slack until the set stops changing. ArrangeLoads ends by rebuilding
 * the unscaled stiffness and putting back the kept pattern results.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;
using System.Windows.Forms;
using Tao.OpenGl;
using System.Linq;
using MIBEZO.Classes;
using System.Resources;
using System.Windows.Forms.VisualStyles;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Moves the status-bar progress forward by ProgressBarValue, with a negative value counted
        /// as zero, and clamps the result to the bar's range. For example, Value 95, step 10 and
        /// Maximum 100 give 100. Does nothing when there is no main form.
        /// </summary>
        private void BumpAnalysisProgress()
        {
            MainForm mainForm = F;
            if (mainForm == null) return;
            ToolStripProgressBar bar = mainForm.toolStripProgressBar1;
            int delta = ProgressBarValue > 0 ? ProgressBarValue : 0;
            int target = bar.Value + delta;
            if (target > bar.Maximum) target = bar.Maximum;
            if (target < bar.Minimum) target = bar.Minimum;
            bar.Value = target;
        }
        /// <summary>
        /// Restores the elastic element matrices only when a saved elastic copy exists and has the
        /// same element count as the current matrices. Otherwise the current matrices stay as they
        /// are.
        /// </summary>
        private void RestoreElasticStiffnessIfSaved()
        {
            if (KLineElement_L0Elastic == null || KLineElement_L0 == null) return;
            if (KLineElement_L0Elastic.GetLength(0) != KLineElement_L0.GetLength(0)) return;
            RestoreElasticLocalStiffness();
        }
        /// <summary>
        /// Allocates a new snapshot on every call and copies each element's 12x12 local matrix into
        /// it. SolveLinearCasesWithOptionalPDelta calls this after PDeltaAnalys, so the snapshot
        /// holds the matrices as that step left them.
        /// </summary>
        private void SnapshotPDeltaStiffness()
        {
            if (KLineElement_L0 == null) return;
            int np = KLineElement_L0.GetLength(0);
            KLineElement_L0PDelta = new double[np, 12, 12];
            for (int i = 0; i < np; i++)
                for (int a = 0; a < 12; a++)
                    for (int b = 0; b < 12; b++)
                        KLineElement_L0PDelta[i, a, b] = KLineElement_L0[i, a, b];
        }
        /// <summary>
        /// Copies the snapshot back element by element. This is skipped when there is no snapshot
        /// or its element count differs, which leaves the current matrices unchanged.
        /// </summary>
        private void RestorePDeltaStiffness()
        {
            if (KLineElement_L0PDelta == null || KLineElement_L0 == null) return;
            if (KLineElement_L0PDelta.GetLength(0) != KLineElement_L0.GetLength(0)) return;
            int np = KLineElement_L0.GetLength(0);
            for (int i = 0; i < np; i++)
                for (int a = 0; a < 12; a++)
                    for (int b = 0; b < 12; b++)
                        KLineElement_L0[i, a, b] = KLineElement_L0PDelta[i, a, b];
        }
        /// <summary>
        /// patternIndex0 is 0-based and the load store is 1-based, hence the +1. A pattern counts
        /// as static only when it is in range, is not the P-Delta scratch slot, is not seismic, and
        /// its record has Exists 1 or 2.
        /// </summary>
        private bool PatternSolvedAsStatic(int patternIndex0)
        {
            if (patternIndex0 < 0 || patternIndex0 >= Loads.Number) return false;
            if (patternIndex0 == PDeltaScratchPattern) return false;
            if (EslIsSeismic(patternIndex0)) return false;
            StructuralLoadPattern slp = LoadsStoreAccess.EnsureLoadPattern(patternIndex0 + 1);
            return slp != null && (slp.Exists == 1 || slp.Exists == 2);
        }
        /// <summary>
        /// Looks at the static cases (Type 0) whose pattern name matches, ignoring case. If there
        /// are none, the pattern defaults to P-Delta. Otherwise any matching case with UsePDelta
        /// set turns it on. For example, two static cases on the same pattern with only one flagged
        /// give true.
        /// </summary>
        private bool PatternWantsPDelta(int patternIndex0)
        {
            if (Pdelta.Do == 0) return false;
            string patName = LoadsStoreAccess.EnsureLoadPattern(patternIndex0 + 1).Name ?? "";
            bool hasStaticCase = false;
            bool anyOn = false;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                StructuralLoadCase lc = LoadsStoreAccess.EnsureLoadCase(i);
                if (lc == null || lc.Type != 0) continue;
                if (!string.Equals(lc.AnyLoadPattern ?? "", patName, StringComparison.OrdinalIgnoreCase)) continue;
                hasStaticCase = true;
                if (lc.UsePDelta != 0) anyOn = true;
            }
            if (!hasStaticCase)
                return true;
            return anyOn;
        }
        /// <summary>
        /// Uses the same rule as PatternWantsPDelta, but returns modalFallback when the index is
        /// out of range or no static case names the pattern.
        /// </summary>
        private bool SeismicPatternUsesPDelta(int patternIndex0, bool modalFallback)
        {
            if (Pdelta.Do == 0) return false;
            if (patternIndex0 < 0 || patternIndex0 >= Loads.Number)
                return modalFallback;
            string patName = LoadsStoreAccess.EnsureLoadPattern(patternIndex0 + 1).Name ?? "";
            bool hasCase = false;
            bool anyOn = false;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                StructuralLoadCase lc = LoadsStoreAccess.EnsureLoadCase(i);
                if (lc == null || lc.Type != 0) continue;
                if (!string.Equals(lc.AnyLoadPattern ?? "", patName, StringComparison.OrdinalIgnoreCase)) continue;
                hasCase = true;
                if (lc.UsePDelta != 0) anyOn = true;
            }
            if (!hasCase)
                return modalFallback;
            return anyOn;
        }
        /// <summary>
        /// Reassembles only when the requested state differs from PDeltaKgAssembled. If the needed
        /// snapshot is missing, it returns before changing the flag, so the current factorization
        /// and flag stay as they were.
        /// </summary>
        private void FactorStiffnessForPDelta(bool wantKg)
        {
            if (Pdelta.Do == 0) return;
            if (wantKg == PDeltaKgAssembled) return;
            if (wantKg)
            {
                if (KLineElement_L0PDelta == null) return;
                RestorePDeltaStiffness();
            }
            else
            {
                if (KLineElement_L0Elastic == null) return;
                RestoreElasticStiffnessIfSaved();
            }
            PDeltaKgAssembled = wantKg;
            AssembleFactorLinearStiffness();
        }
        /// <summary>
        /// If any modal (Type 1) cases exist, only their UsePDelta flags decide. With no cases at
        /// all the answer is true. Otherwise any case of any type with UsePDelta set decides. For
        /// example, three static cases with one flagged and no modal case give true.
        /// </summary>
        private bool ModalStiffnessWantsPDelta()
        {
            if (Pdelta.Do == 0) return false;
            int nModal = 0, nModalOn = 0, nOn = 0;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                StructuralLoadCase lc = LoadsStoreAccess.EnsureLoadCase(i);
                if (lc == null) continue;
                if (lc.UsePDelta != 0) nOn++;
                if (lc.Type != 1) continue;
                nModal++;
                if (lc.UsePDelta != 0) nModalOn++;
            }
            if (nModal > 0) return nModalOn > 0;
            if (LoadsCase.Number <= 0) return true;
            return nOn > 0;
        }
        /// <summary>
        /// Filter 0 lets every pattern through. Filter 1 keeps only P-Delta patterns and filter 2
        /// only elastic ones. Any other value also lets everything through.
        /// </summary>
        private bool PDeltaPatternPassesFilter(int patternIndex0)
        {
            if (PDeltaPatternFilter == 0) return true;
            bool on = PatternWantsPDelta(patternIndex0);
            if (PDeltaPatternFilter == 1) return on;
            if (PDeltaPatternFilter == 2) return !on;
            return true;
        }
        /// <summary>
        /// Decides whether recovered member forces include P-Delta. While a pattern is being read
        /// (EslLoadReadPattern &gt;= 0), that pattern's own setting applies. Otherwise it follows
        /// whichever stiffness is currently assembled.
        /// </summary>
        private bool RecoverPDeltaMemberForces()
        {
            if (Pdelta.Do == 0 || itIsBeamAnalysis == 1) return false;
            if (!PatternResultsSlotOk()) return false;
            int pat = EslLoadReadPattern;
            if (pat >= 0) return PatternWantsPDelta(pat);
            return PDeltaKgAssembled;
        }
        /// <summary>
        /// All three outputs stay false when P-Delta is off. anyOn and anyOff can both come back
        /// true, which forces the two-branch path in the caller.
        /// </summary>
        private void ClassifyPDeltaStaticPatterns(out bool anyOn, out bool anyOff, out bool finalKg)
        {
            anyOn = anyOff = false;
            finalKg = false;
            if (Pdelta.Do == 0) return;
            for (int patternIndex0 = 0; patternIndex0 < Loads.Number; patternIndex0++)
            {
                if (!PatternSolvedAsStatic(patternIndex0)) continue;
                if (PatternWantsPDelta(patternIndex0)) anyOn = true;
                else anyOff = true;
            }
            finalKg = ModalStiffnessWantsPDelta();
        }
        /// <summary>
        /// Used only for Pdelta.Do == 2. Each force component is scaled by the pattern's source
        /// factor and added into the scratch pattern column. For example, fx = 10 with factor 0.5
        /// adds 5. Zero components, a zero factor and out-of-range joints or slots add nothing.
        /// </summary>
        private void AccumulatePDeltaScratchJointForce(int joint1Based, int patternIndex0,
            double fx, double fy, double fz)
        {
            if (Pdelta.Do != 2 || joint1Based < 1) return;
            double src = PDeltaSourceFactor(patternIndex0);
            if (src == 0.0) return;
            int slot = PDeltaScratchPattern;
            if (JointPowerZ == null || joint1Based >= JointPowerZ.GetLength(0) || slot >= JointPowerZ.GetLength(1))
                return;
            if (fx != 0.0) JointPowerX[joint1Based, slot] += fx * src;
            if (fy != 0.0) JointPowerY[joint1Based, slot] += fy * src;
            if (fz != 0.0) JointPowerZ[joint1Based, slot] += fz * src;
        }
        /// <summary>
        /// Builds the global stiffness from the element matrices, refreshes the status text and
        /// pumps UI messages, then runs the direct solve step. Every branch switch in this file
        /// goes through here.
        /// </summary>
        private void AssembleFactorLinearStiffness()
        {
            StiffnessMatrixE();
            DiagLogWallBaseRestraintProvenance("before-solve");
            MainForm mainForm = F;
            if (mainForm != null)
            {
                BumpAnalysisProgress();
                mainForm.anallyselbl1.Text = "Solving Equations";
                Application.DoEvents();
            }
            SolvingequationsDirect1();
        }
        private void SolveLinearCasesWithOptionalPDelta()
        {
            // Batch export solves elastic and PDelta loads in one session.
            // Static cases flagged for P-Delta are solved on the P-Delta stiffness;
            // the remaining static cases stay on the elastic branch.
            // PDeltaPatternFilter partitions ArrangeLoads between the two branches.
            PDeltaPatternFilter = 0;
            // Starting from false lets FactorStiffnessForPDelta compare against an elastic state.
            PDeltaKgAssembled = false;
            if (!StaticLinearOnly && Pdelta.Do != 0)
            {
                // The matrices PDeltaAnalys leaves behind are snapshotted so that either branch
                // can be restored later.
                PDeltaAnalys();
                SnapshotPDeltaStiffness();
            }
            bool pdeltaActive = !StaticLinearOnly && Pdelta.Do != 0;

            bool anyPDeltaOn, anyPDeltaOff, finalKg;
            // Classification runs even for static-only runs, but pdeltaActive is false then, so
            // only the single pass below is used.
            ClassifyPDeltaStaticPatterns(out anyPDeltaOn, out anyPDeltaOff, out finalKg);
            if (!StaticLinearOnly && Pdelta.Do != 0)
                DiagLog("PDELTA_CASE staticOn=" + anyPDeltaOn + " staticOff=" + anyPDeltaOff +
                    " modalOrSeismicKg=" + finalKg);

            // Single-branch path: solve all linear cases once when the static
            // classification and the modal/response spectrum stiffness branch agree.
            bool singleKgPass = !pdeltaActive || (!anyPDeltaOff && finalKg);
            // An all-elastic single pass happens when P-Delta is on but no static pattern wants it
            // and the modal branch does not either.
            bool singleElasticPass = pdeltaActive && !anyPDeltaOn && !finalKg;

            // In the single P-Delta pass, KLineElement_L0 still holds the post-PDeltaAnalys
            // matrices, so no restore is needed. ArrangeLoads runs with filter 0, so every pattern
            // is solved in this one pass.
            if (singleKgPass || singleElasticPass)
            {
                if (singleElasticPass)
                    RestoreElasticStiffnessIfSaved();
                PDeltaKgAssembled = singleKgPass && pdeltaActive;
                AssembleFactorLinearStiffness();
                CalculateCR();
                if (!StaticLinearOnly)
                    ResponseSpectrumVariables();
                ArrangeLoads();
                return;
            }

            // Refreshes the P-Delta snapshot before the elastic branch overwrites KLineElement_L0.
            SnapshotPDeltaStiffness();

            // The elastic branch runs first with filter 2. Its ArrangeLoads clears earlier
            // tension/compression and cable results.
            if (anyPDeltaOff)
            {
                RestoreElasticStiffnessIfSaved();
                PDeltaKgAssembled = false;
                AssembleFactorLinearStiffness();
                PDeltaPatternFilter = 2;
                ArrangeLoads();
            }

            // The P-Delta branch passes anyPDeltaOff as keepResults, so results stored by the
            // elastic pass are added to, not cleared.
            if (anyPDeltaOn)
            {
                RestorePDeltaStiffness();
                PDeltaKgAssembled = true;
                AssembleFactorLinearStiffness();
                PDeltaPatternFilter = 1;
                ArrangeLoads(anyPDeltaOff);
            }

            // Leaves the stiffness that modal and response spectrum use in the state finalKg asks
            // for. When anyPDeltaOn already ended on P-Delta, nothing is redone. For example, with
            // on = true, off = true and finalKg = false, the passes are elastic, P-Delta, then
            // elastic again.
            if (finalKg && !anyPDeltaOn)
            {
                RestorePDeltaStiffness();
                PDeltaKgAssembled = true;
                AssembleFactorLinearStiffness();
            }
            else if (!finalKg)
            {
                RestoreElasticStiffnessIfSaved();
                PDeltaKgAssembled = false;
                AssembleFactorLinearStiffness();
            }

            // The filter is reset before CalculateCR and ResponseSpectrumVariables so that later
            // callers see every pattern.
            PDeltaPatternFilter = 0;
            CalculateCR();
            if (!StaticLinearOnly)
                ResponseSpectrumVariables();
        }
        /// <param name="keepResults">true for the second branch pass of a run, which adds to the
        /// tension/compression and cable results the first pass stored.</param>
        private void ArrangeLoads(bool keepResults = false)
        {
            // A pre-assigned tcPDeltaResult is consumed here exactly once.
            FrameTcCaseResult pdeltaResult = tcPDeltaResult;
            // The field is cleared before the run begins, so only this call sees the pre-assigned
            // result.
            tcPDeltaResult = null;
            TcBeginRun(keepResults);
            // With no flagged frame or cable, TcBeginRun leaves tcOn false and the plain solve is
            // enough.
            if (!tcOn)
            {
                ArrangeLoadsCore();
                return;
            }
            if (pdeltaResult != null)
            {
                // The stored P-Delta case result and its warnings go into the result store before
                // the solves.
                FrameTcResults.PutPattern(pdeltaResult);
                foreach (string w in pdeltaResult.Warnings)
                    FrameTcResults.AddGlobalWarning(w);
            }
            double[,] uKept = null, gKept = null, lKept = null;
            // The finally restores the all-active stiffness and the kept pattern
            // results whatever the outcome.
            try
            {
                ArrangeLoadsCore();
                // The pattern displacements and forces are cloned after the pattern solve. The
                // finally block puts these back over whatever the combination solve leaves.
                uKept = UDispAll == null ? null : (double[,])UDispAll.Clone();
                gKept = EGforce == null ? null : (double[,])EGforce.Clone();
                lKept = ELforce == null ? null : (double[,])ELforce.Clone();
                TcSolveCombinations();
            }
            finally
            {
                // TcStiffFactor is cleared before StiffnessMatrixE so that TcScaleKL returns
                // without scaling and the all-active stiffness is refactored. If an exception hits
                // before the clones, the kept arrays are null and the current arrays stay.
                TcStiffFactor = null;
                tcOn = false;
                CbEndRun();
                StiffnessMatrixE();
                SolvingequationsDirect1();
                if (uKept != null) UDispAll = uKept;
                if (gKept != null) EGforce = gKept;
                if (lKept != null) ELforce = lKept;
            }
        }
        private void TcBeginRun(bool keepResults = false)
        {
            // All run state is reset first, so an early return leaves tcOn false and TcStiffFactor
            // null.
            TcStiffFactor = null;
            tcOn = false;
            tcPatternLoads = null;
            tcProbeBase = null;
            // keepResults is true only for the second branch pass, which must not wipe the first
            // pass's stored results.
            if (!keepResults)
            {
                FrameTcResults.Clear();
                CableResults.Clear();
            }
            cbOn = false;
            cbUseKt = false;
            // Stored frames are 1-based, so per-frame arrays get nTcStore + 1 slots with slot 0
            // unused.
            nTcStore = StructuralModelAnalysisBridge.GetFrameCount();
            if (nTcStore <= 0 && !CbAny()) return;
            tcFlagStore = new int[nTcStore + 1];
            bool any = false;
            for (int k = 1; k <= nTcStore; ++k)
            {
                tcFlagStore[k] = FrameTcFlags.Get(k);
                if (tcFlagStore[k] != (int)TcKind.None) any = true;
            }
            if (!any && !CbAny()) return;
            Dictionary<int, List<int>> byStore = new Dictionary<int, List<int>>();
            // Maps each analysis element (0-based here, 1-based for the lookup) to its stored
            // frame. Only elements of flagged frames are kept, grouped by frame.
            for (int e = 0; e < ElementNumberALL; ++e)
            {
                int sf = TcStoreFrameOf(e + 1);
                if (sf < 1 || sf > nTcStore || tcFlagStore[sf] == (int)TcKind.None) continue;
                List<int> lst;
                if (!byStore.TryGetValue(sf, out lst)) byStore[sf] = lst = new List<int>();
                lst.Add(e);
            }
            if (byStore.Count == 0 && !CbAny()) return; // no flagged member survived partitioning
            // Sorting fixes member index i to ascending frame number. Every per-member array,
            // factor set and signature uses that order.
            tcMembers = new List<int>(byStore.Keys);
            tcMembers.Sort();
            int nMem = tcMembers.Count;
            tcMemberElems = new List<int>[nMem];
            tcFlex = new double[nMem];
            tcLen = new double[nMem];
            tcCurFactor = new double[nMem];
            for (int i = 0; i < nMem; ++i)
            {
                tcMemberElems[i] = byStore[tcMembers[i]];
                foreach (int e in tcMemberElems[i])
                {
                    // Elements of a frame are summed as springs in series, L/EA each. For example,
                    // two elements with L = 2 and EA = 1000 give tcFlex 0.004 and tcLen 4. Any
                    // element with EA <= 0 makes the member's flexibility infinite.
                    double EAel = ElementE[e] * ElementA[e];
                    tcFlex[i] += EAel > 0 ? ElementL[e] / EAel : double.PositiveInfinity;
                    tcLen[i] += ElementL[e];
                }
                tcCurFactor[i] = 1.0;
            }
            // Elements of unflagged frames keep factor 1 for the whole run. Only TcApplyFactors
            // changes entries, and only those of member elements.
            TcStiffFactor = new double[ElementNumberALL];
            for (int e = 0; e < ElementNumberALL; ++e) TcStiffFactor[e] = 1.0;
            tcOn = true;
            // Pattern-keyed maps ignore case, so names that differ only in letter case share an
            // entry.
            tcPatternLoads = new Dictionary<string, double[,]>(StringComparer.OrdinalIgnoreCase);
            tcPrescribedPatterns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            tcPatternIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            tcProbeCache = new Dictionary<string, string>();
            tcPatEL = new Dictionary<int, double[,]>();
            tcPatU = new Dictionary<int, double[,]>();
            tcPatSlot = new Dictionary<int, int>();
            tcLastPat = -1;
            if (!keepResults)
                FrameTcResults.Begin(nTcStore);
            // The explanatory warning is added only on the first pass of a run, so it appears
            // once.
            if (nMem > 0 && !keepResults)
                FrameTcResults.AddGlobalWarning("TC: " + nMem + " tension/compression-only frame(s). " +
                    "Modal and response spectrum use the initial all-active K. " +
                    "Load-based P-Delta: Kg is built from the converged active set of the P-Delta " +
                    "source case (slack members carry no Kg). Linear Add combinations are solved " +
                    "nonlinearly from their loads and prescribed displacements; Envelope " +
                    "combinations are built from those nonlinear results. Combination results " +
                    "(API TryGetFrameForces / TryGetFrameForcesEnvelope stations, TryGetJointDisplacement, " +
                    "TryGetJointReaction, GetTcCaseResult, and the GUI combination / envelope " +
                    "displays) come from the converged nonlinear combination solve.");
            DiagLog("TC_BEGIN members=" + nMem + " elements=" + ElementNumberALL);
            // Cable setup runs last. tcOn can be true here with no TC members when only cables
            // exist.
            CbSetup();
        }
        private int TcStoreFrameOf(int analysisElem1)
        {
            // Without a frame-parts mapping, the analysis element number is itself the stored
            // frame number.
            if (FramePartsN == null || FrameParts == null) return analysisElem1;
            return ResolveAnalysisElemStoreFrame(analysisElem1);
        }
        private void TcScaleKL(int k, double[,] KL)
        {
            // k is a 0-based element index. A missing factor array, an out-of-range index or
            // factor 1 leaves KL untouched. Otherwise all 144 entries are multiplied, for example
            // by 1e-6 for a reintroduced member.
            if (TcStiffFactor == null || k < 0 || k >= TcStiffFactor.Length) return;
            double f = TcStiffFactor[k];
            if (f == 1.0) return;
            for (int a = 0; a < 12; ++a)
                for (int b = 0; b < 12; ++b) KL[a, b] *= f;
        }
        private void TcApplyFactors(double[] fac)
        {
            // fac holds one factor per member, in tcMembers order. Every element of member i gets
            // fac[i], then the global stiffness is rebuilt and refactored, so each call costs one
            // factorization.
            for (int i = 0; i < fac.Length; ++i)
            {
                tcCurFactor[i] = fac[i];
                foreach (int e in tcMemberElems[i]) TcStiffFactor[e] = fac[i];
            }
            StiffnessMatrixE();
            SolvingequationsDirect1();
        }
        private void TcInvalidateK()
        {
            // NaN never equals a factor, so the next comparison in TcActiveSet or TcAllOnes finds
            // a mismatch and forces a refactor.
            for (int i = 0; i < tcCurFactor.Length; ++i) tcCurFactor[i] = double.NaN;
        }
        private bool TcAllOnes()
        {
            foreach (double f in tcCurFactor) if (f != 1.0) return false;
            return true;
        }
        private int TcMechCount()
        {
            // Counts the pinned unused DOFs plus the DOFs flagged as mechanisms after the last
            // factorization. It is compared against the baseline taken on the all-active
            // stiffness.
            int n = LastUnusedDofPins;
            if (_mechDof != null)
                foreach (bool b in _mechDof) if (b) n++;
            return n;
        }
        private HashSet<int> TcOrphanJoints(double[] fac, bool includeLoaded)
        {
            // dense counts element ends at each joint over all elements. part counts them only
            // over elements of members with factor exactly 0, so reintroduced members at 1e-6 are
            // not treated as slack.
            Dictionary<int, int> dense = new Dictionary<int, int>();
            Dictionary<int, int> part = new Dictionary<int, int>();
            for (int e = 0; e < ElementNumberALL; ++e)
            {
                int i = ElementInode[e], j = ElementJnode[e];
                dense[i] = (dense.ContainsKey(i) ? dense[i] : 0) + 1;
                dense[j] = (dense.ContainsKey(j) ? dense[j] : 0) + 1;
            }
            for (int i = 0; i < fac.Length; ++i)
            {
                if (fac[i] != 0.0) continue;
                foreach (int e in tcMemberElems[i])
                {
                    int ni = ElementInode[e], nj = ElementJnode[e];
                    part[ni] = (part.ContainsKey(ni) ? part[ni] : 0) + 1;
                    part[nj] = (part.ContainsKey(nj) ? part[nj] : 0) + 1;
                }
            }
            HashSet<int> orphan = new HashSet<int>();
            foreach (KeyValuePair<int, int> kv in part)
            {
                // A joint is orphaned when every element meeting it belongs to a slack member. For
                // example, joint 5 touched by two elements, both slack, becomes orphan index 4.
                if (dense[kv.Key] != kv.Value) continue;
                int j0 = kv.Key - 1; // 0-based joint index
                if (!includeLoaded)
                {
                    // A joint already carrying nodal load in tcCurLoad is not
                    // counted as an orphan.
                    bool hasLoad = false;
                    // tcCurLoad is read with rows as the six load components and columns as
                    // 0-based joints. Out-of-range joints count as unloaded.
                    double[,] curLoad = tcCurLoad;
                    if (curLoad != null && j0 >= 0 && j0 < curLoad.GetLength(1))
                        for (int c = 0; c < 6 && c < curLoad.GetLength(0); ++c)
                            if (curLoad[c, j0] != 0.0) { hasLoad = true; break; }
                    if (hasLoad) continue;
                }
                orphan.Add(j0);
            }
            return orphan;
        }
        /// <summary>
        /// Gives the number of free DOFs the caller may accept as loose because their joints hang
        /// only on slack members. When ID data is missing or out of range, a joint counts as 6.
        /// </summary>
        private int TcOrphanDofs(double[] fac)
        {
            // Free DOFs of orphan joints.
            int n = 0;
            foreach (int j in TcOrphanJoints(fac, false))
            {
                if (IDModifiedMatrix == null || j < 0 || j >= IDModifiedMatrix.GetLength(1))
                { n += 6; continue; }
                for (int a = 0; a < 6; ++a)
                    if (IDModifiedMatrix[a, j] > 0) ++n;
            }
            return n;
        }
        /// <summary>
        /// Applies a unit load on every equation and solves with the current factorization. Soft
        /// DOFs show up as very large responses. Returns null when there are no equations or the
        /// solve throws.
        /// </summary>
        private double[] TcProbe()
        {
            if (NEq <= 0) return null;
            double[] rhs = new double[NEq];
            for (int i = 0; i < NEq; ++i) rhs[i] = 1.0;
            double[] A;
            try { SolveStiffness(rhs, out A); }
            catch (Exception ex) { DiagLog("TC_PROBE failed: " + ex.Message); return null; }
            return A;
        }
        // Signature of a factor set: '1' active, '0' slack, 'r' reduced.
        private static string TcSig(double[] fac)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(fac.Length * 2);
            foreach (double f in fac) sb.Append(f == 1.0 ? '1' : (f == 0.0 ? '0' : 'r'));
            return sb.ToString();
        }
        /// <summary>
        /// Runs only when at least one member is slack. Any factor other than 0, including 1e-6, is
        /// projected to 1. Results are cached by signature for the whole run, so each slack pattern
        /// is probed once. A cached null means no mechanism was found.
        /// </summary>
        private bool TcProbeMechanism(double[] fac, out string where)
        {
            // IDModifiedMatrix tokens are
            // 1-based and sequential across active DOFs, so token-1 indexes the
            // reduced unknown vector exactly.
            where = null;
            if (tcProbeBase == null || NEq <= 0 || IDModifiedMatrix == null) return false;
            bool anyZero = false, anyPartial = false;
            foreach (double f in fac)
            {
                if (f == 0.0) anyZero = true;
                else if (f != 1.0) anyPartial = true;
            }
            if (!anyZero) return false;
            double[] proj = new double[fac.Length];
            for (int i = 0; i < fac.Length; ++i) proj[i] = fac[i] == 0.0 ? 0.0 : 1.0;
            string sig = TcSig(proj);
            string cached;
            if (tcProbeCache.TryGetValue(sig, out cached))
            {
                where = cached;
                return cached != null;
            }
            // The probe runs on the projected factors (slack 0, everything else 1);
            // the original factors are restored afterwards.
            if (anyPartial) TcApplyFactors(proj);
            double[] probe = LastStiffnessFactorizationOk ? TcProbe() : null;
            bool factorFailed = !LastStiffnessFactorizationOk;
            if (anyPartial) TcApplyFactors(fac);   // restore the original factors
            // Joints that hang only on slack members are skipped whether they are loaded or not,
            // because their DOFs are expected to be free.
            HashSet<int> loaded = TcOrphanJoints(proj, true);
            // Every free DOF of the joints that are not orphaned.
            List<int> rowA = new List<int>(), jointA = new List<int>(), dofA = new List<int>();
            int jLim = Math.Min(JointNumber, IDModifiedMatrix.GetLength(1));
            for (int j = 0; j < jLim; ++j)
            {
                if (loaded.Contains(j)) continue;
                for (int dof = 0; dof < 6; ++dof)
                {
                    int r = IDModifiedMatrix[dof, j] - 1;
                    if (r < 0 || r >= NEq) continue;   // pinned/supported DOF
                    rowA.Add(r); jointA.Add(j); dofA.Add(dof);
                }
            }
            string msg = null;
            if (factorFailed) msg = "K_active not factorizable";
            else if (probe != null && rowA.Count > 0)
            {
                // A DOF is soft when its probe response is far above both the median
                // response and its own response under the base stiffness.
                List<double> mags = new List<double>(rowA.Count);
                foreach (int r in rowA) mags.Add(Math.Abs(probe[r]));
                mags.Sort();
                // The median uses the upper middle element. With median m, ratio R and base
                // response b, a DOF is flagged when it exceeds both R*m and R*|b|, or when it is
                // NaN or infinite.
                double median = mags[mags.Count / 2];
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                int nFlag = 0;
                for (int q = 0; q < rowA.Count; ++q)
                {
                    int r = rowA[q];
                    double v = Math.Abs(probe[r]);
                    bool looksLikeMechanism = double.IsNaN(v) || double.IsInfinity(v)
                        || (v > TcProbeRatio * median && v > TcProbeRatio * Math.Abs(tcProbeBase[r]));
                    if (!looksLikeMechanism) continue;
                    if (nFlag < 6)
                        sb.Append((nFlag > 0 ? ", " : "") + "joint " + (jointA[q] + 1) + " dof " + (dofA[q] + 1));
                    ++nFlag;
                }
                // Names at most six DOFs, then "(+n more)". For example, nine hits list six and
                // add "(+3 more)".
                if (nFlag > 0)
                    msg = sb.ToString() + (nFlag > 6 ? " (+" + (nFlag - 6) + " more)" : "");
            }
            // The result is cached even when it is null or the factorization failed, so the same
            // slack pattern is not probed again this run.
            tcProbeCache[sig] = msg;
            DiagLog("TC_PROBE sig=" + sig + " mechanism=" + (msg ?? "none"));
            where = msg;
            return msg != null;
        }
        private double TcElongation(int i)
        {
            // Axial elongation of the member, summed over its elements along each
            // element's local x axis (row 0 of its transformation).
            double elong = 0.0;
            foreach (int e in tcMemberElems[i])
            {
                // Joints are 1-based in the element tables and 0-based as columns of UDispAll.
                // Rows 0 to 2 of UDispAll are the translations. For example, an element along
                // global x with end displacements differing by 0.002 adds 0.002.
                int ni = ElementInode[e] - 1, nj = ElementJnode[e] - 1;
                for (int g = 0; g < 3; ++g)
                    elong += TLineElement[e, 0, g] * (UDispAll[g, nj] - UDispAll[g, ni]);
            }
            return elong;
        }
        /// <summary>
        /// Copies in row-major order. A null input gives an empty array, and the convergence check
        /// then skips the comparison.
        /// </summary>
        private static double[] TcFlatten(double[,] u)
        {
            if (u == null) return new double[0];
            double[] v = new double[u.Length];
            int k = 0;
            foreach (double x in u) v[k++] = x;
            return v;
        }
        /// <summary>
        /// Only members with factor exactly 0 qualify. Tension members use elongation and
        /// compression members use shortening, divided by length. For example, a tension member
        /// with dL -0.001 over 2 scores -0.0005, and a compression member with dL -0.0001 over 1
        /// scores 0.0001 and wins. Returns -1 when none is slack.
        /// </summary>
        private int TcLeastSlack(double[] fac, double[] dL)
        {
            // Among the slack members, the one whose elongation in its allowed
            // direction (per unit length) is the largest.
            int best = -1;
            double bestSlack = double.NegativeInfinity;
            for (int i = 0; i < fac.Length; ++i)
            {
                if (fac[i] != 0.0) continue;
                double slack = (tcFlagStore[tcMembers[i]] == (int)TcKind.Tension
                    ? dL[i] : -dL[i]) / Math.Max(tcLen[i], 1e-30);
                if (slack > bestSlack) { bestSlack = slack; best = i; }
            }
            return best;
        }
        // ---------- TcActiveSet ----------
        // Active-set iteration of the tension/compression-only members for one pattern
        // or combination: fac[i] = 1.0 (active), 0.0 (slack) or 1e-6 (reintroduced).
        private FrameTcCaseResult TcActiveSet(string name, bool isCombo, Action loadAndSolve)
        {
            // The case name, combination flag and init flag are set for the cable code called
            // during the solve.
            cbCaseName = name;
            cbCaseIsCombo = isCombo;
            cbInitDone = false;
            int nMem = tcMembers.Count;
            string who = "TC " + (isCombo ? "combo " : "pattern ") + name + ": ";
            FrameTcCaseResult rec = new FrameTcCaseResult();
            rec.Name = name;
            rec.IsCombination = isCombo;
            rec.Solved = true;
            bool[] active = new bool[nMem];
            bool[] reinit = new bool[nMem];
            bool[] frozen = new bool[nMem];
            int[] toggles = new int[nMem];
            double[] L = new double[nMem];
            double[] pN = new double[nMem];
            double[] fac = new double[nMem];
            for (int i = 0; i < nMem; ++i) { active[i] = true; fac[i] = 1.0; }
            // Start from the all-active factor set.
            if (!TcAllOnes()) TcApplyFactors(fac);
            // The base probe is taken once per run, on the all-active stiffness, and
            // TcProbeMechanism compares every later probe against it.
            if (tcProbeBase == null && LastStiffnessFactorizationOk) tcProbeBase = TcProbe();
            // With no current load, the orphan tests before the first solve treat no joint as
            // loaded.
            tcCurLoad = null;
            // The mechanism count of the all-active stiffness is the allowance every later
            // factorization is measured against.
            int nMech = TcMechCount();
            double[] prevU = null;
            int it = 0;
            bool conv = false, factorOk = false;
            // Each recovery step ends in continue and still uses up an iteration, so
            // reintroductions count against TcMaxIter.
            while (it < TcMaxIter)
            {
                ++it;
                bool same = true;
                for (int i = 0; i < nMem; ++i) if (tcCurFactor[i] != fac[i]) { same = false; break; }
                if (!same) TcApplyFactors(fac);
                // Mechanism recovery: a failed factorization, more mechanism DOFs than the
                // base stiffness plus the orphan joints, or a probe hit reintroduces the
                // least-slack member.
                bool healthy = LastStiffnessFactorizationOk && TcMechCount() <= nMech + TcOrphanDofs(fac);
                string probeHit = null;
                if (healthy) TcProbeMechanism(fac, out probeHit);
                if (!healthy || probeHit != null)
                {
                    // L comes from the previous solve. It is all zeros before the first solve, so
                    // ties go to the lowest member index.
                    int j = TcLeastSlack(fac, L);
                    if (j < 0)
                    {
                        // Ends the loop with conv false. The member results below then come from
                        // the last completed solve.
                        rec.Warnings.Add(who + "stiffness singular with every slack member already reintroduced (mechanism).");
                        DiagLog("TC_WARN " + rec.Warnings[rec.Warnings.Count - 1]);
                        break;
                    }
                    reinit[j] = true;
                    // reinit persists, so while this member stays slack its factor is rebuilt as
                    // 1e-6, not 0, and TcLeastSlack will not pick it again.
                    fac[j] = 1e-6;
                    string how = probeHit != null
                        ? who + "mechanism with the slack members removed (K_active singular; soft DOFs: " + probeHit + "), frame " + tcMembers[j] + " (least slack) reintroduced at 1e-6*EA/L."
                        : who + "K singular, frame " + tcMembers[j] + " reintroduced at 1e-6*EA/L.";
                    rec.Warnings.Add(how);
                    DiagLog("TC_WARN " + how);
                    continue;
                }
                // Applies the case's loads and solves with the current factors. From here factorOk
                // records that at least one solve happened.
                loadAndSolve();
                factorOk = true;
                // Checked again after loading, because loaded joints no longer count as orphans
                // once a current load is set.
                if (TcMechCount() > nMech + TcOrphanDofs(fac))
                {
                    int j = TcLeastSlack(fac, L);
                    if (j >= 0)
                    {
                        reinit[j] = true;
                        fac[j] = 1e-6;
                        string how = who + "K singular (loaded joint without stiffness), frame " + tcMembers[j] + " reintroduced at 1e-6*EA/L.";
                        rec.Warnings.Add(how);
                        DiagLog("TC_WARN " + how);
                        continue;
                    }
                }
                // The axial force is factor times elongation over flexibility, that is
                // fac*EA/L*elongation. For example, flexibility 0.001, elongation -0.002 and
                // factor 1 give N = -2, which is compressive. Infinite flexibility gives 0.
                for (int i = 0; i < nMem; ++i) { L[i] = TcElongation(i); pN[i] = double.IsInfinity(tcFlex[i]) ? 0.0 : fac[i] * L[i] / tcFlex[i]; }
                double maxN = 0.0, maxL = 0.0;
                // maxN covers only fully active members, so slack and 1e-6 members do not scale
                // the force tolerance. maxL covers all members.
                for (int i = 0; i < nMem; ++i) { if (fac[i] == 1.0) maxN = Math.Max(maxN, Math.Abs(pN[i])); maxL = Math.Max(maxL, Math.Abs(L[i]));
                }
                bool changed = false;
                for (int i = 0; i < nMem; ++i)
                {
                    int memberKind = tcFlagStore[tcMembers[i]];
                    double tolN = 1e-6 * maxN + TcAbsFloorN;
                    if (it == 1) DiagLog("TC_IT1 " + name + " frame " + tcMembers[i] + " N=" + pN[i].ToString("R", System.Globalization.CultureInfo.InvariantCulture) + " tolN=" + tolN.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + " flag=" + memberKind + " active=" + active[i]);
                    double tolL = 1e-6 * maxL + 1e-15 * tcLen[i];
                    bool wants = active[i];
                    // Active members drop out when their force has the wrong sign beyond
                    // tolerance. Slack members return when they stretch (tension) or shorten
                    // (compression) beyond tolerance. For example, a slack tension member with L =
                    // 1e-4 above tolL wants to be active.
                    if (active[i])
                    {
                        if (memberKind == (int)TcKind.Tension && pN[i] < -tolN) wants = false;
                        if (memberKind == (int)TcKind.Compression && pN[i] > tolN) wants = false;
                    }
                    else
                    {
                        if (memberKind == (int)TcKind.Tension && L[i] > tolL) wants = true;
                        if (memberKind == (int)TcKind.Compression && L[i] < -tolL) wants = true;
                    }
                    // Frozen members keep their state for the rest of this case.
                    if (wants == active[i] || frozen[i]) continue;
                    // Oscillation guard: a member may toggle at most 3 times within this
                    // active-set search; afterwards it is frozen in its current state.
                    if (toggles[i] >= 3)
                    {
                        frozen[i] = true;
                        string how = who + "frame " + tcMembers[i] + " toggled more than " + 3 + " times; frozen " + (active[i] ? "active" : "slack") + ".";
                        rec.Warnings.Add(how);
                        DiagLog("TC_WARN " + how);
                        continue;
                    }
                    ++toggles[i];
                    active[i] = wants;
                    changed = true;
                }
                // Relative change is sqrt(sum d^2 / sum u^2). For example, displacements (1, 0)
                // after (0.99, 0) give 0.01, which does not meet the 1e-4 limit. A zero new vector
                // gives 0 when nothing changed and infinity when something did.
                double[] prev = TcFlatten(UDispAll);
                double conv_val = 0.0;
                if (prevU != null && prevU.Length == prev.Length)
                {
                    double dd = 0.0, npp = 0.0;
                    for (int i = 0; i < prev.Length; ++i)
                    {
                        double d = prev[i] - prevU[i];
                        dd += d * d;
                        npp += prev[i] * prev[i];
                    }
                    conv_val = npp > 0 ? Math.Sqrt(dd / npp) : (dd > 0 ? double.PositiveInfinity : 0.0);
                }
                prevU = prev;
                // Converged when no member changes state and the displacements are stable.
                if (!changed && (it == 1 || conv_val <= 1e-4))
                { conv = true; break; }
                // The next factor set is 1 for active members, 1e-6 for slack members that were
                // reintroduced, and 0 for the others.
                for (int i = 0; i < nMem; ++i) fac[i] = active[i] ? 1.0 : (reinit[i] ? 1e-6 : 0.0);
            }
            if (!conv)
            {
                string how2 = who + "not converged after " + it + " iteration(s).";
                rec.Warnings.Add(how2);
                DiagLog("TC_WARN " + how2);
            }
            // Converged also requires at least one successful solve, so a break before any load is
            // applied reports false.
            rec.Converged = conv && factorOk;
            rec.Iterations = it;
            rec.Active = new bool[nTcStore + 1];
            rec.Axial = new double[nTcStore + 1];
            rec.Elongation = new double[nTcStore + 1];
            // Frames outside the TC set report active with NaN force and elongation. Slot 0 is
            // unused and set false.
            for (int fr = 1; fr <= nTcStore; ++fr) { rec.Active[fr] = true; rec.Axial[fr] = double.NaN; rec.Elongation[fr] = double.NaN; }
            rec.Active[0] = false;
            // TC members take the state, force and elongation from the last completed iteration.
            for (int j = 0; j < nMem; ++j)
            {
                int fr = tcMembers[j];
                rec.Active[fr] = active[j];
                rec.Axial[fr] = pN[j];
                rec.Elongation[fr] = L[j];
            }
            DiagLog("TC_CASE " + (isCombo ? "combo " : "pattern ") + name + " converged=" + rec.Converged + " iterations=" + it);
            return rec;
        }
    }
}
