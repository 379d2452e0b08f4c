/*
 * Searches for the longitudinal bars of a rectangular column section under axial load P and
 * biaxial moments M20 and M30. Each method tries bar spacings from the largest the core allows
 * down to the minimum, one unit at a time. For each trial it lays out evenly spaced bars along the
 * four core edges plus four corner bars, and writes them to Globals.SectionBar. It then checks the
 * total steel area against the minimum and maximum ratios, and finally checks strength. The three
 * methods differ only in that strength check: a Bresler equivalent moment tested against an
 * interaction polygon, a sum of moment-to-capacity ratios, or a separate test per axis.
 * CalculateValuesAngle is called only after the trial bars are written, and its PaLAngle,
 * Mom2Angle and Mom3Angle arrays are read right after each call.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    partial class FrameConcreteDesignModel
    {
        /// <summary>
        /// Accepts the first spacing whose equivalent uniaxial moment, built with a Bresler
        /// exponent n from the ratio of the two uniaxial capacities, lies inside the angle-0
        /// interaction polygon at axial load P. Results are left in ReinforcementAmount,
        /// BarsDistance, TheAngle and Globals.SectionBar.
        /// </summary>
        public static void FindReinforcement211111111111111111111111111()
        {
            #region MyRegion
            // Xed/Yed hold the core corners and WE/NE the inward x and y signs, all 1-based with
            // slot 0 unused: corner 1 is top-left (+x, -y), 2 top-right (-x, -y), 3 bottom-right
            // (-x, +y), 4 bottom-left (+x, +y).
            double[] Xed = new double[5];
            double[] Yed = new double[5];
            int[] WE = new int[5];
            int[] NE = new int[5];
            WE[1] = 1; NE[1] = -1;
            WE[2] = -1; NE[2] = -1;
            WE[3] = -1; NE[3] = 1;
            WE[4] = 1; NE[4] = 1;


            int BarsNumber = 0;
            // Cover indices as used here: EDCoverR[1] top, [2] right, [3] bottom, [4] left. For
            // example, a 400 by 600 section with 40 on each side gives a 320 by 520 core.
            double TheWidth = WidthRec - EDCoverR[2] - EDCoverR[4];
            double TheHeight = HeightRec - EDCoverR[1] - EDCoverR[3];
            // Core centre measured from outer corner 1. y grows upward, since the top cover is
            // subtracted from EDY1R[1].
            double xc = EDX1R[1] + EDCoverR[4] + TheWidth / 2;
            double yc = EDY1R[1] - EDCoverR[1] - TheHeight / 2;

            int m = 4;
            secCoor1 = new double[m, 2];

            // secCoor1 holds the four outer corners divided by 1000, in the same corner order.
            secCoor1[0, 0] = EDX1R[1] / 1000; secCoor1[0, 1] = EDY1R[1] / 1000;
            secCoor1[1, 0] = EDX1R[2] / 1000; secCoor1[1, 1] = EDY1R[2] / 1000;
            secCoor1[2, 0] = EDX1R[3] / 1000; secCoor1[2, 1] = EDY1R[3] / 1000;
            secCoor1[3, 0] = EDX1R[4] / 1000; secCoor1[3, 1] = EDY1R[4] / 1000;

            Xed[1] = xc - TheWidth / 2;
            Yed[1] = yc + TheHeight / 2;
            Xed[2] = xc + TheWidth / 2;
            Yed[2] = yc + TheHeight / 2;
            Xed[3] = xc + TheWidth / 2;
            Yed[3] = yc - TheHeight / 2;
            Xed[4] = xc - TheWidth / 2;
            Yed[4] = yc - TheHeight / 2;
            #endregion
            // Both limits are areas, not ratios: for example, 0.01 × 400 × 600 = 2400 for the
            // minimum.
            double MinRatio = Globals.MinimumRatioOfReinforcing * WidthRec * HeightRec;
            double MaxRatio = Globals.MaximumRatioOfReinforcing * WidthRec * HeightRec;
            // The starting spacing is the smaller core side truncated to an int, capped by
            // BarMaxDis only when BarMaxDis is positive.
            int ts = (int)TheWidth; if (ts > TheHeight) ts = (int)TheHeight;
            if (BarMaxDis > 0)
            {
                if (ts > BarMaxDis) ts = (int)BarMaxDis;
            }
            // The search uses absolute moments, so TheAngle from Atan2 lies in [0, π/2]. The real
            // quadrant is restored after the loop.
            double theM2 = Math.Abs(M20);
            double theM3 = Math.Abs(M30);
            double TheM = 0, TheP = P, TheB = 0;

            
            TheAngle = Math.Atan2(theM2, theM3);
            
            double angle2 = (TheAngle * 180) / (Math.PI);
            

            // Each step shrinks the spacing by one unit. A smaller spacing never gives fewer bars
            // on an edge, so the steel area never drops. That is why exceeding the maximum ends
            // the search, while falling below the minimum just moves on to the next spacing.
            for (int s = ts; s > 0; s--)
            {
                // -1 reports that no spacing passed. TheB is assigned after this check, so it
                // still holds the previous spacing when the loop stops here.
                if (s < Globals.MinimumSpacingOfReinforcing)
                {
                    ReinforcementAmount = -1;
                    break;
                }
                #region BAR DEFINITION
                TheB = s;
                double part2 = 0;
                for (int k = 1; k < 5; k++)
                {
                    if (k == 1 || k == 3) part2 = TheWidth;
                    if (k == 2 || k == 4) part2 = TheHeight;
                    // Intermediate bars per edge, excluding corners. Example: edge 400, TIEDR 10,
                    // spacing 150 gives ceil(380 / 150) - 1 = 3 - 1 = 2 bars.
                    EDBarsNumbers[k] = System.Convert.ToInt32(Math.Ceiling((part2 - 2 * TIEDR) / TheB)) - 1;
                }
                // The 4 is for the corner bars. The bar arrays are 1-based, so their length is the
                // count plus one.
                int BarsNumberMax = EDBarsNumbers[1] + EDBarsNumbers[2] + EDBarsNumbers[3] + EDBarsNumbers[4] + 4;
                double[] BarX = new double[BarsNumberMax + 1], BarY = new double[BarsNumberMax + 1];
                int[] BarDia = new int[BarsNumberMax + 1], BarMaterial = new int[BarsNumberMax + 1];
                BarsNumber = 0;
                for (int k = 1; k < 5; k++)
                {
                    int jj = 0, ij = 0;
                    if (k == 1 || k == 3)
                    {
                        part2 = TheWidth; jj = 1; ij = 0;
                    }
                    if (k == 2 || k == 4)
                    {
                        part2 = TheHeight; jj = 0; ij = 1;
                    }
                    int ss = EDBarsNumbers[k];
                    // The actual pitch spreads the bars evenly and never exceeds the trial
                    // spacing. With the numbers above, 380 / 3 = 126.667.
                    double rr = (Math.Round((part2 - 2 * TIEDR) / (ss + 1), 3));
                    for (int j = 1; j <= ss; j++)
                    {
                        BarsNumber++;
                        // jj moves bars along x for edges 1 and 3, ij along y for edges 2 and 4.
                        // Every bar is pushed inward from the core line by TIEDR plus half BarDR;
                        // for edges 2 and 4 NE equals WE, so the NE-signed x offset also points
                        // inward. For example, on the top edge x = Xed[1] + TIEDR + j·rr and y =
                        // Yed[1] - TIEDR - BarDR/2.
                        BarX[BarsNumber] = Math.Round(Xed[k] + jj * WE[k] * (j * rr) + WE[k] * TIEDR + ij * NE[k] * (BarDR / 2), 3);
                        BarY[BarsNumber] = Math.Round(Yed[k] + ij * NE[k] * (j * rr) + NE[k] * TIEDR + jj * NE[k] * (BarDR / 2), 3);
                        BarDia[BarsNumber] = (int)BarDR;
                        BarMaterial[BarsNumber] = SteelMaterialID;

                    }
                }

                // Corner bars are appended after all edge bars, so the last four entries are
                // corners 1 to 4. Each sits inward from its outer corner by cover + TIEDR +
                // BarDRCorner/2 in both x and y.
                for (int k = 1; k < 5; k++)
                {
                    BarsNumber++;
                    if (k == 1)
                    {
                        BarX[BarsNumber] = Math.Round(EDX1R[1] + WE[k] * (BarDRCorner / 2) + WE[k] * TIEDR + WE[k] * EDCoverR[4], 3);
                        BarY[BarsNumber] = Math.Round(EDY1R[1] + NE[k] * (BarDRCorner / 2) + NE[k] * TIEDR + NE[k] * EDCoverR[1], 3);
                    }
                    if (k == 2)
                    {
                        BarX[BarsNumber] = Math.Round(EDX1R[2] + WE[k] * (BarDRCorner / 2) + WE[k] * TIEDR + WE[k] * EDCoverR[2], 3);
                        BarY[BarsNumber] = Math.Round(EDY1R[2] + NE[k] * (BarDRCorner / 2) + NE[k] * TIEDR + NE[k] * EDCoverR[1], 3);
                    }
                    if (k == 3)
                    {
                        BarX[BarsNumber] = Math.Round(EDX1R[3] + WE[k] * (BarDRCorner / 2) + WE[k] * TIEDR + WE[k] * EDCoverR[2], 3);
                        BarY[BarsNumber] = Math.Round(EDY1R[3] + NE[k] * (BarDRCorner / 2) + NE[k] * TIEDR + NE[k] * EDCoverR[3], 3);
                    }
                    if (k == 4)
                    {
                        BarX[BarsNumber] = Math.Round(EDX1R[4] + WE[k] * (BarDRCorner / 2) + WE[k] * TIEDR + WE[k] * EDCoverR[4], 3);
                        BarY[BarsNumber] = Math.Round(EDY1R[4] + NE[k] * (BarDRCorner / 2) + NE[k] * TIEDR + NE[k] * EDCoverR[3], 3);
                    }
                    BarDia[BarsNumber] = (int)BarDRCorner;
                    BarMaterial[BarsNumber] = SteelMaterialID;
                }

                // Globals.SectionBar is rebuilt for every trial and converted to 0-based rows.
                // Columns: 0 index, 1 diameter, 2 x, 3 y, 4 area, 5 yield strength, 6 elastic
                // modulus.
                Globals.SectionBarsNumber = BarsNumber;
                Globals.SectionBar = new double[Globals.SectionBarsNumber, 7];
                ReinforcementAmount = 0;
                for (int k = 0; k < Globals.SectionBarsNumber; k++)
                {
                    Globals.SectionBar[k, 0] = k;
                    Globals.SectionBar[k, 1] = BarDia[k + 1];
                    Globals.SectionBar[k, 2] = BarX[k + 1];
                    Globals.SectionBar[k, 3] = BarY[k + 1];
                    // Bar area is πd²/4; a diameter of 20 gives 314.16.
                    Globals.SectionBar[k, 4] = Math.Pow(Globals.SectionBar[k, 1], 2) * Math.PI / 4;
                    MIBEZO.Classes.StructuralMaterial SM;
                    // A material id missing from the store gives a yield of 0. Column 6 likewise
                    // falls back to 0.
                    Globals.SectionBar[k, 5] = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(BarMaterial[k + 1], out SM) && SM != null) ? SM.MinYeildFy : 0;

                    MIBEZO.Classes.StructuralMaterial SM2;
                    Globals.SectionBar[k, 6] = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(BarMaterial[k + 1], out SM2) && SM2 != null) ? SM2.Elastisity : 0;
                    ReinforcementAmount += Globals.SectionBar[k, 4];
                }
                #endregion
                // Because the area only grows as the spacing shrinks, no later trial can drop back
                // under the maximum.
                if (ReinforcementAmount > MaxRatio)
                {
                    ReinforcementAmount = -1;
                    break;
                }
                // An area below the minimum does nothing here, so the next, smaller spacing is
                // tried.
                if (ReinforcementAmount < MinRatio) ;
                else
                {

                    // pp is 1-based: slots 1 to InteractionPointNO hold the curve, and the extra
                    // slots hold the closing copy and the unused slot 0.
                    int jpc = Globals.InteractionPointNO + 1;
                    PointF[] pp = new PointF[jpc + 1];
                    double pArea = WidthRec / HeightRec;
                    double TheM2DC=0, TheM3DC=0;
                    #region DE CAMPOS
                    // The π/2 run is read for its Mom2Angle capacity at axial load P. PaLAngle is
                    // scanned for a segment with PaLAngle[i] ≥ P·1000 ≥ PaLAngle[i+1], then
                    // interpolated linearly. Example: PaLAngle 2000 and 1000, Mom2Angle 50 and 90,
                    // P·1000 = 1500 gives 90 + (50 - 90)/1000 × 500 = 70. If no segment brackets
                    // P, the value stays 0.
                    CalculateValuesAngle((Math.PI / 2.0));
                    for (int i = 0; i < Globals.InteractionPointNO; i++)
                    {
                        if (PaLAngle[i] >= P * 1000 && PaLAngle[i + 1] <= P * 1000)
                        {
                            TheM2DC = (Mom2Angle[i + 1] + (Mom2Angle[i] - Mom2Angle[i + 1]) / (PaLAngle[i] - PaLAngle[i + 1]) * (P * 1000 - PaLAngle[i + 1]));
                            break;
                        }
                    }
                    // The angle-0 run comes last, so its PaLAngle and Mom3Angle are what the
                    // polygon below is built from.
                    CalculateValuesAngle(0);
                    for (int i = 0; i < Globals.InteractionPointNO; i++)
                    {
                        if (PaLAngle[i] >= P * 1000 && PaLAngle[i + 1] <= P * 1000)
                        {
                            TheM3DC = (Mom3Angle[i + 1] + (Mom3Angle[i] - Mom3Angle[i + 1]) / (PaLAngle[i] - PaLAngle[i + 1]) * (P * 1000 - PaLAngle[i + 1]));
                            break;
                        }
                    }
                    // pArea is replaced here by the ratio of the two interpolated uniaxial
                    // capacities.
                    pArea = TheM2DC / TheM3DC;
                    #endregion
                    #region Bresler FAILURE

                    #region Requirements
                    // A is 0.85 × b × h × fc, with fc taken as 0 when the concrete material is not
                    // found.
                    double A = 0.85 * WidthRec * HeightRec * ((MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out var gMat) && gMat != null) ? gMat.fc : 0);
                    double B = Math.Pow((WidthRec / HeightRec), 0.01);
                    // C and D use only the first bar's yield strength (row 0) with the total steel
                    // area.
                    double C = Math.Pow((ReinforcementAmount * Globals.SectionBar[0, 5] * WidthRec / (2 * A * (WidthRec + HeightRec))), 0.03);
                    double D = Math.Pow((ReinforcementAmount * Globals.SectionBar[0, 5] * HeightRec / (2 * A * (WidthRec + HeightRec))), 0.03);
                    double E = Math.Pow((P * 1000 / A), 0.07);
                    // The exponent n is 1.15 divided by the product of the four power factors.
                    double n = 1.15 / (B * C * D * E);
                    // Dividing by pArea gives TheM = (M3ⁿ + (M2/pArea)ⁿ)^(1/n), the demand
                    // expressed as a single moment about the angle-0 axis. With n = 1, M3 = 100,
                    // M2 = 50 and pArea = 0.5, TheM is 100 + 100 = 200.
                    double Mrb = Math.Pow((Math.Pow(pArea, n) * Math.Pow(theM3, n) + Math.Pow(theM2, n)), 1 / n);
                    TheM = Mrb / pArea;
                    #endregion
                    #region bresler coordinates
                    // Moments are divided by 1e6 and axial loads by 1000, each rounded to two
                    // decimals, so the polygon shares units with TheM and TheP.
                    for (int i = 1; i < jpc; i++)
                    {
                        pp[i].X = (float)Math.Round(Mom3Angle[i - 1] / 1e6, 2);
                        pp[i].Y = (float)Math.Round(PaLAngle[i - 1] / 1000, 2);
                    }
                    #endregion

                    #region BRESLER CALCULATION
                    // With no resultant moment, the current spacing is accepted without a polygon
                    // test.
                    if (TheM == 0)
                    {
                        break;
                    }
                    #endregion
                    #region Bress FAILURE within the PM surface
                    pp[jpc].X = pp[1].X;
                    pp[jpc].Y = pp[1].Y;
                    bool c = false;
                    int npol = jpc;
                    // Ray-crossing test: each edge (j, i) that straddles TheP and crosses it to
                    // the right of TheM flips c, and an odd count means inside. j starts at the
                    // last vertex, so the last vertex pairs with vertex 1 and closes the ring.
                    for (int i = 1, j = npol - 1; i < npol; j = i++)
                    {
                        if (pp[i].Y > TheP != pp[j].Y > TheP &&
                            TheM < (pp[j].X - pp[i].X) * (TheP - pp[i].Y) / (pp[j].Y - pp[i].Y) + pp[i].X)
                            c = !c;
                    }
                    // A point exactly on a vertex counts as inside, since the crossing test can
                    // miss boundary points.
                    for (int i = 1; i < jpc; i++)
                    {
                        if (TheM == pp[i].X && TheP == pp[i].Y)
                        {
                            c = true;
                            break;
                        }
                    }
                    #endregion
                    // A passing point ends the search, leaving this trial's bars in
                    // Globals.SectionBar and its spacing in TheB.
                    if (c == true) break;
                    #endregion
                }
            }
            #region
            // Maps the first-quadrant angle back to the moment signs. For example, M20 > 0 and M30
            // < 0 gives π - θ. If either moment is zero, the first-quadrant value is kept.
            if (M20 > 0 && M30 < 0) TheAngle = Math.PI - TheAngle;
            if (M20 < 0 && M30 < 0) TheAngle = TheAngle + Math.PI;
            if (M20 < 0 && M30 > 0) TheAngle = 2 * Math.PI - TheAngle;
            // BarsDistance is the spacing of the last trial that set TheB.
            BarsDistance = TheB;
            
            #endregion
        }
        
        /// <summary>
        /// Uses the same descending spacing search and bar layout as the method above. A spacing is
        /// accepted once (|M30|/capacity)ⁿ + (|M20|/capacity)ⁿ ≤ 1, with each capacity interpolated
        /// at axial load P and n taken from the same power-factor formula.
        /// </summary>
        public static void FindReinforcement2()
        {
            #region MyRegion
            double[] Xed = new double[5];
            double[] Yed = new double[5];
            int[] WE = new int[5];
            int[] NE = new int[5];
            WE[1] = 1; NE[1] = -1;
            WE[2] = -1; NE[2] = -1;
            WE[3] = -1; NE[3] = 1;
            WE[4] = 1; NE[4] = 1;
            // A single SM is declared before the loop and reused by every TryGetMaterial call for
            // yield.
            MIBEZO.Classes.StructuralMaterial SM;
            double TheP = P, TheB = 0;

            int BarsNumber = 0;
            double TheWidth = WidthRec - EDCoverR[2] - EDCoverR[4];
            double TheHeight = HeightRec - EDCoverR[1] - EDCoverR[3];
            double xc = EDX1R[1] + EDCoverR[4] + TheWidth / 2;
            double yc = EDY1R[1] - EDCoverR[1] - TheHeight / 2;

            int m = 4;
            secCoor1 = new double[m, 2];

            secCoor1[0, 0] = EDX1R[1] / 1000; secCoor1[0, 1] = EDY1R[1] / 1000;
            secCoor1[1, 0] = EDX1R[2] / 1000; secCoor1[1, 1] = EDY1R[2] / 1000;
            secCoor1[2, 0] = EDX1R[3] / 1000; secCoor1[2, 1] = EDY1R[3] / 1000;
            secCoor1[3, 0] = EDX1R[4] / 1000; secCoor1[3, 1] = EDY1R[4] / 1000;

            Xed[1] = xc - TheWidth / 2;
            Yed[1] = yc + TheHeight / 2;
            Xed[2] = xc + TheWidth / 2;
            Yed[2] = yc + TheHeight / 2;
            Xed[3] = xc + TheWidth / 2;
            Yed[3] = yc - TheHeight / 2;
            Xed[4] = xc - TheWidth / 2;
            Yed[4] = yc - TheHeight / 2;
            #endregion
            double MinRatio = Globals.MinimumRatioOfReinforcing * WidthRec * HeightRec;
            double MaxRatio = Globals.MaximumRatioOfReinforcing * WidthRec * HeightRec;
            // As above, the starting spacing is the smaller core side, capped by BarMaxDis when
            // that is positive.
            int ts = (int)TheWidth; if (ts > TheHeight) ts = (int)TheHeight;
            if (BarMaxDis > 0)
            {
                if (ts > BarMaxDis) ts = (int)BarMaxDis;
            }
            double theM2 = Math.Abs(M20);
            double theM3 = Math.Abs(M30);
            TheAngle = Math.Atan2(theM2, theM3);
            double angle2 = (TheAngle * 180) / (Math.PI);

            // Spacing shrinks by one unit per trial; the first trial that passes ends the loop.
            for (int s = ts; s > 0; s--)
            {
                // -1 reports that no spacing passed, and TheB keeps the previous trial's spacing.
                if (s < Globals.MinimumSpacingOfReinforcing)
                {
                    ReinforcementAmount = -1;
                    break;
                }
                #region BAR DEFINITION
                TheB = s;
                double part2 = 0;
                for (int k = 1; k < 5; k++)
                {
                    if (k == 1 || k == 3) part2 = TheWidth;
                    if (k == 2 || k == 4) part2 = TheHeight;
                    // Same count as above: ceil((edge - 2·TIEDR) / spacing) - 1 intermediate bars
                    // per edge.
                    EDBarsNumbers[k] = System.Convert.ToInt32(Math.Ceiling((part2 - 2 * TIEDR) / TheB)) - 1;
                }
                int BarsNumberMax = EDBarsNumbers[1] + EDBarsNumbers[2] + EDBarsNumbers[3] + EDBarsNumbers[4] + 4;
                double[] BarX = new double[BarsNumberMax + 1], BarY = new double[BarsNumberMax + 1];
                int[] BarDia = new int[BarsNumberMax + 1], BarMaterial = new int[BarsNumberMax + 1];
                BarsNumber = 0;
                for (int k = 1; k < 5; k++)
                {
                    int jj = 0, ij = 0;
                    if (k == 1 || k == 3)
                    {
                        part2 = TheWidth; jj = 1; ij = 0;
                    }
                    if (k == 2 || k == 4)
                    {
                        part2 = TheHeight; jj = 0; ij = 1;
                    }
                    int ss = EDBarsNumbers[k];
                    double rr = (Math.Round((part2 - 2 * TIEDR) / (ss + 1), 3));
                    for (int j = 1; j <= ss; j++)
                    {
                        BarsNumber++;
                        // Same inward offsets and even pitch as the first method's edge bars.
                        BarX[BarsNumber] = Math.Round(Xed[k] + jj * WE[k] * (j * rr) + WE[k] * TIEDR + ij * NE[k] * (BarDR / 2), 3);
                        BarY[BarsNumber] = Math.Round(Yed[k] + ij * NE[k] * (j * rr) + NE[k] * TIEDR + jj * NE[k] * (BarDR / 2), 3);
                        BarDia[BarsNumber] = (int)BarDR;
                        BarMaterial[BarsNumber] = SteelMaterialID;

                    }
                }

                for (int k = 1; k < 5; k++)
                {
                    BarsNumber++;
                    if (k == 1)
                    {
                        // Corner bars follow the edge bars and sit cover + TIEDR + half the corner
                        // diameter inside each outer corner.
                        BarX[BarsNumber] = Math.Round(EDX1R[1] + WE[k] * (BarDRCorner / 2) + WE[k] * TIEDR + WE[k] * EDCoverR[4], 3);
                        BarY[BarsNumber] = Math.Round(EDY1R[1] + NE[k] * (BarDRCorner / 2) + NE[k] * TIEDR + NE[k] * EDCoverR[1], 3);
                    }
                    if (k == 2)
                    {
                        BarX[BarsNumber] = Math.Round(EDX1R[2] + WE[k] * (BarDRCorner / 2) + WE[k] * TIEDR + WE[k] * EDCoverR[2], 3);
                        BarY[BarsNumber] = Math.Round(EDY1R[2] + NE[k] * (BarDRCorner / 2) + NE[k] * TIEDR + NE[k] * EDCoverR[1], 3);
                    }
                    if (k == 3)
                    {
                        BarX[BarsNumber] = Math.Round(EDX1R[3] + WE[k] * (BarDRCorner / 2) + WE[k] * TIEDR + WE[k] * EDCoverR[2], 3);
                        BarY[BarsNumber] = Math.Round(EDY1R[3] + NE[k] * (BarDRCorner / 2) + NE[k] * TIEDR + NE[k] * EDCoverR[3], 3);
                    }
                    if (k == 4)
                    {
                        BarX[BarsNumber] = Math.Round(EDX1R[4] + WE[k] * (BarDRCorner / 2) + WE[k] * TIEDR + WE[k] * EDCoverR[4], 3);
                        BarY[BarsNumber] = Math.Round(EDY1R[4] + NE[k] * (BarDRCorner / 2) + NE[k] * TIEDR + NE[k] * EDCoverR[3], 3);
                    }
                    BarDia[BarsNumber] = (int)BarDRCorner;
                    BarMaterial[BarsNumber] = SteelMaterialID;
                }

                // The shared section table is rewritten for this trial before any capacity call
                // reads it.
                Globals.SectionBarsNumber = BarsNumber;
                Globals.SectionBar = new double[Globals.SectionBarsNumber, 7];
                ReinforcementAmount = 0;

                
                for (int k = 0; k < Globals.SectionBarsNumber; k++)
                {
                    Globals.SectionBar[k, 0] = k;
                    Globals.SectionBar[k, 1] = BarDia[k + 1];
                    Globals.SectionBar[k, 2] = BarX[k + 1];
                    Globals.SectionBar[k, 3] = BarY[k + 1];
                    Globals.SectionBar[k, 4] = Math.Pow(Globals.SectionBar[k, 1], 2) * Math.PI / 4;
                    
                    Globals.SectionBar[k, 5] = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(BarMaterial[k + 1], out SM) && SM != null) ? SM.MinYeildFy : 0;

                    MIBEZO.Classes.StructuralMaterial SM2;
                    Globals.SectionBar[k, 6] = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(BarMaterial[k + 1], out SM2) && SM2 != null) ? SM2.Elastisity : 0;
                    ReinforcementAmount += Globals.SectionBar[k, 4];
                }
                #endregion
                // The area cannot fall back under the maximum at smaller spacings, so the search
                // stops.
                if (ReinforcementAmount > MaxRatio)
                {
                    ReinforcementAmount = -1;
                    break;
                }
                // Below the minimum area, the next smaller spacing is tried.
                if (ReinforcementAmount < MinRatio) ;
                else
                {

                    int jpc = Globals.InteractionPointNO + 1;

                    
                    double TheM2 = 0, TheM3 = 0;
                    #region DE CAMPOS
                    CalculateValuesAngle((Math.PI / 2.0));
                    for (int i = 0; i < Globals.InteractionPointNO; i++)
                    {
                        // PaLAngle runs from higher to lower values, so this bracket finds the
                        // segment containing P·1000.
                        if (PaLAngle[i] >= TheP*1000 && PaLAngle[i + 1] <= TheP*1000)
                        {
                            TheM3 = (Mom2Angle[i + 1] + (Mom2Angle[i] - Mom2Angle[i + 1]) / (PaLAngle[i] - PaLAngle[i + 1]) * (TheP*1000 - PaLAngle[i + 1]));
                            break;
                        }
                    }
                    CalculateValuesAngle(0);
                    for (int i = 0; i < Globals.InteractionPointNO; i++)
                    {
                        if (PaLAngle[i] >= TheP*1000 && PaLAngle[i + 1] <= TheP*1000)
                        {
                            TheM2 = (Mom3Angle[i + 1] + (Mom3Angle[i] - Mom3Angle[i + 1]) / (PaLAngle[i] - PaLAngle[i + 1]) * (TheP*1000 - PaLAngle[i + 1]));
                            break;
                        }
                    }
                    #endregion
                    #region Bresler FAILURE

                    #region Requirements
                    double n = 0;
                    // A is 0.85 × b × h × fc, with fc 0 if the concrete material is missing.
                    double A = 0.85 * WidthRec * HeightRec * ((MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out var gMat) && gMat != null) ? gMat.fc : 0);
                    
                    double B = Math.Pow((WidthRec / HeightRec), 0.01);
                    // The denominator here is A(b + h) without the factor 2 used in the first
                    // method, so C and D come out 2^0.03 times larger.
                    double C = Math.Pow((ReinforcementAmount * Globals.SectionBar[0, 5] * WidthRec / (1 * A * (WidthRec + HeightRec))), 0.03);
                    double D = Math.Pow((ReinforcementAmount * Globals.SectionBar[0, 5] * HeightRec / (1 * A * (WidthRec + HeightRec))), 0.03);
                    double E = Math.Pow((P * 1000 / A), 0.07);
                    n = 1.15 / (B * C * D * E);
                    // Demand moments are multiplied by 1e6 to match the capacity arrays. Example:
                    // n = 1.5, each ratio 0.6, gives 0.465 + 0.465 = 0.93.
                    double Mrb = Math.Pow((theM3 * 1e6 / TheM2), n) + Math.Pow((theM2 * 1e6 / TheM3), n);
                    #endregion
                    
                    #region BRESLER CALCULATION
                    // A sum of at most 1 accepts this spacing; otherwise the search continues with
                    // a smaller one.
                    if (Mrb <= 1)
                    {
                        break;
                        
                    }
                    #endregion
                    
                    #endregion
                }
            }
            #region
            // Restores the quadrant from the signs of M20 and M30; a zero component keeps the
            // first-quadrant angle.
            if (M20 > 0 && M30 < 0) TheAngle = Math.PI - TheAngle;
            if (M20 < 0 && M30 < 0) TheAngle = TheAngle + Math.PI;
            if (M20 < 0 && M30 > 0) TheAngle = 2 * Math.PI - TheAngle;
            // BarsDistance is the spacing of the last trial that set TheB.
            BarsDistance = TheB;
            #endregion
        }

        /// <summary>
        /// Uses the same descending spacing search. It also records each bar's edge id and applies
        /// an optional minimum area and axial scaling. Each axis is checked separately with a
        /// linear equivalent moment against its own interaction polygon, and a spacing is accepted
        /// only when both axes pass. The bar arrays of the last trial are published through the
        /// *get fields.
        /// </summary>
        public static void FindReinforcement3old()
        {
            #region
            // Length-1 arrays ensure the outputs assigned at the end exist even when the loop body
            // never runs.
            int[] BarDia, BarMaterial, BarED;
            double[] BarX, BarY;
            BarDia = new int[1];
            BarMaterial = new int[1];
            BarED = new int[1];
            BarX = new double[1];
            BarY = new double[1];

            double[] Xed = new double[5];
            double[] Yed = new double[5];
            int[] WE = new int[5];
            int[] NE = new int[5];
            WE[1] = 1; NE[1] = -1;
            WE[2] = -1; NE[2] = -1;
            WE[3] = -1; NE[3] = 1;
            WE[4] = 1; NE[4] = 1;
            MIBEZO.Classes.StructuralMaterial SM;


            int BarsNumber = 0;
            double TheWidth = WidthRec - EDCoverR[2] - EDCoverR[4];
            double TheHeight = HeightRec - EDCoverR[1] - EDCoverR[3];
            double xc = EDX1R[1] + EDCoverR[4] + TheWidth / 2;
            double yc = EDY1R[1] - EDCoverR[1] - TheHeight / 2;

            int m = 4;
            secCoor1 = new double[m, 2];

            secCoor1[0, 0] = EDX1R[1] / 1000; secCoor1[0, 1] = EDY1R[1] / 1000;
            secCoor1[1, 0] = EDX1R[2] / 1000; secCoor1[1, 1] = EDY1R[2] / 1000;
            secCoor1[2, 0] = EDX1R[3] / 1000; secCoor1[2, 1] = EDY1R[3] / 1000;
            secCoor1[3, 0] = EDX1R[4] / 1000; secCoor1[3, 1] = EDY1R[4] / 1000;

            Xed[1] = xc - TheWidth / 2;
            Yed[1] = yc + TheHeight / 2;
            Xed[2] = xc + TheWidth / 2;
            Yed[2] = yc + TheHeight / 2;
            Xed[3] = xc + TheWidth / 2;
            Yed[3] = yc - TheHeight / 2;
            Xed[4] = xc - TheWidth / 2;
            Yed[4] = yc - TheHeight / 2;
            #endregion
            double MinRatio = Globals.MinimumRatioOfReinforcing * WidthRec * HeightRec;
            // When this flag is 1, the minimum area is raised to at least 1% of GetAcr(0.01). A Ke
            // of 0 is treated as 1. P is a shared field scaled in place before TheP copies it, so
            // the scaled value remains after return, and another call scales it again.
            if (Myglobals.AutoreleasecolumnsZ==1)
            {
                double Acr = GetAcr(0.01);
                double A01 = Acr * 0.01;
                if (MinRatio < A01) MinRatio = A01;
                if (Ke == 0) Ke = 1;
                P *= Ke;
            }

            double MaxRatio = Globals.MaximumRatioOfReinforcing * WidthRec * HeightRec;
            int ts = (int)TheWidth; if (ts > TheHeight) ts = (int)TheHeight;
            if (BarMaxDis > 0)
            {
                if (ts > BarMaxDis) ts = (int)BarMaxDis;
            }
            double theM2 = Math.Abs(M20);
            double theM3 = Math.Abs(M30);
            double TheM = 0, TheP = P, TheB = 0;

            TheAngle = Math.Atan2(theM2, theM3);
            double angle2 = (TheAngle * 180) / (Math.PI);
            int BarsNumberMax = 0;
            for (int s = ts; s > 0; s--)
            {
                if (s < Globals.MinimumSpacingOfReinforcing)
                {
                    // -2 separates a spacing that became too small from the -1 used when the
                    // maximum area is exceeded.
                    ReinforcementAmount = -2;
                    break;
                }
                #region BAR DEFINITION
                TheB = s;
                double part2 = 0;
                for (int k = 1; k < 5; k++)
                {
                    if (k == 1 || k == 3) part2 = TheWidth;
                    if (k == 2 || k == 4) part2 = TheHeight;
                    // Intermediate bars per edge, as in the other methods: ceil((edge - 2·TIEDR) /
                    // spacing) - 1.
                    EDBarsNumbers[k] = System.Convert.ToInt32(Math.Ceiling((part2 - 2 * TIEDR) / TheB)) - 1;
                }
                // BarsNumberMax lives outside the loop, so after the search it holds the count
                // from the last trial.
                BarsNumberMax = EDBarsNumbers[1] + EDBarsNumbers[2] + EDBarsNumbers[3] + EDBarsNumbers[4] + 4;
                BarX = new double[BarsNumberMax + 1]; BarY = new double[BarsNumberMax + 1];
                BarDia = new int[BarsNumberMax + 1]; BarMaterial = new int[BarsNumberMax + 1];
                BarED = new int[BarsNumberMax + 1];
                BarsNumber = 0;
                for (int k = 1; k < 5; k++)
                {
                    int jj = 0, ij = 0;
                    if (k == 1 || k == 3)
                    {
                        part2 = TheWidth; jj = 1; ij = 0;
                    }
                    if (k == 2 || k == 4)
                    {
                        part2 = TheHeight; jj = 0; ij = 1;
                    }
                    int ss = EDBarsNumbers[k];
                    double rr = (Math.Round((part2 - 2 * TIEDR) / (ss + 1), 3));

                    for (int j = 1; j <= ss; j++)
                    {
                        BarsNumber++;
                        BarX[BarsNumber] = Math.Round(Xed[k] + jj * WE[k] * (j * rr) + WE[k] * TIEDR + ij * NE[k] * (BarDR / 2), 3);
                        BarY[BarsNumber] = Math.Round(Yed[k] + ij * NE[k] * (j * rr) + NE[k] * TIEDR + jj * NE[k] * (BarDR / 2), 3);
                        BarDia[BarsNumber] = (int)BarDR;
                        BarMaterial[BarsNumber] = SteelMaterialID;
                        // BarED tags edge bars with their edge number 1 to 4.
                        BarED[BarsNumber] = k;

                    }
                }

                for (int k = 1; k < 5; k++)
                {
                    BarsNumber++;
                    if (k == 1)
                    {
                        BarX[BarsNumber] = Math.Round(EDX1R[1] + WE[k] * (BarDRCorner / 2) + WE[k] * TIEDR + WE[k] * EDCoverR[4], 3);
                        BarY[BarsNumber] = Math.Round(EDY1R[1] + NE[k] * (BarDRCorner / 2) + NE[k] * TIEDR + NE[k] * EDCoverR[1], 3);
                    }
                    if (k == 2)
                    {
                        BarX[BarsNumber] = Math.Round(EDX1R[2] + WE[k] * (BarDRCorner / 2) + WE[k] * TIEDR + WE[k] * EDCoverR[2], 3);
                        BarY[BarsNumber] = Math.Round(EDY1R[2] + NE[k] * (BarDRCorner / 2) + NE[k] * TIEDR + NE[k] * EDCoverR[1], 3);
                    }
                    if (k == 3)
                    {
                        BarX[BarsNumber] = Math.Round(EDX1R[3] + WE[k] * (BarDRCorner / 2) + WE[k] * TIEDR + WE[k] * EDCoverR[2], 3);
                        BarY[BarsNumber] = Math.Round(EDY1R[3] + NE[k] * (BarDRCorner / 2) + NE[k] * TIEDR + NE[k] * EDCoverR[3], 3);
                    }
                    if (k == 4)
                    {
                        BarX[BarsNumber] = Math.Round(EDX1R[4] + WE[k] * (BarDRCorner / 2) + WE[k] * TIEDR + WE[k] * EDCoverR[4], 3);
                        BarY[BarsNumber] = Math.Round(EDY1R[4] + NE[k] * (BarDRCorner / 2) + NE[k] * TIEDR + NE[k] * EDCoverR[3], 3);
                    }
                    BarDia[BarsNumber] = (int)BarDRCorner;
                    BarMaterial[BarsNumber] = SteelMaterialID;
                    // Corner bars get ids 5 to 8, so corner k maps to k + 4.
                    BarED[BarsNumber] = k + 4;
                }

                Globals.SectionBarsNumber = BarsNumber;
                Globals.SectionBar = new double[Globals.SectionBarsNumber, 7];
                ReinforcementAmount = 0;
                for (int k = 0; k < Globals.SectionBarsNumber; k++)
                {
                    Globals.SectionBar[k, 0] = k;
                    Globals.SectionBar[k, 1] = BarDia[k + 1];
                    Globals.SectionBar[k, 2] = BarX[k + 1];
                    Globals.SectionBar[k, 3] = BarY[k + 1];
                    Globals.SectionBar[k, 4] = Math.Pow(Globals.SectionBar[k, 1], 2) * Math.PI / 4;

                    Globals.SectionBar[k, 5] = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(BarMaterial[k + 1], out SM) && SM != null) ? SM.MinYeildFy : 0;
                    MIBEZO.Classes.StructuralMaterial SM2;
                    Globals.SectionBar[k, 6] = (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(BarMaterial[k + 1], out SM2) && SM2 != null) ? SM2.Elastisity : 0;
                    ReinforcementAmount += Globals.SectionBar[k, 4];
                }
                #endregion
                if (ReinforcementAmount > MaxRatio)
                {
                    ReinforcementAmount = -1;
                    break;
                }
                if (ReinforcementAmount < MinRatio) ;
                else
                {

                    int jpc = Globals.InteractionPointNO + 1;
                    PointF[] pp = new PointF[jpc + 1];
                    // IsInPoly[1] and [2] record a pass about each axis. They are recreated for
                    // every trial that reaches the strength check.
                    int[] IsInPoly = new int[3];

                    IsInPoly[1] = 0;
                    IsInPoly[2] = 0;
                    // Here pArea stays the section's width-to-height ratio and scales the
                    // cross-axis moment term.
                    double pArea = WidthRec / HeightRec;
                    for (int f = 1; f <= 2; f++)// x and y directions
                    {
                        #region DE CAMPOS
                        if (f == 1)
                        {
                            CalculateValuesAngle((Math.PI / 2.0));
                            double TheP2 = TheP;
                            // The first PaLAngle entry (rounded) and the last bound the curve's
                            // axial range. If P is outside that range, break leaves the direction
                            // loop with the flags still unset, so this spacing fails and the next
                            // one is tried.
                            double minLcm = Math.Round(PaLAngle[0] / 1000, 2);
                            double maxLcm = PaLAngle[Globals.InteractionPointNO - 1] / 1000;
                            if ((minLcm < TheP2) || (TheP2 < maxLcm)) break;
                            double e = 0.7 + 1.7 * TheP2 / (0.6 * minLcm);
                            // The equivalent moment for the π/2 curve adds a fixed fraction of
                            // |M30|·pArea to |M20|. Example: M2 = 100, M3 = 50, pArea = 0.5 gives
                            // 100 + 0.5385 × 25 ≈ 113.46.
                            TheM = (theM2 + 0.5384615384615384 * theM3 * pArea);
                            for (int i = 1; i < jpc; i++)
                            {
                                pp[i].X = (float)Math.Round(Mom2Angle[i - 1] / 1e6, 2);
                                pp[i].Y = (float)Math.Round(PaLAngle[i - 1] / 1000, 2);
                            }
                            // With no equivalent moment, this direction passes without a polygon
                            // test.
                            if (TheM == 0)
                            {
                                IsInPoly[f] = 1;
                                continue;
                            }
                        }
                        if (f == 2)
                        {
                            CalculateValuesAngle(0);
                            double TheP2 = TheP;
                            double minLcm = Math.Round(PaLAngle[0] / 1000, 2);
                            double maxLcm = PaLAngle[Globals.InteractionPointNO - 1] / 1000;
                            if ((minLcm < TheP2) || (TheP2 < maxLcm)) break;
                            // For the angle-0 curve the roles swap: |M30| plus the same fraction
                            // of |M20| divided by pArea.
                            TheM = (theM3 + 0.5384615384615384 * theM2 / pArea);
                            for (int i = 1; i < jpc; i++)
                            {
                                pp[i].X = (float)Math.Round(Mom3Angle[i - 1] / 1e6, 2);
                                pp[i].Y = (float)Math.Round(PaLAngle[i - 1] / 1000, 2);
                            }
                            if (TheM == 0)
                            {
                                IsInPoly[f] = 1; continue;
                            }
                        }
                        #endregion
                        #region PMMINTERACTION FAILURE
                        pp[jpc].X = pp[1].X;
                        pp[jpc].Y = pp[1].Y;
                        bool c = false;
                        int npol = jpc;

                        // Same ray-crossing test as in the first method, run on whichever curve
                        // this direction loaded into pp.
                        for (int i = 1, j = npol - 1; i < npol; j = i++)
                        {
                            if (pp[i].Y > TheP != pp[j].Y > TheP &&
                                TheM < (pp[j].X - pp[i].X) * (TheP - pp[i].Y) / (pp[j].Y - pp[i].Y) + pp[i].X)
                                c = !c;
                        }
                        // A demand point that exactly matches a vertex also counts as passing.
                        for (int i = 1; i < jpc; i++)
                        {
                            if (TheM == pp[i].X && TheP == pp[i].Y)
                            {
                                c = true;
                                break;
                            }
                        }
                        if (c == true) IsInPoly[f] = 1;
                        #endregion
                    }
                    // Only when both axes pass does the search stop at this spacing.
                    if (IsInPoly[1] == 1 && IsInPoly[2] == 1)
                    {
                       break;
                    }
                }
            }
            // Quadrant restoration from the moment signs, as in the other methods.
            if (M20 > 0 && M30 < 0) TheAngle = Math.PI - TheAngle;
            if (M20 < 0 && M30 < 0) TheAngle = TheAngle + Math.PI;
            if (M20 < 0 && M30 > 0) TheAngle = 2 * Math.PI - TheAngle;
            // The outputs describe the last trial spacing, whether it passed or not. The arrays
            // are 1-based with slot 0 unused, and BarsNumberGet is their filled count.
            BarsNumberGet = BarsNumberMax;
            BarDiRget = BarDia;
            BarMaterialget = BarMaterial;
            BarEDget = BarED;
            BarsDistance = TheB;
            BarXRget = BarX;
            BarYRget = BarY;
        }
    }
}
