/*
 * Turns a model section and its material into a design profile and, from that, into an optimizer
 * candidate. Map rejects null or non-steel input, converts material stresses and moduli from MPa
 * to Pa, copies section properties, then hands the section to FillShape. FillShape classifies the
 * section by designation first and by which dimensions are positive second, and passes angles to
 * FillAngle, which derives leg sizes and replaces the elastic moduli with the smaller positive
 * value. Candidate calls Map and, for supported shapes, derives the depth and thickness that the
 * optimizer's rules and chord cap compare.
 */
using System;
using Classes = MIBEZO.Classes;

namespace MIBEZO.SteelDesign
{
    /// <summary>
    /// Maps a model section (MIBEZO.Classes.StructuralSection) to the design
    /// shape profile, fixing units and classification.
    /// </summary>
    public static class SteelSectionMapper
    {
        /// <summary>
        /// Multiplies MPa values into Pa; e.g. a yield stress of 345 becomes 3.45e8.
        /// </summary>
        public const double MPaToPa = 1.0e6;

        /// <summary>
        /// Maps one section. Null/non-steel sections and unsupported shapes
        /// return an Unsupported profile and write a skip code to skip.
        /// </summary>
        public static SteelSectionProfile Map(Classes.StructuralSection section, Classes.StructuralMaterial material, out string skip)
        {
            // skip is set only for a null section ("SIZE") or non-steel material ("NOT_STEEL");
            // shape failures inside FillShape set profile.Reason and leave skip empty.
            skip = "";
            SteelSectionProfile profile = new SteelSectionProfile();

            if (section == null)
            {
                skip = "SIZE";
                profile.Kind = SteelShapeKind.Unsupported;
                profile.Reason = skip;
                return profile;
            }

            // Name falls back to Label when empty.
            profile.Name = string.IsNullOrEmpty(section.Name) ? section.Label : section.Name;

            if (material == null || material.Kind != Classes.MaterialKind.Steel)
            {
                skip = "NOT_STEEL";
                profile.Kind = SteelShapeKind.Unsupported;
                profile.Reason = skip;
                return profile;
            }

            profile.Fy = material.YieldStress * MPaToPa;
            profile.Fu = material.UltimateStress * MPaToPa;
            profile.E = material.YoungModulus * MPaToPa;
            // A non-positive shear modulus is stored as 0.
            profile.G = material.ShearModulus > 0 ? material.ShearModulus * MPaToPa : 0.0;

            profile.Ag = section.Area;
            profile.I33 = section.MomentOfInertia33;
            profile.I22 = section.MomentOfInertia22;
            // The positive-side modulus is used when positive, else the negative-side one;
            // FillAngle later overrides this for angles.
            profile.S33 = section.SectionModulus33Pos > 0 ? section.SectionModulus33Pos : section.SectionModulus33Neg;
            profile.S22 = section.SectionModulus22Pos > 0 ? section.SectionModulus22Pos : section.SectionModulus22Neg;
            profile.Z33 = section.PlasticModulus33;
            profile.Z22 = section.PlasticModulus22;
            profile.R33 = section.RadiusGyration33;
            profile.R22 = section.RadiusGyration22;
            profile.J = section.TorsionalConstant;
            profile.CentroidX = section.CentroidX;
            profile.CentroidY = section.CentroidY;

            FillShape(profile, section);
            return profile;
        }

