/*
 * Computes the tension-rupture design strength of a steel member at its end connection.
 * TryCapacity reads the connection fields of a design input. For bolted ends it takes the net area
 * from HoleThickness and NetArea; welded ends use the gross area. It then gets the shear-lag
 * factor from TryShearLag, which relies on Eccentricity, and returns phiRn = 0.75 Fu An U. The
 * class holds no state, and each method works only on its arguments. Failure is a false return
 * plus a missing-data key, which SteelDesignExport turns into a sentence.
 */
using System;

namespace MIBEZO.SteelDesign
{
    /// <summary>AISC 360 tension rupture math for structural steel members.</summary>
    public static class Aisc360Tension
    {
        /// <summary>Resistance factor for tension rupture, D2(b).</summary>
        public const double PhiRupture = 0.75;

        /// <summary>An = Ag - n dh t. With no holes, An = Ag. Negative clamps to zero.</summary>
        public static double NetArea(double ag, int holes, double holeDiameter, double thickness)
        {
            // A non-positive gross area gives zero area, so any capacity built on it is zero.
            if (ag <= 0.0) return 0.0;
            // Missing hole data means no deduction: a 0.005 m2 gross area with zero holes stays
            // 0.005 m2.
            if (holes <= 0 || holeDiameter <= 0.0 || thickness <= 0.0) return ag;
            // Example: 0.005 - 3 * 0.02 * 0.01 = 0.0044 m2.
            double an = ag - holes * holeDiameter * thickness;
            if (an < 0.0) an = 0.0;
            return an;
        }

        /// <summary>Shear-lag factor U per table D3.1; returns false when no case applies.</summary>
        public static bool TryShearLag(
            SteelSectionProfile section,
            bool bolted,
            int fastenersPerLine,
            double length,
            bool longLeg,
            out double u,
            out string basis)
        {
            // Outputs are reset first, so a false return leaves U at zero and the basis empty.
            u = 0.0;
            basis = "";
            if (section == null) return false;

            // x is the eccentricity of the chosen leg. The factor 1 - x/L is used only when the
            // length exceeds x and the result is positive.
            double x = Eccentricity(section, longLeg);
            double uEccentric = 0.0;
            bool hasEccentric = length > 0.0 && x > 0.0 && length > x;
            if (hasEccentric)
            {
                // Example: x = 0.04 m over a 0.20 m connection gives U = 1 - 0.2 = 0.8.
                uEccentric = 1.0 - x / length;
                hasEccentric = uEccentric > 0.0;
            }

            // Round sections are settled first. A pipe connection shorter than its diameter, or
            // one without a usable eccentric factor, falls through to the general rules below.
            if (section.Kind == SteelShapeKind.Pipe && section.PipeDiameter > 0.0 && length > 0.0)
            {
                // A pipe connection at least 1.3 diameters long takes full effectiveness with no
                // reduction.
                if (length >= 1.3 * section.PipeDiameter)
                {
                    u = 1.0;
                    basis = "D3.1-5";
                    return true;
                }
                if (length >= section.PipeDiameter && hasEccentric)
                {
                    u = uEccentric;
                    basis = "D3.1-5";
                    return true;
                }
            }

            // A box needs a connection at least as long as its depth. The small tolerance keeps an
            // exactly equal length from failing on rounding.
            if (section.Kind == SteelShapeKind.Box
                && length > 0.0
                && section.BoxDepth > 0.0
                && length + 1e-12 >= section.BoxDepth
                && hasEccentric)
            {
                u = uEccentric;
                basis = "D3.1-6";
                return true;
            }

            // Table factors apply only to bolted ends. Outside the pipe and box cases, welded ends
            // therefore rely on the eccentric rule alone.
            double uConnector = 0.0;
            string connectorBasis = "";
            if (bolted)
            {
                bool angleConnection = section.Kind == SteelShapeKind.SingleAngle
                    || section.Kind == SteelShapeKind.DoubleAngle;
                bool wideFlangeConnection = section.Kind == SteelShapeKind.WideFlange;
                // fastenersPerLine is tested here; TryCapacity passes the hole count into it.
                if (angleConnection && fastenersPerLine >= 4)
                {
                    uConnector = 0.80;
                    connectorBasis = "D3.1-8";
                }
                else if (angleConnection && fastenersPerLine == 3)
                {
                    uConnector = 0.60;
                    connectorBasis = "D3.1-8";
                }
                else if (wideFlangeConnection && fastenersPerLine >= 3)
                {
                    double depth = section.Depth;
                    double width = section.FlangeWidth;
                    // A flange at least two thirds of the depth wide takes 0.90, otherwise 0.85.
                    // For example, depth 0.30 m with width 0.25 m gives 0.90. A zero depth falls
                    // to 0.85.
                    uConnector = depth > 0.0 && width >= (2.0 / 3.0) * depth ? 0.90 : 0.85;
                    connectorBasis = "D3.1-7";
                }
            }

            // The larger of the eccentric and table factors wins. For example, an angle with four
            // bolts and 1 - x/L = 0.75 returns 0.80 under the table basis.
            if (hasEccentric && uConnector > uEccentric)
            {
                u = uConnector;
                basis = connectorBasis;
                return true;
            }
            if (hasEccentric)
            {
                u = uEccentric;
                basis = "D3-1";
                return true;
            }
            // With no valid eccentric factor, a table factor is used alone.
            if (uConnector > 0.0)
            {
                u = uConnector;
                basis = connectorBasis;
                return true;
            }
            // No rule applied; TryCapacity reports this as incomplete connection data.
            return false;
        }

