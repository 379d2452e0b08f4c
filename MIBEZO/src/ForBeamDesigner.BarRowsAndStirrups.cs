/*
 * Gives each detailing bar a single Y row, and builds the stirrup list, for the spans held in the
 * shared 1-based field tables. AutoReinforcement1 runs four ordered passes: straight Kind 1 bars,
 * then bent bars, then non-bent Kind 2 bars, then Kind 3 bars. Each pass starts past the deepest
 * band end left by the earlier passes and steps a bar on until it clears the bars it overlaps in
 * X. CalculatStirrupsNumber walks an X cursor over supports, offsets and up to three shear zones
 * per span, filling Stirrup with four-point rectangular legs, then appends flange stirrups for
 * flanged spans. Both stirrup routines call findMaxDiameters first, because the largest bar
 * diameters per span set how far the stirrup outline sits from the cover lines.
 */
using System;

namespace MIBEZO
{
    internal partial class ForBeamDesigner
    {
        /// <summary>
        /// The order of the four passes fixes which bars give way: each later pass starts after the
        /// band ends written by the earlier ones. Within a pass, a bar is moved only by bars
        /// already fixed, so earlier passes must not be reordered.
        /// </summary>
        private void AutoReinforcement1()
        {
            // --- Detailing vertical placement BEFORE merge ---
            double minimal2;
            double top1;
            // Pass 1 covers Kind 1 bars that are not bent detailing bars. They are compared only
            // with lower-indexed bars of the same group, so bar order decides who stays on top.
            for (int i11 = 1; i11 <= ReinforcementBarNumber; i11++)
            {
                if (ReinforcementBar[i11] != null && ReinforcementBar[i11].Kind == 1)
                {
                    // Bent bars are skipped here and placed in pass 2, after the straight rows
                    // they must clear.
                    if (BeamBentBarGeometry.IsBentDetailingBar(ReinforcementBar[i11]))
                        continue;
                    // The starting row is MAXExtendS + 1.3, made of a 1.0 offset plus a 0.3
                    // margin.
                    double y1 = MAXExtendS + 1.0 + 0.3;
                    // Relaxation loop of at most 200 tries. If conflicts remain after the last
                    // try, the last computed y is kept by the write after the loop.
                    for (int relax1 = 0; relax1 < 200; relax1++)
                    {
                        // The candidate Y is written first because the overlap and clearance
                        // helpers read the bar's current points.
                        SetDetailingRowYLocal(ReinforcementBar[i11], y1);
                        double yReq1 = y1;
                        bool changed1 = false;
                        // Only bars with a lower index are checked; they are already fixed at
                        // their final rows.
                        for (int j11 = 1; j11 < i11; j11++)
                        {
                            if (ReinforcementBar[j11] == null || ReinforcementBar[j11].Kind != 1) continue;
                            if (BeamBentBarGeometry.IsBentDetailingBar(ReinforcementBar[j11])) continue;
                            if (!BeamBentBarGeometry.XRangesOverlap(ReinforcementBar[i11], ReinforcementBar[j11])) continue;
                            // The same 0.18 goes to the overlap test and to the clearance call.
                            // The last clearance argument is 0.35 between rows of one group, and
                            // 0.55 elsewhere against rows of an earlier group.
                            if (!BeamBentBarGeometry.DetailingBandsOverlap(ReinforcementBar[i11], ReinforcementBar[j11], 0.18))
                                continue;

                            double req = BeamBentBarGeometry.DetailingYClearBelow(
                                ReinforcementBar[j11], ReinforcementBar[i11], 0.18, 0.35);
                            if (req > yReq1) yReq1 = req;
                            // The flag is set on any band overlap, even when the returned
                            // requirement does not exceed the current y.
                            changed1 = true;
                        }

                        // Stops as soon as no earlier band overlaps at the current y.
                        if (!changed1) break;
                        // Forces progress when the helper asks for no move. For example, y = 2.3
                        // with req = 2.3 becomes 2.65, and the next try rechecks the overlap.
                        if (yReq1 <= y1 + 1e-9) yReq1 = y1 + 0.35;
                        y1 = yReq1;
                    }

                    // Applies the y from the final try, which the loop body computed but did not
                    // yet write.
                    SetDetailingRowYLocal(ReinforcementBar[i11], y1);
                }
            }

            // --- Detailing vertical placement BEFORE merge ---
            minimal2 = -1000000;
            // Finds the largest band end among the straight Kind 1 rows just placed; the bent rows
            // start after it.
            for (int i22 = 1; i22 <= ReinforcementBarNumber; i22++)
            {
                if (ReinforcementBar[i22] != null && ReinforcementBar[i22].Kind == 1)
                {
                    if (BeamBentBarGeometry.IsBentDetailingBar(ReinforcementBar[i22]))
                        continue;
                    double bottom2 = BeamBentBarGeometry.DetailingBandEndY(ReinforcementBar[i22]);
                    if (bottom2 > minimal2) minimal2 = bottom2;
                }
            }

            // The sentinel survives only when no such row exists. It is compared with == because
            // it was assigned exactly.
            if (minimal2 == -1000000) minimal2 = MAXExtendS + 1;
            // For example, a deepest band end of 2.8 gives a bent-row start of 3.35.
            top1 = minimal2 + 0.55;

            // Pass 2 places bent detailing bars of any Kind. Null entries and non-bent bars are
            // skipped.
            for (int i21 = 1; i21 <= ReinforcementBarNumber; i21++)
            {
                if (ReinforcementBar[i21] != null)
                {
                    if (!BeamBentBarGeometry.IsBentDetailingBar(ReinforcementBar[i21]))
                        continue;
                    double y2 = top1;

                    for (int relax2 = 0; relax2 < 200; relax2++)
                    {
                        SetDetailingRowYLocal(ReinforcementBar[i21], y2);
                        double yReq2 = y2;
                        bool changed2 = false;

                        // Every non-bent Kind 1 row is checked regardless of index, with the
                        // larger 0.55 argument, because all of them are already fixed.
                        for (int jj2 = 1; jj2 <= ReinforcementBarNumber; jj2++)
                        {
                            if (jj2 == i21 || ReinforcementBar[jj2] == null) continue;
                            if (ReinforcementBar[jj2].Kind != 1) continue;
                            if (BeamBentBarGeometry.IsBentDetailingBar(ReinforcementBar[jj2])) continue;
                            if (!BeamBentBarGeometry.XRangesOverlap(ReinforcementBar[i21], ReinforcementBar[jj2])) continue;
                            if (!BeamBentBarGeometry.DetailingBandsOverlap(ReinforcementBar[i21], ReinforcementBar[jj2], 0.18))
                                continue;

                            double req = BeamBentBarGeometry.DetailingYClearBelow(
                                ReinforcementBar[jj2], ReinforcementBar[i21], 0.18, 0.55);
                            if (req > yReq2) yReq2 = req;
                            changed2 = true;
                        }

                        // Bent rows are checked only against lower-indexed bent rows, with 0.35,
                        // as in pass 1.
                        for (int jj2 = 1; jj2 < i21; jj2++)
                        {
                            if (ReinforcementBar[jj2] == null) continue;
                            if (!BeamBentBarGeometry.IsBentDetailingBar(ReinforcementBar[jj2])) continue;
                            if (!BeamBentBarGeometry.XRangesOverlap(ReinforcementBar[i21], ReinforcementBar[jj2])) continue;
                            if (!BeamBentBarGeometry.DetailingBandsOverlap(ReinforcementBar[i21], ReinforcementBar[jj2], 0.18))
                                continue;

                            double req = BeamBentBarGeometry.DetailingYClearBelow(
                                ReinforcementBar[jj2], ReinforcementBar[i21], 0.18, 0.35);
                            if (req > yReq2) yReq2 = req;
                            changed2 = true;
                        }

                        if (!changed2)
                            break;

                        // This is the same forced 0.35 step as in pass 1, so an overlap that the
                        // helper cannot resolve still moves the row on.
                        if (yReq2 <= y2 + 1e-9)
                            yReq2 = y2 + 0.35;
                        y2 = yReq2;
                    }

                    // Applies the last y, including the case where all 200 tries were used.
                    SetDetailingRowYLocal(ReinforcementBar[i21], y2);
                }
            }

            // --- Detailing vertical placement BEFORE merge ---
            minimal2 = -1000000;
            // The band end now covers all Kind 1 rows (bent or not) and bent Kind 2 rows. Non-bent
            // Kind 2 rows are not placed yet, and bent bars of other kinds are not counted.
            for (int i12 = 1; i12 <= ReinforcementBarNumber; i12++)
            {
                if (ReinforcementBar[i12] != null &&
                    (ReinforcementBar[i12].Kind == 1 || ReinforcementBar[i12].Kind == 2))
                {
                    if (ReinforcementBar[i12].Kind == 2 &&
                        !BeamBentBarGeometry.IsBentDetailingBar(ReinforcementBar[i12]))
                        continue;
                    double bottom2 = BeamBentBarGeometry.DetailingBandEndY(ReinforcementBar[i12]);
                    if (bottom2 > minimal2) minimal2 = bottom2;
                }
            }

            if (minimal2 == -1000000) minimal2 = MAXExtendS + 1;
            top1 = minimal2 + 0.55;

            // Pass 3 places non-bent Kind 2 bars.
            for (int i23 = 1; i23 <= ReinforcementBarNumber; i23++)
            {
                if (ReinforcementBar[i23] != null && ReinforcementBar[i23].Kind == 2)
                {
                    if (BeamBentBarGeometry.IsBentDetailingBar(ReinforcementBar[i23]))
                        continue;
                    // The starting row is shifted further by the bar's own upward extent, added to
                    // the usual 0.55 past the deepest band end.
                    double upMoveM = BeamBentBarGeometry.StripUpwardExtentM(ReinforcementBar[i23]);
                    double y3 = top1 + upMoveM;

                    for (int relax3 = 0; relax3 < 200; relax3++)
                    {
                        SetDetailingRowYLocal(ReinforcementBar[i23], y3);
                        double yReq3 = y3;
                        bool changed3 = false;

                        for (int j31 = 1; j31 <= ReinforcementBarNumber; j31++)
                        {
                            if (j31 == i23 || ReinforcementBar[j31] == null) continue;
                            // A bar counts as already placed if it is Kind 1 or a bent detailing
                            // bar of any kind; those are checked at every index with 0.55.
                            bool otherLayStraight = ReinforcementBar[j31].Kind == 1 ||
                                                    BeamBentBarGeometry.IsBentDetailingBar(ReinforcementBar[j31]);
                            if (!otherLayStraight) continue;
                            if (!BeamBentBarGeometry.XRangesOverlap(ReinforcementBar[i23], ReinforcementBar[j31])) continue;
                            if (!BeamBentBarGeometry.DetailingBandsOverlap(ReinforcementBar[i23], ReinforcementBar[j31], 0.18))
                                continue;

                            double req = BeamBentBarGeometry.DetailingYClearBelow(
                                ReinforcementBar[j31], ReinforcementBar[i23], 0.18, 0.55);
                            if (req > yReq3) yReq3 = req;
                            changed3 = true;
                        }

                        // Non-bent Kind 2 rows are compared only with lower-indexed rows of the
                        // same group, with 0.35.
                        for (int jj4 = 1; jj4 < i23; jj4++)
                        {
                            if (ReinforcementBar[jj4] == null || ReinforcementBar[jj4].Kind != 2) continue;
                            if (BeamBentBarGeometry.IsBentDetailingBar(ReinforcementBar[jj4])) continue;
                            if (!BeamBentBarGeometry.XRangesOverlap(ReinforcementBar[i23], ReinforcementBar[jj4])) continue;
                            if (!BeamBentBarGeometry.DetailingBandsOverlap(ReinforcementBar[i23], ReinforcementBar[jj4], 0.18))
                                continue;

                            double req = BeamBentBarGeometry.DetailingYClearBelow(
                                ReinforcementBar[jj4], ReinforcementBar[i23], 0.18, 0.35);
                            if (req > yReq3) yReq3 = req;
                            changed3 = true;
                        }

                        if (!changed3)
                            break;

                        if (yReq3 <= y3 + 1e-9)
                            yReq3 = y3 + 0.35;
                        y3 = yReq3;
                    }

                    // Writes the final row for this Kind 2 bar.
                    SetDetailingRowYLocal(ReinforcementBar[i23], y3);
                }
            }

            // --- Detailing vertical placement BEFORE merge ---
            minimal2 = -1000000;
            // The band end now covers all Kind 1 and Kind 2 rows, bent or not, because all of them
            // are placed by this point.
            for (int i13 = 1; i13 <= ReinforcementBarNumber; i13++)
            {
                if (ReinforcementBar[i13] != null &&
                    (ReinforcementBar[i13].Kind == 1 || ReinforcementBar[i13].Kind == 2))
                {
                    double bottom2 = BeamBentBarGeometry.DetailingBandEndY(ReinforcementBar[i13]);
                    if (bottom2 > minimal2) minimal2 = bottom2;
                }
            }

            if (minimal2 == -1000000) minimal2 = MAXExtendS + 1;

            // Pass 4 places Kind 3 bars, bent or not. They are checked only against lower-indexed
            // Kind 3 rows. Clearance from Kind 1 and Kind 2 rows comes only from starting 0.55
            // past their deepest band end.
            for (int i33 = 1; i33 <= ReinforcementBarNumber; i33++)
            {
                if (ReinforcementBar[i33] != null && ReinforcementBar[i33].Kind == 3)
                {
                    double y4 = minimal2 + 0.55;
                    for (int relax4 = 0; relax4 < 200; relax4++)
                    {
                        SetDetailingRowYLocal(ReinforcementBar[i33], y4);
                        double yReq4 = y4;
                        bool changed4 = false;
                        for (int jj5 = 1; jj5 < i33; jj5++)
                        {
                            if (ReinforcementBar[jj5] == null || ReinforcementBar[jj5].Kind != 3) continue;
                            if (!BeamBentBarGeometry.XRangesOverlap(ReinforcementBar[i33], ReinforcementBar[jj5])) continue;
                            if (!BeamBentBarGeometry.DetailingBandsOverlap(ReinforcementBar[i33], ReinforcementBar[jj5], 0.18))
                                continue;
                            double req = BeamBentBarGeometry.DetailingYClearBelow(ReinforcementBar[jj5], ReinforcementBar[i33], 0.18, 0.35);
                            if (req > yReq4) yReq4 = req;
                            changed4 = true;
                        }

                        if (!changed4)
                            break;

                        if (yReq4 <= y4 + 1e-9)
                            yReq4 = y4 + 0.35;
                        y4 = yReq4;
                    }

                    SetDetailingRowYLocal(ReinforcementBar[i33], y4);
                }
            }

        }

