/*
 * Adds extra longitudinal bars to a multi-span beam and then consolidates bar groups. Bent-up bars
 * at interior supports and skin bars in deep spans are appended to the group array
 * ReinforcementBar and to the per-bar array ReinforcementBarD, with each per-bar entry pointing
 * back to its group through InGroup. Both arrays are 1-based, and each counter is incremented
 * before its store. SnapSkinEndsToEndCover then pulls the end-of-beam ends of Kind 3 runs out to
 * the envelope of the Kind 1 and 2 runs. damg merges same-kind, same-diameter groups pair by pair,
 * and CanJoinPairWithoutDeficit rejects any join that would leave a station below its required
 * count. damg finishes with IdealizeLongitudinalLayout, which repeats surplus removal, joins and
 * end extensions until nothing changes.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    partial class ForBeamDesigner
    {
		/// <summary>
		/// At each interior support with bottom bars on at least one side and a top demand there,
		/// adds a Kind=2 group of up to two bars that run straight at bottom level and are bent up
		/// just past the support face. The plan bars (ReinforcementBarD) take their section
		/// positions from the right-hand span.
		/// </summary>
		void AddBentUpBarsNearSupports()
		{
			// Only interior supports are visited. Support s lies between spans s-1 and s, so s
			// runs from 2 to Spans, and a single-span beam gets no bent bars.
			for (int s = 2; s <= Spans; s++)
			{
				// Compute position of this support (0.0 = left of span 1)
				double supX = 0;
				// Support s sits at the sum of the lengths of spans 1..s-1, with x = 0 at the
				// first support. For example, span lengths 5 and 6 put support 3 at 11.0.
				for (int i = 1; i < s; i++) supX += BeamLength[i];

				int leftSpan = s - 1;
				int rightSpan = s;

				// Skip supports with no bottom bars on either side
				if (BarsSpDnGR[leftSpan] < 1 && BarsSpDnGR[rightSpan] < 1)
					continue;

				// Need MomentUpSu info on at least one side
				if (MomentUpSu[s] <= 0 && BarsSuUpGR[s] < 1)
					continue;

				// Number and size of bent bars follow the adjacent bottom group, capped at 2.
				int nBent = 2;
				int barD = 12;
				// The left span takes priority when both spans have bottom bars. The skip above
				// guarantees that one of the two branches runs, so the initial 2 and 12 never
				// reach the group.
				if (BarsSpDnGR[leftSpan] >= 1)
				{
					// The count comes from the span's first bottom group, clamped to 1..2. A 4-bar
					// group gives 2 bent bars, and a count of 0 gives 1. A zero diameter falls
					// back to 12.
					nBent = Math.Max(1, BarsSpDnNo[leftSpan, 1]);
					barD = BarsSpDnD[leftSpan, 1] > 0 ? BarsSpDnD[leftSpan, 1] : 12;
					if (nBent > 2) nBent = 2;
				}
				else if (BarsSpDnGR[rightSpan] >= 1)
				{
					nBent = Math.Max(1, BarsSpDnNo[rightSpan, 1]);
					barD = BarsSpDnD[rightSpan, 1] > 0 ? BarsSpDnD[rightSpan, 1] : 12;
					if (nBent > 2) nBent = 2;
				}

				// Covers and height are taken from the right-hand span. spanHM, the span height
				// less its bottom cover, is passed to both geometry calls.
				double coverTopM = SpanCoverTop[rightSpan];
				double coverBotM = SpanCoverBottom[rightSpan];
				double spanHM = SpanHeight[rightSpan] - coverBotM;

				// Clear lengths of the two spans beside the support
				double leftLen = BeamLength[leftSpan] - SupportWeidth[s] / 2 - SupportWeidth[leftSpan] / 2;
				// Clear length is the span length minus half the width of each of its end
				// supports; the right span's far support has index rightSpan + 1. Both lengths are
				// floored at 0.5 m, so very short spans still get a positive run.
				double rightLen = BeamLength[rightSpan] - SupportWeidth[s] / 2 - SupportWeidth[rightSpan + 1] / 2;
				if (leftLen < 0.5) leftLen = 0.5;
				if (rightLen < 0.5) rightLen = 0.5;

				// The straight run reaches a quarter of the left clear span (at most 1.5 m) before
				// the support and 0.45 of the right clear span (at most 2.5 m) after it. Clear
				// lengths 4.0 and 6.0 give a run from supX - 1.0 to supX + 2.5.
				double catStart = supX - Math.Min(leftLen * 0.25, 1.5);
				double catEnd = supX + Math.Min(rightLen * 0.45, 2.5);

				// Bend point just past the support face
				double bendX = supX + SupportWeidth[s] / 2 + 0.05;

				ReinforcementBars bent = new ReinforcementBars();
				bent.Kind = 2; // Support Up
				bent.Number = nBent;
				bent.Diameter = barD;
				// The geometry is built in two steps on the same group: first a straight run from
				// catStart to catEnd, then the bend-up at bendX toward the top cover.
				BeamBentBarGeometry.ApplyStraight(bent, catStart, catEnd, MAXExtendS + 1.0, spanHM);
				BeamBentBarGeometry.ApplyBentUp(bent, spanHM, coverTopM, bendX);
				// The counter is incremented before the store, so newGroupIdx is the slot just
				// filled and the value every per-bar entry must carry in InGroup.
				ReinforcementBarNumber++;
				ReinforcementBar[ReinforcementBarNumber] = bent;
				int newGroupIdx = ReinforcementBarNumber;

				bool[] ySel;
				// Lateral section positions for the nBent bars come from the right-hand span's
				// layout, with null as the third argument.
				double[] ySecRight = BuildLongBarSectionYPositions(rightSpan, nBent, null, out ySel);
				for (int b = 1; b <= nBent; b++)
				{
					ReinforcementBarNumberD++;
					ReinforcementBarsD bd = new ReinforcementBarsD();
					// If the layout returns null or fewer positions than bars, each remaining bar
					// is placed at y = 0.
					double yBar = ySecRight != null && ySecRight.Length >= b ? ySecRight[b - 1] : 0.0;
					// Each per-bar entry copies the group polyline at its own lateral position.
					BeamBentBarGeometry.CopyPolylineToBarD(bent, bd, yBar);
					bd.InGroup = newGroupIdx;
					ReinforcementBarD[ReinforcementBarNumberD] = bd;
				}
			}
		}

		/// <summary>
		/// Deep spans (h > 0.9 m) get skin (side) longitudinal bars distributed over the depth.
		/// Spacing does not exceed min(d/6, 300 mm); the required area grows with the effective
		/// depth beyond 750 mm.
		/// </summary>
		void AddSkinReinforcementBars()
		{
			// xCum is the x of the span's left support centre. It is advanced in the loop header,
			// so it stays correct when a span is skipped with continue.
			double xCum = 0;
			for (int sp = 1; sp <= Spans; xCum += BeamLength[sp], sp++)
			{
				double h = SpanHeight[sp];
				// Only spans deeper than 0.9 m qualify; the small tolerance keeps a height of
				// exactly 0.9 out.
				if (h <= 0.900000001)
					continue;

				double bw = SpanWidth[sp];
				double coverL = SpanCoverLeft[sp];
				double coverR = SpanCoverRight[sp];
				double coverTopM = SpanCoverTop[sp];
				double coverBotM = SpanCoverBottom[sp];

				// Effective depth proxy: d = h - cover (tension face)
				double dUseM = Math.Max(h - coverBotM, h - coverTopM);
				// The larger of the two effective depths is used, which is the height minus the
				// smaller cover. If the covers leave less than 50 mm, 0.9 h is used instead.
				if (dUseM < 0.05)
					dUseM = h * 0.9;

				double dUseMm = dUseM * 1000.0;
				// The skin demand ratio grows by 0.001 per mm of depth beyond 750 mm. For d = 1150
				// mm it is 0.4, and with a 950 mm bar zone awPerMImm = 0.4 × 950 = 380.
				double pSkin = dUseMm > 750.0 ? 0.001 * (dUseMm - 750.0) : 0.0;

				// Y-coordinates: bar from bottom layer to top layer
				double yStart = coverBotM + 0.025;  // 25mm above bottom cover
				double yEnd = h - coverTopM - 0.025; // 25mm below top cover
				double yRange = yEnd - yStart;
				// A zone under 100 mm between the top and bottom bar limits leaves no room for
				// side bars, so the span is skipped.
				if (yRange < 0.1)
					continue;

				// The vertical spacing limit is d/6, capped at 300 mm and floored at 50 mm.
				double maxV = Math.Min(dUseM / 6.0, 0.300);
				if (maxV < 0.050)
					maxV = 0.050;
				// nBarsSkin counts interior levels. Splitting the zone into ceil(range/limit)
				// equal gaps needs one fewer level than gaps, because the zone ends hold no skin
				// bar. A 1.0 m range with a 0.3 m limit gives 4 gaps and 3 levels 0.25 m apart;
				// there is always at least one level.
				int nBarsSkin = Math.Max(1, (int)Math.Ceiling(yRange / maxV) - 1);
				double awPerMImm = pSkin * (yRange * 1000.0);

				int skinD = 12;
				int[] trySkinDia = new int[] { 10, 12, 14, 16 };
				bool foundSkinBarSize = false;
				// Picks the smallest of 10, 12, 14 and 16 mm whose single-bar area times nBarsSkin
				// meets awPerMImm, and zero demand takes 10 mm. With 3 levels and 380: 10 mm gives
				// 236, 12 mm gives 339, and 14 mm gives 462, so 14 mm is chosen.
				for (int ti = 0; ti < trySkinDia.Length; ti++)
				{
					double barAreaMm2 = Math.PI * trySkinDia[ti] * trySkinDia[ti] * 0.25;
					if (awPerMImm < 1e-6 || nBarsSkin * barAreaMm2 + 1e-6 >= awPerMImm)
					{
						skinD = trySkinDia[ti];
						foundSkinBarSize = true;
						break;
					}
				}
				// If even 16 mm falls short, the size stays at 16 mm and levels are added one at a
				// time until the area suffices or 40 levels are reached.
				if (!foundSkinBarSize)
				{
					skinD = 16;
					double bigArea = Math.PI * skinD * skinD * 0.25;
					while (nBarsSkin * bigArea + 1e-6 < awPerMImm && nBarsSkin < 40)
						nBarsSkin++;
				}

				// Section lateral positions of the two side bars, measured from the web axis. Each
				// sits inside the side cover by half a bar diameter, with /2000 converting the mm
				// diameter to a half-diameter in m.
				double skinLeftX = -bw / 2.0 + coverL + skinD / 2000.0;
				double skinRightX = bw / 2.0 - coverR - skinD / 2000.0;

				// Bar starts at right side of left support and ends at left side of right support
				double spanX0 = xCum + SupportWeidth[sp] / 2.0;
				// spanX0 and spanX1 are the inner faces of the supports at the two span ends.
				double spanX1 = xCum + BeamLength[sp] - SupportWeidth[sp + 1] / 2.0;

				// The beam's outer end limits are the outer faces of the end supports moved inward
				// by the first or last span's top cover, or 25 mm when that cover is unset.
				// SnapSkinEndsToEndCover uses the same limits.
				double coverLeftY = SpanCoverTop[1] > 0 ? SpanCoverTop[1] : 0.025;
				double coverRightY = SpanCoverTop[Spans] > 0 ? SpanCoverTop[Spans] : 0.025;
				double outerLeftX = -SupportWeidth[1] / 2.0 + coverLeftY;
				double totL = 0;
				for (int j = 1; j <= Spans; j++)
					totL += BeamLength[j];
				double outerRightX = totL + SupportWeidth[Spans + 1] / 2.0 - coverRightY;

				ResolveSpanFyFc(sp, out double fyLp, out double fcLp);
				// Lap or embedment length for this bar size and the span's fy and fc. Interior
				// ends run that far past the support faces, while the first and last spans are cut
				// at the outer end limits.
				double lbH = BeamDetailingLengths.LapOrEmbedM(skinD, Jaez.TarakobDn, fyLp, fcLp);
				double longX1 = spanX0 - lbH;
				double longX2 = spanX1 + lbH;
				if (sp == 1)
					longX1 = outerLeftX;
				if (sp == Spans)
					longX2 = outerRightX;
				// If extending by the lap leaves a run under 50 mm, the run falls back to the
				// support faces, or to the outer end limits in the end spans.
				if (longX2 < longX1 + 0.05)
				{
					longX1 = sp == 1 ? outerLeftX : spanX0;
					longX2 = sp == Spans ? outerRightX : spanX1;
				}

				for (int bi = 1; bi <= nBarsSkin; bi++)
				{
					// Levels are spaced evenly and strictly inside the zone: level bi of n sits at
					// yStart + bi·range/(n+1). Three levels over 1.0 m therefore fall 0.25, 0.5
					// and 0.75 above yStart.
					double yBar = yStart + bi * yRange / (nBarsSkin + 1);

					ReinforcementBars barH = new ReinforcementBars();
					barH.PointNumbers = 2;
					barH.Kind = 3; // Span Middle
					// Each level gets one Kind 3 group with Number 2, one bar per side face. The
					// group's PointYR holds MAXExtendS + 1.0, and its PointZR holds the level
					// height.
					barH.Number = 2;
					barH.Diameter = skinD;
					barH.PointXR[1] = longX1;
					barH.PointXR[2] = longX2;
					barH.PointYR[1] = MAXExtendS + 1.0;
					barH.PointYR[2] = barH.PointYR[1];
					barH.PointZR[1] = yBar;
					barH.PointZR[2] = yBar;
					ReinforcementBarNumber++;
					ReinforcementBar[ReinforcementBarNumber] = barH;
					int newGroupIdx = ReinforcementBarNumber;

					// The two per-bar entries differ only in PointYR, which holds the lateral
					// position: the left face first, then the right face.
					for (int lr = 0; lr < 2; lr++)
					{
						ReinforcementBarNumberD++;
						ReinforcementBarsD bd = new ReinforcementBarsD();
						bd.Diameter = skinD;
						bd.Kind = 3;
						bd.InGroup = newGroupIdx;
						bd.PointNumbers = 2;
						bd.PointXR[1] = longX1;
						bd.PointXR[2] = longX2;
						bd.PointYR[1] = lr == 0 ? skinLeftX : skinRightX;
						bd.PointYR[2] = bd.PointYR[1];
						bd.PointZR[1] = yBar;
						bd.PointZR[2] = yBar;
						ReinforcementBarD[ReinforcementBarNumberD] = bd;
					}
				}
			}
		}

		/// <summary>
		/// Skin bars are built span-by-span; anchor run may not match global end-cover rule. After part/skin
		/// bars exist, align longitudinal run extent to the same convention as part bars.
		/// </summary>
		void SnapSkinEndsToEndCover()
		{
			// With no spans or no groups there is nothing to align.
			if (Spans < 1 || ReinforcementBarNumber < 1)
				return;
			// The target limits match the outer end limits used for skin bars: the outer support
			// faces less the end cover, which defaults to 25 mm.
			double cvL = SpanCoverTop[1] > 0 ? SpanCoverTop[1] : 0.025;
			double cvR = SpanCoverTop[Spans] > 0 ? SpanCoverTop[Spans] : 0.025;
			double totL = 0;
			for (int j = 1; j <= Spans; j++)
				totL += BeamLength[j];
			double targetMin = -SupportWeidth[1] / 2.0 + cvL;
			double targetMax = totL + SupportWeidth[Spans + 1] / 2.0 - cvR;
			// If the limits leave too little room between them, the bars are left untouched.
			if (targetMax <= targetMin + 0.05)
				return;

			// Builds the envelope of all Kind 1 and 2 runs. If there are none, curMin and curMax
			// stay at the targets.
			double curMin = targetMin;
			double curMax = targetMax;
			bool anyLong = false;
			for (int i = 1; i <= ReinforcementBarNumber; i++)
			{
				if (ReinforcementBar[i] == null)
					continue;
				int k = ReinforcementBar[i].Kind;
				if (k != 1 && k != 2)
					continue;
				BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[i], out double x1, out double x2, out double z);
				if (!anyLong)
				{
					curMin = x1;
					curMax = x2;
					anyLong = true;
				}
				else
				{
					if (x1 < curMin)
						curMin = x1;
					if (x2 > curMax)
						curMax = x2;
				}
			}

			// The envelope is clamped to the targets, so a skin end is never moved past the end
			// cover.
			if (curMin < targetMin)
				curMin = targetMin;
			if (curMax > targetMax)
				curMax = targetMax;

			// joinMinX and joinMaxX sit 50 mm inside the inner faces of the end supports. A skin
			// end at or beyond them counts as a beam end and is moved outward to the envelope,
			// while interior ends stay put. An end moves only if it lies more than 0.1 mm inside
			// the envelope.
			double sup1C = SupportWeidth[1] / 2.0;
			double supLastC = totL - SupportWeidth[Spans + 1] / 2.0;
			double joinMinX = sup1C + 0.05;
			double joinMaxX = supLastC - 0.05;
			for (int i = 1; i <= ReinforcementBarNumber; i++)
			{
				if (ReinforcementBar[i] == null)
					continue;
				if (ReinforcementBar[i].Kind != 3)
					continue;
				BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[i], out double x1, out double x2, out double z);
				// Runs are put in left-to-right order before they are compared.
				if (x2 < x1)
				{
					double swp = x1;
					x1 = x2;
					x2 = swp;
				}
				double n1 = x1;
				double n2 = x2;
				if (x1 <= joinMinX + 1e-06 && x1 > curMin + 1e-4)
					n1 = curMin;
				if (x2 >= joinMaxX - 1e-06 && x2 < curMax - 1e-4)
					n2 = curMax;
				// No write happens when neither end moves, or when the result would be shorter
				// than 50 mm.
				if (Math.Abs(n1 - x1) < 1e-06 && Math.Abs(n2 - x2) < 1e-06)
					continue;
				if (n2 < n1 + 0.05)
					continue;
				SetBarGroupX(i, n1, n2);
			}
		}

		/// <summary>
		/// Greedy pairwise merging. Each outer pass scans groups in index order, merges the first
		/// compatible pair it finds, replaces both with one or two new groups, and then starts over
		/// on the updated arrays.
		/// </summary>
		void damg()
		{
			ReinforcementBars EmptyBar = new ReinforcementBars();

			// Slot 0 holds an empty group; the bar arrays are used from index 1.
			ReinforcementBar[0] = EmptyBar;
			// The pass count is fixed at the group count on entry, and each pass merges at most
			// one pair.
			int AmmountOfBarsBefore = ReinforcementBarNumber;
			for (int MergeSearchIter = 1; MergeSearchIter <= AmmountOfBarsBefore; MergeSearchIter++)
			{
				int TopBarGroup1 = 0;
				int TopBarGroup2 = 0;
                int isMerging = 0;
                int c = 0;
                double[] x1 = new double[4];
                double[] x2 = new double[4];
                int[] BarsDiameter = new int[4];
                int[] RebarAmmount = new int[4];
                int[] RebarKind = new int[4];
                double yBar = 0;
                // The merge length limit defaults to 12 m when MaxMergeLengthM is not positive.
                double maxMergeM = MaxMergeLengthM > 0 ? MaxMergeLengthM : 12.0;

                // Candidate i must be present, have its kind enabled for merging, and pass
                // IsMergeableLongitudinal. Its data goes into slot 1 of the 1-based work arrays.
                for (int i = 1; i <= ReinforcementBarNumber; i++)
                {
                    if (ReinforcementBar[i] == null)
                        continue;
                    if (!AllowMergeKind(ReinforcementBar[i].Kind))
                        continue;
                    if (!BeamBentBarGeometry.IsMergeableLongitudinal(ReinforcementBar[i]))
                        continue;

                    c = 1;
                    TopBarGroup1 = i;
                    BarsDiameter[c] = ReinforcementBar[i].Diameter;
                    RebarAmmount[c] = ReinforcementBar[i].Number;
                    BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[i], out x1[c], out x2[c], out yBar);
                    RebarKind[c] = ReinforcementBar[i].Kind;

                    double mainX1 = x1[c];
                    double mainX2 = x2[c];
                    int mainNo = RebarAmmount[c];
                    for (int j = 1; j <= ReinforcementBarNumber; j++)
                    {
                        if (j == i || ReinforcementBar[j] == null) continue;
                        if (!AllowMergeKind(ReinforcementBar[j].Kind))
                            continue;
                        if (!BeamBentBarGeometry.IsMergeableLongitudinal(ReinforcementBar[j])) continue;
                        // The partner must match the candidate's kind and diameter. The bar level
                        // must agree within 20 mm for Kind 3 and within 50 mm for Kinds 1 and 2;
                        // other kinds get no level check.
                        if (ReinforcementBar[j].Kind != RebarKind[1] || BarsDiameter[1] != ReinforcementBar[j].Diameter) continue;

                        BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[j], out double secX1, out double secX2, out double secY);
                        if (RebarKind[1] == 3 && Math.Abs(secY - yBar) > 0.02) continue;
                        if ((RebarKind[1] == 1 || RebarKind[1] == 2) && Math.Abs(secY - yBar) > 0.05) continue;

                        int secondNo = ReinforcementBar[j].Number;
                        double leftX = Math.Max(mainX1, secX1);
                        double rightX = Math.Min(mainX2, secX2);
                        // The allowed end-to-end gap is the widest support width, and at least 0.6
                        // m. For example, supports of 0.3 and 0.8 allow a 0.8 m gap.
                        double maxEndSupMaxWidthM = 0.6;
                        for (int si = 1; si <= Spans + 1; si++)
                            if (SupportWeidth[si] > maxEndSupMaxWidthM) maxEndSupMaxWidthM = SupportWeidth[si];
                        // Overlapping or touching runs skip this step; only separated runs are
                        // checked against the gap limit.
                        if (rightX - leftX <= 1e-06)
                        {
                            double gapM = 0.0;
                            if (mainX2 < secX1)
                                gapM = secX1 - mainX2;
                            else if (secX2 < mainX1)
                                gapM = mainX1 - secX2;
                            if (gapM > maxEndSupMaxWidthM + 1e-09)
                                continue;
                        }
                        // The merged run is the union of both runs. Runs 0–7 and 6.5–11 give 0–11,
                        // which is within the 12 m default.
                        double mergeFromX = Math.Min(mainX1, secX1);
                        double mergeToX = Math.Max(mainX2, secX2);
                        // Limit merged bar length to MaxMergeLengthM (default 12m)
                        if (mergeToX - mergeFromX > maxMergeM + 1e-09) continue;

                        // The smaller count continues over the whole union, and the difference
                        // keeps the run of the group with more bars. With 3 and 2 bars, 2 bars
                        // span the union, 1 bar keeps the 3-bar group's run, and c becomes 2.
                        int keepNo = mainNo < secondNo ? mainNo : secondNo;
                        int extraNo = Math.Abs(mainNo - secondNo);
                        x1[1] = mergeFromX;
                        x2[1] = mergeToX;
                        RebarAmmount[1] = keepNo;
                        c = 1;
                        double extraX1 = 0, extraX2 = 0;
                        if (extraNo > 0)
                        {
                            // Extra bars keep the run of the group with more bars
                            c = 2;
                            if (mainNo > secondNo)
                            {
                                x1[2] = mainX1;
                                x2[2] = mainX2;
                            }
                            else
                            {
                                x1[2] = secX1;
                                x2[2] = secX2;
                            }
                            RebarAmmount[2] = extraNo;
                            BarsDiameter[2] = BarsDiameter[1];
                            RebarKind[2] = RebarKind[1];
                            extraX1 = x1[2];
                            extraX2 = x2[2];
                        }
                        // The station list is rebuilt for every candidate pair. A failed check
                        // moves on to the next j while keeping the same i.
                        if (!CanJoinPairWithoutDeficit(i, j, keepNo, extraNo, mergeFromX, mergeToX,
                                extraX1, extraX2, BuildStationList()))
                            continue;
                        TopBarGroup2 = j;
                        isMerging = 1;
                        break;
                    }
                    // Scanning stops at the first accepted pair, so groups with lower indices
                    // merge first.
                    if (isMerging == 1) break;
                }

                if (isMerging == 1)
                {
                    // End hooks are combined from both original groups before those groups are
                    // deleted. Only the continuous group receives them.
                    BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[TopBarGroup1], out double e0, out double e1, out _);
                    BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[TopBarGroup2], out double f0, out double f1, out _);
                    BeamBentBarGeometry.CombinedEndHooksForMerge(
                        ReinforcementBar[TopBarGroup1], e0, e1, ReinforcementBar[TopBarGroup2], f0, f1,
                        x1[1], x2[1], out double mergeLeftHk, out double mergeRightHk);
                    // Exactly the two merged groups are marked Selected before DeleteBars runs.
                    int p;
                    for (p = 1; p <= ReinforcementBarNumber; p++)
                    {
                        if (ReinforcementBar[p] != null) ReinforcementBar[p].Selected = 0;
                    }
                    ReinforcementBar[TopBarGroup1].Selected = 1;
                    ReinforcementBar[TopBarGroup2].Selected = 1;

                    // The lateral extent of the combined bars comes from the first point of every
                    // per-bar entry in either group. The new bars are spread over this same width.
                    double minYofTheBars = 1000;
                    double maxYofTheBars = -1000;
                    for (p = 1; p <= ReinforcementBarNumberD; p++)
                    {
                        if (ReinforcementBarD[p] == null) continue;
                        if (ReinforcementBarD[p].InGroup == TopBarGroup1 || ReinforcementBarD[p].InGroup == TopBarGroup2)
                        {
                            if (ReinforcementBarD[p].PointYR[1] < minYofTheBars) minYofTheBars = ReinforcementBarD[p].PointYR[1];
                            if (ReinforcementBarD[p].PointYR[1] > maxYofTheBars) maxYofTheBars = ReinforcementBarD[p].PointYR[1];
                        }
                    }

                    DeleteBars();

                    // groupOrder puts the longer run in layer 1, which uses the slot-snapping
                    // placement below.
                    int[] groupOrder = new int[4];
                    if (c == 1)
                    {
                        groupOrder[1] = 1;
                    }
                    else
                    {
                        // The longer run is placed first
                        double len1 = x2[1] - x1[1];
                        double len2 = x2[2] - x1[2];
                        if (len1 >= len2)
                        {
                            groupOrder[1] = 1;
                            groupOrder[2] = 2;
                        }
                        else
                        {
                            groupOrder[1] = 2;
                            groupOrder[2] = 1;
                        }
                    }

                    int totalMerged = 0;
                    for (p = 1; p <= c; p++)
                        totalMerged += RebarAmmount[p];

                    // totalMerged slots are spaced evenly from min to max y. Min -0.1, max 0.1 and
                    // 3 bars give slots -0.1, 0.0 and 0.1.
                    double firstPos = Math.Round(minYofTheBars, 3);
                    double spacing = 0;
                    if (totalMerged > 1) spacing = Math.Round((maxYofTheBars - minYofTheBars) / (totalMerged - 1), 3);
                    if (totalMerged == 1)
                        firstPos = Math.Round((minYofTheBars + maxYofTheBars) / 2.0, 3);

                    double[] positions = new double[totalMerged + 1];
                    int[] positionUsed = new int[totalMerged + 1];
                    double currentPos = 0;
                    for (int k = 1; k <= totalMerged; k++)
                    {
                        positions[k] = Math.Round(firstPos + currentPos, 3);
                        positionUsed[k] = 0;
                        currentPos += spacing;
                    }

                    for (int layer = 1; layer <= c; layer++)
                    {
                        int origIdx = groupOrder[layer];
                        // Create merged bar
                        ReinforcementBarNumber++;
                        ReinforcementBars bar = new ReinforcementBars();
                        bar.Kind = RebarKind[origIdx];
                        bar.Number = RebarAmmount[origIdx];
                        bar.Diameter = BarsDiameter[origIdx];
                        // This path always uses MAXExtendS + 1.0 as the offset and gives hooks
                        // only to group 1, the continuous group.
                        double mergedSpanLength = MAXExtendS + 1.0;
                        double mhL = origIdx == 1 ? mergeLeftHk : 0.0;
                        double mhR = origIdx == 1 ? mergeRightHk : 0.0;
                        BeamBentBarGeometry.ApplyStraightWithOptionalEndHooks(
                            bar, x1[origIdx], x2[origIdx], mergedSpanLength, yBar, mhL, mhR);
                        ReinforcementBar[ReinforcementBarNumber] = bar;

                        // The layer spacing uses this group's own count. firstPos advances by that
                        // spacing after each bar and then serves as the target for finding a slot.
                        firstPos = Math.Round(minYofTheBars, 3);
                        spacing = 0;
                        if (RebarAmmount[origIdx] > 1) spacing = Math.Round((maxYofTheBars - minYofTheBars) / (RebarAmmount[origIdx] - 1), 3);
                        if (RebarAmmount[origIdx] == 1) spacing = Math.Round((maxYofTheBars - minYofTheBars) / 2.0, 3);
                        for (p = 1; p <= RebarAmmount[origIdx]; p++)
                        {
                            ReinforcementBarNumberD++;
                            ReinforcementBarsD bd = new ReinforcementBarsD();
                            bd.Diameter = BarsDiameter[origIdx];
                            bd.Kind = RebarKind[origIdx];
                            bd.InGroup = ReinforcementBarNumber;
                            double curPos = firstPos;
                            // Trace with 2 continuous bars in layer 1 and 1 extra bar, over slots
                            // -0.1, 0.0 and 0.1. The layer spacing is 0.2, and bar 1 takes slot 1.
                            // firstPos becomes 0.1, which falls in (0.0, 0.1] with slot 2 unused,
                            // so bar 2 takes slot 3. The extra bar then takes the first free slot,
                            // 0.0. A bar that finds no slot keeps the running firstPos.
                            if (layer == 1)
                            {
                                // First group: first bar at the lowest slot, the rest snap to the next free slot above
                                if (p == 1)
                                { curPos = positions[1]; positionUsed[1] = 1; }
                                else
                                {
                                    for (int ss = 1; ss < totalMerged; ss++)
                                    {
                                        if (firstPos > positions[ss] && firstPos <= positions[ss + 1] && positionUsed[ss] == 0)
                                        {
                                            curPos = positions[ss + 1];
                                            positionUsed[ss + 1] = 1;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                for (int ss = 1; ss <= totalMerged; ss++)
                                {
                                    if (positionUsed[ss] == 0)
                                    {
                                        curPos = positions[ss];
                                        positionUsed[ss] = 1;
                                        break;
                                    }
                                }
                            }
                            BeamBentBarGeometry.CopyPolylineToBarD(bar, bd, curPos);
                            ReinforcementBarD[ReinforcementBarNumberD] = bd;
                            firstPos = Math.Round(firstPos + spacing, 3);
                        }
                    }
                }
            }

            // Runs once, after all merge passes.
            IdealizeLongitudinalLayout();
        }

        /// <summary>
        /// Kind 1 follows MergeUpper, Kind 2 follows MergeLower, and any other kind follows
        /// MergeMiddle. Only a flag value of 1 enables merging.
        /// </summary>
        bool AllowMergeKind(int kind)
        {
            if (kind == 1)
                return MergeUpper == 1;
            if (kind == 2)
                return MergeLower == 1;
            return MergeMiddle == 1;
        }

        void IdealizeLongitudinalLayout()
        {
            // Makes sure the warnings list exists before the passes run.
            if (AutoDesignWarnings == null)
                AutoDesignWarnings = new List<string>();
            double joinGap = IdealJoinGapM();
            double maxLen = MaxMergeLengthM > 0 ? MaxMergeLengthM : 12.0;
            // Runs at most 12 passes. Each pass removes surplus bars while any remain, joins pairs
            // while any join is possible, and then stretches bars toward stations that are short.
            // A pass that changes nothing ends the loop.
            for (int pass = 0; pass < 12; pass++)
            {
                bool changed = false;
                while (TryRemoveOneSurplusBar())
                    changed = true;
                while (TryJoinOneNearOrOverlapPair(joinGap, maxLen))
                    changed = true;
                // The extension search radius is three join gaps, with a 2 m floor. A join gap of
                // 0.9 gives 2.7 m.
                if (MeetStationsByExtendOnly(Math.Max(joinGap * 3.0, 2.0), maxLen))
                    changed = true;
                if (!changed)
                    break;
            }
            // After the loop, MeetStationsLastResort runs once and surplus bars are removed a
            // final time.
            MeetStationsLastResort(maxLen);
            while (TryRemoveOneSurplusBar())
            {
            }
        }

        /// <summary>
        /// Returns twice the widest support width, and at least 0.75 m. Widths 0.3 and 0.45 give
        /// 0.9 m.
        /// </summary>
        double IdealJoinGapM()
        {
            double m = 0.75;
            for (int i = 1; i <= Spans + 1; i++)
            {
                if (SupportWeidth[i] * 2.0 > m)
                    m = SupportWeidth[i] * 2.0;
            }
            return m;
        }

        /// <summary>
        /// Returns the distance between two intervals, each given in either order; touching or
        /// overlapping intervals give 0. For example, [0,3] and [6,4] give 1.
        /// </summary>
        static double SegmentGapM(double ax1, double ax2, double bx1, double bx2)
        {
            if (ax2 < ax1)
            {
                double t = ax1;
                ax1 = ax2;
                ax2 = t;
            }
            if (bx2 < bx1)
            {
                double t = bx1;
                bx1 = bx2;
                bx2 = t;
            }
            if (ax2 < bx1)
                return bx1 - ax2;
            if (bx2 < ax1)
                return ax1 - bx2;
            return 0.0;
        }

        /// <summary>
        /// Performs the single best-scoring join and returns true, so the caller's while loop
        /// searches again on the updated groups. Returns false when no pair qualifies.
        /// </summary>
        bool TryJoinOneNearOrOverlapPair(double joinGap, double maxLen)
        {
            // The station list is built once per call, before any group changes.
            List<StationReq> sta = BuildStationList();
            int BI = -1;
            int BJ = -1;
            double bestScore = 1e9;
            for (int i = 1; i <= ReinforcementBarNumber; i++)
            {
                if (ReinforcementBar[i] == null) continue;
                if (!AllowMergeKind(ReinforcementBar[i].Kind)) continue;
                if (!BeamBentBarGeometry.IsMergeableLongitudinal(ReinforcementBar[i])) continue;
                for (int j = i + 1; j <= ReinforcementBarNumber; j++)
                {
                    if (ReinforcementBar[j] == null) continue;
                    if (!AllowMergeKind(ReinforcementBar[j].Kind)) continue;
                    if (!BeamBentBarGeometry.IsMergeableLongitudinal(ReinforcementBar[j])) continue;
                    if (ReinforcementBar[i].Kind != ReinforcementBar[j].Kind) continue;
                    if (ReinforcementBar[i].Diameter != ReinforcementBar[j].Diameter) continue;
                    // A group with no bars is never joined.
                    if (ReinforcementBar[i].Number <= 0 || ReinforcementBar[j].Number <= 0) continue;
                    BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[i], out double p0, out double p1, out double yz);
                    BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[j], out double q0, out double q1, out double yzj);
                    if (ReinforcementBar[i].Kind == 3 && Math.Abs(yz - yzj) > 0.02) continue;
                    if ((ReinforcementBar[i].Kind == 1 || ReinforcementBar[i].Kind == 2) && Math.Abs(yz - yzj) > 0.05) continue;
                    // A pair is rejected if its runs are farther apart than joinGap or if their
                    // union would exceed maxLen.
                    double gap = SegmentGapM(p0, p1, q0, q1);
                    if (gap > joinGap + 1e-9)
                        continue;
                    double u1 = Math.Min(Math.Min(p0, p1), Math.Min(q0, q1));
                    double u2 = Math.Max(Math.Max(p0, p1), Math.Max(q0, q1));
                    if (u2 - u1 > maxLen + 1e-9)
                        continue;
                    double la = Math.Abs(p1 - p0);
                    double lb = Math.Abs(q1 - q0);
                    int na = ReinforcementBar[i].Number;
                    int nb = ReinforcementBar[j].Number;
                    double i1 = Math.Min(p0, p1);
                    double i2 = Math.Max(p0, p1);
                    double j1 = Math.Min(q0, q1);
                    double j2 = Math.Max(q0, q1);
                    double rawOverlap = Math.Max(0.0, Math.Min(i2, j2) - Math.Max(i1, j1));
                    double mn = la < lb ? la : lb;
                    // strictR marks separated runs. tinyM marks a pair whose shorter run is under
                    // 3.8 m and whose lengths differ by more than 0.2 m.
                    bool strictR = gap > 1e-6;
                    // Long overlapping top/bottom groups stay separate unless one of them is a short stub.
                    bool tinyM = mn < 3.8 && Math.Abs(la - lb) > 0.2;
                    // For kinds other than 3, two runs both longer than 4 m that overlap by more
                    // than 0.3 m stay separate unless one of them is a stub.
                    if (ReinforcementBar[i].Kind != 3 && !strictR && !tinyM && rawOverlap > 0.3 && la > 4.0 && lb > 4.0)
                        continue;
                    int nCont = na < nb ? na : nb;
                    int nExtra = Math.Abs(na - nb);
                    double ux1 = 0, ux2 = 0;
                    if (nExtra > 0)
                    {
                        if (na > nb) { ux1 = i1; ux2 = i2; }
                        else { ux1 = j1; ux2 = j2; }
                    }
                    if (!CanJoinPairWithoutDeficit(i, j, nCont, nExtra, u1, u2, ux1, ux2, sta))
                        continue;
                    // The lowest score wins. The score is the gap, minus 80 for separated runs,
                    // minus 60 for a stub whose midpoint lies outside the other run, and minus 20
                    // for equal counts. A 0.5 m gap with equal counts scores -99.5 and beats an
                    // overlapping equal pair at -20.
                    double sc = gap;
                    if (strictR)
                        sc -= 80.0;
                    if (tinyM)
                    {
                        double aMid = la <= lb ? 0.5 * (p0 + p1) : 0.5 * (q0 + q1);
                        double bMin = la <= lb ? j1 : i1;
                        double bMax = la <= lb ? j2 : i2;
                        bool aInside = aMid + 1e-6 >= Math.Min(bMin, bMax) && aMid - 1e-6 <= Math.Max(bMin, bMax);
                        if (!aInside)
                            sc -= 60.0;
                    }
                    if (na == nb)
                        sc -= 20.0;
                    if (sc < bestScore)
                    {
                        bestScore = sc;
                        BI = i;
                        BJ = j;
                    }
                }
            }
            if (BI < 0)
                return false;

            int i0 = BI;
            int j0 = BJ;
            BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[i0], out double g0, out double g1, out double z);
            BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[j0], out double h0, out double h1, out double zj);
            double mergedX1 = Math.Min(Math.Min(g0, g1), Math.Min(h0, h1));
            double mergedX2 = Math.Max(Math.Max(g0, g1), Math.Max(h0, h1));
            int origNoI = ReinforcementBar[i0].Number;
            int origNoJ = ReinforcementBar[j0].Number;
            int kind = ReinforcementBar[i0].Kind;
            int diam = ReinforcementBar[i0].Diameter;
            BeamBentBarGeometry.CombinedEndHooksForMerge(
                ReinforcementBar[i0], g0, g1, ReinforcementBar[j0], h0, h1, mergedX1, mergedX2,
                out double mergeLeftHk, out double mergeRightHk);
            double minYofTheBars = 1000;
            double maxYofTheBars = -1000;
            CaptureGroupYRange(i0, ref minYofTheBars, ref maxYofTheBars);
            CaptureGroupYRange(j0, ref minYofTheBars, ref maxYofTheBars);
            // If neither group had per-bar entries, the sentinels are reset to 0, so the new bars
            // sit at y = 0.
            if (minYofTheBars > maxYofTheBars)
            {
                minYofTheBars = 0;
                maxYofTheBars = 0;
            }
            // Only the two chosen groups are Selected when DeleteBars runs.
            for (int p = 1; p <= ReinforcementBarNumber; p++)
            {
                if (ReinforcementBar[p] != null)
                    ReinforcementBar[p].Selected = 0;
            }
            ReinforcementBar[i0].Selected = 1;
            ReinforcementBar[j0].Selected = 1;
            DeleteBars();

            // Equal counts give one group over the union. Otherwise the smaller count spans the
            // union with the hooks, and the difference keeps the larger group's run without hooks.
            if (origNoI == origNoJ)
            {
                AddMergedBarGroup(kind, diam, origNoI, mergedX1, mergedX2, z, minYofTheBars, maxYofTheBars,
                    mergeLeftHk, mergeRightHk);
            }
            else
            {
                int keepNo = origNoI < origNoJ ? origNoI : origNoJ;
                int extraNo = Math.Abs(origNoI - origNoJ);
                AddMergedBarGroup(kind, diam, keepNo, mergedX1, mergedX2, z, minYofTheBars, maxYofTheBars,
                    mergeLeftHk, mergeRightHk);
                // Extra bars follow the run of the group with more bars
                double extraX1, extraX2;
                if (origNoI > origNoJ)
                {
                    extraX1 = Math.Min(g0, g1);
                    extraX2 = Math.Max(g0, g1);
                }
                else
                {
                    extraX1 = Math.Min(h0, h1);
                    extraX2 = Math.Max(h0, h1);
                }
                AddMergedBarGroup(kind, diam, extraNo, extraX1, extraX2, z, minYofTheBars, maxYofTheBars);
            }
            return true;
        }

        /// <summary>
        /// Simulates the join at each station of group i's kind. It subtracts the bars of both
        /// groups whose runs cover the station and adds the continuous and extra bars whose new
        /// runs cover it. Any station left below Required rejects the join. For example, current 5,
        /// group i with 3 bars covering, group j not covering, and nCont 2 plus 1 extra covering
        /// gives 5 - 3 + 2 + 1 = 5, which passes a requirement of 4.
        /// </summary>
        bool CanJoinPairWithoutDeficit(int i, int j, int nCont, int nExtra, double ux1, double ux2, double ex1, double ex2, List<StationReq> stations)
        {
            if (ReinforcementBar[i] == null || ReinforcementBar[j] == null)
                return false;
            int kind = ReinforcementBar[i].Kind;
            int ni = ReinforcementBar[i].Number;
            int nj = ReinforcementBar[j].Number;
            BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[i], out double ax1, out double ax2, out double az);
            BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[j], out double bx1, out double bx2, out double bz);
            for (int k = 0; k < stations.Count; k++)
            {
                StationReq s = stations[k];
                if (s.Kind != kind)
                    continue;
                double xs = s.X;
                int curCount = CountBarsCovering(xs, kind);
                int lostHere = 0;
                // Run ends are inclusive within a 1e-6 tolerance. The two existing runs are
                // ordered here, and ux1 must not exceed ux2.
                if (xs + 1e-06 >= Math.Min(ax1, ax2) && xs - 1e-06 <= Math.Max(ax1, ax2))
                    lostHere += ni;
                if (xs + 1e-06 >= Math.Min(bx1, bx2) && xs - 1e-06 <= Math.Max(bx1, bx2))
                    lostHere += nj;
                int addHere = 0;
                if (xs + 1e-06 >= ux1 && xs - 1e-06 <= ux2)
                    addHere += nCont;
                if (nExtra > 0 && xs + 1e-06 >= Math.Min(ex1, ex2) && xs - 1e-06 <= Math.Max(ex1, ex2))
                    addHere += nExtra;
                if (curCount - lostHere + addHere < s.Required)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Widens minY and maxY by the first-point lateral position of each per-bar entry in the
        /// group. Both are left unchanged if the group has no entries.
        /// </summary>
        void CaptureGroupYRange(int groupIndex, ref double minY, ref double maxY)
        {
            for (int t = 1; t <= ReinforcementBarNumberD; t++)
            {
                if (ReinforcementBarD[t] == null)
                    continue;
                if (ReinforcementBarD[t].InGroup != groupIndex)
                    continue;
                double y = ReinforcementBarD[t].PointYR[1];
                if (y < minY) minY = y;
                if (y > maxY) maxY = y;
            }
        }

        /// <summary>
        /// Appends one group plus one per-bar entry for each of number bars. A count of zero, or a
        /// run that is empty or reversed, adds nothing.
        /// </summary>
        void AddMergedBarGroup(int kind, int diam, int number, double x1, double x2, double z, double minY, double maxY,
            double leftHook = 0.0, double rightHook = 0.0)
        {
            if (number <= 0 || x2 <= x1)
                return;
            ReinforcementBarNumber++;
            ReinforcementBars bar = new ReinforcementBars();
            bar.Kind = kind;
            bar.Number = number;
            bar.Diameter = diam;
            double mergedSpanLength;
            // The offset over MAXExtendS depends on kind: Kind 1 adds 1.3, Kind 3 adds 2.7, and
            // any other kind adds 2.0.
            switch (kind)
            {
                case 1:
                    mergedSpanLength = MAXExtendS + 1.3;
                    break;
                case 3:
                    mergedSpanLength = MAXExtendS + 2.7;
                    break;
                default:
                    mergedSpanLength = MAXExtendS + 2.0;
                    break;
            }
            // The kind-based offset is passed as the drawing offset.
            double merSpanL = mergedSpanLength;
            BeamBentBarGeometry.ApplyStraightWithOptionalEndHooks(bar, x1, x2, merSpanL, z, leftHook, rightHook);
            ReinforcementBar[ReinforcementBarNumber] = bar;
            // Bars are spread evenly from minY to maxY, rounded to 3 decimals. For -0.15 to 0.15
            // with 4 bars, the positions are -0.15, -0.05, 0.05 and 0.15. A single bar sits at the
            // midpoint, and zero width puts every bar at minY.
            double firstPos = Math.Round(minY, 3);
            double spacing = 0;
            if (number > 1 && maxY > minY)
                spacing = Math.Round((maxY - minY) / (number - 1), 3);
            if (number == 1)
                firstPos = Math.Round((minY + maxY) / 2.0, 3);

            for (int p = 1; p <= number; p++)
            {
                ReinforcementBarNumberD++;
                ReinforcementBarsD bd = new ReinforcementBarsD();
                bd.Diameter = diam;
                bd.Kind = kind;
                bd.InGroup = ReinforcementBarNumber;
                BeamBentBarGeometry.CopyPolylineToBarD(bar, bd, firstPos);
                ReinforcementBarD[ReinforcementBarNumberD] = bd;
                firstPos = Math.Round(firstPos + spacing, 3);
            }
        }

        /// <summary>
        /// Handles each station that is short of bars, using a station list built once. It
        /// repeatedly lengthens the group chosen by FindBestBarToExtendToStation until the required
        /// count is met or no progress is made.
        /// </summary>
        bool MeetStationsByExtendOnly(double searchGap, double maxLen)
        {
            bool anyFix = false;
            List<StationReq> sta = BuildStationList();
            for (int s = 0; s < sta.Count; s++)
            {
                StationReq st = sta[s];
                int cur = CountBarsCovering(st.X, st.Kind);
                while (cur < st.Required)
                {
                    int k = FindBestBarToExtendToStation(st.X, st.Kind, searchGap, maxLen);
                    if (k < 0)
                        break;
                    // Only the end on the station's side moves, and it goes 0.2 m past the
                    // station, so the station lies inside the run rather than on its edge.
                    double eps = 0.2;
                    BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[k], out double kx1, out double kx2, out double kz);
                    double nextX1 = kx1;
                    double nextX2 = kx2;
                    if (st.X < kx1) nextX1 = st.X - eps;
                    if (st.X > kx2) nextX2 = st.X + eps;
                    // Gives up on this station if the stretched run would exceed maxLen.
                    if (nextX2 - nextX1 > maxLen + 1e-9)
                        break;
                    SetBarGroupX(k, nextX1, nextX2);
                    anyFix = true;
                    int cur2 = CountBarsCovering(st.X, st.Kind);
                    // Stops if the extension did not raise the count, so the loop cannot repeat on
                    // the same group forever.
                    if (cur2 <= cur)
                        break;
                    cur = cur2;
                }
            }
            // Returns true if any group was lengthened.
            return anyFix;
        }

        /// <summary>
        /// If a short stub of the same kind/dia sits next to the long bar, extend the long bar to cover it.
        /// This avoids having to extend the stub in opposite directions (overlong).
        /// </summary>
        void ExpandToCoverNearbyStub(double xSta, int kind, int diam, ref double nx1, ref double nx2, double maxLen)
        {
            // Widens nx1..nx2 to include each group of the same kind and diameter that is at most
            // 3.8 m long and contains xSta, provided the union stays within maxLen. Each accepted
            // stub widens the range that is tested against the next one.
            for (int i = 1; i <= ReinforcementBarNumber; i++)
            {
                if (ReinforcementBar[i] == null) continue;
                if (ReinforcementBar[i].Kind != kind) continue;
                if (ReinforcementBar[i].Diameter != diam) continue;
                BeamBentBarGeometry.GetLongitudinalRun(ReinforcementBar[i], out double ix1, out double ix2, out double iz);
                double spanLen = ix2 - ix1;
                // Reversed or zero-length runs fall under 0.001 m and are skipped.
                if (spanLen > 3.8 || spanLen < 0.001) continue;
                if (xSta < ix1 - 1e-6 || xSta > ix2 + 1e-6) continue;
                double u1 = Math.Min(nx1, ix1);
                double u2 = Math.Max(nx2, ix2);
                if (u2 - u1 <= maxLen + 1e-9)
                {
                    nx1 = u1; nx2 = u2;
                }
            }
        }
    }
}
