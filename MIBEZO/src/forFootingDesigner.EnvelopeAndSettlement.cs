/*
 * Runs a footing's design once for each selected load case or combination and keeps an envelope of
 * the results. It also computes immediate and consolidation settlement for every footing under one
 * load pattern and sends each settlement to the structural model. The methods share state through
 * static fields of the class: CalculateLoadComponations sets up the loads, GetBasicDataValues
 * reads one footing's actions (Moment3, Moment2 and the rest), and the inputs written next steer
 * Calculate2. Calculate2 then leaves sizes, steel and stresses in fields such as BF, LF, HF, As1
 * and qMax. Each pass must follow that order, and the callers read those fields straight after
 * Calculate2.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MIBEZO
{
    internal partial class forFootingDesigner
    {
        /// <summary>
        /// Designs one footing using isolated-footing logic and stores the governing actions.
        /// In envelope mode, retains the most conservative B/L/H and reinforcement results.
        /// </summary>
        public static bool DesignFootingEnvelope(int footingIndex, int PatternOrCompination, int Dir1, int Dir2, int equalExt, int positiveStress, int fixB, int fixL, double startBF, double startLF)
        {
            // Footings are numbered from 1, so any index outside 1..FootingNumber returns false
            // before any shared field is changed.
            if (footingIndex < 1 || footingIndex > FootingNumber)
            {
                return false;
            }
            // Holds zero-based indices of the load cases or combinations to run through the
            // design.
            List<int> selectedLists = new List<int>();
            // A value of 2 selects design combinations. Any other value walks every load case from
            // 0 to LoadsCase.Number - 1.
            if (PatternOrCompination == 2)
            {
                // Called before the combination count and array are read below.
                EnsureDesignCombinationList();
                int count = FrameConcreteDesignModel.DesignLoadsCombinationNumber;
                for (int i = 1; i <= count; i++)
                {
                    // DesignLoadsCombination is read from index 1 and holds 1-based combination
                    // numbers. Numbers outside 1..LoadsCombination.Number are dropped, and valid
                    // ones are stored minus one, so combination 3 becomes index 2.
                    int comb = FrameConcreteDesignModel.DesignLoadsCombination[i];
                    if (comb >= 1 && comb <= LoadsCombination.Number)
                    {
                        selectedLists.Add(comb - 1);
                    }
                }
            }
            else
            {
                for (int i = 0; i < LoadsCase.Number; i++)
                {
                    selectedLists.Add(i);
                }
            }
            // With nothing selected, the method returns false and leaves the shared fields
            // untouched.
            if (selectedLists.Count < 1)
            {
                return false;
            }
            // These accumulators are overwritten by the first case's results, so a field that is
            // negative in every case keeps its sign instead of staying at 0.
            double maxBF = 0.0;
            double maxLF = 0.0;
            double maxHF = 0.0;
            double maxDF = 0.0;
            double maxAs1 = 0.0;
            double maxAs2 = 0.0;
            double maxAsTop1 = 0.0;
            double maxAsTop2 = 0.0;
            double maxQMax = 0.0;
            double maxQMin = 0.0;
            double maxQMaxSub = 0.0;
            double maxQMinSub = 0.0;
            double maxFc = 0.0;
            double maxTaw = 0.0;
            double maxTawP = 0.0;
            double maxU1 = 0.0;
            double maxU2 = 0.0;
            double maxPT = 0.0;
            int maxN1 = 0;
            int maxN2 = 0;
            // reportD1 and reportD2 change only together with maxN1 and maxN2, so each reported D
            // value comes from the same case as the largest count.
            int reportD1 = Dir1;
            int reportD2 = Dir2;
            double maxP = 0.0;
            double maxMoment3 = 0.0;
            double maxMoment2 = 0.0;
            bool hasResult = false;
            for (int i = 0; i < selectedLists.Count; i++)
            {
                // Only the index that matches the mode is passed on; the other argument is 0.
                int pattern = ((PatternOrCompination == 1) ? selectedLists[i] : 0);
                int combination = ((PatternOrCompination == 2) ? selectedLists[i] : 0);
                // Loads are rebuilt for this case before the footing's values are read, so
                // Moment3, Moment2 and P below belong to the current case.
                CalculateLoadComponations(PatternOrCompination, pattern, combination);
                GetBasicDataValues(footingIndex);
                // The design moment is the larger magnitude of Moment3 and Moment2, and ties keep
                // axis 1. Example: Moment3 = -40 and Moment2 = 25 give Moment 40 on axis 1.
                Moment = Math.Abs(Moment3);
                int momentAxis = 1;
                if (Moment < Math.Abs(Moment2))
                {
                    Moment = Math.Abs(Moment2);
                    momentAxis = 2;
                }
                // All inputs are written again on every pass because Calculate2 changes these
                // shared fields. BF and LF restart at the given start size when fixed, or at 0
                // when not, so each case starts from the same point.
                equalExtensions = equalExt;
                Positivestresses = positiveStress;
                FixB = fixB;
                FixL = fixL;
                BF = ((fixB == 1) ? startBF : 0.0);
                LF = ((fixL == 1) ? startLF : 0.0);
                D1 = Dir1;
                D2 = Dir2;
                // Calculate2 sizes and designs the footing in the shared fields, which are read
                // straight after this call.
                Calculate2(momentAxis, 0);
                // The first case's results are copied as they stand, and the comparisons are
                // skipped for it.
                if (!hasResult)
                {
                    maxBF = BF;
                    maxLF = LF;
                    maxHF = HF;
                    maxDF = dF;
                    maxN1 = N1;
                    maxN2 = N2;
                    reportD1 = D1;
                    reportD2 = D2;
                    maxAs1 = As1;
                    maxAs2 = As2;
                    maxAsTop1 = As1S;
                    maxAsTop2 = As2S;
                    maxQMax = qMax;
                    maxQMin = qMin;
                    maxQMaxSub = qMaxSub;
                    maxQMinSub = qMinSub;
                    maxFc = fc1;
                    maxTaw = taw;
                    maxTawP = tawP;
                    maxU1 = U1;
                    maxU2 = U2;
                    maxPT = PT;
                    maxP = P;
                    maxMoment3 = Moment3;
                    maxMoment2 = Moment2;
                    hasResult = true;
                    continue;
                }
                // Sizes, depth, bar counts and steel areas keep the largest signed value. Each
                // quantity is maximised on its own, so the final set can mix values from different
                // cases.
                if (BF > maxBF)
                {
                    maxBF = BF;
                }
                if (LF > maxLF)
                {
                    maxLF = LF;
                }
                if (HF > maxHF)
                {
                    maxHF = HF;
                }
                if (dF > maxDF)
                {
                    maxDF = dF;
                }
                // The count and its matching D value are updated together.
                if (N1 > maxN1)
                {
                    maxN1 = N1;
                    reportD1 = D1;
                }
                if (N2 > maxN2)
                {
                    maxN2 = N2;
                    reportD2 = D2;
                }
                if (As1 > maxAs1)
                {
                    maxAs1 = As1;
                }
                if (As2 > maxAs2)
                {
                    maxAs2 = As2;
                }
                if (As1S > maxAsTop1)
                {
                    maxAsTop1 = As1S;
                }
                if (As2S > maxAsTop2)
                {
                    maxAsTop2 = As2S;
                }
                // Stresses, forces and moments are compared by magnitude but stored with their
                // sign. Example: a stored 90 is replaced by -120.
                if (Math.Abs(qMax) > Math.Abs(maxQMax))
                {
                    maxQMax = qMax;
                }
                if (Math.Abs(qMin) > Math.Abs(maxQMin))
                {
                    maxQMin = qMin;
                }
                if (Math.Abs(qMaxSub) > Math.Abs(maxQMaxSub))
                {
                    maxQMaxSub = qMaxSub;
                }
                if (Math.Abs(qMinSub) > Math.Abs(maxQMinSub))
                {
                    maxQMinSub = qMinSub;
                }
                if (Math.Abs(fc1) > Math.Abs(maxFc))
                {
                    maxFc = fc1;
                }
                if (Math.Abs(taw) > Math.Abs(maxTaw))
                {
                    maxTaw = taw;
                }
                if (Math.Abs(tawP) > Math.Abs(maxTawP))
                {
                    maxTawP = tawP;
                }
                if (Math.Abs(U1) > Math.Abs(maxU1))
                {
                    maxU1 = U1;
                }
                if (Math.Abs(U2) > Math.Abs(maxU2))
                {
                    maxU2 = U2;
                }
                if (Math.Abs(PT) > Math.Abs(maxPT))
                {
                    maxPT = PT;
                }
                if (Math.Abs(P) > Math.Abs(maxP))
                {
                    maxP = P;
                }
                if (Math.Abs(Moment3) > Math.Abs(maxMoment3))
                {
                    maxMoment3 = Moment3;
                }
                if (Math.Abs(Moment2) > Math.Abs(maxMoment2))
                {
                    maxMoment2 = Moment2;
                }
            }
            if (!hasResult)
            {
                return false;
            }
            // The envelope is written back into the shared fields, so later code reads these
            // values in place of the last case's values.
            BF = maxBF;
            LF = maxLF;
            HF = maxHF;
            dF = maxDF;
            N1 = maxN1;
            N2 = maxN2;
            D1 = reportD1;
            D2 = reportD2;
            As1 = maxAs1;
            As2 = maxAs2;
            As1S = maxAsTop1;
            As2S = maxAsTop2;
            qMax = maxQMax;
            qMin = maxQMin;
            qMaxSub = maxQMaxSub;
            qMinSub = maxQMinSub;
            fc1 = maxFc;
            taw = maxTaw;
            tawP = maxTawP;
            U1 = maxU1;
            U2 = maxU2;
            PT = maxPT;
            P = maxP;
            Moment3 = maxMoment3;
            Moment2 = maxMoment2;
            // The projections beyond the column are recomputed from the enveloped sizes, equal on
            // both sides. Example: LF = 2.4 and lC = 0.4 give 1.0 on each side.
            LFl = (LF - lC) / 2.0;
            LFr = LFl;
            BFt = (BF - bC) / 2.0;
            BFb = BFt;
            // Runs last, on the enveloped sizes and steel.
            FinalizeTopMeshAndCutoff();
            return true;
        }

        /// <summary>
        /// Calculates immediate and consolidation settlement for isolated footings.
        /// Results are stored for reporting and each footing's joint receives the settlement
        /// as a Z-translation for the requested load pattern.
        /// </summary>
        public static void CalculateAllForDisplacements(int anyLoad, int hala)
        {
            // Setup runs once before the footing loop: Filllll, then findFootings, then the loads
            // for pattern anyLoad.
            Filllll();
            double pi = Math.PI;
            Form mainForm = MainForm.TryGetMainForm();
            findFootings();
            // Pattern mode with anyLoad as the pattern, so every footing is evaluated under the
            // same load pattern.
            CalculateLoadComponations(1, anyLoad, 1);
            // The capped counter covers only this call.
            LastSettlementCappedCount = 0;
            double s;
            double sc;
            // Footings are numbered from 1.
            for (int I = 1; I <= FootingNumber; I++)
            {
                GetBasicDataValues(I);
                Moment = Math.Abs(Moment3);
                int momentAxis = 1;
                if (Moment < Math.Abs(Moment2))
                {
                    Moment = Math.Abs(Moment2);
                    momentAxis = 2;
                }
                // Both sizes are fixed and come from FootingBF and FootingLF, and D1 and D2 are
                // set to 14, so Calculate2 works from each footing's stored plan size.
                equalExtensions = 1;
                Positivestresses = 1;
                FixB = 1;
                FixL = 1;
                BF = FootingBF[I];
                LF = FootingLF[I];
                D1 = 14;
                D2 = 14;
                // Mode 1 here, where the envelope uses 0. The qMax this leaves behind feeds both
                // settlement parts.
                Calculate2(momentAxis, 1);
                s = 0.0;
                sc = 0.0;
                int JI = JointInFooting[I];
                // Im0 and Iw start at 1 and keep that value when no table interval matches.
                double Im0 = 1.0;
                double[] Im1 = new double[5];
                double[] Im2 = new double[9];
                double Iw = 1.0;
                // loadWidth is the smaller plan dimension and loadLength the larger, so LB lies in
                // (0, 1]. Example: BF = 3 and LF = 2 give width 2, length 3 and LB ≈ 0.667.
                double loadWidth = BF;
                double loadLength = LF;
                if (LF < loadWidth)
                {
                    loadWidth = LF;
                    loadLength = BF;
                }
                double LB = loadWidth / loadLength;
                // HW is taken from SoilHStiff and is used as the layer thickness in both parts. HB
                // and HWb are DF and HW over the width.
                double HB = DF / loadWidth;
                double HW = SoilHStiff;
                double HWb = HW / loadWidth;
                double R;
                // Immediate settlement runs when CaculateSi is 1 and hala is 0 or 1.
                // Consolidation, further down, runs when hala is 0 or 2 and above, so hala 0 runs
                // both.
                if (CaculateSi == 1 & ((hala == 0) | (hala == 1)))
                {
                    // HO stays 1 unless the plate sum R falls below 0.03, when it becomes 0.93.
                    double HO = 1.0;
                    double pressureLever = HF + DF / 2.0;
                    double R2 = 1.3 * SoilG / (loadWidth * (1.0 - SoilVS));
                    // Plate flexural rigidity E·HF³/(12(1−ν²)) of a slab as thick as the footing.
                    double plateRigidity = MaterialE * Math.Pow(HF, 3.0) / 12.0 / (1.0 - MaterialVS * MaterialVS);
                    double R3 = 0.0;
                    double R4 = 0.0;
                    double RR = 0.0;
                    // A 5×5 double series. R3 is sin²(Dπ/2)·sin²(Eπ/2), which is 1 when D and E
                    // are both odd and negligible otherwise. In practice only the pairs made from
                    // 1, 3 and 5 add to RR, and R = 4·R2·RR.
                    for (int D = 1; D <= 5; D++)
                    {
                        for (int E = 1; E <= 5; E++)
                        {
                            R3 = Math.Pow(Math.Sin(D * pi / 2.0), 2.0) * Math.Pow(Math.Sin(E * pi / 2.0), 2.0);
                            R4 = Math.Pow(pi, 4.0) * plateRigidity * Math.Pow(D * D / (loadLength * loadLength) + E * E / (loadWidth * loadWidth), 2.0) + R2;
                            RR += R3 / R4;
                        }
                    }
                    R = 4.0 * R2 * RR;
                    if (R < 0.03)
                    {
                        HO = 0.93;
                    }
                    // SoilType 0 uses the tabulated factors. Any other type uses the closed-form
                    // influence below.
                    if (SoilType == 0)
                    {
                        // HB of 20 or more takes the last entry M0[200]. Below that, Im0 is
                        // interpolated linearly within the DF_B interval that holds HB. Below
                        // DF_B[0], Im0 stays 1.
                        if (HB >= 20.0)
                        {
                            Im0 = M0[200];
                        }
                        else
                        {
                            for (int i = 0; i < 200; i++)
                            {
                                if (HB >= DF_B[i] & HB < DF_B[i + 1])
                                {
                                    Im0 = M0[i] + (M0[i + 1] - M0[i]) * (HB - DF_B[i]) / (DF_B[i + 1] - DF_B[i]);
                                    break;
                                }
                            }
                        }
                        // Five Im1 values are interpolated at HWb from the H_B rows, then
                        // interpolated across the five BLM1 points at LB to give Iw. If HWb falls
                        // outside H_B, Im1 keeps its zero entries.
                        for (int i = 0; i < 141; i++)
                        {
                            if (HWb >= H_B[i] & HWb < H_B[i + 1])
                            {
                                for (int id = 0; id <= 4; id++)
                                {
                                    Im1[id] = M1[i, id] + (M1[i + 1, id] - M1[i, id]) * (HWb - H_B[i]) / (H_B[i + 1] - H_B[i]);
                                }
                                break;
                            }
                        }
                        for (int i = 0; i < 4; i++)
                        {
                            if (LB >= BLM1[i] & LB <= BLM1[i + 1])
                            {
                                Iw = Im1[i] + (Im1[i + 1] - Im1[i]) * (LB - BLM1[i]) / (BLM1[i + 1] - BLM1[i]);
                                break;
                            }
                        }
                        // Immediate settlement is qMax·10·width·Im0·Iw divided by SoilEModule,
                        // times HO.
                        s = qMax * 10.0 * loadWidth * Im0 * Iw / SoilEModule * HO;
                    }
                    else
                    {
                        // ck is at least 1 because length ≥ width, and ck2 is HW over the
                        // half-width. ck3 and ck5 are the two log terms and ck7 is the arctan
                        // argument. The depth term is weighted by (1−2ν)/(1−ν); ν = 0.3 gives
                        // 0.4/0.7 ≈ 0.571.
                        double ck = loadLength / loadWidth;
                        double ck2 = HW / (loadWidth / 2.0);
                        double ck3 = (1.0 + Math.Sqrt(ck * ck + 1.0)) * Math.Sqrt(ck * ck + ck2 * ck2);
                        ck3 /= ck * (1.0 + Math.Sqrt(ck * ck + ck2 * ck2 + 1.0));
                        ck3 = ck * Math.Log(ck3);
                        double ck5 = (ck + Math.Sqrt(ck * ck + 1.0)) * Math.Sqrt(1.0 + ck2 * ck2);
                        ck5 /= ck + Math.Sqrt(ck * ck + ck2 * ck2 + 1.0);
                        ck5 = Math.Log(ck5);
                        double ck7 = ck / (ck2 * Math.Sqrt(ck * ck + ck2 * ck2 + 1.0));
                        double baseInfluence = (ck3 + ck5) / pi;
                        double depthInfluence = ck2 / (2.0 * pi) * Math.Atan(ck7);
                        double influence = baseInfluence + (1.0 - 2.0 * SoilVS) / (1.0 - SoilVS) * depthInfluence;
                        // Default used when none of the interpolation branches below assigns a
                        // value.
                        double embedmentFactor = 0.78;
                        double[,] ck13 = new double[3, 3];
                        // If_If is indexed [Poisson column, depth row, LB column]. HB of 0.2 or
                        // less takes row 0 and HB of 1.0 or more takes row 3. Between them, rows
                        // are interpolated over DF_B_If.
                        if (HB <= 0.2)
                        {
                            for (int CK = 0; CK <= 2; CK++)
                            {
                                ck13[0, CK] = If_If[0, 0, CK];
                                ck13[1, CK] = If_If[1, 0, CK];
                                ck13[2, CK] = If_If[2, 0, CK];
                            }
                        }
                        else if (HB >= 1.0)
                        {
                            for (int CK = 0; CK <= 2; CK++)
                            {
                                ck13[0, CK] = If_If[0, 3, CK];
                                ck13[1, CK] = If_If[1, 3, CK];
                                ck13[2, CK] = If_If[2, 3, CK];
                            }
                        }
                        else
                        {
                            for (int i = 0; i <= 2; i++)
                            {
                                if (HB >= DF_B_If[i] & HB < DF_B_If[i + 1])
                                {
                                    double cm = (HB - DF_B_If[i]) / (DF_B_If[i + 1] - DF_B_If[i]);
                                    for (int CK = 0; CK <= 2; CK++)
                                    {
                                        ck13[0, CK] = If_If[0, i, CK] + (If_If[0, i + 1, CK] - If_If[0, i, CK]) * cm;
                                        ck13[1, CK] = If_If[1, i, CK] + (If_If[1, i + 1, CK] - If_If[1, i, CK]) * cm;
                                        ck13[2, CK] = If_If[2, i, CK] + (If_If[2, i + 1, CK] - If_If[2, i, CK]) * cm;
                                    }
                                    break;
                                }
                            }
                        }
                        double[] ck15 = new double[3];
                        // The same clamp-or-interpolate step on LB picks the value from the three
                        // LB columns, at 0.2 and 1.0 with B_L_If in between.
                        if (LB <= 0.2)
                        {
                            ck15[0] = ck13[0, 0];
                            ck15[1] = ck13[1, 0];
                            ck15[2] = ck13[2, 0];
                        }
                        else if (LB >= 1.0)
                        {
                            ck15[0] = ck13[0, 2];
                            ck15[1] = ck13[1, 2];
                            ck15[2] = ck13[2, 2];
                        }
                        else
                        {
                            for (int i = 0; i <= 1; i++)
                            {
                                if (LB >= B_L_If[i] & LB < B_L_If[i + 1])
                                {
                                    double cm = (LB - B_L_If[i]) / (B_L_If[i + 1] - B_L_If[i]);
                                    ck15[0] = ck13[0, i] + (ck13[0, i + 1] - ck13[0, i]) * cm;
                                    ck15[1] = ck13[1, i] + (ck13[1, i + 1] - ck13[1, i]) * cm;
                                    ck15[2] = ck13[2, i] + (ck13[2, i + 1] - ck13[2, i]) * cm;
                                    break;
                                }
                            }
                        }
                        // The Poisson column is column 0 at 0.3 or less, column 1 only at exactly
                        // 0.4, and column 2 at 0.5 or more. Other values are interpolated over
                        // ms_If, so 0.35 lands between columns 0 and 1.
                        if (SoilVS <= 0.3)
                        {
                            embedmentFactor = ck15[0];
                        }
                        else if (SoilVS == 0.4)
                        {
                            embedmentFactor = ck15[1];
                        }
                        else if (SoilVS >= 0.5)
                        {
                            embedmentFactor = ck15[2];
                        }
                        else
                        {
                            for (int i = 0; i <= 1; i++)
                            {
                                if (SoilVS >= ms_If[i] & SoilVS < ms_If[i + 1])
                                {
                                    double cm = (SoilVS - ms_If[i]) / (ms_If[i + 1] - ms_If[i]);
                                    embedmentFactor = ck15[i] + (ck15[i + 1] - ck15[i]) * cm;
                                    break;
                                }
                            }
                        }
                        // Uses the half-width, hence 4·(width/2):
                        // qMax·10·4·(B/2)·(1−ν²)/E·influence·embedmentFactor·HO.
                        s = qMax * 10.0 * 4.0 * (loadWidth / 2.0) * (1.0 - SoilVS * SoilVS) / SoilEModule * influence * embedmentFactor * HO;
                    }
                }
                if (CaculateSc == 1 & ((hala == 0) | (hala >= 2)))
                {
                    // HC and BC are the half-length and half-width over HW. Iav rows are picked by
                    // BC (clamped at 0.1 and 10) and its nine columns by HC (clamped at 0.1 and
                    // 2.0), giving OC.
                    double HC = loadLength / 2.0 / HW;
                    double BC = loadWidth / 2.0 / HW;
                    double OC = 1.0;
                    if (BC <= 0.1)
                    {
                        for (int i = 0; i <= 8; i++)
                        {
                            Im2[i] = Iav[0, i];
                        }
                    }
                    else if (BC >= 10.0)
                    {
                        for (int id = 0; id <= 8; id++)
                        {
                            Im2[id] = Iav[118, id];
                        }
                    }
                    else
                    {
                        for (int i = 0; i <= 117; i++)
                        {
                            if (BC >= b_H[i] & BC < b_H[i + 1])
                            {
                                for (int id = 0; id <= 8; id++)
                                {
                                    Im2[id] = Iav[i, id] + (Iav[i + 1, id] - Iav[i, id]) * (BC - b_H[i]) / (b_H[i + 1] - b_H[i]);
                                }
                                break;
                            }
                        }
                    }
                    if (HC <= 0.1)
                    {
                        OC = Im2[0];
                    }
                    else if (HC >= 2.0)
                    {
                        OC = Im2[8];
                    }
                    else
                    {
                        for (int i = 0; i <= 7; i++)
                        {
                            if (HC >= a_H[i] & HC <= a_H[i + 1])
                            {
                                OC = Im2[i] + (Im2[i + 1] - Im2[i]) * (HC - a_H[i]) / (a_H[i + 1] - a_H[i]);
                                break;
                            }
                        }
                    }
                    // The stress added by the footing at the layer, qMax times OC times 10.
                    double stressIncrease = qMax * OC * 10.0;
                    // equivalentDiameter is the diameter of a circle with the same area as the footing. Example:
                    // a 2 × 2 footing gives √(16/π) ≈ 2.26.
                    double equivalentDiameter = Math.Sqrt(4.0 * loadLength * loadWidth / pi);
                    double depthRatio = HW / equivalentDiameter;
                    double depthCorrection = 1.0;
                    double soilA = SoilA;
                    // Example: SoilA = 0.5 makes the first entry 0.666 + 0.176 = 0.842. depthRatio
                    // is clamped to entries 0 and 6 at 0.25 and 4, and interpolated over HCBb in
                    // between.
                    double[] CK7 = new double[7]
                    {
                        0.666 + soilA * 0.3519,
                        0.496 + soilA * 0.5295,
                        0.356 + soilA * 0.6735,
                        0.3033 + soilA * 0.7328,
                        0.2625 + soilA * 0.7583,
                        0.225 + soilA * 0.8072,
                        0.196 + soilA * 0.8148
                    };
                    // depthCorrection is a correction that depends on layer depth over that diameter; each
                    // tabulated value is linear in SoilA.
                    if (depthRatio <= 0.25)
                    {
                        depthCorrection = CK7[0];
                    }
                    else if (depthRatio >= 4.0)
                    {
                        depthCorrection = CK7[6];
                    }
                    else
                    {
                        for (int i = 0; i <= 5; i++)
                        {
                            if (depthRatio >= HCBb[i] & depthRatio <= HCBb[i + 1])
                            {
                                depthCorrection = CK7[i] + (CK7[i + 1] - CK7[i]) * (depthRatio - HCBb[i]) / (HCBb[i + 1] - HCBb[i]);
                                break;
                            }
                        }
                    }
                    // overburdenStress is the effective overburden at mid-layer: soil weight down to the
                    // footing depth plus the submerged weight over half the layer, with water at
                    // 9.81.
                    double overburdenStress = DF * gamaS * 10.0 + HW / 2.0 * (gamaS * 10.0 - 9.81);
                    // This is the usual e-log-p consolidation: the stress increase is added to
                    // overburdenStress, and the result is multiplied by 1000 to give millimetres.
                    sc = Cc * HW / (1.0 + e0) * Math.Log10((stressIncrease + overburdenStress) / overburdenStress) * depthCorrection * 1000.0;
                }
                // Result arrays are indexed directly by footing number, so they are grown to at
                // least FootingNumber + 1 entries, and never fewer than 500. Array.Resize keeps
                // existing entries.
                if (LastSi == null || LastSi.Length < FootingNumber + 1)
                {
                    int capacity = Math.Max(FootingNumber + 1, 500);
                    Array.Resize(ref LastSi, capacity);
                    Array.Resize(ref LastSc, capacity);
                    Array.Resize(ref LastSettlementMm, capacity);
                    Array.Resize(ref LastQmax, capacity);
                }
                // A part is written only when that part ran. Otherwise the slot keeps whatever an
                // earlier call stored, and the total below adds it in.
                if (CaculateSi == 1 && ((hala == 0) | (hala == 1)))
                {
                    LastSi[I] = Math.Round(s, 3);
                }
                if (CaculateSc == 1 && ((hala == 0) | (hala >= 2)))
                {
                    LastSc[I] = Math.Round(sc, 3);
                }
                LastSettlementMm[I] = LastSi[I] + LastSc[I];
                // When enabled, the cap scales both parts by the same ratio. Example: Si 30, Sc 50
                // and a cap of 40 give a scale of 0.5, so 15 + 25 = 40.
                if (ApplySettlementCap == 1 && CapSettlementMm > 0.0 && LastSettlementMm[I] > CapSettlementMm)
                {
                    double capScale = CapSettlementMm / LastSettlementMm[I];
                    LastSi[I] = Math.Round(LastSi[I] * capScale, 3);
                    LastSc[I] = Math.Round(LastSc[I] * capScale, 3);
                    LastSettlementMm[I] = CapSettlementMm;
                    LastSettlementCappedCount++;
                }
                LastQmax[I] = qMax;
                // Only grows, so it records the highest footing number written, not a count for
                // this call.
                if (I > LastSettlementResultCount)
                {
                    LastSettlementResultCount = I;
                }
                LastSettlementPatternIndex = anyLoad;
                Myglobals.ItIsFootingAnalysisResaults = 1;
                // Settlement is stored positive, so it is negated to give a downward Z translation
                // on the footing's joint for pattern anyLoad. Example: 12.5 mm becomes -12.5.
                double displacementZ = 0.0 - LastSettlementMm[I];
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetTranslationZ(JI, anyLoad, displacementZ);
            }
        }

        /// <summary>
        /// Returns (2/π)·[mn/√(1+m²+n²)·(1+m²+2n²)/((1+n²)(m²+n²)) + asin(m/√((m²+n²)(1+n²)))].
        /// Example: M1 = N1 = 1 gives (0.577 + 0.524)·0.637 ≈ 0.701. The parameters M1 and N1 hide
        /// the M1 table and N1 field inside this method.
        /// </summary>
        private static double REGH(double M1, double N1)
        {
            double R = M1 * N1 / Math.Sqrt(1.0 + M1 * M1 + N1 * N1);
            R = R * (1.0 + M1 * M1 + 2.0 * N1 * N1) / ((1.0 + N1 * N1) * (M1 * M1 + N1 * N1));
            R += Math.Asin(M1 / Math.Sqrt((M1 * M1 + N1 * N1) * (1.0 + N1 * N1)));
            R = 2.0 * R / Math.PI;
            return R;
        }
    }
}
