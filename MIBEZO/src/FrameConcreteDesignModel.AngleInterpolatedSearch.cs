/*
 * Searches for the widest bar spacing in a rectangular column section whose steel area lies
 * between the minimum and maximum ratios and whose interaction curves hold the load P with moments
 * M20 and M30. Both methods step the spacing down from the largest allowed value and lay out side
 * and corner bars into Globals.SectionBar. They reject layouts by steel area and then ask the
 * curve routines for interaction data. FindReinforcement4 interpolates a curve angle from the
 * direction of the moment vector, while the other method combines the two uniaxial curves through
 * an exponent contour. Both leave their outcome in shared fields: ReinforcementAmount,
 * BarsDistance, TheAngle and EDBarsNumbers.
 */
using MIBEZO.Classes;
using MIBEZO;
using MIBEZO.Core.Model;

using System;


namespace MIBEZO
{
    partial class FrameConcreteDesignModel
    {

        /// <summary>
        /// Tries spacings from BARMAX down by one. The search ends at the first spacing whose steel
        /// area reaches MIN and whose curve at the interpolated angle holds both (M20, P) and (M30,
        /// P); TheAngle then gets that angle in degrees. ReinforcementAmount is -1 and BarsDistance
        /// 0 when the spacing drops below the minimum or the area passes MAX first. If the loop
        /// runs out in any other way, BarsDistance is the last spacing tried.
        /// </summary>
        public static void FindReinforcement4()
        {
            int[] A;

            // Slot 0 of each of these four arrays is unused. Entries 1 to 4 belong to the four
            // corners, starting with corner 1 at EDX1R[1], EDY1R[1].
            double[] ColumnDim = new double[5];
            double[] ColumnDim2 = new double[5];
            int[] ColumnQ = new int[5];
            int[] ColumnV = new int[5];

            // ColumnQ and ColumnV are x and y sign multipliers that point from each corner into
            // the section, so one offset formula serves every corner and side. Corner 1 moves with
            // +x and -y, and corner 3 with -x and +y.
            ColumnQ[1] = 1;
            ColumnV[1] = -1;
            ColumnQ[2] = -1;
            ColumnV[2] = -1;
            ColumnQ[3] = -1;
            ColumnV[3] = 1;
            ColumnQ[4] = 1;
            ColumnV[4] = 1;

            double ColumnNo = 0;
            int I = 0;

            // COV and COV2 are the width and height left inside the covers. ColumnDim and
            // ColumnDim2 below become the section corners inset by these covers.
            double COV = WidthRec - EDCoverR[2] - EDCoverR[4];
            double COV2 = HeightRec - EDCoverR[1] - EDCoverR[3];
            double SctionCenterX = EDX1R[1] + EDCoverR[4] + COV / 2;
            double SctionCenterY = EDY1R[1] - EDCoverR[1] - COV2 / 2;

            int CornerBarsNumber = 4;
            // The outer corner coordinates, divided by 1000, are kept in secCoor1.
            secCoor1 = new double[CornerBarsNumber, 2];
            secCoor1[0, 0] = EDX1R[1] / 1000;
            secCoor1[0, 1] = EDY1R[1] / 1000;
            secCoor1[1, 0] = EDX1R[2] / 1000;
            secCoor1[1, 1] = EDY1R[2] / 1000;
            secCoor1[2, 0] = EDX1R[3] / 1000;
            secCoor1[2, 1] = EDY1R[3] / 1000;
            secCoor1[3, 0] = EDX1R[4] / 1000;
            secCoor1[3, 1] = EDY1R[4] / 1000;

            ColumnDim[1] = SctionCenterX - COV / 2;
            ColumnDim2[1] = SctionCenterY + COV2 / 2;
            ColumnDim[2] = SctionCenterX + COV / 2;
            ColumnDim2[2] = SctionCenterY + COV2 / 2;
            ColumnDim[3] = SctionCenterX + COV / 2;
            ColumnDim2[3] = SctionCenterY - COV2 / 2;
            ColumnDim[4] = SctionCenterX - COV / 2;
            ColumnDim2[4] = SctionCenterY - COV2 / 2;
            // Lower and upper limits on total bar area, each a ratio times the gross area WidthRec
            // times HeightRec.
            double MIN = Globals.MinimumRatioOfReinforcing * WidthRec * HeightRec;

            double MAX = Globals.MaximumRatioOfReinforcing * WidthRec * HeightRec;

            // The largest spacing tried is the smaller of the two inner lengths, further capped by
            // BarMaxDis when that is positive, and cut to an integer. For example, COV 420.5, COV2
            // 300 and BarMaxDis 250 give 250.
            int BARMAX = (int)COV;

            if (BARMAX > COV2) BARMAX = (int)COV2;
            if (BarMaxDis > 0)
            {
                if (BARMAX > BarMaxDis) BARMAX = (int)BarMaxDis;
            }

            double LoadM20 = M20;
            double LoadM30 = M30;
            int Flag = 0;

            // With both moments zero the load is purely axial. Any layout whose axial range
            // contains P is then accepted without an angle search.
            if (LoadM20 == 0 & LoadM30 == 0) Flag = 1;

            double PHA = 0;
            double LoadP = P;
            double BarSpacin = 0;

            TheAngle = 0;
            TheCurve = 0;
            // Direction of the moment vector, mapped from the range of Atan2 into 0 to 2π so it
            // can be compared with the curve directions computed the same way below.
            double AngleToCRV = System.Math.Atan2(LoadM20, LoadM30);
            if (AngleToCRV < 0) AngleToCRV = 2 * Math.PI + AngleToCRV;
            double ConvertedAngle = 0;
            // Each pass rebuilds the whole layout. A smaller spacing never gives fewer bars per
            // side, so once the area passes MAX no later pass can drop below it.
            for (int BARC = BARMAX; BARC > 0; BARC--)
            {
                if (BARC < Globals.MinimumSpacingOfReinforcing)
                {
                    ReinforcementAmount = -1; BarSpacin = 0; break;
                }

                BarSpacin = BARC;
                for (int r = 1; r <= 4; r++)
                {
                    if (r == 1 || r == 3) { ColumnNo = COV; }
                    if (r == 2 || r == 4) { ColumnNo = COV2; }
                    // Number of bars between the corners on one side. For an inner length of 400,
                    // TIEDR 10 and spacing 100, Ceiling(380 / 100) - 1 = 3.
                    EDBarsNumbers[r] = Convert.ToInt32(Math.Ceiling((ColumnNo - 2 * TIEDR) / BarSpacin)) - 1;
                }

                // The four corner bars are added to the side bars. The arrays below are one slot
                // larger so bar numbering can start at 1.
                int SectionBarsNumber2 = EDBarsNumbers[1] + EDBarsNumbers[2] + EDBarsNumbers[3] + EDBarsNumbers[4] + 4;

                double[] SettionBarDim = new double[SectionBarsNumber2 + 1];
                double[] SettionBarDim2 = new double[SectionBarsNumber2 + 1];
                int[] SettionBarDR = new int[SectionBarsNumber2 + 1];
                int[] SettionBarMat = new int[SectionBarsNumber2 + 1];


                I = 0;
                for (int r = 1; r <= 4; r++)
                {
                    int TestH = 0;
                    int TestV = 0;
                    if (r == 1 || r == 3) { ColumnNo = COV; TestH = 1; TestV = 0; }
                    if (r == 2 || r == 4) { ColumnNo = COV2; TestH = 0; TestV = 1; }
                    int SectionBarsNumber = EDBarsNumbers[r];

                    // The actual pitch spreads the side bars evenly and can be less than the tried
                    // spacing. With 380 and 3 bars it is 380 / 4 = 95.
                    double BarDistance = System.Math.Round((ColumnNo - 2 * TIEDR) / (SectionBarsNumber + 1), 3);
                    for (int r1 = 1; r1 <= SectionBarsNumber; r1++)
                    {
                        I++;
                        // Along the side, the bar advances r1 pitches plus the tie width from the
                        // inset corner. Across the side, it moves inward by the tie width plus
                        // half the bar diameter. TestH and TestV choose which axis each term acts
                        // on: sides 1 and 3 run along x, and sides 2 and 4 run along y.
                        SettionBarDim[I] = System.Math.Round(ColumnDim[r] + TestH * ColumnQ[r] * (r1 * BarDistance) + ColumnQ[r] * TIEDR + TestV * ColumnV[r] * (BarDR / 2), 3);
                        SettionBarDim2[I] = System.Math.Round(ColumnDim2[r] + TestV * ColumnV[r] * (r1 * BarDistance) + ColumnV[r] * TIEDR + TestH * ColumnV[r] * (BarDR / 2), 3);
                        SettionBarDR[I] = (int)BarDR;
                        SettionBarMat[I] = SteelMaterialID;
                    }
                }
                // Corner bars come after all side bars. Along both axes, each is inset from its
                // outer corner by the cover of the face on that axis, the tie width and half the
                // corner bar diameter.
                for (int r = 1; r <= 4; r++)
                {
                    I++;
                    if (r == 1)
                    {
                        SettionBarDim[I] = System.Math.Round(EDX1R[1] + ColumnQ[r] * (BarDRCorner / 2) + ColumnQ[r] * TIEDR + ColumnQ[r] * EDCoverR[4], 3);
                        SettionBarDim2[I] = System.Math.Round(EDY1R[1] + ColumnV[r] * (BarDRCorner / 2) + ColumnV[r] * TIEDR + ColumnV[r] * EDCoverR[1], 3);
                    }
                    if (r == 2)
                    {
                        SettionBarDim[I] = System.Math.Round(EDX1R[2] + ColumnQ[r] * (BarDRCorner / 2) + ColumnQ[r] * TIEDR + ColumnQ[r] * EDCoverR[2], 3);
                        SettionBarDim2[I] = System.Math.Round(EDY1R[2] + ColumnV[r] * (BarDRCorner / 2) + ColumnV[r] * TIEDR + ColumnV[r] * EDCoverR[1], 3);
                    }
                    if (r == 3)
                    {
                        SettionBarDim[I] = System.Math.Round(EDX1R[3] + ColumnQ[r] * (BarDRCorner / 2) + ColumnQ[r] * TIEDR + ColumnQ[r] * EDCoverR[2], 3);
                        SettionBarDim2[I] = System.Math.Round(EDY1R[3] + ColumnV[r] * (BarDRCorner / 2) + ColumnV[r] * TIEDR + ColumnV[r] * EDCoverR[3], 3);
                    }
                    if (r == 4)
                    {
                        SettionBarDim[I] = System.Math.Round(EDX1R[4] + ColumnQ[r] * (BarDRCorner / 2) + ColumnQ[r] * TIEDR + ColumnQ[r] * EDCoverR[4], 3);
                        SettionBarDim2[I] = System.Math.Round(EDY1R[4] + ColumnV[r] * (BarDRCorner / 2) + ColumnV[r] * TIEDR + ColumnV[r] * EDCoverR[3], 3);
                    }
                    SettionBarDR[I] = (int)BarDRCorner;
                    SettionBarMat[I] = SteelMaterialID;
                }
                Globals.SectionBarsNumber = I;

                // Columns hold index, bar diameter, x, y, the area of a circle of that diameter,
                // yield strength and elasticity. The two material values are 0.0 when the material
                // lookup fails. Rows are 0-based, so row r reads slot r + 1.
                Globals.SectionBar = new double[Globals.SectionBarsNumber, 7];
                ReinforcementAmount = 0;

                for (int r = 0; r < Globals.SectionBarsNumber; r++)
                {
                    Globals.SectionBar[r, 0] = r;
                    Globals.SectionBar[r, 1] = SettionBarDR[r + 1];
                    Globals.SectionBar[r, 5] = MaterialStoreAccess.TryGetMaterial(SettionBarMat[r + 1], out var mat1) && mat1 != null
                        ? mat1.MinYeildFy
                        : 0.0;
                    Globals.SectionBar[r, 6] = MaterialStoreAccess.TryGetMaterial(SettionBarMat[r + 1], out var mat2) && mat2 != null
                        ? mat2.Elastisity
                        : 0.0;

                    Globals.SectionBar[r, 2] = SettionBarDim[r + 1];
                    Globals.SectionBar[r, 3] = SettionBarDim2[r + 1];
                    Globals.SectionBar[r, 4] = System.Math.Pow(Globals.SectionBar[r, 1], 2) * Math.PI / 4;
                    ReinforcementAmount += Globals.SectionBar[r, 4];
                }


                // An area above MAX ends the whole search with ReinforcementAmount -1. An area
                // below MIN only skips to the next, denser spacing.
                if (ReinforcementAmount > MAX)
                {
                    ReinforcementAmount = -1; BarSpacin = 0; break;
                }
                if (ReinforcementAmount < MIN) continue;


                int PointNo = Globals.InteractionPointNO + 1;
                float[] InterPointxI = new float[PointNo + 1];
                float[] InterPointyI = new float[PointNo + 1];
                A = new int[3];

                // The curves are computed only after Globals.SectionBar holds the current layout.
                // PaL is divided by 1000 to compare with P. The first and last points of curve 0
                // give the axial range, and a P outside that range moves on to the next spacing.
                CalculateValues();
                double PMax = System.Math.Round(Globals.PaL[0, 0] / 1000, 2);
                double PMin = System.Math.Round(Globals.PaL[0, Globals.InteractionPointNO - 1] / 1000, 2);

                if (P <= PMax & P >= PMin)
                {
                    // A pure axial load is accepted here with TheAngle 0.
                    if (Flag == 1) { TheAngle = 0; break; }
                    double[] Mom2New = new double[Globals.InteractionCurveNO];
                    double[] Mom3New = new double[Globals.InteractionCurveNO];
                    double[] TheAngle2 = new double[Globals.InteractionCurveNO + 1];
                    // For each curve, finds the segment whose first point has an axial value at
                    // least P and whose second point has one at most P, then interpolates both
                    // moments there. The moment direction at P becomes that curve's entry in
                    // TheAngle2. A curve with no such segment keeps 0.
                    for (int i = 0; i < Globals.InteractionCurveNO; i++)
                    {
                        for (int j = 0; j < Globals.InteractionPointNO - 1; j++)
                        {
                            double U = Globals.PaL[i, j] / 1000;
                            double V = Globals.PaL[i, j + 1] / 1000;
                            if (P <= U & P >= V)
                            {
                                double WV = V - U;
                                double PP = P - U;
                                double N2 = Globals.Mom2[i, j + 1] - Globals.Mom2[i, j];
                                double N3 = Globals.Mom3[i, j + 1] - Globals.Mom3[i, j];
                                // Linear interpolation. With U 800, V 600 and P 700, PP / WV is
                                // -100 / -200 = 0.5, halfway between the two points' moments.
                                Mom2New[i] = N2 * PP / WV + Globals.Mom2[i, j];
                                Mom3New[i] = N3 * PP / WV + Globals.Mom3[i, j];

                                TheAngle2[i] = System.Math.Atan2(Mom2New[i], Mom3New[i]);
                                if (TheAngle2[i] < 0) TheAngle2[i] = 2 * Math.PI + TheAngle2[i];

                                break;
                            }
                        }
                    }

                    // The closing entry of 2π lets the last curve's interval reach the full
                    // circle.
                    TheAngle2[Globals.InteractionCurveNO] = 2 * Math.PI;
                    // Finds the pair of consecutive curve directions that strictly bracket the
                    // load direction and maps the position between them onto Globals.angle. If no
                    // pair brackets it, ConvertedAngle keeps its earlier value.
                    for (int i = 0; i < Globals.InteractionCurveNO; i++)
                    {
                        double U = TheAngle2[i];
                        double V = TheAngle2[i + 1];
                        if (AngleToCRV > U & AngleToCRV < V)
                        {
                            double WV = V - U;
                            double PP = AngleToCRV - U;
                            double N2 = 0;
                            if (i != Globals.InteractionCurveNO - 1)
                            {
                                N2 = Globals.angle[i + 1] - Globals.angle[i];
                            }
                            else
                            {
                                N2 = 2 * Math.PI - Globals.angle[i];
                            }

                            // For example, directions 0.5 and 0.9, load direction 0.6, and angles
                            // 0.4 and 0.8 give 0.4 * 0.1 / 0.4 + 0.4 = 0.5. For the last curve the
                            // upper angle is 2π.
                            ConvertedAngle = N2 * PP / WV + Globals.angle[i];
                            break;
                        }
                    }

                    // Fills Mom2Angle, Mom3Angle and PaLAngle for the converted angle. Both passes
                    // below read these shared arrays.
                    CalculateValuesAngle(ConvertedAngle);






                    A[1] = 0;
                    A[2] = 0;
                    // Pass 1 tests (M20, P) against the Mom2 curve, and pass 2 tests (M30, P)
                    // against the Mom3 curve. A[1] and A[2] record whether each point lies inside.
                    // A zero moment counts as inside without a test.
                    for (int BM = 1; BM <= 2; BM++)
                    {
                        if (BM == 1) PHA = LoadM20;
                        if (BM == 2) PHA = LoadM30;

                        for (int i = 1; i < PointNo; i++)
                        {
                            if (BM == 1)
                            {
                                // Moments are divided by 1000000 and axial values by 1000, then
                                // rounded to two places to match the load scale. Slots 1 to
                                // InteractionPointNO hold the curve.
                                InterPointxI[i] = (float)System.Math.Round(Mom2Angle[i - 1] / 1000000, 2);
                                InterPointyI[i] = (float)System.Math.Round(PaLAngle[i - 1] / 1000, 2);
                            }
                            else if (BM == 2)
                            {
                                InterPointxI[i] = (float)System.Math.Round(Mom3Angle[i - 1] / 1000000, 2);
                                InterPointyI[i] = (float)System.Math.Round(PaLAngle[i - 1] / 1000, 2);
                            }
                        }
                        if (PHA == 0)
                        {
                            A[BM] = 1;
                        }
                        else
                        {

                            // Copies the first point into the extra slot to close the polygon.
                            InterPointxI[PointNo] = InterPointxI[1];
                            InterPointyI[PointNo] = InterPointyI[1];

                            bool c = false;
                            int nvert = PointNo;
                            // Even-odd ray test: each edge that straddles height LoadP and crosses
                            // it to the right of PHA flips c, so an odd count means inside. j
                            // trails i and starts at the last curve point, so the edge from the
                            // last point back to the first is included.
                            for (int i = 1, j = nvert - 1; i < nvert; j = i++)
                            {
                                if (((InterPointyI[i] > LoadP) != (InterPointyI[j] > LoadP)) &&
                                        (PHA < (InterPointxI[j] - InterPointxI[i]) * (LoadP - InterPointyI[i]) / (InterPointyI[j] - InterPointyI[i]) + InterPointxI[i]))
                                    c = !c;
                            }
                            // A load equal to a curve vertex counts as inside even if the ray test
                            // missed it.
                            for (int i = 1; i < PointNo; i++)
                            {
                                if (PHA == InterPointxI[i] && LoadP == InterPointyI[i])
                                {
                                    c = true; break;
                                }
                            }

                            if (c == true) A[BM] = 1;
                        }
                    }

                    // Both components must lie inside. The converted angle is then reported in
                    // degrees.
                    if (A[1] == 1 && A[2] == 1)
                    {
                        TheAngle = ConvertedAngle * 180 / Math.PI; break;
                    }

                }
            }
            // BarsDistance takes the spacing held at exit: the accepted one, 0 after a limit, or
            // the last one tried.
            BarsDistance = BarSpacin;


        }




