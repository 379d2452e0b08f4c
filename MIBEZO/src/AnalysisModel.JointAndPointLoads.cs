/*
 * Turns joint displacements, joint forces and frame point loads for the pattern
 * `selectedLoadDPattern` into the load arrays the frame solver reads. When the native path is off,
 * `ConvertAssignedJointDisplacementToJointLoads` forms K·Δ from the element stiffness matrices
 * `KLineElement_G` and subtracts it from the `JointPower*`/`JointMoment*` arrays. `JointLoad` then
 * copies those arrays into `PNode` by node order, so it must run after the conversion for
 * displacement effects to reach `PNode`. `AppendFrameTemperatureEquivalentPointLoads` adds axial
 * point-load pairs to the shared `LoadP*` arrays. `FramepointLoad` then reads those arrays into
 * fixed-end forces, both summed per element in `ELforceEX` and per load in `ELforceEXP`.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using Newtonsoft.Json;
using MIBEZO.Classes;
using MIBEZO.Core;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Converts assigned joint displacements into the finite-element joint-load
        /// representation used by the frame solver.
        /// </summary>
        private void ConvertAssignedJointDisplacementToJointLoads()
        {
            // The native path returns early, so `ReactSupportDispKd` and `ReactSupportDispPattern`
            // keep whatever values they already held.
            if (NativePrescribedDisplacementEnabled())
            {
                BuildPrescribedDisplacements();
                return;
            }

            // Cleared here so a reaction correction from an earlier pattern is not reused when
            // this pattern has no assigned displacement.
            ReactSupportDispKd = null;
            ReactSupportDispPattern = -1;

            int anyAssignedDisplacement = 0;
            // Joints are numbered from 1 and `JointOrder` maps each one to a 1-based node number,
            // hence the -1. A component is copied only for a DOF restrained in `IDMatrix` or by a
            // fix flag, and rotations are stored negated. Components of free DOFs are not written
            // by this loop.
            for (int i = 1; i <= JointNumber; i++)
            {
                int jointIndex = JointOrder[i] - 1;

                if (IDMatrix[0, jointIndex] == 1 || NodeFixX[jointIndex] == 1)
                    NodeAssignedD[jointIndex, 0] = JointTranslationX[i, selectedLoadDPattern];
                if (IDMatrix[1, jointIndex] == 1 || NodeFixY[jointIndex] == 1)
                    NodeAssignedD[jointIndex, 1] = JointTranslationY[i, selectedLoadDPattern];
                if (IDMatrix[2, jointIndex] == 1 || NodeFixZ[jointIndex] == 1)
                    NodeAssignedD[jointIndex, 2] = JointTranslationZ[i, selectedLoadDPattern];

                if (IDMatrix[3, jointIndex] == 1 || NodeFixRX[jointIndex] == 1)
                    NodeAssignedD[jointIndex, 3] = -JointRotationX[i, selectedLoadDPattern];
                if (IDMatrix[4, jointIndex] == 1 || NodeFixRY[jointIndex] == 1)
                    NodeAssignedD[jointIndex, 4] = -JointRotationY[i, selectedLoadDPattern];
                if (IDMatrix[5, jointIndex] == 1 || NodeFixRZ[jointIndex] == 1)
                    NodeAssignedD[jointIndex, 5] = -JointRotationZ[i, selectedLoadDPattern];

                if (NodeAssignedD[jointIndex, 0] != 0 ||
                    NodeAssignedD[jointIndex, 1] != 0 ||
                    NodeAssignedD[jointIndex, 2] != 0 ||
                    NodeAssignedD[jointIndex, 3] != 0 ||
                    NodeAssignedD[jointIndex, 4] != 0 ||
                    NodeAssignedD[jointIndex, 5] != 0)
                    anyAssignedDisplacement = 1;
            }

            // If every component is zero, the method returns before allocating, so
            // `ReactSupportDispKd` stays null and the pattern stays -1.
            if (anyAssignedDisplacement == 0) return;

            ReactSupportDispKd = new double[JointNumber + 1, 6];
            ReactSupportDispPattern = selectedLoadDPattern;

            // DOFs are numbered node-major: node index j, component i gets 1-based number 6j+i+1.
            // For example, node 2, component 3 gives n=15 in `assignedD` and `IDmatrix[3,2]`=16.
            // Nonzero assigned values are gathered into `Da`, in DOF order. A zero value is
            // treated as not prescribed, since it would add nothing to K·Δ.
            int dofCount = JointNumber * 6;
            var delta = new double[dofCount];
            var assignedD = new double[dofCount];
            int numKnown = 0;

            var Da = new double[dofCount];
            var knownIndex = new int[dofCount];
            var IDmatrix = new int[6, JointNumber];
            int n = 0;
            for (int j = 0; j < JointNumber; j++)
            {
                for (int i = 0; i < 6; i++)
                {
                    assignedD[n] = NodeAssignedD[j, i];
                    if (assignedD[n] != 0)
                    {
                        Da[numKnown] = assignedD[n];
                        knownIndex[numKnown] = n;
                        numKnown++;
                    }

                    n++;
                    IDmatrix[i, j] = n;
                }
            }

            // Maps each element's 12 local DOFs to global 1-based DOF numbers: the first six come
            // from the head node (`ElementInode`) and the last six from the tail node
            // (`ElementJnode`), both 1-based.
            var NCid = new int[ElementNumberALL, 12];
            int head;
            int tail;
            for (int i = 0; i < ElementNumberALL; i++)
            {
                head = ElementInode[i];
                tail = ElementJnode[i];
                for (int k = 0; k < 6; k++)
                    NCid[i, k] = IDmatrix[k, head - 1];
                for (int k = 6; k < 12; k++)
                    NCid[i, k] = IDmatrix[k - 6, tail - 1];
            }

            // Row `ncid` of the global stiffness is built on the fly. Each element is scanned for
            // a local DOF mapped to `ncid`, and that element's stiffness row is scattered into
            // `total`. The `break` leaves the element after its matching local DOF. The cost grows
            // as dofCount × elements × 12.
            var negKdelta = new double[dofCount, numKnown];
            for (int ncid = 1; ncid <= dofCount; ncid++)
            {
                var total = new double[dofCount];
                for (int i = 0; i < ElementNumberALL; i++)
                {
                    for (int j = 0; j < 12; j++)
                    {
                        int k = NCid[i, j];
                        if (k != ncid) continue;
                        for (int k1 = 0; k1 < 12; k1++)
                        {
                            int k2 = NCid[i, k1];
                            total[k2 - 1] += KLineElement_G[i, j, k1];
                        }
                        break;
                    }
                }

                // Only columns of known DOFs are kept, in the same order as `Da`, so
                // `negKdelta[k,c]` equals K[k, `knownIndex[c]`]. These entries carry the stiffness
                // sign. The negation is applied later, when the values are subtracted.
                int knownColumn = 0;
                for (int k = 0; k < dofCount; k++)
                {
                    if (assignedD[k] != 0)
                    {
                        negKdelta[ncid - 1, knownColumn] = total[k];
                        knownColumn++;
                    }
                }
            }

            // `delta[k]` is the k-th entry of K·Δ. `column` starts at -1, so the first DOF lands
            // in `NP[0,0]`, and every sixth DOF wraps to the next row. For example, k=6 gives
            // `ij`=1 and `column`=0. So `NP[node,comp]` equals `delta[6·node+comp]`.
            var NP = new double[JointNumber, 6];
            int ij = 0;
            int column = -1;
            for (int k = 0; k < dofCount; k++)
            {
                double knownDisplacementForce = 0d;
                for (int i = 0; i < numKnown; i++) knownDisplacementForce += negKdelta[k, i] * Da[i];

                delta[k] = knownDisplacementForce;
                if (column < 5)
                {
                    column++;
                }
                else
                {
                    column = 0;
                    ij++;
                }

                NP[ij, column] = delta[k];
            }

            // Subtracting K·Δ moves the prescribed-displacement effect to the load side of K·u =
            // P. `NP` is read by node index through `JointOrder`. Components 3 and 4 go into YY
            // and XX, mirroring `JointLoad`, which reads YY into column 3 and XX into column 4.
            // `ReactSupportDispKd` keeps the un-negated K·Δ per joint in rows 1..`JointNumber`.
            for (int i = 0; i < JointNumber; i++)
            {
                int nodeIdx = JointOrder[i + 1] - 1;
                JointPowerX[i + 1, selectedLoadDPattern] -= NP[nodeIdx, 0];
                JointPowerY[i + 1, selectedLoadDPattern] -= NP[nodeIdx, 1];
                JointPowerZ[i + 1, selectedLoadDPattern] -= NP[nodeIdx, 2];
                JointMomentXX[i + 1, selectedLoadDPattern] -= NP[nodeIdx, 4];
                JointMomentYY[i + 1, selectedLoadDPattern] -= NP[nodeIdx, 3];
                JointMomentZZ[i + 1, selectedLoadDPattern] -= NP[nodeIdx, 5];

                if (ReactSupportDispKd != null && (i + 1) < ReactSupportDispKd.GetLength(0))
                {
                    for (int coordIdx = 0; coordIdx < 6; coordIdx++)
                        ReactSupportDispKd[i + 1, coordIdx] = NP[nodeIdx, coordIdx];
                }
            }
        }

        /// <summary>
        /// Assembles node-load vectors from joint force and moment loads.
        /// </summary>
        private void JointLoad()
        {
            // `PNode` is reallocated on every call, so it holds only the current pattern. Rows are
            // DOF components and columns are node indices. Moments about YY and XX are placed in
            // columns 3 and 4.
            var jointForceMoment = new double[JointNumber, 6];
            PNode = new double[6, JointNumber];

            for (int i = 0; i < JointNumber; i++)
            {
                jointForceMoment[i, 0] = JointPowerX[i + 1, selectedLoadDPattern];
                jointForceMoment[i, 1] = JointPowerY[i + 1, selectedLoadDPattern];
                jointForceMoment[i, 2] = JointPowerZ[i + 1, selectedLoadDPattern];

                jointForceMoment[i, 3] = JointMomentYY[i + 1, selectedLoadDPattern];
                jointForceMoment[i, 4] = JointMomentXX[i + 1, selectedLoadDPattern];
                jointForceMoment[i, 5] = JointMomentZZ[i + 1, selectedLoadDPattern];
            }

            for (int i = 0; i < JointNumber; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    // Loads are added rather than assigned, so they would accumulate if
                    // `JointOrder` sent more than one joint to the same node.
                    PNode[j, JointOrder[i + 1] - 1] += jointForceMoment[i, j];
                }
            }
        }
        /// <summary>
        /// Loads are indexed from 1 per element, leaving slot 0 unused, so the count is the largest
        /// load count (at least 9) plus one. A largest count of 12 gives 13 slots. A null
        /// `LoadPNumber` or all counts ≤ 9 give 10 slots.
        /// </summary>
        private int ELforceEXPSlots()
        {
            int maxLp = 9;
            if (LoadPNumber != null)
            {
                for (int ie = 0; ie < LoadPNumber.Length; ie++)
                    if (LoadPNumber[ie] > maxLp) maxLp = LoadPNumber[ie];
            }
            return maxLp + 1;
        }

        /// <summary>
        /// Any missing array, out-of-range element, null pattern factor, or non-positive E or A
        /// ends the method without changes. `LoadP*` arrays are indexed by the 1-based element
        /// number, while `ElementE` and `ElementA` use the 0-based index.
        /// </summary>
        private void AppendFrameTemperatureEquivalentPointLoads(int elementIndex1Based, Func<int, double> patternFactor)
        {
            if (patternFactor == null) return;
            if (FrameElement == null || elementIndex1Based < 1 || elementIndex1Based > ElementNumberALL) return;
            if (LoadPNumber == null || LoadPValue == null || LoadPDistance == null || LoadPDirection == null || LoadPType == null) return;
            if (ElementE == null || ElementA == null) return;

            StructuralFrameElement el = FrameElement[elementIndex1Based];
            if (el == null || el.TemperatureLoads == null || el.TemperatureLoads.Count == 0) return;

            int e0 = elementIndex1Based - 1;
            if (e0 < 0 || e0 >= ElementE.Length || e0 >= ElementA.Length) return;

            double E = ElementE[e0];
            double A = ElementA[e0];
            if (!(E > 0) || !(A > 0)) return;

            // T sums each temperature load scaled by its pattern factor. Loads with a zero factor
            // are skipped. When `IncludeJointTemperatures` is nonzero, the mean of the two
            // end-joint temperatures is added as well.
            double T = 0.0;
            for (int li = 0; li < el.TemperatureLoads.Count; li++)
            {
                var ltl = el.TemperatureLoads[li];
                if (ltl == null) continue;
                double scale = patternFactor(ltl.PatternIndex);
                if (scale == 0.0) continue;
                T += ltl.UniformTemperatureChange * scale;
                if (ltl.IncludeJointTemperatures != 0)
                {
                    int ji = el.FirstJoint, jj = el.SecondJoint;
                    double ti = StructuralModelAnalysisBridge.GetJointTemperature(ji, ltl.PatternIndex);
                    double tj = StructuralModelAnalysisBridge.GetJointTemperature(jj, ltl.PatternIndex);
                    T += (0.5 * (ti + tj)) * scale;
                }
            }

            if (Math.Abs(T) < 1e-30) return;

            // α comes from the section's material. If either lookup fails, α stays 0 and no load
            // is added.
            double alpha = 0.0;
            if (SectionStoreAccess.TryGetSection(el.Section, out StructuralSection sec) && sec != null &&
                MaterialStoreAccess.TryGetMaterial(sec.Material, out StructuralMaterial mat) && mat != null)
                alpha = mat.ThermalExpansion;
            if (Math.Abs(alpha) < 1e-30) return;

            // Restrained axial force from the temperature change. For example, E=200e6, A=0.01,
            // α=1.2e-5 and T=30 give P = 720.
            double P = E * A * alpha * T;

            int np = LoadPNumber[elementIndex1Based];
            int last = LoadPValue.GetLength(1) - 1;
            // Two free slots are needed, np+1 and np+2, both at most the last column. Otherwise
            // the element is left unchanged.
            if (np + 2 > last) return;

            // The pair −P at relative distance 0 and +P at relative distance 1 is written as axial
            // (direction 0) forces (type 1). In `FramepointLoad` these go wholly to the start and
            // end axial components respectively.
            np++;
            LoadPValue[elementIndex1Based, np] = -P;
            LoadPDistance[elementIndex1Based, np] = 0.0;
            LoadPDirection[elementIndex1Based, np] = 0;
            LoadPType[elementIndex1Based, np] = 1;

            np++;
            LoadPValue[elementIndex1Based, np] = P;
            LoadPDistance[elementIndex1Based, np] = 1.0;
            LoadPDirection[elementIndex1Based, np] = 0;
            LoadPType[elementIndex1Based, np] = 1;

            LoadPNumber[elementIndex1Based] = np;
        }

        /// <summary>
        /// Computes fixed-end equivalent element forces for point loads.
        /// </summary>
        private void FramepointLoad()
        {
            // Both arrays are recreated on each call. `ELforceEX` accumulates every load on an
            // element. `ELforceEXP[e,j,*]` holds only load j's share, so slot 0 stays zero.
            ELforceEX = new double[ElementNumberALL, 12];
            ELforceEXP = new double[ElementNumberALL, ELforceEXPSlots(), 12];
            RLBeginClearLoads();

            double aaa1 = 0.0, aaa2 = 0.0, aaa3 = 0.0, aaa4 = 0.0,
                    aaa5 = 0.0, aaa6 = 0.0, HJD = 0.0;

            int HFX = 0;
            double QLZ = 0.0;
            int QLBS = 0;
            double BZXJL = 0.0, M = 0.0, N = 0.0;

            for (int ieee = 1; ieee <= ElementNumberALL; ieee++)
            {
                // `LoadPDistance` is a fraction of the length. `aaa5` is the distance a from the
                // start node and `aaa6` is b = L − a. `M` and `N` are L² and L³.
                BZXJL = ElementL[ieee - 1];
                M = BZXJL * BZXJL;
                N = BZXJL * BZXJL * BZXJL;

                for (int j = 1; j <= LoadPNumber[ieee]; j++)
                {
                    HJD = LoadPDistance[ieee, j];
                    aaa5 = HJD * BZXJL;
                    aaa6 = (1.0 - HJD) * BZXJL;
                    QLZ = LoadPValue[ieee, j];
                    QLBS = LoadPType[ieee, j];
                    HFX = LoadPDirection[ieee, j];

                    // Axial direction. A force (type 1) splits as Q·b/L to the start and Q·a/L to
                    // the end, in components 0 and 6. Type 2 splits the same way into components 3
                    // and 9. Types other than 1 and 2, and directions other than 0–2, add nothing.
                    if (HFX == 0)
                    {
                        if (QLBS == 1)
                        {
                            aaa1 = QLZ * aaa6 / BZXJL;
                            aaa2 = QLZ * aaa5 / BZXJL;
                            ELforceEX[ieee - 1, 0] += aaa1;
                            ELforceEX[ieee - 1, 6] += aaa2;
                            ELforceEXP[ieee - 1, j, 0] = aaa1;
                            ELforceEXP[ieee - 1, j, 6] = aaa2;
                        }

                        if (QLBS == 2)
                        {
                            aaa3 = QLZ * aaa6 / BZXJL;
                            aaa4 = QLZ * aaa5 / BZXJL;
                            ELforceEX[ieee - 1, 3] += aaa3;
                            ELforceEX[ieee - 1, 9] += aaa4;
                            ELforceEXP[ieee - 1, j, 3] = aaa3;
                            ELforceEXP[ieee - 1, j, 9] = aaa4;
                        }
                    }

                    // Type 1 gives fixed-end shears Q·b²(L+2a)/L³ and Q·a²(L+2b)/L³, and end
                    // moments Q·a·b²/L² and −Q·a²·b/L². For example, Q=10, L=4 at mid-span (a=b=2)
                    // gives shears 5 and 5 and moments 5 and −5.
                    if (HFX == 1)
                    {
                        if (QLBS == 1)
                        {
                            aaa1 = (QLZ * aaa6 * aaa6) * (BZXJL + 2.0 * aaa5) / N;
                            ELforceEX[ieee - 1, 1] += aaa1;
                            ELforceEXP[ieee - 1, j, 1] = aaa1;
                            aaa2 = (QLZ * aaa5 * aaa5) * (BZXJL + 2.0 * aaa6) / N;
                            ELforceEX[ieee - 1, 7] += aaa2;
                            ELforceEXP[ieee - 1, j, 7] = aaa2;
                            aaa3 = (QLZ * aaa6 * aaa6) * aaa5 / M;
                            ELforceEX[ieee - 1, 5] += aaa3;
                            ELforceEXP[ieee - 1, j, 5] = aaa3;
                            aaa4 = (-QLZ * aaa5 * aaa5) * aaa6 / M;
                            ELforceEX[ieee - 1, 11] += aaa4;
                            ELforceEXP[ieee - 1, j, 11] = aaa4;
                        }

                        // Type 2 is a concentrated moment. End shears are ∓Q(a²+b²−4ab−L²)/L³ and
                        // end moments are −Q·b(2a−b)/L² and −Q·a(2b−a)/L². For example, Q=8, L=4,
                        // a=b=2 gives shears 3 and −3 and moments −2 and −2.
                        if (QLBS == 2)
                        {
                            aaa1 = (-QLZ * (aaa5 * aaa5 + aaa6 * aaa6 - 4.0 * aaa5 * aaa6 - M)) / N;
                            ELforceEX[ieee - 1, 2] += aaa1;
                            ELforceEXP[ieee - 1, j, 2] = aaa1;
                            aaa2 = (QLZ * (aaa5 * aaa5 + aaa6 * aaa6 - 4.0 * aaa5 * aaa6 - M)) / N;
                            ELforceEX[ieee - 1, 8] += aaa2;
                            ELforceEXP[ieee - 1, j, 8] = aaa2;
                            aaa3 = (-QLZ * aaa6 * (2.0 * aaa5 - aaa6)) / M;
                            ELforceEX[ieee - 1, 4] += aaa3;
                            ELforceEXP[ieee - 1, j, 4] = aaa3;
                            aaa4 = (-QLZ * aaa5 * (2.0 * aaa6 - aaa5)) / M;
                            ELforceEX[ieee - 1, 10] += aaa4;
                            ELforceEXP[ieee - 1, j, 10] = aaa4;
                        }
                    }

                    // Same magnitudes as direction 1, written to the other transverse components,
                    // 2 and 8 for shear and 4 and 10 for moment. The end-moment signs are swapped:
                    // the first is −Q·a·b²/L² and the second is +Q·a²·b/L².
                    if (HFX == 2)
                    {
                        if (QLBS == 1)
                        {
                            aaa1 = (QLZ * aaa6 * aaa6) * (BZXJL + 2.0 * aaa5) / N;
                            ELforceEX[ieee - 1, 2] += aaa1;
                            ELforceEXP[ieee - 1, j, 2] = aaa1;
                            aaa2 = (QLZ * aaa5 * aaa5) * (BZXJL + 2.0 * aaa6) / N;
                            ELforceEX[ieee - 1, 8] += aaa2;
                            ELforceEXP[ieee - 1, j, 8] = aaa2;
                            aaa3 = (-QLZ * aaa6 * aaa6) * aaa5 / M;
                            ELforceEX[ieee - 1, 4] += aaa3;
                            ELforceEXP[ieee - 1, j, 4] = aaa3;
                            aaa4 = (QLZ * aaa5 * aaa5) * aaa6 / M;
                            ELforceEX[ieee - 1, 10] += aaa4;
                            ELforceEXP[ieee - 1, j, 10] = aaa4;
                        }

                        // The concentrated-moment case writes shears to components 1 and 7 and
                        // moments to 5 and 11. The shear signs are the reverse of direction 1,
                        // while the moment formulas are unchanged.
                        if (QLBS == 2)
                        {
                            aaa1 = (QLZ * (aaa5 * aaa5 + aaa6 * aaa6 - 4.0 * aaa5 * aaa6 - M)) / N;
                            ELforceEX[ieee - 1, 1] += aaa1;
                            ELforceEXP[ieee - 1, j, 1] = aaa1;
                            aaa2 = (-QLZ * (aaa5 * aaa5 + aaa6 * aaa6 - 4.0 * aaa5 * aaa6 - M)) / N;
                            ELforceEX[ieee - 1, 7] += aaa2;
                            ELforceEXP[ieee - 1, j, 7] = aaa2;
                            aaa3 = (-QLZ * aaa6 * (2.0 * aaa5 - aaa6)) / M;
                            ELforceEX[ieee - 1, 5] += aaa3;
                            ELforceEXP[ieee - 1, j, 5] = aaa3;
                            aaa4 = (-QLZ * aaa5 * (2.0 * aaa6 - aaa5)) / M;
                            ELforceEX[ieee - 1, 11] += aaa4;
                            ELforceEXP[ieee - 1, j, 11] = aaa4;
                        }
                    }
                }
            }
        }
    }
}
