/*
 * Computes equivalent static seismic loads: QuakeV_FS turns a load pattern's code coefficients,
 * the period T, TotalWeight and StoryWeight into a base shear Vbase[Dir] and story forces FS[Dir,
 * story], which it writes back onto that pattern's object. The remaining helpers support the
 * static pass around it. They add slave-joint X/Y mass onto diaphragm master rows and map load
 * pattern indexes to non-seismic result slots. They also log per-diaphragm and per-story
 * applied-load audit lines and check that the model has at least one support. QuakeV_FS reads
 * TotalWeight and StoryWeight as they stand, so those must already hold current values when it is
 * called.
 */
using System;
using System.Text;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        // ======= QuakeV_FS - base shear and storey seismic forces ========
        //
        // Computes base shear Vbase[Dir] and the per-story seismic floor
        // force FS[Dir, story] for the selected load pattern, using the code
        // chosen by Asce.ReqCode (extended codes are handled by ApplyExtendedElf).
        //
        // Inputs:
        //   - Ubc.*, Asce.*, UserCoeff.*, Euro.* of the load pattern
        //   - T: period of the structure
        //   - TotalWeight, StoryWeight[]
        //
        // Outputs:
        //   - Vbase[dir], Ubc.Ft[dir]
        //   - FS[dir,story]
        //   - Cs, Csmin, Csmax
        private void QuakeV_FS(int theselected, int Dir, double T)
        {
            double Maxco = 0;
            double Vbmax = 0;
            // j is the top story and k the base story; every distribution loop runs k..j inclusive
            // and measures height from the level of story k, so story k itself has zero height.
            int j = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.TStory;
            int k = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.BStory;

            // Extended codes return here, so none of the ReqCode branches below run for them.
            if (SeismicAutoCatalog.IsExtended(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.ReqCode))
            {   ApplyExtendedElf(theselected, Dir, T); return;   }

            // The ReqCode branches are separate ifs, but the values are distinct, so at most one
            // runs; any other non-extended ReqCode leaves Vbase and FS unchanged.
            if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.ReqCode == 0)
            {
                // Example: Cv=0.5, I=1, W=10000, R=8, T=1.0 gives 625. With T=0 and positive terms
                // the double division yields infinity, which the Maxco cap below then replaces.
                MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Ubc.Cv * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.I * TotalWeight / (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.R * T);
                // Upper bound. Example with Ca=0.4, I=1, W=10000, R=8: 2.5*0.4*10000/8 = 500.
                Maxco = 2.5 * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Ubc.Ca * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.I * TotalWeight / MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.R;
                // Lower bound. Same example: 0.11*0.4*10000 = 440, so the 625 above survives this
                // floor and is then cut to 500 by the cap.
                Vbmax = 0.11 * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Ubc.Ca * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.I * TotalWeight;

                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] < Vbmax)
                {
                    MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] = Vbmax;
                }

                // The cap is applied after the floor, so when Vbmax exceeds Maxco the cap wins.
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] > Maxco)
                {
                    MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] = Maxco;
                }
                // The non-short-circuit & evaluates both operands; the comparisons are exact
                // double equality, so only values stored as exactly 0.4 and 1 trigger this. This
                // floor comes after the Maxco cap and can lift Vbase above it.
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Ubc.SiteZ == 0.4& MIBEZO.Core.Model. LoadsStoreAccess.EnsureLoadPattern(theselected).Ubc.SiteCoeff == 1)
                {
                    Vbmax = 0.8 * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Ubc.SiteZ * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Ubc.Nv * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.I * TotalWeight / MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.R;
                    if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] < Vbmax)
                    {   MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] = Vbmax; }
                }
                // Top-story force Ft. Example: T=1.0, Vbase=500 gives 35. T=4.0 gives 0.28*Vbase,
                // which the next line cuts to 0.25*Vbase = 125.
                if (T <= 0.7)
                    MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Ubc.Ft[Dir] = 0;
                else
                {   MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Ubc.Ft[Dir] = 0.07 * T * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir];
                    if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Ubc.Ft[Dir] > 0.25 * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir]) MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Ubc.Ft[Dir] = 0.25 * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir];
                }
                // First pass: sum of height times weight over stories k..j, used as the
                // denominator of each story's share.
                double SumHWi = 0.0, HtFromBaseToCurrentStory = 0.0, WeightOfStory = 0.0;
                // If SumHWi ends up zero, for example when TStory equals BStory, the double
                // division in the next loop yields NaN or infinity rather than throwing.
                for (int Story = k; Story <= j; Story++)
                {
                    HtFromBaseToCurrentStory = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(Story) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k);
                    WeightOfStory = StoryWeight[Story];
                    SumHWi = SumHWi + HtFromBaseToCurrentStory * WeightOfStory;
                }
                for (int Story = k; Story <= j; Story++)
                {
                    HtFromBaseToCurrentStory = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(Story) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k);
                    WeightOfStory = StoryWeight[Story];
                    // Example: stories at heights 3 and 6 above the base, 1000 weight each,
                    // SumHWi=9000. With Vbase-Ft=465, they get 155 and 310. The shares add to
                    // Vbase-Ft, and adding Ft to the top restores Vbase.
                    MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).FS[Dir, Story] = (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] - MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Ubc.Ft[Dir]) * WeightOfStory * HtFromBaseToCurrentStory / SumHWi;
                    if (Story == j) MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).FS[Dir, Story] = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).FS[Dir, Story] + MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Ubc.Ft[Dir];
                }
            }

            if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.ReqCode == 1 || MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.ReqCode == 2)
            {
                // Example: SDS=1.0, I=1, R=8 gives Cs=0.125.
                MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Cs = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.SDS * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.I / MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.R;
                // T exactly equal to TL takes this formula; both formulas give the same Csmax at
                // T=TL, so the curve is continuous. Example: SD1=0.6, T=1.0 gives 0.075, which
                // caps the 0.125 above.
                if (T <= MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.TL)
                {
                    MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Csmax = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.SD1 * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.I / (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.R * T);
                }
                if (T > MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.TL)
                {
                    MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Csmax = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.SD1 * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.TL * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.I / (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.R * Math.Pow(T, 2));
                }
                // The cap is applied before the Csmin floor below, so when Csmin exceeds Csmax the
                // floor wins.
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Cs > MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Csmax)
                    MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Cs = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Csmax;
                // Example: 0.044*1.0*1 = 0.044, above the 0.01 floor on the next line. The capped
                // 0.075 then stays, and W=10000 gives Vbase=750.
                MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Csmin = 0.044 * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.SDS * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.I;
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Csmin < 0.01) MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Csmin = 0.01;
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.S1 >= 0.6)
                {
                    // Only for S1 >= 0.6. Example: S1=0.8, I=1, R=8 gives 0.05, which replaces a
                    // lower Csmin.
                    double Cs2 = 0.5 * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.S1 * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.I / MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.R;
                    if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Csmin < Cs2) MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Csmin = Cs2;
                }
                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Cs < MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Csmin)
                    MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Cs = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Csmin;

                MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Cs * TotalWeight;
                // Height exponent: 1 up to T=0.5, 2 from T=2.5, linear between. Example: T=1.5
                // gives 1 + 1.0/2 = 1.5.
                double Kexp = 0.0;
                if (T <= 0.5) Kexp = 1;
                else if (T >= 2.5) Kexp = 2;
                else Kexp = 1 + (T - 0.5) / 2;
                // Same two-pass scheme as ReqCode 0, with heights raised to Kexp and no separate
                // top force; the FS values add up to Vbase.
                double SumHKWk = 0.0, HtFromBaseToCurrentStory = 0.0, WeightOfStory = 0.0;
                for (int Story = k; Story <= j; Story++)
                {
                    HtFromBaseToCurrentStory = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(Story) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k);
                    WeightOfStory = StoryWeight[Story];
                    SumHKWk = SumHKWk + Math.Pow(HtFromBaseToCurrentStory, Kexp) * WeightOfStory;
                }
                for (int Story = k; Story <= j; Story++)
                {
                    HtFromBaseToCurrentStory = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(Story) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k);
                    WeightOfStory = StoryWeight[Story];
                    MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).FS[Dir, Story] = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] * (WeightOfStory * Math.Pow(HtFromBaseToCurrentStory, Kexp)) / SumHKWk;
                }
            }

            if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.ReqCode == 3)
            {
                // User-coefficient branch: Vbase is C times TotalWeight, with no period-based
                // limits.
                MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).UserCoeff.C * TotalWeight;
                double SumHKWk = 0.0, HtFromBaseToCurrentStory = 0.0, WeightOfStory = 0.0;
                for (int Story = k; Story <= j; Story++)
                {
                    HtFromBaseToCurrentStory = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(Story) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k);
                    WeightOfStory = StoryWeight[Story];
                    // The exponent comes straight from UserCoeff.K. With K=0, Math.Pow(0,0)
                    // returns 1, so the base story k also gets an equal weight-based share.
                    SumHKWk = SumHKWk + Math.Pow(HtFromBaseToCurrentStory, MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).UserCoeff.K) * WeightOfStory;
                }
                for (int Story = k; Story <= j; Story++)
                {
                    HtFromBaseToCurrentStory = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(Story) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k);
                    WeightOfStory = StoryWeight[Story];
                    MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).FS[Dir, Story] = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] * (WeightOfStory * Math.Pow(HtFromBaseToCurrentStory, MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).UserCoeff.K)) / SumHKWk;
                }
            }

            if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Asce.ReqCode == 5)
            {
                // Sdd stays 0 when T <= 0 or no range matches, giving Vbase=0 and all-zero FS.
                double Sdd = 0.0;
                // The range tests are independent ifs joined with non-short-circuit &. If
                // SpectrumTb, SpectrumTc and SpectrumTd are out of order, several can match and
                // the last one overwrites Sdd.
                if (T <= MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SpectrumTb & T > 0) Sdd = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.GroundAcc * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SoilFactor * (2.0 / 3.0 + T / MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SpectrumTb * (2.5 / MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.q - 2.0 / 3.0));
                if (T <= MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SpectrumTc & T > MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SpectrumTb) Sdd = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.GroundAcc * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SoilFactor * 2.5 / MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.q;
                // Descending range. Example: GroundAcc=0.25, SoilFactor=1.2, q=4, Tc=0.5, T=1.0
                // gives 0.25*1.2*0.625*0.5 = 0.09375. With Beta=0.2 the floor 0.05 does not apply.
                if (T <= MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SpectrumTd & T > MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SpectrumTc)
                {
                    Sdd = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.GroundAcc * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SoilFactor * 2.5 / MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.q * (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SpectrumTc / T);
                    if (Sdd < MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.GroundAcc * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.Beta) Sdd = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.GroundAcc * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.Beta;
                }
                // Beyond Td the curve falls with 1/T², still floored at GroundAcc*Beta.
                if (T > MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SpectrumTd)
                {
                    Sdd = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.GroundAcc * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SoilFactor * 2.5 / MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.q * (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SpectrumTc * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.SpectrumTd / (T * T));
                    if (Sdd < MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.GroundAcc * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.Beta) Sdd = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.GroundAcc * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.Beta;
                }
                // Example: Sdd=0.09375, Lambda=0.85, W=10000 gives Vbase=796.875.
                MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] = Sdd * MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Euro.Lambda * TotalWeight;

                // Linear height distribution with no separate top force; story shares add to Vbase
                // when HWfactor is nonzero.
                double HWfactor = 0.0, HtFromBaseToCurrentStory = 0.0, WeightOfStory = 0.0;
                for (int Story = k; Story <= j; Story++)
                {
                    HtFromBaseToCurrentStory = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(Story) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k);
                    WeightOfStory = StoryWeight[Story];
                    HWfactor += HtFromBaseToCurrentStory * WeightOfStory;
                }
                for (int Story = k; Story <= j; Story++)
                {
                    HtFromBaseToCurrentStory = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(Story) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k);
                    WeightOfStory = StoryWeight[Story];
                    MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).FS[Dir, Story] = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(theselected).Vbase[Dir] * WeightOfStory * HtFromBaseToCurrentStory / HWfactor;
                }
            }
        }

        // ======= MassProcedureForStaticEQ ========
        //
        // For every joint that is NOT a diaphragm master and IS diaphragm-tagged,
        // add its translational X and Y NodeMass entries into the diaphragm
        // master joint's row:
        //   NodeMass[masterIdx, k] += NodeMass[slaveIdx, k]  for k = 0, 1
        private void MassProcedureForStaticEQ()
        {
            // Joint indexes here are 0-based rows of NodeMass, NodeIsDiaphram and NodeDiaphindex.
            for (int i = 0; i < JointNumber; i++)
            {
                // Masters are skipped, so a master's own mass is not added onto itself.
                if (NodeIsDiaphram[i] > 0) continue;
                // A diaphragm index of zero or below means the joint belongs to no diaphragm.
                if (NodeDiaphindex[i] <= 0) continue;

                // AnyJointDiaph gives the master joint number of diaphragm NodeDiaphindex[i].
                // JointOrder maps that number to a 1-based position, and the -1 turns it into a
                // NodeMass row.
                int masterIdx = JointOrder[AnyJointDiaph[NodeDiaphindex[i]]] - 1;
                // Addition is order-independent, so it does not matter whether a master's row is
                // visited before or after its slaves.
                for (int k = 0; k < 6; k++)
                {
                    if (k == 0) NodeMass[masterIdx, 0] += NodeMass[i, 0];
                    if (k == 1) NodeMass[masterIdx, 1] += NodeMass[i, 1];
                }
            }
        }

        // ======= Per-load-pattern helpers ========

        private bool EslIsSeismic(int patternIndex0)
        {
            // Callers pass a 0-based index; EnsureLoadPattern is given the 1-based number.
            MIBEZO.Classes.StructuralLoadPattern p = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(patternIndex0 + 1);
            // A null pattern counts as non-seismic. The type match is ordinal and case-sensitive,
            // so only exactly "Seismic" qualifies.
            return p != null
                && string.Equals(p.Type, "Seismic", StringComparison.Ordinal);
        }
        // Row/slot index of a non-seismic load pattern among the non-seismic patterns
        private int EslStaticResultSlot(int patternIndex0)
        {
            // Counts non-seismic patterns before patternIndex0. Example: patterns Dead, Seismic,
            // Live give Live (index 2) slot 1. A seismic pattern still gets the count of the
            // non-seismic patterns before it.
            int slot = 0;
            for (int i = 0; i < patternIndex0 && i < Loads.Number; i++)
                if (!EslIsSeismic(i)) slot++;
            return slot;
        }
        // Count of non-seismic load patterns in the model
        private int EslNonSeismicCount()
        {
            int c = 0;
            // Gives the number of slots EslStaticResultSlot can return, 0 through count-1.
            for (int i = 0; i < Loads.Number; i++)
                if (!EslIsSeismic(i)) c++;
            return c;
        }
        // Load pattern whose base reactions are read, falling back to the
        // selected pattern when none has been set.
        private int EslReactLoadPattern()
        {
            // -1 means no pattern has been chosen for reading reactions.
            return EslLoadReadPattern == -1 ? selectedLoadDPattern : EslLoadReadPattern;
        }

        // Assigned diaphragm with a master joint. NodeIsDiaphram is not used here.
        private bool EslDiaphActive(int d)
        {
            // The && order matters: each null and length check runs before the array it guards is
            // indexed. Diaphragm 0 is never active.
            return DisAssigned != null
                && d >= 1 && d < DisAssigned.Length
                && DisAssigned[d] == 1
                && AnyJointDiaph != null
                && d < AnyJointDiaph.Length
                && AnyJointDiaph[d] > 0;
        }

        // Per-diaphragm stored state (assignment flags, master joint level and mass).
        private void EslDiagDiaph()
        {
            try
            {
                // Diaphragms are numbered from 1.
                for (int d = 1; d <= Diaphragms.Number; d++)
                {
                    // -1 in the log means the array is null or too short for this diaphragm.
                    int storedAssigned = (Diaphragms.Assigned != null && d < Diaphragms.Assigned.Length) ? Diaphragms.Assigned[d] : -1;
                    int analysisAssigned = (DisAssigned != null && d < DisAssigned.Length) ? DisAssigned[d] : -1;
                    string mass = "";
                    if (EslDiaphActive(d))
                    {
                        // Same master-row conversion as in MassProcedureForStaticEQ. NodeMass
                        // column 0 is the X mass.
                        int m = JointOrder[AnyJointDiaph[d]] - 1;
                        // Invariant culture keeps the decimal separator fixed in the log
                        // regardless of machine settings.
                        mass = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                               " centreZ={0:0.###} centreMassX={1:0.###}", NodeZ[m], NodeMass[m, 0]);
                    }
                    // Logging both flags side by side shows where the stored diaphragm assignment
                    // and DisAssigned disagree.
                    DiagLog("ESL_DIAPH d=" + d + " storeAssigned(old test)=" + storedAssigned + " analysisAssigned=" + analysisAssigned + mass);
                }
            }
            catch (Exception ex) { DiagLog("ESL_DIAPH fail " + ex.Message); }
        }
        // Per-storey applied totals of the joint loads, as an audit line.
        private void EslDiagApplied(int pat, int dir, int add)
        {
            try
            {
                // Returns without logging when the load or coordinate arrays are not yet built.
                if (PNode == null || NodeZ == null) return;
                System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
                int nSt = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers();
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                double tx = 0, ty = 0, mzSum = 0;
                // Stories run from 0 to the story count inclusive.
                for (int s = 0; s <= nSt; s++)
                {
                    double storyZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(s);
                    double sx = 0, sy = 0, smz = 0;
                    // The loop bound also keeps j inside NodeZ and the second dimension of PNode,
                    // whose lengths can differ from JointNumber.
                    for (int j = 0; j < JointNumber && j < NodeZ.Length && j < PNode.GetLength(1); j++)
                        if (Math.Abs(NodeZ[j] - storyZ) <= TcAbsFloorN) { sx += PNode[0, j]; sy += PNode[1, j]; smz += PNode[5, j]; }
                    tx += sx; ty += sy; mzSum += smz;
                    // Only stories with a nonzero total are listed, keeping the line short; the
                    // grand totals still include every matched joint.
                    if (sx != 0 || sy != 0 || smz != 0)
                        sb.Append(string.Format(inv, " s{0}@{1:0.###}=({2:0.###},{3:0.###},{4:0.###})", s, storyZ,
                                  sx / TcProbeRatio, sy / TcProbeRatio, smz / TcProbeRatio));
                }
                // Sums are divided by TcProbeRatio before printing, and the slot is printed as
                // add-1.
                DiagLog(string.Format(inv, "ESL_APPLIED pattern={0} dir={1} slot={2} sumF=({3:0.###},{4:0.###}) sumMz={5:0.###} kN,kN.m{6}",
                        pat, dir, add - 1,
                        tx / TcProbeRatio, ty / TcProbeRatio, mzSum / TcProbeRatio, sb.ToString()));
            }
            catch (Exception ex) { DiagLog("ESL_APPLIED fail " + ex.Message); }
        }

        // True if the model has at least one support:
        //   any joint-fixity DOF, any joint spring, any frame spring, or any
        //   shell spring. Also true if footing design is requested.
        private bool PreCheckHasAnySupport()
        {
            try
            {
                // Requesting footing design counts as having supports without checking any joint.
                if (forFootingDesigner.DoFootingAnalyse == 1) return true;

                int JCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
                // Joints, frames and shells are numbered from 1 in the bridge calls. The scan
                // returns at the first support found.
                for (int i = 1; i <= JCount; i++)
                {
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixX(i) != 0) return true;
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixY(i) != 0) return true;
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixZ(i) != 0) return true;
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRx(i) != 0) return true;
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRy(i) != 0) return true;
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRz(i) != 0) return true;
                    // A spring index above zero counts as a spring support.
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSpringIndex(i) > 0) return true;
                }
                int FrameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                for (int i = 1; i <= FrameCount; i++)
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSpring(i) > 0) return true;
                int ShellCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
                for (int i = 1; i <= ShellCount; i++)
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSpringIndex(i) > 0) return true;
                // Reached only when no joint, frame or shell has fixity or a spring.
                return false;
            }
            catch (Exception ex)
            {
                // The exception text is logged before true is returned.
                DiagLog("STATIC3_NO_SUPPORT_v1 check skipped: " + ex.Message);
                return true; // fail-open: never block on check failure
            }
        }
    }

}
