/*
 * Checks a pipe, box, single-angle or double-angle member against SP 16.13330.2017 and fills a
 * SteelDesignResult. Evaluate validates the input, lets Aisc360Engine.Prepare derive the section
 * facts, and computes the member capacities once: buckling-reduced compression, gross and net
 * tension, elastic bending and average shear. It then walks every station of every combo. Each
 * check goes through Add or AddRatio into Put, which keeps the worst line per clause in a
 * dictionary and the single worst ratio in one Gov record for the whole call. Connector-spacing
 * and slenderness lines are added after the loop from the stations recorded there, and the status
 * comes from the governing ratio and the pending-data flags.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.SteelDesign
{
    /// <summary>
    /// The SP 16.13330.2017 static-steel engine: compression, tension, bending, shear,
    /// slenderness and connector spacing for tubes, boxes and angles.
    ///
    /// It reuses the section facts prepared by the AISC engine - section classification,
    /// radii, the tension net area - and replaces only the resistance equations and the
    /// limit tables.
    /// </summary>
    public static class Sp16Engine
    {
        /// <summary>
        /// Each failed precondition returns early with InsufficientData or Unsupported, so later
        /// code may assume a prepared section with positive Fy, E, Ag and length. NoDemands is
        /// returned when no combos are given, and also when every combo or station turns out to be
        /// null.
        /// </summary>
        public static SteelDesignResult Evaluate(SteelDesignInput input)
        {
            SteelDesignResult result = new SteelDesignResult();
            if (input == null || input.Section == null)
            {
                result.Status = SteelCheckStatus.InsufficientData;
                result.NoteKeys.Add("SIZE");
                return result;
            }

            SteelSectionProfile s = input.Section;
            bool angle = s.Kind == SteelShapeKind.SingleAngle || s.Kind == SteelShapeKind.DoubleAngle;
            // The override is written onto the input's own section object, so the caller's profile
            // carries the new gap after the call. It is applied before Prepare runs.
            if (input.HasGapOverride && angle) s.Gap = input.GapOverride;

            // Only pipes, boxes and angles are checked by this engine.
            if (s.Kind != SteelShapeKind.Pipe && s.Kind != SteelShapeKind.Box && !angle)
            {
                result.Status = SteelCheckStatus.Unsupported;
                result.NoteKeys.Add("SP16_SHAPE");
                return result;
            }

            // Prepare can itself turn the kind to Unsupported and leave a reason in s.Reason,
            // which is why the kind is tested again right after it.
            Aisc360Engine.Prepare(s);
            if (s.Kind == SteelShapeKind.Unsupported)
            {
                result.Status = SteelCheckStatus.Unsupported;
                if (!string.IsNullOrEmpty(s.Reason)) result.NoteKeys.Add(s.Reason);
                return result;
            }
            if (s.Fy <= 0) { result.Status = SteelCheckStatus.InsufficientData; result.NoteKeys.Add("FY"); return result; }
            if (s.E <= 0) { result.Status = SteelCheckStatus.InsufficientData; result.NoteKeys.Add("E"); return result; }
            if (input.Length <= 1e-6 || s.Ag <= 0) { result.Status = SteelCheckStatus.InsufficientData; result.NoteKeys.Add("SIZE"); return result; }

            double fy = s.Fy, fu = s.Fu, e = s.E, ag = s.Ag;
            string role = input.Role ?? "";
            // Manufacture is trimmed and compared without case; anything else, null included,
            // counts as not hot-rolled. For the shapes that get this far, pipes and boxes always
            // map to curve C and angles to curve B.
            bool hot = string.Equals((input.Manufacture ?? "").Trim(), Sp16Tables.HotRolled, StringComparison.OrdinalIgnoreCase);
            Sp16Curve curve = Sp16Tables.CurveFor(s.Kind, hot);
            // Record which buckling curve the section runs on.
            result.NoteKeys.Add(curve == Sp16Curve.A ? "SP16_CURVE_A"
                              : curve == Sp16Curve.B ? "SP16_CURVE_B" : "SP16_CURVE_C");
            // These notes are added for every member that passes validation, whatever its demands.
            result.NoteKeys.Add("NO_B1B2");
            result.NoteKeys.Add("SP16_ELASTIC");
            result.NoteKeys.Add("SP16_LOCAL_NC");
            result.NoteKeys.Add("SP16_SHEAR_AVG");
            if (s.Kind == SteelShapeKind.SingleAngle) result.NoteKeys.Add("SP16_L_GEOMETRIC");
            if (s.Kind == SteelShapeKind.DoubleAngle) result.NoteKeys.Add("SP16_2L_NO_FT");
            if (input.CheckDeflection) result.NoteKeys.Add("SP16_NO_DEFLECTION");

            // A non-positive K falls back to 1, so an unset factor makes the effective length
            // equal the member length.
            double k22 = input.K22 > 0 ? input.K22 : 1.0;
            double k33 = input.K33 > 0 ? input.K33 : 1.0;
            double Kl22 = k22 * input.Length;
            double Kl33 = k33 * input.Length;
            result.Kl22 = Kl22; result.Kl33 = Kl33;
            result.K22Used = k22; result.K33Used = k33;
            // Lb falls back to the member length. The Lcr values are only copied through for
            // reporting and play no part in the slenderness here.
            result.LbUsed = input.Lb > 0 ? input.Lb : input.Length;
            result.LbFrom = input.LbFrom ?? "";
            result.LcrY = input.LcrY;
            result.LcrYFrom = input.LcrYFrom ?? "";
            result.LcrYIsFactor = input.LcrYIsFactor;
            result.LcrZ = input.LcrZ;
            result.LcrZFrom = input.LcrZFrom ?? "";
            result.LcrZIsFactor = input.LcrZIsFactor;

            // Lambda is the largest Kl/r over the axes with a positive radius. Example: Kl22 =
            // Kl33 = 3.0, R33 = R22 = 0.03 and Rz = 0.02 give 100, 100 and 3.0/0.02 = 150, so a
            // single angle runs on 150.
            double lambda = 0;
            if (s.R33 > 0) lambda = Math.Max(lambda, Kl33 / s.R33);
            if (s.R22 > 0) lambda = Math.Max(lambda, Kl22 / s.R22);
            // The single angle's minor axis is the principal z axis.
            if (s.Kind == SteelShapeKind.SingleAngle && s.Rz > 0) lambda = Math.Max(lambda, Math.Min(Kl22, Kl33) / s.Rz);
            // Zero stays only when every radius is missing, since any positive radius with a
            // positive length gives a positive ratio.
            if (lambda <= 0)
            {
                result.Status = SteelCheckStatus.InsufficientData;
                result.NoteKeys.Add("SLENDERNESS_NO_R");
                return result;
            }
            // Conditional slenderness: lambda scaled by sqrt(Fy/E).
            double lambdaBar = lambda * Math.Sqrt(fy / e);
            // Example: lambda 100 with Fy 2.45e8 Pa and E 2.06e11 Pa gives lambdaBar ≈ 100 ×
            // 0.0345 ≈ 3.45. Phi returns 1 outright for lambdaBar up to 0.4.
            double phi = Sp16Tables.Phi(lambdaBar, curve);

            result.RzUsed = s.Rz;
            result.RzFromLibrary = s.RzFromLibrary;
            result.GoverningSlenderness = lambda;
            result.GapUsed = s.Gap;
            result.BuiltUp = s.Kind == SteelShapeKind.DoubleAngle;
            // The connection kind is only recorded for angles; other shapes get an empty string.
            result.ConnectionUsed = angle ? input.Connection.ToString() : "";

            // Precedence of gamma: a positive GammaC always wins. Otherwise a single angle not
            // connected on its principal axis gets 0.75, then a double-angle web member with
            // lambda of at least 60 gets 0.80, and everything else keeps 1.0.
            bool useGc = input.GammaC > 0;
            if (useGc) result.NoteKeys.Add("SP16_GC_TAG");
            double gamma = 1.0;
            if (useGc) gamma = input.GammaC;
            else if (s.Kind == SteelShapeKind.SingleAngle && input.Connection != AngleConnectionKind.Principal)
            { gamma = Sp16Tables.GcItem8SingleAngleOneLeg; result.NoteKeys.Add("SP16_GC_ITEM8"); }
            else if (s.Kind == SteelShapeKind.DoubleAngle && SteelRoles.IsWeb(role) && lambda >= Sp16Tables.GcItem4Lambda)
            { gamma = Sp16Tables.GcItem4TrussWeb; result.NoteKeys.Add("SP16_GC_ITEM4"); }

            // A positive GammaC also replaces the 0.9 gross-tension factor and the 1.0 factor used
            // for bending, shear and interaction.
            double gtY = useGc ? input.GammaC : Sp16Tables.GcItem5TensionGross;
            double gn = useGc ? input.GammaC : Sp16Tables.GcDefault;

            // Example: Ag 1e-3 m², Fy 2.45e8 Pa and gtY 0.9 give a gross tension capacity of
            // 220,500 N. With phi 0.5 and gamma 1 the compression capacity is 122,500 N.
            double phiCn = phi * ag * fy * gamma;
            double phiTy = ag * fy * gtY;

            result.PhiCompression = phiCn;
            result.PhiTension = phiTy;
            result.CompressionClause = "SP16 7.1.3";

            // An starts as the gross area, so when no holes are given the tension interaction
            // below runs on Ag.
            double an = ag;
            double phiNet = 0;
            string netClause = "";
            // A net area is only taken where the connection is bolted with known holes.
            bool bolted = input.HasConnection && string.Equals((input.ConnType ?? "").Trim(), "Bolted", StringComparison.OrdinalIgnoreCase);
            bool welded = input.HasConnection && string.Equals((input.ConnType ?? "").Trim(), "Welded", StringComparison.OrdinalIgnoreCase);
            if (bolted && input.ConnHoles > 0 && input.ConnHoleDia > 0)
            {
                // Any ConnLeg other than "Short", empty included, is passed to HoleThickness as
                // not the short leg.
                bool notShortLeg = !string.Equals((input.ConnLeg ?? "").Trim(), "Short", StringComparison.OrdinalIgnoreCase);
                double th = Aisc360Tension.HoleThickness(s, notShortLeg);
                an = Aisc360Tension.NetArea(ag, input.ConnHoles, input.ConnHoleDia, th);
                if (fu > 0)
                {
                    // §7.1.2(6) rupture on the net area; factor 1.1 up to the yield limit,
                    // otherwise the gross tension factor.
                    double gu = useGc ? input.GammaC : (fy <= Sp16Tables.RyLimitPa ? Sp16Tables.GcItem6NetBolted : gtY);
                    // Example: An 1e-3 m², Fu 3.7e8 Pa and Fy ≤ 4.4e8 Pa give 1e-3 × 3.7e8 × 1.1 /
                    // 1.3 ≈ 313,077 N. Above that yield, the 0.9 gross factor is used in place of
                    // 1.1.
                    phiNet = an * fu * gu / Sp16Tables.GammaU;
                    netClause = "SP16 7.1.2(6)";
                    result.NoteKeys.Add("SP16_NET_F6");
                }
                // With holes given but Fu not positive, phiNet stays 0. The member is then noted
                // as missing the net check, and no rupture line is added in the loop.
                result.RuptureChecked = phiNet > 0;
                result.PhiRupture = phiNet;
                result.RuptureAn = an;
                result.RuptureU = 1.0;
                result.RuptureBasis = netClause;
                result.NoteKeys.Add(result.RuptureChecked ? "SP16_NET_CHECKED" : "SP16_NET_MISSING");
            }
            else if (welded) result.NoteKeys.Add("SP16_NET_WELDED");
            else result.NoteKeys.Add("SP16_NET_MISSING");

            // Elastic section moduli of the gross section.
            double s33 = s.S33, s22 = s.S22;
            // The shear capacity works out as 0.29·Ag·Fy·gn. For Ag 1e-3 m² and Fy 2.45e8 Pa that
            // is 71,050 N, and both shear directions use it.
            double majorN = s33 * fy * gn;
            double minorN = s22 * fy * gn;
            double half = 0.5 * ag;
            double shearN = half * 0.58 * fy * gn;   // shear strength 0.58 Fy on half the area

            // MajorN is always built from S33, so when the section's major axis is not 33 the two
            // bending capacities swap for reporting.
            result.PhiMnMajor = s.MajorIs33 ? majorN : minorN;
            result.PhiMnMinor = s.MajorIs33 ? minorN : majorN;
            result.PhiVnMajor = shearN;
            result.PhiVnMinor = shearN;
            result.FlexureMajorClause = "SP16 8.2.1";
            result.FlexureMinorClause = "SP16 8.2.1";
            result.ShearMajorClause = "SP16 8.2.1";
            result.ShearMinorClause = "SP16 8.2.1";

            // Capacities are already filled in at this point, so a NoDemands result still shows
            // them.
            if (input.Combos == null || input.Combos.Count == 0)
            {
                result.Status = SteelCheckStatus.NoDemands;
                return result;
            }

            // The bag holds one line per clause string, the worst seen; gov holds the single worst
            // line across all clauses.
            Dictionary<string, SteelLimitLine> bag = new Dictionary<string, SteelLimitLine>();
            Gov gov = new Gov();
            bool sawDemand = false, sawTension = false, sawCompression = false;
            bool phiEnergy = false, dropSmallM = false, missingSpacing = false;
            double worstCompF = 0;
            // A moment within solver round-off of the axial force times the section depth
            // is read as no bending at all rather than as a demand.
            double sizeDepth = s.Depth > 0 ? s.Depth
                : Math.Max(Math.Max(s.LegDepth, s.PipeDiameter), s.BoxDepth);
            // Example: P = 1e5 N and a depth of 0.2 give a threshold of 1e-6 × 1e5 × 0.2 = 0.02.
            // Nonzero moments below it are zeroed, and only when axial force is present.
            const double SmallMoment = 1e-6;
            string worstCompCombo = "", worstSpaceCombo = "";
            int worstCompStation = 0, worstSpaceStation = 0;
            SteelStationDemand worstCompSt = null, worstSpaceSt = null;
            // The largest compression and the largest tension stations are tracked
            // separately; they carry the slenderness and spacing lines.
            double spaceComp = 0;
            double spaceTens = 0;

            foreach (SteelComboDemand combo in input.Combos)
            {
                if (combo == null || combo.Stations == null) continue;
                for (int i = 0; i < combo.Stations.Count; i++)
                {
                    SteelStationDemand st = combo.Stations[i];
                    if (st == null) continue;
                    sawDemand = true;

                    // T is the magnitude; the sign convention lives in SteelAxialConvention. With
                    // P exactly zero, neither axial branch runs, and only bending and shear are
                    // checked.
                    bool sawnTension = SteelAxialConvention.IsTension(st.P);
                    double t = Math.Abs(st.P), m33 = Math.Abs(st.M33), m22 = Math.Abs(st.M22);
                    double thresh = SmallMoment * t * sizeDepth;
                    if (t > 0 && m33 > 0 && m33 < thresh) { m33 = 0; dropSmallM = true; }
                    if (t > 0 && m22 > 0 && m22 < thresh) { m22 = 0; dropSmallM = true; }
                    // Bend is the sum of moment-to-capacity ratios; an axis with a non-positive
                    // modulus adds nothing.
                    double bend = (s33 > 0 ? m33 / majorN : 0) + (s22 > 0 ? m22 / minorN : 0);

                    if (t > 0 && sawnTension)
                    {
                        sawTension = true;
                        // The strict comparison keeps the first station on ties; the same holds
                        // for the compression tracker.
                        if (t > spaceTens) { spaceTens = t; worstSpaceSt = st; worstSpaceCombo = combo.Name; worstSpaceStation = i; }
                        Add(bag, gov, "SP16 7.1.1(5) gross", SteelGoverningCheck.TensionYielding, t, phiTy, false, true, combo.Name, i, st);
                        if (phiNet > 0) Add(bag, gov, netClause + " net", SteelGoverningCheck.TensionRupture, t, phiNet, false, true, combo.Name, i, st);
                        // The tension interaction divides by the net area An, while the
                        // compression interaction below uses the gross area.
                        if (bend > 0) AddRatio(bag, gov, "SP16 9.1.1", SteelGoverningCheck.Interaction, (t / (an * fy * gn)) + bend, t, combo.Name, i, st, true);
                    }
                    else if (t > 0)
                    {
                        sawCompression = true;
                        if (t > spaceComp) { spaceComp = t; worstCompSt = st; worstCompCombo = combo.Name; worstCompStation = i; }
                        Add(bag, gov, "SP16 7.1.3", SteelGoverningCheck.Compression, t, phiCn, false, false, combo.Name, i, st);
                        // The largest compression utilisation feeds the Table 32 slenderness limit
                        // after the loop.
                        if (phiCn > 0) worstCompF = Math.Max(worstCompF, t / phiCn);
                        if (bend > 0)
                        {
                            // The interaction is taken without the phi_e reduction factor,
                            // so the result is flagged as pending that factor.
                            AddRatio(bag, gov, "SP16 9.1.1", SteelGoverningCheck.Interaction, (t / (ag * fy * gn)) + bend, t, combo.Name, i, st, false);
                            phiEnergy = true;
                        }
                    }
                    else if (bend > 0)
                    {
                        // The demand reported for pure bending is the larger moment; AddRatio
                        // back-computes the matching capacity.
                        AddRatio(bag, gov, "SP16 8.2.1", SteelGoverningCheck.Flexure, bend, Math.Max(m33, m22), combo.Name, i, st, false);
                    }

                    double v = Math.Max(Math.Abs(st.V2), Math.Abs(st.V3));
                    // The larger of V2 and V3 is checked against the common shear capacity at
                    // every station, including stations with no axial force.
                    if (v > 0 && shearN > 0)
                        Add(bag, gov, "SP16 8.2.1 shear", SteelGoverningCheck.Shear, v, shearN, false, sawnTension, combo.Name, i, st);
                }
            }

            if (!sawDemand)
            {
                result.Status = SteelCheckStatus.NoDemands;
                return result;
            }

            // The two angles of a double-angle member must be connected at intervals of no
            // more than 40·ri (compression) or 80·ri (tension), with at least two
            // connectors along a compressed member.
            if (s.Kind == SteelShapeKind.DoubleAngle && s.ComponentRi > 0 && (sawCompression || sawTension))
            {
                // A missing spacing marks the result InsufficientData at the end unless some line
                // overstresses.
                if (input.ConnectorSpacing <= 0)
                {
                    missingSpacing = true;
                    result.ConnectorSpacingUsed = 0;
                    result.NoteKeys.Add("SP16_SPACING_UNDEFINED");
                }
                else
                {
                double space = input.ConnectorSpacing;
                result.ConnectorSpacingUsed = space;
                // Any compressed station selects the 40·ri limit even if tension was also seen.
                // Example: ri = 0.01 gives 0.4 in compression and 0.8 in tension.
                double spaceLimit = (sawCompression ? Sp16Tables.SpacerCompression : Sp16Tables.SpacerTension) * s.ComponentRi;
                if (sawCompression)
                {
                    Add(bag, gov, "SP16 7.2.4", SteelGoverningCheck.ConnectorSpacing, space, spaceLimit, false, false, worstCompCombo, worstCompStation, worstCompSt);
                    // Example: length 3.0 at spacing 1.0 gives ceil(3 − 1e-9) − 1 = 2 connectors;
                    // spacing 1.2 gives ceil(2.5) − 1 = 2. The 1e-9 stops an exact multiple from
                    // rounding up.
                    int count = Math.Max(0, (int)Math.Ceiling(input.Length / space - 1e-9) - 1);
                    // The minimum count is the demand and the actual count the capacity, so the
                    // ratio is 2/count: one connector gives 2, and zero gives the 1e9 sentinel.
                    Add(bag, gov, "SP16 7.2.4 count", SteelGoverningCheck.ConnectorSpacing, Sp16Tables.SpacerMinCountCompression, count, false, false, worstCompCombo, worstCompStation, worstCompSt);
                }
                else
                    Add(bag, gov, "SP16 7.2.4", SteelGoverningCheck.ConnectorSpacing, space, spaceLimit, false, true, worstSpaceCombo, worstSpaceStation, worstSpaceSt);
                }
                // The flag follows the governing check as it stands now, before the slenderness
                // lines are added.
                if (gov.Check == SteelGoverningCheck.ConnectorSpacing) result.GovernedBySpacing = true;
            }
            else result.ConnectorSpacingUsed = input.ConnectorSpacing > 0 ? input.ConnectorSpacing : input.Length;

            // Example: a web member with utilisation 0.3 is raised to 0.5 and gets 210 − 60 × 0.5
            // = 180. A member named brace gets 200 whatever its utilisation.
            double zAllow = Sp16Tables.CompressionLimit(role, worstCompF);
            double zTen = Sp16Tables.TensionLimitFor(role);
            // When both compression and tension were seen, only the compression table is checked,
            // against the member's single lambda.
            if (sawCompression) Add(bag, gov, "SP16 10.4 Table 32", SteelGoverningCheck.CompressionSlenderness, lambda, zAllow, false, false, worstCompCombo, worstCompStation, worstCompSt);
            else if (sawTension) Add(bag, gov, "SP16 10.4 Table 33", SteelGoverningCheck.TensionSlenderness, lambda, zTen, false, true, worstSpaceCombo, worstSpaceStation, worstSpaceSt);

            foreach (SteelLimitLine line in bag.Values) result.Limits.Add(line);

            // Fields are copied from the station of the worst line. The ratio is clamped so the
            // initial −1 never reaches the result.
            if (gov.St != null)
            {
                result.Ratio = gov.Ratio < 0 ? 0 : gov.Ratio;
                result.Clause = gov.Clause;
                result.Combo = gov.Combo;
                result.Station = gov.Station;
                result.StationX = gov.St.X;
                result.Demand = gov.Demand;
                result.Capacity = gov.Capacity;
                result.DemandIsMoment = gov.Moment;
                result.GovP = gov.St.P;
                result.GovM22 = gov.St.M22;
                result.GovM33 = gov.St.M33;
                result.GovV2 = gov.St.V2;
                result.GovV3 = gov.St.V3;
                result.GoverningAxialIsTension = SteelAxialConvention.IsTension(gov.St.P);
                result.GoverningCheck = gov.Check;
            }

            if (phiEnergy) result.NoteKeys.Add("SP16_PHI_E_PENDING");
            if (dropSmallM) result.NoteKeys.Add("SMALL_M_IGNORED");

            // An overstress outranks missing data; missing data outranks a passing ratio.
            if (result.Ratio > 1.0 + 1e-9) result.Status = SteelCheckStatus.Overstressed;
            else if (phiEnergy || missingSpacing) result.Status = SteelCheckStatus.InsufficientData;
            else result.Status = SteelCheckStatus.Ok;
            // Passed is true only for Ok; InsufficientData with a low ratio still counts as not
            // passed.
            result.Passed = result.Status == SteelCheckStatus.Ok;
            return result;
        }

        private static void Add(Dictionary<string, SteelLimitLine> bag, Gov gov, string clause, SteelGoverningCheck check,
            double demand, double capacity, bool moment, bool tension, string combo, int station, SteelStationDemand st)
        {
            // A zero capacity against a positive demand gives 1e9, so the line governs and
            // overstresses; zero against zero gives 0.
            double ratio = capacity > 0 ? demand / capacity : (demand > 0 ? 1e9 : 0);
            Put(bag, gov, clause, check, ratio, demand, capacity, moment, combo, station, st);
        }

        /// <summary>Records a check that is given directly as a ratio; the capacity is
        /// back-computed from the demand.</summary>
        private static void AddRatio(Dictionary<string, SteelLimitLine> bag, Gov gov, string clause, SteelGoverningCheck check,
            double ratio, double demand, string combo, int station, SteelStationDemand st, bool tension)
        {
            // A ratio of zero yields a capacity of zero. Lines added here are never flagged as
            // moments.
            Put(bag, gov, clause, check, ratio, demand, ratio > 0 ? demand / ratio : 0, false, combo, station, st);
        }

        private static void Put(Dictionary<string, SteelLimitLine> bag, Gov gov, string clause, SteelGoverningCheck check,
            double ratio, double demand, double capacity, bool moment, string combo, int station, SteelStationDemand st)
        {
            SteelLimitLine worstClause;
            // Each clause keeps only its worst line; an equal ratio keeps the earlier one.
            if (!bag.TryGetValue(clause, out worstClause) || ratio > worstClause.Ratio)
                bag[clause] = new SteelLimitLine { Clause = clause, Demand = demand, Capacity = capacity, Ratio = ratio, Moment = moment };

            // Gov starts at −1, so the first line always wins, even with ratio 0. Later lines
            // replace it only when strictly worse.
            if (ratio > gov.Ratio)
            {
                gov.Ratio = ratio;
                gov.Check = check;
                gov.Clause = clause;
                gov.Combo = combo ?? "";
                gov.Station = station;
                gov.St = st;
                gov.Demand = demand;
                gov.Capacity = capacity;
                gov.Moment = moment;
            }
        }

        /// <summary>
        /// Gov is created fresh for each Evaluate call and holds the overall worst line with the
        /// station it came from.
        /// </summary>
        private sealed class Gov
        {
            public double Ratio = -1;
            public string Clause = "";
            public string Combo = "";
            public int Station;
            public SteelStationDemand St;
            public double Demand;
            public double Capacity;
            public bool Moment;
            public bool Tension;
            public SteelGoverningCheck Check;
        }
    }
}
