/*
 * Positions longitudinal bars in a beam cross-section relative to the stirrups. It also supplies
 * related detailing values: clear widths, row depths, link step limits, material strengths and
 * per-face bar packing, and it copies span data from the designer form.
 * BuildLongBarSectionYPositions gathers interior stirrup corner Ys and then either uses them
 * directly, thins them with PickSymmetricSubset, or tops them up with InsertExtraYsAtGapMidpoints
 * before MarkCornerSlots flags which slots are corners. NudgeLongBarsOffActualStirrupLegs works on
 * bars that already exist: it reads the real stirrup geometry, moves bars that sit near a vertical
 * leg, and pins single-level rows at the stirrup corner inset. LoadData0 sets Spans and must run
 * before LoadReinforcement0, whose loops depend on it; all span and support arrays are read from
 * index 1.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ETABSv1;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class ForBeamDesigner
    {
        /// <summary>Moves longitudinal bars away from stirrup vertical legs and sets single-level rows to the stirrup corner inset.</summary>
        private void NudgeLongBarsOffActualStirrupLegs()
        {
            // Without at least one bar and one stirrup there is nothing to compare, so the method
            // exits before touching any bar.
            if (ReinforcementBarNumberD < 1 || stirrupsNumber < 1) return;

            // Each bar is handled on its own, and only Kind 1 and Kind 2 bars are moved; the Z
            // snap further down sends Kind 1 to the smaller-Z edge and Kind 2 to the larger-Z
            // edge.
            for (int ii = 1; ii <= ReinforcementBarNumberD; ii++)
            {
                var rebarD = this.ReinforcementBarD[ii];
                if (rebarD == null) continue;
                if (!(rebarD.Kind == 1 || rebarD.Kind == 2)) continue;

                // A bar with no recorded point count is treated as a two-point line. loX and hiX
                // end up as the bar's X extent, which is used to find the stirrups it passes
                // through.
                int np = rebarD.PointNumbers > 0 ? rebarD.PointNumbers : 2;
                double loX = rebarD.PointXR[1], hiX = rebarD.PointXR[1];
                for (int p = 1; p <= np; p++)
                {
                    if (rebarD.PointXR[p] < loX) loX = rebarD.PointXR[p];
                    if (rebarD.PointXR[p] > hiX) hiX = rebarD.PointXR[p];
                }

                double y0 = rebarD.PointYR[1];
                // Diameters are stored in mm and converted to metres here; a missing diameter
                // defaults to 14 mm.
                double longDia = rebarD.Diameter > 0 ? rebarD.Diameter / 1000.0 : 0.014;

                var yL = new List<double>();
                var yR = new List<double>();
                var zLo = new List<double>();
                var zHi = new List<double>();
                var ds = new List<double>();
                double maxCornerInset = 0.0;
                // These two values collect the Z envelope of every accepted stirrup, including
                // ones later dropped as Y-duplicates. They serve as the fallback depth range when
                // no stirrup encloses the bar's final Y.
                double zWebLoBar = double.MaxValue;
                double zWebHiBar = double.MinValue;

                for (int iSt = 1; iSt <= stirrupsNumber; iSt++)
                {
                    var st = Stirrup[iSt];
                    if (st == null) continue;
                    // Flange stirrups are skipped.
                    if (BeamFlangeDetailingHelper.IsFlangeStirrup(st.InNum))
                        continue;
                    double stripX = st.PointXR[1];
                    // A stirrup counts only if its first point's X lies within the bar's extent
                    // plus 0.05 m on each side. For example, a bar from X=1.00 to 4.00 accepts
                    // stirrups at X=0.95 through 4.05.
                    if (stripX < loX - 0.05 || stripX > hiX + 0.05) continue;
                    // Four corner points are required because the Y and Z extents below are read
                    // from points 1 to 4.
                    if (st.PointYR == null || st.PointZR == null || st.PointNumbers < 4) continue;

                    double ymin = Math.Min(Math.Min(st.PointYR[1], st.PointYR[4]), Math.Min(st.PointYR[2], st.PointYR[3]));
                    double ymax = Math.Max(Math.Max(st.PointYR[1], st.PointYR[4]), Math.Max(st.PointYR[2], st.PointYR[3]));
                    double zmin = Math.Min(Math.Min(st.PointZR[1], st.PointZR[2]), Math.Min(st.PointZR[3], st.PointZR[4]));
                    double zmax = Math.Max(Math.Max(st.PointZR[1], st.PointZR[2]), Math.Max(st.PointZR[3], st.PointZR[4]));
                    double sDia = st.Diameter > 0 ? st.Diameter / 1000.0 : 0.008;
                    // The largest inset seen is kept, and the Z snap only runs when this is
                    // positive.
                    double ins = CornerInsetInsideFilletM(sDia, longDia);
                    if (ins > maxCornerInset) maxCornerInset = ins;
                    if (zmin < zWebLoBar) zWebLoBar = zmin;
                    if (zmax > zWebHiBar) zWebHiBar = zmax;

                    // A stirrup whose Y extents both match a recorded one within 1.5 mm adds no
                    // new entry. Repeated stirrups along the bar therefore give one entry per
                    // distinct cage width, while the Z envelope above still includes them.
                    bool dup = false;
                    for (int k = 0; k < yL.Count; k++)
                    {
                        if (Math.Abs(yL[k] - ymin) < 1.5e-3 && Math.Abs(yR[k] - ymax) < 1.5e-3) { dup = true; break; }
                    }
                    if (dup) continue;
                    yL.Add(ymin);
                    yR.Add(ymax);
                    zLo.Add(zmin);
                    zHi.Add(zmax);
                    ds.Add(sDia);
                }

                // If no stirrup crosses the bar, the bar is left exactly as it was.
                if (yL.Count == 0) continue;

                // Every point is overwritten with one Y. A bar that is not near a leg is still
                // flattened to its first point's Y, so the row stays straight in plan.
                double yFinal = y0;
                if (IsNearStirrupVerticalLeg(y0, yL, yR, ds, longDia))
                    yFinal = SnapYInsideNearestStirrupCorner(y0, yL, yR, ds, longDia);
                for (int pp = 1; pp <= np; pp++)
                    rebarD.PointYR[pp] = yFinal;

                double zMin = rebarD.PointZR[1];
                double zMax = rebarD.PointZR[1];
                for (int pp = 2; pp <= np; pp++)
                {
                    if (rebarD.PointZR[pp] < zMin) zMin = rebarD.PointZR[pp];
                    if (rebarD.PointZR[pp] > zMax) zMax = rebarD.PointZR[pp];
                }
                // A Z range of 20 mm or less along the bar is treated as a single-level row and
                // gets its depth re-pinned. Bars that vary more in Z keep their Z values.
                if (zMax - zMin <= 0.02 && maxCornerInset > 0)
                {
                    // Single-level row: snap Z to the narrowest stirrup enclosing the bar's Y.
                    double best0 = zWebLoBar;
                    double best1 = zWebHiBar;
                    double bestDs = 0.008;
                    double bestSpan = double.MaxValue;
                    bool found = false;
                    // The narrowest stirrup whose Y range contains the bar (with 1e-9 tolerance)
                    // decides the depth; on equal spans the first one found wins.
                    for (int k = 0; k < yL.Count; k++)
                    {
                        if (yFinal < yL[k] - 1e-9 || yFinal > yR[k] + 1e-9) continue;
                        double span = yR[k] - yL[k];
                        if (span < bestSpan)
                        {
                            bestSpan = span;
                            best0 = zLo[k];
                            best1 = zHi[k];
                            bestDs = ds[k];
                            found = true;
                        }
                    }
                    // When no stirrup encloses the bar, the overall Z envelope is used with the 8
                    // mm default stirrup diameter.
                    if (!found)
                    {
                        best0 = zWebLoBar;
                        best1 = zWebHiBar;
                    }

                    double ins = CornerInsetInsideFilletM(bestDs, longDia);
                    double zCtr0 = best0 + ins;
                    double zCtr1 = best1 - ins;
                    // If the stirrup is too shallow for an inset from both edges, the bar goes to
                    // mid-depth. For example, best0=0.05, best1=0.09 and ins=0.025 give
                    // zCtr0=0.075 and zCtr1=0.065, so both become 0.07.
                    if (zCtr1 < zCtr0) { double m = 0.5 * (best0 + best1); zCtr0 = zCtr1 = m; }
                    double zBar = (rebarD.Kind == 1) ? zCtr0 : zCtr1;
                    for (int pp = 1; pp <= np; pp++) rebarD.PointZR[pp] = zBar;
                }
            }
        }

        /// <summary>
        /// Finds the smallest distance from y0 to any leg (left or right Y of each stirrup) and
        /// compares it to 2.5 times the largest corner inset plus 2 mm, with the inset floored at 8
        /// mm. For example, a largest inset of 0.02 m gives a threshold of 0.052 m, and the floor
        /// alone gives 0.022 m. An empty list returns false.
        /// </summary>
        private static bool IsNearStirrupVerticalLeg(double y0, List<double> yL, List<double> yR, List<double> dsList, double longDiamM)
        {
            if (yL == null || yL.Count == 0) return false;
            double best = double.MaxValue;
            double maxIns = 0.0;
            for (int k = 0; k < yL.Count; k++)
            {
                double ins = CornerInsetInsideFilletM(dsList[k], longDiamM);
                if (ins > maxIns) maxIns = ins;
                double d0 = Math.Abs(y0 - yL[k]);
                double d1 = Math.Abs(y0 - yR[k]);
                if (d0 < best) best = d0;
                if (d1 < best) best = d1;
            }
            if (maxIns < 0.008) maxIns = 0.008;
            return best <= maxIns * 2.5 + 0.002;
        }

        /// <summary>
        /// Clear horizontal span between concrete faces (m), from outer link centerlines and cover on each side.
        /// </summary>
        private double ClearWidthForLongBars(double beamWidthM, double coverLeftM, double coverRightM, double stirrupDiamM, double longDiamM)
        {
            // The result is (ySr - ySl) + stirrup diameter + bar diameter - 2 × inset, clamped at
            // zero. For example, bw=0.30 and covers of 0.04 give ySl=-0.11 and ySr=0.11, so with
            // Ds=0.01 and Dl=0.02 the pitch is 0.25 - 2 × inset.
            double bw = beamWidthM;
            double center = 0.5 * bw;
            double ySl = -center + coverLeftM;
            double ySr = center - coverRightM;
            double zIn0 = ySl - stirrupDiamM * 0.5 - longDiamM * 0.5;
            double zIn1 = ySr + stirrupDiamM * 0.5 + longDiamM * 0.5;
            double inset = CornerInsetInsideFilletM(stirrupDiamM, longDiamM);
            double pitch = (zIn1 - inset) - (zIn0 + inset);
            return pitch > 0.0 ? pitch : 0.0;
        }

        /// <summary>Start Y and usable width for longitudinal bars between the outer stirrup legs.</summary>
        private void ResolveLongBarWidthY(int spanIndex, out double startY, out double widthForY)
        {
            // The usable band starts one leg diameter inside the left leg and ends one leg
            // diameter inside the right leg. For example, yL=-0.12, yR=0.12 and legDia=0.01 give
            // startY=-0.11 and width 0.22; a negative width is clamped to 0.
            double yL, yR, legDia;
            ResolveOuterStirrupY(spanIndex, out yL, out yR, out legDia);
            startY = yL + legDia;
            widthForY = (yR - legDia) - startY;
            if (widthForY < 0.0) widthForY = 0.0;
        }

        /// <summary>
        /// Ys along the core: optional stirrup corners at gap midpoints, count matches <paramref name="barCount"/>.
        /// <paramref name="diamRowMm"/> may raise the governing bar diameter.
        /// </summary>
        private double[] BuildLongBarSectionYPositions(int spanIndex, int barCount, int[] diamRowMm, out bool[] isCorner)
        {
            // isCorner always has barCount entries, and a zero or negative count returns empty
            // arrays.
            isCorner = barCount > 0 ? new bool[barCount] : new bool[0];
            if (barCount < 1) return new double[0];
            // Dl is in metres and the row's mm values are scaled before comparing, so the largest
            // diameter in either source governs.
            double Dl = MaxLongDiamMForSpan(spanIndex);
            if (diamRowMm != null)
            {
                for (int i = 0; i < diamRowMm.Length; i++)
                    if (diamRowMm[i] > Dl * 1000.0) Dl = diamRowMm[i] / 1000.0;
            }
            // MinimumDistance is divided by 100 (cm to m), defaulting to 2.5. The minimum gap for
            // adding a bar is the bar diameter plus that value, floored at 20 mm; for example,
            // Dl=0.016 with the default gives 0.041 m.
            double cover = MinimumDistance > 0.0 ? MinimumDistance : 2.5;
            double minCenter = Dl + cover / 100.0;
            if (minCenter < 0.02) minCenter = 0.02;

            var cornerYs = new List<double>();
            CollectInteriorCornerYsForSpan(spanIndex, Dl, out cornerYs);
            var placed = new List<double>(barCount + 2);
            var cornerSet = new List<double>();

            if (cornerYs != null && cornerYs.Count > 0)
            {
                // With exactly as many corners as bars, every bar sits on a corner and the corners
                // are returned in their given order.
                if (cornerYs.Count == barCount)
                {
                    for (int i = 0; i < barCount; i++) { placed.Add(cornerYs[i]); isCorner[i] = true; }
                    return placed.ToArray();
                }
                // With more corners than bars, the first and last corners are kept. The inner bars
                // are then chosen to mirror each other about Y=0 from the remaining corners.
                if (cornerYs.Count > barCount)
                {
                    placed.Add(cornerYs[0]);
                    if (barCount == 1) { isCorner[0] = true; return placed.ToArray(); }
                    placed.Add(cornerYs[cornerYs.Count - 1]);
                    if (barCount > 2)
                    {
                        var inner = new List<double>();
                        for (int j = 1; j < cornerYs.Count - 1; j++) inner.Add(cornerYs[j]);
                        var innerPick = PickSymmetricSubset(inner, barCount - 2);
                        foreach (double y in innerPick) AddUniqueYTol(placed, y, 1e-06);
                        // If the symmetric pick came up short, corners are added in list order,
                        // skipping any within 1e-6 of a placed one.
                        if (placed.Count < barCount)
                        {
                            for (int ci = 0; ci < cornerYs.Count && placed.Count < barCount; ci++)
                                AddUniqueYTol(placed, cornerYs[ci], 1e-06);
                        }
                    }
                    placed.Sort();
                    while (placed.Count > barCount) placed.RemoveAt(placed.Count / 2);
                    for (int i = 0; i < placed.Count; i++) isCorner[i] = true;
                    return placed.ToArray();
                }
                // With fewer corners than bars, all corners are kept and the rest go at gap
                // midpoints. Only the slots matching a corner Y are flagged afterwards.
                for (int j = 0; j < cornerYs.Count; j++)
                {
                    placed.Add(cornerYs[j]);
                    cornerSet.Add(cornerYs[j]);
                }
                InsertExtraYsAtGapMidpoints(placed, barCount, minCenter);
                placed.Sort();
                MarkCornerSlots(placed, cornerSet, isCorner);
                return placed.ToArray();
            }

            // Without interior corners, bars span the band between the outer stirrup legs. A
            // single bar goes to the centre and is still flagged as a corner; for example,
            // yLeft=-0.11 and spanW=0.22 give Y=0.
            double yLeft;
            double spanW;
            ResolveLongBarWidthY(spanIndex, out yLeft, out spanW);
            if (barCount == 1)
            {
                placed.Add(yLeft + spanW * 0.5);
                isCorner[0] = true;
                return placed.ToArray();
            }
            // Both band edges count as corners. For example, with barCount=3 the odd-count rule
            // then adds Y=0 in the gap that crosses zero.
            placed.Add(yLeft);
            placed.Add(yLeft + spanW);
            cornerSet.Add(yLeft);
            cornerSet.Add(yLeft + spanW);
            InsertExtraYsAtGapMidpoints(placed, barCount, minCenter);
            placed.Sort();
            MarkCornerSlots(placed, cornerSet, isCorner);
            return placed.ToArray();
        }

        /// <summary>
        /// Flags a slot as a corner when its Y is within 1e-6 of any corner Y. Slots beyond
        /// isCorner's length are ignored, and a null corner list leaves every flag false.
        /// </summary>
        private static void MarkCornerSlots(List<double> placed, List<double> cornerYs, bool[] isCorner)
        {
            if (placed == null || isCorner == null) return;
            int n = Math.Min(placed.Count, isCorner.Length);
            for (int i = 0; i < n; i++)
            {
                bool c = false;
                if (cornerYs != null)
                {
                    for (int j = 0; j < cornerYs.Count; j++)
                    {
                        if (Math.Abs(placed[i] - cornerYs[j]) <= 1e-06) { c = true; break; }
                    }
                }
                isCorner[i] = c;
            }
        }

        /// <summary>
        /// Each pass re-sorts the list and adds one or two Ys until the target is reached. An odd
        /// remaining count adds one midpoint, preferring a gap that crosses zero and otherwise the
        /// gap whose midpoint is nearest zero. Two or more remaining adds a mirrored pair, and
        /// failing both, the widest gap is split. For example, [-0.11, 0.11] with target 5 first
        /// gains 0, then -0.055 and 0.055.
        /// </summary>
        private static void InsertExtraYsAtGapMidpoints(List<double> placed, int targetCount, double minCenterM)
        {
            if (placed == null || targetCount <= placed.Count) return;
            while (placed.Count < targetCount)
            {
                placed.Sort();
                int n = placed.Count;
                // With fewer than two Ys there is no gap to split, so the list can come back
                // shorter than the target.
                if (n < 2)
                {
                    break;
                }
                int toAdd = targetCount - placed.Count;
                // Floors the spacing at 1e-8 so a zero or negative minimum cannot admit zero-width
                // gaps.
                double minC = Math.Max(1e-08, minCenterM);

                // Odd count to add: place a bar in the gap around Y=0.
                if (toAdd % 2 == 1)
                {
                    int bestGap = -1;
                    double bestScore = -1.0;
                    for (int t = 0; t < n - 1; t++)
                    {
                        double y0t = placed[t], y1t = placed[t + 1], gapw = y1t - y0t;
                        if (gapw < minC) continue;
                        double mid = 0.5 * (y0t + y1t);
                        if (YNearExisting(placed, mid, 1e-09)) continue;
                        // Prefer gap that crosses 0, then the gap closest to 0.
                        double score = (y0t < -1e-09 && y1t > 1e-09) ? (gapw + 1000.0) : (-Math.Abs(mid - 0.0));
                        // A crossing gap scores its width plus 1000, which beats any non-crossing
                        // gap because those score zero or less. If no gap qualifies, control falls
                        // through to the pair rule and then to the fallback.
                        if (score > bestScore) { bestScore = score; bestGap = t; }
                    }
                    if (bestGap >= 0)
                    {
                        placed.Add(0.5 * (placed[bestGap] + placed[bestGap + 1]));
                        continue;
                    }
                }

                // Two or more to add: add a symmetric pair around 0 when possible.
                if (toAdd >= 2)
                {
                    int bestGap = -1;
                    double bestGapW = -1.0;
                    for (int t = 0; t < n - 1; t++)
                    {
                        double y0t = placed[t], y1t = placed[t + 1], gapw = y1t - y0t;
                        if (gapw < minC) continue;
                        double mid = 0.5 * (y0t + y1t);
                        // Only left-side midpoints are tried, and their mirror across zero must
                        // not already exist. The mirror must also fall strictly inside some gap,
                        // so it never lands on or outside the outer bars. Among the candidates the
                        // widest left gap wins.
                        if (mid > -1e-09) continue; // left-hand gaps only; the mirror fills the right
                        if (YNearExisting(placed, mid, 1e-09)) continue;
                        double mirror = -mid;
                        if (Math.Abs(mirror - mid) <= 1e-09) continue; // midpoint at 0
                        if (YNearExisting(placed, mirror, 1e-09)) continue;
                        if (!YStrictlyInsideSomeGap(placed, mirror, 1e-09)) continue;
                        if (gapw > bestGapW) { bestGapW = gapw; bestGap = t; }
                    }
                    if (bestGap >= 0)
                    {
                        double mid = 0.5 * (placed[bestGap] + placed[bestGap + 1]);
                        double mirror = -mid;
                        placed.Add(mid);
                        placed.Add(mirror);
                        continue;
                    }
                }

                // Fallback: normal widest-gap split.
                int best = -1;
                double bestW = -1.0;
                // The fallback ignores the minimum spacing; among gaps whose midpoint is free,
                // ties within 1e-9 keep the leftmost gap.
                for (int t = 0; t < n - 1; t++)
                {
                    double w = placed[t + 1] - placed[t];
                    double m = 0.5 * (placed[t] + placed[t + 1]);
                    if (YNearExisting(placed, m, 1e-09)) continue;
                    if (w > bestW + 1e-09) { bestW = w; best = t; }
                }
                if (best < 0)
                {
                    // Last resort: widest gap regardless of nearby Ys.
                    for (int t = 0; t < n - 1; t++)
                    {
                        double w = placed[t + 1] - placed[t];
                        if (w > bestW) { bestW = w; best = t; }
                    }
                }
                // When every gap has zero width or its midpoint is taken, the loop stops short of
                // the target rather than stacking bars.
                if (best < 0 || bestW <= 1e-09) break;
                double gapMid = 0.5 * (placed[best] + placed[best + 1]);
                if (YNearExisting(placed, gapMid, 1e-09)) break;
                placed.Add(gapMid);
            }
            placed.Sort();
            while (placed.Count > targetCount) placed.RemoveAt(placed.Count - 1);
        }

        private static bool YNearExisting(List<double> ys, double y, double tol)
        {
            for (int i = 0; i < ys.Count; i++)
                if (Math.Abs(ys[i] - y) <= tol) return true;
            return false;
        }

        /// <summary>
        /// Assumes ascending order; eps keeps a Y that sits on an existing entry from counting as
        /// inside a gap.
        /// </summary>
        private static bool YStrictlyInsideSomeGap(List<double> sortedYs, double y, double eps)
        {
            for (int t = 0; t < sortedYs.Count - 1; t++)
            {
                if (y > sortedYs[t] + eps && y < sortedYs[t + 1] - eps) return true;
            }
            return false;
        }

        /// <summary>
        /// Chooses take values from an ascending list so that they mirror about Y=0 as closely as
        /// possible. An odd take is seeded with the value closest to zero. After that, the most
        /// negative value left is repeatedly paired with the positive value nearest its mirror. For
        /// example, [-0.1, -0.05, 0, 0.05, 0.1] with take=3 yields [-0.1, 0, 0.1]. If take is at
        /// least the count, every value is returned.
        /// </summary>
        private static List<double> PickSymmetricSubset(List<double> sortedInterior, int take)
        {
            var outSet = new List<double>();
            if (sortedInterior == null || take < 1) return outSet;
            if (take >= sortedInterior.Count)
            {
                outSet.AddRange(sortedInterior);
                return outSet;
            }

            var work = new List<double>(sortedInterior);

            // Odd take: seed with the bar closest to Y=0 so the mid slot is not skipped by ± pairs.
            if (take % 2 == 1)
            {
                int az = -1;
                double bestAz = double.MaxValue;
                for (int i = 0; i < work.Count; i++)
                {
                    double az2 = Math.Abs(work[i] - 0.0);
                    if (az2 < bestAz) { bestAz = az2; az = i; }
                }
                if (az >= 0)
                {
                    outSet.Add(work[az]);
                    work.RemoveAt(az);
                    take--;
                }
            }

            while (take >= 2 && work.Count >= 2)
            {
                int negIdx = 0;
                for (int i = 1; i < work.Count; i++)
                    if (work[i] < work[negIdx]) negIdx = i;
                double negV = work[negIdx];
                work.RemoveAt(negIdx);
                double target = 0.0 - negV;
                int bestIdx = -1;
                double bestErr = double.MaxValue;
                for (int i = 0; i < work.Count; i++)
                {
                    if (work[i] <= 0.0) continue;
                    double d = Math.Abs(work[i] - target);
                    if (d < bestErr) { bestErr = d; bestIdx = i; }
                }
                // When no positive value remains to pair with, the negative value goes back into
                // the pool and pairing stops.
                if (bestIdx < 0)
                {
                    work.Add(negV);
                    work.Sort();
                    break;
                }
                outSet.Add(negV);
                outSet.Add(work[bestIdx]);
                work.RemoveAt(bestIdx);
                take -= 2;
            }

            work.Sort();
            // Any slots still open are filled with the smallest remaining values, so an uneven
            // input leans the result to the negative side.
            for (int i = 0; i < take && i < work.Count; i++) outSet.Add(work[i]);
            outSet.Sort();
            return outSet;
        }

        /// <summary>Z of a top or bottom longitudinal bar row, inset into the stirrup corner for the span.</summary>
        private double ResolveLongBarZ(int spanIndex, bool top, double barDiamMm)
        {
            // An out-of-range span index is clamped to the first or last span.
            int si = spanIndex;
            if (si < 1) si = 1;
            if (si > Spans) si = Spans;

            double Ds = StirrupDiameterMForSpan(si);
            double barDia = barDiamMm > 0 ? barDiamMm / 1000.0 : MaxLongDiamMForSpan(si);
            double inset = CornerInsetInsideFilletM(Ds, barDia);
            if (top)
            {
                // Z grows from the top face. The top row's outer centre is the top cover minus
                // half the stirrup and half the bar, pushed down by the inset; the bottom row
                // mirrors this from SpanHeight minus the bottom cover. For example, cover 0.04,
                // Ds=0.01 and bar 0.02 give 0.025 + inset for the top row.
                double zOuter = SpanCoverTop[si] - Ds * 0.5 - barDia * 0.5;
                return zOuter + inset;
            }
            double zBotOuter = SpanHeight[si] - SpanCoverBottom[si] + Ds * 0.5 + barDia * 0.5;
            return zBotOuter - inset;
        }

        /// <summary>Builds the symmetric diameter row across the width for one face, falling back to the configured diameter.</summary>
        private int[] BuildWidthDiameterRow(int groupCount, int[,] no, int[,] d, int index, bool upper, bool[] cornerMask)
        {
            // The fill diameter is taken from the first group at this index. Failing that, it uses
            // the face's own diameter when that face is enabled, then the general Diameter; it
            // stays 0 if none is positive.
            int fill = 0;
            if (groupCount >= 1 && d != null) fill = d[index, 1];
            if (fill < 1)
            {
                if (upper && UpperExist == 1 && UpperDiameter > 0) fill = UpperDiameter;
                else if (!upper && LowerExist == 1 && LowerDiameter > 0) fill = LowerDiameter;
                else if (Diameter > 0) fill = Diameter;
            }
            return BeamBarWidthLayout.BuildSymmetricRowFromGroups(groupCount, no, d, index, fill, CornerLegsForWidthLayout(upper), cornerMask);
        }

        /// <summary>Estimated stirrup legs at a support from the widths of the adjacent spans.</summary>
        private int StirrupLegsAtSupport(int supportIndex)
        {
            // Leg count is the width divided by 0.3 m, rounded up; for example, 0.30 gives 1 and
            // 0.35 gives 2. End supports use their one adjacent span, and interior supports take
            // the larger count of the two neighbours.
            if (supportIndex <= 1)
                return (int)Math.Ceiling(SpanWidth[1] / 0.3);
            if (supportIndex >= Spans + 1)
                return (int)Math.Ceiling(SpanWidth[Spans] / 0.3);
            int legsA = (int)Math.Ceiling(SpanWidth[supportIndex - 1] / 0.3);
            int legsB = (int)Math.Ceiling(SpanWidth[supportIndex] / 0.3);
            return legsA > legsB ? legsA : legsB;
        }

        /// <summary>Max vertical link step (cm). When flag at 1, also limited to half of the span depth (m→cm).</summary>
        private int ResolveMaxStepCm(int spanIndex)
        {
            // Without a configured step the limit is 25 cm. With the half-depth flag set, depth ×
            // 100 / 2 is rounded with banker's rounding and the smaller value wins. For example,
            // h=0.55 gives 28 (from 27.5), so 25 stays; depths under 5 cm are treated as 0.3 m,
            // giving 15.
            int maxStep = MaximumStep > 0 ? MaximumStep : 25;
            if (MaximumStepByHalfH != 1) return maxStep;

            int si = spanIndex;
            if (si < 1) si = 1;
            if (si > Spans) si = Spans;
            double h = SpanHeight[si];
            if (h < 0.05) h = 0.3;
            int byHalf = (int)Math.Round(h * 100.0 / 2.0);
            if (byHalf < 1) byHalf = 1;
            return byHalf < maxStep ? byHalf : maxStep;
        }

        /// <summary>Max step at support: min of adjacent spans when flag on (conservative).</summary>
        private int ResolveMaxStepCmForSupport(int supportIndex)
        {
            // With the flag off this equals the span rule, because the step does not depend on
            // depth. With it on, an interior support takes the tighter limit of its two spans.
            if (MaximumStepByHalfH != 1) return MaximumStep > 0 ? MaximumStep : 25;
            if (supportIndex <= 1) return ResolveMaxStepCm(1);
            if (supportIndex >= Spans + 1) return ResolveMaxStepCm(Spans);
            int left = ResolveMaxStepCm(supportIndex - 1);
            int right = ResolveMaxStepCm(supportIndex);
            return left < right ? left : right;
        }

        private void PackSpanFace(double amountMm2, double clearWidthM, double minClearCm,
            bool walkDiameters, int existingBars, int existingDiam,
            int[] gr, int[,] no, int[,] d, int[,] ki, int index, int kind, string label)
        {
            // Packing is delegated to BeamAutoBarPacker with the general Diameter and a default of
            // 6 initial bars, and warnings are collected under label. The result is then written
            // into the group arrays at index with the given kind.
            var r = BeamAutoBarPacker.Pack(amountMm2, clearWidthM, minClearCm,
                Diameter, walkDiameters,
                InitialBars > 0 ? InitialBars : 6,
                existingBars, existingDiam,
                AutoDesignWarnings, label);
            BeamAutoBarPacker.ApplyToArrays(r, index, gr, no, d, ki, kind);
        }

        private void ResolveSpanFyFc(int spanIndex, out double fyMPa, out double fcMPa)
        {
            // These defaults (MPa) stay whenever the section or its materials cannot be found, and
            // stored strengths of 1 or less are ignored. The clamped index is below 1 only when
            // Spans is below 1.
            fyMPa = 400.0;
            fcMPa = 20.0;
            int si = spanIndex;
            if (si < 1) si = 1;
            if (si > Spans) si = Spans;
            if (si < 1 || SpanSection == null) return;

            int sid = SpanSection[si];
            StructuralSection section;
            if (!SectionStoreAccess.TryGetSection(sid, out section) || section == null) return;
            StructuralMaterial tmpMat;
            if (MaterialStoreAccess.TryGetMaterial(section.Material, out tmpMat) && tmpMat != null && tmpMat.fc > 1.0)
                fcMPa = tmpMat.fc;
            int rebarId = section.RebarMaterial1;
            StructuralMaterial mat;
            if (MaterialStoreAccess.TryGetMaterial(rebarId, out mat) && mat != null && mat.MinYeildFy > 1.0)
                fyMPa = mat.MinYeildFy;
            else
            {
                // Section has no usable rebar material: take the first typed material with a yield strength.
                for (int mi = 1; mi <= Material.Number; mi++)
                {
                    if (!MaterialStoreAccess.TryGetMaterial(mi, out mat) || mat == null) continue;
                    if (mat.MType != 0 && mat.MinYeildFy > 1.0)
                    {
                        fyMPa = mat.MinYeildFy;
                        break;
                    }
                }
            }
        }

        public void LoadData0()
        {
            // Every value is read from F cast to BeamDesignerForm. Span arrays cover 1 to Spans
            // and BeamLength is rounded to three decimals; support widths have one extra entry,
            // copied after the loop.
            this.Spans = ((BeamDesignerForm)F).Spans;
            for (int i = 1; i <= this.Spans; i++)
            {
                this.BeamLength[i] = Math.Round(((BeamDesignerForm)F).BeamLength[i], 3);
                this.SpanSection[i] = ((BeamDesignerForm)F).SpanSection[i];
                this.SpanCoverTop[i] = ((BeamDesignerForm)F).SpanCoverTop[i];
                this.SpanCoverBottom[i] = ((BeamDesignerForm)F).SpanCoverBottom[i];
                this.SpanCoverLeft[i] = ((BeamDesignerForm)F).SpanCoverLeft[i];
                this.SpanCoverRight[i] = ((BeamDesignerForm)F).SpanCoverRight[i];
                this.SupportWeidth[i] = ((BeamDesignerForm)F).SupportWeidth[i];
                this.SpanHeight[i] = ((BeamDesignerForm)F).SpanHeight[i];
                this.SpanWidth[i] = ((BeamDesignerForm)F).SpanWidth[i];
                this.SpanBF[i] = ((BeamDesignerForm)F).SpanBF[i];
                this.SpanTF[i] = ((BeamDesignerForm)F).SpanTF[i];
                this.SpanTW[i] = ((BeamDesignerForm)F).SpanTW[i];
                this.SpanTWB[i] = ((BeamDesignerForm)F).SpanTWB[i];
                this.SpanRotated33[i] = ((BeamDesignerForm)F).SpanRotated33[i];
                this.SpanRotated22[i] = ((BeamDesignerForm)F).SpanRotated22[i];
                this.SpanSEC[i] = ((BeamDesignerForm)F).SpanSEC[i];
            }
            this.SupportWeidth[this.Spans + 1] = ((BeamDesignerForm)F).SupportWeidth[this.Spans + 1];

            for (int i = 1; i <= this.Spans; i++)
            {
                this.MomentUpSp[i] = ((BeamDesignerForm)F).MomentUpSp[i];
                this.MomentDnSp[i] = ((BeamDesignerForm)F).MomentDnSp[i];
                this.ShearSp[i] = ((BeamDesignerForm)F).ShearSp[i];
                this.ShearSpVal[i] = ((BeamDesignerForm)F).ShearSpVal[i];
            }

            // Support moments and shears run to Spans + 1 because supports bound the spans on both
            // ends.
            for (int i = 1; i <= this.Spans + 1; i++)
            {
                this.MomentUpSu[i] = ((BeamDesignerForm)F).MomentUpSu[i];
                this.MomentDnSu[i] = ((BeamDesignerForm)F).MomentDnSu[i];
                this.ShearSuL[i] = ((BeamDesignerForm)F).ShearSuL[i];
                this.ShearSuR[i] = ((BeamDesignerForm)F).ShearSuR[i];
                this.ShearSuLVal[i] = ((BeamDesignerForm)F).ShearSuLVal[i];
                this.ShearSuRVal[i] = ((BeamDesignerForm)F).ShearSuRVal[i];
            }
        }

        public void LoadReinforcement0()
        {
            for (int i = 1; i <= this.Spans; i++)
            {
                // For each span or support the group count is copied first, then only that many
                // groups. Entries past the count keep whatever values this instance already held.
                this.ShearBarsSpGR[i] = ((BeamDesignerForm)F).ShearBarsSpGR[i];
                for (int j = 1; j <= this.ShearBarsSpGR[i]; j++)
                {
                    this.ShearBarsSpNo[i, j] = ((BeamDesignerForm)F).ShearBarsSpNo[i, j];
                    this.ShearBarsSpD[i, j] = ((BeamDesignerForm)F).ShearBarsSpD[i, j];
                    this.ShearBarsSpDis[i, j] = ((BeamDesignerForm)F).ShearBarsSpDis[i, j];
                    this.ShearBarsSpKi[i, j] = ((BeamDesignerForm)F).ShearBarsSpKi[i, j];
                }
            }

            for (int i = 1; i <= this.Spans + 1; i++)
            {
                this.ShearBarsSuLGR[i] = ((BeamDesignerForm)F).ShearBarsSuLGR[i];
                for (int j = 1; j <= this.ShearBarsSuLGR[i]; j++)
                {
                    this.ShearBarsSuLNo[i, j] = ((BeamDesignerForm)F).ShearBarsSuLNo[i, j];
                    this.ShearBarsSuLD[i, j] = ((BeamDesignerForm)F).ShearBarsSuLD[i, j];
                    this.ShearBarsSuLDis[i, j] = ((BeamDesignerForm)F).ShearBarsSuLDis[i, j];
                    this.ShearBarsSuLKi[i, j] = ((BeamDesignerForm)F).ShearBarsSuLKi[i, j];
                }
                this.ShearBarsSuRGR[i] = ((BeamDesignerForm)F).ShearBarsSuRGR[i];
                for (int j = 1; j <= this.ShearBarsSuRGR[i]; j++)
                {
                    this.ShearBarsSuRNo[i, j] = ((BeamDesignerForm)F).ShearBarsSuRNo[i, j];
                    this.ShearBarsSuRD[i, j] = ((BeamDesignerForm)F).ShearBarsSuRD[i, j];
                    this.ShearBarsSuRDis[i, j] = ((BeamDesignerForm)F).ShearBarsSuRDis[i, j];
                    this.ShearBarsSuRKi[i, j] = ((BeamDesignerForm)F).ShearBarsSuRKi[i, j];
                }
            }

            for (int i = 1; i <= this.Spans + 1; i++)
            {
                this.BarsSuUpGR[i] = ((BeamDesignerForm)F).BarsSuUpGR[i];
                for (int j = 1; j <= this.BarsSuUpGR[i]; j++)
                {
                    this.BarsSuUpNo[i, j] = ((BeamDesignerForm)F).BarsSuUpNo[i, j];
                    this.BarsSuUpD[i, j] = ((BeamDesignerForm)F).BarsSuUpD[i, j];
                    this.BarsSuUpKi[i, j] = ((BeamDesignerForm)F).BarsSuUpKi[i, j];
                }
            }

            for (int i = 1; i <= this.Spans; i++)
            {
                this.BarsSpUpGR[i] = ((BeamDesignerForm)F).BarsSpUpGR[i];
                for (int j = 1; j <= this.BarsSpUpGR[i]; j++)
                {
                    this.BarsSpUpNo[i, j] = ((BeamDesignerForm)F).BarsSpUpNo[i, j];
                    this.BarsSpUpD[i, j] = ((BeamDesignerForm)F).BarsSpUpD[i, j];
                    this.BarsSpUpKi[i, j] = ((BeamDesignerForm)F).BarsSpUpKi[i, j];
                }
            }

            for (int i = 1; i <= this.Spans; i++)
            {
                this.BarsSpDnGR[i] = ((BeamDesignerForm)F).BarsSpDnGR[i];
                for (int j = 1; j <= this.BarsSpDnGR[i]; j++)
                {
                    this.BarsSpDnNo[i, j] = ((BeamDesignerForm)F).BarsSpDnNo[i, j];
                    this.BarsSpDnD[i, j] = ((BeamDesignerForm)F).BarsSpDnD[i, j];
                    this.BarsSpDnKi[i, j] = ((BeamDesignerForm)F).BarsSpDnKi[i, j];
                }
            }

            for (int i = 1; i <= this.Spans + 1; i++)
            {
                this.BarsSuDnGR[i] = ((BeamDesignerForm)F).BarsSuDnGR[i];
                for (int j = 1; j <= this.BarsSuDnGR[i]; j++)
                {
                    this.BarsSuDnNo[i, j] = ((BeamDesignerForm)F).BarsSuDnNo[i, j];
                    this.BarsSuDnD[i, j] = ((BeamDesignerForm)F).BarsSuDnD[i, j];
                    this.BarsSuDnKi[i, j] = ((BeamDesignerForm)F).BarsSuDnKi[i, j];
                }
            }

            // Each span holds three shear zones with distances and Z values, plus two X boundaries
            // between them.
            for (int i = 1; i <= Spans; i++)
            {
                for (int j = 1; j <= 3; j++)
                {
                    SpanShearDis[i, j] = ((BeamDesignerForm)F).SpanShearDis[i, j];
                    SpanShearZ1[i, j] = ((BeamDesignerForm)F).SpanShearZ1[i, j];
                    SpanShearZ2[i, j] = ((BeamDesignerForm)F).SpanShearZ2[i, j];
                }
                SpanShearX[i, 1] = ((BeamDesignerForm)F).SpanShearX[i, 1];
                SpanShearX[i, 2] = ((BeamDesignerForm)F).SpanShearX[i, 2];
            }
        }
    }
}
