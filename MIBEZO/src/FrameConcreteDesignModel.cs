/*
 * Picks longitudinal bars for a rectangular concrete section under axial force P and moments M20
 * and M30. It also offers helpers that choose design load combinations and the shear cover. Both
 * search methods try spacings from the largest that fits the clear sides downward by one, place
 * intermediate and corner bars on the four edges, and write the layout into Globals.SectionBar. A
 * layout is rejected when its steel area leaves the global ratio limits. FindReinforcement24 then
 * tests the moment pair against interaction curves from CalculateValues, while FindReinforcementN
 * uses two curves from CalculateValuesAngle and a reciprocal load check; inputs and results travel
 * through the shared static fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MIBEZO
{
    partial class FrameConcreteDesignModel
    {
        public static string SEC;
        public static double Ke;
        public static int Location;
        public static int WithtPhi;
        /// <summary>
        /// Number of DesignLoadsCombination entries to read; the read also stops at the array's
        /// length.
        /// </summary>
        public static int DesignLoadsCombinationNumber;
        public static double TheZ;
        /// <summary>
        /// Spacing accepted by the last search, or 0 when the search failed.
        /// </summary>
        public static double BarsDistance;
        /// <summary>
        /// Bar total of the FindReinforcement24 layout including the four corners; also the highest
        /// filled slot of the 1-based bar arrays.
        /// </summary>
        public static int BarsNumberGet;
        /// <summary>
        /// Set to atan2(M20, M30) by FindReinforcement24 and reset to 0 when a pure axial layout is
        /// accepted.
        /// </summary>
        public static double TheAngle;
        public static int TheCurve;
        /// <summary>
        /// Total bar area of the last layout tried, or -1 when the spacing or maximum area limit
        /// ended the search.
        /// </summary>
        public static double ReinforcementAmount;
        public static double ReinforcementAmount1;
        public static double ReinforcementAmount2;
        public static double ReinforcementAmountAl;
        public static double CoverTop;
        public static double CoverBottom;
        public static double CoverSide;
        public static double T30;
        public static double BentUpShearKN;
        /// <summary>
        /// Chosen by SetShearTensionCover as either CoverBottom or CoverTop.
        /// </summary>
        public static double ShearCoverToTension;
        public static double LastBentUpShearKN;
        public static double CenterX;
        public static double CenterY;
        public static double RotationAngle;
        public static double WidthRec;
        public static double HeightRec;
        public static double BF;
        public static double TF;
        public static double BFB;
        public static double TFB;
        public static double TW;
        public static double TWB;
        public static int SteelMaterialID;
        public static int SteelMaterial2ID;
        public static int ConcreteMaterial;
        public static double BarDR;
        public static double BarDRCorner;
        /// <summary>
        /// Upper cap on the first spacing tried, applied only when positive.
        /// </summary>
        public static double BarMaxDis;
        /// <summary>
        /// Axial load, compared with interaction axial values divided by 1000.
        /// </summary>
        public static double P;
        /// <summary>
        /// M20 is the x and M30 the y of the design moment pair; both exactly zero means pure axial
        /// load.
        /// </summary>
        public static double M20;
        public static double M30;
        /// <summary>
        /// Tie diameter offset; each edge's bar run loses it at both ends.
        /// </summary>
        public static double TIEDR;
        /// <summary>
        /// Bar arrays are 1-based with slot 0 unused, and only FindReinforcement24 fills them.
        /// </summary>
        public static double[] BarXRget;
        public static double[] BarYRget;
        public static int[] BarDiRget;
        public static int[] BarMaterialget;
        /// <summary>
        /// Edge code per bar: 1 to 4 for intermediate bars, 5 to 8 for corner bars.
        /// </summary>
        public static int[] BarEDget;
        public static double AS1;
        public static double AS2;
        public static double AS3;
        public static double AS4;
        public static string TheMessage1;
        public static int TheMessageint1;
        public static string TheMessage2;
        public static int TheMessageint2;
        /// <summary>
        /// NR0, NRx and NRy hold the axial values used by the reciprocal check in
        /// FindReinforcementN.
        /// </summary>
        public static double NR;
        public static double NR0;
        public static double NRx;
        public static double NRy;
        public static int AsawerNumber;
        public static double[,] AsawerX;
        public static double[,] AsawerY;
        public static double ConcreteMoment;
        public static double ConcreteFai;
        public static double SteelMoment;
        public static double SteelFai;
        public static double YeildMoment;
        public static double YeildFai;
        public static double MomP;
        public static double FAIP;
        public static double maxMoment;
        public static double maxMomentFai;
        public static double ICrack;
        public static double[] Mom;
        public static double[] Fai;
        public static double[] Cs;
        public static double[] Concretestrain;
        public static double[] Steelstrain;
        public static double[] concreteforce;
        public static double[] SteelCompression;
        public static double[] Steeltension;
        public static double[] netf;
        public static int LastPointOnModified;
        public static int McSolvedPoints;

        // DesignLoadsCombination layout: index 0 unused; indices [1..count] hold 1-based user load-combination IDs.

        // Zero-based indices of the selected design load combinations (all combinations when none is valid).
        public static int[] SelectedDesignCombinationIndices()
        {
            // Without any load combinations there is nothing to select, so an empty array is
            // returned even when design IDs were set.
            int LoadsCombinationNumber = LoadsCombination.Number;
            if (LoadsCombinationNumber < 1)
                return new int[0];

            var indices = new List<int>();
            int designCombinationNumber = DesignLoadsCombinationNumber;
            // A null DesignLoadsCombination counts as length 0, so the loop does no iteration and
            // the fallback selects every combination.
            int designCombinationLength = (DesignLoadsCombination == null) ? 0 : DesignLoadsCombination.Length;

            // The bound n < length keeps reads inside the array when the count exceeds the stored
            // entries. Example: with 5 combinations, entries {_,3,3,7,1} and a count of 4, IDs 3
            // and 1 survive and the result is {2, 0} in first-seen order; the repeated 3 and the
            // out-of-range 7 are dropped.
            for (int n = 1; n <= designCombinationNumber && n < designCombinationLength; n++)
            {
                int comboIndex = DesignLoadsCombination[n];
                if (comboIndex >= 1 && comboIndex <= LoadsCombinationNumber)
                {
                    int zeroBasedIndex = comboIndex - 1;
                    if (!indices.Contains(zeroBasedIndex))
                        indices.Add(zeroBasedIndex);
                }
            }

            // When no stored ID was valid, every index 0..count-1 is returned, so callers never
            // get an empty list while combinations exist.
            if (indices.Count == 0)
            {
                for (int n = 0; n < LoadsCombinationNumber; n++)
                    indices.Add(n);
            }

            return indices.ToArray();
        }

        public static void SetShearTensionCover(double mPos, double mNeg)
        {
            // Bottom cover is picked only when the positive moment strictly exceeds the magnitude
            // of the negative one; a tie picks the top cover. Example: mPos 50 and mNeg -80 give
            // CoverTop.
            ShearCoverToTension = (mPos > Math.Abs(mNeg)) ? CoverBottom : CoverTop;
        }

        public static void FindReinforcement24()
        {
            // Edge arrays are 1-based with index 0 unused. The sign pairs point along each edge
            // and inward: edge 1 runs +x with inward -y, edge 2 runs -y with inward -x, edge 3
            // runs -x with inward +y, edge 4 runs +y with inward +x.
            double[] EDX = new double[5], EDY = new double[5];
            int[] EDXConstant = new int[5], EDYConstant = new int[5];
            EDXConstant[1] = 1; EDYConstant[1] = -1;
            EDXConstant[2] = -1; EDYConstant[2] = -1;
            EDXConstant[3] = -1; EDYConstant[3] = 1;
            EDXConstant[4] = 1; EDYConstant[4] = 1;
            double l1 = 0; int j = 0;
            // l2 and l3 are the clear width and height; covers 2 and 4 reduce the width and covers
            // 1 and 3 the height.
            double l2 = WidthRec - EDCoverR[2] - EDCoverR[4];
            double l3 = HeightRec - EDCoverR[1] - EDCoverR[3];
            // EDX1R[1], EDY1R[1] acts as the top-left outer corner: the clear centre lies right of
            // it by cover 4 plus half the clear width and below it by cover 1 plus half the clear
            // height.
            double EDCX1 = EDX1R[1] + EDCoverR[4] + l2 / 2;
            double EDCY1 = EDY1R[1] - EDCoverR[1] - l3 / 2;
            // secCoor1 gets the four outer corners scaled by 1/1000, rows 0 to 3 matching corners
            // 1 to 4.
            int KoBar1 = 4; secCoor1 = new double[KoBar1, 2];
            secCoor1[0, 0] = EDX1R[1] / 1000; secCoor1[0, 1] = EDY1R[1] / 1000;
            secCoor1[1, 0] = EDX1R[2] / 1000; secCoor1[1, 1] = EDY1R[2] / 1000;
            secCoor1[2, 0] = EDX1R[3] / 1000; secCoor1[2, 1] = EDY1R[3] / 1000;
            secCoor1[3, 0] = EDX1R[4] / 1000; secCoor1[3, 1] = EDY1R[4] / 1000;
            // Clear rectangle corners are 1 top-left, 2 top-right, 3 bottom-right and 4
            // bottom-left, and each is the start point of its edge.
            EDX[1] = EDCX1 - l2 / 2; EDY[1] = EDCY1 + l3 / 2;
            EDX[2] = EDCX1 + l2 / 2; EDY[2] = EDCY1 + l3 / 2;
            EDX[3] = EDCX1 + l2 / 2; EDY[3] = EDCY1 - l3 / 2;
            EDX[4] = EDCX1 - l2 / 2; EDY[4] = EDCY1 - l3 / 2;
            // Steel area limits are the global reinforcement ratios times the gross area: ll2 is
            // the minimum and ll3 the maximum.
            double ll2 = Globals.MinimumRatioOfReinforcing * WidthRec * HeightRec;
            double ll3 = Globals.MaximumRatioOfReinforcing * WidthRec * HeightRec;
            // The first spacing is the smaller clear side truncated to an integer. When BarMaxDis
            // is positive it also caps that spacing. Example: clear sides 340 and 540 with
            // BarMaxDis 200 start at 200. A start of zero or less skips the loop, leaving
            // one-element arrays, a zero bar count and zero spacing as outputs.
            int l76 = (int)l2;
            if (l76 > l3) l76 = (int)l3;
            if (BarMaxDis > 0)
            {
                if (l76 > BarMaxDis) l76 = (int)(BarMaxDis);
            }
            double Mm2 = M20;
            double Mm3 = M30;
            double IL0 = 0;
            // With both moments exactly zero, a layout is accepted on the axial range test alone.
            if (Mm2 == 0 & Mm3 == 0) IL0 = 1;
            double l68 = 0;
            double MmP = P;
            double llet = 0;
            int j2 = 0;
            double[] EDCoverR1 = new double[1];
            double[] EDMWCoverR1 = new double[1];
            int[] BarDiRget1 = new int[1];
            int[] BarMaterialget1 = new int[1];
            int[] BarEDget1 = new int[1];
            TheAngle = Math.Atan2(Mm2, Mm3);
            for (int i = l76; i > 0; i--)
            {
                // Dropping below the global minimum spacing ends the search as failed:
                // ReinforcementAmount becomes -1 and the spacing 0, while the arrays from the
                // previous try stay as outputs.
                if (i < Globals.MinimumSpacingOfReinforcing)
                {
                    ReinforcementAmount = -1d;
                    llet = 0; break;
                }
                llet = i;
                for (int ild = 1; ild <= 4; ild++)
                {
                    if (ild == 1 || ild == 3) l1 = l2;
                    else if (ild == 2 || ild == 4) l1 = l3;
                    // Intermediate bars per edge are the tie-reduced length divided by the
                    // spacing, rounded up, minus one. Example: clear length 400, TIEDR 10 and
                    // spacing 150 give ceil(380/150) - 1 = 2. Shrinking the spacing never lowers
                    // these counts.
                    EDBarsNumbers[ild] = Convert.ToInt32(Math.Ceiling((l1 - 2 * TIEDR) / llet)) - 1;
                }
                // Four corner bars are added, and the arrays get size j2+1 because bar slots are
                // 1-based.
                j2 = EDBarsNumbers[1] + EDBarsNumbers[2] + EDBarsNumbers[3] + EDBarsNumbers[4] + 4;
                EDCoverR1 = new double[j2 + 1];
                EDMWCoverR1 = new double[j2 + 1];
                BarDiRget1 = new int[j2 + 1];
                BarMaterialget1 = new int[j2 + 1];
                BarEDget1 = new int[j2 + 1];
                j = 0;
                for (int ild = 1; ild <= 4; ild++)
                {
                    int ieo = 0, i2 = 0;
                    if (ild == 1 || ild == 3)
                    {
                        l1 = l2;
                        ieo = 1; i2 = 0;
                    }
                    else if (ild == 2 || ild == 4)
                    {
                        l1 = l3;
                        ieo = 0; i2 = 1;
                    }
                    int l17 = EDBarsNumbers[ild];
                    // Bars are spread evenly over the tie-reduced length, so l17 bars make l17+1
                    // equal gaps. Example: 380 with 2 bars gives 126.667.
                    double l18 = Math.Round((l1 - 2 * TIEDR) / (l17 + 1), 3);
                    for (int i1 = 1; i1 <= l17; i1++)
                    {
                        j++;
                        // Each bar is offset by TIEDR in both x and y from its edge start corner,
                        // advanced i1 gaps along the edge, and moved inward by half a bar
                        // diameter. ieo keeps the gap term in x for horizontal edges 1 and 3, and
                        // i2 keeps it in y for vertical edges 2 and 4.
                        EDCoverR1[j] = Math.Round(EDX[ild] + ieo * EDXConstant[ild] * (i1 * l18) + EDXConstant[ild] * TIEDR + i2 * EDYConstant[ild] * (BarDR / 2), 3);
                        EDMWCoverR1[j] = Math.Round(EDY[ild] + i2 * EDYConstant[ild] * (i1 * l18) + EDYConstant[ild] * TIEDR + ieo * EDYConstant[ild] * (BarDR / 2), 3);
                        BarDiRget1[j] = (int)(BarDR);
                        BarMaterialget1[j] = SteelMaterialID;
                        BarEDget1[j] = ild;
                    }
                }
                // Each corner bar sits on its outer corner, moved inward in both directions by
                // that corner's two covers, the tie diameter and half the corner bar diameter.
                for (int ild = 1; ild <= 4; ild++)
                {
                    j++;
                    if (ild == 1)
                    {
                        EDCoverR1[j] = Math.Round(EDX1R[1] + EDXConstant[ild] * (BarDRCorner / 2) + EDXConstant[ild] * TIEDR + EDXConstant[ild] * EDCoverR[4], 3);
                        EDMWCoverR1[j] = Math.Round(EDY1R[1] + EDYConstant[ild] * (BarDRCorner / 2) + EDYConstant[ild] * TIEDR + EDYConstant[ild] * EDCoverR[1], 3);
                    }
                    if (ild == 2)
                    {
                        EDCoverR1[j] = Math.Round(EDX1R[2] + EDXConstant[ild] * (BarDRCorner / 2) + EDXConstant[ild] * TIEDR + EDXConstant[ild] * EDCoverR[2], 3);
                        EDMWCoverR1[j] = Math.Round(EDY1R[2] + EDYConstant[ild] * (BarDRCorner / 2) + EDYConstant[ild] * TIEDR + EDYConstant[ild] * EDCoverR[1], 3);
                    }
                    if (ild == 3)
                    {
                        EDCoverR1[j] = Math.Round(EDX1R[3] + EDXConstant[ild] * (BarDRCorner / 2) + EDXConstant[ild] * TIEDR + EDXConstant[ild] * EDCoverR[2], 3);
                        EDMWCoverR1[j] = Math.Round(EDY1R[3] + EDYConstant[ild] * (BarDRCorner / 2) + EDYConstant[ild] * TIEDR + EDYConstant[ild] * EDCoverR[3], 3);
                    }
                    if (ild == 4)
                    {
                        EDCoverR1[j] = Math.Round(EDX1R[4] + EDXConstant[ild] * (BarDRCorner / 2) + EDXConstant[ild] * TIEDR + EDXConstant[ild] * EDCoverR[4], 3);
                        EDMWCoverR1[j] = Math.Round(EDY1R[4] + EDYConstant[ild] * (BarDRCorner / 2) + EDYConstant[ild] * TIEDR + EDYConstant[ild] * EDCoverR[3], 3);
                    }
                    BarDiRget1[j] = (int)(BarDRCorner);
                    BarMaterialget1[j] = SteelMaterialID;
                    BarEDget1[j] = ild + 4;
                }
                // SectionBar rows are 0-based copies of the 1-based slots: index, diameter, x, y,
                // area pi*d*d/4, and the material's minimum yield and elasticity, which fall back
                // to 0 when the material is not found. The table is rebuilt on every try.
                Globals.SectionBarsNumber = j; Globals.SectionBar = new double[Globals.SectionBarsNumber, 7];
                ReinforcementAmount = 0;
                for (int ild = 0; ild < Globals.SectionBarsNumber; ild++)
                {
                    Globals.SectionBar[ild, 0] = ild; Globals.SectionBar[ild, 1] = BarDiRget1[ild + 1];
                    Globals.SectionBar[ild, 2] = EDCoverR1[ild + 1]; Globals.SectionBar[ild, 3] = EDMWCoverR1[ild + 1];
                    Globals.SectionBar[ild, 4] = (Math.Pow(Globals.SectionBar[ild, 1], 2) * Math.PI) / 4;
                    Globals.SectionBar[ild, 5] = MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(BarMaterialget1[ild + 1], out var materialYieldInfo) && materialYieldInfo != null ? materialYieldInfo.MinYeildFy : 0.0;
                    Globals.SectionBar[ild, 6] = MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(BarMaterialget1[ild + 1], out var materialElasticityInfo) && materialElasticityInfo != null ? materialElasticityInfo.Elastisity : 0.0;
                    ReinforcementAmount += Globals.SectionBar[ild, 4];
                }
                // Smaller spacings never remove bars, so exceeding the maximum area ends the
                // search as failed instead of trying further.
                if (ReinforcementAmount > ll3)
                {
                    ReinforcementAmount = -1d;
                    llet = 0; break;
                }
                // A layout with too little steel moves on to a tighter spacing.
                if (ReinforcementAmount < ll2) continue;
                TheCurve = 0;
                CalculateValues();
                // The axial range comes from the first and last points of curve 0, scaled by
                // 1/1000 and rounded to two decimals; a P outside it moves on to the next spacing.
                double parlen = Math.Round(Globals.PaL[0, 0] / 1000, 2);
                double PaL2 = Math.Round(Globals.PaL[0, Globals.InteractionPointNO - 1] / 1000, 2);
                if (P > parlen || P < PaL2) continue;
                // For pure axial load, reaching this point already means P is in range, so the
                // layout is accepted with angle and curve reset to 0.
                if (IL0 == 1)
                {
                    if (P <= parlen & P >= PaL2)
                    {
                        TheAngle = 0;
                        TheCurve = 0;
                        break;
                    }
                }
                else
                {
                    // Each curve contributes one vertex: the moment pair linearly interpolated on
                    // the first segment where PaL[i1] >= P*1000 >= PaL[i1+1], scaled by 1/1000000
                    // and rounded to two decimals. When no segment brackets P, the vertex reuses
                    // the previous curve's values.
                    double l69 = 0, l70 = 0;
                    int l71 = Globals.InteractionCurveNO + 1;
                    PointF[] pointfs = new PointF[l71 + 1];
                    for (int ilt = 0; ilt < Globals.InteractionCurveNO; ilt++)
                    {
                        for (int i1 = 0; i1 < Globals.InteractionPointNO - 1; i1++)
                        {
                            if (Globals.PaL[ilt, i1] >= P * 1000 & Globals.PaL[ilt, i1 + 1] <= P * 1000)
                            {
                                // Example: PaL 3000 and 1000 around P*1000 = 2000 with Mom2 40e6
                                // and 80e6 gives 80e6 + (-40e6/2000)*1000 = 60e6.
                                l69 = Globals.Mom2[ilt, i1 + 1] + ((Globals.Mom2[ilt, i1] - Globals.Mom2[ilt, i1 + 1]) / (Globals.PaL[ilt, i1] - Globals.PaL[ilt, i1 + 1]) * (P * 1000 - Globals.PaL[ilt, i1 + 1]));
                                l70 = Globals.Mom3[ilt, i1 + 1] + ((Globals.Mom3[ilt, i1] - Globals.Mom3[ilt, i1 + 1]) / (Globals.PaL[ilt, i1] - Globals.PaL[ilt, i1 + 1]) * (P * 1000 - Globals.PaL[ilt, i1 + 1]));
                                break;
                            }
                        }
                        pointfs[ilt + 1].X = (float)(Math.Round(l69 / 1000000, 2));
                        pointfs[ilt + 1].Y = (float)(Math.Round(l70 / 1000000, 2));
                    }
                    // The design point uses M20 as x and M30 as y, matching Mom2 and Mom3 on the
                    // vertices.
                    l68 = Mm2;
                    MmP = Mm3;
                    pointfs[l71].X = pointfs[1].X;
                    pointfs[l71].Y = pointfs[1].Y;
                    // Even-odd ray test: l72 flips each time a ray from the design point toward +x
                    // crosses an edge between vertices 1..InteractionCurveNO. ild trails ilt, so
                    // the last vertex closes onto the first.
                    bool l72 = false;
                    for (int ilt = 1, ew = l71, ild = ew - 1; ilt < ew; ild = ilt++)
                    {
                        if ((pointfs[ilt].Y > MmP) != (pointfs[ild].Y > MmP)
                            && (l68 < (pointfs[ild].X - pointfs[ilt].X) * (MmP - pointfs[ilt].Y) / (pointfs[ild].Y - pointfs[ilt].Y) + pointfs[ilt].X))
                            l72 = !l72;
                    }
                    // A design point that lands exactly on a vertex counts as inside.
                    for (int i2 = 1; i2 < l71; i2++)
                    {
                        if (l68 == pointfs[i2].X & MmP == pointfs[i2].Y)
                        {
                            l72 = true;
                            break;
                        }
                    }
                    // A design point inside the slice means the current spacing carries the loads,
                    // so the search stops with this layout.
                    if (l72)
                    {
                        break;
                    }
                }
            }
            // Outputs describe whichever layout was built last, accepted or not; BarsDistance is 0
            // after a failure.
            BarsNumberGet = j2;
            BarDiRget = BarDiRget1;
            BarMaterialget = BarMaterialget1;
            BarEDget = BarEDget1;
            BarsDistance = llet;
            BarXRget = EDCoverR1;
            BarYRget = EDMWCoverR1;
        }

        /// <summary>
        /// Uses the same layout search as FindReinforcement24 but without edge codes or the public
        /// bar arrays. Results reach callers through BarsDistance, ReinforcementAmount,
        /// Globals.SectionBar and, for biaxial loads, NR0, NRx and NRy.
        /// </summary>
        public static void FindReinforcementN()
        {
            double[] EDX = new double[5], EDY = new double[5];
            int[] EDXConstant = new int[5], EDYConstant = new int[5];
            EDXConstant[1] = 1; EDYConstant[1] = -1;
            EDXConstant[2] = -1; EDYConstant[2] = -1;
            EDXConstant[3] = -1; EDYConstant[3] = 1;
            EDXConstant[4] = 1; EDYConstant[4] = 1;
            double l1 = 0; int j = 0;
            double l2 = WidthRec - EDCoverR[2] - EDCoverR[4];
            double l3 = HeightRec - EDCoverR[1] - EDCoverR[3];
            double EDCX1 = EDX1R[1] + EDCoverR[4] + l2 / 2;
            double EDCY1 = EDY1R[1] - EDCoverR[1] - l3 / 2;
            int KoBar1 = 4; secCoor1 = new double[KoBar1, 2];
            secCoor1[0, 0] = EDX1R[1] / 1000; secCoor1[0, 1] = EDY1R[1] / 1000;
            secCoor1[1, 0] = EDX1R[2] / 1000; secCoor1[1, 1] = EDY1R[2] / 1000;
            secCoor1[2, 0] = EDX1R[3] / 1000; secCoor1[2, 1] = EDY1R[3] / 1000;
            secCoor1[3, 0] = EDX1R[4] / 1000; secCoor1[3, 1] = EDY1R[4] / 1000;
            EDX[1] = EDCX1 - l2 / 2; EDY[1] = EDCY1 + l3 / 2;
            EDX[2] = EDCX1 + l2 / 2; EDY[2] = EDCY1 + l3 / 2;
            EDX[3] = EDCX1 + l2 / 2; EDY[3] = EDCY1 - l3 / 2;
            EDX[4] = EDCX1 - l2 / 2; EDY[4] = EDCY1 - l3 / 2;
            double ll2 = Globals.MinimumRatioOfReinforcing * WidthRec * HeightRec;
            double ll3 = Globals.MaximumRatioOfReinforcing * WidthRec * HeightRec;
            int l76 = (int)l2;
            if (l76 > l3) l76 = (int)l3;
            if (BarMaxDis > 0)
            {
                if (l76 > BarMaxDis) l76 = (int)(BarMaxDis);
            }
            double Mm2 = M20;
            double Mm3 = M30;
            double IL0 = 0;
            if (Mm2 == 0 & Mm3 == 0) IL0 = 1;
            double l75 = 0;
            for (int i = l76; i > 0; i--)
            {
                // The failure and area rules match FindReinforcement24: falling below the minimum
                // spacing or exceeding the maximum area gives -1 and spacing 0.
                if (i < Globals.MinimumSpacingOfReinforcing)
                {
                    ReinforcementAmount = -1d;
                    l75 = 0; break;
                }
                l75 = i;
                for (int ild = 1; ild <= 4; ild++)
                {
                    if (ild == 1 || ild == 3) l1 = l2;
                    else if (ild == 2 || ild == 4) l1 = l3;
                    EDBarsNumbers[ild] = Convert.ToInt32(Math.Ceiling((l1 - 2 * TIEDR) / l75)) - 1;
                }
                int j1 = EDBarsNumbers[1] + EDBarsNumbers[2] + EDBarsNumbers[3] + EDBarsNumbers[4] + 4;
                // These arrays are local to each try and are not published after the loop.
                double[] EDCoverR1 = new double[j1 + 1];
                double[] EDMWCoverR1 = new double[j1 + 1];
                int[] BarDiRget1 = new int[j1 + 1];
                int[] BarMaterialget1 = new int[j1 + 1];
                j = 0;
                for (int ild = 1; ild <= 4; ild++)
                {
                    int ieo = 0 , i2 = 0;
                    if (ild == 1 || ild == 3)
                    {
                        l1 = l2;
                        ieo = 1; i2 = 0;
                    }
                    else if (ild == 2 || ild == 4)
                    {
                        l1 = l3;
                        ieo = 0; i2 = 1;
                    }
                    int l17 = EDBarsNumbers[ild];
                    double l18 = Math.Round((l1 - 2 * TIEDR) / (l17 + 1), 3);
                    for (int i1 = 1; i1 <= l17; i1++)
                    {
                        j++;
                        EDCoverR1[j] = Math.Round(EDX[ild] + ieo * EDXConstant[ild] * (i1 * l18) + EDXConstant[ild] * TIEDR + i2 * EDYConstant[ild] * (BarDR / 2), 3);
                        EDMWCoverR1[j] = Math.Round(EDY[ild] + i2 * EDYConstant[ild] * (i1 * l18) + EDYConstant[ild] * TIEDR + ieo * EDYConstant[ild] * (BarDR / 2), 3);
                        BarDiRget1[j] = (int)(BarDR);
                        BarMaterialget1[j] = SteelMaterialID;
                    }
                }
                for (int ild = 1; ild <= 4; ild++)
                {
                    j++;
                    if (ild == 1)
                    {
                        EDCoverR1[j] = Math.Round(EDX1R[1] + EDXConstant[ild] * (BarDRCorner / 2) + EDXConstant[ild] * TIEDR + EDXConstant[ild] * EDCoverR[4], 3);
                        EDMWCoverR1[j] = Math.Round(EDY1R[1] + EDYConstant[ild] * (BarDRCorner / 2) + EDYConstant[ild] * TIEDR + EDYConstant[ild] * EDCoverR[1], 3);
                    }
                    if (ild == 2)
                    {
                        EDCoverR1[j] = Math.Round(EDX1R[2] + EDXConstant[ild] * (BarDRCorner / 2) + EDXConstant[ild] * TIEDR + EDXConstant[ild] * EDCoverR[2], 3);
                        EDMWCoverR1[j] = Math.Round(EDY1R[2] + EDYConstant[ild] * (BarDRCorner / 2) + EDYConstant[ild] * TIEDR + EDYConstant[ild] * EDCoverR[1], 3);
                    }
                    if (ild == 3)
                    {
                        EDCoverR1[j] = Math.Round(EDX1R[3] + EDXConstant[ild] * (BarDRCorner / 2) + EDXConstant[ild] * TIEDR + EDXConstant[ild] * EDCoverR[2], 3);
                        EDMWCoverR1[j] = Math.Round(EDY1R[3] + EDYConstant[ild] * (BarDRCorner / 2) + EDYConstant[ild] * TIEDR + EDYConstant[ild] * EDCoverR[3], 3);
                    }
                    if (ild == 4)
                    {
                        EDCoverR1[j] = Math.Round(EDX1R[4] + EDXConstant[ild] * (BarDRCorner / 2) + EDXConstant[ild] * TIEDR + EDXConstant[ild] * EDCoverR[4], 3);
                        EDMWCoverR1[j] = Math.Round(EDY1R[4] + EDYConstant[ild] * (BarDRCorner / 2) + EDYConstant[ild] * TIEDR + EDYConstant[ild] * EDCoverR[3], 3);
                    }
                    BarDiRget1[j] = (int)(BarDRCorner);
                    BarMaterialget1[j] = SteelMaterialID;
                }
                Globals.SectionBarsNumber = j; Globals.SectionBar = new double[Globals.SectionBarsNumber, 7];
                ReinforcementAmount = 0;
                for (int ild = 0; ild < Globals.SectionBarsNumber; ild++)
                {
                    Globals.SectionBar[ild, 0] = ild; Globals.SectionBar[ild, 1] = BarDiRget1[ild + 1];
                    Globals.SectionBar[ild, 2] = EDCoverR1[ild + 1]; Globals.SectionBar[ild, 3] = EDMWCoverR1[ild + 1];
                    Globals.SectionBar[ild, 4] = (Math.Pow(Globals.SectionBar[ild, 1], 2) * Math.PI) / 4;
                    Globals.SectionBar[ild, 5] = MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(BarMaterialget1[ild + 1], out var materialYieldInfo) && materialYieldInfo != null ? materialYieldInfo.MinYeildFy : 0.0;
                    Globals.SectionBar[ild, 6] = MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(BarMaterialget1[ild + 1], out var materialElasticityInfo) && materialElasticityInfo != null ? materialElasticityInfo.Elastisity : 0.0;
                    ReinforcementAmount += Globals.SectionBar[ild, 4];
                }
                if (ReinforcementAmount > ll3)
                {
                    ReinforcementAmount = -1d;
                    l75 = 0; break;
                }
                if (ReinforcementAmount < ll2) continue;
                // maxP selects the direction for M30 (0 when non-negative, pi when negative) and
                // alpha the one for M20 (pi/2 or 3pi/2). PaLAngle and the moment arrays are read
                // right after each CalculateValuesAngle call, so the M30 curve is used before the
                // call for alpha.
                double parlen = 0, alpha = 0;
                double maxP = 0;
                if (Mm3 >= 0) maxP = 0;
                if (Mm3 < 0) maxP = Math.PI;
                if (Mm2 >= 0) alpha = Math.PI / 2;
                if (Mm2 < 0) alpha = Math.PI + (Math.PI / 2);
                CalculateValuesAngle(maxP);
                // The axial range is taken from the M30-direction curve only.
                parlen = Math.Round(PaLAngle[0] / 1000, 2);
                double PaL2 = Math.Round(PaLAngle[Globals.InteractionPointNO - 1] / 1000, 2);
                if (P > parlen || P < PaL2) continue;
                if (IL0 == 1)
                {
                    if (P <= parlen & P >= PaL2)
                    {
                        TheAngle = 0;
                        TheCurve = 0;
                        break;
                    }
                }
                else
                {
                    // NR0 is that curve's top axial value; NRx and NRy start at 0 so an unmatched
                    // moment stays 0.
                    NR0 = parlen;
                    NRx = 0;
                    NRy = 0;
                    // NRx is the axial value interpolated at M30 on the first segment whose
                    // moments bracket it, in either order. Example: moments 20 and 60 with axial
                    // 3000 and 1000 at M30 = 30 give -2000*10/40 + 3000 = 2500.
                    for (int i1 = 0; i1 < Globals.InteractionPointNO - 1; i1++)
                    {
                        double Mm31 = Mom3Angle[i1] / 1000000, Mm32 = Mom3Angle[i1 + 1] / 1000000;
                        double PaL1 = PaLAngle[i1] / 1000, PaL12 = PaLAngle[i1 + 1] / 1000;
                        if ((Mm3 >= Mm31 & Mm3 <= Mm32) || (Mm3 <= Mm31 & Mm3 >= Mm32))
                        {
                            double a1 = Mm32 - Mm31, b1 = Mm3 - Mm31, c1 = PaL12 - PaL1;
                            NRx = c1 * b1 / a1 + PaL1;
                            break;
                        }
                    }
                    // The same interpolation at M20 on the alpha-direction curve gives NRy.
                    CalculateValuesAngle(alpha);
                    for (int i1 = 0; i1 < Globals.InteractionPointNO - 1; i1++)
                    {
                        double Mm21 = Mom2Angle[i1] / 1000000, Mm22 = Mom2Angle[i1 + 1] / 1000000;
                        double PaL1 = PaLAngle[i1] / 1000, PaL22 = PaLAngle[i1 + 1] / 1000;
                        if ((Mm2 >= Mm21 & Mm2 <= Mm22) || (Mm2 <= Mm21 & Mm2 >= Mm22))
                        {
                            double b1 = Mm22 - Mm21, b2 = Mm2 - Mm21, c1 = PaL22 - PaL1;
                            NRy = c1 * b2 / b1 + PaL1;
                            break;
                        }
                    }
                    // Zeros become a tiny number so the reciprocals below stay finite. An
                    // unmatched NRx or NRy then makes its reciprocal huge and the combined
                    // capacity nearly zero, so the layout passes only when P is about zero or
                    // less.
                    if (NRx == 0) NRx = 0.0000000000001;
                    if (NRy == 0) NRy = 0.0000000000001;
                    if (NR0 == 0) NR0 = 0.0000000000001;
                    // Reciprocal load check: 1/N = 1/NRx + 1/NRy - 1/NR0. Example: NRx 2000, NRy
                    // 2500 and NR0 4000 give 1/0.00065 = 1538.46, so P = 1500 is accepted and 1600
                    // moves on to a tighter spacing.
                    double NR5 = (1 / NRx) + (1 / NRy) - (1 / NR0);
                    double NR6 = 1 / NR5;
                    double Nnp = P;
                    if (Nnp <= NR6)
                    {
                        TheAngle = 0;
                        break;
                    }
                }
            }
            // Only the spacing is published here, and it is 0 after a failure.
            BarsDistance = l75;
        }
    }
}
