namespace MIBEZO
{
    /// <summary>
    /// Input of a live beam flexure design call. Lengths in mm, stresses in MPa, moment in kN·m;
    /// a positive moment puts the bottom face in tension.
    /// </summary>
    public struct AmsLiveBeamFlexureInput
    {
        public string SectionType;
        /// <summary>
        /// 1 for a beam; 2 designs the member as a column-type section.
        /// </summary>
        public int MemberKind;
        public double MomentKNm;
        public double Fy;
        public double Es;
        public double Fc;
        public double HeightMm;
        public double WidthMm;
        public double CoverTopMm;
        public double CoverBottomMm;
        public double BfMm;
        public double TfMm;
        public double TwMm;
        public double TwbMm;
        public double BfbMm;
        public double TfbMm;
    }

    /// <summary>
    /// Input of a live beam shear (and torsion) design call. Lengths in mm, stresses in MPa,
    /// shear in kN, torsion in kN·m.
    /// </summary>
    public struct AmsLiveBeamShearInput
    {
        public string SectionType;
        public double ShearKN;
        public double TorsionKNm;
        public double SpacingMm;
        public double Fy;
        public double Fc;
        public double HeightMm;
        public double WidthMm;
        public double CoverTopMm;
        public double CoverBottomMm;
        public double CoverSideMm;
        public double CoverToTensionMm;
        public double BfMm;
        public double TfMm;
        public double TwMm;
        public double TwbMm;
        public double BfbMm;
        public double TfbMm;
    }

    /// <summary>
    /// Input of a beam crack-width (or tension bar spacing) check.
    /// </summary>
    public struct AmsLiveBeamCrackInput
    {
        public double WidthMm;
        public double HeightMm;
        public double CoverBotMm;
        public double AsBotMm2;
        public double BarDiamMm;
        /// <summary>
        /// Number of tension bars; 0 lets the check derive it from the steel area.
        /// </summary>
        public double BarCount;
        public double MomentKNm;
        public double FyMPa;
        public double EsMPa;
        public double FcMPa;
        /// <summary>
        /// Allowed crack width; 0 uses the check's default limit.
        /// </summary>
        public double WmaxMm;
    }

    /// <summary>
    /// Result of a beam crack check. IsSpacingCheck marks a bar-spacing check instead of a
    /// computed crack width.
    /// </summary>
    public struct AmsLiveBeamCrackResult
    {
        public bool Computed;
        public bool Ok;
        public double Wmm;
        public double FsMPa;
        public double SpacingMm;
        public double SpacingLimitMm;
        public bool IsSpacingCheck;
    }

    /// <summary>
    /// Input of a beam deflection check; LimitRatio is the span/deflection ratio (0 uses 250).
    /// </summary>
    public struct AmsLiveBeamDeflectionInput
    {
        public double SpanMm;
        public double WidthMm;
        public double HeightMm;
        public double CoverBotMm;
        public double AsBotMm2;
        public double AsCompMm2;
        public double MomentKNm;
        public double FcMPa;
        public double FyMPa;
        public double EsMPa;
        public double LimitRatio;
    }

    /// <summary>
    /// Result of a beam deflection check.
    /// </summary>
    public struct AmsLiveBeamDeflectionResult
    {
        public bool Computed;
        public bool Ok;
        public double IgMm4;
        public double IeMm4;
        public double McrKNm;
        public double DeltaMm;
        public double DeltaLongTermMm;
        public double LimitMm;
        public double LongTermLimitMm;
    }

    /// <summary>
    /// Input of the seismic stirrup spacing check of a beam end zone.
    /// </summary>
    public struct AmsLiveBeamSeismicStirrupInput
    {
        public double HeightMm;
        public double CoverTopMm;
        public double LongBarDiamMm;
        public double StirrupDiamMm;
        public double ProvidedSpacingMm;
        public bool InPlasticHingeZone;
    }

    /// <summary>
    /// Result of the seismic stirrup spacing check of a beam.
    /// </summary>
    public struct AmsLiveBeamSeismicStirrupResult
    {
        public bool Computed;
        public bool Ok;
        public double MaxSpacingMm;
    }

    /// <summary>
    /// Input of the seismic tie spacing and confinement (Ash) check of a column.
    /// </summary>
    public struct AmsLiveColumnSeismicTieInput
    {
        public int CodeNo;
        public bool InPlasticHingeZone;
        public double LeastDimMm;
        public double LongBarDiamMm;
        public double TieDiamMm;
        public double ProvidedSpacingMm;
        public double HxMm;
        public double AgMm2;
        public double AchMm2;
        public double BcMm;
        public double FcMPa;
        public double FytMPa;
        public int TieLegs;
    }

    /// <summary>
    /// Result of the seismic tie check of a column: spacing (SpacingOk) and confinement (AshOk).
    /// </summary>
    public struct AmsLiveColumnSeismicTieResult
    {
        public bool Computed;
        public bool Ok;
        public double HxUsedMm;
        public double SoMm;
        public double MaxSpacingMm;
        public bool SpacingOk;
        public bool AshComputed;
        public double AshSReq;
        public double AshSProv;
        public bool AshOk;
    }

    /// <summary>
    /// Concrete law and axial compression cap of the column P-M interaction diagram, as given by
    /// ColumnInteractionLawSource.
    /// </summary>
    public struct ColumnInteractionLaw
    {
        public double PhiTension;
        public double PhiCompression;
        public double StrainCu;
        /// <summary>
        /// True when the SP 63 stress block (Beta 1, stress Rb) is used.
        /// </summary>
        public bool UsesSp63Block;
        public double ConcreteStress;
        public double Beta;
        public double AxialCap;
    }
}