        /// <summary>
        /// Flattens a bar onto one row by writing y into PointYR[1..n]. n is at least 2, so a bar
        /// with 0 or 1 points still gets two points written, and PointYR must reach index 2. A null
        /// bar is ignored.
        /// </summary>
        private static void SetDetailingRowYLocal(ReinforcementBars bar, double y)
        {
            if (bar == null) return;
            int n = Math.Max(2, bar.PointNumbers);
            for (int k = 1; k <= n; k++)
                bar.PointYR[k] = y;
        }

        /// <summary>
        /// The first leg spans YLeft to YRight; each further leg is shifted on by disY steps.
        /// Legs whose Y extents overlap are put on different <paramref name="plane"/>s.
        /// </summary>
        private static void BuildStirrupSectionPlanes(int theNo, double YLeft, double YRight, double disY,
            out double[] yL, out double[] yR, out int[] plane)
        {
            // Arrays are 1-based with index 0 unused. They are sized theNo + 1 even when theNo < 1
            // returns early.
            yL = new double[theNo + 1];
            yR = new double[theNo + 1];
            plane = new int[theNo + 1];
            if (theNo < 1) return;

            double curL = YLeft;
            double curR = YLeft + disY;
            // Leg 1 takes the full width. Leg k ≥ 2 spans YLeft + (2k−3)·disY to YLeft +
            // (2k−2)·disY, because both cursors advance once before and once after each store.
            // With disY = W/5 and three legs, leg 2 spans W/5–2W/5 and leg 3 spans 3W/5–4W/5 from
            // YLeft.
            for (int I = 1; I <= theNo; I++)
            {
                if (I == 1)
                {
                    yL[I] = YLeft;
                    yR[I] = YRight;
                }
                else
                {
                    curL += disY;
                    curR += disY;
                    yL[I] = curL;
                    yR[I] = curR;
                    curL += disY;
                    curR += disY;
                }
            }

            // First-fit: each leg goes on the lowest plane that holds no leg it intersects, or on
            // a new plane. With the spacing above, leg 1 overlaps every inner leg and takes plane
            // 0, while the inner legs, separated by gaps of disY, share plane 1.
            var planeRows = new System.Collections.Generic.List<System.Collections.Generic.List<int>>();
            for (int I = 1; I <= theNo; I++)
            {
                int assigned = -1;
                for (int p = 0; p < planeRows.Count; p++)
                {
                    bool overlaps = false;
                    foreach (int other in planeRows[p])
                    {
                        if (StirrupYExtentsIntersect(yL[I], yR[I], yL[other], yR[other]))
                        {
                            overlaps = true;
                            break;
                        }
                    }

                    if (!overlaps)
                    {
                        assigned = p;
                        break;
                    }
                }

                if (assigned < 0)
                {
                    assigned = planeRows.Count;
                    planeRows.Add(new System.Collections.Generic.List<int>());
                }

                planeRows[assigned].Add(I);
                plane[I] = assigned;
            }
        }

