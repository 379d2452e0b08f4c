/*
 * For every frame element this code pulls section and material properties, release flags and local
 * axes into shared per-element arrays. It then builds a 12×12 block-diagonal rotation in
 * TLineElement and a 12×12 local stiffness in KLineElement_L0. BasicMatrices1WITHOFFSETS forms a
 * shear-flexible stiffness over the clear span itself and wraps it in a rigid-end transform.
 * BasicMatrices1 hands the stiffness to FrameLocalStiffness, either over a hinge-to-hinge span
 * with rescaled axial and torsion terms, or with rigid end offsets. Both methods log diagnostics,
 * may reorder beams, and call Locationmatrix only after all elements are filled when local is 0.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;

namespace MIBEZO
{
    partial class AnalysisModel
    {
        /// <summary>
        /// With-offsets twin of BasicMatrices1. Builds the rigid-end correction F_IJ
        /// per member and stores K_L0 = F_IJᵀ · K_0 · F_IJ in place of K_0. Bending and
        /// shear terms of K_0 use the clear span between the rigid zones.
        /// </summary>
        private void BasicMatrices1WITHOFFSETS(int local)
        {
            // Multiplies both rigid-zone lengths before they enter F_IJ; at 1.0 the full offsets
            // are used.
            double offsetFactor = 1.0;
            // K0 is allocated once and reused for every element. Each iteration rewrites the same
            // nonzero positions, so entries that are never written stay zero.
            double[,] K0 = new double[12, 12];
            // F_IJ starts as the identity and only its four coupling entries change per element.
            // The same positions are overwritten each time, so no value from the previous element
            // is left behind.
            double[,] F_IJ = new double[12, 12];
            double[,] F_IJ_T = new double[12, 12];

            for (int n = 0; n < 12; n++) F_IJ[n, n] = 1;
            for (int n = 0; n < 12; n++) F_IJ_T[n, n] = 1;

            // FrameElement and the Release arrays are indexed from 1 (i + 1), while the Element*
            // arrays are indexed from 0 (i).
            for (int i = 0; i < ElementNumberALL; i++)
            {
                int firstNodeLocation = FrameElement[i + 1].FirstJoint;
                int lastNodeLocation = FrameElement[i + 1].SecondJoint;

                // JointOrder maps the stored joint ids to analysis node numbers, which are 1-based
                // because the diagnostic below subtracts 1 before indexing NodeX.
                ElementInode[i] = JointOrder[firstNodeLocation];
                ElementJnode[i] = JointOrder[lastNodeLocation];

                // local_aa is 1 only for LegacyType 2. The column release flags below act on that
                // type, and the beam torsion flag acts on every other type.
                int local_aa = 0;
                if (FrameElement[i + 1].LegacyType == 2)
                    local_aa = 1;

                int iSecNo = FrameElement[i + 1].Section;
                // Each lookup falls back to 0 when the section is missing or null, so an unknown
                // section gives zero area, inertia and stiffness rather than an exception. The
                // result is then scaled by the element's modifier.
                ElementA[i]   = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secA)   && secA   != null ? secA.A   : 0d) * FrameElement[i + 1].ModifiersArea;
                ElementAS22[i]= (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secAS2)  && secAS2 != null ? secAS2.AS2: 0d) * FrameElement[i + 1].ModifiersShear2;
                ElementAS33[i]= (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secAS3)  && secAS3 != null ? secAS3.AS3: 0d) * FrameElement[i + 1].ModifiersShear3;
                ElementJ[i]   = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secJ)   && secJ   != null ? secJ.J   : 0d) * FrameElement[i + 1].ModifiersTorsional;
                ElementI22[i] = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secI22) && secI22 != null ? secI22.I22: 0d) * FrameElement[i + 1].ModifiersI2;
                ElementI33[i] = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secI33) && secI33 != null ? secI33.I33: 0d) * FrameElement[i + 1].ModifiersI3;
                // The material id comes from the section, or 0 when the section is missing. A
                // missing material yields a weight per volume of 0.
                ElementWperV[i] = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secMat) && secMat != null ? secMat.Material : 0, out var matW) && matW != null ? matW.WperV : 0d) * FrameElement[i + 1].ModifiersWeight;
                // Mass per length is formed as section area times the material's weight per volume
                // times the mass modifier. A missing section or material gives 0.
                ElementMass[i]  = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secMa)  && secMa  != null ? secMa.A: 0d) * (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secMb) && secMb != null ? secMb.Material : 0, out var matM) && matM != null ? matM.WperV : 0d) * FrameElement[i + 1].ModifiersMass;
                // E and G are scaled by 1e6 after lookup, and a missing material gives 0. Later
                // code treats G == 0 as "no shear deformation".
                ElementE[i]     = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secMc) && secMc != null ? secMc.Material : 0, out var matE) && matE != null ? matE.Elastisity  : 0d) * 1e6;
                ElementG[i]     = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secMd) && secMd != null ? secMd.Material : 0, out var matG) && matG != null ? matG.ShearModulus: 0d) * 1e6;
                ElementType[i] = 1;
                ElementL[i]    = FrameElement[i + 1].Length;
                ElementRigidzonefactor[i] = FrameElement[i + 1].Rigidzonefactor;
                // The end offsets are divided by TcProbeRatio here. Elsewhere in this code they
                // are multiplied by Rigidzonefactor before use.
                ElementEndOffsetI[i] = FrameElement[i + 1].EndOffsetI / TcProbeRatio;
                ElementEndOffsetJ[i] = FrameElement[i + 1].EndOffsetJ / TcProbeRatio;
                ElementSelfWeightOption[i] = FrameElement[i + 1].FrameSelfWeightOption;

                // Zeroing both bending inertias makes the bending terms of K0 vanish for
                // LegacyType 2 elements when the flag is 1. The non-short-circuit & only combines
                // two int comparisons, so it behaves like &&.
                if (Myglobals.Autoreleasecolumns == 1 & local_aa == 1)
                {
                    ElementI22[i] = 0;
                    ElementI33[i] = 0;
                }

                // This clears torsion for LegacyType 2 elements, which zeroes K0[3,3] and the
                // related torsion terms.
                if (Myglobals.AutoreleasecolumnsT == 1 & local_aa == 1)
                {
                    ElementJ[i] = 0;
                }

                // For other types, torsion is cleared either for every element or, when
                // ReleaseOnlySecondary2 is 1, only for elements whose Secondary flag is 1.
                if (Myglobals.AutoreleasebeamsT == 1 & local_aa == 0)
                {
                    if (Myglobals.ReleaseOnlySecondary2 == 1)
                    {
                        if (FrameElement[i + 1].Secondary == 1)
                            ElementJ[i] = 0;
                    }
                    else
                    {
                        ElementJ[i] = 0;
                    }
                }

                // Section properties are logged only for the first three elements, and after the
                // auto-release flags have been applied.
                if (i < 3)
                {
                    DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "FrameSec[{0}] type={1} E={2:G6} I22={3:G6} I33={4:G6} A={5:G6} L={6:G6}",
                        i + 1, FrameElement[i + 1].LegacyType, ElementE[i], ElementI22[i], ElementI33[i], ElementA[i], ElementL[i]));
                }

                ElementAnalisesSecNumbers[i] = FrameElement[i + 1].AnalisesSecNumbers;

                // The per-end release flags are copied into the 1-based Release arrays unchanged.
                // Nothing in this method reads them back.
                ReleaseAxialI[i + 1] = FrameElement[i + 1].ReleaseAxialI;
                ReleaseShear2I[i + 1] = FrameElement[i + 1].ReleaseShear2I;
                ReleaseShear3I[i + 1] = FrameElement[i + 1].ReleaseShear3I;
                ReleaseTorsionI[i + 1] = FrameElement[i + 1].ReleaseTorsionI;
                ReleaseMoment22I[i + 1] = FrameElement[i + 1].ReleaseMoment22I;
                ReleaseMoment33I[i + 1] = FrameElement[i + 1].ReleaseMoment33I;

                ReleaseAxialJ[i + 1] = FrameElement[i + 1].ReleaseAxialJ;
                ReleaseShear2J[i + 1] = FrameElement[i + 1].ReleaseShear2J;
                ReleaseShear3J[i + 1] = FrameElement[i + 1].ReleaseShear3J;
                ReleaseTorsionJ[i + 1] = FrameElement[i + 1].ReleaseTorsionJ;
                ReleaseMoment22J[i + 1] = FrameElement[i + 1].ReleaseMoment22J;
                ReleaseMoment33J[i + 1] = FrameElement[i + 1].ReleaseMoment33J;

                // Row k of the 3×3 rotation is the difference of the second and first points of
                // local axis k (AxisX/Y/Z index 1..3). It gives the global X, Y and Z components
                // of that local axis.
                double b = FrameElement[i + 1].AxisX2[1] - FrameElement[i + 1].AxisX1[1];
                double c = FrameElement[i + 1].AxisY2[1] - FrameElement[i + 1].AxisY1[1];
                double d = FrameElement[i + 1].AxisZ2[1] - FrameElement[i + 1].AxisZ1[1];

                // Rounding to 8 decimals removes tiny residuals, so an axis along a global
                // direction produces exact 0 or ±1 entries.
                int roundValues = 8;
                TLineElement[i, 0, 0] = Math.Round(b, roundValues);
                TLineElement[i, 0, 1] = Math.Round(c, roundValues);
                TLineElement[i, 0, 2] = Math.Round(d, roundValues);

                b = FrameElement[i + 1].AxisX2[2] - FrameElement[i + 1].AxisX1[2];
                c = FrameElement[i + 1].AxisY2[2] - FrameElement[i + 1].AxisY1[2];
                d = FrameElement[i + 1].AxisZ2[2] - FrameElement[i + 1].AxisZ1[2];
                TLineElement[i, 1, 0] = Math.Round(b, roundValues);
                TLineElement[i, 1, 1] = Math.Round(c, roundValues);
                TLineElement[i, 1, 2] = Math.Round(d, roundValues);

                b = FrameElement[i + 1].AxisX2[3] - FrameElement[i + 1].AxisX1[3];
                c = FrameElement[i + 1].AxisY2[3] - FrameElement[i + 1].AxisY1[3];
                d = FrameElement[i + 1].AxisZ2[3] - FrameElement[i + 1].AxisZ1[3];
                TLineElement[i, 2, 0] = Math.Round(b, roundValues);
                TLineElement[i, 2, 1] = Math.Round(c, roundValues);
                TLineElement[i, 2, 2] = Math.Round(d, roundValues);

                // Diagnostic: alignment of the local 1-axis with the I-J node vector.
                {
                // Node numbers are 1-based, so 1 is subtracted before indexing NodeX, NodeY and
                // NodeZ.
                int aI = ElementInode[i] - 1, aJ = ElementJnode[i] - 1;
                // If the node arrays are null or an index is out of range, the difference is 0.
                // lenMem then becomes 0, cosTheta 0, and the element is always logged.
                double dx = (NodeX != null && aJ >= 0 && aI >= 0 && aJ < NodeX.Length && aI < NodeX.Length) ? NodeX[aJ] - NodeX[aI] : 0d;
                double dy = (NodeY != null && aJ >= 0 && aI >= 0 && aJ < NodeY.Length && aI < NodeY.Length) ? NodeY[aJ] - NodeY[aI] : 0d;
                double dz = (NodeZ != null && aJ >= 0 && aI >= 0 && aJ < NodeZ.Length && aI < NodeZ.Length) ? NodeZ[aJ] - NodeZ[aI] : 0d;
                double lx = TLineElement[i, 0, 0], ly = TLineElement[i, 0, 1], lz = TLineElement[i, 0, 2];
                double dot = lx * dx + ly * dy + lz * dz;
                double lenMem = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                double lenLoc = Math.Sqrt(lx * lx + ly * ly + lz * lz);
                // cosTheta is the cosine of the angle between local axis 1 and the I-to-J vector.
                // For example, axis (1,0,0) with dIJ (3,0,4) gives 3/5 = 0.6.
                double cosTheta = (lenMem > 1e-12 && lenLoc > 1e-12) ? dot / (lenMem * lenLoc) : 0d;
                // The first eight elements are logged. Any other element is logged only when
                // cosTheta < 0.5, meaning an angle over 60°, a reversed axis or a zero-length
                // vector.
                if (i < 8 || cosTheta < 0.5)
                {
                    DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "FrameT[{0}] T0=({1:G6},{2:G6},{3:G6}) I={4} J={5} First={6} Second={7} dIJ=({8:G6},{9:G6},{10:G6}) cosT_IJ={11:G6}",
                        i + 1, lx, ly, lz, ElementInode[i], ElementJnode[i], firstNodeLocation, lastNodeLocation, dx, dy, dz, cosTheta));
                }
                }

                TLineElement[i, 3, 3] = TLineElement[i, 0, 0];
                TLineElement[i, 3, 4] = TLineElement[i, 0, 1];
                TLineElement[i, 3, 5] = TLineElement[i, 0, 2];
                TLineElement[i, 4, 3] = TLineElement[i, 1, 0];
                TLineElement[i, 4, 4] = TLineElement[i, 1, 1];
                TLineElement[i, 4, 5] = TLineElement[i, 1, 2];
                TLineElement[i, 5, 3] = TLineElement[i, 2, 0];
                TLineElement[i, 5, 4] = TLineElement[i, 2, 1];
                TLineElement[i, 5, 5] = TLineElement[i, 2, 2];

                TLineElement[i, 6, 6] = TLineElement[i, 0, 0];
                TLineElement[i, 6, 7] = TLineElement[i, 0, 1];
                TLineElement[i, 6, 8] = TLineElement[i, 0, 2];
                TLineElement[i, 7, 6] = TLineElement[i, 1, 0];
                TLineElement[i, 7, 7] = TLineElement[i, 1, 1];
                TLineElement[i, 7, 8] = TLineElement[i, 1, 2];
                TLineElement[i, 8, 6] = TLineElement[i, 2, 0];
                TLineElement[i, 8, 7] = TLineElement[i, 2, 1];
                TLineElement[i, 8, 8] = TLineElement[i, 2, 2];

                TLineElement[i, 9, 9] = TLineElement[i, 0, 0];
                TLineElement[i, 9, 10] = TLineElement[i, 0, 1];
                TLineElement[i, 9, 11] = TLineElement[i, 0, 2];
                TLineElement[i, 10, 9] = TLineElement[i, 1, 0];
                TLineElement[i, 10, 10] = TLineElement[i, 1, 1];
                TLineElement[i, 10, 11] = TLineElement[i, 1, 2];
                TLineElement[i, 11, 9] = TLineElement[i, 2, 0];
                TLineElement[i, 11, 10] = TLineElement[i, 2, 1];
                TLineElement[i, 11, 11] = TLineElement[i, 2, 2];

                // Clear span between the rigid zones at both ends
                double L = ElementL[i];
                // The rigid zone at each end is the stored offset times the rigid-zone factor. For
                // example, L = 5, offsets 0.4 and 0.2, and factor 1 give clearL = 4.4.
                double offsetI = ElementEndOffsetI[i] * ElementRigidzonefactor[i];
                double offsetJ = ElementEndOffsetJ[i] * ElementRigidzonefactor[i];
                // The bending and shear terms below divide by powers of clearL, so clearL must
                // stay positive. Offsets summing to L or more give infinite or sign-flipped
                // stiffness.
                double clearL = ElementL[i] - (offsetJ + offsetI);
                double clearL2 = clearL * clearL;
                double clearL3 = clearL * clearL * clearL;

                // The shear-deformation ratio uses the clear span. For example,
                // 12·E·I33/(G·AS22·4.4²) shrinks as the span grows.
                double faiY = 12 * ElementE[i] * ElementI33[i] / (ElementG[i] * ElementAS22[i] * clearL2);
                double faiZ = 12 * ElementE[i] * ElementI22[i] / (ElementG[i] * ElementAS33[i] * clearL2);
                // In double arithmetic a zero AS or G in the division above gives Infinity or NaN
                // instead of an exception. These checks then override the ratio with 0, which
                // removes the shear correction.
                if (ElementAS22[i] == 0 || ElementG[i] == 0) faiY = 0;
                if (ElementAS33[i] == 0 || ElementG[i] == 0) faiZ = 0;
                FaiY[i] = faiY;
                FaiZ[i] = faiZ;

                // Axial and torsional stiffness use the full length L, not clearL, so only the
                // bending and shear terms feel the rigid zones.
                K0[0, 0] = ElementE[i] * ElementA[i] / L;
                K0[1, 1] = 12 * ElementE[i] * ElementI33[i] / (clearL3 * (1 + faiY));
                K0[1, 5] = 6 * ElementE[i] * ElementI33[i] / (clearL2 * (1 + faiY));
                K0[2, 2] = 12 * ElementE[i] * ElementI22[i] / (clearL3 * (1 + faiZ));
                K0[2, 4] = -(6 * ElementE[i] * ElementI22[i]) / (clearL2 * (1 + faiZ));
                K0[3, 3] = ElementG[i] * ElementJ[i] / L;
                // With faiZ = 0 these reduce to 4EI/l and 2EI/l. With shear flexibility the
                // near-end term falls and the far-end term falls further.
                K0[4, 4] = (4 + faiZ) * ElementE[i] * ElementI22[i] / (clearL * (1 + faiZ));
                K0[4, 10] = (2 - faiZ) * ElementE[i] * ElementI22[i] / (clearL * (1 + faiZ));
                K0[5, 5] = (4 + faiY) * ElementE[i] * ElementI33[i] / (clearL * (1 + faiY));
                K0[5, 11] = (2 - faiY) * ElementE[i] * ElementI33[i] / (clearL * (1 + faiY));
                // The remaining upper-triangle couplings come from the primary terms by sign.
                // Translation-rotation signs differ between the 2- and 3-planes, as K0[2,4] is
                // negative while K0[1,5] is positive.
                K0[7, 11] = -K0[1, 5];
                K0[8, 10] = -K0[2, 4];
                K0[0, 6] = -K0[0, 0];
                K0[1, 7] = -K0[1, 1];
                K0[1, 11] = K0[1, 5];
                K0[2, 8] = -K0[2, 2];
                K0[2, 10] = K0[2, 4];
                K0[3, 9] = -K0[3, 3];
                K0[4, 8] = -K0[2, 4];
                K0[5, 7] = -K0[1, 5];
                K0[6, 6] = K0[0, 0];
                K0[7, 7] = K0[1, 1];
                K0[8, 8] = K0[2, 2];
                K0[9, 9] = K0[3, 3];
                K0[10, 10] = K0[4, 4];
                K0[11, 11] = K0[5, 5];

                // Mirroring the upper triangle makes K0 symmetric, which keeps Fᵀ·K0·F symmetric
                // too.
                K0[4, 2] = K0[2, 4];
                K0[5, 1] = K0[1, 5];
                K0[10, 8] = K0[8, 10];
                K0[11, 7] = K0[7, 11];
                K0[6, 0] = K0[0, 6];
                K0[7, 1] = K0[1, 7];
                K0[7, 5] = K0[5, 7];
                K0[8, 2] = K0[2, 8];
                K0[8, 4] = K0[4, 8];
                K0[9, 3] = K0[3, 9];
                K0[10, 2] = K0[2, 10];
                K0[10, 4] = K0[4, 10];
                K0[11, 1] = K0[1, 11];
                K0[11, 5] = K0[5, 11];

                // Rigid-end coupling of the translations with the end rotations
                double shiftHead = -offsetI * offsetFactor;
                double shiftTail = offsetJ * offsetFactor;
                // Each entry ties an end translation to that end's rotation through the arm
                // length. With offsetI = 0.4, F_IJ[1,5] = 0.4 and F_IJ[2,4] = -0.4.
                F_IJ[1, 5] = -shiftHead;
                F_IJ[2, 4] = shiftHead;
                F_IJ[7, 11] = -shiftTail;
                F_IJ[8, 10] = shiftTail;

                // F_IJ_T is filled as the transpose of F_IJ for the current element's offsets.
                for (int n = 0; n < 12; n++)
                    for (int j = 0; j < 12; j++)
                        F_IJ_T[n, j] = F_IJ[j, n];

                // The first product is Fᵀ·K0. The code reads it back from MultiplyMatrix, and it
                // is consumed by the next call before anything else uses that field.
                MatrixMultiplication(12, 12, 12, 12, F_IJ_T, K0);
                // The second product completes Fᵀ·K0·F. Because the call overwrites
                // MultiplyMatrix, it has to follow the first one directly.
                MatrixMultiplication(12, 12, 12, 12, MultiplyMatrix, F_IJ);

                // The transformed matrix is stored in KLineElement_L0 in place of the uncorrected
                // K0, so later users get the rigid-end result directly.
                for (int n = 0; n < 12; n++)
                    for (int j = 0; j < 12; j++)
                        KLineElement_L0[i, n, j] = MultiplyMatrix[n, j];
            }

            // Beam ordering runs once, after every element has its matrices.
            if (Myglobals.OrderBeamsFirst == 1) AmsDraw.OrderBeams();

            // Locationmatrix is skipped when local is nonzero, so callers that only need element
            // matrices can avoid rebuilding the DOF mapping.
            if (local == 0) Locationmatrix();
        }

        /// <summary>
        /// This variant fills the same per-element arrays as BasicMatrices1WITHOFFSETS. The
        /// stiffness itself is delegated to FrameLocalStiffness, and the method chooses between a
        /// rigid-link model and a rigid-end-offset model.
        /// </summary>
        private void BasicMatrices1(int local)
        {
            // kLocal is reused for every element and copied into KLineElement_L0 after each fill.
            double[,] kLocal = new double[12, 12];

            for (int i = 0; i < ElementNumberALL; i++)
            {
                int firstNodeLocation = FrameElement[i + 1].FirstJoint;
                int lastNodeLocation = FrameElement[i + 1].SecondJoint;

                ElementInode[i] = JointOrder[firstNodeLocation];
                ElementJnode[i] = JointOrder[lastNodeLocation];

                int local_aa = 0;
                if (FrameElement[i + 1].LegacyType == 2)
                    local_aa = 1;

                // Property lookup, auto-release flags and the rotation blocks follow the same
                // rules as BasicMatrices1WITHOFFSETS, including the 0 fallback for a missing
                // section or material.
                int iSecNo = FrameElement[i + 1].Section;
                ElementA[i]   = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secA)   && secA   != null ? secA.A   : 0d) * FrameElement[i + 1].ModifiersArea;
                ElementAS22[i]= (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secAS2)  && secAS2 != null ? secAS2.AS2: 0d) * FrameElement[i + 1].ModifiersShear2;
                ElementAS33[i]= (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secAS3)  && secAS3 != null ? secAS3.AS3: 0d) * FrameElement[i + 1].ModifiersShear3;
                ElementJ[i]   = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secJ)   && secJ   != null ? secJ.J   : 0d) * FrameElement[i + 1].ModifiersTorsional;
                ElementI22[i] = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secI22) && secI22 != null ? secI22.I22: 0d) * FrameElement[i + 1].ModifiersI2;
                ElementI33[i] = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secI33) && secI33 != null ? secI33.I33: 0d) * FrameElement[i + 1].ModifiersI3;
                ElementWperV[i] = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secMat) && secMat != null ? secMat.Material : 0, out var matW) && matW != null ? matW.WperV : 0d) * FrameElement[i + 1].ModifiersWeight;
                ElementMass[i]  = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secMa)  && secMa  != null ? secMa.A: 0d) * (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secMb) && secMb != null ? secMb.Material : 0, out var matM) && matM != null ? matM.WperV : 0d) * FrameElement[i + 1].ModifiersMass;
                ElementE[i]     = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secMc) && secMc != null ? secMc.Material : 0, out var matE) && matE != null ? matE.Elastisity  : 0d) * 1e6;
                ElementG[i]     = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(iSecNo, out var secMd) && secMd != null ? secMd.Material : 0, out var matG) && matG != null ? matG.ShearModulus: 0d) * 1e6;
                ElementType[i] = 1;
                ElementL[i]    = FrameElement[i + 1].Length;

                ElementRigidzonefactor[i] = FrameElement[i + 1].Rigidzonefactor;
                ElementEndOffsetI[i] = FrameElement[i + 1].EndOffsetI / TcProbeRatio;
                ElementEndOffsetJ[i] = FrameElement[i + 1].EndOffsetJ / TcProbeRatio;
                ElementSelfWeightOption[i] = FrameElement[i + 1].FrameSelfWeightOption;

                if (Myglobals.Autoreleasecolumns == 1 & local_aa == 1)
                {
                    ElementI22[i] = 0;
                    ElementI33[i] = 0;
                }

                if (Myglobals.AutoreleasecolumnsT == 1 & local_aa == 1)
                {
                    ElementJ[i] = 0;
                }

                if (Myglobals.AutoreleasebeamsT == 1 & local_aa == 0)
                {
                    if (Myglobals.ReleaseOnlySecondary2 == 1)
                    {
                        if (FrameElement[i + 1].Secondary == 1)
                            ElementJ[i] = 0;
                    }
                    else
                    {
                        ElementJ[i] = 0;
                    }
                }

                if (i < 3)
                {
                    DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "FrameSec[{0}] type={1} E={2:G6} I22={3:G6} I33={4:G6} A={5:G6} L={6:G6} I={7} J={8}",
                        i+1, FrameElement[i + 1].LegacyType, ElementE[i], ElementI22[i], ElementI33[i], ElementA[i], ElementL[i], ElementInode[i], ElementJnode[i]));
                }
                ElementAnalisesSecNumbers[i] = FrameElement[i + 1].AnalisesSecNumbers;


                ReleaseAxialI[i + 1] = FrameElement[i + 1].ReleaseAxialI;
                ReleaseShear2I[i + 1] = FrameElement[i + 1].ReleaseShear2I;
                ReleaseShear3I[i + 1] = FrameElement[i + 1].ReleaseShear3I;
                ReleaseTorsionI[i + 1] = FrameElement[i + 1].ReleaseTorsionI;
                ReleaseMoment22I[i + 1] = FrameElement[i + 1].ReleaseMoment22I;
                ReleaseMoment33I[i + 1] = FrameElement[i + 1].ReleaseMoment33I;

                ReleaseAxialJ[i + 1] = FrameElement[i + 1].ReleaseAxialJ;
                ReleaseShear2J[i + 1] = FrameElement[i + 1].ReleaseShear2J;
                ReleaseShear3J[i + 1] = FrameElement[i + 1].ReleaseShear3J;
                ReleaseTorsionJ[i + 1] = FrameElement[i + 1].ReleaseTorsionJ;
                ReleaseMoment22J[i + 1] = FrameElement[i + 1].ReleaseMoment22J;
                ReleaseMoment33J[i + 1] = FrameElement[i + 1].ReleaseMoment33J;


                // The local axis components are rounded to 8 decimals as in the other variant,
                // before the diagnostic reads row 0.
                double a = FrameElement[i + 1].AxisX2[1] - FrameElement[i + 1].AxisX1[1];
                double b1 = FrameElement[i + 1].AxisY2[1] - FrameElement[i + 1].AxisY1[1];
                double c = FrameElement[i + 1].AxisZ2[1] - FrameElement[i + 1].AxisZ1[1];

                int roundValues = 8;
                TLineElement[i, 0, 0] = Math.Round(a, roundValues);
                TLineElement[i, 0, 1] = Math.Round(b1, roundValues);
                TLineElement[i, 0, 2] = Math.Round(c, roundValues);

                a = FrameElement[i + 1].AxisX2[2] - FrameElement[i + 1].AxisX1[2];
                b1 = FrameElement[i + 1].AxisY2[2] - FrameElement[i + 1].AxisY1[2];
                c = FrameElement[i + 1].AxisZ2[2] - FrameElement[i + 1].AxisZ1[2];
                TLineElement[i, 1, 0] = Math.Round(a, roundValues);
                TLineElement[i, 1, 1] = Math.Round(b1, roundValues);
                TLineElement[i, 1, 2] = Math.Round(c, roundValues);

                a = FrameElement[i + 1].AxisX2[3] - FrameElement[i + 1].AxisX1[3];
                b1 = FrameElement[i + 1].AxisY2[3] - FrameElement[i + 1].AxisY1[3];
                c = FrameElement[i + 1].AxisZ2[3] - FrameElement[i + 1].AxisZ1[3];
                TLineElement[i, 2, 0] = Math.Round(a, roundValues);
                TLineElement[i, 2, 1] = Math.Round(b1, roundValues);
                TLineElement[i, 2, 2] = Math.Round(c, roundValues);

                // Diagnostic: alignment of the local 1-axis with the I-J node vector.
                {
                int aI = ElementInode[i] - 1, aJ = ElementJnode[i] - 1;
                double dx = (NodeX != null && aJ >= 0 && aI >= 0 && aJ < NodeX.Length && aI < NodeX.Length) ? NodeX[aJ] - NodeX[aI] : 0d;
                double dy = (NodeY != null && aJ >= 0 && aI >= 0 && aJ < NodeY.Length && aI < NodeY.Length) ? NodeY[aJ] - NodeY[aI] : 0d;
                double dz = (NodeZ != null && aJ >= 0 && aI >= 0 && aJ < NodeZ.Length && aI < NodeZ.Length) ? NodeZ[aJ] - NodeZ[aI] : 0d;
                double lx = TLineElement[i, 0, 0], ly = TLineElement[i, 0, 1], lz = TLineElement[i, 0, 2];
                double dot = lx * dx + ly * dy + lz * dz;
                double lenMem = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                double lenLoc = Math.Sqrt(lx * lx + ly * ly + lz * lz);
                double cosTheta = (lenMem > 1e-12 && lenLoc > 1e-12) ? dot / (lenMem * lenLoc) : 0d;
                if (i < 8 || cosTheta < 0.5)
                {
                    DiagLog(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "FrameT[{0}] T0=({1:G6},{2:G6},{3:G6}) I={4} J={5} First={6} Second={7} dIJ=({8:G6},{9:G6},{10:G6}) cosT_IJ={11:G6}",
                        i + 1, lx, ly, lz, ElementInode[i], ElementJnode[i], firstNodeLocation, lastNodeLocation, dx, dy, dz, cosTheta));
                }
                }
                TLineElement[i, 3, 3] = TLineElement[i, 0, 0];
                TLineElement[i, 3, 4] = TLineElement[i, 0, 1];
                TLineElement[i, 3, 5] = TLineElement[i, 0, 2];
                TLineElement[i, 4, 3] = TLineElement[i, 1, 0];
                TLineElement[i, 4, 4] = TLineElement[i, 1, 1];
                TLineElement[i, 4, 5] = TLineElement[i, 1, 2];
                TLineElement[i, 5, 3] = TLineElement[i, 2, 0];
                TLineElement[i, 5, 4] = TLineElement[i, 2, 1];
                TLineElement[i, 5, 5] = TLineElement[i, 2, 2];

                TLineElement[i, 6, 6] = TLineElement[i, 0, 0];
                TLineElement[i, 6, 7] = TLineElement[i, 0, 1];
                TLineElement[i, 6, 8] = TLineElement[i, 0, 2];
                TLineElement[i, 7, 6] = TLineElement[i, 1, 0];
                TLineElement[i, 7, 7] = TLineElement[i, 1, 1];
                TLineElement[i, 7, 8] = TLineElement[i, 1, 2];
                TLineElement[i, 8, 6] = TLineElement[i, 2, 0];
                TLineElement[i, 8, 7] = TLineElement[i, 2, 1];
                TLineElement[i, 8, 8] = TLineElement[i, 2, 2];

                TLineElement[i, 9, 9] = TLineElement[i, 0, 0];
                TLineElement[i, 9, 10] = TLineElement[i, 0, 1];
                TLineElement[i, 9, 11] = TLineElement[i, 0, 2];
                TLineElement[i, 10, 9] = TLineElement[i, 1, 0];
                TLineElement[i, 10, 10] = TLineElement[i, 1, 1];
                TLineElement[i, 10, 11] = TLineElement[i, 1, 2];
                TLineElement[i, 11, 9] = TLineElement[i, 2, 0];
                TLineElement[i, 11, 10] = TLineElement[i, 2, 1];
                TLineElement[i, 11, 11] = TLineElement[i, 2, 2];

                // The rigid-link path is used only when RigidLinkMode is on and RLArms reports
                // arms for this element. Otherwise the element falls back to the end-offset model.
                if (RigidLinkMode && RLArms(i, out double armI, out double armJ))
                {
                    // Stiffness from the span between the hinges; the axial and
                    // torsion terms follow the span between the rigid arms.
                    double spanClear = ElementL[i];
                    // spanReal is the length between the rigid arms, and spanElem is the length
                    // between the hinges reported by RLHinge.
                    double spanReal = spanClear - armI - armJ;
                    RLHinge(i, out double rh_i, out double rh_j);
                    double spanElem = spanClear - rh_i - rh_j;
                    // FillTimoshenko builds kLocal over spanElem, and the shear ratios it returns
                    // are stored into FaiY and FaiZ.
                    MIBEZO.Analysis.FrameLocalStiffness.FillTimoshenko(kLocal,ElementE[i],ElementA[i],ElementG[i],ElementJ[i],ElementI22[i],ElementI33[i],ElementAS22[i],ElementAS33[i],spanElem,out FaiY[i],out FaiZ[i]);
                    // conservationScale is the ratio spanReal/spanClear. For example, L = 6 with
                    // arms 0.5 and 0.5 gives 5/6.
                    double conservationScale = spanReal / spanClear;
                    // axial (0, 6) and torsion (3, 9) terms
                    int[] removedDofs = { 0, 6, 3, 9 };
                    // The row % 6 == col % 6 test keeps only the axial pairs (0,0), (0,6), (6,0),
                    // (6,6) and the torsion pairs (3,3), (3,9), (9,3), (9,9). It scales those
                    // eight entries and leaves the axial-torsion cross terms alone.
                    foreach (int row in removedDofs)
                        foreach (int col in removedDofs)
                            if (row % 6 == col % 6)
                                kLocal[row, col] *= conservationScale;
                }
                else
                {
                    // The end-offset model passes each end's offset times the rigid-zone factor.
                    // FaiY and FaiZ are written by the call, as in the rigid-link path.
                    MIBEZO.Analysis.FrameLocalStiffness.FillTimoshenkoWithRigidEnds(kLocal,ElementE[i],ElementA[i],ElementG[i],ElementJ[i],ElementI22[i],ElementI33[i],ElementAS22[i],ElementAS33[i],ElementL[i],ElementEndOffsetI[i] * ElementRigidzonefactor[i],ElementEndOffsetJ[i] * ElementRigidzonefactor[i],out FaiY[i],out FaiZ[i]);
                }

                // The filled kLocal is copied into the shared KLineElement_L0 slice for element i,
                // where later steps read it.
                for (int n = 0; n < 12; n++)
                    for (int j = 0; j < 12; j++)
                        KLineElement_L0[i, n, j] = kLocal[n, j];
            }

            // As in the other variant, beam ordering waits until every element is processed.
            if (Myglobals.OrderBeamsFirst == 1) AmsDraw.OrderBeams();

            // Locationmatrix runs last, and only when local is 0.
            if (local == 0) Locationmatrix();
        }
    }
}
