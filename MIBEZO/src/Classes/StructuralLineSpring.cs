/*
 * Plain data records for springs, cable definitions, link properties and elements, soils, slabs
 * and walls, plus the draft types they use. Soil, slab and wall each keep live values beside a
 * Draft object that is created once per entity and cannot be replaced. CopyLiveToDraft fills the
 * draft from the live values, CopyDraftToLive writes the draft back, and CopyDraftFrom copies
 * another entity's draft (not its live values) into this entity's draft. The cable definition and
 * link property instead offer CreateDefault, Clone and CopyFrom, and CopyFrom repairs missing or
 * out-of-range values while it copies.
 */
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralLineSpring : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public double Translation1 { get; set; }
        public double Translation2 { get; set; }
        public double Translation3 { get; set; }
        public double Rotation1 { get; set; }
    }

    public class StructuralAreaSpring : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public double Translation1 { get; set; }
        public double Translation2 { get; set; }
        public double Translation3 { get; set; }
    }

    public class StructuralCableDefinition : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public string SectionName { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to 'L'. CopyFrom also turns a '\0' mode back into 'L', so a mode that was never
        /// set does not spread to copies.
        /// </summary>
        public char Mode { get; set; } = 'L';
        public double Value { get; set; }
        public int End { get; set; }
        public double BreakingStrength { get; set; }
        /// <summary>
        /// Starts at 2.0. CopyFrom keeps only positive values, so a source factor of 0, -1 or NaN
        /// gives 2.0 in the copy.
        /// </summary>
        public double SafetyFactor { get; set; } = 2.0;

        /// <summary>
        /// A null or empty name becomes "Cable1" and a null section becomes "". Fields not set here
        /// keep their initializers: BreakingStrength stays 0 and SafetyFactor stays 2.0.
        /// </summary>
        public static StructuralCableDefinition CreateDefault(string name, string sectionName = "")
        {
            return new StructuralCableDefinition
            {
                Name = string.IsNullOrEmpty(name) ? "Cable1" : name,
                SectionName = sectionName ?? "",
                Mode = 'L',
                Value = 0.0,
                End = 0
            };
        }

        /// <summary>
        /// Goes through CopyFrom, so the clone gets the same repairs as CopyFrom. Index is not
        /// among the copied fields, so a clone starts with Index 0.
        /// </summary>
        public StructuralCableDefinition Clone()
        {
            var c = new StructuralCableDefinition();
            c.CopyFrom(this);
            return c;
        }

        public void CopyFrom(StructuralCableDefinition other)
        {
            // A null source leaves every field of this instance unchanged.
            if (other == null) return;
            Name = other.Name ?? string.Empty;
            SectionName = other.SectionName ?? string.Empty;
            Mode = other.Mode == '\0' ? 'L' : other.Mode;
            Value = other.Value;
            End = other.End;
            BreakingStrength = other.BreakingStrength;
            SafetyFactor = other.SafetyFactor > 0 ? other.SafetyFactor : 2.0;
        }
    }

    public class StructuralLinkProperty : IStructuralEntity
    {
        /// <summary>
        /// Fixes the length of the four per-degree-of-freedom arrays and the loop bound in
        /// CopyFrom. Slot i in each array matches DofNames[i].
        /// </summary>
        public const int DofCount = 6;
        /// <summary>
        /// Order U1, U2, U3, R1, R2, R3, so index 3 of Stiffness belongs to R1.
        /// </summary>
        public static readonly string[] DofNames = new[] { "U1", "U2", "U3", "R1", "R2", "R3" };

        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Type { get; set; }
        public string Notes { get; set; } = string.Empty;
        public double Mass { get; set; }
        public double Weight { get; set; }
        public double RotationalInertia1 { get; set; }
        public double RotationalInertia2 { get; set; }
        public double RotationalInertia3 { get; set; }
        public double DampingModificationFactor { get; set; } = 1.0;
        public double LineSpringLength { get; set; } = 1.0;
        public double AreaSpringArea { get; set; } = 1.0;
        /// <summary>
        /// All four arrays are created with DofCount slots, so a new instance starts with every
        /// flag false and every value 0.
        /// </summary>
        public bool[] Active { get; set; } = new bool[DofCount];
        public bool[] Fixed { get; set; } = new bool[DofCount];
        public double[] Stiffness { get; set; } = new double[DofCount];
        public double[] Damping { get; set; } = new double[DofCount];

        /// <summary>
        /// A null or empty name becomes "Link1". Only the first degree of freedom (U1) is marked
        /// active; the other five stay inactive.
        /// </summary>
        public static StructuralLinkProperty CreateDefault(string name)
        {
            var item = new StructuralLinkProperty
            {
                Name = string.IsNullOrEmpty(name) ? "Link1" : name,
                Type = 0,
                DampingModificationFactor = 1.0,
                LineSpringLength = 1.0,
                AreaSpringArea = 1.0
            };
            item.Active[0] = true;
            return item;
        }

        /// <summary>
        /// Index is not copied by CopyFrom, so the clone starts with Index 0.
        /// </summary>
        public StructuralLinkProperty Clone()
        {
            var clone = new StructuralLinkProperty();
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// The arrays are filled slot by slot instead of being assigned, so this instance keeps its
        /// own arrays and later edits to the source do not show up here.
        /// </summary>
        public void CopyFrom(StructuralLinkProperty other)
        {
            if (other == null) return;
            Name = other.Name ?? string.Empty;
            Type = other.Type;
            Notes = other.Notes ?? string.Empty;
            Mass = other.Mass;
            Weight = other.Weight;
            RotationalInertia1 = other.RotationalInertia1;
            RotationalInertia2 = other.RotationalInertia2;
            RotationalInertia3 = other.RotationalInertia3;
            DampingModificationFactor = other.DampingModificationFactor;
            LineSpringLength = other.LineSpringLength;
            AreaSpringArea = other.AreaSpringArea;
            // FlagAt and ValueAt accept a null or short source array and fill the missing slots.
            // For example, a source Stiffness of length 3 gives slots 3 to 5 the value 0.0, and a
            // null Active array leaves all six flags false.
            for (int i = 0; i < DofCount; i++)
            {
                Active[i] = FlagAt(other.Active, i);
                Fixed[i] = FlagAt(other.Fixed, i);
                Stiffness[i] = ValueAt(other.Stiffness, i);
                Damping[i] = ValueAt(other.Damping, i);
            }
        }

        /// <summary>
        /// Reads false for a null array or an index past its end. Short-circuit evaluation means
        /// values[index] is read only when it is in range.
        /// </summary>
        private static bool FlagAt(bool[] values, int index) { return values != null && index < values.Length && values[index]; }
        /// <summary>
        /// Same bounds rule as FlagAt, with 0.0 as the value for a missing slot.
        /// </summary>
        private static double ValueAt(double[] values, int index) { return values != null && index < values.Length ? values[index] : 0.0; }
    }

    public class StructuralLinkElement : IStructuralEntity
    {
        public int Index { get; set; }
        public int JointI { get; set; }
        public int JointJ { get; set; }
        public double LocalAxisAngle { get; set; }
        /// <summary>
        /// Starts at 1, not 0.
        /// </summary>
        public int PropertyIndex { get; set; } = 1;
        public int Visible { get; set; }
        public int Selected { get; set; }
    }

    public class StructuralSoil : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;

        public double WeightPerVolume { get; set; }
        public double MassPerVolume { get; set; }
        public double Capacity { get; set; }
        public double EModule { get; set; }
        public double GModule { get; set; }
        public double HStiff { get; set; }
        public double e0 { get; set; }
        public double Cc { get; set; }
        public double Cr { get; set; }
        public double VS { get; set; }
        public double A { get; set; }
        public int Type { get; set; }

        /// <summary>
        /// Getter only, so the draft object stays the same for the life of the soil and only its
        /// contents change.
        /// </summary>
        public StructuralSoilDraft Draft { get; } = new StructuralSoilDraft();

        /// <summary>
        /// WperV and MperV are aliases. Writing either one changes the underlying WeightPerVolume
        /// or MassPerVolume, which the draft copies then pick up.
        /// </summary>
        public double WperV { get => WeightPerVolume; set => WeightPerVolume = value; }
        public double MperV { get => MassPerVolume; set => MassPerVolume = value; }

        /// <summary>
        /// Copies all thirteen values, Index excluded, into the draft so they can be changed
        /// without touching the live values.
        /// </summary>
        public void CopyLiveToDraft()
        {
            Draft.Name = Name;
            Draft.WeightPerVolume = WeightPerVolume;
            Draft.MassPerVolume = MassPerVolume;
            Draft.Capacity = Capacity;
            Draft.EModule = EModule;
            Draft.GModule = GModule;
            Draft.HStiff = HStiff;
            Draft.e0 = e0;
            Draft.Cc = Cc;
            Draft.Cr = Cr;
            Draft.VS = VS;
            Draft.A = A;
            Draft.Type = Type;
        }

        /// <summary>
        /// Overwrites the live values with the draft in one step. Index is left as it is.
        /// </summary>
        public void CopyDraftToLive()
        {
            Name = Draft.Name;
            WeightPerVolume = Draft.WeightPerVolume;
            MassPerVolume = Draft.MassPerVolume;
            Capacity = Draft.Capacity;
            EModule = Draft.EModule;
            GModule = Draft.GModule;
            HStiff = Draft.HStiff;
            e0 = Draft.e0;
            Cc = Draft.Cc;
            Cr = Draft.Cr;
            VS = Draft.VS;
            A = Draft.A;
            Type = Draft.Type;
        }

        /// <summary>
        /// Reads other.Draft, not other's live values, so a draft that other has not committed is
        /// what gets copied. A null source does nothing.
        /// </summary>
        public void CopyDraftFrom(StructuralSoil other)
        {
            if (other == null) return;
            Draft.Name = other.Draft.Name;
            Draft.WeightPerVolume = other.Draft.WeightPerVolume;
            Draft.MassPerVolume = other.Draft.MassPerVolume;
            Draft.Capacity = other.Draft.Capacity;
            Draft.EModule = other.Draft.EModule;
            Draft.GModule = other.Draft.GModule;
            Draft.HStiff = other.Draft.HStiff;
            Draft.e0 = other.Draft.e0;
            Draft.Cc = other.Draft.Cc;
            Draft.Cr = other.Draft.Cr;
            Draft.VS = other.Draft.VS;
            Draft.A = other.Draft.A;
            Draft.Type = other.Draft.Type;
        }
    }

    public class StructuralSoilDraft
    {
        public string Name { get; set; } = string.Empty;
        public double WeightPerVolume { get; set; }
        public double MassPerVolume { get; set; }
        public double Capacity { get; set; }
        public double EModule { get; set; }
        public double GModule { get; set; }
        public double HStiff { get; set; }
        public double e0 { get; set; }
        public double Cc { get; set; }
        public double Cr { get; set; }
        public double VS { get; set; }
        public double A { get; set; }
        public int Type { get; set; }
    }

    /// <summary>
    /// Holds the same fields as StructuralSlab except Index, so the slab's copy methods can pass
    /// every value through one to one.
    /// </summary>
    public class StructuralSlabDraft
    {
        public string Name { get; set; } = string.Empty;
        public int MaterialIndex { get; set; }
        public int MType { get; set; }
        public int OneWay { get; set; }
        public int ProType { get; set; }
        public double Thickness { get; set; }
        public double OverallDepth { get; set; }
        public double SlabThickness { get; set; }
        public double StemWidthatTop { get; set; }
        public double StemWidthatBottom { get; set; }
        public double RibSpacing { get; set; }
        public int RibDirection { get; set; }
        public double RibSpacing1 { get; set; }
        public double RibSpacing2 { get; set; }
        public StructuralSlabModifiers Modifiers { get; set; } = new StructuralSlabModifiers();
    }

    public class StructuralSlab : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public int MaterialIndex { get; set; }
        public int MType { get; set; }
        public int OneWay { get; set; }
        public int ProType { get; set; }
        public double Thickness { get; set; }
        public double OverallDepth { get; set; }
        public double SlabThickness { get; set; }
        public double StemWidthatTop { get; set; }
        public double StemWidthatBottom { get; set; }
        public double RibSpacing { get; set; }
        public int RibDirection { get; set; }
        public double RibSpacing1 { get; set; }
        public double RibSpacing2 { get; set; }
        public StructuralSlabModifiers Modifiers { get; set; } = new StructuralSlabModifiers();

        /// <summary>
        /// Created once and never replaced, so CopyModifiers always writes into this draft's own
        /// Modifiers object.
        /// </summary>
        public StructuralSlabDraft Draft { get; } = new StructuralSlabDraft();

        public void CopyLiveToDraft()
        {
            Draft.Name = Name;
            Draft.MaterialIndex = MaterialIndex;
            Draft.MType = MType;
            Draft.OneWay = OneWay;
            Draft.ProType = ProType;
            Draft.Thickness = Thickness;
            Draft.OverallDepth = OverallDepth;
            Draft.SlabThickness = SlabThickness;
            Draft.StemWidthatTop = StemWidthatTop;
            Draft.StemWidthatBottom = StemWidthatBottom;
            Draft.RibSpacing = RibSpacing;
            Draft.RibDirection = RibDirection;
            Draft.RibSpacing1 = RibSpacing1;
            Draft.RibSpacing2 = RibSpacing2;
            // Copies the modifier values into the draft's existing Modifiers object, so the live
            // and draft modifiers stay separate objects and edits to one do not reach the other.
            CopyModifiers(Modifiers, Draft.Modifiers);
        }

        public void CopyDraftToLive()
        {
            Name = Draft.Name;
            MaterialIndex = Draft.MaterialIndex;
            MType = Draft.MType;
            OneWay = Draft.OneWay;
            ProType = Draft.ProType;
            Thickness = Draft.Thickness;
            OverallDepth = Draft.OverallDepth;
            SlabThickness = Draft.SlabThickness;
            StemWidthatTop = Draft.StemWidthatTop;
            StemWidthatBottom = Draft.StemWidthatBottom;
            RibSpacing = Draft.RibSpacing;
            RibDirection = Draft.RibDirection;
            RibSpacing1 = Draft.RibSpacing1;
            RibSpacing2 = Draft.RibSpacing2;
            // The same value-by-value copy in the other direction keeps the live Modifiers object
            // the same instance after a commit.
            CopyModifiers(Draft.Modifiers, Modifiers);
        }

        /// <summary>
        /// Copies other's draft into this draft, including a value copy of its modifiers. Both
        /// slabs' live values are left alone, and a null source does nothing.
        /// </summary>
        public void CopyDraftFrom(StructuralSlab other)
        {
            if (other == null) return;
            Draft.Name = other.Draft.Name;
            Draft.MaterialIndex = other.Draft.MaterialIndex;
            Draft.MType = other.Draft.MType;
            Draft.OneWay = other.Draft.OneWay;
            Draft.ProType = other.Draft.ProType;
            Draft.Thickness = other.Draft.Thickness;
            Draft.OverallDepth = other.Draft.OverallDepth;
            Draft.SlabThickness = other.Draft.SlabThickness;
            Draft.StemWidthatTop = other.Draft.StemWidthatTop;
            Draft.StemWidthatBottom = other.Draft.StemWidthatBottom;
            Draft.RibSpacing = other.Draft.RibSpacing;
            Draft.RibDirection = other.Draft.RibDirection;
            Draft.RibSpacing1 = other.Draft.RibSpacing1;
            Draft.RibSpacing2 = other.Draft.RibSpacing2;
            CopyModifiers(other.Draft.Modifiers, Draft.Modifiers);
        }

        /// <summary>
        /// Copies the ten modifier values one by one into target. Neither object is replaced, so
        /// anything that holds a reference to target sees the new values.
        /// </summary>
        private static void CopyModifiers(StructuralSlabModifiers source, StructuralSlabModifiers target)
        {
            target.F11 = source.F11;
            target.F22 = source.F22;
            target.F12 = source.F12;
            target.M11 = source.M11;
            target.M22 = source.M22;
            target.M12 = source.M12;
            target.V13 = source.V13;
            target.V23 = source.V23;
            target.Mass = source.Mass;
            target.Weight = source.Weight;
        }
    }

    /// <summary>
    /// Every factor defaults to 1.0, so a new wall's modifiers and its draft's modifiers start
    /// equal.
    /// </summary>
    public class StructuralWallModifiers
    {
        public double F11 { get; set; } = 1.0;
        public double F22 { get; set; } = 1.0;
        public double F12 { get; set; } = 1.0;
        public double M11 { get; set; } = 1.0;
        public double M22 { get; set; } = 1.0;
        public double M12 { get; set; } = 1.0;
        public double V13 { get; set; } = 1.0;
        public double V23 { get; set; } = 1.0;
        public double Mass { get; set; } = 1.0;
        public double Weight { get; set; } = 1.0;
    }

    public class StructuralWallDraft
    {
        public string Name { get; set; } = string.Empty;
        public int MaterialIndex { get; set; }
        public int MType { get; set; }
        public int ProType { get; set; }
        public double Thickness { get; set; }
        public StructuralWallModifiers Modifiers { get; set; } = new StructuralWallModifiers();
    }

    public class StructuralWall : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public int MaterialIndex { get; set; }
        public int MType { get; set; }
        public int ProType { get; set; }
        public double Thickness { get; set; }
        public StructuralWallModifiers Modifiers { get; set; } = new StructuralWallModifiers();

        /// <summary>
        /// Created once per wall. Commits and rollbacks move values in and out of this object and
        /// never replace it.
        /// </summary>
        public StructuralWallDraft Draft { get; } = new StructuralWallDraft();

        /// <summary>
        /// Moves name, material, types, thickness and a value copy of the modifiers into the draft.
        /// </summary>
        public void CopyLiveToDraft()
        {
            Draft.Name = Name;
            Draft.MaterialIndex = MaterialIndex;
            Draft.MType = MType;
            Draft.ProType = ProType;
            Draft.Thickness = Thickness;
            CopyModifiers(Modifiers, Draft.Modifiers);
        }

        /// <summary>
        /// Commits the draft to the live values. The live Modifiers object is updated in place.
        /// </summary>
        public void CopyDraftToLive()
        {
            Name = Draft.Name;
            MaterialIndex = Draft.MaterialIndex;
            MType = Draft.MType;
            ProType = Draft.ProType;
            Thickness = Draft.Thickness;
            CopyModifiers(Draft.Modifiers, Modifiers);
        }

        /// <summary>
        /// Takes other's draft values, including its modifiers. A null source does nothing.
        /// </summary>
        public void CopyDraftFrom(StructuralWall other)
        {
            if (other == null) return;
            Draft.Name = other.Draft.Name;
            Draft.MaterialIndex = other.Draft.MaterialIndex;
            Draft.MType = other.Draft.MType;
            Draft.ProType = other.Draft.ProType;
            Draft.Thickness = other.Draft.Thickness;
            CopyModifiers(other.Draft.Modifiers, Draft.Modifiers);
        }

        /// <summary>
        /// Copies all ten factors field by field.
        /// </summary>
        private static void CopyModifiers(StructuralWallModifiers source, StructuralWallModifiers target)
        {
            target.F11 = source.F11;
            target.F22 = source.F22;
            target.F12 = source.F12;
            target.M11 = source.M11;
            target.M22 = source.M22;
            target.M12 = source.M12;
            target.V13 = source.V13;
            target.V23 = source.V23;
            target.Mass = source.Mass;
            target.Weight = source.Weight;
        }
    }

    /// <summary>
    /// Draft holder for a footing. It has two material indices, a soil index and base-level fields,
    /// and its own Modifiers object.
    /// </summary>
    public class StructuralFootingDraft
    {
        public string Name { get; set; } = string.Empty;
        public int MaterialIndex { get; set; }
        public int Material2Index { get; set; }
        public int MType { get; set; }
        public int ProType { get; set; }
        public double Thickness { get; set; }
        public double Length { get; set; }
        public double Width { get; set; }
        public int SoilIndex { get; set; }
        public double BaseLevel { get; set; }
        public int BaseLevelType { get; set; }
        public StructuralFootingModifiers Modifiers { get; set; } = new StructuralFootingModifiers();
    }
}
