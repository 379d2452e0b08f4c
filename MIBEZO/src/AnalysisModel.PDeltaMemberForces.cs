/*
 * Adds P-Δ geometric stiffness to the local 12×12 element matrices and keeps an elastic copy so
 * the terms can be stripped and rebuilt. After a P-Δ solution it recovers shear and moment along
 * the stations of flagged elements and passes the results of interior frame parts to their short
 * end parts. It also has helpers on joint displacements (copy, largest value, largest change),
 * sums of P-Δ source factors, clearing of the scratch P-Δ load pattern, nodal force differences
 * and modal case setup. Everything works on fields of the partial class, so order of calls
 * matters. The elastic snapshot must exist before restoring, PDeltaEffect adds onto whatever
 * matrix is current, and PDeltaMemberForcesPass reads pd* arrays that were filled beforehand and
 * then clears pdSeen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.Classes;
using MIBEZO.Analysis;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// P-Δ post-pass.
        /// </summary>
        private void PDeltaMemberForcesPass()
        {
            // A null pdSeen means no element was flagged, so nothing is recovered. The pd* arrays
            // are indexed by the same 0-based element number as pdSeen.
            if (pdSeen == null) return;

            // done marks elements whose results were already written, so the last loop does not
            // process them a second time.
            bool[] done = new bool[pdSeen.Length];
            // The copies take the corrected tail moments, while pdM22/pdM33 keep the uncorrected
            // values used for the slope and by the last fallback loop.
            double[] newM22 = (double[])pdM22.Clone();
            double[] newM33 = (double[])pdM33.Clone();

            // end-offset corrections
            int frames = StructuralModelAnalysisBridge.GetFrameCount();
            // Each entry is {end-part element g, adjacent element j, half}. The three loops below
            // visit them in the order they were added.
            System.Collections.Generic.List<int[]> pairs = new System.Collections.Generic.List<int[]>();
            for (int f = 1; f <= frames; f++)
            {
                // A frame with fewer than two parts has no end part next to an interior part, so
                // it has no pair.
                int parts = FramePartsN[f];
                if (parts < 2) continue;
                if (RigidLinkMode && RLActiveFrame(f)) continue;
                if (LegacyStubEnd(f, 0) || LegacyStubEnd(f, 1)) continue;
                for (int half = 0; half < 2; half++)
                {
                    // half 0: head
                    // half 1: tail
                    int g = FrameParts[f, half == 0 ? 1 : parts] - 1;
                    int j = FrameParts[f, half == 0 ? 2 : parts - 1] - 1;
                    // A part that maps to a missing or out-of-range element is skipped instead of
                    // indexing pdSeen outside its bounds.
                    if (g < 0 || j < 0||g>= pdSeen.Length ||j>= pdSeen.Length) continue;
                    // Both parts must have been flagged in this pass. The end part must have kind
                    // 1 at the head or kind 2 at the tail, and its neighbour must have kind 0.
                    if (!(pdSeen[g] && pdSeen[j] && pdKind[g] == half + 1 && pdKind[j] == 0)) continue;
                    pairs.Add(new int[] { g, j, half });
                    if (half == 1)
                    {
                        // Only tail pairs get a corrected neighbour moment. Head pairs are only
                        // recorded for the copy step.
                        double ll = pdLL[g];
                        double rf = ElementRigidzonefactor[g];
                        double d = ll * rf;
                        double free = ll - d;
                        // The slope between the two moments is taken over d = ll·rf and extended
                        // back over free = ll − d. Example: ll = 1.0 and rf = 0.4 give d = 0.4 and
                        // free = 0.6. With m33a = 10 and m33b = 14 the slope is 10/0.4… i.e. (14 −
                        // 10)/0.4 = 10, so m33at1 = 10 − 10·0.6 = 4. If either length is 1e-9 or
                        // less the copy keeps the original value.
                        if (d > 1e-9&& free > 1e-9)
                        {
                            // M33 is negated before the line is fitted and negated again when
                            // stored. M22 below is used with its own sign.
                            double m33a = -pdM33[j];
                            double m33b = -pdM33[g];
                            double m33at1 = m33a - (m33b - m33a) / d * free;
                            newM33[j] = -m33at1;
                            double m22a = pdM22[j];
                            double m22b = pdM22[g];
                            newM22[j] = m22a - (m22b - m22a) / d * free;
                        }
                    }
                }
            }

            // Interior parts are recovered first, so the values copied into the end parts below
            // are the updated ones. A part that is j in two pairs is applied only once.
            foreach (int[] pr in pairs)
            {
                int j = pr[1];
                if (!done[j])
                {
                    ApplyPDeltaMemberForces(j, pdNsh[j], pdLen[j], newM22[j], newM33[j]);
                    done[j] = true;
                }
            }

            // The copy writes only the currently selected load pattern.
            int pat = selectedLoadDPattern;
            foreach (int[] pr in pairs)
            {
                int g = pr[0], j = pr[1], half = pr[2];
                // A head part takes station 0 of its neighbour. A tail part takes the neighbour's
                // last station, pdNsh[j].
                int side = (half == 0) ? 0 : pdNsh[j];
                // All six result arrays are copied, so the end part gets the same value at every
                // station.
                double[][,,] arrs = new double[][,,] { ResultValue1, ResultValue2, ResultValue3, ResultValue4, ResultValue5, ResultValue6 };
                for (int R = 0; R < arrs.Length; R++)
                {
                    double[,,] A = arrs[R];
                    if (A == null) continue;
                    // Result arrays use 1-based element rows, hence g + 1 and j + 1. An array that
                    // is too short for either row is left as it is.
                    if (g + 1 >= A.GetLength(0) || j + 1 >= A.GetLength(0)) continue;
                    if (side >= A.GetLength(2)) continue;
                    double v = A[j + 1, pat, side];
                    // Stations 0..pdNsh[g] of the end part are filled, capped at the array's
                    // station count.
                    for (int cc = 0; cc <= pdNsh[g] && cc < A.GetLength(2); cc++)
                        A[g + 1, pat, cc] = v;
                }
                // Marking g done keeps the fallback loop from overwriting the copied values with
                // the part's own recovery.
                done[g] = true;
            }

            // Every flagged element not handled above is recovered with its uncorrected
            // pdM22/pdM33. Every pdSeen entry is then reset, so the next pass starts with no
            // flags.
            for (int k = 0; k < pdSeen.Length; k++)
            {
                if (pdSeen[k] && !done[k]) ApplyPDeltaMemberForces(k, pdNsh[k], pdLen[k], pdM22[k], pdM33[k]);
                pdSeen[k] = false; 
            }
        }

        /// <summary>
        /// Shear V2/V3, moments M2/M3.
        /// </summary>
        private void ApplyPDeltaMemberForces(int k, int nsh, double length, double m22J, double m33J)
        {
            // Nothing is changed unless P-Δ is on, the run is not a beam analysis and the pattern
            // slot check passes.
            if (!(Pdelta.Do != 0 && itIsBeamAnalysis != 1) || ! PatternResultsSlotOk()) return;
            // At least two stations (0 and nsh) are needed.
            if (nsh < 1) return;
            if (ResultValue2 == null || ResultValue3 == null || ResultValue4 == null || ResultValue5 == null) return;
            // use local-action slots
            // N(k,nsh) is left UNTOUCHED.
            if (ResultValue8L == null || ResultValue9L == null) return;   
            if (ResultValue1 == null) return;                         


            // Row r is the 1-based result row of 0-based element k.
            int r = k + 1;
            int pat = selectedLoadDPattern;
            // Stations 0..nsh of row r must fit in ResultValue5 and ResultValue8L. The other
            // arrays are assumed to be at least as large.
            if (r >= ResultValue5.GetLength(0) || nsh >= ResultValue5.GetLength(2)) return;
            if (r >= ResultValue8L.GetLength(0) || nsh >= ResultValue8L.GetLength(2)) return;

            // n counts stations 0..nsh, e.g. nsh = 4 gives five stations.
            int n = nsh + 1; // 0..nsh
            double[] np = new double[n], v2 = new double[n], v3 = new double[n];
            double[] m2 = new double[n];
            double[] mA = new double[n], tj = new double[n];
            double[] id22 = new double[n];
            double knP;   // single end tension 
            for (int s = 0; s < n; s++)
            {
                np[s] = ResultValue5[r, pat, s];
                // v2 is read from ResultValue3 and v3 from ResultValue2. The write-back below uses
                // the same mapping, so each value returns to the array it came from.
                v2[s] = ResultValue3[r, pat, s];
                v3[s] = ResultValue2[r, pat, s];
                m2[s] = ResultValue4[r, pat, s];
                mA[s] = ResultValue8L[r, pat, s];               
                tj[s] = ResultValue9L[r, pat, s];
                // When the stiffness-pass tension is available, every station gets the same value,
                // −pdKgAxialTension[k]. Otherwise each station uses the negated axial result at
                // that station.
                knP = (pdKgAxialTension != null && k < pdKgAxialTension.Length)
                    ? -pdKgAxialTension[k]
                    : -ResultValue1[r, pat, s];          // signed axial indicator
                id22[s] = knP;
            }

            // In rigid-link bow mode the axial value is replaced at every station by the negated
            // tension stored for the rigid arm.
            if (RigidLinkMode && RigidLinkPDeltaBow && pdRLArmP != null && k < pdRLArmP.Length)
            {
                double armTension = -pdRLArmP[k];
                for (int s = 0; s < n; s++) id22[s] = armTension;
            }

            // tjFree stays null unless rigid-link bow mode is on and ResultValue9LR covers this
            // row and station count.
            double[] tjFree = null;
            if (RigidLinkMode && RigidLinkPDeltaBow
                && ResultValue9LR != null
                && r < ResultValue9LR.GetLength(0) && nsh < ResultValue9LR.GetLength(2))
            {
                tjFree = new double[n];
                for (int s = 0; s < n; s++) tjFree[s] = ResultValue9LR[r, pat, s];
            }

            // np, v2, v3 and m2 are written back after this call, so whatever Apply leaves in them
            // becomes the stored result. The last argument is true only when both rigid-link flags
            // are set and tjFree was built.
            FramePDeltaForceRecovery.Apply(np, v2, v3, m2, mA, tj,
                id22, m22J, m33J, length, PDeltaStaXFor(k, n), tjFree,
                RigidLinkMode && RigidLinkPDeltaBow && RigidLinkPDeltaShearUndeformed && tjFree != null);

            for (int s = 0; s < n; s++)
            {
                ResultValue5[r, pat, s] = np[s];
                ResultValue3[r, pat, s] = v2[s];
                ResultValue2[r, pat, s] = v3[s];
                ResultValue4[r, pat, s] = m2[s];
            }

            // final J-end P-delta moments as the frame's end actions.
            ELforce[k, 10] = m22J;
            ELforce[k, 11] = m33J;
            FrameNodeReactionsL[k, 10] = m22J;
            FrameNodeReactionsL[k, 11] = m33J;
        }

        private double[,] CopyUDispAll()
        {
            // Returns a 6 × JointNumber copy. Columns beyond UDispAll's width, or all columns when
            // UDispAll is null, stay zero.
            int n = JointNumber;
            double[,] c = new double[6, n];
            if (UDispAll == null) return c;
            int nn = Math.Min(n, UDispAll.GetLength(1));
            for (int i = 0; i < 6; i++)
                for (int j = 0; j < nn; j++)
                    c[i, j] = UDispAll[i, j];
            return c;
        }

        // Max |u| over all dofs and joints.
        private double MaxAbsUDisp()
        {
            // Returns 0 when UDispAll is null. Columns beyond JointNumber are not scanned.
            double m = 0;
            if (UDispAll == null) return 0;
            int n = Math.Min(JointNumber, UDispAll.GetLength(1));
            for (int i = 0; i < 6; i++)
                for (int j = 0; j < n; j++)
                {
                    double v = Math.Abs(UDispAll[i, j]);
                    if (v > m) m = v;
                }
            return m;
        }

        /// <summary>
        /// Max |current U - prev| over all dofs and joints.
        /// </summary>
        private double MaxAbsUDispDiff(double[,] prev)
        {
            double m = 0;
            if (UDispAll == null || prev == null) return 0;
            // Only columns present in all three sizes are compared. A null current or previous
            // array gives 0, which reads as no change.
            int n = Math.Min(Math.Min(JointNumber, prev.GetLength(1)), UDispAll.GetLength(1));
            for (int i = 0; i < 6; i++)
                for (int j = 0; j < n; j++)
                {
                    double v = Math.Abs(UDispAll[i, j] - prev[i, j]);
                    if (v > m) m = v;
                }
            return m;
        }

        /// <summary>
        /// One-time snapshot of the elastic 12×12 local line stiffness.
        /// </summary>
        private void EnsureElasticLocalStiffnessSnapshot()
        {
            // The snapshot is taken only once while the element count stays the same. Later
            // changes to KLineElement_L0 do not refresh it unless the count changes.
            if (KLineElement_L0Elastic != null && KLineElement_L0Elastic.GetLength(0) == ElementNumberALL)
                return;
            KLineElement_L0Elastic = new double[ElementNumberALL, 12, 12];
            for (int e = 0; e < ElementNumberALL; e++)
                for (int i = 0; i < 12; i++)
                    for (int j = 0; j < 12; j++)
                        KLineElement_L0Elastic[e, i, j] = KLineElement_L0[e, i, j];
        }

        /// <summary>
        /// Restore KLineElement_L0 from the elastic snapshot.
        /// </summary>
        private void RestoreElasticLocalStiffness()
        {
            // Needs the snapshot from EnsureElasticLocalStiffnessSnapshot. A null snapshot would
            // throw here.
            for (int e = 0; e < ElementNumberALL; e++)
                for (int i = 0; i < 12; i++)
                    for (int j = 0; j < 12; j++)
                        KLineElement_L0[e, i, j] = KLineElement_L0Elastic[e, i, j];
        }


        /// <summary>
        /// Modifies the local element stiffness matrix (KLineElement_L0) by adding geometric nonlinear terms
        /// (P-delta effect).
        /// </summary>
        /// <remarks>This method adds the 12by12 geometric stiffness terms driven by the element axial force, including
        /// Timoshenko shear deformation. The updated stiffness matrix reflects geometric nonlinear behavior, which is essential for accurate 
        /// modeling of elements under large deformations or second-order effects</remarks>
        private void PDeltaEffect()
        {
            double u = 0;
            double uj = 0;
            // retained from the last completed (converged) iteration.
            if (pdKgAxialTension == null || pdKgAxialTension.Length != ElementNumberALL)
                pdKgAxialTension = new double[ElementNumberALL];
            for (int i = 0; i < ElementNumberALL; i++)
            {

                u = FrameDisplacementL[i, 0];
                uj = FrameDisplacementL[i, 6];
                double c = RLClearL(i);
                // c is the length returned by RLClearL, and lr is its square, used in the shear
                // and rotation terms.
                double lr = RLClearL(i) * RLClearL(i);
                double axialTerm = ElementE[i] * ElementA[i] * (uj - u) / PDeltaTDen(i, c, lr);
                // TcStiffFactor scales only elements within its length. Elements past its end keep
                // the unscaled term.
                if (TcStiffFactor != null && i < TcStiffFactor.Length) axialTerm *= TcStiffFactor[i];
                // The axial term times c is stored for the rigid-arm case. ApplyPDeltaMemberForces
                // later reads it through pdRLArmP.
                PDeltaRLArmStore(i, axialTerm * c);
                double el = ElementL[i];
                // This tension uses the full ElementL, not PDeltaTDen. An element with length
                // 1e-15 or less gets zero.
                pdKgAxialTension[i] = el > 1e-15 ? ElementE[i] * ElementA[i] * (uj - u) / el : 0;
                if (TcStiffFactor != null && i < TcStiffFactor.Length) pdKgAxialTension[i] *= TcStiffFactor[i];
                // These are shear-flexibility ratios for the two bending planes. A zero shear area
                // or shear modulus sets the ratio to 0 on the next lines, which gives the terms
                // without shear deformation.
                double alpha22 = 12.0 * ElementE[i] * ElementI33[i] / (ElementG[i] * ElementAS22[i] * lr);
                double alpha33 = 12.0 * ElementE[i] * ElementI22[i] / (ElementG[i] * ElementAS33[i] * lr);
                if (ElementAS22[i] == 0 || ElementG[i] == 0) alpha22 = 0;
                if (ElementAS33[i] == 0 || ElementG[i] == 0) alpha33 = 0;
                double alpha22Q = alpha22 * alpha22;
                double alpha33Q = alpha33 * alpha33;
                double alpha22P1 = (1 + alpha22) * (1 + alpha22);
                double alpha33P1 = (1 + alpha33) * (1 + alpha33);
                // Example with alpha22 = 0: the translational diagonal is axialTerm·1.2, the
                // rotational diagonal is axialTerm·2·lr/15, and the rotation coupling is
                // −axialTerm·lr/30.
                double alpha34 = 6.0 / 5.0;

                // GK(1,1) = GK(7,7)
                KLineElement_L0[i, 1, 1] += axialTerm * (alpha34 + 2 * alpha22 + alpha22Q) / alpha22P1;
                // GK(2,2) = GK(8,8)
                KLineElement_L0[i, 2, 2] += axialTerm * (alpha34 + 2 * alpha33 + alpha33Q) / alpha33P1;
                // GK(3,3) = GK(9,9)
                KLineElement_L0[i, 3, 3] += axialTerm * ElementJ[i] / ElementA[i];
                // GK(4,4) = GK(10,10)
                KLineElement_L0[i, 4, 4] += axialTerm * (2 * lr / 15 + lr * alpha33 / 6 + lr * alpha33Q / 12) / alpha33P1;
                // GK(5,5) = GK(11,11)
                KLineElement_L0[i, 5, 5] += axialTerm * (2 * lr / 15 + lr * alpha22 / 6 + lr * alpha22Q / 12) / alpha22P1;
                // The terms use +=, so calling PDeltaEffect twice without
                // RestoreElasticLocalStiffness adds the geometric stiffness twice. Axial dofs 0
                // and 6 get no geometric term.
                KLineElement_L0[i, 7, 7] += axialTerm * (alpha34 + 2 * alpha22 + alpha22Q) / alpha22P1;
                KLineElement_L0[i, 8, 8] += axialTerm * (alpha34 + 2 * alpha33 + alpha33Q) / alpha33P1;
                // The torsional diagonal is the axial term times J/A.
                KLineElement_L0[i, 9, 9] += axialTerm * ElementJ[i] / ElementA[i];
                KLineElement_L0[i, 10, 10] += axialTerm * (2 * lr / 15 + lr * alpha33 / 6 + lr * alpha33Q / 12) / alpha33P1;
                KLineElement_L0[i, 11, 11] += axialTerm * (2 * lr / 15 + lr * alpha22 / 6 + lr * alpha22Q / 12) / alpha22P1;
                // GK(1,5) = GK(5,1)
                KLineElement_L0[i, 1, 5] += axialTerm * (c / 10) / alpha22P1;
                // GK(1,7) = GK(7,1)
                KLineElement_L0[i, 1, 7] += (-axialTerm * (alpha34 + 2 * alpha22 + alpha22Q) / alpha22P1);
                // GK(1,11) = GK(11,1)
                KLineElement_L0[i, 1, 11] += axialTerm * (c / 10) / alpha22P1;
                // GK(2,4) = GK(4,2)
                KLineElement_L0[i, 2, 4] += (-axialTerm * (c / 10) / alpha33P1);
                // GK(2,8) = GK(8,2)
                KLineElement_L0[i, 2, 8] += (-axialTerm * (alpha34 + 2 * alpha33 + alpha33Q) / alpha33P1);
                // GK(2,10) = GK(10,2)
                KLineElement_L0[i, 2, 10] += (-axialTerm * (c / 10) / alpha33P1);
                // GK(3,9) = GK(9,3)
                KLineElement_L0[i, 3, 9] += (-axialTerm * ElementJ[i] / ElementA[i]);
                // GK(4,8) = GK(8,4)
                KLineElement_L0[i, 4, 8] += axialTerm * (c / 10) / alpha33P1;
                // GK(4,10) = GK(10,4)
                KLineElement_L0[i, 4, 10] += (-axialTerm * (lr / 30 + lr * alpha33 / 6 + lr * alpha33Q / 12) / alpha33P1);
                // GK(5,7) = GK(7,5)
                KLineElement_L0[i, 5, 7] += (-axialTerm * (c / 10) / alpha22P1);
                // GK(5,11) = GK(11,5)
                KLineElement_L0[i, 5, 11] += (-axialTerm * (lr / 30 + lr * alpha22 / 6 + lr * alpha22Q / 12) / alpha22P1);
                // GK(7,11) = GK(11,7)
                KLineElement_L0[i, 7, 11] += (-axialTerm * (c / 10) / alpha22P1);
                // GK(8,10) = GK(10,8)
                KLineElement_L0[i, 8, 10] += axialTerm * (c / 10) / alpha33P1;

                // The lower triangle is set by assignment from the upper, which keeps each matrix
                // symmetric at the modified positions.
                KLineElement_L0[i, 5, 1] = KLineElement_L0[i, 1, 5];
                KLineElement_L0[i, 7, 1] = KLineElement_L0[i, 1, 7];
                KLineElement_L0[i, 11, 1] = KLineElement_L0[i, 1, 11];
                KLineElement_L0[i, 4, 2] = KLineElement_L0[i, 2, 4];
                KLineElement_L0[i, 8, 2] = KLineElement_L0[i, 2, 8];
                KLineElement_L0[i, 10, 2] = KLineElement_L0[i, 2, 10];
                KLineElement_L0[i, 9, 3] = KLineElement_L0[i, 3, 9];
                KLineElement_L0[i, 8, 4] = KLineElement_L0[i, 4, 8];
                KLineElement_L0[i, 10, 4] = KLineElement_L0[i, 4, 10];
                KLineElement_L0[i, 7, 5] = KLineElement_L0[i, 5, 7];
                KLineElement_L0[i, 11, 5] = KLineElement_L0[i, 5, 11];
                KLineElement_L0[i, 11, 7] = KLineElement_L0[i, 7, 11];
                KLineElement_L0[i, 10, 8] = KLineElement_L0[i, 8, 10];

            }

        }

        /// <summary>
        /// Sum of the P-Delta scale factors over the P-Delta source lines that name load pattern
        /// <paramref name="pat"/>.
        /// </summary>
        private double PDeltaSourceFactor(int pat)
        {
            // Returns 0 unless Pdelta.Do is 2. Source rows are 1-based.
            if (!(Pdelta.Do == 2)) return 0.0;
            double f = 0.0;
            // Each row matches only the first pattern with its name. Rows naming the same pattern
            // add up. Example: two rows naming pattern index 2 (0-based) with factors 1.0 and 0.5
            // give 1.5 for pat = 2.
            for (int i = 1; i <= Pdelta.NumberRow; i++)
            {
                string patName = Pdelta.LoadName[i];
                for (int j = 1; j <= Loads.Number; j++)
                    if (LoadsStoreAccess.EnsureLoadPattern(j).Name == patName)
                    {
                        if (j - 1 == pat) f += Pdelta.ScaleFactor[i];
                        break;
                    }
            }
            return f;
        }

        /// <summary>
        /// Sum of scale factor times self-weight multiplier over the P-Delta source lines.
        /// </summary>
        private double PDeltaSourceSelfWeight()
        {
            // Same row-to-pattern matching as PDeltaSourceFactor, but every matched row
            // contributes its factor times that pattern's self-weight multiplier.
            if (!(Pdelta.Do == 2)) return 0.0;
            double s = 0.0;
            for (int i = 1; i <= Pdelta.NumberRow; i++)
            {
                string patName = Pdelta.LoadName[i];
                for (int j = 1; j <= Loads.Number; j++)
                    if (LoadsStoreAccess.EnsureLoadPattern(j).Name == patName)
                    {
                        s += Pdelta.ScaleFactor[i] * LoadsStoreAccess.EnsureLoadPattern(j).SelfWeight;
                        break;
                    }
            }
            return s;
        }

        private void ClearPDeltaLoads()
        {
            // PDeltaScratchPattern is 0-based for the joint load arrays and the frame removal
            // calls, and the load store is 1-based, hence LP + 1.
            int LP = PDeltaScratchPattern;

            LoadsStoreAccess.EnsureLoadPattern(LP + 1).Exists = 0;
            LoadsStoreAccess.EnsureLoadPattern(LP + 1).SelfWeight = 0;
            // Joint load arrays run 0..JointNumber inclusive, while NodeAssignedD below runs
            // 0..JointNumber−1.
            for (int i = 0; i <= JointNumber; i++)
            {
                JointPowerX[i, LP] = 0;
                JointPowerY[i, LP] = 0;
                JointPowerZ[i, LP] = 0;
                JointMomentXX[i, LP] = 0;
                JointMomentYY[i, LP] = 0;
                JointMomentZZ[i, LP] = 0;
                JointTranslationX[i, LP] = 0;
                JointTranslationY[i, LP] = 0;
                JointTranslationZ[i, LP] = 0;
                JointRotationX[i, LP] = 0;
                JointRotationY[i, LP] = 0;
                JointRotationZ[i, LP] = 0;
            }

            for (int i = 0; i < JointNumber; i++)
            {
                // NodeAssignedD has no pattern index, so it is zeroed for every joint and every
                // dof.
                NodeAssignedD[i, 0] = 0; NodeAssignedD[i, 1] = 0; NodeAssignedD[i, 2] = 0;
                NodeAssignedD[i, 3] = 0; NodeAssignedD[i, 4] = 0; NodeAssignedD[i, 5] = 0;
            }
            // Each frame's scratch-pattern loads are removed and the frame is committed before the
            // next frame.
            for (int m = 1; m <= StructuralModelAnalysisBridge.GetFrameCount(); m++)
            {
                StructuralModelAnalysisBridge.RemoveFrameDistributedLoadsByPattern(m, LP);
                StructuralModelAnalysisBridge.RemoveFramePointLoadsByPattern(m, LP);
                StructuralModelMutationService.CommitFrame(m);
            }

            // New arrays start at zero, which drops all stored extra element end forces.
            ELforceEX = new double[ElementNumberALL, 12];
            ELforceEXP = new double[ElementNumberALL, ELforceEXPSlots(), 12];
            ELforceEXD = new double[ElementNumberALL, PreCheckMaxCases, 12];
            ELforceEXDself = new double[ElementNumberALL, 12];
            // Load counters are 1-based by element.
            for (int i = 1; i <= ElementNumberALL; i++)
            {
                LoadPNumber[i] = 0; LoadDNumber[i] = 0;
            }
        }

        /// <summary>
        /// Builds element force results by assembling global element end forces (EG) and
        /// aggregating them at the corresponding nodes. Updates the nodal force array (PNode) to the difference
        /// between the previous nodal forces and the assembled element forces.
        /// </summary>
        /// <remarks>This method processes each element in the model, assembles nodal forces from the
        /// element end forces, and updates the global nodal force array accordingly. After aggregation, it sets the
        /// nodal forces at restrained dofs to zero. This is typically used after solving the system to extract
        /// element-level force results for further analysis or reporting</remarks>
        private void calculateforces()
        {
            int i, j;

            // PNode0 keeps the nodal loads from before assembly and must hold at least 6 ×
            // JointNumber.
            for (i = 0; i < JointNumber; i++)
                for (j = 0; j < 6; j++) PNode0[j, i] = PNode[j, i];
            PNode = new double[6, JointNumber];
            for (i = 0; i < ElementNumberALL; i++)
            {
                int node_i = ElementInode[i] - 1, node_j = ElementJnode[i] - 1;
                for (j = 0; j < 6; j++)
                {
                    PNode[j, node_i] += EGforce[i, j];
                    PNode[j, node_j] += EGforce[i, j + 6];
                }
            }

            // Each entry becomes previous nodal load minus assembled element force.
            for (i = 0; i < JointNumber; i++)
                for (j = 0; j < 6; j++) PNode[j, i] = PNode0[j, i] - PNode[j, i];

            for (i = 0; i < JointNumber; i++)
            {
                // JointFix arrays are 1-based. Restrained dofs are zeroed so they do not appear in
                // the difference.
                if (JointFixX[i + 1] == 1) PNode[0, i] = 0;
                if (JointFixY[i + 1] == 1) PNode[1, i] = 0;
                if (JointFixZ[i + 1] == 1) PNode[2, i] = 0;
                if (JointFixRX[i + 1] == 1) PNode[3, i] = 0;
                if (JointFixRY[i + 1] == 1) PNode[4, i] = 0;
                if (JointFixRZ[i + 1] == 1) PNode[5, i] = 0;
            }
        }

        /// <summary>
        /// Collects and organizes modal analysis information for all modal load cases. Gathers load factors,
        /// target mass ratios, starting loads, dofs, and convergence parameters for each modal case and prepares them for
        /// eigenvalue or ritz analysis.
        /// </summary>
        private void GetCasesModal()
        {
            Modals.NumberAll = 0;
            Modals.ModesNumberAll = 0;

            // All per-case arrays are sized LoadsCase.Number + 1 but indexed by the modal counter
            // Modals.NumberAll, which counts only modal cases from 0.
            Modals.ModesN = new int[LoadsCase.Number + 1];
            EigehOrRitz = new int[LoadsCase.Number + 1];
            StaticCorrection = new int[LoadsCase.Number + 1];

            StaticCorrX = new int[LoadsCase.Number + 1];
            StaticCorrY = new int[LoadsCase.Number + 1];
            StaticCorrZ = new int[LoadsCase.Number + 1];
            StaticCorrLoadPatterns = new System.Collections.Generic.List<int>[LoadsCase.Number + 1];

            TargetMassX = new double[LoadsCase.Number + 1];
            TargetMassY = new double[LoadsCase.Number + 1];
            TargetMassZ = new double[LoadsCase.Number + 1];
            ModalFreqShiftHz = new double[LoadsCase.Number + 1];
            ModalCutoffFreqHz = new double[LoadsCase.Number + 1];
            ModalConvTol = new double[LoadsCase.Number + 1];
            ModalAutoFreqShift = new int[LoadsCase.Number + 1];
            RitzPatternStarts = new System.Collections.Generic.List<int>[LoadsCase.Number + 1];
            RitzPatternMaxCycles = new System.Collections.Generic.List<int>[LoadsCase.Number + 1];
            RitzMaxCyclesX = new int[LoadsCase.Number + 1];
            RitzMaxCyclesY = new int[LoadsCase.Number + 1];
            RitzMaxCyclesZ = new int[LoadsCase.Number + 1];
            RitzMaxCyclesRX = new int[LoadsCase.Number + 1];
            RitzMaxCyclesRY = new int[LoadsCase.Number + 1];
            RitzMaxCyclesRZ = new int[LoadsCase.Number + 1];
            ModalModMin = new int[LoadsCase.Number + 1];
            StartingLoadX = new int[LoadsCase.Number + 1];
            StartingLoadY = new int[LoadsCase.Number + 1];
            StartingLoadZ = new int[LoadsCase.Number + 1];
            StartingLoadRX = new int[LoadsCase.Number + 1];
            StartingLoadRY = new int[LoadsCase.Number + 1];
            StartingLoadRZ = new int[LoadsCase.Number + 1];

            for (int i = 1; i <= LoadsCase.Number; i++)
            {
                // Only load cases of Type 1 are treated as modal.
                if (!(LoadsStoreAccess.EnsureLoadCase(i).Type == 1)) continue;

                F.anallyselbl2.Text = "";
                BumpAnalysisProgress();
                F.anallyselbl1.Text = LoadsStoreAccess.EnsureLoadCase(i).Name + "  " + "Modal Solver";
                // DoEvents lets the progress labels repaint between cases.
                Application.DoEvents();
                EigehOrRitz[Modals.NumberAll] = LoadsStoreAccess.EnsureLoadCase(i).ModMethod;
                // ModMin is raised to at least 1.
                ModalModMin[Modals.NumberAll] = Math.Max(1, LoadsStoreAccess.EnsureLoadCase(i).ModMin);
                {
                    MIBEZO.Classes.StructuralLoadCase mc = LoadsStoreAccess.EnsureLoadCase(i);
                    ModalFreqShiftHz[Modals.NumberAll] = mc.FrequencyShiftHz;
                    ModalCutoffFreqHz[Modals.NumberAll] = mc.CutoffFrequencyHz;
                    double tol = mc.ModalConvergenceTol;
                    // A zero or negative tolerance falls back to 1.0e-9.
                    ModalConvTol[Modals.NumberAll] = tol > 0.0 ? tol : 1.0e-9;
                    ModalAutoFreqShift[Modals.NumberAll] = mc.AllowAutoFrequencyShift;
                }
                // ModMethod 0 gathers target mass ratios and static-correction flags. The mode
                // count is ModMax as given.
                if (LoadsStoreAccess.EnsureLoadCase(i).ModMethod == 0)
                {
                    int raw1 = 0, raw2 = 0, raw3 = 0, raw4 = 0;
                    double rsrcX = 0.0, rsrcY = 0.0, rsrcZ = 0.0;
                    MIBEZO.Classes.StructuralLoadCase mc = LoadsStoreAccess.EnsureLoadCase(i);
                    for (int j = 1; j <= mc.LoadsAppliedN; j++)
                    {
                        if (mc.LoadType[j] == 1)
                        {
                            // target mass ratio
                            double parRatio = mc.TargetMassParRatio[j];
                            if (parRatio > 0.0)
                            {
                                // The ratio is a percentage. For example 95 gives 0.95, and
                                // anything over 100 is capped at 1.0. The largest target per
                                // direction is kept, and only if that direction has nonzero total
                                // mass.
                                double target = parRatio / 100.0;
                                if (target > 1.0) target = 1.0;
                                if (mc.LoadName[j] == 1 && Mtotalx != 0.0 && target > rsrcX) rsrcX = target;
                                else if (mc.LoadName[j] == 2 && Mtotaly != 0.0 && target > rsrcY) rsrcY = target;
                                else if (mc.LoadName[j] == 3 && Mtotalz != 0.0 && target > rsrcZ) rsrcZ = target;
                            }
                        }
                        // Only rows with StaticCorrection set reach the flag logic below. The
                        // target mass above is collected for every type 1 row.
                        if (!(mc.StaticCorrection[j] == 1)) continue;
                        if (mc.LoadType[j] == 1)
                        {
                            if (mc.LoadName[j] == 1 && Mtotalx != 0.0)
                            {
                                raw1 = 1;
                                // raw3 is the case-wide static-correction flag. It is set by any
                                // accepted direction or resolved pattern.
                                raw3 = 1;
                            }
                            else if (mc.LoadName[j] == 2 && Mtotaly != 0.0)
                            {
                                raw2 = 1;
                                raw3 = 1;
                            }
                            else if (mc.LoadName[j] == 3 && Mtotalz != 0.0)
                            {
                                raw4 = 1;
                                raw3 = 1;
                            }
                            else if (mc.LoadName[j] >= 4 && mc.LoadName[j] <= 6)
                            {
                                DiagLog("StaticCorrection: rotational accel ignored (ETABS residual-mass is for UX/UY/UZ).");
                            }
                        }
                        else if (mc.LoadType[j] == 2)
                        {
                            // Dead/Live (or any other explicit pattern):
                            int tgtPat = ResolveDeadLivePatternIndex(mc.LoadName[j]);
                            if (tgtPat > 0)
                            {
                                if (StaticCorrLoadPatterns[Modals.NumberAll] == null)
                                    StaticCorrLoadPatterns[Modals.NumberAll] = new System.Collections.Generic.List<int>();
                                // Each resolved pattern is listed once, however many rows name it.
                                if (!StaticCorrLoadPatterns[Modals.NumberAll].Contains(tgtPat))
                                    StaticCorrLoadPatterns[Modals.NumberAll].Add(tgtPat);
                                raw3 = 1;
                            }
                            else
                            {
                                DiagLog("StaticCorrection: Load Pattern ordinal " + mc.LoadName[j] + " not resolved.");
                            }
                        }
                    }
                    StaticCorrection[Modals.NumberAll] = raw3;
                    StaticCorrX[Modals.NumberAll] = raw1;
                    StaticCorrY[Modals.NumberAll] = raw2;
                    StaticCorrZ[Modals.NumberAll] = raw4;
                    TargetMassX[Modals.NumberAll] = rsrcX;
                    TargetMassY[Modals.NumberAll] = rsrcY;
                    TargetMassZ[Modals.NumberAll] = rsrcZ;
                    Modals.ModesN[Modals.NumberAll] = LoadsStoreAccess.EnsureLoadCase(i).ModMax;
                    Modals.ModesNumberAll += Modals.ModesN[Modals.NumberAll];
                }
                else if (LoadsStoreAccess.EnsureLoadCase(i).ModMethod == 1)
                {
                    // ModMethod 1 counts starting vectors in nset. Each direction with nonzero
                    // mass adds one for every row naming it, and each resolved pattern adds one.
                    int nset = 0;
                    double rsrcX = 0.0, rsrcY = 0.0, rsrcZ = 0.0;
                    MIBEZO.Classes.StructuralLoadCase mrc = LoadsStoreAccess.EnsureLoadCase(i);
                    for (int j = 1; j <= mrc.LoadsAppliedN; j++)
                    {
                        if (mrc.LoadType[j] == 1)
                        {
                            double parRatio = mrc.TargetMassParRatio[j];
                            if (parRatio > 0.0)
                            {
                                double target = parRatio / 100.0;
                                if (target > 1.0) target = 1.0;
                                if (mrc.LoadName[j] == 1 && Mtotalx != 0.0 && target > rsrcX) rsrcX = target;
                                else if (mrc.LoadName[j] == 2 && Mtotaly != 0.0 && target > rsrcY) rsrcY = target;
                                else if (mrc.LoadName[j] == 3 && Mtotalz != 0.0 && target > rsrcZ) rsrcZ = target;
                            }
                            if (mrc.LoadName[j] == 1 && Mtotalx != 0.0)
                            {
                                StartingLoadX[Modals.NumberAll] = 1;
                                // If two rows name the same direction, the later row's
                                // MaximumCycles replaces the earlier one, but nset counts both.
                                RitzMaxCyclesX[Modals.NumberAll] = mrc.MaximumCycles[j];
                                nset++;
                            }
                            if (mrc.LoadName[j] == 2 && Mtotaly != 0.0)
                            {
                                StartingLoadY[Modals.NumberAll] = 1;
                                RitzMaxCyclesY[Modals.NumberAll] = mrc.MaximumCycles[j];
                                nset++;
                            }
                            if (mrc.LoadName[j] == 3 && Mtotalz != 0.0)
                            {
                                StartingLoadZ[Modals.NumberAll] = 1;
                                RitzMaxCyclesZ[Modals.NumberAll] = mrc.MaximumCycles[j];
                                nset++;
                            }
                            if (mrc.LoadName[j] == 4 && Mtotalxx != 0.0)
                            {
                                StartingLoadRX[Modals.NumberAll] = 1;
                                RitzMaxCyclesRX[Modals.NumberAll] = mrc.MaximumCycles[j];
                                nset++;
                            }
                            if (mrc.LoadName[j] == 5 && Mtotalyy != 0.0)
                            {
                                StartingLoadRY[Modals.NumberAll] = 1;
                                RitzMaxCyclesRY[Modals.NumberAll] = mrc.MaximumCycles[j];
                                nset++;
                            }
                            if (mrc.LoadName[j] == 6 && Mtotalzz != 0.0)
                            {
                                StartingLoadRZ[Modals.NumberAll] = 1;
                                RitzMaxCyclesRZ[Modals.NumberAll] = mrc.MaximumCycles[j];
                                nset++;
                            }
                        }
                    }

                    // Load Pattern 
                    RitzPatternStarts[Modals.NumberAll] = new System.Collections.Generic.List<int>();
                    RitzPatternMaxCycles[Modals.NumberAll] = new System.Collections.Generic.List<int>();
                    for (int j = 1; j <= mrc.LoadsAppliedN; j++)
                    {
                        if (mrc.LoadType[j] != 2) continue;
                        int tgtPat = ResolveDeadLivePatternIndex(mrc.LoadName[j]);
                        if (tgtPat > 0)
                        {
                            RitzPatternStarts[Modals.NumberAll].Add(tgtPat);
                            RitzPatternMaxCycles[Modals.NumberAll].Add(mrc.MaximumCycles[j]);
                            nset++;
                        }
                    }

                    TargetMassX[Modals.NumberAll] = rsrcX;
                    TargetMassY[Modals.NumberAll] = rsrcY;
                    TargetMassZ[Modals.NumberAll] = rsrcZ;

                    int rmax = Math.Max(1, LoadsStoreAccess.EnsureLoadCase(i).ModMax);
                    // nset is at least 1 so the division below never divides by zero.
                    if (nset == 0)
                        nset = 1;
                    // rmax is rounded up to a multiple of nset. Example: rmax = 10, nset = 3 gives
                    // (12/3)·3 = 12.
                    int roundedMax = (rmax + nset - 1) / nset * nset;

                    // If the total requested cycles exceed roundedMax, the total is used instead.
                    int sumReq = 0;
                    bool anyNonZero = false;
                    // minCyc is the even share, e.g. 12/3 = 4, and is charged for each request of
                    // 0 or less.
                    int minCyc = Math.Max(1, roundedMax / nset);
                    System.Collections.Generic.List<int> allReq = new System.Collections.Generic.List<int>();
                    // Each flagged direction adds one request, even if several rows named it.
                    if (StartingLoadX[Modals.NumberAll] == 1) allReq.Add(RitzMaxCyclesX[Modals.NumberAll]);
                    if (StartingLoadY[Modals.NumberAll] == 1) allReq.Add(RitzMaxCyclesY[Modals.NumberAll]);
                    if (StartingLoadZ[Modals.NumberAll] == 1) allReq.Add(RitzMaxCyclesZ[Modals.NumberAll]);
                    if (StartingLoadRX[Modals.NumberAll] == 1) allReq.Add(RitzMaxCyclesRX[Modals.NumberAll]);
                    if (StartingLoadRY[Modals.NumberAll] == 1) allReq.Add(RitzMaxCyclesRY[Modals.NumberAll]);
                    if (StartingLoadRZ[Modals.NumberAll] == 1) allReq.Add(RitzMaxCyclesRZ[Modals.NumberAll]);
                    
                    if (RitzPatternMaxCycles[Modals.NumberAll] != null)
                        allReq.AddRange(RitzPatternMaxCycles[Modals.NumberAll]);
                    for (int ri = 0; ri < allReq.Count; ri++)
                    {
                        int req = allReq[ri];
                        if (req > 0) { sumReq += req; anyNonZero = true; }
                        else sumReq += minCyc;
                    }
                    // Example: requests [6, 0, 5] with roundedMax 12 sum to 6 + 4 + 5 = 15, so 15
                    // modes are used. If every request is 0, roundedMax is kept.
                    if (anyNonZero && sumReq > roundedMax)
                        roundedMax = sumReq;
                    Modals.ModesN[Modals.NumberAll] = roundedMax;
                    Modals.ModesNumberAll += roundedMax;
                }
                else
                {
                    // Any other ModMethod value takes ModMax without adjustment.
                    Modals.ModesN[Modals.NumberAll] = LoadsStoreAccess.EnsureLoadCase(i).ModMax;
                    Modals.ModesNumberAll += Modals.ModesN[Modals.NumberAll];
                }
                // The counter moves only for modal cases, so it indexes the arrays above
                // compactly.
                Modals.NumberAll++;
            }
        }
    }
}
