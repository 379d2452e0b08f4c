/*
 * Builds a per-story pass/fail verdict for a column section and renders it as a short text in one
 * of three languages. EvaluateValues creates the result from the provided steel area and the
 * reinforcement ratio. It marks a missing section or a negative steel area, and otherwise compares
 * the ratio with its limits. AppendSeismicTieCheck runs afterwards on the same result and adds
 * tie-spacing and Ash/s flags from two plastic-hinge-zone checks, but it does nothing once a
 * no-section or interaction flag is set. CountFailedStories counts the results that did not pass,
 * and Summary lists each set flag.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Per-story check verdict.
    /// </summary>
    public sealed class ColumnDesignCheckResult
    {
        public int Story;
        public ColumnDesignCheckFlags Flags;
        public double AsProv;
        public double RhoPercent;
        public double RhoMinPercent;
        public double RhoMaxPercent;

        /// <summary>
        /// A story passes only when no flag is set, so any flag, including the seismic ones added
        /// later, makes it fail.
        /// </summary>
        public bool Passed { get { return Flags == ColumnDesignCheckFlags.None; } }

        /// <summary>
        /// Language 1 selects Arabic text, 2 selects Russian, and any other value gives English;
        /// failed checks are joined with " | " after a localized prefix.
        /// </summary>
        public string Summary(int language)
        {
            if (Passed)
            {
                if (language == 1) return "التحقق: مقبول";
                if (language == 2) return "Проверка: OK";
                return "Checks: OK";
            }

            List<string> parts = new List<string>();
            // The section and interaction messages exclude each other: when both flags are set,
            // only the section message appears.
            if ((Flags & ColumnDesignCheckFlags.SectionKeptFail) != 0)
            {
                if (language == 1) parts.Add("المقطع غير محقق");
                else if (language == 2) parts.Add("сечение не удовлетворяет");
                else parts.Add("section not satisfied");
            }
            else if ((Flags & ColumnDesignCheckFlags.InteractionFail) != 0)
            {
                if (language == 1) parts.Add("فشل منحنى الترابط");
                else if (language == 2) parts.Add("кривая взаимодействия не выполнена");
                else parts.Add("interaction curve fail");
            }

            if ((Flags & ColumnDesignCheckFlags.RhoMinFail) != 0)
            {
                // Limits are printed with two decimals, so a RhoMinPercent of 1 shows as "1.00%".
                if (language == 1) parts.Add(string.Format("ρ أقل من الحد {0:0.00}%", RhoMinPercent));
                else if (language == 2) parts.Add(string.Format("ρ ниже минимума {0:0.00}%", RhoMinPercent));
                else parts.Add(string.Format("ρ below min {0:0.00}%", RhoMinPercent));
            }
            if ((Flags & ColumnDesignCheckFlags.RhoMaxFail) != 0)
            {
                if (language == 1) parts.Add(string.Format("ρ أعلى من الحد {0:0.00}%", RhoMaxPercent));
                else if (language == 2) parts.Add(string.Format("ρ выше максимума {0:0.00}%", RhoMaxPercent));
                else parts.Add(string.Format("ρ above max {0:0.00}%", RhoMaxPercent));
            }
            if ((Flags & ColumnDesignCheckFlags.NoSection) != 0)
            {
                if (language == 1) parts.Add("لا يوجد مقطع");
                else if (language == 2) parts.Add("нет сечения");
                else parts.Add("no section");
            }
            if ((Flags & ColumnDesignCheckFlags.SeismicTieFail) != 0)
            {
                if (language == 1) parts.Add("تباعد أساور زلزالي");
                else if (language == 2) parts.Add("шаг хомутов (сейсмика)");
                else parts.Add("seismic tie spacing");
            }
            if ((Flags & ColumnDesignCheckFlags.SeismicAshFail) != 0)
            {
                if (language == 1) parts.Add("Ash/s أساور");
                else if (language == 2) parts.Add("Ash/s хомутов");
                else parts.Add("seismic Ash/s");
            }

            string joined = string.Join(" | ", parts.ToArray());
            if (language == 1) return "التحقق: " + joined;
            if (language == 2) return "Проверка: " + joined;
            return "Checks: " + joined;
        }
    }

    public static class ColumnDesignCheckLogic
    {
        public static ColumnDesignCheckResult EvaluateValues(
            int storyIndex,
            double asProv,
            double rhoPercent,
            double rhoMinRatio,
            double rhoMaxRatio)
        {
            // Fields not set here keep their defaults, so Flags starts as None.
            ColumnDesignCheckResult r = new ColumnDesignCheckResult { Story = storyIndex };
            // Ratios arrive as fractions and are stored as percentages so they can be compared
            // with rhoPercent; for example, 0.01 becomes 1.0 and 0.04 becomes 4.0.
            double minP = rhoMinRatio * 100.0;
            double maxP = rhoMaxRatio * 100.0;
            r.RhoMinPercent = minP;
            r.RhoMaxPercent = maxP;
            r.AsProv = asProv;
            r.RhoPercent = rhoPercent;

            // Story indices below 1 are reported as having no section; Flags is assigned rather
            // than combined, and the ratio checks are skipped.
            if (storyIndex < 1)
            {
                r.Flags = ColumnDesignCheckFlags.NoSection;
                return r;
            }

            // A negative provided steel area counts as an interaction failure and returns before
            // the ratio limits are checked.
            if (asProv < 0)
            {
                r.Flags |= ColumnDesignCheckFlags.InteractionFail;
                return r;
            }

            // The tolerance keeps a ratio that equals a limit from failing through rounding.
            const double eps = 1e-9;
            // A zero or negative ratio skips the minimum check: rhoPercent 0 with minP 1.0 sets no
            // flag, while 0.8 sets RhoMinFail.
            if (rhoPercent > 0 && rhoPercent + eps < minP)
                r.Flags |= ColumnDesignCheckFlags.RhoMinFail;
            // A maximum of zero or less disables the upper check; with maxP 4.0, a rhoPercent of
            // 4.0 passes and 4.1 fails.
            if (maxP > 0 && rhoPercent > maxP + eps)
                r.Flags |= ColumnDesignCheckFlags.RhoMaxFail;

            return r;
        }

        public static void AppendSeismicTieCheck(
            ColumnDesignCheckResult result,
            double leastDimMm,
            double longBarDiamMm,
            double tieDiamMm,
            double spacingTopM,
            double spacingBottomM,
            int codeNo,
            double hxMm = 0,
            double agMm2 = 0,
            double achMm2 = 0,
            double bcMm = 0,
            double fcMPa = 0,
            double fytMPa = 0,
            int tieLegs = 2)
        {
            // Only results that cleared the section and interaction stage get seismic checks; all
            // other results are left untouched.
            if (result == null) return;
            if ((result.Flags & ColumnDesignCheckFlags.NoSection) != 0) return;
            if ((result.Flags & ColumnDesignCheckFlags.InteractionFail) != 0) return;

            // Spacings arrive in metres and are converted to millimetres, so 0.1 m becomes 100 mm.
            double sTopMm = spacingTopM * 1000.0;
            double sBotMm = spacingBottomM * 1000.0;
            // Larger spacing, used for the bottom zone when its own spacing is not given.
            double sWorst = Math.Max(sTopMm, sBotMm);

            // Both zones are checked as plastic-hinge zones with the same inputs except the
            // spacing. When bcMm is not positive, 0.8 of the least dimension is used instead, so
            // 400 mm gives 320 mm.
            AmsLiveColumnSeismicTieResult top = AmsLiveColumnServiceability.SeismicTieSpacing(
                new AmsLiveColumnSeismicTieInput
                {
                    LeastDimMm = leastDimMm,
                    LongBarDiamMm = longBarDiamMm,
                    TieDiamMm = tieDiamMm,
                    ProvidedSpacingMm = sTopMm,
                    InPlasticHingeZone = true,
                    CodeNo = codeNo,
                    HxMm = hxMm,
                    AgMm2 = agMm2,
                    AchMm2 = achMm2,
                    BcMm = bcMm > 0 ? bcMm : leastDimMm * 0.8,
                    FcMPa = fcMPa,
                    FytMPa = fytMPa,
                    TieLegs = tieLegs
                });

            // A bottom spacing of zero or less falls back to the larger of the two spacings, which
            // is then the top spacing whenever that is positive.
            AmsLiveColumnSeismicTieResult bot = AmsLiveColumnServiceability.SeismicTieSpacing(
                new AmsLiveColumnSeismicTieInput
                {
                    LeastDimMm = leastDimMm,
                    LongBarDiamMm = longBarDiamMm,
                    TieDiamMm = tieDiamMm,
                    ProvidedSpacingMm = sBotMm > 0 ? sBotMm : sWorst,
                    InPlasticHingeZone = true,
                    CodeNo = codeNo,
                    HxMm = hxMm,
                    AgMm2 = agMm2,
                    AchMm2 = achMm2,
                    BcMm = bcMm > 0 ? bcMm : leastDimMm * 0.8,
                    FcMPa = fcMPa,
                    FytMPa = fytMPa,
                    TieLegs = tieLegs
                });

            // A zone counts against the column only when its check was actually computed, and
            // either failing zone sets the flag.
            if ((top.Computed && !top.SpacingOk) || (bot.Computed && !bot.SpacingOk))
                result.Flags |= ColumnDesignCheckFlags.SeismicTieFail;
            // Ash/s is judged separately from spacing, so both seismic flags can be set together.
            if ((top.AshComputed && !top.AshOk) || (bot.AshComputed && !bot.AshOk))
                result.Flags |= ColumnDesignCheckFlags.SeismicAshFail;
        }

        /// <summary>
        /// Null entries are skipped, and a null array gives zero.
        /// </summary>
        public static int CountFailedStories(ColumnDesignCheckResult[] all)
        {
            if (all == null) return 0;
            int n = 0;
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i] != null && !all[i].Passed) n++;
            }
            return n;
        }
    }
}
