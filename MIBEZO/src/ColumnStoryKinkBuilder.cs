/*
 * Joins each visible top-story column bar to the bars below it, one story at a time, into a single
 * polyline. ApplyKinks first resets all hidden flags through ClearHidden. It then walks each
 * qualifying top-story bar downward: FindNearestInStory picks the closest unhidden bar in the next
 * story within 0.08. That bar either stretches the chain's z range or adds a two-point offset
 * step. Each matched bar is hidden so no other chain can claim it. The rebuilt points overwrite
 * the top bar's point arrays.
 */
namespace MIBEZO
{
    using System;

    /// <summary>
    /// Column verticals: same spliced bar index within a story = one longitudinal rebar.
    /// Top-story bars are chained down through the lower stories; where the column shifts,
    /// an offset kink is inserted and the matched lower-story bars are hidden.
    /// </summary>
    public static class ColumnStoryKinkBuilder
    {
        /// <summary>
        /// A lower-story bar farther than this in plan from the current chain position is not
        /// matched, and the chain stops there.
        /// </summary>
        private const double MatchTolM = 0.08;
        /// <summary>
        /// At or below this plan distance a matched bar counts as vertically aligned. Between 0.02
        /// and 0.08, for example 0.05, it is matched but gets an offset step.
        /// </summary>
        private const double AlignedTolM = 0.02;

        /// <summary>Column: GL bars stay independent polylines (one per spliced story).</summary>
        public static void ClearHidden(ColumnDesignerForm form)
        {
            if (form == null)
                return;
            if (form.ReinforcementBarNumberD > 0)
                form.EnsureDraftBarCapacity(form.ReinforcementBarNumberD);
            if (form.ReinforcementHiddenD == null)
                return;
            int n = form.ReinforcementBarNumberD;
            if (n < 1)
                return;
            if (n >= form.ReinforcementHiddenD.Length)
                n = form.ReinforcementHiddenD.Length - 1;
            for (int i = 1; i <= n; i++)
                form.ReinforcementHiddenD[i] = 0;
        }