        /// <summary>
        /// Builds an optimizer member from a model section. Null when the
        /// shape cannot be carried as a worksheet section.
        /// </summary>
        public static SteelCandidate Candidate(int index, Classes.StructuralSection section, Classes.StructuralMaterial material)
        {
            string skip;
            SteelSectionProfile profile = Map(section, material, out skip);
            // Any unsupported profile, null and non-steel sections included, yields no candidate,
            // so section is non-null below.
            if (profile == null || profile.Kind == SteelShapeKind.Unsupported) return null;

            // Area orders the optimizer pool lightest first; it comes from Ag and falls back to
            // section.Area when Ag is not positive.
            SteelCandidate candidate = new SteelCandidate
            {
                Index = index,
                Name = profile.Name ?? "",
                Designation = section.Designation ?? "",
                Area = profile.Ag > 0 ? profile.Ag : section.Area,
                Profile = profile
            };

            // Depth is what the chord cap and depth rules compare: the pipe diameter, the larger
            // box side, or profile.Depth, which for angles is the longer leg.
            if (profile.Kind == SteelShapeKind.Pipe)
            {
                candidate.Depth = profile.PipeDiameter;
                candidate.Thickness = profile.PipeThickness;
            }
            else if (profile.Kind == SteelShapeKind.Box)
            {
                candidate.Depth = Math.Max(profile.BoxDepth, profile.BoxBreadth);
                // Box thickness is the thinner wall when both are positive, else whichever is
                // positive; e.g. BoxTf 10 with BoxTw 8 gives 8, and BoxTf 10 with BoxTw 0 gives
                // 10.
                candidate.Thickness = Math.Min(Positive(profile.BoxTf, profile.BoxTw), Math.Max(profile.BoxTf, profile.BoxTw));
                if (profile.BoxTf > 0 && profile.BoxTw > 0) candidate.Thickness = Math.Min(profile.BoxTf, profile.BoxTw);
            }
            else
            {
                candidate.Depth = profile.Depth;
                // The same rule for other shapes: Tf 12 with Tw 8 gives 8, and with only one
                // positive that one is used.
                candidate.Thickness = (profile.Tf > 0 && profile.Tw > 0) ? Math.Min(profile.Tf, profile.Tw)
                    : Math.Max(profile.Tf, profile.Tw);
            }
            return candidate;
        }

        // Descriptor-plus-properties classification.
        private static void FillShape(SteelSectionProfile profile, Classes.StructuralSection section)
        {
            // Designation is trimmed and upper-cased, so " w " matches "W".
            string shape = (section.Designation ?? "").Trim().ToUpperInvariant();
            double outerDepth = section.Depth;
            // Width falls back to flange width, and flange width to width, so either field alone
            // supplies both.
            double outerWidth = section.Width > 0 ? section.Width : section.FlangeWidth;
            double flangeWidth = section.FlangeWidth > 0 ? section.FlangeWidth : outerWidth;
            double flangeThick = section.FlangeThickness;
            double webThick = section.WebThickness;
            // Missing second-flange values copy the first flange, which makes the symmetry tests
            // below pass.
            double topWidth = section.FlangeWidthB > 0 ? section.FlangeWidthB : flangeWidth;
            double topThick = section.FlangeThicknessB > 0 ? section.FlangeThicknessB : flangeThick;
            double pipeDia = section.OuterDiameter > 0 ? section.OuterDiameter : outerDepth;
            double pipeThk = section.DesignThickness > 0 ? section.DesignThickness : webThick;

            bool isPipe = shape == "P" || shape == "PIPE";
            bool isBox = shape == "B" || shape == "BOX";
            bool isWide = shape == "I" || shape == "W" || shape == "M" || shape == "S" || shape == "HP";

            // Order matters: angles, then the rejected designations, then pipe, box and wide
            // flange, each returning on a match.
            if (shape == "L" || shape == "2L")
            {
                FillAngle(profile, section, shape == "2L", outerDepth, flangeWidth, flangeThick, webThick);
                return;
            }

            if (shape == "C" || shape == "2C" || shape == "T" || shape == "R" || shape == "CR")
            {
                profile.Kind = SteelShapeKind.Unsupported;
                // R and CR are rejected as SIZE; C, 2C and T as SINGLY.
                profile.Reason = shape == "R" || shape == "CR" ? "SIZE" : "SINGLY";
                return;
            }

            // Runs before the box test, so any section not labelled box or wide flange, HSS
            // included, with no flange width but positive diameter and thickness becomes a pipe;
            // diameter falls back to depth and thickness to web thickness.
            if (isPipe || (pipeDia > 0 && pipeThk > 0 && flangeWidth <= 0 && !isBox && !isWide))
            {
                profile.Kind = SteelShapeKind.Pipe;
                profile.PipeDiameter = pipeDia;
                profile.PipeThickness = pipeThk;
                profile.Depth = pipeDia;
                return;
            }

            // HSS counts as a box only with positive width, depth and flange thickness.
            if (isBox || (shape == "HSS" && outerWidth > 0 && outerDepth > 0 && flangeThick > 0))
            {
                profile.Kind = SteelShapeKind.Box;
                profile.BoxDepth = outerDepth;
                profile.BoxBreadth = outerWidth > 0 ? outerWidth : outerDepth;
                profile.BoxTf = flangeThick > 0 ? flangeThick : webThick;
                profile.BoxTw = webThick > 0 ? webThick : flangeThick;
                // Uniform when the walls differ by at most 2% of the thicker; e.g. 10 and 9.9
                // differ by 0.1, within 0.2.
                profile.BoxUniform = profile.BoxTf > 0 && Math.Abs(profile.BoxTf - profile.BoxTw) <= 0.02 * Math.Max(profile.BoxTf, profile.BoxTw);
                profile.Depth = outerDepth;
                return;
            }

            // Unlabelled sections with all four dimensions positive are taken as wide flange.
            if (isWide || (outerDepth > 0 && flangeWidth > 0 && flangeThick > 0 && webThick > 0))
            {
                // Flanges count as symmetric within 2%; e.g. widths 200 and 203 differ by 3,
                // within 4, while 205 fails and the section is rejected as SINGLY.
                bool symmetric = flangeWidth <= 0 || Math.Abs(topWidth - flangeWidth) <= 0.02 * flangeWidth;
                bool symmetricThick = flangeThick <= 0 || Math.Abs(topThick - flangeThick) <= 0.02 * flangeThick;
                if (!symmetric || !symmetricThick)
                {
                    profile.Kind = SteelShapeKind.Unsupported;
                    profile.Reason = "SINGLY";
                    return;
                }
                profile.Kind = SteelShapeKind.WideFlange;
                profile.Depth = outerDepth;
                profile.FlangeWidth = flangeWidth;
                profile.Tf = flangeThick;
                profile.Tw = webThick;
                return;
            }

            // Nothing matched, so the section lacks usable dimensions: SIZE.
            profile.Kind = SteelShapeKind.Unsupported;
            profile.Reason = "SIZE";
        }

