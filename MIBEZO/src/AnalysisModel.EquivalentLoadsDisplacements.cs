/*
 * Turns frame member loads into equivalent joint loads, solves for joint displacements and
 * recovers element end forces from them. ForEachMemberLoad walks one element's distributed and
 * point load tables and emits tagged span loads. ApplyConsistentMemberLoads turns those into
 * 12-term fixed-end vectors, per load slot and in total.
 * calcaluteglobalequivalentNodalLoadforgeneralsolution rotates the totals to global axes and adds
 * them into PNode. Either displacement routine then packs joint moments, solves and fills
 * UDispAll. calculateelementNodalLocalforces rebuilds end forces from the still-packed
 * displacements and only then unpacks the rotations, so this order of calls matters;
 * AddConsistentParticular reuses the same load walk to add in-span particular displacements.
 */
using MIBEZO.Analysis;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Compression;
using System.Windows.Forms;
using ETABSv1;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Emits every distributed and point member load of element k as a span load
        /// for the piece starting at origin with length pieceLen, tagged with its load slot.
        /// </summary>
        private void ForEachMemberLoad(int k, double origin, double pieceLen, System.Action<FrameConsistentField.SpanLoad> emit)
        {
            // Load tables are indexed by the 1-based element number in both rows and slots, while
            // ElementL and k are zero-based.
            int oneBased = k + 1;
            if (!(k >= 0 && ElementL != null && k < ElementL.Length)) return;
            double L = ElementL[k];
            // A near-zero member length, an empty piece or a missing callback emits nothing, so
            // callers see no loads rather than a division by a tiny length.
            if (L <= 1e-15 || pieceLen <= 1e-15 || emit == null) return;

            if (LoadDNumber != null && LoadDUniform != null && oneBased < LoadDNumber.Length)
            {
                int numd = LoadDNumber[oneBased];
                int cols = LoadDUniform.GetLength(1);
                // The loop stops at whichever is smaller, the recorded count or the table width,
                // so a count larger than the table is clipped instead of overrunning.
                for (int t = 1; t <= numd && t < cols; t++)
                {
                    int ld = LoadDDirection[oneBased, t];
                    int lt = LoadDType[oneBased, t];
                    // Only load types 1 and 2 are emitted; any other type code in a slot is
                    // skipped without error.
                    if (lt != 1 && lt != 2) continue;
                    // df holds one factor per local component 0..2; a zero factor means this load
                    // direction has no part along that component, so that component is skipped.
                    double[] df = ConsistentLocalScale(k, ld);
                    int slot = t;
                    // The wrapper stamps every emitted span with its slot number and FromPoint =
                    // false, which is what lets ApplyConsistentMemberLoads pick out one
                    // distributed slot at a time.
                    var cdat = new System.Action<FrameConsistentField.SpanLoad>(load => { load.Tag = slot; load.FromPoint = false; emit(load); });
                    for (int comp = 0; comp < 3; comp++)
                    {
                        if (df[comp] == 0.0) continue;
                        double pm = df[comp];
                        // Each slot can carry three trapezoids: a uniform value over the whole
                        // length 0..L, and two partial ones whose ends are fractions of L; e.g.
                        // Distance1 = 0.25 and Distance2 = 0.75 on L = 4 give a trapezoid from 1
                        // to 3.
                        EmitConsistentTrap(cdat, comp, lt, 0.0, L,
                            LoadDUniform[oneBased, t] * pm, LoadDUniform[oneBased, t] * pm, origin, pieceLen);
                        EmitConsistentTrap(cdat, comp, lt,
                            LoadDDistance1[oneBased, t] * L, LoadDDistance2[oneBased, t] * L,
                            LoadDValue1[oneBased, t] * pm, LoadDValue2[oneBased, t] * pm, origin, pieceLen);
                        EmitConsistentTrap(cdat, comp, lt,
                            LoadDDistance3[oneBased, t] * L, LoadDDistance4[oneBased, t] * L,
                            LoadDValue3[oneBased, t] * pm, LoadDValue4[oneBased, t] * pm, origin, pieceLen);
                    }
                }
            }

            // Point loads follow the same pattern, but only for type 1 or 2 with a direction from
            // 0 to 2; the position is a fraction of L, so 0.5 on L = 6 places the load at 3.
            if (LoadPNumber != null && LoadPValue != null && oneBased < LoadPNumber.Length)
            {
                int nump = LoadPNumber[oneBased];
                int cols = LoadPValue.GetLength(1);
                for (int q = 1; q <= nump && q < cols; q++)
                {
                    int dir = LoadPDirection[oneBased, q];
                    int ptype = LoadPType[oneBased, q];
                    if (!((ptype == 1 || ptype == 2) && dir >= 0 && dir <= 2)) continue;
                    int slot = q;
                    // Point loads are tagged FromPoint = true, so they stay apart from distributed
                    // loads that share the same slot number.
                    EmitConsistentPoint(load => { load.Tag = slot; load.FromPoint = true; emit(load); },
                        dir, ptype, LoadPDistance[oneBased, q] * L, LoadPValue[oneBased, q], origin, pieceLen);
                }
            }
        }

        /// <summary>
        /// Builds, for each element, the local fixed-end vectors of every distributed slot
        /// (ELforceEXD) and every point slot (ELforceEXP), and their sum in ELforceEX.
        /// </summary>
        private void ApplyConsistentMemberLoads()
        {
            // If any section or output array is missing, the method returns and leaves every
            // output array unchanged.
            if (ElementNumberALL < 1 || ElementL == null || ElementE == null ||
                ElementI33 == null || ElementI22 == null) return;
            if (ELforceEX == null || ELforceEXD == null || ELforceEXP == null ||
                ElementG == null || ElementAS22 == null || ElementAS33 == null) return;
            for (int oneBased = 1; oneBased <= ElementNumberALL; oneBased++)
            {
                int k = oneBased - 1;
                if (k >= ElementL.Length || k >= ELforceEX.GetLength(0)) continue;
                double L = ElementL[k];
                // Members no longer than CbPdTol are skipped, so their earlier ELforceEX rows stay
                // as they were rather than being zeroed.
                if (L <= CbPdTol) continue;

                // phiY pairs I33 with AS22 and phiZ pairs I22 with AS33; both come from the full
                // member length and are passed through to AddFixedEnd.
                double phiY = FrameConsistentField.Phi(ElementE[k], ElementI33[k], ElementG[k], ElementAS22[k], L);
                double phiZ = FrameConsistentField.Phi(ElementE[k], ElementI22[k], ElementG[k], ElementAS33[k], L);

                double[] consistent = new double[12];
                int numd = LoadDNumber != null && oneBased < LoadDNumber.Length ? LoadDNumber[oneBased] : 0;
                int nump = LoadPNumber != null && oneBased < LoadPNumber.Length ? LoadPNumber[oneBased] : 0;
                // Slots are bounded by the width of ELforceEXD, not of the load table, so a slot
                // beyond that width adds nothing to either the per-slot or the total vector.
                int cols = ELforceEXD.GetLength(1);
                for (int t = 1; t <= numd && t < cols; t++)
                {
                    double[] part = new double[12];
                    int slot = t;
                    // The whole member is walked again (origin 0, length L) for every slot, and
                    // only spans with this tag that did not come from a point load are kept.
                    ForEachMemberLoad(k, 0.0, L, load =>
                    {
                        if (load.Tag != slot || load.FromPoint) return;
                        FrameConsistentField.AddFixedEnd(part, L, phiY, phiZ, load);
                    });
                    // Each slot's vector is stored on its own and also added into the running
                    // total, so ELforceEX equals the sum of the ELforceEXD and ELforceEXP slots
                    // written here.
                    for (int end = 0; end < 12; end++) { ELforceEXD[k, t, end] = part[end]; consistent[end] += part[end]; }
                }
                int colsP = ELforceEXP.GetLength(1);
                for (int q = 1; q <= nump && q < colsP; q++)
                {
                    double[] part = new double[12];
                    int slot = q;
                    ForEachMemberLoad(k, 0.0, L, load =>
                    {
                        // Same filter as above but for point loads only, so a distributed slot and
                        // a point slot with equal numbers never mix.
                        if (load.Tag != slot || !load.FromPoint) return;
                        FrameConsistentField.AddFixedEnd(part, L, phiY, phiZ, load);
                    });
                    for (int end = 0; end < 12; end++) { ELforceEXP[k, q, end] = part[end]; consistent[end] += part[end]; }
                }
                // ELforceEX is overwritten, not accumulated, so running this twice gives the same
                // totals.
                for (int end = 0; end < 12; end++) ELforceEX[k, end] = consistent[end];
            }
        }

        /// <summary>
        /// Adds the particular solution of the member loads of element k to
        /// (u1,u2,u3,r2,r3) at a local station xe within a piece, and for armed
        /// members the axial part at station xMember along the full member.
        /// </summary>
        private void AddConsistentParticular(int k, bool armed, int zone, double armI, double armJ,
            double xe, double pieceLen, double xMember, double phiY, double phiZ,
            ref double u1, ref double u2, ref double u3, ref double r2, ref double r3)
        {
            if (ElementE == null || ElementA == null || ElementG == null || k < 0 || k >= ElementE.Length) return;

            // The piece payload is used when the member is not armed, or when the zone is 0, 2 or
            // -2; e.g. an armed member in zone 1 gets no in-piece field, only the axial part
            // below.
            bool usePiecePayload = !(armed && zone != 0 && zone != 2) || zone == -2;
            // The station must lie strictly inside the piece; at either end the particular
            // solution adds nothing.
            if (usePiecePayload && pieceLen > CbPdTol && xe > 0.0 && xe < pieceLen)
            {
                double origin = 0.0;
                if (armed)
                {
                    // Both values are replaced by RLHinge's out parameters. The origin of the
                    // piece along the member is then tShortI for zone 0, armI for zone -2, and L
                    // minus tShortJ otherwise.
                    double tShortI = armI, tShortJ = armJ;
                    RLHinge(k, out tShortI, out tShortJ);
                    if (zone == 0) origin = tShortI;
                    else if (zone == -2) origin = armI;
                    else origin = ElementL[k] - tShortJ;
                }
                // Armed members take only flexure here (axial = false), because their axial part
                // is measured along the whole member in the block below.
                AddPieceField(k, origin, pieceLen, xe, phiY, phiZ, !armed, true,
                    ref u1, ref u2, ref u3, ref r2, ref r3);
            }

            // The axial particular solution of an armed member uses the full member, with phi
            // taken from the full length. Flexure is off (flex = false), so only u1 changes and
            // the scratch f1..f4 are discarded.
            if (armed && ElementL != null && k < ElementL.Length && xMember > 0.0 && xMember < ElementL[k])
            {
                double f1 = 0, f2 = 0, f3 = 0, f4 = 0;
                double mPhiY = FrameConsistentField.Phi(ElementE[k], ElementI33[k], ElementG[k], ElementAS22[k], ElementL[k]);
                double mPhiZ = FrameConsistentField.Phi(ElementE[k], ElementI22[k], ElementG[k], ElementAS33[k], ElementL[k]);
                AddPieceField(k, 0.0, ElementL[k], xMember, mPhiY, mPhiZ, true, false,
                    ref u1, ref f1, ref f2, ref f3, ref f4);
            }
        }

        /// <summary>
        /// Adds the particular solution of the loads on one piece at xLocal, using loads already
        /// shifted to the piece by ForEachMemberLoad.
        /// </summary>
        private void AddPieceField(int k, double origin, double pieceLen, double xLocal, double phiY, double phiZ,
            bool axial, bool flex,
            ref double du, ref double dv2, ref double dv3, ref double dr2, ref double dr3)
        {
            double EA = ElementE[k] * ElementA[k], EIloc = ElementE[k] * ElementI22[k], EImaj = ElementE[k] * ElementI33[k];
            double GAs22 = ElementG[k] * ElementAS22[k], GAs33 = ElementG[k] * ElementAS33[k];
            var spans = new System.Collections.Generic.List<FrameConsistentField.SpanLoad>();
            // Spans along axis 0 count as axial and all other axes as flexural; the flags decide
            // which group is kept before any is applied.
            ForEachMemberLoad(k, origin, pieceLen, load =>
            {
                if (load.Axis == 0 && !axial) return;
                if (load.Axis != 0 && !flex) return;
                spans.Add(load);
            });
            // Each kept span adds its own contribution into the ref outputs, so the caller's
            // values are increased, not replaced.
            for (int i = 0; i < spans.Count; i++)
                FrameConsistentField.AddParticular(ref du, ref dv2, ref dv3, ref dr2, ref dr3,
                    pieceLen, xLocal, phiY, phiZ, EA, EIloc, EImaj, GAs22, GAs33, spans[i], true);
        }

        /// <summary>
        /// Rotates each element's local fixed-end vector to global axes with the inverse of
        /// TLineElement and adds it to the loads of its two end joints.
        /// </summary>
        private void calcaluteglobalequivalentNodalLoadforgeneralsolution()
        {
            int kL = 0;
            int ij = 0;
            int i = 0, j = 0;
            double[,] tempIN = new double[12, 12];
            double[,] tempOUT = new double[12, 12];
            double[,] tempIN1 = new double[12, 1];
            int JNODE1 = 0, JNODE2 = 0;

            // EGforceEX is rebuilt here, but PNode is only added to, so the joint loads already in
            // it stay and a second call would add the member loads twice.
            EGforceEX = new double[ElementNumberALL, 12];
            for (kL = 0; kL < ElementNumberALL; kL++)
            {
                for (i = 0; i < 12; i++)
                {
                    for (j = 0; j < 12; j++)
                    {
                        tempIN[i, j] = TLineElement[kL, i, j];
                    }
                }
                tempOUT = InvertMatrix(tempIN);
                for (ij = 0; ij < 12; ij++)
                {
                    tempIN1[ij, 0] = ELforceEX[kL, ij];
                }
                // MatrixMultiplication writes its result into the shared MultiplyMatrix field,
                // which is read straight back below before the next call overwrites it.
                MatrixMultiplication(12, 12, 12, 1, tempOUT, tempIN1);
                for (ij = 0; ij < 12; ij++)
                {
                    EGforceEX[kL, ij] = MultiplyMatrix[ij, 0];
                }
                JNODE1 = ElementInode[kL] - 1;
                JNODE2 = ElementJnode[kL] - 1;
                for (ij = 0; ij < 6; ij++)
                {
                    PNode[ij, JNODE1] += EGforceEX[kL, ij];
                }
                for (ij = 6; ij < 12; ij++)
                {
                    PNode[ij - 6, JNODE2] += EGforceEX[kL, ij];
                }

                // FRAME-FEF: per-frame diagnostic.
                if (kL < 4)
                {
                    DiagLog(string.Format(CultureInfo.InvariantCulture,
                        "FrameFEF[{0}] I={1} J={2} L={3:G6} EG=[{4:G5},{5:G5},{6:G5},{7:G5},{8:G5},{9:G5} | {10:G5},{11:G5},{12:G5},{13:G5},{14:G5},{15:G5}]",
                        kL + 1, ElementInode[kL], ElementJnode[kL], ElementL[kL],
                        EGforceEX[kL, 0], EGforceEX[kL, 1], EGforceEX[kL, 2], EGforceEX[kL, 3], EGforceEX[kL, 4], EGforceEX[kL, 5],
                        EGforceEX[kL, 6], EGforceEX[kL, 7], EGforceEX[kL, 8], EGforceEX[kL, 9], EGforceEX[kL, 10], EGforceEX[kL, 11]));
                    int fi = ElementInode[kL];
                    int fj = ElementJnode[kL];
                    int fIi = fi - 1, fIj = fj - 1;
                    // A missing coordinate array or an index out of range logs 0 instead of
                    // throwing.
                    double fXi = NodeX != null && fIi >= 0 && fIi < NodeX.Length ? NodeX[fIi] : 0.0;
                    double fYi = NodeY != null && fIi >= 0 && fIi < NodeY.Length ? NodeY[fIi] : 0.0;
                    double fZi = NodeZ != null && fIi >= 0 && fIi < NodeZ.Length ? NodeZ[fIi] : 0.0;
                    double fXj = NodeX != null && fIj >= 0 && fIj < NodeX.Length ? NodeX[fIj] : 0.0;
                    double fYj = NodeY != null && fIj >= 0 && fIj < NodeY.Length ? NodeY[fIj] : 0.0;
                    double fZj = NodeZ != null && fIj >= 0 && fIj < NodeZ.Length ? NodeZ[fIj] : 0.0;
                    DiagLog(string.Format(CultureInfo.InvariantCulture,
                        "FrameFEF[{0}] XYZ I({1:0.###},{2:0.###},{3:0.###}) J({4:0.###},{5:0.###},{6:0.###})",
                        kL + 1, fXi, fYi, fZi, fXj, fYj, fZj));
                    DiagLog(string.Format(CultureInfo.InvariantCulture,
                        "FrameFEF[{0}] EL=[{1:G5},{2:G5},{3:G5},{4:G5},{5:G5},{6:G5} | {7:G5},{8:G5},{9:G5},{10:G5},{11:G5},{12:G5}] UDL_n={13}",
                        kL + 1,
                        ELforceEX[kL, 0], ELforceEX[kL, 1], ELforceEX[kL, 2], ELforceEX[kL, 3], ELforceEX[kL, 4], ELforceEX[kL, 5],
                        ELforceEX[kL, 6], ELforceEX[kL, 7], ELforceEX[kL, 8], ELforceEX[kL, 9], ELforceEX[kL, 10], ELforceEX[kL, 11],
                        LoadDNumber != null && kL + 1 < LoadDNumber.Length ? LoadDNumber[kL + 1] : -1));
                }
            }

            // FrameFEF-PN: assembled PNode (assigned load + FEF) per joint.
            for (int diagJi = 1; diagJi <= JointNumber; diagJi++)
            {
                int diagIi = diagJi - 1;
                if (PNode == null || diagIi < 0 || diagIi >= PNode.GetLength(1)) continue;
                double pF1 = PNode[0, diagIi], pF2 = PNode[1, diagIi], pF3 = PNode[2, diagIi];
                double pM1 = PNode[3, diagIi], pM2 = PNode[4, diagIi], pM3 = PNode[5, diagIi];
                // Joints whose summed absolute forces and moments are below 1.0 are left out of
                // the log.
                if (Math.Abs(pF1) + Math.Abs(pF2) + Math.Abs(pF3) + Math.Abs(pM1) + Math.Abs(pM2) + Math.Abs(pM3) < 1.0) continue;
                // Falls back to JointXReal, which is indexed by the 1-based joint number, when
                // NodeX cannot supply the coordinate.
                double pX = NodeX != null && diagIi < NodeX.Length ? NodeX[diagIi] : JointXReal[diagJi];
                double pY = NodeY != null && diagIi < NodeY.Length ? NodeY[diagIi] : JointYReal[diagJi];
                double pZ = NodeZ != null && diagIi < NodeZ.Length ? NodeZ[diagIi] : JointZReal[diagJi];
                DiagLog(string.Format(CultureInfo.InvariantCulture,
                    "PNode[{0}] ({1:0.###},{2:0.###},{3:0.###}) F=({4:G6},{5:G6},{6:G6}) M=({7:G6},{8:G6},{9:G6})",
                    diagJi, pX, pY, pZ, pF1, pF2, pF3, pM1, pM2, pM3));
            }
        }


        /// <summary>
        /// Solves for joint displacements by forward reduction, diagonal scaling and back
        /// substitution on the skyline-stored factor in Smvector, addressed through MAXA, ColH and
        /// Mj.
        /// </summary>
        private void calculateNodalGlobalDisplacement()
        {
            if (NEq == 0) return;
            int i, j, ij;
            double[] tempUINN = new double[NEq];
            double[] tempL = new double[NEq];
            double tempU = 0.0;
            double[] tempUIN = new double[NEq];
            double[] tempUIN1 = new double[NEq];
            // Joint loads are packed in place through each joint's congruence, so PNode is changed
            // by this call; joints with no registered pack keep their physical values.
            for (int n1 = 0; n1 < JointNumber; n1++)
            {
                int l1 = n1 + 1;
                if (!ShellFrameRotationPack.EnsureSolverPackRegistered(l1)) continue;
                double[,] Tln;
                if (!ShellFrameRotationPack.TryGetPackCongruence(l1, out Tln) || Tln == null) continue;
                var m = new double[6];
                for (int kk = 0; kk < 6; kk++) m[kk] = PNode[kk, n1];
                ShellFrameRotationPack.PhysMomentToPacked6(m, Tln);
                for (int kk = 0; kk < 6; kk++) PNode[kk, n1] = m[kk];
            }
            for (i = 0; i < 6; i++)
            {
                for (j = 0; j < JointNumber; j++)
                {
                    // IDModifiedMatrix holds a 1-based equation number, and zero or less means the
                    // degree of freedom has no equation, so its load is dropped here.
                    if (IDModifiedMatrix[i, j] > 0) tempUINN[IDModifiedMatrix[i, j] - 1] = PNode[i, j];
                }
            }
            tempU = 0;
            tempL[0] = tempUINN[0];
            for (i = 1; i < NEq; i++)
            {
                tempU = 0;
                // The index picks the stored coefficient that pairs equation i with earlier
                // equation j inside column i's skyline, which starts at row Mj[i].
                for (j = Mj[i]; j < i; j++) tempU += Smvector[MAXA[i] - (ColH[i] - j) - Mj[i] + 1] * tempL[j];
                tempL[i] = tempUINN[i] - tempU;
            }
            // With a single equation this division is the whole solution, and the block below is
            // skipped.
            tempUIN[NEq - 1] = tempL[NEq - 1] / Smvector[Nwk - 1];
            if (NEq != 1)
            {
                // Every reduced value is first divided by its diagonal entry; back substitution
                // then removes the column terms from the last equation upward.
                for (i = 0; i < NEq; i++) tempUIN1[i] = tempL[i] / Smvector[MAXA[i]];
                for (i = NEq - 1; i > 0; i--)
                {
                    for (j = Mj[i]; j < i; j++)
                    {
                        tempU = tempUIN[i] * Smvector[MAXA[i] - (ColH[i] - j) - Mj[i] + 1];
                        tempUIN1[j] -= tempU;
                    }
                    tempUIN[i - 1] = tempUIN1[i - 1];
                }
            }

            UDispAll = new double[6, JointNumber];
            int l = 0;
            for (ij = 0; ij < JointNumber; ij++)
            {
                for (i = 0; i < 6; i++)
                {
                    // A degree of freedom with IDMatrix of 1 takes its assigned value; all others
                    // take solved values in joint-major, 0..5 order, so this requires that free
                    // equations were numbered in that same order.
                    if (IDMatrix[i, ij] == 1)
                    {
                        UDispAll[i, ij] = NodeAssignedD[ij, i];
                    }
                    else
                    {
                        UDispAll[i, ij] = tempUIN[l];
                        l++;
                    }
                }
                PackPrescribedRotationsIntoUDispAll(ij);
                // At spring joints, unless native spring unpacking is on, a free degree of freedom
                // flagged as fixed also has its assigned displacement added on top of the solved
                // value.
                if (NodeSpring[ij] != 0 && !UseNativeSpringGroundUnpack())
                {
                    if (IDMatrix[0, ij] == 0 & NodeFixX[ij] == 1)
                    {
                        UDispAll[0, ij] += NodeAssignedD[ij, 0];
                    }
                    if (IDMatrix[1, ij] == 0 & NodeFixY[ij] == 1)
                    {
                        UDispAll[1, ij] += NodeAssignedD[ij, 1];
                    }
                    if (IDMatrix[2, ij] == 0 & NodeFixZ[ij] == 1)
                    {
                        UDispAll[2, ij] += NodeAssignedD[ij, 2];
                    }
                    if (IDMatrix[3, ij] == 0 & NodeFixRX[ij] == 1)
                    {
                        UDispAll[3, ij] += NodeAssignedD[ij, 3];
                    }
                    if (IDMatrix[4, ij] == 0 & NodeFixRY[ij] == 1)
                    {
                        UDispAll[4, ij] += NodeAssignedD[ij, 4];
                    }
                    if (IDMatrix[5, ij] == 0 & NodeFixRZ[ij] == 1)
                    {
                        UDispAll[5, ij] += NodeAssignedD[ij, 5];
                    }
                }
            }
        }

        // PNode -> D_ge forward mapping for rigid diaphragm nodes, with prescribed
        // DOF assignments preserved exactly.
        private void calculateNodalGlobalDisplacementDirectCore()
        {
            // UDispAll is reset before the early returns, so no equations or a failed
            // factorization leave all displacements at zero.
            UDispAll = new double[6, JointNumber];
            if (NEq == 0) return;
            if (!LastStiffnessFactorizationOk) return;

            double xx = 0.0;
            int neworder = 0;
            double ct = 0.0, cn = 0.0, cr = 0.0;
            double delta = 0.0;

            // Moments are packed exactly as in calculateNodalGlobalDisplacement; PNode itself is
            // changed, while TempPNode below takes a copy for the diaphragm work.
            for (int n1 = 0; n1 < JointNumber; n1++)
            {
                int l1 = n1 + 1;
                if (!ShellFrameRotationPack.EnsureSolverPackRegistered(l1)) continue;
                double[,] Tln;
                if (!ShellFrameRotationPack.TryGetPackCongruence(l1, out Tln) || Tln == null) continue;
                var m = new double[6];
                for (int kk = 0; kk < 6; kk++) m[kk] = PNode[kk, n1];
                ShellFrameRotationPack.PhysMomentToPacked6(m, Tln);
                for (int kk = 0; kk < 6; kk++) PNode[kk, n1] = m[kk];
            }

            var TempPNode = new double[6, JointNumber];
            for (int i = 0; i < 6; i++)
                for (int j = 0; j < JointNumber; j++) TempPNode[i, j] = PNode[i, j];

            // For each diaphragm slave, the planar forces become a moment about the master, -dy*Fx
            // + dx*Fy; e.g. Fy = 5 at dx = 2 from the master adds 10 to the rz term.
            for (int j = 0; j < JointNumber; j++)
            {
                if (NodeDiaphindex[j] > 0)
                {
                    xx = 0d;
                    neworder = JointOrder[AnyJointDiaph[NodeDiaphindex[j]]] - 1;
                    ct = NodeX[neworder];
                    cn = NodeY[neworder];
                    cr = NodeX[j] - ct;
                    delta = NodeY[j] - cn;
                    if (NodeFixX[j] == 0) xx = xx - delta * PNode[0, j];
                    if (NodeFixY[j] == 0) xx = xx + cr * PNode[1, j];
                    TempPNode[5, j] = PNode[5, j] + xx;
                }
            }

            double planarX = 0.0, planarY = 0.0, rotMoment = 0.0;
            int index = 0;
            // Each assigned diaphragm gathers its nodes' planar forces and rz moments onto its
            // master joint and zeroes them at the nodes, so nothing is counted twice.
            for (int i = 1; i <= Diaphragms.Number; i++)
            {
                if (DisAssigned[i] == 1)
                {
                    planarX = 0; planarY = 0; rotMoment = 0;
                    for (int j = 1; j <= DiaphNodeNumber[i]; j++)
                    {
                        int idx = JointOrder[DiaphNodeI[i, j]] - 1;
                        if (NodeFixX[idx] == 0) planarX += TempPNode[0, idx];
                        if (NodeFixY[idx] == 0) planarY += TempPNode[1, idx];
                        // The rz moment is gathered whatever NodeFixRZ says, while the X and Y
                        // forces are gathered only where those directions are free.
                        rotMoment += TempPNode[5, idx];
                        TempPNode[0, idx] = 0; TempPNode[1, idx] = 0; TempPNode[5, idx] = 0;
                    }
                    index = JointOrder[AnyJointDiaph[i]] - 1;
                    // The master's own entries start from TempPNode. When the master is listed
                    // among the diaphragm nodes, its load is already in the sums and its entries
                    // were zeroed by the loop above.
                    TempPNode[0, index] = TempPNode[0, index] + planarX;
                    TempPNode[1, index] = TempPNode[1, index] + planarY;
                    TempPNode[5, index] = TempPNode[5, index] + rotMoment;
                }
            }

            var tempUINN = new double[NEq];
            for (int j = 0; j < JointNumber; j++)
                for (int i = 0; i < 6; i++)
                    if (IDModifiedMatrix[i, j] > 0) tempUINN[IDModifiedMatrix[i, j] - 1] = TempPNode[i, j];

            double[] tempUIN = new double[0];
            // SolveStiffness returns the free displacements in equation order through tempUIN.
            SolveStiffness(tempUINN, out tempUIN);

            int l = 0;
            for (int ij = 0; ij < JointNumber; ij++)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (IDMatrix[i, ij] == 1) UDispAll[i, ij] = NodeAssignedD[ij, i];
                    else { UDispAll[i, ij] = tempUIN[l]; l++; }
                }
                if (NodeDiaphindex[ij] > 0)
                {
                    // Slave motion follows the master as a rigid body: ux = kx - dy*kr, uy = ky +
                    // dx*kr and rz = kr. With kx = 0.01, kr = 0.001 and dy = 2 this gives ux =
                    // 0.008.
                    index = JointOrder[AnyJointDiaph[NodeDiaphindex[ij]]] - 1;
                    ct = NodeX[index]; cn = NodeY[index];
                    cr = NodeX[ij] - ct; delta = NodeY[ij] - cn;
                    // The master's X, Y and rz must have equation numbers above zero here, because
                    // a value of zero would give an index of -1.
                    double kx = tempUIN[IDModifiedMatrix[0, index] - 1];
                    double ky = tempUIN[IDModifiedMatrix[1, index] - 1];
                    double kr = tempUIN[IDModifiedMatrix[5, index] - 1];
                    // The rigid-body value replaces only slave degrees of freedom that are held by
                    // IDMatrix and not fixed by the user.
                    if (NodeFixX[ij] == 0 & IDMatrix[0, ij] == 1) UDispAll[0, ij] = kx - delta * kr;
                    if (NodeFixY[ij] == 0 & IDMatrix[1, ij] == 1) UDispAll[1, ij] = ky + cr * kr;
                    if (NodeFixRZ[ij] == 0 & IDMatrix[5, ij] == 1) UDispAll[5, ij] = kr;
                }
                PackPrescribedRotationsIntoUDispAll(ij);
                if (NodeSpring[ij] != 0 && !UseNativeSpringGroundUnpack())
                {
                    if (IDMatrix[0, ij] == 0 & NodeFixX[ij] == 1) UDispAll[0, ij] += NodeAssignedD[ij, 0];
                    if (IDMatrix[1, ij] == 0 & NodeFixY[ij] == 1) UDispAll[1, ij] += NodeAssignedD[ij, 1];
                    if (IDMatrix[2, ij] == 0 & NodeFixZ[ij] == 1) UDispAll[2, ij] += NodeAssignedD[ij, 2];
                    if (IDMatrix[3, ij] == 0 & NodeFixRX[ij] == 1) UDispAll[3, ij] += NodeAssignedD[ij, 3];
                    if (IDMatrix[4, ij] == 0 & NodeFixRY[ij] == 1) UDispAll[4, ij] += NodeAssignedD[ij, 4];
                    if (IDMatrix[5, ij] == 0 & NodeFixRZ[ij] == 1) UDispAll[5, ij] += NodeAssignedD[ij, 5];
                }
            }
        }

        private void calculateelementNodalLocalforces()
        {
            _recoverSnapValid = false;
            int ij = 0;
            int kl = 0;
            int ki = 0;
            double localSum = 0;
            double ttemp = 0;
            int B1 = 0;
            int B2 = 0;
            EGforce = new double[ElementNumberALL, 12];
            ELforce = new double[ElementNumberALL, 12];
            double[,] temporary = new double[12, 12];  // T(elem)
            double[,] temp1 = new double[12, 1];
            for (ij = 0; ij < ElementNumberALL; ij++)
            {
                // End joints are 1-based, so one is taken off to index the UDispAll columns.
                B1 = ElementInode[ij] - 1;
                B2 = ElementJnode[ij] - 1;
                for (ki = 0; ki < 12; ki++)
                {
                    localSum = 0; ttemp = 0;
                    for (kl = 0; kl < 6; kl++)
                    {
                        ttemp = 0;
                        ttemp = KLineElement_G[ij, ki, kl];
                        localSum = localSum + ttemp * UDispAll[kl, B1];
                        ttemp = KLineElement_G[ij, ki, kl + 6];
                        localSum = localSum + ttemp * UDispAll[kl, B2];
                    }
                    EGforce[ij, ki] = localSum;
                    temp1[ki, 0] = EGforce[ij, ki];
                }
                // Map the packed end forces back to physical components before the local transform.
                double[] _egPk = new double[12];
                for (int idxEg = 0; idxEg < 12; idxEg++) _egPk[idxEg] = EGforce[ij, idxEg];
                // The product is still in packed rotation terms, so it is converted to physical
                // terms before EGforce is kept and the local transform is applied.
                ShellFrameRotationPack.PackedForceToPhys12(_egPk, ElementInode[ij], ElementJnode[ij]);
                for (int idxEg = 0; idxEg < 12; idxEg++)
                {
                    EGforce[ij, idxEg] = _egPk[idxEg];
                    temp1[idxEg, 0] = _egPk[idxEg];
                }
                for (ki = 0; ki < 12; ki++)
                {
                    for (kl = 0; kl < 12; kl++)
                    {
                        temporary[ki, kl] = TLineElement[ij, ki, kl];
                    }
                }
                MatrixMultiplication(12, 12, 12, 1, temporary, temp1);
                for (ki = 0; ki < 12; ki++)
                {
                    // ELforce comes from the displacements alone; the fixed-end vector in
                    // ELforceEX is not added here.
                    ELforce[ij, ki] = MultiplyMatrix[ki, 0];
                }
            }
            // Joint displacements are packed; restore the physical rotations afterwards.
            UnpackPackedJointDisplacements();
        }

        /// <summary>
        /// Turns the packed joint rotations in UDispAll back into physical rotations, one joint at
        /// a time.
        /// </summary>
        private void UnpackPackedJointDisplacements()
        {
            if (UDispAll == null || JointNumber < 1) return;
            // A non-empty AMS_SKIP_SOLVER_PACK environment variable leaves every displacement
            // packed.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AMS_SKIP_SOLVER_PACK"))) return;
            var un = new double[6];
            for (int n1 = 0; n1 < JointNumber; n1++)
            {
                int l1 = n1 + 1;
                double[,] Tln;
                if (!ShellFrameRotationPack.TryGetPackCongruence(l1, out Tln) || Tln == null) continue;
                for (int k = 0; k < 6; k++) un[k] = UDispAll[k, n1];
                ShellFrameRotationPack.PackedNodalDispToPhys6(un, l1);
                // Only rotation terms 3..5 are written back; translations stay as solved, and
                // joints with no congruence are left unchanged.
                for (int k = 3; k < 6; k++) UDispAll[k, n1] = un[k];
            }
        }
    }
}