        /// <summary>
        /// Bars with kind 9 or above, with fewer than two points, or outside the top story are
        /// never rebuilt. Calling this again starts from a full reset of the hidden flags.
        /// </summary>
        public static void ApplyKinks(ColumnDesignerForm form)
        {
            if (form == null || form.ReinforcementBarNumberD < 2)
            {
                ClearHidden(form);
                return;
            }

            form.EnsureDraftBarCapacity(form.ReinforcementBarNumberD);
            int gl = form.GetGlStoryCount();
            // Reset runs before the story check, so a model with fewer than two stories still ends
            // up with every bar visible.
            ClearHidden(form);
            if (gl < 2)
                return;

            int nBars = form.ReinforcementBarNumberD;
            int top = gl;

            for (int barIdx = 1; barIdx <= nBars; barIdx++)
            {
                // Only the highest story, whose number equals the story count, starts chains;
                // lower bars can only be absorbed into them.
                if (form.ReinforcementInGroupD[barIdx] != top)
                    continue;
                if (form.ReinforcementKindD[barIdx] >= 9)
                    continue;
                if (form.ReinforcementPointNumbersD[barIdx] < 2)
                    continue;
                if (form.ReinforcementHiddenD[barIdx] == 1)
                    continue;

                double xTopChain, yTopChain, zTop;
                if (!form.TryGetGlBarPoint(barIdx, 1, out xTopChain, out yTopChain, out zTop))
                    continue;

                double zBot;
                int pn = form.ReinforcementPointNumbersD[barIdx];
                double x1, y1;
                if (!form.TryGetGlBarPoint(barIdx, pn, out x1, out y1, out zBot))
                    continue;

                // Starting from two points and adding two per offset caps a chain at four offsets
                // (2, 4, 6, 8, 10 points).
                const int maxPts = 10;
                double[] nx = new double[maxPts + 2];
                double[] ny = new double[maxPts + 2];
                double[] nz = new double[maxPts + 2];
                int cnt = 0;

                double zHigh = form.ReinforcementPointZRD[barIdx, 1];
                double zLow = form.ReinforcementPointZRD[barIdx, form.ReinforcementPointNumbersD[barIdx]];
                // Only the first and last stored points are kept, so any intermediate points of
                // the top bar are discarded, even when nothing below matches.
                nx[++cnt] = form.ReinforcementPointXRD[barIdx, 1];
                ny[cnt] = form.ReinforcementPointYRD[barIdx, 1];
                nz[cnt] = zHigh;
                nx[++cnt] = form.ReinforcementPointXRD[barIdx, form.ReinforcementPointNumbersD[barIdx]];
                ny[cnt] = form.ReinforcementPointYRD[barIdx, form.ReinforcementPointNumbersD[barIdx]];
                nz[cnt] = zLow;
                // Sorts the two points so index 1 holds the lower z and the last index holds the
                // higher z.
                if (nz[1] > nz[2])
                {
                    Swap(ref nx[1], ref nx[2]);
                    Swap(ref ny[1], ref ny[2]);
                    Swap(ref nz[1], ref nz[2]);
                }

                double zChainTop = nz[cnt];

                double dx2 = 0.0, dy2 = 0.0;
                // The offset always comes from entry 1 of the frame deltas, whatever story is
                // being joined; a missing or short array leaves it zero.
                int lapBelowStory = 1;
                if (form.FrameDeltaX2 != null && lapBelowStory < form.FrameDeltaX2.Length)
                    dx2 = form.FrameDeltaX2[lapBelowStory];
                if (form.FrameDeltaY2 != null && lapBelowStory < form.FrameDeltaY2.Length)
                    dy2 = form.FrameDeltaY2[lapBelowStory];

                for (int st = top - 1; st >= 1; st--)
                {
                    // The search is centred on the previous matched bar's first GL point, not on
                    // the top bar, so chains can follow a column that drifts story by story.
                    int near = FindNearestInStory(form, nBars, st, xTopChain, yTopChain);
                    if (near < 1)
                        break;

                    double xn, yn, znLow;
                    if (!form.TryGetGlBarPoint(near, 1, out xn, out yn, out znLow))
                        break;

                    int pnNear = form.ReinforcementPointNumbersD[near];
                    double znHigh;
                    if (!form.TryGetGlBarPoint(near, pnNear, out x1, out y1, out znHigh))
                        break;

                    double znLow2 = System.Math.Min(form.ReinforcementPointZRD[near, 1], form.ReinforcementPointZRD[near, pnNear]);
                    double znHigh2 = System.Math.Max(form.ReinforcementPointZRD[near, 1], form.ReinforcementPointZRD[near, pnNear]);

                    double dist = System.Math.Sqrt((xTopChain - xn) * (xTopChain - xn) + (yTopChain - yn) * (yTopChain - yn));
                    double xTopNext = xn - dx2;
                    double yTopNext = yn - dy2;

                    // An aligned bar adds no points; it only widens the z range at both ends of
                    // the polyline.
                    if (dist <= AlignedTolM)
                    {
                        nz[1] = System.Math.Min(nz[1], znLow2);
                        nz[cnt] = System.Math.Max(nz[cnt], znHigh2);
                    }
                    else
                    {
                        // Stops joining further stories once another offset pair would exceed the
                        // point limit; bars below stay visible.
                        if (cnt + 2 > maxPts)
                            break;
                        // Moves the current last point to this z. Two points are then appended at
                        // the delta-shifted plan position, rounded to four decimals, running from
                        // this z up to the matched bar's top.
                        double bottomZ = System.Math.Max(zChainTop, znLow2);
                        nz[cnt] = bottomZ;
                        nx[++cnt] = System.Math.Round(xTopNext, 4);
                        ny[cnt] = System.Math.Round(yTopNext, 4);
                        nz[cnt] = bottomZ;
                        nx[++cnt] = System.Math.Round(xTopNext, 4);
                        ny[cnt] = System.Math.Round(yTopNext, 4);
                        nz[cnt] = znHigh2;
                    }

                    // Hiding here also removes the bar from later FindNearestInStory searches, so
                    // each lower bar joins at most one chain.
                    form.ReinforcementHiddenD[near] = 1;

                    xTopChain = xn;
                    yTopChain = yn;
                    zChainTop = znHigh2;
                }

                form.ReinforcementPointNumbersD[barIdx] = cnt;
                for (int i = 1; i <= cnt; i++)
                {
                    form.ReinforcementPointXRD[barIdx, i] = nx[i];
                    form.ReinforcementPointYRD[barIdx, i] = ny[i];
                    form.ReinforcementPointZRD[barIdx, i] = nz[i];
                }
            }
        }

        /// <summary>
        /// Returns 0 when no bar qualifies. Because the comparison uses &lt;=, an equally distant
        /// bar with a higher index wins a tie.
        /// </summary>
        private static int FindNearestInStory(ColumnDesignerForm form, int nBars, int story, double xW, double yW)
        {
            int best = 0;
            double bestD = MatchTolM;
            for (int ib = 1; ib <= nBars; ib++)
            {
                if (form.ReinforcementInGroupD[ib] != story)
                    continue;
                if (form.ReinforcementKindD[ib] >= 9)
                    continue;
                if (form.ReinforcementPointNumbersD[ib] < 2)
                    continue;
                if (form.ReinforcementHiddenD[ib] == 1)
                    continue;

                double xa, ya, z0;
                if (!form.TryGetGlBarPoint(ib, 1, out xa, out ya, out z0))
                    continue;
                double d = System.Math.Sqrt((xW - xa) * (xW - xa) + (yW - ya) * (yW - ya));
                if (d <= bestD)
                {
                    bestD = d;
                    best = ib;
                }
            }
            return best;
        }

        private static void Swap(ref double a, ref double b)
        {
            double t = a;
            a = b;
            b = t;
        }
    }
}
