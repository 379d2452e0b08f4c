/*
 * Designs one column group for each selected load combination and keeps, storey by storey, the
 * combination that needs the most longitudinal steel. DesignAllCombinations selects each
 * combination on the designer form in turn, recomputes loads and steel, and records the governing
 * steel, bar layout and end forces. It then writes those governing values back into the form, runs
 * CalculateAsawerandBars once on them, and builds one ColumnStorySummaryRow per storey with an
 * interaction utilization. EnrichStoryGeometryAndDetailing and ApplyEnvelopeSeismic fill each row
 * from the form's arrays and may mark it failed. A finally block restores the form's own selection
 * and recomputes its loads.
 */
using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Compact storey row from envelope over all combinations.</summary>
    public sealed class ColumnStorySummaryRow
    {
        /// <summary>
        /// StoryIndex is 1-based, so row k is stored at Stories[k - 1].
        /// </summary>
        public int StoryIndex;
        public string StoryName;
        public string GoverningLoadName;
        /// <summary>
        /// These come from whichever end, top or bottom, was chosen as governing, and they are the
        /// values checked against the interaction diagram.
        /// </summary>
        public double P_kN;
        public double M2_kNm;
        public double M3_kNm;
        /// <summary>
        /// Both ends of the governing combination, read back from the form's arrays by
        /// EnrichStoryGeometryAndDetailing.
        /// </summary>
        public double P_Up_kN, P_Dn_kN, M2_Up_kNm, M2_Dn_kNm, M3_Up_kNm, M3_Dn_kNm;
        public double Width_m, Height_m, Length_m, Cover_mm;
        public double As_mm2, RhoPercent;
        public int BarCount, BarDiameterMm;
        public double BarSpacing_m;
        public int TieDiameterMm, TieLegs;
        public double STop_m, SMiddle_m, SBottom_m;
        /// <summary>
        /// 9.99 marks a storey whose steel design failed or whose interaction evaluation was not
        /// Ok; the value stays 0 when the diagram could not be prepared.
        /// </summary>
        public double Utilization;
        public bool Passed;
        /// <summary>
        /// True when the governing steel amount is negative; such a storey is counted as failed and
        /// gets utilization 9.99.
        /// </summary>
        public bool DesignFailed;
        public bool SeismicComputed, SeismicOk;
        public double SeismicMaxSpacingMm;
        public string CheckNotes;
        /// <summary>
        /// True only when none of the ρ-min, ρ-max or interaction flags is set.
        /// </summary>
        public bool RhoOk;
        public bool InteractionOk;
    }

    public sealed class ColumnEnvelopeResult
    {
        /// <summary>
        /// The early exits set only Message, leaving the counts at 0 and Stories empty;
        /// MaxUtilization can reach the 9.99 failure marker.
        /// </summary>
        public int CombinationCount;
        public int FailedStories;
        public double MaxUtilization;
        public string Message;
        public ColumnStorySummaryRow[] Stories = new ColumnStorySummaryRow[0];
    }

    /// <summary>
    /// Iterates every selected design combination, sizes longitudinal steel per
    /// storey, then keeps the governing reinforcement and Pu/Mu before ties are computed.
    /// </summary>
    public static class ColumnEnvelopeDesign
    {
        public static ColumnEnvelopeResult DesignAllCombinations(
            ColumnDesignerForm designer,
            int barDiameterFromUi,
            bool useSectionBarDiameter)
        {
            ColumnEnvelopeResult result = new ColumnEnvelopeResult();
            if (designer == null || designer.SelectedAamoodForDesign < 1)
            {
                result.Message = "No column group";
                return result;
            }

            MainForm mainForm = MainForm.TryGetMainForm();
            if (mainForm == null)
            {
                result.Message = "No main form";
                return result;
            }

            int grp = designer.SelectedAamoodForDesign;
            int spanNumber = mainForm.AamoodElement[grp].SpanNumber;
            // These combination indices are 0-based; the load-store lookup further down adds 1.
            int[] combos = FrameConcreteDesignModel.SelectedDesignCombinationIndices();
            int combos_n = combos.Length;
            if (combos_n < 1)
            {
                result.Message = "No load combinations";
                return result;
            }
            result.CombinationCount = combos_n;
            result.Stories = new ColumnStorySummaryRow[spanNumber];

            // Storeys use indices 1 to spanNumber, so slot 0 and the extra last slot stay unused;
            // the bar arrays keep at most 199 bars per storey, because the copy loops stop at j <
            // 200.
            double[] asMax = new double[spanNumber + 2];
            int[] nBarMax = new int[spanNumber + 2];
            int[] dBarMax = new int[spanNumber + 2];
            double[] rhoMax = new double[spanNumber + 2];
            double[] sBarMax = new double[spanNumber + 2];
            string[] gLoadMax = new string[spanNumber + 2];
            double[] pGov = new double[spanNumber + 2];
            double[] m2Gov = new double[spanNumber + 2];
            double[] m3Gov = new double[spanNumber + 2];
            // The governing combination's top and bottom P, M2 and M3, by storey.
            double[,] endsGov = new double[spanNumber + 2, 6];
            double[,] barXBest = new double[spanNumber + 2, 200];
            double[,] barYBest = new double[spanNumber + 2, 200];
            int[,] barDiaBest = new int[spanNumber + 2, 200];
            int[,] barMatBest = new int[spanNumber + 2, 200];
            int[,] barEdBest = new int[spanNumber + 2, 200];
            bool[] hasDesign = new bool[spanNumber + 2];

            // The selection is saved because each combination is selected on the form itself and
            // CalculateLoads reads it from there; the finally block puts it back.
            int savedMode = designer.PatternOrCompination;
            int savedComb = designer.SelectedLoadCompination;
            int savedPat = designer.SelectedLoadPattern;

            try
            {
                // Mode 2 is set once; each pass then changes only SelectedLoadCompination before
                // CalculateLoads refreshes the form's force arrays.
                designer.PatternOrCompination = 2;
                for (int c = 0; c < combos_n; c++)
                {
                    int loadIdx = combos[c];
                    designer.SelectedLoadCompination = loadIdx;
                    ColumnDesignEngine.CalculateLoads(designer);

                    // Filled from the freshly calculated forces and section arrays in the same
                    // order as ColumnDesignEngine.CalculateReinforcementAll.
                    ForColumnDesigner calc = new ForColumnDesigner(designer);
                    calc.selectedAamood = grp;
                    calc.AxialForce = designer.AxialForce;
                    calc.AxialForceUP = designer.AxialForceUP;
                    calc.AxialForceDN = designer.AxialForceDN;
                    calc.M3UP = designer.M3UP;
                    calc.M3DN = designer.M3DN;
                    calc.M2UP = designer.M2UP;
                    calc.M2DN = designer.M2DN;
                    calc.SpanLength = designer.SpanLength;
                    calc.SpanSec = designer.SpanSec;
                    calc.WidthSec = designer.WidthSec;
                    calc.HeightSec = designer.HeightSec;
                    calc.LoadReinforcement();

                    string comboName;
                    // Store indices are 1-based; if the lookup throws, the name falls back to C
                    // plus that number, so index 0 gives C1.
                    try { comboName = LoadsStoreAccess.EnsureLoadCombination(loadIdx + 1).Name; }
                    catch { comboName = "C" + (loadIdx + 1); }

                    for (int i = 1; i <= spanNumber; i++)
                    {
                        int orgSpan = spanNumber - i + 1;
                        int theSection = designer.SpanSec[orgSpan];
                        double a = designer.WidthSec[i] * 1000;
                        double b = designer.HeightSec[i] * 1000;
                        ResolveBars(theSection, barDiameterFromUi, useSectionBarDiameter, out int barDr, out int barDrCorner);
                        calc.CalculateReinforcement(i, barDr, barDrCorner, a, b);

                        double amt = calc.ReinforcementAmount[i];
                        // A negative amount marks a failed design. Once a failure is recorded,
                        // asMax is negative and no later combination replaces it; otherwise a
                        // combination wins only if it needs more than 1e-6 extra steel. For
                        // amounts 1200, 1500, -1 and 1800 the kept values are 1200, then 1500,
                        // then -1 for good.
                        bool fail = amt < 0;
                        // record this combination when it is the first, a failure, or the new worst
                        bool update = !hasDesign[i] || (asMax[i] >= 0 && (fail || amt > asMax[i] + 1e-6));
                        if (update)
                        {
                            hasDesign[i] = true;
                            asMax[i] = amt;
                            nBarMax[i] = calc.ReinforcementNumber[i];
                            dBarMax[i] = calc.ReinforcementDiameter[i];
                            rhoMax[i] = calc.ReinforcementRatio[i];
                            sBarMax[i] = calc.ReinforcementDistance[i];
                            gLoadMax[i] = comboName;
                            // The top end is taken first; the test below switches to the bottom
                            // end when its axial force is larger in magnitude or its summed moment
                            // magnitudes are larger. With P 800 at the top and 820 at the bottom,
                            // the bottom end governs even if its moments are smaller.
                            pGov[i] = designer.AxialForceUP[i];
                            m2Gov[i] = designer.M2UP[i];
                            m3Gov[i] = designer.M3UP[i];
                            // All six end values are kept so the governing combination can be
                            // written back into the form after the loop.
                            double[] ends = { designer.AxialForceUP[i], designer.AxialForceDN[i], designer.M2UP[i], designer.M2DN[i], designer.M3UP[i], designer.M3DN[i] };
                            for (int e = 0; e < 6; e++) endsGov[i, e] = ends[e];
                            if (Math.Abs(designer.AxialForceDN[i]) > Math.Abs(designer.AxialForceUP[i])
                                || (Math.Abs(designer.M2DN[i]) + Math.Abs(designer.M3DN[i]))
                                    > (Math.Abs(designer.M2UP[i]) + Math.Abs(designer.M3UP[i])))
                            {
                                pGov[i] = designer.AxialForceDN[i];
                                m2Gov[i] = designer.M2DN[i];
                                m3Gov[i] = designer.M3DN[i];
                            }
                            int nn = calc.ReinforcementNumber[i];
                            // j starts at 1 and stops before 200 to match the 200-column arrays; a
                            // layout with more bars is cut off at 199.
                            for (int j = 1; j <= nn && j < 200; j++)
                            {
                                barXBest[i, j] = calc.BarXR[i, j];
                                barYBest[i, j] = calc.BarYR[i, j];
                                barDiaBest[i, j] = calc.BarDiR[i, j];
                                barMatBest[i, j] = calc.BarMaterial[i, j];
                                barEdBest[i, j] = calc.BarED[i, j];
                            }
                        }
                    }
                }

                // The end forces and checks below read the governing combination's forces, not
                // the last one's; the finally block loads the form's own selection again.
                for (int i = 1; i <= spanNumber; i++)
                {
                    designer.AxialForceUP[i] = endsGov[i, 0]; designer.AxialForceDN[i] = endsGov[i, 1];
                    designer.M2UP[i] = endsGov[i, 2]; designer.M2DN[i] = endsGov[i, 3];
                    designer.M3UP[i] = endsGov[i, 4]; designer.M3DN[i] = endsGov[i, 5];
                }

                // This calculator carries the envelope: its per-storey steel and bar positions are
                // overwritten below with the governing values before they are applied to the form.
                ForColumnDesigner apply = new ForColumnDesigner(designer);
                apply.selectedAamood = grp;
                apply.LoadReinforcement();
                apply.WidthSec = designer.WidthSec;
                apply.HeightSec = designer.HeightSec;
                apply.SpanSec = designer.SpanSec;
                apply.SpanLength = designer.SpanLength;
                apply.AxialForce = designer.AxialForce;
                apply.AxialForceUP = designer.AxialForceUP;
                apply.AxialForceDN = designer.AxialForceDN;
                apply.M2UP = designer.M2UP;
                apply.M2DN = designer.M2DN;
                apply.M3UP = designer.M3UP;
                apply.M3DN = designer.M3DN;
                for (int i = 1; i <= spanNumber; i++)
                {
                    apply.ReinforcementAmount[i] = asMax[i];
                    apply.ReinforcementNumber[i] = nBarMax[i];
                    apply.ReinforcementDiameter[i] = dBarMax[i];
                    apply.ReinforcementRatio[i] = rhoMax[i];
                    apply.ReinforcementDistance[i] = sBarMax[i];
                    int nn = nBarMax[i];
                    for (int j = 1; j <= nn && j < 200; j++)
                    {
                        apply.BarXR[i, j] = barXBest[i, j];
                        apply.BarYR[i, j] = barYBest[i, j];
                        apply.BarDiR[i, j] = barDiaBest[i, j];
                        apply.BarMaterial[i, j] = barMatBest[i, j];
                        apply.BarED[i, j] = barEdBest[i, j];
                    }
                }
                // The envelope is applied to the form before CalculateAsawerandBars runs, so the
                // Asawer values read later for each storey come from the governing steel and end
                // forces.
                designer.ApplyReinforcementCalculationResults(apply);
                apply.CalculateAsawerandBars(grp, 1);

                // Rows are built only after every storey has been applied, so each row reads the
                // final form data.
                double maxUtil = 0;
                int failed = 0;
                for (int i = 1; i <= spanNumber; i++)
                {
                    ColumnStorySummaryRow row = new ColumnStorySummaryRow();
                    row.StoryIndex = i;
                    string displayName;
                    try
                    {
                        // If the name lookup fails or throws, the storey number is used as text.
                        if (designer.TryGetStoryDisplayName(i, spanNumber, out displayName))
                            row.StoryName = displayName;
                        else
                            row.StoryName = i.ToString();
                    }
                    catch
                    {
                        row.StoryName = i.ToString();
                    }
                    row.GoverningLoadName = gLoadMax[i] ?? "";
                    row.P_kN = pGov[i];
                    row.M2_kNm = m2Gov[i];
                    row.M3_kNm = m3Gov[i];
                    row.As_mm2 = asMax[i];
                    row.RhoPercent = rhoMax[i];
                    row.BarCount = nBarMax[i];
                    row.BarDiameterMm = dBarMax[i];
                    row.DesignFailed = asMax[i] < 0;

                    // A failed design gives 9.99 and fails. A diagram that cannot be prepared
                    // leaves 0 and a pass. Otherwise the evaluation supplies the ratio and Inside
                    // decides the result, with 9.99 and a failure when the evaluation is not Ok.
                    double util = 0;
                    bool pass = !row.DesignFailed;
                    if (!row.DesignFailed)
                    {
                        if (ColumnInteractionDiagram.TryPrepareFromColumnStory(designer, i, true, out _))
                        {
                            // Only the governing end's P, M2 and M3 are evaluated, not both ends.
                            var r = ColumnInteractionDiagram.EvaluateDemand(pGov[i], m2Gov[i], m3Gov[i]);
                            if (r.Ok)
                            {
                                util = r.Utilization;
                                pass = r.Inside;
                            }
                            else
                            {
                                util = 9.99;
                                pass = false;
                            }
                        }
                    }
                    else
                    {
                        util = 9.99;
                        pass = false;
                    }
                    row.Utilization = util;
                    row.Passed = pass;
                    row.InteractionOk = pass && !row.DesignFailed;
                    // The order matters: the enrichment step builds CheckNotes and may clear
                    // Passed, then the seismic step appends to those notes and may fail the row.
                    EnrichStoryGeometryAndDetailing(designer, row, i, spanNumber);
                    ApplyEnvelopeSeismic(designer, row, i);
                    if (row.SeismicComputed && !row.SeismicOk)
                    {
                        row.Passed = false;
                        pass = false;
                    }
                    // The count uses row.Passed, so a failure set only inside
                    // EnrichStoryGeometryAndDetailing is counted here too.
                    if (!row.Passed) failed++;
                    // The 9.99 markers count toward the maximum, so any failed storey shows
                    // MaxUtilization 9.99.
                    if (util > maxUtil) maxUtil = util;
                    result.Stories[i - 1] = row;
                }

                result.FailedStories = failed;
                result.MaxUtilization = maxUtil;
                result.Message = failed == 0 ? "OK" : "NG";
            }
            finally
            {
                // This runs on success and on exceptions. Recomputing the loads overwrites the
                // governing end forces written into the form earlier, after the rows have already
                // captured them.
                designer.PatternOrCompination = savedMode;
                designer.SelectedLoadCompination = savedComb;
                designer.SelectedLoadPattern = savedPat;
                ColumnDesignEngine.CalculateLoads(designer);
            }
            return result;
        }

        /// <summary>
        /// Fills h, L, cover, tie bars, ties spacing at zones, axial/moments at top and bottom
        /// from the applied envelope values, plus check-table flags and a short note line.
        /// Run after <see cref="ColumnDesignerForm.ApplyReinforcementCalculationResults"/> + volume calc so
        /// <c>AsawerSTop/Middle/Bottom</c> are final.
        /// </summary>
        public static void EnrichStoryGeometryAndDetailing(
            ColumnDesignerForm designer,
            ColumnStorySummaryRow row,
            int storyIndex,
            int nStories)
        {
            // Each read below checks for a null array and an in-range index; a field whose source
            // is missing keeps 0.
            if (designer == null || row == null || storyIndex < 1) return;
            try
            {
                if (designer.WidthSec != null && storyIndex < designer.WidthSec.Length)
                    row.Width_m = designer.WidthSec[storyIndex];
                if (designer.HeightSec != null && storyIndex < designer.HeightSec.Length)
                    row.Height_m = designer.HeightSec[storyIndex];
                // Length and section use the mirrored storey index, so with 5 storeys storey 2
                // reads slot 4. Length falls back to the direct index when the mirrored one is out
                // of range, and an nStories of 0 or less turns mirroring off.
                int orgStorey = nStories > 0 ? nStories - storyIndex + 1 : storyIndex;
                if (designer.SpanLength != null && orgStorey >= 1 && orgStorey < designer.SpanLength.Length)
                    row.Length_m = designer.SpanLength[orgStorey];
                else if (designer.SpanLength != null && storyIndex < designer.SpanLength.Length)
                    row.Length_m = designer.SpanLength[storyIndex];

                if (designer.ReinforcementDistance != null && storyIndex < designer.ReinforcementDistance.Length)
                    row.BarSpacing_m = designer.ReinforcementDistance[storyIndex];
                if (designer.AsawerDiameter != null && storyIndex < designer.AsawerDiameter.Length)
                    row.TieDiameterMm = designer.AsawerDiameter[storyIndex];
                if (designer.AsawerNumber != null && storyIndex < designer.AsawerNumber.Length)
                    row.TieLegs = designer.AsawerNumber[storyIndex];
                if (designer.AsawerSTop != null && storyIndex < designer.AsawerSTop.Length)
                    row.STop_m = designer.AsawerSTop[storyIndex];
                if (designer.AsawerSMiddle != null && storyIndex < designer.AsawerSMiddle.Length)
                    row.SMiddle_m = designer.AsawerSMiddle[storyIndex];
                if (designer.AsawerSBottom != null && storyIndex < designer.AsawerSBottom.Length)
                    row.SBottom_m = designer.AsawerSBottom[storyIndex];
                if (designer.AxialForceUP != null && storyIndex < designer.AxialForceUP.Length)
                    row.P_Up_kN = designer.AxialForceUP[storyIndex];
                if (designer.AxialForceDN != null && storyIndex < designer.AxialForceDN.Length)
                    row.P_Dn_kN = designer.AxialForceDN[storyIndex];
                if (designer.M2UP != null && storyIndex < designer.M2UP.Length)
                    row.M2_Up_kNm = designer.M2UP[storyIndex];
                if (designer.M2DN != null && storyIndex < designer.M2DN.Length)
                    row.M2_Dn_kNm = designer.M2DN[storyIndex];
                if (designer.M3UP != null && storyIndex < designer.M3UP.Length)
                    row.M3_Up_kNm = designer.M3UP[storyIndex];
                if (designer.M3DN != null && storyIndex < designer.M3DN.Length)
                    row.M3_Dn_kNm = designer.M3DN[storyIndex];

                // cover (mm) from the section when available
                try
                {
                    // Cover stays 0 when the section id is 0 or the section is missing, and any
                    // exception here is ignored so the checks below still run.
                    int orgStorey2 = nStories > 0 ? nStories - storyIndex + 1 : storyIndex;
                    int secId = 0;
                    if (designer.SpanSec != null && orgStorey2 >= 1 && orgStorey2 < designer.SpanSec.Length)
                        secId = designer.SpanSec[orgStorey2];
                    StructuralSection sec;
                    if (secId > 0 && MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(secId, out sec) && sec != null)
                        row.Cover_mm = sec.ClearCover;
                }
                catch { }

                // The checks read the form's current arrays, which at this point hold the
                // governing envelope.
                ColumnDesignCheckResult chk = ColumnDesignChecks.EvaluateStory(designer, storyIndex);
                row.RhoOk = (chk.Flags & ColumnDesignCheckFlags.RhoMinFail) == 0
                    && (chk.Flags & ColumnDesignCheckFlags.RhoMaxFail) == 0
                    && (chk.Flags & ColumnDesignCheckFlags.InteractionFail) == 0;
                // A failed check clears Passed only on storeys whose steel design succeeded; rows
                // marked DesignFailed are already failing.
                if (!row.DesignFailed && !chk.Passed) row.Passed = false;

                // Flags for ρmin and seismic ties give "ρmin; seis ties;" because Trim removes
                // only whitespace. With no flags and no design failure, the note is OK or NG
                // according to Passed.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                if (row.DesignFailed) sb.Append("As FAIL; ");
                if ((chk.Flags & ColumnDesignCheckFlags.RhoMinFail) != 0) sb.Append("ρmin; ");
                if ((chk.Flags & ColumnDesignCheckFlags.RhoMaxFail) != 0) sb.Append("ρmax; ");
                if ((chk.Flags & ColumnDesignCheckFlags.InteractionFail) != 0) sb.Append("PnMn; ");
                if ((chk.Flags & ColumnDesignCheckFlags.SeismicTieFail) != 0) sb.Append("seis ties; ");
                if (sb.Length == 0) sb.Append(row.Passed ? "OK" : "NG");
                row.CheckNotes = sb.ToString().Trim();
            }
            catch { }
        }

        /// <summary>
        /// Seismic tie spacing check at the plastic hinge zone, computed against
        /// the storey's final cross-section and the provided tie spacing. Only run when
        /// the section's least dimension is at least 50 mm and a tie spacing has been
        /// computed. For envelopes the hinge zone is assumed at every storey.
        /// </summary>
        private static void ApplyEnvelopeSeismic(
            ColumnDesignerForm designer,
            ColumnStorySummaryRow row,
            int storyIndex)
        {
            if (designer == null || row == null || storyIndex < 1) return;
            try
            {
                double w = (designer.WidthSec != null && storyIndex < designer.WidthSec.Length) ? designer.WidthSec[storyIndex] : 0;
                double h = (designer.HeightSec != null && storyIndex < designer.HeightSec.Length) ? designer.HeightSec[storyIndex] : 0;
                // Dimensions are in metres here, so 0.30 by 0.45 gives 300 mm; below 50 mm the row
                // keeps SeismicComputed false.
                double leastDimMm = Math.Min(w, h) * 1000.0;
                if (leastDimMm < 50.0) return;

                // Missing arrays fall back to a 14 mm longitudinal bar and an 8 mm tie.
                double barDreq = (designer.ReinforcementDiameter != null && storyIndex < designer.ReinforcementDiameter.Length)
                    ? designer.ReinforcementDiameter[storyIndex] : 14;
                double tieDiam = (designer.AsawerDiameter != null && storyIndex < designer.AsawerDiameter.Length)
                    ? designer.AsawerDiameter[storyIndex] : 8;
                double sTopM = (designer.AsawerSTop != null && storyIndex < designer.AsawerSTop.Length)
                    ? designer.AsawerSTop[storyIndex] : 0;
                double sBottomM = (designer.AsawerSBottom != null && storyIndex < designer.AsawerSBottom.Length)
                    ? designer.AsawerSBottom[storyIndex] : 0;
                // If both end spacings are zero or negative, no tie spacing exists yet, so nothing
                // is checked.
                if (sTopM <= 0 && sBottomM <= 0) return;
                // use the larger of the end-zone spacings for the check
                double sProvM = Math.Max(sTopM, sBottomM);

                // For example, a top spacing of 0.10 m and a bottom spacing of 0.15 m send 150 mm
                // as the provided spacing.
                AmsLiveColumnSeismicTieResult seis = AmsLiveColumnServiceability.SeismicTieSpacing(
                    new AmsLiveColumnSeismicTieInput
                    {
                        LeastDimMm = leastDimMm,
                        LongBarDiamMm = barDreq,
                        TieDiamMm = tieDiam,
                        ProvidedSpacingMm = sProvM * 1000.0,
                        InPlasticHingeZone = true,
                        CodeNo = MIBEZO.Globals.codeNo,
                    });
                row.SeismicComputed = seis.Computed;
                row.SeismicOk = seis.Ok;
                row.SeismicMaxSpacingMm = seis.MaxSpacingMm;
                // An empty note or a plain OK is replaced. Other notes get "; seis ties" unless
                // they already mention seis, so "ρmin;" becomes "ρmin; seis ties" and a note that
                // already reads "seis ties;" from the check flags is left as it is.
                if (row.SeismicComputed && !row.SeismicOk)
                {
                    if (string.IsNullOrEmpty(row.CheckNotes) || row.CheckNotes == "OK")
                        row.CheckNotes = "seis ties";
                    else if (row.CheckNotes.IndexOf("seis", StringComparison.OrdinalIgnoreCase) < 0)
                        row.CheckNotes = row.CheckNotes.TrimEnd(';', ' ') + "; seis ties";
                }
            }
            catch { }
        }

        /// <summary>
        /// Makes the same bar choice as ColumnDesignEngine.CalculateReinforcementAll: a missing
        /// section gives 0 for both diameters, and the UI diameter is reused for the corner bars.
        /// </summary>
        private static void ResolveBars(
            int theSection,
            int barDiameterFromUi,
            bool useSectionBarDiameter,
            out int barDr,
            out int barDrCorner)
        {
            if (useSectionBarDiameter)
            {
                StructuralSection section;
                barDr = SectionStoreAccess.TryGetSection(theSection, out section) && section != null
                    ? section.LongitudinalBarSize
                    : 0;
                barDrCorner = SectionStoreAccess.TryGetSection(theSection, out section) && section != null
                    ? section.CornerBarSize
                    : 0;
            }
            else
            {
                barDr = barDiameterFromUi;
                barDrCorner = barDr;
            }
        }
    }
}
