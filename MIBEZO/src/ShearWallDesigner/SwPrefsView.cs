/*
 * Exposes the static SwModel settings as properties for a property grid. Each getter reads
 * SwModel.Prefs, SwModel.Auto or SwModel's material fields, and each setter writes straight back.
 * Setters silently drop out-of-range values, so the grid goes on showing the previous value. No
 * state lives in the instance, so every SwPrefsView shows and edits the same settings.
 */
using System.ComponentModel;

namespace MIBEZO.ShearWallDesigner
{
    /// <summary>Property-grid face of the session settings in SwModel (Prefs, Auto and the material
    /// overrides). Every property reads and writes SwModel directly, so an edit takes effect at once;
    /// the next design run uses it.</summary>
    public sealed class SwPrefsView
    {
        //---- design code
        [Category("1 Design code"), DisplayName("Design mode"), Description("Ordinary walls (chapter 11) or special structural walls (chapter 18).")]
        public SwDesignMode Mode { get { return SwModel.Prefs.Mode; } set { SwModel.Prefs.Mode = value; } }

        /// <summary>
        /// The numbered category prefixes keep the groups in this order because the grid sorts
        /// categories by name. The three φ setters accept only values in (0, 1]; 0, a negative
        /// number or 1.2 leaves the stored factor unchanged.
        /// </summary>
        [Category("1 Design code"), DisplayName("φ shear")]
        public double PhiShear { get { return SwModel.Prefs.Phi_Shear; } set { if (value > 0 && value <= 1) SwModel.Prefs.Phi_Shear = value; } }

        [Category("1 Design code"), DisplayName("φ compression")]
        public double PhiComp { get { return SwModel.Prefs.Phi_Comp; } set { if (value > 0 && value <= 1) SwModel.Prefs.Phi_Comp = value; } }

        [Category("1 Design code"), DisplayName("φ tension")]
        public double PhiTens { get { return SwModel.Prefs.Phi_Tens; } set { if (value > 0 && value <= 1) SwModel.Prefs.Phi_Tens = value; } }

        //---- limits
        [Category("2 Limits"), DisplayName("Max distributed ρ"), Description("Upper limit of the distributed vertical steel ratio.")]
        public double DistRhoMax { get { return SwModel.Prefs.DistRhoMax; } set { if (value > 0) SwModel.Prefs.DistRhoMax = value; } }

        /// <summary>
        /// Steel ratio limits and the boundary length factor must be positive, so 0 is rejected.
        /// </summary>
        [Category("2 Limits"), DisplayName("Max boundary ρ"), Description("Upper limit of the boundary element steel ratio.")]
        public double BeRatioMax { get { return SwModel.Prefs.BeRatioMax; } set { if (value > 0) SwModel.Prefs.BeRatioMax = value; } }

        [Category("2 Limits"), DisplayName("Boundary length / Lw"), Description("Boundary element length as a fraction of the wall length.")]
        public double BeLenFactor { get { return SwModel.Prefs.BeLenFactor; } set { if (value > 0) SwModel.Prefs.BeLenFactor = value; } }

        /// <summary>
        /// Unlike the limits around it, 0 is accepted here, and only negative values are ignored.
        /// </summary>
        [Category("2 Limits"), DisplayName("Design drift ratio"), Description("δu/hw for the displacement-based boundary check; 0 uses the stress check only.")]
        public double DriftRatio { get { return SwModel.Prefs.DriftRatio; } set { if (value >= 0) SwModel.Prefs.DriftRatio = value; } }

        [Category("2 Limits"), DisplayName("Boundary stress limit (×f'c)")]
        public double BoundaryStressLimit { get { return SwModel.Prefs.BoundaryStressLimit; } set { if (value > 0) SwModel.Prefs.BoundaryStressLimit = value; } }

        /// <summary>
        /// Both stress thresholds are multiples of f'c and must be positive.
        /// </summary>
        [Category("2 Limits"), DisplayName("Boundary stress off (×f'c)"), Description("Compressive stress below which a boundary element may end.")]
        public double BoundaryStressOff { get { return SwModel.Prefs.BoundaryStressOff; } set { if (value > 0) SwModel.Prefs.BoundaryStressOff = value; } }

        //---- materials
        [Category("3 Materials"), DisplayName("f'c override (MPa)"), Description("0 = take it from the model.")]
        public double FcOverride { get { return SwModel.FcOverride; } set { if (value >= 0) SwModel.FcOverride = value; } }

        /// <summary>
        /// The overrides accept 0, meaning the model value is used; negative values are ignored.
        /// </summary>
        [Category("3 Materials"), DisplayName("fy override (MPa)"), Description("0 = take it from the model.")]
        public double FyOverride { get { return SwModel.FyOverride; } set { if (value >= 0) SwModel.FyOverride = value; } }

        /// <summary>
        /// λ is limited to (0, 1], like the φ factors.
        /// </summary>
        [Category("3 Materials"), DisplayName("λ (lightweight concrete)")]
        public double Lambda { get { return SwModel.Lambda; } set { if (value > 0 && value <= 1) SwModel.Lambda = value; } }

        //---- automatic reinforcement
        [Category("4 Auto reinforcement"), DisplayName("Cover (mm)")]
        public double Cover { get { return SwModel.Auto.Cover; } set { if (value >= 0) SwModel.Auto.Cover = value; } }

        /// <summary>
        /// Bar diameters, spacing steps and the minimum spacing must be positive, while the cover
        /// above may be 0.
        /// </summary>
        [Category("4 Auto reinforcement"), DisplayName("Vertical bar Ø (mm)")]
        public double DiaV { get { return SwModel.Auto.DiaV; } set { if (value > 0) SwModel.Auto.DiaV = value; } }

        [Category("4 Auto reinforcement"), DisplayName("Horizontal bar Ø (mm)")]
        public double DiaH { get { return SwModel.Auto.DiaH; } set { if (value > 0) SwModel.Auto.DiaH = value; } }

        [Category("4 Auto reinforcement"), DisplayName("Boundary bar Ø (mm)")]
        public double DiaBe { get { return SwModel.Auto.DiaBe; } set { if (value > 0) SwModel.Auto.DiaBe = value; } }

        [Category("4 Auto reinforcement"), DisplayName("Tie Ø (mm)")]
        public double DiaTie { get { return SwModel.Auto.DiaTie; } set { if (value > 0) SwModel.Auto.DiaTie = value; } }

        [Category("4 Auto reinforcement"), DisplayName("Spacing step (mm)")]
        public double SpStep { get { return SwModel.Auto.SpStep; } set { if (value > 0) SwModel.Auto.SpStep = value; } }

        [Category("4 Auto reinforcement"), DisplayName("Minimum spacing (mm)")]
        public double SpMin { get { return SwModel.Auto.SpMin; } set { if (value > 0) SwModel.Auto.SpMin = value; } }

        [Category("4 Auto reinforcement"), DisplayName("Tie spacing step (mm)")]
        public double TieStep { get { return SwModel.Auto.TieStep; } set { if (value > 0) SwModel.Auto.TieStep = value; } }

        /// <summary>
        /// There is no check here; any value is stored.
        /// </summary>
        [Category("4 Auto reinforcement"), DisplayName("Exposed faces")]
        public bool Exposed { get { return SwModel.Auto.Exposed; } set { SwModel.Auto.Exposed = value; } }
    }
}
