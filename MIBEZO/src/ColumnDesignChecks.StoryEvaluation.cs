/*
 * Builds per-story check results for a column from the parallel per-story arrays on
 * ColumnDesignerForm, which are indexed from 1. EvaluateStory runs the reinforcement-ratio check
 * through ColumnDesignCheckLogic.EvaluateValues with the Globals ratio limits and adds the
 * kept-failure flag. It then derives core, Ag, Ach and hx values to append a seismic tie check.
 * EvaluateAll takes the story count from the selected element on MainForm, or else from the array
 * length, and evaluates each story in order; CountFailedStories hands the results to
 * ColumnDesignCheckLogic.
 */
using System;

namespace MIBEZO
{
    /// <summary>Evaluates Column Designer stories from form design data.</summary>
    public static class ColumnDesignChecks
    {
        public static ColumnDesignCheckResult EvaluateStory(ColumnDesignerForm form, int storyIndex)
        {
            if (form == null || storyIndex < 1)
                return new ColumnDesignCheckResult { Story = storyIndex, Flags = ColumnDesignCheckFlags.NoSection };
            if (form.ReinforcementAmount == null || storyIndex >= form.ReinforcementAmount.Length)
                return new ColumnDesignCheckResult
                {
                    Story = storyIndex,
                    Flags = ColumnDesignCheckFlags.NoSection,
                    RhoMinPercent = Globals.MinimumRatioOfReinforcing * 100.0,
                    RhoMaxPercent = Globals.MaximumRatioOfReinforcing * 100.0
                };

            double asProv = form.ReinforcementAmount[storyIndex];
            double rhoPct = 0.0;
            // A missing ratio entry leaves rhoPct at 0 for EvaluateValues.
            if (form.ReinforcementRatio != null && storyIndex < form.ReinforcementRatio.Length)
                rhoPct = form.ReinforcementRatio[storyIndex];

            var result = ColumnDesignCheckLogic.EvaluateValues(
                storyIndex, asProv, rhoPct,
                Globals.MinimumRatioOfReinforcing,
                Globals.MaximumRatioOfReinforcing);

            if (form.SectionUnsatisfied != null && storyIndex < form.SectionUnsatisfied.Length
                && form.SectionUnsatisfied[storyIndex] == 1)
                result.Flags |= ColumnDesignCheckFlags.SectionKeptFail;

            /* Seismic tie/spacing cross-check (2800-309 §21.6.4.4a) */
            try
            {
                // Section sizes are stored in metres and converted to mm; missing bar and tie
                // diameters default to 14 and 8 mm. Any exception in this block is swallowed,
                // leaving the result without the tie check.
                double wSec = form.WidthSec != null && storyIndex < form.WidthSec.Length ? form.WidthSec[storyIndex] : 0.0;
                double hSec = form.HeightSec != null && storyIndex < form.HeightSec.Length ? form.HeightSec[storyIndex] : 0.0;
                double smallerMm = Math.Min(wSec, hSec) * 1000.0;
                double daMm = form.ReinforcementDiameter != null && storyIndex < form.ReinforcementDiameter.Length
                    ? form.ReinforcementDiameter[storyIndex] : 14.0;
                double dtMm = form.AsawerDiameter != null && storyIndex < form.AsawerDiameter.Length
                    ? form.AsawerDiameter[storyIndex] : 8.0;
                double s1 = form.AsawerSTop != null && storyIndex < form.AsawerSTop.Length ? form.AsawerSTop[storyIndex] : 0.0;
                double s2 = form.AsawerSBottom != null && storyIndex < form.AsawerSBottom.Length ? form.AsawerSBottom[storyIndex] : 0.0;
                // The tie check runs only when the least dimension exceeds 50 mm and at least one
                // of the top or bottom spacings is set. A null or short width or height array
                // gives 0, which fails this test before the arrays are indexed directly.
                if (smallerMm > 50.0 && (s1 > 0.0 || s2 > 0.0))
                {
                    // Cover is measured to the bar centre and subtracted on both sides. Example: a
                    // 400 mm width with 8 mm ties and 16 mm bars gives cover 56 mm and core width
                    // 288 mm.
                    double coverMm = 40.0 + dtMm + daMm / 2.0;
                    double widthMm = (form.WidthSec[storyIndex] * 1000.0) - 2.0 * coverMm;
                    double heightMm = (form.HeightSec[storyIndex] * 1000.0) - 2.0 * coverMm;
                    // A core under 50 mm falls back to 70% of the least dimension.
                    if (widthMm < 50.0) widthMm = smallerMm * 0.7;
                    if (heightMm < 50.0) heightMm = smallerMm * 0.7;
                    // Converts m² to mm².
                    double agMm2 = (form.WidthSec[storyIndex] * form.HeightSec[storyIndex]) * 1e6;
                    double achMm2 = Math.Max(1.0, widthMm * heightMm);
                    double hxMm = Math.Min(widthMm, heightMm);
                    int nBars = form.ReinforcementNumber != null && storyIndex < form.ReinforcementNumber.Length
                        ? form.ReinforcementNumber[storyIndex] : 8;
                    // The hx passed on is estimated from the core least dimension and the bar
                    // count; the default of 8 bars makes hx equal the core dimension. fc falls
                    // back to 25 MPa, and fyt is fixed at 420 MPa.
                    double hx = AmsLiveColumnServiceability.EstimateHxMm(hxMm, nBars);
                    double fcVal = Globals.Sectionfc > 1 ? Globals.Sectionfc : 25.0;
                    double fytVal = 420.0;
                    ColumnDesignCheckLogic.AppendSeismicTieCheck(
                        result, smallerMm, daMm, dtMm, s1, s2,
                        Globals.codeNo, hx, agMm2, achMm2, hxMm, fcVal, fytVal, 2);
                }
            }
            catch
            {
                /* ignore cross-check failure */
            }

            return result;
        }

        public static ColumnDesignCheckResult[] EvaluateAll(ColumnDesignerForm form)
        {
            if (form == null || form.ReinforcementAmount == null)
                return new ColumnDesignCheckResult[0];

            int spanNumber = 0;
            try
            {
                // A failed MainForm lookup is swallowed and leaves spanNumber at 0, which triggers
                // the length-based fallback.
                int p = form.SelectedAamoodForDesign;
                MainForm mainForm = MainForm.TryGetMainForm();
                if (mainForm != null && p >= 1 && mainForm.AamoodElement != null && p < mainForm.AamoodElement.Length)
                    spanNumber = mainForm.AamoodElement[p].SpanNumber;
            }
            catch { }

            if (spanNumber < 1)
            {
                /* Fallback: stories with reinforcement data, excluding the edge entries */
                spanNumber = form.ReinforcementAmount.Length - 2;
            }
            if (spanNumber < 1)
                return new ColumnDesignCheckResult[0];

            // Results are zero-based, so story 1 is stored at index 0.
            var all = new ColumnDesignCheckResult[spanNumber];
            for (int story = 1; story <= spanNumber; story++)
                all[story - 1] = EvaluateStory(form, story);
            return all;
        }

        public static int CountFailedStories(ColumnDesignCheckResult[] all)
        {
            return ColumnDesignCheckLogic.CountFailedStories(all);
        }
    }
}
