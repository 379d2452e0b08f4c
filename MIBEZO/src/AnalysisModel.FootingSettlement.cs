/*
 * Runs the footing settlement stage of the analysis and counts load cases and modes for the global
 * tallies. FootingAnalys switches off every non-"Settlement" load pattern. It then repeats
 * settlement passes through forFootingDesigner, copying each result into the [joint, pattern]
 * workspace arrays and calling ArrangeLoads, until the per-footing settlement stops changing or
 * the cycle limit is hit. Afterwards it clears the settlement loads and Z translations, zeroes
 * NodeAssignedD and restores each pattern's Exists flag. If enabled, it then recomputes masses on
 * the displaced geometry and runs a P-delta solve in PDeltaScratchPattern.
 */
using Model = MIBEZO.Core.Model;
using MIBEZO.Classes;
using System;
using System.Linq;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Each load pattern adds its Asce DirNum directions, at least 1, to CasesNumberAll, and
        /// each Type 2 load case adds one more. Type 1 cases are counted as modal cases and their
        /// mode counts are summed. Example: three patterns with DirNum 0, 2 and 1 give 1+2+1 = 4,
        /// so PatternsNumberAll = 4, and two Type 2 cases make CasesNumberAll = 6.
        /// </summary>
        private static void GetCases()
        {
            Globals.CasesNumberAll = 0;
            for (int i = 1; i <= Loads.Number; i++)
            {
                StructuralQuakeAsce s = Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce;
                // The raised value is written back into the stored pattern, so a DirNum of 0 or
                // less is changed to 1 in the model as well as in the count.
                if (s.DirNum < 1) s.DirNum = 1;
                Globals.CasesNumberAll += s.DirNum;
            }
            // Taken before Type 2 cases are added, so it holds only the pattern-direction total.
            Globals.PatternsNumberAll = Globals.CasesNumberAll;

            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if(Model.LoadsStoreAccess.EnsureLoadCase(i).Type == 2) Globals.CasesNumberAll++;
            }

            Modals.NumberAll = 0;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if(Model.LoadsStoreAccess.EnsureLoadCase(i).Type == 1) Modals.NumberAll++;
            }
            // One slot per Type 1 case, indexed from 0 in the order those cases appear. New int
            // elements start at zero and are incremented below.
            Modals.responcesInModalN = new int[Modals.NumberAll];

            Modals.ModesNumberAll = 0;
            // Starts at -1 so the first Type 1 case gets index 0, the same zero-based numbering
            // that Type 2 cases use in ModalCase.
            int iModal = -1;
            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                if (Model.LoadsStoreAccess.EnsureLoadCase(i).Type == 1)
                {
                    iModal = iModal + 1;
                    int x = 0;
                    // ModMethod 0 takes ModMax as the mode count. ModMethod 1 takes ModMax + x1 -
                    // 1. Any other ModMethod leaves x at 0 and adds no modes.
                    if (Model.LoadsStoreAccess.EnsureLoadCase(i).ModMethod == 0)
                    {
                        x = Model.LoadsStoreAccess.EnsureLoadCase(i).ModMax;
                    }
                    if (Model.LoadsStoreAccess.EnsureLoadCase(i).ModMethod == 1)
                    {
                        int x1 = 0;
                        // Counts applied loads (1-based) that have LoadType 1 and a LoadName from
                        // 1 through 6; other names add nothing. Example: ModMax 12 with three such
                        // loads gives 12 + 3 - 1 = 14 modes.
                        for (int ii = 1; ii <= Model.LoadsStoreAccess.EnsureLoadCase(i).LoadsAppliedN; ii++)
                        {
                            if (Model.LoadsStoreAccess.EnsureLoadCase(i).LoadType[ii] == 1)
                            {
                                if (Model.LoadsStoreAccess.EnsureLoadCase(i).LoadName[ii] == 1) x1 = x1 + 1;
                                if (Model.LoadsStoreAccess.EnsureLoadCase(i).LoadName[ii] == 2) x1 = x1 + 1;
                                if (Model.LoadsStoreAccess.EnsureLoadCase(i).LoadName[ii] == 3) x1 = x1 + 1;
                                if (Model.LoadsStoreAccess.EnsureLoadCase(i).LoadName[ii] == 4) x1 = x1 + 1;
                                if (Model.LoadsStoreAccess.EnsureLoadCase(i).LoadName[ii] == 5) x1 = x1 + 1;
                                if (Model.LoadsStoreAccess.EnsureLoadCase(i).LoadName[ii] == 6) x1 = x1 + 1;
                            }
                        }
                        x = Model.LoadsStoreAccess.EnsureLoadCase(i).ModMax + x1 - 1;
                    }
                    Modals.ModesNumberAll = Modals.ModesNumberAll + x;
                    // Scans every load case again and counts the Type 2 cases whose ModalCase
                    // equals this modal case's zero-based index.
                    for (int ii = 1; ii <= LoadsCase.Number; ii++)
                    {
                        if (Model.LoadsStoreAccess.EnsureLoadCase(ii).Type == 2)
                        {
                            if (Model.LoadsStoreAccess.EnsureLoadCase(ii).ModalCase == iModal)
                            {
                                Modals.responcesInModalN[iModal] = Modals.responcesInModalN[iModal] + 1;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The body runs only when findFootings reports at least one footing and at least one
        /// pattern has Type "Settlement". Pattern Exists flags are changed for the run and restored
        /// before the dynamic step.
        /// </summary>
        public void FootingAnalys()
        {

            // Set to 1 if any pattern (zero-based i maps to pattern number i+1) has Type
            // "Settlement".
            int TypeOfPreLoad = 0;
            for (int i = 0; i < Loads.Number; i++)
            {
                if (Model.LoadsStoreAccess.EnsureLoadPattern(i + 1).Type == "Settlement")
                    TypeOfPreLoad = 1;
            }
            // Must run before the check below because it sets FootingNumber, which gates the whole
            // settlement stage.
            forFootingDesigner.findFootings();

            if (forFootingDesigner.FootingNumber > 0 & TypeOfPreLoad == 1)
            {
                // Defaults and the results reset come before the cycle loop, which reads
                // LastSettlementMm on its first pass. If that array is null then, the first cycle
                // compares against zeros.
                forFootingDesigner.EnsureSettlementDefaults();
                forFootingDesigner.ClearSettlementResults();

                // Slot 0 is unused; slots 1..Loads.Number keep each pattern's Exists value so it
                // can be written back after the settlement cycles.
                int[] Existp = new int[Loads.Number + 1];
                for (int i = 1; i <= Loads.Number; i++)
                    Existp[i] = Model.LoadsStoreAccess.EnsureLoadPattern(i).Exists;

                // While the cycles run, only Settlement patterns keep their Exists value; all
                // others are set to 0.
                for (int i = 0; i < Loads.Number; i++)
                {
                    if (Model.LoadsStoreAccess.EnsureLoadPattern(i + 1).Type != "Settlement")
                        Model.LoadsStoreAccess.EnsureLoadPattern(i + 1).Exists = 0;
                }

                // With useScSi the cycle runs a pass with hala 1 when CaculateSi is 1 and a pass
                // with hala 2 when CaculateSc is 1, each followed by ArrangeLoads. Otherwise it
                // runs one pass with hala 0. If useScSi is set but both flags are 0, a cycle runs
                // no pass.
                bool useScSi = forFootingDesigner.CaculateScSiByOrder == 1;
                bool iterate = forFootingDesigner.IterativeFootingAnalyse == 1;
                // Without iteration exactly one cycle runs, whatever SettlementMaxCycles holds.
                int maxCycles = iterate ? forFootingDesigner.SettlementMaxCycles : 1;
                double tolMm = forFootingDesigner.SettlementTolMm;
                int cycles = 0;
                bool converged = false;
                double maxDelta = 0.0;

                // Each cycle snapshots the previous settlements, runs the passes, then measures
                // the largest change to decide whether to stop.
                for (int outer = 0; outer < maxCycles; outer++)
                {
                    int n = forFootingDesigner.FootingNumber;
                    // 1-based per-footing settlements from before this cycle. At most min(n,
                    // Length - 1) entries are copied; any later slots stay 0.
                    double[] prev = new double[n + 1];
                    if (forFootingDesigner.LastSettlementMm != null)
                    {
                        int m = Math.Min(n, forFootingDesigner.LastSettlementMm.Length - 1);
                        for (int z = 1; z <= m; z++) prev[z] = forFootingDesigner.LastSettlementMm[z];
                    }

                    if (useScSi)
                    {
                        if (forFootingDesigner.CaculateSi == 1)
                        {
                            ApplyFootingSettlementPass(1);
                            ArrangeLoads();
                        }
                        if (forFootingDesigner.CaculateSc == 1)
                        {
                            ApplyFootingSettlementPass(2);
                            ArrangeLoads();
                        }
                    }
                    else
                    {
                        ApplyFootingSettlementPass(0);
                        ArrangeLoads();
                    }

                    cycles++;

                    // delta is the largest absolute change between cur and prev over results
                    // 1..LastSettlementResultCount, with a missing current entry read as 0.
                    // Example: prev 10.0 and 4.0, cur 10.6 and 3.5 give changes 0.6 and 0.5, so
                    // delta = 0.6.
                    double delta = 0.0;
                    int resultCount = forFootingDesigner.LastSettlementResultCount;
                    for (int z = 1; z <= resultCount; z++)
                    {
                        double cur = forFootingDesigner.LastSettlementMm != null && z < forFootingDesigner.LastSettlementMm.Length
                            ? forFootingDesigner.LastSettlementMm[z]
                            : 0.0;
                        double absDelta = Math.Abs(cur - prev[z]);
                        if (absDelta > delta) delta = absDelta;
                    }
                    maxDelta = delta;
                    // Published every cycle, so the designer holds the latest cycle count and
                    // change even while the loop continues.
                    forFootingDesigner.LastSettlementCycles = cycles;
                    forFootingDesigner.LastSettlementMaxDeltaMm = maxDelta;

                    // In non-iterative mode the single cycle is always marked converged.
                    if (!iterate)
                    {
                        converged = true;
                        break;
                    }
                    // The first cycle (outer 0) is never accepted, because prev then holds values
                    // from before this run. Example with tolMm 0.5: delta 0.6 starts another cycle
                    // and delta 0.3 stops. Reaching maxCycles without passing leaves converged
                    // false.
                    if (outer > 0 && delta <= tolMm)
                    {
                        converged = true;
                        break;
                    }
                }

                // Written again after the loop, so the stored values hold even when no cycle runs
                // (maxCycles of 0 or less gives 0 cycles and 0 change).
                forFootingDesigner.LastSettlementCycles = cycles;
                forFootingDesigner.LastSettlementMaxDeltaMm = maxDelta;
                // The result is 0 only when iterating ran out of cycles without meeting the
                // tolerance; otherwise it is 1.
                forFootingDesigner.LastSettlementConverged = converged ? 1 : (iterate ? 0 : 1);
                forFootingDesigner.UpdateDifferentialStats();

                // After the settlement loads are cleared, each Settlement pattern's Z translation
                // is also set to zero, both in the model and in the workspace column l (zero-based
                // pattern index).
                ClearFootingSettlementLoads();
                for (int l = 0; l < Loads.Number; l++)
                {
                    if (Model.LoadsStoreAccess.EnsureLoadPattern(l + 1).Type == "Settlement")
                    {
                        for (int k = 1; k <= Model.StructuralModelAnalysisBridge.GetJointCount(); k++)
                        {
                            Model.StructuralModelAnalysisBridge.SetTranslationZ(k, l, 0.0);
                            JointTranslationZ[k, l] = 0.0;
                        }
                    }
                }

                // NodeAssignedD rows are 0-based over JointNumber joints; all six columns are
                // zeroed.
                for (int i = 0; i < JointNumber; i++)
                {
                    NodeAssignedD[i, 0] = 0;
                    NodeAssignedD[i, 1] = 0;
                    NodeAssignedD[i, 2] = 0;
                    NodeAssignedD[i, 3] = 0;
                    NodeAssignedD[i, 4] = 0;
                    NodeAssignedD[i, 5] = 0;
                }

                // Restores the Exists values saved in Existp, undoing the settlement-only switch
                // made before the cycles.
                for (int i = 1; i <= Loads.Number; i++)
                    Model.LoadsStoreAccess.EnsureLoadPattern(i).Exists = Existp[i];

                // UpdateForMass recomputes joint masses on the displaced geometry and then
                // restores the geometry; MakePDeltaLoadsF then solves with the vertical
                // displacements in the scratch pattern.
                if (forFootingDesigner.IncludeInDynamic == 1)
                {
                    UpdateForMass();
                    MakePDeltaLoadsF();
                }
            }
        }

        /// <summary>
        /// For each Settlement pattern whose Exists is 1 or 2, asks the designer for settlements
        /// using the zero-based pattern index and hala. It then copies every joint's data for that
        /// pattern (joints 1-based) into the workspace force, moment, translation and rotation
        /// arrays. The `|` evaluates both Exists reads.
        /// </summary>
        private void ApplyFootingSettlementPass(int hala)
        {
            for (int l = 0; l < Loads.Number; l++)
            {
                if (Model.LoadsStoreAccess.EnsureLoadPattern(l + 1).Exists == 1 | Model.LoadsStoreAccess.EnsureLoadPattern(l + 1).Exists == 2)
                {
                    if (Model.LoadsStoreAccess.EnsureLoadPattern(l + 1).Type == "Settlement")
                    {
                        forFootingDesigner.CalculateAllForDisplacements(l, hala);
                        for (int k = 1; k <= Model.StructuralModelAnalysisBridge.GetJointCount(); k++)
                        {
                            Model.StructuralModelAnalysisBridge.CopyJointPatternToWorkspace(k, l, JointPowerX, JointPowerY, JointPowerZ, JointMomentXX, JointMomentYY, JointMomentZZ, JointTranslationX, JointTranslationY, JointTranslationZ, JointRotationX, JointRotationY, JointRotationZ);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds each Settlement pattern as a scaled sum of the patterns named in its rows. Joint
        /// forces, moments, translations and rotations are added into workspace column l. Frame
        /// distributed, point and temperature loads of each named pattern are copied into pattern l
        /// with their magnitudes times the row's scale factor.
        /// </summary>
        private void MakeFootingSettlementLoads()
        {
            for (int l = 0; l < Loads.Number; l++)
            {
                if (Model.LoadsStoreAccess.EnsureLoadPattern(l + 1).Type == "Settlement")
                {
                    int RowNoOfDPatternUse = Model.LoadsStoreAccess.EnsureLoadPattern(l + 1).NumberRow;
                    int[] DPatternForSettlement = new int[RowNoOfDPatternUse + 1];
                    double[] SFactorforSettlement = new double[RowNoOfDPatternUse + 1];
                    // Rows are 1-based. The first pattern whose Name matches gives a zero-based
                    // index. If no name matches, the row keeps index 0 and scale factor 0.
                    for (int i = 1; i <= RowNoOfDPatternUse; i++)
                    {
                        string stname1 = Model.LoadsStoreAccess.EnsureLoadPattern(l + 1).LoadName[i];
                        for (int i1 = 1; i1 <= Loads.Number; i1++)
                        {
                            if (Model.LoadsStoreAccess.EnsureLoadPattern(i1).Name == stname1)
                            {
                                DPatternForSettlement[i] = i1 - 1;
                                SFactorforSettlement[i] = Model.LoadsStoreAccess.EnsureLoadPattern(l + 1).ScaleFactor[i];
                                break;
                            }
                        }
                    }


                    // The pattern's own joint data is loaded first; only JointPowerZ is zeroed, so
                    // vertical force comes only from the named patterns. Every other component
                    // adds onto the copied values.
                    for (int l1 = 1; l1 <= Model.StructuralModelAnalysisBridge.GetJointCount(); l1++)
                    {
                        Model.StructuralModelAnalysisBridge.CopyJointPatternToWorkspace(l1, l, JointPowerX, JointPowerY, JointPowerZ, JointMomentXX, JointMomentYY, JointMomentZZ, JointTranslationX, JointTranslationY, JointTranslationZ, JointRotationX, JointRotationY, JointRotationZ);
                        JointPowerZ[l1, l] = 0;
                    }
                    for (int i = 1; i <= RowNoOfDPatternUse; i++)
                    {
                        int j = DPatternForSettlement[i];
                        double SFactor = SFactorforSettlement[i];

                        for (int l1 = 1; l1 <= Model.StructuralModelAnalysisBridge.GetJointCount(); l1++)
                        {
                            Model.StructuralModelAnalysisBridge.GetJointLoadForcesMomentsForAnalysis(l1, j, out double tempPowerX, out double tempPowerY, out double tempPowerZ, out double tempMomentXX, out double tempMomentYY, out double tempMomentZZ);


                            JointPowerX[l1, l] += tempPowerX * SFactor;
                            JointPowerY[l1, l] += tempPowerY * SFactor;
                            JointPowerZ[l1, l] += tempPowerZ * SFactor;
                            JointMomentXX[l1, l] += tempMomentYY * SFactor;
                            JointMomentYY[l1, l] += tempMomentXX * SFactor;
                            JointMomentZZ[l1, l] += tempMomentZZ * SFactor;
                            // Translations are multiplied by SFactor and divided by 1000;
                            // rotations get only SFactor. Example: a source translation of 12 with
                            // factor 1.5 adds 0.018.
                            JointTranslationX[l1, l] += Model.StructuralModelAnalysisBridge.GetTranslationX(l1, j) * SFactor / 1000;
                            JointTranslationY[l1, l] += Model.StructuralModelAnalysisBridge.GetTranslationY(l1, j) * SFactor / 1000;
                            JointTranslationZ[l1, l] += Model.StructuralModelAnalysisBridge.GetTranslationZ(l1, j) * SFactor / 1000;
                            JointRotationX[l1, l] += Model.StructuralModelAnalysisBridge.GetRotationX(l1, j) * SFactor;
                            JointRotationY[l1, l] += Model.StructuralModelAnalysisBridge.GetRotationY(l1, j) * SFactor;
                            JointRotationZ[l1, l] += Model.StructuralModelAnalysisBridge.GetRotationZ(l1, j) * SFactor;

                        }
                        for (int Se = 1; Se <= Model.StructuralModelAnalysisBridge.GetFrameCount(); Se++)
                        {



                            // Both counts are read once per frame, so the loop bounds stay fixed
                            // even as new slots are written for pattern l.
                            int FrameTLoad = Model.StructuralModelAnalysisBridge.GetFrameLoadDNumber(Se);
                            int FramePLoad = Model.StructuralModelAnalysisBridge.GetFrameLoadPNumber(Se);

                            for (int k = 1; k <= FrameTLoad; k++)
                            {
                                if (Model.StructuralModelAnalysisBridge.GetFrameLoadDPattern(Se, k) == j)
                                {
                                    // The slot index is the frame's current distributed-load count
                                    // plus one, read afresh for each copied load.
                                    int NumberDLoadinelement = Model.StructuralModelAnalysisBridge.GetFrameLoadDNumber(Se) + 1;
                                    Model.StructuralModelAnalysisBridge.SetFrameDistributedLoad(
                                                            Se,
                                                            NumberDLoadinelement,
                                                            l,
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadDType(Se, k),
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(Se, k),
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadDStyle(Se, k),
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadDUniform(Se, k) * SFactor,
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadDValue1(Se, k) * SFactor,
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadDValue2(Se, k) * SFactor,
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadDValue3(Se, k) * SFactor,
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadDValue4(Se, k) * SFactor,
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance1(Se, k),
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance2(Se, k),
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance3(Se, k),
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance4(Se, k));
                                }
                            }
                            for (int k = 1; k <= FramePLoad; k++)
                            {
                                if (Model.StructuralModelAnalysisBridge.GetFrameLoadPPattern(Se, k) == j)
                                {
                                    int NumberPLoadinelement = Model.StructuralModelAnalysisBridge.GetFrameLoadPNumber(Se) + 1;
                                    Model.StructuralModelAnalysisBridge.SetFramePointLoad(
                                                            Se,
                                                            NumberPLoadinelement,
                                                            l,
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadPType(Se, k),
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(Se, k),
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadPStyle(Se, k),
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadPValue(Se, k) * SFactor,
                                                            Model.StructuralModelAnalysisBridge.GetFrameLoadPDistance(Se, k));
                                }
                            }
                            // Temperature loads go through AddOrAccumulateFrameTemperatureLoad
                            // rather than an explicit slot index; only the uniform value is
                            // scaled.
                            int tn = Model.StructuralModelAnalysisBridge.GetFrameLoadTNumber(Se);
                            for (int k = 1; k <= tn; k++)
                            {
                                if (Model.StructuralModelAnalysisBridge.GetFrameLoadTPattern(Se, k) == j)
                                {
                                    Model.StructuralModelAnalysisBridge.AddOrAccumulateFrameTemperatureLoad(
                                        Se,
                                        l,
                                        Model.StructuralModelAnalysisBridge.GetFrameLoadTUniform(Se, k) * SFactor,
                                        Model.StructuralModelAnalysisBridge.GetFrameLoadTIncludeJointTemperatures(Se, k));
                                }
                            }
                            // Commits each frame after its loads for this source pattern have been
                            // written.
                            Model.StructuralModelMutationService.CommitFrame(Se);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// For each Settlement pattern: clears the model's joint loads for it, zeroes the workspace
        /// columns, and removes the frames' distributed loads for that pattern, committing each
        /// frame.
        /// </summary>
        private void ClearFootingSettlementLoads()
        {
            for (int l = 0; l < Loads.Number; l++)
            {
                if (Model.LoadsStoreAccess.EnsureLoadPattern(l + 1).Type == "Settlement")
                {
                    for (int l1 = 1; l1 <= Model.StructuralModelAnalysisBridge.GetJointCount(); l1++)
                    {
                        Model.StructuralModelAnalysisBridge.ClearJointPatternLoads(l1, l);
                        JointPowerX[l1, l] = 0;
                        JointPowerY[l1, l] = 0;
                        JointPowerZ[l1, l] = 0;
                        JointMomentXX[l1, l] = 0;
                        JointMomentYY[l1, l] = 0;
                        JointMomentZZ[l1, l] = 0;
                        JointTranslationX[l1, l] = 0;
                        JointTranslationY[l1, l] = 0;
                        // Unlike the other components, Z translation is reloaded from the model
                        // after the clear, divided by 1000.
                        JointTranslationZ[l1, l] = Model.StructuralModelAnalysisBridge.GetTranslationZ(l1, l) / 1000;
                        JointRotationX[l1, l] = 0;
                        JointRotationY[l1, l] = 0;
                        JointRotationZ[l1, l] = 0;
                    }
                    for (int l1 = 1; l1 <= Model.StructuralModelAnalysisBridge.GetFrameCount(); l1++)
                    {
                        
                        Model.StructuralModelAnalysisBridge.RemoveFrameDistributedLoadsByPattern(l1, l);
                        Model.StructuralModelMutationService.CommitFrame(l1);
                    }
                }
            }
        }
        /// <summary>
        /// Moves every joint by its displacement, then recomputes each frame's length, LegacyType
        /// and local axis on the moved geometry. It follows with masses, the basic and stiffness
        /// matrices, a direct solve and CalculateCR. The move is not undone here.
        /// </summary>
        private void UpdateStructureCoor()
        {
            double x0 = 0;
            double y0 = 0;
            double z0 = 0;
            double x = 0;
            double y = 0;
            double z = 0;

            for (int i = 1; i <= JointNumber; i++)
            {
                // JointXReal (1-based) reads the displacement column given by JointOrder, while
                // NodeX (0-based) reads column i-1 directly.
                int UNO = JointOrder[i] - 1;
                JointXReal[i] = JointXReal[i] + UDispAll[0, UNO];
                JointYReal[i] = JointYReal[i] + UDispAll[1, UNO];
                JointZReal[i] = JointZReal[i] + UDispAll[2, UNO];
                NodeX[i - 1] = NodeX[i - 1] + UDispAll[0, i - 1];
                NodeY[i - 1] = NodeY[i - 1] + UDispAll[1, i - 1];
                NodeZ[i - 1] = NodeZ[i - 1] + UDispAll[2, i - 1];
            }


            for (int i = 1; i <= ElementNumberALL; i++)
            {
                int vertexOne = FrameElement[i].FirstJoint;
                int VertexTwo = FrameElement[i].SecondJoint;

                x0 = JointXReal[vertexOne];
                y0 = JointYReal[vertexOne];
                z0 = JointZReal[vertexOne];
                x = JointXReal[VertexTwo];
                y = JointYReal[VertexTwo];
                z = JointZReal[VertexTwo];
                FrameElement[i].Length = AmsDraw.Length3D(x0, y0, z0, x, y, z);

                // LegacyType 1 when both ends' z differ by at most TcAbsFloorN. It is 2 when z
                // differs but x and y both stay within that limit, and 3 otherwise. Example: ends
                // (0,0,3) and (0,0,0) give 2.
                if (System.Math.Abs(z0 - z) <= TcAbsFloorN)
                {
                    FrameElement[i].LegacyType = 1;
                }
                else
                {
                    if (System.Math.Abs(x0 - x) <= TcAbsFloorN & System.Math.Abs(y0 - y) <= TcAbsFloorN)
                    {
                        FrameElement[i].LegacyType = 2;
                    }
                    else
                    {
                        FrameElement[i].LegacyType = 3;
                    }
                }
                CalculateFrameLocalAxis(i);
            }

            CalculateJointsMasses();
            BasicMatrices1(1);
            StiffnessMatrixE();
            SolvingequationsDirect1();
            CalculateCR();
        }
        /// <summary>
        /// Adds the displacements, reclassifies frames and recomputes local axes, and computes
        /// joint masses on that displaced shape. It then subtracts the same displacements and
        /// reclassifies again, so coordinates return to their prior values while the masses keep
        /// the displaced shape.
        /// </summary>
        private void UpdateForMass()
        {
            double x0 = 0;
            double y0 = 0;
            double z0 = 0;
            double x = 0;
            double y = 0;
            double z = 0;

            for (int i = 1; i <= JointNumber; i++)
            {

                int UNO = JointOrder[i] - 1;
                JointXReal[i] = JointXReal[i] + UDispAll[0, UNO];
                JointYReal[i] = JointYReal[i] + UDispAll[1, UNO];
                JointZReal[i] = JointZReal[i] + UDispAll[2, UNO];
                NodeX[i - 1] = NodeX[i - 1] + UDispAll[0, i - 1];
                NodeY[i - 1] = NodeY[i - 1] + UDispAll[1, i - 1];
                NodeZ[i - 1] = NodeZ[i - 1] + UDispAll[2, i - 1];
            }


            for (int i = 1; i <= ElementNumberALL; i++)
            {
                int vertexOne = FrameElement[i].FirstJoint;
                int VertexTwo = FrameElement[i].SecondJoint;

                x0 = JointXReal[vertexOne];
                y0 = JointYReal[vertexOne];
                z0 = JointZReal[vertexOne];
                x = JointXReal[VertexTwo];
                y = JointYReal[VertexTwo];
                z = JointZReal[VertexTwo];

                if (System.Math.Abs(z0 - z) <= TcAbsFloorN)
                {
                    FrameElement[i].LegacyType = 1;
                }
                else
                {
                    if (System.Math.Abs(x0 - x) <= TcAbsFloorN & System.Math.Abs(y0 - y) <= TcAbsFloorN)
                    {
                        FrameElement[i].LegacyType = 2;
                    }
                    else
                    {
                        FrameElement[i].LegacyType = 3;
                    }
                }
                CalculateFrameLocalAxis(i);

            }
            // Masses must be computed here, between the displacement and the restore, to reflect
            // the displaced geometry.
            CalculateJointsMasses();

            // The restore uses the same UDispAll columns, so UDispAll must not change between the
            // add and the subtract.
            for (int i = 1; i <= JointNumber; i++)
            {
                int UNO = JointOrder[i] - 1;
                JointXReal[i] = JointXReal[i] - UDispAll[0, UNO];
                JointYReal[i] = JointYReal[i] - UDispAll[1, UNO];
                JointZReal[i] = JointZReal[i] - UDispAll[2, UNO];
                NodeX[i - 1] = NodeX[i - 1] - UDispAll[0, i - 1];
                NodeY[i - 1] = NodeY[i - 1] - UDispAll[1, i - 1];
                NodeZ[i - 1] = NodeZ[i - 1] - UDispAll[2, i - 1];
            }

            for (int i = 1; i <= ElementNumberALL; i++)
            {
                int vertexOne = FrameElement[i].FirstJoint;
                int VertexTwo = FrameElement[i].SecondJoint;



                x0 = JointXReal[vertexOne];
                y0 = JointYReal[vertexOne];
                z0 = JointZReal[vertexOne];
                x = JointXReal[VertexTwo];
                y = JointYReal[VertexTwo];
                z = JointZReal[VertexTwo];

                if (System.Math.Abs(z0 - z) <= TcAbsFloorN)
                {
                    FrameElement[i].LegacyType = 1;
                }
                else
                {
                    if (System.Math.Abs(x0 - x) <= TcAbsFloorN & System.Math.Abs(y0 - y) <= TcAbsFloorN)
                    {
                        FrameElement[i].LegacyType = 2;
                    }
                    else
                    {
                        FrameElement[i].LegacyType = 3;
                    }
                }
                CalculateFrameLocalAxis(i);
            }
        }
        /// <summary>
        /// Loads each joint's vertical displacement (column JointOrder - 1, scale 1) as a
        /// prescribed Z translation in the scratch pattern. It then runs the P-delta analysis and a
        /// new stiffness assembly and direct solve.
        /// </summary>
        private void MakePDeltaLoadsF()
        {

            int pDeltaPattern = PDeltaScratchPattern;
            double PScaleF = 1;

            for (int i = 1; i <= Model.StructuralModelAnalysisBridge.GetJointCount(); i++)
            {


                int i1 = JointOrder[i] - 1;
                JointTranslationZ[i, pDeltaPattern] = UDispAll[2, i1] * PScaleF;

            }

            PDeltaAnalysF();
            StiffnessMatrixE();
            SolvingequationsDirect1();

        }

        /// <summary>
        /// Solves with the scratch pattern selected. It prepares prescribed displacements,
        /// assembles joint and frame loads and the P stiffness, applies the displacements to the
        /// right-hand side, and solves. Element forces and P-delta effects follow. The scratch
        /// translations are cleared at the end so they do not remain for later solves.
        /// </summary>
        public void PDeltaAnalysF()
        {
            int l = PDeltaScratchPattern;
            selectedLoadDPattern = l;
            PreparePrescribedDisplacementsForSolve();
            JointLoad();
            FramepointLoad();
            FramedistributedLoad();

            StiffnessMatrixP();

            calcaluteglobalequivalentNodalLoadforgeneralsolution();
            ApplyPrescribedDisplacementToRhs();
            calculateNodalGlobalDisplacementDirect();
            calculateelementNodalLocalforces();
            AnalysisResultsPDelta();
            PDeltaEffect();
            ClearPDeltaLoadsF();
        }
        /// <summary>
        /// Forwards to PDeltaEffect.
        /// </summary>
        private void PDeltaEffectF()
        {
            PDeltaEffect();
        }
        private void ClearPDeltaLoadsF()
        {
            // Scratch-only: pattern 99
            int P = PDeltaScratchPattern;
            // Only the JointTranslationZ column of the scratch pattern is zeroed; other workspace
            // arrays for that pattern are left as they are.
            for (int i = 1; i <= Model.StructuralModelAnalysisBridge.GetJointCount(); i++)
            {
                JointTranslationZ[i, P] = 0;
            }
        }
    }
}
