/*
 * Builds the 2D outline of a stair slab and its reinforcement layout from the profile points in
 * Myglobals and the form's span arrays, and stores the result for drawing. CalculatBars000000
 * walks the profile once and emits one offset segment for each flat run or slope. It then trims
 * neighbouring segments to shared corners and spaces distribution bars along the level top lines
 * and every bottom line. Last, it builds longitudinal bars where the top and bottom layers cross
 * at the ends of a slope. All results go into form-level arrays indexed from 1, with slot 0
 * unused. NDamj, LongitudinalBarsNumber and the step-bar arrays say how many entries are filled.
 */
using MIBEZO.Classes;
using System;
using System.Collections.Generic;             // ← برای List<T>
using System.Drawing.Drawing2D;               // ← برای SmoothingMode, InterpolationMode
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using static MIBEZO.StairForm;
using System.Collections;
using System.Linq;                 // ← مهم: Any(), Count(), First() و ...
using System.Management;           // برای ManagementBaseObject و ManagementObject

namespace MIBEZO
{//<<<Namespace

    public partial class StairForm : Form
    {
        //=================
        private void CalculatBars000000()
        {//<<<Subroutine CalculatBars000000
            // N is the number of profile points, so the profile has N-1 spans. Every per-segment
            // array below is sized N+1 so that 1-based indices up to N fit.
            int N = Myglobals.PointNumbersTemp;
            double ConcreteOverlap = System.Convert.ToDouble(textBox5.Text);

            // The section of the stair element selected for properties supplies the two covers.
            int SectionID =
                ((MainForm)F).StairElement[Stair.SelectedforProp].Section;

            // If the lookup fails or returns null, both covers stay 0. The top bar line then lies
            // on the profile and the bottom bar line on the thickness line.
            double CoverTop = 0.0, CoverBot = 0.0;
            MIBEZO.Classes.StructuralStairSection ss;
            if (MIBEZO.Core.Model.StairSectionStoreAccess.TryGet(
                    SectionID, out ss) && ss != null)
            {
                // Covers are divided by 1000 before they are used as offsets; the bar diameters
                // below are used as they stand.
                CoverTop = ss.CoverTop / 1000.0;
                CoverBot = ss.CoverBottom / 1000.0;
            }

            // NumberOfParts is how many equal steps a sloped segment is split into for step bars.
            int NumberOfParts = System.Convert.ToInt32(textBox2.Text);

            // Lx2d and Ly2d are the going and rise of one step. For example, MaidaLength 3.0 and
            // AllZ 1.7 over 10 parts give 0.3 and 0.17.
            double Lx2d = MaidaLength / NumberOfParts;
            double Ly2d = (AllZ / NumberOfParts);

            double BarsSpanLength2d = 0.0;

            // Thickness line per emitted segment NDamj: start (X1,Y1), end (X2,Y2).
            ThicknessLineX1 = new double[N + 1];
            ThicknessLineY1 = new double[N + 1];
            ThicknessLineX2 = new double[N + 1];
            ThicknessLineY2 = new double[N + 1];

            // T is the top bar line at CoverTop below the profile; T1 lies a further half
            // DiameterUP down, on the bar centres.
            ReinforcementLineX1T = new double[N + 1];
            ReinforcementLineY1T = new double[N + 1];
            ReinforcementLineX2T = new double[N + 1];
            ReinforcementLineY2T = new double[N + 1];

            ReinforcementLineX1T1 = new double[N + 1];
            ReinforcementLineY1T1 = new double[N + 1];
            ReinforcementLineX2T1 = new double[N + 1];
            ReinforcementLineY2T1 = new double[N + 1];

            // B is the bottom bar line at ConcreteOverlap minus CoverBot. B1 lies half DiameterDN
            // closer to the profile than B.
            ReinforcementLineX1B = new double[N + 1];
            ReinforcementLineY1B = new double[N + 1];
            ReinforcementLineX2B = new double[N + 1];
            ReinforcementLineY2B = new double[N + 1];

            ReinforcementLineX1B1 = new double[N + 1];
            ReinforcementLineY1B1 = new double[N + 1];
            ReinforcementLineX2B1 = new double[N + 1];
            ReinforcementLineY2B1 = new double[N + 1];

            // Distribution bars per segment: count, bars per unit length, diameter, then
            // positions. The second index 0..99 caps one segment at 100 bar positions.
            ShearBarsT = new int[N + 1];
            ShearBarsNT = new int[N + 1];
            ShearBarsDT = new double[N + 1];
            ShearBarXT = new double[N + 1, 100];
            ShearBarYT = new double[N + 1, 100];
            ShearBarDT = new double[N + 1, 100];

            ShearBarsB = new int[N + 1];
            ShearBarsNB = new int[N + 1];
            ShearBarsDB = new double[N + 1];
            ShearBarXB = new double[N + 1, 100];
            ShearBarYB = new double[N + 1, 100];
            ShearBarDB = new double[N + 1, 100];

            // Start of the flat run still to be emitted; the ShortSpanBegin values are set only on
            // the last span.
            double LongSpanBegin2d = 0.0;
            double ShortSpanBegin2d = 0.0;
            double LongSpanBeginZ = 0.0;
            double ShortSpanBeginZ = 0.0;

            // Step arrays are indexed by step H from 1 to NumberOfParts, with corner points in
            // slots 1 to 3.
            StepBarD = new double[NumberOfParts + 1];
            StepsBarPoints = new int[NumberOfParts + 1];
            StepsBarPointX = new double[NumberOfParts + 1, 4];
            StepsBarPointY = new double[NumberOfParts + 1, 4];

            StepBarDSh = new double[NumberOfParts + 1];
            StepsBarPointXSh = new double[NumberOfParts + 1];
            StepsBarPointYSh = new double[NumberOfParts + 1];

            // NDamj counts emitted segments. Diff is 0 until a sloped span is met, 1 on a sloped
            // span, and 2 once that slope has been emitted.
            NDamj = 0;
            int Diff = 0;
            double LongSpanLength3d = 0.0;

            // End of the most recent slope; the closing flat run starts here.
            double LongSpanEndXreal = 0.0;
            double LongSpanEndYreal = 0.0;

            for (int I = 1; I < N; I++)
            {//<<<I
                double XSE = BarsSpanLength2d;
                // Heights are taken relative to MinZ, so the lowest point sits at 0.
                double ZSE = Myglobals.PointZTemp[I] - MinZ;

                // SpanLength2d[I] is the horizontal length of span I.
                BarsSpanLength2d =
                    BarsSpanLength2d + SpanLength2d[I];

                double XEE = BarsSpanLength2d;
                double ZEE = Myglobals.PointZTemp[I + 1] - MinZ;

                if (I == 1)
                {
                    // The first flat run starts at the profile start.
                    LongSpanBegin2d = XSE;
                    LongSpanBeginZ = ZSE;
                }

                if (I == N - 1)
                {
                    ShortSpanBegin2d = XEE;
                    ShortSpanBeginZ = ZEE;
                }

                // Any change in height marks the span as sloped. LongSpanLength3d keeps the true
                // length of the last sloped span met, and later sizes the longitudinal bar
                // extensions.
                if (ZSE != ZEE)
                {
                    Diff = 1;
                    LongSpanLength3d = SpanLength3d[I];
                }

                double XSP = 0.0, YSP = 0.0;
                double XEP = 0.0, YEP = 0.0;

                // J = 1 emits the flat run from the profile start, or from the end of the previous
                // slope, up to the slope, but only when that run has length. J = 2 emits the sloped
                // span itself. Setting Diff to 2 stops
                // this from repeating on the level spans that follow.
                if (Diff == 1)
                {//<<<If Diff=1
                    Diff = 2;
                    // Saved so that the closing flat run can start at the end of this slope.
                    LongSpanEndXreal = XEE;
                    LongSpanEndYreal = ZEE;

                    for (int J = 1; J <= 2; J++)
                    {
                        // Q becomes 1 only when this J has a segment to emit.
                        int Q = 0;
                        if (J == 1)
                        {
                            XSP = LongSpanBegin2d;
                            YSP = LongSpanBeginZ;
                            XEP = XSE;
                            YEP = ZSE;

                            if (XSP != XEP)
                                Q = 1;
                        }

                        if (J == 2)
                        {
                            XSP = XSE;
                            YSP = ZSE;
                            XEP = XEE;
                            YEP = ZEE;
                            Q = 1;
                        }

                        if (Q == 1)
                        {//<<<If Q=1
                            NDamj = NDamj + 1;

                            // Teta uses the height drop, not the rise, so the offset direction
                            // (cos Beta, sin Beta) is perpendicular to the segment and each line
                            // moves to its underside. For a rise of 1 over a run of 1, Teta is
                            // -π/4 and Beta is 3π/4, so a point moves by +0.707d in x and -0.707d
                            // in y.
                            double Teta = System.Math.Atan2(YSP - YEP, XEP - XSP);
                            double Beta = (System.Math.PI / 2.0) - Teta;

                            // Flat example: (0,0) to (2,0) with ConcreteOverlap 0.15 gives Beta
                            // π/2 and a thickness line at y -0.15. Sin(π/2) is exactly 1, so both
                            // ends of a level line shift equally and the line stays exactly level,
                            // which the equality tests later rely on.
                            ThicknessLineX1[NDamj] = XSP - ConcreteOverlap * System.Math.Cos(Beta);
                            ThicknessLineY1[NDamj] = YSP - ConcreteOverlap * System.Math.Sin(Beta);
                            ThicknessLineX2[NDamj] = XEP - ConcreteOverlap * System.Math.Cos(Beta);
                            ThicknessLineY2[NDamj] = YEP - ConcreteOverlap * System.Math.Sin(Beta);

                            ReinforcementLineX1T[NDamj] = XSP - CoverTop * System.Math.Cos(Beta);
                            ReinforcementLineY1T[NDamj] = YSP - CoverTop * System.Math.Sin(Beta);
                            ReinforcementLineX2T[NDamj] = XEP - CoverTop * System.Math.Cos(Beta);
                            ReinforcementLineY2T[NDamj] = YEP - CoverTop * System.Math.Sin(Beta);

                            ReinforcementLineX1T1[NDamj] = XSP - (CoverTop + DiameterUP / 2.0) * System.Math.Cos(Beta);
                            ReinforcementLineY1T1[NDamj] = YSP - (CoverTop + DiameterUP / 2.0) * System.Math.Sin(Beta);
                            ReinforcementLineX2T1[NDamj] = XEP - (CoverTop + DiameterUP / 2.0) * System.Math.Cos(Beta);
                            ReinforcementLineY2T1[NDamj] = YEP - (CoverTop + DiameterUP / 2.0) * System.Math.Sin(Beta);

                            // The bottom line is measured from the thickness line back towards the
                            // profile by CoverBot.
                            ReinforcementLineX1B[NDamj] = XSP - (ConcreteOverlap - CoverBot) * System.Math.Cos(Beta);
                            ReinforcementLineY1B[NDamj] = YSP - (ConcreteOverlap - CoverBot) * System.Math.Sin(Beta);
                            ReinforcementLineX2B[NDamj] = XEP - (ConcreteOverlap - CoverBot) * System.Math.Cos(Beta);
                            ReinforcementLineY2B[NDamj] = YEP - (ConcreteOverlap - CoverBot) * System.Math.Sin(Beta);

                            ReinforcementLineX1B1[NDamj] = XSP - (ConcreteOverlap - CoverBot - DiameterDN / 2.0) * System.Math.Cos(Beta);
                            ReinforcementLineY1B1[NDamj] = YSP - (ConcreteOverlap - CoverBot - DiameterDN / 2.0) * System.Math.Sin(Beta);
                            ReinforcementLineX2B1[NDamj] = XEP - (ConcreteOverlap - CoverBot - DiameterDN / 2.0) * System.Math.Cos(Beta);
                            ReinforcementLineY2B1[NDamj] = YEP - (ConcreteOverlap - CoverBot - DiameterDN / 2.0) * System.Math.Sin(Beta);

                            //========================
                            if (YSP != YEP)
                            {//<<<if YSP<>YEP

                                // Step polylines are built only for sloped segments and use Lx2d
                                // and Ly2d from the slope start, not this segment's own length. A
                                // later sloped segment overwrites the same H slots.
                                for (int H = 1; H <= NumberOfParts; H++)
                                {//<<<for H= 1 to NumberOfParts
                                    double XH1 = XSP + (H - 1) * Lx2d;
                                    double YH1 = YSP + (H - 1) * Ly2d;
                                    double XH2 = XH1;
                                    double YH2 = YSP + H * Ly2d;
                                    double XH3 = XH2;
                                    double YH3 = YH2;
                                    double XH4 = XSP + H * Lx2d;
                                    double YH4 = YH3;

                                    // Each step is a riser up from (XH1+CoverTop, YH1) to
                                    // YH2-CoverTop, then a tread across to XH4. With start (0,0),
                                    // Lx2d 0.3, Ly2d 0.17, CoverTop 0.025 and H=1, the points are
                                    // (0.025,0), (0.025,0.145) and (0.3,0.145).
                                    StepsBarPoints[H] = 3;

                                    StepsBarPointX[H, 1] = XH1 + CoverTop;
                                    StepsBarPointY[H, 1] = YH1;

                                    StepsBarPointX[H, 2] = StepsBarPointX[H, 1];
                                    StepsBarPointY[H, 2] = YH2 - CoverTop;

                                    StepsBarPointX[H, 3] = XH4;
                                    StepsBarPointY[H, 3] = StepsBarPointY[H, 2];
                                }//>>>for H= 1 to NumberOfParts

                            }//>>>if YSP<>YEP

                        }//>>>If Q=1
                    }//>>>for J = 1 to 2

                    // The next flat run starts where this slope ends.
                    LongSpanBegin2d = XEE;
                    LongSpanBeginZ = ZEE;


                }//>>>If Diff=1

                // On the last span, emits the closing flat run from the last slope end to the
                // profile end. If the last span is itself the slope, XSP equals XEP and nothing is
                // added. With no sloped span at all, Diff stays 0 and NDamj stays 0, so every loop
                // below does nothing.
                if (Diff == 2 && I == N - 1)
                {//<<<Else If Diff<>0 and I=N
                    Diff = 2;

                    XSP = LongSpanEndXreal;
                    YSP = LongSpanEndYreal;
                    XEP = XEE;
                    YEP = ZEE;

                    if (XSP != XEP)
                    {
                        NDamj = NDamj + 1;

                        // Same perpendicular offsets as the segments emitted in the J loop.
                        double Teta = System.Math.Atan2(YSP - YEP, XEP - XSP);
                        double Beta = (System.Math.PI / 2.0) - Teta;

                        ThicknessLineX1[NDamj] = XSP - ConcreteOverlap * System.Math.Cos(Beta);
                        ThicknessLineY1[NDamj] = YSP - ConcreteOverlap * System.Math.Sin(Beta);
                        ThicknessLineX2[NDamj] = XEP - ConcreteOverlap * System.Math.Cos(Beta);
                        ThicknessLineY2[NDamj] = YEP - ConcreteOverlap * System.Math.Sin(Beta);

                        ReinforcementLineX1T[NDamj] = XSP - CoverTop * System.Math.Cos(Beta);
                        ReinforcementLineY1T[NDamj] = YSP - CoverTop * System.Math.Sin(Beta);
                        ReinforcementLineX2T[NDamj] = XEP - CoverTop * System.Math.Cos(Beta);
                        ReinforcementLineY2T[NDamj] = YEP - CoverTop * System.Math.Sin(Beta);

                        ReinforcementLineX1T1[NDamj] = XSP - (CoverTop + DiameterUP / 2.0) * System.Math.Cos(Beta);
                        ReinforcementLineY1T1[NDamj] = YSP - (CoverTop + DiameterUP / 2.0) * System.Math.Sin(Beta);
                        ReinforcementLineX2T1[NDamj] = XEP - (CoverTop + DiameterUP / 2.0) * System.Math.Cos(Beta);
                        ReinforcementLineY2T1[NDamj] = YEP - (CoverTop + DiameterUP / 2.0) * System.Math.Sin(Beta);

                        ReinforcementLineX1B[NDamj] = XSP - (ConcreteOverlap - CoverBot) * System.Math.Cos(Beta);
                        ReinforcementLineY1B[NDamj] = YSP - (ConcreteOverlap - CoverBot) * System.Math.Sin(Beta);
                        ReinforcementLineX2B[NDamj] = XEP - (ConcreteOverlap - CoverBot) * System.Math.Cos(Beta);
                        ReinforcementLineY2B[NDamj] = YEP - (ConcreteOverlap - CoverBot) * System.Math.Sin(Beta);

                        ReinforcementLineX1B1[NDamj] = XSP - (ConcreteOverlap - CoverBot - DiameterDN / 2.0) * System.Math.Cos(Beta);
                        ReinforcementLineY1B1[NDamj] = YSP - (ConcreteOverlap - CoverBot - DiameterDN / 2.0) * System.Math.Sin(Beta);
                        ReinforcementLineX2B1[NDamj] = XEP - (ConcreteOverlap - CoverBot - DiameterDN / 2.0) * System.Math.Cos(Beta);
                        ReinforcementLineY2B1[NDamj] = YEP - (ConcreteOverlap - CoverBot - DiameterDN / 2.0) * System.Math.Sin(Beta);
                    }

                }//>>>Else If Diff<>0 and I=N

            }//>>>I

            // PointNumbers is the number of segments emitted above.
            int PointNumbers = NDamj;

            for (int I = 1; I < PointNumbers; I++)
            {
                AmsDraw.TwoLinesIntersection2DFree(0,
                    ThicknessLineX1[I], ThicknessLineY1[I],
                    ThicknessLineX2[I], ThicknessLineY2[I],
                    ThicknessLineX1[I + 1], ThicknessLineY1[I + 1],
                    ThicknessLineX2[I + 1], ThicknessLineY2[I + 1]);

                if (AmsDraw.INTERSECTION == 1)
                {
                    ThicknessLineX2[I] = AmsDraw.Xdouble;
                    ThicknessLineY2[I] = AmsDraw.Ydouble;
                    ThicknessLineX1[I + 1] = AmsDraw.Xdouble;
                    ThicknessLineY1[I + 1] = AmsDraw.Ydouble;
                }
            }

            // The four bar-line families are trimmed the same way, each against its own next
            // segment.
            for (int I = 1; I < PointNumbers; I++)
            {//<<<I
                AmsDraw.TwoLinesIntersection2DFree(0,
                    ReinforcementLineX1T[I], ReinforcementLineY1T[I],
                    ReinforcementLineX2T[I], ReinforcementLineY2T[I],
                    ReinforcementLineX1T[I + 1], ReinforcementLineY1T[I + 1],
                    ReinforcementLineX2T[I + 1], ReinforcementLineY2T[I + 1]);

                if (AmsDraw.INTERSECTION == 1)
                {
                    ReinforcementLineX2T[I] = AmsDraw.Xdouble;
                    ReinforcementLineY2T[I] = AmsDraw.Ydouble;
                    ReinforcementLineX1T[I + 1] = AmsDraw.Xdouble;
                    ReinforcementLineY1T[I + 1] = AmsDraw.Ydouble;
                }

                AmsDraw.TwoLinesIntersection2DFree(0,
                    ReinforcementLineX1T1[I], ReinforcementLineY1T1[I],
                    ReinforcementLineX2T1[I], ReinforcementLineY2T1[I],
                    ReinforcementLineX1T1[I + 1], ReinforcementLineY1T1[I + 1],
                    ReinforcementLineX2T1[I + 1], ReinforcementLineY2T1[I + 1]);

                if (AmsDraw.INTERSECTION == 1)
                {
                    ReinforcementLineX2T1[I] = AmsDraw.Xdouble;
                    ReinforcementLineY2T1[I] = AmsDraw.Ydouble;
                    ReinforcementLineX1T1[I + 1] = AmsDraw.Xdouble;
                    ReinforcementLineY1T1[I + 1] = AmsDraw.Ydouble;
                }

                AmsDraw.TwoLinesIntersection2DFree(0,
                    ReinforcementLineX1B[I], ReinforcementLineY1B[I],
                    ReinforcementLineX2B[I], ReinforcementLineY2B[I],
                    ReinforcementLineX1B[I + 1], ReinforcementLineY1B[I + 1],
                    ReinforcementLineX2B[I + 1], ReinforcementLineY2B[I + 1]);

                if (AmsDraw.INTERSECTION == 1)
                {
                    ReinforcementLineX2B[I] = AmsDraw.Xdouble;
                    ReinforcementLineY2B[I] = AmsDraw.Ydouble;
                    ReinforcementLineX1B[I + 1] = AmsDraw.Xdouble;
                    ReinforcementLineY1B[I + 1] = AmsDraw.Ydouble;
                }

                AmsDraw.TwoLinesIntersection2DFree(0,
                    ReinforcementLineX1B1[I], ReinforcementLineY1B1[I],
                    ReinforcementLineX2B1[I], ReinforcementLineY2B1[I],
                    ReinforcementLineX1B1[I + 1], ReinforcementLineY1B1[I + 1],
                    ReinforcementLineX2B1[I + 1], ReinforcementLineY2B1[I + 1]);

                if (AmsDraw.INTERSECTION == 1)
                {
                    ReinforcementLineX2B1[I] = AmsDraw.Xdouble;
                    ReinforcementLineY2B1[I] = AmsDraw.Ydouble;
                    ReinforcementLineX1B1[I + 1] = AmsDraw.Xdouble;
                    ReinforcementLineY1B1[I + 1] = AmsDraw.Ydouble;
                }
            }//>>>I

            // Top distribution bars are placed only on level segments of the T1 line.
            for (int I = 1; I <= PointNumbers; I++)
            {//<<<I
                double dTopX1 = ReinforcementLineX1T1[I];
                double dTopY1 = ReinforcementLineY1T1[I];
                double dTopX2 = ReinforcementLineX2T1[I];
                double dTopY2 = ReinforcementLineY2T1[I];

                if (dTopY1 == dTopY2)
                {
                    ShearBarsDT[I] = DiameterUP;
                    ShearBarsNT[I] = BarNumUP;

                    // Example: R 2.3 and BarNumUP 5 give SU 0.2 and R/SU 11.5, so Stack is 12. SU
                    // then becomes 2.3/12 ≈ 0.1917, so the spacing divides the length evenly.
                    double R = AmsDraw.Length2D(dTopX1, dTopY1, dTopX2, dTopY2);
                    double SU = 1.0 / ShearBarsNT[I];
                    int Stack = (int)Math.Ceiling(R / SU);
                    int JJ = 0;

                    SU = R / Stack;

                    // Unit vector along the segment; each bar sits JJ spacings from the start.
                    double uTopX = (dTopX2 - dTopX1) / R;
                    double uTopY = (dTopY2 - dTopY1) / R;

                    // Only the last segment gets an extra bar at its end point. On other segments
                    // that point is the next segment's first bar (JJ=0), so corners are not
                    // doubled.
                    if (I == PointNumbers)
                        Stack = Stack + 1;

                    ShearBarsT[I] = Stack;

                    for (JJ = 0; JJ < ShearBarsT[I]; JJ++)
                    {
                        ShearBarXT[I, JJ] = dTopX1 + JJ * SU * uTopX;
                        ShearBarYT[I, JJ] = dTopY1 + JJ * SU * uTopY;
                        ShearBarDT[I, JJ] = ShearBarsDT[I];
                    }
                }
            }//>>>I

            // Bottom distribution bars go on every B1 segment, level or sloped, using the same
            // spacing rule as the top bars.
            for (int I = 1; I <= PointNumbers; I++)
            {//<<<I
                ShearBarsDB[I] = DiameterDN;
                ShearBarsNB[I] = BarNumDN;

                double dBotX1 = ReinforcementLineX1B1[I];
                double dBotY1 = ReinforcementLineY1B1[I];
                double dBotX2 = ReinforcementLineX2B1[I];
                double dBotY2 = ReinforcementLineY2B1[I];

                double R = AmsDraw.Length2D(dBotX1, dBotY1, dBotX2, dBotY2);
                double SU = 1.0 / ShearBarsNB[I];
                int Stack = (int)Math.Ceiling(R / SU);
                int JJ = 0;

                SU = R / Stack;

                double uBotX = (dBotX2 - dBotX1) / R;
                double uBotY = (dBotY2 - dBotY1) / R;

                if (I == PointNumbers)
                    Stack = Stack + 1;

                ShearBarsB[I] = Stack;

                for (JJ = 0; JJ < ShearBarsB[I]; JJ++)
                {
                    ShearBarXB[I, JJ] = dBotX1 + JJ * SU * uBotX;
                    ShearBarYB[I, JJ] = dBotY1 + JJ * SU * uBotY;
                    ShearBarDB[I, JJ] = ShearBarsDB[I];
                }
            }//>>>I

            // Longitudinal bars are rebuilt from zero on each call.
            LongitudinalBarsNumber = 0;
            // SUU works out to 0.7 and is a fixed extension. SU below is a third of
            // LongSpanLength3d.
            double RealInc = 0.014;
            int L = 0;

            double RealXNext, RealYNext;
            double RealXNextT, RealYNextT;

            // Works on the B lines. L is set to 1 once a sloped segment is met, so that the first
            // level segment after it adds the closing bars.
            for (int I = 1; I <= PointNumbers; I++)
            {//<<<I
                double dBotX1 = ReinforcementLineX1B[I];
                double dBotY1 = ReinforcementLineY1B[I];
                double dBotX2 = ReinforcementLineX2B[I];
                double dBotY2 = ReinforcementLineY2B[I];

                if (dBotY1 != dBotY2)
                {
                    L = 1;
                    double R = LongSpanLength3d;

                    double SU = R / 3.0;
                    double SUU = 50.0 * RealInc;

                    // The sloped bottom line is crossed with the next segment's top line.
                    AmsDraw.TwoLinesIntersection2DFree(0,
                        dBotX1, dBotY1, dBotX2, dBotY2,
                        ReinforcementLineX1T[I + 1], ReinforcementLineY1T[I + 1],
                        ReinforcementLineX2T[I + 1], ReinforcementLineY2T[I + 1]);

                    // Type 0 bar with four points: a horizontal tail SU back from the line start,
                    // the start, the crossing, then a horizontal tail SUU forward.
                    if (AmsDraw.INTERSECTION == 1)
                    {
                        LongitudinalBarsNumber = LongitudinalBarsNumber + 1;
                        LongitudinalBarType[LongitudinalBarsNumber] = 0;
                        LongitudinalBarPoints[LongitudinalBarsNumber] = 4;

                        LongitudinalBarX[LongitudinalBarsNumber, 1] = dBotX1 - SU;
                        LongitudinalBarY[LongitudinalBarsNumber, 1] = dBotY1;
                        LongitudinalBarX[LongitudinalBarsNumber, 2] = dBotX1;
                        LongitudinalBarY[LongitudinalBarsNumber, 2] = dBotY1;
                        LongitudinalBarX[LongitudinalBarsNumber, 3] = AmsDraw.Xdouble;
                        LongitudinalBarY[LongitudinalBarsNumber, 3] = AmsDraw.Ydouble;
                        LongitudinalBarX[LongitudinalBarsNumber, 4] = AmsDraw.Xdouble + SUU;
                        LongitudinalBarY[LongitudinalBarsNumber, 4] = AmsDraw.Ydouble;
                    }

                    for (int H = 1; H <= NumberOfParts; H++)
                    {//<<<Steps

                        // The shear point copies corner 2 and the diameters; corner 2 itself is
                        // not moved below.
                        StepBarDSh[H] = StepsBarsDSh;
                        StepsBarPointXSh[H] = StepsBarPointX[H, 2];
                        StepsBarPointYSh[H] = StepsBarPointY[H, 2];

                        StepBarD[H] = StepsBarsD;

                        double X11 = StepsBarPointX[H, 1];
                        double Y11 = StepsBarPointY[H, 1];
                        double X21 = StepsBarPointX[H, 2];
                        double Y21 = StepsBarPointY[H, 2];

                        // The riser's lower end is moved onto the bottom bar line where the two
                        // meet.
                        AmsDraw.TwoLinesIntersection2DFree(0,
                            dBotX1, dBotY1, dBotX2, dBotY2,
                            X11, Y11, X21, Y21);

                        if (AmsDraw.INTERSECTION == 1)
                        {
                            StepsBarPointX[H, 1] = AmsDraw.Xdouble;
                            StepsBarPointY[H, 1] = AmsDraw.Ydouble;
                        }

                        X11 = StepsBarPointX[H, 2];
                        Y11 = StepsBarPointY[H, 2];
                        X21 = StepsBarPointX[H, 3];
                        Y21 = StepsBarPointY[H, 3];

                        // The tread's far end is moved onto the bottom bar line where the two
                        // meet.
                        AmsDraw.TwoLinesIntersection2DFree(0,
                            dBotX1, dBotY1, dBotX2, dBotY2,
                            X11, Y11, X21, Y21);

                        if (AmsDraw.INTERSECTION == 1)
                        {
                            StepsBarPointX[H, 3] = AmsDraw.Xdouble;
                            StepsBarPointY[H, 3] = AmsDraw.Ydouble;
                        }
                    }//>>>Steps
                }
                else
                {
                    // For a level segment, the next segment's top line is examined.
                    RealXNextT = ReinforcementLineX1T[I + 1];
                    RealYNextT = ReinforcementLineY1T[I + 1];
                    RealXNext = ReinforcementLineX2T[I + 1];
                    RealYNext = ReinforcementLineY2T[I + 1];

                    bool Joined = false;

                    // Runs only when the next top line is sloped, i.e. on a level run just before
                    // a slope.
                    if (RealYNextT != RealYNext)
                    {//<<<if RealYNextT<>RealYNext Then
                        // Here Teta is the plain direction of the next slope, used to run the
                        // extensions along it.
                        double Teta = Math.Atan2(RealYNext - RealYNextT, RealXNext - RealXNextT);
                        double R = LongSpanLength3d;
                        double SU = R / 3.0;
                        double SUU = 50.0 * RealInc;

                        AmsDraw.TwoLinesIntersection2DFree(0,
                            dBotX1, dBotY1, dBotX2, dBotY2,
                            RealXNextT, RealYNextT, RealXNext, RealYNext);

                        if (AmsDraw.INTERSECTION == 1)
                        {
                            // Type 1 bar: SUU horizontally before the crossing, the crossing, then
                            // SU along the slope.
                            LongitudinalBarsNumber = LongitudinalBarsNumber + 1;
                            LongitudinalBarType[LongitudinalBarsNumber] = 1;
                            LongitudinalBarPoints[LongitudinalBarsNumber] = 3;

                            LongitudinalBarX[LongitudinalBarsNumber, 1] = AmsDraw.Xdouble - SUU;
                            LongitudinalBarY[LongitudinalBarsNumber, 1] = AmsDraw.Ydouble;

                            LongitudinalBarX[LongitudinalBarsNumber, 2] = AmsDraw.Xdouble;
                            LongitudinalBarY[LongitudinalBarsNumber, 2] = AmsDraw.Ydouble;

                            LongitudinalBarX[LongitudinalBarsNumber, 3] = AmsDraw.Xdouble + SU * Math.Cos(Teta);
                            LongitudinalBarY[LongitudinalBarsNumber, 3] = AmsDraw.Ydouble + SU * Math.Sin(Teta);
                        }

                        // dBot now holds this segment's top line, which is crossed with the next
                        // bottom line. These values stay in dBot for the block below if it runs.
                        dBotX1 = ReinforcementLineX1T[I];
                        dBotY1 = ReinforcementLineY1T[I];
                        dBotX2 = ReinforcementLineX2T[I];
                        dBotY2 = ReinforcementLineY2T[I];

                        RealXNextT = ReinforcementLineX1B[I + 1];
                        RealYNextT = ReinforcementLineY1B[I + 1];
                        RealXNext = ReinforcementLineX2B[I + 1];
                        RealYNext = ReinforcementLineY2B[I + 1];

                        AmsDraw.TwoLinesIntersection2DFree(0,
                            dBotX1, dBotY1, dBotX2, dBotY2,
                            RealXNextT, RealYNextT, RealXNext, RealYNext);

                        if (AmsDraw.INTERSECTION == 1)
                        {
                            // Type 2 bar from the top-line start through the crossing, then SUU
                            // along the slope. Joined is set only when this crossing is found.
                            LongitudinalBarsNumber = LongitudinalBarsNumber + 1;
                            LongitudinalBarType[LongitudinalBarsNumber] = 2;
                            LongitudinalBarPoints[LongitudinalBarsNumber] = 3;

                            LongitudinalBarX[LongitudinalBarsNumber, 1] = dBotX1;
                            LongitudinalBarY[LongitudinalBarsNumber, 1] = dBotY1;

                            LongitudinalBarX[LongitudinalBarsNumber, 2] = AmsDraw.Xdouble;
                            LongitudinalBarY[LongitudinalBarsNumber, 2] = AmsDraw.Ydouble;

                            LongitudinalBarX[LongitudinalBarsNumber, 3] = AmsDraw.Xdouble + SUU * Math.Cos(Teta);
                            LongitudinalBarY[LongitudinalBarsNumber, 3] = AmsDraw.Ydouble + SUU * Math.Sin(Teta);

                            Joined = true;
                        }

                    }//>>>if RealYNextT<>RealYNext Then

                    // A level run after a slope that was not joined. L is reset so only the first
                    // such segment gets bars. I-1 is valid because L is 1 only after an earlier
                    // sloped segment.
                    if (!Joined && L == 1)
                    {
                        L = 0;
                        RealXNextT = ReinforcementLineX1T[I - 1];
                        RealYNextT = ReinforcementLineY1T[I - 1];
                        RealXNext = ReinforcementLineX2T[I - 1];
                        RealYNext = ReinforcementLineY2T[I - 1];

                        // Direction of the previous segment's top line, i.e. the preceding slope.
                        double Teta = Math.Atan2(RealYNext - RealYNextT, RealXNext - RealXNextT);
                        double R = LongSpanLength3d;
                        double SU = R / 3.0;
                        double SUU = 50.0 * RealInc;

                        AmsDraw.TwoLinesIntersection2DFree(0,
                            dBotX1, dBotY1, dBotX2, dBotY2,
                            RealXNextT, RealYNextT, RealXNext, RealYNext);

                        if (AmsDraw.INTERSECTION == 1)
                        {
                            // Type 1 bar from SUU back along the slope, through the crossing, to
                            // the end of the current dBot line.
                            LongitudinalBarsNumber = LongitudinalBarsNumber + 1;
                            LongitudinalBarType[LongitudinalBarsNumber] = 1;
                            LongitudinalBarPoints[LongitudinalBarsNumber] = 3;

                            LongitudinalBarX[LongitudinalBarsNumber, 1] = AmsDraw.Xdouble - SUU * Math.Cos(Teta);
                            LongitudinalBarY[LongitudinalBarsNumber, 1] = AmsDraw.Ydouble - SUU * Math.Sin(Teta);

                            LongitudinalBarX[LongitudinalBarsNumber, 2] = AmsDraw.Xdouble;
                            LongitudinalBarY[LongitudinalBarsNumber, 2] = AmsDraw.Ydouble;

                            LongitudinalBarX[LongitudinalBarsNumber, 3] = dBotX2;
                            LongitudinalBarY[LongitudinalBarsNumber, 3] = dBotY2;
                        }

                        // This segment's own top line.
                        RealXNextT = ReinforcementLineX1T[I];
                        RealYNextT = ReinforcementLineY1T[I];
                        RealXNext = ReinforcementLineX2T[I];
                        RealYNext = ReinforcementLineY2T[I];

                        // Added with no intersection test: a tail SU back along the slope
                        // direction before the top-line start, then the top line itself.
                        LongitudinalBarsNumber = LongitudinalBarsNumber + 1;
                        LongitudinalBarType[LongitudinalBarsNumber] = 2;
                        LongitudinalBarPoints[LongitudinalBarsNumber] = 3;

                        LongitudinalBarX[LongitudinalBarsNumber, 1] = RealXNextT - SU * Math.Cos(Teta);
                        LongitudinalBarY[LongitudinalBarsNumber, 1] = RealYNextT - SU * Math.Sin(Teta);

                        LongitudinalBarX[LongitudinalBarsNumber, 2] = RealXNextT;
                        LongitudinalBarY[LongitudinalBarsNumber, 2] = RealYNextT;

                        LongitudinalBarX[LongitudinalBarsNumber, 3] = RealXNext;
                        LongitudinalBarY[LongitudinalBarsNumber, 3] = RealYNext;
                    }
                }

            }//>>>I

        }//>>>Subroutine CalculatBars000000
    }
}//<<<Namespace
