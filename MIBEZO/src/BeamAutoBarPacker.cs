/*
 * Sizes longitudinal beam bars for a required steel area under a clear-spacing limit, and lays
 * packed bars out as a mirrored row for drawing. Pack subtracts the area of any existing bars,
 * then asks TryAssignDiameter for the bar count of one diameter and accepts it only if the whole
 * row still meets clear spacing. When nothing fits, ForceAssign keeps the area but gives up
 * spacing, and a warning is recorded. ApplyToArrays copies a PackResult into the 1-based group
 * columns of caller arrays. BeamBarWidthLayout later expands those columns into one diameter per
 * bar slot, placing matching pairs at corner slots first and then filling inward from both ends.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Clear-spacing-first bar packer for live beam As.
    /// </summary>
    public static class BeamAutoBarPacker
    {
        /// <summary>
        /// Bar diameters in mm, in ascending order; the diameter walk in Pack starts at index 1, so
        /// the leading 0 is never tried.
        /// </summary>
        public static readonly int[] DefaultCatalogMm = new int[] { 0, 6, 8, 10, 12, 14, 16, 18, 20, 22, 25, 28, 32 };

        /// <summary>
        /// Outcome of one packing: GroupCount is 0 (no bars), 1 (N1 bars of D1 mm) or 2 (existing
        /// N1×D1 plus new N2×D2). AsOk is false only when the required area is negative; SpacingOk
        /// reports whether the full row of bars meets the clear-spacing limit.
        /// </summary>
        public struct PackResult
        {
            public int GroupCount;
            public int N1;
            public int D1;
            public int N2;
            public int D2;
            public bool SpacingOk;
            public bool AsOk;
            public string Warning;
        }

        /// <summary>Clear spacing between adjacent bar surfaces (m) for N bars.</summary>
        public static double ClearSpacingM(double clearWidthM, int barCount, double diameterMm)
        {
            // A single bar has no neighbour, so a large sentinel stands in for unlimited spacing.
            if (barCount <= 1) return 10000d;
            if (clearWidthM <= 0d) return 0d;

            // clearWidthM is treated as the distance between the outermost bar centres, split into
            // barCount-1 equal gaps, with one diameter taken off each gap. Example: 0.30 m and 4
            // bars of 16 mm give 0.10 − 0.016 = 0.084 m.
            double center = clearWidthM / (barCount - 1);
            return center - (diameterMm / 1000d);
        }

        public static bool MeetsClearSpacing(double clearWidthM, int barCount, double diameterMm, double minClearM)
        {
            if (barCount <= 1) return true;
            // The 1e-9 slack keeps a row that lands exactly on the limit from failing on
            // floating-point rounding.
            return ClearSpacingM(clearWidthM, barCount, diameterMm) + 1e-9 >= minClearM;
        }

        public static int MaxBarsForClear(double clearWidthM, double diameterMm, double minClearM)
        {
            // Inverse of ClearSpacingM: each gap needs minClear plus one bar diameter, and n bars
            // need n-1 gaps. Example: a 0.30 m width with 16 mm bars and a 0.025 m clear gap gives
            // a step of 0.041 and floor(7.32)+1 = 8 bars. Their spacing of 0.30/7 − 0.016 ≈ 0.027
            // m still passes.
            double step = minClearM + (diameterMm / 1000d);
            // A zero step or no width gives one bar, a count that MeetsClearSpacing always
            // accepts.
            if (step <= 1e-9 || clearWidthM <= 0d) return 1;
            int n = (int)Math.Floor(clearWidthM / step) + 1;
            if (n < 1) n = 1;
            return n;
        }

        /// <summary>
        /// Returns the first layout that meets both the area and clear spacing, or else a
        /// best-effort one. With walkDiameters it tries catalog diameters from the smallest up,
        /// skipping those below minCatalogDiameterMm; otherwise it tries only preferredDiameterMm.
        /// Each warning is stored in the result and also appended to warnings when that list is
        /// given.
        /// </summary>
        public static PackResult Pack(double asReqMm2, double clearWidthM, double minClearCm, int preferredDiameterMm,
            bool walkDiameters, int minCatalogDiameterMm, int existingBars, int existingDiamMm,
            List<string> warnings, string locationLabel)
        {
            var r = new PackResult();
            // minClearCm arrives in cm while widths are in m; a negative minimum is treated as no
            // minimum.
            double minClearM = minClearCm / 100.0;
            if (minClearM < 0d) minClearM = 0d;

            // A negative required area is treated as an inadequate section: the result keeps
            // GroupCount 0 and both flags false.
            if (asReqMm2 < 0d)
            {
                r.AsOk = false;
                r.Warning = locationLabel + ": As inadequate (-1)";
                if (warnings != null) warnings.Add(r.Warning);
                return r;
            }

            // Area already supplied by existing bars, π·d²/4 per bar; only the shortfall is
            // packed. Example: 2 existing Ø16 give 402 mm², so a 1000 mm² requirement leaves 598
            // mm².
            double asExisting = 0d;
            if (existingBars > 0 && existingDiamMm > 0)
                asExisting = existingBars * Math.PI * existingDiamMm * existingDiamMm / 4d;

            double asNeed = asReqMm2 - asExisting;
            if (asNeed < 0d) asNeed = 0d;
            // Existing bars already cover the demand. They are returned as the only group with
            // their spacing still checked, or no bars are returned when there are none.
            if (asNeed <= 1e-6)
            {
                if (existingBars > 0)
                {
                    r.GroupCount = 1;
                    r.N1 = existingBars;
                    r.D1 = existingDiamMm;
                    r.SpacingOk = MeetsClearSpacing(clearWidthM, existingBars, existingDiamMm, minClearM);
                    r.AsOk = true;
                    if (!r.SpacingOk)
                    {
                        r.Warning = locationLabel + ": existing bars violate clear spacing";
                        if (warnings != null) warnings.Add(r.Warning);
                    }
                }
                else
                {
                    r.GroupCount = 0;
                    r.AsOk = true;
                    r.SpacingOk = true;
                }

                return r;
            }

            var catalog = DefaultCatalogMm;
            if (walkDiameters)
            {
                // Ascending order means the first passing diameter is the smallest that fits.
                // Example: 600 mm² in 0.25 m with a 0.025 m clear gap. Ø6 needs 22 bars (gap ≈
                // 0.006 m) and Ø8 needs 12 (≈ 0.015 m). Ø10 needs 8 (0.25/7 − 0.010 ≈ 0.026 m) and
                // is chosen.
                for (int catalogIndex = 1; catalogIndex < catalog.Length; catalogIndex++)
                {
                    int d = catalog[catalogIndex];
                    if (d < minCatalogDiameterMm) continue;
                    if (TryAssignDiameter(asNeed, clearWidthM, minClearM, d, existingBars, existingDiamMm, ref r))
                    {
                        r.AsOk = true;
                        r.SpacingOk = true;
                        return r;
                    }
                }

                // No catalog diameter fits, so the packer falls back to the largest one, or to
                // minCatalogDiameterMm if that is larger, which needs the fewest bars.
                int last = catalog[catalog.Length - 1];
                if (last < minCatalogDiameterMm) last = minCatalogDiameterMm;
                ForceAssign(asNeed, last, existingBars, existingDiamMm, ref r);
                // The area is met by construction, so AsOk is true. SpacingOk is recomputed over
                // existing plus new bars using the larger diameter, and in this branch the warning
                // is recorded whatever that result is.
                r.AsOk = true;
                int total = CountTotal(ref r);
                r.SpacingOk = MeetsClearSpacing(clearWidthM, total, MaxDiam(ref r), minClearM);
                r.Warning = locationLabel + ": clear spacing not met — best-effort bars assigned";
                if (warnings != null) warnings.Add(r.Warning);
            }
            else
            {
                // Without the walk only one diameter is tried; a non-positive preference falls
                // back to 14 mm.
                int d = preferredDiameterMm > 0 ? preferredDiameterMm : 14;
                if (TryAssignDiameter(asNeed, clearWidthM, minClearM, d, existingBars, existingDiamMm, ref r))
                {
                    r.AsOk = true;
                    r.SpacingOk = true;
                    return r;
                }

                // The same diameter is forced in: the area is kept, and spacing is warned about
                // only when it fails.
                ForceAssign(asNeed, d, existingBars, existingDiamMm, ref r);
                int total = CountTotal(ref r);
                r.AsOk = true;
                r.SpacingOk = MeetsClearSpacing(clearWidthM, total, MaxDiam(ref r), minClearM);
                if (!r.SpacingOk)
                {
                    r.Warning = locationLabel + ": clear spacing not met with Ø" + d;
                    if (warnings != null) warnings.Add(r.Warning);
                }
            }

            return r;
        }

        /// <summary>
        /// Computes the new-bar count for one diameter and writes it into r only when the combined
        /// row passes. On failure r is left untouched, so Pack can go on trying other diameters.
        /// </summary>
        static bool TryAssignDiameter(double needMm2, double clearWidthM, double minClearM, int dMm,
            int existingBars, int existingDiamMm, ref PackResult r)
        {
            double asOne = Math.PI * dMm * dMm / 4d;
            if (asOne <= 1e-9) return false;

            // Rounded up so the new bars never fall short of the need; at least one bar is always
            // added.
            int nNew = (int)Math.Ceiling(needMm2 / asOne);
            if (nNew < 1) nNew = 1;

            int total = nNew + existingBars;
            // Spacing of the combined row is judged with the larger of the two diameters, the
            // stricter case when sizes mix.
            double d1 = existingBars > 0 ? Math.Max(dMm, existingDiamMm) : dMm;
            if (MeetsClearSpacing(clearWidthM, total, d1, minClearM))
            {
                // Existing bars keep group 1 and the new ones go in group 2, which is how
                // CountTotal and MaxDiam read the result.
                if (existingBars > 0)
                {
                    r.GroupCount = 2;
                    r.N1 = existingBars;
                    r.D1 = existingDiamMm;
                    r.N2 = nNew;
                    r.D2 = dMm;
                }
                else
                {
                    r.GroupCount = 1;
                    r.N1 = nNew;
                    r.D1 = dMm;
                    r.N2 = 0;
                    r.D2 = 0;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same count rule as TryAssignDiameter but with no spacing test; a diameter with zero area
        /// yields one bar.
        /// </summary>
        static void ForceAssign(double needMm2, int dMm, int existingBars, int existingDiamMm, ref PackResult r)
        {
            double asOne = Math.PI * dMm * dMm / 4d;
            int nNew = asOne > 0d ? (int)Math.Ceiling(needMm2 / asOne) : 1;
            if (nNew < 1) nNew = 1;
            if (existingBars > 0)
            {
                r.GroupCount = 2;
                r.N1 = existingBars;
                r.D1 = existingDiamMm;
                r.N2 = nNew;
                r.D2 = dMm;
            }
            else
            {
                r.GroupCount = 1;
                r.N1 = nNew;
                r.D1 = dMm;
            }
        }

        /// <summary>
        /// Counts the bars in the groups that GroupCount marks as in use; N2 is ignored for
        /// single-group results.
        /// </summary>
        static int CountTotal(ref PackResult r)
        {
            int t = 0;
            if (r.GroupCount >= 1) t += r.N1;
            if (r.GroupCount >= 2) t += r.N2;
            return t;
        }

        /// <summary>
        /// Largest diameter in use, the one the spacing checks are made with.
        /// </summary>
        static int MaxDiam(ref PackResult r)
        {
            int m = r.D1;
            if (r.GroupCount >= 2 && r.D2 > m) m = r.D2;
            return m;
        }

        /// <summary>
        /// Writes one result into row index of caller arrays whose columns 1 and 2 hold the two
        /// groups; column 0 is not touched. A null gr, no or d leaves everything unchanged. ki is
        /// optional and receives kind in both columns.
        /// </summary>
        public static void ApplyToArrays(PackResult r, int index, int[] gr, int[,] no, int[,] d, int[,] ki, int kind)
        {
            if (gr == null || no == null || d == null) return;
            gr[index] = r.GroupCount;
            // Both columns are cleared first, so a second group from an earlier result does not
            // survive when the new result has fewer groups.
            for (int c = 1; c <= 2; c++)
            {
                no[index, c] = 0;
                d[index, c] = 0;
                if (ki != null) ki[index, c] = kind;
            }

            if (r.GroupCount >= 1)
            {
                no[index, 1] = r.N1;
                d[index, 1] = r.D1;
                if (ki != null) ki[index, 1] = kind;
            }

            if (r.GroupCount >= 2)
            {
                no[index, 2] = r.N2;
                d[index, 2] = r.D2;
                if (ki != null) ki[index, 2] = kind;
            }
        }
    }

    /// <summary>Symmetric bar row for drawing, built from packed groups.</summary>
    public static class BeamBarWidthLayout
    {
        /// <summary>
        /// Builds a full top or bottom row from the diameters in the packed group rows, filling corner slots first
        /// so B&amp;B counts stay consistent.
        /// </summary>
        public static int[] BuildSymmetricRowFromGroups(int groupCount, int[,] no, int[,] d, int index,
            int preferredCornerDiamMm, int stirrupLegCount, bool[] cornerMask = null)
        {
            // Expands each group into one inventory entry per bar; for example, 2Ø16 and 3Ø12 give
            // [16,16,12,12,12]. Groups with a non-positive count or diameter add nothing.
            var inv = new List<int>();
            if (groupCount < 1 || no == null || d == null) return inv.ToArray();
            for (int c = 1; c <= groupCount; c++)
            {
                int n = no[index, c];
                int dia = d[index, c];
                if (n < 1 || dia < 1) continue;
                for (int k = 0; k < n; k++) inv.Add(dia);
            }

            // With no preference given, the diameter of the first listed bar is favoured for the
            // corners.
            if (preferredCornerDiamMm < 1 && inv.Count > 0)
                preferredCornerDiamMm = inv[0];
            return BuildSymmetricRow(inv.ToArray(), preferredCornerDiamMm, stirrupLegCount, cornerMask);
        }

        /// <summary>
        /// Places each inventory diameter into one of inventory.Length slots so that mirrored slots
        /// hold equal sizes where the counts allow. Corner slots are filled first in mirrored
        /// pairs, then the remaining mirrored pairs from the ends inward, then the middle slot. A
        /// last pass fills anything still empty.
        /// </summary>
        public static int[] BuildSymmetricRow(int[] inventory, int preferredCornerDiamMm, int stirrupLegCount,
            bool[] cornerMask = null)
        {
            if (inventory == null || inventory.Length == 0) return new int[0];
            int L = inventory.Length;
            if (L == 1) return new[] { inventory[0] };

            // Remaining count per positive diameter; Dec removes a key when its count reaches
            // zero.
            var freq = new Dictionary<int, int>();
            for (int i = 0; i < L; i++)
            {
                int d = inventory[i];
                if (d < 1) continue;
                if (!freq.ContainsKey(d)) freq[d] = 0;
                freq[d]++;
            }

            var row = new int[L];
            var filled = new bool[L];
            // A mask with fewer than two corners is ignored in favour of evenly spread slots
            // derived from the stirrup leg count.
            var corners = CornerIndicesFromMask(cornerMask, L);
            if (corners.Length < 2) corners = CornerSlotIndices(L, stirrupLegCount);

            // Corners are paired from the outside in: the p-th from the left with the p-th from
            // the right. Example: inventory [16,16,12,12,12] with preference 16 and two legs gives
            // corners [0,4], filled with 16 and 16.
            for (int p = 0; p < corners.Length / 2; p++)
            {
                int sl = corners[p];
                int sr = corners[corners.Length - 1 - p];
                if (sl == sr)
                {
                    int d = PickDiameter(freq, preferredCornerDiamMm, false, true);
                    if (d > 0)
                    {
                        row[sl] = d;
                        filled[sl] = true;
                        Dec(freq, d);
                    }
                    continue;
                }

                // The preferred diameter is used if two of it are left, otherwise the most
                // plentiful pair. When no size has two bars left, corner pairing stops and later
                // passes fill the rest.
                int pair = PickDiameter(freq, preferredCornerDiamMm, true, true);
                if (pair <= 0) pair = PickDiameter(freq, preferredCornerDiamMm, true, false);
                if (pair <= 0)
                    break;
                row[sl] = pair;
                row[sr] = pair;
                filled[sl] = true;
                filled[sr] = true;
                Dec(freq, pair);
                Dec(freq, pair);
            }

            // Continuing the example: slots 1 and 3 are both empty and take the 12 mm pair,
            // leaving one 12 for the middle. The row becomes [16,12,12,12,16].
            for (int offset = 0; offset < L / 2; offset++)
            {
                int a = offset;
                int b = L - 1 - offset;
                if (filled[a] && filled[b]) continue;
                // Without a matching pair, the two mirrored slots take single bars, which may
                // differ in size.
                if (!filled[a] && !filled[b])
                {
                    int pair = PickDiameter(freq, preferredCornerDiamMm, true, false);
                    if (pair > 0)
                    {
                        row[a] = pair;
                        row[b] = pair;
                        filled[a] = true;
                        filled[b] = true;
                        Dec(freq, pair);
                        Dec(freq, pair);
                    }
                    else
                    {
                        int d = PickDiameter(freq, preferredCornerDiamMm, false, false);
                        if (d > 0)
                        {
                            row[a] = d;
                            filled[a] = true;
                            Dec(freq, d);
                        }
                        int d2 = PickDiameter(freq, preferredCornerDiamMm, false, false);
                        if (d2 > 0)
                        {
                            row[b] = d2;
                            filled[b] = true;
                            Dec(freq, d2);
                        }
                    }
                }
                else if (!filled[a])
                {
                    // The other side is already a corner, so this slot takes any remaining bar.
                    int d = PickDiameter(freq, preferredCornerDiamMm, false, false);
                    if (d > 0)
                    {
                        row[a] = d;
                        filled[a] = true;
                        Dec(freq, d);
                    }
                }
                else if (!filled[b])
                {
                    int d = PickDiameter(freq, preferredCornerDiamMm, false, false);
                    if (d > 0)
                    {
                        row[b] = d;
                        filled[b] = true;
                        Dec(freq, d);
                    }
                }
            }

            // An odd length leaves a centre slot that no mirrored pair reaches.
            if (L % 2 == 1)
            {
                int mid = L / 2;
                if (!filled[mid])
                {
                    int d = PickDiameter(freq, preferredCornerDiamMm, false, false);
                    if (d > 0)
                    {
                        row[mid] = d;
                        filled[mid] = true;
                        Dec(freq, d);
                    }
                }
            }

            // Fallback for slots still empty: take any remaining bar, else this slot's own
            // inventory entry, else the preferred diameter or 12 mm. As a result the returned row
            // has no zero slots.
            for (int i = 0; i < L; i++)
            {
                if (filled[i] && row[i] > 0) continue;
                int d = PickDiameter(freq, preferredCornerDiamMm, false, false);
                if (d <= 0 && inventory.Length > i)
                    d = inventory[i];
                if (d <= 0)
                    d = preferredCornerDiamMm > 0 ? preferredCornerDiamMm : 12;
                row[i] = d;
                filled[i] = true;
                if (freq.ContainsKey(d) && freq[d] > 0)
                    Dec(freq, d);
            }

            return row;
        }

        /// <summary>
        /// Marks and returns the first unused slot of the requested diameter, or else the first
        /// unused slot of any size. Returns 0 when the inputs are null or empty, or when every slot
        /// is used.
        /// </summary>
        public static int ClaimSlot(int[] row, bool[] used, int diameterMm)
        {
            if (row == null || used == null || row.Length == 0) return 0;
            for (int i = 0; i < row.Length; i++)
            {
                if (!used[i] && row[i] == diameterMm)
                {
                    used[i] = true;
                    return i;
                }
            }

            for (int i = 0; i < row.Length; i++)
            {
                if (!used[i])
                {
                    used[i] = true;
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Positions of true entries, looking only at the first min(barCount, mask length) slots;
        /// the result is empty for a null mask.
        /// </summary>
        public static int[] CornerIndicesFromMask(bool[] cornerMask, int barCount)
        {
            var list = new List<int>();
            if (cornerMask == null || barCount < 1) return list.ToArray();
            int n = Math.Min(barCount, cornerMask.Length);
            for (int i = 0; i < n; i++)
            {
                if (cornerMask[i]) list.Add(i);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Spreads corner slots, one per stirrup leg, evenly across the row and always includes
        /// both end slots.
        /// </summary>
        public static int[] CornerSlotIndices(int barCount, int stirrupLegCount)
        {
            if (barCount <= 0) return new int[0];
            if (barCount == 1) return new[] { 0 };

            // The leg count is clamped to 2..barCount and made even so corners can be paired; for
            // example, 3 legs on 5 bars becomes 2.
            int legs = stirrupLegCount;
            if (legs < 2) legs = 2;
            if (legs > barCount) legs = barCount;
            if (legs % 2 == 1) legs--;
            if (legs < 2) legs = 2;

            var indices = new List<int>(legs);
            for (int i = 0; i < legs; i++)
            {
                // Evenly spaced positions are rounded to a slot and consecutive duplicates
                // dropped. Example: 6 bars and 4 legs give 0, round(1.67)=2, round(3.33)=3 and 5.
                int idx = (int)Math.Round(i * (barCount - 1.0) / (legs - 1));
                if (idx < 0) idx = 0;
                if (idx > barCount - 1) idx = barCount - 1;
                if (indices.Count == 0 || indices[indices.Count - 1] != idx)
                    indices.Add(idx);
            }

            // Both end slots are forced in even if rounding missed them.
            if (indices[0] != 0)
                indices.Insert(0, 0);
            if (indices[indices.Count - 1] != barCount - 1)
                indices.Add(barCount - 1);

            // Adding the ends can make the count odd, so middle entries are dropped until it is
            // even, letting the corner pairing in BuildSymmetricRow reach every entry.
            while (indices.Count > 2 && indices.Count % 2 == 1)
                indices.RemoveAt(indices.Count / 2);
            if (indices.Count % 2 == 1 && indices.Count > 1)
                indices.RemoveAt(indices.Count / 2);

            return indices.ToArray();
        }

        /// <summary>
        /// Returns a diameter with at least one bar left, or two when needPair, or 0 if none
        /// qualifies. The preferred size wins when allowed and available. Otherwise the most
        /// plentiful size wins, with ties going to the larger diameter, so the choice does not
        /// depend on dictionary order.
        /// </summary>
        static int PickDiameter(Dictionary<int, int> freq, int preferred, bool needPair, bool preferPreferred)
        {
            if (preferPreferred && preferred > 0 && freq.ContainsKey(preferred))
            {
                int c = freq[preferred];
                if ((needPair && c >= 2) || (!needPair && c >= 1))
                    return preferred;
            }

            int bestD = 0;
            int bestC = -1;
            foreach (var kv in freq)
            {
                int d = kv.Key;
                int c = kv.Value;
                if (needPair && c < 2) continue;
                if (!needPair && c < 1) continue;
                if (c > bestC || (c == bestC && d > bestD))
                {
                    bestD = d;
                    bestC = c;
                }
            }

            return bestD;
        }

        /// <summary>
        /// Removes the key at zero so exhausted sizes disappear from the counts.
        /// </summary>
        static void Dec(Dictionary<int, int> freq, int d)
        {
            if (!freq.ContainsKey(d)) return;
            freq[d]--;
            if (freq[d] <= 0) freq.Remove(d);
        }
    }

    /// <summary>
    /// Per-span check outcome: Flags gathers one bit per failed check, and the other fields keep
    /// the numbers those checks used so Summary can print them.
    /// </summary>
    public sealed class BeamDesignCheckResult
    {
        public int Span;
        public BeamDesignCheckFlags Flags;
        public double AsReqTop;
        public double AsProvTop;
        public double AsReqBot;
        public double AsProvBot;
        public double ShearReq;
        public double ClearSpacingTopCm;
        public double ClearSpacingBotCm;
        public double MinClearSpacingCm;
        public double CoverTopCm;
        public double CoverBotCm;
        public double CoverSideCm;
        public double StirrupSpacingCm;
        public double MaxStirrupSpacingCm;

        public bool Passed { get { return Flags == BeamDesignCheckFlags.None; } }

        /// <summary>
        /// Languages 1 and 2 select two other translations and any other value gives English. Only
        /// failed checks are listed, each with its numbers, joined by a middle dot after a warning
        /// prefix.
        /// </summary>
        public string Summary(int language)
        {
            if (Passed)
            {
                if (language == 1) return "التحقق: مقبول";
                if (language == 2) return "Проверка: OK";
                return "Checks: OK";
            }

            var parts = new List<string>();
            if ((Flags & BeamDesignCheckFlags.AsTopFail) != 0)
            {
                if (language == 1) parts.Add(string.Format("As أعلى {0:0}/{1:0} مم²", AsReqTop, AsProvTop));
                else if (language == 2) parts.Add(string.Format("As верх {0:0}/{1:0}", AsReqTop, AsProvTop));
                else parts.Add(string.Format("Top As req/prov {0:0}/{1:0} mm²", AsReqTop, AsProvTop));
            }

            if ((Flags & BeamDesignCheckFlags.AsBotFail) != 0)
            {
                if (language == 1) parts.Add(string.Format("As أسفل {0:0}/{1:0} مم²", AsReqBot, AsProvBot));
                else if (language == 2) parts.Add(string.Format("As низ {0:0}/{1:0}", AsReqBot, AsProvBot));
                else parts.Add(string.Format("Bot As req/prov {0:0}/{1:0} mm²", AsReqBot, AsProvBot));
            }

            if ((Flags & BeamDesignCheckFlags.ShearFail) != 0)
            {
                if (language == 1) parts.Add(string.Format("قص مطلوب غير محقق ({0:0})", ShearReq));
                else if (language == 2) parts.Add(string.Format("срез не обеспечен ({0:0})", ShearReq));
                else parts.Add(string.Format("shear not satisfied ({0:0})", ShearReq));
            }

            if ((Flags & BeamDesignCheckFlags.SpacingTopFail) != 0)
            {
                if (language == 1) parts.Add(string.Format("تباعد علوي {0:0.0} < حد {1:0.0} سم", ClearSpacingTopCm, MinClearSpacingCm));
                else if (language == 2) parts.Add(string.Format("шаг верх {0:0.0} < мин {1:0.0} см", ClearSpacingTopCm, MinClearSpacingCm));
                else parts.Add(string.Format("top clear {0:0.0} < min {1:0.0} cm", ClearSpacingTopCm, MinClearSpacingCm));
            }

            if ((Flags & BeamDesignCheckFlags.SpacingBotFail) != 0)
            {
                if (language == 1) parts.Add(string.Format("تباعد سفلي {0:0.0} < حد {1:0.0} سم", ClearSpacingBotCm, MinClearSpacingCm));
                else if (language == 2) parts.Add(string.Format("шаг низ {0:0.0} < мин {1:0.0} см", ClearSpacingBotCm, MinClearSpacingCm));
                else parts.Add(string.Format("bot clear {0:0.0} < min {1:0.0} cm", ClearSpacingBotCm, MinClearSpacingCm));
            }

            if ((Flags & BeamDesignCheckFlags.CoverFail) != 0)
            {
                // Covers are held in cm and printed in mm, hence the factor of 10.
                if (language == 1) parts.Add(string.Format("تغطية ع/س {0:0}/{1:0} مم ناقصة", CoverTopCm * 10d, CoverBotCm * 10d));
                else if (language == 2) parts.Add(string.Format("защитный слой {0:0}/{1:0} мм", CoverTopCm * 10d, CoverBotCm * 10d));
                else parts.Add(string.Format("cover T/B {0:0}/{1:0} mm missing/zero", CoverTopCm * 10d, CoverBotCm * 10d));
            }

            if ((Flags & BeamDesignCheckFlags.StirrupSpacingFail) != 0)
            {
                if (language == 1) parts.Add(string.Format("أساور {0:0} سم > الحد {1:0} سم", StirrupSpacingCm, MaxStirrupSpacingCm));
                else if (language == 2) parts.Add(string.Format("хомуты {0:0} см > макс {1:0} см", StirrupSpacingCm, MaxStirrupSpacingCm));
                else parts.Add(string.Format("stirrups {0:0} cm > max {1:0} cm", StirrupSpacingCm, MaxStirrupSpacingCm));
            }

            if ((Flags & BeamDesignCheckFlags.DeflectionFail) != 0)
            {
                if (language == 1) parts.Add("السهم يتجاوز الحد");
                else if (language == 2) parts.Add("прогиб выше предела");
                else parts.Add("deflection over limit");
            }

            if ((Flags & BeamDesignCheckFlags.CrackFail) != 0)
            {
                if (language == 1) parts.Add("فحص الشق يتجاوز الحد");
                else if (language == 2) parts.Add("трещина шире предела");
                else parts.Add("crack width over limit");
            }

            string prefix = language == 1 ? "تنبيه: " : language == 2 ? "Внимание: " : "Warn: ";
            return prefix + string.Join(" · ", parts.ToArray());
        }
    }

    public sealed class BeamQuantityRow
    {
        public string Category;
        public int DiameterMm;
        public int Bars;
        public double TotalLengthM;
        public double WeightKg;
        public string Note;
    }
}
