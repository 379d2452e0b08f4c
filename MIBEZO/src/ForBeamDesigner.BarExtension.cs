/*
 * Fits a continuous beam's longitudinal bar groups to the bar counts required at "stations": one
 * per support and one per span midpoint, each marked top (kind 1) or bottom (kind 2). Required
 * counts come from the per-support and per-span group arrays. Coverage at a station is the sum of
 * Number over groups whose longitudinal run spans that point. Surplus groups are removed one at a
 * time through DeleteBars, and last-resort deficits get a new straight group and its detail bars.
 * Groups live in 1-based ReinforcementBar slots up to ReinforcementBarNumber, and detail bars in
 * ReinforcementBarD point back to them through InGroup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace MIBEZO
{
    partial class ForBeamDesigner
    {
        #region 4_Extend for Bigger Section

        /// <summary>
        /// Picks a group of the given kind that does not yet reach xSta but could be stretched to
        /// it, without changing anything. Groups with no bars are skipped, as are groups whose gap
        /// to xSta exceeds searchGap or whose stretched run would exceed maxLen. Returns -1 when no
        /// group qualifies.
        /// </summary>
        private int FindBestBarToExtendToStation(double xSta, int kind, double searchGap, double maxLen)
        {
            int best = -1;
            // Any real candidate scores below this start value, so the first group to pass the
            // filters is always taken.
            double bestScore = 1e9;
            for (int i = 1; i <= ReinforcementBarNumber; i++)
            {
                if (ReinforcementBar[i] == null) continue;
                if (ReinforcementBar[i].Kind != kind) continue;
                if (ReinforcementBar[i].Number <= 0) continue;
                double min, max, n;
                BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[i], out min, out max, out n);
                // Groups already covering xSta, within the same 1e-6 tolerance CountBarsCovering
                // uses, need no extension.
                if (xSta + 1e-6 >= min && xSta - 1e-6 <= max) continue;
                double gap = xSta < min ? min - xSta : xSta - max;
                if (gap > searchGap) continue;
                double newMin = min, newMax = max;
                // The stretched end goes 0.2 past the station so the station falls inside the run
                // rather than on its end.
                if (xSta < min) newMin = xSta - 0.2;
                if (xSta > max) newMax = xSta + 0.2;
                // Example: a run of 0..11.5 stretched to reach xSta 11.9 becomes 0..12.1, and is
                // rejected when maxLen is 12.
                if (newMax - newMin > maxLen + 1e-9) continue;
                double len = Math.Abs(max - min);
                // The nearest gap wins, and the small length term breaks near-ties toward longer
                // groups. Example: gap 1 with length 4 scores 0.996, and gap 1 with length 0.5
                // scores 0.9995, so the longer group wins.
                double score = gap - 0.001 * len;
                if (score < bestScore)
                {
                    bestScore = score;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Deletes the single shortest mergeable group that can go without leaving any station it
        /// covers below its requirement. Returns false, leaving all groups untouched, when no group
        /// qualifies.
        /// </summary>
        private bool TryRemoveOneSurplusBar()
        {
            List<StationReq> stations = BuildStationList();
            int bestIdx = -1;
            double bestLen = 1e9;
            for (int i = 1; i <= ReinforcementBarNumber; i++)
            {
                if (ReinforcementBar[i] == null || !AllowMergeKind(ReinforcementBar[i].Kind)) continue;
                double min, max, n;
                BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[i], out min, out max, out n);
                double len = Math.Abs(max - min);
                // The comparison is strict, so among groups of equal length the lowest index is
                // kept.
                if (len >= bestLen) continue;
                // This is the cheaper filter, so it runs before the station scan below.
                if (!CanRemoveBarWithoutDeficit(i, stations)) continue;
                // A group must cover at least one station of its kind that currently has more bars
                // than required. Groups lying outside every station are never removed here.
                bool coversDemand = false;
                int kind = ReinforcementBar[i].Kind;
                for (int s = 0; s < stations.Count; s++)
                {
                    if (stations[s].Kind != kind) continue;
                    double x = stations[s].X;
                    if (x + 1e-6 < min || x - 1e-6 > max) continue;
                    if (CountBarsCovering(x, kind) > stations[s].Required)
                    {
                        coversDemand = true;
                        break;
                    }
                }
                if (!coversDemand) continue;
                bestLen = len;
                bestIdx = i;
            }
            if (bestIdx < 0) return false;
            // DeleteBars removes every group whose Selected is 1, so all other flags are cleared
            // first to make sure only the chosen group goes.
            for (int i = 1; i <= ReinforcementBarNumber; i++) if (ReinforcementBar[i] != null) ReinforcementBar[i].Selected = 0;
            ReinforcementBar[bestIdx].Selected = 1;
            // DeleteBars also renumbers InGroup on the remaining detail bars and then re-runs
            // AutoReinforcement1.
            DeleteBars();
            return true;
        }

        /// <summary>
        /// For each detailed station still short of bars, it first tries extension-only merging. If
        /// a shortfall remains, it adds a new group that covers exactly the missing count and logs
        /// a warning for it.
        /// </summary>
        private void MeetStationsLastResort(double maxLen)
        {
            // The station list is built once, but coverage is recounted live, so bars added for an
            // earlier station also count toward later stations they reach.
            List<StationReqEx> stations = BuildStationListDetailed();
            for (int s = 0; s < stations.Count; s++)
            {
                StationReqEx st = stations[s];
                int have = CountBarsCovering(st.X, st.Kind);
                int need = st.Required - have;
                if (need <= 0) continue;

                // The extension attempt is retried for every short station, and its coverage is
                // recounted only when it reports success.
                if (MeetStationsByExtendOnly(5.0, maxLen))
                {
                    have = CountBarsCovering(st.X, st.Kind);
                    need = st.Required - have;
                }
                if (need <= 0) continue;

                // The diameter falls back to the station's largest group diameter, then the
                // Diameter field, then 16.
                if (st.Diam <= 0) st.Diam = Diameter > 0 ? Diameter : 16;
                // The new group spans the station's required extent NeedX1..NeedX2 at depth Z, and
                // SpanY selects which span's section positions its detail bars use.
                AddBarGroup(st.Kind, st.SpanY, st.NeedX1, st.NeedX2, st.Z, need, st.Diam);
                AutoDesignWarnings.Add(string.Format("Merge idealize: {0} added {1} bar(s) as last resort", st.Label, need));
            }
        }

        /// <summary>
        /// Builds the lightweight station list used for removal checks. Supports sit at the
        /// cumulative length of the preceding spans, and span stations sit midway between the inner
        /// support faces.
        /// </summary>
        private List<StationReq> BuildStationList()
        {
            List<StationReq> list = new List<StationReq>();
            double beamSum = 0;
            // There are Spans+1 supports, so the running length is advanced only after supports
            // that start a span.
            for (int s = 1; s <= Spans + 1; s++)
            {
                int reqSup, dTop, reqSupB, dBot;
                SumBarGroups(BarsSuUpGR, BarsSuUpNo, BarsSuUpD, s, out reqSup, out dTop);
                SumBarGroups(BarsSuDnGR, BarsSuDnNo, BarsSuDnD, s, out reqSupB, out dBot);
                if (reqSup > 0) list.Add(new StationReq { X = beamSum, Kind = 1, Required = reqSup });
                // A bottom support station is only listed when the support's bottom moment exceeds
                // that of its neighbouring span(s).
                if (reqSupB > 0 && SupportBottomShouldExist(s))
                    list.Add(new StationReq { X = beamSum, Kind = 2, Required = reqSupB });
                if (s <= Spans) beamSum += BeamLength[s];
            }
            beamSum = 0;
            for (int s = 1; s <= Spans; s++)
            {
                int pUp, dUp, pDn, dDn;
                SumBarGroups(BarsSpUpGR, BarsSpUpNo, BarsSpUpD, s, out pUp, out dUp);
                SumBarGroups(BarsSpDnGR, BarsSpDnNo, BarsSpDnD, s, out pDn, out dDn);
                // Example: span 1 of length 6 with support widths 0.4 and 0.6 gives faces at 0.2
                // and 5.7, so the station sits at 2.95.
                double x1 = beamSum + SupportWeidth[s] / 2;
                double x2 = beamSum + BeamLength[s] - SupportWeidth[s + 1] / 2;
                double x = 0.5 * (x1 + x2);
                if (pUp > 0) list.Add(new StationReq { X = x, Kind = 1, Required = pUp });
                if (pDn > 0) list.Add(new StationReq { X = x, Kind = 2, Required = pDn });
                beamSum += BeamLength[s];
            }
            return list;
        }

        /// <summary>
        /// Same stations as BuildStationList, plus the diameter, required bar extent, depth,
        /// section span and a label that MeetStationsLastResort needs to add a group.
        /// </summary>
        private List<StationReqEx> BuildStationListDetailed()
        {
            List<StationReqEx> list = new List<StationReqEx>();
            double beamSum = 0;
            for (int s = 1; s <= Spans + 1; s++)
            {
                int reqSup, dTop, reqSupB, dBot;
                SumBarGroups(BarsSuUpGR, BarsSuUpNo, BarsSuUpD, s, out reqSup, out dTop);
                SumBarGroups(BarsSuDnGR, BarsSuDnNo, BarsSuDnD, s, out reqSupB, out dBot);
                // Support s lies at the start of span s, so the last support (Spans+1) borrows the
                // last span's section.
                int supGeom = s <= Spans ? s : Spans;
                if (reqSup > 0)
                {
                    double nx1, nx2, z;
                    // Diam stored below is the largest diameter among this support's groups that
                    // have bars, as given by SumBarGroups.
                    GetSupportBarExtent(s, beamSum, true, dTop, out nx1, out nx2, out z);
                    list.Add(new StationReqEx
                    {
                        X = beamSum, Kind = 1, Required = reqSup, Diam = dTop, NeedX1 = nx1, NeedX2 = nx2, Z = z,
                        SpanY = supGeom, Label = "support " + s + " top"
                    });
                }
                if (reqSupB > 0 && SupportBottomShouldExist(s))
                {
                    double nx1, nx2, z;
                    GetSupportBarExtent(s, beamSum, false, dBot, out nx1, out nx2, out z);
                    list.Add(new StationReqEx
                    {
                        X = beamSum, Kind = 2, Required = reqSupB, Diam = dBot, NeedX1 = nx1, NeedX2 = nx2, Z = z,
                        SpanY = supGeom, Label = "support " + s + " bot"
                    });
                }
                if (s <= Spans) beamSum += BeamLength[s];
            }
            beamSum = 0;
            for (int s = 1; s <= Spans; s++)
            {
                int pUp, dUp, pDn, dDn;
                SumBarGroups(BarsSpUpGR, BarsSpUpNo, BarsSpUpD, s, out pUp, out dUp);
                SumBarGroups(BarsSpDnGR, BarsSpDnNo, BarsSpDnD, s, out pDn, out dDn);
                // This uses the centre-to-centre midpoint, unlike the face midpoint in
                // BuildStationList. With the 6 m span example it gives 3.0 instead of 2.95.
                double x = beamSum + BeamLength[s] / 2;
                if (pUp > 0)
                {
                    double nx1, nx2, z;
                    GetSpanBarExtent(s, beamSum, true, dUp, out nx1, out nx2, out z);
                    list.Add(new StationReqEx
                    {
                        X = x, Kind = 1, Required = pUp, Diam = dUp, NeedX1 = nx1, NeedX2 = nx2, Z = z,
                        SpanY = s, Label = "span " + s + " top"
                    });
                }
                if (pDn > 0)
                {
                    double nx1, nx2, z;
                    GetSpanBarExtent(s, beamSum, false, dDn, out nx1, out nx2, out z);
                    list.Add(new StationReqEx
                    {
                        X = x, Kind = 2, Required = pDn, Diam = dDn, NeedX1 = nx1, NeedX2 = nx2, Z = z,
                        SpanY = s, Label = "span " + s + " bot"
                    });
                }
                beamSum += BeamLength[s];
            }
            return list;
        }

        /// <summary>
        /// True when taking away every bar of this group still leaves each station it covers with
        /// at least its required count. Also true when it covers no station of its kind, and false
        /// for an invalid index or empty slot.
        /// </summary>
        private bool CanRemoveBarWithoutDeficit(int barIndex, List<StationReq> stations)
        {
            if (barIndex < 1 || barIndex > ReinforcementBarNumber || ReinforcementBar[barIndex] == null) return false;
            int kind = ReinforcementBar[barIndex].Kind;
            int n = ReinforcementBar[barIndex].Number;
            double min, max, z;
            BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[barIndex], out min, out max, out z);
            for (int s = 0; s < stations.Count; s++)
            {
                StationReq st = stations[s];
                if (st.Kind != kind) continue;
                bool covers = st.X + 1e-6 >= min && st.X - 1e-6 <= max;
                if (!covers) continue;
                int have = CountBarsCovering(st.X, kind);
                // Example: a station needing 4 with 6 bars covering it, checked against a group of
                // 3 bars, leaves 3 < 4, so the group must stay.
                if (have - n < st.Required) return false;
            }
            return true;
        }

        /// <summary>
        /// Redraws a group as a straight run from x1 to x2, keeping its end hook lengths and the
        /// third run value from GetLongitudinalRun. Every detail bar of the group is then re-copied
        /// from the new polyline.
        /// </summary>
        private void SetBarGroupX(int groupIndex, double x1, double x2)
        {
            if (groupIndex < 1 || groupIndex > ReinforcementBarNumber) return;
            if (ReinforcementBar[groupIndex] == null) return;
            double hookA, hookB;
            BeamBentBarGeometry.GetEndHookLengths(ReinforcementBar[groupIndex], out hookA, out hookB);
            double barMin, barMax, xxy;
            BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[groupIndex], out barMin, out barMax, out xxy);
            // The default depth is the second point's PointYR, or the first point's when the group
            // has fewer than two points.
            double z = ReinforcementBar[groupIndex].PointYR[Math.Min(2, Math.Max(1, ReinforcementBar[groupIndex].PointNumbers))];
            if (ReinforcementBar[groupIndex].PointNumbers >= 2)
            {
                // Scans segments in order and takes PointYR at the start of the first segment
                // whose X change exceeds its PointZR change. Setting k past the end stops the loop
                // after the first match.
                for (int k = 1; k <= ReinforcementBar[groupIndex].PointNumbers; k++)
                {
                    if (k + 1 <= ReinforcementBar[groupIndex].PointNumbers)
                    {
                        double dx = Math.Abs(ReinforcementBar[groupIndex].PointXR[k + 1] - ReinforcementBar[groupIndex].PointXR[k]);
                        double du = Math.Abs(ReinforcementBar[groupIndex].PointZR[k + 1] - ReinforcementBar[groupIndex].PointZR[k]);
                        if (dx > du)
                        {
                            z = ReinforcementBar[groupIndex].PointYR[k];
                            k = ReinforcementBar[groupIndex].PointNumbers + 1;
                        }
                    }
                }
            }
            BeamBentBarGeometry.ApplyStraightWithOptionalEndHooks(ReinforcementBar[groupIndex], x1, x2, z, xxy, hookA, hookB);
            // Each detail bar keeps its own first PointYR, so its section position survives the
            // reshape.
            for (int i = 1; i <= ReinforcementBarNumberD; i++)
            {
                if (ReinforcementBarD[i] == null) continue;
                if (ReinforcementBarD[i].InGroup != groupIndex) continue;
                double ym = ReinforcementBarD[i].PointYR[1];
                BeamBentBarGeometry.CopyPolylineToBarD(ReinforcementBar[groupIndex], ReinforcementBarD[i], ym);
            }
        }

        /// <summary>
        /// Counts bars, not groups: each group of this kind whose run contains x, within a 1e-6
        /// tolerance, adds its Number.
        /// </summary>
        private int CountBarsCovering(double x, int kind)
        {
            int count = 0;
            for (int i = 1; i <= ReinforcementBarNumber; i++)
            {
                if (ReinforcementBar[i] == null) continue;
                if (ReinforcementBar[i].Kind != kind) continue;
                double min, max, z;
                BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[i], out min, out max, out z);
                if (x + 1e-6 >= min && x - 1e-6 <= max) count += ReinforcementBar[i].Number;
            }
            return count;
        }

        /// <summary>
        /// Totals the bar count over group slots 1..gr[index] for one support or span, and reports
        /// the largest diameter among slots holding bars. Example: 3Ø16 plus 2Ø20 gives count 5 and
        /// primaryD 20.
        /// </summary>
        private static void SumBarGroups(int[] gr, int[,] no, int[,] d, int index, out int count, out int primaryD)
        {
            count = 0; primaryD = 0;
            // Null arrays or an index outside gr give count 0, so no station is created for that
            // position.
            if (gr == null || no == null || d == null || index < 1 || index >= gr.Length) return;
            int ng = gr[index];
            for (int i = 1; i <= ng; i++)
            {
                // Slots beyond the second dimension of either array are not read, even if gr
                // claims more groups.
                if (i >= no.GetLength(1) || i >= d.GetLength(1)) break;
                count += no[index, i];
                if (no[index, i] > 0 && d[index, i] > primaryD) primaryD = d[index, i];
            }
        }

        /// <summary>
        /// Interior supports need a bottom moment larger than both adjacent spans, while end
        /// supports are compared only with their single span.
        /// </summary>
        private bool SupportBottomShouldExist(int supportIndex)
        {
            int s = supportIndex;
            if (s == 1) return MomentDnSu[s] > MomentDnSp[s];
            if (s == Spans + 1) return MomentDnSu[s] > MomentDnSp[s - 1];
            return MomentDnSu[s] > MomentDnSp[s - 1] && MomentDnSu[s] > MomentDnSp[s];
        }

        /// <summary>
        /// Returns where a support's bars must run and at what depth. Interior supports extend the
        /// anchorage length ld past both support faces. End supports start just inside the outer
        /// face and extend ld into their only span.
        /// </summary>
        private void GetSupportBarExtent(int supportIndex, double beamSumAtSupport, bool top, int dmm, out double x1, out double x2, out double z)
        {
            x1 = beamSumAtSupport - 0.5;
            x2 = beamSumAtSupport + 0.5;
            z = 0.025;
            int s = supportIndex;
            // A non-positive diameter is treated as 16 mm for the length calculation.
            if (dmm <= 0) dmm = 16;
            // Interior supports use the middle factor and the two end supports use the edge
            // factor.
            double tarakob = top ? Jaez.IrsaaUpMiddle : Jaez.IrsaaDnMiddle;
            double tarakobEdge = top ? Jaez.IrsaaUpEdge : Jaez.IrsaaDnEdge;
            if (s > 1 && s <= Spans)
            {
                // These are the clear lengths of the left and right spans, and the longer one
                // drives ld.
                double half = BeamLength[s - 1] - SupportWeidth[s - 1] / 2 - SupportWeidth[s] / 2;
                double halfR = BeamLength[s] - SupportWeidth[s + 1] / 2 - SupportWeidth[s] / 2;
                double span = half > halfR ? half : halfR;
                double fy, fc;
                ResolveSpanFyFc(s, out fy, out fc);
                double ld = BeamDetailingLengths.SupportHalfIntoSpanM(span, tarakob, dmm, fy, fc);
                // Example: support at 6.0, width 0.4 and ld 1.5 gives x1 = 4.3 and x2 = 7.7.
                x1 = beamSumAtSupport - ld - SupportWeidth[s] / 2;
                x2 = beamSumAtSupport + ld + SupportWeidth[s] / 2;
                z = top ? SpanCoverTop[s] : (SpanHeight[s] - SpanCoverBottom[s]);
            }
            else if (s == 1)
            {
                double span = BeamLength[1] - SupportWeidth[2] / 2 - SupportWeidth[1] / 2;
                double fy, fc;
                ResolveSpanFyFc(1, out fy, out fc);
                double ld = BeamDetailingLengths.SupportHalfIntoSpanM(span, tarakobEdge, dmm, fy, fc);
                // The start is held back from the outer face by the top cover for top bars, or by
                // a fixed 0.025 for bottom bars.
                double stirrupCover = top ? SpanCoverTop[1] : 0.025;
                x1 = beamSumAtSupport - SupportWeidth[1] / 2 + stirrupCover;
                x2 = beamSumAtSupport + ld + SupportWeidth[1] / 2;
                z = top ? SpanCoverTop[1] : (SpanHeight[1] - SpanCoverBottom[1]);
            }
            else
            {
                double span = BeamLength[Spans] - SupportWeidth[Spans] / 2 - SupportWeidth[Spans + 1] / 2;
                double fy, fc;
                ResolveSpanFyFc(Spans, out fy, out fc);
                double ld = BeamDetailingLengths.SupportHalfIntoSpanM(span, tarakobEdge, dmm, fy, fc);
                double stirrupCover = top ? SpanCoverTop[Spans] : 0.025;
                // Mirror of the first support: ld runs back into the last span and the end stops
                // short of the outer face.
                x1 = beamSumAtSupport - ld - SupportWeidth[s] / 2;
                x2 = beamSumAtSupport + SupportWeidth[s] / 2 - stirrupCover;
                z = top ? SpanCoverTop[Spans] : (SpanHeight[Spans] - SpanCoverBottom[Spans]);
            }
        }

        /// <summary>
        /// A span bar runs between the inner support faces, extended by the lap or embedment length
        /// on both sides. Example: span at 0 with length 6, widths 0.4 and ext 0.8 gives -0.6 to
        /// 6.6.
        /// </summary>
        private void GetSpanBarExtent(int spanIndex, double beamSumAtSpanStart, bool top, int dmm, out double x1, out double x2, out double z)
        {
            int s = spanIndex;
            if (dmm <= 0) dmm = 16;
            double fy, fc;
            ResolveSpanFyFc(s, out fy, out fc);
            double tarakob = top ? Jaez.TarakobUp : Jaez.TarakobDn;
            double ext = BeamDetailingLengths.LapOrEmbedM(dmm, tarakob, fy, fc);
            x1 = beamSumAtSpanStart + SupportWeidth[s] / 2 - ext;
            x2 = beamSumAtSpanStart + BeamLength[s] - SupportWeidth[s + 1] / 2 + ext;
            if (top) z = SpanCoverTop[s];
            else z = SpanHeight[s] - SpanCoverBottom[s];
            // If the extension would leave an empty or reversed run, the bar falls back to the
            // face-to-face clear length.
            if (x2 <= x1)
            {
                x1 = beamSumAtSpanStart + SupportWeidth[s] / 2;
                x2 = beamSumAtSpanStart + BeamLength[s] - SupportWeidth[s + 1] / 2;
            }
        }

        /// <summary>
        /// Appends one new straight group at depth z plus one detail bar per bar in it. The group's
        /// PointYR is a lane value chosen so it does not land on an existing group of the same
        /// kind.
        /// </summary>
        private void AddBarGroup(int kind, int spanForY, double x1, double x2, double z, int number, int diameterMm)
        {
            // A zero count or an empty run adds nothing and leaves both counters unchanged.
            if (number <= 0 || x2 <= x1) return;
            if (spanForY < 1) spanForY = 1;
            if (spanForY > Spans) spanForY = Spans;
            double zFar;
            if (kind == 1)
            {
                // Top groups start at MAXExtendS + 1.3. A single pass in index order moves the
                // lane up by 0.3 each time a top group ending at or beyond x1 already sits on it.
                // Example: MAXExtendS 2 with such a group at 3.3 gives 3.6.
                zFar = MAXExtendS + 1.0 + 0.3;
                for (int i = 1; i <= ReinforcementBarNumber; i++)
                {
                    if (ReinforcementBar[i] == null) continue;
                    if (ReinforcementBar[i].Kind == 1 && ReinforcementBar[i].PointXR[2] >= x1)
                        if (Math.Abs(ReinforcementBar[i].PointYR[1] - zFar) < 1e-6) zFar = ReinforcementBar[i].PointYR[1] + 0.3;
                }
            }
            else
            {
                // Bottom groups start one unit above the highest top-group lane, or at MAXExtendS
                // + 2.0 when no top group exists. The same 0.3 bump then applies against bottom
                // groups.
                double top = -1e6;
                for (int i = 1; i <= ReinforcementBarNumber; i++)
                {
                    if (ReinforcementBar[i] == null) continue;
                    if (ReinforcementBar[i].Kind == 1 && ReinforcementBar[i].PointYR[1] > top) top = ReinforcementBar[i].PointYR[1];
                }
                if (top < -999999) top = MAXExtendS + 1.0;
                zFar = top + 1.0;
                for (int i = 1; i <= ReinforcementBarNumber; i++)
                {
                    if (ReinforcementBar[i] == null) continue;
                    if (ReinforcementBar[i].Kind == 2 && ReinforcementBar[i].PointXR[2] >= x1)
                        if (Math.Abs(ReinforcementBar[i].PointYR[1] - zFar) < 1e-6) zFar = ReinforcementBar[i].PointYR[1] + 0.3;
                }
            }
            // Counters are incremented before storing, so the arrays are filled from index 1 and
            // slot 0 is not used.
            ReinforcementBarNumber++;
            ReinforcementBars longBar = new ReinforcementBars();
            longBar.PointNumbers = 2;
            longBar.PointXR[1] = x1;
            longBar.PointXR[2] = x2;
            longBar.PointYR[1] = zFar;
            longBar.PointYR[2] = zFar;
            longBar.PointZR[1] = z;
            longBar.PointZR[2] = z;
            longBar.Kind = kind;
            longBar.Number = number;
            longBar.Diameter = diameterMm;
            ReinforcementBar[ReinforcementBarNumber] = longBar;
            bool[] used;
            // Section positions come from the clamped span. A detail bar gets 0 if fewer positions
            // are returned than bars.
            double[] yPos = BuildLongBarSectionYPositions(spanForY, number, null, out used);
            for (int k = 0; k < number; k++)
            {
                ReinforcementBarNumberD++;
                ReinforcementBarsD bd = new ReinforcementBarsD();
                bd.Diameter = diameterMm;
                bd.Kind = kind;
                // This ties each detail bar to the new group so DeleteBars and SetBarGroupX can
                // find it.
                bd.InGroup = ReinforcementBarNumber;
                bd.PointNumbers = 2;
                bd.PointXR[1] = x1;
                bd.PointXR[2] = x2;
                bd.PointZR[1] = z;
                bd.PointZR[2] = z;
                bd.PointYR[1] = yPos.Length > k ? yPos[k] : 0;
                bd.PointYR[2] = bd.PointYR[1];
                ReinforcementBarD[ReinforcementBarNumberD] = bd;
            }
        }

        /// <summary>
        /// Appends warnings, and never changes bars. It flags any group shorter than its tension
        /// development length or longer than MaxMergeLengthM. It then flags each span whose
        /// provided top or bottom area falls short of its moment array value, read as mm².
        /// </summary>
        private void PostDetailLengthChecks()
        {
            if (AutoDesignWarnings == null) AutoDesignWarnings = new System.Collections.Generic.List<string>();
            for (int i = 1; i <= ReinforcementBarNumber; i++)
            {
                if (ReinforcementBar[i] == null) continue;
                double len = BeamBentBarGeometry.PolylineLengthX(ReinforcementBar[i]);
                if (len < 0.0001) continue;
                double fy, fc;
                // Every group's ld uses span 1's steel and concrete strengths, whatever span the
                // bar lies in.
                ResolveSpanFyFc(1, out fy, out fc);
                double ld = BeamDetailingLengths.TensionLdM(ReinforcementBar[i].Diameter, fy, fc);
                // A 1 mm tolerance avoids warnings when the length equals ld up to rounding.
                if (len + 0.001 < ld)
                    AutoDesignWarnings.Add(string.Format("Bar #{0} Ø{1} length {2:0.00} m < ld {3:0.00} m", i, ReinforcementBar[i].Diameter, len, ld));
                if (len > MaxMergeLengthM + 1e-6)
                    AutoDesignWarnings.Add(string.Format("Bar #{0} Ø{1} length {2:0.00} m > stock max {3:0.00} m", i, ReinforcementBar[i].Diameter, len, MaxMergeLengthM));
            }
            for (int s = 1; s <= Spans; s++)
            {
                double provUp = ProvidedAsFromGroups(BarsSpUpGR, BarsSpUpNo, BarsSpUpD, s);
                double provDn = ProvidedAsFromGroups(BarsSpDnGR, BarsSpDnNo, BarsSpDnD, s);
                // The 0.5 mm² tolerance matches the whole-number rounding in ProvidedAsFromGroups.
                if (MomentUpSp[s] > 0 && provUp + 0.5 < MomentUpSp[s])
                    AutoDesignWarnings.Add(string.Format("Span {0} top As {1:0}/{2:0} mm²", s, MomentUpSp[s], provUp));
                if (MomentDnSp[s] > 0 && provDn + 0.5 < MomentDnSp[s])
                    AutoDesignWarnings.Add(string.Format("Span {0} bot As {1:0}/{2:0} mm²", s, MomentDnSp[s], provDn));
            }
        }

        /// <summary>
        /// Sums bar area n·π·d²/4 over a span's group slots and rounds to a whole number. Example:
        /// 3Ø16 gives 603.19, so 603.
        /// </summary>
        private static double ProvidedAsFromGroups(int[] gr, int[,] no, int[,] d, int span)
        {
            if (gr == null || no == null || d == null || span < 1 || span >= gr.Length) return 0;
            double sum = 0;
            for (int i = 1; i <= gr[span]; i++)
            {
                if (i >= no.GetLength(1) || i >= d.GetLength(1)) break;
                double barDia = d[span, i];
                sum += no[span, i] * Math.PI * barDia * barDia / 4.0;
            }
            return Math.Round(sum, 0);
        }

        /// <summary>
        /// Removes every group whose Selected is 1, together with its detail bars, by shifting
        /// later entries down. Then it rebuilds through AutoReinforcement1 and clears detail
        /// selection.
        /// </summary>
        private void DeleteBars()
        {
            for (int i = 1; i <= ReinforcementBarNumberD; i++) ReinforcementBarD[i].Selected = 0;
            int counter = 0;
            // Each outer pass removes at most one group and restarts the scan, so passes are
            // bounded by the starting group count plus one.
            int H = ReinforcementBarNumber;
            do
            {
                for (int h = 1; h <= ReinforcementBarNumber; h++)
                {
                    if (ReinforcementBar[h].Selected == 1)
                    {
                        ReinforcementBarNumber = ReinforcementBarNumber - 1;
                        for (int h1 = h; h1 <= ReinforcementBarNumber; h1++) ReinforcementBar[h1] = ReinforcementBar[h1 + 1];
                        // Detail bars of the removed group are marked first. Those pointing at
                        // later groups have InGroup lowered by one to follow the shift.
                        for (int h1 = 1; h1 <= ReinforcementBarNumberD; h1++)
                        {
                            if (ReinforcementBarD[h1].InGroup == h) ReinforcementBarD[h1].Selected = 1;
                            if (ReinforcementBarD[h1].InGroup > h) ReinforcementBarD[h1].InGroup = ReinforcementBarD[h1].InGroup - 1;
                        }
                        int counter2 = 0;
                        // Same pattern for detail bars: one removal per pass, bounded by their
                        // count before this group's deletion.
                        int H2 = ReinforcementBarNumberD;
                        do
                        {
                            for (int h1 = 1; h1 <= ReinforcementBarNumberD; h1++)
                            {
                                if (ReinforcementBarD[h1].Selected == 1)
                                {
                                    ReinforcementBarNumberD = ReinforcementBarNumberD - 1;
                                    for (int h2 = h1; h2 <= ReinforcementBarNumberD; h2++) ReinforcementBarD[h2] = ReinforcementBarD[h2 + 1];
                                    break;
                                }
                            }
                            counter2 += 1;
                        } while (counter2 <= H2);
                        break;
                    }
                }
                counter += 1;
            } while (counter <= H);
            // Regenerating runs only after all selected groups and their detail bars have been
            // removed and renumbered.
            AutoReinforcement1();
            for (int i = 1; i <= ReinforcementBarNumberD; i++) ReinforcementBarD[i].Selected = 0;
        }
        #endregion
    }
}
