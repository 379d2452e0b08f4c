/*
 * Builds the per-element frame stiffness matrices for the solver and supports the push-over loop
 * that runs on their results. StiffnessMatrixE condenses each element's end releases on a copy of
 * its base local stiffness, optionally adds rigid arms, turns it global with Tᵀ·K·T, and then maps
 * it into a 14-DOF form that ties diaphragm joints' in-plane translations to a diaphragm rotation.
 * StiffnessMatrixP sends element end forces back through the connectivity stored by
 * StiffnessMatrixE, so it must run after it. The push-over helpers keep per-element hinge capacity
 * and rotation caches indexed 1..ElementNumberALL, refresh them from section fiber results,
 * rescale PushOverAmplifyFactor until the monitor joint reaches a target displacement, and record
 * capacity-curve points with per-step hinge-level snapshots. All of these read analysis results
 * for selectedLoadDPattern.
 */
using System;
using System.Windows.Forms;
using CsvHelper;
using MIBEZO.Properties;
using MIBEZO.Classes;
using System.Globalization;
using System.Linq;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Fills KLineElement_L (condensed local), KLineElement_G (global 12×12), KLineElement_G_F
        /// (diaphragm-mapped 14×14) and ConectivityMatrix for every element, rebuilding all four
        /// arrays on each call. The shared field MultiplyMatrix carries every matrix product
        /// between steps, so the order of the steps inside the loop matters.
        /// </summary>
        private void StiffnessMatrixE()
        {
            int row = 0;
            int col = 0;
            int elem = 0;
            KLineElement_L = new double[ElementNumberALL, 12, 12];
            KLineElement_G = new double[ElementNumberALL, 12, 12];
            KLineElement_G_F = new double[ElementNumberALL, 14, 14];
            ConectivityMatrix = new double[ElementNumberALL, 12, 12];
            double[,] transT = new double[12, 12];
            double[,] kLocal = new double[12, 12];
            double[,] trans = new double[12, 12];
            double[] releases = new double[12];
            double[,] connectivity = new double[12, 12];
            double[,] kElem = new double[12, 12];
            double[,] diaphMap = new double[12, 14];
            double[,] diaphMapT = new double[14, 12];
            int nodeI = 0;
            int nodeJ = 0;
            double dxI = 0.0;
            double dxJ = 0.0;
            double dyI = 0.0;
            double dyJ = 0.0;
            double masterXI = 0.0;
            double masterYI = 0.0;
            double masterXJ = 0.0;
            double masterYJ = 0.0;
            int masterNode = 0;
            double offJx = 0.0;
            double offJy = 0.0;
            double offJz = 0.0;
            double offIx = 0.0;
            double offIy = 0.0;
            double offIz = 0.0;
            double rigidI = 0.0;
            double rigidJ = 0.0;
            double axisX = 0.0;
            double axisY = 0.0;
            double axisZ = 0.0;
            // Reset before the loop, so the failure count and element list describe only this
            // assembly and feed the single report after the loop.
            LastReleaseCondensationFailures = 0;
            LastReleaseCondensationElements.Clear();
            for (elem = 0; elem < ElementNumberALL; elem++)
            {
                // Element node numbers are 1-based while the node arrays below are 0-based, hence
                // the -1.
                nodeI = ElementInode[elem] - 1;
                nodeJ = ElementJnode[elem] - 1;
                // The eccentricity blocks are written only in this analysis mode. The rigid length
                // at each end is the end offset times the rigid-zone factor, laid along local axis
                // 1 (row 0 of the transformation). End J's offset points back toward I, so it is
                // negated.
                if (itIsBeamAnalysis == 1000)
                {
                    rigidI = ElementEndOffsetI[elem] * ElementRigidzonefactor[elem];
                    rigidJ = ElementEndOffsetJ[elem] * ElementRigidzonefactor[elem];
                    axisX = TLineElement[elem, 0, 0];
                    axisY = TLineElement[elem, 0, 1];
                    axisZ = TLineElement[elem, 0, 2];
                    offJx = (0.0 - rigidJ) * axisX;
                    offJy = (0.0 - rigidJ) * axisY;
                    offJz = (0.0 - rigidJ) * axisZ;
                    offIx = rigidI * axisX;
                    offIy = rigidI * axisY;
                    offIz = rigidI * axisZ;
                    // Each 3×3 block is the cross-product (skew) matrix of the offset vector,
                    // linking end rotations to translations. Example: rigidI = 0.3 along axis
                    // (1,0,0) gives offIx = 0.3, so entry [1,5] = -0.3 and entry [2,4] = 0.3,
                    // while every other entry of the block is 0.
                    EccentricallyMatrix[elem, 0, 3] = 0.0;
                    EccentricallyMatrix[elem, 0, 4] = 0.0 - offIz;
                    EccentricallyMatrix[elem, 0, 5] = offIy;
                    EccentricallyMatrix[elem, 1, 3] = offIz;
                    EccentricallyMatrix[elem, 1, 4] = 0.0;
                    EccentricallyMatrix[elem, 1, 5] = 0.0 - offIx;
                    EccentricallyMatrix[elem, 2, 3] = 0.0 - offIy;
                    EccentricallyMatrix[elem, 2, 4] = offIx;
                    EccentricallyMatrix[elem, 2, 5] = 0.0;
                    EccentricallyMatrix[elem, 6, 9] = 0.0;
                    EccentricallyMatrix[elem, 6, 10] = 0.0 - offJz;
                    EccentricallyMatrix[elem, 6, 11] = offJy;
                    EccentricallyMatrix[elem, 7, 9] = offJz;
                    EccentricallyMatrix[elem, 7, 10] = 0.0;
                    EccentricallyMatrix[elem, 7, 11] = 0.0 - offJx;
                    EccentricallyMatrix[elem, 8, 9] = 0.0 - offJy;
                    EccentricallyMatrix[elem, 8, 10] = offJx;
                    EccentricallyMatrix[elem, 8, 11] = 0.0;
                }
                releases[0] = ReleaseAxialI[elem + 1];
                releases[1] = ReleaseShear2I[elem + 1];
                releases[2] = ReleaseShear3I[elem + 1];
                releases[3] = ReleaseTorsionI[elem + 1];
                releases[4] = ReleaseMoment22I[elem + 1];
                releases[5] = ReleaseMoment33I[elem + 1];
                releases[6] = ReleaseAxialJ[elem + 1];
                releases[7] = ReleaseShear2J[elem + 1];
                releases[8] = ReleaseShear3J[elem + 1];
                releases[9] = ReleaseTorsionJ[elem + 1];
                releases[10] = ReleaseMoment22J[elem + 1];
                releases[11] = ReleaseMoment33J[elem + 1];
                // Works on a copy, so the releases, scaling and arms below change kElem but never
                // KLineElement_L0, and the next assembly starts again from the base stiffness.
                for (row = 0; row < 12; row++)
                {
                    for (col = 0; col < 12; col++)
                    {
                        kElem[row, col] = KLineElement_L0[elem, row, col];
                    }
                }
                // End-release condensation. When the releases form a mechanism
                // the element is counted and listed in
                // LastReleaseCondensationFailures / LastReleaseCondensationElements.
                if (!Analysis.FrameLocalStiffness.ApplyEndReleases(
                        kElem, releases, connectivity))
                {
                    // Element numbers are stored 1-based to match the numbering used in the log
                    // and the message shown to the user.
                    LastReleaseCondensationFailures++;
                    LastReleaseCondensationElements.Add(elem + 1);
                    DiagLog("release condensation: element " + (elem + 1)
                        + " end releases form a mechanism; mechanism DOFs "
                        + "condensed with zero stiffness (overnight6)");
                }
                // The scaling runs only when a stiffness factor array exists; otherwise kElem
                // keeps its condensed values.
                if (TcStiffFactor != null)
                    TcScaleKL(elem, kElem);
                // Rigid-link mode: unless the gap-chain stiffness handles the
                // element, apply the rigid arms and add their P-Delta term.
                if (RigidLinkMode && RLArms(elem, out double RlaI,
                        out double RlaJ))
                {
                    // RlaI and RlaJ are valid only because RLArms returned true. When RLGapChainK
                    // reports that it has handled the element, the rigid arms and their P-Delta
                    // term are both skipped.
                    if (!RLGapChainK(elem, kElem, connectivity))
                    {
                    Analysis.FrameLocalStiffness.ApplyRigidArms(kElem,
                        RlaI, RlaJ);
                    PDeltaRLArmKg(elem, kElem, RlaI, RlaJ);
                    }
                }
                // Stores the final local stiffness and the connectivity produced by the release
                // step; StiffnessMatrixP reads ConectivityMatrix later to map end forces.
                for (row = 0; row < 12; row++)
                {
                    for (col = 0; col < 12; col++)
                    {
                        KLineElement_L[elem, row, col] = kElem[row, col];
                        ConectivityMatrix[elem, row, col] = connectivity[row, col];
                    }
                }
                // trans holds T and transT holds Tᵀ, both built in the same pass over
                // TLineElement.
                for (row = 0; row < 12; row++)
                {
                    for (col = 0; col < 12; col++)
                    {
                        trans[row, col] = TLineElement[elem, row, col];
                        transT[col, row] = TLineElement[elem, row, col];
                    }
                }
                // kLocal ends up equal to kElem. It is read back from the stored copy, which is
                // the matrix used for the global transformation.
                for (row = 0; row < 12; row++)
                {
                    for (col = 0; col < 12; col++)
                    {
                        kLocal[row, col] = KLineElement_L[elem, row, col];
                    }
                }
                // The first product Tᵀ·K lands in MultiplyMatrix, and the second call uses that
                // result as its left operand to give Tᵀ·K·T. Swapping the two calls or reusing
                // MultiplyMatrix between them would corrupt the global matrix.
                MatrixMultiplication(12, 12, 12, 12, transT, kLocal);
                MatrixMultiplication(12, 12, 12, 12, MultiplyMatrix, trans);
                // The global matrix is copied into its own array for CongruenceFrameKg12, which
                // takes the 1-based end node numbers. Its changes are copied back into
                // MultiplyMatrix so that they reach KLineElement_G and the diaphragm mapping.
                double[,] arang = new double[12, 12];
                for (int _feI = 0; _feI < 12; _feI++)
                    for (int _feJ = 0; _feJ < 12; _feJ++)
                        arang[_feI, _feJ] = MultiplyMatrix[_feI, _feJ];
                Analysis.ShellFrameRotationPack.CongruenceFrameKg12(
                    arang, ElementInode[elem], ElementJnode[elem]);
                for (int _feI = 0; _feI < 12; _feI++)
                    for (int _feJ = 0; _feJ < 12; _feJ++)
                        MultiplyMatrix[_feI, _feJ] = arang[_feI, _feJ];
                for (row = 0; row < 12; row++)
                {
                    for (col = 0; col < 12; col++)
                    {
                        KLineElement_G[elem, row, col] = MultiplyMatrix[row, col];
                    }
                }
                // The offsets are declared outside the loop, so they are cleared for each element;
                // otherwise an end that is not on a diaphragm would inherit the previous element's
                // lever arms.
                dxI = 0.0;
                dyI = 0.0;
                dxJ = 0.0;
                dyJ = 0.0;
                // Only the non-zero entries of the mapping are written below, so both matrices are
                // cleared first to drop the previous element's entries.
                Array.Clear(diaphMap, 0, diaphMap.Length);
                Array.Clear(diaphMapT, 0, diaphMapT.Length);
                diaphMap[5, 5] = 1.0;
                diaphMap[11, 12] = 1.0;
                // A node belongs to a diaphragm when its index is positive. Its master joint is
                // found through AnyJointDiaph and then JointOrder, which is 1-based, hence the -1.
                // A direction that is restrained at the node keeps a zero lever arm, so no
                // coupling is added along it.
                if (NodeDiaphindex[nodeI] > 0)
                {
                    diaphMap[5, 5] = 1.0;
                    masterNode = JointOrder[AnyJointDiaph[NodeDiaphindex[nodeI]]] - 1;
                    masterXI = NodeX[masterNode];
                    masterYI = NodeY[masterNode];
                    if (NodeFixX[nodeI] == 0)
                    {
                        dxI = NodeX[nodeI] - masterXI;
                    }
                    if (NodeFixY[nodeI] == 0)
                    {
                        dyI = NodeY[nodeI] - masterYI;
                    }
                }
                if (NodeDiaphindex[nodeJ] > 0)
                {
                    diaphMap[11, 12] = 1.0;
                    masterNode = JointOrder[AnyJointDiaph[NodeDiaphindex[nodeJ]]] - 1;
                    masterXJ = NodeX[masterNode];
                    masterYJ = NodeY[masterNode];
                    if (NodeFixX[nodeJ] == 0)
                    {
                        dxJ = NodeX[nodeJ] - masterXJ;
                    }
                    if (NodeFixY[nodeJ] == 0)
                    {
                        dyJ = NodeY[nodeJ] - masterYJ;
                    }
                }
                // Layout of the 14 DOFs: 0-5 are end I, 6 is the diaphragm rotation for end I,
                // 7-12 are end J (its local rotation about Z goes to 12), and 13 is the diaphragm
                // rotation for end J. Example: a node at (5,2) with master at (3,1) gives dxI = 2
                // and dyI = 1, so ux = ux' − 1·θ and uy = uy' + 2·θ.
                diaphMap[0, 0] = 1.0;
                diaphMap[1, 1] = 1.0;
                diaphMap[2, 2] = 1.0;
                diaphMap[3, 3] = 1.0;
                diaphMap[4, 4] = 1.0;
                diaphMap[0, 6] = 0.0 - dyI;
                diaphMap[1, 6] = dxI;
                diaphMap[6, 7] = 1.0;
                diaphMap[7, 8] = 1.0;
                diaphMap[8, 9] = 1.0;
                diaphMap[9, 10] = 1.0;
                diaphMap[10, 11] = 1.0;
                diaphMap[6, 13] = 0.0 - dyJ;
                diaphMap[7, 13] = dxJ;
                // The transpose is built by hand because MatrixMultiplication takes explicit
                // operands.
                for (row = 0; row < 12; row++)
                {
                    for (col = 0; col < 14; col++)
                    {
                        diaphMapT[col, row] = diaphMap[row, col];
                    }
                }
                // Aᵀ·K·A first gives 14×12 and then 14×14. The same MultiplyMatrix hand-off
                // applies, so the two calls must stay in this order.
                MatrixMultiplication(14, 12, 12, 12, diaphMapT, MultiplyMatrix);
                MatrixMultiplication(14, 12, 12, 14, MultiplyMatrix, diaphMap);
                for (row = 0; row < 14; row++)
                {
                    for (col = 0; col < 14; col++)
                    {
                        KLineElement_G_F[elem, row, col] = MultiplyMatrix[row, col];
                    }
                }
                // Column-diaphragm probe for the first three elements of legacy
                // type 2: logs the tip block diagonal and the Frobenius norms of
                // the tip block, the tip-base coupling block and the tip
                // rotational block of the diaphragm-mapped stiffness.
                if (elem < 3 && FrameElement != null
                    && FrameElement[elem + 1] != null
                    && FrameElement[elem + 1].LegacyType == 2)
                {
                    // The tip is the joint with the greater JointZReal. Comparing the FrameElement
                    // joints with the solver element's ends decides whether the tip is end I
                    // (offset 0) or end J (offset 7) in the 14-DOF layout. An index outside
                    // NodeDiaphindex is logged as -1.
                    int _cjI = FrameElement[elem + 1].FirstJoint;
                    int _cjJ = FrameElement[elem + 1].SecondJoint;
                    int _tipGlobal = JointZReal[_cjI] >= JointZReal[_cjJ]
                        ? _cjI : _cjJ;
                    bool _asI = (_tipGlobal == _cjI);
                    int _tipElem1 = _asI ? ElementInode[elem] : ElementJnode[elem];
                    int _baseElem1 = _asI ? ElementJnode[elem] : ElementInode[elem];
                    int _dTip = (_tipElem1 - 1 >= 0
                        && _tipElem1 - 1 < NodeDiaphindex.Length)
                        ? NodeDiaphindex[_tipElem1 - 1] : -1;
                    int _dBase = (_baseElem1 - 1 >= 0
                        && _baseElem1 - 1 < NodeDiaphindex.Length)
                        ? NodeDiaphindex[_baseElem1 - 1] : -1;
                    int _tipOff = _asI ? 0 : 7;
                    int _baseOff = _asI ? 7 : 0;
                    double _sumTipK = 0.0, _sumBaseK = 0.0;
                    double _sumTipR = 0.0;
                    // The sums run over the tip 6×6 block, the tip-to-base 6×6 block and the tip's
                    // lower-right 3×3 rotational sub-block. Their square roots are the logged
                    // Frobenius norms.
                    for (int _p = 0; _p < 6; _p++)
                    {
                        for (int _q = 0; _q < 6; _q++)
                        {
                            double _v = MultiplyMatrix[_tipOff + _p, _tipOff + _q];
                            _sumTipK += _v * _v;
                            double _w = MultiplyMatrix[_tipOff + _p, _baseOff + _q];
                            _sumBaseK += _w * _w;
                            if (_p >= 3 && _q >= 3)
                                _sumTipR += _v * _v;
                        }
                    }
                    DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "ColDiaph[{0}] tip={1} asI={2} dTip={3} dBase={4} " +
                        "GFtt=[{5:G6},{6:G6},{7:G6}] I={8} J={9}",
                        elem + 1, _tipGlobal, _asI ? 1 : 0, _dTip, _dBase,
                        MultiplyMatrix[_tipOff, _tipOff],
                        MultiplyMatrix[_tipOff + 1, _tipOff + 1],
                        MultiplyMatrix[_tipOff + 2, _tipOff + 2],
                        ElementInode[elem], ElementJnode[elem]));
                    DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "ColKgGF[{0}] tip={1} asI={2} tipFrob={3:G17} tbFrob={4:G17} " +
                        "tipRFrob={5:G17} dTip={6} dBase={7} I={8} J={9}",
                        elem + 1, _tipGlobal, _asI ? 1 : 0,
                        System.Math.Sqrt(_sumTipK), System.Math.Sqrt(_sumBaseK),
                        System.Math.Sqrt(_sumTipR), _dTip, _dBase,
                        ElementInode[elem], ElementJnode[elem]));
                }
            }
            // The report is made once after all elements: a log line when the UI is silent,
            // otherwise a single warning dialog listing every failed element.
            if (LastReleaseCondensationFailures > 0 && IsSilentUi())
            {
                DiagLog("WARNING frame end-release mechanism on " + LastReleaseCondensationFailures.ToString() + " element(s): " + string.Join(",", LastReleaseCondensationElements));
            }
            else if (LastReleaseCondensationFailures > 0)
            {
                MessageBox.Show("Frame end-release condensation failed on " + LastReleaseCondensationFailures.ToString() + " element(s) (mechanism): " + string.Join(",", LastReleaseCondensationElements) + ". Mechanism DOFs were given zero stiffness. Check releases.", "Analysis", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Maps each element's 12 end forces in ELforceEX through the transpose of the connectivity
        /// matrix stored by StiffnessMatrixE and overwrites them in place. RLFefToJointTotal then
        /// runs for that element using the mapped forces. StiffnessMatrixE must have run first, or
        /// ConectivityMatrix is missing or stale.
        /// </summary>
        private void StiffnessMatrixP()
        {
            int row = 0;
            int col = 0;
            int iElem;
            for (iElem = 0; iElem < ElementNumberALL; iElem++)
            {
                // Fresh buffers are made for each element. The force vector is a 12×1 column, so
                // the product in MultiplyMatrix is read from its column 0.
                double[,] connT = new double[12, 12];
                double[,] force = new double[12, 1];
                for (row = 0; row < 12; row++)
                {
                    for (col = 0; col < 12; col++)
                    {
                        connT[col, row] = ConectivityMatrix[iElem, row, col];
                    }
                    force[row, 0] = ELforceEX[iElem, row];
                }
                MatrixMultiplication(12, 12, 12, 1, connT, force);
                for (row = 0; row < 12; row++)
                {
                    ELforceEX[iElem, row] = MultiplyMatrix[row, 0];
                }
                RLFefToJointTotal(iElem);
            }
        }

        // Lazily allocates the per-element hinge capacity and plastic rotation
        // arrays (indexed 1..ElementNumberALL, 0 unused).
        private void EnsurePushOverMpCaches()
        {
            // Sized one past the element count so that 1-based element numbers index directly.
            int need = ElementNumberALL + 1;
            // Only two arrays are checked. When their sizes still match, the call returns without
            // clearing anything, so capacities and accumulated rotations persist across calls
            // until the element count changes.
            if (pushElemMp33Pos != null && pushElemMp33Pos.Length == need
                && pushThetaP33I != null && pushThetaP33I.Length == need)
                return;
            pushElemMp33Pos = new double[need];
            pushElemMp33Neg = new double[need];
            pushElemMp22Pos = new double[need];
            pushElemMp22Neg = new double[need];
            pushElemRMax33Pos = new double[need];
            pushElemRMax33Neg = new double[need];
            pushElemRMax22Pos = new double[need];
            pushElemRMax22Neg = new double[need];
            pushElemAxialRatio = new double[need];
            pushThetaY33I = new double[need];
            pushThetaY33J = new double[need];
            pushThetaY22I = new double[need];
            pushThetaY22J = new double[need];
            pushThetaP33I = new double[need];
            pushThetaP33J = new double[need];
            pushThetaP22I = new double[need];
            pushThetaP22J = new double[need];
            // -1 marks "no reference rotation yet". PushOverAccumTheta takes any negative value as
            // the cue to record the next rotation as the reference.
            for (int i = 0; i < need; i++)
            {
                pushThetaY33I[i] = pushThetaY33J[i]
                    = pushThetaY22I[i] = pushThetaY22J[i] = -1.0;
            }
            // The moment case arrays are sized separately and survive a cache rebuild when their
            // length already fits.
            if (Moment22ICase == null || Moment22ICase.Length != need)
            {
                Moment22ICase = new int[need];
                Moment22JCase = new int[need];
            }
        }

        // Per-element end rotations relative to the chord (joint rotation minus
        // chord rotation) in the active displacement pattern, projected on the
        // element's local axes 2 and 3. Returns false when the pattern, the
        // joints or the element length are not available.
        private bool PushOverTryChordRotations(int elem1, out double th33I,
            out double th33J, out double th22I, out double th22J)
        {
            th22J = th22I = th33J = th33I = 0.0;
            if (Globals.UDispAllPattern == null || TLineElement == null)
                return false;
            if (elem1 < 1 || elem1 > ElementNumberALL)
                return false;
            // FrameElement and its joint numbers are 1-based. The displacement pattern is indexed
            // [DOF 0-5, pattern, joint − 1], which the range checks below guard.
            int jI = FrameElement[elem1].FirstJoint;
            int jJ = FrameElement[elem1].SecondJoint;
            if (jI < 1 || jJ < 1) return false;
            int iElem = elem1 - 1;
            int pat = selectedLoadDPattern;
            if (pat < 0 || pat >= Globals.UDispAllPattern.GetLength(1))
                return false;
            int nI = jI - 1, nJ = jJ - 1;
            if (nI < 0 || nJ < 0 || nI >= Globals.UDispAllPattern.GetLength(2)
                || nJ >= Globals.UDispAllPattern.GetLength(2))
                return false;
            if (iElem < 0 || iElem >= TLineElement.GetLength(0))
                return false;
            // Global displacements and rotations at both joints.
            double uXI = Globals.UDispAllPattern[0, pat, nI];
            double uYI = Globals.UDispAllPattern[1, pat, nI];
            double uZI = Globals.UDispAllPattern[2, pat, nI];
            double rXI = Globals.UDispAllPattern[3, pat, nI];
            double rYI = Globals.UDispAllPattern[4, pat, nI];
            double rZI = Globals.UDispAllPattern[5, pat, nI];
            double uXJ = Globals.UDispAllPattern[0, pat, nJ];
            double uYJ = Globals.UDispAllPattern[1, pat, nJ];
            double uZJ = Globals.UDispAllPattern[2, pat, nJ];
            double rXJ = Globals.UDispAllPattern[3, pat, nJ];
            double rYJ = Globals.UDispAllPattern[4, pat, nJ];
            double rZJ = Globals.UDispAllPattern[5, pat, nJ];
            // Local axis 2 and local axis 3 direction cosines.
            double ax2X = TLineElement[iElem, 1, 0], ax2Y = TLineElement[iElem, 1, 1], ax2Z = TLineElement[iElem, 1, 2];
            double ax3X = TLineElement[iElem, 2, 0], ax3Y = TLineElement[iElem, 2, 1], ax3Z = TLineElement[iElem, 2, 2];
            // Only rows 1 and 2 of the transformation (local axes 2 and 3) are used, so axial and
            // torsional motion plays no part in the result.
            double u2I = uXI * ax2X + uYI * ax2Y + uZI * ax2Z;
            double u3I = uXI * ax3X + uYI * ax3Y + uZI * ax3Z;
            double u2J = uXJ * ax2X + uYJ * ax2Y + uZJ * ax2Z;
            double u3J = uXJ * ax3X + uYJ * ax3Y + uZJ * ax3Z;
            double r2I = rXI * ax2X + rYI * ax2Y + rZI * ax2Z;
            double r3I = rXI * ax3X + rYI * ax3Y + rZI * ax3Z;
            double r2J = rXJ * ax2X + rYJ * ax2Y + rZJ * ax2Z;
            double r3J = rXJ * ax3X + rYJ * ax3Y + rZJ * ax3Z;
            double sep = 0.0;
            // Any exception from the length lookup is treated as zero length, which makes the
            // method return false.
            try { sep = Core.Model.StructuralModelAnalysisBridge.GetFrameLength(elem1); } catch { sep = 0.0; }
            if (sep < 1e-9) return false;
            // Example: sep = 3 and u3J − u3I = 0.006 give chord2 = 0.002. With r2I = 0.005, th22I
            // = 0.003.
            double chord2 = (u3J - u3I) / sep;      // chord rotation about local axis 2
            double chord3 = -(u2J - u2I) / sep;     // chord rotation about local axis 3
            th22I = r2I - chord2;
            th22J = r2J - chord2;
            th33I = r3I - chord3;
            th33J = r3J - chord3;
            return true;
        }

        // Updates the plastic rotation of one element end and axis from the
        // current chord rotation.
        private void PushOverUpdatePlasticRotation(int elem1, bool isI,
            bool isM33, double thetaNow)
        {
            // The caches are ensured first, so the update works even before any capacity has been
            // read. The range check on one array is enough because Ensure gives every array the
            // same length.
            EnsurePushOverMpCaches();
            if (elem1 < 0 || elem1 >= pushThetaP33I.Length) return;
            if (isM33)
            {
                if (isI) PushOverAccumTheta(ref pushThetaY33I[elem1],
                    ref pushThetaP33I[elem1], thetaNow);
                else PushOverAccumTheta(ref pushThetaY33J[elem1],
                    ref pushThetaP33J[elem1], thetaNow);
            }
            else
            {
                if (isI) PushOverAccumTheta(ref pushThetaY22I[elem1],
                    ref pushThetaP22I[elem1], thetaNow);
                else PushOverAccumTheta(ref pushThetaY22J[elem1],
                    ref pushThetaP22J[elem1], thetaNow);
            }
        }

        // The first rotation seen sets the reference rotation; afterwards the
        // plastic rotation is the largest excess of |θ_now| over |θ_ref| and
        // never decreases.
        private static void PushOverAccumTheta(ref double thY, ref double thP,
            double thetaNow)
        {
            // Example: the first call with 0.004 sets the reference to 0.004 and θp to 0. A later
            // 0.010 gives an excess of 0.006, so θp = 0.006. A further 0.007 gives only 0.003, so
            // θp stays at 0.006.
            if (thY < 0.0)
            {
                thY = thetaNow;
                thP = 0.0;
            }
            else
            {
                double excess = Math.Abs(thetaNow) - Math.Abs(thY);
                if (excess > thP) thP = excess;
            }
        }

        // Accumulated plastic rotation θp [rad] for the hinge at the given end and axis.
        private double PushOverPlasticRotation(int elem1, bool isI, bool isM33)
        {
            // Returns 0 while the caches have not been allocated, without allocating them, so
            // reading before any update is harmless.
            if (pushThetaP33I == null || elem1 < 0 || elem1 >= pushThetaP33I.Length)
                return 0.0;
            if (isM33) return isI ? pushThetaP33I[elem1] : pushThetaP33J[elem1];
            return isI ? pushThetaP22I[elem1] : pushThetaP22J[elem1];
        }

        // Copies a section's fiber results (plastic moments and maximum
        // curvatures) into the per-element push-over caches.
        private void CopySectionMpToElement(int elem1, StructuralSection sec, double P)
        {
            // The caller must already have allocated the caches (RefreshPushOverColumnMp does). A
            // null section or missing fiber results leaves that element's cached values as they
            // were.
            if (sec == null || sec.Fibers == null)
                return;
            StructuralSectionFiberResults f = sec.Fibers;
            // Plastic moments, with the probe stiffness ratio divided out.
            pushElemMp33Pos[elem1] = Math.Abs(f.MomP) / TcProbeRatio;
            pushElemMp33Neg[elem1] = Math.Abs(f.MomPNeg) / TcProbeRatio;
            pushElemMp22Pos[elem1] = Math.Abs(f.MomP22) / TcProbeRatio;
            pushElemMp22Neg[elem1] = Math.Abs(f.MomP22Neg) / TcProbeRatio;
            // Missing capacities fall back to a geometric estimate; the weak axis
            // falls back to the strong axis.
            if (pushElemMp33Pos[elem1] < 1e-9 || pushElemMp33Neg[elem1] < 1e-9)
            {
                double feApMp = EstimateSectionPlasticMomentNm(sec);
                if (feApMp > 1e-9)
                {
                    if (pushElemMp33Pos[elem1] < 1e-9) pushElemMp33Pos[elem1] = feApMp;
                    if (pushElemMp33Neg[elem1] < 1e-9) pushElemMp33Neg[elem1] = feApMp;
                }
            }
            if (pushElemMp22Pos[elem1] < 1e-9) pushElemMp22Pos[elem1] = pushElemMp33Pos[elem1];
            if (pushElemMp22Neg[elem1] < 1e-9) pushElemMp22Neg[elem1] = pushElemMp33Neg[elem1];
            // A maximum curvature of zero or less falls back to 0.05 on the strong axis. The weak
            // axis falls back to the strong-axis value.
            pushElemRMax33Pos[elem1] = (f.FAIMax > 1e-18) ? f.FAIMax : 0.05;
            pushElemRMax33Neg[elem1] = (f.FAIMaxNeg > 1e-18) ? f.FAIMaxNeg : 0.05;
            pushElemRMax22Pos[elem1] = (f.FAIMax22 > 1e-18) ? f.FAIMax22 : pushElemRMax33Pos[elem1];
            pushElemRMax22Neg[elem1] = (f.FAIMax22Neg > 1e-18) ? f.FAIMax22Neg : pushElemRMax33Neg[elem1];
            double Ag = 0.0;
            // ElementA is 0-based, while elem1 is 1-based.
            int idx = elem1 - 1;
            if (ElementA != null && idx >= 0 && idx < ElementA.Length)
                Ag = Math.Abs(ElementA[idx]);
            // Both the area and the result have floors, so the ratio is always finite. Example: Ag
            // = 0.15 gives Pcr = 3.825e6, and P = 1e6 then gives a ratio of about 0.261.
            double Pcr = Math.Max(1.0, 2.55e7 * Math.Max(Ag, 1e-6));
            pushElemAxialRatio[elem1] = Math.Abs(P) / Pcr;
        }

        // Geometry-based plastic moment of a full rectangular section, used when
        // the fiber results give no capacity.
        private static double EstimateSectionPlasticMomentNm(StructuralSection sec)
        {
            // Returns 0 when either dimension is missing; the caller reads 0 as "no estimate".
            if (sec == null) return 0.0;
            double b = Math.Abs(sec.B);
            double d = Math.Abs(sec.D);
            if (b < 1e-9 || d < 1e-9) return 0.0;
            const double fy = 2.5e8;               // N/m² (250 MPa)
            double z = (b * d * d) / 4.0;          // rectangular plastic section modulus
            return fy * z;
        }

        // Largest ratio |M| / Mp over the end moments (both axes, both ends)
        // of all elements of legacy types 1 and 2.
        private double PushOverMaxMomentOverRatio()
        {
            EnsurePushOverMpCaches();
            double mr = 0.0;
            for (int elem = 0; elem < ElementNumberALL; elem++)
            {
                int et = FrameElement[elem + 1].LegacyType;
                if (et != 1 && et != 2) continue;
                int e1 = elem + 1;
                double momMI = -FrameNodeReactionsL[elem, 5];     // end-I M33
                double momMJ = FrameNodeReactionsL[elem, 11];     // end-J M33
                double momVI = -FrameNodeReactionsL[elem, 4];     // end-I M22
                double momVJ = FrameNodeReactionsL[elem, 10];     // end-J M22
                double mpMI = Math.Max(pushElemMp33Pos[e1], pushElemMp33Neg[e1]);
                double mpMJ = mpMI;
                double mpVI = Math.Max(pushElemMp22Pos[e1], pushElemMp22Neg[e1]);
                double mpVJ = mpVI;
                if (mpMI > CbPdTol) mr = Math.Max(mr, Math.Abs(momMI) / mpMI);
                if (mpMJ > CbPdTol) mr = Math.Max(mr, Math.Abs(momMJ) / mpMJ);
                if (mpVI > CbPdTol) mr = Math.Max(mr, Math.Abs(momVI) / mpVI);
                if (mpVJ > CbPdTol) mr = Math.Max(mr, Math.Abs(momVJ) / mpVJ);
            }
            return mr;
        }

        /// <summary>
        /// Refreshes capacities and runs CheckMP, then re-solves up to maxMpRefine times while
        /// ThereIsMP is 1 after the latest CheckMP. It stops early when the largest |M|/Mp is
        /// within 5% (1.05); the check before a re-solve is skipped while the stiffness is marked
        /// dirty. It also stops when factorization fails. With maxMpRefine ≤ 0 it only refreshes
        /// and checks.
        /// </summary>
        private void PushOverApplyHingeRefine(int maxMpRefine)
        {
            RefreshPushOverColumnMp();
            CheckMP();
            for (int r = 0; r < maxMpRefine && ThereIsMP == 1; r++)
            {
            if (!pushOverStiffnessDirty)
                {
                    if (PushOverMaxMomentOverRatio() <= 1.05)
                        return;
                }
                CalculateEveryThing(0);
                if (!LastStiffnessFactorizationOk)
                    return;
                RefreshPushOverColumnMp();
                CheckMP();
                if (PushOverMaxMomentOverRatio() <= 1.05)
                    return;
            }
        }

        /// <summary>
        /// Rescales PushOverAmplifyFactor and re-solves until the monitor joint's displacement is
        /// within tolMm of the target. It returns false on a failed factorization or a non-finite
        /// factor. A negative target is clamped to 0.
        /// </summary>
        private bool PushOverAdvanceToDisplacement(double targetMm, int maxIter,
            double tolMm)
        {
            if (targetMm < 0.0)
                targetMm = 0.0;
            for (int it = 0; it < maxIter; it++)
            {
                CalculateEveryThing(0);
                if (!LastStiffnessFactorizationOk)
                    return false;
                int mon = ResolvePushMonitorJoint();
                double dispNow = ReadPushMonitorDispMm(mon, PushOver.DisplacementDir);
                if (Math.Abs(dispNow - targetMm) <= tolMm)
                    return true;
                // With almost no displacement, a ratio is meaningless, so the factor grows
                // additively by the increment (at least 0.1).
                if (Math.Abs(dispNow) < 1e-9)
                {
                    PushOverAmplifyFactor += Math.Max(Math.Abs(
                        PushOver.IncreacementFactor), 0.1);
                }
                else
                {
                    // Example: a target of 50 with 20 reached gives kf = 2.5. After the first
                    // iteration it is damped to 0.5·(1+2.5) = 1.75. A displacement of opposite
                    // sign gives a negative ratio, which clamps to 0.2.
                    double kf = targetMm / dispNow;
                    if (kf > 4.0) kf = 4.0;
                    if (kf < 0.2) kf = 0.2;
                    if (it > 0) kf = 0.5 * (1.0 + kf);
                    PushOverAmplifyFactor *= kf;
                }
                if (double.IsNaN(PushOverAmplifyFactor)
                    || double.IsInfinity(PushOverAmplifyFactor))
                    return false;
                // The factor is kept at or above CbPdTol so that it never reaches zero and the
                // next solve still carries load.
                if (PushOverAmplifyFactor < CbPdTol)
                    PushOverAmplifyFactor = CbPdTol;
            }
            // Once the iterations are used up, the reading reflects the last solve, made before
            // the last factor update. It is accepted with a looser tolerance of max(5·tolMm, 1
            // mm).
            double dispEnd = ReadPushMonitorDispMm(ResolvePushMonitorJoint(),
                PushOver.DisplacementDir);
            return Math.Abs(dispEnd - targetMm) <= Math.Max(tolMm * 5.0, 1.0);
        }

        // Re-reads the plastic moments of elements of legacy types 1 and 2 from
        // their sections, passing the current axial force; type 2 sections are
        // first recalculated at that axial force.
        private void RefreshPushOverColumnMp()
        {
            // Without a fiber model nothing is refreshed and the cached capacities stay as they
            // are.
            if (pushOverFiberModel == null)
                return;
            EnsurePushOverMpCaches();
            for (int elem = 0; elem < ElementNumberALL; elem++)
            {
                int et = FrameElement[elem + 1].LegacyType;
                if (et != 1 && et != 2) continue;
                int sid = FrameElement[elem + 1].Section;
                // The axial force is read from local end-I DOF 0 of the current results and passed
                // both to the section recalculation and to the axial ratio.
                double axP = FrameNodeReactionsL[elem, 0];
                if (et == 2)
                {
                    // Exceptions from the recalculation are swallowed, so the section's existing
                    // results are copied instead.
                    try
                    {
                        pushOverFiberModel.RecalculateSectionMpAtAxial(sid, axP);
                    }
                    catch
                    {
                    }
                }
                StructuralSection sec;
                // A section that cannot be found leaves that element's cached values unchanged.
                if (Core.Model.SectionStoreAccess.TryGetSection(sid, out sec)
                    && sec != null)
                    CopySectionMpToElement(elem + 1, sec, axP);
            }
        }

        // Modal load pattern: F_i = m_i·φ_i from the first mode shape in JDO,
        // normalized so the largest nodal component is 1.
        private void BuildPushOverModalPattern()
        {
            // State is cleared first, so every early return below leaves pushModalReady false. In
            // the last case the arrays are already allocated but still flagged as not ready.
            pushModalReady = false;
            pushModalFx = null;
            pushModalFy = null;
            pushModalFz = null;
            if (PushOver.PatternMode != 1)
                return;
            int n = JointNumber;
            if (n < 1) return;
            double[] ux = new double[n + 1];
            double[] uy = new double[n + 1];
            double[] uz = new double[n + 1];
            bool haveModal = false;
            // JDO is read as [joint − 1, mode, DOF], using mode 0 and DOFs 0-2. Joints beyond its
            // rows keep zero shape values, and the arrays are 1-based by joint.
            if (JDO != null && JDO.GetLength(1) > 0)
            {
                int im = Math.Min(n, JDO.GetLength(0));
                for (int i1 = 1; i1 <= im; i1++)
                {
                    ux[i1] = JDO[i1 - 1, 0, 0];
                    uy[i1] = JDO[i1 - 1, 0, 1];
                    uz[i1] = JDO[i1 - 1, 0, 2];
                    haveModal = true;
                }
            }
            if (!haveModal)
            {
                return;
            }
            pushModalFx = new double[n + 1];
            pushModalFy = new double[n + 1];
            pushModalFz = new double[n + 1];
            double mx = 0.0;
            for (int i1 = 1; i1 <= n; i1++)
            {
                // JointMass is indexed [joint, DOF]. Without it every force is zero, which then
                // fails the normalization check below.
                double mi = JointMass != null ? JointMass[i1, 0] : 0.0;
                double my = JointMass != null ? JointMass[i1, 1] : 0.0;
                double mz = JointMass != null ? JointMass[i1, 2] : 0.0;
                pushModalFx[i1] = mi * ux[i1];
                pushModalFy[i1] = my * uy[i1];
                pushModalFz[i1] = mz * uz[i1];
                mx = Math.Max(mx, Math.Abs(pushModalFx[i1]));
                mx = Math.Max(mx, Math.Abs(pushModalFy[i1]));
                mx = Math.Max(mx, Math.Abs(pushModalFz[i1]));
            }
            if (mx < 1e-18)
            {
                return;
            }
            // Example: forces 2, −4 and 1 give mx = 4, so they become 0.5, −1 and 0.25, and signs
            // are kept.
            for (int i1 = 1; i1 <= n; i1++)
            {
                pushModalFx[i1] /= mx;
                pushModalFy[i1] /= mx;
                pushModalFz[i1] /= mx;
            }
            pushModalReady = true;
        }

        private int ResolvePushMonitorJoint()
        {
            // A control joint outside 1..JointNumber falls back to ExtremeJoint().
            if (PushOver.ControlJoint > 0 && PushOver.ControlJoint <= JointNumber)
                return PushOver.ControlJoint;
            return ExtremeJoint();
        }

        // Nodal displacement [mm] along the chosen direction at joint1 for the
        // active push-over pattern (0=X,1=Y,2=Z).
        private double ReadPushMonitorDispMm(int joint1Based, int direction)
        {
            // Missing results or a joint outside the pattern give 0. An invalid direction falls
            // back to X and an invalid pattern to pattern 0. The value is multiplied by
            // TcProbeRatio before it is returned.
            if (Globals.UDispAllPattern == null) return 0.0;
            int l1 = joint1Based - 1;
            if (l1 < 0 || l1 >= Globals.UDispAllPattern.GetLength(2)) return 0.0;
            if (direction < 0 || direction > 2) direction = 0;
            int p = selectedLoadDPattern;
            if (p < 0 || p >= Globals.UDispAllPattern.GetLength(1)) p = 0;
            return Globals.UDispAllPattern[direction, p, l1] * TcProbeRatio;
        }

        // Base shear along PushOver.DisplacementDir: sum of nodal reactions
        // over restrained joints (fallback: all joints), as an absolute value.
        private double ComputePushBaseShear()
        {
            if (Globals.PNodeReactions == null) return 0.0;
            // Reactions are indexed [direction, pattern, joint − 1]. An invalid pattern returns 0
            // instead of falling back the way ReadPushMonitorDispMm does.
            int maxJ1 = Globals.PNodeReactions.GetLength(2);
            int pat = selectedLoadDPattern;
            if (pat < 0 || pat >= Globals.PNodeReactions.GetLength(1)) return 0.0;
            int dir = PushOver.DisplacementDir;
            if (dir < 0 || dir > 2) dir = 0;
            double sum = 0.0;
            bool any = false;
            // Fixity is looked up only for joints that have fixity data; any others count as
            // unrestrained.
            int jN = NodeFixX != null ? Math.Min(maxJ1, NodeFixX.Length) : 0;
            for (int j = 0; j < maxJ1; j++)
            {
                bool fixd = false;
                if (j < jN)
                {
                    // Reactions are stored by joint, the fixity flags in solver order.
                    int n = JointOrder[j + 1] - 1;
                    if (dir == 0) fixd = (NodeFixX[n] == 1);
                    else if (dir == 1) fixd = (NodeFixY[n] == 1);
                    else fixd = (NodeFixZ[n] == 1);
                }
                if (fixd)
                {
                    any = true;
                    sum += Globals.PNodeReactions[dir, pat, j];
                }
            }
            // When no joint is restrained in the push direction, all joints' reactions are summed.
            // Example: restrained reactions of −30 and −20 give a base shear of 50.
            if (!any)
            {
                for (int j = 0; j < maxJ1; j++)
                    sum += Globals.PNodeReactions[dir, pat, j];
            }
            return Math.Abs(sum);
        }

        // Records one capacity-curve point (base shear, load factor and
        // monitored displacement); the load factor stands in for the force
        // when no base shear is available.
        private void RecordPushCurvePoint(int idx)
        {
            // A step index outside ForcePush is ignored, so nothing is recorded for it.
            if (Globals.ForcePush == null || idx < 0 || idx >= Globals.ForcePush.Length)
                return;
            double vb = ComputePushBaseShear();
            // The base shear and load-factor arrays are optional and are written only when they
            // are long enough. The monitored displacement and the hinge snapshot follow for the
            // same index.
            Globals.ForcePush[idx] = (vb > 0.0) ? vb : PushOverAmplifyFactor;
            if (Globals.BaseShearPush != null && idx < Globals.BaseShearPush.Length)
                Globals.BaseShearPush[idx] = Globals.ForcePush[idx];
            if (Globals.LoadFactorPush != null && idx < Globals.LoadFactorPush.Length)
                Globals.LoadFactorPush[idx] = PushOverAmplifyFactor;
            int mon = ResolvePushMonitorJoint();
            Globals.DispalcementPush[idx] = ReadPushMonitorDispMm(mon, PushOver.DisplacementDir);
            SnapshotPushHingeLevelsForStep(idx);
        }

        // Sizes the per-step hinge level buffers on demand.
        private void EnsurePushHingeLevelStepBuffers(int elemCount, int stepCount)
        {
            // Counts below 1 are raised to 1. A buffer is replaced only when it is too small in
            // either dimension, and replacing it discards the levels stored for earlier steps.
            if (elemCount < 1) elemCount = 1;
            if (stepCount < 1) stepCount = 1;
            bool needI = (Globals.PushHingeLevelIByStep == null
                || Globals.PushHingeLevelIByStep.GetLength(0) < elemCount
                || Globals.PushHingeLevelIByStep.GetLength(1) < stepCount);
            bool needJ = (Globals.PushHingeLevelJByStep == null
                || Globals.PushHingeLevelJByStep.GetLength(0) < elemCount
                || Globals.PushHingeLevelJByStep.GetLength(1) < stepCount);
            if (needI) Globals.PushHingeLevelIByStep = new int[elemCount, stepCount];
            if (needJ) Globals.PushHingeLevelJByStep = new int[elemCount, stepCount];
        }

        // Copies the current hinge levels (element ends and stations) into the
        // per-step grids.
        private void SnapshotPushHingeLevelsForStep(int step)
        {
            if (Globals.PushHingeLevelI == null || step < 0)
                return;
            // The step dimension follows ForcePush when present, and always covers the current
            // step.
            int elemCount = Globals.PushHingeLevelI.Length;
            int stepCount = Globals.ForcePush != null ? Globals.ForcePush.Length : step + 1;
            EnsurePushHingeLevelStepBuffers(elemCount, Math.Max(stepCount, step + 1));
            if (step >= Globals.PushHingeLevelIByStep.GetLength(1))
                return;
            int e;
            for (e = 0; e < elemCount && e < Globals.PushHingeLevelIByStep.GetLength(0); e++)
            {
                Globals.PushHingeLevelIByStep[e, step] = Globals.PushHingeLevelI[e];
                // A missing end-J level is stored as 0.
                int jj = (Globals.PushHingeLevelJ != null && e < Globals.PushHingeLevelJ.Length)
                    ? Globals.PushHingeLevelJ[e] : 0;
                Globals.PushHingeLevelJByStep[e, step] = jj;
            }
            // Station hinge levels.
            int st = Globals.PushHingeStationCount;
            if (st > 0 && Globals.PushHingeStationLevel != null)
            {
                // The station grid is sized to the same step count as the end grids, and grows by
                // replacement as they do.
                int stepN = Globals.PushHingeLevelIByStep.GetLength(1);
                if (Globals.PushHingeStationLevelByStep == null
                    || Globals.PushHingeStationLevelByStep.GetLength(0) < st
                    || Globals.PushHingeStationLevelByStep.GetLength(1) < stepN)
                    Globals.PushHingeStationLevelByStep = new int[st, stepN];
                if (step < Globals.PushHingeStationLevelByStep.GetLength(1))
                {
                    for (int s = 0; s < st; s++)
                        Globals.PushHingeStationLevelByStep[s, step] = Globals.PushHingeStationLevel[s];
                }
            }
            // Station displacements are captured for every recorded step, even when there are no
            // stations.
            CapturePushHingeStationDisplacements(step);
        }
    }
}
