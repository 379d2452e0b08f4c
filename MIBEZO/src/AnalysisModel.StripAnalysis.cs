/*
 * Builds a straight-line frame model of one strip and solves it for every load case.
 * AnalysisRunstrip reads the strip's part lengths, support types, section shapes and slab
 * sections. It places the joints along X and fills the per-element section and material
 * properties, a transformation matrix and a 12x12 local stiffness matrix that includes shear
 * deformation. It then calls the class's assembly and solve routines in a fixed order and ends
 * with ArrangeLoadsStrip. ArrangeLoadsStrip turns each part's strip load into one uniform
 * distributed load per case and runs the load, displacement, force, result and reaction routines
 * for that case. All data passes through fields of the partial class, so the arrays built here
 * must exist before the load loop runs.
 */
using System;
using MIBEZO.Classes;
using System.Windows.Forms;
using System.Drawing;

namespace MIBEZO
{
    partial class AnalysisModel
    {
        /// <summary>
        /// Strip arrays are 1-based by part, while element and node arrays here are 0-based, so
        /// strip part p+1 always becomes element p and strip joint n+1 becomes node n.
        /// </summary>
        public void AnalysisRunstrip(int selectedstrip)
        {
            Frame.AnalisesSecNumbersBeam = PreCheckMaxCases;
            itIsBeamAnalysis =1;
            // The strip index is kept in a field because ArrangeLoadsStrip takes no parameter and
            // reads Strip.PartLoad through myselectedjaez.
            myselectedjaez = selectedstrip;            
            ElementNumberALL = Strip.PartN[selectedstrip];

            // A strip of n parts in a row has n+1 joints; for example, 3 parts give 4 joints.
            JointNumber = ElementNumberALL + 1;
            // anyFrame is filled at indices 1..n in the element loop below, so it needs n+1 slots,
            // and slot 0 stays 0.
            anyFrame = new int[ElementNumberALL + 1];

            // Reactions are stored per component (6 per joint), per case and per joint, and are
            // re-created for each strip so no values carry over from an earlier run.
            Globals.PNodeReactionsB = new double[6, PreCheckMaxCases, JointNumber];

            NodeDiaphindex = new int[JointNumber];

            // These diaphragm, spring and connection arrays are new zero-filled arrays sized for
            // this strip; nothing in this method writes to them after creating them.
            DiaphNodeNumber = new int[Diaphragms.Number + 1];
            // Each diaphragm row has a fixed capacity of 2000 joint slots.
            DiaphNodeI = new int[Diaphragms.Number + 1, 2000];
            AnyJointDiaph = new int[Diaphragms.Number + 1];
            DisAssigned = new int[Diaphragms.Number + 1];
            JointIsDiaphram = new int[JointNumber + Diaphragms.Number + 1];
            NodeIsDiaphram = new int[JointNumber + Diaphragms.Number + 1];

            NodeSpring = new int[JointNumber];
            NodeHasSpring = new int[JointNumber];
            NodeBeamConnectionN = new int[JointNumber];

            NodeAssignedD = new double[JointNumber, 6];
            NodeX = new double[JointNumber];
            NodeY = new double[JointNumber];
            NodeZ = new double[JointNumber];
            NodeFixX = new int[JointNumber];
            NodeFixY = new int[JointNumber];
            NodeFixZ = new int[JointNumber];
            NodeFixRX = new int[JointNumber];
            NodeFixRY = new int[JointNumber];
            NodeFixRZ = new int[JointNumber];

            // XDis accumulates part lengths so that each joint sits at the running sum of the
            // lengths of the parts before it; for example, parts of 4 and 5 give joints at X = 0,
            // 4 and 9.
            double XDis = 0;
            double maxPartLength;
            int analisesSecNumbersBeam;

            // Every joint lies on the global X axis (Y = Z = 0).
            for (int n = 0; n < JointNumber; n++)
            {
                NodeX[n] = XDis;
                NodeY[n] = 0;
                NodeZ[n] = 0;

                // The strip's support value for joint n+1 is applied to all three translations,
                // while the three rotations are always left free (0).
                NodeFixX[n] = (Strip.SupportType[selectedstrip, n + 1]);
                NodeFixY[n] = (Strip.SupportType[selectedstrip, n + 1]);
                NodeFixZ[n] = (Strip.SupportType[selectedstrip, n + 1]);
                NodeFixRX[n] = 0;
                NodeFixRY[n] = 0;
                NodeFixRZ[n] = 0;

                XDis = XDis + (Strip.PartL[selectedstrip, n + 1]);
            }

            ElementInode = new int[ElementNumberALL];
            ElementJnode = new int[ElementNumberALL];
            // Connectivity uses 1-based joint numbers, so element j runs from joint j+1 to joint
            // j+2; for example, element 0 joins joints 1 and 2, which are NodeX[0] and NodeX[1].
            for (int j = 0; j < ElementNumberALL; j++)
            {
                ElementInode[j] = j + 1;
                ElementJnode[j] = j + 2;
            }

            // The number of result sections per element comes from the longest part: ceil(longest
            // / AnalisesSecDis) + 2. For example, a longest part of 5.0 with a spacing of 0.5
            // gives ceil(10) + 2 = 12.
            maxPartLength = 0;
            analisesSecNumbersBeam = 0;
            for (int i = 1; i <= ElementNumberALL; i++)
            {
                if (maxPartLength < Strip.PartL[selectedstrip, i]) maxPartLength = Strip.PartL[selectedstrip, i];
            }
            maxPartLength = System.Math.Ceiling(maxPartLength / Frame.AnalisesSecDis)+2;
            Frame.AnalisesSecNumbersBeam = (int)(maxPartLength);
            if (Frame.AnalisesSecNumbersBeam < analisesSecNumbersBeam) Frame.AnalisesSecNumbersBeam = analisesSecNumbersBeam;

            

            // The result arrays are indexed by element (1-based up to n), by load case (1-based)
            // and by section 0..AnalisesSecNumbersBeam, which explains each +1 in the sizes.
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue1B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue2B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue3B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue4B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue5B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue6B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue7B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue8B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 1];
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.FrameResults.ResultValue9B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 1];
            

