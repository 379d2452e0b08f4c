/*
 * Lays out longitudinal bars around a rectangular concrete section and searches for a bar spacing
 * that passes the axial-moment interaction check. Both methods read shared static state (section
 * size, covers, tie and bar diameters, P, M20, M30) and start from a spacing equal to the smaller
 * inner side, capped by BarMaxDis. They step the spacing down 1 unit at a time, rebuilding
 * Globals.SectionBar on each trial, until the load point lies inside both uniaxial curves from
 * CalculateValuesAngle or an area or spacing limit stops the search. FindReinforcement3 also
 * publishes the bar arrays and may scale P in place. FindReinforcement3TheBasic publishes only the
 * spacing and bar count.
 */
using System;
using System.Drawing;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    partial class FrameConcreteDesignModel
    {
        /// <summary>
        /// Writes its results to static fields. On exit ReinforcementAmount is -2 if the spacing
        /// fell below the minimum and -1 if the steel area passed the maximum. Otherwise it holds
        /// the bar area of the last layout tried, and Globals.SectionBar, the Bar*get arrays and
        /// BarsDistance describe that layout.
        /// </summary>
        public static void FindReinforcement3()
        {
            // Length-1 arrays give the outputs valid, empty 1-based arrays when the spacing loop
            // never runs, for example when the inner width is under 1.
            int[] CoversIDD = new int[1];
            int[] EDdDin = new int[1]; int[] EDMaterial = new int[1];
            double[] BarXPoToLit = new double[1]; double[] BarYPoToLit = new double[1];
            // Index 0 is unused; slots 1 to 4 are the corners top-left, top-right, bottom-right
            // and bottom-left.
            double[] Coordx = new double[5];   double[] Coordy = new double[5];
            int[] idxx = new int[5];   int[] idyy = new int[5];
            // Per-corner signs that point inward from that corner. From top-left, +x moves right
            // and -y moves down, so offsets added with these signs stay inside the section.
            idxx[1] = 1; idyy[1] = -1;
            idxx[2] = -1; idyy[2] = -1;
            idxx[3] = -1; idyy[3] = 1;
            idxx[4] = 1; idyy[4] = 1;

            double ReBarWide = 0; int iNum = 0;

            // New area
            double WidthCover = WidthRec - EDCoverR[2] - EDCoverR[4];
            // Cover 4 is taken from the x of corner 1 and cover 1 below its y, so covers 1 to 4
            // are top, right, bottom and left.
            double HeightCover = HeightRec - EDCoverR[1] - EDCoverR[3];
            double CenterX = EDX1R[1] + EDCoverR[4] + WidthCover / 2;
            double CenterY = EDY1R[1] - EDCoverR[1] - HeightCover / 2;

            // Init secKoor
            int cornerCount = 4;
            // Corner coordinates of the section divided by 1000, one row per corner.
            secCoor1 = new double[cornerCount, 2];
            secCoor1[0, 0] = EDX1R[1] / 1000; secCoor1[0, 1] = EDY1R[1] / 1000;
            secCoor1[1, 0] = EDX1R[2] / 1000; secCoor1[1, 1] = EDY1R[2] / 1000;
            secCoor1[2, 0] = EDX1R[3] / 1000; secCoor1[2, 1] = EDY1R[3] / 1000;
            secCoor1[3, 0] = EDX1R[4] / 1000; secCoor1[3, 1] = EDY1R[4] / 1000;

            // Corners of the rectangle inside the covers, from which the mid bars are measured.
            Coordx[1] = CenterX - WidthCover / 2; Coordy[1] = CenterY + HeightCover / 2; // Top Left - Θέση οριακών ράβδων (1)
            Coordx[2] = CenterX + WidthCover / 2; Coordy[2] = CenterY + HeightCover / 2; // Top Right - Θέση οριακών ράβδων (2)
            Coordx[3] = CenterX + WidthCover / 2; Coordy[3] = CenterY - HeightCover / 2; // Bottom Right - Θέση οριακών ράβδων (3)
            Coordx[4] = CenterX - WidthCover / 2; Coordy[4] = CenterY - HeightCover / 2; // Bottom Left - Θέση οριακών ράβδων (4)
            // With a minimum ratio of 0.01 and a 300 by 500 section, MinReArea is 0.01 × 150000 =
            // 1500.
            double MinReArea = Globals.MinimumRatioOfReinforcing * WidthRec * HeightRec;
            
            if (Myglobals.AutoreleasecolumnsZ == 1)
            {
                // In this mode the minimum area is raised to 1% of GetAcr(0.010) when that is
                // larger.
                double Acr = GetAcr(0.010);
                double MinR2 = Acr * 0.01;
                if (MinReArea < MinR2) MinReArea = MinR2;
                // Ke of zero is treated as 1 so the axial load is not wiped out.
                if(Ke == 0) Ke = 1;
                // P is a shared field and is scaled here in place, so every later check below uses
                // the scaled load.
                P *= Ke;
            }
            
            double MaxReArea = Globals.MaximumRatioOfReinforcing * WidthRec * HeightRec;
            // Start spacing is the smaller inner side, truncated to an integer. For 240 by 440
            // with BarMaxDis 200, the search starts at 200.
            int dd = (int)WidthCover;

            if (dd > HeightCover)
                dd = (int)HeightCover;

            if (BarMaxDis > 0)
            {
                if (dd > BarMaxDis)
                    dd = (int)BarMaxDis;
            }

            double Maj2Ktina = Math.Abs(M20);
            double Maj3Ktina = Math.Abs(M30);

            double BaseVx2 = 0;
            double BaseVy2 = P;
            double nD = 0;

            // Both moments are absolute, so the angle is in the first quadrant; it is mapped to
            // the real quadrant after the loop.
            TheAngle = Math.Atan2(Maj2Ktina, Maj3Ktina);
            double TheAngleInDegree = TheAngle * 180 / Math.PI;

            int FinalTotalBars = 0;

            // Spacing decreases by 1 per pass, so the first spacing that passes both checks is the
            // largest one that works.
            for (int J = dd; J > 0; J--)
            {
                if (J < Globals.MinimumSpacingOfReinforcing)
                {
                    // -2 marks that no spacing at or above the minimum satisfied the checks.
                    ReinforcementAmount = -2;
                    break;
                }

                nD = J;

                for (int k = 1; k <= 4; k++)
                {
                    if (k == 1 || k == 3)
                        ReBarWide = WidthCover;
                    if (k == 2 || k == 4)
                        ReBarWide = HeightCover;

                    // Intermediate bars per side. With side 400, TIEDR 10 and spacing 150:
                    // ceil(380 / 150) = 3, minus 1 gives 2 mid bars.
                    EDBarsNumbers[k] = Convert.ToInt32(Math.Ceiling((ReBarWide - (2 * TIEDR)) / nD)) - 1;
                }

                // The 4 adds the corner bars, which are placed separately below.
                FinalTotalBars = EDBarsNumbers[1] + EDBarsNumbers[2] + EDBarsNumbers[3] + EDBarsNumbers[4] + 4;

                // Arrays are 1-based and reallocated for every trial, so the last trial's arrays
                // are what get published.
                BarXPoToLit = new double[FinalTotalBars + 1];
                BarYPoToLit = new double[FinalTotalBars + 1];
                EDdDin = new int[FinalTotalBars + 1];
                EDMaterial = new int[FinalTotalBars + 1];
                CoversIDD = new int[FinalTotalBars + 1];

                iNum = 0;
                for (int k = 1; k <= 4; k++)
                {
                    int newwide = 0;
                    int newheight = 0;
                    if (k == 1 || k == 3)
                    {
                        ReBarWide = WidthCover;
                        newwide = 1;
                        newheight = 0;
                    }
                    if (k == 2 || k == 4)
                    {
                        ReBarWide = HeightCover;
                        newwide = 0;
                        newheight = 1;
                    }


                    int area = EDBarsNumbers[k];
                    // Mid bars share the length left after ties and one corner diameter. With 400,
                    // TIEDR 10, corner 20 and 2 bars: (400 - 20 - 20) / 3 = 120.
                    double Zz = (ReBarWide - (2 * TIEDR) - (BarDRCorner)) / (area + 1); // Zz Distance in mid bars

                    for (int i = 1; i <= area; i++)
                    {
                        iNum += 1;
                        // Along its own side a bar starts past half a corner bar and steps i × Zz.
                        // Across the side it sits TIEDR plus half a bar inward. For the top side
                        // in the example above, bars fall at left + 140 and left + 260.
                        BarXPoToLit[iNum] = Coordx[k] + newwide * idxx[k] * (BarDRCorner) / 2
                                            + newwide * idxx[k] * (i * Zz)
                                            + idxx[k] * TIEDR + newheight * idyy[k] * (BarDR / 2);

                        // For sides 1 and 3 idyy already has the inward sign, so newwide × idyy
                        // gives the inward half-bar offset in y.
                        BarYPoToLit[iNum] = Coordy[k] + newheight * idyy[k] * (BarDRCorner) / 2
                                            + newheight * idyy[k] * (i * Zz)
                                            + idyy[k] * TIEDR + newwide * idyy[k] * (BarDR / 2);

                        EDdDin[iNum] = (int)BarDR; EDMaterial[iNum] = SteelMaterialID;
                        // Mid bars are tagged with their side number, 1 to 4.
                        CoversIDD[iNum] = k;
                    }
                }


                // Corner bars are placed from the outer section corners, moving inward by cover,
                // tie and half a corner diameter. They come after all mid bars in the arrays.
                for (int k = 1; k <= 4; k++)
                {
                    iNum = iNum + 1;

                    if (k == 1)
                    {
                        BarXPoToLit[iNum] = EDX1R[1] + idxx[k] * (BarDRCorner) / 2 + idxx[k] * TIEDR +
                                            idxx[k] * EDCoverR[4];
                        BarYPoToLit[iNum] = EDY1R[1] + idyy[k] * (BarDRCorner) / 2 + idyy[k] * TIEDR +
                                            idyy[k] * EDCoverR[1];
                    }
                    if (k == 2)
                    {
                        BarXPoToLit[iNum] = EDX1R[2] + idxx[k] * (BarDRCorner) / 2 + idxx[k] * TIEDR +
                                            idxx[k] * EDCoverR[2];
                        BarYPoToLit[iNum] = EDY1R[2] + idyy[k] * (BarDRCorner) / 2 + idyy[k] * TIEDR +
                                            idyy[k] * EDCoverR[1];
                    }
                    if (k == 3)
                    {
                        BarXPoToLit[iNum] = EDX1R[3] + idxx[k] * (BarDRCorner) / 2 + idxx[k] * TIEDR +
                                            idxx[k] * EDCoverR[2];
                        BarYPoToLit[iNum] = EDY1R[3] + idyy[k] * (BarDRCorner) / 2 + idyy[k] * TIEDR +
                                            idyy[k] * EDCoverR[3];
                    }
                    if (k == 4)
                    {
                        BarXPoToLit[iNum] = EDX1R[4] + idxx[k] * (BarDRCorner / 2) + idxx[k] * TIEDR +
                                            idxx[k] * EDCoverR[4];
                        BarYPoToLit[iNum] = EDY1R[4] + idyy[k] * (BarDRCorner / 2) + idyy[k] * TIEDR +
                                            idyy[k] * EDCoverR[3];
                    }



                    EDdDin[iNum] = (int)BarDRCorner; EDMaterial[iNum] = SteelMaterialID;
                    // Corner bars are tagged 5 to 8, which keeps them apart from the side tags.
                    CoversIDD[iNum] = k + 4;
                }



                // Columns hold index, diameter, x, y, bar area, yield strength and elasticity. Row
                // k is 1-based slot k + 1.
                Globals.SectionBarsNumber = iNum;
                Globals.SectionBar = new double[Globals.SectionBarsNumber, 7];
                ReinforcementAmount = 0;

                for (int k = 0; k < Globals.SectionBarsNumber; k++)
                {
                    Globals.SectionBar[k, 0] = k;
                    Globals.SectionBar[k, 1] = EDdDin[k + 1];
                    Globals.SectionBar[k, 2] = BarXPoToLit[k + 1];
                    Globals.SectionBar[k, 3] = BarYPoToLit[k + 1];
                    // Uses the integer-truncated diameter, so a 20 diameter gives 400π / 4 ≈
                    // 314.16.
                    Globals.SectionBar[k, 4] = Math.Pow(Globals.SectionBar[k, 1], 2) * Math.PI / 4;

                    // A failed or null material lookup leaves strength and stiffness at 0 for that
                    // bar.
                    if (MaterialStoreAccess.TryGetMaterial(EDMaterial[k + 1], out var mLs1) && mLs1 != null)
                    {
                        Globals.SectionBar[k, 5] = mLs1.MinYeildFy;
                        Globals.SectionBar[k, 6] = mLs1.Elastisity;
                    }
                    else
                    {
                        Globals.SectionBar[k, 5] = 0; Globals.SectionBar[k, 6] = 0;
                    }


                    ReinforcementAmount = ReinforcementAmount + Globals.SectionBar[k, 4];
                }

                // A smaller spacing never gives fewer bars on any side, so once the maximum area
                // is passed the search stops with -1.
                if (ReinforcementAmount > MaxReArea)
                    // Wh + νa ϑγάλει μεγάλη επιφάνεια οπλισμού
                {
                    ReinforcementAmount = -1;
                    break;
                }
                // Too little steel: try the next smaller spacing, which can only add bars.
                if (ReinforcementAmount < MinReArea)
                {
                    continue; // Ελάχιστο ποσό οπλισμού
                }

                {
                    int iPointNo, holeCount;
                    PointF[] p;
                    int[] boz1;

                    // Slots 1 to InteractionPointNO hold the curve points, and the extra slot
                    // closes the polygon.
                    iPointNo = Globals.InteractionPointNO + 1;
                    p = new PointF[iPointNo + 1];
                    boz1 = new int[3];
                    boz1[1] = 0;
                    boz1[2] = 0;

                    // Used to move each moment onto the other axis in the combined check below.
                    double SecRatio = WidthRec / HeightRec;

                    for (int i = 1; i <= 2; i++)
                    {
                        if (i == 1)
                        {
                            // First check is against the curve from CalculateValuesAngle(π/2),
                            // using Mom2Angle against PaLAngle.
                            CalculateValuesAngle(Math.PI / 2);
                            double TheLastP = P;
                            double Max = Math.Round(PaLAngle[0] / 1000, 2);
                            double Min = PaLAngle[Globals.InteractionPointNO - 1] / 1000;
                            // If P lies outside the curve's axial range, this spacing is dropped
                            // and the loop moves on. Max is rounded to 2 decimals, but Min is not.
                            if (Max < TheLastP || TheLastP < Min) goto NextD;

                            double K1 = 0.70 + (1.70 * TheLastP / (0.60 * Max));
                            // The check point's moment is |M20| plus a fixed share of |M30| scaled
                            // by width over height.
                            BaseVx2 = Maj2Ktina + 0.5384615384615384 * Maj3Ktina * SecRatio;
                            for (int j = 1; j < iPointNo; j++)
                            {
                                // Moments are divided by 1,000,000 and axial values by 1000, both
                                // rounded to 2 decimals, to match the units of P and the moments.
                                p[j].X = (float)Math.Round((Mom2Angle[j - 1] / 1000000), 2);
                                p[j].Y = (float)Math.Round(PaLAngle[j - 1] / 1000, 2);
                            }

                            // A zero combined moment passes this axis without a polygon test.
                            if (BaseVx2 == 0)
                            {
                                boz1[i] = 1;
                                goto TheEndT;
                            }
                        }

                        if (i == 2)
                        {
                            // Second check uses the curve from CalculateValuesAngle(0), with |M30|
                            // as the main moment and |M20| scaled by height over width.
                            CalculateValuesAngle(0);
                            double TheLastP = P;
                            double Max = Math.Round(PaLAngle[0] / 1000, 2);
                            double Min = PaLAngle[Globals.InteractionPointNO - 1] / 1000;
                            if (Max < TheLastP || TheLastP < Min) goto NextD;
                            BaseVx2 = Maj3Ktina + 0.5384615384615384 * Maj2Ktina / SecRatio;
                            for (int j = 1; j < iPointNo; j++)
                            {
                                p[j].X = (float)Math.Round((Mom3Angle[j - 1] / 1000000), 2);
                                p[j].Y = (float)Math.Round(PaLAngle[j - 1] / 1000, 2);
                            }

                            if (BaseVx2 == 0)
                            {
                                boz1[i] = 1;
                                goto TheEndT;
                            }
                        }

                        // The closing point repeats the first curve point.
                        p[iPointNo].X = p[1].X;
                        p[iPointNo].Y = p[1].Y;

                        bool result = false;
                        holeCount = iPointNo;

                        // Even-odd ray cast: each curve edge that a rightward horizontal ray from
                        // (BaseVx2, P) crosses flips result. k starts at the last real vertex, so
                        // the edge from the last point back to the first is tested.
                        for (int j = 1, k = holeCount - 1; j < holeCount; k = j++)
                        {
                            if (((p[j].Y > BaseVy2) != (p[k].Y > BaseVy2)) && (BaseVx2 < (p[k].X - p[j].X) * (BaseVy2 - p[j].Y) / (p[k].Y - p[j].Y) + p[j].X))
                                result = !result;
                        }

                        // A point that lands exactly on a curve vertex counts as inside, whatever
                        // the crossing count says.
                        for (int o = 1; o < iPointNo; o++)
                        {
                            if (BaseVx2 == p[o].X & BaseVy2 == p[o].Y)
                            {
                                result = true;
                                break;
                            }
                        }

                        if (result)
                            boz1[i] = 1;

                    TheEndT: ;
                    }

                    // The search ends only when the load point lies inside both curves. Otherwise
                    // the loop moves to the next smaller spacing.
                    if ((boz1[1] == 1) & (boz1[2] == 1))
                    {
                        // Όλα καλά - Έξοδος από την M20 - M30 Interaction
                        break;
                    }
                }

            // Jump target for spacings whose curve range does not cover P, so they go to the next
            // J.
            NextD: ;
            }

            // Turns the first-quadrant angle into the full circle from the moment signs. M20 = 3
            // and M30 = -4 give π - atan2(3, 4) ≈ 2.498. A zero moment leaves the angle as it is.
            if ((M20 > 0) & (M30 < 0)) TheAngle = Math.PI - TheAngle; // Πρώτο τεταρτημόριο.
            if ((M20 < 0) & (M30 < 0)) TheAngle = Math.PI + TheAngle; // Δεύτερο τεταρτημόριο
            if ((M20 < 0) & (M30 > 0)) TheAngle = 2 * Math.PI - TheAngle; // Τρίτο τεταρτημόριο

            // Publishes the last trial's layout, whether the search passed or stopped at a limit.
            BarsNumberGet = FinalTotalBars;
            BarDiRget = EDdDin;
            BarMaterialget = EDMaterial;
            BarEDget = CoversIDD;

            BarsDistance = nD;

            BarXRget = BarXPoToLit;
            BarYRget = BarYPoToLit;
        }

        /// <summary>
        /// Runs the same spacing search without the Ke load scaling or the auto-minimum rule. It
        /// returns only BarsDistance and BarsNumberGet. Falling below the minimum spacing sets
        /// ReinforcementAmount to -1, the same code used for too much steel.
        /// </summary>
        public static void FindReinforcement3TheBasic()
        {
            double[] Coordx = new double[5];
            double[] Coordy = new double[5]; int[] idxx = new int[5];
            int[] idyy = new int[5];
            idxx[1] = 1; idyy[1] = -1;
            idxx[2] = -1; idyy[2] = -1;
            idxx[3] = -1; idyy[3] = 1;
            idxx[4] = 1; idyy[4] = 1;

            double ReBarWide = 0; int iNum = 0;

            // New area

            double WidthCover = WidthRec - EDCoverR[2] - EDCoverR[4];
            // Cover 1 is on top and cover 4 on the left, as read from the corner 1 offsets.
            double HeightCover = HeightRec - EDCoverR[1] - EDCoverR[3];
            double CenterX = EDX1R[1] + EDCoverR[4] + WidthCover / 2;
            double CenterY = EDY1R[1] - EDCoverR[1] - HeightCover / 2;

            // Init secKoor
            int cornerCount = 4;
            // Corner coordinates of the section divided by 1000, one row per corner.
            secCoor1 = new double[cornerCount, 2];

            secCoor1[0, 0] = EDX1R[1] / 1000;
            secCoor1[0, 1] = EDY1R[1] / 1000;
            secCoor1[1, 0] = EDX1R[2] / 1000;
            secCoor1[1, 1] = EDY1R[2] / 1000;
            secCoor1[2, 0] = EDX1R[3] / 1000;
            secCoor1[2, 1] = EDY1R[3] / 1000;
            secCoor1[3, 0] = EDX1R[4] / 1000;
            secCoor1[3, 1] = EDY1R[4] / 1000;

            // Corners of the rectangle inside the covers, the start points for each side's mid
            // bars.
            Coordx[1] = CenterX - WidthCover / 2; Coordy[1] = CenterY + HeightCover / 2; // Top Left - Θέση οριακών ράβδων (1)
            Coordx[2] = CenterX + WidthCover / 2; Coordy[2] = CenterY + HeightCover / 2; // Top Right - Θέση οριακών ράβδων (2)
            Coordx[3] = CenterX + WidthCover / 2; Coordy[3] = CenterY - HeightCover / 2; // Bottom Right - Θέση οριακών ράβδων (3)
            Coordx[4] = CenterX - WidthCover / 2; Coordy[4] = CenterY - HeightCover / 2; // Bottom Left - Θέση οριακών ράβδων (4)


            // Area bounds come from the gross section, while bar spacing uses the inner rectangle.
            double MinReArea = Globals.MinimumRatioOfReinforcing * WidthRec * HeightRec;
            double MaxReArea = Globals.MaximumRatioOfReinforcing * WidthRec * HeightRec;
            // Starts from the smaller inner side, truncated and capped by BarMaxDis when that is
            // positive.
            int dd = (int)WidthCover;

            if (dd > HeightCover)
                dd = (int)HeightCover;

            if (BarMaxDis > 0)
            {
                if (dd > BarMaxDis)
                    dd = (int)BarMaxDis;
            }
            

            double Maj2Ktina = Math.Abs(M20);
            double Maj3Ktina = Math.Abs(M30);

            double BaseVx2 = 0;
            double BaseVy2 = P;
            double nD = 0;

            // First-quadrant angle from absolute moments, corrected by sign after the loop.
            TheAngle = Math.Atan2(Maj2Ktina, Maj3Ktina);
            double TheAngleInDegree = TheAngle * 180 / Math.PI;
            
            int FinalTotalBars = 0;

            // Descending integer spacing: the first spacing that passes both curves is kept.
            for (int J = dd; J > 0; J--)
            {
                if (J < Globals.MinimumSpacingOfReinforcing)
                {
                    ReinforcementAmount = -1;
                    break;
                }

                nD = J;

                for (int k = 1; k <= 4; k++)
                {
                    if (k == 1 || k == 3)
                        ReBarWide = WidthCover;
                    if (k == 2 || k == 4)
                        ReBarWide = HeightCover;

                    // Mid bars per side: with side 400, TIEDR 10 and spacing 150, ceil(380 / 150)
                    // - 1 = 2.
                    EDBarsNumbers[k] = Convert.ToInt32(Math.Ceiling((ReBarWide - (2 * TIEDR)) / nD)) - 1;
                }

                FinalTotalBars = EDBarsNumbers[1] + EDBarsNumbers[2] + EDBarsNumbers[3] + EDBarsNumbers[4] + 4;

                // Declared inside the loop, so each trial's bar data reaches callers only through
                // Globals.SectionBar.
                double[] BarXPoToLit = new double[FinalTotalBars + 1];
                double[] BarYPoToLit = new double[FinalTotalBars + 1];
                int[] EDdDin = new int[FinalTotalBars + 1];
                int[] EDMaterial = new int[FinalTotalBars + 1];

                iNum = 0;

                for (int k = 1; k <= 4; k++)
                {
                    int newwide = 0;
                    int newheight = 0;

                    if (k == 1 || k == 3)
                    {
                        ReBarWide = WidthCover;
                        newwide = 1;
                        newheight = 0;
                    }
                    if (k == 2 || k == 4)
                    {
                        ReBarWide = HeightCover;
                        newwide = 0;
                        newheight = 1;
                    }


                    int area = EDBarsNumbers[k];
                    // Unlike FindReinforcement3, the corner diameter is not subtracted here. With
                    // 400, TIEDR 10 and 2 bars: 380 / 3 rounded to 3 decimals gives 126.667.
                    double Zz = Math.Round((ReBarWide - (2 * TIEDR)) / (area + 1), 3);
                    // Distance in mid bars               

                    for (int i = 1; i <= area; i++)
                    {
                        iNum += 1;
                        // Position is the corner plus the tie offset plus i steps, with the
                        // half-bar offset across the side, rounded to 3 decimals. The top-side
                        // bars land at left + 136.667 and left + 263.334.
                        BarXPoToLit[iNum] = Math.Round(Coordx[k] + newwide * idxx[k] * i * (Zz) +
                            idxx[k] * TIEDR + newheight * idyy[k] * (BarDR / 2), 3);
                        BarYPoToLit[iNum] = Math.Round(Coordy[k] + newheight * idyy[k] * i * (Zz) +
                            idyy[k] * TIEDR + newwide * idyy[k] * (BarDR / 2), 3);

                        EDdDin[iNum] = (int)BarDR; EDMaterial[iNum] = SteelMaterialID;
                    }
                }

                // Corner bars are inset from the outer corners by cover, tie and half the corner
                // diameter, and stored after the mid bars.
                for (int k = 1; k <= 4; k++)
                {
                    iNum = iNum + 1;

                    if (k == 1)
                    {
                        BarXPoToLit[iNum] = Math.Round(EDX1R[1] + idxx[k] * (BarDRCorner / 2) + idxx[k] * TIEDR +
                            idxx[k] * EDCoverR[4], 3);
                        BarYPoToLit[iNum] = Math.Round(EDY1R[1] + idyy[k] * (BarDRCorner / 2) + idyy[k] * TIEDR +
                            idyy[k] * EDCoverR[1], 3);
                    }
                    if (k == 2)
                    {
                        BarXPoToLit[iNum] = Math.Round(EDX1R[2] + idxx[k] * (BarDRCorner / 2) + idxx[k] * TIEDR +
                            idxx[k] * EDCoverR[2], 3);
                        BarYPoToLit[iNum] = Math.Round(EDY1R[2] + idyy[k] * (BarDRCorner / 2) + idyy[k] * TIEDR +
                            idyy[k] * EDCoverR[1], 3);
                    }
                    if (k == 3)
                    {
                        BarXPoToLit[iNum] = Math.Round(EDX1R[3] + idxx[k] * (BarDRCorner / 2) + idxx[k] * TIEDR +
                            idxx[k] * EDCoverR[2], 3);
                        BarYPoToLit[iNum] = Math.Round(EDY1R[3] + idyy[k] * (BarDRCorner / 2) + idyy[k] * TIEDR +
                            idyy[k] * EDCoverR[3], 3);
                    }
                    if (k == 4)
                    {
                        BarXPoToLit[iNum] = Math.Round(EDX1R[4] + idxx[k] * (BarDRCorner / 2) + idxx[k] * TIEDR +
                            idxx[k] * EDCoverR[4], 3);
                        BarYPoToLit[iNum] = Math.Round(EDY1R[4] + idyy[k] * (BarDRCorner / 2) + idyy[k] * TIEDR +
                            idyy[k] * EDCoverR[3], 3);
                    }


                    EDdDin[iNum] = (int)BarDRCorner; EDMaterial[iNum] = SteelMaterialID;

                }



                // Rebuilt for every trial spacing, with the same seven columns: index, diameter,
                // x, y, area, yield and elasticity.
                Globals.SectionBarsNumber = iNum;
                Globals.SectionBar = new double[Globals.SectionBarsNumber, 7];
                ReinforcementAmount = 0;

                for (int k = 0; k < Globals.SectionBarsNumber; k++)
                {
                    Globals.SectionBar[k, 0] = k;
                    Globals.SectionBar[k, 1] = EDdDin[k + 1];
                    Globals.SectionBar[k, 2] = BarXPoToLit[k + 1];
                    Globals.SectionBar[k, 3] = BarYPoToLit[k + 1];
                    Globals.SectionBar[k, 4] = Math.Pow(Globals.SectionBar[k, 1], 2) * Math.PI / 4;

                    // An unknown material leaves the bar's strength and elasticity at 0.
                    if (MaterialStoreAccess.TryGetMaterial(EDMaterial[k + 1], out var mLs1) && mLs1 != null)
                    {
                        Globals.SectionBar[k, 5] = mLs1.MinYeildFy;
                        Globals.SectionBar[k, 6] = mLs1.Elastisity;
                    }
                    else
                    {
                        Globals.SectionBar[k, 5] = 0; Globals.SectionBar[k, 6] = 0;
                    }
                    
                    ReinforcementAmount = ReinforcementAmount + Globals.SectionBar[k, 4];
                }

                // Bar counts never drop as spacing shrinks, so exceeding the maximum ends the
                // search with -1.
                if (ReinforcementAmount > MaxReArea)
                // Wh + νa ϑγάλει μεγάλη επιφάνεια οπλισμού
                {
                    ReinforcementAmount = -1;
                    break;
                }
                // Below the minimum area, the next smaller spacing is tried.
                if (ReinforcementAmount < MinReArea)
                {
                    continue;// Ελάχιστο ποσό οπλισμού
                }

                {
                    int iPointNo, holeCount;
                    PointF[] p;
                    int[] boz1;

                    iPointNo = Globals.InteractionPointNO + 1;
                    p = new PointF[iPointNo+1];
                    boz1 = new int[3];
                    boz1[1] = 0; boz1[2] = 0;
                    
                    double SecRatio = WidthRec / HeightRec;

                    // Pass 1 checks the curve at π/2 against the M20-led moment, and pass 2 checks
                    // the curve at 0 against the M30-led moment.
                    for (int i = 1; i <= 2; i++)
                    {
                        if (i == 1)
                        {
                            CalculateValuesAngle(Math.PI / 2);
                            double TheLastP = P;
                            double Max = Math.Round(PaLAngle[0] / 1000, 2);
                            double Min = PaLAngle[Globals.InteractionPointNO - 1] / 1000;
                            // An axial load outside this curve's range rejects the spacing without
                            // testing the moment.
                            if (Max < TheLastP || TheLastP < Min) goto NextD;
                            
                            double K1 = 0.70 + (1.70 * TheLastP / (0.60 * Max));
                            BaseVx2 = Maj2Ktina + 0.5384615384615384 * Maj3Ktina * SecRatio;
                            for (int j = 1; j < iPointNo; j++)
                            {
                                p[j].X = (float)Math.Round((Mom2Angle[j - 1] / 1000000), 2);
                                p[j].Y = (float)Math.Round(PaLAngle[j - 1] / 1000, 2);
                            }

                            if (BaseVx2 == 0)
                            {
                                boz1[i] = 1;
                                goto TheEndT;
                            }
                          
                        }

                        if (i == 2)
                        {
                            CalculateValuesAngle(0);
                            double TheLastP = P;
                            double Max = Math.Round(PaLAngle[0] / 1000, 2);
                            double Min = PaLAngle[Globals.InteractionPointNO - 1] / 1000;
                            if (Max < TheLastP || TheLastP < Min) goto NextD;
                            // |M30| plus a fixed share of |M20| divided by the width-to-height
                            // ratio.
                            BaseVx2 = Maj3Ktina + 0.5384615384615384 * Maj2Ktina / SecRatio;
                            for (int j = 1; j < iPointNo; j++)
                            {
                                p[j].X = (float)Math.Round((Mom3Angle[j - 1] / 1000000), 2);
                                p[j].Y = (float)Math.Round(PaLAngle[j - 1] / 1000, 2);
                            }

                            if (BaseVx2 == 0)
                            {
                                boz1[i] = 1;
                                goto TheEndT;
                            }
                        }

                        p[iPointNo].X = p[1].X;
                        p[iPointNo].Y = p[1].Y;

                        bool result = false;
                        holeCount = iPointNo;

                        // Even-odd crossing test of (BaseVx2, P) against the curve points,
                        // including the edge from the last point back to the first.
                        for (int j = 1, k = holeCount - 1; j < holeCount; k = j++)
                        {
                            if (((p[j].Y > BaseVy2) != (p[k].Y > BaseVy2)) && (BaseVx2 < (p[k].X - p[j].X) * (BaseVy2 - p[j].Y) / (p[k].Y - p[j].Y) + p[j].X))
                                result = !result;
                        }

                        // An exact vertex hit counts as inside.
                        for (int o = 1; o < iPointNo; o++)
                        {
                            if (BaseVx2 == p[o].X & BaseVy2 == p[o].Y)
                            {
                                result = true;
                                break;
                            }
                        }

                        if (result)
                            boz1[i] = 1;

                        TheEndT: ;
                    }

                    // Both axes pass: keep this spacing and stop searching.
                    if ((boz1[1] == 1) & (boz1[2] == 1))
                    {
                        // Όλα καλά - Έξοδος από την M20 - M30 Interaction
                        break;
                    }
                }

            NextD: ;
            }

            // Maps the angle to the quadrant given by the signs of M20 and M30.
            if ((M20 > 0) & (M30 < 0)) TheAngle = Math.PI - TheAngle; // Πρώτο τεταρτημόριο.
            if ((M20 < 0) & (M30 < 0)) TheAngle = Math.PI + TheAngle; // Δεύτερο τεταρτημόριο
            if ((M20 < 0) & (M30 > 0)) TheAngle = 2 * Math.PI - TheAngle; // Τρίτο τεταρτημόριο

            // nD is the last spacing tried; with an empty loop it stays 0 and the bar count stays
            // 0.
            BarsDistance = nD;
            BarsNumberGet = FinalTotalBars;
        }
    }
}
