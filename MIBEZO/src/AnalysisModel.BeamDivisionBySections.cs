/*
 * Splits one structural beam into consecutive analysis frames, finds or creates the joints at
 * their ends, spreads the beam's point and distributed loads over the pieces, and puts the beam's
 * end releases back onto the outer pieces. DivideBeamBySections walks along the beam axis one part
 * at a time. For each part, addbeams reuses joints within 0.01 or appends new ones, appends a
 * frame cloned from the source beam and resets its releases, and the caller then bins the loads
 * into it. Both methods share the FrameNumber and JointNumber counters and the anyDiaphram field,
 * which must be set before addbeams runs. GetJointsConnections builds per-joint frame lists from
 * the finished frame table, and RemapAnalysisFrameDataAfterEndFlip mirrors a frame's end data and
 * load positions.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Appends Parts new analysis frames for AnyBeam, one for each PartLength[1..Parts] entry
        /// (index 0 is not read), laid end to end from the first joint along the beam direction.
        /// The lengths are expected to sum to the beam length; they are not rescaled, so the last
        /// part ends wherever the sum lands. New frames are numbered Z + 1 up to the final
        /// FrameNumber, where Z is FrameNumber on entry.
        /// </summary>
        private void DivideBeamBySections(int AnyBeam, int Parts, double[] PartLength)
        {
            System.Windows.Forms.Form mainForm = MainForm.TryGetMainForm();
            // Returns without adding anything when the bridge has no frame for AnyBeam.
            if (!MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetFrame(AnyBeam, out MIBEZO.Classes.StructuralFrameElement frameRef)) return;
            // XReleaseI and XReleaseJ start from the per-beam arrays. A nonzero value marks that
            // end as released, both for the stiffening test and for choosing which part receives
            // the end releases.
            int XReleaseI = FrameElementreleaseI[AnyBeam];
            int XReleaseJ = FrameElementreleaseJ[AnyBeam];
            // With a rigid-zone factor of zero, an end is also flagged as released when any of its
            // six release components differs from -1, the value addbeams writes on every new part.
            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(AnyBeam) == 0)
            {
                if (!(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(AnyBeam) == -1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(AnyBeam) == -1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(AnyBeam) == -1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(AnyBeam) == -1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(AnyBeam) == -1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(AnyBeam) == -1))
                {
                    XReleaseI = 1;
                }
                // Same test for the six J-end components.
                if (!(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(AnyBeam) == -1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(AnyBeam) == -1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(AnyBeam) == -1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(AnyBeam) == -1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(AnyBeam) == -1 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(AnyBeam) == -1))
                {
                    XReleaseJ = 1;

                }
            }

            int Parallels = 0;
            int Section = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(AnyBeam);
            double RotateAngle = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(AnyBeam);
            int Secondary = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondary(AnyBeam);
            int FirstJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(AnyBeam);
            int SecondJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(AnyBeam);

            // anyDiaphram is a shared field that addbeams reads to tag new joints, so it has to be
            // set here before any part is added.
            anyDiaphram = 0;
            int fa = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDiaphragmIndex(FirstJoint);
            int fb = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDiaphragmIndex(SecondJoint);
            // When both end joints have a diaphragm, the first joint's index is used; otherwise
            // the end that has one supplies it, and 0 remains when neither does.
            if (fa > 0 & fb > 0 && fa == fb) anyDiaphram = fa;
            else if (fa > 0 & fb > 0) anyDiaphram = fa; else if (fa > 0) anyDiaphram = fa; else if (fb > 0) anyDiaphram = fb;

            double FirstX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(FirstJoint);
            double FirstY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(FirstJoint);
            double FirstZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(FirstJoint);
            double SecondX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(SecondJoint);
            double SecondY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(SecondJoint);
            double SecondZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(SecondJoint);
            // The stored length is preferred; only a zero or negative value falls back to the
            // straight-line distance between the end joints.
            double L = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(AnyBeam);
            if (L <= 0) L = AmsDraw.Length3D(FirstX, FirstY, FirstZ, SecondX, SecondY, SecondZ);

            // Direction cosines along the beam. Each part end is the previous end plus its length
            // times these, so every part end stays on the original axis. Example: ends (0,0,0) and
            // (3,4,0) with L = 5 give (0.6, 0.8, 0).
            double cx = (SecondX - FirstX) / L;
            double cy = (SecondY - FirstY) / L;
            double cz = (SecondZ - FirstZ) / L;

            double PartfirstX = FirstX;
            double PartfirstY = FirstY;
            double PartfirstZ = FirstZ;

            double distancePartfirst = 0;
            double distancePartsecond = 0;
            // Z keeps FrameNumber from before any part is added, so Z + 1 is the first part and,
            // after the loop, FrameNumber is the last.
            int Z = FrameNumber;

            double partLenght = 0;
            double partSecondCordX = 0;
            double partSecondCordY = 0;
            double partSecondCordZ = 0;

            // End offsets are divided by 1000 so they can be compared with L and with the running
            // part distances below.
            double relI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(AnyBeam) / 1000.0;
            double relJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(AnyBeam) / 1000.0;
            double rigidVal = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(AnyBeam);

            // offI2 and offJ2 are the rigid share of each end offset. Example: relI = 0.4 and a
            // factor of 0.5 give offI2 = 0.2. A factor of 0 makes both zero, which turns off
            // end-part stiffening and sends the releases down the offI2 == 0 and offJ2 == 0
            // branches.
            double offI2 = relI * rigidVal;
            double offJ2 = relJ * rigidVal;
            // When RLActiveFrame reports true, rigid offsets and release flags are zeroed, so no
            // part is stiffened and the end releases go straight onto the outer faces.
            // RLComputePartArms receives the index that the first part will get.
            bool rlActive = RLActiveFrame(AnyBeam);
            if (rlActive)
            {
                offI2 = 0.0;
                offJ2 = 0.0;
                XReleaseI = 0;
                XReleaseJ = 0;
                RLComputePartArms(AnyBeam, Parts, PartLength, Z + 1);
            }
            // Each pass adds exactly one frame through addbeams, so after that call FrameNumber is
            // the part being filled in this pass.
            for (int I = 1; I <= Parts; I++)
            {
                
                // Part lengths, running distances and load positions are all rounded to 15 digits
                // so that the boundary comparisons below compare matching values.
                partLenght = System.Math.Round(PartLength[I], 15);
                partSecondCordX = PartfirstX + partLenght * cx;
                partSecondCordY = PartfirstY + partLenght * cy;
                partSecondCordZ = PartfirstZ + partLenght * cz;
                addbeams(AnyBeam, PartfirstX, PartfirstY, PartfirstZ, partSecondCordX, partSecondCordY, partSecondCordZ);
                // FrameParts lists, per source beam and 1-based, the analysis frames made from it.
                FramePartsN[AnyBeam] = FramePartsN[AnyBeam] + 1;
                FrameParts[AnyBeam, FramePartsN[AnyBeam]] = FrameNumber;
                // PartTarteeb marks part order: 0 for middle parts here, then 1 for the first part
                // and 2 for the last part after the loop.
                PartTarteeb[FrameNumber] = 0;
                PartfirstX = partSecondCordX;
                PartfirstY = partSecondCordY;
                PartfirstZ = partSecondCordZ;
                // distancePartsecond is the running end of the current part, measured from the
                // first joint. distancePartFirst is that part's start. The load binning uses
                // distancePartfirst (lowercase f), which is moved to the same value at the end of
                // each pass.
                distancePartsecond = System.Math.Round(distancePartsecond + partLenght, 15);
                double distancePartFirst = distancePartsecond - partLenght;

                bool overlapRelI = (XReleaseI != 0) && (offI2 != 0) && (relI > offI2 + 1e-9)
                    && (distancePartFirst >= offI2 - 1e-9) && (distancePartsecond <= relI + 1e-9);
                // Mirror test for the J end, measured from the far end: the piece must lie between
                // L - relJ and L - offJ2.
                bool overlapRelJ = (XReleaseJ != 0) && (offJ2 != 0) && (relJ > offJ2 + 1e-9)
                    && (distancePartFirst >= (L - relJ) - 1e-9) && (distancePartsecond <= (L - offJ2) + 1e-9);
                // The first part is stiffened whenever offI2 is nonzero, and the last whenever
                // offJ2 is nonzero, whatever their lengths. With a single part both tests refer to
                // the same frame, and the single compound condition multiplies its modifiers only
                // once.
                if ((((offI2 != 0) & (I == 1)) || ((offJ2 != 0) & (I == Parts))) || overlapRelI || overlapRelJ)
                {
                    // Scaling the shear and bending modifiers by a million makes the piece act
                    // nearly rigid; the axial and torsion modifiers keep their cloned values.
                    FrameElement[FrameNumber].ModifiersShear2 = FrameElement[FrameNumber].ModifiersShear2 * 1000000;
                    FrameElement[FrameNumber].ModifiersShear3 = FrameElement[FrameNumber].ModifiersShear3 * 1000000;
                    FrameElement[FrameNumber].ModifiersI2 = FrameElement[FrameNumber].ModifiersI2 * 1000000;
                    FrameElement[FrameNumber].ModifiersI3 = FrameElement[FrameNumber].ModifiersI3 * 1000000;
                }
                
                int Q = 0;

                // Each point load goes to the part whose half-open range [start, end) contains it,
                // so a load exactly on an inner boundary goes to the later part.
                for (int D=1; D<=MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPNumber(AnyBeam); D++)
                {
                    double value = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPValue(AnyBeam, D);
                    
                    // Stored load distances are fractions of the beam length; multiplying by L
                    // gives the position along the axis.
                    double distance = System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDistance(AnyBeam, D) * L, 15);
                    if (distance >= distancePartfirst & distance < distancePartsecond)
                    {
                        Q = Q + 1;
                        FrameElement[FrameNumber].LoadPValue[Q] = value;
                        // The position is re-expressed as a fraction of this part. Example: with L
                        // = 6 and parts of 2 and 4, a load at 0.5 sits at 3.0, falls in the second
                        // part [2, 6) and gets (3 - 2) / 4 = 0.25.
                        FrameElement[FrameNumber].LoadPDistance[Q] = System.Math.Round((distance - distancePartfirst) / partLenght, 15);
                        FrameElement[FrameNumber].LoadPType[Q] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPType(AnyBeam, D);
                        FrameElement[FrameNumber].LoadPDirection[Q] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(AnyBeam, D);
                        FrameElement[FrameNumber].LoadPPattern[Q] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPPattern(AnyBeam, D);
                        FrameElement[FrameNumber].LoadPStyle[Q] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPStyle(AnyBeam, D);
                    }
                    // A load exactly at the beam end lies outside every half-open range, so it is
                    // added to the last part at fraction 1. This relies on the rounded running sum
                    // equalling the rounded load position exactly.
                    if (distance == distancePartsecond & I == Parts)
                    {
                        Q = Q + 1;
                        FrameElement[FrameNumber].LoadPValue[Q] = value;
                        FrameElement[FrameNumber].LoadPDistance[Q] = 1;
                        FrameElement[FrameNumber].LoadPType[Q] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPType(AnyBeam, D);
                        FrameElement[FrameNumber].LoadPDirection[Q] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(AnyBeam, D);
                        FrameElement[FrameNumber].LoadPPattern[Q] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPPattern(AnyBeam, D);
                        FrameElement[FrameNumber].LoadPStyle[Q] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPStyle(AnyBeam, D);
                    }
                }
                // LoadPNumber becomes the count written for this part; entries are 1-based and Q
                // restarts at zero for each part.
                FrameElement[FrameNumber].LoadPNumber = Q;
                int Y = 0;

                // c1, c2, d1 and d2 outlive each load iteration, but every branch that sets signal
                // to 1 assigns all four, so no value carries over from a previous load.
                double c1 = 0;
                double c2 = 0;
                double d1 = 0;
                double d2 = 0;

                // A distributed load runs linearly from v1 at d1a to v2 at d2a. Each part it
                // overlaps receives the clipped piece, with end values interpolated on the
                // original line and positions converted to fractions of the part.
                for (int D = 1; D <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDNumber(AnyBeam); D++)
                {
                    double v1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue1(AnyBeam, D);
                    double d1a = System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance1(AnyBeam, D) * L, 15);
                    double v2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue2(AnyBeam , D);
                    double d2a = System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance2(AnyBeam, D) * L, 15);
                    double uni  = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDUniform(AnyBeam, D);
                    int signal = 0;

                    // The cases are tried in this order: wholly inside, starting inside and
                    // running past the end, starting before and ending inside, then covering the
                    // whole part. A load with no overlap leaves signal at 0.
                    if (v1 != 0 | v2 != 0)
                    {
                        if (d1a >= distancePartfirst & d2a <= distancePartsecond)
                        {
                            d1 = System.Math.Round((d1a - distancePartfirst) / partLenght, 15);
                            d2 = System.Math.Round((d2a - distancePartfirst) / partLenght, 15);
                            c1 = v1;
                            c2 = v2;
                            signal = 1;

                        }
                        else
                        {
                            // Clipped at the part end. Example: a load of 2 at 1 m rising to 6 at
                            // 5 m on part [0, 3] gives d1 = 1/3 and c1 = 2; then e = 2 and l = 4,
                            // so c2 = 2/4 * 4 + 2 = 4 at d2 = 1.
                            if (d1a >= distancePartfirst & d1a <= distancePartsecond & d2a >= distancePartsecond)
                            {
                               d1 = System.Math.Round((d1a - distancePartfirst) / partLenght, 15);
                               c1 = v1;
                               double c = v2 - v1;
                               double l = d2a - d1a;
                               double e = distancePartsecond - d1a;
                               d2 = 1;
                               c2 = (e / l * c) + v1;
                                signal = 1;
                            }
                            else
                            {
                                // Clipped at the part start. The same load on part [3, 6] gives e
                                // = 2, so c1 = 4 at d1 = 0, and c2 = 6 at d2 = (5 - 3) / 3 = 2/3.
                                if (d1a <= distancePartfirst & d2a >= distancePartfirst & d2a <= distancePartsecond)
                                {
                                    d2 = System.Math.Round((d2a - distancePartfirst) / partLenght, 15);
                                    c2 = v2;
                                    double c = v2 - v1;
                                    double l = d2a - d1a;
                                    double e = distancePartfirst - d1a;
                                    d1 = 0;
                                    c1 = ((e / l) * c) + v1;
                                    signal = 1;
                                }
                                else
                                {

                                    // The load spans the whole part, so both ends are
                                    // interpolated. Example: 2 at 1 to 6 at 5 on part [2, 4] gives
                                    // c1 = 3 and c2 = 5 over fractions 0 to 1.
                                    if (d1a <= distancePartfirst & d2a >= distancePartsecond)
                                    {
                                        double c = v2-v1;
                                        double l = d2a - d1a;
                                        double e = distancePartfirst - d1a;
                                        c1 = (e / l) * c + v1;
                                        e = distancePartsecond - d1a;
                                        c2 = (e / l) * c + v1;
                                        d1 = 0;
                                        d2 = 1;
                                        signal = 1;

                                    }                                 
                                }
                            }
                        }
                    }
                    // When no trapezoid piece was made but the load has a nonzero uniform value, a
                    // zero-valued record spanning the whole part still carries that value. This
                    // also happens on parts that the trapezoid itself does not reach.
                    if ((signal == 0) && uni != 0)
                    {
                        c1 = 0;
                        c2 = 0;
                        d1 = 0;
                        d2 = 1;
                        signal = 1;
                    }

                    if (signal == 1)
                    {
                        Y++;
                        FrameElement[FrameNumber].LoadDValue1[Y] = c1;
                        FrameElement[FrameNumber].LoadDValue2[Y] = c2;
                        // Only the first two trapezoid points are used: values 3 and 4 are zero
                        // and distances 3 and 4 repeat d2, a layout that the end-flip remap
                        // reverses as a whole.
                        FrameElement[FrameNumber].LoadDValue3[Y] = 0;
                        FrameElement[FrameNumber].LoadDValue4[Y] = 0;
                        FrameElement[FrameNumber].LoadDDistance1[Y] = d1;
                        FrameElement[FrameNumber].LoadDDistance2[Y] = d2;
                        FrameElement[FrameNumber].LoadDDistance3[Y] = d2;
                        FrameElement[FrameNumber].LoadDDistance4[Y] = d2;
                        FrameElement[FrameNumber].LoadDUniform[Y] = uni;
                        FrameElement[FrameNumber].LoadDType[Y] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDType(AnyBeam, D);
                        FrameElement[FrameNumber].LoadDDirection[Y] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(AnyBeam, D);
                        FrameElement[FrameNumber].LoadDPattern[Y] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDPattern(AnyBeam, D);
                        FrameElement[FrameNumber].LoadDStyle[Y] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDStyle(AnyBeam, D);
                    }
                }
                
                FrameElement[FrameNumber].LoadDNumber = Y;
                // Moves the start used by the load binning to this part's end.
                distancePartfirst = distancePartsecond;
            }

            // Order matters here: with one part, Z + 1 equals FrameNumber, so the later write
            // leaves it marked 2.
            PartTarteeb[Z + 1] = 1;
            PartTarteeb[FrameNumber] = 2;
            
            if (offI2 == 0)
            {
                if (relI == 0 || XReleaseI == 0)
                {
                    FrameElement[Z + 1].ReleaseAxialI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(AnyBeam);
                    FrameElement[Z + 1].ReleaseShear2I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(AnyBeam);
                    FrameElement[Z + 1].ReleaseShear3I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(AnyBeam);
                    FrameElement[Z + 1].ReleaseTorsionI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(AnyBeam);
                    FrameElement[Z + 1].ReleaseMoment22I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(AnyBeam);
                    FrameElement[Z + 1].ReleaseMoment33I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(AnyBeam);
                }
                else
                {
                    FrameElement[Z + 1].ReleaseAxialJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(AnyBeam);
                    FrameElement[Z + 1].ReleaseShear2J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(AnyBeam);
                    FrameElement[Z + 1].ReleaseShear3J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(AnyBeam);
                    FrameElement[Z + 1].ReleaseTorsionJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI( AnyBeam);
                    FrameElement[Z + 1].ReleaseMoment22J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(AnyBeam);
                    FrameElement[Z + 1].ReleaseMoment33J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(AnyBeam);

                }
            }
            else
            {
                // With a rigid offset at I, the releases go to the J end of the first, stiffened
                // part when the flag is 0. Otherwise they go to the J end of the second part,
                // which requires Parts to be at least 2.
                if (XReleaseI == 0)
                {
                    FrameElement[Z + 1].ReleaseAxialJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI( AnyBeam);
                    FrameElement[Z + 1].ReleaseShear2J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(AnyBeam);
                    FrameElement[Z + 1].ReleaseShear3J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(AnyBeam);
                    FrameElement[Z + 1].ReleaseTorsionJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(AnyBeam);
                    FrameElement[Z + 1].ReleaseMoment22J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(AnyBeam);
                    FrameElement[Z + 1].ReleaseMoment33J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(AnyBeam);
                }
                else
                {
                    FrameElement[Z + 2].ReleaseAxialJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(AnyBeam);
                    FrameElement[Z + 2].ReleaseShear2J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(AnyBeam);
                    FrameElement[Z + 2].ReleaseShear3J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(AnyBeam);
                    FrameElement[Z + 2].ReleaseTorsionJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(AnyBeam);
                    FrameElement[Z + 2].ReleaseMoment22J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(AnyBeam);
                    FrameElement[Z + 2].ReleaseMoment33J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(AnyBeam);
                }
            }

            if (offJ2 == 0)
            {
                if (relJ == 0 || XReleaseJ == 0)
                {
                    FrameElement[FrameNumber].ReleaseAxialJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(AnyBeam);
                    FrameElement[FrameNumber].ReleaseShear2J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(AnyBeam);
                    FrameElement[FrameNumber].ReleaseShear3J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(AnyBeam);
                    FrameElement[FrameNumber].ReleaseTorsionJ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(AnyBeam);
                    FrameElement[FrameNumber].ReleaseMoment22J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(AnyBeam);
                    FrameElement[FrameNumber].ReleaseMoment33J = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(AnyBeam);
                }
                else
                {
                    FrameElement[FrameNumber].ReleaseAxialI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(AnyBeam);
                    FrameElement[FrameNumber].ReleaseShear2I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(AnyBeam);
                    FrameElement[FrameNumber].ReleaseShear3I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(AnyBeam);
                    FrameElement[FrameNumber].ReleaseTorsionI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(AnyBeam);
                    FrameElement[FrameNumber].ReleaseMoment22I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(AnyBeam);
                    FrameElement[FrameNumber].ReleaseMoment33I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(AnyBeam);
                }
            }
            else
            {
                if (XReleaseJ == 0)
                {
                    FrameElement[FrameNumber].ReleaseAxialI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(AnyBeam);
                    FrameElement[FrameNumber].ReleaseShear2I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(AnyBeam);
                    FrameElement[FrameNumber].ReleaseShear3I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(AnyBeam);
                    FrameElement[FrameNumber].ReleaseTorsionI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(AnyBeam);
                    FrameElement[FrameNumber].ReleaseMoment22I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(AnyBeam);
                    FrameElement[FrameNumber].ReleaseMoment33I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(AnyBeam);
                }
                else
                {
                    // FrameNumber - 1 is the second-to-last part, so this branch also requires at
                    // least two parts.
                    FrameElement[FrameNumber-1].ReleaseAxialI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(AnyBeam);
                    FrameElement[FrameNumber-1].ReleaseShear2I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(AnyBeam);
                    FrameElement[FrameNumber-1].ReleaseShear3I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(AnyBeam);
                    FrameElement[FrameNumber-1].ReleaseTorsionI = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(AnyBeam);
                    FrameElement[FrameNumber-1].ReleaseMoment22I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(AnyBeam);
                    FrameElement[FrameNumber-1].ReleaseMoment33I = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(AnyBeam);
                }
            }

        }
        
        /// <summary>
        /// Appends one analysis frame between two points. It reuses existing joints that lie within
        /// 0.01 on every axis of the rounded coordinates and appends new joints otherwise. The new
        /// frame starts from the source beam, gets a type from its orientation, and has every
        /// release set to -1 for the caller to overwrite.
        /// </summary>
        private void addbeams(int  AnyBeam,  double FirstX, double FirstY, double FirstZ, double SecondX, double SecondY, double SecondZ)
        {
            
            
            var sensetive = 0.01;                   
            // Coordinates are rounded to the shared rounding digit count, both for matching and
            // for storing on new joints.
            double Fx = System.Math.Round(FirstX, rounding);
            double Fy = System.Math.Round(FirstY, rounding);
            double Fz = System.Math.Round(FirstZ, rounding);            
            double Sx = System.Math.Round(SecondX, rounding);
            double Sy = System.Math.Round(SecondY, rounding);
            double Sz = System.Math.Round(SecondZ, rounding);
            double firstCheckX = Fx;
            double firstCheckY = Fy;
            double firstCheckZ = Fz;            
            int a1 = 0;
            int a2 = 0;
            // 1000 is the starting best distance; any candidate has already passed the 0.01
            // per-axis box, so every match beats it.
            double distance1 = 1000;
            double distance2 = 1000;
               
            // Among all joints inside the box the closest one wins; ties keep the lower index
            // because the comparison is strict.
            for (int MD = 1; MD<=JointNumber; MD++)
            {
                if ((System.Math.Abs(JointXReal[MD] - Fx) <= sensetive) && (System.Math.Abs(JointYReal[MD] - Fy) <= sensetive) && (System.Math.Abs(JointZReal[MD] - Fz) <= sensetive))
                {
                    double d = AmsDraw.Length3D(JointXReal[MD], JointYReal[MD], JointZReal[MD], Fx, Fy, Fz);
                    if (d < distance1) { distance1 = d; a1 = MD; }
                }
                if ((System.Math.Abs(JointXReal[MD] - Sx) <= sensetive) && (System.Math.Abs(JointYReal[MD] - Sy) <= sensetive) && (System.Math.Abs(JointZReal[MD] - Sz) <= sensetive))
                {
                    double d = AmsDraw.Length3D(JointXReal[MD], JointYReal[MD], JointZReal[MD], Sx, Sy, Sz);
                    if (d < distance2) { distance2 = d; a2 = MD; }
                }
            }
            int y1 = a1;
            int y2 = a2;

            // If both ends matched the same joint, which a very short part can cause, the end
            // closer to that joint keeps it. The other end takes the first other joint in its box
            // by index, not by distance, or 0 if there is none. When the two distances are equal,
            // the second end keeps the joint.
            if ((a1 == a2) && (a1 != 0))
            {
                
                if (distance1 < distance2)
                {
                    y1 = a1;
                    y2 = 0;
                    for (int MD = 1; MD <= JointNumber; MD++)
                    {
                        if ((System.Math.Abs(JointXReal[MD] - Sx) <= sensetive) && (System.Math.Abs(JointYReal[MD] - Sy) <= sensetive) && (System.Math.Abs(JointZReal[MD] - Sz) <= sensetive) && (MD != y1))
                        {
                            y2 = MD;
                            break;
                        }
                    }
                }
                else 
                {
                    y2 = a2;
                    y1 = 0;
                    for (int MD = 1; MD <= JointNumber; MD++)
                    {
                        if ((System.Math.Abs(JointXReal[MD] - Fx) <= sensetive) && (System.Math.Abs(JointYReal[MD] - Fy) <= sensetive) && (System.Math.Abs(JointZReal[MD] - Fz) <= sensetive) && (MD != y2))
                        {
                            y1 = MD;
                            break;
                        }
                    }
                }
            }

            // With no match, a joint is appended at the rounded point and tagged with anyDiaphram,
            // so that field must already hold the beam's diaphragm.
            if (y1 == 0)
            {            
                JointNumber++;

                y1 = JointNumber;
                JointXReal[y1] = Fx;
                JointYReal[y1] = Fy;
                JointZReal[y1] = Fz;
                JointDiaphindex[y1] = anyDiaphram;
            }
            else
            {
                // A matched joint gains a diaphragm only when it has none; an existing index is
                // never replaced.
                if (anyDiaphram > 0 && JointDiaphindex[y1] == 0) JointDiaphindex[y1] = anyDiaphram;
            }

            if (y2 == 0)
            {
             
                JointNumber++;

                y2 = JointNumber; 
                JointXReal[y2] = Sx; 
                JointYReal[y2] = Sy; 
                JointZReal[y2] = Sz;
                JointDiaphindex[y2] = anyDiaphram;
            }
            else
            {
                if (anyDiaphram > 0 && JointDiaphindex[y2] == 0) JointDiaphindex[y2] = anyDiaphram;
            }

            // The frame table is grown before the new slot is written.
            FrameNumber = FrameNumber + 1;
            EnsureAnalysisFrameCapacity(FrameNumber);
            // The new frame starts from a clone of the source beam converted to the analysis form;
            // its joints, length, type and releases are then overwritten.
            var prototype = MIBEZO.Core.Model.StructuralModelAnalysisBridge.CloneStructuralFrameForAnalysis(AnyBeam);
            var computingFrame = MIBEZO.Core.Model.StructuralModelAnalysisBridge.ToAnalysisFrameWorkspace(prototype);
            FrameElement[FrameNumber] = computingFrame;
            FrameElement[FrameNumber].FirstJoint = y1;
            FrameElement[FrameNumber].SecondJoint = y2;

            double colX1 = JointXReal[y1], colY1 = JointYReal[y1], colZ1 = JointZReal[y1];
            double colX2 = JointXReal[y2], colY2 = JointYReal[y2], colZ2 = JointZReal[y2];
            // The length comes from the matched joint coordinates, not from the requested points,
            // so snapping within 0.01 can change it slightly.
            FrameElement[FrameNumber].Length = System.Math.Round(AmsDraw.Length3D(
                                                     colX1, colY1, colZ1, colX2, colY2, colZ2), rounding);
            // Orientation type with a 1e-3 tolerance: 1 when both ends share Z, 2 when they share
            // X and Y, otherwise 3. Z is tested first, so a zero-length frame gets 1.
            if (System.Math.Abs(colZ1 - colZ2) < 1e-3)
                FrameElement[FrameNumber].LegacyType = 1;          
            else if (System.Math.Abs(colX1 - colX2) <= 1e-3 && System.Math.Abs(colY1 - colY2) <= 1e-3)
                FrameElement[FrameNumber].LegacyType = 2;         
            else
                FrameElement[FrameNumber].LegacyType = 3;         
            // Every release is reset to -1 on each new part; DivideBeamBySections then restores
            // the beam's end releases onto the outer parts.
            FrameElement[FrameNumber].ReleaseAxialI = -1;
            FrameElement[FrameNumber].ReleaseShear2I = -1;
            FrameElement[FrameNumber].ReleaseShear3I = -1;
            FrameElement[FrameNumber].ReleaseTorsionI = -1;
            FrameElement[FrameNumber].ReleaseMoment22I = -1;
            FrameElement[FrameNumber].ReleaseMoment33I = -1;
            FrameElement[FrameNumber].ReleaseAxialJ = -1;
            FrameElement[FrameNumber].ReleaseShear2J = -1;
            FrameElement[FrameNumber].ReleaseShear3J = -1;
            FrameElement[FrameNumber].ReleaseTorsionJ = -1;
            FrameElement[FrameNumber].ReleaseMoment22J = -1;
            FrameElement[FrameNumber].ReleaseMoment33J = -1;
        }

        /// <summary>
        /// Builds a 1-based list, for each joint, of the frames that touch it: JointBeamConnectionN
        /// holds the count and JointBeam[joint, k] holds the frame index. Counts are only added to,
        /// never reset, so they must start at zero before the call. A frame whose two ends are the
        /// same joint is listed there twice.
        /// </summary>
        private void GetJointsConnections()
        {
            int a = 0;
            int b = 0;
            int c = 0;
            for (int MJ = 1; MJ<= FrameNumber; MJ++)
            {
                a = FrameElement[MJ].FirstJoint;
                b = FrameElement[MJ].SecondJoint;
                // Example: the third frame reaching joint 7 is stored at JointBeam[7, 3] and
                // leaves the count at 3.
                c = JointBeamConnectionN[a]+ 1;
                JointBeamConnectionN[a] = c;
                JointBeam[a, c] = MJ;
                c = JointBeamConnectionN[b] + 1;
                JointBeamConnectionN[b] = c;
                JointBeam[b, c] = MJ;
                
            }
        }

        // Swaps the I and J end data of a frame whose end joints were reversed.
        private void RemapAnalysisFrameDataAfterEndFlip(int i)
        {
            var fe = FrameElement[i];

            double tmp;

            // Scalar I/J endpoint data
            tmp = fe.EndOffsetI;        fe.EndOffsetI = fe.EndOffsetJ;        fe.EndOffsetJ = tmp;
            // The DeltaX, DeltaY and DeltaZ pairs are swapped along with the end offsets, so each
            // value stays with the physical end it belonged to.
            tmp = fe.DeltaX1;           fe.DeltaX1 = fe.DeltaX2;              fe.DeltaX2 = tmp;
            tmp = fe.DeltaY1;           fe.DeltaY1 = fe.DeltaY2;              fe.DeltaY2 = tmp;
            tmp = fe.DeltaZ1;           fe.DeltaZ1 = fe.DeltaZ2;              fe.DeltaZ2 = tmp;

            tmp = fe.ReleaseAxialI;     fe.ReleaseAxialI = fe.ReleaseAxialJ;      fe.ReleaseAxialJ = tmp;
            tmp = fe.ReleaseShear2I;    fe.ReleaseShear2I = fe.ReleaseShear2J;    fe.ReleaseShear2J = tmp;
            tmp = fe.ReleaseShear3I;    fe.ReleaseShear3I = fe.ReleaseShear3J;    fe.ReleaseShear3J = tmp;
            tmp = fe.ReleaseTorsionI;   fe.ReleaseTorsionI = fe.ReleaseTorsionJ;  fe.ReleaseTorsionJ = tmp;
            tmp = fe.ReleaseMoment22I;  fe.ReleaseMoment22I = fe.ReleaseMoment22J; fe.ReleaseMoment22J = tmp;
            tmp = fe.ReleaseMoment33I;  fe.ReleaseMoment33I = fe.ReleaseMoment33J; fe.ReleaseMoment33J = tmp;

            // LoadP entries live on [0..1] of the frame length; reflect around the mid-plane.
            for (int p = 1; p <= fe.LoadPNumber; p++)
                fe.LoadPDistance[p] = 1.0 - fe.LoadPDistance[p];

            // LoadD trapezoids: (d1..d4) reflect and swap, (v1..v4) reverse order.
            for (int d = 1; d <= fe.LoadDNumber; d++)
            {
                // All eight values are read before any write, because each output slot takes its
                // data from the opposite slot.
                double d1 = fe.LoadDDistance1[d];
                double d2 = fe.LoadDDistance2[d];
                double d3 = fe.LoadDDistance3[d];
                double d4 = fe.LoadDDistance4[d];
                double v1 = fe.LoadDValue1[d];
                double v2 = fe.LoadDValue2[d];
                double v3 = fe.LoadDValue3[d];
                double v4 = fe.LoadDValue4[d];

                // Distances are reflected and reversed so they stay ascending. Example: a record
                // from DivideBeamBySections with d1 = 0.2 and d2 = d3 = d4 = 0.5 becomes 0.5, 0.5,
                // 0.5, 0.8.
                fe.LoadDDistance1[d] = 1.0 - d4;
                fe.LoadDDistance2[d] = 1.0 - d3;
                fe.LoadDDistance3[d] = 1.0 - d2;
                fe.LoadDDistance4[d] = 1.0 - d1;

                // Values are reversed to match. Continuing the example, v1 = 2, v2 = 4, v3 = v4 =
                // 0 become 0, 0, 4, 2, so the ramp that ran from 2 at 0.2 to 4 at 0.5 now runs
                // from 4 at 0.5 to 2 at 0.8.
                fe.LoadDValue1[d] = v4;
                fe.LoadDValue2[d] = v3;
                fe.LoadDValue3[d] = v2;
                fe.LoadDValue4[d] = v1;
            }
        }

    }
    
}
