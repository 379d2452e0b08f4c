using System;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Works entirely on fields of the partial class: it reads the solved displacements
        /// UDispAll and the ELforce and ELforceEX* arrays, and writes FrameNodeReactionsL, the
        /// ResultValue* arrays and the bridge's FrameResults. Several inputs are changed in place
        /// (ElementL, the end offsets, load distances and the ELforceEX* vectors), so a second call
        /// starts from what the first one left unless those arrays are put back in between.
        /// </summary>
        public void AnalysisResults()
        {
            // Called before any of the in-place edits below; everything after reads the model
            // arrays in the state this call leaves them.
            RecoverInputsSnapshotOrRestore();

            int in1 = 0;
            int pat = 0;
            double Li = 0.0d;
            double LSum = 0.0d;
            double Oran1 = 0.0d;
            double Oran2 = 0.0d;
            double PDistance = 0.0d;
            double Loc;

            double LoadShear2 = 0.0d;
            double LoadShear2M = 0.0d;
            double LoadShear3 = 0.0d;
            double LoadShear3M = 0.0d;
            double LoadAxial = 0.0d;
            double LoadTorsion = 0.0d;
            double LoadMoment2 = 0.0d;
            double LoadMoment3 = 0.0d;

            double ShearSum2P = 0.0d;
            double ShearSum3P = 0.0d;
            double MomentSum2P = 0.0d;
            double MomentSum3P = 0.0d;
            double AxialSumP = 0.0d;
            double TorsionSumP = 0.0d;

            double Shear2 = 0.0d;
            double Shear3 = 0.0d;
            double Moment2 = 0.0d;
            double Moment3 = 0.0d;
            double Axial = 0.0d;
            double Torsion = 0.0d;

            double LoadStart = 0.0d;
            double LoadEnd = 0.0d;
            double LI = 0.0d;
            double Intensity = 0.0d;
            double Dist3 = 0.0d;
            double Dist4 = 0.0d;
            double UniformValue = 0.0d;
            double Value3 = 0.0d;
            double Value4 = 0.0d;

            double ShearSum2D = 0.0d;
            double ShearSum3D = 0.0d;
            double MomentSum2D = 0.0d;
            double MomentSum3D = 0.0d;
            double AxialSumD = 0.0d;
            double TorsionSumD = 0.0d;

            // Reallocated on each call, so reactions from an earlier pattern are dropped. Columns
            // 0 to 5 receive the i-end values at station 0 and columns 6 to 11 the j-end values at
            // the last station, with the signs chosen where they are written.
            FrameNodeReactionsL = new double[ElementNumberALL, 12];

            double DispGX = 0.0d;
            double DispGY = 0.0d;
            double DispGZ = 0.0d;
            double LX = 0.0d;
            int row = 0;
            int ii = 0;

            double Force1 = 0.0d;
            double Force2 = 0.0d;
            double Force3 = 0.0d;
            double Force4 = 0.0d;
            double Force5 = 0.0d;
            double Force6 = 0.0d;

            int icnst = 0;
            int jj = 0;
            int jcnst = 0;

            double TLineElementI1 = 0.0;
            double TLineElementJ1 = 0.0;
            double TLineElementK1 = 0.0;
            double TLineElementI2 = 0.0;
            double TLineElementJ2 = 0.0;
            double TLineElementK2 = 0.0;
            double TLineElementI3 = 0.0;
            double TLineElementJ3 = 0.0;
            double TLineElementK3 = 0.0;
            double UDispAllICNst1 = 0.0;
            double UDispAllICNst2 = 0.0;
            double UDispAllICNst3 = 0.0;
            double UDispAllJCNst1 = 0.0;
            double UDispAllJCNst2 = 0.0;
            double UDispAllJCNst3 = 0.0;
            double StepL = 0.0d;

            // Scratch matrices reused for every element: transp receives the transpose of the
            // element's connectivity matrix and ConectM the matrix itself, DispDisp is the 12×1
            // column handed to MatrixMultiplication, and LocalDisp keeps the 12 local end
            // displacements, six at the i node followed by six at the j node.
            double[,] transp = new double[12, 12];
            double[,] ConectM = new double[12, 12];
            double[,] DispDisp = new double[12, 1];
            double[] LocalDisp = new double[12];
            double[,] TLineM = new double[12, 12];

            double EndSum11P = 0.0d;
            double EndSum10P = 0.0d;
            double EndForce11 = 0.0d;
            double EndForce10 = 0.0d;

            double dzi = 0.0d;
            double dz2 = 0.0d;
            double dz3 = 0.0d;
            double Ls = 0.0d;
            double Ls2 = 0.0d;
            double Ls3 = 0.0d;

            double LocalU1 = 0.0d;
            double ui = 0.0d;
            double uj = 0.0d;
            double ri = 0.0d;
            double rj = 0.0d;
            double phi = 0.0d;
            double coef = 0.0d;
            double N1 = 0.0d;
            double N2 = 0.0d;
            double N3 = 0.0d;
            double N4 = 0.0d;
            double LocalU2 = 0.0d;
            double LocalU3 = 0.0d;
            double LocalR3 = 0.0d;
            double LocalR2 = 0.0d;

            int LoadDir = 0;
            int LoadKind = 0;
            double LoadValue = 0.0d;
            double EndSum11D = 0.0d;
            double EndSum10D = 0.0d;
            // For one distributed load, row 1 holds the start intensity and row 2 the end
            // intensity, with columns 1 to 3 giving the local direction; DirUniform holds the
            // uniform part by the same column. Index 0 in both stays zero. Loads given in local
            // axes fill column 1 only, while LoadDir 3, 4 and 5 spread over all three columns.
            double[,] DirValues = new double[3, 4];
            double[] DirUniform = new double[4];
            int projected = 0;

            double ForceTempA = 0.0d;
            double PointHesaplaksis = 0.0d;
            double farkL = 0.0d;
            double NormalKuvvetLoc = 0.0d;
            double Lielnd = 0.0d;
            // Per-element shift added to every station position and load position of that element.
            // It stays zero except where the split-frame pass sets it, and the deflection
            // interpolation and the P-Delta station call use Loc minus this shift.
            double[] ElemOffsetBelirLoc = new double[ElementNumberALL];

            // Split-frame pass: edits ElementL, the end offsets and the relative load distances of
            // each frame's parts before the element loop below reads them.
            if (itIsBeamAnalysis != 1)
            {
                for (int ii6 = 1; ii6 <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); ii6++)
                {
                    // Frames for which RLActiveFrame returns true are left untouched by this pass.
                    if (RLActiveFrame(ii6)) continue;

                    icnst = FrameElementreleaseI[ii6];
                    jcnst = FrameElementreleaseJ[ii6];

                    // Oran1 is the i-end offset divided by TcProbeRatio; Oran2 is the j-end offset
                    // divided by the same ratio and then scaled by (1 − rigid-zone factor). An
                    // offset of 0.5 with ratio 1 and factor 0.4 gives Oran1 = 0.5 and Oran2 = 0.5
                    // − 0.2 = 0.3. Oran1 receives the same (1 − factor) scaling at each place it
                    // is used further down.
                    Oran1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(ii6) / TcProbeRatio;
                    Oran2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(ii6) / TcProbeRatio - (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(ii6) / TcProbeRatio * MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(ii6));

                    // Only frames split into more than one part with a rigid-zone factor other
                    // than exactly 0 or 1 are adjusted. The single & evaluates all three operands,
                    // so the factor is fetched even when the part count already fails.
                    if (FramePartsN[ii6] > 1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(ii6) != 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(ii6) != 1)
                    {

                        NormalKuvvetLoc = 0;
                        Lielnd = 0;

                        //node 1
                        jj = FrameParts[ii6, FramePartsN[ii6]] - 1;
                        // The last part of the frame. Negative offsets are clamped to zero, and an
                        // offset at an end whose release flag is 1 is cleared; the same four lines
                        // precede every part edit below, so each edited part meets these rules
                        // before its length is read.
                        if (ElementEndOffsetI[jj] < 0) ElementEndOffsetI[jj] = 0;
                        if (ElementEndOffsetJ[jj] < 0) ElementEndOffsetJ[jj] = 0;
                        if (icnst == 1) ElementEndOffsetI[jj] = 0;
                        if (jcnst == 1) ElementEndOffsetJ[jj] = 0;

                        // If the last part is shorter than its j offset it is lengthened to
                        // exactly that offset; farkL keeps the old length and Lielnd the negative
                        // shortfall, which another part gives back later. Example: length 0.2 and
                        // offset 0.3 give ForceTempA = −0.1, so ElementL becomes 0.3 and Lielnd
                        // −0.1. This part's own loads are not rescaled here.
                        ForceTempA = ElementL[jj] - ElementEndOffsetJ[jj];
                        if (ForceTempA < 0)
                        {
                            farkL = ElementL[jj];
                            ElementL[jj] = ElementEndOffsetJ[jj];
                            Lielnd = ForceTempA;
                        }

                        //node 2
                        jj = FrameParts[ii6, 1] - 1;
                        if (ElementEndOffsetI[jj] < 0) ElementEndOffsetI[jj] = 0;
                        if (ElementEndOffsetJ[jj] < 0) ElementEndOffsetJ[jj] = 0;
                        if (icnst == 1) ElementEndOffsetI[jj] = 0;
                        if (jcnst == 1) ElementEndOffsetJ[jj] = 0;

                        // Same test for the first part against its i offset, with the negative
                        // shortfall kept in NormalKuvvetLoc. Only in this case are the first
                        // part's loads rescaled to the new length.
                        ForceTempA = ElementL[jj] - ElementEndOffsetI[jj];
                        if (ForceTempA < 0)
                        {
                            farkL = ElementL[jj];
                            ElementL[jj] = ElementEndOffsetI[jj];
                            NormalKuvvetLoc = ForceTempA;

                            // Each load position is stored as a fraction of the part length. It is
                            // turned back into a distance with the old length farkL, moved by the
                            // shortfall and divided by the new length: fraction 0.5 on old length
                            // 0.2 with shortfall −0.1 and new length 0.3 gives (0.1 − 0.1) / 0.3 =
                            // 0. Distances 1 to 3 all take the value derived from distance 1,
                            // distance 4 is mapped separately, and loads whose four values are all
                            // zero keep their positions.
                            for (int j = 1; j <= LoadDNumber[jj + 1]; j++)
                            {
                                if (LoadDValue1[jj + 1, j] != 0 || LoadDValue2[jj + 1, j] != 0 || LoadDValue3[jj + 1, j] != 0 || LoadDValue4[jj + 1, j] != 0)
                                {
                                    ForceTempA = Math.Round(((LoadDDistance1[jj + 1, j] * farkL) + NormalKuvvetLoc) / ElementL[jj], 15);
                                    LoadDDistance1[jj + 1, j] = ForceTempA;
                                    LoadDDistance2[jj + 1, j] = ForceTempA;
                                    LoadDDistance3[jj + 1, j] = ForceTempA;
                                    ForceTempA = Math.Round(((LoadDDistance4[jj + 1, j] * farkL) + NormalKuvvetLoc) / ElementL[jj], 15);
                                    LoadDDistance4[jj + 1, j] = ForceTempA;
                                }
                            }

                            // Point loads with a nonzero value get the same mapping, rounded to 15
                            // decimals as for distributed loads.
                            for (int i = 1; i <= LoadPNumber[jj + 1]; i++)
                            {
                                if (LoadPValue[jj + 1, i] != 0)
                                {
                                    LoadPDistance[jj + 1, i] = Math.Round(((LoadPDistance[jj + 1, i] * farkL) + NormalKuvvetLoc) / ElementL[jj], 15);
                                }
                            }
                        }


                        // Two-part frame: whichever part was lengthened above, the other part
                        // loses the same amount, so the two lengths still add up to the frame's
                        // total.
                        if (FramePartsN[ii6] == 2)
                        {

                            if (NormalKuvvetLoc != 0)
                            {
                                jj = FrameParts[ii6, 2] - 1;
                                if (ElementEndOffsetI[jj] < 0) ElementEndOffsetI[jj] = 0;
                                if (ElementEndOffsetJ[jj] < 0) ElementEndOffsetJ[jj] = 0;
                                if (icnst == 1) ElementEndOffsetI[jj] = 0;
                                if (jcnst == 1) ElementEndOffsetJ[jj] = 0;

                                // Part 2 shrinks by the first part's shortfall and now starts that
                                // much later. Its loads are re-expressed with the shortfall added,
                                // so each load keeps its distance from the frame start: old start
                                // + fraction × farkL stays the same frame position.
                                farkL = ElementL[jj];
                                ElementL[jj] = ElementL[jj] + NormalKuvvetLoc;

                                // At an unreleased j end, part 2 also gets a station shift of
                                // Oran1 × (1 − factor).
                                if (jcnst == 0) ElemOffsetBelirLoc[jj] = Oran1 * (1 - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(ii6));

                                for (int j = 1; j <= LoadDNumber[jj + 1]; j++)
                                {
                                    if (LoadDValue1[jj + 1, j] != 0 || LoadDValue2[jj + 1, j] != 0 || LoadDValue3[jj + 1, j] != 0 || LoadDValue4[jj + 1, j] != 0)
                                    {
                                        ForceTempA = Math.Round((((LoadDDistance1[jj + 1, j] * farkL) + NormalKuvvetLoc) / ElementL[jj]), 15);
                                        LoadDDistance1[jj + 1, j] = ForceTempA;
                                        LoadDDistance2[jj + 1, j] = ForceTempA;
                                        LoadDDistance3[jj + 1, j] = ForceTempA;
                                        ForceTempA = Math.Round((((LoadDDistance4[jj + 1, j] * farkL) + NormalKuvvetLoc) / ElementL[jj]), 15);
                                        LoadDDistance4[jj + 1, j] = ForceTempA;
                                    }
                                }

                                for (int i = 1; i <= LoadPNumber[jj + 1]; i++)
                                {
                                    if (LoadPValue[jj + 1, i] != 0) LoadPDistance[jj + 1, i] = Math.Round((LoadPDistance[jj + 1, i] * farkL + NormalKuvvetLoc) / ElementL[jj], 15);
                                }

                            }

                            if (Lielnd != 0)
                            {
                                jj = FrameParts[ii6, 1] - 1;
                                if (ElementEndOffsetI[jj] < 0) ElementEndOffsetI[jj] = 0;
                                if (ElementEndOffsetJ[jj] < 0) ElementEndOffsetJ[jj] = 0;
                                if (icnst == 1) ElementEndOffsetI[jj] = 0;
                                if (jcnst == 1) ElementEndOffsetJ[jj] = 0;

                                // Part 1 shrinks by the last part's shortfall. Its start does not
                                // move, so its loads are only rescaled by old over new length,
                                // without a shift term.
                                farkL = ElementL[jj];
                                ElementL[jj] = ElementL[jj] + Lielnd;

                                if (jcnst == 0) ElemOffsetBelirLoc[jj] = Oran1 * (1 - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(ii6));

                                for (int j = 1; j <= LoadDNumber[jj + 1]; j++)
                                {
                                    if (LoadDValue1[jj + 1, j] != 0 || LoadDValue2[jj + 1, j] != 0 || LoadDValue3[jj + 1, j] != 0 || LoadDValue4[jj + 1, j] != 0)
                                    {
                                        ForceTempA = Math.Round(((LoadDDistance1[jj + 1, j] * farkL) / ElementL[jj]), 15);
                                        LoadDDistance1[jj + 1, j] = ForceTempA;
                                        LoadDDistance2[jj + 1, j] = ForceTempA;
                                        LoadDDistance3[jj + 1, j] = ForceTempA;
                                        ForceTempA = Math.Round(((LoadDDistance4[jj + 1, j] * farkL) / ElementL[jj]), 15);
                                        LoadDDistance4[jj + 1, j] = ForceTempA;
                                    }
                                }

                                for (int i = 1; i <= LoadPNumber[jj + 1]; i++)
                                {
                                    if (LoadPValue[jj + 1, i] != 0)
                                    {
                                        LoadPDistance[jj + 1, i] = Math.Round(LoadPDistance[jj + 1, i] * farkL / ElementL[jj], 15);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Three or more parts. iRigidPart and jRigidParts are 2 at an end
                            // whose release flag is nonzero and 1 otherwise; linContinuum =
                            // iRigidPart + 1 and lastInner = FramePartsN − jRigidParts. Example:
                            // five parts with no releases give linContinuum 2 and lastInner 4, and
                            // since 4 > 2 ordinaryLinMsg starts true when both frame offsets are
                            // nonzero.
                            double linRz = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(ii6);
                            int iRigidPart = icnst != 0 ? 2 : 1;
                            int jRigidParts = jcnst != 0 ? 2 : 1;
                            int linContinuum = iRigidPart + 1;
                            int lastInner = FramePartsN[ii6] - jRigidParts;
                            bool ordinaryLinMsg = lastInner > linContinuum
                                && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(ii6) != 0
                                && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(ii6) != 0;
                            // Only the exact split shape (zone stubs matching the offsets) uses the per-part shift.
                            if (ordinaryLinMsg && icnst == 0 && Math.Abs(NormalKuvvetLoc + Oran1 * (1 - linRz)) > 1e-9) ordinaryLinMsg = false;
                            // The remaining checks keep ordinaryLinMsg only if each end matches
                            // within 1e-9: at an unreleased j end Lielnd must equal −Oran2, and at
                            // a released end the length of part 2 (i end) or of the second-to-last
                            // part (j end) must equal the reduced offset.
                            if (ordinaryLinMsg && jcnst == 0 && Math.Abs(Lielnd + Oran2) > 1e-9) ordinaryLinMsg = false;
                            if (ordinaryLinMsg && icnst != 0 && Math.Abs(ElementL[FrameParts[ii6, 2] - 1] - Oran1 * (1 - linRz)) > 1e-9) ordinaryLinMsg = false;
                            if (ordinaryLinMsg && jcnst != 0 && Math.Abs(ElementL[FrameParts[ii6, FramePartsN[ii6] - 1] - 1] - Oran2) > 1e-9) ordinaryLinMsg = false;

                            // Inner parts 2 to N − 1 are edited in order; farkL keeps each part's
                            // length before any change so the load fractions can be converted back
                            // to distances.
                            for (int kr = 2; kr <= FramePartsN[ii6] - 1; kr++)
                            {
                                jj = FrameParts[ii6, kr] - 1;
                                if (ElementEndOffsetI[jj] < 0) ElementEndOffsetI[jj] = 0;
                                if (ElementEndOffsetJ[jj] < 0) ElementEndOffsetJ[jj] = 0;
                                if (icnst == 1) ElementEndOffsetI[jj] = 0;
                                if (jcnst == 1) ElementEndOffsetJ[jj] = 0;

                                farkL = ElementL[jj];

                                // Part 2 gives back the first part's shortfall; for a four-part
                                // frame with a released j end it also gets the i-side station
                                // shift.
                                if (kr == 2) ElementL[jj] = ElementL[jj] + NormalKuvvetLoc;
                                if (jcnst != 0 && FramePartsN[ii6] == 4 && kr == 2)
                                    ElemOffsetBelirLoc[jj] = Oran1 * (1 - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(ii6));

                                // The last inner part gives back the last part's shortfall and, at
                                // an unreleased j end, gets the Oran1-based station shift. With
                                // three parts this is part 2 again, so that part can absorb both
                                // shortfalls.
                                if (kr == FramePartsN[ii6] - 1)
                                {
                                    ElementL[jj] = ElementL[jj] + Lielnd;
                                    if (jcnst == 0) ElemOffsetBelirLoc[jj] = Oran1 * (1 - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(ii6));
                                }

                                // Shift used when re-expressing this part's load fractions:
                                // NormalKuvvetLoc for a three-part frame with an unreleased j end,
                                // Lielnd otherwise. When ordinaryLinMsg holds, only the first
                                // inner part is shifted, by NormalKuvvetLoc, and the other inner
                                // parts get no shift term.
                                double deltaOld = !(FramePartsN[ii6] != 3 || jcnst != 0) ? NormalKuvvetLoc : Lielnd;
                                if (ordinaryLinMsg) deltaOld = (kr == linContinuum) ? NormalKuvvetLoc : 0.0;

                                for (int j = 1; j <= LoadDNumber[jj + 1]; j++)
                                {
                                    if (LoadDValue1[jj + 1, j] != 0 || LoadDValue2[jj + 1, j] != 0 || LoadDValue3[jj + 1, j] != 0 || LoadDValue4[jj + 1, j] != 0)
                                    {
                                        ForceTempA = Math.Round((((LoadDDistance1[jj + 1, j] * farkL) + deltaOld) / ElementL[jj]), 15);
                                        LoadDDistance1[jj + 1, j] = ForceTempA;
                                        LoadDDistance2[jj + 1, j] = ForceTempA;
                                        LoadDDistance3[jj + 1, j] = ForceTempA;
                                        ForceTempA = Math.Round((((LoadDDistance4[jj + 1, j] * farkL) + deltaOld) / ElementL[jj]), 15);
                                        LoadDDistance4[jj + 1, j] = ForceTempA;
                                    }
                                }

                                for (int i = 1; i <= LoadPNumber[jj + 1]; i++)
                                {
                                    if (LoadPValue[jj + 1, i] != 0) LoadPDistance[jj + 1, i] = Math.Round((LoadPDistance[jj + 1, i] * farkL + deltaOld) / ElementL[jj], 15);
                                }
                            }

                            // In the exact split shape every inner part's station shift is cleared
                            // and only the first inner part gets Oran1 × (1 − factor), or zero
                            // when the i end is released. This replaces whatever the loop above
                            // assigned.
                            if (ordinaryLinMsg)
                            {
                                for (int kx = 2; kx <= FramePartsN[ii6] - 1; kx++) ElemOffsetBelirLoc[FrameParts[ii6, kx] - 1] = 0;
                                ElemOffsetBelirLoc[FrameParts[ii6, linContinuum] - 1] =
                                    icnst == 0 ? Oran1 * (1 - linRz) : 0.0;
                            }

                            // Four-part member with a released end: a load that spans the
                            // whole zone part is moved to cover the full part.
                            if (FramePartsN[ii6] == 4 && (icnst != 0 || jcnst != 0))
                            {
                                // loadedPart is part 2 when the j end is released and part 3
                                // otherwise; in the latter case its station shift is cleared.
                                int loadedPart = FrameParts[ii6, jcnst != 0 ? 2 : 3] - 1;
                                if (jcnst == 0) ElemOffsetBelirLoc[loadedPart] = 0;
                                for (int jp = 1; jp <= LoadDNumber[loadedPart + 1]; jp++)
                                {
                                    // A load with nonzero end value whose fractions start above
                                    // zero and span exactly 1 (for example 0.25 to 1.25) is reset
                                    // to cover 0 to 1, with all four distances rewritten.
                                    if (LoadDValue3[loadedPart + 1, jp] != 0 && LoadDDistance3[loadedPart + 1, jp] != 0
                                        && Math.Abs(LoadDDistance4[loadedPart + 1, jp] - LoadDDistance3[loadedPart + 1, jp] - 1) < 1e-9)
                                    {
                                        LoadDDistance1[loadedPart + 1, jp] = 0;
                                        LoadDDistance2[loadedPart + 1, jp] = 0;
                                        LoadDDistance3[loadedPart + 1, jp] = 0;
                                        LoadDDistance4[loadedPart + 1, jp] = 1;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // ana döngü

            for (int ii2 = 0; ii2 <= ElementNumberALL - 1; ii2++)
            {
                // Element loop. Negative offsets are clamped again here, which also covers
                // elements the split-frame pass did not touch.
                if (ElementEndOffsetI[ii2] < 0) ElementEndOffsetI[ii2] = 0;
                if (ElementEndOffsetJ[ii2] < 0) ElementEndOffsetJ[ii2] = 0;

                PointHesaplaksis = 0;

                // ii starts as the element's section count and becomes the index of the last
                // station: one station is added for each nonzero end offset and one for each face
                // reported by RLFace. in1 keeps the plain count, which sets the step. Example: 4
                // sections with both offsets nonzero and no faces give ii = 6, so stations 0 to 6.
                ii = ElementAnalisesSecNumbers[ii2];
                in1 = ii;

                double armI = 0.0;
                double armJ = 0.0;
                // hasArms is false unless RigidLinkMode is on and RLArms reports arms for this
                // element; armI and armJ are arm lengths measured from each end, read later for
                // station positions and zones.
                bool hasArms = RigidLinkMode && RLArms(ii2, out armI, out armJ);
                double[] armDisp = null;

                Oran1 = RLStnOff(ii2, 0, ElementEndOffsetI[ii2]);  // arm + user end offset, i end
                Oran2 = RLStnOff(ii2, 1, ElementEndOffsetJ[ii2]);  // arm + user end offset, j end
                if (Oran1 != 0) ii = ii + 1;
                int faceI = RLFace(ii2, 0);
                int faceJ = RLFace(ii2, 1);
                ii = ii + faceI + faceJ;
                if (Oran2 != 0) ii = ii + 1;

                icnst = 0;
                // icnst, jj and jcnst are reused with new meanings: icnst becomes a flag set when
                // the frame element's LegacyType is 2 (never in beam analysis), and jj and jcnst
                // become the zero-based i and j node indices into UDispAll.
                if (itIsBeamAnalysis != 1)
                {
                    if (FrameElement[ii2 + 1].LegacyType == 2) icnst = 1;
                }

                jj = ElementInode[ii2] - 1;
                jcnst = ElementJnode[ii2] - 1;

                // Rows of the 3×3 rotation block. Row k holds local axis k+1 in global components:
                // the global displacements are rebuilt below as LocalU1·row 0 + LocalU2·row 1 +
                // LocalU3·row 2 per column, and loads in LoadDir 3 to 5 are projected with the
                // same entries.
                TLineElementI1 = TLineElement[ii2, 0, 0];
                TLineElementJ1 = TLineElement[ii2, 0, 1];
                TLineElementK1 = TLineElement[ii2, 0, 2];

                TLineElementI2 = TLineElement[ii2, 1, 0];
                TLineElementJ2 = TLineElement[ii2, 1, 1];
                TLineElementK2 = TLineElement[ii2, 1, 2];

                TLineElementI3 = TLineElement[ii2, 2, 0];
                TLineElementJ3 = TLineElement[ii2, 2, 1];
                TLineElementK3 = TLineElement[ii2, 2, 2];

                UDispAllICNst1 = UDispAll[0, jj];
                UDispAllICNst2 = UDispAll[1, jj];
                UDispAllICNst3 = UDispAll[2, jj];

                UDispAllJCNst1 = UDispAll[0, jcnst];
                UDispAllJCNst2 = UDispAll[1, jcnst];
                UDispAllJCNst3 = UDispAll[2, jcnst];


                // transp is the transpose of the element's connectivity matrix; ConectM is a
                // straight copy.
                for (int i3 = 0; i3 <= 11; i3++)
                {
                    for (int i4 = 0; i4 <= 11; i4++)
                    {
                        transp[i4, i3] = ConectivityMatrix[ii2, i3, i4];
                        ConectM[i3, i4] = ConectivityMatrix[ii2, i3, i4];
                    }
                }

                // Each fixed-end force vector of the element, one per distributed load, then the
                // self-weight vector, then one per point load, is premultiplied by transp and
                // written back. MatrixMultiplication leaves its product in the shared
                // MultiplyMatrix field, which is copied out before the next call overwrites it.
                // The stored vectors are replaced, so the transform applies to whatever they hold
                // on entry.
                for (int i = 1; i <= LoadDNumber[ii2 + 1]; i++)
                {
                    for (int j = 0; j <= 11; j++)
                    {
                        DispDisp[j, 0] = ELforceEXD[ii2, i, j];
                    }

                    MatrixMultiplication(12, 12, 12, 1, transp, DispDisp);

                    for (int j = 0; j <= 11; j++)
                    {
                        ELforceEXD[ii2, i, j] = MultiplyMatrix[j, 0];
                    }
                }

                for (int j = 0; j <= 11; j++)
                {
                    DispDisp[j, 0] = ELforceEXDself[ii2, j];
                }

                MatrixMultiplication(12, 12, 12, 1, transp, DispDisp);

                for (int j = 0; j <= 11; j++)
                {
                    ELforceEXDself[ii2, j] = MultiplyMatrix[j, 0];
                }

                for (int i = 1; i <= LoadPNumber[ii2 + 1]; i++)
                {
                    for (int j = 0; j <= 11; j++)
                    {
                        DispDisp[j, 0] = ELforceEXP[ii2, i, j];
                    }

                    MatrixMultiplication(12, 12, 12, 1, transp, DispDisp);

                    for (int j = 0; j <= 11; j++)
                    {
                        ELforceEXP[ii2, i, j] = MultiplyMatrix[j, 0];
                    }
                }

                for (int i2 = 0; i2 <= 11; i2++)
                {
                    for (int j2 = 0; j2 <= 11; j2++)
                    {
                        TLineM[i2, j2] = TLineElement[ii2, i2, j2];
                    }
                }

                // Global displacement vector of the element: the six degrees of freedom of the i
                // node followed by the six of the j node.
                for (int i3 = 0; i3 <= 5; i3++)
                {
                    DispDisp[i3, 0] = UDispAll[i3, jj];
                    DispDisp[i3 + 6, 0] = UDispAll[i3, jcnst];
                }

                // Rotated into local axes by TLineElement, passed through ConectM and rounded to
                // 15 decimals; LocalDisp then feeds the shape functions.
                MatrixMultiplication(12, 12, 12, 1, TLineM, DispDisp);

                for (int i3 = 0; i3 <= 11; i3++)
                {
                    LocalDisp[i3] = MultiplyMatrix[i3, 0];
                }

                for (int i3 = 0; i3 <= 11; i3++)
                {
                    DispDisp[i3, 0] = LocalDisp[i3];
                }

                MatrixMultiplication(12, 12, 12, 1, ConectM, DispDisp);

                for (int i3 = 0; i3 <= 11; i3++)
                {
                    LocalDisp[i3] = Math.Round(MultiplyMatrix[i3, 0], 15);
                }

                // Rigid arms: move fixed-end forces to the joints and split the
                // local displacements into arm and member parts.
                if (hasArms)
                {
                    // RLFefToJointResults runs first for the element. armDisp is a fresh 12-entry
                    // array passed to RLClearVectors together with LocalDisp and read later for
                    // stations inside an arm, zones −1 and 1.
                    RLFefToJointResults(ii2);
                    armDisp = new double[12];
                    RLClearVectors(ii2, icnst, jj, jcnst, armI, armJ, armDisp, LocalDisp);
                }

                // EndForce10 and EndForce11 are set only at the last station and handed to the
                // P-Delta collector after the station loop.
                EndForce11 = 0;
                EndForce10 = 0;
                // Clear length between the two offsets, divided into in1 equal steps. Example:
                // length 5 with offsets 0.5 and 0.5 and 4 sections gives a clear length of 4 and
                // StepL 1.
                ForceTempA = ElementL[ii2] - Oran1 - Oran2;
                LX = ElementL[ii2];
                StepL = ForceTempA / in1;
                LI = LX;
                // Offsets fill the whole element: a single interval (ii = 1, in1 = 1) is used and
                // PointHesaplaksis marks the case. StepL becomes Oran × factor − Oran, from the j
                // offset when it is nonzero, else from the i offset; Oran 0.5 with factor 0.4
                // gives −0.3.
                if (ForceTempA == 0)
                {
                    PointHesaplaksis = 1;
                    ii = 1;
                    in1 = 1;
                    if (Oran1 != 0) StepL = Oran1 * ElementRigidzonefactor[ii2] - Oran1;
                    if (Oran2 != 0) StepL = Oran2 * ElementRigidzonefactor[ii2] - Oran2;
                    ForceTempA = StepL;
                }

                // Station positions. Later rules override earlier ones, so their order matters.
                // With length 5, offsets 0.5 and 0.5, StepL 1 and ii 6, rows give 0, 0.5, 1.5,
                // 2.5, 3.5, 4.5 from the j-offset rule and 5 from the last-row rule. Face rules
                // put stations at armI and LX − armJ, and the PointHesaplaksis rules cover the
                // single interval.
                for (row = 0; row <= ii; row++)
                {
                    Loc = Math.Round(row * StepL, rounding);
                    if (Oran1 != 0 & row != 0) Loc = Math.Round((row - 1 - faceI) * StepL + Oran1, rounding);
                    if (faceI == 1 & row == 1) Loc = Math.Round(armI, rounding);
                    if (row == ii & PointHesaplaksis == 0) Loc = Math.Round(LX, rounding);
                    if (Oran2 != 0 & row == ii - 1 - faceJ) Loc = Math.Round(LX - Oran2, rounding);
                    if (faceJ == 1 & row == ii - 1) Loc = Math.Round(LX - armJ, rounding);
                    if (PointHesaplaksis == 1 & Oran2 != 0 & row == ii - 1) Loc = Math.Round(StepL, rounding);
                    if (Oran1 != 0 & row == 0 & PointHesaplaksis == 1) Loc = Math.Round(ForceTempA, rounding);
                    // The station shift moves Loc for the load sums and stored positions;
                    // PDeltaStaX receives the unshifted position.
                    Loc += ElemOffsetBelirLoc[ii2];
                    PDeltaStaX(ii2, row, Loc - ElemOffsetBelirLoc[ii2]);

                    // Point-load sums, reset at each station.
                    AxialSumP = 0;
                    ShearSum2P = 0;
                    ShearSum3P = 0;
                    TorsionSumP = 0;
                    MomentSum2P = 0;
                    MomentSum3P = 0;
                    EndSum11P = 0;
                    EndSum10P = 0;

                    // point loads
                    if (LoadPNumber[ii2 + 1] >= 1)
                    {
                        for (int i = 1; i <= LoadPNumber[ii2 + 1]; i++)
                        {
                            LoadAxial = 0;
                            LoadShear2 = 0;
                            LoadShear3 = 0;
                            LoadTorsion = 0;
                            LoadMoment2 = 0;
                            LoadMoment3 = 0;
                            LoadShear2M = 0;
                            LoadShear3M = 0;
                            // Absolute load position from the stored fraction, with the same
                            // station shift. A load counts only at stations strictly past it (Loc
                            // > PDistance), so at a station exactly on the load its jump is not
                            // yet applied. LoadDir 0, 1, 2 pick the axial, axis-2 and axis-3
                            // components, and LoadKind 1 is a force and 2 a moment.
                            PDistance = Math.Round(LoadPDistance[ii2 + 1, i] * ElementL[ii2] + ElemOffsetBelirLoc[ii2], rounding);
                            LoadDir = LoadPDirection[ii2 + 1, i];
                            LoadKind = LoadPType[ii2 + 1, i];
                            LoadValue = LoadPValue[ii2 + 1, i];
                            if (Loc > PDistance)
                            {
                                if (LoadDir == 0 & LoadKind == 1)
                                {
                                    LoadAxial = LoadValue;
                                }
                                if (LoadDir == 0 & LoadKind == 2)
                                {
                                    LoadTorsion = LoadValue;
                                }
                                if (LoadDir == 1 & LoadKind == 1)
                                {
                                    LoadShear2 = LoadValue;
                                    // A transverse force also adds a moment about the station
                                    // equal to load × (Loc − PDistance); 10 at position 2 seen
                                    // from Loc 3 gives LoadShear2 10 and LoadShear2M 10.
                                    LoadShear2M = LoadValue * (Loc - PDistance);
                                }
                                if (LoadDir == 1 & LoadKind == 2)
                                {
                                    LoadMoment2 = LoadValue;
                                }
                                if (LoadDir == 2 & LoadKind == 1)
                                {
                                    LoadShear3 = LoadValue;
                                    LoadShear3M = LoadValue * (Loc - PDistance);
                                }
                                if (LoadDir == 2 & LoadKind == 2)
                                {
                                    LoadMoment3 = LoadValue;
                                }
                            }
                            // Each point load's rotated fixed-end vector supplies the i-end values
                            // at indices 0 to 5, from which loads already passed are subtracted.
                            // The moments also carry the i-end shear times Loc, with opposite
                            // signs for the two bending axes. Indices 10 and 11 are summed
                            // separately for the j-end values.
                            AxialSumP += ELforceEXP[ii2, i, 0] - LoadAxial;
                            ShearSum2P += ELforceEXP[ii2, i, 1] - LoadShear2;
                            ShearSum3P += ELforceEXP[ii2, i, 2] - LoadShear3;
                            TorsionSumP += ELforceEXP[ii2, i, 3] - LoadTorsion;
                            MomentSum2P += ELforceEXP[ii2, i, 4] + ELforceEXP[ii2, i, 2] * Loc - LoadShear3M - LoadMoment2;
                            MomentSum3P += ELforceEXP[ii2, i, 5] - ELforceEXP[ii2, i, 1] * Loc + LoadShear2M - LoadMoment3;
                            EndSum10P += ELforceEXP[ii2, i, 10];
                            EndSum11P += ELforceEXP[ii2, i, 11];
                        }
                    }

                    AxialSumD = 0;
                    ShearSum2D = 0;
                    ShearSum3D = 0;
                    TorsionSumD = 0;
                    MomentSum2D = 0;
                    MomentSum3D = 0;
                    EndSum11D = 0;
                    EndSum10D = 0;

                    // distributed loads
                    if (LoadDNumber[ii2 + 1] >= 1)
                    {
                        for (int j = 1; j <= LoadDNumber[ii2 + 1]; j++)
                        {
                            Force1 = 0;
                            Force2 = 0;
                            Force3 = 0;
                            Force4 = 0;
                            Force5 = 0;
                            Force6 = 0;
                            LoadAxial = 0;
                            LoadTorsion = 0;
                            LoadMoment2 = 0;
                            LoadMoment3 = 0;
                            LoadShear2 = 0;
                            LoadShear2M = 0;
                            LoadShear3 = 0;
                            LoadShear3M = 0;
                            // Start and end of the load from fractions Dist3 and Dist4 times the
                            // full length LI, plus the station shift; distances 1 and 2 are not
                            // read here.
                            Dist3 = LoadDDistance3[ii2 + 1, j];
                            Dist4 = LoadDDistance4[ii2 + 1, j];
                            LoadStart = Math.Round(Dist3 * LI + ElemOffsetBelirLoc[ii2], rounding);
                            LoadEnd = Math.Round(Dist4 * LI + ElemOffsetBelirLoc[ii2], rounding);
                            LoadDir = LoadDDirection[ii2 + 1, j];
                            LoadKind = LoadDType[ii2 + 1, j];
                            Value3 = LoadDValue3[ii2 + 1, j];
                            Value4 = LoadDValue4[ii2 + 1, j];
                            UniformValue = LoadDUniform[ii2 + 1, j];
                            projected = 0;
                            // Cleared for each load so components of the previous load cannot
                            // carry over.
                            Array.Clear(DirValues, 0, DirValues.Length);
                            Array.Clear(DirUniform, 0, DirUniform.Length);
                            DirValues[1, 1] = Value3;
                            DirValues[2, 1] = Value4;
                            DirUniform[1] = UniformValue;
                            // LoadDir 3, 4 and 5 act along the global axes used for DispGX, DispGY
                            // and DispGZ. They are projected onto the three local axes with the
                            // matching rotation entries, the third with its sign reversed, and
                            // projected marks that each component is handled as its own local
                            // direction.
                            if (LoadDir == 3)
                            {
                                DirUniform[1] = UniformValue * TLineElementI1;
                                DirUniform[2] = UniformValue * TLineElementI2;
                                DirUniform[3] = UniformValue * TLineElementI3;
                                DirValues[1, 1] = Value3 * TLineElementI1;
                                DirValues[1, 2] = Value3 * TLineElementI2;
                                DirValues[1, 3] = Value3 * TLineElementI3;
                                DirValues[2, 1] = Value4 * TLineElementI1;
                                DirValues[2, 2] = Value4 * TLineElementI2;
                                DirValues[2, 3] = Value4 * TLineElementI3;
                                projected = 1;
                            }
                            if (LoadDir == 4)
                            {
                                DirUniform[1] = UniformValue * TLineElementJ1;
                                DirUniform[2] = UniformValue * TLineElementJ2;
                                DirUniform[3] = UniformValue * TLineElementJ3;
                                DirValues[1, 1] = Value3 * TLineElementJ1;
                                DirValues[1, 2] = Value3 * TLineElementJ2;
                                DirValues[1, 3] = Value3 * TLineElementJ3;
                                DirValues[2, 1] = Value4 * TLineElementJ1;
                                DirValues[2, 2] = Value4 * TLineElementJ2;
                                DirValues[2, 3] = Value4 * TLineElementJ3;
                                projected = 1;
                            }
                            if (LoadDir == 5)
                            {
                                DirUniform[1] = -UniformValue * TLineElementK1;
                                DirUniform[2] = -UniformValue * TLineElementK2;
                                DirUniform[3] = -UniformValue * TLineElementK3;
                                DirValues[1, 1] = -Value3 * TLineElementK1;
                                DirValues[1, 2] = -Value3 * TLineElementK2;
                                DirValues[1, 3] = -Value3 * TLineElementK3;
                                DirValues[2, 1] = -Value4 * TLineElementK1;
                                DirValues[2, 2] = -Value4 * TLineElementK2;
                                DirValues[2, 3] = -Value4 * TLineElementK3;
                                projected = 1;
                            }

                            // Components 1 to 3. For a projected load LoadDir is reset to sr − 1.
                            // Force1 to Force6 are overwritten, not summed, on each pass, but each
                            // Load* variable belongs to one direction and keeps its value across
                            // passes, so the last pass reflects every nonzero component. A load in
                            // local axes uses column 1 only and leaves through the break; if all
                            // its values are zero, Force1 to Force6 stay zero.
                            for (int sr = 1; sr <= 3; sr++)
                            {
                                if (DirUniform[sr] != 0 || DirValues[1, sr] != 0 || DirValues[2, sr] != 0)
                                {
                                    Value3 = DirValues[1, sr];
                                    Value4 = DirValues[2, sr];
                                    UniformValue = DirUniform[sr];
                                    if (projected == 1) LoadDir = sr - 1;

                                    if (LoadKind == 1)
                                    {
                                        // Axial: the uniform part acts from Loc 0 regardless of
                                        // LoadStart and LoadEnd; the varying part is the trapezoid
                                        // area up to the station. Value3 2, Value4 4 from 1 to 3
                                        // at Loc 2 give Intensity 3 and area (2 + 3) × 1 / 2 =
                                        // 2.5. Past LoadEnd the whole area counts, a zero-length
                                        // load adds only the uniform part, and a negative Loc uses
                                        // LoadStart − Loc as the length.
                                        if (LoadDir == 0)
                                        {
                                            LoadAxial = UniformValue * Loc;
                                            if (LoadEnd - LoadStart != 0)
                                            {
                                                if (LoadStart < Loc & Loc <= LoadEnd)
                                                {
                                                    Intensity = Value3 + (Loc - LoadStart) * (Value4 - Value3) / (LoadEnd - LoadStart);
                                                    if (Loc >= 0) LoadAxial += (Value3 + Intensity) * (Loc - LoadStart) / 2;
                                                    if (Loc < 0) LoadAxial += (Value3 + Intensity) * (-Loc + LoadStart) / 2;
                                                }
                                                if (Loc > LoadEnd)
                                                {
                                                    Intensity = Value4;
                                                    LoadAxial += (Value3 + Intensity) * (LoadEnd - LoadStart) / 2;
                                                }
                                            }
                                        }
                                        if (LoadDir == 1)
                                        {
                                            LoadShear2 = UniformValue * Loc;
                                            // The moment about the station uses w·Loc²/2 for the
                                            // uniform part and, inside the load, a rectangle
                                            // Value3·a²/2 plus a triangle (Intensity −
                                            // Value3)·a²/6 with a = Loc − LoadStart. The same load
                                            // at Loc 2 gives 2·1/2 + 1/6 ≈ 1.167.
                                            LoadShear2M = UniformValue * Loc * Loc / 2;
                                            if (LoadEnd - LoadStart != 0)
                                            {
                                                if (LoadStart < Loc & Loc <= LoadEnd)
                                                {
                                                    Intensity = Value3 + (Loc - LoadStart) * (Value4 - Value3) / (LoadEnd - LoadStart);
                                                    if (Loc >= 0) LoadShear2 += (Value3 + Intensity) * (Loc - LoadStart) / 2;
                                                    if (Loc < 0) LoadShear2 += (Value3 + Intensity) * (-Loc + LoadStart) / 2;
                                                    LoadShear2M += Value3 * (Loc - LoadStart) * (Loc - LoadStart) / 2 + (Intensity - Value3) * (Loc - LoadStart) * (Loc - LoadStart) / 6;
                                                }
                                                if (Loc > LoadEnd)
                                                {
                                                    Intensity = Value4;
                                                    LoadShear2 += (Value3 + Intensity) * (LoadEnd - LoadStart) / 2;
                                                    // Past the end, each block's resultant is multiplied
                                                    // by its arm: the rectangle's centroid sits at
                                                    // LoadStart + s/2 and the triangle's at LoadStart +
                                                    // 2s/3, s being the load length. Value3 2, Value4 4
                                                    // from 1 to 3 at Loc 4 give 2·2·2 + 2·2·(5/3)/2 ≈
                                                    // 11.333, the trapezoid's total 6 times its arm
                                                    // 1.889.
                                                    LoadShear2M += Value3 * (LoadEnd - LoadStart) * (Loc - (LoadEnd - LoadStart) / 2 - LoadStart) + (Intensity - Value3) * (LoadEnd - LoadStart) * (Loc - 2 * (LoadEnd - LoadStart) / 3 - LoadStart) / 2;
                                                }
                                            }
                                        }
                                        // Axis 3 repeats the axis-2 formulas into LoadShear3 and
                                        // LoadShear3M.
                                        if (LoadDir == 2)
                                        {
                                            LoadShear3 = UniformValue * Loc;
                                            LoadShear3M = UniformValue * Loc * Loc / 2;
                                            if (LoadEnd - LoadStart != 0)
                                            {
                                                if (LoadStart < Loc & Loc <= LoadEnd)
                                                {
                                                    Intensity = Value3 + (Loc - LoadStart) * (Value4 - Value3) / (LoadEnd - LoadStart);
                                                    if (Loc >= 0) LoadShear3 += (Value3 + Intensity) * (Loc - LoadStart) / 2;
                                                    if (Loc < 0) LoadShear3 += (Value3 + Intensity) * (-Loc + LoadStart) / 2;
                                                    LoadShear3M += Value3 * (Loc - LoadStart) * (Loc - LoadStart) / 2 + (Intensity - Value3) * (Loc - LoadStart) * (Loc - LoadStart) / 6;
                                                }
                                                if (Loc > LoadEnd)
                                                {
                                                    Intensity = Value4;
                                                    LoadShear3 += (Value3 + Intensity) * (LoadEnd - LoadStart) / 2;
                                                    LoadShear3M += Value3 * (LoadEnd - LoadStart) * (Loc - (LoadEnd - LoadStart) / 2 - LoadStart) + (Intensity - Value3) * (LoadEnd - LoadStart) * (Loc - 2 * (LoadEnd - LoadStart) / 3 - LoadStart) / 2;
                                                }
                                            }
                                        }
                                    }

                                    // Distributed moments add only their resultant up to the
                                    // station, with the uniform part from Loc 0 and the trapezoid
                                    // as in the axial case; they carry no arm term.
                                    if (LoadKind == 2)
                                    {
                                        if (LoadDir == 0)
                                        {
                                            LoadTorsion = UniformValue * Loc;
                                            if (LoadEnd - LoadStart != 0)
                                            {
                                                if (LoadStart < Loc & Loc <= LoadEnd)
                                                {
                                                    Intensity = Value3 + (Loc - LoadStart) * (Value4 - Value3) / (LoadEnd - LoadStart);
                                                    LoadTorsion += (Value3 + Intensity) * (Loc - LoadStart) / 2;
                                                }
                                                if (Loc > LoadEnd)
                                                {
                                                    Intensity = Value4;
                                                    LoadTorsion += (Value3 + Intensity) * (LoadEnd - LoadStart) / 2;
                                                }
                                            }
                                        }
                                        if (LoadDir == 1)
                                        {
                                            LoadMoment2 = UniformValue * Loc;
                                            if (LoadEnd - LoadStart != 0)
                                            {
                                                if (LoadStart < Loc & Loc <= LoadEnd)
                                                {
                                                    Intensity = Value3 + (Loc - LoadStart) * (Value4 - Value3) / (LoadEnd - LoadStart);
                                                    LoadMoment2 += (Value3 + Intensity) * (Loc - LoadStart) / 2;
                                                }
                                                if (Loc > LoadEnd)
                                                {
                                                    Intensity = Value4;
                                                    LoadMoment2 += (Value3 + Intensity) * (LoadEnd - LoadStart) / 2;
                                                }
                                            }
                                        }
                                        if (LoadDir == 2)
                                        {
                                            LoadMoment3 = UniformValue * Loc;
                                            if (LoadEnd - LoadStart != 0)
                                            {
                                                if (LoadStart < Loc & Loc <= LoadEnd)
                                                {
                                                    Intensity = Value3 + (Loc - LoadStart) * (Value4 - Value3) / (LoadEnd - LoadStart);
                                                    LoadMoment3 += (Value3 + Intensity) * (Loc - LoadStart) / 2;
                                                }
                                                if (Loc > LoadEnd)
                                                {
                                                    Intensity = Value4;
                                                    LoadMoment3 += (Value3 + Intensity) * (LoadEnd - LoadStart) / 2;
                                                }
                                            }
                                        }
                                    }

                                    // Same combination as for point loads, using this load's
                                    // rotated fixed-end vector.
                                    Force1 = ELforceEXD[ii2, j, 0] - LoadAxial;
                                    Force2 = ELforceEXD[ii2, j, 1] - LoadShear2;
                                    Force3 = ELforceEXD[ii2, j, 2] - LoadShear3;
                                    Force4 = ELforceEXD[ii2, j, 3] - LoadTorsion;
                                    Force5 = ELforceEXD[ii2, j, 4] + ELforceEXD[ii2, j, 2] * Loc - LoadShear3M - LoadMoment2;
                                    Force6 = ELforceEXD[ii2, j, 5] - ELforceEXD[ii2, j, 1] * Loc + LoadShear2M - LoadMoment3;
                                    if (projected == 0)
                                    {
                                        break;
                                    }
                                }
                            }

                            // Accumulated after the component loop, so a projected load enters
                            // once with all its components.
                            AxialSumD += Force1;
                            ShearSum2D += Force2;
                            ShearSum3D += Force3;
                            TorsionSumD += Force4;
                            MomentSum2D += Force5;
                            MomentSum3D += Force6;
                            EndSum10D += ELforceEXD[ii2, j, 10];
                            EndSum11D += ELforceEXD[ii2, j, 11];
                        }
                    }

                    // Section forces at the station: the load sums minus the element's ELforce
                    // i-end entries, with the ELforce shears times Loc added to the moments.
                    // Moment2 takes the sums with the opposite sign to Moment3.
                    Axial = AxialSumD + AxialSumP - ELforce[ii2, 0];
                    Shear2 = ShearSum2D + ShearSum2P - ELforce[ii2, 1];
                    Shear3 = ShearSum3D + ShearSum3P - ELforce[ii2, 2];
                    Torsion = TorsionSumD + TorsionSumP - ELforce[ii2, 3];
                    Moment2 = -MomentSum2D - MomentSum2P + ELforce[ii2, 4] + ELforce[ii2, 2] * Loc;
                    Moment3 = MomentSum3D + MomentSum3P - ELforce[ii2, 5] + ELforce[ii2, 1] * Loc;

                    // Station 0 stores the i-end values and the last station the j-end values in
                    // FrameNodeReactionsL, each component with the sign written here.
                    if (row == 0)
                    {
                        FrameNodeReactionsL[ii2, 0] = -Axial;
                        FrameNodeReactionsL[ii2, 1] = -Shear2;
                        FrameNodeReactionsL[ii2, 2] = -Shear3;
                        FrameNodeReactionsL[ii2, 3] = Torsion;
                        FrameNodeReactionsL[ii2, 4] = -Moment2;
                        FrameNodeReactionsL[ii2, 5] = Moment3;
                    }
                    if (row == ii)
                    {
                        FrameNodeReactionsL[ii2, 6] = Axial;
                        FrameNodeReactionsL[ii2, 7] = Shear2;
                        FrameNodeReactionsL[ii2, 8] = Shear3;
                        FrameNodeReactionsL[ii2, 9] = -Torsion;
                        FrameNodeReactionsL[ii2, 10] = Moment2;
                        FrameNodeReactionsL[ii2, 11] = -Moment3;
                        // Combine the summed indices 10 and 11 of all fixed-end vectors with
                        // ELforce entries 10 and 11.
                        EndForce10 = EndSum10D + EndSum10P - ELforce[ii2, 10];
                        EndForce11 = EndSum11D + EndSum11P - ELforce[ii2, 11];
                    }

                    // In the single-interval case the position changes after the forces were
                    // computed, so the deflection below uses 0, LX or the station shift instead of
                    // the force station's Loc.
                    if (Oran1 != 0 & row == 0 & PointHesaplaksis == 1) Loc = 0;
                    if (row == ii & PointHesaplaksis == 1) Loc = Math.Round(LX, rounding);
                    if (PointHesaplaksis == 1 & Oran2 != 0 & row == ii - 1) Loc = ElemOffsetBelirLoc[ii2];

                    // deflected shape
                    dzi = Loc - ElemOffsetBelirLoc[ii2];
                    // By default the cubic spans the full length LI, with dzi measured from the
                    // element start without the station shift.
                    dz2 = dzi * dzi;
                    dz3 = dzi * dzi * dzi;
                    Ls = LI;
                    Ls2 = LI * LI;
                    Ls3 = LI * LI * LI;
                    int zone = 0;
                    double phiY = FaiY[ii2];
                    double phiZ = FaiZ[ii2];
                    double[] savedDisp = null;
                    // With arms, RLZone2 places Loc in a zone. Zone 0 measures from hingeI over
                    // the length between the hinges. Zones −2 and 2 lie between an arm and its
                    // hinge and survive only when RLChain holds a gap chain for the element; they
                    // use that chain's phi values and, for this station only, rlGapU1 or rlGapU2
                    // in place of LocalDisp. Other zones keep the default lengths here.
                    if (hasArms)
                    {
                        double hingeI;
                        double hingeJ;
                        RLHinge(ii2, out hingeI, out hingeJ);
                        MIBEZO.Analysis.FrameLocalStiffness.GapChain gapChain;
                        RLChain.TryGetValue(ii2, out gapChain);
                        zone = RLZone2(Loc, ElementL[ii2], armI, armJ, hingeI, hingeJ);
                        if (gapChain == null && (zone == 2 || zone == -2)) zone = 0;
                        if (zone == 0)
                        {
                            dzi = Loc - hingeI;
                            Ls = ElementL[ii2] - hingeI - hingeJ;
                        }
                        else if (zone == -2)
                        {
                            dzi = Loc - armI;
                            Ls = hingeI - armI;
                            phiY = gapChain.FaiYg1;
                            phiZ = gapChain.FaiZg1;
                            // The clone is put back after the shape functions, so later stations
                            // still see the member's own displacements.
                            savedDisp = (double[])LocalDisp.Clone();
                            for (int k1 = 0; k1 < 12; k1++) LocalDisp[k1] = rlGapU1[k1];
                        }
                        else if (zone == 2)
                        {
                            dzi = Loc - (ElementL[ii2] - hingeJ);
                            Ls = hingeJ - armJ;
                            phiY = gapChain.FaiYg2;
                            phiZ = gapChain.FaiZg2;
                            savedDisp = (double[])LocalDisp.Clone();
                            for (int k1 = 0; k1 < 12; k1++) LocalDisp[k1] = rlGapU2[k1];
                        }
                        if (zone == 0 || zone == -2 || zone == 2)
                        {
                            Ls2 = Ls * Ls;
                            Ls3 = Ls2 * Ls;
                            dz2 = dzi * dzi;
                            dz3 = dz2 * dzi;
                        }
                    }

                    // Axial displacement, linear between the two ends.
                    LocalU1 = (1 - dzi / Ls) * LocalDisp[0] + dzi / Ls * LocalDisp[6];

                    // Transverse displacement along axis 2 from the translations at indices 1 and
                    // 7 and rotations at 5 and 11, with phiY as the shear term. The polynomials
                    // return exactly ui at dzi 0 and uj at dzi Ls; with phi 0 at mid-length they
                    // reduce to ui/2 + uj/2 + (ri − rj)·Ls/8.
                    ui = LocalDisp[1];
                    uj = LocalDisp[7];
                    ri = LocalDisp[5];
                    rj = LocalDisp[11];
                    phi = phiY;
                    coef = 1 / (Ls3 * (1 + phi));
                    N1 = 2 * dz3 - 3 * Ls * dz2 - phi * Ls2 * dzi + Ls3 * (1 + phi);
                    N2 = Ls * dz3 - Ls2 * (2 + phi / 2) * dz2 + Ls3 * (1 + phi / 2) * dzi;
                    N3 = -2 * dz3 + 3 * Ls * dz2 + phi * Ls2 * dzi;
                    N4 = Ls * dz3 - Ls2 * (1 - phi / 2) * dz2 - phi * Ls3 * dzi / 2;
                    LocalU2 = coef * (N1 * ui + N2 * ri + N3 * uj + N4 * rj);

                    // Axis 3 uses translations 2 and 8 and rotations 4 and 10 with phiZ, the
                    // rotation terms entering with a minus sign.
                    ui = LocalDisp[2];
                    uj = LocalDisp[8];
                    ri = LocalDisp[4];
                    rj = LocalDisp[10];
                    phi = phiZ;
                    coef = 1 / (Ls3 * (1 + phi));
                    N1 = 2 * dz3 - 3 * Ls * dz2 - phi * Ls2 * dzi + Ls3 * (1 + phi);
                    N2 = Ls * dz3 - Ls2 * (2 + phi / 2) * dz2 + Ls3 * (1 + phi / 2) * dzi;
                    N3 = -2 * dz3 + 3 * Ls * dz2 + phi * Ls2 * dzi;
                    N4 = Ls * dz3 - Ls2 * (1 - phi / 2) * dz2 - phi * Ls3 * dzi / 2;
                    LocalU3 = coef * (N1 * ui - N2 * ri + N3 * uj - N4 * rj);

                    // LocalR3 and LocalR2 are the derivatives with respect to dzi of the two
                    // displacement polynomials above, with the same sign pattern; at dzi 0 with
                    // phi 0 they give LocalDisp[5] and −LocalDisp[4].
                    ui = LocalDisp[1];
                    uj = LocalDisp[7];
                    ri = LocalDisp[5];
                    rj = LocalDisp[11];
                    phi = phiY;
                    coef = 1 / (Ls3 * (1 + phi));
                    N1 = 6 * dz2 - 6 * Ls * dzi - phi * Ls2;
                    N2 = 3 * Ls * dz2 - 2 * Ls2 * (2 + phi / 2) * dzi + Ls3 * (1 + phi / 2);
                    N3 = -6 * dz2 + 6 * Ls * dzi + phi * Ls2;
                    N4 = 3 * Ls * dz2 - 2 * Ls2 * (1 - phi / 2) * dzi - phi * Ls3 / 2;
                    LocalR3 = coef * (N1 * ui + N2 * ri + N3 * uj + N4 * rj);

                    ui = LocalDisp[2];
                    uj = LocalDisp[8];
                    ri = LocalDisp[4];
                    rj = LocalDisp[10];
                    phi = phiZ;
                    coef = 1 / (Ls3 * (1 + phi));
                    N1 = 6 * dz2 - 6 * Ls * dzi - phi * Ls2;
                    N2 = 3 * Ls * dz2 - 2 * Ls2 * (2 + phi / 2) * dzi + Ls3 * (1 + phi / 2);
                    N3 = -6 * dz2 + 6 * Ls * dzi + phi * Ls2;
                    N4 = 3 * Ls * dz2 - 2 * Ls2 * (1 - phi / 2) * dzi - phi * Ls3 / 2;
                    LocalR2 = coef * (N1 * ui - N2 * ri + N3 * uj - N4 * rj);

                    // Restores the member displacements swapped in for a gap zone.
                    if (savedDisp != null)
                    {
                        for (int k1 = 0; k1 < 12; k1++) LocalDisp[k1] = savedDisp[k1];
                    }

                    // With arms, the axial displacement is reinterpolated over the full ElementL
                    // using Loc, from rlFaceU when it and a gap vector exist, otherwise from the
                    // member's own end values.
                    if (hasArms)
                    {
                        bool useFace = rlFaceU != null && (rlGapU1 != null || rlGapU2 != null);
                        double axialI = useFace ? rlFaceU[0] : LocalDisp[0];
                        double axialJ = useFace ? rlFaceU[6] : LocalDisp[6];
                        LocalU1 = (1 - Loc / ElementL[ii2]) * axialI + Loc / ElementL[ii2] * axialJ;
                    }

                    // inside a rigid arm the section moves with the arm
                    if (hasArms && zone == -1)
                    {
                        // Inside the i arm the section follows the arm's rigid-body motion:
                        // translation plus Loc times rotation, with the rotations taken directly.
                        // In the j arm the lever fromJ is measured back from the j end and is
                        // negative.
                        LocalU2 = armDisp[1] + Loc * armDisp[5];
                        LocalU3 = armDisp[2] - Loc * armDisp[4];
                        LocalR3 = armDisp[5];
                        LocalR2 = -armDisp[4];
                    }
                    else if (hasArms && zone == 1)
                    {
                        double fromJ = Loc - ElementL[ii2];
                        LocalU2 = armDisp[7] + fromJ * armDisp[11];
                        LocalU3 = armDisp[8] - fromJ * armDisp[10];
                        LocalR3 = armDisp[11];
                        LocalR2 = -armDisp[10];
                    }

                    double partU1 = 0.0;
                    double partU2 = 0.0;
                    double partU3 = 0.0;
                    double partR2 = 0.0;
                    double partR3 = 0.0;
                    // AddConsistentParticular receives the zone, distances and phi values used
                    // above and returns five terms through ref; they are added after the arm
                    // overrides, so they apply in every zone.
                    AddConsistentParticular(ii2, hasArms, zone, armI, armJ, dzi, Ls, Loc - ElemOffsetBelirLoc[ii2], phiY, phiZ, ref partU1, ref partU2, ref partU3, ref partR2, ref partR3);
                    LocalU1 += partU1;
                    LocalU2 += partU2;
                    LocalU3 += partU3;
                    LocalR2 += partR2;
                    LocalR3 += partR3;

                    // Back to global axes through the transpose of the rotation block.
                    DispGX = LocalU1 * TLineElementI1 + LocalU2 * TLineElementI2 + LocalU3 * TLineElementI3;
                    DispGY = LocalU1 * TLineElementJ1 + LocalU2 * TLineElementJ2 + LocalU3 * TLineElementJ3;
                    DispGZ = LocalU1 * TLineElementK1 + LocalU2 * TLineElementK2 + LocalU3 * TLineElementK3;

                    // With itIsBeamAnalysis 0 the station goes into the element arrays, only when
                    // PatternResultsSlotOk allows; array 3 takes Moment3, 4 Shear3 and 5 Moment2.
                    // Any other value writes into the bridge's beam arrays at the index anyFrame
                    // gives, without local displacements and without that slot check.
                    if (itIsBeamAnalysis == 0)
                    {
                        if (PatternResultsSlotOk())
                        {
                            ResultValue1[ii2 + 1, selectedLoadDPattern, row] = Axial;
                            ResultValue2[ii2 + 1, selectedLoadDPattern, row] = Shear2;
                            ResultValue3[ii2 + 1, selectedLoadDPattern, row] = Moment3;
                            ResultValue4[ii2 + 1, selectedLoadDPattern, row] = Shear3;
                            ResultValue5[ii2 + 1, selectedLoadDPattern, row] = Moment2;
                            ResultValue6[ii2 + 1, selectedLoadDPattern, row] = Torsion;
                            ResultValue7[ii2 + 1, selectedLoadDPattern, row] = DispGX;
                            ResultValue8[ii2 + 1, selectedLoadDPattern, row] = DispGY;
                            ResultValue9[ii2 + 1, selectedLoadDPattern, row] = DispGZ;
                            ResultValue7L[ii2 + 1, selectedLoadDPattern, row] = LocalU1;
                            ResultValue8L[ii2 + 1, selectedLoadDPattern, row] = LocalU2;
                            ResultValue9L[ii2 + 1, selectedLoadDPattern, row] = LocalU3;
                            ResultValue8LR[ii2 + 1, selectedLoadDPattern, row] = LocalR2;
                            ResultValue9LR[ii2 + 1, selectedLoadDPattern, row] = LocalR3;
                        }
                    }
                    else
                    {
                        int beamNo = anyFrame[ii2 + 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1B[beamNo, selectedLoadDPattern, row] = Axial;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2B[beamNo, selectedLoadDPattern, row] = Shear2;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3B[beamNo, selectedLoadDPattern, row] = Moment3;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4B[beamNo, selectedLoadDPattern, row] = Shear3;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5B[beamNo, selectedLoadDPattern, row] = Moment2;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6B[beamNo, selectedLoadDPattern, row] = Torsion;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7B[beamNo, selectedLoadDPattern, row] = DispGX;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8B[beamNo, selectedLoadDPattern, row] = DispGY;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9B[beamNo, selectedLoadDPattern, row] = DispGZ;
                    }
                }

                // P-Delta data is collected per element after all its stations, only when
                // RecoverPDeltaMemberForces returns true.
                if (RecoverPDeltaMemberForces()) PDeltaCollect(ii2, ii, LX, EndForce10, EndForce11, PointHesaplaksis, Oran1, Oran2);
            }

            // The member-force pass runs once, after every element has been collected.
            if (RecoverPDeltaMemberForces()) PDeltaMemberForcesPass();

            // gather element results onto their frames
            if (itIsBeamAnalysis != 1 && PatternResultsSlotOk())
            {
                // Frame assembly for the same pattern slot just written.
                pat = selectedLoadDPattern;
                Li = 0;
                LSum = 0;
                Oran1 = 0;
                Oran2 = 0;
                int resultIndex = -1;
                int elemNo = 0;
                for (int ii3 = 1; ii3 <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); ii3++)
                {
                    icnst = FrameElementreleaseI[ii3];
                    jcnst = FrameElementreleaseJ[ii3];
                    // A frame with rigid-zone factor exactly 0 counts an end as released when any
                    // of its six release getters returns something other than −1; otherwise the
                    // stored release flags stand.
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(ii3) == 0)
                    {
                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(ii3) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(ii3) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(ii3) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(ii3) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(ii3) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(ii3) != -1) icnst = 1;
                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(ii3) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(ii3) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(ii3) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(ii3) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(ii3) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(ii3) != -1) jcnst = 1;
                    }
                    resultIndex = -1;
                    LSum = 0;
                    Oran1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(ii3) / TcProbeRatio;
                    Oran2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(ii3) / TcProbeRatio;
                    // Parts are walked in order with the same station counting as the element
                    // loop. resultIndex runs on across parts, so the station ending one part and
                    // the one starting the next are both stored at the same frame position. LSum
                    // is the frame position where the current part starts.
                    for (int kp = 1; kp <= FramePartsN[ii3]; kp++)
                    {
                        elemNo = FrameParts[ii3, kp];
                        LX = ElementL[elemNo - 1];
                        Oran1 = RLStnOff(elemNo - 1, 0, ElementEndOffsetI[elemNo - 1]);
                        Oran2 = RLStnOff(elemNo - 1, 1, ElementEndOffsetJ[elemNo - 1]);
                        ii = ElementAnalisesSecNumbers[elemNo - 1];
                        in1 = ii;
                        if (Oran1 != 0) ii++;
                        int faceI = RLFace(elemNo - 1, 0);
                        int faceJ = RLFace(elemNo - 1, 1);
                        ii += faceI + faceJ;
                        if (Oran2 != 0) ii++;
                        ForceTempA = LX - Oran1 - Oran2;
                        StepL = ForceTempA / in1;
                        // A clear length of zero or less falls back to a single interval with ii =
                        // 1.
                        if (ForceTempA <= 0)
                        {
                            ii = 1;
                            ForceTempA = 0;
                            if (Oran1 != 0) StepL = Oran1 * ElementRigidzonefactor[elemNo - 1] - Oran1;
                            if (Oran2 != 0) StepL = Oran2 * ElementRigidzonefactor[elemNo - 1] - Oran2;
                            ForceTempA = StepL;
                        }
                        for (row = 0; row <= ii; row++)
                        {
                            resultIndex++;
                            // Li is the station's frame position, the in-part position plus LSum,
                            // with the same override order as the element loop; the last row sits
                            // at the part end.
                            Li = Math.Round(row * StepL + LSum, rounding);
                            if (Oran1 != 0 & row != 0) Li = Math.Round((row - 1 - faceI) * StepL + Oran1 + LSum, rounding);
                            if (faceI == 1 & row == 1) Li = Math.Round(RLArmOf(elemNo - 1, 0) + LSum, rounding);
                            if (row == ii) Li = Math.Round(LX + LSum, rounding);
                            if (Oran2 != 0 & row == ii - 1 - faceJ) Li = Math.Round(LX + LSum - Oran2, rounding);
                            if (faceJ == 1 & row == ii - 1) Li = Math.Round(LX + LSum - RLArmOf(elemNo - 1, 1), rounding);
                            // A station is copied only if every index fits both the source and
                            // destination arrays; one that does not fit is skipped without error.
                            // Forces, global displacements and the three local translations are
                            // copied; the local rotations are not.
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL != null
                                && ii3 < MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL.GetLength(0)
                                && resultIndex < MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL.GetLength(1)
                                && ResultValue1 != null
                                && elemNo < ResultValue1.GetLength(0)
                                && pat < ResultValue1.GetLength(1)
                                && row < ResultValue1.GetLength(2)
                                && MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1 != null
                                && ii3 < MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1.GetLength(0)
                                && pat < MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1.GetLength(1)
                                && resultIndex < MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1.GetLength(2))
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[ii3, resultIndex] = Li;
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[ii3, pat, resultIndex] = ResultValue1[elemNo, pat, row];
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[ii3, pat, resultIndex] = ResultValue2[elemNo, pat, row];
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[ii3, pat, resultIndex] = ResultValue3[elemNo, pat, row];
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[ii3, pat, resultIndex] = ResultValue4[elemNo, pat, row];
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[ii3, pat, resultIndex] = ResultValue5[elemNo, pat, row];
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[ii3, pat, resultIndex] = ResultValue6[elemNo, pat, row];
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7[ii3, pat, resultIndex] = ResultValue7[elemNo, pat, row];
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8[ii3, pat, resultIndex] = ResultValue8[elemNo, pat, row];
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9[ii3, pat, resultIndex] = ResultValue9[elemNo, pat, row];
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7L[ii3, pat, resultIndex] = ResultValue7L[elemNo, pat, row];
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8L[ii3, pat, resultIndex] = ResultValue8L[elemNo, pat, row];
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9L[ii3, pat, resultIndex] = ResultValue9L[elemNo, pat, row];
                            }
                        }
                        // The next part starts where this one ends.
                        LSum += LX;
                    }

                    // i end offset: the zone carries the face values
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(ii3) != 0 && !RLActiveFrame(ii3))
                    {
                        // At an i-end offset the first station is placed at frame position 0. With
                        // the i end released, the first station at the offset distance (within
                        // TcAbsFloorN) is found and its force values copied to every station
                        // between it and station 0; then station 0 takes station 1's force values.
                        // Example: stations 0, 0.1, 0.3, 0.5 with offset 0.5 let stations 1 and 2,
                        // then 0, take station 3's values. Displacements stay as computed.
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[ii3, 0] = 0;
                        if (icnst == 1)
                        {
                            for (row = 0; row <= resultIndex; row++)
                            {
                                if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[ii3, row] - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(ii3) / TcProbeRatio) < TcAbsFloorN)
                                {
                                    for (int k2 = 1; k2 < row; k2++)
                                    {
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[ii3, pat, k2] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[ii3, pat, row];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[ii3, pat, k2] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[ii3, pat, row];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[ii3, pat, k2] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[ii3, pat, row];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[ii3, pat, k2] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[ii3, pat, row];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[ii3, pat, k2] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[ii3, pat, row];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[ii3, pat, k2] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[ii3, pat, row];
                                    }
                                    break;
                                }
                            }
                        }
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[ii3, pat, 0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[ii3, pat, 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[ii3, pat, 0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[ii3, pat, 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[ii3, pat, 0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[ii3, pat, 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[ii3, pat, 0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[ii3, pat, 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[ii3, pat, 0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[ii3, pat, 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[ii3, pat, 0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[ii3, pat, 1];
                    }

                    // j end offset
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(ii3) != 0 && !RLActiveFrame(ii3))
                    {
                        // Mirror for the j end: the last station is placed at the frame length.
                        // With the j end released, the first station whose distance from the frame
                        // end equals the offset is found, and if it is second-to-last the source
                        // moves one back; its forces go to every station between it and the last,
                        // which then takes the second-to-last's values. Last index 10 with a match
                        // at 8: station 9 takes 8's, then 10 takes 9's.
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[ii3, resultIndex] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(ii3);
                        if (jcnst == 1)
                        {
                            Li = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(ii3);
                            for (row = 0; row < resultIndex; row++)
                            {
                                if (Math.Abs(Li - MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[ii3, row] - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(ii3) / TcProbeRatio) < TcAbsFloorN)
                                {
                                    if (resultIndex - row == 1) row--;
                                    for (int k3 = 1; k3 < resultIndex - row; k3++)
                                    {
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[ii3, pat, resultIndex - k3] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[ii3, pat, row];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[ii3, pat, resultIndex - k3] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[ii3, pat, row];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[ii3, pat, resultIndex - k3] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[ii3, pat, row];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[ii3, pat, resultIndex - k3] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[ii3, pat, row];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[ii3, pat, resultIndex - k3] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[ii3, pat, row];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[ii3, pat, resultIndex - k3] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[ii3, pat, row];
                                    }
                                    break;
                                }
                            }
                        }
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[ii3, pat, resultIndex] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[ii3, pat, resultIndex - 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[ii3, pat, resultIndex] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[ii3, pat, resultIndex - 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[ii3, pat, resultIndex] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[ii3, pat, resultIndex - 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[ii3, pat, resultIndex] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[ii3, pat, resultIndex - 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[ii3, pat, resultIndex] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[ii3, pat, resultIndex - 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[ii3, pat, resultIndex] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[ii3, pat, resultIndex - 1];
                    }

                    // The stored section number is the last used index, resultIndex, not a station
                    // count. LegacyOffsetStubs, ZeroHingedEnds and, for rigid-link frames,
                    // RLZoneFill run after the offset patches above and in this order, so each
                    // sees the values left by the one before.
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameAnalisesSecNumbers(ii3, resultIndex);
                    LegacyOffsetStubs(ii3, pat, resultIndex);
                    ZeroHingedEnds(ii3, pat, resultIndex);
                    if (RigidLinkMode && RLActiveFrame(ii3)) RLZoneFill(ii3, pat, resultIndex);
                }
            }
        }
    }
}