        /// <summary>
        /// The endpoints may come in either order. Overlap must be strict by more than 1e-9, so
        /// touching ends count as disjoint.
        /// </summary>
        private static bool StirrupYExtentsIntersect(double a0, double a1, double b0, double b1)
        {
            double lo0 = Math.Min(a0, a1);
            double hi0 = Math.Max(a0, a1);
            double lo1 = Math.Min(b0, b1);
            double hi1 = Math.Max(b0, b1);
            const double eps = 1e-9;
            return lo0 < hi1 - eps && lo1 < hi0 - eps;
        }

        /// <summary>
        /// Resets stirrupsNumber and refills Stirrup from index 1, then adds flange stirrups after
        /// the web legs. findMaxDiameters runs first because the outline offsets below read
        /// MaxDspan, MaxDspanUp and MaxDspanDn.
        /// </summary>
        public void CalculatStirrupsNumber()
        {
            findMaxDiameters();
            stirrupsNumber = 0;
            // The cursor starts at minus half the first support width. Each span adds its
            // SupportWeidth entry and start offset, then each zone length and the end offset, so
            // the zones line up as a running sum.
            double StartX = -SupportWeidth[1] / 2.0;
            double StartX2, disX, temp;
            double iX;
            double h;

            int jj;
            int ss;
            double YRight;
            int j;

            StartX2 = 0;
            iX = 0;
            h = 0;
            temp = 0;

            double Lab;
            Lab = 0;
            int NoBarInOneRow = 0;
            // Each span has three zones j: zone 1 reads the SuR tables at index i, zone 2 the Sp
            // tables, and zone 3 the SuL tables at index i + 1.
            for (int i = 1; i <= Spans; i++)
            {
                StartX = StartX + SupportWeidth[i] + SpanShearX[i, 1];
                for (j = 1; j <= 3; j++)
                {
                    Lab = SpanShearDis[i, j];
                    // Zones of zero or negative length produce no stirrups and do not move the
                    // cursor.
                    if (Lab > 0)
                    {
                        StartX2 = StartX;
                        if (j == 1) h = ShearBarsSuRGR[i];
                        if (j == 2) h = ShearBarsSpGR[i];
                        if (j == 3) h = ShearBarsSuLGR[i + 1];
                        // h is a double group count; each group h1 gives its own spacing, diameter
                        // and legs per row.
                        for (int h1 = 1; h1 <= h; h1++)
                        {

                            if (j == 1)
                            {
                                iX = ShearBarsSuRDis[i, h1];
                                temp = ShearBarsSuRD[i, h1];
                                NoBarInOneRow = ShearBarsSuRNo[i, h1];
                            }

                            if (j == 2)
                            {
                                iX = ShearBarsSpDis[i, h1];
                                temp = ShearBarsSpD[i, h1];
                                NoBarInOneRow = ShearBarsSpNo[i, h1];
                            }

                            if (j == 3)
                            {
                                iX = ShearBarsSuLDis[i + 1, h1];
                                temp = ShearBarsSuLD[i + 1, h1];
                                NoBarInOneRow = ShearBarsSuLNo[i + 1, h1];
                            }


                            // Spacing is stored in hundredths of the unit used for lengths, so 15
                            // becomes 0.15.
                            disX = iX / 100;


                            // A group with zero or negative spacing adds nothing.
                            if (disX > 0)
                            {
                                // Rounds the count up and respaces evenly, so the actual spacing
                                // never exceeds the requested one. For example, Lab = 1.0 and disX
                                // = 0.15 give jj = 7 and disX ≈ 0.1429.
                                jj = Convert.ToInt32(Math.Ceiling(Lab / disX));
                                disX = Lab / jj;

                                // Rows normally run from 0 to jj, which is jj + 1 positions. Zone
                                // 1 drops its end position and zone 3 drops its start position,
                                // while zone 2 keeps both.
                                ss = 0;
                                if (j == 1) jj--;
                                if (j == 3) ss = 1;

                                double XSingleColumn = SpanWidth[i] / 2;

                                // Each side is moved out from the cover line by half the stirrup
                                // diameter plus half the largest bar diameter, both in mm divided
                                // by 2000. For example, 10 and 20 give 0.015.
                                double YLeftDraggable = -XSingleColumn + SpanCoverLeft[i] - temp / 2000.0 - MaxDspan[i] / 2000;
                                YRight = XSingleColumn - SpanCoverRight[i] + temp / 2000.0 + MaxDspan[i] / 2000;


                                //Z تسمه
                                SpanShearZ1[i, j] = SpanCoverTop[i] - temp / 2000.0 - MaxDspanUp[i] / 2000.0;
                                // The Z range of each zone is set the same way from the top and
                                // bottom covers, using the largest top bar diameter above and the
                                // largest bottom bar diameter below.
                                SpanShearZ2[i, j] = SpanHeight[i] - SpanCoverBottom[i] + temp / 2000.0 + MaxDspanDn[i] / 2000;
                                //Z تسمه

                                int legGaps = Math.Max(0, NoBarInOneRow - 1);
                                // The width is split into 2·gaps + 1 equal parts so that inner
                                // legs alternate with gaps. Three legs give W/5; a single leg
                                // gives 0 and only the full-width leg.
                                double DisYUsed = legGaps > 0 ? (YRight - YLeftDraggable) / (legGaps * 2 + 1) : 0.0;

                                BuildStirrupSectionPlanes(NoBarInOneRow, YLeftDraggable, YRight, DisYUsed,
                                    out double[] secYLeft, out double[] secYRight, out int[] secPlane);

                                double diamStirrupM = temp / 1000.0;

                                // The start of r is read once, so ss can then serve as the 1-based
                                // leg index.
                                for (int r = ss; r <= jj; r++)
                                {
                                    // Every group h1 of a zone starts at the zone start StartX2;
                                    // groups are not chained one after another.
                                    double centerX = StartX2 + r * disX;
                                    for (ss = 1; ss <= NoBarInOneRow; ss++)
                                    {
                                        stirrupsNumber++;
                                        var stn = new Stirrups();
                                        Stirrup[stirrupsNumber] = stn;
                                        Stirrup[stirrupsNumber].PointNumbers = 4;
                                        Stirrup[stirrupsNumber].InSpan = i;
                                        Stirrup[stirrupsNumber].InGroup = j;
                                        Stirrup[stirrupsNumber].InGroupSub = h1;
                                        Stirrup[stirrupsNumber].InNum = ss;
                                        Stirrup[stirrupsNumber].Diameter = (int)temp;

                                        // Legs on plane p are shifted by p stirrup diameters in X,
                                        // so legs that overlap in Y do not coincide.
                                        double xOff = centerX + secPlane[ss] * diamStirrupM;
                                        Stirrup[stirrupsNumber].PointXR[1] = xOff;
                                        Stirrup[stirrupsNumber].PointXR[2] = xOff;
                                        Stirrup[stirrupsNumber].PointXR[3] = xOff;
                                        Stirrup[stirrupsNumber].PointXR[4] = xOff;
                                        // Points 1–4 go top-left, top-right, bottom-right,
                                        // bottom-left, all at the same X, forming a closed
                                        // rectangle in the cross-section.
                                        Stirrup[stirrupsNumber].PointZR[1] = SpanShearZ1[i, j];
                                        Stirrup[stirrupsNumber].PointZR[2] = SpanShearZ1[i, j];
                                        Stirrup[stirrupsNumber].PointZR[3] = SpanShearZ2[i, j];
                                        Stirrup[stirrupsNumber].PointZR[4] = SpanShearZ2[i, j];
                                        Stirrup[stirrupsNumber].PointYR[1] = secYLeft[ss];
                                        Stirrup[stirrupsNumber].PointYR[4] = secYLeft[ss];
                                        Stirrup[stirrupsNumber].PointYR[2] = secYRight[ss];
                                        Stirrup[stirrupsNumber].PointYR[3] = secYRight[ss];
                                    }
                                }
                            }
                        }
                        // The cursor advances here only for zones of positive length.
                        StartX += SpanShearDis[i, j];
                    }
                }
                StartX += SpanShearX[i, 2];
            }

            // Flange stirrups are numbered after all web legs, continuing stirrupsNumber.
            AddFlangeStirrupsForTlSpans();
        }

