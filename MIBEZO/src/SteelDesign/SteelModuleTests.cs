/*
 * Self-checks for the steel design module, reported as text. Run calls each scenario. Each
 * scenario returns an empty string on success or a short failure reason, which Check turns into a
 * PASS or FAIL line and a failure count. The scenarios build synthetic members with the helpers at
 * the bottom (Bar, Angle, Member, Axial, Column, Candidate). They evaluate them with
 * Aisc360DesignCode, the optimizer or the exporters, and compare the results with values
 * recomputed inline. Report also writes a temporary file and changes the global report language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MIBEZO.SteelDesign
{
    public static class SteelModuleTests
    {
        /// <summary>
        /// Inch and Ksi convert inch and ksi inputs into the metre and pascal units used by the
        /// other helpers.
        /// </summary>
        private const double Inch = 0.0254;
        private const double Ksi = 6.894757293168361e6;

        /// <summary>
        /// Returns true only when every scenario passes; report holds one line per scenario in call
        /// order.
        /// </summary>
        public static bool Run(out string report)
        {
            StringBuilder log = new StringBuilder();
            int failures = 0;
            failures += Check(log, "D2(b) rupture", Rupture());
            failures += Check(log, "rupture not assumed", RuptureAbsent());
            failures += Check(log, "slenderness limits", Slenderness());
            failures += Check(log, "angle tags", AngleTags());
            failures += Check(log, "optimize custom list", OptimizeList());
            failures += Check(log, "optimize one section per group", OptimizeGroup());
            failures += Check(log, "optimize none pass", OptimizeNone());
            failures += Check(log, "optimize apply", OptimizeApply());
            failures += Check(log, "HTML truss report", Report());
            failures += Check(log, "API result fields", ApiFields());
            report = log.ToString();
            return failures == 0;
        }

        /// <summary>
        /// A null or empty error string counts as a pass.
        /// </summary>
        private static int Check(StringBuilder log, string name, string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                log.Append("PASS ").AppendLine(name);
                return 0;
            }
            log.Append("FAIL ").Append(name).Append(" — ").AppendLine(error);
            return 1;
        }

        private static string Rupture()
        {
            // Expected values are recomputed by hand for an equal-leg 6 in angle bolted through
            // one leg with three holes.
            double ag = 7.13 * Inch * Inch;
            // dh = 0.75 + 0.0625 = 0.8125 in.
            double dh = 0.75 * Inch + 1.0 / 16.0 * Inch;
            // Net area deducts three holes through the 0.625 in leg: 7.13 - 3 * 0.8125 * 0.625,
            // about 5.607 in2.
            double an = ag - 3 * dh * (0.625 * Inch);
            // U = 1 - 1.68 / 9, about 0.813. This exceeds the 0.60 table value TryShearLag gives
            // three bolts per line, so the eccentric rule sets U.
            double u = 1.0 - 1.68 / 9.0;
            if (u < 0.6) u = 0.6;
            // The demand set below is half of this strength, so the rupture ratio should be 0.5.
            double expected = 0.75 * 58.0 * Ksi * an * u;
            SteelSectionProfile section = Angle();
            // Angle() sets no Fu, so it is set here to give the rupture check a tensile strength.
            section.Fu = 58.0 * Ksi;
            // The legs are equal, so the long leg counts as the X leg. With ConnLeg Long,
            // Eccentricity reads CentroidX.
            section.CentroidX = 1.68 * Inch;
            SteelDesignInput input = new SteelDesignInput
            {
                Section = section, Length = 3.0, K22 = 1, K33 = 1, Lb = 3.0,
                CalculateCb = false, Cb = 1, HasConnection = true, ConnType = "Bolted",
                ConnLeg = "Long", ConnHoles = 3, ConnHoleDia = dh, ConnLength = 9 * Inch
            };
            // The combo is created with P = -1. Both stations are then overwritten with a positive
            // half capacity, the sign these tests treat as tension.
            input.Combos.Add(Axial("RuptureLC", -1.0));
            input.Combos[0].Stations[0].P = expected * 0.5;
            input.Combos[0].Stations[1].P = expected * 0.5;
            SteelDesignResult result = new Aisc360DesignCode().Evaluate(input);
            if (!result.RuptureChecked) return "not checked";
            // Tolerances: U within 1e-6, An within 0.5 percent and phiRn within 1 percent.
            if (Math.Abs(result.RuptureU - u) > 1e-6) return "U " + result.RuptureU.ToString("0.000", CultureInfo.InvariantCulture);
            if (Math.Abs(result.RuptureAn - an) / an > 0.005) return "An";
            if (Math.Abs(result.PhiRupture - expected) / expected > 0.01) return "phiRn";
            if (result.Clause != "D2(b)") return "clause " + result.Clause;
            if (result.GoverningCheck != SteelGoverningCheck.TensionRupture)
                return "governing " + result.GoverningCheck.ToString();
            // Once rupture is checked, the RUPTURE not-checked key must be absent.
            if (result.NoteKeys == null || result.NoteKeys.Contains("RUPTURE"))
                return "still says not checked";
            return "";
        }

        private static string RuptureAbsent()
        {
            SteelSectionProfile section = Angle();
            SteelDesignInput input = new SteelDesignInput
            {
                Section = section, Length = 3.0, K22 = 1, K33 = 1, Lb = 3.0,
                CalculateCb = false, Cb = 1
            };
            // HasConnection stays false, so the member must pass with a RUPTURE note instead of a
            // rupture check.
            input.Combos.Add(Axial("D", 1000.0));
            SteelDesignResult result = new Aisc360DesignCode().Evaluate(input);
            if (result.RuptureChecked) return "checked with no data";
            if (result.Status != SteelCheckStatus.Ok) return "failed without rupture data " + result.Status.ToString();
            if (result.NoteKeys == null || !result.NoteKeys.Contains("RUPTURE")) return "missing note";
            // No D2(b) limit line may appear when rupture was not evaluated.
            bool limitRow = false;
            if (result.Limits != null)
                foreach (SteelLimitLine limit in result.Limits)
                    if (limit.Clause == "D2(b)") limitRow = true;
            if (limitRow) return "D2(b) limit without data";
            return "";
        }

        private static string Slenderness()
        {
            // A 0.04 m radius on both axes with L = 8.4 m and K = 1 gives KL/r = 210 in
            // compression.
            SteelSectionProfile section = Bar(0.01);
            section.R33 = 0.04;
            section.R22 = 0.04;
            SteelDesignInput input = Member(section, 8.4, -1000.0);
            input.CheckSlenderness = true;
            SteelDesignResult result = new Aisc360DesignCode().Evaluate(input);
            if (result.Clause != "E2")
                return "compression clause " + result.Clause + " ratio " + result.Ratio.ToString("0.###", CultureInfo.InvariantCulture);
            if (result.GoverningCheck != SteelGoverningCheck.CompressionSlenderness)
                return "governing " + result.GoverningCheck.ToString();
            // The test expects KL/r = 210 to fail once the slenderness limit is on.
            if (result.Status == SteelCheckStatus.Ok) return "KL/r 210 passed";
            input.CheckSlenderness = false;
            // A fresh section with the same radii is used for the run with the limit off.
            input.Section = Bar(0.01);
            input.Section.R33 = section.R33;
            input.Section.R22 = section.R22;
            SteelDesignResult off = new Aisc360DesignCode().Evaluate(input);
            // With the limit off, neither the E2 nor the D1 slenderness clause may govern, and the
            // member must pass.
            if (off.Clause == "E2" || off.Clause == "D1") return "limit ran while off";
            if (off.Status != SteelCheckStatus.Ok) return "off status " + off.Status.ToString() + " " + off.Clause;
            SteelSectionProfile thin = Bar(0.01);
            // The smaller radius, 0.02 m, governs in tension: L/r = 8.0 / 0.02 = 400, so the
            // expected ratio is 400 / 300, about 1.333.
            thin.R33 = 0.02;
            thin.R22 = 0.05;
            SteelDesignInput tension = Member(thin, 8.0, 1000.0);
            tension.CheckSlenderness = true;
            SteelDesignResult tResult = new Aisc360DesignCode().Evaluate(tension);
            if (tResult.Clause != "D1") return "tension clause " + tResult.Clause;
            if (tResult.GoverningCheck != SteelGoverningCheck.TensionSlenderness) return "tension governing";
            if (Math.Abs(tResult.Ratio - 8.0 / 0.02 / 300.0) > 0.01)
                return "L/r ratio " + tResult.Ratio.ToString("0.###", CultureInfo.InvariantCulture);
            return "";
        }

        private static string AngleTags()
        {
            // The settings carry their own spacing and leg; the tags below are expected to take
            // precedence.
            SteelDesignSettings settings = new SteelDesignSettings { ConnectorSpacing = 1.5, ConnectedLeg = 0 };
            SteelPrepared member = new SteelPrepared();
            Dictionary<string, string> tags = new Dictionary<string, string>();
            tags["AMS.Angle.ConnectedLeg"] = "Short";
            tags["AMS.Angle.ConnectorSpacing"] = "0.40";
            tags["AMS.Angle.Gap"] = "0.012";
            tags["AMS.Conn.Type"] = "Bolted";
            tags["AMS.Conn.Holes"] = "3";
            tags["AMS.Conn.HoleDia"] = "0.02";
            tags["AMS.Conn.Length"] = "0.20";
            // No UI override is passed on this call, so the tag values should win over the
            // settings.
            SteelMemberInputs.Apply(member, 4.0, 3, 0.0, settings, null, tags);
            // The "Short" tag must map to AngleLegKind.Shorter, and tag text such as "0.40" must
            // arrive as numbers.
            if (member.Input.ConnectedLeg != AngleLegKind.Shorter) return "leg";
            if (Math.Abs(member.Input.ConnectorSpacing - 0.4) > 1e-9) return "spacing";
            if (!member.Input.HasGapOverride || Math.Abs(member.Input.GapOverride - 0.012) > 1e-9) return "gap";
            if (!member.Input.HasConnection || member.Input.ConnType != "Bolted" || member.Input.ConnHoles != 3)
                return "conn";
            // The test checks only that the override spacing of 0.8 wins over the 0.40 tag.
            SteelMemberOverride spacingOnly = new SteelMemberOverride
            {
                HasSpacing = true, ConnectorSpacing = 0.8
            };
            SteelMemberInputs.Apply(member, 4.0, 3, 0.0, settings, spacingOnly, tags);
            if (Math.Abs(member.Input.ConnectorSpacing - 0.8) > 1e-9) return "UI spacing lost";
            return "";
        }

        private static string OptimizeList()
        {
            // The demand is a compression midway between the capacities of 0.003 and 0.006 m2
            // bars, so the test expects S to fail and M to pass.
            SteelPrepared member = Column(1, "A", "G", 1, DemandBetween(0.003, 0.006));
            // Out is not named in the custom list "S,M,H", so it must not be picked even though
            // its area lies between S and M.
            List<SteelCandidate> candidates = new List<SteelCandidate>
            {
                Candidate(10, "Out", 0.0045), Candidate(2, "S", 0.003),
                Candidate(3, "M", 0.006), Candidate(4, "H", 0.020)
            };
            SteelOptRequest request = new SteelOptRequest
            {
                SameSectionPerGroup = true,
                WebNotLargerThanChord = true,
                Rules = new List<SteelOptRule> { new SteelOptRule { CustomList = "S,M,H" } }
            };
            List<SteelOptPick> picks = SteelOptimizer.Search(
                new List<SteelPrepared> { member }, candidates, request, new Aisc360DesignCode());
            if (picks.Count != 1) return "count";
            // Index 3 is M. The member's current section index is 1, so Change must be true.
            if (picks[0].NewSection != 3) return "picked " + picks[0].NewName + " " + picks[0].Note;
            if (!picks[0].Change) return "no change";
            return "";
        }

        private static string OptimizeGroup()
        {
            // B's demand needs M, and A carries a quarter of it.
            double high = DemandBetween(0.003, 0.006);
            double low = high * 0.25;
            List<SteelPrepared> members = new List<SteelPrepared>
            {
                Column(1, "A", "Truss", 2, low), Column(2, "B", "Truss", 4, high)
            };
            List<SteelCandidate> candidates = new List<SteelCandidate>
            {
                Candidate(2, "S", 0.003), Candidate(3, "M", 0.006),
                Candidate(4, "H", 0.020)
            };
            // With one section per group, both members of group "Truss" must get M (index 3), the
            // section B needs.
            SteelOptRequest request = new SteelOptRequest
            {
                SameSectionPerGroup = true, WebNotLargerThanChord = true
            };
            List<SteelOptPick> picks = SteelOptimizer.Search(
                members, candidates, request, new Aisc360DesignCode());
            if (picks.Count != 2) return "count";
            if (picks[0].NewSection != 3 || picks[1].NewSection != 3)
                return picks[0].NewName + "/" + picks[1].NewName;
            return "";
        }

        private static string OptimizeNone()
        {
            // The test expects a compression of 5e6 on candidates of 0.001 and 0.0015 m2 to leave
            // no passing section.
            SteelPrepared member = Column(1, "A", "G", 4, -5000000.0);
            List<SteelCandidate> candidates = new List<SteelCandidate>
            {
                Candidate(2, "S", 0.001), Candidate(3, "M", 0.0015)
            };
            List<SteelOptPick> picks = SteelOptimizer.Search(
                new List<SteelPrepared> { member }, candidates,
                new SteelOptRequest(), new Aisc360DesignCode());
            if (picks.Count != 1) return "count";
            if (picks[0].Note != "NO_PASS") return "note " + picks[0].Note;
            if (picks[0].Change) return "changed";
            // A failed search must flag NO_PASS and keep the member's current section, index 4.
            if (picks[0].NewSection != member.SectionIndex) return "section replaced";
            return "";
        }

        private static string OptimizeApply()
        {
            // Only frame 1 changes, from 5 to 3; frame 2 keeps section 5.
            List<SteelOptPick> picks = new List<SteelOptPick>
            {
                new SteelOptPick { FrameIndex = 1, OldSection = 5, NewSection = 3, Change = true },
                new SteelOptPick { FrameIndex = 2, OldSection = 5, NewSection = 5, Change = false }
            };
            // model maps frame index to section index. The delegates passed below write to it and
            // count writes, transaction calls and the stale signal.
            Dictionary<int, int> model = new Dictionary<int, int>
            {
                { 1, 5 }, { 2, 5 }
            };
            int transactions = 0;
            int writes = 0;
            bool stale = false;
            // A first argument of false is a preview, so the test requires a false return with no
            // write, transaction or stale signal.
            bool preview = SteelOptimizeCommit.ApplyToModel(
                false, picks, delegate(int frame, int section) { writes++; model[frame] = section; },
                delegate(Action body) { transactions++; body(); }, delegate() { stale = true; });
            if (preview || writes != 0 || transactions != 0 || stale || model[1] != 5)
                return "preview wrote the model";
            // Applying must run the writes inside one transaction, write only picks with Change
            // set, and mark the design stale.
            bool applied = SteelOptimizeCommit.ApplyToModel(
                true, picks, delegate(int frame, int section) { writes++; model[frame] = section; },
                delegate(Action body) { transactions++; body(); }, delegate() { stale = true; });
            if (!applied) return "apply returned false";
            if (transactions != 1) return "transactions " + transactions.ToString(CultureInfo.InvariantCulture);
            if (writes != 1 || model[1] != 3 || model[2] != 5) return "writes";
            if (!stale) return "design stayed current";
            return "";
        }

        private static string Report()
        {
            List<SteelFrameResult> rows = new List<SteelFrameResult>();
            rows.Add(Designed("Bottom", 8000.0, "BottomLC"));
            rows.Add(Designed("LeftRafter", -9000.0, "LeftLC"));
            rows.Add(Designed("RightRafter", -9000.0, "RightLC"));
            // Writes to a fixed file name in the temp folder, reads it back and deletes it,
            // ignoring a failed delete.
            string path = Path.Combine(Path.GetTempPath(), "ams-steel-report-test.html");
            // Sets the shared global language so the report text is English; the setting stays in
            // place after the test.
            Myglobals.TheLanguage = Myglobals.Language.English;
            SteelDesignReport.Write(path, rows);
            string html = File.ReadAllText(path);
            try { File.Delete(path); } catch { }
            for (int i = 0; i < rows.Count; i++)
            {
                SteelFrameResult row = rows[i];
                // Each row's block runs from its frame name to the next row's name, so each
                // clause, ratio and combo must appear inside its own member's block.
                int start = html.IndexOf(row.FrameName, StringComparison.Ordinal);
                if (start < 0) return "missing " + row.FrameName;
                // The last row's block runs to the end of the file, as does any row whose
                // successor's name is not found after it.
                int end = i + 1 < rows.Count ? html.IndexOf(rows[i + 1].FrameName, start + 1, StringComparison.Ordinal) : html.Length;
                if (end < 0) end = html.Length;
                string section = html.Substring(start, end - start);
                // The ratio is formatted as "0.###" invariant, so the report must print it the
                // same way to match.
                string ratio = row.Design.Ratio.ToString("0.###", CultureInfo.InvariantCulture);
                if (section.IndexOf(row.Design.Clause, StringComparison.Ordinal) < 0) return row.FrameName + " clause";
                if (section.IndexOf(ratio, StringComparison.Ordinal) < 0) return row.FrameName + " ratio " + ratio;
                if (section.IndexOf(row.Design.Combo, StringComparison.Ordinal) < 0) return row.FrameName + " combo";
            }
            return "";
        }

        private static string ApiFields()
        {
            // The row is a 0.01 m2 bar under a positive force of 8000 with no connection data, so
            // its notes should say rupture was not checked.
            SteelFrameResult row = Designed("Bottom", 8000.0, "BottomLC");
            // The sources are set after evaluation: axis 2 comes from a tag holding a length,
            // which Assumptions renders as "tag, unbraced length".
            row.Design.LcrYFrom = "tag";
            row.Design.LcrYIsFactor = false;
            row.Design.K22Used = 0.5;
            row.Design.LcrZFrom = "ui";
            row.Design.K33Used = 1.2;
            SteelMemberDesignInfo info = new SteelMemberDesignInfo();
            SteelDesignExport.Copy(row, info);
            if (info.GoverningCombo != "BottomLC") return "combo";
            if (info.Ratio != row.Design.Ratio) return "ratio";
            // When the status is Ok, Passed must be true, which also requires no deflection
            // overrun.
            if (!info.Passed && row.Design.Status == SteelCheckStatus.Ok) return "passed";
            if (info.GoverningCheck != row.Design.GoverningCheck) return "check";
            if (info.Notes == null || info.Notes.IndexOf("not checked", StringComparison.Ordinal) < 0) return "notes";
            if (info.LcrYSource != "tag" || info.LcrYIsFactor) return "Lcr source";
            if (info.Notes.IndexOf("tag, unbraced length", StringComparison.Ordinal) < 0) return "notes source";
            // A rupture mention is required only when no rupture check ran.
            if (!info.RuptureChecked && info.Notes.IndexOf("rupture", StringComparison.OrdinalIgnoreCase) < 0)
                return "rupture note";
            return "";
        }

        /// <summary>
        /// Builds a designed row from a 4 m bar of 0.01 m2 under axial load p, with its single
        /// combo renamed.
        /// </summary>
        private static SteelFrameResult Designed(string name, double p, string combo)
        {
            SteelSectionProfile section = Bar(0.01);
            SteelDesignInput input = Member(section, 4.0, p);
            input.Combos[0].Name = combo;
            SteelDesignResult result = new Aisc360DesignCode().Evaluate(input);
            return new SteelFrameResult { FrameName = name, SectionName = "W", Design = result };
        }

        /// <summary>
        /// Returns a negative compression demand equal to the mean of two bar capacities;
        /// capacities of 1.0e6 and 2.0e6 give -1.5e6.
        /// </summary>
        private static double DemandBetween(double smallArea, double largeArea)
        {
            double small = Capacity(smallArea);
            double large = Capacity(largeArea);
            return -0.5 * (small + large);
        }

        /// <summary>
        /// Evaluates a 4 m bar under a unit compression and returns its PhiCompression.
        /// </summary>
        private static double Capacity(double area)
        {
            SteelDesignInput input = Member(Bar(area), 4.0, -1.0);
            SteelDesignResult result = new Aisc360DesignCode().Evaluate(input);
            return result.PhiCompression;
        }

        /// <summary>
        /// Every column starts from a 4 m, 0.02 m2 bar named Current, whatever section index it
        /// reports.
        /// </summary>
        private static SteelPrepared Column(int frame, string name, string group, int section, double p)
        {
            SteelSectionProfile profile = Bar(0.02);
            profile.Name = "Current";
            SteelPrepared member = new SteelPrepared
            {
                FrameIndex = frame, Name = name, Role = "column", Group = group,
                SectionIndex = section, SectionName = "Current"
            };
            member.Input = Member(profile, 4.0, p);
            return member;
        }

        private static SteelDesignInput Member(SteelSectionProfile section, double length, double p)
        {
            // Uses K = 1 on both axes and an unbraced length equal to the member length, with Cb
            // fixed at 1 and its calculation off.
            SteelDesignInput input = new SteelDesignInput
            {
                Section = section, Length = length, K22 = 1, K33 = 1, Lb = length,
                CalculateCb = false, Cb = 1
            };
            input.Combos.Add(Axial("D", p));
            return input;
        }

        private static SteelCandidate Candidate(int index, string name, double area)
        {
            // Candidates share depth 0.30 m and thickness 0.012 m, so only area differs between
            // them.
            SteelSectionProfile profile = Bar(area);
            profile.Name = name;
            return new SteelCandidate
            {
                Index = index, Name = name, Designation = "W", Area = area,
                Depth = 0.30, Thickness = 0.012, Profile = profile
            };
        }

        private static SteelSectionProfile Bar(double area)
        {
            // A wide-flange profile whose inertias and moduli scale with area while the radii stay
            // at 0.12 and 0.05 m, so profiles differ only in size. Fy is 345 MPa and Fu 450 MPa.
            return new SteelSectionProfile
            {
                Kind = SteelShapeKind.WideFlange, Name = "W", Ag = area,
                Fy = 345e6, Fu = 450e6, E = 200e9, G = 77e9,
                Depth = 0.30, FlangeWidth = 0.20, Tf = 0.02, Tw = 0.012, Hc = 0.26,
                I33 = area * 0.12 * 0.12, I22 = area * 0.05 * 0.05,
                S33 = area * 0.08, S22 = area * 0.03,
                Z33 = area * 0.09, Z22 = area * 0.035,
                R33 = 0.12, R22 = 0.05, J = 1.0, Cw = 1.0
            };
        }

        private static SteelSectionProfile Angle()
        {
            // An equal-leg 6 in angle with 0.625 in legs, converted from inch and ksi to metres
            // and pascals; Fu is left unset.
            return new SteelSectionProfile
            {
                Kind = SteelShapeKind.SingleAngle, Ag = 7.13 * Inch * Inch,
                Fy = 36.0 * Ksi, E = 29000.0 * Ksi,
                LegDepth = 6 * Inch, LegWidth = 6 * Inch, Tf = 0.625 * Inch, Tw = 0.625 * Inch,
                R33 = 1.84 * Inch, R22 = 1.84 * Inch,
                S33 = 5.64 * Inch * Inch * Inch, S22 = 5.64 * Inch * Inch * Inch,
                EqualLegs = true
            };
        }

        private static SteelComboDemand Axial(string name, double p)
        {
            // Two stations at X = 0 and 1 carry the same force, giving a constant axial demand
            // along the member.
            SteelComboDemand combo = new SteelComboDemand { Name = name };
            combo.Stations.Add(new SteelStationDemand { X = 0.0, P = p });
            combo.Stations.Add(new SteelStationDemand { X = 1.0, P = p });
            return combo;
        }
    }
}
