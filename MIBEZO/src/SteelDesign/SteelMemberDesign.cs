/*
 * Checks one steel member's strength envelope from its section properties and per-station load
 * combination demands, and returns a single result holding the worst demand/capacity ratio, the
 * station that produced it, and one limit line per clause. Evaluate validates the input, prepares
 * the section and computes the member capacities once. It then walks each combination, each
 * unbraced segment and each station, sending every demand/capacity pair through Consider or
 * ConsiderRatio. Those two share a clause-keyed dictionary of worst lines, a running worst ratio
 * passed by reference, and the result object. Slenderness, deflection and torsion are folded in
 * afterwards, and the status and governing check are derived last.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.SteelDesign
{
    /// <summary>
    /// Strength envelope check of a single steel member from its analytic section
    /// properties. Controlling-point rule: the worst demand/capacity ratio. The
    /// capacity limit shown on screen is the one at the station that controlled the
    /// design - never a sampling artifact.
    /// </summary>
    public static class SteelMemberDesign
    {
        public static SteelDesignResult Evaluate(SteelDesignInput input)
        {
            SteelDesignResult r = new SteelDesignResult();

            // A null input or null section stops at once with InsufficientData and the SIZE note,
            // before any engine call reads the section.
            if (input == null || input.Section == null)
            {
                r.Status = SteelCheckStatus.InsufficientData;
                r.NoteKeys.Add("SIZE");
                return r;
            }

            // A gap override applies to angle sections only.
            if (input.HasGapOverride
                && (input.Section.Kind == SteelShapeKind.SingleAngle
                    || input.Section.Kind == SteelShapeKind.DoubleAngle))
                input.Section.Gap = input.GapOverride;

            SteelSectionProfile s = input.Section;
            // Prepare runs before the Kind, Fy, E and Ag checks below, so those checks see the
            // section as Prepare leaves it.
            Aisc360Engine.Prepare(s);

            if (s.Kind == SteelShapeKind.Unsupported)
            {
                r.Status = SteelCheckStatus.Unsupported;
                if (!string.IsNullOrEmpty(s.Reason)) r.NoteKeys.Add(s.Reason);
                return r;
            }
            if (s.Fy <= 0d)
            {
                r.Status = SteelCheckStatus.InsufficientData;
                r.NoteKeys.Add("FY");
                return r;
            }
            if (s.E <= 0d)
            {
                r.Status = SteelCheckStatus.InsufficientData;
                r.NoteKeys.Add("E");
                return r;
            }
            // A member length of 1e-6 or less, or a non-positive gross area, makes every ratio
            // below meaningless, so the check stops here with the SIZE note.
            if (input.Length <= 1e-6 || s.Ag <= 0d)
            {
                r.Status = SteelCheckStatus.InsufficientData;
                r.NoteKeys.Add("SIZE");
                return r;
            }

            // These three notes are added to every result that gets past the data checks, whatever
            // the demands turn out to be.
            r.NoteKeys.Add("NO_B1B2");
            r.NoteKeys.Add("KZ_1");
            r.NoteKeys.Add("TENSION_GROSS");

            double rupPhi, rupAn, rupU; string rupBasis, rupNote;
            // The rupture capacity and its basis come back through out parameters. When no rupture
            // check is possible, the returned note key is recorded in place of RUPTURE_CHECKED,
            // and D2(b) is skipped at every station.
            r.RuptureChecked = Aisc360Tension.TryCapacity(s, input, out rupPhi, out rupAn,
                out rupU, out rupBasis, out rupNote);
            r.PhiRupture = rupPhi;
            r.RuptureAn = rupAn;
            r.RuptureU = rupU;
            r.RuptureBasis = rupBasis ?? "";
            r.NoteKeys.Add(r.RuptureChecked ? "RUPTURE_CHECKED" : rupNote);
            if (s.EstimatedZ) r.NoteKeys.Add("Z_EST");
            if (s.EstimatedCw) r.NoteKeys.Add("CW_EST");
            if (s.EstimatedJ) r.NoteKeys.Add("J_EST");
            if (s.EstimatedS) r.NoteKeys.Add("S_EST");

            // Effective length factors, 1.0 when not given.
            double k22 = input.K22 > 0 ? input.K22 : 1.0;
            double k33 = input.K33 > 0 ? input.K33 : 1.0;
            // A K factor of zero or less falls back to 1.0. For example, K22 = 0 with length 4.0
            // gives Kl22 = 4.0, while K33 = 2 gives Kl33 = 8.0.
            r.Kl22 = k22 * input.Length;
            r.Kl33 = k33 * input.Length;
            r.K22Used = k22;
            r.K33Used = k33;
            // An unbraced length of zero or less means bracing only at the member ends, so Lb
            // becomes the member length.
            double lb = input.Lb > 0 ? input.Lb : input.Length;
            r.LbUsed = lb;
            r.LbFrom = input.LbFrom ?? "";
            r.LcrY = input.LcrY; r.LcrYFrom = input.LcrYFrom ?? ""; r.LcrYIsFactor = input.LcrYIsFactor;
            r.LcrZ = input.LcrZ; r.LcrZFrom = input.LcrZFrom ?? ""; r.LcrZIsFactor = input.LcrZIsFactor;

            bool angle = s.Kind == SteelShapeKind.SingleAngle || s.Kind == SteelShapeKind.DoubleAngle;
            // Angles go through the angle routine, which reads the whole input. Every other shape
            // uses the general compression routine with only the length and both K factors.
            Aisc360Engine.Available comp = angle
                ? Aisc360Angles.Compression(s, input)
                : Aisc360Engine.Compression(s, input.Length, k22, k33);
            r.RzUsed = s.Rz;
            r.RzFromLibrary = s.RzFromLibrary;
            r.GoverningSlenderness = comp.Slenderness;
            r.GapUsed = s.Gap;
            // Without a given connector spacing, the member length is reported. SpacingAssumed
            // flags that case for double angles only.
            r.ConnectorSpacingUsed = input.ConnectorSpacing > 0 ? input.ConnectorSpacing : input.Length;
            r.SpacingAssumed = angle && s.Kind == SteelShapeKind.DoubleAngle
                && input.ConnectorSpacing <= 0;
            r.BuiltUp = s.Kind == SteelShapeKind.DoubleAngle;
            r.ConnectionUsed = angle ? input.Connection.ToString() : "";
            Aisc360Angles.AddNotes(s, input, r.NoteKeys, comp);

            // Beyond the scope of the published formulae: report it, do not guess.
            if (comp.BeyondScope)
            {
                // When compression falls outside the formulae, the method returns before the
                // tension, shear and flexure capacities are filled, so only the compression clause
                // is reported.
                r.Status = SteelCheckStatus.InsufficientData;
                r.NoteKeys.Add("ROUND_DT");
                r.CompressionClause = comp.Clause;
                return r;
            }

            r.PhiCompression = comp.Value;
            r.CompressionClause = comp.Clause;
            // Tension yielding on the gross section is 0.9 * Fy * Ag. For example, Fy 350 and Ag
            // 2000 give 630000 in the same force units.
            r.PhiTension = 0.9 * s.Fy * s.Ag;
            Aisc360Engine.Available shearMajor = Aisc360Engine.ShearMajor(s, input.Length);
            Aisc360Engine.Available shearMinor = Aisc360Engine.ShearMinor(s, input.Length);
            r.PhiVnMajor = shearMajor.Value;
            r.PhiVnMinor = shearMinor.Value;
            r.ShearMajorClause = shearMajor.Clause;
            r.ShearMinorClause = shearMinor.Clause;
            Aisc360Engine.Available minorFlexure = Aisc360Engine.MinorFlexure(s);
            r.PhiMnMinor = minorFlexure.Value;
            r.FlexureMinorClause = minorFlexure.Clause;

            // With no combinations, only capacities are reported. Major flexure is taken at the
            // full Lb with Cb = 1.0, and the clause is set to the literal "F".
            if (input.Combos == null || input.Combos.Count == 0)
            {
                r.Status = SteelCheckStatus.NoDemands;
                r.PhiMnMajor = Aisc360Engine.MajorFlexure(s, lb, 1.0).Value;
                r.FlexureMajorClause = "F";
                return r;
            }

            // Cb is either the given value (at least 1.0) or calculated per unbraced
            // segment from the moment diagram.
            bool calcCb = input.CalculateCb;
            // A given Cb below 1.0 is raised to 1.0. For example, 0.8 becomes 1.0 and 1.3 stays
            // 1.3.
            double cbFixed = input.Cb < 1.0 ? 1.0 : input.Cb;
            if (!calcCb) r.CbUsed = cbFixed;
            r.CbCalculated = calcCb;
            // The 1.001 factor lets an Lb equal to the length, up to rounding, still use
            // calculated Cb.
            if (calcCb && lb > input.Length * 1.001)
            {
                // An unbraced length beyond the member length has no moment
                // diagram to calculate Cb from.
                calcCb = false;
                cbFixed = 1.0;
                r.CbCalculated = false;
                r.CbUsed = 1.0;
                r.NoteKeys.Add("CB_LB");
            }

            Dictionary<string, SteelLimitLine> bag = new Dictionary<string, SteelLimitLine>();
            // Starting worst at -1 lets the first Consider call with any ratio of zero or more
            // take over the result's governing fields.
            double worst = -1.0;
            bool anyStation = false;
            bool overload = false;
            double torsionMax = 0d;
            bool sawTension = false, sawCompression = false;
            string govCombo = "";
            SteelStationDemand govStation = null;
            int govStationIndex = 0;

            double phiTorsion = Aisc360Engine.TorsionYield(s);
            // The torsion capacity is scaled by 0.9 here. Each station's |T| is divided by this
            // product to give the torsion ratio.
            double torsionLimit = 0.9 * phiTorsion;        // phi = 0.9

            // Deflection is taken against span/limit.
            double deflUtil = 0d, deflLover = 0d;
            bool deflSeen = false;

            for (int c = 0; c < input.Combos.Count; c++)
            {
                SteelComboDemand combo = input.Combos[c];
                // Null or empty combinations are skipped, so they never count toward anyStation.
                if (combo == null || combo.Stations == null || combo.Stations.Count == 0)
                    continue;
                // Stations are put in X order per combination. MomentAt, CbOf and Deflection all
                // depend on that order and on the first and last entries being the member ends.
                List<SteelStationDemand> st = Sorted(combo.Stations, input.Length);

                if (input.CheckDeflection)
                {
                    double u, lo;
                    // Deflection keeps the largest utilisation across all combinations, together
                    // with the L/Δ that came with it.
                    if (Deflection(st, input.Length, input.DeflectionLimit, out u, out lo))
                    {
                        deflSeen = true;
                        if (u > deflUtil) { deflUtil = u; deflLover = lo; }
                    }
                }

                // The segment edges depend only on length and Lb, so each combination gets the
                // same segmentation.
                List<double> edges = SegmentEdges(input.Length, lb);
                for (int seg = 0; seg < edges.Count - 1; seg++)
                {
                    // Each segment is checked with its own length and Cb. For example, length 10
                    // with Lb 4 gives segments 0–4, 4–8 and 8–10, checked at lengths 4, 4 and 2.
                    double x0 = edges[seg], x1 = edges[seg + 1];
                    double lbSeg = x1 - x0;
                    // When Lb exceeds the member, SegmentEdges returns one segment 0–length, but
                    // flexure is still checked at the full Lb.
                    if (lb > input.Length * 1.001) lbSeg = lb;

                    // Cb of this segment, governing member forces.
                    double cb = calcCb ? CbOf(st, s.MajorIs33, x0, x1) : cbFixed;

                    // Apply Cb at the check, per segment, for both axes.
                    Aisc360Engine.Available mnMajor = Aisc360Engine.MajorFlexure(s, lbSeg, cb);
                    Aisc360Engine.Available mnMinor = minorFlexure;
                    // An equal-leg single angle gets its minor-axis capacity recomputed per
                    // segment with the segment length and Cb. The axis flag is the opposite of
                    // MajorIs33.
                    if (s.Kind == SteelShapeKind.SingleAngle && s.EqualLegs)
                        mnMinor = Aisc360Angles.EqualLegFlexure(s, !s.MajorIs33, lbSeg, cb);
                    // The first segment's clause fills the field only while it is empty. The
                    // governing station overwrites it further down.
                    if (string.IsNullOrEmpty(r.FlexureMajorClause))
                        r.FlexureMajorClause = mnMajor.Clause;

                    for (int k = 0; k < st.Count; k++)
                    {
                        SteelStationDemand d = st[k];
                        // Stations outside the segment are skipped. A station on an inner edge
                        // belongs only to the segment that starts there. For example, with edges
                        // 0, 4, 8, 10, a station at 4 is checked in 4–8 and not in 0–4, while the
                        // station at 10 stays in the last segment.
                        if (d.X < x0 - 1e-6 || d.X > x1 + 1e-6) continue;
                        // x1 counts once, claimed by the segment that starts there.
                        if (seg < edges.Count - 2 && d.X >= x1 - 1e-9) continue;
                        anyStation = true;

                        // Eccentric load adds a moment
                        //   Mu = |Pu| * e
                        // about the axis the eccentricity acts on.
                        double m2 = Math.Abs(d.M22);
                        double m3 = Math.Abs(d.M33);
                        if (s.LoadEccentricity > 0)
                        {
                            // The eccentric moment is added to a magnitude. For example, P = -100
                            // with e = 0.05 adds 5 to m3 when EccentricMomentIs33 is set,
                            // otherwise to m2.
                            double em = Math.Abs(d.P) * s.LoadEccentricity;
                            if (s.EccentricMomentIs33) m3 += em; else m2 += em;
                        }

                        double mx, my;
                        if (s.Kind == SteelShapeKind.SingleAngle && !s.EqualLegs)
                        {
                            // The geometric axes are not principal axes of an unequal
                            // leg angle. H2 takes the flexure on the principal axes.
                            double mw, mv;
                            // The original signs are put back on the magnitudes, including any
                            // eccentric moment, before they are resolved onto the principal axes.
                            // The principal moments are then used as magnitudes.
                            Aisc360Angles.PrincipalMoments(s, d.M33 < 0 ? -m3 : m3, d.M22 < 0 ? -m2 : m2, out mw, out mv);
                            mx = Math.Abs(mw);
                            my = Math.Abs(mv);
                        }
                        else if (s.MajorIs33) { mx = m3; my = m2; }
                        else { mx = m2; my = m3; }
                        // Shear follows the major-axis choice: with MajorIs33, V2 is the major
                        // shear and V3 the minor.
                        double vMajor = Math.Abs(s.MajorIs33 ? d.V2 : d.V3);
                        double vMinor = Math.Abs(s.MajorIs33 ? d.V3 : d.V2);
                        bool tension = SteelAxialConvention.IsTension(d.P);

                        // These snapshots let the code below tell whether this station's checks
                        // raised the overall ratio.
                        double ratioBefore = r.Ratio;
                        double pReport = Math.Abs(d.P);
                        // Tension is checked against the gross yield capacity under D2, and
                        // compression against the compression capacity under its own clause.
                        double cReport = tension ? r.PhiTension : r.PhiCompression;
                        string clauseReport = tension ? "D2" : r.CompressionClause;
                        double wormBefore = worst;
                        // The first station that passes the segment filters is kept for the
                        // slenderness check after the loops.
                        if (govStation == null) { govStation = d; govCombo = combo.Name; govStationIndex = k; }
                        if (tension && pReport > 0) sawTension = true;
                        else if (!tension && pReport > 0) sawCompression = true;

                        // Axial demand is always checked, including a zero axial force. A zero
                        // demand against a positive capacity still records a line with ratio 0.
                        Consider(bag, clauseReport, pReport, cReport, false, ref worst, r, combo.Name, k, d);
                        if (tension && r.RuptureChecked)
                            // net-section rupture at the same station
                            Consider(bag, "D2(b)", pReport, r.PhiRupture, false,
                                ref worst, r, combo.Name, k, d);
                        // Both flexure lines are flagged as moments, so if either governs, the
                        // result reports a moment demand.
                        Consider(bag, mnMajor.Clause, mx, mnMajor.Value, true, ref worst, r, combo.Name, k, d, true);
                        Consider(bag, mnMinor.Clause, my, mnMinor.Value, true, ref worst, r, combo.Name, k, d, true);
                        Consider(bag, shearMajor.Clause, vMajor, shearMajor.Value, false, ref worst, r, combo.Name, k, d);
                        Consider(bag, shearMinor.Clause, vMinor, shearMinor.Value, false, ref worst, r, combo.Name, k, d);

                        // one E6 connector spacing figure per whole check.
                        if (!overload && comp.DetailClause == "E6" && comp.DetailCapacity > 0d)
                        {
                            // The overload flag limits the E6 spacing figure to the first station
                            // of the whole check. It comes from the compression result, not from
                            // the station.
                            overload = true;
                            Consider(bag, comp.DetailClause, comp.DetailDemand,
                                comp.DetailCapacity, false, ref worst, r, combo.Name, k, d, false, true);
                        }

                        // H1 / H2 - the axial and bending terms use the same station.
                        // The axial term is the compression capacity for compression
                        // and the tension yield capacity for tension.
                        double h;
                        string clause;
                        if (s.Kind == SteelShapeKind.SingleAngle)
                        {
                            // Single angles use H2 with the possibly per-segment minor capacity.
                            // Every other shape uses H1 with the member-wide minor flexure
                            // capacity, and the engine chooses the H1 clause from the axial ratio.
                            h = Aisc360Angles.InteractionH2(pReport, cReport,
                                mx, mnMajor.Value, my, mnMinor.Value);
                            clause = "H2";
                        }
                        else
                        {
                            h = Aisc360Engine.InteractionH1(pReport, cReport,
                                mx, mnMajor.Value, my, minorFlexure.Value);
                            clause = Aisc360Engine.InteractionClause(pReport, cReport);
                        }
                        // The interaction line stores the axial demand and capacity, so its Ratio
                        // is not Demand / Capacity.
                        ConsiderRatio(bag, clause, h, pReport, cReport,
                            ref worst, r, combo.Name, k, d);

                        // the flexure clause that shows on screen belongs to the station
                        // that actually governed, not whichever station came last.
                        if (worst > wormBefore)
                        {
                            // Any check at this station that raised worst — axial, shear or
                            // interaction as well as flexure — makes this segment's Cb and major
                            // flexure capacity the ones reported.
                            r.CbUsed = cb;                 // Cb at the governing station
                            r.PhiMnMajor = mnMajor.Value;
                            r.FlexureMajorClause = mnMajor.Clause;
                        }
                        // The ratio can only rise when worst does, so the axial sense recorded is
                        // that of the governing station.
                        if (r.Ratio > ratioBefore) r.GoverningAxialIsTension = tension;

                        if (torsionLimit > 0d)
                        {
                            // Torsion only tracks the largest ratio. For example, |T| = 4.5
                            // against a limit of 9 gives 0.5.
                            double torr = Math.Abs(d.T) / torsionLimit;
                            if (torr > torsionMax) torsionMax = torr;
                        }
                        else if (Math.Abs(d.T) > 1.0) torsionMax = 1.0;   // demand, no capacity
                    }
                }
            }

            // Slenderness, controlling-point rule: folded through Consider at the
            // first station seen.
            if (input.CheckSlenderness && govStation != null)
                ApplySlenderness(s, input, k22, k33, comp.Slenderness,
                    sawTension, sawCompression, bag, ref worst, r, govCombo, govStationIndex, govStation);

            // The limits list holds one line per distinct clause, each with that clause's highest
            // ratio.
            foreach (SteelLimitLine line in bag.Values)
                r.Limits.Add(line);

            // No governing station set a major flexure capacity: fall back to the
            // member's unbraced length.
            if (r.PhiMnMajor <= 0d)
            {
                // A stored Cb below 1.0, including the unset 0, is raised to 1.0 for this full-Lb
                // fallback.
                double cbFb = r.CbUsed < 1.0 ? 1.0 : r.CbUsed;
                Aisc360Engine.Available fb = Aisc360Engine.MajorFlexure(s, lb, cbFb);
                r.PhiMnMajor = fb.Value;
                if (string.IsNullOrEmpty(r.FlexureMajorClause)) r.FlexureMajorClause = fb.Clause;
            }

            // The limits and capacities are already filled, so a member whose combinations had no
            // usable stations still reports capacities, but with NoDemands status.
            if (!anyStation)
            {
                r.Status = SteelCheckStatus.NoDemands;
                return r;
            }

            // Deflection counts as checked only if at least one combination had two or more
            // stations and a positive limit.
            r.DeflectionChecked = input.CheckDeflection && deflSeen;
            r.DeflectionUtilization = deflUtil;
            r.DeflectionLoverDelta = deflLover;
            r.DeflectionExceeded = r.DeflectionChecked && deflUtil > 1.0 + 1e-9;

            // A torsion ratio above 0.05 adds the H3 note. It changes the status only when no
            // strength ratio exceeds 1.
            bool torsionGov = torsionMax > 0.05;
            if (torsionGov) r.NoteKeys.Add("H3");

            // The 1e-9 tolerance keeps a ratio of exactly 1.0, up to rounding, from being called
            // overstressed.
            if (r.Ratio > 1.0 + 1e-9) r.Status = SteelCheckStatus.Overstressed;
            else if (torsionGov)      r.Status = SteelCheckStatus.Torsion;
            else                      r.Status = SteelCheckStatus.Ok;

            // Torsion status counts as not passed even though no ratio exceeds 1.
            r.Passed = r.Status == SteelCheckStatus.Ok;
            // The governing check is read from the clause that produced the overall ratio.
            r.GoverningCheck = GoverningOf(r);

            // Deflection governs when exceeded and above the strength ratio.
            if (r.DeflectionExceeded && r.DeflectionUtilization > r.Ratio + 1e-9)
                r.GoverningCheck = SteelGoverningCheck.Deflection;
            return r;
        }

        // Slenderness: governing KL/r per direction.
        //   E2 compression 200.  D1 tension 300 (L / minimum radius of gyration).
        private static void ApplySlenderness(SteelSectionProfile section, SteelDesignInput input,
            double k22, double k33, double modified,
            bool sawTension, bool sawCompression, Dictionary<string, SteelLimitLine> bag,
            ref double worst, SteelDesignResult result, string combo, int station,
            SteelStationDemand st)
        {
            // Smallest stored radius of gyration.
            double rMin = MinRadius(section);

            // Compression slenderness uses KL / r per axis.
            double compLim = 0d;
            // Each axis uses its own K and radius, and a non-positive radius is skipped. For
            // example, L 3000, K 1, R33 100 and R22 40 give 30 and 75, so compLim is 75, a ratio
            // of 0.375 against 200.
            if (section.R33 > 0) compLim = Math.Max(compLim, k33 * input.Length / section.R33);
            if (section.R22 > 0) compLim = Math.Max(compLim, k22 * input.Length / section.R22);

            // The mode controlling compression may be more slender still.
            if (modified > compLim) compLim = modified;

            // Compression slenderness is checked only if some station carried compression. Without
            // any radius, a note is added instead.
            if (sawCompression)
            {
                if (compLim > 0) Consider(bag, "E2", compLim, 200d, false,
                    ref worst, result, combo, station, st);
                else result.NoteKeys.Add("SLENDERNESS_NO_R");
            }
            // Tension slenderness uses the unbraced L over the smallest radius, against 300. For
            // example, L 3000 with rMin 20 gives 150, a ratio of 0.5.
            if (sawTension)
            {
                // The condition avoids adding SLENDERNESS_NO_R a second time when the compression
                // branch has already added it.
                if (rMin > 0) Consider(bag, "D1", input.Length / rMin, 300d, false,
                    ref worst, result, combo, station, st);
                else if (!sawCompression || compLim > 0) result.NoteKeys.Add("SLENDERNESS_NO_R");
            }
        }

        /// <summary>
        /// Returns the smallest positive radius among R33, R22 and Rz, or 0 when none is positive.
        /// </summary>
        private static double MinRadius(SteelSectionProfile section)
        {
            // 0 reads as no stored radius.
            double rMin = 0d;
            // A zero or negative radius never replaces a found one, so 0 survives only when all
            // three are missing.
            if (section.R33 > 0) rMin = section.R33;
            if (section.R22 > 0 && (rMin == 0 || section.R22 < rMin)) rMin = section.R22;
            if (section.Rz > 0 && (rMin == 0 || section.Rz < rMin)) rMin = section.Rz;
            return rMin;
        }

        /// <summary>
        /// Maps the governing clause to a check category. Exact clause names are tested before
        /// prefixes, so E2 is reported as slenderness and other E clauses as compression.
        /// </summary>
        private static SteelGoverningCheck GoverningOf(SteelDesignResult result)
        {
            // A spacing clause is not a strength limit; report it for what it is.
            if (result.GovernedBySpacing) return SteelGoverningCheck.ConnectorSpacing;
            // A null clause reads as empty and falls through to None. The "?" placeholder also
            // ends in None.
            string c = result.Clause ?? "";
            if (c == "D2")            return SteelGoverningCheck.TensionYielding;
            if (c == "D2(b)")         return SteelGoverningCheck.TensionRupture;
            if (c == "D1")            return SteelGoverningCheck.TensionSlenderness;
            if (c == "E2")            return SteelGoverningCheck.CompressionSlenderness;
            // All three H1 variants and H2 map to interaction, so these names must be tested
            // before the prefix tests below.
            if (c == "H1" || c == "H1-1a" || c == "H1-1b" || c == "H2")
                                      return SteelGoverningCheck.Interaction;
            // Prefix tests catch any remaining G, F or E clause. For example, "F2" is reported as
            // flexure and "E3" as compression.
            if (c.StartsWith("G"))    return SteelGoverningCheck.Shear;
            if (c.StartsWith("F"))    return SteelGoverningCheck.Flexure;
            if (c.StartsWith("E"))    return SteelGoverningCheck.Compression;
            return SteelGoverningCheck.None;
        }

        // Controlling-point rule. Keeps the ratio plus the demand and capacity it
        // came from, so the limit that is drawn is always the governing station.
        private static void Consider(Dictionary<string, SteelLimitLine> bag, string clause,
            double demand, double capacity, bool moment, ref double worst,
            SteelDesignResult result, string combo, int station, SteelStationDemand st,
            bool isMomentGov = false, bool spacing = false)
        {
            // A missing clause is stored under "?", so such checks share one line.
            if (string.IsNullOrEmpty(clause)) clause = "?";
            // A pair with no demand and no capacity leaves no line at all.
            if (demand <= 0d && capacity <= 0d) return;

            // Without capacity, any demand above 1e-6 is given a ratio of 1e6 so it governs. For
            // example, demand 50 against capacity 200 gives 0.25, and demand 50 against capacity 0
            // gives 1e6.
            double ratio = capacity > 0 ? demand / capacity : (demand > 1e-6 ? 1e6 : 0d);

            SteelLimitLine line;
            // The line is replaced only by a strictly higher ratio, so among equal ratios the
            // first station keeps the line.
            if (!bag.TryGetValue(clause, out line) || ratio > line.Ratio)
            {
                line = new SteelLimitLine
                {
                    Clause = clause, Demand = demand, Capacity = capacity,
                    Ratio = ratio, Moment = moment
                };
                bag[clause] = line;
            }

            // The overall result is also replaced only on a strictly higher ratio. Its demand,
            // capacity and forces then all come from one station.
            if (ratio > worst)
            {
                worst = ratio;
                result.Ratio = ratio;
                result.Clause = clause;
                result.Combo = combo ?? "";
                // Stations are reported from 1 in sorted order, with k = 0 shown as 1.
                result.Station = station + 1;
                result.StationX = st.X;
                result.Demand = demand;          // the governing station's own values
                result.Capacity = capacity;
                result.DemandIsMoment = isMomentGov;
                result.GovernedBySpacing = spacing;
                result.GovP = st.P;
                result.GovM22 = st.M22;
                result.GovM33 = st.M33;
                result.GovV2 = st.V2;
                result.GovV3 = st.V3;
            }
        }

        // Interaction ratio: the line records the axial demand and axial capacity
        // with the combined ratio, not a moment capacity.
        private static void ConsiderRatio(Dictionary<string, SteelLimitLine> bag, string clause,
            double ratio, double pr, double pc,
            ref double worst, SteelDesignResult result, string combo, int station, SteelStationDemand st)
        {
            // Keeps the combined interaction ratio against the axial demand and capacity,
            // following the same strictly-higher rules as Consider.
            SteelLimitLine line;
            if (!bag.TryGetValue(clause, out line) || ratio > line.Ratio)
            {
                line = new SteelLimitLine
                {
                    Clause = clause, Demand = pr, Capacity = pc, Ratio = ratio, Moment = false
                };
                bag[clause] = line;
            }
            // An interaction ratio that governs is never reported as a moment or spacing demand.
            if (ratio > worst)
            {
                worst = ratio;
                result.Ratio = ratio;
                result.Clause = clause;
                result.Combo = combo ?? "";
                result.Station = station + 1;
                result.StationX = st.X;
                result.Demand = pr;
                result.Capacity = pc;
                result.DemandIsMoment = false;
                result.GovernedBySpacing = false;
                result.GovP = st.P;
                result.GovM22 = st.M22;
                result.GovM33 = st.M33;
                result.GovV2 = st.V2;
                result.GovV3 = st.V3;
            }
        }

        /// <summary>
        /// Returns a new list ordered by X. The stations in it are the same entries as in the
        /// source list.
        /// </summary>
        private static List<SteelStationDemand> Sorted(List<SteelStationDemand> src, double length)
        {
            List<SteelStationDemand> copy = new List<SteelStationDemand>(src);
            bool anyPositive = false;
            for (int i = 0; i < copy.Count; i++)
                if (Math.Abs(copy[i].X) > 1e-9) anyPositive = true;
            // When every X is about zero and there are several stations, they are spread evenly.
            // For example, five stations on length 8 get X = 0, 2, 4, 6, 8.
            if (!anyPositive && copy.Count > 1)
                for (int i = 0; i < copy.Count; i++) copy[i].X = length * i / (copy.Count - 1);
            // Ties in X keep no guaranteed order, because List.Sort is not stable.
            copy.Sort(delegate (SteelStationDemand a, SteelStationDemand b) { return a.X.CompareTo(b.X); });
            return copy;
        }

        /// <summary>
        /// Splits 0..length into steps of lb, with a short last step. For example, length 10 and lb
        /// 4 give 0, 4, 8, 10.
        /// </summary>
        private static List<double> SegmentEdges(double length, double lb)
        {
            List<double> edges = new List<double>();
            edges.Add(0d);
            // An lb within 0.1 percent of the length, above it, or zero or less gives the single
            // segment 0..length.
            if (lb >= length * 0.999 || lb <= 0d)
            {
                edges.Add(length);
                return edges;
            }
            double x = 0d;
            int guard = 0;
            // The guard caps the loop at 10000 steps, so a very small lb stops short of the member
            // end.
            while (x < length - 1e-6 && guard < 10000)
            {
                x += lb;
                // The last step is clipped to the end, so the last edge is exactly the length.
                if (x > length) x = length;
                edges.Add(x);
                guard++;
            }
            return edges;
        }

        /// <summary>
        /// Finds the largest moment magnitude in the segment, from its stations and its quarter
        /// points, and passes it with the three quarter-point moments to the engine's Cb.
        /// </summary>
        private static double CbOf(List<SteelStationDemand> stations, bool major33, double x0, double x1)
        {
            double lb = x1 - x0;
            // A segment of zero length returns Cb = 1.
            if (lb <= 1e-9) return 1d;
            double mMax = 0d;
            for (int i = 0; i < stations.Count; i++)
            {
                if (stations[i].X < x0 - 1e-9 || stations[i].X > x1 + 1e-9) continue;
                double m = Math.Abs(Moment(stations[i], major33));
                if (m > mMax) mMax = m;
            }
            // The quarter points are interpolated, so a segment with no station inside still gets
            // moments.
            double m25 = Math.Abs(MomentAt(stations, major33, x0 + 0.25 * lb));
            double m50 = Math.Abs(MomentAt(stations, major33, x0 + 0.50 * lb));
            double m75 = Math.Abs(MomentAt(stations, major33, x0 + 0.75 * lb));
            if (m25 > mMax) mMax = m25;
            if (m50 > mMax) mMax = m50;
            if (m75 > mMax) mMax = m75;
            // The interpolated moments can exceed every station value, so they are also considered
            // for mMax.
            return Aisc360Engine.Cb(mMax, m25, m50, m75);
        }

        /// <summary>
        /// Picks the signed moment about the axis named by the flag: M33 when the flag is set,
        /// otherwise M22.
        /// </summary>
        private static double Moment(SteelStationDemand st, bool major33)
        {
            return major33 ? st.M33 : st.M22;
        }

        /// <summary>
        /// Linearly interpolates the signed moment at x over stations sorted by X, holding the end
        /// values outside the range.
        /// </summary>
        private static double MomentAt(List<SteelStationDemand> stations, bool major33, double x)
        {
            if (stations.Count == 0) return 0d;
            // Positions before the first station or after the last take the end moment without
            // extrapolation.
            if (x <= stations[0].X) return Moment(stations[0], major33);
            int last = stations.Count - 1;
            if (x >= stations[last].X) return Moment(stations[last], major33);
            for (int i = 0; i < last; i++)
            {
                double x0 = stations[i].X, x1 = stations[i + 1].X;
                // Walks to the first pair whose right end reaches x. Coincident stations return
                // the left one's moment.
                if (x > x1) continue;
                double span = x1 - x0;
                if (span <= 1e-12) return Moment(stations[i], major33);
                double t = (x - x0) / span;
                // For example, stations at X 0 and 2 with moments 10 and 30 give 15 at x = 0.5,
                // where t is 0.25.
                return Moment(stations[i], major33) * (1.0 - t) + Moment(stations[i + 1], major33) * t;
            }
            return Moment(stations[last], major33);
        }

        // Displacement against the span: the largest deviation of the stations from
        // the straight line between the end stations - the part that is bending,
        // not rigid-body motion.
        private static bool Deflection(List<SteelStationDemand> stations, double length,
            double limit, out double util, out double lover)
        {
            util = 0d; lover = 0d;
            // Fewer than two stations, a non-positive length or a non-positive limit means no
            // deflection check for this combination.
            if (stations.Count < 2 || length <= 0d || limit <= 0d) return false;

            double d2a = stations[0].U2, d2b = stations[stations.Count - 1].U2;
            double d3a = stations[0].U3, d3b = stations[stations.Count - 1].U3;
            double xa = stations[0].X, xb = stations[stations.Count - 1].X;
            double span = xb - xa;
            // If the end stations span less than half the member, the member length is used as the
            // span.
            if (span < length * 0.5) span = length;

            double amp = 0d;
            for (int k = 0; k < stations.Count; k++)
            {
                // t runs along the chord between the end stations and is clamped to 0..1. The end
                // stations therefore show zero deviation.
                double t = span > 1e-9 ? (stations[k].X - xa) / (xb - xa > 1e-9 ? xb - xa : span) : 0d;
                if (t < 0d) t = 0d;
                if (t > 1d) t = 1d;
                double dev2 = stations[k].U2 - (d2a + (d2b - d2a) * t);
                double dev3 = stations[k].U3 - (d3a + (d3b - d3a) * t);
                // The two transverse deviations are combined into one vector magnitude. For
                // example, 3 and 4 give 5.
                double a = Math.Sqrt(dev2 * dev2 + dev3 * dev3);
                if (a > amp) amp = a;
            }

            if (amp <= 1e-12) { lover = 0d; util = 0d; return true; }   // no bending, no limit governs
            // For example, length 6000, limit 360 and a largest deviation of 10 give L/Δ = 600 and
            // a utilisation of 0.6.
            lover = length / amp;
            util = amp * limit / length;
            return true;
        }
    }
}