        /// <summary>
        /// Adds transverse stirrups in the flange of flanged spans, spaced evenly along the span.
        /// </summary>
        private void AddFlangeStirrupsForTlSpans()
        {
            // Recomputes the diameter tables and repeats the cursor walk of
            // CalculatStirrupsNumber, but advances by the whole span length at once.
            if (Spans < 1) return;
            findMaxDiameters();
            double startX = -SupportWeidth[1] / 2.0;

            for (int i = 1; i <= Spans; i++)
            {
                startX = startX + SupportWeidth[i] + SpanShearX[i, 1];

                // Span length is the sum of the three zone lengths. Below 0.1 it falls back to
                // BeamLength minus half of each adjacent support width and both offsets, never
                // less than 0.1.
                double Lspan = SpanShearDis[i, 1] + SpanShearDis[i, 2] + SpanShearDis[i, 3];
                if (Lspan < 0.1)
                    Lspan = Math.Max(0.1, BeamLength[i] - SupportWeidth[i] / 2.0 - SupportWeidth[i + 1] / 2.0 -
                                          SpanShearX[i, 1] - SpanShearX[i, 2]);
                double spanStartX = startX;

                // A missing section name or a short SpanSEC array is read as an empty name.
                string Spsec = SpanSEC != null && i < SpanSEC.Length ? SpanSEC[i] : "";
                // Each skip still advances the cursor, so later spans keep their X positions.
                if (!BeamSectionOutlineHelper.IsFlanged(Spsec))
                {
                    startX = startX + Lspan + SpanShearX[i, 2];
                    continue;
                }

                double TF = SpanTF[i];
                double WEB = SpanWidth[i];
                double BF = BeamSectionOutlineHelper.FlangeWidthM(Spsec, WEB, SpanWidth0[i], SpanBF[i]);
                // Requires a flange thickness of at least 0.06 and a flange wider than the web by
                // more than 0.03.
                if (!(TF >= 0.06 && BF > WEB + 0.03))
                {
                    startX = startX + Lspan + SpanShearX[i, 2];
                    continue;
                }

                // The helper gives the Y extent of one flange stirrup; SpanRotated22 == 1 is
                // passed as a flag. When it fails, the span is skipped.
                if (!BeamFlangeDetailingHelper.TryResolveSingleFlangeStirrupY(Spsec, WEB, BF,
                        SpanCoverLeft[i], SpanCoverRight[i], SpanRotated22[i] == 1,
                        out double yFrom, out double yTo))
                {
                    startX = startX + Lspan + SpanShearX[i, 2];
                    continue;
                }

                // Spacing is the smaller of the flange limit and the first midspan shear group
                // spacing. A shear spacing of 0.05 or less is ignored, so a limit of 0.30 with 15
                // gives 0.15, while 4 leaves 0.30.
                double maxSpacing = BeamFlangeDetailingHelper.MaxTransverseSpacingM(TF);
                double shearSpacing = maxSpacing;
                if (ShearBarsSpDis != null && ShearBarsSpGR != null && ShearBarsSpGR[i] >= 1 && ShearBarsSpDis[i, 1] > 0)
                    shearSpacing = ShearBarsSpDis[i, 1] / 100.0;
                double spacing = Math.Min(maxSpacing, shearSpacing > 0.05 ? shearSpacing : maxSpacing);

                // Diameter defaults to StirrupsDiameter, or 8 when that is not positive, and is
                // replaced by the first midspan group's diameter when there is one.
                int diamStir = StirrupsDiameter > 0 ? StirrupsDiameter : 8;
                if (ShearBarsSpD != null && ShearBarsSpGR != null && ShearBarsSpGR[i] >= 1 && ShearBarsSpD[i, 1] > 0)
                    diamStir = ShearBarsSpD[i, 1];
                ResolveSpanFyFc(i, out double span22Fy, out double span22Fc);
                // The final diameter is chosen by the helper from flange thickness, spacing, the
                // span's Fy and the starting diameter.
                int diamMm = BeamFlangeDetailingHelper.PickTransverseDiameterMm(TF, spacing, span22Fy, diamStir);
                double diamM = diamMm / 1000.0;

                // Top is cover (0.025 when unset) minus half the stirrup diameter and half the
                // largest top bar diameter, floored at half the stirrup diameter. For example, TF
                // = 0.08, an 8 mm stirrup and a 16 mm bar give zTop = 0.013 and zBottom = 0.065.
                double coverTop = SpanCoverTop[i] > 0 ? SpanCoverTop[i] : 0.025;
                double zTop = coverTop - diamM / 2.0 -
                              (MaxDspanUp != null && MaxDspanUp[i] > 0 ? MaxDspanUp[i] / 2000.0 : 0.0);
                if (zTop < diamM / 2.0) zTop = diamM / 2.0;
                double zBottom = TF - Math.Max(0.015, diamM);
                // If the leg would be 0.03 or shorter, the bottom is moved to zTop + max(0.04,
                // 0.55·TF), capped at TF minus half the diameter.
                if (zBottom <= zTop + 0.03)
                    zBottom = Math.Min(TF - diamM / 2.0, zTop + Math.Max(0.04, TF * 0.55));

                // Stirrups are placed only if the leg is longer than 0.025.
                if (zBottom > zTop + 0.025)
                {
                    // count + 1 stirrups span both ends. For example, Lspan = 4.0 and spacing 0.15
                    // give count = 27, step ≈ 0.148 and 28 stirrups.
                    int count = Math.Max(1, (int)Math.Ceiling(Lspan / spacing));
                    double step = Lspan / count;
                    for (int m = 0; m <= count; m++)
                    {
                        double xStir = spanStartX + m * step;
                        double rel = xStir - spanStartX;
                        int group = 2;
                        // The group comes from the distance along the span measured against the
                        // zone boundaries, with a 1e-6 tolerance. If all zone lengths are zero,
                        // only the first stirrup falls in group 1 and the rest fall in group 3.
                        if (rel <= SpanShearDis[i, 1] + 1e-6) group = 1;
                        else if (rel >= SpanShearDis[i, 1] + SpanShearDis[i, 2] - 1e-6) group = 3;
                        // Every flange stirrup gets InNum 101 and InGroupSub 1.
                        AppendFlangeStirrup(i, group, 101, diamMm, xStir, yFrom, yTo, zTop, zBottom);
                    }
                }

                // Advances past this span's length and end offset, ready for the next span.
                startX = startX + Lspan + SpanShearX[i, 2];
            }
        }

