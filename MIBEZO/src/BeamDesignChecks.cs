/*
 * Runs strength, spacing, cover, stirrup and serviceability checks for one span at a time against
 * the live state of BeamDesignerForm, whose per-span arrays are read from index 1. EvaluateSpan
 * gathers required and provided steel areas, covers and bar counts, and sets one
 * BeamDesignCheckFlags bit per failed check. It then calls AppendServiceability, which hands
 * deflection and crack inputs to AmsLiveBeamServiceability under the active design code.
 * EvaluateAll runs EvaluateSpan for every span, and CountFailedSpans tallies the results.
 */
using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Evaluates common RC beam checks per loaded span (Designer live state).</summary>
    public static class BeamDesignChecks
    {
        /// <summary>
        /// Floor in cm for the minimum clear gap; a larger bar diameter raises it.
        /// </summary>
        public const double DefaultMinClearSpacingCm = 2.5;

        public static BeamDesignCheckResult EvaluateSpan(BeamDesignerForm d, int span)
        {
            var r = new BeamDesignCheckResult { Span = span };
            // An out-of-range span or a null form returns a result with no flags set, which reads
            // as Passed.
            if (d == null || span < 1 || span > d.Spans) return r;

            // Values from the moment arrays are compared directly with provided areas in mm², so
            // they act as required steel areas; a negative value fails the check outright.
            r.AsReqTop = Safe(d.MomentUpSp, span);
            r.AsReqBot = Safe(d.MomentDnSp, span);
            r.ShearReq = Safe(d.ShearSp, span);
            r.AsProvTop = ProvidedAs(d.BarsSpUpGR, d.BarsSpUpNo, d.BarsSpUpD, span);
            r.AsProvBot = ProvidedAs(d.BarsSpDnGR, d.BarsSpDnNo, d.BarsSpDnD, span);

            // The 0.5 mm² slack absorbs the rounding of ProvidedAs to whole mm².
            if (r.AsReqTop < 0d || r.AsProvTop + 0.5 < r.AsReqTop)
                r.Flags |= BeamDesignCheckFlags.AsTopFail;
            if (r.AsReqBot < 0d || r.AsProvBot + 0.5 < r.AsReqBot)
                r.Flags |= BeamDesignCheckFlags.AsBotFail;
            if (r.ShearReq < 0d)
                r.Flags |= BeamDesignCheckFlags.ShearFail;

            double leftM = Safe(d.SpanCoverLeft, span);
            double rightM = Safe(d.SpanCoverRight, span);
            double topM = Safe(d.SpanCoverTop, span);
            double botM = Safe(d.SpanCoverBottom, span);
            r.CoverTopCm = topM * 100d;
            r.CoverBotCm = botM * 100d;
            r.CoverSideCm = Math.Min(leftM, rightM) * 100d;
            // A zero or negative cover on any face fails the cover check.
            if (topM <= 0d || botM <= 0d || leftM <= 0d || rightM <= 0d)
                r.Flags |= BeamDesignCheckFlags.CoverFail;

            double widthM = Safe(d.SpanWidth, span);
            // The bar row shares the width between the side covers, which is passed to the
            // packer's spacing formula as the centre-to-centre extent.
            double clearWidthM = widthM - leftM - rightM;
            if (clearWidthM < 0d) clearWidthM = 0d;

            int nTop = CountBars(d.BarsSpUpGR, d.BarsSpUpNo, span);
            int nBot = CountBars(d.BarsSpDnGR, d.BarsSpDnNo, span);
            double dTop = MaxBarDiam(d.BarsSpUpGR, d.BarsSpUpD, span);
            double dBot = MaxBarDiam(d.BarsSpDnGR, d.BarsSpDnD, span);
            double dMax = Math.Max(dTop, dBot);
            // The minimum gap is the larger of 2.5 cm and the largest bar diameter in either
            // layer; for example, a 28 mm bar gives 2.8 cm.
            r.MinClearSpacingCm = Math.Max(DefaultMinClearSpacingCm, dMax / 10d);

            r.ClearSpacingTopCm = ClearSpacingCm(clearWidthM, nTop, dTop);
            r.ClearSpacingBotCm = ClearSpacingCm(clearWidthM, nBot, dBot);

            // Rows of one bar are never flagged; the 1e-6 slack absorbs rounding.
            if (nTop > 1 && r.ClearSpacingTopCm + 1e-6 < r.MinClearSpacingCm)
                r.Flags |= BeamDesignCheckFlags.SpacingTopFail;
            if (nBot > 1 && r.ClearSpacingBotCm + 1e-6 < r.MinClearSpacingCm)
                r.Flags |= BeamDesignCheckFlags.SpacingBotFail;

            r.StirrupSpacingCm = MinStirrupSpacingCm(d.ShearBarsSpGR, d.ShearBarsSpDis, span);
            double dimY = Safe(d.SpanHeight, span) * 100d;
            // Maximum stirrup spacing is half the section height, held between 10 and 30 cm; for
            // example, a 0.5 m height gives 25 cm.
            r.MaxStirrupSpacingCm = Math.Min(30d, Math.Max(10d, dimY / 2d));

            // Checked only when shear demand is positive and at least one group has a positive
            // spacing, with 0.1 cm slack.
            if (r.ShearReq > 0d && r.StirrupSpacingCm > 0d && r.StirrupSpacingCm > r.MaxStirrupSpacingCm + 0.1)
                r.Flags |= BeamDesignCheckFlags.StirrupSpacingFail;

            AppendServiceability(d, span, r, nBot, dBot);

            return r;
        }

        static void AppendServiceability(BeamDesignerForm d, int span, BeamDesignCheckResult r, int countBot, double barDiamMm)
        {
            // The larger absolute design moment, positive or negative, drives both serviceability
            // checks.
            double mNum = Math.Max(Math.Abs(Safe(d.DesignMPosSp, span)), Math.Abs(Safe(d.DesignMNegSp, span)));
            double h = Safe(d.SpanHeight, span) * 1000d;
            double widthMm = Safe(d.SpanWidth, span) * 1000d;
            double coverMm = Safe(d.SpanCoverBottom, span) * 1000d;
            double spanMm = Safe(d.BeamLength, span) * 1000d;
            // Tension and compression steel each use the larger of provided and required area,
            // clamped to zero.
            double asBot = Math.Max(r.AsProvBot, r.AsReqBot);
            double asComp = Math.Max(r.AsProvTop, r.AsReqTop);
            if (asBot < 0d) asBot = 0d;
            if (asComp < 0d) asComp = 0d;

            double fc = 0d;
            // fy is fixed at 400 MPa; fc stays 0 unless both the span's section and its material
            // are found.
            double fy = 400d;
            int sec = 0;
            if (d.SpanSection != null && span >= 0 && span < d.SpanSection.Length)
                sec = d.SpanSection[span];
            StructuralSection ss;
            if (SectionStoreAccess.TryGetSection(sec, out ss) && ss != null)
            {
                StructuralMaterial mat;
                if (MaterialStoreAccess.TryGetMaterial(ss.Material, out mat) && mat != null)
                    fc = mat.fc;
            }

            // Deflection is computed only with a positive moment, span, height and width and an fc
            // above 1 MPa, so a missing material skips it.
            if (mNum > 0d && spanMm > 50d && h > 50d && fc > 1d && widthMm > 20d)
            {
                var defIn = new AmsLiveBeamDeflectionInput
                {
                    SpanMm = spanMm,
                    MomentKNm = mNum,
                    HeightMm = h,
                    WidthMm = widthMm,
                    CoverBotMm = coverMm,
                    AsBotMm2 = asBot,
                    AsCompMm2 = asComp,
                    FcMPa = fc,
                    FyMPa = fy,
                    EsMPa = 200000d,
                    LimitRatio = 250d
                };
                AmsLiveBeamDeflectionResult defOut = AmsLiveBeamServiceability.DeflectionForCode(BeamRcCodeBridge.ActiveKind, defIn);
                if (defOut.Computed)
                {
                    // The long-term limit is used when the service reports one, otherwise the
                    // basic limit. The check fails on the service's own verdict or when long-term
                    // deflection exceeds that limit.
                    double limitEval = defOut.LongTermLimitMm > 0d ? defOut.LongTermLimitMm : defOut.LimitMm;
                    bool defPass = defOut.DeltaLongTermMm <= limitEval + 1e-6;
                    if (!defOut.Ok || !defPass)
                        r.Flags |= BeamDesignCheckFlags.DeflectionFail;
                }
            }

            // The crack check is not gated on fc; missing cover and bar size fall back to 40 mm
            // and 14 mm.
            if (mNum > 0d && asBot > 0d && h > 50d)
            {
                var crIn = new AmsLiveBeamCrackInput
                {
                    WidthMm = widthMm,
                    CoverBotMm = coverMm > 0d ? coverMm : 40d,
                    AsBotMm2 = asBot,
                    BarDiamMm = barDiamMm > 1d ? barDiamMm : 14d,
                    BarCount = countBot,
                    MomentKNm = mNum,
                    HeightMm = h,
                    FyMPa = fy,
                    EsMPa = 200000d,
                    FcMPa = fc,
                    WmaxMm = 0.3
                };
                AmsLiveBeamCrackResult crOut = AmsLiveBeamServiceability.CrackForCode(BeamRcCodeBridge.ActiveKind, crIn);
                if (crOut.Computed && !crOut.Ok)
                    r.Flags |= BeamDesignCheckFlags.CrackFail;
            }
        }

        public static BeamDesignCheckResult[] EvaluateAll(BeamDesignerForm d)
        {
            // Slot 0 stays null so results line up with 1-based span numbers.
            if (d == null || d.Spans < 1) return new BeamDesignCheckResult[0];
            var arr = new BeamDesignCheckResult[d.Spans + 1];
            for (int s = 1; s <= d.Spans; s++)
                arr[s] = EvaluateSpan(d, s);
            return arr;
        }

        public static int CountFailedSpans(BeamDesignCheckResult[] all)
        {
            if (all == null) return 0;
            int n = 0;
            // Starts at 1 and skips nulls, matching the layout from EvaluateAll.
            for (int s = 1; s < all.Length; s++)
            {
                if (all[s] != null && !all[s].Passed) n++;
            }
            return n;
        }

        static double ClearSpacingCm(double clearWidthM, int barCount, double diameterMm)
        {
            // One or no bars return the large sentinel unscaled; only real gaps are converted from
            // m to cm.
            if (barCount <= 1) return 10000d;
            double d = BeamAutoBarPacker.ClearSpacingM(clearWidthM, barCount, diameterMm);
            return d * 100d;
        }

        /// <summary>
        /// Sums bar counts over the groups in use, stopping at the column count of the array.
        /// </summary>
        static int CountBars(int[] groups, int[,] numbers, int span)
        {
            if (groups == null || numbers == null || span < 0 || span >= groups.Length) return 0;
            int n = 0;
            int gCount = groups[span];
            for (int c = 1; c <= gCount; c++)
            {
                if (c >= numbers.GetLength(1)) break;
                n += numbers[span, c];
            }
            return n;
        }

        static double MaxBarDiam(int[] groups, int[,] diams, int span)
        {
            if (groups == null || diams == null || span < 0 || span >= groups.Length) return 0d;
            double m = 0d;
            int gCount = groups[span];
            for (int c = 1; c <= gCount; c++)
            {
                if (c >= diams.GetLength(1)) break;
                if (diams[span, c] > m) m = diams[span, c];
            }
            return m;
        }

        /// <summary>
        /// Sum of n·π·d²/4 over the groups, rounded to whole mm²; for example, 3Ø16 gives 603.
        /// </summary>
        public static double ProvidedAs(int[] groups, int[,] numbers, int[,] diams, int index)
        {
            if (groups == null || numbers == null || diams == null) return 0d;
            if (index < 0 || index >= groups.Length) return 0d;
            double asSum = 0d;
            int gCount = groups[index];
            for (int c = 1; c <= gCount; c++)
            {
                if (c >= numbers.GetLength(1) || c >= diams.GetLength(1)) break;
                double d = diams[index, c];
                double n = numbers[index, c];
                asSum += n * Math.PI * d * d / 4d;
            }
            return Math.Round(asSum, 0);
        }

        public static double ProvidedStirrupSpacingCm(int[] groups, int[,] spacing, int index)
        {
            return MinStirrupSpacingCm(groups, spacing, index);
        }

        /// <summary>
        /// Smallest positive spacing among the groups, so the densest zone is reported. Returns 0
        /// when no spacing is set, which turns off the stirrup check.
        /// </summary>
        static double MinStirrupSpacingCm(int[] groups, int[,] spacing, int span)
        {
            if (groups == null || spacing == null || span < 0 || span >= groups.Length) return 0d;
            int gCount = groups[span];
            double minP = 0d;
            for (int c = 1; c <= gCount; c++)
            {
                if (c >= spacing.GetLength(1)) break;
                int p = spacing[span, c];
                if (p <= 0) continue;
                if (minP <= 0d || p < minP) minP = p;
            }
            return minP;
        }

        /// <summary>
        /// A null array or an out-of-range index reads as 0, which the callers treat as missing
        /// data.
        /// </summary>
        static double Safe(double[] arr, int index)
        {
            if (arr == null || index < 0 || index >= arr.Length) return 0d;
            return arr[index];
        }
    }
}
