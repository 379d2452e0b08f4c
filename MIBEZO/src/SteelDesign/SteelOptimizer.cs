/*
 * Picks, for each steel frame member, the lightest candidate section whose design check passes,
 * then writes the chosen sections back through host callbacks. Search gathers members into
 * buckets, one per role and design group or one per frame, and orders buckets without a web role
 * before web buckets. For each bucket it filters and sorts the candidate pool by the cell rules
 * and an optional chord depth cap, then asks the design code for a ratio for each member against
 * each candidate until one passes them all. The chord depth and area recorded per group while
 * chords are sized are state read by the later web buckets, so the bucket order matters.
 * SteelOptimizeCommit then counts the picks that change a section and applies them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MIBEZO.SteelDesign
{
    /// <summary>A cell rule. Empty scoping fields mean the rule is global.</summary>
    public sealed class SteelOptRule
    {
        /// <summary>
        /// Depth bounds and the thickness floor are in the candidate's own units; a value of zero
        /// or less turns that bound off, and each bound is checked with a 1e-9 tolerance.
        /// </summary>
        public double MinDepth;
        public double MaxDepth;
        public double MinThickness;
        /// <summary>
        /// Comma, semicolon or space separated tokens matched against the designation, a name
        /// prefix or a shape keyword; blank means no family limit.
        /// </summary>
        public string Families = "";
        /// <summary>
        /// Comma or semicolon separated section indices or names; when not blank, only listed
        /// candidates pass.
        /// </summary>
        public string CustomList = "";
        /// <summary>
        /// Role is compared after SteelRoles.Canonical and group after trimming, both ignoring
        /// case; blank means the rule applies to every member.
        /// </summary>
        public string Role = "";
        public string Group = "";
    }

    public sealed class SteelOptRequest
    {
        /// <summary>
        /// Search treats a value of zero or less as 1.0.
        /// </summary>
        public double TargetRatio = 1.0;
        /// <summary>
        /// When true, members sharing a role and a non-empty group are sized together and get one
        /// section; otherwise each frame is its own bucket.
        /// </summary>
        public bool SameSectionPerGroup = true;
        /// <summary>
        /// When true, a web bucket may not take a section deeper than the chord recorded for its
        /// group, nor one of equal depth and larger area.
        /// </summary>
        public bool WebNotLargerThanChord = true;
        /// <summary>
        /// Every rule whose scope matches a member must allow a candidate, so the rules combine by
        /// AND.
        /// </summary>
        public List<SteelOptRule> Rules = new List<SteelOptRule>();
    }

    /// <summary>One optimized frame: old and new section, old and new ratio.</summary>
    public sealed class SteelOptPick
    {
        public int FrameIndex;
        public string Name = "";
        public string Role = "";
        public string Group = "";
        public int OldSection;
        public string OldName = "";
        public double OldRatio;
        public int NewSection;
        public string NewName = "";
        /// <summary>
        /// Ratio of the new section from the same evaluation path; equals OldRatio for NO_PASS, and
        /// is 0 when the evaluation returns null.
        /// </summary>
        public double NewRatio;
        /// <summary>
        /// True only when a passing section differs by index from the old one.
        /// </summary>
        public bool Change;
        /// <summary>
        /// "NO_PASS" when no candidate passed, "KEEP" when the lightest passing section is the
        /// current one, empty for a real change.
        /// </summary>
        public string Note = "";
    }

    /// <summary>
    /// Fewest-section least-weight selection. Members in one design group
    /// share one section, chords first so their depth can cap the webs.
    /// </summary>
    public static class SteelOptimizer
    {
        /// <summary>
        /// Walks groups, chords before webs, taking the lightest candidate
        /// that passes every member of a group. A group nothing passes keeps
        /// its section and is marked NO_PASS. Results come back per member.
        /// </summary>
        public static List<SteelOptPick> Search(IList<SteelPrepared> members, IList<SteelCandidate> sections, SteelOptRequest request, IDesignCode code)
        {
            List<SteelOptPick> picks = new List<SteelOptPick>();
            // No members gives an empty list; a null request falls back to defaults and null
            // sections to an empty pool, so every bucket then ends NO_PASS.
            if (members == null || members.Count == 0) return picks;
            if (request == null) request = new SteelOptRequest();
            if (sections == null) sections = new SteelCandidate[0];

            double target = request.TargetRatio > 0 ? request.TargetRatio : 1.0;

            // buckets: one per group when same-section is wanted, else per member
            List<List<SteelPrepared>> buckets = new List<List<SteelPrepared>>();
            // Keys ignore case, so groups "G1" and "g1" with the same role share one bucket; the
            // list keeps buckets in first-seen order before sorting.
            Dictionary<string, List<SteelPrepared>> byKey = new Dictionary<string, List<SteelPrepared>>(StringComparer.OrdinalIgnoreCase);
            foreach (SteelPrepared p in members)
            {
                // Members flagged NOT_STEEL get no pick at all, unlike NO_PASS members, which are
                // still reported.
                if (p == null || p.Skip == "NOT_STEEL") continue;
                // The newline separator keeps role and group from running together; e.g. role R
                // with group G1 gives "R\nG1", while a member without a group gets "frame\n7" from
                // its frame index.
                string key = request.SameSectionPerGroup && !string.IsNullOrEmpty(p.Group)
                    ? p.Role + "\n" + p.Group
                    : "frame\n" + p.FrameIndex.ToString(CultureInfo.InvariantCulture);
                List<SteelPrepared> bucket;
                if (!byKey.TryGetValue(key, out bucket))
                {
                    bucket = new List<SteelPrepared>();
                    byKey[key] = bucket;
                    buckets.Add(bucket);
                }
                bucket.Add(p);
            }
            // chords first, webs later, so sizing a web sees the chord depth
            buckets.Sort(delegate(List<SteelPrepared> a, List<SteelPrepared> b)
            {
                // Only web versus non-web is compared, so every non-web bucket, chords among them,
                // sorts ahead of every web bucket; each bucket holds at least one member, so a[0]
                // exists.
                int webA = SteelRoles.IsWeb(a[0].Role) ? 1 : 0;
                int webB = SteelRoles.IsWeb(b[0].Role) ? 1 : 0;
                return webA.CompareTo(webB);
            });

            // chord depth cap per group
            Dictionary<string, double> chordDepth = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, double> chordArea = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

            // candidate lookup by section index
            Dictionary<int, SteelCandidate> byIndex = new Dictionary<int, SteelCandidate>();
            // A later candidate with the same Index replaces an earlier one.
            foreach (SteelCandidate c in sections) if (c != null) byIndex[c.Index] = c;

            foreach (List<SteelPrepared> bucket in buckets)
            {
                SteelPrepared head = bucket[0];
                bool web = SteelRoles.IsWeb(head.Role);
                double capDepth = 0.0, capArea = 0.0;
                bool cap = false;
                // The cap applies only when a chord of the same group was already recorded; a web
                // with no chord entry is sized without a cap.
                if (request.WebNotLargerThanChord && web && !string.IsNullOrEmpty(head.Group) && chordDepth.TryGetValue(head.Group, out capDepth))
                {
                    cap = true;
                    chordArea.TryGetValue(head.Group, out capArea);
                }

                // Rules and cap are judged on the bucket's first member only, which holds for all
                // members because the bucket key fixes role and group.
                List<SteelCandidate> pool = Filter(sections, head, request.Rules, cap, capDepth, capArea);
                int chosenIndex = Lightest(bucket, pool, code, target);
                SteelCandidate chosen = null;
                // A non-positive index from Lightest means no candidate passed, leaving chosen
                // null.
                if (chosenIndex > 0) byIndex.TryGetValue(chosenIndex, out chosen);

                // A chord records a depth even when nothing passed, falling back to its current
                // section, so webs are still capped by what the chord keeps.
                if (SteelRoles.IsChord(head.Role))
                {
                    SteelCandidate keep = chosen;
                    if (keep == null && byIndex.ContainsKey(head.SectionIndex)) keep = byIndex[head.SectionIndex];
                    if (keep != null && !string.IsNullOrEmpty(head.Group))
                    {
                        double previous;
                        // With several chord buckets in one group the shallowest wins; e.g. chords
                        // at depth 300 and 250 leave a cap of 250 with that section's area.
                        if (!chordDepth.TryGetValue(head.Group, out previous) || keep.Depth < previous)
                        {
                            chordDepth[head.Group] = keep.Depth;
                            chordArea[head.Group] = keep.Area;
                        }
                    }
                }

                foreach (SteelPrepared p in bucket)
                {
                    // the old ratio runs the very same code path, not a code branch
                    double oldRatio = RatioOf(p, p.Input == null ? null : p.Input.Section, code);

                    SteelOptPick pick = new SteelOptPick
                    {
                        FrameIndex = p.FrameIndex,
                        Name = p.Name,
                        Role = p.Role,
                        Group = p.Group,
                        OldSection = p.SectionIndex,
                        OldName = p.SectionName,
                        OldRatio = oldRatio
                    };
                    // Nothing passed, so the member keeps its section and its old ratio, with
                    // Change left false so the commit step skips it.
                    if (chosen == null)
                    {
                        pick.Note = "NO_PASS";
                        pick.NewSection = p.SectionIndex;
                        pick.NewName = p.SectionName;
                        pick.NewRatio = oldRatio;
                    }
                    else
                    {
                        // Re-evaluated per member because Lightest reports only an index; each
                        // member gets its own ratio for the shared section.
                        SteelDesignResult newResult = Evaluate(p, chosen.Profile, code);
                        pick.NewSection = chosen.Index;
                        pick.NewName = chosen.Name;
                        pick.NewRatio = newResult == null ? 0.0 : newResult.Ratio;
                        pick.Change = chosen.Index != p.SectionIndex;
                        if (!pick.Change) pick.Note = "KEEP";
                    }
                    picks.Add(pick);
                }
            }
            return picks;
        }

        // Filter: profile set, optional family/range/custom rule, role scope,
        // depth/plan-area cap.
        private static List<SteelCandidate> Filter(IList<SteelCandidate> sections, SteelPrepared member, IList<SteelOptRule> rules, bool cap, double capDepth, double capArea)
        {
            List<SteelCandidate> pool = new List<SteelCandidate>();
            if (sections == null) return pool;
            foreach (SteelCandidate c in sections)
            {
                // Candidates without a profile or with an Unsupported one never enter the pool.
                if (c == null || c.Profile == null || c.Profile.Kind == SteelShapeKind.Unsupported) continue;
                if (!RulesAllow(rules, member, c)) continue;
                if (cap)
                {
                    // Depth above the cap is out; at equal depth (within 1e-9) only a section no
                    // larger in area than the chord passes. E.g. with a cap of depth 200 and area
                    // 5000, a web of depth 200 and area 6000 is dropped, while one of depth 180
                    // stays whatever its area.
                    if (c.Depth > capDepth + 1e-9) continue;
                    if (Math.Abs(c.Depth - capDepth) <= 1e-9 && c.Area > capArea + 1e-12) continue;
                }
                pool.Add(c);
            }
            // Sorted by area, then depth, then index, so the smallest area is tried first and ties
            // resolve the same way on every run.
            pool.Sort(delegate(SteelCandidate a, SteelCandidate b)
            {
                int w = a.Area.CompareTo(b.Area);
                if (w != 0) return w;
                w = a.Depth.CompareTo(b.Depth);
                if (w != 0) return w;
                return a.Index.CompareTo(b.Index);
            });
            return pool;
        }

        private static bool RulesAllow(IList<SteelOptRule> rules, SteelPrepared member, SteelCandidate candidate)
        {
            // With no rules every candidate is allowed; otherwise one applicable rule that rejects
            // is enough to drop it.
            if (rules == null || rules.Count == 0) return true;
            foreach (SteelOptRule rule in rules)
            {
                if (rule == null || !Applies(rule, member)) continue;
                if (!RuleAllows(rule, candidate)) return false;
            }
            return true;
        }

        private static bool Applies(SteelOptRule rule, SteelPrepared member)
        {
            // A blank role or group on the rule matches any member; a null member group compares
            // as empty.
            if (!string.IsNullOrWhiteSpace(rule.Role) && !string.Equals(SteelRoles.Canonical(rule.Role), member.Role, StringComparison.OrdinalIgnoreCase)) return false;
            if (!string.IsNullOrWhiteSpace(rule.Group) && !string.Equals(rule.Group.Trim(), member.Group ?? "", StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        private static bool RuleAllows(SteelOptRule rule, SteelCandidate candidate)
        {
            // Each limit that is set must hold. E.g. MinDepth 200 rejects depth 199.9 but keeps
            // 199.9999999999 through the 1e-9 tolerance.
            if (!string.IsNullOrWhiteSpace(rule.CustomList) && !Listed(rule.CustomList, candidate)) return false;
            if (!string.IsNullOrWhiteSpace(rule.Families) && !Family(rule.Families, candidate)) return false;
            if (rule.MinDepth > 0 && candidate.Depth + 1e-9 < rule.MinDepth) return false;
            if (rule.MaxDepth > 0 && candidate.Depth > rule.MaxDepth + 1e-9) return false;
            if (rule.MinThickness > 0 && candidate.Thickness + 1e-9 < rule.MinThickness) return false;
            return true;
        }

        private static bool Listed(string list, SteelCandidate candidate)
        {
            // A numeric token matches the candidate Index, and any token may also match the Name
            // ignoring case; e.g. "12; W310x39" accepts index 12 or that name.
            string[] tokens = list.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < tokens.Length; i++)
            {
                string token = tokens[i].Trim();
                if (token.Length == 0) continue;
                int index;
                if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && index == candidate.Index) return true;
                if (string.Equals(token, candidate.Name, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        private static bool Family(string families, SteelCandidate candidate)
        {
            // A token passes a candidate when it equals the designation, starts the name, or is a
            // shape keyword for the candidate's kind; e.g. "W" passes any name beginning with W.
            string[] tokens = families.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string designation = (candidate.Designation ?? "").Trim();
            string name = (candidate.Name ?? "").Trim();
            for (int i = 0; i < tokens.Length; i++)
            {
                string token = tokens[i].Trim();
                if (token.Length == 0) continue;
                if (string.Equals(token, designation, StringComparison.OrdinalIgnoreCase)) return true;
                if (name.StartsWith(token, StringComparison.OrdinalIgnoreCase)) return true;
                if (string.Equals(token, "WIDEFLANGE", StringComparison.OrdinalIgnoreCase) && candidate.Profile.Kind == SteelShapeKind.WideFlange) return true;
                if (string.Equals(token, "BOX", StringComparison.OrdinalIgnoreCase) && candidate.Profile.Kind == SteelShapeKind.Box) return true;
                if (string.Equals(token, "PIPE", StringComparison.OrdinalIgnoreCase) && candidate.Profile.Kind == SteelShapeKind.Pipe) return true;
                if ((string.Equals(token, "ANGLE", StringComparison.OrdinalIgnoreCase) || string.Equals(token, "L", StringComparison.OrdinalIgnoreCase)) && candidate.Profile.Kind == SteelShapeKind.SingleAngle) return true;
                if ((string.Equals(token, "2L", StringComparison.OrdinalIgnoreCase) || string.Equals(token, "DOUBLEANGLE", StringComparison.OrdinalIgnoreCase)) && candidate.Profile.Kind == SteelShapeKind.DoubleAngle) return true;
            }
            return false;
        }

        // Walks the pool lightest first; a candidate is taken only when every
        // member of the bucket passes and ratio <= target. 0 when none.
        private static int Lightest(List<SteelPrepared> bucket, List<SteelCandidate> pool, IDesignCode code, double target)
        {
            // Candidates are tried in pool order, so the first full pass is the lightest; the
            // inner loop stops at the first failing member.
            if (pool == null) return 0;
            for (int c = 0; c < pool.Count; c++)
            {
                bool allPass = true;
                for (int m = 0; m < bucket.Count; m++)
                {
                    // Each member keeps its own lengths, bracing and combinations; only the
                    // section differs between trials.
                    SteelDesignResult result = Evaluate(bucket[m], pool[c].Profile, code);
                    if (!Accept(result, target))
                    {
                        allPass = false;
                        break;
                    }
                }
                if (allPass) return pool[c].Index;
            }
            return 0;
        }

        // The same evaluation, swapping only the section: every other field
        // of a SteelDesignInput rides along unchanged.
        private static double RatioOf(SteelPrepared member, SteelSectionProfile profile, IDesignCode code)
        {
            if (profile == null || profile.Kind == SteelShapeKind.Unsupported) return 0.0;
            SteelDesignResult result = Evaluate(member, profile, code);
            return result == null ? 0.0 : result.Ratio;
        }

        private static SteelDesignResult Evaluate(SteelPrepared member, SteelSectionProfile profile, IDesignCode code)
        {
            // Any missing piece gives null, which Accept rejects, so a null code leaves every
            // bucket NO_PASS.
            if (member == null || member.Input == null || profile == null || code == null) return null;
            // A field added to SteelDesignInput must be copied here too, or the evaluated copy
            // carries its default instead of the member's value.
            SteelDesignInput swapped = new SteelDesignInput
            {
                Section = profile,
                Length = member.Input.Length, K22 = member.Input.K22, K33 = member.Input.K33,
                Lb = member.Input.Lb, CalculateCb = member.Input.CalculateCb, Cb = member.Input.Cb,
                CheckDeflection = member.Input.CheckDeflection, DeflectionLimit = member.Input.DeflectionLimit,
                Combos = member.Input.Combos,
                Connection = member.Input.Connection, ConnectedLeg = member.Input.ConnectedLeg,
                ConnectorSpacing = member.Input.ConnectorSpacing, SnugTight = member.Input.SnugTight,
                LcrY = member.Input.LcrY, LcrYFrom = member.Input.LcrYFrom, LcrYIsFactor = member.Input.LcrYIsFactor,
                LcrZ = member.Input.LcrZ, LcrZFrom = member.Input.LcrZFrom, LcrZIsFactor = member.Input.LcrZIsFactor,
                LbFrom = member.Input.LbFrom,
                HasConnection = member.Input.HasConnection, ConnType = member.Input.ConnType, ConnLeg = member.Input.ConnLeg,
                ConnHoles = member.Input.ConnHoles, ConnHoleDia = member.Input.ConnHoleDia, ConnLength = member.Input.ConnLength,
                CheckSlenderness = member.Input.CheckSlenderness, HasGapOverride = member.Input.HasGapOverride, GapOverride = member.Input.GapOverride
            };
            return code.Evaluate(swapped);
        }

        private static bool Accept(SteelDesignResult result, double target)
        {
            // Fails on null, on any status other than Ok, or on exceeded deflection; otherwise the
            // ratio may reach the target plus 1e-9, so 1.0000000005 passes at target 1.0.
            if (result == null) return false;
            if (result.Status != SteelCheckStatus.Ok) return false;
            if (result.DeflectionExceeded) return false;
            return result.Ratio <= target + 1e-9;
        }
    }

    public static class SteelOptimizeCommit
    {
        /// <summary>How many picks actually change a section.</summary>
        public static int CountChanges(IList<SteelOptPick> picks)
        {
            int count = 0;
            if (picks == null) return 0;
            for (int i = 0; i < picks.Count; i++) if (picks[i] != null && picks[i].Change) count++;
            return count;
        }

        /// <summary>
        /// Writes the chosen sections back to the model going through
        /// setSection(frameIndex, sectionIndex). Every change runs inside one
        /// transaction: oneTransaction is handed the whole change loop, so the
        /// host can run it as a single undoable unit. markDesignStale is
        /// called once after the loop. False when nothing changed or the
        /// callbacks are missing.
        /// </summary>
        public static bool ApplyToModel(bool apply, IList<SteelOptPick> picks, Action<int, int> setSection, Action<Action> oneTransaction, Action markDesignStale)
        {
            // A null picks list counts zero changes, so the method returns false before the loop
            // touches it; markDesignStale may be null and is then skipped.
            if (!apply || CountChanges(picks) == 0 || setSection == null || oneTransaction == null) return false;
            // setSection is called only for picks flagged Change, in list order, all inside the
            // single callback passed to oneTransaction.
            oneTransaction(delegate
            {
                for (int i = 0; i < picks.Count; i++)
                {
                    SteelOptPick pick = picks[i];
                    if (pick != null && pick.Change) setSection(pick.FrameIndex, pick.NewSection);
                }
            });
            // Runs once, after oneTransaction returns.
            if (markDesignStale != null) markDesignStale();
            return true;
        }
    }
}
