/*
 * Turns the solved displacements into internal forces and deflections at stations along every
 * frame element for the selected load pattern, then lays those stations out along whole frames. A
 * first pass handles split frames whose rigid end zone overruns an end part: it stretches that
 * part and takes the surplus from a neighbour, rewriting element lengths and load ratios in place.
 * A second pass works per element. It rotates fixed-end vectors and node displacements into local
 * axes, walks the stations summing point and piecewise-linear distributed load effects,
 * interpolates deflections with shear-flexible shape functions, and stores results and end
 * reactions. A last pass chains element stations into frame result tables and flattens force
 * values inside released rigid zones.
 */
using MIBEZO.Core.Model;
using System;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Reads and rewrites many shared fields. The first pass changes ElementL, the end offset
        /// arrays and the load distance ratios. The second pass overwrites ELforceEXD,
        /// ELforceEXDself and ELforceEXP with their transformed values and replaces
        /// FrameNodeReactionsL. The passes must run in this order, because the station loop reads
        /// the lengths and ratios the first pass leaves behind. Each product is read from the
        /// shared MultiplyMatrix field right after its MatrixMultiplication call and copied out
        /// before the next call.
        /// </summary>
        public void AnalysisResults000()
        {
            int i, j, k, iii;
            int anM1, IndexCount = 0, patternIndex;
            int releaseI = 0, releaseJ = 0;
            int NodeR, NodeU;
            double offsetI, offsetJ, Z, ZZ, LL = 0, LJL = 0, ELL = 0, FS = 0, stationStep = 0, stationPos, cumulativeLength, distanceRatio;
            double FAi1, FAj1;
            double axialLoad = 0, torsionLoad = 0, shear2Load = 0, shear2Moment = 0, shear3Load = 0, shear3Moment = 0, moment2Load = 0, moment3Load = 0;
            double pointAxial, pointShear2, pointShear3, pointTorsion, pointMoment2, pointMoment3, pointEndForce10, pointEndForce11;
            double distAxial, distShear2, distShear3, distTorsion, distMoment2, distMoment3, distEndForce10, distEndForce11;
            double XCC = 0, YCC = 0, ZCC = 0, XCGF = 0, MzF = 0, MyF = 0;
            double CXF, Fx2, Fx3, Mz, My, Moz;
            double endForce10 = 0, endForce11 = 0;
            double ratio1, ratio2, ratio3, ratio4, pos1, pos2, pos3, pos4;
            double load1, load2, load3, load4, uniformLoad, loadAtZ;
            double Tjx1, Tjx2, Tjx3, Tjy1, Tjy2, Tjy3, Tjz1, Tjz2, Tjz3;
            double localX, localX2, localX3, length1, length2, length3;
            double localDisp1, localDisp2, localDisp3, localRot2, localRot3;
            double dispI, dispJ, rotI, rotJ, phi, factor, shape1, shape2, shape3, shape4;
            double globalDispX, globalDispY, globalDispZ;
            // Allocated fresh with twelve zeroed entries per element. Only the station loop fills
            // it: I-end values go in columns 0 to 5 and J-end values in columns 6 to 11.
            FrameNodeReactionsL = new double[ElementNumberALL, 12];
            // ELforceL and ELforceT are 12 by 1 column vectors used as the right-hand operand of
            // MatrixMultiplication.
            double[,] JmatrixLocalDCX = new double[12, 12], Jmatrix = new double[12, 12], ELforceL = new double[12, 1];
            double[] ELforceX = new double[12];
            double[,] TLKXY = new double[12, 12], ELforceT = new double[12, 1];
            // Holds, per element, a distance added to every station and load position of that
            // element. It stays zero unless the first pass gives that element a shift.
            double[] offsetShift = new double[ElementNumberALL];
            // First pass, over frames numbered from 1. FrameParts holds 1-based element numbers,
            // hence the "- 1" to reach the 0-based element arrays, while the load tables are
            // indexed with k + 1.
            for (i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                releaseI = FrameElementreleaseI[i];
                releaseJ = FrameElementreleaseJ[i];
                // The frame's I-end offset divided by TcProbeRatio; the last pass uses the same
                // conversion when it searches for the offset face. Here it only feeds offsetShift.
                offsetI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(i) / TcProbeRatio;
                // Only frames split into two or more parts whose rigid zone factor is other than 0
                // and 1 are adjusted.
                if (FramePartsN[i] > 1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(i) != 0 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(i) != 1)
                {
                    // FAi1 and FAj1 become the negative overrun of the I-end offset past the first
                    // part and of the J-end offset past the last part. They stay zero when the
                    // part is long enough.
                    FAi1 = 0; FAj1 = 0;
                    // First part: negative offsets are clamped to zero and a released end loses
                    // its offset before the overrun is measured.
                    k = FrameParts[i, 1] - 1;
                    if (ElementEndOffsetI[k] < 0) ElementEndOffsetI[k] = 0;
                    if (ElementEndOffsetJ[k] < 0) ElementEndOffsetJ[k] = 0;
                    if (releaseI == 1) ElementEndOffsetI[k] = 0;
                    if (releaseJ == 1) ElementEndOffsetJ[k] = 0;
                    // ZZ is the part length left after the I-end offset. Example: a 0.3 long first
                    // part with a 0.5 offset gives ZZ = -0.2, so the part is set to 0.5 and FAi1 =
                    // -0.2 is carried to a neighbour.
                    ZZ = ElementL[k] - ElementEndOffsetI[k];
                    if (ZZ < 0)
                    {
                        // ELL keeps the length before the change. The new length equals the
                        // offset, so the whole part lies in the rigid zone.
                        ELL = ElementL[k]; ElementL[k] = ElementEndOffsetI[k]; FAi1 = ZZ;
                    }
                    // Last part gets the same treatment with the J-end offset, producing FAj1.
                    k = FrameParts[i, FramePartsN[i]] - 1;
                    if (ElementEndOffsetI[k] < 0) ElementEndOffsetI[k] = 0;
                    if (ElementEndOffsetJ[k] < 0) ElementEndOffsetJ[k] = 0;
                    if (releaseI == 1) ElementEndOffsetI[k] = 0;
                    if (releaseJ == 1) ElementEndOffsetJ[k] = 0;
                    ZZ = ElementL[k] - ElementEndOffsetJ[k];
                    if (ZZ < 0)
                    {
                        ELL = ElementL[k]; ElementL[k] = ElementEndOffsetJ[k]; FAj1 = ZZ;
                    }
                    // With exactly two parts, one end's overrun is taken out of the other part, so
                    // their summed length is kept. A negative FAi1 shortens part 2 and a negative
                    // FAj1 shortens part 1; in the example part 1 grows by 0.2 and part 2 loses
                    // 0.2.
                    if (FramePartsN[i] == 2)
                    {
                        if (FAi1 != 0)
                        {
                            k = FrameParts[i, 2] - 1;
                            if (ElementEndOffsetI[k] < 0) ElementEndOffsetI[k] = 0;
                            if (ElementEndOffsetJ[k] < 0) ElementEndOffsetJ[k] = 0;
                            if (releaseI == 1) ElementEndOffsetI[k] = 0;
                            if (releaseJ == 1) ElementEndOffsetJ[k] = 0;
                            // ELL records the part's length before the surplus is removed; it
                            // turns old load ratios back into distances below. Example: a part 4.0
                            // long with FAi1 = -0.5 becomes 3.5.
                            ELL = ElementL[k]; ElementL[k] = ElementL[k] + FAi1;
                            // The shift is set only when the J end is not released, and it is the
                            // unrigid share of the I-end offset. Example: an offset of 0.5 with
                            // factor 0.6 gives 0.5 * 0.4 = 0.2.
                            if (releaseJ == 0) offsetShift[k] = offsetI * (1 - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(i));
                        }
                        if (FAj1 != 0)
                        {
                            k = FrameParts[i, 1] - 1;
                            if (ElementEndOffsetI[k] < 0) ElementEndOffsetI[k] = 0;
                            if (ElementEndOffsetJ[k] < 0) ElementEndOffsetJ[k] = 0;
                            if (releaseI == 1) ElementEndOffsetI[k] = 0;
                            if (releaseJ == 1) ElementEndOffsetJ[k] = 0;
                            ELL = ElementL[k]; ElementL[k] = ElementL[k] + FAj1;
                            if (releaseJ == 0) offsetShift[k] = offsetI * (1 - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(i));
                        }
                        // When neither end overran, k still points at the last part. ELL is
                        // refreshed from its length, so the rescaling below leaves its ratios
                        // unchanged apart from rounding.
                        if (FAi1 == 0 & FAj1 == 0) ELL = ElementL[k];
                        // partShift takes FAj1 when it is nonzero, otherwise FAi1. The loads
                        // rescaled below are those of element k, the part changed last.
                        double partShift = FAj1 != 0 ? FAj1 : FAi1;
                        // Each distributed-load ratio on element k is turned back into a distance
                        // with the old length ELL, shifted by the surplus, divided by the new
                        // length, rounded to 15 digits and clamped to [0, 1]. Example: ratio 0.5
                        // on a 4.0 part, shift -0.5 and new length 3.5 give (2.0 - 0.5) / 3.5,
                        // about 0.4286.
                        for (iii = 1; iii <= LoadDNumber[k + 1]; iii++)
                        {
                            // A load whose four values are all zero is skipped and keeps its
                            // ratios.
                            if (LoadDValue1[k + 1, iii] != 0 || LoadDValue2[k + 1, iii] != 0 || LoadDValue3[k + 1, iii] != 0 || LoadDValue4[k + 1, iii] != 0)
                            {
                                distanceRatio = (Math.Round((LoadDDistance1[k + 1, iii] * ELL + partShift) / ElementL[k], 15));
                                // The clamp keeps a point that would move before the start or past
                                // the end of the changed part on that end.
                                if (distanceRatio < 0) distanceRatio = 0; if (distanceRatio > 1) distanceRatio = 1;
                                LoadDDistance1[k + 1, iii] = distanceRatio;
                                // Distances 2 and 3 are re-expressed the same way, so the load
                                // keeps all four of its points.
                                LoadDDistance2[k + 1, iii] = Math.Min(1, Math.Max(0, Math.Round((LoadDDistance2[k + 1, iii] * ELL + partShift) / ElementL[k], 15)));
                                LoadDDistance3[k + 1, iii] = Math.Min(1, Math.Max(0, Math.Round((LoadDDistance3[k + 1, iii] * ELL + partShift) / ElementL[k], 15)));
                                distanceRatio = (Math.Round((LoadDDistance4[k + 1, iii] * ELL + partShift) / ElementL[k], 15));
                                if (distanceRatio < 0) distanceRatio = 0; if (distanceRatio > 1) distanceRatio = 1;
                                LoadDDistance4[k + 1, iii] = distanceRatio;
                            }
                        }
                    }
                    else
                    {
                        // With three or more parts the surplus goes to the inner parts: part 2
                        // absorbs the I-end overrun and part N - 1 the J-end overrun. With three
                        // parts the single inner part absorbs both.
                        for (j = 2; j <= FramePartsN[i] - 1; j++)
                        {
                            k = FrameParts[i, j] - 1;
                            if (ElementEndOffsetI[k] < 0) ElementEndOffsetI[k] = 0;
                            if (ElementEndOffsetJ[k] < 0) ElementEndOffsetJ[k] = 0;
                            if (releaseI == 1) ElementEndOffsetI[k] = 0;
                            if (releaseJ == 1) ElementEndOffsetJ[k] = 0;
                            ELL = ElementL[k];
                            // Inner parts strictly between 2 and N - 1 keep their length and get a
                            // zero shift, so their ratios are only re-rounded.
                            if (j == 2) ElementL[k] = ElementL[k] + FAi1;
                            if (j == FramePartsN[i] - 1)
                            {
                                ElementL[k] = ElementL[k] + FAj1;
                                // Only the last inner part receives offsetShift, computed from the
                                // I-end offset as in the two-part case.
                                if (releaseJ == 0) offsetShift[k] = offsetI * (1 - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(i));
                            }
                            // The shift for load positions is the sum of the surpluses this part
                            // absorbed. Example: a three-part frame with FAi1 = -0.2 and FAj1 =
                            // -0.1 shifts the inner part's loads by -0.3.
                            double distanceShift = (j == 2 ? FAi1 : 0) + (j == FramePartsN[i] - 1 ? FAj1 : 0);
                            for (iii = 1; iii <= LoadDNumber[k + 1]; iii++)
                            {
                                if (LoadDValue1[k + 1, iii] != 0 || LoadDValue2[k + 1, iii] != 0 || LoadDValue3[k + 1, iii] != 0 || LoadDValue4[k + 1, iii] != 0)
                                {
                                    distanceRatio = (Math.Round((LoadDDistance1[k + 1, iii] * ELL + distanceShift) / ElementL[k], 15));
                                    if (distanceRatio < 0) distanceRatio = 0; if (distanceRatio > 1) distanceRatio = 1;
                                    LoadDDistance1[k + 1, iii] = distanceRatio;
                                    LoadDDistance2[k + 1, iii] = Math.Min(1, Math.Max(0, Math.Round((LoadDDistance2[k + 1, iii] * ELL + distanceShift) / ElementL[k], 15)));
                                    LoadDDistance3[k + 1, iii] = Math.Min(1, Math.Max(0, Math.Round((LoadDDistance3[k + 1, iii] * ELL + distanceShift) / ElementL[k], 15)));
                                    distanceRatio = (Math.Round((LoadDDistance4[k + 1, iii] * ELL + distanceShift) / ElementL[k], 15));
                                    if (distanceRatio < 0) distanceRatio = 0; if (distanceRatio > 1) distanceRatio = 1;
                                    LoadDDistance4[k + 1, iii] = distanceRatio;
                                }
                            }
                            for (iii = 1; iii <= LoadPNumber[k + 1]; iii++)
                            {
                                if (LoadPValue[k + 1, iii] != 0)
                                {
                                    // Point loads take the same shift as the distributed loads and
                                    // are not clamped. A ratio can therefore fall outside [0, 1] if
                                    // the surplus exceeds the load's distance.
                                    LoadPDistance[k + 1, iii] = (Math.Round((LoadPDistance[k + 1, iii] * ELL + distanceShift) / ElementL[k], 15));
                                }
                            }
                        }
                    }
                }
            }
            // Second pass, over every element with 0-based k. Offsets are clamped again here
            // because the first pass touched only some elements.
            for (k = 0; k < ElementNumberALL; k++)
            {
                if (ElementEndOffsetI[k] < 0) ElementEndOffsetI[k] = 0;
                if (ElementEndOffsetJ[k] < 0) ElementEndOffsetJ[k] = 0;
                FS = 0;
                // ElementAnalisesSecNumbers gives the number of equal segments across the clear
                // length, and anM1 keeps that count for the step. Each nonzero end offset adds one
                // station, so the rigid-zone faces are stations too. Example: 4 segments with both
                // offsets give IndexCount 6 and seven stations, j = 0 to 6.
                IndexCount = ElementAnalisesSecNumbers[k];
                anM1 = IndexCount;
                offsetI = ElementEndOffsetI[k];
                offsetJ = ElementEndOffsetJ[k];
                if (offsetI != 0) IndexCount++;
                if (offsetJ != 0) IndexCount++;
                NodeR = ElementInode[k] - 1;
                NodeU = ElementJnode[k] - 1;
                // The 3 by 3 direction-cosine block of TLineElement, read row by row. Directions
                // 3, 4 and 5 of the distributed loads take its first, second and third column. The
                // same columns rotate local deflections back to global axes, acting as the
                // transposed block.
                Tjx1 = TLineElement[k, 0, 0];
                Tjx2 = TLineElement[k, 0, 1];
                Tjx3 = TLineElement[k, 0, 2];
                Tjy1 = TLineElement[k, 1, 0];
                Tjy2 = TLineElement[k, 1, 1];
                Tjy3 = TLineElement[k, 1, 2];
                Tjz1 = TLineElement[k, 2, 0];
                Tjz2 = TLineElement[k, 2, 1];
                Tjz3 = TLineElement[k, 2, 2];
                // JmatrixLocalDCX is built as the transpose of ConectivityMatrix[k] and Jmatrix as
                // the matrix itself. The transpose is applied to the fixed-end load vectors and
                // the matrix itself to the displacements.
                for (i = 0; i < 12; i++)
                {
                    for (j = 0; j < 12; j++)
                    {
                        JmatrixLocalDCX[j, i] = ConectivityMatrix[k, i, j];
                        Jmatrix[i, j] = ConectivityMatrix[k, i, j];
                    }
                }
                // Each fixed-end vector of this element is multiplied by the transpose and written
                // back in place: one per distributed load, the ELforceEXDself vector and one per
                // point load.
                for (iii = 1; iii <= LoadDNumber[k + 1]; iii++)
                {
                    for (i = 0; i < 12; i++) ELforceL[i, 0] = ELforceEXD[k, iii, i];
                    MatrixMultiplication(12, 12, 12, 1, JmatrixLocalDCX, ELforceL);
                    for (i = 0; i < 12; i++) ELforceEXD[k, iii, i] = MultiplyMatrix[i, 0];
                }
                for (i = 0; i < 12; i++) ELforceL[i, 0] = ELforceEXDself[k, i];
                MatrixMultiplication(12, 12, 12, 1, JmatrixLocalDCX, ELforceL);
                for (i = 0; i < 12; i++) ELforceEXDself[k, i] = MultiplyMatrix[i, 0];
                for (iii = 1; iii <= LoadPNumber[k + 1]; iii++)
                {
                    for (i = 0; i < 12; i++) ELforceL[i, 0] = ELforceEXP[k, iii, i];
                    MatrixMultiplication(12, 12, 12, 1, JmatrixLocalDCX, ELforceL);
                    for (i = 0; i < 12; i++) ELforceEXP[k, iii, i] = MultiplyMatrix[i, 0];
                }
                for (i = 0; i < 12; i++) for (j = 0; j < 12; j++) TLKXY[i, j] = TLineElement[k, i, j];
                for (i = 0; i < 6; i++)
                {
                    ELforceT[i, 0] = UDispAll[i, NodeR];
                    ELforceT[i + 6, 0] = UDispAll[i, NodeU];
                }
                MatrixMultiplication(12, 12, 12, 1, TLKXY, ELforceT);
                for (i = 0; i < 12; i++) ELforceX[i] = MultiplyMatrix[i, 0];
                for (i = 0; i < 12; i++) ELforceL[i, 0] = ELforceX[i];
                MatrixMultiplication(12, 12, 12, 1, Jmatrix, ELforceL);
                for (i = 0; i < 12; i++) ELforceX[i] = Math.Round(MultiplyMatrix[i, 0], 15);
                // endForce10 and endForce11 are reset per element and set only at the last
                // station; they are passed on to PDeltaCollect.
                endForce11 = 0;
                endForce10 = 0;
                // ZZ is the clear length between the two offsets and stationStep the spacing of
                // stations along it. Example: length 10, offsets 1 and 1, and four segments give
                // ZZ = 8 and a step of 2.
                ZZ = ElementL[k] - offsetI - offsetJ;
                LL = ElementL[k];
                stationStep = ZZ / anM1;
                // LL and LJL both keep the full element length. Load points are placed on LJL and
                // the shape functions use it, while the end station is pinned to LL.
                LJL = LL;
                // An element lying wholly inside its rigid zones gets the fallback FS = 1: one
                // segment, two stations, and a step of offset times (factor - 1), taken from the J
                // offset when both are set. Example: offset 0.5 with factor 0.6 gives a step of
                // -0.2, and ZZ takes that step.
                if (ZZ == 0)
                {
                    FS = 1;
                    IndexCount = 1;
                    anM1 = 1;
                    if (offsetI != 0) stationStep = (offsetI * ElementRigidzonefactor[k]) - offsetI;
                    if (offsetJ != 0) stationStep = (offsetJ * ElementRigidzonefactor[k]) - offsetJ;
                    ZZ = stationStep;
                }
                // Each station position Z is picked by the rules below, later rules overriding
                // earlier ones, and rounded to the rounding digits. For length 10, offsets 1 and 1
                // and four segments, the stations come out at 0, 1, 3, 5, 7, 9 and 10.
                for (j = 0; j <= IndexCount; j++)
                {
                    Z = Math.Round((j) * stationStep, rounding);
                    if (offsetI != 0 & j != 0) Z = Math.Round((j - 1) * stationStep + offsetI, rounding);
                    // In the normal case the last station is pinned to LL. The count-times-step
                    // formula would otherwise overshoot when there is a J offset, for example 5 *
                    // 2 + 1 = 11 on a 10 long element.
                    if (j == IndexCount & FS == 0) Z = Math.Round(LL, rounding);
                    // With a J offset the station before last sits on the J face, LL minus the
                    // offset.
                    if (offsetJ != 0 & j == IndexCount - 1) Z = Math.Round(LL - offsetJ, rounding);
                    if (FS == 1 & offsetJ != 0 & j == IndexCount - 1) Z = Math.Round(stationStep, rounding);
                    if (offsetI != 0 & j == 0 & FS == 1) Z = Math.Round(ZZ, rounding);
                    // Z is moved by the element's offsetShift so that station and load positions
                    // share one origin. PDeltaStaX receives the position without the shift.
                    Z = Z + offsetShift[k];
                    PDeltaStaX(k, j, Z - offsetShift[k]);
                    // Point-load terms are summed over all point loads of the element for this
                    // station.
                    pointAxial = 0;
                    pointShear2 = 0;
                    pointShear3 = 0;
                    pointTorsion = 0;
                    pointMoment2 = 0;
                    pointMoment3 = 0;
                    pointEndForce11 = 0;
                    pointEndForce10 = 0;
                    if (LoadPNumber[k + 1] >= 1)
                    {
                        for (iii = 1; iii <= LoadPNumber[k + 1]; iii++)
                        {
                            axialLoad = 0; shear2Load = 0; shear3Load = 0; torsionLoad = 0; moment2Load = 0; moment3Load = 0; shear2Moment = 0; shear3Moment = 0;
                            // The load position carries the same shift as Z, so the comparison
                            // below is made on one axis.
                            double pointPos = Math.Round(LoadPDistance[k + 1, iii] * ElementL[k] + offsetShift[k], rounding);
                            int direction = LoadPDirection[k + 1, iii]; int loadType = LoadPType[k + 1, iii]; double loadValue = LoadPValue[k + 1, iii];
                            // A point load counts only once the station is strictly past it, so a
                            // station exactly at the load still shows the value before it. Its
                            // force is removed, and for a transverse force also its force times
                            // the distance from the load. Example: a shear-2 load of 10 at 3 with
                            // Z = 5 gives shear2Load 10 and shear2Moment 20.
                            if (Z > pointPos)
                            {
                                if (direction == 0 & loadType == 1) { axialLoad = loadValue; }
                                if (direction == 0 & loadType == 2) { torsionLoad = loadValue; }
                                if (direction == 1 & loadType == 1) { shear2Load = loadValue; shear2Moment = loadValue * (Z - pointPos); }
                                if (direction == 1 & loadType == 2) { moment2Load = loadValue; }
                                if (direction == 2 & loadType == 1) { shear3Load = loadValue; shear3Moment = loadValue * (Z - pointPos); }
                                if (direction == 2 & loadType == 2) { moment3Load = loadValue; }
                            }
                            // Each load's internal action at Z starts from its own fixed-end
                            // vector. Indices 0 to 5 are the I-end axial force, two shears,
                            // torsion and two moments. The I-end shear times Z enters the moments:
                            // plus index 2 for moment 2, minus index 1 for moment 3.
                            pointAxial += ELforceEXP[k, iii, 0] - axialLoad;
                            pointShear2 += ELforceEXP[k, iii, 1] - shear2Load;
                            pointShear3 += ELforceEXP[k, iii, 2] - shear3Load;
                            pointTorsion += ELforceEXP[k, iii, 3] - torsionLoad;
                            pointMoment2 += ELforceEXP[k, iii, 4] + ELforceEXP[k, iii, 2] * Z - shear3Moment - moment2Load;
                            pointMoment3 += ELforceEXP[k, iii, 5] - ELforceEXP[k, iii, 1] * Z + shear2Moment - moment3Load;
                            // Indices 10 and 11 are summed separately, and only their totals at
                            // the last station are used.
                            pointEndForce10 += ELforceEXP[k, iii, 10];
                            pointEndForce11 += ELforceEXP[k, iii, 11];
                        }
                    }
                    distAxial = 0;
                    distShear2 = 0;
                    distShear3 = 0;
                    distTorsion = 0;
                    distMoment2 = 0;
                    distMoment3 = 0;
                    distEndForce11 = 0;
                    distEndForce10 = 0;
                    // Each distributed load has four points given as ratios along the element and
                    // four values, plus a uniform value that acts from position 0 onward.
                    if (LoadDNumber[k + 1] >= 1)
                    {
                        for (iii = 1; iii <= LoadDNumber[k + 1]; iii++)
                        {
                            XCC = 0; YCC = 0; ZCC = 0; XCGF = 0; MzF = 0; MyF = 0;
                            axialLoad = 0; torsionLoad = 0; moment2Load = 0; moment3Load = 0; shear2Load = 0; shear2Moment = 0; shear3Load = 0; shear3Moment = 0;
                            ratio1 = LoadDDistance1[k + 1, iii]; ratio2 = LoadDDistance2[k + 1, iii]; ratio3 = LoadDDistance3[k + 1, iii]; ratio4 = LoadDDistance4[k + 1, iii];
                            // Ratios become positions on the full length LJL, shifted like Z.
                            pos1 = Math.Round(ratio1 * LJL + offsetShift[k], rounding);
                            pos2 = Math.Round(ratio2 * LJL + offsetShift[k], rounding);
                            pos3 = Math.Round(ratio3 * LJL + offsetShift[k], rounding);
                            pos4 = Math.Round(ratio4 * LJL + offsetShift[k], rounding);
                            int direction = LoadDDirection[k + 1, iii]; int loadType = LoadDType[k + 1, iii];
                            load1 = LoadDValue1[k + 1, iii]; load2 = LoadDValue2[k + 1, iii]; load3 = LoadDValue3[k + 1, iii]; load4 = LoadDValue4[k + 1, iii];
                            uniformLoad = LoadDUniform[k + 1, iii];
                            // wfb[point, axis] and wf[axis] are used from index 1, so row and
                            // column 0 stay empty. By default only axis 1 holds the values and the
                            // given direction is kept.
                            double[,] wfb = new double[5, 4];
                            double[] wf = new double[4];
                            int projected = 0;
                            wfb[1, 1] = load1; wfb[2, 1] = load2; wfb[3, 1] = load3; wfb[4, 1] = load4;
                            wf[1] = uniformLoad;
                            // Directions 3, 4 and 5 are split into three local components. Each of
                            // the four values and the uniform value is multiplied by one column of
                            // the direction-cosine block, the column for direction 5 with a minus
                            // sign, and projected marks the split.
                            if (direction == 3)
                            {
                                wf[1] = uniformLoad * Tjx1; wf[2] = uniformLoad * Tjy1; wf[3] = uniformLoad * Tjz1;
                                wfb[1, 1] = load1 * Tjx1; wfb[1, 2] = load1 * Tjy1; wfb[1, 3] = load1 * Tjz1;
                                wfb[2, 1] = load2 * Tjx1; wfb[2, 2] = load2 * Tjy1; wfb[2, 3] = load2 * Tjz1;
                                wfb[3, 1] = load3 * Tjx1; wfb[3, 2] = load3 * Tjy1; wfb[3, 3] = load3 * Tjz1;
                                wfb[4, 1] = load4 * Tjx1; wfb[4, 2] = load4 * Tjy1; wfb[4, 3] = load4 * Tjz1;
                                projected = 1;
                            }
                            if (direction == 4)
                            {
                                wf[1] = uniformLoad * Tjx2; wf[2] = uniformLoad * Tjy2; wf[3] = uniformLoad * Tjz2;
                                wfb[1, 1] = load1 * Tjx2; wfb[1, 2] = load1 * Tjy2; wfb[1, 3] = load1 * Tjz2;
                                wfb[2, 1] = load2 * Tjx2; wfb[2, 2] = load2 * Tjy2; wfb[2, 3] = load2 * Tjz2;
                                wfb[3, 1] = load3 * Tjx2; wfb[3, 2] = load3 * Tjy2; wfb[3, 3] = load3 * Tjz2;
                                wfb[4, 1] = load4 * Tjx2; wfb[4, 2] = load4 * Tjy2; wfb[4, 3] = load4 * Tjz2;
                                projected = 1;
                            }
                            if (direction == 5)
                            {
                                wf[1] = -uniformLoad * Tjx3; wf[2] = -uniformLoad * Tjy3; wf[3] = -uniformLoad * Tjz3;
                                wfb[1, 1] = -load1 * Tjx3; wfb[1, 2] = -load1 * Tjy3; wfb[1, 3] = -load1 * Tjz3;
                                wfb[2, 1] = -load2 * Tjx3; wfb[2, 2] = -load2 * Tjy3; wfb[2, 3] = -load2 * Tjz3;
                                wfb[3, 1] = -load3 * Tjx3; wfb[3, 2] = -load3 * Tjy3; wfb[3, 3] = -load3 * Tjz3;
                                wfb[4, 1] = -load4 * Tjx3; wfb[4, 2] = -load4 * Tjy3; wfb[4, 3] = -load4 * Tjz3;
                                projected = 1;
                            }
                            // Each axis with a nonzero component runs through the same
                            // integration. For a split load the axis picks local direction 0, 1 or
                            // 2. The load totals are reset only before this loop, so each pass
                            // recomputes XCC to MyF from all components set so far, and the last
                            // nonzero axis leaves the full result.
                            for (int axis = 1; axis <= 3; axis++)
                            {
                                if (wf[axis] != 0 || wfb[1, axis] != 0 || wfb[2, axis] != 0 || wfb[3, axis] != 0 || wfb[4, axis] != 0)
                                {
                                    load1 = wfb[1, axis]; load2 = wfb[2, axis]; load3 = wfb[3, axis]; load4 = wfb[4, axis]; uniformLoad = wf[axis];
                                    if (projected == 1) direction = axis - 1;
                                    // Every direction and type pair builds its running integral
                                    // the same way: first the uniform part over 0 to Z, then the
                                    // trapezoid segments pos1-pos2, pos2-pos3 and pos3-pos4.
                                    // Inside a segment the value at Z is linearly interpolated.
                                    if (direction == 0 & loadType == 1)
                                    {
                                        axialLoad = uniformLoad * Z;
                                        // Segments of zero length are skipped, which also avoids a
                                        // division by zero. A station before pos1 gets only the
                                        // uniform part.
                                        if ((pos1 - pos2) != 0)
                                        {
                                            // The first segment starts at pos1, so it
                                            // interpolates and integrates over Z - pos1.
                                            if ((pos1 <= Z) & (Z <= pos2)) { loadAtZ = load1 + (Z - pos1) * (load2 - load1) / (pos2 - pos1); axialLoad += (load1 + loadAtZ) * (Z - pos1) / 2; }
                                            // Past pos2, the first segment adds its full area only
                                            // when both later segments have zero length; otherwise
                                            // the later blocks add it themselves, so nothing is
                                            // counted twice. Example: values 2 and 2 from 0 to 4
                                            // with Z = 5 add (2 + 2) * 4 / 2 = 8.
                                            if ((Z > pos2) & ((pos3 - pos2) == 0) & ((pos4 - pos3) == 0)) { loadAtZ = load2; axialLoad += (load1 + loadAtZ) * (pos2 - pos1) / 2; }
                                        }
                                        if ((pos3 - pos2) != 0)
                                        {
                                            // When Z is in or past the second segment, the first
                                            // block adds nothing, so this block adds the whole
                                            // first trapezoid plus the second up to Z. A station
                                            // exactly at pos2 is handled only by the first block,
                                            // since this one needs pos2 < Z.
                                            if ((pos2 < Z) & (Z <= pos3)) { loadAtZ = load2 + (Z - pos2) * (load3 - load2) / (pos3 - pos2); axialLoad = axialLoad + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + loadAtZ) * (Z - pos2) / 2; }
                                            if ((Z > pos3) & ((pos4 - pos3) == 0)) { loadAtZ = load3; axialLoad = axialLoad + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + loadAtZ) * (pos3 - pos2) / 2; }
                                        }
                                        if ((pos4 - pos3) != 0)
                                        {
                                            if ((pos3 < Z) & (Z <= pos4)) { loadAtZ = load3 + (Z - pos3) * (load4 - load3) / (pos4 - pos3); axialLoad = axialLoad + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + load3) * (pos3 - pos2) / 2 + (load3 + loadAtZ) * (Z - pos3) / 2; }
                                            // Past pos4 the whole load is added, as the sum of all
                                            // three trapezoids.
                                            if ((Z > pos4)) { loadAtZ = load4; axialLoad = axialLoad + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + load3) * (pos3 - pos2) / 2 + (load3 + loadAtZ) * (pos4 - pos3) / 2; }
                                        }
                                    }
                                    if (direction == 0 & loadType == 2)
                                    {
                                        // Torsion, direction 0 with type 2, is integrated the same
                                        // way as the axial force.
                                        torsionLoad = uniformLoad * Z;
                                        if ((pos1 - pos2) != 0)
                                        {
                                            if ((pos1 <= Z) & (Z <= pos2)) { loadAtZ = load1 + (Z - pos1) * (load2 - load1) / (pos2 - pos1); torsionLoad += (load1 + loadAtZ) * (Z - pos1) / 2; }
                                            if ((Z > pos2) & ((pos3 - pos2) == 0) & ((pos4 - pos3) == 0)) { loadAtZ = load2; torsionLoad += (load1 + loadAtZ) * (pos2 - pos1) / 2; }
                                        }
                                        if ((pos3 - pos2) != 0)
                                        {
                                            if ((pos2 < Z) & (Z <= pos3)) { loadAtZ = load2 + (Z - pos2) * (load3 - load2) / (pos3 - pos2); torsionLoad = torsionLoad + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + loadAtZ) * (Z - pos2) / 2; }
                                            if ((Z > pos3) & ((pos4 - pos3) == 0)) { loadAtZ = load3; torsionLoad = torsionLoad + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + loadAtZ) * (pos3 - pos2) / 2; }
                                        }
                                        if ((pos4 - pos3) != 0)
                                        {
                                            if ((pos3 < Z) & (Z <= pos4)) { loadAtZ = load3 + (Z - pos3) * (load4 - load3) / (pos4 - pos3); torsionLoad = torsionLoad + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + load3) * (pos3 - pos2) / 2 + (load3 + loadAtZ) * (Z - pos3) / 2; }
                                            if ((Z > pos4)) { loadAtZ = load4; torsionLoad = torsionLoad + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + load3) * (pos3 - pos2) / 2 + (load3 + loadAtZ) * (pos4 - pos3) / 2; }
                                        }
                                    }
                                    if (direction == 1 & loadType == 1)
                                    {
                                        // A transverse force along axis 2 integrates both the
                                        // force and its moment about the station; the uniform part
                                        // gives w * Z and w * Z * Z / 2.
                                        shear2Load = uniformLoad * Z;
                                        shear2Moment = uniformLoad * Z * Z / 2;
                                        if ((pos1 - pos2) != 0)
                                        {
                                            // Inside a segment the moment splits the covered
                                            // trapezoid into a rectangle of the start value, with
                                            // arm half the covered length, and a triangle of the
                                            // rise, with arm one third. Example: values 0 to 6
                                            // over 0 to 3 with Z = 2 give 4 at Z, a force of 4 and
                                            // a moment of 4 * 4 / 6, about 2.67.
                                            if ((pos1 <= Z) & (Z <= pos2)) { loadAtZ = load1 + (Z - pos1) * (load2 - load1) / (pos2 - pos1); shear2Load += (load1 + loadAtZ) * (Z - pos1) / 2; shear2Moment = shear2Moment + load1 * (Z - pos1) * (Z - pos1) / 2 + (loadAtZ - load1) * (Z - pos1) * (Z - pos1) / 6; }
                                            if ((Z > pos2) & ((pos3 - pos2) == 0) & ((pos4 - pos3) == 0))
                                            {
                                                // For a finished segment the rectangle acts at its
                                                // midpoint and the triangle at two thirds of the
                                                // segment from its start, each with arm Z minus that
                                                // point. Example: the same load with Z = 5 gives a
                                                // force of 9 and a moment of 6 * 3 * 3 / 2 = 27.
                                                loadAtZ = load2; shear2Load += (load1 + loadAtZ) * (pos2 - pos1) / 2; shear2Moment = shear2Moment + load1 * (pos2 - pos1) * (Z - (pos2 - pos1) / 2 - pos1) + (loadAtZ - load1) * (pos2 - pos1) * (Z - 2 * (pos2 - pos1) / 3 - pos1) / 2;
                                            }
                                        }
                                        if ((pos3 - pos2) != 0)
                                        {
                                            // Same rectangle and triangle terms for the finished
                                            // first segment plus the covered part of the second.
                                            if ((pos2 < Z) & (Z <= pos3)) { loadAtZ = load2 + (Z - pos2) * (load3 - load2) / (pos3 - pos2); shear2Load = shear2Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + loadAtZ) * (Z - pos2) / 2; shear2Moment = shear2Moment + load1 * (pos2 - pos1) * (Z - (pos2 - pos1) / 2 - pos1) + (load2 - load1) * (pos2 - pos1) * (Z - 2 * (pos2 - pos1) / 3 - pos1) / 2 + load2 * (Z - pos2) * (Z - pos2) / 2 + (loadAtZ - load2) * (Z - pos2) * (Z - pos2) / 6; }
                                            if ((Z > pos3) & ((pos4 - pos3) == 0))
                                            {
                                                loadAtZ = load3; shear2Load = shear2Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + loadAtZ) * (pos3 - pos2) / 2;
                                                shear2Moment = shear2Moment + load1 * (pos2 - pos1) * (Z - (pos2 - pos1) / 2 - pos1) + (load2 - load1) * (pos2 - pos1) * (Z - 2 * (pos2 - pos1) / 3 - pos1) / 2 + load2 * (pos3 - pos2) * (Z - (pos3 - pos2) / 2 - pos2) + (loadAtZ - load2) * (pos3 - pos2) * (Z - 2 * (pos3 - pos2) / 3 - pos2) / 2;
                                            }
                                        }
                                        if ((pos4 - pos3) != 0)
                                        {
                                            // Finished first and second segments plus the covered
                                            // part of the third, each split into rectangle and
                                            // triangle.
                                            if ((pos3 < Z) & (Z <= pos4)) { loadAtZ = load3 + (Z - pos3) * (load4 - load3) / (pos4 - pos3); shear2Load = shear2Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + load3) * (pos3 - pos2) / 2 + (load3 + loadAtZ) * (Z - pos3) / 2; shear2Moment = shear2Moment + load1 * (pos2 - pos1) * (Z - (pos2 - pos1) / 2 - pos1) + (load2 - load1) * (pos2 - pos1) * (Z - 2 * (pos2 - pos1) / 3 - pos1) / 2 + load2 * (pos3 - pos2) * (Z - (pos3 - pos2) / 2 - pos2) + (load3 - load2) * (pos3 - pos2) * (Z - 2 * (pos3 - pos2) / 3 - pos2) / 2 + load3 * (Z - pos3) * (Z - pos3) / 2 + (loadAtZ - load3) * (Z - pos3) * (Z - pos3) / 6; }
                                            if ((Z > pos4))
                                            {
                                                loadAtZ = load4; shear2Load = shear2Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + load3) * (pos3 - pos2) / 2 + (load3 + loadAtZ) * (pos4 - pos3) / 2;
                                                shear2Moment = shear2Moment + load1 * (pos2 - pos1) * (Z - (pos2 - pos1) / 2 - pos1) + (load2 - load1) * (pos2 - pos1) * (Z - 2 * (pos2 - pos1) / 3 - pos1) / 2 + load2 * (pos3 - pos2) * (Z - (pos3 - pos2) / 2 - pos2) + (load3 - load2) * (pos3 - pos2) * (Z - 2 * (pos3 - pos2) / 3 - pos2) / 2 + load3 * (pos4 - pos3) * (Z - (pos4 - pos3) / 2 - pos3) + (loadAtZ - load3) * (pos4 - pos3) * (Z - 2 * (pos4 - pos3) / 3 - pos3) / 2;
                                            }
                                        }
                                    }
                                    // A distributed moment about axis 2, direction 1 with type 2,
                                    // is integrated like the axial force, with no arm term.
                                    if (direction == 1 & loadType == 2)
                                    {
                                        moment2Load = uniformLoad * Z;
                                        if ((pos1 - pos2) != 0)
                                        {
                                            if ((pos1 <= Z) & (Z <= pos2)) { loadAtZ = load1 + (Z - pos1) * (load2 - load1) / (pos2 - pos1); moment2Load += (load1 + loadAtZ) * (Z - pos1) / 2; }
                                            if ((Z > pos2) & ((pos3 - pos2) == 0) & ((pos4 - pos3) == 0)) { loadAtZ = load2; moment2Load += (load1 + loadAtZ) * (pos2 - pos1) / 2; }
                                        }
                                        if ((pos3 - pos2) != 0)
                                        {
                                            if ((pos2 < Z) & (Z <= pos3)) { loadAtZ = load2 + (Z - pos2) * (load3 - load2) / (pos3 - pos2); moment2Load = moment2Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + loadAtZ) * (Z - pos2) / 2; }
                                            if ((Z > pos3) & ((pos4 - pos3) == 0)) { loadAtZ = load3; moment2Load = moment2Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + loadAtZ) * (pos3 - pos2) / 2; }
                                        }
                                        if ((pos4 - pos3) != 0)
                                        {
                                            if ((pos3 < Z) & (Z <= pos4)) { loadAtZ = load3 + (Z - pos3) * (load4 - load3) / (pos4 - pos3); moment2Load = moment2Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + load3) * (pos3 - pos2) / 2 + (load3 + loadAtZ) * (Z - pos3) / 2; }
                                            if ((Z > pos4)) { loadAtZ = load4; moment2Load = moment2Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + load3) * (pos3 - pos2) / 2 + (load3 + loadAtZ) * (pos4 - pos3) / 2; }
                                        }
                                    }
                                    // A transverse force along axis 3 mirrors the axis-2 case term
                                    // for term, filling shear3Load and shear3Moment.
                                    if (direction == 2 & loadType == 1)
                                    {
                                        shear3Load = uniformLoad * Z;
                                        shear3Moment = uniformLoad * Z * Z / 2;
                                        if ((pos1 - pos2) != 0)
                                        {
                                            if ((pos1 <= Z) & (Z <= pos2)) { loadAtZ = load1 + (Z - pos1) * (load2 - load1) / (pos2 - pos1); shear3Load += (load1 + loadAtZ) * (Z - pos1) / 2; shear3Moment = shear3Moment + load1 * (Z - pos1) * (Z - pos1) / 2 + (loadAtZ - load1) * (Z - pos1) * (Z - pos1) / 6; }
                                            if ((Z > pos2) & ((pos3 - pos2) == 0) & ((pos4 - pos3) == 0))
                                            {
                                                loadAtZ = load2; shear3Load += (load1 + loadAtZ) * (pos2 - pos1) / 2; shear3Moment = shear3Moment + load1 * (pos2 - pos1) * (Z - (pos2 - pos1) / 2 - pos1) + (loadAtZ - load1) * (pos2 - pos1) * (Z - 2 * (pos2 - pos1) / 3 - pos1) / 2;
                                            }
                                        }
                                        if ((pos3 - pos2) != 0)
                                        {
                                            if ((pos2 < Z) & (Z <= pos3)) { loadAtZ = load2 + (Z - pos2) * (load3 - load2) / (pos3 - pos2); shear3Load = shear3Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + loadAtZ) * (Z - pos2) / 2; shear3Moment = shear3Moment + load1 * (pos2 - pos1) * (Z - (pos2 - pos1) / 2 - pos1) + (load2 - load1) * (pos2 - pos1) * (Z - 2 * (pos2 - pos1) / 3 - pos1) / 2 + load2 * (Z - pos2) * (Z - pos2) / 2 + (loadAtZ - load2) * (Z - pos2) * (Z - pos2) / 6; }
                                            if ((Z > pos3) & ((pos4 - pos3) == 0))
                                            {
                                                loadAtZ = load3; shear3Load = shear3Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + loadAtZ) * (pos3 - pos2) / 2;
                                                shear3Moment = shear3Moment + load1 * (pos2 - pos1) * (Z - (pos2 - pos1) / 2 - pos1) + (load2 - load1) * (pos2 - pos1) * (Z - 2 * (pos2 - pos1) / 3 - pos1) / 2 + load2 * (pos3 - pos2) * (Z - (pos3 - pos2) / 2 - pos2) + (loadAtZ - load2) * (pos3 - pos2) * (Z - 2 * (pos3 - pos2) / 3 - pos2) / 2;
                                            }
                                        }
                                        if ((pos4 - pos3) != 0)
                                        {
                                            if ((pos3 < Z) & (Z <= pos4)) { loadAtZ = load3 + (Z - pos3) * (load4 - load3) / (pos4 - pos3); shear3Load = shear3Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + load3) * (pos3 - pos2) / 2 + (load3 + loadAtZ) * (Z - pos3) / 2; shear3Moment = shear3Moment + load1 * (pos2 - pos1) * (Z - (pos2 - pos1) / 2 - pos1) + (load2 - load1) * (pos2 - pos1) * (Z - 2 * (pos2 - pos1) / 3 - pos1) / 2 + load2 * (pos3 - pos2) * (Z - (pos3 - pos2) / 2 - pos2) + (load3 - load2) * (pos3 - pos2) * (Z - 2 * (pos3 - pos2) / 3 - pos2) / 2 + load3 * (Z - pos3) * (Z - pos3) / 2 + (loadAtZ - load3) * (Z - pos3) * (Z - pos3) / 6; }
                                            if ((Z > pos4))
                                            {
                                                loadAtZ = load4; shear3Load = shear3Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + load3) * (pos3 - pos2) / 2 + (load3 + loadAtZ) * (pos4 - pos3) / 2;
                                                shear3Moment = shear3Moment + load1 * (pos2 - pos1) * (Z - (pos2 - pos1) / 2 - pos1) + (load2 - load1) * (pos2 - pos1) * (Z - 2 * (pos2 - pos1) / 3 - pos1) / 2 + load2 * (pos3 - pos2) * (Z - (pos3 - pos2) / 2 - pos2) + (load3 - load2) * (pos3 - pos2) * (Z - 2 * (pos3 - pos2) / 3 - pos2) / 2 + load3 * (pos4 - pos3) * (Z - (pos4 - pos3) / 2 - pos3) + (loadAtZ - load3) * (pos4 - pos3) * (Z - 2 * (pos4 - pos3) / 3 - pos3) / 2;
                                            }
                                        }
                                    }
                                    // A distributed moment about axis 3 mirrors the axis-2 moment
                                    // case.
                                    if (direction == 2 & loadType == 2)
                                    {
                                        moment3Load = uniformLoad * Z;
                                        if ((pos1 - pos2) != 0)
                                        {
                                            if ((pos1 <= Z) & (Z <= pos2)) { loadAtZ = load1 + (Z - pos1) * (load2 - load1) / (pos2 - pos1); moment3Load += (load1 + loadAtZ) * (Z - pos1) / 2; }
                                            if ((Z > pos2) & ((pos3 - pos2) == 0) & ((pos4 - pos3) == 0)) { loadAtZ = load2; moment3Load += (load1 + loadAtZ) * (pos2 - pos1) / 2; }
                                        }
                                        if ((pos3 - pos2) != 0)
                                        {
                                            if ((pos2 < Z) & (Z <= pos3)) { loadAtZ = load2 + (Z - pos2) * (load3 - load2) / (pos3 - pos2); moment3Load = moment3Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + loadAtZ) * (Z - pos2) / 2; }
                                            if ((Z > pos3) & ((pos4 - pos3) == 0)) { loadAtZ = load3; moment3Load = moment3Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + loadAtZ) * (pos3 - pos2) / 2; }
                                        }
                                        if ((pos4 - pos3) != 0)
                                        {
                                            if ((pos3 < Z) & (Z <= pos4)) { loadAtZ = load3 + (Z - pos3) * (load4 - load3) / (pos4 - pos3); moment3Load = moment3Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + load3) * (pos3 - pos2) / 2 + (load3 + loadAtZ) * (Z - pos3) / 2; }
                                            if ((Z > pos4)) { loadAtZ = load4; moment3Load = moment3Load + (load1 + load2) * (pos2 - pos1) / 2 + (load2 + load3) * (pos3 - pos2) / 2 + (load3 + loadAtZ) * (pos4 - pos3) / 2; }
                                        }
                                    }
                                    // The load's internal actions at Z are its fixed-end terms
                                    // minus the integrated load up to Z, with the same moment sign
                                    // rules as for point loads.
                                    XCC = ELforceEXD[k, iii, 0] - axialLoad;
                                    YCC = ELforceEXD[k, iii, 1] - shear2Load;
                                    ZCC = ELforceEXD[k, iii, 2] - shear3Load;
                                    XCGF = ELforceEXD[k, iii, 3] - torsionLoad;
                                    MzF = ELforceEXD[k, iii, 4] + ELforceEXD[k, iii, 2] * Z - shear3Moment - moment2Load;
                                    MyF = ELforceEXD[k, iii, 5] - ELforceEXD[k, iii, 1] * Z + shear2Moment - moment3Load;
                                    // An unsplit load has its values only on axis 1, so the loop
                                    // stops after that pass.
                                    if (projected == 0) break;
                                }
                            }
                            // Totals over all distributed loads; indices 10 and 11 are summed as
                            // with point loads.
                            distAxial += XCC;
                            distShear2 += YCC;
                            distShear3 += ZCC;
                            distTorsion += XCGF;
                            distMoment2 += MzF;
                            distMoment3 += MyF;
                            distEndForce10 += ELforceEXD[k, iii, 10];
                            distEndForce11 += ELforceEXD[k, iii, 11];
                        }
                    }
                    // The station values combine the load terms with the element's ELforce row.
                    // The ELforce forces are subtracted, and its shears times Z enter the two
                    // bending moments. My takes the opposite sign to the summed moment-2 terms.
                    CXF = distAxial + pointAxial - ELforce[k, 0];
                    Fx2 = distShear2 + pointShear2 - ELforce[k, 1];
                    Fx3 = distShear3 + pointShear3 - ELforce[k, 2];
                    Mz = distTorsion + pointTorsion - ELforce[k, 3];
                    My = -distMoment2 - pointMoment2 + ELforce[k, 4] + ELforce[k, 2] * Z;
                    Moz = distMoment3 + pointMoment3 - ELforce[k, 5] + ELforce[k, 1] * Z;
                    // At the first station these values become the I-end reactions, with axial
                    // force, both shears and My negated.
                    if (j == 0)
                    {
                        FrameNodeReactionsL[k, 0] = -CXF;
                        FrameNodeReactionsL[k, 1] = -Fx2;
                        FrameNodeReactionsL[k, 2] = -Fx3;
                        FrameNodeReactionsL[k, 3] = Mz;
                        FrameNodeReactionsL[k, 4] = -My;
                        FrameNodeReactionsL[k, 5] = Moz;
                    }
                    // At the last station the opposite signs give the J-end reactions. The totals
                    // of indices 10 and 11, less ELforce, give endForce10 and endForce11.
                    if (j == IndexCount)
                    {
                        FrameNodeReactionsL[k, 6] = CXF;
                        FrameNodeReactionsL[k, 7] = Fx2;
                        FrameNodeReactionsL[k, 8] = Fx3;
                        FrameNodeReactionsL[k, 9] = -Mz;
                        FrameNodeReactionsL[k, 10] = My;
                        FrameNodeReactionsL[k, 11] = -Moz;
                        endForce10 = distEndForce10 + pointEndForce10 - ELforce[k, 10];
                        endForce11 = distEndForce11 + pointEndForce11 - ELforce[k, 11];
                    }
                    // For the deflection below, the FS = 1 stations are put back on the element:
                    // station 0 at 0, the last at LL, and the J-side one at offsetShift, which
                    // becomes 0 once the shift is taken out.
                    if (offsetI != 0 & j == 0 & FS == 1) Z = 0;
                    if (j == IndexCount & FS == 1) Z = Math.Round(LL, rounding);
                    if (FS == 1 & offsetJ != 0 & j == IndexCount - 1) Z = offsetShift[k];
                    localX = Z - offsetShift[k];
                    localX2 = localX * localX;
                    localX3 = localX * localX * localX;
                    length1 = LJL;
                    length2 = LJL * LJL;
                    length3 = LJL * LJL * LJL;
                    // Axial deflection is linear between the end values at indices 0 and 6.
                    localDisp1 = (1 - localX / length1) * ELforceX[0] + localX / length1 * ELforceX[6];
                    dispI = ELforceX[1];
                    dispJ = ELforceX[7];
                    rotI = ELforceX[5];
                    rotJ = ELforceX[11];
                    // Deflection along axis 2 uses cubic shape functions with shear parameter FaiY
                    // and end values at indices 1, 7, 5 and 11. At localX = 0 they give the I-end
                    // value, at localX = L the J-end value, and with phi = 0 they reduce to the
                    // plain cubic Hermite functions.
                    phi = FaiY[k];
                    factor = 1 / (length3 * (1 + phi));
                    shape1 = 2 * localX3 - 3 * length1 * localX2 - phi * length2 * localX + length3 * (1 + phi);
                    shape2 = length1 * localX3 - length2 * (2 + phi / 2) * localX2 + length3 * (1 + phi / 2) * localX;
                    shape3 = -2 * localX3 + 3 * length1 * localX2 + phi * length2 * localX;
                    shape4 = length1 * localX3 - length2 * (1 - phi / 2) * localX2 - phi * length3 * localX / 2;
                    localDisp2 = factor * (shape1 * dispI + shape2 * rotI + shape3 * dispJ + shape4 * rotJ);
                    // Deflection along axis 3 uses FaiZ, translations at 2 and 8 and rotations at
                    // 4 and 10; the rotation terms enter with a minus sign for this plane.
                    dispI = ELforceX[2];
                    dispJ = ELforceX[8];
                    rotI = ELforceX[4];
                    rotJ = ELforceX[10];
                    phi = FaiZ[k];
                    factor = 1 / (length3 * (1 + phi));
                    shape1 = 2 * localX3 - 3 * length1 * localX2 - phi * length2 * localX + length3 * (1 + phi);
                    shape2 = length1 * localX3 - length2 * (2 + phi / 2) * localX2 + length3 * (1 + phi / 2) * localX;
                    shape3 = -2 * localX3 + 3 * length1 * localX2 + phi * length2 * localX;
                    shape4 = length1 * localX3 - length2 * (1 - phi / 2) * localX2 - phi * length3 * localX / 2;
                    localDisp3 = factor * (shape1 * dispI - shape2 * rotI + shape3 * dispJ - shape4 * rotJ);
                    // The shapes here are the derivatives in localX of those above, with the same
                    // factor, so localRot3 is the slope of localDisp2.
                    dispI = ELforceX[1];
                    dispJ = ELforceX[7];
                    rotI = ELforceX[5];
                    rotJ = ELforceX[11];
                    phi = FaiY[k];
                    factor = 1 / (length3 * (1 + phi));
                    shape1 = 6 * localX2 - 6 * length1 * localX - phi * length2;
                    shape2 = 3 * length1 * localX2 - 2 * length2 * (2 + phi / 2) * localX + length3 * (1 + phi / 2);
                    shape3 = -6 * localX2 + 6 * length1 * localX + phi * length2;
                    shape4 = 3 * length1 * localX2 - 2 * length2 * (1 - phi / 2) * localX - phi * length3 / 2;
                    localRot3 = factor * (shape1 * dispI + shape2 * rotI + shape3 * dispJ + shape4 * rotJ);
                    // localRot2 is the slope of localDisp3 in the same way, with the rotation
                    // terms again taking a minus sign.
                    dispI = ELforceX[2];
                    dispJ = ELforceX[8];
                    rotI = ELforceX[4];
                    rotJ = ELforceX[10];
                    phi = FaiZ[k];
                    factor = 1 / (length3 * (1 + phi));
                    shape1 = 6 * localX2 - 6 * length1 * localX - phi * length2;
                    shape2 = 3 * length1 * localX2 - 2 * length2 * (2 + phi / 2) * localX + length3 * (1 + phi / 2);
                    shape3 = -6 * localX2 + 6 * length1 * localX + phi * length2;
                    shape4 = 3 * length1 * localX2 - 2 * length2 * (1 - phi / 2) * localX - phi * length3 / 2;
                    localRot2 = factor * (shape1 * dispI - shape2 * rotI + shape3 * dispJ - shape4 * rotJ);
                    // Local deflections are rotated to global axes with the columns of the
                    // direction-cosine block used for the load projection.
                    globalDispX = localDisp1 * Tjx1 + localDisp2 * Tjy1 + localDisp3 * Tjz1;
                    globalDispY = localDisp1 * Tjx2 + localDisp2 * Tjy2 + localDisp3 * Tjz2;
                    globalDispZ = localDisp1 * Tjx3 + localDisp2 * Tjy3 + localDisp3 * Tjz3;
                    // Frame analysis stores per element and station in the ResultValue arrays,
                    // guarded by PatternResultsSlotOk. Beam analysis writes straight into the
                    // bridge's B tables at the frame given by anyFrame, without local deflections
                    // or slopes.
                    if (itIsBeamAnalysis == 0)
                    {
                        if (PatternResultsSlotOk())
                        {
                            // Slot order: 1 axial, 2 shear 2, 3 Moz, 4 shear 3, 5 My, 6 torsion
                            // Mz, 7 to 9 global deflection, 7L to 9L local deflection, and 8LR and
                            // 9LR the slopes. The last pass copies slots 1 to 9 and 7L to 9L in
                            // this order.
                            ResultValue1[k + 1, selectedLoadDPattern, j] = CXF;
                            ResultValue2[k + 1, selectedLoadDPattern, j] = Fx2;
                            ResultValue3[k + 1, selectedLoadDPattern, j] = Moz;
                            ResultValue4[k + 1, selectedLoadDPattern, j] = Fx3;
                            ResultValue5[k + 1, selectedLoadDPattern, j] = My;
                            ResultValue6[k + 1, selectedLoadDPattern, j] = Mz;
                            ResultValue7[k + 1, selectedLoadDPattern, j] = globalDispX;
                            ResultValue8[k + 1, selectedLoadDPattern, j] = globalDispY;
                            ResultValue9[k + 1, selectedLoadDPattern, j] = globalDispZ;
                            ResultValue7L[k + 1, selectedLoadDPattern, j] = localDisp1;
                            ResultValue8L[k + 1, selectedLoadDPattern, j] = localDisp2;
                            ResultValue9L[k + 1, selectedLoadDPattern, j] = localDisp3;
                            ResultValue8LR[k + 1, selectedLoadDPattern, j] = localRot2;
                            ResultValue9LR[k + 1, selectedLoadDPattern, j] = localRot3;
                        }
                    }
                    else
                    {
                        int frameIndex = anyFrame[k + 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1B[frameIndex, selectedLoadDPattern, j] = CXF;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2B[frameIndex, selectedLoadDPattern, j] = Fx2;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3B[frameIndex, selectedLoadDPattern, j] = Moz;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4B[frameIndex, selectedLoadDPattern, j] = Fx3;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5B[frameIndex, selectedLoadDPattern, j] = My;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6B[frameIndex, selectedLoadDPattern, j] = Mz;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7B[frameIndex, selectedLoadDPattern, j] = globalDispX;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8B[frameIndex, selectedLoadDPattern, j] = globalDispY;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9B[frameIndex, selectedLoadDPattern, j] = globalDispZ;
                    }
                }
                // When RecoverPDeltaMemberForces holds, each element's station layout and end
                // values go to PDeltaCollect once its stations are done. PDeltaMemberForcesPass
                // then runs once after all elements.
                if (RecoverPDeltaMemberForces()) PDeltaCollect(k, IndexCount, LL, endForce10, endForce11, FS, offsetI, offsetJ);
            }
            if (RecoverPDeltaMemberForces()) PDeltaMemberForcesPass();
            // Last pass: element stations are chained into one station list per frame for the
            // selected pattern, with positions measured from the frame start.
            if (itIsBeamAnalysis != 1 && PatternResultsSlotOk())
            {
                patternIndex = selectedLoadDPattern;
                int stationCounter = -1;
                for (int frame = 1; frame <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); frame++)
                {
                    releaseI = FrameElementreleaseI[frame];
                    releaseJ = FrameElementreleaseJ[frame];
                    // With a rigid zone factor of 0, any end release other than -1 on any
                    // component marks that end as released for the flattening below.
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(frame) == 0)
                    {
                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(frame) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(frame) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(frame) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(frame) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(frame) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(frame) != -1) releaseI = 1;
                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(frame) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(frame) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(frame) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(frame) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(frame) != -1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(frame) != -1) releaseJ = 1;
                    }
                    // stationCounter restarts at -1 for each frame and ends at that frame's last
                    // station index.
                    stationCounter = -1;
                    cumulativeLength = 0;
                    // Each part repeats the second pass's station layout, but a clear length of
                    // zero or less switches to a single segment. Each part adds IndexCount + 1
                    // stations, so a joint appears twice, as the end of one part and the start of
                    // the next. Example: parts 4 and 6 long with two segments each give 0, 2, 4,
                    // 4, 7, 10.
                    for (int part = 1; part <= FramePartsN[frame]; part++)
                    {
                        int partElement = FrameParts[frame, part];
                        LL = ElementL[partElement - 1];
                        offsetI = ElementEndOffsetI[partElement - 1];
                        offsetJ = ElementEndOffsetJ[partElement - 1];
                        IndexCount = ElementAnalisesSecNumbers[partElement - 1];
                        anM1 = IndexCount;
                        if (offsetI != 0) IndexCount++;
                        if (offsetJ != 0) IndexCount++;
                        ZZ = LL - offsetI - offsetJ;
                        stationStep = ZZ / anM1;
                        if (ZZ <= 0)
                        {
                            IndexCount = 1;
                            if (offsetI != 0) stationStep = offsetI * ElementRigidzonefactor[partElement - 1] - offsetI;
                            if (offsetJ != 0) stationStep = offsetJ * ElementRigidzonefactor[partElement - 1] - offsetJ;
                        }
                        for (j = 0; j <= IndexCount; j++)
                        {
                            stationCounter++;
                            // Positions follow the second pass's rules without the FS overrides,
                            // moved by cumulativeLength onto the frame axis; the last station of a
                            // part is pinned to cumulativeLength plus LL.
                            stationPos = Math.Round(j * stationStep + cumulativeLength, rounding);
                            if (offsetI != 0 & j != 0) stationPos = Math.Round((j - 1) * stationStep + offsetI + cumulativeLength, rounding);
                            if (j == IndexCount) stationPos = Math.Round(LL + cumulativeLength, rounding);
                            if (offsetJ != 0 & j == IndexCount - 1) stationPos = Math.Round(LL + cumulativeLength - offsetJ, rounding);
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[frame, stationCounter] = stationPos;
                            // Values come from the element slot partElement, which is 1-based, at
                            // its local station j.
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame, patternIndex, stationCounter] = ResultValue1[partElement, patternIndex, j];
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[frame, patternIndex, stationCounter] = ResultValue2[partElement, patternIndex, j];
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame, patternIndex, stationCounter] = ResultValue3[partElement, patternIndex, j];
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[frame, patternIndex, stationCounter] = ResultValue4[partElement, patternIndex, j];
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame, patternIndex, stationCounter] = ResultValue5[partElement, patternIndex, j];
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[frame, patternIndex, stationCounter] = ResultValue6[partElement, patternIndex, j];
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7[frame, patternIndex, stationCounter] = ResultValue7[partElement, patternIndex, j];
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8[frame, patternIndex, stationCounter] = ResultValue8[partElement, patternIndex, j];
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9[frame, patternIndex, stationCounter] = ResultValue9[partElement, patternIndex, j];
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7L[frame, patternIndex, stationCounter] = ResultValue7L[partElement, patternIndex, j];
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8L[frame, patternIndex, stationCounter] = ResultValue8L[partElement, patternIndex, j];
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9L[frame, patternIndex, stationCounter] = ResultValue9L[partElement, patternIndex, j];
                        }
                        cumulativeLength += LL;
                    }
                    // With an I-end frame offset, station 0 is put at the frame start. If that end
                    // counts as released, the first station within TcAbsFloorN of the offset face
                    // lends its force values 1 to 6 to stations 1 up to the one before it. Station
                    // 0 then copies station 1 either way; deflections are never flattened.
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(frame) != 0)
                    {
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[frame, 0] = 0;
                        if (releaseI == 1)
                        {
                            for (j = 0; j <= stationCounter; j++)
                            {
                                if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[frame, j] - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(frame) / TcProbeRatio) < TcAbsFloorN)
                                {
                                    for (int fill = 1; fill < j; fill++)
                                    {
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame, patternIndex, fill] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame, patternIndex, j];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[frame, patternIndex, fill] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[frame, patternIndex, j];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame, patternIndex, fill] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame, patternIndex, j];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[frame, patternIndex, fill] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[frame, patternIndex, j];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame, patternIndex, fill] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame, patternIndex, j];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[frame, patternIndex, fill] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[frame, patternIndex, j];
                                    }
                                    break;
                                }
                            }
                        }
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame, patternIndex, 0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame, patternIndex, 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[frame, patternIndex, 0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[frame, patternIndex, 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame, patternIndex, 0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame, patternIndex, 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[frame, patternIndex, 0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[frame, patternIndex, 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame, patternIndex, 0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame, patternIndex, 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[frame, patternIndex, 0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[frame, patternIndex, 1];
                    }
                    // J-end mirror: the last station is put at the frame length. If the J end
                    // counts as released, the search runs backwards from the station before last
                    // for one lying at the J face.
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(frame) != 0)
                    {
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[frame, stationCounter] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(frame);
                        if (releaseJ == 1)
                        {
                            stationPos = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(frame);
                            for (j = stationCounter - 1; j >= 0; j--)
                            {
                                if (Math.Abs(stationPos - MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultL[frame, j] - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(frame) / TcProbeRatio) < TcAbsFloorN)
                                {
                                    // When the face is the station just before the last, j steps
                                    // back one more so the copy below still writes one station.
                                    // Example: stationCounter 6 and a face at 5 give j = 4, so
                                    // station 5 takes station 4's values.
                                    if (stationCounter - j == 1) j--;
                                    // Stations stationCounter - 1 down to j + 1 take station j's
                                    // values. Example: stationCounter 6 and a face at 3 fill
                                    // stations 5 and 4 from station 3.
                                    for (int fill = 1; fill < stationCounter - j; fill++)
                                    {
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame, patternIndex, stationCounter - fill] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame, patternIndex, j];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[frame, patternIndex, stationCounter - fill] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[frame, patternIndex, j];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame, patternIndex, stationCounter - fill] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame, patternIndex, j];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[frame, patternIndex, stationCounter - fill] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[frame, patternIndex, j];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame, patternIndex, stationCounter - fill] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame, patternIndex, j];
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[frame, patternIndex, stationCounter - fill] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[frame, patternIndex, j];
                                    }
                                    break;
                                }
                            }
                        }
                        // Whenever a J offset exists, the last station copies the force values of
                        // the one before it.
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame, patternIndex, stationCounter] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1[frame, patternIndex, stationCounter - 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[frame, patternIndex, stationCounter] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2[frame, patternIndex, stationCounter - 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame, patternIndex, stationCounter] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3[frame, patternIndex, stationCounter - 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[frame, patternIndex, stationCounter] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4[frame, patternIndex, stationCounter - 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame, patternIndex, stationCounter] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5[frame, patternIndex, stationCounter - 1];
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[frame, patternIndex, stationCounter] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6[frame, patternIndex, stationCounter - 1];
                    }
                    // The bridge receives the last station index, one less than the frame's
                    // station count.
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameAnalisesSecNumbers(frame, stationCounter);
                }
            }
        }
    }
}