        /// <summary>phiRn = 0.75 Fu An U; welded connections use the gross area.
        /// missing is RUPTURE without connection data, RUPTURE_NO_FU without Fu,
        /// and RUPTURE_INCOMPLETE when the connection data are incomplete.</summary>
        public static bool TryCapacity(
            SteelSectionProfile section,
            SteelDesignInput input,
            out double phiRn,
            out double an,
            out double u,
            out string basis,
            out string missing)
        {
            phiRn = 0.0;
            an = 0.0;
            u = 0.0;
            basis = "";
            // The default key means no connection data; each later failure replaces it with a
            // narrower reason.
            missing = "RUPTURE";

            if (input == null || !input.HasConnection) return false;
            if (section == null || section.Fu <= 0.0)
            {
                missing = "RUPTURE_NO_FU";
                return false;
            }

            // Connection type is matched case-insensitively. Any other text, including empty, is
            // treated as incomplete.
            bool bolted = string.Equals(input.ConnType, "Bolted", StringComparison.OrdinalIgnoreCase);
            bool welded = string.Equals(input.ConnType, "Welded", StringComparison.OrdinalIgnoreCase);
            if (!bolted && !welded)
            {
                missing = "RUPTURE_INCOMPLETE";
                return false;
            }

            // Anything other than "Short" selects the long leg, so a blank leg value counts as
            // long.
            bool longLeg = !string.Equals(input.ConnLeg, "Short", StringComparison.OrdinalIgnoreCase);
            double holeThickness = HoleThickness(section, longLeg);
            // NetArea runs before validation. With incomplete hole data it returns the gross area,
            // which the check below then rejects.
            an = bolted
                ? NetArea(section.Ag, input.ConnHoles, input.ConnHoleDia, holeThickness)
                : section.Ag;
            if (bolted && (input.ConnHoles <= 0 || input.ConnHoleDia <= 0.0 || holeThickness <= 0.0))
            {
                missing = "RUPTURE_INCOMPLETE";
                return false;
            }

            // Welded connections pass bolted = false, which leaves only the pipe, box and
            // eccentric rules.
            if (!TryShearLag(section, bolted, input.ConnHoles, input.ConnLength, longLeg, out u, out basis)
                || u <= 0.0)
            {
                missing = "RUPTURE_INCOMPLETE";
                return false;
            }
            // U is capped at 1 so the net area is never enlarged.
            if (u > 1.0) u = 1.0;

            // Units follow the inputs. For example, Fu = 450e6 Pa, An = 0.0044 m2 and U = 0.8 give
            // 0.75 * 450e6 * 0.0044 * 0.8 = 1.188e6.
            phiRn = PhiRupture * section.Fu * an * u;
            // missing is cleared before the final test, so a zero result from a zero net area
            // returns false with an empty key.
            missing = "";
            return phiRn > 0.0;
        }

        /// <summary>Connection eccentricity: centroid distance of the connected leg for angles,
        /// D/pi for a pipe, B*B/(4(B+H)) for a box, and D/2 otherwise.</summary>
        public static double Eccentricity(SteelSectionProfile section, bool longLeg)
        {
            if (section == null) return 0.0;
            if (section.Kind == SteelShapeKind.SingleAngle || section.Kind == SteelShapeKind.DoubleAngle)
            {
                // The longer leg counts as the X leg when LegDepth is not less than LegWidth, and
                // equal legs count as X. The connected leg reads CentroidX when it matches the X
                // leg and CentroidY otherwise.
                bool longIsXLeg = section.LegDepth + 1e-12 >= section.LegWidth;
                return longIsXLeg == longLeg ? section.CentroidX : section.CentroidY;
            }
            if (section.Kind == SteelShapeKind.Pipe && section.PipeDiameter > 0.0)
                return section.PipeDiameter / Math.PI;
            if (section.Kind == SteelShapeKind.Box)
            {
                // A missing breadth falls back to the depth, treating the box as square.
                double b = section.BoxBreadth > 0.0 ? section.BoxBreadth : section.BoxDepth;
                double h = section.BoxDepth;
                double perimeter = 4.0 * (b + h);
                if (perimeter <= 0.0) return 0.0;
                // Example: B = 0.20 m and H = 0.30 m give 0.04 / 2.0 = 0.02 m.
                return b * b / perimeter;
            }
            // Other shapes use half the depth. An absent depth gives zero, which disables the
            // eccentric rule in TryShearLag.
            if (section.Depth > 0.0) return section.Depth / 2.0;
            return 0.0;
        }

        /// <summary>Effective leg thickness: t for single angles and 2t for double angles.</summary>
        public static double HoleThickness(SteelSectionProfile section, bool longLeg)
        {
            if (section == null) return 0.0;
            if (section.Kind == SteelShapeKind.SingleAngle || section.Kind == SteelShapeKind.DoubleAngle)
            {
                bool longIsXLeg = section.LegDepth + 1e-12 >= section.LegWidth;
                // The leg matching the X leg uses Tw and the other uses Tf. A non-positive
                // thickness falls back to the larger of the two.
                double t = longIsXLeg == longLeg ? section.Tw : section.Tf;
                if (t <= 0.0) t = Math.Max(section.Tw, section.Tf);
                // Two angles back to back put two leg thicknesses through each hole.
                if (section.Kind == SteelShapeKind.DoubleAngle) t *= 2.0;
                return t;
            }
            if (section.Kind == SteelShapeKind.Pipe) return section.PipeThickness;
            if (section.Kind == SteelShapeKind.Box) return section.BoxTf > 0.0 ? section.BoxTf : section.BoxTw;
            // Other shapes use the flange thickness, or the web thickness when the flange value is
            // not positive.
            return section.Tf > 0.0 ? section.Tf : section.Tw;
        }
    }
}
