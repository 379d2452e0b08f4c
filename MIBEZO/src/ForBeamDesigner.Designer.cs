using System;

namespace MIBEZO
{
    partial class ForBeamDesigner
    {
        /// <summary>
        /// Max+/min- M3 and largest |value| of M2 and axial force at each (beam, station) over all design load
        /// combinations.
        /// </summary>
        public void LoadAdvancedForceEnvelope()
        {
            DesignFromExtremes = false;
            ResultValue3MinDesign = null;
            BeamDesignEngine.EnsureDesignCombinationList();
            int nLoadCombos = FrameConcreteDesignModel.DesignLoadsCombinationNumber;
            int pat0 = SelectedLoadPattern;
            int cmb0 = SelectedLoadCompination;
            int modeSwitches = PatternOrCompination;

            if (nLoadCombos < 1)
            {
                // No design combination list: fall back to one solve in combination mode.
                PatternOrCompination = 2;
                CalculateValues();
                PatternOrCompination = modeSwitches;
                return;
            }

            double[,] max3,
                min3;
            // Largest |value| per station.
            double[,] max2,
                max6;
            max3 = null;
            min3 = null;
            max2 = null;
            max6 = null;
            for (int c = 1; c <= nLoadCombos; c++)
            {
                int ci = FrameConcreteDesignModel.DesignLoadsCombination[c];
                if (ci < 1)
                    continue;
                PatternOrCompination = 2;
                SelectedLoadPattern = 0;
                SelectedLoadCompination = ci - 1;
                try
                {
                    CalculateValues();
                }
                catch
                {
                    continue;
                }
                if (ResultValue3D == null)
                    continue;
                if (max3 == null)
                {
                    max3 = (double[,])ResultValue3D.Clone();
                    min3 = (double[,])ResultValue3D.Clone();
                    max2 = CloneMatrix(ResultValue2D);
                    max6 = CloneMatrix(ResultValue6D);
                }
                else
                {
                    MergeMatrixMax(max3, ResultValue3D);
                    MergeMatrixMin(min3, ResultValue3D);
                    MergeMatrixAbs(max2, ResultValue2D);
                    MergeMatrixAbs(max6, ResultValue6D);
                }
            }

            SelectedLoadPattern = pat0;
            SelectedLoadCompination = cmb0;
            PatternOrCompination = modeSwitches;

            if (max3 == null)
                return;
            ResultValue3D = max3;
            ResultValue3MinDesign = min3;
            if (max2 != null)
                ResultValue2D = max2;
            if (max6 != null)
                ResultValue6D = max6;
            DesignFromExtremes = true;
        }

        /// <summary>Widens the positive/negative M3 range with the value at a station (and the minimum envelope when designing from extremes).</summary>
        private void ReadZoneMoment(int beam, int station, ref double positive, ref double negative)
        {
            double m = MomentSample(ResultValue3D, beam, station);
            if (m > positive) positive = m;
            if (m < negative) negative = m;
            if (!DesignFromExtremes)
                return;
            double m2 = MomentSample(ResultValue3MinDesign, beam, station);
            if (m2 > positive) positive = m2;
            if (m2 < negative) negative = m2;
        }

        // Safe 0-based (beam, station) read; 0 outside the matrix.
        private static double MomentSample(double[,] src, int beam, int station)
        {
            if (src == null || beam < 0 || station < 0)
                return 0.0;
            if (beam >= src.GetLength(0) || station >= src.GetLength(1))
                return 0.0;
            return src[beam, station];
        }

        /// <summary>Required top/bottom flexural As for a station moment; keeps the larger (or -1 once any value fails) unless replacing.</summary>
        private static void KeepStationFlexure(double momentKn, string sec, ref double top, ref double bot, bool replace)
        {
            FrameConcreteDesignModel.M30 = momentKn;
            FrameConcreteDesignModel.FindReinforcementBeams(Myglobals.ItIsStripDesigner == 1 ? 2 : 1, sec);
            double t = FrameConcreteDesignModel.ReinforcementAmount1;
            double f = FrameConcreteDesignModel.ReinforcementAmount2;
            if (replace)
            {
                top = t;
                bot = f;
                return;
            }
            if (t < 0 || top < 0)
                top = -1;
            else if (t > top)
                top = t;
            if (f < 0 || bot < 0)
                bot = -1;
            else if (f > bot)
                bot = f;
        }

