/*
 * Computes support reactions for the current load pattern and stores them, along with
 * displacements, drift ratios, story resultants and per-story displacement extremes, in the global
 * result arrays. A 6×JointNumber array R collects several contributions in turn: frame end forces
 * mapped out of element axes, shell nodal forces from element stiffness times displacements, and,
 * at restrained DOFs, subtracted applied joint loads. CbAddReactions and the spring reactions then
 * act on R, and the X/Y/Z load and reaction totals give a relative equilibrium residual. Headless
 * runs also log probes of base reactions and element axes. The method reads FrameNodeReactionsL,
 * TLineElement, UDispAll, PNode and EGforceEX without checking them, so these must already be
 * filled for the pattern.
 */
using System;
using System.Runtime.CompilerServices;
using MIBEZO.Analysis;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Builds R in internal joint order, with rows 0-5 for FX, FY, FZ, MX, MY, MZ. It then
        /// writes results to Globals indexed by selectedLoadDPattern. In beam analysis only
        /// PNodeReactionsB is written. Otherwise the method stores displacements, reactions, drifts
        /// and story data, but it returns early if no result slot exists for the pattern.
        /// </summary>
        private void calculateJointsReactions()
        {
            // Calculate joints reactions in local axes
            double[,] R = new double[6, JointNumber];
            double[] ReactionsTemp = new double[12];
            int Matrix_dims;
            // A is refilled for every element with that element's 12×12 TLineElement block before
            // it is inverted.
            Matrix_dims = 12;
            double[,] A = new double[Matrix_dims, Matrix_dims];
            double[,] B = new double[12, 1];
            double[,] Ainv;
            // Loops over every frame element. ElementInode and ElementJnode hold 1-based joint
            // numbers, so subtracting 1 gives the column of R.
            for (int K = 0; K <= (ElementNumberALL - 1); K++)
            {
                int I = ElementInode[K] - 1;
                int J = ElementJnode[K] - 1;
                for (int II = 0; II <= (Matrix_dims - 1); II++)
                {
                    for (int JJ = 0; JJ <= (Matrix_dims - 1); JJ++)
                        A[II, JJ] = TLineElement[K, II, JJ];
                }

                // The inverse of the element transformation maps the local end-force vector B into
                // global axes.
                Ainv = InvertMatrix(A);

                for (int i = 0; i <= 11; i++)
                    B[i, 0] = FrameNodeReactionsL[K, i];
                // Negates the three rotational components at each end (3-5 for I, 9-11 for J)
                // before the transformation; translational components keep their sign.
                B[3, 0] = -B[3, 0];
                B[4, 0] = -B[4, 0];
                B[5, 0] = -B[5, 0];
                B[9, 0] = -B[9, 0];
                B[10, 0] = -B[10, 0];
                B[11, 0] = -B[11, 0];
                // MatrixMultiplication returns nothing and writes its product into the shared
                // field MultiplyMatrix. That product must be copied out (next loop) before any
                // other call overwrites it.
                MatrixMultiplication(12, 12, 12, 1, Ainv, B);

                for (int i = 0; i <= 11; i++)
                    ReactionsTemp[i] = MultiplyMatrix[i, 0];
                R[0, I] += ReactionsTemp[0];
                R[1, I] += ReactionsTemp[1];
                R[2, I] += ReactionsTemp[2];
                R[3, I] += ReactionsTemp[3];
                R[4, I] += ReactionsTemp[4];
                R[5, I] += ReactionsTemp[5];
                R[0, J] += ReactionsTemp[6];
                R[1, J] += ReactionsTemp[7];
                R[2, J] += ReactionsTemp[8];
                R[3, J] += ReactionsTemp[9];
                R[4, J] += ReactionsTemp[10];
                R[5, J] += ReactionsTemp[11];
            }

            // Shell element nodal forces from element stiffness and joint displacements.
            if (itIsBeamAnalysis == 0 && !FrameStaticLinearOnly && ShellMesh.Number > 0 && shellkglobal != null
                && ElementJoint != null && UDispAll != null)
            {
                // Holds four corner nodes × 6 DOF, laid out as index 6·corner + dof, which matches
                // the 24×24 layout of each shellkglobal block.
                double[] uShell = new double[24];
                int[] shellJ = new int[4];
                // Processes only as many shell elements as both ShellMesh.Number and the first
                // dimension of shellkglobal allow.
                int nshH = Math.Min(ShellMesh.Number, shellkglobal.GetLength(0));
                for (int ks = 0; ks < nshH; ks++)
                {
                    // ElementJoint is read 1-based on both axes (row ks+1, column a+1), so the
                    // loop stops once the row would pass the array's end.
                    if (ks + 1 >= ElementJoint.GetLength(0)) break;
                    bool nodeOk = true;
                    for (int a = 0; a < 4; a++)
                    {
                        // Maps each corner's joint number through JointOrder to a 0-based column.
                        // If any corner is zero, negative or out of range, nodeOk turns false and
                        // the whole element is skipped.
                        int jId = ElementJoint[ks + 1, a + 1];
                        if (jId <= 0 || jId >= JointOrder.Length) { nodeOk = false; break; }
                        shellJ[a] = JointOrder[jId] - 1;
                        if (shellJ[a] < 0 || shellJ[a] >= JointNumber) { nodeOk = false; break; }
                    }
                    if (!nodeOk) continue;
                    // Gathers the corner displacements from UDispAll's internal columns into
                    // uShell.
                    for (int a = 0; a < 4; a++)
                        for (int b6 = 0; b6 < 6; b6++)
                            uShell[6 * a + b6] = UDispAll[b6, shellJ[a]];
                    // This conversion runs unless the AMS_SKIP_SOLVER_PACK environment variable is
                    // set to a non-empty value. Each corner's six values go through
                    // PackedNodalDispToPhys6 for that joint's 1-based number.
                    if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AMS_SKIP_SOLVER_PACK")))
                    {
                        double[] tmp = new double[6];
                        for (int a = 0; a < 4; a++)
                        {
                            for (int b6 = 0; b6 < 6; b6++) tmp[b6] = uShell[6 * a + b6];
                            // UDispAll is in solver space (after transformation); Ks in phys.
                            MIBEZO.Analysis.ShellFrameRotationPack.PackedNodalDispToPhys6(tmp, shellJ[a] + 1);
                            // Copies back only components 3-5, so the converted rotations are used
                            // while the translations stay as read from UDispAll.
                            for (int c = 3; c < 6; c++) uShell[6 * a + c] = tmp[c];
                        }
                    }
                    double[] shellNf = new double[24];
                    for (int i = 0; i < 24; i++)
                    {
                        double sum = 0;
                        // Row i of the element's global stiffness times the corner displacements
                        // gives nodal force component i.
                        for (int j = 0; j < 24; j++) sum += shellkglobal[ks, i, j] * uShell[j];
                        // A NaN or infinite row sum is stored as 0.0, so that element contributes
                        // nothing to R for that component.
                        double v = (double.IsNaN(sum) || double.IsInfinity(sum)) ? 0.0 : sum;
                        shellNf[i] = v;
                    }
                    // The same per-joint conversion is applied to the force vector, again copying
                    // back only the moment components 3-5 of each corner.
                    if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AMS_SKIP_SOLVER_PACK")))
                    {
                        double[] tmp = new double[6];
                        for (int a = 0; a < 4; a++)
                        {
                            for (int c = 0; c < 6; c++) tmp[c] = shellNf[6 * a + c];
                            MIBEZO.Analysis.ShellFrameRotationPack.PackedNodalDispToPhys6(tmp, shellJ[a] + 1);
                            for (int c = 3; c < 6; c++) shellNf[6 * a + c] = tmp[c];
                        }
                    }
                    // j % 6 picks the DOF row and j / 6 picks the corner. For example, j = 14 adds
                    // to row 2 (FZ) of corner 2's joint.
                    for (int j = 0; j < 24; j++)
                        R[j % 6, shellJ[j / 6]] += shellNf[j];
                }
            }

            // Add the analytical reactions at supports where displacement is fixed
            int patReac = EslReactLoadPattern();
            // Applied-load subtraction runs only for non-modal, non-pushover results, and only
            // when the reaction pattern index is a valid column of JointPowerX.
            if (Myglobals.ItIsModalResaults == 0 && ItIsPushOver == 0
                && JointPowerX != null && JointOrder != null
                && patReac >= 0 && patReac < JointPowerX.GetLength(1))
            {
                // Loop index i is a 1-based joint number, so its upper bound is each array's
                // length minus 1, further capped at JointNumber.
                int jPowMax = Math.Min(JointNumber,
                    Math.Min(JointPowerX.GetLength(0) - 1, JointOrder.Length - 1));
                // Support-displacement terms KdTot are used only when native prescribed
                // displacement is disabled and the stored Kd values belong to this same pattern.
                bool hasKd = !NativePrescribedDisplacementEnabled()
                    && ReactSupportDispKd != null
                    && ReactSupportDispPattern == patReac;
                // Moment terms need all three moment arrays and the pattern column to be present.
                bool hasJm = JointMomentXX != null && JointMomentYY != null
                    && JointMomentZZ != null && patReac < JointMomentXX.GetLength(1);
                for (int i = 1; i <= jPowMax; i++)
                {
                    // JointOrder converts the 1-based joint number to a 1-based internal column,
                    // so ic indexes R and the NodeFix arrays.
                    int ic = JointOrder[i] - 1;
                    if (ic < 0 || ic >= JointNumber) continue;
                    double[] KdTot = new double[6];
                    // Each KdTot component is 0.0 when Kd data is absent or the row i is beyond
                    // ReactSupportDispKd.
                    for (int j = 0; j < 6; j++) KdTot[j] = hasKd && i < ReactSupportDispKd.GetLength(0)
                        ? ReactSupportDispKd[i, j] : 0.0;
                    // At a restrained DOF the reaction becomes element force sum minus (applied
                    // load + Kd term). For example, element forces of 12, an applied load of 5 and
                    // Kd 0 give R = 7. Free DOFs keep the element force sum unchanged.
                    if (NodeFixX != null && ic < NodeFixX.Length && NodeFixX[ic] == 1)
                        R[0, ic] -= JointPowerX[i, patReac] + KdTot[0];
                    if (NodeFixY != null && ic < NodeFixY.Length && NodeFixY[ic] == 1)
                        R[1, ic] -= JointPowerY[i, patReac] + KdTot[1];
                    if (NodeFixZ != null && ic < NodeFixZ.Length && NodeFixZ[ic] == 1)
                        R[2, ic] -= JointPowerZ[i, patReac] + KdTot[2];
                    // Rotational restraints pair RX with JointMomentYY, RY with JointMomentXX and
                    // RZ with JointMomentZZ.
                    if (hasJm && i < JointMomentXX.GetLength(0))
                    {
                        if (NodeFixRX != null && ic < NodeFixRX.Length && NodeFixRX[ic] == 1)
                            R[3, ic] -= JointMomentYY[i, patReac] + KdTot[3];
                        if (NodeFixRY != null && ic < NodeFixRY.Length && NodeFixRY[ic] == 1)
                            R[4, ic] -= JointMomentXX[i, patReac] + KdTot[4];
                        if (NodeFixRZ != null && ic < NodeFixRZ.Length && NodeFixRZ[ic] == 1)
                            R[5, ic] -= JointMomentZZ[i, patReac] + KdTot[5];
                    }
                }
            }

            // CbAddReactions and the spring reactions both modify R before the equilibrium totals
            // are taken, so their contributions count in the residual.
            CbAddReactions(R);

            // SPRING REACTIONS
            try { ApplySpringReactionsToPNode(R); } catch (Exception se) { DiagLog("SPRINGREACT fail " + se.Message); }

            // Load/reaction balance (counts only reaction columns that are reported in PNodeReactions)
            LastEquilibriumLoadFx = 0; LastEquilibriumLoadFy = 0; LastEquilibriumLoadFz = 0;
            // The totals are reset on every call, so they always describe only the most recent
            // pattern.
            LastEquilibriumReacFx = 0; LastEquilibriumReacFy = 0; LastEquilibriumReacFz = 0;
            if (PNode != null && JointNumber > 0)
            {
                // Applied loads are summed over every joint, but reactions are summed only in
                // directions that JointReportsReaction says are reported.
                for (int i = 0; i < JointNumber; i++)
                {
                    LastEquilibriumLoadFx += PNode[0, i];
                    LastEquilibriumLoadFy += PNode[1, i];
                    LastEquilibriumLoadFz += PNode[2, i];
                    if (JointReportsReaction(i, 0)) LastEquilibriumReacFx += R[0, i];
                    if (JointReportsReaction(i, 1)) LastEquilibriumReacFy += R[1, i];
                    if (JointReportsReaction(i, 2)) LastEquilibriumReacFz += R[2, i];
                }
            }
            // The residual is the largest absolute value of (load + reaction) among X, Y and Z.
            // With signed sums, exact equilibrium gives 0.
            double equilResid = Math.Max(Math.Abs(LastEquilibriumLoadFx + LastEquilibriumReacFx), Math.Max(Math.Abs(LastEquilibriumLoadFy + LastEquilibriumReacFy), Math.Abs(LastEquilibriumLoadFz + LastEquilibriumReacFz)));
            // Scales by the larger of total absolute load and total absolute reaction, never below
            // 1. For example, load (0,0,-100) and reaction (0,0,99) give residual 1, scale 100 and
            // LastEquilibriumResidualRel 0.01.
            double equilScale = Math.Max(1.0, Math.Max(Math.Abs(LastEquilibriumLoadFx) + Math.Abs(LastEquilibriumLoadFy) + Math.Abs(LastEquilibriumLoadFz),
                                                       Math.Abs(LastEquilibriumReacFx) + Math.Abs(LastEquilibriumReacFy) + Math.Abs(LastEquilibriumReacFz)));
            LastEquilibriumResidualRel = equilResid / equilScale;
            DumpReactionEquilibrium(R);
            // Equilibrium totals are logged only in headless analysis, using invariant culture so
            // the decimal format is stable.
            if (IsHeadlessAnalyze()) DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "EQ_v1 loadF=({0:G6},{1:G6},{2:G6}) reacF=({3:G6},{4:G6},{5:G6}) residRel={6:G4}",
                LastEquilibriumLoadFx, LastEquilibriumLoadFy, LastEquilibriumLoadFz,
                LastEquilibriumReacFx, LastEquilibriumReacFy, LastEquilibriumReacFz, LastEquilibriumResidualRel));
            // Diagnostic probe of base reactions (logging only).
            if (IsHeadlessAnalyze())
            {
                // Sums X reactions at nodes fixed in all six DOFs that lie near given coordinates.
                // These sums are only logged and do not change R.
                double wallEdgeFx = 0, colBaseFx = 0;
                int nEdge = 0;
                if (NodeX != null && NodeFixX != null)
                {
                    for (int ik = 0; ik < JointNumber && ik < NodeX.Length; ik++)
                    {
                        // wall-edge nodes: fully fixed nodes at Z≈0 & Y≈4
                        bool edge = (NodeFixX[ik] == 1 && NodeFixY[ik] == 1 && NodeFixZ[ik] == 1
                            && NodeFixRX != null && NodeFixRX[ik] == 1 && NodeFixRY[ik] == 1 && NodeFixRZ[ik] == 1);
                        if (!edge) continue;
                        if (Math.Abs(NodeZ[ik]) < 0.05 && Math.Abs(NodeY[ik] - 4.0) < 0.3)
                        {
                            wallEdgeFx += R[0, ik];   // R in kN
                            nEdge++;
                        }
                        if (Math.Abs(NodeZ[ik]) < 0.05 && Math.Abs(NodeY[ik] - 8.0) < 0.05 && Math.Abs(NodeX[ik]) < 0.05)
                            colBaseFx += R[0, ik];
                    }
                }
                // Both sums are divided by TcProbeRatio before logging.
                DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "EQ_v1 wallEdgeFx={0:G6} colBaseFx={1:G6} nEdge={2} kN", wallEdgeFx / TcProbeRatio, colBaseFx / TcProbeRatio, nEdge));
                // headless base-node Fx profile
                if (IsHeadlessAnalyze() && NodeX != null && R != null)
                {
                    // Lists every node within 0.05 of Z = 0 that is fixed in X, Y and Z, with its
                    // scaled FX. Each node is tagged base, wallY4 or colBase; the colBase test
                    // runs last, so it overrides wallY4 if both match.
                    double baseFxSum = 0.0, wallY4 = 0.0, colBaseV = 0.0; int baseN = 0;
                    for (int ik = 0; ik < JointNumber && ik < NodeX.Length; ik++)
                    {
                        if (Math.Abs(NodeZ[ik]) > 0.05) continue;
                        bool fixed6 = NodeFixX != null && NodeFixX[ik] == 1
                            && NodeFixY != null && NodeFixY[ik] == 1
                            && NodeFixZ != null && NodeFixZ[ik] == 1;
                        if (!fixed6) continue;
                        double fx = R[0, ik] / TcProbeRatio;
                        baseFxSum += fx; baseN++;
                        string tag = "base";
                        if (Math.Abs(NodeY[ik] - 4.0) < 0.3) { wallY4 += fx; tag = "wallY4"; }
                        if (Math.Abs(NodeY[ik] - 8.0) < 0.05 && Math.Abs(NodeX[ik]) < 0.05) { colBaseV += fx; tag = "colBase"; }
                        DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "BaseFxProfile_v1 {0} i={1} xyz=({2:0.###},{3:0.###},{4:0.###}) Fx={5:G6} kN fixXYZ={6}{7}{8} RXRYRZ={9}{10}{11}",
                            tag, ik, NodeX[ik], NodeY[ik], NodeZ[ik], fx,
                            NodeFixX[ik], NodeFixY[ik], NodeFixZ[ik],
                            NodeFixRX != null ? NodeFixRX[ik] : -1, NodeFixRY != null ? NodeFixRY[ik] : -1, NodeFixRZ != null ? NodeFixRZ[ik] : -1));
                    }
                    // Writes one summary line with the count and the three scaled FX sums.
                    DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "BaseFxProfile_v1 SUM n={0} allFx={1:G6} wallY4Fx={2:G6} colBaseFx={3:G6} kN",
                        baseN, baseFxSum, wallY4, colBaseV));
                }
            }
            // Logs each frame element's end joints and coordinates, followed by its axes and
            // stiffness data.
            if (IsHeadlessAnalyze() && ElementInode != null && ElementJnode != null && NodeX != null)
            {
                for (int ik = 0; ik < ElementNumberALL; ik++)
                {
                    int I = ElementInode[ik] - 1, J = ElementJnode[ik] - 1;
                    // Skips any element whose 0-based end index falls outside NodeX, so the
                    // coordinate reads below stay in range.
                    if (I < 0 || J < 0 || I >= NodeX.Length || J >= NodeX.Length) continue;
                    DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "ColEnds_v1 k={0} type={1} I={2}({3:0.###},{4:0.###},{5:0.###}) J={6}({7:0.###},{8:0.###},{9:0.###}) First={10} Second={11}",
                        ik, FrameElement != null && FrameElement[ik + 1] != null ? FrameElement[ik + 1].LegacyType : -1,
                        ElementInode[ik], NodeX[I], NodeY[I], NodeZ[I],
                        ElementJnode[ik], NodeX[J], NodeY[J], NodeZ[J],
                        FrameElement != null && FrameElement[ik + 1] != null ? FrameElement[ik + 1].FirstJoint : -1,
                        FrameElement != null && FrameElement[ik + 1] != null ? FrameElement[ik + 1].SecondJoint : -1));
                    // Local axes of the element (T rows 0-2), I22/I33, tip stiffness diagonal
                    // and reference stiffnesses 12EI22/L³ and 12EI33/L³.
                    if (TLineElement != null && ElementI22 != null && ElementI33 != null && KLineElement_G_F != null)
                    {
                        // The first three rows of the element's transformation block are logged as
                        // its local x, y and z axis vectors.
                        double tXx = TLineElement[ik, 0, 0], tXy = TLineElement[ik, 0, 1], tXz = TLineElement[ik, 0, 2];
                        double tYx = TLineElement[ik, 1, 0], tYy = TLineElement[ik, 1, 1], tYz = TLineElement[ik, 1, 2];
                        double tZx = TLineElement[ik, 2, 0], tZy = TLineElement[ik, 2, 1], tZz = TLineElement[ik, 2, 2];
                        // The tip is the end with the higher Z, and the J end when both are level.
                        // tip is the offset (7 for J, 0 for I) of three consecutive diagonal terms
                        // of KLineElement_G_F that are logged.
                        bool tipIsJ = NodeZ[J] >= NodeZ[I];
                        int tip = tipIsJ ? 7 : 0;
                        double kAx = KLineElement_G_F[ik, tip, tip];
                        double kAy = KLineElement_G_F[ik, tip + 1, tip + 1];
                        double kAz = KLineElement_G_F[ik, tip + 2, tip + 2];
                        // Computes the element length from the end coordinates for the reference
                        // stiffnesses.
                        double colL = Math.Sqrt((NodeX[J]-NodeX[I])*(NodeX[J]-NodeX[I])+(NodeY[J]-NodeY[I])*(NodeY[J]-NodeY[I])+(NodeZ[J]-NodeZ[I])*(NodeZ[J]-NodeZ[I]));
                        double Ecol = (ElementE != null && ik < ElementE.Length) ? ElementE[ik] : 0;
                        // Each reference is 12·E·I/L³, computed only when L > 1e-9 and E > 0,
                        // otherwise 0. For example, E = 30e6, I = 0.001 and L = 3 give 360000/27 ≈
                        // 13333.3.
                        double kyRef = (colL > 1e-9 && Ecol > 0) ? 12.0 * Ecol * ElementI22[ik] / (colL * colL * colL) : 0;
                        double kzRef = (colL > 1e-9 && Ecol > 0) ? 12.0 * Ecol * ElementI33[ik] / (colL * colL * colL) : 0;
                        // Format argument 18 is the element's RotateAngel, or 0 when no
                        // FrameElement exists.
                        DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "ColAxes_v1 k={0} ex=({1:G4},{2:G4},{3:G4}) ey=({4:G4},{5:G4},{6:G4}) ez=({7:G4},{8:G4},{9:G4}) I22={10:G6} I33={11:G6} tipIsJ={12} ang={18:G4} Ktip=({13:G6},{14:G6},{15:G6}) 12EI22/L3={16:G6} 12EI33/L3={17:G6}",
                            ik, tXx, tXy, tXz, tYx, tYy, tYz, tZx, tZy, tZz,
                            ElementI22[ik], ElementI33[ik], tipIsJ ? 1 : 0, kAx, kAy, kAz, kyRef, kzRef,
                            FrameElement != null && FrameElement[ik + 1] != null ? FrameElement[ik + 1].RotateAngel : 0));
                    }
                }
            }

            // Store results
            if (itIsBeamAnalysis == 1)
            {
                // Beam analysis writes only restrained components, indexed directly by internal
                // joint i without JointOrder. Unrestrained entries of PNodeReactionsB keep their
                // previous values.
                for (int i = 0; i < JointNumber; i++)
                {
                    if (NodeFixX[i] == 1) Globals.PNodeReactionsB[0, selectedLoadDPattern, i] = R[0, i];
                    if (NodeFixY[i] == 1) Globals.PNodeReactionsB[1, selectedLoadDPattern, i] = R[1, i];
                    if (NodeFixZ[i] == 1) Globals.PNodeReactionsB[2, selectedLoadDPattern, i] = R[2, i];
                    if (NodeFixRX[i] == 1) Globals.PNodeReactionsB[3, selectedLoadDPattern, i] = R[3, i];
                    if (NodeFixRY[i] == 1) Globals.PNodeReactionsB[4, selectedLoadDPattern, i] = R[4, i];
                    if (NodeFixRZ[i] == 1) Globals.PNodeReactionsB[5, selectedLoadDPattern, i] = R[5, i];
                }
            }
            else
            {
                // A negative pattern index has no result slot, so the method logs and returns
                // without storing anything.
                if (selectedLoadDPattern < 0)
                {
                    DiagLog("calculateJointsReactions: skip — selectedLoadDPattern=" + selectedLoadDPattern
                        + " Cases=" + Globals.CasesNumberAll + " Modes=" + Modals.ModesNumberAll);
                    return;
                }
                // Make sure the global result slot exists for this load case.
                EnsureGlobalsResultSlot(selectedLoadDPattern);
                // Even after EnsureGlobalsResultSlot, the pattern dimension is checked again. If
                // it is still too small, the method logs the sizes and returns.
                if (Globals.UDispAllPattern == null
                    || selectedLoadDPattern >= Globals.UDispAllPattern.GetLength(1))
                {
                    DiagLog("calculateJointsReactions: still OOB after Ensure — selectedLoadDPattern="
                        + selectedLoadDPattern + " dim1="
                        + (Globals.UDispAllPattern == null ? -1 : Globals.UDispAllPattern.GetLength(1))
                        + " Cases=" + Globals.CasesNumberAll + " Modes=" + Modals.ModesNumberAll);
                    return;
                }
                // Store joints displacements
                int uRows = UDispAll != null ? UDispAll.GetLength(1) : 0;
                // The third dimension of UDispAllPattern limits how many joints can be stored.
                int patN = Globals.UDispAllPattern.GetLength(2);
                // Displacements are stored in 1-based external joint order (slot i-1) and read
                // from the internal UDispAll column given by JointOrder. Joints whose column falls
                // outside UDispAll are left untouched.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); i++)
                {
                    if (i - 1 >= patN) break;
                    int jc = JointOrder[i] - 1;
                    if (jc < 0 || jc >= uRows) continue;
                    for (int j = 0; j <= 5; j++)
                        Globals.UDispAllPattern[j, selectedLoadDPattern, i - 1] = UDispAll[j, jc];
                }
                // Shell-mesh displacements follow the same pattern: JointMesh_G gives each mesh
                // joint's joint number, and JointOrder gives its internal column.
                int meshUDim1 = Globals.UDispAllPattern_Shell != null ? Globals.UDispAllPattern_Shell.GetLength(1) : 0;
                int meshUDim2 = Globals.UDispAllPattern_Shell != null ? Globals.UDispAllPattern_Shell.GetLength(2) : 0;
                // Stored only when the shell result array exists and has a slot for this pattern.
                // Mesh joints beyond its third dimension stop the loop.
                if (Globals.UDispAllPattern_Shell != null
                    && selectedLoadDPattern >= 0 && selectedLoadDPattern < meshUDim1)
                {
                    for (int im = 1; im <= JointMesh.Number; im++)
                    {
                        if (im - 1 >= meshUDim2) break;
                        if (JointMesh_G == null || im >= JointMesh_G.Length) continue;
                        int jc = JointOrder[JointMesh_G[im]] - 1;
                        if (jc < 0 || jc >= uRows) continue;
                        for (int j = 0; j <= 5; j++)
                            Globals.UDispAllPattern_Shell[j, selectedLoadDPattern, im - 1] = UDispAll[j, jc];
                    }
                }

                // Store joints reactions
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); i++)
                {
                    // Reactions are written per component only where JointReportsReaction allows.
                    // Other components of PNodeReactions keep their earlier values.
                    int ic = JointOrder[i] - 1;
                    // Reactions are reported partially if the User defines as "Ignore" at some DOF
                    if (JointReportsReaction(ic, 0)) Globals.PNodeReactions[0, selectedLoadDPattern, i - 1] = R[0, ic];
                    if (JointReportsReaction(ic, 1)) Globals.PNodeReactions[1, selectedLoadDPattern, i - 1] = R[1, ic];
                    if (JointReportsReaction(ic, 2)) Globals.PNodeReactions[2, selectedLoadDPattern, i - 1] = R[2, ic];
                    if (JointReportsReaction(ic, 3)) Globals.PNodeReactions[3, selectedLoadDPattern, i - 1] = R[3, ic];
                    if (JointReportsReaction(ic, 4)) Globals.PNodeReactions[4, selectedLoadDPattern, i - 1] = R[4, ic];
                    if (JointReportsReaction(ic, 5)) Globals.PNodeReactions[5, selectedLoadDPattern, i - 1] = R[5, ic];
                    // Soft drilling spring reaction
                    if (ShellDrillSoftAxis != null && i < ShellDrillSoftAxis.Length && ShellDrillSoftAxis[i] != 0)
                    {
                        // For a joint with a soft drilling axis, that component's stored reaction
                        // is replaced by -k·u. For example, k = 1000 and u = 0.002 give -2. This
                        // replacement is made whether or not JointReportsReaction allows that
                        // axis.
                        int ax = ShellDrillSoftAxis[i];
                        double hk = (ShellDrillSoftK != null && i < ShellDrillSoftK.Length) ? ShellDrillSoftK[i] : 0.0;
                        Globals.PNodeReactions[ax, selectedLoadDPattern, i - 1] = -hk * UDispAll[ax, ic];
                    }
                }

                // Internal forces at meshed joints
                if (Myglobals.ItIsModalResaults == 0 && ItIsPushOver == 0)
                {
                    // Mesh joint reactions are stored with R. Any exception is logged, and the
                    // remaining story results are still computed.
                    try { StoreMeshJointReactions(R); } catch (Exception me) { DiagLog("MESHREACT fail " + me.Message); }
                }

                // =============================================
                // NOTE: CONTROL OF STORY EQUILIBRIUM
                // =============================================

                // Assess pattern equilibrium:
                double ZUpperLevel = 0;
                // These locals are reused across iterations, so J and the Jnode coordinates carry
                // over from the previous connected frame when neither end matches j.
                double ZLowerLevel = 0;
                int k = 0;
                int I1 = 0;
                int J = 0;
                double InodeX = 0;
                double InodeY = 0;
                double InodeZ = 0;
                double JnodeX = 0;
                double JnodeY = 0;
                double JnodeZ = 0;

                // Walks stories from the top down. For each joint on story i's level, it looks for
                // a connected frame whose other end lies directly below (same X and Y within
                // TcAbsFloorN) on the level below. X and Y drift ratios are (u_top - u_bottom) /
                // story height; for example, 0.012 - 0.004 over 4 gives 0.002.
                for (int i = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i >= 1; i--)
                {
                    ZUpperLevel = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i);
                    ZLowerLevel = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i - 1);
                    double z1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryHeight(i);
                    for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); j++)
                    {
                        if (System.Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j) - ZUpperLevel) <= TcAbsFloorN)
                        {
                            InodeX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j);
                            InodeY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j);
                            InodeZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j);
                            for (k = 1; k <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(j); k++)
                            {
                                I1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetConnectedFrameIndex(j, k);
                                int fi1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(I1);
                                int fi2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(I1);
                                // Whichever end of the frame is not j becomes the candidate lower
                                // joint J, a 1-based joint number.
                                if (fi1 == j)
                                {
                                    J = fi2;
                                    JnodeX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(fi2);
                                    JnodeY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(fi2);
                                    JnodeZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(fi2);
                                }
                                if (fi2 == j)
                                {
                                    J = fi1;
                                    JnodeX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(fi1);
                                    JnodeY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(fi1);
                                    JnodeZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(fi1);
                                }
                                // The first frame that meets all three tolerance tests sets the
                                // drift and ends the search for that joint.
                                if (System.Math.Abs(JnodeZ - ZLowerLevel) <= TcAbsFloorN & System.Math.Abs(JnodeX - InodeX) <= TcAbsFloorN & System.Math.Abs(JnodeY - InodeY) <= TcAbsFloorN)
                                {
                                    Globals.UDriftAllPattern[0, selectedLoadDPattern, j - 1] = (Globals.UDispAllPattern[0, selectedLoadDPattern, j - 1] - Globals.UDispAllPattern[0, selectedLoadDPattern, J - 1]) / z1;
                                    Globals.UDriftAllPattern[1, selectedLoadDPattern, j - 1] = (Globals.UDispAllPattern[1, selectedLoadDPattern, j - 1] - Globals.UDispAllPattern[1, selectedLoadDPattern, J - 1]) / z1;
                                    break;
                                }
                            }
                        }
                    }
                }

                // For frames whose LegacyType is not 1 and that span exactly from story i down to
                // i-1, forces 0-2 at the upper end go to Qeffect and forces 6-8 at the lower end
                // go to Qreaction. Both element orientations are handled.
                double[,] Qeffect = new double[3, JointNumber];
                double[,] Qreaction = new double[3, JointNumber];
                for (int i = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i >= 1; i--)
                {
                    for (int j = 0; j <= ElementNumberALL - 1; j++)
                    {
                        if (FrameElement != null && FrameElement[j + 1] != null && FrameElement[j + 1].LegacyType != 1)
                        {
                            int n1 = ElementInode[j] - 1;
                            int n2 = ElementJnode[j] - 1;
                            double z11 = NodeZ[n1];
                            double z12 = NodeZ[n2];
                            // Levels are compared after rounding to 3 decimals, so small
                            // coordinate noise does not break the match.
                            if (System.Math.Round(z11, 3) == System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & System.Math.Round(z12, 3) == System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3))
                            {
                                for (int ii = 0; ii <= 2; ii++)
                                {
                                    Qeffect[ii, n1] += EGforceEX[j, ii];
                                }
                                for (int ii = 6; ii <= 8; ii++)
                                {
                                    Qreaction[ii - 6, n2] += EGforceEX[j, ii];
                                }
                            }
                            if (System.Math.Round(z12, 3) == System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i), 3) & System.Math.Round(z11, 3) == System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3))
                            {
                                for (int ii = 0; ii <= 2; ii++)
                                {
                                    Qeffect[ii, n2] += EGforceEX[j, ii + 6];
                                }
                                for (int ii = 6; ii <= 8; ii++)
                                {
                                    Qreaction[ii - 6, n1] += EGforceEX[j, ii - 6];
                                }
                            }
                        }
                    }
                }

                // Story resultants are indexed 1..StoryNumbers, leaving column 0 unused. StForce
                // is built at each story's top level, and StForceBot at the level below it.
                double[,] StForce = new double[6, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
                double[,] StForceBot = new double[6, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];

                double PForceX = 0;
                double PForceY = 0;
                double PForceZ = 0;
                double XLocationStoryBelow = 0;
                double YLocationStoryBelow = 0;
                double ZLocationStoryBelow = 0;
                double ZLocationUpperStory = 0;
                double ZLocStoryDummy = 0;
                double ZLocStoryBelowDummy = 0;

                // For each story, every joint is tested against that story's upper and lower
                // levels.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i++)
                {
                    ZLocationStoryBelow = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i - 1);
                    ZLocationUpperStory = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i);

                    for (int j = 0; j <= JointNumber - 1; j++)
                    {
                        XLocationStoryBelow = NodeX[j];
                        YLocationStoryBelow = NodeY[j];
                        ZLocStoryDummy = NodeZ[j];
                        ZLocStoryBelowDummy = NodeZ[j];
                        // Joints at or above the upper level add applied load minus Qeffect plus
                        // Qreaction. Moment rows 3-4 combine the Z force with the joint's plan
                        // coordinate and the lateral applied load with the height above the level.
                        // Row 5 takes -Fx·y + Fy·x plus the applied MZ.
                        if (System.Math.Round(ZLocStoryDummy, 3) >= System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i), 3))
                        {
                            PForceX = PNode[0, j] - Qeffect[0, j] + Qreaction[0, j];
                            PForceY = PNode[1, j] - Qeffect[1, j] + Qreaction[1, j];
                            PForceZ = PNode[2, j] - Qeffect[2, j] + Qreaction[2, j];
                            StForce[0, i] += PForceX;
                            StForce[1, i] += PForceY;
                            StForce[2, i] += PForceZ;
                            StForce[3, i] += PForceZ * YLocationStoryBelow - PNode[1, j] * (ZLocStoryDummy - ZLocationUpperStory);
                            StForce[4, i] += PForceZ * XLocationStoryBelow - PNode[0, j] * (ZLocStoryDummy - ZLocationUpperStory);
                            StForce[5, i] += -PForceX * YLocationStoryBelow;
                            StForce[5, i] += PForceY * XLocationStoryBelow;
                            StForce[5, i] += PNode[5, j];
                        }
                        // Joints strictly above the lower level contribute only their applied
                        // loads to the bottom resultant, with lever arms measured from the lower
                        // level.
                        if (System.Math.Round(ZLocStoryBelowDummy, 3) > System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3))
                        {
                            StForceBot[0, i] += PNode[0, j];
                            StForceBot[1, i] += PNode[1, j];
                            StForceBot[2, i] += PNode[2, j];
                            StForceBot[3, i] += PNode[2, j] * YLocationStoryBelow - PNode[1, j] * (ZLocStoryBelowDummy - ZLocationStoryBelow);
                            StForceBot[4, i] += PNode[2, j] * XLocationStoryBelow - PNode[0, j] * (ZLocStoryBelowDummy - ZLocationStoryBelow);
                            StForceBot[5, i] += -PNode[0, j] * YLocationStoryBelow;
                            StForceBot[5, i] += PNode[1, j] * XLocationStoryBelow;
                            StForceBot[5, i] += PNode[5, j];
                        }
                        // Joints exactly on the lower level add the frame lower-end forces, with
                        // moments from their plan position only.
                        if (System.Math.Round(ZLocStoryBelowDummy, 3) == System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i - 1), 3))
                        {
                            StForceBot[0, i] += Qreaction[0, j];
                            StForceBot[1, i] += Qreaction[1, j];
                            StForceBot[2, i] += Qreaction[2, j];
                            StForceBot[3, i] += Qreaction[2, j] * YLocationStoryBelow;
                            StForceBot[4, i] += Qreaction[2, j] * XLocationStoryBelow;
                            StForceBot[5, i] += -Qreaction[0, j] * YLocationStoryBelow;
                            StForceBot[5, i] += Qreaction[1, j] * XLocationStoryBelow;
                        }
                    }
                }

                // Calculation of story max/min drift and displacement
                double[,] MaxDrif = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                // These arrays are indexed by story 0..StoryNumbers, so the base level is
                // included.
                int[,] MaxDriftNumber = new int[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                double[,] StoryDrift = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 2];
                int[,] StoryDriftNumber = new int[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 2];
                double[,] AvgDisp = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 6];
                double[,] AvgDrift = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1, 2];
                int NumberJointsPerStory = 0;
                double TempDrift = 0;

                // For each level, this keeps the signed value of largest magnitude and its joint
                // number, plus running sums for averages. Because the comparison is strict, ties
                // keep the first joint; for example, drifts 0.001, -0.003 and 0.002 give -0.003.
                for (int i = 0; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i++)
                {
                    NumberJointsPerStory = 0;
                    for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); j++)
                    {
                        ZUpperLevel = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j);
                        if (System.Math.Abs(ZUpperLevel - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i)) <= TcAbsFloorN)
                        {
                            NumberJointsPerStory += 1;
                            TempDrift = Globals.UDriftAllPattern[0, selectedLoadDPattern, j - 1];
                            AvgDrift[i, 0] += TempDrift;
                            if (System.Math.Abs(TempDrift) > System.Math.Abs(StoryDrift[i, 0]))
                            {
                                StoryDrift[i, 0] = TempDrift;
                                StoryDriftNumber[i, 0] = j;
                            }
                            TempDrift = Globals.UDriftAllPattern[1, selectedLoadDPattern, j - 1];
                            AvgDrift[i, 1] += TempDrift;
                            if (System.Math.Abs(TempDrift) > System.Math.Abs(StoryDrift[i, 1]))
                            {
                                StoryDrift[i, 1] = TempDrift;
                                StoryDriftNumber[i, 1] = j;
                            }
                            for (int JJ = 0; JJ <= 5; JJ++)
                            {
                                TempDrift = Globals.UDispAllPattern[JJ, selectedLoadDPattern, j - 1];
                                AvgDisp[i, JJ] = AvgDisp[i, JJ] + TempDrift;
                                if (System.Math.Abs(TempDrift) > System.Math.Abs(MaxDrif[i, JJ]))
                                {
                                    MaxDrif[i, JJ] = TempDrift;
                                    MaxDriftNumber[i, JJ] = j;
                                }
                            }
                        }
                    }

                    // Averages divide the per-level sums by the number of joints found at that
                    // level.
                    for (int JJ = 0; JJ <= 5; JJ++)
                        AvgDisp[i, JJ] = AvgDisp[i, JJ] / NumberJointsPerStory;

                    AvgDrift[i, 0] = AvgDrift[i, 0] / NumberJointsPerStory;
                    AvgDrift[i, 1] = AvgDrift[i, 1] / NumberJointsPerStory;
                }

                // Axial, shear, torsion and Mx resultants are stored with reversed sign, while My
                // keeps its sign.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i++)
                {
                    Globals.PStoryForcesT[selectedLoadDPattern, i] = -StForce[2, i];
                    Globals.PStoryForcesB[selectedLoadDPattern, i] = -StForceBot[2, i];
                    Globals.VxStoryForcesT[selectedLoadDPattern, i] = -StForce[0, i];
                    Globals.VxStoryForcesB[selectedLoadDPattern, i] = -StForceBot[0, i];
                    Globals.VyStoryForcesT[selectedLoadDPattern, i] = -StForce[1, i];
                    Globals.VyStoryForcesB[selectedLoadDPattern, i] = -StForceBot[1, i];
                    Globals.TStoryForcesT[selectedLoadDPattern, i] = -StForce[5, i];
                    Globals.TStoryForcesB[selectedLoadDPattern, i] = -StForceBot[5, i];
                    Globals.MxStoryForcesT[selectedLoadDPattern, i] = -StForce[3, i];
                    Globals.MxStoryForcesB[selectedLoadDPattern, i] = -StForceBot[3, i];
                    Globals.MyStoryForcesT[selectedLoadDPattern, i] = +StForce[4, i];
                    Globals.MyStoryForcesB[selectedLoadDPattern, i] = +StForceBot[4, i];
                }
                // Extreme and average drifts and displacements are stored for every level,
                // including level 0.
                for (int i = 0; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i++)
                {
                    Globals.StoryDriftN[selectedLoadDPattern, i, 0] = StoryDriftNumber[i, 0];
                    Globals.StoryDrift[selectedLoadDPattern, i, 0] = StoryDrift[i, 0];
                    Globals.StoryDriftN[selectedLoadDPattern, i, 1] = StoryDriftNumber[i, 1];
                    Globals.StoryDrift[selectedLoadDPattern, i, 1] = StoryDrift[i, 1];
                    Globals.StoryAvgDrift[selectedLoadDPattern, i, 0] = AvgDrift[i, 0];
                    Globals.StoryAvgDrift[selectedLoadDPattern, i, 1] = AvgDrift[i, 1];
                    for (int j = 0; j <= 5; j++)
                    {
                        Globals.StoryMaxDisN[selectedLoadDPattern, i, j] = MaxDriftNumber[i, j];
                        Globals.StoryMaxDis[selectedLoadDPattern, i, j] = MaxDrif[i, j];
                        Globals.StoryAvgDis[selectedLoadDPattern, i, j] = AvgDisp[i, j];
                    }
                }

                double[] xVal = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];
                double[] yVal = new double[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers() + 1];

                double XLocMin = 0;
                double XLocMax = 0;
                double YLocMin = 0;
                double YLocMax = 0;
                double uTop = 0;
                double UBot = 0;
                double nodeX = 0;
                double nodeY = 0;
                double nodeZ = 0;

                // For each story, tracks the minimum and maximum of nodeX and nodeY over joints at
                // that level. They start at ±10000, so the first matching joint replaces them.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i++)
                {
                    XLocMin = 10000.0;
                    XLocMax = -10000.0;
                    YLocMin = 10000.0;
                    YLocMax = -10000.0;

                    for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); j++)
                    {
                        nodeZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j);
                        if (System.Math.Abs(nodeZ - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i)) <= TcAbsFloorN)
                        {
                            nodeX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j);
                            nodeY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j);

                            if (nodeX < XLocMin)
                            {
                                XLocMin = nodeX;
                            }
                            if (nodeX > XLocMax)
                            {
                                XLocMax = nodeX;
                            }
                            if (nodeY < YLocMin)
                            {
                                YLocMin = nodeY;
                            }
                            if (nodeY > YLocMax)
                            {
                                YLocMax = nodeY;
                            }
                        }
                    }

                    // xVal[i] is the mean of uTop and UBot, both read from UDispAllPattern for the
                    // current pattern.
                    uTop = Globals.UDispAllPattern[0, selectedLoadDPattern, 0];
                    UBot = Globals.UDispAllPattern[0, selectedLoadDPattern, 0];
                    xVal[i] = (uTop + UBot) / 2.0;
                }
            }
        }
    }
}
