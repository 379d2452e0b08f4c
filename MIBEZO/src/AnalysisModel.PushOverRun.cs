/*
 * Runs a pushover analysis: it scales a load pattern step by step, re-solves the frame model,
 * softens frame-end moment releases where end moments reach plastic capacity, and records a
 * capacity curve of monitored displacement against load. pushOver prepares section fiber and
 * moment-curvature data, sizes the result buffers to the number of saved states, and solves the
 * unscaled pattern. It then takes an optional seed step and loops in displacement or force control
 * before saving results. CheckMP scans beams and columns after a solve and calls ApplySoftHingeEnd
 * for each yielding end and axis. ApplySoftHingeEnd lowers the release stiffness, raises ThereIsMP
 * and pushOverStiffnessDirty, and records the worst performance level per frame end and per hinge
 * station.
 */
using System;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Order matters here: stress-strain curves come before fibers, fibers before
        /// moment-curvature, and hinge station maps and the modal pattern are built before any
        /// solve. The loop state is PushOverAmplifyFactor, which scales the load,
        /// selectedLoadDPattern, the result slot being written, and stepn, the last recorded slot.
        /// </summary>
        private void pushOver()
        {
            // Every monitor displacement read in this method uses this direction.
            var DisplacementDir = PushOver.DisplacementDir;
            #region Steps
            var fiberModel = new FrameConcreteDesignModel();
            // Stored in a field so the section results stay reachable after this method returns.
            pushOverFiberModel = fiberModel;
            // The moment-curvature pass reads the materials' stress-strain curves.
            Globals.CalculateStressStrainDiagrams();
            // Fibers are built first because the moment-curvature pass that follows works on each
            // section's fibers.
            fiberModel.CalculateAllSectionsFibers();
            fiberModel.CalculateAllSectionsMomentCurvature();
            BuildPushHingeStationMaps();
            var MaxDisplacement = PushOver.MaxDisplacement;
            // A zero or negative target falls back to 100 in the units of the monitor readout.
            if (MaxDisplacement < 0.000001) MaxDisplacement = 100;
            PushOverLoad = PushOver.LoadPattern;
            BuildPushOverModalPattern();

            var IncreacementFactor = PushOver.IncreacementFactor;
            var MaxIteration = PushOver.MaxIteration;
            var stepn = 0;

            // Clears the hinge-change flag and marks the stiffness dirty before the first solve of
            // this run.
            ThereIsMP = 0;
            pushOverStiffnessDirty = true;
            var Jointnumber = 0;

            // The hinge-level arrays are read either by store frame or by analysis element, both
            // 1-based, so they are sized to the larger count plus one.
            var hingeLevelLen = Math.Max(ElementNumberALL, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount()) + 1;
            Globals.PushHingeLevelI = new int[hingeLevelLen];
            Globals.PushHingeLevelJ = new int[hingeLevelLen];
            // The per-step buffers are dropped here and sized again by
            // EnsurePushHingeLevelStepBuffers once the state count is known.
            Globals.PushHingeLevelIByStep = null;
            Globals.PushHingeLevelJByStep = null;
            // These shared counters and the summary are reset so values from an earlier run do not
            // carry over.
            Globals.PushHingeCountIO = 0;
            Globals.PushHingeCountLS = 0;
            Globals.PushHingeCountCP = 0;
            Globals.PushHingeCountCollapse = 0;
            Globals.PushPerfOk = false;
            Globals.PushPerfSummary = "";
            // Mode 0 keeps only two states: slot 0 for the initial solve and slot 1, which each
            // later recorded step overwrites.
            var resultsSavedModeCurve = PushOver.ResultsSavedMode == 0;
            var savePosOnly = PushOver.SavePositiveDispOnly != 0;
            // The minimum is at least 2 and the maximum is at least the minimum, but the maximum
            // is capped by PDeltaScratchPattern. For example, Min 0, Max 50 and a cap of 30 give 2
            // and 30.
            var curveMinStates = Math.Max(2, PushOver.MinSavedStates);
            var curveMaxStates = Math.Max(curveMinStates, PushOver.MaxSavedStates);
            if (curveMaxStates > PDeltaScratchPattern) curveMaxStates = PDeltaScratchPattern;
            if (resultsSavedModeCurve)
            {
                curveMinStates = 2;
                curveMaxStates = 2;
            }
            // Repairs the case where the cap pushed the maximum below the minimum. For example,
            // Min 40, Max 50 and a cap of 30 end as 30 and 30.
            if (curveMinStates > curveMaxStates) curveMinStates = curveMaxStates;

            // Curve arrays are indexed by result slot, from 0 to curveMaxStates - 1.
            Globals.ForcePush = new double[curveMaxStates];
            Globals.BaseShearPush = new double[curveMaxStates];
            EnsurePushHingeLevelStepBuffers(hingeLevelLen, curveMaxStates);
            Globals.LoadFactorPush = new double[curveMaxStates];
            Globals.DispalcementPush = new double[curveMaxStates];
            // Steps temporarily equals the full capacity so the result arrays below are large
            // enough; it is reset to the used slot count at the end.
            PushOver.Steps = curveMaxStates;

            var FrameLength = 0.000;
            // Frames are 1-based. The loop finds the longest frame and the largest part count
            // among all frames.
            for (var i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                if (FrameLength < MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(i)) FrameLength = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(i);
                if (FramePartsN[i] > Jointnumber) Jointnumber = FramePartsN[i];
            }
            // Number of stations on the longest frame at spacing AnalisesSecDis, plus one for the
            // far end. For example, length 5000 at spacing 500 gives 10 + 1 = 11.
            FrameLength = Math.Ceiling((FrameLength / Frame.AnalisesSecDis)) + 1;
            // The previous station count is only a lower bound, so the count can grow here but
            // never shrinks.
            var OldFrame_AnalisesSecNumbers = Frame.AnalisesSecNumbers;
            var maxAggStations = ComputeMaxAggregatedFrameStations();
            Frame.AnalisesSecNumbers = Math.Max(OldFrame_AnalisesSecNumbers, Math.Max((int)FrameLength, Jointnumber));
            Frame.AnalisesSecNumbers = Math.Max(Frame.AnalisesSecNumbers, maxAggStations);

            // The bridge results are sized [frame, station]; the ResultValue arrays are sized
            // [frame, step slot, station], each dimension with one extra entry for 1-based
            // indices.
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1 = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2 = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3 = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4 = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5 = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6 = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7 = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8 = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9 = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7L = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8L = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9L = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount() + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];

            // The local result arrays use the same layout but are indexed by analysis element,
            // whose count may differ from the frame count.
            ResultValue1 = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue2 = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue3 = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue4 = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue5 = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue6 = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue7 = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue8 = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue9 = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue7L = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue8L = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue9L = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue7LR = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue8LR = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];
            ResultValue9LR = new double[ElementNumberALL + 1, PushOver.Steps + 1, Frame.AnalisesSecNumbers + 1];

            // Distributed- and point-load tables are reallocated per element with PreCheckMaxCases
            // entries, which empties them before the first solve.
            LoadDDistance1 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDDistance2 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDDistance3 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDDistance4 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDValue1 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDValue2 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDValue3 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDValue4 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDUniform = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDDirection = new int[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDType = new int[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDNumber = new int[ElementNumberALL + 1];

            LoadPDistance = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadPValue = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadPDirection = new int[ElementNumberALL + 1, PreCheckMaxCases];
            LoadPType = new int[ElementNumberALL + 1, PreCheckMaxCases];
            LoadPNumber = new int[ElementNumberALL + 1];
            #endregion

            // The first solve uses the unscaled pattern (factor 1) written into slot 0, which is
            // the baseline state of the curve.
            PushOverAmplifyFactor = 1;
            selectedLoadDPattern = 0;
            CalculateEveryThing(stepn);

            // If the first stiffness factorization fails, one state is saved and the run ends,
            // still marking the buffers as pushover results.
            if (!LastStiffnessFactorizationOk)
            {
                PushOver.Steps = 1;
                SaveResaultsPushOver();
                ResultsBuffersKind = 1;
                return;
            }

            // Slot 0 of the curve holds the baseline state.
            RecordPushCurvePoint(stepn);

            EnsurePushOverMpCaches();

            // Clears hinge rotation state from any earlier run: yield rotations are set to -1 and
            // plastic rotations to 0, for both ends and both bending axes.
            for (var i = 0; i < pushThetaY33I.Length; i++)
            {
                pushThetaY33I[i] = pushThetaY33J[i] = pushThetaY22I[i] = pushThetaY22J[i] = -1;
                pushThetaP33I[i] = pushThetaP33J[i] = pushThetaP22I[i] = pushThetaP22J[i] = 0;
            }
            RefreshPushOverColumnMp();

            GetFirstValues();

            // This is the highest writable slot.
            var lastPoint = curveMaxStates - 1;
            var maxIncExtract = MaxIteration;
            // The increment count is clamped to 1..200. For example, 0 becomes 1 and 500 becomes
            // 200.
            maxIncExtract = Math.Min(Math.Max(maxIncExtract, 1), 200);
            // Hinge refinement passes per increment are clamped to 1..12.
            var hingeIterations = Math.Min(Math.Max(PushOver.MaxIterationMp, 1), 12);
            // Passed as the second argument of PushOverAdvanceToDisplacement in the main passes;
            // the retry passes pass 4 instead.
            var convTol = 8;
            // The increment factor is a percentage, defaulting to 1 when it is not positive and
            // capped at 20.
            double pushFactorUnit = IncreacementFactor > 0 ? IncreacementFactor : 1.0;
            if (pushFactorUnit > 20.0) pushFactorUnit = 20.0;
            // Fractional factor step for force control, at least 0.01. For example, 2% gives 0.02.
            var factorUnit = Math.Max(pushFactorUnit / 100.0, 0.01);
            // The displacement step is the larger of the percentage share and a fortieth of the
            // target. For example, with a target of 200 at 2%, the shares are 4 and 5, so the step
            // is 5.
            var dispStep = Math.Max(MaxDisplacement * (pushFactorUnit / 100.0), MaxDisplacement / 40.0);
            // With several saved states, the step is capped so the target can be reached within
            // the minimum state count. For example, a target of 200 with 11 states caps the step
            // at 20.
            if (!resultsSavedModeCurve && curveMinStates > 2)
            {
                var maxStep = MaxDisplacement / Math.Max(curveMinStates - 1, 1);
                if (dispStep > maxStep) dispStep = maxStep;
            }
            // A floor of 0.1 prevents vanishing steps on small targets.
            if (dispStep < 0.1) dispStep = 0.1;
            // The displacement tolerance is 0.2% of the target, with a floor of 0.05. For example,
            // a target of 200 gives 0.4.
            var dispTol = Math.Max(0.05, MaxDisplacement * 0.002);
            // ControlType 1 drives the load factor toward target displacements; any other value
            // grows the factor linearly per increment.
            var controlTypeDisp = PushOver.ControlType == 1;
            {
                // Seed step. If the baseline already overshoots the target, the factor is scaled
                // down to hit it. Otherwise, when startvalue exceeds 1 and the target is still
                // ahead, a first jump is taken before the main loop.
                var monitorJ0 = ResolvePushMonitorJoint();
                var d0 = ReadPushMonitorDispMm(monitorJ0, DisplacementDir);
                // Proportional scale-down. For example, d0 = 250 with a target of 200 multiplies
                // the factor by 0.8, then re-solves, refines up to 4 passes and overwrites slot 0.
                if (d0 > MaxDisplacement && d0 > 1e-9)
                {
                    PushOverAmplifyFactor *= MaxDisplacement / d0;
                    CalculateEveryThing(stepn);
                    PushOverApplyHingeRefine(Math.Min(hingeIterations, 4));
                    RecordPushCurvePoint(0);
                }
                else if (startvalue > 1.0001 && d0 < MaxDisplacement - dispTol)
                {
                    // The jump is the smaller of startvalue and 98% of the ratio needed to reach
                    // the target, and never below 1. For example, d0 = 10, target 200 and
                    // startvalue 5 give scaleDisp 20 and scale 5. With d0 near zero, scaleDisp is
                    // startvalue itself.
                    var scaleDisp = d0 > 1e-9 ? (MaxDisplacement / d0) : startvalue;
                    var scale = Math.Min(startvalue, Math.Max(1.0, scaleDisp * 0.98));
                    if (scale > 1.0001)
                    {
                        // Curve mode writes to slot 1, or to slot 0 when only one slot exists;
                        // otherwise the seed uses the next slot.
                        var iSeed = resultsSavedModeCurve ? Math.Min(1, lastPoint) : stepn + 1;
                        selectedLoadDPattern = iSeed;
                        // Cleared so that only hinge state changes from this step set it, to 1 or
                        // 2, inside ApplySoftHingeEnd.
                        ThereIsSave = 0;
                        // The target is d0 times the scale, capped at the overall target; when d0
                        // is near zero it falls back to a quarter of the target.
                        var dTarget = Math.Min(MaxDisplacement, d0 > 1e-9 ? Math.Min(d0 * scale, MaxDisplacement) : Math.Min(MaxDisplacement * 0.25, MaxDisplacement));
                        if (controlTypeDisp)
                        {
                            // The scale is the starting guess that PushOverAdvanceToDisplacement
                            // corrects toward dTarget.
                            PushOverAmplifyFactor = scale;
                            PushOverAdvanceToDisplacement(dTarget, convTol, dispTol);
                            PushOverApplyHingeRefine(hingeIterations);
                            // A shorter second pass runs when hinges changed the stiffness or the
                            // displacement is still more than dispTol off the target.
                            if (pushOverStiffnessDirty || ThereIsMP == 1 || Math.Abs(ReadPushMonitorDispMm(ResolvePushMonitorJoint(), DisplacementDir) - dTarget) > dispTol)
                            {
                                PushOverAdvanceToDisplacement(dTarget, 4, dispTol);
                                PushOverApplyHingeRefine(Math.Min(4, hingeIterations));
                            }
                        }
                        else
                        {
                            PushOverAmplifyFactor = scale;
                            CalculateEveryThing(stepn);
                            PushOverApplyHingeRefine(hingeIterations);
                        }
                        var cur0 = ReadPushMonitorDispMm(ResolvePushMonitorJoint(), DisplacementDir);
                        // In positive-only mode outside curve mode, a state is recorded only if it
                        // moved beyond the displacement in the current slot.
                        var record0 = !savePosOnly || resultsSavedModeCurve || cur0 > Globals.DispalcementPush[stepn] + 1e-6;
                        if (record0)
                        {
                            stepn = iSeed;
                            RecordPushCurvePoint(stepn);
                            var cur0b = ReadPushMonitorDispMm(ResolvePushMonitorJoint(), DisplacementDir);
                            // An overshoot beyond 2% of the target is scaled back proportionally
                            // and the slot is rewritten.
                            if (cur0b > MaxDisplacement * 1.02 && cur0b > 1e-9)
                            {
                                PushOverAmplifyFactor *= MaxDisplacement / cur0b;
                                CalculateEveryThing(0);
                                RecordPushCurvePoint(stepn);
                            }
                        }
                    }
                }
            }

            // pre holds the last displacement that counted as a real change; the stall check
            // measures against it.
            var pre = Globals.DispalcementPush[stepn];
            var same = 0;
            // Main loop: each pass sets a new load factor, solves, refines hinges, and possibly
            // records one slot.
            for (var i = 1; i <= maxIncExtract; i++)
            {
                var curTop = ReadPushMonitorDispMm(ResolvePushMonitorJoint(), DisplacementDir);
                // Stops once within dispTol of the target.
                if (curTop >= MaxDisplacement - dispTol) break;
                // In multi-state mode the loop also ends when no free slot remains.
                if (!resultsSavedModeCurve && !(stepn < lastPoint)) break;

                // Curve mode reuses slot 1 on every increment; otherwise the slot after the last
                // recorded one is used.
                var iNext = resultsSavedModeCurve ? Math.Min(1, lastPoint) : (stepn + 1);
                if (iNext > lastPoint) break;
                selectedLoadDPattern = iNext;
                ThereIsSave = 0;
                if (controlTypeDisp)
                {
                    // The next target is the current displacement plus dispStep, capped at the
                    // overall target. The factor is scaled by target over current, clamped to
                    // 0.2..4. For example, current 10 with step 5 gives target 15 and ratio 1.5.
                    // At zero displacement the factor is instead set to max(startvalue, 1) +
                    // factorUnit * i.
                    var dTarget2 = Math.Min(MaxDisplacement, Math.Max(curTop, 1e-6) + dispStep);
                    if (Math.Abs(curTop) > 1e-9)
                    {
                        var ratio2 = dTarget2 / curTop;
                        if (ratio2 > 4.0) ratio2 = 4.0;
                        if (ratio2 < 0.2) ratio2 = 0.2;
                        PushOverAmplifyFactor *= ratio2;
                    }
                    else
                        PushOverAmplifyFactor = Math.Max(startvalue, 1.0) + factorUnit * i;
                    // Keeps the factor above CbPdTol so later ratio scaling never works from zero
                    // or a negative value.
                    if (PushOverAmplifyFactor < CbPdTol) PushOverAmplifyFactor = CbPdTol;
                    // The loop stops only when the advance fails together with a failed
                    // factorization; an unconverged advance on a good factorization carries on.
                    if (!PushOverAdvanceToDisplacement(dTarget2, convTol, dispTol) && !LastStiffnessFactorizationOk)
                        break;
                    PushOverApplyHingeRefine(hingeIterations);
                    if (pushOverStiffnessDirty || ThereIsMP == 1 || Math.Abs(ReadPushMonitorDispMm(ResolvePushMonitorJoint(), DisplacementDir) - dTarget2) > dispTol)
                    {
                        PushOverAdvanceToDisplacement(dTarget2, 4, dispTol);
                        PushOverApplyHingeRefine(Math.Min(4, hingeIterations));
                    }
                }
                else
                {
                    // Force control sets the factor absolutely, not cumulatively. For example,
                    // startvalue 1 with factorUnit 0.02 gives 1.06 at i = 3.
                    PushOverAmplifyFactor = startvalue + factorUnit * i;
                    CalculateEveryThing(0);
                    // A failed factorization ends the loop before refinement works on an invalid
                    // solution.
                    if (!LastStiffnessFactorizationOk)
                        break;
                    PushOverApplyHingeRefine(hingeIterations);
                }

                var cur = ReadPushMonitorDispMm(ResolvePushMonitorJoint(), DisplacementDir);
                // The same 2% overshoot correction as the seed step, applied before deciding
                // whether to record.
                if (cur > MaxDisplacement * 1.02 && cur > 1e-9)
                {
                    PushOverAmplifyFactor *= MaxDisplacement / cur;
                    CalculateEveryThing(0);
                    cur = ReadPushMonitorDispMm(ResolvePushMonitorJoint(), DisplacementDir);
                }
                // A state is recorded in curve mode, outside positive-only mode, when the
                // displacement grew by more than 1e-6, or when the target was reached.
                var newPoint = cur > Globals.DispalcementPush[stepn] + 1e-6;
                var reachedTarget = cur >= MaxDisplacement - dispTol;
                var shouldRecord = resultsSavedModeCurve || !savePosOnly || newPoint || reachedTarget;
                if (shouldRecord)
                {
                    // stepn advances only when a slot is written, so an unrecorded increment
                    // leaves stepn behind selectedLoadDPattern.
                    stepn = iNext;
                    RecordPushCurvePoint(stepn);
                }
                if (reachedTarget) break;
                if (!LastStiffnessFactorizationOk)
                    break;

                // Changes smaller than max(TcAbsFloorN, 10% of dispTol) count as stalled. Because
                // pre only moves on a real change, slow creep adds up against one reference. Seven
                // stalled increments in a row end the loop.
                if (Math.Abs(cur - pre) < Math.Max(TcAbsFloorN, dispTol * 0.1)) same++;
                else
                {
                    same = 0;
                    pre = cur;
                }
                if (same > 6)
                    break;
            }

            // The final slot is 1 in curve mode; otherwise it is the later of the last recorded
            // slot and the last slot written to, clamped to 0..lastPoint. Recording it again
            // stores the state left by the final solve.
            var finalPatternIdx = resultsSavedModeCurve ? Math.Min(1, lastPoint) : Math.Max(stepn, selectedLoadDPattern);
            if (finalPatternIdx < 0) finalPatternIdx = 0;
            if (finalPatternIdx > lastPoint) finalPatternIdx = lastPoint;
            selectedLoadDPattern = finalPatternIdx;
            RecordPushCurvePoint(finalPatternIdx);

            stepn = finalPatternIdx;
            // Steps now equals the number of slots in use, replacing the capacity set during
            // allocation.
            PushOver.Steps = stepn + 1;
            // The performance summary is built before the results are saved.
            FinalizePushOverAsce41Performance();
            SaveResaultsPushOver();
            ResultsBuffersKind = 1;
        }

        /// <summary>
        /// Applies one softened hinge to one end (isI) about one axis (isM33). The new release
        /// stiffness is Mp / Mabs times the current release, or a near-zero value once the plastic
        /// rotation passes capacity. releaseCaseArrSlot is that end's stored state: 1 for softened,
        /// 2 for past capacity. The method returns early when Mp is below CbPdTol or the frame end
        /// does not allow a soft hinge.
        /// </summary>
        private void ApplySoftHingeEnd(int elem1, bool isI, bool isM33, double Mabs, double Mp, double RMax,
            double stiffness0, double PushOverMpAccuracy, double LP, bool isColumn, double axialRatio,
            ref int releaseCaseArrSlot)
        {
            if (Mp < CbPdTol) return;
            if (!PushFrameEndAllowsSoftHinge(elem1, isI, isM33)) return;

            // Without an assigned hinge property, columns use table 1, beams table 0, and strength
            // drops after capacity. A named catalog property overrides DropAfterE.
            var propAssign = PushFindFrameEndHinge(elem1, isI, isM33);
            var autoTable = propAssign != null ? propAssign.AutoTable : (isColumn ? 1 : 0);
            var dropAfterE = propAssign == null || propAssign.DropAfterE != 0;
            MIBEZO.Classes.StructuralFrameHingeProperty catalogProp = null;
            if (propAssign != null && !string.IsNullOrWhiteSpace(propAssign.PropertyName))
                catalogProp = MIBEZO.Classes.FrameHingePropertyCatalog.FindByName(propAssign.PropertyName);
            if (catalogProp != null) dropAfterE = catalogProp.DropAfterE != 0;

            // The current release value serves three purposes: the fallback rotation divisor, the
            // base stiffness for the new value, and the previous value for the change test. A
            // value of -1 means the base falls back to stiffness0.
            var releaseStrengthMoment = isM33
                ? (isI ? FrameElement[elem1].ReleaseMoment33I : FrameElement[elem1].ReleaseMoment33J)
                : (isI ? FrameElement[elem1].ReleaseMoment22I : FrameElement[elem1].ReleaseMoment22J);

            // --- Step 1: Calculate ASCE 41 plastic rotation via plastic chord geometry ---
            double rI33, rJ33, rI22, rJ22;
            var haveChordRot = PushOverTryChordRotations(elem1, out rI33, out rJ33, out rI22, out rJ22);
            var thetaMoment = 0.0;
            if (haveChordRot)
                thetaMoment = isM33
                    ? (isI ? rI33 : rJ33)
                    : (isI ? rI22 : rJ22);
            else if (releaseStrengthMoment > 0)
                thetaMoment = Mp / releaseStrengthMoment;
            // The rotation is passed in and then read back, so thetaP is the accumulated value and
            // not this solve's value alone.
            PushOverUpdatePlasticRotation(elem1, isI, isM33, thetaMoment);
            var thetaP = PushOverPlasticRotation(elem1, isI, isM33);
            // When no plastic rotation has accumulated, thetaP is estimated as |Mp / release| -
            // |Mp / stiffness0|, floored at 0. For example, Mp 100, release 50 and stiffness0 200
            // give 2 - 0.5 = 1.5.
            if (thetaP < 1e-18 && releaseStrengthMoment > 0)
                thetaP = Math.Max(0, Math.Abs(Mp / releaseStrengthMoment) - Math.Abs(Mp / Math.Max(stiffness0, CbPdTol)));

            // Capacity comes from RMax unless a softening catalog property supplies a positive
            // vyMod. Catalog moment or interacting properties switch classification to their own
            // acceptance limits.
            var thetaCap = PushOverAsce41.PlasticRotationCapacity(RMax, isColumn);
            double aMod = 0, bMod = 0, ieMod = 0, vyMod = 0;
            var catalogPa = false;
            if (catalogProp != null && catalogProp.SoftensFlexure)
            {
                catalogProp.GetAcceptanceRadians(out aMod, out bMod, out ieMod, out vyMod);
                if (vyMod > CbPdTol) thetaCap = vyMod;
                catalogPa = catalogProp.IsMomentDof || catalogProp.IsInteracting;
            }
            var fiberHit = thetaP > thetaCap ? 1 : 0;

            // Callers pass Mabs as at least Mp, so this ratio is at most 1 and then capped at the
            // accuracy fraction. For example, Mp 100 with |M| 125 gives 0.8.
            var catalogFactor = Mp / Math.Max(Mabs, CbPdTol);
            if (catalogFactor > PushOverMpAccuracy) catalogFactor = PushOverMpAccuracy;
            var stiffness1 = releaseStrengthMoment;
            if (stiffness1 == -1) stiffness1 = stiffness0;
            var newKp = catalogFactor * stiffness1;
            var releaseCase = 1;
            // Past capacity, the release drops to zero, or to 5% of the softened value when
            // strength does not drop, but never below 1e-6 times |stiffness0|.
            if (fiberHit == 1)
            {
                newKp = dropAfterE ? 0 : Math.Max(newKp * 0.05, 1e-6 * Math.Abs(stiffness0));
                releaseCase = 2;
            }

            var prevReleaseMoment = releaseStrengthMoment;

            // The release is rewritten when the case changes, when the stored value is negative,
            // or when the new value differs by more than 2% of stiffness0. For example, stiffness0
            // 1000 gives a threshold of 20.
            var needRelease = releaseCaseArrSlot != releaseCase ||
                              prevReleaseMoment < 0 ||
                              Math.Abs(newKp - prevReleaseMoment) > Math.Max(1e-9, 0.02 * Math.Abs(stiffness0));
            if (needRelease)
            {
                // These flags tell the driver that hinges changed and the stiffness must be
                // re-formed before the next solve.
                ThereIsMP = 1;
                pushOverStiffnessDirty = true;
                if (isM33)
                {
                    if (isI) FrameElement[elem1].ReleaseMoment33I = newKp;
                    else FrameElement[elem1].ReleaseMoment33J = newKp;
                }
                else
                {
                    if (isI) FrameElement[elem1].ReleaseMoment22I = newKp;
                    else FrameElement[elem1].ReleaseMoment22J = newKp;
                }
                // ThereIsSave is set only on a case change: 1 on entering the softened state, 2 on
                // passing capacity.
                if (releaseCaseArrSlot != releaseCase)
                {
                    if (fiberHit == 0) ThereIsSave = 1;
                    if (fiberHit == 1) ThereIsSave = 2;
                }
                releaseCaseArrSlot = releaseCase;
            }

            var storeFrame = ResolveAnalysisElemStoreFrame(elem1);
            var baseI = isI;
            if (pushHingeSubdivided && Globals.PushHingeStationCount > 0 &&
                Globals.PushHingeStationStoreFrame != null && Globals.PushHingeStationRelS != null)
            {
                var caseRelNorm = isI ? 0.0 : 1.0;
                var bestD = 1e9;
                var bestSi = -1;
                for (var si = 0; si < Globals.PushHingeStationCount; si++)
                {
                    if (Globals.PushHingeStationStoreFrame[si] != storeFrame) continue;
                    var r = Globals.PushHingeStationRelS[si];
                    var d = isI ? r : (1.0 - r);
                    if (d < bestD)
                    {
                        bestD = d;
                        caseRelNorm = r;
                        bestSi = si;
                    }
                }
                baseI = caseRelNorm <= 0.5;
                if (bestSi >= 0 && Globals.PushHingeStationLevel != null && bestSi < Globals.PushHingeStationLevel.Length)
                {
                    // Station levels only rise: each solve keeps the worse of the stored and the
                    // new level, with a floor of 1.
                    var classLevelStn = catalogPa
                        ? PushOverAsce41.ClassifyRotationFromProperty(thetaP, fiberHit == 1, aMod, bMod, ieMod, vyMod)
                        : PushOverAsce41.ClassifyRotation(thetaP, thetaCap, fiberHit == 1, isColumn, axialRatio, autoTable);
                    if (classLevelStn < 1) classLevelStn = 1;
                    if (classLevelStn > Globals.PushHingeStationLevel[bestSi])
                        Globals.PushHingeStationLevel[bestSi] = classLevelStn;
                }
            }
            // Per-frame levels are indexed by store frame when one exists, else by element, and
            // are skipped when the index is outside the array.
            var levelArr = baseI ? Globals.PushHingeLevelI : Globals.PushHingeLevelJ;
            var levelIdx = storeFrame > 0 ? storeFrame : elem1;
            if (levelArr != null && levelIdx < levelArr.Length)
            {
                var classLevel = catalogPa
                    ? PushOverAsce41.ClassifyRotationFromProperty(thetaP, fiberHit == 1, aMod, bMod, ieMod, vyMod)
                    : PushOverAsce41.ClassifyRotation(thetaP, thetaCap, fiberHit == 1, isColumn, axialRatio, autoTable);
                // A formed hinge always registers at least level 1, even before the first
                // acceptance limit.
                if (classLevel < 1) classLevel = 1;
                if (classLevel > levelArr[levelIdx]) levelArr[levelIdx] = classLevel;
            }
        }

        /// <summary>
        /// After <see cref="CalculateEveryThing"/>, checks the M22/M33 end moments of beams and columns
        /// against their plastic moment capacity and softens the rotational release at yielding ends.
        /// </summary>
        private void CheckMP()
        {
            // Cleared on every pass so that only ends changed in this pass raise it again.
            ThereIsMP = 0;
            EnsurePushOverMpCaches();

            // Converts the percentage to a fraction. For example, 90 becomes 0.9.
            var MpAccuracy = PushOver.MpAccuracy / 100.0;

            // The stiffness and reaction arrays are 0-based by element, while the element tables
            // and hinge caches use elem1 = i + 1.
            for (var i = 0; i < ElementNumberALL; i++)
            {
                var legacyTypeCM = FrameElement[i + 1].LegacyType;
                // Only legacy types 1 and 2 are checked, and type 2 is treated as a column.
                if (legacyTypeCM != 1 && legacyTypeCM != 2) continue;

                var elem1 = i + 1;
                var isColumn = legacyTypeCM == 2;
                var axialRatio = pushElemAxialRatio[elem1];

                // The reference stiffness for each end and axis is four times the diagonal
                // rotational entry: local DOFs 5 and 11 for M33, 4 and 10 for M22.
                var stiffness0I33 = KLineElement_L0[i, 5, 5] * 4;
                var stiffness0J33 = KLineElement_L0[i, 11, 11] * 4;
                var stiffness0I22 = KLineElement_L0[i, 4, 4] * 4;
                var stiffness0J22 = KLineElement_L0[i, 10, 10] * 4;

                // The I-end reaction is negated so both ends share one sign convention. A positive
                // moment selects the positive capacity and rotation limit, and any other value
                // selects the negative ones.
                var mI33 = -FrameNodeReactionsL[i, 5];
                var mJ33 = FrameNodeReactionsL[i, 11];
                var mpI33 = mI33 > 0 ? pushElemMp33Pos[elem1] : pushElemMp33Neg[elem1];
                var mpJ33 = mJ33 > 0 ? pushElemMp33Pos[elem1] : pushElemMp33Neg[elem1];
                var rMaxI33 = mI33 > 0 ? pushElemRMax33Pos[elem1] : pushElemRMax33Neg[elem1];
                var rMaxJ33 = mJ33 > 0 ? pushElemRMax33Pos[elem1] : pushElemRMax33Neg[elem1];
                var absI33 = Math.Abs(mI33);
                var absJ33 = Math.Abs(mJ33);

                var mI22 = -FrameNodeReactionsL[i, 4];
                var mJ22 = FrameNodeReactionsL[i, 10];
                var mpI22 = mI22 > 0 ? pushElemMp22Pos[elem1] : pushElemMp22Neg[elem1];
                var mpJ22 = mJ22 > 0 ? pushElemMp22Pos[elem1] : pushElemMp22Neg[elem1];
                var rMaxI22 = mI22 > 0 ? pushElemRMax22Pos[elem1] : pushElemRMax22Neg[elem1];
                var rMaxJ22 = mJ22 > 0 ? pushElemRMax22Pos[elem1] : pushElemRMax22Neg[elem1];
                var absI22 = Math.Abs(mI22);
                var absJ22 = Math.Abs(mJ22);

                // An end yields outright if either axis exceeds its Mp by more than 1.0. Otherwise
                // it yields only if both capacities exist and the elliptical interaction holds.
                // For example, |M33| = 100.5 against Mp 100 is not an outright yield.
                var yieldI = mpI33 > CbPdTol || mpI22 > CbPdTol;
                if (yieldI && !(mpI33 > CbPdTol && absI33 - mpI33 > 1.0) &&
                    !(mpI22 > CbPdTol && absI22 - mpI22 > 1.0))
                    yieldI = mpI33 > CbPdTol && mpI22 > CbPdTol && PushOverAsce41.EllipticalYield(absI22, mpI22, absI33, mpI33);

                if (yieldI)
                {
                    // Utilization per axis, 0 where no capacity exists.
                    var uminI33 = mpI33 < CbPdTol ? 0.0 : absI33 / mpI33;
                    var uminI22 = mpI22 < CbPdTol ? 0.0 : absI22 / mpI22;
                    // An axis forms a hinge at a ratio of 1 or more, or at 0.95 or more when it
                    // dominates. Ties favor M33 because it uses >= where M22 uses >. For example,
                    // 0.96 on both axes forms only M33. When neither axis forms, the larger ratio
                    // is chosen.
                    var formI33 = mpI33 > CbPdTol && (uminI33 >= 1.0 || uminI33 >= uminI22 && uminI33 >= 0.95);
                    var formI22 = mpI22 > CbPdTol && (uminI22 >= 1.0 || uminI22 > uminI33 && uminI22 >= 0.95);
                    if (!formI33 && !formI22)
                    {
                        if (uminI33 >= uminI22) formI33 = mpI33 > CbPdTol;
                        else formI22 = mpI22 > CbPdTol;
                    }
                    // Mabs is passed as at least Mp so the softening ratio inside stays at or
                    // below 1. The ref slot is this end and axis's stored release case.
                    if (formI33)
                        ApplySoftHingeEnd(elem1, true, true, Math.Max(absI33, mpI33), mpI33, rMaxI33,
                            stiffness0I33, MpAccuracy, 215, isColumn, axialRatio, ref MomentICase[elem1]);
                    if (formI22)
                        ApplySoftHingeEnd(elem1, true, false, Math.Max(absI22, mpI22), mpI22, rMaxI22,
                            stiffness0I22, MpAccuracy, 215, isColumn, axialRatio, ref Moment22ICase[elem1]);
                }

                var yieldJ = mpJ33 > CbPdTol || mpJ22 > CbPdTol;
                if (yieldJ && !(mpJ33 > CbPdTol && absJ33 - mpJ33 > 1.0) &&
                    !(mpJ22 > CbPdTol && absJ22 - mpJ22 > 1.0))
                    yieldJ = mpJ33 > CbPdTol && mpJ22 > CbPdTol && PushOverAsce41.EllipticalYield(absJ22, mpJ22, absJ33, mpJ33);

                if (yieldJ)
                {
                    var uminJ33 = mpJ33 < CbPdTol ? 0.0 : absJ33 / mpJ33;
                    var uminJ22 = mpJ22 < CbPdTol ? 0.0 : absJ22 / mpJ22;
                    var formJ33 = mpJ33 > CbPdTol && (uminJ33 >= 1.0 || uminJ33 >= uminJ22 && uminJ33 >= 0.95);
                    var formJ22 = mpJ22 > CbPdTol && (uminJ22 >= 1.0 || uminJ22 > uminJ33 && uminJ22 >= 0.95);
                    if (!formJ33 && !formJ22)
                    {
                        if (uminJ33 >= uminJ22) formJ33 = mpJ33 > CbPdTol;
                        else formJ22 = mpJ22 > CbPdTol;
                    }
                    if (formJ33)
                        ApplySoftHingeEnd(elem1, false, true, Math.Max(absJ33, mpJ33), mpJ33, rMaxJ33,
                            stiffness0J33, MpAccuracy, 215, isColumn, axialRatio, ref MomentJCase[elem1]);
                    if (formJ22)
                        ApplySoftHingeEnd(elem1, false, false, Math.Max(absJ22, mpJ22), mpJ22, rMaxJ22,
                            stiffness0J22, MpAccuracy, 215, isColumn, axialRatio, ref Moment22JCase[elem1]);
                }
            }
        }
    }
}