        private static double[,] CloneMatrix(double[,] src)
        {
            if (src == null) return null;
            int r = src.GetLength(0);
            int c = src.GetLength(1);
            double[,] dst = new double[r, c];
            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++) dst[i, j] = src[i, j];
            }
            return dst;
        }

        private static void MergeMatrixMax(double[,] dest, double[,] src)
        {
            if (dest == null || src == null) return;
            int r = Math.Min(dest.GetLength(0), src.GetLength(0));
            int c = Math.Min(dest.GetLength(1), src.GetLength(1));
            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++) if (src[i, j] > dest[i, j]) dest[i, j] = src[i, j];
            }
        }

        private static void MergeMatrixMin(double[,] dest, double[,] src)
        {
            if (dest == null || src == null) return;
            int r = Math.Min(dest.GetLength(0), src.GetLength(0));
            int c = Math.Min(dest.GetLength(1), src.GetLength(1));
            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++) if (src[i, j] < dest[i, j]) dest[i, j] = src[i, j];
            }
        }

        private static void MergeMatrixAbs(double[,] dest, double[,] src)
        {
            if (dest == null || src == null) return;
            int r = Math.Min(dest.GetLength(0), src.GetLength(0));
            int c = Math.Min(dest.GetLength(1), src.GetLength(1));
            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++) if (Math.Abs(src[i, j]) > Math.Abs(dest[i, j])) dest[i, j] = src[i, j];
            }
        }

        private void CalculateRequiredAsForActiveLoad(int jaezIndex)
        {
            if (PatternOrCompination == 4)
            {
                // Advanced mode: replace the force matrices with the envelope over all design combinations,
                // then design once. See LoadAdvancedForceEnvelope.
                LoadAdvancedForceEnvelope();
                CalculateReinforcement(jaezIndex, 0);
                PatternOrCompination = 4; // preserve Advanced mode for UI / downstream code
            }
            else if (PatternOrCompination == 3)
            {
                CalculateRequiredAsEnvelope(jaezIndex);
            }
            else
            {
                CalculateValues();
                CalculateReinforcement(jaezIndex, 0);
            }
        }

        private void CalculateRequiredAsEnvelope(int jaezIndex)
        {
            BeamDesignEngine.EnsureDesignCombinationList();
            int n = FrameConcreteDesignModel.DesignLoadsCombinationNumber;
            if (n < 1)
            {
                PatternOrCompination = 2;
                CalculateValues();
                CalculateReinforcement(jaezIndex, 0);
                PatternOrCompination = 3;
                return;
            }
            ForBeamDesigner envelope = null;
            int pat0 = SelectedLoadPattern;
            int cmb0 = SelectedLoadCompination;
            for (int c = 1; c <= n; c++)
            {
                int ci = FrameConcreteDesignModel.DesignLoadsCombination[c];
                if (ci < 1)
                    continue;
                PatternOrCompination = 2;
                SelectedLoadPattern = 0;
                SelectedLoadCompination = ci - 1;
                try
                {
                    CalculateValues();
                    CalculateReinforcement(jaezIndex, 0);
                }
                catch
                {
                    continue;
                }

                if (envelope == null)
                {
                    envelope = new ForBeamDesigner();
                    CopyRequiredDesignResultsTo(envelope);
                }
                else
                {
                    var patch = new ForBeamDesigner();
                    CopyRequiredDesignResultsTo(patch);
                    BeamDesignEngine.MergeDesignEnvelope(envelope, patch);
                }
            }

            SelectedLoadPattern = pat0;
            SelectedLoadCompination = cmb0;
            PatternOrCompination = 3;
            if (envelope != null)
                envelope.CopyRequiredDesignResultsTo(this);
        }

        public void CopyRequiredDesignResultsTo(ForBeamDesigner dest)
        {
            if (dest == null) return;
            dest.MomentUpSu = CloneArr(MomentUpSu);
            dest.MomentDnSu = CloneArr(MomentDnSu);
            dest.MomentUpSp = CloneArr(MomentUpSp);
            dest.MomentDnSp = CloneArr(MomentDnSp);
            dest.ShearSuL = CloneArr(ShearSuL);
            dest.ShearSuR = CloneArr(ShearSuR);
            dest.ShearSp = CloneArr(ShearSp);
            dest.ShearSuLVal = CloneArr(ShearSuLVal);
            dest.ShearSuRVal = CloneArr(ShearSuRVal);
            dest.ShearSpVal = CloneArr(ShearSpVal);
            dest.TorsionSuLVal = CloneArr(TorsionSuLVal);
            dest.TorsionSuRVal = CloneArr(TorsionSuRVal);
            dest.TorsionSpVal = CloneArr(TorsionSpVal);
            dest.TorsionAlSuL = CloneArr(TorsionAlSuL);
            dest.TorsionAlSuR = CloneArr(TorsionAlSuR);
            dest.TorsionAlSp = CloneArr(TorsionAlSp);
            dest.DesignMPosSp = CloneArr(DesignMPosSp);
            dest.DesignMNegSp = CloneArr(DesignMNegSp);
            dest.DesignMPosSu = CloneArr(DesignMPosSu);
            dest.DesignMNegSu = CloneArr(DesignMNegSu);
            dest.Spans = Spans;
        }

        private static double[] CloneArr(double[] src)
        {
            if (src == null) return null;
            return (double[])src.Clone();
        }

        /// <summary>
        /// Packs the longitudinal bars of every span and support face from the required moments and sizes the
        /// shear stirrups (by diameter or by spacing) from the shear values. Non-fatal problems are collected
        /// in AutoDesignWarnings.
        /// </summary>
        public void CalculateReinforcementBars()
        {
            if (AutoDesignWarnings == null)
                AutoDesignWarnings = new System.Collections.Generic.List<string>();
            AutoDesignWarnings.Clear();
            int[] Cstm = BeamAutoBarPacker.DefaultCatalogMm;

            int diameter = 0;
            int numbet = 1;                 //Bar kind written to every Ki cell

            double arae = Math.PI * Math.Pow((double)StirrupsDiameter, 2.0) / 4.0 * 2.0;
            double bot = 0.0;
            int RevalD = 0;
            bool padMinTo15Area = AchieveMinimum == 1;
            double minClearCmSpan = MinimumDistance > 0 ? MinimumDistance : 2.5;

            for (int val = 1; val <= Spans; val++)
            {
                if (AutoStirrups == 1) StirrupsNumberget = (int)Math.Ceiling((double)SpanWidth[val] / 0.3);
                if (RefreshLongitudinal == 1)
                {
                    double spanClearW = ClearWidthForLongBars(SpanWidth[val], SpanCoverLeft[val], SpanCoverRight[val],
                        StirrupDiameterMForSpan(val), MaxLongDiamMForSpan(val));
                    if (spanClearW < 0d) spanClearW = 0d;
                    bot = MomentUpSp[val];
                    if (Achieve15 == 1 && bot >= 0.0 && bot < 0.15 * MomentDnSp[val])
                        bot = 0.15 * MomentDnSp[val];
                    PackSpanFace(bot, spanClearW, minClearCmSpan, padMinTo15Area,
                        ExistingLongBarCount(upper: true), (UpperExist == 1) ? UpperDiameter : 0,
                        BarsSpUpGR, BarsSpUpNo, BarsSpUpD, BarsSpUpKi, val, numbet, $"Span {val} top");

                    bot = MomentDnSp[val];
                    if (Achieve15 == 1 && bot >= 0.0 && bot < 0.15 * MomentUpSp[val])
                        bot = 0.15 * MomentUpSp[val];
                    PackSpanFace(bot, spanClearW, minClearCmSpan, padMinTo15Area,
                        ExistingLongBarCount(upper: false), (LowerExist == 1) ? LowerDiameter : 0,
                        BarsSpDnGR, BarsSpDnNo, BarsSpDnD, BarsSpDnKi, val, numbet, $"Span {val} bot");
                }
                if (RefreshShear != 1) continue;
                // Tension cover for shear follows the span's design moments.
                FrameConcreteDesignModel.SetShearTensionCover(DesignMPosSp[val], DesignMNegSp[val]);

                if (ShearSpVal[val] != 0.0)
                {
                    RevalD = 1;
                    if (ChangeDiameter == 1)
                    {
                        double value13 = ShearSpVal[val];
                        FrameConcreteDesignModel.P = value13 / 1000.0;
                        FrameConcreteDesignModel.FindReinforcementBeamsShear(StirrupsStep * 10);
                        double need = Math.Round(FrameConcreteDesignModel.ReinforcementAmount, 0);
                        diameter = 0;
                        for (int i = 1; i <= 12; i++)
                        {
                            arae = Math.PI * Math.Pow((double)Cstm[i], 2.0) / 4.0 * 2.0;
                            if (arae * (double)StirrupsNumberget >= need) { diameter = Cstm[i]; break; }
                        }
                        if (diameter == 0) AutoDesignWarnings.Add($"Span {val} mid shear: no stirrup Ø fits");
                        ShearBarsSpGR[val] = RevalD;
                        ShearBarsSpNo[val, RevalD] = StirrupsNumberget;
                        ShearBarsSpD[val, RevalD] = diameter;
                        ShearBarsSpKi[val, RevalD] = numbet;
                        ShearBarsSpDis[val, RevalD] = StirrupsStep;
                    }
                    else
                    {
                        double value14 = ShearSpVal[val];
                        FrameConcreteDesignModel.P = value14 / 1000.0;
                        int diameter3 = 0;
                        int maxSpanStepCm = ResolveMaxStepCm(val);
                        for (int i = maxSpanStepCm; i >= 1; i--)
                        {
                            FrameConcreteDesignModel.FindReinforcementBeamsShear(i * 10);
                            double value16 = Math.Round(FrameConcreteDesignModel.ReinforcementAmount, 0);
                            if (arae * (double)StirrupsNumberget >= value16)
                            {
                                diameter3 = i;
                                if (RotateValue == 1 && diameter3 > 5)
                                    diameter3 = (int)(Math.Floor((double)diameter3 / 5.0) * 5.0);
                                break;
                            }
                        }
                        if (diameter3 == 0) AutoDesignWarnings.Add($"Span {val} mid shear: no stirrup spacing fits");
                        ShearBarsSpGR[val] = RevalD;
                        ShearBarsSpNo[val, RevalD] = StirrupsNumberget;
                        ShearBarsSpD[val, RevalD] = StirrupsDiameter;
                        ShearBarsSpKi[val, RevalD] = numbet;
                        ShearBarsSpDis[val, RevalD] = diameter3;
                    }
                }
            }
            // Supports: Spans + 1 lines, including both ends.
            for (int spp = 1; spp <= Spans + 1; spp++)
            {
                // The support's own stirrup legs, as for a span, also when only shear is refreshed.
                if (AutoStirrups == 1) StirrupsNumberget = StirrupLegsAtSupport(spp);
                if (RefreshLongitudinal == 1)
                {
                    double supClearW = ClearWidthAtSupport(spp);

                    bot = MomentUpSu[spp];
                    if (Achieve15 == 1 && bot >= 0.0 && bot < 0.15 * MomentDnSu[spp])
                        bot = 0.15 * MomentDnSu[spp];
                    PackSpanFace(bot, supClearW, minClearCmSpan, padMinTo15Area,
                        ExistingLongBarCount(upper: true), (UpperExist == 1) ? UpperDiameter : 0,
                        BarsSuUpGR, BarsSuUpNo, BarsSuUpD, BarsSuUpKi, spp, numbet, $"Support {spp} top");

                    bot = MomentDnSu[spp];
                    if (Achieve15 == 1 && bot >= 0.0 && bot < 0.15 * MomentUpSu[spp])
                        bot = 0.15 * MomentUpSu[spp];
                    PackSpanFace(bot, supClearW, minClearCmSpan, padMinTo15Area,
                        ExistingLongBarCount(upper: false), (LowerExist == 1) ? LowerDiameter : 0,
                        BarsSuDnGR, BarsSuDnNo, BarsSuDnD, BarsSuDnKi, spp, numbet, $"Support {spp} bot");
                }

                if (RefreshShear != 1) continue;

                double value17;

                FrameConcreteDesignModel.SetShearTensionCover(DesignMPosSu[spp], DesignMNegSu[spp]);

                RevalD = 1;
                if (ChangeDiameter == 1)
                {
                    value17 = ShearSuLVal[spp];
                    if (value17 != 0.0)
                    {
                        FrameConcreteDesignModel.P = value17 / 1000.0;
                        FrameConcreteDesignModel.FindReinforcementBeamsShear(StirrupsStep * 10);
                        double value16 = Math.Round(FrameConcreteDesignModel.ReinforcementAmount, 0);
                        diameter = 0;
                        for (int i = 1; i <= 12; i++)
                        {
                            arae = Math.PI * Math.Pow((double)Cstm[i], 2.0) / 4.0 * 2.0;
                            if (arae * (double)StirrupsNumberget >= value16) { diameter = Cstm[i]; break; }
                        }
                        int RDr3 = StirrupsNumberget;
                        if (spp == 1) RDr3 = 0;
                        ShearBarsSuLGR[spp] = RevalD;
                        ShearBarsSuLNo[spp, RevalD] = RDr3;
                        ShearBarsSuLD[spp, RevalD] = diameter;
                        ShearBarsSuLKi[spp, RevalD] = numbet;
                        ShearBarsSuLDis[spp, RevalD] = StirrupsStep;
                    }
                    value17 = ShearSuRVal[spp];
                    if (value17 != 0.0)
                    {
                        FrameConcreteDesignModel.P = value17 / 1000.0;
                        FrameConcreteDesignModel.FindReinforcementBeamsShear(StirrupsStep * 10);
                        double value16 = Math.Round(FrameConcreteDesignModel.ReinforcementAmount, 0);
                        diameter = 0;
                        for (int i = 1; i <= 12; i++)
                        {
                            arae = Math.PI * Math.Pow((double)Cstm[i], 2.0) / 4.0 * 2.0;
                            if (arae * (double)StirrupsNumberget >= value16) { diameter = Cstm[i]; break; }
                        }
                        int RDr4 = StirrupsNumberget;
                        if (spp == Spans + 1) RDr4 = 0;      // last physical support
                        ShearBarsSuRGR[spp] = RevalD;
                        ShearBarsSuRNo[spp, RevalD] = RDr4;
                        ShearBarsSuRD[spp, RevalD] = diameter;
                        ShearBarsSuRKi[spp, RevalD] = numbet;
                        ShearBarsSuRDis[spp, RevalD] = StirrupsStep;
                    }
                }
                else
                {
                    int maxSupStepCm = ResolveMaxStepCmForSupport(spp);
                    value17 = ShearSuLVal[spp];
                    if (value17 != 0.0)
                    {
                        FrameConcreteDesignModel.P = value17 / 1000.0;
                        int diameter3 = 0;
                        for (int i = maxSupStepCm; i >= 1; i--)
                        {
                            FrameConcreteDesignModel.FindReinforcementBeamsShear(i * 10);
                            double value16 = Math.Round(FrameConcreteDesignModel.ReinforcementAmount, 0);
                            if (arae * (double)StirrupsNumberget >= value16)
                            {
                                diameter3 = i;
                                if (RotateValue == 1 && diameter3 > 5)
                                    diameter3 = (int)(Math.Floor((double)diameter3 / 5.0) * 5.0);
                                break;
                            }
                        }
                        int RDr3 = StirrupsNumberget;
                        if (spp == 1) RDr3 = 0;
                        ShearBarsSuLGR[spp] = RevalD;
                        ShearBarsSuLNo[spp, RevalD] = RDr3;
                        ShearBarsSuLD[spp, RevalD] = StirrupsDiameter;
                        ShearBarsSuLKi[spp, RevalD] = numbet;
                        ShearBarsSuLDis[spp, RevalD] = diameter3;
                    }
                    value17 = ShearSuRVal[spp];
                    if (value17 != 0.0)
                    {
                        FrameConcreteDesignModel.P = value17 / 1000.0;
                        int diameter3 = 0;
                        for (int i = maxSupStepCm; i >= 1; i--)
                        {
                            FrameConcreteDesignModel.FindReinforcementBeamsShear(i * 10);
                            double value16 = Math.Round(FrameConcreteDesignModel.ReinforcementAmount, 0);
                            if (arae * (double)StirrupsNumberget >= value16)
                            {
                                diameter3 = i;
                                if (RotateValue == 1 && diameter3 > 5)
                                    diameter3 = (int)(Math.Floor((double)diameter3 / 5.0) * 5.0);
                                break;
                            }
                        }
                        int RDr4 = StirrupsNumberget;
                        if (spp == Spans + 1) RDr4 = 0;
                        ShearBarsSuRGR[spp] = RevalD;
                        ShearBarsSuRNo[spp, RevalD] = RDr4;
                        ShearBarsSuRD[spp, RevalD] = StirrupsDiameter;
                        ShearBarsSuRKi[spp, RevalD] = numbet;
                        ShearBarsSuRDis[spp, RevalD] = diameter3;
                    }
                }
            }
        }

        /// <summary>Clear face width at a support: the smaller of the adjoining spans' clear widths.</summary>
        private double ClearWidthAtSupport(int supportIndex)
        {
            if (supportIndex == 1)
            {
                double d1 = StirrupDiameterMForSpan(1);
                double dl1 = MaxLongDiamMForSpan(1);
                return ClearWidthForLongBars(SpanWidth[1], SpanCoverLeft[1], SpanCoverRight[1], d1, dl1);
            }
            if (supportIndex == Spans + 1)
            {
                double d1 = StirrupDiameterMForSpan(Spans);
                double dl1 = MaxLongDiamMForSpan(Spans);
                return ClearWidthForLongBars(SpanWidth[Spans], SpanCoverLeft[Spans], SpanCoverRight[Spans], d1, dl1);
            }
            double dLeft = StirrupDiameterMForSpan(supportIndex);
            double dRight = StirrupDiameterMForSpan(supportIndex - 1);
            double lLeft = MaxLongDiamMForSpan(supportIndex);
            double lRight = MaxLongDiamMForSpan(supportIndex - 1);
            double wRight = ClearWidthForLongBars(SpanWidth[supportIndex],      // right span = this span in this model
                                                  SpanCoverLeft[supportIndex], SpanCoverRight[supportIndex], dLeft, lLeft);
            double wLeft = ClearWidthForLongBars(SpanWidth[supportIndex - 1],
                                                 SpanCoverLeft[supportIndex - 1], SpanCoverRight[supportIndex - 1], dRight, lRight);
            return Math.Min(wLeft, wRight);
        }

        private int ExistingLongBarCount(bool upper)
        {
            if (upper)
            {
                if (UpperExist != 1) return 0;
                if (UpperByStirrups == 1) return StirrupLegCount();
                return UpperNumber > 0 ? UpperNumber : 0;
            }
            if (LowerExist != 1) return 0;
            if (LowerByStirrups == 1) return StirrupLegCount();
            return LowerNumber > 0 ? LowerNumber : 0;
        }

        /// <summary>Two legs per stirrup.</summary>
        private int StirrupLegCount()
        {
            int z = StirrupsNumberget > 0 ? StirrupsNumberget : 1;
            return z * 2;
        }

        /// <summary>
        /// Upper (neg) / lower (pos) face: corners get stirrup legs when auto link spacing (z legs) or existing count is "By Stirrups".
        /// Otherwise corners only (2 bars).
        /// </summary>
        private int CornerLegsForWidthLayout(bool upper)
        {
            if ((upper ? (UpperExist == 1 && UpperByStirrups == 1) : (LowerExist == 1 && LowerByStirrups == 1)) || AutoStirrups == 1)
                return StirrupLegCount();
            return 2;
        }

        /// <summary>Stirrup Ø in m for clear-width: shear stirrups describing this span, else Main UI Ø.</summary>
        private double StirrupDiameterMForSpan(int spanIndex)
        {
            double mm = StirrupsDiameter;
            int sp = spanIndex;
            if (sp < 1) sp = 1;
            if (sp > Spans) sp = Spans;
            if (sp >= 1 && ShearBarsSpD != null && ShearBarsSpGR != null &&
                ShearBarsSpGR[sp] >= 1 && ShearBarsSpD[sp, 1] > 0)
                mm = ShearBarsSpD[sp, 1];
            if (mm < 1) mm = 8.0;
            return mm / 1000.0;
        }

        /// <summary>Stirrups in this span's shear group, else the UI count (at least 1).</summary>
        private int StirrupCountForSpan(int spanIndex)
        {
            int sp = spanIndex;
            if (sp < 1) sp = 1;
            if (sp > Spans) sp = Spans;
            if (sp >= 1 && ShearBarsSpNo != null && ShearBarsSpGR != null &&
                ShearBarsSpGR[sp] >= 1 && ShearBarsSpNo[sp, 1] > 0)
                return ShearBarsSpNo[sp, 1];
            int n = StirrupsNumberget > 0 ? StirrupsNumberget : 1;
            if (n < 1) n = 1;
            return n;
        }

        /// <summary>Largest bar Ø (m) on this span's faces and adjoining supports, including existing top/bot bars.</summary>
        private double MaxLongDiamMForSpan(int spanIndex)
        {
            int sp = spanIndex;
            if (sp < 1) sp = 1;
            if (sp > Spans) sp = Spans;
            double dMm = Diameter > 0 ? Diameter : 14;
            AddLongBarDiametersFromArray(BarsSpUpD, BarsSpUpGR, sp, ref dMm);
            AddLongBarDiametersFromArray(BarsSpDnD, BarsSpDnGR, sp, ref dMm);
            AddLongBarDiametersFromArray(BarsSuUpD, BarsSuUpGR, sp, ref dMm);
            AddLongBarDiametersFromArray(BarsSuDnD, BarsSuDnGR, sp, ref dMm);
            AddLongBarDiametersFromArray(BarsSuUpD, BarsSuUpGR, sp + 1, ref dMm);
            AddLongBarDiametersFromArray(BarsSuDnD, BarsSuDnGR, sp + 1, ref dMm);
            if (UpperExist == 1 && UpperDiameter > dMm) dMm = UpperDiameter;
            if (LowerExist == 1 && LowerDiameter > dMm) dMm = LowerDiameter;
            if (dMm < 1) dMm = 14;
            return dMm / 1000.0;
        }

        /// <summary>Clear from stirrup outer face to long-bar CL: r = 0.5 (Ds + dL).</summary>
        private static double LongBarClearFromStirrupLegM(double stirrupDiamM, double longDiamM)
        {
            return 0.5 * (stirrupDiamM + longDiamM);
        }

        /// <summary>
        /// Inset of a bar line from a stirrup leg inside the corner fillet (radius r = 1.5·Ds):
        /// r − (r − a)/√2, never less than a = 0.5(Ds + dL).
        /// </summary>
        private static double CornerInsetInsideFilletM(double stirrupDiamM, double longDiamM)
        {
            double a = LongBarClearFromStirrupLegM(stirrupDiamM, longDiamM);
            double rFillet = 1.5 * Math.Max(stirrupDiamM, 1e-6);
            double cap = Math.Max(a * 3.0, rFillet);
            if (rFillet > cap) rFillet = cap;
            if (rFillet <= a + 1e-9)
                return a;
            double diag = rFillet - (rFillet - a) / Math.Sqrt(2.0);
            return diag > a ? diag : a;
        }

        /// <summary>
        /// Outer stirrup-leg faces (half of solid Ds) with existing bars already centered on cover + Ds + dL/2.
        /// </summary>
        private void ResolveOuterStirrupY(int spanIndex, out double yStirL, out double yStirR, out double clear)
        {
            int sp = spanIndex;
            if (sp < 1) sp = 1;
            if (sp > Spans) sp = Spans;
            double wSp = SpanWidth[sp] * 0.5;
            double ds = StirrupDiameterMForSpan(sp);
            double dMax = MaxLongDiamMForSpan(sp);
            yStirL = -wSp + SpanCoverLeft[sp] - ds * 0.5 - dMax * 0.5;
            yStirR = wSp - SpanCoverRight[sp] + ds * 0.5 + dMax * 0.5;
            clear = CornerInsetInsideFilletM(ds, dMax);
        }

        private static void AddUniqueLegY(System.Collections.Generic.List<double> legs, double y)
        {
            for (int i = 0; i < legs.Count; i++)
                if (Math.Abs(legs[i] - y) < 1e-7) return;
            legs.Add(y);
        }

        private static void AddUniqueYTol(System.Collections.Generic.List<double> ys, double y, double tol)
        {
            for (int i = 0; i < ys.Count; i++)
                if (Math.Abs(ys[i] - y) < tol) return;
            ys.Add(y);
        }

        /// <summary>Unique vertical link rectangles for a span (flange links, narrow and duplicate rectangles skipped).</summary>
        private void CollectUniqueStirrupRectsForSpan(int spanIndex, out System.Collections.Generic.List<double> yL,
            out System.Collections.Generic.List<double> yR,
            out System.Collections.Generic.List<double> zT, out System.Collections.Generic.List<double> zB,
            out System.Collections.Generic.List<double> diamM)
        {
            yL = new System.Collections.Generic.List<double>();
            yR = new System.Collections.Generic.List<double>();
            zT = new System.Collections.Generic.List<double>();
            zB = new System.Collections.Generic.List<double>();
            diamM = new System.Collections.Generic.List<double>();
            for (int a = 1; a <= stirrupsNumber; a++)
            {
                Stirrups st = Stirrup[a];
                if (st == null || st.InSpan != spanIndex) continue;
                if (BeamFlangeDetailingHelper.IsFlangeStirrup(st.InNum))
                    continue;
                if (st.PointYR == null || st.PointZR == null || st.PointNumbers < 4) continue;
                double yl = Math.Min(Math.Min(st.PointYR[1], st.PointYR[4]), Math.Min(st.PointYR[2], st.PointYR[3]));
                double yr = Math.Max(Math.Max(st.PointYR[1], st.PointYR[4]), Math.Max(st.PointYR[2], st.PointYR[3]));
                double zt = Math.Min(Math.Min(st.PointZR[1], st.PointZR[2]), Math.Min(st.PointZR[3], st.PointZR[4]));
                double zb = Math.Max(Math.Max(st.PointZR[1], st.PointZR[2]), Math.Max(st.PointZR[3], st.PointZR[4]));
                if (yr - yl < 1e-4)
                    continue;
                bool dup = false;
                for (int k = 0; k < yL.Count; k++)
                {
                    if (Math.Abs(yL[k] - yl) < 0.0015 && Math.Abs(yR[k] - yr) < 0.0015)
                    {
                        dup = true;
                        break;
                    }
                }
                if (dup)
                    continue;
                yL.Add(yl);
                yR.Add(yr);
                zT.Add(zt);
                zB.Add(zb);
                diamM.Add(st.Diameter > 0 ? st.Diameter / 1000.0 : 0.008);
            }
        }

        /// <summary>
        /// Interior bar lines implied by every stirrup corner.
        /// </summary>
        private void CollectInteriorCornerYsForSpan(int spanIndex, double longDiamM, out System.Collections.Generic.List<double> corners)
        {
            corners = new System.Collections.Generic.List<double>();
            System.Collections.Generic.List<double> yL, yR, zT, zB, ds;
            CollectUniqueStirrupRectsForSpan(spanIndex, out yL, out yR, out zT, out zB, out ds);
            for (int k = 0; k < yL.Count; k++)
            {
                double dSt = ds[k];
                double bc = longDiamM;
                double inner = CornerInsetInsideFilletM(dSt, bc);
                double rectW = yR[k] - yL[k];
                if (inner * 2.0 > rectW)
                    inner = rectW * 0.45;
                AddUniqueYTol(corners, yL[k] + inner, 0.002);
                AddUniqueYTol(corners, yR[k] - inner, 0.002);
            }
            corners.Sort();
        }

        /// <summary>Snap a computed interior Y to the 45° fillet centerline of the nearest stirrup corner.</summary>
        private static double SnapYInsideNearestStirrupCorner(double y0, System.Collections.Generic.List<double> yL,
            System.Collections.Generic.List<double> yR, System.Collections.Generic.List<double> dsList, double longDiamM)
        {
            if (yL == null || yL.Count == 0) return y0;
            double bestD = double.MaxValue;
            double bestY = y0;
            bool have = false;
            for (int k = 0; k < yL.Count; k++)
            {
                double inner = CornerInsetInsideFilletM(dsList[k], longDiamM);
                double w = yR[k] - yL[k];
                if (inner * 2.0 > w) inner = w * 0.45;
                double y1 = yL[k] + inner;
                double y2 = yR[k] - inner;
                double d1 = Math.Abs(y0 - yL[k]);
                if (d1 < bestD - 1e-12) { bestD = d1; bestY = y1; have = true; }
                double d2 = Math.Abs(y0 - yR[k]);
                if (d2 < bestD - 1e-12) { bestD = d2; bestY = y2; have = true; }
            }
            return have ? bestY : y0;
        }

        /// <summary>Unique Y of every link point in a span, with their range.</summary>
        private void CollectActualStirrupLegYsForSpan(int spanIndex, out System.Collections.Generic.List<double> legYs, out double yMin, out double yMax)
        {
            legYs = new System.Collections.Generic.List<double>();
            yMin = double.MaxValue;
            yMax = double.MinValue;
            for (int s = 1; s <= stirrupsNumber; s++)
            {
                Stirrups st = Stirrup[s];
                if (st == null || st.InSpan != spanIndex) continue;
                if (BeamFlangeDetailingHelper.IsFlangeStirrup(st.InNum))
                    continue;
                int npt = st.PointNumbers > 0 ? st.PointNumbers : 4;
                for (int k = 1; k <= npt; k++)
                {
                    double y = st.PointYR[k];
                    AddUniqueLegY(legYs, y);
                    if (y < yMin) yMin = y;
                    if (y > yMax) yMax = y;
                }
            }
            legYs.Sort();
        }

    }
}