            // Section and material properties are per element and 0-based, while the release
            // arrays have n+1 slots and are written at p+1.
            ElementA = new double[ElementNumberALL];
            FaiY = new double[ElementNumberALL];
            FaiZ = new double[ElementNumberALL];
            ElementE = new double[ElementNumberALL];
            ElementG = new double[ElementNumberALL];
            ElementWperV = new double[ElementNumberALL];
            ElementI33 = new double[ElementNumberALL];
            ElementI22 = new double[ElementNumberALL];
            ElementAS22 = new double[ElementNumberALL];
            ElementAS33 = new double[ElementNumberALL];
            ElementJ = new double[ElementNumberALL];
            ElementType = new int[ElementNumberALL];
            ElementRigidzonefactor = new double[ElementNumberALL];
            ElementEndOffsetI = new double[ElementNumberALL];
            ElementEndOffsetJ = new double[ElementNumberALL];
            ElementSelfWeightOption = new int[ElementNumberALL];
            ElementAnalisesSecNumbers = new int[ElementNumberALL];
            ElementL = new double[ElementNumberALL]; ;
            ReleaseAxialI = new double[ElementNumberALL + 1];
            ReleaseAxialJ = new double[ElementNumberALL + 1];
            ReleaseShear2I = new double[ElementNumberALL + 1];
            ReleaseShear2J = new double[ElementNumberALL + 1];
            ReleaseShear3I = new double[ElementNumberALL + 1];
            ReleaseShear3J = new double[ElementNumberALL + 1];
            ReleaseMoment22I = new double[ElementNumberALL + 1];
            ReleaseMoment22J = new double[ElementNumberALL + 1];
            ReleaseMoment33I = new double[ElementNumberALL + 1];
            ReleaseMoment33J = new double[ElementNumberALL + 1];
            ReleaseTorsionI = new double[ElementNumberALL + 1];
            ReleaseTorsionJ = new double[ElementNumberALL + 1];
            // Each element has its own 12x12 transformation, stiffness and connectivity matrix,
            // and entries that are never assigned stay zero.
            TLineElement = new double[ElementNumberALL, 12, 12];
            KLineElement_L0 = new double[ElementNumberALL, 12, 12];
            ConectivityMatrix = new double[ElementNumberALL, 12, 12];
            


