/*
 * Keeps a structural material's committed property values alongside a separate draft copy, so an
 * editor can change values without touching the committed ones. CopyLiveToDraft fills the draft
 * from the committed fields, and CopyDraftFrom fills it from another material's draft instead.
 * CopyDraftToLive writes the draft back, so the expected order is to fill the draft, edit it, then
 * copy it back. Alias properties read and write the same backing members under other names or as
 * integers, so a change through one name shows through the other. Stress–strain point lists live
 * in a companion object that wraps each list in a stress facade and a strain facade.
 */
using MIBEZO.Core.Model;
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Structural material definition: current committed values (<see cref="Index"/>, <see cref="Name"/>, etc.) and editor staging (<see cref="Draft"/>).
    /// Legacy flat properties (<see cref="Type"/>, <see cref="MType"/>, <see cref="WperV"/>, …) forward to the current fields for existing call sites.
    /// </summary>
    public class StructuralMaterial : IStructuralEntity
    {
        /// <summary>
        /// Index has no draft counterpart and none of the copy methods touch it, so it keeps its
        /// value across any draft round trip.
        /// </summary>
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public MaterialKind Kind { get; set; } = MaterialKind.Steel;
        /// <summary>0–255, для UI и WinForms-диалогов.</summary>
        public int ColorR { get; set; } = 200;
        /// <summary>
        /// All three channels default to 200 here and in the draft, so a new material and its new
        /// draft start with the same colour.
        /// </summary>
        public int ColorG { get; set; } = 200;
        public int ColorB { get; set; } = 200;
        /// <summary>Кривые σ–ε материала.</summary>
        public StructuralMaterialStressStrainCurves Curves { get; set; } = new StructuralMaterialStressStrainCurves();
        /// <summary>Editor staging; copy from/to top-level fields.</summary>
        public StructuralMaterialDraft Draft { get; set; } = new StructuralMaterialDraft();

        /// <summary>
        /// Overwrites all 28 draft properties with the current committed values; Index, Curves,
        /// StrainAtFCC and StrainUltimateCC are left out. Call this before opening an editor on
        /// Draft, since a new Draft holds only its own defaults.
        /// </summary>
        public void CopyLiveToDraft()
        {
            Draft.Name = Name;
            Draft.ColorR = ColorR;
            Draft.ColorG = ColorG;
            Draft.ColorB = ColorB;
            Draft.Transparency = Transparency;
            Draft.Texture = Texture;
            Draft.Kind = Kind;
            Draft.SymmetryType = SymmetryType;
            Draft.WeightPerVolume = WeightPerVolume;
            Draft.MassPerVolume = MassPerVolume;
            Draft.YoungModulus = YoungModulus;
            Draft.PoissonRatio = PoissonRatio;
            Draft.ThermalExpansion = ThermalExpansion;
            Draft.ShearModulus = ShearModulus;
            Draft.CompressiveStrength = CompressiveStrength;
            Draft.IsLightweightConcrete = IsLightweightConcrete;
            Draft.YieldStress = YieldStress;
            Draft.UltimateStress = UltimateStress;
            Draft.EffectiveYieldStress = EffectiveYieldStress;
            Draft.EffectiveUltimateStress = EffectiveUltimateStress;
            Draft.StrainAtHardening = StrainAtHardening;
            Draft.StrainAtMaximumStress = StrainAtMaximumStress;
            Draft.StrainAtRapture = StrainAtRapture;
            Draft.FinalSlope = FinalSlope;
            Draft.StrainAtFC = StrainAtFC;
            Draft.StrainUltimateC = StrainUltimateC;
            Draft.FinalSlopeC = FinalSlopeC;
            Draft.StressStrainOption = StressStrainOption;
        }

        /// <summary>
        /// Mirror of CopyLiveToDraft over the same 28 members. The alias properties forward to
        /// these members, so after this call Type, WperV, fc and the others read the draft's values
        /// as well.
        /// </summary>
        public void CopyDraftToLive()
        {
            Name = Draft.Name;
            ColorR = Draft.ColorR;
            ColorG = Draft.ColorG;
            ColorB = Draft.ColorB;
            Transparency = Draft.Transparency;
            Texture = Draft.Texture;
            Kind = Draft.Kind;
            SymmetryType = Draft.SymmetryType;
            WeightPerVolume = Draft.WeightPerVolume;
            MassPerVolume = Draft.MassPerVolume;
            YoungModulus = Draft.YoungModulus;
            PoissonRatio = Draft.PoissonRatio;
            ThermalExpansion = Draft.ThermalExpansion;
            ShearModulus = Draft.ShearModulus;
            CompressiveStrength = Draft.CompressiveStrength;
            IsLightweightConcrete = Draft.IsLightweightConcrete;
            YieldStress = Draft.YieldStress;
            UltimateStress = Draft.UltimateStress;
            EffectiveYieldStress = Draft.EffectiveYieldStress;
            EffectiveUltimateStress = Draft.EffectiveUltimateStress;
            StrainAtHardening = Draft.StrainAtHardening;
            StrainAtMaximumStress = Draft.StrainAtMaximumStress;
            StrainAtRapture = Draft.StrainAtRapture;
            FinalSlope = Draft.FinalSlope;
            StrainAtFC = Draft.StrainAtFC;
            StrainUltimateC = Draft.StrainUltimateC;
            FinalSlopeC = Draft.FinalSlopeC;
            StressStrainOption = Draft.StressStrainOption;
        }

        /// <summary>Clone draft fields from another library row (same shape as a local <see cref="StructuralMaterialDraft"/>).</summary>
        public void CopyDraftFrom(StructuralMaterial other)
        {
            // A null source returns early and leaves this draft as it was.
            if (other == null) return;
            // Reads the other material's draft, not its committed fields. If that draft was never
            // filled with CopyLiveToDraft, this copies whatever it last held, or its defaults.
            // Only this material's draft changes; nothing is committed until CopyDraftToLive runs.
            Draft.Name = other.Draft.Name;
            Draft.ColorR = other.Draft.ColorR;
            Draft.ColorG = other.Draft.ColorG;
            Draft.ColorB = other.Draft.ColorB;
            Draft.Transparency = other.Draft.Transparency;
            Draft.Texture = other.Draft.Texture;
            Draft.Kind = other.Draft.Kind;
            Draft.SymmetryType = other.Draft.SymmetryType;
            Draft.WeightPerVolume = other.Draft.WeightPerVolume;
            Draft.MassPerVolume = other.Draft.MassPerVolume;
            Draft.YoungModulus = other.Draft.YoungModulus;
            Draft.PoissonRatio = other.Draft.PoissonRatio;
            Draft.ThermalExpansion = other.Draft.ThermalExpansion;
            Draft.ShearModulus = other.Draft.ShearModulus;
            Draft.CompressiveStrength = other.Draft.CompressiveStrength;
            Draft.IsLightweightConcrete = other.Draft.IsLightweightConcrete;
            Draft.YieldStress = other.Draft.YieldStress;
            Draft.UltimateStress = other.Draft.UltimateStress;
            Draft.EffectiveYieldStress = other.Draft.EffectiveYieldStress;
            Draft.EffectiveUltimateStress = other.Draft.EffectiveUltimateStress;
            Draft.StrainAtHardening = other.Draft.StrainAtHardening;
            Draft.StrainAtMaximumStress = other.Draft.StrainAtMaximumStress;
            Draft.StrainAtRapture = other.Draft.StrainAtRapture;
            Draft.FinalSlope = other.Draft.FinalSlope;
            Draft.StrainAtFC = other.Draft.StrainAtFC;
            Draft.StrainUltimateC = other.Draft.StrainUltimateC;
            Draft.FinalSlopeC = other.Draft.FinalSlopeC;
            Draft.StressStrainOption = other.Draft.StressStrainOption;
        }

        /// <summary>
        /// Type and MType both cast Kind to and from int, so they always agree. For example,
        /// setting Type = 5 makes MType read 5. The cast does not check that the number is a
        /// defined MaterialKind value.
        /// </summary>
        public int Type { get => (int)Kind; set => Kind = (MaterialKind)value; }
        public int Transparency { get; set; }
        public int Texture { get; set; }
        public int MType { get => (int)Kind; set => Kind = (MaterialKind)value; }
        public int SymmetryType { get; set; }
        public double WeightPerVolume { get; set; }
        /// <summary>
        /// WperV, Elastisity, Summetry, fc, MinYeildFy, StrainAtHardining, MassDensity and
        /// ThermalExpansionCoefficient have no storage of their own. Each reads and writes the
        /// member it names in its getter, so the draft copies cover them too.
        /// </summary>
        public double WperV { get => WeightPerVolume; set => WeightPerVolume = value; }
        public double MassPerVolume { get; set; }
        public double YoungModulus { get; set; }
        public double Elastisity { get => YoungModulus; set => YoungModulus = value; }
        public double PoissonRatio { get; set; }
        public double ThermalExpansion { get; set; }
        public double ShearModulus { get; set; }
        public int Summetry { get => SymmetryType; set => SymmetryType = value; }
        public double CompressiveStrength { get; set; }
        public double fc { get => CompressiveStrength; set => CompressiveStrength = value; }
        /// <summary>
        /// Any nonzero value sets IsLightweightConcrete to true, and reading always gives 0 or 1.
        /// For example, setting 2 reads back as 1.
        /// </summary>
        public int LweightCon { get => IsLightweightConcrete ? 1 : 0; set => IsLightweightConcrete = value != 0; }
        public bool IsLightweightConcrete { get; set; }
        public double MinYeildFy { get => YieldStress; set => YieldStress = value; }
        public double YieldStress { get; set; }
        public double UltimateStress { get; set; }
        public double EffectiveYieldStress { get; set; }
        public double EffectiveUltimateStress { get; set; }
        public double StrainAtHardening { get; set; }
        public double StrainAtHardining { get => StrainAtHardening; set => StrainAtHardening = value; }
        public double StrainAtMaximumStress { get; set; }
        public double StrainAtRapture { get; set; }
        public double FinalSlope { get; set; }
        public double StrainAtFC { get; set; }
        public double StrainUltimateC { get; set; }
        /// <summary>
        /// StrainAtFCC and StrainUltimateCC are plain stored values with no draft counterpart. No
        /// copy method reads or writes them.
        /// </summary>
        public double StrainAtFCC { get; set; }
        public double StrainUltimateCC { get; set; }
        public double FinalSlopeC { get; set; }
        public double MassDensity { get => MassPerVolume; set => MassPerVolume = value; }
        public double ThermalExpansionCoefficient { get => ThermalExpansion; set => ThermalExpansion = value; }

        /// <summary>
        /// The field initializers have already created Draft and Curves by the time this body runs,
        /// so Draft starts at its own defaults rather than at these values.
        /// </summary>
        public StructuralMaterial()
        {
            Name = string.Empty;
            Kind = MaterialKind.Steel;
        }
        /// <summary>
        /// Starts at 0 here and in the draft, and is carried through all three copy methods like
        /// the other draft members.
        /// </summary>
        public int StressStrainOption { get; set; } = 0;
    }

    /// <summary>
    /// Holds the same 28 members that the copy methods move, with the same defaults as the
    /// committed side: Steel, colour 200 and an empty name. A draft that is never edited therefore
    /// matches a freshly built material.
    /// </summary>
    public class StructuralMaterialDraft
    {
        public string Name { get; set; } = string.Empty;
        public MaterialKind Kind { get; set; } = MaterialKind.Steel;
        public int ColorR { get; set; } = 200;
        public int ColorG { get; set; } = 200;
        public int ColorB { get; set; } = 200;
        public int Transparency { get; set; }
        public int Texture { get; set; }
        public int SymmetryType { get; set; }
        public double WeightPerVolume { get; set; }
        public double MassPerVolume { get; set; }
        public double YoungModulus { get; set; }
        public double PoissonRatio { get; set; }
        public double ThermalExpansion { get; set; }
        public double ShearModulus { get; set; }
        public double CompressiveStrength { get; set; }
        public bool IsLightweightConcrete { get; set; }
        public double YieldStress { get; set; }
        public double UltimateStress { get; set; }
        public double EffectiveYieldStress { get; set; }
        public double EffectiveUltimateStress { get; set; }
        public double StrainAtHardening { get; set; }
        public double StrainAtMaximumStress { get; set; }
        public double StrainAtRapture { get; set; }
        public double FinalSlope { get; set; }
        public double StrainAtFC { get; set; }
        public double StrainUltimateC { get; set; }
        public double FinalSlopeC { get; set; }
        public int StressStrainOption { get; set; }
    }

    /// <summary>
    /// One stress–strain pair. Nothing here orders the points or checks their signs.
    /// </summary>
    public class StructuralMaterialCurvePoint
    {
        public double Stress { get; set; }
        public double Strain { get; set; }
    }

    /// <summary>σ–ε point lists for steel, concrete and secondary steel, with stress/strain views over each.</summary>
    public class StructuralMaterialStressStrainCurves
    {
        /// <summary>
        /// The lists are get-only, so the instance handed to each facade in the constructor is the
        /// one callers add to and clear. The list cannot be swapped out from under a facade.
        /// </summary>
        public List<StructuralMaterialCurvePoint> SteelCurve { get; } = new List<StructuralMaterialCurvePoint>();
        public List<StructuralMaterialCurvePoint> ConcreteCurve { get; } = new List<StructuralMaterialCurvePoint>();
        public List<StructuralMaterialCurvePoint> SteelSecondaryCurve { get; } = new List<StructuralMaterialCurvePoint>();
        /// <summary>
        /// The suffix picks the list: no suffix wraps SteelCurve, c wraps ConcreteCurve, s wraps
        /// SteelSecondaryCurve, as wired in the constructor.
        /// </summary>
        public MaterialCurveStressFacade StressV { get; }
        public MaterialCurveStrainFacade StrainV { get; }
        public MaterialCurveStressFacade StressVc { get; }
        public MaterialCurveStrainFacade StrainVc { get; }
        public MaterialCurveStressFacade StressVs { get; }
        public MaterialCurveStrainFacade StrainVs { get; }

        /// <summary>
        /// Each of the three lists gets one stress facade and one strain facade over the same list
        /// instance. Changes made to a list through any path are seen by both of its facades.
        /// </summary>
        public StructuralMaterialStressStrainCurves()
        {
            StressV = new MaterialCurveStressFacade(SteelCurve);
            StrainV = new MaterialCurveStrainFacade(SteelCurve);
            StressVc = new MaterialCurveStressFacade(ConcreteCurve);
            StrainVc = new MaterialCurveStrainFacade(ConcreteCurve);
            StressVs = new MaterialCurveStressFacade(SteelSecondaryCurve);
            StrainVs = new MaterialCurveStrainFacade(SteelSecondaryCurve);
        }
    }
}
