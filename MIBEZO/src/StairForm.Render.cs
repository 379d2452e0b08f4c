/*
 * Builds and draws a 2D elevation of a stair slab from the profile points held in Myglobals.
 * CalculatBarsOld walks the profile segments and offsets each one perpendicular to itself by the
 * slab thickness and by the top and bottom covers. It joins neighbouring offset segments at their
 * crossings, spaces shear-bar positions along them, and lays out bent longitudinal bars and step
 * bars around changes between flat and sloped segments, storing everything in the form's array
 * fields. DrawDiagramStress paints the selected stair's profile onto a fresh bitmap in
 * pictureBox1. When the chosen result set's largest magnitude exceeds 1, it also plots that result
 * as a scaled diagram perpendicular to each segment, with value labels. Both methods read shared
 * form state such as MinZ, AllZ, SpanLength2d and the MainForm held in F.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class StairForm : Form
    {
            //-Bars--------------
            void CalculatBarsOld()
            {
                //-Information------------
                int PointNumbers = Myglobals.PointNumbersTemp;
                // Thickness and node count are parsed from textBox5 and textBox2 with Convert, so
                // non-numeric text throws before any array field is replaced; the covers stay 0
                // when the section number is not found in StairSectionStoreAccess or maps to null.
                double PropertyThickness = (double)Convert.ToDouble(textBox5.Text);
                int SecN = ((MainForm)F).StairElement[Stair.SelectedforProp].Section;
                double CoverTop = 0;
                double CoverBottom = 0;
                StructuralStairSection stairSection;
                if (StairSectionStoreAccess.TryGet(SecN, out stairSection) && stairSection != null)
                {
                    // Section covers are divided by 1000 before being used as offsets, so a stored
                    // cover of 25 moves the line by 0.025.
                    CoverTop = stairSection.CoverTop / 1000.0;
                    CoverBottom = stairSection.CoverBottom / 1000.0;
                }
                int NumberofNode = Convert.ToInt32(textBox2.Text);
                // lstep and hstep split MaidaLength and AllZ evenly into NumberofNode parts and
                // give the horizontal and vertical leg of each L-shaped step bar; MaidaLength 3
                // and AllZ 1.5 with 10 nodes give legs of 0.3 and 0.15.
                double lstep = (MaidaLength / NumberofNode);
                double hstep = AllZ / NumberofNode;
                double X = 0;
                //-----------------------
                ThicknessLineX1 = new double[PointNumbers + 1];
                // Every per-segment array gets PointNumbers + 1 slots and is filled from index 1,
                // leaving slot 0 unused; later loops read index I + 1 for the last segment, which
                // these sizes keep inside the arrays.
                ThicknessLineY1 = new double[PointNumbers + 1];
                ThicknessLineX2 = new double[PointNumbers + 1];
                ThicknessLineY2 = new double[PointNumbers + 1];
                //-----------------------
                ReinforcementLineX1T = new double[PointNumbers + 1];
                ReinforcementLineY1T = new double[PointNumbers + 1];
                ReinforcementLineX2T = new double[PointNumbers + 1];
                ReinforcementLineY2T = new double[PointNumbers + 1];
                //-----------------------
                ReinforcementLineX1T1 = new double[PointNumbers + 1];
                ReinforcementLineY1T1 = new double[PointNumbers + 1];
                ReinforcementLineX2T1 = new double[PointNumbers + 1];
                ReinforcementLineY2T1 = new double[PointNumbers + 1];
                //-----------------------
                ReinforcementLineX1B = new double[PointNumbers + 1];
                ReinforcementLineY1B = new double[PointNumbers + 1];
                ReinforcementLineX2B = new double[PointNumbers + 1];
                ReinforcementLineY2B = new double[PointNumbers + 1];
                //-----------------------
                ReinforcementLineX1B1 = new double[PointNumbers + 1];
                ReinforcementLineY1B1 = new double[PointNumbers + 1];
                ReinforcementLineX2B1 = new double[PointNumbers + 1];
                ReinforcementLineY2B1 = new double[PointNumbers + 1];
                //-----------------------
                ShearBarsT = new int[PointNumbers + 1];
                // Shear-bar positions are kept per segment with room for 100 entries (columns 0 to
                // 99), which caps how many positions a single segment can hold.
                ShearBarXT = new double[PointNumbers + 1, 100];
                ShearBarYT = new double[PointNumbers + 1, 100];
                //-----------------------
                ShearBarsB = new int[PointNumbers + 1];
                ShearBarXB = new double[PointNumbers + 1, 100];
                ShearBarYB = new double[PointNumbers + 1, 100];
                //-----------------------
                double X1 = 0.00;
                double Y1 = 0.00;
                double X2 = 0.00;
                double Y2 = 0.00;
                // StirrupSpacing acts as a count per unit length, giving a spacing of 1 / 5 = 0.2
                // below; DeformedBarDiameter 0.025 places the T1 and B1 lines half a bar (0.0125)
                // inward from the T and B lines.
                double StirrupSpacing = 5;
                double DeformedBarDiameter = 0.025;
                // Step-bar arrays are indexed by node K from 1 to NumberofNode, with the three
                // points of each bar in columns 1 to 3.
                StepsBarPoints = new int[NumberofNode + 1];
                StepsBarPointX = new double[NumberofNode + 1, 4];
                StepsBarPointY = new double[NumberofNode + 1, 4];
                for (int I = 1; I < PointNumbers; I++)
                {
                    double AX = X;
                    double AY = Myglobals.PointZTemp[I] - MinZ;
                    X += SpanLength2d[I];
                    double BX = X;
                    double BY = Myglobals.PointZTemp[I + 1] - MinZ;
                    // X1,Y1 capture the start of the first segment and X2,Y2 the end of the last
                    // one.
                    if (I == 1)
                    {
                        X1 = AX;
                        Y1 = AY;
                    }
                    if (I == PointNumbers - 1)
                    {
                        X2 = BX;
                        Y2 = BY;
                    }
                    // steps is the segment's slope angle with Y negated, and stepsfinal = pi/2 -
                    // steps makes (cos, sin) of it a unit normal; subtracting multiples of that
                    // normal moves a point below the segment. For a flat segment steps = 0 and
                    // stepsfinal = pi/2, so every offset line keeps X and just lowers Y by its
                    // offset.
                    double steps = Math.Atan2((AY - BY), (BX - AX));
                    double stepsfinal = Math.PI / 2 - steps;
                    // The thickness line is the slab underside, one full PropertyThickness below
                    // the profile.
                    ThicknessLineX1[I] = AX - PropertyThickness * Math.Cos(stepsfinal);
                    ThicknessLineY1[I] = AY - PropertyThickness * Math.Sin(stepsfinal);
                    ThicknessLineX2[I] = BX - PropertyThickness * Math.Cos(stepsfinal);
                    ThicknessLineY2[I] = BY - PropertyThickness * Math.Sin(stepsfinal);
                    //-----------------------
                    ReinforcementLineX1T[I] = AX - CoverTop * Math.Cos(stepsfinal);
                    ReinforcementLineY1T[I] = AY - CoverTop * Math.Sin(stepsfinal);
                    ReinforcementLineX2T[I] = BX - CoverTop * Math.Cos(stepsfinal);
                    ReinforcementLineY2T[I] = BY - CoverTop * Math.Sin(stepsfinal);
                    //-----------------------
                    ReinforcementLineX1T1[I] = AX - (CoverTop + DeformedBarDiameter / 2) * Math.Cos(stepsfinal);
                    ReinforcementLineY1T1[I] = AY - (CoverTop + DeformedBarDiameter / 2) * Math.Sin(stepsfinal);
                    ReinforcementLineX2T1[I] = BX - (CoverTop + DeformedBarDiameter / 2) * Math.Cos(stepsfinal);
                    ReinforcementLineY2T1[I] = BY - (CoverTop + DeformedBarDiameter / 2) * Math.Sin(stepsfinal);
                    //-----------------------
                    ReinforcementLineX1B[I] = AX - (PropertyThickness - CoverBottom) * Math.Cos(stepsfinal);
                    ReinforcementLineY1B[I] = AY - (PropertyThickness - CoverBottom) * Math.Sin(stepsfinal);
                    ReinforcementLineX2B[I] = BX - (PropertyThickness - CoverBottom) * Math.Cos(stepsfinal);
                    ReinforcementLineY2B[I] = BY - (PropertyThickness - CoverBottom) * Math.Sin(stepsfinal);
                    //-----------------------
                    ReinforcementLineX1B1[I] = AX - (PropertyThickness - CoverBottom - DeformedBarDiameter / 2) * Math.Cos(stepsfinal);
                    ReinforcementLineY1B1[I] = AY - (PropertyThickness - CoverBottom - DeformedBarDiameter / 2) * Math.Sin(stepsfinal);
                    ReinforcementLineX2B1[I] = BX - (PropertyThickness - CoverBottom - DeformedBarDiameter / 2) * Math.Cos(stepsfinal);
                    ReinforcementLineY2B1[I] = BY - (PropertyThickness - CoverBottom - DeformedBarDiameter / 2) * Math.Sin(stepsfinal);
                    //---------------------                 
                    if (Myglobals.PointZTemp[I] != Myglobals.PointZTemp[I + 1])
                    {
                        // Step bars are built only on sloped segments. Node K gets an L shape
                        // rising from (NX1 + CoverTop, NY1) up to height NY2 - CoverTop, then
                        // running across to NX4 = AX + K * lstep. Every sloped segment writes the
                        // same K slots, so the values of the last sloped segment remain.
                        for (int K = 1; K <= NumberofNode; K++)
                        {
                            double NX1 = AX + (K - 1) * lstep;
                            double NY1 = AY + (K - 1) * hstep;
                            double NX2 = NX1;
                            double NY2 = AY + K * hstep;
                            double NX3 = NX2;
                            double NY3 = NY2;
                            double NX4 = AX + K * lstep;
                            double NY4 = NY3;
                            // StepsBarPoints[K] = 3 records that columns 1 to 3 of this node are
                            // filled.
                            StepsBarPoints[K] = 3;
                            StepsBarPointX[K, 1] = NX1 + CoverTop;
                            StepsBarPointY[K, 1] = NY1;
                            StepsBarPointX[K, 2] = StepsBarPointX[K, 1];
                            StepsBarPointY[K, 2] = NY2 - CoverTop;
                            StepsBarPointX[K, 3] = NX4;
                            StepsBarPointY[K, 3] = StepsBarPointY[K, 2];



                        }
                    }
                }
                // From here PointNumbers counts segments instead of points: 5 points make 4
                // segments, indexed 1 to 4.
                PointNumbers--;
                for (int I = 1; I < PointNumbers; I++)
                {
                    AmsDraw.TwoLinesIntersection2DFree(0,
                   ThicknessLineX1[I], ThicknessLineY1[I], ThicknessLineX2[I], ThicknessLineY2[I], ThicknessLineX1[I + 1], ThicknessLineY1[I + 1], ThicknessLineX2[I + 1], ThicknessLineY2[I + 1]);
                    if (AmsDraw.INTERSECTION == 1)
                    {
                        ThicknessLineX2[I] = AmsDraw.Xdouble;
                        ThicknessLineY2[I] = AmsDraw.Ydouble;
                        ThicknessLineX1[I + 1] = AmsDraw.Xdouble;
                        ThicknessLineY1[I + 1] = AmsDraw.Ydouble;
                    }
                }
                // The same joining runs for the four reinforcement lines T, T1, B and B1 in turn,
                // each reading the shared AmsDraw result right after its own call.
                for (int I = 1; I < PointNumbers; I++)
                {
                    AmsDraw.TwoLinesIntersection2DFree(0,
                    ReinforcementLineX1T[I], ReinforcementLineY1T[I], ReinforcementLineX2T[I], ReinforcementLineY2T[I], ReinforcementLineX1T[I + 1], ReinforcementLineY1T[I + 1], ReinforcementLineX2T[I + 1], ReinforcementLineY2T[I + 1]);
                    if (AmsDraw.INTERSECTION == 1)
                    {
                        ReinforcementLineX2T[I] = AmsDraw.Xdouble;
                        ReinforcementLineY2T[I] = AmsDraw.Ydouble;
                        ReinforcementLineX1T[I + 1] = AmsDraw.Xdouble;
                        ReinforcementLineY1T[I + 1] = AmsDraw.Ydouble;
                    }
                    AmsDraw.TwoLinesIntersection2DFree(0,
                    ReinforcementLineX1T1[I], ReinforcementLineY1T1[I], ReinforcementLineX2T1[I], ReinforcementLineY2T1[I], ReinforcementLineX1T1[I + 1], ReinforcementLineY1T1[I + 1], ReinforcementLineX2T1[I + 1], ReinforcementLineY2T1[I + 1]);
                    if (AmsDraw.INTERSECTION == 1)
                    {
                        ReinforcementLineX2T1[I] = AmsDraw.Xdouble;
                        ReinforcementLineY2T1[I] = AmsDraw.Ydouble;
                        ReinforcementLineX1T1[I + 1] = AmsDraw.Xdouble;
                        ReinforcementLineY1T1[I + 1] = AmsDraw.Ydouble;
                    }
                    AmsDraw.TwoLinesIntersection2DFree(0,
                    ReinforcementLineX1B[I], ReinforcementLineY1B[I], ReinforcementLineX2B[I], ReinforcementLineY2B[I], ReinforcementLineX1B[I + 1], ReinforcementLineY1B[I + 1], ReinforcementLineX2B[I + 1], ReinforcementLineY2B[I + 1]);
                    if (AmsDraw.INTERSECTION == 1)
                    {
                        ReinforcementLineX2B[I] = AmsDraw.Xdouble;
                        ReinforcementLineY2B[I] = AmsDraw.Ydouble;
                        ReinforcementLineX1B[I + 1] = AmsDraw.Xdouble;
                        ReinforcementLineY1B[I + 1] = AmsDraw.Ydouble;
                    }
                    AmsDraw.TwoLinesIntersection2DFree(0,
                    ReinforcementLineX1B1[I], ReinforcementLineY1B1[I], ReinforcementLineX2B1[I], ReinforcementLineY2B1[I], ReinforcementLineX1B1[I + 1], ReinforcementLineY1B1[I + 1], ReinforcementLineX2B1[I + 1], ReinforcementLineY2B1[I + 1]);
                    if (AmsDraw.INTERSECTION == 1)
                    {
                        ReinforcementLineX2B1[I] = AmsDraw.Xdouble;
                        ReinforcementLineY2B1[I] = AmsDraw.Ydouble;
                        ReinforcementLineX1B1[I + 1] = AmsDraw.Xdouble;
                        ReinforcementLineY1B1[I + 1] = AmsDraw.Ydouble;
                    }
                }
                // Top shear positions are placed only along flat T1 segments, those with equal end
                // heights; sloped segments keep ShearBarsT at its initial 0.
                for (int I = 1; I <= PointNumbers; I++)
                {
                    double X12 = ReinforcementLineX1T1[I];
                    double Y12 = ReinforcementLineY1T1[I];
                    double X22 = ReinforcementLineX2T1[I];
                    double Y22 = ReinforcementLineY2T1[I];
                    //---------------------------                    
                    if (Y12 == Y22)
                    {
                        // The spacing is rounded so a whole number of equal gaps fits the segment:
                        // a length of 0.9 gives ceil(0.9 / 0.2) = 5 gaps of 0.18, with positions
                        // at J * 0.18 from the start. The end point is excluded except on the last
                        // segment, where SubSteps++ adds one more position landing exactly on it.
                        double Step = AmsDraw.Length2D(X12, Y12, X22, Y22);
                        double Center = 1 / StirrupSpacing;
                        int SubSteps = (int)Math.Ceiling(Step / Center);
                        Center = Step / SubSteps;
                        double NormalX = (X22 - X12) / Step;
                        double NormalY = (Y22 - Y12) / Step;
                        if (I == PointNumbers) SubSteps++;
                        ShearBarsT[I] = SubSteps;
                        for (int J = 0; J < ShearBarsT[I]; J++)
                        {
                            ShearBarXT[I, J] = X12 + J * Center * NormalX;
                            ShearBarYT[I, J] = Y12 + J * Center * NormalY;
                        }
                    }
                }
                // Bottom positions use the same rounding along every B1 segment, flat or sloped.
                for (int I = 1; I <= PointNumbers; I++)
                {
                    double X12 = ReinforcementLineX1B1[I];
                    double Y12 = ReinforcementLineY1B1[I];
                    double X22 = ReinforcementLineX2B1[I];
                    double Y22 = ReinforcementLineY2B1[I];
                    double Step = AmsDraw.Length2D(X12, Y12, X22, Y22);
                    double Center = 1 / StirrupSpacing;
                    int SubSteps = (int)Math.Ceiling(Step / Center);
                    Center = Step / SubSteps;
                    double NormalX = (X22 - X12) / Step;
                    double NormalY = (Y22 - Y12) / Step;
                    if (I == PointNumbers) SubSteps++;
                    ShearBarsB[I] = SubSteps;
                    for (int J = 0; J < ShearBarsB[I]; J++)
                    {
                        ShearBarXB[I, J] = X12 + J * Center * NormalX;
                        ShearBarYB[I, J] = Y12 + J * Center * NormalY;
                    }
                }
                //---------------------------
                LongitudinalBarsNumber = 0;

                // Bars are numbered from 1 in the LongitudinalBar arrays, and resetting the
                // counter makes each run rebuild the list. RebarDiameter 0.014 sets the straight
                // extension BB0 = 50 * 0.014 = 0.7 used at bar ends.
                double RebarDiameter = Convert.ToDouble(0.014);
                // Dastak becomes 1 at a sloped bottom line and is cleared at the next flat one
                // that reaches its block. It can only be 1 from I = 2 onward, which keeps the I -
                // 1 reads below inside the arrays.
                int Dastak = 0;
                // Bars are chosen by comparing each segment's B line with the T and B lines of its
                // neighbours.
                for (int I = 1; I <= PointNumbers; I++)
                {
                    double B1X1 = ReinforcementLineX1B[I];
                    double B1Y1 = ReinforcementLineY1B[I];
                    double B1X2 = ReinforcementLineX2B[I];
                    double B1Y2 = ReinforcementLineY2B[I];
                    double B2X1 = ReinforcementLineX1B[I + 1];
                    double B2Y1 = ReinforcementLineY1B[I + 1];
                    double B2X2 = ReinforcementLineX2B[I + 1];
                    double B2Y2 = ReinforcementLineY2B[I + 1];
                    // On a sloped bottom line a 4-point type 0 bar is built. It starts BL2, a
                    // third of the segment's 3D length, horizontally before the bottom line's
                    // start, runs to that start and follows the bottom line to its crossing with
                    // the next segment's top line. It then continues 0.7 horizontally, so a 3D
                    // length of 4.5 puts the first point 1.5 to the left.
                    if (B1Y1 != B1Y2)
                    {
                        Dastak = 1;
                        double BL = SpanLength3d[I];
                        double BL2 = BL / 3;
                        double BB0 = 50 * RebarDiameter;
                        //-----------

                        //-----------
                        AmsDraw.TwoLinesIntersection2DFree(0,
                                       B1X1, B1Y1, B1X2, B1Y2, ReinforcementLineX1T[I + 1], ReinforcementLineY1T[I + 1], ReinforcementLineX2T[I + 1], ReinforcementLineY2T[I + 1]);
                        if (AmsDraw.INTERSECTION == 1)
                        {
                            LongitudinalBarsNumber++;
                            LongitudinalBarType[LongitudinalBarsNumber] = 0;
                            LongitudinalBarPoints[LongitudinalBarsNumber] = 4;
                            LongitudinalBarX[LongitudinalBarsNumber, 1] = B1X1 - BL2;
                            LongitudinalBarY[LongitudinalBarsNumber, 1] = B1Y1;
                            LongitudinalBarX[LongitudinalBarsNumber, 2] = B1X1;
                            LongitudinalBarY[LongitudinalBarsNumber, 2] = B1Y1;
                            LongitudinalBarX[LongitudinalBarsNumber, 3] = AmsDraw.Xdouble;
                            LongitudinalBarY[LongitudinalBarsNumber, 3] = AmsDraw.Ydouble;
                            LongitudinalBarX[LongitudinalBarsNumber, 4] = AmsDraw.Xdouble + BB0;
                            LongitudinalBarY[LongitudinalBarsNumber, 4] = AmsDraw.Ydouble;
                        }
                        // The step bars are then clipped to this bottom line. Where the vertical
                        // leg crosses it, the crossing replaces column 1; where the horizontal leg
                        // crosses it, the crossing replaces column 3. Column 2, the corner, is
                        // left as is.
                        for (int J = 1; J <= NumberofNode; J++)
                        {
                            double I1X = StepsBarPointX[J, 1];
                            double I1Y = StepsBarPointY[J, 1];
                            double I2X = StepsBarPointX[J, 2];
                            double I2Y = StepsBarPointY[J, 2];
                            AmsDraw.TwoLinesIntersection2DFree(0,
                                      B1X1, B1Y1, B1X2, B1Y2, I1X, I1Y, I2X, I2Y);
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                StepsBarPointX[J, 1] = AmsDraw.Xdouble;
                                StepsBarPointY[J, 1] = AmsDraw.Ydouble;
                            }
                            I1X = StepsBarPointX[J, 2];
                            I1Y = StepsBarPointY[J, 2];
                            I2X = StepsBarPointX[J, 3];
                            I2Y = StepsBarPointY[J, 3];
                            AmsDraw.TwoLinesIntersection2DFree(0,
                                      B1X1, B1Y1, B1X2, B1Y2, I1X, I1Y, I2X, I2Y);
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                StepsBarPointX[J, 3] = AmsDraw.Xdouble;
                                StepsBarPointY[J, 3] = AmsDraw.Ydouble;
                            }
                        }
                    }
                    else
                    {
                        // On a flat bottom line the next segment's top line is tested; if that
                        // line slopes, BStep00 is its direction angle and aims the bar ends along
                        // it.
                        B2X1 = ReinforcementLineX1T[I + 1];
                        B2Y1 = ReinforcementLineY1T[I + 1];
                        B2X2 = ReinforcementLineX2T[I + 1];
                        B2Y2 = ReinforcementLineY2T[I + 1];
                        if (B2Y1 != B2Y2)
                        {
                            double BStep00 = Math.Atan2((B2Y2 - B2Y1), (B2X2 - B2X1));
                            double BL2 = SpanLength3d[I + 1];
                            double BL3 = BL2 / 3;
                            double BB0 = 50 * RebarDiameter;
                            // Type 1 bar: it starts 0.7 before the crossing of this bottom line
                            // with the next top line, runs to the crossing, then goes a third of
                            // the next segment's 3D length along the next slope.
                            AmsDraw.TwoLinesIntersection2DFree(0,
                                       B1X1, B1Y1, B1X2, B1Y2, B2X1, B2Y1, B2X2, B2Y2);
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                LongitudinalBarsNumber++;
                                LongitudinalBarType[LongitudinalBarsNumber] = 1;
                                LongitudinalBarPoints[LongitudinalBarsNumber] = 3;
                                LongitudinalBarX[LongitudinalBarsNumber, 1] = AmsDraw.Xdouble - BB0;
                                LongitudinalBarY[LongitudinalBarsNumber, 1] = AmsDraw.Ydouble;
                                LongitudinalBarX[LongitudinalBarsNumber, 2] = AmsDraw.Xdouble;
                                LongitudinalBarY[LongitudinalBarsNumber, 2] = AmsDraw.Ydouble;
                                LongitudinalBarX[LongitudinalBarsNumber, 3] = AmsDraw.Xdouble + BL3 * Math.Cos(BStep00);
                                LongitudinalBarY[LongitudinalBarsNumber, 3] = AmsDraw.Ydouble + BL3 * Math.Sin(BStep00);
                            }
                            B1X1 = ReinforcementLineX1T[I];
                            B1Y1 = ReinforcementLineY1T[I];
                            B1X2 = ReinforcementLineX2T[I];
                            B1Y2 = ReinforcementLineY2T[I];
                            B2X1 = ReinforcementLineX1B[I + 1];
                            B2Y1 = ReinforcementLineY1B[I + 1];
                            B2X2 = ReinforcementLineX2B[I + 1];
                            B2Y2 = ReinforcementLineY2B[I + 1];
                            AmsDraw.TwoLinesIntersection2DFree(0,
                                       B1X1, B1Y1, B1X2, B1Y2, B2X1, B2Y1, B2X2, B2Y2);
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                LongitudinalBarsNumber++;
                                LongitudinalBarType[LongitudinalBarsNumber] = 2;
                                LongitudinalBarPoints[LongitudinalBarsNumber] = 3;
                                LongitudinalBarX[LongitudinalBarsNumber, 1] = B1X1;
                                LongitudinalBarY[LongitudinalBarsNumber, 1] = B1Y1;
                                LongitudinalBarX[LongitudinalBarsNumber, 2] = AmsDraw.Xdouble;
                                LongitudinalBarY[LongitudinalBarsNumber, 2] = AmsDraw.Ydouble;
                                LongitudinalBarX[LongitudinalBarsNumber, 3] = AmsDraw.Xdouble + BB0 * Math.Cos(BStep00);
                                LongitudinalBarY[LongitudinalBarsNumber, 3] = AmsDraw.Ydouble + BB0 * Math.Sin(BStep00);
                                continue;
                            }
                        }
                        // After a sloped run, this flat segment gets two bars. A type 1 bar runs
                        // from 0.7 back along the previous segment's top line to its crossing with
                        // the current B1 line, then out to the B1 end point. A type 2 bar follows
                        // this segment's top line but begins a third of the previous segment's 3D
                        // length earlier, along the previous slope.
                        if (Dastak == 1)
                        {
                            Dastak = 0;
                            B2X1 = ReinforcementLineX1T[I - 1];
                            B2Y1 = ReinforcementLineY1T[I - 1];
                            B2X2 = ReinforcementLineX2T[I - 1];
                            B2Y2 = ReinforcementLineY2T[I - 1];
                            double BStep00 = Math.Atan2((B2Y2 - B2Y1), (B2X2 - B2X1));
                            double BL2 = SpanLength3d[I - 1];
                            double BL3 = BL2 / 3;
                            double BB0 = 50 * RebarDiameter;
                            AmsDraw.TwoLinesIntersection2DFree(0,
                                       B1X1, B1Y1, B1X2, B1Y2, B2X1, B2Y1, B2X2, B2Y2);
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                LongitudinalBarsNumber++;
                                LongitudinalBarType[LongitudinalBarsNumber] = 1;
                                LongitudinalBarPoints[LongitudinalBarsNumber] = 3;
                                LongitudinalBarX[LongitudinalBarsNumber, 1] = AmsDraw.Xdouble - BB0 * Math.Cos(BStep00);
                                LongitudinalBarY[LongitudinalBarsNumber, 1] = AmsDraw.Ydouble - BB0 * Math.Sin(BStep00);
                                LongitudinalBarX[LongitudinalBarsNumber, 2] = AmsDraw.Xdouble;
                                LongitudinalBarY[LongitudinalBarsNumber, 2] = AmsDraw.Ydouble;
                                LongitudinalBarX[LongitudinalBarsNumber, 3] = B1X2;
                                LongitudinalBarY[LongitudinalBarsNumber, 3] = B1Y2;
                            }
                            B2X1 = ReinforcementLineX1T[I];
                            B2Y1 = ReinforcementLineY1T[I];
                            B2X2 = ReinforcementLineX2T[I];
                            B2Y2 = ReinforcementLineY2T[I];
                            // This type 2 bar is added whether or not the crossing above was
                            // found.
                            LongitudinalBarsNumber++;
                            LongitudinalBarType[LongitudinalBarsNumber] = 2;
                            LongitudinalBarPoints[LongitudinalBarsNumber] = 3;
                            LongitudinalBarX[LongitudinalBarsNumber, 1] = B2X1 - BL3 * Math.Cos(BStep00);
                            LongitudinalBarY[LongitudinalBarsNumber, 1] = B2Y1 - BL3 * Math.Sin(BStep00);
                            LongitudinalBarX[LongitudinalBarsNumber, 2] = B2X1;
                            LongitudinalBarY[LongitudinalBarsNumber, 2] = B2Y1;
                            LongitudinalBarX[LongitudinalBarsNumber, 3] = B2X2;
                            LongitudinalBarY[LongitudinalBarsNumber, 3] = B2Y2;
                        }
                    }
                }
            }
            /// <summary>
            /// Nothing is drawn when SelectedJaez is 0. Geometry and diagram share one scale, so
            /// every ordinate is placed relative to the drawn slope of its own segment.
            /// </summary>
            void DrawDiagramStress()
            {
                if (SelectedJaez != 0)
                {
                    int Wx = pictureBox1.Width;
                    int Hy = pictureBox1.Height;
                    //-Class--------------
                    Bitmap bmp = new Bitmap(Wx, Hy);
                    // A new bitmap the size of pictureBox1 replaces any previous image, so each
                    // call redraws from blank.
                    if (pictureBox1.Image != null) pictureBox1.Image = null;
                    pictureBox1.Image = bmp;

                    Graphics g = Graphics.FromImage(pictureBox1.Image);
                    Pen p = new Pen(Color.Black, 2f);
                    Pen p6 = new Pen(Color.LightGray, 1f);
                    Pen ReBar = new Pen(Color.Blue, 1f);
                    Font f = new Font("Tahoma", 10, FontStyle.Regular, GraphicsUnit.Pixel);
                    SolidBrush NumberColor = new SolidBrush(Color.Black);
                    SolidBrush NumberColor2 = new SolidBrush(Color.DarkViolet);
                    SolidBrush br = new SolidBrush(Color.DeepSkyBlue);
                    SolidBrush br2 = new SolidBrush(Color.DeepSkyBlue);
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    //-Information--------------
                    int x = ((MainForm)F).StairElement[SelectedJaez].PointNumbers;
                    // x is the selected stair's point count and ExistJac = x - 1 its segment
                    // count.
                    int ExistJac = x - 1;

                    //---------------------------                  
                    double MaxForce = -1000000000;
                    // MaxForce starts at a sentinel and takes the largest absolute value over
                    // stations j = 0..AnalisesSecNumbers[i] of every segment. AnyDiagram picks the
                    // result array, but not in numeric order: 3 reads ResultValue4D, 4 reads 5D
                    // and 5 reads 3D.
                    double ShowForce = 0;
                    if (IfAnalysisBeam == 1)
                    {
                        for (int i = 1; i <= ExistJac; i++)
                        {
                            for (int j = 0; j <= ((MainForm)F).StairElement[SelectedJaez].AnalisesSecNumbers[i]; j++)
                            {
                                if (AnyDiagram == 1) ShowForce = ResultValue1D[i, j];
                                if (AnyDiagram == 2) ShowForce = ResultValue2D[i, j];
                                if (AnyDiagram == 3) ShowForce = ResultValue4D[i, j];
                                if (AnyDiagram == 4) ShowForce = ResultValue5D[i, j];
                                if (AnyDiagram == 5) ShowForce = ResultValue3D[i, j];
                                if (AnyDiagram == 6) ShowForce = ResultValue6D[i, j];
                                if (AnyDiagram == 7) ShowForce = ResultValue7D[i, j];
                                if (AnyDiagram == 8) ShowForce = ResultValue8D[i, j];
                                if (Math.Abs(ShowForce) > MaxForce) MaxForce = Math.Abs(ShowForce);
                            }
                        }
                    }
                    // With no analysis or all-zero results MaxForce falls back to 1, keeping 100 /
                    // MaxForce finite; the MaxForce > 1 test further down then skips the diagram
                    // for any maximum of 1 or less.
                    if (MaxForce == -1000000000) MaxForce = 1;
                    if (MaxForce == 0) MaxForce = 1;
                    //---------------------------                   
                    float Width = pictureBox1.Width;
                    // The picture box size is read and then replaced by widthG and heightG, so
                    // those fields set the drawing area.
                    float Height = pictureBox1.Height;
                    Width = widthG;
                    Height = heightG;
                    // A 50-pixel margin is kept at each side: drawing starts at x = 50 and the
                    // usable extent is 100 pixels less than each dimension.
                    float Width2 = Width - 100;
                    float Height2 = Height - 100;
                    float startx = 50;
                    double PointDist2 = AllL;
                    float WHC = Width2;
                    // The scale fits the larger of total length AllL and total height AllZ. With
                    // Width2 500, AllL 10 and AllZ 3, Connect = 500 / 10 = 50 pixels per unit; if
                    // AllZ were larger, Height2 / AllZ would be used instead.
                    if (AllZ > PointDist2)
                    {
                        PointDist2 = AllZ;
                        WHC = Height2;
                    }
                    double Connect = WHC / PointDist2;
                    // TransForce maps the largest magnitude to 100 pixels: MaxForce 5000 gives
                    // 0.02, so a value of 2500 is drawn 50 pixels from the profile.
                    double TransForce = 100 / MaxForce;
                    // ZeroLevel centres the profile vertically. Height 400, AllZ 3 and Connect 50
                    // give 400 - (400 - 150) / 2 = 275, so heights above MinZ span pixels 275 up
                    // to 125.
                    float ZeroLevel = (float)(Height - (Height - AllZ * Connect) / 2);
                    //---------------------------
                    //---------------------------                    
                    double Stepix = 0;
                    // Light grey vertical guides mark each segment's start; the guide for the
                    // final point is drawn inside the next loop.
                    for (int i = 1; i < x; i++)
                    {
                        float xx = (((float)Stepix) * (float)Connect) + startx;
                        Stepix += SpanLength2d[i];
                        g.DrawLine(p6, xx, 0, xx, Height);
                    }
                    Stepix = 0;
                    //---------------------------       

                    for (int i = 1; i < x; i++)
                    {
                        // Re1 is the station spacing along the segment's 3D length, computed from
                        // the PointXR/YR/ZR coordinates: a span of 3 with 6 sections gives
                        // stations every 0.5.
                        double tempXR1 = ((MainForm)F).StairElement[SelectedJaez].PointXR[i];
                        double tempYR1 = ((MainForm)F).StairElement[SelectedJaez].PointYR[i];
                        double tempZR1 = ((MainForm)F).StairElement[SelectedJaez].PointZR[i];
                        double tempXR2 = ((MainForm)F).StairElement[SelectedJaez].PointXR[i + 1];
                        double tempYR2 = ((MainForm)F).StairElement[SelectedJaez].PointYR[i + 1];
                        double tempZR2 = ((MainForm)F).StairElement[SelectedJaez].PointZR[i + 1];
                        double SpanLengthRe = Math.Sqrt(Math.Pow(tempXR1 - tempXR2, 2) + Math.Pow(tempYR1 - tempYR2, 2) + Math.Pow(tempZR1 - tempZR2, 2));
                        double Re1 = SpanLengthRe / ((MainForm)F).StairElement[SelectedJaez].AnalisesSecNumbers[i];
                        // Segment ends map to pixels with X taken from the accumulated 2D span
                        // lengths and Y subtracted from ZeroLevel, since screen Y grows downward.
                        float xi = (((float)Stepix) * (float)Connect) + startx;
                        float yi = ZeroLevel - (float)((Myglobals.PointZTemp[i] - MinZ) * Connect);
                        Stepix += SpanLength2d[i];
                        float xi2 = (((float)Stepix) * (float)Connect) + startx;
                        float yi2 = ZeroLevel - (float)((Myglobals.PointZTemp[i + 1] - MinZ) * Connect);
                        g.DrawLine(p, xi, yi, xi2, yi2);
                        if (i == (x - 1)) g.DrawLine(p6, xi2, 0, xi2, Height);
                        if (MaxForce > 1)
                        {
                            // angle is the segment's screen direction, and station j sits j * Re1
                            // * Connect pixels along it, because cos(-angle) = cos angle and
                            // -sin(-angle) = sin angle. Each ordinate is offset along (-sin angle,
                            // cos angle) by ShowForce * TransForce, so on a flat segment positive
                            // values fall below the profile and negative ones above.
                            double angle = Math.Atan2(yi2 - yi, xi2 - xi);
                            double angle2 = Math.PI / 2 - angle;
                            int ThisPoint = ((MainForm)F).StairElement[SelectedJaez].AnalisesSecNumbers[i];
                            float theLastx = 0;
                            float theLasty = 0;
                            // The min and max trackers start at ±1000000 in the labels' scale of
                            // thousandths.
                            double minlog = 1000000;
                            float minlx = 0;
                            float minly = 0;
                            double maxlog = -1000000;
                            float maxlx = 0;
                            float maxly = 0;
                            double beginlg = 0;
                            double finaglg = 0;
                            for (int j = 0; j <= ThisPoint; j++)
                            {
                                if (AnyDiagram == 1) ShowForce = ResultValue1D[i, j];
                                if (AnyDiagram == 2) ShowForce = ResultValue2D[i, j];
                                if (AnyDiagram == 3) ShowForce = ResultValue4D[i, j];
                                if (AnyDiagram == 4) ShowForce = ResultValue5D[i, j];
                                if (AnyDiagram == 5) ShowForce = ResultValue3D[i, j];
                                if (AnyDiagram == 6) ShowForce = ResultValue6D[i, j];
                                if (AnyDiagram == 7) ShowForce = ResultValue7D[i, j];
                                if (AnyDiagram == 8) ShowForce = ResultValue8D[i, j];

                                float xT = (float)(xi + j * Re1 * Math.Cos(-angle) * Connect);
                                float yT = (float)(yi - j * Re1 * Math.Sin(-angle) * Connect);
                                float xs = xT - (float)(((double)ShowForce) * Math.Cos(angle2) * TransForce);
                                float ys = yT + (float)(((double)ShowForce) * Math.Sin(angle2) * TransForce);
                                // Each station draws a line from the profile to its ordinate, and
                                // from the second station on also joins this ordinate to the
                                // previous one, forming the diagram outline.
                                g.DrawLine(ReBar, xT, yT, xs, ys);
                                if (j != 0) g.DrawLine(ReBar, theLastx, theLasty, xs, ys);
                                theLastx = xs;
                                theLasty = ys;

                                // Labels show the value divided by 1000 and rounded to three
                                // decimals, so 12345.6 becomes 12.346. Both end stations are
                                // labelled unless zero, centred with half the width measured in
                                // the form's Font, and negative values are raised 15 pixels.
                                ShowForce = Math.Round(ShowForce / 1000, 3);
                                string StringForce = ShowForce.ToString();
                                int anff = 0;
                                if (ShowForce < 0) anff = -1;
                                int ff1 = Convert.ToInt32(g.MeasureString(StringForce, this.Font).Width / 2);
                                if (((j == 0) || (j == ThisPoint)) & (ShowForce != 0)) g.DrawString(StringForce, f, NumberColor, xs - ff1, ys + 15 * anff);
                                if (j == 0) beginlg = ShowForce;
                                if (j == ThisPoint) finaglg = ShowForce;
                                // Extremes are tracked on the rounded values; with the strict
                                // comparisons, ties keep the first station reached.
                                if (ShowForce > maxlog)
                                {
                                    maxlog = ShowForce;
                                    maxlx = xs;
                                    maxly = ys;
                                };
                                if (ShowForce < minlog)
                                {
                                    minlog = ShowForce;
                                    minlx = xs;
                                    minly = ys;
                                };
                            };
                            // An interior peak is labelled only when it lies strictly beyond both
                            // end values, so no end label is repeated; positive peaks sit 5 pixels
                            // below the point and negative ones 5 above.
                            if ((maxlog > beginlg) & (maxlog > finaglg))
                            {
                                string StringForce = maxlog.ToString();
                                int anff = 1;
                                if (maxlog < 0) anff = -1;
                                int ff1 = Convert.ToInt32(g.MeasureString(StringForce, this.Font).Width / 2);
                                g.DrawString(StringForce, f, NumberColor, maxlx - ff1, maxly + 5 * anff);
                            }
                            if ((minlog < beginlg) & (minlog < finaglg))
                            {
                                string StringForce = minlog.ToString();
                                int anff = 1;
                                if (minlog < 0) anff = -1;
                                int ff1 = Convert.ToInt32(g.MeasureString(StringForce, this.Font).Width / 2);
                                g.DrawString(StringForce, f, NumberColor, minlx - ff1, minly + 5 * anff);

                            };
                        }
                        // A 10-pixel tick under a point marks a nonzero Stair.FixZ entry; the last
                        // point's tick is drawn with the last segment.
                        if (Stair.FixZ[i] != 0) g.DrawLine(p, xi, yi, xi, yi + 10);
                        if ((i == (x - 1)) && (Stair.FixZ[i + 1] != 0)) g.DrawLine(p, xi2, yi2, xi2, yi2 + 10);
                        //--------------------
                    }
                }
            }
        }

}