        /// <summary>
        /// Runs the same spacing search as FindReinforcement4, but judges the load with a contour
        /// built from the two uniaxial curves at angles π/2 and 0, using absolute moments. TheAngle
        /// is set before the loop from the moment magnitudes, then moved after the loop into the
        /// quadrant given by the signs of M20 and M30. On limit exits ReinforcementAmount is -1,
        /// but BarSpacin is not reset.
        /// </summary>
        public static void FindReinforcement200000000000000000000000000()
        {
            int[] A;

            double[] ColumnDim = new double[5];
            double[] ColumnDim2 = new double[5];
            int[] ColumnQ = new int[5];
            int[] ColumnV = new int[5];

            ColumnQ[1] = 1;
            ColumnV[1] = -1;
            ColumnQ[2] = -1;
            ColumnV[2] = -1;
            ColumnQ[3] = -1;
            ColumnV[3] = 1;
            ColumnQ[4] = 1;
            ColumnV[4] = 1;

            double ColumnNo = 0;
            int I = 0;

            double COV = WidthRec - EDCoverR[2] - EDCoverR[4];
            double COV2 = HeightRec - EDCoverR[1] - EDCoverR[3];
            double SctionCenterX = EDX1R[1] + EDCoverR[4] + COV / 2;
            double SctionCenterY = EDY1R[1] - EDCoverR[1] - COV2 / 2;

            int CornerBarsNumber = 4;
            secCoor1 = new double[CornerBarsNumber, 2];
            secCoor1[0, 0] = EDX1R[1] / 1000;
            secCoor1[0, 1] = EDY1R[1] / 1000;
            secCoor1[1, 0] = EDX1R[2] / 1000;
            secCoor1[1, 1] = EDY1R[2] / 1000;
            secCoor1[2, 0] = EDX1R[3] / 1000;
            secCoor1[2, 1] = EDY1R[3] / 1000;
            secCoor1[3, 0] = EDX1R[4] / 1000;
            secCoor1[3, 1] = EDY1R[4] / 1000;

            ColumnDim[1] = SctionCenterX - COV / 2;
            ColumnDim2[1] = SctionCenterY + COV2 / 2;
            ColumnDim[2] = SctionCenterX + COV / 2;
            ColumnDim2[2] = SctionCenterY + COV2 / 2;
            ColumnDim[3] = SctionCenterX + COV / 2;
            ColumnDim2[3] = SctionCenterY - COV2 / 2;
            ColumnDim[4] = SctionCenterX - COV / 2;
            ColumnDim2[4] = SctionCenterY - COV2 / 2;
            double MIN = Globals.MinimumRatioOfReinforcing * WidthRec * HeightRec;
            double MAX = Globals.MaximumRatioOfReinforcing * WidthRec * HeightRec;

            int BARMAX = (int)COV;

            if (BARMAX > COV2) BARMAX = (int)COV2;
            if (BarMaxDis > 0)
            {
                if (BARMAX > BarMaxDis) BARMAX = (int)BarMaxDis;
            }
            // Absolute values, so the contour and the angle below work in the first quadrant only.
            double LoadM20 = System.Math.Abs(M20);
            double LoadM30 = System.Math.Abs(M30);

            double CalculateM = 0;
            double LoadP = P;
            double BarSpacin = 0;

            // Lies between 0 and 90 degrees, since both arguments are nonnegative.
            double PHA2 = System.Math.Atan2(LoadM20, LoadM30);
            TheAngle = PHA2 * 180 / Math.PI;
            for (int BARC = BARMAX; BARC > 0; BARC--)
            {
                if (BARC < Globals.MinimumSpacingOfReinforcing)
                {
                    ReinforcementAmount = -1; break;
                }

                BarSpacin = BARC;
                // Bar counts and positions follow the same layout as in FindReinforcement4.
                for (int r = 1; r <= 4; r++)
                {
                    if (r == 1 || r == 3) { ColumnNo = COV; }
                    if (r == 2 || r == 4) { ColumnNo = COV2; }
                    EDBarsNumbers[r] = Convert.ToInt32(Math.Ceiling((ColumnNo - 2 * TIEDR) / BarSpacin)) - 1;
                }

                int SectionBarsNumber2 = EDBarsNumbers[1] + EDBarsNumbers[2] + EDBarsNumbers[3] + EDBarsNumbers[4] + 4;

                double[] SettionBarDim = new double[SectionBarsNumber2 + 1];
                double[] SettionBarDim2 = new double[SectionBarsNumber2 + 1];
                int[] SettionBarDR = new int[SectionBarsNumber2 + 1];
                int[] SettionBarMat = new int[SectionBarsNumber2 + 1];


                I = 0;
                for (int r = 1; r <= 4; r++)
                {
                    int TestH = 0;
                    int TestV = 0;
                    if (r == 1 || r == 3) { ColumnNo = COV; TestH = 1; TestV = 0; }
                    if (r == 2 || r == 4) { ColumnNo = COV2; TestH = 0; TestV = 1; }
                    int SectionBarsNumber = EDBarsNumbers[r];

                    double BarDistance = System.Math.Round((ColumnNo - 2 * TIEDR) / (SectionBarsNumber + 1), 3);
                    for (int r1 = 1; r1 <= SectionBarsNumber; r1++)
                    {
                        I++;
                        SettionBarDim[I] = System.Math.Round(ColumnDim[r] + TestH * ColumnQ[r] * (r1 * BarDistance) + ColumnQ[r] * TIEDR + TestV * ColumnV[r] * (BarDR / 2), 3);
                        SettionBarDim2[I] = System.Math.Round(ColumnDim2[r] + TestV * ColumnV[r] * (r1 * BarDistance) + ColumnV[r] * TIEDR + TestH * ColumnV[r] * (BarDR / 2), 3);
                        SettionBarDR[I] = (int)BarDR;
                        SettionBarMat[I] = SteelMaterialID;
                    }
                }
                for (int r = 1; r <= 4; r++)
                {
                    I++;
                    if (r == 1)
                    {
                        SettionBarDim[I] = System.Math.Round(EDX1R[1] + ColumnQ[r] * (BarDRCorner / 2) + ColumnQ[r] * TIEDR + ColumnQ[r] * EDCoverR[4], 3);
                        SettionBarDim2[I] = System.Math.Round(EDY1R[1] + ColumnV[r] * (BarDRCorner / 2) + ColumnV[r] * TIEDR + ColumnV[r] * EDCoverR[1], 3);
                    }
                    if (r == 2)
                    {
                        SettionBarDim[I] = System.Math.Round(EDX1R[2] + ColumnQ[r] * (BarDRCorner / 2) + ColumnQ[r] * TIEDR + ColumnQ[r] * EDCoverR[2], 3);
                        SettionBarDim2[I] = System.Math.Round(EDY1R[2] + ColumnV[r] * (BarDRCorner / 2) + ColumnV[r] * TIEDR + ColumnV[r] * EDCoverR[1], 3);
                    }
                    if (r == 3)
                    {
                        SettionBarDim[I] = System.Math.Round(EDX1R[3] + ColumnQ[r] * (BarDRCorner / 2) + ColumnQ[r] * TIEDR + ColumnQ[r] * EDCoverR[2], 3);
                        SettionBarDim2[I] = System.Math.Round(EDY1R[3] + ColumnV[r] * (BarDRCorner / 2) + ColumnV[r] * TIEDR + ColumnV[r] * EDCoverR[3], 3);
                    }
                    if (r == 4)
                    {
                        SettionBarDim[I] = System.Math.Round(EDX1R[4] + ColumnQ[r] * (BarDRCorner / 2) + ColumnQ[r] * TIEDR + ColumnQ[r] * EDCoverR[4], 3);
                        SettionBarDim2[I] = System.Math.Round(EDY1R[4] + ColumnV[r] * (BarDRCorner / 2) + ColumnV[r] * TIEDR + ColumnV[r] * EDCoverR[3], 3);
                    }
                    SettionBarDR[I] = (int)BarDRCorner;
                    SettionBarMat[I] = SteelMaterialID;
                }

                Globals.SectionBarsNumber = I;

                Globals.SectionBar = new double[Globals.SectionBarsNumber, 7];
                ReinforcementAmount = 0;

                for (int r = 0; r < Globals.SectionBarsNumber; r++)
                {
                    Globals.SectionBar[r, 0] = r;
                    Globals.SectionBar[r, 1] = SettionBarDR[r + 1];
                    Globals.SectionBar[r, 5] = MaterialStoreAccess.TryGetMaterial(SettionBarMat[r + 1], out var mat1) && mat1 != null
                        ? mat1.MinYeildFy
                        : 0.0;
                    Globals.SectionBar[r, 6] = MaterialStoreAccess.TryGetMaterial(SettionBarMat[r + 1], out var mat2) && mat2 != null
                        ? mat2.Elastisity
                        : 0.0;

                    Globals.SectionBar[r, 2] = SettionBarDim[r + 1];
                    Globals.SectionBar[r, 3] = SettionBarDim2[r + 1];
                    Globals.SectionBar[r, 4] = System.Math.Pow(Globals.SectionBar[r, 1], 2) * Math.PI / 4;
                    ReinforcementAmount += Globals.SectionBar[r, 4];
                }


                // Passing MAX ends the search, and falling below MIN tries the next, denser
                // spacing.
                if (ReinforcementAmount > MAX)
                {
                    ReinforcementAmount = -1; break;
                }
                if (ReinforcementAmount < MIN) continue;


                int PointNo = Globals.InteractionPointNO + 1;
                float[] InterPointxI = new float[PointNo + 1];
                float[] InterPointyI = new float[PointNo + 1];
                A = new int[3];
                A[1] = 0;
                A[2] = 0;


                // HeighToWidth starts as width over height but is overwritten below by a ratio of
                // curve moments.
                double HeighToWidth = WidthRec / HeightRec;
                double PaLValMom2 = 0, PaLValMom3 = 0;
                // The curve at angle π/2 supplies Mom2. The loop finds the first segment whose
                // lower point has an axial value at or below zero and interpolates the moment at
                // zero axial load.
                CalculateValuesAngle(Math.PI / 2);
                for (int i = 0; i < Globals.InteractionPointNO; i++)
                {
                    if (PaLAngle[i + 1] <= 0)
                    {
                        PaLValMom2 = Mom2Angle[i + 1] + (Mom2Angle[i] - Mom2Angle[i + 1]) / (PaLAngle[i] - PaLAngle[i + 1]) * (0 - PaLAngle[i + 1]); break;
                    }
                }

                CalculateValuesAngle(0);
                for (int i = 0; i < Globals.InteractionPointNO; i++)
                {
                    if (PaLAngle[i + 1] <= 0)
                    {
                        PaLValMom3 = Mom3Angle[i + 1] + (Mom3Angle[i] - Mom3Angle[i + 1]) / (PaLAngle[i] - PaLAngle[i + 1]) * (0 - PaLAngle[i + 1]); break;
                    }
                }

                // Ratio of the Mom2 capacity to the Mom3 capacity at zero axial load. Each of the
                // next two searches replaces its moment only when a segment brackets P * 1000;
                // otherwise the zero-axial value stays.
                HeighToWidth = PaLValMom2 / PaLValMom3;

                // Same interpolation, now at the axial value P * 1000, the scale of PaLAngle.
                CalculateValuesAngle(Math.PI / 2);
                for (int i = 0; i < Globals.InteractionPointNO; i++)
                {
                    if (PaLAngle[i] >= P * 1000 & PaLAngle[i + 1] <= P * 1000)
                    {
                        PaLValMom2 = Mom2Angle[i + 1] + (Mom2Angle[i] - Mom2Angle[i + 1]) / (PaLAngle[i] - PaLAngle[i + 1]) * (P * 1000 - PaLAngle[i + 1]); break;
                    }
                }

                CalculateValuesAngle(0);
                for (int i = 0; i < Globals.InteractionPointNO; i++)
                {
                    if (PaLAngle[i] >= P * 1000 & PaLAngle[i + 1] <= P * 1000)
                    {
                        PaLValMom3 = Mom3Angle[i + 1] + (Mom3Angle[i] - Mom3Angle[i + 1]) / (PaLAngle[i] - PaLAngle[i + 1]) * (P * 1000 - PaLAngle[i + 1]); break;
                    }
                }

                // Capacity ratio at load P, used to scale M30 onto the Mom2 scale. For example,
                // 300 / 150 gives 2.
                HeighToWidth = PaLValMom2 / PaLValMom3;

                // Each pass recomputes its own curve, because the shared Mom2Angle, Mom3Angle and
                // PaLAngle arrays hold only the last angle requested.
                for (int BM = 1; BM <= 2; BM++)
                {
                    if (BM == 1)
                    {
                        CalculateValuesAngle(Math.PI / 2);
                        double Load1 = P;
                        double PaLMax1 = System.Math.Round(PaLAngle[0] / 1000, 2);
                        double PaLMin1 = PaLAngle[Globals.InteractionPointNO - 1] / 1000;
                        // A P outside this curve's axial range leaves the pass loop. A then stays
                        // incomplete and the next spacing is tried.
                        if (PaLMax1 < Load1 || Load1 < PaLMin1) break;


                        // The contour exponent grows with P / PaLMax1 and is held between 1 and 2.
                        // At P = 0.3 * PaLMax1 it is 0.7 + 1.7 * 0.5 = 1.55. The cutoffs 0.106 and
                        // 0.459 are where the formula reaches about 1 and 2.
                        double N1 = 0.7 + 1.7 * Load1 / (0.6 * PaLMax1);
                        if (Load1 < 0.106 * PaLMax1) N1 = 1;
                        if (Load1 > 0.459 * PaLMax1) N1 = 2;
                        if (N1 < 1) N1 = 1;
                        if (N1 > 2) N1 = 2;

                        // Combined moment: (HeighToWidth * M30)^N1 + M20^N1, raised to 1 / N1, on
                        // the Mom2 scale. For example, ratio 2, M30 50, M20 60 and N1 1 give 160.
                        double UR = System.Math.Pow(System.Math.Pow(HeighToWidth, N1) * System.Math.Pow(LoadM30, N1) + System.Math.Pow(LoadM20, N1), 1 / N1);

                        CalculateM = UR;
                        for (int i = 1; i < PointNo; i++)
                        {
                            InterPointxI[i] = (float)System.Math.Round(Mom2Angle[i - 1] / 1000000, 2);
                            InterPointyI[i] = (float)System.Math.Round(PaLAngle[i - 1] / 1000, 2);
                        }
                        // Zero only when both moments are zero; the point is then taken as inside.
                        if (CalculateM == 0)
                        {
                            A[BM] = 1;
                            continue;
                        }

                    }
                    if (BM == 2)
                    {
                        CalculateValuesAngle(0);
                        double Load1 = P;
                        double PaLMax1 = System.Math.Round(PaLAngle[0] / 1000, 2);
                        double PaLMin1 = PaLAngle[Globals.InteractionPointNO - 1] / 1000;
                        if (PaLMax1 < Load1 || Load1 < PaLMin1) break;

                        double N1 = 0.7 + 1.7 * Load1 / (0.6 * PaLMax1);
                        if (Load1 < 0.106 * PaLMax1) N1 = 1;
                        if (Load1 > 0.459 * PaLMax1) N1 = 2;
                        if (N1 < 1) N1 = 1;
                        if (N1 > 2) N1 = 2;

                        double UR = System.Math.Pow(System.Math.Pow(HeighToWidth, N1) * System.Math.Pow(LoadM30, N1) + System.Math.Pow(LoadM20, N1), 1 / N1);
                        // The same combined moment brought back to the Mom3 scale, so 160 / 2
                        // gives 80.
                        double UR2 = UR / HeighToWidth;
                        CalculateM = UR2;

                        for (int i = 1; i < PointNo; i++)
                        {
                            InterPointxI[i] = (float)System.Math.Round(Mom3Angle[i - 1] / 1000000, 2);
                            InterPointyI[i] = (float)System.Math.Round(PaLAngle[i - 1] / 1000, 2);
                        }
                        if (CalculateM == 0)
                        {
                            A[BM] = 1;
                            continue;
                        }
                    }


                    // Uses the same closing, ray test and vertex check as FindReinforcement4, with
                    // CalculateM as the moment coordinate.
                    InterPointxI[PointNo] = InterPointxI[1];
                    InterPointyI[PointNo] = InterPointyI[1];

                    bool c = false;
                    int nvert = PointNo;
                    for (int i = 1, j = nvert - 1; i < nvert; j = i++)
                    {
                        if (((InterPointyI[i] > LoadP) != (InterPointyI[j] > LoadP)) &&
                            (CalculateM < (InterPointxI[j] - InterPointxI[i]) * (LoadP - InterPointyI[i]) / (InterPointyI[j] - InterPointyI[i]) + InterPointxI[i]))
                            c = !c;
                    }
                    for (int i = 1; i < PointNo; i++)
                    {
                        if (CalculateM == InterPointxI[i] && LoadP == InterPointyI[i])
                        {
                            c = true; break;
                        }
                    }

                    if (c == true) A[BM] = 1;
                }

                // Both uniaxial checks must pass to accept the current spacing.
                if (A[1] == 1 && A[2] == 1)
                {
                    break;
                }
            }


            // Maps the first-quadrant angle by sign. A 30 degree base becomes 150 when only M30 is
            // negative, 210 when both are, and 330 when only M20 is; a zero moment leaves it
            // unchanged.
            if (M20 > 0 & M30 < 0) TheAngle = 180 - TheAngle;
            if (M20 < 0 & M30 < 0) TheAngle = TheAngle + 180;
            if (M20 < 0 & M30 > 0) TheAngle = 360 - TheAngle;
            // BarsDistance is the spacing held at exit, including after a limit exit.
            BarsDistance = BarSpacin;

        }
    }
}