        /// <summary>
        /// Adds one flange stirrup with the same point order as the web legs. The counter is
        /// incremented only when the stirrup is kept.
        /// </summary>
        private void AppendFlangeStirrup(int span, int group, int inNum, int diamMm, double x,
            double y0, double y1, double zT, double zB)
        {
            // Y extents narrower than 0.04, or reversed, add nothing.
            if (y1 - y0 < 0.04) return;
            stirrupsNumber++;
            var stn = new Stirrups();
            Stirrup[stirrupsNumber] = stn;
            stn.PointNumbers = 4;
            stn.InSpan = span;
            stn.InGroup = group;
            stn.InGroupSub = 1;
            stn.InNum = inNum;
            stn.Diameter = diamMm;
            stn.PointXR[1] = x;
            stn.PointXR[2] = x;
            stn.PointXR[3] = x;
            stn.PointXR[4] = x;
            stn.PointYR[1] = y0;
            stn.PointYR[2] = y1;
            stn.PointYR[3] = y1;
            stn.PointYR[4] = y0;
            stn.PointZR[1] = zT;
            stn.PointZR[2] = zT;
            stn.PointZR[3] = zB;
            stn.PointZR[4] = zB;
        }

        /// <summary>
        /// Replaces the three diameter arrays with new ones sized Spans + 1 on every call. Each
        /// span takes the largest top and bottom diameters from its own support groups, the support
        /// groups at index i + 1, and the midspan groups.
        /// </summary>
        public void findMaxDiameters()
        {
            MaxDspanUp = new double[Spans + 1];
            MaxDspanDn = new double[Spans + 1];
            MaxDspan = new double[Spans + 1];
            for (int i = 1; i <= Spans; i++)
            {
                // -1000 marks "no group seen" so that any real diameter replaces it.
                MaxDspanUp[i] = -1000;
                MaxDspanDn[i] = -1000;
                for (int iUp = 1; iUp <= BarsSuUpGR[i]; iUp++)
                    if (BarsSuUpD[i, iUp] > MaxDspanUp[i]) MaxDspanUp[i] = BarsSuUpD[i, iUp];

                for (int iUp = 1; iUp <= BarsSuUpGR[i + 1]; iUp++)
                    if (BarsSuUpD[i + 1, iUp] > MaxDspanUp[i]) MaxDspanUp[i] = BarsSuUpD[i + 1, iUp];

                for (int iUp = 1; iUp <= BarsSpUpGR[i]; iUp++)
                    if (BarsSpUpD[i, iUp] > MaxDspanUp[i]) MaxDspanUp[i] = BarsSpUpD[i, iUp];

                for (int iDn = 1; iDn <= BarsSuDnGR[i]; iDn++)
                    if (BarsSuDnD[i, iDn] > MaxDspanDn[i]) MaxDspanDn[i] = BarsSuDnD[i, iDn];

                for (int iDn = 1; iDn <= BarsSuDnGR[i + 1]; iDn++)
                    if (BarsSuDnD[i + 1, iDn] > MaxDspanDn[i]) MaxDspanDn[i] = BarsSuDnD[i + 1, iDn];

                for (int iDn = 1; iDn <= BarsSpDnGR[i]; iDn++)
                    if (BarsSpDnD[i, iDn] > MaxDspanDn[i]) MaxDspanDn[i] = BarsSpDnD[i, iDn];
                // اگر دیتاگرید خالی بود، از فیلد Diameter مودال برای حساب استفاده کن
                if (MaxDspanUp[i] < 1) MaxDspanUp[i] = Diameter > 0 ? Diameter : 14;
                // With no groups, or only diameters below 1, the value falls back to Diameter, or
                // to 14 when Diameter is not positive.
                if (MaxDspanDn[i] < 1) MaxDspanDn[i] = Diameter > 0 ? Diameter : 14;

                // MaxDspan is the larger of the top and bottom maxima.
                MaxDspan[i] = MaxDspanUp[i];
                if (MaxDspanDn[i] > MaxDspan[i]) MaxDspan[i] = MaxDspanDn[i];
            }
        }

