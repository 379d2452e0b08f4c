/*
 * Builds the 2D reinforcement layout for the selected stair's section. CalculatBars walks the
 * profile points and turns them into waist segments: each flat run is merged into one segment and
 * each slope is its own segment. For every segment it writes a thickness line and four rebar
 * lines, then joins neighbouring lines at their intersections. CalculatLongitudinalBars reads
 * NDamj and those line arrays, so it must run after CalculatBars; it builds L-shaped step bars and
 * bent main and top bar polylines at each slope and joint. Both methods share state through form
 * fields whose arrays are indexed from 1, and both finish with PlaceWidthDistributionBars.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using MIBEZO;
using MIBEZO.Classes;
using MIBEZO.Core;

namespace MIBEZO
{
    public partial class StairForm : Form
    {
        /// <summary>Stair waist slab: thickness & flexural rebar lines are offset from the profile segment by vertical drops.</summary>
        private void WriteWaistOffset(
            int slot,
            double x1,
            double y1,
            double x2,
            double y2,
            double thick,
            double coverTop,
            double coverBot)
        {
            // The profile end points are dropped by the full thickness. Both ends move by the same
            // amount, so the line stays parallel to the profile. Because the drop is vertical, the
            // perpendicular depth on a slope is thick·cos(angle), not thick. For example, y1 = 2.0
            // and thick = 0.15 give 1.85.
            ThicknessLineX1[slot] = x1;
            ThicknessLineY1[slot] = y1 - thick;
            ThicknessLineX2[slot] = x2;
            ThicknessLineY2[slot] = y2 - thick;

            // The top bar line sits coverTop below the profile, so a zero cover puts it on the
            // profile itself.
            ReinforcementLineX1T[slot] = x1;
            ReinforcementLineY1T[slot] = y1 - coverTop;
            ReinforcementLineX2T[slot] = x2;
            ReinforcementLineY2T[slot] = y2 - coverTop;

            // This line lies half a top-bar diameter further down. DiameterUP is subtracted
            // together with the covers, so it must use the same length units.
            double dyTopInner = coverTop + (DiameterUP / 2.0);
            ReinforcementLineX1T1[slot] = x1;
            ReinforcementLineY1T1[slot] = y1 - dyTopInner;
            ReinforcementLineX2T1[slot] = x2;
            ReinforcementLineY2T1[slot] = y2 - dyTopInner;

            // The bottom bar line is measured down from the profile, at the thickness minus the
            // bottom cover. For example, thick 0.15 and coverBot 0.025 give a drop of 0.125, which
            // is 0.025 above the thickness line.
            double cyBot = thick - coverBot;
            ReinforcementLineX1B[slot] = x1;
            ReinforcementLineY1B[slot] = y1 - cyBot;
            ReinforcementLineX2B[slot] = x2;
            ReinforcementLineY2B[slot] = y2 - cyBot;

            // This line moves half a bottom-bar diameter back up toward the profile from the
            // bottom bar line.
            double dyBottomInner = cyBot - (DiameterDN / 2.0);
            ReinforcementLineX1B1[slot] = x1;
            ReinforcementLineY1B1[slot] = y1 - dyBottomInner;
            ReinforcementLineX2B1[slot] = x2;
            ReinforcementLineY2B1[slot] = y2 - dyBottomInner;
        }

        private void CalculatBars()
        {
            SyncDistributionBarInputsFromUi();
            int n = Myglobals.PointNumbersTemp;
            double thick = Convert.ToDouble(this.textBox5.Text);
            int sec = ((MainForm)F).StairElement[Stair.SelectedforProp].Section;
            double covTop = 0.0;
            double covBot = 0.0;
            StructuralStairSection stairBars;
            // If the section is not in the store, both covers stay 0. The top bar line then lies
            // on the profile and the bottom bar line lies on the thickness line.
            if (Core.Model.StairSectionStoreAccess.TryGet(sec, out stairBars) && stairBars != null)
            {
                // The stored covers are divided by 1000 so they match the profile coordinates they
                // are subtracted from.
                covTop = stairBars.CoverTop / 1000.0;
                covBot = stairBars.CoverBottom / 1000.0;
            }
            int divs = Convert.ToInt32(this.textBox2.Text);
            double dx = MaidaLength / divs;
            double dz = AllZ / divs;
            double curx = 0.0;
            // All arrays have n+1 slots and use slots 1..NDamj. Each written segment covers at
            // least one whole span and no two segments share a span, so NDamj never exceeds n-1.
            ThicknessLineX1 = new double[n + 1];
            ThicknessLineY1 = new double[n + 1];
            ThicknessLineX2 = new double[n + 1];
            ThicknessLineY2 = new double[n + 1];
            ReinforcementLineX1T = new double[n + 1];
            ReinforcementLineY1T = new double[n + 1];
            ReinforcementLineX2T = new double[n + 1];
            ReinforcementLineY2T = new double[n + 1];
            ReinforcementLineX1T1 = new double[n + 1];
            ReinforcementLineY1T1 = new double[n + 1];
            ReinforcementLineX2T1 = new double[n + 1];
            ReinforcementLineY2T1 = new double[n + 1];
            ReinforcementLineX1B = new double[n + 1];
            ReinforcementLineY1B = new double[n + 1];
            ReinforcementLineX2B = new double[n + 1];
            ReinforcementLineY2B = new double[n + 1];
            ReinforcementLineX1B1 = new double[n + 1];
            ReinforcementLineY1B1 = new double[n + 1];
            ReinforcementLineX2B1 = new double[n + 1];
            ReinforcementLineY2B1 = new double[n + 1];
            ShearBarsT = new int[n + 1];
            ShearBarsNT = new int[n + 1];
            ShearBarsDT = new double[n + 1];
            // The per-segment shear bar arrays are reallocated, which drops any earlier values.
            // Each segment has a fixed 500 entries.
            ShearBarXT = new double[n + 1, 500];
            ShearBarYT = new double[n + 1, 500];
            ShearBarDT = new double[n + 1, 500];
            ShearBarsB = new int[n + 1];
            ShearBarsNB = new int[n + 1];
            ShearBarsDB = new double[n + 1];
            ShearBarXB = new double[n + 1, 500];
            ShearBarYB = new double[n + 1, 500];
            ShearBarDB = new double[n + 1, 500];
            double x1 = 0.0;
            double firstZ = 0.0;
            double lastX = 0.0;
            double lastZ = 0.0;
            // NDamj counts the segments written so far and is also the slot number of the latest
            // one.
            this.NDamj = 0;
            // slopeState is 0 before the first slope, 1 while the current span is being handled as
            // sloped, and 2 once a slope has been written.
            int slopeState = 0;
            double slopeEndX = 0.0;
            double slopeEndZ = 0.0;
            int lastSpan = n - 1;
            int span = 1;
            // Span i runs from point i to point i+1. x accumulates the horizontal span lengths,
            // and z is measured from MinZ.
            while (span <= lastSpan)
            {
                double xprev = curx;
                double zprev = (Myglobals.PointZTemp[span] - this.MinZ);
                curx += this.SpanLength2d[span];
                double x2 = curx;
                double z = Myglobals.PointZTemp[span + 1] - this.MinZ;
                if (span == 1)
                {
                    x1 = xprev;
                    firstZ = zprev;
                }
                if (span == n - 1)
                {
                    lastX = x2;
                    lastZ = z;
                }
                // Any change in height marks the span as sloped. ShahetLength ends up as the 3D
                // length of the last sloped span, and CalculatLongitudinalBars later uses it for
                // anchor lengths.
                if (zprev != z)
                {
                    slopeState = 1;
                    this.ShahetLength = this.SpanLength3d[span];
                }
                double x = 0.0;
                double y = 0.0;
                double endX = 0.0;
                double endZ = 0.0;
                // A sloped span writes two segments: the run from the end of the previous slope (or
                // the first profile point) to the start of the slope (skipped when that run has
                // zero length) and the slope itself.
                // For example, x 0,1,3,4 with z 0,0,1.5,1.5 gives segments [0,1], [1,3] and [3,4],
                // so NDamj is 3.
                if (slopeState == 1)
                {
                    slopeState = 2;
                    slopeEndX = x2;
                    slopeEndZ = z;
                    int pass = 1;
                    do
                    {
                        int write = 0;
                        if (pass == 1)
                        {
                            x = x1;
                            y = firstZ;
                            endX = xprev;
                            endZ = zprev;
                            if (x != endX)
                            {
                                write = 1;
                            }
                        }
                        if (pass == 2)
                        {
                            x = xprev;
                            y = zprev;
                            endX = x2;
                            endZ = z;
                            write = 1;
                        }
                        if (write == 1)
                        {
                            this.NDamj++;
                            int slot = this.NDamj;
                            WriteWaistOffset(slot, x, y, endX, endZ, thick, covTop, covBot);
                        }
                        pass++;
                    }
                    while (pass <= 2);
                    // The next flat run begins where this slope ends. Flat spans between two
                    // slopes are therefore merged into pass 1 of the following slope.
                    x1 = x2;
                    firstZ = z;
                }
                // On the final span, this writes the flat run after the last slope. If the final
                // span is itself the slope, slopeEndX equals x2 and nothing is written. A profile
                // with no slope never reaches state 2, so it produces no segments and NDamj stays
                // 0.
                if (slopeState == 2 && span == n - 1)
                {
                    slopeState = 2;
                    x = slopeEndX;
                    y = slopeEndZ;
                    endX = x2;
                    endZ = z;
                    if (x != endX)
                    {
                        this.NDamj++;
                        int slot = this.NDamj;
                        WriteWaistOffset(slot, x, y, endX, endZ, thick, covTop, covBot);
                    }
                }
                span++;
            }
            // From here on, n is the number of segments, not the number of points.
            n = this.NDamj;
            int segments = n;
            int j;
            checked
            {
                // Each pair of neighbouring thickness lines is cut at their intersection, and the
                // shared end points are moved to it. The move only happens when WaistJointIsLocal
                // accepts the point. Every segment is dropped by the same vertical amount, so
                // neighbours already meet at the shared x, and the intersection normally lands
                // there.
                for (int i = 1; i < segments; i++)
                {
                    AmsDraw.TwoLinesIntersection2DFree(0, this.ThicknessLineX1[i], this.ThicknessLineY1[i], this.ThicknessLineX2[i], this.ThicknessLineY2[i], this.ThicknessLineX1[i + 1], this.ThicknessLineY1[i + 1], this.ThicknessLineX2[i + 1], this.ThicknessLineY2[i + 1]);
                    if (AmsDraw.INTERSECTION == 1 && WaistJointIsLocal(AmsDraw.Xdouble, AmsDraw.Ydouble, ThicknessLineX2[i], ThicknessLineY2[i], ThicknessLineX1[i + 1], ThicknessLineY1[i + 1]))
                    {
                        this.ThicknessLineX2[i] = AmsDraw.Xdouble;
                        this.ThicknessLineY2[i] = AmsDraw.Ydouble;
                        this.ThicknessLineX1[i + 1] = AmsDraw.Xdouble;
                        this.ThicknessLineY1[i + 1] = AmsDraw.Ydouble;
                    }
                }
                int segmentCount = n;
                j = 1;
                // The same joining is applied to the top, inner top, bottom and inner bottom bar
                // lines, one pair of neighbouring segments at a time.
                while (j < segmentCount)
                {
                    AmsDraw.TwoLinesIntersection2DFree(0, this.ReinforcementLineX1T[j], this.ReinforcementLineY1T[j], this.ReinforcementLineX2T[j], this.ReinforcementLineY2T[j], this.ReinforcementLineX1T[j + 1], this.ReinforcementLineY1T[j + 1], this.ReinforcementLineX2T[j + 1], this.ReinforcementLineY2T[j + 1]);
                    if (AmsDraw.INTERSECTION == 1 && WaistJointIsLocal(AmsDraw.Xdouble, AmsDraw.Ydouble, ReinforcementLineX2T[j], ReinforcementLineY2T[j], ReinforcementLineX1T[j + 1], ReinforcementLineY1T[j + 1]))
                    {
                        this.ReinforcementLineX2T[j] = AmsDraw.Xdouble;
                        this.ReinforcementLineY2T[j] = AmsDraw.Ydouble;
                        this.ReinforcementLineX1T[j + 1] = AmsDraw.Xdouble;
                        this.ReinforcementLineY1T[j + 1] = AmsDraw.Ydouble;
                    }
                    AmsDraw.TwoLinesIntersection2DFree(0, this.ReinforcementLineX1T1[j], this.ReinforcementLineY1T1[j], this.ReinforcementLineX2T1[j], this.ReinforcementLineY2T1[j], this.ReinforcementLineX1T1[j + 1], this.ReinforcementLineY1T1[j + 1], this.ReinforcementLineX2T1[j + 1], this.ReinforcementLineY2T1[j + 1]);
                    if (AmsDraw.INTERSECTION == 1 && WaistJointIsLocal(AmsDraw.Xdouble, AmsDraw.Ydouble, ReinforcementLineX2T1[j], ReinforcementLineY2T1[j], ReinforcementLineX1T1[j + 1], ReinforcementLineY1T1[j + 1]))
                    {
                        this.ReinforcementLineX2T1[j] = AmsDraw.Xdouble;
                        this.ReinforcementLineY2T1[j] = AmsDraw.Ydouble;
                        this.ReinforcementLineX1T1[j + 1] = AmsDraw.Xdouble;
                        this.ReinforcementLineY1T1[j + 1] = AmsDraw.Ydouble;
                    }
                    AmsDraw.TwoLinesIntersection2DFree(0, this.ReinforcementLineX1B[j], this.ReinforcementLineY1B[j], this.ReinforcementLineX2B[j], this.ReinforcementLineY2B[j], this.ReinforcementLineX1B[j + 1], this.ReinforcementLineY1B[j + 1], this.ReinforcementLineX2B[j + 1], this.ReinforcementLineY2B[j + 1]);
                    if (AmsDraw.INTERSECTION == 1 && WaistJointIsLocal(AmsDraw.Xdouble, AmsDraw.Ydouble, ReinforcementLineX2B[j], ReinforcementLineY2B[j], ReinforcementLineX1B[j + 1], ReinforcementLineY1B[j + 1]))
                    {
                        this.ReinforcementLineX2B[j] = AmsDraw.Xdouble;
                        this.ReinforcementLineY2B[j] = AmsDraw.Ydouble;
                        this.ReinforcementLineX1B[j + 1] = AmsDraw.Xdouble;
                        this.ReinforcementLineY1B[j + 1] = AmsDraw.Ydouble;
                    }
                    AmsDraw.TwoLinesIntersection2DFree(0, this.ReinforcementLineX1B1[j], this.ReinforcementLineY1B1[j], this.ReinforcementLineX2B1[j], this.ReinforcementLineY2B1[j], this.ReinforcementLineX1B1[j + 1], this.ReinforcementLineY1B1[j + 1], this.ReinforcementLineX2B1[j + 1], this.ReinforcementLineY2B1[j + 1]);
                    if (AmsDraw.INTERSECTION == 1 && WaistJointIsLocal(AmsDraw.Xdouble, AmsDraw.Ydouble, ReinforcementLineX2B1[j], ReinforcementLineY2B1[j], ReinforcementLineX1B1[j + 1], ReinforcementLineY1B1[j + 1]))
                    {
                        this.ReinforcementLineX2B1[j] = AmsDraw.Xdouble;
                        this.ReinforcementLineY2B1[j] = AmsDraw.Ydouble;
                        this.ReinforcementLineX1B1[j + 1] = AmsDraw.Xdouble;
                        this.ReinforcementLineY1B1[j + 1] = AmsDraw.Ydouble;
                    }
                    j = unchecked(j + 1);
                }
            }
            // Distribution bars are placed only after all segment lines have their final joined
            // ends.
            this.PlaceWidthDistributionBars();
        }

        /// <summary>
        /// Needs the segment arrays and NDamj from CalculatBars. A call before CalculatBars, or
        /// after the profile has changed, works on stale or empty segments.
        /// </summary>
        private void CalculatLongitudinalBars()
        {
            int n = Myglobals.PointNumbersTemp;
            int sec = ((MainForm)F).StairElement[Stair.SelectedforProp].Section;
            double covTop = 0.0;
            double covBot = 0.0;
            StructuralStairSection stairLong;
            if (Core.Model.StairSectionStoreAccess.TryGet(sec, out stairLong) && stairLong != null)
            {
                covTop = stairLong.CoverTop / 1000.0;
                covBot = stairLong.CoverBottom / 1000.0;
            }
            int divs = Convert.ToInt32(this.textBox2.Text);
            // dx and dz are the run and rise of one step. For example, MaidaLength 3.0 and 10
            // divisions give dx = 0.3.
            double dx = this.MaidaLength / divs;
            double dz = this.AllZ / divs;
            double curx = 0.0;
            // Keep the previous longitudinal bars so they can be restored if none are generated.
            int keepLB = this.LongitudinalBarsNumber;
            // Array.Clone copies these value-type arrays, so the snapshots are unaffected by the
            // writes below. Only the longitudinal bar arrays are snapshotted; the step bars
            // written here are not restored.
            int[] keepBT = (int[])this.LongitudinalBarType.Clone();
            int[] keepBP = (int[])this.LongitudinalBarPoints.Clone();
            int[] keepBN = (int[])this.LongitudinalBarN.Clone();
            double[] keepBD = (double[])this.LongitudinalBarD.Clone();
            double[,] keepBX = (double[,])this.LongitudinalBarX.Clone();
            double[,] keepBY = (double[,])this.LongitudinalBarY.Clone();
            // Any exception, such as a bad divisions value or an index past an array's end, stops
            // generation silently. Bars built up to that point remain, and the restore check below
            // still runs.
            try
            {
                // Step (tread) bars on every sloped span.
                int spanCount = n;
                // Every sloped span uses the same global dx and dz and writes step slots 1..divs.
                // If there is more than one slope, the last sloped span overwrites the step bars
                // of earlier ones.
                for (int span = 1; span < spanCount; span++)
                {
                    double xprev = curx;
                    double zprev = Myglobals.PointZTemp[span] - MinZ;
                    curx += SpanLength2d[span];
                    double x = curx;
                    double zend = Myglobals.PointZTemp[span + 1] - MinZ;
                    if (zprev != zend)
                    {
                        int stepCount = divs;
                        for (int k = 1; k <= stepCount; k++)
                        {
                            // Each step gets an L-shaped bar: up the riser, offset by the cover,
                            // then along the tread below its top. For example, xprev 1, zprev 0,
                            // dx 0.3, dz 0.17 and covTop 0.025 give k=1 points (1.025, 0), (1.025,
                            // 0.145) and (1.3, 0.145).
                            double xf = xprev + (k - 1) * dx;
                            double zf = zprev + (k - 1) * dz;
                            StepsBarPoints[k] = 3;
                            StepsBarPointX[k, 1] = xf + covTop;
                            StepsBarPointY[k, 1] = zf;
                            StepsBarPointX[k, 2] = xf + covTop;
                            StepsBarPointY[k, 2] = zprev + k * dz - covTop;
                            StepsBarPointX[k, 3] = xprev + k * dx;
                            StepsBarPointY[k, 3] = zprev + k * dz - covTop;
                            StepsBarTopRightX[k] = xprev + k * dx;
                            StepsBarTopRightY[k] = zprev + k * dz - covTop;
                        }
                    }
                }

                // Longitudinal bars are rebuilt from nothing for each waist segment.
                // _selectedLongBar is reset so no stale selection is kept.
                n = this.NDamj;
                _selectedLongBar = 0;
                LongitudinalBarsNumber = 0;
                // r sets the fixed lengths used below. The hook is 50·r = 0.7 and the lap pitch is
                // max(r, 0.012) = 0.014.
                double r = 0.014;
                int slopeFlag = 0;
                int segmentCount = n;
                for (int span = 1; span <= segmentCount; span++)
                {
                    double startX = ReinforcementLineX1B[span];
                    double startY = ReinforcementLineY1B[span];
                    double bottomX = ReinforcementLineX2B[span];
                    double bottomY = ReinforcementLineY2B[span];
                    // A bottom line that is not horizontal marks a sloped segment. slopeFlag then
                    // lets the next flat segment add the bars for the slope-to-flat joint.
                    if (bottomY != startY)
                    {
                        slopeFlag = 1;
                        double hahet = this.ShahetLength;
                        // The bottom anchor runs back horizontally by a third of ShahetLength. For
                        // example, 3.0 gives 1.0.
                        double anchorLength = hahet / 3.0;
                        double hookLength = 50.0 * r;
                        // INTERSECTION is cleared first so that, when there is no following
                        // segment, the test below falls back to the end of this bottom line.
                        AmsDraw.INTERSECTION = 0;
                        if (ReinforcementLineX1B != null && span + 1 < ReinforcementLineX1B.Length)
                        {
                            AmsDraw.TwoLinesIntersection2DFree(0, startX, startY, bottomX, bottomY, ReinforcementLineX1B[span + 1], ReinforcementLineY1B[span + 1], ReinforcementLineX2B[span + 1], ReinforcementLineY2B[span + 1]);
                        }
                        if (AmsDraw.INTERSECTION != 1)
                        {
                            AmsDraw.Xdouble = bottomX;
                            AmsDraw.Ydouble = bottomY;
                        }
                        // A type 0 bar has 4 points: a horizontal anchor before the slope start,
                        // the slope start, the joint with the next bottom line, and a horizontal
                        // hook past that joint.
                        LongitudinalBarsNumber++;
                        LongitudinalBarType[LongitudinalBarsNumber] = 0;
                        LongitudinalBarPoints[LongitudinalBarsNumber] = 4;
                        LongitudinalBarX[LongitudinalBarsNumber, 1] = startX - anchorLength;
                        LongitudinalBarY[LongitudinalBarsNumber, 1] = startY;
                        LongitudinalBarX[LongitudinalBarsNumber, 2] = startX;
                        LongitudinalBarY[LongitudinalBarsNumber, 2] = startY;
                        LongitudinalBarX[LongitudinalBarsNumber, 3] = AmsDraw.Xdouble;
                        LongitudinalBarY[LongitudinalBarsNumber, 3] = AmsDraw.Ydouble;
                        LongitudinalBarX[LongitudinalBarsNumber, 4] = AmsDraw.Xdouble + hookLength;
                        LongitudinalBarY[LongitudinalBarsNumber, 4] = AmsDraw.Ydouble;
                        // A diameter above 0.05 is divided by 1000, a smaller positive value is
                        // used as given, and anything else becomes 0.012. Results below 0.006 are
                        // also replaced. For example, 12 becomes 0.012, 0.01 stays 0.01, and 0.004
                        // becomes 0.012.
                        double iDm = StepsBarsD > 0.05 ? StepsBarsD / 1000.0 : (StepsBarsD > 0.0 ? StepsBarsD : 0.012);
                        if (iDm < 0.006) iDm = 0.012;
                        double iDs = StepsBarsDSh > 0.05 ? StepsBarsDSh / 1000.0 : (StepsBarsDSh > 0.0 ? StepsBarsDSh : iDm);
                        if (iDs < 0.006) iDs = iDm;
                        double iBr = Math.Max(2.0 * iDm, 0.012);
                        // The shift is iBr·(1 − 1/√2) plus half the summed diameters times 1/√2.
                        // With both diameters 0.012, iBr is 0.024, so the shift is 0.00703 +
                        // 0.00849 ≈ 0.0155.
                        double shortShift = iBr * 0.2928932188134524 + 0.5 * (iDm + iDs) * 0.7071067811865476;
                        int stepCount = divs;
                        int k = 1;
                        while (k <= stepCount)
                        {
                            StepBarDSh[k] = StepsBarsDSh;
                            StepBarD[k] = StepsBarsD;
                            // The top-right corner is recorded from point 3 before point 3 is
                            // moved onto the bottom line below.
                            StepsBarTopRightX[k] = StepsBarPointX[k, 3];
                            StepsBarTopRightY[k] = StepsBarPointY[k, 3];
                            double par = StepsBarPointX[k, 1];
                            double par1 = StepsBarPointY[k, 1];
                            double par2 = StepsBarPointX[k, 2];
                            double par3 = StepsBarPointY[k, 2];
                            // Point 1 moves to where the bottom bar line meets the line through
                            // points 1 and 2, so the riser leg ends at the main bar. This clipping
                            // changes StepsBarPoint in place.
                            AmsDraw.TwoLinesIntersection2DFree(0, startX, startY, bottomX, bottomY, par, par1, par2, par3);
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                StepsBarPointX[k, 1] = AmsDraw.Xdouble;
                                StepsBarPointY[k, 1] = AmsDraw.Ydouble;
                            }
                            par = StepsBarPointX[k, 2];
                            par1 = StepsBarPointY[k, 2];
                            par2 = StepsBarPointX[k, 3];
                            par3 = StepsBarPointY[k, 3];
                            // In the same way, point 3 moves to where the bottom bar line meets
                            // the line through points 2 and 3.
                            AmsDraw.TwoLinesIntersection2DFree(0, startX, startY, bottomX, bottomY, par, par1, par2, par3);
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                StepsBarPointX[k, 3] = AmsDraw.Xdouble;
                                StepsBarPointY[k, 3] = AmsDraw.Ydouble;
                            }

                            // The shorter companion bar starts at point 2 moved right and down by
                            // the same shortShift.
                            StepsBarPointXSh[k] = StepsBarPointX[k, 2] + shortShift;
                            StepsBarPointYSh[k] = StepsBarPointY[k, 2] - shortShift;
                            k = k + 1;
                        }
                    }
                    else
                    {
                        // For a flat segment, the next segment's top line decides whether a
                        // flat-to-slope joint follows. Reading slot span+1 past NDamj gives
                        // zero-filled lines, or an exception at the last slot.
                        double px = ReinforcementLineX1T[span + 1];
                        double py = ReinforcementLineY1T[span + 1];
                        double tx = ReinforcementLineX2T[span + 1];
                        double ty = ReinforcementLineY2T[span + 1];
                        if (ty != py)
                        {
                            double rotat = Math.Atan2(ty - py, tx - px);
                            double hahet = this.ShahetLength;
                            double iHalf = hahet / 3.0;
                            double boostX = 50.0 * r;
                            double iPitch = Math.Max(r, 0.012);
                            double nextBottomX1 = this.ReinforcementLineX1B[span + 1];
                            double nextBottomY1 = this.ReinforcementLineY1B[span + 1];
                            double xR = this.ReinforcementLineX2B[span + 1];
                            double yR = this.ReinforcementLineY2B[span + 1];
                            double angleDown = Math.Atan2(yR - nextBottomY1, xR - nextBottomX1);
                            // A type 1 bar runs along this bottom line to its joint with the next
                            // bottom line. It then continues along the next bottom line's
                            // direction by ShahetLength/3 plus the pitch. For example,
                            // ShahetLength 3.0 gives 1.014.
                            AmsDraw.TwoLinesIntersection2DFree(0, startX, startY, bottomX, bottomY, nextBottomX1, nextBottomY1, xR, yR);
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                LongitudinalBarsNumber++;
                                LongitudinalBarType[LongitudinalBarsNumber] = 1;
                                LongitudinalBarPoints[LongitudinalBarsNumber] = 3;
                                LongitudinalBarX[LongitudinalBarsNumber, 1] = startX;
                                LongitudinalBarY[LongitudinalBarsNumber, 1] = startY;
                                LongitudinalBarX[LongitudinalBarsNumber, 2] = AmsDraw.Xdouble;
                                LongitudinalBarY[LongitudinalBarsNumber, 2] = AmsDraw.Ydouble;
                                LongitudinalBarX[LongitudinalBarsNumber, 3] = AmsDraw.Xdouble + ((iHalf + iPitch) * Math.Cos(angleDown));
                                LongitudinalBarY[LongitudinalBarsNumber, 3] = AmsDraw.Ydouble + ((iHalf + iPitch) * Math.Sin(angleDown));
                            }
                            // From here the start and end variables hold this segment's top line.
                            // This still holds in the slope-to-flat block below if the top
                            // intersection fails.
                            startX = ReinforcementLineX1T[span];
                            startY = ReinforcementLineY1T[span];
                            bottomX = ReinforcementLineX2T[span];
                            bottomY = ReinforcementLineY2T[span];
                            px = ReinforcementLineX1T[span + 1];
                            py = ReinforcementLineY1T[span + 1];
                            tx = ReinforcementLineX2T[span + 1];
                            ty = ReinforcementLineY2T[span + 1];
                            // A type 2 bar runs along the top line to its joint with the next top
                            // line, then continues along the next top line's angle by the same
                            // length as the bottom bar.
                            AmsDraw.TwoLinesIntersection2DFree(0, startX, startY, bottomX, bottomY, px, py, tx, ty);
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                LongitudinalBarsNumber++;
                                LongitudinalBarType[LongitudinalBarsNumber] = 2;
                                LongitudinalBarPoints[LongitudinalBarsNumber] = 3;
                                LongitudinalBarX[LongitudinalBarsNumber, 1] = startX;
                                LongitudinalBarY[LongitudinalBarsNumber, 1] = startY;
                                LongitudinalBarX[LongitudinalBarsNumber, 2] = AmsDraw.Xdouble;
                                LongitudinalBarY[LongitudinalBarsNumber, 2] = AmsDraw.Ydouble;
                                LongitudinalBarX[LongitudinalBarsNumber, 3] = AmsDraw.Xdouble + ((iHalf + iPitch) * Math.Cos(rotat));
                                LongitudinalBarY[LongitudinalBarsNumber, 3] = AmsDraw.Ydouble + ((iHalf + iPitch) * Math.Sin(rotat));
                                // continue skips the slope-to-flat block and leaves slopeFlag set.
                                continue;
                            }
                        }

                        // slopeFlag is only set by an earlier segment, so span is at least 2 here
                        // and span-1 is a valid slot. Both bars below go back along the previous
                        // segment's top-line angle.
                        if (slopeFlag == 1)
                        {
                            slopeFlag = 0;
                            double prevAngle = Math.Atan2(ReinforcementLineY2T[span - 1] - ReinforcementLineY1T[span - 1], ReinforcementLineX2T[span - 1] - ReinforcementLineX1T[span - 1]);
                            double hDown = this.ShahetLength;
                            double iHalfDown = hDown / 3.0;
                            double hookDown = 50.0 * r;
                            double pitchDown = Math.Max(r, 0.012);
                            px = ReinforcementLineX1B[span - 1];
                            py = ReinforcementLineY1B[span - 1];
                            tx = ReinforcementLineX2B[span - 1];
                            ty = ReinforcementLineY2B[span - 1];
                            // A type 1 bar is added only when the current line meets the previous
                            // bottom line. It starts ShahetLength/3 plus the pitch before that
                            // joint and ends at this segment's end point.
                            AmsDraw.TwoLinesIntersection2DFree(0, startX, startY, bottomX, bottomY, px, py, tx, ty);
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                LongitudinalBarsNumber++;
                                LongitudinalBarType[LongitudinalBarsNumber] = 1;
                                LongitudinalBarPoints[LongitudinalBarsNumber] = 3;
                                LongitudinalBarX[LongitudinalBarsNumber, 1] = AmsDraw.Xdouble - ((iHalfDown + pitchDown) * Math.Cos(prevAngle));
                                LongitudinalBarY[LongitudinalBarsNumber, 1] = AmsDraw.Ydouble - ((iHalfDown + pitchDown) * Math.Sin(prevAngle));
                                LongitudinalBarX[LongitudinalBarsNumber, 2] = AmsDraw.Xdouble;
                                LongitudinalBarY[LongitudinalBarsNumber, 2] = AmsDraw.Ydouble;
                                LongitudinalBarX[LongitudinalBarsNumber, 3] = bottomX;
                                LongitudinalBarY[LongitudinalBarsNumber, 3] = bottomY;
                            }
                            px = ReinforcementLineX1T[span];
                            py = ReinforcementLineY1T[span];
                            tx = ReinforcementLineX2T[span];
                            ty = ReinforcementLineY2T[span];
                            double px1 = ReinforcementLineX1T[span - 1];
                            double py1 = ReinforcementLineY1T[span - 1];
                            double tx1 = ReinforcementLineX2T[span - 1];
                            double ty1 = ReinforcementLineY2T[span - 1];
                            AmsDraw.TwoLinesIntersection2DFree(0, px1, py1, tx1, ty1, px, py, tx, ty);
                            // The type 2 top bar is always added. If the two top lines do not
                            // intersect, it starts a third of ShahetLength back from this top
                            // line's start, with no pitch added.
                            LongitudinalBarsNumber++;
                            LongitudinalBarType[LongitudinalBarsNumber] = 2;
                            LongitudinalBarPoints[LongitudinalBarsNumber] = 3;
                            if (AmsDraw.INTERSECTION == 1)
                            {
                                LongitudinalBarX[LongitudinalBarsNumber, 1] = AmsDraw.Xdouble - ((iHalfDown + pitchDown) * Math.Cos(prevAngle));
                                LongitudinalBarY[LongitudinalBarsNumber, 1] = AmsDraw.Ydouble - ((iHalfDown + pitchDown) * Math.Sin(prevAngle));
                                LongitudinalBarX[LongitudinalBarsNumber, 2] = AmsDraw.Xdouble;
                                LongitudinalBarY[LongitudinalBarsNumber, 2] = AmsDraw.Ydouble;
                            }
                            else
                            {
                                LongitudinalBarX[LongitudinalBarsNumber, 1] = px - (iHalfDown * Math.Cos(prevAngle));
                                LongitudinalBarY[LongitudinalBarsNumber, 1] = py - (iHalfDown * Math.Sin(prevAngle));
                                LongitudinalBarX[LongitudinalBarsNumber, 2] = px;
                                LongitudinalBarY[LongitudinalBarsNumber, 2] = py;
                            }
                            LongitudinalBarX[LongitudinalBarsNumber, 3] = tx;
                            LongitudinalBarY[LongitudinalBarsNumber, 3] = ty;
                        }
                    }
                }
                // Distribution bars are refreshed only if the loop finishes without an exception.
                PlaceWidthDistributionBars();
            }
            catch
            {
            }

            // Restore the previous longitudinal bars when none were generated.
            if (LongitudinalBarsNumber <= 0 && keepLB > 0)
            {
                // The snapshot arrays replace the current ones, which brings back the previous bar
                // count and geometry.
                LongitudinalBarsNumber = keepLB;
                LongitudinalBarType = keepBT;
                LongitudinalBarPoints = keepBP;
                LongitudinalBarN = keepBN;
                LongitudinalBarD = keepBD;
                LongitudinalBarX = keepBX;
                LongitudinalBarY = keepBY;
            }
        }
    }
}
