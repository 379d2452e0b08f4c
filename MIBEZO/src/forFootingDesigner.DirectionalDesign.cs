/*
 * Sizes a spread footing under one column, then designs its thickness and reinforcement, using
 * static fields shared across the partial class: load P, Moment, allowable soil pressure qa,
 * column sizes bC and lC, fix flags and bar diameters. CalculateAllForDesigning loops over
 * footings and load cases. For each one it loads the fields, picks the governing moment direction,
 * calls Calculate2 and keeps an envelope of the results, which it writes to the per-footing arrays
 * and the model. Calculate2 finds the plan size from soil pressure, then the depth from bending,
 * wide-beam shear and punching, then the bottom bars with a bond check. FinalizeTopMeshAndCutoff
 * then adds the top mesh and cutoffs from the values Calculate2 leaves. Each step overwrites the
 * same statics, so the inputs must be set again before every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    internal partial class forFootingDesigner
    {
        /// <summary>
        /// Runs the same sizing and design sequence as Calculate2, except that it has no axis swap,
        /// zero plan minimums, no minimum depth or steel, a bond limit of 16 and no top-mesh step.
        /// </summary>
        public static void Calculate2000000000000000(int Direction)
        {
            //Direction=1: Calculation in Long Direction  Direction=2: Calculation in Short Direction

            double Min_Ext = 0;
            double Min_Base = 0;
            As1 = 0; As2 = 0;
            double Sigma_Stat = 1.25;

            double Average_Density = (gamaC + gamaS) / 2;
            // PT grosses P up for the overburden above the base: with γavg = 20, DF = 1.5 and qa =
            // 200 the divisor is 1 − 0.3 = 0.7, or 0.85 when there is no moment, so PT/qa leaves
            // room for that weight.
            PT = P / (1 - 2 * Average_Density * DF / qa);
            if (Moment == 0) PT = P / (1 - Average_Density * DF / qa);
            int Footing_Case = 1;
            // The fix flags pick the sizing case: FixB = 1 alone means BF is given and LF is
            // solved (case 2), FixL = 1 alone is the reverse (case 3), and both 0 means both sizes
            // are searched (case 4).
            if ((FixB == 1) & (FixL == 1)) Footing_Case = 1;
            if ((FixB == 1) & (FixL == 0)) Footing_Case = 2;
            if ((FixB == 0) & (FixL == 1)) Footing_Case = 3;
            if ((FixB == 0) & (FixL == 0)) Footing_Case = 4;
            if (Footing_Case == 1)
            {
            }//برای حالت دلبخواه 
             //حالت پای ستون ثابت و مجهول است
            if (Footing_Case == 2)
            {
                // LF solves qa·L² − (PT/BF)·L − 6M/BF = 0, which is PT/(BF·L) + 6M/(BF·L²) = qa,
                // and keeps the larger root. With qa = 200, PT = 700, BF = 2 and M = 100: Δ =
                // 362500 and x2 = (350 + 602.1)/400 = 2.38.
                double a = qa;
                double b = -PT / BF;
                double c = -6 * Moment / BF;
                double Delta = (b * b) - (4 * a * c);
                double Delta2 = Math.Sqrt(Delta);
                double x1 = (-b - Delta2) / (2 * a);
                double x2 = (-b + Delta2) / (2 * a);
                LF = x1;
                if (x2 > LF) LF = x2;
                //بررسی امکان با ترازهای مثبت
                if (Positivestresses == 1)
                {
                    // This keeps the eccentricity e = M/P within LF/6 so the pressure never turns
                    // negative. With e = 0.5 the length becomes at least 3.0.
                    double aa = Moment / P;
                    double bb = LF / 6;
                    if (aa > bb) LF = 6 * aa;
                }
                //بررسی پی با دو طره برابر
                if (equalExtensions == 1)
                {
                    // Equal overhangs on both axes need LF − lC = BF − bC.
                    double cc = BF - bC + lC;
                    if (cc > LF) LF = cc;
                }

                // Rounds up to the next 5 cm and never below the column length: 2.38 m becomes 238
                // cm, then 240 cm, then 2.40 m.
                LF = LF * 100;//تبدیل به سانتی متر
                LF = Math.Ceiling(LF / 5) * 5;
                if (LF <= (lC * 100)) LF = lC * 100;
                LF = LF / 100;//تبدیل به متر
                               //حداقل پای پی
                if (LF < Min_Base) LF = Min_Base;
            }
            //حالت طول پی ثابت و مجهول است
            if (Footing_Case == 3)
            {
                // BF is linear in the pressure formula, so it is solved directly: (PT/LF +
                // 6M/LF²)/qa.
                double a = qa;
                double b = PT / LF;
                double c = 6 * Moment / (LF * LF);
                BF = (b + c) / a;
                //بررسی پی با دو طره برابر
                if (equalExtensions == 1)
                {
                    double cc = LF + bC - lC;
                    if (cc > BF) BF = cc;
                }
                BF = BF * 100;
                BF = Math.Ceiling(BF / 5) * 5;
                if (BF <= (bC * 100)) BF = bC * 100;
                BF = BF / 100;
                if (BF < Min_Ext) BF = Min_Ext;
            }
            //حالت پای پی و طول پی هردو مجهول است
            if (Footing_Case == 4)
            {
                // BF grows 1 cm per pass from the column width, with LF following so the overhangs
                // stay equal, until the edge pressure drops to qa. There are 1001 passes at most.
                // If qa is never met, BF ends at bC + 10.01 unrounded and the block below does not
                // run.
                BF = bC;

                for (int i = 0; i <= 1000; i++)
                {
                    BF += 0.01;
                    LF = BF - bC + lC;
                    double b = PT / (BF * LF) + 6 * Moment / (BF * LF * LF);
                    if (qa >= b)
                    {
                        {
                            BF = BF * 100;
                            BF = Math.Ceiling(BF / 5) * 5;
                            if (BF <= (bC * 100)) BF = bC * 100;
                            // LF is rebuilt in cm from the rounded BF to keep the overhangs equal,
                            // then rounded again. Sigma_Stat records LF/BF; only this case changes
                            // it from 1.25, and later it decides the 20 cm width allowance.
                            LF = BF - (bC * 100) + lC * 100;
                            LF = Math.Ceiling(LF / 5) * 5;
                            if (LF <= (lC * 100)) LF = lC * 100;
                            //بدست آوردن نسبت
                            Sigma_Stat = LF / BF;
                            BF = BF / 100;
                            LF = LF / 100;
                            //بررسی مثبت بودن تنش ها
                            if (Positivestresses == 1)
                            {
                                double aa = Moment / P;
                                double bb = LF / 6;
                                if (aa > bb)
                                {
                                    // When the rounded LF puts e outside LF/6, LF becomes 6e
                                    // rounded, and BF is recomputed from the pressure formula.
                                    // When equal overhangs are set, BF is taken from the overhang
                                    // rule instead.
                                    LF = 6 * aa * 100;
                                    LF = Math.Ceiling(LF / 5) * 5;
                                    if (LF <= (lC * 100)) LF = lC * 100;
                                    LF = LF / 100;
                                    double a = qa;
                                    double c = PT / LF;
                                    double d = 6 * Moment / (LF * LF);
                                    BF = (c + d) / a;
                                    if (equalExtensions == 1) BF = LF + bC - lC;
                                    BF = BF * 100;
                                    BF = Math.Ceiling(BF / 5) * 5;
                                    if (BF <= (bC * 100)) BF = bC * 100;
                                    BF = BF / 100;
                                }
                            }

                            break;

                        }
                    }

                }
                //حداقل ابعاد را محدود کردن
                if (BF < Min_Ext) BF = Min_Ext;
                if (LF < Min_Base) LF = Min_Base;
            }
            //محاسبه تنش خاک
            qMax = P / (BF * LF) + (6 * Moment / (BF * LF * LF));
            // qMax and qMin are the edge pressures P/A ± 6M/(B·L²), using P rather than PT. With P
            // = 500, B = 2, L = 2.4 and M = 100 they are 104.2 ± 52.1.
            qMin = P / (BF * LF) - (6 * Moment / (BF * LF * LF));
            double Tadadi = Moment / P;
            double Makhraji = LF / 6;
            qMaxSub = P / (BF * LF) + (6 * Moment / (BF * LF * LF));
            qMinSub = P / (BF * LF) - (6 * Moment / (BF * LF * LF));
            // With e > L/6 only part of the base bears, so qMaxSub = 4P/(3B(L − 2e)) and qMinSub
            // is 0. With P = 500, M = 150, B = 2 and L = 1.5 this gives 2000/5.4 = 370.4.
            if (Tadadi > Makhraji)
            {
                qMaxSub = 4 * P / (3 * BF * (LF - (2 * Moment / P)));
                qMinSub = 0;
            }
            double Extension1 = LF / 2;
            double Extension2 = (LF / 2) + lC / 2;
            // Pressure varies linearly from qMin at 0 to qMax at LF. q1 is read at the centre and
            // q2 at the column face on the qMax side.
            double q1 = qMin + (((qMax - qMin) * Extension1) / LF);
            double q2 = qMin + (((qMax - qMin) * Extension2) / LF);
            double Min_Hole1 = 0;
            double Min_Hole2 = 0;
            if (Sigma_Stat <= 1.50) { Min_Hole1 = 20; Min_Hole2 = 20; }
            double Special_Long = 0.4;
            double Special_Short = 0.9;
            double fc1Long = 0.4 * f0c;
            double tawLong = 0.55 * Math.Sqrt(f0c);
            double tawWoodenLong = 0.55 * Math.Sqrt(f0c);
            double fySteel = 0.55 * fy;
            // Writing fc1 = 2M/(k·j·b·d²) with k = 0.4 and j = 0.9, and setting fc1 = fc1Long,
            // gives d = KD·√(M/b). DSinglar and DDoble use this.
            double KD = Math.Sqrt(2d / (Special_Long * Special_Short * fc1Long));
            // L1 is the overhang along LF. The pressure on it splits into a triangle q3 and a
            // rectangle q4, and Penal sums their moments at the column face with lever arms 2L1/3
            // and L1/2.
            double L1 = 0.5 * (LF - lC);
            double q3 = 0.5 * (qMax - q2) * L1 * BF;
            double q4 = L1 * BF * q2;
            double q3a = q3 + q4;
            double Penal = q3 * 2 * L1 / 3 + (q4 * L1 / 2);
            // The width used for bending depth is the column width in cm plus Min_Hole, not the
            // full footing width.
            double DSinglar = KD * Math.Sqrt((Penal * 100000)
                / ((bC * 100) + Min_Hole1));
            // Across the width, the overhang L2 carries the mean of qMax and the centre pressure
            // q1 over the full LF, and its moment Weight acts at L2/2.
            double L2 = 0.5 * (BF - bC);
            double q5 = 0.5 * (qMax + q1) * L2 * LF;
            double Weight = q5 * 0.5 * L2;
            double DDoble = KD * Math.Sqrt((Weight * 100000)
                / ((lC * 100) + Min_Hole2));
            //برآورد ارتفاع پی
            double dMin = BF * 100 / 4;
            // The depth is the largest of the two bending depths, a quarter of BF and the column
            // width bC, all in cm, then rounded up to 5 cm.
            double LP = bC * 100;
            double dPrimary = DSinglar;
            if (dPrimary < DDoble) dPrimary = DDoble;
            if (dPrimary < dMin) dPrimary = dMin;
            if (dPrimary < LP) dPrimary = LP;
            dF = Math.Ceiling(dPrimary / 5) * 5;
            double PenalConcr = Penal;
            if (PenalConcr <= Weight) PenalConcr = Weight;
            // The compression force is the larger face moment over j·d, and fc1 spreads it as
            // 2C/(k·d·b) over the full BF in cm.
            double fcForce = (PenalConcr * 100000) / (Special_Short * dF);
            fc1 = (2 * fcForce) / (Special_Long * dF * BF * 100);
            if (fc1 > fc1Long)
            {
                dF = (2 * fcForce) / (fc1Long * Special_Long * BF * 100);
                dF = Math.Ceiling(dPrimary / 5) * 5;
                fc1 = fc1Long;
            }
            // Wide-beam shear area: L3 is the strip BF·(L1 − L2), and L5 is a trapezoid between
            // width L4 (column plus d each side) and BF over a depth of L2 − d. Both are clamped
            // at zero so short overhangs add no area.
            double L3 = BF * (L1 - L2);
            if (L3 < 0) L3 = 0;
            double L4 = bC + 2 * dF / 100;
            double L5 = 0.5 * (L4 + BF) * (L2 - dF / 100);
            if (L5 < 0) L5 = 0;
            // L6 is the distance from the qMin edge to a section d beyond the column face, and q6
            // is the pressure there. Option1 is the mean of q6 and qMax times the shear area.
            double L6 = (LF / 2) + lC / 2 + (dF / 100);
            double q6 = qMin + (((qMax - qMin) * L6) / LF);
            double Option1 = 0.5 * (q6 + qMax) * (L3 + L5);
            // Shear stress is force × 1000 over j·d·L4, with L4 converted to cm.
            taw = Option1 * 1000;
            taw = taw / (Special_Short * dF * L4 * 100);
            if (taw > tawWoodenLong)
            {
                dF = Option1 * 1000;
                dF = dF / (Special_Short * tawWoodenLong * L4 * 100);
                dF = Math.Ceiling(dPrimary / 5) * 5; ;
                taw = tawWoodenLong;
            }

            // Punching load is P minus the pressure q1 over the column enlarged by d/3 on each
            // side. The divisor equals that section's perimeter times 2d/3: for 0.4 m columns and
            // d = 40, it is 266.7 × 26.67 = 7111.
            double L7 = P - q1 * (lC + 2 * dF / 3 / 100) * (bC + 2 * dF / 3 / 100);
            tawP = L7 * 1000;
            tawP = tawP / ((4 * dF / 3) * (lC * 100 + bC * 100 + (4 * dF / 3)));
            if (tawP > tawWoodenLong)
            {
                // Deepens 5 cm per pass, for up to 100 passes, until the punching stress meets the
                // limit.
                for (int i = 1; i <= 100; i++)
                {
                    dF = dF + 5;
                    L7 = P - q1 * (lC + 2 * dF / 3 / 100) * (bC + 2 * dF / 3 / 100);
                    tawP = L7 * 1000;
                    tawP = tawP / ((4 * dF / 3) * (lC * 100 + bC * 100 + (4 * dF / 3)));
                    if (tawP <= tawWoodenLong)
                    {
                        break;
                    }
                }
            }

            //محاسبات آرماتورگذاری
            As1 = Math.Abs(Penal) * 100000 / (Special_Short * dF * fySteel);
            // Steel area is As = M/(j·d·fs) with fs = 0.55·fy. The absolute value keeps the area
            // positive if a moment comes out negative.
            As2 = Math.Abs(Weight) * 100000 / (Special_Short * dF * fySteel);

            // As in cm² is multiplied by 100 to compare with the bar area in mm². As1 = 10 with D1
            // = 16 gives 1000/201.06 = 4.97, so 5 bars.
            N1 = Convert.ToInt32(Math.Ceiling(As1 * 100 / (Math.PI * D1 * D1 / 4)));
            N2 = Convert.ToInt32(Math.Ceiling(As2 * 100 / (Math.PI * D2 * D2 / 4)));
            double MiMax = 16;
            double Area1 = Math.PI * D1 / 10 * N1;//طول p
            double Area2 = Math.PI * D2 / 10 * N2;//طول p
            // Bond stress is the overhang force over j·d·ΣO, where ΣO = π·D/10·N is the total bar
            // perimeter in cm.
            U1 = q3a * 1000;
            U1 = U1 / (Special_Short * dF * Area1);
            U2 = q5 * 1000;
            U2 = U2 / (Special_Short * dF * Area2);
            if (U1 > MiMax)
            {
                // Each pass steps the diameter down exactly one size, because the checks run from
                // small to large. A diameter of 8, or one not in the list, stays as it is, so the
                // loop only repeats until its 100 passes end.
                for (int i = 1; i <= 100; i++)
                {
                    if (D1 == 10) D1 = 8;
                    if (D1 == 12) D1 = 10;
                    if (D1 == 14) D1 = 12;
                    if (D1 == 16) D1 = 14;
                    if (D1 == 18) D1 = 16;
                    if (D1 == 20) D1 = 18;
                    if (D1 == 22) D1 = 20;
                    if (D1 == 25) D1 = 22;
                    if (D1 == 28) D1 = 25;
                    if (D1 == 30) D1 = 28;
                    if (D1 == 32) D1 = 30;
                    N1 = Convert.ToInt32(Math.Ceiling(As1 * 100 / (Math.PI * D1 * D1 / 4)));
                    Area1 = Math.PI * D1 / 10 * N1;//طول p
                    U1 = q3a * 1000;
                    U1 = U1 / (Special_Short * dF * Area1);
                    if (U1 <= MiMax)
                    {
                        break;
                    }
                }
            }
            if (U2 > MiMax)
            {
                for (int i = 1; i <= 100; i++)
                {
                    if (D2 == 10) D2 = 8;
                    if (D2 == 12) D2 = 10;
                    if (D2 == 14) D2 = 12;
                    if (D2 == 16) D2 = 14;
                    if (D2 == 18) D2 = 16;
                    if (D2 == 20) D2 = 18;
                    if (D2 == 22) D2 = 20;
                    if (D2 == 25) D2 = 22;
                    if (D2 == 28) D2 = 25;
                    if (D2 == 30) D2 = 28;
                    if (D2 == 32) D2 = 30;
                    N2 = Convert.ToInt32(Math.Ceiling(As2 * 100 / (Math.PI * D2 * D2 / 4)));
                    Area2 = Math.PI * D2 / 10 * N2;//طول p
                    U2 = q5 * 1000;
                    U2 = U2 / (Special_Short * dF * Area2);
                    if (U2 <= MiMax)
                    {
                        break;
                    }
                }
            }
            // As1S and As2S are the areas actually provided by the chosen bars, in cm².
            As1S = (Math.PI * D1 * D1 / 4) * N1 / 100;
            As2S = (Math.PI * D2 * D2 / 4) * N2 / 100;
            // dF returns to metres, and HF adds 5 cm below the effective depth.
            dF = dF / 100;
            HF = dF + 0.05;
            LFl = (LF - lC) / 2;
            LFr = LFl;
            BFt = (BF - bC) / 2;
            BFb = BFt;



        }
        /// <summary>
        /// Designs one footing for the moment in one direction. Direction 2 runs the whole
        /// calculation on exchanged axes, and typeone = 1 stops once the plan size and pressures
        /// are known. P is replaced by its absolute value, and every result is left in the shared
        /// statics.
        /// </summary>
        public static void Calculate2(int Direction, int typeone)
        {
            //Direction = 1: Calculation in Long Direction  
            //Direction = 2: Calculation in Short Direction
            double Min_Ext = 1;
            double Min_Base = 1;
            double Min_hf = 35;
            P = Math.Abs(P);

            // Exchanging sizes and fix flags lets the moment always act along LF. The block at the
            // end swaps the results back.
            if (Direction == 2)
            {
                var Temp1 = BF;
                BF = LF;
                LF = Temp1;
                Temp1 = lC;
                lC = bC;
                bC = Temp1;
                var Temp3 = FixB;
                FixB = FixL;
                FixL = Temp3;
            }
            As1 = 0; As2 = 0;
            double Sigma_Stat = 1.25;

            double Average_Density = (gamaC + gamaS) / 2;
            // Same overburden factor as the first method: with 1 − 2·γavg·DF/qa = 0.7, PT = P/0.7.
            PT = P / (1 - 2 * Average_Density * DF / qa);
            if (Moment == 0) PT = P / (1 - Average_Density * DF / qa);
            int Footing_Case = 1;
            if ((FixB == 1) & (FixL == 1)) Footing_Case = 1;
            if ((FixB == 1) & (FixL == 0)) Footing_Case = 2;
            if ((FixB == 0) & (FixL == 1)) Footing_Case = 3;
            if ((FixB == 0) & (FixL == 0)) Footing_Case = 4;
            if (Footing_Case == 1)
            {
            } //برای حالت دلبخواه 
              //حالت پای ستون ثابت و مجهول است
            if (Footing_Case == 2)
            {
                // Same quadratic for LF with BF given, taking the larger root of qa·L² − (PT/BF)·L
                // − 6M/BF = 0.
                double a = qa;
                double b = -PT / BF;
                double c = -6 * Moment / BF;
                double Delta = (b * b) - (4 * a * c);
                double Delta2 = Math.Sqrt(Delta);
                double x1 = (-b - Delta2) / (2 * a);
                double x2 = (-b + Delta2) / (2 * a);
                LF = x1;
                if (x2 > LF) LF = x2;
                //بررسی امکان با ترازهای مثبت
                if (Positivestresses == 1)
                {
                    // Middle-third check: LF is lengthened to 6·M/P if the eccentricity exceeds
                    // LF/6.
                    double aa = Moment / P;
                    double bb = LF / 6;
                    if (aa > bb) LF = 6 * aa;
                }
                //بررسی پی با دو طره برابر
                if (equalExtensions == 1)
                {
                    double cc = BF - bC + lC;
                    if (cc > LF) LF = cc;
                }

                LF = LF * 100;//تبدیل به سانتی متر
                LF = Math.Ceiling(LF / 5) * 5;
                if (LF <= (lC * 100)) LF = lC * 100;
                LF = LF / 100;//تبدیل به متر
                               //حداقل پای پی
                if (LF < Min_Base) LF = Min_Base;
            }
            //حالت طول پی ثابت و مجهول است
            if (Footing_Case == 3)
            {
                double a = qa;
                // BF for a given LF comes straight from qa = PT/(BF·LF) + 6M/(BF·LF²).
                double b = PT / LF;
                double c = 6 * Moment / (LF * LF);
                BF = (b + c) / a;
                //بررسی پی با دو طره برابر
                if (equalExtensions == 1)
                {
                    double cc = LF + bC - lC;
                    if (cc > BF) BF = cc;
                }
                BF = BF * 100;
                BF = Math.Ceiling(BF / 5) * 5;
                if (BF <= (bC * 100)) BF = bC * 100;
                BF = BF / 100;
                if (BF < Min_Ext) BF = Min_Ext;
            }
            //حالت پای پی و طول پی هردو مجهول است
            if (Footing_Case == 4)
            {
                BF = bC;

                // Searches BF in 1 cm steps with equal overhangs. CalculateAllForDesigning always
                // lands here, since it clears both fix flags.
                for (int i = 0; i <= 1000; i++)
                {
                    BF += 0.01;
                    LF = BF - bC + lC;
                    double b = PT / (BF * LF) + 6 * Moment / (BF * LF * LF);
                    if (qa >= b)
                    {
                        {
                            BF = BF * 100;
                            BF = Math.Ceiling(BF / 5) * 5;
                            if (BF <= (bC * 100)) BF = bC * 100;
                            // LF is rebuilt from the rounded BF in cm, and Sigma_Stat = LF/BF then
                            // drives Min_Hole below.
                            LF = BF - (bC * 100) + lC * 100;
                            LF = Math.Ceiling(LF / 5) * 5;
                            if (LF <= (lC * 100)) LF = lC * 100;
                            //بدست آوردن نسبت
                            Sigma_Stat = LF / BF;
                            BF = BF / 100;
                            LF = LF / 100;
                            //بررسی مثبت بودن تنش ها
                            if (Positivestresses == 1)
                            {
                                double aa = Moment / P;
                                double bb = LF / 6;
                                if (aa > bb)
                                {
                                    // Kern violated after rounding: LF is set from 6e, and BF is
                                    // re-solved for it or taken from the overhang rule.
                                    LF = 6 * aa * 100;
                                    LF = Math.Ceiling(LF / 5) * 5;
                                    if (LF <= (lC * 100)) LF = lC * 100;
                                    LF = LF / 100;
                                    double a = qa;
                                    double c = PT / LF;
                                    double d = 6 * Moment / (LF * LF);
                                    BF = (c + d) / a;
                                    if (equalExtensions == 1) BF = LF + bC - lC;
                                    BF = BF * 100;
                                    BF = Math.Ceiling(BF / 5) * 5;
                                    if (BF <= (bC * 100)) BF = bC * 100;
                                    BF = BF / 100;
                                }
                            }

                            break;

                        }
                    }

                }
                //حداقل ابعاد را محدود کردن
                if (BF < Min_Ext) BF = Min_Ext;
                if (LF < Min_Base) LF = Min_Base;
            }
            //محاسبه تنش خاک
            qMax = P / (BF * LF) + (6 * Moment / (BF * LF * LF));
            // Full-contact edge pressures P/A ± 6M/(B·L²). The Sub pair below switches to the
            // partial-contact formula when e > L/6.
            qMin = P / (BF * LF) - (6 * Moment / (BF * LF * LF));
            double Tadadi = Moment / P;
            double Makhraji = LF / 6;
            qMaxSub = P / (BF * LF) + (6 * Moment / (BF * LF * LF));
            qMinSub = P / (BF * LF) - (6 * Moment / (BF * LF * LF));
            if (Tadadi > Makhraji)
            {
                qMaxSub = 4 * P / (3 * BF * (LF - (2 * Moment / P)));
                qMinSub = 0;
            }

            // Callers passing 1 get only BF, LF, PT and the four pressures.
            if (typeone == 1) return;

            // q1 at the centre and q2 at the column face, interpolated linearly from qMin at 0 to
            // qMax at LF.
            double Extension1 = LF / 2;
            double Extension2 = (LF / 2) + lC / 2;
            double q1 = qMin + (((qMax - qMin) * Extension1) / LF);
            double q2 = qMin + (((qMax - qMin) * Extension2) / LF);
            double Min_Hole1 = 0;
            double Min_Hole2 = 0;
            // A footing with LF/BF up to 1.5 gets 20 cm added to the column width used in the
            // bending-depth formulas.
            if (Sigma_Stat <= 1.50) { Min_Hole1 = 20; Min_Hole2 = 20; }
            double Special_Long = 0.4;
            double Special_Short = 0.9;
            double fc1Long = 0.4 * f0c;
            double tawLong = 0.55 * Math.Sqrt(f0c);
            double tawWoodenLong = 0.55 * Math.Sqrt(f0c);
            double fySteel = 0.55 * fy;
            // KD makes d = KD·√(M/b) the depth at which 2M/(k·j·b·d²) reaches fc1Long.
            double KD = Math.Sqrt(2d / (Special_Long * Special_Short * fc1Long));
            double L1 = 0.5 * (LF - lC);
            double q3 = 0.5 * (qMax - q2) * L1 * BF;
            double q4 = L1 * BF * q2;
            double q3a = q3 + q4;
            // Face moment along LF: triangle resultant at 2L1/3 plus rectangle at L1/2.
            double Penal = q3 * 2 * L1 / 3 + (q4 * L1 / 2);
            double DSinglar = KD * Math.Sqrt((Penal * 100000)
                / ((bC * 100) + Min_Hole1));
            double L2 = 0.5 * (BF - bC);
            // Across the width: mean of qMax and q1 over LF, times overhang L2, with the moment at
            // L2/2.
            double q5 = 0.5 * (qMax + q1) * L2 * LF;
            double Weight = q5 * 0.5 * L2;
            double DDoble = KD * Math.Sqrt((Weight * 100000)
                / ((lC * 100) + Min_Hole2));
            //برآورد ارتفاع پی
            double dMin = BF * 100 / 4;
            // The depth is at least the column width bC in cm, alongside a quarter of BF and both
            // bending depths.
            double LP = bC * 100;
            double dPrimary = DSinglar;
            if (dPrimary < DDoble) dPrimary = DDoble;
            if (dPrimary < dMin) dPrimary = dMin;
            if (dPrimary < LP) dPrimary = LP;
            dF = Math.Ceiling(dPrimary / 5) * 5;
            // Thickness is never below 35 cm at this point.
            if (dF < Min_hf) dF = Min_hf;
            double PenalConcr = Penal;
            if (PenalConcr <= Weight) PenalConcr = Weight;
            // The concrete check uses the larger of the two face moments.
            double fcForce = (PenalConcr * 100000) / (Special_Short * dF);
            fc1 = (2 * fcForce) / (Special_Long * dF * BF * 100);

            if (fc1 > fc1Long)
            {
                dF = (2 * fcForce) / (fc1Long * Special_Long * BF * 100);
                dF = Math.Ceiling(dPrimary / 5) * 5;
                fc1 = fc1Long;
            }
            // Wide-beam shear area outside a section d from the column face, with negative parts
            // clamped to zero.
            double L3 = BF * (L1 - L2);
            if (L3 < 0) L3 = 0;
            double L4 = bC + 2 * dF / 100;
            double L5 = 0.5 * (L4 + BF) * (L2 - dF / 100);
            if (L5 < 0) L5 = 0;
            // Pressure at that section is averaged with qMax to get the shear force Option1.
            double L6 = (LF / 2) + lC / 2 + (dF / 100);
            double q6 = qMin + (((qMax - qMin) * L6) / LF);
            double Option1 = 0.5 * (q6 + qMax) * (L3 + L5);
            taw = Option1 * 1000;
            taw = taw / (Special_Short * dF * L4 * 100);
            if (taw > tawWoodenLong)
            {
                dF = Option1 * 1000;
                dF = dF / (Special_Short * tawWoodenLong * L4 * 100);
                dF = Math.Ceiling(dPrimary / 5) * 5; ;
                taw = tawWoodenLong;
            }

            // Punching uses a section d/3 outside each column face, and the divisor is its
            // perimeter times 2d/3.
            double L7 = P - q1 * (lC + 2 * dF / 3 / 100) * (bC + 2 * dF / 3 / 100);
            tawP = L7 * 1000;
            tawP = tawP / ((4 * dF / 3) * (lC * 100 + bC * 100 + (4 * dF / 3)));
            if (tawP > tawWoodenLong)
            {
                // Adds 5 cm to dF per pass, up to 100 passes, until punching passes.
                for (int i = 1; i <= 100; i++)
                {
                    dF = dF + 5;
                    L7 = P - q1 * (lC + 2 * dF / 3 / 100) * (bC + 2 * dF / 3 / 100);
                    tawP = L7 * 1000;
                    tawP = tawP / ((4 * dF / 3) * (lC * 100 + bC * 100 + (4 * dF / 3)));
                    if (tawP <= tawWoodenLong)
                    {
                        break;
                    }
                }
            }

            //محاسبات آرماتورگذاری
            As1 = Math.Abs(Penal) * 100000 / (Special_Short * dF * fySteel);
            // Working-stress steel As = M/(j·d·0.55·fy), in cm².
            As2 = Math.Abs(Weight) * 100000 / (Special_Short * dF * fySteel);
            // Minimum steel is 0.1% of thickness (dF + 5 cm) times width. With dF = 50 and BF =
            // 2.4: 0.001·55·240 = 13.2 cm².
            double As1Keep = 0.001 * (dF + 5) * BF * 100;
            double As2Keep = 0.001 * (dF + 5) * LF * 100;
            if (As1 < As1Keep) As1 = As1Keep;
            if (As2 < As2Keep) As2 = As2Keep;

            // Bar count from As (cm²·100 = mm²) over one bar's area, rounded up.
            N1 = Convert.ToInt32(Math.Ceiling(As1 * 100 / (Math.PI * D1 * D1 / 4)));
            N2 = Convert.ToInt32(Math.Ceiling(As2 * 100 / (Math.PI * D2 * D2 / 4)));
            double MiMax = D1 == D2 ? 160 : 160;
            double Area1 = Math.PI * D1 / 10 * N1;//طول p
            double Area2 = Math.PI * D2 / 10 * N2;//طول p
            // Bond stress compared with 160, the same limit for any pair of diameters.
            U1 = q3a * 1000;
            U1 = U1 / (Special_Short * dF * Area1);
            U2 = q5 * 1000;
            U2 = U2 / (Special_Short * dF * Area2);
            if (U1 > MiMax)
            {
                for (int i = 1; i <= 100; i++)
                {
                    // Steps D1 down one size per pass and recounts bars. 8 mm or an unlisted size
                    // does not change.
                    if (D1 == 10) D1 = 8;
                    if (D1 == 12) D1 = 10;
                    if (D1 == 14) D1 = 12;
                    if (D1 == 16) D1 = 14;
                    if (D1 == 18) D1 = 16;
                    if (D1 == 20) D1 = 18;
                    if (D1 == 22) D1 = 20;
                    if (D1 == 25) D1 = 22;
                    if (D1 == 28) D1 = 25;
                    if (D1 == 30) D1 = 28;
                    if (D1 == 32) D1 = 30;
                    N1 = Convert.ToInt32(Math.Ceiling(As1 * 100 / (Math.PI * D1 * D1 / 4)));
                    Area1 = Math.PI * D1 / 10 * N1;//طول p
                    U1 = q3a * 1000;
                    U1 = U1 / (Special_Short * dF * Area1);
                    if (U1 <= MiMax)
                    {
                        break;
                    }
                }
            }
            if (U2 > MiMax)
            {
                for (int i = 1; i <= 100; i++)
                {
                    if (D2 == 10) D2 = 8;
                    if (D2 == 12) D2 = 10;
                    if (D2 == 14) D2 = 12;
                    if (D2 == 16) D2 = 14;
                    if (D2 == 18) D2 = 16;
                    if (D2 == 20) D2 = 18;
                    if (D2 == 22) D2 = 20;
                    if (D2 == 25) D2 = 22;
                    if (D2 == 28) D2 = 25;
                    if (D2 == 30) D2 = 28;
                    if (D2 == 32) D2 = 30;
                    N2 = Convert.ToInt32(Math.Ceiling(As2 * 100 / (Math.PI * D2 * D2 / 4)));
                    Area2 = Math.PI * D2 / 10 * N2;//طول p
                    U2 = q5 * 1000;
                    U2 = U2 / (Special_Short * dF * Area2);
                    if (U2 <= MiMax)
                    {
                        break;
                    }
                }
            }
            // Provided steel areas in cm². dF is converted to metres next, which
            // FinalizeTopMeshAndCutoff relies on.
            As1S = (Math.PI * D1 * D1 / 4) * N1 / 100;
            As2S = (Math.PI * D2 * D2 / 4) * N2 / 100;
            dF = dF / 100;
            HF = dF + 0.05;
            LFl = (LF - lC) / 2;
            LFr = LFl;
            BFt = (BF - bC) / 2;
            BFb = BFt;
            // Must run after HF, dF in metres and N1, N2, D1, D2 are final, since it reads them
            // all.
            FinalizeTopMeshAndCutoff();

            // Swaps back the sizes and the per-axis results, including the top mesh, cutoffs and
            // overhangs, so callers read them in the original orientation.
            if (Direction == 2)
            {
                double t = BF;
                BF = LF;
                LF = t;
                t = lC;
                lC = bC;
                bC = t;
                t = As1;
                As1 = As2;
                As2 = t;
                t = As1S;
                As1S = As2S;
                As2S = t;
                int ti = FixB;
                FixB = FixL;
                FixL = ti;
                ti = N1;
                N1 = N2;
                N2 = ti;
                ti = D1;
                D1 = D2;
                D2 = ti;
                t = AsTop1;
                AsTop1 = AsTop2;
                AsTop2 = t;
                t = AsTop1S;
                AsTop1S = AsTop2S;
                AsTop2S = t;
                ti = NTop1;
                NTop1 = NTop2;
                NTop2 = ti;
                ti = DTop1;
                DTop1 = DTop2;
                DTop2 = ti;
                ti = NFull1;
                NFull1 = NFull2;
                NFull2 = ti;
                t = CutHalfLen1;
                CutHalfLen1 = CutHalfLen2;
                CutHalfLen2 = t;
                t = LFl;
                LFl = BFt;
                BFt = t;
                t = LFr;
                LFr = BFb;
                BFb = t;
            }


        }

        /// <summary>
        /// آرماتور شبکه بالا حداقل ۰٫۱۸٪ مقطع هر طرف.
        /// </summary>
        public static void FinalizeTopMeshAndCutoff()
        {
            // Footings under 0.2 m in plan or 0.1 m thick get no top mesh, keep every bottom bar
            // full length, and use half the footing as the cutoff half-length.
            bool tooSmallTop = LF < 0.2 || BF < 0.2 || HF < 0.1;
            if (tooSmallTop)
            {
                double zero = 0;
                AsTop2S = AsTop1S = AsTop2 = AsTop1 = zero;
                NTop1 = NTop2 = 0;
                DTop1 = DTop2 = 10;
                NFull1 = N1;
                NFull2 = N2;
                CutHalfLen1 = LF * 0.5;
                CutHalfLen2 = BF * 0.5;
                return;
            }

            double hM = HF * 100d;
            // The top mesh is 0.18% of HF×width in cm² on each axis. HF = 0.55 and BF = 2.4 give
            // 55·240·0.0018 = 23.76 cm².
            AsTop1 = 0.0018 * hM * BF * 100d;
            AsTop2 = 0.0018 * hM * LF * 100d;
            // Top bars use the bottom diameter capped at 12, with 10 used when there is none or it
            // is below 8.
            DTop1 = D1 > 0 ? Math.Min(D1, 12) : 10;
            DTop2 = D2 > 0 ? Math.Min(D2, 12) : 10;
            if (DTop1 < 8) DTop1 = 10;
            if (DTop2 < 8) DTop2 = 10;
            double a1 = Math.PI * DTop1 * DTop1 / 4d;
            double a2 = Math.PI * DTop2 * DTop2 / 4d;
            // At least two top bars per direction.
            NTop1 = Math.Max(2, (int)Math.Ceiling(AsTop1 * 100d / a1));
            NTop2 = Math.Max(2, (int)Math.Ceiling(AsTop2 * 100d / a2));
            AsTop1S = a1 * NTop1 / 100d;
            AsTop2S = a2 * NTop2 / 100d;

            double cover = 0.05;
            double Lmin = Math.Min(LF, BF);
            double Lmax = Math.Max(LF, BF);
            double aspect = Lmin > 1e-6 ? Lmax / Lmin : 1;
            // lowCut is the share of bottom bars running full length: 2/(aspect + 1) when aspect
            // is over 1.5 (0.5 at aspect 3), otherwise 0.55. With N1 = 9 and 0.55, ceil(4.95)
            // gives 5.
            double lowCut = aspect > 1.5 ? 2 / (aspect + 1) : 0.55;
            // NFull is at least 2 but never more than N itself, so N1 = 1 gives 1.
            NFull1 = Math.Max(2, (int)Math.Ceiling(N1 * lowCut));
            if (NFull1 > N1) NFull1 = Math.Max(0, N1);
            NFull2 = Math.Max(2, (int)Math.Ceiling(N2 * lowCut));
            if (NFull2 > N2) NFull2 = Math.Max(0, N2);

            // Bar diameters in metres with an 8 mm floor. The anchor length is the larger of dF
            // (already in metres) and 12 diameters.
            double D1m = Math.Max(0.008, D1 / 1000d);
            double D2m = Math.Max(0.008, D2 / 1000d);
            double yDev1 = Math.Max(dF, 12d * D1m);
            double yDev2 = Math.Max(dF, 12d * D2m);

            // A cutoff may reach at most half the footing minus 5 cm cover, and never less than
            // 0.15 m.
            double Hmax = Math.Max(0.15, LF * 0.5 - cover);
            double Hmax2 = Math.Max(0.15, BF * 0.5 - cover);
            // Half-length is the column half plus d plus the anchor length, or 0.35·L if larger,
            // then capped. With LF = 2.4, lC = 0.4, dF = 0.5: max(1.2, 0.84) = 1.2, capped to
            // 1.15.
            CutHalfLen1 = Math.Min(Hmax, Math.Max(lC * 0.5 + dF + yDev1, LF * 0.35));
            CutHalfLen2 = Math.Min(Hmax2, Math.Max(bC * 0.5 + dF + yDev2, BF * 0.35));
            // Values within 2 cm of the cap snap to it.
            if (CutHalfLen1 > Hmax - 0.02) CutHalfLen1 = Hmax;
            if (CutHalfLen2 > Hmax2 - 0.02) CutHalfLen2 = Hmax2;
        }

        public static void CalculateAllForDesigning(
            int PatternOrCompination,
            int SelectedLoadPattern,
            int SelectedLoadCompination,
            int Dir1,
            int Dir2)
        {
            // Single-case form: designs each footing for the selected pattern or combination only.
            CalculateAllForDesigning(PatternOrCompination, SelectedLoadPattern, SelectedLoadCompination, Dir1, Dir2, envelopeAll: false);
        }

        /// <summary>
        /// When <paramref name="envelopeAll"/> is true, geometry per footing is taken as bounding max over all load cases.
        /// Rebar counts N1/N2 take the largest count; bar dia D1/D2 follow the last case that reaches that count.
        /// </summary>
        public static void CalculateAllForDesigning(
            int PatternOrCompination,
            int SelectedLoadPattern,
            int SelectedLoadCompination,
            int Dir1,
            int Dir2,
            bool envelopeAll)
        {
            // findFootings sets FootingNumber, and the footing arrays are read from index 1 up to
            // it.
            findFootings();
            if (FootingNumber < 1) return;

            var caseIndices = new List<int>();
            if (envelopeAll)
            {
                // Combination list entries are 1-based combination numbers stored from index 1.
                // They become 0-based indices, and out-of-range entries are skipped.
                if (PatternOrCompination == 2)
                {
                    EnsureDesignCombinationList();
                    int n = FrameConcreteDesignModel.DesignLoadsCombinationNumber;
                    for (int k = 1; k <= n; k++)
                    {
                        int idx = FrameConcreteDesignModel.DesignLoadsCombination[k];
                        if (idx < 1 || idx > LoadsCombination.Number) continue;
                        caseIndices.Add(idx - 1);
                    }
                }
                else
                {
                    for (int i = 0; i < LoadsCase.Number; i++)
                        caseIndices.Add(i);
                }
                // If the envelope list came out empty, the selected case is used instead.
                if (caseIndices.Count < 1)
                    caseIndices.Add(PatternOrCompination == 2 ? SelectedLoadCompination : SelectedLoadPattern);
            }
            else
            {
                caseIndices.Add(PatternOrCompination == 2 ? SelectedLoadCompination : SelectedLoadPattern);
            }

            for (int i = 1; i <= FootingNumber; i++)
            {
                double envB = 0.0, envL = 0.0, envH = 0.0, envDf = 0.0;
                // Dir1 and Dir2 seed the bar diameters handed to Calculate2.
                int envN1 = 0, envN2 = 0, envD1 = Dir1, envD2 = Dir2;
                bool any = false;
                for (int ci = 0; ci < caseIndices.Count; ci++)
                {
                    // In envelope mode only the index for the active kind changes, and the other
                    // stays as selected.
                    int loadInd = SelectedLoadPattern;
                    int compInd = SelectedLoadCompination;
                    if (envelopeAll)
                    {
                        if (PatternOrCompination == 2)
                            compInd = caseIndices[ci];
                        else
                            loadInd = caseIndices[ci];
                    }

                    CalculateLoadComponations(PatternOrCompination, loadInd, compInd);
                    GetBasicDataValues(i);
                    // The larger of |Moment3| and |Moment2| governs. Direction 2 is used only when
                    // Moment2 is strictly larger.
                    Moment = Math.Abs(Moment3);
                    int DirCalc = 1;
                    if (Moment < Math.Abs(Moment2))
                    {
                        Moment = Math.Abs(Moment2);
                        DirCalc = 2;
                    }
                    // Every case is sized fresh with both sizes free, equal overhangs and the kern
                    // check. Bar sizes are reset because Calculate2 may have reduced them.
                    equalExtensions = 1;
                    Positivestresses = 1;
                    FixB = 0;
                    FixL = 0;
                    BF = 0;
                    LF = 0;
                    D1 = Dir1;
                    D2 = Dir2;
                    Calculate2(DirCalc, 0);
                    if (!any)
                    {
                        envB = BF;
                        envL = LF;
                        envH = HF;
                        envDf = dF;
                        envN1 = N1;
                        envN2 = N2;
                        envD1 = D1;
                        envD2 = D2;
                        any = true;
                    }
                    else
                    {
                        // Each quantity is enveloped on its own, so BF, dF and N1 may come from
                        // different cases.
                        if (BF > envB) envB = BF;
                        if (LF > envL) envL = LF;
                        if (HF > envH) envH = HF;
                        if (dF > envDf) envDf = dF;
                        if (N1 > envN1) envN1 = N1;
                        if (N2 > envN2) envN2 = N2;
                        // envN1 is already raised, so the diameter follows the last case whose
                        // count equals the maximum. Counts 6, 8, 8 take D1 from the third case.
                        if (N1 >= envN1) envD1 = D1;
                        if (N2 >= envN2) envD2 = D2;
                    }
                }

                if (!any)
                    continue;

                BF = envB;
                LF = envL;
                HF = envH;
                dF = envDf;
                N1 = envN1;
                N2 = envN2;
                D1 = envD1;
                D2 = envD2;
                // Stored per footing, then ApplyGeometryToModel receives the enveloped LF, BF and
                // HF.
                FootingBF[i] = BF;
                FootingLF[i] = LF;
                FootingdF[i] = dF;
                FootingHF[i] = HF;
                FootingN1[i] = N1;
                FootingN2[i] = N2;
                FootingD1[i] = D1;
                FootingD2[i] = D2;
                ApplyGeometryToModel(i, LF, BF, HF);
            }

            // Runs once, after every footing's geometry has been applied.
            AmsDraw.MakeAllSurfaceShells();
            MarkAnalysisStaleAfterGeometryChange();
        }

        /// <summary>Build combination list 1..n when user ran footing design with envelope but list was not filled.</summary>
        public static void EnsureDesignCombinationList()
        {
            // Fills the list only when it is empty and combinations exist. Entry k then refers to
            // combination k for k = 1..n.
            if (FrameConcreteDesignModel.DesignLoadsCombinationNumber > 0)
                return;
            if (LoadsCombination.Number < 1)
                return;
            FrameConcreteDesignModel.DesignLoadsCombinationNumber = LoadsCombination.Number;
            for (int k = 1; k <= LoadsCombination.Number; k++)
                FrameConcreteDesignModel.DesignLoadsCombination[k] = k;
        }
    }
}
