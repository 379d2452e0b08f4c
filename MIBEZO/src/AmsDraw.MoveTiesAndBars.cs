/*
 * Copies or moves drawn reinforcement held in the main form's arrays by a plan offset (dx, dy):
 * one method handles a multi-point tie record and the other a single bar record. Both read the
 * source entry at index i, add dx and dy to its X and Y coordinates, then pick a path by hala.
 * When hala is 0, a global counter is raised and a new entry is built at that index. Any other
 * value writes the shifted coordinates back over entry i. The shape-membership arguments are
 * stored only on new entries, and the tie method also recomputes a center point from the shifted
 * points.
 */
using System;
using System.Windows.Forms;
using System.Management;
using LibTessDotNet;

namespace MIBEZO
{
    public partial class AmsDraw
    {

        /// <summary>
        /// Shifts tie i by (dx, dy), either as a new copy tagged with the given shape memberships
        /// (hala 0) or in place. Every Z value written, including CenterZ, becomes the source's
        /// EDZ1R[1], so a tie whose points had different Z values ends up flat at that height.
        /// </summary>
        public static void AddTieToRec(int i, double dx, double dy, int InRecShape, int InFlangedWallShape, int InTeeShape, int hala)
        {
            // Every later access casts this to MainForm, so the form returned here must be a
            // MainForm instance.
            Form MyForm = MainForm.TryGetMainForm();

            // PointNumbers sets the range of every loop below: indices 1 through PointNumbers + 1
            // are used and index 0 is never touched.
            int RecPointNumber = ((MainForm)MyForm).MultiLineBarsG[i].PointNumbers;
            // This single height is reused for every Z coordinate written back, in both branches.
            double dzR = ((MainForm)MyForm).MultiLineBarsG[i].EDZ1R[1];


            // The working arrays are sized PointNumbers + 2 so that index PointNumbers + 1 fits.
            // The source arrays must be at least that long, or the copy loop throws
            // IndexOutOfRangeException.
            double[] xRtest = new double[RecPointNumber + 2];
            double[] yRtest = new double[RecPointNumber + 2];
            double[] xRtest3 = new double[RecPointNumber + 2];
            double[] yRtest3 = new double[RecPointNumber + 2];
            double[] xRtest4 = new double[RecPointNumber + 2];
            double[] yRtest4 = new double[RecPointNumber + 2];
            double[] xRtest5 = new double[RecPointNumber + 2];
            double[] yRtest5 = new double[RecPointNumber + 2];
            double xRtestm;
            double yRtestm;

            // Copies the four coordinate sets (two edge lines, the points and the corners) element
            // by element, so shifting the copies leaves tie i unchanged until the write-back.
            for (int j = 1; j <= RecPointNumber + 1; j++)
            {
                xRtest[j] = ((MainForm)MyForm).MultiLineBarsG[i].EDX1R[j];
                yRtest[j] = ((MainForm)MyForm).MultiLineBarsG[i].EDY1R[j];
                xRtest3[j] = ((MainForm)MyForm).MultiLineBarsG[i].EDX2R[j];
                yRtest3[j] = ((MainForm)MyForm).MultiLineBarsG[i].EDY2R[j];
                xRtest4[j] = ((MainForm)MyForm).MultiLineBarsG[i].PointXR[j];
                yRtest4[j] = ((MainForm)MyForm).MultiLineBarsG[i].PointYR[j];
                xRtest5[j] = ((MainForm)MyForm).MultiLineBarsG[i].CornerXR[j];
                yRtest5[j] = ((MainForm)MyForm).MultiLineBarsG[i].CornerYR[j];
            }

            // Running sums for the center, averaged after the shift loop.
            xRtestm = 0;
            yRtestm = 0;


            // A hala of 0 makes a copy, and any other value moves tie i itself.
            if (hala == 0)
            {
                // The counter is raised before use, so the copy lands in the next slot and the
                // counter ends up at the index just filled. MultiLineBarsG must already have room
                // for that index.
                Myglobals.RecBarsNumber = Myglobals.RecBarsNumber + 1;
                // Scalar properties come from tie i, but the three shape-membership values come
                // from the arguments, so the copy can belong to a different shape than its source.
                MultiLineBarsG aMultiLineBarsG = new MultiLineBarsG();
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber] = aMultiLineBarsG;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].RotationAngle = ((MainForm)MyForm).MultiLineBarsG[i].RotationAngle;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].PointNumbers = ((MainForm)MyForm).MultiLineBarsG[i].PointNumbers;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].InRecShape = InRecShape;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].InFlangedWallShape = InFlangedWallShape;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].InTeeShape = InTeeShape;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].IsMain = ((MainForm)MyForm).MultiLineBarsG[i].IsMain;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].AnyOneInFlanged = ((MainForm)MyForm).MultiLineBarsG[i].AnyOneInFlanged;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].AnyOneInTee = ((MainForm)MyForm).MultiLineBarsG[i].AnyOneInTee;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].Scale = ((MainForm)MyForm).MultiLineBarsG[i].Scale;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].Width = ((MainForm)MyForm).MultiLineBarsG[i].Width;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].Height = ((MainForm)MyForm).MultiLineBarsG[i].Height;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].TIEDR = ((MainForm)MyForm).MultiLineBarsG[i].TIEDR;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].Type = ((MainForm)MyForm).MultiLineBarsG[i].Type;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].EDDistance = ((MainForm)MyForm).MultiLineBarsG[i].EDDistance;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].AnyPoint = ((MainForm)MyForm).MultiLineBarsG[i].AnyPoint;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].StartL = ((MainForm)MyForm).MultiLineBarsG[i].StartL;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].EndL = ((MainForm)MyForm).MultiLineBarsG[i].EndL;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].StartAngle = ((MainForm)MyForm).MultiLineBarsG[i].StartAngle;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].EndAngle = ((MainForm)MyForm).MultiLineBarsG[i].EndAngle;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].StartDIR = ((MainForm)MyForm).MultiLineBarsG[i].StartDIR;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].EndDIR = ((MainForm)MyForm).MultiLineBarsG[i].EndDIR;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].CORDR = ((MainForm)MyForm).MultiLineBarsG[i].CORDR;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].EDDR = ((MainForm)MyForm).MultiLineBarsG[i].EDDR;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].EDDistance = ((MainForm)MyForm).MultiLineBarsG[i].EDDistance;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].EDBarsNumbers = ((MainForm)MyForm).MultiLineBarsG[i].EDBarsNumbers;
                // Every coordinate set moves by the same (dx, dy), keeping the tie's outline and
                // its edge lines rigid relative to each other.
                for (int k = 1; k <= RecPointNumber + 1; k++)
                {
                    xRtest[k] = xRtest[k] + dx;
                    yRtest[k] = yRtest[k] + dy;
                    xRtest3[k] = xRtest3[k] + dx;
                    yRtest3[k] = yRtest3[k] + dy;
                    xRtest4[k] = xRtest4[k] + dx;
                    yRtest4[k] = yRtest4[k] + dy;
                    // Only points 1 through PointNumbers - 1 enter the sums. For example, with
                    // PointNumbers = 5, points 1 to 4 are summed and divided by 4. Shifted points
                    // (0,0), (2,0), (2,2) and (0,2) with dx = 1 and dy = 0 give a center of (2,1).
                    if (k < RecPointNumber)
                    {
                        xRtestm = xRtestm + xRtest4[k];
                        yRtestm = yRtestm + yRtest4[k];
                    }
                    xRtest5[k] = xRtest5[k] + dx;
                    yRtest5[k] = yRtest5[k] + dy;
                }
                // With PointNumbers equal to 1, nothing is summed and 0/0 yields NaN for both
                // center coordinates. No exception is raised, because this is double division.
                xRtestm = xRtestm / (RecPointNumber - 1);
                yRtestm = yRtestm / (RecPointNumber - 1);

                // Writes the shifted coordinates into the new entry and sets all Z values to dzR.
                // Side, offset, corner diameter and corner angle values are copied unshifted from
                // tie i.
                for (int k = 1; k <= RecPointNumber + 1; k++)
                {
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].EDX1R[k] = xRtest[k];
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].EDY1R[k] = yRtest[k];
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].EDZ1R[k] = dzR;
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].EDX2R[k] = xRtest3[k];
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].EDY2R[k] = yRtest3[k];
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].EDZ2R[k] = dzR;
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].PointXR[k] = xRtest4[k];
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].PointYR[k] = yRtest4[k];
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].PointZR[k] = dzR;
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].CornerXR[k] = xRtest5[k];
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].CornerYR[k] = yRtest5[k];
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].CornerZR[k] = dzR;
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].PointSide[k] = ((MainForm)MyForm).MultiLineBarsG[i].PointSide[k];
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].PointOffset[k] = ((MainForm)MyForm).MultiLineBarsG[i].PointOffset[k];
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].CornerDR[k] = ((MainForm)MyForm).MultiLineBarsG[i].CornerDR[k];
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].CornerAngle1[k] = ((MainForm)MyForm).MultiLineBarsG[i].CornerAngle1[k];
                    ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].CornerAngle2[k] = ((MainForm)MyForm).MultiLineBarsG[i].CornerAngle2[k];
                }
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].CenterX = xRtestm;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].CenterY = yRtestm;
                ((MainForm)MyForm).MultiLineBarsG[Myglobals.RecBarsNumber].CenterZ = dzR;
            }
            else
            {
                // Same shift and center calculation as the copy branch, applied to tie i itself.
                // The shape-membership arguments are not stored here.
                for (int k = 1; k <= RecPointNumber + 1; k++)
                {
                    xRtest[k] = xRtest[k] + dx;
                    yRtest[k] = yRtest[k] + dy;
                    xRtest3[k] = xRtest3[k] + dx;
                    yRtest3[k] = yRtest3[k] + dy;
                    xRtest4[k] = xRtest4[k] + dx;
                    yRtest4[k] = yRtest4[k] + dy;
                    if (k < RecPointNumber)
                    {
                        xRtestm = xRtestm + xRtest4[k];
                        yRtestm = yRtestm + yRtest4[k];
                    }
                    xRtest5[k] = xRtest5[k] + dx;
                    yRtest5[k] = yRtest5[k] + dy;
                }
                xRtestm = xRtestm / (RecPointNumber - 1);
                yRtestm = yRtestm / (RecPointNumber - 1);
                ((MainForm)MyForm).MultiLineBarsG[i].CenterX = xRtestm;
                ((MainForm)MyForm).MultiLineBarsG[i].CenterY = yRtestm;
                ((MainForm)MyForm).MultiLineBarsG[i].CenterZ = dzR;
                // Only the coordinate arrays are overwritten. The per-point side, offset and
                // corner values of tie i keep their existing contents.
                for (int k = 1; k <= RecPointNumber + 1; k++)
                {
                    ((MainForm)MyForm).MultiLineBarsG[i].EDX1R[k] = xRtest[k];
                    ((MainForm)MyForm).MultiLineBarsG[i].EDY1R[k] = yRtest[k];
                    ((MainForm)MyForm).MultiLineBarsG[i].EDZ1R[k] = dzR;
                    ((MainForm)MyForm).MultiLineBarsG[i].EDX2R[k] = xRtest3[k];
                    ((MainForm)MyForm).MultiLineBarsG[i].EDY2R[k] = yRtest3[k];
                    ((MainForm)MyForm).MultiLineBarsG[i].EDZ2R[k] = dzR;
                    ((MainForm)MyForm).MultiLineBarsG[i].PointXR[k] = xRtest4[k];
                    ((MainForm)MyForm).MultiLineBarsG[i].PointYR[k] = yRtest4[k];
                    ((MainForm)MyForm).MultiLineBarsG[i].PointZR[k] = dzR;
                    ((MainForm)MyForm).MultiLineBarsG[i].CornerXR[k] = xRtest5[k];
                    ((MainForm)MyForm).MultiLineBarsG[i].CornerYR[k] = yRtest5[k];
                    ((MainForm)MyForm).MultiLineBarsG[i].CornerZR[k] = dzR;
                }
            }
        }

        /// <summary>
        /// Shifts bar i by (dx, dy), either as a new bar (hala 0) or in place. ZR is copied but
        /// never offset, so the bar stays at its original height.
        /// </summary>
        public static void AddBarsToTie(int i, double dx, double dy, int InLine, int InREC, int InCircle, int hala)
        {
            Form MyForm = MainForm.TryGetMainForm();
            // Reads every property that the copy path needs before any write happens.
            double xR = ((MainForm)MyForm).BarG[i].XR;
            double yR = ((MainForm)MyForm).BarG[i].YR;
            double zR = ((MainForm)MyForm).BarG[i].ZR;
            double dr = ((MainForm)MyForm).BarG[i].DR;
            float Sc = ((MainForm)MyForm).BarG[i].Scale;
            int Tp = ((MainForm)MyForm).BarG[i].Type;
            int ied = ((MainForm)MyForm).BarG[i].InED;
            int cor = ((MainForm)MyForm).BarG[i].Corner;
            // Only X and Y move. For example, a bar at (10, 5) with dx = 3 and dy = -2 ends up at
            // (13, 3).
            xR = xR + dx;
            yR = yR + dy;

            // A hala of 0 appends a copy, and any other value updates bar i in place.
            if (hala == 0)
            {
                // Raising the counter first gives the next free index, and BarG must be large
                // enough to hold it.
                Myglobals.BarsNumber = Myglobals.BarsNumber + 1;
                // The containment values InLine, InREC and InCircle come from the arguments, while
                // diameter, scale, type, InED and Corner are taken from bar i.
                BarsG aBarsG = new BarsG();
                ((MainForm)MyForm).BarG[Myglobals.BarsNumber] = aBarsG;
                ((MainForm)MyForm).BarG[Myglobals.BarsNumber].XR = xR;
                ((MainForm)MyForm).BarG[Myglobals.BarsNumber].YR = yR;
                ((MainForm)MyForm).BarG[Myglobals.BarsNumber].ZR = zR;
                ((MainForm)MyForm).BarG[Myglobals.BarsNumber].DR = dr;
                ((MainForm)MyForm).BarG[Myglobals.BarsNumber].Scale = Sc;
                ((MainForm)MyForm).BarG[Myglobals.BarsNumber].InLine = InLine;
                ((MainForm)MyForm).BarG[Myglobals.BarsNumber].Type = Tp;
                ((MainForm)MyForm).BarG[Myglobals.BarsNumber].InED = ied;
                ((MainForm)MyForm).BarG[Myglobals.BarsNumber].InREC = InREC;
                ((MainForm)MyForm).BarG[Myglobals.BarsNumber].Corner = cor;
                ((MainForm)MyForm).BarG[Myglobals.BarsNumber].InCircle = InCircle;
            }
            else
            {
                ((MainForm)MyForm).BarG[i].XR = xR;
                ((MainForm)MyForm).BarG[i].YR = yR;
                ((MainForm)MyForm).BarG[i].ZR = zR;
            }
        }
    }
}