        /// <summary>
        /// Bars are stored from index 1 to ReinforcementBarNumber. Entries may be null and are
        /// skipped by every loop.
        /// </summary>
        private ReinforcementBars[] ReinforcementBar = new ReinforcementBars[1000];
        private ReinforcementBarsD[] ReinforcementBarD = new ReinforcementBarsD[10000];
        private ReinforcementBars[] ReinforcementBarOrder = new ReinforcementBars[1000];
        private Stirrups[] Stirrup = new Stirrups[10000];
        /// <summary>
        /// SpanShearDis is indexed [span, zone 1..3]. SpanShearZ1 and SpanShearZ2 hold the Z range
        /// per span and zone, written by CalculatStirrupsNumber.
        /// </summary>
        private double[,] SpanShearDis = new double[100, 4];
        private double[,] SpanShearZ1 = new double[100, 4];
        private double[,] SpanShearZ2 = new double[100, 4];
        /// <summary>
        /// SpanShearX holds the offset before the zones in [i, 1] and the offset after them in [i,
        /// 2].
        /// </summary>
        private double[,] SpanShearX = new double[100, 3];
        private int[,] SpanShearDisX12d = new int[100, 4];
        private int[,] SpanShearDisY12d = new int[100, 4];
        private int[,] SpanShearDisX22d = new int[100, 4];
        private int[,] SpanShearDisY22d = new int[100, 4];
        /// <summary>
        /// The GR arrays give the group count per index; the matching [index, group] tables hold
        /// count, diameter and kind for groups 1..GR.
        /// </summary>
        private int[] BarsSpUpGR = new int[100];
        private int[,] BarsSpUpNo = new int[100, 50];
        private int[,] BarsSpUpD = new int[100, 50];
        private int[,] BarsSpUpKi = new int[100, 50];
        private int[] BarsSpDnGR = new int[100];
        private int[,] BarsSpDnNo = new int[100, 50];
        private int[,] BarsSpDnD = new int[100, 50];
        private int[,] BarsSpDnKi = new int[100, 50];
        private int[] BarsSuUpGR = new int[100];
        private int[,] BarsSuUpNo = new int[100, 50];
        private int[,] BarsSuUpD = new int[100, 50];
        private int[,] BarsSuUpKi = new int[100, 50];
        private int[] BarsSuDnGR = new int[100];
        private int[,] BarsSuDnNo = new int[100, 50];
        private int[,] BarsSuDnD = new int[100, 50];
        private int[,] BarsSuDnKi = new int[100, 50];
        /// <summary>
        /// The shear tables also hold per-group spacing in the Dis arrays, divided by 100 where
        /// read.
        /// </summary>
        private int[] ShearBarsSuLGR = new int[100];
        private int[,] ShearBarsSuLNo = new int[100, 50];
        private int[,] ShearBarsSuLD = new int[100, 50];
        private int[,] ShearBarsSuLDis = new int[100, 50];
        private int[,] ShearBarsSuLKi = new int[100, 50];
        private int[] ShearBarsSuRGR = new int[100];
        private int[,] ShearBarsSuRNo = new int[100, 50];
        private int[,] ShearBarsSuRD = new int[100, 50];
        private int[,] ShearBarsSuRDis = new int[100, 50];
        private int[,] ShearBarsSuRKi = new int[100, 50];
        private int[] ShearBarsSpGR = new int[100];
        private int[,] ShearBarsSpNo = new int[100, 50];
        private int[,] ShearBarsSpD = new int[100, 50];
        private int[,] ShearBarsSpDis = new int[100, 50];
        private int[,] ShearBarsSpKi = new int[100, 50];
        private double[] BeamLength = new double[100];
        private double[] SpanHeight = new double[100];
        private double[] SpanWidth = new double[100];
        private double[] SpanBF = new double[100];
        private double[] SpanTF = new double[100];
        private double[] SpanTW = new double[100];
        private double[] SpanTWB = new double[100];
        private int[] SpanRotated33 = new int[100];
        private int[] SpanRotated22 = new int[100];
        private string[] SpanSEC = new string[100];
        private double[] SpanHeight0 = new double[100];
        private double[] SpanWidth0 = new double[100];
        private int[] SpanSection = new int[100];
        private double[] SpanCoverTop = new double[100];
        private double[] SpanCoverBottom = new double[100];
        private double[] SpanCoverLeft = new double[100];
        private double[] SpanCoverRight = new double[100];
        /// <summary>
        /// SupportWeidth is indexed per support; span i reads entries i and i + 1.
        /// </summary>
        public double[] SupportWeidth = new double[100];
        private int[] BarsNoUpSu = new int[100];
        private int[] BarsDUpSu = new int[100];
        private int[] BarsNoDnSu = new int[100];
        private int[] BarsDDnSu = new int[100];
        private int[] BarsNoUpSp = new int[100];
        private int[] BarsDUpSp = new int[100];
        private int[] BarsNoDnSp = new int[100];
        private int[] BarsDDnSp = new int[100];
        public double[] MomentUpSu = new double[100];
        public double[] MomentDnSu = new double[100];
        public double[] MomentUpSp = new double[100];
        public double[] MomentDnSp = new double[100];
        public double[] ShearSp = new double[100];
        public double[] ShearSuL = new double[100];
        public double[] ShearSuR = new double[100];
        public double[] ShearSpVal = new double[100];
        public double[] ShearSuLVal = new double[100];
        public double[] ShearSuRVal = new double[100];
        public double[] TorsionSpVal = new double[100];
        public double[] TorsionSuLVal = new double[100];
        public double[] TorsionSuRVal = new double[100];
        public double[] TorsionAlSp = new double[100];
        public double[] TorsionAlSuL = new double[100];
        public double[] TorsionAlSuR = new double[100];
        public double[] DesignMPosSp = new double[100];
        public double[] DesignMNegSp = new double[100];
        public double[] DesignMPosSu = new double[100];
        public double[] DesignMNegSu = new double[100];
        public System.Collections.Generic.List<string> AutoDesignWarnings = new System.Collections.Generic.List<string>();
        public double MaxMergeLengthM = 12.0;
        private int mBeams = 0;
        private int[] selectedBeams2 = new int[100];
        private int[] anystart = new int[100];

