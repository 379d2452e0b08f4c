/*
 * Plain data holders for one storey of shear-wall design: geometry plus required, provided and
 * tie-check results grouped per storey, automatic-detailing preferences with defaults, and
 * bar-schedule and quantity records. Only SwBarItem and SwStoryQuantity compute values, turning
 * bar length and diameter into mass, and steel mass into a density per concrete volume.
 */
namespace MIBEZO.ShearWallDesigner
{
    public sealed class SwStoryDesign { public SwGeometry Geometry; public SwStoryResult Required; public SwProvided Provided; public SwTieCheck Tie; public System.Collections.Generic.List<string> Warnings = new System.Collections.Generic.List<string>(); }

    public sealed class SwAutoPrefs
    {
        public double Cover = 40, DiaV = 12, DiaH = 10, DiaBe = 20, DiaTie = 10;
        public double SpStep = 25, SpMin = 100;
        public double TieStep = 5;
        public bool Exposed = true;
    }

    public sealed class SwTieCheck
    {
        public bool Applies, Special;
        public double BcLen, BcThk, Ach, Ag;
        public double AshSReqLen, AshSReqThk, AshSProvLen, AshSProvThk;
        public double Hx, SpMax, SpProv;
        public bool Ok;
        public System.Collections.Generic.List<string> Notes = new System.Collections.Generic.List<string>();
    }

    public sealed class SwBarItem
    {
        public string Mark = "", Desc = "", Shape = "";
        public int Dia, Count;
        public double Length; // mm
        /// <summary>
        /// Length is in mm, so dividing by 1000 gives metres before multiplying by the kg/m unit
        /// mass (steel at 7850 kg/m³); e.g. 10 bars of 12 mm at 3000 mm give 10 × 3 × 0.888 ≈ 26.6
        /// kg.
        /// </summary>
        public double Weight => Count * Length / 1000.0 * UnitMass(Dia);
        public static double UnitMass(double d) => 7850.0 * System.Math.PI * d * d / 4.0 * 1e-6; // kg/m
    }

    public sealed class SwStoryQuantity
    {
        public double Steel, Concrete; // kg, m3
        public double LapV, LapBe, Ldh, HookH;
        public System.Collections.Generic.List<SwBarItem> Items = new System.Collections.Generic.List<SwBarItem>();
        /// <summary>
        /// Returns 0 instead of dividing when the concrete volume is zero or negligible.
        /// </summary>
        public double KgPerM3 => Concrete > 1e-12 ? Steel / Concrete : 0;
    }
}
