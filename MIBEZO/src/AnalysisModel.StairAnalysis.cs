/*
 * Builds and analyses one stair as a chain of 3D frame elements. It copies the stair's points into
 * joint arrays and derives supports: joints at the base story level, joints lying inside a type-1
 * frame or a type-2 shell at the same height, and fallback end supports when too few exist. It
 * then measures the segments and records diagnostics. For each element it fills section and
 * material properties, a 12x12 transformation matrix and a 12x12 local stiffness matrix that
 * includes shear deformation. All of this is stored in shared fields of the partial class.
 * Connection, location, assembly, solve and load routines run last, in a fixed order, and read
 * those fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MIBEZO.Core;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {

        /// <summary>
        /// Analyses the stair at index selectedstair of F.StairElement. The stair's point arrays
        /// are 1-based, while joints in this method are 0-based: joint k reads point k+1. Element
        /// numbering mixes both conventions, noted where each array is created.
        /// </summary>
        public void AnalysisRunStair(int selectedstair)
        {

            // The beam result-station count is set from PreCheckMaxCases. The result arrays
            // created further down use this count plus 2 as their last dimension, so this
            // assignment must come first.
            Frame.AnalisesSecNumbersBeam = PreCheckMaxCases;
            // myselectedstair is kept in a field because it is read again further down
            // (step-height weight) instead of the parameter.
            itIsBeamAnalysis = 1;
            myselectedstair = selectedstair;
            // Diagnostics are reset first so that counts from a previously analysed stair cannot
            // leak into this summary.
            StairAnalysisDiagnostics.Reset();
            StairAnalysisDiagnostics.StairIndex = selectedstair;
            // The points form an open chain, so n joints give n-1 elements. For example, 5 points
            // give 4 elements joining 0-1, 1-2, 2-3 and 3-4.
            JointNumber = F.StairElement[selectedstair].PointNumbers;
            ElementNumberALL = JointNumber - 1;
            // Arrays sized ElementNumberALL + 1 are used 1-based (index 0 unused). FaiY and FaiZ
            // below are 0-based.
            itIsShaheet = new int[ElementNumberALL + 1];
            anyFrame = new int[ElementNumberALL + 1];
            StairLengthPart = new double[ElementNumberALL + 1];
            StairLengthPartPlan = new double[ElementNumberALL + 1];
            StairLengthPartDev = new double[ElementNumberALL + 1];

            FaiY = new double[ElementNumberALL];
            FaiZ = new double[ElementNumberALL];


            // Support reactions are indexed as [degree of freedom 0..5, result case, joint].
            Globals.PNodeReactionsB = new double[6, PreCheckMaxCases, JointNumber];

            NodeDiaphindex = new int[JointNumber];
            DiaphNodeNumber = new int[Diaphragms.Number + 1];
            // Each diaphragm can hold at most 2000 node entries in this table.
            DiaphNodeI = new int[Diaphragms.Number + 1, 2000];
            AnyJointDiaph = new int[Diaphragms.Number + 1];
            DisAssigned = new int[Diaphragms.Number + 1];
            // These two arrays are sized for every joint plus one slot per diaphragm and one
            // spare.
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


            // Every joint starts with all six restraints free. Only vertical support is decided in
            // this first pass.
            for (int actv = 0; actv < JointNumber; actv++)
            {
                NodeX[actv] = F.StairElement[selectedstair].PointXR[actv + 1];
                NodeY[actv] = F.StairElement[selectedstair].PointYR[actv + 1];
                NodeZ[actv] = F.StairElement[selectedstair].PointZR[actv + 1];
                NodeFixX[actv] = 0;
                NodeFixY[actv] = 0;
                NodeFixZ[actv] = 0;
                // A joint gets vertical support only when its Z exactly equals story level 0. This
                // is an exact floating-point comparison, with no tolerance.
                if (NodeZ[actv] == StructuralModelAnalysisBridge.GetStoryLevel(0)) NodeFixZ[actv] = 1;
                NodeFixRX[actv] = 0;
                NodeFixRY[actv] = 0;
                NodeFixRZ[actv] = 0;
            }

            //Support any stair node that lies inside a beam or a wall at its level.
            int[] hostBeamSupport = new int[JointNumber];
            // For each joint, frames are tested first and then shells. The first host that
            // contains the joint in plan fixes its three translations. That joint's flag in
            // hostBeamSupport then stops the shell loop.
            for (int i1 = 0; i1 < JointNumber; i1++)
            {
                for (int i2 = 1; i2 <= StructuralModelAnalysisBridge.GetFrameCount(); i2++)
                {
                    int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i2);
                    double z1 = StructuralModelAnalysisBridge.GetZ(j1);
                    // Only frames of type 1 count, and only when the first joint's Z is within
                    // TcAbsFloorN of the stair joint's Z. The second joint's Z is not checked.
                    if (StructuralModelAnalysisBridge.GetFrameType(i2) != 1 || Math.Abs(z1 - NodeZ[i1]) > TcAbsFloorN) continue;

                    double A = StructuralModelAnalysisBridge.GetFrameRotateAngle(i2);
                    // Depth D and width B are read from the frame's section. A missing section
                    // gives 0, and the footprint then collapses to the centre line.
                    var secPair = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i2), out var Sxo) && Sxo != null ? Sxo.D : 0.0;
                    var secPair2 = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i2), out var Syo) && Syo != null ? Syo.B : 0.0;
                    double sectY = secPair;
                    double sect1 = secPair2;
                    // The footprint ends use the joint coordinates shifted by the frame's end
                    // deltas.
                    double x1 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(i2)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(i2);
                    double y1 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(i2)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(i2);
                    double x2 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(i2)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(i2);
                    double y2 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(i2)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(i2);

                    double lienLenght = 0;
                    double RA = A;
                    // RA is taken in degrees. Angles strictly between 45 and 135, or strictly
                    // between 225 and 315, use depth D as the plan width; all others use B. For
                    // example, RA = 90 uses D, while RA = 0 or exactly 45 uses B.
                    if ((RA > 45 & RA < 135) | (RA > 225 & RA < 315))
                    {
                        lienLenght = sectY;
                    }
                    else
                    {
                        lienLenght = sect1;
                    }

                    // The Y difference is negated, so (-delsY, -delsX) is perpendicular to the
                    // frame. For a frame along +X with width 0.3: the angle is 0, delsX = 0.15 and
                    // delsY = 0, giving corners (x1, y1 - 0.15), (x1, y1 + 0.15), (x2, y2 + 0.15)
                    // and (x2, y2 - 0.15). That is a 0.3-wide rectangle around the axis.
                    double angleSlope = Math.Atan2(y1 - y2, x2 - x1);
                    double delsX = lienLenght * Math.Cos(angleSlope) / 2;
                    double delsY = lienLenght * Math.Sin(angleSlope) / 2;
                    // Both corner lists start with a dummy 0 at index 0. The point-in-area test is
                    // given 4 corners, which sit at indices 1..4.
                    List<double> PXC1 = new List<double>();
                    List<double> PYC1 = new List<double>();
                    (PXC1).Add(0);
                    (PYC1).Add(0);
                    (PXC1).Add(x1 - delsY);
                    (PYC1).Add(y1 - delsX);
                    (PXC1).Add(x1 + delsY);
                    (PYC1).Add(y1 + delsX);
                    (PXC1).Add(x2 + delsY);
                    (PYC1).Add(y2 + delsX);
                    (PXC1).Add(x2 - delsY);
                    (PYC1).Add(y2 - delsX);
                    // The test does not return a value. Its result is read from the static
                    // AmsDraw.INTERSECTION, so it must be checked immediately after the call.
                    AmsDraw.CheckIfPointInAria2D(NodeX[i1], NodeY[i1], 4, PXC1, PYC1, 0);
                    if (AmsDraw.INTERSECTION == 1)
                    {
                        NodeFixX[i1] = 1;
                        NodeFixY[i1] = 1;
                        NodeFixZ[i1] = 1;
                        hostBeamSupport[i1] = 1;
                        // A joint inside the footprint is pinned in X, Y and Z. The remaining
                        // frames are then skipped.
                        break;
                    }
                }

                // The extra loop condition skips all shells once a frame has already supported
                // this joint.
                for (int i2 = 1; i2 <= StructuralModelAnalysisBridge.GetShellCount() && hostBeamSupport[i1] == 0; i2++)
                {
                    // Only shells of type 2 are treated as walls.
                    if (StructuralModelAnalysisBridge.GetShellType(i2) != 2) continue;

                    // The ±10000 starting values serve as the bounding-box seeds, so coordinates
                    // are assumed to lie within that range. floorZ ends up as the highest joint Z
                    // of the shell.
                    double minX = 10000, minY = 10000, maxX = -10000, maxY = -10000, floorZ = -10000;
                    for (int inode = 1; inode <= StructuralModelAnalysisBridge.GetShellPointNumbers(i2); inode++)
                    {
                        int jointNo = StructuralModelAnalysisBridge.GetShellJointNo(i2, inode);
                        double jX = StructuralModelAnalysisBridge.GetX(jointNo);
                        double jY = StructuralModelAnalysisBridge.GetY(jointNo);
                        double jZ = StructuralModelAnalysisBridge.GetZ(jointNo);
                        if (minX > jX) minX = jX;
                        if (minY > jY) minY = jY;
                        if (maxX < jX) maxX = jX;
                        if (maxY < jY) maxY = jY;
                        if (floorZ < jZ) floorZ = jZ;
                    }

                    // A wall supports a stair joint only when the wall's top is within TcAbsFloorN
                    // of the joint height.
                    if (Math.Abs(floorZ - NodeZ[i1]) > TcAbsFloorN) continue;

                    double minX77 = minX, minY77 = minY, maxX77 = maxX, maxY77 = maxY;
                    int w77 = StructuralModelAnalysisBridge.GetShellSection(i2);
                    double dZ77 = 0;
                    // The wall thickness comes from the shell's section. A missing wall record
                    // leaves the thickness at 0, which gives a zero-width footprint.
                    if (WallStoreAccess.TryGetWall(w77, out var W77) && W77 != null) dZ77 = W77.Thickness;
                    // The wall's plan line is taken as the bounding-box diagonal from (minX, minY)
                    // to (maxX, maxY). For a wall along X with thickness 0.2, the corners are
                    // (minX, minY ± 0.1) and (maxX, maxY ± 0.1).
                    double angleWall = Math.Atan2(maxY77 - minY77, maxX77 - minX77);
                    double dWallX = dZ77 * Math.Cos(angleWall) / 2;
                    double dWallY = dZ77 * Math.Sin(angleWall) / 2;
                    List<double> PXC77 = new List<double>();
                    List<double> PYC77 = new List<double>();
                    // As with frames, index 0 is a dummy and the four corners follow it.
                    PXC77.Add(0); PYC77.Add(0);
                    PXC77.Add(minX77 - dWallY); PYC77.Add(minY77 + dWallX);
                    PXC77.Add(minX77 + dWallY); PYC77.Add(minY77 - dWallX);
                    PXC77.Add(maxX77 + dWallY); PYC77.Add(maxY77 - dWallX);
                    PXC77.Add(maxX77 - dWallY); PYC77.Add(maxY77 + dWallX);
                    AmsDraw.CheckIfPointInAria2D(NodeX[i1], NodeY[i1], 4, PXC77, PYC77, 0);
                    if (AmsDraw.INTERSECTION == 1)
                    {
                        NodeFixX[i1] = 1;
                        NodeFixY[i1] = 1;
                        NodeFixZ[i1] = 1;
                        hostBeamSupport[i1] = 1;
                        // The first hosting wall ends the search for this joint.
                        break;
                    }
                }
            }

            // Counts joints that already have vertical support, from the base level or from a
            // host, before any fallback supports are added.
            int NOfloor0 = 0;
            for (int i = 0; i < JointNumber; i++)
            {
                NOfloor0 = NodeFixZ[i] + NOfloor0;
            }

            // With no vertical support at all, both chain ends are fixed in Z.
            if (NOfloor0 == 0)
            {
                NodeFixZ[0] = 1;
                NodeFixZ[JointNumber - 1] = 1;
            }

            // With exactly one vertical support, a second one is added at an end. Joint 0 is
            // chosen unless it is the supported one, in which case the last joint is used. For
            // example, with 5 joints and only joint 2 supported, joint 0 becomes the second
            // support.
            if (NOfloor0 == 1)
            {
                if (NodeFixZ[0] == 0)
                {
                    NodeFixZ[0] = 1;
                }
                else
                {
                    NodeFixZ[JointNumber - 1] = 1;
                }
            }

            // Records how many fallback vertical supports were added: 2, 1, or 0 when two or more
            // already existed.
            int forcedEndSupportCountCtx = 0;
            if (NOfloor0 == 0) forcedEndSupportCountCtx = 2;
            else if (NOfloor0 == 1) forcedEndSupportCountCtx = 1;

            // If no joint is restrained horizontally, both ends are pinned in X and Y. Otherwise
            // nothing would restrain the chain in plan. Rotations stay free in every case.
            int existingXYCount77 = 0;
            for (int i = 0; i < JointNumber; i++)
            {
                if (NodeFixX[i] == 1 || NodeFixY[i] == 1) existingXYCount77++;
            }
            int forcedHoriz77 = 0;
            if (existingXYCount77 == 0 && JointNumber > 0)
            {
                NodeFixX[0] = 1; NodeFixY[0] = 1;
                NodeFixX[JointNumber - 1] = 1; NodeFixY[JointNumber - 1] = 1;
                forcedHoriz77 = 2;
                
            }

            StairAnalysisDiagnostics.ForcedEndSupports = forcedEndSupportCountCtx;
            StairAnalysisDiagnostics.ForcedHorizontalEnds = forcedHoriz77;

            // The final restraints are copied into the 1-based Stair arrays, where joint k is
            // stored at index k+1.
            for (int i = 0; i < JointNumber; i++)
            {
                Stair.FixX[i + 1] = NodeFixX[i];
                Stair.FixY[i + 1] = NodeFixY[i];
                Stair.FixZ[i + 1] = NodeFixZ[i];
                Stair.FixRX[i + 1] = NodeFixRX[i];
                Stair.FixRY[i + 1] = NodeFixRY[i];
                Stair.FixRZ[i + 1] = NodeFixRZ[i];
            }

            // begining of the Elements calculations (which are always as frame elements)
            StairLength = 0;
            StairLengthPlan = 0;
            StairLengthDev = 0;
            // Element i (1-based) joins joints i-1 and i. Plan and developed lengths are floored
            // at 1e-9, so a zero-length segment does not produce a zero divisor in the slope
            // calculation below. StairLength ends equal to the plan total.
            for (int i = 1; i <= ElementNumberALL; i++)
            {
                itIsShaheet[i] = 0;
                StairLengthPartPlan[i] = AmsDraw.Length2D(NodeX[i - 1], NodeY[i - 1], NodeX[i], NodeY[i]);
                StairLengthPartDev[i] = AmsDraw.Length3D(NodeX[i - 1], NodeY[i - 1], NodeZ[i - 1], NodeX[i], NodeY[i], NodeZ[i]);
                if (StairLengthPartPlan[i] < 1e-9) StairLengthPartPlan[i] = 1e-9;
                if (StairLengthPartDev[i] < 1e-9) StairLengthPartDev[i] = 1e-9;
                StairLengthPart[i] = StairLengthPartPlan[i];
                StairLengthPlan = StairLengthPlan + StairLengthPartPlan[i];
                StairLengthDev = StairLengthDev + StairLengthPartDev[i];
                StairLength = StairLengthPlan;
                // A segment whose ends differ in Z is marked as sloped. shaheetWeightF is
                // overwritten on each sloped segment, so the last one decides its value. For
                // example, a rise of 1.5 over a developed length of 2.5 gives sin 0.6 and cos 0.8;
                // with StepHeight 0.15 the weight factor is 0.5 × 0.15 × 0.8 = 0.06.
                if (NodeZ[i - 1] != NodeZ[i])
                {
                    itIsShaheet[i] = 1;
                    double developedLength = StairLengthPartDev[i];
                    double sinAlpha = (NodeZ[i] - NodeZ[i - 1]) / developedLength;
                    double cosAlpha = Math.Sqrt(Math.Max(0.0, 1.0 - sinAlpha * sinAlpha));
                    shaheetWeightF = Math.Abs(0.5 * F.StairElement[myselectedstair].StepHeight * cosAlpha);
                }
            }

            // ---------- Diagnostics: stair geometry & supports ----------
            StairAnalysisDiagnostics.JointCount = JointNumber;
            // The diagnostics take the joint and element counts and the summed plan and developed
            // lengths.
            StairAnalysisDiagnostics.ElementCount = ElementNumberALL;
            StairAnalysisDiagnostics.PlanLength = StairLengthPlan;
            StairAnalysisDiagnostics.DevelopedLength = StairLengthDev;
            // The supports are counted again after the fallback ends were added, so these totals
            // describe the restraints actually used.
            int fixedZCount = 0, fixedXYCount = 0;
            for (int i = 0; i < JointNumber; i++)
            {
                if (NodeFixZ[i] == 1) fixedZCount++;
                if (NodeFixX[i] == 1 || NodeFixY[i] == 1) fixedXYCount++;
            }
            StairAnalysisDiagnostics.FixedZCount = fixedZCount;
            StairAnalysisDiagnostics.FixedXYCount = fixedXYCount;
            // The summary is built only after every diagnostic field above has been set.
            StairAnalysisDiagnostics.BuildSummary();


            // These arrays are 0-based per element but hold 1-based joint numbers. Element i
            // connects joints i+1 and i+2, which matches the segment loop above, shifted by one.
            ElementInode = new int[ElementNumberALL];
            ElementJnode = new int[ElementNumberALL];

            for (int i = 0; i < ElementNumberALL; i++)
            {
                ElementInode[i] = i + 1;
                ElementJnode[i] = i + 2;
            }

            // Fills the stair's AxisX1/X2, AxisY1/Y2 and AxisZ1/Z2 arrays, which the
            // transformation matrices below are read from. This call must come before the element
            // loop.
            AmsDraw.CalculateStairLocalAxis(selectedstair);

            // Frame result arrays are indexed as [element 1-based, load case 1-based, station],
            // with two stations beyond AnalisesSecNumbersBeam.
            StructuralModelAnalysisBridge.FrameResults.ResultValue1B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 2];
            StructuralModelAnalysisBridge.FrameResults.ResultValue2B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 2];
            StructuralModelAnalysisBridge.FrameResults.ResultValue3B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 2];
            StructuralModelAnalysisBridge.FrameResults.ResultValue4B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 2];
            StructuralModelAnalysisBridge.FrameResults.ResultValue5B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 2];
            StructuralModelAnalysisBridge.FrameResults.ResultValue6B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 2];
            StructuralModelAnalysisBridge.FrameResults.ResultValue7B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 2];
            StructuralModelAnalysisBridge.FrameResults.ResultValue8B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 2];
            StructuralModelAnalysisBridge.FrameResults.ResultValue9B = new double[ElementNumberALL + 1, Loads.Number + 1, Frame.AnalisesSecNumbersBeam + 2];


            // Section, material and length arrays are 0-based per element. The release arrays
            // below are 1-based, with index 0 unused.
            ElementA = new double[ElementNumberALL];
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
            ElementL = new double[ElementNumberALL];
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

            // Each element gets a 12x12 transformation matrix and a 12x12 local stiffness matrix.
            // Both start at zero, so only the entries set in the loop are non-zero.
            TLineElement = new double[ElementNumberALL, 12, 12];
            KLineElement_L0 = new double[ElementNumberALL, 12, 12];

            //Modify Element Info

            for (int i = 0; i < ElementNumberALL; i++)
            {
                // anyFrame maps each 1-based element number to itself.
                anyFrame[i + 1] = i + 1;
                // Every element uses the stair's single section. If the section lookup fails, the
                // section properties stay 0.
                int sectiontypeA = F.StairElement[selectedstair].Section;
                if (StairSectionStoreAccess.TryGet(sectiontypeA, out var _sa920) && _sa920 != null)
                {
                    ElementA[i] = _sa920.A * _sa920.ModifiersArea;
                    ElementAS22[i] = _sa920.AS2 * _sa920.ModifiersShear2;
                    ElementAS33[i] = _sa920.AS3 * _sa920.ModifiersShear3;
                    ElementJ[i] = _sa920.J * _sa920.ModifiersTorsional;
                    ElementI22[i] = _sa920.I22 * _sa920.ModifiersI2;
                    ElementI33[i] = _sa920.I33 * _sa920.ModifiersI3;
                    // Weight per volume and the moduli are read from the section's material, each
                    // through a separate lookup. E and G are multiplied by 1,000,000, and each
                    // value is scaled by its section modifier.
                    ElementWperV[i] = (MaterialStoreAccess.TryGetMaterial(_sa920.Material, out var _ma921) && _ma921 != null ? _ma921.WperV : 0.0) * _sa920.ModifiersWeight;
                    ElementE[i] = (MaterialStoreAccess.TryGetMaterial(_sa920.Material, out var _ma922) && _ma922 != null ? _ma922.Elastisity : 0.0) * 1000000;
                    ElementG[i] = (MaterialStoreAccess.TryGetMaterial(_sa920.Material, out var _ma923) && _ma923 != null ? _ma923.ShearModulus : 0.0) * 1000000;
                }
                // Every stair element is given type 1.
                ElementType[i] = 1;

                int Node_i = ElementInode[i];
                int Node_j = ElementJnode[i];
                // This is the true 3D element length, the same quantity as StairLengthPartDev but
                // without the 1e-9 floor.
                double L2 = Math.Pow(NodeX[Node_i - 1] - NodeX[Node_j - 1], 2.0) + Math.Pow(NodeY[Node_i - 1] - NodeY[Node_j - 1], 2.0) + Math.Pow(NodeZ[Node_i - 1] - NodeZ[Node_j - 1], 2.0);
                ElementL[i] = Math.Sqrt(L2);

                // Stations = length / AnalisesSecDis, rounded to the nearest whole number with
                // ties to even, and at least 1. For example, 2.5 / 0.5 gives 5, while 0.2 / 0.5 =
                // 0.4 rounds to 0 and is raised to 1.
                int an = Convert.ToInt32(ElementL[i] / Frame.AnalisesSecDis);
                if (an == 0) an = 1;
                ElementAnalisesSecNumbers[i] = an;
                // The station count is also written back to the stair at the 1-based element
                // index.
                F.StairElement[selectedstair].AnalisesSecNumbers[i + 1] = an;

                // All twelve end-release entries are set to -1.0 for every element. No element
                // gets a different release value here.
                ReleaseAxialI[i + 1] = -1.0;
                ReleaseShear2I[i + 1] = -1.0;
                ReleaseShear3I[i + 1] = -1.0;
                ReleaseMoment22I[i + 1] = -1.0;
                ReleaseMoment33I[i + 1] = -1.0;
                ReleaseTorsionI[i + 1] = -1.0;
                ReleaseAxialJ[i + 1] = -1.0;
                ReleaseShear2J[i + 1] = -1.0;
                ReleaseShear3J[i + 1] = -1.0;
                ReleaseMoment22J[i + 1] = -1.0;
                ReleaseMoment33J[i + 1] = -1.0;
                ReleaseTorsionJ[i + 1] = -1.0;


                // Row k of the 3x3 rotation block is the vector from the start to the end of local
                // axis k, taken from the axis arrays at index [k, element + 1].
                double v1 = F.StairElement[selectedstair].AxisX2[1, i + 1] - F.StairElement[selectedstair].AxisX1[1, i + 1];
                double v2 = F.StairElement[selectedstair].AxisY2[1, i + 1] - F.StairElement[selectedstair].AxisY1[1, i + 1];
                double v3 = F.StairElement[selectedstair].AxisZ2[1, i + 1] - F.StairElement[selectedstair].AxisZ1[1, i + 1];
                TLineElement[i, 0, 0] = v1; TLineElement[i, 0, 1] = v2; TLineElement[i, 0, 2] = v3;
                v1 = F.StairElement[selectedstair].AxisX2[2, i + 1] - F.StairElement[selectedstair].AxisX1[2, i + 1];
                v2 = F.StairElement[selectedstair].AxisY2[2, i + 1] - F.StairElement[selectedstair].AxisY1[2, i + 1];
                v3 = F.StairElement[selectedstair].AxisZ2[2, i + 1] - F.StairElement[selectedstair].AxisZ1[2, i + 1];
                TLineElement[i, 1, 0] = v1; TLineElement[i, 1, 1] = v2; TLineElement[i, 1, 2] = v3;
                v1 = F.StairElement[selectedstair].AxisX2[3, i + 1] - F.StairElement[selectedstair].AxisX1[3, i + 1];
                v2 = F.StairElement[selectedstair].AxisY2[3, i + 1] - F.StairElement[selectedstair].AxisY1[3, i + 1];
                v3 = F.StairElement[selectedstair].AxisZ2[3, i + 1] - F.StairElement[selectedstair].AxisZ1[3, i + 1];
                TLineElement[i, 2, 0] = v1; TLineElement[i, 2, 1] = v2; TLineElement[i, 2, 2] = v3;

                // The same 3x3 block is repeated along the diagonal for the i-end translations,
                // i-end rotations, j-end translations and j-end rotations. This gives a
                // block-diagonal 12x12 transformation with zeros elsewhere.
                TLineElement[i, 3, 3] = TLineElement[i, 0, 0]; TLineElement[i, 3, 4] = TLineElement[i, 0, 1]; TLineElement[i, 3, 5] = TLineElement[i, 0, 2];
                TLineElement[i, 4, 3] = TLineElement[i, 1, 0]; TLineElement[i, 4, 4] = TLineElement[i, 1, 1]; TLineElement[i, 4, 5] = TLineElement[i, 1, 2];
                TLineElement[i, 5, 3] = TLineElement[i, 2, 0]; TLineElement[i, 5, 4] = TLineElement[i, 2, 1]; TLineElement[i, 5, 5] = TLineElement[i, 2, 2];
                TLineElement[i, 6, 6] = TLineElement[i, 0, 0]; TLineElement[i, 6, 7] = TLineElement[i, 0, 1]; TLineElement[i, 6, 8] = TLineElement[i, 0, 2];
                TLineElement[i, 7, 6] = TLineElement[i, 1, 0]; TLineElement[i, 7, 7] = TLineElement[i, 1, 1]; TLineElement[i, 7, 8] = TLineElement[i, 1, 2];
                TLineElement[i, 8, 6] = TLineElement[i, 2, 0]; TLineElement[i, 8, 7] = TLineElement[i, 2, 1]; TLineElement[i, 8, 8] = TLineElement[i, 2, 2];
                TLineElement[i, 9, 9] = TLineElement[i, 0, 0]; TLineElement[i, 9, 10] = TLineElement[i, 0, 1]; TLineElement[i, 9, 11] = TLineElement[i, 0, 2];
                TLineElement[i, 10, 9] = TLineElement[i, 1, 0]; TLineElement[i, 10, 10] = TLineElement[i, 1, 1]; TLineElement[i, 10, 11] = TLineElement[i, 1, 2];
                TLineElement[i, 11, 9] = TLineElement[i, 2, 0]; TLineElement[i, 11, 10] = TLineElement[i, 2, 1]; TLineElement[i, 11, 11] = TLineElement[i, 2, 2];

                //Calculating 3D Beam stiffness matrix for each member

                double IA = 12.0 * ElementE[i] * ElementI33[i] / (ElementG[i] * ElementAS22[i] * Math.Pow(ElementL[i], 2.0));
                // IA and IB are the shear-deformation parameters 12EI / (G·As·L²). IA pairs I33
                // with AS22, and IB pairs I22 with AS33. For example, E/G = 2.5, I = 0.001, As =
                // 0.1 and L = 2 give 12 × 2.5 × 0.001 / (0.1 × 4) = 0.075. With a parameter of 0
                // the terms below reduce to the classic 12EI/L³, 6EI/L², 4EI/L and 2EI/L.
                double IB = 12.0 * ElementE[i] * ElementI22[i] / (ElementG[i] * ElementAS33[i] * Math.Pow(ElementL[i], 2.0));
                FaiY[i] = IA;
                FaiZ[i] = IB;

                // Local degree-of-freedom order at each end is: axial, shear 2, shear 3, torsion,
                // rotation 2, rotation 3. The i end uses 0-5 and the j end uses 6-11. This row
                // couples axial 0 with 6.
                KLineElement_L0[i, 0, 0] = ElementE[i] * ElementA[i] / ElementL[i]; KLineElement_L0[i, 0, 6] = -ElementE[i] * ElementA[i] / ElementL[i];

                // Bending about axis 3 couples shear 2 (dofs 1, 7) with rotation 3 (dofs 5, 11),
                // reduced by 1 + IA.
                KLineElement_L0[i, 1, 1] = 12.0 * ElementE[i] * ElementI33[i] / (Math.Pow(ElementL[i], 3.0) * (1.0 + IA));
                KLineElement_L0[i, 1, 5] = 6.0 * ElementE[i] * ElementI33[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IA));
                KLineElement_L0[i, 1, 7] = -12.0 * ElementE[i] * ElementI33[i] / (Math.Pow(ElementL[i], 3.0) * (1.0 + IA));
                KLineElement_L0[i, 1, 11] = 6.0 * ElementE[i] * ElementI33[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IA));

                // Bending about axis 2 couples shear 3 (dofs 2, 8) with rotation 2 (dofs 4, 10).
                // Its coupling terms carry the opposite sign to the axis-3 terms.
                KLineElement_L0[i, 2, 2] = 12.0 * ElementE[i] * ElementI22[i] / (Math.Pow(ElementL[i], 3.0) * (1.0 + IB));
                KLineElement_L0[i, 2, 4] = -6.0 * ElementE[i] * ElementI22[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IB));
                KLineElement_L0[i, 2, 8] = -12.0 * ElementE[i] * ElementI22[i] / (Math.Pow(ElementL[i], 3.0) * (1.0 + IB));
                KLineElement_L0[i, 2, 10] = -6.0 * ElementE[i] * ElementI22[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IB));

                // Torsion is a simple GJ/L spring between dofs 3 and 9.
                KLineElement_L0[i, 3, 3] = ElementG[i] * ElementJ[i] / ElementL[i]; KLineElement_L0[i, 3, 9] = -ElementG[i] * ElementJ[i] / ElementL[i];

                KLineElement_L0[i, 4, 2] = -6.0 * ElementE[i] * ElementI22[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IB));
                // With shear, the near-end rotation term becomes (4 + IB)/(1 + IB). For IB = 0.075
                // that is 4.075 / 1.075 ≈ 3.79 times EI/L, instead of 4.
                KLineElement_L0[i, 4, 4] = (4.0 + IB) * ElementE[i] * ElementI22[i] / (ElementL[i] * (1.0 + IB));
                KLineElement_L0[i, 4, 8] = 6.0 * ElementE[i] * ElementI22[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IB));
                // The far-end term becomes (2 - IB)/(1 + IB), about 1.79 times EI/L for IB =
                // 0.075.
                KLineElement_L0[i, 4, 10] = (2.0 - IB) * ElementE[i] * ElementI22[i] / (ElementL[i] * (1.0 + IB));

                KLineElement_L0[i, 5, 1] = 6.0 * ElementE[i] * ElementI33[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IA));
                KLineElement_L0[i, 5, 5] = (4.0 + IA) * ElementE[i] * ElementI33[i] / (ElementL[i] * (1.0 + IA));
                KLineElement_L0[i, 5, 7] = -6.0 * ElementE[i] * ElementI33[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IA));
                KLineElement_L0[i, 5, 11] = (2.0 - IA) * ElementE[i] * ElementI33[i] / (ElementL[i] * (1.0 + IA));

                // The j-end rows mirror the i-end rows, which keeps the matrix symmetric.
                KLineElement_L0[i, 6, 0] = -ElementE[i] * ElementA[i] / ElementL[i]; KLineElement_L0[i, 6, 6] = ElementE[i] * ElementA[i] / ElementL[i];

                KLineElement_L0[i, 7, 1] = -12.0 * ElementE[i] * ElementI33[i] / (Math.Pow(ElementL[i], 3.0) * (1.0 + IA));
                KLineElement_L0[i, 7, 5] = -6.0 * ElementE[i] * ElementI33[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IA));
                KLineElement_L0[i, 7, 7] = 12.0 * ElementE[i] * ElementI33[i] / (Math.Pow(ElementL[i], 3.0) * (1.0 + IA));
                KLineElement_L0[i, 7, 11] = -6.0 * ElementE[i] * ElementI33[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IA));

                KLineElement_L0[i, 8, 2] = -12.0 * ElementE[i] * ElementI22[i] / (Math.Pow(ElementL[i], 3.0) * (1.0 + IB));
                KLineElement_L0[i, 8, 4] = 6.0 * ElementE[i] * ElementI22[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IB));
                KLineElement_L0[i, 8, 8] = 12.0 * ElementE[i] * ElementI22[i] / (Math.Pow(ElementL[i], 3.0) * (1.0 + IB));
                KLineElement_L0[i, 8, 10] = 6.0 * ElementE[i] * ElementI22[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IB));

                KLineElement_L0[i, 9, 3] = -ElementG[i] * ElementJ[i] / ElementL[i]; KLineElement_L0[i, 9, 9] = ElementG[i] * ElementJ[i] / ElementL[i];

                KLineElement_L0[i, 10, 2] = -6.0 * ElementE[i] * ElementI22[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IB));
                KLineElement_L0[i, 10, 4] = (2.0 - IB) * ElementE[i] * ElementI22[i] / (ElementL[i] * (1.0 + IB));
                KLineElement_L0[i, 10, 8] = 6.0 * ElementE[i] * ElementI22[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IB));
                KLineElement_L0[i, 10, 10] = (4.0 + IB) * ElementE[i] * ElementI22[i] / (ElementL[i] * (1.0 + IB));

                // The last row completes the axis-3 bending block for the j-end rotation.
                KLineElement_L0[i, 11, 1] = 6.0 * ElementE[i] * ElementI33[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IA));
                KLineElement_L0[i, 11, 5] = (2.0 - IA) * ElementE[i] * ElementI33[i] / (ElementL[i] * (1.0 + IA));
                KLineElement_L0[i, 11, 7] = -6.0 * ElementE[i] * ElementI33[i] / (Math.Pow(ElementL[i], 2.0) * (1.0 + IA));
                KLineElement_L0[i, 11, 11] = (4.0 + IA) * ElementE[i] * ElementI33[i] / (ElementL[i] * (1.0 + IA));
            }


            // The joint-connection, location, assembly, solve and load routines run in this order
            // after every element array above is filled, since each one reads these shared fields.
            GetJointsConnectionsOne();

            Locationmatrix();

            StiffnessMatrixE();

            SolvingequationsDirect1();

            ArrangeLoadsStair();


        }

    }
}
