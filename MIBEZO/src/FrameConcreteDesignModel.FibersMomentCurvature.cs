/*
 * Builds a fiber mesh for each frame section's rectangular outline and ties, then runs a
 * moment-curvature analysis on those fibers and stores the results on the section.
 * CalculateAllSectionsFibers must run first. It commits the draft reinforcement of concrete
 * sections, meshes each section through CalculateSectionFibers, and copies the fibers out of the
 * shared Globals.FIBER array into the section's own store. CalculateAllSectionsMomentCurvature
 * then reads those stored fibers together with the Designer bars and ties, and calls
 * CalculateMomentCurvature four times per section. After each call it copies the instance result
 * fields, because the next call overwrites them.
 */
using System;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class FrameConcreteDesignModel
    {
        /// <summary>
        /// Fills a new meshclass with a line list and calls DoMeshPlease on it. The list is a
        /// rectangular grid turned by Angle, then the four outline segments, then four offset
        /// segments per tie. All coordinate arrays are 1-based with index 0 unused. Outline corner
        /// i runs from (EDX1[i], EDY1[i]) to (EDX2[i], EDY2[i]), and tie segments come from the 2-D
        /// tie arrays in the same way. CalculateAllSectionsFibers reads the resulting fibers from
        /// Globals.FIBER right after this call.
        /// </summary>
        public void CalculateSectionFibers(int LineNO1, int LineNO2, double Angle, double[] EDX1, double[] EDY1, double[] EDX2, double[] EDY2, int RecBarsNumber, double[] TIED, double[,] EDX1T, double[,] EDY1T, double[,] EDX2T, double[,] EDY2T)
        {
            // A new instance on every call, so no lines, shapes or counts carry over from the
            // previous section's mesh.
            meshclass meshclass = new meshclass();
            meshclass.AllLine = 0;
            // Degrees to radians, e.g. 90 becomes π/2, 1.5708.
            double angleRad = Angle * Math.PI / 180.0;
            int lineCount = 0;
            // These starting spacings and bounds are all replaced from the rotated bounding box
            // further down, before any line is built.
            double lineSpacingX = 200.0;
            double lineSpacingY = 200.0;
            double gridMinX = 0.0;
            double gridMinY = 0.0;
            double gridMaxX = 1000.0;
            double gridMaxY = 1000.0;
            // Only indices 1..4 of these arrays are written, one per outline corner.
            double[] rotatedX = new double[33];
            double[] rotatedY = new double[33];
            // Scratch endpoints for the grid lines only. The grid needs LineNO1 + LineNO2 + 2
            // entries, which must stay below 10000.
            double[] lineStartX = new double[10000];
            double[] lineStartY = new double[10000];
            double[] lineEndX = new double[10000];
            double[] lineEndY = new double[10000];
            int[] array7 = new int[10000];
            int[] array8 = new int[10000];
            int shapeNumber = 1;
            // Sentinels for the min/max search below. They give the true bounds only while rotated
            // coordinates lie within ±1,000,000.
            double rotatedMaxX = -1000000.0;
            double rotatedMaxY = -1000000.0;
            double rotatedMinX = 1000000.0;
            double rotatedMinY = 1000000.0;
            // Expresses each corner in axes turned by Angle. At 0 the corner is unchanged; at 90,
            // (x, y) becomes (y, −x), because cos = 0 and sin = 1.
            for (int i = 1; i <= 4; i++)
            {
                rotatedX[i] = EDX1[i] * Math.Cos(angleRad) + EDY1[i] * Math.Sin(angleRad);
                rotatedY[i] = (0.0 - EDX1[i]) * Math.Sin(angleRad) + EDY1[i] * Math.Cos(angleRad);
                if (rotatedX[i] > rotatedMaxX)
                {
                    rotatedMaxX = rotatedX[i];
                }
                if (rotatedY[i] > rotatedMaxY)
                {
                    rotatedMaxY = rotatedY[i];
                }
                if (rotatedX[i] < rotatedMinX)
                {
                    rotatedMinX = rotatedX[i];
                }
                if (rotatedY[i] < rotatedMinY)
                {
                    rotatedMinY = rotatedY[i];
                }
            }
            // The extent of the outline in the turned frame. For a 300 × 500 box at Angle 0, width
            // = 300 and height = 500.
            double rotatedWidth = rotatedMaxX - rotatedMinX;
            double rotatedHeight = rotatedMaxY - rotatedMinY;
            gridMinX = rotatedMinX;
            gridMinY = rotatedMinY;
            gridMaxX = rotatedMaxX;
            gridMaxY = rotatedMaxY;
            // LineNO1 intervals across the width and LineNO2 across the height. With 10 and 10 on
            // the 300 × 500 box, the spacings are 30 and 50.
            lineSpacingX = rotatedWidth / LineNO1;
            lineSpacingY = rotatedHeight / LineNO2;
            // LineNO1 + 1 lines, so both box edges are included. On the example box, x = 0, 30, …,
            // 300 gives 11 lines numbered 1..11. The y lines that follow are numbered 12..22.
            for (int i = 1; i <= LineNO1 + 1; i++)
            {
                lineCount++;
                lineStartX[lineCount] = gridMinX + lineSpacingX * (i - 1);
                lineStartY[lineCount] = gridMinY;
                lineEndX[lineCount] = gridMinX + lineSpacingX * (i - 1);
                lineEndY[lineCount] = gridMaxY;
            }
            // Lines of constant local y run from the left of the box to its right. They share the
            // same running counter lineCount, so they are numbered after the first set.
            for (int i = 1; i <= LineNO2 + 1; i++)
            {
                lineCount++;
                lineStartX[lineCount] = gridMinX;
                lineStartY[lineCount] = gridMinY + lineSpacingY * (i - 1);
                lineEndX[lineCount] = gridMaxX;
                lineEndY[lineCount] = gridMinY + lineSpacingY * (i - 1);
            }
            // Rotates the grid back by +Angle into section coordinates. Indices 1..lineCount here cover
            // only the grid lines, since the outline and tie lines are appended after this loop.
            for (int i = 1; i <= lineCount; i++)
            {
                meshclass.LineX1Real[i] = lineStartX[i] * Math.Cos(0.0 - angleRad) + lineStartY[i] * Math.Sin(0.0 - angleRad);
                meshclass.LineY1Real[i] = (0.0 - lineStartX[i]) * Math.Sin(0.0 - angleRad) + lineStartY[i] * Math.Cos(0.0 - angleRad);
                meshclass.LineX2Real[i] = lineEndX[i] * Math.Cos(0.0 - angleRad) + lineEndY[i] * Math.Sin(0.0 - angleRad);
                meshclass.LineY2Real[i] = (0.0 - lineEndX[i]) * Math.Sin(0.0 - angleRad) + lineEndY[i] * Math.Cos(0.0 - angleRad);
            }
            // There is one outline shape (shapeNumber = 1), registered as shape type 1. Its four corner
            // points are also stored as four separate boundary lines.
            meshclass.ShapeType[1] = 1.0;
            for (int i = 1; i <= 4; i++)
            {
                lineCount++;
                meshclass.ShapePointX[shapeNumber, i] = EDX1[i];
                meshclass.ShapePointY[shapeNumber, i] = EDY1[i];
                meshclass.LineX1Real[lineCount] = EDX1[i];
                meshclass.LineY1Real[lineCount] = EDY1[i];
                meshclass.LineX2Real[lineCount] = EDX2[i];
                meshclass.LineY2Real[lineCount] = EDY2[i];
            }
            // Here RecBarsNumber counts ties: each tie i adds exactly four lines and is registered
            // as tie type 1. It is also stored as TieNumbers below.
            for (int i = 1; i <= RecBarsNumber; i++)
            {
                meshclass.TieType[i] = 1.0;
                for (int j = 1; j <= 4; j++)
                {
                    lineCount++;
                    // Each tie corner is shifted by half the tie diameter. With a diameter of 10
                    // the shift is 5, so a first corner at (50, 450) gives the point (55, 445).
                    double halfTieDiameter = TIED[i] / 2.0;
                    // The end offset of each segment equals the start offset of the next corner: j
                    // = 1 ends at (−h, −h), which is j = 2's start, and so on round to j = 4
                    // ending at (+h, −h), which is j = 1's start. Segments that met end to start
                    // therefore still meet after shifting.
                    if (j == 1)
                    {
                        meshclass.TiePointX[i, j] = EDX1T[i, j] + halfTieDiameter;
                        meshclass.TiePointY[i, j] = EDY1T[i, j] - halfTieDiameter;
                        meshclass.LineX1Real[lineCount] = EDX1T[i, j] + halfTieDiameter;
                        meshclass.LineY1Real[lineCount] = EDY1T[i, j] - halfTieDiameter;
                        meshclass.LineX2Real[lineCount] = EDX2T[i, j] - halfTieDiameter;
                        meshclass.LineY2Real[lineCount] = EDY2T[i, j] - halfTieDiameter;
                    }
                    if (j == 2)
                    {
                        meshclass.TiePointX[i, j] = EDX1T[i, j] - halfTieDiameter;
                        meshclass.TiePointY[i, j] = EDY1T[i, j] - halfTieDiameter;
                        meshclass.LineX1Real[lineCount] = EDX1T[i, j] - halfTieDiameter;
                        meshclass.LineY1Real[lineCount] = EDY1T[i, j] - halfTieDiameter;
                        meshclass.LineX2Real[lineCount] = EDX2T[i, j] - halfTieDiameter;
                        meshclass.LineY2Real[lineCount] = EDY2T[i, j] + halfTieDiameter;
                    }
                    if (j == 3)
                    {
                        meshclass.TiePointX[i, j] = EDX1T[i, j] - halfTieDiameter;
                        meshclass.TiePointY[i, j] = EDY1T[i, j] + halfTieDiameter;
                        meshclass.LineX1Real[lineCount] = EDX1T[i, j] - halfTieDiameter;
                        meshclass.LineY1Real[lineCount] = EDY1T[i, j] + halfTieDiameter;
                        meshclass.LineX2Real[lineCount] = EDX2T[i, j] + halfTieDiameter;
                        meshclass.LineY2Real[lineCount] = EDY2T[i, j] + halfTieDiameter;
                    }
                    if (j == 4)
                    {
                        meshclass.TiePointX[i, j] = EDX1T[i, j] + halfTieDiameter;
                        meshclass.TiePointY[i, j] = EDY1T[i, j] + halfTieDiameter;
                        meshclass.LineX1Real[lineCount] = EDX1T[i, j] + halfTieDiameter;
                        meshclass.LineY1Real[lineCount] = EDY1T[i, j] + halfTieDiameter;
                        meshclass.LineX2Real[lineCount] = EDX2T[i, j] + halfTieDiameter;
                        meshclass.LineY2Real[lineCount] = EDY2T[i, j] - halfTieDiameter;
                    }
                }
            }
            // The counts must be set before DoMeshPlease runs. With a 10 × 10 grid, AllLine = 22 +
            // 4 + 4 × RecBarsNumber, e.g. 30 lines for one tie.
            meshclass.AllLine = lineCount;
            meshclass.ShapeNumbers = shapeNumber;
            meshclass.TieNumbers = RecBarsNumber;
            meshclass.DoMeshPlease();
        }

        /// <summary>
        /// Meshes every section 1..Section.Number with a fixed 10 × 10 grid at angle 0 and stores
        /// the fibers on the section. CalculateAllSectionsMomentCurvature and
        /// RecalculateSectionMpAtAxial read those fibers, so this pass must come first.
        /// </summary>
        public void CalculateAllSectionsFibers()
        {
            int linenO = 10;
            int linenO2 = 10;
            double angle = 0.0;
            // The corner buffers have size 5 for 1-based indices 1..4. The tie buffers hold rows
            // 1..99. They are reused across sections, and rows beyond the current recBarsNumber
            // are left stale but are never read by CalculateSectionFibers.
            double[] cornerX1 = new double[5];
            double[] cornerY1 = new double[5];
            double[] cornerX2 = new double[5];
            double[] cornerY2 = new double[5];
            int recBarsNumber = 1;
            double[] tIED = new double[100];
            double[,] eDX1T = new double[100, 5];
            double[,] eDY1T = new double[100, 5];
            double[,] eDX2T = new double[100, 5];
            double[,] eDY2T = new double[100, 5];
            for (int i = 1; i <= Section.Number; i++)
            {
                InsertSectionDefaultReinforcement(i, SectionStoreAccess.EnsureSection(i).B, SectionStoreAccess.EnsureSection(i).D);
                // The default reinforcement goes to the draft; a concrete section commits it, as
                // the outline, ties and bars below and in the moment-curvature pass are read from
                // Designer.
                MIBEZO.Classes.StructuralMaterial material;
                // When the material lookup fails or the material is not MType 1, Designer is left
                // as it was. The outline and ties below then come from whatever Designer already
                // held.
                if (MaterialStoreAccess.TryGetMaterial(SectionStoreAccess.EnsureSection(i).MaterialIndex, out material) && material != null && material.MType == 1)
                    SectionStoreAccess.EnsureSection(i).Designer.CopyFrom(SectionStoreAccess.EnsureSection(i).DraftDesigner);
                // Only rectangular shape 1 of the Designer supplies the outline.
                for (int j = 1; j <= 4; j++)
                {
                    cornerX1[j] = SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDX1R[1, j];
                    cornerY1[j] = SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDY1R[1, j];
                    cornerX2[j] = SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDX2R[1, j];
                    cornerY2[j] = SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDY2R[1, j];
                }
                // The tie count and the tie geometry come from the RecLineBars arrays, 1-based
                // like the corners.
                recBarsNumber = SectionStoreAccess.EnsureSection(i).Designer.RecBarsNumber;
                for (int k = 1; k <= recBarsNumber; k++)
                {
                    tIED[k] = SectionStoreAccess.EnsureSection(i).Designer.RecLineBarsTIEDR[k];
                    for (int l = 1; l <= 4; l++)
                    {
                        eDX1T[k, l] = SectionStoreAccess.EnsureSection(i).Designer.RecLineBarsEDX1R[k, l];
                        eDY1T[k, l] = SectionStoreAccess.EnsureSection(i).Designer.RecLineBarsEDY1R[k, l];
                        eDX2T[k, l] = SectionStoreAccess.EnsureSection(i).Designer.RecLineBarsEDX2R[k, l];
                        eDY2T[k, l] = SectionStoreAccess.EnsureSection(i).Designer.RecLineBarsEDY2R[k, l];
                    }
                }
                // Angle 0 makes both rotations in CalculateSectionFibers the identity, so the grid
                // lines run along the section axes.
                CalculateSectionFibers(linenO, linenO2, angle, cornerX1, cornerY1, cornerX2, cornerY2, recBarsNumber, tIED, eDX1T, eDY1T, eDX2T, eDY2T);
                // Length of a 2-D array counts every element, so dividing by the 4 columns gives
                // the row count. For example, 400 elements means 100 fibers. The rows are copied
                // out because Globals.FIBER is shared and the next section's mesh replaces it.
                int fibersNumber = Globals.FIBER.Length / 4;
                SectionStoreAccess.EnsureSection(i).Fibers.FibersNumber = fibersNumber;
                for (int m = 0; m < fibersNumber; m++)
                {
                    for (int n = 0; n < 4; n++)
                    {
                        SectionStoreAccess.EnsureSection(i).Fibers.Fiber[m, n] = Globals.FIBER[m, n];
                    }
                }
            }
        }

        /// <summary>
        /// Runs CalculateMomentCurvature four times per section on the stored fibers and the
        /// Designer bars, with zero axial force. It stores each run's results under a different set
        /// of Fibers fields. It expects CalculateAllSectionsFibers to have filled
        /// Fibers.FibersNumber and Fibers.Fiber first.
        /// </summary>
        public void CalculateAllSectionsMomentCurvature()
        {
            int lineNO = 20;
            int steelMat = 1;
            int axialR = 1;
            Globals.secType = 1;
            // Bar buffers shared across sections, with room for 100 bars in 0-based rows. FiberR
            // is reallocated for each section to its exact fiber count.
            double[,] RecNet = new double[100, 2];
            int[] barMaterials = new int[100];
            double[] barAreas = new double[100];
            double[,] FiberR = new double[1000, 4];
            int wallDncPnts = 4;
            double[,] wlaldncpnts = new double[wallDncPnts, 2];
            double BarAreaR = 0.0;
            for (int i = 1; i <= Section.Number; i++)
            {
                // Reset per section, so a section without ties does not inherit the value 1 from a
                // previous one.
                int wallFrpLine = 0;
                // Passed in the position where RecalculateSectionMpAtAxial passes Paxial, so these
                // runs use zero axial force.
                double nLt = 0.0;
                double recShapesCenterX = SectionStoreAccess.EnsureSection(i).Designer.RecShapesCenterX[1];
                double recShapesCenterY = SectionStoreAccess.EnsureSection(i).Designer.RecShapesCenterY[1];
                // Corners are taken relative to the shape centre and divided by 1000: a corner 150
                // left of the centre becomes −0.15. Bar and fiber coordinates below are shifted
                // but not divided.
                wlaldncpnts[0, 0] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDX1R[1, 1] - recShapesCenterX) / 1000.0;
                wlaldncpnts[0, 1] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDY1R[1, 1] - recShapesCenterY) / 1000.0;
                wlaldncpnts[1, 0] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDX1R[1, 2] - recShapesCenterX) / 1000.0;
                wlaldncpnts[1, 1] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDY1R[1, 2] - recShapesCenterY) / 1000.0;
                wlaldncpnts[2, 0] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDX1R[1, 3] - recShapesCenterX) / 1000.0;
                wlaldncpnts[2, 1] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDY1R[1, 3] - recShapesCenterY) / 1000.0;
                wlaldncpnts[3, 0] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDX1R[1, 4] - recShapesCenterX) / 1000.0;
                wlaldncpnts[3, 1] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDY1R[1, 4] - recShapesCenterY) / 1000.0;
                int recShapesConcreteMaterial = SectionStoreAccess.EnsureSection(i).Designer.RecShapesConcreteMaterial[1];
                int barsNumber = SectionStoreAccess.EnsureSection(i).Designer.BarsNumber;
                // The Designer bar arrays are 1-based and RecNet is 0-based, hence j + 1.
                for (int j = 0; j < barsNumber; j++)
                {
                    // BarsDR is used as a diameter: d = 20 gives an area of π × 400 / 4 ≈ 314.16.
                    BarAreaR = SectionStoreAccess.EnsureSection(i).Designer.BarsDR[j + 1];
                    RecNet[j, 0] = SectionStoreAccess.EnsureSection(i).Designer.BarsXR[j + 1] - recShapesCenterX;
                    RecNet[j, 1] = SectionStoreAccess.EnsureSection(i).Designer.BarsYR[j + 1] - recShapesCenterY;
                    barAreas[j] = Math.PI * BarAreaR * BarAreaR / 4.0;
                    barMaterials[j] = SectionStoreAccess.EnsureSection(i).Designer.BarsMaterial[j + 1];
                }
                int fibersNumber = SectionStoreAccess.EnsureSection(i).Fibers.FibersNumber;
                // Columns 1 and 2 are moved to the shape centre like the bars. Columns 0 and 3
                // pass through unchanged.
                FiberR = new double[fibersNumber, 4];
                for (int k = 0; k < fibersNumber; k++)
                {
                    FiberR[k, 0] = SectionStoreAccess.EnsureSection(i).Fibers.Fiber[k, 0];
                    FiberR[k, 1] = SectionStoreAccess.EnsureSection(i).Fibers.Fiber[k, 1] - recShapesCenterX;
                    FiberR[k, 2] = SectionStoreAccess.EnsureSection(i).Fibers.Fiber[k, 2] - recShapesCenterY;
                    FiberR[k, 3] = SectionStoreAccess.EnsureSection(i).Fibers.Fiber[k, 3];
                }
                // steelMat is fixed at 1, so only the tie and bar check decides whether
                // confinement is set up.
                if (steelMat == 1)
                {
                    int recBarsNumber = SectionStoreAccess.EnsureSection(i).Designer.RecBarsNumber;
                    // Confinement data is built only when the section has both ties and bars.
                    // wallFrpLine = 1 then tells the four runs below about it.
                    if (recBarsNumber > 0 && barsNumber > 0)
                    {
                        wallFrpLine = 1;
                        int recShapesConcreteMaterial2 = SectionStoreAccess.EnsureSection(i).Designer.RecShapesConcreteMaterial[1];
                        int recShapesSteelMaterial = SectionStoreAccess.EnsureSection(i).Designer.RecShapesSteelMaterial[1];
                        double recShapesHeight = SectionStoreAccess.EnsureSection(i).Designer.RecShapesHeight[1];
                        double recShapesWidth = SectionStoreAccess.EnsureSection(i).Designer.RecShapesWidth[1];
                        // Sized n + 1 so the 1-based Designer indices map directly; index 0 stays
                        // zero.
                        int[] tieDiameters = new int[recBarsNumber + 1];
                        double[] tieSpacings = new double[recBarsNumber + 1];
                        for (int k = 1; k <= recBarsNumber; k++)
                        {
                            tieDiameters[k] = SectionStoreAccess.EnsureSection(i).Designer.RecLineBarsTIEDR[k];
                            tieSpacings[k] = SectionStoreAccess.EnsureSection(i).Designer.RecLineBarsTIESh[k];
                        }
                        double[] barDiameters = new double[barsNumber + 1];
                        for (int k = 1; k <= barsNumber; k++)
                        {
                            barDiameters[k] = SectionStoreAccess.EnsureSection(i).Designer.BarsDR[k];
                        }
                        // Row 1 holds the four edge covers of shape 1; row 0 and column 0 stay
                        // zero.
                        double[,] edgeCovers = new double[2, 5];
                        for (int k = 1; k <= 4; k++)
                        {
                            edgeCovers[1, k] = SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDCoverR[1, k];
                        }
                        // Called once per section, before any of the four moment-curvature runs.
                        Globals.ConfinedRectangularSection(1, recBarsNumber, barsNumber, recShapesConcreteMaterial2, recShapesSteelMaterial, recShapesHeight, recShapesWidth, tieDiameters, tieSpacings, barDiameters, edgeCovers);
                    }
                }
                // Second argument 180 fills the plain fields. CalculateMomentCurvature leaves its
                // results in instance fields that each call overwrites, so they are copied here
                // before the next run.
                double momCurvAxialLoad = 180.0;
                CalculateMomentCurvature(lineNO, momCurvAxialLoad, nLt, wallFrpLine, barsNumber, RecNet, barMaterials, barAreas, fibersNumber, FiberR, wallDncPnts, wlaldncpnts, recShapesConcreteMaterial, axialR);
                SectionStoreAccess.EnsureSection(i).Fibers.ConcreteMoment = ConcreteMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.ConcreteFai = ConcreteFai;
                SectionStoreAccess.EnsureSection(i).Fibers.SteelMoment = SteelMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.SteelFai = SteelFai;
                SectionStoreAccess.EnsureSection(i).Fibers.YeildMoment = YeildMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.YeildFai = YeildFai;
                SectionStoreAccess.EnsureSection(i).Fibers.MomP = MomP;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIP = FAIP;
                SectionStoreAccess.EnsureSection(i).Fibers.MomMax = maxMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIMax = maxMomentFai;
                // The run with 0 fills the Neg fields.
                momCurvAxialLoad = 0.0;
                CalculateMomentCurvature(lineNO, momCurvAxialLoad, nLt, wallFrpLine, barsNumber, RecNet, barMaterials, barAreas, fibersNumber, FiberR, wallDncPnts, wlaldncpnts, recShapesConcreteMaterial, axialR);
                SectionStoreAccess.EnsureSection(i).Fibers.ConcreteMomentNeg = ConcreteMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.ConcreteFaiNeg = ConcreteFai;
                SectionStoreAccess.EnsureSection(i).Fibers.SteelMomentNeg = SteelMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.SteelFaiNeg = SteelFai;
                SectionStoreAccess.EnsureSection(i).Fibers.YeildMomentNeg = YeildMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.YeildFaiNeg = YeildFai;
                SectionStoreAccess.EnsureSection(i).Fibers.MomPNeg = MomP;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIPNeg = FAIP;
                SectionStoreAccess.EnsureSection(i).Fibers.MomMaxNeg = maxMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIMaxNeg = maxMomentFai;
                // The runs with 90 and 270 store only the yield, MomP/FAIP and maximum values into
                // the 22 and 22Neg fields. The concrete and steel values from these runs are not
                // kept.
                momCurvAxialLoad = 90.0;
                CalculateMomentCurvature(lineNO, momCurvAxialLoad, nLt, wallFrpLine, barsNumber, RecNet, barMaterials, barAreas, fibersNumber, FiberR, wallDncPnts, wlaldncpnts, recShapesConcreteMaterial, axialR);
                SectionStoreAccess.EnsureSection(i).Fibers.YeildMoment22 = YeildMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.YeildFai22 = YeildFai;
                SectionStoreAccess.EnsureSection(i).Fibers.MomP22 = MomP;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIP22 = FAIP;
                SectionStoreAccess.EnsureSection(i).Fibers.MomMax22 = maxMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIMax22 = maxMomentFai;
                momCurvAxialLoad = 270.0;
                CalculateMomentCurvature(lineNO, momCurvAxialLoad, nLt, wallFrpLine, barsNumber, RecNet, barMaterials, barAreas, fibersNumber, FiberR, wallDncPnts, wlaldncpnts, recShapesConcreteMaterial, axialR);
                SectionStoreAccess.EnsureSection(i).Fibers.YeildMoment22Neg = YeildMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.YeildFai22Neg = YeildFai;
                SectionStoreAccess.EnsureSection(i).Fibers.MomP22Neg = MomP;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIP22Neg = FAIP;
                SectionStoreAccess.EnsureSection(i).Fibers.MomMax22Neg = maxMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIMax22Neg = maxMomentFai;
            }
        }

        /// <summary>Recalculate M/φ at custom axial force Paxial.</summary>
        public void RecalculateSectionMpAtAxial(int sectionIndex, double Paxial)
        {
            // An index outside 1..Section.Number returns without writing anything. Sections are
            // numbered from 1.
            if (sectionIndex < 1 || sectionIndex > Section.Number) return;
            int lineNO = 20;
            int steelMat = 1;
            int cR = 1;
            // The same global setting as the all-sections pass, made before any run.
            Globals.secType = 1;
            const int wallDncPnts = 4;
            double[,] wlaldncpnts = new double[wallDncPnts, 2];
            // Stays 0 unless the tie and bar check below sets up confinement.
            int wallFrpLine = 0;
            int i = sectionIndex;
            {
                double recShapesCenterX = SectionStoreAccess.EnsureSection(i).Designer.RecShapesCenterX[1];
                double recShapesCenterY = SectionStoreAccess.EnsureSection(i).Designer.RecShapesCenterY[1];
                wlaldncpnts[0, 0] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDX1R[1, 1] - recShapesCenterX) / 1000.0;
                wlaldncpnts[0, 1] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDY1R[1, 1] - recShapesCenterY) / 1000.0;
                wlaldncpnts[1, 0] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDX1R[1, 2] - recShapesCenterX) / 1000.0;
                wlaldncpnts[1, 1] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDY1R[1, 2] - recShapesCenterY) / 1000.0;
                wlaldncpnts[2, 0] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDX1R[1, 3] - recShapesCenterX) / 1000.0;
                wlaldncpnts[2, 1] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDY1R[1, 3] - recShapesCenterY) / 1000.0;
                wlaldncpnts[3, 0] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDX1R[1, 4] - recShapesCenterX) / 1000.0;
                wlaldncpnts[3, 1] = (SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDY1R[1, 4] - recShapesCenterY) / 1000.0;
                int recShapesConcreteMaterial = SectionStoreAccess.EnsureSection(i).Designer.RecShapesConcreteMaterial[1];
                int barsNumber = SectionStoreAccess.EnsureSection(i).Designer.BarsNumber;
                // Local buffers, unlike the shared ones in the all-sections pass; they hold up to
                // 100 bars.
                double[,] RecNet = new double[100, 2];
                int[] barMaterials = new int[100];
                double[] barAreas = new double[100];
                for (int j = 0; j < barsNumber; j++)
                {
                    double BarAreaR = SectionStoreAccess.EnsureSection(i).Designer.BarsDR[j + 1];
                    RecNet[j, 0] = SectionStoreAccess.EnsureSection(i).Designer.BarsXR[j + 1] - recShapesCenterX;
                    RecNet[j, 1] = SectionStoreAccess.EnsureSection(i).Designer.BarsYR[j + 1] - recShapesCenterY;
                    barAreas[j] = Math.PI * BarAreaR * BarAreaR / 4.0;
                    barMaterials[j] = SectionStoreAccess.EnsureSection(i).Designer.BarsMaterial[j + 1];
                }
                int fibersNumber = SectionStoreAccess.EnsureSection(i).Fibers.FibersNumber;
                // A section with no stored fibers returns before confinement or any run, so
                // nothing is written. CalculateAllSectionsFibers has to fill the fibers first.
                if (fibersNumber <= 0) return;
                double[,] FiberR = new double[fibersNumber, 4];
                for (int k = 0; k < fibersNumber; k++)
                {
                    FiberR[k, 0] = SectionStoreAccess.EnsureSection(i).Fibers.Fiber[k, 0];
                    FiberR[k, 1] = SectionStoreAccess.EnsureSection(i).Fibers.Fiber[k, 1] - recShapesCenterX;
                    FiberR[k, 2] = SectionStoreAccess.EnsureSection(i).Fibers.Fiber[k, 2] - recShapesCenterY;
                    FiberR[k, 3] = SectionStoreAccess.EnsureSection(i).Fibers.Fiber[k, 3];
                }
                if (steelMat == 1)
                {
                    int recBarsNumber = SectionStoreAccess.EnsureSection(i).Designer.RecBarsNumber;
                    if (recBarsNumber > 0 && barsNumber > 0)
                    {
                        wallFrpLine = 1;
                        int rcm = SectionStoreAccess.EnsureSection(i).Designer.RecShapesConcreteMaterial[1];
                        int rsm = SectionStoreAccess.EnsureSection(i).Designer.RecShapesSteelMaterial[1];
                        double rh = SectionStoreAccess.EnsureSection(i).Designer.RecShapesHeight[1];
                        double rw = SectionStoreAccess.EnsureSection(i).Designer.RecShapesWidth[1];
                        int[] tieDiameters = new int[recBarsNumber + 1];
                        double[] tieSpacings = new double[recBarsNumber + 1];
                        for (int k2 = 1; k2 <= recBarsNumber; k2++)
                        {
                            tieDiameters[k2] = SectionStoreAccess.EnsureSection(i).Designer.RecLineBarsTIEDR[k2];
                            tieSpacings[k2] = SectionStoreAccess.EnsureSection(i).Designer.RecLineBarsTIESh[k2];
                        }
                        double[] barDiameters = new double[barsNumber + 1];
                        for (int k2 = 1; k2 <= barsNumber; k2++) barDiameters[k2] = SectionStoreAccess.EnsureSection(i).Designer.BarsDR[k2];
                        double[,] edgeCovers = new double[2, 5];
                        for (int k2 = 1; k2 <= 4; k2++) edgeCovers[1, k2] = SectionStoreAccess.EnsureSection(i).Designer.RecShapesEDCoverR[1, k2];
                        // The same confinement setup as in CalculateAllSectionsMomentCurvature,
                        // built from the same Designer fields.
                        Globals.ConfinedRectangularSection(1, recBarsNumber, barsNumber, rcm, rsm, rh, rw, tieDiameters, tieSpacings, barDiameters, edgeCovers);
                    }
                }
                // Paxial takes the axial-force position that the all-sections pass fills with 0.
                // Only the yield, MomP/FAIP and maximum fields are replaced. ConcreteMoment,
                // SteelMoment and their curvature fields keep the values from the last full pass.
                double mca = 180.0;
                CalculateMomentCurvature(lineNO, mca, Paxial, wallFrpLine, barsNumber, RecNet, barMaterials, barAreas, fibersNumber, FiberR, wallDncPnts, wlaldncpnts, recShapesConcreteMaterial, cR);
                SectionStoreAccess.EnsureSection(i).Fibers.YeildMoment = YeildMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.YeildFai = YeildFai;
                SectionStoreAccess.EnsureSection(i).Fibers.MomP = MomP;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIP = FAIP;
                SectionStoreAccess.EnsureSection(i).Fibers.MomMax = maxMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIMax = maxMomentFai;
                // The run with 0 replaces the Neg fields, copied before the next call overwrites
                // the results.
                mca = 0.0;
                CalculateMomentCurvature(lineNO, mca, Paxial, wallFrpLine, barsNumber, RecNet, barMaterials, barAreas, fibersNumber, FiberR, wallDncPnts, wlaldncpnts, recShapesConcreteMaterial, cR);
                SectionStoreAccess.EnsureSection(i).Fibers.YeildMomentNeg = YeildMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.YeildFaiNeg = YeildFai;
                SectionStoreAccess.EnsureSection(i).Fibers.MomPNeg = MomP;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIPNeg = FAIP;
                SectionStoreAccess.EnsureSection(i).Fibers.MomMaxNeg = maxMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIMaxNeg = maxMomentFai;
                // The run with 90 replaces the 22 fields.
                mca = 90.0;
                CalculateMomentCurvature(lineNO, mca, Paxial, wallFrpLine, barsNumber, RecNet, barMaterials, barAreas, fibersNumber, FiberR, wallDncPnts, wlaldncpnts, recShapesConcreteMaterial, cR);
                SectionStoreAccess.EnsureSection(i).Fibers.YeildMoment22 = YeildMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.YeildFai22 = YeildFai;
                SectionStoreAccess.EnsureSection(i).Fibers.MomP22 = MomP;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIP22 = FAIP;
                SectionStoreAccess.EnsureSection(i).Fibers.MomMax22 = maxMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIMax22 = maxMomentFai;
                // The run with 270 replaces the 22Neg fields; this is the last run, so the
                // instance result fields keep its values afterwards.
                mca = 270.0;
                CalculateMomentCurvature(lineNO, mca, Paxial, wallFrpLine, barsNumber, RecNet, barMaterials, barAreas, fibersNumber, FiberR, wallDncPnts, wlaldncpnts, recShapesConcreteMaterial, cR);
                SectionStoreAccess.EnsureSection(i).Fibers.YeildMoment22Neg = YeildMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.YeildFai22Neg = YeildFai;
                SectionStoreAccess.EnsureSection(i).Fibers.MomP22Neg = MomP;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIP22Neg = FAIP;
                SectionStoreAccess.EnsureSection(i).Fibers.MomMax22Neg = maxMoment;
                SectionStoreAccess.EnsureSection(i).Fibers.FAIMax22Neg = maxMomentFai;
            }
        }
    }
}
