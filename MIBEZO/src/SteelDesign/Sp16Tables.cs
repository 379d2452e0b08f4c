using System;

namespace MIBEZO.SteelDesign
{
    /// <summary>
    /// Buckling curves, reduction functions and slenderness allowables of
    /// SP 16.13330.2017.
    /// </summary>
    public static class Sp16Tables
    {
        public const string CodeId = "SP16.13330";

        /// <summary>The manufacture string that selects the hot-rolled buckling curve.</summary>
        public const string HotRolled = "HotRolled";

        /// <summary>Reliability factor on the ultimate strength, used in net-section rupture.</summary>
        public const double GammaU = 1.3;

        /// <summary>Yield stress above which the net-section rupture factor 1.1 is replaced
        /// by the gross tension factor.</summary>
        public const double RyLimitPa = 4.40e8;

        /// <summary>Default working-condition factor gamma_c.</summary>
        public const double GcDefault = 1.0;
        public const double GcItem4TrussWeb = 0.80;
        public const double GcItem4Lambda = 60.0;
        public const double GcItem5TensionGross = 0.90;
        public const double GcItem6NetBolted = 1.10;
        public const double GcItem8SingleAngleOneLeg = 0.75;

        /// <summary>Connector spacing factors: connection lines must not be further apart
        /// than 40·ri (compression) or 80·ri (tension).</summary>
        public const double SpacerCompression = 40.0;
        public const double SpacerTension = 80.0;
        /// <summary>
        /// Minimum number of connectors along a compressed double angle.
        /// </summary>
        public const int SpacerMinCountCompression = 2;

        /// <summary>Lower bound on the utilisation used in the compression slenderness limit.</summary>
        public const double LimitAlphaMin = 0.5;
        public const double TensionLimit = 400.0;

        /// <summary>Moment this small relative to the axial force times the section depth
        /// is read as no moment at all.</summary>
        public const double SmallMomentFactor = 1e-6;

        /// <summary>Buckling curve coefficients alpha and beta.</summary>
        public static void Coefficients(Sp16Curve curve, out double alpha, out double beta)
        {
            switch (curve)
            {
                case Sp16Curve.A: alpha = 0.03; beta = 0.06; break;
                case Sp16Curve.B: alpha = 0.04; beta = 0.09; break;
                default:          alpha = 0.04; beta = 0.14; break;
            }
        }

        /// <summary>Buckling curve for the section/manufacture pair.</summary>
        public static Sp16Curve CurveFor(SteelShapeKind kind, bool hotRolled)
        {
            switch (kind)
            {
                case SteelShapeKind.WideFlange:
                    return hotRolled ? Sp16Curve.A : Sp16Curve.B;
                case SteelShapeKind.Pipe:
                case SteelShapeKind.Box:
                    return Sp16Curve.C;
                default:
                    return Sp16Curve.B;
            }
        }

        /// <summary>The buckling reduction factor phi for the conditional slenderness,
        /// capped at 7.6/lambdaBar² and at 1.</summary>
        public static double Phi(double lambdaBar, Sp16Curve curve)
        {
            // At or below 0.4 the member is treated as stocky with no buckling reduction.
            if (lambdaBar <= 0.4) return 1.0;
            double alpha, beta, lb = lambdaBar;
            Coefficients(curve, out alpha, out beta);
            double lb2 = lb * lb;
            double bot = 9.87 * (1 - alpha + beta * lb) + lb2;
            double inner = (bot * bot) - (39.48 * lb2);
            // Clamped at zero so round-off cannot take the square root of a negative.
            if (inner < 0) inner = 0;
            // Example: lambdaBar 2, curve B gives bot ≈ 15.16, inner ≈ 71.9 and phi ≈ 0.83.
            double phi = 0.5 * (bot - Math.Sqrt(inner)) / lb2;
            double lim = 7.6 / lb2;
            if (phi > lim) phi = lim;
            if (phi > 1.0) phi = 1.0;
            return phi;
        }

        /// <summary>Allowable compression slenderness (10.4 Table 32). The member role
        /// picks the line; any other member uses the general 180 line.</summary>
        public static double CompressionLimit(string role, double a)
        {
            // Utilisation is floored at 0.5, so lightly loaded members get at most 180 or 150.
            if (a < LimitAlphaMin) a = LimitAlphaMin;
            // Reuses the value 60 as the slope of the limit line; changing GcItem4Lambda moves
            // both.
            if (SteelRoles.IsWeb(role)) return 210 - Sp16Tables.GcItem4Lambda * a;
            // Role "brace" gets a flat 200 regardless of utilisation.
            if (string.Equals(role, "brace", StringComparison.OrdinalIgnoreCase)) return 200;
            return 180 - Sp16Tables.GcItem4Lambda * a;
        }

        /// <summary>Allowable tension slenderness (Table 33); the same limit applies to
        /// every role.</summary>
        public static double TensionLimitFor(string role)
        {
            return Sp16Tables.TensionLimit;
        }
    }
}