        /// <summary>
        /// All storage comes from the field initializers, so a new instance starts with zeroed
        /// tables and empty bar and stirrup arrays.
        /// </summary>
        public ForBeamDesigner()
        {
        }

        public static int N = 0;
        public static double[] Ybar = new double[100];
        public static double[] Zbar = new double[100];
        public static double[] Dbar = new double[100];
        public static int[] IDbar = new int[100];
        public static int[] Selectedbar = new int[100];
        public static float[] Ybar2d = new float[100];
        public static float[] Zbar2d = new float[100];
        public static float[] Dbar2d = new float[100];
        public static int NS = 0;
        public static double[,] YbarS = new double[1000, 5];
        public static double[,] ZbarS = new double[1000, 5];
        public static double[] DbarS = new double[1000];
        public static int[] IDbarS = new int[1000];
        public static int[] SupGroupS = new int[1000];
        public static int[] InNumS = new int[1000];
        public static int[] SelectedbarS = new int[1000];
        public static float[,] Ybar2dS = new float[1000, 5];
        public static float[,] Zbar2dS = new float[1000, 5];
        public static float[] Dbar2dS = new float[1000];
        public static int MergeUpper0 = 1;
        public static int MergeLower0 = 1;
        public static int MergeMiddle0 = 1;

        private struct StationReq
        {
            public double X;
            public int Kind;
            public int Required;
        }

        private struct StationReqEx
        {
            public double X;
            public int Kind;
            public int Required;
            public int Diam;
            public double NeedX1;
            public double NeedX2;
            public double Z;
            public int SpanY;
            public string Label;
        }
    }
}
