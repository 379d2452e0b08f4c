/*
 * Holds the code-dependent column and beam design constants for three design codes as mutable
 * packs built by factory methods, and copies them into the shared Globals and Jaez state. FromKind
 * and FromGlobals turn an integer code number into a freshly built pack, so each call returns
 * default values and edits made through SetBeamDetailing stay on that instance. ApplyToGlobals
 * writes codeNo, the φ factors, ρ limits and bar spacing to Globals and the beam detailing to
 * Jaez. The crushing strain and bent-up fields are not written there; callers get them by building
 * a pack again from Globals.codeNo.
 */
namespace MIBEZO
{
    /// <summary>
    /// The numeric values are the integers kept in Globals.codeNo; FromKind and ApplySelected cast
    /// between the two, so renumbering changes which pack a stored code number selects.
    /// </summary>
    public enum ColumnDesignCodeKind
    {
        Aci318 = 0,
        Syrian = 1,
        Sp63 = 2
    }

    /// <summary>Column design parameters per selected code.</summary>
    public sealed class ColumnDesignCodePack
    {
        public ColumnDesignCodeKind Kind;
        public string DisplayNameEn;
        public string DisplayNameAr;
        public string DisplayNameRu;

        // φ (strength reduction)
        public double PhiTension;
        /// <summary>
        /// ForConcrete uses PhiCompressionTies for tied columns and PhiCompressionSpiral otherwise,
        /// and substitutes 0.65 or 0.75 when the chosen value is not positive.
        /// </summary>
        public double PhiCompressionTies;
        public double PhiCompressionSpiral;

        // ρ limits (0–1)
        public double RhoMin;
        public double RhoMax;

        /// <summary>Maximum bar spacing (mm).</summary>
        public double MaxBarSpacingMm;

        // Interaction — concrete crushing strain at ultimate (0.003 ACI‑type blocks, SP 0.0035)
        public double ConcreteCrushingStrain;

        /// <summary>Beam bar detailing defaults for this code.</summary>
        public double BeamIrsaaUpEdge;
        public double BeamIrsaaUpMiddle;
        public double BeamIrsaaDnEdge;
        public double BeamIrsaaDnMiddle;
        /// <summary>
        /// The Tarakob values are the only detailing defaults that differ between the packs (40/40,
        /// 50/40, 55/45); the Irsaa values are 4, 3, 4, 3 in each.
        /// </summary>
        public double BeamTarakobUp;
        public double BeamTarakobDn;

        public bool BentUpShearEnabled;
        public double BentUpPhi;
        public double BentUpAlphaMinDeg;
        public double BentUpAlphaMaxDeg;
        /// <summary>Cap on the bent-up bar contribution as a fraction of the steel shear capacity.</summary>
        public double BentUpMaxShareOfSteelShear;

        /// <summary>
        /// Language 1 selects Arabic and 2 Russian; any other value, including 0 or an out-of-range
        /// number, falls back to English.
        /// </summary>
        public string DisplayName(int language)
        {
            if (language == 1) return DisplayNameAr;
            if (language == 2) return DisplayNameRu;
            return DisplayNameEn;
        }

        /// <summary>
        /// Each factory builds a new instance, so a caller may edit the returned pack without
        /// affecting catalog entries or later FromKind results.
        /// </summary>
        public static ColumnDesignCodePack Aci318() => new ColumnDesignCodePack
        {
            Kind = ColumnDesignCodeKind.Aci318,
            DisplayNameEn = "ACI 318-14",
            DisplayNameAr = "ACI 318-14 (أمريكي)",
            DisplayNameRu = "ACI 318-14",
            PhiTension = 0.9,
            PhiCompressionTies = 0.65,
            PhiCompressionSpiral = 0.75,
            RhoMin = 0.01,
            RhoMax = 0.08,
            MaxBarSpacingMm = 300.0,
            ConcreteCrushingStrain = 0.003,
            BeamIrsaaUpEdge = 4.0,
            BeamIrsaaUpMiddle = 3.0,
            BeamIrsaaDnEdge = 4.0,
            BeamIrsaaDnMiddle = 3.0,
            BeamTarakobUp = 40.0,
            BeamTarakobDn = 40.0,
            BentUpShearEnabled = true,
            BentUpPhi = 0.9,
            BentUpAlphaMinDeg = 30.0,
            BentUpAlphaMaxDeg = 60.0,
            BentUpMaxShareOfSteelShear = 2.0 / 3.0,
        };

        public static ColumnDesignCodePack Syrian() => new ColumnDesignCodePack
        {
            Kind = ColumnDesignCodeKind.Syrian,
            DisplayNameEn = "Syrian Arab Code",
            DisplayNameAr = "الكود العربي السوري",
            DisplayNameRu = "Сирийский код",
            PhiTension = 0.9,
            PhiCompressionTies = 0.65,
            PhiCompressionSpiral = 0.75,
            RhoMin = 0.01,
            RhoMax = 0.06,
            MaxBarSpacingMm = 300.0,
            ConcreteCrushingStrain = 0.003,
            BeamIrsaaUpEdge = 4.0,
            BeamIrsaaUpMiddle = 3.0,
            BeamIrsaaDnEdge = 4.0,
            BeamIrsaaDnMiddle = 3.0,
            BeamTarakobUp = 50.0,
            BeamTarakobDn = 40.0,
            BentUpShearEnabled = true,
            BentUpPhi = 0.9,
            BentUpAlphaMinDeg = 30.0,
            BentUpAlphaMaxDeg = 60.0,
            BentUpMaxShareOfSteelShear = 2.0 / 3.0,
        };

