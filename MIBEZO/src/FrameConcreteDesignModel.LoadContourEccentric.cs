/*
 * Sizes steel for a rectangular concrete column under an axial force and two moments, and writes
 * the results into shared static fields of the partial class. FindReinforcement30 lays out a bar
 * cage at decreasing spacings and fills Globals.SectionBar for each trial. It keeps the first
 * layout whose interpolated capacities pass a biaxial power-law check, leaving the outcome in
 * BarsDistance, ReinforcementAmount and TheAngle. CalculateReinforcement instead scales a minimum
 * steel area in 5% steps until the reciprocal combination of the CheckRen and nForce capacities
 * reaches 0.97 × P, then turns that area into a bar count and spacing. FindRen solves one uniaxial
 * eccentric-compression case, leaving two steel areas in ass and ass1 and a coded result in
 * TheMessage1 and TheMessageint1.
 */
using System;
using Microsoft.Win32;
using System.Collections.Concurrent;
using System.Windows.Forms;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using ETABSv1;
using System.Management;
using System.Security.Policy;
using Microsoft.Win32.SafeHandles;

using MIBEZO;
using System.Security.Cryptography.X509Certificates;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    partial class FrameConcreteDesignModel
    {
        /// <summary>
        /// Searches bar spacings from the largest allowed down to
        /// Globals.MinimumSpacingOfReinforcing in steps of 1. ReinforcementAmount ends as −1 when
        /// the spacing drops below that minimum or the steel exceeds the maximum; otherwise it
        /// holds the area of the accepted or last tried layout.
        /// </summary>
        public static void FindReinforcement30()
        {

            // Arrays are used from index 1, so slot 0 stays unused. For each core corner 1..4, MX
            // and MY hold the sign that points from that corner into the section along x and y, so
            // one bar-offset formula serves all four corners.
            double[] x = new double[5];
            double[] y = new double[5];
            int[] MX = new int[5];
            int[] MY = new int[5];
            MX[1] = 1; MY[1] = -1;
            MX[2] = -1; MY[2] = -1;
            MX[3] = -1; MY[3] = 1;
            MX[4] = 1; MY[4] = 1;


            double BH = 0;
            int Z = 0;

            // RB and RH are the core width and height inside the covers: EDCoverR[2] and [4] come
            // off the width, [1] and [3] off the height. Example: width 300 with covers 40 and 40
            // gives RB = 220.
            double RB = WidthRec - EDCoverR[2] - EDCoverR[4];
            double RH = HeightRec - EDCoverR[1] - EDCoverR[3];

            // x0, y0 is the core centre, measured from outline corner 1 moved in by cover 4 along
            // x and down by cover 1 along y; the core corners below are rebuilt from it.
            double x0 = EDX1R[1] + EDCoverR[4] + RB / 2.0;
            double y0 = EDY1R[1] - EDCoverR[1] - RH / 2.0;

            int number = 4;

            // secCoor1 keeps the four outline corners divided by 1000, in the order of EDX1R/EDY1R
            // indices 1 to 4.
            secCoor1 = new double[number, 2];
            secCoor1[0, 0] = EDX1R[1] / 1000;
            secCoor1[0, 1] = EDY1R[1] / 1000;
            secCoor1[1, 0] = EDX1R[2] / 1000; ;
            secCoor1[1, 1] = EDY1R[2] / 1000;
            secCoor1[2, 0] = EDX1R[3] / 1000;
            secCoor1[2, 1] = EDY1R[3] / 1000;
            secCoor1[3, 0] = EDX1R[4] / 1000;
            secCoor1[3, 1] = EDY1R[4] / 1000;

            // Core corner 1 has the smaller x and larger y, and the corners go clockwise from
            // there. Side i runs from corner i toward corner i+1, which matches the MX/MY signs.
            x[1] = x0 - RB / 2.0; y[1] = y0 + RH / 2.0;
            x[2] = x0 + RB / 2.0; y[2] = y0 + RH / 2.0;
            x[3] = x0 + RB / 2.0; y[3] = y0 - RH / 2.0;
            x[4] = x0 - RB / 2.0; y[4] = y0 - RH / 2.0;
            // mn and mx are the limits on total bar area, taken as fractions of the gross section.
            double mn = Globals.MinimumRatioOfReinforcing * WidthRec * HeightRec;
            double mx = Globals.MaximumRatioOfReinforcing * WidthRec * HeightRec;

            // The starting spacing is the smaller core dimension truncated to an integer, capped
            // by BarMaxDis only when BarMaxDis is positive. Example: RB 220, RH 420 and BarMaxDis
            // 200 give 200.
            int NMaxDis = (int)RB;
            if (NMaxDis > RH) NMaxDis = (int)RH;
            if (BarMaxDis > 0)
            {
                if (NMaxDis > BarMaxDis) NMaxDis = (int)BarMaxDis;
            }
            double AbsM20 = Math.Abs(M20);
            double AbsM30 = Math.Abs(M30);
            double NQ = 0;

            // Each pass lowers the spacing by 1, so each pass can only add bars. The loop breaks
            // on success, on a spacing below the minimum, on too much steel, or on zero moments;
            // otherwise it runs out at NM = 0 and keeps the last layout.
            for (int NM = NMaxDis; NM > 0; NM--)
            {
                if (NM < Globals.MinimumSpacingOfReinforcing)
                {
                    ReinforcementAmount = -1;
                    break;
                }
                NQ = NM;
                for (int i = 1; i <= 4; i++)
                {
                    if (i == 1 | i == 3) BH = RB;
                    if (i == 2 | i == 4) BH = RH;
                    // Intermediate bars per side are the clear length between ties divided by the
                    // spacing, rounded up, minus one. Example: BH 400, TIEDR 10 and spacing 150
                    // give ceil(380 / 150) − 1 = 2.
                    EDBarsNumbers[i] = Convert.ToInt32(Math.Ceiling((BH - 2 * TIEDR) / NQ)) - 1;
                }
                // Four corner bars are added to the side counts; the bar arrays are 1-based, hence
                // the extra slot.
                int TotalNumber = EDBarsNumbers[1] + EDBarsNumbers[2] + EDBarsNumbers[3] + EDBarsNumbers[4] + 4;
                double[] Bars2X = new double[TotalNumber + 1];
                double[] Bars2Y = new double[TotalNumber + 1];
                int[] Bars2R = new int[TotalNumber + 1];
                int[] Bars2M = new int[TotalNumber + 1];
                // Z counts the bars placed so far and ends as the total; it restarts for every
                // trial spacing.
                Z = 0;
                for (int i = 1; i <= 4; i++)
                {
                    int CY = 0;
                    int CX = 0;
                    if (i == 1 | i == 3)
                    {
                        BH = RB; CY = 1; CX = 0;
                    }
                    if (i == 2 | i == 4)
                    {
                        BH = RH; CY = 0; CX = 1;
                    }
                    int Num = EDBarsNumbers[i];
                    // GBH is the equal pitch that fits Num bars between the ties, not the trial
                    // spacing itself. Example: a clear length of 380 with 2 bars gives 126.667.
                    double GBH = Math.Round((BH - 2 * TIEDR) / (Num + 1), 3);
                    for (int j = 1; j <= Num; j++)
                    {
                        Z++;
                        // Each bar starts at core corner i and moves j pitches along the side (CY
                        // selects x for sides 1 and 3, CX selects y for sides 2 and 4). It is
                        // pushed inward by TIEDR in both directions and, across the side, by a
                        // further half bar diameter.
                        Bars2X[Z] = Math.Round(x[i] + CY * MX[i] * (j * GBH) + MX[i] * TIEDR + CX * MX[i] * (BarDR / 2.0)
                                    , 3);
                        Bars2Y[Z] = Math.Round(y[i] + CX * MY[i] * (j * GBH) + MY[i] * TIEDR + CY * MY[i] * (BarDR / 2.0)
                                    , 3);
                        Bars2R[Z] = (int)BarDR;
                        Bars2M[Z] = SteelMaterialID;
                    }
                }

                // Corner bars are placed from the outline corners EDX1R/EDY1R rather than the core
                // corners. Each is moved inward by its two adjoining covers, the tie diameter and
                // half of BarDRCorner, so its diameter can differ from that of the side bars.
                for (int i = 1; i <= 4; i++)
                {
                    Z++;
                    if (i == 1)//Right Top
                    {
                        Bars2X[Z] = Math.Round(EDX1R[1] + MX[i] * (BarDRCorner / 2.0) + MX[i] * TIEDR + MX[i] * EDCoverR[4]
                            , 3);
                        Bars2Y[Z] = Math.Round(EDY1R[1] + MY[i] * (BarDRCorner / 2.0) + MY[i] * TIEDR + MY[i] * EDCoverR[1]
                            , 3);
                    }
                    if (i == 2)//Left Top
                    {
                        Bars2X[Z] = Math.Round(EDX1R[2] + MX[i] * (BarDRCorner / 2.0) + MX[i] * TIEDR + MX[i] * EDCoverR[2]
                            , 3);
                        Bars2Y[Z] = Math.Round(EDY1R[2] + MY[i] * (BarDRCorner / 2.0) + MY[i] * TIEDR + MY[i] * EDCoverR[1]
                            , 3);
                    }
                    if (i == 3)//Left Bottom
                    {
                        Bars2X[Z] = Math.Round(EDX1R[3] + MX[i] * (BarDRCorner / 2.0) + MX[i] * TIEDR + MX[i] * EDCoverR[2]
                            , 3);
                        Bars2Y[Z] = Math.Round(EDY1R[3] + MY[i] * (BarDRCorner / 2.0) + MY[i] * TIEDR + MY[i] * EDCoverR[3]
                            , 3);
                    }
                    if (i == 4)//Right Bottom
                    {
                        Bars2X[Z] = Math.Round(EDX1R[4] + MX[i] * (BarDRCorner / 2.0) + MX[i] * TIEDR + MX[i] * EDCoverR[4]
                            , 3);
                        Bars2Y[Z] = Math.Round(EDY1R[4] + MY[i] * (BarDRCorner / 2.0) + MY[i] * TIEDR + MY[i] * EDCoverR[3]
                            , 3);
                    }
                    Bars2R[Z] = (int)BarDRCorner;
                    Bars2M[Z] = SteelMaterialID;
                }

                // Globals.SectionBar is rebuilt for every trial spacing with the columns index,
                // diameter, x, y, area, yield strength and elastic modulus. A material ID that is
                // not found puts 0 in the last two columns.
                Globals.SectionBarsNumber = Z;
                Globals.SectionBar = new double[Globals.SectionBarsNumber, 7];
                ReinforcementAmount = 0;
                for (int j = 0; j < Globals.SectionBarsNumber; j++)
                {
                    Globals.SectionBar[j, 0] = j;
                    Globals.SectionBar[j, 1] = Bars2R[j + 1];
                    Globals.SectionBar[j, 2] = Bars2X[j + 1];
                    Globals.SectionBar[j, 3] = Bars2Y[j + 1];
                    // Bar area comes from the diameter; for example, 16 gives 201.06.
                    Globals.SectionBar[j, 4] = Math.Pow(Globals.SectionBar[j, 1], 2) * Math.PI / 4.0;
                    StructuralMaterial material6;
                    Globals.SectionBar[j, 5] = MaterialStoreAccess.TryGetMaterial(Bars2M[j + 1], out material6) && material6 != null
                            ? material6.MinYeildFy
                            : 0.0;
                    StructuralMaterial material7;
                    Globals.SectionBar[j, 6] = MaterialStoreAccess.TryGetMaterial(Bars2M[j + 1], out material7) && material7 != null
                            ? material7.Elastisity
                            : 0.0;
                    ReinforcementAmount += Globals.SectionBar[j, 4];
                }
                // Smaller spacings only add bars, so once the total area is above the maximum no
                // later pass can fall back under it, and the search stops with −1.
                if (ReinforcementAmount > mx)
                {
                    ReinforcementAmount = -1;
                    break;
                }
                // Too little steel moves on to the next, smaller spacing, which adds bars.
                if (ReinforcementAmount < mn) continue;
                double M22 = 0;
                double M33 = 0;
                double PP = P;
                // Pal and Mom are 1-based copies of the interaction curve, with
                // Globals.InteractionPointNO points each.
                int NO = Globals.InteractionPointNO;
                double[] Pal = new double[NO + 1];
                double[] Mom = new double[NO + 1];
                int[] EE = new int[3];
                EE[1] = 0; EE[2] = 0;
                double ratio = WidthRec / HeightRec;

                //بالنسبة للعزم الحول محور الصغير / العرض
                CalculateValuesAngle(Math.PI / 2.0);
                // PaLA and PaLB are the first and last axial values of the curve read at angle
                // π/2, divided by 1000. The interpolation below expects the curve to run from PaLA
                // down to PaLB.
                double PaLA = PaLAngle[0] / 1000.0;//ماقيمة قوى الضغط الحدية
                double PaLB = PaLAngle[Globals.InteractionPointNO - 1] / 1000.0;

                // An axial load outside that range cannot be checked on this curve, so the next,
                // denser layout is tried.
                if (PP > PaLA | PP < PaLB) continue;
                // With both moments zero, an axial load inside the range is enough and the current
                // layout is kept.
                if (AbsM20 == 0 & AbsM30 == 0) break;
                // beta is the exponent of the biaxial check. It is linear in PP / PaLA and clamped
                // to 1..2; the 0.106 and 0.459 limits are where that line reaches 1 and 2.
                // Example: PP = 0.3 PaLA gives 0.7 + 1.7 × 0.3 / 0.6 = 1.55.
                double beta = 0.7 + 1.7 * PP / (0.6 * PaLA);
                if (PP < (0.106 * PaLA)) beta = 1;
                if (PP > (0.459 * PaLA)) beta = 2;
                if (beta < 1) beta = 1;
                if (beta > 2) beta = 2;
                // The curve is loaded into arrays starting at 1. Moments are divided by 1e6 and
                // forces by 1e3, both rounded to 2 decimals. All NO points are copied, so the
                // pair test can read up to Pal[NO] and Mom[NO].
                for (int i = 1; i <= NO; i++)
                {
                    Mom[i] = Math.Round(Mom2Angle[i - 1] / 1000000.0, 2)
                        ;
                    Pal[i] = Math.Round(PaLAngle[i - 1] / 1000.0, 2)
                        ;
                }
                // Linear interpolation on the first segment that brackets PP, with Pal decreasing
                // along the curve. Example: Pal 1000 and 800, Mom 100 and 150, PP 900 give M22 =
                // −50 × 100 / 200 + 150 = 125. With no bracketing segment M22 stays 0.
                for (int i = 1; i < NO; i++)
                {
                    if (PP <= Pal[i] & PP >= Pal[i + 1])
                    {
                        double m1 = Pal[i] - Pal[i + 1];
                        double m2 = PP - Pal[i + 1];
                        double m3 = Mom[i] - Mom[i + 1];
                        M22 = m3 * m2 / m1 + Mom[i + 1];
                        break;
                    }
                }
                //بالنسبة للعزم الحول المحور الكبير / الارتفاع
                CalculateValuesAngle(0);
                for (int i = 1; i <= NO; i++)
                {
                    Mom[i] = Math.Round(Mom3Angle[i - 1] / 1000000.0, 2)
                        ;
                    Pal[i] = Math.Round(PaLAngle[i - 1] / 1000.0, 2);
                }
                // The same interpolation gives the major-axis capacity M33 from the curve read at
                // angle 0.
                for (int i = 1; i < NO; i++)
                {
                    if (PP <= Pal[i] & PP >= Pal[i + 1])
                    {
                        double m1 = Pal[i] - Pal[i + 1];
                        double m2 = PP - Pal[i + 1];
                        double m3 = Mom[i] - Mom[i + 1];
                        M33 = m3 * m2 / m1 + Mom[i + 1];
                        break;
                    }
                }
                // Biaxial check: (|M30| / M33)^beta + (|M20| / M22)^beta must not exceed 1. A zero
                // capacity adds nothing to the sum, and with both zero the next spacing is tried.
                // Example: 60/120 and 40/100 with beta 1.5 give 0.354 + 0.253 = 0.607, so the
                // layout is accepted.
                double P22 = 0;
                double P33 = 0;
                if (M33 != 0) P22 = Math.Pow(AbsM30 / M33, beta);
                if (M22 != 0) P33 = Math.Pow(AbsM20 / M22, beta);
                if (M33 == 0 & M22 == 0) continue;
                if (P22 + P33 <= 1) break;

            }

            // TheAngle is moved into the quadrant given by the signs of M20 and M30. Example: 30
            // with both moments negative becomes 210. A zero moment leaves the angle unchanged.
            if ((M20 > 0) & (M30 < 0)) TheAngle = 180 - TheAngle;
            if ((M20 < 0) & (M30 < 0)) TheAngle = TheAngle + 180;
            if ((M20 < 0) & (M30 > 0)) TheAngle = 360 - TheAngle;
            // BarsDistance takes the last spacing that reached the layout step; it stays 0 when
            // the loop never ran.
            BarsDistance = NQ;

        }

        /// <summary>
        /// Sizes steel by scaling a perimeter-distributed minimum area until the combined capacity
        /// is enough, then turns that area into a count of BarDR bars. ReinforcementAmount is set
        /// to −1 when the scaled area reaches RatioMax first.
        /// </summary>
        public static void CalculateReinforcement()
        {
            // Mu and Nu hold M20 and M30 multiplied by 1e6; Nu goes to the X case and Mu to the Y
            // case below. Nus and Nmt are both P × 1000.
            double Mu = M20 * Math.Pow(10, 6);
            double Nu = M30 * Math.Pow(10, 6);
            int ClassDesign = 3;
            int Form1o = 1;//Shear No-sway//Shear Sway
            double FIB = 1;
            double Nus = P * 1000;
            double Nmt = P * 1000;
            double ea1 = EDCoverR[1];//top
            double ea2 = EDCoverR[2];
            double ea3 = EDCoverR[3];
            double ea4 = EDCoverR[4];//right
            double Gc;
            StructuralMaterial material8;
            // Each material property falls back to 0 when the ID is not found.
            Gc = MaterialStoreAccess.TryGetMaterial(ConcreteMaterial, out material8) && material8 != null
                    ? material8.fc
                    : 0.0;
            double GS;
            StructuralMaterial material9;
            GS = MaterialStoreAccess.TryGetMaterial(SteelMaterialID, out material9) && material9 != null
                    ? material9.MinYeildFy
                    : 0.0;
            double GS2;
            StructuralMaterial material10;
            GS2 = MaterialStoreAccess.TryGetMaterial(SteelMaterial2ID, out material10) && material10 != null
                    ? material10.MinYeildFy
                    : 0.0;
            double Lo = 0;
            double ds = 0;

            double E = 0.05;
            double TryF = 1;

            double RatioMax = Globals.MaximumRatioOfReinforcing * HeightRec * WidthRec;
            double RatioMin = Globals.MinimumRatioOfReinforcing * HeightRec * WidthRec;
            // A zero minimum ratio is replaced by 0.002 of the gross area.
            if (RatioMin == 0) RatioMin = 0.002 * HeightRec * WidthRec;//لايوجد لياضع نفس المحسوب في الطرف الثاني
            double Perimeter = 2 * (HeightRec + WidthRec);
            // The minimum area is shared among the four faces in proportion to their length, two
            // faces per direction, so NTotalRatio equals RatioMin. Example: a 300 × 500 section
            // with RatioMin 300 gives perimeter 1600, Ratio1 56.25, Ratio2 93.75 and a total of
            // 300.
            double Ratio1 = RatioMin * WidthRec / Perimeter;
            double AbsRatio1 = Ratio1;
            double Ratio2 = RatioMin * HeightRec / Perimeter;
            double AbsRatio2 = Ratio2;
            double NTotalRatio = Ratio1 + AbsRatio1 + Ratio2 + AbsRatio2;

            // Each pass multiplies all four face areas by TryF, which starts at 1 and grows by E =
            // 0.05 per pass.
            while (true)
            {
                double b;
                double h;
                double d;
                double d2;

                //X Max Positive From Compression 
                b = WidthRec;
                // X direction: the full width and height, with covers 1 and 3 as the two steel
                // depths. ass and ass1 are set just before CheckRen and NR is read just after, so
                // these shared fields carry the inputs and the result of that call.
                h = HeightRec;
                d = ea1;
                d2 = ea3;
                Lo = ds;
                AS1 = Ratio1 * TryF;
                AS2 = AbsRatio1 * TryF;
                ass = AS1;
                ass1 = AS2;
                CheckRen(Nu, Nus, Nmt, ds, h, b, d, d2, Lo, Gc, GS, GS2, FIB, ClassDesign, Form1o);
                NRx = NR;


                //X Max Negative From Compression 

                //Y
                b = HeightRec;
                // The Y direction swaps width and height and uses covers 4 and 2.
                h = WidthRec;
                d = ea4;
                d2 = ea2;
                Lo = ds;
                AS3 = Ratio2 * TryF;
                AS4 = AbsRatio2 * TryF;
                ass = AS3;
                ass1 = AS4;
                CheckRen(Mu, Nus, Nmt, ds, h, b, d, d2, Lo, Gc, GS, GS2, FIB, ClassDesign, Form1o);
                NRy = NR;

                //Zero Loading
                double AS = AS1 + AS2 + AS3 + AS4;
                // NR0 is the capacity of the total steel with no moment, taken from nForce.
                h = HeightRec;
                b = WidthRec;
                nForce(AS, Nus, h, b, Lo, Gc, GS);
                NR0 = NR;

                ReinforcementAmount = AS1 + AS2 + AS3 + AS4;

                // A zero capacity is replaced by 1e-12 so the reciprocals below stay finite; such
                // a tiny capacity drives Nd close to zero.
                if (NRx == 0) NRx = 0.000000000001;
                if (NRy == 0) NRy = 0.000000000001;
                if (NR0 == 0) NR0 = 0.000000000001;
                double N1 = 1 / NRx + 1 / NRy - 1 / NR0;
                // Nd combines the three capacities in reciprocal form, 1/Nd = 1/NRx + 1/NRy −
                // 1/NR0. Example: NRx 2000, NRy 2500 and NR0 4000 give 0.0005 + 0.0004 − 0.00025 =
                // 0.00065, so Nd ≈ 1538.5.
                double Nd = 1 / (1 / NRx + 1 / NRy - 1 / NR0);

                // BCapl works out to 0.97 × P, because Nus is P × 1000.
                double BCapl = 0.97 * Nus / 1000;

                int KL = 0;
                // While the demand exceeds Nd the area is raised. Once TryF × NTotalRatio reaches
                // RatioMax the search stops with −1 and leaves BarsDistance and BarsNumberGet
                // unchanged.
                if (BCapl > Nd & KL == 0)
                {
                    TryF = TryF + E;
                    if (TryF * NTotalRatio < RatioMax) continue;
                    ReinforcementAmount = -1;
                }
                else
                {
                    // Example: an area of 1300 with BarDR 16 (201.06 each) needs ceil(6.47) = 7
                    // bars, and a 300 × 500 section then gives a spacing of 1600 / 7 = 228.57.
                    double CBars = Math.PI * BarDR * BarDR / 4.0;
                    // The bar count is rounded up to a whole number. Spacing is the gross perimeter
                    // divided by the count. Zero bars gives an infinite or undefined spacing.
                    int CBarsNumber = (int)Math.Ceiling(ReinforcementAmount / CBars);

                    BarsDistance = Math.Round(2.0 * (WidthRec + HeightRec) / CBarsNumber, 2);
                    BarsNumberGet = CBarsNumber;
                }
                break;
            }

        }

        /// <summary>
        /// Designs one rectangular section for axial force nu at eccentricity mu / nu. It adds the
        /// extra and slenderness eccentricities, solves for the relative compression depth z2 by a
        /// quadratic, a closed form or a cubic, then checks the steel ratio. p sets ass1 relative
        /// to ass, with p = 0 and p = 1 taking their own branches.
        /// </summary>
        public static void FindRen(double mu, double nu, double nd, double ea1, double h, double b, double a, double aa, double L0, double fc, double fy,
                                    double fy1, double p, int Form1o, int Form1o2)
        {
            // step drives the stages after the first solve: StepCubic re-solves for z2, the two
            // check stages test the steel ratio, and StepMinimum replaces the areas with minimum
            // steel. The stages run in this order, so a check can still fall through to
            // StepMinimum.
            const int StepDone = 0;
            const int StepCubic = 1;
            const int StepMinimum = 2;
            const int StepLargeCheck = 3;
            const int StepSmallCheck = 4;

            // Beta is the exponent used for cube roots in the cubic solution.
            double Beta = 0.3333333333333333;
            double GP = 0;

            double R = 0;
            double R1 = 0;
            int K = 0;
            int KK = 0;
            int KKK = 0;
            int KKK1 = 0;
            int KL = 0;

            int TC1 = 1;

            ass = 0;
            ass1 = 0;

            // d is the effective depth down to the steel that sits at distance a from the far
            // face.
            double d = h - a;

            // e is the first-order eccentricity; a nu of 0 makes it infinite in double arithmetic.
            double e = mu / nu;
            double EQ = 0;
            double EK;
            double Z;
            double M;
            double M1;
            double p1;
            double DD;
            double z1;
            double z2 = 0;
            double R4;
            double a1;
            double b1;
            int step = StepDone;

            //**********************************************
            //design the section for compression
            //**********************************************
            if (Form1o == 3)
            {
                // Form1o 3 takes the largest of 25, h/20 and L0/250 and adds ea1. Form1o 4 drops
                // the h/20 term, Form1o 5 uses ea1 alone, and any other value leaves EQ at 0.
                // Example: h 600 and L0 4000 give max(25, 30, 16) = 30, plus ea1.
                double ES = 25;
                if ((h / 20.0) > ES) ES = h / 20.0;
                if ((L0 / 250.0) > ES) ES = L0 / 250.0;
                EQ = ES + ea1;
            }
            if (Form1o == 4)
            {
                double ES = 25;
                if ((L0 / 250.0) > ES) ES = L0 / 250.0;
                EQ = ES + ea1;
            }
            if (Form1o == 5)
            {
                EQ = ea1;
            }
            EK = 0;


            if (Form1o == 3 | Form1o == 4)
            {
                // FF is L0 over h / √12, the radius of gyration of a rectangle, and a slenderness
                // eccentricity is added only above 40. Example: L0 6000 and h 400 give FF ≈ 51.96
                // and FF² ≈ 2700, so ED = 2700 × 400 × bt / 15000 = 72 × bt.
                double FF = L0 * Math.Sqrt(12.0) / h;
                if (FF > 40)
                {
                    double bt = 0;
                    if (Form1o2 == 2)
                    {
                        // bt grows with nd / nu; Form1o2 = 2 doubles that term.
                        bt = 1 + 2 * nd / (3 * nu);
                    }
                    else
                    {
                        bt = 1 + 1 * nd / (3 * nu);
                    }
                    EK = FF * FF * (h + e + EQ) * bt / 30000.0;
                    double ED = FF * FF * h * bt / 15000.0;
                    if (EK < ED) EK = ED;

                }
            }
            // HB sums the first-order, extra and slenderness eccentricities. Cd then measures the
            // eccentricity from the steel at depth d, adding h/2 − a.
            double HB = e + EQ + EK;

            double Cd = HB + 0.5 * h - a;

            // CQ falls from 0.9 to 0.7 as the axial ratio nu / (0.85·fc·h·b) rises from 0.1 to
            // 0.5. Example: a ratio of 0.3 gives 0.9 − 0.1 = 0.8.
            double CQ = 0.9 - 0.5 * (nu / (0.85 * fc * h * b) - 0.1);
            if (CQ > 0.9) CQ = 0.9;
            if (CQ < 0.7) CQ = 0.7;


            // wb is the upper limit that z2 is tested against. Example: fy 420 gives 535.5 / 1050
            // = 0.51. The later stress expression (535.5 − 630·z2) / z2 equals fy exactly at z2 =
            // wb.
            double wb = 535.5 / (630 + fy);
            // In the unsymmetric case, z2 is a root of the quadratic M1·z² + M·z + Z = 0, whose
            // discriminant is p1.
            if (p != 1 & p != 0)
            {
                //*********************************************
                //             unsymmetric reenforcement
                // p<>1
                //*********************************************
                Z = nu * (fy1 * p - Cd * fy1 * p + Cd * fy);
                M = 0.85 * CQ * fc * b * d * (d * (fy1 * p - fy) - fy1 * p);
                M1 = -0.425 * fc * b * d * d * CQ * (fy1 * p - fy);
                p1 = M * M - 4 * M1 * Z;
                DD = 0;
                z1 = 0;
                z2 = 0;
                if (p1 >= 0)
                {
                    DD = (-M - Math.Sqrt(p1)) / (2 * M1);
                    z1 = (-M + Math.Sqrt(p1)) / (2 * M1);
                }
                // With no real root, both roots negative, or both roots above wb, the cubic stage
                // is used instead.
                if (p1 < 0 | (DD < 0 & z1 < 0) | (DD > wb & z1 > wb))
                {
                    step = StepCubic;
                }
                else
                {
                    // A single positive root is taken, two roots inside (0, wb) are averaged, and
                    // a root below wb is preferred over one above it. A root exactly at 0 or wb
                    // matches none of these tests and leaves z2 at 0.
                    if (DD > 0 & z1 < 0)
                    {
                        z2 = DD;
                    }
                    if (DD < 0 & z1 > 0)
                    {
                        z2 = z1;
                    }
                    if (DD < wb & z1 < wb & DD > 0 & z1 > 0)
                    {
                        z2 = (DD + z1) / 2.0;
                    }
                    if (DD > wb & z1 < wb & z1 > 0)
                    {
                        z2 = z1;
                    }
                    if (DD < wb & z1 > wb & DD > 0)
                    {
                        z2 = DD;
                    }

                    if (z2 > wb)
                    {
                        step = StepCubic;
                    }
                    else
                    {
                        // ass is the compression block 0.85·fc·b·d·z2 minus nu, divided by fy,
                        // with both terms scaled by CQ. A result of zero or below sends the design
                        // to minimum steel.
                        ass = (CQ * 0.85 * fc * b * d * z2 - nu) / (CQ * fy);
                        ass1 = p * ass;
                        K = 1;
                        if (ass > 0)
                        {
                            step = StepLargeCheck;
                        }
                        else
                        {
                            step = StepMinimum;
                        }
                    }
                }
            }
            else if (p == 0)
            {
                // For p = 0, the limiting depth wb is tried first, and moments about the tension
                // steel give ass1 over the lever arm d − aa.
                z2 = wb;
                ass1 = (nu * Cd - CQ * 0.85 * fc * b * d * d * wb * (1 - 0.5 * wb)) / (CQ * fy1 * (d - aa));
                if (ass1 > 0)
                {
                    ass = 0.85 * fc * b * d * wb / fy + fy1 * ass1 / fy - nu / (CQ * fy);
                    // A negative ass, or one not larger than ass1, sets KK and leaves step at
                    // StepDone, so no check stage runs.
                    if (ass < 0)
                    {
                        KK = 1;
                    }
                    else if (ass > ass1)
                    {
                        K = 1;
                        step = StepLargeCheck;
                    }
                    else
                    {
                        KK = 1;
                    }
                }
                else
                {
                    // Without compression steel, Z is the relative moment, and z2 solves z2·(1 −
                    // z2/2) = Z, which has a real root only for Z ≤ 0.5. Example: Z = 0.32 gives 1
                    // − √0.36 = 0.4.
                    Z = nu * Cd / (0.85 * fc * CQ * b * d * d);
                    if (Z > 0.5)
                    {
                        KK = 1;
                    }
                    else
                    {
                        z2 = 1 - Math.Sqrt(1 - 2 * Z);
                        if (z2 > wb)
                        {
                            K = 1;
                            step = StepCubic;
                        }
                        else
                        {
                            ass = (0.85 * CQ * fc * b * d * z2 - nu) / (CQ * fy);
                            ass1 = ass / 6.0;
                            K = 1;
                            if (ass > 0)
                            {
                                ass1 = ass / 6.0;
                                step = StepLargeCheck;
                            }
                            else
                            {
                                step = StepMinimum;
                            }
                        }
                    }
                }
            }
            else
            {
                //**********************************************
                //         symmetric reenforcement
                //**********************************************
                z2 = nu / (0.85 * CQ * fc * b * d);
                // In the symmetric case, z2 comes from the axial force alone. Below 2·aa/d the
                // compression-steel term is dropped and the single-steel solution from Z is used
                // instead.
                if (z2 > wb)
                {
                    step = StepCubic;
                }
                else if (z2 > 2 * aa / d)
                {
                    // With ass equal to ass1, moments about the tension steel give the area
                    // directly.
                    ass1 = (nu * Cd - CQ * 0.85 * fc * b * d * d * z2 * (1 - 0.5 * z2)) / (CQ * fy1 * (d - aa));
                    ass = ass1;
                    K = 1;
                    step = StepLargeCheck;
                }
                else
                {
                    Z = nu * Cd / (CQ * 0.85 * fc * b * d * d);
                    if (Z > 0.5)
                    {
                        step = StepCubic;
                    }
                    else
                    {
                        z2 = 1 - System.Math.Sqrt(1 - 2 * Z);
                        if (z2 > wb)
                        {
                            step = StepCubic;
                        }
                        else
                        {
                            ass = 0.85 * fc * b * d * z2 / fy - nu / (CQ * fy);
                            ass1 = ass;
                            K = 1;
                            if (ass > 0)
                            {
                                ass1 = ass;
                                step = StepLargeCheck;
                            }
                            else
                            {
                                step = StepMinimum;
                            }
                        }
                    }
                }
            }

            if (step == StepCubic)
            {
                //**********************************************
                //     increase section redesign a1 , zb to -> Z16 - Z17 - Z18
                //**********************************************
                step = StepDone;
                // The cubic stage solves P0·y³ + P1·y² + P2·y + P3 = 0 for y = z2 by Cardano's
                // method, where CP and CR are the depressed-cubic coefficients and CD is its
                // discriminant. step was reset just above, so only the cubic result decides the
                // next stage.
                double S1 = p * fy1 * (d - aa);
                double S2 = CQ * 0.85 * fc * b * d * d;
                double S3 = S2 / d;
                double S4 = p * fy1 + 630;
                Z = 535.5 * nu * Cd;
                M = nu * S1 - 535.5 * S2 - nu * Cd * S4;
                M1 = S2 * S4 + 267.75 * S2 - S3 * S1;
                double P0 = -0.5 * S2 * S4;
                double P1 = M1;
                double P2 = M;
                double P3 = Z;

                double Y1 = 0;
                double Y2 = 0;
                double Y3 = 0;
                double CP = (3 * P2 / P0 - System.Math.Pow(P1, 2) / System.Math.Pow(P0, 2)) / 3.0;
                double CR = (2 * System.Math.Pow(P1, 3) / System.Math.Pow(P0, 3) - 9 * P1 * P2 / System.Math.Pow(P0, 2) + 27 * P3 / P0) / 27.0;
                double CD = System.Math.Pow(CR, 2) / 4.0 + System.Math.Pow(CP, 3) / 27.0;
                // CD ≤ 0 gives three real roots, found from the angle Theta; a zero CR or CP skips
                // this block.
                if (CD <= 0 & CR != 0 & CP != 0)
                {
                    double T1 = System.Math.Sqrt(System.Math.Pow(CR, 2) / 4.0 - CD);
                    double T2 = System.Math.Pow(T1, Beta);
                    double T3 = System.Math.Sqrt(1 / System.Math.Pow(-(CR / (2 * T1)), 2) - 1);
                    double Theta = System.Math.Atan(T3);
                    if (CR > 0) Theta = System.Math.PI - Theta;
                    double T4 = T2 * -1;
                    a1 = System.Math.Cos(Theta / 3.0);
                    b1 = System.Math.Sqrt(3.0) * System.Math.Sin(Theta / 3.0);
                    double T5 = P1 / (3 * P0) * -1;
                    Y1 = 2 * T2 * System.Math.Cos(Theta / 3.0) - P1 / (3 * P0);
                    Y2 = T4 * (a1 + b1) + T5;
                    Y3 = T4 * (a1 - b1) + T5;
                }
                // For a single real root: Math.Pow returns NaN for a negative base with a
                // fractional exponent, so cube roots of negative values are taken on the magnitude
                // and then negated. All three Y receive the same root.
                if (CD > 0)
                {
                    double U1 = -(CR / 2.0) + System.Math.Sqrt(CD);
                    double U2 = 0;
                    if (U1 > 0)
                    {
                        U2 = System.Math.Pow(U1, Beta);
                    }
                    else
                    {
                        U2 = System.Math.Pow(System.Math.Abs(U1), Beta);
                        U2 = -U2;
                    }
                    double U3 = -(CR / 2.0) - System.Math.Sqrt(CD);
                    double U4 = 0;
                    if (U3 > 0)
                    {
                        U4 = System.Math.Pow(U3, Beta);
                    }
                    else
                    {
                        U4 = System.Math.Pow(System.Math.Abs(U3), Beta);
                        U4 = -U4;
                    }
                    Y1 = U2 + U4 - P1 / (3 * P0);
                    Y2 = U2 + U4 - P1 / (3 * P0);
                    Y3 = U2 + U4 - P1 / (3 * P0);
                }

                if (CD == 0 & CR == 0 & CP == 0)
                {
                    Y1 = System.Math.Pow(P3 / P0, Beta) - 1;
                    Y2 = System.Math.Pow(P3 / P0, Beta) - 1;
                    Y3 = System.Math.Pow(P3 / P0, Beta) - 1;
                }
                // Roots above wb are averaged into z2, and roots below wb are ignored.
                if (Y1 > wb & Y2 > wb & Y3 > wb) z2 = (Y1 + Y2 + Y3) / 3.0;
                if (Y1 > wb & Y2 > wb & Y3 < wb) z2 = (Y1 + Y2) / 2.0;
                if (Y1 > wb & Y2 < wb & Y3 < wb) z2 = Y1;
                if (Y1 < wb & Y2 > wb & Y3 < wb) z2 = Y2;
                if (Y1 < wb & Y2 < wb & Y3 > wb) z2 = Y3;
                if (Y1 < wb & Y2 > wb & Y3 > wb) z2 = (Y3 + Y2) / 2.0;
                if (Y1 > wb & Y2 < wb & Y3 > wb) z2 = (Y1 + Y3) / 2.0;

                //***** IF FAILED 
                if (Y1 < wb & Y2 < wb & Y3 < wb)
                {
                    // With no root above wb, the section is flagged as too small, and ass and ass1
                    // keep whatever the first pass left in them.
                    KKK1 = 1;
                }
                else
                {
                    // The steel stress equals fy at z2 = wb and falls as z2 grows, so, for fy
                    // below 630, its magnitude exceeds fy only past z2 = 535.5 / (630 − fy).
                    // Example: fy 420 gives a limit of 2.55.
                    double SteelStress = (535.5 - 630.0 * z2) / z2;
                    if (System.Math.Abs(SteelStress) > fy)
                    {
                        KL = 1;
                    }
                    else
                    {
                        // ass follows from force equilibrium that includes the stressed-steel
                        // term; ass1 = p × ass, so with p = 0 no second area is kept here.
                        ass = (nu * z2 - 0.85 * CQ * fc * b * d * z2 * z2) / (CQ * (fy1 * p * z2 - 535.5 + 630 * z2));
                        ass1 = p * ass;
                        KKK1 = 2;
                        if (ass > 0)
                        {
                            step = StepSmallCheck;
                        }
                        else
                        {
                            step = StepMinimum;
                        }
                    }
                }
            }

            // R is 0.85·fc·wb / fy, and GP is 0.9 / fy without slenderness or
            // Globals.MinimumRatioOfReinforcing with it. A ratio ass/(b·d) below GP falls to
            // minimum steel; above 0.75·R sets KKK, otherwise TC1 becomes 2. Example: fc 30, fy
            // 420 and wb 0.51 give R ≈ 0.0310 and 0.75·R ≈ 0.0232.
            if (step == StepLargeCheck)
            {
                R = 0.85 * fc * wb / fy;
                if (EK == 0)
                {
                    GP = 0.9 / fy;
                }
                else
                {
                    GP = Globals.MinimumRatioOfReinforcing;
                }
                R4 = ass / (b * d);
                if (R4 < GP)
                {
                    step = StepMinimum;
                }
                else
                {
                    if (R4 > 0.75 * R)
                    {
                        KKK = 1;
                    }
                    else
                    {
                        TC1 = 2;
                    }
                    R1 = 0.75 * R;
                }
            }

            // After the cubic, the same rule applies with an upper limit of 1.5·R instead of
            // 0.75·R.
            if (step == StepSmallCheck)
            {
                R = 0.85 * fc * wb / fy;
                if (EK == 0)
                {
                    GP = 0.9 / fy;
                }
                else
                {
                    GP = Globals.MinimumRatioOfReinforcing;
                }
                R4 = ass / (b * d);
                if (R4 < GP)
                {
                    step = StepMinimum;
                }
                else
                {
                    if (R4 > 1.5 * R)
                    {
                        KKK = 1;
                    }
                    else
                    {
                        TC1 = 2;
                    }
                    R = 0.85 * fc * wb / fy;
                    R1 = 1.5 * R;
                }
            }

            // Minimum steel: ass is (0.9 / fy)·b·d without slenderness and 0.003·b·d with it; ass1
            // follows p, or is ass/6 when p is 0. Example: fy 420, b 300 and d 550 give 0.9 / 420
            // × 165000 ≈ 353.6.
            if (step == StepMinimum)
            {
                if (EK == 0)
                {
                    GP = 0.9 / fy;
                    ass = 0.9 / fy * b * d;
                    if (p != 0)
                    {
                        ass1 = p * ass;
                    }
                    else
                    {
                        ass1 = ass / 6.0;
                    }
                }
                else
                {
                    GP = Globals.MinimumRatioOfReinforcing;
                    ass = 0.003 * b * d;
                    if (p != 0)
                    {
                        ass1 = p * ass;
                    }
                    else
                    {
                        ass1 = ass / 6.0;
                    }
                }
                R = 0.85 * fc * wb / fy;
                R1 = 0.75 * R;
            }

            // Messages are checked in order and the last match wins. "Structural reinforcement" is
            // reported only when minimum steel was applied and no later flag is set, and TC1 = 2
            // takes priority over KKK.
            TheMessage1 = "";
            TheMessageint1 = 0;

            // Codes 1 to 8 pair with these texts: large eccentricity; small eccentricity, beta
            // must change; section must be enlarged, insufficient; section must be enlarged,
            // tension steel stress above FY; small eccentricity; structural reinforcement; ratio
            // above the allowed limit; computed reinforcement.
            if (K == 1)
            {
                TheMessage1 = "لامركزية كبيرة";
                TheMessageint1 = 1;
            }
            if (KK == 1)
            {
                TheMessage1 = "لامركزية صغيرة يجب تغيير بيتا";
                TheMessageint1 = 2;
            }
            if (KKK1 == 1)
            {
                TheMessage1 = "يجب تكبير المقطع غير كاف";
                TheMessageint1 = 3;
            }
            if (KL == 1)
            {
                TheMessage1 = "يجب تكبير لامقطع الاجهاد في الحديد المشدود أكبر من FY";
                TheMessageint1 = 4;
            }
            if (KKK1 == 2)
            {
                TheMessage1 = "لامركزية صغيرة";
                TheMessageint1 = 5;
            }
            if (TC1 == 1 & step == StepMinimum)
            {
                TheMessage1 = "التسليح إنشائي";
                TheMessageint1 = 6;
            }
            if (KKK == 1)
            {
                TheMessage1 = "نسبة تسليح أكبر من المسموحة";
                TheMessageint1 = 7;
            }
            if (TC1 == 2)
            {
                TheMessage1 = "التسليح حسابي";
                TheMessageint1 = 8;
            }
        }
    }
}
