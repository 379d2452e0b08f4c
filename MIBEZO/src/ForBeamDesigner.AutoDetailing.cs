/*
 * Builds the longitudinal bar layout and the stirrup zones of a continuous beam from per-span
 * dimensions, bar groups and moments. Each bar group goes into ReinforcementBar, and each physical
 * bar goes into ReinforcementBarD, which points back to its group through InGroup. Bars are placed
 * in a fixed order: support top bars first, then span top bars that lap onto the reaches the
 * support bars recorded, then span bottom bars, then support bottom bars. Later passes clamp bar
 * ends to the outer end cover and can add 90° hooks, copying each group's polyline to its member
 * bars. A separate helper estimates bent-up bar shear at an interior support.
 */
using System;
using System.Runtime.Remoting;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
	internal partial class ForBeamDesigner
	{
		/// <summary>
		/// Resets the three counters to zero, so both bar lists are refilled from index 1 and
		/// earlier entries beyond the new count are ignored. The order of the passes matters: span
		/// top bars read the reach and minimum diameter left by the support pass, and bottom rows
		/// are placed past the highest top row.
		/// </summary>
		public void AutoReinforcementDetails()
		{
			// The -1000000 sentinel lets the first span height win. If Spans is 0, the value stays
			// near that sentinel and every drawing row is based on it.
			MAXExtendS = -1000000.0;
			for (int i = 1; i < Spans + 1; i++)
			{
				if (SpanHeight[i] > MAXExtendS)
				{
					MAXExtendS = SpanHeight[i];
				}
			}
			// Drawing rows start 2.0 past the tallest span height, so they sit clear of every
			// span's outline.
			MAXExtendS = MAXExtendS + 1.0 + 1.0;
			double supportX = 0.0;
			ReinforcementBarNumber = 0;
			ReinforcementBarNumberD = 0;
			stirrupsNumber = 0;
			double barRowY = MAXExtendS + 1.0;
			double layoutSpanWidth = 0.0;
			for (int j = 1; j <= Spans; j++)
			{
				// For T and L sections, SpanWidth is overwritten in place with the web width. From
				// here on, every use of SpanWidth, in this method and after it, sees the web and
				// not the flange.
				if (SpanSEC[j] == "T" || SpanSEC[j] == "L")
				{
					SpanWidth[j] = BeamSectionOutlineHelper.WebWidthM(SpanTW[j], SpanTWB[j], SpanWidth[j]);
				}
			}
			for (int k = 1; k <= Spans; k++)
			{
				// Stirrups start 0.05 from each support face. The offset drops to 0 at an interior
				// support of zero width, but stays 0.05 at the two beam ends even when their width
				// is zero.
				SpanShearX[k, 1] = 0.05;
				SpanShearX[k, 2] = 0.05;
				if (SupportWeidth[k] == 0.0 && k != 1)
				{
					SpanShearX[k, 1] = 0.0;
				}
				if (SupportWeidth[k + 1] == 0.0 && k != Spans)
				{
					SpanShearX[k, 2] = 0.0;
				}
				// Worked example: BeamLength 6, both supports 0.4 wide, both offsets 0.05, gives 6
				// - 0.2 - 0.2 - 0.05 - 0.05 = 5.5.
				double clearLength = BeamLength[k] - SupportWeidth[k] / 2.0 - SupportWeidth[k + 1] / 2.0 - SpanShearX[k, 1] - SpanShearX[k, 2];
				double clearLengthThird = clearLength / 3.0;
				// The left zone is twice the effective depth when this support has no width or
				// StirrupsConcentration is 2. Otherwise it is a third of the face-to-face span;
				// with the numbers above, 5.6 / 3 = 1.867.
				if (SupportWeidth[k] == 0.0 || StirrupsConcentration == 2)
				{
					SpanShearDis[k, 1] = Math.Round(2.0 * BeamDetailingLengths.EffectiveDepthM(SpanHeight[k], SpanCoverTop[k], SpanCoverBottom[k]), 3);
				}
				else
				{
					SpanShearDis[k, 1] = Math.Round((BeamLength[k] - SupportWeidth[k] / 2.0 - SupportWeidth[k + 1] / 2.0) / 3.0, 3);
				}
				if (SupportWeidth[k + 1] == 0.0 || StirrupsConcentration == 2)
				{
					SpanShearDis[k, 3] = Math.Round(2.0 * BeamDetailingLengths.EffectiveDepthM(SpanHeight[k], SpanCoverTop[k], SpanCoverBottom[k]), 3);
				}
				else
				{
					SpanShearDis[k, 3] = Math.Round((BeamLength[k] - SupportWeidth[k] / 2.0 - SupportWeidth[k + 1] / 2.0) / 3.0, 3);
				}
				// The middle zone takes what is left: 5.5 - 1.867 - 1.867 = 1.766. If two 2d zones
				// overrun a short span and the middle goes negative, both end zones fall back to
				// thirds and the middle is recomputed.
				SpanShearDis[k, 2] = Math.Round(clearLength - SpanShearDis[k, 1] - SpanShearDis[k, 3], 3);
				if (SpanShearDis[k, 2] < 0.0)
				{
					SpanShearDis[k, 1] = Math.Round((BeamLength[k] - SupportWeidth[k] / 2.0 - SupportWeidth[k + 1] / 2.0) / 3.0, 3);
					SpanShearDis[k, 3] = Math.Round((BeamLength[k] - SupportWeidth[k] / 2.0 - SupportWeidth[k + 1] / 2.0) / 3.0, 3);
					SpanShearDis[k, 2] = Math.Round(clearLength - SpanShearDis[k, 1] - SpanShearDis[k, 3], 3);
				}
			}
			// Called only after SpanShearX and SpanShearDis have been filled for every span.
			CalculatStirrupsNumber();
			// Index s is a span. leftSupportBarReachX[s] is where the top bar over span s's left
			// support ends inside s. rightSupportBarReachX[s] is where the bar over its right
			// support starts. An entry left at 0 counts as unset in the span top-bar pass.
			double[] leftSupportBarReachX = new double[Spans + 1];
			double[] rightSupportBarReachX = new double[Spans + 1];
			// This holds the smallest top-bar diameter per support, starting from the 1000
			// sentinel. It is sized Spans+2 because the span loop below reads minSupportBarDiameter[i+1].
			double[] minSupportBarDiameter = new double[Spans + 2];
			double barStartX = 0.0;
			double barEndX = 0.0;
			supportX = 0.0;
			// Top bars over supports. Here supportX is the x of support i's centerline, and it advances
			// by BeamLength at the end of each pass.
			for (int i = 1; i < Spans + 2; i++)
			{
				double sectionWidthY = 0.0;
				double defaultBarY;
				// Support Spans+1 has no span of its own, so its width, slot positions and z are
				// all taken from span Spans.
				if (i != Spans + 1)
				{
					layoutSpanWidth = SpanWidth[i];
					ResolveLongBarWidthY(i, out defaultBarY, out sectionWidthY);
				}
				else
				{
					layoutSpanWidth = SpanWidth[i - 1];
					ResolveLongBarWidthY(i - 1, out defaultBarY, out sectionWidthY);
				}
				// The total bar count over the support's groups sizes the slot arrays. slotUsed
				// always has at least one entry, so ClaimSlot never gets an empty array.
				int supportTopBarCount = 0;
				for (int l = 1; l <= BarsSuUpGR[i]; l++)
				{
					supportTopBarCount += BarsSuUpNo[i, l];
				}
				int sectionSpan = i != Spans + 1 ? i : (i - 1);
				bool[] isCorner;
				double[] slotY = BuildLongBarSectionYPositions(sectionSpan, supportTopBarCount, null, out isCorner);
				int[] slotDiameters = BuildWidthDiameterRow(BarsSuUpGR[i], BarsSuUpNo, BarsSuUpD, i, true, isCorner);
				bool[] slotUsed = new bool[supportTopBarCount > 0 ? supportTopBarCount : 1];
				// The 1000 sentinel survives when the support has no groups, and then a span bar's
				// lap diameter is not reduced. The minimum is taken over every listed group before
				// the zero-count test, so a group with zero bars still counts.
				minSupportBarDiameter[i] = 1000.0;
				for (int i2 = 1; i2 <= BarsSuUpGR[i]; i2++)
				{
					double clearSpan = BeamLength[i];
					if (i > 1 && i <= Spans)
					{
						double leftClearSpan = BeamLength[i - 1] - SupportWeidth[i - 1] / 2.0 - SupportWeidth[i] / 2.0;
						double rightClearSpan = BeamLength[i] - SupportWeidth[i + 1] / 2.0 - SupportWeidth[i] / 2.0;
						clearSpan = leftClearSpan;
						if (rightClearSpan > leftClearSpan)
						{
							clearSpan = rightClearSpan;
						}
						// These assignments to barStartX/barEndX are overwritten below and never read
						// before then.
						barStartX = supportX - clearSpan / Jaez.IrsaaUpMiddle - SupportWeidth[i] / 2.0;
						barEndX = supportX + clearSpan / Jaez.IrsaaUpMiddle + SupportWeidth[i] / 2.0;
					}
					// The first support's bar starts at the outer face plus the top cover and
					// reaches clearSpan / IrsaaUpEdge past the inner face. The last support below
					// mirrors this.
					if (i == 1)
					{
						clearSpan = BeamLength[i] - SupportWeidth[i + 1] / 2.0 - SupportWeidth[i] / 2.0;
						barStartX = supportX - SupportWeidth[i] / 2.0 + SpanCoverTop[i];
						barEndX = supportX + clearSpan / Jaez.IrsaaUpEdge + SupportWeidth[i] / 2.0;
					}
					if (i == Spans + 1)
					{
						clearSpan = BeamLength[i - 1] - SupportWeidth[i - 1] / 2.0 - SupportWeidth[i] / 2.0;
						barStartX = supportX - clearSpan / Jaez.IrsaaUpEdge - SupportWeidth[i] / 2.0;
						barEndX = supportX + SupportWeidth[i] / 2.0 - SpanCoverTop[i - 1];
					}
					ReinforcementBars reinforcementBars = new ReinforcementBars();
					reinforcementBars.PointNumbers = 2;
					if (BarsSuUpD[i, i2] < minSupportBarDiameter[i])
					{
						minSupportBarDiameter[i] = BarsSuUpD[i, i2];
					}
					// At an interior support the longer adjacent clear span is used; with clear
					// spans of 5.6 and 4.6, 5.6 wins. The same SupportHalfIntoSpanM extension is
					// applied past both faces, so the bar is symmetric about the support
					// centerline.
					if (i > 1 && i <= Spans)
					{
						double leftClearSpan = BeamLength[i - 1] - SupportWeidth[i - 1] / 2.0 - SupportWeidth[i] / 2.0;
						double rightClearSpan = BeamLength[i] - SupportWeidth[i + 1] / 2.0 - SupportWeidth[i] / 2.0;
						clearSpan = leftClearSpan;
						if (rightClearSpan > leftClearSpan)
						{
							clearSpan = rightClearSpan;
						}
						double fy;
						double fc;
						ResolveSpanFyFc(i, out fy, out fc);
						double supportBarExtension = BeamDetailingLengths.SupportHalfIntoSpanM(clearSpan, Jaez.IrsaaUpMiddle, BarsSuUpD[i, i2], fy, fc);
						reinforcementBars.PointXR[1] = supportX - supportBarExtension - SupportWeidth[i] / 2.0;
						reinforcementBars.PointXR[2] = supportX + supportBarExtension + SupportWeidth[i] / 2.0;
						// The support bar's ends are recorded as the left limit (rightSupportBarReachX) of the
						// previous span and the right limit (leftSupportBarReachX) of the next one. The span top
						// bars then lap onto these.
						rightSupportBarReachX[i - 1] = reinforcementBars.PointXR[1];
						// Every group of the support rewrites these reaches. With several groups,
						// the last group listed sets where the span top bars lap.
						leftSupportBarReachX[i] = reinforcementBars.PointXR[2];
					}
					if (i == 1)
					{
						clearSpan = BeamLength[i] - SupportWeidth[i + 1] / 2.0 - SupportWeidth[i] / 2.0;
						reinforcementBars.PointXR[1] = supportX - SupportWeidth[i] / 2.0 + SpanCoverTop[i];
						reinforcementBars.PointXR[2] = supportX + clearSpan / Jaez.IrsaaUpEdge + SupportWeidth[i] / 2.0;
						leftSupportBarReachX[i] = reinforcementBars.PointXR[2];
					}
					if (i == Spans + 1)
					{
						clearSpan = BeamLength[i - 1] - SupportWeidth[i - 1] / 2.0 - SupportWeidth[i] / 2.0;
						reinforcementBars.PointXR[1] = supportX - clearSpan / Jaez.IrsaaUpEdge - SupportWeidth[i] / 2.0;
						reinforcementBars.PointXR[2] = supportX + SupportWeidth[i] / 2.0 - SpanCoverTop[i - 1];
						rightSupportBarReachX[i - 1] = reinforcementBars.PointXR[1];
					}
					// A group with zero bars adds no entries, but it has already updated the reach
					// and the minimum diameter above.
					if (BarsSuUpNo[i, i2] > 0)
					{
						// This is the drawing row, not a section position. It starts at MAXExtendS
						// + 1.3, and each earlier top group on the current row whose right end
						// reaches this group's left end pushes it 0.3 further. The scan is a
						// single pass in creation order.
						barRowY = MAXExtendS + 1.0 + 0.3;
						for (int j2 = 1; j2 <= ReinforcementBarNumber; j2++)
						{
							if (ReinforcementBar[j2].PointXR[2] >= reinforcementBars.PointXR[1] && ReinforcementBar[j2].Kind == 1 && ReinforcementBar[j2].PointYR[1] == barRowY)
							{
								barRowY = ReinforcementBar[j2].PointYR[1] + 0.3;
							}
						}
						// Later passes select groups by Kind: 1 for top groups and 2 for bottom
						// groups, in the row search, the clamp and the hooks.
						reinforcementBars.Kind = 1;
						reinforcementBars.Number = BarsSuUpNo[i, i2];
						reinforcementBars.Diameter = BarsSuUpD[i, i2];
						double diameter = reinforcementBars.Diameter;
						reinforcementBars.PointYR[1] = barRowY;
						reinforcementBars.PointYR[2] = reinforcementBars.PointYR[1];
						if (i != Spans + 1)
						{
							reinforcementBars.PointZR[1] = ResolveLongBarZ(i, true, reinforcementBars.Diameter);
						}
						else
						{
							reinforcementBars.PointZR[1] = ResolveLongBarZ(i - 1, true, reinforcementBars.Diameter);
						}
						reinforcementBars.PointZR[2] = reinforcementBars.PointZR[1];
						// The counter is raised before storing, so the lists are 1-based and
						// ReinforcementBarNumber is both the count and the last index. InGroup
						// takes that index below.
						ReinforcementBarNumber++;
						ReinforcementBar[ReinforcementBarNumber] = reinforcementBars;
						// One entry is made per physical bar. It shares the group's x and z ends,
						// but its PointYR is the bar's position across the section width.
						for (int l2 = 1; l2 <= BarsSuUpNo[i, i2]; l2++)
						{
							ReinforcementBarNumberD++;
							ReinforcementBarsD reinforcementBarsD = new ReinforcementBarsD();
							reinforcementBarsD.Diameter = reinforcementBars.Diameter;
							reinforcementBarsD.Kind = reinforcementBars.Kind;
							reinforcementBarsD.InGroup = ReinforcementBarNumber;
							reinforcementBarsD.PointNumbers = 2;
							reinforcementBarsD.PointXR[1] = reinforcementBars.PointXR[1];
							reinforcementBarsD.PointZR[1] = reinforcementBars.PointZR[1];
							reinforcementBarsD.PointXR[2] = reinforcementBars.PointXR[2];
							reinforcementBarsD.PointZR[2] = reinforcementBars.PointZR[2];
							// ClaimSlot picks a width slot for this diameter. An out-of-range
							// result falls back to slot 0, and with no slots at all the bar takes
							// defaultBarY.
							int slotIndex = BeamBarWidthLayout.ClaimSlot(slotDiameters, slotUsed, reinforcementBars.Diameter);
							if (slotIndex < 0 || slotIndex >= slotY.Length)
							{
								slotIndex = 0;
							}
							reinforcementBarsD.PointYR[1] = (slotY.Length > 0 ? slotY[slotIndex] : defaultBarY);
							reinforcementBarsD.PointYR[2] = reinforcementBarsD.PointYR[1];
							ReinforcementBarD[ReinforcementBarNumberD] = reinforcementBarsD;
						}
					}
				}
				// supportX moves on by this span, so each support centerline sits at the sum of
				// the BeamLength values before it.
				supportX += BeamLength[i];
			}
			supportX = 0.0;
			for (int i = 1; i < Spans + 1; i++)
			{
				layoutSpanWidth = SpanWidth[i];
				double sectionWidthY;
				double defaultBarY;
				ResolveLongBarWidthY(i, out defaultBarY, out sectionWidthY);
				int spanTopBarCount = 0;
				for (int m = 1; m <= BarsSpUpGR[i]; m++)
				{
					spanTopBarCount += BarsSpUpNo[i, m];
				}
				bool[] isCorner;
				double[] slotY = BuildLongBarSectionYPositions(i, spanTopBarCount, null, out isCorner);
				int[] slotDiameters = BuildWidthDiameterRow(BarsSpUpGR[i], BarsSpUpNo, BarsSpUpD, i, true, isCorner);
				bool[] slotUsed = new bool[spanTopBarCount > 0 ? spanTopBarCount : 1];
				for (int i2 = 1; i2 <= BarsSpUpGR[i]; i2++)
				{
					if (BarsSpUpNo[i, i2] > 0)
					{
						double clearSpan = BeamLength[i];
						double leftLapDiameter = BarsSpUpD[i, i2];
						double rightLapDiameter = BarsSpUpD[i, i2];
						// Each lap diameter is capped at the smallest support-bar diameter at that
						// end. For example, a 20 span bar meeting 16 support bars gets a lap
						// computed for 16.
						if (leftLapDiameter > minSupportBarDiameter[i])
						{
							leftLapDiameter = minSupportBarDiameter[i];
						}
						if (rightLapDiameter > minSupportBarDiameter[i + 1])
						{
							rightLapDiameter = minSupportBarDiameter[i + 1];
						}
						double fy2;
						double fc2;
						ResolveSpanFyFc(i, out fy2, out fc2);
						double leftLimitX = leftSupportBarReachX[i];
						double rightLimitX = rightSupportBarReachX[i];
						// A reach at or below 1e-9 counts as unset, and the span bar is tied to
						// the support face instead.
						if (leftLimitX <= 1E-09)
						{
							leftLimitX = supportX + SupportWeidth[i] / 2.0;
						}
						if (rightLimitX <= 1E-09)
						{
							rightLimitX = supportX + BeamLength[i] - SupportWeidth[i + 1] / 2.0;
						}
						double leftLapLength = BeamDetailingLengths.LapOrEmbedM(leftLapDiameter, Jaez.TarakobUp, fy2, fc2);
						double rightLapLength = BeamDetailingLengths.LapOrEmbedM(rightLapDiameter, Jaez.TarakobUp, fy2, fc2);
						// The bar runs one lap length past each support bar's end so that the two
						// overlap. For example, a left reach of 2.0 with a 0.6 lap starts the bar
						// at 1.4.
						barStartX = leftLimitX - leftLapLength;
						barEndX = rightLimitX + rightLapLength;
						ReinforcementBars reinforcementBars2 = new ReinforcementBars();
						reinforcementBars2.PointNumbers = 2;
						reinforcementBars2.PointXR[1] = barStartX;
						reinforcementBars2.PointXR[2] = barEndX;
						// Uses the same row search as the support bars, so span top groups and
						// support top groups share one stack of rows.
						barRowY = MAXExtendS + 1.0 + 0.3;
						for (int j2 = 1; j2 <= ReinforcementBarNumber; j2++)
						{
							if (ReinforcementBar[j2].PointXR[2] >= reinforcementBars2.PointXR[1] && ReinforcementBar[j2].Kind == 1 && ReinforcementBar[j2].PointYR[1] == barRowY)
							{
								barRowY = ReinforcementBar[j2].PointYR[1] + 0.3;
							}
						}
						reinforcementBars2.Kind = 1;
						reinforcementBars2.Number = BarsSpUpNo[i, i2];
						reinforcementBars2.Diameter = BarsSpUpD[i, i2];
						double diameter = reinforcementBars2.Diameter;
						reinforcementBars2.PointYR[1] = barRowY;
						reinforcementBars2.PointYR[2] = reinforcementBars2.PointYR[1];
						reinforcementBars2.PointZR[1] = ResolveLongBarZ(i, true, reinforcementBars2.Diameter);
						reinforcementBars2.PointZR[2] = reinforcementBars2.PointZR[1];
						ReinforcementBarNumber++;
						ReinforcementBar[ReinforcementBarNumber] = reinforcementBars2;
						for (int n = 1; n <= BarsSpUpNo[i, i2]; n++)
						{
							ReinforcementBarNumberD++;
							ReinforcementBarsD reinforcementBarsD = new ReinforcementBarsD();
							reinforcementBarsD.Diameter = reinforcementBars2.Diameter;
							reinforcementBarsD.Kind = reinforcementBars2.Kind;
							reinforcementBarsD.InGroup = ReinforcementBarNumber;
							reinforcementBarsD.PointNumbers = 2;
							reinforcementBarsD.PointXR[1] = reinforcementBars2.PointXR[1];
							reinforcementBarsD.PointZR[1] = reinforcementBars2.PointZR[1];
							reinforcementBarsD.PointXR[2] = reinforcementBars2.PointXR[2];
							reinforcementBarsD.PointZR[2] = reinforcementBars2.PointZR[2];
							int slotIndex = BeamBarWidthLayout.ClaimSlot(slotDiameters, slotUsed, reinforcementBars2.Diameter);
							if (slotIndex < 0 || slotIndex >= slotY.Length)
							{
								slotIndex = 0;
							}
							reinforcementBarsD.PointYR[1] = (slotY.Length > 0 ? slotY[slotIndex] : defaultBarY);
							reinforcementBarsD.PointYR[2] = reinforcementBarsD.PointYR[1];
							ReinforcementBarD[ReinforcementBarNumberD] = reinforcementBarsD;
						}
					}
				}
				supportX += BeamLength[i];
			}
			// Bottom rows start 1.0 past the highest top row. If no top group was made, this value
			// stays at -1000000.
			double highestTopRowY = -1000000.0;
			for (int i = 1; i <= ReinforcementBarNumber; i++)
			{
				if (ReinforcementBar[i].PointYR[1] > highestTopRowY && ReinforcementBar[i].Kind == 1)
				{
					highestTopRowY = ReinforcementBar[i].PointYR[1];
				}
			}
			supportX = 0.0;
			for (int i = 1; i <= Spans; i++)
			{
				layoutSpanWidth = SpanWidth[i];
				double sectionWidthY;
				double defaultBarY;
				ResolveLongBarWidthY(i, out defaultBarY, out sectionWidthY);
				int spanBottomBarCount = 0;
				for (int j3 = 1; j3 <= BarsSpDnGR[i]; j3++)
				{
					spanBottomBarCount += BarsSpDnNo[i, j3];
				}
				bool[] isCorner;
				double[] slotY = BuildLongBarSectionYPositions(i, spanBottomBarCount, null, out isCorner);
				int[] slotDiameters = BuildWidthDiameterRow(BarsSpDnGR[i], BarsSpDnNo, BarsSpDnD, i, false, isCorner);
				bool[] slotUsed = new bool[spanBottomBarCount > 0 ? spanBottomBarCount : 1];
				for (int i2 = 1; i2 <= BarsSpDnGR[i]; i2++)
				{
					if (BarsSpDnNo[i, i2] > 0)
					{
						double bottomBarDiameter = BarsSpDnD[i, i2];
						ReinforcementBars reinforcementBars3 = new ReinforcementBars();
						reinforcementBars3.PointNumbers = 2;
						// Runs face to face, plus TarakobDn diameters past each face, with the
						// diameter divided by 1000. For example, TarakobDn 40 and diameter 16 give
						// 0.64 past each face.
						reinforcementBars3.PointXR[1] = supportX + SupportWeidth[i] / 2.0 - Jaez.TarakobDn * bottomBarDiameter / 1000.0;
						reinforcementBars3.PointXR[2] = supportX + BeamLength[i] - SupportWeidth[i + 1] / 2.0 + Jaez.TarakobDn * bottomBarDiameter / 1000.0;
						barRowY = highestTopRowY + 1.0;
						for (int j2 = 1; j2 <= ReinforcementBarNumber; j2++)
						{
							// Only Kind 2 groups are checked, so bottom rows stack separately from
							// top rows.
							if (ReinforcementBar[j2].PointXR[2] >= reinforcementBars3.PointXR[1] && ReinforcementBar[j2].Kind == 2 && ReinforcementBar[j2].PointYR[1] == barRowY)
							{
								barRowY = ReinforcementBar[j2].PointYR[1] + 0.3;
							}
						}
						reinforcementBars3.Kind = 2;
						reinforcementBars3.Number = BarsSpDnNo[i, i2];
						reinforcementBars3.Diameter = BarsSpDnD[i, i2];
						double diameter = reinforcementBars3.Diameter;
						reinforcementBars3.PointYR[1] = barRowY;
						reinforcementBars3.PointYR[2] = reinforcementBars3.PointYR[1];
						reinforcementBars3.PointZR[1] = ResolveLongBarZ(i, false, reinforcementBars3.Diameter);
						reinforcementBars3.PointZR[2] = reinforcementBars3.PointZR[1];
						ReinforcementBarNumber++;
						ReinforcementBar[ReinforcementBarNumber] = reinforcementBars3;
						for (int n = 1; n <= BarsSpDnNo[i, i2]; n++)
						{
							ReinforcementBarNumberD++;
							ReinforcementBarsD reinforcementBarsD = new ReinforcementBarsD();
							reinforcementBarsD.Diameter = reinforcementBars3.Diameter;
							reinforcementBarsD.Kind = reinforcementBars3.Kind;
							reinforcementBarsD.InGroup = ReinforcementBarNumber;
							reinforcementBarsD.PointNumbers = 2;
							reinforcementBarsD.PointXR[1] = reinforcementBars3.PointXR[1];
							reinforcementBarsD.PointZR[1] = reinforcementBars3.PointZR[1];
							reinforcementBarsD.PointXR[2] = reinforcementBars3.PointXR[2];
							reinforcementBarsD.PointZR[2] = reinforcementBars3.PointZR[2];
							int slotIndex = BeamBarWidthLayout.ClaimSlot(slotDiameters, slotUsed, reinforcementBars3.Diameter);
							if (slotIndex < 0 || slotIndex >= slotY.Length)
							{
								slotIndex = 0;
							}
							reinforcementBarsD.PointYR[1] = (slotY.Length > 0 ? slotY[slotIndex] : defaultBarY);
							reinforcementBarsD.PointYR[2] = reinforcementBarsD.PointYR[1];
							ReinforcementBarD[ReinforcementBarNumberD] = reinforcementBarsD;
						}
					}
				}
				supportX += BeamLength[i];
			}
			supportX = 0.0;
			for (int i = 1; i <= Spans + 1; i++)
			{
				// Support bottom bars are added only where the support bottom moment exceeds the
				// adjacent span moments: span 1 for the first support, span Spans for the last,
				// and both neighbours for an interior support. The moment tests run before the
				// index tests, so MomentDnSp is read at index 0 and at Spans+1, and both slots
				// must exist.
				int addSupportBottomBars = 0;
				if (MomentDnSu[i] > MomentDnSp[i] && i == 1)
				{
					addSupportBottomBars = 1;
				}
				if (MomentDnSu[i] > MomentDnSp[i - 1] && i == Spans + 1)
				{
					addSupportBottomBars = 1;
				}
				if (MomentDnSu[i] > MomentDnSp[i - 1] && MomentDnSu[i] > MomentDnSp[i] && i != 1 && i != Spans + 1)
				{
					addSupportBottomBars = 1;
				}
				if (addSupportBottomBars == 1)
				{
					double sectionWidthY = 0.0;
					double defaultBarY;
					if (i != Spans + 1)
					{
						layoutSpanWidth = SpanWidth[i];
						ResolveLongBarWidthY(i, out defaultBarY, out sectionWidthY);
					}
					else
					{
						layoutSpanWidth = SpanWidth[i - 1];
						ResolveLongBarWidthY(i - 1, out defaultBarY, out sectionWidthY);
					}
					int supportBottomBarCount = 0;
					for (int l = 1; l <= BarsSuDnGR[i]; l++)
					{
						supportBottomBarCount += BarsSuDnNo[i, l];
					}
					int sectionSpan = i != Spans + 1 ? i : (i - 1);
					bool[] isCorner;
					double[] slotY = BuildLongBarSectionYPositions(sectionSpan, supportBottomBarCount, null, out isCorner);
					int[] slotDiameters = BuildWidthDiameterRow(BarsSuDnGR[i], BarsSuDnNo, BarsSuDnD, i, false, isCorner);
					bool[] slotUsed = new bool[supportBottomBarCount > 0 ? supportBottomBarCount : 1];
					for (int i2 = 1; i2 <= BarsSuDnGR[i]; i2++)
					{
						if (BarsSuDnNo[i, i2] > 0)
						{
							ReinforcementBars reinforcementBars4 = new ReinforcementBars();
							reinforcementBars4.PointNumbers = 2;
							double clearSpan = BeamLength[i];
							if (i > 1 && i <= Spans)
							{
								double leftClearSpan = BeamLength[i - 1] - SupportWeidth[i - 1] / 2.0 - SupportWeidth[i] / 2.0;
								double rightClearSpan = BeamLength[i] - SupportWeidth[i + 1] / 2.0 - SupportWeidth[i] / 2.0;
								clearSpan = leftClearSpan;
								if (rightClearSpan > leftClearSpan)
								{
									clearSpan = rightClearSpan;
								}
								// Interior bottom support bars reach clearSpan / IrsaaDnMiddle
								// past each face, using the longer adjacent clear span.
								reinforcementBars4.PointXR[1] = supportX - clearSpan / Jaez.IrsaaDnMiddle - SupportWeidth[i] / 2.0;
								reinforcementBars4.PointXR[2] = supportX + clearSpan / Jaez.IrsaaDnMiddle + SupportWeidth[i] / 2.0;
							}
							if (i == 1)
							{
								clearSpan = BeamLength[i] - SupportWeidth[i + 1] / 2.0 - SupportWeidth[i] / 2.0;
								// End bottom support bars stop a fixed 0.025 from the outer face,
								// not at the span's top cover as the top bars do.
								reinforcementBars4.PointXR[1] = supportX - SupportWeidth[i] / 2.0 + 0.025;
								reinforcementBars4.PointXR[2] = supportX + clearSpan / Jaez.IrsaaDnEdge + SupportWeidth[i] / 2.0;
							}
							if (i == Spans + 1)
							{
								clearSpan = BeamLength[i - 1] - SupportWeidth[i - 1] / 2.0 - SupportWeidth[i] / 2.0;
								reinforcementBars4.PointXR[1] = supportX - clearSpan / Jaez.IrsaaDnEdge - SupportWeidth[i] / 2.0;
								reinforcementBars4.PointXR[2] = supportX + SupportWeidth[i] / 2.0 - 0.025;
							}
							// Same row search as the bottom span bars, so these share their rows.
							barRowY = highestTopRowY + 1.0;
							for (int j2 = 1; j2 <= ReinforcementBarNumber; j2++)
							{
								if (ReinforcementBar[j2].PointXR[2] >= reinforcementBars4.PointXR[1] && ReinforcementBar[j2].Kind == 2 && ReinforcementBar[j2].PointYR[1] == barRowY)
								{
									barRowY = ReinforcementBar[j2].PointYR[1] + 0.3;
								}
							}
							reinforcementBars4.Kind = 2;
							reinforcementBars4.Number = BarsSuDnNo[i, i2];
							reinforcementBars4.Diameter = BarsSuDnD[i, i2];
							double diameter2 = reinforcementBars4.Diameter;
							reinforcementBars4.PointYR[1] = barRowY;
							reinforcementBars4.PointYR[2] = reinforcementBars4.PointYR[1];
							// The last support takes its z from span Spans, matching the width and
							// slot choice above.
							if (i < Spans + 1)
							{
								reinforcementBars4.PointZR[1] = ResolveLongBarZ(i, false, reinforcementBars4.Diameter);
							}
							else
							{
								reinforcementBars4.PointZR[1] = ResolveLongBarZ(i - 1, false, reinforcementBars4.Diameter);
							}
							reinforcementBars4.PointZR[2] = reinforcementBars4.PointZR[1];
							ReinforcementBarNumber++;
							ReinforcementBar[ReinforcementBarNumber] = reinforcementBars4;
							for (int n = 1; n <= BarsSuDnNo[i, i2]; n++)
							{
								ReinforcementBarNumberD++;
								ReinforcementBarsD reinforcementBarsD = new ReinforcementBarsD();
								reinforcementBarsD.Diameter = reinforcementBars4.Diameter;
								reinforcementBarsD.Kind = reinforcementBars4.Kind;
								reinforcementBarsD.InGroup = ReinforcementBarNumber;
								reinforcementBarsD.PointNumbers = 2;
								reinforcementBarsD.PointXR[1] = reinforcementBars4.PointXR[1];
								reinforcementBarsD.PointZR[1] = reinforcementBars4.PointZR[1];
								reinforcementBarsD.PointXR[2] = reinforcementBars4.PointXR[2];
								reinforcementBarsD.PointZR[2] = reinforcementBars4.PointZR[2];
								int slotIndex = BeamBarWidthLayout.ClaimSlot(slotDiameters, slotUsed, reinforcementBars4.Diameter);
								if (slotIndex < 0 || slotIndex >= slotY.Length)
								{
									slotIndex = 0;
								}
								reinforcementBarsD.PointYR[1] = (slotY.Length > 0 ? slotY[slotIndex] : defaultBarY);
								reinforcementBarsD.PointYR[2] = reinforcementBarsD.PointYR[1];
								ReinforcementBarD[ReinforcementBarNumberD] = reinforcementBarsD;
							}
						}
					}
				}
				supportX += BeamLength[i];
			}
			// Skin bars are added before the clamp, which also handles Kind 3 groups.
			AddSkinReinforcementBars();
			if (MergeUpper == 1 || MergeLower == 1 || MergeMiddle == 1)
			{
				damg();
			}
			// The clamp and the skin snap run before AutoReinforcement1 and before any hooks. The
			// hook pass then acts only on groups that still have two points.
			ClampOutsideLongitudinalBarEnds();
			SnapSkinEndsToEndCover();
			AutoReinforcement1();
			PostDetailLengthChecks();
			if (ApplyEndHooks == 1)
			{
				ApplyEndHooksToLongitudinalBars();
			}
			if (ApplyBentUpBars == 1)
			{
				AddBentUpBarsNearSupports();
			}
			// AutoReinforcement1 runs a second time only when hooks or bent-up bars were
			// requested. The skin ends are snapped again after that.
			if (ApplyEndHooks == 1 || ApplyBentUpBars == 1)
			{
				AutoReinforcement1();
			}
			SnapSkinEndsToEndCover();
			NudgeLongBarsOffActualStirrupLegs();
		}

		/// <summary>
		/// Keeps the end cover at the two outer beam ends.
		/// </summary>
		private void ClampOutsideLongitudinalBarEnds()
		{
			// With no spans there are no beam ends to clamp against.
			if (Spans < 1)
			{
				return;
			}
			// The x origin is the first support's centerline, so the last support's centerline is
			// at totalLength.
			double totalLength = 0.0;
			for (int j = 1; j <= Spans; j++)
			{
				totalLength += BeamLength[j];
			}
			// A cover of 0 or less falls back to 0.025. The left end uses span 1's top cover and
			// the right end uses span Spans' top cover.
			double leftCover = SpanCoverTop[1] > 0.0 ? SpanCoverTop[1] : 0.025;
			double rightCover = SpanCoverTop[Spans] > 0.0 ? SpanCoverTop[Spans] : 0.025;
			// Worked example: support widths 0.4, cover 0.03 and total 12 give minX = -0.17 and
			// maxX = 12.17.
			double minX = -SupportWeidth[1] / 2.0 + leftCover;
			double maxX = totalLength + SupportWeidth[Spans + 1] / 2.0 - rightCover;
			// When the allowed range is no wider than 0.05, no bar is changed.
			if (maxX <= minX + 0.05)
			{
				return;
			}
			double maxHeight = SpanHeight[1];
			for (int m = 2; m <= Spans; m++)
			{
				if (SpanHeight[m] > maxHeight)
				{
					maxHeight = SpanHeight[m];
				}
			}
			// lb is span 1's top cover with the same fallback. It limits the room for bottom
			// groups, while bottomCover and the tallest span limit the room for top groups.
			double lb = SpanCoverTop[1] > 0.0 ? SpanCoverTop[1] : 0.025;
			double bottomCover = SpanCoverBottom[1] > 0.0 ? SpanCoverBottom[1] : 0.025;
			for (int i = 1; i <= ReinforcementBarNumber; i++)
			{
				if (ReinforcementBar[i] == null)
				{
					continue;
				}
				int kind = ReinforcementBar[i].Kind;
				// Only Kinds 1, 2 and 3 are clamped; any other group is left as it is.
				if (kind != 1 && kind != 2 && kind != 3)
				{
					continue;
				}
				bool changed = false;
				// Two-point top and bottom groups are handed to ClampOutsideEndsToHooks90 with the
				// room for a hook leg. For a top group with maxHeight 0.6, bottomCover 0.04 and z
				// 0.05, the room is 0.6 - 0.04 - 0.05 - 0.01 = 0.50, never less than 0.05.
				if (kind != 3 && ReinforcementBar[i].PointNumbers == 2)
				{
					double barZ = ReinforcementBar[i].PointZR[1];
					double cGroupRel;
					if (kind == 1)
					{
						cGroupRel = Math.Max(0.05, maxHeight - bottomCover - barZ - 0.01);
					}
					else
					{
						cGroupRel = Math.Max(0.05, barZ - lb - 0.01);
					}
					// A false result leaves nothing to copy, so the group's member bars are not
					// touched.
					if (!BeamBentBarGeometry.ClampOutsideEndsToHooks90(ReinforcementBar[i], minX, maxX, cGroupRel))
					{
						continue;
					}
				}
				else
				{
					// Kind 3 groups and groups with more points have each point's x pulled into
					// the range; points 1 and 2 are always read. Part lengths are refreshed only
					// if some point moved.
					int pts = Math.Max(2, ReinforcementBar[i].PointNumbers);
					for (int j2 = 1; j2 <= pts; j2++)
					{
						double x = ReinforcementBar[i].PointXR[j2];
						if (x < minX)
						{
							ReinforcementBar[i].PointXR[j2] = minX;
							changed = true;
						}
						else if (x > maxX)
						{
							ReinforcementBar[i].PointXR[j2] = maxX;
							changed = true;
						}
					}
					if (!changed)
					{
						continue;
					}
					BeamBentBarGeometry.FillPartLengths(ReinforcementBar[i]);
				}
				// The group's new polyline is copied to every member bar whose InGroup is i. Each
				// member keeps its own section position from PointYR[1].
				for (int k = 1; k <= ReinforcementBarNumberD; k++)
				{
					if (ReinforcementBarD[k] == null || ReinforcementBarD[k].InGroup != i)
					{
						continue;
					}
					double keptY = ReinforcementBarD[k].PointYR[1];
					BeamBentBarGeometry.CopyPolylineToBarD(ReinforcementBar[i], ReinforcementBarD[k], keptY);
				}
			}
		}

		/// <summary>
		/// Replaces straight longitudinal bar ends with 90° hooks.
		/// Skin bars are not modified.
		/// </summary>
		private void ApplyEndHooksToLongitudinalBars()
		{
			// Scans every group. Only Kinds 1 and 2 with exactly two points are hooked, so groups
			// already holding more points are left as they are.
			for (int i = 1; i <= ReinforcementBarNumber; i++)
			{
				if (ReinforcementBar[i] == null)
				{
					continue;
				}
				int kind = ReinforcementBar[i].Kind;
				if (kind != 1 && kind != 2)
				{
					continue;
				}
				if (ReinforcementBar[i].PointNumbers != 2)
				{
					continue;
				}
				// The hook length depends only on the group's diameter.
				double hookL = BeamBentBarGeometry.HookLengthM(ReinforcementBar[i].Diameter);
				BeamBentBarGeometry.ApplyEndHooks90(ReinforcementBar[i], hookL);
				// Member bars get the hooked polyline in the same way as in the clamp, keeping
				// their own section Y.
				for (int k = 1; k <= ReinforcementBarNumberD; k++)
				{
					if (ReinforcementBarD[k] == null || ReinforcementBarD[k].InGroup != i)
					{
						continue;
					}
					double keptY = ReinforcementBarD[k].PointYR[1];
					BeamBentBarGeometry.CopyPolylineToBarD(ReinforcementBar[i], ReinforcementBarD[k], keptY);
				}
			}
		}

		/// <summary>
		/// Gives the shear carried by bent-up bars at one end of a span. bentStationLeft picks
		/// support span, otherwise support span + 1. Returns 0 when bent-up bars are off, the
		/// parameters are disabled, or that support is a beam end, because only supports 2 to Spans
		/// have spans on both sides.
		/// </summary>
		private double EstimateBentUpVbKN(int span, bool bentStationLeft)
		{
			if (ApplyBentUpBars != 1)
			{
				return 0.0;
			}
			AmsLiveBeamBentUpParams par = ColumnDesignCodePack.FromGlobals().ToBentUpParams();
			if (!par.Enabled)
			{
				return 0.0;
			}
			int supportJ;
			if (bentStationLeft)
			{
				supportJ = span;
			}
			else
			{
				supportJ = span + 1;
			}
			if (supportJ < 2 || supportJ > Spans)
			{
				return 0.0;
			}
			int spL = supportJ - 1;
			int spR = supportJ;
			// The default is 2 bars of 12. Otherwise the first bottom group of the span left of
			// the support is used, then that of the right span; the count is held between 1 and 2,
			// and a diameter of 0 or less becomes 12.
			int nBars = 2;
			double dia = 12.0;
			if (spL >= 1 && BarsSpDnGR[spL] >= 1)
			{
				nBars = Math.Max(1, BarsSpDnNo[spL, 1]);
				dia = BarsSpDnD[spL, 1] > 0 ? BarsSpDnD[spL, 1] : 12;
				if (nBars > 2)
				{
					nBars = 2;
				}
			}
			else if (spR >= 1 && spR <= Spans && BarsSpDnGR[spR] >= 1)
			{
				nBars = Math.Max(1, BarsSpDnNo[spR, 1]);
				dia = BarsSpDnD[spR, 1] > 0 ? BarsSpDnD[spR, 1] : 12;
				if (nBars > 2)
				{
					nBars = 2;
				}
			}
			AmsLiveBeamBentUpShear.EstimateAutoBentUp(nBars, dia, out var vsPch, out var abEff);
			// fy stays 400 and fc stays 25 unless the material store returns a value above 1.
			double fy = 400.0;
			StructuralMaterial steel;
			if (MaterialStoreAccess.TryGetMaterial(FrameConcreteDesignModel.SteelMaterialID, out steel) && steel != null)
			{
				if (steel.MinYeildFy > 1.0)
				{
					fy = steel.MinYeildFy;
				}
			}
			double fc = 25.0;
			StructuralMaterial conc;
			if (MaterialStoreAccess.TryGetMaterial(FrameConcreteDesignModel.ConcreteMaterial, out conc) && conc != null)
			{
				if (conc.fc > 1.0)
				{
					fc = conc.fc;
				}
			}
			// The section comes from FrameConcreteDesignModel, not from the per-span arrays, so
			// the chosen span affects only the support and the bars. Values below 1 fall back to a
			// width of 300, a height of 500 and a cover of 50.
			double b = FrameConcreteDesignModel.WidthRec;
			double h = FrameConcreteDesignModel.HeightRec;
			double covTop = FrameConcreteDesignModel.CoverTop;
			if (b < 1.0)
			{
				b = 300.0;
			}

			if (h < 1.0)
			{
				h = 500.0;
			}

			if (covTop < 1.0)
			{
				covTop = 50.0;
			}

			// For example, 500 - 50 gives d = 450. If the cover leaves less than 1, d becomes 0.9
			// × h, which is also 450 for h = 500.
			double d = h - covTop;
			if (d < 1.0)
			{
				d = h * 0.9;
			}

			string sec = FrameConcreteDesignModel.SEC ?? "";
			// For T and L sections the width is the mean of TW and TWB; for example, 250 and 350
			// give 300.
			if ((sec == "T" || sec == "L") && FrameConcreteDesignModel.TW + FrameConcreteDesignModel.TWB > 1.0)
			{
				b = (FrameConcreteDesignModel.TW + FrameConcreteDesignModel.TWB) / 2.0;
			}
			else if (sec == "I" || sec == "W" || sec == "C" || sec == "B" || sec == "CR" || sec == "P")
			{
				// The listed shapes take their web width from DesignWebWidthMm, kept only when
				// above 1. Any other section code keeps the width set above.
				AmsLiveBeamShearInput sin = new AmsLiveBeamShearInput
				{
					SectionType = sec,
					WidthMm = b,
					HeightMm = h,
					TwMm = FrameConcreteDesignModel.TW,
					TwbMm = FrameConcreteDesignModel.TWB,
					BfMm = FrameConcreteDesignModel.BF,
					TfMm = FrameConcreteDesignModel.TF,
					BfbMm = FrameConcreteDesignModel.BFB,
					TfbMm = FrameConcreteDesignModel.TFB
				};
				double bw = AmsLiveBeamRc.DesignWebWidthMm(sin);
				if (bw > 1.0)
				{
					b = bw;
				}
			}

			// The bar estimate, materials, parameters and section width and depth all feed the
			// final shear value.
			return AmsLiveBeamBentUpShear.ComputeVbKN(vsPch, fy, abEff, par, fc, b, d);
		}
	}
}
