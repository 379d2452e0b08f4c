/*
 * Steel design vocabulary: slenderness classes, angle connection and leg kinds, curve letters,
 * check statuses, shape kinds and the IDesignCode contract. Sp16Note and SteelNote hold note codes
 * as string constants, so any comparison against them is by exact text, case included, and no
 * value repeats within or across the two classes.
 */
namespace MIBEZO.SteelDesign
{
    /// <summary>
    /// Compact is zero, so an unset slenderness class reads as Compact.
    /// </summary>
    public enum AiscSlenderness
    {
        Compact,
        Noncompact,
        Slender
    }

    public enum AngleConnectionKind
    {
        Principal,
        OneLegPlanar,
        OneLegSpace
    }

    public enum AngleLegKind
    {
        Longer,
        Shorter
    }

    /// <summary>
    /// Each code supplies an Id, an IsImplemented flag and one Evaluate call that turns a
    /// SteelDesignInput into a SteelDesignResult.
    /// </summary>
    public interface IDesignCode
    {
        string Id { get; }
        bool IsImplemented { get; }
        SteelDesignResult Evaluate(SteelDesignInput input);
    }

    public enum Sp16Curve
    {
        A,
        B,
        C
    }

    /// <summary>
    /// All values here start with SP16_ except SmallMomentNeglected, so a prefix test on SP16_
    /// misses that one.
    /// </summary>
    public static class Sp16Note
    {
        public const string Shape = "SP16_SHAPE";
        public const string GammaTag = "SP16_GC_TAG";
        public const string GammaItem4 = "SP16_GC_ITEM4";
        public const string GammaItem8 = "SP16_GC_ITEM8";
        public const string CurveA = "SP16_CURVE_A";
        public const string CurveB = "SP16_CURVE_B";
        public const string CurveC = "SP16_CURVE_C";
        public const string NetChecked = "SP16_NET_CHECKED";
        public const string NetMissing = "SP16_NET_MISSING";
        public const string NetWelded = "SP16_NET_WELDED";
        public const string NetFormula6 = "SP16_NET_F6";
        public const string StabilityPending = "SP16_PHI_E_PENDING";
        public const string SmallMomentNeglected = "SMALL_M_IGNORED";
        public const string SpacingUndefined = "SP16_SPACING_UNDEFINED";
        public const string ElasticStrength = "SP16_ELASTIC";
        public const string AngleGeometric = "SP16_L_GEOMETRIC";
        public const string No2LTorsional = "SP16_2L_NO_FT";
        public const string LocalNotChecked = "SP16_LOCAL_NC";
        public const string NoDeflection = "SP16_NO_DEFLECTION";
        public const string ShearAverage = "SP16_SHEAR_AVG";
    }

    /// <summary>
    /// Ok is zero, so a default status is Ok before any check has set it.
    /// </summary>
    public enum SteelCheckStatus
    {
        Ok,
        Overstressed,
        Torsion,
        Unsupported,
        InsufficientData,
        NoDemands
    }

    /// <summary>
    /// Short codes such as E and H3 are easy to mistype as literals, so the constant names are the
    /// reliable handle.
    /// </summary>
    public static class SteelNote
    {
        public const string NoSecondOrder = "NO_B1B2";
        public const string Kz = "KZ_1";
        /// <summary>
        /// RUPTURE also begins three other codes in this class, so a prefix or contains test on it
        /// matches those as well.
        /// </summary>
        public const string Rupture = "RUPTURE";
        public const string TensionGross = "TENSION_GROSS";
        public const string EstimatedZ = "Z_EST";
        public const string EstimatedCw = "CW_EST";
        public const string EstimatedJ = "J_EST";
        public const string EstimatedS = "S_EST";
        public const string CbBecauseLb = "CB_LB";
        public const string H3 = "H3";
        public const string RoundBeyond = "ROUND_DT";
        public const string MissingFy = "FY";
        public const string MissingE = "E";
        public const string MissingSize = "SIZE";
        public const string NoAnalysis = "NO_ANALYSIS";
        public const string NotSteel = "NOT_STEEL";
        public const string StaleForces = "STALE";
        public const string NoLighter = "NO_LIGHTER";
        public const string AutoPicked = "AUTO";
        public const string CodeLater = "CODE_LATER";
        public const string Singly = "SINGLY";
        public const string Envelope = "ENVELOPE";
        public const string RzLibrary = "RZ_LIBRARY";
        public const string RzCalculated = "RZ_CALC";
        public const string E5Assumed = "E5_ASSUMED";
        public const string E5NotApplicable = "E5_NA";
        public const string E6Spacing = "E6_SPACING";
        public const string SpacingAssumed = "SPACING_ASSUMED";
        public const string AngleShear = "ANGLE_SHEAR";
        public const string RuptureChecked = "RUPTURE_CHECKED";
        public const string RuptureNoFu = "RUPTURE_NO_FU";
        public const string RuptureIncomplete = "RUPTURE_INCOMPLETE";
        public const string SlendernessNoR = "SLENDERNESS_NO_R";
        public const string NoPass = "NO_PASS";
    }

    /// <summary>
    /// Unsupported is zero, so a default shape kind is Unsupported.
    /// </summary>
    public enum SteelShapeKind
    {
        Unsupported,
        WideFlange,
        Box,
        Pipe,
        SingleAngle,
        DoubleAngle
    }
}