            double a = 0;
            double b = 0;
            double c = 0;
            double d = 0;
            double s1 = 0;
            double s2 = 0;
            double IT = 0;
            int SectionNumber = 0;
            StructuralSlab Section = null;
            int sectionNum;
            double FaiY0, FaiZ0;

            for (int p = 0; p < (ElementNumberALL); p++)
            {
                anyFrame[p + 1] = p + 1;
                // The section values are reset for each part, so a part whose shape code is
                // neither "R" nor "T" keeps zero area, inertia and torsion unless the
                // SectionNumber == 0 case below replaces them.
                a = 0; b = 0; c = 0; d = 0; s1 = 0; s2 = 0; IT = 0;
               

                // For a rectangle, c is the inertia about the 3-axis (w·h³/12) and b is the
                // inertia about the 2-axis (h·w³/12). For example, w = 0.3 and h = 0.5 give a =
                // 0.15, c = 0.003125 and b = 0.001125.
                if (Strip.PartSEC[selectedstrip, p + 1] == "R")
                {
                    double BeamWidth = Strip.PartW[selectedstrip, p + 1];
                    double BeamHight = Strip.PartH[selectedstrip, p + 1];

                    a = BeamHight * BeamWidth;
                    c = System.Math.Pow(BeamHight, 3.0) * BeamWidth / 12.0;
                    b = System.Math.Pow(BeamWidth, 3.0) * BeamHight / 12.0;

                    double BeamWidth0 = BeamWidth / 2;
                    double BeamHight0 = BeamHight / 2;

                    // The library routine returns the two effective shear areas in s1 and s2,
                    // which are later stored as ElementAS22 and ElementAS33.
                    MIBEZO.Classes.FrameSectionEffectiveShear.Rectangle(BeamHight, BeamWidth, out s1, out s2);


                    double A2 = System.Math.Pow(BeamHight, 4.0);
                    double A5 = System.Math.Pow(BeamWidth, 4.0);
                    double A3 = System.Math.Pow(BeamHight, 3.0);
                    double A6 = System.Math.Pow(BeamWidth, 3.0);
                    double A7 = A5 / 12.0 / A2;
                    double A4 = A2 / (12.0 * A5);
                    double A9 = 0.3333333333333333;

                    IT = 0;
                    // The torsion constant uses long·short³·(1/3 − 0.21·(short/long)·(1 −
                    // short⁴/(12·long⁴))), with the branch picking which side is long. For
                    // example, h = 0.5 and w = 0.3 give A7 = 0.0108 and IT = 0.5·0.027·(0.3333 −
                    // 0.21·0.6·0.9892) ≈ 0.002817.
                    if (BeamHight >= BeamWidth)
                    {
                        IT = BeamHight * A6 * (A9 - 0.21 * (BeamWidth / BeamHight) * (1 - A7));
                    }
                    else
                    {
                        IT = BeamWidth * A3 * (A9 - 0.210 * (BeamHight / BeamWidth) * (1 - A4));
                    }
                }

                // A tee is a bf×tf flange on top of a web of depth h − tf. The centroid formula C
                // implies a web width of tw at the flange and twb at the bottom, so the web is
                // treated as a trapezoid.
                if (Strip.PartSEC[selectedstrip, p + 1] == "T")
                {
                    double h = Strip.PartH[selectedstrip, p + 1];
                    double bf = Strip.PartBF[selectedstrip, p + 1];
                    double tf = Strip.PartTF[selectedstrip, p + 1];
                    double tw = Strip.PartTW[selectedstrip, p + 1];
                    double twb = Strip.PartTWB[selectedstrip, p + 1];

                    double Af = bf * tf;
                    double B = (h - tf) * (tw + twb) / 2;
                    // a is the flange area plus the trapezoidal web area.
                    a = Af + B;

                    double z_top = h - tf / 2;
                    double C = (h - tf) * ((2 * tw + twb) / (tw + twb)) / 3;
                    // Yn is the neutral-axis height measured from the bottom: flange centroid at h
                    // − tf/2, web centroid at C, weighted by their areas.
                    double Yn = (z_top * Af + C * B) / a;

                    double BeamWidth0 = bf / 2;

                    // Both parts' own inertias are moved to the neutral axis by the parallel-axis
                    // term area·(distance)²; J2 uses the trapezoid formula H³(tw² + 4·tw·twb +
                    // twb²)/(36(tw + twb)).
                    double J1 = System.Math.Pow(tf, 3.0) * bf / 12 + Af * System.Math.Pow(z_top - Yn, 2);
                    double J2 = System.Math.Pow(h - tf, 3.0) * (System.Math.Pow(tw, 2) + 4 * tw * twb + System.Math.Pow(twb, 2)) / (36 * (tw + twb)) + B * Math.Pow(C - Yn, 2);
                    c = J1 + J2; //Eq.1.6
                    double B1 = System.Math.Pow(bf, 3.0) * tf / 12;
                    double B2 = (h - tf) * (tw + twb) * (System.Math.Pow(tw, 2) + System.Math.Pow(twb, 2)) / 48;
                    // The inertia about the vertical axis adds the flange term bf³·tf/12 to an
                    // approximate web term.
                    b = B1 + B2;

                    // The tee shear-area routine takes the computed inertias, half flange width
                    // and Yn, so it must run after c, b and Yn are set.
                    MIBEZO.Classes.FrameSectionEffectiveShear.Tee(h, bf, tf, tw, twb, c, b, BeamWidth0, Yn, out s1, out s2);

                    double F1 = h - tf / 2;
                    double F2 = h - tf;
                    // For torsion only, tw is replaced by the average web width.
                    tw = (tw + twb) / 2;
                    IT = (bf * tf * System.Math.Pow(tf, 3.0) + F1 * tw * System.Math.Pow(tw, 3.0)) / 3;
                    // The torsion constant is the flange rectangle term plus a web term of height
                    // h − tf, which uses 0.105 and 192 in place of 0.21 and 12.
                    IT = bf * System.Math.Pow(tf, 3.0) * (0.3333333333333333 - 0.21 * (tf / bf) * (1 - (System.Math.Pow(tf, 4.0) / (12 * System.Math.Pow(bf, 4.0)))));
                    IT += F2 * System.Math.Pow(tw, 3.0) * (0.3333333333333333 - 0.105 * (tw / F2) * (1 - (System.Math.Pow(tw, 4.0) / (192 * System.Math.Pow(F2, 4.0)))));
                    double F3 = tf;
                    double F4 = tw;
                    double F5 = tw;
                    // F3 is the thinner and F4/F5 the thicker of flange and web; a junction term
                    // of 0.15·(thin/thick)·thick⁴ is then added.
                    if (tf > tw)
                    {
                        F3 = tw;
                        F4 = tf;
                        F5 = tf;
                    }
                    double F6 = (F3 / F4) * 0.15;
                    IT += F6 * F5 * System.Math.Pow(F5, 3.0);
                }
                // The 2-axis inertia comes from b and the 3-axis inertia from c, matching the
                // shear areas s1 to AS22 and s2 to AS33.
                ElementA[p] = a;
                ElementAS22[p] = s1;
                ElementAS33[p] = s2;
                ElementJ[p] = IT;
                ElementI22[p] = b;
                ElementI33[p] = c;

                // The slab section is found by the part's PartSL name. If the slab or its material
                // is not found, WperV, E and G keep the fresh array's 0, and E and G from a found
                // material are multiplied by 1,000,000.
                SectionNumber = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(Strip.PartSL[selectedstrip, p + 1]);
                if ((MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(SectionNumber, out Section)) && (Section != null))
                {
                    MIBEZO.Classes.StructuralMaterial MatTtt;
                    ElementWperV[p] = ((MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(Section.MaterialIndex, out MatTtt)) && (MatTtt != null)) ? MatTtt.WperV : 0;
                    MIBEZO.Classes.StructuralMaterial Matee;
                    ElementE[p] = ((MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(Section.MaterialIndex, out Matee)) && (Matee != null)) ? Matee.Elastisity * 1000000 : 0;
                    MIBEZO.Classes.StructuralMaterial Matgg;
                    ElementG[p] = ((MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(Section.MaterialIndex, out Matgg)) && (Matgg != null)) ? Matgg.ShearModulus * 1000000 : 0;
                }
                ElementType[p] = 1;

                ElementL[p] = Strip.PartL[selectedstrip, p + 1];
                // Convert.ToInt32 rounds to nearest (ties to even), and the result is at least 1.
                // For example, L = 4.3 with spacing 0.5 gives 8.6, which becomes 9, and L = 0.2
                // gives 0, which is raised to 1. The count is also written back into
                // Strip.PartSecNumbers.
                sectionNum = System.Convert.ToInt32(ElementL[p] / Frame.AnalisesSecDis);
                if (sectionNum == 0) sectionNum = 1;
                ElementAnalisesSecNumbers[p] = sectionNum;
                Strip.PartSecNumbers[selectedstrip, p + 1] = sectionNum;

                // Every one of the twelve end-release values of each element is set to −1 by
                // default.
                ReleaseAxialI[p + 1] = -1;
                ReleaseShear2I[p + 1] = -1;
                ReleaseShear3I[p + 1] = -1;
                ReleaseMoment22I[p + 1] = -1;
                ReleaseMoment33I[p + 1] = -1;
                ReleaseTorsionI[p + 1] = -1;
                ReleaseAxialJ[p + 1] = -1;
                ReleaseShear2J[p + 1] = -1;
                ReleaseShear3J[p + 1] = -1;
                ReleaseMoment22J[p + 1] = -1;
                ReleaseMoment33J[p + 1] = -1;
                ReleaseTorsionJ[p + 1] = -1;
                // When no shell section is found, all properties become 1, so the divisions by
                // G·AS and L below stay finite. The 3-shear and 33-moment release values at both
                // ends are then set to 0.
                if (SectionNumber == 0)
                {
                    ElementA[p] = 1;
                    ElementAS22[p] = 1;
                    ElementAS33[p] = 1;
                    ElementJ[p] = 1;
                    ElementI22[p] = 1;
                    ElementI33[p] = 1;
                    ElementWperV[p] = 1;
                    ElementE[p] = 1;
                    ElementG[p] = 1;
                    SectionNumber = 1;
                    ReleaseMoment33I[p + 1] = 0;
                    ReleaseMoment33J[p + 1] = 0;
                    ReleaseShear3I[p + 1] = 0;
                    ReleaseShear3J[p + 1] = 0;
                }

                // Every element lies along global X, so all elements share one 3x3 rotation block,
                // [[1,0,0],[0,0,1],[0,−1,0]], that maps local 2 to global Z and local 3 to −global
                // Y. The block is repeated four times on the diagonal for the two translation and
                // two rotation triples.
                TLineElement[p, 0, 0] = 1; //Eq.1.22 for TLineElement1(i)
                TLineElement[p, 0, 1] = 0;
                TLineElement[p, 0, 2] = 0;
                TLineElement[p, 1, 0] = 0;
                TLineElement[p, 1, 1] = 0;
                TLineElement[p, 1, 2] = 1;
                TLineElement[p, 2, 0] = 0;
                TLineElement[p, 2, 1] = (-1);
                TLineElement[p, 2, 2] = 0;
                TLineElement[p, 3, 3] = TLineElement[p, 0, 0];    //Eq.1.22 for TLineElement2(i)
                TLineElement[p, 3, 4] = TLineElement[p, 0, 1];
                TLineElement[p, 3, 5] = TLineElement[p, 0, 2];
                TLineElement[p, 4, 3] = TLineElement[p, 1, 0];
                TLineElement[p, 4, 4] = TLineElement[p, 1, 1];
                TLineElement[p, 4, 5] = TLineElement[p, 1, 2];
                TLineElement[p, 5, 3] = TLineElement[p, 2, 0];
                TLineElement[p, 5, 4] = TLineElement[p, 2, 1];
                TLineElement[p, 5, 5] = TLineElement[p, 2, 2];
                TLineElement[p, 6, 6] = TLineElement[p, 0, 0];  //Eq.1.22 for TLineElement3(i)
                TLineElement[p, 6, 7] = TLineElement[p, 0, 1];
                TLineElement[p, 6, 8] = TLineElement[p, 0, 2];
                TLineElement[p, 7, 6] = TLineElement[p, 1, 0];
                TLineElement[p, 7, 7] = TLineElement[p, 1, 1];
                TLineElement[p, 7, 8] = TLineElement[p, 1, 2];
                TLineElement[p, 8, 6] = TLineElement[p, 2, 0];
                TLineElement[p, 8, 7] = TLineElement[p, 2, 1];
                TLineElement[p, 8, 8] = TLineElement[p, 2, 2];
                TLineElement[p, 9, 9] = TLineElement[p, 0, 0];   //Eq.1.22 for TLineElement4(i)
                TLineElement[p, 9, 10] = TLineElement[p, 0, 1];
                TLineElement[p, 9, 11] = TLineElement[p, 0, 2];
                TLineElement[p, 10, 9] = TLineElement[p, 1, 0];
                TLineElement[p, 10, 10] = TLineElement[p, 1, 1];
                TLineElement[p, 10, 11] = TLineElement[p, 1, 2];
                TLineElement[p, 11, 9] = TLineElement[p, 2, 0];
                TLineElement[p, 11, 10] = TLineElement[p, 2, 1];
                TLineElement[p, 11, 11] = TLineElement[p, 2, 2];

                //Eq. (2.96a-f)    Matrix 12x12 K_Line of each member
                FaiY0 = 12 * ElementE[p] * ElementI33[p] / (ElementG[p] * ElementAS22[p] * System.Math.Pow(ElementL[p], 2));
                // The shear-deformation ratios are 12EI/(G·As·L²), with FaiY from I33 and AS22 and
                // FaiZ from I22 and AS33. For example, E = 30e9, I33 = 0.003125, G = 12.5e9, AS22
                // = 0.125 and L = 4 give 1.125e9/2.5e10 = 0.045.
                FaiZ0 = 12 * ElementE[p] * ElementI22[p] / (ElementG[p] * ElementAS33[p] * System.Math.Pow(ElementL[p], 2));
                FaiY[p] = FaiY0;
                FaiZ[p] = FaiZ0;
                //6x6 submatrix associated with node i
                KLineElement_L0[p, 0, 0] = ElementE[p] * ElementA[p] / ElementL[p];
                KLineElement_L0[p, 0, 6] = -(ElementE[p] * ElementA[p]) / ElementL[p];
                // The degrees of freedom are ordered per node as three translations then three
                // rotations (0–5 for node i, 6–11 for node j). With Fai = 0 the bending terms
                // reduce to 12EI/L³, 6EI/L², 4EI/L and 2EI/L, and a larger Fai softens them.
                KLineElement_L0[p, 1, 1] = 12 * ElementE[p] * ElementI33[p] / (System.Math.Pow(ElementL[p], 3) * (1 + FaiY0));
                KLineElement_L0[p, 1, 5] = 6 * ElementE[p] * ElementI33[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiY0));
                KLineElement_L0[p, 1, 7] = -12 * ElementE[p] * ElementI33[p] / (System.Math.Pow(ElementL[p], 3) * (1 + FaiY0));
                KLineElement_L0[p, 1, 11] = 6 * ElementE[p] * ElementI33[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiY0));
                // The I22 plane couples DOFs 2, 4, 8 and 10, with the 6EI/L² terms carrying the
                // opposite sign to the I33 plane (DOFs 1, 5, 7, 11) because of the axis
                // orientation.
                KLineElement_L0[p, 2, 2] = 12 * ElementE[p] * ElementI22[p] / (System.Math.Pow(ElementL[p], 3) * (1 + FaiZ0));
                KLineElement_L0[p, 2, 4] = -6 * ElementE[p] * ElementI22[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiZ0));
                KLineElement_L0[p, 2, 8] = -12 * ElementE[p] * ElementI22[p] / (System.Math.Pow(ElementL[p], 3) * (1 + FaiZ0));
                KLineElement_L0[p, 2, 10] = -6 * ElementE[p] * ElementI22[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiZ0));
                KLineElement_L0[p, 3, 3] = ElementG[p] * ElementJ[p] / ElementL[p];
                KLineElement_L0[p, 3, 9] = -ElementG[p] * ElementJ[p] / ElementL[p];
                KLineElement_L0[p, 4, 2] = -6 * ElementE[p] * ElementI22[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiZ0));
                KLineElement_L0[p, 4, 4] = (4 + FaiZ0) * ElementE[p] * ElementI22[p] / (ElementL[p] * (1 + FaiZ0));
                KLineElement_L0[p, 4, 8] = 6 * ElementE[p] * ElementI22[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiZ0));
                KLineElement_L0[p, 4, 10] = (2 - FaiZ0) * ElementE[p] * ElementI22[p] / (ElementL[p] * (1 + FaiZ0));
                KLineElement_L0[p, 5, 1] = 6 * ElementE[p] * ElementI33[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiY0));
                KLineElement_L0[p, 5, 5] = (4 + FaiY0) * ElementE[p] * ElementI33[p] / (ElementL[p] * (1 + FaiY0));
                KLineElement_L0[p, 5, 7] = -6 * ElementE[p] * ElementI33[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiY0));
                KLineElement_L0[p, 5, 11] = (2 - FaiY0) * ElementE[p] * ElementI33[p] / (ElementL[p] * (1 + FaiY0));
                //6x6 submatrix associated with node j
                KLineElement_L0[p, 6, 0] = -(ElementE[p] * ElementA[p]) / ElementL[p];
                KLineElement_L0[p, 6, 6] = ElementE[p] * ElementA[p] / ElementL[p];
                // The node j rows mirror the node i rows, so each off-diagonal entry equals its
                // transpose and the 12x12 matrix stays symmetric.
                KLineElement_L0[p, 7, 1] = -12 * ElementE[p] * ElementI33[p] / (System.Math.Pow(ElementL[p], 3) * (1 + FaiY0));
                KLineElement_L0[p, 7, 5] = -6 * ElementE[p] * ElementI33[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiY0));
                KLineElement_L0[p, 7, 7] = 12 * ElementE[p] * ElementI33[p] / (System.Math.Pow(ElementL[p], 3) * (1 + FaiY0));
                KLineElement_L0[p, 7, 11] = -6 * ElementE[p] * ElementI33[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiY0));
                KLineElement_L0[p, 8, 2] = -12 * ElementE[p] * ElementI22[p] / (System.Math.Pow(ElementL[p], 3) * (1 + FaiZ0));
                KLineElement_L0[p, 8, 4] = 6 * ElementE[p] * ElementI22[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiZ0));
                KLineElement_L0[p, 8, 8] = 12 * ElementE[p] * ElementI22[p] / (System.Math.Pow(ElementL[p], 3) * (1 + FaiZ0));
                KLineElement_L0[p, 8, 10] = 6 * ElementE[p] * ElementI22[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiZ0));
                KLineElement_L0[p, 9, 3] = -ElementG[p] * ElementJ[p] / ElementL[p];
                KLineElement_L0[p, 9, 9] = ElementG[p] * ElementJ[p] / ElementL[p];
                KLineElement_L0[p, 10, 2] = -6 * ElementE[p] * ElementI22[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiZ0));
                KLineElement_L0[p, 10, 4] = (2 - FaiZ0) * ElementE[p] * ElementI22[p] / (ElementL[p] * (1 + FaiZ0));
                KLineElement_L0[p, 10, 8] = 6 * ElementE[p] * ElementI22[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiZ0));
                KLineElement_L0[p, 10, 10] = (4 + FaiZ0) * ElementE[p] * ElementI22[p] / (ElementL[p] * (1 + FaiZ0));
                KLineElement_L0[p, 11, 1] = 6 * ElementE[p] * ElementI33[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiY0));
                KLineElement_L0[p, 11, 5] = (2 - FaiY0) * ElementE[p] * ElementI33[p] / (ElementL[p] * (1 + FaiY0));
                KLineElement_L0[p, 11, 7] = -6 * ElementE[p] * ElementI33[p] / (System.Math.Pow(ElementL[p], 2) * (1 + FaiY0));
                KLineElement_L0[p, 11, 11] = (4 + FaiY0) * ElementE[p] * ElementI33[p] / (ElementL[p] * (1 + FaiY0));
            }
            // After every element is filled, the shared routines run in this fixed order on the
            // arrays built above, and ArrangeLoadsStrip comes last to process every load case.
            GetJointsConnectionsOne();
            Locationmatrix();
            StiffnessMatrixE();
            SolvingequationsDirect1();
            ArrangeLoadsStrip();
        }

        /// <summary>
        /// Per-part load layout for each case. The distance, direction and type arrays are created
        /// once for all cases, while the counts and values are re-created in each pass so the
        /// previous case's loads do not remain.
        /// </summary>
        private void ArrangeLoadsStrip()
        {
            LoadDDistance1 = new double[(ElementNumberALL + 1), PreCheckMaxCases];
            LoadDDistance2 = new double[(ElementNumberALL + 1), PreCheckMaxCases];
            LoadDDistance3 = new double[(ElementNumberALL + 1), PreCheckMaxCases];
            LoadDDistance4 = new double[(ElementNumberALL + 1), PreCheckMaxCases];
            LoadDDirection = new int[(ElementNumberALL + 1), PreCheckMaxCases];
            LoadDType = new int[(ElementNumberALL + 1), PreCheckMaxCases];

            LoadPDistance = new double[(ElementNumberALL + 1), PreCheckMaxCases];
            LoadPDirection = new int[(ElementNumberALL + 1), PreCheckMaxCases];
            LoadPType = new int[(ElementNumberALL + 1), PreCheckMaxCases];
            
            // q is 0-based, while Strip.PartLoad is read at q + 1 and selectedLoadDPattern
            // receives q itself.
            for (int q = 0; q < Loads.Number; q++)
            {
                LoadDNumber = new int[(ElementNumberALL + 1)];
                LoadPNumber = new int[(ElementNumberALL + 1)];
                LoadDValue1 = new double[(ElementNumberALL + 1), PreCheckMaxCases];
                LoadDValue2 = new double[(ElementNumberALL + 1), PreCheckMaxCases];
                LoadDValue3 = new double[(ElementNumberALL + 1), PreCheckMaxCases];
                LoadDValue4 = new double[(ElementNumberALL + 1), PreCheckMaxCases];
                LoadDUniform = new double[(ElementNumberALL + 1), PreCheckMaxCases];                
                LoadPValue =new double[(ElementNumberALL + 1), PreCheckMaxCases];

                // Parts are visited 1..n here, matching the 1-based element index of the load
                // arrays.
                for (int p = 1; p <= ElementNumberALL; p++)
                {
                    // A zero strip load leaves the part with LoadDNumber 0, meaning no distributed
                    // load for this case.
                    if (Strip.PartLoad[myselectedjaez, p, q + 1] == 0)
                    {
                    }
                    else
                    
                    {
                        // A non-zero load becomes a single load in slot 1 with all distances 1,
                        // all end values 0, direction code 5 and type code 1. Its uniform value is
                        // the strip load × 1000; for example, 12.5 becomes 12500.
                        LoadDDistance4[p, 1] = 1;
                        LoadDDistance3[p, 1] = 1;
                        LoadDDistance2[p, 1] = 1;
                        LoadDDistance1[p, 1] = 1;
                        LoadDValue4[p, 1] = 0;
                        LoadDValue3[p, 1] = 0;
                        LoadDValue2[p, 1] = 0;
                        LoadDValue1[p, 1] = 0;
                        LoadDUniform[p, 1] = Strip.PartLoad[myselectedjaez, p,q + 1] * 1000;
                        LoadDDirection[p, 1] = 5;
                        LoadDType[p, 1] = 1;
                        LoadDNumber[p] = 1;
                    }
                }
                selectedLoadDPattern = q;
                // PNode is re-created for each case so that nodal loads from earlier cases are not
                // added into this one.
                PNode = new double[6, JointNumber];
                // The per-case routines run in this fixed order on the loads just arranged, so
                // each case is loaded, solved and its results and reactions computed before the
                // next case's arrays are rebuilt.
                FramepointLoad();
                FramedistributedLoad();
                StiffnessMatrixP();
                calcaluteglobalequivalentNodalLoadforgeneralsolution();
                calculateNodalGlobalDisplacementDirect();
                calculateelementNodalLocalforces();
                AnalysisResults();                
                calculateJointsReactions();

            }
        }
    }
}