        private static void FillAngle(SteelSectionProfile profile, Classes.StructuralSection section, bool pair, double depth, double bf, double tf, double tw)
        {
            // Leg depth falls back to flange width, and the two thicknesses fall back to each
            // other.
            double legDepth = depth > 0 ? depth : bf;
            double legThick = tf > 0 ? tf : tw;
            double thickness = tw > 0 ? tw : legThick;
            double gap = 0;
            double legWidth;

            if (pair)
            {
                gap = section.FlangeWidthB > 0 ? section.FlangeWidthB : 0;
                double total = bf > 0 ? bf : section.Width;
                double leg;
                // For a pair, a total wider than one leg plus gap and more than 1.2 legs is read
                // as both legs plus the gap and halved; e.g. leg depth 100, gap 10 and total 210
                // give a leg of 100, while a total of 100 is taken as the leg itself.
                if (total > legDepth + gap + 1e-9 && total > legDepth * 1.2)
                    leg = (total - gap) / 2.0;
                else
                    leg = total > 0 ? total : legDepth;
                legWidth = leg;
            }
            else
            {
                legWidth = bf > 0 ? bf : (section.Width > 0 ? section.Width : legDepth);
            }

            // Any non-positive leg size or thickness leaves the angle Unsupported with SIZE.
            if (legDepth <= 0 || legWidth <= 0 || thickness <= 0 || legThick <= 0)
            {
                profile.Kind = SteelShapeKind.Unsupported;
                profile.Reason = "SIZE";
                return;
            }

            profile.Kind = pair ? SteelShapeKind.DoubleAngle : SteelShapeKind.SingleAngle;
            profile.LegDepth = legDepth;
            profile.LegWidth = legWidth;
            profile.Gap = gap;
            // Depth is the longer leg, which Candidate uses for caps and rules.
            profile.Depth = Math.Max(legDepth, legWidth);
            profile.FlangeWidth = legWidth;
            profile.Tf = legThick;
            profile.Tw = thickness;

            // Angles use the smaller positive elastic modulus of the two sides, e.g. 30 and 12
            // give 12; when neither is positive the values set by Map stay.
            double sMajor = SmallerPositive(section.SectionModulus33Pos, section.SectionModulus33Neg);
            double sMinor = SmallerPositive(section.SectionModulus22Pos, section.SectionModulus22Neg);
            if (sMajor > 0) profile.S33 = sMajor;
            if (sMinor > 0) profile.S22 = sMinor;
        }

        private static double SmallerPositive(double a, double b)
        {
            // Returns the smaller of two positives, else a if positive, else b even when b is not
            // positive.
            if (a > 0 && b > 0) return Math.Min(a, b);
            return a > 0 ? a : b;
        }

        private static double Positive(double a, double b)
        {
            // Same selection as SmallerPositive.
            if (a > 0 && b > 0) return Math.Min(a, b);
            return a > 0 ? a : b;
        }
    }
}
