/*
 * Runs the modal stage: MassProcedure builds the lumped diagonal mass vector, folding diaphragm
 * joints' in-plane masses onto each diaphragm's master joint, and MassProcedure1 finds mass
 * centres and total masses. For each modal case the solver then computes eigen or Ritz vectors,
 * participation factors, effective mass ratios, static and dynamic participation percentages, and
 * per-mode direction factors. Finally every mode of every case is expanded into joint
 * displacements and nodal forces, each mode in its own result slot. The steps share state through
 * fields such as Mvector, the centres and ModeVectorMatrixALL, so the mass procedures run first
 * and ModalFactorsRatios runs before StaticDynamicRatios.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    partial class AnalysisModel
    {
        private void ModalSolver()
        {
            F.anallyselbl2.Text = "";
            BumpAnalysisProgress();
            F.anallyselbl1.Text = "Mass Procedure";
            // Pumps the Windows message queue so the new label text is painted before the long
            // mass and solver steps begin.
            Application.DoEvents();
            // MassProcedure fills Mvector and the six direction vectors and rewrites NodeMass for
            // diaphragm master joints; every later step reads these.
            MassProcedure();
            MassProcedure1();
            GetCasesModal();
            AllocateGlobalsResultArrays(Globals.CasesNumberAll);
            ResultsBuffersKind = 0;
            // Every per-mode array has a fixed second dimension of 200, so mode indices, and
            // therefore ModesN for any case, must stay below 200.
            Modals.Tsec = new double[Modals.NumberAll, 200];
            Modals.FHertz = new double[Modals.NumberAll, 200];
            Modals.Womega = new double[Modals.NumberAll, 200];
            ModeVectorMatrixALL = new double[Modals.NumberAll, 200, NEq];
            IsStaticCorrectionMode = new bool[Modals.NumberAll, 200];
            Modals.ModalL = new double[Modals.NumberAll, 200, 6];
            Modals.ModalRMass = new double[Modals.NumberAll, 200, 6];
            Modals.SumModalRatio = new double[Modals.NumberAll, 200, 6];
            // Store per-mode Cu modal direction factors; zero until a direction is computed
            Modals.DirectionFactor = new double[Modals.NumberAll, 200, 6];
            // One static and one dynamic participation percentage per modal case, filled by
            // StaticDynamicRatios.
            Modals.staticPratioX = new double[Modals.NumberAll];
            Modals.staticPratioY = new double[Modals.NumberAll];
            Modals.staticPratioZ = new double[Modals.NumberAll];
            Modals.dynamicPratioX = new double[Modals.NumberAll];
            Modals.dynamicPratioY = new double[Modals.NumberAll];
            Modals.dynamicPratioZ = new double[Modals.NumberAll];
            EGforceEX = new double[ElementNumberALL, 12];
           // The load tables get new arrays with ElementNumberALL + 1 rows and PreCheckMaxCases
           // columns, so any load data held in these fields from an earlier stage is discarded
           // once the modal solver starts.
           LoadDDistance1 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDDistance2 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDDistance3 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDDistance4 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDValue1 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDValue2 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDValue3 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDValue4 = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDUniform = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDDirection = new int[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDType = new int[ElementNumberALL + 1, PreCheckMaxCases];
            LoadDNumber = new int[ElementNumberALL + 1];
            LoadPDistance = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadPValue = new double[ElementNumberALL + 1, PreCheckMaxCases];
            LoadPDirection = new int[ElementNumberALL + 1, PreCheckMaxCases];
            LoadPType = new int[ElementNumberALL + 1, PreCheckMaxCases];
            LoadPNumber = new int[ElementNumberALL + 1];


            // Each modal case is solved on its own. EigehOrRitz selects the method: 0 for
            // eigenvectors, 1 for Ritz vectors. Any other value computes no vectors, so that case
            // keeps the zero mode shapes just allocated.
            for (int Modalnumber = 0; Modalnumber < Modals.NumberAll; Modalnumber++)
            {
                if (EigehOrRitz[Modalnumber] == 0)
                    EigenVectors(Modalnumber);

                if (EigehOrRitz[Modalnumber] == 1)
                    RitzVectors(Modalnumber);

                // The ratio steps run directly after this case's vectors because they read
                // ModeVectorMatrixALL, Modals.Womega and ModalL for this ModalNumber only.
                // StaticDynamicRatios reads ModalL and SumModalRatio, so it must follow
                // ModalFactorsRatios.
                ModalFactorsRatios(Modalnumber);
                StaticDynamicRatios(Modalnumber);
            }

            AllocateGlobalsResultArrays(Globals.CasesNumberAll);
            ResultsBuffersKind = 0;
            // selectedLoadDPattern is a running slot index across all cases and modes. It starts
            // at -1 so the first increment gives 0. For example, cases with 3 and 2 modes use
            // slots 0 to 2 and then 3 to 4.
            selectedLoadDPattern = -1;
            for (int Modalnumber = 0; Modalnumber < Modals.NumberAll; Modalnumber++)
            {
                // A null or short ModesN gives zero modes for that case instead of an exception.
                int NumberOfModes = (Modals.ModesN != null && Modalnumber < Modals.ModesN.Length) ? Modals.ModesN[Modalnumber] : 0;
                for (int Mode = 0; Mode < NumberOfModes; Mode++)
                {
                    selectedLoadDPattern++;
                    // The result slot for the new index is ensured before this mode is expanded
                    // into joint results.
                    EnsureGlobalsResultSlot(selectedLoadDPattern);
                    ModalDisplacement(Modalnumber, Mode);
                }
            }

        }

        /// <summary>
        /// Builds the diagonal of the lumped mass matrix in Mvector, one entry per equation, and
        /// then splits it into six direction vectors. Equation numbers come from IDModifiedMatrix,
        /// which is 1-based, with 0 meaning the DOF has no equation. Joints with NodeIsDiaphram
        /// above zero are skipped. A joint on a diaphragm keeps its own uz, rx and ry masses. Its
        /// ux, uy and rz masses, plus the rotational inertia from its in-plane offset, are added
        /// onto the diaphragm's master joint.
        /// </summary>
        private void MassProcedure()
        {
            Mvector = new double[NEq];
            MvectorX = new double[NEq]; // mode vector multiplied by mass matrix
            MvectorY = new double[NEq];  // mode vector multiplied by mass matrix
            MvectorZ = new double[NEq];  // mode vector multiplied by mass matrix
            MvectorXX = new double[NEq];  // mode vector multiplied by mass matrix
            MvectorYY = new double[NEq]; // mode vector multiplied by mass matrix
            MvectorZZ = new double[NEq]; // mode vector multiplied by mass matrix

            for (int JointNumberIndex = 0; JointNumberIndex < JointNumber; JointNumberIndex++)
            {
                if (NodeIsDiaphram[JointNumberIndex] > 0) { continue; } //no mass procedure for joint on diahphram

                if (NodeDiaphindex[JointNumberIndex] == 0) //not on diaphram.
                {
                    for (int Component = 0; Component < 6; Component++)
                    {
                        if (IDModifiedMatrix[Component, JointNumberIndex] > 0)
                        {
                            int equationNumber = IDModifiedMatrix[Component, JointNumberIndex] - 1; //from Index start 1 to start 0
                            Mvector[equationNumber] = NodeMass[JointNumberIndex, Component];  //in direction X only ux is calculated, Y uy ... Rz uz
                            // A zero mass is replaced by the small floor TcAbsFloorN so the
                            // diagonal has no zero entries.
                            if (Mvector[equationNumber] == 0.0) Mvector[equationNumber] = TcAbsFloorN;
                        }
                    }
                }//not on diaphram


                if (NodeDiaphindex[JointNumberIndex] > 0) //on diaphram
                {
                    //uz, rx and ry directions
                    for (int Component = 2; Component < 5; Component++)
                    {
                        if (IDModifiedMatrix[Component, JointNumberIndex] > 0)
                        {
                            int equationNumber = IDModifiedMatrix[Component, JointNumberIndex] - 1; //from Index start 1 to start 0
                            Mvector[equationNumber] = NodeMass[JointNumberIndex, Component];  //in direction X only ux is calculated, Y uy ... Rz uz
                            if (Mvector[equationNumber] == 0.0) Mvector[equationNumber] = TcAbsFloorN;
                        }
                    }
                    // Condensed DOFs: no independent equations, so no Mvector stamp.

                    //masss contribution
                    for (int Component = 0; Component < 6; Component++)
                    {
                        if (Component == 2 || Component == 3 || Component == 4) continue;
                        {
                            // Master joint of this diaphragm: AnyJointDiaph maps the diaphragm
                            // index to a joint and JointOrder gives its 1-based position, which
                            // the -1 turns into a 0-based joint index.
                            int JointOnDiaph = JointOrder[AnyJointDiaph[NodeDiaphindex[JointNumberIndex]]] - 1;
                            double JointDiaphx = NodeX[JointOnDiaph];
                            double JointDiaphy = NodeY[JointOnDiaph];
                            double DistDiaphx = NodeX[JointNumberIndex] - JointDiaphx;
                            double DistDiaphy = NodeY[JointNumberIndex] - JointDiaphy;
                            double DistDiaphx2 = DistDiaphx * DistDiaphx;
                            double DistDiaphy2 = DistDiaphy * DistDiaphy;


                            //mass contribution
                            int equationNumber1 = IDModifiedMatrix[Component, JointOnDiaph] - 1;

                            //x

                            if (Component == 0)
                            {                       
                            // An X mass m at y offset dy from the master adds m to the master's ux
                            // and m*dy^2 to its rz. For example, m = 5 and dy = 3 add 5 and 45.
                            Mvector[equationNumber1] = Mvector[equationNumber1] + NodeMass[JointNumberIndex, Component];
                            int equationNumberJointRZ = IDModifiedMatrix[5, JointOnDiaph] - 1; //from Index start 1 to start 0                    
                            Mvector[equationNumberJointRZ] = Mvector[equationNumberJointRZ] + NodeMass[JointNumberIndex, Component] * DistDiaphy2;
                            // The running master totals are written back into NodeMass. After this
                            // procedure, NodeMass of a master joint holds the accumulated Mvector
                            // entries instead of its own input mass.
                            NodeMass[JointOnDiaph, Component] = Mvector[equationNumber1];
                            NodeMass[JointOnDiaph, 5] = Mvector[equationNumberJointRZ];
                            }//x


                            //y
                            if (Component == 1)
                            {
                            Mvector[equationNumber1] = Mvector[equationNumber1] + NodeMass[JointNumberIndex, Component];
                            //rz
                            int equationNumberJointRZ = IDModifiedMatrix[5, JointOnDiaph] - 1; //from Index start 1 to start 0                    
                            // A Y mass uses the x offset instead: m = 5 at dx = 2 adds 20 to the
                            // master's rz.
                            Mvector[equationNumberJointRZ] = Mvector[equationNumberJointRZ] + NodeMass[JointNumberIndex, Component] * DistDiaphx2;
                            NodeMass[JointOnDiaph, Component] = Mvector[equationNumber1];
                            NodeMass[JointOnDiaph, 5] = Mvector[equationNumberJointRZ];
                            }//y


                            //rz
                            if (Component == 5)
                            {                           
                            // A rotary rz mass is added directly, with no offset term.
                            Mvector[equationNumber1] = Mvector[equationNumber1] + NodeMass[JointNumberIndex, Component];
                            NodeMass[JointOnDiaph, Component] = Mvector[equationNumber1];
                            }//rotation
                        }//stoire val in diaph joint
                    }//calculate mass
                }//on diaph
            }//joint number

            // Any equation still at zero gets the floor value. Each entry is then copied into the
            // direction vector chosen by NEqDOF, which is indexed from 1 and holds codes 0 to 5
            // for ux, uy, uz, rx, ry and rz. An equation with any other code lands in no direction
            // vector.
            for (int iEquation = 0; iEquation < NEq; iEquation++)
            {
              if (Mvector[iEquation] == 0.0) Mvector[iEquation] = TcAbsFloorN;
              if (NEqDOF[iEquation + 1] == 0) MvectorX[iEquation] = Mvector[iEquation];
                if (NEqDOF[iEquation + 1] == 1) MvectorY[iEquation] = Mvector[iEquation];
                if (NEqDOF[iEquation + 1] == 2) MvectorZ[iEquation] = Mvector[iEquation];
                if (NEqDOF[iEquation + 1] == 3) MvectorXX[iEquation] = Mvector[iEquation];
                if (NEqDOF[iEquation + 1] == 4) MvectorYY[iEquation] = Mvector[iEquation];
                if (NEqDOF[iEquation + 1] == 5) MvectorZZ[iEquation] = Mvector[iEquation];
            }//assemble mass matrix diagonal
        }//mass procedure



        /// <summary>
        /// For each translational direction, computes the centre of the masses acting in that
        /// direction. It then computes the total masses Mtotalx to Mtotalz and the rotational
        /// inertias Mtotalxx to Mtotalzz about those centres. Only joints with NodeMassindex 1
        /// count, and joints with NodeIsDiaphram above zero are skipped. Free joints contribute
        /// only on DOFs that have an equation, while diaphragm joints always add all three
        /// translational masses. A direction with zero total mass keeps its centre at 0.
        /// </summary>
        private void MassProcedure1() // not on diaphram elements and diaphram center of mass
        {
            ycMx = 0.0; zcMx = 0.0;
            xcMy = 0.0; zcMy = 0.0;
            xcMz = 0.0; ycMz = 0.0;
            double sumXMass = 0.0, sumXMassY = 0.0, totalMassX = 0.0;
            double sumYMass = 0.0, sumYMassZ = 0.0, totalMassY = 0.0;
            double sumZMass = 0.0, sumZMassX = 0.0, totalMassZ = 0.0;

            // Centre example: X masses 2 at y = 0 and 6 at y = 4 give sumXMass = 24, totalMassX =
            // 8 and ycMx = 3.
            for (int JOINTNUMBER1 = 0; JOINTNUMBER1 < JointNumber; JOINTNUMBER1++)
                {
                    double NodeXY = NodeX[JOINTNUMBER1];
                    double NodeYX = NodeY[JOINTNUMBER1];
                    double NodeZY = NodeZ[JOINTNUMBER1];

                     if (NodeIsDiaphram[JOINTNUMBER1] > 0) { continue; }


                    if (NodeMassindex[JOINTNUMBER1] == 1) //this is a joint with nonzero mass at least in one direction.
                    {
                        double massJointNUMBER1X = NodeMass[JOINTNUMBER1, 0];
                        double massJointNUMBER1Y = NodeMass[JOINTNUMBER1, 1];
                        double massJointNUMBER1Z = NodeMass[JOINTNUMBER1, 2];
                        sumXMass += massJointNUMBER1X * NodeYX; sumXMassY += massJointNUMBER1X * NodeZY;
                        sumYMass += massJointNUMBER1Y * NodeXY; sumYMassZ += massJointNUMBER1Y * NodeZY;
                        sumZMass += massJointNUMBER1Z * NodeXY; sumZMassX += massJointNUMBER1Z * NodeYX;
                        totalMassX += massJointNUMBER1X; totalMassY += massJointNUMBER1Y; totalMassZ += massJointNUMBER1Z;
                    }
                 }

            // Mass-weighted center coordinates. For a single-mass-joint structure the sum equals
            // that joint's coordinate, so the center is the joint itself.
            if (totalMassX > 0.0) { ycMx = sumXMass / totalMassX; zcMx = sumXMassY / totalMassX; }
            if (totalMassY > 0.0) { xcMy = sumYMass / totalMassY; zcMy = sumYMassZ / totalMassY; }
            if (totalMassZ > 0.0) { xcMz = sumZMass / totalMassZ; ycMz = sumZMassX / totalMassZ; }



            int eqN = NEq;


            Mtotalx = 0.0;
            Mtotaly = 0.0;
            Mtotalz = 0.0;
            Mtotalxx = 0.0;
            Mtotalyy = 0.0;
            Mtotalzz = 0.0;

            double x, y, z;
            double distx, disty, distz;
            double jointMassx, jointMassy, jointMassz;
            double ixx;
            double iyy;
            double izz;
            x = 0;
            y = 0;
            z = 0;
            distx = 0.0;
            disty = 0.0;
            distz = 0.0;
            ixx = 0.0;
            iyy = 0.0;
            izz = 0.0;
          


           
            for (int JointNumberIndex = 0; JointNumberIndex < JointNumber; JointNumberIndex++)
            {

                if (NodeIsDiaphram[JointNumberIndex] > 0) { continue; }

                x = NodeX[JointNumberIndex];
                y = NodeY[JointNumberIndex];
                z = NodeZ[JointNumberIndex];
                // Lever arms: distx and disty are the y and z offsets from the X-mass centre.
                // distz and distx2 are the x and z offsets from the Y-mass centre. disty2 and
                // distz2 are the x and y offsets from the Z-mass centre.
                distx = y - ycMx;//for Mx
                disty = z - zcMx;
                distz = x - xcMy;//for My
                double distx2 = z - zcMy;
                double disty2 = x - xcMz;//for Mz
                double distz2 = y - ycMz;

                // Reset for each joint so that a translation without an equation adds zero mass to
                // the inertia terms below.
                jointMassx = 0;
                jointMassy = 0;
                jointMassz = 0;

                if (NodeMassindex[JointNumberIndex] == 1)
                {

                    if (NodeDiaphindex[JointNumberIndex] == 0)//not on diaphram
                    {
                        if (IDModifiedMatrix[0, JointNumberIndex] > 0)
                        {
                            jointMassx = NodeMass[JointNumberIndex, 0];
                            Mtotalx = Mtotalx + jointMassx;
                        }

                        if (IDModifiedMatrix[1, JointNumberIndex] > 0)
                        {
                            jointMassy = NodeMass[JointNumberIndex, 1];
                            Mtotaly = Mtotaly + jointMassy;
                        }

                        if (IDModifiedMatrix[2, JointNumberIndex] > 0)
                        {
                            jointMassz = NodeMass[JointNumberIndex, 2];
                            Mtotalz = Mtotalz + jointMassz;
                        }

                        if (IDModifiedMatrix[3, JointNumberIndex] > 0) //rotation masses
                        {
                            // Inertia about X is the Z mass times its y lever squared, plus the Y
                            // mass times its z lever squared, plus the joint's own rx mass. For
                            // example, mz = 2 at a y offset of 3 gives 18 plus the rx mass.
                            ixx = jointMassz * distz2 * distz2 + jointMassy * distx2 * distx2 + NodeMass[JointNumberIndex, 3];
                            Mtotalxx = Mtotalxx + ixx;
                        }

                        if (IDModifiedMatrix[4, JointNumberIndex] > 0) //rotation masses
                        {
                            // Inertia about Y uses the X mass on its z lever and the Z mass on its
                            // x lever, plus the ry mass.
                            iyy = jointMassx * disty * disty + jointMassz * disty2 * disty2 + NodeMass[JointNumberIndex, 4];
                            Mtotalyy = Mtotalyy + iyy;
                        }

                        if (IDModifiedMatrix[5, JointNumberIndex] > 0) //rotation masses
                        {
                            // Inertia about Z uses the X mass on its y lever and the Y mass on its
                            // x lever, plus the rz mass.
                            izz = jointMassx * distx * distx + jointMassy * distz * distz + NodeMass[JointNumberIndex, 5];
                            Mtotalzz = Mtotalzz + izz;
                        }

                    }//not on diaphram

                    if (NodeDiaphindex[JointNumberIndex] > 0) //on diaphram
                    {

                        int JointOnDiaph = JointOrder[AnyJointDiaph[NodeDiaphindex[JointNumberIndex]]] - 1;
                        int equationNumberJointY = IDModifiedMatrix[0, JointOnDiaph] - 1;
                        int equationNumberJointX = IDModifiedMatrix[1, JointOnDiaph] - 1;
                        int equationNumberJointRZ = IDModifiedMatrix[5, JointOnDiaph] - 1;
                        double JointDiaphx = NodeX[JointOnDiaph];
                        double JointDiaphy = NodeY[JointOnDiaph];
                        double JointDiaphz = NodeZ[JointOnDiaph];
                        double distDiaph1 = x - JointDiaphx;
                        double distDiaph2 = y - JointDiaphy;
                        double distDiaph3 = z - JointDiaphz;
                        // Diaphragm joints take all three translational masses without checking
                        // IDModifiedMatrix.
                        jointMassx = NodeMass[JointNumberIndex, 0];
                        jointMassy = NodeMass[JointNumberIndex, 1];
                        jointMassz = NodeMass[JointNumberIndex, 2];
                        // Reset so each rotational term adds zero when its condition below is
                        // false.
                        ixx = 0.0;
                        iyy = 0.0;
                        izz = 0.0;

                        if (IDModifiedMatrix[3, JointNumberIndex] > 0) //rotation masses
                        {
                            ixx = jointMassz * distz2 * distz2 + jointMassy * distx2 * distx2 + NodeMass[JointNumberIndex, 3];
                        }

                        if (IDModifiedMatrix[4, JointNumberIndex] > 0) //rotation masses
                        {
                            iyy = jointMassx * disty * disty + jointMassz * disty2 * disty2 + NodeMass[JointNumberIndex, 4];
                        }

                        // The rz inertia counts only when the joint's rz is not fixed or the joint
                        // has a spring.
                        if (NodeFixRZ[JointNumberIndex] == 0 || NodeSpring[JointNumberIndex] != 0)
                        {
                            izz = jointMassx * distx * distx + jointMassy * distz * distz + NodeMass[JointNumberIndex, 5];
                        }
                        Mtotalx = Mtotalx + jointMassx;
                        Mtotaly = Mtotaly + jointMassy;
                        Mtotalz = Mtotalz + jointMassz;
                        Mtotalxx = Mtotalxx + ixx;
                        Mtotalyy = Mtotalyy + iyy;
                        Mtotalzz = Mtotalzz + izz;

                    }//on diaph
                }//massindex=1
            }//joint number
        }//mass procedure 1

        /// <summary>
        /// Delegates to the sparse Ritz solver, the same as RitzVectors.
        /// </summary>
        private void RitzVectors11(int ModalNo)
        {
            RitzVectorsSparse(ModalNo);
        }
        /// <summary>
        /// Ritz path, used for cases with EigehOrRitz equal to 1.
        /// </summary>
        private void RitzVectors(int ModalNo)
        {
            RitzVectorsSparse(ModalNo);
        }
        /// <summary>
        /// Eigen path, used for cases with EigehOrRitz equal to 0; it delegates to the sparse
        /// subspace solver.
        /// </summary>
        private void EigenVectors(int ModalNo)
        {
            EigenVectorsSparseSubspace(ModalNo);
        }
        private void EigenStaticCorrection00(int ModalNo)//subspace method
        {
        }
        private void EigenStaticCorrection(int ModalNo)//subspace method
        {
        }
        private void EigenStaticCorrection11(int ModalNo)//subspace method
        {
        }
        /// <summary>
        /// Builds six influence vectors over the equations, one for a unit ground motion in each
        /// translation and rotation. Translational entries are -1. Rotations about the mass centres
        /// from MassProcedure1 give lever-arm entries, so MassProcedure1 must run first. An
        /// equation is filled only when its node has positive mass in that equation's own
        /// direction; all other entries stay zero.
        /// </summary>
        private void UnitAcceleration()
        {
            int n = NEq;
            UinitIx = new double[n];
            UinitIy = new double[n];
            UinitIz = new double[n];
            UinitIxx = new double[n];
            UinitIyy = new double[n];
            UinitIzz = new double[n];

            for (int i = 0; i < n; i++)
            {
                // NEqNode and NEqDOF are indexed from 1, hence i + 1.
                int nNode = NEqNode[i + 1];

                double x = NodeX[nNode];
                double y = NodeY[nNode];
                double z = NodeZ[nNode];
                double xm = NodeMass[nNode, 0];
                double ym = NodeMass[nNode, 1];
                double zm = NodeMass[nNode, 2];
                double xxm = NodeMass[nNode, 3];
                double yym = NodeMass[nNode, 4];
                double zzm = NodeMass[nNode, 5];

                // Example: a ux equation at y = 5 and z = 3, with ycMx = 2 and zcMx = 1, gives Ix
                // = -1, Iyy = -2 and Izz = 3.
                if ((xm > 0.0) & NEqDOF[i + 1] == 0)
                {
                    UinitIx[i] = -1.0;
                    UinitIyy[i] = -(z - zcMx);
                    UinitIzz[i] = y - ycMx;
                }

                if ((ym > 0.0) & NEqDOF[i + 1] == 1)
                {
                    UinitIy[i] = -1.0;
                    UinitIxx[i] = z - zcMy;
                    UinitIzz[i] = -(x - xcMy);
                }

                if ((zm > 0.0) & NEqDOF[i + 1] == 2)
                {
                    UinitIz[i] = -1.0;
                    UinitIxx[i] = -(y - ycMz);
                    UinitIyy[i] = x - xcMz;
                }

                // A rotational DOF gets -1 in its own rotation vector only.
                if ((xxm > 0.0) & NEqDOF[i + 1] == 3) UinitIxx[i] = -1.0;
                if ((yym > 0.0) & NEqDOF[i + 1] == 4) UinitIyy[i] = -1.0;
                if ((zzm > 0.0) & NEqDOF[i + 1] == 5) UinitIzz[i] = -1.0;
            }
        }

        /// <summary>
        /// Splits one mode into fractions for X, Y, Z and RZ, stored in slots 0, 1, 2 and 5; slots
        /// 3 and 4 stay zero. Each story is treated as a rigid body. For each story, the method
        /// takes the mass-weighted mean displacements and a rotation about the story's mass centre,
        /// then weighs each by its mass or polar inertia. The four results are normalised so they
        /// sum to 1.
        /// </summary>
        private void StoreModalDirectionFactors(int modalNo, int mode)
        {
            // Cleared first, so every early return leaves zeros instead of values from a previous
            // call.
            for (int d = 0; d < 6; d++) Modals.DirectionFactor[modalNo, mode, d] = 0.0;
            if (JointNumber <= 0 || NodeMass == null || NodeX == null || NodeY == null || NodeZ == null) return;
            if (ModeVectorMatrixALL == null || IDModifiedMatrix == null) return;

            int nS;
            int[] storyOf = BuildModalStoryGroups(out nS);
            if (nS <= 0) return;

            double[] sumMx = new double[nS], sumMy = new double[nS], sumMz = new double[nS], sumMxY = new double[nS], sumMyX = new double[nS];
            double[] sumMxPhi = new double[nS], sumMyPhi = new double[nS], sumMzPhi = new double[nS];

            for (int joint = 0; joint < JointNumber; joint++)
            {
                if (IsDiaphragmCenterJoint(joint)) continue;
                int g = storyOf[joint];
                double mx = NodeMass[joint, 0], my = NodeMass[joint, 1], mz = NodeMass[joint, 2];
                // Joints with no translational mass and no rz mass are left out of every sum.
                if (mx == 0.0 && my == 0.0 && mz == 0.0 && NodeMass[joint, 5] == 0.0) continue;
                sumMx[g] += mx;
                sumMy[g] += my;
                sumMz[g] += mz;
                sumMxY[g] += mx * NodeY[joint];
                sumMyX[g] += my * NodeX[joint];
                sumMxPhi[g] += mx * ModalJointPhi(modalNo, mode, joint, 0);
                sumMyPhi[g] += my * ModalJointPhi(modalNo, mode, joint, 1);
                sumMzPhi[g] += mz * ModalJointPhi(modalNo, mode, joint, 2);
            }

            double dx = 0.0, dy = 0.0, dz = 0.0, drz = 0.0;
            for (int g = 0; g < nS; g++)
            {
                // Each centre uses the masses of its own direction: yc comes from X masses and xc
                // from Y masses. A story with no mass in that direction gives 0.
                double yc = sumMx[g] > 0.0 ? sumMxY[g] / sumMx[g] : 0.0;
                double xc = sumMy[g] > 0.0 ? sumMyX[g] / sumMy[g] : 0.0;
                double phiXc = sumMx[g] > 0.0 ? sumMxPhi[g] / sumMx[g] : 0.0;
                double phiYc = sumMy[g] > 0.0 ? sumMyPhi[g] / sumMy[g] : 0.0;
                double phiZc = sumMz[g] > 0.0 ? sumMzPhi[g] / sumMz[g] : 0.0;

                double storyPolarIy = 0.0, storyCouplingS = 0.0;
                for (int joint = 0; joint < JointNumber; joint++)
                {
                    if (storyOf[joint] != g || IsDiaphragmCenterJoint(joint)) continue;
                    // Here mz is the rotary rz mass NodeMass[joint, 5], not the Z mass. dxRel is
                    // the y offset and dyRel the x offset.
                    double mx = NodeMass[joint, 0], my = NodeMass[joint, 1], mz = NodeMass[joint, 5];
                    if (mx == 0.0 && my == 0.0 && mz == 0.0) continue;
                    double dxRel = NodeY[joint] - yc, dyRel = NodeX[joint] - xc;
                    storyPolarIy += mx * dxRel * dxRel + my * dyRel * dyRel + mz;
                    storyCouplingS += my * dyRel * ModalJointPhi(modalNo, mode, joint, 1)
                                      - mx * dxRel * ModalJointPhi(modalNo, mode, joint, 0)
                                      + mz * ModalJointPhi(modalNo, mode, joint, 5);
                }
                // Story rotation is the coupling divided by the polar inertia. A story whose
                // inertia is at or below MechPivotTol contributes no rotation.
                double paramRz = storyPolarIy > MechPivotTol ? storyCouplingS / storyPolarIy : 0.0;

                // Each term is a mass times a mean displacement squared. For example, a story X
                // mass of 10 with phiXc = 0.2 adds 0.4.
                dx += sumMx[g] * phiXc * phiXc;
                dy += sumMy[g] * phiYc * phiYc;
                dz += sumMz[g] * phiZc * phiZc;
                drz += storyPolarIy * paramRz * paramRz;
            }

            // Normalising example: dx = 3, dy = 1 and dz = drz = 0 give fractions of 0.75 and
            // 0.25. A total at or below 1e-30 leaves all fractions at zero.
            double total = dx + dy + dz + drz;
            if (total <= 1e-30) return;
            double inv = 1.0 / total;
            Modals.DirectionFactor[modalNo, mode, 0] = dx * inv;
            Modals.DirectionFactor[modalNo, mode, 1] = dy * inv;
            Modals.DirectionFactor[modalNo, mode, 2] = dz * inv;
            Modals.DirectionFactor[modalNo, mode, 5] = drz * inv;
        }

        private bool IsDiaphragmCenterJoint(int joint)
        {
            // True only for an in-range joint whose NodeIsDiaphram flag is positive. A null array
            // or an out-of-range index gives false.
            return NodeIsDiaphram != null && joint >= 0 && joint < NodeIsDiaphram.Length && NodeIsDiaphram[joint] > 0;
        }

        // Story groups from floor levels: each joint joins the nearest story level within 20 mm;
        // elevations matching no level start a new group.
        private int[] BuildModalStoryGroups(out int nS)
        {
            System.Collections.Generic.List<double> levels = new System.Collections.Generic.List<double>();
            // The bridge is asked for levels 0 to storyNr inclusive. A level within 0.001 of one
            // already kept is dropped as a duplicate.
            int storyNr = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers();
            for (int s = 0; s <= storyNr; s++)
            {
                double lvl = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(s);
                bool dup = false;
                for (int l = 0; l < levels.Count; l++) { if (Math.Abs(levels[l] - lvl) <= 0.001) { dup = true; break; } }
                if (!dup) levels.Add(lvl);
            }

            int[] storyOf = new int[JointNumber];
            for (int joint = 0; joint < JointNumber; joint++)
            {
                double z = NodeZ[joint];
                int best = -1;
                // On a tie, the later level wins because the test uses <=.
                double bestd = 0.020;
                for (int ls = 0; ls < levels.Count; ls++)
                {
                    double d = Math.Abs(levels[ls] - z);
                    if (d <= bestd) { bestd = d; best = ls; }
                }
                if (best < 0)
                {
                    for (int ls = 0; ls < levels.Count; ls++)
                    {
                        if (Math.Abs(levels[ls] - z) <= 0.010) { best = ls; break; }
                    }
                    // An unmatched elevation becomes a new level at the end of the list, so later
                    // joints near it join the same group. For example, with levels 0 and 3, a
                    // joint at 1.5 starts group 2, and a joint at 1.51 then joins it.
                    if (best < 0) { best = levels.Count; levels.Add(z); }
                }
                storyOf[joint] = best;
            }
            // nS counts every level, including those added from joint elevations, so every storyOf
            // value is below nS.
            nS = levels.Count;
            return storyOf;
        }

        /// <summary>
        /// Returns the mode-shape value of one joint DOF. If the DOF has its own equation, the
        /// value is read directly. Otherwise only ux, uy and rz are rebuilt from the diaphragm
        /// master by rigid in-plane motion. An invalid index, a missing array, a DOF with no
        /// source, or the master itself gives 0. A master DOF without an equation counts as 0.
        /// </summary>
        private double ModalJointPhi(int modalNo, int mode, int joint, int dof)
        {
            if (joint < 0 || joint >= JointNumber || dof < 0 || dof > 5) return 0.0;
            int eq = IDModifiedMatrix[dof, joint];
            if (eq > 0 && eq - 1 < NEq) return ModeVectorMatrixALL[modalNo, mode, eq - 1];
            if ((dof != 0 && dof != 1 && dof != 5) || NodeDiaphindex == null || joint >= NodeDiaphindex.Length) return 0.0;
            int diaphIndex = NodeDiaphindex[joint];
            if (diaphIndex <= 0 || AnyJointDiaph == null || diaphIndex >= AnyJointDiaph.Length) return 0.0;
            int anyJoint = AnyJointDiaph[diaphIndex];
            if (anyJoint <= 0 || JointOrder == null || anyJoint >= JointOrder.Length) return 0.0;
            int master = JointOrder[anyJoint] - 1;
            if (master == joint || master < 0 || master >= JointNumber) return 0.0;
            int masterUx = IDModifiedMatrix[0, master], masterUy = IDModifiedMatrix[1, master], masterRz = IDModifiedMatrix[5, master];
            double ux = masterUx > 0 && masterUx - 1 < NEq ? ModeVectorMatrixALL[modalNo, mode, masterUx - 1] : 0.0;
            double uy = masterUy > 0 && masterUy - 1 < NEq ? ModeVectorMatrixALL[modalNo, mode, masterUy - 1] : 0.0;
            double rz = masterRz > 0 && masterRz - 1 < NEq ? ModeVectorMatrixALL[modalNo, mode, masterRz - 1] : 0.0;
            double dx = NodeX[joint] - NodeX[master], dy = NodeY[joint] - NodeY[master];
            // Example: master ux = 0.1, uy = 0 and rz = 0.01, with a joint offset of dx = 2 and dy
            // = 3, give ux = 0.1 - 0.03 = 0.07 and uy = 0.02.
            if (dof == 0) return ux - dy * rz;
            if (dof == 1) return uy + dx * rz;
            return rz;
        }

        /// <summary>
        /// For each mode of one case, computes the six participation factors L as the sum of phi *
        /// m * influence. It also computes the modal mass as the sum of phi^2 * m, and the
        /// effective mass ratio as L^2 / modal mass / total mass. Ratios accumulate over modes, so
        /// SumModalRatio of the last mode holds the case total.
        /// </summary>
        private void ModalFactorsRatios(int ModalNo)
        {
            // Rebuilt on every call from the current mass centres.
            UnitAcceleration();

            int NumberOfModes = Modals.ModesN[ModalNo];
            double Sumax = 0.0;
            double Sumay = 0.0;
            double Sumaz = 0.0;
            double Sumaxx = 0.0;
            double Sumayy = 0.0;
            double Sumazz = 0.0;
            double Sumacumx = 0.0;
            double Sumacumy = 0.0;
            double Sumacumz = 0.0;
            double Sumacumxx = 0.0;
            double Sumacumyy = 0.0;
            double Sumacumzz = 0.0;
            double Sumphi2 = 0.0;
            double RM1 = 0.0;
            double RM2 = 0.0;
            double RM3 = 0.0;
            double RM4 = 0.0;
            double RM5 = 0.0;
            double RM6 = 0.0;
            double MDR = 0.0;

            for (int Mode = 0; Mode < NumberOfModes; Mode++)
            {

                // Per-mode sums are reset here, while the Sumacum totals carry over from one mode
                // to the next.
                RM1 = 0.0;
                RM2 = 0.0;
                RM3 = 0.0;
                RM4 = 0.0;
                RM5 = 0.0;
                RM6 = 0.0;
                Sumphi2 = 0.0;

                Sumax = 0.0;
                Sumay = 0.0;
                Sumaz = 0.0;
                Sumaxx = 0.0;
                Sumayy = 0.0;
                Sumazz = 0.0;

                for (int equationNumberi = 0; equationNumberi < NEq; equationNumberi++)
                {
                    MDR = ModeVectorMatrixALL[ModalNo, Mode, equationNumberi];
                    Sumax = Sumax + MDR * Mvector[equationNumberi] * UinitIx[equationNumberi];
                    Sumay = Sumay + MDR * Mvector[equationNumberi] * UinitIy[equationNumberi];
                    Sumaz = Sumaz + MDR * Mvector[equationNumberi] * UinitIz[equationNumberi];
                    Sumaxx = Sumaxx + MDR * Mvector[equationNumberi] * UinitIxx[equationNumberi];
                    Sumayy = Sumayy + MDR * Mvector[equationNumberi] * UinitIyy[equationNumberi];
                    Sumazz = Sumazz + MDR * Mvector[equationNumberi] * UinitIzz[equationNumberi];
                    Sumphi2 = Sumphi2 + MDR * MDR * Mvector[equationNumberi];

                }



                // A mode with negligible modal mass gets ratios of 0 instead of a division by
                // zero.
                double inverssumphi2 = Sumphi2 > 1e-30 ? 1.0 / Sumphi2 : 0.0;

                // Example: L = 4, modal mass 2 and Mtotalx = 10 give RM1 = 16 / 2 / 10 = 0.8. The
                // sign of L, which comes from the -1 influence entries, drops out on squaring.
                if (Mtotalx != 0.0) RM1 = Sumax * Sumax * inverssumphi2 / Mtotalx;
                if (Mtotaly != 0.0) RM2 = Sumay * Sumay * inverssumphi2 / Mtotaly;
                if (Mtotalz != 0.0) RM3 = Sumaz * Sumaz * inverssumphi2 / Mtotalz;
                if (Mtotalxx != 0.0) RM4 = Sumaxx * Sumaxx * inverssumphi2 / Mtotalxx;
                if (Mtotalyy != 0.0) RM5 = Sumayy * Sumayy * inverssumphi2 / Mtotalyy;
                if (Mtotalzz != 0.0) RM6 = Sumazz * Sumazz * inverssumphi2 / Mtotalzz;





                Sumacumx = Sumacumx + RM1;
                Sumacumy = Sumacumy + RM2;
                Sumacumz = Sumacumz + RM3;
                Sumacumxx = Sumacumxx + RM4;
                Sumacumyy = Sumacumyy + RM5;
                Sumacumzz = Sumacumzz + RM6;

                Modals.ModalL[ModalNo, Mode, 0] = Sumax;
                Modals.ModalL[ModalNo, Mode, 1] = Sumay;
                Modals.ModalL[ModalNo, Mode, 2] = Sumaz;
                Modals.ModalL[ModalNo, Mode, 3] = Sumaxx;
                Modals.ModalL[ModalNo, Mode, 4] = Sumayy;
                Modals.ModalL[ModalNo, Mode, 5] = Sumazz;

                Modals.ModalRMass[ModalNo, Mode, 0] = RM1;
                Modals.ModalRMass[ModalNo, Mode, 1] = RM2;
                Modals.ModalRMass[ModalNo, Mode, 2] = RM3;
                Modals.ModalRMass[ModalNo, Mode, 3] = RM4;
                Modals.ModalRMass[ModalNo, Mode, 4] = RM5;
                Modals.ModalRMass[ModalNo, Mode, 5] = RM6;

                Modals.SumModalRatio[ModalNo, Mode, 0] = Sumacumx;
                Modals.SumModalRatio[ModalNo, Mode, 1] = Sumacumy;
                Modals.SumModalRatio[ModalNo, Mode, 2] = Sumacumz;
                Modals.SumModalRatio[ModalNo, Mode, 3] = Sumacumxx;
                Modals.SumModalRatio[ModalNo, Mode, 4] = Sumacumyy;
                Modals.SumModalRatio[ModalNo, Mode, 5] = Sumacumzz;

                // Store the per-mode modal direction factors (X/Y/Z/RZ) alongside
                // the participation ratios.
                StoreModalDirectionFactors(ModalNo, Mode);


            }//all modes


        }//modalfactors ratios

        /// <summary>
        /// For each translational direction, compares the modal sum of L^2 / (modal mass * omega^2)
        /// with the static quantity pppx · MvectorX. pppx is obtained from SolveStiffness on the
        /// direction mass vector. The ratio is stored as a percentage in staticPratio. The dynamic
        /// percentage is the last mode's cumulative effective mass ratio times 100. The method
        /// reads ModalL and SumModalRatio from ModalFactorsRatios for the same case.
        /// </summary>
        private void StaticDynamicRatios(int ModalNo)
        {
            int NumberOfModes = Modals.ModesN[ModalNo];
            double SumModalLx = 0.0;
            double SumModalLy = 0.0;
            double SumModalLz = 0.0;
            double sumforx = 0.0;
            double sumfory = 0.0;
            double sumforz = 0.0;
            double Womega = 0.0;
            double Sumacumx = 0.0;
            double Sumacumy = 0.0;
            double Sumacumz = 0.0;

            double x, y, z;
            x = 0.0;
            y = 0.0;
            z = 0.0;
            double[] pppx = new double[NEq];
            double[] pppy = new double[NEq];
            double[] pppz = new double[NEq];
            double[] modvec = new double[NEq];

            SolveStiffness(MvectorX, out pppx);
            SolveStiffness(MvectorY, out pppy);
            SolveStiffness(MvectorZ, out pppz);

            for (int i = 0; i < NumberOfModes; i++)
            {
                Womega = Modals.Womega[ModalNo, i];
                x = Modals.ModalL[ModalNo, i, 0];
                y = Modals.ModalL[ModalNo, i, 1];
                z = Modals.ModalL[ModalNo, i, 2];

                double modalm = 0.0;
                for (int iEqnum = 0; iEqnum < NEq; iEqnum++)
                {
                    modvec[iEqnum] = ModeVectorMatrixALL[ModalNo, i, iEqnum];
                    modalm = modalm + modvec[iEqnum] * modvec[iEqnum] * Mvector[iEqnum];
                }

                // A mode with zero modal mass contributes nothing.
                double invmodalm = modalm > 1e-30 ? 1.0 / modalm : 0.0;

                // Static-correction modes use the Rayleigh quotient (phi^T K phi)/(phi^T M phi)
                // in place of omega^2; dynamic modes keep omega^2.
                double Womega2Eff = Womega * Womega;
                if (ModeIsStaticCorrection(ModalNo, i))
                {
                    double phiKphi = StiffnessInner(modvec, modvec);
                    if (modalm > 1e-30 && phiKphi > 0.0) Womega2Eff = phiKphi / modalm;
                }

                // Modes whose effective omega^2 is not above 1e-30 are left out. For example,
                // omega = 2, L = 6 and modal mass 3 add 36 / 3 / 4 = 3.
                if (Womega2Eff > 1e-30)
                {
                    SumModalLx = SumModalLx + x * x * invmodalm / Womega2Eff;
                    SumModalLy = SumModalLy + y * y * invmodalm / Womega2Eff;
                    SumModalLz = SumModalLz + z * z * invmodalm / Womega2Eff;
                }
            }//for all modes

            for (int iEquationn = 0; iEquationn < NEq; iEquationn++)
            {
                sumforx = sumforx + pppx[iEquationn] * MvectorX[iEquationn];
            }
            for (int iEquationn = 0; iEquationn < NEq; iEquationn++)
            {
                sumfory = sumfory + pppy[iEquationn] * MvectorY[iEquationn];
            }
            for (int iEquationn = 0; iEquationn < NEq; iEquationn++)
            {
                sumforz = sumforz + pppz[iEquationn] * MvectorZ[iEquationn];
            }

            // A zero static quantity gives 0 percent instead of a division by zero.
            SumModalLx = sumforx != 0.0 ? SumModalLx / sumforx * 100.0 : 0.0;
            SumModalLy = sumfory != 0.0 ? SumModalLy / sumfory * 100.0 : 0.0;
            SumModalLz = sumforz != 0.0 ? SumModalLz / sumforz * 100.0 : 0.0;
            // With no modes, the dynamic percentages stay 0.
            if (NumberOfModes > 0)
            {
                Sumacumx = Modals.SumModalRatio[ModalNo, NumberOfModes - 1, 0] * 100.0;
                Sumacumy = Modals.SumModalRatio[ModalNo, NumberOfModes - 1, 1] * 100.0;
                Sumacumz = Modals.SumModalRatio[ModalNo, NumberOfModes - 1, 2] * 100.0;
            }


            Modals.staticPratioX[ModalNo] = SumModalLx;
            Modals.staticPratioY[ModalNo] = SumModalLy;
            Modals.staticPratioZ[ModalNo] = SumModalLz;

            Modals.dynamicPratioX[ModalNo] = Sumacumx;
            Modals.dynamicPratioY[ModalNo] = Sumacumy;
            Modals.dynamicPratioZ[ModalNo] = Sumacumz;





        }//for static dynamic ratios


        /// <summary>
        /// Recomputes only the six participation factors ModalL for one mode, using the current
        /// UinitI vectors, which UnitAcceleration must already have built. ModalRMass and
        /// SumModalRatio are left unchanged.
        /// </summary>
        private void ModalFactors_Ratios_Correct(int ModalNo, int ModeNo)
        {
            double sumaxi = 0.0;
            double sumayi = 0.0;
            double sumazi = 0.0;
            double sumaxxi = 0.0;
            double sumayyi = 0.0;
            double sumazzi = 0.0;
            int NumberOfModesplusone = ModeNo;


            for (int iEquationNumber = 0; iEquationNumber < NEq; iEquationNumber++)
            {
                double modal = ModeVectorMatrixALL[ModalNo, NumberOfModesplusone, iEquationNumber];
                sumaxi = sumaxi + modal * Mvector[iEquationNumber] * UinitIx[iEquationNumber];
                sumayi = sumayi + modal * Mvector[iEquationNumber] * UinitIy[iEquationNumber];
                sumazi = sumazi + modal * Mvector[iEquationNumber] * UinitIz[iEquationNumber];
                sumaxxi = sumaxxi + modal * Mvector[iEquationNumber] * UinitIxx[iEquationNumber];
                sumayyi = sumayyi + modal * Mvector[iEquationNumber] * UinitIyy[iEquationNumber];
                sumazzi = sumazzi + modal * Mvector[iEquationNumber] * UinitIzz[iEquationNumber];
            }

            Modals.ModalL[ModalNo, NumberOfModesplusone, 0] = sumaxi;
            Modals.ModalL[ModalNo, NumberOfModesplusone, 1] = sumayi;
            Modals.ModalL[ModalNo, NumberOfModesplusone, 2] = sumazi;
            Modals.ModalL[ModalNo, NumberOfModesplusone, 3] = sumaxxi;
            Modals.ModalL[ModalNo, NumberOfModesplusone, 4] = sumayyi;
            Modals.ModalL[ModalNo, NumberOfModesplusone, 5] = sumazzi;


        }


        /// <summary>
        /// Expands one mode into joint results. UDispAll gets the mode's displacement for each
        /// joint and DOF, and PNode gets the entries ApplyK produces from the mode vector. The
        /// element force, result and reaction routines are then called. Both arrays are replaced on
        /// every call, so when NEq is zero they stay all zero.
        /// </summary>
        private void ModalDisplacement(int ModalN, int ModeN)
        {
            //shows deormed shape
            UDispAll = new double[6, JointNumber];
            PNode = new double[6, JointNumber];
            if (NEq == 0) return;

            int joint12;
            double JointDiaphx;
            double JointDiaphy;
            double distdiaphx;
            double distdiaphy;

            //read displacements for joints with one node only
            double[] sol = new double[NEq];
            for (int i = 0; i < NEq; i++) sol[i] = ModeVectorMatrixALL[ModalN, ModeN, i];
            double[] accum = new double[NEq];
            ApplyK(sol, accum);

            // The equation index is a running count of DOFs whose IDMatrix is not 1, taken joint
            // by joint and component by component. This works only if equations are numbered in
            // that same order.
            int NodeNumberIndex = -1;
            for (int JointNum = 0; JointNum < JointNumber; JointNum++)
            {
                for (int ICOM = 0; ICOM < 6; ICOM++)
                {
                    if (IDMatrix[ICOM, JointNum] == 1) { continue; }
                    NodeNumberIndex = NodeNumberIndex + 1;
                    UDispAll[ICOM, JointNum] = ModeVectorMatrixALL[ModalN, ModeN, NodeNumberIndex];
                    PNode[ICOM, JointNum] = accum[NodeNumberIndex];
                }//for components

                // Diaphragm DOFs with IDMatrix 1 that are not fixed take the master's rigid
                // motion, as in ModalJointPhi. Their in-plane nodal forces are set to zero.
                if (NodeDiaphindex[JointNum] > 0)//on diaphram
                {
                    joint12 = JointOrder[AnyJointDiaph[NodeDiaphindex[JointNum]]] - 1;

                    JointDiaphx = NodeX[joint12];
                    JointDiaphy = NodeY[joint12];
                    distdiaphx = NodeX[JointNum] - JointDiaphx;
                    distdiaphy = NodeY[JointNum] - JointDiaphy;
                    double dispdiaphx = ModeVectorMatrixALL[ModalN, ModeN, IDModifiedMatrix[0, joint12] - 1];
                    double dispdiaphy = ModeVectorMatrixALL[ModalN, ModeN, IDModifiedMatrix[1, joint12] - 1];
                    double rotationdiaph = ModeVectorMatrixALL[ModalN, ModeN, IDModifiedMatrix[5, joint12] - 1];

                    if (NodeFixX[JointNum] == 0 & IDMatrix[0, JointNum] == 1) UDispAll[0, JointNum] = dispdiaphx - distdiaphy * rotationdiaph;
                    if (NodeFixY[JointNum] == 0 & IDMatrix[1, JointNum] == 1) UDispAll[1, JointNum] = dispdiaphy + distdiaphx * rotationdiaph;
                    if (NodeFixRZ[JointNum] == 0 & IDMatrix[5, JointNum] == 1) UDispAll[5, JointNum] = rotationdiaph;
                    PNode[0, JointNum] = 0.0;
                    PNode[1, JointNum] = 0.0;
                    PNode[5, JointNum] = 0.0;
                }//on diaph
            }//displacements

            //read forces
            calculateelementNodalLocalforces();
            // Called only once UDispAll and PNode have been filled for every joint of this mode.
            AnalysisResults();
            calculateJointsReactions();

        }
    }
}
