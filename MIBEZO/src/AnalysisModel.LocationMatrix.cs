using System;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Builds the analysis model: assigns equation numbers (IDModifiedMatrix), the
    /// location matrix (LMMatrix) and computes the centres of rigidity (CR).
    /// </summary>
    internal partial class AnalysisModel
    {
        #region location matrix & equation numbering

        /// <summary>
        /// Derives per-joint equation numbers from the fixity flags, builds a 6x6 global spring
        /// block for every joint that carries point, local-axis, line or area springs, then fills
        /// the 14-column location matrix per element. In IDMatrix a 1 means the DOF gets no
        /// equation, while every other value gets the next number. The numbering and the spring
        /// assembly share one joint loop, so the two stay aligned through SpringJoints.
        /// </summary>
        private void Locationmatrix()
        {
            IDMatrix = new int[6, JointNumber];
            for (int i = 0; i < JointNumber; i++)
            {
                // Joints flagged in NodeIsDiaphram keep x, y and Rz open for numbering (0) and
                // mark z, Rx and Ry as 1, so those three never receive an equation.
                if (NodeIsDiaphram[i] != 0)
                {
                    IDMatrix[0, i] = 0;
                    IDMatrix[1, i] = 0;
                    IDMatrix[2, i] = 1;
                    IDMatrix[3, i] = 1;
                    IDMatrix[4, i] = 1;
                    IDMatrix[5, i] = 0;
                }
                else
                {
                    // A nonzero NodeLocalAxesMode leaves all six DOFs open here; any fixity of
                    // such a joint is applied later as a 1e12 spring along its local axes instead
                    // of by removing equations.
                    if (NodeLocalAxesMode != null && i < NodeLocalAxesMode.Length && NodeLocalAxesMode[i] != 0)
                    {
                        IDMatrix[0, i] = 0;
                        IDMatrix[1, i] = 0;
                        IDMatrix[2, i] = 0;
                        IDMatrix[3, i] = 0;
                        IDMatrix[4, i] = 0;
                        IDMatrix[5, i] = 0;
                    }
                    else
                    {
                        IDMatrix[0, i] = NodeFixX[i];
                        IDMatrix[1, i] = NodeFixY[i];
                        IDMatrix[2, i] = NodeFixZ[i];
                        IDMatrix[3, i] = NodeFixRX[i];
                        IDMatrix[4, i] = NodeFixRY[i];
                        IDMatrix[5, i] = NodeFixRZ[i];
                    }

                    // A joint with NodeDiaphindex > 0 gets no own x, y or Rz equation; the
                    // location matrix below takes those three from the diaphragm's master joint
                    // instead.
                    if (NodeDiaphindex[i] > 0)
                    {
                        IDMatrix[0, i] = 1;
                        IDMatrix[1, i] = 1;
                        IDMatrix[5, i] = 1;
                    }
                }
            }

            IDModifiedMatrix = new int[6, JointNumber];
            NEq = 0;
            // NEq is incremented before it is stored, so equations are numbered from 1 and slot 0
            // of NEqDOF and NEqNode stays unused. 6*(JointNumber+1) covers the largest number,
            // 6*JointNumber. Example: JointNumber = 2 gives 18 slots for at most 12 equations.
            int k = (JointNumber + 1) * 6;
            NEqDOF = new int[k];
            NEqNode = new int[k];

            SpringJoints = 0;
            PointSpringStiffnesse();

            // Counts shells and mesh elements with an area spring only for the diagnostic log; the
            // empty catch means an exception here cannot stop the numbering below.
            try
            {
                int shellsWithSpring = 0;
                int meshElemsWithSpring = 0;
                for (int s = 1; s <= StructuralModelAnalysisBridge.GetShellCount(); s++)
                {
                    if (StructuralModelAnalysisBridge.GetShellSpringIndex(s) > 0) shellsWithSpring++;
                }
                for (int m = 1; m <= ShellMesh.Number; m++)
                {
                    int shell = ShellMesh.InShell[m];
                    if (shell > 0 && StructuralModelAnalysisBridge.GetShellSpringIndex(shell) > 0) meshElemsWithSpring++;
                }
                DiagLog("AreaSpring pre-assemble shellsWithSpring=" + shellsWithSpring.ToString() +
                    " meshElemsWithSpring=" + meshElemsWithSpring.ToString() +
                    " AreaSpring.Number=" + AreaSpring.Number.ToString() +
                    " ShellMesh.Number=" + ShellMesh.Number.ToString());
            }
            catch
            {
            }

            // First pass only counts joints that will carry a spring block, so TJointMatrixJ and
            // JointLM can be sized. The sources are a point spring, local-axis fixity, a connected
            // frame with a line spring, or an area spring. The continue, break and !lineSpring
            // tests count each joint at most once.
            for (int i = 0; i < JointNumber; i++)
            {
                if (NodeSpring[i] != 0)
                {
                    SpringJoints++;
                    continue;
                }
                if (NodeLocalAxesMode != null && i < NodeLocalAxesMode.Length && NodeLocalAxesMode[i] != 0)
                {
                    bool localAxisDOF = NodeFixX[i] == 1 || NodeFixY[i] == 1 || NodeFixZ[i] == 1 ||
                        NodeFixRX[i] == 1 || NodeFixRY[i] == 1 || NodeFixRZ[i] == 1;
                    if (localAxisDOF)
                    {
                        SpringJoints++;
                        continue;
                    }
                }
                bool lineSpring = false;
                for (int j = 0; j < NodeBeamConnectionN[i]; j++)
                {
                    if (FrameElement != null && FrameElement[NodeBeam[i, j]] != null && FrameElement[NodeBeam[i, j]].Spring != 0)
                    {
                        SpringJoints++;
                        lineSpring = true;
                        break;
                    }
                }
                if (!lineSpring && NodeTouchesAreaSpring(i)) SpringJoints++;
            }

            // Row k of TJointMatrixJ and JointLM belongs to the k-th spring joint in joint order;
            // SpringJointNode maps k back to the joint index.
            TJointMatrixJ = new double[SpringJoints, 6, 6];
            JointLM = new int[SpringJoints, 6];
            // Has at least one slot even when no joint carries a spring.
            SpringJointNode = new int[Math.Max(1, SpringJoints)];

            // Second pass: SpringJoints is rebuilt from zero. While a joint is assembled it is
            // that joint's row index, and it is advanced only once the joint's block is complete.
            SpringJoints = 0;
            for (int i = 0; i < JointNumber; i++)
            {
                double KX = 0, KY = 0, KZ = 0, Kxx = 0, Kyy = 0, Kzz = 0;
                int currentSpring = NodeSpring[i];
                int isSpring = 0;
                int hasNewSpring = 0;
                // Local-axis fixity needs both a nonzero local-axes mode and at least one fixity
                // flag equal to 1; a joint with the mode but no fixity adds no spring from this
                // source.
                bool localAxisFixity = NodeLocalAxesMode != null && i < NodeLocalAxesMode.Length &&
                    NodeLocalAxesMode[i] != 0 &&
                    (NodeFixX[i] == 1 || NodeFixY[i] == 1 || NodeFixZ[i] == 1 ||
                     NodeFixRX[i] == 1 || NodeFixRY[i] == 1 || NodeFixRZ[i] == 1);
                if (currentSpring != 0 || localAxisFixity)
                {
                    if (localAxisFixity)
                    {
                        isSpring = 1;
                    }
                    if (currentSpring != 0)
                    {
                        // If the lookup fails, KX..Kzz stay 0, and isSpring stays 0 unless
                        // local-axis fixity already set it.
                        if (TryGetAnalysisPointSpringStiffness(currentSpring, out KX, out KY, out KZ, out Kxx,
                            out Kyy, out Kzz))
                        {
                            isSpring = 1;
                            hasNewSpring = 1;
                        }
                    }

                    // Fixed local DOFs become 1e12 springs. Math.Max keeps a stiffer point-spring
                    // value if the lookup found one.
                    if (localAxisFixity)
                    {
                        if (NodeFixX[i] == 1) KX = Math.Max(KX, 1e12);
                        if (NodeFixY[i] == 1) KY = Math.Max(KY, 1e12);
                        if (NodeFixZ[i] == 1) KZ = Math.Max(KZ, 1e12);
                        if (NodeFixRX[i] == 1) Kxx = Math.Max(Kxx, 1e12);
                        if (NodeFixRY[i] == 1) Kyy = Math.Max(Kyy, 1e12);
                        if (NodeFixRZ[i] == 1) Kzz = Math.Max(Kzz, 1e12);
                    }

                    if (isSpring == 1)
                    {
                        // Missing or too-short angle arrays fall back to an angle of 0.
                        double localAngleX = (NodeLocalAngleX != null && i < NodeLocalAngleX.Length) ? NodeLocalAngleX[i] : 0;
                        double localAngleY = (NodeLocalAngleY != null && i < NodeLocalAngleY.Length) ? NodeLocalAngleY[i] : 0;
                        double localAngleZ = (NodeLocalAngleZ != null && i < NodeLocalAngleZ.Length) ? NodeLocalAngleZ[i] : 0;
                        CalculateJointLocalAxis(i, localAngleX, localAngleY, localAngleZ);

                        // Differences of the axis end points at index 1 form a vector v paired
                        // with KX and Kxx; each stiffness adds K·v·vᵀ to its 3x3 block. Example: v
                        // = (1, 0, 0) with KX = 500 puts 500 only at [0,0].
                        double dxx = AxisX2[1] - AxisX1[1];
                        double dyx = AxisY2[1] - AxisY1[1];
                        double dzx = AxisZ2[1] - AxisZ1[1];
                        // The axis-1 terms assign with = and all later terms add, so the block
                        // starts from them. Rows 0-2 by columns 3-5 are never written, leaving
                        // translation and rotation uncoupled.
                        TJointMatrixJ[SpringJoints, 0, 0] = dxx * dxx * KX;
                        TJointMatrixJ[SpringJoints, 0, 1] = dyx * dxx * KX;
                        TJointMatrixJ[SpringJoints, 0, 2] = dzx * dxx * KX;
                        TJointMatrixJ[SpringJoints, 1, 0] = dxx * dyx * KX;
                        TJointMatrixJ[SpringJoints, 1, 1] = dyx * dyx * KX;
                        TJointMatrixJ[SpringJoints, 1, 2] = dzx * dyx * KX;
                        TJointMatrixJ[SpringJoints, 2, 0] = dxx * dzx * KX;
                        TJointMatrixJ[SpringJoints, 2, 1] = dyx * dzx * KX;
                        TJointMatrixJ[SpringJoints, 2, 2] = dzx * dzx * KX;

                        // Rotational block (rows and columns 3-5) uses the same vector with the
                        // rotational stiffness Kxx.
                        TJointMatrixJ[SpringJoints, 3, 3] = dxx * dxx * Kxx;
                        TJointMatrixJ[SpringJoints, 3, 4] = dyx * dxx * Kxx;
                        TJointMatrixJ[SpringJoints, 3, 5] = dzx * dxx * Kxx;
                        TJointMatrixJ[SpringJoints, 4, 3] = dxx * dyx * Kxx;
                        TJointMatrixJ[SpringJoints, 4, 4] = dyx * dyx * Kxx;
                        TJointMatrixJ[SpringJoints, 4, 5] = dzx * dyx * Kxx;
                        TJointMatrixJ[SpringJoints, 5, 3] = dxx * dzx * Kxx;
                        TJointMatrixJ[SpringJoints, 5, 4] = dyx * dzx * Kxx;
                        TJointMatrixJ[SpringJoints, 5, 5] = dzx * dzx * Kxx;

                        // Index 2 of the axis end points pairs with KY and Kyy.
                        dxx = AxisX2[2] - AxisX1[2];
                        dyx = AxisY2[2] - AxisY1[2];
                        dzx = AxisZ2[2] - AxisZ1[2];
                        TJointMatrixJ[SpringJoints, 0, 0] += dxx * dxx * KY;
                        TJointMatrixJ[SpringJoints, 0, 1] += dyx * dxx * KY;
                        TJointMatrixJ[SpringJoints, 0, 2] += dzx * dxx * KY;
                        TJointMatrixJ[SpringJoints, 1, 0] += dxx * dyx * KY;
                        TJointMatrixJ[SpringJoints, 1, 1] += dyx * dyx * KY;
                        TJointMatrixJ[SpringJoints, 1, 2] += dzx * dyx * KY;
                        TJointMatrixJ[SpringJoints, 2, 0] += dxx * dzx * KY;
                        TJointMatrixJ[SpringJoints, 2, 1] += dyx * dzx * KY;
                        TJointMatrixJ[SpringJoints, 2, 2] += dzx * dzx * KY;

                        TJointMatrixJ[SpringJoints, 3, 3] += dxx * dxx * Kyy;
                        TJointMatrixJ[SpringJoints, 3, 4] += dyx * dxx * Kyy;
                        TJointMatrixJ[SpringJoints, 3, 5] += dzx * dxx * Kyy;
                        TJointMatrixJ[SpringJoints, 4, 3] += dxx * dyx * Kyy;
                        TJointMatrixJ[SpringJoints, 4, 4] += dyx * dyx * Kyy;
                        TJointMatrixJ[SpringJoints, 4, 5] += dzx * dyx * Kyy;
                        TJointMatrixJ[SpringJoints, 5, 3] += dxx * dzx * Kyy;
                        TJointMatrixJ[SpringJoints, 5, 4] += dyx * dzx * Kyy;
                        TJointMatrixJ[SpringJoints, 5, 5] += dzx * dzx * Kyy;

                        // Index 3 pairs with KZ and Kzz, completing the sum over the three local
                        // axes.
                        dxx = AxisX2[3] - AxisX1[3];
                        dyx = AxisY2[3] - AxisY1[3];
                        dzx = AxisZ2[3] - AxisZ1[3];
                        TJointMatrixJ[SpringJoints, 0, 0] += dxx * dxx * KZ;
                        TJointMatrixJ[SpringJoints, 0, 1] += dyx * dxx * KZ;
                        TJointMatrixJ[SpringJoints, 0, 2] += dzx * dxx * KZ;
                        TJointMatrixJ[SpringJoints, 1, 0] += dxx * dyx * KZ;
                        TJointMatrixJ[SpringJoints, 1, 1] += dyx * dyx * KZ;
                        TJointMatrixJ[SpringJoints, 1, 2] += dzx * dyx * KZ;
                        TJointMatrixJ[SpringJoints, 2, 0] += dxx * dzx * KZ;
                        TJointMatrixJ[SpringJoints, 2, 1] += dyx * dzx * KZ;
                        TJointMatrixJ[SpringJoints, 2, 2] += dzx * dzx * KZ;

                        TJointMatrixJ[SpringJoints, 3, 3] += dxx * dxx * Kzz;
                        TJointMatrixJ[SpringJoints, 3, 4] += dyx * dxx * Kzz;
                        TJointMatrixJ[SpringJoints, 3, 5] += dzx * dxx * Kzz;
                        TJointMatrixJ[SpringJoints, 4, 3] += dxx * dyx * Kzz;
                        TJointMatrixJ[SpringJoints, 4, 4] += dyx * dyx * Kzz;
                        TJointMatrixJ[SpringJoints, 4, 5] += dzx * dyx * Kzz;
                        TJointMatrixJ[SpringJoints, 5, 3] += dxx * dzx * Kzz;
                        TJointMatrixJ[SpringJoints, 5, 4] += dyx * dzx * Kzz;
                        TJointMatrixJ[SpringJoints, 5, 5] += dzx * dzx * Kzz;
                    }
                }

                // Every connected frame with a line spring adds into this joint's block using that
                // frame's own local axes; unlike the counting pass there is no break, so several
                // frames can contribute.
                for (int j = 0; j < NodeBeamConnectionN[i]; j++)
                {
                    // A missing frame or a Spring of 0 gives sprIdx 0, which skips the frame.
                    int sprIdx = (FrameElement != null && FrameElement[NodeBeam[i, j]] != null) ? FrameElement[NodeBeam[i, j]].Spring : 0;
                    if (sprIdx != 0 && SpringStoreAccess.TryGetLineSpring(sprIdx, out MIBEZO.Classes.StructuralLineSpring sp))
                    {
                        isSpring = 1;
                        hasNewSpring = 1;
                        // Stiffness per unit length times half the frame length lumps this end's
                        // tributary share. Example: Translation1 = 2000 and len = 4 give KX =
                        // 4000. Overwriting KX..Kzz does not lose the point spring, which is
                        // already in the matrix.
                        double len = FrameElement[NodeBeam[i, j]].Length;
                        KX = sp.Translation1 * len / 2.0;
                        KY = sp.Translation2 * len / 2.0;
                        KZ = sp.Translation3 * len / 2.0;
                        Kxx = sp.Rotation1 * len / 2.0;
                        // Only Rotation1 is used, so the Kyy and Kzz terms below add nothing for
                        // line springs.
                        Kyy = 0;
                        Kzz = 0;

                        double dxx = FrameElement[NodeBeam[i, j]].AxisX2[1] - FrameElement[NodeBeam[i, j]].AxisX1[1];
                        double dyx = FrameElement[NodeBeam[i, j]].AxisY2[1] - FrameElement[NodeBeam[i, j]].AxisY1[1];
                        double dzx = FrameElement[NodeBeam[i, j]].AxisZ2[1] - FrameElement[NodeBeam[i, j]].AxisZ1[1];
                        TJointMatrixJ[SpringJoints, 0, 0] += dxx * dxx * KX;
                        TJointMatrixJ[SpringJoints, 0, 1] += dyx * dxx * KX;
                        TJointMatrixJ[SpringJoints, 0, 2] += dzx * dxx * KX;
                        TJointMatrixJ[SpringJoints, 1, 0] += dxx * dyx * KX;
                        TJointMatrixJ[SpringJoints, 1, 1] += dyx * dyx * KX;
                        TJointMatrixJ[SpringJoints, 1, 2] += dzx * dyx * KX;
                        TJointMatrixJ[SpringJoints, 2, 0] += dxx * dzx * KX;
                        TJointMatrixJ[SpringJoints, 2, 1] += dyx * dzx * KX;
                        TJointMatrixJ[SpringJoints, 2, 2] += dzx * dzx * KX;

                        TJointMatrixJ[SpringJoints, 3, 3] += dxx * dxx * Kxx;
                        TJointMatrixJ[SpringJoints, 3, 4] += dyx * dxx * Kxx;
                        TJointMatrixJ[SpringJoints, 3, 5] += dzx * dxx * Kxx;
                        TJointMatrixJ[SpringJoints, 4, 3] += dxx * dyx * Kxx;
                        TJointMatrixJ[SpringJoints, 4, 4] += dyx * dyx * Kxx;
                        TJointMatrixJ[SpringJoints, 4, 5] += dzx * dyx * Kxx;
                        TJointMatrixJ[SpringJoints, 5, 3] += dxx * dzx * Kxx;
                        TJointMatrixJ[SpringJoints, 5, 4] += dyx * dzx * Kxx;
                        TJointMatrixJ[SpringJoints, 5, 5] += dzx * dzx * Kxx;

                        dxx = FrameElement[NodeBeam[i, j]].AxisX2[2] - FrameElement[NodeBeam[i, j]].AxisX1[2];
                        dyx = FrameElement[NodeBeam[i, j]].AxisY2[2] - FrameElement[NodeBeam[i, j]].AxisY1[2];
                        dzx = FrameElement[NodeBeam[i, j]].AxisZ2[2] - FrameElement[NodeBeam[i, j]].AxisZ1[2];
                        TJointMatrixJ[SpringJoints, 0, 0] += dxx * dxx * KY;
                        TJointMatrixJ[SpringJoints, 0, 1] += dyx * dxx * KY;
                        TJointMatrixJ[SpringJoints, 0, 2] += dzx * dxx * KY;
                        TJointMatrixJ[SpringJoints, 1, 0] += dxx * dyx * KY;
                        TJointMatrixJ[SpringJoints, 1, 1] += dyx * dyx * KY;
                        TJointMatrixJ[SpringJoints, 1, 2] += dzx * dyx * KY;
                        TJointMatrixJ[SpringJoints, 2, 0] += dxx * dzx * KY;
                        TJointMatrixJ[SpringJoints, 2, 1] += dyx * dzx * KY;
                        TJointMatrixJ[SpringJoints, 2, 2] += dzx * dzx * KY;

                        TJointMatrixJ[SpringJoints, 3, 3] += dxx * dxx * Kyy;
                        TJointMatrixJ[SpringJoints, 3, 4] += dyx * dxx * Kyy;
                        TJointMatrixJ[SpringJoints, 3, 5] += dzx * dxx * Kyy;
                        TJointMatrixJ[SpringJoints, 4, 3] += dxx * dyx * Kyy;
                        TJointMatrixJ[SpringJoints, 4, 4] += dyx * dyx * Kyy;
                        TJointMatrixJ[SpringJoints, 4, 5] += dzx * dyx * Kyy;
                        TJointMatrixJ[SpringJoints, 5, 3] += dxx * dzx * Kyy;
                        TJointMatrixJ[SpringJoints, 5, 4] += dyx * dzx * Kyy;
                        TJointMatrixJ[SpringJoints, 5, 5] += dzx * dzx * Kyy;

                        dxx = FrameElement[NodeBeam[i, j]].AxisX2[3] - FrameElement[NodeBeam[i, j]].AxisX1[3];
                        dyx = FrameElement[NodeBeam[i, j]].AxisY2[3] - FrameElement[NodeBeam[i, j]].AxisY1[3];
                        dzx = FrameElement[NodeBeam[i, j]].AxisZ2[3] - FrameElement[NodeBeam[i, j]].AxisZ1[3];
                        TJointMatrixJ[SpringJoints, 0, 0] += dxx * dxx * KZ;
                        TJointMatrixJ[SpringJoints, 0, 1] += dyx * dxx * KZ;
                        TJointMatrixJ[SpringJoints, 0, 2] += dzx * dxx * KZ;
                        TJointMatrixJ[SpringJoints, 1, 0] += dxx * dyx * KZ;
                        TJointMatrixJ[SpringJoints, 1, 1] += dyx * dyx * KZ;
                        TJointMatrixJ[SpringJoints, 1, 2] += dzx * dyx * KZ;
                        TJointMatrixJ[SpringJoints, 2, 0] += dxx * dzx * KZ;
                        TJointMatrixJ[SpringJoints, 2, 1] += dyx * dzx * KZ;
                        TJointMatrixJ[SpringJoints, 2, 2] += dzx * dzx * KZ;

                        TJointMatrixJ[SpringJoints, 3, 3] += dxx * dxx * Kzz;
                        TJointMatrixJ[SpringJoints, 3, 4] += dyx * dxx * Kzz;
                        TJointMatrixJ[SpringJoints, 3, 5] += dzx * dxx * Kzz;
                        TJointMatrixJ[SpringJoints, 4, 3] += dxx * dyx * Kzz;
                        TJointMatrixJ[SpringJoints, 4, 4] += dyx * dyx * Kzz;
                        TJointMatrixJ[SpringJoints, 4, 5] += dzx * dyx * Kzz;
                        TJointMatrixJ[SpringJoints, 5, 3] += dxx * dzx * Kzz;
                        TJointMatrixJ[SpringJoints, 5, 4] += dyx * dzx * Kzz;
                        TJointMatrixJ[SpringJoints, 5, 5] += dzx * dzx * Kzz;
                    }
                }

                // Both flags are passed by reference, so the area-spring step can turn them on,
                // and the isSpring test below sees its effect.
                AccumulateAreaSpringsAtNode(i, ref isSpring, ref hasNewSpring);

                if (isSpring == 1)
                {
                    // NodeHasSpring is set only when a point, line or area source set
                    // hasNewSpring, not for joints that are spring joints only through local-axis
                    // fixity.
                    if (hasNewSpring == 1 && NodeHasSpring != null && i < NodeHasSpring.Length)
                        NodeHasSpring[i] = 1;

                    if (SpringJointNode != null && SpringJoints < SpringJointNode.Length)
                        SpringJointNode[SpringJoints] = i;

                    // Advancing here, after the block is written, makes SpringJoints - 1 this
                    // joint's row in the numbering loop below.
                    SpringJoints++;
                }

                // Equation numbering for free DOFs of this joint
                for (int j = 0; j < 6; j++)
                {
                    // A 1 in IDMatrix gives equation 0, the marker for "no equation" used by
                    // IDModifiedMatrix, JointLM and LMMatrix. Numbering runs joint by joint and
                    // DOF 0..5 within a joint. Example: a free joint 0 gets 1..6, and joint 1 with
                    // only x fixed gets 7..11 for DOFs 1..5.
                    if (IDMatrix[j, i] == 1)
                    {
                        IDModifiedMatrix[j, i] = 0;
                    }
                    else
                    {
                        // NEqDOF and NEqNode let an equation number be mapped back to its DOF and
                        // joint.
                        NEq++;
                        NEqDOF[NEq] = j;
                        NEqNode[NEq] = i;
                        IDModifiedMatrix[j, i] = NEq;
                        if (isSpring == 1)
                        {
                            // JointLM row SpringJoints - 1 is this joint's row only because
                            // SpringJoints was just advanced for it; restrained DOFs keep 0 there.
                            JointLM[SpringJoints - 1, j] = NEq;
                        }
                    }
                }
            }

            // Location matrix
            LMMatrix = new int[ElementNumberALL, 14];
            int node1, node2;
            int node;
            for (int i = 0; i < ElementNumberALL; i++)
            {
                // Element end nodes are stored 1-based, hence the -1.
                node1 = ElementInode[i] - 1;
                node2 = ElementJnode[i] - 1;

                if (NodeDiaphindex[node1] > 0)
                {
                    // The master joint of the diaphragm is found through AnyJointDiaph and
                    // JointOrder, which are also 1-based.
                    node = JointOrder[AnyJointDiaph[NodeDiaphindex[node1]]] - 1;

                    // In-plane x, y and Rz use the master's equation numbers unless the joint
                    // itself is fixed there; in that case the column stays 0 from the new array.
                    // z, Rx and Ry come from the joint itself, and column 6 always carries the
                    // master's Rz number.
                    if (NodeFixX[node1] == 0) LMMatrix[i, 0] = IDModifiedMatrix[0, node];
                    if (NodeFixY[node1] == 0) LMMatrix[i, 1] = IDModifiedMatrix[1, node];
                    for (int j = 2; j < 5; j++) LMMatrix[i, j] = IDModifiedMatrix[j, node1];
                    if (NodeFixRZ[node1] == 0) LMMatrix[i, 5] = IDModifiedMatrix[5, node];
                    LMMatrix[i, 6] = IDModifiedMatrix[5, node];
                }
                if (NodeDiaphindex[node2] > 0)
                {
                    node = JointOrder[AnyJointDiaph[NodeDiaphindex[node2]]] - 1;

                    if (NodeFixX[node2] == 0) LMMatrix[i, 7] = IDModifiedMatrix[0, node];
                    if (NodeFixY[node2] == 0) LMMatrix[i, 8] = IDModifiedMatrix[1, node];
                    // j = 8..10 fills columns 9..11 with DOFs 2..4 of the J joint, the J-end
                    // counterpart of columns 2..4.
                    for (int j = 8; j < 11; j++) LMMatrix[i, j + 1] = IDModifiedMatrix[j - 6, node2];
                    if (NodeFixRZ[node2] == 0) LMMatrix[i, 12] = IDModifiedMatrix[5, node];
                    LMMatrix[i, 13] = IDModifiedMatrix[5, node];
                }
                // Ends not on a diaphragm copy their own six numbers directly, and their extra
                // column is 0.
                if (NodeDiaphindex[node1] == 0)
                {
                    for (int j = 0; j < 6; j++) LMMatrix[i, j] = IDModifiedMatrix[j, node1];
                    LMMatrix[i, 6] = 0;
                }
                if (NodeDiaphindex[node2] == 0)
                {
                    for (int j = 6; j < 12; j++) LMMatrix[i, j + 1] = IDModifiedMatrix[j - 6, node2];
                    LMMatrix[i, 13] = 0;
                }
                // When both ends sit on the same diaphragm, the in-plane columns and both extra
                // columns are set to 0, so only the z, Rx and Ry equations of such an element keep
                // nonzero numbers.
                if (NodeDiaphindex[node1] > 0 & NodeDiaphindex[node2] > 0 & NodeDiaphindex[node1] == NodeDiaphindex[node2])
                {
                    LMMatrix[i, 0] = 0;
                    LMMatrix[i, 1] = 0;
                    LMMatrix[i, 5] = 0;
                    LMMatrix[i, 6] = 0;
                    LMMatrix[i, 7] = 0;
                    LMMatrix[i, 8] = 0;
                    LMMatrix[i, 12] = 0;
                    LMMatrix[i, 13] = 0;
                }
            }
        }

        #endregion

        #region diaphragm centres of rigidity

        /// <summary>
        /// Computes the centre of rigidity of each assigned diaphragm from probe
        /// loads (TcProbeRatio) applied along x, y and Rz at its master joint.
        /// </summary>
        private void CalculateCR()
        {
            // Indexed by diaphragm number from 1, so slot 0 and unassigned diaphragms stay 0.
            DiaphramCrX = new double[Diaphragms.Number + 1];
            DiaphramCrY = new double[Diaphragms.Number + 1];

            // Q is indexed by equation number - 1, since equations are numbered from 1. It is
            // reused for every probe and cleared after each one, so exactly one load is active per
            // solve.
            double[] Q = new double[NEq];
            double[] r1 = new double[0];
            int jointCR = 0;
            for (int i = 1; i <= Diaphragms.Number; i++)
            {
                if (DisAssigned[i] == 1)
                {
                    // Assumes the master joint's x, y and Rz DOFs have equation numbers; a 0 would
                    // give index -1.
                    jointCR = JointOrder[AnyJointDiaph[i]] - 1;
                    double xc = NodeX[jointCR];
                    double yc = NodeY[jointCR];
                    // Probe 1: force along x at the master; the Rz rotation it produces is kept.
                    Q[IDModifiedMatrix[0, jointCR] - 1] = TcProbeRatio;
                    SolveStiffness(Q, out r1);
                    double Rz = r1[IDModifiedMatrix[5, jointCR] - 1];

                    Q[IDModifiedMatrix[0, jointCR] - 1] = 0;
                    // Probe 2: force along y only, because the x entry was cleared first.
                    Q[IDModifiedMatrix[1, jointCR] - 1] = TcProbeRatio;
                    SolveStiffness(Q, out r1);
                    double MX = r1[IDModifiedMatrix[5, jointCR] - 1];

                    Q[IDModifiedMatrix[0, jointCR] - 1] = 0;
                    Q[IDModifiedMatrix[1, jointCR] - 1] = 0;
                    // Probe 3: moment of -TcProbeRatio about Rz; negating the resulting rotation
                    // gives Mz with the opposite sign.
                    Q[IDModifiedMatrix[5, jointCR] - 1] = -TcProbeRatio;
                    SolveStiffness(Q, out r1);
                    double Mz = -r1[IDModifiedMatrix[5, jointCR] - 1];

                    // Clearing all three entries leaves Q at zero for the next diaphragm.
                    Q[IDModifiedMatrix[0, jointCR] - 1] = 0;
                    Q[IDModifiedMatrix[1, jointCR] - 1] = 0;
                    Q[IDModifiedMatrix[5, jointCR] - 1] = 0;

                    // Force and moment probes have the same magnitude, so each rotation ratio
                    // gives a lever arm measured from the master joint. Example: Rz = 0.002, Mz =
                    // 0.01 and yc = 5 give DiaphramCrY = 5.2.
                    DiaphramCrX[i] = -MX / Mz + xc;
                    DiaphramCrY[i] = Rz / Mz + yc;
                }
            }
        }

        #endregion
    }
}
