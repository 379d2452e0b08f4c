/*
 * Computes factored available strengths of single and back-to-back angle members: axial
 * compression, flexure about either axis, shear, and the H2 interaction ratio. Prepare fills blank
 * (zero or negative) section properties on the shared SteelSectionProfile from a two-rectangle
 * model of one angle. It also sets the principal angle, principal radii, axis flags and J. The
 * flexure and shear routines read these values, so Prepare must run before them. Compression calls
 * Prepare itself. Compression picks a governing slenderness from the E3, E5 or E6 paths, reduces
 * yield with Qs and may lower Fcr with a flexural-torsional check. AddNotes reads the clause and
 * detail fields that Compression leaves behind.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.SteelDesign
{
    /// <summary>
    /// AISC 360-16 provisions that govern single and back-to-back angle members:
    /// compression (E3 through E7), flexure (F9, F10), shear (G1) and the H2 interaction.
    /// A single angle is bent about its principal axes, obtained by rotating by the principal
    /// angle; a back-to-back pair is symmetric and is bent about its geometric axes.
    /// </summary>
    public static class Aisc360Angles
    {
        /// <summary>
        /// Prepare mutates the profile in place and fills only values that are zero or negative, so
        /// a second call keeps what the first one set. LoadEccentricity is always reset to zero and
        /// Ixy is always recomputed.
        /// </summary>
        public static void Prepare(SteelSectionProfile s)
        {
            // A null profile is ignored silently; nothing is marked Unsupported.
            if (s == null) return;

            s.LoadEccentricity = 0;

            // Any non-positive leg or thickness marks the shape Unsupported with reason SIZE and
            // stops before any property is filled. Compression checks Kind right after this call.
            if (s.LegDepth <= 0 || s.LegWidth <= 0 || s.Tw <= 0 || s.Tf <= 0)
            {
                s.Kind = SteelShapeKind.Unsupported;
                s.Reason = "SIZE";
                return;
            }
            // A negative gap is clamped to zero so the pair offset below is never smaller than
            // xBar.
            if (s.Gap < 0) s.Gap = 0;

            // "Equal leg" is decided from the geometry, within a 2 % tolerance.
            s.EqualLegs = Math.Abs(s.LegDepth - s.LegWidth) <= 0.02 * Math.Max(s.LegDepth, s.LegWidth)
                && Math.Abs(s.Tf - s.Tw) <= 0.02 * Math.Max(s.Tf, s.Tw);

            // Rectangle geometry of one angle, used where the library leaves a value blank.
            double area, i33, i22, xBar, yBar;
            // Models one angle as a LegDepth x Tw rib plus a (LegWidth - Tw) x Tf outstanding leg,
            // measured from the outer corner.
            RectangleProperties(s.LegDepth, s.LegWidth, s.Tw, s.Tf, out area, out i33, out i22, out xBar, out yBar);

            // A library centroid is kept only when positive; zero counts as blank and the
            // rectangle centroid is used.
            if (s.CentroidX <= 0) s.CentroidX = xBar;
            if (s.CentroidY <= 0) s.CentroidY = yBar;
            // The product of inertia is always taken from geometry about the current centroid,
            // which may be library-supplied, and it overwrites any stored Ixy.
            double prodXy = ProductInertia(s.LegDepth, s.LegWidth, s.Tw, s.Tf, s.CentroidX, s.CentroidY);
            s.Ixy = prodXy;

            if (s.Kind == SteelShapeKind.SingleAngle)
            {
                if (s.Ag <= 0) s.Ag = area;
                if (s.I33 <= 0) s.I33 = i33;
                if (s.I22 <= 0) s.I22 = i22;

                // Derives R33/R22 when blank, and also Rz, Rw and PrincipalAngle from the inertias
                // and the product, so flexure and the torsional check depend on this call.
                FillRadius(s, s.I33, s.I22, prodXy, s.Ag);
                // For a single angle the component radius used by §E6 is simply the minor
                // principal radius.
                s.ComponentRi = s.Rz;

                // Elastic modulus to the far tip, distance LegDepth - CentroidY. It is skipped
                // when the centroid is not inside the leg.
                if (s.S33 <= 0 && s.I33 > 0 && s.LegDepth > s.CentroidY) s.S33 = s.I33 / (s.LegDepth - s.CentroidY);
                if (s.S22 <= 0 && s.I22 > 0 && s.LegWidth > s.CentroidX) s.S22 = s.I22 / (s.LegWidth - s.CentroidX);
            }
            else
            {
                // Two angles back to back, separated by the gap. The pair is built from one
                // angle's rectangle geometry, shifted by xBar + Gap/2 about the axis of symmetry.
                double half = area;
                // The pair is two identical angles, so the area doubles.
                double area2 = 2 * area;
                double offset = xBar + s.Gap / 2;
                // Parallel-axis term for both angles at distance offset from the plane of
                // symmetry. Example: area 10, xBar 2, Gap 1 gives offset 2.5 and dx = 2 x 10 x
                // 6.25 = 125.
                double dx = 2 * half * offset * offset;
                double i33c = 2 * i33;
                double i22c = 2 * i22;

                if (s.Ag <= 0) s.Ag = area2;

                // Library inertias are used only when both are positive; otherwise both are
                // replaced together.
                bool supplied = s.I33 > 0 && s.I22 > 0;
                if (!supplied)
                {
                    // Computed inertias put the offset term on I22 and flag SymmetryIs33 false.
                    s.I33 = i33c;
                    s.I22 = i22c + dx;
                    s.SymmetryIs33 = false;
                }
                else
                {
                    // Take the axis assignment that better reproduces the supplied values.
                    double withDoubling = Math.Abs(s.I33 - i33c) + Math.Abs(s.I22 - (i22c + dx));
                    // Scores both axis assignments by the sum of absolute deviations from the
                    // supplied inertias. A tie keeps SymmetryIs33 false.
                    double withOffset = Math.Abs(s.I22 - i22c) + Math.Abs(s.I33 - (i33c + dx));
                    s.SymmetryIs33 = withOffset < withDoubling;
                }

                // For a pair the major axis is always the one that is not the symmetry axis; Shear
                // and FlexureDouble read both flags.
                s.MajorIs33 = !s.SymmetryIs33;

                if (s.R33 <= 0 && s.Ag > 0) s.R33 = Math.Sqrt(Math.Max(s.I33, 0) / s.Ag);
                if (s.R22 <= 0 && s.Ag > 0) s.R22 = Math.Sqrt(Math.Max(s.I22, 0) / s.Ag);

                // Minor principal radius of one bare angle from geometric values; passing false
                // means any supplied radius is ignored here.
                double rz = PrincipalRadius(i33, i22, prodXy, area, 0, false);
                if (s.ComponentRi <= 0) s.ComponentRi = rz;
                // Rz of the pair mirrors the component radius and is flagged as computed, so
                // AddNotes reports RZ_CALC.
                s.Rz = s.ComponentRi;
                s.RzFromLibrary = false;

                if (s.S33 <= 0 && s.I33 > 0 && s.LegDepth > s.CentroidY) s.S33 = s.I33 / (s.LegDepth - s.CentroidY);
                // The modulus about the symmetry axis uses the distance from the plane of symmetry
                // to the outer tip, LegWidth + Gap/2.
                if (s.S22 <= 0 && s.I22 > 0) s.S22 = s.I22 / (s.LegWidth + s.Gap / 2);
            }

            // St. Venant torsional constant of the bare double-rectangle cross-section.
            if (s.J <= 0)
            {
                // Each angle contributes its rib and its outstanding leg as thin rectangles, b t^3
                // / 3.
                int legs = s.Kind == SteelShapeKind.DoubleAngle ? 2 : 1;
                // Example: LegDepth 100, Tw 10, LegWidth 100, Tf 10 gives (100 x 1000 + 90 x 1000)
                // / 3 = 63 333 per angle. EstimatedJ records that J was computed rather than
                // supplied.
                s.J = legs * (s.LegDepth * Math.Pow(s.Tw, 3) + Math.Max(s.LegWidth - s.Tw, 0) * Math.Pow(s.Tf, 3)) / 3.0;
                s.EstimatedJ = true;
            }
        }

        // AISC 360-16 §E5: effective slenderness of a single angle loaded through one leg, in a
        // planar or a space truss, with the correction for an unequal angle connected through
        // its shorter leg. Returns false when the result exceeds 200.
        public static bool TryE5(bool space, bool shortLeg, double lcOverRa, double longOverShort, double lengthOverRz, out double klr)
        {
            // A negative L/r_a is treated as zero so the expressions stay at their base values.
            if (lcOverRa < 0) lcOverRa = 0;

            if (!space)
            {
                // Planar case. Both branches meet at L/r_a = 80 (132). Example: 60 gives 72 + 45 =
                // 117, and 100 gives 32 + 125 = 157.
                klr = lcOverRa <= 80 ? 72.0 + 0.75 * lcOverRa : 32.0 + 1.25 * lcOverRa;
                if (shortLeg)
                {
                    // Unequal-leg penalty; it only adds when the long-over-short ratio exceeds 1.
                    double correction = 4.0 * (longOverShort * longOverShort - 1.0);
                    if (correction > 0) klr += correction;
                    // The corrected value is never allowed below 0.95 L/r_z when that ratio is
                    // known.
                    if (lengthOverRz > 0 && klr < 0.95 * lengthOverRz) klr = 0.95 * lengthOverRz;
                }
            }
            else
            {
                // Space-truss case. Both branches meet at L/r_a = 75 (120).
                klr = lcOverRa <= 75 ? 60.0 + 0.8 * lcOverRa : 45.0 + lcOverRa;
                if (shortLeg)
                {
                    double correction = 6.0 * (longOverShort * longOverShort - 1.0);
                    if (correction > 0) klr += correction;
                    if (lengthOverRz > 0 && klr < 0.82 * lengthOverRz) klr = 0.82 * lengthOverRz;
                }
            }
            // klr is still written when the limit fails; callers must check the return value
            // before using it.
            return klr <= 200;
        }

        // AISC §E6: modified slenderness of the built-up pair about its axis of symmetry.
        //   snug-tight bolted        KL/r_m = sqrt( (KL/r)_0^2 + (a/r_i)^2 )
        //   welded, a/r_i <= 40      KL/r_m = (KL/r)_0
        //   welded, a/r_i >  40      KL/r_m = sqrt( (KL/r)_0^2 + (0.50 a/r_i)^2 )
        // where (KL/r)_0 is the slenderness of the pair as a unit, a the spacing between the
        // connectors and r_i the minimum radius of one angle.
        public static double E6Slenderness(double klrUnit, double spacing, double ri, bool snugTight)
        {
            // A negative unit slenderness is clamped to zero.
            if (klrUnit < 0) klrUnit = 0;
            // Without connector spacing or component radius the unit slenderness is returned
            // unchanged.
            if (spacing <= 0 || ri <= 0) return klrUnit;

            double ratio = spacing / ri;
            // Example: klrUnit 80, spacing 600, ri 20 gives a ratio of 30 and a snug-tight result
            // of sqrt(6400 + 900) = 85.4.
            if (snugTight) return Math.Sqrt(klrUnit * klrUnit + ratio * ratio);
            // Welded with the same ratio of 30 returns 80 unchanged. A ratio of 60 would use 0.5 x
            // 60 = 30 and again give 85.4.
            if (ratio <= 40) return klrUnit;
            double modified = 0.5 * ratio;
            return Math.Sqrt(klrUnit * klrUnit + modified * modified);
        }

        /// <summary>
        /// Ag, Fy, E and Length must already be positive before Prepare runs, because Ag is checked
        /// before Prepare could fill it. On failure an untouched Available is returned.
        /// </summary>
        public static Aisc360Engine.Available Compression(SteelSectionProfile s, SteelDesignInput input)
        {
            Aisc360Engine.Available a = new Aisc360Engine.Available();
            if (s == null || input == null || s.Ag <= 0 || s.Fy <= 0 || s.E <= 0 || input.Length <= 0)
                return a;
            Prepare(s);
            if (s.Kind == SteelShapeKind.Unsupported) return a;

            // A non-positive effective-length factor defaults to 1.0.
            double kyEff = input.K22 > 0 ? input.K22 : 1.0;
            double kzEff = input.K33 > 0 ? input.K33 : 1.0;

            // governing belongs to axis 33 (K33 with R33) and governingV to axis 22 (K22 with
            // R22). A missing radius leaves that axis at zero.
            double klrY = s.R33 > 0 ? kzEff * input.Length / s.R33 : 0;
            double klrZ = s.R22 > 0 ? kyEff * input.Length / s.R22 : 0;
            double governing = klrY;
            double governingV = klrZ;
            bool atConnection = false;

            // Without a connector spacing the full member length is used; AddNotes then reports
            // SPACING_ASSUMED.
            double spacing = input.ConnectorSpacing > 0 ? input.ConnectorSpacing : input.Length;

            // §E6 modified slenderness about the axis of symmetry of the built-up pair.
            if (s.Kind == SteelShapeKind.DoubleAngle && s.ComponentRi > 0)
            {
                // §E6 modifies only the slenderness about whichever axis Prepare flagged as the
                // symmetry axis.
                if (s.SymmetryIs33)
                {
                    governing = E6Slenderness(governing, spacing, s.ComponentRi, input.SnugTight);
                    atConnection = true;
                }
                else
                {
                    governingV = E6Slenderness(governingV, spacing, s.ComponentRi, input.SnugTight);
                    atConnection = true;
                }
            }

            bool singleAngleExpression = false;
            s.LoadEccentricity = 0;
            // A single angle loaded through one leg, planar or space, rather than through its
            // principal axes.
            if (s.Kind == SteelShapeKind.SingleAngle && input.Connection != AngleConnectionKind.Principal)
            {
                bool connectedVertical = ConnectedLegIsVertical(s, input.ConnectedLeg);
                // Connecting the vertical leg pairs with R22 and K22, and the horizontal leg with
                // R33 and K33.
                double rConnected = connectedVertical ? s.R22 : s.R33;
                double kConnected = connectedVertical ? kyEff : kzEff;
                double klrConnected = rConnected > 0 ? kConnected * input.Length / rConnected : 0;

                double longLeg = Math.Max(s.LegDepth, s.LegWidth);
                double shortLeg = Math.Min(s.LegDepth, s.LegWidth);
                double longOverShort = shortLeg > 0 ? longLeg / shortLeg : 1.0;
                // The short-leg correction applies only to unequal angles connected through the
                // shorter leg.
                bool shortConnected = !s.EqualLegs && input.ConnectedLeg == AngleLegKind.Shorter;
                bool ratioOk = longOverShort < 1.7;

                // The unit slenderness about the minor principal axis carries no K factor.
                double unitKlr = s.Rz > 0 ? input.Length / s.Rz : 0;
                double expressionKlr = 0;
                // TryE5 runs only when the connected radius exists and long/short is below 1.7;
                // otherwise expressionKlr stays zero and is not used.
                bool useExpression = rConnected > 0 && ratioOk && TryE5(
                    input.Connection == AngleConnectionKind.OneLegSpace,
                    shortConnected, klrConnected, longOverShort, unitKlr, out expressionKlr);

                if (useExpression)
                {
                    // A valid §E5 result replaces both axis slendernesses.
                    governing = expressionKlr;
                    governingV = expressionKlr;
                    singleAngleExpression = true;
                }
                else
                {
                    // Outside §E5: record the load eccentricity and check buckling about the
                    // minor principal axis.
                    s.LoadEccentricity = connectedVertical ? s.CentroidX : s.CentroidY;
                    s.EccentricMomentIs33 = !connectedVertical;
                    if (s.Rz > 0)
                    {
                        // The minor-principal-axis slenderness, without K, can only raise the
                        // governing values.
                        double envelope = input.Length / s.Rz;
                        if (envelope > governing) governing = envelope;
                        if (envelope > governingV) governingV = envelope;
                    }
                }
            }
            else if (s.Kind == SteelShapeKind.SingleAngle && s.Rz > 0)
            {
                // A principal-axis-loaded single angle also checks the minor principal axis, using
                // the larger of the two K factors.
                double envelope = Math.Max(kyEff, kzEff) * input.Length / s.Rz;
                if (envelope > governing) governing = envelope;
                if (envelope > governingV) governingV = envelope;
            }

            // The larger of the two axis slendernesses drives the column curve.
            double slenderness = governing;
            if (governingV > slenderness) slenderness = governingV;

            bool isE6 = false;
            if (atConnection)
            {
                double govAxis = s.SymmetryIs33 ? governing : governingV;
                double otherAxis = s.SymmetryIs33 ? klrZ : klrY;
                // The label is E6 only when the modified symmetry-axis value governs, within a
                // 1e-9 tolerance.
                isE6 = govAxis + 1e-9 >= otherAxis;
            }

            a.Slenderness = slenderness;

            // E7: local buckling of the legs, reducing the yield stress used for global buckling.
            double qs = Qs(s);
            // Local buckling lowers the stress used as the yield level for global buckling.
            double fcrLocal = qs * s.Fy;
            double fcr = FcrOf(s.E, fcrLocal, slenderness);
            bool lteb = false;

            if (NeedsFlexuralTorsional(s))
            {
                // The torsional check uses the larger K factor over the full length.
                double fe = FlexuralTorsionalFe(s, input.Length, Math.Max(kyEff, kzEff));
                double fcrTorsional = fe > 0 ? Aisc360Engine.FcrFromFe(fcrLocal, fe) : 0;
                // The torsional result replaces Fcr only when it is positive and lower.
                if (fcrTorsional > 0 && fcrTorsional < fcr)
                {
                    fcr = fcrTorsional;
                    lteb = true;
                }
            }

            // Available strength is 0.9 Fcr Ag.
            a.Value = 0.9 * fcr * s.Ag;
            // Clause priority runs E7, E4, E5, E6, then E3. A slender leg reports E7 even when
            // flexural-torsional buckling set Fcr, and the E7 or E4 label hides E5.
            if (qs < 0.999) a.Clause = "E7";
            else if (lteb) a.Clause = "E4";
            else if (singleAngleExpression) a.Clause = "E5";
            else if (isE6) a.Clause = "E6";
            else a.Clause = "E3";

            // §E6 requirement that a/r_i not exceed three quarters of the governing slenderness.
            if (s.Kind == SteelShapeKind.DoubleAngle && s.ComponentRi > 0)
            {
                // The detail check compares a/r_i with 0.75 of the governing slenderness. Example:
                // spacing 600, ri 20 and slenderness 80 give demand 30 against limit 60. AddNotes
                // flags any excess.
                double spaceRatio = spacing / s.ComponentRi;
                double klrLimit = 0.75 * slenderness;
                a.DetailClause = "E6";
                a.DetailDemand = spaceRatio;
                a.DetailCapacity = klrLimit;
            }

            return a;
        }

        // Elastic lateral-torsional buckling moment of an equal leg angle bent about a geometric
        // axis with the toe in compression, AISC 360-16 §F10.2, with Cb limited to 1.5.
        public static double EqualLegToeMcr(double e, double b, double t, double lb, double cb)
        {
            // Cb is clamped to 1.0 to 1.5 before the inputs are validated, and invalid geometry
            // returns 0.
            if (cb < 1.0) cb = 1.0;
            if (cb > 1.5) cb = 1.5;
            if (e <= 0 || b <= 0 || t <= 0 || lb <= 0) return 0;

            return GeometricMcr(e, b, t, lb, cb, true);
        }

        // Flexure of an equal leg angle about a geometric axis: yielding, lateral-torsional
        // buckling and leg local buckling, AISC 360-16 §F10.
        public static Aisc360Engine.Available EqualLegFlexure(SteelSectionProfile s, bool about33, double lb, double cb)
        {
            if (s == null) return new Aisc360Engine.Available();
            if (cb < 1.0) cb = 1.0;
            if (cb > 1.5) cb = 1.5;
            // A non-positive unbraced length becomes 1.0 so GeometricMcr never divides by zero.
            if (lb <= 0) lb = 1.0;

            double modulus = about33 ? s.S33 : s.S22;
            // Uses the longer leg and the thinner thickness, so unequal inputs are handled
            // conservatively as an equal angle.
            double b = Math.Max(s.LegWidth, s.LegDepth);
            double t = Math.Min(s.Tf, s.Tw);

            return GeometricEqual(s, modulus, b, t, lb, cb, true);
        }

        /// <summary>
        /// Double angles go to FlexureDouble and every other kind goes to FlexureSingle.
        /// </summary>
        public static Aisc360Engine.Available FlexureMajor(SteelSectionProfile s, double lb, double cb)
        {
            return s != null && s.Kind == SteelShapeKind.DoubleAngle
                ? FlexureDouble(s, lb, cb, true)
                : FlexureSingle(s, lb, cb, true);
        }

        /// <summary>
        /// Minor-axis flexure passes lb 0 and Cb 1; neither path applies lateral-torsional buckling
        /// for the minor axis.
        /// </summary>
        public static Aisc360Engine.Available FlexureMinor(SteelSectionProfile s)
        {
            return s != null && s.Kind == SteelShapeKind.DoubleAngle
                ? FlexureDouble(s, 0, 1, false)
                : FlexureSingle(s, 0, 1, false);
        }

        // G1: shear yielding of the leg parallel to the shear, 0.9 x 0.6 Fy b t with Cv = 1.0.
        // A double angle carries the shear on both angles.
        public static Aisc360Engine.Available Shear(SteelSectionProfile s, bool major)
        {
            Aisc360Engine.Available a = new Aisc360Engine.Available { Clause = "G1" };
            if (s == null || s.Fy <= 0) return a;

            // Shear parallel to a leg uses that leg's own area.
            bool withMajor = s.MajorIs33 ? major : !major;
            // The major direction maps to the vertical leg (Tw x LegDepth) when MajorIs33,
            // otherwise to the horizontal leg.
            double aw = withMajor ? s.Tw * s.LegDepth : s.Tf * s.LegWidth;
            if (s.Kind == SteelShapeKind.DoubleAngle) aw *= 2;
            if (aw <= 0) return a;

            // 0.54 is 0.9 x 0.6. Example: Fy 250 on a 100 x 10 leg gives 0.54 x 250 x 1000 = 135
            // 000.
            a.Value = 0.54 * s.Fy * aw;
            return a;
        }

        // AISC 360-16 §H2: linear sum of the axial and the two principal-axis flexural ratios.
        // A demand against a zero capacity counts as a failure.
        public static double InteractionH2(double pr, double pc, double mrw, double mcw, double mrz, double mcz)
        {
            // Negative axial demand is clamped to zero, so tension adds nothing.
            if (pr < 0) pr = 0;
            // A demand against a zero capacity adds 1e6, which forces any limit check to fail.
            double axial = pc > 0 ? pr / pc : (pr > 0 ? 1e6 : 0);
            double flexW = mcw > 0 ? Math.Abs(mrw) / mcw : (Math.Abs(mrw) > 0 ? 1e6 : 0);
            double flexZ = mcz > 0 ? Math.Abs(mrz) / mcz : (Math.Abs(mrz) > 0 ? 1e6 : 0);
            return axial + flexW + flexZ;
        }

        // Resolves the geometric demands onto the principal axes, rotated by the principal angle.
        public static void PrincipalMoments(SteelSectionProfile s, double m33, double m22, out double major, out double minor)
        {
            double phi = s != null ? s.PrincipalAngle : 0;
            double c = Math.Cos(phi);
            double q = Math.Sin(phi);
            // Rotation by PrincipalAngle. Example: phi = 45 degrees, m33 = 10, m22 = 0 gives major
            // 7.07 and minor -7.07. A null profile uses phi = 0, so major = m33.
            major = m33 * c + m22 * q;
            minor = -m33 * q + m22 * c;
        }

        // Adds the notes this shape family is known for to the design output.
        public static void AddNotes(SteelSectionProfile s, SteelDesignInput input, List<string> notes, Aisc360Engine.Available compression)
        {
            if (s == null || notes == null) return;
            if (s.Kind != SteelShapeKind.SingleAngle && s.Kind != SteelShapeKind.DoubleAngle) return;

            // RZ_LIBRARY appears only when Prepare kept a library Rz, which never happens for a
            // pair.
            notes.Add(s.RzFromLibrary ? "RZ_LIBRARY" : "RZ_CALC");
            notes.Add("ANGLE_SHEAR");

            if (s.Kind == SteelShapeKind.SingleAngle && input != null && input.Connection != AngleConnectionKind.Principal)
            {
                // E5_ASSUMED depends on the final clause label, so an E5 slenderness reported as
                // E7 or E4 produces E5_NA.
                if (compression != null && compression.Clause == "E5") notes.Add("E5_ASSUMED");
                else notes.Add("E5_NA");
            }
            // Matches Compression's fallback of using the member length as the connector spacing.
            if (s.Kind == SteelShapeKind.DoubleAngle && input != null && input.ConnectorSpacing <= 0)
                notes.Add("SPACING_ASSUMED");

            // A 1e-9 tolerance keeps a demand exactly at the limit from being reported.
            if (compression != null && compression.DetailClause == "E6"
                && compression.DetailCapacity > 0 && compression.DetailDemand > compression.DetailCapacity + 1e-9)
                notes.Add("E6_SPACING");
        }

        static Aisc360Engine.Available FlexureSingle(SteelSectionProfile s, double lb, double cb, bool major)
        {
            Aisc360Engine.Available a = new Aisc360Engine.Available();
            if (s == null || s.Fy <= 0 || s.E <= 0) return a;
            if (cb < 1.0) cb = 1.0;
            if (cb > 1.5) cb = 1.5;
            if (lb <= 0) lb = 1.0;

            // Equal legs are treated about geometric axes; unequal legs are routed to the
            // principal-axis routines.
            if (s.EqualLegs || !major)
            {
                // modulus and bw only reach GeometricEqual; the unequal paths below return before
                // using them.
                double modulus = major ? (s.MajorIs33 ? s.S33 : s.S22) : (s.MajorIs33 ? s.S22 : s.S33);
                double bw = s.EqualLegs ? s.LegWidth : (major ? Math.Max(s.LegDepth, s.LegWidth) : Math.Min(s.LegDepth, s.LegWidth));
                double t = Math.Min(s.Tf, s.Tw);

                if (!s.EqualLegs && major) return PrincipalMajor(s, lb, cb);
                if (!s.EqualLegs) return PrincipalMinor(s);
                // Minor-axis calls pass major = false, which disables lateral-torsional buckling
                // in GeometricEqual.
                return GeometricEqual(s, modulus, bw, t, lb, cb, major);
            }

            return PrincipalMajor(s, lb, cb);
        }

        // Equal-leg flexure about a geometric axis, with My taken as 0.8 Fy S.
        static Aisc360Engine.Available GeometricEqual(SteelSectionProfile s, double modulus, double b, double t, double lb, double cb, bool withLtb)
        {
            Aisc360Engine.Available a = new Aisc360Engine.Available { Clause = "F10" };
            if (modulus <= 0 || b <= 0 || t <= 0) return a;

            // Without lateral-torsional buckling the nominal moment is 1.5 My.
            double my = 0.8 * s.Fy * modulus;
            double mn = 1.5 * my;
            if (withLtb)
            {
                double mcr = GeometricMcr(s.E, b, t, lb, cb, true);
                mn = MnFromMcr(my, mcr);
            }
            // The local check uses the same 0.8 reduction of the modulus.
            double local = LegLocal(s, b / t, 0.8 * modulus);
            // LegLocal returns 0 for a compact leg, so only a positive, lower value governs.
            if (local > 0 && local < mn) mn = local;
            a.Value = 0.9 * mn;
            return a;
        }

        // Major principal axis flexure of an unequal leg angle, AISC 360-16 §F10.2, including
        // the beta_w term.
        static Aisc360Engine.Available PrincipalMajor(SteelSectionProfile s, double lb, double cb)
        {
            Aisc360Engine.Available a = new Aisc360Engine.Available { Clause = "F10" };
            if (s.Rw <= 0 || s.Rz <= 0 || s.Ag <= 0) return a;

            double t = Math.Min(s.Tf, s.Tw);
            double cMax = Math.Max(s.LegDepth, s.LegWidth) / 2.0;
            // Sw = Iw / cMax, with Iw = Rw^2 Ag and cMax taken as half the longer leg.
            double sw = cMax > 0 ? s.Rw * s.Rw * s.Ag / cMax : 0;
            if (sw <= 0) return a;

            double my = s.Fy * sw;
            // The sign of beta_w is forced negative, so a1 <= 0 and the factor sqrt(1 + a1^2) + a1
            // lies in (0, 1].
            double betaW = -Math.Abs(BetaW(s));
            double a1 = (4.4 * betaW * s.Rz) / (lb * t);
            double mcr = (9.0 * s.E * s.Ag * s.Rz * t * cb) / (8.0 * lb)
                         * (Math.Sqrt(1.0 + a1 * a1) + a1);
            double mn = MnFromMcr(my, mcr);
            double local = LegLocal(s, Math.Max(s.LegDepth, s.LegWidth) / t, sw);
            if (local > 0 && local < mn) mn = local;
            a.Value = 0.9 * mn;
            return a;
        }

        // Minor principal axis flexure of an unequal leg angle: yielding and leg local buckling.
        static Aisc360Engine.Available PrincipalMinor(SteelSectionProfile s)
        {
            Aisc360Engine.Available a = new Aisc360Engine.Available { Clause = "F10" };
            double t = Math.Min(s.Tf, s.Tw);
            double we = Math.Min(s.LegDepth, s.LegWidth);
            // Falls back to the stored S22 when the principal radius, area or short leg is
            // missing.
            double sw = s.Rz > 0 && s.Ag > 0 && we > 0
                ? s.Rz * s.Rz * s.Ag / (we / 2.0)
                : s.S22;
            if (sw <= 0) return a;

            double my = s.Fy * sw;
            double mn = 1.5 * my;
            // Local buckling uses the b/t of the more slender leg.
            double local = LegLocal(s, Math.Max(s.LegDepth / s.Tw, s.LegWidth / s.Tf), sw);
            if (local > 0 && local < mn) mn = local;
            a.Value = 0.9 * mn;
            return a;
        }

        static Aisc360Engine.Available FlexureDouble(SteelSectionProfile s, double lb, double cb, bool major)
        {
            Aisc360Engine.Available a = new Aisc360Engine.Available {
                Clause = major ? "F9" : "F10"
            };
            if (s == null || s.Fy <= 0 || s.E <= 0) return a;
            // Cb is bounded only from below in this routine.
            if (cb < 1.0) cb = 1.0;

            // The major direction takes the modulus about the non-symmetry axis, while inertia is
            // always about the symmetry axis.
            double modulus = s.SymmetryIs33 ? s.S22 : s.S33;
            double moduleAbout = s.SymmetryIs33 ? s.S33 : s.S22;
            double inertia = s.SymmetryIs33 ? s.I33 : s.I22;
            double sc = major ? modulus : moduleAbout;
            if (sc <= 0) return a;

            double my = s.Fy * sc;
            double mn = major ? 1.5 * my : 1.5 * my;

            // Lateral-torsional buckling about the axis of symmetry, AISC 360-16 §F9.2, above
            // the limiting length Lp = 1.76 ry sqrt(E/Fy).
            if (major && lb > 0 && inertia > 0 && s.J > 0 && s.Ag > 0)
            {
                // Radius about the symmetry axis, used in Lp.
                double rz = Math.Sqrt(inertia / s.Ag);
                double limit = 1.76 * rz * Math.Sqrt(s.E / s.Fy);
                double depth = s.LegDepth;
                double t = s.Tw > 0 ? s.Tw : s.Tf;
                if (lb > limit && t > 0)
                {
                    // a1 is negative, which reduces Mcr below 1.95 E sqrt(I J) / Lb.
                    double a1 = -2.3 * (depth / lb) * Math.Sqrt(inertia / s.J);
                    double mcr = 1.95 * s.E / lb * Math.Sqrt(inertia * s.J) * (a1 + Math.Sqrt(1.0 + a1 * a1));
                    double limited = MnFromMcr(my, mcr);
                    // The buckling result only lowers Mn.
                    if (limited > 0 && limited < mn) mn = limited;
                }
            }

            // Local buckling of the leg in flexural compression.
            double dl = major ? s.LegDepth : s.LegWidth;
            // Major bending checks the depth leg with Tw; minor bending checks the width leg with
            // Tf.
            double tl = major ? s.Tw : s.Tf;
            if (dl > 0 && tl > 0)
            {
                double local = LegLocal(s, dl / tl, sc);
                if (local > 0 && local < mn) mn = local;
            }

            // A negative moment is clamped so the strength is never below zero.
            a.Value = 0.9 * Math.Max(mn, 0.0);
            return a;
        }

        // AISC 360-16 §F10.2: Mcr for an equal leg angle bent about a geometric axis, with the
        // toe or the tip in compression.
        static double GeometricMcr(double e, double b, double t, double lb, double cb, bool toeCompression)
        {
            // Here my is the elastic reference moment, not the yield moment.
            double my = 0.58 * e * Math.Pow(b, 4) * t * cb / (lb * lb);
            double a = lb * t / (b * b);
            double root = Math.Sqrt(1.0 + 0.88 * a * a);
            // Toe compression subtracts 1 from the root and tip compression adds 1; the shown
            // callers always pass toe compression.
            return toeCompression ? my * (root - 1.0) : my * (root + 1.0);
        }

        // AISC 360-16 §F10.2: nominal moment from My and the elastic Mcr, capped at 1.5 My.
        static double MnFromMcr(double my, double mcr)
        {
            if (my <= 0) return 0;
            // A non-positive Mcr is treated as no lateral-torsional limit, giving 1.5 My.
            if (mcr <= 0) return 1.5 * my;

            double mn;
            // The branches meet at My = Mcr, where both give 0.75 My. Example: My/Mcr = 0.25 gives
            // (1.92 - 0.585) My = 1.335 My, which is within the 1.5 My cap.
            if (my / mcr <= 1.0) mn = (1.92 - 1.17 * Math.Sqrt(my / mcr)) * my;
            else mn = (0.92 - 0.17 * mcr / my) * mcr;
            double cap = 1.5 * my;
            if (mn > cap) mn = cap;
            if (mn < 0) mn = 0;
            return mn;
        }

        // AISC 360-16 §F10.3, leg local buckling; zero for a compact leg.
        static double LegLocal(SteelSectionProfile s, double bt, double sc)
        {
            if (bt <= 0 || sc <= 0 || s.Fy <= 0 || s.E <= 0) return 0;
            // Example: E 200 000 and Fy 250 give sqrt(E/Fy) = 28.28, so the limits are 15.27 and
            // 25.74.
            double lower = 0.54 * Math.Sqrt(s.E / s.Fy);
            double upper = 0.91 * Math.Sqrt(s.E / s.Fy);

            if (bt <= lower) return 0;
            // Between the limits, inelastic local buckling applies, linear in b/t.
            if (bt <= upper) return s.Fy * sc * (2.43 - 1.72 * bt * Math.Sqrt(s.Fy / s.E));
            // Beyond the upper limit, elastic local buckling applies as 0.71 E / (b/t)^2 times the
            // modulus.
            return 0.71 * s.E / (bt * bt) * sc;
        }

        // AISC 360-16 §E7: the local-buckling reduction factor, driven by the more slender leg.
        static double Qs(SteelSectionProfile s)
        {
            double t = 0;
            // Uses the larger b/t of the two legs.
            if (s.Tw > 0) t = Math.Max(t, s.LegDepth / s.Tw);
            if (s.Tf > 0) t = Math.Max(t, s.LegWidth / s.Tf);
            if (t <= 0 || s.Fy <= 0 || s.E <= 0) return 1.0;

            double lamR = 0.45 * Math.Sqrt(s.E / s.Fy);
            double lamP = 0.91 * Math.Sqrt(s.E / s.Fy);

            double q;
            // Example: with sqrt(E/Fy) = 28.28 and b/t = 20, q = 1.34 - 0.76 x 20 / 28.28 = 0.80.
            if (t <= lamR) q = 1.0;
            else if (t <= lamP) q = 1.34 - 0.76 * t * Math.Sqrt(s.Fy / s.E);
            else q = 0.53 * s.E / (s.Fy * t * t);

            // q is clamped to [0, 1] so it can only reduce Fy.
            if (q < 0) q = 0;
            if (q > 1) q = 1;
            return q;
        }

        // AISC 360-16 §E4: flexural-torsional buckling is checked when the more slender leg's
        // b/t exceeds 0.71 sqrt(E/Fy).
        static bool NeedsFlexuralTorsional(SteelSectionProfile s)
        {
            double t = 0;
            if (s.Tw > 0) t = Math.Max(t, s.LegDepth / s.Tw);
            if (s.Tf > 0) t = Math.Max(t, s.LegWidth / s.Tf);
            if (t <= 0 || s.Fy <= 0 || s.E <= 0) return false;
            // Example: with sqrt(E/Fy) = 28.28 the trigger is b/t above 20.08.
            return t > 0.71 * Math.Sqrt(s.E / s.Fy);
        }

        // Elastic flexural-torsional buckling stress about the principal axes over the unbraced
        // length and the buckling factor, with the shear centre taken at the intersection of
        // the leg centrelines.
        static double FlexuralTorsionalFe(SteelSectionProfile s, double length, double k)
        {
            if (s.Ag <= 0 || s.J <= 0 || length <= 0 || s.Rz <= 0) return 0;

            // The shear centre is taken where the leg centrelines meet, at (Tw/2, Tf/2) from the
            // outer corner, expressed relative to the centroid.
            double tip = s.Tw / 2.0;
            double tip2 = s.Tf / 2.0;
            double x0 = tip - s.CentroidX;
            double y0 = tip2 - s.CentroidY;

            // Shear centre measured along the principal axes of the angle.
            double phi = s.PrincipalAngle;
            double c = Math.Cos(phi);
            double q = Math.Sin(phi);
            double u0 = x0 * c + y0 * q;
            double v0 = -x0 * q + y0 * c;

            // The sum of the geometric inertias equals the sum of the principal inertias, giving
            // the polar term.
            double i33 = Math.Max(s.I33, 0) + Math.Max(s.I22, 0);
            double ro2 = u0 * u0 + v0 * v0 + (s.Ag > 0 ? i33 / s.Ag : 0);
            if (ro2 <= 0) return 0;

            // Without a stored G, E/2.6 is used.
            double G = s.G > 0 ? s.G : s.E / 2.6;
            double lc = (k > 0 ? k : 1.0) * length;
            // Without Rw, the larger geometric radius stands in for the major principal radius.
            double rw = s.Rw > 0 ? s.Rw : Math.Max(s.R33, s.R22);
            double sig1 = rw > 0 ? Math.PI * Math.PI * s.E / (lc / rw * (lc / rw)) : 0;
            double sig2 = Math.PI * Math.PI * s.E / (lc / s.Rz * (lc / s.Rz));
            // Torsional buckling stress G J / (Ag ro^2).
            double sig3 = G * s.J / (s.Ag * ro2);

            // u and v are the squared shear-centre offsets over ro^2, the coefficients of the
            // flexural-torsional cubic.
            return LowestFe(sig1, sig2, sig3, u0 * u0 / ro2, v0 * v0 / ro2);
        }

        /// <summary>
        /// Scans [0, max stress] in 80 steps for the first sign change of the cubic, then narrows
        /// it with 40 bisections. Returns 0 when no root is found.
        /// </summary>
        static double LowestFe(double fex, double fey, double fez, double u, double v)
        {
            double upper = Math.Max(fex, Math.Max(fey, fez));
            if (upper <= 0) return 0;

            double best = 0;
            double fBest = Cubic(0, fex, fey, fez, u, v);
            const int steps = 80;
            for (int step = 1; step <= steps; step++)
            {
                double f = upper * step / steps;
                double fv = Cubic(f, fex, fey, fez, u, v);
                // A zero value at either end of a step also counts as a bracket.
                if (fBest == 0 || fv == 0 || fBest * fv < 0)
                {
                    double lo = upper * (step - 1) / steps;
                    double hi = f;
                    for (int it = 0; it < 40; it++)
                    {
                        double mid = 0.5 * (lo + hi);
                        double fm = Cubic(mid, fex, fey, fez, u, v);
                        // Keeps the half whose ends differ in sign, carrying the low-end value
                        // forward.
                        if (fBest * fm <= 0) hi = mid; else { lo = mid; fBest = fm; }
                    }
                    best = 0.5 * (lo + hi);
                    break;
                }
                // fBest tracks the previous sample during the scan.
                fBest = fv;
            }
            return best;
        }

        static double Cubic(double f, double fex, double fey, double fez, double u, double v)
        {
            // The determinant form (Fex-F)(Fey-F)(Fez-F) - F^2(Fey-F)u - F^2(Fex-F)v; LowestFe
            // returns its smallest root.
            return (fex - f) * (fey - f) * (fez - f) - f * f * (fey - f) * u - f * f * (fex - f) * v;
        }

        // AISC Commentary F10: beta_w = (1 / Iw) * integral(z (w^2 + z^2) dA) - 2 z0, taken
        // about the principal axes. Zero for an equal leg angle.
        static double BetaW(SteelSectionProfile s)
        {
            // Equal legs, or missing Rw or area, give zero and remove the beta_w term.
            if (s.EqualLegs || s.Rw <= 0 || s.Ag <= 0) return 0;
            // Here sw holds Iw = Rw^2 Ag, the major principal inertia.
            double sw = s.Rw * s.Rw * s.Ag;
            if (sw <= 0) return 0;

            double integral = 0;
            // Integrates over the same two rectangles that RectangleProperties uses: the rib, and
            // the outstanding leg beyond Tw.
            integral += IntegrateBeta(0, s.Tw, 0, s.LegDepth, s);
            integral += IntegrateBeta(s.Tw, s.LegWidth, 0, s.Tf, s);

            double yo = ShearZ(s);
            return integral / sw - 2.0 * yo;
        }

        static double IntegrateBeta(double x0, double x1, double y0, double y1, SteelSectionProfile s)
        {
            if (x1 <= x0 || y1 <= y0) return 0;
            // A 16 x 16 midpoint rule gives 256 cells per rectangle.
            const int steps = 16;
            double hx = (x1 - x0) / steps;
            double hy = (y1 - y0) / steps;
            double sum = 0;
            double phi = s.PrincipalAngle;
            double cPh = Math.Cos(phi);
            double sPh = Math.Sin(phi);
            for (int a = 0; a < steps; a++)
            {
                for (int bI = 0; bI < steps; bI++)
                {
                    double x = x0 + (a + 0.5) * hx - s.CentroidX;
                    double y = y0 + (bI + 0.5) * hy - s.CentroidY;
                    double u = x * cPh + y * sPh;
                    double v = -x * sPh + y * cPh;
                    // Coordinates are relative to the centroid and rotated to the principal axes;
                    // the integrand is v(u^2 + v^2).
                    sum += v * (u * u + v * v) * hx * hy;
                }
            }
            return sum;
        }

        static double ShearZ(SteelSectionProfile s)
        {
            double x0 = s.Tw / 2.0 - s.CentroidX;
            double y0 = s.Tf / 2.0 - s.CentroidY;
            double phi = s.PrincipalAngle;
            // The v coordinate of the leg-centreline intersection, used as z0 in beta_w.
            return -x0 * Math.Sin(phi) + y0 * Math.Cos(phi);
        }

        // True when the connected leg is the vertical (depth) leg of an unequal angle.
        static bool ConnectedLegIsVertical(SteelSectionProfile s, AngleLegKind leg)
        {
            // When the legs are equal, the depth leg is treated as vertical.
            bool deepIsVertical = s.LegDepth + 1e-12 >= s.LegWidth;
            // Any leg value other than Shorter means the deeper leg. Example: LegDepth 150,
            // LegWidth 100 with Shorter gives true == false, so the result is false.
            bool wantDeep = leg != AngleLegKind.Shorter;
            return deepIsVertical == wantDeep;
        }

        static void FillRadius(SteelSectionProfile s, double ix, double iy, double ixy, double area)
        {
            // Geometric radii are filled only when blank.
            if (s.R33 <= 0 && area > 0 && ix > 0) s.R33 = Math.Sqrt(ix / area);
            if (s.R22 <= 0 && area > 0 && iy > 0) s.R22 = Math.Sqrt(iy / area);

            double centre = 0.5 * (ix + iy);
            // Mohr's circle: the principal inertias are the centre plus or minus this half-range.
            // rMaj2 and rMin2 hold inertias, not radii.
            double half = Math.Sqrt(Math.Max(0.0, 0.25 * (ix - iy) * (ix - iy) + ixy * ixy));
            double rMaj2 = centre + half;
            double rMin2 = centre - half;
            if (rMin2 < 0) rMin2 = 0;

            // A library Rz survives only when flagged and positive; otherwise the computed value
            // replaces it.
            if (!s.RzFromLibrary || s.Rz <= 0)
            {
                s.Rz = area > 0 ? Math.Sqrt(rMin2 / area) : 0;
                s.RzFromLibrary = false;
            }
            // Rw is always recomputed from geometry.
            s.Rw = area > 0 ? Math.Sqrt(Math.Max(rMaj2, 0) / area) : 0;

            // With equal inertias the Atan2 angle is undefined, so plus or minus 45 degrees is
            // chosen by the sign of the product. An equal-leg angle has a negative product, giving
            // -pi/4.
            if (Math.Abs(ix - iy) < 1e-18 * Math.Max(1.0, Math.Abs(ix))) s.PrincipalAngle = ixy < 0 ? -Math.PI / 4 : Math.PI / 4;
            else s.PrincipalAngle = 0.5 * Math.Atan2(2 * ixy, ix - iy);
        }

        static double PrincipalRadius(double ix, double iy, double ixy, double area, double supplied, bool fromLibrary)
        {
            // The supplied radius wins only when flagged as from the library; Prepare passes 0 and
            // false, so this always computes.
            if (fromLibrary && supplied > 0) return supplied;
            double centre = 0.5 * (ix + iy);
            double half = Math.Sqrt(Math.Max(0.0, 0.25 * (ix - iy) * (ix - iy) + ixy * ixy));
            double rMin2 = centre - half;
            if (rMin2 < 0 || area <= 0) return 0;
            return Math.Sqrt(rMin2 / area);
        }

        // Area and geometric second moments of the double-rectangle cross section about the
        // angle corner, then shifted to the centroid.
        static void RectangleProperties(double d, double b, double tw, double tf, out double area, out double i33, out double i22, out double xBar, out double yBar)
        {
            double aRib = d * tw;
            // The outstanding leg excludes the corner overlap of width Tw and is zero if LegWidth
            // < Tw.
            double aWide = Math.Max(b - tw, 0) * tf;
            area = aRib + aWide;

            // Rectangle centroid is the rib centreline.
            double xRib = tw / 2.0;
            double yRib = d / 2.0;
            double xWide = tw + Math.Max(b - tw, 0) / 2.0;
            double yWide = tf / 2.0;

            // Example: d = b = 100, t = 10 gives areas 1000 and 900, and xBar = yBar = (5000 + 49
            // 500) / 1900 = 28.68.
            xBar = area > 0 ? (aRib * xRib + aWide * xWide) / area : 0;
            yBar = area > 0 ? (aRib * yRib + aWide * yWide) / area : 0;

            // Each rectangle's own term plus its parallel-axis transfer to the centroid.
            i33 = tw * Math.Pow(d, 3) / 12.0 + aRib * (yRib - yBar) * (yRib - yBar)
                + Math.Max(b - tw, 0) * Math.Pow(tf, 3) / 12.0 + aWide * (yWide - yBar) * (yWide - yBar);
            i22 = d * Math.Pow(tw, 3) / 12.0 + aRib * (xRib - xBar) * (xRib - xBar)
                + tf * Math.Pow(Math.Max(b - tw, 0), 3) / 12.0 + aWide * (xWide - xBar) * (xWide - xBar);
        }

        static double ProductInertia(double d, double b, double tw, double tf, double xBar, double yBar)
        {
            double aRib = d * tw;
            double aWide = Math.Max(b - tw, 0) * tf;
            double xRib = tw / 2.0;
            double yRib = d / 2.0;
            double xWide = tw + Math.Max(b - tw, 0) / 2.0;
            double yWide = tf / 2.0;
            // The rectangles' own product terms are zero, so only transfer terms remain. For the
            // 100 x 100 x 10 example the result is about -1.07e6.
            return aRib * (xRib - xBar) * (yRib - yBar) + aWide * (xWide - xBar) * (yWide - yBar);
        }

        static double FcrOf(double e, double fy, double klr)
        {
            if (fy <= 0) return 0;
            // Zero slenderness returns the full reduced yield stress.
            if (klr <= 0) return fy;
            // Euler stress, passed to the shared column curve.
            double fe = Math.PI * Math.PI * e / (klr * klr);
            return Aisc360Engine.FcrFromFe(fy, fe);
        }
    }
}
