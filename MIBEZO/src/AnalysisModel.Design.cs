/*
 * Copies modal analysis results out of the shared Globals and bridge arrays into this model's own
 * per-mode arrays, and drives the static seismic load setup for each seismic load pattern.
 * Quake_Static_Codecal first runs the mass procedure when there are no modal cases, or otherwise
 * finds the governing X and Y modal periods. Then, for each seismic pattern, it sets diaphragm
 * eccentricities, rebuilds StoryWeight and TotalWeight, picks a period for each active direction
 * and passes it to QuakeV_FS. ApplyExtendedElf reads the StoryWeight and TotalWeight left by
 * Weight_Procedure, so that call must come first for the same story range.
 */
using MIBEZO;
using System;
using System.Windows.Forms;
using static MIBEZO.Program;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Allocates a snapshot array set sized by the current mode count, story count, joint count
        /// and frame count, then copies every mode's joint, frame and story results into it. Sizes
        /// are read again from the bridge here, so the snapshot matches the model as it is at call
        /// time.
        /// </summary>
        private void SaveResaultsModal1()
        {
            int i, j, LN;

            // LN first holds the mode count for allocation and is then reused as the mode index in
            // the copy loop below.
            LN = Modals.ModesNumberAll;

            // The extra column lets these arrays be indexed directly by story number; the
            // story-force copy below starts at 1, so column 0 stays zero.
            PStoryForcesTO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
            PStoryForcesBO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];

            VxStoryForcesTO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
            VxStoryForcesBO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];

            VyStoryForcesTO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
            VyStoryForcesBO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];

            TStoryForcesTO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
            TStoryForcesBO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];

            MxStoryForcesTO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
            MxStoryForcesBO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];

            MyStoryForcesTO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
            MyStoryForcesBO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];

            // The last dimension holds six displacement components here and two drift directions
            // in the drift arrays.
            StoryMaxDisO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
            StoryMaxDisNO = new int[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
            StoryAvgDisO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];

            StoryDriftO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 2];
            StoryDriftNO = new int[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 2];
            StoryAvgDriftO = new double[LN, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 2];

            // Joint arrays are laid out as [joint, mode, component], while the Globals sources are
            // [component, mode, joint]; the copy below transposes them.
            JDO = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(), LN, 6];
            JDDO = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(), LN, 2];
            JRO = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(), LN, 6];

            // Each frame gets one section length for all frames, Frame.AnalisesSecNumbers + 1; the
            // copy loop reads a per-frame section count, so every frame's count has to fit within
            // this length.
            FD1O = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(), LN, Frame.AnalisesSecNumbers + 1];
            FD2O = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(), LN, Frame.AnalisesSecNumbers + 1];
            FD3O = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(), LN, Frame.AnalisesSecNumbers + 1];
            FD4O = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(), LN, Frame.AnalisesSecNumbers + 1];
            FD5O = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(), LN, Frame.AnalisesSecNumbers + 1];
            FD6O = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(), LN, Frame.AnalisesSecNumbers + 1];
            FD7O = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(), LN, Frame.AnalisesSecNumbers + 1];
            FD8O = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(), LN, Frame.AnalisesSecNumbers + 1];
            FD9O = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(), LN, Frame.AnalisesSecNumbers + 1];
            FD7LO = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(), LN, Frame.AnalisesSecNumbers + 1];
            FD8LO = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(), LN, Frame.AnalisesSecNumbers + 1];
            FD9LO = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(), LN, Frame.AnalisesSecNumbers + 1];

            for (LN = 0; LN < Modals.ModesNumberAll; LN++)
            {
                for (i = 0; i < MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); i++)
                {
                    // Only the two drift components are kept for joints, against six for
                    // displacements and reactions.
                    JDDO[i, LN, 0] = Globals.UDriftAllPattern[0, LN, i];
                    JDDO[i, LN, 1] = Globals.UDriftAllPattern[1, LN, i];
                    for (j = 0; j < 6; j++)
                    {
                        JDO[i, LN, j] = Globals.UDispAllPattern[j, LN, i];
                        JRO[i, LN, j] = Globals.PNodeReactions[j, LN, i];
                    }
                }

                // Frame results in the bridge are 1-based by frame number; they are stored 0-based
                // here, hence the i - 1.
                for (i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                    // The upper bound is inclusive, so a frame with n analysis sections gives n +
                    // 1 stations, 0 to n.
                    for (j = 0; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(i); j++)
                    {
                        FD1O[i - 1, LN, j] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[i, LN, j];
                        FD2O[i - 1, LN, j] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[i, LN, j];
                        FD3O[i - 1, LN, j] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[i, LN, j];
                        FD4O[i - 1, LN, j] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[i, LN, j];
                        FD5O[i - 1, LN, j] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[i, LN, j];
                        FD6O[i - 1, LN, j] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[i, LN, j];
                        FD7O[i - 1, LN, j] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7[i, LN, j];
                        FD8O[i - 1, LN, j] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8[i, LN, j];
                        FD9O[i - 1, LN, j] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9[i, LN, j];
                        FD7LO[i - 1, LN, j] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7L[i, LN, j];
                        FD8LO[i - 1, LN, j] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8L[i, LN, j];
                        FD9LO[i - 1, LN, j] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9L[i, LN, j];
                    }
                }

                // Story forces are copied for stories 1 to N only, while the drift and
                // displacement loop below also copies index 0.
                for (i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i++)
                {
                    PStoryForcesTO[LN, i] = Globals.PStoryForcesT[LN, i];
                    PStoryForcesBO[LN, i] = Globals.PStoryForcesB[LN, i];
                    VxStoryForcesTO[LN, i] = Globals.VxStoryForcesT[LN, i];
                    VxStoryForcesBO[LN, i] = Globals.VxStoryForcesB[LN, i];
                    VyStoryForcesTO[LN, i] = Globals.VyStoryForcesT[LN, i];
                    VyStoryForcesBO[LN, i] = Globals.VyStoryForcesB[LN, i];
                    TStoryForcesTO[LN, i] = Globals.TStoryForcesT[LN, i];
                    TStoryForcesBO[LN, i] = Globals.TStoryForcesB[LN, i];
                    MxStoryForcesTO[LN, i] = Globals.MxStoryForcesT[LN, i];
                    MxStoryForcesBO[LN, i] = Globals.MxStoryForcesB[LN, i];
                    MyStoryForcesTO[LN, i] = Globals.MyStoryForcesT[LN, i];
                    MyStoryForcesBO[LN, i] = Globals.MyStoryForcesB[LN, i];
                }

                // Drift, maximum and average displacement are copied for index 0 as well, together
                // with the node numbers of the maxima.
                for (i = 0; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i++)
                {
                    StoryDriftNO[LN, i, 0] = Globals.StoryDriftN[LN, i, 0];
                    StoryDriftO[LN, i, 0] = Globals.StoryDrift[LN, i, 0];

                    StoryDriftNO[LN, i, 1] = Globals.StoryDriftN[LN, i, 1];
                    StoryDriftO[LN, i, 1] = Globals.StoryDrift[LN, i, 1];

                    StoryAvgDriftO[LN, i, 0] = Globals.StoryAvgDrift[LN, i, 0];
                    StoryAvgDriftO[LN, i, 1] = Globals.StoryAvgDrift[LN, i, 1];

                    for (j = 0; j <= 5; j++)
                    {
                        StoryMaxDisNO[LN, i, j] = Globals.StoryMaxDisN[LN, i, j];
                        StoryMaxDisO[LN, i, j] = Globals.StoryMaxDis[LN, i, j];
                        StoryAvgDisO[LN, i, j] = Globals.StoryAvgDis[LN, i, j];
                    }
                }
            }
        }

        /// <summary>
        /// Scans every mode of every modal case and keeps the period of the mode with the largest
        /// absolute ModalL in X (component 0) and in Y (component 1). If every value is zero, the
        /// period stays 0.
        /// </summary>
        private void TmodalX_Y()
        {
            int d, s;
            double a = 0;
            double b = 0;

            TmodalX = 0;
            TmodalY = 0;

            // a and b are not reset between cases, so the result is the single largest value over
            // all cases, not one per case.
            for (d = 0; d < Modals.NumberAll; d++)
            {
                for (s = 0; s < Modals.ModesN[d]; s++)
                {
                    // The comparison is strict, so on a tie the mode found first keeps the period.
                    if (Math.Abs(Modals.ModalL[d, s, 0]) > a)
                    {
                        a = Math.Abs(Modals.ModalL[d, s, 0]);
                        TmodalX = Modals.Tsec[d, s];
                    }

                    if (Math.Abs(Modals.ModalL[d, s, 1]) > b)
                    {
                        b = Math.Abs(Modals.ModalL[d, s, 1]);
                        TmodalY = Modals.Tsec[d, s];
                    }
                }
            }
        }

        /// <summary>
        /// With no modal cases, the mass procedure runs and TmodalX/TmodalY are not refreshed here;
        /// otherwise they are recomputed before any pattern uses them.
        /// </summary>
        private void Quake_Static_Codecal()
        {
            int i;
            double Period = 0;

            if (Modals.NumberAll == 0)
                MassProcedureForStaticEQ();
            if (Modals.NumberAll > 0)
                TmodalX_Y();

            // Load patterns are 1-based; only those whose Type is exactly "Seismic" are processed.
            for (int LN = 1; LN <= Loads.Number; LN++)
            {
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Type == "Seismic")
                {
                    // Eccentricities are set before the period branch, so ReqCode 4 patterns also
                    // get them even though they receive no QuakeV_FS call here.
                    ECC_Procedure(LN);

                    if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Asce.ReqCode == 4)
                    {
                        /*Custom Period*/
                    }
                    else
                    {
                        // Both start at TA, so when no branch below changes T (for example
                        // TheselectedPeriod is not 2), QuakeV_FS receives TA itself.
                        double Ta, T;
                        Ta = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Asce.TA;
                        T = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Asce.TA;

                        // Rebuilds StoryWeight and TotalWeight for this pattern's story range;
                        // QuakeV_FS is called only after this.
                        Weight_Procedure(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Asce.TStory, MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Asce.BStory);

                        // Only directions flagged with Dir[i] == 1 get forces; i = 0 to 2 take the
                        // X period and i = 3 to 5 the Y period.
                        for (i = 0; i <= 5; i++)
                        {
                            int e = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Asce.Dir[i];
                            if (e == 1)
                            {
                                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Asce.TheselectedPeriod == 2)
                                {
                                    //UBC97
                                    if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Asce.ReqCode == 0)
                                    {
                                        if (i == 0 || i == 1 || i == 2) Period = TmodalX;
                                        if (i == 3 || i == 4 || i == 5) Period = TmodalY;

                                        double SiteZ = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Ubc.SiteZ;
                                        // Caps the modal period at 1.30 Ta when SiteZ is at least
                                        // 0.35, otherwise at 1.40 Ta. Example: Ta 0.5, Period 0.8,
                                        // SiteZ 0.4 gives T = min(0.8, 0.65) = 0.65.
                                        if (SiteZ >= 0.35)
                                        {
                                            if (Period <= 1.30 * Ta)
                                            {
                                                T = Period;
                                            }
                                            else
                                            {
                                                T = 1.30 * Ta;
                                            }
                                        }
                                        else
                                        {
                                            if (Period <= 1.40 * Ta)
                                            {
                                                T = Period;
                                            }
                                            else
                                            {
                                                T = 1.40 * Ta;
                                            }
                                        }
                                    }

                                    if (SeismicAutoCatalog.UsesAscePeriodCap(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Asce.ReqCode))
                                    {
                                        double Cu = 0;
                                        if (i == 0 || i == 1 || i == 2) Period = TmodalX;
                                        if (i == 3 || i == 4 || i == 5) Period = TmodalY;

                                        double SD1 = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Asce.SD1;
                                        // Cu follows SD1: 1.4 at or above 0.3, 1.7 at or below
                                        // 0.1, and linear between the listed points. Example: SD1
                                        // 0.25 gives 1.4 + 0.05 = 1.45, and SD1 0.12 gives 1.6 +
                                        // 0.06 = 1.66.
                                        if (SD1 >= 0.4) Cu = 1.4;
                                        if (SD1 >= 0.3) Cu = 1.4;
                                        // These two are exact equality tests, so only SD1 values
                                        // stored as exactly 0.2 or 0.15 take them; nearby values
                                        // use the interpolation lines.
                                        if (SD1 == 0.2) Cu = 1.5;
                                        if (SD1 == 0.15) Cu = 1.6;
                                        if (SD1 <= 0.1) Cu = 1.7;
                                        if (SD1 > 0.2 && SD1 < 0.3) Cu = 1.4 + (0.3 - SD1);
                                        if (SD1 > 0.15 && SD1 < 0.2) Cu = 1.5 + 2.0 * (0.2 - SD1);
                                        if (SD1 > 0.1 && SD1 < 0.15) Cu = 1.6 + 2.0 * (0.15 - SD1);

                                        // Example: Ta 0.6, Cu 1.45, Period 1.0 gives a cap of
                                        // 0.87, so T = 0.87.
                                        if (Period <= Cu * Ta)
                                        {
                                            T = Period;
                                        }
                                        else
                                        {
                                            T = Cu * Ta;
                                        }
                                    }

                                    // ReqCode 5 uses the modal period uncapped.
                                    if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Asce.ReqCode == 5)
                                    {
                                        if (i == 0 || i == 1 || i == 2) Period = TmodalX;
                                        if (i == 3 || i == 4 || i == 5) Period = TmodalY;
                                        T = Period;
                                    }

                                    // Extended codes that do not use the ASCE cap also take the
                                    // modal period uncapped.
                                    if (SeismicAutoCatalog.IsExtended(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Asce.ReqCode) &&
                                        !SeismicAutoCatalog.UsesAscePeriodCap(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(LN).Asce.ReqCode))
                                    {
                                        if (i == 0 || i == 1 || i == 2) Period = TmodalX;
                                        if (i == 3 || i == 4 || i == 5) Period = TmodalY;
                                        T = Period;
                                    }
                                }
                                // Called for every active direction, with T from whichever branch
                                // ran last, or TA when none did.
                                QuakeV_FS(LN, i, T);
                            }
                        }
                    }
                }
            }

            // Runs once, after all patterns have their story forces.
            AnalysisEarthQuakePattern();
        }

        /// <summary>
        /// Builds StoryWeight for stories BottomStory to TopStory from the X mass of the joints
        /// lying exactly at each story level, and sums them into TotalWeight. If TopStory is below
        /// BottomStory, nothing is added and TotalWeight stays 0.
        /// </summary>
        private void Weight_Procedure(int TopStory, int BottomStory)
        {
            int i, j;
            double TotalValue;

            // A fresh array each call leaves stories outside the range at zero.
            StoryWeight = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
            TotalWeight = 0; TotalValue = 0;

            for (i = BottomStory; i <= TopStory; i++)
            {
                TotalValue = 0;
                // Matching uses exact equality between NodeZ and the story level, so a joint
                // slightly off the level is not counted.
                for (j = 0; j < JointNumber; j++)
                {
                    // Diaphragm master joints are excluded from the story weight
                    if (NodeZ[j] == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i) && NodeIsDiaphram[j] == 0)
                    {
                        TotalValue = TotalValue + NodeMass[j, 0];
                    }
                }
                // The bottom story is the base, so its weight is forced to zero and never adds to
                // TotalWeight.
                if (i == BottomStory)
                    StoryWeight[i] = 0;
                else
                    StoryWeight[i] = TotalValue * GravityF;
                // Example: two joints of mass 10 and 12 at one story with GravityF 9.81 give
                // 215.82 for that story.
                TotalWeight = TotalWeight + StoryWeight[i];
            }
        }

        /// <summary>
        /// For each active diaphragm, sets the X and Y eccentricity of the given load pattern from
        /// the plan extent of that diaphragm's massed joints, then applies the pattern's explicit
        /// per-diaphragm overrides.
        /// </summary>
        private void ECC_Procedure(int theselected)
        {
            int i;
            double MaxX, MinX, MaxY, MinY;
            double LX, LY;

            for (int j = 1; j <= Diaphragms.Number; j++)
            {
                // Inactive diaphragms are skipped and keep whatever eccentricity they already had.
                if (!EslDiaphActive(j))
                    continue;

                // Despite the names, MaxX and MaxY shrink toward the smallest coordinate and MinX
                // and MinY grow toward the largest, so their difference is the extent.
                MaxX = 1000000;
                MinX = -1000000;
                MaxY = 1000000;
                MinY = -1000000;
                LX = 0;
                LY = 0;
                for (i = 0; i < JointNumber; i++)
                {
                    // Only joints that carry mass and belong to diaphragm j set the extent; with
                    // none, LX and LY stay 0 and so does the eccentricity.
                    if (NodeMassindex[i] == 1 && NodeDiaphindex[i] == j)
                    {
                        // Update bounds
                        if (MaxX > NodeX[i])
                            MaxX = NodeX[i];
                        if (MinX < NodeX[i])
                            MinX = NodeX[i];
                        if (MaxY > NodeY[i])
                            MaxY = NodeY[i];
                        if (MinY < NodeY[i])
                            MinY = NodeY[i];

                        // Compute the lengths
                        LX = Math.Abs(MinX - MaxX);
                        LY = Math.Abs(MinY - MaxY);
                    }
                }
                // The X eccentricity scales with the Y extent and the other way round. Example: X
                // from 2 to 12, Y from 0 to 20, Ecc[1] 0.05 give ECCX 1.0 and ECCY 0.5.
                MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).DiaphECCX[j] = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.Ecc[1] * LY;
                MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).DiaphECCY[j] = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.Ecc[1] * LX;
            }
            // Runs after the computed values, so a diaphragm listed in DiapNameECC ends up with
            // its given EccX and EccY.
            for (int j = 1; j <= MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.ECCCount; j++)
            {
                    MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).DiaphECCX[MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.DiapNameECC[j]] = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.EccX[j];
                MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).DiaphECCY[MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.DiapNameECC[j]] = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.EccY[j];
            }
        }

        /// <summary>
        /// Extended-ELF base shear and strength-level force distribution.
        /// </summary>
        private void ApplyExtendedElf(int theselected, int Dir, double T)
        {
            // Stores the base shear for direction Dir as Cs times TotalWeight, then splits it over
            // stories BottomStory to TopStory by weight and height above the bottom story.
            var loadPattern = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected);
            ElfForces forces = SeismicElf.Evaluate(loadPattern, T);
            loadPattern.Cs = forces.Cs;
            loadPattern.Vbase[Dir] = forces.Cs * TotalWeight;

            int topStory = loadPattern.Asce.TStory;
            int bottomStory = loadPattern.Asce.BStory;
            // Cs and Vbase are already stored before this check, so a reversed story range keeps
            // them but writes no story forces.
            if (topStory < bottomStory)
                return;

            // A fraction of the base shear goes to the top story as a concentrated force, and the
            // rest is split in proportion to W times h.
            if (forces.Spread == ElfSpread.TopForce)
            {
                loadPattern.Ubc.Ft[Dir] = forces.FtFraction * loadPattern.Vbase[Dir];
                double sumWH = 0;
                for (int i = bottomStory; i <= topStory; i++)
                {
                    double h = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(bottomStory);
                    sumWH += h * StoryWeight[i];
                }
                // With near-zero weighted height, the method returns with Ft stored but FS left
                // unchanged.
                if (sumWH <= CbPdTol)
                    return;
                for (int i = bottomStory; i <= topStory; i++)
                {
                    double h = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(bottomStory);
                    // Example: stories at h 3 and 6 with weight 100 each, V 30, FtFraction 0.1: Ft
                    // is 3, the remaining 27 splits into 9 and 18, and the top gets 18 + 3 = 21.
                    loadPattern.FS[Dir, i] = (loadPattern.Vbase[Dir] - loadPattern.Ubc.Ft[Dir]) * StoryWeight[i] * h / sumWH;
                    if (i == topStory)
                        loadPattern.FS[Dir, i] += loadPattern.Ubc.Ft[Dir];
                }
            }
            else // pure 1978: F = V * W * h^k / SUM(W * h^k)
            {
                // A non-positive exponent from the evaluator falls back to 1, which gives a linear
                // height distribution.
                double k = forces.K > 0 ? forces.K : 1.0;
                double sumWHk = 0;
                for (int i = bottomStory; i <= topStory; i++)
                {
                    double h = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(bottomStory);
                    // Heights below the bottom story level are clamped to zero, so Math.Pow never
                    // gets a negative base.
                    sumWHk += Math.Pow(Math.Max(h, 0.0), k) * StoryWeight[i];
                }
                if (sumWHk <= CbPdTol)
                    return;
                for (int i = bottomStory; i <= topStory; i++)
                {
                    double h = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(bottomStory);
                    // Example with k 1: h 3 and 6, weight 100 each, V 30: the sum is 900, giving
                    // 10 and 20.
                    loadPattern.FS[Dir, i] = loadPattern.Vbase[Dir] * StoryWeight[i] * Math.Pow(Math.Max(h, 0.0), k) / sumWHk;
                }
            }
        }
    }
}