        /// <summary>
        /// Sp63 sets every φ to 1.0, RhoMin to 0.001 and the crushing strain to 0.0035;
        /// ColumnInteractionLawSource picks its Sp63 branch by Kind, not by these numbers.
        /// </summary>
        public static ColumnDesignCodePack Sp63() => new ColumnDesignCodePack
        {
            Kind = ColumnDesignCodeKind.Sp63,
            DisplayNameEn = "SP 63.13330 (Russian)",
            DisplayNameAr = "SP 63.13330 (روسي)",
            DisplayNameRu = "СП 63.13330",
            PhiTension = 1.0,
            PhiCompressionTies = 1.0,
            PhiCompressionSpiral = 1.0,
            RhoMin = 0.001,
            RhoMax = 0.05,
            MaxBarSpacingMm = 400.0,
            ConcreteCrushingStrain = 0.0035,
            BeamIrsaaUpEdge = 4.0,
            BeamIrsaaUpMiddle = 3.0,
            BeamIrsaaDnEdge = 4.0,
            BeamIrsaaDnMiddle = 3.0,
            BeamTarakobUp = 55.0,
            BeamTarakobDn = 45.0,
            BentUpShearEnabled = true,
            BentUpPhi = 1.0,
            BentUpAlphaMinDeg = 30.0,
            BentUpAlphaMaxDeg = 60.0,
            BentUpMaxShareOfSteelShear = 2.0 / 3.0,
        };

        /// <summary>
        /// Any value other than Syrian or Sp63, including an out-of-range cast from an integer,
        /// yields the ACI 318 pack, so this never returns null.
        /// </summary>
        public static ColumnDesignCodePack FromKind(ColumnDesignCodeKind kind)
        {
            switch (kind)
            {
                case ColumnDesignCodeKind.Syrian:
                    return Syrian();
                case ColumnDesignCodeKind.Sp63:
                    return Sp63();
                default:
                    return Aci318();
            }
        }

        /// <summary>
        /// Reflects the selected code only, not detailing edits made with SetBeamDetailing on some
        /// other instance.
        /// </summary>
        public static ColumnDesignCodePack FromGlobals()
        {
            return FromKind((ColumnDesignCodeKind)Globals.codeNo);
        }

        public void ApplyToGlobals()
        {
            Globals.codeNo = (int)Kind;
            Globals.FiTensionControlled = PhiTension;
            Globals.FiCompressionControlledT = PhiCompressionTies;
            Globals.FiCompressionControlledS = PhiCompressionSpiral;
            Globals.MinimumRatioOfReinforcing = RhoMin;
            Globals.MaximumRatioOfReinforcing = RhoMax;
            Globals.MaximumSpacingOfReinforcing = MaxBarSpacingMm;
            ApplyBeamDetailingToJaez();
        }

        /// <summary>Updates <see cref="Jaez"/> irsaa/tarakob aligned with this code pack.</summary>
        public void ApplyBeamDetailingToJaez()
        {
            Jaez.IrsaaUpEdge = BeamIrsaaUpEdge;
            Jaez.IrsaaUpMiddle = BeamIrsaaUpMiddle;
            Jaez.IrsaaDnEdge = BeamIrsaaDnEdge;
            Jaez.IrsaaDnMiddle = BeamIrsaaDnMiddle;
            Jaez.TarakobUp = BeamTarakobUp;
            Jaez.TarakobDn = BeamTarakobDn;
        }

        /// <summary>
        /// Changes this instance only; the values reach Jaez when ApplyBeamDetailingToJaez or
        /// ApplyToGlobals is later called on the same object.
        /// </summary>
        public void SetBeamDetailing(
            double irsaaUpEdge,
            double irsaaUpMiddle,
            double irsaaDnEdge,
            double irsaaDnMiddle,
            double tarakobUp,
            double tarakobDn)
        {
            BeamIrsaaUpEdge = irsaaUpEdge;
            BeamIrsaaUpMiddle = irsaaUpMiddle;
            BeamIrsaaDnEdge = irsaaDnEdge;
            BeamIrsaaDnMiddle = irsaaDnMiddle;
            BeamTarakobUp = tarakobUp;
            BeamTarakobDn = tarakobDn;
        }

        /// <summary>
        /// Each numeric field that is zero or negative is replaced by a default (φ 0.9, angles 30°
        /// and 60°, share 2/3), while Enabled is copied unchanged; a BentUpPhi of 0 thus yields
        /// 0.9, and Sp63's 1.0 passes through.
        /// </summary>
        public AmsLiveBeamBentUpParams ToBentUpParams()
        {
            return new AmsLiveBeamBentUpParams
            {
                Enabled = BentUpShearEnabled,
                Phi = BentUpPhi > 0 ? BentUpPhi : 0.9,
                AlphaMinDeg = BentUpAlphaMinDeg > 0 ? BentUpAlphaMinDeg : 30.0,
                AlphaMaxDeg = BentUpAlphaMaxDeg > 0 ? BentUpAlphaMaxDeg : 60.0,
                MaxShareOfSteelShear = BentUpMaxShareOfSteelShear > 0 ? BentUpMaxShareOfSteelShear : 2.0 / 3.0,
            };
        }
    }

    public static class ColumnDesignCodeCatalog
    {
        public static readonly ColumnDesignCodePack[] All =
        {
            ColumnDesignCodePack.Aci318(),
            ColumnDesignCodePack.Syrian(),
            ColumnDesignCodePack.Sp63()
        };

        /// <summary>
        /// An unknown number applies the ACI 318 pack, which also rewrites Globals.codeNo to 0.
        /// </summary>
        public static void ApplySelected(int codeNo)
        {
            ColumnDesignCodePack.FromKind((ColumnDesignCodeKind)codeNo).ApplyToGlobals();
        }
    }
}
