/*
 * Turns the stored per-pattern solution states of solved combinations into per-frame station
 * results, joint displacements, reactions and display arrays, and folds component results into
 * max/min envelopes. The rest of the code hands those stored results to the display and design
 * code. TcCaseStations runs the recovery once: it saves model state by reflection, re-runs station
 * recovery at the base pattern, checks that the run repeats exactly, superposes pattern slots plus
 * any nonlinear remainder, restores the state, and finally records a token. TcGuiCombo accepts a
 * combination only while that token is set and results exist, and TcGuiRedirect and the design
 * accessors go through it. The stale checks block display and design commands when an analysis is
 * flagged, no frames are stored and some frame carries a flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    partial class AnalysisModel
    {
        // Recovers the per-frame station results, joint displacements and GUI result arrays of every
        // solved tension/compression combination from the solved base pattern state, then builds the
        // envelopes from their components. All model state touched by the recovery is restored.
        private void TcCaseStations(List<FrameTcCaseResult> cases, List<FrameTcCaseResult> envs)
        {
            // The six result arrays are read below as [frame, slot, station], so ResultValue1
            // gives the frame count from dimension 0 and the station count from dimension 2.
            FrameAnalysisResultsCache frameResults = StructuralModelAnalysisBridge.FrameResults;
            // The base pattern is the one whose solved element forces, displacements and slot are
            // re-run. All three must exist, or the whole recovery is abandoned with a failure
            // text.
            int basePat = tcLastPat;
            // Null means recovery goes ahead. Any text placed here later clears the results of
            // every case and posts a single global warning instead.
            string failure = null;
            if (frameResults == null || frameResults.ResultValue1 == null)
            {
                failure = "no frame station arrays";
            }
            else if (!(basePat >= 0 && tcPatEL.ContainsKey(basePat) && tcPatEL[basePat] != null && tcPatU[basePat] != null)
                || !tcPatSlot.ContainsKey(basePat))
            {
                failure = "no solved pattern state";
            }
            // Read before the guarded block because both the per-case reaction and displacement
            // arrays and the envelope reactions are sized by it.
            int jointCount = StructuralModelAnalysisBridge.GetJointCount();

            if (failure == null)
            {
                // Both counts come from ResultValue1 alone. The other five components are indexed
                // with the same bounds.
                int frameCount = frameResults.ResultValue1.GetLength(0);
                int stationCount = frameResults.ResultValue1.GetLength(2);
                double[][,,] baseArrays = new double[][,,]
                {
                    frameResults.ResultValue1, frameResults.ResultValue2, frameResults.ResultValue3,
                    frameResults.ResultValue4, frameResults.ResultValue5, frameResults.ResultValue6
                };
                // Private copies are taken before any recovery run, so the superposition below
                // reads each pattern slot from the arrays as they stood at entry. A null component
                // stays null and is skipped when stations are built.
                for (int comp = 0; comp < 6; comp++)
                {
                    baseArrays[comp] = baseArrays[comp] == null ? null : (double[,,])baseArrays[comp].Clone();
                }

                // Backups come from three owners: this model, the frame results cache and the
                // static Globals type (null instance). The cache gets long.MaxValue as its long
                // argument and the other two get 4000000. Everything collected is written back by
                // TcRestoreFields in the finally block. The skipped names only feed the log line.
                List<TcArrBk> backups = new List<TcArrBk>();
                List<string> skipped = new List<string>();
                TcBackupFields(this, typeof(AnalysisModel), backups, 4000000L, skipped);
                TcBackupFields(frameResults, frameResults.GetType(), backups, long.MaxValue, skipped);
                TcBackupFields(null, typeof(Globals), backups, 4000000L, skipped);

                // Cloned before any recovery run. These per-pattern slot values are what the
                // display superposition multiplies by the factors. A key whose array is null has
                // no entry, so that key is left out for every case.
                Dictionary<string, double[,,]> guiSnapshot = new Dictionary<string, double[,,]>();
                foreach (string key in TcGuiKeys())
                {
                    double[,,] arr = TcGuiArr(key);
                    if (arr != null) guiSnapshot[key] = (double[,,])arr.Clone();
                }

                // Every writable primitive field of AnalysisModel whose name starts with
                // LastEquilibrium, static or instance, has its value saved here and written back
                // last in the finally block.
                List<KeyValuePair<FieldInfo, object>> equilibriumFields = new List<KeyValuePair<FieldInfo, object>>();
                foreach (FieldInfo field in typeof(AnalysisModel).GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.Name.StartsWith("LastEquilibrium", StringComparison.Ordinal) && field.FieldType.IsPrimitive
                        && !field.IsInitOnly && !field.IsLiteral)
                    {
                        equilibriumFields.Add(new KeyValuePair<FieldInfo, object>(field, field.GetValue(field.IsStatic ? null : this)));
                    }
                }

                // These fields are saved by hand and restored after TcRestoreFields. Their saved
                // values therefore win over anything the reflective restore wrote to the same
                // fields.
                bool savedSnapValid = _recoverSnapValid;
                double[,] savedRsELf = _rsELf;
                int savedLoadPattern = selectedLoadDPattern;
                int savedEslPattern = EslLoadReadPattern;
                double[,] savedUDisp = UDispAll;
                double[,] savedELforce = ELforce;
                double[,] savedEGforce = EGforce;
                CultureInfo inv = CultureInfo.InvariantCulture;

                try
                {
                    // The inner catch turns any exception into failure text and lets the outer
                    // finally still restore state. The failure path below then strips results from
                    // every case, including ones filled earlier in this loop.
                    try
                    {
                        int baseSlot = tcPatSlot[basePat];
                        Dictionary<string, double[,]> baseGui = new Dictionary<string, double[,]>();
                        Dictionary<string, double[,]> repeatGui = new Dictionary<string, double[,]>();
                        // Two identical runs at the base pattern and slot. Each fills its own GUI
                        // dictionary, so the two can be compared key by key.
                        double[][,] baseStations = TcRunStationsAt(basePat, baseSlot, tcPatEL[basePat], tcPatU[basePat], frameCount, stationCount, baseGui);
                        double[][,] repeatStations = TcRunStationsAt(basePat, baseSlot, tcPatEL[basePat], tcPatU[basePat], frameCount, stationCount, repeatGui);

                        // the recovery must be repeatable, otherwise differences against it are meaningless
                        double maxDiff = 0d;
                        for (int comp = 0; comp < 6; comp++)
                        {
                            for (int f = 0; f < frameCount; f++)
                            {
                                for (int s = 0; s < stationCount; s++)
                                {
                                    maxDiff = Math.Max(maxDiff, Math.Abs(baseStations[comp][f, s] - repeatStations[comp][f, s]));
                                }
                            }
                        }
                        // The display arrays are compared too. If only one of the two runs
                        // produced an array for a key, maxDiff becomes infinite.
                        foreach (KeyValuePair<string, double[,]> entry in baseGui)
                        {
                            // A key that the repeat run did not produce makes this indexer throw,
                            // and the catch turns that into a failure.
                            double[,] other = repeatGui[entry.Key];
                            if (entry.Value == null || other == null)
                            {
                                if (entry.Value != other) maxDiff = double.PositiveInfinity;
                            }
                            else
                            {
                                for (int r = 0; r < entry.Value.GetLength(0); r++)
                                {
                                    for (int c = 0; c < entry.Value.GetLength(1); c++)
                                    {
                                        double diff = Math.Abs(entry.Value[r, c] - other[r, c]);
                                        // Written as a negated comparison so that a NaN
                                        // difference, for which every comparison is false, still
                                        // enters. NaN is then stored as infinity, which fails the
                                        // exact check below.
                                        if (!(diff <= maxDiff)) maxDiff = double.IsNaN(diff) ? double.PositiveInfinity : diff;
                                    }
                                }
                            }
                        }
                        DiagLog("TC_STATIONS base pattern " + basePat.ToString() + " slot " + baseSlot.ToString()
                            + " repeat maxdiff=" + maxDiff.ToString("R", inv) + " backed=" + backups.Count.ToString()
                            + " skipped=" + string.Join(",", skipped));
                        // Exact zero is required: even a rounding-level difference between the two
                        // runs aborts recovery for all cases.
                        if (maxDiff != 0d)
                        {
                            throw new InvalidOperationException("station recovery not repeatable (max diff " + maxDiff.ToString("R", inv) + ")");
                        }

                        foreach (FrameTcCaseResult tc in cases)
                        {
                            // Skips null or unsolved cases, cases lacking pattern factors or
                            // solved state, and cases that already hold StationMax. A second call
                            // therefore leaves earlier results in place.
                            if (!(tc != null && tc.Solved && tc.TcPat != null && tc.TcEL != null && tc.TcU != null) || tc.StationMax != null)
                            {
                                continue;
                            }

                            // nonlinear remainder = solved state minus the superposed pattern states
                            double[,] restEL = (double[,])tc.TcEL.Clone();
                            double[,] restU = (double[,])tc.TcU.Clone();
                            // Each pattern in the case must have state, a slot and the same
                            // dimensions as the case. Example: factors {p1: 1.2, p2: 1.6} leave
                            // rest = EL − 1.2·EL(p1) − 1.6·EL(p2), and the same is done for U.
                            bool patternsOk = TcSameDims(restEL, tcPatEL[basePat]) && TcSameDims(restU, tcPatU[basePat]);
                            foreach (KeyValuePair<int, double> pat in tc.TcPat)
                            {
                                if (!patternsOk) break;
                                if (!(tcPatEL.ContainsKey(pat.Key) && tcPatSlot.ContainsKey(pat.Key) && TcSameDims(restEL, tcPatEL[pat.Key]))
                                    || !TcSameDims(restU, tcPatU[pat.Key]))
                                {
                                    patternsOk = false;
                                    break;
                                }
                                TcAxpy(restEL, -pat.Value, tcPatEL[pat.Key]);
                                TcAxpy(restU, -pat.Value, tcPatU[pat.Key]);
                            }
                            // This failure is local to the case: it gets a warning and no station
                            // results, and the loop moves on to the next case.
                            if (!patternsOk)
                            {
                                string warn = "TC " + tc.Name + ": station results not recovered (pattern state missing).";
                                tc.Warnings.Add(warn);
                                DiagLog("TC_WARN " + warn);
                                continue;
                            }

                            // Both remainders are tested for exact zero. When both are zero, the
                            // case is a pure linear combination and reuses the base runs without
                            // another recovery run.
                            bool pureSuperposition = true;
                            for (int r = restEL.GetLowerBound(0); r <= restEL.GetUpperBound(0) && pureSuperposition; r++)
                            {
                                for (int c = restEL.GetLowerBound(1); c <= restEL.GetUpperBound(1); c++)
                                {
                                    if (restEL[r, c] != 0d)
                                    {
                                        pureSuperposition = false;
                                        break;
                                    }
                                }
                            }
                            if (pureSuperposition)
                            {
                                for (int r = restU.GetLowerBound(0); r <= restU.GetUpperBound(0) && pureSuperposition; r++)
                                {
                                    for (int c = restU.GetLowerBound(1); c <= restU.GetUpperBound(1); c++)
                                    {
                                        if (restU[r, c] != 0d)
                                        {
                                            pureSuperposition = false;
                                            break;
                                        }
                                    }
                                }
                            }

                            // By default the state run is the base run itself, so the difference
                            // terms in the display and station sums vanish.
                            double[][,] stateStations = baseStations;
                            Dictionary<string, double[,]> stateGui = baseGui;
                            if (!pureSuperposition)
                            {
                                // Otherwise the base state plus the remainder is recovered at the
                                // base slot. Subtracting the base run later isolates the nonlinear
                                // contribution, which is added on top of the superposed slots.
                                double[,] stateEL = (double[,])tcPatEL[basePat].Clone();
                                TcAxpy(stateEL, 1d, restEL);
                                double[,] stateU = (double[,])tcPatU[basePat].Clone();
                                TcAxpy(stateU, 1d, restU);
                                stateGui = new Dictionary<string, double[,]>();
                                stateStations = TcRunStationsAt(basePat, baseSlot, stateEL, stateU, frameCount, stationCount, stateGui);
                            }

                            // Each display value is the sum of factor × snapshot[row, slot, col]
                            // plus (state − base). Example: factors 1.2 and 1.6 at slot values 10
                            // and 5, state 31 and base 30 give 12 + 8 + 1 = 21.
                            Dictionary<string, double[,]> caseGui = new Dictionary<string, double[,]>();
                            foreach (KeyValuePair<string, double[,]> entry in baseGui)
                            {
                                double[,] baseValue = entry.Value;
                                double[,] stateValue;
                                double[,,] snapshot;
                                if (!(baseValue != null && stateGui.TryGetValue(entry.Key, out stateValue) && stateValue != null
                                    && guiSnapshot.TryGetValue(entry.Key, out snapshot)) || snapshot == null)
                                {
                                    continue;
                                }
                                // The snapshot is [row, slot, col] and the run output is [row,
                                // col]. Rows and columns must agree, and every pattern slot must
                                // lie inside the snapshot, or the key is dropped for this case.
                                bool fits = snapshot.GetLength(0) == baseValue.GetLength(0) && snapshot.GetLength(2) == baseValue.GetLength(1);
                                foreach (KeyValuePair<int, double> pat in tc.TcPat)
                                {
                                    if (tcPatSlot[pat.Key] < 0 || tcPatSlot[pat.Key] >= snapshot.GetLength(1)) fits = false;
                                }
                                if (!fits) continue;
                                double[,] combined = new double[baseValue.GetLength(0), baseValue.GetLength(1)];
                                for (int r = 0; r < combined.GetLength(0); r++)
                                {
                                    for (int c = 0; c < combined.GetLength(1); c++)
                                    {
                                        double sum = 0d;
                                        foreach (KeyValuePair<int, double> pat in tc.TcPat)
                                        {
                                            sum += pat.Value * snapshot[r, tcPatSlot[pat.Key], c];
                                        }
                                        combined[r, c] = sum + (stateValue[r, c] - baseValue[r, c]);
                                    }
                                }
                                caseGui[entry.Key] = combined;
                            }
                            // Max and min share one dictionary because a single case has no range.
                            // The envelope and design code read both.
                            tc.GuiMax = caseGui;
                            tc.GuiMin = caseGui;

                            double[,] nodeReactions;
                            // The reaction display array is laid out [dof, joint] and is
                            // transposed into [joint, dof] with jointCount rows. Joints or dofs
                            // beyond the source array stay zero.
                            if (caseGui.TryGetValue("G:PNodeReactions", out nodeReactions))
                            {
                                double[,] reactions = new double[jointCount, 6];
                                for (int jt = 0; jt < jointCount && jt < nodeReactions.GetLength(1); jt++)
                                {
                                    for (int dof = 0; dof < 6 && dof < nodeReactions.GetLength(0); dof++)
                                    {
                                        reactions[jt, dof] = nodeReactions[dof, jt];
                                    }
                                }
                                tc.JointReactionMax = reactions;
                                tc.JointReactionMin = reactions;
                            }

                            // Output layout is [frame, station, component], unlike the [frame,
                            // slot, station] base arrays. Values use the same factor-times-slot
                            // sum plus the state-minus-base difference as the display arrays.
                            double[,,] stations = new double[frameCount, stationCount, 6];
                            for (int comp = 0; comp < 6; comp++)
                            {
                                if (baseArrays[comp] == null) continue;
                                for (int f = 0; f < frameCount; f++)
                                {
                                    for (int s = 0; s < stationCount; s++)
                                    {
                                        double sum = 0d;
                                        foreach (KeyValuePair<int, double> pat in tc.TcPat)
                                        {
                                            sum += pat.Value * baseArrays[comp][f, tcPatSlot[pat.Key], s];
                                        }
                                        stations[f, s, comp] = sum + (stateStations[comp][f, s] - baseStations[comp][f, s]);
                                    }
                                }
                            }
                            tc.StationMax = stations;
                            tc.StationMin = stations;

                            // Displacements are copied straight from the case's own solved TcU,
                            // not superposed. JointOrder maps a 1-based joint to a 1-based TcU
                            // column. For example, JointOrder[3] = 7 reads column 6 into row 2. A
                            // column outside TcU leaves zeros, and the loop stops at the end of
                            // JointOrder.
                            double[,] displacements = new double[jointCount, 6];
                            for (int jt = 1; jt <= jointCount; jt++)
                            {
                                if (JointOrder == null || jt >= JointOrder.Length) break;
                                int col = JointOrder[jt] - 1;
                                if (col < 0 || col >= tc.TcU.GetLength(1)) continue;
                                for (int dof = 0; dof < 6; dof++)
                                {
                                    displacements[jt - 1, dof] = tc.TcU[dof, col];
                                }
                            }
                            tc.JointDisplacementMax = displacements;
                            tc.JointDisplacementMin = displacements;
                            DiagLog("TC_STATIONS " + tc.Name + (pureSuperposition ? " (pattern state)" : " recovered from the nonlinear state"));
                        }
                    }
                    catch (Exception ex)
                    {
                        failure = "station recovery failed: " + ex.Message;
                    }
                }
                finally
                {
                    // Restore order matters: reflective backups come first, then the hand-saved
                    // fields, then the LastEquilibrium fields. A later restore overrides an
                    // earlier one for the same field.
                    TcRestoreFields(backups);
                    _recoverSnapValid = savedSnapValid;
                    _rsELf = savedRsELf;
                    selectedLoadDPattern = savedLoadPattern;
                    EslLoadReadPattern = savedEslPattern;
                    UDispAll = savedUDisp;
                    ELforce = savedELforce;
                    EGforce = savedEGforce;
                    foreach (KeyValuePair<FieldInfo, object> saved in equilibriumFields)
                    {
                        saved.Key.SetValue(saved.Key.IsStatic ? null : this, saved.Value);
                    }
                }
            }

            // On failure every case loses all four result pairs. Clearing GuiToken makes
            // TcGuiCombo reject every combination, so display and design stop using stored
            // results.
            if (failure != null)
            {
                foreach (FrameTcCaseResult tc in cases)
                {
                    if (tc == null) continue;
                    tc.StationMax = tc.StationMin = null;
                    tc.JointDisplacementMax = tc.JointDisplacementMin = null;
                    tc.JointReactionMax = tc.JointReactionMin = null;
                    tc.GuiMax = tc.GuiMin = null;
                }
                FrameTcResults.GuiToken = null;
                string warn = "TC: combination station / joint results not recovered (" + failure
                    + "); API combination stations fall back to superposed pattern results.";
                FrameTcResults.AddGlobalWarning(warn);
                DiagLog("TC_WARN " + warn);
                return;
            }

            foreach (FrameTcCaseResult env in envs)
            {
                // Envelopes are built only from component cases (leaves), which were filled in the
                // loop above or in an earlier call.
                if (!(env != null && env.Solved && env.TcLeaves != null) || env.TcLeaves.Count == 0) continue;

                bool leavesOk = true;
                foreach (FrameTcCaseResult leaf in env.TcLeaves)
                {
                    // One leaf without station or displacement results is enough to skip the whole
                    // envelope with a warning.
                    if (leaf.StationMax == null || leaf.JointDisplacementMax == null)
                    {
                        leavesOk = false;
                        break;
                    }
                }
                if (!leavesOk)
                {
                    string warn = "TC envelope " + env.Name + ": a component has no station results; envelope stations not built.";
                    env.Warnings.Add(warn);
                    DiagLog("TC_WARN " + warn);
                    continue;
                }

                // Starts from clones of the first leaf and folds in the others element by element.
                // Array sizes come from the first leaf. Example: values 4, −7 and 2 at one station
                // give max 4 and min −7.
                FrameTcCaseResult first = env.TcLeaves[0];
                double[,,] stMax = (double[,,])first.StationMax.Clone();
                double[,,] stMin = (double[,,])first.StationMin.Clone();
                double[,] dispMax = (double[,])first.JointDisplacementMax.Clone();
                double[,] dispMin = (double[,])first.JointDisplacementMin.Clone();
                for (int li = 1; li < env.TcLeaves.Count; li++)
                {
                    FrameTcCaseResult leaf = env.TcLeaves[li];
                    for (int f = 0; f < stMax.GetLength(0); f++)
                    {
                        for (int s = 0; s < stMax.GetLength(1); s++)
                        {
                            for (int comp = 0; comp < 6; comp++)
                            {
                                stMax[f, s, comp] = Math.Max(stMax[f, s, comp], leaf.StationMax[f, s, comp]);
                                stMin[f, s, comp] = Math.Min(stMin[f, s, comp], leaf.StationMin[f, s, comp]);
                            }
                        }
                    }
                    for (int jt = 0; jt < dispMax.GetLength(0); jt++)
                    {
                        for (int dof = 0; dof < 6; dof++)
                        {
                            dispMax[jt, dof] = Math.Max(dispMax[jt, dof], leaf.JointDisplacementMax[jt, dof]);
                            dispMin[jt, dof] = Math.Min(dispMin[jt, dof], leaf.JointDisplacementMin[jt, dof]);
                        }
                    }
                }
                env.StationMax = stMax;
                env.StationMin = stMin;
                env.JointDisplacementMax = dispMax;
                env.JointDisplacementMin = dispMin;

                // The display envelope needs display data in every leaf. Otherwise both
                // dictionaries stay null, and the reaction warning below is issued.
                Dictionary<string, double[,]> guiMax = null;
                Dictionary<string, double[,]> guiMin = null;
                bool guiOk = true;
                foreach (FrameTcCaseResult leaf in env.TcLeaves)
                {
                    if (leaf.GuiMax == null || leaf.GuiMin == null)
                    {
                        guiOk = false;
                        break;
                    }
                }
                if (guiOk)
                {
                    guiMax = new Dictionary<string, double[,]>();
                    guiMin = new Dictionary<string, double[,]>();
                    foreach (KeyValuePair<string, double[,]> entry in first.GuiMax)
                    {
                        bool keyOk = true;
                        foreach (FrameTcCaseResult leaf in env.TcLeaves)
                        {
                            double[,] leafMax, leafMin;
                            // A key is kept only if every leaf has max and min arrays for it with
                            // the first leaf's dimensions. Otherwise that key is silently left out
                            // of the envelope.
                            if (!(leaf.GuiMax.TryGetValue(entry.Key, out leafMax) && leaf.GuiMin.TryGetValue(entry.Key, out leafMin)
                                && TcSameDims(leafMax, entry.Value)) || !TcSameDims(leafMin, entry.Value))
                            {
                                keyOk = false;
                                break;
                            }
                        }
                        if (!keyOk) continue;
                        double[,] valMax = (double[,])entry.Value.Clone();
                        double[,] valMin = (double[,])first.GuiMin[entry.Key].Clone();
                        for (int li = 1; li < env.TcLeaves.Count; li++)
                        {
                            double[,] leafMax = env.TcLeaves[li].GuiMax[entry.Key];
                            double[,] leafMin = env.TcLeaves[li].GuiMin[entry.Key];
                            for (int r = 0; r < valMax.GetLength(0); r++)
                            {
                                for (int c = 0; c < valMax.GetLength(1); c++)
                                {
                                    valMax[r, c] = Math.Max(valMax[r, c], leafMax[r, c]);
                                    valMin[r, c] = Math.Min(valMin[r, c], leafMin[r, c]);
                                }
                            }
                        }
                        guiMax[entry.Key] = valMax;
                        guiMin[entry.Key] = valMin;
                    }
                }
                env.GuiMax = guiMax;
                env.GuiMin = guiMin;

                double[,] reactMaxSrc, reactMinSrc;
                // Envelope reactions come from the folded display reaction arrays and are
                // transposed from [dof, joint] to [joint, dof], as done for single cases.
                if (guiMax != null && guiMax.TryGetValue("G:PNodeReactions", out reactMaxSrc)
                    && guiMin.TryGetValue("G:PNodeReactions", out reactMinSrc))
                {
                    double[,] reactMax = new double[jointCount, 6];
                    double[,] reactMin = new double[jointCount, 6];
                    for (int jt = 0; jt < jointCount && jt < reactMaxSrc.GetLength(1); jt++)
                    {
                        for (int dof = 0; dof < 6 && dof < reactMaxSrc.GetLength(0); dof++)
                        {
                            reactMax[jt, dof] = reactMaxSrc[dof, jt];
                            reactMin[jt, dof] = reactMinSrc[dof, jt];
                        }
                    }
                    env.JointReactionMax = reactMax;
                    env.JointReactionMin = reactMin;
                }
                else
                {
                    string warn = "TC envelope " + env.Name + ": component GUI / reaction results missing; envelope reactions not built.";
                    env.Warnings.Add(warn);
                    DiagLog("TC_WARN " + warn);
                }
                DiagLog("TC_STATIONS envelope " + env.Name + " leaves=" + env.TcLeaves.Count.ToString());
            }

            // Set to one past the highest pattern slot, so TcGuiRedirect's extra slot never
            // overlaps a pattern slot. For example, slots {0, 3, 5} give 6, and no slots give 0.
            tcGuiMinSlot = 0;
            foreach (int slot in tcPatSlot.Values)
            {
                tcGuiMinSlot = Math.Max(tcGuiMinSlot, slot + 1);
            }
            // The token is the live ResultValue1 reference. TcGuiCombo requires it to be non-null,
            // and TcGuiRedirect replaces it when it grows that array.
            FrameTcResults.GuiToken = frameResults.ResultValue1;
        }

        private static IEnumerable<string> TcGuiKeys()
        {
            // Frame-cache keys come first with an "F:" prefix, then Globals keys with "G:".
            // TcGuiMember relies on these prefixes.
            foreach (string key in TcGuiFrameKeys) yield return "F:" + key;
            foreach (string key in TcGuiGlobalKeys) yield return "G:" + key;
        }

        // "F:" keys name members of the frame results cache, "G:" keys static members of Globals.
        private static MemberInfo TcGuiMember(string key, out object owner)
        {
            // Any key not starting with "F:" is treated as a static Globals member. The
            // two-character prefix is cut off, and a field of that name is tried before a
            // property.
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic;
            Type type;
            if (key.StartsWith("F:", StringComparison.Ordinal))
            {
                owner = StructuralModelAnalysisBridge.FrameResults;
                // Without a frame results cache, "F:" keys resolve to no member, and the readers
                // and writers below treat them as absent.
                if (owner == null) return null;
                type = owner.GetType();
                flags |= BindingFlags.Instance;
            }
            else
            {
                owner = null;
                type = typeof(Globals);
                flags |= BindingFlags.Static;
            }
            string name = key.Substring(2);
            MemberInfo member = type.GetField(name, flags);
            if (member == null)
            {
                member = type.GetProperty(name, flags);
            }
            return member;
        }

        /// <summary>
        /// Returns null when the member is missing, is a property that cannot be read, or does not
        /// hold a three-dimensional double array.
        /// </summary>
        private static double[,,] TcGuiArr(string key)
        {
            object owner;
            MemberInfo member = TcGuiMember(key, out owner);
            FieldInfo field = member as FieldInfo;
            if (field != null) return field.GetValue(owner) as double[,,];
            PropertyInfo prop = member as PropertyInfo;
            if (prop != null && prop.CanRead) return prop.GetValue(owner, null) as double[,,];
            return null;
        }

        /// <summary>
        /// Returns true only after a write. A readonly field, a property without a setter or a
        /// missing member gives false.
        /// </summary>
        private static bool TcGuiSet(string key, double[,,] value)
        {
            object owner;
            MemberInfo member = TcGuiMember(key, out owner);
            FieldInfo field = member as FieldInfo;
            if (field != null && !field.IsInitOnly)
            {
                field.SetValue(owner, value);
                return true;
            }
            PropertyInfo prop = member as PropertyInfo;
            if (prop != null && prop.CanWrite)
            {
                prop.SetValue(owner, value, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the plane at one slot into [row, col]. A null source or a slot outside dimension
        /// 1 gives null.
        /// </summary>
        private static double[,] TcSlice(double[,,] source, int slot)
        {
            if (!(source != null && slot >= 0) || slot >= source.GetLength(1)) return null;
            double[,] slice = new double[source.GetLength(0), source.GetLength(2)];
            for (int r = 0; r < slice.GetLength(0); r++)
            {
                for (int c = 0; c < slice.GetLength(1); c++)
                {
                    slice[r, c] = source[r, slot, c];
                }
            }
            return slice;
        }

        /// <summary>
        /// combo1 is a 1-based combination number. Returns the stored case only if results and the
        /// token exist, the combination resolves, and the case is solved with a non-empty display
        /// max.
        /// </summary>
        private static FrameTcCaseResult TcGuiCombo(int combo1)
        {
            if (FrameTcResults.FrameCount <= 0 || FrameTcResults.GuiToken == null) return null;
            FrameAnalysisResultsCache frameResults = StructuralModelAnalysisBridge.FrameResults;
            if (frameResults == null || frameResults.ResultValue1 == null) return null;
            if (combo1 < 1 || combo1 > LoadsCombination.Number) return null;
            StructuralLoadCombination combo = LoadsStoreAccess.EnsureLoadCombination(combo1);
            if (combo == null) return null;
            FrameTcCaseResult tc = FrameTcResults.Get(combo.Name, true);
            if (!(tc != null && tc.Solved && tc.GuiMax != null && tc.GuiMin != null) || tc.GuiMax.Count == 0) return null;
            return tc;
        }

        /// <summary>
        /// Any exception during the lookup is reported as not being an envelope.
        /// </summary>
        internal static bool TcGuiIsEnvelope(int combo1)
        {
            try
            {
                FrameTcCaseResult tc = TcGuiCombo(combo1);
                return tc != null && tc.IsEnvelope;
            }
            catch
            {
                return false;
            }
        }

        // Writes the solved combination into an extra slot of the GUI result arrays and
        // redirects the display to that single slot.
        internal static bool TcGuiRedirect(int combo1, int kind, int maxmin, ref int n, int[] any, int[] anyj, double[] factor)
        {
            try
            {
                // With stale results the display is blocked. Returning true with n = 0 tells the
                // caller the request was handled and there is nothing to draw.
                if (TcResultsStale())
                {
                    TcStaleBlock();
                    n = 0;
                    return true;
                }
                FrameTcCaseResult tc = TcGuiCombo(combo1);
                // Index 1 of any and factor, and of anyj when given, is written below, so each
                // needs at least two entries. Returning false leaves the caller on its normal
                // path.
                if (!(tc != null && any != null && factor != null && any.Length >= 2 && factor.Length >= 2)
                    || anyj != null && anyj.Length < 2)
                {
                    return false;
                }

                // Picks the first load case whose Type is not 2. It is required only when anyj is
                // supplied, and none found gives false.
                int loadCase = 0;
                for (int h = 1; h <= LoadsCase.Number; h++)
                {
                    if (LoadsStoreAccess.EnsureLoadCase(h).Type != 2)
                    {
                        loadCase = h;
                        break;
                    }
                }
                if (anyj != null && loadCase == 0) return false;

                // The extra slot lies beyond all cases, modes and pattern slots. Example: 4 cases,
                // 6 modes and a minimum slot of 5 give slot 6, and arrays shorter than 7 in
                // dimension 1 are grown to 7.
                int slot = Math.Max(Math.Max(Globals.CasesNumberAll, Modals.ModesNumberAll), tcGuiMinSlot);
                if (slot < 1) slot = 1;

                foreach (KeyValuePair<string, double[,]> entry in tc.GuiMax)
                {
                    double[,,] arr = TcGuiArr(entry.Key);
                    // Arrays already long enough are used in place. Otherwise every existing value
                    // is copied into a larger array that replaces the member.
                    if (arr == null || slot < arr.GetLength(1)) continue;
                    double[,,] grown = new double[arr.GetLength(0), slot + 1, arr.GetLength(2)];
                    for (int a = 0; a < arr.GetLength(0); a++)
                    {
                        for (int b = 0; b < arr.GetLength(1); b++)
                        {
                            for (int c = 0; c < arr.GetLength(2); c++)
                            {
                                grown[a, b, c] = arr[a, b, c];
                            }
                        }
                    }
                    if (!TcGuiSet(entry.Key, grown)) return false;
                    // The token follows the replaced ResultValue1 so it keeps pointing at the live
                    // array.
                    if (entry.Key == "F:ResultValue1") FrameTcResults.GuiToken = grown;
                }

                // With kind nonzero, maxmin 0 picks the value of larger magnitude, 2 picks min and
                // anything else picks max. With kind 0, maxmin 1 picks min and anything else picks
                // max.
                int mode;
                if (kind != 0)
                {
                    if (maxmin == 0) mode = 0;
                    else if (maxmin == 2) mode = -1;
                    else mode = 1;
                }
                else
                {
                    mode = maxmin == 1 ? -1 : 1;
                }

                foreach (KeyValuePair<string, double[,]> entry in tc.GuiMax)
                {
                    double[,,] arr = TcGuiArr(entry.Key);
                    double[,] minValue;
                    if (!(arr != null && tc.GuiMin.TryGetValue(entry.Key, out minValue) && slot < arr.GetLength(1)
                        && arr.GetLength(0) == entry.Value.GetLength(0)) || arr.GetLength(2) != entry.Value.GetLength(1))
                    {
                        continue;
                    }
                    for (int r = 0; r < arr.GetLength(0); r++)
                    {
                        for (int c = 0; c < arr.GetLength(2); c++)
                        {
                            double vMax = entry.Value[r, c];
                            double vMin = minValue[r, c];
                            // Example with mode 0: max 3 and min −5 write −5, because |−5| ≥ |3|.
                            // A tie keeps the max value.
                            arr[r, slot, c] = mode > 0 ? vMax : mode < 0 ? vMin : Math.Abs(vMax) >= Math.Abs(vMin) ? vMax : vMin;
                        }
                    }
                }

                // One entry is reported: any[1] is the 1-based index of the extra slot, with
                // factor 1.
                n = 1;
                any[1] = slot + 1;
                factor[1] = 1d;
                if (anyj != null) anyj[1] = loadCase;
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal static bool TcUiQuiet()
        {
            try
            {
                // Quiet when the UI is silent or the headless variable equals "1". An exception
                // also counts as quiet.
                return IsSilentUi() || Environment.GetEnvironmentVariable("AMS_DEV_HEADLESS") == "1";
            }
            catch
            {
                return true;
            }
        }

        internal static bool TcModelHasFlags()
        {
            // Frames are numbered 1 to the current frame count. Any nonzero flag makes the model
            // count as flagged.
            for (int count = StructuralModelAnalysisBridge.GetFrameCount(), frame = 1; frame <= count; frame++)
            {
                if (FrameTcFlags.Get(frame) != 0) return true;
            }
            return false;
        }

        internal static bool TcResultsStale()
        {
            try
            {
                // Stale means an analysis is marked done, no frames are stored and at least one
                // frame is flagged. An exception counts as not stale.
                return Myglobals.IfAnalysis == 1 && FrameTcResults.FrameCount <= 0 && TcModelHasFlags();
            }
            catch
            {
                return false;
            }
        }

        internal static void TcOnProjectOpened(List<string> warnings)
        {
            try
            {
                // Clears stored results and resets the shown flag, so TcStaleBlock can show its
                // message again for this project. Every exception here is swallowed.
                FrameTcResults.Clear();
                tcStaleShown = false;
                if (!TcResultsStale()) return;
                FrameTcResults.AddGlobalWarning(TcStaleText);
                DiagLog(TcStaleText);
                // The stale text is passed back to the caller's warning list only in non-quiet
                // mode. The global warning and the log line are added either way.
                if (warnings != null && !TcUiQuiet()) warnings.Add(TcStaleText);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike TcStaleBlock, this warns on every blocked command rather than once per project.
        /// </summary>
        internal static bool TcMenuBlocked()
        {
            if (!TcResultsStale()) return false;
            DiagLog("TC_STALE: design command blocked");
            if (!TcUiQuiet())
            {
                try
                {
                    UiLang.MsgWarn(TcStaleText, TcStaleText, TcStaleText);
                }
                catch
                {
                }
            }
            return true;
        }

        /// <summary>
        /// True if any combination from 1 to the current count passes TcGuiCombo. Any exception
        /// gives false.
        /// </summary>
        internal static bool TcColumnNoteActive()
        {
            try
            {
                if (FrameTcResults.FrameCount <= 0) return false;
                for (int c = 1; c <= LoadsCombination.Number; c++)
                {
                    if (TcGuiCombo(c) != null) return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Adds or removes the note suffix on the form title as needed, so repeated calls never
        /// stack the note. A null title is treated as empty.
        /// </summary>
        internal static void TcColumnNoteApply(Form f, bool comboMode)
        {
            try
            {
                if (f == null) return;
                string text = f.Text ?? "";
                bool hasNote = text.EndsWith(TcColumnNoteText);
                bool wantNote = comboMode && TcColumnNoteActive();
                if (wantNote && !hasNote)
                {
                    f.Text = text + TcColumnNoteText;
                }
                else if (!wantNote && hasNote)
                {
                    f.Text = text.Substring(0, text.Length - TcColumnNoteText.Length);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The message appears at most once until TcOnProjectOpened resets tcStaleShown. The block
        /// itself applies on every call while results are stale.
        /// </summary>
        internal static bool TcStaleBlock()
        {
            if (!TcResultsStale()) return false;
            if (!tcStaleShown && !TcUiQuiet())
            {
                tcStaleShown = true;
                try
                {
                    UiLang.MsgWarn(TcStaleText, TcStaleText, TcStaleText);
                }
                catch
                {
                }
            }
            return true;
        }

        internal static bool TcDesignSolved(int combo1)
        {
            try
            {
                return TcGuiCombo(combo1) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// maxmin 1 reads the min dictionary and any other value reads max. A missing case or key,
        /// or an index out of range, returns 0, the same as a true zero.
        /// </summary>
        internal static double TcDesignValue(int combo1, int maxmin, string key, int i, int j)
        {
            try
            {
                FrameTcCaseResult tc = TcGuiCombo(combo1);
                double[,] values;
                if (tc == null || !(maxmin == 1 ? tc.GuiMin : tc.GuiMax).TryGetValue(key, out values) || values == null) return 0d;
                if (!(i >= 0 && j >= 0 && i < values.GetLength(0)) || j >= values.GetLength(1)) return 0d;
                return values[i, j];
            }
            catch
            {
                return 0d;
            }
        }

        /// <summary>
        /// Copies the overlapping rectangle of the display reaction array, still in its [dof,
        /// joint] layout, into the caller's array. Cells outside the overlap are left untouched.
        /// </summary>
        internal static bool TcDesignReactions(int combo1, int maxmin, double[,] into)
        {
            try
            {
                FrameTcCaseResult tc = TcGuiCombo(combo1);
                double[,] values;
                if (tc == null || into == null
                    || !(maxmin == 1 ? tc.GuiMin : tc.GuiMax).TryGetValue("G:PNodeReactions", out values) || values == null)
                {
                    return false;
                }
                int rows = Math.Min(into.GetLength(0), values.GetLength(0));
                int cols = Math.Min(into.GetLength(1), values.GetLength(1));
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < cols; c++)
                    {
                        into[r, c] = values[r, c];
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
